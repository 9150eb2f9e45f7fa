/// <summary>
/// Every 30 ticks, offset by protoId, counts tanks filled to at least 99.985 percent across all
/// factories. It unlocks when the count reaches tarCount.
/// </summary>
public class ACH_FullTankCount : AchievementDeterminator
{
    int tarCount;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 1)
        {
            tarCount = (int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        if (time % 30 == protoId % 30)
        {
            int curCount = 0;
            PlanetFactory[] factoryPool = gameData.factories;
            for (int i = 0; i < gameData.factoryCount; i++)
            {
                if (factoryPool[i] != null)
                {
                    TankComponent[] tankPool = factoryPool[i].factoryStorage.tankPool;
                    int cursor = factoryPool[i].factoryStorage.tankCursor;
                    // Slot 0 is skipped, and only slots whose id matches their index count.
                    for (int j = 1; j < cursor; j++)
                    {
                        if (tankPool[j].id == j)
                        {
                            // The threshold is 100 − 0.015 = 99.985, so 9999 of 10000 (99.99)
                            // counts and 9998 (99.98) does not.
                            if (((float)tankPool[j].fluidCount / (float)tankPool[j].fluidCapacity) * 100f >= (100d - 0.015d))
                            { curCount++; }
                        }
                    }
                    // The count accumulates over factories and is tested after each one, so the
                    // target can be reached before every factory is scanned.
                    if (curCount >= tarCount)
                    {
                        Unlock();
                        Free();
                        return;
                    }
                }
            }
        }
    }
}
