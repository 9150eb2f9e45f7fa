using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A logistics dispenser standing on a storage box. Its couriers carry its item (filter) to the
/// player's delivery package where a slot asks for more, and take back what a slot holds beyond
/// its recycle count. A pair's negative id is the player's slot -(slot + 1).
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

	private const long kTripEnergy = 300000L;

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
				if (this.CheckDeliveryRange(home, playerPos, (maxCos < -0.999) ? -1.0 : maxCos, out double _))
				{
					this.playerDeliveryCondition = EPlayerDeliveryCondition.InRange;
					if (this.energy >= kTripEnergy)
					{
						this.playerDeliveryCondition = EPlayerDeliveryCondition.EnergyEnough;
						this.DispatchToPlayer(package, home, playerPos, courierSpeed, courierCarries);
					}
				}
			}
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
						package.grids[slot].ordered -= added;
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
				courier.direction = -1f;
				courier.t = 0f;
				continue;
			}
			if (courier.itemCount > 0)
			{
				int added = (this.storage != null) ? this.storage.AddItemStacked(courier.itemId, courier.itemCount, courier.inc, out int remainInc) : 0;
				if (added < courier.itemCount)
				{
					this.Holdup(courier.itemId, courier.itemCount - added, 0);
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
		for (int p = 0; p < this.playerPairCount && this.idleCourierCount > 0 && this.workCourierCount < this.workCourierDatas.Length; p++)
		{
			ref SupplyDemandPair pair = ref this.pairs[p];
			int slot = pair.demandIndex;
			if (slot < 0 || slot >= package.gridLength)
			{
				continue;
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
			if (provide)
			{
				int want = grid.clampedRequireCount - grid.count - grid.ordered;
				if (want <= 0 || this.storage == null)
				{
					continue;
				}
				int itemId = this.filter;
				carry = Math.Min(want, courierCarries);
				this.storage.TakeTailItems(ref itemId, ref carry, out inc, false);
				if (carry <= 0)
				{
					continue;
				}
				grid.ordered += carry;
			}
			else
			{
				int surplus = grid.count + grid.ordered - grid.recycleCount;
				if (grid.recycleCount <= 0 || surplus <= 0)
				{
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
			if (provide)
			{
				order.otherOrdered = carry;
			}
			this.workCourierCount++;
			this.idleCourierCount--;
			this.energy -= kTripEnergy;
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
		w.Write(this.holdupItemCount);
		for (int i = 0; i < this.holdupItemCount; i++)
		{
			this.holdupPackage[i].Export(w);
		}
	}

	/// <summary>
	/// Couriers out on a trip come home with the save: they are loaded as idle.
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
