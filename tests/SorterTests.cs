// Sorters placed as BuildTool_Inserter places them: a prebuild from the start slot (pos, rot) to the
// end slot (pos2, rot2) with its grid length as the one parameter and its filter, its output slot 0
// linked to the end object and its input slot 1 to the start object, then the construction's last step.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class SorterTests
{
	// The world pose of a building's insert slot, as the tool reads it from the prefab.
	static Pose Slot(int entityId, int slot)
	{
		EntityData e = Site.factory.entityPool[entityId];
		return LDB.models.Select(e.modelIndex).prefabDesc.slotPoses[slot].GetTransformedBy(new Pose(e.pos, e.rot));
	}

	// The building's insert slot nearest to a point.
	static int NearestSlot(int entityId, Vector3 to)
	{
		int best = 0;
		for (int i = 1; i < LDB.models.Select(Site.factory.entityPool[entityId].modelIndex).prefabDesc.slotPoses.Length; i++)
		{
			if ((Slot(entityId, i).position - to).sqrMagnitude < (Slot(entityId, best).position - to).sqrMagnitude)
			{
				best = i;
			}
		}
		return best;
	}

	static Vector3 Ground(Vector3 p)
	{
		return p.normalized * (GameMain.localPlanet.realRadius + 0.2f);
	}

	// A sorter (2011) from startObj's slot to endObj's slot (-1 for a belt); returns the entity id.
	static int Sorter(int startObj, int startSlot, Pose start, int endObj, int endSlot, Pose end, int filter = 0)
	{
		PlanetFactory f = Site.factory;
		int pre = Site.Prebuild(2011, start.position, 0, new[] { 1 });
		f.prebuildPool[pre].pos2 = end.position;
		f.prebuildPool[pre].rot = start.rotation;
		f.prebuildPool[pre].rot2 = end.rotation * Quaternion.Euler(0, 180, 0);
		f.prebuildPool[pre].filterId = filter;
		f.WriteObjectConn(-pre, 0, true, endObj, endSlot);
		f.WriteObjectConn(-pre, 1, false, startObj, startSlot);
		return Site.Finish(pre, start.position);
	}

	// A row of belts running along dir and ending at end.
	static int[] BeltsTo(Vector3 end, Vector3 dir, int count)
	{
		Vector3[] points = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			points[i] = Ground(end - dir * ((count - 1 - i) * 1.5f));
		}
		return Site.Belts(points);
	}

	// A building some metres north of a belt, and a sorter from that belt into its nearest slot.
	static (int building, int sorter) Beside(int belt, int itemId, float north, int recipeId = 0, int filter = 0)
	{
		PlanetFactory f = Site.factory;
		Vector3 at = f.entityPool[belt].pos;
		Vector3 east = Vector3.Cross(Vector3.up, at.normalized).normalized;
		int building = Site.Build(itemId, Ground(at + Vector3.Cross(at.normalized, east) * north), recipeId);
		int slot = NearestSlot(building, at);
		Pose end = Slot(building, slot);
		Pose start = new Pose(at, Quaternion.LookRotation(end.position - at, at.normalized));
		return (building, Sorter(belt, -1, start, building, slot, end, filter));
	}

	// A row of belts eastwards, north of the player, with a wind turbine beside it.
	static int[] PoweredRow(int count)
	{
		Site.Build(2203, Site.Spot(-4, 12));
		Vector3[] points = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			points[i] = Site.Spot(i * 1.5f, 10);
		}
		return Site.Belts(points);
	}

	// A powered sorter takes iron from a belt's end into an assembler making gears; another takes the
	// gears out of the assembler into a box.
	[Fact]
	public void SortersFeedAnAssemblerAndEmptyItIntoABox()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(0, -6));
		int assembler = Site.Build(2303, Site.Spot(0, 0), 5);
		Pose slotIn = Slot(assembler, 3);
		Pose slotOut = Slot(assembler, 1);
		int[] belts = BeltsTo(Ground(slotIn.position + slotIn.forward * 1.2f), -slotIn.forward, 4);
		int beltEnd = belts[belts.Length - 1];
		int box = Site.Build(2101, Ground(slotOut.position + slotOut.forward * 2.5f));
		int boxSlot = NearestSlot(box, slotOut.position);

		int feeder = Sorter(beltEnd, -1, new Pose(f.entityPool[beltEnd].pos, slotIn.rotation * Quaternion.Euler(0, 180, 0)), assembler, 3, slotIn);
		int taker = Sorter(assembler, 1, slotOut, box, boxSlot, Slot(box, boxSlot));
		InserterComponent a = f.factorySystem.inserterPool[f.entityPool[feeder].inserterId];
		InserterComponent b = f.factorySystem.inserterPool[f.entityPool[taker].inserterId];
		Assert.Equal((beltEnd, assembler), (a.pickTarget, a.insertTarget));
		Assert.Equal((assembler, box), (b.pickTarget, b.insertTarget));

		int head = f.entityPool[belts[0]].beltId;
		int put = 0;
		StorageComponent storage = f.factoryStorage.storagePool[f.entityPool[box].storageId];
		Assert.True(Play.Until(() =>
		{
			if (put < 6 && f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0))
			{
				put++;
			}
			return storage.GetItemCount(1201) >= 3;
		}, 3600), "no gears reached the box");
		Assert.Equal(0, storage.GetItemCount(1101));
	}

	// A sorter set to iron lets a gear go by on the belt and takes the iron behind it.
	[Fact]
	public void AFilteredSorterTakesOnlyItsItem()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int[] belts = PoweredRow(7);
		(int box, int _) = Beside(belts[3], 2101, 2f, 0, 1101);
		StorageComponent storage = f.factoryStorage.storagePool[f.entityPool[box].storageId];
		int head = f.entityPool[belts[0]].beltId;
		int tail = f.entityPool[belts[belts.Length - 1]].beltId;
		Assert.True(f.cargoTraffic.TryInsertItemAtHead(head, 1201, 1, 0));
		Assert.True(Play.Until(() => f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0), 120));
		Assert.True(Play.Until(() => storage.GetItemCount(1101) == 1 && f.cargoTraffic.GetItemIdAtRear(tail) == 1201, 1200), "the sorter did not sort");
		Assert.Equal(0, storage.GetItemCount(1201));
	}

	// A sorter feeding an assembler lets by what its recipe does not use and takes what it does.
	[Fact]
	public void ASorterFeedsAnAssemblerOnlyWhatItNeeds()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int[] belts = PoweredRow(7);
		(int assembler, int sorter) = Beside(belts[3], 2303, 2.7f, 5);
		AssemblerComponent[] pool = f.factorySystem.assemblerPool;
		int assemblerId = f.entityPool[assembler].assemblerId;
		int head = f.entityPool[belts[0]].beltId;
		int tail = f.entityPool[belts[belts.Length - 1]].beltId;
		Assert.True(f.cargoTraffic.TryInsertItemAtHead(head, 1201, 1, 0));
		Assert.True(Play.Until(() => f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0), 120));
		Assert.True(Play.Until(() => pool[assemblerId].served[0] + pool[assemblerId].produced[0] > 0 && f.cargoTraffic.GetItemIdAtRear(tail) == 1201, 1200), "the assembler was not fed its ingot alone");
		Assert.Equal(0, f.factorySystem.inserterPool[f.entityPool[sorter].inserterId].itemId);
	}

	// A sorter at a full box holds its item until the box has room, then puts it in.
	[Fact]
	public void ASorterAtAFullBoxHoldsItsItem()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int[] belts = PoweredRow(4);
		(int box, int sorter) = Beside(belts[3], 2101, 2f);
		StorageComponent storage = f.factoryStorage.storagePool[f.entityPool[box].storageId];
		int fits = storage.size * LDB.items.Select(1101).StackSize;
		Assert.Equal(fits, f.InsertIntoStorage(box, 1101, fits, 0, out int _));
		int inserter = f.entityPool[sorter].inserterId;
		Assert.True(f.cargoTraffic.TryInsertItemAtHead(f.entityPool[belts[0]].beltId, 1101, 1, 0));
		Assert.True(Play.Until(() => f.factorySystem.inserterPool[inserter].stage == EInserterStage.Inserting, 1200), "the sorter did not bring its item");
		Play.Frames(120);
		Assert.Equal(EInserterStage.Inserting, f.factorySystem.inserterPool[inserter].stage);
		Assert.Equal((1101, 1), (f.factorySystem.inserterPool[inserter].itemId, f.factorySystem.inserterPool[inserter].itemCount));
		Assert.Equal(fits, storage.GetItemCount(1101));

		Assert.Equal(1, f.PickFromStorage(box, 1101, 1, out int _));
		Assert.True(Play.Until(() => storage.GetItemCount(1101) == fits, 600), "the held item did not go in");
		Assert.Equal(0, f.factorySystem.inserterPool[inserter].itemCount);
	}

	// A save taken while a sorter carries its item keeps the sorter's links, filter, length and
	// load; after loading the item arrives.
	[Fact]
	public void ASavedSorterKeepsItsSettingsAndItsLoad()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int[] belts = PoweredRow(4);
		(int box, int sorter) = Beside(belts[3], 2101, 2f, 0, 1101);
		int inserter = f.entityPool[sorter].inserterId;
		Assert.True(f.cargoTraffic.TryInsertItemAtHead(f.entityPool[belts[0]].beltId, 1101, 1, 0));
		Assert.True(Play.Until(() => f.factorySystem.inserterPool[inserter].stage == EInserterStage.Sending, 1200), "the sorter did not pick its item");
		InserterComponent before = f.factorySystem.inserterPool[inserter];
		Assert.True(GameSave.SaveCurrentGame("sorter-test"));

		DSPGame.StartGame("sorter-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		f = Site.factory;
		InserterComponent after = f.factorySystem.inserterPool[inserter];
		Assert.Equal((before.pickTarget, before.pickOffset, before.insertTarget, before.filter, before.stt, before.careNeeds, before.t1, before.t2), (after.pickTarget, after.pickOffset, after.insertTarget, after.filter, after.stt, after.careNeeds, after.t1, after.t2));
		Assert.Equal((before.pos2, before.rot2), (after.pos2, after.rot2));
		Assert.Equal((1101, 1), (after.itemId, after.itemCount));
		Assert.True(Play.Until(() => f.factoryStorage.storagePool[f.entityPool[box].storageId].GetItemCount(1101) == 1, 600), "the carried item did not arrive");
	}
}
