/*
 * Finds one Steam leaderboard at startup and uploads a score to it, together with a block of
 * detail integers describing the game, at most once per interval. Start sends an asynchronous
 * find, and its result handler stores the board handle and sets leaderboard_found. Until that
 * happens UploadScore builds its data but sends nothing. Update advances a timer that UploadScore
 * checks, and UploadScore resets it only when an upload is actually sent. Upload results arrive
 * later through a separate handler that only logs them.
 */
using System;
using Steamworks;
using UnityEngine;

public class SteamLeaderboardManager_UniverseMatrix : MonoBehaviour
{
	public static readonly string LEADERBOARD_NAME = "Universe Matrix";

	private CallResult<LeaderboardScoreUploaded_t> uploadCR;

	private CallResult<LeaderboardFindResult_t> findCR;

	[NonSerialized]
	public bool leaderboard_found;

	[NonSerialized]
	public SteamLeaderboard_t leaderboard;

	/// <summary>
	/// Starts above kUploadTimeInterval so the first UploadScore after load is not throttled.
	/// </summary>
	private float timeSinceLastUpload = 100f;

	private const float kUploadTimeInterval = 60f;

	private void Start()
	{
		if (PARTNER.STEAMWORKS)
		{
			findCR = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
			SteamAPICall_t hAPICall = SteamUserStats.FindLeaderboard(LEADERBOARD_NAME);
			findCR.Set(hAPICall);
		}
	}

	private void Update()
	{
		if (PARTNER.STEAMWORKS)
		{
			// Scaled frame time. It only grows while Steamworks is enabled, and UploadScore
			// returns early when Steamworks is off anyway.
			timeSinceLastUpload += Time.deltaTime;
		}
	}

	public void UploadScore(GameData gameData, string playerName)
	{
		if (!PARTNER.STEAMWORKS || timeSinceLastUpload < kUploadTimeInterval)
		{
			return;
		}
		GameDesc gameDesc = gameData.gameDesc;
		try
		{
			// The point total is scaled by 1/3600 and truncated: 7200 gives 2, and anything below
			// 3600 gives 0. A 0 ends the method without uploading or resetting the timer.
			long score = (long)(gameData.history.universeMatrixPointUploaded * 0.0002777777777777778);
			if (score == 0L)
			{
				return;
			}
			ProductionStatistics production = gameData.statistics.production;
			int matrixCount1 = 0;
			int matrixCount2 = 0;
			int matrixCount3 = 0;
			int matrixCount4 = 0;
			int matrixCount5 = 0;
			int matrixCount6 = 0;
			int item1404Count = 0;
			int item1304Count = 0;
			// For each factory with statistics, adds the entry at index 13 of the total array for
			// eight item ids. A null factory slot or null product pool is skipped.
			for (int i = 0; i < production.factoryStatPool.Length; i++)
			{
				if (production.factoryStatPool[i] == null)
				{
					continue;
				}
				ProductStat[] productPool = production.factoryStatPool[i].productPool;
				if (productPool == null)
				{
					continue;
				}
				// productIndices maps an item id to its slot in productPool. The stat object in
				// that slot may be null, in which case that item adds nothing.
				int productIndex = production.factoryStatPool[i].productIndices[6001];
				if (productPool[productIndex] != null)
				{
					matrixCount1 += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[6002];
				if (productPool[productIndex] != null)
				{
					matrixCount2 += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[6003];
				if (productPool[productIndex] != null)
				{
					matrixCount3 += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[6004];
				if (productPool[productIndex] != null)
				{
					matrixCount4 += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[6005];
				if (productPool[productIndex] != null)
				{
					matrixCount5 += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[6006];
				if (productPool[productIndex] != null)
				{
					matrixCount6 += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[1404];
				if (productPool[productIndex] != null)
				{
					item1404Count += (int)productPool[productIndex].total[13];
				}
				productIndex = production.factoryStatPool[i].productIndices[1304];
				if (productPool[productIndex] != null)
				{
					item1304Count += (int)productPool[productIndex].total[13];
				}
			}
			string gameName = gameData.gameName;
			int scoreValue = (int)score;
			// Layout is 14 fixed ints, then one int per UTF-16 code unit of the player name, then
			// one per unit of the game name. For example, "Ann" and "G1" make 19 entries, with the
			// name at 14-16 and the game at 17-18; their lengths sit at 4 and 5 so the two strings
			// can be split apart again.
			int[] details = new int[14 + playerName.Length + gameName.Length];
			details[0] = 0;
			details[1] = gameDesc.galaxySeed;
			details[2] = gameDesc.starCount;
			// Stored in thousandths, rounded to nearest: 1.5 becomes 1500.
			details[3] = (int)(gameDesc.resourceMultiplier * 1000f + 0.5f);
			details[4] = playerName.Length;
			details[5] = gameName.Length;
			details[6] = matrixCount1;
			details[7] = matrixCount2;
			details[8] = matrixCount3;
			details[9] = matrixCount4;
			details[10] = matrixCount5;
			details[11] = matrixCount6;
			details[12] = item1404Count;
			details[13] = item1304Count;
			int detailIndex = 14;
			for (int j = 0; j < playerName.Length; j++)
			{
				int ch = playerName[j];
				details[detailIndex] = ch;
				detailIndex++;
			}
			for (int k = 0; k < gameName.Length; k++)
			{
				int ch = gameName[k];
				details[detailIndex] = ch;
				detailIndex++;
			}
			// When the board is not yet found, nothing is sent and the timer is not reset, so the
			// next call tries again at once.
			if (leaderboard_found)
			{
				timeSinceLastUpload = 0f;
				uploadCR = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
				// KeepBest asks Steam to keep the user's existing entry when it is better than
				// this one.
				SteamAPICall_t hAPICall = SteamUserStats.UploadLeaderboardScore(leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, scoreValue, details, details.Length);
				uploadCR.Set(hAPICall);
			}
		}
		catch (Exception ex)
		{
			// Any exception raised while reading game data or building details is logged and
			// swallowed.
			Debug.LogError($"upload universe matrix score failed, {ex}");
		}
	}

	/// <summary>
	/// Runs from the Steam call result. A failure is logged with the success flag but not retried.
	/// </summary>
	private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t callback, bool bIOFailure)
	{
		if (!PARTNER.STEAMWORKS)
		{
			return;
		}
		if (callback.m_bSuccess != 1 || bIOFailure)
		{
			Debug.LogError("upload universe matrix score failed" + callback.m_bSuccess);
		}
		else
		{
			Debug.Log("uploaded universe matrix score");
		}
	}

	/// <summary>
	/// On failure leaderboard_found stays false and no new search is started, so this component
	/// never uploads.
	/// </summary>
	private void OnLeaderboardFound(LeaderboardFindResult_t callback, bool bIOFailure)
	{
		if (PARTNER.STEAMWORKS)
		{
			if (callback.m_bLeaderboardFound != 1 || bIOFailure)
			{
				Debug.LogError("leaderboard not found!");
				return;
			}
			leaderboard_found = true;
			leaderboard = callback.m_hSteamLeaderboard;
		}
	}
}
