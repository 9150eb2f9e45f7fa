// The mouse over the game's own pickers and screens: the cursor moved to a cell's screen point, worked out
// through UIRoot's conversion, and the pointer events that a click sends, as the EventTrigger entries the code
// wires receive them.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class ScreenPointTests
{
	// The signal picker, opened by a belt window's tag button, tags the belt with the gear by a click
	// on the gear's cell; the Z screen's aiming cursor stands under the mouse, and its loot filter, opened by the
	// tool panel's filter button, marks the gear for pick-up by a click on its cell.
	[Fact]
	public void ThePickersAndTheCombatScreenFindTheMouse()
	{
		Play.NewGame();
		UIGame uiGame = UIRoot.instance.uiGame;
		Player player = GameMain.mainPlayer;
		int belt = Site.Belts(new[] { Site.Spot(6f, 0f), Site.Spot(7f, 0f) })[0];
		player.controller.actionInspect.SetInspectee(EObjectType.Entity, belt);
		Play.Frames(2);
		Assert.True(uiGame.beltWindow.active, "the belt's window did not open");
		uiGame.beltWindow.iconTagButton.OnPointerClick(Play.leftClick);
		Assert.True(uiGame.signalPicker.active, "the signal picker did not open");
		// The gear's cell on the items' page (grid index 1204: row 2, column 4).
		Play.ClickIconCell(uiGame.signalPicker.iconImage, LDB.items.Select(1201).GridIndex);
		Assert.False(uiGame.signalPicker.active, "the signal picker did not close on the pick");
		Assert.Equal(1201u, Site.factory.entitySignPool[belt].iconId0);
		uiGame.beltWindow._Close();

		Vector3 aim = new Vector3(700f, 300f, 0f);
		Engine.MoveMouse(aim);
		Play.Key(KeyCode.Z);
		Assert.True(uiGame.zScreen.active, "Z did not open the combat screen");
		Vector2 cursor = UIRoot.WorldToScreenPoint(uiGame.zScreen.cursorTrans.position);
		Assert.True((cursor - (Vector2)aim).magnitude < 0.5f, "the aiming cursor stands at " + cursor + ", not under the mouse");
		uiGame.zScreen.toolPanel.filterButton.OnPointerClick(Play.leftClick);
		Assert.True(uiGame.lootFilter.active, "the loot filter did not open");
		Play.ClickIconCell(uiGame.lootFilter.iconImage, LDB.items.Select(1201).GridIndex);
		UILootFilter.Close();
		Assert.True(player.controller.actionPick.pickFilters.TryGetValue(1201, out int pick) && pick == 1, "the gear was not marked for pick-up");
		Play.Key(KeyCode.Z);
		Assert.False(uiGame.zScreen.active, "Z did not close the combat screen");
		Engine.MoveMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
	}

	// In a combat game, with the player sailing within 500 units of the Dark Fog communicator (seen
	// off the screen's centre), the communicator indicator's hint stands at the communicator's screen point.
	[Fact]
	public void TheCommunicatorIndicatorStandsAtTheCommunicator()
	{
		Play.NewGame(true);
		CosmicMessageManager manager = GameMain.gameScenario.cosmicMessageManager;
		int index = Play.SailBeforeTheCommunicator(80.0);
		RectTransform hint = (RectTransform)UIRoot.instance.uiGame.communicatorIndicator.transform.Find("hint");
		Assert.True(hint != null && hint.gameObject.activeSelf, "the communicator's hint does not show");
		// The hint marks the upper-right edge of the communicator's 40-unit box, some 300 units away.
		Vector2 message = Camera.main.WorldToScreenPoint(manager.messageSimulators[index].transform.position);
		Vector2 shown = UIRoot.WorldToScreenPoint(hint.position);
		Assert.True(shown.x >= message.x && shown.y >= message.y && (shown - message).magnitude < 150f, "the hint stands at " + shown + ", not at the communicator's screen point " + message);
	}
}
