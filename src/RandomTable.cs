using System;

/// <summary>
/// Fast deterministic randomness driven by an int seed that the caller keeps: each call steps the
/// seed and reads a value, and a precomputed table supplies normally distributed 3D offsets.
/// </summary>
public static class RandomTable
{
	private const int TABLE_SIZE = 65536;

	private static VectorLF3[] sphericNormalTable;

	public static void Init()
	{
		VectorLF3[] table = new VectorLF3[TABLE_SIZE];
		Random random = new Random(1001);
		for (int i = 0; i < TABLE_SIZE; i++)
		{
			table[i] = new VectorLF3(RandomTable.Gaussian(random), RandomTable.Gaussian(random), RandomTable.Gaussian(random));
		}
		RandomTable.sphericNormalTable = table;
	}

	private static double Gaussian(Random random)
	{
		double u = 1.0 - random.NextDouble();
		double v = random.NextDouble();
		return Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(6.283185307179586 * v);
	}

	private static uint Step(ref int seed)
	{
		seed = (int)((uint)seed * 1664525u + 1013904223u);
		return (uint)seed;
	}

	/// <summary>
	/// A value in [0, max).
	/// </summary>
	public static int Integer(ref int seed, int max)
	{
		if (max <= 0)
		{
			return 0;
		}
		uint r = RandomTable.Step(ref seed);
		return (int)((ulong)r * (ulong)max >> 32);
	}

	/// <summary>
	/// A random offset whose components are normally distributed with the given scale.
	/// </summary>
	public static VectorLF3 SphericNormal(ref int seed, double scale)
	{
		if (RandomTable.sphericNormalTable == null)
		{
			RandomTable.Init();
		}
		uint r = RandomTable.Step(ref seed);
		return RandomTable.sphericNormalTable[(int)(r >> 16)] * scale;
	}
}
