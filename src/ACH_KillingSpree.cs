/// <summary>
/// Every 360 ticks, offset by protoId, sums stat column 1 of the mecha kill stats over models whose
/// ObjectType is Enemy, and reports the sum as progress. It calls Free outside combat mode, or once
/// the achievement system reports the achievement unlocked.
/// </summary>
public class ACH_KillingSpree : AchievementDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0)
        {
            return true;
        }
        return false;
    }
    protected override void OnFree()
    {
        gameData = null;
    }
    protected override void OnGameTick(long gameTick)
    {
        if (gameTick % 360 != protoId % 360)
            return;
        if (!gameData.gameDesc.isCombatMode)
        {
            Free();
            return;
        }

        AstroKillStat astroKillStat = gameData.statistics.kill.mechaKillStat;
        int rType = 1;
        int count = 0;
        // With no kill stats, progress is reported as 0.
        if (astroKillStat == null)
        {
            count = 0;
        }
        else
        {
            KillStat[] killStatPool = astroKillStat.killStatPool;
            // The bound is inclusive, so killStatPool must hold maxModelIndex + 1 entries.
            for (int i = 0; i <= ModelProto.maxModelIndex; i++)
            {
                KillStat killStat = killStatPool[i];
                if (killStat != null)
                {
                    int modelIndex = killStat.modelIndex;

                    // The model index stored on the stat selects the model entry whose type is
                    // tested.
                    if (LDB.models.modelArray[modelIndex].ObjectType == EObjectType.Enemy)
                    {
                        count += killStat.total[rType];
                    }
                }
            }
        }
        
        SetProgress(count);

        if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(protoId))
        {
            Free();
        }
    }

}
