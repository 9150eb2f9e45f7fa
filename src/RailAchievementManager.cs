/*
 * Queues achievement changes for the rail platform and applies them once per frame. Start creates
 * the player's achievement object for RAILX.userId, registers the received and stored callbacks
 * and requests the data. Only a successful received callback sets ready, and until then every
 * query and enqueue returns its failure value. Update drains the queue, marks unlocks dirty and
 * stores them at most every four seconds and at least one second after the last change; a failed
 * store marks dirty again so the next eligible frame retries.
 */
using rail;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RailAchievementManager : MonoBehaviour
{
    public IRailPlayerAchievement railPlayerAchievement;
    public bool ready;
    public bool callError;
    public bool loadError;

    /// <summary>
    /// Filled by UnlockAchievement and SetAchievementProgress, and emptied as a whole by Update
    /// each frame while ready.
    /// </summary>
    private List<AchievementTask> outstandingTasks = new List<AchievementTask>();
    /// <summary>
    /// The timers start at 10 seconds so the first store and the first reset are not held back by
    /// their throttles.
    /// </summary>
    private float timeSinceLastSubmit = 10f;
    private float timeSinceUpdateOneAchv = 10f;
    private float timeSinceLastResetAll = 10f;
    /// <summary>
    /// Set by a successful unlock or a failed store; cleared when a store is sent.
    /// </summary>
    private bool dirty;

    void Start()
    {
        if (!PARTNER.RAILWORKS)
        {
            return;
        }

        IRailAchievementHelper railAchievementHelper = RAILX.railFactory.RailAchievementHelper();
        railPlayerAchievement = railAchievementHelper.CreatePlayerAchievement(RAILX.userId);
        // The handlers are registered before the request is issued, so its answer has somewhere to
        // go.
        RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementReceived, OnPlayerAchievementReceived);
        RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementStored, OnPlayerAchievementStored);
        RailResult res = railPlayerAchievement.AsyncRequestAchievement("");
        if (res != RailResult.kSuccess)
        {
            // A failed request leaves ready false, so the manager stays inert.
            callError = true;
            Debug.LogError("异步获取玩家数据接口调用失败！ code = " + res.ToString());
        }
    }

    void OnDestroy()
    {
        RailCallBackHelper.Instance.UnregisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementReceived, OnPlayerAchievementReceived);
        RailCallBackHelper.Instance.UnregisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementStored, OnPlayerAchievementStored);
    }

    void Update()
    {
        if (!PARTNER.RAILWORKS)
        {
            return;
        }

        if (ready)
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

                            bool achieved;
                            // Check if the stat is already set first, or if it fails for whatever reason
                            if (railPlayerAchievement.HasAchieved(sid, out achieved) == RailResult.kSuccess &&
                               achieved == false &&
                               // try to unlock the stat
                               railPlayerAchievement.MakeAchievement(sid) == RailResult.kSuccess)
                            {
                                // Only a real change sets dirty; ids already unlocked and failed
                                // calls are skipped. The one-second timer restarts so several
                                // unlocks in a row are stored together.
                                dirty = true;
                                this.timeSinceUpdateOneAchv = 0f;
                            }

                            break;

                        case EAchievementTask.SET_PROGRESS:
                            string infoJson;
                            if (railPlayerAchievement.GetAchievementInfo(sid, out infoJson) == RailResult.kSuccess)
                            {
                                try
                                {
                                    RailAchievementInfo info = JsonUtility.FromJson<RailAchievementInfo>(infoJson);
                                    // task.iCurValue (int) and cur_value (uint) are compared as
                                    // long, so a negative request never passes. For example, with
                                    // current 3, a request of 5 triggers progress and a request of
                                    // 2 does nothing; achieved entries are left alone.
                                    if (info.is_process && info.achieved != 1 && task.iCurValue > info.cur_value)
                                    {
                                        // Progress goes through the SDK's asynchronous trigger and
                                        // does not set dirty, so it is not part of the throttled
                                        // store.
                                        railPlayerAchievement.AsyncTriggerAchievementProgress(sid, (uint)task.iCurValue);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError(string.Format("WeGame成就信息解析失败！key:{0}\n {1}", sid, e.Message));
                                }
                            }
                            break;
                    }
                }

                // Tasks whose SDK calls failed are dropped, not retried.
                this.outstandingTasks.Clear();
            }

            this.timeSinceLastSubmit += Time.deltaTime;
            this.timeSinceUpdateOneAchv += Time.deltaTime;
            this.timeSinceLastResetAll += Time.deltaTime;
            // Example: an unlock at time 0, with the last store 10 seconds ago, is stored on the
            // first frame after 1 second. A further unlock right after that store waits until 4
            // seconds have passed since it.
            if (this.timeSinceUpdateOneAchv > 1.0f && this.timeSinceLastSubmit > 4f && dirty)
            {
                dirty = false;
                this.timeSinceLastSubmit = 0f;
                RailResult res = railPlayerAchievement.AsyncStoreAchievement(""); // performs a "sync" with the servers
            }
        }
    }

    public bool UnlockAchievement(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return false;
        }

        if (!this.ready)
        {
            return false;
        }

        // Enqueuing stops once more than 256 tasks wait, so the queue holds at most 257 between
        // frames.
        if (this.outstandingTasks.Count > 256)
        {
            return false;
        }

        this.outstandingTasks.Add(new AchievementTask(achvSid, EAchievementTask.UNLOCK, 0));
        return true;
    }

    public bool IsAchievementUnlocked(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return false;
        }

        if (!this.ready)
        {
            return false;
        }

        bool bAchieved;
        if (railPlayerAchievement.HasAchieved(achvSid, out bAchieved) == RailResult.kSuccess)
        {
            return bAchieved;
        }

        return false;
    }

    public long GetAchievementUnlockTime(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return 0;
        }

        if (!this.ready)
        {
            return 0;
        }

        string infoJson;
        if (railPlayerAchievement.GetAchievementInfo(achvSid, out infoJson) == RailResult.kSuccess)
        {
            try
            {
                RailAchievementInfo info = JsonUtility.FromJson<RailAchievementInfo>(infoJson);
                // The unlock time is returned only for entries marked achieved; anything else,
                // including a parse or SDK failure, gives 0.
                if (info.achieved == 1)
                {
                    return (int)info.achieved_time;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("WeGame成就信息解析失败！key:{0}\n {1}", achvSid, e.Message));
            }
        }

        return 0;
    }

    public bool SetAchievementProgress(string achvSid, int progress)
    {
        if (!PARTNER.RAILWORKS)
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
        if (!PARTNER.RAILWORKS)
        {
            return -1;
        }

        if (!this.ready)
        {
            return -1;
        }

        string infoJson;
        if (railPlayerAchievement.GetAchievementInfo(achvSid, out infoJson) == RailResult.kSuccess)
        {
            try
            {
                RailAchievementInfo info = JsonUtility.FromJson<RailAchievementInfo>(infoJson);
                // Returns the stored cur_value; -1 means not ready, an SDK failure or unparsable
                // JSON.
                return (int)(info.cur_value);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("WeGame成就信息解析失败！key:{0}\n {1}", achvSid, e.Message));
            }
        }
        return -1;
    }

    public void ResetAllAchievement()
    {
        if (!PARTNER.RAILWORKS)
        {
            return;
        }

        if (!this.ready)
        {
            return;
        }

        // Resets are limited to one per five seconds, and the timer only advances in Update while
        // ready.
        if (timeSinceLastResetAll < 5f)
        {
            return;
        }

        timeSinceLastResetAll = 0f;
        // The store runs only after a successful reset, and one log line reports both steps
        // together.
        RailResult res = railPlayerAchievement.ResetAllAchievements();
        if (res == RailResult.kSuccess)
        {
            res = railPlayerAchievement.AsyncStoreAchievement("");
        }
        if (res == RailResult.kSuccess)
        {
            Debug.Log("WeGame所有成就重置成功！");
        }
        else
        {
            Debug.Log("WeGame所有成就重置失败！");
        }
    }

    public void OnPlayerAchievementReceived(RAILEventID event_id, EventBase data)
    {
        if (data.result == RailResult.kSuccess)
        {
            // This is the only place ready becomes true; Update and all queries wait for it.
            ready = true;
            Debug.Log("WeGame成就数据同步成功！");
        }
        else
        {
            loadError = true;
            Debug.LogError("WeGame成就数据同步失败！ code = " + data.result.ToString());
        }
    }

    public void OnPlayerAchievementStored(RAILEventID event_id, EventBase data)
    {
        if (data.result != RailResult.kSuccess)
        {
            // Setting dirty again makes Update resend the store once its timers allow.
            dirty = true;
            Debug.LogError("WeGame成就数据更新失败！ code = " + data.result.ToString());
        }
    }
}
