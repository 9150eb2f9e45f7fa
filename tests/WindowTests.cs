// The game's windows opened as the player opens them, by their keys or a click on a building, and
// what they show.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class WindowTests
{
	// In a sandbox game, each window opens from its key or from the building it shows,
	// shows the game and runs 300 frames with nothing logged as an error.
	[Fact]
	public void EachWindowOpensAndRunsWithoutFaults()
	{
		Play.Boot();
		Play.WithoutFaults(() =>
		{
			Play.NewGame(sandbox: true);
			UIGame ui = UIRoot.instance.uiGame;
			PlanetFactory f = Site.factory;
			int assembler = Site.Build(2303, Site.Spot(8, 0), 5);
			int lab = Site.Build(2901, Site.Spot(-8, 0));
			int turret = Site.Build(3001, Site.Spot(0, 8));
			Site.Build(2203, Site.Spot(20, -4));
			int gears = Site.Build(2303, Site.Spot(24, -4), 5);
			Assert.True(Play.Feed(f, gears, 1101, 20));

			// A click on a building opens its window through the player's inspect action.
			PlayerAction_Inspect inspect = GameMain.mainPlayer.controller.actionInspect;
			inspect.SetInspectee(EObjectType.Entity, lab);
			Play.Frames(300);
			Assert.True(ui.labWindow.active);
			inspect.SetInspectee(EObjectType.Entity, turret);
			Play.Frames(300);
			Assert.True(ui.turretWindow.active);
			inspect.SetInspectee(EObjectType.Entity, assembler);
			Play.Frames(10);
			Assert.True(ui.assemblerWindow.active);
			// The alarm switch makes the unpowered machine a warning, which opens the warning window.
			ui.assemblerWindow.alarmSwitchButton.onClick(0);
			Play.Frames(300);
			Assert.True(ui.warningWindow.active, "no warning for the unpowered machine");
			Play.Key(KeyCode.Escape);

			// P: the last minute's production of gears, picked in the time-range box.
			Play.Key(KeyCode.P);
			ui.statWindow.productTimeBox.itemIndex = 0;
			Play.Frames(300);
			Assert.Equal(0, ui.statWindow.timeLevel);
			UIProductEntry gearRow = ui.statWindow.GetComponentsInChildren<UIProductEntry>().FirstOrDefault(e => e.entryData != null && e.entryData.itemId == 1201);
			Assert.True(gearRow != null && gearRow.productText.text != "" && gearRow.productText.text != "0", "no gears in the statistics");
			Play.Key(KeyCode.P);
			// E, C, then Z and M, where the planet detail shows the local planet.
			foreach (KeyCode key in new[] { KeyCode.E, KeyCode.C, KeyCode.Z, KeyCode.M })
			{
				Play.Key(key);
				Play.Frames(300);
				Assert.True(key == KeyCode.E || key == KeyCode.C || (ui.planetDetail.active && ui.planetDetail.planet == GameMain.localPlanet), "no planet detail");
				Play.Key(key);
				Play.Frames(30);
			}

			// The starmap: a double click on the local star shows its planets.
			Play.Key(KeyCode.V);
			UIStarmap starmap = ui.starmap;
			UIStarmapStar local = starmap.starUIs.First(s => s.star == GameMain.localStar);
			starmap.OnStarClick(local);
			starmap.OnStarClick(local);
			Play.Frames(300);
			Assert.True(starmap.planetUIs != null && starmap.planetUIs.Length == GameMain.localStar.planetCount);
			Play.Key(KeyCode.V);
			Play.Frames(30);

			// The sandbox menu: 1 opens the first vein category; the fast-build slider's step 3 is a batch of 10.
			Play.Key(KeyCode.Alpha1);
			Assert.Equal(1, ui.sandboxMenu.currentCategory);
			ui.sandboxMenu.fastBuildBatchSizeSlider.value = 3;
			Assert.Equal(10, GameMain.preferences.fastBuildBatchSize);
			Play.Frames(300);

			GameMain.history.UnlockTechUnlimited(1001, false);
			Play.Frames(300);
			Assert.True(ui.researchResultTip.active);
			Assert.True(ui.researchResultTip.itemIcons[0].gameObject.activeSelf, "no recipe icons");
		});
	}

	// The inventory (E) shows how many items each grid holds.
	[Fact]
	public void InventoryShowsCounts()
	{
		Play.NewGame();
		StorageComponent package = GameMain.mainPlayer.package;
		package.AddItem(1101, 7, 0, out int _);
		string count = package.grids[0].count.ToString();
		Play.Key(KeyCode.E);
		Play.Frames(10);
		UIGame ui = UIRoot.instance.uiGame;
		Assert.True(ui.inventoryWindow.active);
		Assert.Contains(ui.inventoryWindow.GetComponentsInChildren<Text>(), t => t.text.Trim() == count);
		Play.Key(KeyCode.E);
	}

	// Copper ingots picked up while the inventory (E) is open show their count at once.
	[Fact]
	public void InventoryCountsFollowWhatIsPickedUpWhileOpen()
	{
		Play.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		Play.Key(KeyCode.E);
		Assert.True(ui.inventoryWindow.active);
		StorageComponent package = GameMain.mainPlayer.package;
		Assert.DoesNotContain(ui.inventoryWindow.GetComponentsInChildren<Text>(), t => t.text.Trim() == "7");
		package.AddItem(1104, 7, 0, out int _);
		Play.Frames(1);
		Assert.Contains(ui.inventoryWindow.GetComponentsInChildren<Text>(), t => t.text.Trim() == "7");
		Play.Key(KeyCode.E);
	}

	// The research result window closes by its close button.
	[Fact]
	public void ResearchResultWindowClosesByItsButton()
	{
		Play.NewGame();
		UIResearchResultWindow window = UIRoot.instance.uiGame.researchResultTip;
		GameMain.history.UnlockTechUnlimited(1001, false);
		Assert.True(Play.Until(() => window.active && window.ready), "the research result did not show");
		window.closeButton.onClick.Invoke();
		Assert.True(Play.Until(() => !window.active, 300), "the close button did not close the window");
	}

	// The player, sailing at a Daedalus cosmic message, comes up to it a metre a frame from
	// 100 m: it shows its message and the touch of the fingers, with nothing logged as an error.
	[Fact]
	public void SailingUpToACosmicMessage()
	{
		Play.NewGame();
		CosmicMessageManager manager = GameMain.gameScenario.cosmicMessageManager;
		int index = System.Array.FindIndex(manager.messages, m => m.protoId != 0 && m.doodadProtoId == 1);
		Assert.True(index > 0, "no Daedalus message");
		CosmicMessageData message = manager.messages[index];
		Player player = GameMain.mainPlayer;
		Play.WithoutFaults(() =>
		{
			player.movementState = EMovementState.Sail;
			player.uPosition = message.uPosition + new VectorLF3(0, 0, 300);
			Assert.True(Play.Until(() => GameMain.localPlanet == null, 120), "the player did not leave the planet");
			bool touched = false;
			for (int d = 100; d >= 0; d--)
			{
				VectorLF3 forward = Maths.QRotateLF(player.uRotation, new VectorLF3(0, 0, 1));
				player.uPosition = message.uPosition - forward * d;
				player.uVelocity = forward * 30.0;
				Play.Frames(1);
				touched |= manager.messageSimulators[index].GetComponentsInChildren<MeshRenderer>().Any(r => r.name == "center");
			}
			Assert.True(message.isShowMessage, "the message did not show");
			Assert.Contains(manager.messageSimulators[index].GetComponentsInChildren<MeshRenderer>(), r => r.name == "daedalus-message-effect(Clone)");
			Assert.True(touched, "no touch effect");
		});
	}

	// A building destroyed in combat leaves a ruin where it stood.
	[Fact]
	public void DestroyedBuildingLeavesRuin()
	{
		Play.Boot();
		Play.WithoutFaults(() =>
		{
			Play.NewGame(combat: true);
			PlanetFactory f = Site.factory;
			Vector3 pos = Site.Spot(8, 8);
			int box = Site.Build(2101, pos);
			SkillTargetLocal target;
			target.type = ETargetType.Entity;
			target.id = box;
			SkillTargetLocal caster = SkillTargetLocal.none;
			GameMain.data.spaceSector.skillSystem.DamageGroundObjectByLocalCaster(f, 1000000, 1, ref target, ref caster);
			Play.Frames(10);
			Assert.NotEqual(box, f.entityPool[box].id);
			Assert.Contains(f.ruinPool.Take(f.ruinCursor), r => r.id > 0 && r.pos == pos);
		});
	}

	// Magazines taken into the hand from the inventory and put into a gauss turret by a
	// click on its window's ammo slot show there as the turret holds them.
	[Fact]
	public void TurretWindowShowsTheAmmoItHolds()
	{
		Play.Boot();
		Play.WithoutFaults(() =>
		{
			Play.NewGame();
			PlanetFactory f = Site.factory;
			Player player = GameMain.mainPlayer;
			int turret = Site.Build(3001, Site.Spot(0, 8));
			Play.Frames(30);
			Engine.MoveMouse(Camera.main.WorldToScreenPoint(f.entityPool[turret].pos + f.entityPool[turret].pos.normalized));
			Play.Frames(3);
			Play.Key(KeyCode.Mouse0);
			UITurretWindow window = UIRoot.instance.uiGame.turretWindow;
			Assert.True(window.active, "the turret's window did not open");

			player.package.AddItem(1601, 30, 0, out int _);
			player.SetHandItems(1601, 30, System.Array.FindIndex(player.package.grids, g => g.itemId == 1601));
			window.ammoBtn.onClick.Invoke();
			Play.Frames(300);
			ref TurretComponent t = ref f.defenseSystem.turrets.buffer[f.entityPool[turret].turretId];
			Assert.Equal(0, player.inhandItemCount);
			Assert.Equal(1601, t.itemId);
			Assert.Equal(30, t.itemCount);
			Assert.Equal("30", window.ammoCntText.text);
			Assert.True(window.ammoIcon.enabled);
			Assert.Equal((float)t.bulletCount / t.itemBulletCount, window.magazineFillAmount.fillAmount);
		});
	}

	// A right click on a belt's tag button with an item in hand tags the belt with that item, as a
	// left click does, and puts the item back into the inventory.
	[Fact]
	public void BeltTaggedByARightClickWithAnItemInHand()
	{
		Play.Boot();
		Play.WithoutFaults(() =>
		{
			Play.NewGame();
			PlanetFactory f = Site.factory;
			Player player = GameMain.mainPlayer;
			int belt = Site.Belts(new[] { Site.Spot(0, 8), Site.Spot(1, 8) })[0];
			player.controller.actionInspect.SetInspectee(EObjectType.Entity, belt);
			Play.Frames(10);
			UIBeltWindow window = UIRoot.instance.uiGame.beltWindow;
			Assert.True(window.active, "the belt's window did not open");

			player.package.AddItem(1101, 5, 0, out int _);
			player.SetHandItems(1101, 5, System.Array.FindIndex(player.package.grids, g => g.itemId == 1101));
			window.iconTagButton.onRightClick(0);
			Assert.Equal(1101, (int)f.entitySignPool[belt].iconId0);
			Assert.Equal(0, player.inhandItemId);
		});
	}

	// The save window, opened from the Esc menu, takes a typed name that ends in a space as the save
	// of that name, so that saving asks before overwriting it.
	[Fact]
	public void TheSaveWindowTakesATypedNameThatEndsInASpaceAsThatSave()
	{
		Play.NewGame();
		Assert.True(GameSave.SaveCurrentGame("window-test"));
		Play.Key(KeyCode.Escape);
		UIRoot.instance.uiGame.escMenu.button2.onClick.Invoke();
		UISaveGameWindow window = UIRoot.instance.saveGameWindow;
		Assert.True(window.active, "the Esc menu's save button did not open the save window");
		window.nameInput.text = "window-test ";
		window.nameInput.onEndEdit.Invoke(window.nameInput.text);
		Assert.Equal("window-test", window.selected?.saveName);
		window.OnCancelClick(0);
		Play.Frames(2);
	}
}
