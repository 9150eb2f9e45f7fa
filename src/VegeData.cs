using System.IO;
using UnityEngine;

// One plant or rock on a planet's surface.
public struct VegeData
{
	public int id;

	public short protoId;

	public short modelIndex;

	public SimpleHash hash;

	public int hashAddress;

	public Vector3 pos;

	public Quaternion rot;

	public Vector3 scl;

	public int modelId;

	public int colliderId;

	public int combatStatId;

	public void Export(BinaryWriter w)
	{
		// Leading format byte; Import reads and ignores it.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.modelIndex);
		// Only the bits field of hash is saved, and Import reads it back as a UInt32.
		w.Write(this.hash.bits);
		w.Write(this.hashAddress);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.rot.x);
		w.Write(this.rot.y);
		w.Write(this.rot.z);
		w.Write(this.rot.w);
		w.Write(this.scl.x);
		w.Write(this.scl.y);
		w.Write(this.scl.z);
		// modelId and colliderId are not written. The order must match Import: 1 + 4 + 2 + 2 + 4 +
		// 4 + 12 + 16 + 12 + 4 = 61 bytes per plant or rock.
		w.Write(this.combatStatId);
	}

	// Model and collider ids are runtime handles; they are not saved and start at 0.
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt16();
		this.modelIndex = r.ReadInt16();
		this.hash.bits = r.ReadUInt32();
		this.hashAddress = r.ReadInt32();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.rot.x = r.ReadSingle();
		this.rot.y = r.ReadSingle();
		this.rot.z = r.ReadSingle();
		this.rot.w = r.ReadSingle();
		this.scl.x = r.ReadSingle();
		this.scl.y = r.ReadSingle();
		this.scl.z = r.ReadSingle();
		this.combatStatId = r.ReadInt32();
		this.modelId = 0;
		this.colliderId = 0;
	}
}
