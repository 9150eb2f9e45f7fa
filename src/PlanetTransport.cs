using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A planet's logistics: its stations (with their drones and vessels) and its delivery
/// dispensers (with their couriers). Pools hand out ids from 1 and reuse freed ids first.
/// </summary>
public class PlanetTransport
{
	public GameData gameData;

	public PlanetData planet;

	public PlanetFactory factory;

	public StationComponent[] stationPool;

	public int stationCursor = 1;

	private int stationCapacity;

	private int[] stationRecycle;

	private int stationRecycleCursor;

	public DispenserComponent[] dispenserPool;

	public int dispenserCursor = 1;

	private int dispenserCapacity;

	private int[] dispenserRecycle;

	private int dispenserRecycleCursor;

	private LogisticDroneRenderer _droneRenderer;

	private LogisticCourierRenderer _courierRenderer;

	/// <summary>
	/// Made on first use, as it needs the drone's model.
	/// </summary>
	public LogisticDroneRenderer droneRenderer
	{
		get
		{
			if (this._droneRenderer == null)
			{
				this._droneRenderer = new LogisticDroneRenderer(this);
			}
			return this._droneRenderer;
		}
	}

	public LogisticCourierRenderer courierRenderer
	{
		get
		{
			if (this._courierRenderer == null)
			{
				this._courierRenderer = new LogisticCourierRenderer(this);
			}
			return this._courierRenderer;
		}
	}

	/// <summary>
	/// Whether couriers serve the player's delivery package on this planet.
	/// </summary>
	public bool playerDeliveryEnabled = true;

	public Vector3 multithreadPlayerPos;

	/// <summary>
	/// How much transport work this planet has, for sharing it among threads.
	/// </summary>
	public int workerThreadWeight;

	public int stationCount
	{
		get
		{
			// Ids start at 1, so the cursor has handed out cursor - 1 ids, and freed ids waiting
			// for reuse are not live. With cursor 6 and 2 freed ids, the count is 3.
			return this.stationCursor - this.stationRecycleCursor - 1;
		}
	}

	public int dispenserCount
	{
		get
		{
			return this.dispenserCursor - this.dispenserRecycleCursor - 1;
		}
	}

	public PlanetTransport(GameData _gameData, PlanetData _planet)
	{
		this.gameData = _gameData;
		this.planet = _planet;
		this.factory = _planet.factory;
	}

	public void Init()
	{
		// Both pools start with room for ids up to 15 and double as ids reach the capacity.
		this.SetStationCapacity(16);
		this.SetDispenserCapacity(16);
	}

	public void Free()
	{
		for (int i = 1; i < this.stationCursor; i++)
		{
			// A slot is live only when it holds a component whose id equals its index. Every loop
			// in this class uses this test.
			if (this.stationPool[i] != null && this.stationPool[i].id == i)
			{
				// Galactic slots are released before each station frees itself, and only after
				// that are the pools dropped.
				this.gameData.galacticTransport.RemoveStationComponent(this.stationPool[i].gid);
				this.stationPool[i].Free();
			}
		}
		this._droneRenderer?.Destroy();
		this._droneRenderer = null;
		this._courierRenderer?.Destroy();
		this._courierRenderer = null;
		this.stationPool = null;
		this.dispenserPool = null;
		this.stationRecycle = null;
		this.dispenserRecycle = null;
	}

	private void SetStationCapacity(int newCapacity)
	{
		StationComponent[] old = this.stationPool;
		int[] oldRecycle = this.stationRecycle;
		this.stationPool = new StationComponent[newCapacity];
		this.stationRecycle = new int[newCapacity];
		if (old != null)
		{
			// Only the first min(old, new) slots carry over. Any id at or above a smaller new
			// capacity would be lost.
			Array.Copy(old, this.stationPool, Math.Min(this.stationCapacity, newCapacity));
			Array.Copy(oldRecycle, this.stationRecycle, Math.Min(this.stationCapacity, newCapacity));
		}
		this.stationCapacity = newCapacity;
	}

	private void SetDispenserCapacity(int newCapacity)
	{
		DispenserComponent[] old = this.dispenserPool;
		int[] oldRecycle = this.dispenserRecycle;
		this.dispenserPool = new DispenserComponent[newCapacity];
		this.dispenserRecycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, this.dispenserPool, Math.Min(this.dispenserCapacity, newCapacity));
			Array.Copy(oldRecycle, this.dispenserRecycle, Math.Min(this.dispenserCapacity, newCapacity));
		}
		this.dispenserCapacity = newCapacity;
	}

	public StationComponent NewStationComponent(int entityId, int pcId, PrefabDesc desc)
	{
		int id = (this.stationRecycleCursor > 0) ? this.stationRecycle[--this.stationRecycleCursor] : this.stationCursor++;
		// Ids come from the free list first, otherwise from the cursor. Only a fresh id from the
		// cursor can reach stationCapacity, because ids start at 1 and a pool of 16 holds 0 to 15.
		// Id 16 therefore doubles the pool to 32 before the slot is written.
		if (id == this.stationCapacity)
		{
			this.SetStationCapacity(this.stationCapacity * 2);
		}
		StationComponent station = new StationComponent();
		station.Init(id, entityId, pcId, this.planet.id, desc);
		if (station.isCollector && this.planet.gasItems != null)
		{
			// A collector gathers the planet's gases, each at collectSpeed times the planet's rate, less
			// the share of their heat it burns for its own work; every gas is offered to other planets.
			double workHeat = desc.workEnergyPerTick * 60.0 / desc.stationCollectSpeed;
			// This is the share of the gas heat left after the collector's own work. If the heat
			// is four times workHeat, net is 0.75. The share never goes below 0, and a planet with
			// no gas heat collects nothing.
			double net = (this.planet.gasTotalHeat > 0.0) ? Math.Max(1.0 - workHeat / this.planet.gasTotalHeat, 0.0) : 0.0;
			for (int i = 0; i < station.storage.Length && i < this.planet.gasItems.Length; i++)
			{
				station.collectionIds[i] = this.planet.gasItems[i];
				station.collectionPerTick[i] = this.planet.gasSpeeds[i] * desc.stationCollectSpeed / 60.0 * net;
				station.storage[i].itemId = this.planet.gasItems[i];
				station.storage[i].remoteLogic = ELogisticStorage.Supply;
			}
		}
		this.stationPool[id] = station;
		if (station.isStellar || station.isCollector)
		{
			// Only stellar stations and collectors enter the galactic pool, and that pool gives
			// them their gid.
			this.gameData.galacticTransport.AddStationComponent(this.planet.id, station);
		}
		this.factory.entityPool[entityId].stationId = id;
		// The entity's needs point at the station's own needs array, so the factory sees its
		// updates.
		this.factory.entityNeeds[entityId] = station.needs;
		this.RefreshStationTraffic();
		return station;
	}

	public void RemoveStationComponent(int id)
	{
		StationComponent station = this.stationPool[id];
		if (station == null || station.id != id)
		{
			return;
		}
		// Orders are cancelled while the station is still in the pools, so drones and vessels
		// bound to or from it are dropped. Freeing comes after.
		station.CancelOrders(this.stationPool, this.gameData.galacticTransport.stationPool);
		if (station.gid > 0)
		{
			this.gameData.galacticTransport.RemoveStationComponent(station.gid);
		}
		station.Free();
		this.stationPool[id] = null;
		// The freed id goes on the free list. The free list is as long as the pool, so it can hold
		// every id handed out.
		this.stationRecycle[this.stationRecycleCursor++] = id;
		this.RefreshStationTraffic();
	}

	public int NewDispenserComponent(int entityId, int pcId, PrefabDesc desc)
	{
		int id = (this.dispenserRecycleCursor > 0) ? this.dispenserRecycle[--this.dispenserRecycleCursor] : this.dispenserCursor++;
		if (id == this.dispenserCapacity)
		{
			this.SetDispenserCapacity(this.dispenserCapacity * 2);
		}
		DispenserComponent dispenser = new DispenserComponent();
		dispenser.Init(id, entityId, pcId, desc);
		this.dispenserPool[id] = dispenser;
		this.factory.entityPool[entityId].dispenserId = id;
		return id;
	}

	public void RemoveDispenserComponent(int id)
	{
		DispenserComponent dispenser = this.dispenserPool[id];
		if (dispenser == null || dispenser.id != id)
		{
			return;
		}
		dispenser.CancelOrders(this.dispenserPool, this.gameData.mainPlayer?.deliveryPackage);
		dispenser.Free();
		this.dispenserPool[id] = null;
		this.dispenserRecycle[this.dispenserRecycleCursor++] = id;
		this.RefreshDispenserTraffic(0);
	}

	/// <summary>
	/// Sets the storage box under a dispenser (0 for none); the dispenser works from it.
	/// </summary>
	public void ConnectToDispenser(int dispenserId, int storageId)
	{
		DispenserComponent dispenser = this.dispenserPool[dispenserId];
		if (dispenser == null || dispenser.id != dispenserId)
		{
			return;
		}
		dispenser.storage = (storageId > 0) ? this.factory.factoryStorage.storagePool[storageId] : null;
		this.RefreshDispenserTraffic(dispenserId);
	}

	/// <summary>
	/// A storage prebuild was placed: dispensers standing on a storage stack find their storage again.
	/// </summary>
	public void RefreshDispenserOnStoragePrebuildBuild(int objId)
	{
		for (int i = 1; i < this.dispenserCursor; i++)
		{
			DispenserComponent dispenser = this.dispenserPool[i];
			if (dispenser == null || dispenser.id != i)
			{
				continue;
			}
			this.factory.ReadObjectConn(dispenser.entityId, 0, out bool _, out int storageEntityId, out int _);
			int storageId = (storageEntityId > 0) ? this.factory.entityPool[storageEntityId].storageId : 0;
			// A dispenser on a storage stack works from the top box of that stack.
			dispenser.storage = (storageId > 0) ? this.factory.factoryStorage.storagePool[storageId].topStorage : null;
		}
		this.RefreshDispenserTraffic(0);
	}

	/// <summary>
	/// Pairs each dispenser with the player's delivery slots of its item (a negative id,
	/// -(slot + 1)) and, when it supplies, with the other dispensers of its item that demand it. The argument names what changed;
	/// every pair is rebuilt.
	/// </summary>
	public void RefreshDispenserTraffic(int changedId)
	{
		DeliveryPackage package = this.gameData.mainPlayer?.deliveryPackage;
		for (int i = 1; i < this.dispenserCursor; i++)
		{
			DispenserComponent dispenser = this.dispenserPool[i];
			if (dispenser == null || dispenser.id != i)
			{
				continue;
			}
			dispenser.ClearPairs();
			if (dispenser.filter <= 0)
			{
				continue;
			}
			if (package != null && this.playerDeliveryEnabled)
			{
				for (int g = 0; g < package.gridLength; g++)
				{
					if (package.grids[g].itemId == dispenser.filter)
					{
						// A delivery slot g takes the id -(g + 1), so slot 0 is -1. This never
						// meets a dispenser id, which is 1 or more, or the empty id 0. The pair is
						// added in both directions.
						dispenser.AddPair(i, -(g + 1), g, true);
						dispenser.AddPair(-(g + 1), i, g, true);
					}
				}
			}
			// The storageMode test sits in the loop condition, so only supplying dispensers pair
			// with demanding dispensers of the same item.
			for (int j = 1; j < this.dispenserCursor && dispenser.storageMode == EStorageDeliveryMode.Supply; j++)
			{
				DispenserComponent other = this.dispenserPool[j];
				if (j != i && other != null && other.id == j && other.filter == dispenser.filter && other.storageMode == EStorageDeliveryMode.Demand)
				{
					dispenser.AddPair(i, j, 0, false);
				}
			}
		}
		package?.RefreshPairs(this.dispenserPool, this.dispenserCursor);
	}

	/// <summary>
	/// Rebuilds the vessels' trade pairs of the whole galaxy.
	/// </summary>
	public void RefreshStationTraffic()
	{
		this.gameData.galacticTransport.RefreshTraffic(0);
	}

	/// <summary>
	/// Sets what a station slot holds and its local and remote roles; items of a replaced item
	/// go back to the player.
	/// </summary>
	public void SetStationStorage(int stationId, int storageIdx, int itemId, int itemCountMax, ELogisticStorage localLogic, ELogisticStorage remoteLogic, Player player)
	{
		StationComponent station = this.stationPool[stationId];
		if (station == null || station.id != stationId || storageIdx < 0 || storageIdx >= station.storage.Length)
		{
			return;
		}
		ref StationStore store = ref station.storage[storageIdx];
		if (store.itemId != itemId && store.itemId > 0 && store.count > 0 && player != null)
		{
			int added = player.TryAddItemToPackage(store.itemId, store.count, store.inc, true, station.entityId, false);
			UIItemup.Up(store.itemId, added);
			// The slot is emptied even when the player's package took fewer items than it held.
			store.count = 0;
			store.inc = 0;
		}
		store.itemId = itemId;
		store.max = itemCountMax;
		store.localLogic = localLogic;
		// Only a stellar station trades with other planets, so every other station gets no remote
		// role.
		store.remoteLogic = station.isStellar ? remoteLogic : ELogisticStorage.None;
		// An empty slot keeps no items and no roles, whatever was passed in.
		if (itemId == 0)
		{
			store.count = 0;
			store.inc = 0;
			store.localLogic = ELogisticStorage.None;
			store.remoteLogic = ELogisticStorage.None;
		}
		this.RefreshStationTraffic();
	}

	public void GameTickBeforePower(long time, bool isActive)
	{
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		for (int i = 1; i < this.stationCursor; i++)
		{
			if (this.stationPool[i] != null && this.stationPool[i].id == i)
			{
				this.stationPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.dispenserCursor; i++)
		{
			if (this.dispenserPool[i] != null && this.dispenserPool[i].id == i)
			{
				this.dispenserPool[i].SetPCState(consumerPool);
			}
		}
	}

	public void ParallelGameTickBeforePower(long time, bool isActive, int usedThreadCnt, int curThreadIdx, int minimumMissionCnt)
	{
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		// Each thread gets its own part of the range of ids 1 to cursor - 1, and it loops start
		// inclusive to end exclusive.
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.stationCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out int start, out int end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.stationPool[i] != null && this.stationPool[i].id == i)
				{
					this.stationPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.dispenserCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.dispenserPool[i] != null && this.dispenserPool[i].id == i)
				{
					this.dispenserPool[i].SetPCState(consumerPool);
				}
			}
		}
	}

	/// <summary>
	/// Charges stations and dispensers from the power they got, gathers collector output, and
	/// moves drones, vessels and couriers on by one tick.
	/// </summary>
	public void GameTick(long time, bool isActive, bool isMultithreadMode = false)
	{
		GameHistoryData history = this.gameData.history;
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		float[] networkServes = this.factory.powerSystem.networkServes;
		// This is one tick at 60 ticks per second.
		float dt = 1f / 60f;
		StationComponent[] gStationPool = this.gameData.galacticTransport.stationPool;
		AstroData[] astros = this.gameData.galaxy.astrosData;
		// In multithread mode the position cached in multithreadPlayerPos is used, not the
		// player's own. With no player, the position is the origin.
		Vector3 playerPos = isMultithreadMode ? this.multithreadPlayerPos : ((this.gameData.mainPlayer != null) ? this.gameData.mainPlayer.position : Vector3.zero);
		// A collector runs on the heat of what it gathers: its rates hold at mining speed 1, and a higher
		// mining speed raises only the heat above what it burns.
		PrefabDesc collector = LDB.items.Select(ItemProto.stationCollectorId).prefabDesc;
		double workHeat = collector.workEnergyPerTick * 60.0 / collector.stationCollectSpeed;
		double gasHeat = this.planet.gasTotalHeat;
		// A collector gets no network power. Its factor is 1 at mining speed 1, and only the heat
		// above what it burns scales. With gasHeat 100, workHeat 20 and speed 1.5, the factor is
		// (150 - 20) / (100 - 20) = 1.625. If the gases give no more heat than the work burns, the
		// factor stays 1.
		float collectPower = (gasHeat - workHeat <= 0.0) ? 1f : (float)((history.miningSpeedScale * gasHeat - workHeat) / (gasHeat - workHeat));
		int weight = 0;
		for (int i = 1; i < this.stationCursor; i++)
		{
			StationComponent station = this.stationPool[i];
			if (station == null || station.id != i)
			{
				continue;
			}
			float power = station.isCollector ? collectPower : networkServes[consumerPool[station.pcId].networkId];
			station.Charge((long)(consumerPool[station.pcId].requiredEnergy * power));
			station.UpdateCollection(power);
			station.UpdateNeeds();
			station.InternalTickLocal(this.factory, this.stationPool, this.stationCursor, dt, history.logisticDroneSpeedModified, history.logisticDroneCarries);
			station.InternalTickRemote(this.factory, gStationPool, astros, dt, history.logisticShipSailSpeedModified, history.logisticShipWarpSpeedModified, history.logisticShipCarries);
			// Each live station weighs 1 plus its working drones and vessels.
			weight += station.workDroneCount + station.workShipCount + 1;
		}
		for (int i = 1; i < this.dispenserCursor; i++)
		{
			DispenserComponent dispenser = this.dispenserPool[i];
			if (dispenser == null || dispenser.id != i)
			{
				continue;
			}
			float power = networkServes[consumerPool[dispenser.pcId].networkId];
			// Stored energy never goes above energyMax.
			dispenser.energy = Math.Min(dispenser.energyMax, dispenser.energy + (long)(consumerPool[dispenser.pcId].requiredEnergy * power));
			// With player delivery off, couriers are passed no player.
			dispenser.InternalTick(this.factory, this.dispenserPool, this.playerDeliveryEnabled ? this.gameData.mainPlayer : null, playerPos, dt, history.logisticCourierSpeedModified, history.logisticCourierCarries);
			// Each live dispenser weighs 1 plus its working couriers. The sum is kept for sharing
			// work among threads.
			weight += dispenser.workCourierCount + 1;
		}
		this.workerThreadWeight = weight;
	}

	public void GameTick_InputFromBelt(long time)
	{
		for (int i = 1; i < this.stationCursor; i++)
		{
			if (this.stationPool[i] != null && this.stationPool[i].id == i)
			{
				this.stationPool[i].UpdateInputSlots(this.factory);
			}
		}
	}

	public void GameTick_OutputToBelt(int pilerLevel, long time)
	{
		for (int i = 1; i < this.stationCursor; i++)
		{
			if (this.stationPool[i] != null && this.stationPool[i].id == i)
			{
				this.stationPool[i].UpdateOutputSlots(this.factory, pilerLevel);
			}
		}
	}

	/// <summary>
	/// With sandbox tools on, a slot in keep mode 1 stays full and one in keep mode 2 stays empty.
	/// </summary>
	public void GameTick_SandboxMode()
	{
		if (!GameMain.sandboxToolsEnabled)
		{
			return;
		}
		for (int i = 1; i < this.stationCursor; i++)
		{
			StationComponent station = this.stationPool[i];
			if (station == null || station.id != i)
			{
				continue;
			}
			for (int j = 0; j < station.storage.Length; j++)
			{
				if (station.storage[j].itemId <= 0)
				{
					continue;
				}
				if (station.storage[j].keepMode == 1)
				{
					station.storage[j].count = station.storage[j].max;
				}
				else if (station.storage[j].keepMode == 2)
				{
					station.storage[j].count = 0;
					station.storage[j].inc = 0;
				}
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		// This version byte is read and skipped by Import. The order of all fields below must
		// match Import.
		w.Write((byte)0);
		w.Write(this.playerDeliveryEnabled);
		w.Write(this.stationCapacity);
		w.Write(this.stationCursor);
		w.Write(this.stationRecycleCursor);
		for (int i = 1; i < this.stationCursor; i++)
		{
			bool live = this.stationPool[i] != null && this.stationPool[i].id == i;
			w.Write(live);
			if (live)
			{
				this.stationPool[i].Export(w);
			}
		}
		for (int i = 0; i < this.stationRecycleCursor; i++)
		{
			w.Write(this.stationRecycle[i]);
		}
		w.Write(this.dispenserCapacity);
		w.Write(this.dispenserCursor);
		w.Write(this.dispenserRecycleCursor);
		for (int i = 1; i < this.dispenserCursor; i++)
		{
			bool live = this.dispenserPool[i] != null && this.dispenserPool[i].id == i;
			w.Write(live);
			if (live)
			{
				this.dispenserPool[i].Export(w);
			}
		}
		for (int i = 0; i < this.dispenserRecycleCursor; i++)
		{
			w.Write(this.dispenserRecycle[i]);
		}
	}

	/// <summary>
	/// Stations take their global slots back by gid; dispensers find their storage box again.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.playerDeliveryEnabled = r.ReadBoolean();
		// With capacity 0 and no pool, SetStationCapacity allocates fresh arrays and copies
		// nothing from before the load.
		this.stationCapacity = 0;
		this.stationPool = null;
		this.SetStationCapacity(r.ReadInt32());
		this.stationCursor = r.ReadInt32();
		this.stationRecycleCursor = r.ReadInt32();
		// Each slot up to the cursor has a live flag, and only a live slot is followed by its
		// data. This must match Export exactly.
		for (int i = 1; i < this.stationCursor; i++)
		{
			if (r.ReadBoolean())
			{
				StationComponent station = new StationComponent();
				station.Import(r);
				this.stationPool[i] = station;
				this.factory.entityNeeds[station.entityId] = station.needs;
				if (station.gid > 0)
				{
					// The station takes back its slot in the galactic pool under its saved gid
					// instead of getting a new one.
					this.gameData.galacticTransport.SetStationComponent(station.gid, station);
				}
			}
		}
		for (int i = 0; i < this.stationRecycleCursor; i++)
		{
			this.stationRecycle[i] = r.ReadInt32();
		}
		this.dispenserCapacity = 0;
		this.dispenserPool = null;
		this.SetDispenserCapacity(r.ReadInt32());
		this.dispenserCursor = r.ReadInt32();
		this.dispenserRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.dispenserCursor; i++)
		{
			if (r.ReadBoolean())
			{
				DispenserComponent dispenser = new DispenserComponent();
				dispenser.Import(r);
				this.dispenserPool[i] = dispenser;
			}
		}
		for (int i = 0; i < this.dispenserRecycleCursor; i++)
		{
			this.dispenserRecycle[i] = r.ReadInt32();
		}
		// Dispensers do not save their storage box. It is looked up again from the connection
		// under each dispenser, and all pairs are rebuilt.
		this.RefreshDispenserOnStoragePrebuildBuild(0);
	}
}
