/*
 * Holds one unlock record per milestone prototype, keyed by milestone id, and turns an unlock
 * request into a stored tick, a journal entry and an unlock event. An unlockTick of 0 marks a
 * milestone as locked, and UnlockMilestone acts only in that state, so each milestone unlocks at
 * most once. Init must run before lookups, unlocks or Import, since all of them use the table it
 * builds. Export and Import share one layout: a version, a count, then records prefixed by their
 * id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MilestoneSystem
{
    GameData gameData;
    public Dictionary<int, MilestoneData> milestoneDatas;

    // events
    public event Action<int> onUnlockMilestone;

    public void NotifyUnlockMilestone(int id)
    {
        // Exceptions from subscribers are caught and logged, so a failing callback does not escape
        // UnlockMilestone. Once one subscriber throws, later subscribers in the list are not
        // called.
        try
        {
            if (onUnlockMilestone != null)
            {
                onUnlockMilestone(id);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Unlock milestone call back fail! " + ex.Message);
        }
    }

    // funcs
    public void Init(GameData _gameData)
    {
        gameData = _gameData;
        milestoneDatas = new Dictionary<int, MilestoneData>();
        var milestoneProtos = LDB.milestones.dataArray;
        for (int i = 0; i < milestoneProtos.Length; i++)
        {
            MilestoneData milestoneData = new MilestoneData();
            milestoneData.Init(milestoneProtos[i]);
            milestoneDatas.Add(milestoneProtos[i].ID, milestoneData);
        }
    }

    public void Free()
    {
        if (milestoneDatas != null)
        {
            foreach (var item in milestoneDatas)
            {
                item.Value.Free();
            }

            milestoneDatas.Clear();
            milestoneDatas = null;
        }
        gameData = null;
    }

    public void GameTick(long time)
    {
    }

    public void UnlockMilestone(int id, long unlockTick)
    {
        // Unknown ids and milestones that are already unlocked are ignored. An unlockTick of 0
        // would leave the milestone still reading as locked.
        if (milestoneDatas.ContainsKey(id) && milestoneDatas[id].unlockTick == 0)
        {
            milestoneDatas[id].Set(unlockTick);
            // The journal system receives a clone of this milestone's journal data.
            gameData.history.journalSystem.AddJournal(milestoneDatas[id].journalData.Clone());
            NotifyUnlockMilestone(id);
        }
    }

    public bool MilestoneUnlocked(int id)
    {
        return milestoneDatas.ContainsKey(id) && milestoneDatas[id].unlockTick > 0;
    }

    public MilestoneData GetMilestone(int id)
    {
        if (milestoneDatas.ContainsKey(id))
        {
            return milestoneDatas[id];
        }

        return null;
    }

    /// <summary>
    /// Returns the translated journal text for an unlocked milestone, the prototype's default
    /// description for a locked one, and an empty string for an unknown id.
    /// </summary>
    public string GetMilestoneJournalString(int id)
    {
        if (milestoneDatas.ContainsKey(id))
        {
            if (milestoneDatas[id].unlockTick > 0)
            {
                return milestoneDatas[id].journalData.Translate(gameData);
            }
            else
            {
                return LDB.milestones.Select(id).defaultDesc;
            }
        }

        return "";
    }

    public void SetForNewGame()
    {
    }

    // 存档相关
    public virtual void Import(BinaryReader r)
    {
        r.ReadInt32(); // version
        int count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int id = r.ReadInt32();
            // A record whose id is missing from the table is still read into a throwaway object,
            // so the stream stays aligned for the following entries.
            if (milestoneDatas.ContainsKey(id))
            {
                milestoneDatas[id].Import(r);
            }
            else
            {
                MilestoneData mstData = new MilestoneData();
                mstData.Import(r);
            }
        }
    }

    public virtual void Export(BinaryWriter w)
    {
        // Writes version 0, then the count, then each id followed by that milestone's own record,
        // in the order Import reads them back.
        w.Write(0); //version
        w.Write(milestoneDatas.Count);
        foreach (var item in milestoneDatas)
        {
            w.Write(item.Key);
            item.Value.Export(w);
        }
    }
}
