using System.IO;
using UnityEngine;

// A sail in flight from an ejector to its orbit (112 bytes as the GPU reads it). state is the
// target orbit until the sail lands; t runs up to maxt seconds.
public struct SailBullet
{
	public int id;

	public int state;

	public float t;

	public float maxt;

	public Vector3 lBegin;

	public Vector3 uEndVel;

	public VectorLF3 uBegin;

	public VectorLF3 uEnd;

	public Vector3 rBegin;

	public Vector3 rEnd;

	public void SetEmpty()
	{
		this = default(SailBullet);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.state);
		w.Write(this.t);
		w.Write(this.maxt);
		w.Write(this.lBegin.x);
		w.Write(this.lBegin.y);
		w.Write(this.lBegin.z);
		w.Write(this.uEndVel.x);
		w.Write(this.uEndVel.y);
		w.Write(this.uEndVel.z);
		w.Write(this.uBegin.x);
		w.Write(this.uBegin.y);
		w.Write(this.uBegin.z);
		w.Write(this.uEnd.x);
		w.Write(this.uEnd.y);
		w.Write(this.uEnd.z);
	}

	// The drawn positions are worked out again on the next tick, so only the flight is read.
	public void Import(BinaryReader r, DysonSphere dysonSphere)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.state = r.ReadInt32();
		this.t = r.ReadSingle();
		this.maxt = r.ReadSingle();
		this.lBegin.x = r.ReadSingle();
		this.lBegin.y = r.ReadSingle();
		this.lBegin.z = r.ReadSingle();
		this.uEndVel.x = r.ReadSingle();
		this.uEndVel.y = r.ReadSingle();
		this.uEndVel.z = r.ReadSingle();
		this.uBegin.x = r.ReadDouble();
		this.uBegin.y = r.ReadDouble();
		this.uBegin.z = r.ReadDouble();
		this.uEnd.x = r.ReadDouble();
		this.uEnd.y = r.ReadDouble();
		this.uEnd.z = r.ReadDouble();
		this.rBegin = Vector3.zero;
		this.rEnd = Vector3.zero;
	}
}
