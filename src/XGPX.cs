/*
 * Static entry point for Xbox features: the player's gamertag, and achievement calls forwarded to
 * the XGPAchievementManager held by the scene instance. Awake registers the instance and OnDestroy
 * clears it. Each achievement method checks PARTNER.XGPWORKS, then the instance, then the manager.
 * When a check fails it returns false, -1 or a default DateTime, so those values can mean "not
 * available" as well as a real result.
 */
using System;
using UnityEngine;
using XGamingRuntime;
using static XGamingRuntime.SDK.XBL;

public class XGPX : MonoBehaviour
{
	private static XGPX instance;

	public static ulong userId;

	/// <summary>
	/// Asks the runtime for the current user's modern gamertag on each read. An empty string means
	/// Xbox support is off or the call threw.
	/// </summary>
	public static string username
	{
		get
		{
			if (!PARTNER.XGPWORKS)
			{
				return "";
			}
			string gamertag = "";
			try
			{
				XGamingRuntime.SDK.XUserGetGamertag(global::Microsoft.Xbox.Gdk.UserHandle, XUserGamertagComponent.Modern, out gamertag);
			}
			catch
			{
				return "";
			}
			return gamertag;
		}
	}

	/// <summary>
	/// Builds the gamertag, "#" and the suffix, so "Name" with suffix "123" gives "Name#123". An
	/// empty suffix is replaced by localized text, and an empty gamertag is returned as is, with no
	/// suffix.
	/// </summary>
	public static string usernameAndSuffix
	{
		get
		{
			if (!PARTNER.XGPWORKS)
			{
				return "";
			}
			string gamertag = username;
			if (string.IsNullOrEmpty(gamertag))
			{
				return gamertag;
			}
			string gamertagSuffix = "";
			try
			{
				XGamingRuntime.SDK.XUserGetGamertag(global::Microsoft.Xbox.Gdk.UserHandle, XUserGamertagComponent.ModernSuffix, out gamertagSuffix);
			}
			catch
			{
				// A failure reading the suffix discards the gamertag too and returns empty.
				return "";
			}
			if (string.IsNullOrEmpty(gamertagSuffix))
			{
				gamertagSuffix = Localization.Translate("XGP标签无后缀");
			}
			gamertagSuffix = "#" + gamertagSuffix;
			return gamertag + gamertagSuffix;
		}
	}

	[SerializeField]
	public XGPAchievementManager achievementManager;

	private void Awake()
	{
		instance = this;
		_ = PARTNER.XGPWORKS;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Only queues a progress update; nothing is sent until BeginStoreStats runs.
	/// </summary>
	public static bool AddTask(string achvSid, int progress)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		if (instance == null)
		{
			return false;
		}
		if (instance.achievementManager == null)
		{
			return false;
		}
		return instance.achievementManager.AddTask(achvSid, progress);
	}

	/// <summary>
	/// True only means the coroutine was started, not that any update succeeded.
	/// </summary>
	public static bool BeginStoreStats()
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		if (instance == null)
		{
			return false;
		}
		if (instance.achievementManager == null)
		{
			return false;
		}
		instance.achievementManager.BeginStoreStats();
		return true;
	}

	public static bool GetAchievementAsync(string achvSid, XblAchievementsGetAchievementResult getAchievementResult)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		if (instance == null)
		{
			return false;
		}
		if (instance.achievementManager == null)
		{
			return false;
		}
		return instance.achievementManager.GetAchievementAsync(achvSid, getAchievementResult);
	}

	/// <summary>
	/// Returns true once the request is issued; the outcome arrives later through the manager's
	/// callback.
	/// </summary>
	public static bool UnlockAchievement(string achvSid)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		if (instance == null)
		{
			return false;
		}
		if (instance.achievementManager == null)
		{
			return false;
		}
		return instance.achievementManager.UnlockAchievementAsync(achvSid);
	}

	public static bool SetAchievementProgress(string achvSid, int progress)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		if (instance == null)
		{
			return false;
		}
		if (instance.achievementManager == null)
		{
			return false;
		}
		return instance.achievementManager.SetAchievementProgress(achvSid, progress);
	}

	public static bool IsAchievementUnlocked(XblAchievementsResultHandle resultHandle)
	{
		if (!PARTNER.XGPWORKS)
		{
			return false;
		}
		if (instance == null)
		{
			return false;
		}
		if (instance.achievementManager == null)
		{
			return false;
		}
		return instance.achievementManager.IsAchievementUnlocked(resultHandle);
	}

	public static int GetAchievementProgress(XblAchievementsResultHandle resultHandle)
	{
		if (!PARTNER.XGPWORKS)
		{
			return -1;
		}
		if (instance == null)
		{
			return -1;
		}
		if (instance.achievementManager == null)
		{
			return -1;
		}
		return instance.achievementManager.GetAchievementProgress(resultHandle);
	}

	public static DateTime GetAchievementUnlockTime(XblAchievementsResultHandle resultHandle)
	{
		if (!PARTNER.XGPWORKS)
		{
			return default(DateTime);
		}
		if (instance == null)
		{
			return default(DateTime);
		}
		if (instance.achievementManager == null)
		{
			return default(DateTime);
		}
		return instance.achievementManager.GetAchievementUnlockTime(resultHandle);
	}

	/// <summary>
	/// Unlike the other members, this shows the box without checking PARTNER.XGPWORKS or the
	/// instance.
	/// </summary>
	public static void ShowGamePreviewMessageBox()
	{
		UIMessageBox.Show(Localization.Translate("游戏预览提示标题"), Localization.Translate("游戏预览提示描述"), Localization.Translate("确定"), 2);
	}
}
