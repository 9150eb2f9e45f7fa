using System;
using System.IO;

/// <summary>
/// Pool of the items the player has thrown away: trashObjPool holds what is drawn and picked up,
/// trashDataPool where each piece is and how it moves. A slot with item 0 is free.
/// </summary>
public class TrashContainer
{
	public TrashObject[] trashObjPool;

	public TrashData[] trashDataPool;

	public int trashCursor;

	private int trashCapacity;

	private int[] trashRecycle;

	private int trashRecycleCursor;

	public int trashCount
	{
		get
		{
			// Every id below trashCursor is either live or waiting in trashRecycle, e.g. cursor 10
			// with 3 recycled ids gives 7 pieces.
			return this.trashCursor - this.trashRecycleCursor;
		}
	}

	public TrashContainer()
	{
		this.SetCapacity(256);
	}

	public void Free()
	{
		this.trashObjPool = null;
		this.trashDataPool = null;
		this.trashRecycle = null;
		this.trashCursor = 0;
		this.trashRecycleCursor = 0;
		this.trashCapacity = 0;
	}

	private void SetCapacity(int newCapacity)
	{
		TrashObject[] oldObj = this.trashObjPool;
		TrashData[] oldData = this.trashDataPool;
		int[] oldRecycle = this.trashRecycle;
		this.trashObjPool = new TrashObject[newCapacity];
		this.trashDataPool = new TrashData[newCapacity];
		this.trashRecycle = new int[newCapacity];
		if (oldObj != null)
		{
			// trashCapacity still holds the old size here and is updated only after the copy, so
			// exactly the old entries are carried over.
			Array.Copy(oldObj, this.trashObjPool, this.trashCapacity);
			Array.Copy(oldData, this.trashDataPool, this.trashCapacity);
			Array.Copy(oldRecycle, this.trashRecycle, this.trashCapacity);
		}
		this.trashCapacity = newCapacity;
	}

	public int NewTrash(TrashObject obj, TrashData data)
	{
		// Freed ids are reused first, the last freed going out first; only when none is waiting
		// does the cursor give the next new slot.
		int id = (this.trashRecycleCursor > 0) ? this.trashRecycle[--this.trashRecycleCursor] : this.trashCursor++;
		// A new id is at most equal to the capacity, so one doubling covers it, e.g. id 256 at
		// capacity 256 grows the pools to 512.
		if (id >= this.trashCapacity)
		{
			this.SetCapacity(this.trashCapacity * 2);
		}
		this.trashObjPool[id] = obj;
		this.trashDataPool[id] = data;
		return id;
	}

	public void RemoveTrash(int id)
	{
		// An item of 0 or below marks a free slot; returning here keeps an id from being pushed
		// onto trashRecycle twice and then handed to two pieces.
		if (this.trashObjPool[id].item <= 0)
		{
			return;
		}
		this.trashObjPool[id].SetEmpty();
		this.trashDataPool[id] = default(TrashData);
		this.trashRecycle[this.trashRecycleCursor++] = id;
	}

	/// <summary>
	/// Trash meshes are not drawn here; rPos and rRot are what a trash renderer reads.
	/// </summary>
	public void Draw()
	{
	}

	public void Export(BinaryWriter w)
	{
		// This layout (format byte, capacity, cursor, recycle count, pool pairs, recycle ids) must
		// match Import step for step.
		w.Write((byte)0);
		w.Write(this.trashCapacity);
		w.Write(this.trashCursor);
		w.Write(this.trashRecycleCursor);
		// Free slots below the cursor are written too, because the recycled ids saved after them
		// point at those slots.
		for (int i = 0; i < this.trashCursor; i++)
		{
			this.trashObjPool[i].Export(w);
			this.trashDataPool[i].Export(w);
		}
		for (int i = 0; i < this.trashRecycleCursor; i++)
		{
			w.Write(this.trashRecycle[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// With capacity 0 and null pools, SetCapacity allocates fresh arrays and copies nothing
		// from the current ones.
		this.trashCapacity = 0;
		this.trashObjPool = null;
		this.trashDataPool = null;
		this.trashRecycle = null;
		this.SetCapacity(r.ReadInt32());
		this.trashCursor = r.ReadInt32();
		this.trashRecycleCursor = r.ReadInt32();
		for (int i = 0; i < this.trashCursor; i++)
		{
			this.trashObjPool[i].Import(r);
			this.trashDataPool[i].Import(r);
		}
		for (int i = 0; i < this.trashRecycleCursor; i++)
		{
			this.trashRecycle[i] = r.ReadInt32();
		}
	}
}
