/// <summary>
/// Rebuilds the expected mecha walk speed from the free-mode base plus UnlockValues[0] once per
/// completed level of techs 2201 to 2208, stopping at the first tech with no completed level. It
/// reports when the actual speed is more than 5 above that value, with both speeds scaled by 1000
/// in the evidence.
/// </summary>
public class ABN_MechaFrame : ABN_UpgradeTechValue
{
	public override void CheckValue()
	{
		if (gameData.mainPlayer == null || gameData.mainPlayer.mecha == null)
		{
			return;
		}
		float expectedSpeed = Configs.freeMode.mechaWalkSpeed;
		for (int i = 2201; i <= 2208; i++)
		{
			if (history.techStates.ContainsKey(i))
			{
				TechProto techProto = LDB.techs.Select(i);
				// Completed levels are curLevel − Level, plus one if unlocked.
				int levelCount = history.techStates[i].curLevel - techProto.Level + (history.techStates[i].unlocked ? 1 : 0);
				if (levelCount == 0)
				{
					break;
				}
				for (int j = 0; j < levelCount; j++)
				{
					expectedSpeed += (float)techProto.UnlockValues[0];
				}
			}
		}
		if (gameData.mainPlayer.mecha.walkSpeed > expectedSpeed + 5f)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[]
			{
				(long)(gameData.mainPlayer.mecha.walkSpeed * 1000f),
				(long)(expectedSpeed * 1000f)
			});
		}
	}
}
