using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A logistics dispenser standing on a storage box. Its couriers carry its item (filter) to the
/// player's delivery package where a slot asks for more, and take back what a slot holds beyond
/// its recycle count. A pair's negative id is the player's slot -(slot + 1). Set to supply, it
/// also sends its item to the dispensers of the same item set to demand, while their storage has
/// room for it.
/// </summary>
public class DispenserComponent
{
	/// <summary>
	/// How far the dispenser got towards serving the player this tick; later stages include the
	/// earlier ones, and the order matters to the callers that compare them.
	/// </summary>
	public enum EPlayerDeliveryCondition
	{
		None,
		Traversed,
		HasCourier,
		HasPair,
		InRange,
		EnergyEnough
	}

	public int id;

	public int entityId;

	public int pcId;

	public int filter;

	public StorageComponent storage;

	public long energy;

	public long energyMax;

	public int idleCourierCount;

	public int workCourierCount;

	public CourierData[] workCourierDatas;

	public DeliveryLogisticOrder[] orders;

	public SupplyDemandPair[] pairs;

	public int pairCount;

	public int playerPairCount;

	/// <summary>
	/// Items couriers brought back that the storage had no room for.
	/// </summary>
	public DispenserStore[] holdupPackage;

	public int holdupItemCount;

	/// <summary>
	/// Items on their way out of (negative) or into the storage.
	/// </summary>
	public int storageOrdered;

	public bool courierAutoReplenish;

	/// <summary>
	/// Whether the dispenser serves the player: supplying slots, taking back surplus, or both.
	/// </summary>
	public EPlayerDeliveryMode playerMode = EPlayerDeliveryMode.Both;

	public EStorageDeliveryMode storageMode;

	public EPlayerDeliveryCondition playerDeliveryCondition;

	public void Init(int _id, int _entityId, int _pcId, PrefabDesc desc)
	{
		this.id = _id;
		this.entityId = _entityId;
		this.pcId = _pcId;
		int couriers = Math.Max(desc.dispenserMaxCourierCount, 0);
		this.workCourierDatas = new CourierData[couriers];
		this.orders = new DeliveryLogisticOrder[couriers];
		this.energyMax = desc.dispenserMaxEnergyAcc;
		this.pairs = new SupplyDemandPair[8];
		this.holdupPackage = new DispenserStore[8];
	}

	public void Free()
	{
		this.id = 0;
		this.storage = null;
		this.workCourierDatas = null;
		this.orders = null;
		this.pairs = null;
		this.holdupPackage = null;
	}

	/// <summary>
	/// When the dispenser goes: what its couriers on the way out had ordered is taken off the
	/// player's slots and the demanding dispensers.
	/// </summary>
	public void CancelOrders(DispenserComponent[] dispenserPool, DeliveryPackage package)
	{
		for (int i = 0; i < this.workCourierCount; i++)
		{
			int otherId = this.orders[i].otherId;
			if (this.workCourierDatas[i].direction <= 0f)
			{
				continue;
			}
			if (otherId < 0 && package != null && -otherId - 1 < package.gridLength)
			{
				package.grids[-otherId - 1].ordered -= this.orders[i].otherOrdered;
			}
			else if (otherId > 0 && dispenserPool[otherId] != null && dispenserPool[otherId].id == otherId)
			{
				dispenserPool[otherId].storageOrdered = Math.Max(0, dispenserPool[otherId].storageOrdered - this.orders[i].otherOrdered);
			}
		}
	}

	public void SetPCState(PowerConsumerComponent[] consumerPool)
	{
		consumerPool[this.pcId].SetRequiredEnergy(this.energy < this.energyMax);
	}

	/// <summary>
	/// Takes the item the storage under it holds most of as the filter, when none is set.
	/// </summary>
	public void GuessFilter(PlanetFactory factory)
	{
		if (this.filter > 0 || this.storage == null)
		{
			return;
		}
		int best = 0;
		int bestCount = 0;
		for (StorageComponent s = this.storage.bottomStorage ?? this.storage; s != null; s = s.nextStorage)
		{
			for (int i = 0; i < s.size; i++)
			{
				int count = s.GetItemCount(s.grids[i].itemId);
				if (s.grids[i].itemId > 0 && count > bestCount)
				{
					bestCount = count;
					best = s.grids[i].itemId;
				}
			}
		}
		this.filter = best;
		factory.entitySignPool[this.entityId].iconId0 = (uint)best;
		factory.entitySignPool[this.entityId].iconType = (uint)((best > 0) ? 1 : 0);
	}

	/// <summary>
	/// Whether the player is within the delivery angle (cosine maxCos) of the dispenser, seen from
	/// the planet's centre; distance is the straight distance to the player.
	/// </summary>
	public bool CheckDeliveryRange(Vector3 dispenserPos, Vector3 playerPos, double maxCos, out double distance)
	{
		distance = (dispenserPos - playerPos).magnitude;
		double cos = Vector3.Dot(dispenserPos.normalized, playerPos.normalized);
		return cos >= maxCos;
	}

	public void ClearPairs()
	{
		this.pairCount = 0;
		this.playerPairCount = 0;
	}

	public void AddPair(int supplyId, int demandId, int demandIndex, bool withPlayer)
	{
		if (this.pairCount == this.pairs.Length)
		{
			Array.Resize(ref this.pairs, this.pairs.Length * 2);
		}
		SupplyDemandPair pair = default(SupplyDemandPair);
		pair.supplyId = supplyId;
		pair.demandId = demandId;
		pair.demandIndex = demandIndex;
		if (withPlayer)
		{
			this.pairs[this.pairCount++] = this.pairs[this.playerPairCount];
			this.pairs[this.playerPairCount++] = pair;
			return;
		}
		this.pairs[this.pairCount++] = pair;
	}

	/// <summary>
	/// Works out how far it can serve the player, sends an idle courier along a player pair that
	/// wants something (or holds too much), and moves every working courier on; at the end of
	/// its trip a courier unloads, and on coming home it puts what it carries into the storage.
	/// </summary>
	public void InternalTick(PlanetFactory factory, DispenserComponent[] dispenserPool, Player player, Vector3 playerPos, float dt, float courierSpeed, int courierCarries)
	{
		Vector3 home = factory.entityPool[this.entityId].pos;
		DeliveryPackage package = (player != null) ? player.deliveryPackage : null;
		this.playerDeliveryCondition = EPlayerDeliveryCondition.None;
		if (package != null && package.unlockedAndEnabled && this.playerPairCount > 0)
		{
			this.playerDeliveryCondition = EPlayerDeliveryCondition.Traversed;
			if (this.idleCourierCount > 0)
			{
				this.playerDeliveryCondition = EPlayerDeliveryCondition.HasCourier;
			}
			if (this.idleCourierCount > 0 && this.AnyPlayerSlotWaiting(package))
			{
				this.playerDeliveryCondition = EPlayerDeliveryCondition.HasPair;
				double maxCos = Math.Cos(factory.gameData.history.dispenserDeliveryMaxAngle * Math.PI / 180.0);
				if (this.CheckDeliveryRange(home, playerPos, (maxCos < -0.999) ? -1.0 : maxCos, out double distance))
				{
					this.playerDeliveryCondition = EPlayerDeliveryCondition.InRange;
					if (this.energy >= TripEnergy(distance))
					{
						this.playerDeliveryCondition = EPlayerDeliveryCondition.EnergyEnough;
						this.DispatchToPlayer(package, home, playerPos, courierSpeed, courierCarries);
					}
				}
			}
		}
		if (this.storageMode == EStorageDeliveryMode.Supply && this.idleCourierCount > 0 && this.storage != null)
		{
			this.DispatchToDispensers(factory, dispenserPool, home, courierSpeed, courierCarries);
		}
		if (this.holdupItemCount > 0 && this.storage != null)
		{
			this.ReturnHoldup();
		}
		for (int i = this.workCourierCount - 1; i >= 0; i--)
		{
			ref CourierData courier = ref this.workCourierDatas[i];
			ref DeliveryLogisticOrder order = ref this.orders[i];
			courier.t += dt;
			if (courier.t < courier.maxt)
			{
				continue;
			}
			if (courier.direction > 0f)
			{
				if (courier.endId < 0 && package != null)
				{
					int slot = -courier.endId - 1;
					if (courier.itemCount > 0)
					{
						int added = package.AddItem(slot, courier.itemId, courier.itemCount, courier.inc, out int remainInc);
						courier.itemCount -= added;
						courier.inc = remainInc;
						package.grids[slot].ordered -= order.otherOrdered;
					}
					else
					{
						int itemId = courier.itemId;
						int want = -order.otherOrdered;
						int count = want;
						package.TakeItemFromGrid(slot, ref itemId, ref count, out int inc);
						courier.itemCount = count;
						courier.inc = inc;
						package.grids[slot].ordered += want;
					}
				}
				else if (courier.endId > 0)
				{
					this.Unload(dispenserPool, ref courier, ref order);
				}
				courier.direction = -1f;
				courier.t = 0f;
				continue;
			}
			if (courier.itemCount > 0)
			{
				int added = this.AddToStack(courier.itemId, courier.itemCount, courier.inc, out int remainInc);
				if (added < courier.itemCount)
				{
					this.Holdup(courier.itemId, courier.itemCount - added, remainInc);
				}
			}
			this.idleCourierCount++;
			this.workCourierDatas[i] = this.workCourierDatas[this.workCourierCount - 1];
			this.orders[i] = this.orders[this.workCourierCount - 1];
			this.workCourierCount--;
		}
	}

	private bool AnyPlayerSlotWaiting(DeliveryPackage package)
	{
		for (int p = 0; p < this.playerPairCount; p++)
		{
			int slot = this.pairs[p].demandIndex;
			if (slot < 0 || slot >= package.gridLength)
			{
				continue;
			}
			ref DeliveryPackage.GRID grid = ref package.grids[slot];
			bool provide = this.pairs[p].supplyId == this.id;
			if ((provide && grid.clampedRequireCount > grid.count + grid.ordered) || (!provide && grid.recycleCount > 0 && grid.count + grid.ordered > grid.recycleCount))
			{
				return true;
			}
		}
		return false;
	}

	private void DispatchToPlayer(DeliveryPackage package, Vector3 home, Vector3 playerPos, float courierSpeed, int courierCarries)
	{
		long tripEnergy = TripEnergy(Vector3.Distance(home, playerPos));
		for (int p = 0; p < this.playerPairCount && this.idleCourierCount > 0 && this.workCourierCount < this.workCourierDatas.Length; p++)
		{
			ref SupplyDemandPair pair = ref this.pairs[p];
			int slot = pair.demandIndex;
			if (slot < 0 || slot >= package.gridLength)
			{
				continue;
			}
			if (this.energy < tripEnergy)
			{
				return;
			}
			ref DeliveryPackage.GRID grid = ref package.grids[slot];
			int carry = 0;
			int inc = 0;
			bool provide = pair.supplyId == this.id;
			if (provide && this.playerMode != EPlayerDeliveryMode.Supply && this.playerMode != EPlayerDeliveryMode.Both)
			{
				continue;
			}
			if (!provide && this.playerMode != EPlayerDeliveryMode.Recycle && this.playerMode != EPlayerDeliveryMode.Both)
			{
				continue;
			}
			// The pair's runtime state is what the delivery slot shows: 0 under way, 1 nothing
			// to do, 3 nothing to give; for taking back, 2 nothing to do, 1 no room to put it.
			if (provide)
			{
				int want = grid.clampedRequireCount - grid.count - grid.ordered;
				if (want <= 0 || this.storage == null)
				{
					pair.runtimeState = 1;
					continue;
				}
				carry = this.TakeFromStack(this.filter, Math.Min(want, courierCarries), out inc);
				if (carry <= 0)
				{
					pair.runtimeState = 3;
					continue;
				}
				grid.ordered += carry;
			}
			else
			{
				int surplus = grid.count + grid.ordered - grid.recycleCount;
				if (grid.recycleCount <= 0 || surplus <= 0)
				{
					pair.runtimeState = 2;
					continue;
				}
				if (this.storage == null || this.RoomFor(this.filter) <= 0)
				{
					pair.runtimeState = 1;
					continue;
				}
				surplus = Math.Min(surplus, courierCarries);
				grid.ordered -= surplus;
				this.orders[this.workCourierCount].otherOrdered = -surplus;
			}
			ref CourierData courier = ref this.workCourierDatas[this.workCourierCount];
			ref DeliveryLogisticOrder order = ref this.orders[this.workCourierCount];
			courier.begin = home;
			courier.end = playerPos;
			courier.endId = -(slot + 1);
			courier.direction = 1f;
			courier.t = 0f;
			courier.maxt = Mathf.Max(0.5f, Vector3.Distance(home, playerPos) / Mathf.Max(courierSpeed, 0.01f));
			courier.itemId = this.filter;
			courier.itemCount = carry;
			courier.inc = inc;
			order.itemId = this.filter;
			order.otherId = -(slot + 1);
			order.thisOrdered = provide ? -carry : 0;
			pair.runtimeState = 0;
			if (provide)
			{
				order.otherOrdered = carry;
			}
			this.workCourierCount++;
			this.idleCourierCount--;
			this.energy -= tripEnergy;
		}
	}

	/// <summary>
	/// Sends a courier with its item along each pair to a demanding dispenser whose storage has room
	/// beyond what is already on its way there.
	/// </summary>
	private void DispatchToDispensers(PlanetFactory factory, DispenserComponent[] dispenserPool, Vector3 home, float courierSpeed, int courierCarries)
	{
		for (int p = this.playerPairCount; p < this.pairCount && this.idleCourierCount > 0 && this.workCourierCount < this.workCourierDatas.Length; p++)
		{
			int otherId = this.pairs[p].demandId;
			if (this.pairs[p].supplyId != this.id || otherId <= 0)
			{
				continue;
			}
			DispenserComponent other = dispenserPool[otherId];
			if (other == null || other.id != otherId || other.storageMode != EStorageDeliveryMode.Demand || other.filter != this.filter || other.storage == null)
			{
				continue;
			}
			Vector3 end = factory.entityPool[other.entityId].pos;
			float distance = Vector3.Distance(home, end);
			long tripEnergy = TripEnergy(distance);
			if (this.energy < tripEnergy)
			{
				continue;
			}
			int want = Math.Min(other.RoomFor(this.filter) - other.storageOrdered, courierCarries);
			if (want <= 0)
			{
				continue;
			}
			int carry = this.TakeFromStack(this.filter, want, out int inc);
			if (carry <= 0)
			{
				return;
			}
			other.storageOrdered += carry;
			ref CourierData courier = ref this.workCourierDatas[this.workCourierCount];
			ref DeliveryLogisticOrder order = ref this.orders[this.workCourierCount];
			courier.begin = home;
			courier.end = end;
			courier.endId = otherId;
			courier.direction = 1f;
			courier.t = 0f;
			courier.maxt = Mathf.Max(0.5f, distance / Mathf.Max(courierSpeed, 0.01f));
			courier.itemId = this.filter;
			courier.itemCount = carry;
			courier.inc = inc;
			order.itemId = this.filter;
			order.otherId = otherId;
			order.thisOrdered = -carry;
			order.otherOrdered = carry;
			this.workCourierCount++;
			this.idleCourierCount--;
			this.energy -= tripEnergy;
		}
	}

	/// <summary>
	/// A courier at a demanding dispenser puts its load into that storage as far as it goes; what
	/// does not fit, or what the dispenser no longer asks for, it carries back.
	/// </summary>
	private void Unload(DispenserComponent[] dispenserPool, ref CourierData courier, ref DeliveryLogisticOrder order)
	{
		DispenserComponent other = dispenserPool[courier.endId];
		if (other == null || other.id != courier.endId)
		{
			return;
		}
		other.storageOrdered = Math.Max(0, other.storageOrdered - order.otherOrdered);
		order.otherOrdered = 0;
		if (other.filter != courier.itemId || other.storage == null)
		{
			return;
		}
		int added = other.AddToStack(courier.itemId, courier.itemCount, courier.inc, out int remainInc);
		courier.itemCount -= added;
		courier.inc = remainInc;
	}

	/// <summary>
	/// Energy for one trip there and back, as the delivery panel reckons it.
	/// </summary>
	private static long TripEnergy(double distance)
	{
		return (long)(distance * 20000.0 + 100000.0);
	}

	/// <summary>
	/// Takes up to count of an item from the storage stack, from the top box down.
	/// </summary>
	private int TakeFromStack(int itemId, int count, out int inc)
	{
		inc = 0;
		int got = 0;
		for (StorageComponent s = this.storage; s != null && got < count; s = s.previousStorage)
		{
			int id = itemId;
			int take = count - got;
			s.TakeTailItems(ref id, ref take, out int takeInc, false);
			got += take;
			inc += takeInc;
		}
		return got;
	}

	/// <summary>
	/// Puts items into the storage stack from the bottom box up, keeping out of banned grids.
	/// </summary>
	private int AddToStack(int itemId, int count, int inc, out int remainInc)
	{
		remainInc = inc;
		if (this.storage == null)
		{
			return 0;
		}
		int added = 0;
		for (StorageComponent s = this.storage.bottomStorage ?? this.storage; s != null && added < count; s = s.nextStorage)
		{
			added += s.AddItem(itemId, count - added, remainInc, out remainInc, true);
		}
		return added;
	}

	/// <summary>
	/// How many of an item the open grids of the storage stack can still take.
	/// </summary>
	private int RoomFor(int itemId)
	{
		int stack = (itemId < StorageComponent.itemStackCount.Length && StorageComponent.itemStackCount[itemId] > 0) ? StorageComponent.itemStackCount[itemId] : 1;
		int room = 0;
		for (StorageComponent s = this.storage.bottomStorage ?? this.storage; s != null; s = s.nextStorage)
		{
			for (int i = 0; i < s.size - s.bans; i++)
			{
				ref StorageComponent.GRID grid = ref s.grids[i];
				if (grid.filter != 0 && grid.filter != itemId)
				{
					continue;
				}
				if (grid.count == 0)
				{
					room += stack;
				}
				else if (grid.itemId == itemId)
				{
					room += Math.Max(0, stack - grid.count);
				}
			}
		}
		return room;
	}

	/// <summary>
	/// Puts held-up items back into the storage as room comes free.
	/// </summary>
	private void ReturnHoldup()
	{
		for (int i = this.holdupItemCount - 1; i >= 0; i--)
		{
			ref DispenserStore store = ref this.holdupPackage[i];
			int added = this.AddToStack(store.itemId, store.count, store.inc, out int remainInc);
			store.count -= added;
			store.inc = remainInc;
			if (store.count <= 0)
			{
				this.holdupItemCount--;
				this.holdupPackage[i] = this.holdupPackage[this.holdupItemCount];
				this.holdupPackage[this.holdupItemCount] = default(DispenserStore);
			}
		}
	}

	private void Holdup(int itemId, int count, int inc)
	{
		for (int i = 0; i < this.holdupItemCount; i++)
		{
			if (this.holdupPackage[i].itemId == itemId)
			{
				this.holdupPackage[i].count += count;
				this.holdupPackage[i].inc += inc;
				return;
			}
		}
		if (this.holdupItemCount == this.holdupPackage.Length)
		{
			Array.Resize(ref this.holdupPackage, this.holdupPackage.Length * 2);
		}
		this.holdupPackage[this.holdupItemCount].itemId = itemId;
		this.holdupPackage[this.holdupItemCount].count = count;
		this.holdupPackage[this.holdupItemCount].inc = inc;
		this.holdupItemCount++;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.filter);
		w.Write(this.energy);
		w.Write(this.energyMax);
		w.Write(this.idleCourierCount + this.workCourierCount);
		w.Write(this.workCourierDatas.Length);
		w.Write(this.courierAutoReplenish);
		w.Write((int)this.playerMode);
		w.Write((int)this.storageMode);
		int loaded = 0;
		for (int i = 0; i < this.workCourierCount; i++)
		{
			if (this.workCourierDatas[i].itemCount > 0)
			{
				loaded++;
			}
		}
		w.Write(this.holdupItemCount + loaded);
		for (int i = 0; i < this.holdupItemCount; i++)
		{
			this.holdupPackage[i].Export(w);
		}
		for (int i = 0; i < this.workCourierCount; i++)
		{
			if (this.workCourierDatas[i].itemCount > 0)
			{
				DispenserStore cargo = default(DispenserStore);
				cargo.itemId = this.workCourierDatas[i].itemId;
				cargo.count = this.workCourierDatas[i].itemCount;
				cargo.inc = this.workCourierDatas[i].inc;
				cargo.Export(w);
			}
		}
	}

	/// <summary>
	/// Couriers out on a trip come home with the save: they are loaded as idle, and what they
	/// carried is held up to go back into the storage (the orders they were on are not saved).
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.filter = r.ReadInt32();
		this.energy = r.ReadInt64();
		this.energyMax = r.ReadInt64();
		this.idleCourierCount = r.ReadInt32();
		this.workCourierCount = 0;
		int couriers = r.ReadInt32();
		this.workCourierDatas = new CourierData[couriers];
		this.orders = new DeliveryLogisticOrder[couriers];
		this.courierAutoReplenish = r.ReadBoolean();
		this.playerMode = (EPlayerDeliveryMode)r.ReadInt32();
		this.storageMode = (EStorageDeliveryMode)r.ReadInt32();
		this.holdupItemCount = r.ReadInt32();
		this.holdupPackage = new DispenserStore[Math.Max(8, this.holdupItemCount)];
		for (int i = 0; i < this.holdupItemCount; i++)
		{
			this.holdupPackage[i].Import(r);
		}
		this.pairs = new SupplyDemandPair[8];
	}
}
