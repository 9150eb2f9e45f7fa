// Travel: the player goes to another planet of the birth star and back, and each planet's factory is the
// local one while the player is there.
using System;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class TravelTests
{
	// The sandbox starmap's fast travel takes the player to the next planet: the birth planet is left,
	// the other one loads with its factory, becomes local, and takes a building; back home the birth
	// planet's factory is local again with its own buildings and plans.
	[Fact]
	public void ThePlayerBuildsOnAnotherPlanetAndComesBack()
	{
		Play.NewGame(sandbox: true);
		Play.WithoutFaults(TravelTests.GoAndComeBack);
	}

	static void GoAndComeBack()
	{
		PlanetData home = GameMain.localPlanet;
		PlanetData other = Array.Find(home.star.planets, p => p != home && p.type != EPlanetType.Gas);
		Play.Frames(10);
		Vector3 homeAt = Site.Spot(4, 0);
		int homeBox = Site.Build(2101, homeAt);
		int plan = Site.Prebuild(2101, Site.Spot(-4, 0));

		TravelTests.FastTravel(other);
		Assert.Equal(other, GameMain.localPlanet);
		Assert.False(home.factoryLoaded);
		Assert.Equal(other.id, GameMain.mainPlayer.planetId);
		Assert.InRange((GameMain.mainPlayer.uPosition - other.uPosition).magnitude - other.realRadius, -5.0, 10.0);
		Vector3 at = Site.Spot(4, 0);
		int box = Site.Build(2101, at);
		Assert.True(box > 0);
		Assert.Same(other.factory, Site.factory);
		Assert.Equal(at, other.factory.entityPool[box].pos);

		TravelTests.FastTravel(home);
		Assert.Equal(home, GameMain.localPlanet);
		Assert.False(other.factoryLoaded);
		Assert.Equal(homeAt, Site.factory.entityPool[homeBox].pos);
		// The box stands in the reloaded planet's physics by its own colliders only.
		int colliders = 0;
		for (int id = Site.factory.entityPool[homeBox].colliderId; id != 0; id = home.physics.GetColliderData(id).link)
		{
			Assert.Equal(homeBox, home.physics.GetColliderData(id).objId);
			colliders++;
		}
		Assert.Equal(LDB.items.Select(2101).prefabDesc.colliders.Length, colliders);
		// What is planned but not built yet takes its place again too.
		Assert.NotEqual(0, Site.factory.prebuildPool[plan].colliderId);
		Assert.Equal(at, other.factory.entityPool[box].pos);
	}

	// On a gas giant, which has no ground, fast travel leaves the player 20 above its surface.
	[Fact]
	public void FastTravelToAGasGiantStopsAboveIt()
	{
		Play.NewGame(sandbox: true);
		PlanetData giant = Array.Find(GameMain.localPlanet.star.planets, p => p.type == EPlanetType.Gas);
		Play.Frames(10);
		TravelTests.FastTravel(giant);
		Assert.InRange((GameMain.mainPlayer.uPosition - giant.uPosition).magnitude - giant.realRadius, 15.0, 25.0);
	}

	// The starmap (V) opened, the planet fast-travelled to, the starmap closed once the player is there.
	static void FastTravel(PlanetData planet)
	{
		UIGame uiGame = UIRoot.instance.uiGame;
		uiGame.On_V_Switch();
		Assert.True(Play.Until(() => uiGame.starmap.active, 10), "the starmap did not open");
		uiGame.starmap.StartFastTravelToPlanet(planet);
		Assert.True(Play.Until(() => GameMain.localPlanet == planet && planet.factoryLoaded && !GameMain.mainPlayer.fastTravelling), "the player did not reach " + planet.displayName);
		uiGame.On_V_Switch();
		Assert.True(Play.Until(() => !uiGame.starmap.active, 60), "the starmap did not close");
		Play.Frames(10);
	}
}
