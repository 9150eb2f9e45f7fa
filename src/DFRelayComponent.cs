/*
 * Drives one relay unit of an enemy hive. While docked it picks a landing spot on a planet of the
 * hive's star, then sails there, lands, and founds or adopts a ground base, keeps that base
 * supplied, and later flies home. Its state is held in two small integers: stage, from IN_DOCK
 * (-2) to IN_BASE (2), and direction (1 outbound, -1 returning, 0 idle or settled). RelaySailLogic
 * advances stage every tick, and any arrival sets stage to direction, so an outbound arrival lands
 * in IN_PLANET and a return arrival in IN_HIVE. Up to six carriers in carrierDatas take energy
 * from the hive to the relay and matter back: LogicTickLogisticsOrders launches them,
 * CarrierSailLogic simulates them in full or CarrierSailLogicVirtual counts their distance, and
 * SetCarrierRealized switches between the two. Init must run before use, and SetDockIndex before
 * carriers move, because Reset drops the hive and all carrier arrays.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Pool element whose ID property maps onto id. An id of 0 marks an unused relay, and Export and
/// Import use that to skip the body fields.
/// </summary>
public class DFRelayComponent : IPoolElement
{
    public int id;
    /// <summary>
    /// Index of this relay's entry in hive.sector.enemyPool. AddCarrier and SetCarrierRealized read
    /// the relay's position from there, and CarrierSailLogic uses enemyId % 60 to stagger updates
    /// of far-away carriers.
    /// </summary>
    public int enemyId;
    /// <summary>
    /// Index into hive.builders.buffer of the builder that holds this relay's own matter and
    /// energy; every supply transfer in this class goes through it.
    /// </summary>
    public int builderId;
    /// <summary>
    /// Slot in hive.relayDocks, wrapped into range by SetDockIndex; Export writes it as a short.
    /// </summary>
    public int dockIndex;
    /// <summary>
    /// Dock for dockIndex. Its pos and rot hold the relay in place while docked, and its
    /// builderIndex selects the hive builder that trades resources with this relay.
    /// </summary>
    public DFDock dock;
    /// <summary>
    /// Owning hive; null after Reset, and nearly every method dereferences it.
    /// </summary>
    public EnemyDFHiveSystem hive;
    /// <summary>
    /// Astro the relay belongs to; the sail methods index the astros array with hiveAstroId -
    /// 1000000.
    /// </summary>
    public int hiveAstroId;
    /// <summary>
    /// Planet astro id of the current target, or 0 when there is none; used to index
    /// galaxy.astrosFactory and galaxyAstros.
    /// </summary>
    public int targetAstroId;
    /// <summary>
    /// Landing point in the target planet's local frame; the search code places it 70 above the
    /// surface radius.
    /// </summary>
    public Vector3 targetLPos;
    /// <summary>
    /// Landing yaw; every use multiplies it by 360 before passing it to Maths.SphericalRotation.
    /// </summary>
    public float targetYaw;
    /// <summary>
    /// NO_BASE, VIRTUAL_BASE or REALIZED_BASE; selects which branch of LogicTickBaseMaintain runs.
    /// </summary>
    public int baseState;
    /// <summary>
    /// Index into the target planet's enemySystem.bases.buffer, or 0. A nonzero value before
    /// arrival means ArriveBase will try to adopt that existing base.
    /// </summary>
    public int baseId;
    /// <summary>
    /// Age of the base in ticks. It is counted up while the base is virtual and copied from the
    /// ground base while realized, and it sets the virtual production and consumption rates.
    /// </summary>
    public int baseTicks;
    /// <summary>
    /// Evolution carried to the base: seeded from the hive in LeaveDock and grown from hive
    /// experience while the base is virtual.
    /// </summary>
    public EvolveData baseEvolve;
    /// <summary>
    /// Countdown that LogicTickBaseMaintain decrements while the base's builder is inactive;
    /// resupply of that builder waits until it reaches 0.
    /// </summary>
    public int baseRespawnCD;
    /// <summary>
    /// 1 while heading out, -1 while heading home, 0 while idle in the dock or settled on a base;
    /// exported as an sbyte.
    /// </summary>
    public int direction;
    /// <summary>
    /// One of the IN_* codes; RelaySailLogic also reports it to animation as stage + 2, giving
    /// 0..4.
    /// </summary>
    public int stage;
    /// <summary>
    /// Relay speed, whose meaning depends on stage: exit speed near the hive, cruise speed in
    /// space, or climb speed above the planet.
    /// </summary>
    public float uSpeed;
    /// <summary>
    /// Progress counter for the landing and take-off animation in IN_BASE; cleared whenever that
    /// stage begins or ends.
    /// </summary>
    public float param0;
    /// <summary>
    /// Every carrier array and carrier loop in this class is sized 6, matching this value.
    /// </summary>
    public const int kMaxCarrierCount = 6;
    /// <summary>
    /// Simulation state per carrier slot; direction 0 marks a free slot.
    /// </summary>
    public DFCarrierData[] carrierDatas;
    /// <summary>
    /// Packed render list rebuilt by CarrierSailLogic; only the first renderCarrierCount entries
    /// are valid.
    /// </summary>
    public DFCarrierRenderingData[] carrierRenderers;
    public DFCarrierUIRenderingData[] carrierUIRenderers;
    /// <summary>
    /// Hive dock of each carrier slot, filled by SetDockIndex from the same group of six as the
    /// relay's dock.
    /// </summary>
    public DFDock[] carrierDocks;
    public int renderCarrierCount;
    public const int NO_BASE = 0;
    public const int VIRTUAL_BASE = 1;
    public const int REALIZED_BASE = 2;
    /// <summary>
    /// Stage codes are ordered so that range tests such as stage &lt;= IN_DOCK work, and arrival
    /// sets stage = direction (1 gives IN_PLANET, -1 gives IN_HIVE).
    /// </summary>
    public const int IN_DOCK = -2;
    public const int IN_HIVE = -1;
    public const int IN_SPACE = 0;
    public const int IN_PLANET = 1;
    public const int IN_BASE = 2;
    /// <summary>
    /// State of SearchTargetPlaceProcess, which runs across many key frames. searchAstroId is the
    /// chosen planet (0 means none yet) and searchBaseId a free base to adopt. searchChance counts
    /// the retries left, searchLPos holds the candidate point, and searchEntityCursor is the next
    /// entity to check (0 means the scan has not started).
    /// </summary>
    public int searchAstroId;
    public int searchBaseId;
    public int searchChance;
    public Vector3 searchLPos;
    public int searchEntityCursor;
    /// <summary>
    /// Fixed step of 1/60 second; every per-tick velocity integration in this class multiplies by
    /// it.
    /// </summary>
    private const double TICK_DELTA_TIME = 1.0 / 60;
    /// <summary>
    /// Cargo of one energy carrier and of one matter carrier. LogicTickLogisticsOrders launches a
    /// carrier only when its source holds this much above its minimum.
    /// </summary>
    public const int kCarrier_Max_Energy = 3600000;
    public const int kCarrier_Max_Matter = 6000;
    private const float kCarrier_LiftAlt_Planet = 70f;
    private const float kCarrier_LiftAlt_Hive = 300f;
    /// <summary>
    /// Same value as the 1800 used as the space speed cap, the virtual step per tick and the
    /// realized start speed of carriers.
    /// </summary>
    private const float kCarrier_Sail_Speed = 1800f;
    /// <summary>
    /// Hit points every new carrier starts with; CarrierSailLogic frees a slot whose hp drops to 0
    /// or below.
    /// </summary>
    private const int KCarrier_Max_Hp = 60000;

    /// <summary>
    /// Wraps the index into hive.relayDocks and takes six carrier docks from the aligned group of
    /// six that contains it, rotated so slot 0 has the same index as the relay dock. Example: index
    /// 13 gives a group start of 12, and slots 0..5 map to carrier docks 13, 14, 15, 16, 17, 12.
    /// hive.carrierDocks must have at least groupStart + 6 entries.
    /// </summary>
    public void SetDockIndex(int _dockIndex)
    {
        // Modulo wraps indexes past the end; for example, 25 with 24 docks becomes 1.
        dockIndex = _dockIndex % hive.relayDocks.Length;
        dock = hive.relayDocks[dockIndex];
        int groupStart = dockIndex;
        // Integer division followed by multiplication rounds down to a multiple of 6.
        groupStart /= 6;
        groupStart *= 6;
        for (int i = 0; i < 6; i++)
        {
            int offset = (i + dockIndex) % 6;
            carrierDocks[i] = hive.carrierDocks[groupStart + offset];
        }
    }

    /// <summary>
    /// Binds the relay to a hive and puts it in the docked, idle state with no target, allocating
    /// fresh six-slot carrier arrays. id, enemyId, builderId and dock are left for the caller, and
    /// SetDockIndex fills dock and carrierDocks.
    /// </summary>
    public void Init(EnemyDFHiveSystem _hive)
    {
        hive = _hive;
        hiveAstroId = _hive.hiveAstroId;
        targetAstroId = 0;
        targetLPos = Vector3.zero;
        targetYaw = 0f;
        baseState = 0;
        baseId = 0;
        baseTicks = 0;
        baseEvolve = default;
        baseRespawnCD = 0;
        direction = 0;
        stage = IN_DOCK;
        uSpeed = 0f;
        param0 = 0f;
        renderCarrierCount = 0;
        carrierDatas = new DFCarrierData[6];
        carrierRenderers = new DFCarrierRenderingData[6];
        carrierUIRenderers = new DFCarrierUIRenderingData[6];
        carrierDocks = new DFDock[6];
        searchAstroId = 0;
        searchBaseId = 0;
        searchChance = 0;
        searchLPos = Vector3.zero;
        searchEntityCursor = 0;
    }

    public int ID
    {
        get { return id; }
        set { id = value; }
    }

    /// <summary>
    /// Returns every field to its empty value and drops the hive and all carrier arrays, so no
    /// method that touches hive or carriers may run until Init is called again. The dock is zeroed
    /// with an identity rotation (w = 1).
    /// </summary>
    public void Reset()
    {
        id = 0;
        enemyId = 0;
        builderId = 0;
        dock.pos.x = 0f;
        dock.pos.y = 0f;
        dock.pos.z = 0f;
        dock.rot.x = 0f;
        dock.rot.y = 0f;
        dock.rot.z = 0f;
        dock.rot.w = 1f;
        dock.builderIndex = 0;
        hive = null;
        hiveAstroId = 0;
        targetAstroId = 0;
        targetLPos.x = 0f;
        targetLPos.y = 0f;
        targetLPos.z = 0f;
        targetYaw = 0f;
        baseState = 0;
        baseId = 0;
        baseTicks = 0;
        baseEvolve = default;
        baseRespawnCD = 0;
        direction = 0;
        stage = IN_DOCK;
        uSpeed = 0f;
        param0 = 0f;
        renderCarrierCount = 0;
        carrierDatas = null;
        carrierRenderers = null;
        carrierUIRenderers = null;
        carrierDocks = null;
        ResetSearchStates();
    }

    /// <summary>
    /// Writes a leading 0 byte and the id in 16 bits. The relay body follows only when id &gt; 0,
    /// then a carrier count of 6 and six carrier records are always written, then the seven search
    /// fields. Because of the narrow casts, dockIndex, baseId and baseRespawnCD must fit in 16 bits
    /// and baseState, direction and stage in 8 bits to round-trip. Import reads the same layout, so
    /// a new field must go into both methods at the same position.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write((byte)0);
        w.Write((ushort)id);
        if (id > 0)
        {
            w.Write(enemyId);
            w.Write(builderId);
            w.Write((short)dockIndex);
            w.Write(hiveAstroId);
            w.Write(targetAstroId);
            w.Write(targetLPos.x);
            w.Write(targetLPos.y);
            w.Write(targetLPos.z);
            w.Write(targetYaw);
            w.Write((sbyte)baseState);
            w.Write((short)baseId);
            w.Write(baseTicks);
            baseEvolve.Export(w);
            w.Write((short)baseRespawnCD);
            w.Write((sbyte)direction);
            w.Write((sbyte)stage);
            w.Write(uSpeed);
            w.Write(param0);
        }
        // Import always reads six carrier records after this count and keeps only the first count
        // of them.
        w.Write((byte)6);
        for (int i = 0; i < 6; i++)
        {
            carrierDatas[i].Export(w);
        }
        w.Write(searchAstroId);
        w.Write(searchBaseId);
        w.Write(searchChance);
        w.Write(searchLPos.x);
        w.Write(searchLPos.y);
        w.Write(searchLPos.z);
        w.Write(searchEntityCursor);
    }

    /// <summary>
    /// Mirror of Export. When the stored id is 0 the body fields are not read and keep whatever
    /// values the object already had. The carrier arrays are always reallocated, so carrierDocks
    /// holds default docks until SetDockIndex runs; hive and dock are not set here.
    /// </summary>
    public void Import(BinaryReader r)
    {
        // Leading byte written by Export; read and ignored.
        r.ReadByte();
        id = r.ReadUInt16();
        if (id > 0)
        {
            enemyId = r.ReadInt32();
            builderId = r.ReadInt32();
            dockIndex = r.ReadInt16();
            hiveAstroId = r.ReadInt32();
            targetAstroId = r.ReadInt32();
            targetLPos.x = r.ReadSingle();
            targetLPos.y = r.ReadSingle();
            targetLPos.z = r.ReadSingle();
            targetYaw = r.ReadSingle();
            baseState = r.ReadSByte();
            baseId = r.ReadInt16();
            baseTicks = r.ReadInt32();
            baseEvolve.Import(r);
            baseRespawnCD = r.ReadInt16();
            direction = r.ReadSByte();
            stage = r.ReadSByte();
            uSpeed = r.ReadSingle();
            param0 = r.ReadSingle();
        }
        carrierDatas = new DFCarrierData[6];
        carrierRenderers = new DFCarrierRenderingData[6];
        carrierUIRenderers = new DFCarrierUIRenderingData[6];
        carrierDocks = new DFDock[6];
        // Six records are always read so the stream stays aligned. Records at or beyond
        // carrierCount go into a throwaway struct, leaving their slots at default (direction 0,
        // free). Example: a count of 4 keeps slots 0-3 and reads two more records into the
        // throwaway.
        int carrierCount = r.ReadByte();
        for (int i = 0; i < 6; i++)
        {
            if (i < carrierCount)
            {
                // Import is called on the array element itself, so the loaded data lands in the
                // slot.
                carrierDatas[i].Import(r);
            }
            else
            {
                DFCarrierData discarded = default(DFCarrierData);
                discarded.Import(r);
            }
        }
        searchAstroId = r.ReadInt32();
        searchBaseId = r.ReadInt32();
        searchChance = r.ReadInt32();
        searchLPos.x = r.ReadSingle();
        searchLPos.y = r.ReadSingle();
        searchLPos.z = r.ReadSingle();
        searchEntityCursor = r.ReadInt32();
    }

    /// <summary>
    /// Turns a virtual base into a real ground base on the target planet. It bakes a growth pattern
    /// at the landing point and yaw, previews how far the base would have grown in half of
    /// baseTicks, and creates the base. It then spawns the finished structures and clears their
    /// pending work. Does nothing if the target planet has no factory, and it draws one value from
    /// hive.rtseed, which shifts the hive's later random choices.
    /// </summary>
    public void RealizePlanetBase(SpaceSector sector)
    {
        PlanetFactory planetFactory = sector.galaxy.astrosFactory[targetAstroId];
        if (planetFactory == null)
        {
            return;
        }
        _ = sector.galaxyAstros[targetAstroId];
        GrowthPattern_DFGround.Builder[] builders = planetFactory.enemySystem.BakePatternBuilders(0, RandomTable.Integer(ref hive.rtseed, 65536), targetLPos, targetYaw);
        // Only half the virtual age counts toward growth; for example, baseTicks of 7200 gives the
        // build chances for 3600 ticks.
        int initialTicks = planetFactory.enemySystem.TicksToBuildChances(baseTicks / 2);
        GrowthPattern_DFGround.BakePreview(builders, hive.seed + id, initialTicks, baseEvolve.rank, 2, 1);
        int builderCount = builders.Length;
        planetFactory.CreateEnemyPlanetBase(this, builders);
        // Builder 1 has its matter and work cleared instead of being realized as a finished enemy;
        // builder 0 is not touched.
        builders[1].matterProvided = 0;
        builders[1].workTicks = 0;
        // Each builder from index 2 that the preview gave matter becomes a finished enemy via
        // CreateEnemyFinal, and its matter and work ticks are then zeroed.
        for (int i = 2; i < builderCount; i++)
        {
            if (builders[i].matterProvided > 0)
            {
                planetFactory.CreateEnemyFinal(baseId, i);
                builders[i].matterProvided = 0;
                builders[i].workTicks = 0;
            }
        }
        baseState = REALIZED_BASE;
    }

    /// <summary>
    /// Tries to send out an idle docked relay. The relay's builder must hold at least minMatter
    /// matter and maxEnergy energy. With a realized hive the shortfall is drawn from the dock's
    /// hive builder if that builder exists and is active; otherwise the relay is simply filled to
    /// those levels. On success direction becomes 1 and the search state is cleared, so
    /// RelaySailLogic starts the target search on the next key frame. Returns false if the relay is
    /// not docked, is already moving, or is still short.
    /// </summary>
    public bool TryDispatchFromHive()
    {
        if (stage == IN_DOCK && direction == 0)
        {
            ref EnemyBuilderComponent relayBuilder = ref hive.builders.buffer[builderId];
            int minMatter = relayBuilder.minMatter;
            int maxEnergy = relayBuilder.maxEnergy;
            if (hive.realized)
            {
                int instBuilderId = hive.pbuilders[dock.builderIndex].instBuilderId;
                if (instBuilderId > 0)
                {
                    ref EnemyBuilderComponent dockBuilder = ref hive.builders.buffer[instBuilderId];
                    if (dockBuilder.state > 0)
                    {
                        // Transfers are capped by what the dock builder holds. Example: minMatter
                        // 1000, relay matter 400 and dock matter 300 give matterNeeded 600 and
                        // matterMoved 300, leaving the relay at 700, so this call fails and a
                        // later call tries again. A negative need gives a negative move, which the
                        // checks below skip.
                        int matterNeeded = minMatter - relayBuilder.matter;
                        int energyNeeded = maxEnergy - relayBuilder.energy;
                        int matterMoved = (matterNeeded < dockBuilder.matter) ? matterNeeded : dockBuilder.matter;
                        int energyMoved = (energyNeeded < dockBuilder.energy) ? energyNeeded : dockBuilder.energy;
                        if (matterMoved > 0)
                        {
                            relayBuilder.matter += matterMoved;
                            dockBuilder.matter -= matterMoved;
                            // Matter moved into the relay is counted as hive consumption; energy
                            // moves are not counted.
                            hive.matterConsumeStat += matterMoved;
                        }
                        if (energyMoved > 0)
                        {
                            relayBuilder.energy += energyMoved;
                            dockBuilder.energy -= energyMoved;
                        }
                    }
                }
            }
            else
            {
                // Without a realized hive no dock builder is consulted, but the full minMatter is
                // still added to matterConsumeStat.
                relayBuilder.matter = minMatter;
                relayBuilder.energy = maxEnergy;
                hive.matterConsumeStat += minMatter;
            }
            if (relayBuilder.matter >= minMatter && relayBuilder.energy >= maxEnergy)
            {
                direction = 1;
                ResetSearchStates();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Matter a virtual base produces per tick at its current age.
    /// </summary>
    public int SampleMatterProduction()
    {
        return EnemyDFConfigs.VirtualBaseMatterProductionByTicks(baseTicks);
    }

    /// <summary>
    /// Energy a virtual base burns per tick at its current age.
    /// </summary>
    public int SampleEnergyConsumption()
    {
        return EnemyDFConfigs.VirtualBaseEnergyConsumptionByTicks(baseTicks);
    }

    /// <summary>
    /// Per-tick upkeep of the relay's base, chosen by baseState; NO_BASE does nothing. A virtual
    /// base produces matter and burns energy in the relay's own builder, ages while it has energy,
    /// and absorbs hive experience. A realized base trades with the ground base's builder: while
    /// that builder is active, matter flows up to the relay and energy down to the base. While it
    /// is inactive, the relay restocks it or, when both sides are empty, abandons it.
    /// </summary>
    public void LogicTickBaseMaintain()
    {
        ref EnemyBuilderComponent relayBuilder = ref hive.builders.buffer[builderId];
        if (baseState == VIRTUAL_BASE)
        {
            // The check runs before the add, so the last sample can end above maxMatter.
            if (relayBuilder.matter < relayBuilder.maxMatter)
            {
                relayBuilder.matter += SampleMatterProduction();
            }
            if (relayBuilder.energy > 0)
            {
                relayBuilder.energy -= SampleEnergyConsumption();
            }
            // Energy is clamped to 0, and the base ages only while energy remains: one baseTick
            // per three hive ticks, so 180 hive ticks add 60.
            if (relayBuilder.energy <= 0)
            {
                relayBuilder.energy = 0;
            }
            else if (hive.ticks % 3 == 0)
            {
                baseTicks++;
            }

            // Experience is pulled from the hive as a share of the gap, truncated to an int.
            // Example: hive exp_total 1000, base 800 and expConductivity 0.5 add 100 points.
            int expGain = hive.evolve.exp_total - baseEvolve.exp_total;
            if (expGain > 0)
            {
                baseEvolve.AddExpPoint((int)(expGain * hive.expConductivity));
            }
        }
        else if (baseState == REALIZED_BASE)
        {
            // The realized branch requires a factory on targetAstroId and a live base at baseId.
            EnemyDFGroundSystem enemySystem = hive.galaxy.astrosFactory[targetAstroId].enemySystem;
            DFGBaseComponent dfgbaseComponent = enemySystem.bases.buffer[baseId];
            Assert.NotNull(dfgbaseComponent);
            if (dfgbaseComponent != null)
            {
                ref EnemyBuilderComponent baseBuilder = ref enemySystem.builders.buffer[dfgbaseComponent.builderId];
                // The relay mirrors the ground base's age and evolution each tick, so Export
                // writes current values.
                baseTicks = dfgbaseComponent.ticks;
                baseEvolve = dfgbaseComponent.evolve;
                if (baseBuilder.state > 0)
                {
                    // Up to 180 matter per tick comes up from the base: only the part above the
                    // base's minMatter, and only as much as the relay can hold. Example: base
                    // matter 1000, minMatter 900 and relay space 50 move 50.
                    int matterAvailable = Mathf.Min(baseBuilder.matter - baseBuilder.minMatter, 180);
                    int matterSpace = relayBuilder.maxMatter - relayBuilder.matter;
                    int matterMoved = (matterAvailable < matterSpace) ? matterAvailable : matterSpace;
                    if (matterMoved > 0)
                    {
                        relayBuilder.matter += matterMoved;
                        baseBuilder.matter -= matterMoved;
                    }
                    int energySpace = baseBuilder.maxEnergy - baseBuilder.energy;
                    int energyAvailable = relayBuilder.energy - relayBuilder.minEnergy;
                    // Energy sent down keeps the relay at or above its minEnergy and fills at most
                    // the base's free space. A third of that amount moves per tick, with a minimum
                    // of 1; for example, a gap of 10 moves 3, so the base fills gradually.
                    int energyMoved = (energySpace < energyAvailable) ? energySpace : energyAvailable;
                    if (energyMoved > 0)
                    {
                        energyMoved = ((energyMoved > 3) ? (energyMoved / 3) : 1);
                        relayBuilder.energy -= energyMoved;
                        baseBuilder.energy += energyMoved;
                        return;
                    }
                }
                else if (baseRespawnCD == 0)
                {
                    // With the relay out of matter and the base below one spMatter, the relay
                    // leaves (direction -1, carriers dropped) and the hive counts it as
                    // neutralized. LeaveBase acts only in stage IN_BASE.
                    if (relayBuilder.matter == 0 && baseBuilder.matter < baseBuilder.spMatter)
                    {
                        LeaveBase();
                        hive.relayNeutralizedCounter++;
                        return;
                    }
                    // The base is stocked up to three times spMatter and spEnergy, limited by what
                    // the relay holds. Example: spMatter 100 and base matter 50 ask for 250.
                    int matterNeeded = baseBuilder.spMatter * 3 - baseBuilder.matter;
                    int matterGiven = (relayBuilder.matter < matterNeeded) ? relayBuilder.matter : matterNeeded;
                    if (matterGiven > 0)
                    {
                        relayBuilder.matter -= matterGiven;
                        baseBuilder.matter += matterGiven;
                    }
                    int energyNeeded = baseBuilder.spEnergy * 3 - baseBuilder.energy;
                    int energyGiven = (relayBuilder.energy < energyNeeded) ? relayBuilder.energy : energyNeeded;
                    if (energyGiven > 0)
                    {
                        relayBuilder.energy -= energyGiven;
                        baseBuilder.energy += energyGiven;
                        return;
                    }
                }
                else if (baseRespawnCD > 0)
                {
                    // The countdown runs only while the base builder is inactive.
                    baseRespawnCD--;
                }
            }
        }
    }

    /// <summary>
    /// Launches at most one energy carrier and one matter carrier per call, each into the lowest
    /// free slot. Energy carriers (direction 1) go out while the relay lacks energy, and only when
    /// that slot is below 4, which leaves slots 4 and 5 for matter. Matter carriers (direction -1)
    /// take kCarrier_Max_Matter from the relay once it holds that much above minMatter. With a
    /// realized hive the dock's hive builder pays for the energy, and matter is sent only while
    /// that builder has room. Without one, energy carriers cost nothing.
    /// </summary>
    public void LogicTickLogisticsOrders(bool isCarrierRealized)
    {
        int carrierIndex = QueryIdleCarrierIndex();
        if (carrierIndex >= 0)
        {
            EnemyBuilderComponent[] buffer = hive.builders.buffer;
            if (hive.realized)
            {
                int instBuilderId = hive.pbuilders[dock.builderIndex].instBuilderId;
                if (instBuilderId > 0)
                {
                    ref EnemyBuilderComponent dockBuilder = ref buffer[instBuilderId];
                    ref EnemyBuilderComponent relayBuilder = ref buffer[builderId];
                    // The dock builder must stay at or above its minEnergy after paying one
                    // carrier's 3600000 energy; for example, a minEnergy of 100000 requires at
                    // least 3700000 in the builder.
                    if (relayBuilder.energy < relayBuilder.maxEnergy && carrierIndex < 4 && dockBuilder.state > 0 && dockBuilder.energy >= dockBuilder.minEnergy + kCarrier_Max_Energy)
                    {
                        AddCarrier(isCarrierRealized, carrierIndex, 1, 0, kCarrier_Max_Energy);
                        dockBuilder.energy -= kCarrier_Max_Energy;
                        // Re-queried because the energy carrier just took the slot; -1 means all
                        // six slots are busy.
                        carrierIndex = QueryIdleCarrierIndex();
                    }
                    if (carrierIndex < 0)
                    {
                        return;
                    }
                    if (dockBuilder.matter < dockBuilder.maxMatter && relayBuilder.matter >= relayBuilder.minMatter + kCarrier_Max_Matter)
                    {
                        AddCarrier(isCarrierRealized, carrierIndex, -1, kCarrier_Max_Matter, 0);
                        relayBuilder.matter -= kCarrier_Max_Matter;
                        return;
                    }
                }
            }
            else
            {
                ref EnemyBuilderComponent relayBuilder = ref buffer[builderId];
                if (relayBuilder.energy < relayBuilder.maxEnergy && carrierIndex < 4)
                {
                    AddCarrier(isCarrierRealized, carrierIndex, 1, 0, kCarrier_Max_Energy);
                    carrierIndex = QueryIdleCarrierIndex();
                }
                if (carrierIndex < 0)
                {
                    return;
                }
                if (relayBuilder.matter >= relayBuilder.minMatter + kCarrier_Max_Matter)
                {
                    AddCarrier(isCarrierRealized, carrierIndex, -1, kCarrier_Max_Matter, 0);
                    relayBuilder.matter -= kCarrier_Max_Matter;
                }
            }
        }
    }

    /// <summary>
    /// Moves a dispatched relay (docked, direction 1) into the IN_HIVE exit stage and takes it off
    /// the hive's idle list; ArriveDock puts it back. baseEvolve starts as a copy of the hive's
    /// evolution with threat and waves cleared, and ArriveBase later compares it with an adopted
    /// base.
    /// </summary>
    public void LeaveDock()
    {
        if (stage == IN_DOCK && direction > 0)
        {
            stage = IN_HIVE;
            hive.RemoveIdleRelay(id);
            baseState = NO_BASE;
            baseEvolve = hive.evolve;
            baseEvolve.threat = 0;
            baseEvolve.waves = 0;
            param0 = 0f;
        }
    }

    /// <summary>
    /// Completes a return. It acts only while direction is -1, restoring the docked idle state and
    /// re-registering the relay with the hive. RelaySailLogic also calls it every tick for a docked
    /// relay with direction 0, where it changes nothing.
    /// </summary>
    public void ArriveDock()
    {
        if (direction < 0)
        {
            stage = IN_DOCK;
            hive.AddIdleRelay(id);
            targetAstroId = 0;
            targetLPos = Vector3.zero;
            targetYaw = 0f;
            baseState = NO_BASE;
            baseId = 0;
            baseTicks = 0;
            baseRespawnCD = 0;
            direction = 0;
            param0 = 0f;
            uSpeed = 0f;
            param0 = 0f;
        }
    }

    /// <summary>
    /// Abandons the current base. It unlinks the ground base from this relay and clears every
    /// target and base field. It sets direction -1 so RelaySailLogic's IN_BASE stage plays the
    /// take-off, and it clears all carrier slots, so any cargo in flight is lost. Does nothing
    /// unless stage is IN_BASE.
    /// </summary>
    public void LeaveBase()
    {
        if (stage == IN_BASE)
        {
            // Must run before targetAstroId and baseId are cleared, because it uses them to find
            // the ground base.
            ClearBaseReferences();
            targetAstroId = 0;
            targetLPos = Vector3.zero;
            targetYaw = 0f;
            baseState = NO_BASE;
            baseId = 0;
            baseTicks = 0;
            baseEvolve = default;
            baseRespawnCD = 0;
            direction = -1;
            param0 = 0f;
            RemoveAllCarriers();
        }
    }

    /// <summary>
    /// Settles the relay when its landing animation ends, with three possible outcomes. An existing
    /// base (baseId &gt; 0) is adopted if planetATField allows the spot and the slot still holds
    /// that base. A new base is created when baseId is 0 and the spot is clear. With no factory on
    /// the planet, a virtual base is used. Settling sets direction 0; any failure clears the target
    /// and sets direction -1, so the relay takes off again.
    /// </summary>
    public void ArriveBase()
    {
        if (stage == IN_BASE)
        {
            ResetSearchStates();
            bool settled = false;
            PlanetFactory planetFactory = hive.galaxy.astrosFactory[targetAstroId];
            if (planetFactory != null)
            {
                EnemyDFGroundSystem enemySystem = planetFactory.enemySystem;
                DFGBaseComponent[] buffer = enemySystem.bases.buffer;
                if (baseId > 0)
                {
                    // A null planetATField counts as allowed. The cursor and id checks ensure the
                    // slot is in use and still holds the base chosen during the search.
                    if ((planetFactory.planetATField == null || planetFactory.planetATField.TestRelayCondition(targetLPos)) && (enemySystem.bases.cursor > baseId && buffer[baseId] != null && buffer[baseId].id == baseId))
                    {
                        buffer[baseId].relayId = id;
                        buffer[baseId].relayEnemyId = enemyId;
                        buffer[baseId].hiveAstroId = hiveAstroId;
                        baseState = REALIZED_BASE;
                        baseTicks = buffer[baseId].ticks;

                        // When the base's total experience is below the relay's, the level and exp
                        // fields are copied from the relay. rankBase and waves are only ever
                        // raised here.
                        if (buffer[baseId].evolve.exp_total < baseEvolve.exp_total)
                        {
                            buffer[baseId].evolve.level = baseEvolve.level;
                            buffer[baseId].evolve.expp = baseEvolve.expp;
                            buffer[baseId].evolve.expf = baseEvolve.expf;
                            buffer[baseId].evolve.expl = baseEvolve.expl;
                        }
                        if (buffer[baseId].evolve.rankBase < baseEvolve.rankBase)
                        {
                            buffer[baseId].evolve.rankBase = baseEvolve.rankBase;
                        }
                        if (buffer[baseId].evolve.waves < enemySystem.maxAssaultWaves)
                        {
                            buffer[baseId].evolve.waves = enemySystem.maxAssaultWaves;
                        }
                        // Threat restarts at 0, and its cap is recomputed from the new wave count
                        // and the combat aggressiveness setting.
                        buffer[baseId].evolve.threat = 0;
                        buffer[baseId].evolve.maxThreat = EvolveData.GetGroundThreatMaxByWaves(buffer[baseId].evolve.waves, hive.gameData.history.combatSettings.aggressiveLevel);
                        baseRespawnCD = 0;
                        settled = true;
                    }
                }
                else if (CheckLandCondition(planetFactory, targetLPos))
                {
                    GrowthPattern_DFGround.Builder[] builders = enemySystem.BakePatternBuilders(0, RandomTable.Integer(ref hive.rtseed, 65536), targetLPos, targetYaw);
                    DFGBaseComponent dfgbaseComponent = planetFactory.CreateEnemyPlanetBase(this, builders);
                    if (dfgbaseComponent != null)
                    {
                        dfgbaseComponent.relayId = id;
                        dfgbaseComponent.relayEnemyId = enemyId;
                        dfgbaseComponent.hiveAstroId = hiveAstroId;
                        enemySystem.builders.buffer[dfgbaseComponent.builderId].sp = 1;
                        baseId = dfgbaseComponent.id;
                        baseState = REALIZED_BASE;
                        baseTicks = 0;
                        baseRespawnCD = 0;
                        settled = true;
                    }
                }
            }
            else
            {
                // Without a factory the base is kept as numbers only: the VIRTUAL_BASE branch of
                // LogicTickBaseMaintain updates it and RealizePlanetBase can turn it real.
                baseState = VIRTUAL_BASE;
                baseId = 0;
                baseTicks = 0;
                baseRespawnCD = 0;
                settled = true;
            }
            if (settled)
            {
                direction = 0;
                return;
            }
            // Failure path: an adoption or landing check failed, or base creation returned null.
            targetAstroId = 0;
            baseState = NO_BASE;
            baseId = 0;
            baseTicks = 0;
            baseRespawnCD = 0;
            direction = -1;
        }
    }

    /// <summary>
    /// Unlinks the ground base from this relay by zeroing its relayId, relayEnemyId and
    /// hiveAstroId, which makes it free again for SearchTargetPlaceProcess (that search adopts only
    /// bases with relayId and hiveAstroId both 0). Returns without change if there is no base, no
    /// factory, or the slot no longer holds that base.
    /// </summary>
    public void ClearBaseReferences()
    {
        if (baseId != 0 && targetAstroId > 0)
        {
            PlanetFactory planetFactory = hive.galaxy.astrosFactory[targetAstroId];
            if (planetFactory != null)
            {
                DFGBaseComponent[] buffer = planetFactory.enemySystem.bases.buffer;
                if (buffer[baseId] != null && buffer[baseId].id == baseId)
                {
                    buffer[baseId].relayId = 0;
                    buffer[baseId].relayEnemyId = 0;
                    buffer[baseId].hiveAstroId = 0;
                }
            }
        }
    }

    /// <summary>
    /// Sends SearchTargetPlaceProcess back to its first phase, choosing a planet.
    /// </summary>
    public void ResetSearchStates()
    {
        searchAstroId = 0;
        searchBaseId = 0;
        searchChance = 0;
        searchLPos.x = 0f;
        searchLPos.y = 0f;
        searchLPos.z = 0f;
        searchEntityCursor = 0;
    }

    /// <summary>
    /// Incremental search for a landing target, called once per key frame while a dispatched relay
    /// waits in its dock. It returns true only when a target is ready in searchAstroId,
    /// searchBaseId and searchLPos. Phase 1 (searchAstroId 0) picks a non-gas planet of the hive's
    /// star. Phase 2 claims a free ground base there or picks a random point 70 above the surface
    /// that no relay collides with. Phase 3 (searchEntityCursor &gt; 0) scans the planet's entities
    /// in slices for buildings too close to that point. Each failure spends searchChance, and at 0
    /// the search restarts from a new planet.
    /// </summary>
    public bool SearchTargetPlaceProcess()
    {
        if (searchAstroId == 0)
        {
            // Entities on all non-gas planets are totalled so each planet's share can be weighed.
            StarData starData = hive.starData;
            int planetCount = starData.planetCount;
            int totalEntities = 0;
            for (int i = 0; i < planetCount; i++)
            {
                if (starData.planets[i].type != EPlanetType.Gas)
                {
                    totalEntities += ((starData.planets[i].factory != null) ? starData.planets[i].factory.entityCount : 0);
                }
            }
            for (int j = 0; j < planetCount; j++)
            {
                PlanetData planetData = starData.planets[j];
                if (planetData.type != EPlanetType.Gas)
                {
                    int astroId = planetData.astroId;
                    int entityCount = (planetData.factory != null) ? planetData.factory.entityCount : 0;
                    // A planet's chance is 0.381966 × (1 − share × density). An empty planet gets
                    // the full 0.381966; one holding all 1000 entities of the system has density ≈
                    // 1 − 1/1001^0.3 ≈ 0.874 and a chance near 0.048. Planets are tried in order
                    // and the first success wins. If none succeeds, this call returns false and
                    // the next call tries again.
                    float entityShare = (entityCount == 0) ? 0 : ((float)entityCount / totalEntities);
                    float density = (entityCount == 0) ? 0f : (1f - 1f / Mathf.Pow((float)(entityCount + 1), 0.3f));
                    float chance = 0.381966f * (1f - entityShare * density);
                    if ((float)RandomTable.Integer(ref hive.rtseed, 1000001) / 1000000f < chance)
                    {
                        searchAstroId = astroId;
                        // Five tries are allowed on this planet before the search starts over.
                        searchChance = 5;
                        break;
                    }
                }
            }
            return false;
        }
        if (searchBaseId == 0 && searchEntityCursor == 0)
        {
            PlanetData data = hive.galaxy.PlanetById(searchAstroId);
            PlanetFactory factory = data.factory;
            if (factory != null)
            {
                // For a random r drawn with bound 100, r·r/1000 is the number of free bases to
                // skip: r below 32 skips none, 50 skips 2 and 99 skips 9.
                int skip = RandomTable.Integer(ref hive.rtseed, 100);
                skip *= skip;
                skip /= 1000;
                EnemyDFGroundSystem enemySystem = factory.enemySystem;
                DFGBaseComponent[] buffer = enemySystem.bases.buffer;
                int cursor = enemySystem.bases.cursor;
                for (int i = 1; i < cursor; i++)
                {
                    // A base is free when its slot is live and neither a relay nor a hive has
                    // claimed it.
                    if (buffer[i] != null && buffer[i].id == i && buffer[i].relayId == 0 && buffer[i].hiveAstroId == 0)
                    {
                        if (skip == 0)
                        {
                            searchBaseId = i;
                            // The target sits 70 units above the base's enemy position along its
                            // up direction. Setting hiveAstroId at once makes the base fail the
                            // free test above for later searches.
                            searchLPos = (Vector3)factory.enemyPool[buffer[i].enemyId].pos;
                            searchLPos += searchLPos.normalized * 70f;
                            buffer[i].hiveAstroId = hiveAstroId;
                            return true;
                        }
                        skip--;
                    }
                }
            }
            // No free base was chosen, so up to three random points are tried; this also runs when
            // the planet has no factory.
            int attempts = 3;
            bool found = false;
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;
            bool isBirthPlanet = hive.galaxy.birthPlanetId == searchAstroId;
            // A bias vector shorter than 0.1 is regenerated first.
            if (data.veinBiasVector.magnitude < 0.1)
            {
                data.GenVeinBiasVector();
            }
            // Subtracting the scaled bias from a point in the unit ball shifts candidates away
            // from the bias direction. The 1.8 factor on the birth planet shifts them harder than
            // the 0.99 used elsewhere.
            Vector3 bias = data.veinBiasVector;
            if (isBirthPlanet)
            {
                bias.x *= 1.8f;
                bias.y *= 1.8f;
                bias.z *= 1.8f;
            }
            else
            {
                bias.x *= 0.99f;
                bias.y *= 0.99f;
                bias.z *= 0.99f;
            }
            while (attempts > 0)
            {
                double lengthSq;
                // Rejection sampling: points are drawn in the cube until one lies inside the unit
                // ball and is not the origin.
                for (lengthSq = 0.0; lengthSq == 0.0 || lengthSq > 1.0; lengthSq = x * x + y * y + z * z)
                {
                    x = (double)(UnityEngine.Random.value * 2f - 1f);
                    y = (double)(UnityEngine.Random.value * 2f - 1f);
                    z = (double)(UnityEngine.Random.value * 2f - 1f);
                }
                x -= bias.x;
                y -= bias.y;
                z -= bias.z;
                lengthSq = x * x + y * y + z * z;
                lengthSq = Math.Sqrt(lengthSq);
                // Scales the shifted point onto a sphere 70 above the planet's real radius; for
                // example, realRadius 200 puts it 270 from the center.
                double scale = (data.realRadius + 70f) / lengthSq;
                x *= scale;
                y *= scale;
                z *= scale;
                if (!hive.CheckPositionCollideRelay(data.astroId, x, y, z))
                {
                    found = true;
                    break;
                }
                attempts--;
            }
            if (found)
            {
                searchBaseId = 0;
                searchLPos.x = (float)x;
                searchLPos.y = (float)y;
                searchLPos.z = (float)z;
                // On a planet with entities the point must pass the phase 3 scan first; an empty
                // or factory-less planet accepts it at once.
                if (factory != null && factory.entityCount > 0)
                {
                    searchEntityCursor = 1;
                    return false;
                }
                searchEntityCursor = 0;
                return true;
            }
            // All three points collided with other relays, so one chance is spent.
            searchChance--;
            if (searchChance <= 0)
            {
                ResetSearchStates();
            }
            return false;
        }
        if (searchEntityCursor > 0)
        {
            // Phase 3 checks one slice of the entity pool per call against the candidate point
            // projected onto the surface.
            PlanetFactory searchFactory = hive.galaxy.astrosFactory[searchAstroId];
            Assert.NotNull(searchFactory);
            if (searchFactory != null)
            {
                Vector3 center = searchLPos.normalized * searchFactory.planet.realRadius;
                uint hashMask = SimpleHash.GenerateHashMask(center.x, center.y, center.z, 1);
                EntityData[] entityPool = searchFactory.entityPool;
                int entityCursor = searchFactory.entityCursor;
                int budget = entityCursor / 30;
                // Budget is entityCursor/30 clamped to 100..500 entities per call: 1500 gives 100,
                // 6000 gives 200 and 30000 gives 500.
                budget = ((budget > 100) ? ((budget > 500) ? 500 : budget) : 100);
                Vector3 entityPos = Vector3.zero;
                float dx = 0f;
                float dy = 0f;
                float dz = 0f;
                while (searchEntityCursor < entityCursor && budget-- > 0)
                {
                    // Only live entities that pass the hash mask around the point are measured.
                    if (entityPool[searchEntityCursor].id == searchEntityCursor && entityPool[searchEntityCursor].simpleHash.MaskPass(hashMask))
                    {
                        entityPos = entityPool[searchEntityCursor].pos;
                        dx = entityPos.x - center.x;
                        dy = entityPos.y - center.y;
                        dz = entityPos.z - center.z;
                        float distSq = dx * dx + dy * dy + dz * dz;
                        bool blocked = false;
                        // Same clearance as CheckLandCondition: anything within 16 units (256
                        // squared) blocks, and so does a model with roughWidth above 2.5 within 43
                        // units (1849 squared).
                        if (distSq < 256f)
                        {
                            blocked = true;
                        }
                        else if (distSq < 1849f && SpaceSector.PrefabDescByModelIndex[(int)entityPool[searchEntityCursor].modelIndex].roughWidth > 2.5f)
                        {
                            blocked = true;
                        }
                        if (blocked)
                        {
                            // A blocked point spends one chance. While chances remain, the search
                            // drops back to phase 2 for a new point on the same planet; otherwise
                            // it restarts completely.
                            searchChance--;
                            if (searchChance > 0)
                            {
                                searchBaseId = 0;
                                searchLPos.x = 0f;
                                searchLPos.y = 0f;
                                searchLPos.z = 0f;
                                searchEntityCursor = 0;
                            }
                            else
                            {
                                ResetSearchStates();
                            }
                            return false;
                        }
                    }
                    searchEntityCursor++;
                }
                // The whole pool passed and the point is accepted; the caller's ResetSearchStates
                // clears the cursor.
                if (searchEntityCursor >= entityCursor)
                {
                    return true;
                }
                return false;
            }
            else
            {
                // If the factory is gone mid-scan, the point is accepted as is.
                return true;
            }
        }
        else
        {
            // Reached only when searchBaseId is set while the cursor is 0, meaning a claimed base
            // was not consumed; the search restarts.
            Assert.CannotBeReached();
            ResetSearchStates();
            return false;
        }
    }

    /// <summary>
    /// Advances the relay's body one tick by stage, writing its position, rotation and velocity
    /// into enemyData and its animation values into animData. Docked, it is held on the dock and,
    /// when dispatched, runs the target search on key frames. IN_HIVE drifts out of or back into
    /// the dock. IN_SPACE flies between the hive exit and the target with speed control, planet
    /// avoidance and drift. IN_PLANET descends to or climbs from the landing point. IN_BASE plays
    /// the landing or take-off animation and calls ArriveBase at its end. Each change of reference
    /// body goes through sector.AlterEnemyAstroId, so enemyData.astroId matches the frame of
    /// enemyData.pos.
    /// </summary>
    public void RelaySailLogic(SpaceSector sector, AstroData[] galaxyAstros, AstroData[] astros, ref EnemyData enemyData, ref AnimData animData, bool keyFrame)
    {
        float accel = 500f;
        float decel = 400f;
        int starAstroId = hive.starData.astroId;
        // Maps stage -2..2 onto animation states 0..4.
        animData.state = (uint)(stage + 2);
        if (stage <= IN_DOCK)
        {
            enemyData.astroId = hiveAstroId;
            uSpeed = 0f;
            enemyData.pos = (VectorLF3)dock.pos;
            enemyData.rot = dock.rot;
            enemyData.vel.x = 0f;
            enemyData.vel.y = 0f;
            enemyData.vel.z = 0f;
            animData.power = 0f;
            animData.time = 0f;
            if (direction > 0)
            {
                // The search advances only on key frames. When it returns true, its result becomes
                // the target, a random yaw is drawn, and LeaveDock moves the relay into IN_HIVE.
                if (keyFrame && SearchTargetPlaceProcess())
                {
                    targetAstroId = searchAstroId;
                    baseId = searchBaseId;
                    targetLPos = searchLPos;
                    targetYaw = RandomTable.Integer(ref hive.rtseed, 360);
                    baseState = NO_BASE;
                    ResetSearchStates();
                    LeaveDock();
                    return;
                }
            }
            else
            {
                ArriveDock();
                return;
            }
            return;
        }
        if (stage == IN_HIVE)
        {
            VectorLF3 dockPos = (VectorLF3)dock.pos;
            if (direction > 0)
            {
                // Outbound exit: speed grows by 5/60 per tick along the local −y axis, so after 60
                // ticks uSpeed is 5. Once 200 units from the dock, the relay becomes IN_SPACE in
                // the star's frame.
                VectorLF3 offset = enemyData.pos - dockPos;
                float distance = (float)Math.Sqrt(offset.x * offset.x + offset.y * offset.y + offset.z * offset.z);
                if (distance > 200f)
                {
                    stage = IN_SPACE;
                    sector.AlterEnemyAstroId(starAstroId, ref enemyData);
                    return;
                }
                uSpeed += 5f / 60f;
                enemyData.vel.x = 0f;
                enemyData.vel.y = -uSpeed;
                enemyData.vel.z = 0f;
                enemyData.pos.x += enemyData.vel.x * TICK_DELTA_TIME;
                enemyData.pos.y += enemyData.vel.y * TICK_DELTA_TIME;
                enemyData.pos.z += enemyData.vel.z * TICK_DELTA_TIME;
                animData.power = distance;
                animData.time = 0f;
                return;
            }
            VectorLF3 toDock = dockPos - enemyData.pos;
            double distToDock = Math.Sqrt(toDock.x * toDock.x + toDock.y * toDock.y + toDock.z * toDock.z);
            if (distToDock < 0.5)
            {
                stage = IN_DOCK;
                return;
            }
            // Returning into the dock slows with distance: speed is 0.8 × distance + 1, capped at
            // 10, so 5 units away it moves at 5 per second. Inside 0.5 units the stage becomes
            // IN_DOCK.
            float approachSpeed = (float)(distToDock * 0.8 + 1.0);
            if (approachSpeed > 10f)
            {
                approachSpeed = 10f;
            }
            VectorLF3 prevPos = enemyData.pos;
            enemyData.pos = (VectorLF3)Vector3.MoveTowards((Vector3)enemyData.pos, (Vector3)dockPos, approachSpeed * (float)TICK_DELTA_TIME);
            enemyData.rot = Quaternion.RotateTowards(enemyData.rot, dock.rot, 0.5f);
            // Velocity is taken from the actual MoveTowards step so the two stay consistent.
            enemyData.vel = (Vector3)((enemyData.pos - prevPos) / TICK_DELTA_TIME);
            animData.power = 0f;
            animData.time = 0f;
            return;
        }
        else if (stage == IN_SPACE)
        {
            // Space flight works in universe coordinates: the relay's star-local pose is converted
            // to upos and urot here and converted back after the move.
            ref AstroData hiveAstro = ref astros[hiveAstroId - 1000000];
            VectorLF3 upos;
            Quaternion urot;
            sector.TransformFromAstro(starAstroId, out upos, out urot, enemyData.pos, enemyData.rot);
            VectorLF3 velocity = (VectorLF3)enemyData.vel;
            VectorLF3 forward = velocity.normalized;
            // Target checks run only on key frames.
            if (keyFrame)
            {
                PlanetFactory planetFactory = hive.galaxy.astrosFactory[targetAstroId];
                if (baseId == 0)
                {
                    // With no base to adopt, an invalid landing spot is handled by distance.
                    // Within 600 units of the planet (compared as 360000 squared) the relay turns
                    // home. Farther out, the hive's hatred of that planet rises by 100 and
                    // SearchLandPlaceDuringSailing tries a new spot, leaving the old one if all
                    // three tries collide.
                    if (planetFactory != null && !CheckLandCondition(planetFactory, targetLPos))
                    {
                        VectorLF3 toPlanet = upos - planetFactory.planet.uPosition;
                        if (toPlanet.sqrMagnitude < 360000.0)
                        {
                            targetAstroId = 0;
                            targetLPos = Vector3.zero;
                            targetYaw = 0f;
                            baseState = NO_BASE;
                            baseId = 0;
                            baseTicks = 0;
                            baseEvolve = default;
                            baseRespawnCD = 0;
                            direction = -1;
                            param0 = 0f;
                        }
                        else
                        {
                            hive.AddPlanetHatred(targetAstroId, 100);
                            SearchLandPlaceDuringSailing(planetFactory);
                        }
                    }
                }
                else if (planetFactory != null && planetFactory.planetATField != null && !planetFactory.planetATField.TestRelayCondition(targetLPos))
                {
                    targetAstroId = 0;
                    targetLPos = Vector3.zero;
                    targetYaw = 0f;
                    baseState = NO_BASE;
                    baseId = 0;
                    baseTicks = 0;
                    baseEvolve = default;
                    baseRespawnCD = 0;
                    direction = -1;
                    param0 = 0f;
                }
            }
            VectorLF3 targetPos;
            // Outbound flight aims at the landing point in the target's frame. A return aims at a
            // point 200 below the dock, where the IN_HIVE exit switched to space.
            if (direction > 0)
            {
                ref AstroData targetAstroData = ref galaxyAstros[targetAstroId];
                lpos2upos_out(ref targetAstroData.uPos, ref targetAstroData.uRot, ref targetLPos, out targetPos);
            }
            else
            {
                Vector3 exitPos = dock.pos - new Vector3(0f, 200f, 0f);
                lpos2upos_out(ref hiveAstro.uPos, ref hiveAstro.uRot, ref exitPos, out targetPos);
            }
            VectorLF3 delta;
            delta.x = targetPos.x - upos.x;
            delta.y = targetPos.y - upos.y;
            delta.z = targetPos.z - upos.z;
            double distance = Math.Sqrt(delta.x * delta.x + delta.y * delta.y + delta.z * delta.z);
            bool arrived = false;
            // Arrival within 6 units sets stage to direction (1 gives IN_PLANET, −1 gives
            // IN_HIVE); the switch to the new astro happens after this tick's move.
            if (distance < 6.0)
            {
                stage = direction;
                arrived = true;
            }
            // Target speed shrinks with distance. Example: 100 units away at uSpeed 200, eta ≈
            // 0.19 and maxSpeed ≈ 68, while far away the cap of 1000 applies. Acceleration is
            // 500/60 ≈ 8.3 per tick and deceleration a flat 400 per tick; a speed inside that band
            // snaps to maxSpeed.
            double eta = distance / (uSpeed + 0.1) * 0.382;
            float currentSpeed = 0f;
            float maxSpeed = (float)(uSpeed * eta) + 30f;
            if (maxSpeed > 1000f)
            {
                maxSpeed = 1000f;
            }
            accel *= (float)TICK_DELTA_TIME;
            if (uSpeed < maxSpeed - accel)
            {
                uSpeed += accel;
            }
            else if (uSpeed > maxSpeed + decel)
            {
                uSpeed -= decel;
            }
            else
            {
                uSpeed = maxSpeed;
            }
            currentSpeed = uSpeed;
            int nearestAstro = -1;
            double nearestAhead = 0.0;
            double nearestDistSq = 1E+40;
            // Finds the nearest body among the star and its planets that lies within 5000 + speed
            // of its surface and is either ahead of the heading or within √7 radii regardless of
            // heading.
            float avoidRange = 5000f + currentSpeed;
            int planetCount = hive.starData.planetCount;
            for (int i = starAstroId; i <= starAstroId + planetCount; i++)
            {
                float uRadius = galaxyAstros[i].uRadius;
                if (uRadius >= 1f)
                {
                    float range = uRadius + avoidRange;
                    VectorLF3 rel = upos - galaxyAstros[i].uPos;
                    double distSq = rel.x * rel.x + rel.y * rel.y + rel.z * rel.z;
                    double ahead = -(forward.x * rel.x + forward.y * rel.y + forward.z * rel.z);
                    if (ahead > 0.0 || distSq < uRadius * uRadius * 7f)
                    {
                        if (distSq < nearestDistSq && distSq < range * range)
                        {
                            nearestAhead = ((ahead < 0.0) ? 0.0 : ahead);
                            nearestAstro = i;
                            nearestDistSq = distSq;
                        }
                    }
                }
            }
            Vector3 avoidance = (Vector3)new VectorLF3(0f, 0f, 0f);
            VectorLF3 drift = new VectorLF3(0f, 0f, 0f);
            double follow = 0.0;
            if (nearestAstro > 0)
            {
                ref AstroData obstacle = ref galaxyAstros[nearestAstro];
                float obstacleRadius = obstacle.uRadius;
                // Astro ids divisible by 100 get 2.5 times their radius as clearance.
                if (nearestAstro % 100 == 0)
                {
                    obstacleRadius *= 2.5f;
                }
                // speedFactor grows with how far the obstacle moves per tick, which widens the
                // zone where the relay follows it. outerSq and innerSq are squared distances
                // measured in radii.
                double speedFactor = Math.Max(1.0, ((obstacle.uPosNext - obstacle.uPos).magnitude - 0.5) * 0.6);
                double outerSq = 1.0 + 1600.0 / obstacleRadius;
                double innerSq = 1.0 + 250.0 / obstacleRadius;
                outerSq *= speedFactor * speedFactor;
                double avoidLimit = (nearestAstro == targetAstroId) ? 1.7f : 2f;
                double obstacleDist = Math.Sqrt(nearestDistSq);
                double surfaceDist = obstacleDist - obstacleRadius * 0.82;
                if (surfaceDist < 1.0)
                {
                    surfaceDist = 1.0;
                }
                // Push strength is (speed − 6)/surfaceDist × 0.6 − 0.01, clamped to 0..1.5; for
                // example, speed 1000 at 1000 units from the surface gives about 0.59.
                double push = (currentSpeed - 6f) / surfaceDist * 0.6 - 0.01;
                if (push > 1.5)
                {
                    push = 1.5;
                }
                else if (push < 0.0)
                {
                    push = 0.0;
                }
                // Closest approach point of the current heading. When it passes within avoidLimit
                // radii (1.7 for the target, 2 otherwise), the steer gets an outward push scaled
                // by push² and by a falloff that is 1 at the surface and 0 at the limit.
                VectorLF3 closest = upos + forward * nearestAhead - obstacle.uPos;
                double closeness = closest.magnitude / obstacleRadius;
                if (closeness < avoidLimit)
                {
                    double falloff = (closeness - 1.0) / (avoidLimit - 1.0);
                    if (falloff < 0.0)
                    {
                        falloff = 0.0;
                    }
                    falloff = 1.0 - falloff * falloff;
                    avoidance = (Vector3)(closest.normalized * (push * push * falloff * 2.0));
                }
                VectorLF3 relPos;
                relPos.x = upos.x - obstacle.uPos.x;
                relPos.y = upos.y - obstacle.uPos.y;
                relPos.z = upos.z - obstacle.uPos.z;
                // follow ramps from 0 at the outer bound to 1 at the inner bound, then goes
                // through smoothstep. Example: radius 200 and speedFactor 1 give outer 9 and inner
                // 2.25; at 400 units (d/R)² is 4, so (9 − 4)/6.75 ≈ 0.74, and smoothstep gives ≈
                // 0.83.
                follow = obstacleDist / obstacleRadius;
                follow *= follow;
                follow = (outerSq - follow) / (outerSq - innerSq);
                if (follow > 1.0)
                {
                    follow = 1.0;
                }
                else if (follow < 0.0)
                {
                    follow = 0.0;
                }
                if (follow > 0.0)
                {
                    // drift is the displacement that the planet's motion and spin would give this
                    // point this tick, scaled by follow, so a relay near a planet moves with it.
                    VectorLF3 relLocal;
                    Maths.QInvRotateLF_refout(ref obstacle.uRot, ref relPos, out relLocal);
                    VectorLF3 nextPos;
                    lpos2upos_out(ref obstacle.uPosNext, ref obstacle.uRotNext, ref relLocal, out nextPos);
                    follow = (3.0 - follow - follow) * follow * follow;
                    drift.x = (nextPos.x - upos.x) * follow;
                    drift.y = (nextPos.y - upos.y) * follow;
                    drift.z = (nextPos.z - upos.z) * follow;
                }
            }
            else
            {
                // With no obstacle, the relay rides the hive's orbital velocity when close to its
                // orbital plane: full effect within 500 units of the plane, none beyond 2000,
                // smoothstep in between. follow is 0 in this branch, so the (1 − follow)² factor
                // is 1.
                ref AstroData star = ref galaxyAstros[starAstroId];
                ref VectorLF3 normal = ref hive.hiveAstroOrbit.orbitNormal;
                VectorLF3 starRel;
                starRel.x = upos.x - star.uPos.x;
                starRel.y = upos.y - star.uPos.y;
                starRel.z = upos.z - star.uPos.z;
                double planeDist = Math.Abs(starRel.x * normal.x + starRel.y * normal.y + starRel.z * normal.z);
                double orbitFollow = (2000.0 - planeDist) / 1500.0;
                orbitFollow *= (1.0 - follow) * (1.0 - follow);
                if (orbitFollow > 1.0)
                {
                    orbitFollow = 1.0;
                }
                else if (orbitFollow < 0.0)
                {
                    orbitFollow = 0.0;
                }
                if (orbitFollow > 0.0)
                {
                    orbitFollow = (3.0 - orbitFollow - orbitFollow) * orbitFollow * orbitFollow;
                    drift += hive.hiveAstroOrbit.GetVelocityAtPoint(star.uPos, upos) * orbitFollow;
                }
            }
            Vector3 steer;
            steer.x = avoidance.x;
            steer.y = avoidance.y;
            steer.z = avoidance.z;
            if (distance > 0.0)
            {
                steer.x += (float)(delta.x / distance);
                steer.y += (float)(delta.y / distance);
                steer.z += (float)(delta.z / distance);
            }
            // The fixed quaternion turns the look rotation by a quarter turn about X, so the
            // relay's −up axis points along steer, which is the axis the velocity below uses.
            Quaternion targetRot = Quaternion.LookRotation(steer) * new Quaternion(-0.70710677f, 0f, 0f, 0.70710677f);
            // Turning runs at 3 per second within 500 units and at uSpeed/1000 otherwise, so at a
            // cruise speed of 1000 it runs at 1.
            float turnRate = (distance < 500.0) ? 3f : (uSpeed / 1000f);
            urot = Quaternion.Slerp(urot, targetRot, turnRate * (float)TICK_DELTA_TIME);
            // drift is a per-tick displacement, so dividing it by the tick time turns it into a
            // velocity before integration.
            enemyData.vel = -Maths.Up(urot) * uSpeed + (Vector3)(drift / TICK_DELTA_TIME);
            upos.x += enemyData.vel.x * TICK_DELTA_TIME;
            upos.y += enemyData.vel.y * TICK_DELTA_TIME;
            upos.z += enemyData.vel.z * TICK_DELTA_TIME;
            sector.InverseTransformToAstro_ref(starAstroId, ref upos, ref urot, out enemyData.pos, out enemyData.rot);
            // After arrival the pose is re-parented to the planet when outbound, or to the hive
            // when returning.
            if (arrived)
            {
                int targetAstro = (direction > 0) ? targetAstroId : hiveAstroId;
                sector.AlterEnemyAstroId(targetAstro, ref enemyData);
            }
            animData.power = (float)distance;
            animData.time = 0f;
            return;
        }
        else if (stage == IN_PLANET)
        {
            if (direction > 0)
            {
                // Final descent moves 1 unit per second toward targetLPos and turns 0.25° per tick
                // toward the landing rotation. IN_BASE starts once the relay is within 0.5 units
                // (0.25 squared) and 0.5°.
                Quaternion landRot = Maths.SphericalRotation(targetLPos, targetYaw * 360f);
                float angle = Quaternion.Angle(landRot, enemyData.rot);
                VectorLF3 toLand = (VectorLF3)targetLPos - enemyData.pos;
                if (toLand.x * toLand.x + toLand.y * toLand.y + toLand.z * toLand.z < 0.25 && angle < 0.5f)
                {
                    param0 = 0f;
                    stage = IN_BASE;
                    return;
                }
                VectorLF3 prevPos = enemyData.pos;
                enemyData.pos = (VectorLF3)Vector3.MoveTowards((Vector3)enemyData.pos, targetLPos, (float)TICK_DELTA_TIME);
                enemyData.rot = Quaternion.RotateTowards(enemyData.rot, landRot, 0.25f);
                enemyData.vel = (Vector3)((enemyData.pos - prevPos) / TICK_DELTA_TIME);
                animData.power = 0f;
                return;
            }
            else
            {
                float prepare_length = animData.prepare_length;
                float working_length = animData.working_length;
                VectorLF3 pos = enemyData.pos;
                // Climb height is the distance from the planet center minus 270, and lift maps
                // 0..200 of that height onto 0..1.
                float altitude = (float)Math.Sqrt(pos.x * pos.x + pos.y * pos.y + pos.z * pos.z) - 270f;
                float lift = (float)altitude / 200f;
                if (lift < 0f)
                {
                    lift = 0f;
                }
                else if (lift > 1f)
                {
                    lift = 1f;
                }
                // Near the top (lift ≥ 0.9999) the relay enters space at speed 0 in the star's
                // frame.
                if (lift >= 0.9999f)
                {
                    stage = IN_SPACE;
                    uSpeed = 0f;
                    enemyData.vel.x = 0f;
                    enemyData.vel.y = 0f;
                    enemyData.vel.z = 0f;
                    animData.time = 0f;
                    sector.AlterEnemyAstroId(starAstroId, ref enemyData);
                    return;
                }
                VectorLF3 up = pos.normalized;
                Quaternion liftRot = Maths.SphericalRotation((Vector3)pos, 0f) * new Quaternion(-0.70710677f, 0f, 0f, 0.70710677f);
                // Climb speed 270·(lift − lift²) + 0.5 is slow at both ends and peaks at 68 when
                // lift is 0.5.
                uSpeed = 6f * (lift - lift * lift) * 30f * 1.5f + 0.5f;
                enemyData.vel = (Vector3)(up * (double)uSpeed);
                enemyData.pos.x += enemyData.vel.x * TICK_DELTA_TIME;
                enemyData.pos.y += enemyData.vel.y * TICK_DELTA_TIME;
                enemyData.pos.z += enemyData.vel.z * TICK_DELTA_TIME;
                // The relay turns toward the outward attitude only above 30% of the climb.
                if (lift > 0.3f)
                {
                    enemyData.rot = Quaternion.RotateTowards(enemyData.rot, liftRot, 0.25f);
                }
                animData.power = altitude;
                // The animation plays backwards through its prepare part as the relay rises.
                animData.time = (1f - lift) * (prepare_length / (prepare_length + working_length));
                return;
            }
        }
        else
        {
            if (stage >= IN_BASE)
            {
                float prepareLength = animData.prepare_length;
                float workingLength = animData.working_length;
                // Landing: param0 grows by 0.0083333 per tick. When it reaches prepare + working
                // length, the relay snaps to the landing pose and ArriveBase settles the base.
                if (direction > 0f)
                {
                    param0 += 0.0083333f;
                    animData.time = param0 / (prepareLength + workingLength);
                    if (param0 >= prepareLength + workingLength)
                    {
                        param0 = 0f;
                        enemyData.pos = (VectorLF3)targetLPos;
                        enemyData.rot = Maths.SphericalRotation(targetLPos, targetYaw * 360f);
                        ArriveBase();
                        animData.time = 1f;
                    }
                }
                else
                {
                    // Take-off: 0.0334 per tick plays the working part backwards, and after 30
                    // ticks (param0 ≈ 1.002) control passes to IN_PLANET.
                    param0 += 0.0334f;
                    animData.time = ((1f - param0) * workingLength + prepareLength) / (prepareLength + workingLength);
                    if (param0 > 1f)
                    {
                        stage = IN_PLANET;
                        animData.time = prepareLength / (prepareLength + workingLength);
                    }
                }
                uSpeed = 0f;
                enemyData.vel.x = 0f;
                enemyData.vel.y = 0f;
                enemyData.vel.z = 0f;
                animData.power = -1f;
            }
            return;
        }
    }

    /// <summary>
    /// Full per-tick simulation of every busy carrier slot in universe coordinates, which also
    /// rebuilds the packed render lists: each carrier that survives the tick takes the next
    /// renderer entry. Energy carriers (direction 1) go from the dock through the IN_HIVE exit,
    /// IN_SPACE and the IN_PLANET descent to IN_BASE, where their energy goes into the relay's
    /// builder. Matter carriers (direction −1) start at IN_BASE, climb through IN_PLANET, cross
    /// IN_SPACE, and return through IN_HIVE to IN_DOCK, where their matter goes to the dock's hive
    /// builder. Requires carrierDocks to be filled by SetDockIndex.
    /// </summary>
    public void CarrierSailLogic(long timeGene, AstroData[] galaxyAstros, AstroData[] astros)
    {
        ref AstroData targetAstro = ref galaxyAstros[targetAstroId];
        ref AstroData hiveAstro = ref astros[hiveAstroId - 1000000];
        ref VectorLF3 relativePos = ref hive.gameData.relativePos;
        ref Quaternion relativeRot = ref hive.gameData.relativeRot;
        bool inStarmap = hive.inStarmap;
        // Render lists start empty on every call.
        Array.Clear(carrierRenderers, 0, 6);
        Array.Clear(carrierUIRenderers, 0, 6);
        renderCarrierCount = 0;
        Quaternion poseRot = new Quaternion(0f, 0f, 0f, 1f);
        for (int i = 0; i < 6; i++)
        {
            if (carrierDatas[i].direction != 0)
            {
                ref DFCarrierData carrier = ref carrierDatas[i];
                // Refs are taken at the packed index. A carrier removed or killed this tick does
                // not advance renderCarrierCount, so the next carrier reuses these entries.
                ref DFCarrierRenderingData renderer = ref carrierRenderers[renderCarrierCount];
                ref DFCarrierUIRenderingData uiRenderer = ref carrierUIRenderers[renderCarrierCount];
                bool useFixedRot = false;
                poseRot.x = (poseRot.y = (poseRot.z = 0f));
                poseRot.w = 1f;
                // A carrier with no hp left is freed and not drawn.
                if (carrier.hp <= 0)
                {
                    KillCarrier(i);
                }
                else
                {
                    ref DFDock carrierDock = ref carrierDocks[i];
                    if (carrier.stage <= IN_DOCK)
                    {
                        if (carrier.direction > 0)
                        {
                            carrier.stage = IN_HIVE;
                        }
                        else
                        {
                            // Matter goes to the dock's hive builder if that builder is live;
                            // otherwise hive.AddEnemyDeferred is called with the dock's builder
                            // index. The matter is counted in matterProductStat in every case.
                            if (hive.realized)
                            {
                                int instBuilderId = hive.pbuilders[carrierDock.builderIndex].instBuilderId;
                                if (instBuilderId != 0 && hive.builders.buffer[instBuilderId].id == instBuilderId)
                                {
                                    hive.builders.buffer[instBuilderId].matter += carrier.matter;
                                }
                                else
                                {
                                    hive.AddEnemyDeferred(carrierDock.builderIndex);
                                }
                            }
                            hive.matterProductStat += carrier.matter;
                            carrier.matter = 0;
                            RemoveCarrier(i);
                            continue;
                        }
                        // A docked outbound carrier is placed on its dock this tick and moves on
                        // as IN_HIVE next tick.
                        carrier.upos = hiveAstro.uPos + Maths.QRotateLF(hiveAstro.uRot, (VectorLF3)carrierDock.pos);
                        carrier.urot = hiveAstro.uRot * carrierDock.rot;
                        carrier.speed = 0f;
                        renderer.anim.z = 0f;
                    }
                    else if (carrier.stage == IN_HIVE)
                    {
                        VectorLF3 dockPos = hiveAstro.uPos + Maths.QRotateLF(hiveAstro.uRot, (VectorLF3)carrierDock.pos);
                        // Carriers near the hive are carried along by the hive's per-tick motion
                        // (uPosNext − uPos).
                        carrier.upos = carrier.upos + hiveAstro.uPosNext - hiveAstro.uPos;
                        if (carrier.direction > 0)
                        {
                            // Outbound exit at 40 per second toward a point 350 ahead along the
                            // dock's forward axis; beyond 300 units from the dock the carrier
                            // enters IN_SPACE at speed 40.
                            VectorLF3 offset = carrier.upos - dockPos;
                            float distance = (float)Math.Sqrt(offset.x * offset.x + offset.y * offset.y + offset.z * offset.z);
                            if (distance > 300f)
                            {
                                carrier.speed = 40f;
                                carrier.param0 = 0f;
                                carrier.param1 = 0f;
                                carrier.stage = IN_SPACE;
                            }
                            VectorLF3 target = hiveAstro.uPos + Maths.QRotateLF(hiveAstro.uRot, (VectorLF3)(carrierDock.pos + carrierDock.rot * new Vector3(0f, 0f, 350f)));
                            carrier.upos = VectorLF3.MoveTowards(carrier.upos, target, 40.0 / 60);
                            carrier.urot = hiveAstro.uRot * carrierDock.rot;
                            renderer.anim.z = 1f;
                            uiRenderer.dist = distance;
                        }
                        else
                        {
                            // Return: the carrier docks within 1 unit, but beyond 1000 it goes
                            // back to IN_SPACE. Each tick it is pulled 0.55% of the way onto the
                            // dock's axis and then moved 40/60 toward the dock, so it lines up as
                            // it closes in.
                            VectorLF3 toDock = dockPos - carrier.upos;
                            float distance = (float)Math.Sqrt(toDock.x * toDock.x + toDock.y * toDock.y + toDock.z * toDock.z);
                            if (distance < 1f)
                            {
                                carrier.param0 = 0f;
                                carrier.stage = IN_DOCK;
                            }
                            else if (distance > 1000f)
                            {
                                carrier.param0 = 0f;
                                carrier.param1 = 0f;
                                carrier.stage = IN_SPACE;
                            }
                            Vector3 axisLocal = carrierDock.rot * new Vector3(0f, carrierDock.pos.y, 0f);
                            VectorLF3 axisPos = hiveAstro.uPos + Maths.QRotateLF(hiveAstro.uRot, (VectorLF3)axisLocal);
                            VectorLF3 axis = (dockPos - axisPos).normalized;
                            double along = -(toDock.x * axis.x + toDock.y * axis.y + toDock.z * axis.z);
                            VectorLF3 onAxis = dockPos + axis * along;
                            carrier.upos = carrier.upos + (onAxis - carrier.upos) * 0.0055555;
                            carrier.upos = VectorLF3.MoveTowards(carrier.upos, dockPos, 40.0 / 60);
                            carrier.urot = Quaternion.LookRotation((Vector3)toDock);
                            carrier.param0 += 200f / 60;
                            // anim.z is negative on the way in; its size grows by 200/60 per tick
                            // but never exceeds the remaining distance.
                            renderer.anim.z = -Mathf.Min(distance, carrier.param0);
                            uiRenderer.dist = distance;
                        }
                    }
                    else if (carrier.stage == IN_SPACE)
                    {
                        VectorLF3 startPos = carrier.upos;
                        VectorLF3 destPos;
                        if (carrier.direction > 0)
                        {
                            // param1 holds last tick's distance to the destination. Under 3000 the
                            // carrier aims at the exact point (70 above the landing spot, or 300
                            // ahead of its dock); farther away it aims at the body's center.
                            if (carrier.param1 < 3000f)
                            {
                                Vector3 lpos = targetLPos;
                                float lift = (float)Math.Sqrt((double)(lpos.x * lpos.x + lpos.y * lpos.y + lpos.z * lpos.z));
                                // Scaling by 1 + 70/|lpos| lifts the point 70 units farther from
                                // the center; for example, |lpos| 270 becomes 340.
                                lift = 1f + 70f / lift;
                                lpos.x *= lift;
                                lpos.y *= lift;
                                lpos.z *= lift;
                                lpos2upos_out(ref targetAstro.uPos, ref targetAstro.uRot, ref lpos, out destPos);
                            }
                            else
                            {
                                destPos.x = targetAstro.uPos.x;
                                destPos.y = targetAstro.uPos.y;
                                destPos.z = targetAstro.uPos.z;
                            }
                        }
                        else if (carrier.param1 < 3000f)
                        {
                            Vector3 exitPos = carrierDock.pos + carrierDock.rot * new Vector3(0f, 0f, 300f);
                            lpos2upos_out(ref hiveAstro.uPos, ref hiveAstro.uRot, ref exitPos, out destPos);
                        }
                        else
                        {
                            destPos.x = hiveAstro.uPos.x;
                            destPos.y = hiveAstro.uPos.y;
                            destPos.z = hiveAstro.uPos.z;
                        }
                        VectorLF3 toDest;
                        toDest.x = destPos.x - startPos.x;
                        toDest.y = destPos.y - startPos.y;
                        toDest.z = destPos.z - startPos.z;
                        double destDist = Math.Sqrt((double)(toDest.x * toDest.x + toDest.y * toDest.y + toDest.z * toDest.z));
                        carrier.param1 = (float)destDist;
                        VectorLF3 toCenter;
                        // toCenter measures distance from the departure body: the hive when
                        // outbound, the target when returning.
                        if (carrier.direction > 0)
                        {
                            toCenter.x = hiveAstro.uPos.x - startPos.x;
                            toCenter.y = hiveAstro.uPos.y - startPos.y;
                            toCenter.z = hiveAstro.uPos.z - startPos.z;
                        }
                        else
                        {
                            toCenter.x = targetAstro.uPos.x - startPos.x;
                            toCenter.y = targetAstro.uPos.y - startPos.y;
                            toCenter.z = targetAstro.uPos.z - startPos.z;
                        }
                        double centerDistSq = toCenter.x * toCenter.x + toCenter.y * toCenter.y + toCenter.z * toCenter.z;
                        bool arrived = destDist <= 6.0;
                        int interval = 1;
                        // Far from both ends (over 40000 from the departure body, compared as
                        // 1.6e9 squared, and over 40000 to go), speed and avoidance update only
                        // every 30th tick. The stagger by enemyId, slot and timeGene spreads
                        // different carriers over different ticks; on skipped ticks the speed is
                        // kept and there is no avoidance or planet drift.
                        if (centerDistSq > 1600000000.0 && destDist > 40000.0)
                        {
                            interval = 30;
                        }
                        Vector3 forward = Maths.Forward(carrier.urot);
                        VectorLF3 drift = new VectorLF3(0f, 0f, 0f);
                        Vector3 avoidance = (Vector3)new VectorLF3(0f, 0f, 0f);
                        double follow = 0.0;
                        int starAstroId = hive.starData.astroId;
                        if (interval == 1 || (enemyId % 60 + i + timeGene) % interval == 0L)
                        {
                            double eta = destDist / (carrier.speed + 0.1) * 0.382;
                            float accel = 180f;
                            float decel = 900f;
                            // arriveSpeed is distance − 10 clamped to 0.5..30, and maxSpeed is
                            // capped at 1800. After scaling by the tick time, acceleration is 3
                            // per tick and deceleration 15 per tick.
                            float arriveSpeed = Mathf.Clamp((float)destDist - 10f, 0.5f, 30f);
                            float maxSpeed = (float)(carrier.speed * eta) + arriveSpeed;
                            if (maxSpeed > 1800f)
                            {
                                maxSpeed = 1800f;
                            }
                            accel *= (float)TICK_DELTA_TIME;
                            decel *= (float)TICK_DELTA_TIME;
                            if (carrier.speed < maxSpeed - accel)
                            {
                                carrier.speed += accel;
                            }
                            else if (carrier.speed > maxSpeed + decel)
                            {
                                carrier.speed -= decel;
                            }
                            else
                            {
                                carrier.speed = maxSpeed;
                            }
                            int nearestAstro = -1;
                            double nearestAhead = 0.0;
                            double nearestDistSq = 1E+40;
                            int planetCount = hive.starData.planetCount;
                            float avoidRange = 5000f + carrier.speed;
                            for (int j = starAstroId; j <= starAstroId + planetCount; j++)
                            {
                                float uRadius = galaxyAstros[j].uRadius;
                                if (uRadius >= 1f)
                                {
                                    float range = uRadius + avoidRange;
                                    VectorLF3 rel = startPos - galaxyAstros[j].uPos;
                                    double distSq = rel.x * rel.x + rel.y * rel.y + rel.z * rel.z;
                                    double ahead = -(forward.x * rel.x + forward.y * rel.y + forward.z * rel.z);
                                    if (ahead > 0.0 || distSq < uRadius * uRadius * 7f)
                                    {
                                        if (distSq < nearestDistSq && distSq < range * range)
                                        {
                                            nearestAhead = ((ahead < 0.0) ? 0.0 : ahead);
                                            nearestAstro = j;
                                            nearestDistSq = distSq;
                                        }
                                    }
                                }
                            }
                            if (nearestAstro > 0)
                            {
                                ref AstroData obstacle = ref galaxyAstros[nearestAstro];
                                float obstacleRadius = obstacle.uRadius;
                                if (nearestAstro % 100 == 0)
                                {
                                    obstacleRadius *= 2.5f;
                                }
                                double speedFactor = Math.Max(1.0, ((obstacle.uPosNext - obstacle.uPos).magnitude - 0.5) * 0.6);
                                double outerSq = 1.0 + 1600.0 / obstacleRadius;
                                // Against its own target the inner bound is wider (350 vs 250) and
                                // the avoid limit tighter (1.5 vs 2) than against other bodies, so
                                // carriers may come closer to the planet they land on.
                                double innerSq = ((nearestAstro == targetAstroId) ? (1.0 + 350.0 / obstacleRadius) : (1.0 + 250.0 / obstacleRadius));
                                outerSq *= speedFactor * speedFactor;
                                double avoidLimit = ((nearestAstro == targetAstroId) ? 1.5f : 2f);
                                double obstacleDist = Math.Sqrt(nearestDistSq);
                                double surfaceDist = obstacleDist - obstacleRadius * 0.82;
                                if (surfaceDist < 1.0)
                                {
                                    surfaceDist = 1.0;
                                }
                                double push = (carrier.speed - 6f) / surfaceDist * 0.6 - 0.01;
                                if (push > 1.5)
                                {
                                    push = 1.5;
                                }
                                else if (push < 0.0)
                                {
                                    push = 0.0;
                                }
                                VectorLF3 closest = startPos + (VectorLF3)forward * nearestAhead - obstacle.uPos;
                                double closeness = closest.magnitude / obstacleRadius;
                                if (closeness < avoidLimit)
                                {
                                    double falloff = (closeness - 1.0) / (avoidLimit - 1.0);
                                    if (falloff < 0.0)
                                    {
                                        falloff = 0.0;
                                    }
                                    falloff = 1.0 - falloff * falloff;
                                    avoidance = (Vector3)(closest.normalized * (push * push * falloff * 2.0));
                                }
                                VectorLF3 relPos;
                                relPos.x = startPos.x - obstacle.uPos.x;
                                relPos.y = startPos.y - obstacle.uPos.y;
                                relPos.z = startPos.z - obstacle.uPos.z;
                                follow = obstacleDist / obstacleRadius;
                                follow *= follow;
                                follow = (outerSq - follow) / (outerSq - innerSq);
                                if (follow > 1.0)
                                {
                                    follow = 1.0;
                                }
                                else if (follow < 0.0)
                                {
                                    follow = 0.0;
                                }
                                if (follow > 0.0)
                                {
                                    VectorLF3 relLocal;
                                    Maths.QInvRotateLF_refout(ref obstacle.uRot, ref relPos, out relLocal);
                                    VectorLF3 nextPos;
                                    lpos2upos_out(ref obstacle.uPosNext, ref obstacle.uRotNext, ref relLocal, out nextPos);
                                    follow = (3.0 - follow - follow) * follow * follow;
                                    drift.x = (nextPos.x - startPos.x) * follow;
                                    drift.y = (nextPos.y - startPos.y) * follow;
                                    drift.z = (nextPos.z - startPos.z) * follow;
                                }
                            }
                        }
                        // Orbit drift applies here even when an obstacle was found, weighted by (1
                        // − follow)², so it fades as planet-following takes over.
                        ref AstroData star = ref galaxyAstros[starAstroId];
                        ref VectorLF3 normal = ref hive.hiveAstroOrbit.orbitNormal;
                        VectorLF3 starRel;
                        starRel.x = startPos.x - star.uPos.x;
                        starRel.y = startPos.y - star.uPos.y;
                        starRel.z = startPos.z - star.uPos.z;
                        double planeDist = Math.Abs(starRel.x * normal.x + starRel.y * normal.y + starRel.z * normal.z);
                        double orbitFollow = (2000.0 - planeDist) / 1500.0;
                        orbitFollow *= (1.0 - follow) * (1.0 - follow);
                        if (orbitFollow > 1.0)
                        {
                            orbitFollow = 1.0;
                        }
                        else if (orbitFollow < 0.0)
                        {
                            orbitFollow = 0.0;
                        }
                        if (orbitFollow > 0.0)
                        {
                            orbitFollow = (3.0 - orbitFollow - orbitFollow) * orbitFollow * orbitFollow;
                            drift += hive.hiveAstroOrbit.GetVelocityAtPoint(star.uPos, startPos) * orbitFollow;
                        }
                        // Inside 150 units the rotation blends toward the final pose: the dock
                        // pose turned half around Y when returning, the landing pose when
                        // outbound. The blend weight is 1 − (d − 6)/144, which is 0 at 150 and 1
                        // at 6, and the heading snaps to the straight line.
                        if (destDist < 150.0)
                        {
                            useFixedRot = true;
                            if (carrier.direction < 0)
                            {
                                poseRot = Quaternion.Slerp(carrier.urot, hiveAstro.uRot * carrierDock.rot * new Quaternion(0f, 1f, 0f, 0f), (float)(1.0 - (destDist - 6.0) / 144.0));
                            }
                            else
                            {
                                poseRot = Quaternion.Slerp(carrier.urot, targetAstro.uRot * Maths.SphericalRotation(targetLPos, targetYaw * 360f) * new Quaternion(-0.70710677f, 0f, 0f, 0.70710677f), (float)(1.0 - (destDist - 6.0) / 144.0));
                            }
                            if (destDist > 0.0)
                            {
                                forward.x = (float)(toDest.x / destDist);
                                forward.y = (float)(toDest.y / destDist);
                                forward.z = (float)(toDest.z / destDist);
                            }
                        }
                        Vector3 steer;
                        steer.x = avoidance.x;
                        steer.y = avoidance.y;
                        steer.z = avoidance.z;
                        if (destDist > 0.0)
                        {
                            steer.x += (float)(toDest.x / destDist);
                            steer.y += (float)(toDest.y / destDist);
                            steer.z += (float)(toDest.z / destDist);
                        }
                        if (!useFixedRot)
                        {
                            Quaternion targetRot = Quaternion.LookRotation(steer);
                            float turnRate = destDist < 500.0 ? 3f : Mathf.Max(0.3f, carrier.speed / 1800f);
                            carrier.urot = Quaternion.Slerp(carrier.urot, targetRot, turnRate * (float)TICK_DELTA_TIME);
                        }
                        // Movement follows the carrier's forward axis rather than the steer
                        // vector, so turns take effect through urot over several ticks.
                        double step = carrier.speed * TICK_DELTA_TIME;
                        carrier.upos.x = startPos.x + forward.x * step + drift.x;
                        carrier.upos.y = startPos.y + forward.y * step + drift.y;
                        carrier.upos.z = startPos.z + forward.z * step + drift.z;
                        // anim.z is (d − 6)/500 clamped to 0.05..1, so it falls over the last 500
                        // units.
                        float animProgress = (float)(destDist - 6.0) / 500f;
                        renderer.anim.z = Mathf.Clamp(animProgress, 0.05f, 1f);
                        uiRenderer.dist = float.MaxValue;
                        // Arrival within 6 units sets stage to direction (1 gives IN_PLANET, −1
                        // gives IN_HIVE) and keeps the blended pose.
                        if (arrived)
                        {
                            carrier.param0 = 0f;
                            carrier.stage = carrier.direction;
                            carrier.urot = poseRot;
                            carrier.speed = 0f;
                        }
                    }
                    else if (carrier.stage == IN_PLANET)
                    {
                        // The carrier is first moved with the planet: its offset is taken into the
                        // planet's local frame with this tick's rotation, then back out with next
                        // tick's position and rotation.
                        VectorLF3 carrierPos = carrier.upos;
                        VectorLF3 planetPos = targetAstro.uPos;
                        VectorLF3 relPos;
                        relPos.x = carrierPos.x - planetPos.x;
                        relPos.y = carrierPos.y - planetPos.y;
                        relPos.z = carrierPos.z - planetPos.z;
                        VectorLF3 relLocal;
                        Maths.QInvRotateLF_refout(ref targetAstro.uRot, ref relPos, out relLocal);
                        lpos2upos_out(ref targetAstro.uPosNext, ref targetAstro.uRotNext, ref relLocal, out carrier.upos);
                        if (carrier.direction > 0)
                        {
                            VectorLF3 landPos = planetPos + Maths.QRotateLF(targetAstro.uRot, (VectorLF3)targetLPos);
                            VectorLF3 toLand = landPos - carrier.upos;
                            double landDist = Math.Sqrt(toLand.x * toLand.x + toLand.y * toLand.y + toLand.z * toLand.z);
                            if (landDist < 0.5)
                            {
                                carrier.param0 = 0f;
                                carrier.stage = IN_BASE;
                            }
                            // Landing speed eases by 1/30 per tick toward 0.4 × distance + 0.5,
                            // capped at 10; for example, 5 units away targets 2.5.
                            float accel = 0.033333335f;
                            float maxSpeed = (float)(landDist * 0.4 + 0.5);
                            if (maxSpeed > 10f)
                            {
                                maxSpeed = 10f;
                            }
                            if (carrier.speed < maxSpeed - accel)
                            {
                                carrier.speed += accel;
                            }
                            else if (carrier.speed > maxSpeed + accel)
                            {
                                carrier.speed -= accel;
                            }
                            else
                            {
                                carrier.speed = maxSpeed;
                            }
                            VectorLF3 up = (landPos - planetPos).normalized;
                            double along = -(toLand.x * up.x + toLand.y * up.y + toLand.z * up.z);
                            VectorLF3 onAxis = landPos + up * along;
                            carrier.upos = carrier.upos + (onAxis - carrier.upos) * 0.0055555;
                            carrier.upos = VectorLF3.MoveTowards(carrier.upos, landPos, carrier.speed * TICK_DELTA_TIME);
                            carrier.urot = targetAstro.uRot * Maths.SphericalRotation(targetLPos, targetYaw * 360f) * new Quaternion(-0.70710677f, 0f, 0f, 0.70710677f);
                            // anim.z fades from 0.05 above 30 units to 0 at 10 units.
                            double fade = (landDist > 30.0) ? 1.0 : ((landDist - 10.0) / 20.0);
                            if (fade < 0.0)
                            {
                                fade = 0.0;
                            }
                            renderer.anim.z = (float)(fade * 0.05);
                            uiRenderer.dist = (float)landDist;
                        }
                        else
                        {
                            // The carrier rises at 10 units per second along the planet's up
                            // direction and enters IN_SPACE at speed 10 once 340 from the center,
                            // 70 above the 270 used here.
                            double altitude = Math.Sqrt(relPos.x * relPos.x + relPos.y * relPos.y + relPos.z * relPos.z);
                            VectorLF3 up = relPos / altitude;
                            carrier.upos = carrier.upos + up * 10.0 * TICK_DELTA_TIME;
                            carrier.urot = targetAstro.uRot * Maths.SphericalRotation(targetLPos, targetYaw * 360f) * new Quaternion(-0.70710677f, 0f, 0f, 0.70710677f);
                            renderer.anim.z = (float)(0.05 + (altitude - 270.0) / 70.0);
                            uiRenderer.dist = (float)(altitude - 270.0);
                            if (altitude > 340.0)
                            {
                                carrier.param0 = 0f;
                                carrier.param1 = 0f;
                                carrier.speed = 10f;
                                carrier.stage = IN_SPACE;
                            }
                        }
                    }
                    else if (carrier.stage == IN_BASE)
                    {
                        if (carrier.direction > 0)
                        {
                            // Energy is credited only if the relay's builder slot is live; the
                            // slot is freed either way.
                            if (hive.builders.buffer[builderId].id > 0)
                            {
                                hive.builders.buffer[builderId].energy += carrier.energy;
                            }
                            carrier.energy = 0;
                            RemoveCarrier(i);
                            continue;
                        }
                        // A matter carrier starts its trip at the landing point, in the landing
                        // pose.
                        carrier.param0 = 0f;
                        carrier.stage = IN_PLANET;
                        carrier.upos = targetAstro.uPos + Maths.QRotateLF(targetAstro.uRot, (VectorLF3)targetLPos);
                        carrier.urot = targetAstro.uRot * Maths.SphericalRotation(targetLPos, targetYaw * 360f) * new Quaternion(-0.70710677f, 0f, 0f, 0.70710677f);
                        carrier.speed = 0f;
                        renderer.anim.z = 0f;
                    }
                    // useFixedRot is set only within the last 150 units in space; the blended pose
                    // is then drawn, and carrier.urot is not updated that tick.
                    if (useFixedRot)
                    {
                        renderer.SetPose(ref carrier.upos, ref poseRot, ref relativePos, ref relativeRot);
                        // The UI renderer is posed only while the starmap is open.
                        if (inStarmap)
                        {
                            uiRenderer.SetPose(carrier.stage, ref carrier.upos, ref poseRot);
                        }
                    }
                    else
                    {
                        renderer.SetPose(ref carrier.upos, ref carrier.urot, ref relativePos, ref relativeRot);
                        if (inStarmap)
                        {
                            uiRenderer.SetPose(carrier.stage, ref carrier.upos, ref carrier.urot);
                        }
                    }
                    renderCarrierCount++;
                }
            }
        }
    }

    /// <summary>
    /// Distance-counter model of carriers. param0 advances 1800 per tick toward param1, the trip
    /// length set by AddCarrier or SetCarrierRealized; for example, a 90000-unit trip completes
    /// after 50 ticks. On completion energy goes to the relay's builder or matter to the dock's
    /// hive builder, as in CarrierSailLogic, and the slot is freed.
    /// </summary>
    public void CarrierSailLogicVirtual()
    {
        for (int i = 0; i < 6; i++)
        {
            ref DFCarrierData carrier = ref carrierDatas[i];
            if (carrier.direction != 0)
            {
                carrier.param0 += 1800f;
                if (carrier.param0 >= carrier.param1)
                {
                    if (carrier.direction > 0)
                    {
                        if (hive.builders.buffer[builderId].id == builderId)
                        {
                            hive.builders.buffer[builderId].energy += carrier.energy;
                        }
                        carrier.energy = 0;
                    }
                    else
                    {
                        if (hive.realized)
                        {
                            int instBuilderId = hive.pbuilders[carrierDocks[i].builderIndex].instBuilderId;
                            if (instBuilderId != 0 && hive.builders.buffer[instBuilderId].id == instBuilderId)
                            {
                                hive.builders.buffer[instBuilderId].matter += carrier.matter;
                            }
                            else
                            {
                                hive.AddEnemyDeferred(carrierDocks[i].builderIndex);
                            }
                        }
                        hive.matterProductStat += carrier.matter;
                        carrier.matter = 0;
                    }
                    RemoveCarrier(i);
                }
            }
        }
    }

    /// <summary>
    /// Converts every busy carrier between the distance counter and the full simulation. To
    /// realize, it places the carrier on a cubic Bezier from start to destination at the fraction
    /// param0/param1 already covered. It then scatters the carrier sideways, pushes it out of any
    /// planet, and sets it to IN_SPACE facing the destination at speed 1800. To virtualize, it
    /// records whether the carrier is still within 10000 of its start (nearStart), sets param1 to
    /// the remaining distance and param0 to 0, and clears the rotation.
    /// </summary>
    public void SetCarrierRealized(bool realized, SpaceSector sector, int starAstroId, AstroData[] astroPoses)
    {
        for (int i = 0; i < 6; i++)
        {
            ref DFCarrierData carrier = ref carrierDatas[i];
            if (carrier.direction != 0)
            {
                ref AstroData targetAstro = ref astroPoses[targetAstroId];
                ref AstroData hiveAstro = ref sector.astros[hiveAstroId - 1000000];
                VectorLF3 destPos = (carrier.direction > 0) ? targetAstro.uPos : hiveAstro.uPos;
                VectorLF3 startPos = (carrier.direction > 0) ? hiveAstro.uPos : targetAstro.uPos;
                if (realized)
                {
                    // Progress 0 is the start and 1 the destination.
                    double progress = carrier.param0 / carrier.param1;
                    VectorLF3 relayPos;
                    hive.sector.TransformFromAstro(targetAstroId, out relayPos, hive.sector.enemyPool[enemyId].pos);
                    VectorLF3 p0;
                    VectorLF3 p1;
                    VectorLF3 p2;
                    VectorLF3 p3;
                    if (carrier.direction > 0)
                    {
                        VectorLF3 motion = (targetAstro.uPosNext - targetAstro.uPos).normalized;
                        p0 = carrier.upos;
                        // The outbound curve ends at the relay's position, with its last control
                        // point 10000 behind it along the target planet's motion. When nearStart
                        // is set, the first control point lies 10000 out along the dock's
                        // direction in the hive frame.
                        p2 = relayPos - motion * 10000.0;
                        p3 = relayPos;
                        if (carrier.nearStart)
                        {
                            ref DFDock carrierDock = ref carrierDocks[i];
                            Vector3 exitPos = carrierDock.rot * new Vector3(0f, carrierDock.pos.y, 10000f);
                            sector.TransformFromAstro(hiveAstro.id, out p1, exitPos);
                        }
                        else
                        {
                            p1 = carrier.upos;
                        }
                    }
                    else
                    {
                        VectorLF3 motion = (hiveAstro.uPosNext - hiveAstro.uPos).normalized;
                        p0 = carrier.upos;
                        // The return curve leaves along the landing point's up direction when
                        // nearStart is set, and ends at the hive center, approached from behind
                        // its motion.
                        p1 = (carrier.nearStart ? (carrier.upos + (VectorLF3)targetLPos.normalized * 10000.0) : carrier.upos);
                        p2 = hiveAstro.uPos - motion * 10000.0;
                        p3 = hiveAstro.uPos;
                    }
                    VectorLF3 pos = cubic_bezier(progress, ref p0, ref p1, ref p2, ref p3);
                    VectorLF3 toDest;
                    toDest.x = destPos.x - pos.x;
                    toDest.y = destPos.y - pos.y;
                    toDest.z = destPos.z - pos.z;
                    double distance = Math.Sqrt(toDest.x * toDest.x + toDest.y * toDest.y + toDest.z * toDest.z);
                    VectorLF3 dir;
                    dir.x = toDest.x / distance;
                    dir.y = toDest.y / distance;
                    dir.z = toDest.z / distance;
                    // Sideways scatter: a random offset of scale 15% of the remaining distance,
                    // capped at 1500, with its component along the travel direction removed.
                    // Example: 4000 to go gives 600 and 20000 gives 1500.
                    double spread = distance * 0.15;
                    if (spread > 1500.0)
                    {
                        spread = 1500.0;
                    }
                    VectorLF3 offset = RandomTable.SphericNormal(ref hive.rtseed, spread);
                    double along = offset.x * dir.x + offset.y * dir.y + offset.z * dir.z;
                    offset -= dir * along;
                    pos += offset;
                    // The first ten astros from the star are checked. A point inside the target's
                    // radius, or within two radii of any other body, is moved out to twice the
                    // radius along the same direction.
                    for (int j = starAstroId; j < starAstroId + 10; j++)
                    {
                        float uRadius = astroPoses[j].uRadius;
                        if (uRadius >= 1f)
                        {
                            VectorLF3 rel = pos - astroPoses[j].uPos;
                            if (rel.x * rel.x + rel.y * rel.y + rel.z * rel.z < uRadius * uRadius * ((j == targetAstroId) ? 1 : 4))
                            {
                                offset = rel.normalized;
                                pos = astroPoses[j].uPos + offset * (double)uRadius * 2.0;
                            }
                        }
                    }
                    carrier.param0 = 0f;
                    // param1 now holds the distance to the destination, which CarrierSailLogic's
                    // IN_SPACE stage uses on its first tick to choose an aim point.
                    carrier.param1 = (float)distance;
                    carrier.stage = IN_SPACE;
                    carrier.upos = pos;
                    carrier.urot = Quaternion.LookRotation((Vector3)toDest);
                    carrier.speed = 1800f;
                }
                else
                {
                    ref VectorLF3 upos = ref carrier.upos;
                    VectorLF3 toStart;
                    toStart.x = startPos.x - upos.x;
                    toStart.y = startPos.y - upos.y;
                    toStart.z = startPos.z - upos.z;
                    double startDist = Math.Sqrt(toStart.x * toStart.x + toStart.y * toStart.y + toStart.z * toStart.z);
                    VectorLF3 toDest;
                    toDest.x = destPos.x - upos.x;
                    toDest.y = destPos.y - upos.y;
                    toDest.z = destPos.z - upos.z;
                    double destDist = Math.Sqrt(toDest.x * toDest.x + toDest.y * toDest.y + toDest.z * toDest.z);
                    // nearStart tells the next realization whether to bend the curve out of the
                    // start body's neighbourhood.
                    carrier.nearStart = (startDist < 10000.0);
                    carrier.param0 = 0f;
                    carrier.param1 = (float)destDist;
                    carrier.urot.x = 0f;
                    carrier.urot.y = 0f;
                    carrier.urot.z = 0f;
                    carrier.urot.w = 0f;
                    carrier.stage = IN_SPACE;
                }
            }
        }
    }

    /// <summary>
    /// Returns the lowest slot whose direction is 0, or −1 when all six are busy. The slot &lt; 4
    /// test in LogicTickLogisticsOrders depends on this lowest-first order.
    /// </summary>
    public int QueryIdleCarrierIndex()
    {
        if (carrierDatas[0].direction == 0)
        {
            return 0;
        }
        if (carrierDatas[1].direction == 0)
        {
            return 1;
        }
        if (carrierDatas[2].direction == 0)
        {
            return 2;
        }
        if (carrierDatas[3].direction == 0)
        {
            return 3;
        }
        if (carrierDatas[4].direction == 0)
        {
            return 4;
        }
        if (carrierDatas[5].direction == 0)
        {
            return 5;
        }
        return -1;
    }

    /// <summary>
    /// Fills slot index with a new carrier; a direction of 0 is ignored. A realized carrier starts
    /// at its dock (IN_DOCK) when outbound or on the base (IN_BASE) when returning, and
    /// CarrierSailLogic places it on its first tick. A virtual carrier starts as IN_SPACE at the
    /// dock or relay position in universe coordinates, with param1 set to the straight distance
    /// between the two for CarrierSailLogicVirtual.
    /// </summary>
    public void AddCarrier(bool realized, int index, int direction, int matter, int energy)
    {
        if (direction == 0)
        {
            return;
        }
        ref DFCarrierData carrier = ref carrierDatas[index];
        if (realized)
        {
            carrier.stage = ((direction > 0) ? IN_DOCK : IN_BASE);
            carrier.direction = direction;
            carrier.matter = matter;
            carrier.energy = energy;
            carrier.upos.x = 0.0;
            carrier.upos.y = 0.0;
            carrier.upos.z = 0.0;
            carrier.urot.x = 0f;
            carrier.urot.y = 0f;
            carrier.urot.z = 0f;
            carrier.urot.w = 0f;
            carrier.speed = 0f;
            carrier.nearStart = true;
            carrier.param0 = 0f;
            carrier.param1 = 0f;
            carrier.hp = KCarrier_Max_Hp;
            return;
        }
        VectorLF3 dockPos;
        // Both end points are converted from astro-local to universe coordinates; the relay's
        // point comes from its entry in the sector's enemy pool.
        hive.sector.TransformFromAstro(hive.hiveAstroId, out dockPos, carrierDocks[index].pos);
        VectorLF3 relayPos;
        hive.sector.TransformFromAstro(targetAstroId, out relayPos, hive.sector.enemyPool[enemyId].pos);
        double dx = dockPos.x - relayPos.x;
        double dy = dockPos.y - relayPos.y;
        double dz = dockPos.z - relayPos.z;
        double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        carrier.stage = IN_SPACE;
        carrier.direction = direction;
        carrier.matter = matter;
        carrier.energy = energy;
        carrier.upos = ((direction > 0) ? dockPos : relayPos);
        carrier.urot.x = 0f;
        carrier.urot.y = 0f;
        carrier.urot.z = 0f;
        carrier.urot.w = 0f;
        carrier.speed = 0f;
        carrier.nearStart = true;
        carrier.param0 = 0f;
        carrier.param1 = (float)distance;
        carrier.hp = KCarrier_Max_Hp;
    }

    /// <summary>
    /// Frees a slot: direction 0 makes it idle for QueryIdleCarrierIndex. Cargo is discarded, so
    /// callers credit matter or energy first.
    /// </summary>
    public void RemoveCarrier(int index)
    {
        ref DFCarrierData carrier = ref carrierDatas[index];
        carrier.stage = IN_SPACE;
        carrier.direction = 0;
        carrier.matter = 0;
        carrier.energy = 0;
        carrier.upos.x = 0.0;
        carrier.upos.y = 0.0;
        carrier.upos.z = 0.0;
        carrier.urot.x = 0f;
        carrier.urot.y = 0f;
        carrier.urot.z = 0f;
        carrier.urot.w = 0f;
        carrier.speed = 0f;
        carrier.nearStart = false;
        carrier.param0 = 0f;
        carrier.param1 = 0f;
        carrier.hp = 0;
    }

    /// <summary>
    /// Killing a carrier only frees its slot, and its cargo is lost.
    /// </summary>
    public void KillCarrier(int index)
    {
        RemoveCarrier(index);
    }

    /// <summary>
    /// Resets every carrier and render entry to default values (direction 0, so all slots are
    /// free); null arrays, as left by Reset, are skipped.
    /// </summary>
    public void RemoveAllCarriers()
    {
        if (carrierDatas != null)
        {
            Array.Clear(carrierDatas, 0, carrierDatas.Length);
        }
        if (carrierRenderers != null)
        {
            Array.Clear(carrierRenderers, 0, carrierRenderers.Length);
        }
        if (carrierUIRenderers != null)
        {
            Array.Clear(carrierUIRenderers, 0, carrierUIRenderers.Length);
        }
        renderCarrierCount = 0;
    }

    /// <summary>
    /// Decides whether tarpos on this planet is clear for founding a base. A missing factory, or a
    /// planet with no entities and no prebuilds, passes at once, and a planetATField that rejects
    /// the point fails. Otherwise no entity, and no prebuild that is not destroyed and needs no
    /// more items, may lie within 16 units of the raised point. None with roughWidth above 2.5 may
    /// lie within 43 units, and no ruin of model 406 within 52 units of the surface point. Planets
    /// with at most 150 such objects are scanned in full; larger ones go through the static hash
    /// grid.
    /// </summary>
    private bool CheckLandCondition(PlanetFactory factory, Vector3 tarpos)
    {
        if (factory == null)
        {
            return true;
        }
        if (factory.entityCount == 0 && factory.prebuildCount == 0)
        {
            return true;
        }
        if (factory.planetATField != null && !factory.planetATField.TestRelayCondition(tarpos))
        {
            return false;
        }
        // The point is projected to 0.2 above the surface radius before measuring.
        tarpos = tarpos.normalized * (factory.planet.realRadius + 0.2f);
        if (factory.entityCount + factory.prebuildCount <= 150)
        {
            int entityCursor = factory.entityCursor;
            EntityData[] entityPool = factory.entityPool;
            for (int i = 1; i < entityCursor; i++)
            {
                ref EntityData entity = ref entityPool[i];
                if (entity.id == i)
                {
                    float distSq = (entity.pos - tarpos).sqrMagnitude;
                    if (distSq < 16f * 16)
                    {
                        return false;
                    }
                    if (distSq < 43f * 43 && SpaceSector.PrefabDescByModelIndex[(int)entity.modelIndex].roughWidth > 2.5f)
                    {
                        return false;
                    }
                }
            }
            int prebuildCursor = factory.prebuildCursor;
            PrebuildData[] prebuildPool = factory.prebuildPool;
            for (int j = 1; j < prebuildCursor; j++)
            {
                ref PrebuildData prebuild = ref prebuildPool[j];
                if (prebuild.id == j && !prebuild.isDestroyed && prebuild.itemRequired <= 0)
                {
                    float distSq = (prebuild.pos - tarpos).sqrMagnitude;
                    if (distSq < 16f * 16)
                    {
                        return false;
                    }
                    if (distSq < 43f * 43 && SpaceSector.PrefabDescByModelIndex[(int)prebuild.modelIndex].roughWidth > 2.5f)
                    {
                        return false;
                    }
                }
            }
        }
        else
        {
            HashSystem hashSystemStatic = factory.hashSystemStatic;
            // Grid cell of the point: each coordinate is offset by 270, divided by cellSize and
            // clamped to 0..99. The cell is then flattened as z·10000 + y·100 + x and scaled by
            // areaBucketsCount to reach that cell's row of the bucket map.
            int cellX = (int)((tarpos.x + 270f) / HashSystem.cellSize);
            int cellY = (int)((tarpos.y + 270f) / HashSystem.cellSize);
            int cellZ = (int)((tarpos.z + 270f) / HashSystem.cellSize);
            cellX = ((cellX < 99) ? ((cellX < 0) ? 0 : cellX) : 99);
            cellY = ((cellY < 99) ? ((cellY < 0) ? 0 : cellY) : 99);
            cellZ = ((cellZ < 99) ? ((cellZ < 0) ? 0 : cellZ) : 99);
            int areaStart = (cellZ * 10000 + cellY * 100 + cellX) * HashSystem.areaBucketsCount;
            for (int k = 0; k < HashSystem.areaBucketsCount; k++)
            {
                HashSystem.Cell cell = HashSystem.bucketMap[areaStart + k];
                // The walk stops at the first bucket whose dist is over 43, so only the entries
                // before it are checked.
                if (cell.dist > 43)
                {
                    break;
                }
                int bucketIndex = cell.bucketIndex;
                int bucketOffset = hashSystemStatic.bucketOffsets[bucketIndex];
                int bucketCount = hashSystemStatic.bucketCursors[bucketIndex];
                for (int l = 0; l < bucketCount; l++)
                {
                    int hashIndex = bucketOffset + l;
                    int hashValue = hashSystemStatic.hashPool[hashIndex];
                    if (hashValue != 0)
                    {
                        // The top bits of a hash value give the object type (0 for an entity, 3
                        // for a prebuild) and the low 28 bits give its id; other types are
                        // skipped.
                        int hashType = hashValue >> 28;
                        if (hashType == 0)
                        {
                            int entityId = hashValue & 268435455;
                            ref EntityData entity = ref factory.entityPool[entityId];
                            if (entityId != 0 && entity.id == entityId)
                            {
                                float distSq = (entity.pos - tarpos).sqrMagnitude;
                                if (distSq < 16f * 16)
                                {
                                    return false;
                                }
                                if (distSq < 43f * 43 && SpaceSector.PrefabDescByModelIndex[(int)entity.modelIndex].roughWidth > 2.5f)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (hashType == 3)
                        {
                            int prebuildId = hashValue & 268435455;
                            ref PrebuildData prebuild = ref factory.prebuildPool[prebuildId];
                            if (prebuildId != 0 && prebuild.id == prebuildId && !prebuild.isDestroyed && prebuild.itemRequired <= 0)
                            {
                                float distSq = (prebuild.pos - tarpos).sqrMagnitude;
                                if (distSq < 16f * 16)
                                {
                                    return false;
                                }
                                if (distSq < 43f * 43 && SpaceSector.PrefabDescByModelIndex[(int)prebuild.modelIndex].roughWidth > 2.5f)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Ruins are measured against the point on the surface itself, not the raised one.
        Vector3 surfacePos = tarpos.normalized * factory.planet.realRadius;
        RuinData[] ruinPool = factory.ruinPool;
        int ruinCursor = factory.ruinCursor;
        for (int m = 1; m < ruinCursor; m++)
        {
            if (ruinPool[m].id == m && ruinPool[m].modelIndex == 406 && (surfacePos - ruinPool[m].pos).sqrMagnitude < 52f * 52)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Picks a new landing point in flight. It tries up to three uniformly random directions on a
    /// sphere 70 above the planet's radius and writes the first one that does not collide with
    /// another relay into targetLPos. It uses UnityEngine.Random rather than hive.rtseed, with no
    /// bias and no entity scan. On failure targetLPos is unchanged and false is returned.
    /// </summary>
    private bool SearchLandPlaceDuringSailing(PlanetFactory factory)
    {
        if (factory == null)
        {
            return false;
        }
        int i = 3;
        double x = 0.0;
        double y = 0.0;
        double z = 0.0;
        while (i > 0)
        {
            double lengthSq;
            for (lengthSq = 0.0; lengthSq == 0.0 || lengthSq > 1.0; lengthSq = x * x + y * y + z * z)
            {
                x = (double)(UnityEngine.Random.value * 2f - 1f);
                y = (double)(UnityEngine.Random.value * 2f - 1f);
                z = (double)(UnityEngine.Random.value * 2f - 1f);
            }
            lengthSq = Math.Sqrt(lengthSq);
            double scale = (factory.planet.realRadius + 70f) / lengthSq;
            x *= scale;
            y *= scale;
            z *= scale;
            if (!hive.CheckPositionCollideRelay(factory.planet.astroId, x, y, z))
            {
                targetLPos.x = (float)x;
                targetLPos.y = (float)y;
                targetLPos.z = (float)z;
                return true;
            }
            i--;
        }
        return false;
    }

    /// <summary>
    /// Transforms a local point into universe space: rotates it by the unit quaternion _urot, then
    /// adds _upos. With v' = 2v the result is v'(w² − 0.5) + w(q × v') + q(q · v') + pos, which
    /// equals the usual rotation (2w² − 1)v + 2w(q × v) + 2(q · v)q. Example: the identity rotation
    /// (w = 1) gives v + pos.
    /// </summary>
    public static void lpos2upos_out(ref VectorLF3 _upos, ref Quaternion _urot, ref Vector3 _lpos, out VectorLF3 _result)
    {
        double x2 = 2.0 * _lpos.x;
        double y2 = 2.0 * _lpos.y;
        double z2 = 2.0 * _lpos.z;
        double w2 = _urot.w * _urot.w - 0.5;
        double dot = _urot.x * x2 + _urot.y * y2 + _urot.z * z2;
        _result.x = (x2 * w2 + (_urot.y * z2 - _urot.z * y2) * _urot.w + _urot.x * dot + _upos.x);
        _result.y = (y2 * w2 + (_urot.z * x2 - _urot.x * z2) * _urot.w + _urot.y * dot + _upos.y);
        _result.z = (z2 * w2 + (_urot.x * y2 - _urot.y * x2) * _urot.w + _urot.z * dot + _upos.z);
    }

    /// <summary>
    /// Overload for local points already in VectorLF3; same formula.
    /// </summary>
    public static void lpos2upos_out(ref VectorLF3 _upos, ref Quaternion _urot, ref VectorLF3 _lpos, out VectorLF3 _result)
    {
        double x2 = 2.0 * _lpos.x;
        double y2 = 2.0 * _lpos.y;
        double z2 = 2.0 * _lpos.z;
        double w2 = _urot.w * _urot.w - 0.5;
        double dot = _urot.x * x2 + _urot.y * y2 + _urot.z * z2;
        _result.x = (x2 * w2 + (_urot.y * z2 - _urot.z * y2) * _urot.w + _urot.x * dot + _upos.x);
        _result.y = (y2 * w2 + (_urot.z * x2 - _urot.x * z2) * _urot.w + _urot.y * dot + _upos.y);
        _result.z = (z2 * w2 + (_urot.x * y2 - _urot.y * x2) * _urot.w + _urot.z * dot + _upos.z);
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t = 0 returns p0, t = 1 returns p3, and p1 and p2 shape the
    /// tangents at the ends. Example: t = 0.5 weights the four points 1/8, 3/8, 3/8, 1/8.
    /// </summary>
    private VectorLF3 cubic_bezier(double t, ref VectorLF3 p0, ref VectorLF3 p1, ref VectorLF3 p2, ref VectorLF3 p3)
    {
        double u = 1.0 - t;
        return p0 * u * u * u + p1 * 3.0 * u * u * t + p2 * 3.0 * u * t * t + p3 * t * t * t;
    }

    /// <summary>
    /// Draws debug rows with GUILayout. The base state row shows no value for codes other than 0–2,
    /// Carrier Count is the number drawn in the last CarrierSailLogic call, and Carrier Active
    /// reports hive.isCarrierRealized.
    /// </summary>
    public void DebugGUI()
    {
        GUILayout.Space(6f);
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Relay Id", new GUILayoutOption[]
        {
            GUILayout.Width(100f)
        });
        GUILayout.Label(id.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Dock Index", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label(dockIndex.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Base State", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        if (baseState == NO_BASE)
        {
            GUILayout.Label("<null>", Array.Empty<GUILayoutOption>());
        }
        else if (baseState == VIRTUAL_BASE)
        {
            GUILayout.Label("[virtual]", Array.Empty<GUILayoutOption>());
        }
        else if (baseState == REALIZED_BASE)
        {
            GUILayout.Label("REALIZED", Array.Empty<GUILayoutOption>());
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Base Id", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label(baseId.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Base Tick", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label(baseTicks.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Base Respawn", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label(baseRespawnCD.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Carrier Count", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label(renderCarrierCount.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
        GUILayout.Label("Carrier Active", new GUILayoutOption[]
        {
            GUILayout.Width(120f)
        });
        GUILayout.Label(hive.isCarrierRealized.ToString(), Array.Empty<GUILayoutOption>());
        GUILayout.EndHorizontal();
    }
}
