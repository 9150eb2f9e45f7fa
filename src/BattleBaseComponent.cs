using System.IO;
using UnityEngine;

// A battlefield analysis base: its energy buffer, storage, combat and construction modules and
// where its drones and fighters come out.
public class BattleBaseComponent : IPoolElement
{
	public int id;

	public int entityId;

	public int pcId;

	public long energy;

	public long energyMax;

	public bool autoPickEnabled;

	public Vector3 ejectPos;

	public int combatModuleId;

	public CombatModuleComponent combatModule;

	public ConstructionModuleComponent constructionModule;

	public StorageComponent storage;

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

	/// <summary>
	/// Clears every field, including the three module references that Export never writes.
	/// </summary>
	public void Reset()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.energy = 0L;
		this.energyMax = 0L;
		this.autoPickEnabled = false;
		this.ejectPos = Vector3.zero;
		this.combatModuleId = 0;
		this.combatModule = null;
		this.constructionModule = null;
		this.storage = null;
	}

	public bool EnergyIsLow()
	{
		// The mark is an integer tenth of energyMax. With energyMax 1005 the mark is 100, so 99 is
		// low and 100 is not. With energyMax below 10 the mark is 0, so energy is never low.
		return this.energy < this.energyMax / 10L;
	}

	public void Export(BinaryWriter w)
	{
		// Import reads this leading 0 byte and drops it. The fields after it must keep the same
		// order and types in both methods. The module references are not saved.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.energy);
		w.Write(this.energyMax);
		w.Write(this.autoPickEnabled);
		w.Write(this.ejectPos.x);
		w.Write(this.ejectPos.y);
		w.Write(this.ejectPos.z);
		w.Write(this.combatModuleId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.energy = r.ReadInt64();
		this.energyMax = r.ReadInt64();
		this.autoPickEnabled = r.ReadBoolean();
		this.ejectPos.x = r.ReadSingle();
		this.ejectPos.y = r.ReadSingle();
		this.ejectPos.z = r.ReadSingle();
		this.combatModuleId = r.ReadInt32();
	}
}
