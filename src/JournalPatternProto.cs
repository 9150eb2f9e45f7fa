/*
 * Holds a journal pattern's description key and data-type codes, which Preload turns into enum
 * values and localized text.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class JournalPatternProto : Proto
{
    public string journalDesc { get; set; }

    public string JournalDesc;

    public int[] DataTypes;

    [NonSerialized]
    public EJournalDataType[] dataTypes;

    public void Preload()
    {
        if (this.DataTypes != null)
        {
            // Each int is cast straight to EJournalDataType; a null DataTypes skips the conversion
            // and leaves dataTypes null.
            this.dataTypes = new EJournalDataType[this.DataTypes.Length];
            for (int i = 0; i < this.DataTypes.Length; i++)
            {
                this.dataTypes[i] = (EJournalDataType)this.DataTypes[i];
            }
        }
        this.journalDesc = Localization.Translate(this.JournalDesc);

    }
}
