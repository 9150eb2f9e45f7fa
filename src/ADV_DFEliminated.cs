/*
 * Unlocks a tip once no hive at the local star is alive or has tinders in transit, checking every
 * 60 ticks.
 */
using UnityEngine;

public class ADV_DFEliminated : AdvisorCombatDeterminator
{
    public ADV_DFEliminated()
    {
    }

    protected override void OnGameTick(long time)
    {
        StarData starData = ((this.gameData.localStar != null) ? this.gameData.localStar : null);
        if (starData == null)
        {
            return;
        }
        if (time % 60L == 0L)
        {
            int index = starData.index;
            EnemyDFHiveSystem enemyDFHiveSystem = this.gameData.spaceSector.dfHives[index];
            // Hives at a star form a chain from dfHives[index] through nextSibling. An empty chain
            // reaches the unlock straight away.
            while (enemyDFHiveSystem != null)
            {
                if (enemyDFHiveSystem.isAlive || enemyDFHiveSystem.tindersInTransit > 0)
                {
                    return;
                }
                enemyDFHiveSystem = enemyDFHiveSystem.nextSibling;
            }
            this.UnlockTip();
            base.Free();
        }
    }
}
