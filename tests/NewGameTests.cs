// A new game as the player starts one from the main menu: the galaxy-select screen's controls, the
// opening flight to the birth planet, the Esc menu's pause, and the demo games shipped as saves.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class NewGameTests
{
	// Issue 20: with the opening on (the default), the capsule flies its path past the star, drives
	// in, lands, and the player stands on the birth planet when the guide ends.
	[Fact]
	public void TheOpeningFlightLandsOnTheBirthPlanet()
	{
		Play.Boot();
		GameDesc desc = new GameDesc();
		desc.galaxySeed = 1234;
		desc.starCount = 8;
		UIGalaxySelect.isPlayCutScene = true;
		DSPGame.StartGame(desc);
		Assert.True(Play.Until(() => GameMain.isRunning), "the new game did not start");
		Assert.True(GameMain.data.guideRunning, "the opening did not start");
		GuideMissionStandardMode guide = (GuideMissionStandardMode)GameMain.data.guideMission;
		Assert.True(Play.Until(() => GameMain.data.guideComplete, 8000), "the opening had not ended after 8000 ticks, at stage " + guide.stage);
		PlanetData birth = GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId);
		Assert.Same(birth, GameMain.localPlanet);
		Assert.Equal(EMovementState.Walk, GameMain.mainPlayer.movementState);
		double altitude = (GameMain.mainPlayer.uPosition - birth.uPosition).magnitude - birth.realRadius;
		Assert.InRange(altitude, 0.0, 5.0);
	}
}
