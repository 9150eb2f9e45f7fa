/// <summary>
/// Compares the current free-mode configuration with fixed expected values when a game begins and
/// before each save, and raises one abnormality record for every mismatch. Each check carries a
/// sub-id naming which setting differed: 1 and 2 for the tech and recipe array lengths, 10+i and
/// 20+i for single array entries, and 30 to 39 for the scalar settings. The three CheckSingleConfig
/// overloads differ only in parameter type, and each writes evidence as longs in the order {subId,
/// current, expected}.
/// </summary>
public class ABN_FreeModeConfig : AbnormalityDeterminator
{
	protected override void OnRegEvent()
	{
		abnormalLogic.beforeGameSave += CheckFreeMode;
		abnormalLogic.onGameBegin += CheckFreeMode;
	}
	protected override void OnUnregEvent()
	{
		abnormalLogic.beforeGameSave -= CheckFreeMode;
		abnormalLogic.onGameBegin -= CheckFreeMode;
	}

	private void CheckFreeMode()
	{
		// Length mismatches are reported here once, and the loops below compare only the indices
		// both arrays share, so a surplus or missing entry does not also produce a record per
		// index.
		CheckSingleConfig(1, Configs.freeMode.techs.Length, ConfigConstant_0_9_25_2367.CHECK_TECHS.Length);
		CheckSingleConfig(2, Configs.freeMode.recipes.Length, ConfigConstant_0_9_25_2367.CHECK_RECIPES.Length);
		for (int i = 0; i < Configs.freeMode.techs.Length && i < ConfigConstant_0_9_25_2367.CHECK_TECHS.Length; i++)
		{
			// Index 3 of the tech array is reported with sub-id 13.
			CheckSingleConfig(10 + i, Configs.freeMode.techs[i], ConfigConstant_0_9_25_2367.CHECK_TECHS[i]);
		}
		for (int i = 0; i < Configs.freeMode.recipes.Length && i < ConfigConstant_0_9_25_2367.CHECK_RECIPES.Length; i++)
		{
			CheckSingleConfig(20 + i, Configs.freeMode.recipes[i], ConfigConstant_0_9_25_2367.CHECK_RECIPES[i]);
		}
		CheckSingleConfig(30, Configs.freeMode.solarSailEnergyPerTick, 600L);
		CheckSingleConfig(31, Configs.freeMode.dysonNodeEnergyPerTick, 1600L);
		CheckSingleConfig(32, Configs.freeMode.dysonFrameEnergyPerTick, 1600L);
		CheckSingleConfig(33, Configs.freeMode.dysonShellEnergyPerTick, 250L);
		CheckSingleConfig(34, Configs.freeMode.universeObserveLevel, 0);
		CheckSingleConfig(35, Configs.freeMode.solarSailLife, 5400f);
		CheckSingleConfig(36, Configs.freeMode.solarEnergyLossRate, 0.7f);
		CheckSingleConfig(37, Configs.freeMode.techSpeed, 1);
		CheckSingleConfig(38, Configs.freeMode.miningCostRate, 1f);
		CheckSingleConfig(39, Configs.freeMode.miningSpeedScale, 1f);
	}

	private void CheckSingleConfig(int subId, long curr, long proto)
	{
		if (curr != proto)
		{
			abnormalData.TriggerAbnormality(protoId, 0, new long[] { subId, curr, proto });
		}
	}

	private void CheckSingleConfig(int subId, int curr, int proto)
	{
		if (curr != proto)
		{
			abnormalData.TriggerAbnormality(protoId, 0, new long[] { subId, curr, proto });
		}
	}

	/// <summary>
	/// Float values are multiplied by 1,000,000 before truncation to long so the fraction survives
	/// in the evidence; an expected 0.7 is stored as about 700000. The comparison itself is exact
	/// float inequality, so any difference at all triggers.
	/// </summary>
	private void CheckSingleConfig(int subId, float curr, float proto)
	{
		if (curr != proto)
		{
			abnormalData.TriggerAbnormality(protoId, 0, new long[] { subId, (long)(curr * 1000000f), (long)(proto * 1000000f) });
		}
	}
}
