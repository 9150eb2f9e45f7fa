using System;

// A seeded pseudo-random stream with the subtractive generator of the .NET Framework's Random, so
// that the same seed gives the same numbers on every runtime (galaxies and planets are rebuilt from
// their seeds).
public class DotNet35Random
{
	private const int MBIG = int.MaxValue;

	private const int MSEED = 161803398;

	private int inext;

	private int inextp;

	private int[] SeedArray = new int[56];

	public DotNet35Random(int Seed)
	{
		// Math.Abs(int.MinValue) would throw an OverflowException, so that seed is taken as
		// int.MaxValue.
		int subtraction = (Seed == int.MinValue) ? int.MaxValue : Math.Abs(Seed);
		int mj = MSEED - subtraction;
		this.SeedArray[55] = mj;
		int mk = 1;
		for (int i = 1; i < 55; i++)
		{
			int ii = 21 * i % 55;
			this.SeedArray[ii] = mk;
			mk = mj - mk;
			if (mk < 0)
			{
				mk += MBIG;
			}
			mj = this.SeedArray[ii];
		}
		// Changing any step or constant here changes every sequence drawn from a seed.
		for (int k = 1; k < 5; k++)
		{
			for (int i = 1; i < 56; i++)
			{
				this.SeedArray[i] -= this.SeedArray[1 + (i + 30) % 55];
				if (this.SeedArray[i] < 0)
				{
					this.SeedArray[i] += MBIG;
				}
			}
		}
		this.inext = 0;
		this.inextp = 21;
	}

	private double Sample()
	{
		return this.InternalSample() * 4.656612875245797E-10;
	}

	private int InternalSample()
	{
		int locINext = this.inext + 1;
		if (locINext >= 56)
		{
			locINext = 1;
		}
		int locINextp = this.inextp + 1;
		if (locINextp >= 56)
		{
			locINextp = 1;
		}
		int retVal = this.SeedArray[locINext] - this.SeedArray[locINextp];
		// With this and the wrap below, Next() never returns int.MaxValue.
		if (retVal == MBIG)
		{
			retVal--;
		}
		if (retVal < 0)
		{
			retVal += MBIG;
		}
		this.SeedArray[locINext] = retVal;
		this.inext = locINext;
		this.inextp = locINextp;
		return retVal;
	}

	public int Next()
	{
		return this.InternalSample();
	}

	public int Next(int maxValue)
	{
		return (int)(this.Sample() * maxValue);
	}

	public int Next(int minValue, int maxValue)
	{
		// Worked in long: for minValue int.MinValue and maxValue int.MaxValue the range is
		// 4294967295, which would overflow an int.
		long range = (long)maxValue - minValue;
		return (int)((long)(this.Sample() * range) + minValue);
	}

	public double NextDouble()
	{
		return this.Sample();
	}
}
