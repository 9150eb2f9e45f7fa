// The build tools driven as the player drives them: the build bar's number keys pick a building, the
// cursor over the ground places it, a click on a building opens its window, the upgrade key and a click
// upgrade a belt; clicks lay a belt line and a sorter from it into a box, and a mining line that fills
// a box with ingots; a building over another is refused; a damaged blueprint file reads as corrupt.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BuildToolTests
{
	// Picks an item from the build bar by its keys, the hand emptied of another first with Escape; a group
	// key that closes the bar's open group is pressed again.
	static void Pick(KeyCode bar, KeyCode key, int item)
	{
		if (GameMain.mainPlayer.inhandItemId != 0 && GameMain.mainPlayer.inhandItemId != item)
		{
			Play.Key(KeyCode.Escape);
		}
		for (int i = 0; i < 2 && GameMain.mainPlayer.inhandItemId != item; i++)
		{
			Play.Key(bar);
			Play.Key(key);
		}
		Assert.Equal(item, GameMain.mainPlayer.inhandItemId);
	}

	// A new game where the player has researched everything and carries the given items, and a
	// spot in view clear of veins and trees: the nth of such spots at least 10 m apart, so that each
	// test builds on ground of its own.
	static Vector3 NewGame(int nth, params int[] items)
	{
		Play.NewGame();
		Engine.MoveMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
		foreach (RecipeProto recipe in LDB.recipes.dataArray)
		{
			GameMain.history.UnlockRecipe(recipe.ID);
		}
		foreach (int item in items)
		{
			GameMain.mainPlayer.TryAddItemToPackage(item, 10, 0, false);
		}
		Play.Frames(30);
		PlanetFactory f = Site.factory;
		List<Vector3> spots = new List<Vector3>();
		for (int k = 0; k < 400 && spots.Count <= nth; k++)
		{
			Vector3 spot = Site.Spot((k % 20) * 2 - 20, (k / 20) * 2 - 20);
			Vector3 screen = Camera.main.WorldToScreenPoint(spot);
			bool clear = screen.z > 0f && screen.x > 300f && screen.x < Screen.width - 300 && screen.y > 200f && screen.y < Screen.height - 200;
			clear &= (spot - GameMain.mainPlayer.position).magnitude > 5f;
			foreach (Vector3 other in spots)
			{
				clear &= (other - spot).magnitude > 10f;
			}
			for (int i = 1; i < f.veinCursor; i++)
			{
				clear &= f.veinPool[i].id != i || (f.veinPool[i].pos - spot).magnitude > 8f;
			}
			for (int i = 1; i < f.vegeCursor; i++)
			{
				clear &= f.vegePool[i].id != i || (f.vegePool[i].pos - spot).magnitude > 8f;
			}
			if (clear)
			{
				spots.Add(spot);
			}
		}
		Assert.True(spots.Count > nth, "no clear ground in view");
		return spots[nth];
	}

	// A box picked from the build bar by its keys (5: storage, F1: the box) and placed on the ground
	// with a click is built by the drones; a click on it with empty hands opens its window.
	[Fact]
	public void ABoxPlacedByTheMouseIsBuiltAndItsClickOpensIt()
	{
		Vector3 spot = BuildToolTests.NewGame(0, 2101);
		PlanetFactory f = Site.factory;
		Player player = GameMain.mainPlayer;
		Assert.True(Vector3.Distance(Camera.main.transform.position, player.position) < 60f, "the camera is not near the player");
		Play.Key(KeyCode.Alpha5);
		Play.Key(KeyCode.F1);
		Assert.Equal(2101, player.inhandItemId);
		Play.ClickInWorld(spot);
		Assert.Equal(1, f.prebuildCount);
		Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build it");
		int box = 0;
		for (int i = 1; i < f.entityCursor; i++)
		{
			if (f.entityPool[i].id == i && f.entityPool[i].protoId == 2101)
			{
				box = i;
			}
		}
		Assert.True(box > 0);
		Assert.True((f.entityPool[box].pos - spot).magnitude < 3f);

		Play.Key(KeyCode.Escape);
		Assert.Equal(0, player.inhandItemId);
		Play.ClickInWorld(f.entityPool[box].pos + f.entityPool[box].pos.normalized);
		Assert.True(UIRoot.instance.uiGame.storageWindow.active, "the box's window did not open");
		Assert.Equal(f.entityPool[box].storageId, UIRoot.instance.uiGame.storageWindow.storageId);
	}

	// A belt line placed by the mouse (3, F1: a click at its start, the cursor moved, a click at its
	// end) and a sorter (4, F1) from the belt into a box are built by the drones; the sorter picks
	// from the belt and puts into the box.
	[Fact]
	public void ABeltLineAndASorterIntoABoxAreBuiltByTheMouse()
	{
		Vector3 spot = BuildToolTests.NewGame(3, 2001, 2011);
		PlanetFactory f = Site.factory;
		Vector3 up = spot.normalized;
		Vector3 east = Vector3.Cross(up, Vector3.up).normalized;
		Vector3 north = Vector3.Cross(east, up);
		int box = Site.Build(2101, spot);
		Vector3 a = (spot - north * 3f - east * 2f).normalized * spot.magnitude;
		Vector3 b = (spot - north * 3f).normalized * spot.magnitude;
		Play.Key(KeyCode.Alpha3);
		Play.Key(KeyCode.F1);
		Play.ClickInWorld(a);
		Play.ClickInWorld(b);
		Assert.True(f.prebuildCount > 1, "no belt line was placed");
		Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build the belts");
		int belt = 0;
		for (int i = 1; i < f.entityCursor; i++)
		{
			if (f.entityPool[i].id == i && f.entityPool[i].protoId == 2001 && (belt == 0 || (f.entityPool[i].pos - b).magnitude < (f.entityPool[belt].pos - b).magnitude))
			{
				belt = i;
			}
		}
		Assert.True(belt > 0);

		Play.Key(KeyCode.Escape);
		Play.Key(KeyCode.Alpha4);
		Play.Key(KeyCode.F1);
		Play.ClickInWorld(f.entityPool[belt].pos + f.entityPool[belt].pos.normalized * 0.3f);
		Play.ClickInWorld(f.entityPool[box].pos + f.entityPool[box].pos.normalized * 0.5f);
		Assert.Equal(1, f.prebuildCount);
		Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build the sorter");
		int sorter = f.entityCursor - 1;
		Assert.Equal(2011, f.entityPool[sorter].protoId);
		InserterComponent inserter = f.factorySystem.inserterPool[f.entityPool[sorter].inserterId];
		Assert.Equal(belt, inserter.pickTarget);
		Assert.Equal(box, inserter.insertTarget);
	}

	// A mining line laid by the keys and the mouse: a miner (1, F1) beside an iron vein with the
	// vein behind it, a belt from its front past an arc smelter (1, F2), sorters (4, F1) from the
	// belt into the smelter and from it onto a second belt, a box 2.4 m beside that belt and a
	// sorter into it, a wind turbine (2, F2) and a tesla tower (2, F1) for power, and the smelter's
	// recipe from its window. The drones build all, and iron ingots arrive in the box within 60 s.
	[Fact]
	public void AMiningLineLaidByTheMouseFillsABoxWithIngots()
	{
		BuildToolTests.NewGame(0, 2301, 2302, 2011, 2101, 2203, 2201);
		GameMain.mainPlayer.TryAddItemToPackage(2001, 20, 0, false);
		PlanetFactory f = Site.factory;
		PlanetData planet = GameMain.localPlanet;
		Player player = GameMain.mainPlayer;
		BuildTool_Click tool = player.controller.actionBuild.clickTool;
		// An iron vein and a grid direction away from its group, with the line's ground before it in
		// view, clear of the other veins and of the place the player came down at.
		float[][] layout = { new[] { 0f, 0f }, new[] { 10f, 0f }, new[] { 8f, 3f }, new[] { 2f, 6.2f }, new[] { 10f, 6.2f }, new[] { 3.5f, 8.6f }, new[] { 12.5f, 0f }, new[] { 4f, 3f } };
		Vector3 v = Vector3.zero;
		Vector3 up = Vector3.zero;
		Vector3 fwd = Vector3.zero;
		Vector3 side = Vector3.zero;
		for (int i = 1; i < f.veinCursor; i++)
		{
			if (f.veinPool[i].id != i || f.veinPool[i].type != EVeinType.Iron || (f.veinPool[i].pos - player.position).magnitude > 30f)
			{
				continue;
			}
			Vector3 centre = Vector3.zero;
			int count = 0;
			for (int k = 1; k < f.veinCursor; k++)
			{
				if (f.veinPool[k].id == k && f.veinPool[k].groupIndex == f.veinPool[i].groupIndex)
				{
					centre += f.veinPool[k].pos;
					count++;
				}
			}
			centre /= count;
			up = f.veinPool[i].pos.normalized;
			Vector3 east = Vector3.Cross(Vector3.up, up).normalized;
			Vector3 north = Vector3.Cross(up, east);
			foreach (Vector3 dir in new[] { east, -east, north, -north })
			{
				foreach (Vector3 across in new[] { Vector3.Cross(up, dir), -Vector3.Cross(up, dir) })
				{
					bool clear = Vector3.Dot(dir, f.veinPool[i].pos - centre) > 0.5f * (f.veinPool[i].pos - centre).magnitude;
					foreach (float[] ab in layout)
					{
						Vector3 p = f.veinPool[i].pos + dir * (2.5f + ab[0]) + across * ab[1];
						Vector3 screen = Camera.main.WorldToScreenPoint(p);
						bool seen = screen.z > 0f && screen.x > 100f && screen.x < Screen.width - 100 && screen.y > 100f && screen.y < Screen.height - 100;
						bool room = (p - planet.birthPoint).magnitude > 5f && (p - player.position).magnitude > 3f;
						clear &= seen && room;
						for (int k = 1; k < f.veinCursor; k++)
						{
							clear &= k == i || f.veinPool[k].id != k || (f.veinPool[k].pos - p).magnitude > 2.5f;
						}
					}
					// The line most toward the camera, so that none of its buildings hides another.
					if (clear && (fwd == Vector3.zero || Vector3.Dot(dir, Camera.main.transform.forward) < Vector3.Dot(fwd, Camera.main.transform.forward)))
					{
						v = f.veinPool[i].pos;
						fwd = dir;
						side = across;
					}
				}
			}
		}
		Assert.True(fwd != Vector3.zero, "no iron vein with room for the line in view");
		// A point on the ground, forward and to the side of the miner's place 2.5 m before the vein.
		System.Func<float, float, Vector3> at = (a, b) =>
		{
			Vector3 dir = (v + fwd * (2.5f + a) + side * b).normalized;
			return dir * planet.data.QueryModifiedHeight(dir);
		};
		// Picks a building from the build bar and places it with a click where the preview says Ok.
		System.Action<KeyCode, KeyCode, int, Vector3> place = (bar, key, item, pos) =>
		{
			BuildToolTests.Pick(bar, key, item);
			Engine.MoveMouse(Camera.main.WorldToScreenPoint(pos));
			Play.Frames(3);
			Assert.True(tool.buildPreviews.Count > 0 && tool.buildPreviews[0].condition == EBuildCondition.Ok, item + ": " + (tool.buildPreviews.Count > 0 ? tool.buildPreviews[0].condition.ToString() : "no preview"));
			int before = f.prebuildCount;
			Play.ClickInWorld(pos);
			Assert.True(f.prebuildCount > before, item + " was not placed");
			Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build " + item);
		};
		// A belt or a sorter, from a click at its start to a click at its end; Escape first leaves
		// the tool's last line.
		System.Action<KeyCode, int, Vector3, Vector3> lay = (bar, item, a, b) =>
		{
			Play.Key(KeyCode.Escape);
			BuildToolTests.Pick(bar, KeyCode.F1, item);
			Play.ClickInWorld(a);
			Play.ClickInWorld(b);
			Assert.True(f.prebuildCount > 0, item + " was not placed");
			Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build " + item);
		};

		// The top of the belt nearest a point.
		System.Func<Vector3, Vector3> belt = (pos) =>
		{
			int near = 0;
			for (int i = 1; i < f.entityCursor; i++)
			{
				if (f.entityPool[i].id == i && f.entityPool[i].beltId > 0 && (near == 0 || (f.entityPool[i].pos - pos).magnitude < (f.entityPool[near].pos - pos).magnitude))
				{
					near = i;
				}
			}
			return f.entityPool[near].pos + up * 0.3f;
		};

		// The miner, turned with R until its back is to the vein.
		BuildToolTests.Pick(KeyCode.Alpha1, KeyCode.F1, 2301);
		Engine.MoveMouse(Camera.main.WorldToScreenPoint(at(0f, 0f)));
		Play.Frames(3);
		for (int i = 0; i < 4 && Vector3.Dot(tool.buildPreviews[0].lrot * Vector3.forward, fwd) < 0.9f; i++)
		{
			Play.Key(KeyCode.R);
			Play.Frames(2);
		}
		place(KeyCode.Alpha1, KeyCode.F1, 2301, at(0f, 0f));
		int miner = f.entityCursor - 1;
		Assert.Equal(2301, f.entityPool[miner].protoId);
		Assert.True(f.factorySystem.minerPool[f.entityPool[miner].minerId].veinCount > 0, "the miner has no vein");

		lay(KeyCode.Alpha3, 2001, at(1.5f, 0f), at(10f, 0f));
		lay(KeyCode.Alpha3, 2001, at(10f, 6.2f), at(2f, 6.2f));
		place(KeyCode.Alpha1, KeyCode.F2, 2302, at(8f, 3f));
		int smelter = f.entityCursor - 1;
		Vector3 beside = belt(at(3.5f, 6.2f)) - up * 0.3f + side * 2.4f;
		place(KeyCode.Alpha5, KeyCode.F1, 2101, beside.normalized * planet.data.QueryModifiedHeight(beside.normalized));
		int box = f.entityCursor - 1;
		lay(KeyCode.Alpha4, 2011, belt(at(8f, 0f)), f.entityPool[smelter].pos + up * 0.5f);
		lay(KeyCode.Alpha4, 2011, f.entityPool[smelter].pos + up * 0.5f, belt(at(8f, 6.2f)));
		lay(KeyCode.Alpha4, 2011, belt(at(3.5f, 6.2f)), f.entityPool[box].pos + up * 0.5f);
		place(KeyCode.Alpha2, KeyCode.F2, 2203, at(12.5f, 0f));
		place(KeyCode.Alpha2, KeyCode.F1, 2201, at(4f, 3f));

		// The smelter's window from a click on it, and the iron ingot's recipe from its picker.
		Play.Key(KeyCode.Escape);
		Play.ClickInWorld(f.entityPool[smelter].pos + up);
		UIAssemblerWindow window = UIRoot.instance.uiGame.assemblerWindow;
		Assert.True(window.active, "the smelter's window did not open");
		window.recipeButton.button.onClick.Invoke();
		UIRecipePicker picker = UIRoot.instance.uiGame.recipePicker;
		Assert.True(picker.active, "the recipe picker did not open");
		Play.ClickIconCell(picker.iconImage, LDB.recipes.Select(1).GridIndex);
		Assert.False(picker.active, "the recipe picker did not close on the pick");
		Play.Frames(1);
		Assert.Equal(1, f.factorySystem.assemblerPool[f.entityPool[smelter].assemblerId].recipeId);
		Play.Key(KeyCode.Escape);

		StorageComponent storage = f.factoryStorage.storagePool[f.entityPool[box].storageId];
		Assert.True(Play.Until(() => storage.GetItemCount(1101) > 0, 3600), "no iron ingot arrived in the box within 60 s");
	}

	// A box placed by the mouse half over a built box is refused.
	[Fact]
	public void ABoxOverABuildingIsRefused()
	{
		Vector3 spot = BuildToolTests.NewGame(1, 2101);
		PlanetFactory f = Site.factory;
		Site.Build(2101, spot);
		Play.Key(KeyCode.Alpha5);
		Play.Key(KeyCode.F1);
		Play.ClickInWorld(spot + Vector3.Cross(spot.normalized, Vector3.up).normalized * 1.5f);
		Assert.Equal(0, f.prebuildCount);
		Assert.Equal(EBuildCondition.Collide, GameMain.mainPlayer.controller.actionBuild.clickTool.buildPreviews[0].condition);
	}

	// The upgrade key (U) and a click on a belt, with Mk.II belts in the package, make it a Mk.II
	// belt and use one.
	[Fact]
	public void TheUpgradeToolMakesABeltMkII()
	{
		Vector3 spot = BuildToolTests.NewGame(2, 2002);
		PlanetFactory f = Site.factory;
		Vector3 east = Vector3.Cross(spot.normalized, Vector3.up).normalized;
		Vector3 a = spot;
		Vector3 b = (spot + east).normalized * spot.magnitude;
		int[] belts = Site.Belts(new[] { a, b });
		Play.Key(KeyCode.U);
		Assert.True(UIRoot.instance.uiGame.buildMenu.isUpgradeMode);
		Play.ClickInWorld(a + a.normalized * 0.45f);
		Assert.Equal(2002, f.entityPool[belts[0]].protoId);
		Assert.Equal(2001, f.entityPool[belts[1]].protoId);
		Assert.Equal(9, GameMain.mainPlayer.package.GetItemCount(2002));
	}

	// A blueprint file whose text was damaged reads as null, which the browser shows as corrupt.
	[Fact]
	public void ADamagedBlueprintFileReadsAsNull()
	{
		BlueprintData bp = BlueprintData.CreateNew();
		bp.buildings = new[] { new BlueprintBuilding { index = 0, itemId = 2101, modelIndex = 51, parameters = new int[0] } };
		string path = Path.Combine(Setup.home, "bp", "damaged.txt");
		Assert.True(bp.SaveBlueprintData(path));
		Assert.NotNull(BlueprintData.CreateFromFile(path));
		string text = File.ReadAllText(path);
		int i = text.IndexOf('"') + 5;
		File.WriteAllText(path, text.Substring(0, i) + (text[i] == 'A' ? 'B' : 'A') + text.Substring(i + 1));
		Assert.Null(BlueprintData.CreateFromFile(path));
	}
}
