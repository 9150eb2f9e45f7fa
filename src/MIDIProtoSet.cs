/*
 * Extends the MIDI prototype set with a name-to-index map built after deserialization, so the
 * string indexer returns the matching MIDIProto, or null for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;

public class MIDIProtoSet : ProtoSet<MIDIProto>
{
    #region 数据分析

    private Dictionary<string, int> nameIndices;

    #endregion

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        nameIndices = new Dictionary<string, int>();
        for (int i = 0; i < dataArray.Length; i++)
        {
            // With duplicate names, the later entry overwrites the earlier index.
            nameIndices[dataArray[i].Name] = i;
        }
    }

    public MIDIProto this[string str]
    {
        get
        {
            if (nameIndices.ContainsKey(str)) return dataArray[nameIndices[str]];

            return null;
        }
    }
}
