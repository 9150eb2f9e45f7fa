/*
 * Unlocks a tip through the wait base class when the player stands near a ground base that has no
 * builder sp left and no way to recover shown here. Every 60 ticks it looks for such a base within
 * range. For it, the scan looks for builders outside the base, units in formation and a relay
 * about to respawn the base; if none is found, it sets willUnlock. base.OnGameTick runs on every
 * tick after the check.
 */
using UnityEngine;

public class ADV_BuryPitTip : AdvisorCombatWaitDeterminator
{
    public ADV_BuryPitTip()
    {
    }

    /// <summary>
    /// The base result is ignored; the parameters give waitTick, then the range in world units.
    /// </summary>
    protected override bool OnInit()
    {
        base.OnInit();
        if (this.parameters != null && 2 <= this.parameters.Length)
        {
            this.waitTick = (int)this.parameters[0];
            this.range = (int)this.parameters[1];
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
        if (time % 60L == 0L)
        {
            ObjectPool<DFGBaseComponent> bases = planetFactory.enemySystem.bases;
            ref DataPool<EnemyBuilderComponent> builders = ref planetFactory.enemySystem.builders;
            ref EnemyData[] enemyPool = ref planetFactory.enemyPool;
            for (int i = 1; i < bases.cursor; i++)
            {
                DFGBaseComponent dfgbaseComponent = bases.buffer[i];
                // A builder sp at or below 0.001 counts as zero.
                if (dfgbaseComponent != null && dfgbaseComponent.id == i && builders.buffer[dfgbaseComponent.builderId].sp <= 0.001f)
                {
                    EnemyDFGroundSystem groundSystem = bases[i].groundSystem;
                    ref Vector3 playerPos = ref groundSystem.local_player_pos;
                    VectorLF3 pos = enemyPool[dfgbaseComponent.enemyId].pos;
                    // The distance is compared squared: with range 50, the squared distance must
                    // be under 2500, meaning closer than 50.
                    float dx = (playerPos.x - (float)pos.x);
                    float dy = (playerPos.y - (float)pos.y);
                    float dz = (playerPos.z - (float)pos.z);
                    if (dx * dx + dy * dy + dz * dz < (float)(this.range * this.range))
                    {
                        // The three flags are reset for each candidate base, so they describe only
                        // the base being examined.
                        this.hasBuilder = false;
                        this.hasUnit = false;
                        this.isTrySpawn = false;
                        for (int j = 1; j < builders.cursor; j++)
                        {
                            // A builder counts when its enemy is owned by this base but its
                            // dfGBaseId is different from this base's id.
                            if (builders.buffer[j].id == j && enemyPool[builders.buffer[j].enemyId].owner == dfgbaseComponent.id && enemyPool[builders.buffer[j].enemyId].dfGBaseId != dfgbaseComponent.id)
                            {
                                this.hasBuilder = true;
                                break;
                            }
                        }
                        EnemyFormation[] forms = dfgbaseComponent.forms;
                        // Only the first three formations of the base are checked for units.
                        for (int k = 0; k < 3; k++)
                        {
                            if (forms[k].unitCount > 0)
                            {
                                this.hasUnit = true;
                                break;
                            }
                        }
                        EnemyDFHiveSystem hiveByAstroId = this.gameData.spaceSector.GetHiveByAstroId(dfgbaseComponent.hiveAstroId);
                        // A missing hive leaves the relay null and isTrySpawn false. A relay whose
                        // id does not match relayId is ignored the same way.
                        DFRelayComponent dfrelayComponent = (hiveByAstroId == null) ? null : hiveByAstroId.relays.buffer[dfgbaseComponent.relayId];
                        if (dfrelayComponent == null)
                        {
                            this.isTrySpawn = false;
                        }
                        else if (dfrelayComponent != null && dfrelayComponent.id == dfgbaseComponent.relayId)
                        {
                            // The base counts as about to respawn only while the relay is at stage
                            // 2 with baseRespawnCD under 20.
                            if (dfrelayComponent.baseRespawnCD < 20 && dfrelayComponent.stage == 2)
                            {
                                this.isTrySpawn = true;
                            }
                        }
                        // One qualifying base is enough: the scan stops, and willUnlock is never
                        // cleared here.
                        if (!this.isTrySpawn && !this.hasBuilder && !this.hasUnit)
                        {
                            this.willUnlock = true;
                            break;
                        }

                    }
                }
            }
        }
        base.OnGameTick(time);
    }

    /// <summary>
    /// Radius in world units around a base's position; compared squared.
    /// </summary>
    private int range;

    private bool hasBuilder;

    private bool hasUnit;

    private bool isTrySpawn;
}
