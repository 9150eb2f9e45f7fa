using System.IO;
using UnityEngine;

// The last push a hit gave an object: where it struck, the striking velocity and its mass.
public struct ImpactData
{
	public Vector3 point;

	public Vector3 velocity;

	public float mass;

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.point.x);
		w.Write(this.point.y);
		w.Write(this.point.z);
		w.Write(this.velocity.x);
		w.Write(this.velocity.y);
		w.Write(this.velocity.z);
		w.Write(this.mass);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.point.x = r.ReadSingle();
		this.point.y = r.ReadSingle();
		this.point.z = r.ReadSingle();
		this.velocity.x = r.ReadSingle();
		this.velocity.y = r.ReadSingle();
		this.velocity.z = r.ReadSingle();
		this.mass = r.ReadSingle();
	}
}
