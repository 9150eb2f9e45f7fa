/*
 * Carries out Xbox achievement requests through static Microsoft.Xbox.Gdk.Helpers calls, and each
 * update result is reported to one callback. Progress updates can also be queued with AddTask and
 * later sent, one per second, by a coroutine that BeginStoreStats starts. The read methods take a
 * result handle that already exists and inspect only its first achievement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XGamingRuntime;
using static XGamingRuntime.SDK.XBL;

public class XGPAchievementManager : MonoBehaviour
{
	/// <summary>
	/// Created in Start only when Xbox support is on. AddTask fills this queue and
	/// UpdateAllAchievementsToXGP drains it.
	/// </summary>
	private List<AchievementTask> outstandingTasks;

	private void Start()
	{
		if (PARTNER.XGPWORKS)
		{
			outstandingTasks = new List<AchievementTask>();
		}
	}

	private void OnDestroy()
	{
		outstandingTasks = null;
	}

	private void Update()
	{
		_ = PARTNER.XGPWORKS;
	}

	public bool UnlockAchievementAsync(string achvSid)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		// An unlock is sent as progress 100, the same value SetAchievementProgress sends for any
		// input at or above 100.
		global::Microsoft.Xbox.Gdk.Helpers.UnlockAchievement(achvSid, 100u, UpdateAchievementCallBack);
		return true;
	}

	public bool GetAchievementAsync(string achvSid, XblAchievementsGetAchievementResult getAchievementResult)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		global::Microsoft.Xbox.Gdk.Helpers.GetAchievementAsync(achvSid, getAchievementResult);
		return true;
	}

	public bool IsAchievementUnlocked(XblAchievementsResultHandle resultHandle)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		// Only the first achievement in the handle is checked, and its state must be Achieved to
		// return true.
		global::Microsoft.Xbox.Gdk.Helpers.GetAchievements(resultHandle, out var achievements);
		XblAchievement xblAchievement = achievements[0];
		return xblAchievement.ProgressState == XblAchievementProgressState.Achieved;
	}

	public DateTime GetAchievementUnlockTime(XblAchievementsResultHandle resultHandle)
	{
		if (!PARTNER.XGPWORKS)
		{
			return default(DateTime);
		}
		global::Microsoft.Xbox.Gdk.Helpers.GetAchievements(resultHandle, out var achievements);
		XblAchievement xblAchievement = achievements[0];
		if (xblAchievement.ProgressState == XblAchievementProgressState.Achieved)
		{
			return xblAchievement.Progression.TimeUnlocked;
		}
		return default(DateTime);
	}

	public bool SetAchievementProgress(string achvSid, int progress)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		// Progress is clamped into 0..100, so 150 sends 100. A result of 0, including any negative
		// input, returns true without calling the service.
		if (progress < 0)
		{
			progress = 0;
		}
		if (progress > 100)
		{
			progress = 100;
		}
		if (progress == 0)
		{
			return true;
		}
		global::Microsoft.Xbox.Gdk.Helpers.UnlockAchievement(achvSid, (uint)progress, UpdateAchievementCallBack);
		return true;
	}

	public int GetAchievementProgress(XblAchievementsResultHandle resultHandle)
	{
		if (!PARTNER.XGPWORKS)
		{
			return -1;
		}
		int result = 0;
		global::Microsoft.Xbox.Gdk.Helpers.GetAchievements(resultHandle, out var achievements);
		// The progress value arrives as a string. If it does not parse, TryParse leaves 0 and 0 is
		// returned.
		int.TryParse(achievements[0].Progression.Requirements[0].CurrentProgressValue, out result);
		return result;
	}

	public bool AddTask(string achvSid, int progress)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		// Once more than 256 tasks are waiting, further tasks are refused with false.
		if (outstandingTasks.Count > 256)
		{
			return false;
		}
		outstandingTasks.Add(new AchievementTask(achvSid, EAchievementTask.SET_PROGRESS, progress));
		return true;
	}

	public void BeginStoreStats()
	{
		StartCoroutine("UpdateAllAchievementsToXGP");
	}

	private IEnumerator UpdateAllAchievementsToXGP()
	{
		int total = outstandingTasks.Count;
		// Works from the newest task down and removes each one after sending it. Tasks added after
		// the count was taken stay queued for a later run.
		for (int ind = total - 1; ind >= 0; ind--)
		{
			AchievementTask task = outstandingTasks[ind];
			SetAchievementProgress(task.sid, task.iCurValue);
			outstandingTasks.RemoveAt(ind);
			// Spaces the service calls one second apart.
			yield return new WaitForSeconds(1f);
		}
	}

	private void UpdateAchievementCallBack(int result)
	{
		global::Microsoft.Xbox.Gdk.Succeeded(result, "XGP成就数据更新");
	}
}
