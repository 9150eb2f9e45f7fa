// Stands in for Steam's user stats, achievements and leaderboards (Steamworks): no account is
// signed in, so there are no stats to read or write and no leaderboard answers.
namespace Steamworks
{
	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			return false;
		}

		public static uint GetNumAchievements()
		{
			return 0;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			return false;
		}

		public static bool GetAchievementAndUnlockTime(string pchName, out bool pbAchieved, out uint punUnlockTime)
		{
			pbAchieved = false;
			punUnlockTime = 0;
			return false;
		}

		public static bool SetAchievement(string pchName)
		{
			return false;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return false;
		}

		public static bool SetStat(string pchName, int nData)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			return false;
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			// Gives the invalid call handle, so no result ever arrives; Steam answers later with
			// the board's handle.
			return SteamAPICall_t.Invalid;
		}

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
		{
			return 0;
		}

		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			return SteamAPICall_t.Invalid;
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			return false;
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			return SteamAPICall_t.Invalid;
		}
	}
}
