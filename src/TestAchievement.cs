/*
 * Mirrors every achievement's state into an inspector array and lets a developer unlock or reset
 * achievements through boolean fields that are cleared once handled. Update rebuilds states from
 * the achievement system's dictionary and processes per-row and global reset and unlock requests.
 * Only while a game scenario exists does it apply enableAchievement and refresh achEnableStr. The
 * static instance points at the live component between Start and OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestAchievement : MonoBehaviour
{
	private void Start()
	{
		// One row per achievement in LDB; Update fills rows in dictionary order, so the system
		// must hold no more achievements than this, or the write past the end throws.
		this.states = new TestAchievement.AchievementStateDisplay[LDB.achievements.dataArray.Length];
		this.ignoreGameAbnormal = true;
		this.ignoreNotSelfGame = true;
		this.unlockAll = false;
		TestAchievement.instance = this;
	}

	private void OnDestroy()
	{
		TestAchievement.instance = null;
	}

	private void Update()
	{
		if (DSPGame.achievementSystem == null)
		{
			return;
		}
		int num = 0;
		// Row names start with the id, and unlocked ones get a tag; locked ones with a target
		// above 1 and some progress get counts, e.g. id 5 at 3 of 10 gives "5 " + name + "  \t3 /
		// 10".
		foreach (KeyValuePair<int, AchievementState> keyValuePair in DSPGame.achievementSystem.achievements)
		{
			this.states[num].name = keyValuePair.Value.id.ToString() + " ";
			if (keyValuePair.Value.unlocked)
			{
				this.states[num].name = this.states[num].name + "【已解锁】" + LDB.achievements.Select(keyValuePair.Key).name;
			}
			else if (keyValuePair.Value.targetValue > 1L && keyValuePair.Value.progressValue > 0L)
			{
				this.states[num].name = this.states[num].name + LDB.achievements.Select(keyValuePair.Key).name + "  \t" + keyValuePair.Value.progressValue.ToString() + " / " + keyValuePair.Value.targetValue.ToString();
			}
			else
			{
				this.states[num].name = this.states[num].name + LDB.achievements.Select(keyValuePair.Key).name;
			}
			this.states[num].desc = LDB.achievements.Select(keyValuePair.Key).description;
			this.states[num].id = keyValuePair.Value.id;
			this.states[num].progressValue = keyValuePair.Value.progressValue;
			this.states[num].targetValue = keyValuePair.Value.targetValue;
			this.states[num].unlocked = keyValuePair.Value.unlocked;
			this.states[num].unlockTick = keyValuePair.Value.unlockTick;
			num++;
		}
		// Per-row requests run reset before unlock, so a row with both set ends unlocked.
		for (int i = 0; i < this.states.Length; i++)
		{
			if (this.states[i].resetNow)
			{
				DSPGame.achievementSystem.ResetAchievement(this.states[i].id);
				this.states[i].resetNow = false;
			}
			if (this.states[i].unlockNow)
			{
				DSPGame.achievementSystem.UnlockAchievement(this.states[i].id, 0L);
				this.states[i].unlockNow = false;
			}
		}
		for (int j = 0; j < this.states.Length; j++)
		{
			if (this.states[j].resetNow)
			{
				DSPGame.achievementSystem.ResetAchievement(this.states[j].id);
				this.states[j].resetNow = false;
			}
			if (this.states[j].unlockNow)
			{
				DSPGame.achievementSystem.UnlockAchievement(this.states[j].id, 0L);
				this.states[j].unlockNow = false;
			}
		}
		if (this.unlockAll)
		{
			this.unlockAll = false;
			for (int k = 0; k < this.states.Length; k++)
			{
				DSPGame.achievementSystem.UnlockAchievement(this.states[k].id, 0L);
			}
		}
		// Resetting all also turns achievements off for the loaded game, when there is one.
		if (this.resetAll)
		{
			this.resetAll = false;
			DSPGame.achievementSystem.ResetAllAchievement();
			if (GameMain.data != null)
			{
				GameMain.data.gameDesc.achievementEnable = false;
			}
		}
		// Resets only the platform's record: on Steam when Steamworks is on, otherwise on Rail
		// when that is on.
		if (this.resetAllOnlyPlatform)
		{
			this.resetAllOnlyPlatform = false;
			if (PARTNER.STEAMWORKS)
			{
				STEAMX.ResetAllAchievement();
			}
			else if (PARTNER.RAILWORKS)
			{
				RAILX.ResetAllAchievement();
			}
		}
		// Without a scenario, enableAchievement stays pending and achEnableStr keeps its last
		// text.
		if (GameMain.gameScenario == null)
		{
			return;
		}
		// Turns achievements on for the loaded game and notifies the scenario of the enable event.
		if (this.enableAchievement)
		{
			GameMain.data.gameDesc.achievementEnable = true;
			GameMain.gameScenario.NotifyOnCustomEventTriggered(GameScenarioLogic.ECustomEvent.AchievementEnable, -1);
			this.enableAchievement = false;
		}
		if (GameMain.data.gameDesc.achievementEnable)
		{
			this.achEnableStr = "成就启用中！";
			return;
		}
		this.achEnableStr = "成就未启用！";
	}

	public static TestAchievement instance;

	[Header("无视作弊")]
	public bool ignoreGameAbnormal;

	[Header("无视玩家不一致")]
	public bool ignoreNotSelfGame;

	[Header("解锁所有成就")]
	public bool unlockAll;

	[Header("重置所有成就")]
	public bool resetAll;

	[Header("重置所有平台成就")]
	public bool resetAllOnlyPlatform;

	[Header("启用成就")]
	public bool enableAchievement;

	public string achEnableStr;

	public TestAchievement.AchievementStateDisplay[] states;

	[Serializable]
	public struct AchievementStateDisplay
	{
		public string name;

		public string desc;

		public int id;

		public long progressValue;

		public long targetValue;

		public bool unlocked;

		public long unlockTick;

		public bool resetNow;

		public bool unlockNow;
	}
}
