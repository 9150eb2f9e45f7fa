/// <summary>
/// Every 30 ticks, offset by protoId, sums one column of item tarItemId's production totals over
/// all factories and reports it as progress. It calls Free once the achievement system reports the
/// achievement unlocked. Parameters are the item id, the stat type and the level.
/// </summary>
public class ACH_ItemProductionStat : AchievementDeterminator
{
    int tarItemId;
    int statType;
    int level;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 3)
        {
            tarItemId = (int)parameters[0];
            statType = (int)parameters[1];
            level = (int)parameters[2];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        if (time % 30 != protoId % 30) return;
        int tarStatIndex = 0;
        if (statType == 1) //自产
        {
            // For example, level 3 reads column 3.
            tarStatIndex = level; // 1 2 3 4 5
        }
        else if (statType == 2) //拉入
        {
            // For example, level 3 reads column 10.
            tarStatIndex = 7 + level;
        }
        // Any other stat type, or stat type 1 with level 0, leaves the index at 0 and skips the
        // check.
        if (tarStatIndex == 0) return;

        long totalProduced = 0;
        FactoryProductionStat[] pool = gameData.statistics.production.factoryStatPool;
        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i] != null)
            {
                ProductStat[] ps = pool[i].productPool;
                int[] pi = pool[i].productIndices;
                if(ps != null)
                {
                    // productIndices maps the item id to its slot in productPool.
                    int j = pi[tarItemId];
                    if (ps[j] != null)
                    {
                        totalProduced += ps[j].total[tarStatIndex];
                    }
                }
            }
        }
        SetProgress(totalProduced);
        if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(protoId))
        {
            Free();
        }
    }
}
