// Logistic stations: drones carry an item between two stations on one planet, vessels between
// stations on two planets, belts feed and empty a station's slots; saving and dismantling keep
// what is under way.
using System;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StationTests
{
	// A powered station supplying iron ingots sends them by drone to a station that demands them,
	// until the demanding one holds its maximum; the rest stays home.
	[Fact]
	public void DronesCarryFromSupplyToDemand()
	{
		Play.NewGame();
		(int a, int b) = StationTests.SupplyAndDemand();
		StationComponent from = StationTests.Station(a);
		StationComponent to = StationTests.Station(b);

		Assert.True(Play.Until(() => to.storage[0].count == 60 && from.idleDroneCount == 5, 3000), "the drones did not fill the demand");
		Play.Frames(600);
		Assert.Equal(60, to.storage[0].count);
		Assert.Equal(40, from.storage[0].count);
	}

	// A save taken while drones are out keeps what they carry and what the demand has on order:
	// after loading, the demand still fills to its maximum and no more.
	[Fact]
	public void SaveWithDronesOutKeepsTheOrders()
	{
		Play.NewGame();
		(int a, int b) = StationTests.SupplyAndDemand();
		Assert.True(Play.Until(() => StationTests.Station(a).workDroneCount >= 2, 1800), "no drones set out");
		Assert.True(GameSave.SaveCurrentGame("station-test"));

		DSPGame.StartGame("station-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		StationComponent from = StationTests.Station(a);
		StationComponent to = StationTests.Station(b);
		// Home and charged for more trips: only the demand's orders keep them from flying again.
		Assert.True(Play.Until(() => from.idleDroneCount == 5 && from.energy > 2000000, 3000), "the drones did not come home");
		Play.Frames(300);
		Assert.Equal(60, to.storage[0].count);
		Assert.Equal(40, from.storage[0].count);
	}

	// Dismantling a station with drones out gives the player its drones and everything it and they
	// held, and calls off what they were bringing to the other station.
	[Fact]
	public void DismantlingCallsTheDronesBack()
	{
		Play.NewGame();
		(int a, int b) = StationTests.SupplyAndDemand();
		Assert.True(Play.Until(() => StationTests.Station(a).workDroneCount >= 2, 1800), "no drones set out");
		StorageComponent package = GameMain.mainPlayer.package;
		int drones = package.GetItemCount(5001);
		int iron = package.GetItemCount(1101);
		int protoId = 0;
		Site.factory.DismantleFinally(GameMain.mainPlayer, a, ref protoId);
		Assert.Equal(drones + 5, package.GetItemCount(5001));
		Assert.Equal(iron + 100, package.GetItemCount(1101));
		Assert.Equal(0, StationTests.Station(b).storage[0].totalOrdered);
	}

	// A belt ending at a station slot fills the slot of its item; a slot set to output (as the belt
	// build tip sets it) puts the items of its storage slot onto the belt leaving it.
	[Fact]
	public void BeltsFeedAndEmptyAStation()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int station = Site.Build(2103, Site.Spot(0, 20));
		Site.Build(2203, Site.Spot(0, 12));
		f.transport.SetStationStorage(StationTests.Station(station).id, 0, 1101, 100, ELogisticStorage.Supply, ELogisticStorage.None, GameMain.mainPlayer);
		int[] input = new int[4];
		int[] output = new int[4];
		for (int i = 0; i < 4; i++)
		{
			input[i] = Site.Prebuild(2001, Site.Spot(-2, 30 - i * 1.5f));
			output[i] = Site.Prebuild(2001, Site.Spot(5.5f + i * 1.5f, 20));
		}
		for (int i = 0; i + 1 < 4; i++)
		{
			f.WriteObjectConn(-input[i], 0, true, -input[i + 1], 1);
			f.WriteObjectConn(-output[i], 0, true, -output[i + 1], 1);
		}
		f.WriteObjectConn(-input[3], 0, true, station, 0);
		f.WriteObjectConn(-output[0], 1, false, station, 4);
		for (int i = 0; i < 4; i++)
		{
			input[i] = Site.Finish(input[i], Site.Spot(-2, 30 - i * 1.5f));
			output[i] = Site.Finish(output[i], Site.Spot(5.5f + i * 1.5f, 20));
		}
		StationComponent s = StationTests.Station(station);
		Assert.Equal(IODir.Input, s.slots[0].dir);
		Assert.Equal(IODir.Output, s.slots[4].dir);

		int head = f.entityPool[input[0]].beltId;
		Assert.True(Play.Until(() => f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0), 60));
		Assert.True(Play.Until(() => s.storage[0].count == 1, 600), "the belt did not fill the station");
		s.slots[4].storageIdx = 1;
		int tail = f.entityPool[output[3]].beltId;
		Assert.True(Play.Until(() => f.cargoTraffic.GetItemIdAtRear(tail) == 1101, 600), "the station did not fill the belt");
		Assert.Equal(0, s.storage[0].count);
	}

	// Two powered stations 60 m apart: one supplies iron ingots (100 of them, 5 drones), the other
	// demands at most 60; returns their entity ids.
	static (int, int) SupplyAndDemand()
	{
		PlanetFactory f = Site.factory;
		int a = Site.Build(2103, Site.Spot(-30, 0));
		int b = Site.Build(2103, Site.Spot(30, 0));
		Site.Build(2203, Site.Spot(-30, 7));
		Site.Build(2203, Site.Spot(30, 7));
		f.transport.SetStationStorage(StationTests.Station(a).id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.None, GameMain.mainPlayer);
		f.transport.SetStationStorage(StationTests.Station(b).id, 0, 1101, 60, ELogisticStorage.Demand, ELogisticStorage.None, GameMain.mainPlayer);
		StationTests.Station(a).idleDroneCount += 5;
		Assert.True(Play.Feed(f, a, 1101, 100));
		return (a, b);
	}

	static StationComponent Station(int entityId)
	{
		return Site.factory.transport.stationPool[Site.factory.entityPool[entityId].stationId];
	}

	// A vessel of an interstellar station on the birth planet carries iron ingots to one on the
	// next planet that demands them, warping there with warp drive researched.
	[Fact]
	public void VesselsCarryBetweenPlanets()
	{
		Play.NewGame();
		PlanetData home = GameMain.localPlanet;
		PlanetData other = Array.Find(home.star.planets, p => p != home && p.type != EPlanetType.Gas);
		PlanetFactory there = GameMain.data.GetOrCreateFactory(other);
		int a = Site.Build(2104, Site.Spot(-30, 0));
		int b = Site.BuildOn(there, 2104, Site.Pole(other, 0, 0));
		for (int k = 0; k < 4; k++)
		{
			Site.Build(2203, Site.Spot(-30 + k * 3, 9));
			Site.BuildOn(there, 2203, Site.Pole(other, k * 3, 9));
		}
		StationComponent from = StationTests.Station(a);
		StationComponent to = there.transport.stationPool[there.entityPool[b].stationId];
		Site.factory.transport.SetStationStorage(from.id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.Supply, GameMain.mainPlayer);
		there.transport.SetStationStorage(to.id, 0, 1101, 1000, ELogisticStorage.Demand, ELogisticStorage.Demand, GameMain.mainPlayer);
		Assert.Equal(1, from.remotePairCount);
		GameMain.history.UnlockTechFunction(17, 0.0, 1);
		from.idleShipCount += 1;
		Assert.True(Play.Feed(Site.factory, a, 1210, 2));
		Assert.True(Play.Feed(Site.factory, a, 1101, GameMain.history.logisticShipCarries));

		Assert.True(Play.Until(() => to.storage[0].count > 0, 1800), "no vessel delivered");
		Assert.Equal(GameMain.history.logisticShipCarries, to.storage[0].count);
		Assert.Equal(1, from.warperCount);
	}

	// A vessel on its way to a station that is dismantled turns back with its load: a station built
	// after it, which takes the gone one's global id, gets nothing it did not order.
	[Fact]
	public void VesselsToADismantledStationTurnBack()
	{
		Play.NewGame();
		PlanetData home = GameMain.localPlanet;
		PlanetData other = Array.Find(home.star.planets, p => p != home && p.type != EPlanetType.Gas);
		PlanetFactory there = GameMain.data.GetOrCreateFactory(other);
		int a = Site.Build(2104, Site.Spot(-30, 0));
		int b = Site.BuildOn(there, 2104, Site.Pole(other, 0, 0));
		for (int k = 0; k < 4; k++)
		{
			Site.Build(2203, Site.Spot(-30 + k * 3, 9));
		}
		StationComponent from = StationTests.Station(a);
		StationComponent to = there.transport.stationPool[there.entityPool[b].stationId];
		Site.factory.transport.SetStationStorage(from.id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.Supply, GameMain.mainPlayer);
		there.transport.SetStationStorage(to.id, 0, 1101, 1000, ELogisticStorage.Demand, ELogisticStorage.Demand, GameMain.mainPlayer);
		GameMain.history.UnlockTechFunction(17, 0.0, 1);
		from.idleShipCount += 1;
		int carries = GameMain.history.logisticShipCarries;
		Assert.True(Play.Feed(Site.factory, a, 1210, 1));
		Assert.True(Play.Feed(Site.factory, a, 1101, carries));
		Assert.True(Play.Until(() => from.workShipCount == 1, 600), "no vessel set out");
		int gid = to.gid;
		int protoId = 0;
		there.DismantleFinally(GameMain.mainPlayer, b, ref protoId);
		int c = Site.BuildOn(there, 2104, Site.Pole(other, 20, 0));
		StationComponent next = there.transport.stationPool[there.entityPool[c].stationId];
		Assert.Equal(gid, next.gid);
		there.transport.SetStationStorage(next.id, 0, 1101, 1000, ELogisticStorage.Demand, ELogisticStorage.Demand, GameMain.mainPlayer);

		Assert.True(Play.Until(() => from.workShipCount == 0, 3600), "the vessel did not come home");
		Assert.Equal(carries, from.storage[0].count);
		Assert.Equal(0, next.storage[0].count);
		Assert.Equal(0, next.storage[0].totalOrdered);
	}
}
