/*
 * Three MonoBehaviours each feed one Steam leaderboard from the running game. They share one shape
 * and differ only in how the score is computed, which gates apply and where the score is split.
 * Start asks Steam for the board by name, and OnLeaderboardFound stores its handle; until that
 * callback succeeds, UploadScore still computes everything but sends nothing. Update advances a
 * timer that UploadScore checks, so an upload goes out at most once per 60 seconds, and the timer
 * resets only when one is sent. Each upload ranks the high part of the score and packs the low
 * part, galaxy settings, eight production counts and the player and game names into an int details
 * array.
 */
using UnityEngine;
using System;
using Steamworks;

/// <summary>
/// Ranks by the summed current generation of all Dyson spheres. An upload needs a positive total,
/// proliferator1Count of at least 500, a nonzero planeCount and a scaled score of at least one
/// million.
/// </summary>
public class SteamLeaderboardManager_ClusterGeneration: MonoBehaviour
{
    public static readonly string LEADERBOARD_NAME = "Cluster Generation";

    private const float kUploadTimeInterval = 60.0f;
    /// <summary>
    /// Starts 40 seconds past the interval, so the first UploadScore after the board is found can
    /// send without waiting.
    /// </summary>
    private float timeSinceLastUpload = kUploadTimeInterval + 40f;

    /// <summary>
    /// uploadCR and findCR hold the CallResult objects that route Steam's asynchronous replies to
    /// the handlers below; each is bound to its API call with Set.
    /// </summary>
    CallResult<LeaderboardScoreUploaded_t> uploadCR = null;

    CallResult<LeaderboardFindResult_t> findCR = null;

    /// <summary>
    /// Set only by OnLeaderboardFound; while it is false, UploadScore skips the send.
    /// </summary>
    [NonSerialized]
    public bool leaderboard_found = false;
    [NonSerialized]
    public SteamLeaderboard_t leaderboard = new SteamLeaderboard_t();

    void Start()
    {
        if (!PARTNER.STEAMWORKS) return;
        // The CallResult is created first and then bound to the handle that FindLeaderboard
        // returns; the search is issued only once, here.
        this.findCR = CallResult<LeaderboardFindResult_t>.Create(this.OnLeaderboardFound);
        SteamAPICall_t handle = SteamUserStats.FindLeaderboard(LEADERBOARD_NAME);
        this.findCR.Set(handle);
    }

    void Update()
    {
        if (!PARTNER.STEAMWORKS) return;
        // Accumulates Unity's scaled frame time in seconds.
        this.timeSinceLastUpload += Time.deltaTime;
    }

    public void UploadScore(GameData gameData, string playerName)
    {
        if (!PARTNER.STEAMWORKS) return;
        // Rate limit: calls within 60 seconds of the last actual upload return silently.
        if (this.timeSinceLastUpload < kUploadTimeInterval)
        {
            // No upload yet, restrain the network usage.
            return;
        }
        // Read outside the try block, so a null gameData throws to the caller instead of being
        // logged.
        GameDesc gameDesc = gameData.gameDesc;

        //发电功率分数
        try
        {
            long score = 0;
            for (int i = 0; i < gameData.dysonSpheres.Length; i++)
            {

                if (gameData.dysonSpheres[i] != null)
                {
                    // Null sphere slots are skipped, and the per-tick values are summed into a
                    // long.
                    score += gameData.dysonSpheres[i].energyGenCurrentTick;
                }
            }


            // With no generation there is nothing to rank, so no counts are gathered.
            if (score <= 0)
            {
                return;
            }

            // The total is multiplied by 60 before the split below.
            score *= 60;


            ProductionStatistics production = gameData.statistics.production;

            int proliferator1Count = 0;
            int proliferator2Count = 0;
            int proliferator3Count = 0;
            int proliferator1CountUp = 0;
            int proliferator2CountUp = 0;
            int proliferator3CountUp = 0;
            int planeCount = 0;
            int refineCount = 0;


            // Counts come from each non-null factory's productPool: productIndices maps an item id
            // to a slot, and entry 13 of that product's total array is cast to int and added. All
            // three classes gather the same eight counts this way.
            for (int i = 0; i < production.factoryStatPool.Length; i++)
            {
                if (production.factoryStatPool[i] != null)
                {
                    ProductStat[] arrayP = production.factoryStatPool[i].productPool;
                    if (arrayP != null)
                    {
                        int index = 0;

                        index = production.factoryStatPool[i].productIndices[6001];
                        if (arrayP[index] != null)
                        {
                            proliferator1Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6002];
                        if (arrayP[index] != null)
                        {
                            proliferator2Count += (int)arrayP[index].total[13];

                        }

                        index = production.factoryStatPool[i].productIndices[6003];
                        if (arrayP[index] != null)
                        {
                            proliferator3Count += (int)arrayP[index].total[13];

                        }

                        index = production.factoryStatPool[i].productIndices[6004];
                        if (arrayP[index] != null)
                        {
                            proliferator1CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6005];
                        if (arrayP[index] != null)
                        {
                            proliferator2CountUp += (int)arrayP[index].total[13];

                        }

                        index = production.factoryStatPool[i].productIndices[6006];
                        if (arrayP[index] != null)
                        {
                            proliferator3CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[1404];
                        if (arrayP[index] != null)
                        {
                            planeCount += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[1304];
                        if (arrayP[index] != null)
                        {
                            refineCount += (int)arrayP[index].total[13];
                        }


                    }
                }

            }


            //防作弊，少于500个无法上榜
            if(proliferator1Count <500)
            {
                return;
            }


            // Along with the 500 check above, a game with a zero planeCount never reaches this
            // board.
            if (planeCount == 0)
            {
                return;
            }


            string gameName = gameData.gameName;


            // Split at one million: the quotient is ranked and the remainder goes into d[0].
            // Example: a sphere sum of 2,345,678 becomes 140,740,680 after the multiplication by
            // 60, giving scoreInt 140 and scoreTail 740,680.
            int scoreInt = (int)(score / 1000000L);
            int scoreTail = (int)(score % 1000000L);

            // A scaled score under one million would rank as 0, so it is dropped.
            if (scoreInt == 0)
            {
                return;
            }

            int orderByDESC = scoreInt;

            string t1 = "";
            t1 = playerName;

            // Layout: 14 fixed slots, then one int per character of the player name, then one per
            // character of the game name. d[4] and d[5] store the two lengths, so the tail can be
            // split back into both names.
            int[] d = new int[14 + t1.Length + gameName.Length];
            d[0] = scoreTail;
            d[1] = gameDesc.galaxySeed;
            d[2] = gameDesc.starCount;
            // The multiplier is stored times 1000, rounded half up by adding 0.5 before
            // truncation; 1.2345 becomes 1234.5 + 0.5 = 1235.
            d[3] = (int)(gameDesc.resourceMultiplier * 1000f + 0.5f);
            d[4] = t1.Length;
            d[5] = gameName.Length;



            d[6] = proliferator1Count;
            d[7] = proliferator2Count;
            d[8] = proliferator3Count;
            d[9] = proliferator1CountUp;
            d[10] = proliferator2CountUp;
            d[11] = proliferator3CountUp;
            d[12] = planeCount;
            d[13] = refineCount;

            int index2 = 14;


            // Each char is stored as its UTF-16 code value, so characters beyond ASCII keep their
            // full value; a player name "Ann" fills 65, 110, 110.
            for (int i = 0; i < t1.Length; i++)
            {
                int ascii = (int)t1[i];
                d[index2] = ascii;
                index2++;
            }
            for (int i = 0; i < gameName.Length; i++)
            {
                int ascii = (int)gameName[i];
                d[index2] = ascii;
                index2++;
            }
            // Everything above runs even before the board is found; only this block sends.
            if (this.leaderboard_found)
            {
                // The timer resets before Steam replies, so a failed upload still waits the full
                // interval before the next try.
                timeSinceLastUpload = 0.0f;

                this.uploadCR = CallResult<LeaderboardScoreUploaded_t>.Create(this.OnLeaderboardScoreUploaded);
                // KeepBest keeps the existing entry unless the new ranked value is better under
                // the board's sort order; the details array is sent with the score.
                SteamAPICall_t handle1 = SteamUserStats.UploadLeaderboardScore(this.leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, orderByDESC, d, d.Length);
                this.uploadCR.Set(handle1);


            }
        }
        catch (Exception arg)
        {
            // Exceptions inside the try, for example from a null statistics object or an index
            // outside an array, are logged and not rethrown.
            Debug.LogError("upload cluster generation score failed, " + arg.ToString());
        }
    }

    /// <summary>
    /// Invoked through uploadCR. Failure covers an I/O error and an m_bSuccess other than 1, and
    /// that value is appended to the log.
    /// </summary>
    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (callback.m_bSuccess != 1 || bIOFailure)
        {
            Debug.LogError("upload cluster generation score failed" + callback.m_bSuccess);
            return;
        }
        Debug.Log("uploaded cluster generation score");
    }

    /// <summary>
    /// Invoked through findCR. On failure the flag stays false, and because Start searches only
    /// once, this instance never uploads.
    /// </summary>
    private void OnLeaderboardFound(LeaderboardFindResult_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (callback.m_bLeaderboardFound != 1 || bIOFailure)
        {
            Debug.LogError("leaderboard not found!");
            return;
        }

        // Every later UploadScore sends to the handle stored here.
        this.leaderboard_found = true;
        this.leaderboard = callback.m_hSteamLeaderboard;
    }
}


/// <summary>
/// Ranks by the summed energyConsumption of all non-null factory stat pools. Its only gate is a raw
/// total of at least 1,000,000,000; the production counts fill the details array and gate nothing
/// here.
/// </summary>
public class SteamLeaderboardManager_PowerConsumption: MonoBehaviour
{
    public static readonly string LEADERBOARD_NAME = "Power Consumption";

    private const float kUploadTimeInterval = 60.0f;
    private float timeSinceLastUpload = kUploadTimeInterval + 40f;

    CallResult<LeaderboardScoreUploaded_t> uploadCR = null;

    CallResult<LeaderboardFindResult_t> findCR = null;

    [NonSerialized]
    public bool leaderboard_found = false;
    [NonSerialized]
    public SteamLeaderboard_t leaderboard = new SteamLeaderboard_t();

    /// <summary>
    /// Same single lookup as the other classes, for the "Power Consumption" board.
    /// </summary>
    void Start()
    {
        if (!PARTNER.STEAMWORKS) return;
        this.findCR = CallResult<LeaderboardFindResult_t>.Create(this.OnLeaderboardFound);
        SteamAPICall_t handle = SteamUserStats.FindLeaderboard(LEADERBOARD_NAME);
        this.findCR.Set(handle);
    }

    void Update()
    {
        if (!PARTNER.STEAMWORKS) return;
        this.timeSinceLastUpload += Time.deltaTime;
    }

    public void UploadScore(GameData gameData, string playerName)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (this.timeSinceLastUpload < kUploadTimeInterval)
        {
            // No upload yet, restrain the network usage.
            return;
        }
        // Also read outside the try, so a null gameData is not caught here.
        GameDesc gameDesc=gameData.gameDesc;

        //耗电功率分数
        try
        {
            ProductionStatistics production = gameData.statistics.production;
            long score = 0;

            for (int i = 0; i < production.factoryStatPool.Length; i++)
            {
                if (production.factoryStatPool[i]!=null)
                {
                    // Summed into a long before the threshold check.
                    score += production.factoryStatPool[i].energyConsumption;
                }
            }


            //防作弊，耗电量过低无法上榜
            if (score < 1000000000L)
            {
                return;
            }

            // The total is divided by 10 and then split at one billion. Example: a raw sum of
            // 25,000,000,000 becomes 2,500,000,000, giving scoreInt 2 and scoreTail 500,000,000. A
            // raw sum at the gate, 1,000,000,000, becomes 100,000,000 and gives scoreInt 0, and
            // this class has no zero check before the upload.
            score = score / 10;


            int proliferator1Count = 0;
            int proliferator2Count = 0;
            int proliferator3Count = 0;
            int proliferator1CountUp = 0;
            int proliferator2CountUp = 0;
            int proliferator3CountUp = 0;
            int planeCount = 0;
            int refineCount = 0;


            // A second pass over the pools collects the same eight counts; they go only into d[6]
            // to d[13].
            for (int i = 0; i < production.factoryStatPool.Length; i++)
            {
                if (production.factoryStatPool[i]!=null)
                {
                    ProductStat[] arrayP = production.factoryStatPool[i].productPool;
                    if (arrayP != null)
                    {
                        int index = 0;

                        index = production.factoryStatPool[i].productIndices[6001];
                        if (arrayP[index] != null)
                        {
                            proliferator1Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6002];
                        if (arrayP[index] != null)
                        {
                            proliferator2Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6003];
                        if (arrayP[index] != null)
                        {
                            proliferator3Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6004];
                        if (arrayP[index] != null)
                        {
                            proliferator1CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6005];
                        if (arrayP[index] != null)
                        {
                            proliferator2CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6006];
                        if (arrayP[index] != null)
                        {
                            proliferator3CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[1404];
                        if (arrayP[index] != null)
                        {
                            planeCount += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[1304];
                        if (arrayP[index] != null)
                        {
                            refineCount += (int)arrayP[index].total[13];
                        }
                    }
                }

            }


            string gameName=gameData.gameName;

            int scoreInt = (int)(score / 1000000000L);
            int scoreTail = (int)(score % 1000000000L);
            int orderByDESC = scoreInt;

            string t1 = "";

            t1 = playerName;

            // Same details layout as the other boards, so all three can be decoded the same way.
            int[] d = new int[14 + t1.Length + gameName.Length];
            d[0] = scoreTail;
            d[1] = gameDesc.galaxySeed;
            d[2] = gameDesc.starCount;
            d[3] = (int)(gameDesc.resourceMultiplier * 1000f + 0.5f);
            d[4] = t1.Length;
            d[5] = gameName.Length;

            d[6] = proliferator1Count;
            d[7] = proliferator2Count;
            d[8] = proliferator3Count;
            d[9] = proliferator1CountUp;
            d[10] = proliferator2CountUp;
            d[11] = proliferator3CountUp;

            d[12] = planeCount;
            d[13] = refineCount;

            int index2 = 14;


            for (int i = 0; i < t1.Length; i++)
            {
                int ascii = (int)t1[i];
                d[index2] = ascii;
                index2++;
            }
            for (int i = 0; i < gameName.Length; i++)
            {
                int ascii = (int)gameName[i];
                d[index2] = ascii;
                index2++;
            }

            // The timer resets and the upload is sent only once the board handle is known.
            if (this.leaderboard_found)
            {
                timeSinceLastUpload = 0.0f;


                this.uploadCR = CallResult<LeaderboardScoreUploaded_t>.Create(this.OnLeaderboardScoreUploaded);
                SteamAPICall_t handle1 = SteamUserStats.UploadLeaderboardScore(this.leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, orderByDESC, d, d.Length);
                this.uploadCR.Set(handle1);

            }
        }
        catch (Exception arg)
        {
            Debug.LogError("upload power consumption score failed, " + arg.ToString());
        }
    }

    /// <summary>
    /// Logs the outcome and changes no state.
    /// </summary>
    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (callback.m_bSuccess != 1 || bIOFailure)
        {
            Debug.LogError("upload power consumption score failed" + callback.m_bSuccess);
            return;
        }
        Debug.Log("uploaded power consumption score");
    }

    /// <summary>
    /// On success the handle is stored for later uploads; on failure uploads stay disabled for this
    /// instance.
    /// </summary>
    private void OnLeaderboardFound(LeaderboardFindResult_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (callback.m_bLeaderboardFound != 1 || bIOFailure)
        {
            Debug.LogError("leaderboard not found!");
            return;
        }
        this.leaderboard_found = true;
        this.leaderboard = callback.m_hSteamLeaderboard;
    }
}


/// <summary>
/// Ranks by one production figure: for item id 11901, entry 6 of each factory's total array is
/// summed. An upload needs a total of at least 1,000 and proliferator1Count of at least 500; there
/// is no planeCount check.
/// </summary>
public class SteamLeaderboardManager_SolarSail : MonoBehaviour
{
    public static readonly string LEADERBOARD_NAME = "Solar Sail";

    private const float kUploadTimeInterval = 60.0f;
    private float timeSinceLastUpload = kUploadTimeInterval + 40f;

    CallResult<LeaderboardScoreUploaded_t> uploadCR = null;

    CallResult<LeaderboardFindResult_t> findCR = null;

    [NonSerialized]
    public bool leaderboard_found = false;
    [NonSerialized]
    public SteamLeaderboard_t leaderboard = new SteamLeaderboard_t();

    void Start()
    {
        if (!PARTNER.STEAMWORKS) return;
        this.findCR = CallResult<LeaderboardFindResult_t>.Create(this.OnLeaderboardFound);
        SteamAPICall_t handle = SteamUserStats.FindLeaderboard(LEADERBOARD_NAME);
        this.findCR.Set(handle);
    }

    void Update()
    {
        if (!PARTNER.STEAMWORKS) return;
        this.timeSinceLastUpload += Time.deltaTime;
    }

    public void UploadScore(GameData gameData, string playerName)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (this.timeSinceLastUpload < kUploadTimeInterval)
        {
            // No upload yet, restrain the network usage.
            return;
        }
        // As in the other classes, a null gameData throws here, outside the try.
        GameDesc gameDesc=gameData.gameDesc;

        //太阳帆分数
        try
        {
            ProductionStatistics production = gameData.statistics.production;
            long score = 0;

            // The first pass reads only the ranked item; the second pass below collects the eight
            // detail counts.
            for (int i = 0; i < production.factoryStatPool.Length; i++)
            {
                if (production.factoryStatPool[i]!=null)
                {
                    ProductStat[] arrayP = production.factoryStatPool[i].productPool;
                    if (arrayP != null)
                    {
                        int index = 0;

                        // Same productIndices lookup as for the detail counts, with a different
                        // item id and a different total entry.
                        index = production.factoryStatPool[i].productIndices[11901];
                        if (arrayP[index] != null)
                        {
                            score += arrayP[index].total[6];
                        }
                    }
                }
            }



            // Under 1,000 the split below would give scoreInt 0, so such totals are dropped.
            if (score < 1000L)
            {
                return;
            }

            int proliferator1Count = 0;
            int proliferator2Count = 0;
            int proliferator3Count = 0;
            int proliferator1CountUp = 0;
            int proliferator2CountUp = 0;
            int proliferator3CountUp = 0;
            int planeCount = 0;
            int refineCount = 0;


            for (int i = 0; i < production.factoryStatPool.Length; i++)
            {
                if (production.factoryStatPool[i]!=null)
                {
                    ProductStat[] arrayP = production.factoryStatPool[i].productPool;
                    if (arrayP != null)
                    {
                        int index = 0;

                        index = production.factoryStatPool[i].productIndices[6001];
                        if (arrayP[index] != null)
                        {
                            proliferator1Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6002];
                        if (arrayP[index] != null)
                        {
                            proliferator2Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6003];
                        if (arrayP[index] != null)
                        {
                            proliferator3Count += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6004];
                        if (arrayP[index] != null)
                        {
                            proliferator1CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6005];
                        if (arrayP[index] != null)
                        {
                            proliferator2CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[6006];
                        if (arrayP[index] != null)
                        {
                            proliferator3CountUp += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[1404];
                        if (arrayP[index] != null)
                        {
                            planeCount += (int)arrayP[index].total[13];
                        }

                        index = production.factoryStatPool[i].productIndices[1304];
                        if (arrayP[index] != null)
                        {
                            refineCount += (int)arrayP[index].total[13];
                        }
                    }
                }

            }


            //防作弊，少于500个无法上榜
            if (proliferator1Count < 500)
            {
                return;
            }


            string gameName=gameData.gameName;
            // Split at one thousand. Example: a total of 12,345 gives scoreInt 12 and scoreTail
            // 345.
            int scoreInt = (int)(score / 1000L);
            int scoreTail = (int)(score % 1000L);
            int orderByDESC = scoreInt;


            string t1 = "";

            t1 = playerName;

            // Same details layout: d[0] holds the remainder, and the names are packed from d[14].
            int[] d = new int[14 + t1.Length + gameName.Length]; 
            d[0] = scoreTail;
            d[1] = gameDesc.galaxySeed;
            d[2] = gameDesc.starCount;
            d[3] = (int)(gameDesc.resourceMultiplier * 1000f + 0.5f);
            d[4] = t1.Length;
            d[5] = gameName.Length;

            d[6] = proliferator1Count;
            d[7] = proliferator2Count;
            d[8] = proliferator3Count;
            d[9] = proliferator1CountUp;
            d[10] = proliferator2CountUp;
            d[11] = proliferator3CountUp;

            d[12] = planeCount;
            d[13] = refineCount;

            int index2 = 14;


            for (int i = 0; i < t1.Length; i++)
            {
                int ascii = (int)t1[i];
                d[index2] = ascii;
                index2++;
            }
            for (int i = 0; i < gameName.Length; i++)
            {
                int ascii = (int)gameName[i];
                d[index2] = ascii;
                index2++;
            }
            // The send is skipped until OnLeaderboardFound has run successfully.
            if (this.leaderboard_found)
            {
                timeSinceLastUpload = 0.0f;

                this.uploadCR = CallResult<LeaderboardScoreUploaded_t>.Create(this.OnLeaderboardScoreUploaded);
                // KeepBest upload with scoreInt as the ranked value and d as details.
                SteamAPICall_t handle1 = SteamUserStats.UploadLeaderboardScore(this.leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, orderByDESC, d, d.Length);
                this.uploadCR.Set(handle1);

            }
        }
        catch (Exception arg)
        {
            Debug.LogError("upload solar sail score failed, " + arg.ToString());
        }
    }

    /// <summary>
    /// Same handling as the other classes, with its own log text.
    /// </summary>
    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (callback.m_bSuccess != 1 || bIOFailure)
        {
            Debug.LogError("upload solar sail score failed" + callback.m_bSuccess);
            return;
        }
        Debug.Log("uploaded solar sail score");
    }

    /// <summary>
    /// Stores the handle on success; a failed lookup leaves this board without uploads.
    /// </summary>
    private void OnLeaderboardFound(LeaderboardFindResult_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS) return;
        if (callback.m_bLeaderboardFound != 1 || bIOFailure)
        {
            Debug.LogError("leaderboard not found!");
            return;
        }
        this.leaderboard_found = true;
        this.leaderboard = callback.m_hSteamLeaderboard;
    }
}
