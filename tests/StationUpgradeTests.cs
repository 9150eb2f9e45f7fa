// The upgrade tool turns a planetary logistics station into an interstellar one and back: up, it
// joins the galaxy's vessel trade with what it held; down, the player gets its vessels back.
using System;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StationUpgradeTests
{
	// A planetary station holding iron ingots, upgraded as the upgrade tool does it, sends them by
	// vessel to an interstellar station on the next planet that demands them.
	[Fact]
	public void UpgradedStationSendsVessels()
	{
		(StationComponent from, StationComponent to) = StationUpgradeTests.UpgradedPair();
		Assert.True(from.isStellar);
		Assert.Same(from, GameMain.data.galacticTransport.stationPool[from.gid]);
		Assert.Equal(GameMain.history.logisticShipCarries, from.storage[0].count);
		Assert.Equal(1, from.remotePairCount);
		from.idleShipCount += 2;

		Assert.True(Play.Until(() => to.storage[0].count > 0, 1800), "no vessel delivered");
		Assert.Equal(GameMain.history.logisticShipCarries, to.storage[0].count);
	}

	// Downgraded with a vessel out, the station leaves the galaxy: the player gets its vessels, the
	// unused warper and the vessel's load back, the demand no longer waits for it, the drones stay.
	[Fact]
	public void DowngradeGivesTheVesselsBack()
	{
		(StationComponent from, StationComponent to) = StationUpgradeTests.UpgradedPair();
		from.idleShipCount += 2;
		from.idleDroneCount += 3;
		Assert.True(Play.Until(() => from.workShipCount == 1, 600), "no vessel set out");
		int entityId = from.entityId;
		int gid = from.gid;
		StorageComponent package = GameMain.mainPlayer.package;
		int vessels = package.GetItemCount(5002);
		int warpers = package.GetItemCount(1210);
		int iron = package.GetItemCount(1101);
		GameMain.history.UnlockRecipe(92);

		Assert.True(GameMain.mainPlayer.controller.actionBuild.DoUpgradeObject(entityId, 0, -1, out int error));
		Assert.Equal(0, error);
		Assert.False(from.isStellar);
		Assert.Null(GameMain.data.galacticTransport.stationPool[gid]);
		Assert.Equal(vessels + 2, package.GetItemCount(5002));
		Assert.Equal(warpers + 1, package.GetItemCount(1210));
		Assert.Equal(iron + GameMain.history.logisticShipCarries, package.GetItemCount(1101));
		Assert.Equal(0, to.storage[0].totalOrdered);
		Assert.Equal(3, from.idleDroneCount);
	}

	// Downgraded while its vessel is out to fetch, a demanding station waits for nothing: neither it
	// nor the supplier keeps the trip's order.
	[Fact]
	public void DowngradeCallsOffAFetch()
	{
		Play.NewGame();
		PlanetData other = Array.Find(GameMain.localPlanet.star.planets, p => p != GameMain.localPlanet && p.type != EPlanetType.Gas);
		PlanetFactory there = GameMain.data.GetOrCreateFactory(other);
		int a = Site.BuildOn(there, 2104, Site.Pole(other, 0, 0));
		int b = Site.Build(2104, Site.Spot(-30, 0));
		for (int k = 0; k < 4; k++)
		{
			Site.Build(2203, Site.Spot(-30 + k * 3, 9));
		}
		StationComponent from = there.transport.stationPool[there.entityPool[a].stationId];
		StationComponent to = Site.factory.transport.stationPool[Site.factory.entityPool[b].stationId];
		there.transport.SetStationStorage(from.id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.Supply, GameMain.mainPlayer);
		Site.factory.transport.SetStationStorage(to.id, 0, 1101, 1000, ELogisticStorage.Demand, ELogisticStorage.Demand, GameMain.mainPlayer);
		to.idleShipCount += 1;
		Assert.True(Play.Feed(there, a, 1101, GameMain.history.logisticShipCarries));
		Assert.True(Play.Until(() => to.workShipCount == 1, 600), "no vessel set out");
		GameMain.history.UnlockRecipe(92);
		GameMain.mainPlayer.TryAddItemToPackage(2103, 1, 0, false);

		Assert.True(GameMain.mainPlayer.controller.actionBuild.DoUpgradeObject(b, 0, -1, out int error));
		Assert.Equal(0, error);
		Assert.Equal(0, to.storage[0].totalOrdered);
		Assert.Equal(0, from.storage[0].totalOrdered);
	}

	// A powered planetary station at home holding a vessel load of iron ingots is upgraded through
	// the player's build action with an interstellar station in the package, warp drive researched;
	// then it supplies the ingots to an interstellar station on the next planet that demands them.
	static (StationComponent, StationComponent) UpgradedPair()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		PlanetData home = GameMain.localPlanet;
		PlanetData other = Array.Find(home.star.planets, p => p != home && p.type != EPlanetType.Gas);
		PlanetFactory there = GameMain.data.GetOrCreateFactory(other);
		int a = Site.Build(2103, Site.Spot(-30, 0));
		int b = Site.BuildOn(there, 2104, Site.Pole(other, 0, 0));
		for (int k = 0; k < 4; k++)
		{
			Site.Build(2203, Site.Spot(-30 + k * 3, 9));
			Site.BuildOn(there, 2203, Site.Pole(other, k * 3, 9));
		}
		StationComponent station = f.transport.stationPool[f.entityPool[a].stationId];
		f.transport.SetStationStorage(station.id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.None, GameMain.mainPlayer);
		Assert.True(Play.Feed(f, a, 1101, GameMain.history.logisticShipCarries));
		GameMain.history.UnlockTechFunction(17, 0.0, 1);
		GameMain.history.UnlockRecipe(93);
		GameMain.mainPlayer.TryAddItemToPackage(2104, 1, 0, false);

		Assert.True(GameMain.mainPlayer.controller.actionBuild.DoUpgradeObject(a, 0, 1, out int error));
		Assert.Equal(0, error);
		Assert.Same(station, f.transport.stationPool[f.entityPool[a].stationId]);
		Assert.Equal(2104, f.entityPool[a].protoId);
		StationComponent to = there.transport.stationPool[there.entityPool[b].stationId];
		f.transport.SetStationStorage(station.id, 0, 1101, 1000, ELogisticStorage.Supply, ELogisticStorage.Supply, GameMain.mainPlayer);
		there.transport.SetStationStorage(to.id, 0, 1101, 1000, ELogisticStorage.Demand, ELogisticStorage.Demand, GameMain.mainPlayer);
		Assert.True(Play.Feed(f, a, 1210, 2));
		return (station, to);
	}
}
