/*
 * Keeps a timer and a 60-entry history of long values for one achievement, saved with a versioned
 * layout.
 */
using System;
using System.IO;
using UnityEngine;

public class AchievementRuntimeData_MechaShieldResist : AchievementRuntimeData
{
    public override void Init(int _id)
    {
        this.id = _id;
        this.timer = 0;
        this.historyResist = new long[60];
    }

    public override void Clear()
    {
        this.timer = 0;
        if (this.historyResist != null)
        {
            Array.Clear(this.historyResist, 0, this.historyResist.Length);
        }
    }

    public override void Free()
    {
        this.historyResist = null;
    }

    public override void Export(BinaryWriter w)
    {
        // Layout: version 0, id, timer, array length, then each value.
        w.Write(0);
        w.Write(this.id);
        w.Write(this.timer);
        w.Write(this.historyResist.Length);
        for (int i = 0; i < this.historyResist.Length; i++)
        {
            w.Write(this.historyResist[i]);
        }
    }

    public override void Import(BinaryReader r)
    {
        r.ReadInt32();
        r.ReadInt32();
        this.timer = r.ReadInt32();
        int num = r.ReadInt32();
        // The array is reallocated to the saved length, which may differ from 60.
        this.historyResist = new long[num];
        for (int i = 0; i < this.historyResist.Length; i++)
        {
            this.historyResist[i] = r.ReadInt64();
        }
    }

    public int timer;

    public long[] historyResist;
}
