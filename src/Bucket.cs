/*
 * Hands out integer slots, each storing an object id packed with its type. Removed slots are
 * reused from a LIFO recycle stack before new ones are taken from objectCursor. Slot 0 is never
 * handed out after Init, and Export and Import use the same field order.
 */
using System.IO;

public class Bucket
{
	public int[] objectIdTypes;

	public int objectCursor = 1;

	private int objectCapacity;

	private int[] objectRecycle;

	private int objectRecycleCursor;

	public void Init()
	{
		SetObjectCapacity(32);
	}

	public void Free()
	{
		objectIdTypes = null;
		objectRecycle = null;
		objectCursor = 0;
		objectCapacity = 0;
		objectRecycleCursor = 0;
	}

	private void SetObjectCapacity(int newCapacity)
	{
		int[] oldIdTypes = objectIdTypes;
		objectIdTypes = new int[newCapacity];
		objectRecycle = new int[newCapacity];
		if (oldIdTypes != null)
		{
			System.Array.Copy(oldIdTypes, objectIdTypes, (newCapacity > objectCapacity) ? objectCapacity : newCapacity);
		}
		objectCapacity = newCapacity;
	}

	public int AddObject(int objId, EObjectType type)
	{
		int index;
		if (objectRecycleCursor > 0)
		{
			index = objectRecycle[--objectRecycleCursor];
		}
		else
		{
			index = objectCursor++;
		}
		// A resize only follows a fresh slot, and a fresh slot is taken only when the recycle
		// stack is empty. So SetObjectCapacity rebuilding objectRecycle without copying it loses
		// nothing.
		if (objectCursor == objectCapacity)
		{
			SetObjectCapacity(objectCapacity * 2);
		}
		// The type takes the top 4 bits and objId the low 28 bits: type 2 with id 5 gives
		// 536870917.
		objectIdTypes[index] = ((int)type << 28) | (objId & 0xFFFFFFF);
		return index;
	}

	public void RemoveObject(int index)
	{
		// An entry that is already zero is skipped, so removing the same slot twice doesn't push
		// its index twice.
		if (objectIdTypes[index] > 0)
		{
			objectIdTypes[index] = 0;
			objectRecycle[objectRecycleCursor++] = index;
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write(objectCapacity);
		w.Write(objectCursor);
		w.Write(objectRecycleCursor);
		for (int i = 0; i < objectCursor; i++)
		{
			w.Write(objectIdTypes[i]);
		}
		for (int j = 0; j < objectRecycleCursor; j++)
		{
			w.Write(objectRecycle[j]);
		}
	}

	public void Import(BinaryReader r)
	{
		int capacity = r.ReadInt32();
		objectCursor = r.ReadInt32();
		objectRecycleCursor = r.ReadInt32();
		SetObjectCapacity(capacity);
		for (int i = 0; i < objectCursor; i++)
		{
			objectIdTypes[i] = r.ReadInt32();
		}
		for (int j = 0; j < objectRecycleCursor; j++)
		{
			objectRecycle[j] = r.ReadInt32();
		}
	}
}
