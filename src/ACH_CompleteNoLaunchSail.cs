/// <summary>
/// When tech 1508 is unlocked, checks two things and unlocks only if both come out clean. First,
/// stat column 6 of item 11901 must be zero in every factory's production stats. Second, the summed
/// bullet count over all Dyson swarms must not be positive. Either failure calls Free without
/// unlocking.
/// </summary>
public class ACH_CompleteNoLaunchSail : AchievementDeterminator
{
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
            int tarItemIndex1 = 6;

            foreach (FactoryProductionStat factoryProduction in gameData.statistics.production.factoryStatPool) 
            {
                if (factoryProduction != null)
                {
                    ProductStat[] ps = factoryProduction.productPool;
                    int[] pi = factoryProduction.productIndices;
                    if (ps != null)
                    {
                        // Slot of item 11901 in this factory's product pool.
                        int j = pi[11901];
                        if (ps[j] != null)
                        {
                            totalProduced += ps[j].total[tarItemIndex1];
                        }
                    }
                }
                // The sum is checked after each factory, so one positive factory is enough to
                // reject.
                if(totalProduced > 0)
                {
                    Free();
                    return;
                }
            }

            int bulletValue = 0;
            DysonSphere[] dysonSpheres = gameData.dysonSpheres;
            for (int i = 0; i < dysonSpheres.Length; i++)
            {
                if (dysonSpheres[i] != null)
                {
                    // Each swarm adds the gap between its bullet cursor and recycle cursor, minus
                    // one. For example, cursors 5 and 1 add 3.
                    bulletValue += dysonSpheres[i].swarm.bulletCursor - dysonSpheres[i].swarm.bulletRecycleCursor - 1;
                }
            }

            // The value is summed across spheres before this single test.
            if (bulletValue > 0)
            {
                Free();
                return;
            }

            Unlock();
            Free();
        }
    }
}
