/// <summary>
/// Every 30 ticks, offset by protoId, sums stat column level of powerPool[4] over all factory
/// production stats. It unlocks when the sum reaches a target derived from speed and level.
/// </summary>
public class ACH_HashStat : AchievementDeterminator
{
    int level;
    long speed;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length > 0)
        {
            level = (int)parameters[0];
            speed = parameters[1];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        if (time % 30 == protoId % 30)
        {
            long tarPower = speed;
            // Levels 1 to 5 scale speed by 6, 60, 360, 3600 or 36000, times 10. For example, level
            // 2 with speed 5 gives 3000. Any other level compares against speed unscaled.
            if (level == 1) tarPower = speed * 6L * 10L;
            else if (level == 2) tarPower = speed * 60L * 10L;
            else if (level == 3) tarPower = speed * 360L * 10L;
            else if (level == 4) tarPower = speed * 3600L * 10L;
            else if (level == 5) tarPower = speed * 36000L * 10L;
            long total = 0;
            foreach (FactoryProductionStat factoryProduction in gameData.statistics.production.factoryStatPool)
            {
                if (factoryProduction != null)
                {
                    // The same level value also selects the stat column read here.
                    total += factoryProduction.powerPool[4].total[level];
                }
            }
            if (total >= tarPower)
            {
                Unlock();
                Free();
            }
        }
    }
}
