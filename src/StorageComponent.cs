using System;
using System.IO;

/// <summary>
/// A grid of item stacks: a storage box, the player's package, or a machine's serving slots.
/// Storage boxes stack on each other; previous/next link the neighbours and bottom/top the ends
/// of the stack, each as an id with its cached object. The last <see cref="bans"/> grids are
/// closed to automatic input and output when useBan is passed.
/// </summary>
public class StorageComponent
{
	/// <summary>
	/// One slot: the item, how many, their spray points, the per-slot filter and stack size.
	/// </summary>
	public struct GRID
	{
		public int itemId;

		public int filter;

		public int count;

		public int stackSize;

		public int inc;
	}

	/// <summary>
	/// Stack size of each item id, filled from the item table when the first storage is made.
	/// </summary>
	public static int[] itemStackCount = new int[12000];

	public int id;

	public int entityId;

	public int previous;

	public int next;

	public int bottom;

	public int top;

	public StorageComponent previousStorage;

	public StorageComponent nextStorage;

	public StorageComponent bottomStorage;

	public StorageComponent topStorage;

	public EStorageType type;

	public int size;

	public int bans;

	public GRID[] grids;

	public bool isPlayerInventory;

	/// <summary>
	/// Grid the next search for items starts from; -1 when the storage is empty.
	/// </summary>
	public int searchStart;

	/// <summary>
	/// Item that last found this storage full (-1 none), so inserters skip it until its contents change.
	/// </summary>
	public int lastFullItem;

	/// <summary>
	/// Filter that last found this storage empty (-1 none).
	/// </summary>
	public int lastEmptyItem;

	public bool changed;

	public bool isEmpty
	{
		get
		{
			for (int i = 0; i < this.size; i++)
			{
				if (this.grids[i].count > 0)
				{
					return false;
				}
			}
			return true;
		}
	}

	public event Action onStorageChange;

	public event Action onStorageSizeChange;

	private static bool stackCountsLoaded;

	/// <summary>
	/// Fills itemStackCount once the item table is loaded.
	/// </summary>
	private static void LoadStackCounts()
	{
		if (stackCountsLoaded || LDB.items == null || LDB.items.dataArray == null)
		{
			return;
		}
		ItemProto[] items = LDB.items.dataArray;
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i] != null && items[i].ID > 0 && items[i].ID < itemStackCount.Length)
			{
				itemStackCount[items[i].ID] = items[i].StackSize;
			}
		}
		stackCountsLoaded = true;
	}

	public StorageComponent(int _size)
	{
		LoadStackCounts();
		this.size = _size;
		this.grids = new GRID[_size];
		this.searchStart = -1;
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
	}

	public void Free()
	{
		this.grids = null;
		this.previousStorage = null;
		this.nextStorage = null;
		this.bottomStorage = null;
		this.topStorage = null;
		this.onStorageChange = null;
		this.onStorageSizeChange = null;
	}

	/// <summary>
	/// Empties the storage and its links, keeping the grid buffer.
	/// </summary>
	public void SetEmpty()
	{
		this.previous = 0;
		this.next = 0;
		this.bottom = 0;
		this.top = 0;
		this.previousStorage = null;
		this.nextStorage = null;
		this.bottomStorage = null;
		this.topStorage = null;
		this.type = EStorageType.Default;
		this.bans = 0;
		Array.Clear(this.grids, 0, this.grids.Length);
		this.searchStart = -1;
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
		this.changed = false;
	}

	/// <summary>
	/// Grows or shrinks the grid, keeping the slots that still fit.
	/// </summary>
	public void SetSize(int _size)
	{
		if (_size == this.size && this.grids != null && this.grids.Length == _size)
		{
			return;
		}
		GRID[] old = this.grids;
		this.grids = new GRID[_size];
		if (old != null)
		{
			Array.Copy(old, this.grids, Math.Min(old.Length, _size));
		}
		this.size = _size;
		if (this.bans > _size)
		{
			this.bans = _size;
		}
		this.onStorageSizeChange?.Invoke();
		this.NotifyStorageChange();
	}

	public void SetBans(int _bans)
	{
		this.bans = Math.Max(0, Math.Min(_bans, this.size));
		this.lastFullItem = -1;
		this.NotifyStorageChange();
	}

	public void NotifyStorageChange()
	{
		this.changed = true;
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
		this.UpdateSearchStart();
		this.onStorageChange?.Invoke();
	}

	private void UpdateSearchStart()
	{
		this.searchStart = -1;
		for (int i = 0; i < this.size; i++)
		{
			if (this.grids[i].count > 0)
			{
				this.searchStart = i;
				return;
			}
		}
	}

	private int StackOf(int itemId, int gridIndex)
	{
		if (this.type == EStorageType.Filtered || this.type == EStorageType.DeliveryFiltered)
		{
			if (this.grids[gridIndex].stackSize > 0)
			{
				return this.grids[gridIndex].stackSize;
			}
		}
		return (itemId > 0 && itemId < itemStackCount.Length && itemStackCount[itemId] > 0) ? itemStackCount[itemId] : 1;
	}

	/// <summary>
	/// A grid takes what its filter lets in; a fuel, ammo, bomb or fighter storage only items of that kind.
	/// </summary>
	private bool GridAccepts(int gridIndex, int itemId)
	{
		int filter = this.grids[gridIndex].filter;
		return (filter == 0 || filter == itemId) && this.type switch
		{
			EStorageType.Fuel => LDB.items.Select(itemId)?.HeatValue > 0L,
			EStorageType.Ammo => LDB.items.Select(itemId)?.isAmmo == true,
			EStorageType.Bomb => LDB.items.Select(itemId)?.isBomb == true,
			EStorageType.Fighter => LDB.items.Select(itemId)?.isFighter == true,
			_ => true
		};
	}

	/// <summary>
	/// Splits inc in proportion: taking n of count items with inc points takes n*inc/count points.
	/// </summary>
	private static int SplitInc(int count, int inc, int take)
	{
		if (count <= 0)
		{
			return 0;
		}
		return (int)((long)inc * take / count);
	}

	/// <summary>
	/// Adds up to count items, first onto stacks of the same item and then into empty grids;
	/// returns how many went in. remainInc is the spray points of the items left out.
	/// </summary>
	public int AddItem(int itemId, int count, int inc, out int remainInc, bool useBan = false)
	{
		return this.AddItemRange(itemId, count, inc, 0, useBan ? (this.size - this.bans) : this.size, out remainInc);
	}

	/// <summary>
	/// Adds up to count items within the grids [gridStart, gridStart + gridLength).
	/// </summary>
	public int AddItem(int itemId, int count, int gridStart, int gridLength, int inc, out int remainInc)
	{
		return this.AddItemRange(itemId, count, inc, gridStart, Math.Min(gridStart + gridLength, this.size), out remainInc);
	}

	private int AddItemRange(int itemId, int count, int inc, int begin, int end, out int remainInc)
	{
		remainInc = inc;
		if (itemId <= 0 || count <= 0)
		{
			return 0;
		}
		int left = count;
		for (int pass = 0; pass < 2 && left > 0; pass++)
		{
			for (int i = begin; i < end && left > 0; i++)
			{
				ref GRID grid = ref this.grids[i];
				if (!this.GridAccepts(i, itemId))
				{
					continue;
				}
				if ((pass == 0 && grid.itemId == itemId && grid.count > 0) || (pass == 1 && grid.count == 0))
				{
					int room = this.StackOf(itemId, i) - grid.count;
					if (room <= 0)
					{
						continue;
					}
					int put = Math.Min(room, left);
					int putInc = SplitInc(left, remainInc, put);
					grid.itemId = itemId;
					grid.stackSize = this.StackOf(itemId, i);
					grid.count += put;
					grid.inc += putInc;
					left -= put;
					remainInc -= putInc;
				}
			}
		}
		if (left < count)
		{
			this.NotifyStorageChange();
		}
		return count - left;
	}

	/// <summary>
	/// Adds items the way a player drops them in: onto existing stacks first, then empty grids.
	/// </summary>
	public int AddItemStacked(int itemId, int count, int inc, out int remainInc)
	{
		return this.AddItemRange(itemId, count, inc, 0, this.size, out remainInc);
	}

	/// <summary>
	/// Adds into the banned grids at the end first, then into the open ones.
	/// </summary>
	public int AddItemBanGridFirst(int itemId, int count, int inc, out int remainInc)
	{
		int added = this.AddItemRange(itemId, count, inc, this.size - this.bans, this.size, out remainInc);
		if (added < count)
		{
			added += this.AddItemRange(itemId, count - added, remainInc, 0, this.size - this.bans, out remainInc);
		}
		return added;
	}

	/// <summary>
	/// Puts a whole cargo stack in or nothing.
	/// </summary>
	public bool AddWholeCargo(ref Cargo cargo, bool useBan)
	{
		int end = useBan ? (this.size - this.bans) : this.size;
		int room = 0;
		for (int i = 0; i < end && room < cargo.stack; i++)
		{
			if (!this.GridAccepts(i, cargo.item))
			{
				continue;
			}
			if (this.grids[i].count == 0)
			{
				room += this.StackOf(cargo.item, i);
			}
			else if (this.grids[i].itemId == cargo.item)
			{
				room += this.StackOf(cargo.item, i) - this.grids[i].count;
			}
		}
		if (room < cargo.stack)
		{
			return false;
		}
		this.AddItemRange(cargo.item, cargo.stack, cargo.inc, 0, end, out int _);
		return true;
	}

	public int GetItemCount(int itemId)
	{
		int total = 0;
		for (int i = 0; i < this.size; i++)
		{
			if (this.grids[i].itemId == itemId)
			{
				total += this.grids[i].count;
			}
		}
		return total;
	}

	public int GetItemCount(int itemId, out int inc)
	{
		int total = 0;
		inc = 0;
		for (int i = 0; i < this.size; i++)
		{
			if (this.grids[i].itemId == itemId)
			{
				total += this.grids[i].count;
				inc += this.grids[i].inc;
			}
		}
		return total;
	}

	/// <summary>
	/// Takes up to count items from the last grids backwards. An itemId of 0 takes the first item
	/// found and reports its id; count and itemId come back as what was taken.
	/// </summary>
	public void TakeTailItems(ref int itemId, ref int count, out int inc, bool useBan = false)
	{
		inc = 0;
		int want = count;
		int got = 0;
		int end = useBan ? (this.size - this.bans) : this.size;
		for (int i = end - 1; i >= 0 && got < want; i--)
		{
			ref GRID grid = ref this.grids[i];
			if (grid.count <= 0 || (itemId != 0 && grid.itemId != itemId))
			{
				continue;
			}
			itemId = grid.itemId;
			int take = Math.Min(grid.count, want - got);
			int takeInc = SplitInc(grid.count, grid.inc, take);
			grid.count -= take;
			grid.inc -= takeInc;
			inc += takeInc;
			got += take;
			if (grid.count == 0)
			{
				grid.itemId = grid.filter;
				grid.inc = 0;
			}
		}
		count = got;
		if (got > 0)
		{
			this.NotifyStorageChange();
		}
	}

	/// <summary>
	/// With itemId 0, takes an item that is in needs. Returns whether the storage holds any needed
	/// item at all.
	/// </summary>
	public bool TakeTailItems(ref int itemId, ref int count, int[] needs, out int inc, bool useBan = false)
	{
		inc = 0;
		int end = useBan ? (this.size - this.bans) : this.size;
		bool hasNeeded = false;
		for (int i = end - 1; i >= 0; i--)
		{
			int gridItem = this.grids[i].itemId;
			if (this.grids[i].count > 0 && (itemId == 0 || gridItem == itemId) && Array.IndexOf(needs, gridItem) >= 0)
			{
				hasNeeded = true;
				int take = count;
				this.TakeTailItems(ref gridItem, ref take, out inc, useBan);
				itemId = gridItem;
				count = take;
				return true;
			}
		}
		count = 0;
		return hasNeeded;
	}

	/// <summary>
	/// Like TakeTailItems, but itemId comes back 0 when nothing came out.
	/// </summary>
	public void TakeTailItemsFiltered(ref int itemId, ref int count, out int inc, bool useBan = false)
	{
		this.TakeTailItems(ref itemId, ref count, out inc, useBan);
		if (count == 0)
		{
			itemId = 0;
		}
	}

	/// <summary>
	/// Takes up to count items out of one grid; all of them when count is 0 or more than it holds.
	/// </summary>
	public void TakeItemFromGrid(int gridIndex, ref int itemId, ref int count, out int inc)
	{
		inc = 0;
		if (gridIndex < 0 || gridIndex >= this.size)
		{
			itemId = 0;
			count = 0;
			return;
		}
		ref GRID grid = ref this.grids[gridIndex];
		if (grid.count <= 0)
		{
			itemId = 0;
			count = 0;
			return;
		}
		int take = (count <= 0 || count > grid.count) ? grid.count : count;
		itemId = grid.itemId;
		inc = SplitInc(grid.count, grid.inc, take);
		grid.count -= take;
		grid.inc -= inc;
		if (grid.count == 0)
		{
			grid.itemId = grid.filter;
			grid.inc = 0;
		}
		count = take;
		this.NotifyStorageChange();
	}

	/// <summary>
	/// Sets a grid's filter with the item's normal stack size.
	/// </summary>
	public void SetFilter(int gridIndex, int filterId)
	{
		int stack = (filterId > 0 && filterId < itemStackCount.Length) ? itemStackCount[filterId] : 0;
		this.SetFilterDirect(gridIndex, filterId, stack);
	}

	public void SetFilterDirect(int gridIndex, int filterId, int stackSize)
	{
		if (gridIndex < 0 || gridIndex >= this.size)
		{
			return;
		}
		ref GRID grid = ref this.grids[gridIndex];
		grid.filter = filterId;
		grid.stackSize = stackSize;
		if (grid.count == 0)
		{
			grid.itemId = filterId;
		}
		this.NotifyStorageChange();
	}

	/// <summary>
	/// Merges stacks of the same item and orders the grids by item id, empty grids last; with
	/// filters in place the grids keep their places.
	/// </summary>
	public void Sort(bool notify = true)
	{
		int end = this.size;
		for (int i = 0; i < end; i++)
		{
			if (this.grids[i].filter != 0)
			{
				return;
			}
		}
		GRID[] items = new GRID[end];
		Array.Copy(this.grids, items, end);
		Array.Clear(this.grids, 0, end);
		Array.Sort(items, (a, b) => ((a.count > 0) ? a.itemId : int.MaxValue).CompareTo((b.count > 0) ? b.itemId : int.MaxValue));
		int slot = 0;
		for (int i = 0; i < end; i++)
		{
			int left = items[i].count;
			int leftInc = items[i].inc;
			while (left > 0 && slot < end)
			{
				ref GRID grid = ref this.grids[slot];
				if (grid.count > 0 && grid.itemId != items[i].itemId)
				{
					slot++;
					continue;
				}
				int room = this.StackOf(items[i].itemId, slot) - grid.count;
				if (room <= 0)
				{
					slot++;
					continue;
				}
				int put = Math.Min(room, left);
				int putInc = SplitInc(left, leftInc, put);
				grid.itemId = items[i].itemId;
				grid.stackSize = this.StackOf(items[i].itemId, slot);
				grid.count += put;
				grid.inc += putInc;
				left -= put;
				leftInc -= putInc;
			}
		}
		if (notify)
		{
			this.NotifyStorageChange();
		}
	}

	/// <summary>
	/// Moves every item of this storage into another, noting each moved amount in the bundle.
	/// </summary>
	public void TransferTo(StorageComponent other, ItemBundle bundle)
	{
		for (int i = 0; i < this.size; i++)
		{
			ref GRID grid = ref this.grids[i];
			if (grid.count <= 0 || grid.itemId <= 0)
			{
				continue;
			}
			int itemId = grid.itemId;
			int added = other.AddItemStacked(itemId, grid.count, grid.inc, out int remainInc);
			if (added > 0)
			{
				grid.count -= added;
				grid.inc = (grid.count > 0) ? remainInc : 0;
				if (grid.count == 0)
				{
					grid.itemId = grid.filter;
				}
				bundle.Alter(itemId, added);
			}
		}
		this.NotifyStorageChange();
	}

	/// <summary>
	/// Shows the item that fills most of the storage on its sign, with its count.
	/// </summary>
	public void SetSkimSign(SignData[] entitySignPool)
	{
		int bestItem = 0;
		int bestCount = 0;
		for (int i = 0; i < this.size; i++)
		{
			if (this.grids[i].count > 0)
			{
				int itemCount = this.GetItemCount(this.grids[i].itemId);
				if (itemCount > bestCount)
				{
					bestCount = itemCount;
					bestItem = this.grids[i].itemId;
				}
			}
		}
		entitySignPool[this.entityId].iconType = (uint)((bestItem > 0) ? 1 : 0);
		entitySignPool[this.entityId].iconId0 = (uint)bestItem;
		entitySignPool[this.entityId].count0 = bestCount;
	}

	/// <summary>
	/// A storage on its own: its own bottom and top.
	/// </summary>
	public void InitConn()
	{
		this.previous = 0;
		this.next = 0;
		this.bottom = this.id;
		this.top = this.id;
		this.previousStorage = null;
		this.nextStorage = null;
		this.bottomStorage = this;
		this.topStorage = this;
	}

	public void FindConnRefs(StorageComponent[] storagePool)
	{
		this.previousStorage = (this.previous > 0) ? storagePool[this.previous] : null;
		this.nextStorage = (this.next > 0) ? storagePool[this.next] : null;
		this.bottomStorage = (this.bottom > 0) ? storagePool[this.bottom] : null;
		this.topStorage = (this.top > 0) ? storagePool[this.top] : null;
	}

	/// <summary>
	/// Splits the stack above this storage: this one becomes the top of the lower part and the one
	/// above the bottom of the upper part.
	/// </summary>
	public void CutNext()
	{
		StorageComponent up = this.nextStorage;
		this.next = 0;
		this.nextStorage = null;
		for (StorageComponent s = this; s != null; s = s.previousStorage)
		{
			s.top = this.id;
			s.topStorage = this;
		}
		if (up != null)
		{
			up.previous = 0;
			up.previousStorage = null;
			for (StorageComponent s = up; s != null; s = s.nextStorage)
			{
				s.bottom = up.id;
				s.bottomStorage = up;
			}
		}
	}

	/// <summary>
	/// The caller writes id and size first; the links are saved as ids and found again on load.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.previous);
		w.Write(this.next);
		w.Write(this.bottom);
		w.Write(this.top);
		w.Write((int)this.type);
		w.Write(this.size);
		w.Write(this.bans);
		for (int i = 0; i < this.size; i++)
		{
			w.Write(this.grids[i].itemId);
			w.Write(this.grids[i].filter);
			w.Write(this.grids[i].count);
			w.Write(this.grids[i].stackSize);
			w.Write(this.grids[i].inc);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.previous = r.ReadInt32();
		this.next = r.ReadInt32();
		this.bottom = r.ReadInt32();
		this.top = r.ReadInt32();
		this.type = (EStorageType)r.ReadInt32();
		int newSize = r.ReadInt32();
		if (this.grids == null || this.grids.Length != newSize)
		{
			this.grids = new GRID[newSize];
		}
		this.size = newSize;
		this.bans = r.ReadInt32();
		for (int i = 0; i < this.size; i++)
		{
			this.grids[i].itemId = r.ReadInt32();
			this.grids[i].filter = r.ReadInt32();
			this.grids[i].count = r.ReadInt32();
			this.grids[i].stackSize = r.ReadInt32();
			this.grids[i].inc = r.ReadInt32();
		}
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
		this.UpdateSearchStart();
	}
}
