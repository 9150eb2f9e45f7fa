/*
 * Every 60 ticks on a loaded local planet, looks for a destroyed prebuild within range of the main
 * player. The prebuild must match buildingFilter unless that is 0. If one is found and threshold
 * is not negative, it counts live enemy units in the same radius. willUnlock is set only when no
 * more than threshold units are near and none is evacuating or beyond. base.OnGameTick runs on
 * every tick while a factory is loaded, except ticks that leave early from the unit scan.
 */
using UnityEngine;

/// <summary>
/// waitTick and the three fields below come from four parameters, in the order the comments in
/// OnInit give.
/// </summary>
public class ADV_NeedReconstruct : AdvisorCombatWaitDeterminator
{

    private int buildingFilter;
    private int range;
    private int threshold;

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 4)
            return false;

        this.waitTick = (int)this.parameters[0]; // 等待时间
        this.buildingFilter = (int)this.parameters[1]; // 建筑物筛选
        this.range = (int)this.parameters[2]; // 范围
        this.threshold = (int)this.parameters[3]; // 近处敌人数量不能超过这个值

        return true;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;

        if (planetFactory != null )
        {
            if (time % 60L == 0L  )
            {
                bool detected = false;
                bool detected2 = false;

                PrebuildData[] prebuildPool = planetFactory.prebuildPool;
                int prebuildCursor = planetFactory.prebuildCursor;
                // Distances are compared squared, so no square root is taken: range 100 gives
                // 10000.
                int range_2 = this.range * this.range;
                // Grid size grows by one for every started 40 units: range 40 gives 1, range 41
                // gives 2, range 100 gives (99/40)+1 = 3.
                int gridSize = (int)((this.range - 1f) / 40f) + 1;
                Vector3 position = this.gameData.mainPlayer.position;
                float x = position.x;
                float y = position.y;
                float z = position.z;
                // The mask for the player's position at this grid size. (bits & num) == bits
                // passes only prebuilds whose hash bits all lie inside it, a coarse filter before
                // the exact distance test.
                uint num = SimpleHash.GenerateHashMask(x, y, z, gridSize);

                for (int i = 1; i < prebuildCursor; i++)
                {
                    // Taken by ref so the PrebuildData struct is not copied for each slot.
                    ref PrebuildData ptr = ref prebuildPool[i];
                    // A buildingFilter of 0 accepts any proto. An id of 0 is an empty slot. Only
                    // prebuilds flagged isDestroyed count.
                    if ((this.buildingFilter == 0 || ptr.protoId == this.buildingFilter) 
                        && ptr.id != 0 && ptr.isDestroyed)
                    {
                        Vector3 pos = ptr.pos;
                        uint bits = ptr.hash.bits;
                        if ((bits & num) == bits)
                        {
                            Vector3 a = position - pos;
                            if (a.x * a.x + a.y * a.y + a.z * a.z <= range_2)
                            {
                                detected = true;
                                // One destroyed prebuild in range is enough to move on to the
                                // enemy count.
                                break;
                            }
                        }
                    }
                }

                if( detected)
                {
                    // A negative threshold skips the count and leaves detected2 false, so no
                    // unlock happens on this path.
                    if(this.threshold >= 0)
                    {
                        ref DataPool<EnemyUnitComponent> units = ref planetFactory.enemySystem.units;
                        // The loop returns once more than threshold live units are within range.
                        // With a threshold of 0 it returns on the first nearby live unit. Any unit
                        // evacuating or beyond also blocks the tip.
                        int testedCount = 0;
                        for(int i = 1; i < units.cursor; i ++)
                        {
                            EnemyUnitComponent testedTarget = units.buffer[i];
                            // Slot i holds a live unit only when its id is nonzero and equals i.
                            if(testedTarget.id != 0 && testedTarget.id == i)
                            {
                                if( testedTarget.behavior >= EEnemyBehavior.Evacuating )
                                {
                                    return;
                                }
                                // The unit's position comes from enemyPool through its enemyId, in
                                // double precision, and is measured against the player's float
                                // coordinates.
                                VectorLF3 enemyPos = planetFactory.enemyPool[testedTarget.enemyId].pos;
                                double dx = enemyPos.x - x;
                                double dy = enemyPos.y - y;
                                double dz = enemyPos.z - z;
                                // Example: range 100 counts a unit 60 units away on each of two
                                // axes, since 3600 + 3600 = 7200 <= 10000.
                                if(dx * dx + dy * dy + dz * dz <= range_2)
                                {
                                    testedCount++;
                                    if(testedCount > this.threshold)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        // Reached only when no more than threshold live units were seen within range.
                        detected2 = true;

                    }
                    if (detected2)
                    {
                        this.willUnlock = true;
                    }
                }
            }

            // This runs on every tick, not only on the 60-tick checks, so the wait keeps counting
            // between checks.
            base.OnGameTick(time);

        }


    }


}
