/*
 * Owns the saved runtime data of all achievements, keyed by achievement ID. Init creates an
 * instance for each proto whose RuntimeDataName names a type derived from AchievementRuntimeData.
 * Export writes a version, a count, and each ID followed by that entry's data, and Import reads
 * the same layout back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public class GameAchievementData
{
    public void Init()
    {
        this.InitAchievementRuntimeDatas();
    }

    public void InitAchievementRuntimeDatas()
    {
        this.runtimeDatas = new Dictionary<int, AchievementRuntimeData>();
        this.runtimeAsm = Assembly.GetAssembly(typeof(AchievementRuntimeData));
        AchievementProto[] dataArray = LDB.achievements.dataArray;
        for (int i = 0; i < dataArray.Length; i++)
        {
            if (!string.IsNullOrEmpty(dataArray[i].RuntimeDataName))
            {
                AchievementRuntimeData achievementRuntimeData = this.runtimeAsm.CreateInstance(dataArray[i].RuntimeDataName) as AchievementRuntimeData;
                if (achievementRuntimeData != null)
                {
                    achievementRuntimeData.Init(dataArray[i].ID);
                    // Dictionary.Add throws on a duplicate ID.
                    this.runtimeDatas.Add(dataArray[i].ID, achievementRuntimeData);
                }
            }
        }
    }

    /// <summary>
    /// Frees each entry's data but keeps the dictionary and its keys.
    /// </summary>
    public void Free()
    {
        if (this.runtimeDatas != null)
        {
            foreach (KeyValuePair<int, AchievementRuntimeData> keyValuePair in this.runtimeDatas)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.Free();
                }
            }
        }
    }

    public void Import(BinaryReader r)
    {
        // The version number is read and ignored.
        r.ReadInt32();
        int num = r.ReadInt32();
        for (int i = 0; i < num; i++)
        {
            int key = r.ReadInt32();
            if (this.runtimeDatas.ContainsKey(key) && this.runtimeDatas[key] != null)
            {
                this.runtimeDatas[key].Import(r);
            }
            else
            {
                // For an ID with no live entry, a throwaway instance of the proto's type consumes
                // that entry's bytes, so the following entries stay aligned.
                AchievementProto proto = LDB.achievements.Select(key);
                (this.runtimeAsm.CreateInstance(proto.RuntimeDataName) as AchievementRuntimeData).Import(r);
            }
        }
    }

    public void Export(BinaryWriter w)
    {
        w.Write(0);
        w.Write(this.runtimeDatas.Count);
        foreach (KeyValuePair<int, AchievementRuntimeData> keyValuePair in this.runtimeDatas)
        {
            w.Write(keyValuePair.Key);
            // Each entry's own Export sets its layout, and Import relies on the same type to read
            // it back.
            keyValuePair.Value.Export(w);
        }
    }

    public Dictionary<int, AchievementRuntimeData> runtimeDatas;

    private Assembly runtimeAsm;
}
