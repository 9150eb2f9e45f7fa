/*
 * Adds an array indexed directly by model ID after deserialization. It is sized as the entry count
 * plus 64, so every ID must stay below that size; unused slots stay null.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Rendering;

public class ModelProtoSet : ProtoSet<ModelProto>
{
    //预加载所有模型资源
    [NonSerialized]
    public ModelProto[] modelArray;

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        this.modelArray = new ModelProto[this.dataArray.Length + 64];
        for (int i = 0; i < this.dataArray.Length; i++)
        {
            this.modelArray[this.dataArray[i].ID] = this.dataArray[i];
        }
    }
}
