/*
 * Pooled class that attaches an optional text string to an object identified by type and id, and
 * saves and loads it in binary form.
 */
using System.IO;
using UnityEngine;

public class ExtraInfoComponent : IPoolElement
{
	public int id;

	public EObjectType objectType;

	public int objectId;

	public string info;

	public int ID
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	public void Reset()
	{
		this.id = 0;
		this.objectId = 0;
		this.info = null;
	}

	public void Export(BinaryWriter w)
	{
		// Writes a leading int 0, which Import reads and discards.
		w.Write(0);
		w.Write(this.id);
		w.Write((byte)this.objectType);
		w.Write(this.objectId);
		// Null and empty strings are both written as length 0, so an empty string loads back as
		// null.
		if (string.IsNullOrEmpty(this.info))
		{
			w.Write(0);
			return;
		}
		// This length acts only as a presence flag. BinaryWriter.Write(string) adds its own length
		// prefix, which ReadString consumes.
		w.Write(this.info.Length);
		w.Write(this.info);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.objectType = (EObjectType)r.ReadByte();
		this.objectId = r.ReadInt32();
		if (r.ReadInt32() > 0)
		{
			this.info = r.ReadString();
			return;
		}
		this.info = null;
	}
}
