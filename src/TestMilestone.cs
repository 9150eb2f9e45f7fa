/*
 * Mirrors the milestone system into an inspector array each frame and applies one-shot commands
 * ticked there. Update first handles resetAll, then copies every milestone entry into datas in
 * dictionary order, then marks, logs, resets or unlocks each entry as flagged. Commands act on the
 * live MilestoneData looked up by protoId, so their effect shows in the next frame's copy.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class TestMilestone : MonoBehaviour
{
    [Serializable]
    public class MilestoneDisplayData
    {
        public string name;
        public string desc;
        public int protoId;
        public long unlockTick;
        public int patternId;
        public long[] parameters;
        public bool resetNow;
        public bool unlockNow;
        public bool logOnConsole;
    }

    public bool resetAll;
    public MilestoneDisplayData[] datas;

    // Start is called before the first frame update
    void Start()
    {
        // The array is sized once from the proto table, and the copy loop below fills its slots in
        // dictionary order rather than by protoId.
        datas = new MilestoneDisplayData[LDB.milestones.dataArray.Length];
        for (int i = 0; i < datas.Length; i++)
        {
            datas[i] = new MilestoneDisplayData();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GameMain.data == null)
        {
            return;
        }
        Dictionary<int, MilestoneData> milestones = GameMain.data.milestoneSystem.milestoneDatas;

        if (resetAll)
        {
            resetAll = false;
            foreach (var milestone in milestones)
            {
                // Clearing unlockTick and zeroing the journal parameters makes the unlockTick > 0
                // check below treat every milestone as locked.
                milestone.Value.unlockTick = 0;
                long[] pars = milestone.Value.journalData.parameters;
                Array.Clear(pars, 0, pars.Length);
            }
        }

        int i2 = 0;
        foreach (var milestone in milestones)
        {
            datas[i2].protoId = milestone.Value.protoId;
            datas[i2].unlockTick = milestone.Value.unlockTick;
            datas[i2].patternId = milestone.Value.journalData.patternId;
            // This is the live parameters array, not a copy, because arrays are reference types.
            datas[i2].parameters = milestone.Value.journalData.parameters;

            MilestoneProto itemProto = LDB.milestones.Select(milestone.Value.protoId);
            // The name is rebuilt from scratch each frame (protoId 12 with name X gives 12X), so
            // the marker appended below never piles up.
            datas[i2].name = datas[i2].protoId + itemProto.name;
            datas[i2].desc = itemProto.defaultDesc;
            i2++;
        }

        for (int i = 0; i < datas.Length; i++)
        {
            if (datas[i].unlockTick > 0)
            {
                datas[i].name += "【已解锁】";
                // Unlocked entries show the journal text rendered against the current game data
                // instead of the proto's default description.
                datas[i].desc = milestones[datas[i].protoId].journalData.Translate(GameMain.data);
            }
            
            if (datas[i].logOnConsole)
            {
                datas[i].logOnConsole = false;
                Debug.Log(datas[i].desc);
            }
            
            if (datas[i].resetNow)
            {
                datas[i].resetNow = false;
                milestones[datas[i].protoId].unlockTick = 0;
                long[] pars = milestones[datas[i].protoId].journalData.parameters;
                Array.Clear(pars, 0, pars.Length);
            }
            
            if (datas[i].unlockNow)
            {
                datas[i].unlockNow = false;
                // Unlocking stamps the current game tick, which is what the unlockTick > 0 check
                // relies on.
                milestones[datas[i].protoId].unlockTick = GameMain.gameTick;
            }
        }
    }
}
