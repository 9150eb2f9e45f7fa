/// <summary>
/// When tech 1508 is unlocked, sums stat column 13 of item tarItemId over every factory's
/// production stats. It unlocks only if that sum stays zero. A positive sum calls Free without
/// unlocking.
/// </summary>
public class ACH_CompleteItemNoUse : AchievementDeterminator
{
    int tarItemId;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 1)
        {
            tarItemId = (int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnRegEvent()
    {
        achievementLogic.onUnlockTech += OnUnlockTech;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onUnlockTech -= OnUnlockTech;
    }
    private void OnUnlockTech(int techId)
    {
        if (techId == 1508)
        {
            long totalProduced = 0;
            // Column index into each ProductStat.total array.
            int tarItemIndex = 13;
            foreach (FactoryProductionStat factoryProduction in gameData.statistics.production.factoryStatPool)
            {
                if (factoryProduction != null)
                {
                    ProductStat[] ps = factoryProduction.productPool;
                    int[] pi = factoryProduction.productIndices;
                    if (ps != null)
                    {
                        // productIndices maps the item id to its slot in productPool.
                        int j = pi[tarItemId];
                        if (ps[j] != null)
                        {
                            totalProduced += ps[j].total[tarItemIndex];
                        }
                    }
                }
                // The check runs after each factory, so the first factory that gives a positive
                // total ends the scan.
                if (totalProduced > 0)
                {
                    Free();
                    return;
                }
            }
            // Reached only when no factory contributed any amount.
            Unlock();
            Free();
        }
    }
}
