/*
 * Pools wreckage fragments in an array under one parent GameObject, handing out slot indices from
 * a stack of recycled ids first and then from an advancing cursor. Init must run before
 * AddFragments because it creates the parent transform and the arrays. Slot 0 is never handed out,
 * so an index of 0 means no slot. FixedUpdate frees fragments that report false, and
 * RemoveFragment pushes their indices for reuse.
 */
using System;
using UnityEngine;

public class SpaceWreckageContainer
{
	public void Init(SectorModel _sectorModel)
	{
		this.sectorModel = _sectorModel;
		this.wreckageGroup = new GameObject("Wreckages (Space)");
		this.wreckageGroupTrans = this.wreckageGroup.transform;
		CommonUtils.SetIdentity(this.wreckageGroupTrans);
		this.SetFragmentCapacity(256);
	}

	public void Free()
	{
		for (int i = 0; i < this.fragments.Length; i++)
		{
			if (this.fragments[i] != null && this.fragments[i].trans != null)
			{
				UnityEngine.Object.Destroy(this.fragments[i].trans.gameObject);
			}
			this.fragments[i] = null;
		}
		this.fragments = null;
		this.cursor = 0;
		this.recycleCursor = 0;
		this.recycleIds = null;
		this.capacity = 0;
		UnityEngine.Object.Destroy(this.wreckageGroup);
		this.wreckageGroup = null;
		this.sectorModel = null;
	}

	/// <summary>
	/// Copies the first min(new, old capacity) entries into the new arrays, so shrinking drops
	/// higher slots; cursor and recycleCursor are left unchanged.
	/// </summary>
	public void SetFragmentCapacity(int _capacity)
	{
		int num = _capacity;
		SpaceWreckageFragmentRuntime[] array = this.fragments;
		int[] array2 = this.recycleIds;
		this.fragments = new SpaceWreckageFragmentRuntime[num];
		this.recycleIds = new int[num];
		if (array != null)
		{
			Array.Copy(array, this.fragments, (num > this.capacity) ? this.capacity : num);
		}
		if (array2 != null)
		{
			Array.Copy(array2, this.recycleIds, (num > this.capacity) ? this.capacity : num);
		}
		this.capacity = num;
	}

	public void AddFragments(WreckageFragment[] protoFragments, int astroId, ref VectorLF3 pos, ref Quaternion rot, ref Vector3 vel)
	{
		int num = protoFragments.Length;
		for (int i = 0; i < num; i++)
		{
			WreckageFragment wreckageFragment = protoFragments[i];
			int num2 = 0;
			if (this.recycleCursor > 0)
			{
				num2 = this.recycleIds[--this.recycleCursor];
				// A 0 popped here is treated as corrupt pool data.
				if (num2 == 0)
				{
					throw new Exception("Wreckage Fragment 池子数据错误!");
				}
			}
			else if (this.cursor + 1 >= this.capacity)
			{
				// When the pool is full, only fragments with relativeSize of at least 0.9 get
				// room. The scan frees up to num slots with importance below 1 and also frees the
				// least important remaining one. For example, importances 0.5, 3 and 2 free the
				// 0.5 and 2 slots.
				if (wreckageFragment.relativeSize >= 0.9f)
				{
					float num3 = float.MaxValue;
					int num4 = 0;
					int num5 = num;
					for (int j = 1; j < this.cursor; j++)
					{
						if (this.fragments[j] != null)
						{
							if (this.fragments[j].currentImportance < 1f)
							{
								this.RemoveFragment(j);
								num5--;
								if (num5 == 0)
								{
									break;
								}
							}
							else if (this.fragments[j].currentImportance < num3)
							{
								num3 = this.fragments[j].currentImportance;
								num4 = j;
							}
						}
					}
					if (num4 > 0)
					{
						this.RemoveFragment(num4);
					}
					if (this.recycleCursor > 0)
					{
						num2 = this.recycleIds[--this.recycleCursor];
						if (num2 == 0)
						{
							throw new Exception("Wreckage Fragment 池子数据错误!");
						}
					}
				}
			}
			else
			{
				num2 = this.cursor++;
			}
			// num2 stays 0 when no slot was found, so this fragment is skipped.
			if (num2 > 0)
			{
				SpaceSector spaceSector = GameMain.spaceSector;
				ref VectorLF3 ptr = ref GameMain.data.relativePos;
				ref Quaternion ptr2 = ref GameMain.data.relativeRot;
				VectorLF3 vectorLF;
				Quaternion quaternion;
				// Kickstart receives the astro-converted position, rotation and velocity. The
				// GameObject is placed at that position relative to the game's relative origin and
				// rotation.
				spaceSector.TransformFromAstro_ref(astroId, out vectorLF, out quaternion, ref pos, ref rot);
				Vector3 vector;
				spaceSector.TransformVelocityFromAstro_ref(astroId, out vector, ref pos, ref vel);
				this.fragments[num2] = UnityEngine.Object.Instantiate<WreckageFragment>(wreckageFragment, (Vector3)Maths.QInvRotateLF(ptr2, vectorLF - ptr), Quaternion.identity, this.wreckageGroupTrans).Kickstart(astroId, ref vectorLF, ref quaternion, ref vector);
			}
		}
	}

	public void RemoveFragment(int index)
	{
		// Returning early keeps one index from being pushed onto the recycle stack twice.
		if (this.fragments[index] == null)
		{
			return;
		}
		if (this.fragments[index].trans != null)
		{
			UnityEngine.Object.Destroy(this.fragments[index].trans.gameObject);
		}
		this.fragments[index] = null;
		this.recycleIds[this.recycleCursor++] = index;
	}

	public void FixedUpdate(long gameTick)
	{
		if (this.fragments == null)
		{
			return;
		}
		for (int i = 1; i < this.cursor; i++)
		{
			if (this.fragments[i] != null && !this.fragments[i].FixedUpdate(gameTick))
			{
				this.RemoveFragment(i);
			}
		}
	}

	public SectorModel sectorModel;

	public GameObject wreckageGroup;

	public Transform wreckageGroupTrans;

	public SpaceWreckageFragmentRuntime[] fragments;

	public int capacity;

	public int[] recycleIds;

	public int recycleCursor;

	/// <summary>
	/// Starts at 1 so slot 0 stays unused.
	/// </summary>
	public int cursor = 1;
}
