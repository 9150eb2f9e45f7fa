/*
 * Tracks a progression record (level, experience, threat, wave counters) as a serialisable struct,
 * and keeps per-item production/consumption and power statistics in multi-resolution rolling
 * windows. EvolveData converts raw experience into levels through the levelExps table and answers
 * wave-indexed lookups for threat ceilings and assault counts. FactoryProductionStat holds one
 * ProductStat per item and five PowerStat entries. GameTick adds one tick of register values to
 * level 0, and at 6, 60, 360, 3600 and 36000 ticks ComputeTheMiddleLevel folds the level below
 * into the next coarser level. Registers must be cleared via PrepareTick before a tick's values
 * are added.
 */
using System;
using System.IO;
using UnityEngine;

public struct EvolveData
{
	/// <summary>
	/// Capped at 30 by AddExp and AddExpPoint, although levelExps has entries up to index 100.
	/// </summary>
	public int level;

	/// <summary>
	/// Sum of levelExps for every completed level; once level is clamped to 30 it is set to
	/// LevelCummulativeExp(30).
	/// </summary>
	public int expl;

	/// <summary>
	/// Progress toward the next level; subtracted by levelExps[level] on each level-up, so it stays
	/// below that threshold between calls.
	/// </summary>
	public int expf;

	/// <summary>
	/// Sub-units of expf: each EXPP_TO_EXPF (10000) of expp becomes 1 expf, with the remainder
	/// kept.
	/// </summary>
	public int expp;

	public int exppshr;

	public int threat;

	public int maxThreat;

	public int threatshr;

	public int waves;

	public int waveTicks;

	public int waveAsmTicks;

	public int rankBase;

	/// <summary>
	/// Entry i is the expf needed to go from level i to i+1; the last index (Length - 1 = 100) is
	/// the highest level the loops can reach.
	/// </summary>
	public static int[] levelExps = new int[101]
	{
		200, 800, 1785, 3536, 6409, 10777, 17038, 25604, 34697, 43751,
		53401, 63942, 75573, 88456, 102740, 118568, 136083, 155431, 176763, 200232,
		226002, 254242, 285127, 318843, 355584, 395555, 438970, 486053, 537041, 592183,
		651741, 715988, 785214, 859722, 939832, 1025880, 1118217, 1217216, 1323264, 1436773,
		1558172, 1687913, 1826470, 1974343, 2132055, 2300155, 2479222, 2669861, 2872708, 3088431,
		3317731, 3561344, 3820040, 4094630, 4385963, 4694928, 5022461, 5369541, 5737194, 6126498,
		6538582, 6974629, 7435879, 7923633, 8439253, 8984165, 9559866, 10167923, 10809978, 11487749,
		12203037, 12957730, 13753801, 14593320, 15478452, 16411465, 17394732, 18430739, 19522086, 20671497,
		21881821, 23156041, 24497276, 25908793, 27394008, 28956496, 30599998, 32328426, 34145873, 36056620,
		38065144, 40176130, 42394475, 44725302, 47173966, 49746068, 52447465, 55284278, 58262911, 61390054,
		0
	};

	public const int EXPP_TO_EXPF = 10000;

	/// <summary>
	/// Per-wave multipliers for the ground threat ceiling; waves past the end use the last entry.
	/// </summary>
	private static float[] threatMaxCoefByWaves_G = new float[5] { 0.012f, 0.16f, 0.35f, 0.6f, 1f };

	private static float[] threatMaxCoefByWaves_S = new float[3] { 0.4f, 0.7f, 1f };

	/// <summary>
	/// Assault tables are read via read_arr_safe, so a wave past the end repeats the final value.
	/// For example, wave 20 on this 18-entry table yields 48.
	/// </summary>
	private static int[] assaultCount0ByWaves_Ground_T = new int[18]
	{
		2, 5, 6, 8, 10, 10, 12, 15, 18, 21,
		24, 27, 30, 30, 36, 36, 48, 48
	};

	private static int[] assaultCount1ByWaves_Ground_T = new int[29]
	{
		0, 0, 2, 3, 4, 6, 6, 9, 9, 12,
		12, 15, 15, 18, 18, 21, 24, 27, 30, 33,
		36, 39, 42, 45, 48, 51, 54, 57, 60
	};

	private static int[] assaultPlayerCount0ByWaves_Ground_T = new int[5] { 2, 4, 3, 2, 0 };

	private static int[] assaultPlayerCount1ByWaves_Ground_T = new int[5] { 0, 0, 1, 1, 0 };

	private static int[] assaultCount0ByWaves_Ground_N = new int[12]
	{
		3, 8, 10, 12, 14, 16, 24, 24, 36, 36,
		48, 54
	};

	private static int[] assaultCount1ByWaves_Ground_N = new int[20]
	{
		0, 2, 3, 5, 8, 12, 12, 18, 18, 24,
		24, 36, 36, 48, 48, 60, 60, 72, 72, 84
	};

	private static int[] assaultPlayerCount0ByWaves_Ground_N = new int[5] { 2, 6, 5, 3, 0 };

	private static int[] assaultPlayerCount1ByWaves_Ground_N = new int[5] { 0, 1, 1, 1, 0 };

	private static int[] assaultCount0ByWaves_Ground_S = new int[11]
	{
		5, 10, 16, 20, 24, 30, 36, 36, 48, 54,
		60
	};

	private static int[] assaultCount1ByWaves_Ground_S = new int[17]
	{
		2, 4, 8, 10, 12, 16, 20, 24, 24, 30,
		36, 48, 48, 60, 72, 84, 96
	};

	private static int[] assaultPlayerCount0ByWaves_Ground_S = new int[7] { 4, 5, 8, 10, 0, 0, 0 };

	private static int[] assaultPlayerCount1ByWaves_Ground_S = new int[7] { 2, 3, 4, 5, 0, 0, 0 };

	private static int[] assaultCount0ByWaves_Ground_R = new int[7] { 10, 20, 30, 40, 50, 60, 72 };

	private static int[] assaultCount1ByWaves_Ground_R = new int[16]
	{
		6, 10, 16, 20, 24, 30, 36, 48, 48, 60,
		72, 84, 84, 96, 96, 108
	};

	private static int[] assaultPlayerCount0ByWaves_Ground_R = new int[7] { 10, 0, 0, 0, 0, 0, 0 };

	private static int[] assaultPlayerCount1ByWaves_Ground_R = new int[7] { 6, 5, 8, 5, 0, 0, 0 };

	/// <summary>
	/// Example: rankBase 0, level 3, waves 2 gives 0 + 30 + 10 = 40; the result never exceeds 127.
	/// </summary>
	public int rank => Mathf.Min(rankBase + level * 10 + waves * 5, 127);

	public int exp_total => expf + expl;

	/// <summary>
	/// Writes a version byte followed by every field in declaration order; Import must read them in
	/// exactly this order.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)1);
		w.Write(level);
		w.Write(expl);
		w.Write(expf);
		w.Write(expp);
		w.Write(exppshr);
		w.Write(threat);
		w.Write(maxThreat);
		w.Write(threatshr);
		w.Write(waves);
		w.Write(waveTicks);
		w.Write(waveAsmTicks);
		w.Write(rankBase);
	}

	public void Import(BinaryReader r)
	{
		// Streams written with version 0 have no waveAsmTicks field, so that field is defaulted to
		// 0 rather than read.
		byte version = r.ReadByte();
		level = r.ReadInt32();
		expl = r.ReadInt32();
		expf = r.ReadInt32();
		expp = r.ReadInt32();
		exppshr = r.ReadInt32();
		threat = r.ReadInt32();
		maxThreat = r.ReadInt32();
		threatshr = r.ReadInt32();
		waves = r.ReadInt32();
		waveTicks = r.ReadInt32();
		if (version >= 1)
		{
			waveAsmTicks = r.ReadInt32();
		}
		else
		{
			waveAsmTicks = 0;
		}
		rankBase = r.ReadInt32();
	}

	public void Reset()
	{
		level = 0;
		expl = 0;
		expf = 0;
		expp = 0;
		exppshr = 0;
		threat = 0;
		maxThreat = 0;
		threatshr = 0;
		waves = 0;
		waveTicks = 0;
		waveAsmTicks = 0;
		rankBase = 0;
	}

	/// <summary>
	/// Adds sub-unit experience. At level 30 or above, nothing is added, and level, expf, expp and
	/// expl are forced to the capped state. Example: expp 9000 plus 2500 gives 11500, which becomes
	/// expf +1 and expp 1500, then levels up while expf covers levelExps[level].
	/// </summary>
	public void AddExpPoint(int _addexpp)
	{
		if (level >= 30)
		{
			if (expf != 0 || expp != 0 || level != 30)
			{
				level = 30;
				expf = 0;
				expp = 0;
				expl = LevelCummulativeExp(30);
			}
		}
		else
		{
			// Zero or negative input is ignored here, whereas AddExp accepts negative amounts.
			if (_addexpp <= 0)
			{
				return;
			}
			expp += _addexpp;
			if (expp >= 10000)
			{
				expf += expp / 10000;
				expp %= 10000;
				// Several levels can be gained in one call; the loop stops at the table's last
				// index and zeroes leftover progress there.
				while (expf >= levelExps[level])
				{
					int num = levelExps.Length - 1;
					expf -= levelExps[level];
					expl += levelExps[level];
					level++;
					if (level >= num)
					{
						level = num;
						expf = 0;
						expp = 0;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same level-up loop as AddExpPoint, but the input is added directly to expf and expp is
	/// untouched.
	/// </summary>
	public void AddExp(int _addexp)
	{
		if (level >= 30)
		{
			if (expf != 0 || expp != 0 || level != 30)
			{
				level = 30;
				expf = 0;
				expp = 0;
				expl = LevelCummulativeExp(30);
			}
			return;
		}
		expf += _addexp;
		while (expf >= levelExps[level])
		{
			int num = levelExps.Length - 1;
			expf -= levelExps[level];
			expl += levelExps[level];
			level++;
			if (level >= num)
			{
				level = num;
				expf = 0;
				break;
			}
		}
	}

	/// <summary>
	/// Sums the thresholds of all levels below currLevel. Example: LevelCummulativeExp(2) = 200 +
	/// 800 = 1000; for 0 or less it returns 0.
	/// </summary>
	public static int LevelCummulativeExp(int currLevel)
	{
		int num = 0;
		for (int i = 0; i < currLevel; i++)
		{
			num += levelExps[i];
		}
		return num;
	}

	/// <summary>
	/// Clamps wave into the coefficient table, then scales the base for the aggression level and
	/// rounds to nearest. Example: wave 2, Normal gives 800000 * 0.35 + 0.5, which is 280000.
	/// Levels whose integer value is 10 or less get a fixed large ceiling instead.
	/// </summary>
	public static int GetGroundThreatMaxByWaves(int wave, EAggressiveLevel agglv)
	{
		if (wave >= threatMaxCoefByWaves_G.Length)
		{
			wave = threatMaxCoefByWaves_G.Length - 1;
		}
		else if (wave < 0)
		{
			wave = 0;
		}
		float num = threatMaxCoefByWaves_G[wave];
		int num2 = 0;
		switch (agglv)
		{
		case EAggressiveLevel.Rampage:
			num2 = 300000;
			break;
		case EAggressiveLevel.Sharp:
			num2 = 500000;
			break;
		case EAggressiveLevel.Normal:
			num2 = 800000;
			break;
		case EAggressiveLevel.Torpid:
			num2 = 1800000;
			break;
		}
		// An aggression value that matches none of the four cases above and is greater than 10
		// leaves num2 at 0, so the result is 0.
		return ((int)agglv <= 10) ? 1000000000 : ((int)((float)num2 * num + 0.5f));
	}

	/// <summary>
	/// Same computation as the ground version, but using the three-entry space coefficient table.
	/// </summary>
	public static int GetSpaceThreatMaxByWaves(int wave, EAggressiveLevel agglv)
	{
		if (wave >= threatMaxCoefByWaves_S.Length)
		{
			wave = threatMaxCoefByWaves_S.Length - 1;
		}
		else if (wave < 0)
		{
			wave = 0;
		}
		float num = threatMaxCoefByWaves_S[wave];
		int num2 = 0;
		switch (agglv)
		{
		case EAggressiveLevel.Rampage:
			num2 = 300000;
			break;
		case EAggressiveLevel.Sharp:
			num2 = 500000;
			break;
		case EAggressiveLevel.Normal:
			num2 = 800000;
			break;
		case EAggressiveLevel.Torpid:
			num2 = 1800000;
			break;
		}
		return ((int)agglv <= 10) ? 1000000000 : ((int)((float)num2 * num + 0.5f));
	}

	/// <summary>
	/// All four outputs start at 0 and stay 0 for aggression values of 10 or less or for levels
	/// without a table. Otherwise each output is read from that level's table with clamped
	/// indexing.
	/// </summary>
	public static void GetGoundAssaultCountByWaves(int wave, EAggressiveLevel agglv, out int cnt0, out int cnt1, out int ap0, out int ap1)
	{
		cnt0 = 0;
		cnt1 = 0;
		ap0 = 0;
		ap1 = 0;
		if ((int)agglv <= 10)
		{
			return;
		}
		switch (agglv)
		{
		case EAggressiveLevel.Torpid:
			cnt0 = read_arr_safe(assaultCount0ByWaves_Ground_T, wave);
			cnt1 = read_arr_safe(assaultCount1ByWaves_Ground_T, wave);
			ap0 = read_arr_safe(assaultPlayerCount0ByWaves_Ground_T, wave);
			ap1 = read_arr_safe(assaultPlayerCount1ByWaves_Ground_T, wave);
			break;
		case EAggressiveLevel.Normal:
			cnt0 = read_arr_safe(assaultCount0ByWaves_Ground_N, wave);
			cnt1 = read_arr_safe(assaultCount1ByWaves_Ground_N, wave);
			ap0 = read_arr_safe(assaultPlayerCount0ByWaves_Ground_N, wave);
			ap1 = read_arr_safe(assaultPlayerCount1ByWaves_Ground_N, wave);
			break;
		case EAggressiveLevel.Sharp:
			cnt0 = read_arr_safe(assaultCount0ByWaves_Ground_S, wave);
			cnt1 = read_arr_safe(assaultCount1ByWaves_Ground_S, wave);
			ap0 = read_arr_safe(assaultPlayerCount0ByWaves_Ground_S, wave);
			ap1 = read_arr_safe(assaultPlayerCount1ByWaves_Ground_S, wave);
			break;
		case EAggressiveLevel.Rampage:
			cnt0 = read_arr_safe(assaultCount0ByWaves_Ground_R, wave);
			cnt1 = read_arr_safe(assaultCount1ByWaves_Ground_R, wave);
			ap0 = read_arr_safe(assaultPlayerCount0ByWaves_Ground_R, wave);
			ap1 = read_arr_safe(assaultPlayerCount1ByWaves_Ground_R, wave);
			break;
		}
	}

	/// <summary>
	/// Negative indices read the first element and indices past the end read the last; an empty
	/// array would throw.
	/// </summary>
	private static int read_arr_safe(int[] arr, int index)
	{
		if (index < 0)
		{
			return arr[0];
		}
		int num = arr.Length;
		return (index >= num) ? arr[num - 1] : arr[index];
	}
}
public class FactoryProductionStat
{
	/// <summary>
	/// Slot 0 is never filled; productIndices uses 0 to mean "no stat yet", so real entries start
	/// at index 1.
	/// </summary>
	public ProductStat[] productPool;

	public int productCapacity;

	/// <summary>
	/// Next free slot in productPool; starts at 1 to keep slot 0 unused.
	/// </summary>
	public int productCursor = 1;

	/// <summary>
	/// Fixed order: 0 generation, 1 consumption, 2 charge, 3 discharge, 4 hash, as mapped in
	/// GameTick.
	/// </summary>
	public PowerStat[] powerPool;

	public long energyConsumption;

	/// <summary>
	/// Indexed directly by item id, so ids must be below 12000; GameTick reads these counts once
	/// per tick.
	/// </summary>
	public int[] productRegister;

	public int[] consumeRegister;

	public long powerGenRegister;

	public long powerConRegister;

	public long powerDisRegister;

	public long powerChaRegister;

	public long hashRegister;

	/// <summary>
	/// Maps item id to its productPool index; 0 means the item has no ProductStat yet.
	/// </summary>
	public int[] productIndices;

	public bool itemChanged;

	/// <summary>
	/// Starts with room for 8 product stats, which CreateProductStat doubles as needed.
	/// </summary>
	public void Init()
	{
		SetProductCapacity(8);
		powerPool = new PowerStat[5];
		for (int i = 0; i < powerPool.Length; i++)
		{
			powerPool[i] = new PowerStat();
			powerPool[i].Init();
		}
		energyConsumption = 0L;
		InitRegister();
		productIndices = new int[12000];
	}

	public void InitRegister()
	{
		productRegister = new int[12000];
		consumeRegister = new int[12000];
		powerGenRegister = 0L;
		powerConRegister = 0L;
		powerDisRegister = 0L;
		powerChaRegister = 0L;
	}

	public void Free()
	{
		// Starts at 1 because slot 0 is never populated.
		for (int i = 1; i < productCursor; i++)
		{
			productPool[i].Free();
			productPool[i] = null;
		}
		productPool = null;
		productCapacity = 0;
		productCursor = 0;
		for (int j = 0; j < powerPool.Length; j++)
		{
			powerPool[j].Free();
			powerPool[j] = null;
		}
		powerPool = null;
		energyConsumption = 0L;
		if (productRegister != null)
		{
			productRegister = null;
		}
		if (consumeRegister != null)
		{
			consumeRegister = null;
		}
		powerGenRegister = 0L;
		powerConRegister = 0L;
		powerDisRegister = 0L;
		powerChaRegister = 0L;
		if (productIndices != null)
		{
			productIndices = null;
		}
	}

	/// <summary>
	/// The layout is a format version, the pool header, products from index 1, the power count and
	/// entries, the productIndices array with its length, and then energyConsumption. Import
	/// depends on this order.
	/// </summary>
	public void Export(Stream s, BinaryWriter w)
	{
		w.Write(1);
		w.Write(productCapacity);
		w.Write(productCursor);
		for (int i = 1; i < productCursor; i++)
		{
			productPool[i].Export(s, w);
		}
		w.Write(powerPool.Length);
		for (int j = 0; j < powerPool.Length; j++)
		{
			powerPool[j].Export(s, w);
		}
		w.Write(12000);
		UnsafeIO.WriteInt32Array(s, productIndices, 12000);
		w.Write(energyConsumption);
	}

	public void Import(Stream s, BinaryReader r)
	{
		int num = r.ReadInt32();
		int num2 = r.ReadInt32();
		// Allocates productPool at the saved capacity before productCursor is used to fill slots 1
		// through cursor - 1.
		SetProductCapacity(num2);
		productCursor = r.ReadInt32();
		for (int i = 1; i < productCursor; i++)
		{
			productPool[i] = new ProductStat();
			productPool[i].Init(true);
			productPool[i].Import(s, r);
		}
		int num3 = r.ReadInt32();
		// Always creates five power stats; only the first num3 are read from the stream, and the
		// rest keep their fresh Init(true) state.
		powerPool = new PowerStat[5];
		for (int j = 0; j < 5; j++)
		{
			powerPool[j] = new PowerStat();
			powerPool[j].Init(true);
			if (j < num3)
			{
				powerPool[j].Import(s, r);
			}
		}
		int num4 = r.ReadInt32();
		productIndices = new int[num4];
		UnsafeIO.ReadInt32Array(s, productIndices, num4);
		// energyConsumption exists only in version 1 and later streams; older ones leave the
		// current value.
		if (num >= 1)
		{
			energyConsumption = r.ReadInt64();
		}
	}

	/// <summary>
	/// Copies min(new, old) entries, so shrinking drops the tail. Example: growing from 8 to 16
	/// copies 8 references and leaves slots 8 to 15 null.
	/// </summary>
	public void SetProductCapacity(int newCapacity)
	{
		ProductStat[] array = productPool;
		productPool = new ProductStat[newCapacity];
		if (array != null)
		{
			Array.Copy(array, productPool, (newCapacity <= productCapacity) ? newCapacity : productCapacity);
		}
		productCapacity = newCapacity;
	}

	public void CreateProductStat(int itemId)
	{
		// Grows before writing, so productPool[productCursor] is always in range.
		if (productCursor >= productCapacity)
		{
			SetProductCapacity(productCapacity * 2);
		}
		productPool[productCursor] = new ProductStat();
		productPool[productCursor].Init(itemId);
		productCursor++;
		itemChanged = true;
	}

	/// <summary>
	/// Also clears hashRegister, which InitRegister does not reset.
	/// </summary>
	public void ClearRegisters()
	{
		Array.Clear((Array)productRegister, 0, 12000);
		Array.Clear((Array)consumeRegister, 0, 12000);
		powerGenRegister = 0L;
		powerConRegister = 0L;
		powerDisRegister = 0L;
		powerChaRegister = 0L;
		hashRegister = 0L;
	}

	public void PrepareTick()
	{
		ClearRegisters();
		itemChanged = false;
	}

	public void AfterTick()
	{
	}

	/// <summary>
	/// time % 1 is always 0, so the level-0 update runs every tick. Coarser levels run when time is
	/// a multiple of their period.
	/// </summary>
	public void GameTick(long time)
	{
		int[] itemIds = ItemProto.itemIds;
		int num = itemIds.Length;
		if (time % 1 == 0L)
		{
			int num2 = 0;
			// ProductStat layout: count holds six 600-slot segments for production (level L at
			// L*600) and six more for consumption starting at 3600. cursor[0..5] and cursor[6..11]
			// point into these, and total[0..5] and total[7..12] hold segment sums. total[6] and
			// total[13] are all-time totals.
			int num3 = 6;
			int num4 = 6 + num2;
			int num5 = 7 + num2;
			int num6 = 13;
			int num7 = 4200;
			for (int i = 0; i < num; i++)
			{
				int num8 = itemIds[i];
				int num9 = num8;
				int num10 = productRegister[num8];
				int num11 = consumeRegister[num8];
				int num12 = productIndices[num9];
				// A ProductStat is created lazily, only once an item has nonzero production or
				// consumption; idle items are skipped.
				if (num12 <= 0)
				{
					if (num10 <= 0 && num11 <= 0)
					{
						continue;
					}
					int num13 = productCursor;
					CreateProductStat(num9);
					productIndices[num9] = num13;
					num12 = num13;
				}
				ProductStat productStat = productPool[num12];
				int[] count = productStat.count;
				int[] cursor = productStat.cursor;
				long[] total = productStat.total;
				int num14 = cursor[num2];
				// The new value overwrites the oldest slot, and total gets the difference. This
				// keeps total[0] equal to the sum of the last 600 ticks without re-summing.
				int num15 = num10 - count[num14];
				count[num14] = num10;
				total[num2] += num15;
				total[num3] += num10;
				cursor[num2]++;
				if (cursor[num2] >= 600)
				{
					cursor[num2] -= 600;
				}
				int num16 = cursor[num4];
				int num17 = num11 - count[num16];
				count[num16] = num11;
				total[num5] += num17;
				total[num6] += num11;
				cursor[num4]++;
				// The consumption cursor lives in slots 3600 to 4199, so it wraps at 4200 back by
				// 600.
				if (cursor[num4] >= num7)
				{
					cursor[num4] -= 600;
				}
			}
			for (int j = 0; j < powerPool.Length; j++)
			{
				PowerStat powerStat = powerPool[j];
				long[] energy = powerStat.energy;
				long[] total2 = powerStat.total;
				int[] cursor2 = powerStat.cursor;
				long num18 = 0L;
				// Register-to-pool mapping; note that case 2 reads the charge register and case 3
				// the discharge register.
				switch (j)
				{
				case 0:
					num18 = powerGenRegister;
					break;
				case 1:
					num18 = powerConRegister;
					break;
				case 2:
					num18 = powerChaRegister;
					break;
				case 3:
					num18 = powerDisRegister;
					break;
				case 4:
					num18 = hashRegister;
					break;
				}
				int num19 = cursor2[num2];
				long num20 = num18 - energy[num19];
				energy[num19] = num18;
				total2[num2] += num20;
				total2[num3] += num18;
				cursor2[num2]++;
				if (cursor2[num2] >= 600)
				{
					cursor2[num2] -= 600;
				}
			}
		}
		if (time % 6 == 0L)
		{
			int level = 1;
			ComputeTheMiddleLevel(level, num, itemIds);
		}
		if (time % 60 == 0L)
		{
			int level2 = 2;
			ComputeTheMiddleLevel(level2, num, itemIds);
		}
		if (time % 360 == 0L)
		{
			int level3 = 3;
			ComputeTheMiddleLevel(level3, num, itemIds);
		}
		if (time % 3600 == 0L)
		{
			int level4 = 4;
			ComputeTheMiddleLevel(level4, num, itemIds);
		}
		if (time % 36000 == 0L)
		{
			int level5 = 5;
			ComputeTheMiddleLevel(level5, num, itemIds);
		}
	}

	/// <summary>
	/// Fills one entry of the given level from the level below. Level 1 sums 6 entries, level 2
	/// sums 10, level 3 sums 6, and levels 4 and 5 sum 10 each. That makes each entry cover 6, 60,
	/// 360, 3600 and 36000 ticks, matching the call periods in GameTick.
	/// </summary>
	public void ComputeTheMiddleLevel(int level, int itemCounts, int[] itemIds)
	{
		int num = level - 1;
		int num2 = level;
		int num3 = (level - 1) * 600;
		int num4 = num3 + 3600;
		int num5 = num + 6;
		int num6 = num2 + 6;
		int num7 = 7 + level;
		int num8 = 6 + level;
		int num9 = (level + 1) * 600;
		int num10 = num9 + 3600;
		int num11 = 0;
		// The loops run j from 1 to num11 - 1, so the value is one more than the number of entries
		// summed.
		num11 = level switch
		{
			1 => 7, 
			2 => 11, 
			3 => 7, 
			4 => 11, 
			5 => 11, 
			_ => 0, 
		};
		for (int i = 0; i < itemCounts; i++)
		{
			int num12 = productIndices[itemIds[i]];
			if (num12 > 0)
			{
				ProductStat productStat = productPool[num12];
				int[] count = productStat.count;
				int[] cursor = productStat.cursor;
				long[] total = productStat.total;
				int num13 = cursor[num];
				int num14 = cursor[num2];
				int num15 = 0;
				int num16 = cursor[num5];
				int num17 = cursor[num6];
				int num18 = 0;
				// The lower cursor points at the next write slot, so cursor - 1 is the newest
				// entry. Indices below the segment start wrap by +600. Example: at level 1 with
				// cursor[0] = 2, the read slots are 1, 0, 599, 598, 597 and 596.
				for (int j = 1; j < num11; j++)
				{
					int num19 = num13 - j;
					int num20 = ((num19 >= num3) ? num19 : (num19 + 600));
					num15 += count[num20];
					int num21 = num16 - j;
					int num22 = ((num21 >= num4) ? num21 : (num21 + 600));
					num18 += count[num22];
				}
				// Replaces the oldest slot of this level and adjusts total[level] by the
				// difference, keeping a rolling sum of 600 entries.
				int num23 = num15 - count[num14];
				count[num14] = num15;
				total[level] += num23;
				cursor[level]++;
				if (cursor[level] >= num9)
				{
					cursor[level] -= 600;
				}
				int num24 = num18 - count[num17];
				count[num17] = num18;
				total[num7] += num24;
				// cursor[6 + level] advances, which is the same slot read into num17 above, so
				// production and consumption stay paired.
				cursor[num8]++;
				if (cursor[num8] >= num10)
				{
					cursor[num8] -= 600;
				}
			}
		}
		// Power stats use only the production half of the layout (cursor and total indices 0 to
		// 6), with the same summing and wrap rules.
		for (int k = 0; k < powerPool.Length; k++)
		{
			PowerStat powerStat = powerPool[k];
			long[] energy = powerStat.energy;
			int[] cursor2 = powerStat.cursor;
			long[] total2 = powerStat.total;
			int num25 = cursor2[level - 1];
			int num26 = cursor2[level];
			long num27 = 0L;
			for (int l = 1; l < num11; l++)
			{
				int num28 = num25 - l;
				int num29 = ((num28 >= num3) ? num28 : (num28 + 600));
				num27 += energy[num29];
			}
			long num30 = num27 - energy[num26];
			energy[num26] = num27;
			total2[level] += num30;
			cursor2[level]++;
			if (cursor2[level] >= num9)
			{
				cursor2[level] -= 600;
			}
		}
	}

	/// <summary>
	/// Adds only to the all-time production total (total[6]); the windowed counts are not affected.
	/// The stat is created on first use, as in GameTick.
	/// </summary>
	public void AddProductionToTotalArray(int itemId, int itemCount)
	{
		int num = productIndices[itemId];
		if (num <= 0)
		{
			int num2 = productCursor;
			CreateProductStat(itemId);
			productIndices[itemId] = num2;
			num = num2;
		}
		productPool[num].total[6] += itemCount;
	}

	/// <summary>
	/// Adds only to the all-time consumption total (total[13]), creating the item's stat if it has
	/// none yet.
	/// </summary>
	public void AddConsumptionToTotalArray(int itemId, int itemCount)
	{
		int num = productIndices[itemId];
		if (num <= 0)
		{
			int num2 = productCursor;
			CreateProductStat(itemId);
			productIndices[itemId] = num2;
			num = num2;
		}
		productPool[num].total[13] += itemCount;
	}
}
