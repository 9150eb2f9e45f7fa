using System;
using UnityEngine;

/// <summary>
/// Pool of audio records addressed by index. Slot 0 is never handed out because cursor starts at 1.
/// </summary>
public class AudioContainer
{
	public AudioData[] audioPool;

	/// <summary>
	/// Ring queue of freed indices. Masking with poolCapacity-1 needs a power of two; 128 doubled
	/// keeps it one.
	/// </summary>
	private int[] recycleIds;

	private int recycleBegin;

	private int recycleEnd;

	private int poolCapacity = 128;

	public int cursor = 1;

	public AudioContainer()
	{
		audioPool = new AudioData[poolCapacity];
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

	public int AddAudioData(int _objId, EObjectType _objType, Vector3 _pos, PrefabDesc _pdesc)
	{
		// Reuse freed slots before growing the pool.
		if (recycleEnd - recycleBegin > 0)
		{
			int num = recycleBegin & poolCapacity - 1;
			int num2 = recycleIds[num];
			audioPool[num2].BindToObject(_objId, _objType, _pos, _pdesc);
			recycleBegin++;
			// Once the queue is drained, both ends go back to 0 so the counters stay small.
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
		audioPool[num3].BindToObject(_objId, _objType, _pos, _pdesc);
		// Grow as soon as the last slot is taken, so audioPool[cursor] is always valid on the next
		// call.
		if (cursor == poolCapacity)
		{
			Expand2x();
		}
		return num3;
	}

	public void RemoveAudioData(int index)
	{
		// A slot that is already empty is not queued again, so a double remove cannot hand one
		// index out twice.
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
		AudioData[] array = audioPool;
		audioPool = new AudioData[newCapacity];
		recycleIds = new int[newCapacity];
		Array.Copy(array, audioPool, poolCapacity);
		poolCapacity = newCapacity;
	}
}
