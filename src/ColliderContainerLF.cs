/*
 * Keeps ColliderDataLF values in a growable array that starts at 16 slots, and returns each
 * value's index as its handle. Index 0 is never returned, because cursor starts at 1. Freed
 * indices wait in a ring buffer that AddColliderDataLF drains before it appends at cursor.
 * Reaching capacity on an append doubles both arrays.
 */
using System;
using UnityEngine;

public class ColliderContainerLF
{
	public ColliderDataLF[] colliderPool;

	private int[] recycleIds;

	private int recycleBegin;

	private int recycleEnd;

	private int poolCapacity = 16;

	public int cursor = 1;

	public ColliderContainerLF()
	{
		this.colliderPool = new ColliderDataLF[this.poolCapacity];
		this.recycleIds = new int[this.poolCapacity];
	}

	public void Free()
	{
		this.colliderPool = null;
		this.recycleIds = null;
		this.cursor = 1;
		this.recycleBegin = 0;
		this.recycleEnd = 0;
	}

	public int AddColliderDataLF(ColliderDataLF coll)
	{
		if (this.recycleEnd - this.recycleBegin > 0)
		{
			var nextId = this.recycleBegin & (this.poolCapacity - 1);
			this.colliderPool[this.recycleIds[nextId]] = coll;
			this.recycleBegin++;
			// When the queue drains, both counters reset to 0. If the queue is still non-empty
			// when recycleBegin reaches capacity, both counters drop by the capacity, and the mask
			// leaves them pointing at the same ring positions.
			if (this.recycleBegin == this.recycleEnd)
			{
				this.recycleEnd = (this.recycleBegin = 0);
			}
			else if (this.recycleBegin == this.poolCapacity)
			{
				this.recycleBegin -= this.poolCapacity;
				this.recycleEnd -= this.poolCapacity;
			}
			return this.recycleIds[nextId];
		}
		else
		{
			this.recycleEnd = (this.recycleBegin = 0);
			this.colliderPool[this.cursor++] = coll;
			if (this.cursor == this.poolCapacity)
			{
				this.Expand2x();
			}
			return this.cursor - 1;
		}
	}

	public void RemoveColliderDataLF(int index)
	{
		if (this.colliderPool[index].idType == 0)
		{
			return;
		}
		this.colliderPool[index].SetEmpty();
		var nextIndex = this.recycleEnd & (this.poolCapacity - 1);
		this.recycleIds[nextIndex] = index;
		this.recycleEnd++;
	}

	public void Expand2x()
	{
		var newCapacity = this.poolCapacity << 1;
		var oldPool = this.colliderPool;
		this.colliderPool = new ColliderDataLF[newCapacity];
		this.recycleIds = new int[newCapacity];
		Array.Copy(oldPool, this.colliderPool, this.poolCapacity);
		this.poolCapacity = newCapacity;
	}
}
