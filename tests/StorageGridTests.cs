// The mouse over the cells of the game's grids: the cursor moved to a cell's screen point (through the UI
// root's own conversion) and the pointer events of a click sent to what the grid wires, the inventory's
// cell takes its item into the hand, a box's cell takes it from the hand, and the item picker's cell picks
// its item.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StorageGridTests
{
	// The inventory opened by E, and a box built beside the player and opened by a click on it with empty
	// hands.
	static UIStorageWindow OpenInventoryAndBox(out StorageComponent box)
	{
		PlanetFactory f = Site.factory;
		int entity = Site.Build(2101, Site.Spot(10, 0));
		Play.Frames(30);
		Play.Key(KeyCode.E);
		Assert.True(UIRoot.instance.uiGame.inventoryWindow.active, "E did not open the inventory");
		Play.ClickInWorld(f.entityPool[entity].pos + f.entityPool[entity].pos.normalized);
		UIStorageWindow window = UIRoot.instance.uiGame.storageWindow;
		Assert.True(window.active, "the box's window did not open");
		Assert.True(UIRoot.instance.uiGame.inventoryWindow.active, "the inventory did not stay open");
		box = f.factoryStorage.storagePool[f.entityPool[entity].storageId];
		return window;
	}

	// E closes the box's window, a second E the inventory; the mouse goes back to the screen centre.
	static void CloseAll(UIStorageWindow window)
	{
		Play.Key(KeyCode.E);
		Assert.False(window.active, "E did not close the box's window");
		Play.Key(KeyCode.E);
		Assert.False(UIRoot.instance.uiGame.inventoryWindow.active, "E did not close the inventory");
		Engine.MoveMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
	}

	// Issue 35: seven copper ingots in the inventory are taken into the hand by a click on their cell, and
	// put into a box by a click on the box's first cell.
	[Fact]
	public void AnItemGoesFromTheInventoryByItsCellIntoTheHandAndByABoxCellIntoTheBox()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		player.package.AddItem(1104, 7, 0, out int _);
		int cell = System.Array.FindIndex(player.package.grids, g => g.itemId == 1104);
		UIStorageWindow window = StorageGridTests.OpenInventoryAndBox(out StorageComponent box);
		Play.ClickStorageCell(UIRoot.instance.uiGame.inventoryWindow.inventory, cell);
		Assert.Equal(1104, player.inhandItemId);
		Assert.Equal(7, player.inhandItemCount);
		Assert.Equal(0, player.package.grids[cell].count);
		Play.ClickStorageCell(window.storageUI, 0);
		Assert.Equal(0, player.inhandItemId);
		Assert.Equal(1104, box.grids[0].itemId);
		Assert.Equal(7, box.grids[0].count);
		StorageGridTests.CloseAll(window);
	}

	// Issue 35: the box window's filter buttons (its settings, then the pick of an item) open the item
	// picker, and a click on the iron ingot's cell picks it: the box's cells are set to hold iron ingots.
	[Fact]
	public void TheItemPickerPicksAnItemByItsCell()
	{
		Play.NewGame();
		UIStorageWindow window = StorageGridTests.OpenInventoryAndBox(out StorageComponent box);
		window.filterButton0.OnPointerClick(Play.leftClick);
		window.filterButton1.OnPointerClick(Play.leftClick);
		UIItemPicker picker = UIRoot.instance.uiGame.itemPicker;
		Assert.True(picker.active, "the item picker did not open");
		Play.ClickIconCell(picker.iconImage, LDB.items.Select(1101).GridIndex);
		Assert.False(picker.active, "the item picker did not close on the pick");
		Assert.Equal(1101, box.grids[0].filter);
		StorageGridTests.CloseAll(window);
	}
}
