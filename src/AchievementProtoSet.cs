/*
 * Defines achievement records and their table; Preload turns the raw serialized strings into
 * runtime values by copying SID, translating the name and description, and loading the icon
 * sprite.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementProto : Proto
{
    public string Description;

    public long TargetValue;

    public long ProgressChangeStep;

    public string description
    {
        get;
        set;
    }

    public string IconPath;
    public string PlatformSID;
    public string XGPSID;
    public string SteamStatSID;

    public ESyncPlatform SyncPlatformProgress;

    public bool ClearWhenLoad;
    public bool AllowDecrease;
    public bool AllowUseProperty;
    public string DeterminatorName;
    public long[] DeterminatorParams;
    public string RuntimeDataName;
    

    private Sprite _iconSprite;

    public Sprite iconSprite
    {
        get
        {
            return _iconSprite;
        }
    }

    /// <summary>
    /// Runs after deserialization and repeats ProtoSet's copy of SID into sid; with an empty
    /// IconPath the icon stays null.
    /// </summary>
    public void Preload()
    {
        this.sid = this.SID;
        this.name = Localization.Translate(this.Name);
        this.description = Localization.Translate(this.Description);
        if (!string.IsNullOrEmpty(IconPath))
        {
            _iconSprite = Resources.Load<Sprite>(IconPath);
        }
    }


}

public class AchievementProtoSet : ProtoSet<AchievementProto>
{

}
