/*
 * Unlocks a tip when a hostile ground unit near the player starts seeking a target, but not while
 * the player stands close to an enemy base. Every 30 ticks, with the Z screen closed, it first
 * returns if any live base lies within baseDistance. It then queries the factory's dynamic spatial
 * hash for buckets around the player and tests each enemy entry found against detectRange.
 */
using UnityEngine;

public class ADV_EnemyUnitEncounter : AdvisorCombatDeterminator
{
    /// <summary>
    /// Search radius around the player in world units; also passed to the hash bucket query.
    /// </summary>
    private int detectRange;

    /// <summary>
    /// Distance from a base within which no encounter is reported.
    /// </summary>
    private int baseDistance;

    protected override bool OnInit()
    {
        if (base.OnInit())
        {
            if (this.parameters != null && 2 <= this.parameters.Length)
            {
                this.detectRange = (int)this.parameters[0];
                this.baseDistance = (int)this.parameters[1];
                return true;
            }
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
        if (time % 30L == 0L)
        {
            if (this.uiGame.zScreen.active)
            {
                return;
            }
            ObjectPool<DFGBaseComponent> bases = planetFactory.enemySystem.bases;
            if (bases == null)
            {
                return;
            }
            for (int i = 1; i < bases.cursor; i++)
            {
                if (bases != null && bases[i] != null && bases[i].id == i)
                {
                    int enemyId = bases[i].enemyId;
                    ref Vector3 local_player_pos = ref bases[i].groundSystem.local_player_pos;
                    VectorLF3 pos = planetFactory.enemyPool[enemyId].pos;
                    float dx = (local_player_pos.x - (float)pos.x);
                    float dy = (local_player_pos.y - (float)pos.y);
                    float dz = (local_player_pos.z - (float)pos.z);
                    // Squared compare: a baseDistance of 30 suppresses the tip while the player is
                    // within 900 squared units, meaning 30 units, of a base.
                    if (dx * dx + dy * dy + dz * dz <= (float)(this.baseDistance * this.baseDistance))
                    {
                        return;
                    }
                }
            }
            ref EnemyData[] enemyPool = ref planetFactory.enemyPool;
            Vector3 position = this.gameData.mainPlayer.position;
            float rangeSqr = (float)(this.detectRange * this.detectRange);
            float x = position.x;
            float y = position.y;
            float z = position.z;
            HashSystem hashSystemDynamic = planetFactory.hashSystemDynamic;
            // Active buckets are cleared before the query so earlier results don't mix in. They
            // are cleared again on both exits, leaving the shared hash system empty.
            hashSystemDynamic.ClearActiveBuckets();
            int[] hashPool = hashSystemDynamic.hashPool;
            int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
            int[] bucketCursors = hashSystemDynamic.bucketCursors;
            hashSystemDynamic.GetBucketIdxesInArea(position, (float)this.detectRange);
            int[] activeBuckets = hashSystemDynamic.activeBuckets;
            int activeBucketsCount = hashSystemDynamic.activeBucketsCount;
            for (int j = 0; j < activeBucketsCount; j++)
            {
                // A bucket's entries lie in hashPool, starting at bucketOffsets[bucket] and
                // running for bucketCursors[bucket] entries.
                int bucket = activeBuckets[j];
                int bucketStart = bucketOffsets[bucket];
                int bucketEnd = bucketStart + bucketCursors[bucket];
                for (int k = bucketStart; k < bucketEnd; k++)
                {
                    int hash = hashPool[k];
                    // The top 4 bits hold a type tag. Only entries tagged 4 are read as enemy pool
                    // indexes, taken from the low 28 bits (268435455 is 0x0FFFFFFF).
                    if (hash != 0 && hash >> 28 == 4)
                    {
                        int enemyIndex = hash & 268435455;
                        if (enemyIndex != 0)
                        {
                            ref EnemyData enemy = ref enemyPool[enemyIndex];
                            // An id that does not match its index marks a freed slot; invincible
                            // enemies are ignored.
                            if (enemy.id == enemyIndex && !enemy.isInvincible)
                            {
                                float ex = (float)enemy.pos.x - x;
                                float ey = (float)enemy.pos.y - y;
                                float ez = (float)enemy.pos.z - z;
                                // Bucket hits are only candidates in the area, so the exact
                                // distance is checked again against the squared radius.
                                if (ex * ex + ey * ey + ez * ez <= rangeSqr)
                                {
                                    DataPool<EnemyUnitComponent> units = planetFactory.enemySystem.units;
                                    if (units != null)
                                    {
                                        EnemyUnitComponent enemyUnitComponent = units.buffer[(int)enemy.unitId];
                                        // The unit must be live, at behaviour SeekTarget or later
                                        // in the enum, and not an assaulting unit.
                                        if (enemyUnitComponent.id != 0 && enemyUnitComponent.id == (int)enemy.unitId && enemyUnitComponent.behavior >= EEnemyBehavior.SeekTarget && !enemy.isAssaultingUnit)
                                        {
                                            this.UnlockTip();
                                            base.Free();
                                            hashSystemDynamic.ClearActiveBuckets();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            hashSystemDynamic.ClearActiveBuckets();
        }
    }
}
