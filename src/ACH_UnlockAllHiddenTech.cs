/*
 * Unlocks once every published hidden tech in the tech history is unlocked. It rechecks at game
 * begin, on each tech unlock, and on AchievementEnable or AchievementRefresh custom events.
 */
using System.Collections.Generic;

public class ACH_UnlockAllHiddenTech : AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		this.achievementLogic.onGameBegin += this.Check;
		this.achievementLogic.onCustomEventTriggered += this.OnCustomEventTriggered;
		this.achievementLogic.onUnlockTech += this.OnUnlockTech;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onGameBegin -= this.Check;
		this.achievementLogic.onCustomEventTriggered -= this.OnCustomEventTriggered;
		this.achievementLogic.onUnlockTech -= this.OnUnlockTech;
	}

	private void OnUnlockTech(int techId)
	{
		this.Check();
	}

	private void OnCustomEventTriggered(GameScenarioLogic.ECustomEvent eType, int param)
	{
		if (eType == GameScenarioLogic.ECustomEvent.AchievementEnable || eType == GameScenarioLogic.ECustomEvent.AchievementRefresh)
		{
			this.Check();
		}
	}

	private void Check()
	{
		// Returns at the first published hidden tech that is still locked. Techs missing from LDB
		// or unpublished are ignored, so an empty techStates unlocks at once.
		foreach (KeyValuePair<int, TechState> keyValuePair in this.gameData.history.techStates)
		{
			TechProto techProto = LDB.techs.Select(keyValuePair.Key);
			if (techProto != null && techProto.Published && techProto.IsHiddenTech && !keyValuePair.Value.unlocked)
			{
				return;
			}
		}
		this.Unlock();
		this.Free();
	}
}
