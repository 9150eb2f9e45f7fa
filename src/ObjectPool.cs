using System;
using System.IO;

/// <summary>
/// Pool of reference objects indexed by ID. Slot 0 is never issued, cursor is one past the highest
/// issued ID, and recycleIds is a stack of freed IDs that are reused before new IDs are issued. A
/// slot is live when buffer[id] is not null and its ID equals id. Capacity grows by doubling from
/// 8, and Flush shrinks it again. Export and Import write and read capacity, cursor, recycle count,
/// each slot's ID with its data, then the recycle stack.
/// </summary>
public class ObjectPool<T> where T : class, IPoolElement, new()
{
	public T[] buffer;
	public int capacity;
	public int cursor = 1;
	public int[] recycleIds;
	public int recycleCursor = 0;

	public int count
	{
		// For example, cursor 6 (IDs 1 to 5 issued) with 2 IDs recycled gives 3 live elements.
		get { return this.cursor - this.recycleCursor - 1; }
	}

	public T this[int index]
	{
		// Returns the slot as stored, which can be null or a dead element with ID 0.
		get { return this.buffer[index]; }
	}

	public void Reset()
	{
		if (this.buffer != null)
		{
			for (int index = 1; index < this.cursor; index++)
			{
				if (this.buffer[index] != null && this.buffer[index].ID == index)
				{
					this.buffer[index].Reset();
					this.buffer[index] = null;
				}
			}
		}
		// Live elements are reset first. The fresh 8-slot arrays then drop dead objects as well.
		this.buffer = new T[8];
		this.cursor = 1;
		this.capacity = 8;
		this.recycleIds = new int[8];
		this.recycleCursor = 0;
	}

	public void Free()
	{
		if (this.buffer != null)
		{
			for (int index = 1; index < this.cursor; index++)
			{
				if (this.buffer[index] != null && this.buffer[index].ID == index)
				{
					this.buffer[index].Reset();
					this.buffer[index] = null;
				}
			}
		}
		// Add still works after this, because growth starts from capacity 0 and allocates 8 slots.
		this.buffer = null;
		this.cursor = 1;
		this.capacity = 0;
		this.recycleIds = null;
		this.recycleCursor = 0;
	}

	public void SetCapacity(int newCap)
	{
		if (newCap < 0) newCap = 0;
		if (this.capacity == newCap) return;
		// Shrinking below cursor is refused so issued IDs keep their slots. Only 0 releases both
		// arrays.
		if (newCap > 0 && newCap < this.cursor) return;
		T[] prevbuffer = this.buffer;
		int[] prevrec = this.recycleIds;
		if (newCap > 0)
		{
			this.buffer = new T[newCap];
			this.recycleIds = new int[newCap];
		}
		else
		{
			this.buffer = null;
			this.recycleIds = null;
		}
		if (prevbuffer != null && this.buffer != null)
		{
			// Copies the smaller of the old and new capacities. The recycle stack is copied only
			// when it is not empty.
			Array.Copy(prevbuffer, this.buffer, newCap > this.capacity ? this.capacity : newCap);
			if (this.recycleCursor > 0)
				Array.Copy(prevrec, this.recycleIds, newCap > this.capacity ? this.capacity : newCap);
		}
		this.capacity = newCap;
	}

	public T Add()
	{
		int id = 0;
		if (this.recycleCursor > 0)
		{
			// Pops the most recently freed ID. An ID of 0 cannot be valid because slot 0 is never
			// issued.
			id = this.recycleIds[--this.recycleCursor];
			if (id == 0) throw new Exception("Pool recycle array was corrupted!");
		}
		else
		{
			id = this.cursor++;
			if (id > 268435455) throw new Exception("Pool max size reached!");
			int newcap = this.capacity;
			// For example, capacity 8 with id 8 grows to 16, and capacity 0 grows to 8.
			while (id >= newcap)
			{
				if (newcap < 8)
					newcap = 8;
				else newcap *= 2;
			}
			if (newcap != this.capacity) SetCapacity(newcap);
		}
		// Existing objects are reset and reused. Only empty slots get a new T.
		if (this.buffer[id] == null)
		{
			this.buffer[id] = new T();
		}
		else
		{
			this.buffer[id].Reset();
		}
		this.buffer[id].ID = id;
		return this.buffer[id];
	}

	public void Remove(int id)
	{
		if (this.buffer[id] != null)
		{
			// The ID check stops a second Remove of the same slot from pushing its ID twice. When
			// the pool becomes empty, the IDs restart at 1 and the objects stay in place for
			// reuse.
			if (this.buffer[id].ID != 0)
				this.recycleIds[this.recycleCursor++] = id;
			this.buffer[id].Reset();
			this.buffer[id].ID = 0;
		}
		if (this.count <= 0)
		{
			this.cursor = 1;
			this.recycleCursor = 0;
		}
	}

	public void SetNull(int id)
	{
		if (this.buffer[id] != null)
		{
			if (this.buffer[id].ID != 0)
				this.recycleIds[this.recycleCursor++] = id;
			this.buffer[id].Reset();
			this.buffer[id] = null;
		}
		if (this.count <= 0)
		{
			// Unlike Remove, an empty pool here is fully reset to 8 fresh slots.
			this.Reset();
		}
	}

	public void Flush()
	{
		if (this.buffer == null) return;
		int removeid = 0;
		for (int index = this.cursor - 1; index >= 1; index--)
		{
			if (this.buffer[index] != null && this.buffer[index].ID == index)
			{
				removeid = index;
				break;
			}
		}
		if (removeid == 0)
		{
			this.Reset();
			return;
		}
		// Cursor drops to one past the highest live ID, and recycled IDs at or above it are
		// discarded. For example, if the highest live ID is 9, cursor becomes 10 and capacity
		// becomes 16.
		this.cursor = removeid + 1;
		int newrecyclecursor = 0;
		for (int i = 0; i < this.recycleCursor; i++)
		{
			if (this.recycleIds[i] < this.cursor)
			{
				this.recycleIds[newrecyclecursor++] = this.recycleIds[i];
			}
		}
		this.recycleCursor = newrecyclecursor;
		Array.Clear(this.recycleIds, this.recycleCursor, this.capacity - this.recycleCursor);
		int newcap = 0;
		while (removeid >= newcap)
		{
			if (newcap < 8)
				newcap = 8;
			else newcap *= 2;
		}
		if (newcap != this.capacity) SetCapacity(newcap);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(this.capacity);
		w.Write(this.cursor);
		w.Write(this.recycleCursor);
		for (int i = 1; i < this.cursor; i++)
		{
			if (this.buffer[i] != null && this.buffer[i].ID == i)
			{
				w.Write(i);
				this.buffer[i].Export(w);
			}
			else w.Write(0);
		}
		for (int i = 0; i < this.recycleCursor; i++)
		{
			w.Write(this.recycleIds[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		// Capacity is applied first so that cursor and IDs can be checked against it. A cursor of
		// 1 (an empty pool) is accepted even when capacity is 0.
		this.SetCapacity(r.ReadInt32());
		int newCursor = r.ReadInt32();
		int newRecycleCursor = r.ReadInt32();
		if (newCursor < 1 || (newCursor > 1 && newCursor > this.capacity))
			throw new Exception("Pool cursor out of range!");
		if (newRecycleCursor < 0 || newRecycleCursor > this.capacity)
			throw new Exception("Pool recycle cursor out of range!");
		this.cursor = newCursor;
		this.recycleCursor = newRecycleCursor;
		for (int i = 1; i < this.cursor; i++)
		{
			int id = r.ReadInt32();
			if (id == 0) continue;
			if (id != i) throw new Exception("index-id mismatch!");
			this.buffer[i] = new T();
			this.buffer[i].Import(r);
		}
		for (int i = 0; i < this.recycleCursor; i++)
		{
			int recycleId = r.ReadInt32();
			if (recycleId < 1 || recycleId >= this.cursor)
				throw new Exception("Pool recycle id out of range!");
			this.recycleIds[i] = recycleId;
		}
	}
}
