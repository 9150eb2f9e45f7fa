// The game's preferences that a save keeps: the loot filter, the game menu's detail toggles and the
// replicator's multipliers come back when the save is loaded from the main menu.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class GamePrefsTests
{
	// The loot filter set for an item, entity signs turned off and the power graph on from
	// the game menu, a replicator multiplier changed; the game saved, changed again, ended to the main
	// menu and loaded from its load window: each is as it was saved.
	[Fact]
	public void PreferencesComeBackWithTheSave()
	{
		Play.NewGame();
		Play.WithoutFaults(() =>
		{
			UIGame ui = UIRoot.instance.uiGame;
			Play.Key(KeyCode.Z);
			Assert.True(ui.zScreen.active, "Z did not open the combat screen");
			ui.zScreen.toolPanel.filterButton.onClick(0);
			Assert.True(UILootFilter.isOpened, "the loot button did not open the loot filter");
			Play.ClickIconCell(ui.lootFilter.iconImage, LDB.items.Select(1101).GridIndex);
			ui.zScreen.toolPanel.filterButton.onClick(0);
			Engine.MoveMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
			Play.Key(KeyCode.Z);
			Assert.Equal(1, GameMain.mainPlayer.controller.actionPick.pickFilters[1101]);
			Play.Key(KeyCode.H);
			UIGameMenu menu = ui.gameMenu;
			Assert.True(menu.detailFuncGroup.gameObject.activeSelf, "H did not show the detail buttons");
			menu.dfPowerButton.button.onClick.Invoke();
			menu.dfSignButton.button.onClick.Invoke();
			Assert.True(PowerSystemRenderer.powerGraphOn);
			Assert.False(EntitySignRenderer.showSign);
			// The replicator window keeps the player's craft multiplier per recipe; here the gear's.
			int recipe = LDB.items.Select(1201).handcraft.ID;
			ui.replicator.multipliers[recipe] = 10;
			Play.Frames(2);
			Assert.True(GameSave.SaveCurrentGame("prefs-test"));

			menu.dfPowerButton.button.onClick.Invoke();
			menu.dfSignButton.button.onClick.Invoke();
			ui.replicator.multipliers[recipe] = 1;
			Play.Key(KeyCode.H);
			Play.Key(KeyCode.Escape);
			ui.escMenu.button5.onClick.Invoke();
			Assert.True(Play.Until(() => UIRoot.instance.uiMainMenu.active, 60), "the Esc menu did not return to the main menu");
			UIRoot.instance.uiMainMenu.loadGameButton.button.onClick.Invoke();
			UILoadGameWindow load = UIRoot.instance.loadGameWindow;
			Assert.True(load.active, "the main menu's load button did not open the load window");
			load.entryPrefab.transform.parent.GetComponentsInChildren<UIGameSaveEntry>().First(e => e.saveName == "prefs-test").OnPointerClick(new PointerEventData());
			load.loadButton.onClick(0);
			Assert.True(Play.Until(() => GameMain.isRunning && !DSPGame.IsMenuDemo), "the saved game did not start");

			Assert.Equal(1, GameMain.mainPlayer.controller.actionPick.pickFilters[1101]);
			Assert.True(PowerSystemRenderer.powerGraphOn, "the power graph is off after the load");
			Assert.False(EntitySignRenderer.showSign, "the entity signs are on after the load");
			Assert.True(EntitySignRenderer.showIcon);
			Assert.Equal(10, ui.replicator.multipliers[recipe]);
			Play.Frames(5);
		});
	}
}
