/*
 * Runs the player mecha's turret combat each game tick: it snapshots planet, star, altitude and
 * weapon state, prunes the remembered hatred targets, alerts nearby ground bases and hives, picks
 * targets, and spawns beams, projectiles, cannonades or missiles through the skill system.
 * GameTick calls CollectStates first, and the later steps read the fields it fills, so that order
 * must hold. Targets come from a manual slot, filled by a cursor-guided search while the player is
 * in combat state, or else from an automatic nearest-enemy search. Both searches prefer a hatred
 * target that still passes its checks over a fresh scan. The fire procedures are handed to the
 * mecha as callbacks and call ShootTarget, which picks a Shoot_ method by ammo type and by local
 * or space side, then records hatred on both sides.
 */
using UnityEngine;

/// <summary>
/// Keeps per-tick snapshots in private fields so the search and shoot methods need not fetch them
/// again; those fields are only current after CollectStates has run in the same tick.
/// </summary>
public class PlayerAction_Combat : PlayerAction
{
    /// <summary>
    /// Set in Init from the player and the controller's game data; Free nulls gameData, spaceSector
    /// and skillSystem but leaves mecha in place.
    /// </summary>
    public Mecha mecha;
    public GameData gameData;
    public SpaceSector spaceSector;
    public SkillSystem skillSystem;

    /// <summary>
    /// True when the manual search found a candidate for either turret. It is computed before the
    /// candidates are dropped for lack of manualAttacking, so it can be true while nothing is fired
    /// manually.
    /// </summary>
    public bool manualTargeting;
    /// <summary>
    /// Read by GameTickZMode and AmmoFireProcedure to decide whether manual targets are kept; this
    /// class only resets it to false, in Init and Free.
    /// </summary>
    public bool manualAttacking;

    /// <summary>
    /// Recomputed from scratch by every CollectStates: the InCommand flags mean some module fleet
    /// has inCommand set, and the Launched flags mean some fleet slot holds a fleetId above zero.
    /// </summary>
    public bool hasGroundFleetInCommand;
    public bool hasSpaceFleetInCommand;
    public bool hasGroundFleetLaunched;
    public bool hasSpaceFleetLaunched;

    private PlanetData localPlanet;
    private StarData localStar;
    private PlanetFactory localFactory;
    /// <summary>
    /// Astro id of the loaded factory's planet, or 0 when no factory is loaded; ShootTarget treats
    /// a target whose astroId equals this value as local.
    /// </summary>
    private int localAstroId;
    /// <summary>
    /// Player height above the local planet surface, or 1000 when there is no local planet, which
    /// keeps it above the 150 limit for local turret fire.
    /// </summary>
    private float localAltitude;
    /// <summary>
    /// Flags derived in CollectStates. Each turret flag ANDs in isCombatReady, so a dead mecha
    /// turns every turret flag off.
    /// </summary>
    private bool isCombatReady;
    private bool isCombatState;
    private bool isAmmoTurretActive;
    private bool isLaserTurretActive;
    private bool isTurretsActive;
    private bool canTurretsAttackLocal;
    private bool canTurretsAttackSpace;
    private bool canTurretsAttack;
    /// <summary>
    /// Low 16 bits of the game tick, reseeded each tick and passed by ref to RandomTable for the
    /// jitter in the local target searches.
    /// </summary>
    private int rtseed;
    /// <summary>
    /// Refreshed by ref from the game history on every CollectStates.
    /// </summary>
    private CombatUpgradeData combatUpgradeData;
    /// <summary>
    /// Manual targets for the ammo and laser turrets. An id of 0 means none, and the fire
    /// procedures then fall back to SearchTarget.
    /// </summary>
    private SkillTarget ammoTargetManual;
    private SkillTarget laserTargetManual;

    /// <summary>
    /// Per-attack hate amount and the caps passed to the mecha's Hate*Target calls in ShootTarget:
    /// moving enemies are capped at 70 and static ones at 1.
    /// </summary>
    public const int HATE_VALUE_BY_ATTACK = 20;
    public const int MAX_HATE_VALUE_DYNAMIC = 70;
    public const int MAX_HATE_VALUE_STATIC = 1;
    /// <summary>
    /// Used to step projectile spawn points back by one frame of player motion and to shorten
    /// computed flight times by one frame.
    /// </summary>
    private const float DELTA_TIME = 0.01666666753590107f; // 1/60

    /// <summary>
    /// Caches the mecha and the sector's skill system. It must run before GameTick, because every
    /// later method dereferences these references.
    /// </summary>
    public override void Init(Player _player)
    {
        base.Init(_player);
        mecha = _player.mecha;
        gameData = controller.gameData;
        spaceSector = gameData.spaceSector;
        skillSystem = spaceSector.skillSystem;
        manualTargeting = false;
        manualAttacking = false;
    }

    /// <summary>
    /// After this, GameTick cannot run until Init is called again, because CollectStates reads
    /// gameData straight away.
    /// </summary>
    public override void Free()
    {
        base.Free();
        gameData = null;
        spaceSector = null;
        skillSystem = null;
        manualTargeting = false;
        manualAttacking = false;
    }

    /// <summary>
    /// Beyond state collection and hatred validation, nothing happens while the mecha is dead or
    /// either tick counter is not positive. Outside combat state the turrets still tick, but only
    /// with automatic targeting, because the manual slots have just been cleared.
    /// </summary>
    public override void GameTick(long time)
    {
        // CollectStates must come first, because ValidateHatredTargets and every search read the
        // can-attack flags it sets.
        this.CollectStates(time);
        this.ValidateHatredTargets();

        if (isCombatReady)
        {
            this.ActivateNearbyEnemyBase();
            this.ActivateNearbyEnemyHive();

            if (isCombatState)
            {
                this.GameTickZMode();
            }
            else
            {
                // Zeroing the ids makes both fire procedures fall back to SearchTarget; the astro
                // ids are also cleared, so no stale location remains.
                this.ammoTargetManual.id = 0; // Clear when combat action ends
                this.ammoTargetManual.astroId = 0;
                this.laserTargetManual.id = 0;
                this.laserTargetManual.astroId = 0;
            }

            // Runs in both branches, so the turrets keep firing automatically outside combat
            // state.
            this.GameTickTurrets(time);
        }
    }


    private void CollectStates(long time)
    {
        this.localPlanet = this.gameData.localPlanet;
        this.localStar = this.gameData.localStar;
        this.localFactory = this.gameData.localLoadedPlanetFactory;
        // Uses the loaded factory's planet rather than localPlanet, so a planet whose factory is
        // not loaded yields 0 and local targeting stays off.
        this.localAstroId = localFactory == null ? 0 : this.localFactory.planet.astroId;
        // Player position is planet-centred here, so its magnitude minus the radius is the height
        // above the surface; for example, magnitude 245 on a radius-200 planet gives 45, which is
        // within the 150 limit below.
        this.localAltitude = this.localPlanet != null ? this.player.position.magnitude - this.localPlanet.realRadius : 1000;
        // Requires a living mecha and a positive value on both the passed tick and
        // GameMain.onceGameTick.
        this.isCombatReady = mecha.hp > 0 && time > 0 && GameMain.onceGameTick > 0;
        this.isCombatState = this.player.combatState;
        this.isAmmoTurretActive = this.isCombatReady && this.mecha.ammoSelectSlot > 0;
        this.isLaserTurretActive = this.isCombatReady && this.mecha.laserActive;
        this.isTurretsActive = this.isAmmoTurretActive || this.isLaserTurretActive;
        // Local fire needs a loaded factory and altitude below 150; space fire needs sailing
        // without warping. Both can be true at once.
        this.canTurretsAttackLocal = isTurretsActive && this.localFactory != null && this.localAltitude < 150;
        this.canTurretsAttackSpace = isTurretsActive && this.player.sailing && !this.player.warping;
        this.canTurretsAttack = canTurretsAttackLocal || canTurretsAttackSpace;
        // Masking with 65535 keeps the seed in 0..65535; for example, tick 70000 gives 4464.
        this.rtseed = (int)((GameMain.gameTick & 65535L));
        this.gameData.history.GetCombatUpgradeData(ref this.combatUpgradeData);
        // Reset before the scans so that a fleet no longer in command or launched stops counting
        // this tick.
        this.hasGroundFleetInCommand = false;
        this.hasSpaceFleetInCommand = false;
        this.hasGroundFleetLaunched = false;
        this.hasSpaceFleetLaunched = false;
        for (int i = 0; i < mecha.groundCombatModule.fleetCount; i++)
        {
            if (mecha.groundCombatModule.moduleFleets[i].inCommand)
            {
                this.hasGroundFleetInCommand = true;
            }
            if(mecha.groundCombatModule.moduleFleets[i].fleetId > 0)
            {
                this.hasGroundFleetLaunched = true;
            }
            // Stops the scan once both flags are set, since later fleets cannot change either one.
            if(this.hasGroundFleetInCommand && this.hasGroundFleetLaunched)
            {
                break;
            }
        }
        for (int i = 0; i < mecha.spaceCombatModule.fleetCount; i++)
        {
            if (mecha.spaceCombatModule.moduleFleets[i].inCommand)
            {
                this.hasSpaceFleetInCommand = true;
            }
            if (mecha.spaceCombatModule.moduleFleets[i].fleetId > 0)
            {
                this.hasSpaceFleetLaunched = true;
            }
            if (this.hasSpaceFleetInCommand && this.hasSpaceFleetLaunched)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Runs only in combat state. It alerts whatever enemy or base the cursor points at, then
    /// refills the manual target slots with the cursor-guided search.
    /// </summary>
    private void GameTickZMode()
    {
        this.ActivateBaseEnemyManually();
        this.ActivateHiveEnemyManually();

        // The ids must be cleared first: SearchTargetManually returns at once when either slot
        // already holds an id, so stale targets would otherwise stick.
        this.ammoTargetManual.id = 0;
        this.laserTargetManual.id = 0;

        // Ammo searches with the active ammo type and laser with EAmmoType.Laser; each call
        // combines its own turret's active flag with the local and space flags.
        this.SearchTargetManually(this.mecha.activeAmmoType, this.isAmmoTurretActive && this.canTurretsAttackLocal, this.isAmmoTurretActive && this.canTurretsAttackSpace);
        this.SearchTargetManually(EAmmoType.Laser, this.isLaserTurretActive && this.canTurretsAttackLocal, this.isLaserTurretActive && this.canTurretsAttackSpace);

        this.manualTargeting = this.ammoTargetManual.id > 0 || this.laserTargetManual.id > 0;

        if (!manualAttacking)
        {
            this.ammoTargetManual.id = 0; // Disable manual targeting when not attacking
            this.laserTargetManual.id = 0;
        }
    }

    /// <summary>
    /// Reads the planet raycast under the cursor. A hit enemy alerts its owning base through the
    /// owner index, with a null slot skipped by the ?. operator, and returns. Otherwise a hit base
    /// is alerted with the form id that was hit.
    /// </summary>
    private void ActivateBaseEnemyManually()
    {
        if (this.localPlanet != null && this.localPlanet.factoryLoaded)
        {
            RaycastLogic raycastLogic = this.localPlanet.physics.raycastLogic;
            if (raycastLogic.castEnemy.id > 0)
            {
                this.localPlanet.factory.enemySystem.bases.buffer[raycastLogic.castEnemy.owner]?.UnderAttack();
                return;
            }
            if (raycastLogic.castEnemyBaseId > 0)
            {
                this.localPlanet.factory.enemySystem.bases.buffer[raycastLogic.castEnemyBaseId].UnderAttack(raycastLogic.castEnemyFormId);
            }
        }
    }

    /// <summary>
    /// Looks only at the first entry of the cursor's space hit list. When that entry is an enemy,
    /// its position is converted to universe coordinates and its origin hive is alerted around that
    /// point with radius 5000.
    /// </summary>
    private void ActivateHiveEnemyManually()
    {
        SpaceColliderLogic colliderLogic = this.spaceSector.physics.spaceColliderLogic;
        if (colliderLogic.cursorCastAllCount > 0 && colliderLogic.cursorCastAll[0].objType == EObjectType.Enemy)
        {
            ref EnemyData enemy = ref this.spaceSector.enemyPool[colliderLogic.cursorCastAll[0].objId];
            VectorLF3 enemyUPos;
            this.spaceSector.TransformFromAstro_ref(enemy.astroId, out enemyUPos, ref enemy.pos);
            // Hive-origin astro ids are offset by 1000000; an enemy of no live hive has none.
            this.spaceSector.GetHiveByAstroId(enemy.originAstroId)?.UnderAttack(ref enemyUPos, 5000f);
            return;
        }
        // Reached when there are no hits or the first hit is not an enemy; a positive hive index
        // from the collider alerts that hive directly.
        if (colliderLogic.castEnemyhiveIndex > 0)
        {
            this.spaceSector.dfHivesByAstro[colliderLogic.castEnemyhiveIndex].UnderAttack();
        }
    }

    /// <summary>
    /// Alerts every live ground base whose core enemy lies within 90 units of the player (8100 is
    /// 90 squared), comparing positions in the planet's local frame.
    /// </summary>
    private void ActivateNearbyEnemyBase()
    {
        if (this.localPlanet != null && this.localPlanet.factoryLoaded)
        {
            ObjectPool<DFGBaseComponent> bases = this.localPlanet.factory.enemySystem.bases;
            DFGBaseComponent[] baseBuffer = bases.buffer;
            int baseCursor = bases.cursor;
            EnemyData[] enemyPool = this.localPlanet.factory.enemyPool;
            VectorLF3 playerLocalPos;
            // Converts the player's universe position into this planet's frame so it can be
            // compared with enemyPool positions, which are local.
            this.spaceSector.InverseTransformToAstro_ref(this.localPlanet.astroId, ref this.player.uPosition, out playerLocalPos);
            // Slot 0 is skipped. A slot counts as live only when its stored id equals its index,
            // which filters out emptied or recycled slots.
            for (int i = 1; i < baseCursor; i++)
            {
                DFGBaseComponent enemyBase = baseBuffer[i];
                if (enemyBase != null && enemyBase.id == i)
                {
                    if ((enemyPool[enemyBase.enemyId].pos - playerLocalPos).sqrMagnitude < 8100d)
                    {
                        enemyBase.UnderAttack((Vector3)playerLocalPos, 50f, 120);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the local star's hives as a linked list through nextSibling and alerts each hive whose
    /// astro lies within 20000 units of the player (400000000 is 20000 squared), passing radius
    /// 12000.
    /// </summary>
    private void ActivateNearbyEnemyHive()
    {
        if (this.localStar != null)
        {
            for (EnemyDFHiveSystem hive = this.spaceSector.dfHives[this.localStar.index]; hive != null; hive = hive.nextSibling)
            {
                // hiveAstroId minus 1000000 indexes spaceSector.astros, the same offset used
                // wherever this class resolves a hive astro id.
                if ((this.spaceSector.astros[hive.hiveAstroId - 1000000].uPos - this.player.uPosition).sqrMagnitude < 400000000d)
                {
                    hive.UnderAttack(ref this.player.uPosition, 12000f);
                }
            }
        }
    }

    /// <summary>
    /// Clears hatred targets the mecha can no longer use: both when it is dead, the ammo one when
    /// no slot is selected, and the laser one when the laser is off. The remaining targets are then
    /// checked for side, liveness and distance.
    /// </summary>
    public void ValidateHatredTargets()
    {
        if (this.mecha.hp <= 0)
        {
            this.mecha.ammoHatredTarget.SetNull();
            this.mecha.laserHatredTarget.SetNull();
        }
        if (this.mecha.ammoSelectSlot <= 0)
        {
            this.mecha.ammoHatredTarget.SetNull();
        }
        if (this.mecha.laserActive == false)
        {
            this.mecha.laserHatredTarget.SetNull();
        }

        if (this.mecha.laserHatredTarget.notNull)
            this.ValidateHatredTarget(ref this.mecha.laserHatredTarget);

        if (this.mecha.ammoHatredTarget.notNull)
            this.ValidateHatredTarget(ref this.mecha.ammoHatredTarget);
    }

    /// <summary>
    /// Returns whether the target is kept and clears it otherwise. Unlike CanAttackHatredTarget it
    /// ignores weapon range; its only distance rule drops space targets more than 10000 units away.
    /// </summary>
    private bool ValidateHatredTarget(ref EnemyHatredTarget obj)
    {
        if (obj.isNull) // redundant as function should only get called it target is not null
        {
            obj.SetNull();
            return false;
        }

        if (obj.isSpace) // target is space
        {
            if (!this.canTurretsAttackSpace) // cant shoot space enemies
            {
                obj.SetNull();
                return false;
            }

            ref EnemyData enemy = ref this.spaceSector.enemyPool[obj.id];

            // A freed or reused slot shows up as id 0 or as a different id; relay enemies, which
            // have a nonzero dfRelayId, are dropped as well.
            if (enemy.id == 0 || enemy.id != obj.id || enemy.dfRelayId != 0)
            {
                obj.SetNull();
                return false;
            }

            VectorLF3 pos;
            int astroId = enemy.astroId;
            // Resolves the position to universe space: ids above 1000000 index astros after the
            // offset is removed, ids 100..204899 index galaxyAstros directly, and any other id
            // leaves pos as it is.
            if (astroId > 1000000)
            {
                this.spaceSector.astros[astroId - 1000000].PositionU(ref enemy.pos, out pos);
            }
            else if (astroId >= 100 && astroId <= 204899)
            {
                this.spaceSector.galaxyAstros[astroId].PositionU(ref enemy.pos, out pos);
            }
            else
            {
                pos = enemy.pos;
            }
            if ((pos - this.player.uPosition).magnitude > 10000d) // assume mecha could not have range greater then 10km
            {
                obj.SetNull();
                return false;
            }

            return true;
        }
        else // target is local
        {
            // A local target counts only while its planet is the one with the loaded factory; a
            // target on any other planet is cleared.
            if (this.localFactory != null && this.localAstroId == obj.astroId)
            {
                if (!this.canTurretsAttackLocal)// cant shoot local enemies
                {
                    obj.SetNull();
                    return false;
                }

                ref EnemyData enemy = ref this.localFactory.enemyPool[obj.id];
                
                if (enemy.id == 0 || enemy.id != obj.id) // enemy is dead
                {
                    obj.SetNull();
                    return false;
                }

                return true;
            }
            else // cant attack local enemies
            {
                obj.SetNull();
                return false;
            }
        }
    }


    /// <summary>
    /// Decides whether a remembered target can be shot this tick with the given ranges, where 0
    /// turns that side off. It returns false for a blocked or out-of-view shot but clears the
    /// target only when it is dead, invincible, on a disabled side or far beyond range, so a lock
    /// survives brief moves out of range. With isManualAttack, the target must also lie in a narrow
    /// cone around the cursor ray.
    /// </summary>
    private bool CanAttackHatredTarget(ref EnemyHatredTarget obj, float localAttackRange, float spaceAttackRange, bool isManualAttack = false)
    {
        if (obj.isNull) // redundant as function should only get called it target is not null
        {
            obj.SetNull();
            return false;
        }

        if (obj.isSpace) // target is space
        {
            if (spaceAttackRange == 0f) // cant shoot space enemies
            {
                obj.SetNull();
                return false;
            }

            ref EnemyData enemy = ref this.spaceSector.enemyPool[obj.id];
            
            if (enemy.id == 0 || enemy.id != obj.id || enemy.isInvincible) // enemy is dead or is empty port
            {
                obj.SetNull();
                return false;
            }


            var areaA = this.spaceSector.galaxyAstros;

            float range = spaceAttackRange;
            float rangeSq = range * range;

            int astroId = enemy.astroId;
            VectorLF3 v;
            if (astroId > 1000000)
            {
                this.spaceSector.astros[astroId - 1000000].PositionU(ref enemy.pos, out v);
            }
            else if (astroId >= 100 && astroId <= 204899)
            {
                this.spaceSector.galaxyAstros[astroId].PositionU(ref enemy.pos, out v);
            }
            else
            {
                v = enemy.pos;
            }

            // Each axis is subtracted in double before narrowing to float, so only the difference
            // is rounded, not the large universe coordinates.
            var dx = (float)(v.x - this.player.uPosition.x);
            var dy = (float)(v.y - this.player.uPosition.y);
            var dz = (float)(v.z - this.player.uPosition.z);
            var distSq = dx * dx + dy * dy + dz * dz;

            // Occlusion test: for ids in 100..204899, the eight galaxyAstros entries starting at
            // the id rounded down to a hundred are tested, so id 1203 checks 1200..1207. Entries
            // with radius below 1 are skipped.
            if (astroId >= 100 && astroId <= 204899)
            {
                var v1 = astroId / 100 * 100;
                for (int j = v1; j < v1 + 8; j++)
                {
                    var astroB = areaA[j];

                    var rBlock = astroB.uRadius;
                    if (rBlock < 1)
                        continue;

                    var dxBlock = (float)(astroB.uPos.x - this.player.uPosition.x);
                    var dyBlock = (float)(astroB.uPos.y - this.player.uPosition.y);
                    var dzBlock = (float)(astroB.uPos.z - this.player.uPosition.z);

                    // dotBlock is the shot vector dotted with the vector to the body; a value of
                    // zero or less means the body is beside or behind the shooter and cannot
                    // block.
                    var dotBlock = dxBlock * dx + dyBlock * dy + dzBlock * dz;
                    if (dotBlock <= 0)
                        continue;

                    var distABSq = dxBlock * dxBlock + dyBlock * dyBlock + dzBlock * dzBlock;
                    // ratioSq is the squared length of the body's projection onto the shot line,
                    // so distABSq minus ratioSq is the squared distance from the body's centre to
                    // that line. For example, with a shot of (1000,0,0) and a body at (500,30,0)
                    // of radius 50, ratioSq is 250000 and the gap is 900, below 2500, while
                    // 1000000 exceeds 250000, so the shot is blocked.
                    var ratioSq = dotBlock * dotBlock / distSq;

                    // if corpse is overlapped with shot segment
                    if (distABSq - ratioSq < rBlock * rBlock && distSq > ratioSq)
                        return false;
                }
            }

            // The space dead zone is three times the range (9 on squared values): with range 1000,
            // a target at 2000 returns false but stays locked, and one past 3000 is cleared.
            if(!isManualAttack) // shooting at locked targets
            {
                // out of range and deadzone, flush
                if (distSq > rangeSq * 9f)
                {
                    obj.SetNull();
                    return false;
                }

                // in range
                return distSq < rangeSq;
            }

            // do a mouse look direction check

            VectorLF3 rp = GameMain.data.relativePos;
            Quaternion rq = GameMain.data.relativeRot;

            // Cosine of a small half-angle: the field of view in degrees times 0.043, converted to
            // radians. At a field of view of 60 this is 2.58 degrees, a cosine of about 0.99899.
            var viewAngle = Mathf.Cos(GameCamera.main.fieldOfView * 0.043f * 0.017453292f);
            // The cursor's UI position is mapped to screen pixels by the overlay camera, then cast
            // as a ray from the main game camera.
            var vector2 = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
            var vector3 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(vector2);
            var ray = GameCamera.main.ScreenPointToRay(vector3);

            var origX = ray.origin.x;
            var origY = ray.origin.y;
            var origZ = ray.origin.z;
            var dirX = ray.direction.x;
            var dirY = ray.direction.y;
            var dirZ = ray.direction.z;

            float diffX, diffY, diffZ, diffLen;

            // Enemies on the loaded planet use v directly against the ray origin; all others are
            // first moved into the camera-relative frame by subtracting relativePos and undoing
            // relativeRot.
            if (this.localFactory != null && this.localAstroId == astroId)
            {
                diffX = (float)v.x - origX;
                diffY = (float)v.y - origY;
                diffZ = (float)v.z - origZ;
            }
            else
            {
                VectorLF3 objPos = v - rp;
                Maths.QInvRotateLF_ref(ref rq, ref objPos, ref objPos);
                diffX = (float)objPos.x - origX;
                diffY = (float)objPos.y - origY;
                diffZ = (float)objPos.z - origZ;
            }

            diffLen = (float)System.Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);

            // There is no dead zone on this manual path: beyond range clears the target, though
            // SearchTargetManually passes in ranges that are already tripled.
            if (distSq > rangeSq) // out of range
            {
                obj.SetNull();
                return false;
            }

            // The cursor ray direction dotted with the normalised offset is the cosine of the
            // angle between them; it must exceed viewAngle for the target to lie inside the cone.
            if (distSq < rangeSq && (diffX * dirX + diffY * dirY + diffZ * dirZ) / diffLen > viewAngle) // in range and in view angle
                return true;

            return false;
        }
        else // target is local
        {
            if (this.localFactory != null && this.localAstroId == obj.astroId)
            {
                if (localAttackRange == 0f) // cant shoot local enemies
                {
                    obj.SetNull();
                    return false;
                }

                ref EnemyData enemy = ref this.localFactory.enemyPool[obj.id];

                if (enemy.id == 0 || enemy.id != obj.id || enemy.isInvincible) // enemy is dead or is empty port
                {
                    obj.SetNull();
                    return false;
                }

                double dist;
                // Enemy and player positions are both in the planet's local frame here.
                VectorLF3 objLocalPos = enemy.pos - (VectorLF3)this.player.position;

                dist = objLocalPos.magnitude;

                // The local dead zone is twice the range: with range 100, a target at 150 returns
                // false but stays locked, and one at 250 is cleared.
                if(!isManualAttack)
                {
                    // out of range and deadzone, flush
                    if (dist > localAttackRange * 2f)
                    {
                        obj.SetNull();
                        return false;
                    }

                    // in range
                    return dist < localAttackRange;
                }

                // do a mouse look direction check

                var viewAngle = Mathf.Cos(GameCamera.main.fieldOfView * 0.043f * 0.017453292f);
                var vector2 = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
                var vector3 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(vector2);
                var ray = GameCamera.main.ScreenPointToRay(vector3);

                var origX = ray.origin.x;
                var origY = ray.origin.y;
                var origZ = ray.origin.z;
                var dirX = ray.direction.x;
                var dirY = ray.direction.y;
                var dirZ = ray.direction.z;

                float diffX, diffY, diffZ, diffLen;
                diffX = (float)enemy.pos.x - origX;
                diffY = (float)enemy.pos.y - origY;
                diffZ = (float)enemy.pos.z - origZ;
                diffLen = (float)System.Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);

                if (dist > localAttackRange) // out of range
                {
                    obj.SetNull();
                    return false;
                }

                if (dist < localAttackRange && (diffX * dirX + diffY * dirY + diffZ * dirZ) / diffLen > viewAngle) // in range and in view angle
                    return true;

                return false;
            }
            else // cant attack local enemies
            {
                obj.SetNull();
                return false;
            }
        }
    }

    /// <summary>
    /// Hands both fire procedures to the mecha, which decides when each one runs; each procedure
    /// returns the target it fired at, or none.
    /// </summary>
    private void GameTickTurrets(long time)
    {
        this.mecha.TickAmmoFireCondition(this.AmmoFireProcedure);
        this.mecha.TickLaserFireCondition(this.LaserFireProcedure);
    }

    /// <summary>
    /// Picks a target for the ammo turret, reloads when the magazine is empty, handles a pending
    /// switch to the selected ammo type, then fires one round.
    /// </summary>
    private SkillTarget AmmoFireProcedure()
    {
        // A manual target wins; the automatic search runs only when the manual slot is empty.
        SkillTarget targetObj = this.ammoTargetManual;
        if (targetObj.id == 0)
        {
            targetObj = this.SearchTarget(this.mecha.activeAmmoType, this.isAmmoTurretActive && this.canTurretsAttackLocal, this.isAmmoTurretActive && this.canTurretsAttackSpace);
        }
        // With a target and an empty magazine, one equip reload is tried; if that still leaves no
        // rounds, nothing is fired this call.
        if (targetObj.id > 0)
        {
            if (this.mecha.ammoBulletCount <= 0)
            {
                this.mecha.LoadAmmo(isEquip: true);
            }
            if (this.mecha.ammoBulletCount <= 0)
            {
                return SkillTarget.none;
            }
        }
        // Pending ammo change. When the selected type differs from the active one, a target is
        // sought for the selected type; if one exists, the selected ammo is loaded without equip,
        // and the target switches only if the mecha's ammo item then matches the saved selection.
        // When the types already match, an equip reload happens only if there is a target.
        if (this.mecha.ammoChangeRequired)
        {
            if (mecha.activeAmmoType != mecha.selectedAmmoType)
            {
                if (this.isCombatState)
                {
                    // Repeats the manual search from GameTickZMode for the selected type,
                    // including the rule that manual ids are kept only while manualAttacking is
                    // set.
                    SearchTargetManually(this.mecha.selectedAmmoType, this.isAmmoTurretActive && this.canTurretsAttackLocal, this.isAmmoTurretActive && this.canTurretsAttackSpace);
                    this.manualTargeting = this.ammoTargetManual.id > 0 || this.laserTargetManual.id > 0;
                    if (!manualAttacking)
                    {
                        this.ammoTargetManual.id = 0; // Disable manual targeting when not attacking
                        this.laserTargetManual.id = 0;
                    }
                }
                SkillTarget targetObj2 = this.ammoTargetManual;
                if (targetObj2.id == 0)
                {
                    targetObj2 = this.SearchTarget(this.mecha.selectedAmmoType, this.isAmmoTurretActive && this.canTurretsAttackLocal, this.isAmmoTurretActive && this.canTurretsAttackSpace);
                }
                if (targetObj2.id > 0)
                {
                    int selectedAmmoItemId = mecha.selectedAmmoItemId;
                    this.mecha.LoadAmmo(isEquip: false);
                    if (mecha.ammoItemId == selectedAmmoItemId)
                    {
                        targetObj = targetObj2;
                    }
                }
            }
            else if (targetObj.id > 0)
            {
                this.mecha.LoadAmmo(isEquip: true);
            }
        }
        // After the change step the magazine may be empty or no target may exist; either case ends
        // with no shot.
        if (this.mecha.ammoBulletCount <= 0 || targetObj.id == 0)
        {
            return SkillTarget.none;
        }
        if (targetObj.id == 0)
        {
            return targetObj;
        }
        // A round is spent only when ShootTarget succeeds, and emptying the magazine triggers an
        // equip reload straight away.
        if (this.ShootTarget(this.mecha.activeAmmoType, targetObj))
        {
            this.mecha.ammoBulletCount--;
            if (this.mecha.ammoBulletCount <= 0)
            {
                this.mecha.LoadAmmo(isEquip: true);
            }
            return targetObj;
        }
        return default(SkillTarget);
    }

    /// <summary>
    /// Follows the ammo procedure's order without magazine handling: the manual laser target, else
    /// the automatic search, then one shot; turret energy is tested inside ShootTarget.
    /// </summary>
    private SkillTarget LaserFireProcedure()
    {
        SkillTarget targetObj = this.laserTargetManual;
        if (targetObj.id == 0)
        {
            targetObj = this.SearchTarget(EAmmoType.Laser, this.isLaserTurretActive && this.canTurretsAttackLocal, this.isLaserTurretActive && this.canTurretsAttackSpace);
        }
        if (targetObj.id == 0)
        {
            return targetObj;
        }
        if (this.ShootTarget(EAmmoType.Laser, targetObj))
        {
            return targetObj;
        }
        return default(SkillTarget);
    }

    /// <summary>
    /// Returns the best automatic target for an ammo type: the matching hatred target if it passes
    /// CanAttackHatredTarget at normal range, otherwise the nearest enemy in range, local first and
    /// then space. It leaves the manual slots untouched. A result with id 0 means nothing was
    /// found, and a None type or two disabled sides return the default at once.
    /// </summary>
    public SkillTarget SearchTarget(EAmmoType ammoType, bool searchLocal, bool searchSpace)
    {
        SkillTarget result = default(SkillTarget);
        if (ammoType == EAmmoType.None)
        {
            return result;
        }
        // Without a loaded factory there is no local enemy pool, so local search is forced off
        // whatever the caller passed.
        if (this.localFactory == null)
        {
            searchLocal = false;
        }
        if (!searchLocal && !searchSpace)
        {
            return result;
        }
        float num = 0f;
        float num2 = 0f;
        if (searchLocal)
        {
            num = GetAmmoLocalAttackRange(ammoType);
        }
        if (searchSpace)
        {
            num2 = GetAmmoSpaceAttackRange(ammoType);
        }
        // Only the hatred target for this weapon family is tried: laser uses laserHatredTarget,
        // and every other type uses ammoHatredTarget.
        if (ammoType == EAmmoType.Laser)
        {
            if (mecha.laserHatredTarget.notNull && CanAttackHatredTarget(ref mecha.laserHatredTarget, num, num2))
            {
                result = mecha.laserHatredTarget.skillTarget;
            }
        }
        else if (mecha.ammoHatredTarget.notNull && CanAttackHatredTarget(ref mecha.ammoHatredTarget, num, num2))
        {
            result = mecha.ammoHatredTarget.skillTarget;
        }
        if (result.id > 0)
        {
            return result;
        }
        // num3 holds the best score so far; starting at 1E+10 lets any in-range candidate win.
        float num3 = 1E+10f;
        result.type = ETargetType.Enemy;
        if (searchLocal)
        {
            EnemyData[] enemyPool = this.localFactory.enemyPool;
            // The search centre is the midpoint of the left and right cast points, in the planet's
            // local frame.
            Vector3 vector = mecha.skillCastRightL + mecha.skillCastLeftL;
            vector /= 2f;
            float num4 = num;
            float num5 = num4 * num4;
            float x = vector.x;
            float y = vector.y;
            float z = vector.z;
            HashSystem hashSystemDynamic = this.localFactory.hashSystemDynamic;
            // The hash system's active bucket list is shared state, so it is cleared before the
            // area query and again after the scan.
            hashSystemDynamic.ClearActiveBuckets();
            int[] hashPool = hashSystemDynamic.hashPool;
            int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
            int[] bucketCursors = hashSystemDynamic.bucketCursors;
            hashSystemDynamic.GetBucketIdxesInArea(vector, num4);
            int[] activeBuckets = hashSystemDynamic.activeBuckets;
            int activeBucketsCount = hashSystemDynamic.activeBucketsCount;
            for (int i = 0; i < activeBucketsCount; i++)
            {
                int num6 = activeBuckets[i];
                int num7 = bucketOffsets[num6];
                int num8 = num7 + bucketCursors[num6];
                for (int j = num7; j < num8; j++)
                {
                    int num9 = hashPool[j];
                    // Only hash entries whose top bits equal 4 are read here; the low 28 bits are
                    // the index into enemyPool, and index 0 is skipped.
                    if (num9 != 0 && num9 >> 28 == 4)
                    {
                        int num10 = num9 & 268435455;
                        if (num10 != 0)
                        {
                            ref EnemyData reference = ref enemyPool[num10];
                            // The slot's id must equal its index, which rejects emptied slots;
                            // invincible enemies are never chosen.
                            if (reference.id == num10 && !reference.isInvincible)
                            {
                                float num11 = (float)reference.pos.x - x;
                                float num12 = (float)reference.pos.y - y;
                                float num13 = (float)reference.pos.z - z;
                                float num14 = num11 * num11 + num12 * num12 + num13 * num13;
                                if (num14 <= num5)
                                {
                                    // The score is squared distance plus a random amount from
                                    // RandomTable with bound 60, so enemies at nearly the same
                                    // distance are not always picked in the same order.
                                    float num15 = num14 + (float)RandomTable.Integer(ref rtseed, 60);
                                    if (num15 < num3)
                                    {
                                        num3 = num15;
                                        result.id = reference.id;
                                        result.astroId = this.localAstroId;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            hashSystemDynamic.ClearActiveBuckets();
            // The static hash is scanned only when no dynamic enemy was found, so a moving enemy
            // in range takes priority over any static one.
            if (result.id == 0)
            {
                HashSystem hashSystemStatic = this.localFactory.hashSystemStatic;
                hashSystemStatic.ClearActiveBuckets();
                int[] hashPool2 = hashSystemStatic.hashPool;
                int[] bucketOffsets2 = hashSystemStatic.bucketOffsets;
                int[] bucketCursors2 = hashSystemStatic.bucketCursors;
                hashSystemStatic.GetBucketIdxesInArea(vector, num4);
                int[] activeBuckets2 = hashSystemStatic.activeBuckets;
                int activeBucketsCount2 = hashSystemStatic.activeBucketsCount;
                for (int k = 0; k < activeBucketsCount2; k++)
                {
                    int num16 = activeBuckets2[k];
                    int num17 = bucketOffsets2[num16];
                    int num18 = num17 + bucketCursors2[num16];
                    for (int l = num17; l < num18; l++)
                    {
                        int num19 = hashPool2[l];
                        if (num19 != 0 && num19 >> 28 == 4)
                        {
                            int num20 = num19 & 268435455;
                            if (num20 != 0)
                            {
                                ref EnemyData reference2 = ref enemyPool[num20];
                                if (reference2.id == num20 && !reference2.isInvincible)
                                {
                                    float num21 = (float)reference2.pos.x - x;
                                    float num22 = (float)reference2.pos.y - y;
                                    float num23 = (float)reference2.pos.z - z;
                                    float num24 = num21 * num21 + num22 * num22 + num23 * num23;
                                    if (num24 <= num5)
                                    {
                                        float num25 = num24 + (float)RandomTable.Integer(ref rtseed, 60);
                                        if (num25 < num3)
                                        {
                                            num3 = num25;
                                            result.id = reference2.id;
                                            result.astroId = this.localAstroId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                hashSystemStatic.ClearActiveBuckets();
            }
        }
        if (searchSpace)
        {
            // Multiplying the best score by 100 lets a space enemy win only within ten times the
            // local distance. For example, a local score of 400 (about 20 units) becomes 40000, so
            // a space enemy must be within 200 units; with no local hit the limit is 1E+12.
            num3 *= 100f; // 100 for distance comparison
            EnemyData[] enemyPool2 = this.spaceSector.enemyPool;
            int enemyCursor = this.spaceSector.enemyCursor;
            EnemyDFHiveSystem[] dfHivesByAstro = this.spaceSector.dfHivesByAstro;
            var areaA = this.spaceSector.galaxyAstros;
            // Space distances are measured from the mecha's universe target centre, narrowed to a
            // single-precision Vector3.
            Vector3 v = (Vector3)this.mecha.skillTargetUCenter;
            float num26 = num2 * num2;
            VectorLF3 uPos = VectorLF3.zero;
            for (int m = 0; m < enemyCursor; m++)
            {
                ref EnemyData reference3 = ref enemyPool2[m];
                // Empty slots and relay enemies are never auto-targeted in space.
                if (reference3.id == 0 || reference3.dfRelayId != 0)
                    continue;

                // Enemies without a tinder id must belong to the local star: with no local star
                // they are skipped, and so is one whose origin hive exists at a different star. A
                // null origin hive passes.
                if (reference3.dfTinderId == 0)
                {
                    if (this.localStar == null)
                        continue;

                    var originHive = dfHivesByAstro[reference3.originAstroId - 1000000];
                    if (originHive != null && originHive.starData != localStar)
                        continue;
                }

                this.spaceSector.TransformFromAstro_ref(reference3.astroId, out uPos, ref reference3.pos);
                // Each axis is tested alone before summing, so most distant enemies are rejected
                // after one subtraction.
                var dx = (float)(uPos.x - v.x);
                float dxSq = dx * dx;
                if (dxSq > num26)
                    continue;
                var dy = (float)(uPos.y - v.y);
                float dySq = dy * dy;
                if (dySq > num26)
                    continue;
                var dz = (float)(uPos.z - v.z);
                float dzSq = dz * dz;
                if (dzSq > num26)
                    continue;

                float distSq = dxSq + dySq + dzSq;
                if (distSq > num26)
                    continue;

                var blockCorpse = false;
                if (reference3.astroId >= 100 && reference3.astroId <= 204899)
                {
                    var v1 = reference3.astroId / 100 * 100;
                    for (int j = v1; j < v1 + 8; j++)
                    {
                        var astroB = areaA[j];

                        var rBlock = astroB.uRadius;
                        if (rBlock < 1)
                            continue;

                        var dxBlock = (float)astroB.uPos.x - v.x;
                        var dyBlock = (float)astroB.uPos.y - v.y;
                        var dzBlock = (float)astroB.uPos.z - v.z;

                        var dotBlock = dxBlock * dx + dyBlock * dy + dzBlock * dz;
                        if (dotBlock <= 0)
                            continue;

                        var distABSq = dxBlock * dxBlock + dyBlock * dyBlock + dzBlock * dzBlock;
                        var ratioSq = dotBlock * dotBlock / distSq;

                        // if corpse is overlapped with shot segment
                        if (distABSq - ratioSq < rBlock * rBlock && distSq > ratioSq)
                        {
                            blockCorpse = true;
                            break;
                        }
                    }
                }

                if (blockCorpse)
                    continue;
                

                // Space candidates get no random jitter, and the result records originAstroId as
                // the target astro.
                if (distSq < num3)
                {
                    num3 = distSq;
                    result.id = reference3.id;
                    result.astroId = reference3.originAstroId;
                }
            }
        }
        return result;
    }

    


    /// <summary>
    /// Fills laserTargetManual or ammoTargetManual for the given type instead of returning a value,
    /// and only chooses enemies inside the cursor cone. Ranges are three times the weapon range. It
    /// returns early when either slot already holds an id, so callers must clear the ids they want
    /// refilled.
    /// </summary>
    public void SearchTargetManually(EAmmoType ammoType, bool searchLocal, bool searchSpace)
    {
        if (ammoType == EAmmoType.None)
        {
            return;
        }
        if (this.localFactory == null)
        {
            searchLocal = false;
        }
        if (!searchLocal && !searchSpace)
        {
            return;
        }
        float localRange = 0f;
        float spaceRange = 0f;
        if (searchLocal)
        {
            // Tripled range: a weapon with local range 50 can be given a manual target from 150
            // units away, and CanAttackHatredTarget clears a target beyond that tripled range.
            localRange = GetAmmoLocalAttackRange(ammoType) * 3f;
        }
        if (searchSpace)
        {
            spaceRange = GetAmmoSpaceAttackRange(ammoType) * 3f;
        }
        if (ammoType == EAmmoType.Laser)
        {
            if (mecha.laserHatredTarget.notNull && CanAttackHatredTarget(ref mecha.laserHatredTarget, localRange, spaceRange, true))
            {
                this.laserTargetManual = mecha.laserHatredTarget.skillTarget;
            }
        }
        else if (mecha.ammoHatredTarget.notNull && CanAttackHatredTarget(ref mecha.ammoHatredTarget, localRange, spaceRange, true))
        {
            this.ammoTargetManual = mecha.ammoHatredTarget.skillTarget;
        }
        // After the hatred check, an id in either slot ends the search, including an id in the
        // other turret's slot.
        if (this.laserTargetManual.id > 0 || this.ammoTargetManual.id > 0)
        {
            return;
        }
        // num tracks the best score among in-range candidates, and num2 a separate score for
        // missile targets taken from the defence system's global list.
        float num = 1E+10f;
        float num2 = 1E+10f;
        this.laserTargetManual.type = ETargetType.Enemy;
        this.ammoTargetManual.type = ETargetType.Enemy;
        float viewAngle = Mathf.Cos(GameCamera.main.fieldOfView * 0.043f * 0.017453292f);
        Vector3 vector = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
        Vector3 vector2 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(vector);
        Ray ray = GameCamera.main.ScreenPointToRay(vector2);
        float origX = ray.origin.x;
        float origY = ray.origin.y;
        float origZ = ray.origin.z;
        float dirX = ray.direction.x;
        float dirY = ray.direction.y;
        float dirZ = ray.direction.z;
        float diffX = 0f;
        float diffY = 0f;
        float diffZ = 0f;
        if (searchLocal)
        {
            EnemyData[] enemyPool = this.localFactory.enemyPool;
            TimedSkillTarget[] array = this.localFactory.defenseSystem.globalTargets;
            int enemyCursor = this.localFactory.enemyCursor;
            Vector3 vector3 = mecha.skillCastRightL + mecha.skillCastLeftL;
            vector3 /= 2f;
            float num3 = localRange;
            float num4 = num3 * num3;
            float x = vector3.x;
            float y = vector3.y;
            float z = vector3.z;
            // numX..numZ are the centre minus the ray origin, so adding them to an
            // enemy-minus-centre offset gives the enemy-minus-origin vector used in the cone test.
            float numX = x - origX;
            float numY = y - origY;
            float numZ = z - origZ;
            for (int i = 1; i < enemyCursor; i++)
            {
                ref EnemyData reference = ref enemyPool[i];
                if (reference.id == i && !reference.isInvincible)
                {
                    float num7 = (float)reference.pos.x - x;
                    float num8 = (float)reference.pos.y - y;
                    float num9 = (float)reference.pos.z - z;
                    diffX = num7 + numX;
                    diffY = num8 + numY;
                    diffZ = num9 + numZ;
                    var diffLen = (float)System.Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
                    // The cone test comes before the range test: an enemy outside the cursor cone
                    // is ignored even when it is the nearest.
                    if ((diffX * dirX + diffY * dirY + diffZ * dirZ) / diffLen > viewAngle)
                    {
                        var distSq = num7 * num7 + num8 * num8 + num9 * num9;
                        if (distSq <= num4)
                        {
                            float num10 = distSq + (float)RandomTable.Integer(ref rtseed, 60);
                            if (num10 < num)
                            {
                                num = num10;
                                if (ammoType == EAmmoType.Laser)
                                {
                                    this.laserTargetManual.id = reference.id;
                                    this.laserTargetManual.astroId = this.localAstroId;
                                }
                                else
                                {
                                    this.ammoTargetManual.id = reference.id;
                                    this.ammoTargetManual.astroId = this.localAstroId;
                                }
                            }
                        }
                        else if (ammoType == EAmmoType.Missile)
                        {
                            // For missiles, an enemy inside the cone but beyond range can still be
                            // chosen if the local defence system lists it in globalTargets; it is
                            // scored against num2 rather than num.
                            for (int j = 0; j < this.localFactory.defenseSystem.localGlobalTargetCursor; j++)
                            {
                                if (array[j].type == ETargetType.Enemy && array[j].id == reference.id)
                                {
                                    float num11 = distSq + (float)RandomTable.Integer(ref rtseed, 60);
                                    if (num11 < num2)
                                    {
                                        num2 = num11;
                                        this.ammoTargetManual.id = reference.id;
                                        this.ammoTargetManual.astroId = this.localAstroId;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Only when no planet enemy qualified are ground bases checked, through their relay
            // enemies, which live in the space pool but must sit on this planet.
            if (this.laserTargetManual.id == 0 && this.ammoTargetManual.id == 0)
            {
                EnemyData[] enemyPoolR = this.spaceSector.enemyPool;
                DFGBaseComponent[] enemyBaseBuffer = this.localFactory.enemySystem.bases.buffer;
                for (int i = 1, bases = this.localFactory.enemySystem.bases.cursor; i < bases; i ++)
                {
                    var baseComp = enemyBaseBuffer[i];
                    
                    if (baseComp == null || baseComp.id != i)
                        continue;

                    // A base counts only if its relayEnemyId points at a live slot in the space
                    // pool.
                    if (baseComp.relayEnemyId <= 0 || enemyPoolR[baseComp.relayEnemyId].id != baseComp.relayEnemyId)
                        continue;

                    ref var enemy = ref enemyPoolR[baseComp.relayEnemyId];

                    if(enemy.astroId != localAstroId)
                        continue;

                    float diffX2 = (float)enemy.pos.x - x;
                    float rangeSq = diffX2 * diffX2;
                    if (rangeSq > num4)
                        continue;

                    float diffY2 = (float)enemy.pos.y - y;
                    float rangeSq2 = diffY2 * diffY2;
                    if (rangeSq2 > num4)
                        continue;

                    float diffZ2 = (float)enemy.pos.z - z;
                    float rangeSq3 = diffZ2 * diffZ2;
                    if (rangeSq3 > num4)
                        continue;

                    float distSq = rangeSq + rangeSq2 + rangeSq3;

                    if (distSq > num4)
                        continue;

                    diffX = diffX2 + numX;
                    diffY = diffY2 + numY;
                    diffZ = diffZ2 + numZ;
                    var diffLen = (float)System.Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);

                    if ((diffX * dirX + diffY * dirY + diffZ * dirZ) / diffLen <= viewAngle)
                        continue;

                    // Relay candidates compete on plain squared distance, with no jitter.
                    if (distSq >= num)
                        continue;

                    num = distSq;
                    if (ammoType == EAmmoType.Laser)
                    {
                        this.laserTargetManual.id = enemy.id;
                        this.laserTargetManual.astroId = enemy.originAstroId;
                    }
                    else
                    {
                        this.ammoTargetManual.id = enemy.id;
                        this.ammoTargetManual.astroId = enemy.originAstroId;
                    }
                }
            }
        }
        if (searchSpace)
        {
            num *= 100f; // 100 for distance comparison
            var cameraPos = GameMain.data.relativePos;
            var cameraRot = GameMain.data.relativeRot;
            VectorLF3 objUPos = VectorLF3.zero;
            Vector3 v = (Vector3)this.mecha.skillTargetUCenter;
            EnemyDFHiveSystem[] dfHivesByAstro = this.spaceSector.dfHivesByAstro;
            var areaA = this.spaceSector.galaxyAstros;
            float num4 = spaceRange * spaceRange;
            SpaceColliderLogic obj = this.spaceSector.physics.spaceColliderLogic;

            // The enemy directly under the cursor is tried first. It is taken at once if it is
            // live, passes the star filter, is within range and beats the best score, and it skips
            // the cone and occlusion tests.
            int selected = 0;
            if(obj.cursorCastAllCount > 0 && obj.cursorCastAll[selected].objType == EObjectType.Enemy && obj.cursorCastAll[selected].objId > 0)
            {
                ref EnemyData enemy = ref spaceSector.enemyPool[obj.cursorCastAll[selected].objId];

                if(enemy.id == obj.cursorCastAll[selected].objId)
                {
                    var flag = true;

                    // The same star filter as in SearchTarget, held in a flag instead of a
                    // continue; a null origin hive still passes.
                    if (enemy.dfTinderId == 0)
                    {
                        if (this.localStar == null)
                            flag = false;

                        var originHive = dfHivesByAstro[enemy.originAstroId - 1000000];
                        if (originHive != null && originHive.starData != localStar)
                            flag = false;
                    }

                    if(flag)
                    {
                        this.spaceSector.TransformFromAstro_ref(enemy.astroId, out objUPos, ref enemy.pos);

                        var dx = (float)(objUPos.x - v.x);
                        float dxSq = dx * dx;
                        if (dxSq <= num4)
                        {
                            var dy = (float)(objUPos.y - v.y);
                            float dySq = dy * dy;
                            if (dySq <= num4)
                            {
                                var dz = (float)(objUPos.z - v.z);
                                float dzSq = dz * dz;
                                if (dzSq <= num4)
                                {
                                    float distSq = dxSq + dySq + dzSq;
                                    if (distSq <= num4 && distSq < num)
                                    {
                                        
                                        if (ammoType == EAmmoType.Laser)
                                        {
                                            this.laserTargetManual.id = enemy.id;
                                            this.laserTargetManual.astroId = enemy.originAstroId;
                                        }
                                        else
                                        {
                                            this.ammoTargetManual.id = enemy.id;
                                            this.ammoTargetManual.astroId = enemy.originAstroId;

                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            EnemyData[] enemyPool2 = this.spaceSector.enemyPool;
            int enemyCursor2 = this.spaceSector.enemyCursor;
            // Full scan of the space side, running the cheaper tests first: range, then cone, then
            // score, then occlusion. Each enemy that passes lowers num, so the nearest passing
            // enemy ends up as the target.
            for (int j = 0; j < enemyCursor2; j++)
            {
                ref EnemyData enemy = ref enemyPool2[j];
                if (enemy.id == 0)
                    continue;

                if (enemy.dfTinderId == 0)
                {
                    if (this.localStar == null)
                        continue;

                    var originHive = dfHivesByAstro[enemy.originAstroId - 1000000];
                    if (originHive != null && originHive.starData != localStar)
                        continue;
                }

                this.spaceSector.TransformFromAstro_ref(enemy.astroId, out objUPos, ref enemy.pos);
                var diffUX = (float)(objUPos.x - v.x);
                float rangeUSq = diffUX * diffUX;
                if (rangeUSq > num4)
                    continue;
                var diffUY = (float)(objUPos.y - v.y);
                float rangeUSq2 = diffUY * diffUY;
                if (rangeUSq2 > num4)
                    continue;
                var diffUZ = (float)(objUPos.z - v.z);
                float rangeUSq3 = diffUZ * diffUZ;
                if (rangeUSq3 > num4)
                    continue;

                float distSq = rangeUSq + rangeUSq2 + rangeUSq3;
                if (distSq > num4)
                    continue;

                // For enemies on the loaded planet the raw local position is used against the ray
                // origin; the rest are converted into the camera-relative frame first.
                if (this.localFactory != null && localAstroId == enemy.astroId)
                {
                    diffX = (float)enemy.pos.x - origX;
                    diffY = (float)enemy.pos.y - origY;
                    diffZ = (float)enemy.pos.z - origZ;
                }
                else
                {
                    VectorLF3 objLocalPos = objUPos - cameraPos;
                    Maths.QInvRotateLF_ref(ref cameraRot, ref objLocalPos, ref objLocalPos);
                    diffX = (float)objLocalPos.x - origX;
                    diffY = (float)objLocalPos.y - origY;
                    diffZ = (float)objLocalPos.z - origZ;
                }

                var diffLen = (float)System.Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
                if ((diffX * dirX + diffY * dirY + diffZ * dirZ) / diffLen <= viewAngle)
                    continue;

                if (distSq >= num)
                    continue;


                var blockCorpse = false;
                if (enemy.astroId >= 100 && enemy.astroId <= 204899)
                {
                    var v1 = enemy.astroId / 100 * 100;
                    for (int i = v1; i < v1 + 8; i++)
                    {
                        var astroB = areaA[i];

                        var rBlock = astroB.uRadius;
                        if (rBlock < 1)
                            continue;

                        // Occlusion uses the universe offsets diffUX..diffUZ measured from the
                        // mecha centre, not the camera-frame cone offsets.
                        var dxBlock = (float)astroB.uPos.x - (float)v.x;
                        var dyBlock = (float)astroB.uPos.y - (float)v.y;
                        var dzBlock = (float)astroB.uPos.z - (float)v.z;

                        var dotBlock = dxBlock * diffUX + dyBlock * diffUY + dzBlock * diffUZ;
                        if (dotBlock <= 0)
                            continue;

                        var distABSq = dxBlock * dxBlock + dyBlock * dyBlock + dzBlock * dzBlock;
                        var ratioSq = dotBlock * dotBlock / distSq;

                        // if corpse is overlapped with shot segment
                        if (distABSq - ratioSq < rBlock * rBlock && distSq > ratioSq)
                        {
                            blockCorpse = true;
                            break;
                        }
                    }
                }
                
                if (blockCorpse)
                    continue;
                

                num = distSq;
                if (ammoType == EAmmoType.Laser)
                {
                    this.laserTargetManual.id = enemy.id;
                    this.laserTargetManual.astroId = enemy.originAstroId;
                }
                else
                {
                    this.ammoTargetManual.id = enemy.id;
                    this.ammoTargetManual.astroId = enemy.originAstroId;
                }
            }
        }
    }

    /// <summary>
    /// Returns the mecha's local range for the type; None or any unlisted type gives 0, which turns
    /// that side off in CanAttackHatredTarget.
    /// </summary>
    public float GetAmmoLocalAttackRange(EAmmoType ammoType)
    {
        switch (ammoType)
        {
            case EAmmoType.Bullet:
                return this.mecha.bulletLocalAttackRange;
            case EAmmoType.Laser:
                return this.mecha.laserLocalAttackRange;
            case EAmmoType.Cannon:
                return this.mecha.cannonLocalAttackRange;
            case EAmmoType.Plasma:
                return this.mecha.plasmaLocalAttackRange;
            case EAmmoType.Missile:
                return this.mecha.missileLocalAttackRange;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Space counterpart of GetAmmoLocalAttackRange, with the same fallback of 0.
    /// </summary>
    public float GetAmmoSpaceAttackRange(EAmmoType ammoType)
    {
        switch (ammoType)
        {
            case EAmmoType.Bullet:
                return this.mecha.bulletSpaceAttackRange;
            case EAmmoType.Laser:
                return this.mecha.laserSpaceAttackRange;
            case EAmmoType.Cannon:
                return this.mecha.cannonSpaceAttackRange;
            case EAmmoType.Plasma:
                return this.mecha.plasmaSpaceAttackRange;
            case EAmmoType.Missile:
                return this.mecha.missileSpaceAttackRange;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Fires one shot at the target and returns true if a shot was issued. It resolves the enemy
    /// from the local or space pool, spawns the shot through a Shoot_ method, then records hatred
    /// both on the enemy's base or hive and on the mecha's own hatred target.
    /// </summary>
    public bool ShootTarget(EAmmoType ammoType, SkillTarget target)
    {
        if (ammoType == EAmmoType.None)
        {
            return false;
        }
        if (target.id == 0)
        {
            return false;
        }

        // A target counts as local exactly when its astroId equals the loaded factory's astro id.
        bool isLocalTarget = target.astroId == this.localAstroId;

        // Non-local ids from 1 to 1000000 are refused; 0 and ids above 1000000 are looked up in
        // the space pool.
        if (!isLocalTarget && target.astroId != 0 && target.astroId <= 1000000)
        {
            return false;
        }

        ref EnemyData enemy = ref (isLocalTarget ? this.localFactory.enemyPool : this.spaceSector.enemyPool)[target.id];

        if (enemy.id != target.id) // redundant, its pre-checked
        {
            return false;
        }

        int actualDamage = 0;
        if (ammoType != EAmmoType.Laser)
        {
            actualDamage = mecha.ammoDamage;
            if (isLocalTarget)
            {
                // Dispatch uses mecha.activeAmmoType rather than the ammoType argument; plasma and
                // missiles use one method for both sides.
                switch (this.mecha.activeAmmoType)
                {
                    case EAmmoType.Bullet:
                        Shoot_Gauss_Local(ref enemy, actualDamage);
                        break;
                    case EAmmoType.Cannon:
                        Shoot_Cannon_Local(ref enemy, actualDamage);
                        break;
                    case EAmmoType.Plasma:
                        Shoot_Plasma(ref enemy, actualDamage);
                        break;
                    case EAmmoType.Missile:
                        Shoot_Missile(ref enemy, actualDamage);
                        break;
                    default:
                        return false;
                }
            }
            else
            {
                switch (this.mecha.activeAmmoType)
                {
                    case EAmmoType.Bullet:
                        Shoot_Gauss_Space(ref enemy, actualDamage);
                        break;
                    case EAmmoType.Cannon:
                        Shoot_Cannon_Space(ref enemy, actualDamage);
                        break;
                    case EAmmoType.Plasma:
                        Shoot_Plasma(ref enemy, actualDamage);
                        break;
                    case EAmmoType.Missile:
                        Shoot_Missile(ref enemy, actualDamage);
                        break;
                    default:
                        return false;
                }
            }
        }
        else
        {
            // The laser first tests turret energy for the chosen side; without enough energy
            // nothing is fired and false is returned.
            if (!mecha.TestLaserTurretEnergy(isLocalTarget))
            {
                return false;
            }
            if (isLocalTarget)
            {
                actualDamage = mecha.laserLocalActualDamage;
                Shoot_Laser_Local(ref enemy, actualDamage);
            }
            else
            {
                actualDamage = mecha.laserSpaceActualDamage;
                Shoot_Laser_Space(ref enemy, actualDamage);
            }
        }

        // Hatred toward the player is added only when damage is positive: for local enemies
        // through their owning base, and for space enemies through their origin hive, each after
        // checking that the base or hive id matches.
        if (actualDamage > 0)
        {
            // hostile shots

            if (isLocalTarget)
            {
                if (enemy.owner > 0)
                {
                    var enemyBase = this.localFactory.enemySystem.bases[enemy.owner];
                    if(enemyBase != null && enemyBase.id == enemy.owner)
                    {
                        this.skillSystem.AddGroundEnemyHatred(enemyBase, ref enemy, ETargetType.Player, 1);
                    }
                }
            }
            else
            {
                if (enemy.originAstroId > 0)
                {
                    var hive = this.spaceSector.GetHiveByAstroId(enemy.originAstroId);
                    if(hive != null && hive.hiveAstroId == enemy.originAstroId)
                    {
                        this.skillSystem.AddSpaceEnemyHatred(hive, ref enemy, ETargetType.Player, this.localAstroId, 1);
                    }
                }
            }
        }

        // Relay enemies never become the mecha's hatred target; others gain 20 per hit, capped at
        // 70 for moving enemies and 1 for static ones.
        if (enemy.dfRelayId == 0)
        {
            var hateVal = enemy.@dynamic ? MAX_HATE_VALUE_DYNAMIC : MAX_HATE_VALUE_STATIC;

            if (ammoType == EAmmoType.Laser)
                mecha.HateLaserTarget(target.astroId, target.id, HATE_VALUE_BY_ATTACK, hateVal, 0.667f);
            else
                mecha.HateAmmoTarget(target.astroId, target.id, HATE_VALUE_BY_ATTACK, hateVal, 0.667f);
        }

        return true;
    }

    /// <summary>
    /// Adds a one-shot local beam from the right cast point to the enemy and plays the laser sound;
    /// the damage travels with the shot entry in the skill system.
    /// </summary>
    public void Shoot_Laser_Local(ref EnemyData enemy, int actualDamage)
    {
        ref LocalLaserOneShot localLaserOneShot = ref skillSystem.mechaLocalLaserOneShots.Add();
        localLaserOneShot.astroId = this.localAstroId;
        localLaserOneShot.hitIndex = HATE_VALUE_BY_ATTACK;
        localLaserOneShot.target.type = ETargetType.Enemy;
        localLaserOneShot.target.id = enemy.id;
        localLaserOneShot.caster.type = ETargetType.Player;
        localLaserOneShot.caster.id = 1;
        localLaserOneShot.beginPos = this.mecha.skillCastRightL;
        Vector3 endPos = (Vector3)enemy.pos;
        // Static enemies are aimed half their rough model height above their base, along the
        // planet's up direction given by the normalised local position; for example, a height of
        // 10 lifts the end point by 5.
        if (!enemy.@dynamic)
        {
            endPos += endPos.normalized * (SkillSystem.RoughHeightByModelIndex[(int)enemy.modelIndex] * 0.5f);
        }
        localLaserOneShot.endPos = endPos;
        localLaserOneShot.damage = actualDamage;
        localLaserOneShot.life = 10;
        localLaserOneShot.mask = ETargetTypeMask.Enemy;
        this.skillSystem.audio.AddPlayerAudio(312, 1.2f, player.position);
    }

    public void Shoot_Laser_Space(ref EnemyData enemy, int actualDamage)
    {
        ref SpaceLaserOneShot obj = ref skillSystem.mechaSpaceLaserOneShots.Add();
        // Space beams are registered against the local star's astro id, or 0 outside any star.
        obj.astroId = localStar != null ? localStar.astroId : 0;
        obj.hitIndex = 24;
        obj.target.type = ETargetType.Enemy;
        obj.target.id = enemy.id;
        obj.target.astroId = enemy.originAstroId;
        obj.caster.type = ETargetType.Player;
        obj.caster.id = 1;
        obj.beginPosU = mecha.skillCastRightU;
        Vector3 velocity;
        // The end point is the target's current universe position, led by one frame (1/60 s) of
        // its velocity.
        this.skillSystem.GetObjectUPositionAndVelocity(ref obj.target, out obj.endPosU, out velocity);
        obj.endPosU += (VectorLF3)velocity * 0.016666666666666666;
        // muzzleOffset is the cast point relative to the mecha centre, rotated into the player's
        // own frame.
        obj.muzzleOffset = (Vector3)Maths.QInvRotateLF(this.player.uRotation, mecha.skillCastRightU - mecha.skillTargetUCenter);
        obj.damage = actualDamage;
        obj.life = 15;
        obj.extendedDistWhenMiss = 50;
        obj.mask = ETargetTypeMask.Enemy;
        this.skillSystem.audio.AddPlayerAudio(312, 1.2f, player.position);
    }

    /// <summary>
    /// Spawns a local gauss projectile from the left cast point with velocity lead, and books its
    /// damage against the target's incoming hp.
    /// </summary>
    public void Shoot_Gauss_Local(ref EnemyData enemy, int actualDamage)
    {
        ref LocalGeneralProjectile localGeneralProjectile = ref skillSystem.mechaLocalGaussProjectiles.Add();
        localGeneralProjectile.astroId = this.localAstroId;
        localGeneralProjectile.hitIndex = 19;
        localGeneralProjectile.target.type = ETargetType.Enemy;
        localGeneralProjectile.target.id = enemy.id;
        localGeneralProjectile.caster.type = ETargetType.Player;
        localGeneralProjectile.caster.id = 1;
        localGeneralProjectile.speed = 2.5f;
        localGeneralProjectile.pos = mecha.skillCastLeftL;
        Vector3 targetPos = (Vector3)enemy.pos;
        if (!enemy.@dynamic)
        {
            targetPos += targetPos.normalized * (SkillSystem.RoughHeightByModelIndex[(int)enemy.modelIndex] * 0.5f);
        }
        // Speed is per tick, so multiplying by 60 gives units per second. The flight time is
        // distance over that speed: 75 units at 2.5 takes 75/150 = 0.5 s, and the aim point moves
        // by 0.5 s of enemy velocity.
        float num = (targetPos - localGeneralProjectile.pos).magnitude / (localGeneralProjectile.speed * 60f);
        localGeneralProjectile.dir = (targetPos + num * enemy.vel - localGeneralProjectile.pos).normalized;
        localGeneralProjectile.damage = actualDamage;
        localGeneralProjectile.life = 36;
        localGeneralProjectile.lifemax = 36;
        localGeneralProjectile.mask = ETargetTypeMask.Enemy;
        SkillTarget skillTarget = default(SkillTarget);
        skillTarget.type = localGeneralProjectile.target.type;
        skillTarget.id = localGeneralProjectile.target.id;
        skillTarget.astroId = localGeneralProjectile.astroId;
        // The target's CombatStat tracks damage already in flight through hpIncoming, and the
        // projectile keeps that stat's id.
        ref CombatStat ptr = ref skillSystem.GetCombatStat(skillTarget);
        ptr.hpIncoming -= localGeneralProjectile.damage;
        localGeneralProjectile.targetCombatStatId = ptr.id;
        // Only a shot from muzzle index 0 plays the firing sound.
        if (mecha.ammoMuzzleIndex == 0)
        {
            this.skillSystem.audio.AddPlayerAudio(313, 1.2f, player.position);
        }
        // Static enemies owned by a ground base report the incoming projectile to that base, by
        // projectile id and skill type.
        if (enemy.owner > 0 && !enemy.@dynamic)
        {
            DFGBaseComponent dFGBaseComponent = localFactory.enemySystem.bases[enemy.owner];
            if (dFGBaseComponent != null && dFGBaseComponent.id == enemy.owner)
            {
                dFGBaseComponent.AddIncomingSkill(localGeneralProjectile.id, ESkillType.MechaLocalGaussProjectiles);
            }
        }
    }

    /// <summary>
    /// Spawns a space gauss projectile with lead. The flight time comes from a speed that depends
    /// on distance, and the velocity is chosen so the projectile reaches the predicted target point
    /// in that time.
    /// </summary>
    public void Shoot_Gauss_Space(ref EnemyData enemy, int actualDamage)
    {
        ref GeneralProjectile generalProjectile = ref skillSystem.mechaSpaceGaussProjectiles.Add();
        // The projectile's astro id is the loaded planet's, else the local star's, else 0.
        if (localFactory != null)
        {
            generalProjectile.astroId = this.localAstroId;
        }
        else if (localStar != null)
        {
            generalProjectile.astroId = localStar.astroId;
        }
        else
        {
            generalProjectile.astroId = 0;
        }
        generalProjectile.hitIndex = 34;
        generalProjectile.target.type = ETargetType.Enemy;
        generalProjectile.target.id = enemy.id;
        generalProjectile.target.astroId = enemy.originAstroId;
        generalProjectile.caster.type = ETargetType.Player;
        generalProjectile.caster.id = 1;
        // The spawn point is stepped back by one frame of player motion.
        generalProjectile.uPos = mecha.skillCastLeftU - this.player.uVelocity * DELTA_TIME;
        VectorLF3 targetPos;
        Vector3 targetVel;

        this.skillSystem.GetObjectUPositionAndVelocity(ref generalProjectile.target, out targetPos, out targetVel);

        Vector3 calcVel = (Vector3)(targetPos - generalProjectile.uPos);


        double vx = calcVel.x;
        double vy = calcVel.y;
        double vz = calcVel.z;
        var distSq = vx * vx + vy * vy + vz * vz;
        // Speed is five times the distance, clamped to 200..20000, so flights between 40 and 4000
        // units take 0.2 s, nearer ones less and farther ones up to 0.5 s at 10000 units. For
        // example, 1000 units gives speed 5000, so 0.2 s, or 0.1833 s after one frame is
        // subtracted.
        var speed = System.Math.Sqrt(distSq) * 5;

        if (speed < 200)
        {
            speed = 200; 
        }
        else if (speed > 20000)
        {
            speed = 20000;
        }

        var travelTime = (float)(System.Math.Sqrt(distSq) / speed);
        
        travelTime -= DELTA_TIME * 1f;

        // Enemies on a hive astro (id above 1000000) get extra lead along the direction from the
        // target toward the star, sized by the hive orbit's estimated offset over the flight time.
        if (enemy.astroId > 1000000)
        {
            var dfHive = this.spaceSector.dfHivesByAstro[enemy.astroId - 1000000];
            Vector3 vector4 = (Vector3)((dfHive.starData.uPosition - targetPos).normalized);
            calcVel += vector4 * dfHive.hiveAstroOrbit.GetEstimatePointOffset(travelTime);
        }

        // Velocity is the offset to the target plus the target's velocity times the flight time,
        // all divided by the flight time; uVelObj is that velocity relative to the player.
        generalProjectile.uVel = (calcVel + targetVel * travelTime) / travelTime;
        generalProjectile.uVelObj = generalProjectile.uVel - (Vector3)this.player.uVelocity;
        generalProjectile.damage = actualDamage;
        generalProjectile.mask = ETargetTypeMask.Enemy;
        generalProjectile.life = 120;
        generalProjectile.lifemax = 120;
        ref CombatStat ptr = ref skillSystem.GetCombatStat(generalProjectile.target);
        ptr.hpIncoming -= generalProjectile.damage;
        generalProjectile.targetCombatStatId = ptr.id;
        if (mecha.ammoMuzzleIndex == 0)
        {
            this.skillSystem.audio.AddPlayerAudio(313, 1.2f, player.position);
        }
    }

    /// <summary>
    /// Alerts the enemy's owning base at the enemy's position, then launches a local cannonade at
    /// the enemy's current position. It aims at a point rather than following the enemy, and its
    /// mask also includes vegetation.
    /// </summary>
    public void Shoot_Cannon_Local(ref EnemyData enemy, int actualDamage)
    {
        if (enemy.owner > 0)
        {
            var enemyBase = this.localFactory.enemySystem.bases[enemy.owner];
            if (enemyBase != null && enemyBase.id == enemy.owner)
            {
                enemyBase.UnderAttack((Vector3)enemy.pos, 15f, 120);
            }
        }

        ref LocalCannonade localCannonade = ref skillSystem.mechaLocalCannonades.Add();
        localCannonade.astroId = this.localAstroId;
        localCannonade.hitIndex = 18;
        localCannonade.minorHitIndex = 17;
        localCannonade.caster.type = ETargetType.Player;
        localCannonade.caster.id = 1;
        localCannonade.targetPos = (Vector3)enemy.pos;
        localCannonade.distance = (localCannonade.targetPos - mecha.skillCastLeftL).magnitude;
        localCannonade.speed = 8f;
        localCannonade.damage = actualDamage;
        localCannonade.blastRadius0 = SkillSystem.localCannonadeBlastRadius0;
        localCannonade.blastRadius1 = SkillSystem.localCannonadeBlastRadius1;
        localCannonade.blastFalloff = SkillSystem.localCannonadeBlastFalloff;
        localCannonade.mask = (ETargetTypeMask.Vegetable | ETargetTypeMask.Enemy);
        localCannonade.life = 3;
        this.skillSystem.audio.AddPlayerAudio(314, 2.1f, player.position);
    }

    /// <summary>
    /// Launches a space cannonade at the target's current universe position and records the
    /// target's velocity separately. The blast values use the local set while a planet is local and
    /// the space set otherwise.
    /// </summary>
    public void Shoot_Cannon_Space(ref EnemyData enemy, int actualDamage)
    {
        ref GeneralCannonade generalCannonade = ref skillSystem.mechaSpaceCannonades.Add();
        // Unlike the gauss and plasma shots, the astro id here is the enemy's own astroId.
        generalCannonade.astroId = enemy.astroId;
        generalCannonade.hitIndex = 38;
        SkillTarget skillTarget = default(SkillTarget);
        skillTarget.type = ETargetType.Enemy;
        skillTarget.id = enemy.id;
        skillTarget.astroId = enemy.originAstroId;
        skillSystem.GetObjectUPosition(ref skillTarget, out generalCannonade.targetUPos);
        generalCannonade.distance = (float)((generalCannonade.targetUPos - mecha.skillCastLeftU).magnitude);
        generalCannonade.speed = 360f;
        generalCannonade.damage = actualDamage;
        if (localPlanet != null)
        {
            generalCannonade.blastRadius0 = SkillSystem.localCannonadeBlastRadius0;
            generalCannonade.blastRadius1 = SkillSystem.localCannonadeBlastRadius1;
            generalCannonade.blastFalloff = SkillSystem.localCannonadeBlastFalloff;
        }
        else
        {
            generalCannonade.blastRadius0 = SkillSystem.spaceCannonadeBlastRadius0;
            generalCannonade.blastRadius1 = SkillSystem.spaceCannonadeBlastRadius1;
            generalCannonade.blastFalloff = SkillSystem.spaceCannonadeBlastFalloff;
        }
        generalCannonade.mask = ETargetTypeMask.Enemy;
        generalCannonade.caster.type = ETargetType.Player;
        generalCannonade.caster.id = 1;
        skillSystem.GetObjectUVelocity(ref skillTarget, out generalCannonade.targetVel);
        generalCannonade.life = 3;
        this.skillSystem.audio.AddPlayerAudio(314, 2.1f, player.position);
    }

    /// <summary>
    /// Serves both local and space targets, with the same clamped-speed lead as Shoot_Gauss_Space.
    /// </summary>
    public void Shoot_Plasma(ref EnemyData enemy, int actualDamage)
    {
        ref GeneralProjectile generalProjectile = ref skillSystem.mechaPlasmas.Add();
        if (localFactory != null)
        {
            generalProjectile.astroId = this.localAstroId;
        }
        else if (localStar != null)
        {
            generalProjectile.astroId = localStar.astroId;
        }
        else
        {
            generalProjectile.astroId = 0;
        }
        generalProjectile.hitIndex = 23;
        generalProjectile.target.type = ETargetType.Enemy;
        generalProjectile.target.id = enemy.id;
        generalProjectile.target.astroId = enemy.originAstroId;
        generalProjectile.caster.type = ETargetType.Player;
        generalProjectile.caster.id = 1;
        generalProjectile.uPos = mecha.skillCastLeftU - player.uVelocity * DELTA_TIME;
        VectorLF3 targetPos;
        Vector3 targetVel;

        this.skillSystem.GetObjectUPositionAndVelocity(ref generalProjectile.target, out targetPos, out targetVel);
        Vector3 calcVel = (Vector3)(targetPos - generalProjectile.uPos);


        var vx = calcVel.x;
        var vy = calcVel.y;
        var vz = calcVel.z;
        var distSq = vx * vx + vy * vy + vz * vz;
        var speed = System.Math.Sqrt(distSq) * 5;

        if (speed < 200)
        {
            speed = 200; 
        }
        else if (speed > 20000)
        {
            speed = 20000;
        }

        var travelTime = (float)(System.Math.Sqrt(distSq) / speed);
        travelTime -= DELTA_TIME * 1f;
        if (enemy.astroId > 1000000)
        {
            var dfHive = this.spaceSector.dfHivesByAstro[enemy.astroId - 1000000];
            Vector3 vector4 = (Vector3)((dfHive.starData.uPosition - targetPos).normalized);
            calcVel += vector4 * dfHive.hiveAstroOrbit.GetEstimatePointOffset(travelTime);
        }

        int itemId = mecha.activeAmmoProto.ID;

        generalProjectile.uVel = (calcVel + targetVel * travelTime) / travelTime;
        generalProjectile.uVelObj = generalProjectile.uVel - (Vector3)this.player.uVelocity;
        generalProjectile.damage = actualDamage;
        // Splash radius and falloff depend on the active ammo item: 1608 takes the antimatter
        // values, 1607 the plasma values, and any other item gets none.
        generalProjectile.damageRange = itemId == 1608 ? SkillSystem.antimatterDamageRadius1 : itemId == 1607 ? SkillSystem.plasmaDamageRadius1 : 0f;
        generalProjectile.damageFalloff = itemId == 1608 ? SkillSystem.antimatterDamageFalloff : itemId == 1607 ? SkillSystem.plasmaDamageFalloff : 0f;
        generalProjectile.mask = ETargetTypeMask.Enemy;
        generalProjectile.life = 120;
        generalProjectile.lifemax = 120;
        ref CombatStat ptr = ref skillSystem.GetCombatStat(generalProjectile.target);
        ptr.hpIncoming -= generalProjectile.damage;
        generalProjectile.targetCombatStatId = ptr.id;
        this.skillSystem.audio.AddPlayerAudio(316, 2f, player.position);
        // Only ground enemies on a loaded factory that are static and base-owned report the
        // incoming plasma to their base.
        if (localFactory != null && !enemy.isSpace && enemy.owner > 0 && !enemy.@dynamic)
        {
            DFGBaseComponent dFGBaseComponent = localFactory.enemySystem.bases[enemy.owner];
            if (dFGBaseComponent != null && dFGBaseComponent.id == enemy.owner)
            {
                dFGBaseComponent.AddIncomingSkill(generalProjectile.id, ESkillType.MechaPlasmas);
            }
        }
    }

    /// <summary>
    /// Alerts the owning base when the enemy originates on the local astro, then launches a missile
    /// from the mecha's left cast point, using the ammo prefab's move and turn accelerations.
    /// </summary>
    public void Shoot_Missile(ref EnemyData enemy, int actualDamage)
    {
        if (enemy.originAstroId == this.localAstroId && enemy.owner > 0)
        {
            var enemyBase = this.localFactory.enemySystem.bases[enemy.owner];
            if (enemyBase != null && enemyBase.id == enemy.owner)
            {
                enemyBase.UnderAttack((Vector3)enemy.pos, 15f, 120);
            }
        }

        ref GeneralMissile generalMissile = ref skillSystem.mechaMissiles.Add();
        // On a loaded planet, casterVel is the player's velocity minus the planet's velocity at
        // the player's position; elsewhere it is the raw player velocity.
        if (this.localFactory != null)
        {
            Vector3 local = this.player.position;
            generalMissile.nearAstroId = this.localAstroId;
            this.spaceSector.galaxyAstros[generalMissile.nearAstroId].VelocityU(ref local, out Vector3 objAstroVel);
            generalMissile.caster.astroId = this.localAstroId;
            generalMissile.casterVel = (Vector3)this.player.uVelocity - objAstroVel;
        }
        else if (GameMain.localStar != null)
        {
            generalMissile.nearAstroId = GameMain.localStar.astroId;
            generalMissile.casterVel = (Vector3)this.player.uVelocity;
        }
        else
        {
            generalMissile.nearAstroId = 0;
            generalMissile.caster.astroId = 0;
            generalMissile.casterVel = (Vector3)this.player.uVelocity;
        }
        ItemProto activeAmmoProto = this.mecha.activeAmmoProto;
        // Falls back to model index 432 when no ammo proto is active.
        generalMissile.modelIndex = (activeAmmoProto != null ? activeAmmoProto.ModelIndex : 432);
        PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[generalMissile.modelIndex];
        // The launch direction is the player's up axis in universe space; the initial velocity is
        // the player's velocity plus 80 along that axis plus a random push of 20 units.
        VectorLF3 vectorLF = Maths.QRotateLF(this.player.uRotation, new VectorLF3(0f, 1f, 0f));
        generalMissile.uPos = mecha.skillCastLeftU;
        generalMissile.uRot = Quaternion.LookRotation((Vector3)vectorLF);
        generalMissile.uVel = (Vector3)this.player.uVelocity + (Vector3)vectorLF * 80f + UnityEngine.Random.onUnitSphere * 20f;
        generalMissile.moveAcc = prefabDesc.AmmoMoveAcc;
        generalMissile.turnAcc = prefabDesc.AmmoTurnAcc;
        generalMissile.damage = actualDamage;
        generalMissile.mask = ETargetTypeMask.Enemy;
        generalMissile.life = 1;
        generalMissile.target.type = ETargetType.Enemy;
        generalMissile.target.id = enemy.id;
        generalMissile.target.astroId = enemy.originAstroId;
        generalMissile.caster.type = ETargetType.Player;
        generalMissile.caster.id = 1;
        // As with the projectiles, the missile's damage is subtracted from the target's incoming
        // hp in advance.
        ref CombatStat combatStat = ref skillSystem.GetCombatStat(generalMissile.target);
        combatStat.hpIncoming -= generalMissile.damage;
        generalMissile.targetCombatStatId = combatStat.id;
        this.skillSystem.audio.AddPlayerAudio(315, 2f, player.position);
        if (this.localFactory != null && !enemy.isSpace && enemy.owner > 0 && !enemy.@dynamic)
        {
            DFGBaseComponent dFGBaseComponent = localFactory.enemySystem.bases[enemy.owner];
            if (dFGBaseComponent != null && dFGBaseComponent.id == enemy.owner)
            {
                dFGBaseComponent.AddIncomingSkill(generalMissile.id, ESkillType.MechaMissiles);
            }
        }
    }
}
