using System.Collections.Generic;
using System.IO;
using UnityEngine;

// A planet's defenses: turrets, signal towers, shield generators and battlefield analysis bases,
// with what the turrets search (nearby hash blocks and enemy bases, space enemies and hives near
// the planet) and the enemies reported as attacking.
public class DefenseSystem
{
	public PlanetData planet;

	public PlanetFactory factory;

	public DataPool<TurretComponent> turrets;

	public DataPool<BeaconComponent> beacons;

	public DataPool<FieldGeneratorComponent> fieldGenerators;

	public ObjectPool<BattleBaseComponent> battleBases;

	// What each turret searches: turret i uses pairs searchPairBeginIndex .. + searchPairCount.
	public TurretSearchPair[] turretSearchPairs = new TurretSearchPair[64];

	public int turretSearchPairCount;

	// Enemies reported as attacking: those on this planet first (up to localGlobalTargetCursor),
	// then those elsewhere (up to otherGlobalTargetCursor).
	public TimedSkillTarget[] globalTargets = new TimedSkillTarget[64];

	public int localGlobalTargetCursor;

	public int otherGlobalTargetCursor;

	// Hives of this star (astro ids) and the space enemies near this planet (planet-local).
	public List<int> matchHiveLevel0 = new List<int>();

	public List<IDPOS> matchSpaceDynamic = new List<IDPOS>();

	private bool searchPairsDirty = true;

	private CombatUpgradeData combatUpgradeData;

	// Ticks an attack report stays listed.
	private const int kGlobalTargetLife = 1800;

	// How far above the ground turrets look for space enemies.
	private const float kSpaceSearchAltitude = 8000f;

	public DefenseSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = _planet.factory;
		this.turrets = new DataPool<TurretComponent>();
		this.turrets.Reset();
		this.beacons = new DataPool<BeaconComponent>();
		this.beacons.Reset();
		this.fieldGenerators = new DataPool<FieldGeneratorComponent>();
		this.fieldGenerators.Reset();
		this.battleBases = new ObjectPool<BattleBaseComponent>();
		this.battleBases.Reset();
	}

	/// <summary>
	/// Nulls the search-pair and report arrays, so no tick, UnderAttack or Export may run on this
	/// system afterwards.
	/// </summary>
	public void Free()
	{
		this.turrets.Free();
		this.beacons.Free();
		this.fieldGenerators.Free();
		this.battleBases.Free();
		this.turretSearchPairs = null;
		this.globalTargets = null;
		this.matchHiveLevel0.Clear();
		this.matchSpaceDynamic.Clear();
		this.factory = null;
		this.planet = null;
	}

	/// <summary>
	/// factory may still be null when the system is built. It is then taken from the planet on
	/// first use, and the methods that need it go through this property.
	/// </summary>
	private PlanetFactory Factory
	{
		get
		{
			if (this.factory == null)
			{
				this.factory = this.planet.factory;
			}
			return this.factory;
		}
	}

	public void NewTurretComponent(int entityId, PrefabDesc desc)
	{
		ref EntityData entity = ref this.Factory.entityPool[entityId];
		ref TurretComponent turret = ref this.turrets.Add();
		turret.entityId = entityId;
		turret.pcId = entity.powerConId;
		turret.type = desc.turretType;
		// Turret types not listed here keep the default ammo type.
		switch (desc.turretType)
		{
		case ETurretType.Gauss:
			turret.ammoType = EAmmoType.Bullet;
			break;
		case ETurretType.Laser:
			turret.ammoType = EAmmoType.Laser;
			break;
		case ETurretType.Cannon:
			turret.ammoType = EAmmoType.Cannon;
			break;
		case ETurretType.Plasma:
			turret.ammoType = EAmmoType.Plasma;
			break;
		case ETurretType.Missile:
			turret.ammoType = EAmmoType.Missile;
			break;
		}
		turret.vsCaps = desc.turretVSCaps;
		// Every capability the prefab has starts switched on.
		turret.vsSettings = desc.turretVSCaps;
		turret.activeSearch = true;
		// A turret only ever aims at enemies; its searches set just the id and astro of its target.
		turret.target.type = ETargetType.Enemy;
		turret.localDir = desc.turretDefaultDir;
		turret.muzzleWPos = turret.CalculateMuzzleWorldPosition(desc.turretMuzzleY, ref entity);
		entity.turretId = turret.id;
		// Makes the next GameTick rebuild the search pairs, so this turret gets its own.
		this.searchPairsDirty = true;
	}

	public void NewBeaconComponent(int entityId, PrefabDesc desc)
	{
		ref EntityData entity = ref this.Factory.entityPool[entityId];
		ref BeaconComponent beacon = ref this.beacons.Add();
		beacon.entityId = entityId;
		beacon.pnId = entity.powerNodeId;
	}

	public void NewFieldGeneratorComponent(int entityId, PrefabDesc desc)
	{
		ref EntityData entity = ref this.Factory.entityPool[entityId];
		ref FieldGeneratorComponent generator = ref this.fieldGenerators.Add();
		generator.entityId = entityId;
		generator.pcId = entity.powerConId;
		FieldGeneratorDesc generatorDesc = (desc.prefab != null) ? desc.prefab.GetComponentInChildren<FieldGeneratorDesc>(true) : null;
		// Without a FieldGeneratorDesc on the prefab the energy values stay zero.
		if (generatorDesc != null)
		{
			generator.energyCapacity = generatorDesc.energyCapacity;
			generator.energyRequire0 = generatorDesc.energyRequire0;
			generator.energyRequire1 = generatorDesc.energyRequire1;
		}
		entity.fieldGenId = generator.id;
	}

	// A battle base works with the combat module and the storage of the same building.
	public int NewBattleBaseComponent(int entityId, PrefabDesc desc)
	{
		PlanetFactory planetFactory = this.Factory;
		ref EntityData entity = ref planetFactory.entityPool[entityId];
		BattleBaseComponent battleBase = this.battleBases.Add();
		battleBase.entityId = entityId;
		battleBase.pcId = entity.powerConId;
		battleBase.energy = 0L;
		BattleBaseDesc battleBaseDesc = (desc.prefab != null) ? desc.prefab.GetComponentInChildren<BattleBaseDesc>(true) : null;
		// With no BattleBaseDesc, energyMax is 0. The base then never asks for power (energy <
		// energyMax is false), its energy is capped at 0, and it never picks drops.
		battleBase.energyMax = (battleBaseDesc != null) ? battleBaseDesc.maxEnergyAcc : 0L;
		battleBase.autoPickEnabled = true;
		battleBase.ejectPos = entity.pos;
		if (entity.storageId > 0)
		{
			battleBase.storage = planetFactory.factoryStorage.storagePool[entity.storageId];
		}
		if (entity.combatModuleId > 0)
		{
			battleBase.combatModuleId = entity.combatModuleId;
			battleBase.combatModule = planetFactory.combatGroundSystem.combatModules.buffer[entity.combatModuleId];
			// The link runs both ways: the combat module learns its base id.
			battleBase.combatModule.battleBaseId = battleBase.id;
		}
		if (entity.constructionModuleId > 0)
		{
			ConstructionModuleComponent constructionModule = planetFactory.constructionSystem.constructionModules.buffer[entity.constructionModuleId];
			battleBase.constructionModule = constructionModule;
			// A construction module's eject position replaces the building position.
			battleBase.ejectPos = constructionModule.baseEjectPos;
			constructionModule.battleBaseId = battleBase.id;
		}
		return battleBase.id;
	}

	public void ConnectToTurret(int turretId, int beltId)
	{
		// The ids of removed turrets no longer match their slot, so they are ignored.
		if (turretId > 0 && this.turrets.buffer[turretId].id == turretId)
		{
			this.turrets.buffer[turretId].SetTargetBelt(beltId);
		}
	}

	// Whether everything a battle base holds besides its storage (the fighters of its fleet)
	// would fit into the package.
	public bool TryTakeBackItems_BattleBase(StorageComponent package, int battleBaseId)
	{
		if (battleBaseId == 0 || package == null)
		{
			return false;
		}
		BattleBaseComponent battleBase = this.battleBases.buffer[battleBaseId];
		if (battleBase == null || battleBase.id != battleBaseId)
		{
			return false;
		}
		CombatModuleComponent combatModule = battleBase.combatModule;
		if (combatModule == null || combatModule.moduleFleets == null)
		{
			// With no combat module or no fleets there is nothing to take back, so it fits.
			return true;
		}
		// The trial adds go into a new storage of the package's size holding a copy of its grids.
		// Fighter stacks go in one after another, so earlier stacks take room from later ones. Any
		// stack that does not fully fit fails the whole check.
		StorageComponent packageCopy = new StorageComponent(package.size);
		System.Array.Copy(package.grids, packageCopy.grids, package.size);
		for (int i = 0; i < combatModule.moduleFleets.Length; i++)
		{
			ModuleFighter[] fighters = combatModule.moduleFleets[i].fighters;
			if (fighters == null)
			{
				continue;
			}
			for (int j = 0; j < fighters.Length; j++)
			{
				if (fighters[j].itemId > 0 && fighters[j].count > 0)
				{
					int remainInc;
					if (packageCopy.AddItemStacked(fighters[j].itemId, fighters[j].count, 0, out remainInc) < fighters[j].count)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	// Lists an enemy as attacking, or renews its listing.
	public void UnderAttack(int id, int astroId, ETargetType type)
	{
		// A report is the same enemy only when id, astro and type all match. Then just its timer
		// is renewed and the order is left as it is.
		for (int i = 0; i < this.otherGlobalTargetCursor; i++)
		{
			if (this.globalTargets[i].id == id && this.globalTargets[i].astroId == astroId && this.globalTargets[i].type == type)
			{
				this.globalTargets[i].time = DefenseSystem.kGlobalTargetLife;
				return;
			}
		}
		if (this.otherGlobalTargetCursor == this.globalTargets.Length)
		{
			System.Array.Resize(ref this.globalTargets, this.globalTargets.Length * 2);
		}
		TimedSkillTarget target;
		target.type = type;
		target.id = id;
		target.astroId = astroId;
		target.time = DefenseSystem.kGlobalTargetLife;
		this.globalTargets[this.otherGlobalTargetCursor++] = target;
		// Moves the new entry into the local or the other part.
		this.ArrangeGlobalTargets();
	}

	// Drops expired reports and keeps this planet's reports in front.
	private void ArrangeGlobalTargets()
	{
		int astroId = this.planet.astroId;
		// The live part is copied first, because writing the local entries in place would
		// overwrite ones the second pass has not read yet. Both passes keep the order within each
		// part. Example: [other A, local B, expired C] becomes [B, A], with
		// localGlobalTargetCursor 1 and otherGlobalTargetCursor 2.
		TimedSkillTarget[] old = new TimedSkillTarget[this.otherGlobalTargetCursor];
		System.Array.Copy(this.globalTargets, old, old.Length);
		int count = 0;
		for (int i = 0; i < old.Length; i++)
		{
			if (old[i].time > 0 && old[i].astroId == astroId)
			{
				this.globalTargets[count++] = old[i];
			}
		}
		this.localGlobalTargetCursor = count;
		for (int i = 0; i < old.Length; i++)
		{
			if (old[i].time > 0 && old[i].astroId != astroId)
			{
				this.globalTargets[count++] = old[i];
			}
		}
		// Clears the slots freed by dropped entries.
		for (int i = count; i < old.Length; i++)
		{
			this.globalTargets[i] = default(TimedSkillTarget);
		}
		this.otherGlobalTargetCursor = count;
	}

	private void RebuildSearchPairs()
	{
		PlanetFactory planetFactory = this.Factory;
		this.searchPairsDirty = false;
		this.turretSearchPairCount = 0;
		HashSystem hashSystem = planetFactory.hashSystemDynamic;
		EntityData[] entityPool = planetFactory.entityPool;
		EnemyDFGroundSystem enemySystem = planetFactory.enemySystem;
		TurretComponent[] buffer = this.turrets.buffer;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (buffer[i].id != i)
			{
				continue;
			}
			Vector3 pos = entityPool[buffer[i].entityId].pos;
			PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[entityPool[buffer[i].entityId].modelIndex];
			// Example: a turret with max attack range 100 searches hash buckets within 110 and
			// enemy bases whose position is closer than 260.
			float range = pdesc.turretMaxAttackRange + 10f;
			// Each turret's pairs are contiguous and appended after the previous turret's.
			buffer[i].searchPairBeginIndex = this.turretSearchPairCount;
			if (hashSystem != null)
			{
				hashSystem.GetBucketIdxesInArea(pos, range);
				for (int k = 0; k < hashSystem.activeBucketsCount; k++)
				{
					this.AddSearchPair(ESearchType.HashBlock, hashSystem.activeBuckets[k]);
				}
				// The active buckets must be cleared before the next turret's query.
				hashSystem.ClearActiveBuckets();
			}
			if (enemySystem != null)
			{
				DFGBaseComponent[] bases = enemySystem.bases.buffer;
				for (int b = 1; b < enemySystem.bases.cursor; b++)
				{
					if (bases[b] != null && bases[b].id == b && (planetFactory.enemyPool[bases[b].enemyId].pos - (VectorLF3)pos).magnitude < (double)(range + 150f))
					{
						this.AddSearchPair(ESearchType.Base, b);
					}
				}
			}
			buffer[i].searchPairCount = this.turretSearchPairCount - buffer[i].searchPairBeginIndex;
		}
	}

	private void AddSearchPair(ESearchType type, int searchId)
	{
		// The array doubles when full and is never shrunk; a rebuild only resets the count.
		if (this.turretSearchPairCount == this.turretSearchPairs.Length)
		{
			System.Array.Resize(ref this.turretSearchPairs, this.turretSearchPairs.Length * 2);
		}
		this.turretSearchPairs[this.turretSearchPairCount].searchType = type;
		this.turretSearchPairs[this.turretSearchPairCount].searchId = searchId;
		this.turretSearchPairCount++;
	}

	// The hives of this star and the space enemies close above this planet.
	private void MatchSpaceEnemies()
	{
		// Cleared first, so with no sector or no turrets both lists end up empty.
		this.matchHiveLevel0.Clear();
		this.matchSpaceDynamic.Clear();
		SpaceSector sector = this.Factory.sector;
		if (sector == null || this.turrets.count == 0)
		{
			return;
		}
		StarData star = this.planet.star;
		EnemyDFHiveSystem[] hives = sector.dfHivesByAstro;
		for (int i = 0; i < hives.Length; i++)
		{
			if (hives[i] != null && hives[i].starData == star)
			{
				this.matchHiveLevel0.Add(hives[i].hiveAstroId);
			}
		}
		EnemyData[] enemyPool = sector.enemyPool;
		float reach = this.planet.realRadius + DefenseSystem.kSpaceSearchAltitude;
		// Compared squared, in double. Example: a planet of radius 200 gives reach 8200 and
		// reachSqr 67,240,000.
		double reachSqr = (double)reach * (double)reach;
		int planetAstroId = this.planet.astroId;
		for (int i = 1; i < sector.enemyCursor; i++)
		{
			ref EnemyData enemy = ref enemyPool[i];
			if (enemy.id != i || !enemy.dynamic)
			{
				continue;
			}
			VectorLF3 upos;
			// The enemy position goes from its own astro frame to the universe, then into this
			// planet's frame, before its distance from the planet centre is compared.
			sector.TransformFromAstro(enemy.astroId, out upos, enemy.pos);
			VectorLF3 lpos;
			sector.InverseTransformToAstro(planetAstroId, upos, out lpos);
			if (lpos.sqrMagnitude < reachSqr)
			{
				IDPOS idpos;
				idpos.id = i;
				idpos.pos = (Vector3)lpos;
				this.matchSpaceDynamic.Add(idpos);
			}
		}
	}

	public void GameTickBeforePower(long time, bool isActive)
	{
		// Single-thread path: all turrets, all generators and the battle bases.
		this.SetPCStates(1, this.turrets.cursor, 1, this.fieldGenerators.cursor, true);
	}

	public void ParallelGameTickBeforePower(long time, bool isActive, int _usedThreadCnt, int _curThreadIdx, int _minimumMissionCnt)
	{
		int start;
		int end;
		// Turrets are shared out among the worker threads. Only thread 0 does the generators and
		// battle bases, with an empty turret range, so no element is handled by two threads.
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.turrets.cursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			this.SetPCStates(start, end, 0, 0, false);
		}
		if (_curThreadIdx == 0)
		{
			this.SetPCStates(0, 0, 1, this.fieldGenerators.cursor, true);
		}
	}

	// Tells the power system what each turret, generator and battle base asks for this tick.
	private void SetPCStates(int turretBegin, int turretEnd, int generatorBegin, int generatorEnd, bool withBases)
	{
		PowerSystem powerSystem = this.Factory.powerSystem;
		if (powerSystem == null)
		{
			return;
		}
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float[] networkServes = powerSystem.networkServes;
		TurretComponent[] turretBuffer = this.turrets.buffer;
		// Ranges include begin and exclude end; an empty range does nothing.
		for (int i = turretBegin; i < turretEnd; i++)
		{
			if (turretBuffer[i].id == i && turretBuffer[i].pcId > 0)
			{
				float power = networkServes[consumerPool[turretBuffer[i].pcId].networkId];
				turretBuffer[i].SetPCState(consumerPool, power);
			}
		}
		FieldGeneratorComponent[] generatorBuffer = this.fieldGenerators.buffer;
		for (int i = generatorBegin; i < generatorEnd; i++)
		{
			if (generatorBuffer[i].id == i && generatorBuffer[i].pcId > 0)
			{
				generatorBuffer[i].SetPCState(consumerPool);
			}
		}
		if (!withBases)
		{
			return;
		}
		BattleBaseComponent[] baseBuffer = this.battleBases.buffer;
		for (int i = 1; i < this.battleBases.cursor; i++)
		{
			BattleBaseComponent battleBase = baseBuffer[i];
			if (battleBase != null && battleBase.id == i && battleBase.pcId > 0)
			{
				// A battle base asks for power only while it is below energyMax.
				consumerPool[battleBase.pcId].SetRequiredEnergy(battleBase.energy < battleBase.energyMax);
			}
		}
	}

	public void GameTick(long time, bool isActive)
	{
		PlanetFactory planetFactory = this.Factory;
		// Pairs are rebuilt when a turret was added or loaded, and every 600 ticks in any case, so
		// moved enemy bases and changed hash buckets are picked up.
		if (this.searchPairsDirty || time % 600L == 0L)
		{
			this.RebuildSearchPairs();
		}
		if (time % 10L == 0L)
		{
			this.MatchSpaceEnemies();
		}
		// Timers count down every tick, but expired reports are dropped only on every 60th tick or
		// when a new one arrives. A report can therefore stay listed with time at or below 0 for
		// up to 59 ticks.
		for (int i = 0; i < this.otherGlobalTargetCursor; i++)
		{
			this.globalTargets[i].time--;
		}
		if (this.otherGlobalTargetCursor > 0 && time % 60L == 0L)
		{
			this.ArrangeGlobalTargets();
		}
		PowerSystem powerSystem = planetFactory.powerSystem;
		// Without a power system nothing below runs, though the report timers above still count
		// down.
		if (powerSystem == null)
		{
			return;
		}
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float[] networkServes = powerSystem.networkServes;
		SkillSystem skillSystem = planetFactory.sector.skillSystem;
		EnemyData[] spaceEnemyPool = planetFactory.sector.enemyPool;
		EntityData[] entityPool = planetFactory.entityPool;
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[planetFactory.index].consumeRegister;
		GameMain.history.GetCombatUpgradeData(ref this.combatUpgradeData);
		TurretComponent[] turretBuffer = this.turrets.buffer;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			ref TurretComponent turret = ref turretBuffer[i];
			if (turret.id != i)
			{
				continue;
			}
			float power = (turret.pcId > 0) ? networkServes[consumerPool[turret.pcId].networkId] : 0f;
			PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[entityPool[turret.entityId].modelIndex];
			turret.InternalUpdate(time, power, planetFactory, skillSystem, pdesc);
			// Aiming needs a target; Shoot runs every tick regardless.
			if (turret.target.id > 0)
			{
				turret.Aim(planetFactory, spaceEnemyPool, pdesc, power);
			}
			turret.Shoot(planetFactory, spaceEnemyPool, pdesc, consumeRegister, power, time, ref this.combatUpgradeData);
			// A target whose astro id differs from this planet's is in space.
			bool isSpace = turret.target.id > 0 && turret.target.astroId != this.planet.astroId;
			if (turret.DeterminActiveEnemyUnits(isSpace, time))
			{
				if (isSpace)
				{
					turret.ActiveEnemyUnits_Space(planetFactory, pdesc);
				}
				else
				{
					turret.ActiveEnemyUnits_Ground(planetFactory, pdesc);
				}
			}
		}
		FieldGeneratorComponent[] generatorBuffer = this.fieldGenerators.buffer;
		AnimData[] entityAnimPool = planetFactory.entityAnimPool;
		for (int i = 1; i < this.fieldGenerators.cursor; i++)
		{
			ref FieldGeneratorComponent generator = ref generatorBuffer[i];
			if (generator.id == i && generator.pcId > 0)
			{
				double power = (double)networkServes[consumerPool[generator.pcId].networkId];
				generator.InternalUpdate(planetFactory, power, ref consumerPool[generator.pcId], ref entityAnimPool[generator.entityId]);
			}
		}
		BattleBaseComponent[] baseBuffer = this.battleBases.buffer;
		for (int i = 1; i < this.battleBases.cursor; i++)
		{
			BattleBaseComponent battleBase = baseBuffer[i];
			if (battleBase != null && battleBase.id == i && battleBase.pcId > 0)
			{
				float power = networkServes[consumerPool[battleBase.pcId].networkId];
				// The base gains its required energy times its network's networkServes value,
				// capped at energyMax.
				battleBase.energy += (long)((double)consumerPool[battleBase.pcId].requiredEnergy * (double)power);
				if (battleBase.energy > battleBase.energyMax)
				{
					battleBase.energy = battleBase.energyMax;
				}
			}
			// Once a second a working base with auto-pick on takes the drops lying in its pick
			// range into its storage.
			if (battleBase != null && battleBase.id == i && battleBase.autoPickEnabled && battleBase.storage != null && battleBase.energy > 0L && time % 60L == (long)(i % 60))
			{
				this.PickDrops(battleBase, entityPool[battleBase.entityId].pos, PlanetFactory.PrefabDescByModelIndex[entityPool[battleBase.entityId].modelIndex].battleBasePickRange);
			}
		}
	}

	private void PickDrops(BattleBaseComponent battleBase, Vector3 basePos, float pickRange)
	{
		TrashContainer container = this.Factory.gameData.trashSystem.container;
		TrashObject[] objPool = container.trashObjPool;
		TrashData[] dataPool = container.trashDataPool;
		float rangeSqr = pickRange * pickRange;
		for (int t = 0; t < container.trashCursor; t++)
		{
			// A drop still on the ground: not being picked up (expire counts a pickup down).
			if (objPool[t].item <= 0 || objPool[t].expire >= 0 || dataPool[t].landPlanetId != this.planet.id)
			{
				continue;
			}
			// The distance is measured between planet-local positions.
			if (((Vector3)dataPool[t].lPos - basePos).sqrMagnitude > rangeSqr)
			{
				continue;
			}
			int remainInc;
			int added = battleBase.storage.AddItemStacked(objPool[t].item, objPool[t].count, objPool[t].inc, out remainInc);
			// A drop that fits is removed. A partial fit leaves the rest on the ground with count
			// and inc reduced. If nothing is added, the drop stays as it was.
			if (added >= objPool[t].count)
			{
				container.RemoveTrash(t);
			}
			else if (added > 0)
			{
				objPool[t].count -= added;
				objPool[t].inc = remainInc;
			}
		}
	}

	public void PostGameTick(long time)
	{
		PlanetFactory planetFactory = this.Factory;
		PowerSystem powerSystem = planetFactory.powerSystem;
		if (powerSystem == null)
		{
			return;
		}
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		float[] networkServes = powerSystem.networkServes;
		EntityData[] entityPool = planetFactory.entityPool;
		AnimData[] entityAnimPool = planetFactory.entityAnimPool;
		TurretComponent[] turretBuffer = this.turrets.buffer;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (turretBuffer[i].id == i)
			{
				float power = (turretBuffer[i].pcId > 0) ? networkServes[consumerPool[turretBuffer[i].pcId].networkId] : 0f;
				PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[entityPool[turretBuffer[i].entityId].modelIndex];
				turretBuffer[i].PostGameTick(planetFactory, pdesc, entityAnimPool, time, power);
			}
		}
	}

	public int CalculateGroupTurretsCanStartSupernovaCount(int group)
	{
		int count = 0;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			// Counts only turrets able to start it, while SetGroupTurretsSupernova applies to
			// every turret in the group.
			if (this.turrets.buffer[i].id == i && this.turrets.buffer[i].group == group && this.turrets.buffer[i].canStartSupernova)
			{
				count++;
			}
		}
		return count;
	}

	public int CalculateGlobalTurretsCanStartSupernovaCount()
	{
		int count = 0;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (this.turrets.buffer[i].id == i && this.turrets.buffer[i].canStartSupernova)
			{
				count++;
			}
		}
		return count;
	}

	public void SetGroupTurretsSupernova(int group)
	{
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (this.turrets.buffer[i].id == i && this.turrets.buffer[i].group == group)
			{
				this.turrets.buffer[i].SetSupernova();
			}
		}
	}

	public void SetGlobalTurretsSupernova()
	{
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (this.turrets.buffer[i].id == i)
			{
				this.turrets.buffer[i].SetSupernova();
			}
		}
	}

	public void CancelGroupTurretSupernova(int group)
	{
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (this.turrets.buffer[i].id == i && this.turrets.buffer[i].group == group)
			{
				this.turrets.buffer[i].CancelSupernova();
			}
		}
	}

	public void CancelGlobalTurretSupernova()
	{
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (this.turrets.buffer[i].id == i)
			{
				this.turrets.buffer[i].CancelSupernova();
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		// A leading byte that Import reads and discards; everything after must stay in the order
		// Import reads it.
		w.Write((byte)0);
		this.turrets.Export(w);
		this.beacons.Export(w);
		this.fieldGenerators.Export(w);
		this.battleBases.Export(w);
		w.Write(this.otherGlobalTargetCursor);
		for (int i = 0; i < this.otherGlobalTargetCursor; i++)
		{
			w.Write((byte)this.globalTargets[i].type);
			w.Write(this.globalTargets[i].id);
			w.Write(this.globalTargets[i].astroId);
			w.Write(this.globalTargets[i].time);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.turrets.Import(r);
		this.beacons.Import(r);
		this.fieldGenerators.Import(r);
		this.battleBases.Import(r);
		int count = r.ReadInt32();
		// The array is replaced only when too small. Entries past count keep their old values, but
		// every loop stops at otherGlobalTargetCursor.
		if (this.globalTargets.Length < count)
		{
			this.globalTargets = new TimedSkillTarget[count];
		}
		for (int i = 0; i < count; i++)
		{
			this.globalTargets[i].type = (ETargetType)r.ReadByte();
			this.globalTargets[i].id = r.ReadInt32();
			this.globalTargets[i].astroId = r.ReadInt32();
			this.globalTargets[i].time = r.ReadInt32();
		}
		this.otherGlobalTargetCursor = count;
		// localGlobalTargetCursor is not saved, so the reports are sorted again into local and
		// other, and expired ones are dropped.
		this.ArrangeGlobalTargets();
		// Search pairs are not saved; the next GameTick rebuilds them.
		this.searchPairsDirty = true;
		// Where each turret's muzzle is, which is not saved.
		PlanetFactory planetFactory = this.Factory;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			ref TurretComponent turret = ref this.turrets.buffer[i];
			if (turret.id == i)
			{
				ref EntityData turretEntity = ref planetFactory.entityPool[turret.entityId];
				turret.muzzleWPos = turret.CalculateMuzzleWorldPosition(PlanetFactory.PrefabDescByModelIndex[turretEntity.modelIndex].turretMuzzleY, ref turretEntity);
			}
		}
		// The battle bases point again at the combat modules and storages of their buildings (the
		// construction modules, read after them, point the bases at themselves).
		for (int i = 1; i < this.battleBases.cursor; i++)
		{
			BattleBaseComponent battleBase = this.battleBases.buffer[i];
			if (battleBase == null || battleBase.id != i)
			{
				continue;
			}
			ref EntityData entity = ref planetFactory.entityPool[battleBase.entityId];
			if (entity.storageId > 0)
			{
				battleBase.storage = planetFactory.factoryStorage.storagePool[entity.storageId];
			}
			if (battleBase.combatModuleId > 0)
			{
				battleBase.combatModule = planetFactory.combatGroundSystem.combatModules.buffer[battleBase.combatModuleId];
			}
		}
	}
}
