using System;

// Growth curves of Dark Fog hives and relay bases that are not realized yet (nobody is near):
// how much matter and energy they would gain or spend after a given time.
public static class EnemyDFConfigs
{
	// Matter the seed brings along.
	private const int kHiveInitialMatter = 4000000;

	// Matter the seed's core can hold at most.
	private const int kHiveMaxMatter = 80000000;

	// Matter left in a hive's core after growing for ticks (at 1 unit of matter a tick).
	public static int VirtualHiveRemainMatterByTicks(int ticks)
	{
		long matter = (long)kHiveInitialMatter + (long)ticks * 60L;
		return (int)Math.Min(matter, (long)kHiveMaxMatter);
	}

	// Matter a hive needs per tick to keep growing after the given number of build chances; the
	// need grows with the square root of what was built.
	public static float VirtualHiveMatterDamandByTicks(int chances)
	{
		if (chances <= 0)
		{
			return 0f;
		}
		return 20f + 2f * (float)Math.Sqrt((double)chances);
	}

	// Matter a relay base makes each tick it is maintained, rising with its age and levelling off.
	public static int VirtualBaseMatterProductionByTicks(int baseTicks)
	{
		int production = 20 + baseTicks / 600;
		return (production > 200) ? 200 : production;
	}

	// Energy a relay base spends each tick it is maintained, rising with its age and levelling off.
	public static int VirtualBaseEnergyConsumptionByTicks(int baseTicks)
	{
		int consumption = 1000 + baseTicks / 60;
		return (consumption > 20000) ? 20000 : consumption;
	}
}
