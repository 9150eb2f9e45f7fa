using System;
using System.IO;

/// <summary>
/// The player's delivery package: up to 20 rows of 5 slots beside the inventory, of which
/// rowCount rows and colCount columns are open. Each slot is set to one item; couriers fill it up
/// to requireCount and take back what goes over recycleCount. A slot holds stackSizeMultiplier
/// stacks of its item.
/// </summary>
public class DeliveryPackage
{
	public struct GRID
	{
		public int itemId;

		public int count;

		public int inc;

		public int stackSize;

		public int stackSizeModified;

		public int requireCount;

		public int recycleCount;

		/// <summary>
		/// Items on their way in (positive) or out (negative).
		/// </summary>
		public int ordered;

		public int clampedRequireCount
		{
			get
			{
				return Math.Min(this.requireCount, this.stackSizeModified);
			}
		}
	}

	private const int kColumns = 5;

	private const int kRows = 20;

	public GRID[] grids;

	public int gridLength;

	public int rowCount;

	public int colCount;

	public int activeCount;

	public int stackSizeMultiplier;

	public bool unlocked;

	public bool enable;

	/// <summary>
	/// Pairs of each slot i lie in gridsPairs from gridsPairOffsets[i] to gridsPairOffsets[i + 1].
	/// </summary>
	public SupplyDemandPair[] gridsPairs;

	public int[] gridsPairOffsets;

	/// <summary>
	/// Slot index to its place among the open slots (-1 when closed), and back.
	/// </summary>
	public int[] _index2pos;

	public int[] _pos2index;

	public event Action onSizeChange;

	public bool unlockedAndEnabled
	{
		get
		{
			return this.unlocked && this.enable;
		}
	}

	public void Init()
	{
		this.gridLength = kColumns * kRows;
		this.grids = new GRID[this.gridLength];
		this.gridsPairs = new SupplyDemandPair[0];
		this.gridsPairOffsets = new int[this.gridLength + 1];
		this._index2pos = new int[this.gridLength];
		this._pos2index = new int[this.gridLength];
		this.RecalcIndexMaps();
	}

	public void SetForNewGame()
	{
		Array.Clear(this.grids, 0, this.grids.Length);
		this.rowCount = 1;
		this.colCount = 2;
		this.stackSizeMultiplier = 1;
		this.unlocked = false;
		this.enable = true;
		this.RecalcIndexMaps();
	}

	public void Free()
	{
		this.grids = null;
		this.gridsPairs = null;
		this.gridsPairOffsets = null;
		this._index2pos = null;
		this._pos2index = null;
		this.onSizeChange = null;
	}

	public bool IsGridActive(int index)
	{
		return index >= 0 && index < this.gridLength && index % kColumns < this.colCount && index / kColumns < this.rowCount;
	}

	public IntVector2 GetXYByIndex(int index)
	{
		return new IntVector2(index % kColumns, index / kColumns);
	}

	public void RecalcIndexMaps()
	{
		this.activeCount = 0;
		for (int i = 0; i < this.gridLength; i++)
		{
			if (this.IsGridActive(i))
			{
				this._index2pos[i] = this.activeCount;
				this._pos2index[this.activeCount] = i;
				this.activeCount++;
			}
			else
			{
				this._index2pos[i] = -1;
			}
		}
		for (int i = this.activeCount; i < this.gridLength; i++)
		{
			this._pos2index[i] = -1;
		}
		for (int i = 0; i < this.gridLength; i++)
		{
			this.grids[i].stackSizeModified = this.grids[i].stackSize * this.stackSizeMultiplier;
		}
	}

	public void NotifySizeChange()
	{
		if (this.colCount > kColumns)
		{
			this.colCount = kColumns;
		}
		if (this.rowCount > kRows)
		{
			this.rowCount = kRows;
		}
		this.RecalcIndexMaps();
		this.onSizeChange?.Invoke();
	}

	public void SetDeliveryItem(int index, int itemId)
	{
		if (index < 0 || index >= this.gridLength)
		{
			return;
		}
		ref GRID grid = ref this.grids[index];
		ItemProto proto = LDB.items.Select(itemId);
		grid.itemId = (proto != null) ? itemId : 0;
		grid.stackSize = (proto != null) ? proto.StackSize : 0;
		grid.stackSizeModified = grid.stackSize * this.stackSizeMultiplier;
		grid.requireCount = grid.stackSizeModified;
		grid.recycleCount = grid.stackSizeModified;
		if (grid.itemId == 0)
		{
			grid.count = 0;
			grid.inc = 0;
		}
	}

	/// <summary>
	/// Adds up to the slot's room; returns how many went in.
	/// </summary>
	public int AddItem(int index, int itemId, int count, int inc, out int remainInc)
	{
		remainInc = inc;
		if (index < 0 || index >= this.gridLength || count <= 0 || this.grids[index].itemId != itemId || itemId <= 0)
		{
			return 0;
		}
		ref GRID grid = ref this.grids[index];
		int add = Math.Min(count, grid.stackSizeModified - grid.count);
		if (add <= 0)
		{
			return 0;
		}
		int addInc = inc * add / count;
		grid.count += add;
		grid.inc += addInc;
		remainInc = inc - addInc;
		return add;
	}

	/// <summary>
	/// Adds into the open slots of that item in turn.
	/// </summary>
	public int AddItem(int itemId, int count, int inc, out int remainInc)
	{
		remainInc = inc;
		int added = 0;
		for (int i = 0; i < this.gridLength && added < count; i++)
		{
			if (this.IsGridActive(i) && this.grids[i].itemId == itemId)
			{
				added += this.AddItem(i, itemId, count - added, remainInc, out remainInc);
			}
		}
		return added;
	}

	/// <summary>
	/// Takes up to count items (all when count is 0) out of a slot.
	/// </summary>
	public void TakeItemFromGrid(int index, ref int itemId, ref int count, out int inc)
	{
		inc = 0;
		if (index < 0 || index >= this.gridLength || this.grids[index].count <= 0)
		{
			count = 0;
			return;
		}
		ref GRID grid = ref this.grids[index];
		int take = (count <= 0 || count > grid.count) ? grid.count : count;
		inc = grid.inc * take / grid.count;
		grid.count -= take;
		grid.inc -= inc;
		itemId = grid.itemId;
		count = take;
	}

	/// <summary>
	/// Gathers each slot's pairs from the dispensers' player pairs.
	/// </summary>
	public void RefreshPairs(DispenserComponent[] dispenserPool, int dispenserCursor)
	{
		int total = 0;
		for (int i = 1; i < dispenserCursor; i++)
		{
			if (dispenserPool[i] != null && dispenserPool[i].id == i)
			{
				total += dispenserPool[i].playerPairCount;
			}
		}
		this.gridsPairs = new SupplyDemandPair[total];
		int cursor = 0;
		for (int g = 0; g < this.gridLength; g++)
		{
			this.gridsPairOffsets[g] = cursor;
			for (int i = 1; i < dispenserCursor; i++)
			{
				DispenserComponent dispenser = dispenserPool[i];
				if (dispenser == null || dispenser.id != i)
				{
					continue;
				}
				for (int p = 0; p < dispenser.playerPairCount; p++)
				{
					if (dispenser.pairs[p].demandIndex == g)
					{
						this.gridsPairs[cursor++] = dispenser.pairs[p];
					}
				}
			}
		}
		this.gridsPairOffsets[this.gridLength] = cursor;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.unlocked);
		w.Write(this.enable);
		w.Write(this.colCount);
		w.Write(this.stackSizeMultiplier);
		for (int i = 0; i < this.gridLength; i++)
		{
			w.Write(this.grids[i].itemId);
			w.Write(this.grids[i].count);
			w.Write(this.grids[i].inc);
			w.Write(this.grids[i].stackSize);
			w.Write(this.grids[i].requireCount);
			w.Write(this.grids[i].recycleCount);
		}
	}

	/// <summary>
	/// rowCount follows the inventory and is set by the player after loading.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.unlocked = r.ReadBoolean();
		this.enable = r.ReadBoolean();
		this.colCount = r.ReadInt32();
		this.stackSizeMultiplier = r.ReadInt32();
		for (int i = 0; i < this.gridLength; i++)
		{
			this.grids[i].itemId = r.ReadInt32();
			this.grids[i].count = r.ReadInt32();
			this.grids[i].inc = r.ReadInt32();
			this.grids[i].stackSize = r.ReadInt32();
			this.grids[i].requireCount = r.ReadInt32();
			this.grids[i].recycleCount = r.ReadInt32();
			this.grids[i].ordered = 0;
		}
	}
}
