/*
 * Runs one planet's power simulation. Generators, nodes, consumers, accumulators, exchangers and
 * networks each live in a slot pool: a cursor starts at 1, and freed ids go onto a recycle stack.
 * When a node or consumer is added, OnNodeAdded or OnConsumerAdded joins it to networks by
 * squared-distance tests, and merges any networks a new node bridges; removing a node can split
 * its network through a depth-first search. GameTick visits every live network with id 1 or
 * higher: it sums demand, gathers capacity, exports surplus, charges or drains accumulators, runs
 * exchangers, shares generator output by ratio, then updates animations, signs and statistics.
 * Export and Import must walk the pools in the same order, and network 0 holds consumers that no
 * node covers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PowerSystem
{
	/// <summary>
	/// Used as the animation power below which an entity counts as off, and also as a plain 0.1
	/// weight in CalculateGeothermalStrenth and in the ruin strength formula.
	/// </summary>
	public const float kOffPower = 0.1f;

	public PlanetData planet;
	/// <summary>
	/// Taken from the planet once at construction; every entity, prebuild and enemy lookup in this
	/// class goes through it.
	/// </summary>
	public PlanetFactory factory;

	/// <summary>
	/// Slot 0 is never handed out, so an id of 0 in an entity field such as powerGenId means
	/// "none". Live slots lie in 1..genCursor-1, and a slot whose id field is 0 is free.
	/// </summary>
	public PowerGeneratorComponent[] genPool;
	/// <summary>
	/// Next never-used slot; when it reaches genCapacity the pool doubles.
	/// </summary>
	public int genCursor = 1;
	private int genCapacity;
	/// <summary>
	/// Stack of freed ids with genRecycleCursor as its height; new components pop from it before
	/// the cursor advances, so the most recently freed id is reused first.
	/// </summary>
	private int[] genRecycle;
	private int genRecycleCursor;

	public PowerNodeComponent[] nodePool;
	public int nodeCursor = 1;
	private int nodeCapacity;
	private int[] nodeRecycle;
	private int nodeRecycleCursor;

	public PowerConsumerComponent[] consumerPool;
	public int consumerCursor = 1;
	private int consumerCapacity;
	private int[] consumerRecycle;
	private int consumerRecycleCursor;

	public PowerAccumulatorComponent[] accPool;
	public int accCursor = 1;
	private int accCapacity;
	private int[] accRecycle;
	private int accRecycleCursor;

	public PowerExchangerComponent[] excPool;
	public int excCursor = 1;
	private int excCapacity;
	private int[] excRecycle;
	private int excRecycleCursor;

	/// <summary>
	/// Unlike the struct pools, this holds class instances and may contain nulls. A removed network
	/// keeps its object with id reset to 0, and a slot is live only when netPool[i].id == i.
	/// </summary>
	public PowerNetwork[] netPool;
	public int netCursor = 1;
	private int netCapacity;
	private int[] netRecycle;
	private int netRecycleCursor;

	/// <summary>
	/// Per network id, the consumer ratio published by GameTick (0 when the network has no
	/// capacity, storage or exchanger output). The node animation pass at the end of the tick reads
	/// it.
	/// </summary>
	public float[] networkServes;

	/// <summary>
	/// Per network id, the generator ratio published by GameTick, zeroed under the same condition
	/// as networkServes.
	/// </summary>
	public float[] networkGenerates;

	/// <summary>
	/// Indexed by generator or exchanger subId and rebuilt from zero on every GameTick, so a subId
	/// must stay below 256.
	/// </summary>
	public long[] currentGeneratorCapacities;

	/// <summary>
	/// Scratch state per index into a node's conns list, used by line_arragement_for_add_node;
	/// allocated lazily with 1024 entries and cleared before and after each use.
	/// </summary>
	private int[] tmp_state;

	/// <summary>
	/// Set by RequestDysonSpherePower and read by GameTick for energyRespCoef, so gamma output gets
	/// a nonzero coefficient only after RequestDysonSpherePower has found or created a sphere.
	/// </summary>
	private DysonSphere dysonSphere;
	private int totalPowerSystemWeight;

	/// <summary>
	/// Scratch lists shared by OnNodeAdded, OnNodeRemoving and line_arragement_for_remove_node.
	/// Each user clears them before filling them, so these methods must not run at the same time on
	/// one instance.
	/// </summary>
	private List<int> _tmp_ints = new List<int>();
	private List<PowerNetworkStructures.Node> _tmp_nodes = new List<PowerNetworkStructures.Node>();

	/// <summary>
	/// Used instead of mainPlayer.position when GameTick runs with isMultithreadMode; the caller
	/// has to set it before the tick.
	/// </summary>
	public Vector3 multithreadPlayerPos = Vector3.zero;

	/// <summary>
	/// Starts with eight slots per pool and a live network 0, so unconnected consumers have
	/// somewhere to go from the first placement.
	/// </summary>
	public PowerSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.SetGeneratorCapacity(8);
		this.SetNodeCapacity(8);
		this.SetConsumerCapacity(8);
		this.SetAccumulatorCapacity(8);
		this.SetExchangerCapacity(8);
		this.SetNetworkCapacity(8);
		// Network 0 must exist before any consumer or node is added: OnConsumerAdded falls back to
		// it, and OnNodeAdded scans its consumers.
		this.netPool[0] = new PowerNetwork();
		this.netPool[0].Reset(0);
		this.currentGeneratorCapacities = new long[256];
	}

	/// <summary>
	/// Leaves every pool unallocated; Import allocates them through the Set*Capacity methods, so it
	/// must run before any other use.
	/// </summary>
	public PowerSystem(PlanetData _planet, bool import)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.currentGeneratorCapacities = new long[256];
	}

	/// <summary>
	/// Drops every pool and resets each cursor to 1; each non-null network is freed first. Reads
	/// netPool.Length, so netPool must still be allocated when this is called.
	/// </summary>
	public void Free()
	{
		this.genPool = null;
		this.genCursor = 1;
		this.genCapacity = 0;
		this.genRecycle = null;
		this.genRecycleCursor = 0;

		this.nodePool = null;
		this.nodeCursor = 1;
		this.nodeCapacity = 0;
		this.nodeRecycle = null;
		this.nodeRecycleCursor = 0;

		this.consumerPool = null;
		this.consumerCursor = 1;
		this.consumerCapacity = 0;
		this.consumerRecycle = null;
		this.consumerRecycleCursor = 0;

		this.accPool = null;
		this.accCursor = 1;
		this.accCapacity = 0;
		this.accRecycle = null;
		this.accRecycleCursor = 0;

		this.excPool = null;
		this.excCursor = 1;
		this.excCapacity = 0;
		this.excRecycle = null;
		this.excRecycleCursor = 0;

		for (int i = 0; i < this.netPool.Length; i++)
		{
			if (this.netPool[i] != null)
			{
				this.netPool[i].Free();
				this.netPool[i] = null;
			}
		}
		this.netPool = null;
		this.netCursor = 1;
		this.netCapacity = 0;
		this.netRecycle = null;
		this.netRecycleCursor = 0;
	}

	public int nodeCount
	{
		get
		{
			// Slot 0 is excluded by the -1. Example: nodeCursor 6 with 2 recycled ids gives 6-2-1
			// = 3 live nodes.
			return this.nodeCursor - this.nodeRecycleCursor - 1;
		}
	}

	public int consumerCount
	{
		get
		{
			return this.consumerCursor - this.consumerRecycleCursor - 1;
		}
	}

	/// <summary>
	/// Writes a leading 0, then for each pool in turn its capacity, cursor, recycle height, the
	/// components at 1..cursor-1 and the recycle ids. Import reads exactly this sequence, so the
	/// two methods must change together.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);

		w.Write(this.genCapacity);
		w.Write(this.genCursor);
		w.Write(this.genRecycleCursor);
		for (int i = 1; i < this.genCursor; i++)
		{
			this.genPool[i].Export(w);
		}
		for (int i = 0; i < this.genRecycleCursor; i++)
		{
			w.Write(this.genRecycle[i]);
		}

		w.Write(this.nodeCapacity);
		w.Write(this.nodeCursor);
		w.Write(this.nodeRecycleCursor);
		for (int i = 1; i < this.nodeCursor; i++)
		{
			this.nodePool[i].Export(w);
		}
		for (int i = 0; i < this.nodeRecycleCursor; i++)
		{
			w.Write(this.nodeRecycle[i]);
		}

		w.Write(this.consumerCapacity);
		w.Write(this.consumerCursor);
		w.Write(this.consumerRecycleCursor);
		for (int i = 1; i < this.consumerCursor; i++)
		{
			this.consumerPool[i].Export(w);
		}
		for (int i = 0; i < this.consumerRecycleCursor; i++)
		{
			w.Write(this.consumerRecycle[i]);
		}

		w.Write(this.accCapacity);
		w.Write(this.accCursor);
		w.Write(this.accRecycleCursor);
		for (int i = 1; i < this.accCursor; i++)
		{
			this.accPool[i].Export(w);
		}
		for (int i = 0; i < this.accRecycleCursor; i++)
		{
			w.Write(this.accRecycle[i]);
		}

		w.Write(this.excCapacity);
		w.Write(this.excCursor);
		w.Write(this.excRecycleCursor);
		for (int i = 1; i < this.excCursor; i++)
		{
			this.excPool[i].Export(w);
		}
		for (int i = 0; i < this.excRecycleCursor; i++)
		{
			w.Write(this.excRecycle[i]);
		}

		w.Write(this.netCapacity);
		w.Write(this.netCursor);
		w.Write(this.netRecycleCursor);
		// Starts at 0, unlike the component loops, so network 0 and its unconnected consumers are
		// saved. Each slot gets a 1/0 presence flag because network slots can be null.
		for (int i = 0; i < this.netCursor; i++)
		{
			if (this.netPool[i] != null)
			{
				w.Write(1);
				this.netPool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int i = 0; i < this.netRecycleCursor; i++)
		{
			w.Write(this.netRecycle[i]);
		}
	}

	/// <summary>
	/// Rebuilds every pool from the stream, then overwrites selected saved fields with current
	/// prefab or proto values. It looks up factory.entityPool by entity id, so the factory's
	/// entities must already be loaded.
	/// </summary>
	public void Import(BinaryReader r)
	{
		ItemProtoSet items          = LDB.items;
        EntityData[] entityPool     = this.factory.entityPool;
		ItemProto[] itemProtoById   = ItemProto.itemProtoById;
		
        // Discards the leading 0 written by Export.
        r.ReadInt32();
		int capacity = 0;

		#region gen component
        capacity = r.ReadInt32();
		// Allocates fresh arrays of the saved capacity, so the cursor read next must not exceed
		// it.
		this.SetGeneratorCapacity(capacity);
		this.genCursor = r.ReadInt32();
		this.genRecycleCursor = r.ReadInt32();
		int i, entityId;
		PrefabDesc             desc;
		int j;
		PrefabDesc geoDesc;
		int protoId;
		for (i = 1; i < this.genCursor; i++)
		{
			this.genPool[i].Import(r);
			// Generators with fuelMask 2 get their energy and fuel rates re-read from the prefab
			// of the entity's model index; other fuel generators keep their saved values.
			if (this.genPool[i].fuelMask == 2)
			{
				entityId = this.genPool[i].entityId;
				if (entityId > 0)
				{
					desc = PlanetFactory.PrefabDescByModelIndex[(int)entityPool[entityId].modelIndex];
					if (desc != null)
					{
						this.genPool[i].genEnergyPerTick = desc.genEnergyPerTick;
						this.genPool[i].useFuelPerTick   = desc.useFuelPerTick;
					}
				}
			}
			else if (this.genPool[i].geothermal)
			{
				j = this.genPool[i].entityId;
				if (j > 0)
				{
					geoDesc = PlanetFactory.PrefabDescByModelIndex[(int)entityPool[j].modelIndex];
					if (geoDesc != null)
					{
						this.genPool[i].genEnergyPerTick = geoDesc.genEnergyPerTick;
					}
					// Warmup advances by 1/360 per tick in GameTick, so it reaches 1 after 360
					// ticks, which is six seconds at the tick's dt of 1/60.
					this.genPool[i].warmupSpeed = 1f / 360f;
				}
			}
			// Fuel burners re-apply their saved fuel id, count and inc through SetNewFuel, so
			// state derived from the fuel is rebuilt rather than taken from the file.
			if (this.genPool[i].fuelId > 0 && 
				!this.genPool[i].gamma && 
				!this.genPool[i].photovoltaic && 
				!this.genPool[i].wind)
			{
				this.genPool[i].SetNewFuel(this.genPool[i].fuelId, this.genPool[i].fuelCount, this.genPool[i].fuelInc);
			}
			// A subId of 0 is filled from the entity's item proto SubID, but only when that proto
			// exists.
			if (this.genPool[i].subId == 0)
			{
				protoId = entityPool[this.genPool[i].entityId].protoId;
				if (itemProtoById[protoId] != null)
				{
					this.genPool[i].subId = (int)itemProtoById[protoId].SubID;
				}
			}
		}
		for (i = 0; i < this.genRecycleCursor; i++)
		{
			this.genRecycle[i] = r.ReadInt32();
		}
		// The three tech checks run in descending order and the first one unlocked wins, giving
		// incLevel 4, 2 or 1; with none unlocked it stays 0.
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
		// Runs after every generator is loaded. It clamps catalystIncPoint into [0,
		// catalystPoint*incLevel]; for example catalystPoint 10 with incLevel 2 caps it at 20, and
		// with incLevel 0 any positive value drops to 0.
		for (i = 1; i < this.genCursor; i++)
		{
			if (this.genPool[i].gamma)
			{
				if (this.genPool[i].catalystIncPoint < 0)
				{
					this.genPool[i].catalystIncPoint = 0;
				}
				else if (this.genPool[i].catalystIncPoint > this.genPool[i].catalystPoint * incLevel)
				{
					this.genPool[i].catalystIncPoint = this.genPool[i].catalystPoint * incLevel;
				}
			}
		}
		#endregion
		
		#region node component
		capacity = r.ReadInt32();
		this.SetNodeCapacity(capacity);
		this.nodeCursor = r.ReadInt32();
		this.nodeRecycleCursor = r.ReadInt32();
		for (i = 1; i < this.nodeCursor; i++)
		{
			this.nodePool[i].Import(r);
		}
		for (i = 0; i < this.nodeRecycleCursor; i++)
		{
			this.nodeRecycle[i] = r.ReadInt32();
		}
		#endregion
		
		#region consumer component
		capacity = r.ReadInt32();
		this.SetConsumerCapacity(capacity);
		this.consumerCursor = r.ReadInt32();
		this.consumerRecycleCursor = r.ReadInt32();
		for (i = 1; i < this.consumerCursor; i++)
		{
			this.consumerPool[i].Import(r);
		}
		// Only when the factory's gameData.patch is below 1: inserter and assembler consumers take
		// their idle and work energy from the current prefab.
		if (this.factory.gameData.patch < 1)
		{
			for (int consumerIndex = 1; consumerIndex < this.consumerCursor; consumerIndex++)
			{
				int consumerEntityId = this.consumerPool[consumerIndex].entityId;
				if (consumerEntityId > 0)
				{
					ItemProto consumerProto = items.Select((int)entityPool[consumerEntityId].protoId);
					if (consumerProto != null && consumerProto.prefabDesc != null)
					{
						if (consumerProto.prefabDesc.isInserter || consumerProto.prefabDesc.isAssembler)
						{
							this.consumerPool[consumerIndex].idleEnergyPerTick = consumerProto.prefabDesc.idleEnergyPerTick;
							this.consumerPool[consumerIndex].workEnergyPerTick = consumerProto.prefabDesc.workEnergyPerTick;
						}
					}
				}
			}
		}
		// Only when gameData.patch is below 6: consumers whose prefab is both a vein miner and a
		// vein collector take their idle and work energy from the prefab.
		if (this.factory.gameData.patch < 6)
		{
			for (i = 1; i < this.consumerCursor; i++)
			{
				entityId = this.consumerPool[i].entityId;
				if (entityId > 0)
				{
					ItemProto minerProto = items.Select((int)entityPool[entityId].protoId);
					if (minerProto != null && minerProto.prefabDesc != null && 
						minerProto.prefabDesc.veinMiner && minerProto.prefabDesc.isVeinCollector)
					{
						this.consumerPool[i].idleEnergyPerTick = minerProto.prefabDesc.idleEnergyPerTick;
						this.consumerPool[i].workEnergyPerTick = minerProto.prefabDesc.workEnergyPerTick;
					}
				}
			}
		}
		for (i = 0; i < this.consumerRecycleCursor; i++)
		{
			this.consumerRecycle[i] = r.ReadInt32();
		}
		#endregion
		
		#region accumulator component
		capacity = r.ReadInt32();
		this.SetAccumulatorCapacity(capacity);
		this.accCursor = r.ReadInt32();
		this.accRecycleCursor = r.ReadInt32();
		for (i = 1; i < this.accCursor; i++)
		{
			this.accPool[i].Import(r);
			// Input, output and max energy are always refreshed from the proto when it exists;
			// subId is filled only when it is 0.
			ItemProto accProto = items.Select((int)entityPool[this.accPool[i].entityId].protoId);
			if (accProto != null)
			{
				this.accPool[i].inputEnergyPerTick  = accProto.prefabDesc.inputEnergyPerTick;
				this.accPool[i].outputEnergyPerTick = accProto.prefabDesc.outputEnergyPerTick;
				this.accPool[i].maxEnergy           = accProto.prefabDesc.maxAcuEnergy;
			}
			if (this.accPool[i].subId == 0)
			{
				protoId = entityPool[this.accPool[i].entityId].protoId;
				if (itemProtoById[protoId] != null)
				{
					this.accPool[i].subId = (int)itemProtoById[protoId].SubID;
				}
			}
		}
		for (i = 0; i < this.accRecycleCursor; i++)
		{
			this.accRecycle[i] = r.ReadInt32();
		}
		#endregion
		
		#region exchange component
		capacity = r.ReadInt32();
		this.SetExchangerCapacity(capacity);
		this.excCursor = r.ReadInt32();
		this.excRecycleCursor = r.ReadInt32();
		for (i = 1; i < this.excCursor; i++)
		{
			this.excPool[i].Import(r);
			// Max pool energy, per-tick rate and subId are always overwritten from the proto.
			// Generators and accumulators, by contrast, fill subId only when it is 0.
			int excProtoId = entityPool[this.excPool[i].entityId].protoId;
			ItemProto excProto = itemProtoById[excProtoId];
			if (excProto != null)
			{
				this.excPool[i].maxPoolEnergy    = excProto.prefabDesc.maxExcEnergy;
				this.excPool[i].energyPerTick    = excProto.prefabDesc.exchangeEnergyPerTick;
				this.excPool[i].subId            = (int)excProto.SubID;
			}
		}
		for (int recycleIndex = 0; recycleIndex < this.excRecycleCursor; recycleIndex++)
		{
			this.excRecycle[recycleIndex] = r.ReadInt32();
		}
		#endregion

		#region net component
		capacity = r.ReadInt32();
		// This also reallocates networkServes and networkGenerates, which hold zeros until the
		// next GameTick writes them.
		this.SetNetworkCapacity(capacity);
		this.netCursor = r.ReadInt32();
		this.netRecycleCursor = r.ReadInt32();
		for (i = 0; i < this.netCursor; i++)
		{
			// A flag of 1 means a saved network: it is created and Reset(0) so its lists start
			// empty before Import fills them. A flag of 0 restores a null slot.
			if (r.ReadInt32() == 1)
			{
				this.netPool[i] = new PowerNetwork();
				this.netPool[i].Reset(0);
				this.netPool[i].Import(r);
			}
			else
			{
				this.netPool[i] = null;
			}
		}
		for (i = 0; i < this.netRecycleCursor; i++)
		{
			this.netRecycle[i] = r.ReadInt32();
		}
		#endregion
	}

	// group private genPool
	private void SetGeneratorCapacity(int newCapacity)
	{
		// Replaces both the pool and the recycle array, copying min(old, new) components. The
		// recycle array comes back empty, which is harmless only because NewGeneratorComponent
		// grows the pool when the stack is already empty, and Import reads recycle ids after
		// resizing.
		PowerGeneratorComponent[] oldPool = this.genPool;
		this.genPool = new PowerGeneratorComponent[newCapacity];
		this.genRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.genPool, (newCapacity > this.genCapacity) ? this.genCapacity : newCapacity);
		}
		this.genCapacity = newCapacity;
	}

	/// <summary>
	/// Pops a recycled id if there is one, otherwise takes the cursor and doubles the pool once the
	/// id equals the capacity. Example: capacity 8 and cursor 8 gives id 8 and a pool of 16 before
	/// slot 8 is written. Ends by writing the id back into the entity's powerGenId.
	/// </summary>
	public int NewGeneratorComponent(int entityId, PrefabDesc desc)
	{
		int genId;
		if (this.genRecycleCursor > 0)
		{
			int[] recycle = this.genRecycle;
			PowerSystem system = this;
			int recycleIndex = system.genRecycleCursor - 1;
			system.genRecycleCursor = recycleIndex;
			genId = recycle[recycleIndex];
		}
		else
		{
			genId = this.genCursor++;
			if (genId == this.genCapacity)
			{
				this.SetGeneratorCapacity(this.genCapacity * 2);
			}
		}
		this.genPool[genId].id                     = genId;
		this.genPool[genId].entityId               = entityId;
		this.genPool[genId].subId                  = desc.subId;
		this.genPool[genId].photovoltaic           = desc.photovoltaic;
        this.genPool[genId].wind                   = desc.windForcedPower;
        this.genPool[genId].gamma                  = desc.gammaRayReceiver;
        this.genPool[genId].geothermal             = desc.geothermal;
        this.genPool[genId].genEnergyPerTick       = desc.genEnergyPerTick;
		this.genPool[genId].useFuelPerTick         = desc.useFuelPerTick;
		this.genPool[genId].fuelMask               = (short)desc.fuelMask;
        this.genPool[genId].catalystId             = desc.powerCatalystId;
        this.genPool[genId].catalystPoint          = 0;
        this.genPool[genId].productId              = 0;
        this.genPool[genId].productCount           = 0f;
        this.genPool[genId].productHeat            = desc.powerProductHeat;
        this.genPool[genId].warmup                 = 0f;
        this.genPool[genId].warmupSpeed            = 0f;
        // ionEnhance = sqrt(ionR² - r²)/ionR with ionR = r + 0.6*ionHeight. Example: r 200 and
        // ionHeight 50 give ionR 230, and sqrt(52900-40000)/230 ≈ 0.494.
        float ionRadius                            = this.planet.realRadius + this.planet.ionHeight * 0.6f;
		float realRadius                           = this.planet.realRadius;
        this.genPool[genId].ionEnhance             = Mathf.Sqrt(ionRadius * ionRadius - realRadius * realRadius) / ionRadius;
        this.genPool[genId].gthStrength            = 0f;
        ref PowerGeneratorComponent gen            = ref this.genPool[genId];
		// Geothermal generators start fully unaffected at 1; SetGeothermalAffectStrenth later
		// lowers this from nearby static enemies.
		gen.gthAffectStrength                      = (desc.geothermal ? 1 : 0);
		Vector3 pos                                = this.factory.entityPool[entityId].pos;
        Quaternion rot                             = this.factory.entityPool[entityId].rot;
        if (desc.geothermal)
        {
            // Uses baseRuinId 0, so the terrain-height branch of CalculateGeothermalStrenth
            // applies only when the planet's waterItemId is -1; otherwise the ruin branch runs
            // with id 0.
            this.genPool[genId].gthStrength        = this.CalculateGeothermalStrenth(pos, rot, 0);
            this.genPool[genId].warmupSpeed        = 1f / 360f;
        }
        // Stores the unit direction of the entity from the planet origin, not its position.
        Vector3 normalized                         = pos.normalized;
        this.genPool[genId].x                      = normalized.x;
        this.genPool[genId].y                      = normalized.y;
        this.genPool[genId].z                      = normalized.z;
        this.factory.entityPool[entityId].powerGenId = genId;
        return genId;
	}

	/// <summary>
	/// The id check makes a second removal of the same slot a no-op, so an id is pushed onto the
	/// recycle stack at most once. Network lists are not touched here; OnNodeRemoving drops the
	/// generator through the entity's powerGenId.
	/// </summary>
	public void RemoveGeneratorComponent(int id)
	{
		if (this.genPool[id].id != 0)
		{
			this.genPool[id].id = 0;
			this.genPool[id].entityId = 0;
            this.genPool[id].SetEmpty();
			this.genRecycle[this.genRecycleCursor++] = id;
		}
	}

	// group private nodePool
	
	private void SetNodeCapacity(int newCapacity)
	{
		// Same replace-and-copy as SetGeneratorCapacity; recycle contents are not carried over.
		PowerNodeComponent[] oldPool = this.nodePool;
		this.nodePool = new PowerNodeComponent[newCapacity];
		this.nodeRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.nodePool, (newCapacity > this.nodeCapacity) ? this.nodeCapacity : newCapacity);
		}
		this.nodeCapacity = newCapacity;
	}

	/// <summary>
	/// Takes a slot the same way as NewGeneratorComponent. It computes the world power point,
	/// copies charger settings from the entity's prefab, then runs OnNodeAdded. The generator,
	/// accumulator or exchanger components on the same entity must already exist, because
	/// OnNodeAdded reads their ids from the entity to put them in the network.
	/// </summary>
	public int NewNodeComponent(int entityId, float conn, float cover)
	{
		int nodeId;
		if (this.nodeRecycleCursor > 0)
		{
			int[] recycle = this.nodeRecycle;
			PowerSystem system = this;
			int recycleIndex = system.nodeRecycleCursor - 1;
			system.nodeRecycleCursor = recycleIndex;
			nodeId = recycle[recycleIndex];
		}
		else
		{
			nodeId = this.nodeCursor++;
			if (nodeId == this.nodeCapacity)
			{
				this.SetNodeCapacity(this.nodeCapacity * 2);
			}
		}

		this.nodePool[nodeId].id            = nodeId;
		this.nodePool[nodeId].entityId      = entityId;
		this.nodePool[nodeId].connectDistance = conn;
		this.nodePool[nodeId].coverRadius   = cover;

		Vector3 powerPoint               = Vector3.up;
		ItemProto itemProto              = LDB.items.Select((int)this.factory.entityPool[entityId].protoId);
		if (itemProto != null)
		{
			powerPoint                   = itemProto.prefabDesc.powerPoint;
		}

		// Power point = entity position + rotation * prefab powerPoint. Example: position
		// (0,200,0), identity rotation and powerPoint (0,5,0) give (0,205,0). Vector3.up is the
		// offset used when no proto is found.
		this.nodePool[nodeId].powerPoint    = this.factory.entityPool[entityId].pos + this.factory.entityPool[entityId].rot * powerPoint;

		this.nodePool[nodeId].isCharger          = itemProto.prefabDesc.isPowerCharger;
		this.nodePool[nodeId].workEnergyPerTick  = (int)itemProto.prefabDesc.workEnergyPerTick;
		this.nodePool[nodeId].idleEnergyPerTick  = (int)itemProto.prefabDesc.idleEnergyPerTick;
		this.factory.entityPool[entityId].powerNodeId = nodeId;
		this.OnNodeAdded(nodeId);

		// The render model is refreshed only when the planet's factory is loaded.
		if (this.factory.planet.factoryLoaded)
		{
			this.factory.planet.factoryModel.RefreshPowerNodes();
		}
		return nodeId;
	}

	/// <summary>
	/// OnNodeRemoving must run before the slot is cleared, because it reads this node's entityId
	/// and networkId.
	/// </summary>
	public void RemoveNodeComponent(int id)
	{
		if (this.nodePool[id].id != 0)
		{
			this.OnNodeRemoving(id);

			this.nodePool[id].id = 0;
			this.nodePool[id].entityId = 0;
            this.nodePool[id].SetEmpty();
			this.nodeRecycle[this.nodeRecycleCursor++] = id;

			if (this.factory.planet.factoryLoaded)
			{
				this.factory.planet.factoryModel.RefreshPowerNodes();
			}
		}
	}

	// group private consumerPool
    
	private void SetConsumerCapacity(int newCapacity)
	{
		// Same replace-and-copy as the other capacity setters; recycle contents are not carried
		// over.
		PowerConsumerComponent[] oldPool = this.consumerPool;
		this.consumerPool = new PowerConsumerComponent[newCapacity];
		this.consumerRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.consumerPool, (newCapacity > this.consumerCapacity) ? this.consumerCapacity : newCapacity);
		}
		this.consumerCapacity = newCapacity;
	}

	/// <summary>
	/// Takes a slot, then moves plugPos along a chain of connected objects so that network coverage
	/// is tested at the last object reached. OnConsumerAdded runs only after plugPos is final,
	/// because coverage is decided there.
	/// </summary>
	public int NewConsumerComponent(int entityId, long work, long idle)
	{
		int consumerId;
		if (this.consumerRecycleCursor > 0)
		{
			int[] recycle = this.consumerRecycle;
			PowerSystem system = this;
			int recycleIndex = system.consumerRecycleCursor - 1;
			system.consumerRecycleCursor = recycleIndex;
			consumerId = recycle[recycleIndex];
		}
		else
		{
			consumerId = this.consumerCursor++;
			if (consumerId == this.consumerCapacity)
			{
				this.SetConsumerCapacity(this.consumerCapacity * 2);
			}
		}
		this.consumerPool[consumerId].id                = consumerId;
        this.consumerPool[consumerId].entityId          = entityId;
        this.consumerPool[consumerId].plugPos           = this.factory.entityPool[entityId].pos;
        this.consumerPool[consumerId].workEnergyPerTick = work;
        this.consumerPool[consumerId].idleEnergyPerTick = idle;
		int curObjId = entityId;
		int guard = 0;
		bool isOutput;
		int objId;
		int otherSlotType;
		// For a storage-addon object, connection slot 0 must lead into an input of slot type 13
		// for the plug to move there. Otherwise curObjId becomes 0 and the multi-level walk below
		// is skipped.
		if (this.ObjectCanAddonMultiLevel(curObjId))
		{
			this.factory.ReadObjectConn(curObjId, 0, out isOutput, out objId, out otherSlotType);
			if (objId != 0 && otherSlotType == 13 && !isOutput)
			{
				curObjId = objId;
				this.consumerPool[consumerId].plugPos = this.GetObjectPosition(curObjId);
			}
			else
			{
				curObjId = 0;
			}
		}
		// Follows connection slot 14 into inputs of slot type 15 while the current object is
		// multi-level, updating plugPos at each step. It stops at the first object without such a
		// link.
		while (this.ObjectCanMultiLevel(curObjId))
		{
			this.factory.ReadObjectConn(curObjId, 14, out isOutput, out objId, out otherSlotType);
			if (objId != 0 && otherSlotType == 15 && !isOutput)
			{
				curObjId = objId;
				this.consumerPool[consumerId].plugPos = this.GetObjectPosition(curObjId);
			}
			else
			{
				curObjId = 0;
				break;
			}
			// Allows at most 257 steps before the walk gives up.
			if (guard++ == 256)
			{
				Assert.CannotBeReached();
				break;
			}
		}
		this.factory.entityPool[entityId].powerConId = consumerId;
		this.OnConsumerAdded(consumerId);

		if (this.factory.planet.factoryLoaded)
		{
			this.factory.planet.factoryModel.RefreshPowerConsumers();
		}
		return consumerId;
	}

	/// <summary>
	/// Clears the consumer from network lists first, while its networkId is still set, and only
	/// then frees the slot.
	/// </summary>
	public void RemoveConsumerComponent(int id)
	{
		if (this.consumerPool[id].id != 0)
		{
			this.OnConsumerRemoving(id);

			this.consumerPool[id].id = 0;
			this.consumerPool[id].entityId = 0;
            this.consumerPool[id].SetEmpty();
			this.consumerRecycle[this.consumerRecycleCursor++] = id;

			if (this.factory.planet.factoryLoaded)
			{
				this.factory.planet.factoryModel.RefreshPowerConsumers();
			}
		}
	}

	/// <summary>
	/// Positive ids index the entity pool, negative ids index the prebuild pool at -id, and 0 is
	/// never multi-level.
	/// </summary>
	private bool ObjectCanMultiLevel(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[objId].protoId);
			return itemProto != null && itemProto.prefabDesc.multiLevel;
		}
		ItemProto prebuildProto = LDB.items.Select((int)this.factory.prebuildPool[-objId].protoId);
		return prebuildProto != null && prebuildProto.prefabDesc.multiLevel;
	}

	/// <summary>
	/// Same id convention as ObjectCanMultiLevel, but tests for a Storage addon type.
	/// </summary>
	private bool ObjectCanAddonMultiLevel(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[objId].protoId);
			return itemProto != null && itemProto.prefabDesc.addonType == EAddonType.Storage;
		}
		ItemProto prebuildProto = LDB.items.Select((int)this.factory.prebuildPool[-objId].protoId);
		return prebuildProto != null && prebuildProto.prefabDesc.addonType == EAddonType.Storage;
	}

	/// <summary>
	/// Same id convention; id 0 yields the origin.
	/// </summary>
	private Vector3 GetObjectPosition(int objId)
	{
		if (objId == 0)
		{
			return Vector3.zero;
		}
		if (objId > 0)
		{
			return this.factory.entityPool[objId].pos;
		}
		return this.factory.prebuildPool[-objId].pos;
	}

	// group private pAccPool

	private void SetAccumulatorCapacity(int newCapacity)
	{
		// Same replace-and-copy as the other capacity setters.
		PowerAccumulatorComponent[] oldPool = this.accPool;
		this.accPool = new PowerAccumulatorComponent[newCapacity];
		this.accRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.accPool, (newCapacity > this.accCapacity) ? this.accCapacity : newCapacity);
		}
		this.accCapacity = newCapacity;
	}

	/// <summary>
	/// No network hookup happens here; the accumulator joins a network only through the node on the
	/// same entity in OnNodeAdded, and it starts empty with curEnergy 0.
	/// </summary>
	public int NewAccumulatorComponent(int entityId, PrefabDesc desc)
	{
		int accId;
		if (this.accRecycleCursor > 0)
		{
			int[] recycle = this.accRecycle;
			PowerSystem system = this;
			int recycleIndex = system.accRecycleCursor - 1;
			system.accRecycleCursor = recycleIndex;
			accId = recycle[recycleIndex];
		}
		else
		{
			accId = this.accCursor++;
			if (accId == this.accCapacity)
			{
				this.SetAccumulatorCapacity(this.accCapacity * 2);
			}
		}
		this.accPool[accId].id                 = accId;
		this.accPool[accId].entityId           = entityId;
		this.accPool[accId].subId              = desc.subId;
		this.accPool[accId].inputEnergyPerTick = desc.inputEnergyPerTick;
		this.accPool[accId].outputEnergyPerTick= desc.outputEnergyPerTick;
		this.accPool[accId].curEnergy          = 0L;
		this.accPool[accId].maxEnergy          = desc.maxAcuEnergy;
		this.factory.entityPool[entityId].powerAccId = accId;
		return accId;
	}

	public void RemoveAccumulatorComponent(int id)
	{
		if (this.accPool[id].id != 0)
		{
			this.accPool[id].id = 0;
			this.accPool[id].entityId = 0;
            this.accPool[id].SetEmpty();
			this.accRecycle[this.accRecycleCursor++] = id;
		}
	}

	// group private exchangerPool

	private void SetExchangerCapacity(int newCapacity)
	{
		// Same replace-and-copy as the other capacity setters.
		PowerExchangerComponent[] oldPool = this.excPool;
		this.excPool = new PowerExchangerComponent[newCapacity];
		this.excRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.excPool, (newCapacity > this.excCapacity) ? this.excCapacity : newCapacity);
		}
		this.excCapacity = newCapacity;
	}

	/// <summary>
	/// Like accumulators, an exchanger joins a network only through its entity's node. It starts
	/// with an empty pool and state 0, which is neither the full nor the empty threshold GameTick
	/// tests.
	/// </summary>
	public int NewExchangerComponent(int entityId, PrefabDesc desc)
	{
		int excId;
		if (this.excRecycleCursor > 0)
		{
			int[] recycle = this.excRecycle;
			PowerSystem system = this;
			int recycleIndex = system.excRecycleCursor - 1;
			system.excRecycleCursor = recycleIndex;
			excId = recycle[recycleIndex];
		}
		else
		{
			excId = this.excCursor++;
			if (excId == this.excCapacity)
			{
				this.SetExchangerCapacity(this.excCapacity * 2);
			}
		}
		this.excPool[excId].id                 = excId;
		this.excPool[excId].entityId           = entityId;
		this.excPool[excId].subId              = desc.subId;
		this.excPool[excId].energyPerTick      = desc.exchangeEnergyPerTick;
		this.excPool[excId].currPoolEnergy     = 0L;
		this.excPool[excId].maxPoolEnergy      = desc.maxExcEnergy;
		this.excPool[excId].emptyId            = desc.emptyId;
		this.excPool[excId].fullId             = desc.fullId;
		this.excPool[excId].targetState        = 0f;
		this.excPool[excId].state              = 0f;
		this.factory.entityPool[entityId].powerExcId = excId;
		return excId;
	}

	public void RemoveExchangerComponent(int id)
	{
		if (this.excPool[id].id != 0)
		{
            this.excPool[id].id = 0;
            this.excPool[id].entityId = 0;
            this.excPool[id].SetEmpty();
            this.excRecycle[this.excRecycleCursor++] = id;
		}
	}

	// group private netPool

	private void SetNetworkCapacity(int newCapacity)
	{
		// Besides the pool, this reallocates networkServes and networkGenerates without copying,
		// so their values reset until the next GameTick.
		PowerNetwork[] oldPool = this.netPool;
		this.netPool = new PowerNetwork[newCapacity];
		this.netRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.netPool, (newCapacity > this.netCapacity) ? this.netCapacity : newCapacity);
		}
		this.netCapacity = newCapacity;
		this.networkServes   = new float[newCapacity];
		this.networkGenerates = new float[newCapacity];
	}

	/// <summary>
	/// Reuses the PowerNetwork object left in a recycled slot and only creates one for a null slot.
	/// Reset(netId) is what marks the slot live.
	/// </summary>
	public int NewNetwork()
	{
		int netId;
		if (this.netRecycleCursor > 0)
		{
			int[] recycle = this.netRecycle;
			PowerSystem system = this;
			int recycleIndex = system.netRecycleCursor - 1;
			system.netRecycleCursor = recycleIndex;
			netId = recycle[recycleIndex];
		}
		else
		{
			netId = this.netCursor++;
			if (netId == this.netCapacity)
			{
				this.SetNetworkCapacity(this.netCapacity * 2);
			}
		}
		if (this.netPool[netId] == null)
		{
			this.netPool[netId] = new PowerNetwork();
		}
		this.netPool[netId].Reset(netId);
		return netId;
	}

	/// <summary>
	/// Reset(0) keeps the object for reuse. The id check stops double pushes and also means network
	/// 0 can never be removed.
	/// </summary>
	public void RemoveNetwork(int id)
	{
		if (this.netPool[id] != null && this.netPool[id].id != 0)
		{
			this.netPool[id].Reset(0);
			this.netRecycle[this.netRecycleCursor++] = id;
		}
	}

	public void OnNodeAdded(int nodeId)  // 添加节点，此节点可能联结多个网络
	{
		// Links a new node into the graph. A neighbour is any existing node within the larger of
		// the two connect distances, the node takes consumers it covers, and it joins the first
		// neighbour's network or a new one. Any other networks it touches are merged into that one
		// and recycled, and the wire lines are arranged last.
		EntityData[] entityPool  = this.factory.entityPool;
		PowerNodeComponent power = this.nodePool[nodeId];
		int entityId             = power.entityId;
		Assert.True(entityPool[entityId].id == entityId);
		Vector3 pos              = entityPool[entityId].pos;
		PowerNetworkStructures.Node node        = new PowerNetworkStructures.Node(nodeId);
		node.x                   = pos.x;
		node.y                   = pos.y;
		node.z                   = pos.z;
		// Distances are kept squared, so comparisons need no square roots.
		node.connDistance2       = power.connectDistance * power.connectDistance;
		node.coverRadius2        = power.coverRadius * power.coverRadius;
		node.genId               = entityPool[entityId].powerGenId;
		node.accId               = entityPool[entityId].powerAccId;
		node.excId               = entityPool[entityId].powerExcId;
		for (int i = 1; i < this.netCursor; i++)
		{
			if (this.netPool[i] != null && this.netPool[i].id != 0)
			{
				// 将其他设施节点与新节点联通
				List<PowerNetworkStructures.Node> nodes = this.netPool[i].nodes;
				int count = nodes.Count;
				for (int j = 0; j < count; j++)
				{
					PowerNetworkStructures.Node node2 = nodes[j];
					float dx    = node.x - node2.x;
					float dy    = node.y - node2.y;
					float dz    = node.z - node2.z;
					float ddd   = dx * dx + dy * dy + dz * dz;
					float thres = node.connDistance2;
					// Either node's reach is enough to connect. Example: connect distances 10 and
					// 20 at distance 15 give 225 <= 400, so the nodes link.
					if (thres < node2.connDistance2)
					{
						thres = node2.connDistance2;
					}
					if (ddd <= thres)
					{
						// Links are two-way and kept sorted by node id.
						this.list_sorted_add(node.conns, node2);
						this.list_sorted_add(node2.conns, node);
					}
				}
			}
		}
        // 将未联网的消费者与新节点联通
		foreach (int consumerId in this.netPool[0].consumers)
		{
			// Unconnected consumers inside this node's cover radius are claimed, then removed from
			// network 0.
			Vector3 plugPos = this.consumerPool[consumerId].plugPos;
			float dx        = node.x - plugPos.x;
			float dy        = node.y - plugPos.y;
			float dz        = node.z - plugPos.z;
			float ddd       = dx * dx + dy * dy + dz * dz;
			float thres     = node.coverRadius2;
			if (ddd <= thres)
			{
				this.list_sorted_add(node.consumers, consumerId);
			}
		}
		foreach (int consumerId in node.consumers)
		{
			this.netPool[0].consumers.Remove(consumerId);
		}
		// Consumers already served by neighbours are also added when within cover, so one consumer
		// can appear in several nodes' lists.
		foreach (PowerNetworkStructures.Node node2 in node.conns)
		{
			foreach (int consumerId in node2.consumers)
			{
				Vector3 plugPos = this.consumerPool[consumerId].plugPos;
				float dx        = node.x - plugPos.x;
				float dy        = node.y - plugPos.y;
				float dz        = node.z - plugPos.z;
				float ddd       = dx * dx + dy * dy + dz * dz;
				float thres     = node.coverRadius2;
				if (ddd <= thres)
				{
					this.list_sorted_add(node.consumers, consumerId);
				}
			}
		}
		// conns is sorted, so the lowest-id neighbour's network survives. With no neighbours a new
		// network is made.
		int networkId           = (node.conns.Count > 0) ? this.nodePool[node.conns[0].id].networkId : 0;
		if (networkId == 0)
		{
			networkId            = this.NewNetwork();
		}
		PowerNetwork net        = this.netPool[networkId];
		this.list_sorted_add(net.nodes, node);
		this.nodePool[nodeId].networkId = networkId;
		// The merge skips duplicates, so consumers the network already has are not added twice.
		this.list_sorted_merge(net.consumers, node.consumers);
		foreach (int consumerId in node.consumers)
		{
			this.consumerPool[consumerId].networkId = networkId;
		}
		if (node.genId > 0)
		{
			this.list_sorted_add(net.generators, node.genId);
			this.genPool[node.genId].networkId = networkId;
		}
		if (node.accId > 0)
		{
			this.list_sorted_add(net.accumulators, node.accId);
			this.accPool[node.accId].networkId = networkId;
		}
		if (node.excId > 0)
		{
			this.list_sorted_add(net.exchangers, node.excId);
			this.excPool[node.excId].networkId = networkId;
		}
		// Collects, in sorted order without repeats, every other network that a neighbour belongs
		// to; the new node bridges all of them.
		this._tmp_ints.Clear();
		for (int i = 0; i < node.conns.Count; i++)
		{
			int networkId2 = this.nodePool[node.conns[i].id].networkId;
			Assert.Positive(networkId2);
			if (networkId2 > 0 && networkId2 != networkId)
			{
				this.list_sorted_add(this._tmp_ints, networkId2);
			}
		}
        // 之前联通的设施们
		for (int i = 0; i < this._tmp_ints.Count; i++)
		{
			// Every member's networkId is rewritten before the lists are merged into the surviving
			// network.
			int networkId2 = this._tmp_ints[i];
			PowerNetwork net2 = this.netPool[networkId2];
			if (net2 == null || net2.id != networkId2)
			{
				Assert.CannotBeReached();
				continue;
			}
			foreach (PowerNetworkStructures.Node node2 in net2.nodes)
			{
				this.nodePool[node2.id].networkId = networkId;
			}
			foreach (int consumerId in net2.consumers)
			{
				this.consumerPool[consumerId].networkId = networkId;
			}
			foreach (int genId in net2.generators)
			{
				this.genPool[genId].networkId = networkId;
			}
			foreach (int accId in net2.accumulators)
			{
				this.accPool[accId].networkId = networkId;
			}
			foreach (int excId in net2.exchangers)
			{
				this.excPool[excId].networkId = networkId;
			}
			this.list_sorted_merge(net.nodes, net2.nodes);
			this.list_sorted_merge(net.consumers, net2.consumers);
			this.list_sorted_merge(net.generators, net2.generators);
			this.list_sorted_merge(net.accumulators, net2.accumulators);
			this.list_sorted_merge(net.exchangers, net2.exchangers);
		}
		// Merged networks are recycled only after all merges finish, so their lists stay readable
		// until then.
		for (int i = 0; i < this._tmp_ints.Count; i++)
		{
			this.RemoveNetwork(this._tmp_ints[i]);
		}
		this._tmp_ints.Clear();
		// Runs after conns is complete, because line arrangement looks at the neighbours' links to
		// each other.
		this.line_arragement_for_add_node(node);
	}

	public void OnConsumerAdded(int consumerId)
	{
		EntityData[] entityPool  = this.factory.entityPool;
		int entityId             = this.consumerPool[consumerId].entityId;
		Assert.True(entityPool[entityId].id == entityId);
		Vector3 plugPos          = this.consumerPool[consumerId].plugPos;
		int networkId            = 0;
		PowerNetwork net;
		// Scans networks in id order. In the first network that has a covering node, the consumer
		// is added to every covering node there, then the search stops; later networks are not
		// checked.
		for (int i = 1; i < this.netCursor; i++)
		{
			if (this.netPool[i] != null && this.netPool[i].id != 0)
			{
				List<PowerNetworkStructures.Node> nodes = this.netPool[i].nodes;
				int count = nodes.Count;
				for (int j = 0; j < count; j++)
				{
					PowerNetworkStructures.Node node = nodes[j];
					float dx = plugPos.x - node.x;
					float dy = plugPos.y - node.y;
					float dz = plugPos.z - node.z;
					if (dx * dx + dy * dy + dz * dz <= node.coverRadius2)
					{
						networkId = i;
						this.list_sorted_add(node.consumers, consumerId);
					}
				}
				if (networkId != 0)
				{
					break;
				}
			}
		}
		// With no covering node, networkId stays 0 and the consumer goes to the unconnected
		// network.
		net = this.netPool[networkId];
		Assert.True(net.id == networkId);
		this.list_sorted_add(net.consumers, consumerId);
		this.consumerPool[consumerId].networkId = networkId;
	}

	/// <summary>
	/// Detaches a node before its slot is freed. It drops the entity's generator, accumulator and
	/// exchanger from the network, unlinks the node, and sends uncovered consumers to network 0. If
	/// the former neighbours may no longer be connected, it splits the network into its connected
	/// parts.
	/// </summary>
	public void OnNodeRemoving(int nodeId)
	{
		PowerNodeComponent power = this.nodePool[nodeId];

		EntityData[] entityPool  = this.factory.entityPool;
		int entityId             = power.entityId;
		// Reads the component ids from the entity, so they must still be set when the node is
		// removed.
		int genId                = entityPool[entityId].powerGenId;
		int accId                = entityPool[entityId].powerAccId;
		int excId                = entityPool[entityId].powerExcId;

		int networkId            = power.networkId;
		PowerNetwork net         = this.netPool[networkId];
		Assert.NotNull(net);
		if (net != null)
		{
			Assert.True(net.id == networkId);
			if (genId > 0)
			{
				net.generators.Remove(genId);
			}
			if (accId > 0)
			{
				net.accumulators.Remove(accId);
			}
			if (excId > 0)
			{
				net.exchangers.Remove(excId);
			}
			List<PowerNetworkStructures.Node> nodes = net.nodes;
			int count                = nodes.Count;
			PowerNetworkStructures.Node node   = null;
			int node_index           = -1;
			for (int i = 0; i < count; i++)
			{
				if (nodes[i].id == nodeId)
				{
					node_index       = i;
					node             = nodes[i];
					break;
				}
			}
			// 删除节点
			Assert.NotNull(node);
			if (node != null)
			{
				// Must run while conns still links both ways, because the neighbours' triangles
				// are re-evaluated against this node.
				this.line_arragement_for_remove_node(node);
				this._tmp_ints.Clear();
				foreach (PowerNetworkStructures.Node node2 in node.conns)
				{
					node2.conns.Remove(node);
					this._tmp_ints.AddRange(node2.consumers);
				}
                // 无法连接到基站的消费者
				foreach (int consumerId in node.consumers)
				{
					// A consumer stays in the network if any directly connected node lists it;
					// otherwise it moves to network 0.
					if (!this._tmp_ints.Contains(consumerId))
					{
						this.consumerPool[consumerId].networkId = 0;
						net.consumers.Remove(consumerId);
						this.list_sorted_add(this.netPool[0].consumers, consumerId);
					}
				}
				this._tmp_ints.Clear();
				// The removed node keeps its own conns list, so its count below is the number of
				// former neighbours.
				net.nodes.RemoveAt(node_index);
                // n个节点相连，可能导致分裂成m个网络
                // 下面为无需处理的情况
                int conn_count = node.conns.Count;
                // 如果之前只有一个节点
                if (conn_count == 0)
                {
                    Assert.Zero(net.nodes.Count);
                }
                // 没剩节点
                if (net.nodes.Count == 0)
				{
					// The last node is gone, so the network is recycled.
					this.RemoveNetwork(networkId);
					return;
				}
				// 单链
				if (conn_count == 1)
				{
					// A single neighbour cannot leave the rest split.
					return;
				}
				// 两节点联通 - 特例
				if (conn_count == 2 && node.conns[0].conns.Contains(node.conns[1])) 
				{
					// Two neighbours that link each other keep the rest in one piece.
					return;
				}
			}
			// 其他情况需要DFS搜索各个联通块了
			PowerNetwork network = net;
			int splitCount = 0;
			// Each pass flags every node reachable from the first one. Unreached nodes move into a
			// new network, and the next pass repeats on that new network, so the loop ends when a
			// pass finds nothing unreached or after 25 passes.
			do
			{
				List<PowerNetworkStructures.Node> nodes2 = network.nodes;
				this.node_dfs(nodes2[0]);
				this._tmp_nodes.Clear();
				for (int k = 0; k < nodes2.Count; k++)
				{
					PowerNetworkStructures.Node node2 = nodes2[k];
					if (!node2.flag)
					{
						this._tmp_nodes.Add(node2);
						foreach (int consumerId in node2.consumers)
						{
							network.consumers.Remove(consumerId);
						}
						if (node2.genId > 0)
						{
							network.generators.Remove(node2.genId);
						}
						if (node2.accId > 0)
						{
							network.accumulators.Remove(node2.accId);
						}
						if (node2.excId > 0)
						{
							network.exchangers.Remove(node2.excId);
						}
						// The index steps back after RemoveAt so that the element shifted into
						// this position is not skipped.
						nodes2.RemoveAt(k);
						k--;
					}
				}
				// Reached nodes are unflagged here. Moved nodes were never flagged, so no flag
				// stays set for the next search.
				this.clear_node_flags(nodes2);
				if (this._tmp_nodes.Count == 0)
				{
					break;
				}
                // 生成新一个网络
                int new_network_id    = this.NewNetwork();
                PowerNetwork new_net  = this.netPool[new_network_id];
                // Both lists are sorted by id, which list_sorted_merge needs.
                this.list_sorted_merge(new_net.nodes, this._tmp_nodes);
                for (int p = 0; p < this._tmp_nodes.Count; p++)
                {
                    PowerNetworkStructures.Node node2 = this._tmp_nodes[p];
                    this.nodePool[node2.id].networkId = new_network_id;
                    this.list_sorted_merge(new_net.consumers, node2.consumers);
                    foreach (int consumerId in node2.consumers)
                    {
                        this.consumerPool[consumerId].networkId = new_network_id;
                    }
                    if (node2.genId > 0)
                    {
                        this.list_sorted_add(new_net.generators, node2.genId);
                        this.genPool[node2.genId].networkId = new_network_id;
                    }
                    if (node2.accId > 0)
                    {
                        this.list_sorted_add(new_net.accumulators, node2.accId);
                        this.accPool[node2.accId].networkId = new_network_id;
                    }
                    if (node2.excId > 0)
                    {
                        this.list_sorted_add(new_net.exchangers, node2.excId);
                        this.excPool[node2.excId].networkId = new_network_id;
                    }
                }
                // The next pass splits the new network further if it is itself disconnected.
                network  = new_net;
			}
			while (splitCount++ < 24);
            Assert.True(splitCount <= 20);
			this._tmp_nodes.Clear();
		}
	}

	public void OnConsumerRemoving(int consumerId)
	{
		// Removes the consumer from every node's list in its network and from the network list.
		// For a consumer in network 0 this only touches that network's consumer list, since
		// network 0 has no nodes.
		int networkId     = this.consumerPool[consumerId].networkId;
		PowerNetwork net  = this.netPool[networkId];
		Assert.NotNull(net);
		if (net != null)
		{
			Assert.True(net.id == networkId);
			List<PowerNetworkStructures.Node> nodes = net.nodes;
			int count       = nodes.Count;
			for (int i = 0; i < count; i++)
			{
				nodes[i].consumers.Remove(consumerId);
			}
			net.consumers.Remove(consumerId);
		}
	}

    // The lines between switchs.
	public void line_arragement_for_add_node(PowerNetworkStructures.Node node)
	{
		// Allocated on first use. A node with more than 1024 neighbours would index past the end.
		if (this.tmp_state == null)
		{
			this.tmp_state = new int[1024];
		}
		Array.Clear(this.tmp_state, 0, this.tmp_state.Length);  // 布置记录
		// Decides which connections are drawn as lines. For every pair of this node's neighbours
		// that also link each other, the three squared sides form a triangle: a side is kept when
		// it is at most the middle side ×1.001 or the shortest ×1.05, and otherwise removed.
		// Neighbours that are in no triangle get a line at the end.
		Vector3 powerPoint = this.nodePool[node.id].powerPoint;
		for (int i = 0; i < node.conns.Count; i++)
		{
			PowerNetworkStructures.Node node2 = node.conns[i];
			Vector3 powerPoint2 = this.nodePool[node2.id].powerPoint;
			for (int j = i + 1; j < node.conns.Count; j++)
			{
				PowerNetworkStructures.Node node3 = node.conns[j];
				Vector3 powerPoint3 = this.nodePool[node3.id].powerPoint;
				bool connected = false;
				for (int k = 0; k < node2.conns.Count; k++)
				{
					if (node2.conns[k] == node3)
					{
						connected = true;
						break;
					}
				}
				if (connected)
				{
					float sqrDist1 = (powerPoint2 - powerPoint).sqrMagnitude;
					float sqrDist2 = (powerPoint3 - powerPoint).sqrMagnitude;
					float sqrDist12 = (powerPoint2 - powerPoint3).sqrMagnitude;
					float midLimit = (((sqrDist1 > sqrDist2) ? ((sqrDist1 > sqrDist12) ? sqrDist1 : sqrDist12) : ((sqrDist2 > sqrDist12) ? sqrDist2 : sqrDist12)));
					float minLimit = (((sqrDist1 < sqrDist2) ? ((sqrDist1 < sqrDist12) ? sqrDist1 : sqrDist12) : ((sqrDist2 < sqrDist12) ? sqrDist2 : sqrDist12)));
					// The middle value is obtained as sum minus max minus min. Example: squared
					// sides 100, 144 and 400 give a middle limit of 144.144 and a min limit of
					// 105, so the 400 side is removed and the other two are kept.
					midLimit = ((sqrDist1 + sqrDist2 + sqrDist12 - midLimit - minLimit) * 1.001f);
					minLimit *= 1.05f;
					if (sqrDist1 <= midLimit || sqrDist1 <= minLimit)
					{
						// tmp_state[i] is 0 while undecided, 1 once a line is added and -1 once it
						// is removed. A removal from one triangle is never undone by a later
						// triangle here.
						if (this.tmp_state[i] == 0)
						{
							this.list_sorted_add(node.lines, node2);
							this.list_sorted_add(node2.lines, node);
							this.tmp_state[i] = 1;
						}
					}
					else
					{
						this.tmp_state[i] = -1;  // 判定存在三角形联接，删除此线路
						node.lines.Remove(node2);
						node2.lines.Remove(node);
					}
					if (sqrDist2 <= midLimit || sqrDist2 <= minLimit)
					{
						if (this.tmp_state[j] == 0)
						{
							this.list_sorted_add(node.lines, node3);
							this.list_sorted_add(node3.lines, node);
							this.tmp_state[j] = 1;
						}
					}
					else
					{
						this.tmp_state[j] = -1;  // 判定存在三角形联接，删除此线路
						node.lines.Remove(node3);
						node3.lines.Remove(node);
					}
					// The side between the two neighbours can only be removed here, never added.
					if (sqrDist12 > midLimit && sqrDist12 > minLimit)
					{
						node2.lines.Remove(node3);
						node3.lines.Remove(node2);
					}
				}
			}
			// A neighbour still undecided after every pair is in no triangle and always gets a
			// line.
			if (this.tmp_state[i] == 0)
			{
				this.list_sorted_add(node.lines, node2);
				this.list_sorted_add(node2.lines, node);
				this.tmp_state[i] = 1;
			}
		}
		Array.Clear(this.tmp_state, 0, this.tmp_state.Length);
	}

	/// <summary>
	/// Re-runs the add-side arrangement for each former neighbour so lines the removed node
	/// suppressed can come back, then deletes every remaining line to this node.
	/// </summary>
	public void line_arragement_for_remove_node(PowerNetworkStructures.Node node)
	{
		this._tmp_nodes.Clear();
		for (int i = 0; i < node.conns.Count; i++)
		{
			this._tmp_nodes.Add(node.conns[i]);
		}
		Vector3 powerPoint = this.nodePool[node.id].powerPoint;
		// This zeroed point is what the neighbours' re-runs measure against. Any line to this node
		// that survives is removed in the loop below, and the real point is restored afterwards.
		this.nodePool[node.id].powerPoint = Vector3.zero;  // 用于标记节点正在删除
		for (int i = 0; i < this._tmp_nodes.Count; i++)
		{
			this.line_arragement_for_add_node(this._tmp_nodes[i]);
		}
		for (int i = 0; i < node.lines.Count; i++)
		{
			node.lines[i].lines.Remove(node);
		}
		node.lines.Clear();
		this.nodePool[node.id].powerPoint = powerPoint;
		this._tmp_nodes.Clear();
	}

	/// <summary>
	/// Recursive flood fill over conns. Neighbours are handled in blocks of 30: all unflagged ones
	/// in a block are flagged and recorded in a bitmask before any recursion, so deeper calls do
	/// not visit them again. Example: 45 neighbours are handled as blocks 0-29 and 30-44. Recursion
	/// depth grows with the longest path found.
	/// </summary>
	private void node_dfs(PowerNetworkStructures.Node n)
	{
		n.flag = true;
		int count = n.conns.Count;
		int unvisitedMask = 0;
		for (int i = 0; i < count; i += 30)
		{
			unvisitedMask = 0;
			for (int j = 0; j < 30; j++)
			{
				int index = i + j;
				if (index >= count)
				{
					break;
				}
				if (!n.conns[index].flag)
				{
					// The block size of 30 keeps each bit below the sign bit of an int.
					unvisitedMask |= 1 << j;
				}
				n.conns[index].flag = true;
			}
			for (int k = 0; k < 30; k++)
			{
				int index = i + k;
				if (index >= count)
				{
					break;
				}
				if ((unvisitedMask & (1 << k)) > 0)
				{
					this.node_dfs(n.conns[index]);
				}
			}
		}
	}

	/// <summary>
	/// Resets flag on every node in the list; node_dfs needs all flags false before it starts.
	/// </summary>
	private void clear_node_flags(List<PowerNetworkStructures.Node> l)
	{
		foreach (PowerNetworkStructures.Node node in l)
		{
			node.flag = false;
		}
	}

	/// <summary>
	/// Merges b into a with one forward cursor j, skipping equal values. Both lists must be
	/// ascending because j never moves back. Example: a [2,5] and b [1,5,7] give [1,2,5,7].
	/// </summary>
	private void list_sorted_merge(List<int> a, List<int> b)
	{
		int count = b.Count;
		int j = 0;
		for (int i = 0; i < count; i++)
		{
			int countA = a.Count;
			int value = b[i];
			bool found = false;
			while (j < countA)
			{
				if (a[j] == value)
				{
					found = true;
					break;
				}
				if (a[j] > value)
				{
					a.Insert(j, value);
					found = true;
					break;
				}
				j++;
			}
			if (!found)
			{
				a.Add(value);
				j = a.Count;
			}
		}
	}

	/// <summary>
	/// Same single-cursor merge as the int version, ordered and de-duplicated by node id.
	/// </summary>
	private void list_sorted_merge(List<PowerNetworkStructures.Node> a, List<PowerNetworkStructures.Node> b)
	{
		int count = b.Count;
		int j = 0;
		for (int i = 0; i < count; i++)
		{
			PowerNetworkStructures.Node node = b[i];
			int countA = a.Count;
			bool found = false;
			while (j < countA)
			{
				if (a[j].id == node.id)
				{
					found = true;
					break;
				}
				if (a[j].id > node.id)
				{
					a.Insert(j, node);
					found = true;
					break;
				}
				j++;
			}
			if (!found)
			{
				a.Add(node);
				j = a.Count;
			}
		}
	}

	/// <summary>
	/// Linear insertion that keeps the list ascending and free of duplicates; adding a value
	/// already present does nothing.
	/// </summary>
	private void list_sorted_add(List<int> l, int n)
	{
		int count = l.Count;
		bool found = false;
		for (int i = 0; i < count; i++)
		{
			if (l[i] == n)
			{
				found = true;
				break;
			}
			if (l[i] > n)
			{
				l.Insert(i, n);
				found = true;
				break;
			}
		}
		if (!found)
		{
			l.Add(n);
		}
	}

	/// <summary>
	/// Same as the int version, keyed on node id.
	/// </summary>
	private void list_sorted_add(List<PowerNetworkStructures.Node> l, PowerNetworkStructures.Node n) // 插入Node
	{
		int count = l.Count;
		bool found = false;
		for (int i = 0; i < count; i++)
		{
			if (l[i].id == n.id)
			{
				found = true;
				break;
			}
			if (l[i].id > n.id)
			{
				l.Insert(i, n);
				found = true;
				break;
			}
		}
		if (!found)
		{
			l.Add(n);
		}
	}

	/// <summary>
	/// Adds this planet's gamma receivers' requested energy to the star's sphere for the current
	/// tick. The sphere is created when receivers exist and none is there yet; on that call
	/// radiusRatio was already computed as 0.
	/// </summary>
	public void RequestDysonSpherePower()
	{
		this.dysonSphere      = this.factory.gameData.dysonSpheres[this.planet.star.index];
		// transmitRate is the share left after the history's solar energy loss rate.
		float transmitRate    = 1f - GameMain.history.solarEnergyLossRate;
		float radiusRatio     = (this.dysonSphere != null) ? ((float)(this.dysonSphere.grossRadius / (this.planet.sunDistance * 40000.0))) : 0f;
		Vector3 sunDirection  = this.planet.runtimeLocalSunDirection.normalized;
		long energyReq        = 0L;
		bool hasReceiver      = false;
		for (int i = 1; i < this.genCursor; i++)
		{
			if (this.genPool[i].gamma)
			{
				energyReq += this.genPool[i].EnergyCap_Gamma_Req(sunDirection.x, sunDirection.y, sunDirection.z, radiusRatio, transmitRate);
				hasReceiver = true;
			}
		}
		if (this.dysonSphere == null & hasReceiver)
		{
			this.dysonSphere = this.factory.CheckOrCreateDysonSphere();
		}
		if (this.dysonSphere != null)
		{
			this.dysonSphere.energyReqCurrentTick += energyReq;
		}
	}


	#region TickMethods
	/// <summary>
	/// Advances every live network by one tick. isActive controls consumer sign updates and gamma
	/// sign updates, and isMultithreadMode takes the player position from multithreadPlayerPos.
	/// </summary>
	public void GameTick(
		long time, bool isActive, 
		bool isMultithreadMode = false)
	{
		FactoryProductionStat statistics = GameMain.statistics.production.factoryStatPool[this.factory.index];
		int[] productRegister            = statistics.productRegister;
		int[] consumeRegister            = statistics.consumeRegister;
		long powerGenRegister            = 0L;
		long powerConRegister            = 0L;
		long powerDisRegister            = 0L;
		long powerChaRegister            = 0L;
		long powerEngMultiplyOnStat      = 0L;
		// One tick is 1/60 of a second for animation stepping.
		float dt                         = 0.0166666675f;
		PlanetData planet                = this.factory.planet;
		float windStrength               = planet.windStrength;
		float luminosity                 = planet.luminosity;
		Vector3 sunDirection             = planet.runtimeLocalSunDirection.normalized;
		AnimData[] entityAnimPool        = this.factory.entityAnimPool;
		SignData[] entitySignPool        = this.factory.entitySignPool;
		// Kept at netPool's length so both arrays can be indexed by any network id.
		if (this.networkServes == null || this.networkServes.Length != this.netPool.Length)
		{
			this.networkServes           = new float[this.netPool.Length];
		}
		if (this.networkGenerates == null || this.networkGenerates.Length != this.netPool.Length)
		{
			this.networkGenerates        = new float[this.netPool.Length];
		}
		bool useIonLayer                 = GameMain.history.useIonLayer;
		bool everyTenTicks               = time % 10L == 0L;
		// Generator and exchanger capacities per subId are summed again from zero each tick.
		Array.Clear(this.currentGeneratorCapacities,
					0,
					this.currentGeneratorCapacities.Length
		);

		Player mainPlayer                = GameMain.mainPlayer;
		Vector3 playerPos                = Vector3.zero;
		float mechaChargeDemand          = 0f;
		// The mecha counts as wanting charge only when it is alive and its core is not full, and
		// only while the player stands on this planet.
		bool isPlayerHolding             = mainPlayer.mecha.coreEnergyCap - mainPlayer.mecha.coreEnergy > 0.0 && mainPlayer.isAlive;
		// 玩家当前所在星球等于该星球，则进行充电
		if (isPlayerHolding && mainPlayer.planetId == planet.id)
		{
			playerPos                    = (isMultithreadMode) ? this.multithreadPlayerPos : mainPlayer.position;
			isPlayerHolding              = true;
		}
		else
		{
			isPlayerHolding              = false;
		}
		lock (mainPlayer.mecha)
		{
			// Demand = clamp01((1 - energy/cap)*10)^0.75. Example: a core at 95% gives 0.5^0.75 ≈
			// 0.59, and any core at 90% or less gives 1. The mecha is locked because other ticks
			// change it.
			mechaChargeDemand            = Mathf.Pow(Mathf.Clamp01(((float)(1.0 - mainPlayer.mecha.coreEnergy / mainPlayer.mecha.coreEnergyCap)) * 10f), 0.75f);
		}
		float energyRespCoef             = (this.dysonSphere != null) ? this.dysonSphere.energyRespCoef : 0f;
		// Photovoltaic refresh period in ticks = min(|rotationPeriod|, |orbitalPeriod|)*60/2160,
		// clamped to 1..60, and 60 for tidally locked planets. Example: a minimum period of 1080
		// gives 30 ticks.
		int pvUpdatePeriod               = (int)((float)Math.Min(Math.Abs(this.factory.planet.rotationPeriod), Math.Abs(this.factory.planet.orbitalPeriod)) * 60f / 2160f);
		if (pvUpdatePeriod < 1)
		{
			pvUpdatePeriod               = 1;
		}
		else if (pvUpdatePeriod > 60)
		{
			pvUpdatePeriod               = 60;
		}
		if (this.factory.planet.singularity == EPlanetSingularity.TidalLocked)
		{
			pvUpdatePeriod               = 60;
		}
		// The first three game ticks always refresh, so photovoltaic capacity is never read before
		// it is computed.
		bool ifGenAreaDistUpdate         = time % pvUpdatePeriod == 0L || GameMain.onceGameTick < 3L; // 光伏发电每多少tick进行一次计算
		// A gamma generator gets its gammaTick when (index + time%90) is a multiple of 90, once
		// every 90 ticks and staggered by index. Example: index 7 fires when time%90 is 83.
		int gammaTickOffset              = (int)(time % 90L);
		EntityData[] entPool             = this.factory.entityPool;
		// Network 0 is skipped, so unconnected consumers receive nothing.
		for (int netId = 1; netId < this.netCursor; netId++)
		{
			PowerNetwork net = this.netPool[netId];
			if (net != null && net.id == netId)
			{
				List<int> refConsumers = net.consumers;
				int refConsumerCount   = refConsumers.Count;
				long requiredEnergyNet = 0L;
                //--------------------------------------//
                #region 第一步 计算活跃消费者总需求
                #region 计算基站上的消费者的能量需求
                for (int j = 0; j < refConsumerCount; j++)
				{
					// Each consumer's requiredEnergy is read as its component left it; this loop
					// only sums it.
					long refReq                 = this.consumerPool[refConsumers[j]].requiredEnergy;
					requiredEnergyNet         += refReq;
					powerConRegister          += refReq;
				}
				#endregion
				#region 带能基站对于玩家机甲的充电需求
				foreach (PowerNetworkStructures.Node node in net.nodes)
				{
					int nodeId = node.id;
					// 充电基站
					if (this.nodePool[nodeId].id == nodeId && this.nodePool[nodeId].isCharger)
					{
						long chargerReq;
						// Only chargers with cover radius up to 20 vary their demand with the
						// player; larger ones stay at idle.
						if (this.nodePool[nodeId].coverRadius <= 20f)
						{
							double chargeRatio = 0.0;
							if (isPlayerHolding)
							{
								float dx = this.nodePool[nodeId].powerPoint.x * 0.988f - playerPos.x;
								float dy = this.nodePool[nodeId].powerPoint.y * 0.988f - playerPos.y;
								float dz = this.nodePool[nodeId].powerPoint.z * 0.988f - playerPos.z;
								float chargeRadius = this.nodePool[nodeId].coverRadius;
								// Chargers with a cover radius below 9 reach 2.01 units further
								// than their cover.
								if (chargeRadius < 9f)
								{
									chargeRadius += 2.01f;
								}
								else if (chargeRadius > 20f)
								{
									chargeRadius += 0.5f;
								}
								float sqrDist = dx * dx + dy * dy + dz * dz;
								float sqrRadius = chargeRadius * chargeRadius;
								if (sqrDist <= sqrRadius)
								{
									double netConsumerRatio  = net.consumerRatio;
									// distFactor = (R² - d²)/(3R), capped at 1. Example: R 10 and
									// d 9 give 19/30 ≈ 0.63, and d 0 gives 1.
									float distFactor         = (sqrRadius - sqrDist) / (3f * chargeRadius);
									if (distFactor > 1f)
									{
										distFactor           = 1f;
									}
									// consumerRatio here still holds the previous tick's value, so
									// a short network also lowers charging demand on the next
									// tick.
									chargeRatio              = mechaChargeDemand * netConsumerRatio * netConsumerRatio * distFactor;
								}
							}
							// Blends idle and work energy by chargeRatio; chargeRatio 0 gives
							// idle.
							double targetReq                 = (double)this.nodePool[nodeId].idleEnergyPerTick * (1.0 - chargeRatio) + (double)this.nodePool[nodeId].workEnergyPerTick * chargeRatio;
							if (this.nodePool[nodeId].requiredEnergy < this.nodePool[nodeId].idleEnergyPerTick)
							{
								this.nodePool[nodeId].requiredEnergy = this.nodePool[nodeId].idleEnergyPerTick;
							}
							// Rises 2% of the way per tick, rounding up, and falls 20% per tick,
							// truncating. Example: current 1000 and target 26000 give 0.02*26000 +
							// 0.98*1000 = 1500.
							if ((double)this.nodePool[nodeId].requiredEnergy < targetReq - 0.01)
							{
								targetReq                    = targetReq * 0.02 + (double)this.nodePool[nodeId].requiredEnergy * 0.98;
								this.nodePool[nodeId].requiredEnergy = (int)(targetReq + 0.9999);
							}
							else if ((double)this.nodePool[nodeId].requiredEnergy > targetReq + 0.01)
							{
								targetReq                    = targetReq * 0.2 + (double)this.nodePool[nodeId].requiredEnergy * 0.8;
								this.nodePool[nodeId].requiredEnergy = (int)targetReq;
							}
						}
						else
						{
							this.nodePool[nodeId].requiredEnergy = this.nodePool[nodeId].idleEnergyPerTick;
						}
						chargerReq = this.nodePool[nodeId].requiredEnergy;
						requiredEnergyNet += chargerReq;
						powerConRegister += chargerReq;
					}
				}
				#endregion
				#endregion
				long energyCapTotal              = 0L;
				#region 能量交换器
				List<int> refExchangers = net.exchangers;
				int exchangeCount = refExchangers.Count;
				long exchangeInputTotal          = 0L;
				long exchangeOutputTotal         = 0L;
				int ind                          = 0;
				long outputCapsTotal             = 0L;
				long inputCapsTotal              = 0L;
				bool exchangerIsFull             = false;
				bool exchangerIsEmpty            = false;
				// Exchangers in neither the full state (>= 1) nor the empty state (<= -1) have
				// their per-tick caps and energy zeroed.
				for (int j = 0; j < exchangeCount; j++)
				{
					ind = refExchangers[j];
					this.excPool[ind].StateUpdate();
					this.excPool[ind].BeltUpdate(this.factory);
					exchangerIsFull              = this.excPool[ind].state >= 1f;
					exchangerIsEmpty             = this.excPool[ind].state <= -1f;
					if (!exchangerIsFull && !exchangerIsEmpty)
					{
						this.excPool[ind].capsCurrentTick = 0L;
						this.excPool[ind].currEnergyPerTick = 0L;
					}
					int entityId                 = this.excPool[ind].entityId;
					// Maps state -1..1 onto 0..working_length, capped at 3.99.
					float animTime               = (this.excPool[ind].state + 1.0f) * entityAnimPool[entityId].working_length * 0.5f;
					if (animTime >= 3.99f)
					{
						animTime                 = 3.99f;
					}
					entityAnimPool[entityId].time  = animTime;
					entityAnimPool[entityId].state = 0U;
					entityAnimPool[entityId].power = this.excPool[ind].currPoolEnergy / (float)this.excPool[ind].maxPoolEnergy;
					if (exchangerIsEmpty)
					{
						long curOutputCaps          = this.excPool[ind].OutputCaps();
						outputCapsTotal            += curOutputCaps;
						// Assignment rather than addition is enough here, because energyCapTotal
						// is still 0 before exchangers and generators only add to it later.
						energyCapTotal              = outputCapsTotal;
						this.currentGeneratorCapacities[this.excPool[ind].subId] += curOutputCaps;
					}
					else if (exchangerIsFull)
					{
						inputCapsTotal             += this.excPool[ind].InputCaps(); // 当前输入功率
					}
				}

				#endregion
				List<int> refGenerators = net.generators;
				int genCount = refGenerators.Count;
				int indgen = 0;
				long energeCapGen = 0L;
				#region 计算电站输出
				for (int i = 0; i < genCount; i++)
				{
					indgen               = refGenerators[i];
					// Each generator kind computes its capacity for this tick; photovoltaic units
					// reuse capacityCurrentTick between refreshes.
					if (this.genPool[indgen].wind) // 如果是风电站，就用风场强度代入
					{
						energeCapGen     = this.genPool[indgen].EnergyCap_Wind(windStrength);
						energyCapTotal  += energeCapGen;
					}
					else if (this.genPool[indgen].photovoltaic) // 光伏发电也需要检测
					{
						if (ifGenAreaDistUpdate)
						{
							energeCapGen = this.genPool[indgen].EnergyCap_PV(sunDirection.x, sunDirection.y, sunDirection.z, luminosity);
							energyCapTotal+= energeCapGen;
						}
						else
						{
							energeCapGen = this.genPool[indgen].capacityCurrentTick;
							energyCapTotal+= energeCapGen;
						}
					}
					else if (this.genPool[indgen].gamma)
					{
						energeCapGen     = this.genPool[indgen].EnergyCap_Gamma(energyRespCoef);
						energyCapTotal  += energeCapGen;
					}
					else if (this.genPool[indgen].geothermal)
					{
						energeCapGen     = this.genPool[indgen].EnergyCap_GTH();
						energyCapTotal  += energeCapGen;
					}
					else
					{
						energeCapGen     = this.genPool[indgen].EnergyCap_Fuel();
						energyCapTotal  += energeCapGen;
						ref SignData sign = ref entitySignPool[this.genPool[indgen].entityId];
						// Sign type depends only on whether fuel capacity exceeds 30.
						sign.signType    = ((energeCapGen > 30L) ? 0U : 8U);
					}
					this.currentGeneratorCapacities[this.genPool[indgen].subId] += energeCapGen;
				}
				#endregion
				// Exchanger output is left out of the generation statistic.
				powerGenRegister                 += energyCapTotal - outputCapsTotal;
				// A positive value is surplus and a negative one is shortfall, before storage and
				// exchangers.
				long EnergyAdded2Grid            = energyCapTotal - requiredEnergyNet;
                //--------------------------------------//
                #region 第二步 能量输出
                long exportedEnergy      = 0L;
				// exportDemandRatio is capped at 1 and reset to 0 every tick, so it has to be set
				// again before each tick to keep exporting. Example: surplus 1000 at ratio 0.25
				// exports 250, leaving 750 and adding 250 to demand.
				if (EnergyAdded2Grid > 0L && net.exportDemandRatio > 0.0)
				{
					if (net.exportDemandRatio > 1.0)
					{
						net.exportDemandRatio= 1.0;
					}
					exportedEnergy           = (long)((double)EnergyAdded2Grid * net.exportDemandRatio + 0.5);
					EnergyAdded2Grid        -= exportedEnergy;
					requiredEnergyNet       += exportedEnergy;
				}
				net.exportDemandRatio        = 0.0;
				#endregion
                //--------------------------------------//
                #region 第三步 蓄电池充放电
                net.energyStored              = 0L;
				// Surplus charges accumulators in list order, each up to its InputCap, until the
				// surplus runs out; a shortfall drains them in list order up to OutputCap.
				// realAcuOutput holds what was charged, accOutputTotal what was drained.
				List<int> refAccumulators= net.accumulators;
				int accCount = refAccumulators.Count;
				long realAcuOutput       = 0L;
				long accOutputTotal      = 0L;
				int tmpAccInd            = 0;
				if (EnergyAdded2Grid >= 0L)
				{
					for (int j = 0; j < accCount; j++)
					{
						tmpAccInd         = refAccumulators[j];
						this.accPool[tmpAccInd].curPower = 0L;
						long curAccInput  = this.accPool[tmpAccInd].InputCap();
						if (curAccInput > 0L)
						{
							curAccInput   = ((curAccInput < EnergyAdded2Grid) ? curAccInput : EnergyAdded2Grid);
							
							this.accPool[tmpAccInd].curEnergy += curAccInput;
							this.accPool[tmpAccInd].curPower   = curAccInput;
							EnergyAdded2Grid-= curAccInput;
							realAcuOutput  += curAccInput;
							powerChaRegister+= curAccInput;
						}
						net.energyStored += this.accPool[tmpAccInd].curEnergy;

						int accEntityId  = this.accPool[tmpAccInd].entityId;
						// Animation state 1 marks a charging pass and 2 a discharging pass, both
						// only while the accumulator holds energy.
						entityAnimPool[accEntityId].state = (this.accPool[tmpAccInd].curEnergy > 0L) ? 1U : 0U;
						entityAnimPool[accEntityId].power = (float)((double)this.accPool[tmpAccInd].curEnergy / (double)this.accPool[tmpAccInd].maxEnergy);
					}
				}
				else
				{
					long leavingEnergy = -EnergyAdded2Grid;
					for (int j = 0; j < accCount; j++)
					{
						tmpAccInd         = refAccumulators[j];
						this.accPool[tmpAccInd].curPower = 0L;
						long curAccOut    = this.accPool[tmpAccInd].OutputCap();
						if (curAccOut > 0L)
						{
							curAccOut     = ((curAccOut < leavingEnergy) ? curAccOut : leavingEnergy);
							this.accPool[tmpAccInd].curEnergy-= curAccOut;
							this.accPool[tmpAccInd].curPower  = -curAccOut;
							leavingEnergy-= curAccOut;
							accOutputTotal+= curAccOut;
							powerDisRegister+= curAccOut;
						}
						net.energyStored += this.accPool[tmpAccInd].curEnergy;

						int accEntityId  = this.accPool[tmpAccInd].entityId;
						entityAnimPool[accEntityId].state = ((this.accPool[tmpAccInd].curEnergy > 0L) ? 2U : 0U);
						entityAnimPool[accEntityId].power = (float)((double)this.accPool[tmpAccInd].curEnergy / (double)this.accPool[tmpAccInd].maxEnergy);
					}
				}
				#endregion
				#region 能量交换器充放电
				// The ratio is negative when the grid is short, which skips every input below.
				// Example: 300 left over against 1200 of input caps gives 0.25, so an exchanger
				// with caps 600 asks for 150.
				double inputRatio                = ((EnergyAdded2Grid < inputCapsTotal) ? ((double)EnergyAdded2Grid / (double)inputCapsTotal) : 1.0);
				for (int j = 0; j < exchangeCount; j++)
				{
					ind                          = refExchangers[j];
					exchangerIsFull              = this.excPool[ind].state >= 1f;
					if (exchangerIsFull && inputRatio >= 0.0)
					{
						// Adding 0.99999 before truncating rounds up, so a tiny positive share
						// still asks for 1.
						long inputReq            = (long)(inputRatio * (double)this.excPool[ind].capsCurrentTick + 0.99999);
						long inputEnergy         = ((EnergyAdded2Grid < inputReq) ? EnergyAdded2Grid : inputReq);
						long inputUsed           = this.excPool[ind].InputUpdate(inputEnergy, entityAnimPool, productRegister, consumeRegister);
						EnergyAdded2Grid        -= inputUsed;
						exchangeInputTotal      += inputUsed;
						powerChaRegister        += inputUsed;
					}
					else
					{
						this.excPool[ind].currEnergyPerTick = 0L;
					}
				}
				// Budget that outputting exchangers draw on first and generators draw on
				// afterwards. When capacity covers demand plus exchanger input, the budget is
				// demand + charging + exchanger input, otherwise capacity + charging + exchanger
				// input. Example: capacity 1000, demand 600 and charging 100 give 700.
				long remainingSupply             = ((energyCapTotal < requiredEnergyNet + exchangeInputTotal) ? (energyCapTotal + realAcuOutput + exchangeInputTotal) : (requiredEnergyNet + realAcuOutput + exchangeInputTotal));
				double outputRatio               = ((remainingSupply < outputCapsTotal) ? ((double)remainingSupply / (double)outputCapsTotal) : 1.0);
				for (int j = 0; j < exchangeCount; j++)
				{
					ind                          = refExchangers[j];
					exchangerIsEmpty             = this.excPool[ind].state <= -1f;
					if (exchangerIsEmpty)
					{
						long outputReq           = (long)(outputRatio * (double)this.excPool[ind].capsCurrentTick + 0.99999);
						long outputEnergy        = ((remainingSupply < outputReq) ? remainingSupply : outputReq);
						long outputDone          = this.excPool[ind].OutputUpdate(outputEnergy, entityAnimPool, productRegister, consumeRegister);
						exchangeOutputTotal     += outputDone;
						powerDisRegister        += outputDone;
						remainingSupply         -= outputDone;
					}
				}
				#endregion
				// Reported capacity leaves out exchanger output, and reported demand leaves out
				// the exported share.
				net.energyCapacity               = energyCapTotal - outputCapsTotal;
				net.energyRequired               = requiredEnergyNet - exportedEnergy;
				net.energyExport                 = exportedEnergy;
				net.energyServed                 = ((energyCapTotal + accOutputTotal < requiredEnergyNet) ? (energyCapTotal + accOutputTotal) : requiredEnergyNet);
				net.energyAccumulated            = realAcuOutput - accOutputTotal;
				net.energyExchanged              = exchangeInputTotal - exchangeOutputTotal;
				net.energyExchangedInputTotal    = exchangeInputTotal;
				net.energyExchangedOutputTotal   = exchangeOutputTotal;
				#region 行星护盾充能
				// Exported energy goes into the planet shield, with the recharge rate given per
				// second as 60 times the per-tick amount.
				if (exportedEnergy > 0L)
				{
					PlanetATField planetATField  = this.factory.planetATField;
					planetATField.energy         = planetATField.energy + exportedEnergy;
					planetATField.atFieldRechargeCurrent = exportedEnergy * 60L;
				}
				#endregion
				// From here on, drained accumulator energy counts as supply and charged energy as
				// demand for the ratios.
				energyCapTotal                  += accOutputTotal;
				requiredEnergyNet               += realAcuOutput;
				powerEngMultiplyOnStat          += ((energyCapTotal >= requiredEnergyNet) ? (net.energyRequired + exportedEnergy) : energyCapTotal);
                //--------------------------------------//
                #region 第四步 发电机出力分配
                long excOutputSurplus            = ((exchangeOutputTotal - requiredEnergyNet > 0L) ? (exchangeOutputTotal - requiredEnergyNet) : 0L);
				// Example: supply 800 against demand 1000 gives consumers 0.8.
				double consumerRatio             = ((energyCapTotal < requiredEnergyNet) ? ((double)energyCapTotal / (double)requiredEnergyNet) : 1.0);
				requiredEnergyNet               += exchangeInputTotal - excOutputSurplus;
				energyCapTotal                  -= exchangeOutputTotal;
				// When oversupplied, every generator is loaded at demand/capacity; otherwise at 1.
				double generaterRatio            = ((energyCapTotal > requiredEnergyNet) ? (requiredEnergyNet / (double)energyCapTotal) : 1.0);
				net.consumerRatio                = consumerRatio;
				net.generaterRatio               = generaterRatio;
				// Both published ratios drop to 0 when the network has no capacity, no stored
				// energy and no exchanger output.
				float servesRatio                = ((energyCapTotal <= 0L && net.energyStored <= 0L && exchangeOutputTotal <= 0L) ? 0f : ((float)consumerRatio));
				float generatesRatio             = ((energyCapTotal <= 0L && net.energyStored <= 0L && exchangeOutputTotal <= 0L) ? 0f : ((float)generaterRatio));
				this.networkServes[netId]        = servesRatio;
				this.networkGenerates[netId]     = generatesRatio;

				float animPower = 0f;
				for (int k = 0; k < genCount; k++)
				{
					indgen = refGenerators[k];
					long currentEnergySum = 0L;
					float animSpeed = 1f;
					bool isFuelGen = !this.genPool[indgen].wind && !this.genPool[indgen].photovoltaic && !this.genPool[indgen].gamma && !this.genPool[indgen].geothermal;
					if (isFuelGen)
					{
						ref PowerGeneratorComponent fuelGen = ref this.genPool[indgen];
						// Marks a fuel generator active only when there is a budget and it has
						// capacity this tick.
						fuelGen.currentStrength = ((remainingSupply > 0L && this.genPool[indgen].capacityCurrentTick > 0L) ? 1 : 0);
					}
					// Generators with a nonzero productId get no energy share here.
					if (remainingSupply > 0L && this.genPool[indgen].productId == 0) // 机器能量供给
					{
						// Each generator takes ceil(ratio * capacity) from the shared budget in
						// list order, so the last ones may get less.
						long genReq = (long)(generaterRatio * (double)this.genPool[indgen].capacityCurrentTick + 0.99999);
						currentEnergySum  = ((remainingSupply < genReq) ? remainingSupply : genReq);
						if (currentEnergySum > 0L)
						{
							remainingSupply -= currentEnergySum;
							if (isFuelGen)
							{
								// Fuel is burned only for energy actually assigned.
								this.genPool[indgen].GenEnergyByFuel(currentEnergySum, consumeRegister);
								animSpeed = 2f; // speed
							}
						}
					}
					this.genPool[indgen].generateCurrentTick = currentEnergySum;
					int entityId = this.genPool[indgen].entityId;
					if (this.genPool[indgen].wind)
					{
						animSpeed = 0.7f;
						ref AnimData windAnim = ref entityAnimPool[entityId];
						uint windState        = ((entityAnimPool[entityId].power > kOffPower || currentEnergySum > 0L) ? 1U : 0U);
						windAnim.Step2(windState, dt, windStrength, animSpeed);
					}
					else if (this.genPool[indgen].gamma)
					{
						bool gammaTick = (indgen + gammaTickOffset) % 90 == 0;
						this.genPool[indgen].GameTick_Gamma(useIonLayer, everyTenTicks, gammaTick, this.factory, productRegister, consumeRegister);
						entityAnimPool[entityId].time += dt;
						if (entityAnimPool[entityId].time > 1f)
						{
							entityAnimPool[entityId].time--;
						}
						entityAnimPool[entityId].power = (float)((double)this.genPool[indgen].capacityCurrentTick / (double)this.genPool[indgen].genEnergyPerTick);
						ref AnimData gammaAnim         = ref entityAnimPool[entityId];
						// Bit 2 is set when a product is present and bit 1 when catalyst is
						// loaded, giving a state of 0-3.
						gammaAnim.state                = (uint)(((this.genPool[indgen].productId > 0) ? 2 : 0) + ((this.genPool[indgen].catalystPoint > 0) ? 1 : 0));
						ref AnimData gammaAnim2        = ref entityAnimPool[entityId];
						// Eases working_length 1% per tick toward 1 while catalyst is loaded, and
						// toward 0 otherwise.
						gammaAnim2.working_length      = entityAnimPool[entityId].working_length * 0.99f + ((this.genPool[indgen].catalystPoint > 0) ? 0.01f : 0f);
						if (isActive)
						{
							if (this.genPool[indgen].productCount >= 20f)
							{
								entitySignPool[entityId].signType = 6U;
							}
							else
							{
								entitySignPool[entityId].signType = 0U;
							}
						}
					}
					else if (this.genPool[indgen].fuelMask > 1)
					{
						// Eases animation power 2% per tick toward 1 while generating and toward 0
						// otherwise.
						animPower = (float)((double)entityAnimPool[entityId].power * 0.98 + 0.02 * ((currentEnergySum > 0L) ? 1 : 0));
						if (currentEnergySum > 0L && animPower < 0f)
						{
							animPower = 0f;
						}
						ref AnimData fuelAnim        = ref entityAnimPool[entityId];
						uint fuelState               = ((entityAnimPool[entityId].power > kOffPower || currentEnergySum > 0L) ? 1U : 0U);
						fuelAnim.Step2(fuelState, dt, animPower, animSpeed);
					}
					else if (this.genPool[indgen].geothermal)
					{
						// Warmup is clamped to [0,1]; at the 1/360 speed set on creation and
						// import it fills in 360 ticks.
						float warmup                 = this.genPool[indgen].warmup + this.genPool[indgen].warmupSpeed;
						ref PowerGeneratorComponent geoGen = ref this.genPool[indgen];
						geoGen.warmup                = ((warmup > 1f) ? 1f : ((warmup < 0f) ? 0f : warmup));
						ref AnimData geoAnim         = ref entityAnimPool[entityId];
						geoAnim.state                = (uint)((currentEnergySum > 0L) ? 1 : 0);
						entityAnimPool[entityId].Step(entityAnimPool[entityId].state, dt, 2f, 0f);
						entityAnimPool[entityId].working_length = this.genPool[indgen].warmup;
						if (currentEnergySum > 0L)
						{
							if (entityAnimPool[entityId].power < 1f)
							{
								// A step of dt/6 moves power from 0 to 1 in 360 ticks.
								entityAnimPool[entityId].power = entityAnimPool[entityId].power + dt / 6f;
							}
						}
						else if (entityAnimPool[entityId].power > 0f)
						{
							entityAnimPool[entityId].power = entityAnimPool[entityId].power - dt / 6f;
						}
						// Phase advances by π·dt/8 per tick and wraps at 2π, a cycle of 960 ticks.
						entityAnimPool[entityId].prepare_length = entityAnimPool[entityId].prepare_length + 3.14159274f * dt / 8f;
						if (entityAnimPool[entityId].prepare_length > 6.28318548f)
						{
							entityAnimPool[entityId].prepare_length = entityAnimPool[entityId].prepare_length - 6.28318548f;
						}
					}
					else
					{
						// Eases toward the fraction of genEnergyPerTick delivered, with a floor of
						// 0.2 while anything is generated.
						animPower = (float)((double)entityAnimPool[entityId].power * 0.98 + 0.02 * (double)currentEnergySum / (double)this.genPool[indgen].genEnergyPerTick);
						if (currentEnergySum > 0L && animPower < 0.2f)
						{
							animPower = 0.2f;
						}
						ref AnimData genAnim            = ref entityAnimPool[entityId];
						uint genState                   = ((entityAnimPool[entityId].power > kOffPower || currentEnergySum > 0L) ? 1U : 0U);
						genAnim.Step2(genState, dt, animPower, animSpeed);
					}
				}
                #endregion
            }
        }
		// Per-tick registers are overwritten, while energyConsumption accumulates across ticks.
		lock (statistics)
		{
			statistics.powerGenRegister = powerGenRegister;
			statistics.powerConRegister = powerConRegister;
			statistics.powerDisRegister = powerDisRegister;
			statistics.powerChaRegister = powerChaRegister;
			statistics.energyConsumption += powerEngMultiplyOnStat;
		}
		if (isActive)
		{
			for (int netId = 0; netId < this.netCursor; netId++)
			{
				PowerNetwork net = this.netPool[netId];
				if (net != null && net.id == netId)
				{
					List<int> consumers  = net.consumers;
					int consumers_size   = consumers.Count;
					// Consumer sign types follow the network: network 0 gives 1, a ratio below 0.1
					// gives 2, below 0.5 gives 3, and otherwise 0.
					if (netId == 0)
					{
						for (int j = 0; j < consumers_size; j++)
						{
							entitySignPool[this.consumerPool[consumers[j]].entityId].signType= 1U;
						}
					}
					else if (net.consumerRatio < 0.10000000149011612)
					{
						for (int k = 0; k < consumers_size; k++)
						{
							entitySignPool[this.consumerPool[consumers[k]].entityId].signType= 2U;
						}
					}
					else if (net.consumerRatio < 0.5)
					{
						for (int l = 0; l < consumers_size; l++)
						{
							entitySignPool[this.consumerPool[consumers[l]].entityId].signType= 3U;
						}
					}
					else
					{
						for (int m = 0; m < consumers_size; m++)
						{
							entitySignPool[this.consumerPool[consumers[m]].entityId].signType= 0U;
						}
					}
				}
			}
		}
		for (int nodeId = 1; nodeId < this.nodeCursor; nodeId++)
		{
			if (this.nodePool[nodeId].id == nodeId)
			{
				int nodeEntityId         = this.nodePool[nodeId].entityId;
				int networkId            = this.nodePool[nodeId].networkId;
				if (this.nodePool[nodeId].isCharger)
				{
					// Reads the ratio this tick just published for the node's network.
					float nodeServes     = this.networkServes[networkId];
					int chargeEnergy     = this.nodePool[nodeId].requiredEnergy - this.nodePool[nodeId].idleEnergyPerTick;
					if (this.nodePool[nodeId].coverRadius < 20f)
					{
						entityAnimPool[nodeEntityId].StepPoweredClamped(nodeServes, dt, (chargeEnergy > 0) ? 2U : 1U);
					}
					else
					{
						entityAnimPool[nodeEntityId].StepPoweredClamped2(nodeServes, dt, (chargeEnergy > 0) ? 2U : 1U);
					}
					// The mecha receives the energy above idle scaled by the network's serve
					// ratio, capped at core capacity. Example: required 1500, idle 1000 and serves
					// 0.8 add 400.
					if (chargeEnergy > 0 && entityAnimPool[nodeEntityId].state == 2U)
					{
						lock (mainPlayer.mecha)
						{
							chargeEnergy = (int)((float)chargeEnergy * nodeServes);
							mainPlayer.mecha.coreEnergy += (double)chargeEnergy;
							mainPlayer.mecha.MarkEnergyChange(2, chargeEnergy);
							mainPlayer.mecha.AddChargerDevice(nodeEntityId);
							if (mainPlayer.mecha.coreEnergy > mainPlayer.mecha.coreEnergyCap)
							{
								mainPlayer.mecha.coreEnergy = mainPlayer.mecha.coreEnergyCap;
							}
						}
					}
				}
				else if (entPool[nodeEntityId].powerGenId == 0 && entPool[nodeEntityId].powerAccId == 0 && entPool[nodeEntityId].powerExcId == 0)
				{
					// Plain nodes, with no generator, accumulator or exchanger on their entity,
					// ease animation power 3% per tick toward the serve ratio.
					float nodeServes = this.networkServes[networkId];
					entityAnimPool[nodeEntityId].Step2(
						(nodeServes > kOffPower) ? 1U : 0U, dt, (float)((double)entityAnimPool[nodeEntityId].power * 0.97 + 0.03 * (double)nodeServes), 0.4f);
				}
			}
		}
	}
	#endregion

    // --------------------------------------
    public void SetExchangerBelt(int excId, int beltId, int slot, bool forOutput)
	{
		// Ignores slots outside 0-3, exchanger id 0, a freed exchanger slot and belt 0.
		if (slot < 0 || slot > 3)
		{
			return;
		}
		if (excId == 0)
		{
			return;
		}
		if (this.excPool[excId].id != excId)
		{
			return;
		}
		if (beltId == 0)
		{
			return;
		}
		this.excPool[excId].AlterBelt(slot, beltId, forOutput);
	}

	public void DisconnectToExchanger(int excId, int removingBeltId)
	{
		if (excId == 0)
		{
			return;
		}
		if (this.excPool[excId].id != excId)
		{
			return;
		}
		if (removingBeltId == 0)
		{
			return;
		}
		// Every slot holding the belt is cleared, so a belt attached to several slots is removed
		// from all of them.
		if (this.excPool[excId].belt0 == removingBeltId)
		{
			this.excPool[excId].AlterBelt(0, 0, false);
		}
		if (this.excPool[excId].belt1 == removingBeltId)
		{
			this.excPool[excId].AlterBelt(1, 0, false);
		}
		if (this.excPool[excId].belt2 == removingBeltId)
		{
			this.excPool[excId].AlterBelt(2, 0, false);
		}
		if (this.excPool[excId].belt3 == removingBeltId)
		{
			this.excPool[excId].AlterBelt(3, 0, false);
		}
	}

	// debug methods
	public void DebugGUI()
	{
		// The recycle stacks are passed with start 0 and their current height.
		DGUI.Pool("Nodes", this.nodePool, this.nodeCapacity, this.nodeCursor, this.nodeRecycle, 0, this.nodeRecycleCursor);
		DGUI.Pool("Generators", this.genPool, this.genCapacity, this.genCursor, this.genRecycle, 0, this.genRecycleCursor);
		DGUI.Pool("Consumers", this.consumerPool, this.consumerCapacity, this.consumerCursor, this.consumerRecycle, 0, this.consumerRecycleCursor);
		DGUI.Pool("Accumulators", this.accPool, this.accCapacity, this.accCursor, this.accRecycle, 0, this.accRecycleCursor);
		DGUI.Pool("ExChangers", this.excPool, this.excCapacity, this.excCursor, this.excRecycle, 0, this.excRecycleCursor);
		DGUI.Pool("Networks", this.netPool, this.netCapacity, this.netCursor, this.netRecycle, 0, this.netRecycleCursor);
	}

	/// <summary>
	/// Draws each link once per pair, from the lower id, with points pushed 1% outward from the
	/// origin. Links touching a generator are green, those touching an accumulator yellow, and the
	/// rest cyan; consumer plugs get red lines.
	/// </summary>
	public void DrawDebugLine()
	{
		for (int i = 1; i < this.netCursor; i++)
		{
			PowerNetwork net = this.netPool[i];
			if (net != null && net.id == i)
			{
				foreach (PowerNetworkStructures.Node node in net.nodes)
				{
					Vector3 from = new Vector3(node.x, node.y, node.z);
					from *= 1.01f;
					foreach (PowerNetworkStructures.Node node2 in node.conns)
					{
						if (node.id <= node2.id)
						{
							Vector3 to = new Vector3(node2.x, node2.y, node2.z);
							to *= 1.01f;
							if (node.genId > 0 || node2.genId > 0)
							{
								Debug.DrawLine(from, to, Color.green);
							}
							else if (node.accId > 0 || node2.accId > 0)
							{
								Debug.DrawLine(from, to, Color.yellow);
							}
							else
							{
								Debug.DrawLine(from, to, Color.cyan);
							}
						}
					}
					foreach (int consumerId in node.consumers)
					{
						Vector3 plugPos = this.consumerPool[consumerId].plugPos;
						plugPos *= 1.005f;
						Debug.DrawLine(from, plugPos, Color.red);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the value cached by the last CalculatePowerSystemWeight call, or 0 before any call.
	/// </summary>
	public int GetPowerSystemWeight()
	{
		return this.totalPowerSystemWeight;
	}

	/// <summary>
	/// Counts 1 per consumer and 20 per node, exchanger, generator and accumulator over network
	/// slots 1..netCursor-1. Example: 10 consumers, 3 nodes and 1 generator give 10+60+20 = 90.
	/// </summary>
	public int CalculatePowerSystemWeight()
	{
		this.totalPowerSystemWeight = 0;
		for (int i = 1; i < this.netCursor; i++)
		{
			PowerNetwork powerNetwork = this.netPool[i];
			this.totalPowerSystemWeight += powerNetwork.consumers.Count;
			this.totalPowerSystemWeight += powerNetwork.nodes.Count * 20;
			this.totalPowerSystemWeight += powerNetwork.exchangers.Count * 20;
			this.totalPowerSystemWeight += powerNetwork.generators.Count * 20;
			this.totalPowerSystemWeight += powerNetwork.accumulators.Count * 20;
		}
		return this.totalPowerSystemWeight;
	}

	/// <summary>
	/// Local offsets rotated by the entity rotation. CalculateGeothermalStrenth samples the eight
	/// entries from index 2 at once and twice their length, while the first two entries' offsets
	/// are not used there.
	/// </summary>
	public static Vector3[] gthDetectionPos = new Vector3[]
	{
		new Vector3(0f, 0f, -1f),
		new Vector3(0f, 0f, 1f),
		new Vector3(2f, 0f, 0f),
		new Vector3(-2f, 0f, 0f),
		new Vector3(0f, 0f, -2f),
		new Vector3(0f, 0f, 2f),
		new Vector3(1.414f, 0f, 1.414f),
		new Vector3(1.414f, 0f, -1.414f),
		new Vector3(-1.414f, 0f, 1.414f),
		new Vector3(-1.414f, 0f, -1.414f)
	};

	/// <summary>
	/// With waterItemId -1 and no ruin, strength is 1 plus weighted, clamped height terms. Each
	/// term is (196 - height) × 0.8 if positive or × 0.9 otherwise, clamped to [-0.9, 0.3]. Weights
	/// are 0.1 for the two centre samples, and 0.08 near and 0.02 far for the eight ring samples,
	/// so strength ranges from 0.1 to 1.3.
	/// </summary>
	public float CalculateGeothermalStrenth(Vector3 pos, Quaternion rot, int baseRuinId)
	{
		float strength = 0f;
		if (this.planet.waterItemId == -1 && baseRuinId == 0)
		{
			// Terrain data is built only for this query when the planet is neither loaded nor
			// loading, and unloaded again afterwards.
			bool tempLoaded = !this.planet.loaded && !this.planet.loading;
			if (tempLoaded)
			{
				this.planet.RegenerateRawDataTerrainOnlyImmediately();
			}
			for (int k = 0; k < PowerSystem.gthDetectionPos.Length; k++)
			{
				float heightDiff = (float)(196.0 - (double)this.planet.data.QueryModifiedHeight(pos));
				if (k < 2)
				{
					// Example: height 195 gives a difference of 1, scaled to 0.8, clamped to 0.3
					// and weighted to 0.03; height 200 gives -3.6, clamped to -0.9.
					strength += Mathf.Clamp(heightDiff * ((heightDiff > 0f) ? 0.8f : 0.9f), -0.9f, 0.3f) * PowerSystem.kOffPower;
				}
				else
				{
					heightDiff = (float)(196.0 - (double)this.planet.data.QueryModifiedHeight(pos + rot * PowerSystem.gthDetectionPos[k]));
					strength += Mathf.Clamp(heightDiff * ((heightDiff > 0f) ? 0.8f : 0.9f), -0.9f, 0.3f) * 0.08f;
					heightDiff = (float)(196.0 - (double)this.planet.data.QueryModifiedHeight(pos + rot * PowerSystem.gthDetectionPos[k] * 2f));
					strength += Mathf.Clamp(heightDiff * ((heightDiff > 0f) ? 0.8f : 0.9f), -0.9f, 0.3f) * 0.02f;
				}
			}
			strength += 1f;
			if (tempLoaded)
			{
				this.planet.Unload();
			}
		}
		else
		{
			// Ruin branch: strength = 3 + 0.1 × max(0, -lifeTime - 1). Example: lifeTime -11 gives
			// 3 + 0.1×10 = 4.
			int ruinAge = -this.factory.GetRuinData(baseRuinId).lifeTime - 1;
			if (ruinAge < 0)
			{
				ruinAge = 0;
			}
			strength = 3f + (float)ruinAge * PowerSystem.kOffPower;
		}
		return strength;
	}

	/// <summary>
	/// Recomputes gthAffectStrength for geothermal generators within 8 units of a static enemy that
	/// was just added or is being removed; generators further away are left alone.
	/// </summary>
	public void SetGeothermalAffectStrenth(int newEnemyId, int removeEnemyId)
	{
		if (this.planet.waterItemId != -1)
		{
			return;
		}
		if (newEnemyId <= 0 && removeEnemyId <= 0)
		{
			return;
		}
		// When both ids are positive, the removal takes priority.
		bool isRemoving = removeEnemyId > 0;
		int enemyId = (isRemoving ? removeEnemyId : newEnemyId);
		float affectRange2 = 8f * 8f;
		ref EnemyData enemy = ref this.factory.enemyPool[enemyId];
		if (enemy.dynamic)
		{
			return;
		}
		Vector3 enemyPos = (Vector3)enemy.pos;
		short owner = enemy.owner;
		// The hash mask is a coarse prefilter; the exact squared distance is checked after it.
		uint hashMask = SimpleHash.GenerateHashMask(enemyPos.x, enemyPos.y, enemyPos.z, 1);
		EntityData[] entityPool = this.factory.entityPool;
		EnemyData[] enemyPool = this.factory.enemyPool;
		int enemyCursor = this.factory.enemyCursor;
		for (int i = 1; i < this.genCursor; i++)
		{
			ref PowerGeneratorComponent gen = ref this.genPool[i];
			if (gen.geothermal && gen.id == i)
			{
				ref EntityData genEntity = ref entityPool[gen.entityId];
				if (genEntity.simpleHash.MaskPass(hashMask) && (genEntity.pos - enemyPos).sqrMagnitude <= affectRange2)
				{
					// Starts at 1 and multiplies in ((d-2)/6)² for every static same-owner enemy
					// within 8 units, skipping the one being removed. Any such enemy within 2
					// units sets it to 0. Example: a single enemy at distance 5 gives 0.25.
					float affectStrength = 1f;
					for (int j = 1; j < enemyCursor; j++)
					{
						ref EnemyData other = ref enemyPool[j];
						if (!other.dynamic && other.owner == owner && (!isRemoving || j != enemyId))
						{
							float sqrDist = (genEntity.pos - (Vector3)other.pos).sqrMagnitude;
							if (sqrDist <= 4f)
							{
								affectStrength = 0f;
								break;
							}
							if (sqrDist <= affectRange2)
							{
								float falloff = (Mathf.Sqrt(sqrDist) - 2f) / 6f;
								affectStrength *= falloff * falloff;
							}
						}
					}
					gen.gthAffectStrength = affectStrength;
				}
			}
		}
	}
}
