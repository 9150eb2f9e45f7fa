using System;
using System.IO;

/// <summary>
/// The interstellar side of logistics: every stellar station (and orbital collector) of the
/// galaxy by its global id, gid, and the vessel trade pairs between them.
/// </summary>
public class GalacticTransport
{
	public GameData gameData;

	public StationComponent[] stationPool;

	public int stationCursor = 1;

	private int stationCapacity;

	private int[] stationRecycle;

	private int stationRecycleCursor;

	public int remotePairCount;

	private LogisticShipRenderer _shipRenderer;

	private LogisticShipUIRenderer _shipUIRenderer;

	/// <summary>
	/// Made on first use, as it needs the vessel's model.
	/// </summary>
	public LogisticShipRenderer shipRenderer
	{
		get
		{
			if (this._shipRenderer == null)
			{
				this._shipRenderer = new LogisticShipRenderer(this);
			}
			return this._shipRenderer;
		}
	}

	public LogisticShipUIRenderer shipUIRenderer
	{
		get
		{
			if (this._shipUIRenderer == null)
			{
				this._shipUIRenderer = new LogisticShipUIRenderer(this);
			}
			return this._shipUIRenderer;
		}
	}

	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.stationCapacity = 0;
		this.stationPool = null;
		this.stationRecycle = null;
		this.SetStationCapacity(64);
		this.stationCursor = 1;
		this.stationRecycleCursor = 0;
		this.remotePairCount = 0;
	}

	public void SetForNewGame()
	{
		this.stationCursor = 1;
		this.stationRecycleCursor = 0;
		this.remotePairCount = 0;
		Array.Clear(this.stationPool, 0, this.stationPool.Length);
	}

	public void Free()
	{
		this._shipRenderer?.Destroy();
		this._shipRenderer = null;
		this._shipUIRenderer?.Destroy();
		this._shipUIRenderer = null;
		this.stationPool = null;
		this.stationRecycle = null;
		this.gameData = null;
	}

	private void SetStationCapacity(int newCapacity)
	{
		StationComponent[] old = this.stationPool;
		int[] oldRecycle = this.stationRecycle;
		this.stationPool = new StationComponent[newCapacity];
		this.stationRecycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, this.stationPool, Math.Min(this.stationCapacity, newCapacity));
			Array.Copy(oldRecycle, this.stationRecycle, Math.Min(this.stationCapacity, newCapacity));
		}
		this.stationCapacity = newCapacity;
	}

	public void AddStationComponent(int planetId, StationComponent station)
	{
		int gid = (this.stationRecycleCursor > 0) ? this.stationRecycle[--this.stationRecycleCursor] : this.stationCursor++;
		if (gid >= this.stationCapacity)
		{
			this.SetStationCapacity(this.stationCapacity * 2);
		}
		station.gid = gid;
		station.planetId = planetId;
		this.stationPool[gid] = station;
	}

	public void RemoveStationComponent(int gid)
	{
		if (gid <= 0 || gid >= this.stationCursor || this.stationPool[gid] == null)
		{
			return;
		}
		StationComponent station = this.stationPool[gid];
		// Vessels of other stations on their way here turn back with their loads, so none flies to a
		// station that takes this gid later.
		for (int g = 1; g < this.stationCursor; g++)
		{
			StationComponent other = this.stationPool[g];
			for (int i = 0; other != null && other.gid == g && i < other.workShipCount; i++)
			{
				ref ShipData ship = ref other.workShipDatas[i];
				if (ship.otherGId != gid || ship.direction <= 0f)
				{
					continue;
				}
				int k = station.StoreIndexOf(ship.itemId);
				if (k >= 0)
				{
					station.storage[k].totalOrdered -= ship.itemCount;
				}
				ship.otherGId = 0;
			}
		}
		this.stationPool[gid] = null;
		this.stationRecycle[this.stationRecycleCursor++] = gid;
		this.RefreshTraffic(0);
	}

	/// <summary>
	/// A loaded station takes its global slot back.
	/// </summary>
	public void SetStationComponent(int gid, StationComponent station)
	{
		while (gid >= this.stationCapacity)
		{
			this.SetStationCapacity(this.stationCapacity * 2);
		}
		this.stationPool[gid] = station;
	}

	/// <summary>
	/// After loading, a slot below the cursor that no station took and that is not recycled is
	/// handed back to the recycle list.
	/// </summary>
	public void Arragement()
	{
		for (int gid = 1; gid < this.stationCursor; gid++)
		{
			if (this.stationPool[gid] != null && this.stationPool[gid].gid != gid)
			{
				this.stationPool[gid] = null;
			}
			if (this.stationPool[gid] == null && Array.IndexOf(this.stationRecycle, gid, 0, this.stationRecycleCursor) < 0)
			{
				this.stationRecycle[this.stationRecycleCursor++] = gid;
			}
		}
	}

	/// <summary>
	/// Pairs every remote supply slot with every remote demand slot of the same item on another
	/// planet. A pair lists the supplying and demanding gids; its demandIndex is the supplying
	/// station's slot. The argument names the station that changed; all pairs are rebuilt.
	/// </summary>
	public void RefreshTraffic(int changedGid)
	{
		this.remotePairCount = 0;
		for (int s = 1; s < this.stationCursor; s++)
		{
			StationComponent supply = this.stationPool[s];
			if (supply != null && supply.gid == s)
			{
				supply.remotePairCount = 0;
			}
		}
		for (int s = 1; s < this.stationCursor; s++)
		{
			StationComponent supply = this.stationPool[s];
			if (supply == null || supply.gid != s || supply.storage == null)
			{
				continue;
			}
			for (int i = 0; i < supply.storage.Length; i++)
			{
				if (supply.storage[i].itemId <= 0 || supply.storage[i].remoteLogic != ELogisticStorage.Supply)
				{
					continue;
				}
				for (int d = 1; d < this.stationCursor; d++)
				{
					StationComponent demand = this.stationPool[d];
					if (demand == null || demand.gid != d || d == s || demand.planetId == supply.planetId || demand.storage == null)
					{
						continue;
					}
					for (int j = 0; j < demand.storage.Length; j++)
					{
						if (demand.storage[j].itemId == supply.storage[i].itemId && demand.storage[j].remoteLogic == ELogisticStorage.Demand)
						{
							SupplyDemandPair pair = default(SupplyDemandPair);
							pair.supplyId = s;
							pair.demandId = d;
							pair.demandIndex = i;
							AddPair(supply, pair);
							AddPair(demand, pair);
							this.remotePairCount++;
						}
					}
				}
			}
		}
	}

	private static void AddPair(StationComponent station, SupplyDemandPair pair)
	{
		if (station.remotePairCount == station.remotePairs.Length)
		{
			Array.Resize(ref station.remotePairs, station.remotePairs.Length * 2);
		}
		station.remotePairs[station.remotePairCount++] = pair;
	}

	/// <summary>
	/// The stations themselves are saved with their planets; this keeps the id bookkeeping.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.stationCapacity);
		w.Write(this.stationCursor);
		w.Write(this.stationRecycleCursor);
		for (int i = 0; i < this.stationRecycleCursor; i++)
		{
			w.Write(this.stationRecycle[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.stationCapacity = 0;
		this.stationPool = null;
		this.stationRecycle = null;
		this.SetStationCapacity(r.ReadInt32());
		this.stationCursor = r.ReadInt32();
		this.stationRecycleCursor = r.ReadInt32();
		for (int i = 0; i < this.stationRecycleCursor; i++)
		{
			this.stationRecycle[i] = r.ReadInt32();
		}
	}
}
