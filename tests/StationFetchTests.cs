// Logistic stations that demand an item fetch it with their own drones and vessels from a supplying
// station that has none.
using System;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StationFetchTests
{
	// A powered station demanding at most 60 iron ingots sends its 5 drones to a station on the planet
	// that supplies 100 and has no drones; they bring the demand to its maximum and no more, and no
	// order is left on either slot.
	[Fact]
	public void DronesFetchFromASupplierWithoutDrones()
	{
		Play.NewGame();
		(int a, int b) = StationFetchTests.SupplyAndFetchingDemand();
		StationComponent from = StationFetchTests.Station(Site.factory, a);
		StationComponent to = StationFetchTests.Station(Site.factory, b);

		Assert.True(Play.Until(() => to.storage[0].count == 60 && to.idleDroneCount == 5, 3000), "the drones did not fetch the demand");
		Play.Frames(600);
		Assert.Equal(60, to.storage[0].count);
		Assert.Equal(40, from.storage[0].count);
		Assert.Equal(0, to.storage[0].totalOrdered);
		Assert.Equal(0, from.storage[0].totalOrdered);
	}

	// The supplier is dismantled while drones are on their way to fetch from it: they come home
	// empty and the demand's order is called off.
	[Fact]
	public void AGoneSupplierCallsOffTheFetch()
	{
		Play.NewGame();
		(int a, int b) = StationFetchTests.SupplyAndFetchingDemand();
		StationComponent to = StationFetchTests.Station(Site.factory, b);
		Assert.True(Play.Until(() => to.workDroneCount >= 2, 1800), "no drones set out");
		int protoId = 0;
		Site.factory.DismantleFinally(GameMain.mainPlayer, a, ref protoId);

		Assert.True(Play.Until(() => to.idleDroneCount == 5, 3000), "the drones did not come home");
		Assert.Equal(0, to.storage[0].count);
		Assert.Equal(0, to.storage[0].totalOrdered);
	}

	// The demanding station is dismantled while its drones are out to fetch: the supplier's stock
	// is no longer held for them, and no ingot is lost or made (what the drones already held goes to
	// the player with them).
	[Fact]
	public void DismantlingTheFetcherReleasesTheSupplier()
	{
		Play.NewGame();
		(int a, int b) = StationFetchTests.SupplyAndFetchingDemand();
		StationComponent from = StationFetchTests.Station(Site.factory, a);
		Assert.True(Play.Until(() => StationFetchTests.Station(Site.factory, b).workDroneCount >= 2, 1800), "no drones set out");
		StorageComponent package = GameMain.mainPlayer.package;
		int drones = package.GetItemCount(5001);
		int iron = package.GetItemCount(1101);
		int protoId = 0;
		Site.factory.DismantleFinally(GameMain.mainPlayer, b, ref protoId);

		Assert.Equal(drones + 5, package.GetItemCount(5001));
		Assert.Equal(100, from.storage[0].count + package.GetItemCount(1101) - iron);
		Assert.Equal(0, from.storage[0].totalOrdered);
	}

	// An interstellar station on the birth planet that demands iron ingots sends its vessel, warping,
	// to a station on the next planet that supplies them and has no vessels, and it comes home with a
	// full load.
	[Fact]
	public void VesselsFetchFromASupplierWithoutVessels()
	{
		Play.NewGame();
		PlanetData home = GameMain.localPlanet;
		PlanetData other = Array.Find(home.star.planets, p => p != home && p.type != EPlanetType.Gas);
		PlanetFactory there = GameMain.data.GetOrCreateFactory(other);
		int a = Site.BuildOn(there, 2104, Site.Pole(other, 0, 0));
		int b = Site.Build(2104, Site.Spot(-30, 0));
		for (int k = 0; k < 4; k++)
		{
			Site.Build(2203, Site.Spot(-30 + k * 3, 9));
		}
		StationComponent from = StationFetchTests.Station(there, a);
		StationComponent to = StationFetchTests.Station(Site.factory, b);
		there.transport.SetStationStorage(from.id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.Supply, GameMain.mainPlayer);
		Site.factory.transport.SetStationStorage(to.id, 0, 1101, 1000, ELogisticStorage.Demand, ELogisticStorage.Demand, GameMain.mainPlayer);
		GameMain.history.UnlockTechFunction(17, 0.0, 1);
		to.idleShipCount += 1;
		int carries = GameMain.history.logisticShipCarries;
		Assert.True(Play.Feed(Site.factory, b, 1210, 2));
		Assert.True(Play.Feed(there, a, 1101, carries));

		Assert.True(Play.Until(() => to.storage[0].count > 0, 3600), "no vessel fetched");
		Assert.Equal(carries, to.storage[0].count);
		Assert.Equal(0, from.storage[0].count);
		Assert.Equal(0, to.storage[0].totalOrdered);
		Assert.Equal(0, from.storage[0].totalOrdered);
		Assert.Equal(1, to.warperCount);
	}

	// Two powered stations 60 m apart: one supplies iron ingots (100 of them, no drones), the other
	// demands at most 60 and has 5 drones; returns their entity ids.
	static (int, int) SupplyAndFetchingDemand()
	{
		PlanetFactory f = Site.factory;
		int a = Site.Build(2103, Site.Spot(-30, 0));
		int b = Site.Build(2103, Site.Spot(30, 0));
		Site.Build(2203, Site.Spot(-30, 7));
		Site.Build(2203, Site.Spot(30, 7));
		f.transport.SetStationStorage(StationFetchTests.Station(f, a).id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.None, GameMain.mainPlayer);
		f.transport.SetStationStorage(StationFetchTests.Station(f, b).id, 0, 1101, 60, ELogisticStorage.Demand, ELogisticStorage.None, GameMain.mainPlayer);
		StationFetchTests.Station(f, b).idleDroneCount += 5;
		Assert.True(Play.Feed(f, a, 1101, 100));
		return (a, b);
	}

	static StationComponent Station(PlanetFactory f, int entityId)
	{
		return f.transport.stationPool[f.entityPool[entityId].stationId];
	}
}
