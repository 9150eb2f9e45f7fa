/*
 * Milestone check that unlocks when a power building of the item in parameters[0] is seen working
 * in any factory. Working means a generator producing power or a gamma-flagged generator holding
 * capacity, an accumulator holding energy, or an exchanger moving energy. Each tick it resolves
 * the item's prototype, applies throttling and a tech gate, then scans the matching power pool of
 * every factory and stops at the first hit. parameters[1] chooses an optional journal value, and
 * DoUnlock ends the check.
 */
using UnityEngine;

public class MST_PowerComponentWork : MilestoneDeterminator
{
    int itemId;
    int journalParamType; // 0: no param, 1: each sec energy stored in accumulator,  2: each sec energy generate by generator(fuel), 3: fuel id

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

        if (parameters != null && parameters.Length >= 2 && gameData != null)
        {
            itemId = (int)parameters[0];
            journalParamType = (int)parameters[1];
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
        int subId = 0;
        // An unknown item id stops the check for this tick. Otherwise SubID becomes the key used
        // to match pool entries.
        ItemProto itemProto = LDB.items.Select(itemId);
        if (itemProto != null)
        {
            subId = itemProto.SubID;
        }
        else
        {
            return;
        }

        bool isGenerator = itemProto.prefabDesc.isPowerGen;
        bool isAccumulator = itemProto.prefabDesc.isAccumulator;
        bool isExchanger = itemProto.prefabDesc.isPowerExchanger;

        // Items with fuelMask 1 that are neither accumulators nor exchangers are checked every
        // tick. All others are checked once per 60 ticks, on ticks whose remainder matches
        // protoId's; for example, protoId 125 is checked when gameTick % 60 is 5.
        if ((itemProto.prefabDesc.fuelMask != 1 || isAccumulator || isExchanger) && (gameTick % 60 != protoId % 60))
        {
            return;
        }

        int techId = 0;
        if (itemProto.preTech != null)
        {
            techId = itemProto.preTech.ID;
        }
        // A prototype with a prerequisite tech is checked only once that tech is unlocked; a
        // techId of 0 means there is no gate.
        if (techId > 0)
        {
            if (!gameData.history.TechUnlocked(techId))
            {
                return;
            }
        }

        PlanetFactory[] factories = gameData.factories;
        for (int i = 0; i < gameData.factoryCount; i++)
        {
            PowerSystem powerSystem = factories[i].powerSystem;
            if (powerSystem != null)
            {
                if (isGenerator)
                {
                    PowerGeneratorComponent[] gens = powerSystem.genPool;
                    int genCursor = powerSystem.genCursor;
                    // Pool slots run from 1 up to the cursor, and an entry counts when its subId
                    // matches the item's SubID.
                    for (int j = 1; j < genCursor; j++)
                    {
                        if (gens[j].subId == subId)
                        {
                            if (gens[j].generateCurrentTick > 0)
                            {
                                // 聚变每秒全球总产能
                                if (journalParamType == 2)
                                {
                                    // Sums the current-tick generation of every Dyson sphere, not
                                    // just this generator's, and multiplies by 60 to give a
                                    // per-second figure at 60 ticks a second.
                                    long totalGeneratePower = 0;
                                    for (int k = 0; k < gameData.dysonSpheres.Length; k++)
                                    {
                                        DysonSphere sphere = gameData.dysonSpheres[k];
                                        if (sphere != null)
                                        {
                                            totalGeneratePower += sphere.energyGenCurrentTick;
                                        }
                                    }
                                    journalData.Set(0, totalGeneratePower * 60);
                                }
                                // 燃料电站燃料
                                else if (journalParamType == 3)
                                {
                                    // A generator without fuel is skipped, so the search moves on
                                    // to the next matching one and a fuel id of 0 never reaches
                                    // the journal.
                                    if (gens[j].curFuelId == 0)
                                    {
                                        continue;
                                    }
                                    journalData.Set(0, gens[j].curFuelId);
                                }

                                DoUnlock(gameTick);
                                return;
                            }
                            else if (gens[j].gamma && gens[j].capacityCurrentTick > 0)
                            {
                                // A gamma-flagged generator unlocks on stored capacity alone, even
                                // while it generates nothing this tick, and no journal value is
                                // set.
                                DoUnlock(gameTick);
                                return;
                            }
                        }
                    }
                }
                else if (isAccumulator)
                {
                    var acc = powerSystem.accPool;
                    int accCursor = powerSystem.accCursor;
                    for (int j = 1; j < accCursor; j++)
                    {
                        if (acc[j].subId == subId)
                        {
                            if (acc[j].curEnergy > 0)
                            {
                                // 蓄电器内能量
                                if (journalParamType == 1)
                            {
                                // For journal type 1, accumulators outside any network are
                                // skipped, because the recorded value comes from the network.
                                int networkId = acc[j].networkId;
                                if (networkId == 0)
                                {
                                    continue;
                                }
                                PowerNetwork network = powerSystem.netPool[networkId];
                                if (network == null || network.id != networkId)
                                {
                                    Assert.CannotBeReached();
                                    continue;
                                }

                                // Records network capacity minus demand, times 60; for example,
                                // 500 capacity and 200 required give 18000.
                                journalData.Set(0, (network.energyCapacity - network.energyRequired) * 60);
                            }

                                DoUnlock(gameTick);
                                return;
                            }
                        }
                    }
                }
                else if (isExchanger)
                {
                    var exc = powerSystem.excPool;
                    int excCursor = powerSystem.excCursor;
                    for (int j = 1; j < excCursor; j++)
                    {
                        if (exc[j].subId == subId)
                        {
                            // Any nonzero flow counts, whether it is positive or negative.
                            if (exc[j].currEnergyPerTick != 0)
                            {
                                DoUnlock(gameTick);
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Records the unlock at this tick, then frees the determinator.
    /// </summary>
    void DoUnlock(long gameTick)
    {
        Unlock(gameTick);
        Free();
    }
}
