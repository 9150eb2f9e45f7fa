/*
 * Downloads every entry of one Steam leaderboard in batches and sums their scores into a total,
 * started from an on-screen button. A click starts FindLeaderboard, and OnLeaderboardFound stores
 * the handle and entry count and requests the first range. Each OnLeaderboardRangeDownloaded reads
 * the returned entries and hands them to OutputEntries. OutputEntries adds them into lowTotalScore
 * and highTotalScore, then either requests the next range or logs the total. The finding and
 * downloading flags, plus findCR being non-null, keep a second click from starting another run,
 * and every Steam step returns early when PARTNER.STEAMWORKS is off.
 */
using Steamworks;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class LeaderboardDownload : MonoBehaviour
{
    /// <summary>
    /// Pending Steam call results; findCR stays set for a whole run and is cleared only when the
    /// run ends or the board is not found.
    /// </summary>
    private CallResult<LeaderboardFindResult_t> findCR;
    private CallResult<LeaderboardScoresDownloaded_t> rangeDlCR;
    [NonSerialized]
    public bool leaderboard_found;
    [NonSerialized]
    public SteamLeaderboard_t leaderboard;
    /// <summary>
    /// Chooses which board the button downloads; it is copied into downloadingType when a run
    /// starts, so changing it mid-run does not change how the current entries are summed.
    /// </summary>
    public ELeaderboardType leaderboardType;
    public int entriesCount;
    /// <summary>
    /// Start position of the next range request; it advances by onceDownloadCount per batch and
    /// returns to 0 when a run completes.
    /// </summary>
    public int downloadingIndex;
    private string downloadingName;
    private ELeaderboardType downloadingType;
    /// <summary>
    /// Maps leaderboardType to the board name held by each manager class; any other type yields an
    /// empty name.
    /// </summary>
    private string leaderboardName
    {
        get
        {
            switch (this.leaderboardType)
            {
                case ELeaderboardType.ClusterGeneration:
                    return SteamLeaderboardManager_ClusterGeneration.LEADERBOARD_NAME;
                case ELeaderboardType.PowerConsumption:
                    return SteamLeaderboardManager_PowerConsumption.LEADERBOARD_NAME;
                case ELeaderboardType.SolarSail:
                    return SteamLeaderboardManager_SolarSail.LEADERBOARD_NAME;
                case ELeaderboardType.UniverseMatrix:
                    return SteamLeaderboardManager_UniverseMatrix.LEADERBOARD_NAME;
                default:
                    return "";
            }
        }
    }
    /// <summary>
    /// The total is held as two longs in base 10^18, worth highTotalScore * 10^18 + lowTotalScore;
    /// only TransitionHighScore carries into highTotalScore, while the other types add straight
    /// into lowTotalScore.
    /// </summary>
    public long lowTotalScore;
    public long highTotalScore;
    public bool downloading;
    private bool finding;
    public int onceDownloadCount = 1000;
    private void Start()
    {
    }
    private void Update()
    {
    }
    private void OnDestroy()
    {
        this.findCR = (CallResult<LeaderboardFindResult_t>)null;
        this.rangeDlCR = (CallResult<LeaderboardScoresDownloaded_t>)null;
    }
    public void DownloadLeaderboardRange(int start, int count)
    {
        if (!PARTNER.STEAMWORKS)
            return;
        this.downloading = true;
        // num is the inclusive end of the range, clamped to the last entry: with entriesCount 2500
        // and count 1000, start 2000 gives 2999, clamped to 2499.
        int num = start + count - 1;
        if (num > this.entriesCount - 1)
            num = this.entriesCount - 1;
        // A new CallResult per request replaces the previous one; Set is given null, so the
        // handler passed to Create stays in use.
        this.rangeDlCR = CallResult<LeaderboardScoresDownloaded_t>.Create(new CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate(this.OnLeaderboardRangeDownloaded));
        SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntries(this.leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, start, num);
        this.rangeDlCR.Set(steamAPICall, (CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate)null);
    }
    private void OnLeaderboardRangeDownloaded(LeaderboardScoresDownloaded_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS)
            return;
        if (bIOFailure)
        {
            Debug.LogError((object)"下载排行榜范围失败");
        }
        else
        {
            // An empty result is treated as an oversized request and the same range is asked for
            // again, using the same onceDownloadCount. A range starting past the last entry is
            // passed on as empty so the download can finish.
            if (callback.m_cEntryCount == 0 && this.downloadingIndex < this.entriesCount)
            {
                Debug.Log((object)"单次下载数量可能超过最大值，正在重新请求!");
                this.DownloadLeaderboardRange(this.downloadingIndex, this.onceDownloadCount);
            }
            else
            {
                // One slot per returned entry; a slot whose GetDownloadedLeaderboardEntry call
                // fails stays null, and OutputEntries skips it.
                LeaderboardDownload.DownloadLeaderboardEntry[] entries = new LeaderboardDownload.DownloadLeaderboardEntry[callback.m_cEntryCount];
                for (int index = 0; index < callback.m_cEntryCount; ++index)
                {
                    LeaderboardEntry_t pLeaderboardEntry;
                    // Up to 128 detail ints are read per entry, and three of the four types copy
                    // only detail[0].
                    int[] pDetails = new int[128];
                    if (SteamUserStats.GetDownloadedLeaderboardEntry(callback.m_hSteamLeaderboardEntries, index, out pLeaderboardEntry, pDetails, 128))
                    {
                        LeaderboardDownload.DownloadLeaderboardEntry entry;
                        entry = new LeaderboardDownload.DownloadLeaderboardEntry();
                        entries[index] = entry;
                        // The switch uses downloadingType, captured when the run began, not the
                        // current leaderboardType.
                        switch (this.downloadingType)
                        {
                            case ELeaderboardType.ClusterGeneration:
                                entry.score = pLeaderboardEntry.m_nScore;
                                entry.detail = new int[pLeaderboardEntry.m_cDetails];
                                entry.detail[0] = pDetails[0];
                                break;
                            case ELeaderboardType.PowerConsumption:
                                entry.score = pLeaderboardEntry.m_nScore;
                                entry.detail = new int[pLeaderboardEntry.m_cDetails];
                                entry.detail[0] = pDetails[0];
                                break;
                            case ELeaderboardType.SolarSail:
                                entry.score = pLeaderboardEntry.m_nScore;
                                entry.detail = new int[pLeaderboardEntry.m_cDetails];
                                entry.detail[0] = pDetails[0];
                                break;
                            case ELeaderboardType.UniverseMatrix:
                                entry.score = pLeaderboardEntry.m_nScore;
                                entry.detail = new int[pLeaderboardEntry.m_cDetails];
                                break;
                        }
                    }
                }
                this.OutputEntries(entries);
            }
        }
    }
    private void OnLeaderboardFound(LeaderboardFindResult_t callback, bool bIOFailure)
    {
        if (!PARTNER.STEAMWORKS)
            return;
        // Steam reports the find result as a byte flag, and both it and the IO flag must pass.
        if (callback.m_bLeaderboardFound == (byte)1 && !bIOFailure)
        {
            this.leaderboard_found = true;
            this.leaderboard = callback.m_hSteamLeaderboard;
        }
        else
        {
            Debug.LogError((object)"leaderboard not found!");
            this.finding = false;
            this.findCR = (CallResult<LeaderboardFindResult_t>)null;
            return;
        }
        // This runs only when the leaderboard was found.
        this.entriesCount = SteamUserStats.GetLeaderboardEntryCount(this.leaderboard);
        this.finding = false;
        // Starts the batch chain at downloadingIndex, which is 0 for a fresh run.
        this.DownloadLeaderboardRange(this.downloadingIndex, this.onceDownloadCount);
    }
    private string totalScoreString
    {
        get
        {
            // With no high part the low part prints as is; otherwise it is zero-padded to 18
            // digits so the two parts read as one number, e.g. high 2 and low 5 give 2 followed by
            // 000000000000000005.
            if (this.highTotalScore == 0L)
                return this.lowTotalScore.ToString();
            return this.highTotalScore.ToString() + this.lowTotalScore.ToString("D18");
        }
    }
    private void OutputEntries(LeaderboardDownload.DownloadLeaderboardEntry[] entries)
    {
        for (int index = 0; index < entries.Length; ++index)
        {
            // Null slots and negative scores are left out of the total.
            if (entries[index] != null && entries[index].score >= 0)
            {
                switch (this.downloadingType)
                {
                    case ELeaderboardType.ClusterGeneration:
                        // ClusterGeneration adds score * 10^6 + detail[0], and only for scores
                        // below 10^9.
                        if (entries[index].score < 1000000000)
                        {
                            this.lowTotalScore += (long)entries[index].score * 1000000L + (long)entries[index].detail[0];
                            continue;
                        }
                        continue;
                    case ELeaderboardType.PowerConsumption:
                        // PowerConsumption packs score * 10^10 and detail[0] * 10 into one long
                        // and passes it to TransitionHighScore.
                        long score = (long)entries[index].score * 10000000000L + (long)entries[index].detail[0] * 10L;
                        this.TransitionHighScore(score);
                        continue;
                    case ELeaderboardType.SolarSail:
                        // SolarSail adds score * 1000 + detail[0]; UniverseMatrix below adds the
                        // raw score only when it is under 3 * 10^8.
                        this.lowTotalScore += (long)entries[index].score * 1000L + (long)entries[index].detail[0];
                        continue;
                    case ELeaderboardType.UniverseMatrix:
                        if (entries[index].score < 300000000)
                        {
                            this.lowTotalScore += (long)entries[index].score;
                            continue;
                        }
                        continue;
                    default:
                        continue;
                }
            }
        }
        // The index advances by the requested batch size even when fewer entries came back.
        this.downloadingIndex += this.onceDownloadCount;
        // The download finishes once the next start index reaches the entry count. Clearing
        // findCR lets the button start a new search.
        if (this.downloadingIndex >= this.entriesCount)
        {
            Debug.Log((object)("排行榜下载完毕! " + this.downloadingName + "排行榜总分 : " + this.totalScoreString));
            this.downloadingIndex = 0;
            this.downloading = false;
            this.findCR = (CallResult<LeaderboardFindResult_t>)null;
        }
        else
            this.DownloadLeaderboardRange(this.downloadingIndex, this.onceDownloadCount);
    }
    private void OnGUI()
    {
        // The button is drawn on every GUI pass; the rest runs only on the pass where it is
        // clicked, and only with Steamworks on.
        if (!GUI.Button(new Rect(100f, 100f, 300f, 100f), "Download " + leaderboardName + " Leaderboard") || !PARTNER.STEAMWORKS)
            return;
        if (downloading)
            Debug.Log((object)"正在下载排行榜，请耐心等待");
        else if (finding)
            Debug.Log((object)"正在查找排行榜，请稍后重试");
        else if (findCR == null)
        {
            // A new run clears both score parts and fixes its name and type before the find call,
            // so later edits to leaderboardType do not affect it.
            this.finding = true;
            this.lowTotalScore = 0L;
            this.highTotalScore = 0L;
            this.downloadingName = leaderboardName;
            this.downloadingType = this.leaderboardType;
            this.findCR = CallResult<LeaderboardFindResult_t>.Create(new CallResult<LeaderboardFindResult_t>.APIDispatchDelegate(OnLeaderboardFound));
            SteamAPICall_t steamAPICall = SteamUserStats.FindLeaderboard(leaderboardName);
            this.findCR.Set(steamAPICall, (CallResult<LeaderboardFindResult_t>.APIDispatchDelegate)null);
        }
    }
    /// <summary>
    /// Adds score into the two-part total: the part at or above 10^18 goes straight to
    /// highTotalScore, and the remainder carries one more into it when it would push lowTotalScore
    /// past 999999999999999999. Example: low 999999999999999990 plus 25 is more than the remaining
    /// room of 9, so low becomes 25 - 9 - 1 = 15 and high rises by 1.
    /// </summary>
    private void TransitionHighScore(long score)
    {
        this.highTotalScore += score / 1000000000000000000L;
        score %= 1000000000000000000L;
        // The test subtracts lowTotalScore from the limit instead of adding score to it, so the
        // comparison itself cannot overflow.
        if (score > 999999999999999999L - this.lowTotalScore)
        {
            this.lowTotalScore = score - (999999999999999999L - this.lowTotalScore) - 1L;
            ++this.highTotalScore;
        }
        else
            this.lowTotalScore += score;
    }
    public class DownloadLeaderboardEntry
    {
        public int score;
        public int[] detail;
    }
}
