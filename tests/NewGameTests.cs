// A new game as the player starts one from the main menu: the galaxy-select screen's controls, the
// opening flight to the birth planet, the Esc menu's pause, and the demo games shipped as saves.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class NewGameTests
{
	// A new game started from the galaxy screen with the opening on (the options' default):
	// the capsule flies its path past the star, drives in, lands, and the player stands on the
	// birth planet when the guide ends.
	[Fact]
	public void TheOpeningFlightLandsOnTheBirthPlanet()
	{
		UIGalaxySelect galaxySelect = NewGameTests.OpenGalaxySelect();
		UIGalaxySelect.isPlayCutScene = true;
		galaxySelect.seedInput.onEndEdit.Invoke("1234");
		galaxySelect.starCountSlider.value = 8f;
		galaxySelect.startButton.onClick.Invoke();
		Assert.True(Play.Until(() => GameMain.isRunning), "the new game did not start");
		Assert.True(GameMain.data.guideRunning, "the opening did not start");
		GuideMissionStandardMode guide = (GuideMissionStandardMode)GameMain.data.guideMission;
		Assert.True(Play.Until(() => GameMain.data.guideComplete, 8000), "the opening had not ended after 8000 ticks, at stage " + guide.stage);
		PlanetData birth = GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId);
		Assert.Same(birth, GameMain.localPlanet);
		Assert.Equal(EMovementState.Walk, GameMain.mainPlayer.movementState);
		double altitude = (GameMain.mainPlayer.uPosition - birth.uPosition).magnitude - birth.realRadius;
		Assert.InRange(altitude, 0.0, 5.0);
		long tick = GameMain.gameTick;
		Play.Frames(2);
		Assert.True(GameMain.gameTick > tick, "the game's clock did not start after the landing");
	}

	static void PressEscape()
	{
		Engine.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Escape);
		Play.Frames(3);
	}

	// Esc opens the menu and pauses the game; Esc again closes it and the game goes on, and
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

	// Ends the game the way the player does, with the Esc menu's return to the main menu.
	static UIMainMenu ToMainMenu()
	{
		if (!GameMain.isRunning || DSPGame.IsMenuDemo)
		{
			Play.NewGame();
		}
		NewGameTests.PressEscape();
		UIRoot.instance.uiGame.escMenu.button5.onClick.Invoke();
		Assert.True(Play.Until(() => UIRoot.instance.uiMainMenu.active, 60), "the Esc menu did not return to the main menu");
		return UIRoot.instance.uiMainMenu;
	}

	static UIGalaxySelect OpenGalaxySelect()
	{
		NewGameTests.ToMainMenu().newGameButton.button.onClick.Invoke();
		Play.Frames(2);
		UIGalaxySelect galaxySelect = UIRoot.instance.galaxySelect;
		Assert.True(galaxySelect.active, "the main menu's new game button did not open the galaxy screen");
		return galaxySelect;
	}

	// The galaxy screen's controls start a combat game with the seed typed, the star count,
	// resource multiplier and aggressiveness chosen, at once with the opening off; a seed that is no
	// number and star counts out of the slider's range are refused; then a peaceful sandbox game.
	[Fact]
	public void TheGalaxyScreenStartsTheGameItsControlsSet()
	{
		UIGalaxySelect galaxySelect = NewGameTests.OpenGalaxySelect();
		UIGalaxySelect.isPlayCutScene = false;
		galaxySelect.seedInput.text = "4321";
		galaxySelect.seedInput.onEndEdit.Invoke(galaxySelect.seedInput.text);
		galaxySelect.seedInput.text = "43x";
		galaxySelect.seedInput.onEndEdit.Invoke(galaxySelect.seedInput.text);
		Assert.Equal("4321", galaxySelect.seedInput.text);
		galaxySelect.starCountSlider.value = 500f;
		Assert.Equal(64, galaxySelect.gameDesc.starCount);
		galaxySelect.starCountSlider.value = 0f;
		Assert.Equal(1, galaxySelect.gameDesc.starCount);
		galaxySelect.starCountSlider.value = 6f;
		galaxySelect.resourceMultiplierBox.itemIndex = 1;
		galaxySelect.combatToggle.isOn = true;
		galaxySelect.combatSettingsButton.onClick.Invoke();
		UICombatSettingsDF combatSettings = galaxySelect.combatSettings;
		Assert.True(combatSettings.active, "the combat settings did not open");
		Assert.Equal(EAggressiveLevel.Normal, combatSettings.combatSettings.aggressiveLevel);
		combatSettings.aggresiveSlider.value = 4f;
		galaxySelect.combatApplyButton.onClick.Invoke();
		Assert.False(combatSettings.active);
		galaxySelect.startButton.onClick.Invoke();
		Assert.False(UIRoot.instance.combatCutscene.active, "the combat opening played with the opening off");
		Assert.True(Play.Until(() => GameMain.isRunning, 600), "the galaxy screen did not start the game");
		GameDesc desc = GameMain.data.gameDesc;
		Assert.Equal(4321, desc.galaxySeed);
		Assert.Equal(6, GameMain.galaxy.starCount);
		Assert.Equal(0.5f, desc.resourceMultiplier);
		Assert.True(desc.isCombatMode);
		Assert.Equal(EAggressiveLevel.Sharp, desc.combatSettings.aggressiveLevel);
		Assert.False(desc.isSandboxMode);

		galaxySelect = NewGameTests.OpenGalaxySelect();
		galaxySelect.starCountSlider.value = 5f;
		galaxySelect.resourceMultiplierBox.itemIndex = 10;
		galaxySelect.sandboxToggle.isOn = true;
		int seed = galaxySelect.gameDesc.galaxySeed;
		galaxySelect.startButton.onClick.Invoke();
		Assert.True(Play.Until(() => GameMain.isRunning, 600), "the galaxy screen did not start the game");
		desc = GameMain.data.gameDesc;
		Assert.Equal(seed, desc.galaxySeed);
		Assert.Equal(5, GameMain.galaxy.starCount);
		Assert.True(desc.isInfiniteResource);
		Assert.True(desc.isPeaceMode);
		Assert.True(desc.isSandboxMode);
		Assert.True(GameMain.sandboxToolsEnabled, "the sandbox game has no sandbox tools");
	}

	// A combat game started from the galaxy screen with the opening on plays the combat
	// cut-scene on the demo save -99; Escape skips it, and the game of the screen's settings starts,
	// with the entity signs and icons the opening hid shown again.
	[Fact]
	public void TheCombatOpeningPlaysThenStartsTheGame()
	{
		UIGalaxySelect galaxySelect = NewGameTests.OpenGalaxySelect();
		Play.WithoutFaults(() =>
		{
			UIGalaxySelect.isPlayCutScene = true;
			galaxySelect.seedInput.onEndEdit.Invoke("2468");
			galaxySelect.starCountSlider.value = 6f;
			galaxySelect.combatToggle.isOn = true;
			galaxySelect.combatSettingsButton.onClick.Invoke();
			galaxySelect.combatSettings.aggresiveSlider.value = 4f;
			galaxySelect.combatApplyButton.onClick.Invoke();
			galaxySelect.startButton.onClick.Invoke();
			UICombatCutscene cutscene = UIRoot.instance.combatCutscene;
			Assert.True(cutscene.active, "the combat opening did not start");
			Play.Key(KeyCode.Escape);
			Assert.True(Play.Until(() => cutscene.mainCutsceneStart, 600), "the combat opening's scene did not play");
			Assert.True(DSPGame.IsCombatCutscene);
			Assert.True(Play.Until(() => GameMain.isRunning && !DSPGame.IsMenuDemo, 600), "the game did not start after the opening");
			Assert.True(cutscene.skipped);
			GameDesc desc = GameMain.data.gameDesc;
			Assert.Equal(2468, desc.galaxySeed);
			Assert.Equal(6, GameMain.galaxy.starCount);
			Assert.True(desc.isCombatMode);
			Assert.Equal(EAggressiveLevel.Sharp, desc.combatSettings.aggressiveLevel);
			Assert.True(Play.Until(() => !cutscene.active, 60), "the combat opening stayed open");
			Assert.True(EntitySignRenderer.showSign, "the new game shows no entity signs after the combat opening");
			Assert.True(EntitySignRenderer.showIcon, "the new game shows no entity icons after the combat opening");
		});
	}

	// The launch splash ends by starting a menu demo behind the main menu; the menu's demo
	// button then starts the demo game shipped as save 1, a game to play, whose UI is its own.
	[Fact]
	public void TheDemoButtonStartsTheDemoGame()
	{
		Play.Boot();
		Play.WithoutFaults(() =>
		{
			DSPGame.StartDemoGame(-1);
			Assert.True(Play.Until(() => GameMain.isRunning, 600), "the menu demo did not start");
			Assert.True(DSPGame.IsMenuDemo);
			UIRoot.instance.OpenMainMenuUI();
			UIRoot.instance.uiMainMenu.demoButton.button.onClick.Invoke();
			Assert.True(Play.Until(() => GameMain.isRunning, 600), "the demo game did not start");
			Assert.False(DSPGame.IsMenuDemo);
			Assert.Equal(20, GameMain.data.gameDesc.galaxySeed);
			Assert.Same(GameMain.data, UIRoot.instance.uiGame.data);
			Assert.Equal(GameMain.galaxy.birthPlanetId, GameMain.mainPlayer.planetId);
			long tick = GameMain.gameTick;
			Play.Frames(30);
			Assert.True(GameMain.gameTick > tick, "the demo game does not run");
		});
	}
}
