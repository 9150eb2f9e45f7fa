/*
 * Gathers per-item production and consumption totals into a growable array of entries, with a
 * fixed table from item id to slot so that repeated Add calls for one item merge into one entry.
 * Slots below entryDatasCursor are the live entries; FilterEntries moves rejected entries past the
 * cursor instead of deleting them, and PrepareDisplayEntries later restores the cursor and zeroes
 * the totals for reuse. The quicksorts break ties by the item order table taken in Init, so Init
 * must run before any sort. Swaps and sorts do not update the id table; RefreshDatasIndices and
 * ResetListStatus rebuild or clear it.
 */
using System;

public class UIProductEntryList
{
	public UIProductEntryList()
	{
		// Item ids index this table directly, so every id passed to Add must be below 12000; -1
		// marks an id with no slot.
		this.entryDatasIndices = new int[12000];
		for (int i = 0; i < 12000; i++)
		{
			this.entryDatasIndices[i] = -1;
		}
		// Starts with 8 preallocated entries, which AddData doubles as needed.
		this.SetEntryDatasCapacity(8);
	}

	public void Init()
	{
		this.itemIndices = ItemProto.itemIndices;
	}

	public void Free()
	{
		this.itemIndices = null;
	}

	/// <summary>
	/// Copies the first min(old, new) slots and creates fresh entries only above the old capacity,
	/// so growing from 8 to 16 keeps slots 0 to 7 and fills 8 to 15.
	/// </summary>
	private void SetEntryDatasCapacity(int newCapacity)
	{
		UIProductEntryData[] array = this.entryDatas;
		this.entryDatas = new UIProductEntryData[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.entryDatas, (newCapacity > this.entryDatasCapacity) ? this.entryDatasCapacity : newCapacity);
		}
		if (this.entryDatasCapacity < newCapacity)
		{
			for (int i = this.entryDatasCapacity; i < newCapacity; i++)
			{
				this.entryDatas[i] = new UIProductEntryData();
			}
		}
		this.entryDatasCapacity = newCapacity;
	}

	/// <summary>
	/// Returns the old cursor as the new slot. Growth happens only when that slot equals capacity:
	/// cursor 8 with capacity 8 returns 8 and doubles capacity to 16, so slot 8 exists.
	/// </summary>
	public int AddData()
	{
		UIProductEntryList uiproductEntryList = this;
		int num = uiproductEntryList.entryDatasCursor;
		uiproductEntryList.entryDatasCursor = num + 1;
		int num2 = num;
		if (num == this.entryDatasCapacity)
		{
			this.SetEntryDatasCapacity(this.entryDatasCapacity * 2);
		}
		return num2;
	}

	/// <summary>
	/// An id that already has a slot is left as it is.
	/// </summary>
	public void Add(int _itemId)
	{
		if (this.entryDatasIndices[_itemId] >= 0)
		{
			return;
		}
		int num = this.AddData();
		this.entryDatas[num].SetValue(_itemId, 0L, 0L, 0L);
		this.entryDatasIndices[_itemId] = num;
	}

	/// <summary>
	/// Either adds to the totals in the item's existing slot or claims a new slot and records it,
	/// so two calls for one id end in a single entry.
	/// </summary>
	public void Add(int _itemId, long _production, long _consumption)
	{
		int num = this.entryDatasIndices[_itemId];
		if (num >= 0)
		{
			UIProductEntryData uiproductEntryData = this.entryDatas[num];
			uiproductEntryData.production += _production;
			uiproductEntryData.consumption += _consumption;
			return;
		}
		int num2 = this.AddData();
		this.entryDatas[num2].SetValue(_itemId, _production, _consumption, 0L);
		this.entryDatasIndices[_itemId] = num2;
	}

	public void Add(int _itemId, long _production, long _consumption, long _accumulated)
	{
		int num = this.entryDatasIndices[_itemId];
		if (num >= 0)
		{
			UIProductEntryData uiproductEntryData = this.entryDatas[num];
			uiproductEntryData.production += _production;
			uiproductEntryData.consumption += _consumption;
			uiproductEntryData.accumulated += _accumulated;
			return;
		}
		int num2 = this.AddData();
		this.entryDatas[num2].SetValue(_itemId, _production, _consumption, _accumulated);
		this.entryDatasIndices[_itemId] = num2;
	}

	/// <summary>
	/// favoriteIds is indexed by item id, so it must cover every id among the live entries.
	/// </summary>
	public void SetEntriesFavorite(int[] favoriteIds)
	{
		for (int i = 0; i < this.entryDatasCursor; i++)
		{
			this.entryDatas[i].favoriteMask = favoriteIds[this.entryDatas[i].itemId];
		}
	}

	/// <summary>
	/// Walks down from the last live slot so that the entry swapped in from the end has already
	/// been checked. An entry is dropped when a positive mask does not match it, when both
	/// production and consumption are zero, or when its id is 11901, 11902 or 11903.
	/// </summary>
	public void FilterEntries(int favoriteMask)
	{
		for (int i = this.entryDatasCursor - 1; i >= 0; i--)
		{
			UIProductEntryData uiproductEntryData = this.entryDatas[i];
			if ((!uiproductEntryData.FavoriteMatch(favoriteMask) && favoriteMask > 0) || (uiproductEntryData.production == 0L && uiproductEntryData.consumption == 0L) || uiproductEntryData.itemId == 11901 || uiproductEntryData.itemId == 11902 || uiproductEntryData.itemId == 11903)
			{
				this.Swap(i, this.entryDatasCursor - 1);
				this.entryDatasCursor--;
			}
		}
	}

	public void Swap(int pIndex, int qIndex)
	{
		UIProductEntryData uiproductEntryData = this.entryDatas[pIndex];
		this.entryDatas[pIndex] = this.entryDatas[qIndex];
		this.entryDatas[qIndex] = uiproductEntryData;
	}

	/// <summary>
	/// Sorts datas[min..max] inclusive.
	/// </summary>
	public void QuickSortByProductionAsc(UIProductEntryData[] datas, int min, int max)
	{
		if (datas == null || datas.Length == 0)
		{
			return;
		}
		if (min < max)
		{
			int num = this.PartitionByProductionAsc(datas, min, max);
			this.QuickSortByProductionAsc(datas, min, num - 1);
			this.QuickSortByProductionAsc(datas, num + 1, max);
		}
	}

	/// <summary>
	/// The pivot taken from datas[left] leaves a hole, which is filled in turn from the right by a
	/// smaller element and from the left by a larger one until both ends meet and the pivot goes
	/// there; equal production is ordered by itemIndices. Example with production 5, 3, 8: right
	/// skips 8, 3 fills slot 0, left meets right at 1, and 5 goes there, giving 3, 5, 8 and
	/// returning 1.
	/// </summary>
	public int PartitionByProductionAsc(UIProductEntryData[] datas, int left, int right)
	{
		UIProductEntryData uiproductEntryData = datas[left];
        while (left < right)
        {
            while ((uiproductEntryData.production < datas[right].production || (uiproductEntryData.production == datas[right].production && this.itemIndices[uiproductEntryData.itemId] <= this.itemIndices[datas[right].itemId])) && left < right)
            {
                right--;
            }
            if (left < right)
            {
                datas[left] = datas[right];
            }
            while ((datas[left].production < uiproductEntryData.production || (datas[left].production == uiproductEntryData.production && this.itemIndices[datas[left].itemId] <= this.itemIndices[uiproductEntryData.itemId])) && left < right)
            {
                left++;
            }
            if (left < right)
            {
                datas[right] = datas[left];
            }
        }
		if (left == right)
		{
			datas[left] = uiproductEntryData;
		}
		return left;
	}

	public void QuickSortByProductionDesc(UIProductEntryData[] datas, int min, int max)
	{
		if (datas == null || datas.Length == 0)
		{
			return;
		}
		if (min < max)
		{
			int num = this.PartitionByProductionDesc(datas, min, max);
			this.QuickSortByProductionDesc(datas, min, num - 1);
			this.QuickSortByProductionDesc(datas, num + 1, max);
		}
	}

	/// <summary>
	/// Same scheme with larger production first; ties still follow ascending itemIndices.
	/// </summary>
	public int PartitionByProductionDesc(UIProductEntryData[] datas, int left, int right)
	{
		UIProductEntryData uiproductEntryData = datas[left];
        while (left < right)
        {
            while ((uiproductEntryData.production > datas[right].production || (uiproductEntryData.production == datas[right].production && this.itemIndices[uiproductEntryData.itemId] <= this.itemIndices[datas[right].itemId])) && left < right)
            {
                right--;
            }
            if (left < right)
            {
                datas[left] = datas[right];
            }
            while ((datas[left].production > uiproductEntryData.production || (datas[left].production == uiproductEntryData.production && this.itemIndices[datas[left].itemId] <= this.itemIndices[uiproductEntryData.itemId])) && left < right)
            {
                left++;
            }
            if (left < right)
            {
                datas[right] = datas[left];
            }
        }
		if (left == right)
		{
			datas[left] = uiproductEntryData;
		}
		return left;
	}

	public void QuickSortByItemIndex(UIProductEntryData[] datas, int min, int max)
	{
		if (datas == null || datas.Length == 0)
		{
			return;
		}
		if (min < max)
		{
			int num = this.PartitionByItemIndex(datas, min, max);
			this.QuickSortByItemIndex(datas, min, num - 1);
			this.QuickSortByItemIndex(datas, num + 1, max);
		}
	}

	/// <summary>
	/// Same scheme, ordered only by itemIndices.
	/// </summary>
	public int PartitionByItemIndex(UIProductEntryData[] datas, int left, int right)
	{
		UIProductEntryData uiproductEntryData = datas[left];
        while (left < right)
        {
            while (this.itemIndices[uiproductEntryData.itemId] <= this.itemIndices[datas[right].itemId] && left < right)
            {
                right--;
            }
            if (left < right)
            {
                datas[left] = datas[right];
            }
            while (this.itemIndices[datas[left].itemId] <= this.itemIndices[uiproductEntryData.itemId] && left < right)
            {
                left++;
            }
            if (left < right)
            {
                datas[right] = datas[left];
            }
        }
		if (left == right)
		{
			datas[left] = uiproductEntryData;
		}
		return left;
	}

	/// <summary>
	/// Setting the cursor back brings entries hidden by FilterEntries into the live range again,
	/// and each slot keeps its item id while its totals start from zero.
	/// </summary>
	public void PrepareDisplayEntries(int lastCursor)
	{
		this.entryDatasCursor = lastCursor;
		for (int i = 0; i < this.entryDatasCursor; i++)
		{
			UIProductEntryData uiproductEntryData = this.entryDatas[i];
			uiproductEntryData.production = 0L;
			uiproductEntryData.consumption = 0L;
			uiproductEntryData.accumulated = 0L;
		}
	}

	/// <summary>
	/// Covers every slot in the array, including spare entries past the cursor.
	/// </summary>
	public void ResetListStatus()
	{
		int num = this.entryDatas.Length;
		for (int i = 0; i < num; i++)
		{
			this.entryDatasIndices[this.entryDatas[i].itemId] = -1;
		}
	}

	/// <summary>
	/// Needed after swaps and sorts have moved entries away from the slots the table records.
	/// </summary>
	public void RefreshDatasIndices(int lastCursor)
	{
		for (int i = 0; i < lastCursor; i++)
		{
			this.entryDatasIndices[this.entryDatas[i].itemId] = i;
		}
	}

	public UIProductEntryData[] entryDatas;
	public int entryDatasCursor;
	public int entryDatasCapacity;
	private int[] entryDatasIndices;
	/// <summary>
	/// Item id to display order, the tie-break key for the sorts; null after Free.
	/// </summary>
	private int[] itemIndices;
}
