/*
 * Holds a milestone's serialized fields, and in Preload fills the localized display properties and
 * loads the icon sprite.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class MilestoneProto : Proto
{
    public string defaultDesc { get; set; }

    public string conditionString { get; set; }

    public Sprite iconSprite
    {
        get
        {
            return this._iconSprite;
        }
    }

    public string IconPath;

    public Vector2 Position;

    public string DefaultDesc;

    public string ConditionString;

    public int JournalPatternId;

    public string DeterminatorName;

    public long[] DeterminatorParams;

    private Sprite _iconSprite;

    /// <summary>
    /// sid is copied untranslated from SID, while name and both texts go through
    /// Localization.Translate; an empty IconPath leaves iconSprite null.
    /// </summary>
    public void Preload()
    {
        this.sid = this.SID;
        this.name = Localization.Translate(this.Name);
        this.defaultDesc = Localization.Translate(this.DefaultDesc);
        this.conditionString = Localization.Translate(this.ConditionString);
        if (!string.IsNullOrEmpty(this.IconPath))
        {
            this._iconSprite = Resources.Load<Sprite>(this.IconPath);
        }
    }
}
