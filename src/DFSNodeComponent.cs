/*
 * A pooled record linking a node to its enemy and builder ids. Save and load write a zero header
 * byte and a ushort id, adding both ints only when id is above 0. A debug panel shows the id.
 */
using System.IO;
using UnityEngine;

public struct DFSNodeComponent : IPoolElement
{
	public int id;

	public int enemyId;

	public int builderId;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public void Reset()
	{
		this = default(DFSNodeComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write((ushort)id);
		if (id > 0)
		{
			w.Write(enemyId);
			w.Write(builderId);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadUInt16();
		// This must test the same condition as Export, or the stream falls out of step.
		if (id > 0)
		{
			enemyId = r.ReadInt32();
			builderId = r.ReadInt32();
		}
	}

	public void DebugGUI()
	{
		GUILayout.Space(6f);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Node Info", GUILayout.Width(100f));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Node Id", GUILayout.Width(100f));
		GUILayout.Label(id.ToString());
		GUILayout.EndHorizontal();
	}
}
