/*
 * Defines doodad records, whose Preload translates the name and description, and computes the
 * largest ID in the loaded doodad table.
 */
using System;
using UnityEngine;

[Serializable]
public class DoodadProto : Proto
{
    public string PrefabPath;

    public string Description;

    public double BaseSpeed;

    public double SpeedRange;

    public double BaseRadius;

    public double RadiusRange;

    public string TextureDirPath;
    
    public string description
    {
        get;
        set;
    }

    /// <summary>
    /// Sets only name and description; sid keeps the value ProtoSet assigned.
    /// </summary>
    public void Preload()
    {
        this.name = Localization.Translate(this.Name);
        this.description = Localization.Translate(this.Description);
    }

    [NonSerialized]
    public static int maxProtoId;

    public const int kDFCommunicatorID = 5;

    /// <summary>
    /// Rescans LDB.doodads, so that table must be loaded; an empty table, or one whose IDs are all
    /// zero or below, leaves 0.
    /// </summary>
    public static void InitMaxProtoId()
    {
        maxProtoId = 0;
        DoodadProto[] dataArray = LDB.doodads.dataArray;
        for (int i = 0; i < dataArray.Length; i++)
        {
            if (dataArray[i].ID > maxProtoId)
            {
                maxProtoId = dataArray[i].ID;
            }
        }
    }
}

public class DoodadProtoSet : ProtoSet<DoodadProto>
{

}
