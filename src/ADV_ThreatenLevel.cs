/// <summary>
/// Every 60 ticks on a loaded planet where enemies are not passive, looks for an enemy base on its
/// first wave whose threat exceeds percent of its maxThreat. The first such base shows the tip and
/// frees the determinator.
/// </summary>
public class ADV_ThreatenLevel : AdvisorCombatDeterminator
{
    float percent;
    protected override bool OnInit()
    {
        base.OnInit();

        if (this.parameters == null || this.parameters.Length < 1)
        {
            return false;
        }

        // The parameter is in tenths: 5 gives 0.5.
        this.percent = (int)this.parameters[0] * 0.10f;

        return true;
    }

    protected override void OnGameTick(long time)
    {

        PlanetFactory planetFactory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;

        if (planetFactory != null && time % 60L == 0L)
        {

            if ( this.gameData.history.combatSettings.isEnemyPassive )
            {
                return;
            }

            ObjectPool<DFGBaseComponent> bases = planetFactory.enemySystem.bases;
            DataPool<EnemyBuilderComponent> builders = planetFactory.enemySystem.builders;
            EnemyData[] enemyPool = planetFactory.enemyPool;

            for (int i = 1; i < bases.cursor; i++)
            {
                DFGBaseComponent dFGBaseComponent = bases.buffer[i];
                if (dFGBaseComponent != null && dFGBaseComponent.id == i)
                {
                    // Example: percent 0.5 and maxThreat 1000 unlock once threat passes 500, on
                    // wave 1 only.
                    if (dFGBaseComponent.evolve.waves == 1 && dFGBaseComponent.evolve.threat > dFGBaseComponent.evolve.maxThreat * percent)
                    {
                        UnlockTip();
                        Free();
                        return;
                    }
                }
            }
        }
    }

}
