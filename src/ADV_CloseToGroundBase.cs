/*
 * Unlocks a tip once the player comes within 60 units of any live ground base on the loaded local
 * planet. It checks every 60 ticks and not while the Z screen is open.
 */
using UnityEngine;

public class ADV_CloseToGroundBase : AdvisorCombatDeterminator
{
    public ADV_CloseToGroundBase()
    {
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = ((this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null);
        if (planetFactory == null)
        {
            return;
        }
        if (time % 60L == 0L)
        {
            ObjectPool<DFGBaseComponent> bases = planetFactory.enemySystem.bases;
            if (bases == null)
            {
                return;
            }
            if (this.uiGame.inZScreen)
            {
                return;
            }
            for (int i = 1; i < bases.cursor; i++)
            {
                if (bases != null && bases[i] != null && bases[i].id == i)
                {
                    int enemyId = bases[i].enemyId;
                    // The player position is read from each base's ground system.
                    ref Vector3 local_player_pos = ref bases[i].groundSystem.local_player_pos;
                    VectorLF3 pos = planetFactory.enemyPool[enemyId].pos;
                    float dx = (local_player_pos.x - (float)pos.x);
                    float dy = (local_player_pos.y - (float)pos.y);
                    float dz = (local_player_pos.z - (float)pos.z);
                    // 3600 is 60 squared. A player 50 units away gives 2500 and unlocks; one 61
                    // units away gives 3721 and does not.
                    if (dx * dx + dy * dy + dz * dz <= 3600f)
                    {
                        base.UnlockTip();
                        base.Free();
                        return;
                    }
                }
            }
        }
    }
}
