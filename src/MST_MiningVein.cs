/*
 * Milestone check that unlocks once a given vein type is being mined, either by the player or by
 * any factory. It can record the planet or the star where this happened. The vein type comes from
 * the item id in parameters[0], and parameters[1] picks which id goes into the journal.
 */
using UnityEngine;

public class MST_MiningVein : MilestoneDeterminator
{
    int veinId;
    int journalParamType; // 0: no param, 1: planet id, 2: star id

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

        // Both parameters are required: with fewer than two, or with no game data, initialisation
        // fails.
        if (parameters != null && parameters.Length >= 2 && gameData != null)
        {
            veinId = (int)parameters[0];
            journalParamType = (int)parameters[1];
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
        bool flag = false;
        PlanetData planetData = null;

        EVeinType veinType = LDB.veins.GetVeinTypeByItemId(veinId);
        // Each vein type owns one bit of the mining flags; for example, a type value of 3 gives
        // mask 8.
        int mask = 1 << (int)veinType;
        // The player's own mining is checked first, and any match is attributed to the current
        // local planet.
        if ((gameData.mainPlayer.controller.actionMine.miningFlag & mask) == mask)
        {
            planetData = GameMain.localPlanet;
            flag = true;
        }

        if (!flag)
        {
            for (int i = 0; i < gameData.factoryCount; i++)
            {
                if ((gameData.factories[i].miningFlag & mask) == mask)
                {
                    planetData = gameData.factories[i].planet;
                    flag = true;
                    break;
                }
            }
        }

        if (flag)
        {
            if (journalParamType == 1)
            {
                journalData.Set(0, planetData.id);
            }
            else if (journalParamType == 2)
            {
                journalData.Set(0, planetData.star.id);
            }

            Unlock(gameTick);
            Free();
        }
    }
}
