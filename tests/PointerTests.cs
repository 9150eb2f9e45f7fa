// The mouse over the game's own grids: the cursor moved to a cell's screen point, worked out through the
// overlay canvas's camera, and the pointer events that a click sends, as the EventTrigger entries the code
// wires receive them.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PointerTests
{
	// The recipe picker opened from an assembler's window picks the gear recipe by a click on
	// its cell, and the assembler, powered and fed iron ingots, makes gears.
	[Fact]
	public void TheRecipePickerPicksTheGearByItsCell()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int assembler = Site.Build(2303, Site.Spot(10, 0));
		Site.Build(2203, Site.Spot(14, 0));
		Site.Build(2201, Site.Spot(6, 0));
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, assembler);
		Play.Frames(2);
		UIAssemblerWindow window = UIRoot.instance.uiGame.assemblerWindow;
		Assert.True(window.active, "the assembler's window did not open");
		window.recipeButton.button.onClick.Invoke();
		UIRecipePicker picker = UIRoot.instance.uiGame.recipePicker;
		Assert.True(picker.active, "the recipe picker did not open");
		Play.Frames(1);

		// The gear's cell (grid index 1204: page 1, row 2, column 4).
		Play.ClickIconCell(picker.iconImage, LDB.recipes.Select(5).GridIndex);
		Play.Frames(1);
		Assert.False(picker.active, "the picker did not close on the pick");
		int assemblerId = f.entityPool[assembler].assemblerId;
		Assert.Equal(5, f.factorySystem.assemblerPool[assemblerId].recipeId);

		window._Close();
		Engine.MoveMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
		Assert.True(Play.Feed(f, assembler, 1101, 10), "the assembler took no iron ingots");
		Assert.True(Play.Until(() => f.factorySystem.assemblerPool[assemblerId].produced[0] > 0, 1200), "the assembler made no gear within 20 s");
	}
}
