/*
 * Defines particle emitter records loaded from a prefab path, and a table that also finds them by
 * Name and returns null for unknown names.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class EffectEmitterProto : Proto
{
	public string PrefabPath; 
	
	[NonSerialized]
	public ParticleSystem emitter;
	
	public void Preload()
	{
		this.emitter = Resources.Load<ParticleSystem>(this.PrefabPath);
	}
}

public class EffectEmitterProtoSet : ProtoSet<EffectEmitterProto>
{
	private Dictionary<string, int> nameIndices;

	public override void OnAfterDeserialize()
	{
		base.OnAfterDeserialize();
		nameIndices = new Dictionary<string, int>();
		for (int i = 0; i < this.dataArray.Length; i++)
		{
			// Duplicate names keep the last index, and the base call builds the ID map first.
			nameIndices[dataArray[i].Name] = i;
		}
	}

	public EffectEmitterProto this[string str]
	{
		get
		{
			if (nameIndices.ContainsKey(str))
			{
				return this.dataArray[nameIndices[str]];
			}
			return null;
		}
	}
}
