/*
 * Stores ColliderData values in a growable array and hands out their indices as handles, reusing
 * freed slots before appending new ones. RemoveColliderData clears a slot and queues its index in
 * a ring buffer. AddColliderData takes from that queue when it holds entries; otherwise it writes
 * at cursor and doubles the arrays once cursor reaches capacity.
 */
using System;
using UnityEngine;

public class ColliderContainer
{
	public ColliderData[] colliderPool;

	private int[] recycleIds;

	private int recycleBegin;

	private int recycleEnd;

	private int poolCapacity = 128;

	/// <summary>
	/// Starts at 1, so index 0 is never handed out.
	/// </summary>
	public int cursor = 1;

	public ColliderContainer()
	{
		this.colliderPool = new ColliderData[this.poolCapacity];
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

	public int AddColliderData(ColliderData coll)
	{
		if (this.recycleEnd - this.recycleBegin > 0)
		{
			// Masking by poolCapacity - 1 needs the capacity to be a power of two, which 128 and
			// each doubling keep.
			var nextId = this.recycleBegin & (this.poolCapacity - 1);
			this.colliderPool[this.recycleIds[nextId]] = coll;
			this.recycleBegin++;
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

	public void RemoveColliderData(int index)
	{
		// An idType of 0 marks a slot that is already empty, so a second removal does not queue
		// the index again.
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
		this.colliderPool = new ColliderData[newCapacity];
		this.recycleIds = new int[newCapacity];
		Array.Copy(oldPool, this.colliderPool, this.poolCapacity);
		this.poolCapacity = newCapacity;
	}
}
