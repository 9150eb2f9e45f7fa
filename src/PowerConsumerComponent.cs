/*
 * Holds a power consumer's energy demand and writes it in a fixed binary order that Import must
 * mirror, including a leading version int and a long after requiredEnergy that are both written as
 * zero and discarded on read.
 */
using System.IO;
using UnityEngine;

public struct PowerConsumerComponent
{
	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		this.networkId = 0;
		this.plugPos = Vector3.zero;
		this.requiredEnergy = 0L;
		this.workEnergyPerTick = 0L;
		this.idleEnergyPerTick = 0L;
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.plugPos.x);
		w.Write(this.plugPos.y);
		w.Write(this.plugPos.z);
		w.Write(this.requiredEnergy);
		w.Write(0L);
		w.Write(this.workEnergyPerTick);
		w.Write(this.idleEnergyPerTick);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.plugPos.x = r.ReadSingle();
		this.plugPos.y = r.ReadSingle();
		this.plugPos.z = r.ReadSingle();
		this.requiredEnergy = r.ReadInt64();
		r.ReadInt64();
		this.workEnergyPerTick = r.ReadInt64();
		this.idleEnergyPerTick = r.ReadInt64();
	}

	public void SetRequiredEnergy(bool working)
	{
		this.requiredEnergy = (working ? this.workEnergyPerTick : this.idleEnergyPerTick);
	}

	public void SetRequiredEnergy(double ratio)
	{
		// Linear blend of the two rates, truncated toward zero: work 1000, idle 200 and ratio 0.25
		// give 250 + 150 = 400.
		this.requiredEnergy = (long)((double)this.workEnergyPerTick * ratio + (double)this.idleEnergyPerTick * (1.0 - ratio));
	}

	public void SetRequiredEnergy(bool working, int permillage)
	{
		// Only the work rate is scaled, with integer division: work 1000 at 500 gives 500; when
		// not working, the idle rate applies whatever the permillage.
		this.requiredEnergy = (working ? (this.workEnergyPerTick * (long)permillage / 1000L) : this.idleEnergyPerTick);
	}

	public int id;

	public int entityId;

	public int networkId;

	public Vector3 plugPos;

	public long requiredEnergy;

	public long workEnergyPerTick;

	public long idleEnergyPerTick;
}
