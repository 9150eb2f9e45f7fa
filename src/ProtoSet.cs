/*
 * Defines the base record type and generic tables of records; after Unity deserializes a table,
 * the ID lookup and the runtime name and sid copies are built.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public abstract class Proto
{
	public string Name;
	public int ID;
	public string SID;
	
	public string name { get; set; }
	public string sid { get; set; }
}


public abstract class ProtoTable : ScriptableObject
{
	public string TableName;
	public string Signature;

	public abstract void Init(int length);
	public abstract Proto this[int index]
	{
		get;
		set;
	}
	
	public abstract int Length
	{
		get;
	}
}

public class ProtoSet<T> : ProtoTable, ISerializationCallbackReceiver where T : Proto
{
	public T[] dataArray;
	private Dictionary<int, int> dataIndices;
	
	public override void Init(int length)
	{
		dataArray = new T[length];
	}

	public override Proto this[int index]
	{
		get
		{
			return dataArray[index];
		}
		set
		{
			// The as cast stores a value of the wrong type as null.
			dataArray[index] = value as T;
		}
	}

	public override int Length
	{
		get
		{
			return dataArray.Length;
		}
	}
	
	public virtual void OnBeforeSerialize()
	{
	}
	
	public virtual void OnAfterDeserialize()
	{
		dataIndices = new Dictionary<int, int>();
		for (int i = 0; i < dataArray.Length; i++)
		{
			dataArray[i].name = dataArray[i].Name;
			dataArray[i].sid = dataArray[i].SID;
			// Duplicate IDs keep the last index; Select and Exist need this map, so they work only
			// after deserialization.
			dataIndices[dataArray[i].ID] = i;
		}
	}
	
	public T Select(int id)
	{
		if (dataIndices.ContainsKey(id))
		{
			return dataArray[dataIndices[id]];
		}
		// Returns null for unknown IDs.
		return null;
	}

    public bool Exist(int id)
    {
		return dataIndices.ContainsKey(id);
    }
}
