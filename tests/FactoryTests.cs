// The factory on a planet: buildings placed as the build tools place them, power reaching them, belts
// carrying cargo, machines making items, storage, and the statistics of what was made.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class FactoryTests
{
	// A wind turbine powers an assembler in its range: both are on one network with capacity.
	[Fact]
	public void PowerReachesABuildingInRange()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int turbine = Site.Build(2203, Site.Spot(0, 0));
		int assembler = Site.Build(2303, Site.Spot(5, 0), 5);
		Assert.True(turbine > 0 && assembler > 0);
		Play.Frames(10);
		PowerSystem power = f.powerSystem;
		int net = power.consumerPool[f.entityPool[assembler].powerConId].networkId;
		Assert.True(net > 0);
		Assert.Equal(net, power.nodePool[f.entityPool[turbine].powerNodeId].networkId);
		Assert.True(power.netPool[net].energyCapacity > 0);
	}

	// A powered assembler set to gears turns iron ingots into gears, and the statistics count them.
	[Fact]
	public void AssemblerMakesGearsAndStatisticsCountThem()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(0, 0));
		int assembler = Site.Build(2303, Site.Spot(5, 0), 5);
		Assert.True(Play.Feed(f, assembler, 1101, 4));
		Assert.True(Play.Until(() => f.factorySystem.assemblerPool[f.entityPool[assembler].assemblerId].produced[0] > 0, 1200));

		int gear = f.PickFrom(assembler, 0, 1201, null, out byte stack, out byte _);
		Assert.Equal(1201, gear);
		Play.Frames(2);
		FactoryProductionStat stat = GameMain.statistics.production.factoryStatPool[f.index];
		Assert.True(stat.productPool[stat.productIndices[1201]].total[6] > 0);
	}

	// An unpowered assembler makes nothing.
	[Fact]
	public void AssemblerWithoutPowerStands()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int assembler = Site.Build(2303, Site.Spot(40, 40), 5);
		Assert.True(Play.Feed(f, assembler, 1101, 4));
		Play.Frames(300);
		Assert.Equal(0, f.factorySystem.assemblerPool[f.entityPool[assembler].assemblerId].produced[0]);
	}

	// A smelter turns ore into ingots; a miner on an iron vein digs ore.
	[Fact]
	public void SmelterAndMinerWork()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(0, 0));
		int smelter = Site.Build(2302, Site.Spot(4, 0), 1);
		Assert.True(Play.Feed(f, smelter, 1001, 2));
		Assert.True(Play.Until(() => f.factorySystem.assemblerPool[f.entityPool[smelter].assemblerId].produced[0] > 0, 1200));

		int vein = 0;
		for (int i = 1; i < f.veinCursor && vein == 0; i++)
		{
			if (f.veinPool[i].id == i && f.veinPool[i].type == EVeinType.Iron)
			{
				vein = i;
			}
		}
		Assert.True(vein > 0, "no iron vein on the birth planet");
		Vector3 at = f.veinPool[vein].pos;
		Site.Build(2203, at + Vector3.Cross(at.normalized, Vector3.up).normalized * 4f);
		int miner = Site.Build(2301, at, 0, new[] { vein });
		Assert.True(Play.Until(() => f.factorySystem.minerPool[f.entityPool[miner].minerId].productCount > 0, 1200));
		Assert.Equal(1001, f.factorySystem.minerPool[f.entityPool[miner].minerId].productId);
	}

	// Cargo put on the head of a belt line arrives at its end.
	[Fact]
	public void BeltCarriesCargoToItsEnd()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Vector3[] points = new Vector3[6];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = Site.Spot(i * 1.5f, 10);
		}
		int[] belts = Site.Belts(points);
		int head = f.entityPool[belts[0]].beltId;
		int tail = f.entityPool[belts[belts.Length - 1]].beltId;
		Assert.True(f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0));
		Assert.True(Play.Until(() => f.cargoTraffic.GetItemIdAtRear(tail) == 1101, 600), "the cargo did not reach the end");
	}

	// A storage box keeps what is put in up to its size and gives it back.
	[Fact]
	public void StorageKeepsItsContents()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int box = Site.Build(2101, Site.Spot(-6, 0));
		StorageComponent storage = f.factoryStorage.storagePool[f.entityPool[box].storageId];
		Assert.Equal(100, f.InsertIntoStorage(box, 1101, 100, 0, out int _));
		Assert.Equal(100, storage.GetItemCount(1101));
		int stack = LDB.items.Select(1101).StackSize;
		int fits = storage.size * stack;
		Assert.Equal(fits - 100, f.InsertIntoStorage(box, 1101, fits, 0, out int _));
		Assert.Equal(fits, storage.GetItemCount(1101));
		Assert.Equal(30, f.PickFromStorage(box, 1101, 30, out int _));
		Assert.Equal(fits - 30, storage.GetItemCount(1101));
	}
}
