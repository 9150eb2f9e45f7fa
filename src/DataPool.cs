using System;
using System.IO;

/// <summary>
/// A pool of structs indexed by id, with id 0 reserved as null. Freed ids are reused from a stack;
/// Add hands out a ref into the buffer.
/// </summary>
public class DataPool<T> where T : struct, IPoolElement
{
	public T[] buffer;

	public int cursor = 1;

	public int capacity;

	public int[] recycleIds;

	public int recycleCursor;

	/// <summary>
	/// Live count excludes slot 0 and the recycled ids.
	/// </summary>
	public int count
	{
		get
		{
			// Slot 0 is never handed out, so with cursor 5 and one recycled id the count is 5 - 1
			// - 1 = 3.
			return this.cursor - this.recycleCursor - 1;
		}
	}

	public void Reset()
	{
		this.buffer = new T[8];
		this.cursor = 1;
		this.capacity = 8;
		this.recycleIds = new int[8];
		this.recycleCursor = 0;
	}

	public void Free()
	{
		this.buffer = null;
		this.cursor = 1;
		this.capacity = 0;
		this.recycleIds = null;
		this.recycleCursor = 0;
	}

	private void SetCapacity(int newCap)
	{
		if (newCap < 0)
		{
			newCap = 0;
		}
		if (this.capacity == newCap)
		{
			return;
		}
		// A shrink below cursor is ignored so every issued id stays addressable.
		if (newCap > 0 && newCap < this.cursor)
		{
			return;
		}
		T[] oldBuffer = this.buffer;
		int[] oldRecycle = this.recycleIds;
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
		if (oldBuffer != null && this.buffer != null)
		{
			int n = (newCap > this.capacity) ? this.capacity : newCap;
			Array.Copy(oldBuffer, this.buffer, Math.Min(n, oldBuffer.Length));
			if (this.recycleCursor > 0)
			{
				Array.Copy(oldRecycle, this.recycleIds, Math.Min(n, oldRecycle.Length));
			}
		}
		this.capacity = newCap;
	}

	public ref T Add()
	{
		int id;
		if (this.recycleCursor > 0)
		{
			id = this.recycleIds[--this.recycleCursor];
			if (id == 0)
			{
				throw new Exception("Pool recycle array was corrupted!");
			}
		}
		else
		{
			id = this.cursor++;
			if (id > 268435455)
			{
				throw new Exception("Pool max size reached!");
			}
			int newSize = this.capacity;
			// Growth starts at 8 and then doubles; for example, id 8 at capacity 8 grows the pool
			// to 16.
			while (id >= newSize)
			{
				newSize = (newSize < 8) ? 8 : (newSize * 2);
			}
			if (newSize != this.capacity)
			{
				this.SetCapacity(newSize);
			}
		}
		// The slot is cleared and Reset before ID is set, so the nonzero ID that marks it live
		// survives Reset.
		this.buffer[id] = default(T);
		this.buffer[id].Reset();
		this.buffer[id].ID = id;
		return ref this.buffer[id];
	}

	public void Remove(int id)
	{
		// Only live slots are pushed, so removing the same id twice recycles it once.
		if (this.buffer[id].ID != 0)
		{
			this.recycleIds[this.recycleCursor++] = id;
		}
		this.buffer[id] = default(T);
		// When the last live entry goes, ids restart from 1 and pending recycled ids are dropped.
		if (this.count <= 0)
		{
			this.cursor = 1;
			this.recycleCursor = 0;
		}
	}

	/// <summary>
	/// Layout: capacity, cursor, recycleCursor, then entries 1 to cursor-1, then the recycled ids.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(this.capacity);
		w.Write(this.cursor);
		w.Write(this.recycleCursor);
		for (int i = 1; i < this.cursor; i++)
		{
			this.buffer[i].Export(w);
		}
		for (int j = 0; j < this.recycleCursor; j++)
		{
			w.Write(this.recycleIds[j]);
		}
	}

	public void Import(BinaryReader r)
	{
		int newCap = r.ReadInt32();
		int newCursor = r.ReadInt32();
		int newRecycleCursor = r.ReadInt32();
		// At most cursor - 1 ids can be recycled, so recycleCursor must stay below cursor.
		if (newCap < 0 || newCap > 268435456 || newCursor < 1 || ((newCap == 0) ? (newCursor != 1) : (newCursor > newCap)) || newRecycleCursor < 0 || newRecycleCursor > newCap || newRecycleCursor >= newCursor)
		{
			throw new Exception("Pool save data was corrupted!");
		}
		// Free zeroes capacity first, so SetCapacity allocates fresh arrays and copies nothing.
		this.Free();
		this.SetCapacity(newCap);
		this.cursor = newCursor;
		this.recycleCursor = newRecycleCursor;
		for (int i = 1; i < this.cursor; i++)
		{
			this.buffer[i].Import(r);
		}
		for (int j = 0; j < this.recycleCursor; j++)
		{
			int id = r.ReadInt32();
			if (id < 1 || id >= this.cursor)
			{
				throw new Exception("Pool recycle array was corrupted!");
			}
			this.recycleIds[j] = id;
		}
	}
}
