/// <summary>
/// Every 180 ticks on the birth planet, when its factory is loaded and enemies are not passive,
/// checks whether the mecha is alive and out of energy. Out of energy means core energy at or under
/// 20% of its cap and no reactor energy. It then walks the planet's enemy bases in index order, and
/// the first base that meets either test decides. A base with three or more waves marks the tip
/// finished without showing it. A base below three waves whose threat exceeds 80% of maxThreat
/// shows the tip. Either way the determinator frees itself.
/// </summary>
public class ADV_MechaNeedEnergyForCombat : AdvisorCombatWaitDeterminator
{
    int broadCastInc = 0;

    protected override bool OnInit()
    {
        base.OnInit();

        if (this.parameters == null || this.parameters.Length < 0)
        {
            return false;
        }


        return true;
    }

    //开怪之前开始检测，避免机甲能量被伤害后，拿到能量源后，敌人开始进攻探测范围，机甲进入自动战斗。

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;
        if (time % 180L == 0 && planetFactory != null)
        {
            if ( this.gameData.history.combatSettings.isEnemyPassive )
            {
                return;
            }

            if (planetFactory.planetId != this.gameData.galaxy.birthPlanetId)
            {
                return;
            }



            ObjectPool<DFGBaseComponent> bases = planetFactory.enemySystem.bases;
            DataPool<EnemyBuilderComponent> builders = planetFactory.enemySystem.builders;

            Player player = this.gameData.mainPlayer;
            // Any of these ends the check. With a cap of 1000, a core of 250 is above 200 and
            // returns, while 200 goes on if the reactor is empty.
            if (player.mecha.coreEnergy > player.mecha.coreEnergyCap * 0.2 || player.mecha.reactorEnergy > 0 || !player.isAlive)
            {
                return;
            }


            for (int i = 1; i < bases.cursor; i++)
            {
                DFGBaseComponent dFGBaseComponent = bases.buffer[i];
                // Slot 0 is skipped, and a slot holds a live base only when its id equals its
                // index.
                if (dFGBaseComponent != null && dFGBaseComponent.id == i)
                {
                    if (dFGBaseComponent.evolve.waves >= 3 )                            
                    {
                        advisorLogic.SetAdvisorTipFinished(protoId);
                        Free();
                        return;
                    }

                    // Example: maxThreat 1000 needs threat above 800 on wave 0, 1 or 2.
                    if (dFGBaseComponent.evolve.waves < 3 && dFGBaseComponent.evolve.threat > dFGBaseComponent.evolve.maxThreat * 0.8f)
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
