// Stands in for the Steam client API's handle and result types (Steamworks).
namespace Steamworks
{
	public struct CSteamID
	{
		public static readonly CSteamID Nil = default(CSteamID);

		public ulong m_SteamID;
	}

	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = default(SteamAPICall_t);

		public ulong m_SteamAPICall;
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
	}

	public struct UGCFileWriteStreamHandle_t
	{
		public static readonly UGCFileWriteStreamHandle_t Invalid = new UGCFileWriteStreamHandle_t { m_UGCFileWriteStreamHandle = ulong.MaxValue };

		public ulong m_UGCFileWriteStreamHandle;
	}

	/// <summary>
	/// Only OK is defined here; Steamworks has many more result codes, with OK also 1.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1
	}

	public struct UserStatsReceived_t
	{
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public EResult m_eResult;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;

		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;

		public int m_cEntryCount;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
	}

	public struct LeaderboardEntry_t
	{
		public int m_nScore;

		public int m_cDetails;
	}
}
