/*
 * Moves one combat fleet's craft, and spawns the unit crafts it carries, for a player owner (owner
 * == -1) or a ground defence entity (owner > 0), either on a planet surface or in space. The order
 * methods write target, targetPos and dispatch. InternalUpdate_Ground and InternalUpdate_Space
 * read those three fields to pick an escort, attack-position or orbit goal, then pass that goal
 * pose to SeekTarget_Ground or SeekTarget_Space, which change the fleet craft's pos, vel and rot
 * in place for one 1/60 s step. While the fleet is dispatched, AssembleUnits_Ground and
 * AssembleUnits_Space spawn a unit for each fighter slot that holds units and has no craft,
 * placing it with the GetUnitPort and orbit-pose helpers, up to pdesc.fleetMaxAssembleCount.
 * SensorLogic_Ground refills the hatred list from enemy hash buckets, and Export and Import must
 * write and read the fields in the same order.
 */
using System;
using System.IO;

using UnityEngine;
using Random = UnityEngine.Random;

using DFHiveSystem = EnemyDFHiveSystem;

/// <summary>
/// The struct lives in a pool, and ID maps straight onto id. The fleet's own CraftData is passed in
/// by ref and updated in place, so the struct keeps only order state, hatred and assembly counters.
/// </summary>
public struct FleetComponent : IPoolElement
{
    /// <summary>
    /// Pool slot id. DeterminActiveEnemyUnits uses it as a phase, so that different fleets alert
    /// enemies on different ticks.
    /// </summary>
    public int id;
    /// <summary>
    /// Index of the fleet craft. CheckOwnerExist compares it with craft.id, and
    /// ActiveEnemyUnits_Ground and ActiveEnemyUnits_Space read craftPool[craftId].pos through it.
    /// </summary>
    public int craftId;

    // owner of the fleet, -1 for player.
    public int owner;
    /// <summary>
    /// Built from scratch by SensorLogic_Ground on each call, because the first thing that method
    /// does is Reset it.
    /// </summary>
    public HatredList hatred;
    /// <summary>
    /// The fields combine as follows: id &gt; 0 attacks a unit; id == 0 with a type other than None
    /// flies to targetPos; type None with id == 0 and astroId &gt; 0 orbits that astro.
    /// </summary>
    public SkillTarget target; // The target we tries to attack.
    /// <summary>
    /// GiveAttackPosOrder stores the offset from the player to the target here, turned into the
    /// player's local frame. The update methods turn it back with the player's current rotation, so
    /// the goal moves along with the player.
    /// </summary>
    public VectorLF3 targetPos; // The target unit position if the target is a fleet.
    /// <summary>
    /// False means the fleet escorts its owner. The order methods set it to true.
    /// InternalUpdate_Ground and InternalUpdate_Space set it back to false, and clear the module
    /// fleet's inCommand flag, when the craft strays past their leash distance.
    /// </summary>
    public bool dispatch;

    /// <summary>
    /// Goes up by one for each unit spawned by AssembleUnits_Ground or AssembleUnits_Space. In this
    /// struct only Reset and Import lower it, so once it reaches fleetMaxAssembleCount, later
    /// assemble calls do nothing.
    /// </summary>
    public short currentAssembleUnitsCount;
    /// <summary>
    /// In this struct it is only written by Export, Import and Reset.
    /// </summary>
    public short currentChargingUnitsCount;

    /// <summary>
    /// Fixed step of 1/60 s. SeekTarget_Ground integrates position with it, and
    /// GetUnitOrbitingAstroPose uses it to turn game ticks into seconds.
    /// </summary>
    private const double kDeltaTime = 0.016666666666666666D;
    /// <summary>
    /// Squared, so it can be compared with craft.pos.sqrMagnitude without a square root. It is the
    /// radius, 1,800,000 units from the astro origin, past which a craft drops back to the sector
    /// frame.
    /// </summary>
    private const double kEnterStarDistance = 1800000.0D * 1800000.0D; // 3.24e+12
    /// <summary>
    /// Added to an astro radius to get the orbit-capture distance and the star orbit altitude. It
    /// is also the star radius below which small stars get tilted rings instead of one ring.
    /// </summary>
    public const float kOrbitRange = 400f;

    public int ID { get { return id; } set { id = value; } }

    /// <summary>
    /// Layout: a leading int 0, then the ints id, craftId and owner, then the hatred data, then the
    /// target type, id and astroId, then three doubles, a bool and two shorts. Import must read
    /// back in this exact order.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        // Leading int. Import reads it and discards it.
        w.Write(0);
        w.Write(id);
        w.Write(craftId);
        w.Write(owner);
        // The hatred data sits between owner and target, so its own Export and Import must stay
        // matched or every later field is read from the wrong offset.
        hatred.Export(w);
        w.Write((int)target.type);
        w.Write(target.id);
        w.Write(target.astroId);
        w.Write(targetPos.x);
        w.Write(targetPos.y);
        w.Write(targetPos.z);
        w.Write(dispatch);
        w.Write(currentAssembleUnitsCount);
        w.Write(currentChargingUnitsCount);
    }
    public void Import(BinaryReader r)
    {
        // Discards the leading int written by Export.
        r.ReadInt32();
        id = r.ReadInt32();
        craftId = r.ReadInt32();
        owner = r.ReadInt32();
        hatred.Import(r);
        // The stored int is cast back to ETargetType, so any change to the enum's values changes
        // how existing saved data is read.
        target.type = (ETargetType)r.ReadInt32();
        target.id = r.ReadInt32();
        target.astroId = r.ReadInt32();
        double x = r.ReadDouble();
        double y = r.ReadDouble();
        double z = r.ReadDouble();
        targetPos = new VectorLF3(x, y, z);
        dispatch = r.ReadBoolean();
        currentAssembleUnitsCount = r.ReadInt16();
        currentChargingUnitsCount = r.ReadInt16();
    }

    /// <summary>
    /// owner becomes 0, which is neither the player value (-1) nor an entity id (&gt; 0).
    /// CheckOwnerExist then returns true, and the owner-based branches in the other methods all
    /// skip.
    /// </summary>
    public void Reset()
    {
        id = 0;
        craftId = 0;
        owner = 0;
        hatred.Reset();
        target = default;
        targetPos = default;
        dispatch = false;
        currentAssembleUnitsCount = 0;
        currentChargingUnitsCount = 0;
    }

    /// <summary>
    /// Returns false when the owner is gone. For owner &gt; 0, the craft must still match this
    /// fleet, the entity must be live with all four module ids set, and its battle base must point
    /// back to it. For owner == -1, mecha and its player must be non-null. Any other owner value
    /// passes.
    /// </summary>
    public bool CheckOwnerExist(ref CraftData craft, PlanetFactory factory, Mecha mecha)
    {
        // Ground
        if (owner > 0)
        {
            // Both craft.id and craft.owner must match, so a craft slot that now holds another
            // craft fails here before any entity lookup.
            if (craft.id != craftId || craft.owner != owner)
            {
                return false;
            }

            ref EntityData entityData = ref factory.entityPool[owner];
            // An id of 0 marks a freed entity slot.
            if (entityData.id == 0)
                return false;
            // Any of the four module ids being 0 fails the check; the owner needs all four of
            // them.
            if (entityData.battleBaseId == 0 || entityData.combatModuleId == 0 || entityData.constructionModuleId == 0 || entityData.storageId == 0)
                return false;

            ref BattleBaseComponent battleBase = ref factory.defenseSystem.battleBases.buffer[entityData.battleBaseId];
            // The battle base must be occupied, and its id and entityId must match this entity, so
            // a base slot reused by another entity is rejected.
            if (battleBase == null || battleBase.id != entityData.battleBaseId || battleBase.entityId != entityData.id)
                return false;
        }
        // Player
        else if (owner == -1)
        {
            if (mecha == null || mecha.player == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Moves the craft between the sector frame (astroId 0) and an astro frame through
    /// AlterCraftAstroId. The entry test and the exit test use different values, so a craft that
    /// meets neither test stays in the frame it already has.
    /// </summary>
    public void DetermineCraftAstroId(SpaceSector sector, ref CraftData craft)
    {
        if (craft.astroId == 0)
        {
            // Used only while astroId is 0. Entry happens when the returned squared distance is
            // below 1.62e+6.
            StarData starData = sector.GetNearestStar(ref craft.pos, out double sqrDist);
            if (sqrDist < 1.62e+6f)
            {
                sector.AlterCraftAstroId(starData.astroId, ref craft);
            }
        }
        else
        {
            // craft.pos is local to the astro here, so its magnitude is the distance from the
            // astro origin.
            double sqrMag = craft.pos.sqrMagnitude;
            double sqrRadius = kEnterStarDistance;
            if (sqrMag > sqrRadius)
            {
                sector.AlterCraftAstroId(0, ref craft);
            }
        }
    }

    /// <summary>
    /// Runs only while the fleet is dispatched. For each fighter slot with count &gt; 0 and craftId
    /// 0 it spawns one unit, and stops once currentAssembleUnitsCount reaches
    /// pdesc.fleetMaxAssembleCount. A player owner uses the mecha's fleet at craft.port; an entity
    /// owner uses its combat module's fleet 0.
    /// </summary>
    public void AssembleUnits_Ground(ref CraftData craft, ref CombatUpgradeData combatUpgradeData, PrefabDesc pdesc, Mecha mecha, PlanetFactory factory, long gameTick)
    {
        // Waiting for manually dispatching
        if (!dispatch)
            return;

        // Can we create more units per time.
        if (currentAssembleUnitsCount < pdesc.fleetMaxAssembleCount)
        {
            // Player
            if (owner == -1)
            {
                // For the player, the slot count is the length of this array.
                ModuleFighter[] fighters = mecha.groundCombatModule.moduleFleets[craft.port].fighters;
                int portCount = fighters.Length;
                for (int i = 0; i < portCount; i++)
                {
                    // The slot test and the spawn both run under a lock on the shared fighters
                    // array, and the lock is held for one slot at a time.
                    lock (fighters)
                    {
                        ref ModuleFighter fleetFighter = ref fighters[i];
                        // Slots with no stored units, or with a non-zero craftId, are skipped.
                        if (fleetFighter.count > 0 && fleetFighter.craftId == 0)
                        {
                            // Assemble Units
                            currentAssembleUnitsCount += 1;

                            // Make some Units appear out of nowhere... Magic!
                            VectorLF3 unitPos = default;
                            // Both pose values are filled by GetUnitPort_Ground before they are
                            // used.
                            Quaternion unitRot = default;
                            // The new unit starts with the fleet's velocity.
                            Vector3 unitVel = craft.vel;
                            CraftData cachedCraftData = default;
                            // GetUnitPort_Ground reads this port to choose the formation slot.
                            cachedCraftData.port = (short)i;
                            // dispatch is true at this point, so the pose includes the slot's
                            // formRot and the vertical bob.
                            GetUnitPort_Ground(gameTick, mecha, ref craft, ref cachedCraftData, ref unitPos, ref unitRot, factory, ref combatUpgradeData);
                            // The double-precision position is cast to a float Vector3 for the
                            // factory call.
                            factory.CreateCraftFinally(fleetFighter.itemId, craft.id, i, EPrototype.Item, (Vector3)unitPos, unitRot, unitVel);

                            // Example: with a cap of 3 and eligible slots 0, 2, 4 and 5, units
                            // spawn at slots 0, 2 and 4, and then the loop breaks. The break
                            // leaves the for loop, not only the lock.
                            if (currentAssembleUnitsCount >= pdesc.fleetMaxAssembleCount)
                                break;
                        }
                    }
                }
            }
            // Defense System
            else if (owner > 0)
            {
                // For entity owners, owner is the index into the factory entity pool.
                ref EntityData entityData = ref factory.entityPool[owner];
                if (entityData.battleBaseId > 0)
                {
                    // The battle base is used only if its slot is filled and its id matches the
                    // entity's battleBaseId.
                    BattleBaseComponent battleBase = factory.defenseSystem.battleBases.buffer[entityData.battleBaseId];
                    if (battleBase != null && battleBase.id == entityData.battleBaseId)
                    {
                        CombatModuleComponent combatModule = factory.combatGroundSystem.combatModules.buffer[battleBase.combatModuleId];

                        ModuleFighter[] fighters = combatModule.moduleFleets[0].fighters;
                        // The slot count comes from the history settings, not from
                        // fighters.Length, so the fighters array must hold at least that many
                        // entries or the index throws.
                        int portCount = factory.gameData.history.groundFleetPortCount;
                        for (int i = 0; i < portCount; i++)
                        {
                            lock (fighters)
                            {
                                ref ModuleFighter fleetFighter = ref fighters[i];
                                if (fleetFighter.count > 0 && fleetFighter.craftId == 0)
                                {
                                    // Assemble Units
                                    currentAssembleUnitsCount += 1;

                                    // Make some Units appear out of nowhere... Magic!
                                    VectorLF3 unitPos = default;
                                    Quaternion unitRot = default;
                                    CraftData cachedCraftData = default;
                                    cachedCraftData.port = (short)i;
                                    GetUnitPort_Ground(gameTick, mecha, ref craft, ref cachedCraftData, ref unitPos, ref unitRot, factory, ref combatUpgradeData);
                                    factory.CreateCraftFinally(fleetFighter.itemId, craft.id, i, EPrototype.Item, (Vector3)craft.pos, craft.rot, craft.vel);

                                    if (currentAssembleUnitsCount >= pdesc.fleetMaxAssembleCount)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the player branch does anything; other owners spawn nothing here. Each unit either
    /// takes a pose on an orbit around an astro, when DetermineOrbitingAstro returns one, or takes
    /// its formation slot around the fleet craft.
    /// </summary>
    public void AssembleUnits_Space(ref CraftData craft, ref CombatUpgradeData combatUpgradeData, PrefabDesc pdesc, Mecha mecha, SpaceSector sector, long gameTick)
    {
        // Waiting for manually dispatching
        if (!dispatch)
            return;

        // Can we create more units per time.
        if (currentAssembleUnitsCount < pdesc.fleetMaxAssembleCount)
        {
            // Player
            if (owner == -1)
            {
                // Uses the mecha's space combat module fleet at the fleet craft's port.
                ModuleFighter[] fighters = mecha.spaceCombatModule.moduleFleets[craft.port].fighters;
                int portCount = fighters.Length;
                for (int i = 0; i < portCount; i++)
                {
                    lock (fighters)
                    {
                        ref ModuleFighter fleetFighter = ref fighters[i];
                        if (fleetFighter.count > 0 && fleetFighter.craftId == 0)
                        {
                            // Assemble Units
                            currentAssembleUnitsCount += 1;

                            // Make some Units appear out of nowhere... Magic!
                            VectorLF3 unitPos = default;
                            Quaternion unitRot = default;
                            // Stays at zero unless one of the pose branches below sets it.
                            Vector3 unitVel = default;
                            CraftData cachedCraftData = default;
                            // Putting the unit in the fleet's frame makes GetUnitPort_Space take
                            // its same-frame branch, which copies the fleet pose without any
                            // transform.
                            cachedCraftData.astroId = craft.astroId;
                            cachedCraftData.port = (short)i;

                            // This returns the astro id from an explicit orbit order, or an astro
                            // the craft has already reached, or 0. It reads the pool copy of the
                            // fleet at craft.fleetId.
                            int orbitingAstro = DetermineOrbitingAstro(sector, ref craft);
                            if (orbitingAstro > 0)
                            {
                                // The orbit pose is computed for the next tick and is local to
                                // orbitingAstro.
                                GetUnitOrbitingAstroPose(sector, mecha, orbitingAstro, craft.port, i, gameTick + 1, ref unitPos, ref unitRot, ref combatUpgradeData);
                                // The unit takes the velocity that the orbited astro reports at
                                // that position.
                                sector.galaxyAstros[orbitingAstro].VelocityU(ref unitPos, out unitVel);

                                // The orbit pose goes first from the orbited astro's frame to the
                                // universe frame, then into the fleet craft's frame, because the
                                // unit is created with craft.astroId.
                                sector.TransformFromAstro_ref(orbitingAstro, out var tmpPos, out var tmpRot, ref unitPos, ref unitRot);
                                sector.InverseTransformToAstro_ref(craft.astroId, ref tmpPos, ref tmpRot, out unitPos, out unitRot);
                            }
                            else
                            {
                                GetUnitPort_Space(mecha, ref craft, ref cachedCraftData, ref unitPos, ref unitRot, ref unitVel, ref combatUpgradeData);
                            }

                            // The unit is created in the fleet craft's astro frame, and its index
                            // i is passed as the port.
                            sector.CreateCraftFinally(fleetFighter.itemId, craft.astroId, craft.id, i, EPrototype.Item, unitPos, unitRot, unitVel);

                            if (currentAssembleUnitsCount >= pdesc.fleetMaxAssembleCount)
                                break;
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Clears hatred, then scans the dynamic hash system and then the static one, over buckets
    /// within fleetSensorRange of the craft. It keeps entries whose top bits equal 4 and that point
    /// to a live, non-invincible enemy inside the range sphere. The first eight such enemies are
    /// set with a value of 200. Each later one may overwrite the target of one of the eight
    /// entries.
    /// </summary>
    public void SensorLogic_Ground(ref CraftData craft, PrefabDesc pdesc, PlanetFactory factory, long gameTick)
    {
        hatred.Reset();

        float sensorRange = pdesc.fleetSensorRange;
        // Squared so it can be compared with sqrMagnitude below.
        float sqrSensorRange = sensorRange * sensorRange;
        // Keeps the seed inside int range. For example, tick 2147483650 gives seed 3. The seed
        // carries from the dynamic pass into the static pass, so the random draws continue across
        // both.
        int sensorSeed = (int)(gameTick % int.MaxValue);
        // Counts every accepted enemy, whether or not it gets stored. It is shared by both passes,
        // so static-pass enemies only take direct slots if the dynamic pass found fewer than
        // eight.
        int currentEnemies = 0;

        EnemyData[] enemyPool = factory.enemyPool;

        HashSystem hashSystem;
        hashSystem = factory.hashSystemDynamic;
        var hashPool = hashSystem.hashPool;
        var bucketOffsets = hashSystem.bucketOffsets;
        // The bucket query keeps its results in the hash system itself, so ClearActiveBuckets must
        // run after each pass and before the next query.
        hashSystem.GetBucketIdxesInArea((Vector3)craft.pos, sensorRange);

        for (int i = 0; i < hashSystem.activeBucketsCount; i++)
        {
            var bucketIdx = hashSystem.activeBuckets[i];
            var bucketOffset = bucketOffsets[bucketIdx];
            var bucketCount = hashSystem.bucketCursors[bucketIdx];
            for (int id = 0; id < bucketCount; id++)
            {
                var hash = hashPool[bucketOffset + id];
                // A value of 0 marks an empty pool entry.
                if (hash == 0) continue;

                // The top four bits select the kind of object, and only kind 4 is read. For
                // example, hash (4 << 28) | 37 gives combatId 4 and objId 37.
                var combatId = hash >> 28;
                if (combatId != 4) continue;

                // The low 28 bits index enemyPool.
                var objId = hash & 0xFFFFFFF;
                ref EnemyData enemy = ref enemyPool[objId];
                // Skips entries whose pool slot no longer holds the same enemy, and enemies that
                // are invincible.
                if (enemy.id != objId || enemy.isInvincible)
                    continue;

                // The buckets cover more than the sensor sphere, so each enemy is checked again by
                // its exact distance.
                if ((enemy.pos - craft.pos).sqrMagnitude > sqrSensorRange)
                    continue;

                if (currentEnemies < 8)
                {
                    // The first eight accepted enemies go in through HateTarget with a value of
                    // 200 and the Set operation.
                    hatred.HateTarget(ETargetType.Enemy, enemy.id, 200, EHatredOperation.Set);
                }
                else
                {
                    // After eight enemies, a further one replaces a stored target only when the
                    // drawn value times 0.1 exceeds 50.
                    if (RandomTable.Integer(ref sensorSeed, 1000) * 0.1f > 50f)
                    {
                        // The count modulo 8 picks the slot, in the order max, h1 to h6, then min.
                        // For example, the 11th accepted enemy has count 10, so it goes to h2.
                        switch (currentEnemies % 8)
                        {
                            case 0:
                                // Only the target id is replaced and the hatred value is left as
                                // it was. The target is encoded as enemy.id plus 4 << 26, so enemy
                                // 37 is stored as 268435493.
                                hatred.max.target = enemy.id + (combatId << 26);
                                break;
                            case 1:
                                hatred.h1.target = enemy.id + (combatId << 26);
                                break;
                            case 2:
                                hatred.h2.target = enemy.id + (combatId << 26);
                                break;
                            case 3:
                                hatred.h3.target = enemy.id + (combatId << 26);
                                break;
                            case 4:
                                hatred.h4.target = enemy.id + (combatId << 26);
                                break;
                            case 5:
                                hatred.h5.target = enemy.id + (combatId << 26);
                                break;
                            case 6:
                                hatred.h6.target = enemy.id + (combatId << 26);
                                break;
                            case 7:
                                hatred.min.target = enemy.id + (combatId << 26);
                                break;
                        }
                    }
                }

                // The count goes up even when the random draw fails, so it tracks every in-range
                // enemy, not only the stored ones.
                ++currentEnemies;
            }
        }
        hashSystem.ClearActiveBuckets();

        // The static pass repeats the dynamic pass exactly, reusing the running count and the
        // seed.
        hashSystem = factory.hashSystemStatic;
        hashPool = hashSystem.hashPool;
        bucketOffsets = hashSystem.bucketOffsets;
        hashSystem.GetBucketIdxesInArea((Vector3)craft.pos, sensorRange);

        for (int i = 0; i < hashSystem.activeBucketsCount; i++)
        {
            var bucketIdx = hashSystem.activeBuckets[i];
            var bucketOffset = bucketOffsets[bucketIdx];
            var bucketCount = hashSystem.bucketCursors[bucketIdx];
            for (int id = 0; id < bucketCount; id++)
            {
                var hash = hashPool[bucketOffset + id];
                if (hash == 0) continue;

                var combatId = hash >> 28;
                if (combatId != 4) continue;

                var objId = hash & 0xFFFFFFF;
                ref EnemyData enemy = ref enemyPool[objId];
                if (enemy.id != objId || enemy.isInvincible)
                    continue;

                if ((enemy.pos - craft.pos).sqrMagnitude > sqrSensorRange)
                    continue;

                if (currentEnemies < 8)
                {
                    hatred.HateTarget(ETargetType.Enemy, enemy.id, 200, EHatredOperation.Set);
                }
                else
                {
                    if (RandomTable.Integer(ref sensorSeed, 1000) * 0.1f > 50f)
                    {
                        switch (currentEnemies % 8)
                        {
                            case 0:
                                hatred.max.target = enemy.id + (combatId << 26);
                                break;
                            case 1:
                                hatred.h1.target = enemy.id + (combatId << 26);
                                break;
                            case 2:
                                hatred.h2.target = enemy.id + (combatId << 26);
                                break;
                            case 3:
                                hatred.h3.target = enemy.id + (combatId << 26);
                                break;
                            case 4:
                                hatred.h4.target = enemy.id + (combatId << 26);
                                break;
                            case 5:
                                hatred.h5.target = enemy.id + (combatId << 26);
                                break;
                            case 6:
                                hatred.h6.target = enemy.id + (combatId << 26);
                                break;
                            case 7:
                                hatred.min.target = enemy.id + (combatId << 26);
                                break;
                        }
                    }
                }

                ++currentEnemies;
            }
        }
        hashSystem.ClearActiveBuckets();
    }

    public void SensorLogic_Space(ref CraftData craft, PrefabDesc pdesc, SpaceSector sector, long gameTick)
    {

    }

    /// <summary>
    /// With dispatch off, the fleet escorts the player or the turret, but only while within 100 or
    /// 60 units of it. With dispatch on, the method checks an attack-unit order, follows an
    /// attack-position order, or escorts. In these dispatched branches, a craft more than 100 units
    /// from its anchor drops dispatch and clears inCommand on the mecha's ground fleet.
    /// </summary>
    public void InternalUpdate_Ground(ref CraftData craft, ref Pose playerPose, PrefabDesc pdesc, EnemyData[] enemyPool, Mecha mecha, float planetRadius, PlanetFactory factory)
    {
        // No Dispatching
        if (!dispatch)
        {
            // Player escorting logic...
            if (owner == -1)
            {
                // Player escort when not dispatched. There is no leash here: if the player is too
                // far away, nothing is moved.
                Player player = mecha.player;
                Vector3 playerLPos = playerPose.position;
                // A squared distance of 10000 means 100 units. The player must also be alive, not
                // sailing, and on the planet whose id equals the craft's astroId.
                if ((playerLPos - (Vector3)craft.pos).sqrMagnitude <= 10000f && player.isAlive && player.movementState != EMovementState.Sail && player.planetId == craft.astroId)
                {
                    // Positions are planet-local, so the magnitude minus the radius gives the
                    // player's altitude.
                    float playerHeight = playerLPos.magnitude - planetRadius;
                    float k = 15f;
                    float k4 = 10f;
                    float k2 = playerHeight + k;
                    // This is the larger root of h² − (p + 15)h + (15p − 10) = 0, where p is the
                    // player's altitude. It is always above both p and 15. Examples: p = 0 gives
                    // about 15.6, p = 20 gives about 21.5, and p = 30 gives about 30.6.
                    float height = (k2 + Mathf.Sqrt(Mathf.Max(0f, k2 * k2 - 4f * (playerHeight * k - k4)))) * 0.5f;

                    if (height > 40f)
                        height = 40f;

                    // The anchor is placed on the player's radial line at the computed escort
                    // height.
                    playerLPos = playerLPos.normalized * (planetRadius + height);
                    Quaternion playerLRot = playerPose.rotation;
                    // The fleet's slot offset is turned by the player's rotation and added to the
                    // anchor.
                    VectorLF3 tarPos = (VectorLF3)(playerLRot * mecha.groundCombatModule.moduleFleetPoses[craft.port].position + playerLPos);

                    // Speed gets an extra 5. The rotation steering inside the seek is then
                    // overwritten on the next line.
                    SeekTarget_Ground(ref craft, pdesc, ref tarPos, ref playerLRot, 5f);
                    craft.rot = playerLRot;
                }
            }
            // Defence system turret escorting logic...
            else if (owner > 0)
            {
                // Turret escort uses the entity's battle base eject position and the combat
                // module's fleet 0.
                ref EntityData entityData = ref factory.entityPool[owner];
                if (entityData.battleBaseId > 0)
                {
                    BattleBaseComponent battleBase = factory.defenseSystem.battleBases.buffer[entityData.battleBaseId];
                    if (battleBase != null && battleBase.id == entityData.battleBaseId)
                    {
                        CombatModuleComponent combatModule = battleBase.combatModule;
                        Vector3 turretLPos = battleBase.ejectPos;
                        // A squared distance of 3600 means 60 units. The entity must also still
                        // own the battle base.
                        if ((turretLPos - (Vector3)craft.pos).sqrMagnitude <= 3600f && entityData.id == battleBase.entityId)
                        {

                            // Clamps the anchor to at most planetRadius + 15 from the centre. For
                            // example, with radius 200, an eject point at 230 is pulled in to 215,
                            // while lower points stay where they are.
                            float planetSafeHeight = planetRadius + 15f;
                            if (turretLPos.sqrMagnitude > planetSafeHeight * planetSafeHeight)
                                turretLPos = turretLPos.normalized * planetSafeHeight;

                            // Uses the turret entity's own rotation for both the formation offset
                            // and the final craft rotation.
                            Quaternion playerLRot = entityData.rot;
                            VectorLF3 tarPos = (VectorLF3)(playerLRot * combatModule.moduleFleetPoses[0].position + turretLPos);

                            SeekTarget_Ground(ref craft, pdesc, ref tarPos, ref playerLRot, 5f);
                            craft.rot = playerLRot;
                        }
                    }
                }
            }
        }
        // Intruders...
        else if (target.id > 0 && target.type != ETargetType.None)
        {
            // Attack-unit order. This branch only checks the leash and whether the target is still
            // alive; it does not move the craft itself.
            Player player = mecha.player;

            // The leash is measured from the player pose, whatever the owner.
            if ((playerPose.position - (Vector3)craft.pos).sqrMagnitude > 10000f)
            {
                dispatch = false;
                mecha.groundCombatModule.moduleFleets[craft.port].inCommand = false;

                return;
            }

            // The target is dropped once its enemy slot is freed (id 0) or the enemy is
            // invincible. CancelOrder resets target, so on later calls neither attack branch
            // matches.
            if (enemyPool[target.id].id == 0 || enemyPool[target.id].isInvincible)
            {
                CancelOrder();
            }
        }
        // Player escorting logic...
        else if (target.id == 0 && target.type != ETargetType.None)
        {
            // Attack-position order. The goal is the stored player-local offset, turned back by
            // the player's current rotation, so the goal follows the player.
            Player player = mecha.player;
            Vector3 playerLPos = playerPose.position;

            bool tooFar = (playerLPos - (Vector3)craft.pos).sqrMagnitude > 10000f;
            if (tooFar)
            {
                dispatch = false;
                mecha.groundCombatModule.moduleFleets[craft.port].inCommand = false;

                return;
            }

            if (tooFar == false && player.isAlive && player.movementState != EMovementState.Sail && player.planetId == craft.astroId)
            {
                float playerHeight = playerLPos.magnitude - planetRadius;
                float k = 15f;
                float k4 = 10f;
                float k2 = playerHeight + k;
                float height = (k2 + Mathf.Sqrt(Mathf.Max(0f, k2 * k2 - 4f * (playerHeight * k - k4)))) * 0.5f;

                if (height > 40f)
                    height = 40f;

                playerLPos = playerLPos.normalized * (planetRadius + height);
                // targetPos was inverse-rotated when the order was given. Rotating it by the
                // current player rotation gives it back in the planet frame.
                Vector3 planetRelPos      = playerPose.rotation * (Vector3)targetPos;
                VectorLF3 relativePos     = (VectorLF3)(planetRelPos + playerLPos);
                // The fleet faces from the player toward the target spot, with up pointing out
                // through the goal position.
                Quaternion relativeRot    = Quaternion.LookRotation(planetRelPos, (Vector3)relativePos);
                // The fleet's slot offset is then applied in that facing frame.
                relativePos              += (VectorLF3)(relativeRot * mecha.groundCombatModule.moduleFleetPoses[craft.port].position);

                // No extra speed, and craft.rot is not overwritten here, so the seek's own
                // rotation steering is kept.
                SeekTarget_Ground(ref craft, pdesc, ref relativePos, ref relativeRot, 0f);
            }
        }
        // Escort Player...
        else if (owner == -1)
        {
            // Dispatched but without a target. This is the same escort as the undispatched one,
            // but leaving the 100-unit leash ends the dispatch instead of just pausing.
            Player player = mecha.player;
            Vector3 playerLPos = playerPose.position;
            bool tooFar = (playerLPos - (Vector3)craft.pos).sqrMagnitude > 10000f;
            if (tooFar)
            {
                dispatch = false;
                mecha.groundCombatModule.moduleFleets[craft.port].inCommand = false;

                return;
            }

            if (tooFar == false && player.isAlive && player.movementState != EMovementState.Sail && player.planetId == craft.astroId)
            {
                float playerHeight = playerLPos.magnitude - planetRadius;
                float k = 15f;
                float k4 = 10f;
                float k2 = playerHeight + k;
                float height = (k2 + Mathf.Sqrt(Mathf.Max(0f, k2 * k2 - 4f * (playerHeight * k - k4)))) * 0.5f;

                if (height > 40f)
                    height = 40f;

                playerLPos = playerLPos.normalized * (planetRadius + height);
                Quaternion playerLRot = playerPose.rotation;
                VectorLF3 tarPos = (VectorLF3)(playerLRot * mecha.groundCombatModule.moduleFleetPoses[craft.port].position + playerLPos);

                SeekTarget_Ground(ref craft, pdesc, ref tarPos, ref playerLRot, 5f);
                craft.rot = playerLRot;
            }
        }
        // Escort turret...
        else if (owner > 0)
        {
            // Dispatched turret escort. The leash is 100 units here, compared with 60 units when
            // not dispatched.
            ref EntityData entityData = ref factory.entityPool[owner];
            if (entityData.battleBaseId > 0)
            {
                BattleBaseComponent battleBase = factory.defenseSystem.battleBases.buffer[entityData.battleBaseId];
                if (battleBase != null && battleBase.id == entityData.battleBaseId)
                {
                    CombatModuleComponent combatModule = battleBase.combatModule;
                    Vector3 turretLPos = battleBase.ejectPos;
                    // Measured from the eject position before the height clamp below.
                    bool tooFar = (turretLPos - (Vector3)craft.pos).sqrMagnitude > 10000f;
                    if (tooFar)
                    {
                        dispatch = false;
                        mecha.groundCombatModule.moduleFleets[craft.port].inCommand = false;

                        return;
                    }

                    if (tooFar == false && entityData.id == battleBase.entityId)
                    {
                        // Same clamp to planetRadius + 15 as in the undispatched turret escort.
                        float planetSafeHeight = planetRadius + 15f;
                        if (turretLPos.sqrMagnitude > planetSafeHeight * planetSafeHeight)
                            turretLPos = turretLPos.normalized * planetSafeHeight;
                        Quaternion playerLRot = entityData.rot;
                        VectorLF3 tarPos = (VectorLF3)(playerLRot * combatModule.moduleFleetPoses[0].position + turretLPos);

                        SeekTarget_Ground(ref craft, pdesc, ref tarPos, ref playerLRot, 5f);
                        craft.rot = playerLRot;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the anim state from the formation scale, then picks a goal: escort when not dispatched,
    /// or, when dispatched, an attack-unit check, an attack-position goal, an orbit goal or an
    /// escort. Each goal is made in the craft's astro frame and passed to SeekTarget_Space. The
    /// leash is 80000 units from the player.
    /// </summary>
    public void InternalUpdate_Space(ref CraftData craft, ref AnimData craftAnimData, PrefabDesc pdesc, SpaceSector sector, Mecha mecha)
    {
        // State 1 is the default, and it drops to 0 when the formation is squeezed below 0.4.
        craftAnimData.state = 0x1;

        Player player = mecha.player;
        // The scale is (height above the local planet or star surface) / 1000, clamped to the
        // range 0.2 to 1. A player 700 units above the surface gives 0.7, and state 0 starts below
        // a height of 400.
        float poseMult = CalculateFleetPoseScale(sector, ref player.uPosition);
        if (poseMult < 0.4f)
            craftAnimData.state = 0x0;

        if (!dispatch)
        {
            // Escort the player...
            ref VectorLF3 uPos = ref player.uPosition;
            // The player's universe pose is read by ref and turned into the craft's astro frame
            // below.
            ref Quaternion uRot = ref player.uRotation;

            int craftAstroId = craft.astroId;
            sector.InverseTransformToAstro_ref(craftAstroId, ref uPos, ref uRot, out var lPos, out var lRot);
            var posOffset = lPos - craft.pos;
            // Beyond 80000 units there is no escort. The velocity is zeroed but the position is
            // not changed in this call.
            if (posOffset.sqrMagnitude <= 80000f * 80000f)
            {
                // The slot offset shrinks with the scale, so the formation tightens as the player
                // nears the surface.
                VectorLF3 tarPos = (VectorLF3)(lRot * mecha.spaceCombatModule.moduleFleetPoses[craft.port].position * poseMult) + lPos;

                // The 50 is added to acceleration, not to speed. Using the player's velocity as
                // the target velocity lets the fleet keep pace with the player.
                SeekTarget_Space(ref craft, pdesc, ref tarPos, ref lRot, ref player.uVelocity, 50f);
            }
            else
            {
                craft.vel = Vector3.zero;
            }
        }
        else
        {
            if (target.id > 0 && target.type != ETargetType.None)
            {
                int craftAstroId = craft.astroId;
                sector.InverseTransformToAstro_ref(craftAstroId, ref player.uPosition, ref player.uRotation, out var lPos, out var lRot);
                var posOffset = lPos - craft.pos;
                // When dispatched, leaving the 80000-unit leash ends the dispatch and clears
                // inCommand on the mecha's space fleet.
                if (posOffset.sqrMagnitude > 80000f * 80000f)
                {
                    dispatch = false;
                    mecha.spaceCombatModule.moduleFleets[craft.port].inCommand = false;

                    return;
                }

                EnemyData[] enemyPool = sector.enemyPool;
                // The sector enemy pool is used here, not a factory pool.
                if (enemyPool[target.id].id == 0 || enemyPool[target.id].isInvincible)
                {
                    CancelOrder();
                }
            }
            else if (target.id == 0 && target.type != ETargetType.None)
            {
                int craftAstroId = craft.astroId;
                sector.InverseTransformToAstro_ref(craftAstroId, ref player.uPosition, ref player.uRotation, out var lPos, out var lRot);
                var posOffset = lPos - craft.pos;
                bool tooFar = posOffset.sqrMagnitude > 80000f * 80000f;
                if (tooFar)
                {
                    dispatch = false;
                    mecha.spaceCombatModule.moduleFleets[craft.port].inCommand = false;

                    return;
                }

                if (tooFar == false)
                {
                    VectorLF3 relativePos = default;
                    // The stored local offset is turned back by the player's current universe
                    // rotation, and then the player's position is added to it.
                    Maths.QRotateLF_ref(ref player.uRotation, ref targetPos, ref relativePos);
                    VectorLF3 relativePosition = relativePos + player.uPosition;
                    // The fleet faces along the offset direction, using the player's up.
                    Quaternion relativeRot = Quaternion.LookRotation((Vector3)relativePos.normalized, Maths.Up(player.uRotation));
                    // The slot offset is scaled by poseMult, the same way as in the escort
                    // branches.
                    relativePosition += (VectorLF3)(relativeRot * (mecha.spaceCombatModule.moduleFleetPoses[craft.port].position * poseMult));
                    // The finished universe pose is turned into the craft's astro frame before
                    // seeking.
                    sector.InverseTransformToAstro_ref(craftAstroId, ref relativePosition, ref relativeRot, out var lPosition, out var lRotation);

                    SeekTarget_Space(ref craft, pdesc, ref lPosition, ref lRotation, ref player.uVelocity, 50f);
                }
            }
            else if (target.id == 0 && target.type == ETargetType.None && target.astroId > 0)
            {
                // Orbit order. The goal is the orbited astro's own origin and rotation, seen from
                // the craft's frame.
                ref VectorLF3 plantePos = ref sector.galaxyAstros[target.astroId].uPos;
                ref Quaternion plantRot = ref sector.galaxyAstros[target.astroId].uRot;

                int craftAstroId = craft.astroId;
                sector.InverseTransformToAstro_ref(craftAstroId, ref plantePos, ref plantRot, out var lPos, out var lRot);

                VectorLF3 zeroVel = default;
                // Zero target velocity and no extra acceleration make the fleet come to rest at
                // that origin.
                SeekTarget_Space(ref craft, pdesc, ref lPos, ref lRot, ref zeroVel, 0f);
            }
            else if (owner == -1)
            {
                // Dispatched with no order at all: the fleet escorts the player, with the leash
                // ending the dispatch.
                int craftAstroId = craft.astroId;
                sector.InverseTransformToAstro_ref(craftAstroId, ref player.uPosition, ref player.uRotation, out var lPos, out var lRot);
                var posOffset = lPos - craft.pos;
                bool tooFar = posOffset.sqrMagnitude > 80000f * 80000f;
                if (tooFar)
                {
                    dispatch = false;
                    mecha.spaceCombatModule.moduleFleets[craft.port].inCommand = false;

                    return;
                }

                if (tooFar == false)
                {
                    // Same scaled slot offset as the undispatched escort.
                    VectorLF3 tarPos = (VectorLF3)(lRot * (mecha.spaceCombatModule.moduleFleetPoses[craft.port].position * poseMult)) + (VectorLF3)lPos;

                    SeekTarget_Space(ref craft, pdesc, ref tarPos, ref lRot, ref player.uVelocity, 50f);
                }
            }
        }
    }

    /// <summary>
    /// Returns true on one tick in every 60 in space or every 10 on the ground, with the fleet id
    /// as the phase. For example, id 25 on the ground fires on ticks 5, 15 and 25, and in space on
    /// ticks 25 and 85.
    /// </summary>
    public bool DeterminActiveEnemyUnits(bool isSpace, long time)
    {
        int offset = isSpace ? 60 : 10;
        return id % offset == time % offset;
    }

    /// <summary>
    /// Alerts every live ground base whose enemy entity is within fleetMaxActiveArea + 70 of the
    /// fleet craft. It passes fleetMaxActiveArea + 20 and 120 to UnderAttack. For example, an area
    /// of 100 gives a limit of 120 and a test range of 170.
    /// </summary>
    public void ActiveEnemyUnits_Ground(PlanetFactory factory, PrefabDesc pdesc)
    {
        // The fleet's position comes from the factory craft pool, not from a CraftData passed in.
        Vector3 pos = (Vector3)factory.craftPool[craftId].pos;
        float checkLeagueLimit = pdesc.fleetMaxActiveArea + 20;
        float sqrfrSensorRange = (checkLeagueLimit + 50) * (checkLeagueLimit + 50);
        EnemyData[] enemyPool = factory.enemyPool;
        DFGBaseComponent[] bases = factory.enemySystem.bases.buffer;
        int num = factory.enemySystem.bases.cursor;
        // Slot 0 is skipped, and a base counts only when its id equals its slot index.
        for (int i = 1; i < num; i++)
        {
            DFGBaseComponent dfgbaseComponent = bases[i];
            if (dfgbaseComponent != null && dfgbaseComponent.id == i)
            {
                // Distance is measured to the base's enemy entity, in float precision.
                bool flag = ((Vector3)enemyPool[dfgbaseComponent.enemyId].pos - pos).sqrMagnitude < sqrfrSensorRange;
                if (flag)
                {
                    dfgbaseComponent.UnderAttack(pos, checkLeagueLimit, 120);
                }
            }
        }
    }

    /// <summary>
    /// Alerts the dark-fog hives of the craft's star system that lie within fleetMaxActiveArea +
    /// 10000 of the fleet craft. It passes fleetMaxActiveArea + 5000 as the limit. A craft in the
    /// sector frame alerts nothing.
    /// </summary>
    public void ActiveEnemyUnits_Space(SpaceSector sector, PrefabDesc pdesc)
    {
        int astroId = sector.craftPool[craftId].astroId;
        if (astroId == 0)
        {
            return;
        }

        VectorLF3 lPos = sector.craftPool[craftId].pos;
        // The local position is turned into universe coordinates so it can be compared with the
        // hives' uPos.
        sector.TransformFromAstro_ref(astroId, out VectorLF3 pos, ref lPos);
        float checkLeagueLimit = pdesc.fleetMaxActiveArea + 5000;
        double sqrfrSensorRange = (double)(checkLeagueLimit + 5000) * (double)(checkLeagueLimit + 5000);

        // For example, astroId 305 gives star index 2, so dfHives[2] is used.
        int starIndex = astroId / 100 - 1;
        // Ids that map outside the hive array return without alerting anything.
        if (starIndex < 0 || starIndex >= sector.dfHives.Length)
        {
            return;
        }

        DFHiveSystem dfhiveSystem = sector.dfHives[starIndex];
        AstroData[] astros = sector.astros;
        // The hives of one star form a list linked through nextSibling, and every hive in it is
        // tested.
        while (dfhiveSystem != null)
        {
            // Hive astro ids are offset by 1000000 in the astros array. For example, hive astro
            // 1000012 reads astros[12].
            bool flag = (astros[dfhiveSystem.hiveAstroId - 1000000].uPos - pos).sqrMagnitude < sqrfrSensorRange;
            if (flag)
            {
                dfhiveSystem.UnderAttack(ref pos, checkLeagueLimit);
            }

            dfhiveSystem = dfhiveSystem.nextSibling;
        }
    }

    /// <summary>
    /// Takes one 1/60 s steering step toward a fixed ground point. The velocity change is capped by
    /// the scaled acceleration, the motion is eased near arrival, and radial velocity that runs
    /// against the needed height change is removed. The position is then integrated, snapped or
    /// blended onto the goal when close, and the rotation is turned toward the velocity or onto
    /// tar_rot.
    /// </summary>
    public void SeekTarget_Ground(ref CraftData craft, PrefabDesc pdesc, ref VectorLF3 tar_pos, ref Quaternion tar_rot, float extraMaxMovementSpeed = 0f)
    {
        VectorLF3 targetPos = tar_pos;
        Quaternion targetRot = tar_rot;
        // Because this is zero, the lead and blend terms that use it drop out, and the goal is a
        // point at rest.
        Vector3 targetVel = new Vector3(0, 0, 0); // Stationary relative to the ground craft origin.
        float maxMovementSpeed      = pdesc.fleetMaxMovementSpeed      + extraMaxMovementSpeed;
        float maxMovementAccelation = pdesc.fleetMaxMovementAcceleration;

        ref VectorLF3             position     = ref craft.pos;
        ref Quaternion            rotation     = ref craft.rot;
        ref Vector3               velocity     = ref craft.vel;

        Vector3 vector = new Vector3((float)(targetPos.x - position.x), (float)(targetPos.y - position.y), (float)(targetPos.z - position.z));

        // Computed as a float, so the position gap loses precision at large coordinates.
        float mag = (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
        float vel = velocity.magnitude;
        // The speed used for the time estimate never falls below 2. For example, a gap of 10 units
        // at speed 1 gives an estimated arrival time of 5 s.
        float minSpeed = vel > 2f ? vel : 2f;
        float arrivalTime = mag / minSpeed;
        // Subtracts one frame from the estimate and clamps the result at 0 s.
        float arrivalTimeFactor = (arrivalTime - 0.0166666675f);
        if (arrivalTimeFactor < 0f)
            arrivalTimeFactor = 0f;
        float velUsage = (arrivalTimeFactor > 1f ? 1f : arrivalTimeFactor) * 0.3f;

        // With the zero target velocity, vector2 equals the goal position.
        Vector3 vector2 = new Vector3((float)targetPos.x - targetVel.x * velUsage, (float)targetPos.y - targetVel.y * velUsage, (float)targetPos.z - targetVel.z * velUsage);
        Vector3 vector3 = new Vector3(vector2.x - (float)position.x, vector2.y - (float)position.y, vector2.z - (float)position.z);
        float mag2 = (float)Math.Sqrt(vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z);
        // At exactly zero distance the direction stays zero instead of dividing by zero.
        if (mag2 > 0f)
        {
            vector3.x /= mag2;
            vector3.y /= mag2;
            vector3.z /= mag2;
        }

        // The time estimate is clamped to the range 2 to 6 and halved, which gives a divisor from
        // 1 to 3. For example, 4 s halves the acceleration, and 6 s or more cuts it to a third.
        float x2 = arrivalTimeFactor > 2f ? arrivalTimeFactor > 6f ? 6f : arrivalTimeFactor : 2f;
        x2 /= 2f;
        maxMovementAccelation /= x2;
        float m = 0f;

        // When the estimate is at or below 0.01 s, the velocity is set straight to the target
        // velocity.
        float dampX = (arrivalTimeFactor / 0.5f - 0.02f);
        if (dampX <= 0f)
        {
            velocity.x = targetVel.x;
            velocity.y = targetVel.y;
            velocity.z = targetVel.z;
        }
        else
        {
            // The wanted velocity is full speed toward the goal. Under 0.51 s out, it is blended
            // toward the target velocity by dampX.
            Vector3 vector4 = new Vector3(vector3.x * maxMovementSpeed, vector3.y * maxMovementSpeed, vector3.z * maxMovementSpeed);
            if (dampX < 1f)
            {
                float fd = 1f - dampX;
                vector4.x = vector4.x * dampX + targetVel.x * fd;
                vector4.y = vector4.y * dampX + targetVel.y * fd;
                vector4.z = vector4.z * dampX + targetVel.z * fd;
            }
            Vector3 vector5 = new Vector3(vector4.x - velocity.x, vector4.y - velocity.y, vector4.z - velocity.z);
            m = (float)Math.Sqrt(vector5.x * vector5.x + vector5.y * vector5.y + vector5.z * vector5.z);
            // The velocity change per step is capped at acceleration × 1/60. For example, an
            // acceleration of 60 allows at most 1 unit/s per step.
            float accelerationRatio = m / (maxMovementAccelation * 0.0166666675f);
            if (accelerationRatio > 1f)
            {
                vector5.x /= accelerationRatio;
                vector5.y /= accelerationRatio;
                vector5.z /= accelerationRatio;
            }
            velocity.x += vector5.x;
            velocity.y += vector5.y;
            velocity.z += vector5.z;

            // Radial correction starts when the goal is more than 2 units away, and reaches full
            // strength at 17 units.
            float dampY = (mag2 - 2f) / 15f;
            if (dampY > 0f)
            {
                float x13 = (float)(position.x * position.x + position.y * position.y + position.z * position.z);
                // A positive value means the goal is farther from the planet centre than the
                // craft, and a negative value means it is closer.
                float y13 = (float)(vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z) - x13;
                float sqrt = (float)Math.Sqrt(x13);
                Vector3 norPos = new Vector3((float)position.x / sqrt, (float)position.y / sqrt, (float)position.z / sqrt);

                float proj = velocity.x * norPos.x + velocity.y * norPos.y + velocity.z * norPos.z;
                // The correction applies when the radial velocity points against the needed height
                // change. For example, at a gap of 9.5 units, dampY is 0.5, so a quarter of that
                // wrong-way radial speed is removed.
                if (proj * y13 < 0f)
                {
                    if (dampY >= 1f)
                    {
                        velocity.x -= norPos.x * proj;
                        velocity.y -= norPos.y * proj;
                        velocity.z -= norPos.z * proj;
                    }
                    else
                    {
                        dampY *= dampY;
                        proj *= dampY;
                        velocity.x -= norPos.x * proj;
                        velocity.y -= norPos.y * proj;
                        velocity.z -= norPos.z * proj;
                    }
                }
            }
        }

        // The position is integrated with the new velocity over one 1/60 s step.
        position.x += velocity.x * kDeltaTime;
        position.y += velocity.y * kDeltaTime;
        position.z += velocity.z * kDeltaTime;

        // Adds the time still needed to reach the wanted velocity, so the position snap below only
        // happens when the craft is both close and nearly at the wanted speed.
        float t3 = arrivalTimeFactor + m / maxMovementAccelation;
        float dampZ = (t3 / 0.15f - 0.04f);
        // The position is blended when t3 is under about 0.156 s, and set to the goal when t3 is
        // at or below 0.006 s.
        if (dampZ < 1f)
        {
            if (dampZ <= 0f)
            {
                position.x = targetPos.x;
                position.y = targetPos.y;
                position.z = targetPos.z;
            }
            else
            {
                float fd2 = 1f - dampZ;
                // dampZ is the weight kept on the integrated position, and the rest goes to the
                // goal.
                position.x = position.x * dampZ + targetPos.x * fd2;
                position.y = position.y * dampZ + targetPos.y * fd2;
                position.z = position.z * dampZ + targetPos.z * fd2;
            }
        }

        // The rotation is set to tar_rot when t3 is at or below 0.026 s, and eased toward it when
        // t3 is under 0.676 s.
        float dampW = (t3 / 0.65f - 0.04f); 
        if (dampW <= 0f)
        {
            rotation = targetRot;
            return;
        }
        // A squared speed above 0.01 means faster than 0.1 unit/s. Each such step turns the craft
        // 10% toward facing its velocity, with up pointing out from the planet centre.
        if (velocity.x * velocity.x + velocity.y * velocity.y + velocity.z * velocity.z > 0.01f)
        {
            Quaternion b = Quaternion.LookRotation(velocity, (Vector3)position);
            rotation = Quaternion.Slerp(rotation, b, 0.1f);
        }
        if (dampW < 1f)
        {
            // The weight is dampW squared. For example, dampW 0.5 keeps the result 25% of the way
            // from tar_rot toward the current rotation.
            rotation = Quaternion.Slerp(targetRot, rotation, dampW * dampW);
        }
    }

    /// <summary>
    /// Takes one arrive-style steering step. The requested acceleration comes from Arrive, aimed at
    /// the goal or at a point ahead of the goal along its velocity. The step is capped by
    /// acceleration and speed, and the rotation turns toward tar_rot at a fixed rate. The method
    /// works on copies and writes pos, rot and vel back at the end.
    /// </summary>
    public void SeekTarget_Space(ref CraftData craft, PrefabDesc pdesc, ref VectorLF3 tar_pos, ref Quaternion tar_rot, ref VectorLF3 tar_vel, float extraMaxMovementAcc = 0f)
    {
        VectorLF3 targetPos = tar_pos;
        Quaternion targetRot = tar_rot;
        Vector3 targetVel = (Vector3)tar_vel;
        // Speed always gets an extra 500, while the optional parameter adds to acceleration.
        float maxMovementSpeed = pdesc.fleetMaxMovementSpeed + 500f;
        float maxMovementAccelation = pdesc.fleetMaxMovementAcceleration + extraMaxMovementAcc;
        // Used with RotateTowards, so it is degrees per second. Each step turns at most this value
        // divided by 60.
        float maxRotationSpeed = pdesc.fleetMaxRotateAcceleration;
        float sqrMaxMovementAccelation = maxMovementAccelation * maxMovementAccelation;
        float sqrMaxMovementSpeed = maxMovementSpeed * maxMovementSpeed;
        VectorLF3 cPos = craft.pos;
        Quaternion cRot = craft.rot;
        Vector3 cVel = craft.vel;

        Vector3 vector = new Vector3((float)(targetPos.x - cPos.x), (float)(targetPos.y - cPos.y), (float)(targetPos.z - cPos.z));
        float mag = (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);

        float t = 0.0166666675f; // 60FPS
        float maintainDist = 0.1f;
        if (maintainDist < 0.1f) maintainDist = 0.1f;
        // Within 0.1 units of the goal, the velocity is set straight to the target velocity
        // instead of steering.
        if (mag > maintainDist)
        {
            Vector3 forward      = Maths.Forward(cRot);
            // The dot product of the two forward vectors. A value below -0.95 means the goal faces
            // more than about 162° away from the fleet's heading.
            float   direction    = Vector3.Dot(Maths.Forward(targetRot), forward);

            Vector3 vector3;
            // When the goal is ahead and faces back toward the fleet, the fleet arrives at the
            // goal itself rather than at a point ahead of it.
            if (Vector3.Dot(vector, forward) > 0f && direction < -0.95f)
            {
                vector3 = this.Arrive(ref targetPos, ref craft, ref targetVel, maxMovementSpeed);
            }
            else
            {
                Vector3 vel = targetVel;
                // The lead time is the distance divided by the sum of the two speeds. For example,
                // 6000 units at a max speed of 1500 with a target speed of 500 gives 3 s, so the
                // fleet aims 1500 units along the target's velocity.
                float arriveMult = vector.magnitude / (maxMovementSpeed + vel.magnitude);
                VectorLF3 pos = targetPos + (VectorLF3)vel * (double)arriveMult;
                vector3 = this.Arrive(ref pos, ref craft, ref targetVel, maxMovementSpeed);
            }

            // The steering from Arrive is clamped to the acceleration limit here.
            if (vector3.sqrMagnitude > sqrMaxMovementAccelation)
            {
                vector3 = vector3.normalized * maxMovementAccelation;
            }
            // The capped acceleration is applied for one 1/60 s step.
            cVel += vector3 * t;
        }
        else
        {
            cVel = targetVel;
        }

        // The speed is clamped after steering, and also after the velocity is set directly.
        if (cVel.sqrMagnitude > sqrMaxMovementSpeed)
        {
            cVel = cVel.normalized * maxMovementSpeed;
        }

        // The rotation turns on its own toward tar_rot, whatever direction the craft is moving.
        cRot = Quaternion.RotateTowards(cRot, targetRot, t * maxRotationSpeed);
        // Position is integrated in double precision from the new velocity.
        cPos.x += (double)cVel.x * t;
        cPos.y += (double)cVel.y * t;
        cPos.z += (double)cVel.z * t;

        craft.pos = cPos;
        craft.rot = cRot;
        craft.vel = cVel;
    }

    /// <summary>
    /// Spawn pose for one unit: its form offset from the centroid of the active slots, rotated by
    /// the fleet rotation. When dispatched, the unit's rotation is also turned by the slot's form
    /// rotation, and a vertical bob is added.
    /// </summary>
    public void GetUnitPort_Ground(long gameTick, Mecha mecha, ref CraftData fleetCraft, ref CraftData unitCraft, ref VectorLF3 pos, ref Quaternion rot, PlanetFactory factory, ref CombatUpgradeData combatUpgradeData)
    {
        // The slot index of the unit being placed comes from unitCraft.port; fleetCraft.port
        // selects the module fleet. The centroid is averaged over the first
        // min(groundFleetPortCount, fighters.Length) slots.
        int port = unitCraft.port; // i

        // Hold the fleets and move them along side the owner...
        // We need to align all the ships to track horizontally and vertically
        // by adjusting the north, east, south and west formation...
        if (!dispatch) 
        {
            // Escort Player...
            if (owner == -1)
            {
                // This is capped by the fighters array length below, so a higher upgrade count
                // cannot read past the array.
                int fleetPortCount = combatUpgradeData.groundFleetPortCount;

                Vector3 fleetPortFormCenterPos = default;
                ModuleFleet[] moduleFleets = mecha.groundCombatModule.moduleFleets;
                // This locks the moduleFleets array. When called from AssembleUnits_Ground, the
                // caller already holds the lock on the fighters array.
                lock (moduleFleets)
                {
                    ModuleFighter[] fighters = moduleFleets[fleetCraft.port].fighters;
                    fleetPortCount = fleetPortCount < fighters.Length ? fleetPortCount : fighters.Length;
                    for (int j = 0; j < fleetPortCount; j++)
                    {
                        // For example, slots at x = -3, -1, 1 and 3 average to 0, so slot 3 is
                        // offset by +3.
                        fleetPortFormCenterPos += fighters[j].formDesc.formPos;
                    }
                    fleetPortFormCenterPos.x /= fleetPortCount;
                    fleetPortFormCenterPos.y /= fleetPortCount;
                    fleetPortFormCenterPos.z /= fleetPortCount;

                    // Reset the origin of the fleets to the center of the fleet...
                    Vector3 unitOffset = fighters[port].formDesc.formPos - fleetPortFormCenterPos;
                    // The slot offset is turned by the fleet craft's rotation, and the fleet
                    // position is added on the next step out of the lock.
                    RotateVector(ref unitOffset, ref fleetCraft.rot, out pos);
                }
                pos += fleetCraft.pos;

                // When not dispatched, every unit takes the fleet's rotation unchanged.
                rot = fleetCraft.rot;
            }
            // Escort turret...
            else if (owner > 0)
            {
                int fleetPortCount = combatUpgradeData.groundFleetPortCount;

                Vector3 fleetPortFormCenterPos = default;
                ref EntityData entityData = ref factory.entityPool[owner];
                // For entity owners, the combat module is found through the entity's
                // combatModuleId, and the fleet's port selects which module fleet to use.
                CombatModuleComponent combatModule = factory.combatGroundSystem.combatModules.buffer[entityData.combatModuleId];
                ModuleFighter[] fighters = combatModule.moduleFleets[fleetCraft.port].fighters;
                fleetPortCount = fleetPortCount < fighters.Length ? fleetPortCount : fighters.Length;
                for (int j = 0; j < fleetPortCount; j++)
                {
                    fleetPortFormCenterPos += fighters[j].formDesc.formPos;
                }
                fleetPortFormCenterPos.x /= fleetPortCount;
                fleetPortFormCenterPos.y /= fleetPortCount;
                fleetPortFormCenterPos.z /= fleetPortCount;

                // Reset the origin of the fleets to the center of the fleet...
                Vector3 unitOffset = fighters[port].formDesc.formPos - fleetPortFormCenterPos;
                RotateVector(ref unitOffset, ref fleetCraft.rot, out pos);

                pos += fleetCraft.pos;
                rot = fleetCraft.rot;
            }
        }
        else
        {
            // Escort Player...
            if (owner == -1)
            {
                int fleetPortCount = combatUpgradeData.groundFleetPortCount;

                Vector3 fleetPortFormCenterPos = default;
                ModuleFleet[] moduleFleets = mecha.groundCombatModule.moduleFleets;
                lock (moduleFleets)
                {
                    ModuleFighter[] fighters = moduleFleets[fleetCraft.port].fighters;
                    fleetPortCount = fleetPortCount < fighters.Length ? fleetPortCount : fighters.Length;
                    for (int j = 0; j < fleetPortCount; j++)
                    {
                        fleetPortFormCenterPos += fighters[j].formDesc.formPos;
                    }
                    fleetPortFormCenterPos.x /= fleetPortCount;
                    fleetPortFormCenterPos.y /= fleetPortCount;
                    fleetPortFormCenterPos.z /= fleetPortCount;

                    // Reset the origin of the fleets to the center of the fleet...
                    Vector3 unitOffset = fighters[port].formDesc.formPos - fleetPortFormCenterPos;
                    RotateVector(ref unitOffset, ref fleetCraft.rot, out pos);
                    // When dispatched, the slot's own formRot is applied after the fleet rotation.
                    rot = fleetCraft.rot * fighters[port].formDesc.formRot;
                }

                pos += fleetCraft.pos;

                // Ports above 5 swap with their pair partner (6 with 7, 8 with 9), which swaps
                // which of the two takes the odd phase below.
                if (port > 5)
                {
                    if (port % 2 == 0)
                    {
                        port += 1;
                    }
                    else
                    {
                        port -= 1;
                    }
                }

                int port2 = port % 2;
                int port3 = port / 2;
                // The phase is the tick plus 20 per pair plus 120 for odd ports, taken over a
                // 240-tick cycle. For example, port 3 at tick 100 gives (100 + 20 + 120) % 240 =
                // 0.
                int port4 = (int)((gameTick + 20 * port3 + port2 * 120) % 240);
                // The first half of the cycle takes the falling branch and the second half takes
                // the rising branch.
                int num = (port4 < 120) ? -1 : 1;
                port4 = ((port4 < 120) ? port4 : (port4 - 120));
                // This rises smoothly from 0 to 1 over each 120-tick half.
                float num2 = (Mathf.Cos((port4 / 120f + 1f) * 3.1415927f) / 2f + 0.5f);
                // h goes from +0.5 down to -0.5 and back up to +0.5 over 240 ticks. At phase 0 it
                // is +0.5, and at phase 60 it is 0. The two ports of a pair are 120 ticks apart,
                // so they bob in opposite directions.
                float h = (num == -1) ? (-num2 + 0.5f) : (num2 - 0.5f);
                // The bob is applied along the position's own direction, which is radial from the
                // planet centre in this frame.
                pos += pos.normalized * h;
            }
            // Escort turret...
            else if (owner > 0)
            {
                // Same as the player branch, but it takes the fighters from the entity's combat
                // module and uses no lock.
                int fleetPortCount = combatUpgradeData.groundFleetPortCount;

                Vector3 fleetPortFormCenterPos = default;
                ref EntityData entityData = ref factory.entityPool[owner];
                CombatModuleComponent combatModule = factory.combatGroundSystem.combatModules.buffer[entityData.combatModuleId];
                ModuleFighter[] fighters = combatModule.moduleFleets[fleetCraft.port].fighters;
                fleetPortCount = fleetPortCount < fighters.Length ? fleetPortCount : fighters.Length;
                for (int j = 0; j < fleetPortCount; j++)
                {
                    fleetPortFormCenterPos += fighters[j].formDesc.formPos;
                }
                fleetPortFormCenterPos.x /= fleetPortCount;
                fleetPortFormCenterPos.y /= fleetPortCount;
                fleetPortFormCenterPos.z /= fleetPortCount;

                // Reset the origin of the fleets to the center of the fleet...
                Vector3 unitOffset = fighters[port].formDesc.formPos - fleetPortFormCenterPos;
                RotateVector(ref unitOffset, ref fleetCraft.rot, out pos);
                rot = fleetCraft.rot * fighters[port].formDesc.formRot;

                pos += fleetCraft.pos;

                if (port > 5)
                {
                    if (port % 2 == 0)
                    {
                        port += 1;
                    }
                    else
                    {
                        port -= 1;
                    }
                }

                int port2 = port % 2;
                int port3 = port / 2;
                int port4 = (int)((gameTick + 20 * port3 + port2 * 120) % 240);
                int num = (port4 < 120) ? -1 : 1;
                port4 = ((port4 < 120) ? port4 : (port4 - 120));
                float num2 = (Mathf.Cos((port4 / 120f + 1f) * 3.1415927f) / 2f + 0.5f);
                float h = (num == -1) ? (-num2 + 0.5f) : (num2 - 0.5f);
                pos += pos.normalized * h;
            }
        }
    }

    /// <summary>
    /// Player only. The fleet pose is brought into the unit's frame, then the formation offset
    /// turned by the fleet rotation is added. The unit's rotation is the fleet rotation times the
    /// slot's formRot, and its velocity is the fleet's velocity.
    /// </summary>
    public void GetUnitPort_Space(Mecha mecha, ref CraftData fleetCraft, ref CraftData unitCraft, ref VectorLF3 pos, ref Quaternion rot, ref Vector3 vel, ref CombatUpgradeData combatUpgradeData)
    {
        // Player...
        if (owner == -1)
        {
            int port = unitCraft.port; // i

            int fleetAstroId = fleetCraft.astroId;
            int craftAstroId = unitCraft.astroId;
            // The space sector is reached through the player controller's game data instead of
            // being passed in.
            SpaceSector spaceSector = mecha.player.controller.gameData.spaceSector;

            VectorLF3 lPos;
            Quaternion lRot;
            VectorLF3 fleetVel;
            // The frames differ, so the fleet pose has to be converted before the unit's offset
            // can be added.
            if (fleetAstroId != craftAstroId)
            {
                // Velocity is copied without any frame change in every branch.
                fleetVel = (VectorLF3)fleetCraft.vel;
                if (fleetAstroId == 0)
                {
                    // The fleet is in the sector frame, so only the inverse transform into the
                    // unit's astro frame is needed.
                    spaceSector.InverseTransformToAstro_ref(craftAstroId, ref fleetCraft.pos, ref fleetCraft.rot, out lPos, out lRot);
                }
                else if (craftAstroId == 0)
                {
                    // The unit is in the sector frame, so the fleet pose is only taken out of its
                    // astro frame.
                    spaceSector.TransformFromAstro_ref(fleetAstroId, out lPos, out lRot, ref fleetCraft.pos, ref fleetCraft.rot);
                }
                else
                {
                    // Both are in different astro frames, so the conversion goes through universe
                    // coordinates.
                    spaceSector.TransformFromAstro_ref(fleetAstroId, out var lPos2, out var lRot2, ref fleetCraft.pos, ref fleetCraft.rot);
                    spaceSector.InverseTransformToAstro_ref(craftAstroId, ref lPos2, ref lRot2, out lPos, out lRot);
                }
            }
            else
            {
                fleetVel = (VectorLF3)fleetCraft.vel;
                lPos = fleetCraft.pos;
                lRot = fleetCraft.rot;
            }

            // As on the ground, the centroid is taken over the first min(spaceFleetPortCount,
            // fighters.Length) slots.
            int fleetPortCount = combatUpgradeData.spaceFleetPortCount;
            Vector3 fleetPortFormCenterPos = default;
            ModuleFleet[] moduleFleets = mecha.spaceCombatModule.moduleFleets;
            lock (moduleFleets)
            {
                ModuleFighter[] fighters = moduleFleets[fleetCraft.port].fighters;
                fleetPortCount = fleetPortCount < fighters.Length ? fleetPortCount : fighters.Length;
                for (int j = 0; j < fleetPortCount; j++)
                {
                    fleetPortFormCenterPos += fighters[j].formDesc.formPos;
                }
                fleetPortFormCenterPos.x /= fleetPortCount;
                fleetPortFormCenterPos.y /= fleetPortCount;
                fleetPortFormCenterPos.z /= fleetPortCount;

                // Reset the origin of the fleets to the center of the fleet...
                Vector3 unitOffset = fighters[port].formDesc.formPos - fleetPortFormCenterPos;
                RotateVector(ref unitOffset, ref lRot, out pos);

                // formRot is multiplied in after the offset is turned, so the offset uses the
                // plain fleet rotation.
                lRot *= fighters[port].formDesc.formRot;
            }
            pos += lPos;
            rot = lRot;
            vel = (Vector3)fleetVel;
        }
    }

    /// <summary>
    /// Player only. Returns a slot's position in the mecha's module frame: the centroid-relative
    /// offset is turned by the module fleet pose's rotation and that pose's position is added. The
    /// fleet craft's own pose is not used.
    /// </summary>
    public void GetUnitFormOffset_Space(int unitPort, Mecha mecha, ref CraftData fleetCraft, ref Vector3 pos, ref CombatUpgradeData combatUpgradeData)
    {
        if (owner == -1)
        {
            int fleetPortCount = combatUpgradeData.spaceFleetPortCount;
            Vector3 fleetPortFormCenterPos = default;
            CombatModuleComponent combatModule = mecha.spaceCombatModule;
            ModuleFleet[] moduleFleets = combatModule.moduleFleets;
            lock (moduleFleets)
            {
                ModuleFighter[] fighters = moduleFleets[fleetCraft.port].fighters;
                fleetPortCount = fleetPortCount < fighters.Length ? fleetPortCount : fighters.Length;
                for (int j = 0; j < fleetPortCount; j++)
                {
                    fleetPortFormCenterPos += fighters[j].formDesc.formPos;
                }
                fleetPortFormCenterPos.x /= fleetPortCount;
                fleetPortFormCenterPos.y /= fleetPortCount;
                fleetPortFormCenterPos.z /= fleetPortCount;

                // Reset the origin of the fleets to the center of the fleet...
                Vector3 unitOffset = fighters[unitPort].formDesc.formPos - fleetPortFormCenterPos;
                // Here the rotation and position come from moduleFleetPoses, not from fleetCraft,
                // so the result does not depend on where the fleet craft is.
                RotateVector(ref unitOffset, ref combatModule.moduleFleetPoses[fleetCraft.port].rotation, out pos);
                pos += combatModule.moduleFleetPoses[fleetCraft.port].position;
            }
        }
    }
    
    /// <summary>
    /// Player only. Places a unit on a circular orbit in the astro's local frame. The ring's tilt
    /// and altitude come from ownerPort / 2, and its angle comes from the slot's share of the ring
    /// plus an orbital phase that advances with gameTick. A star of radius kOrbitRange or more gets
    /// one shared ring for all module fleets.
    /// </summary>
    public void GetUnitOrbitingAstroPose(SpaceSector sector, Mecha mecha, int astroId, int ownerPort, int port, long gameTick, ref VectorLF3 lpos, ref Quaternion lrot, ref CombatUpgradeData combatUpgradeData)
    {
        if (owner == -1)
        {
            ref AstroData astroData = ref sector.galaxyAstros[astroId];

            // The radius is taken from the galaxy astro data in universe units.
            float radius  = astroData.uRadius;
            Vector3 astroFleetUp      = Maths.Up(Quaternion.identity);
            Vector3 astroFleetRight   = Maths.Right(Quaternion.identity);
            VectorLF3 astroFleetLPos  = VectorLF3.zero;
            Quaternion astroFleetLRot = Quaternion.identity;

            // Moon or Star...
            int orbitingIndex = ownerPort / 2;
            // Each pair of ports gets its own ring, tilted 45° more than the last: 0°, 45°, 90°
            // and 135° for ring indexes 0 to 3.
            float orbitingAngle = orbitingIndex * 45;
            float altitude = 0f;
            bool orbitingStar = false;
            // Ids divisible by 100 take the star branch, as in DetermineOrbitingAstro.
            if (astroId % 100 == 0)
            {
                // Small star: rings sit at radius +200, +300, +500 and +400 for ring indexes 0 to
                // 3. Any higher index leaves the altitude at 0, which places the unit at the
                // origin.
                if (astroData.uRadius < kOrbitRange)
                {
                    if (orbitingIndex == 0 || orbitingIndex == 1)
                    {
                        altitude = radius + 200f + 100f * orbitingIndex;
                    }
                    else if (orbitingIndex == 2)
                    {
                        altitude = radius + 200f + 100f * (orbitingIndex + 1);
                    }
                    else if (orbitingIndex == 3)
                    {
                        altitude = radius + 200f + 100f * (orbitingIndex - 1);
                    }
                }
                else
                {
                    //the star itself
                    orbitingStar = true;
                    // A large star uses a single untilted ring at radius + kOrbitRange for all
                    // ports.
                    orbitingIndex = 0;
                    orbitingAngle = 0f;
                    altitude = astroData.uRadius + kOrbitRange;
                }
            }
            // Planet...
            else
            {
                // Planet: rings sit at radius +100, +150, +250 and +200 for ring indexes 0 to 3,
                // and any higher index leaves the altitude at 0.
                if (orbitingIndex == 0 || orbitingIndex == 1)
                {
                    altitude = radius + 100f + 50f * orbitingIndex;
                }
                else if (orbitingIndex == 2)
                {
                    altitude = radius + 100f + 50f * (orbitingIndex + 1);
                }
                else if (orbitingIndex == 3)
                {
                    altitude = radius + 100f + 50f * (orbitingIndex - 1);
                }
            }

            // Formula from StarSimulator...
            double pi = Math.PI;
            // T = sqrt(4π²a³ / C), with C the given constant. For example, an altitude of 1000
            // gives about 137.8 s per orbit, which is about 2.61° per second.
            double orbitalPeriod = Math.Sqrt(4.0 * pi * pi * (double)altitude * altitude * altitude / 2.0795216038198476E+06);
            double angularVelocity = 360.0 / orbitalPeriod; // deg per sec

            // The ring's start point lies altitude units along the identity right axis from the
            // astro origin.
            VectorLF3 lineStart = astroFleetLPos + (VectorLF3)astroFleetRight * altitude;
            // The ring's axis is the up vector tilted about the right axis by the ring angle.
            // Units turn around this axis.
            Vector3 targetPlane = Quaternion.AngleAxis(orbitingAngle, astroFleetRight) * astroFleetUp;

            // Capped per fleet by each fighters array length.
            int maxPortCount = combatUpgradeData.spaceFleetPortCount;
            ModuleFleet[] moduleFleets = mecha.spaceCombatModule.moduleFleets;
            lock (moduleFleets)
            {
                // Planet or small-star ring, shared by a port and its pair partner.
                if (!orbitingStar)
                {
                    ModuleFighter[] fightersTW = moduleFleets[ownerPort].fighters;
                    int tw = maxPortCount < fightersTW.Length ? maxPortCount : fightersTW.Length;

                    // Odd ports are the back member of their pair and take the angles after the
                    // partner's units.
                    bool backPortID = ownerPort % 2 != 0;

                    int ownerPortX = backPortID ? ownerPort - 1 : ownerPort + 1;
                    ModuleFighter[] fightersTX = moduleFleets[ownerPortX].fighters;
                    int tx = maxPortCount < fightersTX.Length ? maxPortCount : fightersTX.Length;

                    // The ring holds both fleets' slots. For example, 8 + 8 gives 16 positions
                    // 22.5° apart, and slot 3 of the odd port sits at index 11, which is 247.5°
                    // plus the orbital phase.
                    maxPortCount = tw + tx;
                    // The orbital phase is taken modulo 360 in double precision before it is cast
                    // to float.
                    float angle = 360.0f / maxPortCount * (backPortID ? port + tx : port) + (float)(angularVelocity * (double)gameTick * kDeltaTime % 360.0);

                    // Rotating the start point about the ring axis gives the unit's position on
                    // the ring.
                    lpos = (VectorLF3)(Quaternion.AngleAxis(angle, targetPlane) * (Vector3)lineStart);
                    Vector3 targetRot = (Vector3)lpos.normalized;
                    Vector3 uCrossRelativePos = Vector3.Cross(targetPlane, targetRot);
                    // The unit faces along the orbit tangent, with up pointing out from the astro.
                    lrot = Quaternion.LookRotation(uCrossRelativePos, targetRot);
                    return;
                }
                // Star ring: a unit's index is the sum of slot counts of all lower module fleets,
                // plus its own slot.
                int startPort = 0;
                int totalPortCount = 0;
                for (int j = 0; j < moduleFleets.Length; j++)
                {
                    ModuleFighter[] fighters = moduleFleets[j].fighters;
                    int fleetPortCount = maxPortCount < fighters.Length ? maxPortCount : fighters.Length;

                    totalPortCount += fleetPortCount;

                    //if start point is at TW
                    if (ownerPort == j)
                    {
                        // For example, three fleets of 4 slots each give 12 positions. Fleet 1,
                        // slot 2 gets index 6, which is 180° plus the phase.
                        startPort += port;
                    }
                    //if start point is at other ports, directly add total port counts if the other ports count < maxPortCount, otherwise add max count
                    else if (ownerPort > j)
                    {
                        // Lower-numbered fleets add their full capped count, while higher-numbered
                        // ones only add to the total.
                        startPort += fleetPortCount;
                    }
                }

                float angle2 = 360.0f / totalPortCount * startPort + (float)(angularVelocity * (double)gameTick * kDeltaTime % 360.0);
                lpos = (VectorLF3)(Quaternion.AngleAxis(angle2, targetPlane) * (Vector3)lineStart);
                Vector3 targetRot2 = (Vector3)lpos.normalized;
                Vector3 uCrossRelativePos2 = Vector3.Cross(targetPlane, targetRot2);
                lrot = Quaternion.LookRotation(uCrossRelativePos2, targetRot2);
            }
        }
    }

    /// <summary>
    /// Type Enemy with id 0 is the pattern InternalUpdate_Ground and InternalUpdate_Space read as
    /// an attack-position order. For a player owner, the target is stored as an offset from the
    /// player in the player's local frame; other owners leave targetPos unchanged.
    /// </summary>
    public void GiveAttackPosOrder(ref VectorLF3 playerPos, ref Quaternion playerRot, VectorLF3 targetPos, bool isSpace)
    {
        target.type = ETargetType.Enemy;
        target.id = 0;
        target.astroId = 0;
        if (owner == -1)
        {
            // In space the raw offset is used. On the ground the target is first moved onto the
            // sphere of the player's radius, so a player at radius 210 and a target at radius 200
            // give a target scaled out to 210 along its own direction.
            this.targetPos = isSpace ? targetPos - playerPos : targetPos.normalized * playerPos.magnitude - playerPos;
            // The inverse rotation writes back into the same field, which lets the update methods
            // rotate it forward by the player's rotation at that time.
            Maths.QInvRotateLF_ref(ref playerRot, ref this.targetPos, ref this.targetPos);
        }
        dispatch = true;
    }

    /// <summary>
    /// An id above 0 with a type other than None selects the attack-unit branches in both update
    /// methods. targetPos is cleared because those branches do not read it.
    /// </summary>
    public void GiveAttackTargetOrder(ref SkillTarget attackTarget)
    {
        target.type = attackTarget.type;
        target.id = attackTarget.id;
        target.astroId = attackTarget.astroId;
        targetPos = default;
        dispatch = true;
    }

    /// <summary>
    /// The None / 0 / astroId pattern is what DetermineOrbitingAstro and the orbit branch of
    /// InternalUpdate_Space look for. An id of 0 here leaves no orbit order.
    /// </summary>
    public void GiveOrbitingAstroOrder(int orbitingAstroId)
    {
        target.type = ETargetType.None;
        target.id = 0;
        target.astroId = orbitingAstroId;
        targetPos = default;
        dispatch = true;
    }

    /// <summary>
    /// Clears target and targetPos, so on later calls the update methods fall through to their
    /// escort branches.
    /// </summary>
    public void CancelOrder()
    {
        target = default;
        targetPos = default;
        dispatch = true;
    }

    /// <summary>
    /// Returns the acceleration wanted to reach tarPos. The wanted velocity is full speed toward
    /// the target beyond 3000 units, scaled down linearly inside that range (for example, 1500
    /// units gives half speed), plus tarVel, minus the craft's current velocity. Callers apply the
    /// acceleration cap.
    /// </summary>
    private Vector3 Arrive(ref VectorLF3 tarPos, ref CraftData craft, ref Vector3 tarVel, float maxMovementSpeed)
    {
        Vector3 vector = (Vector3)(tarPos - craft.pos);
        float magnitude = vector.magnitude;
        float num = magnitude > 3000 ? 1f : magnitude / 3000f;
        return vector.normalized * maxMovementSpeed * num + tarVel - craft.vel;
    }

    /// <summary>
    /// Turns vec by the quaternion through its rotation-matrix form. For a unit quaternion this
    /// gives the same result as rotation * vec.
    /// </summary>
    private void RotateVector(ref Vector3 vec, ref Quaternion rotation, out Vector3 result)
    {
        float xx = rotation.x * 2f;
        float yy = rotation.y * 2f;
        float zz = rotation.z * 2f;
        float xx2 = rotation.x * xx;
        float yy2 = rotation.y * yy;
        float zz2 = rotation.z * zz;
        float xy = rotation.x * yy;
        float xz = rotation.x * zz;
        float yz = rotation.y * zz;
        float wx = rotation.w * xx;
        float wy = rotation.w * yy;
        float wz = rotation.w * zz;
        result.x = (1f - (yy2 + zz2)) * vec.x + (xy - wz) * vec.y + (xz + wy) * vec.z;
        result.y = (xy + wz) * vec.x + (1f - (xx2 + zz2)) * vec.y + (yz - wx) * vec.z;
        result.z = (xz - wy) * vec.x + (yz + wx) * vec.y + (1f - (xx2 + yy2)) * vec.z;
    }

    /// <summary>
    /// Same arithmetic as the overload above. The result is computed in float and only widened when
    /// written into the double-precision output.
    /// </summary>
    private void RotateVector(ref Vector3 vec, ref Quaternion rotation, out VectorLF3 result)
    {
        float xx = rotation.x * 2f;
        float yy = rotation.y * 2f;
        float zz = rotation.z * 2f;
        float xx2 = rotation.x * xx;
        float yy2 = rotation.y * yy;
        float zz2 = rotation.z * zz;
        float xy = rotation.x * yy;
        float xz = rotation.x * zz;
        float yz = rotation.y * zz;
        float wx = rotation.w * xx;
        float wy = rotation.w * yy;
        float wz = rotation.w * zz;
        result.x = (1f - (yy2 + zz2)) * vec.x + (xy - wz) * vec.y + (xz + wy) * vec.z;
        result.y = (xy + wz) * vec.x + (1f - (xx2 + zz2)) * vec.y + (yz - wx) * vec.z;
        result.z = (xz - wy) * vec.x + (yz + wx) * vec.y + (1f - (xx2 + yy2)) * vec.z;
    }

    /// <summary>
    /// Returns the height above the local planet's surface, or else above the local star's radius,
    /// divided by 1000 and clamped to the range 0.2 to 1. It returns 1 when there is no local
    /// planet or star. For example, 650 above gives 0.65, and 100 above gives 0.2.
    /// </summary>
    public static float CalculateFleetPoseScale(SpaceSector spaceSector, ref VectorLF3 playerUPos)
    {
        float poseMult = 1f;
        // The local planet and local star come from global game state, not from the sector passed
        // in.
        PlanetData planetData = GameMain.localPlanet;
        if (planetData != null)
        {
            // Distance from the planet centre minus its real radius gives the height above the
            // surface.
            poseMult = (float)(planetData.uPosition - playerUPos).magnitude - planetData.realRadius;
            poseMult /= 1000; // From 100% to 0%
            if (poseMult < 0.2f)
                poseMult = 0.2f;
            if (poseMult > 1f)
                poseMult = 1f;
        }
        else
        {
            StarData starData = GameMain.localStar;
            if (starData != null)
            {
                // For the star, the radius comes from the sector's galaxy astro data.
                poseMult = (float)(starData.uPosition - playerUPos).magnitude - spaceSector.galaxyAstros[starData.astroId].uRadius;
                poseMult /= 1000; // From 100% to 0%
                if (poseMult < 0.2f)
                    poseMult = 0.2f;
                if (poseMult > 1f)
                    poseMult = 1f;
            }
        }

        return poseMult;
    }

    /// <summary>
    /// An explicit orbit order always takes priority. Otherwise, a fleet craft in a star frame is
    /// put on an orbit of the nearest planet when within its realRadius + kOrbitRange, or else of
    /// the star when within the star radius + kOrbitRange. Every other case returns 0.
    /// </summary>
    public static int DetermineOrbitingAstro(SpaceSector sector, ref CraftData fleetCraft)
    {
        // Reads a copy of the pooled fleet at fleetCraft.fleetId, not the instance the method is
        // called on.
        FleetComponent currentFleet = sector.combatSpaceSystem.fleets.buffer[fleetCraft.fleetId];
        SkillTarget currentFleetTarget = currentFleet.target;
        if (currentFleetTarget.type == ETargetType.None && currentFleetTarget.id == 0 && currentFleetTarget.astroId > 0)
        {
            return currentFleetTarget.astroId;
        }

        int craftAstroId = fleetCraft.astroId;
        // Ids outside the range 100 to 204899, including 0 for the sector frame, return 0.
        if (craftAstroId < 100 || craftAstroId > 204899) // Check if the astro is in space...
        {
            return 0;
        }

        // Auto determining...
        // If we are not targeting an orbiting astro
        // but the fleet have arrived to the orbit already
        // we auto determine its target as a orbiting astro.
        if (craftAstroId % 100 == 0)
        {
            // The craft's position is local to the star here, and the returned distance is
            // compared with the planet's surface plus kOrbitRange.
            PlanetData nearestPlanet = sector.GetNearestPlanet(craftAstroId, out var nearestPlanetDist, ref fleetCraft.pos, true);
            if (nearestPlanetDist < nearestPlanet.realRadius + kOrbitRange)
            {
                return nearestPlanet.astroId;
            }

            float starRadius = sector.galaxyAstros[craftAstroId].uRadius;
            // In the star's frame, the position's magnitude is the distance from the star's
            // centre.
            if (fleetCraft.pos.sqrMagnitude < (starRadius + kOrbitRange) * (starRadius + kOrbitRange))
            {
                return fleetCraft.astroId;
            }
        }

        return 0;
    }
}
