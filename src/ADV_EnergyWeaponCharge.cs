/*
 * Sets willUnlock when enemies are not passive and a ground base on the loaded local planet is on
 * wave 1 with waveTicks at 0. The check runs every 180 ticks; base.OnGameTick runs on every tick.
 */
using UnityEngine;

public class ADV_EnergyWeaponCharge : AdvisorCombatWaitDeterminator
{
    public ADV_EnergyWeaponCharge()
    {
    }

    protected override bool OnInit()
    {
        // The result of base.OnInit is ignored; waitTick comes from the first parameter.
        base.OnInit();
        if (this.parameters != null && 1 <= this.parameters.Length)
        {
            this.waitTick = (int)this.parameters[0];
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = ((this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null);
        if (planetFactory == null)
        {
            return;
        }
        if (time % 180L == 0L)
        {
            if (this.gameData.history.combatSettings.isEnemyPassive)
            {
                return;
            }
            ObjectPool<DFGBaseComponent> bases = planetFactory.enemySystem.bases;
            // Reset on each check. Every base with waves equal to 1 overwrites it, so the last
            // such base in pool order decides.
            this.canReport = false;
            for (int i = 1; i < bases.cursor; i++)
            {
                DFGBaseComponent dfgbaseComponent = bases.buffer[i];
                if (dfgbaseComponent == null || dfgbaseComponent.id != i)
                {
                    continue;
                }
                else
                {
                    if (dfgbaseComponent.evolve.waves == 1)
                    {
                        this.canReport = dfgbaseComponent.evolve.waveTicks == 0;
                    }
                }
            }
            if (this.canReport)
            {
                this.willUnlock = true;
            }
        }
        base.OnGameTick(time);
    }

    private bool canReport;
}
