/*
 * Manages one owner's pool of construction drones. The owner is either the player's mecha,
 * recognised by entityId 0 and set up from a ModeConfig, or a building with a battle base, set up
 * from a PrefabDesc. Each GameTick first runs AutoReconstruct, which rebuilds destroyed prebuilds
 * in range at a rate set by the history's reconstruct speed. Then, on key frames while idle drones
 * remain, it searches for a prebuild it can afford to build and a damaged entity to repair, and
 * launches one drone. Mecha drones are created as crafts when launched and removed when recycled,
 * while base drones stay in the craft pool and are parked at baseEjectPos. Export and Import use
 * the same field order behind a leading version integer.
 */
using System;
using System.IO;
using UnityEngine;

// Token: 0x020002E8 RID: 744
public class ConstructionModuleComponent : IPoolElement
{
    // Token: 0x170001AB RID: 427
    // (get) Token: 0x06001A86 RID: 6790 RVA: 0x00154E0B File Offset: 0x0015300B
    // (set) Token: 0x06001A87 RID: 6791 RVA: 0x00154E13 File Offset: 0x00153013
    public int ID
    {
        get
        {
            return this.id;
        }
        set
        {
            this.id = value;
        }
    }

    // Token: 0x170001AC RID: 428
    // (get) Token: 0x06001A88 RID: 6792 RVA: 0x00154E1C File Offset: 0x0015301C
    // (set) Token: 0x06001A89 RID: 6793 RVA: 0x00154E24 File Offset: 0x00153024
    public float dronePriorConstructRatio { get; private set; }

    // Token: 0x170001AD RID: 429
    // (get) Token: 0x06001A8A RID: 6794 RVA: 0x00154E2D File Offset: 0x0015302D
    // (set) Token: 0x06001A8B RID: 6795 RVA: 0x00154E35 File Offset: 0x00153035
    public int droneCount
    {
        get
        {
            return this._droneCount;
        }
        set
        {
            this._droneCount = value;
            // Capped at MAX_DRONE_CNT (256) but not clamped below, so 300 is stored as 256 and -1
            // stays -1.
            if (this._droneCount > 256)
            {
                this._droneCount = 256;
            }
        }
    }

    // Token: 0x170001AE RID: 430
    // (get) Token: 0x06001A8C RID: 6796 RVA: 0x00154E52 File Offset: 0x00153052
    // (set) Token: 0x06001A8D RID: 6797 RVA: 0x00154E5A File Offset: 0x0015305A
    public int droneAliveCount
    {
        get
        {
            return this._droneAliveCount;
        }
        set
        {
            this._droneAliveCount = value;
            // Same 256 cap as droneCount, applied on its own, so the alive count is not checked
            // against droneCount.
            if (this._droneAliveCount > 256)
            {
                this._droneAliveCount = 256;
            }
        }
    }

    // Token: 0x170001AF RID: 431
    // (get) Token: 0x06001A8E RID: 6798 RVA: 0x00154E77 File Offset: 0x00153077
    // (set) Token: 0x06001A8F RID: 6799 RVA: 0x00154E7F File Offset: 0x0015307F
    public int droneIdleCount
    {
        get
        {
            return this._droneIdleCount;
        }
        set
        {
            this._droneIdleCount = value;
            // Same 256 cap. EjectMechaDrone, EjectBaseDrone and RecycleDrone change this count by
            // one through this setter.
            if (this._droneIdleCount > 256)
            {
                this._droneIdleCount = 256;
            }
        }
    }

    // Token: 0x06001A90 RID: 6800 RVA: 0x002D7B08 File Offset: 0x002D5D08
    public void Reset()
    {
        // Clears ids, flags, timers and base geometry so the element can be reused. Drone counts
        // and dronePriorConstructRatio keep their old values until the next Setup or Import
        // overwrites them.
        this.id = 0;
        this.entityId = 0;
        this.battleBaseId = 0;
        this.droneEnabled = false;
        this.droneConstructEnabled = false;
        this.droneRepairEnabled = false;
        this.droneRespawnTick = 0;
        this.autoReconstruct = false;
        this.autoReconstructAcc = 0f;
        this.baseBuildRange = 0f;
        this.baseEjectPos = Vector3.zero;
    }

    // Token: 0x06001A91 RID: 6801 RVA: 0x002D7B70 File Offset: 0x002D5D70
    public void Free()
    {
    }

    // Token: 0x06001A92 RID: 6802 RVA: 0x002D7B74 File Offset: 0x002D5D74
    public void Setup(PrefabDesc pdesc, ref EntityData entity)
    {
        // Building variant: every drone starts alive and idle, and half of them are reserved for
        // construction first.
        this.droneEnabled = true;
        this.droneConstructEnabled = true;
        this.droneRepairEnabled = true;
        this.dronePriorConstructRatio = 0.5f;
        // Each setter caps at 256 on its own, so a prefab count of 300 gives 256 for the idle,
        // alive and total counts alike.
        int constructionDroneCount = pdesc.constructionDroneCount;
        this.droneIdleCount = constructionDroneCount;
        this.droneAliveCount = constructionDroneCount;
        this.droneCount = constructionDroneCount;
        this.autoReconstruct = true;
        this.autoReconstructAcc = 0f;
        this.baseBuildRange = pdesc.constructionRange;
        // Rotates the prefab's local eject offset by the entity rotation and adds the entity
        // position. The result is the world point that base drones launch from and are parked at
        // in RecycleDrone.
        this.baseEjectPos = entity.pos + Maths.QRotate(entity.rot, pdesc.constructionDroneEjectPos);
    }

    // Token: 0x06001A93 RID: 6803 RVA: 0x002D7C20 File Offset: 0x002D5E20
    public void Setup(ModeConfig cfg)
    {
        // Mecha variant: the same defaults, but no build range or eject position is set. When
        // entityId is 0, AutoReconstruct and SearchForNewTargets use the mecha's buildArea and the
        // player position instead.
        this.droneEnabled = true;
        this.droneConstructEnabled = true;
        this.droneRepairEnabled = true;
        this.dronePriorConstructRatio = 0.5f;
        int num = cfg.mechaDroneCount;
        this.droneIdleCount = num;
        this.droneAliveCount = num;
        this.droneCount = num;
        this.autoReconstruct = true;
        this.autoReconstructAcc = 0f;
    }

    // Token: 0x06001A94 RID: 6804 RVA: 0x002D7C84 File Offset: 0x002D5E84
    public void CreateDrones(PlanetFactory factory, Vector3 pos, Quaternion rot, Vector3 vel)
    {
        // Spawns one craft per drone. The first round(droneCount * ratio) get priority 1 and the
        // rest priority 2. With 5 drones at 0.5, 5*0.5+0.5 = 3.0 truncates to 3, so indices 0 to 2
        // get priority 1 and indices 3 and 4 get priority 2.
        for (int i = 0; i < this.droneCount; i++)
        {
            // this.id is passed to the craft factory, and later loops select drones whose owner
            // equals this.id. The drone slot is reached through the craft's droneId.
            int craftId = factory.CreateCraftFinally(454, this.id, pos, rot, vel);
            ref DataPool<DroneComponent> ptr = ref factory.constructionSystem.drones;
            int droneId = factory.craftPool[craftId].droneId;
            ref DroneComponent ptr2 = ref ptr.buffer[droneId];
            if (i < (int)((float)this.droneCount * this.dronePriorConstructRatio + 0.5))
            {
                ptr2.priority = 1;
            }
            else
            {
                ptr2.priority = 2;
            }
        }
    }

    // Token: 0x06001A95 RID: 6805 RVA: 0x002D7D04 File Offset: 0x002D5F04
    public ref DroneComponent CreateDrone(PlanetFactory factory, Vector3 pos, Quaternion rot, Vector3 vel)
    {
        // Returns a ref into the drones buffer so the caller can set stage, target and priority in
        // place.
        int craftId = factory.CreateCraftFinally(454, this.id, pos, rot, vel);
        ref DataPool<DroneComponent> ptr = ref factory.constructionSystem.drones;
        int droneId = factory.craftPool[craftId].droneId;
        return ref ptr.buffer[droneId];
    }

    // Token: 0x06001A96 RID: 6806 RVA: 0x002D7D40 File Offset: 0x002D5F40
    public void ChangeDronesPriority(PlanetFactory factory, float newPriorityRatio)
    {
        // Clamps the ratio into [0,1] and stores it, then reassigns priorities across this owner's
        // live drones.
        if (newPriorityRatio < 0f)
        {
            newPriorityRatio = 0f;
        }
        if (newPriorityRatio > 1f)
        {
            newPriorityRatio = 1f;
        }
        this.dronePriorConstructRatio = newPriorityRatio;
        // Rounds to the nearest whole drone: 7 drones at 0.3 gives 2.1+0.5 = 2.6, which truncates
        // to 2 drones at priority 1.
        int num = (int)((float)this.droneCount * newPriorityRatio + 0.5);
        int num2 = 0;
        DroneComponent[] buffer = factory.constructionSystem.drones.buffer;
        int cursor = factory.constructionSystem.drones.cursor;
        // Slot 0 is skipped, and a slot counts as live only when its id equals its index.
        // Priorities follow buffer order, so the lowest-indexed owned drones get priority 1.
        for (int i = 1; i < cursor; i++)
        {
            ref DroneComponent ptr = ref buffer[i];
            if (ptr.id == i && ptr.owner == this.id)
            {
                if (num2 < num)
                {
                    ptr.priority = 1;
                }
                else
                {
                    ptr.priority = 2;
                }
                num2++;
            }
        }
    }

    // Token: 0x06001A97 RID: 6807 RVA: 0x002D7DF8 File Offset: 0x002D5FF8
    public void GameTick(long time, PlanetFactory factory, Player player)
    {
        // Reconstruction runs every tick whether or not drones are enabled. Drone dispatch needs
        // drones enabled, at least one idle drone, and a key frame.
        if (this.autoReconstruct)
        {
            this.AutoReconstruct(factory, player);
        }
        if (!this.droneEnabled)
        {
            return;
        }
        if (this.droneIdleCount <= 0)
        {
            return;
        }
        if (this.DroneKeyFrame(time))
        {
            this.IdleDroneProcedure(factory, player);
        }
    }

    // Token: 0x06001A98 RID: 6808 RVA: 0x002D7E2C File Offset: 0x002D602C
    public void AutoReconstruct(PlanetFactory factory, Player player)
    {
        // A base whose battle base has no energy does no reconstruction. The mecha has no energy
        // check here.
        if (this.entityId > 0)
        {
            BattleBaseComponent battleBaseComponent = factory.defenseSystem.battleBases.buffer[factory.entityPool[this.entityId].battleBaseId];
            if (battleBaseComponent.energy <= 0L)
            {
                return;
            }
        }
        PrebuildData[] prebuildPool = factory.prebuildPool;
        int prebuildCursor = factory.prebuildCursor;
        int autoReconstructSpeed = factory.gameData.history.autoReconstructSpeed;
        // The range is the mecha build area or the base range. num3 is a span for the hash mask in
        // steps of 40: a range of 80 gives (int)(79/40)+1 = 2.
        float num = (float)((this.entityId == 0) ? player.mecha.buildArea : this.baseBuildRange);
        float num2 = num * num;
        int num3 = (int)((num - 1f) / 40f) + 1;
        Vector3 vector = (this.entityId == 0) ? player.position : factory.entityPool[this.entityId].pos;
        float x = vector.x;
        float y = vector.y;
        float z = vector.z;
        // A prebuild passes the prefilter only when all its hash bits lie inside this mask. The
        // exact squared-distance test then decides whether it is in range.
        uint num4 = SimpleHash.GenerateHashMask(x, y, z, num3);
        // Speeds above 999 rebuild every qualifying destroyed prebuild in range during this single
        // tick.
        if (autoReconstructSpeed > 999)
        {
            for (int i = 1; i < prebuildCursor; i++)
            {
                ref PrebuildData ptr = ref prebuildPool[i];
                Vector3 pos = ptr.pos;
                // Qualifying means a live slot, marked destroyed, for which
                // HasDestroyedPrebuildUnder returns false on the negated id.
                if (ptr.id != 0 && ptr.isDestroyed && !factory.HasDestroyedPrebuildUnder(-ptr.id))
                {
                    uint num5 = ptr.hash.bits;
                    if ((num5 & num4) == num5)
                    {
                        float num6 = vector.x - pos.x;
                        float num7 = vector.y - pos.y;
                        float num8 = vector.z - pos.z;
                        float num9 = num6 * num6 + num7 * num7 + num8 * num8;
                        if (num9 <= num2)
                        {
                            factory.ReconstructTargetFinally(ptr.id);
                        }
                    }
                }
            }
            return;
        }
        // Slower speeds add speed/60 per tick, and each whole unit rebuilds the single nearest
        // qualifying prebuild. Speed 30 adds 0.5 per tick, so one rebuild every second tick; speed
        // 120 adds 2, so two per tick.
        float num10 = (float)autoReconstructSpeed / 60f;
        this.autoReconstructAcc += num10;
        while (this.autoReconstructAcc >= 1f)
        {
            // The best distance starts at range squared, so only in-range candidates can win. Each
            // pass rescans the whole pool, so a prebuild rebuilt in one pass no longer counts as
            // destroyed in the next.
            float num11 = num2;
            int num12 = 0;
            for (int j = 1; j < prebuildCursor; j++)
            {
                ref PrebuildData ptr2 = ref prebuildPool[j];
                Vector3 pos2 = ptr2.pos;
                if (ptr2.id != 0 && ptr2.isDestroyed && !factory.HasDestroyedPrebuildUnder(-ptr2.id))
                {
                    uint num13 = ptr2.hash.bits;
                    if ((num13 & num4) == num13)
                    {
                        float num14 = vector.x - pos2.x;
                        float num15 = vector.y - pos2.y;
                        float num16 = vector.z - pos2.z;
                        float num17 = num14 * num14 + num15 * num15 + num16 * num16;
                        // Strict less-than keeps the lowest-indexed prebuild when two are at equal
                        // distance.
                        if (num17 <= num2 && num17 < num11)
                        {
                            num11 = num17;
                            num12 = ptr2.id;
                        }
                    }
                }
            }
            // When nothing qualifies, the unit is still used up, so the accumulator does not build
            // up while there is nothing to rebuild.
            if (num12 > 0)
            {
                factory.ReconstructTargetFinally(num12);
            }
            this.autoReconstructAcc -= 1f;
        }
    }

    // Token: 0x06001A99 RID: 6809 RVA: 0x002D80DC File Offset: 0x002D62DC
    private bool DroneKeyFrame(long time)
    {
        // The dispatch period in ticks shrinks as droneCount grows and is clamped to 2..10. 4
        // drones give (int)(80/5+1) = 17, clamped to 10; 40 drones give (int)(80/41+1) = 2.
        // Dispatch happens when time is a multiple of the period.
        int num = (int)(80f / ((float)this.droneCount + 1f) + 1f);
        if (num > 10)
        {
            num = 10;
        }
        else if (num < 2)
        {
            num = 2;
        }
        return time % (long)num == 0L;
    }

    // Token: 0x06001A9A RID: 6810 RVA: 0x002D8124 File Offset: 0x002D6324
    private void IdleDroneProcedure(PlanetFactory factory, Player player)
    {
        // At most one drone launches per call, because every branch returns after its first
        // launch.
        bool flag = this.entityId == 0;
        int num;
        int num2;
        // The construct output is a negated prebuild id and the repair output an entity id; 0
        // means none. Both 0 ends the call before any energy check.
        this.SearchForNewTargets(factory, player, flag, out num, out num2);
        if (num == 0 && num2 == 0)
        {
            return;
        }
        // Mecha launches are paid from coreEnergy and also need
        // CheckEjectConstructionDroneCondition. Base launches need at least this much battle-base
        // energy.
        double droneEjectEnergy = Configs.freeMode.droneEjectEnergy;
        if (flag)
        {
            if (!player.mecha.CheckEjectConstructionDroneCondition())
            {
                return;
            }
            // Busy drones below the construction quota means construction is tried first. With 10
            // drones at ratio 0.5 the quota is 5: 3 busy gives 3 < 5, so construction goes first,
            // and 6 busy puts repair first.
            int num3 = this.droneCount - this.droneIdleCount;
            int num4 = (int)((float)this.droneCount * this.dronePriorConstructRatio + 0.5);
            bool priorConstruct = num3 < num4;
            if (priorConstruct)
            {
                // Construction goes ahead only if the items can be taken from the player. The
                // target then joins constructServing, so later searches skip it.
                if (num != 0 && factory.constructionSystem.TakeEnoughItemsFromPlayer(num))
                {
                    this.EjectMechaDrone(factory, player, num, priorConstruct);
                    factory.constructionSystem.constructServing.Add(num);
                    player.mecha.coreEnergy -= droneEjectEnergy;
                    player.mecha.MarkEnergyChange(8, -droneEjectEnergy);
                    return;
                }
                if (num2 != 0)
                {
                    this.EjectMechaDrone(factory, player, num2, priorConstruct);
                    ref EntityData ptr = ref factory.entityPool[num2];
                    ref SkillSystem ptr2 = ref factory.skillSystem;
                    int combatStatId = ptr.combatStatId;
                    // Each repair launch increments the target's repairerCount in its combat stat.
                    ptr2.combatStats.buffer[combatStatId].repairerCount++;
                    player.mecha.coreEnergy -= droneEjectEnergy;
                    player.mecha.MarkEnergyChange(8, -droneEjectEnergy);
                    return;
                }
            }
            else
            {
                // Repair goes first here; if there is nothing to repair or the items cannot be
                // taken, no drone launches this key frame.
                if (num2 != 0)
                {
                    this.EjectMechaDrone(factory, player, num2, priorConstruct);
                    ref EntityData ptr3 = ref factory.entityPool[num2];
                    ref SkillSystem ptr4 = ref factory.skillSystem;
                    int combatStatId = ptr3.combatStatId;
                    ptr4.combatStats.buffer[combatStatId].repairerCount++;
                    player.mecha.coreEnergy -= droneEjectEnergy;
                    player.mecha.MarkEnergyChange(8, -droneEjectEnergy);
                    return;
                }
                if (num != 0 && factory.constructionSystem.TakeEnoughItemsFromPlayer(num))
                {
                    this.EjectMechaDrone(factory, player, num, priorConstruct);
                    factory.constructionSystem.constructServing.Add(num);
                    player.mecha.coreEnergy -= droneEjectEnergy;
                    player.mecha.MarkEnergyChange(8, -droneEjectEnergy);
                    return;
                }
            }
        }
        else
        {
            // A base reuses a parked drone: the first live owned drone in stage 0 whose craft slot
            // is live. That drone's own priority decides whether construction or repair is tried
            // first.
            BattleBaseComponent battleBaseComponent = factory.defenseSystem.battleBases.buffer[this.battleBaseId];
            if ((double)battleBaseComponent.energy < droneEjectEnergy)
            {
                return;
            }
            DroneComponent[] buffer = factory.constructionSystem.drones.buffer;
            int cursor = factory.constructionSystem.drones.cursor;
            for (int i = 1; i < cursor; i++)
            {
                ref DroneComponent ptr5 = ref buffer[i];
                if (ptr5.id == i && ptr5.owner == this.id && ptr5.stage == 0)
                {
                    ref CraftData ptr6 = ref factory.craftPool[ptr5.craftId];
                    if (ptr6.id == ptr5.craftId)
                    {
                        if (ptr5.priority == 1)
                        {
                            if (num != 0 && factory.constructionSystem.TakeEnoughItemsFromBase(battleBaseComponent, num))
                            {
                                this.EjectBaseDrone(factory, ref ptr5, ref ptr6, num);
                                // BattleBaseComponent is a reference type (SearchForNewTargets
                                // assigns it null), so this subtraction changes the base's shared
                                // energy. The cast truncates the eject energy to a whole number.
                                battleBaseComponent.energy -= (long)droneEjectEnergy;
                                factory.constructionSystem.constructServing.Add(num);
                                return;
                            }
                            // A priority 1 drone with no possible construction and no repair
                            // target ends the call; later parked drones are not tried.
                            if (num2 == 0)
                            {
                                return;
                            }
                            this.EjectBaseDrone(factory, ref ptr5, ref ptr6, num2);
                            battleBaseComponent.energy -= (long)droneEjectEnergy;
                            ref EntityData ptr = ref factory.entityPool[num2];
                            ref SkillSystem ptr2 = ref factory.skillSystem;
                            int combatStatId = ptr.combatStatId;
                            ptr2.combatStats.buffer[combatStatId].repairerCount++;
                            return;
                        }
                        else
                        {
                            if (num2 != 0)
                            {
                                this.EjectBaseDrone(factory, ref ptr5, ref ptr6, num2);
                                battleBaseComponent.energy -= (long)droneEjectEnergy;
                                ref EntityData ptr = ref factory.entityPool[num2];
                                ref SkillSystem ptr2 = ref factory.skillSystem;
                                int combatStatId = ptr.combatStatId;
                                ptr2.combatStats.buffer[combatStatId].repairerCount++;
                                return;
                            }
                            // A priority 2 drone with no repair target falls back to construction,
                            // and if the items cannot be taken from the base the call ends.
                            if (num == 0 || !factory.constructionSystem.TakeEnoughItemsFromBase(battleBaseComponent, num))
                            {
                                return;
                            }
                            this.EjectBaseDrone(factory, ref ptr5, ref ptr6, num);
                            battleBaseComponent.energy -= (long)droneEjectEnergy;
                            factory.constructionSystem.constructServing.Add(num);
                            return;
                        }
                    }
                }
            }
        }
    }

    // Token: 0x06001A9B RID: 6811 RVA: 0x002D8678 File Offset: 0x002D6878
    private void SearchForNewTargets(PlanetFactory factory, Player player, bool ownedByMecha, out int constructBuildingId, out int repairBuildingId)
    {
        // Both outputs start at 0, meaning no target; the outputs and the best scores are updated
        // as the hash buckets are walked.
        constructBuildingId = 0;
        repairBuildingId = 0;
        PrebuildData[] prebuildPool = factory.prebuildPool;
        EntityData[] entityPool = factory.entityPool;
        CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
        // For a base, the battle base's storage chain is used to check item availability; the
        // mecha uses the player's package instead.
        BattleBaseComponent battleBaseComponent = (!ownedByMecha) ? factory.defenseSystem.battleBases.buffer[this.battleBaseId] : null;
        StorageComponent storageComponent = (!ownedByMecha) ? battleBaseComponent.storage : null;
        StorageComponent storageComponent2 = (!ownedByMecha) ? storageComponent.topStorage : null;
        float sqrMinBuildAlt = factory.constructionSystem.sqrMinBuildAlt;
        float constructionDroneSpeed = factory.gameData.history.constructionDroneSpeed;
        Vector3 vector = ownedByMecha ? player.position : entityPool[this.entityId].pos;
        float num = ownedByMecha ? player.mecha.buildArea : this.baseBuildRange;
        float num2 = num * num;
        // On gas planets the mecha's squared radius is multiplied by 10, about 3.16 times the
        // radius. The same value limits construction distance and is passed to GetRepairValue.
        if (ownedByMecha && factory.planet.type == EPlanetType.Gas)
        {
            num2 *= 10f;
        }
        float num3 = num2;
        float num4 = 0f;
        HashSystem hashSystemStatic = factory.hashSystemStatic;
        int[] hashPool = hashSystemStatic.hashPool;
        int[] bucketOffsets = hashSystemStatic.bucketOffsets;
        // Fills activeBuckets for this centre and radius. ClearActiveBuckets at the end resets
        // them once the scan is done.
        hashSystemStatic.GetBucketIdxesInArea(vector, num);
        int activeBucketsCount = hashSystemStatic.activeBucketsCount;
        for (int i = 0; i < activeBucketsCount; i++)
        {
            int index = hashSystemStatic.activeBuckets[i];
            int num5 = bucketOffsets[index];
            int num6 = hashSystemStatic.bucketCursors[index];
            for (int j = 0; j < num6; j++)
            {
                int num7 = num5 + j;
                int num8 = hashPool[num7];
                if (num8 != 0)
                {
                    // Each hash entry keeps a kind in its top 4 bits and an index in the low 28.
                    // Kind 3 indexes prebuildPool and kind 0 indexes entityPool.
                    int num9 = num8 >> 28;
                    if (num9 == 3)
                    {
                        int num10 = num8 & 268435455;
                        ref PrebuildData ptr = ref prebuildPool[num10];
                        if (ptr.id == num10)
                        {
                            // Prebuilds are referred to by negated ids, as constructServing,
                            // HasEnemyBuildingNear and _obj_pos take them here.
                            int num11 = -num10;
                            if (!factory.constructionSystem.constructServing.Contains(num11))
                            {
                                if (!ptr.isDestroyed)
                                {
                                    // A prebuild that needs items is skipped when
                                    // HasEnemyBuildingNear is true. One needing no items is
                                    // considered either way.
                                    bool flag = factory.HasEnemyBuildingNear(num11);
                                    if (ptr.itemRequired <= 0 || !flag)
                                    {
                                        bool flag2;
                                        if (ownedByMecha)
                                        {
                                            flag2 = (ptr.itemRequired <= player.package.GetItemCount((int)ptr.protoId));
                                        }
                                        else
                                        {
                                            // Starts at the top storage and follows
                                            // previousStorage until one storage alone holds
                                            // enough. Amounts are not added across storages.
                                            storageComponent2 = storageComponent.topStorage;
                                            flag2 = (ptr.itemRequired <= storageComponent2.GetItemCount((int)ptr.protoId));
                                            while (!flag2 && storageComponent2.previousStorage != null)
                                            {
                                                storageComponent2 = storageComponent2.previousStorage;
                                                flag2 = (ptr.itemRequired <= storageComponent2.GetItemCount((int)ptr.protoId));
                                            }
                                        }
                                        if (flag2 || ptr.itemRequired == 0)
                                        {
                                            Vector3 vector2 = factory.constructionSystem._obj_pos(num11);
                                            Vector3 vector3 = vector2 - vector;
                                            float sqrMagnitude = vector3.sqrMagnitude;
                                            // A candidate's squared position magnitude must exceed
                                            // sqrMinBuildAlt, and it must be no farther than the
                                            // best so far. With <=, a later entry at equal
                                            // distance replaces an earlier one.
                                            if (vector2.sqrMagnitude > sqrMinBuildAlt && sqrMagnitude <= num3)
                                            {
                                                num3 = sqrMagnitude;
                                                constructBuildingId = num11;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (num9 == 0)
                    {
                        int num12 = num8 & 268435455;
                        ref EntityData ptr2 = ref entityPool[num12];
                        int id = ptr2.id;
                        if (id == num12 && ptr2.combatStatId != 0)
                        {
                            ref CombatStat ptr3 = ref buffer[ptr2.combatStatId];
                            int hp = ptr3.hp;
                            int hpMax = ptr3.hpMax;
                            // Only damaged entities are scored, and the highest GetRepairValue
                            // above 0 wins, so a score of 0 or less never picks a target.
                            if (hp < hpMax)
                            {
                                float repairValue = factory.constructionSystem.GetRepairValue(ref ptr3, ref vector, ref vector, id, num2, constructionDroneSpeed);
                                if (repairValue > num4)
                                {
                                    num4 = repairValue;
                                    repairBuildingId = id;
                                }
                            }
                        }
                    }
                }
            }
        }
        hashSystemStatic.ClearActiveBuckets();
    }

    // Token: 0x06001A9C RID: 6812 RVA: 0x002D89F8 File Offset: 0x002D6BF8
    public void EjectMechaDrone(PlanetFactory factory, Player player, int targetObjectId, bool priorConstruct)
    {
        // The launch point is 2.8 units farther out from the origin than the player. The initial
        // vector goes 4.5 units further out, plus 1.5 times the target direction with a random
        // offset added.
        Vector3 vector = player.position.normalized * (player.position.magnitude + 2.8f);
        Vector3 point = factory.constructionSystem._obj_hpos(targetObjectId, ref vector);
        Vector3 initialVector = vector + vector.normalized * 4.5f + ((point - vector).normalized + UnityEngine.Random.insideUnitSphere) * 1.5f;
        ref DroneComponent ptr = ref this.CreateDrone(factory, vector, Quaternion.LookRotation(initialVector), Vector3.zero);
        ptr.stage = 1;
        ptr.targetObjectId = targetObjectId;
        ptr.targetPos = point;
        ptr.initialVector = initialVector;
        ptr.progress = 0f;
        // The priority follows the mode chosen in IdleDroneProcedure. The idle count drops by one
        // here and is raised again in RecycleDrone.
        ptr.priority = (priorConstruct ? 1 : 2);
        this.droneIdleCount--;
    }

    // Token: 0x06001A9D RID: 6813 RVA: 0x002D8AC8 File Offset: 0x002D6CC8
    public void EjectBaseDrone(PlanetFactory factory, ref DroneComponent drone, ref CraftData craft, int targetObjectId)
    {
        // The launch vector is 6 units toward the target plus a random offset, with its part along
        // the direction of baseEjectPos removed. It is then shifted to start at baseEjectPos.
        Vector3 point = factory.constructionSystem._obj_hpos(targetObjectId, ref this.baseEjectPos);
        Vector3 a = point - this.baseEjectPos;
        Vector3 a2 = a.normalized * 6f;
        a2 += UnityEngine.Random.insideUnitSphere;
        Vector3 normalized = this.baseEjectPos.normalized;
        float num = a2.x * normalized.x + a2.y * normalized.y + a2.z * normalized.z;
        a2.x += -num * normalized.x + this.baseEjectPos.x;
        a2.y += -num * normalized.y + this.baseEjectPos.y;
        a2.z += -num * normalized.z + this.baseEjectPos.z;
        drone.stage = 1;
        drone.targetObjectId = targetObjectId;
        drone.targetPos = point;
        drone.initialVector = a2;
        drone.progress = 0f;
        // Only the craft's rotation is set here; its position is left as it was, which
        // RecycleDrone sets to baseEjectPos.
        craft.rot = Quaternion.LookRotation(a2 - this.baseEjectPos);
        this.droneIdleCount--;
    }

    // Token: 0x06001A9E RID: 6814 RVA: 0x002D8C04 File Offset: 0x002D6E04
    public void RecycleDrone(PlanetFactory factory, ref DroneComponent drone)
    {
        // Releases the drone's serving claim and resets stage, progress and target. Then it
        // deletes the craft for a mecha drone, or parks a base drone at baseEjectPos with movement
        // reloaded from history.
        factory.constructionSystem.ClearServingByDrone(ref drone);
        drone.stage = 0;
        drone.progress = 0f;
        drone.targetObjectId = 0;
        if (this.entityId == 0)
        {
            factory.RemoveCraftDeferred(drone.craftId);
        }
        else
        {
            drone.movement = factory.gameData.history.constructionDroneMovement;
            factory.craftPool[drone.craftId].pos = this.baseEjectPos;
        }
        this.droneIdleCount++;
    }

    // Token: 0x06001A9F RID: 6815 RVA: 0x002D8C90 File Offset: 0x002D6E90
    public void RecycleAllDrones(PlanetFactory factory)
    {
        // Recycles every live drone slot whose owner matches this id.
        DroneComponent[] buffer = factory.constructionSystem.drones.buffer;
        int cursor = factory.constructionSystem.drones.cursor;
        for (int i = 1; i < cursor; i++)
        {
            ref DroneComponent ptr = ref buffer[i];
            if (ptr.id == i)
            {
                if (ptr.owner == this.id)
                {
                    this.RecycleDrone(factory, ref ptr);
                }
            }
        }
    }

    // Token: 0x06001AA0 RID: 6816 RVA: 0x002D8CD4 File Offset: 0x002D6ED4
    public void Export(BinaryWriter w)
    {
        // The leading 0 is a version number that Import reads and discards, so any field added
        // here must be added to Import in the same order.
        w.Write(0);
        w.Write(this.id);
        w.Write(this.entityId);
        w.Write(this.battleBaseId);
        w.Write(this.droneEnabled);
        w.Write(this.droneConstructEnabled);
        w.Write(this.droneRepairEnabled);
        w.Write(this.droneCount);
        w.Write(this.droneAliveCount);
        w.Write(this.droneIdleCount);
        w.Write(this.dronePriorConstructRatio);
        w.Write(this.droneRespawnTick);
        w.Write(this.autoReconstruct);
        w.Write(this.autoReconstructAcc);
        w.Write(this.baseBuildRange);
        w.Write(this.baseEjectPos.x);
        w.Write(this.baseEjectPos.y);
        w.Write(this.baseEjectPos.z);
    }

    // Token: 0x06001AA1 RID: 6817 RVA: 0x002D8DB4 File Offset: 0x002D6FB4
    public void Import(BinaryReader r)
    {
        r.ReadInt32();
        this.id = r.ReadInt32();
        this.entityId = r.ReadInt32();
        this.battleBaseId = r.ReadInt32();
        this.droneEnabled = r.ReadBoolean();
        this.droneConstructEnabled = r.ReadBoolean();
        this.droneRepairEnabled = r.ReadBoolean();
        // Counts go through the capping setters, so stored values above 256 load as 256.
        this.droneCount = r.ReadInt32();
        this.droneAliveCount = r.ReadInt32();
        this.droneIdleCount = r.ReadInt32();
        this.dronePriorConstructRatio = r.ReadSingle();
        this.droneRespawnTick = r.ReadInt32();
        this.autoReconstruct = r.ReadBoolean();
        this.autoReconstructAcc = r.ReadSingle();
        this.baseBuildRange = r.ReadSingle();
        this.baseEjectPos.x = r.ReadSingle();
        this.baseEjectPos.y = r.ReadSingle();
        this.baseEjectPos.z = r.ReadSingle();
    }

    // Token: 0x04001B27 RID: 6951
    public int id;

    // Token: 0x04001B28 RID: 6952
    public int entityId;

    // Token: 0x04001B29 RID: 6953
    public int battleBaseId;

    // Token: 0x04001B2A RID: 6954
    public bool droneEnabled;

    // Token: 0x04001B2B RID: 6955
    public bool droneConstructEnabled;

    // Token: 0x04001B2C RID: 6956
    public bool droneRepairEnabled;

    // Token: 0x04001B2E RID: 6958
    public int droneRespawnTick;

    // Token: 0x04001B2F RID: 6959
    public bool autoReconstruct;

    // Token: 0x04001B30 RID: 6960
    public float autoReconstructAcc;

    // Token: 0x04001B31 RID: 6961
    public float baseBuildRange;

    // Token: 0x04001B32 RID: 6962
    public Vector3 baseEjectPos;

    // Token: 0x04001B33 RID: 6963
    private int _droneCount;

    // Token: 0x04001B34 RID: 6964
    private int _droneAliveCount;

    // Token: 0x04001B35 RID: 6965
    private int _droneIdleCount;

    // Token: 0x04001B36 RID: 6966
    public const int MAX_DRONE_CNT = 256;
}
