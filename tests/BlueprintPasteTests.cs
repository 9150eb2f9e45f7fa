// The player copies buildings into a blueprint and pastes it elsewhere: the copy tool gathers the
// selection into a blueprint, its string round-trips, and the paste tool places it where the player
// clicks as prebuilds that are built into the same buildings with the same links.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BlueprintPasteTests
{
	// A belt feeding an assembler (gears) through a sorter, copied with the copy tool and pasted from
	// its string by a click elsewhere, is built again by the drones: the assembler set to gears, the
	// sorter reaching from the pasted belt into its slot, the belts in one line; and it makes gears.
	[Fact]
	public void CopiedBuildingsArePastedElsewhere()
	{
		Play.NewGame();
		GameMain.history.UnlockTech(2701);
		PlanetFactory f = Site.factory;
		PlayerController controller = GameMain.mainPlayer.controller;
		int assembler = Site.Build(2303, Site.Spot(10, 0), 5);
		// Five belts across the assembler's -x insert slot, 1.5 m out, and a sorter from the middle one.
		Quaternion rot = f.entityPool[assembler].rot;
		Pose end = LDB.models.Select(f.entityPool[assembler].modelIndex).prefabDesc.slotPoses[3];
		Vector3 pos2 = f.entityPool[assembler].pos + rot * end.position;
		Vector3 beltAt = pos2 + rot * end.forward * 1.5f;
		Vector3[] points = new Vector3[5];
		for (int i = 0; i < 5; i++)
		{
			points[i] = (beltAt + rot * Vector3.forward * (i - 2)).normalized * beltAt.magnitude;
		}
		int[] belts = Site.Belts(points);
		int sorter = BlueprintPasteTests.Sorter(belts[2], assembler, 3, points[2], pos2);
		Assert.True(sorter > 0);

		List<string> faults = new List<string>();
		Application.LogCallback log = (condition, stack, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				faults.Add(condition + "\n" + stack);
			}
		};
		Application.logMessageReceived += log;

		// The copy tool, opened as the player's key does, with these buildings selected.
		controller.OpenBlueprintCopyMode();
		BuildTool_BlueprintCopy copy = controller.actionBuild.blueprintCopyTool;
		Assert.True(Play.Until(() => copy.active, 10), "the copy tool did not open");
		foreach (int id in belts)
		{
			copy.selectedObjIds.Add(id);
		}
		copy.selectedObjIds.Add(assembler);
		copy.selectedObjIds.Add(sorter);
		copy.ArrangeSelection();
		copy.RefreshBlueprintData();
		Assert.Equal(7, copy.blueprint.buildings.Length);

		BlueprintData back = new BlueprintData();
		back.FromBase64String(copy.blueprint.ToBase64StringBuilder().ToString());
		Assert.True(back.isValid);
		Assert.Equal(7, back.buildings.Length);

		// The paste tool, as the copy tool hands its blueprint on, and a click on the ground 10 m west
		// and 10 m north, once the camera has drawn back to its build view.
		HashSet<int> before = new HashSet<int>();
		for (int e = 1; e < f.entityCursor; e++)
		{
			if (f.entityPool[e].id == e)
			{
				before.Add(e);
			}
		}
		GameMain.mainPlayer.TryAddItemToPackage(2001, 5, 0, false);
		GameMain.mainPlayer.TryAddItemToPackage(2011, 1, 0, false);
		GameMain.mainPlayer.TryAddItemToPackage(2303, 1, 0, false);
		controller.OpenBlueprintPasteMode(back, "");
		BuildTool_BlueprintPaste paste = controller.actionBuild.blueprintPasteTool;
		Assert.True(Play.Until(() => paste.active, 10), "the paste tool did not open");
		Play.Frames(120);
		Engine.MoveMouse(Camera.main.WorldToScreenPoint(Site.Spot(-10, 10)));
		Play.Frames(3);
		Play.Key(KeyCode.Mouse0);
		Assert.True(Play.Until(() => f.prebuildCount > 0, 10), "the click pasted nothing");
		Play.Frames(10);
		controller.actionBuild.Close();
		Application.logMessageReceived -= log;
		Assert.True(faults.Count == 0, string.Join("\n----\n", faults));

		Assert.True(Play.Until(() => f.prebuildCount == 0, 3600), "the drones did not build it");
		List<int> built = new List<int>();
		for (int e = 1; e < f.entityCursor; e++)
		{
			if (f.entityPool[e].id == e && !before.Contains(e))
			{
				built.Add(e);
			}
		}
		Assert.Equal(7, built.Count);
		int newAssembler = built.Find(e => f.entityPool[e].assemblerId > 0);
		int newSorter = built.Find(e => f.entityPool[e].inserterId > 0);
		Assert.True(newAssembler > 0 && newSorter > 0);
		Assert.Equal(5, f.factorySystem.assemblerPool[f.entityPool[newAssembler].assemblerId].recipeId);
		List<int> belts2 = built.FindAll(e => f.entityPool[e].beltId > 0);
		Assert.Equal(5, belts2.Count);
		Assert.Equal(4, belts2.FindAll(e => f.cargoTraffic.beltPool[f.entityPool[e].beltId].outputId > 0).Count);
		InserterComponent arm = f.factorySystem.inserterPool[f.entityPool[newSorter].inserterId];
		Assert.Equal(newAssembler, arm.insertTarget);
		Assert.True(f.entityPool[arm.pickTarget].beltId > 0);
		Assert.Contains(arm.pickTarget, built);
		Vector3 slotAt = f.entityPool[newAssembler].pos + f.entityPool[newAssembler].rot * end.position;
		Assert.True((arm.pos2 - slotAt).magnitude < 0.8f);
		Assert.True((f.entityPool[newSorter].pos - f.entityPool[arm.pickTarget].pos).magnitude < 0.5f);

		// Powered, it makes gears of the ingots put on the pasted belt's first piece.
		Site.Build(2203, Site.Spot(-10, 16));
		int head = f.entityPool[belts2.Find(e => f.cargoTraffic.beltPool[f.entityPool[e].beltId].backInputId == 0)].beltId;
		int put = 0;
		Assert.True(Play.Until(() =>
		{
			if (put < 8 && f.cargoTraffic.PutItemOnBelt(head, 1101, 0))
			{
				put++;
			}
			return f.factorySystem.assemblerPool[f.entityPool[newAssembler].assemblerId].produced[0] > 0;
		}, 3000), "the pasted assembler made no gears");
	}

	// A box placed by a click (5, F1) in a new game, and again at the same spot in a second
	// new game of the same seed, where the first game's colliders are gone with it.
	[Fact]
	public void ASecondGameOfTheSameSeedBuildsWhereTheFirstDid()
	{
		for (int game = 1; game <= 2; game++)
		{
			Play.NewGame();
			GameMain.history.UnlockRecipe(13);
			GameMain.mainPlayer.TryAddItemToPackage(2101, 1, 0, false);
			Play.Frames(30);
			Play.Key(KeyCode.Alpha5);
			Play.Key(KeyCode.F1);
			Engine.MoveMouse(Camera.main.WorldToScreenPoint(Site.Spot(6, 6)));
			Play.Frames(3);
			Play.Key(KeyCode.Mouse0);
			Assert.True(Play.Until(() => Site.factory.prebuildCount == 1, 10), "no box was placed in game " + game);
			Play.Frames(30);
		}
	}

	// A sorter from a belt into a building, placed as BuildTool_Inserter places one.
	static int Sorter(int belt, int building, int slot, Vector3 pos, Vector3 pos2)
	{
		PlanetFactory f = Site.factory;
		int pre = Site.Prebuild(2011, pos, 0, new[] { 1 });
		f.prebuildPool[pre].pos2 = pos2;
		f.prebuildPool[pre].rot = Quaternion.LookRotation(pos2 - pos, pos.normalized);
		f.prebuildPool[pre].rot2 = f.prebuildPool[pre].rot;
		f.WriteObjectConn(-pre, 0, true, building, slot);
		f.WriteObjectConn(-pre, 1, false, belt, -1);
		return Site.Finish(pre, pos);
	}
}
