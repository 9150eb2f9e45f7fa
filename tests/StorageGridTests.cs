// The mouse over the cells of the game's grids: the cursor moved to a cell's screen point (through the UI
// root's own conversion) and the pointer events of a click sent to what the grid wires, the inventory's
// cell takes its item into the hand, a box's cell takes it from the hand, the item picker's cell picks
// its item, and the mouse held on a cell brings up its item's tip.
using System.Linq;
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

	// Seven copper ingots in the inventory are taken into the hand by a click on their cell, and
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

	// The item tip that the mouse held on the item's cell of the grid brings up.
	static UIItemTip TipOf(UIStorageGrid grid, StorageComponent storage, int itemId)
	{
		Play.PointAtStorageCell(grid, System.Array.FindIndex(storage.grids, g => g.itemId == itemId));
		Assert.True(Play.Until(() => grid.tipRectTrans != null && grid.tipRectTrans.gameObject.activeSelf && grid.tipRectTrans.GetComponent<UIItemTip>().showingItemId == itemId, 120), "the tip of " + itemId + " did not show");
		return grid.tipRectTrans.GetComponent<UIItemTip>();
	}

	// Whether the item picker shows the item: the mouse on its cell highlights it, as only a shown item's cell is.
	static bool Shows(UIItemPicker picker, int itemId)
	{
		Play.PointAtIconCell(picker.iconImage, LDB.items.Select(itemId).GridIndex);
		return picker.selImage.gameObject.activeSelf;
	}

	// In a new game the raw items count as unlocked. Iron ore's tip in the inventory has
	// no "not in this version" line, and an iron ingot's tip lists its recipe. The box window's filter
	// buttons (its settings, then the pick of an item) open the item picker on the ores, the log and water,
	// but not on the magnetic coil of a locked recipe, and a click on iron ore's cell sets the box's cells to
	// hold iron ore; a sorter's filter picker shows iron ore too; the game stays clear of abnormalities.
	[Fact]
	public void TheItemPickerShowsTheRawItemsAndPicksIronOreByItsCell()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		player.package.AddItem(1001, 5, 0, out int _);
		UIStorageWindow window = StorageGridTests.OpenInventoryAndBox(out StorageComponent box);
		UIStorageGrid inventory = UIRoot.instance.uiGame.inventoryWindow.inventory;
		Assert.Equal("", StorageGridTests.TipOf(inventory, player.package, 1001).preTechText.text);
		player.package.AddItem(1101, 5, 0, out int _);
		UIItemTip ingot = null;
		Play.WithoutFaults(() => ingot = StorageGridTests.TipOf(inventory, player.package, 1101));
		Assert.True(ingot.recipeEntry.gameObject.activeSelf, "the iron ingot's tip does not list its recipe");
		inventory.OnContentMouseExit(Play.leftClick);

		window.filterButton0.OnPointerClick(Play.leftClick);
		window.filterButton1.OnPointerClick(Play.leftClick);
		UIItemPicker picker = UIRoot.instance.uiGame.itemPicker;
		Assert.True(picker.active, "the item picker did not open");
		foreach (int raw in new[] { 1001, 1002, 1030, 1000 })
		{
			Assert.True(StorageGridTests.Shows(picker, raw), "the item picker does not show " + raw);
		}
		Assert.False(StorageGridTests.Shows(picker, 1202), "the item picker shows the magnetic coil");
		Play.ClickIconCell(picker.iconImage, LDB.items.Select(1001).GridIndex);
		Assert.False(picker.active, "the item picker did not close on the pick");
		Assert.Equal(1001, box.grids[0].filter);
		StorageGridTests.CloseAll(window);

		int sorter = Site.Build(2011, Site.Spot(10, -3), 0, new[] { 1 });
		Play.ClickInWorld(Site.factory.entityPool[sorter].pos + Site.factory.entityPool[sorter].pos.normalized * 0.5f);
		UIInserterWindow sorterWindow = UIRoot.instance.uiGame.inserterWindow;
		Assert.True(sorterWindow.active, "the sorter's window did not open");
		sorterWindow.filterButton.button.onClick.Invoke();
		Assert.True(picker.active, "the sorter's item picker did not open");
		Assert.True(StorageGridTests.Shows(picker, 1001), "the sorter's item picker does not show iron ore");
		sorterWindow.filterButton.button.onClick.Invoke();
		Play.Key(KeyCode.Escape);
		Engine.MoveMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
		Assert.True(GameMain.data.abnormalData.NothingAbnormal(), "abnormal: " + string.Join(",", GameMain.data.abnormalData.runtimeDatas.Select(r => r.protoId)));
	}
}
