using System.IO;
using UnityEngine;

/// <summary>
/// Where a piece of trash is and how it moves: in space (u*) or landed on a planet (l*), and the bodies near it.
/// </summary>
public struct TrashData
{
	public int landPlanetId;

	public VectorLF3 lPos;

	public int nearPlanetId;

	public double nearStarGravity;

	public int nearStarId;

	public Vector3 uAgl;

	public VectorLF3 uPos;

	public Quaternion uRot;

	public VectorLF3 uVel;

	public void Export(BinaryWriter w)
	{
		// Leading format byte; Import reads and ignores it.
		w.Write((byte)0);
		w.Write(this.landPlanetId);
		w.Write(this.nearPlanetId);
		w.Write(this.nearStarId);
		w.Write(this.nearStarGravity);
		// Field order must match Import exactly. Positions and velocity go out as doubles,
		// rotation and angular values as floats: 1 + 12 + 8 + 72 + 16 + 12 = 121 bytes per piece.
		w.Write(this.lPos.x);
		w.Write(this.lPos.y);
		w.Write(this.lPos.z);
		w.Write(this.uPos.x);
		w.Write(this.uPos.y);
		w.Write(this.uPos.z);
		w.Write(this.uVel.x);
		w.Write(this.uVel.y);
		w.Write(this.uVel.z);
		w.Write(this.uRot.x);
		w.Write(this.uRot.y);
		w.Write(this.uRot.z);
		w.Write(this.uRot.w);
		w.Write(this.uAgl.x);
		w.Write(this.uAgl.y);
		w.Write(this.uAgl.z);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.landPlanetId = r.ReadInt32();
		this.nearPlanetId = r.ReadInt32();
		this.nearStarId = r.ReadInt32();
		this.nearStarGravity = r.ReadDouble();
		// C# evaluates arguments left to right, so the three reads fill x, y and z in the order
		// they were written.
		this.lPos = new VectorLF3(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
		this.uPos = new VectorLF3(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
		this.uVel = new VectorLF3(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
		this.uRot = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		this.uAgl = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	}
}
