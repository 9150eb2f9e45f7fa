using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A logistic station. Its storage slots each hold one item and supply or demand it on the
/// planet (localLogic, served by drones) and between planets (remoteLogic, served by vessels of a
/// stellar station). Belts feed and empty the slots through the station's belt slots. A collector
/// station (orbital or vein collector) only gathers into its storage.
/// </summary>
public class StationComponent
{
	public int id;

	public int gid;

	public int entityId;

	public int planetId;

	public int pcId;

	public int minerId;

	public bool isStellar;

	public bool isCollector;

	public bool isVeinCollector;

	public StationStore[] storage;

	public SlotData[] slots;

	/// <summary>
	/// Six slots: the item of each storage slot that wants more, 0 where it is full.
	/// </summary>
	public int[] needs;

	public long energy;

	public long energyMax;

	public int idleDroneCount;

	public int workDroneCount;

	public DroneData[] workDroneDatas;

	public int idleShipCount;

	public int workShipCount;

	public ShipData[] workShipDatas;

	public int warperCount;

	public int warperMaxCount;

	public bool warperNecessary;

	/// <summary>
	/// Drones reach stations whose direction from the planet's centre is within this cosine.
	/// </summary>
	public double tripRangeDrones;

	public double tripRangeShips;

	public double warpEnableDist;

	/// <summary>
	/// Least load, in percent of a full load, that a drone or vessel leaves with.
	/// </summary>
	public int deliveryDrones;

	public int deliveryShips;

	public int pilerCount;

	public bool droneAutoReplenish;

	public bool shipAutoReplenish;

	public bool includeOrbitCollector;

	public int[] collectionIds;

	public double[] collectionPerTick;

	/// <summary>
	/// Remote trades this station is part of: supply slot to demand slot, by station gid.
	/// </summary>
	public SupplyDemandPair[] remotePairs;

	public int remotePairCount;

	public ShipRenderingData[] shipRenderers;

	public ShipUIRenderingData[] shipUIRenderers;

	public int renderShipCount;

	private double[] collectionProgress;

	/// <summary>
	/// Energy one drone or vessel trip uses.
	/// </summary>
	private const long kDroneTripEnergy = 800000L;

	private const long kShipTripEnergy = 6000000L;

	public void Init(int _id, int _entityId, int _pcId, int _planetId, PrefabDesc desc)
	{
		this.id = _id;
		this.entityId = _entityId;
		this.pcId = _pcId;
		this.planetId = _planetId;
		this.isStellar = desc.isStellarStation;
		this.isCollector = desc.isCollectStation;
		this.isVeinCollector = desc.isVeinCollector;
		int slotCount = (this.isCollector || this.isVeinCollector) ? ((this.isVeinCollector) ? 1 : 2) : (this.isStellar ? 5 : 4);
		this.storage = new StationStore[slotCount];
		this.needs = new int[6];
		this.slots = new SlotData[this.isCollector ? 0 : 12];
		this.energyMax = desc.workEnergyPerTick * 3600L;
		this.workDroneDatas = new DroneData[Math.Max(desc.stationMaxDroneCount, 0)];
		this.workShipDatas = new ShipData[Math.Max(desc.stationMaxShipCount, 0)];
		this.shipRenderers = new ShipRenderingData[this.workShipDatas.Length];
		this.shipUIRenderers = new ShipUIRenderingData[this.workShipDatas.Length];
		// Warpers are taken in only once warp drive is researched (which sets every station's maximum then).
		this.warperMaxCount = (this.isStellar && GameMain.history.logisticShipWarpDrive) ? 50 : 0;
		this.tripRangeDrones = Math.Cos(Math.PI / 3.0);
		this.tripRangeShips = 240000000.0;
		this.warpEnableDist = 20000.0;
		this.deliveryDrones = 100;
		this.deliveryShips = 100;
		this.collectionIds = new int[slotCount];
		this.collectionPerTick = new double[slotCount];
		this.collectionProgress = new double[slotCount];
		this.remotePairs = new SupplyDemandPair[16];
		for (int i = 0; i < slotCount; i++)
		{
			this.storage[i].max = desc.stationMaxItemCount;
		}
	}

	public void Free()
	{
		this.storage = null;
		this.slots = null;
		this.needs = null;
		this.workDroneDatas = null;
		this.workShipDatas = null;
		this.shipRenderers = null;
		this.shipUIRenderers = null;
		this.collectionIds = null;
		this.collectionPerTick = null;
		this.collectionProgress = null;
		this.remotePairs = null;
		this.id = 0;
		this.gid = 0;
	}

	/// <summary>
	/// A slot wants items while below its maximum, unless the player set it to neither supply nor
	/// demand with nothing in it.
	/// </summary>
	public void UpdateNeeds()
	{
		for (int i = 0; i < 6; i++)
		{
			this.needs[i] = (i < this.storage.Length && this.storage[i].itemId > 0 && this.storage[i].count < this.storage[i].max) ? this.storage[i].itemId : 0;
		}
	}

	/// <summary>
	/// Takes up to count of itemId (any item when 0) from the first slot that has it; count and
	/// itemId come back as what was taken.
	/// </summary>
	public void TakeItem(ref int itemId, ref int count, out int inc)
	{
		inc = 0;
		for (int i = 0; i < this.storage.Length; i++)
		{
			ref StationStore store = ref this.storage[i];
			if (store.itemId > 0 && store.count > 0 && (itemId == 0 || store.itemId == itemId))
			{
				int take = Math.Min(count, store.count);
				inc = store.inc * take / store.count;
				store.count -= take;
				store.inc -= inc;
				itemId = store.itemId;
				count = take;
				return;
			}
		}
		count = 0;
	}

	/// <summary>
	/// As TakeItem, but only an item that is in needs.
	/// </summary>
	public void TakeItem(ref int itemId, ref int count, int[] needs, out int inc)
	{
		inc = 0;
		for (int i = 0; i < this.storage.Length; i++)
		{
			int storeItem = this.storage[i].itemId;
			if (storeItem > 0 && this.storage[i].count > 0 && (itemId == 0 || storeItem == itemId) && Array.IndexOf(needs, storeItem) >= 0)
			{
				itemId = storeItem;
				this.TakeItem(ref itemId, ref count, out inc);
				return;
			}
		}
		count = 0;
	}

	/// <summary>
	/// Puts items into the slot of that item; returns how many fit.
	/// </summary>
	public int AddItem(int itemId, int count, int inc)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			if (this.storage[i].itemId == itemId)
			{
				this.storage[i].count += count;
				this.storage[i].inc += inc;
				return count;
			}
		}
		return 0;
	}

	public int StoreIndexOf(int itemId)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			if (this.storage[i].itemId == itemId && itemId > 0)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The station goes: what its drones and vessels on their way out carry, or go to fetch, leaves
	/// the orders of the stations they fly to.
	/// </summary>
	public void CancelOrders(StationComponent[] stationPool, StationComponent[] gStationPool)
	{
		for (int i = 0; i < this.workDroneCount; i++)
		{
			ref DroneData drone = ref this.workDroneDatas[i];
			StationComponent target = (drone.direction > 0f && drone.endId < stationPool.Length) ? stationPool[drone.endId] : null;
			int k = (target != null && target.id == drone.endId) ? target.StoreIndexOf(drone.itemId) : -1;
			if (k >= 0)
			{
				target.storage[k].totalOrdered -= drone.itemCount;
			}
		}
		for (int i = 0; i < this.workShipCount; i++)
		{
			ref ShipData ship = ref this.workShipDatas[i];
			StationComponent target = (ship.direction > 0f && ship.otherGId < gStationPool.Length) ? gStationPool[ship.otherGId] : null;
			int k = (target != null && target.gid == ship.otherGId) ? target.StoreIndexOf(ship.itemId) : -1;
			if (k >= 0)
			{
				target.storage[k].totalOrdered -= ship.itemCount;
			}
		}
	}

	public void SetPCState(PowerConsumerComponent[] consumerPool)
	{
		consumerPool[this.pcId].SetRequiredEnergy(this.energy < this.energyMax);
	}

	/// <summary>
	/// Charges the station from its consumer's share of power this tick.
	/// </summary>
	public void Charge(long energyServed)
	{
		this.energy = Math.Min(this.energyMax, this.energy + energyServed);
	}

	/// <summary>
	/// A collector gathers each of its items at its rate into its slots.
	/// </summary>
	public void UpdateCollection(float power)
	{
		if (!this.isCollector || this.collectionIds == null)
		{
			return;
		}
		for (int i = 0; i < this.storage.Length && i < this.collectionIds.Length; i++)
		{
			if (this.collectionIds[i] <= 0 || this.storage[i].count >= this.storage[i].max)
			{
				continue;
			}
			this.storage[i].itemId = this.collectionIds[i];
			this.collectionProgress[i] += this.collectionPerTick[i] * power;
			int whole = (int)this.collectionProgress[i];
			if (whole > 0)
			{
				this.storage[i].count += whole;
				this.collectionProgress[i] -= whole;
			}
		}
	}

	/// <summary>
	/// Sends an idle drone from a supply slot to a station on the same planet that demands its item,
	/// or from a demand slot to one that supplies it to fetch it, then flies every working drone on:
	/// it unloads or loads at the far end and unloads home. A drone out to fetch carries nothing and
	/// holds its order as a negative itemCount; the supplier's slot counts it as a negative order
	/// and home's as a positive one, as what a drone brings home is on order there.
	/// </summary>
	public void InternalTickLocal(PlanetFactory factory, StationComponent[] stationPool, int stationCursor, float dt, float droneSpeed, int droneCarries)
	{
		EntityData[] entityPool = factory.entityPool;
		Vector3 home = entityPool[this.entityId].pos;
		if (this.idleDroneCount > 0 && this.energy >= kDroneTripEnergy && this.workDroneCount < this.workDroneDatas.Length)
		{
			for (int i = 0; i < this.storage.Length; i++)
			{
				ref StationStore store = ref this.storage[i];
				bool fetch = store.localLogic == ELogisticStorage.Demand;
				int stock = store.count + Math.Min(store.totalOrdered, 0);
				int room = store.max - store.count - store.totalOrdered;
				if ((fetch ? room : stock) <= 0 || (!fetch && store.localLogic != ELogisticStorage.Supply))
				{
					continue;
				}
				StationComponent target = this.FindLocalStation(factory, stationPool, stationCursor, store.itemId, fetch ? ELogisticStorage.Supply : ELogisticStorage.Demand, home, out int amount);
				int load = Math.Min(fetch ? amount : stock, droneCarries);
				if (target == null || load < droneCarries * this.deliveryDrones / 100)
				{
					continue;
				}
				load = Math.Min(load, fetch ? room : amount);
				int inc = fetch ? 0 : store.inc * load / store.count;
				if (fetch)
				{
					store.totalOrdered += load;
				}
				else
				{
					store.count -= load;
					store.inc -= inc;
				}
				ref DroneData drone = ref this.workDroneDatas[this.workDroneCount++];
				drone.begin = home;
				drone.end = entityPool[target.entityId].pos;
				drone.endId = target.id;
				drone.direction = 1f;
				drone.t = 0f;
				drone.maxt = Mathf.Max(0.5f, Vector3.Distance(drone.begin, drone.end) / Mathf.Max(droneSpeed, 0.01f));
				drone.itemId = store.itemId;
				drone.itemCount = fetch ? -load : load;
				drone.inc = inc;
				target.storage[target.StoreIndexOf(store.itemId)].totalOrdered += drone.itemCount;
				this.idleDroneCount--;
				this.energy -= kDroneTripEnergy;
				break;
			}
		}
		for (int i = this.workDroneCount - 1; i >= 0; i--)
		{
			ref DroneData drone = ref this.workDroneDatas[i];
			drone.t += dt;
			if (drone.t < drone.maxt)
			{
				continue;
			}
			if (drone.direction > 0f)
			{
				StationComponent target = (drone.endId < stationPool.Length) ? stationPool[drone.endId] : null;
				int targetIndex = (target != null && target.id == drone.endId) ? target.StoreIndexOf(drone.itemId) : -1;
				int homeIndex = this.StoreIndexOf(drone.itemId);
				if (targetIndex >= 0)
				{
					target.storage[targetIndex].totalOrdered -= drone.itemCount;
				}
				if (drone.itemCount < 0)
				{
					// A fetch takes what the supplier has of its order; home's order drops to that.
					if (homeIndex >= 0)
					{
						this.storage[homeIndex].totalOrdered += drone.itemCount;
					}
					drone.itemCount = (targetIndex >= 0 && target.storage[targetIndex].count > 0) ? -drone.itemCount : 0;
					if (drone.itemCount > 0)
					{
						target.TakeItem(ref drone.itemId, ref drone.itemCount, out drone.inc);
						GameMain.gameScenario?.NotifyOnDroneDelivery(factory, target, this, drone.itemId, drone.itemCount);
					}
				}
				else if (targetIndex >= 0 && target.AddItem(drone.itemId, drone.itemCount, drone.inc) > 0)
				{
					GameMain.gameScenario?.NotifyOnDroneDelivery(factory, this, target, drone.itemId, drone.itemCount);
					drone.itemCount = 0;
					drone.inc = 0;
				}
				// What a drone brings home is on order there until it lands.
				if (homeIndex >= 0)
				{
					this.storage[homeIndex].totalOrdered += drone.itemCount;
				}
				drone.direction = -1f;
				drone.t = 0f;
				continue;
			}
			if (drone.itemCount > 0)
			{
				int homeIndex = this.StoreIndexOf(drone.itemId);
				if (homeIndex >= 0)
				{
					this.storage[homeIndex].totalOrdered -= drone.itemCount;
				}
				this.AddItem(drone.itemId, drone.itemCount, drone.inc);
			}
			this.idleDroneCount++;
			this.workDroneDatas[i] = this.workDroneDatas[this.workDroneCount - 1];
			this.workDroneDatas[this.workDroneCount - 1] = default(DroneData);
			this.workDroneCount--;
		}
	}

	/// <summary>
	/// The station on the planet, within drone range, whose slot of itemId has the given local
	/// logic and the most room left (Demand) or stock left (Supply) once what is on order there is
	/// counted; amount is that room or stock.
	/// </summary>
	private StationComponent FindLocalStation(PlanetFactory factory, StationComponent[] stationPool, int stationCursor, int itemId, ELogisticStorage logic, Vector3 home, out int amount)
	{
		Vector3 up = home.normalized;
		StationComponent best = null;
		int bestAmount = 0;
		for (int j = 1; j < stationCursor; j++)
		{
			StationComponent other = stationPool[j];
			if (other == null || other.id != j || other == this || other.isCollector)
			{
				continue;
			}
			int k = other.StoreIndexOf(itemId);
			if (k < 0 || other.storage[k].localLogic != logic)
			{
				continue;
			}
			Vector3 otherPos = factory.entityPool[other.entityId].pos;
			if (Vector3.Dot(up, otherPos.normalized) < this.tripRangeDrones)
			{
				continue;
			}
			ref StationStore store = ref other.storage[k];
			int otherAmount = (logic == ELogisticStorage.Demand) ? store.max - store.count - store.totalOrdered : store.count + Math.Min(store.totalOrdered, 0);
			if (otherAmount > bestAmount)
			{
				bestAmount = otherAmount;
				best = other;
			}
		}
		amount = bestAmount;
		return best;
	}

	/// <summary>
	/// Sends an idle vessel of a stellar station along one of its remote pairs: to the demander
	/// where this station supplies, to the supplier to fetch where it demands (an order held as for
	/// drones); then moves every working vessel on. A trip longer than warpEnableDist uses a warper
	/// when the station has one, which shortens it.
	/// </summary>
	public void InternalTickRemote(PlanetFactory factory, StationComponent[] gStationPool, AstroData[] astros, float dt, float sailSpeed, float warpSpeed, int shipCarries)
	{
		if (!this.isStellar || this.workShipDatas == null)
		{
			return;
		}
		if (this.idleShipCount > 0 && this.energy >= kShipTripEnergy && this.workShipCount < this.workShipDatas.Length)
		{
			for (int p = 0; p < this.remotePairCount; p++)
			{
				ref SupplyDemandPair pair = ref this.remotePairs[p];
				bool fetch = pair.demandId == this.gid;
				int targetGId = fetch ? pair.supplyId : pair.demandId;
				if ((!fetch && pair.supplyId != this.gid) || targetGId <= 0 || targetGId >= gStationPool.Length)
				{
					continue;
				}
				StationComponent target = gStationPool[targetGId];
				if (target == null || target.gid != targetGId)
				{
					continue;
				}
				StationComponent demander = fetch ? this : target;
				ref StationStore store = ref (fetch ? target : this).storage[pair.demandIndex];
				int load = Math.Min(store.count + Math.Min(store.totalOrdered, 0), shipCarries);
				if (load <= 0 || load < shipCarries * this.deliveryShips / 100)
				{
					continue;
				}
				int orderIndex = demander.StoreIndexOf(store.itemId);
				int room = (orderIndex >= 0) ? demander.storage[orderIndex].max - demander.storage[orderIndex].count - demander.storage[orderIndex].totalOrdered : 0;
				if (room <= 0)
				{
					continue;
				}
				load = Math.Min(load, room);
				double distance = this.PlanetDistance(astros, target.planetId);
				if (distance > this.tripRangeShips)
				{
					continue;
				}
				bool warp = distance > this.warpEnableDist && this.warperCount > 0;
				if (this.warperNecessary && distance > this.warpEnableDist && !warp)
				{
					continue;
				}
				int inc = fetch ? 0 : store.inc * load / store.count;
				if (fetch)
				{
					store.totalOrdered -= load;
				}
				else
				{
					store.count -= load;
					store.inc -= inc;
				}
				ref ShipData ship = ref this.workShipDatas[this.workShipCount++];
				ship.otherGId = target.gid;
				ship.direction = 1f;
				ship.t = 0f;
				ship.warp = warp;
				if (warp)
				{
					this.warperCount--;
				}
				ship.maxt = (float)Math.Max(2.0, distance / (warp ? Math.Max(warpSpeed, 1f) : Math.Max(sailSpeed, 1f)));
				ship.itemId = store.itemId;
				ship.itemCount = fetch ? -load : load;
				ship.inc = inc;
				demander.storage[orderIndex].totalOrdered += load;
				this.idleShipCount--;
				this.energy -= kShipTripEnergy;
				break;
			}
		}
		this.renderShipCount = 0;
		for (int i = this.workShipCount - 1; i >= 0; i--)
		{
			ref ShipData ship = ref this.workShipDatas[i];
			ship.t += dt;
			if (ship.t < ship.maxt)
			{
				this.shipRenderers[this.renderShipCount].itemId = (uint)ship.itemId;
				this.shipUIRenderers[this.renderShipCount].gid = this.gid;
				this.renderShipCount++;
				continue;
			}
			if (ship.direction > 0f)
			{
				StationComponent target = (ship.otherGId < gStationPool.Length) ? gStationPool[ship.otherGId] : null;
				int targetIndex = (target != null && target.gid == ship.otherGId) ? target.StoreIndexOf(ship.itemId) : -1;
				int homeIndex = this.StoreIndexOf(ship.itemId);
				if (targetIndex >= 0)
				{
					target.storage[targetIndex].totalOrdered -= ship.itemCount;
				}
				if (ship.itemCount < 0)
				{
					if (homeIndex >= 0)
					{
						this.storage[homeIndex].totalOrdered += ship.itemCount;
					}
					ship.itemCount = (targetIndex >= 0 && target.storage[targetIndex].count > 0) ? -ship.itemCount : 0;
					if (ship.itemCount > 0)
					{
						target.TakeItem(ref ship.itemId, ref ship.itemCount, out ship.inc);
						GameMain.gameScenario?.NotifyOnShipDelivery(target.planetId, target, this.planetId, this, ship.itemId, ship.itemCount);
					}
				}
				else if (targetIndex >= 0 && target.AddItem(ship.itemId, ship.itemCount, ship.inc) > 0)
				{
					GameMain.gameScenario?.NotifyOnShipDelivery(this.planetId, this, target.planetId, target, ship.itemId, ship.itemCount);
					ship.itemCount = 0;
					ship.inc = 0;
				}
				if (homeIndex >= 0)
				{
					this.storage[homeIndex].totalOrdered += ship.itemCount;
				}
				ship.direction = -1f;
				ship.t = 0f;
				continue;
			}
			if (ship.itemCount > 0)
			{
				int homeIndex = this.StoreIndexOf(ship.itemId);
				if (homeIndex >= 0)
				{
					this.storage[homeIndex].totalOrdered -= ship.itemCount;
				}
				this.AddItem(ship.itemId, ship.itemCount, ship.inc);
			}
			this.idleShipCount++;
			this.workShipDatas[i] = this.workShipDatas[this.workShipCount - 1];
			this.workShipDatas[this.workShipCount - 1] = default(ShipData);
			this.workShipCount--;
		}
	}

	private double PlanetDistance(AstroData[] astros, int otherPlanetId)
	{
		if (astros == null || otherPlanetId == this.planetId || otherPlanetId <= 0 || this.planetId <= 0 || otherPlanetId >= astros.Length || this.planetId >= astros.Length)
		{
			return 0.0;
		}
		return (astros[this.planetId].uPos - astros[otherPlanetId].uPos).magnitude;
	}

	/// <summary>
	/// Input slots take the cargo at the end of their belt into the slot of its item.
	/// </summary>
	public void UpdateInputSlots(PlanetFactory factory)
	{
		if (this.slots == null)
		{
			return;
		}
		for (int k = 0; k < this.slots.Length; k++)
		{
			if (this.slots[k].dir != IODir.Input)
			{
				continue;
			}
			int beltId = this.SlotBelt(factory, k);
			if (beltId <= 0)
			{
				continue;
			}
			int itemId = factory.cargoTraffic.GetItemIdAtRear(beltId);
			int index = this.StoreIndexOf(itemId);
			if (itemId == 1210 && this.warperCount < this.warperMaxCount)
			{
				if (factory.cargoTraffic.TryPickItemAtRear(beltId, itemId, null, out byte warpStack, out byte _) > 0)
				{
					this.warperCount += warpStack;
				}
				continue;
			}
			if (index >= 0 && this.storage[index].count < this.storage[index].max && factory.cargoTraffic.TryPickItemAtRear(beltId, itemId, null, out byte stack, out byte inc) > 0)
			{
				this.storage[index].count += stack;
				this.storage[index].inc += inc;
			}
		}
	}

	/// <summary>
	/// Output slots put the item of their storage slot (storageIdx, 1-based) onto their belt, up
	/// to pilerLevel per cargo (the station's own pilerCount when set).
	/// </summary>
	public void UpdateOutputSlots(PlanetFactory factory, int pilerLevel)
	{
		if (this.slots == null)
		{
			return;
		}
		int stack = (this.pilerCount > 0) ? this.pilerCount : Math.Max(pilerLevel, 1);
		for (int k = 0; k < this.slots.Length; k++)
		{
			int index = this.slots[k].storageIdx - 1;
			if (this.slots[k].dir != IODir.Output || index < 0 || index >= this.storage.Length)
			{
				continue;
			}
			ref StationStore store = ref this.storage[index];
			if (store.itemId <= 0 || store.count <= 0)
			{
				continue;
			}
			int beltId = this.SlotBelt(factory, k);
			if (beltId <= 0)
			{
				continue;
			}
			int count = Math.Min(stack, store.count);
			int inc = store.inc * count / store.count;
			if (factory.cargoTraffic.TryInsertItemAtHead(beltId, store.itemId, (byte)count, (byte)inc))
			{
				store.count -= count;
				store.inc -= inc;
			}
		}
	}

	private int SlotBelt(PlanetFactory factory, int slot)
	{
		factory.ReadObjectConn(this.entityId, slot, out bool _, out int otherId, out int _);
		return (otherId > 0) ? factory.entityPool[otherId].beltId : 0;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.gid);
		w.Write(this.entityId);
		w.Write(this.planetId);
		w.Write(this.pcId);
		w.Write(this.minerId);
		w.Write(this.isStellar);
		w.Write(this.isCollector);
		w.Write(this.isVeinCollector);
		w.Write(this.storage.Length);
		for (int i = 0; i < this.storage.Length; i++)
		{
			w.Write(this.storage[i].itemId);
			w.Write(this.storage[i].count);
			w.Write(this.storage[i].inc);
			w.Write(this.storage[i].max);
			w.Write(this.storage[i].totalOrdered);
			w.Write(this.storage[i].keepMode);
			w.Write((int)this.storage[i].localLogic);
			w.Write((int)this.storage[i].remoteLogic);
			w.Write(this.collectionIds[i]);
			w.Write(this.collectionPerTick[i]);
		}
		w.Write(this.slots.Length);
		for (int i = 0; i < this.slots.Length; i++)
		{
			w.Write((int)this.slots[i].dir);
			w.Write(this.slots[i].storageIdx);
		}
		w.Write(this.energy);
		w.Write(this.energyMax);
		w.Write(this.idleDroneCount);
		w.Write(this.workDroneDatas.Length);
		w.Write(this.workDroneCount);
		for (int i = 0; i < this.workDroneCount; i++)
		{
			ref DroneData drone = ref this.workDroneDatas[i];
			w.Write(drone.begin.x);
			w.Write(drone.begin.y);
			w.Write(drone.begin.z);
			w.Write(drone.end.x);
			w.Write(drone.end.y);
			w.Write(drone.end.z);
			w.Write(drone.endId);
			w.Write(drone.direction);
			w.Write(drone.maxt);
			w.Write(drone.t);
			w.Write(drone.itemId);
			w.Write(drone.itemCount);
			w.Write(drone.inc);
		}
		w.Write(this.idleShipCount);
		w.Write(this.workShipDatas.Length);
		w.Write(this.workShipCount);
		for (int i = 0; i < this.workShipCount; i++)
		{
			ref ShipData ship = ref this.workShipDatas[i];
			w.Write(ship.otherGId);
			w.Write(ship.direction);
			w.Write(ship.maxt);
			w.Write(ship.t);
			w.Write(ship.itemId);
			w.Write(ship.itemCount);
			w.Write(ship.inc);
			w.Write(ship.warp);
		}
		w.Write(this.warperCount);
		w.Write(this.warperMaxCount);
		w.Write(this.warperNecessary);
		w.Write(this.tripRangeDrones);
		w.Write(this.tripRangeShips);
		w.Write(this.warpEnableDist);
		w.Write(this.deliveryDrones);
		w.Write(this.deliveryShips);
		w.Write(this.pilerCount);
		w.Write(this.droneAutoReplenish);
		w.Write(this.shipAutoReplenish);
		w.Write(this.includeOrbitCollector);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.gid = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.planetId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.minerId = r.ReadInt32();
		this.isStellar = r.ReadBoolean();
		this.isCollector = r.ReadBoolean();
		this.isVeinCollector = r.ReadBoolean();
		int storeCount = r.ReadInt32();
		this.storage = new StationStore[storeCount];
		this.collectionIds = new int[storeCount];
		this.collectionPerTick = new double[storeCount];
		this.collectionProgress = new double[storeCount];
		for (int i = 0; i < storeCount; i++)
		{
			this.storage[i].itemId = r.ReadInt32();
			this.storage[i].count = r.ReadInt32();
			this.storage[i].inc = r.ReadInt32();
			this.storage[i].max = r.ReadInt32();
			this.storage[i].totalOrdered = r.ReadInt32();
			this.storage[i].keepMode = r.ReadInt32();
			this.storage[i].localLogic = (ELogisticStorage)r.ReadInt32();
			this.storage[i].remoteLogic = (ELogisticStorage)r.ReadInt32();
			this.collectionIds[i] = r.ReadInt32();
			this.collectionPerTick[i] = r.ReadDouble();
		}
		this.slots = new SlotData[r.ReadInt32()];
		for (int i = 0; i < this.slots.Length; i++)
		{
			this.slots[i].dir = (IODir)r.ReadInt32();
			this.slots[i].storageIdx = r.ReadInt32();
		}
		this.needs = new int[6];
		this.energy = r.ReadInt64();
		this.energyMax = r.ReadInt64();
		this.idleDroneCount = r.ReadInt32();
		this.workDroneDatas = new DroneData[r.ReadInt32()];
		this.workDroneCount = r.ReadInt32();
		for (int i = 0; i < this.workDroneCount; i++)
		{
			ref DroneData drone = ref this.workDroneDatas[i];
			drone.begin = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			drone.end = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			drone.endId = r.ReadInt32();
			drone.direction = r.ReadSingle();
			drone.maxt = r.ReadSingle();
			drone.t = r.ReadSingle();
			drone.itemId = r.ReadInt32();
			drone.itemCount = r.ReadInt32();
			drone.inc = r.ReadInt32();
		}
		this.idleShipCount = r.ReadInt32();
		this.workShipDatas = new ShipData[r.ReadInt32()];
		this.shipRenderers = new ShipRenderingData[this.workShipDatas.Length];
		this.shipUIRenderers = new ShipUIRenderingData[this.workShipDatas.Length];
		this.workShipCount = r.ReadInt32();
		for (int i = 0; i < this.workShipCount; i++)
		{
			ref ShipData ship = ref this.workShipDatas[i];
			ship.otherGId = r.ReadInt32();
			ship.direction = r.ReadSingle();
			ship.maxt = r.ReadSingle();
			ship.t = r.ReadSingle();
			ship.itemId = r.ReadInt32();
			ship.itemCount = r.ReadInt32();
			ship.inc = r.ReadInt32();
			ship.warp = r.ReadBoolean();
		}
		this.warperCount = r.ReadInt32();
		this.warperMaxCount = r.ReadInt32();
		this.warperNecessary = r.ReadBoolean();
		this.tripRangeDrones = r.ReadDouble();
		this.tripRangeShips = r.ReadDouble();
		this.warpEnableDist = r.ReadDouble();
		this.deliveryDrones = r.ReadInt32();
		this.deliveryShips = r.ReadInt32();
		this.pilerCount = r.ReadInt32();
		this.droneAutoReplenish = r.ReadBoolean();
		this.shipAutoReplenish = r.ReadBoolean();
		this.includeOrbitCollector = r.ReadBoolean();
		this.remotePairs = new SupplyDemandPair[16];
		this.remotePairCount = 0;
	}
}
