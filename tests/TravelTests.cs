// Travel: the player sails to another planet of the birth star and lands, and goes there and back by
// fast travel, each planet's factory being the local one while the player is there.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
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

	// From the birth planet the player rises into sail by the keys, turns the view to the other rocky
	// planet by dragging with the rotate button (the middle one), flies there with W and Shift (the
	// mecha window's infinite energy pays the thrust), brakes with S near it and lands on it.
	[Fact]
	public void ThePlayerSailsToAnotherPlanetAndLands()
	{
		Play.NewGame(sandbox: true);
		Play.WithoutFaults(TravelTests.SailAndLand);
	}

	static void SailAndLand()
	{
		Player player = GameMain.mainPlayer;
		PlanetData home = GameMain.localPlanet;
		PlanetData other = Array.Find(home.star.planets, p => p != home && p.type != EPlanetType.Gas);
		GameMain.history.UnlockTechFunction(4, 2.0, 0);
		UIRoot.instance.uiGame.mechaEnergy.infiniteEnergyButton.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
		Play.Frames(30);
		Play.Key(KeyCode.Space);
		Assert.True(Play.Until(() => player.position.magnitude - home.realRadius > 2f, 30), "the player did not jump");
		Play.Key(KeyCode.Space);
		Assert.True(Play.Until(() => player.movementState == EMovementState.Fly, 30), "the second jump did not take off");
		Engine.PressKey(KeyCode.Space);
		Engine.PressKey(KeyCode.W);
		Assert.True(Play.Until(() => player.movementState == EMovementState.Sail, 900), "the player did not go into sail");
		Engine.ReleaseKey(KeyCode.W);
		Engine.ReleaseKey(KeyCode.Space);

		Engine.PressKey(KeyCode.Mouse2);
		Func<double> aim = () => Vector3.Angle(player.controller.fwdRayUDir, other.uPosition - player.uPosition);
		Assert.True(aim() > 90.0);
		Assert.True(Play.Until(() => { TravelTests.Steer(other); return aim() < 3.0; }, 120), "the view did not turn to " + other.displayName);
		Engine.PressKey(KeyCode.W);
		Engine.PressKey(KeyCode.LeftShift);
		Assert.True(Play.Until(() => { TravelTests.Steer(other); return (other.uPosition - player.uPosition).magnitude - other.realRadius < 2500.0; }, 4000), "the player did not come near " + other.displayName);
		Assert.InRange(player.uVelocity.magnitude, 900.0, 1001.0);
		Engine.ReleaseKey(KeyCode.LeftShift);
		Engine.ReleaseKey(KeyCode.W);
		Engine.PressKey(KeyCode.S);
		Assert.True(Play.Until(() => { TravelTests.Steer(other); return player.movementState != EMovementState.Sail; }, 1500), "the player did not come down from sail");
		Engine.ReleaseKey(KeyCode.S);
		Engine.ReleaseKey(KeyCode.Mouse2);
		// The drag took the cursor off the screen; it comes back to the middle, as the tests after this one expect.
		Engine.MoveMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
		Assert.True(Play.Until(() => player.movementState == EMovementState.Walk && player.controller.actionWalk.isGrounded, 300), "the player did not land");
		Assert.Same(other, player.planetData);
		Assert.Same(other, GameMain.localPlanet);
	}

	// Moves the mouse by as much as turns the view's aim to the planet this frame, as far as a hand
	// moves in a frame (40 pixels); the rotate button turns the view half a degree a pixel.
	static void Steer(PlanetData planet)
	{
		Quaternion view = GameCamera.instance.sailPoser.targetURotWanted;
		Vector3 to = (planet.uPosition - GameMain.mainPlayer.uPosition).normalized;
		float ahead = Vector3.Dot(to, view * Vector3.forward);
		float yaw = Mathf.Atan2(Vector3.Dot(to, view * Vector3.right), ahead) * Mathf.Rad2Deg;
		float pitch = Mathf.Atan2(Vector3.Dot(to, view * Vector3.up), ahead) * Mathf.Rad2Deg;
		Engine.MoveMouse(Input.mousePosition + new Vector3(Mathf.Clamp(yaw * 2f, -40f, 40f), Mathf.Clamp(pitch * 2f, -40f, 40f), 0f));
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
