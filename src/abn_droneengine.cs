/// <summary>
/// Recomputes the allowed drone speed. It starts from the free-mode base and, for techs 2601 to
/// 2606, adds the tech's first unlock value once per counted level (curLevel minus the prototype
/// Level, plus 1 if unlocked). The loop stops at the first tech with zero counted levels. A report
/// is made when the recorded speed exceeds the allowance by more than 5. Both speeds are reported
/// multiplied by 1000 and truncated to long.
/// </summary>
public class ABN_DroneEngine : ABN_UpgradeTechValue
{
    public override void CheckValue()
    {
        if (gameData.mainPlayer == null || gameData.mainPlayer.mecha == null)
        {
            return;
        }
        float num = Configs.freeMode.droneSpeed;
        for (int i = 2601; i <= 2606; i++)
        {
            if (this.history.techStates.ContainsKey(i))
            {
                TechProto techProto = LDB.techs.Select(i);
                int num2 = this.history.techStates[i].curLevel - techProto.Level + (this.history.techStates[i].unlocked ? 1 : 0);
                if (num2 == 0)
                {
                    break;
                }
                for (int j = 0; j < num2; j++)
                {
                    num += (float)techProto.UnlockValues[0];
                }
            }
        }
        if (gameData.history.constructionDroneSpeed > num + 5f)
        {
            this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
            {
                (long)(gameData.history.constructionDroneSpeed * 1000f),
                (long)(num * 1000f)
            });
        }
    }
}
