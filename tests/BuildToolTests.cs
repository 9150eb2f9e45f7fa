// The build tools driven as the player drives them: the build bar's number keys pick a building, the
// cursor over the ground places it, a click on a building opens its window, the upgrade key and a click
// upgrade a belt; clicks lay a belt line and a sorter from it into a box; a building over another is
// refused; a damaged blueprint file reads as corrupt.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BuildToolTests
{
	// Points the mouse at a point in the world and clicks there.
	static void Click(Vector3 world)
	{
		Engine.MoveMouse(Camera.main.WorldToScreenPoint(world));
		Play.Frames(3);
		Play.Key(KeyCode.Mouse0);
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
		// The game reads the press on its next tick; a frame may pass without one, as in the engine.
		for (int i = 0; i < 3 && f.prebuildCount == 0; i++)
		{
			BuildToolTests.Click(spot);
		}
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
		BuildToolTests.Click(f.entityPool[box].pos + f.entityPool[box].pos.normalized);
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
		BuildToolTests.Click(a);
		for (int i = 0; i < 3 && f.prebuildCount == 0; i++)
		{
			BuildToolTests.Click(b);
		}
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
		BuildToolTests.Click(f.entityPool[belt].pos + f.entityPool[belt].pos.normalized * 0.3f);
		for (int i = 0; i < 3 && f.prebuildCount == 0; i++)
		{
			BuildToolTests.Click(f.entityPool[box].pos + f.entityPool[box].pos.normalized * 0.5f);
		}
		Assert.Equal(1, f.prebuildCount);
		Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build the sorter");
		int sorter = f.entityCursor - 1;
		Assert.Equal(2011, f.entityPool[sorter].protoId);
		InserterComponent inserter = f.factorySystem.inserterPool[f.entityPool[sorter].inserterId];
		Assert.Equal(belt, inserter.pickTarget);
		Assert.Equal(box, inserter.insertTarget);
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
		BuildToolTests.Click(spot + Vector3.Cross(spot.normalized, Vector3.up).normalized * 1.5f);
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
		for (int i = 0; i < 3 && f.entityPool[belts[0]].protoId == 2001; i++)
		{
			BuildToolTests.Click(a + a.normalized * 0.45f);
		}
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
