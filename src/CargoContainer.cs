using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Pool of the cargos riding this planet's belts. A cargo's id is what a path's buffer stores;
/// ids start at 0 and a freed id is reused first.
/// </summary>
public class CargoContainer
{
	public Cargo[] cargoPool;

	public int cursor;

	private int poolCapacity;

	/// <summary>
	/// A ring of freed ids, as long as the pool. recycleEnd - recycleBegin entries live in it, and
	/// each is read modulo poolCapacity.
	/// </summary>
	private int[] recycleIds;

	private int recycleBegin;

	private int recycleEnd;

	public CargoContainer()
	{
		this.SetCargoCapacity(1024);
	}

	public void Free()
	{
		this.cargoPool = null;
		this.recycleIds = null;
		this.poolCapacity = 0;
		this.cursor = 0;
		this.recycleBegin = 0;
		this.recycleEnd = 0;
	}

	/// <summary>
	/// Freed ids wait in a ring from recycleBegin to recycleEnd.
	/// </summary>
	private void SetCargoCapacity(int newCapacity)
	{
		Cargo[] old = this.cargoPool;
		this.cargoPool = new Cargo[newCapacity];
		int[] oldRecycle = this.recycleIds;
		this.recycleIds = new int[newCapacity];
		if (old != null)
		{
			// A new capacity changes the modulus, so the ring is unrolled to start at 0. For
			// example, capacity 4 with begin 3 and end 5 moves old slots 3 and 0 to new slots 0
			// and 1.
			Array.Copy(old, this.cargoPool, this.poolCapacity);
			int count = this.recycleEnd - this.recycleBegin;
			for (int i = 0; i < count; i++)
			{
				this.recycleIds[i] = oldRecycle[(this.recycleBegin + i) % this.poolCapacity];
			}
			this.recycleBegin = 0;
			this.recycleEnd = count;
		}
		this.poolCapacity = newCapacity;
	}

	public int AddCargo(short item, byte stack, byte inc)
	{
		// Add and remove share this lock so the cursor and the ring change together.
		lock (this)
		{
			int id;
			if (this.recycleEnd > this.recycleBegin)
			{
				id = this.recycleIds[this.recycleBegin % this.poolCapacity];
				this.recycleBegin++;
			}
			else
			{
				id = this.cursor++;
				// The new id sits just past the old pool, so the pool doubles before that slot is
				// written.
				if (id == this.poolCapacity)
				{
					this.SetCargoCapacity(this.poolCapacity * 2);
				}
			}
			this.cargoPool[id].item = item;
			this.cargoPool[id].stack = stack;
			this.cargoPool[id].inc = inc;
			this.cargoPool[id].position = Vector3.zero;
			this.cargoPool[id].rotation = Quaternion.identity;
			return id;
		}
	}

	public void RemoveCargo(int index)
	{
		lock (this)
		{
			// Item 0 marks a free cargo, so removing it twice does not queue the id twice.
			if (index < 0 || index >= this.cursor || this.cargoPool[index].item == 0)
			{
				return;
			}
			this.cargoPool[index].item = 0;
			this.cargoPool[index].stack = 0;
			this.cargoPool[index].inc = 0;
			this.recycleIds[this.recycleEnd % this.poolCapacity] = index;
			this.recycleEnd++;
		}
	}

	/// <summary>
	/// Cargo meshes are not drawn here; the positions the paths present are what a cargo renderer
	/// reads.
	/// </summary>
	public void Draw(Camera cam)
	{
	}

	public void DebugGUI()
	{
		DGUI.Field("Cursor", this.cursor);
		DGUI.Field("Capacity", this.poolCapacity);
		DGUI.Field("Recycled", this.recycleEnd - this.recycleBegin);
		DGUI.Pool("Cargo Pool", this.cargoPool, this.poolCapacity, this.cursor, this.recycleIds, this.recycleBegin, this.recycleEnd);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.poolCapacity);
		w.Write(this.cursor);
		// Only ids below cursor and the live ring entries are written, and Import puts the ring
		// back starting at 0. Positions are not saved.
		w.Write(this.recycleEnd - this.recycleBegin);
		for (int i = 0; i < this.cursor; i++)
		{
			w.Write(this.cargoPool[i].item);
			w.Write(this.cargoPool[i].stack);
			w.Write(this.cargoPool[i].inc);
		}
		for (int i = this.recycleBegin; i < this.recycleEnd; i++)
		{
			w.Write(this.recycleIds[i % this.poolCapacity]);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// Clearing the old arrays keeps SetCargoCapacity from copying them.
		this.cargoPool = null;
		this.recycleIds = null;
		this.poolCapacity = 0;
		this.SetCargoCapacity(r.ReadInt32());
		this.cursor = r.ReadInt32();
		this.recycleBegin = 0;
		this.recycleEnd = r.ReadInt32();
		for (int i = 0; i < this.cursor; i++)
		{
			this.cargoPool[i].item = r.ReadInt16();
			this.cargoPool[i].stack = r.ReadByte();
			this.cargoPool[i].inc = r.ReadByte();
			this.cargoPool[i].rotation = Quaternion.identity;
		}
		for (int i = 0; i < this.recycleEnd; i++)
		{
			this.recycleIds[i] = r.ReadInt32();
		}
	}
}
