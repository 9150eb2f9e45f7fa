using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The Dark Fog on one planet: its bases with their builders, connectors, replicators, turrets and
// shields, and the units the bases send out.
public class EnemyDFGroundSystem
{
	public GameData gameData;

	public PlanetData planet;

	public PlanetFactory factory;

	public ObjectPool<DFGBaseComponent> bases;

	public DataPool<EnemyBuilderComponent> builders;

	public DataPool<DFGConnectorComponent> connectors;

	public DataPool<DFGReplicatorComponent> replicators;

	public DataPool<DFGTurretComponent> turrets;

	public DataPool<DFGShieldComponent> shields;

	public DataPool<EnemyUnitComponent> units;

	// Trucks running along the connectors, as the renderer draws them.
	public byte[] truckSegments;

	public int rtseed;

	// Ticks since the last key tick.
	public int keytick_timer;

	public int maxAssaultWaves;

	public bool local_player_exist_alive;

	public bool local_player_grounded_alive;

	public Vector3 local_player_pos;

	public VectorLF3 local_player_pos_lf;

	private List<int> removeEnemyList = new List<int>();

	private List<(int baseId, int builderIndex)> addEnemyList = new List<(int, int)>();

	private List<(int baseId, int formId, int portId, Vector3 pos, Quaternion rot, Vector3 vel, int tick)> initiateUnitList = new List<(int, int, int, Vector3, Quaternion, Vector3, int)>();

	// Ground unit kinds by formation: proto id = form + kUnitProtoBase.
	private const int kUnitProtoBase = 8128;

	// The growth pattern that relays plant bases from.
	private const string kGroundPatternPath = "Patterns/df-ground-";

	public EnemyDFGroundSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = _planet.factory;
		this.gameData = GameMain.data;
		this.rtseed = _planet.seed;
		this.bases = new ObjectPool<DFGBaseComponent>();
		this.bases.Reset();
		this.builders = new DataPool<EnemyBuilderComponent>();
		this.builders.Reset();
		this.connectors = new DataPool<DFGConnectorComponent>();
		this.connectors.Reset();
		this.replicators = new DataPool<DFGReplicatorComponent>();
		this.replicators.Reset();
		this.turrets = new DataPool<DFGTurretComponent>();
		this.turrets.Reset();
		this.shields = new DataPool<DFGShieldComponent>();
		this.shields.Reset();
		this.units = new DataPool<EnemyUnitComponent>();
		this.units.Reset();
		this.truckSegments = new byte[1024];
		this.maxAssaultWaves = 3;
	}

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

	public void Free()
	{
		this.bases.Free();
		this.builders.Free();
		this.connectors.Free();
		this.replicators.Free();
		this.turrets.Free();
		this.shields.Free();
		this.units.Free();
		this.truckSegments = null;
		this.removeEnemyList.Clear();
		this.addEnemyList.Clear();
		this.initiateUnitList.Clear();
		this.factory = null;
		this.planet = null;
		this.gameData = null;
	}

	private EAggressiveLevel aggressiveLevel => this.gameData.history.combatSettings.aggressiveLevel;

	// One build chance a tick, at the speed the combat settings give the Dark Fog's growth.
	public int TicksToBuildChances(int ticks)
	{
		float speed = this.gameData.history.combatSettings.growthSpeedFactor;
		if (speed < 1f && ticks < 3600)
		{
			speed = 1f;
		}
		return (int)((float)ticks * speed + 0.9999f);
	}

	// Lays out a new base of the given pattern around pos, turned by yaw.
	public GrowthPattern_DFGround.Builder[] BakePatternBuilders(int patternIndex, int seed, Vector3 pos, float yaw)
	{
		GrowthPattern_DFGround pattern = new GrowthPattern_DFGround();
		pattern.LoadFromAsset(EnemyDFGroundSystem.kGroundPatternPath + patternIndex.ToString());
		pattern.Bake(seed, pos, yaw);
		GrowthPattern_DFGround.Builder[] result = pattern.builders;
		pattern.Free();
		return result;
	}

	public void RemoveEnemyDeferred(int enemyId)
	{
		this.removeEnemyList.Add(enemyId);
	}

	public void AddEnemyDeferred(int baseId, int builderIndex)
	{
		this.addEnemyList.Add((baseId, builderIndex));
	}

	public void InitiateUnitDeferred(int baseId, int formId, int portId, Vector3 pos, Quaternion rot, Vector3 vel, int tick)
	{
		this.initiateUnitList.Add((baseId, formId, portId, pos, rot, vel, tick));
	}

	public void ExecuteDeferredEnemyChange()
	{
		PlanetFactory planetFactory = this.Factory;
		for (int i = 0; i < this.removeEnemyList.Count; i++)
		{
			planetFactory.RemoveEnemyFinal(this.removeEnemyList[i]);
		}
		this.removeEnemyList.Clear();
		for (int i = 0; i < this.addEnemyList.Count; i++)
		{
			DFGBaseComponent dfBase = this.bases[this.addEnemyList[i].baseId];
			if (dfBase != null && dfBase.id == this.addEnemyList[i].baseId)
			{
				planetFactory.CreateEnemyFinal(this.addEnemyList[i].baseId, this.addEnemyList[i].builderIndex);
			}
		}
		this.addEnemyList.Clear();
	}

	public void ExecuteDeferredUnitFormation()
	{
		PlanetFactory planetFactory = this.Factory;
		for (int i = 0; i < this.initiateUnitList.Count; i++)
		{
			var item = this.initiateUnitList[i];
			DFGBaseComponent dfBase = this.bases[item.baseId];
			if (dfBase == null || dfBase.id != item.baseId)
			{
				continue;
			}
			EnemyFormation form = dfBase.forms[item.formId];
			if (form.units[item.portId] != 1)
			{
				continue;
			}
			form.units[item.portId] = 2;
			int enemyId = planetFactory.CreateEnemyFinal(item.formId + EnemyDFGroundSystem.kUnitProtoBase, item.baseId, item.portId, 0);
			if (enemyId == 0)
			{
				form.units[item.portId] = 1;
				continue;
			}
			ref EnemyData enemy = ref planetFactory.enemyPool[enemyId];
			enemy.pos = item.pos;
			enemy.rot = item.rot;
			enemy.vel = item.vel;
			ref EnemyUnitComponent unit = ref this.units.buffer[enemy.unitId];
			if (unit.id == enemy.unitId)
			{
				unit.baseId = item.baseId;
				unit.level = dfBase.evolve.level;
				unit.stateTick = (item.tick > 0) ? item.tick : 0;
				unit.behavior = (item.tick > 0) ? EEnemyBehavior.Initial : EEnemyBehavior.SeekForm;
			}
		}
		this.initiateUnitList.Clear();
	}

	// Calls out a unit waiting in a formation port; returns its unit id, or 0 when the port holds
	// none.
	public int ActivateUnit(int baseId, int formId, int portId, long gameTick)
	{
		DFGBaseComponent dfBase = this.bases[baseId];
		if (dfBase == null || dfBase.id != baseId)
		{
			return 0;
		}
		EnemyFormation form = dfBase.forms[formId];
		if (form.units[portId] != 1)
		{
			return 0;
		}
		PlanetFactory planetFactory = this.Factory;
		int enemyId = planetFactory.CreateEnemyFinal(formId + EnemyDFGroundSystem.kUnitProtoBase, baseId, portId, (int)(gameTick % 1512000L));
		if (enemyId == 0)
		{
			return 0;
		}
		form.units[portId] = 2;
		ref EnemyData enemy = ref planetFactory.enemyPool[enemyId];
		ref EnemyData core = ref planetFactory.enemyPool[dfBase.enemyId];
		enemy.pos = core.pos;
		enemy.rot = core.rot;
		ref EnemyUnitComponent unit = ref this.units.buffer[enemy.unitId];
		unit.baseId = baseId;
		unit.level = dfBase.evolve.level;
		return enemy.unitId;
	}

	// Sends a unit back into its port.
	public void DeactivateUnit(int unitId)
	{
		PlanetFactory planetFactory = this.Factory;
		int enemyId = this.units.buffer[unitId].enemyId;
		ref EnemyData enemy = ref planetFactory.enemyPool[enemyId];
		if (enemyId == 0 || enemy.id != enemyId)
		{
			return;
		}
		DFGBaseComponent dfBase = this.bases[this.units.buffer[unitId].baseId];
		int formId = enemy.protoId - EnemyDFGroundSystem.kUnitProtoBase;
		if (dfBase != null && formId >= 0 && formId < dfBase.forms.Length && dfBase.forms[formId].units[enemy.port] > 1)
		{
			dfBase.forms[formId].units[enemy.port] = 1;
		}
		planetFactory.RemoveEnemyFinal(enemyId);
	}

	// Where the player is, as the bases and units sense it.
	private void SensePlayer()
	{
		Player player = this.gameData.mainPlayer;
		bool onPlanet = player != null && player.isAlive && player.planetData == this.planet;
		this.local_player_exist_alive = onPlanet;
		this.local_player_grounded_alive = onPlanet && player.movementState <= EMovementState.Fly;
		if (onPlanet)
		{
			this.local_player_pos = player.position;
			this.local_player_pos_lf = player.position;
		}
	}

	public void GameTickLogic(long gameTick)
	{
		this.keytick_timer++;
		this.SensePlayer();
		PlanetFactory planetFactory = this.Factory;
		EnemyData[] enemyPool = planetFactory.enemyPool;
		DFGBaseComponent[] baseBuffer = this.bases.buffer;
		EAggressiveLevel agg = this.aggressiveLevel;
		SkillSystem skillSystem = planetFactory.sector.skillSystem;
		float altitude = this.planet.realRadius;
		int formTick = (int)(gameTick % 1512000L);
		int sensorKey = (int)(gameTick % 20L);
		EnemyUnitComponent[] unitBuffer = this.units.buffer;
		for (int i = 1; i < this.units.cursor; i++)
		{
			ref EnemyUnitComponent unit = ref unitBuffer[i];
			if (unit.id != i)
			{
				continue;
			}
			ref EnemyData enemy = ref enemyPool[unit.enemyId];
			if (enemy.id != unit.enemyId)
			{
				continue;
			}
			PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[enemy.modelIndex];
			if (i % 20 == sensorKey)
			{
				unit.SensorLogic_Ground(ref enemy, planetFactory, 10000, agg);
			}
			unit.UpdateFireCondition(pdesc);
			switch (unit.behavior)
			{
			case EEnemyBehavior.None:
				unit.RunBehavior_None(ref enemy);
				break;
			case EEnemyBehavior.Initial:
				unit.RunBehavior_Initial(ref enemy);
				break;
			case EEnemyBehavior.KeepForm:
				unit.RunBehavior_KeepForm(formTick, enemyPool, baseBuffer, altitude, ref enemy);
				break;
			case EEnemyBehavior.SeekForm:
				unit.RunBehavior_SeekForm_Ground(formTick, enemyPool, baseBuffer, altitude, ref enemy);
				break;
			case EEnemyBehavior.Defense:
				unit.RunBehavior_Defense_Ground(formTick, skillSystem, enemyPool, baseBuffer, altitude, ref enemy);
				break;
			case EEnemyBehavior.SeekTarget:
			case EEnemyBehavior.ApproachTarget:
				unit.RunBehavior_SeekTarget_Ground(planetFactory, ref enemy);
				break;
			case EEnemyBehavior.Engage:
			case EEnemyBehavior.OrbitTarget:
				unit.RunBehavior_Engage_Ground(planetFactory, ref enemy);
				break;
			}
		}
		EnemyBuilderComponent[] builderBuffer = this.builders.buffer;
		DFGTurretComponent[] turretBuffer = this.turrets.buffer;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (turretBuffer[i].id == i)
			{
				ref EnemyData enemy = ref enemyPool[turretBuffer[i].enemyId];
				turretBuffer[i].InternalUpdate(PlanetFactory.PrefabDescByModelIndex[enemy.modelIndex]);
				// The turret's state machine: a searching turret looks for a target on its tick of ten, an aiming one turns and fires.
				DFGBaseComponent dfBase = baseBuffer[turretBuffer[i].baseId];
				switch (turretBuffer[i].state)
				{
				case EDFTurretState.None:
					turretBuffer[i].NoneState();
					break;
				case EDFTurretState.Searching:
					if (turretBuffer[i].DetermineSearchTarget(gameTick))
					{
						turretBuffer[i].SearchTarget(planetFactory, dfBase, agg);
					}
					break;
				case EDFTurretState.Aiming:
					if (turretBuffer[i].target.id == 0)
					{
						turretBuffer[i].state = EDFTurretState.Searching;
					}
					turretBuffer[i].Aim(planetFactory, dfBase, builderBuffer, agg);
					break;
				}
				turretBuffer[i].LogicTick(builderBuffer, agg);
			}
		}
	}

	// Once a second per planet: the bases grow, build and make units.
	public void KeyTickLogic(long time)
	{
		this.keytick_timer = 0;
		PlanetFactory planetFactory = this.Factory;
		EAggressiveLevel agg = this.aggressiveLevel;
		this.maxAssaultWaves = (agg >= EAggressiveLevel.Rampage) ? 5 : ((agg >= EAggressiveLevel.Sharp) ? 4 : 3);
		bool isLocal = this.gameData.localPlanet == this.planet;
		EnemyBuilderComponent[] builderBuffer = this.builders.buffer;
		DFGBaseComponent[] baseBuffer = this.bases.buffer;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = baseBuffer[i];
			if (dfBase != null && dfBase.id == i && dfBase.builderId > 0)
			{
				dfBase.LogicTick(ref builderBuffer[dfBase.builderId], agg, time);
			}
		}
		DFGConnectorComponent[] connectorBuffer = this.connectors.buffer;
		for (int i = 1; i < this.connectors.cursor; i++)
		{
			if (connectorBuffer[i].id == i)
			{
				DFGBaseComponent dfBase = baseBuffer[connectorBuffer[i].baseId];
				if (dfBase != null)
				{
					connectorBuffer[i].LogicTick(dfBase, builderBuffer, this.truckSegments);
				}
			}
		}
		DFGReplicatorComponent[] replicatorBuffer = this.replicators.buffer;
		for (int i = 1; i < this.replicators.cursor; i++)
		{
			if (replicatorBuffer[i].id == i)
			{
				DFGBaseComponent dfBase = baseBuffer[replicatorBuffer[i].baseId];
				if (dfBase != null)
				{
					replicatorBuffer[i].LogicTick(dfBase, builderBuffer, agg, (dfBase.turboTicks > 0) ? 2f : 1f, isLocal);
				}
			}
		}
		DFGShieldComponent[] shieldBuffer = this.shields.buffer;
		for (int i = 1; i < this.shields.cursor; i++)
		{
			if (shieldBuffer[i].id == i)
			{
				DFGBaseComponent dfBase = baseBuffer[shieldBuffer[i].baseId];
				if (dfBase != null)
				{
					shieldBuffer[i].LogicTick(dfBase, builderBuffer, planetFactory.enemyAnimPool);
				}
			}
		}
		for (int i = 1; i < this.builders.cursor; i++)
		{
			ref EnemyBuilderComponent builder = ref builderBuffer[i];
			if (builder.id != i)
			{
				continue;
			}
			builder.LogicTick();
			ref EnemyData enemy = ref planetFactory.enemyPool[builder.enemyId];
			DFGBaseComponent dfBase = (enemy.owner > 0) ? baseBuffer[enemy.owner] : null;
			if (dfBase == null || dfBase.id != enemy.owner)
			{
				continue;
			}
			if (builder.state >= 3)
			{
				builder.BuildLogic_Ground(this, builderBuffer, dfBase);
			}
			builder.RefreshAnimation_Ground(dfBase.pbuilders, ref planetFactory.enemyAnimPool[builder.enemyId], false);
		}
	}

	// The bases decide whom to send their units against.
	public void DecisionAI()
	{
		EAggressiveLevel agg = this.aggressiveLevel;
		long gameTick = GameMain.gameTick;
		DFGBaseComponent[] baseBuffer = this.bases.buffer;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = baseBuffer[i];
			if (dfBase == null || dfBase.id != i)
			{
				continue;
			}
			dfBase.DetermineCurrentSensorRange(agg);
			if (agg > EAggressiveLevel.Passive)
			{
				dfBase.UpdateHatred(gameTick, 100, 4);
			}
		}
	}

	public void PostKeyTick()
	{
		this.ExecuteDeferredEnemyChange();
	}

	public void PostGameTick()
	{
		PlanetFactory planetFactory = this.Factory;
		Player player = this.gameData.mainPlayer;
		EAggressiveLevel agg = this.aggressiveLevel;
		DFGBaseComponent[] baseBuffer = this.bases.buffer;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = baseBuffer[i];
			if (dfBase != null && dfBase.id == i)
			{
				dfBase.PostGameTick(planetFactory, player);
			}
		}
		DFGTurretComponent[] turretBuffer = this.turrets.buffer;
		for (int i = 1; i < this.turrets.cursor; i++)
		{
			if (turretBuffer[i].id == i)
			{
				DFGBaseComponent dfBase = baseBuffer[turretBuffer[i].baseId];
				if (dfBase != null && dfBase.id == turretBuffer[i].baseId)
				{
					turretBuffer[i].PostGameTick(dfBase, planetFactory, agg);
				}
			}
		}
	}

	// A base is a pit once its core is gone and only its ruin is left.
	public bool IsBasePit(int baseId)
	{
		DFGBaseComponent dfBase = this.bases[baseId];
		if (dfBase == null || dfBase.id != baseId || dfBase.ruinId == 0)
		{
			return false;
		}
		return dfBase.enemyId == 0 || this.Factory.enemyPool[dfBase.enemyId].id != dfBase.enemyId;
	}

	// 0 when the base can be removed; otherwise bit 1: it is not a pit, bit 2: buildings remain,
	// bit 4: units remain.
	public int CheckBaseCanRemoved(int baseId)
	{
		int state = 0;
		if (!this.IsBasePit(baseId))
		{
			state |= 1;
		}
		EnemyData[] enemyPool = this.Factory.enemyPool;
		int cursor = this.Factory.enemyCursor;
		for (int i = 1; i < cursor; i++)
		{
			if (enemyPool[i].id == i && enemyPool[i].owner == baseId)
			{
				state |= enemyPool[i].dynamic ? 4 : 2;
			}
		}
		return state;
	}

	// Removes a base with everything it still owns, and its ruin when removeRuin is set.
	public void RemoveBase(int baseId, bool removeRuin)
	{
		DFGBaseComponent dfBase = this.bases[baseId];
		if (dfBase == null || dfBase.id != baseId)
		{
			return;
		}
		PlanetFactory planetFactory = this.Factory;
		EnemyData[] enemyPool = planetFactory.enemyPool;
		int cursor = planetFactory.enemyCursor;
		for (int i = 1; i < cursor; i++)
		{
			if (enemyPool[i].id == i && enemyPool[i].owner == baseId)
			{
				planetFactory.RemoveEnemyFinal(i);
			}
		}
		if (removeRuin && dfBase.ruinId > 0)
		{
			planetFactory.RemoveRuinWithComponet(dfBase.ruinId);
		}
		this.bases.Remove(baseId);
	}

	public void RemoveBasePit(int ruinId)
	{
		if (ruinId <= 0)
		{
			return;
		}
		DFGBaseComponent[] baseBuffer = this.bases.buffer;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			if (baseBuffer[i] != null && baseBuffer[i].id == i && baseBuffer[i].ruinId == ruinId)
			{
				this.RemoveBase(i, true);
				return;
			}
		}
		this.Factory.RemoveRuinWithComponet(ruinId);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.rtseed);
		w.Write(this.keytick_timer);
		w.Write(this.maxAssaultWaves);
		this.bases.Export(w);
		this.builders.Export(w);
		this.connectors.Export(w);
		this.replicators.Export(w);
		this.turrets.Export(w);
		this.shields.Export(w);
		this.units.Export(w);
		w.Write(this.truckSegments.Length);
		w.Write(this.truckSegments);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.rtseed = r.ReadInt32();
		this.keytick_timer = r.ReadInt32();
		this.maxAssaultWaves = r.ReadInt32();
		this.bases.Import(r);
		this.builders.Import(r);
		this.connectors.Import(r);
		this.replicators.Import(r);
		this.turrets.Import(r);
		this.shields.Import(r);
		this.units.Import(r);
		int length = r.ReadInt32();
		this.truckSegments = r.ReadBytes(length);
		for (int i = 1; i < this.bases.cursor; i++)
		{
			if (this.bases.buffer[i] != null && this.bases.buffer[i].id == i)
			{
				this.bases.buffer[i].groundSystem = this;
			}
		}
	}
}
