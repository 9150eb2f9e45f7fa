/// <summary>
/// Recomputes the allowed drone count and drone movement. Each starts from its free-mode base, and
/// for techs 2401 to 2407 the tech's first unlock value is added once per counted level. A level
/// counts when curLevel minus the prototype Level, plus 1 if unlocked, is above zero. The unlock
/// value is rounded half away from zero, so 1.5 adds 2 and -1.5 adds -2. Function 1 raises the
/// count, capped at 256, and function 9 raises movement. The loop stops at the first tech with zero
/// counted levels, and techs with no state are skipped. A report is made when the drone count
/// exceeds the allowance by more than 3, or when movement exceeds its allowance.
/// </summary>
public class ABN_CommunicationControl : ABN_UpgradeTechValue
{
    public override void CheckValue()
    {
        if (gameData.mainPlayer == null || gameData.mainPlayer.mecha == null)
        {
            return;
        }
        int num = Configs.freeMode.mechaDroneCount;
        int num2 = Configs.freeMode.droneMovement;
        for (int i = 2401; i <= 2407; i++)
        {
            if (this.history.techStates.ContainsKey(i))
            {
                TechState techState = this.history.techStates[i];
                TechProto techProto = LDB.techs.Select(i);
                int num3 = (int)((techProto.UnlockValues[0] > 0.0) ? (techProto.UnlockValues[0] + 0.5) : (techProto.UnlockValues[0] - 0.5));
                int num4 = this.history.techStates[i].curLevel - techProto.Level + (techState.unlocked ? 1 : 0);
                if (num4 == 0)
                {
                    break;
                }
                for (int j = 0; j < num4; j++)
                {
                    if (techProto.UnlockFunctions[0] == 1)
                    {
                        num += num3;
                        if (num > 256)
                        {
                            num = 256;
                        }
                    }
                    else if (techProto.UnlockFunctions[0] == 9)
                    {
                        num2 += num3;
                    }
                }
            }
        }
        if (gameData.mainPlayer.mecha.constructionModule.droneCount > num + 3 || gameData.history.constructionDroneMovement > num2)
        {
            this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
            {
                (long)gameData.mainPlayer.mecha.constructionModule.droneCount,
                (long)num,
                (long)gameData.history.constructionDroneMovement,
                (long)num2
            });
        }
    }
}
