using System.IO;
using UnityEngine;

// One vein node on a planet's surface: its kind, model, amount left and the miners that work it.
public struct VeinData
{
	public int id;

	public EVeinType type;

	public short modelIndex;

	public short groupIndex;

	public int amount;

	public int productId;

	public Vector3 pos;

	public int minerCount;

	public int minerId0;

	public int minerId1;

	public int minerId2;

	public int minerId3;

	public int minerBaseModelId;

	public int minerCircleModelId0;

	public int minerCircleModelId1;

	public int minerCircleModelId2;

	public int minerCircleModelId3;

	public int modelId;

	public int colliderId;

	public int hashAddress;

	public int combatStatId;

	// Oil output per second for each unit of amount; an oil node of 25000 yields one unit a second.
	public const float oilSpeedMultiplier = 4E-05f;

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write((short)this.type);
		w.Write(this.modelIndex);
		w.Write(this.groupIndex);
		w.Write(this.amount);
		w.Write(this.productId);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.minerCount);
		w.Write(this.minerId0);
		w.Write(this.minerId1);
		w.Write(this.minerId2);
		w.Write(this.minerId3);
		w.Write(this.hashAddress);
		w.Write(this.combatStatId);
	}

	// Model, collider and miner-ring ids are runtime handles; they are not saved and start at 0.
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.type = (EVeinType)r.ReadInt16();
		this.modelIndex = r.ReadInt16();
		this.groupIndex = r.ReadInt16();
		this.amount = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.minerCount = r.ReadInt32();
		this.minerId0 = r.ReadInt32();
		this.minerId1 = r.ReadInt32();
		this.minerId2 = r.ReadInt32();
		this.minerId3 = r.ReadInt32();
		this.hashAddress = r.ReadInt32();
		this.combatStatId = r.ReadInt32();
		this.minerBaseModelId = 0;
		this.minerCircleModelId0 = 0;
		this.minerCircleModelId1 = 0;
		this.minerCircleModelId2 = 0;
		this.minerCircleModelId3 = 0;
		this.modelId = 0;
		this.colliderId = 0;
	}
}
