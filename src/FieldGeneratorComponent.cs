/*
 * Models a field generator that fills an energy store through a linked power consumer. SetPCState
 * sets how much the consumer should request from the energy still missing. InternalUpdate adds the
 * delivered power, subtracts an idle drain scaled by field holding, clamps to 0 and
 * energyCapacity, and writes holder.w and animation values. fieldHolding maps energy between
 * energyRequire0 and energyRequire1 onto the range 0 to 1.
 */
using System.IO;
using UnityEngine;

public struct FieldGeneratorComponent : IPoolElement
{
	/// <summary>
	/// Example: require0 100, require1 300 and energy 200 give 0.5, and values outside that span
	/// clamp to 0 or 1. Because the comparisons are negated, a NaN ratio (from equal thresholds and
	/// energy at the threshold) returns 1.0.
	/// </summary>
	public double fieldHolding
	{
		get
		{
			double num = (double)(this.energy - this.energyRequire0) / (double)(this.energyRequire1 - this.energyRequire0);
			if (!(num < 1.0))
			{
				return 1.0;
			}
			if (!(num < 0.0))
			{
				return num;
			}
			return 0.0;
		}
	}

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
		this.entityId = 0;
		this.pcId = 0;
		this.energyRequire0 = (this.energyRequire1 = (this.energy = (this.energyCapacity = 0L)));
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.holder.x);
		w.Write(this.holder.y);
		w.Write(this.holder.z);
		w.Write(this.holder.w);
		w.Write(this.energy);
		w.Write(this.energyCapacity);
		w.Write(this.energyRequire0);
		w.Write(this.energyRequire1);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.holder.x = r.ReadSingle();
		this.holder.y = r.ReadSingle();
		this.holder.z = r.ReadSingle();
		this.holder.w = r.ReadSingle();
		this.energy = r.ReadInt64();
		this.energyCapacity = r.ReadInt64();
		this.energyRequire0 = r.ReadInt64();
		this.energyRequire1 = r.ReadInt64();
	}

	/// <summary>
	/// Requests energy in proportion to the gap between energy and capacity, relative to the span
	/// from energyRequire1 to capacity. Example: capacity 1000, require1 600 and energy 800 give
	/// 0.5. A full store requests 0, and any small positive gap is raised to 0.0005.
	/// </summary>
	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		double num = (double)(this.energyCapacity - this.energy) / (double)(this.energyCapacity - this.energyRequire1);
		if (num <= 0.0)
		{
			num = 0.0;
		}
		else if (num < 0.0005)
		{
			num = 0.0005;
		}
		else if (num > 1.0)
		{
			num = 1.0;
		}
		pcPool[this.pcId].SetRequiredEnergy(num);
	}

	public void InternalUpdate(PlanetFactory factory, double power, ref PowerConsumerComponent pc, ref AnimData anim)
	{
		// Delivered energy is the consumer's request scaled by the supply fraction given in power.
		long num = (long)((double)pc.requiredEnergy * power);
		double num2 = this.fieldHolding;
		if (num2 < 1E-05)
		{
			num2 = 0.0;
		}
		if (num2 > 0.0)
		{
			// Maps any nonzero holding onto 0.3 to 1.0 for display. For example, 0.5 becomes 0.65.
			num2 = num2 * 0.7 + 0.3;
		}
		else if (num2 > 0.99999)
		{
			num2 = 1.0;
		}
		// The idle drain runs from 10% of the consumer's idle energy at zero holding up to 100% at
		// full holding.
		double num3 = this.fieldHolding * 0.9 + 0.1;
		if (num3 > 1.0)
		{
			num3 = 1.0;
		}
		this.energy += num;
		this.energy -= (long)(pc.idleEnergyPerTick * num3 + 0.5);
		if (this.energy > this.energyCapacity)
		{
			this.energy = this.energyCapacity;
		}
		if (this.energy < 0L)
		{
			this.energy = 0L;
		}
		this.holder.w = (float)num2;
		double energyFill = factory.planetATField.energyFill;
		anim.power = (float)((double)this.energy / (double)this.energyCapacity);
		anim.time = (float)num2;
		anim.state = ((this.energy > 0L) ? 1U : 0U);
		// A planet field fill of 0 stays 0. Any positive fill becomes fill × 0.8 + 0.2.
		anim.working_length = (float)((energyFill > 0.0) ? (energyFill * 0.8 + 0.2) : 0.0);
	}

	public int id;

	public int entityId;

	public int pcId;

	/// <summary>
	/// Only w is written at runtime, by InternalUpdate. All four components are saved and loaded.
	/// </summary>
	public Vector4 holder;

	public long energy;

	public long energyCapacity;

	public long energyRequire0;

	public long energyRequire1;
}
