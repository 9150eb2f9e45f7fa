// The player copies buildings into a blueprint and pastes it elsewhere: the copy tool gathers the
// selection into a blueprint, its string round-trips, and the paste tool places it as prebuilds that
// are built into the same buildings with the same links.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BlueprintPasteTests
{
	// A belt feeding an assembler (gears) through a sorter, copied with the copy tool and pasted 50 m
	// further east from its string, is built again by the drones: the assembler set to gears, the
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

		// The paste tool, as the copy tool hands its blueprint on, released at a spot 50 m east (the
		// stage-0 release of OperatingPrestage, at the point its ground raycast would have hit).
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
		paste.castGroundPosSnapped = controller.actionBuild.planetAux.Snap(Site.Spot(50, 0), true);
		paste.cursorTarget = paste.castGroundPosSnapped;
		paste.cursorValid = true;
		paste.dotsSnapped[0] = BlueprintUtils.RecalculateCursorPos(paste.castGroundPosSnapped, paste.yaw, paste.blueprint, paste.anchorType, paste.segment);
		paste.dotsCursor = 1;
		BlueprintUtils.SnapTropic(controller.actionBuild, paste.blueprint, paste.dotsSnapped, paste.dotsCursor, paste.yaw, paste.segment);
		controller.cmd.stage = 1;
		paste.GenerateBlueprintGratBoxes();
		paste.DeterminePreviewsPrestage(true);
		paste.ActiveColliders(controller.actionBuild.model);
		bool ok = paste.CheckBuildConditions();
		paste.DeterminePreviews();
		paste.DeactiveColliders(controller.actionBuild.model);
		Assert.True(ok, "the paste was refused");
		paste.CreatePrebuilds(false);
		paste.ResetStates();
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
		Site.Build(2203, Site.Spot(50, 6));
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
