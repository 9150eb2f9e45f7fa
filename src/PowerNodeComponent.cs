using System.IO;
using UnityEngine;

/// <summary>
/// A power pole or tower: links to the poles within connectDistance and powers the consumers
/// within coverRadius. A charger pole also draws requiredEnergy to charge the player's mecha.
/// </summary>
public struct PowerNodeComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public float connectDistance;

	public float coverRadius;

	/// <summary>
	/// Where the wires attach, in planet space.
	/// </summary>
	public Vector3 powerPoint;

	public bool isCharger;

	public int workEnergyPerTick;

	public int idleEnergyPerTick;

	public int requiredEnergy;

	public void SetEmpty()
	{
		this = default(PowerNodeComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.connectDistance);
		w.Write(this.coverRadius);
		w.Write(this.powerPoint.x);
		w.Write(this.powerPoint.y);
		w.Write(this.powerPoint.z);
		w.Write(this.isCharger);
		w.Write(this.workEnergyPerTick);
		w.Write(this.idleEnergyPerTick);
		w.Write(this.requiredEnergy);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.connectDistance = r.ReadSingle();
		this.coverRadius = r.ReadSingle();
		this.powerPoint.x = r.ReadSingle();
		this.powerPoint.y = r.ReadSingle();
		this.powerPoint.z = r.ReadSingle();
		this.isCharger = r.ReadBoolean();
		this.workEnergyPerTick = r.ReadInt32();
		this.idleEnergyPerTick = r.ReadInt32();
		this.requiredEnergy = r.ReadInt32();
	}
}
