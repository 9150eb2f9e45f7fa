using UnityEngine;

/// <summary>
/// What a model's prefab is made of: which components a building of it has and their settings,
/// read once from the prefab's Desc parts when the model table loads. Models without a prefab
/// share <see cref="none"/>.
/// </summary>
public class PrefabDesc
{
	/// <summary>
	/// Shared by every model without a prefab, so its fields must never be written. Its hasObject
	/// stays false.
	/// </summary>
	public static PrefabDesc none = new PrefabDesc();

	public Pose[] addonAreaColPoses;

	public Pose[] addonAreaPoses;

	public Vector3[] addonAreaSize;

	public EAddonType addonType;

	public bool allowBuildInWater;

	public float AmmoMoveAcc;

	public float AmmoTurnAcc;

	public float anim_prepare_length;

	public float anim_working_length;

	public ERecipeType assemblerRecipeType;

	public int assemblerSpeed;

	public float audioDoppler;

	public float audioFalloff;

	public int audioLogic;

	public float audioPitch;

	public int audioProtoId0;

	public int audioProtoId1;

	public int audioProtoId2;

	public float audioRadius0;

	public float audioRadius1;

	public float audioVolume;

	public int batchCapacity;

	public float battleBasePickRange;

	public float beaconSignalRadius;

	public int beltSpeed;

	public ColliderData buildCollider;

	public ColliderData[] buildColliders;

	public int castShadow;

	public GameObject colliderPrefab;

	public ColliderData[] colliders;

	public int combatModuleFleetProtoId;

	public Transform[] combatModuleFleetTrans;

	public int constructionDroneCount;

	public Vector3 constructionDroneEjectPos;

	public float constructionRange;

	public float cullingHeight;

	public int dfReplicatorProductId;

	public Vector3 dfReplicatorProductInitialPos;

	public Quaternion dfReplicatorProductInitialRot;

	public int dfReplicatorProductInitialTick;

	public Vector3 dfReplicatorProductInitialVel;

	public int dfReplicatorProductSpEnergy;

	public int dfReplicatorProductSpMatter;

	public int dfReplicatorProductSpMax;

	public int dfReplicatorTurboSpeed;

	public int dfReplicatorUnitSupply;

	public int dfsCoreBuildRelaySpEnergy;

	public int dfsCoreBuildRelaySpMatter;

	public int dfsCoreBuildRelaySpMax;

	public int dfsCoreBuildTinderSpEnergy;

	public int dfsCoreBuildTinderSpMatter;

	public int dfsCoreBuildTinderSpMax;

	public int dfsCoreBuildTinderTriggerKeyTick;

	public int dfsCoreBuildTinderTriggerMinTick;

	public float dfsCoreBuildTinderTriggerProbability;

	public int dfTurretAttackDamage;

	public int dfTurretAttackDamageInc;

	public int dfTurretAttackEnergy;

	public int dfTurretAttackHeat;

	public int dfTurretAttackInterval;

	public float dfTurretAttackRange;

	public int dfTurretColdSpeed;

	public int dfTurretColdSpeedInc;

	public float dfTurretMuzzleY;

	public float dfTurretRangeInc;

	public float dfTurretSensorRange;

	public EDFTurretType dfTurretType;

	public bool disableStarmapCulling;

	public bool dragBuild;

	public Vector2 dragBuildDist;

	public int ejectorBulletId;

	public int ejectorChargeFrame;

	public int ejectorColdFrame;

	public float ejectorMuzzleY;

	public float ejectorPivotY;

	public int emptyId;

	public int enemyGenEnergy;

	public int enemyGenMatter;

	public int enemyIdleEnergy;

	public int enemyMaxEnergy;

	public int enemyMaxMatter;

	public int enemyMinEnergy;

	public int enemyMinMatter;

	public int enemyProtoId;

	public int enemySpEnergy;

	public int enemySpMatter;

	public int enemySpMax;

	public int enemyWorkEnergy;

	public long exchangeEnergyPerTick;

	public int fleetMaxActiveArea;

	public int fleetMaxAssembleCount;

	public float fleetMaxMovementAcceleration;

	public float fleetMaxMovementSpeed;

	public float fleetMaxRotateAcceleration;

	public FleetPortDesc[] fleetPorts;

	public float fleetSensorRange;

	public int fluidStorageCount;

	public int fracFluidInputMax;

	public int fracFluidOutputMax;

	public int fracProductOutputMax;

	public int fuelMask;

	public int fullId;

	public bool gammaRayReceiver;

	public long genEnergyPerTick;

	public bool geothermal;

	public bool hasAudio;

	public bool hasBuildCollider;

	public bool hasObject;

	public long idleEnergyPerTick;

	public int incCapacity;

	public int[] incItemId;

	public long inputEnergyPerTick;

	public bool inserterCanStack;

	public int inserterDelay;

	public int inserterStackSize;

	public int inserterSTT;

	public bool isAccumulator;

	public bool isAssembler;

	public bool isBattleBase;

	public bool isBeacon;

	public bool isBelt;

	public bool isCollectStation;

	public bool isCombatModule;

	public bool isConstructionModule;

	public bool isCraftUnit;

	public bool isDFGroundReplicator;

	public bool isDFGroundTurret;

	public bool isDFRelay;

	public bool isDFSpaceConnector;

	public bool isDFSpaceConnectorVertical;

	public bool isDFSpaceCore;

	public bool isDFSpaceGammaReceiver;

	public bool isDFSpaceNode;

	public bool isDFSpaceReplicator;

	public bool isDFSpaceTurret;

	public bool isDFTinder;

	public bool isDispenser;

	public int dispenserMaxCourierCount;

	public long dispenserMaxEnergyAcc;

	public bool isEjector;

	public bool isEnemyBuilder;

	public bool isEnemyUnit;

	public bool isFieldGenerator;

	public bool isFractionator;

	public bool isInserter;

	public bool isLab;

	public bool isMonitor;

	public bool isPiler;

	public bool isPowerCharger;

	public bool isPowerConsumer;

	public bool isPowerExchanger;

	public bool isPowerGen;

	public bool isPowerNode;

	public bool isRuin;

	public bool isSilo;

	public bool isSpeaker;

	public bool isSplitter;

	public bool isSpraycoster;

	public bool isStation;

	public bool isStellarStation;

	public bool isStorage;

	public bool isTank;

	public bool isTurret;

	public bool isVeinCollector;

	public int labAssembleSpeed;

	public float landOffset;

	public Vector3[] landPoints;

	public Vector3 lapJoint;

	public int lodCount;

	public float[] lodDistances;

	public Material[][] lodMaterials;

	public Mesh[] lodMeshes;

	public VertaBuffer[] lodVertas;

	public Material[] materials;

	public long maxAcuEnergy;

	public long maxExcEnergy;

	public Mesh mesh;

	public Mesh meshCollider;

	public Mesh[] meshes;

	public int minerPeriod;

	public EMinerType minerType;

	public int minimapType;

	public int modelIndex;

	public int monitorCargoFilter;

	public int monitorFailColorId;

	public int monitorMode;

	public int monitorOffset;

	public int monitorPassColorId;

	public int monitorPassOperator;

	public int monitorPeriodTickCount;

	public int monitorSignalId;

	public int monitorSpawnOperator;

	public int monitorSystemWarningMode;

	public int monitorTargetCargoBytes;

	public bool multiLevel;

	public bool multiLevelAllowPortsOrSlots;

	public bool multiLevelAllowRotate;

	public int[] multiLevelAlternativeIds;

	public bool[] multiLevelAlternativeYawTransposes;

	public bool needBuildInWaterTech;

	public bool oilMiner;

	public long outputEnergyPerTick;

	public bool photovoltaic;

	public Mesh physCollider;

	public Pose[] portPoses;

	public int powerCatalystId;

	public float powerConnectDistance;

	public float powerCoverRadius;

	public Vector3 powerPoint;

	public long powerProductHeat;

	public int powerProductId;

	public GameObject prefab;

	public int recvShadow;

	public float roughHeight;

	public float roughWidth;

	public int ruinOriginModelId;

	public float selectDistance;

	public Vector3 selectSize;

	public float signHeight;

	public float signSize;

	public int siloBulletId;

	public int siloChargeFrame;

	public int siloColdFrame;

	public Pose[] slotPoses;

	public float speakerLength;

	public int speakerPitch;

	public bool speakerRepeat;

	public int speakerTone;

	public int speakerVolume;

	public Material starmapMaterial;

	public Mesh starmapMesh;

	public VertaBuffer starmapVerta;

	public int startInstCapacity;

	public double stationCollectSpeed;

	public int stationMaxDroneCount;

	public int stationMaxItemCount;

	public int stationMaxShipCount;

	public int storageCol;

	public int storageRow;

	public int subId;

	public float turretAimSpeed;

	public float turretAngleAcc;

	public float turretDamageScale;

	public Vector3 turretDefaultDir;

	public float turretMaxAttackRange;

	public float turretMinAttackRange;

	public int turretMuzzleCount;

	public int turretMuzzleInterval;

	public float turretMuzzleY;

	public float turretPitchDownMax;

	public float turretPitchUpMax;

	public int turretROF;

	public int turretRoundInterval;

	public float turretSpaceAttackRange;

	public ETurretType turretType;

	public float turretUniformAngleSpeed;

	public VSLayerMask turretVSCaps;

	public float unitAssaultArriveRange;

	public int unitAttackDamage0;

	public int unitAttackDamage1;

	public int unitAttackDamage2;

	public int unitAttackDamageInc0;

	public int unitAttackDamageInc1;

	public int unitAttackDamageInc2;

	public int unitAttackHeat0;

	public int unitAttackHeat1;

	public int unitAttackHeat2;

	public int unitAttackInterval0;

	public int unitAttackInterval1;

	public int unitAttackInterval2;

	public float unitAttackRange0;

	public float unitAttackRange1;

	public float unitAttackRange2;

	public int unitColdSpeed;

	public int unitColdSpeedInc;

	public float unitEngageArriveRange;

	public float unitMarchMovementSpeed;

	public float unitMaxMovementAcceleration;

	public float unitMaxMovementSpeed;

	public float unitSensorRange;

	public long useFuelPerTick;

	public bool veinMiner;

	public Vector3[] waterPoints;

	public int[] waterTypes;

	public bool windForcedPower;

	public long workEnergyPerTick;

	public WreckageFragment[][] wreckageFragments;

	public WreckageHandler wreckagePrefab;

	public WreckageHandler[] wreckagePrefabs;

	public PrefabDesc()
	{
	}

	/// <summary>
	/// The prefab must not be null, since ReadPrefab reads from it at once.
	/// </summary>
	public PrefabDesc(int _modelIndex, GameObject _prefab)
	{
		this.modelIndex = _modelIndex;
		this.prefab = _prefab;
		this.ReadPrefab();
	}

	/// <summary>
	/// The collider prefab is set before ReadPrefab, which then reads colliders from it instead of
	/// from the prefab.
	/// </summary>
	public PrefabDesc(int _modelIndex, GameObject _prefab, GameObject _colliderPrefab)
	{
		this.modelIndex = _modelIndex;
		this.prefab = _prefab;
		this.colliderPrefab = _colliderPrefab;
		this.ReadPrefab();
	}

	/// <summary>
	/// Each Desc part found on the prefab or its children turns on its family of fields.
	/// </summary>
	private void ReadPrefab()
	{
		// Every desc built from a prefab counts as having an object, even one without a mesh.
		this.hasObject = true;
		// Passing true includes inactive children. Each lookup takes the first match, the prefab
		// itself included.
		MeshFilter meshFilter = this.prefab.GetComponentInChildren<MeshFilter>(true);
		MeshRenderer meshRenderer = this.prefab.GetComponentInChildren<MeshRenderer>(true);
		// Without a mesh, the mesh, materials and level-of-detail arrays stay null and lodCount
		// stays 0. A missing renderer gives an empty materials array rather than null.
		if (meshFilter != null && meshFilter.sharedMesh != null)
		{
			this.mesh = meshFilter.sharedMesh;
			this.materials = (meshRenderer != null) ? meshRenderer.sharedMaterials : new Material[0];
			this.meshes = new Mesh[] { this.mesh };
			// One level of detail is built from the single mesh, and its verta slot is left at its
			// default.
			this.lodCount = 1;
			this.lodMeshes = new Mesh[] { this.mesh };
			this.lodMaterials = new Material[][] { this.materials };
			this.lodVertas = new VertaBuffer[1];
		}
		// How many instances its renderers start with and draw per batch, and where its levels of detail change.
		LODModelDesc lodDesc = this.prefab.GetComponentInChildren<LODModelDesc>(true);
		// Without an LODModelDesc, the capacities, distances and culling height stay zero or null.
		if (lodDesc != null)
		{
			this.startInstCapacity = lodDesc.startInstCapacity;
			this.batchCapacity = lodDesc.batchCapacity;
			// The desc's array itself is kept, not a copy, so a change to one shows in the other.
			this.lodDistances = lodDesc.lodDistances;
			this.cullingHeight = lodDesc.cullingHeight;
		}
		AssemblerDesc assembler = this.prefab.GetComponentInChildren<AssemblerDesc>(true);
		if (assembler != null)
		{
			this.isAssembler = true;
			this.assemblerRecipeType = assembler.recipeType;
			// Speed is kept in ten-thousandths: a speedf of 1.5 gives 15000.
			this.assemblerSpeed = Mathf.RoundToInt(assembler.speedf * 10000f);
		}
		MinerDesc miner = this.prefab.GetComponentInChildren<MinerDesc>(true);
		if (miner != null)
		{
			this.minerType = miner.minerType;
			// A periodf of 0.5 gives 300000. Rounding goes to the nearest whole number, with
			// halves going to even.
			this.minerPeriod = Mathf.RoundToInt(miner.periodf * 600000f);
		}
		PowerDesc power = this.prefab.GetComponentInChildren<PowerDesc>(true);
		if (power != null)
		{
			this.isPowerNode = power.node;
			this.powerConnectDistance = power.connectDistance;
			this.powerCoverRadius = power.coverRadius;
			this.isPowerGen = power.generator;
			this.photovoltaic = power.photovoltaic;
			this.windForcedPower = power.wind;
			this.gammaRayReceiver = power.gamma;
			this.geothermal = power.geothermal;
			this.genEnergyPerTick = power.genEnergyPerTick;
			this.useFuelPerTick = power.useFuelPerTick;
			this.fuelMask = power.fuelMask;
			this.powerCatalystId = power.catalystId;
			this.powerProductId = power.productId;
			this.powerProductHeat = power.productHeat;
			this.isAccumulator = power.accumulator;
			this.inputEnergyPerTick = power.inputEnergyPerTick;
			this.outputEnergyPerTick = power.outputEnergyPerTick;
			this.maxAcuEnergy = power.maxAcuEnergy;
			this.isPowerExchanger = power.exchanger;
			this.exchangeEnergyPerTick = power.exchangeEnergyPerTick;
			this.emptyId = power.emptyId;
			this.fullId = power.fullId;
			// An exchanger's pool holds one cell: the energy of its full item.
			ItemProto fullCell = power.exchanger ? LDB.items.Select(power.fullId) : null;
			// Zero when the building is not an exchanger or when no item comes back for its full
			// id.
			this.maxExcEnergy = (fullCell != null) ? fullCell.HeatValue : 0L;
			this.isPowerConsumer = power.consumer;
			this.isPowerCharger = power.charger;
			this.workEnergyPerTick = power.workEnergyPerTick;
			this.idleEnergyPerTick = power.idleEnergyPerTick;
			this.powerPoint = power.powerPoint;
		}
		this.ReadColliders();
		// Placement rules; a building without them has no land or water points to test.
		BuildConditionConfig condition = this.prefab.GetComponentInChildren<BuildConditionConfig>(true);
		// These three never end up null: a missing config or array gives an empty one.
		this.landPoints = (condition != null && condition.landPoints != null) ? condition.landPoints : new Vector3[0];
		this.waterPoints = (condition != null && condition.waterPoints != null) ? condition.waterPoints : new Vector3[0];
		this.waterTypes = (condition != null && condition.waterTypes != null) ? condition.waterTypes : new int[0];
		this.multiLevelAlternativeIds = (condition != null) ? condition.multiLevelAlternativeIds : new int[0];
		this.multiLevelAlternativeYawTransposes = (condition != null) ? condition.multiLevelAlternativeYawTransposes : new bool[0];
		// Without a config, the flags stay false and landOffset, lapJoint and the drag distance
		// stay zero.
		if (condition != null)
		{
			this.landOffset = condition.landOffset;
			this.allowBuildInWater = condition.allowBuildInWater;
			this.needBuildInWaterTech = condition.needBuildInWaterTech;
			this.multiLevel = condition.multiLevel;
			this.multiLevelAllowPortsOrSlots = condition.multiLevelAllowInserter;
			this.multiLevelAllowRotate = condition.multiLevelAllowRotate;
			this.addonType = condition.addonType;
			this.lapJoint = condition.lapJoint;
			this.veinMiner = condition.veinMiner;
			this.oilMiner = condition.oilMiner;
			this.dragBuild = condition.dragBuild;
			this.dragBuildDist = condition.dragBuildDistOverride;
		}
		// Where belts join (the config's slots) and where inserters reach (its insert points), as poses in the building's frame.
		Transform root = this.prefab.transform;
		// Turns world marks into the root's frame: with an unrotated, unscaled root at (8,0,5), a
		// mark at (10,0,5) becomes (2,0,0). Null marks give an empty array.
		Pose[] PosesOf(Transform[] marks)
		{
			Pose[] poses = new Pose[(marks != null) ? marks.Length : 0];
			for (int i = 0; i < poses.Length; i++)
			{
				poses[i] = new Pose(root.InverseTransformPoint(marks[i].position), Quaternion.Inverse(root.rotation) * marks[i].rotation);
			}
			return poses;
		}
		SlotConfig slots = this.prefab.GetComponentInChildren<SlotConfig>(true);
		this.portPoses = PosesOf((slots != null) ? slots.slotPoses : null);
		this.slotPoses = PosesOf((slots != null) ? slots.insertPoses : null);
		this.addonAreaColPoses = PosesOf((slots != null) ? slots.addonAreaCol : null);
		// An addon area's belt lies at its center, along its mark; the mark's scale is the box the area covers, kept as half extents.
		this.addonAreaPoses = new Pose[this.addonAreaColPoses.Length];
		this.addonAreaSize = new Vector3[this.addonAreaColPoses.Length];
		for (int i = 0; i < this.addonAreaColPoses.Length; i++)
		{
			// The center is taken as stored, not moved into the root's frame as the rotation is.
			this.addonAreaPoses[i] = new Pose(slots.addonAreaCenter[i], this.addonAreaColPoses[i].rotation);
			// A mark scaled (4,1,2) gives half extents of (2,0.5,1).
			this.addonAreaSize[i] = slots.addonAreaCol[i].localScale * 0.5f;
		}
		// Defaults without a SlotConfig are a 1 by 1 by 1 select box, a select distance of 34, a
		// sign height of 3 and a sign size of 2.
		this.selectSize = (slots != null) ? slots.selectSize : Vector3.one;
		this.selectDistance = (slots != null) ? slots.selectDistance : 34f;
		this.signHeight = (slots != null) ? slots.signHeight : 3f;
		this.signSize = (slots != null) ? slots.signSize : 2f;
		BeltDesc belt = this.prefab.GetComponentInChildren<BeltDesc>(true);
		if (belt != null)
		{
			this.isBelt = true;
			this.beltSpeed = belt.speed;
		}
		InserterDesc inserter = this.prefab.GetComponentInChildren<InserterDesc>(true);
		if (inserter != null)
		{
			this.isInserter = true;
			// Both times use the same scale as the miner period: an sttf of 0.1 gives 60000.
			this.inserterSTT = Mathf.RoundToInt(inserter.sttf * 600000f);
			this.inserterDelay = Mathf.RoundToInt(inserter.delayf * 600000f);
			this.inserterCanStack = inserter.canStack;
			this.inserterStackSize = inserter.stackSize;
		}
		LabDesc lab = this.prefab.GetComponentInChildren<LabDesc>(true);
		if (lab != null)
		{
			this.isLab = true;
			// Uses the same ten-thousandths as the assembler: a speedf of 2 gives 20000.
			this.labAssembleSpeed = Mathf.RoundToInt(lab.speedf * 10000f);
		}
		StorageDesc storage = this.prefab.GetComponentInChildren<StorageDesc>(true);
		if (storage != null)
		{
			this.isStorage = true;
			this.storageCol = storage.colCount;
			this.storageRow = storage.rowCount;
		}
		StationDesc station = this.prefab.GetComponentInChildren<StationDesc>(true);
		if (station != null)
		{
			this.isStation = true;
			this.isStellarStation = station.isStellar;
			this.isCollectStation = station.isCollector;
			this.isVeinCollector = station.isVeinCollector;
			this.stationMaxItemCount = station.maxItemCount;
			this.stationMaxDroneCount = station.maxDroneCount;
			this.stationMaxShipCount = station.maxShipCount;
			this.stationCollectSpeed = station.collectSpeed;
		}
		// Splitters and pilers carry no settings here, only the flag.
		this.isSplitter = this.prefab.GetComponentInChildren<SplitterDesc>(true) != null;
		this.isPiler = this.prefab.GetComponentInChildren<PilerDesc>(true) != null;
		EjectorDesc ejector = this.prefab.GetComponentInChildren<EjectorDesc>(true);
		if (ejector != null)
		{
			this.isEjector = true;
			this.ejectorBulletId = ejector.bulletProtoId;
			this.ejectorPivotY = ejector.pivotY;
			this.ejectorMuzzleY = ejector.muzzleY;
			this.ejectorChargeFrame = ejector.chargeFrame;
			this.ejectorColdFrame = ejector.coldFrame;
		}
		MonitorDesc monitor = this.prefab.GetComponentInChildren<MonitorDesc>(true);
		if (monitor != null)
		{
			this.isMonitor = true;
			this.monitorOffset = monitor.offset;
			this.monitorTargetCargoBytes = monitor.targetCargoBytes;
			this.monitorSystemWarningMode = monitor.systemWarningMode;
			this.monitorSignalId = monitor.signalId;
			this.monitorMode = monitor.monitorMode;
			this.monitorSpawnOperator = monitor.spawnOperator;
			this.monitorCargoFilter = monitor.cargoFilter;
			this.monitorPeriodTickCount = monitor.periodTickCount;
			this.monitorPassOperator = monitor.passOperator;
			this.monitorPassColorId = monitor.passColorId;
			this.monitorFailColorId = monitor.failColorId;
		}
		SpeakerDesc speaker = this.prefab.GetComponentInChildren<SpeakerDesc>(true);
		if (speaker != null)
		{
			this.isSpeaker = true;
			this.speakerTone = speaker.tone;
			this.speakerVolume = speaker.volume;
			this.speakerPitch = speaker.pitch;
			this.speakerLength = speaker.length;
			this.speakerRepeat = speaker.repeat;
		}
		FractionatorDesc fractionator = this.prefab.GetComponentInChildren<FractionatorDesc>(true);
		if (fractionator != null)
		{
			this.isFractionator = true;
			this.fracFluidInputMax = fractionator.fluidInputMax;
			this.fracProductOutputMax = fractionator.productOutputMax;
			this.fracFluidOutputMax = fractionator.fluidOutputMax;
		}
		TankDesc tank = this.prefab.GetComponentInChildren<TankDesc>(true);
		if (tank != null)
		{
			this.isTank = true;
			this.fluidStorageCount = tank.fluidStorageCount;
		}
		SiloDesc silo = this.prefab.GetComponentInChildren<SiloDesc>(true);
		if (silo != null)
		{
			this.isSilo = true;
			this.siloBulletId = silo.bulletProtoId;
			this.siloChargeFrame = silo.chargeFrame;
			this.siloColdFrame = silo.coldFrame;
		}
		SpraycoaterDesc spraycoater = this.prefab.GetComponentInChildren<SpraycoaterDesc>(true);
		if (spraycoater != null)
		{
			this.isSpraycoster = true;
			// The item id array is shared with the desc, not copied.
			this.incItemId = spraycoater.incItemId;
			this.incCapacity = spraycoater.incCapacity;
		}
		DispenserDesc dispenser = this.prefab.GetComponentInChildren<DispenserDesc>(true);
		if (dispenser != null)
		{
			this.isDispenser = true;
			this.dispenserMaxCourierCount = dispenser.maxCourierCount;
			this.dispenserMaxEnergyAcc = dispenser.maxEnergyAcc;
		}
		FieldGeneratorDesc fieldGenerator = this.prefab.GetComponentInChildren<FieldGeneratorDesc>(true);
		if (fieldGenerator != null)
		{
			this.isFieldGenerator = true;
		}
		BattleBaseDesc battleBase = this.prefab.GetComponentInChildren<BattleBaseDesc>(true);
		if (battleBase != null)
		{
			this.isBattleBase = true;
			this.battleBasePickRange = battleBase.pickRange;
		}
		ConstructionModuleDesc construction = this.prefab.GetComponentInChildren<ConstructionModuleDesc>(true);
		if (construction != null)
		{
			this.isConstructionModule = true;
			this.constructionDroneCount = construction.droneCount;
			this.constructionRange = construction.buildRange;
			this.constructionDroneEjectPos = construction.droneEjectPos;
		}
		CombatModuleDesc combat = this.prefab.GetComponentInChildren<CombatModuleDesc>(true);
		if (combat != null)
		{
			this.isCombatModule = true;
			this.combatModuleFleetProtoId = combat.fleetProtoId;
			this.combatModuleFleetTrans = combat.fleetTrans;
		}
		// Unity returns an empty array, not null, when none is found, so fleetPorts stays null for
		// a prefab without ports. That null is what tells fleets from fighters below.
		FleetPortDesc[] ports = this.prefab.GetComponentsInChildren<FleetPortDesc>(true);
		if (ports != null && ports.Length > 0)
		{
			this.fleetPorts = ports;
		}
		// A craft's flight: a fleet (the craft with fighter ports) senses and wakes the enemy as far
		// as its sensor reaches and makes all its fighters at once; any other is a fighter, whose
		// interval in centiseconds becomes ticks.
		UnitDesc craftUnit = this.prefab.GetComponentInChildren<UnitDesc>(true);
		if (craftUnit != null && this.fleetPorts != null)
		{
			this.fleetMaxMovementSpeed = craftUnit.maxMovementSpeed;
			this.fleetMaxMovementAcceleration = craftUnit.maxMovementAcceleration;
			this.fleetMaxRotateAcceleration = craftUnit.maxRotateAcceleration;
			this.fleetSensorRange = craftUnit.sensorRange;
			// The active area is the sensor range rounded: 40.4 gives 40.
			this.fleetMaxActiveArea = Mathf.RoundToInt(craftUnit.sensorRange);
			// One fighter per port, so three ports give a fleet of three.
			this.fleetMaxAssembleCount = this.fleetPorts.Length;
		}
		else if (craftUnit != null)
		{
			this.isCraftUnit = true;
			this.unitMaxMovementSpeed = craftUnit.maxMovementSpeed;
			this.unitMaxMovementAcceleration = craftUnit.maxMovementAcceleration;
			this.unitSensorRange = craftUnit.sensorRange;
			this.unitAttackRange0 = craftUnit.attackRange0;
			// Rounded, then held at 1 or more: 50 gives 30, while 0.5 gives 0.3, which rounds to 0
			// and is raised to 1.
			this.unitAttackInterval0 = Mathf.Max(1, Mathf.RoundToInt(craftUnit.roundInterval0 * 0.6f));
			this.unitAttackDamage0 = craftUnit.attackDamage0;
		}
		TurretDesc turret = this.prefab.GetComponentInChildren<TurretDesc>(true);
		if (turret != null)
		{
			this.isTurret = true;
			this.turretType = turret.type;
			this.turretVSCaps = turret.vsCaps;
			this.turretROF = turret.ROF;
			this.turretRoundInterval = turret.roundInterval;
			this.turretMuzzleInterval = turret.muzzleInterval;
			this.turretMuzzleCount = turret.muzzleCount;
			this.turretMinAttackRange = turret.minAttackRange;
			this.turretMaxAttackRange = turret.maxAttackRange;
			this.turretSpaceAttackRange = turret.spaceAttackRange;
			this.turretPitchUpMax = turret.pitchUpMax;
			this.turretPitchDownMax = turret.pitchDownMax;
			this.turretDamageScale = turret.damageScale;
			this.turretMuzzleY = turret.muzzleY;
			this.turretAimSpeed = turret.aimSpeed;
			this.turretUniformAngleSpeed = turret.uniformAngleSpeed;
			this.turretAngleAcc = turret.angleAcc;
			this.turretDefaultDir = turret.defaultDir;
		}
		BeaconDesc beacon = this.prefab.GetComponentInChildren<BeaconDesc>(true);
		if (beacon != null)
		{
			this.isBeacon = true;
			this.beaconSignalRadius = beacon.signalRadius;
		}
		// Runs after the craft and turret reads, so an EnemyUnitDesc's unit fields replace a
		// fighter's. The audio read that follows touches none of them.
		this.ReadEnemyDescs();
		AudioDesc audio = this.prefab.GetComponentInChildren<AudioDesc>(true);
		if (audio != null)
		{
			this.audioLogic = audio.logic;
			this.audioRadius0 = audio.radius0;
			this.audioRadius1 = audio.radius1;
			this.audioFalloff = audio.falloff;
			this.audioVolume = audio.volume;
			this.audioPitch = audio.pitch;
			this.audioDoppler = audio.doppler;
		}
	}

	/// <summary>
	/// The Dark Fog's parts: the builder's matter and energy, the hive's core, nodes, connectors, replicators,
	/// gamma receivers and turrets, the ground's replicators and turrets, relays, tinders and units.
	/// </summary>
	private void ReadEnemyDescs()
	{
		EnemyBuilderDesc builder = this.prefab.GetComponentInChildren<EnemyBuilderDesc>(true);
		if (builder != null)
		{
			this.isEnemyBuilder = true;
			this.enemyMinMatter = builder.minMatter;
			this.enemyMinEnergy = builder.minEnergy;
			this.enemyMaxMatter = builder.maxMatter;
			this.enemyMaxEnergy = builder.maxEnergy;
			this.enemySpMatter = builder.spMatter;
			this.enemySpEnergy = builder.spEnergy;
			this.enemySpMax = builder.spMax;
			this.enemyIdleEnergy = builder.idleEnergy;
			this.enemyWorkEnergy = builder.workEnergy;
			this.enemyGenMatter = builder.genMatter;
			this.enemyGenEnergy = builder.genEnergy;
		}
		DFSCoreDesc core = this.prefab.GetComponentInChildren<DFSCoreDesc>(true);
		if (core != null)
		{
			this.isDFSpaceCore = true;
			// Each builder desc is optional, and a missing one leaves its three costs at zero.
			if (core.relayBuilderDesc != null)
			{
				this.dfsCoreBuildRelaySpMatter = core.relayBuilderDesc.spMatter;
				this.dfsCoreBuildRelaySpEnergy = core.relayBuilderDesc.spEnergy;
				this.dfsCoreBuildRelaySpMax = core.relayBuilderDesc.spMax;
			}
			if (core.tinderBuilderDesc != null)
			{
				this.dfsCoreBuildTinderSpMatter = core.tinderBuilderDesc.spMatter;
				this.dfsCoreBuildTinderSpEnergy = core.tinderBuilderDesc.spEnergy;
				this.dfsCoreBuildTinderSpMax = core.tinderBuilderDesc.spMax;
			}
			this.dfsCoreBuildTinderTriggerMinTick = core.tinderTriggerMinTick;
			this.dfsCoreBuildTinderTriggerKeyTick = core.tinderTriggerKeyTick;
			this.dfsCoreBuildTinderTriggerProbability = core.tinderTriggerProbability;
		}
		// Nodes, gamma receivers, relays and tinders are flags only.
		this.isDFSpaceNode = this.prefab.GetComponentInChildren<DFSNodeDesc>(true) != null;
		DFSConnectorDesc connector = this.prefab.GetComponentInChildren<DFSConnectorDesc>(true);
		if (connector != null)
		{
			// Exactly one of the two connector flags is set.
			this.isDFSpaceConnector = !connector.isVertical;
			this.isDFSpaceConnectorVertical = connector.isVertical;
		}
		DFSReplicatorDesc spaceReplicator = this.prefab.GetComponentInChildren<DFSReplicatorDesc>(true);
		if (spaceReplicator != null)
		{
			this.isDFSpaceReplicator = true;
			this.ReadReplicator(spaceReplicator.productId, spaceReplicator.productSpMatter, spaceReplicator.productSpEnergy, spaceReplicator.productSpMax, spaceReplicator.turboSpeed, spaceReplicator.unitSupply, spaceReplicator.productInitialPose, spaceReplicator.productInitialVel, spaceReplicator.productInitialTick);
		}
		// Read after the space replicator, so a prefab with both keeps the ground one's settings
		// while both flags stay true.
		DFGReplicatorDesc groundReplicator = this.prefab.GetComponentInChildren<DFGReplicatorDesc>(true);
		if (groundReplicator != null)
		{
			this.isDFGroundReplicator = true;
			this.ReadReplicator(groundReplicator.productId, groundReplicator.productSpMatter, groundReplicator.productSpEnergy, groundReplicator.productSpMax, groundReplicator.turboSpeed, groundReplicator.unitSupply, groundReplicator.productInitialPose, groundReplicator.productInitialVel, groundReplicator.productInitialTick);
		}
		this.isDFSpaceGammaReceiver = this.prefab.GetComponentInChildren<DFSGammaDesc>(true) != null;
		DFSTurretDesc spaceTurret = this.prefab.GetComponentInChildren<DFSTurretDesc>(true);
		if (spaceTurret != null)
		{
			this.isDFSpaceTurret = true;
			this.ReadDFTurret(spaceTurret.type, spaceTurret.attackRange, spaceTurret.sensorRange, spaceTurret.rangeInc, spaceTurret.attackEnergy, spaceTurret.attackInterval, spaceTurret.attackHeat, spaceTurret.attackDamage, spaceTurret.attackDamageInc, spaceTurret.coldSpeed, spaceTurret.coldSpeedInc, spaceTurret.muzzleY);
		}
		// As with replicators, a ground turret's settings replace a space turret's when both are
		// present.
		DFGTurretDesc groundTurret = this.prefab.GetComponentInChildren<DFGTurretDesc>(true);
		if (groundTurret != null)
		{
			this.isDFGroundTurret = true;
			this.ReadDFTurret(groundTurret.type, groundTurret.attackRange, groundTurret.sensorRange, groundTurret.rangeInc, groundTurret.attackEnergy, groundTurret.attackInterval, groundTurret.attackHeat, groundTurret.attackDamage, groundTurret.attackDamageInc, groundTurret.coldSpeed, groundTurret.coldSpeedInc, groundTurret.muzzleY);
		}
		this.isDFRelay = this.prefab.GetComponentInChildren<DFRelayDesc>(true) != null;
		this.isDFTinder = this.prefab.GetComponentInChildren<DFTinderDesc>(true) != null;
		EnemyUnitDesc unit = this.prefab.GetComponentInChildren<EnemyUnitDesc>(true);
		if (unit != null)
		{
			this.isEnemyUnit = true;
			this.unitMaxMovementSpeed = unit.maxMovementSpeed;
			this.unitMaxMovementAcceleration = unit.maxMovementAcceleration;
			this.unitMarchMovementSpeed = unit.marchMovementSpeed;
			this.unitAssaultArriveRange = unit.assaultArriveRange;
			this.unitEngageArriveRange = unit.engageArriveRange;
			this.unitSensorRange = unit.sensorRange;
			this.unitAttackRange0 = unit.attackRange0;
			// Unlike a fighter's, these intervals are taken as given, without conversion or a
			// floor of 1.
			this.unitAttackInterval0 = unit.attackInterval0;
			this.unitAttackHeat0 = unit.attackHeat0;
			this.unitAttackDamage0 = unit.attackDamage0;
			this.unitAttackDamageInc0 = unit.attackDamageInc0;
			this.unitAttackRange1 = unit.attackRange1;
			this.unitAttackInterval1 = unit.attackInterval1;
			this.unitAttackHeat1 = unit.attackHeat1;
			this.unitAttackDamage1 = unit.attackDamage1;
			this.unitAttackDamageInc1 = unit.attackDamageInc1;
			this.unitAttackRange2 = unit.attackRange2;
			this.unitAttackInterval2 = unit.attackInterval2;
			this.unitAttackHeat2 = unit.attackHeat2;
			this.unitAttackDamage2 = unit.attackDamage2;
			this.unitAttackDamageInc2 = unit.attackDamageInc2;
			this.unitColdSpeed = unit.coldSpeed;
			this.unitColdSpeedInc = unit.coldSpeedInc;
		}
	}

	// What a replicator makes, and where its product leaves it (poses in the prefab's frame).
	private void ReadReplicator(int productId, int spMatter, int spEnergy, int spMax, int turboSpeed, int unitSupply, Transform initialPose, Transform initialVel, int initialTick)
	{
		this.dfReplicatorProductId = productId;
		this.dfReplicatorProductSpMatter = spMatter;
		this.dfReplicatorProductSpEnergy = spEnergy;
		this.dfReplicatorProductSpMax = spMax;
		this.dfReplicatorTurboSpeed = turboSpeed;
		this.dfReplicatorUnitSupply = unitSupply;
		this.dfReplicatorProductInitialTick = initialTick;
		Transform root = this.prefab.transform;
		// Without an initialPose transform, the position stays zero and the rotation stays the
		// all-zero default quaternion, not identity.
		if (initialPose != null)
		{
			this.dfReplicatorProductInitialPos = root.InverseTransformPoint(initialPose.position);
			this.dfReplicatorProductInitialRot = Quaternion.Inverse(root.rotation) * initialPose.rotation;
		}
		if (initialVel != null)
		{
			// Read as a point in the root's frame, like the position above. A null transform
			// leaves it zero.
			this.dfReplicatorProductInitialVel = root.InverseTransformPoint(initialVel.position);
		}
	}

	/// <summary>
	/// Shared by space and ground turrets, so the last caller's values stand.
	/// </summary>
	private void ReadDFTurret(EDFTurretType type, float attackRange, float sensorRange, float rangeInc, int attackEnergy, int attackInterval, int attackHeat, int attackDamage, int attackDamageInc, int coldSpeed, int coldSpeedInc, float muzzleY)
	{
		this.dfTurretType = type;
		this.dfTurretAttackRange = attackRange;
		this.dfTurretSensorRange = sensorRange;
		this.dfTurretRangeInc = rangeInc;
		this.dfTurretAttackEnergy = attackEnergy;
		this.dfTurretAttackInterval = attackInterval;
		this.dfTurretAttackHeat = attackHeat;
		this.dfTurretAttackDamage = attackDamage;
		this.dfTurretAttackDamageInc = attackDamageInc;
		this.dfTurretColdSpeed = coldSpeed;
		this.dfTurretColdSpeedInc = coldSpeedInc;
		this.dfTurretMuzzleY = muzzleY;
	}

	/// <summary>
	/// Solid colliders (of the collider prefab when there is one) block; trigger colliders mark
	/// the footprint that the cursor hits and that placing checks. An entity takes both, its
	/// triggers first (a belt keeps only its first). The rough size is the box
	/// around them all and the prefab's origin (its foot): its widest side across the ground and
	/// its top, in metres.
	/// </summary>
	private void ReadColliders()
	{
		GameObject source = (this.colliderPrefab != null) ? this.colliderPrefab : this.prefab;
		// Passing true includes inactive children. Colliders come in hierarchy order, which
		// decides which trigger becomes buildCollider.
		Collider[] found = source.GetComponentsInChildren<Collider>(true);
		System.Collections.Generic.List<ColliderData> solid = new System.Collections.Generic.List<ColliderData>();
		System.Collections.Generic.List<ColliderData> build = new System.Collections.Generic.List<ColliderData>();
		// Both corners start at zero, so the origin always lies inside the box and a building
		// raised above its foot still measures from the ground.
		Vector3 lo = Vector3.zero;
		Vector3 hi = Vector3.zero;
		for (int i = 0; i < found.Length; i++)
		{
			ColliderData data = default(ColliderData);
			data.InitFromCollider(found[i], false);
			// A box's half sides turned by its rotation; a capsule's half segment and a sphere's
			// nothing, each grown by the radius.
			Vector3 ax = data.q * new Vector3(data.ext.x, 0f, 0f);
			Vector3 ay = data.q * new Vector3(0f, data.ext.y, 0f);
			Vector3 az = data.q * new Vector3(0f, 0f, data.ext.z);
			// The sum of the absolute turned half sides gives the half size along the world axes:
			// half sides (2,1,1) turned 90° about y give (1,1,2).
			Vector3 half = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z)) + Vector3.one * data.radius;
			// The floor is pinned at 0, so only hi.y matters for the height.
			lo = new Vector3(Mathf.Min(lo.x, data.pos.x - half.x), 0f, Mathf.Min(lo.z, data.pos.z - half.z));
			hi = new Vector3(Mathf.Max(hi.x, data.pos.x + half.x), Mathf.Max(hi.y, data.pos.y + half.y), Mathf.Max(hi.z, data.pos.z + half.z));
			if (data.isForBuild)
			{
				build.Add(data);
			}
			else
			{
				solid.Add(data);
			}
		}
		// One box at (0,1,0) with half sides (2,1,1) and no radius spans x from -2 to 2 and z from
		// -1 to 1, with its top at 2: width 4, height 2. With no colliders, both are 0.
		this.roughWidth = Mathf.Max(hi.x - lo.x, hi.z - lo.z);
		this.roughHeight = hi.y;
		// The copy must come before the AddRange below, so the solids added to build never reach
		// buildColliders.
		this.buildColliders = (build.Count > 0) ? build.ToArray() : solid.ToArray();
		build.AddRange(solid);
		this.colliders = build.ToArray();
		// With no colliders at all, buildCollider stays at its default.
		this.hasBuildCollider = this.buildColliders.Length > 0;
		if (this.hasBuildCollider)
		{
			this.buildCollider = this.buildColliders[0];
		}
	}

	/// <summary>
	/// Drops the references to the prefab and its meshes and materials.
	/// </summary>
	public void Free()
	{
		// After this, ReadPrefab can no longer run, while the settings already read from the desc
		// parts stay.
		this.prefab = null;
		this.colliderPrefab = null;
		this.mesh = null;
		this.meshes = null;
		this.materials = null;
		this.lodMeshes = null;
		this.lodMaterials = null;
		this.lodVertas = null;
		this.colliders = null;
		this.buildColliders = null;
		this.wreckagePrefab = null;
		this.wreckagePrefabs = null;
		this.wreckageFragments = null;
	}
}
