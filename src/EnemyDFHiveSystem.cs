/*
 * Simulates one space hive on a star's orbit. It grows a baked growth pattern of structures, keeps
 * component pools for cores, connectors, replicators, turrets, relays, tinders and combat units,
 * and decides when to send out relays and assault waves. Init allocates the pools, then
 * SetForNewGame (or SetForNewCreate alone) or Import fills them. The hive stays virtual,
 * estimating growth from its tick count, until Realize or OpenPreview turns pattern slots into
 * sector enemies through InstantiateEnemies. GameTickLogic moves and renders what exists,
 * KeyTickLogic advances growth, building and matter statistics, and DecisionAI turns threat and
 * hatred into dispatches; creations and removals raised inside these loops are queued and applied
 * by the Execute methods.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class EnemyDFHiveSystem
{
    public GameData gameData;               // 全局

    public GameHistoryData history;         // 存档
    public SpaceSector sector;              // 存档
    public GalaxyData galaxy;               // 存档
    public StarData starData;               // 存档

    public AstroOrbitData hiveAstroOrbit;   // 巢穴轨道
    public int hiveAstroId;                 // 巢穴天体 Id（全局唯一）
    /// <summary>
    /// prevSibling and nextSibling link the hives of one star into a doubly linked list.
    /// firstSibling reads the head from sector.dfHives, and Free splices this hive out of its
    /// neighbours.
    /// </summary>
    public EnemyDFHiveSystem prevSibling;
    public EnemyDFHiveSystem nextSibling;
    public int hiveOrbitIndex;              // 巢穴在恒星系中的轨道索引（从0开始）

    /// <summary>
    /// Recomputed on every KeyTickLogic as (0.5 + 1.5 × battleExpFactor) × the star's
    /// expSharingFactor; for example factor 1 and sharing 1 give 2.
    /// </summary>
    public float expConductivity;

    /// <summary>
    /// realized becomes true once Realize has turned the pattern into live sector enemies; until
    /// then growth, matter use and relay demand are estimated from ticks alone. isEmpty is set by
    /// SetForNewCreate and cleared by SetForNewGame.
    /// </summary>
    public bool realized;
    public bool isEmpty;
    public bool isPreview;          // 预览实例化标志
    /// <summary>
    /// Growth-pattern slots baked in SetForNewCreate or read in Import. Slot 0 is a zeroed entry
    /// checked by _check_null_builder_safety, and slot 1 is the root core whose instantiation sets
    /// rootEnemyId. instId and instBuilderId tie a slot to its live enemy and builder component,
    /// and are 0 when it has none.
    /// </summary>
    public GrowthPattern_DFSpace.Builder[] pbuilders;   // 巢穴Builders
    // 巢穴种子
    public int seed;
    /// <summary>
    /// rtseed starts as the low 16 bits of seed and is the state passed to every
    /// RandomTable.Integer call in this class, so it is saved and loaded with the hive.
    /// </summary>
    public int rtseed;

    /// <summary>
    /// Set to the orbit's orbitRadius times 40000; for example 0.5 becomes 20000 units.
    /// </summary>
    public double orbitRadius;      // 巢穴轨道的实际半径

    /// <summary>
    /// Advances by one per KeyTickLogic while isAlive. TicksToBuildChances turns it into build
    /// chances, and several rules key off it: the 3600-tick start phase, one extra relay per 54000
    /// ticks, and the 600-tick matter period.
    /// </summary>
    public int ticks;               // 巢穴总生命周期，单位为tick

    // cached variables
    public bool local_player_exist_alive;           // 识别玩家存活状态
    /// <summary>
    /// GameTickLogic writes the player's position in the hive's astro frame here, but SensorLogic
    /// reuses the field for positions relative to the star, so its meaning depends on which of the
    /// two ran last.
    /// </summary>
    public VectorLF3 player_local_pos;              // 玩家在巢穴坐标系内的坐标
    public bool local_player_in_range;              // 识别玩家是否接近巢穴

    public const double PLAYER_IN_RANGE = 30000d;

    // 涡轮加速
    public int turboTicks;          // 涡轮已启动时间，为负则为封阻时间
    /// <summary>
    /// Turbo cycle as KeyTickLogic runs it: a positive turboTicks counts down to 0, then becomes
    /// −turboRepress and counts back up, and whenever it sits at 0 turboRepress is cleared.
    /// NotifyUnitKilled raises turboRepress, and AssaultingWavesDetermineAI starts a 120-tick run.
    /// </summary>
    public int turboRepress;        // 封阻时间

    // 巢穴飞行器管理
    public int[] idleRelayIds;      // 闲置的中继站Ids列表
    /// <summary>
    /// idleRelayIds holds the ids of relays parked at hive docks in slots [0, idleRelayCount). Init
    /// sizes it to 256 and the tinder list to 16, and the Add methods write at the count, so the
    /// counts must stay below those lengths.
    /// </summary>
    public int idleRelayCount;      // 闲置的中继站个数
    public int[] idleTinderIds;     // 闲置的载能体Ids
    public int idleTinderCount;     // 闲置的载能体个数
    /// <summary>
    /// Set by SetupReferenceOnEnemyCreate when pattern slot 1 is instantiated, and zeroed when that
    /// enemy is removed. isAlive and NotifyUnitKilled read it.
    /// </summary>
    public int rootEnemyId;         // 种子核心Id
    /// <summary>
    /// Chooses whether relay carriers sail as real objects (CarrierSailLogic) or virtually
    /// (CarrierSailLogicVirtual). GameTickLogic keeps it true while the star is local or viewed in
    /// the starmap, and for 1200 calls after that stops.
    /// </summary>
    public bool isCarrierRealized;  // 是否实例化运载体
    /// <summary>
    /// Counts tinders heading for this hive. When a tinder that targets this hive is removed, the
    /// owning hive's ClearReferencesOnEnemyRemove decrements it.
    /// </summary>
    public int tindersInTransit;    // 在途载能体个数

    /// <summary>
    /// Lancers per assault wave, held as a float. It starts at GetLancerAssaultCountInitial, grows
    /// by GetLancerAssaultCountIncrement after each launched wave, and is capped at 360 in
    /// AssaultingWavesDetermineAI.
    /// </summary>
    public float lancerAssaultCountBase;
    /// <summary>
    /// Counts killed relays. Once it passes 6, DetermineRelayDemand dispatches only with
    /// probability 3 / (counter − 3).
    /// </summary>
    public int relayNeutralizedCounter;

    // 停靠坞
    public DFDock[] coreDocks;
    /// <summary>
    /// GenerateDocks gives each core in the pattern one core dock, six relay docks, six carrier
    /// docks and one tinder dock, in hive-local coordinates. Relay and carrier dock i belongs to
    /// the (i / 6)-th core.
    /// </summary>
    public DFDock[] relayDocks;
    public DFDock[] carrierDocks;
    public DFDock[] tinderDocks;
    public const int kRelayDocksACore = 6;
    public const int kCarrierDocksACore = 6;
    public const int kTinderDocksACore = 1;

    // 组件池
    public DataPool<EnemyBuilderComponent> builders;
    /// <summary>
    /// In every pool, slot 0 stays unused, and loops treat a slot as live only when its id equals
    /// its index. Relays live in an ObjectPool and also need a non-null entry. Each New method
    /// stores the enemy id in the component and writes the component id back into the sector's
    /// EnemyData.
    /// </summary>
    public DataPool<DFSCoreComponent> cores;
    public DataPool<DFSNodeComponent> nodes;
    public DataPool<DFSConnectorComponent> connectors;
    public DataPool<DFSReplicatorComponent> replicators;
    public DataPool<DFSGammaComponent> gammas;
    public DataPool<DFSTurretComponent> turrets;
    public ObjectPool<DFRelayComponent> relays;
    public DataPool<DFTinderComponent> tinders;
    public DataPool<EnemyUnitComponent> units;

    /// <summary>
    /// One byte per 25-unit segment of each horizontal connector, laid out by
    /// CreateAntSegmentBuffer. While the hive is local, KeyTickLogic shifts the whole array by one
    /// byte, and connector logic writes into it.
    /// </summary>
    public byte[] antSegments;

    /// <summary>
    /// Three formations indexed by PROTO_LANCER minus the unit's proto id, so index 0 holds
    /// lancers. As the methods here use them, port values are 1 for a parked unit, 2 once it is
    /// instantiated and 3 once it is sent on an assault.
    /// </summary>
    public EnemyFormation[] forms;

    // 成长信息
    public EvolveData evolve;
    /// <summary>
    /// hatred ranks targets sensed near the hive (the player, crafts) and drives UpdateHatred.
    /// hatredAstros ranks this star's planets by factory size and drives the choice of assault
    /// target.
    /// </summary>
    public HatredList hatred;
    public HatredList hatredAstros;

    /// <summary>
    /// Enemy proto ids. Formation index f maps to proto PROTO_LANCER − f, so form 2 spawns 8111.
    /// </summary>
    public const int PROTO_CORE = 8101;
    public const int PROTO_NODE = 8108;
    public const int PROTO_CONN_HORZ = 8109;
    public const int PROTO_CONN_VERT = 8110;
    public const int PROTO_LANCER = 8113;
    public const int PROTO_RELAY = 8116;
    public const int PROTO_TINDER = 8119;

    public const float CONN_ANT_SEG_LENGTH = 25f;

    public bool matterStatComplete;     // 总物质统计标志
    public int matterProductStat;       // 统计周期内生产的物质总量
    public int matterConsumeStat;       // 统计周期内消耗的物质总量

    /// <summary>
    /// Per-tick averages. At each multiple of kMatterStatPeriod the accumulated stats are divided
    /// by 600 and reset, so 120000 consumed over a period gives 200.
    /// </summary>
    public int matterProduction;
    public int matterConsumption;

    public const int kMatterStatPeriod = 600;   // 总物质统计周期

    // 模型索引
    private const int kRelayModelIndex = 288;
    private const int kTinderModelIndex = 291;

    /// <summary>
    /// Counts GameTickLogic calls since the last KeyTickLogic, which resets it.
    /// </summary>
    public int keytick_timer;       // 关键帧计时器
    
    // 运载体长时间未显示时的计时
    private int carrier_inactive_timer;

    // cached variables
    private HashSet<int> _rmv_id_list;
    /// <summary>
    /// Deferred change queues, created on first use. As HashSets they drop duplicate ids or dock
    /// indices, so a batch never creates or removes the same entity twice.
    /// </summary>
    private HashSet<int> _add_bidx_list;
    private HashSet<int> _add_relay_list;
    private HashSet<int> _add_tinder_list;

    // (formId, port, pos, rot, vel, tick)
    private List<(int, int, Vector3, Quaternion, Vector3, int)> _initiate_unit_list;
    // unitId
    private List<int> _deactivate_unit_list;

    // 用于成就判定和UI显示
    public int currentIncomingAssaultingUnitCount;      // 正在进攻的单位计数
    public VectorLF3 currentIncomingAssaultingUnitUPos; // 离目标最近的进攻单位的坐标
    /// <summary>
    /// A value of 0 means no assaulting unit has been seen yet this tick. GameTickLogic resets
    /// these counters before it scans the units.
    /// </summary>
    public double currentClosetIncomingAssaultingUnitDist2; // 该进攻单位与目标的距离平方
    public int currentReadyLancerCount; // 待机中的截击舰总量

    /// <summary>
    /// Sensor shell. A target counts only if its distance from the star is within the scaled
    /// SENSOR_THICKNESS of orbitRadius, and its projection onto the orbit sphere lies within the
    /// scaled SENSOR_FULL_RADIUS × rank / 127 of the hive.
    /// </summary>
    private const float SENSOR_FULL_RADIUS = 16000f;
    private const float SENSOR_THICKNESS = 6000f;
    /// <summary>
    /// Scratch sums of weighted positions for the eight octants, reused across
    /// AssaultingWavesDetermineAI calls.
    /// </summary>
    private Vector3[] _assaultPosByQuadrant;

    /// <summary>
    /// LaunchLancerAssault groups lancers into squads of five, and each legion of 35 departs one
    /// batch later than the previous one.
    /// </summary>
    private const int kLancerPerFleet = 5;
    private const int kLancerPerLegion = 35;

    // 巢穴兄弟遍历入口
    public EnemyDFHiveSystem firstSibling => sector.dfHives[starData.index];

    // 获取恒星系巢穴数量
    public int siblingCount
    {
        get
        {
            // Walks the star's hive list from its head and counts every hive, empty ones included;
            // the result is 0 when sector.dfHives has no entry for the star.
            EnemyDFHiveSystem sibling = firstSibling;
            int count = 0;
            while (sibling != null)
            {
                count++;
                sibling = sibling.nextSibling;
            }
            return count;
        }
    }

    // 是否为本地星系巢穴
    public bool isLocal => starData == gameData.localStar;

    public bool inStarmap => UIGame.viewMode == EViewMode.Starmap;

    public bool isViewingInStarmap => starData == gameData.starmapViewStar;

    public int relayCount => relays.count;

    public int tinderCount => tinders.count;

    /// <summary>
    /// An unrealized, non-empty hive always counts as alive. A realized one stays alive while its
    /// root core, any relay or tinder, or any instantiated pattern slot from index 2 onward
    /// survives. Units alone do not keep it alive, unlike in hasAnyStructureOrUnit.
    /// </summary>
    public bool isAlive
    {
        get 
        {
            if (pbuilders == null)
                return false;
            if (isEmpty) // 空巢穴视为无生命
                return false;
            if (!realized)
                return true;
            if (rootEnemyId > 0)
                return true;
            if (relayCount > 0)
                return true;
            if (tinderCount > 0)
                return true;
            for (int i = 2; i < pbuilders.Length; i++)
            {
                if (pbuilders[i].instId > 0)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Like isAlive, but it also counts active units and units parked in formations, and it ignores
    /// relays and tinders.
    /// </summary>
    public bool hasAnyStructureOrUnit
    {
        get
        {
            if (pbuilders == null)
                return false;
            if (isEmpty) // 空巢穴视为无生命
                return false;
            if (!realized)
                return true;
            if (rootEnemyId > 0)
                return true;
            if (units.count > 0)    // 战机单位
                return true;
            for (int i = 0; i < 3; i++) // 停泊的战机也是单位，要遍历编队
            {
                if (forms[i].unitCount > 0)
                    return true;
            }
            for (int i = 2; i < pbuilders.Length; i++)  // 设施
            {
                if (pbuilders[i].instId > 0)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Starts a turbo run of t ticks only when turboTicks or turboRepress is 0. For example,
    /// turboTicks −50 with turboRepress 200 ignores the request.
    /// </summary>
    public void TrySetTurbo(int t)
    {
        if (turboTicks == 0 || turboRepress == 0)
            turboTicks = t;
    }

    /// <summary>
    /// onBuilderCreate receives the pattern slot and the new enemy id from
    /// SetupReferenceOnEnemyCreate. onBuilderRemove receives the slot from
    /// ClearReferencesOnEnemyRemove.
    /// </summary>
    public event Action<int, int> onBuilderCreate;

    public event Action<int> onBuilderRemove;

	/// <summary>
	/// Binds the hive to the game data and a star and allocates empty pools and idle arrays. It
	/// fills no pattern, so SetForNewGame or Import must follow before any ticking; Import also
	/// relies on the starData set here.
	/// </summary>
	public void Init(GameData _gameData, int _starId, int orbitIdx = 0)
    {
        gameData = _gameData;
        history = gameData.history;
        sector = gameData.spaceSector;
        galaxy = gameData.galaxy;

        starData = galaxy.StarById(_starId);
        hiveOrbitIndex = orbitIdx;
        
        builders = new DataPool<EnemyBuilderComponent>();
        cores = new DataPool<DFSCoreComponent>();
        nodes = new DataPool<DFSNodeComponent>();
        connectors = new DataPool<DFSConnectorComponent>();
        replicators = new DataPool<DFSReplicatorComponent>();
        gammas = new DataPool<DFSGammaComponent>();
        turrets = new DataPool<DFSTurretComponent>();
        relays = new ObjectPool<DFRelayComponent>();
        tinders = new DataPool<DFTinderComponent>(); 
        units = new DataPool<EnemyUnitComponent>();

        idleRelayIds = new int[256];
        idleRelayCount = 0;
        idleTinderIds = new int[16];
        idleTinderCount = 0;

        isCarrierRealized = false;

        tindersInTransit = 0;

        matterProductStat = 0;
        matterConsumeStat = 0;

        matterProduction = 0;
        matterConsumption = 0;

    }

    /// <summary>
    /// Creates a fresh hive and then pre-ages it. ticks gets a random start scaled by the star's
    /// danger and the initialGrowth setting, rankBase is adjusted to match, and native relays are
    /// planted on the star's planets.
    /// </summary>
    public void SetForNewGame()
    {

        SetForNewCreate();

        isEmpty = false;
        matterStatComplete = false;

        // 巢穴的初始生长进度
        float safetyCoef = Mathf.Pow(1f - starData.safetyFactor, 1.4f);
        // Example: safetyFactor 0.5 gives safetyCoef = 0.5^1.4 ≈ 0.379, so rdmtick ≈ 600 + 27290
        // plus the part drawn from rtseed with bound 600.
        int rdseed = RandomTable.Integer(ref rtseed, kMatterStatPeriod);
        int rdmtick = kMatterStatPeriod + (int)(safetyCoef * 72000f) + rdseed;

        float growthFactor = history.combatSettings.initialGrowth;
        // ticks scales with initialGrowth first, and then InitialGrowthToTicks applies the
        // growth-speed setting. The floor of 4 keeps a minimum age.
        ticks = (int)(rdmtick * growthFactor);
        ticks = InitialGrowthToTicks(ticks); // 起始生长需要应用生长速度系数

        if (ticks < 4)
            ticks = 4;

        // 初始生长加速时，同时调整等级基数
        if (growthFactor > 1f)
        {
            // Example: rankBase 60 with growthFactor 2 becomes 120, gains 40 from the offset and
            // is clamped to 127.
            float growEvolveOffset = growthFactor - 1f;
            evolve.rankBase = (int)(evolve.rankBase * growthFactor + 0.5f);
            evolve.rankBase += (int)(growEvolveOffset * 40f + 0.5f);
            if (evolve.rankBase > 127)
                evolve.rankBase = 127;
        }
        else if (growthFactor < 1f)
        {
            // With growthFactor 0.5 the lerp gives 0.75, so rankBase 60 becomes 45.
            evolve.rankBase = (int)(evolve.rankBase * Mathf.Lerp(growthFactor, 1f, 0.5f) + 0.5f);
        }

        // Only the birth star's hive starts with real carriers.
        isCarrierRealized = starData.id == galaxy.birthStarId;
        tindersInTransit = 0;

        // CreateNativeRelays reads ticks and evolve, so it runs after both are final.
        CreateNativeRelays();
    }

    /// <summary>
    /// Resets the hive to an empty, unrealized state on its orbit. It registers the astro slot,
    /// derives the seeds, bakes a growth pattern for the star's tier, builds the docks, empties the
    /// pools and formations and resets evolve and hatred. isEmpty is left true.
    /// </summary>
    public void SetForNewCreate()
    {
        hiveAstroOrbit = starData.hiveAstroOrbits[hiveOrbitIndex];
        // Orbit radii are scaled by 40000 into world units.
        orbitRadius = hiveAstroOrbit.orbitRadius * 40000d;

        // 创建巢穴天体 AstroData
        int astroIdx = starData.index * 8 + hiveOrbitIndex + 1;
        // Each star's hive astros sit at its index × 8 plus 1 + hiveOrbitIndex; for example star
        // index 2 with orbit 1 gives slot 18.
        sector.astros[astroIdx].type = EAstroType.EnemyHive;
        sector.astros[astroIdx].parentId = starData.astroId;
        sector.astros[astroIdx].uRadius = 10000f;
        // Predicting the pose at tick 0 gives the astro a valid position before the first
        // GameTickLogic.
        hiveAstroOrbit.PredictPose(0L, starData.uPosition, ref sector.astros[astroIdx]);    // 初始化

        sector.dfHivesByAstro[astroIdx] = this;
        hiveAstroId = sector.astros[astroIdx].id;
        realized = false;
        isEmpty = true;
        isPreview = false;

        // The product wraps in C#'s default unchecked arithmetic. int.MinValue is mapped to 0
        // because negating it overflows back to itself, and the mask then keeps the low 28 bits,
        // so seed is never negative.
        seed = starData.seed * 305419896 + hiveOrbitIndex;
        if (seed == int.MinValue)
            seed = 0;
        if (seed < 0)
            seed = -seed;
        seed &= 268435455;

        // 生命周期
        ticks = 0;
        // Growth randomness uses rtseed, while CreateNativeRelays and BakePreview use the full
        // seed.
        rtseed = seed & 65535;

        // 涡轮加速
        turboTicks = 0;
        turboRepress = 0;

        // 按恒星的巢穴等级选择生长模式
        TextAsset[] GrowthPatterns = Configs.builtin.dfSpaceGrowthPatterns;
        // Pattern levels beyond the available assets use the last one; for example level 9 with 5
        // assets uses asset 4.
        int preTier = starData.hivePatternLevel;
        int maxTier = GrowthPatterns.Length;
        if (preTier >= maxTier) preTier = maxTier - 1;
        GrowthPattern_DFSpace pattern = new GrowthPattern_DFSpace();
        pattern.LoadFromAsset(GrowthPatterns[preTier]);
        // Baking with rtseed and orbitRadius makes the layout reproducible from the saved seeds.
        // pbuilders is taken before pattern.Free is called.
        pattern.Bake(rtseed, orbitRadius);
        pbuilders = pattern.builders;
        pattern.Free();

        // GenerateDocks reads pbuilders, so it must follow the bake.
        GenerateDocks();

        builders.Reset();
        cores.Reset();
        nodes.Reset();
        connectors.Reset();
        replicators.Reset();
        gammas.Reset();
        turrets.Reset();
        relays.Reset();
        tinders.Reset();
        units.Reset();

        InitFormations();

        Array.Clear(idleRelayIds, 0, idleRelayIds.Length);
        Array.Clear(idleTinderIds, 0, idleTinderIds.Length);
        idleRelayCount = 0;
        idleTinderCount = 0;

        // Marked complete so that a newly created hive may already request relays at the end of
        // its first matter period. SetForNewGame sets it false again, so a new game skips that
        // first period.
        matterStatComplete = true;

        // 成长信息
        evolve.Reset();
        hatred.Reset();
        hatredAstros.Reset();

        // The starting experience equals the cumulative experience of the initial level, so the
        // hive begins exactly at that level.
        evolve.level = (int)history.combatSettings.initialLevel;
        evolve.expl = EvolveData.LevelCummulativeExp(evolve.level);
        evolve.expp = 0;
        evolve.expf = 0;
        evolve.threat = 0;

        // 威胁阈值
        evolve.maxThreat = EvolveData.GetSpaceThreatMaxByWaves(0, history.combatSettings.aggressiveLevel);
        evolve.waves = 0;
        // Example: safetyFactor 0.5 gives 120 × (1 − 0.535) + 0.5 ≈ 56. A safetyFactor of about
        // 0.935 or more gives 0.
        evolve.rankBase = (int)(120f * Mathf.Clamp01(1f - starData.safetyFactor * 1.07f) + 0.5f);
        lancerAssaultCountBase = GetLancerAssaultCountInitial(history.combatSettings.aggressiveLevel);
        relayNeutralizedCounter = 0;
    }

    /// <summary>
    /// Port counts per formation index are 1440 for index 0 (lancers), then 120 and 6.
    /// </summary>
    public void InitFormations()
    {
        forms = new EnemyFormation[3];
        forms[0] = new EnemyFormation();
        forms[1] = new EnemyFormation();
        forms[2] = new EnemyFormation();

        // 设置编队尺寸
        forms[0].SetPortCount(1440);
        forms[1].SetPortCount(120);
        forms[2].SetPortCount(6);
    }

    // 根据核心位置生成各类停靠坞
    private void GenerateDocks()
    {
        // The first pass counts core slots to size the dock arrays. The second pass starts at slot
        // 1 and fills each core's docks in pattern order, so dock group n belongs to the n-th core
        // found.
        int kCoreOrderIdx = 0;
        foreach (var item in pbuilders)
            if (item.protoId == PROTO_CORE)
                kCoreOrderIdx++;
        coreDocks = new DFDock[kCoreOrderIdx];
        relayDocks = new DFDock[kRelayDocksACore * kCoreOrderIdx];
        carrierDocks = new DFDock[kCarrierDocksACore * kCoreOrderIdx];
        tinderDocks = new DFDock[kCoreOrderIdx];

        kCoreOrderIdx = 0;
        for (int i = 1; i < pbuilders.Length; i++)
        {
            ref var builder = ref pbuilders[i];
            if (builder.protoId == PROTO_CORE)
            {
                // 核心坞
                coreDocks[kCoreOrderIdx].pos = builder.pos;
                coreDocks[kCoreOrderIdx].rot = builder.rot;
                coreDocks[kCoreOrderIdx].builderIndex = i;

                // 中继站坞
                int k1base = kCoreOrderIdx * kRelayDocksACore;
                for (int k1 = k1base; k1 < k1base + kRelayDocksACore; k1++)
                {
                    // The yaw uses the global dock index, and since six docks step 60° each, every
                    // core's group repeats yaws 0°–300°. The offset is rotated by that yaw, then
                    // by the core's rotation, and added to the core's position.
                    relayDocks[k1].rot = Quaternion.Euler(0f, (60f) * k1, 0f);
                    relayDocks[k1].pos = (relayDocks[k1].rot * new Vector3(21.6f, -534f, 0f));
                    relayDocks[k1].pos = builder.pos + builder.rot * relayDocks[k1].pos;
                    relayDocks[k1].rot = builder.rot * relayDocks[k1].rot;

                    relayDocks[k1].builderIndex = i;
                }

                // 运载体坞
                int k2base = kCoreOrderIdx * kCarrierDocksACore;
                for (int k2 = k2base; k2 < k2base + kCarrierDocksACore; k2++)
                {
                    // Carrier docks follow the same scheme as relay docks, with offset (0, −246,
                    // 11).
                    carrierDocks[k2].rot = Quaternion.Euler(0f, (60f) * k2, 0f);
                    carrierDocks[k2].pos = carrierDocks[k2].rot * (new Vector3(0f, -246f, 11f));
                    carrierDocks[k2].pos = builder.pos + builder.rot * carrierDocks[k2].pos;
                    carrierDocks[k2].rot = builder.rot * carrierDocks[k2].rot;

                    carrierDocks[k2].builderIndex = i;
                }

                // 载能体坞
                for (int k3 = kCoreOrderIdx; k3 < kCoreOrderIdx + 1; k3++)
                {
                    // With one tinder dock per core, the yaw 360° × k3 is a whole number of turns,
                    // so the dock sits 578.6 units along the core's local y axis.
                    tinderDocks[k3].rot = Quaternion.Euler(0f, (360f) * k3, 0f);
                    tinderDocks[k3].pos = tinderDocks[k3].rot * (new Vector3(0f, 578.6f, 0f));
                    tinderDocks[k3].pos = builder.pos + builder.rot * tinderDocks[k3].pos;
                    tinderDocks[k3].rot = builder.rot * tinderDocks[k3].rot;

                    tinderDocks[k3].builderIndex = i;
                }

                kCoreOrderIdx++;
            }
                
        }
    }

    // idle容器的管理
    public void AddIdleRelay(int relayId)
    {
        // Appends without checking for duplicates or capacity.
        idleRelayIds[idleRelayCount++] = relayId;
    }

    public void RemoveIdleRelay(int relayId)
    {
        // Compacts the list in place, dropping every entry equal to relayId and any zero entries.
        // For example [5, 0, 7, 5] with relayId 5 leaves [7] and a count of 1.
        int t = 0;
        for (int i = 0; i < idleRelayCount; i++)
        {
            if (idleRelayIds[i] != relayId && idleRelayIds[i] != 0)
                idleRelayIds[t++] = idleRelayIds[i];
        }
        idleRelayCount = t;
    }

    public void AddIdleTinder(int tinderId)
    {
        idleTinderIds[idleTinderCount++] = tinderId;
    }

    public void RemoveIdleTinder(int tinderId)
    {
        // Uses the same compaction as RemoveIdleRelay, for tinder ids.
        int t = 0;
        for (int i = 0; i < idleTinderCount; i++)
        {
            if (idleTinderIds[i] != tinderId && idleTinderIds[i] != 0)
                idleTinderIds[t++] = idleTinderIds[i];
        }
        idleTinderCount = t;
    }

    // 实例化巢穴
    private void InstantiateEnemies()
    {
        // Clearing existing instances first lets repeated calls (a reopened preview, EndSave)
        // start from an empty set.
        UninstantiateEnemies();

        HighStopwatch stopwatch = new HighStopwatch();
        stopwatch.Begin();

        if (!isEmpty)
        {
            // BakePreview replays growth with a quarter of the build chances, in units of 4, at
            // the current rank. The loop below instantiates only slots whose matterProvided is
            // positive afterwards.
            int kTicksRunAGeneration = 12;
            int kUnitUnit = 4;

            int chances = TicksToBuildChances(ticks);
            GrowthPattern_DFSpace.BakePreview(pbuilders, seed, chances / kUnitUnit, evolve.rank, kTicksRunAGeneration, kUnitUnit);

            // 实例化建筑
            int builderCount = pbuilders.Length;
            for (int i = 1; i < builderCount; i++)
            {
                if (pbuilders[i].matterProvided > 0)
                {
                    // Passes !realized, which is the only difference between creating enemies for
                    // a preview and for Realize.
                    int enemyId = sector.CreateEnemyFinal(this, i, !realized);

                    if (!realized)
                    {
                        // 根据工作时间计算初始化战机个数
                        PrefabDesc desc = LDB.enemies.Select(pbuilders[i].protoId).prefabDesc;
                        if (desc.isDFSpaceReplicator)
                        {
                            // Replicator slots turn half their recorded workTicks into parked
                            // units, capped at unitSupply × productSpMax. For example workTicks
                            // 9000 with spMax 600 and supply 10 gives 4500, under the 6000 cap, so
                            // 7 units.
                            int workTicks = pbuilders[i].workTicks / 2;

                            int lastMatter = desc.dfReplicatorUnitSupply * desc.dfReplicatorProductSpMax;
                            if (workTicks > lastMatter)
                                workTicks = lastMatter;
                            int unitCount = workTicks / desc.dfReplicatorProductSpMax;

                            int formId = DFSReplicatorComponent.ProductToForm(desc.dfReplicatorProductId);
                            for (int j = 0; j < unitCount; j++)
                            {
                                forms[formId].AddUnit();
                            }
                        }

                        // 连接结构朝向
                        if (desc.isDFSpaceConnector || desc.isDFSpaceConnectorVertical)
                        {
                            // A connector whose only instantiated end is connection 1 gets a
                            // negative prepare_length, the same sign rule
                            // SetupReferenceOnEnemyCreate applies using builder A and B.
                            ref GrowthPattern_DFSpace.Builder builder = ref pbuilders[i];
                            bool connA0 = pbuilders[builder.connections[0]].instId > 0;
                            bool connA1 = pbuilders[builder.connections[1]].instId > 0;
                            ref AnimData anim = ref sector.enemyAnimPool[enemyId];
                            if (connA1 && !connA0)
                                anim.prepare_length = -builder.length;
                            else
                                anim.prepare_length = builder.length;
                        }
                    }

                    // Clears the slot's baked progress once it has been turned into an enemy.
                    pbuilders[i].matterProvided = 0;
                    pbuilders[i].workTicks = 0;
                }

            }
        }

        var duration = stopwatch.duration * 1000d;
        Debug.Log($"实例化巢穴敌人耗时: {duration:0.00}ms");
    }

    /// <summary>
    /// Removes every enemy still bound to a pattern slot (instId &gt; 0) and empties all three
    /// formations. Enemies that are not bound to a slot are not touched here.
    /// </summary>
    private void UninstantiateEnemies()
    {
        HighStopwatch stopwatch = new HighStopwatch();
        stopwatch.Begin();

        // 反实例化每个敌人
        int builderCount = pbuilders.Length;
        var instanceCount = 0;
        for (int i = 1; i < builderCount; i++)
        {
            if (pbuilders[i].instId > 0)
            {
                instanceCount++;
                sector.RemoveEnemyFinal(pbuilders[i].instId);
            }
        }
        forms[0].Clear();
        forms[1].Clear();
        forms[2].Clear();

        // Logs the timing only when something was removed.
        if (instanceCount > 0)
        {
            var duration = stopwatch.duration * 1000d;
            Debug.Log($"反实例化巢穴敌人耗时: {duration:0.00}ms");
        }
    }

    // 预览式实例化巢穴
    public void OpenPreview()
    {
        // Preview instantiates a virtual hive without setting realized, so ClosePreview can remove
        // the instances again. A realized hive is left as it is.
        if (!realized && !isEmpty)
            InstantiateEnemies();
        isPreview = true;
    }

    public void ClosePreview()
    {
        if (!realized)
            UninstantiateEnemies();
        isPreview = false;
    }

    // 完全实例化巢穴
    public void Realize()
    {
        if (!realized)
        {
            // realized is set before InstantiateEnemies, so the enemies are created as real ones
            // and the preview-only unit estimate is skipped. It is also set before
            // CreateAntSegmentBuffer, which returns early while the hive is unrealized.
            realized = true;
            isPreview = false;
            InstantiateEnemies();
            CreateAntSegmentBuffer();
        }
    }

    // 连接臂物质运输线段的缓冲区
    public void CreateAntSegmentBuffer()
    {
        // Gives each horizontal connector a run of length / 25 + 1 bytes (truncated) in pattern
        // order. For example lengths 260 and 625 get 11 and 26 bytes at offsets 0 and 11, and the
        // total of 37 is rounded up to 40.
        if (!realized || pbuilders == null)
            return;

        int segOffset = 0;
        for (int i = 0; i < pbuilders.Length; i++)
        {
            ref var builder = ref pbuilders[i];
            if (builder.protoId == PROTO_CONN_HORZ)
            {
                builder.antSegOffset = segOffset;
                segOffset += (int)(builder.length / CONN_ANT_SEG_LENGTH + 1f);
            }
        }
        antSegments = new byte[(segOffset + 3) / 4 * 4]; // 4对齐
    }

    /// <summary>
    /// Plants the relays a hive of this age would already have sent. newCount is the demand
    /// estimate, historic is how many have been produced so far (one per 600 ticks after the first
    /// 300), and any surplus waits idle at the hive docks. Relays go to the star's non-gas planets
    /// in order, 70 units above the surface, shifted opposite each planet's vein bias vector.
    /// </summary>
    public void CreateNativeRelays()
    {
        // Fewer initial hives give a bonus: a count of 1 gives +2, 2 gives 0, 3 gives −1, 4 or 5
        // give −2, and 6 or more give −3. Integer division truncates toward zero.
        int advantage = 2 - starData.initialHiveCount;
        if (advantage < 0)
            advantage = (advantage - 2) / 2;
        else
            advantage *= 2;

        if (advantage < -3)
            advantage = -3;

        float consumeDamand = EnemyDFConfigs.VirtualHiveMatterDamandByTicks(TicksToBuildChances(ticks));    // 总物质判据
        
        float dropChance = 60f;
        float expandCoef = (1f - starData.safetyFactor) * 0.6f + 0.8f;

        expandCoef *= 1f + 0.125f * (history.combatSettings.maxDensity - 1f);
        
        // Example: demand 100, safetyFactor 0.5 (expandCoef 1.1), maxDensity 1 and advantage 0
        // give ceil(120 / 60 × 1.1) = 3 relays, plus one per 54000 ticks of age.
        int newCount = Mathf.CeilToInt((consumeDamand + 20f) / dropChance * expandCoef) + ticks / 54000 + advantage;

        int extraRelayLimit = starData.maxHiveCount;
        // The per-planet cap is 7 when maxHiveCount is 5 or less, otherwise 12 − maxHiveCount, and
        // at least 1; for example 8 gives 4.
        int singlePlanetMaxCount = (extraRelayLimit > 5) ? (12 - extraRelayLimit) : (7);
        if (singlePlanetMaxCount < 1) singlePlanetMaxCount = 1;

        // 已经生成过的中继站个数
        int historic = (ticks - 300) / kMatterStatPeriod;

        // 留在巢穴中的中继站个数
        int remain = historic - newCount;
        
        // If fewer relays have been produced than are wanted, all of them go to planets and none
        // stay home. The idle surplus is capped at the number of docks.
        if (remain < 0)
        {
            remain = 0;
            newCount = historic;
        }
        else if (remain > relayDocks.Length)
            remain = relayDocks.Length;

        // 挂载中继站，按行星顺序遍历
        System.Random rand1 = new System.Random(seed);
        new DotNet35Random(seed);

        for (int i = 0; i < starData.planetCount; i++)
        {
            PlanetData planet = starData.planets[i];
            if (planet.type == EPlanetType.Gas)
                continue;

            bool lastPlanet = (i == starData.planetCount - 1);
            bool homeStar = (galaxy.birthStarId == starData.id);
            bool homePlanet = (galaxy.birthPlanetId == planet.id);

            // The home planet takes 1, the last planet takes everything left, and the others take
            // half rounded up, each capped by singlePlanetMaxCount and historic. For example
            // newCount 5 over three rocky planets gives 3, 1 and 1.
            int advanced = homePlanet ? 1 : lastPlanet ? newCount : (newCount + 1) / 2;

            if (advanced > singlePlanetMaxCount)
                advanced = singlePlanetMaxCount;
            if (advanced > historic)
                advanced = historic;

            newCount -= advanced;

            int index = 0;
            VectorLF3 bias = VectorLF3.zero;
            for (int j = 0; j < advanced; j++)
            {
                // u drives the base timer and v the yaw. Both are drawn before the placement loop,
                // so retries do not change them.
                double u = rand1.NextDouble();
                double v = rand1.NextDouble();

                int loopCount = 0;
                double x = 0, y = 0, z = 0;
                bool goodPos = false;
                do
                {
                    loopCount++;
                    // 单位球内均匀取点
                    double A = 0;
                    // Points outside the unit ball, or exactly at the origin, are redrawn.
                    while (A == 0 || A > 1)
                    {
                        x = rand1.NextDouble() * 2d - 1d;
                        y = rand1.NextDouble() * 2d - 1d;
                        z = rand1.NextDouble() * 2d - 1d;
                        A = x * x + y * y + z * z;
                    }

                    // 按矿脉偏移向量产生偏离量
                    if (planet.veinBiasVector.sqrMagnitude < 0.1)
                        planet.GenVeinBiasVector();
                    // A near-zero bias vector is regenerated first. The home planet uses twice the
                    // bias and other planets 0.97 of it, and bias keeps the opposite unit
                    // direction for the base timer below.
                    VectorLF3 biasVec = (VectorLF3)(homePlanet ? (planet.veinBiasVector * 2f) : (planet.veinBiasVector * 0.97f));
                    x -= biasVec.x;
                    y -= biasVec.y;
                    z -= biasVec.z;
                    A = x * x + y * y + z * z;
                    A = Math.Sqrt(A);

                    bias = -biasVec.normalized;

                    // Scaling by (realRadius + 70) / length puts the point exactly 70 units above
                    // the surface.
                    double ratio = (planet.realRadius + 70f) / A;
                    x *= ratio;
                    y *= ratio;
                    z *= ratio;

                    // 挂载点距离过近就重新生成
                    goodPos = !CheckPositionCollideRelay(planet.astroId, x, y, z);

                    // After 80 failed tries the relay for this slot is skipped, and the warning is
                    // logged on the 80th try.
                    if (loopCount >= 80)
                        Debug.LogWarning($"生成 Relay 经过多次随机仍无法找到坐标 planetId = {planet.id}");
                } while (!goodPos && loopCount < 80);

                if (goodPos)
                {
                    VectorLF3 lPos = new VectorLF3(x, y, z);
                    // Planted relays are rotated about their position with yaw v × 360°.
                    int enemyId = sector.CreateEnemyFinal(this, PROTO_RELAY, planet.astroId, lPos, Maths.SphericalRotation((Vector3)lPos, (float)v * 360f));

                    int relayId = sector.enemyPool[enemyId].dfRelayId;
                    DFRelayComponent relay = relays.buffer[relayId];

                    Assert.True(relay != null && relayId > 0 && relayId == relay.id);
                    if (relay != null)
                    {
                        relay.SetDockIndex(index++);

                        relay.hiveAstroId = hiveAstroId;
                        relay.targetAstroId = planet.astroId;
                        relay.targetLPos = (Vector3)lPos;
                        relay.targetYaw = (float)v * 360f;
                        // baseState 1 with stage 2 is the state that NotifyRelayKilled and
                        // GameTickLogic test before they realize a planet base.
                        relay.baseState = 1;
                        relay.baseId = 0;

                        // Maps the alignment between the relay's direction and bias from [−1, 1]
                        // to [0, 1] and takes the square root, so relays facing the bias get
                        // longer timers; a perpendicular relay gives √0.5 ≈ 0.71.
                        double n1dot = VectorLF3.Dot(lPos.normalized, bias);
                        n1dot = Maths.Clamp01((n1dot + 1) * 0.5);
                        n1dot = Math.Pow(n1dot, 0.5);

                        // Home-planet relays get about 480–630 ticks, home-star relays up to 3150
                        // and the rest up to 6600. For example u = 0.5 on a foreign star with
                        // n1dot 1 gives 6400 × 0.25 + 200 = 1800.
                        if (homePlanet)
                            relay.baseTicks = (int)(3000f * (float)(u * 0.05 + 0.12) + 120.5f);
                        else if (homeStar)
                            relay.baseTicks = (int)(3000f * (float)(Math.Pow(u * 0.5 + 0.5, 1.5) * n1dot) + 150.5f);
                        else
                            relay.baseTicks = (int)(6400f * (float)(Math.Pow(u, 2.0) * n1dot) + 200.5f);

                        // The relay takes the hive's evolve data with threat cleared. Its waves
                        // start at 1, except on the home planet.
                        relay.baseEvolve = evolve;
                        relay.baseEvolve.threat = 0;
                        relay.baseEvolve.waves = (homePlanet ? 0 : 1);

                        relay.direction = 0;
                        relay.stage = 2;
                        
                        // 初始能量储存
                        int energy = (rand1.Next(180001)) * 100;
                        // Stored energy starts above maxEnergy by 100 × Next(180001); a draw of
                        // 1000, for example, adds 100000.
                        int builderId = relay.builderId;
                        builders.buffer[builderId].energy = builders.buffer[builderId].maxEnergy + energy;

                        sector.enemyAnimPool[enemyId].time = 1f;
                        sector.enemyAnimPool[enemyId].state = 1;
                        sector.enemyAnimPool[enemyId].power = -1;
                    }
                }
            }
        }

        // 剩余的中继站留在巢穴停靠坞中闲置
        idleRelayCount = 0;
        // Surplus relays take docks by i % relayDocks.Length and dock index i. Because remain is
        // capped at the dock count above, each relay gets its own dock.
        for (int i = 0; i < remain; i++)
        {
            int di = i % relayDocks.Length;
            ref DFDock dock = ref relayDocks[di];

            int enemyId = sector.CreateEnemyFinal(this, PROTO_RELAY, hiveAstroId, (VectorLF3)dock.pos, dock.rot);  // 传入位置和方向
            int relayId = sector.enemyPool[enemyId].dfRelayId;
            DFRelayComponent relay = relays.buffer[relayId];

            Assert.True(relay != null && relayId > 0 && relayId == relay.id);
            if (relay != null)
            {
                relay.SetDockIndex(i);
                idleRelayIds[idleRelayCount++] = relayId;
            }
        }
    }

    // 检查挂载点是否与已有中继站、地面基地或遗迹过近
    public bool CheckPositionCollideRelay(int _astroId, double _rx, double _ry, double _rz)
    {
        // 同恒星系所有巢穴的中继站
        for (var hive = firstSibling; hive != null; hive = hive.nextSibling)
        {
            // Checks the relays of every hive of the star that target the same planet. Anything
            // closer than 108 units (108² = 11664) is a collision.
            DFRelayComponent[] _buffer = hive.relays.buffer;
            int c = hive.relays.cursor;
            for (int i = 1; i < c; i++)
            {
                DFRelayComponent relay = _buffer[i];
                if (relay != null && relay.id == i && relay.targetAstroId == _astroId)
                {
                    Vector3 delta = new Vector3((float)(relay.targetLPos.x - _rx), (float)(relay.targetLPos.y - _ry), (float)(relay.targetLPos.z - _rz));
                    if (delta.x * delta.x + delta.y * delta.y + delta.z * delta.z < 11664f)
                        return true;
                }
            }
        }

        // 投影到半径200.2 m
        double len = Math.Sqrt(_rx * _rx + _ry * _ry + _rz * _rz);
        // The candidate is rescaled to length 200.2. Ground bases within 80 units (6400) and ruins
        // with model index 406 within 52 units then count as collisions.
        double scale = 200.2 / len;
        _rx *= scale;
        _ry *= scale;
        _rz *= scale;

        // Planets without a factory skip the base and ruin checks.
        PlanetFactory factory = sector.galaxy.astrosFactory[_astroId];
        if (factory != null)
        {
            // 地面基地
            EnemyDFGroundSystem eSystem = factory.enemySystem;
            DFGBaseComponent[] bbuf = eSystem.bases.buffer;
            int bbcur = eSystem.bases.cursor;
            for (int i = 1; i < bbcur; i++)
            {
                if (bbuf[i] != null && bbuf[i].id == i)
                {
                    int enemyId = bbuf[i].enemyId;
                    ref VectorLF3 epos = ref factory.enemyPool[enemyId].pos;
                    Vector3 delta = new Vector3((float)(epos.x - _rx), (float)(epos.y - _ry), (float)(epos.z - _rz));
                    if (delta.x * delta.x + delta.y * delta.y + delta.z * delta.z < 6400f)
                        return true;
                }
            }

            // 遗迹
            RuinData[] ruins = factory.ruinPool;
            int rcur = factory.ruinCursor;
            for (int i = 1; i < rcur; i++)
            {
                if (ruins[i].id == i && ruins[i].modelIndex == 406)
                {
                    ref Vector3 rpos = ref ruins[i].pos;
                    Vector3 delta = new Vector3((float)(rpos.x - _rx), (float)(rpos.y - _ry), (float)(rpos.z - _rz));
                    if (delta.x * delta.x + delta.y * delta.y + delta.z * delta.z < 2704f)  // 52m
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Releases the pools, formations and idle lists, resets growth state and unlinks the hive from
    /// its star's sibling list. pbuilders, the docks and the deferred queues are not cleared here.
    /// </summary>
    public void Free()
    {
        // 组件池
        builders.Free();
        cores.Free();
        nodes.Free();
        connectors.Free();
        replicators.Free();
        gammas.Free();
        turrets.Free();
        relays.Free();
        tinders.Free();
        units.Free();

        builders = null;
        cores = null;
        nodes = null;
        connectors = null;
        replicators = null;
        gammas = null;
        turrets = null;
        relays = null;
        tinders = null;
        units = null; 
        antSegments = null;

        for (int i = 0; i < forms.Length; ++i)
        {
            forms[i].Free();
            forms[i] = null;
        }
        forms = null;

        // 巢穴成长
        evolve.Reset();
        hatred.Reset();
        hatredAstros.Reset();

        idleRelayIds = null;
        idleRelayCount = 0;
        idleTinderIds = null;
        idleTinderCount = 0;

        // 巢穴链表项
        if (prevSibling != null)
            prevSibling.nextSibling = nextSibling;
        if (nextSibling != null)
            nextSibling.prevSibling = prevSibling;
        prevSibling = null;
        nextSibling = null;

        hiveAstroId = 0;

        starData = null;
        galaxy = null;
        sector = null;
        history = null;
        gameData = null;

        isPreview = false;
        seed = 0;
        rtseed = 0;
        ticks = 0;

        turboTicks = 0;
        turboRepress = 0;
        rootEnemyId = 0;
        isCarrierRealized = false;
        tindersInTransit = 0;
        matterStatComplete = false;
        matterProductStat = 0;
        matterConsumeStat = 0;
        matterProduction = 0;
        matterConsumption = 0;
    }

    /// <summary>
    /// Writes format version 3. Import reads the fields in exactly this order, so a new field must
    /// be appended in both methods and gated by a version check in Import.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        int ver = 3;
        w.Write(ver);

        w.Write(hiveAstroId);
        w.Write(seed);
        w.Write(rtseed);

        int len = pbuilders.Length;
        w.Write(len);
        for (int i = 0; i < len; i++)
            pbuilders[i].Export(w);
        w.Write(realized);
        w.Write(isEmpty);

        w.Write(ticks);

        w.Write(turboTicks);
        w.Write(turboRepress);

        w.Write(matterStatComplete);
        w.Write(matterProductStat);
        w.Write(matterConsumeStat);
        w.Write(matterProduction);
        w.Write(matterConsumption);

        w.Write(rootEnemyId);
        w.Write(isCarrierRealized);
        w.Write(tindersInTransit);

        w.Write(lancerAssaultCountBase);
        w.Write(relayNeutralizedCounter);

        builders.Export(w);
        cores.Export(w);
        nodes.Export(w);
        connectors.Export(w);
        replicators.Export(w);
        gammas.Export(w);
        turrets.Export(w);
        relays.Export(w);
        tinders.Export(w);
        units.Export(w);

        // 闲置中继站列表
        w.Write(idleRelayIds.Length);
        w.Write(idleRelayCount);
        for (int i = 0; i < idleRelayCount; i++)
            w.Write(idleRelayIds[i]);

        // 闲置载能体列表
        w.Write(idleTinderIds.Length);
        w.Write(idleTinderCount);
        for (int i = 0; i < idleTinderCount; i++)
            w.Write(idleTinderIds[i]);

        // 编队
        forms[0].Export(w);
        forms[1].Export(w);
        forms[2].Export(w);

        // 成长信息
        evolve.Export(w);
        hatred.Export(w);
        hatredAstros.Export(w);
    }

    public void Import(BinaryReader r)
    {
        // Requires Init first, for starData, sector and history. Version 1 has an extra int after
        // lancerAssaultCountBase that is read and dropped, version 0 lacks the field and
        // recomputes it, and versions before 3 start relayNeutralizedCounter at 0.
        int ver = r.ReadInt32();

        hiveAstroId = r.ReadInt32();
        seed = r.ReadInt32();
        rtseed = r.ReadInt32();

        // Inverts the astro id layout of SetForNewCreate using the star id; for example star id 3
        // and hive astro id 1000019 give 19 − 16 − 1 = 2.
        hiveOrbitIndex = hiveAstroId - 1000000 - (starData.id - 1) * 8 - 1;
        hiveAstroOrbit = starData.hiveAstroOrbits[hiveOrbitIndex];
        orbitRadius = hiveAstroOrbit.orbitRadius * 40000d;

        int len = r.ReadInt32();
        pbuilders = new GrowthPattern_DFSpace.Builder[len];
        for (int i = 0; i < len; i++)
            pbuilders[i].Import(r);
        // Docks are rebuilt from the loaded pattern, not saved.
        GenerateDocks();

        realized = r.ReadBoolean();
        isEmpty = r.ReadBoolean();

        ticks = r.ReadInt32();

        turboTicks = r.ReadInt32();
        turboRepress = r.ReadInt32();

        matterStatComplete = r.ReadBoolean();
        matterProductStat = r.ReadInt32();
        matterConsumeStat = r.ReadInt32();
        matterProduction = r.ReadInt32();
        matterConsumption = r.ReadInt32();

        rootEnemyId = r.ReadInt32();
        isCarrierRealized = r.ReadBoolean();
        tindersInTransit = r.ReadInt32();

        if (ver >= 1)
        {
            lancerAssaultCountBase = r.ReadSingle();
            if (ver == 1)
                r.ReadInt32();
        }
        else
        {
            lancerAssaultCountBase = GetLancerAssaultCountInitial(history.combatSettings.aggressiveLevel);
        }

        if (ver >= 3)
            relayNeutralizedCounter = r.ReadInt32();
        else
            relayNeutralizedCounter = 0;

        // Registers the hive under its astro slot, as SetForNewCreate does.
        if (hiveAstroId > 1000000)
            sector.dfHivesByAstro[hiveAstroId - 1000000] = this;

        builders.Import(r);
        cores.Import(r);
        nodes.Import(r);
        connectors.Import(r);
        replicators.Import(r);
        gammas.Import(r);
        turrets.Import(r);
        relays.Import(r);
        tinders.Import(r);
        units.Import(r);

        // Relays get their hive reference and dock placement back after loading.
        for (int i = 1; i < relays.cursor; i++)
        {
            var relay = relays.buffer[i];
            if (relay != null)
            {
                relay.hive = this;
                relay.SetDockIndex(relay.dockIndex);
            }
        }

        // Tinders are rebound to this hive the same way, by their saved dock index.
        for (int i = 1; i < tinders.cursor; i++)
        {
            ref var tinder = ref tinders.buffer[i];
            if (tinder.id == i)
                tinder.SetDockIndex(this, tinder.dockIndex);
        }

        // 闲置中继站列表
        len = r.ReadInt32();
        idleRelayIds = new int[len];
        idleRelayCount = r.ReadInt32();
        for (int i = 0; i < idleRelayCount; i++)
            idleRelayIds[i] = r.ReadInt32();

        // 闲置载能体列表
        len = r.ReadInt32();
        idleTinderIds = new int[len];
        idleTinderCount = r.ReadInt32();
        for (int i = 0; i < idleTinderCount; i++)
            idleTinderIds[i] = r.ReadInt32();

        // 编队
        forms = new EnemyFormation[]
        {
			new EnemyFormation(),
			new EnemyFormation(),
			new EnemyFormation()
		};
        forms[0].Import(r);
        forms[1].Import(r);
        forms[2].Import(r);

        // 成长信息
        evolve.Import(r);
        hatred.Import(r);
        hatredAstros.Import(r);

        // Formation supply and the ant segment buffer are rebuilt rather than loaded, so
        // antSegments starts zeroed.
        CalcFormsSupply();
        CreateAntSegmentBuffer();
    }

    /// <summary>
    /// Preview instances are removed so that they are not saved as live enemies. EndSave recreates
    /// them from the pattern.
    /// </summary>
    public void BeginSave()
    {
        // 存档时先反实例化
        if (isPreview && !realized)
            UninstantiateEnemies();
    }

    public void EndSave()
    {
        // 存档完成后实例化
        if (isPreview && !realized && !isEmpty)
            InstantiateEnemies();
    }

    /// <summary>
    /// Moves experience toward the hive that has less. The gap shrinks by the leader's total × loss
    /// × the learner's safetyFactor (clamped to 0–1), then the remainder × coef × the learner's
    /// expSharingFactor is added. For example 1000 vs 5000 with loss 0.25 and safety 0.4 leaves
    /// 4000 − 500 = 3500, and coef 0.3 with sharing 1 adds 1050.
    /// </summary>
    private void InterLearningExp(EnemyDFHiveSystem other, float coef, float loss)
    {
        int exp = evolve.exp_total;
        int otherExp = other.evolve.exp_total;
        int diff = otherExp - exp;

        // 经验较少的一方向另一方学习
        if (diff > 0)
        {
            float stk = starData.safetyFactor;
            stk = stk < 1f ? stk < 0f ? 0f : stk : 1f;

            diff -= (int)(otherExp * loss * stk);

            if (diff > 0)
                evolve.AddExpPoint((int)(diff * coef * starData.expSharingFactor));
        }
        else if (diff < 0)
        {
            diff = -diff;
            float stk = other.starData.safetyFactor;
            stk = stk < 1f ? stk < 0f ? 0f : stk : 1f;

            diff -= (int)(exp * loss * stk);

            if (diff > 0)
                other.evolve.AddExpPoint((int)(diff * coef * other.starData.expSharingFactor));
        }
    }

    /// <summary>
    /// Picks one non-empty hive other than this one from the list starting at head, in two passes:
    /// it counts the candidates, then walks to the index drawn from rtseed. Nothing happens when
    /// there is no candidate.
    /// </summary>
    private void InterLearningFromStar(EnemyDFHiveSystem head, float expCommonCoef, float expSelfLossProb)
    {
        EnemyDFHiveSystem sibling = head;
        int siblingPoolSize = 0;
        while (sibling != null)
        {
            if (!sibling.isEmpty && sibling != this)
                siblingPoolSize++;
            sibling = sibling.nextSibling;
        }

        if (siblingPoolSize > 0)
        {
            int key = RandomTable.Integer(ref rtseed, siblingPoolSize);
            int i = 0;
            sibling = head;
            while (sibling != null)
            {
                if (!sibling.isEmpty && sibling != this)
                {
                    if (i == key)
                    {
                        InterLearningExp(sibling, expCommonCoef, expSelfLossProb);
                        break;
                    }
                    i++;
                }
                sibling = sibling.nextSibling;
            }
        }
    }

    public void InterLearningFromLocalSystem()
    {
        // Learning within the same star has no loss; battleExpFactor 1 gives coef 0.6.
        float expCommonCoef = 0.15f + 0.45f * history.combatSettings.battleExpFactor;

        InterLearningFromStar(firstSibling, expCommonCoef, 0f);
    }

    /// <summary>
    /// Draws a star index, skips its own star and stars without hives, then learns from a random
    /// hive there. The coefficient falls with distance and the loss grows with it.
    /// </summary>
    public void InterLearningFromOtherSystem()
    {
        float expSharingFactor = history.combatSettings.battleExpFactor;

        // 随机选一个其它恒星系
        int randStarId = RandomTable.Integer(ref rtseed, galaxy.starCount);
        if (starData.index == randStarId)
            return;
        if (sector.dfHives[randStarId] == null)
            return;

        float expCommonCoef = 0.8f + 2.4f * history.combatSettings.battleExpFactor;
        // Distance in units of 2,400,000; for example 4,800,000 gives 2.
        float selfKillProb = (float)((galaxy.stars[randStarId].uPosition - starData.uPosition).magnitude / 2400000d);
        
        // 距离越远系数越小
        float gprog = 6.5f / (selfKillProb + 0.5f);
        // Example: d = 2 gives 6.5 / 2.5 = 2.6, capped at 2.09, so gprog becomes 2.0. d = 12.5
        // gives 0.5, squared to 0.25, so 0.16. The −0.09 makes the largest factor exactly 2.
        if (gprog < 1f)
            gprog *= gprog;
        else if (gprog > 2.09f)
            gprog = 2.09f;

        gprog -= 0.09f;

        // Loss starts at 0.25 plus 0.01 per distance unit, capped at 0.9. A sharing factor above 1
        // divides it, and one below 1 pushes it toward 1; for example 0.25 with factor 0.5 becomes
        // 1 − 0.75 × 0.65 = 0.5125.
        float interLoss = selfKillProb * 0.01f + 0.25f;

        if (interLoss > 0.9f)
            interLoss = 0.9f;

        if (expSharingFactor > 1f)
            interLoss /= expSharingFactor;
        else if (expSharingFactor < 1f)
            interLoss = 1f - (1f - interLoss) * (expSharingFactor * 0.7f + 0.3f);

        // Stars farther than about 21.2 distance units end with gprog ≤ 0 and give no experience.
        if (gprog > 0f)
            InterLearningFromStar(sector.dfHives[randStarId], expCommonCoef * gprog, interLoss);
    }

    /// <summary>
    /// Creates the builder component for a new enemy from prefab stats. With a pattern slot, it
    /// loads the slot's pattern (or the pattern with its matter already provided) and binds the
    /// slot to the enemy. With builderIndex 0 the component starts with full sp. Returns the
    /// builder id, which is also stored on the enemy.
    /// </summary>
    public int NewEnemyBuilderComponent(int enemyId, PrefabDesc desc, int builderIndex)
    {
        ref EnemyBuilderComponent c = ref builders.Add();

        ref EnemyData enemy = ref sector.enemyPool[enemyId];

        c.enemyId = enemyId;
        c.matter = 0;
        c.energy = 0;
        c.minMatter = desc.enemyMinMatter;
        c.minEnergy = desc.enemyMinEnergy;
        c.maxMatter = desc.enemyMaxMatter;
        c.maxEnergy = desc.enemyMaxEnergy;
        c.genMatter = desc.enemyGenMatter;
        c.genEnergy = desc.enemyGenEnergy;

        c.sp = 0;
        c.spMax = desc.enemySpMax;
        c.spMatter = desc.enemySpMatter;
        c.spEnergy = desc.enemySpEnergy;

        c.state = 0;
        c.idleEnergy = desc.enemyIdleEnergy;
        c.workEnergy = desc.enemyWorkEnergy;

        c.builderIndex = builderIndex;
        c.buildCursor = 0;
        c.buildChance = 0;
        c.buildCDTime = 0;

        if (builderIndex > 0)
        {
            if (pbuilders[builderIndex].matterProvided == 0)
                c.SetPattern(ref pbuilders[builderIndex]);
            else
                c.SetPatternMatter(ref pbuilders[builderIndex]);
            pbuilders[builderIndex].matterProvided = 0;
            pbuilders[builderIndex].instId = enemyId;
            pbuilders[builderIndex].instBuilderId = c.id;
        }
        else
        {
            c.sp = c.spMax;
        }

        enemy.builderId = c.id;     // 绑定实体-组件
        return c.id;
    }

    /// <summary>
    /// Unbinds the pattern slot before freeing the component. A slot whose id is already 0 is
    /// ignored.
    /// </summary>
    public void RemoveEnemyBuilderComponent(int id)
    {
        ref EnemyBuilderComponent b = ref builders.buffer[id];

        if (b.id != 0)
        {
            if (b.builderIndex > 0)
            {
                pbuilders[b.builderIndex].instId = 0;
                pbuilders[b.builderIndex].instBuilderId = 0;
            }

            builders.Remove(id);
        }
    }

    // 核心
    public int NewDFSCoreComponent(int enemyId, PrefabDesc desc)
    {
        ref DFSCoreComponent c = ref cores.Add();

        c.enemyId = enemyId;
        c.builderId = sector.enemyPool[enemyId].builderId;

        // 记录核心坞索引
        int bidx = builders.buffer[c.builderId].builderIndex;
        // coreIndex is the dock group whose core dock points at this builder's slot. If none
        // matches, it keeps the value that cores.Add left.
        for (int i = 0; i < coreDocks.Length; i++)
        {
            if (coreDocks[i].builderIndex == bidx)
                c.coreIndex = i;
        }

        c.buildRelaySpMatter = desc.dfsCoreBuildRelaySpMatter;
        c.buildRelaySpEnergy = desc.dfsCoreBuildRelaySpEnergy;
        c.buildRelaySpMax = desc.dfsCoreBuildRelaySpMax;

        c.buildTinderSpMatter = desc.dfsCoreBuildTinderSpMatter;
        c.buildTinderSpEnergy = desc.dfsCoreBuildTinderSpEnergy;
        c.buildTinderSpMax = desc.dfsCoreBuildTinderSpMax;

        c.buildTinderTriggerMinTick = desc.dfsCoreBuildTinderTriggerMinTick;
        c.buildTinderTriggerKeyTick = desc.dfsCoreBuildTinderTriggerKeyTick;
        c.buildTinderTriggerProbability = desc.dfsCoreBuildTinderTriggerProbability;

        sector.enemyPool[enemyId].dfSCoreId = c.id;
        return c.id;
    }

    public void RemoveDFSCoreComponent(int id)
    {
        if (cores.buffer[id].id != 0)
            cores.Remove(id);
    }

    // 节点
    public int NewDFSNodeComponent(int enemyId, PrefabDesc desc)
    {
        ref DFSNodeComponent c = ref nodes.Add();

        c.enemyId = enemyId;
        c.builderId = sector.enemyPool[enemyId].builderId;
        sector.enemyPool[enemyId].dfSNodeId = c.id;

        return c.id;
    }

    public void RemoveDFSNodeComponent(int id)
    {
        nodes.Remove(id);
    }

    // 连接臂
    public int NewDFSConnectorComponent(int enemyId, PrefabDesc desc)
    {
        ref DFSConnectorComponent c = ref connectors.Add();

        c.enemyId = enemyId;
        c.builderId = sector.enemyPool[enemyId].builderId;

        // The connector reads its length and size from its pattern slot, reached through its
        // builder.
        int bidx = builders.buffer[c.builderId].builderIndex;
        float size = pbuilders[bidx].size;

        c.size = size;
        c.length = pbuilders[bidx].length;

        // 物质传输速度
        if (desc.isDFSpaceConnectorVertical)
        {
            if (pbuilders[bidx].connections[0] == 1)
            {
                c.matterSpeed = 1200;
            }
            c.matterSpeed = 240;
        }
        else
        {
            // Horizontal connectors move matter faster near the hive centre, with trunk level
            // |pos| / 1120 rounded. For example |pos| 1500 gives level 1, speed level 3 and 60 ×
            // size; |pos| 300 gives level 0, which switches to size 2 and speed level 5 for 200;
            // far connectors keep at least speed level 1.
            int trunkLv = (int)(pbuilders[bidx].pos.magnitude / (800f * 1.4f) + 0.5f);
            int speedlv = 4 - trunkLv;
            if (speedlv < 1)
                speedlv = 1;
            else if (speedlv > 3)
            {
                size = 2;
                speedlv = 5;
            }
            c.matterSpeed = (int)(20 * speedlv * size + 0.5);
        }
        // Each end resolves to the builder id of a connected slot, or 0 when that slot has no live
        // instance. SetupReferenceOnEnemyCreate fills the ends in later as neighbours appear.
        c.builderAId = pbuilders[pbuilders[bidx].connections[0]].instBuilderId;
        c.builderBId = pbuilders[pbuilders[bidx].connections[1]].instBuilderId;
        c.workingStatus = 0;

        sector.enemyPool[enemyId].dfSConnectorId = c.id;
        sector.enemyAnimPool[enemyId].working_length = 0;

        return c.id;
        
    }

    public void RemoveDFSConnectorComponent(int id)
    {
        connectors.Remove(id);
    }

    // 复制器
    public int NewDFSReplicatorComponent(int enemyId, PrefabDesc desc)
    {
        ref DFSReplicatorComponent c = ref replicators.Add();
        ref EnemyData enemy = ref sector.enemyPool[enemyId];

        c.enemyId = enemyId;
        c.builderId = enemy.builderId;
        c.productId = desc.dfReplicatorProductId;
        c.productFormId = DFSReplicatorComponent.ProductToForm(c.productId);  // 编队映射
        c.productSpMatter = desc.dfReplicatorProductSpMatter;
        c.productSpEnergy = desc.dfReplicatorProductSpEnergy;
        c.productSpMax = desc.dfReplicatorProductSpMax;
        c.turboSpeed = desc.dfReplicatorTurboSpeed;
        c.unitSupply = desc.dfReplicatorUnitSupply;
        // The product spawn pose is computed once, from the enemy's current pose plus the prefab
        // offsets.
        c.productInitialPos = (Vector3)enemy.pos + enemy.rot * desc.dfReplicatorProductInitialPos;
        c.productInitialRot = enemy.rot * desc.dfReplicatorProductInitialRot;
        c.productInitialVel = enemy.rot * desc.dfReplicatorProductInitialVel;
        c.productInitialTick = desc.dfReplicatorProductInitialTick;

        // 已经实例化时，按工作时间补充单位
        if (realized)
        {
            // In a realized hive, stored work turns into parked units at once and the remainder
            // becomes productSp. For example workTicks 1500 halves to 750, which with spMax 600
            // gives 1 unit and productSp 150.
            int builderIndex = builders.buffer[c.builderId].builderIndex;
            int workTicks = pbuilders[builderIndex].workTicks / 2;

            int lastMatter = c.unitSupply * c.productSpMax;
            if (workTicks > lastMatter)
                workTicks = lastMatter;
            int unitCount = workTicks / c.productSpMax;
            c.productSp = workTicks % c.productSpMax;

            pbuilders[builderIndex].workTicks = 0;

            // 直接写入编队数据
            for (int i = 0; i < unitCount; i++)
            {
                forms[c.productFormId].AddUnit();
            }
        }

        enemy.dfSReplicatorId = c.id;
        return c.id;
    }

    public void RemoveDFSReplicatorComponent(int id)
    {
        replicators.Remove(id);
    }

    // γ 生成器
    public int NewDFSGammaComponent(int enemyId, PrefabDesc desc)
    {
        ref DFSGammaComponent c = ref gammas.Add();

        c.enemyId = enemyId;
        c.builderId = sector.enemyPool[enemyId].builderId;
        sector.enemyPool[enemyId].dfSGammaId = c.id;

        return c.id;
    }

    public void RemoveDFSGammaComponent(int id)
    {
        gammas.Remove(id);
    }

    // 炮塔
    public int NewDFSTurretComponent(int enemyId, PrefabDesc desc)
    {
        ref DFSTurretComponent c = ref turrets.Add();

        c.enemyId = enemyId;
        c.builderId = sector.enemyPool[enemyId].builderId;
        sector.enemyPool[enemyId].dfSTurretId = c.id;

        c.state = EDFTurretState.None;

        c.type = desc.dfTurretType;
        c.attackRange = desc.dfTurretAttackRange;
        c.sensorRange = desc.dfTurretSensorRange;
        c.rangeInc = desc.dfTurretRangeInc;
        c.muzzleY = desc.dfTurretMuzzleY;

        return c.id;
    }

    public void RemoveDFSTurretComponent(int id)
    {
        turrets.Remove(id);
    }

    // 中继站
    public int NewDFRelayComponent(int enemyId, PrefabDesc desc)
    {
        // Relays start with full sp and twice their minimum matter. Their animation is reset here,
        // and CreateNativeRelays overwrites it for planted relays.
        DFRelayComponent relay = relays.Add();

        int builderId = sector.enemyPool[enemyId].builderId;

        relay.enemyId = enemyId;
        relay.builderId = builderId;
        relay.Init(this);

        builders.buffer[builderId].sp = builders.buffer[builderId].spMax;
        builders.buffer[builderId].matter = builders.buffer[builderId].minMatter * 2;

        sector.enemyPool[enemyId].dfRelayId = relay.id;

        sector.enemyAnimPool[enemyId].time = 0;
        sector.enemyAnimPool[enemyId].state = 0;
        sector.enemyAnimPool[enemyId].power = 0;

        return relay.id;
    }

    public void RemoveDFRelayComponent(int id)
    {
        // Relay slots are set to null, so readers must check for null as well as for a matching
        // id.
        relays.SetNull(id);
    }

    public int NewDFTinderComponent(int enemyId, PrefabDesc desc)
    {
        ref DFTinderComponent tinder = ref tinders.Add();

        int builderId = sector.enemyPool[enemyId].builderId;

        tinder.enemyId = enemyId;
        tinder.builderId = builderId;
        tinder.originHiveAstroId = hiveAstroId;
        tinder.targetHiveAstroId = 0;
        // Tinders start at stage −2 with no target and half their maximum matter.
        tinder.stage = -2;
        tinder.uSpeed = 0;
        tinder.param0 = 0;

        builders.buffer[builderId].sp = builders.buffer[builderId].spMax;
        builders.buffer[builderId].matter = builders.buffer[builderId].maxMatter / 2;

        sector.enemyPool[enemyId].dfTinderId = tinder.id;

        sector.enemyAnimPool[enemyId].time = 0;
        sector.enemyAnimPool[enemyId].state = 0;
        sector.enemyAnimPool[enemyId].power = 0;

        return tinder.id;
    }

    public void RemoveDFTinderComponent(int id)
    {
        tinders.Remove(id);
    }

    public int NewEnemyUnitComponent(int enemyId)
    {
        ref EnemyUnitComponent u = ref units.Add();

        u.planetId = 0;
        u.enemyId = enemyId;
        u.protoId = sector.enemyPool[enemyId].protoId;
        u.baseId = 0;
        u.baseEnemyId = 0;
        // Units take the hive's level at the moment they are created.
        u.level = evolve.level;

        sector.enemyPool[enemyId].unitId = u.id;

        return u.id;
    }

    public void RemoveEnemyUnitComponent(int id)
    {
        units.Remove(id);
    }

    // 敌人创建后建立引用关系
    public void SetupReferenceOnEnemyCreate(int newEnemyId)
    {
        // Runs after a hive enemy is created. It binds the enemy's pattern slot, records the root
        // core from slot 1, points neighbouring connectors at the new builder, fires
        // onBuilderCreate, restores a core's saved tinder build progress, and sets a connector's
        // facing and clears its ant segments.
        ref EnemyData e = ref sector.enemyPool[newEnemyId];

        int builderId = e.builderId;
        if (builderId > 0)
        {
            int pidx = builders.buffer[builderId].builderIndex;

            if (pidx > 0)
            {
                pbuilders[pidx].instId = newEnemyId;
                pbuilders[pidx].instBuilderId = builderId;

                builders.buffer[builderId].RefreshAnimation_Space(pbuilders, ref sector.enemyAnimPool[newEnemyId]);

                if (pidx == 1)       // 收录种子核心Id
                    rootEnemyId = newEnemyId;

                // 重置连接器引用的组件
                int[] connections = pbuilders[pidx].connections;
                DFSConnectorComponent[] connBuffer = connectors.buffer;
                for (int i = 0; i < connections.Length; i++)
                {
                    int targetEnemyId = pbuilders[connections[i]].instId;
                    if (targetEnemyId > 0)
                    {
                        ref EnemyData conn = ref sector.enemyPool[targetEnemyId];
                        if (conn.dfSConnectorId > 0)
                        {
                            ref DFSConnectorComponent config = ref connBuffer[conn.dfSConnectorId];
                            // A neighbouring connector's end A or B is the one whose connection
                            // entry names this slot.
                            if (pbuilders[connections[i]].connections[0] == pidx)
                            {
                                config.builderAId = builderId;
                            }
                            if (pbuilders[connections[i]].connections[1] == pidx)
                            {
                                config.builderBId = builderId;
                            }
                        }
                    }
                }

                if (onBuilderCreate != null)
                    onBuilderCreate(pidx, newEnemyId);
            }
            
            // 恢复核心保存的工作进度
            int cid = e.dfSCoreId;
            if (cid > 0)
            {
                // Saved progress moves into the core once and is cleared from the slot.
                cores.buffer[cid].buildTinderSp = pbuilders[pidx].savedWorkProgress;
                pbuilders[pidx].savedWorkProgress = 0;
            }

            // 连接器朝向设定
            int coid = e.dfSConnectorId;
            if (coid > 0)
            {
                ref DFSConnectorComponent conn = ref connectors.buffer[coid];
                ref AnimData anim = ref sector.enemyAnimPool[newEnemyId];
                
                // A negative length marks a connector that is anchored only at end B.
                anim.prepare_length = (conn.builderBId > 0 && conn.builderAId == 0) ? -conn.length : conn.length;

                // 清除运输线段
                ref GrowthPattern_DFSpace.Builder segpb = ref pbuilders[pidx];
                if (antSegments != null && segpb.protoId == PROTO_CONN_HORZ)
                {
                    int soff = segpb.antSegOffset;
                    int scnt = (int)(conn.length / CONN_ANT_SEG_LENGTH + 1f);
                    for (int i = soff; i < soff + scnt; i++)
                        antSegments[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Undoes SetupReferenceOnEnemyCreate for an enemy being removed: it clears the root id,
    /// detaches the enemy from adjacent connectors, unbinds its slot and drops relay and tinder
    /// bookkeeping.
    /// </summary>
    public void ClearReferencesOnEnemyRemove(int removingEnemyId)
    {
        if (rootEnemyId == removingEnemyId)
            rootEnemyId = 0;

        ref EnemyData enemyRef = ref sector.enemyPool[removingEnemyId];
        int builderId = enemyRef.builderId;

        // 连接器拆卸
        if (builderId > 0)
        {
            int builderIndex = builders.buffer[builderId].builderIndex;

            if (builderIndex > 0)
            {
                int[] connections = pbuilders[builderIndex].connections;
                DFSConnectorComponent[] connBuffer = connectors.buffer;
                for (int i = 0; i < connections.Length; i++)
                {
                    int targetEnemyId = pbuilders[connections[i]].instId;
                    if (targetEnemyId > 0)
                    {
                        ref EnemyData conn = ref sector.enemyPool[targetEnemyId];
                        if (conn.dfSConnectorId > 0)
                        {
                            ref DFSConnectorComponent config = ref connBuffer[conn.dfSConnectorId];
                            // A connector that loses its last end is queued for removal. With one
                            // end left, its facing points toward the remaining end, negative when
                            // only B remains.
                            if (config.builderAId == builderId)
                            {
                                config.builderAId = 0;
                                if (config.builderBId == 0)
                                    RemoveEnemyDeferred(targetEnemyId);
                                else
                                    sector.enemyAnimPool[targetEnemyId].prepare_length = -config.length;
                            }
                            if (config.builderBId == builderId)
                            {
                                config.builderBId = 0;
                                if (config.builderAId == 0)
                                    RemoveEnemyDeferred(targetEnemyId);
                                else
                                    sector.enemyAnimPool[targetEnemyId].prepare_length = config.length;
                            }
                        }

                        // A neighbour's builder pauses for 60 ticks if its buildCursor is 0 or
                        // equals the removed builder's id.
                        if (conn.builderId > 0)
                        {
                            ref EnemyBuilderComponent conbuilder = ref builders.buffer[conn.builderId];
                            if (conbuilder.id == conn.builderId && (conbuilder.buildCursor == 0 || conbuilder.buildCursor == builderId))
                                conbuilder.buildCDTime = 60;
                        }
                    }
                }

                pbuilders[builderIndex].instId = 0;
                pbuilders[builderIndex].instBuilderId = 0;

                if (onBuilderRemove != null)
                    onBuilderRemove(builderIndex);
            }
        }

        // 中继站和载能体
        int relayId = enemyRef.dfRelayId;
        // Removed relays and tinders leave the idle lists. A tinder that has a target also
        // decrements that hive's tindersInTransit.
        if (relayId > 0)
        {
            RemoveIdleRelay(relayId);
            DFRelayComponent relay = relays.buffer[relayId];
            if (relay != null)
                relay.ClearBaseReferences();
        }
        int tinderId = enemyRef.dfTinderId;
        if (tinderId > 0)       // 消除目标巢穴的在途计数
        {
            RemoveIdleTinder(tinderId);
            ref DFTinderComponent tinder = ref tinders.buffer[tinderId];
            if (tinder.targetHiveAstroId > 0)
            {
                EnemyDFHiveSystem targetHive = sector.GetHiveByAstroId(tinder.targetHiveAstroId);
                if (targetHive != null)
                {
                    targetHive.tindersInTransit--;
                }
                tinder.targetHiveAstroId = 0;
            }
        }
    }

    /// <summary>
    /// Frees the killed unit's formation port, hands squad leadership to a survivor, and represses
    /// turbo when the kill happens near the root core outside a wave.
    /// </summary>
    public void NotifyUnitKilled(ref EnemyData enemy)
    {
        if (enemy.id != 0)
        {
            // 释放编队位置
            int remPort = enemy.port;
            // Lancers (8113) map to form 0, and protos 8112 and 8111 map to forms 1 and 2; other
            // protos skip the formation step.
            int formId = PROTO_LANCER - enemy.protoId;
            if (formId >= 0 && formId < forms.Length)
            {
                EnemyFormation pform = forms[formId];
                Assert.True(pform.units[remPort] > 1);

                // 进攻中的截击舰队长阵亡时，由后继单位接任领队
                if (enemy.protoId == PROTO_LANCER && enemy.isAssaultingUnit && units.buffer[enemy.unitId].baseEnemyId == 0)
                {
                    // The first matching follower becomes the new leader, and later ones point at
                    // it with baseId counting from 1.
                    int remUnitEnemyId = enemy.id;
                    int nextBaseEnemyId = 0;
                    int num = 0;
                    for (int i = 1; i < units.cursor; i++)
                    {
                        ref EnemyUnitComponent frag = ref units.buffer[i];
                        if (sector.enemyPool[frag.enemyId].isAssaultingUnit && frag.protoId == PROTO_LANCER && frag.baseEnemyId == remUnitEnemyId)
                        {
                            if (nextBaseEnemyId == 0)
                            {
                                nextBaseEnemyId = frag.enemyId;
                                frag.baseEnemyId = 0;
                                frag.baseId = 0;
                            }
                            else
                            {
                                frag.baseEnemyId = nextBaseEnemyId;
                                frag.baseId = num;
                            }
                            num++;
                        }
                    }
                }

                pform.RemoveUnit(remPort);
            }

            // 靠近根核心的单位被击杀时封阻涡轮
            if (evolve.waveTicks == 0 && turboTicks > 0 && rootEnemyId > 0)
            {
                ref EnemyData rootRef = ref sector.enemyPool[rootEnemyId];
                if (rootRef.id == rootEnemyId)
                {
                    // turboCoef = 1.28 − distance × 0.0002, capped at 1, and positive below 6400
                    // units. For example 2000 units gives 0.88 and a repression of 20 + 194 = 214
                    // ticks, which can only raise turboRepress.
                    double uDist = (rootRef.pos - enemy.pos).magnitude;
                    double turboCoef = 1.28 - uDist / 8000 * 1.6;
                    if (turboCoef > 1d)
                        turboCoef = 1d;
                    if (turboCoef > 0d)
                    {
                        int repressTurbo = 20 + (int)(220 * turboCoef + 0.5);
                        if (turboRepress < repressTurbo)
                            turboRepress = repressTurbo;
                    }
                }
            }
        }
     
    }

    /// <summary>
    /// Counts the kill. A relay killed while planted (baseState 1, stage 2) realizes its planet
    /// base, creating the planet's factory if needed.
    /// </summary>
    public void NotifyRelayKilled(ref EnemyData enemy)
    {
        DFRelayComponent relay = relays.buffer[enemy.dfRelayId];
        if (relay != null && relay.id == enemy.dfRelayId)
        {
            relayNeutralizedCounter++;

            if (relay.baseState == 1 && relay.stage == 2)
            {
                PlanetData planet = sector.galaxy.PlanetById(relay.targetAstroId);
                if (planet != null)
                {
                    PlanetFactory factory = gameData.GetOrCreateFactory(planet);
                    sector.galaxy.astrosFactory[relay.targetAstroId] = factory;
                    if (factory != null)
                    {
                        relay.RealizePlanetBase(sector);
                    }
                }
            }
        }
    }

    // 未实例化时估算物质消耗
    private void UpdateMatterStatisticsVirtual()
    {
        if (!realized)
        {
            // Unrealized hives add an estimated consumption every key tick, scaled by a draw with
            // bound 21 divided by 10. No production is added here.
            int chances = TicksToBuildChances(ticks);
            matterConsumeStat += (int)(EnemyDFConfigs.VirtualHiveMatterDamandByTicks(chances) * RandomTable.Integer(ref rtseed, 21) / 10.0f + 0.5f);

            // At each multiple of 600 ticks the sums become per-tick averages and reset. Relay
            // demand is evaluated only if the previous period was complete.
            if (ticks % kMatterStatPeriod == 0)
            {
                matterProduction = matterProductStat / kMatterStatPeriod;
                matterConsumption = matterConsumeStat / kMatterStatPeriod;
                matterProductStat = matterConsumeStat = 0;

                if (matterStatComplete == true)
                    DetermineRelayDemand();
                matterStatComplete = true;
            }
        }
    }

    // 实例化时按周期统计实际产出与消耗
    private void UpdateMatterStatisticsRealized()
    {
        // Adds nothing itself; it only closes the period for realized hives.
        if (realized)
        {
            if (ticks % kMatterStatPeriod == 0)
            {
                matterProduction = matterProductStat / kMatterStatPeriod;
                matterConsumption = matterConsumeStat / kMatterStatPeriod;
                matterProductStat = matterConsumeStat = 0;

                if (matterStatComplete == true)
                    DetermineRelayDemand();
                matterStatComplete = true;
            }
        }
    }

    /// <summary>
    /// Decides whether to send one idle relay out. The wanted number grows with matter demand (the
    /// larger of the age-based estimate and measured consumption), with age and with star danger;
    /// it shrinks with matter stored in the root core and with relays already out, and is capped by
    /// the planet count × the per-planet limit.
    /// </summary>
    public void DetermineRelayDemand()
    {
        int amount = 0;
        int visualTick = ticks;
        int chanceLike = ticks / 54000;

        // visualTick clamps ticks to 7200–28800, and chanceLike is ticks / 54000 capped at 3.
        visualTick = visualTick > 7200 ? visualTick > 28800 ? 28800 : visualTick : 7200;
        chanceLike = chanceLike > 3 ? 3 : chanceLike;

        if (realized)
        {
            int id = pbuilders[1].instBuilderId;
            if (id > 0)
                amount = builders.buffer[id].matter;
        }

        // Uses the same bonus rule as the advantage in CreateNativeRelays, but based on the
        // current sibling count.
        int baseline = 2 - siblingCount;

        if (baseline < 0)
            baseline = (baseline - 2) / 2;
        else
            baseline *= 2;
        if (baseline < -3)
            baseline = -3;

        // 已派出的中继站数量
        int ownCounting = relayCount - idleRelayCount;

        float consumeDamand = EnemyDFConfigs.VirtualHiveMatterDamandByTicks(TicksToBuildChances(ticks));    // 总物质判据

        float globalRealDamand = consumeDamand > matterConsumption ? consumeDamand : matterConsumption;

        float dropChance = 60f;
        float expandCoef = (1f - starData.safetyFactor) * 0.6f + 0.8f;

        expandCoef *= 1f + 0.125f * (history.combatSettings.maxDensity - 1f);

        // Example: demand 100, no stored matter, chanceLike 1, baseline 2, expandCoef 1.1 and one
        // relay out give (int)(120 / 60 × 1.1) + 1 + 2 − 1 = 4.
        int requestion = (int)((globalRealDamand - (float)amount / (float)visualTick + 20f) / dropChance * expandCoef) + chanceLike + baseline - ownCounting;

        if (requestion > 0)
        {
            int singlePlanetMaxCount = 0;                           // 可挂载的行星数量（气态巨星除外）
            for (int i = 0; i < starData.planetCount; i++)
                if (starData.planets[i].type != EPlanetType.Gas)
                    singlePlanetMaxCount++;

            int extraRelayLimit = starData.maxHiveCount;
            int uniformPlanetMaxCount = (extraRelayLimit > 5) ? (12 - extraRelayLimit) : (7);
            if (uniformPlanetMaxCount < 1)
                uniformPlanetMaxCount = 1;

            // For example 4 rocky planets × 7 minus 3 relays out gives a limit of 25.
            int limit = uniformPlanetMaxCount * singlePlanetMaxCount - ownCounting;

            requestion = (requestion > limit) ? limit : requestion;

            if (requestion > 0)     // 每次最多派出1个
            {
                int expand = requestion < 1 ? requestion : 1;
                // After more than 6 relays were neutralized, the dispatch chance falls: 7 gives
                // 0.75, 9 gives 0.5 and 15 gives 0.25.
                float noRelayCoef = (relayNeutralizedCounter <= 6) ? 1f : 3f / (relayNeutralizedCounter - 3f);
                if (UnityEngine.Random.value < noRelayCoef)
                {
                    for (int i = 0; i < idleRelayCount; i++)
                    {
                        int relayId = idleRelayIds[i];
                        DFRelayComponent relay = relays.buffer[relayId];
                        if (relay != null && relay.id > 0)
                        {
                            Assert.True(relay.stage == -2);
                            
                            // Idle relays are tried in list order. If TryDispatchFromHive refuses,
                            // the next one is tried, until one leaves.
                            if (relay.TryDispatchFromHive())
                                expand--;
                        }
                        if (expand <= 0)
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-tick update. It moves the hive astro, runs relay and tinder sailing and syncs their
    /// render, collider and audio slots, updates player proximity and every unit's behavior,
    /// applies the deferred unit changes, then runs the turret state machines and their animation.
    /// </summary>
    public void GameTickLogic(long gameTick, AstroData[] galaxyAstros, AstroData[] astros, EnemyData[] enemyPool, AnimData[] enemyAnimPool)
    {
        keytick_timer++;

        // 更新巢穴轨道
        if (hiveAstroId != 0)
        {
            // The hive astro index is the id − 1000000, the same slot SetForNewCreate filled.
            int astroId = hiveAstroId - 1000000;
            hiveAstroOrbit.PredictPose(gameTick, starData.uPosition, ref astros[astroId]);
        }

        SSGPUInstancingManager gPUI = sector.model.gpuiManager;

        // 中继站
        int sceneAstroId = starData.astroId;
        if (relayCount > 0)
        {
            // Carriers stay real while the star is local or viewed in the starmap, and for 1200
            // calls after that stops. Each relay applies the change below before isCarrierRealized
            // is updated.
            bool carrierRealized = isLocal || isViewingInStarmap;
            if (!carrierRealized && isCarrierRealized)
            {
                carrier_inactive_timer++;
                carrierRealized = carrier_inactive_timer > 1200 ? false : true;
            }
            else
            {
                carrier_inactive_timer = 0;
            }


            // key1 and key2 spread periodic work over 60 ticks; key2 is offset per hive so that
            // hives check relays on different ticks.
            int key1 = (int)(gameTick % 60);
            int key2 = (int)((gameTick + hiveAstroId * 6L) % 60);

            int _cursor = relays.cursor;
            DFRelayComponent[] _buffer = relays.buffer;
            SPACEOBJECT[] spaceObjPool1 = gPUI.objectRenderers[kRelayModelIndex].instPool;

            // localPlanetId is 0 when no planet factory is loaded, which matches no relay target.
            int localPlanetId = (gameData.localLoadedPlanetFactory?.planet.astroId) ?? 0;
            int key3 = (int)(gameTick % 5);
            for (int i = 1; i < _cursor; i++)
            {
                DFRelayComponent rly = _buffer[i];
                if (rly != null && rly.id == i)
                {
                    ref EnemyData edata = ref enemyPool[rly.enemyId];
                    bool sailEnabled = rly.direction != 0;

                    if (sailEnabled)
                        rly.RelaySailLogic(sector, galaxyAstros, astros, ref edata, ref enemyAnimPool[rly.enemyId], key2 == (i % 60));

                    if (carrierRealized != isCarrierRealized)
                        rly.SetCarrierRealized(carrierRealized, sector, sceneAstroId, galaxyAstros);
                    if (isCarrierRealized)
                        rly.CarrierSailLogic(key1, galaxyAstros, astros);

                    // 分时在本地行星上实例化基地
                    if (((i + hiveAstroId) % 5) == key3)
                    {
                        if (rly.targetAstroId == localPlanetId && rly.baseState == 1 && rly.stage == 2)
                            rly.RealizePlanetBase(sector);
                    }

                    // 同步渲染、碰撞和音效数据
                    if (sailEnabled)
                    {
                        // Sailing relays copy their pose into the GPU instance. Collider and audio
                        // ids pack the chunk in the high 16 bits and the slot in the low 16, and
                        // they are updated only on the local star.
                        ref SPACEOBJECT ctrlInst = ref spaceObjPool1[edata.modelId];
                        ctrlInst.astroId = (uint)edata.astroId;
                        ctrlInst.posx = (float)edata.pos.x;
                        ctrlInst.posy = (float)edata.pos.y;
                        ctrlInst.posz = (float)edata.pos.z;
                        ctrlInst.rotx = edata.rot.x;
                        ctrlInst.roty = edata.rot.y;
                        ctrlInst.rotz = edata.rot.z;
                        ctrlInst.rotw = edata.rot.w;
                        if (isLocal)
                        {

                            int colliderId = edata.colliderId;
                            int chunkId = colliderId >> 16;
                            colliderId &= 65535;
                            ColliderContainerLF[] colChunks = sector.physics.colChunks;
                            if (colChunks[chunkId] != null)
                            {
                                ref ColliderDataLF ctrlColInst = ref colChunks[chunkId].colliderPool[colliderId];
                                ctrlColInst.astroId = edata.astroId;
                                ctrlColInst.pos.x = edata.pos.x;
                                ctrlColInst.pos.y = edata.pos.y;
                                ctrlColInst.pos.z = edata.pos.z;
                                ctrlColInst.q.x = edata.rot.x;
                                ctrlColInst.q.y = edata.rot.y;
                                ctrlColInst.q.z = edata.rot.z;
                                ctrlColInst.q.w = edata.rot.w;
                            }
                            int audioId = edata.audioId;
                            chunkId = audioId >> 16;
                            audioId &= 65535;
                            AudioContainerLF[] auChunks = sector.audio.auChunks;
                            if (auChunks[chunkId] != null)
                            {
                                ref AudioDataLF ctrlAuInst = ref auChunks[chunkId].audioPool[audioId];
                                ctrlAuInst.astroId = edata.astroId;
                                ctrlAuInst.pos.x = edata.pos.x;
                                ctrlAuInst.pos.y = edata.pos.y;
                                ctrlAuInst.pos.z = edata.pos.z;
                            }
                        }
                    }

                }
            }
            isCarrierRealized = carrierRealized;
        }

        // 载能体
        if (tinderCount > 0)
        {
            ref VectorLF3 uOrigin = ref gameData.relativePos;
            ref Quaternion uRotation = ref gameData.relativeRot;

            int _cursor = tinders.cursor;
            DFTinderComponent[] _buffer = tinders.buffer;
            SPACEOBJECT[] spaceObjPool1 = gPUI.objectRenderers[kTinderModelIndex].instPool;
            for (int i = 1; i < _cursor; i++)
            {
                ref DFTinderComponent rly = ref _buffer[i];
                if (rly.id == i)
                {
                    ref EnemyData edata = ref enemyPool[rly.enemyId];
                    bool sailEnabled = rly.direction != 0;

                    if (sailEnabled)
                        rly.TinderSailLogic(sector, galaxyAstros, astros, ref edata, ref enemyAnimPool[rly.enemyId]);

                    // 同步渲染和音效数据
                    if (sailEnabled)
                    {
                        ref SPACEOBJECT ctrlInst = ref spaceObjPool1[edata.modelId];
                        ctrlInst.astroId = (uint)edata.astroId;
                        // Tinders between stars (astroId 0) are drawn relative to a view. In the
                        // starmap they are scaled by 0.00025 around the starmap view position;
                        // otherwise they are moved into the camera-relative frame given by
                        // relativePos and relativeRot.
                        if (edata.astroId == 0)
                        {
                            if (inStarmap && UIGame.viewModeReady)
                            {
                                ref VectorLF3 uRelativeOrigin = ref gameData.starmapViewPos;
                                ctrlInst.posx = (float)((edata.pos.x - uRelativeOrigin.x) * 0.00025);
                                ctrlInst.posy = (float)((edata.pos.y - uRelativeOrigin.y) * 0.00025);
                                ctrlInst.posz = (float)((edata.pos.z - uRelativeOrigin.z) * 0.00025);
                                ctrlInst.rotx = edata.rot.x;
                                ctrlInst.roty = edata.rot.y;
                                ctrlInst.rotz = edata.rot.z;
                                ctrlInst.rotw = edata.rot.w;
                            }
                            else
                            {
                                Vector3 tmp1 = new Vector3(0f, 0f, 0f);
                                VectorLF3 tmp2;
                                tmp2.x = edata.pos.x - uOrigin.x;
                                tmp2.y = edata.pos.y - uOrigin.y;
                                tmp2.z = edata.pos.z - uOrigin.z;
                                Maths.QInvRotateLF_ref(ref uRotation, ref tmp2, ref tmp1);
                                ctrlInst.posx = tmp1.x;
                                ctrlInst.posy = tmp1.y;
                                ctrlInst.posz = tmp1.z;
                                Quaternion quaternion = Quaternion.identity;
                                Maths.QInvMultiply_ref(ref uRotation, ref edata.rot, out quaternion);
                                ctrlInst.rotx = quaternion.x;
                                ctrlInst.roty = quaternion.y;
                                ctrlInst.rotz = quaternion.z;
                                ctrlInst.rotw = quaternion.w;
                            }
                        }
                        else
                        {
                            ctrlInst.posx = (float)edata.pos.x;
                            ctrlInst.posy = (float)edata.pos.y;
                            ctrlInst.posz = (float)edata.pos.z;
                            ctrlInst.rotx = edata.rot.x;
                            ctrlInst.roty = edata.rot.y;
                            ctrlInst.rotz = edata.rot.z;
                            ctrlInst.rotw = edata.rot.w;
                        }
                        // Audio follows a tinder only while its stage is strictly between −2 and
                        // 2.
                        if (_buffer[i].stage > -2 && _buffer[i].stage < 2)
                        {
                            int audioId = edata.audioId;
                            int chunkId = audioId >> 16;
                            audioId &= 65535;
                            AudioContainerLF[] auChunks = sector.audio.auChunks;
                            if (auChunks[chunkId] != null)
                            {
                                ref AudioDataLF ctrlAuInst = ref auChunks[chunkId].audioPool[audioId];
                                ctrlAuInst.astroId = edata.astroId;
                                ctrlAuInst.pos.x = edata.pos.x;
                                ctrlAuInst.pos.y = edata.pos.y;
                                ctrlAuInst.pos.z = edata.pos.z;
                            }
                        }
                    }

                }
            }
        }


        // 玩家近邻判定
        if (realized)
        {
            // player_local_pos is written in the hive astro frame here, and in range means closer
            // than 30000 units.
            Player player = GameMain.data.mainPlayer;
            local_player_exist_alive = (isLocal && player.isAlive);

            if (local_player_exist_alive)
            {
                sector.InverseTransformToAstro_ref(hiveAstroId, ref player.uPosition, out player_local_pos);
                double r2 = player_local_pos.x * player_local_pos.x + player_local_pos.y * player_local_pos.y + player_local_pos.z * player_local_pos.z;
                local_player_in_range = r2 < 9e8; // 30000^2
            }
            else
                local_player_in_range = false;
                
        }

        // 停战期间按被动处理
        EAggressiveLevel agg = history.combatSettings.aggressiveLevel;

        // During a truce, every level above Passive acts as Passive for this tick's sensing and
        // behavior.
        if (agg > EAggressiveLevel.Passive && history.dfTruceTimer > 0)
            agg = EAggressiveLevel.Passive;

        // 初始化进攻单位统计量
        currentIncomingAssaultingUnitCount = 0;
        currentIncomingAssaultingUnitUPos = VectorLF3.zero;
        currentClosetIncomingAssaultingUnitDist2 = 0;

        // 单位更新
        if (units.count > 0)
        {
            ref VectorLF3 uOrigin = ref gameData.relativePos;
            ref Quaternion uRotation = ref gameData.relativeRot;

            int _cursor = units.cursor;
            EnemyUnitComponent[] _buffer = units.buffer;

            Vector3 vec1 = new Vector3(0f, 0f, 0f);
            Quaternion qt1 = Quaternion.identity;

            SpaceObjectRenderer[] instRenderers = gPUI.objectRenderers;

            sector.model.enemyUnitsDirty = true;

            EnemyUnitComponent.gameTick = gameTick;

            // sessionTecTick is the formation phase, (star seed + tick) mod 1512000, the same
            // value ActivateUnit uses when it places units.
            int sessionTecTick = (int)((starData.seed + gameTick) % 1512000L);
            float orbitRadius01 = (float)orbitRadius;

            // 仇恨衰减与感知分帧更新
            int key4 = (int)(gameTick % 20);

            EnemyDFHiveSystem.HatredFade(agg, out float fadeRatio01, out int limitOffset01);
            int skillMaxHatred = sector.skillSystem.maxHatredSpaceTmp;

            currentReadyLancerCount = 0;

            for (int i = 1; i < _cursor; i++)
            {
                ref EnemyUnitComponent fleetEnemy = ref _buffer[i];
                if (fleetEnemy.id == i)
                {
                    ref EnemyData enemyData = ref enemyPool[fleetEnemy.enemyId];

                    PrefabDesc desc = SpaceSector.PrefabDescByModelIndex[enemyData.modelIndex];

                    // Each unit fades its hatred and senses on one tick in 20, chosen by its
                    // index.
                    if (i % 20 == key4)
                    {
                        fleetEnemy.hatred.Fade(fadeRatio01, limitOffset01);
                        fleetEnemy.SensorLogic_Space(ref enemyData, sector, this, skillMaxHatred, agg);
                    }
                    fleetEnemy.UpdateFireCondition(desc);

                    // 行为状态机
                    switch (fleetEnemy.behavior)
                    {
                        case EEnemyBehavior.None:
                            fleetEnemy.RunBehavior_None(ref enemyData);
                            break;
                        case EEnemyBehavior.Initial:
                            fleetEnemy.RunBehavior_Initial(ref enemyData);
                            break;
                        case EEnemyBehavior.KeepForm:
                            fleetEnemy.ReclaimThreatCarry(this);
                            fleetEnemy.RunBehavior_KeepForm(sessionTecTick, null, null, orbitRadius01, ref enemyData);
                            // A formation-keeping unit with no combat stat and an expired timer is
                            // queued for deactivation, not removed during the loop, because
                            // DeactivateUnit removes the enemy.
                            if (enemyData.combatStatId == 0 && fleetEnemy.stateTick == 0 && fleetEnemy.behavior == EEnemyBehavior.KeepForm)   // 标记释放
                                DeactivateUnitDeferred(i);
                            break;
                        case EEnemyBehavior.SeekForm:
                            fleetEnemy.RunBehavior_SeekForm_Space(sector, this, sessionTecTick, orbitRadius01, ref enemyData, ref enemyAnimPool[enemyData.id], agg);
                            break;
                        case EEnemyBehavior.SeekTarget:
                            fleetEnemy.RunBehavior_SeekTarget_Space(sector, this, ref enemyData, ref enemyAnimPool[enemyData.id], agg);
                            break;
                        case EEnemyBehavior.ApproachTarget:
                            fleetEnemy.RunBehavior_ApproachTarget_Space(sector, this, ref enemyData, agg);
                            break;
                        case EEnemyBehavior.OrbitTarget:
                            fleetEnemy.RunBehavior_OrbitTarget_Space(sector, this, ref enemyData, agg);
                            break;
                        case EEnemyBehavior.Engage:
                            fleetEnemy.RunBehavior_Engage_Space(sector, this, ref enemyData);
                            break;
                        default:
                            break;
                    }

                    // 统计进攻中的单位
                    if (fleetEnemy.behavior >= EEnemyBehavior.SeekTarget && enemyData.isAssaultingUnit && fleetEnemy.assaults.targetAstroId > 0)
                    {
                        ref AstroData astroData = ref sector.galaxyAstros[fleetEnemy.assaults.targetAstroId];

                        currentIncomingAssaultingUnitCount++;

                        VectorLF3 enemyPos;
                        sector.TransformFromAstro(enemyData.astroId, out enemyPos, enemyData.pos);

                        double dx = enemyPos.x - astroData.uPos.x;
                        double dy = enemyPos.y - astroData.uPos.y;
                        double dz = enemyPos.z - astroData.uPos.z;
                        double dist2 = dx * dx + dy * dy + dz * dz;
                        if (dist2 < currentClosetIncomingAssaultingUnitDist2 || currentClosetIncomingAssaultingUnitDist2 == 0)
                        {
                            currentClosetIncomingAssaultingUnitDist2 = dist2;
                            currentIncomingAssaultingUnitUPos = enemyPos;
                        }
                    }
                    // 统计待机截击舰总量
                    else if (fleetEnemy.behavior == EEnemyBehavior.KeepForm && fleetEnemy.protoId == PROTO_LANCER)
                    {
                        currentReadyLancerCount++;
                    }

                    // 渲染数据同步
                    SpaceObjectRenderer objectRenderer = instRenderers[enemyData.modelIndex];
                    if (objectRenderer != null)
                    {
                        // The behavior value doubles as the animation state.
                        enemyAnimPool[enemyData.id].state = (byte)fleetEnemy.behavior;

                        ref SPACEOBJECT objRef = ref objectRenderer.instPool[enemyData.modelId];
                        objRef.astroId = (uint)enemyData.astroId;
                        if (enemyData.astroId == 0)
                        {
                            VectorLF3 tmp2;
                            tmp2.x = enemyData.pos.x - uOrigin.x;
                            tmp2.y = enemyData.pos.y - uOrigin.y;
                            tmp2.z = enemyData.pos.z - uOrigin.z;

                            Maths.QInvRotateLF_ref(ref uRotation, ref tmp2, ref vec1);
                            objRef.posx = vec1.x;
                            objRef.posy = vec1.y;
                            objRef.posz = vec1.z;

                            Maths.QInvMultiply_ref(ref uRotation, ref enemyData.rot, out qt1);
                            objRef.rotx = qt1.x;
                            objRef.roty = qt1.y;
                            objRef.rotz = qt1.z;
                            objRef.rotw = qt1.w;
                        }
                        else
                        {
                            objRef.posx = (float)enemyData.pos.x;
                            objRef.posy = (float)enemyData.pos.y;
                            objRef.posz = (float)enemyData.pos.z;
                            objRef.rotx = enemyData.rot.x;
                            objRef.roty = enemyData.rot.y;
                            objRef.rotz = enemyData.rot.z;
                            objRef.rotw = enemyData.rot.w;
                        }
                    }
                }
            }


        }

        // Units initiated or deactivated during the loop are applied only after every unit has
        // run.
        ExecuteDeferredUnitFormation();


        // 炮塔更新
        if (turrets.count > 0)
        {
            int _cursor = turrets.cursor;
            DFSTurretComponent[] _buffer = turrets.buffer;
            for (int i = 1; i < _cursor; i++)
            {
                ref DFSTurretComponent turret = ref _buffer[i];
                if (turret.id == i)
                {
                    int enemyId = turret.enemyId;
                    ref EnemyData edata = ref enemyPool[enemyId];
                    
                    PrefabDesc desc = SpaceSector.PrefabDescByModelIndex[edata.modelIndex];
                    turret.InternalUpdate(desc);

                    // 状态机
                    switch (turret.state)
                    {
                        case EDFTurretState.None:
                            turret.NoneState();
                            break;
                        case EDFTurretState.Searching:
                            if (turret.DetermineSearchTarget(gameTick))
                            {
                                // When a target already exists, this leaves the switch, so only
                                // this turret skips the search this tick.
                                if (turret.target.id > 0)
                                    break;
                                turret.SearchTarget(this, agg);
                            }
                            break;
                        case EDFTurretState.Aiming:
                            // An aiming turret whose target is gone switches back to Searching,
                            // and Aim still runs this tick.
                            if (turret.target.id == 0)
                            {
                                turret.state = EDFTurretState.Searching;
                            }
                            turret.Aim(this, builders.buffer, agg);
                            break;
                    }

                    // 本地炮塔动画数据
                    if (isLocal && builders.buffer[turret.builderId].state > 0)
                    {
                        enemyAnimPool[enemyId].prepare_length = turret.localDir.x;
                        enemyAnimPool[enemyId].working_length = turret.localDir.y;
                        enemyAnimPool[enemyId].power = turret.localDir.z;

                        enemyAnimPool[enemyId].state = (byte)turret.state;

                        int interval = desc.dfTurretAttackInterval;
                        // fire01 is −fire / interval, clamped at −1. heat01 is 2 when heat is 0, 1
                        // + heat / 3600 clamped to 0–1 while heat is negative, and 0 while heat is
                        // positive. lerpLoad rises from 0 at sensorRange to 1 at attackRange while
                        // aiming. For example fire 0, heat −1800 (0.5) and lerpLoad 0.5 give time
                        // 10.5.
                        float fire01 = (float)(-turret.fire) / (float)interval;
                        if (fire01 < -1f) fire01 = -1f;

                        float heat01 = 2f;
                        if (turret.heat < 0)
                        {
                            heat01 = turret.heat / 3600f + 1f;
                            heat01 = heat01 > 1f ? 1f : heat01 < 0f ? 0f : heat01;
                        }
                        else if (turret.heat > 0)
                            heat01 = 0f;

                        float lerpLoad = 0f;
                        if (turret.state == EDFTurretState.Aiming && fire01 >= 0f)
                        {
                            float x = turret.localDir.x;
                            float ly = turret.localDir.y;
                            float z = turret.localDir.z;
                            float dist = Mathf.Sqrt(x * x + ly * ly + z * z);   // localDir.magnitude

                            lerpLoad = (turret.sensorRange - dist) / (turret.sensorRange - turret.attackRange);
                            lerpLoad = lerpLoad < 0f ? 0f : lerpLoad >= 1f ? 1f : lerpLoad;
                        }

                        if (fire01 >= 0f)
                            fire01 += heat01 < 2f ? (heat01 > lerpLoad ? lerpLoad : heat01) : lerpLoad;
                                                                                                         
                        enemyAnimPool[enemyId].time = fire01 + 10f;
                    }
                }
            }
        }
    }

    // 玩家接近本地巢穴时实例化
    public void DetermineRealizeCondition()
    {
        // Realizes the local hive once the player comes within 1,200,000 units of the star;
        // 1.44e12 is that distance squared.
        if (isLocal)
        {
            if ((gameData.mainPlayer.uPosition - starData.uPosition).sqrMagnitude < 1.44e12)
                Realize();
        }
    }

    // 生长速度
    public double buildSpeed
    {
        // growthSpeedFactor × 0.5, so a factor of 2 gives one build chance per tick.
        get
        {
            return history.combatSettings.growthSpeedFactor * 0.5;
        }
    }

    /// <summary>
    /// Each of the first 3600 ticks earns at least one chance, and later ticks earn buildSpeed
    /// each. With buildSpeed 0.5, 5000 ticks give 3600 + 700 = 4300; with 2, they give 7200 + 2800
    /// = 10000.
    /// </summary>
    public int TicksToBuildChances(int _tick)
    {
        if (_tick < 3600)
        {
            double buildChance = buildSpeed;
            return (int)(_tick * (buildChance < 1 ? 1 : buildChance) + 0.9999);
        }
        else
        {
            double buildChance = buildSpeed;
            double finalChance = buildChance < 1 ? 1 : buildChance;
            return (int)(3600 * finalChance + (_tick - 3600) * buildChance + 0.9999);
        }
    }

    /// <summary>
    /// Inverse of TicksToBuildChances, with the speed floored at 0.01. For example speed 0.5 and
    /// 4300 chances give (4300 − 3600) / 0.5 + 3600 = 5000.
    /// </summary>
    public int BuildChancesToTicks(int _build_chance)
    {
        double buildChance = buildSpeed;
        double adjChance = buildChance < 0.01 ? 0.01 : buildChance;
        double baseChance = adjChance < 1 ? 1 : adjChance;
        double tmpRslt = _build_chance / baseChance;
        if (tmpRslt < 3600)
        {
            return (int)(tmpRslt + 0.9999);
        }
        else
        {
            _build_chance -= (int)(3600 * baseChance + 0.9999);
            return (int)((_build_chance) / adjChance + 3600 + 0.9999);
        }
    }

    /// <summary>
    /// Like BuildChancesToTicks, but a speed below 1 is softened by the power 0.7. For example 0.5
    /// becomes about 0.616, so 5000 growth ticks map to about 3600 + 1400 / 0.616 ≈ 5875.
    /// </summary>
    public int InitialGrowthToTicks(int _growth_tick)
    {
        double buildChance = buildSpeed;
        double adjChance = buildChance < 0.01 ? 0.01 : buildChance;
        if (adjChance < 1) adjChance = Math.Pow(adjChance, 0.7);
        double baseChance = adjChance < 1 ? 1 : adjChance;
        double tmpRslt = _growth_tick / baseChance;
        if (tmpRslt < 3600)
        {
            return (int)(tmpRslt + 0.9999);
        }
        else
        {
            _growth_tick -= (int)(3600 * baseChance + 0.9999);
            return (int)(_growth_tick / adjChance + 3600 + 0.9999);
        }
    }

    // How fast the units' hatred fades at an aggressiveness level, and the offset below which it is dropped; the ground
    // bases use the same.
    public static void HatredFade(EAggressiveLevel agg, out float fadeRatio01, out int limitOffset01)
    {
        // The defaults match Normal, so levels without a case use them. Dummy sets both values to
        // 0.
        fadeRatio01 = 0.92f;
        limitOffset01 = 30;
        switch (agg)
        {
            case EAggressiveLevel.Rampage:
                fadeRatio01 = 0.98f;
                limitOffset01 = 8;
                break;
            case EAggressiveLevel.Sharp:
                fadeRatio01 = 0.96f;
                limitOffset01 = 17;
                break;
            case EAggressiveLevel.Normal:
                fadeRatio01 = 0.92f;
                limitOffset01 = 30;
                break;
            case EAggressiveLevel.Passive:
            case EAggressiveLevel.Torpid:
                fadeRatio01 = 0.82f;
                limitOffset01 = 40;
                break;
            case EAggressiveLevel.Dummy:
                fadeRatio01 = 0f;
                limitOffset01 = 0;
                break;
        }
    }

    /// <summary>
    /// Growth step. It ages a living hive and works out this tick's build chances; a virtual hive
    /// then runs core logic, while a realized one runs connectors, cores, replicators, turrets and
    /// builders. Relays, tinder dispatch and matter statistics follow in both cases.
    /// </summary>
    public void KeyTickLogic(long time)
    {
        keytick_timer = 0;
        if (isAlive)
        {
            ticks++;
        }

        // A dead hive keeps its ticks frozen but still runs the rest; only a hive with ticks 0
        // stops here.
        if (ticks <= 0)
        {
            return;
        }

        // 本tick的建造次数
        int chanceTmp = (int)(ticks * buildSpeed + 0.9999) - (int)((ticks - 1) * buildSpeed + 0.9999);
        if (ticks < 3600 && chanceTmp == 0)
        {
            chanceTmp = 1;
        }

        if (chanceTmp > 100)
        {
            chanceTmp = 100;
        }

        if (!realized)
        {
            DFSCoreComponent.LogicTickVirtual(this, 0);
        }

        ref CombatSettings combatSettings = ref history.combatSettings;
        EAggressiveLevel aggressiveLevel = combatSettings.aggressiveLevel;

        expConductivity = (0.5f + 1.5f * combatSettings.battleExpFactor) * starData.expSharingFactor;

        // 涡轮计时
        if (turboTicks > 0)
        {
            // Example: turboTicks 120 with repress 200 counts down to 0, becomes −200, then counts
            // up; when it reaches 0 the repress is cleared.
            turboTicks--;
            if (turboTicks == 0)
                turboTicks = -turboRepress;
        }
        else if (turboTicks < 0)
        {
            turboTicks++;
        }
        if (turboTicks == 0)
            turboRepress = 0;

        bool isl1 = isLocal;
        ref AnimData[] astroAnimPool = ref sector.enemyAnimPool;
        ref EnemyBuilderComponent[] builderBuffer = ref builders.buffer;

        if (realized)
        {
            CalcFormsSupply();

            if (isl1)
            {
                // Shifts every segment one byte toward the end while the hive is local, dropping
                // the last byte; Array.Copy handles the overlapping range.
                Array.Copy(antSegments, 0, antSegments, 1, antSegments.Length - 1);
            }

            int i2;

            {
                int _cursor = connectors.cursor;
                DFSConnectorComponent[] _buffer = connectors.buffer;
                for (i2 = 1; i2 < _cursor; i2++)
                {
                    if (_buffer[i2].id == i2)
                    {
                        _buffer[i2].LogicTick(this, pbuilders, builderBuffer, antSegments);
                    }
                }
            }
            {
                int _cursor = cores.cursor;
                DFSCoreComponent[] _buffer = cores.buffer;

                for (i2 = 1; i2 < _cursor; i2++)
                {
                    if (_buffer[i2].id == i2)
                    {
                        _buffer[i2].LogicTick(this);
                    }
                }
            }

            {
                int _cursor = replicators.cursor;
                DFSReplicatorComponent[] _buffer = replicators.buffer;
                float supplyPower = Mathf.Pow(combatSettings.growthSpeedFactor * 0.5f, 0.4f);
                // Replicators run once per build chance. The loop uses its own counter, so
                // chanceTmp stays intact for the builder loop below.
                for (int chance = chanceTmp; chance > 0; chance--)
                {
                    for (i2 = 1; i2 < _cursor; i2++)
                    {
                        if (_buffer[i2].id == i2)
                        {
                            _buffer[i2].LogicTick(this, builderBuffer, aggressiveLevel, supplyPower, isl1);
                        }
                    }
                }
            }

            {
                int _cursor = turrets.cursor;
                DFSTurretComponent[] _buffer = turrets.buffer;
                for (i2 = 1; i2 < _cursor; i2++)
                {
                    if (_buffer[i2].id == i2)
                    {
                        _buffer[i2].LogicTick(builderBuffer, aggressiveLevel, local_player_in_range);
                    }
                }
            }
        }


        // 中继站逻辑
        int _cursor1 = relays.cursor;
        DFRelayComponent[] _buffer1 = relays.buffer;

        // One sixth of the relays handle logistics orders on each key tick.
        int _half1 = (int)(ticks % 6);
        for (int i2 = 1; i2 < _cursor1; i2++)
        {
            DFRelayComponent relay = _buffer1[i2];
            if (relay != null && relay.id == i2 && relay.baseState > 0)
            {
                relay.LogicTickBaseMaintain();

                // 分6帧处理物流订单
                if (i2 % 6 == _half1)
                    relay.LogicTickLogisticsOrders(isCarrierRealized);

                if (!isCarrierRealized)
                    relay.CarrierSailLogicVirtual();

            }
        }

        // 载能体派遣与回收
        int _cursor3 = tinders.cursor;
        DFTinderComponent[] _buffer3 = tinders.buffer;

        for (int i2 = 1; i2 < _cursor3; i2++)
        {
            // Idle docked tinders try to dispatch once every 3600 ticks.
            if (_buffer3[i2].id == i2 && _buffer3[i2].stage == -2 && _buffer3[i2].targetHiveAstroId == 0 && _buffer3[i2].direction == 0 && ticks % 3600 == 0)
            {
                _buffer3[i2].PrepareDispatchLogic(this);
            }
        }

        for (int i2 = 1; i2 < _cursor3; i2++)
        {
            // Tinders at stage 2 with no target that are not moving are removed.
            if (_buffer3[i2].id == i2 && _buffer3[i2].stage == 2 && _buffer3[i2].targetHiveAstroId == 0 && _buffer3[i2].direction == 0)
            {
                sector.RemoveEnemyFinal(_buffer3[i2].enemyId);
            }
        }    

        // 建造逻辑
        if (realized)
        {
            int _cursor4 = builders.cursor;
            EnemyBuilderComponent[] _buffer4 = builders.buffer;

            // This loop consumes chanceTmp: each pass runs every live builder once.
            for (; chanceTmp > 0; chanceTmp--)
            {
                for (int i2 = 1; i2 < _cursor4; i2++)
                {
                    ref EnemyBuilderComponent bcmp = ref _buffer4[i2];
                    if (bcmp.id == i2)
                    {
                        int enemyid = bcmp.enemyId;
                        bcmp.LogicTick();
                        if (bcmp.state >= 3)
                            bcmp.BuildLogic_Space(this, _buffer4, pbuilders);
                        bcmp.RefreshAnimation_Space(pbuilders, ref astroAnimPool[enemyid]);
                    }
                }
            }
        }

        // 总物质统计
        if (realized)
            UpdateMatterStatisticsRealized();
        else
            UpdateMatterStatisticsVirtual();

    }

    /// <summary>
    /// Each formation's supply is the sum of unitSupply over live replicators that produce for it
    /// and whose builder state is positive. An unrealized hive keeps its old values.
    /// </summary>
    public void CalcFormsSupply()
    {
        if (realized)
        {
            EnemyBuilderComponent[] _buff = builders.buffer;
            int _cur = replicators.cursor;
            DFSReplicatorComponent[] _dsrbuf = replicators.buffer;

            for (int i = 0; i < forms.Length; i++)
                forms[i].supply = 0;

            for (int i = 1; i < _cur; i++)
            {
                if (_dsrbuf[i].id == i && _buff[_dsrbuf[i].builderId].state > 0)
                {
                    forms[_dsrbuf[i].productFormId].supply += _dsrbuf[i].unitSupply;
                }
            }
        }
    }

    //------------------------ deferred enemy change ------------------

    public void RemoveEnemyDeferred(int enemyId)
    {
        _rmv_id_list ??= new HashSet<int>();

        _rmv_id_list.Add(enemyId);
    }

    public void AddEnemyDeferred(int builderIndex)
    {
        _add_bidx_list ??= new HashSet<int>();

        _add_bidx_list.Add(builderIndex);
    }

    public void AddRelayDeferred(int dockIndex)
    {
        _add_relay_list ??= new HashSet<int>();

        _add_relay_list.Add(dockIndex);
    }

    public void AddTinderDeferred(int dockIndex)
    {
        _add_tinder_list ??= new HashSet<int>();

        _add_tinder_list.Add(dockIndex);
    }

    public void ExecuteDeferredEnemyChange()
    {
        if (_add_relay_list != null && _add_relay_list.Count > 0)
        {
            foreach (int dockIndex in _add_relay_list)
            {
                // A dock index may exceed the dock count; the modulo picks the physical dock while
                // the relay keeps the full index.
                ref DFDock dock = ref relayDocks[dockIndex % relayDocks.Length];

                // 传入位置和方向
                int enemyId = sector.CreateEnemyFinal(this, PROTO_RELAY, hiveAstroId, (VectorLF3)dock.pos, dock.rot);
                int relayId = sector.enemyPool[enemyId].dfRelayId;
                DFRelayComponent relay = relays.buffer[relayId];

                Assert.True(relay != null && relayId > 0 && relayId == relay.id);
                if (relay != null)
                {
                    relay.SetDockIndex(dockIndex);
                    AddIdleRelay(relayId);
                }
            }

            _add_relay_list.Clear();
        }

        if (_add_tinder_list != null && _add_tinder_list.Count > 0)
        {
            foreach (int dockIndex in _add_tinder_list)
            {
                ref DFDock dock = ref tinderDocks[dockIndex % tinderDocks.Length];

                // 传入位置和方向
                int enemyId = sector.CreateEnemyFinal(this, PROTO_TINDER, hiveAstroId, (VectorLF3)dock.pos, dock.rot);
                int tinderId = sector.enemyPool[enemyId].dfTinderId;
                ref DFTinderComponent tinder = ref tinders.buffer[tinderId];

                Assert.True(tinderId > 0 && tinderId == tinder.id);
                if (tinderId > 0)
                {
                    tinder.SetDockIndex(this, dockIndex);
                    AddIdleTinder(tinderId);
                }
            }

            _add_tinder_list.Clear();
            // The tinder queue is dropped after use and recreated by the next AddTinderDeferred.
            _add_tinder_list = null;
        }

        // Relay and tinder spawns above run even for a virtual hive, while removals and
        // pattern-slot creations wait until the hive is realized and stay queued until then.
        if (!realized) return;

        if (_rmv_id_list != null && _rmv_id_list.Count > 0)
        {
            foreach (var item in _rmv_id_list)
            {
                sector.RemoveEnemyFinal(item);
            }
            _rmv_id_list.Clear();
        }
        

        if (_add_bidx_list != null && _add_bidx_list.Count > 0)
        {
            foreach (int item in _add_bidx_list)
                sector.CreateEnemyFinal(this, item, false);
            _add_bidx_list.Clear();
        }
        
    }

    // ---------------- deferred unit change -------------------

    // (formId, port, pos, rot, vel, tick)
    public void InitiateUnitDeferred(int formId, int port, Vector3 pos, Quaternion rot, Vector3 vel, int tick)
    {
        _initiate_unit_list ??= new List<(int, int, Vector3, Quaternion, Vector3, int)>();

        _initiate_unit_list.Add((formId, port, pos, rot, vel, tick));
    }

    // unitId
    public void DeactivateUnitDeferred(int unitId)
    {
        _deactivate_unit_list ??= new List<int>();

        _deactivate_unit_list.Add(unitId);
    }

    public void ExecuteDeferredUnitFormation()
    {
        if (_initiate_unit_list != null && _initiate_unit_list.Count > 0)
        {
            foreach (var item in _initiate_unit_list)
            {
                // A positive tick starts the unit in Initial with that timer; otherwise it seeks
                // its formation at once. A port that holds no parked unit makes InitiateUnit
                // return 0 and is skipped.
                int unitId = InitiateUnit(item.Item1, item.Item2, item.Item3, item.Item4, item.Item5);
                if (unitId > 0)
                {
                    ref EnemyUnitComponent unit = ref units.buffer[unitId];
                    if (unit.id == unitId)
                    {
                        if (item.Item6 > 0)
                        {
                            unit.stateTick = item.Item6;
                            unit.behavior = EEnemyBehavior.Initial;
                        }
                        else
                        {
                            unit.stateTick = 0;
                            unit.behavior = EEnemyBehavior.SeekForm;
                        }
                    }
                }
            }

            _initiate_unit_list.Clear();
        }

        if (_deactivate_unit_list != null && _deactivate_unit_list.Count > 0)
        {
            foreach (var item in _deactivate_unit_list)
            {
                DeactivateUnit(item);
            }

            _deactivate_unit_list.Clear();
        }
    }

    /// <summary>
    /// Debug check that slot 0 of builders and of pbuilders, both used as empty entries, is still
    /// all zero.
    /// </summary>
    private void _check_null_builder_safety()
    {
        ref EnemyBuilderComponent b0 = ref builders.buffer[0];
        if (b0.id != 0 || b0.enemyId != 0 || b0.matter != 0 || b0.energy != 0 || b0.minMatter != 0 || b0.minEnergy != 0 || b0.maxMatter != 0 || b0.maxEnergy != 0 || b0.genMatter != 0 || b0.genEnergy != 0 ||
            b0.sp != 0 || b0.spMax != 0 || b0.spMatter != 0 || b0.spEnergy != 0 || b0.state != 0 || b0.idleEnergy != 0 || b0.workEnergy != 0 || b0.builderIndex != 0 || b0.buildCursor != 0 || b0.buildChance != 0 || b0.buildCDTime != 0)
            Debug.LogError("Error!  " + "builders.buffer[0] has been changed by unknown mistake!");

        ref GrowthPattern_DFSpace.Builder pb0 = ref pbuilders[0];
        if (pb0.instId != 0 || pb0.instBuilderId != 0 || pb0.matterNeeded != 0 || pb0.matterProvided != 0 || pb0.matterSpeed != 0)
            Debug.LogError("Error!  " + "pbuilders[0] has been changed by unknown mistake!");
    }

    /// <summary>
    /// AI step for a realized hive. It tracks the wave timer, senses targets, dispatches units by
    /// hatred when local, fades hatred, accumulates threat from the star's Dyson sphere and planet
    /// hatred from factory size, and launches assault waves. An unrealized hive only checks whether
    /// to realize.
    /// </summary>
    public void DecisionAI(long time)
    {
        if (realized)
        {
            // waveTicks counts up while any assaulting unit lives and returns to 0 once none
            // remain.
            if (evolve.waveTicks > 0)   // 进攻波计时
            {
                if (hasAssaultingUnit)
                    evolve.waveTicks++;
                else
                    evolve.waveTicks = 0;
            }

            if (isAlive)
            {
                EAggressiveLevel agg = history.combatSettings.aggressiveLevel;

                // 停战期间按被动处理
                if (agg > EAggressiveLevel.Passive && history.dfTruceTimer > 0)
                    agg = EAggressiveLevel.Passive;

                // The hive's own hatred uses this fade table, separate from the per-unit
                // HatredFade values.
                float minFadeRatio = 0.75f;
                int minOffset = 5;
                switch (agg)
                {
                    case EAggressiveLevel.Rampage:
                        minFadeRatio = 0.93f;
                        minOffset = 1;
                        break;
                    case EAggressiveLevel.Sharp:
                        minFadeRatio = 0.86f;
                        minOffset = 3;
                        break;
                    case EAggressiveLevel.Normal:
                        minFadeRatio = 0.75f;
                        minOffset = 5;
                        break;
                    case EAggressiveLevel.Passive:
                    case EAggressiveLevel.Torpid:
                        minFadeRatio = 0.6f;
                        minOffset = 6;
                        break;
                    case EAggressiveLevel.Dummy:
                        minFadeRatio = 0f;
                        minOffset = 0;
                        break;
                }

                SensorLogic(agg);

                if (isLocal)
                {
                    // Dispatch needs twice the skill limit of hatred per unit, and at most
                    // enemyAggressiveHatredCoefTmp × 50 units go per call.
                    int skillMaxHatred = sector.skillSystem.maxHatredSpaceTmp * 2;
                    UpdateHatred(time, agg, skillMaxHatred, (int)(sector.skillSystem.enemyAggressiveHatredCoefTmp * 50f));
                }

                // 仇恨衰减
                hatred.Fade(minFadeRatio, minOffset);

                // 是否有足够的截击舰
                bool forms1Flag = forms[0].TestUnitCountEnoughInForm(5);
                if (!forms1Flag)
                    forms1Flag = forms[0].UnitCountWithTag(1) + currentReadyLancerCount >= 5;

                if (forms1Flag)
                {
                    if (agg > EAggressiveLevel.Passive)
                    {
                        DysonSphere sphere = gameData.dysonSpheres[starData.index];
                        if (sphere != null)
                        {
                            long gen1, gen2;

                            // 戴森球发电量
                            gen1 = sphere.energyGenCurrentTick_Swarm;
                            gen2 = sphere.energyGenOriginalCurrentTick - sphere.energyGenCurrentTick_Swarm;

                            // Example: mktPower 100000 gives r1 = 0.5 and r2 = 0.25 + 0.5^1.35 ×
                            // 0.5 ≈ 0.446; divided by 3 and multiplied by gap 100, that adds about
                            // 15 threat per call. Above 200000 the growth turns logarithmic, and
                            // gap swings between 80 and 120 with ticks, with a different phase per
                            // hive.
                            long mktPower = gen1 / 120L + gen2 / 50L;

                            // 按发电量累积威胁
                            if (mktPower > 0L)
                            {
                                double r1 = mktPower / 20e4;
                                double r2 = r1 < 1 ? r1 * r1 + Math.Pow(r1, 1.35) * (1 - r1) : Math.Log(r1) + 1;

                                r2 /= 3;

                                double gap = 100 + 20 * Math.Sin(ticks * 0.0005 + (hiveAstroId - 1000000) * 1.91);
                                r2 *= gap;

                                evolve.threat += (int)(r2 + 0.9999);
                                if (evolve.threat > evolve.maxThreat)
                                    evolve.threat = evolve.maxThreat;
                            }
                        }

                        // 按行星工厂规模累积仇恨
                        if (ticks % 60 == 0)
                        {
                            for (int i = 0; i < starData.planetCount; i++)
                            {
                                PlanetData _planet = starData.planets[i];
                                if (_planet != null && _planet.factory != null)
                                {
                                    // Example: a factory with 1000 entities adds 50 hatred to its
                                    // planet every 60 ticks.
                                    int scnt = (_planet.factory.entityCount + 19) / 20;
                                    AddPlanetHatred(_planet.astroId, scnt);
                                }
                            }
                        }
                    }
                }
                else
                {
                    evolve.threat = (int)(evolve.threat * 0.995);
                }

                // 根核心被破坏后威胁衰减
                if (pbuilders[1].instId == 0 || builders.buffer[this.pbuilders[1].instBuilderId].state < 3)
                {
                    evolve.threat = (int)(evolve.threat * 0.85);
                    evolve.threat -= 1000;
                    if (evolve.threat < 0)
                        evolve.threat = 0;
                }


                HatredAstroSanityCheck();

                AssaultingWavesDetermineAI(agg);


            }
        }
        else
        {
            DetermineRealizeCondition();
        }

    }

    /// <summary>
    /// Turns a parked port (1) into a live unit (2) at the given pose and returns its unit id, or 0
    /// if the port holds no parked unit.
    /// </summary>
    public int InitiateUnit(int formId, int portId, Vector3 pos, Quaternion rot, Vector3 vel)
    {
        EnemyFormation form = forms[formId];
        if (form.units[portId] == 1)
        {
            form.units[portId] = 2;

            int prototypeId = PROTO_LANCER - formId;
            int enemyId = sector.CreateEnemyFinal(this, prototypeId, hiveAstroId, portId, pos, rot, vel);

            return sector.enemyPool[enemyId].unitId;
        }
        else
        {
            return 0;
        }
    }

    // 激活编队中的单位
    public int ActivateUnit(int formId, int portId, long gameTick)
    {
        // Works like InitiateUnit but places the unit at its formation slot for the current phase,
        // (star seed + tick) mod 1512000.
        EnemyFormation form = forms[formId];
        if (form.units[portId] == 1)
        {
            form.units[portId] = 2;

            int prototypeId = PROTO_LANCER - formId;
            long tik = (starData.seed + gameTick) % 1512000L;

            int enemyId = sector.CreateEnemyFinal(this, prototypeId, hiveAstroId, portId, (int)tik);

            return sector.enemyPool[enemyId].unitId;
        }
        else
        {
            return 0;
        }
    }


    // 单位回到编队
    public void DeactivateUnit(int unitId)
    {
        // Returns a live unit to its port as parked (1) and removes the enemy; units whose origin
        // is another hive are refused.
        int enemyId = units.buffer[unitId].enemyId;
        if (enemyId == 0)
            return;

        ref EnemyData e = ref sector.enemyPool[enemyId];
        if (e.id != 0 && e.id == enemyId)
        {
            int remPort = e.port;
            int formId = PROTO_LANCER - e.protoId;
            Assert.True(hiveAstroId == e.originAstroId);
            if (hiveAstroId != e.originAstroId)
                return;

            EnemyFormation pform = forms[formId];
            Assert.True(pform.units[remPort] > 1);
            if (pform.units[remPort] > 1)
            {
                pform.units[remPort] = 1;
            }
            sector.RemoveEnemyFinal(enemyId);
        }
    }


    // ---------------------------------------------------- 感知 -----------------------------------------------

    public void SensorLogic(EAggressiveLevel aggressiveLevel)
    {
        // Raises hive hatred for the player (when in space) and for this star's crafts inside the
        // sensor shell, but only above Passive and while the local player is alive. It also marks
        // this hive as the sector's aggressive one while it sees a target locally.
        if (aggressiveLevel < EAggressiveLevel.Passive)
            return;
        
        bool findHatredTar = false;
        float viewRadiusFactor = 1f;
        switch (aggressiveLevel)
        {
            case EAggressiveLevel.Sharp:
                viewRadiusFactor = 1.1f;
                break;
            case EAggressiveLevel.Normal:
                viewRadiusFactor = 1f;
                break;
            default:
                // Rampage falls to the default branch and gets 1.25; Passive and Torpid get 0.8.
                if (aggressiveLevel == EAggressiveLevel.Rampage)
                {
                    viewRadiusFactor = 1.25f;
                }
                else
                {
                    viewRadiusFactor = 0.8f;
                }
                break;
        }
        
        // Example: Normal at rank 127 gives a 16000-unit range on the orbit sphere and a 6000-unit
        // shell; rank 64 gives about 8063.
        float viewRadiusAdj = viewRadiusFactor * SENSOR_FULL_RADIUS * (evolve.rank / 127f);
        float viewRadiusDelta = viewRadiusFactor * SENSOR_THICKNESS;

        VectorLF3 hivePos = sector.astros[hiveAstroId - 1000000].uPos;           // 巢穴位置

        CraftData[] craftPool = sector.craftPool;
        int craftCursor = sector.craftCursor;

        if (local_player_exist_alive && aggressiveLevel > EAggressiveLevel.Passive)
        {
            // 玩家在太空中
            if (GameMain.localPlanet == null)
            {
                player_local_pos = gameData.mainPlayer.uPosition - starData.uPosition;
                double r2 = Math.Sqrt(player_local_pos.x * player_local_pos.x + player_local_pos.y * player_local_pos.y + player_local_pos.z * player_local_pos.z);
                double dr2 = orbitRadius - r2;

                if (dr2 < 0) dr2 = -dr2;

                if (dr2 < viewRadiusDelta)
                {
                    // 投影到巢穴轨道上后与巢穴的距离
                    VectorLF3 primitivePos = player_local_pos * (orbitRadius / r2) + starData.uPosition;

                    double dx = primitivePos.x - hivePos.x;
                    double dy = primitivePos.y - hivePos.y;
                    double dz = primitivePos.z - hivePos.z;
                    double dist = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    // Unless the player already tops the hatred list, the detection range shrinks
                    // to 80%.
                    float convictCoef = (hatred.max.targetType == ETargetType.Player) ? 1f : 0.8f;

                    if (dist < viewRadiusAdj * convictCoef)
                    {
                        // sqrDist01 goes from 3 at the range edge to 18 within 5500 units, and
                        // sqrSensor01 from 0 at the shell edge to 1 within 1500 units of the
                        // orbit. Their product scales maxHatredSpaceTmp.
                        double sqrDist01 = Maths.Clamp01((viewRadiusAdj - dist) / (viewRadiusAdj - 5500f)) * 15.0 + 3.0;
                        double sqrSensor01 = Maths.Clamp01((viewRadiusDelta - dr2) / (viewRadiusDelta - 1500f));
                        double pIncome = sector.skillSystem.maxHatredSpaceTmp * sqrSensor01 * sqrDist01;
                        hatred.HateTarget(ETargetType.Player, 1, (int)((sector.skillSystem.enemyAggressiveHatredCoefTmp) * pIncome), sector.skillSystem.maxHatredSpaceHiveTmp / 10, EHatredOperation.Add);
                        
                        findHatredTar = true;
                    }
                }
            }

            // 飞行器
            for (int i = 1; i < craftCursor; i++)
            {
                ref CraftData craft = ref craftPool[i];
                if (craft.id == i && craft.astroId == starData.astroId && !craft.isInvincible)
                {
                    VectorLF3 epos;
                    sector.TransformFromAstro_ref(craft.astroId, out epos, ref craft.pos);

                    player_local_pos = epos - starData.uPosition;
                    double dist = Math.Sqrt(player_local_pos.x * player_local_pos.x + player_local_pos.y * player_local_pos.y + player_local_pos.z * player_local_pos.z);
                    double dr2 = orbitRadius - dist;

                    if (dr2 < 0) dr2 = -dr2;
                    if (dr2 > viewRadiusDelta) continue;

                    double trigRadius01 = (player_local_pos * (orbitRadius / dist) + starData.uPosition - hivePos).magnitude;
                    if (trigRadius01 < viewRadiusAdj)
                    {
                        double sqrDist01 = Maths.Clamp01((viewRadiusAdj - trigRadius01) / (viewRadiusAdj - 5500f)) * 15.0 + 3.0;
                        double sqrSensor01 = Maths.Clamp01((viewRadiusDelta - dr2) / (viewRadiusDelta - 1500f));
                        // Crafts raise hatred at 60% of the player's rate.
                        double pIncome = sector.skillSystem.maxHatredSpaceTmp * sqrSensor01 * sqrDist01 * 0.6;
                        hatred.HateTarget(ETargetType.Craft, i, (int)(sector.skillSystem.enemyAggressiveHatredCoefTmp * pIncome), sector.skillSystem.maxHatredSpaceHiveTmp / 10, EHatredOperation.Add);

                        findHatredTar = true;
                    }
                }
            }
        }

        SectorModel model = sector.model;
        if (model != null)
        {
            // The non-short-circuit & gives the same result as && here.
            if (isLocal & findHatredTar)
            {
                model.aggressiveHiveAstroId = hiveAstroId;
            }
            else
            {
                if (model.aggressiveHiveAstroId == hiveAstroId)
                {
                    model.aggressiveHiveAstroId = 0;
                }
            }
        }
    }

    // 按仇恨派遣单位攻击目标
    public void UpdateHatred(long gameTick, EAggressiveLevel aggressiveLevel, int hatredTake, int maxDispatch)
    {
        // Once the top hatred reaches hatredTake and its target lies inside the sensor shell,
        // units are sent after it: formation-keeping units first, then newly activated formation
        // ports. Each dispatch takes hatredTake from the top entry and uses up one maxDispatch;
        // planet targets use lancers only.
        ref EnemyUnitComponent[] _buffer = ref units.buffer;
        int _cursor = units.cursor;

        if (hatred.max.value >= hatredTake)
        {
            float viewRadiusFactor = 1f;
            switch (aggressiveLevel)
            {
                case EAggressiveLevel.Sharp:
                    viewRadiusFactor = 1.1f;
                    break;
                case EAggressiveLevel.Normal:
                    viewRadiusFactor = 1f;
                    break;
                default:
                    if (aggressiveLevel == EAggressiveLevel.Rampage)
                        viewRadiusFactor = 1.25f;
                    else
                        viewRadiusFactor = 0.8f;
                    break;
            }
            float viewRadiusAdj = viewRadiusFactor * SENSOR_FULL_RADIUS * (evolve.rank / 127f);
            float viewRadiusDelta = viewRadiusFactor * SENSOR_THICKNESS;

            EnemyUnitComponent.GetTargetPosition_Space(sector, hatred.max.target, out VectorLF3 targetPos, out float _);
            double dr = orbitRadius;

            VectorLF3 mapBias = targetPos - starData.uPosition;
            double gap = Math.Sqrt(mapBias.x * mapBias.x + mapBias.y * mapBias.y + mapBias.z * mapBias.z);
            double dist = orbitRadius - gap;
            if (dist < 0) dist = -dist;

            if (dist > viewRadiusDelta)
                return;

            // The target is projected onto the orbit sphere and measured in the hive frame against
            // the scaled range.
            VectorLF3 relLowPos = mapBias * (dr / gap) + starData.uPosition;
            sector.InverseTransformToAstro_ref(hiveAstroId, ref relLowPos, out relLowPos);

            double dist2 = Math.Sqrt(relLowPos.x * relLowPos.x + relLowPos.y * relLowPos.y + relLowPos.z * relLowPos.z);
            if (dist2 > viewRadiusAdj)
                return;

            // 先派遣已激活的单位
            for (int i = 1; i < _cursor; i++)
            {
                if (maxDispatch > 0 && hatred.max.value >= hatredTake)
                {
                    // 攻击行星时只派遣截击舰
                    if (hatred.max.targetType == ETargetType.Astro && _buffer[i].protoId != PROTO_LANCER)
                        continue;

                    ref EnemyUnitComponent unit = ref _buffer[i];

                    if (unit.id == i && unit.behavior == EEnemyBehavior.KeepForm)
                    {
                        // Each dispatched unit gets exactly hatredTake hatred on the target and
                        // starts seeking its formation; the hive list is re-sorted after each one.
                        unit.hatred.HateTarget(hatred.max.objectType, hatred.max.objectId, hatredTake, hatredTake, EHatredOperation.Set);
                        unit.behavior = EEnemyBehavior.SeekForm;
                        hatred.max.value -= hatredTake;
                        hatred.Arrange();
                        maxDispatch--;
                    }
                    else if (unit.behavior == EEnemyBehavior.Engage && unit.hatred.max.targetType == hatred.max.targetType && unit.hatred.max.objectId == hatred.max.objectId && unit.hatred.max.value < hatredTake)
                    {
                        unit.hatred.max.value = hatredTake;
                    }
                }
                else
                    return;
            }

            // 再从编队中激活单位
            for (int f = 0; f < 3; f++)
            {
                if (hatred.max.targetType == ETargetType.Astro && f != 0)
                    continue;

                int portMax2 = forms[f].portCount;
                for (int i = 1; i <= portMax2; i++)
                {
                    if (forms[f].units[i] == 1)
                    {
                        if (maxDispatch > 0 && hatred.max.value >= hatredTake)
                        {
                            int unitId = ActivateUnit(f, i, gameTick);
                            if (unitId > 0)
                            {
                                ref EnemyUnitComponent unit = ref _buffer[unitId];
                                unit.hatred.HateTarget(hatred.max.objectType, hatred.max.objectId, hatredTake, hatredTake, EHatredOperation.Set);
                                unit.behavior = EEnemyBehavior.SeekForm;
                                hatred.max.value -= hatredTake;
                                hatred.Arrange();
                                maxDispatch--;
                            }
                        }
                        else
                            return;
                    }
                }

            }


        }
    }

    /// <summary>
    /// Counts live units flagged as assaulting, wherever they are.
    /// </summary>
    public int totalAssaultingUnitCount
    {
        get
        {
            int count = 0;
            EnemyData[] enemyPool = sector.enemyPool;
            for (int i = 1; i < units.cursor; i++)
            {
                if (units.buffer[i].id != i || !enemyPool[units.buffer[i].enemyId].isAssaultingUnit)
                    continue;
                count++;
            }
            return count;
        }
    }

    public bool hasAssaultingUnit
    {
        get
        {
            EnemyData[] enemyPool = sector.enemyPool;
            for (int i = 1; i < units.cursor; i++)
            {
                if (units.buffer[i].id != i || !enemyPool[units.buffer[i].enemyId].isAssaultingUnit)
                    continue;
                return true;
            }
            return false;
        }
    }

    public int totalIncomingAssaultingUnitCount
    {
        get
        {
            return currentIncomingAssaultingUnitCount;
        }
    }

    public bool hasIncomingAssaultingUnit
    {
        get
        {
            return currentIncomingAssaultingUnitCount > 0;
        }
    }

    // 威胁值达到上限时发起进攻波
    public void AssaultingWavesDetermineAI(EAggressiveLevel aggressiveLevel)
    {
        // Once threat reaches maxThreat, lancers gather for a wave: it needs lancerCount ready
        // units, or after 180 calls of gathering it attacks with whatever is ready. The target is
        // the first of up to 8 hatred-ranked non-gas planets whose factory has any power consumer
        // or node, or else the player's local planet in this star.
        if (aggressiveLevel <= EAggressiveLevel.Passive)
            return;

        // lancerAssaultCountBase outside 1–1500 is reset to the initial value and then capped at
        // 360.
        if (lancerAssaultCountBase < 1f || lancerAssaultCountBase > 1500f)
            lancerAssaultCountBase = GetLancerAssaultCountInitial(aggressiveLevel);
        if (lancerAssaultCountBase > 360f)
            lancerAssaultCountBase = 360f;

        if (evolve.threat >= evolve.maxThreat)
        {
            evolve.threat = evolve.maxThreat;
            // Full threat starts a 120-tick turbo with no repression.
            turboTicks = 120;
            turboRepress = 0;

            // Rounds down to a multiple of 5, so 17.5 gives 15; a result below 5 is set to 3.
            int lancerCount = (int)(lancerAssaultCountBase / 5f + 0.1f) * 5;
            int otherCount = 0;
            if (lancerCount < 5)
                lancerCount = 3;

            bool prepared = true;
            int remainUnit = lancerCount - currentReadyLancerCount;
            if (remainUnit > 0 && !forms[0].TestUnitCountEnoughInForm(remainUnit))
                prepared = false;

            // 集结超时则以现有单位进攻
            evolve.waveAsmTicks++;
            // Example: still short after 180 calls, with readyCount 8 and a base of 15, the base
            // shrinks to 8 and 8 lancers are sent.
            if (evolve.waveAsmTicks >= 180)
            {
                evolve.threat = 0;
                evolve.threatshr = 0;
                evolve.waveAsmTicks = 0;
                int readyCount = forms[0].UnitCountWithTag(1) + currentReadyLancerCount;
                if (readyCount <= 0)
                {
                    prepared = false;
                }
                else
                {
                    lancerAssaultCountBase = lancerAssaultCountBase < readyCount ? lancerAssaultCountBase : readyCount;
                    lancerCount = (int)lancerAssaultCountBase;
                    prepared = true;
                }
            }

            if (prepared)
            {
                hatredAstros.Sort();
                ref HatredTarget target = ref hatredAstros.max;
                bool targetFound = false;
                int targetAstroId = 0;
                Vector3 assaultPos = Vector3.zero;
                Vector3 maxHatredPos = Vector3.zero;
                for (int k = 0; k < 8; k++)
                {
                    switch (k)
                    {
                        case 0:
                            target = ref hatredAstros.max;
                            break;
                        case 1:
                            target = ref hatredAstros.h1;
                            break;
                        case 2:
                            target = ref hatredAstros.h2;
                            break;
                        case 3:
                            target = ref hatredAstros.h3;
                            break;
                        case 4:
                            target = ref hatredAstros.h4;
                            break;
                        case 5:
                            target = ref hatredAstros.h5;
                            break;
                        case 6:
                            target = ref hatredAstros.h6;
                            break;
                        case 7:
                            target = ref hatredAstros.min;
                            break;
                    }

                    if (!target.isNull)
                    {
                        PlanetData planet = sector.galaxy.PlanetById(target.objectId);
                        if (planet != null && planet.type != EPlanetType.Gas)
                        {
                            PlanetFactory factory = planet.factory;
                            if (factory != null)
                            {
                                PowerSystem powerSystem = factory.powerSystem;
                                int consumerCursor = powerSystem.consumerCursor;
                                int nodeCursor = powerSystem.nodeCursor;
                                PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
                                PowerNodeComponent[] nodePool = powerSystem.nodePool;
                                EntityData[] entityPool = factory.entityPool;
                                TurretComponent[] turretPool = factory.defenseSystem.turrets.buffer;
                                double maxWeight = 0d;
                                Vector3 maxWeightPos = Vector3.zero;
                                bool found;

                                // 按八个象限累积加权位置
                                if (_assaultPosByQuadrant == null)
                                {
                                    _assaultPosByQuadrant = new Vector3[8];
                                }
                                else
                                {
                                    for (int q = 0; q < 8; q++)
                                        _assaultPosByQuadrant[q] = Vector3.zero;
                                }
                                found = false;

                                // 用电设备
                                for (int j = 1; j < consumerCursor; j++)
                                {
                                    ref PowerConsumerComponent consumer = ref consumerPool[j];
                                    if (consumer.id == j)
                                    {
                                        // Weight is 0.01 plus √(energy / 500000), multiplied by 10
                                        // for missile and 100 for plasma turrets. Connected
                                        // weights are summed per octant by coordinate sign; for
                                        // example (+x, −y, +z) is octant 1 + 4 = 5.
                                        double weight = 0.01;
                                        PowerNetwork network = powerSystem.netPool[consumer.networkId];
                                        ref Vector3 plugPos = ref consumer.plugPos;
                                        if (network != null)
                                        {
                                            long energy = network.energyServed / 4L + network.energyCapacity / 80L + (long)(consumer.requiredEnergy * network.consumerRatio);
                                            weight += Math.Sqrt(energy / 500000d);
                                            int turretId = entityPool[consumer.entityId].turretId;
                                            if (turretId > 0)
                                            {
                                                ref TurretComponent turret = ref turretPool[turretId];
                                                if (turret.type == ETurretType.Missile)
                                                    weight *= 10d;
                                                else if (turret.type == ETurretType.Plasma)
                                                    weight *= 100d;
                                            }
                                            int quadrant = (plugPos.x >= 0f ? 1 : 0) + (plugPos.y >= 0f ? 2 : 0) + (plugPos.z >= 0f ? 4 : 0);
                                            _assaultPosByQuadrant[quadrant] += plugPos * (float)weight;
                                        }
                                        if (weight > maxWeight)
                                        {
                                            maxWeight = weight;
                                            maxWeightPos = plugPos;
                                            found = true;
                                        }
                                    }
                                }

                                // 电力节点
                                for (int j = 1; j < nodeCursor; j++)
                                {
                                    ref PowerNodeComponent node = ref nodePool[j];
                                    if (node.id == j)
                                    {
                                        double weight = 0.01;
                                        PowerNetwork network = powerSystem.netPool[node.networkId];
                                        ref Vector3 powerPoint = ref node.powerPoint;
                                        if (network != null)
                                        {
                                            int genId = entityPool[node.entityId].powerGenId;
                                            long genEnergy = genId > 0 ? powerSystem.genPool[genId].generateCurrentTick : 0L;
                                            // Node energy also counts idle draw and a twentieth of
                                            // any generator output, and the total is halved.
                                            long energy = (network.energyServed / 4L + network.energyCapacity / 80L + node.idleEnergyPerTick / 2 + genEnergy / 20L) / 2L;
                                            weight += Math.Sqrt(energy / 500000d);
                                            int quadrant = (powerPoint.x >= 0f ? 1 : 0) + (powerPoint.y >= 0f ? 2 : 0) + (powerPoint.z >= 0f ? 4 : 0);
                                            _assaultPosByQuadrant[quadrant] += node.powerPoint * (float)weight;
                                        }
                                        if (weight > maxWeight)
                                        {
                                            maxWeight = weight;
                                            maxWeightPos = node.powerPoint;
                                            found = true;
                                        }
                                    }
                                }

                                // assaultPos becomes the heaviest octant's weighted sum and
                                // maxHatredPos the single heaviest point. Any live consumer or
                                // node counts as found, even an unconnected one with weight 0.01.
                                if (found)
                                {
                                    targetFound = true;
                                    targetAstroId = target.objectId;
                                    float maxMagnitude = 0f;
                                    for (int q = 0; q < 8; q++)
                                    {
                                        float magnitude = _assaultPosByQuadrant[q].magnitude;
                                        if (magnitude > maxMagnitude)
                                        {
                                            maxMagnitude = magnitude;
                                            assaultPos = _assaultPosByQuadrant[q];
                                        }
                                    }
                                    maxHatredPos = maxWeightPos;
                                    break;
                                }
                            }
                        }
                    }
                }

                // 没有找到目标时以玩家所在行星为目标
                if (!targetFound && gameData.localPlanet != null && gameData.localPlanet.type != EPlanetType.Gas && gameData.localPlanet.star == starData)
                {
                    targetFound = true;
                    targetAstroId = gameData.localPlanet.astroId;
                    assaultPos = maxHatredPos = sector.skillSystem.playerSkillTargetL;
                }

                if (targetFound)
                {
                    // Example: maxThreat 10000 with 15 lancers gives unitThreat 666 × 4 / 5 = 532
                    // and threatRemain 2020; in the first three waves unitThreat is 1. Threat ends
                    // at 0 and maxThreat is recomputed for the new wave count.
                    int unitThreat = evolve.maxThreat / (lancerCount + otherCount) * 4 / 5;
                    if (evolve.waves < 3)
                        unitThreat = 1;
                    int threatRemain = evolve.maxThreat - unitThreat * (lancerCount + otherCount);
                    evolve.threat -= threatRemain;

                    LaunchLancerAssault(aggressiveLevel, assaultPos, maxHatredPos, targetAstroId, lancerCount, unitThreat);

                    evolve.threat = 0;
                    evolve.threatshr = 0;
                    evolve.maxThreat = EvolveData.GetSpaceThreatMaxByWaves(evolve.waves, aggressiveLevel);
                    lancerAssaultCountBase += GetLancerAssaultCountIncrement(aggressiveLevel);
                }
            }
        }
        else
        {
            evolve.waveAsmTicks = 0;
        }
    }

    public void AddPlanetHatred(int planetAstroId, int hatred)
    {
        hatredAstros.HateTarget(ETargetType.Astro, planetAstroId, hatred, 1000000000, EHatredOperation.Add);
    }

    public void LaunchLancerAssault(EAggressiveLevel aggressiveLevel, Vector3 tarPos, Vector3 maxHatredPos, int targetAstroId, int unitCount0, int unitThreat)
    {
        // Sends up to unitCount0 lancers: formation-keeping lancers first, then parked ports of
        // form 0. Every fifth one leads a squad and draws its aim point near maxHatredPos; each
        // one carries unitThreat, which is subtracted from threat.
        long gameTick = GameMain.gameTick;
        tarPos = tarPos.normalized;

        ref EnemyData[] enemyPool = ref sector.enemyPool;

        int dcnt = 0;   // 已派出的战机数量
        VectorLF3 tempLDelta = VectorLF3.zero;
        Vector3 tempUDelta = Vector3.zero;
        Vector3 pptarPos = Vector3.zero;


        int prid = 0;
        EnemyUnitComponent[] _buffer = units.buffer;
        int _cursor = units.cursor;
        for (int id = 1; id < _cursor; id++)    // 先派遣已激活的待机截击舰
        {
            if (dcnt >= unitCount0) break;
            ref EnemyUnitComponent unit = ref _buffer[id];
            if (unit.id == id && unit.protoId == PROTO_LANCER && unit.behavior == EEnemyBehavior.KeepForm)
            {
                // 每5个单位一个小队，由第一个单位领队
                unit.baseId = dcnt % 5;
                if (unit.baseId == 0)
                {
                    pptarPos = maxHatredPos + 50f * UnityEngine.Random.insideUnitSphere;
                    pptarPos = pptarPos.normalized;
                    prid = unit.enemyId;
                    unit.baseEnemyId = 0;
                }
                else
                {
                    unit.baseEnemyId = prid;
                }

                ref EnemyData enemy = ref enemyPool[unit.enemyId];
                unit.assaults.OrderTarget(tarPos, targetAstroId);

                unit.assaults.OrderTarget(pptarPos, targetAstroId);
                unit.OrbitTargetSimpleCircle(0, 5400, 1f, ref tempLDelta, ref tempUDelta);
                unit.repulsion = tempUDelta.normalized;
                unit.assaults.threatCarry += unitThreat;
                unit.behavior = EEnemyBehavior.SeekTarget;
                // Legions of 35 start 900 ticks apart: units 0–34 at 0, units 35–69 at −900.
                unit.stateTick = -dcnt / kLancerPerLegion * 15 * 60;   // 分批出发
                
                enemy.isAssaultingUnit = true;       // 标记为进攻单位
                if (enemy.port > 0)
                    forms[0].units[(int)enemy.port] = 3;

                evolve.threat -= unitThreat;
                dcnt++;
            }
        }

        // 激活编队中的战机
        int portCount1 = forms[0].portCount;
        for (int i0 = 1; i0 <= portCount1; i0++)
        {
            if (dcnt >= unitCount0) break;
            if (forms[0].units[i0] == 1)
            {
                int unitId = ActivateUnit(0, i0, gameTick);
                if (unitId > 0)
                {
                    ref EnemyUnitComponent unit = ref units.buffer[unitId];

                    unit.baseId = dcnt % 5;
                    if (unit.baseId == 0)
                    {
                        pptarPos = maxHatredPos + 50f * UnityEngine.Random.insideUnitSphere;
                        pptarPos = pptarPos.normalized;
                        prid = unit.enemyId;
                        unit.baseEnemyId = 0;
                    }
                    else
                    {
                        unit.baseEnemyId = prid;
                    }

                    unit.assaults.OrderTarget(tarPos, targetAstroId);
                    unit.assaults.OrderTarget(pptarPos, targetAstroId);
                    unit.OrbitTargetSimpleCircle(0, 5400, 1f, ref tempLDelta, ref tempUDelta);
                    unit.repulsion = tempUDelta.normalized;

                    unit.assaults.threatCarry += unitThreat;
                    unit.behavior = EEnemyBehavior.SeekTarget;
                    unit.stateTick = -dcnt / kLancerPerLegion * 15 * 60;

                    enemyPool[unit.enemyId].isAssaultingUnit = true;
                    forms[0].units[i0] = 3;

                    evolve.threat -= unitThreat;
                    dcnt++;
                }
            }
        }

        // 威胁值矫正
        evolve.waves++;
        if (evolve.threat < 0)
        {
            evolve.threat = 0;
            evolve.threatshr = 0;
        }

        if (dcnt > 0)
        {
            evolve.waveTicks = 1;
            evolve.waveAsmTicks = 0;
        }
    }

    // 按进攻等级确定初始进攻数量
    public float GetLancerAssaultCountInitial(EAggressiveLevel agglv)
    {
        // Rampage 15, Sharp 10, Normal 5, Torpid 2.5. Passive and Dummy get 0, which
        // AssaultingWavesDetermineAI never uses because it returns at Passive and below.
        switch (agglv)
        {
            case EAggressiveLevel.Rampage:
                return 5 * 3f;
            case EAggressiveLevel.Sharp:
                return 5 * 2f;
            case EAggressiveLevel.Normal:
                return 5 * 1f;
            case EAggressiveLevel.Torpid:
                return 5 / 2f;
            default:
                return 0;
        }
    }

    public float GetLancerAssaultCountIncrement(EAggressiveLevel agglv)
    {
        // Per wave, the base grows by 5 on Rampage, 2.5 on Sharp, about 1.67 on Normal and 1.25 on
        // Torpid.
        switch (agglv)
        {
            case EAggressiveLevel.Rampage:
                return 5 * 1f;
            case EAggressiveLevel.Sharp:
                return 5 / 2f;
            case EAggressiveLevel.Normal:
                return 5 / 3f;
            case EAggressiveLevel.Torpid:
                return 5 / 4f;
            default:
                return 0;
        }
    }


    /// <summary>
    /// Wakes the whole hive at the current game tick.
    /// </summary>
    public void UnderAttack()
    {
        ActiveAllUnit(GameMain.gameTick);
    }

    /// <summary>
    /// Gives units already keeping formation a 600-tick timer, and activates every parked port into
    /// KeepForm with the same timer; kMatterStatPeriod serves as that duration.
    /// </summary>
    public void ActiveAllUnit(long gameTick)
    {
        if (!realized)
            return;

        // 已激活的待机单位
        {
            int _cursor = units.cursor;
            for (int i = 1; i < _cursor; i++)
            {
                if (units.buffer[i].behavior == EEnemyBehavior.KeepForm)
                {
                    units.buffer[i].stateTick = kMatterStatPeriod;
                }
            }
        }

        // 激活编队中的全部战机
        int _formCursor = forms.Length;
        for (int f = 0; f < _formCursor; f++)
        {
            EnemyFormation form = forms[f];

            int portCnt = form.portCount;
            for (int i0 = 1; i0 <= portCnt; i0++)
            {
                if (form.units[i0] == 1)
                {
                    int unitId = ActivateUnit(f, i0, gameTick);
                    if (unitId > 0)
                    {
                        ref EnemyUnitComponent unit = ref units.buffer[unitId];
                        unit.behavior = EEnemyBehavior.KeepForm;
                        unit.stateTick = kMatterStatPeriod;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activates only parked ports whose formation position lies within radius of the attack centre
    /// in the hive frame; a scratch EnemyData computes that position for the current phase.
    /// </summary>
    public void UnderAttack(ref VectorLF3 centerUPos, float radius)
    {
        if (!realized)
            return;

        VectorLF3 centerPos;

        // 转换到巢穴坐标系
        sector.InverseTransformToAstro_ref(hiveAstroId, ref centerUPos, out centerPos);

        EnemyData enemy = new EnemyData();
        long gameTick = (GameMain.gameTick);
        long tik = (starData.seed + gameTick) % 1512000L;
        VectorLF3 pos = VectorLF3.zero;
        Vector3 vel = Vector3.zero;
        Quaternion rot = Quaternion.identity;

        // 激活范围内的编队战机
        for (int fidx = 0; fidx < forms.Length; fidx++)
        {
            EnemyFormation form = forms[fidx];

            int portCnt = form.portCount;
            for (int i0 = 1; i0 <= portCnt; i0++)
            {
                if (form.units[i0] == 1)
                {
                    enemy.protoId = (short)(PROTO_LANCER - fidx);
                    enemy.port = (short)i0;
                    enemy.owner = (short)(hiveAstroId - 1000000);
                    enemy.Formation((int)tik, (float)orbitRadius, ref pos, ref rot, ref vel);

                    double sqrDist = (centerPos.x - pos.x) * (centerPos.x - pos.x) +
                        (centerPos.y - pos.y) * (centerPos.y - pos.y) +
                        (centerPos.z - pos.z) * (centerPos.z - pos.z);

                    if (sqrDist > radius * radius)
                        continue;

                    int unitId = ActivateUnit(fidx, i0, gameTick);
                    if (unitId > 0)
                    {
                        ref EnemyUnitComponent unit = ref units.buffer[unitId];
                        unit.behavior = EEnemyBehavior.KeepForm;
                        unit.stateTick = kMatterStatPeriod;
                    }
                }
            }
        }
    }


    // 清理不属于本恒星系的行星仇恨目标
    public void HatredAstroSanityCheck()
    {
        // Checks the eight hatred slots in the order AssaultingWavesDetermineAI reads them, and
        // clears any that names a planet of another star.
        ref HatredTarget temp = ref hatredAstros.max;

        for (int i = 0; i < 8; i++)
        {
           switch (i)
            {
                case 0:
                    temp = ref hatredAstros.max;
                    break;
                case 1:
                    temp = ref hatredAstros.h1;
                    break;
                case 2:
                    temp = ref hatredAstros.h2;
                    break;
                case 3:
                    temp = ref hatredAstros.h3;
                    break;
                case 4:
                    temp = ref hatredAstros.h4;
                    break;
                case 5:
                    temp = ref hatredAstros.h5;
                    break;
                case 6:
                    temp = ref hatredAstros.h6;
                    break;
                default:
                    temp = ref hatredAstros.min;
                    break;
            }

            if (!temp.isNull && (temp.objectId / 100) * 100 != starData.astroId)     // 恒星系Id = 行星Id / 100 * 100
            {
                Debug.LogWarning($"Incorrect hive hatred astroId! Hive: {hiveAstroId}, Hive Star: {starData.astroId} Astro: {temp.objectId}");
                temp.SetNull();
            }
            
        }
    }

}
