using System;
using UnityEngine;

/// <summary>
/// Space-side pool of audio records addressed by index. Index 0 is never returned because cursor
/// starts at 1. Freed indices are queued and reused first.
/// </summary>
public class AudioContainerLF
{
	public AudioDataLF[] audioPool;

	/// <summary>
	/// Ring queue of freed indices. The mask poolCapacity-1 only works while the capacity is a
	/// power of two: 128, then 256, and so on.
	/// </summary>
	private int[] recycleIds;

	private int recycleBegin;

	private int recycleEnd;

	private int poolCapacity = 128;

	public int cursor = 1;

	public AudioContainerLF()
	{
		audioPool = new AudioDataLF[poolCapacity];
		recycleIds = new int[poolCapacity];
	}

	public void Free()
	{
		audioPool = null;
		recycleIds = null;
		cursor = 1;
		recycleBegin = 0;
		recycleEnd = 0;
	}

	public int AddAudioDataLF(int _objId, EObjectType _objType, int _astroId, VectorLF3 _pos, PrefabDesc _pdesc)
	{
		if (recycleEnd - recycleBegin > 0)
		{
			int num = recycleBegin & poolCapacity - 1;
			int num2 = recycleIds[num];
			audioPool[num2].BindToObject(_objId, _objType, _astroId, _pos, _pdesc);
			recycleBegin++;
			if (recycleBegin == recycleEnd)
			{
				recycleEnd = (recycleBegin = 0);
			}
			else if (recycleBegin == poolCapacity)
			{
				recycleBegin -= poolCapacity;
				recycleEnd -= poolCapacity;
			}
			return num2;
		}
		recycleEnd = (recycleBegin = 0);
		int num3 = cursor++;
		audioPool[num3].BindToObject(_objId, _objType, _astroId, _pos, _pdesc);
		if (cursor == poolCapacity)
		{
			Expand2x();
		}
		return num3;
	}

	/// <summary>
	/// Stores a ready-made record instead of binding one. Otherwise it follows the same
	/// reuse-then-grow rules as the overload above.
	/// </summary>
	public int AddAudioDataLF(AudioDataLF au)
	{
		if (recycleEnd - recycleBegin > 0)
		{
			int num = recycleBegin & poolCapacity - 1;
			int num2 = recycleIds[num];
			audioPool[num2] = au;
			recycleBegin++;
			if (recycleBegin == recycleEnd)
			{
				recycleEnd = (recycleBegin = 0);
			}
			else if (recycleBegin == poolCapacity)
			{
				recycleBegin -= poolCapacity;
				recycleEnd -= poolCapacity;
			}
			return num2;
		}
		recycleEnd = (recycleBegin = 0);
		int num3 = cursor++;
		audioPool[num3] = au;
		// Expand when full, so the slot at cursor exists for the next add.
		if (cursor == poolCapacity)
		{
			Expand2x();
		}
		return num3;
	}

	public void RemoveAudioDataLF(int index)
	{
		// An empty slot is skipped, so repeated removal of one index does not queue it twice.
		if (audioPool[index].idType != 0)
		{
			audioPool[index].SetEmpty();
			int num = recycleEnd & poolCapacity - 1;
			recycleIds[num] = index;
			recycleEnd++;
		}
	}

	public void Expand2x()
	{
		int newCapacity = poolCapacity << 1;
		AudioDataLF[] array = audioPool;
		audioPool = new AudioDataLF[newCapacity];
		recycleIds = new int[newCapacity];
		Array.Copy(array, audioPool, poolCapacity);
		poolCapacity = newCapacity;
	}
}
