// The player moves and acts: walks by the keys, mines, dies and is redeployed from the death panel,
// and in sandbox keeps a full core with infinite energy.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PlayerMoveTests
{
	// Held W walks the player 20 m over the ground; Space jumps, a second Space in the air takes off
	// (with the thrusters of the first drive tech); held Space and W climb to the flight ceiling,
	// where the player goes into sail.
	[Fact]
	public void ThePlayerWalksJumpsFliesAndSailsByTheKeys()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		PlanetData planet = GameMain.localPlanet;
		Play.Frames(30);
		Assert.True(player.controller.actionWalk.isGrounded, "the player does not stand on the ground");
		Vector3 start = player.position;
		double energy = player.mecha.coreEnergy;
		Engine.PressKey(KeyCode.W);
		Assert.True(Play.Until(() => (player.position - start).magnitude > 20f, 600), "the player did not walk 20 m");
		Engine.ReleaseKey(KeyCode.W);
		Assert.True(player.controller.actionWalk.isGrounded, "the player left the ground");
		Assert.InRange(player.position.magnitude - planet.data.QueryModifiedHeight(player.position), -1f, 1f);
		Assert.True(player.mecha.coreEnergy < energy, "walking used no energy");

		GameMain.history.UnlockTechFunction(4, 2.0, 0);
		Play.Frames(30);
		Engine.PressKey(KeyCode.Space);
		Play.Frames(2);
		Engine.ReleaseKey(KeyCode.Space);
		Assert.True(Play.Until(() => player.position.magnitude - planet.realRadius > 2f, 30), "the player did not jump");
		Assert.Equal(EMovementState.Walk, player.movementState);
		Engine.PressKey(KeyCode.Space);
		Play.Frames(2);
		Engine.ReleaseKey(KeyCode.Space);
		Assert.True(Play.Until(() => player.movementState == EMovementState.Fly, 30), "the second jump did not take off");

		Engine.PressKey(KeyCode.Space);
		Engine.PressKey(KeyCode.W);
		Assert.True(Play.Until(() => player.movementState == EMovementState.Sail, 900), "the player did not go into sail");
		Engine.ReleaseKey(KeyCode.W);
		Engine.ReleaseKey(KeyCode.Space);
		Assert.True(player.position.magnitude - planet.realRadius > 45f);
	}

	// With the cursor on a vein and then on a tree next to the player, the mine button (right click)
	// mines them: the vein's ore and the tree's wood go into the package, and the tree is gone.
	[Fact]
	public void TheCursorMinesAVeinAndATree()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		PlanetFactory factory = GameMain.localPlanet.factory;
		Play.Frames(10);
		int vein = PlayerMoveTests.Nearest(factory.veinCursor, i => factory.veinPool[i].id == i && factory.veinPool[i].type == EVeinType.Iron, i => factory.veinPool[i].pos, player.position);
		PlayerMoveTests.MineAt(factory.veinPool[vein].pos, 0f, 1001);
		int tree = PlayerMoveTests.Nearest(factory.vegeCursor, i => factory.vegePool[i].id == i && factory.vegePool[i].protoId == 1, i => factory.vegePool[i].pos, player.position);
		PlayerMoveTests.MineAt(factory.vegePool[tree].pos, 2f, 1030);
		Assert.Equal(0, factory.vegePool[tree].id);
	}

	static int Nearest(int cursor, System.Func<int, bool> which, System.Func<int, Vector3> pos, Vector3 to)
	{
		int best = 0;
		for (int i = 1; i < cursor; i++)
		{
			if (which(i) && (best == 0 || (pos(i) - to).sqrMagnitude < (pos(best) - to).sqrMagnitude))
			{
				best = i;
			}
		}
		return best;
	}

	// The player stands 3 m beside the object, points the cursor at it (the given height above its
	// foot) and right-clicks; the mined item comes into the package.
	static void MineAt(Vector3 pos, float height, int itemId)
	{
		Player player = GameMain.mainPlayer;
		player.position = (pos + Vector3.Cross(pos.normalized, Vector3.up).normalized * 3f).normalized * pos.magnitude;
		Play.Frames(5);
		Engine.MoveMouse(Camera.main.WorldToScreenPoint(pos + pos.normalized * height));
		Assert.True(Play.Until(() => player.controller.cmd.type == ECommand.Mine, 10), "the cursor did not find the object");
		int had = player.package.GetItemCount(itemId);
		Engine.PressKey(KeyCode.Mouse1);
		Play.Frames(2);
		Engine.ReleaseKey(KeyCode.Mouse1);
		Assert.True(Play.Until(() => player.package.GetItemCount(itemId) > had, 600), "nothing was mined");
	}

	// In sandbox, a tree taken from the sandbox menu's plants is planted where the cursor points on
	// the ground with a left click.
	[Fact]
	public void ATreeIsPlantedInSandbox()
	{
		Play.NewGame(sandbox: true);
		Player player = GameMain.mainPlayer;
		PlanetFactory factory = GameMain.localPlanet.factory;
		Play.Frames(30);
		UISandboxMenu menu = UIRoot.instance.uiGame.sandboxMenu;
		menu.OnCategoryButtonClick(3);
		menu.OnChildButtonClick(1);
		// The cursor goes round the player, 8 m away, to a free spot.
		Vector3 side = Vector3.Cross(player.position.normalized, Vector3.up).normalized;
		Vector3 spot = Vector3.zero;
		for (int k = 0; k < 8 && player.controller.actionPlant.handPlantPreview?.condition != EBuildCondition.Ok; k++)
		{
			spot = player.position + Quaternion.AngleAxis(45f * k, player.position.normalized) * side * 8f;
			spot = spot.normalized * GameMain.localPlanet.data.QueryModifiedHeight(spot);
			Engine.MoveMouse(Camera.main.WorldToScreenPoint(spot));
			Play.Until(() => player.controller.actionPlant.handPlantPreview?.condition == EBuildCondition.Ok, 5);
		}
		Assert.True(player.controller.actionPlant.handPlantPreview?.condition == EBuildCondition.Ok, "the tree can be planted nowhere");
		int count = factory.vegeCount;
		Engine.PressKey(KeyCode.Mouse0);
		Play.Frames(2);
		Engine.ReleaseKey(KeyCode.Mouse0);
		Assert.Equal(count + 1, factory.vegeCount);
		int planted = PlayerMoveTests.Nearest(factory.vegeCursor, i => factory.vegePool[i].id == i && factory.vegePool[i].protoId == 1, i => factory.vegePool[i].pos, spot);
		Assert.InRange((factory.vegePool[planted].pos - spot).magnitude, 0f, 1.5f);
		Assert.NotEqual(0, factory.vegePool[planted].colliderId);
	}

	// A killed player sees the death panel with its redeploy options (the first death costs 6 of the
	// first metadata); the first option chosen and confirmed brings the player back alive on the
	// birth planet, and the cost is paid.
	[Fact]
	public void ADeadPlayerIsRedeployedFromTheDeathPanel()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		long seedKey = GameMain.data.GetClusterSeedKey();
		DSPGame.propertySystem.AddItemProduction(seedKey, 6001, 6);
		Assert.Equal(6, DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(seedKey, 6001));
		player.Kill();
		UIDeathPanel panel = UIRoot.instance.uiGame.deathPanel;
		Assert.True(Play.Until(() => panel.active, 300), "the death panel did not open");
		UIButton[] options = panel.respawnRect.GetComponentsInChildren<UIButton>();
		Assert.Equal(2, options.Length);
		options[0].OnPointerClick(Play.leftClick);
		panel.respawnConfirmButton.OnPointerClick(Play.leftClick);
		Assert.True(Play.Until(() => player.isAlive, 1200), "the player was not redeployed");
		Assert.Equal(GameMain.galaxy.birthPlanetId, player.planetId);
		Assert.Equal(0, DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(seedKey, 6001));
		Assert.True(Play.Until(() => !panel.active, 120), "the death panel stayed open");
	}

	// In sandbox the mecha window's infinite-energy switch keeps the core full whatever it spends.
	[Fact]
	public void SandboxInfiniteEnergyKeepsTheCoreFull()
	{
		Play.NewGame(sandbox: true);
		Mecha mecha = GameMain.mainPlayer.mecha;
		UIRoot.instance.uiGame.mechaEnergy.infiniteEnergyButton.OnPointerClick(Play.leftClick);
		mecha.UseEnergy(mecha.coreEnergyCap * 0.5);
		Play.Frames(2);
		Assert.Equal(mecha.coreEnergyCap, mecha.coreEnergy);
		UIRoot.instance.uiGame.mechaEnergy.infiniteEnergyButton.OnPointerClick(Play.leftClick);
		mecha.UseEnergy(mecha.coreEnergyCap * 0.5);
		Play.Frames(2);
		Assert.True(mecha.coreEnergy < mecha.coreEnergyCap * 0.6);
	}

	// After the inventory was opened and closed by E, Delete throws the item in the hand
	// (taken as a click on its grid takes it); the thrown item lands by the player and, marked for
	// auto-pickup as the loot filter marks it, comes back into the package.
	[Fact]
	public void DeleteThrowsTheHandItemAfterTheInventoryWasOpenedAndClosed()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		TrashContainer container = GameMain.data.trashSystem.container;
		player.package.AddItem(1101, 5, 0, out int _);
		int held = player.package.GetItemCount(1101);
		Play.Frames(10);
		Play.Key(KeyCode.E);
		Assert.True(UIRoot.instance.uiGame.inventoryWindow.active, "E did not open the inventory");
		Play.Key(KeyCode.E);
		Assert.False(UIRoot.instance.uiGame.inventoryWindow.active, "E did not close the inventory");
		int grid = System.Array.FindIndex(player.package.grids, g => g.itemId == 1101);
		player.SetHandItems(1101, player.package.grids[grid].count, grid);
		Play.Key(KeyCode.Delete);
		Assert.Equal(0, player.inhandItemId);
		Assert.True(player.package.GetItemCount(1101) < held, "nothing was thrown");
		int t = container.trashCursor - 1;
		Assert.Equal(1101, container.trashObjPool[t].item);
		Assert.True(Play.Until(() => container.trashDataPool[t].landPlanetId == GameMain.localPlanet.id, 600), "the thrown item did not land");
		player.controller.actionPick.pickFilters[1101] = 1;
		Assert.True(Play.Until(() => player.package.GetItemCount(1101) == held, 300), "the thrown item was not picked up");
	}

	// Esc closes the open inventory first; only a second Esc opens the Esc menu.
	[Fact]
	public void EscClosesTheInventoryBeforeItOpensTheEscMenu()
	{
		Play.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		Play.Key(KeyCode.E);
		Assert.True(ui.inventoryWindow.active, "E did not open the inventory");
		Play.Key(KeyCode.Escape);
		Play.Frames(2);
		Assert.False(ui.inventoryWindow.active, "Esc did not close the inventory");
		Assert.False(ui.escMenu.active);
		Play.Key(KeyCode.Escape);
		Play.Frames(2);
		Assert.True(ui.escMenu.active, "the second Esc did not open the Esc menu");
		Play.Key(KeyCode.Escape);
		Play.Frames(2);
		Assert.False(GameMain.isPaused);
	}

	// The player stands 17 m from a tree, on the side where the camera shows it; with the
	// cursor on the tree a right click walks the player there and mines it.
	[Fact]
	public void ARightClickOnATree17MAwayWalksThereAndMinesIt()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		PlanetFactory factory = GameMain.localPlanet.factory;
		RaycastLogic raycast = GameMain.localPlanet.physics.raycastLogic;
		Play.Frames(10);
		int tree = PlayerMoveTests.Nearest(factory.vegeCursor, i => factory.vegePool[i].id == i && factory.vegePool[i].protoId == 1, i => factory.vegePool[i].pos, player.position);
		Vector3 pos = factory.vegePool[tree].pos;
		Vector3 aim = pos + pos.normalized * 2f;
		Vector3 side = Vector3.Cross(pos.normalized, Vector3.up).normalized;
		for (int k = 0; k < 8 && raycast.castVege.id != tree; k++)
		{
			player.position = (pos + Quaternion.AngleAxis(45f * k, pos.normalized) * side * 17f).normalized * pos.magnitude;
			Play.Frames(5);
			Vector3 screen = Camera.main.WorldToScreenPoint(aim);
			if (screen.z > 0f && screen.x > 0f && screen.x < Screen.width && screen.y > 0f && screen.y < Screen.height)
			{
				Engine.MoveMouse(screen);
				Play.Until(() => raycast.castVege.id == tree, 5);
			}
		}
		Assert.True(raycast.castVege.id == tree && player.controller.cmd.type == ECommand.Mine, "the cursor did not find the tree");
		int had = player.package.GetItemCount(1030);
		Engine.PressKey(KeyCode.Mouse1);
		Play.Frames(2);
		Engine.ReleaseKey(KeyCode.Mouse1);
		// With the cursor back on the tree while it is mined, its resource tip stands at the tree's screen point.
		UIResourceTip tip = UIRoot.instance.uiGame.resourceTip;
		Assert.True(Play.Until(() => player.controller.actionMine.miningId == tree, 900), "the player did not begin to mine the tree");
		Engine.MoveMouse(Camera.main.WorldToScreenPoint(aim));
		Assert.True(Play.Until(() => player.controller.actionMine.miningId == tree && tip.contentGroup.gameObject.activeInHierarchy && ((Vector2)GameCamera.main.WorldToScreenPoint(pos.normalized + pos) - UIRoot.WorldToScreenPoint(tip.contentGroup.position)).magnitude < 3f, 900), "the resource tip did not stand at the tree");
		Assert.True(Play.Until(() => factory.vegePool[tree].id == 0, 900), "the tree was not mined");
		Assert.True(player.package.GetItemCount(1030) > had, "no wood came into the package");
		Assert.True((player.position - pos).magnitude < 12f, "the player did not walk to the tree");
	}
}
