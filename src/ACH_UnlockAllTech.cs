/*
 * Unlocks once every published, non-hidden tech in the history counts as done. It rechecks at game
 * begin, on each tech unlock, and on AchievementEnable or AchievementRefresh custom events.
 */
using System.Collections.Generic;

public class ACH_UnlockAllTech : AchievementDeterminator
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
		foreach (KeyValuePair<int, TechState> keyValuePair in this.gameData.history.techStates)
		{
			TechProto techProto = LDB.techs.Select(keyValuePair.Key);
			if (techProto != null && techProto.Published && !techProto.IsHiddenTech)
			{
				TechState value = keyValuePair.Value;
				bool flag = value.unlocked;
				// A tech with MaxLevel above 20 that is not marked unlocked still passes once
				// curLevel exceeds its Level. For example, Level 5 with curLevel 6 passes, but
				// curLevel 5 stops the check.
				if (techProto.MaxLevel > 20 && !flag)
				{
					flag = (value.curLevel > techProto.Level);
				}
				// One unfinished tech is enough to end the check without unlocking; techs missing
				// from LDB, unpublished or hidden are skipped.
				if (!flag)
				{
					return;
				}
			}
		}
		this.Unlock();
		this.Free();
	}
}
