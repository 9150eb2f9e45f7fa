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

	static void PressEscape()
	{
		Engine.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Escape);
		Play.Frames(3);
	}

	// Issue 20: Esc opens the menu and pauses the game; Esc again closes it and the game goes on, and
	// so does the menu's continue button.
	[Fact]
	public void EscPausesAndContinueResumes()
	{
		Play.NewGame();
		Play.Frames(10);
		UIEscMenu escMenu = UIRoot.instance.uiGame.escMenu;
		NewGameTests.PressEscape();
		Assert.True(escMenu.active, "Escape did not open the Esc menu");
		Assert.True(GameMain.isPaused, "the Esc menu did not pause the game");
		long tick = GameMain.gameTick;
		Play.Frames(10);
		Assert.Equal(tick, GameMain.gameTick);
		NewGameTests.PressEscape();
		Assert.False(escMenu.active, "Escape in the menu did not close it");
		Assert.False(GameMain.isPaused);
		NewGameTests.PressEscape();
		Assert.True(escMenu.active);
		escMenu.button1.onClick.Invoke();
		Play.Frames(10);
		Assert.False(escMenu.active, "continue left the Esc menu open");
		Assert.False(GameMain.isPaused, "continue did not resume the game");
		Assert.True(GameMain.gameTick > tick);
	}
}
