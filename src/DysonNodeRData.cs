using System.IO;
using UnityEngine;

// The rendering record of a Dyson node as the GPU reads it (56 bytes).
public struct DysonNodeRData
{
	/// <summary>
	/// Field order and types fix the 56-byte layout (4 + 4 + 12 + 4 + 16 + 16). Reordering or
	/// adding a field changes what the GPU reads.
	/// </summary>
	public int id;

	public int layerId;

	public Vector3 pos;

	public float angularVel;

	public Quaternion layerRot;

	public Vector4 color;

	public void SetEmpty()
	{
		this = default(DysonNodeRData);
	}

	public void Export(BinaryWriter w)
	{
		// A leading byte that Import reads and discards, then the fields in the order Import reads
		// them.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.layerId);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.angularVel);
		w.Write(this.layerRot.x);
		w.Write(this.layerRot.y);
		w.Write(this.layerRot.z);
		w.Write(this.layerRot.w);
		w.Write(this.color.x);
		w.Write(this.color.y);
		w.Write(this.color.z);
		w.Write(this.color.w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.layerId = r.ReadInt32();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.angularVel = r.ReadSingle();
		this.layerRot.x = r.ReadSingle();
		this.layerRot.y = r.ReadSingle();
		this.layerRot.z = r.ReadSingle();
		this.layerRot.w = r.ReadSingle();
		this.color.x = r.ReadSingle();
		this.color.y = r.ReadSingle();
		this.color.z = r.ReadSingle();
		this.color.w = r.ReadSingle();
	}
}
