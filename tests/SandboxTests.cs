// The sandbox menu's tools used as the player uses them: its keys pick a tool, the mouse uses it.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class SandboxTests
{
	// The cursor goes round the player, 10 m away, to a spot where what is in hand can be planted.
	static Vector3 FreeSpot(PlayerAction_Plant plant)
	{
		Player player = GameMain.mainPlayer;
		Vector3 side = Vector3.Cross(player.position.normalized, Vector3.up).normalized;
		Vector3 spot = Vector3.zero;
		for (int k = 0; k < 8; k++)
		{
			spot = player.position + Quaternion.AngleAxis(45f * k, player.position.normalized) * side * 10f;
			spot = spot.normalized * GameMain.localPlanet.data.QueryModifiedHeight(spot);
			Engine.MoveMouse(Camera.main.WorldToScreenPoint(spot));
			Play.Frames(5);
			if (plant.handPlantPreview?.condition == EBuildCondition.Ok)
			{
				break;
			}
		}
		Assert.True(plant.handPlantPreview?.condition == EBuildCondition.Ok, "nothing can be planted around the player");
		return spot;
	}

	// In a sandbox game, 1 opens the menu's veins, F1 puts an iron vein in the hand, and a left
	// click on the ground plants it at the cursor, where a miner then mines it; X then removes it. Nothing
	// is logged as an error meanwhile.
	[Fact]
	public void AVeinIsPlantedByKeysAndMouse()
	{
		Play.WithoutFaults(() =>
		{
			Play.NewGame(sandbox: true);
			Player player = GameMain.mainPlayer;
			PlanetFactory factory = GameMain.localPlanet.factory;
			PlayerAction_Plant plant = player.controller.actionPlant;
			Play.Frames(30);
			Play.Key(KeyCode.Alpha1);
			Play.Key(KeyCode.F1);
			Assert.Equal(1, plant.handVeinProtoId);
			// The amount slider's step 28 is 200,000 ore.
			UIRoot.instance.uiGame.sandboxMenu.veinAmountSlider.value = 28;
			Vector3 spot = SandboxTests.FreeSpot(plant);
			int vein = factory.veinCursor;
			Engine.PressKey(KeyCode.Mouse0);
			Play.Frames(2);
			Engine.ReleaseKey(KeyCode.Mouse0);
			Assert.True(factory.veinPool[vein].id == vein && factory.veinPool[vein].type == EVeinType.Iron, "no vein was planted");
			Vector3 at = factory.veinPool[vein].pos;
			Assert.InRange((at - spot).magnitude, 0f, 1.5f);
			long amount = factory.veinPool[vein].amount;
			Assert.Equal(200000, amount);
			Site.Build(2203, at + Vector3.Cross(at.normalized, Vector3.up).normalized * 4f);
			int miner = Site.Build(2301, at, 0, new[] { vein });
			Assert.True(Play.Until(() => factory.factorySystem.minerPool[factory.entityPool[miner].minerId].productCount > 0, 1200), "the planted vein was not mined");
			Assert.True(factory.veinPool[vein].amount < amount);
			// X is the removal tool, F2 its area cursor: a click there takes the vein away under the miner.
			Play.Key(KeyCode.X);
			Play.Key(KeyCode.F2);
			Play.Frames(10);
			Engine.PressKey(KeyCode.Mouse0);
			Play.Frames(2);
			Engine.ReleaseKey(KeyCode.Mouse0);
			Assert.NotEqual(vein, factory.veinPool[vein].id);
			Play.Frames(300);
		});
	}

	// In a sandbox game, 3 opens the menu's plants of this planet, a click on the tree's button puts it
	// in the hand, and a left click on the ground plants a tree at the cursor.
	[Fact]
	public void APlantIsPlantedByKeysAndMouse()
	{
		Play.WithoutFaults(() =>
		{
			Play.NewGame(sandbox: true);
			PlanetFactory factory = GameMain.localPlanet.factory;
			PlayerAction_Plant plant = GameMain.mainPlayer.controller.actionPlant;
			UISandboxMenu menu = UIRoot.instance.uiGame.sandboxMenu;
			Play.Frames(30);
			Play.Key(KeyCode.Alpha3);
			Play.Frames(30);
			UIButton tree = menu.localVegeButtons.First(b => b.data == 1);
			Assert.True(tree.gameObject.activeInHierarchy, "the plants of this planet are not shown");
			tree.OnPointerClick(Play.leftClick);
			Play.Frames(2);
			Assert.Equal(1, plant.handVegeProtoId);
			Vector3 spot = SandboxTests.FreeSpot(plant);
			int trees = factory.vegePool.Count(v => v.id != 0 && v.protoId == 1 && (v.pos - spot).magnitude < 1.5f);
			Engine.PressKey(KeyCode.Mouse0);
			Play.Frames(2);
			Engine.ReleaseKey(KeyCode.Mouse0);
			Assert.Equal(trees + 1, factory.vegePool.Count(v => v.id != 0 && v.protoId == 1 && (v.pos - spot).magnitude < 1.5f));
			Play.Frames(60);
		});
	}
}
