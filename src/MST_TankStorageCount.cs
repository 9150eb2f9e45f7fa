/*
 * Milestone check that unlocks when any live storage tank in any factory holds at least
 * parameters[0] units of fluid, recording that tank's fluid id.
 */
using UnityEngine;

public class MST_TankStorageCount : MilestoneDeterminator
{
    int count;

    protected override bool OnInit()
    {
        if (!base.OnInit()) { return false; }

        if (parameters != null && parameters.Length >= 1 && gameData != null)
        {
            count = (int)parameters[0];
            return true;
        }

        // 如果param没有设置也返回true,防止潜在bug
        return true;
    }

    protected override void OnFree()
    {
        gameData = null;
    }

    protected override void OnGameTick(long time)
    {
        // Returns on the tick whose remainder matches protoId % 60, so the scan runs on the other
        // 59 ticks of each 60.
        if (time % 60 == protoId % 60)
        {
            return;
        }

        var factorys = gameData.factories;
        for (int i = 0; i < gameData.factoryCount; i++)
        {
            var factory = factorys[i];
            if (factory != null && factory.factoryStorage != null)
            {
                var tanks = factory.factoryStorage.tankPool;
                for (int j = factory.factoryStorage.tankCursor, t = 1; t < j; t++)
                {
                    // Tank slot t counts as live only when its id equals t. Without parameters,
                    // count stays 0, so any live tank qualifies.
                    if (tanks[t].id == t && tanks[t].fluidCount >= count)
                    {
                        journalData.Set(0, tanks[t].fluidId);
                        Unlock(time);
                        Free();
                        return;
                    }
                }
            }
        }
    }
}
