/*
 * Exposes Steam features to the rest of the game through static methods that forward to one scene
 * instance holding the leaderboard, achievement and cloud-save components. Awake registers that
 * instance and OnDestroy clears it, so a call made before Awake or after destruction does nothing.
 * Each forwarding method checks PARTNER.STEAMWORKS, then the instance, then the target component.
 * If any check fails it returns a fixed default instead of calling, so a false, -1 or 0 result can
 * mean "not available" as well as a real answer.
 */
using Steamworks;
using UnityEngine;

public class STEAMX : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, and the static methods reach the serialized
	/// components only through it. If two instances exist, the one awakened last is used.
	/// </summary>
	private static STEAMX instance;

	/// <summary>
	/// Assigned only in Awake and only when Steamworks is enabled; otherwise it keeps its default
	/// value.
	/// </summary>
	public static CSteamID userId;

	/// <summary>
	/// Reads the persona name again on each access. It returns an empty string when Steamworks is
	/// off or the call throws, so callers never see an exception from it.
	/// </summary>
	public static string username
	{
		get
		{
			if (!PARTNER.STEAMWORKS)
			{
				return "";
			}
			string result = "";
			try
			{
				result = SteamFriends.GetPersonaName();
			}
			catch
			{
				return "";
			}
			return result;
		}
	}

	[SerializeField]
	public SteamLeaderboardManager_ClusterGeneration leaderboard_cluster_generation;

	[SerializeField]
	public SteamLeaderboardManager_PowerConsumption leaderboard_power_consumption;

	[SerializeField]
	public SteamLeaderboardManager_SolarSail leaderboard_solar_sail;

	[SerializeField]
	public SteamLeaderboardManager_UniverseMatrix leaderboard_universe_matrix;

	[SerializeField]
	public SteamAchievementManager achievementManager;

	[SerializeField]
	public SteamCloudSaveManager cloudSaveManager;

	private void Awake()
	{
		instance = this;
		if (PARTNER.STEAMWORKS)
		{
			userId = SteamUser.GetSteamID();
		}
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public static void CheckCloudState()
	{
		// Every cloud method uses this same guard, so a missing instance or cloudSaveManager turns
		// the call into a silent no-op.
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.cloudSaveManager == null))
		{
			instance.cloudSaveManager.CheckCloudState();
		}
	}

	public static void DeleteAllFilesOnSteamRemoteStorage()
	{
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.cloudSaveManager == null))
		{
			instance.cloudSaveManager.DeleteAllCloudFiles();
		}
	}

	public static void WriteGameSaveToCloud(string saveName)
	{
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.cloudSaveManager == null))
		{
			instance.cloudSaveManager.WriteGameSave(saveName);
		}
	}

	public static void ReadGameSaveFromCloud(string saveName)
	{
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.cloudSaveManager == null))
		{
			instance.cloudSaveManager.ReadGameSave(saveName);
		}
	}

	public static void SavePropertyFileToCloud()
	{
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.cloudSaveManager == null))
		{
			instance.cloudSaveManager.WritePropertyToCloud();
		}
	}

	public static void ReadPropertyFlieFromCloud()
	{
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.cloudSaveManager == null))
		{
			instance.cloudSaveManager.ReadPropertyFromCloud();
		}
	}

	/// <summary>
	/// A board is skipped unless it is assigned and its asynchronous find has already succeeded, so
	/// uploads made soon after startup can miss boards that are still being looked up. The username
	/// is read again for each board.
	/// </summary>
	public static void UploadScoreToLeaderboard(GameData gameData)
	{
		if (PARTNER.STEAMWORKS && !(instance == null))
		{
			if (instance.leaderboard_cluster_generation != null && instance.leaderboard_cluster_generation.leaderboard_found)
			{
				instance.leaderboard_cluster_generation.UploadScore(gameData, username);
			}
			if (instance.leaderboard_power_consumption != null && instance.leaderboard_power_consumption.leaderboard_found)
			{
				instance.leaderboard_power_consumption.UploadScore(gameData, username);
			}
			if (instance.leaderboard_solar_sail != null && instance.leaderboard_solar_sail.leaderboard_found)
			{
				instance.leaderboard_solar_sail.UploadScore(gameData, username);
			}
			if (instance.leaderboard_universe_matrix != null && instance.leaderboard_universe_matrix.leaderboard_found)
			{
				instance.leaderboard_universe_matrix.UploadScore(gameData, username);
			}
		}
	}

	/// <summary>
	/// False here can come from a failed guard rather than from the manager, so it does not by
	/// itself mean the unlock was refused.
	/// </summary>
	public static bool UnlockAchievement(string achvSid)
	{
		if (!PARTNER.STEAMWORKS)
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
		return instance.achievementManager.UnlockAchievement(achvSid);
	}

	public static bool SetAchievementProgress(string achvSid, int progress)
	{
		if (!PARTNER.STEAMWORKS)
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

	public static bool IsAchievementUnlocked(string achvSid)
	{
		if (!PARTNER.STEAMWORKS)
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
		return instance.achievementManager.IsAchievementUnlocked(achvSid);
	}

	/// <summary>
	/// -1 marks "no data", which keeps it apart from any progress value the manager returns.
	/// </summary>
	public static int GetAchievementProgress(string achvSid)
	{
		if (!PARTNER.STEAMWORKS)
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
		return instance.achievementManager.GetAchievementProgress(achvSid);
	}

	/// <summary>
	/// 0 is the fallback for every failed guard.
	/// </summary>
	public static long GetAchievementUnlockTime(string achvSid)
	{
		if (!PARTNER.STEAMWORKS)
		{
			return 0L;
		}
		if (instance == null)
		{
			return 0L;
		}
		if (instance.achievementManager == null)
		{
			return 0L;
		}
		return instance.achievementManager.GetAchievementUnlockTime(achvSid);
	}

	public static void ResetAllAchievement()
	{
		if (PARTNER.STEAMWORKS && !(instance == null) && !(instance.achievementManager == null))
		{
			instance.achievementManager.ResetAllAchievement();
		}
	}
}
