/*
 * Holds saved sample data for one achievement: MAX_SAMP_COUNT heavyHydSamp longs and one
 * productFix long per slot, plus a progress value. SetSampCapacity grows both arrays together.
 * Export and Import write and read only the first factoryCount slots.
 */
using System;
using System.IO;
using UnityEngine;

public class AchievementRuntimeData_Fractinator : AchievementRuntimeData
{
	/// <summary>
	/// Only grows the arrays: a cap at or below the current capacity is ignored. Existing slots are
	/// copied over; cap 8 gives 4800 samples and 8 fixes.
	/// </summary>
	public void SetSampCapacity(int cap) {
		if (cap > this.capacity) {
			long[] array = new long[AchievementRuntimeData_Fractinator.MAX_SAMP_COUNT * cap];
			long[] array2 = new long[cap];
			if (this.heavyHydSamp != null)
				Array.Copy(this.heavyHydSamp, array, this.capacity * AchievementRuntimeData_Fractinator.MAX_SAMP_COUNT);
			if (this.productFix != null)
				Array.Copy(this.productFix, array2, this.capacity);
			this.heavyHydSamp = array;
			this.productFix = array2;
			this.capacity = cap;
        }
	}

    public override void Init(int _id)
    {
        this.id = _id;
        this.capacity = 0;
        this.factoryCount = 0;
        // Capacity is reset to 0 first, so this always allocates room for 8 slots.
        this.SetSampCapacity(8);
    }

    public override void Clear()
    {
        this.progress = 0L;
        if (this.heavyHydSamp != null)
        {
            Array.Clear(this.heavyHydSamp, 0, this.heavyHydSamp.Length);
        }
        if (this.heavyHydSamp != null)
        {
            Array.Clear(this.productFix, 0, this.productFix.Length);
        }
    }

    public override void Free()
    {
        this.heavyHydSamp = null;
        this.productFix = null;
    }

	public override void Export(BinaryWriter w) {
		w.Write((short)this.id);
		// Writes id truncated to 16 bits, followed by a zero short.
		w.Write((short)0);
		w.Write(this.progress);
		w.Write(this.capacity);
		w.Write(this.factoryCount);
		// Needs factoryCount not above capacity, or the loops index past the arrays.
		for (int i = 0; i < this.factoryCount * AchievementRuntimeData_Fractinator.MAX_SAMP_COUNT; i++)
			w.Write(this.heavyHydSamp[i]);
		for (int j = 0; j < this.factoryCount; j++)
			w.Write(this.productFix[j]);
	}

	public override void Import(BinaryReader r) {
		r.ReadInt16();
		r.ReadInt16();
		this.progress = r.ReadInt64();
		// The two leading shorts are discarded, so id keeps its value. Capacity is grown to the
		// saved value before filling, so the saved slots fit.
		int _capacity = r.ReadInt32();
		this.factoryCount = r.ReadInt32();
		SetSampCapacity(_capacity);
		for (int i = 0; i < this.factoryCount * AchievementRuntimeData_Fractinator.MAX_SAMP_COUNT; i++)
			this.heavyHydSamp[i] = r.ReadInt64();
		for (int j = 0; j < this.factoryCount; j++)
			this.productFix[j] = r.ReadInt64();
	}

    public const int MAX_SAMP_COUNT = 600;

    public int capacity;

    public int factoryCount;

    public long[] heavyHydSamp;

    public long[] productFix;

    public long progress;
}
