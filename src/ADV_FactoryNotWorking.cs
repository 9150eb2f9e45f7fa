/*
 * Unlocks a tip when at least half the assemblers on the birth planet sit idle for several checks
 * in a row, while the assembler count is within a configured band. Every 60 ticks it counts
 * powered assemblers whose cycle is done or whose input is short, and compares that with the
 * total; acc counts consecutive checks at or above half. Once the count exceeds maxCount, the tip
 * is marked finished instead of unlocked and the determinator frees itself.
 */
using UnityEngine;

public class ADV_FactoryNotWorking : AdvisorDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        // The parameters are the minimum and maximum assembler counts, then the number of
        // consecutive checks needed.
        if (this.parameters != null && 3 <= this.parameters.Length)
        {
            this.minimalCount = (int)this.parameters[0];
            this.maxCount = (int)this.parameters[1];
            this.acc_total = (int)this.parameters[2];
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = ((this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null);
        // Only the birth planet is watched; on other planets the method returns at once.
        if (planetFactory == null || planetFactory.planetId != this.gameData.galaxy.birthPlanetId)
        {
            return;
        }
        if (time % 60L == 0L)
        {
            this.downCount = 0;
            int assemblerCount = planetFactory.factorySystem.assemblerCount;
            ref AssemblerComponent[] assemblerPool = ref planetFactory.factorySystem.assemblerPool;
            int assemblerCursor = planetFactory.factorySystem.assemblerCursor;
            // Below minimalCount nothing happens and acc keeps its value.
            if (assemblerCount >= this.minimalCount && assemblerCount <= this.maxCount)
            {
                for (int i = 1; i < assemblerCursor; i++)
                {
                    AssemblerComponent assemblerComponent = assemblerPool[i];
                    if (assemblerComponent.id != 0 && assemblerComponent.id == i)
                    {
                        PowerConsumerComponent powerConsumerComponent = planetFactory.powerSystem.consumerPool[assemblerComponent.pcId];
                        // Assemblers with no network, a null net or a ratio under 0.1 are not
                        // counted as down, though they still count in the total.
                        if (powerConsumerComponent.networkId != 0 && planetFactory.powerSystem.netPool[powerConsumerComponent.networkId] != null && planetFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio >= 0.1f)
                        {
                            bool lacksInput = false;
                            if (assemblerComponent.requireCounts != null)
                            {
                                for (int j = 0; j < assemblerComponent.requireCounts.Length; j++)
                                {
                                    if (assemblerComponent.served[j] < assemblerComponent.requireCounts[j])
                                    {
                                        lacksInput = true;
                                    }
                                }
                            }
                            // The non-short-circuit | binds after >=, so the test is (time >=
                            // timeSpend) | lacksInput. An assembler with a finished cycle, or any
                            // input below its required count, is down.
                            if (assemblerComponent.time >= assemblerComponent.timeSpend | lacksInput)
                            {
                                this.downCount++;
                            }
                        }
                    }
                }
                // Example: 8 assemblers with 4 down gives 0.5 and adds 1 to acc. With acc_total 3,
                // that must hold on three checks in a row (180 ticks), since any check below half
                // resets acc.
                if ((float)this.downCount / (float)assemblerCount >= 0.5f)
                {
                    this.acc++;
                }
                else
                {
                    this.acc = 0;
                }
                if (this.acc >= this.acc_total)
                {
                    this.UnlockTip();
                    base.Free();
                    return;
                }
            }
            else if (assemblerCount > this.maxCount)
            {
                this.advisorLogic.SetAdvisorTipFinished(this.protoId);
                base.Free();
                return;
            }
        }
    }

    private int minimalCount;

    private int maxCount;

    private int acc_total;

    /// <summary>
    /// Consecutive checks with at least half the assemblers down.
    /// </summary>
    private int acc;

    private int downCount;
}
