/// <summary>
/// Rebuilds the expected mecha core energy cap from the free-mode base plus UnlockValues[0] once
/// per completed level of techs 2101 to 2106. It reports when the actual cap exceeds 120% of that
/// value plus 1000, with evidence {actual, expected}.
/// </summary>
public class ABN_MechaCore : ABN_UpgradeTechValue
{
	public override void CheckValue()
	{
		if (gameData.mainPlayer == null || gameData.mainPlayer.mecha == null)
		{
			return;
		}
		double expectedCap = Configs.freeMode.mechaCoreEnergyCap;
		for (int i = 2101; i <= 2106; i++)
		{
			if (history.techStates.ContainsKey(i))
			{
				TechProto techProto = LDB.techs.Select(i);
				// Completed levels are curLevel − Level, plus one if the tech is unlocked:
				// curLevel 3, Level 1 and unlocked gives 3. The first tech with zero levels ends
				// the scan.
				int levelCount = history.techStates[i].curLevel - techProto.Level + (history.techStates[i].unlocked ? 1 : 0);
				if (levelCount == 0)
				{
					break;
				}
				for (int j = 0; j < levelCount; j++)
				{
					expectedCap += techProto.UnlockValues[0];
				}
			}
		}
		// An expected cap of 100000 allows up to 121000 before a report.
		if (gameData.mainPlayer.mecha.coreEnergyCap > expectedCap * 1.2 + 1000.0)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[]
			{
				(long)gameData.mainPlayer.mecha.coreEnergyCap,
				(long)expectedCap
			});
		}
	}
}
