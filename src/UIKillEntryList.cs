/*
 * Keeps a growable list of per-model kill entries, with a lookup from model id to slot where -1
 * means absent. Slots below entryDatasCursor are live. Add merges kills into an existing slot or
 * appends a new one, FilterEntries moves rejected entries past the cursor, and three in-place
 * quicksorts order the live range by kill or by model order. Swaps and sorts do not update the
 * lookup; ResetListStatus and RefreshDatasIndices rebuild it. Init must supply modelOrders before
 * any sort runs.
 */
using System;

public class UIKillEntryList
{
	public UIKillEntryData[] entryDatas;

	public int entryDatasCursor;

	public int entryDatasCapacity;

	private int[] entryDatasIndices;

	private int[] modelOrders;

	private int[] modelIndices;

	public UIKillEntryList()
	{
		// Covers model ids 0 to 2047; any larger id indexes out of range.
		entryDatasIndices = new int[2048];
		for (int i = 0; i < 2048; i++)
		{
			entryDatasIndices[i] = -1;
		}
		SetEntryDatasCapacity(8);
	}

	public void Init()
	{
		modelOrders = ModelProto.modelOrders;
		modelIndices = ModelProto.modelIndices;
	}

	public void Free()
	{
		modelOrders = null;
		modelIndices = null;
	}

	/// <summary>
	/// Copies the smaller of the old and new capacity and creates fresh entries only for the added
	/// slots. Going from 8 to 16 keeps 8 and creates 8, while shrinking drops the tail.
	/// </summary>
	private void SetEntryDatasCapacity(int newCapacity)
	{
		UIKillEntryData[] array = entryDatas;
		entryDatas = new UIKillEntryData[newCapacity];
		if (array != null)
		{
			Array.Copy(array, entryDatas, (newCapacity > entryDatasCapacity) ? entryDatasCapacity : newCapacity);
		}
		if (entryDatasCapacity < newCapacity)
		{
			for (int i = entryDatasCapacity; i < newCapacity; i++)
			{
				entryDatas[i] = new UIKillEntryData();
			}
		}
		entryDatasCapacity = newCapacity;
	}

	public int AddData()
	{
		// The post-increment returns the old cursor. When that equals the capacity, the array
		// doubles first, so cursor 8 with capacity 8 returns 8 and leaves capacity 16.
		int result = entryDatasCursor++;
		if (result == entryDatasCapacity)
		{
			SetEntryDatasCapacity(entryDatasCapacity * 2);
		}
		return result;
	}

	public void Add(int _modelId)
	{
		// If the id is already present nothing changes, so duplicates are ignored.
		if (entryDatasIndices[_modelId] >= 0)
		{
			return;
		}
		int num = AddData();
		entryDatas[num].SetValue(_modelId, 0L);
		entryDatasIndices[_modelId] = num;
	}

	public void Add(int _modelId, long _kill)
	{
		int num = entryDatasIndices[_modelId];
		if (num >= 0)
		{
			// Kills for a duplicate id accumulate into the one existing entry.
			entryDatas[num].kill += _kill;
			return;
		}
		int num2 = AddData();
		entryDatas[num2].SetValue(_modelId, _kill);
		entryDatasIndices[_modelId] = num2;
	}

	public void SetEntriesFavorite(int[] favoriteIds)
	{
		for (int i = 0; i < entryDatasCursor; i++)
		{
			// favoriteIds is indexed by model id and holds one mask per model.
			entryDatas[i].favoriteMask = favoriteIds[entryDatas[i].modelId];
		}
	}

	public void FilterEntries(int favoriteMask)
	{
		// Walks backward, so each entry swapped in from the tail has already been checked and
		// kept.
		for (int num = entryDatasCursor - 1; num >= 0; num--)
		{
			UIKillEntryData uIKillEntryData = entryDatas[num];
			ModelProto modelProto = LDB.models.Select(uIKillEntryData.modelId);
			// Drops an entry when a favorite filter is set and the entry shares no bit with it,
			// when its kill is zero, or when its model is missing or has at most 1 HP. The order
			// of the live entries is not preserved.
			if ((!uIKillEntryData.FavoriteMatch(favoriteMask) && favoriteMask > 0) || uIKillEntryData.kill == 0L || modelProto == null || modelProto.HpMax <= 1)
			{
				Swap(num, entryDatasCursor - 1);
				entryDatasCursor--;
			}
		}
	}

	public void Swap(int pIndex, int qIndex)
	{
		UIKillEntryData uIKillEntryData = entryDatas[pIndex];
		entryDatas[pIndex] = entryDatas[qIndex];
		entryDatas[qIndex] = uIKillEntryData;
	}

	/// <summary>
	/// min and max are inclusive bounds. Ties on kill are broken by modelOrders, ascending.
	/// </summary>
	public void QuickSortByKillAsc(UIKillEntryData[] datas, int min, int max)
	{
		if (datas == null || datas.Length == 0)
		{
			return;
		}
		if (min < max)
		{
			int i = PartitionByKillAsc(datas, min, max);
			QuickSortByKillAsc(datas, min, i - 1);
			QuickSortByKillAsc(datas, i + 1, max);
		}
	}

	public int PartitionByKillAsc(UIKillEntryData[] datas, int left, int right)
	{
		// Taking the pivot from the left leaves a hole, which the right and left scans fill in
		// turn. When they meet, the pivot goes into the hole and its index is returned.
		UIKillEntryData uIKillEntryData = datas[left];
		while (left < right)
		{
			while ((uIKillEntryData.kill < datas[right].kill || (uIKillEntryData.kill == datas[right].kill && modelOrders[uIKillEntryData.modelId] <= modelOrders[datas[right].modelId])) && left < right)
			{
				right--;
			}
			if (left < right)
			{
				datas[left] = datas[right];
			}
			while ((datas[left].kill < uIKillEntryData.kill || (datas[left].kill == uIKillEntryData.kill && modelOrders[datas[left].modelId] <= modelOrders[uIKillEntryData.modelId])) && left < right)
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
			datas[left] = uIKillEntryData;
		}
		return left;
	}

	public void QuickSortByKillDesc(UIKillEntryData[] datas, int min, int max)
	{
		if (datas == null || datas.Length == 0)
		{
			return;
		}
		if (min < max)
		{
			int i = PartitionByKillDesc(datas, min, max);
			QuickSortByKillDesc(datas, min, i - 1);
			QuickSortByKillDesc(datas, i + 1, max);
		}
	}

	public int PartitionByKillDesc(UIKillEntryData[] datas, int left, int right)
	{
		// Same as the ascending partition with the kill comparisons reversed; ties still go by
		// modelOrders, ascending.
		UIKillEntryData uIKillEntryData = datas[left];
		while (left < right)
		{
			while ((uIKillEntryData.kill > datas[right].kill || (uIKillEntryData.kill == datas[right].kill && modelOrders[uIKillEntryData.modelId] <= modelOrders[datas[right].modelId])) && left < right)
			{
				right--;
			}
			if (left < right)
			{
				datas[left] = datas[right];
			}
			while ((datas[left].kill > uIKillEntryData.kill || (datas[left].kill == uIKillEntryData.kill && modelOrders[datas[left].modelId] <= modelOrders[uIKillEntryData.modelId])) && left < right)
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
			datas[left] = uIKillEntryData;
		}
		return left;
	}

	public void QuickSortByItemIndex(UIKillEntryData[] datas, int min, int max)
	{
		if (datas == null || datas.Length == 0)
		{
			return;
		}
		if (min < max)
		{
			int i = PartitionByItemIndex(datas, min, max);
			QuickSortByItemIndex(datas, min, i - 1);
			QuickSortByItemIndex(datas, i + 1, max);
		}
	}

	public int PartitionByItemIndex(UIKillEntryData[] datas, int left, int right)
	{
		// Same hole-filling scheme, comparing only modelOrders.
		UIKillEntryData uIKillEntryData = datas[left];
		while (left < right)
		{
			while (modelOrders[uIKillEntryData.modelId] <= modelOrders[datas[right].modelId] && left < right)
			{
				right--;
			}
			if (left < right)
			{
				datas[left] = datas[right];
			}
			while (modelOrders[datas[left].modelId] <= modelOrders[uIKillEntryData.modelId] && left < right)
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
			datas[left] = uIKillEntryData;
		}
		return left;
	}

	public void PrepareDisplayEntries(int lastCursor)
	{
		// Restores the live count and zeroes the kills, so a new pass of Add(modelId, kill)
		// refills the existing slots.
		entryDatasCursor = lastCursor;
		for (int i = 0; i < entryDatasCursor; i++)
		{
			entryDatas[i].kill = 0L;
		}
	}

	public void ResetListStatus()
	{
		// Covers every allocated entry, not just the live ones, and returns their ids to absent.
		int num = entryDatas.Length;
		for (int i = 0; i < num; i++)
		{
			entryDatasIndices[entryDatas[i].modelId] = -1;
		}
	}

	public void RefreshDatasIndices(int lastCursor)
	{
		// Maps the id of each of the first lastCursor entries to its current position, for example
		// after a sort.
		for (int i = 0; i < lastCursor; i++)
		{
			entryDatasIndices[entryDatas[i].modelId] = i;
		}
	}
}
