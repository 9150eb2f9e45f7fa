/*
 * Queues achievement and stat changes for Steam and applies them frame by frame. Start registers
 * callbacks for stat retrieval and storage and asks Steam for the current stats. The retrieval
 * callback creates the task list and sets ready, or sets error. While ready and without error,
 * Update drains the queue into SetAchievement and SetStat calls and sends StoreStats when changes
 * are pending, at most every four seconds and one second after the last change.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class SteamAchievementManager : MonoBehaviour
{
    /// <summary>
    /// Held in fields so the registered handlers stay referenced; OnDestroy drops them.
    /// </summary>
    public Callback<UserStatsReceived_t> statReceivedCallback;
    public Callback<UserStatsStored_t> statStoredCallback;

    public bool ready;
    public bool error;

    /// <summary>
    /// Null until OnCurrentStatResponse succeeds; every method touches it only after checking
    /// ready.
    /// </summary>
    private List<AchievementTask> outstandingTasks;
    private float timeSinceLastSubmit = 10f;
    private float timeSinceUpdateOneAchv = 10f;
    /// <summary>
    /// The timers start at 10 seconds so the first store and reset are not delayed.
    /// </summary>
    private float timeSinceLastResetAll = 10f;
    private bool dirty;

    void Start()
    {
        if (!PARTNER.STEAMWORKS)
        {
            return;
        }

        statReceivedCallback = Callback<UserStatsReceived_t>.Create(new Callback<UserStatsReceived_t>.DispatchDelegate(this.OnCurrentStatResponse));
        statStoredCallback = Callback<UserStatsStored_t>.Create(new Callback<UserStatsStored_t>.DispatchDelegate(this.OnStatStoredResponse));
        SteamUserStats.RequestCurrentStats();
    }

    void OnDestroy()
    {
        statReceivedCallback = null;
        statStoredCallback = null;
    }

    void Update()
    {
        if (!PARTNER.STEAMWORKS)
        {
            return;
        }

        if (!error && ready)
        {
            if (this.outstandingTasks.Count > 0)
            {
                foreach (AchievementTask task in this.outstandingTasks)
                {
                    if (task == null)
                    {
                        continue;
                    }

                    string sid = task.sid;
                    EAchievementTask type = task.type;

                    switch (type)
                    {
                        case EAchievementTask.UNLOCK:
                            // Set achievement and bubble up the changes

                            bool status;
                            // Check if the stat is already set first, or if it fails for whatever reason
                            if (SteamUserStats.GetAchievement(sid, out status) &&
                               status == false &&
                               // try to unlock the stat
                               SteamUserStats.SetAchievement(sid))
                            {
                                // Only ids that read as locked and unlock successfully mark
                                // changes pending; the restarted timer lets a burst of unlocks go
                                // out in one store.
                                dirty = true;
                                this.timeSinceUpdateOneAchv = 0f;
                            }
                            break;

                        case EAchievementTask.SET_PROGRESS:
                            // Get the current value of the stat
                            int iCurVal = task.iCurValue;
                            int iVal;
                            // Only positive values above the stored stat are written, so progress
                            // never goes down. With stat 3, a request of 5 sets 5, while a request
                            // of 2 or 0 is skipped.
                            if (iCurVal > 0 &&
                                SteamUserStats.GetStat(sid, out iVal) &&
                                iCurVal > iVal &&
                                SteamUserStats.SetStat(sid, iCurVal))
                            {
                                dirty = true;
                                this.timeSinceUpdateOneAchv = 0f;
                            }
                            break;
                    }
                }

                // Failed tasks are discarded along with the rest.
                this.outstandingTasks.Clear();
            }

            this.timeSinceLastSubmit += Time.deltaTime;
            this.timeSinceUpdateOneAchv += Time.deltaTime;
            this.timeSinceLastResetAll += Time.deltaTime;
            // With a change at time 0 and the last store long ago, StoreStats goes out on the
            // first frame past 1 second; the next store waits 4 seconds after that.
            if (this.timeSinceUpdateOneAchv > 1.0f && this.timeSinceLastSubmit > 4f && dirty)
            {
                dirty = false;
                this.timeSinceLastSubmit = 0f;
                SteamUserStats.StoreStats(); // performs a "sync" with the servers
            }
        }
    }

    public bool UnlockAchievement(string achvSid)
    {
        if (!PARTNER.STEAMWORKS)
        {
            return false;
        }

        if (!this.ready)
        {
            return false;
        }

        // Enqueuing is refused once more than 256 tasks wait, allowing up to 257 per frame.
        if (this.outstandingTasks.Count > 256)
        {
            return false;
        }

        this.outstandingTasks.Add(new AchievementTask(achvSid, EAchievementTask.UNLOCK, 0));
        return true;
    }

    public bool IsAchievementUnlocked(string achvSid)
    {
        if (!PARTNER.STEAMWORKS)
        {
            return false;
        }

        if (!this.ready)
        {
            return false;
        }

        bool bAchieved;
        if (SteamUserStats.GetAchievement(achvSid, out bAchieved))
        {
            return bAchieved;
        }

        return false;
    }

    public long GetAchievementUnlockTime(string achvSid)
    {
        if (!PARTNER.STEAMWORKS)
        {
            return 0;
        }

        if (!this.ready)
        {
            return 0;
        }

        bool bAchieved;
        uint iTime = 0;
        // iTime is the value Steam reports for the unlock. It is returned only when the
        // achievement reads as unlocked; otherwise the result is 0.
        SteamUserStats.GetAchievementAndUnlockTime(achvSid, out bAchieved, out iTime);
        if (bAchieved)
        {
            return iTime;
        }

        return 0;
    }

    public bool SetAchievementProgress(string achvSid, int progress)
    {
        if (!PARTNER.STEAMWORKS)
        {
            return false;
        }

        if (!this.ready)
        {
            return false;
        }

        if (this.outstandingTasks.Count > 256)
        {
            return false;
        }

        this.outstandingTasks.Add(new AchievementTask(achvSid, EAchievementTask.SET_PROGRESS, progress));
        return true;
    }

    public int GetAchievementProgress(string achvSid)
    {
        if (!PARTNER.STEAMWORKS)
        {
            return -1;
        }

        if (!this.ready)
        {
            return -1;
        }

        int iCurrent;
        // -1 marks a failed read or the not-ready state.
        if (SteamUserStats.GetStat(achvSid, out iCurrent))
        {
            return iCurrent;
        }
        return -1;
    }

    public void ResetAllAchievement()
    {
        if (!PARTNER.STEAMWORKS)
        {
            return;
        }

        if (!this.ready)
        {
            return;
        }

        // Resets are limited to one per five seconds of Update time while ready.
        if (timeSinceLastResetAll < 5f)
        {
            return;
        }

        timeSinceLastResetAll = 0f;
        // Passing true also clears achievements, not only stats; StoreStats is sent only if the
        // reset call succeeds.
        bool ret = SteamUserStats.ResetAllStats(true);
        if (ret)
        {
            ret = SteamUserStats.StoreStats();
        }
        if (ret)
        {
            Debug.Log("Steam所有成就重置成功！");
        }
        else
        {
            Debug.Log("Steam所有成就重置失败！");
        }
    }

    private void OnCurrentStatResponse(UserStatsReceived_t callback)
    {
        if (!PARTNER.STEAMWORKS)
        {
            return;
        }

        if (callback.m_eResult == EResult.k_EResultOK)
        {
            uint iNumAchievements = SteamUserStats.GetNumAchievements();
            Debug.Log("Steam成就数据同步成功！游戏总成就数量：" + iNumAchievements);
            // Each successful response replaces the list, discarding queued tasks. The list is
            // created before ready is set because enqueuing and Update use it once ready is true.
            this.outstandingTasks = new List<AchievementTask>();
            ready = true;
        }
        else
        {
            Debug.LogError("Steam成就数据同步失败！ code = " + callback.m_eResult.ToString());
            // error blocks Update permanently; nothing here clears it.
            error = true;
        }
    }

    private void OnStatStoredResponse(UserStatsStored_t callback)
    {
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            // Marking dirty again makes Update retry StoreStats once its timers allow.
            dirty = true;
            Debug.LogError("Steam成就数据更新失败！ code = " + callback.m_eResult.ToString());
        }
    }
}
