// The mecha: its core, drained by use, is refilled by burning the fuel in its reactor; its slots take
// only what they are for.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MechaTests
{
	[Fact]
	public void ReactorRefillsTheCore()
	{
		Play.NewGame();
		Mecha mecha = GameMain.mainPlayer.mecha;
		mecha.reactorStorage.AddItem(1006, 10, 0, out int _);
		mecha.UseEnergy(mecha.coreEnergy * 0.5);
		double drained = mecha.coreEnergy;
		Assert.True(Play.Until(() => mecha.coreEnergy > drained + 1000.0, 600), "the core did not refill");
		Assert.True(mecha.reactorStorage.GetItemCount(1006) < 10);
	}

	// With the mecha window (C) and the inventory (E) open, the fuel slot refuses iron
	// plates, which stay in the hand, and takes logs from the hand or by a shift-click in the
	// inventory; the ammo slot takes magazines and refuses iron plates; after a save and a load too.
	[Fact]
	public void MechaSlotsTakeOnlyWhatTheyAreFor()
	{
		Play.NewGame();
		MechaTests.FillSlotsByClicks();
		Assert.True(GameSave.SaveCurrentGame("mecha-test"));
		DSPGame.StartGame("mecha-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		MechaTests.FillSlotsByClicks();
	}

	static void FillSlotsByClicks()
	{
		UIGame ui = UIRoot.instance.uiGame;
		Player player = GameMain.mainPlayer;
		Play.Key(KeyCode.C);
		Play.Key(KeyCode.E);
		Assert.True(ui.mechaWindow.active && ui.inventoryWindow.active, "C and E did not open the mecha window and the inventory");
		UIStorageGrid inventory = ui.inventoryWindow.inventory;
		Assert.Equal(0, MechaTests.PutInSlot(ui.mechaWindow.fuelGrid, player.mecha.reactorStorage, 1101));
		Assert.True(MechaTests.PutInSlot(ui.mechaWindow.fuelGrid, player.mecha.reactorStorage, 1030) > 0, "the fuel slot refused logs");
		int logs = player.mecha.reactorStorage.GetItemCount(1030);
		player.package.AddItem(1030, 10, 0, out int _);
		Play.ClickStorageCell(inventory, System.Array.FindIndex(player.package.grids, g => g.itemId == 1030), true);
		Assert.Equal(0, player.package.GetItemCount(1030));
		Assert.Equal(logs + 10, player.mecha.reactorStorage.GetItemCount(1030));
		Assert.True(MechaTests.PutInSlot(ui.mechaWindow.ammoGrid, player.mecha.ammoStorage, 1601) > 0, "the ammo slot refused magazines");
		Assert.Equal(0, MechaTests.PutInSlot(ui.mechaWindow.ammoGrid, player.mecha.ammoStorage, 1101));
		Play.Key(KeyCode.E);
		Play.Key(KeyCode.C);
		Assert.False(ui.mechaWindow.active || ui.inventoryWindow.active, "the windows did not close");
		Engine.MoveMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
	}

	// Takes 10 of an item into the hand from the inventory, clicks an empty grid of the slot with it
	// and puts what is left in the hand back; returns how many the slot took.
	static int PutInSlot(UIStorageGrid slot, StorageComponent storage, int itemId)
	{
		Player player = GameMain.mainPlayer;
		UIStorageGrid inventory = UIRoot.instance.uiGame.inventoryWindow.inventory;
		player.package.AddItem(itemId, 10, 0, out int _);
		int from = System.Array.FindIndex(player.package.grids, g => g.itemId == itemId);
		int held = player.package.grids[from].count;
		Play.ClickStorageCell(inventory, from);
		Assert.Equal(itemId, player.inhandItemId);
		Play.ClickStorageCell(slot, System.Array.FindIndex(storage.grids, g => g.count == 0));
		int taken = held - player.inhandItemCount;
		if (player.inhandItemCount > 0)
		{
			Assert.Equal(itemId, player.inhandItemId);
			Play.ClickStorageCell(inventory, from);
		}
		Assert.Equal(0, player.inhandItemCount);
		return taken;
	}
}
