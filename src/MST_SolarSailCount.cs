/*
 * Milestone check that unlocks once any Dyson swarm holds at least the sail count given in
 * parameters[0], recording that count and the star id. It runs once per 60 ticks, on ticks whose
 * remainder matches protoId % 60.
 */
using UnityEngine;

public class MST_SolarSailCount : MilestoneDeterminator
{
    int count;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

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

    protected override void OnGameTick(long gameTick)
    {
        if (gameTick % 60 != protoId % 60)
        {
            return;
        }

        bool flag = false;
        StarData starData = null;
        int curCount = 0;
        for (int i = 0; i < gameData.dysonSpheres.Length; i++)
        {
            if (gameData.dysonSpheres[i] != null)
            {
                // Live sails are the sail cursor minus the recycle cursor.
                int sailCount = gameData.dysonSpheres[i].swarm.sailCursor - gameData.dysonSpheres[i].swarm.sailRecycleCursor;
                // Every sphere is examined, so when several qualify, the last one in array order
                // is recorded. For example, a threshold of 100 with spheres at 150 and then 120
                // stores 120. Without parameters, count stays 0.
                if (sailCount >= count)
                {
                    curCount = sailCount;
                    starData = gameData.dysonSpheres[i].starData;
                    flag = true;
                }
            }
        }

        if (flag)
        {
            journalData.Set(0, curCount);
            journalData.Set(1, starData.id);
            Unlock(gameTick);
            Free();
        }
    }
}
