// The advisor, the abnormality checks, the tutorials, the random tips and the popup cards, as the tables
// feed them in a new game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class AdvisorTests
{
	// The tips whose checks the player meets come up: the game's start, a power pole built (ADV_OnBuild)
	// and a machine without power (ADV_FactoryNoPower). Each is dismissed with a double click once shown.
	[Fact]
	public void TipsComeUpForWhatThePlayerDoes()
	{
		Play.NewGame();
		UIAdvisorTip advisor = UIRoot.instance.uiGame.advisorTip;
		HashSet<int> shown = new HashSet<int>();
		Site.Build(2201, Site.Spot(-20f, 10f));
		Site.Build(2303, Site.Spot(-30f, 10f));
		Assert.True(Play.Until(() =>
		{
			if (advisor.playingTip != null && shown.Add(advisor.playingTip.ID))
			{
				Assert.Equal(Localization.Translate("advisor-tip-" + advisor.playingTip.ID), advisor.playingTip.script);
				advisor.OnPanelClick();
				advisor.OnPanelClick();
			}
			return shown.IsSupersetOf(new int[] { 4, 6, 7 });
		}, 3000), "tips shown: " + string.Join(",", shown));
	}

	// A new game is clean; the developer console's use (as XConsole's giveitem reports it) is recorded by
	// ABN_UseConsole and kept through a save.
	[Fact]
	public void ConsoleUseIsRecordedAndKeptThroughASave()
	{
		Play.NewGame();
		Play.Frames(5);
		Assert.True(GameMain.data.abnormalData.NothingAbnormal(), "a new game is abnormal: " + string.Join(",", GameMain.data.abnormalData.runtimeDatas.Select(r => r.protoId)));
		GameMain.gameScenario.NotifyOnUseConsole(1, 1001, 10, -1, -1);
		Assert.True(GameMain.data.abnormalData.IsAbnormalTriggerred(1));
		Assert.True(GameSave.SaveCurrentGame("abnormality-test"));

		DSPGame.StartGame("abnormality-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		Assert.True(GameMain.data.abnormalData.IsAbnormalTriggerred(1));
		Assert.Equal(new long[] { 1, 1001, 10, -1, -1 }, GameMain.data.abnormalData.GetAbnormalityEvidences(1, 0));
	}

	// G opens the tutorial window on the tutorials unlocked so far; picking one shows it; G closes it.
	[Fact]
	public void TutorialWindowOpensOnGAndShowsAPickedTutorial()
	{
		Play.NewGame();
		Assert.True(Play.Until(() => GameMain.history.TutorialUnlocked(1)), "the first tutorial did not unlock");
		UITutorialWindow window = UIRoot.instance.uiGame.tutorialWindow;
		Play.Key(KeyCode.G);
		Assert.True(window.active);
		Assert.True(window.entryList.ItemCount > 0);
		window.entryList.OnSelect(window.entryList.GetItemNode(0));
		Assert.Equal(1, window.tutorialId);
		Assert.Equal(Localization.Translate("tutorial-1-pre"), window.preText.text);
		Engine.PressKey(KeyCode.G);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.G);
		Assert.False(window.active);
	}

	// The game menu's first random tip pops once its delay is over.
	[Fact]
	public void RandomTipPops()
	{
		Play.NewGame();
		UIRandomTip tip = UIRoot.instance.uiGame.gameMenu.randTipButton0;
		Assert.True(Play.Until(() => tip.active, 1200), "the random tip did not pop");
	}

	// An unlocked achievement's popup card stays up.
	[Fact]
	public void AchievementPopupCardStays()
	{
		Play.NewGame();
		int id = LDB.achievements.dataArray.First(a => !DSPGame.achievementSystem.IsLocalAchievementUnlocked(a.ID)).ID;
		DSPGame.achievementSystem.UnlockAchievement(id, GameMain.gameTick);
		Play.Frames(30);
		UIVariousPopupCard[] cards = UIRoot.instance.uiGame.variousPopupGroup.GetComponentsInChildren<UIVariousPopupCard>(false);
		Assert.Contains(cards, c => c.active && c.data == LDB.achievements.Select(id));
	}

	// A peaceful game's cosmic messages move along their orbits, each with its doodad's logic.
	[Fact]
	public void CosmicMessagesTickInAPeacefulGame()
	{
		Play.NewGame();
		CosmicMessageManager manager = GameMain.gameScenario.cosmicMessageManager;
		CosmicMessageData message = manager.messages[1];
		Assert.Equal(1, message.protoId);
		Assert.NotNull(LDB.doodads.Select(message.doodadProtoId));
		VectorLF3 before = message.uPosition;
		Play.Frames(60);
		Assert.True((message.uPosition - before).magnitude > 0.0 && !double.IsNaN(message.uPosition.x), "the message did not move: " + message.uPosition);
		Assert.Equal(0, manager.messages[manager.messages.Length - 1].protoId);
	}

	// In a combat game, a click on the Dark Fog communicator, seen in space at the birth star, opens its window.
	[Fact]
	public void ClickingTheCommunicatorOpensItsWindow()
	{
		Play.NewGame(true);
		CosmicMessageManager manager = GameMain.gameScenario.cosmicMessageManager;
		int index = Play.SailBeforeTheCommunicator(0.0);
		Play.ClickInWorld(manager.messageSimulators[index].transform.position);
		Assert.True(UIRoot.instance.uiGame.dfCommunicatorWindow.active, "the communicator window did not open");
	}
}
