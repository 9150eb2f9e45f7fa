/*
 * Keeps one planet's production components (miners, inserters, assemblers, fractionators,
 * ejectors, silos and labs) in value-type arrays indexed by component id. Each kind follows one
 * scheme: slot 0 stays unused, a cursor marks the next never-used id, and a stack of freed ids is
 * reused first. Removing a component zeroes its id, so every loop skips a slot whose stored id
 * differs from its index. The before-power passes hand component states to the power consumer
 * pool, and the tick passes read back each consumer network's served fraction and write into the
 * factory's shared anim, sign and needs arrays. Export and Import stream the kinds in one fixed
 * order that both must keep.
 */
using System;
using System.IO;
using UnityEngine;

public class FactorySystem
{
	/// <summary>
	/// Builds a fresh system and allocates every pool at its starting size. The common kinds start
	/// at 256 slots and the rarer ones at 32, and every pool doubles when it fills.
	/// </summary>
	public FactorySystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.traffic = this.factory.cargoTraffic;
		this.storage = this.factory.factoryStorage;
		this.SetMinerCapacity(256);
		this.SetInserterCapacity(256);
		this.SetAssemblerCapacity(256);
		this.SetFractionatorCapacity(32);
		this.SetEjectorCapacity(32);
		this.SetSiloCapacity(32);
		this.SetLabCapacity(256);
	}

	/// <summary>
	/// Used on load. It leaves every pool null with capacity 0, so Import must run before any New*
	/// call or tick. With a null pool, a New* call would take id 1 and write into the missing
	/// array. The import flag itself is not read.
	/// </summary>
	public FactorySystem(PlanetData _planet, bool import)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.traffic = this.factory.cargoTraffic;
		this.storage = this.factory.factoryStorage;
	}

	/// <summary>
	/// Releases every pool and resets each kind to its empty state: cursor 1, because id 0 is
	/// reserved, and no recycled ids. Each miner's veins array is dropped first, across the whole
	/// pool and not just up to the cursor.
	/// </summary>
	public void Free()
	{
		if (this.minerPool != null)
		{
			for (int i = 0; i < this.minerPool.Length; i++)
			{
				this.minerPool[i].veins = null;
			}
		}
		this.minerPool = null;
		this.minerCursor = 1;
		this.minerCapacity = 0;
		this.minerRecycle = null;
		this.minerRecycleCursor = 0;
		this.inserterPool = null;
		this.inserterCursor = 1;
		this.inserterCapacity = 0;
		this.inserterRecycle = null;
		this.inserterRecycleCursor = 0;
		this.assemblerPool = null;
		this.assemblerCursor = 1;
		this.assemblerCapacity = 0;
		this.assemblerRecycle = null;
		this.assemblerRecycleCursor = 0;
		this.fractionatorPool = null;
		this.fractionatorCursor = 1;
		this.fractionatorCapacity = 0;
		this.fractionatorRecycle = null;
		this.fractionatorRecycleCursor = 0;
		this.ejectorPool = null;
		this.ejectorCursor = 1;
		this.ejectorCapacity = 0;
		this.ejectorRecycle = null;
		this.ejectorRecycleCursor = 0;
		this.siloPool = null;
		this.siloCursor = 1;
		this.siloCapacity = 0;
		this.siloRecycle = null;
		this.siloRecycleCursor = 0;
		this.labPool = null;
		this.labCursor = 1;
		this.labCapacity = 0;
		this.labRecycle = null;
		this.labRecycleCursor = 0;
	}

	/// <summary>
	/// Live assemblers equal the cursor minus the reserved slot 0 minus the ids waiting on the
	/// recycle stack. For example, cursor 11 with 3 recycled ids gives 11 - 3 - 1 = 7.
	/// </summary>
	public int assemblerCount
	{
		get
		{
			return this.assemblerCursor - this.assemblerRecycleCursor - 1;
		}
	}

	/// <summary>
	/// Counts labs the same way as assemblerCount: the cursor minus recycled ids minus slot 0.
	/// </summary>
	public int labCount
	{
		get
		{
			return this.labCursor - this.labRecycleCursor - 1;
		}
	}

	/// <summary>
	/// Writes a leading 0, then for each kind in a fixed order: capacity, cursor, recycle count,
	/// components 1..cursor-1 and then the recycled ids. Freed slots below the cursor are written
	/// too, as emptied structs, so ids stay stable across a save. Import reads the same order and
	/// must change with this method.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		// Begin/EndData only bracket each kind's section for PerformanceMonitor data accounting.
		// They write nothing to the stream.
		PerformanceMonitor.BeginData(ESaveDataEntry.Miner);
		w.Write(this.minerCapacity);
		w.Write(this.minerCursor);
		w.Write(this.minerRecycleCursor);
		for (int i = 1; i < this.minerCursor; i++)
		{
			this.minerPool[i].Export(w);
		}
		for (int i = 0; i < this.minerRecycleCursor; i++)
		{
			w.Write(this.minerRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Miner);
		PerformanceMonitor.BeginData(ESaveDataEntry.Inserter);
		w.Write(this.inserterCapacity);
		w.Write(this.inserterCursor);
		w.Write(this.inserterRecycleCursor);
		for (int i = 1; i < this.inserterCursor; i++)
		{
			this.inserterPool[i].Export(w);
		}
		for (int i = 0; i < this.inserterRecycleCursor; i++)
		{
			w.Write(this.inserterRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Inserter);
		PerformanceMonitor.BeginData(ESaveDataEntry.Assembler);
		w.Write(this.assemblerCapacity);
		w.Write(this.assemblerCursor);
		w.Write(this.assemblerRecycleCursor);
		for (int i = 1; i < this.assemblerCursor; i++)
		{
			this.assemblerPool[i].Export(w);
		}
		for (int i = 0; i < this.assemblerRecycleCursor; i++)
		{
			w.Write(this.assemblerRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Assembler);
		PerformanceMonitor.BeginData(ESaveDataEntry.Fractionator);
		w.Write(this.fractionatorCapacity);
		w.Write(this.fractionatorCursor);
		w.Write(this.fractionatorRecycleCursor);
		for (int i = 1; i < this.fractionatorCursor; i++)
		{
			this.fractionatorPool[i].Export(w);
		}
		for (int i = 0; i < this.fractionatorRecycleCursor; i++)
		{
			w.Write(this.fractionatorRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Fractionator);
		PerformanceMonitor.BeginData(ESaveDataEntry.Ejector);
		w.Write(this.ejectorCapacity);
		w.Write(this.ejectorCursor);
		w.Write(this.ejectorRecycleCursor);
		for (int i = 1; i < this.ejectorCursor; i++)
		{
			this.ejectorPool[i].Export(w);
		}
		for (int i = 0; i < this.ejectorRecycleCursor; i++)
		{
			w.Write(this.ejectorRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Ejector);
		PerformanceMonitor.BeginData(ESaveDataEntry.Silo);
		w.Write(this.siloCapacity);
		w.Write(this.siloCursor);
		w.Write(this.siloRecycleCursor);
		for (int i = 1; i < this.siloCursor; i++)
		{
			this.siloPool[i].Export(w);
		}
		for (int i = 0; i < this.siloRecycleCursor; i++)
		{
			w.Write(this.siloRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Silo);
		PerformanceMonitor.BeginData(ESaveDataEntry.Lab);
		w.Write(this.labCapacity);
		w.Write(this.labCursor);
		w.Write(this.labRecycleCursor);
		for (int i = 1; i < this.labCursor; i++)
		{
			this.labPool[i].Export(w);
		}
		for (int i = 0; i < this.labRecycleCursor; i++)
		{
			w.Write(this.labRecycle[i]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Lab);
	}

	/// <summary>
	/// Reads the layout that Export writes. Each kind's capacity is applied before its cursor, so
	/// the pool already holds every id up to cursor-1 when components are read into it. On a system
	/// built by the import constructor the pools are null, so SetXCapacity allocates fresh arrays
	/// with nothing to copy.
	/// </summary>
	public void Import(BinaryReader r)
	{
		// Discards the leading int that Export writes as 0.
		r.ReadInt32();
		int capacity = 0;
		PerformanceMonitor.BeginData(ESaveDataEntry.Miner);
		capacity = r.ReadInt32();
		this.SetMinerCapacity(capacity);
		this.minerCursor = r.ReadInt32();
		this.minerRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.minerCursor; i++)
		{
			this.minerPool[i].Import(r);
		}
		for (int i = 0; i < this.minerRecycleCursor; i++)
		{
			this.minerRecycle[i] = r.ReadInt32();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Miner);
		PerformanceMonitor.BeginData(ESaveDataEntry.Inserter);
		capacity = r.ReadInt32();
		this.SetInserterCapacity(capacity);
		this.inserterCursor = r.ReadInt32();
		this.inserterRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.inserterCursor; i++)
		{
			this.inserterPool[i].Import(r);
			bool isOutput;
			int otherId;
			int otherSlot;
			// Reconciles each loaded inserter with the factory's connection record. A valid output
			// link on slot 0 overrides insertTarget, and a valid input link on slot 1 overrides
			// pickTarget. Each correction logs a warning with the entity id. This relies on the
			// factory's connection data already being readable at this point in the load.
			this.factory.ReadObjectConn(this.inserterPool[i].entityId, 0, out isOutput, out otherId, out otherSlot);
			if (isOutput && otherId >= 0 && this.inserterPool[i].insertTarget != otherId)
			{
				this.inserterPool[i].insertTarget = otherId;
				Debug.LogWarning("触发分拣器target/conn修复补丁 id = " + this.inserterPool[i].entityId);
			}
			this.factory.ReadObjectConn(this.inserterPool[i].entityId, 1, out isOutput, out otherId, out otherSlot);
			if (!isOutput && otherId >= 0 && this.inserterPool[i].pickTarget != otherId)
			{
				this.inserterPool[i].pickTarget = otherId;
				Debug.LogWarning("触发分拣器target/conn修复补丁 id = " + this.inserterPool[i].entityId);
			}
		}
		for (int i = 0; i < this.inserterRecycleCursor; i++)
		{
			this.inserterRecycle[i] = r.ReadInt32();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Inserter);
		PerformanceMonitor.BeginData(ESaveDataEntry.Assembler);
		capacity = r.ReadInt32();
		this.SetAssemblerCapacity(capacity);
		this.assemblerCursor = r.ReadInt32();
		this.assemblerRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.assemblerCursor; i++)
		{
			this.assemblerPool[i].Import(r);
		}
		for (int i = 0; i < this.assemblerRecycleCursor; i++)
		{
			this.assemblerRecycle[i] = r.ReadInt32();
		}
		ItemProtoSet items = LDB.items;
		EntityData[] entityPool = this.factory.entityPool;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		// Runs only for saves whose patch number is below 2. Each live Assemble-type entity gets
		// its animation lengths refreshed from its prefab. Its time is then pulled back by one
		// working length when it overshoots. For example, prepare 1, working 2 and time 3.5 become
		// time 1.5.
		if (this.factory.gameData.patch < 2)
		{
			for (int i = 1; i < this.assemblerCursor; i++)
			{
				int entityId = this.assemblerPool[i].entityId;
				// Entity id 0 marks a freed slot below the cursor, which has no entity to fix.
				if (entityId > 0)
				{
					ItemProto itemProto = items.Select((int)entityPool[entityId].protoId);
					if (itemProto != null && itemProto.prefabDesc.assemblerRecipeType == ERecipeType.Assemble)
					{
						entityAnimPool[entityId].prepare_length = itemProto.prefabDesc.anim_prepare_length;
						entityAnimPool[entityId].working_length = itemProto.prefabDesc.anim_working_length;
						if (entityAnimPool[entityId].time > entityAnimPool[entityId].prepare_length + entityAnimPool[entityId].working_length)
						{
							entityAnimPool[entityId].time -= entityAnimPool[entityId].working_length;
						}
					}
				}
			}
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Assembler);
		PerformanceMonitor.BeginData(ESaveDataEntry.Fractionator);
		capacity = r.ReadInt32();
		this.SetFractionatorCapacity(capacity);
		this.fractionatorCursor = r.ReadInt32();
		this.fractionatorRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.fractionatorCursor; i++)
		{
			this.fractionatorPool[i].Import(r);
		}
		for (int i = 0; i < this.fractionatorRecycleCursor; i++)
		{
			this.fractionatorRecycle[i] = r.ReadInt32();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Fractionator);
		PerformanceMonitor.BeginData(ESaveDataEntry.Ejector);
		capacity = r.ReadInt32();
		this.SetEjectorCapacity(capacity);
		this.ejectorCursor = r.ReadInt32();
		this.ejectorRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.ejectorCursor; i++)
		{
			this.ejectorPool[i].Import(r);
		}
		for (int i = 0; i < this.ejectorRecycleCursor; i++)
		{
			this.ejectorRecycle[i] = r.ReadInt32();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Ejector);
		PerformanceMonitor.BeginData(ESaveDataEntry.Silo);
		capacity = r.ReadInt32();
		this.SetSiloCapacity(capacity);
		this.siloCursor = r.ReadInt32();
		this.siloRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.siloCursor; i++)
		{
			this.siloPool[i].Import(r);
		}
		for (int i = 0; i < this.siloRecycleCursor; i++)
		{
			this.siloRecycle[i] = r.ReadInt32();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Silo);
		PerformanceMonitor.BeginData(ESaveDataEntry.Lab);
		capacity = r.ReadInt32();
		this.SetLabCapacity(capacity);
		this.labCursor = r.ReadInt32();
		this.labRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.labCursor; i++)
		{
			this.labPool[i].Import(r);
		}
		for (int i = 0; i < this.labRecycleCursor; i++)
		{
			this.labRecycle[i] = r.ReadInt32();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Lab);
		// Picks the highest of three tech unlocks, checked from tech 1153 down: 4, 2, 1, or 0 when
		// none is unlocked. Each research lab's incServed is then clamped into [0, served *
		// incLevel]. For example, served 3600 at level 2 caps at 7200, and at level 0 every value
		// becomes 0.
		int incLevel = 0;
		if (GameMain.history.TechUnlocked(1153))
		{
			incLevel = 4;
		}
		else if (GameMain.history.TechUnlocked(1152))
		{
			incLevel = 2;
		}
		else if (GameMain.history.TechUnlocked(1151))
		{
			incLevel = 1;
		}
		for (int i = 1; i < this.labCursor; i++)
		{
			if (this.labPool[i].researchMode)
			{
				int[] matrixIncServed = this.labPool[i].matrixIncServed;
				int[] matrixServed = this.labPool[i].matrixServed;
				for (int j = 0; j < matrixIncServed.Length; j++)
				{
					if (matrixIncServed[j] < 0)
					{
						matrixIncServed[j] = 0;
					}
					else if (matrixIncServed[j] > matrixServed[j] * incLevel)
					{
						matrixIncServed[j] = matrixServed[j] * incLevel;
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces both the pool and the recycle array with arrays of the new size. Only pool entries
	/// are copied, up to the smaller of the old and new capacity. Dropping the recycle contents is
	/// harmless during growth because NewMinerComponent grows only when the recycle stack is empty.
	/// Import fills the stack after resizing.
	/// </summary>
	private void SetMinerCapacity(int newCapacity)
	{
		MinerComponent[] oldPool = this.minerPool;
		// Entries are written straight into a freshly allocated array without construction, which
		// only works because the component type is a struct.
		this.minerPool = new MinerComponent[newCapacity];
		this.minerRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.minerPool, (newCapacity > this.minerCapacity) ? this.minerCapacity : newCapacity);
		}
		this.minerCapacity = newCapacity;
	}

	/// <summary>
	/// Pops the most recently freed id if there is one, otherwise takes the cursor. Growth happens
	/// when the id just taken equals capacity, one past the last slot. For example, at capacity 256
	/// id 256 doubles the pool to 512 before it is written. The chosen slot is filled, and the
	/// entity's minerId is pointed back at it.
	/// </summary>
	public int NewMinerComponent(int entityId, PrefabDesc desc)
	{
		int result = 0;
		if (this.minerRecycleCursor > 0)
		{
			result = this.minerRecycle[--this.minerRecycleCursor];
		}
		else
		{
			result = this.minerCursor++;
			if (result == this.minerCapacity)
			{
				this.SetMinerCapacity(this.minerCapacity * 2);
			}
		}
		this.minerPool[result].id = result;
		this.minerPool[result].entityId = entityId;
		this.minerPool[result].period = desc.minerPeriod;
		this.minerPool[result].time = 0;
		this.minerPool[result].speed = 10000;
		this.minerPool[result].speedDamper = 1f;
		this.minerPool[result].type = desc.minerType;
		// The seed is the entity id plus planet id × 100000. Entity 42 on planet 103 gets
		// 10300042, which is distinct across planets as long as entity ids stay below 100000.
		this.minerPool[result].seed = (uint)(entityId + this.planet.id * 100000);
		this.factory.entityPool[entityId].minerId = result;
		return result;
	}

	/// <summary>
	/// The id != 0 guard makes a second remove a no-op. Without it, the id would be pushed twice
	/// and later handed to two entities. The vein display refresh runs before SetEmpty because it
	/// still needs veins, veinCount and entityId.
	/// </summary>
	public void RemoveMinerComponent(int id)
	{
		if (this.minerPool[id].id != 0)
		{
			for (int i = 0; i < this.minerPool[id].veinCount; i++)
			{
				this.factory.RefreshVeinMiningDisplay(this.minerPool[id].veins[i], 0, this.minerPool[id].entityId);
			}
			this.minerPool[id].id = 0;
			this.minerPool[id].entityId = 0;
			this.minerPool[id].SetEmpty();
			this.minerRecycle[this.minerRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Works like SetMinerCapacity: the recycle stack is replaced empty, which matters only if it
	/// holds ids, and growth happens only when it is empty.
	/// </summary>
	private void SetInserterCapacity(int newCapacity)
	{
		InserterComponent[] oldPool = this.inserterPool;
		this.inserterPool = new InserterComponent[newCapacity];
		this.inserterRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.inserterPool, (newCapacity > this.inserterCapacity) ? this.inserterCapacity : newCapacity);
		}
		this.inserterCapacity = newCapacity;
	}

	/// <summary>
	/// The delay argument is overwritten. Stack size comes from the history's inserterStackCount
	/// when canStack is set, otherwise from maxStackCount. Delay is then 110000 if that size
	/// exceeds 1, else 0. For example, canStack false with maxStackCount 1 gives delay 0. The
	/// entity's sign shows the filter item, with icon type 1 only when a filter is set.
	/// </summary>
	public int NewInserterComponent(int entityId, int stt, int delay, int filter, bool canStack, int maxStackCount)
	{
		int id = 0;
		if (this.inserterRecycleCursor > 0)
		{
			id = this.inserterRecycle[--this.inserterRecycleCursor];
		}
		else
		{
			id = this.inserterCursor++;
			if (id == this.inserterCapacity)
			{
				this.SetInserterCapacity(this.inserterCapacity * 2);
			}
		}
		int stackSize = canStack ? GameMain.history.inserterStackCount : maxStackCount;
		delay = ((stackSize > 1) ? 110000 : 0);
		this.inserterPool[id].id = id;
		this.inserterPool[id].entityId = entityId;
		this.inserterPool[id].speed = 10000;
		this.inserterPool[id].time = 0;
		this.inserterPool[id].stt = stt;
		this.inserterPool[id].canStack = canStack;
		this.inserterPool[id].delay = delay;
		this.inserterPool[id].filter = filter;
		this.inserterPool[id].itemId = 0;
		this.inserterPool[id].stackCount = 0;
		this.inserterPool[id].stackSize = stackSize;
		this.inserterPool[id].rot2 = Quaternion.identity;
		this.factory.entitySignPool[entityId].iconId0 = (uint)filter;
		this.factory.entitySignPool[entityId].iconType = (uint)((filter > 0) ? 1 : 0);
		this.factory.entityPool[entityId].inserterId = id;
		return id;
	}

	/// <summary>
	/// Clears the inserter and recycles its id once, guarded the same way as RemoveMinerComponent.
	/// </summary>
	public void RemoveInserterComponent(int id)
	{
		if (this.inserterPool[id].id != 0)
		{
			this.inserterPool[id].id = 0;
			this.inserterPool[id].entityId = 0;
			this.inserterPool[id].SetEmpty();
			this.inserterRecycle[this.inserterRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Resizes like the other pools, copying entries up to the smaller capacity into fresh arrays.
	/// </summary>
	private void SetAssemblerCapacity(int newCapacity)
	{
		AssemblerComponent[] oldPool = this.assemblerPool;
		this.assemblerPool = new AssemblerComponent[newCapacity];
		this.assemblerRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.assemblerPool, (newCapacity > this.assemblerCapacity) ? this.assemblerCapacity : newCapacity);
		}
		this.assemblerCapacity = newCapacity;
	}

	/// <summary>
	/// Reuses a recycled id or takes the cursor, doubling at capacity. Both speed and speedOverride
	/// start at the given speed, and the entity's assemblerId links back to the slot.
	/// </summary>
	public int NewAssemblerComponent(int entityId, int speed)
	{
		int id = 0;
		if (this.assemblerRecycleCursor > 0)
		{
			id = this.assemblerRecycle[--this.assemblerRecycleCursor];
		}
		else
		{
			id = this.assemblerCursor++;
			if (id == this.assemblerCapacity)
			{
				this.SetAssemblerCapacity(this.assemblerCapacity * 2);
			}
		}
		this.assemblerPool[id].id = id;
		this.assemblerPool[id].entityId = entityId;
		this.assemblerPool[id].speed = speed;
		this.assemblerPool[id].speedOverride = speed;
		this.assemblerPool[id].time = 0;
		this.factory.entityPool[entityId].assemblerId = id;
		return id;
	}

	/// <summary>
	/// Guarded on id != 0, so an assembler id is pushed onto the recycle stack at most once per
	/// removal.
	/// </summary>
	public void RemoveAssemblerComponent(int id)
	{
		if (this.assemblerPool[id].id != 0)
		{
			this.assemblerPool[id].id = 0;
			this.assemblerPool[id].entityId = 0;
			this.assemblerPool[id].SetEmpty();
			this.assemblerRecycle[this.assemblerRecycleCursor++] = id;
		}
	}

	private void SetFractionatorCapacity(int newCapacity)
	{
		FractionatorComponent[] oldPool = this.fractionatorPool;
		this.fractionatorPool = new FractionatorComponent[newCapacity];
		this.fractionatorRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.fractionatorPool, (newCapacity > this.fractionatorCapacity) ? this.fractionatorCapacity : newCapacity);
		}
		this.fractionatorCapacity = newCapacity;
	}

	/// <summary>
	/// A reused slot gets every belt link, output flag, counter and progress value set explicitly.
	/// The input and output maxima come from the prefab. The seed uses the same entity-plus-planet
	/// scheme as miners.
	/// </summary>
	public int NewFractionatorComponent(int entityId, PrefabDesc desc)
	{
		int id = 0;
		if (this.fractionatorRecycleCursor > 0)
		{
			id = this.fractionatorRecycle[--this.fractionatorRecycleCursor];
		}
		else
		{
			id = this.fractionatorCursor++;
			if (id == this.fractionatorCapacity)
			{
				this.SetFractionatorCapacity(this.fractionatorCapacity * 2);
			}
		}
		this.fractionatorPool[id].id = id;
		this.fractionatorPool[id].entityId = entityId;
		this.fractionatorPool[id].belt0 = 0;
		this.fractionatorPool[id].belt1 = 0;
		this.fractionatorPool[id].belt2 = 0;
		this.fractionatorPool[id].isOutput0 = false;
		this.fractionatorPool[id].isOutput1 = false;
		this.fractionatorPool[id].isOutput2 = false;
		this.fractionatorPool[id].isWorking = false;
		this.fractionatorPool[id].produceProb = 0f;
		this.fractionatorPool[id].fluidId = 0;
		this.fractionatorPool[id].productId = 0;
		this.fractionatorPool[id].fluidInputCount = 0;
		this.fractionatorPool[id].productOutputCount = 0;
		this.fractionatorPool[id].fluidOutputCount = 0;
		this.fractionatorPool[id].progress = 0;
		this.fractionatorPool[id].fluidInputMax = desc.fracFluidInputMax;
		this.fractionatorPool[id].productOutputMax = desc.fracProductOutputMax;
		this.fractionatorPool[id].fluidOutputMax = desc.fracFluidOutputMax;
		this.fractionatorPool[id].isWorking = false;
		this.fractionatorPool[id].fractionSuccess = false;
		this.fractionatorPool[id].seed = (uint)(entityId + this.planet.id * 100000);
		this.factory.entityPool[entityId].fractionatorId = id;
		return id;
	}

	/// <summary>
	/// Zeroes the fractionator's id and entity link, empties it, and recycles the id once.
	/// </summary>
	public void RemoveFractionatorComponent(int id)
	{
		if (this.fractionatorPool[id].id != 0)
		{
			this.fractionatorPool[id].id = 0;
			this.fractionatorPool[id].entityId = 0;
			this.fractionatorPool[id].SetEmpty();
			this.fractionatorRecycle[this.fractionatorRecycleCursor++] = id;
		}
	}

	private void SetEjectorCapacity(int newCapacity)
	{
		EjectorComponent[] oldPool = this.ejectorPool;
		this.ejectorPool = new EjectorComponent[newCapacity];
		this.ejectorRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.ejectorPool, (newCapacity > this.ejectorCapacity) ? this.ejectorCapacity : newCapacity);
		}
		this.ejectorCapacity = newCapacity;
	}

	/// <summary>
	/// Charge and cold frame counts are stored multiplied by 10000, so 20 frames become 200000. The
	/// entity position is split into a unit direction and a length: a position of (0, 200, 0) gives
	/// localPosN (0, 1, 0) and localAlt 200.
	/// </summary>
	public int NewEjectorComponent(int entityId, PrefabDesc desc)
	{
		int id = 0;
		if (this.ejectorRecycleCursor > 0)
		{
			id = this.ejectorRecycle[--this.ejectorRecycleCursor];
		}
		else
		{
			id = this.ejectorCursor++;
			if (id == this.ejectorCapacity)
			{
				this.SetEjectorCapacity(this.ejectorCapacity * 2);
			}
		}
		this.ejectorPool[id].id = id;
		this.ejectorPool[id].entityId = entityId;
		this.ejectorPool[id].planetId = this.planet.id;
		this.ejectorPool[id].pivotY = desc.ejectorPivotY;
		this.ejectorPool[id].muzzleY = desc.ejectorMuzzleY;
		this.ejectorPool[id].chargeSpend = desc.ejectorChargeFrame * 10000;
		this.ejectorPool[id].coldSpend = desc.ejectorColdFrame * 10000;
		this.ejectorPool[id].bulletId = desc.ejectorBulletId;
		this.ejectorPool[id].localPosN = this.factory.entityPool[entityId].pos.normalized;
		this.ejectorPool[id].localAlt = this.factory.entityPool[entityId].pos.magnitude;
		this.ejectorPool[id].localRot = this.factory.entityPool[entityId].rot;
		this.ejectorPool[id].localDir = Vector3.forward;
		this.ejectorPool[id].direction = 0;
		this.ejectorPool[id].time = 0;
		this.factory.entityPool[entityId].ejectorId = id;
		return id;
	}

	/// <summary>
	/// Clears and recycles the ejector id under the same id != 0 guard as the other kinds.
	/// </summary>
	public void RemoveEjectorComponent(int id)
	{
		if (this.ejectorPool[id].id != 0)
		{
			this.ejectorPool[id].id = 0;
			this.ejectorPool[id].entityId = 0;
			this.ejectorPool[id].SetEmpty();
			this.ejectorRecycle[this.ejectorRecycleCursor++] = id;
		}
	}

	private void SetSiloCapacity(int newCapacity)
	{
		SiloComponent[] oldPool = this.siloPool;
		this.siloPool = new SiloComponent[newCapacity];
		this.siloRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.siloPool, (newCapacity > this.siloCapacity) ? this.siloCapacity : newCapacity);
		}
		this.siloCapacity = newCapacity;
	}

	/// <summary>
	/// Silos keep the entity's raw position and rotation instead of splitting them. Frame counts
	/// are scaled by 10000 as for ejectors.
	/// </summary>
	public int NewSiloComponent(int entityId, PrefabDesc desc)
	{
		int id = 0;
		if (this.siloRecycleCursor > 0)
		{
			id = this.siloRecycle[--this.siloRecycleCursor];
		}
		else
		{
			id = this.siloCursor++;
			if (id == this.siloCapacity)
			{
				this.SetSiloCapacity(this.siloCapacity * 2);
			}
		}
		this.siloPool[id].id = id;
		this.siloPool[id].entityId = entityId;
		this.siloPool[id].planetId = this.planet.id;
		this.siloPool[id].chargeSpend = desc.siloChargeFrame * 10000;
		this.siloPool[id].coldSpend = desc.siloColdFrame * 10000;
		this.siloPool[id].bulletId = desc.siloBulletId;
		this.siloPool[id].localPos = this.factory.entityPool[entityId].pos;
		this.siloPool[id].localRot = this.factory.entityPool[entityId].rot;
		this.siloPool[id].autoIndex = 0;
		this.siloPool[id].direction = 0;
		this.siloPool[id].time = 0;
		this.factory.entityPool[entityId].siloId = id;
		return id;
	}

	/// <summary>
	/// Clears and recycles a silo id once.
	/// </summary>
	public void RemoveSiloComponent(int id)
	{
		if (this.siloPool[id].id != 0)
		{
			this.siloPool[id].id = 0;
			this.siloPool[id].entityId = 0;
			this.siloPool[id].SetEmpty();
			this.siloRecycle[this.siloRecycleCursor++] = id;
		}
	}

	private void SetLabCapacity(int newCapacity)
	{
		LabComponent[] oldPool = this.labPool;
		this.labPool = new LabComponent[newCapacity];
		this.labRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.labPool, (newCapacity > this.labCapacity) ? this.labCapacity : newCapacity);
		}
		this.labCapacity = newCapacity;
	}

	/// <summary>
	/// Labs start with speed and speedOverride equal, like assemblers. The entity's labId links
	/// back to the slot.
	/// </summary>
	public int NewLabComponent(int entityId, int speed)
	{
		int id = 0;
		if (this.labRecycleCursor > 0)
		{
			id = this.labRecycle[--this.labRecycleCursor];
		}
		else
		{
			id = this.labCursor++;
			if (id == this.labCapacity)
			{
				this.SetLabCapacity(this.labCapacity * 2);
			}
		}
		this.labPool[id].id = id;
		this.labPool[id].entityId = entityId;
		this.labPool[id].speed = speed;
		this.labPool[id].speedOverride = speed;
		this.labPool[id].time = 0;
		this.factory.entityPool[entityId].labId = id;
		return id;
	}

	/// <summary>
	/// Clears and recycles a lab id once.
	/// </summary>
	public void RemoveLabComponent(int id)
	{
		if (this.labPool[id].id != 0)
		{
			this.labPool[id].id = 0;
			this.labPool[id].entityId = 0;
			this.labPool[id].SetEmpty();
			this.labRecycle[this.labRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Sets each live miner's speedDamper from how full its output is, then calls SetPCState with
	/// the consumer pool for every live component of each kind. Only slots whose stored id equals
	/// their index are touched.
	/// </summary>
	public void GameTickBeforePower(long time, bool isActive)
	{
		EntityData[] entityPool = this.factory.entityPool;
		StationComponent[] stationPool = this.factory.transport.stationPool;
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		for (int i = 1; i < this.minerCursor; i++)
		{
			if (this.minerPool[i].id == i)
			{
				// A miner whose entity also has a station measures fullness from that station's
				// first storage slot. Other miners use their own productCount out of 50.
				int stationId = entityPool[this.minerPool[i].entityId].stationId;
				if (stationId > 0)
				{
					StationStore[] storage = stationPool[stationId].storage;
					int count = storage[0].count;
					int max = storage[0].max;
					// The station maximum is floored at 2000. A slot with max 1000 and count 500
					// gives a ratio of 500/2000 = 0.25, not 0.5.
					max = ((max < 2000) ? 2000 : max);
					float fillRatio = (float)count / (float)max;
					fillRatio = ((fillRatio > 1f) ? 1f : fillRatio);
					// Because of the clamp, the damper stays at 1 up to a ratio of 0.6, since
					// -2.45 × 0.6 + 2.47 = 1. It then falls linearly to 0.02 when full. For
					// example, a ratio of 0.75 gives 0.6325, and 40 of 50 products gives 0.51.
					float damper = -2.45f * fillRatio + 2.47f;
					damper = ((damper > 1f) ? 1f : damper);
					this.minerPool[i].speedDamper = damper;
				}
				else
				{
					float fillRatio = (float)this.minerPool[i].productCount / 50f;
					fillRatio = ((fillRatio > 1f) ? 1f : fillRatio);
					float damper = -2.45f * fillRatio + 2.47f;
					damper = ((damper > 1f) ? 1f : damper);
					this.minerPool[i].speedDamper = damper;
				}
				this.minerPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.assemblerCursor; i++)
		{
			if (this.assemblerPool[i].id == i)
			{
				this.assemblerPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.fractionatorCursor; i++)
		{
			if (this.fractionatorPool[i].id == i)
			{
				this.fractionatorPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.ejectorCursor; i++)
		{
			if (this.ejectorPool[i].id == i)
			{
				this.ejectorPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.siloCursor; i++)
		{
			if (this.siloPool[i].id == i)
			{
				this.siloPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.labCursor; i++)
		{
			if (this.labPool[i].id == i)
			{
				this.labPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.inserterCursor; i++)
		{
			if (this.inserterPool[i].id == i)
			{
				this.inserterPool[i].SetPCState(consumerPool);
			}
		}
	}

	/// <summary>
	/// The same work as GameTickBeforePower, split across worker threads. For each kind,
	/// CalculateMissionIndex gives this thread a [start, end) slice of ids from 1 up to cursor-1,
	/// or false when it has no share. Each slot is written by exactly one thread, and the station
	/// storage is only read.
	/// </summary>
	public void ParallelGameTickBeforePower(long time, bool isActive, int _usedThreadCnt, int _curThreadIdx, int _minimumMissionCnt)
	{
		EntityData[] entityPool = this.factory.entityPool;
		StationComponent[] stationPool = this.factory.transport.stationPool;
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		int start;
		int end;
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.minerCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.minerPool[i].id == i)
				{
					int stationId = entityPool[this.minerPool[i].entityId].stationId;
					if (stationId > 0)
					{
						StationStore[] storage = stationPool[stationId].storage;
						int count = storage[0].count;
						int max = storage[0].max;
						max = ((max < 2000) ? 2000 : max);
						float fillRatio = (float)count / (float)max;
						fillRatio = ((fillRatio > 1f) ? 1f : fillRatio);
						float damper = -2.45f * fillRatio + 2.47f;
						damper = ((damper > 1f) ? 1f : damper);
						this.minerPool[i].speedDamper = damper;
					}
					else
					{
						float fillRatio = (float)this.minerPool[i].productCount / 50f;
						fillRatio = ((fillRatio > 1f) ? 1f : fillRatio);
						float damper = -2.45f * fillRatio + 2.47f;
						damper = ((damper > 1f) ? 1f : damper);
						this.minerPool[i].speedDamper = damper;
					}
					this.minerPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.assemblerCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.assemblerPool[i].id == i)
				{
					this.assemblerPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.fractionatorCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.fractionatorPool[i].id == i)
				{
					this.fractionatorPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.ejectorCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.ejectorPool[i].id == i)
				{
					this.ejectorPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.siloCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.siloPool[i].id == i)
				{
					this.siloPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.labCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.labPool[i].id == i)
				{
					this.labPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.inserterCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.inserterPool[i].id == i)
				{
					this.inserterPool[i].SetPCState(consumerPool);
				}
			}
		}
	}

	/// <summary>
	/// Single-threaded tick for miners, assemblers, fractionators, ejectors and silos. Each
	/// component's power is the served fraction of its consumer's network. Inserters and labs run
	/// in their own tick methods.
	/// </summary>
	public void GameTick(long time, bool isActive)
	{
		GameHistoryData history = GameMain.history;
		int[] productRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].productRegister;
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
		// Inactive factories get full assembler and sign updates once per 15 ticks, staggered by
		// factory index. Factory 3 updates when time % 15 is 12, because (time + 3) % 15 must be
		// 0.
		bool fullUpdate = isActive || (time + (long)this.factory.index) % 15L == 0L;
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		EntityData[] entityPool = this.factory.entityPool;
		VeinData[] veinPool = this.factory.veinPool;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		// Fixed step of one sixtieth of a second per tick.
		float dt = 0.016666668f;
		AstroData[] astrosData = null;
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Miner);
		float resourceMultiplier = this.factory.gameData.gameDesc.resourceMultiplier;
		// The resource multiplier is floored at 0.41666666 only for the oil rate. At multiplier 1
		// with a mining cost rate of 1, the oil rate is 0.40111667. At multiplier 0.1 the floor
		// applies, giving about 0.9627.
		float resourceScale = resourceMultiplier;
		if (resourceScale < 0.41666666f)
		{
			resourceScale = 0.41666666f;
		}
		float miningCostRate = history.miningCostRate;
		float miningSpeedScale = history.miningSpeedScale;
		float oilMiningCostRate = history.miningCostRate * 0.40111667f / resourceScale;
		// A multiplier above 99.5 zeroes both cost rates. Because showVeinAmount requires a
		// positive cost rate, that also turns off vein amount signs.
		if (resourceMultiplier > 99.5f)
		{
			miningCostRate = 0f;
			oilMiningCostRate = 0f;
		}
		bool showVeinAmount = isActive && miningCostRate > 0f;
		for (int i = 1; i < this.minerCursor; i++)
		{
			if (this.minerPool[i].id == i)
			{
				int entityId = this.minerPool[i].entityId;
				int stationId = entityPool[entityId].stationId;
				float power = networkServes[consumerPool[this.minerPool[i].pcId].networkId];
				uint minerState = this.minerPool[i].InternalUpdate(this.factory, veinPool, power, (this.minerPool[i].type == EMinerType.Oil) ? oilMiningCostRate : miningCostRate, miningSpeedScale, productRegister);
				// For miners on a station, anim time packs a countdown above the units place as
				// countdown × 10 plus an animation time below 10. The countdown is split off, and
				// only the remainder goes to Step. Every miner's time is reduced modulo 10 here,
				// but only station miners get the countdown added back.
				int stationAnimTime = (int)Mathf.Floor(entityAnimPool[entityId].time / 10f);
				entityAnimPool[entityId].time %= 10f;
				entityAnimPool[entityId].Step(minerState, dt * power);
				entityAnimPool[entityId].power = power;
				// Station miners encode the vein type as state + type × 100 and shift power by 10
				// plus speed. The countdown resets to 3000 when the miner state is 1 and otherwise
				// drops by 16 per tick, floored at 0, reaching 0 after 188 ticks. For example, a
				// stored time of 30005.5 splits into countdown 3000 and time 5.5.
				if (stationId > 0)
				{
					if (this.minerPool[i].veinCount > 0)
					{
						EVeinType veinTypeByItemId = LDB.veins.GetVeinTypeByItemId((int)veinPool[(int)this.minerPool[i].veins[0]].productId);
						entityAnimPool[entityId].state += (uint)veinTypeByItemId * 100U;
					}
					entityAnimPool[entityId].power += 10f;
					entityAnimPool[entityId].power += (float)this.minerPool[i].speed;
					if (minerState == 1U)
					{
						stationAnimTime = 3000;
					}
					else
					{
						stationAnimTime -= (int)(dt * 1000f);
						if (stationAnimTime < 0)
						{
							stationAnimTime = 0;
						}
					}
					entityAnimPool[entityId].time += (float)(stationAnimTime * 10);
				}
				// Only sign types 0 or above 3 are overwritten, so types 1 to 3 set elsewhere win.
				// Miners show 7 while their minimum vein amount is below 1000, otherwise 0.
				if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
				{
					entitySignPool[entityId].signType = (uint)((this.minerPool[i].minimumVeinAmount < 1000) ? 7 : 0);
				}
				if (showVeinAmount && this.minerPool[i].type == EMinerType.Vein)
				{
					// Each vein miner's total is recomputed once per 30 ticks, spread by id: miner
					// 31 refreshes when time % 30 is 1. The cached total is shown on every tick in
					// between.
					if ((long)i % 30L == time % 30L)
					{
						this.minerPool[i].GetTotalVeinAmount(veinPool);
					}
					entitySignPool[entityId].count0 = (float)this.minerPool[i].totalVeinAmount;
				}
				else
				{
					entitySignPool[entityId].count0 = 0f;
				}
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Miner);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Assembler);
		// On full updates assemblers also step their animation and refresh signs. Otherwise they
		// only produce and publish needs. An assembler without a recipe still steps its animation,
		// with state 0.
		if (fullUpdate)
		{
			for (int i = 1; i < this.assemblerCursor; i++)
			{
				if (this.assemblerPool[i].id == i)
				{
					int entityId = this.assemblerPool[i].entityId;
					uint assemblerState = 0U;
					float power = networkServes[consumerPool[this.assemblerPool[i].pcId].networkId];
					if (this.assemblerPool[i].recipeId != 0)
					{
						this.assemblerPool[i].UpdateNeeds();
						assemblerState = this.assemblerPool[i].InternalUpdate(power, productRegister, consumeRegister);
					}
					if (this.assemblerPool[i].recipeType == ERecipeType.Chemical)
					{
						// Chemical assemblers step with working_length fixed at 2. Afterwards the
						// field is overwritten with the recipe id, so it holds the recipe, not a
						// length, between ticks.
						entityAnimPool[entityId].working_length = 2f;
						entityAnimPool[entityId].Step(assemblerState, dt * power);
						entityAnimPool[entityId].power = power;
						entityAnimPool[entityId].working_length = (float)this.assemblerPool[i].recipeId;
					}
					else
					{
						entityAnimPool[entityId].Step(assemblerState, dt * power);
						entityAnimPool[entityId].power = power;
					}
					// Publishes the assembler's needs array by reference into entityNeeds, which
					// GameTickInserters passes to each inserter's update.
					entityNeeds[entityId] = this.assemblerPool[i].needs;
					if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
					{
						// Sign is 4 with no recipe, 0 when the update returned a nonzero state,
						// and 6 when a recipe is set but the state is 0.
						entitySignPool[entityId].signType = (uint)((this.assemblerPool[i].recipeId == 0) ? 4 : ((assemblerState > 0U) ? 0 : 6));
					}
				}
			}
		}
		else
		{
			for (int i = 1; i < this.assemblerCursor; i++)
			{
				if (this.assemblerPool[i].id == i)
				{
					int entityId = this.assemblerPool[i].entityId;
					float power = networkServes[consumerPool[this.assemblerPool[i].pcId].networkId];
					if (this.assemblerPool[i].recipeId != 0)
					{
						this.assemblerPool[i].UpdateNeeds();
						this.assemblerPool[i].InternalUpdate(power, productRegister, consumeRegister);
					}
					entityNeeds[entityId] = this.assemblerPool[i].needs;
				}
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Assembler);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Fractionator);
		for (int i = 1; i < this.fractionatorCursor; i++)
		{
			if (this.fractionatorPool[i].id == i)
			{
				int entityId = this.fractionatorPool[i].entityId;
				float power = networkServes[consumerPool[this.fractionatorPool[i].pcId].networkId];
				uint state = this.fractionatorPool[i].InternalUpdate(this.factory, power, entitySignPool, productRegister, consumeRegister);
				// Animation time grows with the square root of the input fluid: 40 units give
				// sqrt(1) = 1, and 160 units give 2.
				entityAnimPool[entityId].time = Mathf.Sqrt((float)this.fractionatorPool[i].fluidInputCount * 0.025f);
				entityAnimPool[entityId].state = state;
				entityAnimPool[entityId].power = power;
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Fractionator);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Ejector);
		// Galaxy astro data is fetched only when at least one ejector is live, which means the
		// cursor minus recycled ids exceeds 1. Otherwise the ejectors get null.
		if (this.ejectorCursor - this.ejectorRecycleCursor > 1)
		{
			astrosData = this.planet.galaxy.astrosData;
		}
		// The swarm stays null when the factory has no Dyson sphere, and it is passed to every
		// ejector as is.
		DysonSwarm dysonSwarm = null;
		if (this.factory.dysonSphere != null)
		{
			dysonSwarm = this.factory.dysonSphere.swarm;
		}
		for (int i = 1; i < this.ejectorCursor; i++)
		{
			if (this.ejectorPool[i].id == i)
			{
				int entityId = this.ejectorPool[i].entityId;
				uint ejectorState = 0U;
				float power = networkServes[consumerPool[this.ejectorPool[i].pcId].networkId];
				ejectorState = this.ejectorPool[i].InternalUpdate(power, dysonSwarm, astrosData, entityAnimPool, consumeRegister);
				entityAnimPool[entityId].state = ejectorState;
				entityNeeds[entityId] = this.ejectorPool[i].needs;
				if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
				{
					// Ejectors without an orbit (orbitId 0 or less) show sign 5, otherwise 0,
					// subject to the usual 1-to-3 guard.
					entitySignPool[entityId].signType = (uint)((this.ejectorPool[i].orbitId > 0) ? 0 : 5);
				}
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Ejector);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Silo);
		if (this.siloCursor - this.siloRecycleCursor > 1)
		{
			astrosData = this.planet.galaxy.astrosData;
		}
		DysonSphere dysonSphere = this.factory.dysonSphere;
		// Silos show sign 9 unless a Dyson sphere exists with at least one auto node.
		bool hasAutoNodes = dysonSphere != null && dysonSphere.autoNodeCount > 0;
		for (int i = 1; i < this.siloCursor; i++)
		{
			if (this.siloPool[i].id == i)
			{
				int entityId = this.siloPool[i].entityId;
				uint siloState = 0U;
				float power = networkServes[consumerPool[this.siloPool[i].pcId].networkId];
				siloState = this.siloPool[i].InternalUpdate(power, dysonSphere, entityAnimPool, consumeRegister);
				entityAnimPool[entityId].state = siloState;
				entityNeeds[entityId] = this.siloPool[i].needs;
				if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
				{
					entitySignPool[entityId].signType = (uint)(hasAutoNodes ? 0 : 9);
				}
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Silo);
	}

	/// <summary>
	/// Threaded version of GameTick. Each kind is sliced by CalculateMissionIndex, so every thread
	/// computes the shared flags and then updates only its own ids. The mining rates are computed
	/// only on threads that received miners, and each follows the same rules as the single-threaded
	/// tick.
	/// </summary>
	public void GameTick(long time, bool isActive, int _usedThreadCnt, int _curThreadIdx, int _minimumMissionCnt)
	{
		GameHistoryData history = GameMain.history;
		int[] productRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].productRegister;
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		EntityData[] entityPool = this.factory.entityPool;
		VeinData[] veinPool = this.factory.veinPool;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float dt = 0.016666668f;
		AstroData[] astrosData = null;
		bool fullUpdate = isActive || (time + (long)this.factory.index) % 15L == 0L;
		int start;
		int end;
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.minerCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			float resourceMultiplier = this.factory.gameData.gameDesc.resourceMultiplier;
			float resourceScale = resourceMultiplier;
			if (resourceScale < 0.41666666f)
			{
				resourceScale = 0.41666666f;
			}
			float miningCostRate = history.miningCostRate;
			float miningSpeedScale = history.miningSpeedScale;
			float oilMiningCostRate = history.miningCostRate * 0.40111667f / resourceScale;
			if (resourceMultiplier > 99.5f)
			{
				miningCostRate = 0f;
				oilMiningCostRate = 0f;
			}
			bool showVeinAmount = isActive && miningCostRate > 0f;
			for (int i = start; i < end; i++)
			{
				if (this.minerPool[i].id == i)
				{
					int entityId = this.minerPool[i].entityId;
					int stationId = entityPool[entityId].stationId;
					float power = networkServes[consumerPool[this.minerPool[i].pcId].networkId];
					uint minerState = this.minerPool[i].InternalUpdate(this.factory, veinPool, power, (this.minerPool[i].type == EMinerType.Oil) ? oilMiningCostRate : miningCostRate, miningSpeedScale, productRegister);
					int stationAnimTime = (int)Mathf.Floor(entityAnimPool[entityId].time / 10f);
					entityAnimPool[entityId].time %= 10f;
					entityAnimPool[entityId].Step(minerState, dt * power);
					entityAnimPool[entityId].power = power;
					if (stationId > 0)
					{
						if (this.minerPool[i].veinCount > 0)
						{
							EVeinType veinTypeByItemId = LDB.veins.GetVeinTypeByItemId((int)veinPool[(int)this.minerPool[i].veins[0]].productId);
							entityAnimPool[entityId].state += (uint)veinTypeByItemId * 100U;
						}
						entityAnimPool[entityId].power += 10f;
						entityAnimPool[entityId].power += (float)this.minerPool[i].speed;
						if (minerState == 1U)
						{
							stationAnimTime = 3000;
						}
						else
						{
							stationAnimTime -= (int)(dt * 1000f);
							if (stationAnimTime < 0)
							{
								stationAnimTime = 0;
							}
						}
						entityAnimPool[entityId].time += (float)(stationAnimTime * 10);
					}
					if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
					{
						entitySignPool[entityId].signType = (uint)((this.minerPool[i].minimumVeinAmount < 1000) ? 7 : 0);
					}
					if (showVeinAmount && this.minerPool[i].type == EMinerType.Vein)
					{
						if ((long)i % 30L == time % 30L)
						{
							this.minerPool[i].GetTotalVeinAmount(veinPool);
						}
						entitySignPool[entityId].count0 = (float)this.minerPool[i].totalVeinAmount;
					}
					else
					{
						entitySignPool[entityId].count0 = 0f;
					}
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.assemblerCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			if (fullUpdate)
			{
				for (int i = start; i < end; i++)
				{
					if (this.assemblerPool[i].id == i)
					{
						int entityId = this.assemblerPool[i].entityId;
						uint assemblerState = 0U;
						float power = networkServes[consumerPool[this.assemblerPool[i].pcId].networkId];
						if (this.assemblerPool[i].recipeId != 0)
						{
							this.assemblerPool[i].UpdateNeeds();
							assemblerState = this.assemblerPool[i].InternalUpdate(power, productRegister, consumeRegister);
						}
						if (this.assemblerPool[i].recipeType == ERecipeType.Chemical)
						{
							entityAnimPool[entityId].working_length = 2f;
							entityAnimPool[entityId].Step(assemblerState, dt * power);
							entityAnimPool[entityId].power = power;
							entityAnimPool[entityId].working_length = (float)this.assemblerPool[i].recipeId;
						}
						else
						{
							entityAnimPool[entityId].Step(assemblerState, dt * power);
							entityAnimPool[entityId].power = power;
						}
						entityNeeds[entityId] = this.assemblerPool[i].needs;
						if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
						{
							entitySignPool[entityId].signType = (uint)((this.assemblerPool[i].recipeId == 0) ? 4 : ((assemblerState > 0U) ? 0 : 6));
						}
					}
				}
			}
			else
			{
				for (int i = start; i < end; i++)
				{
					if (this.assemblerPool[i].id == i)
					{
						int entityId = this.assemblerPool[i].entityId;
						float power = networkServes[consumerPool[this.assemblerPool[i].pcId].networkId];
						if (this.assemblerPool[i].recipeId != 0)
						{
							this.assemblerPool[i].UpdateNeeds();
							this.assemblerPool[i].InternalUpdate(power, productRegister, consumeRegister);
						}
						entityNeeds[entityId] = this.assemblerPool[i].needs;
					}
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.fractionatorCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.fractionatorPool[i].id == i)
				{
					int entityId = this.fractionatorPool[i].entityId;
					float power = networkServes[consumerPool[this.fractionatorPool[i].pcId].networkId];
					uint state = this.fractionatorPool[i].InternalUpdate(this.factory, power, entitySignPool, productRegister, consumeRegister);
					entityAnimPool[entityId].time = Mathf.Sqrt((float)this.fractionatorPool[i].fluidInputCount * 0.025f);
					entityAnimPool[entityId].state = state;
					entityAnimPool[entityId].power = power;
				}
			}
		}
		// The live-ejector check reads the cursors under a lock on the pool array object, then
		// fetches astro data as in the single-threaded tick.
		lock (this.ejectorPool)
		{
			if (this.ejectorCursor - this.ejectorRecycleCursor > 1)
			{
				astrosData = this.planet.galaxy.astrosData;
			}
		}
		DysonSwarm dysonSwarm = null;
		if (this.factory.dysonSphere != null)
		{
			dysonSwarm = this.factory.dysonSphere.swarm;
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.ejectorCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.ejectorPool[i].id == i)
				{
					int entityId = this.ejectorPool[i].entityId;
					uint ejectorState = 0U;
					float power = networkServes[consumerPool[this.ejectorPool[i].pcId].networkId];
					ejectorState = this.ejectorPool[i].InternalUpdate(power, dysonSwarm, astrosData, entityAnimPool, consumeRegister);
					entityAnimPool[entityId].state = ejectorState;
					entityNeeds[entityId] = this.ejectorPool[i].needs;
					if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
					{
						entitySignPool[entityId].signType = (uint)((this.ejectorPool[i].orbitId > 0) ? 0 : 5);
					}
				}
			}
		}
		// Repeats the check for silos under a lock on the silo pool. astrosData may already be set
		// by the ejector step.
		lock (this.siloPool)
		{
			if (this.siloCursor - this.siloRecycleCursor > 1)
			{
				astrosData = this.planet.galaxy.astrosData;
			}
		}
		DysonSphere dysonSphere = this.factory.dysonSphere;
		bool hasAutoNodes = dysonSphere != null && dysonSphere.autoNodeCount > 0;
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.siloCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.siloPool[i].id == i)
				{
					int entityId = this.siloPool[i].entityId;
					uint siloState = 0U;
					float power = networkServes[consumerPool[this.siloPool[i].pcId].networkId];
					siloState = this.siloPool[i].InternalUpdate(power, dysonSphere, entityAnimPool, consumeRegister);
					entityAnimPool[entityId].state = siloState;
					entityNeeds[entityId] = this.siloPool[i].needs;
					if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
					{
						entitySignPool[entityId].signType = (uint)(hasAutoNodes ? 0 : 9);
					}
				}
			}
		}
	}

	/// <summary>
	/// Updates every live inserter. Active factories use InternalUpdate, which also receives the
	/// anim pool. Inactive ones use InternalUpdateNoAnim, which gets no anim pool. Both read
	/// targets' needs from entityNeeds, which the GameTick methods fill.
	/// </summary>
	public void GameTickInserters(long time, bool isActive)
	{
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		EntityData[] entityPool = this.factory.entityPool;
		BeltComponent[] beltPool = this.factory.cargoTraffic.beltPool;
		int inserterStackCount = GameMain.history.inserterStackCount;
		int stackDelay = (inserterStackCount > 1) ? 110000 : 0;
		// Every 60th tick while active, each inserter re-aligns its belt offsets. Stackable
		// inserters also take the current history stack count and the matching delay, so research
		// changes reach them here.
		bool correctOffsets = time % 60L == 0L && isActive;
		if (isActive)
		{
			for (int i = 1; i < this.inserterCursor; i++)
			{
				if (this.inserterPool[i].id == i)
				{
					if (correctOffsets)
					{
						this.inserterPool[i].InternalOffsetCorrection(entityPool, this.traffic, beltPool);
						if (this.inserterPool[i].canStack)
						{
							this.inserterPool[i].delay = stackDelay;
							this.inserterPool[i].stackSize = inserterStackCount;
						}
					}
					float power = networkServes[consumerPool[this.inserterPool[i].pcId].networkId];
					this.inserterPool[i].InternalUpdate(this.factory, entityNeeds, entityAnimPool, power);
				}
			}
			return;
		}
		for (int i = 1; i < this.inserterCursor; i++)
		{
			if (this.inserterPool[i].id == i)
			{
				if (correctOffsets)
				{
					this.inserterPool[i].InternalOffsetCorrection(entityPool, this.traffic, beltPool);
					if (this.inserterPool[i].canStack)
					{
						this.inserterPool[i].delay = stackDelay;
						this.inserterPool[i].stackSize = inserterStackCount;
					}
				}
				float power = networkServes[consumerPool[this.inserterPool[i].pcId].networkId];
				this.inserterPool[i].InternalUpdateNoAnim(this.factory, entityNeeds, power);
			}
		}
	}

	/// <summary>
	/// Advances the current research with every research-mode lab, one after another. The tech
	/// state, hashes this frame, uploaded matrix points and the hash register are copied into
	/// locals. Each lab adds to them by ref, and they are written back after the loop.
	/// </summary>
	public void GameTickLabResearchMode(long time, bool isActive)
	{
		bool updateSigns = isActive || (time + (long)this.factory.index) % 15L == 0L;
		GameHistoryData history = GameMain.history;
		GameStatData statistics = GameMain.statistics;
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float dt = 0.016666668f;
		int techId = history.currentTech;
		TechProto techProto = LDB.techs.Select(techId);
		TechState techState = default(TechState);
		bool researching = false;
		float techSpeed = history.techSpeed;
		int techHashedThisFrame = statistics.techHashedThisFrame;
		long universeMatrixPointUploaded = history.universeMatrixPointUploaded;
		long hashRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].hashRegister;
		// Research only counts when the current tech id is positive, has a proto, is a lab tech
		// and has a recorded state. Otherwise techId becomes 0.
		if (techId > 0 && techProto != null && techProto.IsLabTech && GameMain.history.techStates.ContainsKey(techId))
		{
			techState = history.techStates[techId];
			researching = true;
		}
		if (!researching)
		{
			techId = 0;
		}
		int matrixMask = 0;
		if (researching)
		{
			// Builds a bit mask of the matrix items the tech consumes, using each item's offset
			// from matrixIds[0]. Offsets 0 to 4 set their bit, so offsets 0 and 2 give 5. Offset 5
			// forces the mask to 32 and ends the scan. The mask then indexes techShaderStates.
			for (int i = 0; i < techProto.Items.Length; i++)
			{
				int matrixIndex = techProto.Items[i] - LabComponent.matrixIds[0];
				if (matrixIndex >= 0 && matrixIndex < 5)
				{
					matrixMask |= 1 << matrixIndex;
				}
				else if (matrixIndex == 5)
				{
					matrixMask = 32;
					break;
				}
			}
		}
		if (matrixMask > 32)
		{
			matrixMask = 32;
		}
		if (matrixMask < 0)
		{
			matrixMask = 0;
		}
		float workingLength = LabComponent.techShaderStates[matrixMask] + 0.2f;
		// researchTechId remembers the tech last pushed to labs. A change, including to 0,
		// re-targets every live research-mode lab through SetFunction once.
		if (this.researchTechId != techId)
		{
			this.researchTechId = techId;
			for (int i = 1; i < this.labCursor; i++)
			{
				if (this.labPool[i].id == i && this.labPool[i].researchMode)
				{
					this.labPool[i].SetFunction(true, 0, this.researchTechId, entitySignPool);
				}
			}
		}
		for (int i = 1; i < this.labCursor; i++)
		{
			if (this.labPool[i].id == i)
			{
				int entityId = this.labPool[i].entityId;
				uint labState = 0U;
				float power = networkServes[consumerPool[this.labPool[i].pcId].networkId];
				if (this.labPool[i].researchMode)
				{
					this.labPool[i].UpdateNeedsResearch();
					if (researching)
					{
						int curLevel = techState.curLevel;
						// curLevel is captured before the update so that unlock notices and
						// function unlocks use the level the tech was on before this lab's work.
						labState = this.labPool[i].InternalUpdateResearch(power, techSpeed, consumeRegister, ref techState, ref techHashedThisFrame, ref universeMatrixPointUploaded, ref hashRegister);
						if (isActive)
						{
							entityAnimPool[entityId].working_length = ((labState > 0U) ? workingLength : 0f);
							entityAnimPool[entityId].prepare_length = 1f;
						}
						// When a lab's work finishes the tech, the state is stored, and its
						// recipes, functions and item awards are applied. The tech is announced
						// and dequeued. researching becomes false, so the labs after this one in
						// the loop skip the research update.
						if (techState.unlocked)
						{
							history.techStates[this.researchTechId] = techState;
							for (int j = 0; j < techProto.UnlockRecipes.Length; j++)
							{
								history.UnlockRecipe(techProto.UnlockRecipes[j]);
							}
							for (int j = 0; j < techProto.UnlockFunctions.Length; j++)
							{
								history.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], curLevel);
							}
							for (int j = 0; j < techProto.AddItems.Length; j++)
							{
								history.GainTechAwards(techProto.AddItems[j], techProto.AddItemCounts[j]);
							}
							history.NotifyTechUnlock(this.researchTechId, curLevel, false);
							history.DequeueTech();
							researching = false;
						}
						// A level gain on a multi-level tech follows the same path without
						// unlocking recipes, and also stops research for the rest of this loop.
						if (techState.curLevel > curLevel)
						{
							history.techStates[this.researchTechId] = techState;
							for (int j = 0; j < techProto.UnlockFunctions.Length; j++)
							{
								history.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], curLevel);
							}
							for (int j = 0; j < techProto.AddItems.Length; j++)
							{
								history.GainTechAwards(techProto.AddItems[j], techProto.AddItemCounts[j]);
							}
							history.NotifyTechUnlock(this.researchTechId, curLevel, false);
							history.DequeueTech();
							researching = false;
						}
					}
					if (isActive)
					{
						entityAnimPool[entityId].power = power;
						entityAnimPool[entityId].Step01(labState, dt);
					}
					entityNeeds[entityId] = this.labPool[i].needs;
					if (updateSigns)
					{
						if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
						{
							// Signs follow the 0-or-above-3 guard. A research lab shows 0 while
							// working and 6 when idle.
							entitySignPool[entityId].signType = (uint)(this.labPool[i].researchMode ? ((labState > 0U) ? 0 : 6) : ((this.labPool[i].recipeId == 0) ? 4 : ((labState > 0U) ? 0 : 6)));
						}
					}
				}
			}
		}
		// Writes the locally accumulated research values back once, after all labs have added to
		// them.
		history.techStates[this.researchTechId] = techState;
		statistics.techHashedThisFrame = techHashedThisFrame;
		history.universeMatrixPointUploaded = universeMatrixPointUploaded;
		GameMain.statistics.production.factoryStatPool[this.factory.index].hashRegister = hashRegister;
	}

	/// <summary>
	/// Runs labs that produce matrices rather than research. Only labs outside research mode with a
	/// positive recipe update. Their animation working length is looked up in matrixShaderStates by
	/// the returned state, so that state must be a valid index.
	/// </summary>
	public void GameTickLabProduceMode(long time, bool isActive)
	{
		bool updateSigns = isActive || (time + (long)this.factory.index) % 15L == 0L;
		int[] productRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].productRegister;
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float dt = 0.016666668f;
		for (int i = 1; i < this.labCursor; i++)
		{
			if (this.labPool[i].id == i)
			{
				int entityId = this.labPool[i].entityId;
				uint labState = 0U;
				float power = networkServes[consumerPool[this.labPool[i].pcId].networkId];
				if (!this.labPool[i].researchMode)
				{
					if (this.labPool[i].recipeId > 0)
					{
						this.labPool[i].UpdateNeedsAssemble();
						labState = this.labPool[i].InternalUpdateAssemble(power, productRegister, consumeRegister);
						if (isActive)
						{
							entityAnimPool[entityId].working_length = LabComponent.matrixShaderStates[(int)labState];
							entityAnimPool[entityId].prepare_length = 0f;
						}
					}
					if (isActive)
					{
						entityAnimPool[entityId].power = power;
						entityAnimPool[entityId].Step01(labState, dt);
					}
					entityNeeds[entityId] = this.labPool[i].needs;
					// Sign updates follow the same 15-tick stagger as assemblers: 4 with no
					// recipe, 0 working and 6 idle.
					if (updateSigns)
					{
						if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
						{
							entitySignPool[entityId].signType = (uint)(this.labPool[i].researchMode ? ((labState > 0U) ? 0 : 6) : ((this.labPool[i].recipeId == 0) ? 4 : ((labState > 0U) ? 0 : 6)));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Threaded version of GameTickLabProduceMode. Each thread runs its CalculateMissionIndex slice
	/// of lab ids with the same rules.
	/// </summary>
	public void GameTickLabProduceMode(long time, bool isActive, int _usedThreadCnt, int _curThreadIdx, int _minimumMissionCnt)
	{
		bool updateSigns = isActive || (time + (long)this.factory.index) % 15L == 0L;
		int[] productRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].productRegister;
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float dt = 0.016666668f;
		int start;
		int end;
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.labCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.labPool[i].id == i)
				{
					int entityId = this.labPool[i].entityId;
					uint labState = 0U;
					float power = networkServes[consumerPool[this.labPool[i].pcId].networkId];
					if (!this.labPool[i].researchMode)
					{
						if (this.labPool[i].recipeId > 0)
						{
							this.labPool[i].UpdateNeedsAssemble();
							labState = this.labPool[i].InternalUpdateAssemble(power, productRegister, consumeRegister);
							if (isActive)
							{
								entityAnimPool[entityId].working_length = LabComponent.matrixShaderStates[(int)labState];
								entityAnimPool[entityId].prepare_length = 0f;
							}
						}
						if (isActive)
						{
							entityAnimPool[entityId].power = power;
							entityAnimPool[entityId].Step01(labState, dt);
						}
						entityNeeds[entityId] = this.labPool[i].needs;
						if (updateSigns)
						{
							if (entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U)
							{
								entitySignPool[entityId].signType = (uint)(this.labPool[i].researchMode ? ((labState > 0U) ? 0 : 6) : ((this.labPool[i].recipeId == 0) ? 4 : ((labState > 0U) ? 0 : 6)));
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Lets each live lab with a next lab call UpdateOutputToNext with the whole lab pool.
	/// </summary>
	public void GameTickLabOutputToNext(long time, bool isActive)
	{
		for (int i = 1; i < this.labCursor; i++)
		{
			if (this.labPool[i].id == i && this.labPool[i].nextLabId > 0)
			{
				this.labPool[i].UpdateOutputToNext(this.labPool);
			}
		}
	}

	/// <summary>
	/// Deals eligible labs to threads in batches of _minimumMissionCnt, round-robin. With batch 2
	/// and 3 threads, eligible labs 1–2 go to thread 0, 3–4 to thread 1, 5–6 to thread 2 and 7–8 to
	/// thread 0 again. Every thread walks all labs so the batch counters agree, and _usedThreadCnt
	/// must be positive for the modulo.
	/// </summary>
	public void GameTickLabOutputToNext(long time, bool isActive, int _usedThreadCnt, int _curThreadIdx, int _minimumMissionCnt)
	{
		int threadIdx = 0;
		int missionCount = 0;
		for (int i = 1; i < this.labCursor; i++)
		{
			if (this.labPool[i].id == i && this.labPool[i].nextLabId > 0)
			{
				if (threadIdx == _curThreadIdx)
				{
					this.labPool[i].UpdateOutputToNext(this.labPool);
				}
				missionCount++;
				if (missionCount >= _minimumMissionCnt)
				{
					missionCount = 0;
					threadIdx++;
					threadIdx %= _usedThreadCnt;
				}
			}
		}
	}

	/// <summary>
	/// Asks the game data to create the Dyson sphere for the planet's star whenever any ejector or
	/// silo is live. Having both kinds issues two calls.
	/// </summary>
	public void CheckBeforeGameTick()
	{
		if (this.ejectorCursor - this.ejectorRecycleCursor > 1)
		{
			this.factory.gameData.CreateDysonSphere(this.planet.star.index);
		}
		if (this.siloCursor - this.siloRecycleCursor > 1)
		{
			this.factory.gameData.CreateDysonSphere(this.planet.star.index);
		}
	}

	/// <summary>
	/// Ignores id 0 and dead miners. A target counts only if it is positive and names a live
	/// entity, whose stored id matches. Any other value clears insertTarget to 0.
	/// </summary>
	public void SetMinerInsertTarget(int minerId, int insertTarget)
	{
		if (minerId != 0 && this.minerPool[minerId].id == minerId)
		{
			if (insertTarget > 0 && this.factory.entityPool[insertTarget].id == insertTarget)
			{
				this.minerPool[minerId].insertTarget = insertTarget;
				return;
			}
			this.minerPool[minerId].insertTarget = 0;
		}
	}

	/// <summary>
	/// Sets a live inserter's pick target. For a belt on a cargo path, the pick offset is clamped
	/// along the path into [4, pathLength - 6]. For example, with pathLength 100, pivot 97 and
	/// offset 5, the target 102 clamps to 94 and the offset becomes -3. If the path is shorter than
	/// 10, the upper clamp runs second and wins.
	/// </summary>
	public void SetInserterPickTarget(int inserterId, int pickTarget, int offset)
	{
		if (inserterId != 0 && this.inserterPool[inserterId].id == inserterId)
		{
			if (pickTarget > 0 && this.factory.entityPool[pickTarget].id == pickTarget)
			{
				int beltId = this.factory.entityPool[pickTarget].beltId;
				if (beltId > 0)
				{
					CargoTraffic cargoTraffic = this.factory.cargoTraffic;
					CargoPath cargoPath = cargoTraffic.GetCargoPath(cargoTraffic.beltPool[beltId].segPathId);
					if (cargoPath != null)
					{
						int pivot = cargoTraffic.beltPool[beltId].segPivotOffset + cargoTraffic.beltPool[beltId].segIndex;
						int target = pivot + offset;
						if (target < 4)
						{
							target = 4;
						}
						if (target + 5 >= cargoPath.pathLength)
						{
							target = cargoPath.pathLength - 5 - 1;
						}
						offset = target - pivot;
					}
				}
				this.inserterPool[inserterId].pickTarget = pickTarget;
				this.inserterPool[inserterId].pickOffset = (short)offset;
				// When both the pick and insert entities are power generators, pickOffset holds
				// the insert target's powerGenId instead of a belt offset.
				if (this.factory.entityPool[pickTarget].powerGenId > 0 && this.factory.entityPool[this.inserterPool[inserterId].insertTarget].powerGenId > 0)
				{
					this.inserterPool[inserterId].pickOffset = (short)this.factory.entityPool[this.inserterPool[inserterId].insertTarget].powerGenId;
				}
			}
			else
			{
				this.inserterPool[inserterId].pickTarget = 0;
				this.inserterPool[inserterId].pickOffset = 0;
			}
			// t1 is 0 when picking from a belt or from nothing, and 1 for any other entity.
			if (this.factory.entityPool[pickTarget].beltId > 0 || pickTarget == 0)
			{
				this.inserterPool[inserterId].t1 = 0;
			}
			else
			{
				this.inserterPool[inserterId].t1 = 1;
			}
		}
		// On a loaded planet the inserter's instanced model is re-sent with its entity position
		// and rotation, so the visuals follow the new link.
		if (this.planet.factoryLoaded)
		{
			int entityId = this.inserterPool[inserterId].entityId;
			int modelId = this.factory.entityPool[entityId].modelId;
			int modelIndex = this.factory.entityPool[entityId].modelIndex;
			if (modelId > 0)
			{
				GameMain.gpuiManager.AlterModel(modelIndex, modelId, entityId, this.factory.entityPool[entityId].pos, this.factory.entityPool[entityId].rot, true);
			}
		}
	}

	/// <summary>
	/// Sets the insert side the same way: a clamped belt offset for belts, or 0 and no needs
	/// checking when the target is invalid.
	/// </summary>
	public void SetInserterInsertTarget(int inserterId, int insertTarget, int offset)
	{
		if (inserterId != 0 && this.inserterPool[inserterId].id == inserterId)
		{
			if (insertTarget > 0 && this.factory.entityPool[insertTarget].id == insertTarget)
			{
				int beltId = this.factory.entityPool[insertTarget].beltId;
				if (beltId > 0)
				{
					CargoTraffic cargoTraffic = this.factory.cargoTraffic;
					CargoPath cargoPath = cargoTraffic.GetCargoPath(cargoTraffic.beltPool[beltId].segPathId);
					if (cargoPath != null)
					{
						int pivot = cargoTraffic.beltPool[beltId].segPivotOffset + cargoTraffic.beltPool[beltId].segIndex;
						int target = pivot + offset;
						if (target < 4)
						{
							target = 4;
						}
						if (target + 5 >= cargoPath.pathLength)
						{
							target = cargoPath.pathLength - 5 - 1;
						}
						offset = target - pivot;
					}
				}
				this.inserterPool[inserterId].insertTarget = insertTarget;
				this.inserterPool[inserterId].insertOffset = (short)offset;
				// careNeeds is set only when the target has an assembler, lab, station, ejector or
				// silo component.
				this.inserterPool[inserterId].careNeeds = (this.factory.entityPool[insertTarget].assemblerId > 0 || this.factory.entityPool[insertTarget].labId > 0 || this.factory.entityPool[insertTarget].stationId > 0 || this.factory.entityPool[insertTarget].ejectorId > 0 || this.factory.entityPool[insertTarget].siloId > 0);
				if (this.factory.entityPool[insertTarget].powerGenId > 0 && this.factory.entityPool[this.inserterPool[inserterId].pickTarget].powerGenId > 0)
				{
					this.inserterPool[inserterId].pickOffset = (short)this.factory.entityPool[insertTarget].powerGenId;
				}
			}
			else
			{
				this.inserterPool[inserterId].insertTarget = 0;
				this.inserterPool[inserterId].insertOffset = 0;
				this.inserterPool[inserterId].careNeeds = false;
				// Clearing the insert target also clears pickOffset when picking from a generator,
				// because that field held the old target's powerGenId.
				if (this.factory.entityPool[this.inserterPool[inserterId].pickTarget].powerGenId > 0)
				{
					this.inserterPool[inserterId].pickOffset = 0;
				}
			}
			// t2 mirrors t1 for the insert side: 0 for a belt or no target, otherwise 1.
			if (this.factory.entityPool[insertTarget].beltId > 0 || insertTarget == 0)
			{
				this.inserterPool[inserterId].t2 = 0;
			}
			else
			{
				this.inserterPool[inserterId].t2 = 1;
			}
		}
		if (this.planet.factoryLoaded)
		{
			int entityId = this.inserterPool[inserterId].entityId;
			int modelId = this.factory.entityPool[entityId].modelId;
			int modelIndex = this.factory.entityPool[entityId].modelIndex;
			if (modelId > 0)
			{
				GameMain.gpuiManager.AlterModel(modelIndex, modelId, entityId, this.factory.entityPool[entityId].pos, this.factory.entityPool[entityId].rot, true);
			}
		}
	}

	/// <summary>
	/// Only slots 0 to 2 exist. Calls for id 0, a dead fractionator or belt 0 are ignored, and
	/// DisconnectToFractionator is the way to clear a slot.
	/// </summary>
	public void SetFractionatorBelt(int fracId, int beltId, int slot, bool forOutput)
	{
		if (slot < 0 || slot > 2)
		{
			return;
		}
		if (fracId != 0 && this.fractionatorPool[fracId].id == fracId && beltId != 0)
		{
			this.fractionatorPool[fracId].AlterBelt(slot, beltId, forOutput);
		}
	}

	/// <summary>
	/// Clears every slot linked to the removed belt, and more than one slot can match. Each cleared
	/// slot is reset with belt 0 as an input.
	/// </summary>
	public void DisconnectToFractionator(int fracId, int removingBeltId)
	{
		if (fracId == 0)
		{
			return;
		}
		if (this.fractionatorPool[fracId].id != fracId)
		{
			return;
		}
		if (removingBeltId == 0)
		{
			return;
		}
		if (this.fractionatorPool[fracId].belt0 == removingBeltId)
		{
			this.fractionatorPool[fracId].AlterBelt(0, 0, false);
		}
		if (this.fractionatorPool[fracId].belt1 == removingBeltId)
		{
			this.fractionatorPool[fracId].AlterBelt(1, 0, false);
		}
		if (this.fractionatorPool[fracId].belt2 == removingBeltId)
		{
			this.fractionatorPool[fracId].AlterBelt(2, 0, false);
		}
	}

	/// <summary>
	/// Turns the next entity into its lab id. An entity without a lab gives 0, the same as passing
	/// entity 0, so the lab has no next lab.
	/// </summary>
	public void SetLabNextTarget(int labId, int nextEntityId)
	{
		if (labId != 0 && this.labPool[labId].id == labId)
		{
			if (nextEntityId == 0)
			{
				this.labPool[labId].nextLabId = 0;
				return;
			}
			this.labPool[labId].nextLabId = this.factory.entityPool[nextEntityId].labId;
		}
	}

	/// <summary>
	/// Walks the lab's connection chain on slot 14, then on slot 15. The first live lab found that
	/// is in research mode or has a recipe passes that function to this lab, and later labs are not
	/// checked. Each walk ends when a link reads 0.
	/// </summary>
	public void FindLabFunctionsForBuild(int labId)
	{
		int entityId = this.labPool[labId].entityId;
		if (entityId == 0)
		{
			return;
		}
		int nextId;
		int nextSlot;
		bool isOutput;
		int curEntityId = entityId;
		int count = 0;
		do
		{
			this.factory.ReadObjectConn(curEntityId, 14, out isOutput, out nextId, out nextSlot);
			curEntityId = nextId;
			if (curEntityId > 0)
			{
				int otherLabId = this.factory.entityPool[curEntityId].labId;
				if (otherLabId > 0 && this.labPool[otherLabId].id == otherLabId)
				{
					if (this.labPool[otherLabId].researchMode)
					{
						this.labPool[labId].SetFunction(true, 0, this.labPool[otherLabId].techId, this.factory.entitySignPool);
						return;
					}
					if (this.labPool[otherLabId].recipeId > 0)
					{
						this.labPool[labId].SetFunction(false, this.labPool[otherLabId].recipeId, 0, this.factory.entitySignPool);
						return;
					}
				}
			}
		}
		while (count <= 256 && curEntityId != 0);
		curEntityId = entityId;
		count = 0;
		do
		{
			this.factory.ReadObjectConn(curEntityId, 15, out isOutput, out nextId, out nextSlot);
			curEntityId = nextId;
			if (curEntityId > 0)
			{
				int otherLabId = this.factory.entityPool[curEntityId].labId;
				if (otherLabId > 0 && this.labPool[otherLabId].id == otherLabId)
				{
					if (this.labPool[otherLabId].researchMode)
					{
						this.labPool[labId].SetFunction(true, 0, this.labPool[otherLabId].techId, this.factory.entitySignPool);
						return;
					}
					if (this.labPool[otherLabId].recipeId > 0)
					{
						this.labPool[labId].SetFunction(false, this.labPool[otherLabId].recipeId, 0, this.factory.entitySignPool);
						return;
					}
				}
			}
		}
		while (count <= 256 && curEntityId != 0);
	}

	/// <summary>
	/// Pushes this lab's function to every lab along both chains. A linked lab whose mode, tech or
	/// recipe differs first hands its contents to the player through TakeBackItems_Lab and is then
	/// reconfigured. Labs that already match keep their contents.
	/// </summary>
	public void SyncLabFunctions(Player player, int labId)
	{
		int entityId = this.labPool[labId].entityId;
		if (entityId == 0)
		{
			return;
		}
		int nextId;
		int nextSlot;
		bool isOutput;
		int curEntityId = entityId;
		int count = 0;
		do
		{
			this.factory.ReadObjectConn(curEntityId, 14, out isOutput, out nextId, out nextSlot);
			curEntityId = nextId;
			if (curEntityId > 0)
			{
				int otherLabId = this.factory.entityPool[curEntityId].labId;
				if (otherLabId > 0 && this.labPool[otherLabId].id == otherLabId)
				{
					if (this.labPool[labId].researchMode)
					{
						if (!this.labPool[otherLabId].researchMode || this.labPool[otherLabId].techId != this.labPool[labId].techId)
						{
							this.TakeBackItems_Lab(player, otherLabId);
							this.labPool[otherLabId].SetFunction(true, 0, this.labPool[labId].techId, this.factory.entitySignPool);
						}
					}
					else if (this.labPool[labId].recipeId > 0)
					{
						if (this.labPool[otherLabId].researchMode || this.labPool[otherLabId].recipeId != this.labPool[labId].recipeId)
						{
							this.TakeBackItems_Lab(player, otherLabId);
							this.labPool[otherLabId].SetFunction(false, this.labPool[labId].recipeId, 0, this.factory.entitySignPool);
						}
					}
					else if (this.labPool[otherLabId].researchMode || this.labPool[otherLabId].recipeId != 0)
					{
						this.TakeBackItems_Lab(player, otherLabId);
						this.labPool[otherLabId].SetFunction(false, 0, 0, this.factory.entitySignPool);
					}
				}
			}
		}
		while (count <= 256 && curEntityId != 0);
		curEntityId = entityId;
		count = 0;
		do
		{
			this.factory.ReadObjectConn(curEntityId, 15, out isOutput, out nextId, out nextSlot);
			curEntityId = nextId;
			if (curEntityId > 0)
			{
				int otherLabId = this.factory.entityPool[curEntityId].labId;
				if (otherLabId > 0 && this.labPool[otherLabId].id == otherLabId)
				{
					if (this.labPool[labId].researchMode)
					{
						if (!this.labPool[otherLabId].researchMode || this.labPool[otherLabId].techId != this.labPool[labId].techId)
						{
							this.TakeBackItems_Lab(player, otherLabId);
							this.labPool[otherLabId].SetFunction(true, 0, this.labPool[labId].techId, this.factory.entitySignPool);
						}
					}
					else if (this.labPool[labId].recipeId > 0)
					{
						if (this.labPool[otherLabId].researchMode || this.labPool[otherLabId].recipeId != this.labPool[labId].recipeId)
						{
							this.TakeBackItems_Lab(player, otherLabId);
							this.labPool[otherLabId].SetFunction(false, this.labPool[labId].recipeId, 0, this.factory.entitySignPool);
						}
					}
					else if (this.labPool[otherLabId].researchMode || this.labPool[otherLabId].recipeId != 0)
					{
						this.TakeBackItems_Lab(player, otherLabId);
						this.labPool[otherLabId].SetFunction(false, 0, 0, this.factory.entitySignPool);
					}
				}
			}
		}
		while (count <= 256 && curEntityId != 0);
	}

	/// <summary>
	/// Copies forceAccMode to every live lab along both chains, but only while this lab has a
	/// recipe. Labs already on the same mode are left alone.
	/// </summary>
	public void SyncLabForceAccMode(Player player, int labId)
	{
		int entityId = this.labPool[labId].entityId;
		if (entityId == 0)
		{
			return;
		}
		int nextId;
		int nextSlot;
		bool isOutput;
		int curEntityId = entityId;
		int count = 0;
		do
		{
			this.factory.ReadObjectConn(curEntityId, 14, out isOutput, out nextId, out nextSlot);
			curEntityId = nextId;
			if (curEntityId > 0)
			{
				int otherLabId = this.factory.entityPool[curEntityId].labId;
				if (otherLabId > 0 && this.labPool[otherLabId].id == otherLabId && this.labPool[labId].recipeId > 0 && this.labPool[otherLabId].forceAccMode != this.labPool[labId].forceAccMode)
				{
					this.labPool[otherLabId].forceAccMode = this.labPool[labId].forceAccMode;
				}
			}
		}
		while (count <= 256 && curEntityId != 0);
		curEntityId = entityId;
		count = 0;
		do
		{
			this.factory.ReadObjectConn(curEntityId, 15, out isOutput, out nextId, out nextSlot);
			curEntityId = nextId;
			if (curEntityId > 0)
			{
				int otherLabId = this.factory.entityPool[curEntityId].labId;
				if (otherLabId > 0 && this.labPool[otherLabId].id == otherLabId && this.labPool[labId].recipeId > 0 && this.labPool[otherLabId].forceAccMode != this.labPool[labId].forceAccMode)
				{
					this.labPool[otherLabId].forceAccMode = this.labPool[labId].forceAccMode;
				}
			}
		}
		while (count <= 256 && curEntityId != 0);
	}

	/// <summary>
	/// Returns a live inserter's held stack to the player. The hand is cleared whatever
	/// TryAddItemToPackage returns, and the added count only drives the pickup popup.
	/// </summary>
	public void TakeBackItems_Inserter(Player player, int inserterId)
	{
		if (inserterId == 0)
		{
			return;
		}
		if (this.inserterPool[inserterId].id == inserterId && this.inserterPool[inserterId].itemId > 0 && this.inserterPool[inserterId].stackCount > 0)
		{
			int added = player.TryAddItemToPackage(this.inserterPool[inserterId].itemId, this.inserterPool[inserterId].itemCount, this.inserterPool[inserterId].itemInc, true, this.inserterPool[inserterId].entityId, false);
			if (added > 0)
			{
				UIItemup.Up(this.inserterPool[inserterId].itemId, added);
			}
			this.inserterPool[inserterId].itemId = 0;
			this.inserterPool[inserterId].stackCount = 0;
			this.inserterPool[inserterId].itemCount = 0;
			this.inserterPool[inserterId].itemInc = 0;
		}
	}

	public void TakeBackItems_Miner(Player player, int minerId)
	{
		if (minerId == 0)
		{
			return;
		}
		if (this.minerPool[minerId].id == minerId && this.minerPool[minerId].productId > 0 && this.minerPool[minerId].productCount > 0)
		{
			int added = player.TryAddItemToPackage(this.minerPool[minerId].productId, this.minerPool[minerId].productCount, 0, true, this.minerPool[minerId].entityId, false);
			if (added > 0)
			{
				UIItemup.Up(this.minerPool[minerId].productId, added);
			}
			this.minerPool[minerId].productId = 0;
			this.minerPool[minerId].productCount = 0;
		}
	}

	/// <summary>
	/// Returns a live assembler's produced outputs and served inputs, then clears its recipe. The
	/// local is a struct copy, but its arrays are shared, and the reset is applied to the pool
	/// slot.
	/// </summary>
	public void TakeBackItems_Assembler(Player player, int asmId)
	{
		if (asmId == 0)
		{
			return;
		}
		if (this.assemblerPool[asmId].id == asmId)
		{
			AssemblerComponent assemblerComponent = this.assemblerPool[asmId];
			if (assemblerComponent.recipeId > 0)
			{
				for (int i = 0; i < assemblerComponent.products.Length; i++)
				{
					int itemId = assemblerComponent.products[i];
					int count = assemblerComponent.produced[i];
					if (count > 0)
					{
						int added = player.TryAddItemToPackage(itemId, count, 0, true, assemblerComponent.entityId, false);
						if (added > 0)
						{
							UIItemup.Up(assemblerComponent.products[i], added);
						}
					}
				}
				for (int j = 0; j < assemblerComponent.requires.Length; j++)
				{
					int itemId = assemblerComponent.requires[j];
					int count = assemblerComponent.served[j];
					int inc = assemblerComponent.incServed[j];
					// Input boost is capped at 10 per served item, so served 4 with inc 55 returns
					// inc 40. A replicating assembler also gets one recipe's worth of inputs,
					// requireCounts, added to the count.
					if (inc > count * 10)
					{
						inc = count * 10;
					}
					if (assemblerComponent.replicating)
					{
						count += assemblerComponent.requireCounts[j];
					}
					if (count > 0)
					{
						int added = player.TryAddItemToPackage(itemId, count, inc, true, assemblerComponent.entityId, false);
						if (added > 0)
						{
							UIItemup.Up(assemblerComponent.requires[j], added);
						}
					}
				}
				this.assemblerPool[asmId].SetRecipe(0, this.factory.entitySignPool);
			}
		}
	}

	/// <summary>
	/// Returns a live fractionator's input fluid and output fluid, both as fluidId, and its product
	/// with no inc.
	/// </summary>
	public void TakeBackItems_Fractionator(Player player, int fracId)
	{
		if (fracId == 0)
		{
			return;
		}
		if (this.fractionatorPool[fracId].id == fracId)
		{
			FractionatorComponent fractionatorComponent = this.fractionatorPool[fracId];
			int itemId = fractionatorComponent.fluidId;
			int count = fractionatorComponent.fluidInputCount;
			int inc = fractionatorComponent.fluidInputInc;
			if (count > 0)
			{
				int added = player.TryAddItemToPackage(itemId, count, inc, true, fractionatorComponent.entityId, false);
				UIItemup.Up(itemId, added);
			}
			itemId = fractionatorComponent.fluidId;
			count = fractionatorComponent.fluidOutputCount;
			inc = fractionatorComponent.fluidOutputInc;
			if (count > 0)
			{
				int added = player.TryAddItemToPackage(itemId, count, inc, true, fractionatorComponent.entityId, false);
				UIItemup.Up(itemId, added);
			}
			itemId = fractionatorComponent.productId;
			count = fractionatorComponent.productOutputCount;
			inc = 0;
			if (count > 0)
			{
				int added = player.TryAddItemToPackage(itemId, count, inc, true, fractionatorComponent.entityId, false);
				UIItemup.Up(itemId, added);
			}
		}
	}

	/// <summary>
	/// Returns the ejector's loaded bullets with their inc when the count is positive.
	/// </summary>
	public void TakeBackItems_Ejector(Player player, int ejectorId)
	{
		if (ejectorId == 0)
		{
			return;
		}
		if (this.ejectorPool[ejectorId].id == ejectorId)
		{
			EjectorComponent ejectorComponent = this.ejectorPool[ejectorId];
			int itemId = ejectorComponent.bulletId;
			int count = ejectorComponent.bulletCount;
			int inc = ejectorComponent.bulletInc;
			if (count > 0)
			{
				int added = player.TryAddItemToPackage(itemId, count, inc, true, ejectorComponent.entityId, false);
				UIItemup.Up(itemId, added);
			}
		}
	}

	/// <summary>
	/// Returns the silo's loaded bullets with their inc when the count is positive.
	/// </summary>
	public void TakeBackItems_Silo(Player player, int siloId)
	{
		if (siloId == 0)
		{
			return;
		}
		if (this.siloPool[siloId].id == siloId)
		{
			SiloComponent siloComponent = this.siloPool[siloId];
			int itemId = siloComponent.bulletId;
			int count = siloComponent.bulletCount;
			int inc = siloComponent.bulletInc;
			if (count > 0)
			{
				int added = player.TryAddItemToPackage(itemId, count, inc, true, siloComponent.entityId, false);
				UIItemup.Up(itemId, added);
			}
		}
	}

	/// <summary>
	/// Returns a lab's recipe outputs and inputs, adding requireCounts while replicating, then
	/// resets the lab to no function.
	/// </summary>
	public void TakeBackItems_Lab(Player player, int labId)
	{
		if (labId == 0)
		{
			return;
		}
		if (this.labPool[labId].id == labId)
		{
			LabComponent labComponent = this.labPool[labId];
			if (labComponent.recipeId > 0)
			{
				for (int i = 0; i < labComponent.products.Length; i++)
				{
					int itemId = labComponent.products[i];
					int count = labComponent.produced[i];
					if (count > 0)
					{
						int added = player.TryAddItemToPackage(itemId, count, 0, true, labComponent.entityId, false);
						UIItemup.Up(labComponent.products[i], added);
					}
				}
				for (int j = 0; j < labComponent.requires.Length; j++)
				{
					int itemId = labComponent.requires[j];
					int count = labComponent.served[j];
					int inc = labComponent.incServed[j];
					if (labComponent.replicating)
					{
						count += labComponent.requireCounts[j];
					}
					if (count > 0)
					{
						int added = player.TryAddItemToPackage(itemId, count, inc, true, labComponent.entityId, false);
						UIItemup.Up(labComponent.requires[j], added);
					}
				}
			}
			if (labComponent.researchMode && labComponent.matrixServed != null)
			{
				for (int k = 0; k < labComponent.matrixServed.Length; k++)
				{
					// Research matrices are stored at 3600 per item, and integer division drops
					// partial items. Served 9000 with inc 18000 returns 2 items with inc 5.
					int count = labComponent.matrixServed[k] / 3600;
					int inc = labComponent.matrixIncServed[k] / 3600;
					if (count > 0)
					{
						int added = player.TryAddItemToPackage(LabComponent.matrixIds[k], count, inc, true, labComponent.entityId, false);
						UIItemup.Up(LabComponent.matrixIds[k], added);
					}
				}
			}
			this.labPool[labId].SetFunction(false, 0, 0, this.factory.entitySignPool);
		}
	}

	/// <summary>
	/// Drops each product and input slot as trash on the planet independently, with probability
	/// dropRate. Random.Range includes 1, so dropRate 1 drops every nonempty slot. Inputs use the
	/// same inc cap and replicating rule as TakeBackItems_Assembler, and the recipe is reset
	/// whatever was dropped.
	/// </summary>
	public void ThrowItems_Assembler(int asmId, float dropRate)
	{
		if (asmId == 0)
		{
			return;
		}
		TrashSystem trashSystem = GameMain.data.trashSystem;
		if (this.assemblerPool[asmId].id == asmId)
		{
			AssemblerComponent assemblerComponent = this.assemblerPool[asmId];
			if (assemblerComponent.recipeId > 0)
			{
				for (int i = 0; i < assemblerComponent.products.Length; i++)
				{
					float roll = UnityEngine.Random.Range(0f, 1f);
					if (dropRate >= roll)
					{
						int itemId = assemblerComponent.products[i];
						int count = assemblerComponent.produced[i];
						if (count > 0)
						{
							trashSystem.AddTrashOnPlanet(itemId, count, 0, assemblerComponent.entityId, this.planet);
						}
					}
				}
				for (int j = 0; j < assemblerComponent.requires.Length; j++)
				{
					float roll = UnityEngine.Random.Range(0f, 1f);
					if (dropRate >= roll)
					{
						int itemId = assemblerComponent.requires[j];
						int count = assemblerComponent.served[j];
						int inc = assemblerComponent.incServed[j];
						if (inc > count * 10)
						{
							inc = count * 10;
						}
						if (assemblerComponent.replicating)
						{
							count += assemblerComponent.requireCounts[j];
						}
						if (count > 0)
						{
							trashSystem.AddTrashOnPlanet(itemId, count, inc, assemblerComponent.entityId, this.planet);
						}
					}
				}
				this.assemblerPool[asmId].SetRecipe(0, this.factory.entitySignPool);
			}
		}
	}

	/// <summary>
	/// Drops recipe slots and research matrices (3600 per item) independently with probability
	/// dropRate, then resets the lab to no function.
	/// </summary>
	public void ThrowItems_Lab(int labId, float dropRate)
	{
		if (labId == 0)
		{
			return;
		}
		TrashSystem trashSystem = GameMain.data.trashSystem;
		if (this.labPool[labId].id == labId)
		{
			LabComponent labComponent = this.labPool[labId];
			if (labComponent.recipeId > 0)
			{
				for (int i = 0; i < labComponent.products.Length; i++)
				{
					float roll = UnityEngine.Random.Range(0f, 1f);
					if (dropRate >= roll)
					{
						int itemId = labComponent.products[i];
						int count = labComponent.produced[i];
						if (count > 0)
						{
							trashSystem.AddTrashOnPlanet(itemId, count, 0, labComponent.entityId, this.planet);
						}
					}
				}
				for (int j = 0; j < labComponent.requires.Length; j++)
				{
					float roll = UnityEngine.Random.Range(0f, 1f);
					if (dropRate >= roll)
					{
						int itemId = labComponent.requires[j];
						int count = labComponent.served[j];
						int inc = labComponent.incServed[j];
						if (labComponent.replicating)
						{
							count += labComponent.requireCounts[j];
						}
						if (count > 0)
						{
							trashSystem.AddTrashOnPlanet(itemId, count, inc, labComponent.entityId, this.planet);
						}
					}
				}
			}
			if (labComponent.researchMode && labComponent.matrixServed != null)
			{
				for (int k = 0; k < labComponent.matrixServed.Length; k++)
				{
					float roll = UnityEngine.Random.Range(0f, 1f);
					if (dropRate >= roll)
					{
						int count = labComponent.matrixServed[k] / 3600;
						int inc = labComponent.matrixIncServed[k] / 3600;
						trashSystem.AddTrashOnPlanet(LabComponent.matrixIds[k], count, inc, labComponent.entityId, this.planet);
					}
				}
			}
			this.labPool[labId].SetFunction(false, 0, 0, this.factory.entitySignPool);
		}
	}

	/// <summary>
	/// Range version of GameTickInserters. A start of 0 becomes 1 because slot 0 is reserved, and
	/// the end is clamped to the cursor. A range of [0, 512) with cursor 300 therefore runs ids 1
	/// to 299.
	/// </summary>
	public void GameTickInserters(long time, bool isActive, int _start, int _end)
	{
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		EntityData[] entityPool = this.factory.entityPool;
		BeltComponent[] beltPool = this.factory.cargoTraffic.beltPool;
		int inserterStackCount = GameMain.history.inserterStackCount;
		int stackDelay = (inserterStackCount > 1) ? 110000 : 0;
		bool correctOffsets = time % 60L == 0L && isActive;
		_start = ((_start == 0) ? 1 : _start);
		_end = ((_end > this.inserterCursor) ? this.inserterCursor : _end);
		if (isActive)
		{
			for (int i = _start; i < _end; i++)
			{
				if (this.inserterPool[i].id == i)
				{
					if (correctOffsets)
					{
						this.inserterPool[i].InternalOffsetCorrection(entityPool, this.traffic, beltPool);
						if (this.inserterPool[i].canStack)
						{
							this.inserterPool[i].delay = stackDelay;
							this.inserterPool[i].stackSize = inserterStackCount;
						}
					}
					float power = networkServes[consumerPool[this.inserterPool[i].pcId].networkId];
					this.inserterPool[i].InternalUpdate(this.factory, entityNeeds, entityAnimPool, power);
				}
			}
			return;
		}
		for (int i = _start; i < _end; i++)
		{
			if (this.inserterPool[i].id == i)
			{
				if (correctOffsets)
				{
					this.inserterPool[i].InternalOffsetCorrection(entityPool, this.traffic, beltPool);
					if (this.inserterPool[i].canStack)
					{
						this.inserterPool[i].delay = stackDelay;
						this.inserterPool[i].stackSize = inserterStackCount;
					}
				}
				float power = networkServes[consumerPool[this.inserterPool[i].pcId].networkId];
				this.inserterPool[i].InternalUpdateNoAnim(this.factory, entityNeeds, power);
			}
		}
	}

	public override string ToString()
	{
		return "Factory " + this.planet.displayName;
	}

	public PlanetData planet;

	public PlanetFactory factory;

	public CargoTraffic traffic;

	public FactoryStorage storage;

	/// <summary>
	/// Next never-used miner id. It starts at 1 because id 0 marks an empty slot or no component.
	/// Ids below it are live or waiting on the recycle stack.
	/// </summary>
	public int minerCursor = 1;

	public MinerComponent[] minerPool;

	/// <summary>
	/// Length of minerPool and minerRecycle. A new id doubles it on reaching it.
	/// </summary>
	private int minerCapacity;

	/// <summary>
	/// Stack of freed miner ids. The top entry sits at minerRecycleCursor - 1, and New* pops it
	/// before taking the cursor.
	/// </summary>
	private int[] minerRecycle;

	private int minerRecycleCursor;

	/// <summary>
	/// Inserters use the same cursor, capacity and recycle-stack scheme as miners, as do the
	/// assembler, fractionator, ejector, silo and lab fields below.
	/// </summary>
	public int inserterCursor = 1;

	/// <summary>
	/// The tech last pushed to research-mode labs, 0 for none. GameTickLabResearchMode compares it
	/// with the current tech to detect a change.
	/// </summary>
	public int researchTechId;

	public InserterComponent[] inserterPool;

	private int inserterCapacity;

	private int[] inserterRecycle;

	private int inserterRecycleCursor;

	public int assemblerCursor = 1;

	public AssemblerComponent[] assemblerPool;

	private int assemblerCapacity;

	private int[] assemblerRecycle;

	private int assemblerRecycleCursor;

	public int fractionatorCursor = 1;

	public FractionatorComponent[] fractionatorPool;

	private int fractionatorCapacity;

	private int[] fractionatorRecycle;

	private int fractionatorRecycleCursor;

	public int ejectorCursor = 1;

	public EjectorComponent[] ejectorPool;

	private int ejectorCapacity;

	private int[] ejectorRecycle;

	private int ejectorRecycleCursor;

	public int siloCursor = 1;

	public SiloComponent[] siloPool;

	private int siloCapacity;

	private int[] siloRecycle;

	private int siloRecycleCursor;

	public int labCursor = 1;

	public LabComponent[] labPool;

	private int labCapacity;

	private int[] labRecycle;

	private int labRecycleCursor;
}
