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

	/// <summary>
	/// Taken from the planet seed, then saved and restored with the system.
	/// </summary>
	public int rtseed;

	// Ticks since the last key tick.
	public int keytick_timer;

	/// <summary>
	/// Stays 3 until the first key tick, which sets it to 3, 4 or 5 by aggressiveness.
	/// </summary>
	public int maxAssaultWaves;

	/// <summary>
	/// SensePlayer refreshes both flags at the start of each game tick. Grounded means on this
	/// planet, alive and moving no higher than Fly.
	/// </summary>
	public bool local_player_exist_alive;

	public bool local_player_grounded_alive;

	/// <summary>
	/// While the player is away from this planet, both positions keep their last values. Read them
	/// only when local_player_exist_alive is set.
	/// </summary>
	public Vector3 local_player_pos;

	public VectorLF3 local_player_pos_lf;

	/// <summary>
	/// Each queue is drained in insertion order by its Execute method and cleared once drained.
	/// </summary>
	private List<int> removeEnemyList = new List<int>();

	private List<(int baseId, int builderIndex)> addEnemyList = new List<(int, int)>();

	private List<(int baseId, int formId, int portId, Vector3 pos, Quaternion rot, Vector3 vel, int tick)> initiateUnitList = new List<(int, int, int, Vector3, Quaternion, Vector3, int)>();

	/// <summary>
	/// Filled during the unit loop and worked through only after it, since DeactivateUnit removes
	/// the unit's enemy.
	/// </summary>
	private List<int> deactivateUnitList = new List<int>();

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
		// Starts at 1024 segments; ArrangeTruckSegments grows it when the rails need more.
		this.truckSegments = new byte[1024];
		this.maxAssaultWaves = 3;
	}

	/// <summary>
	/// The factory may still be null when the system is built. It is taken from the planet on first
	/// use and kept once found.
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

	/// <summary>
	/// Pending deferred changes are dropped, not applied. gameData is null afterwards, so no tick
	/// method can run on this system again.
	/// </summary>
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
		this.deactivateUnitList.Clear();
		this.factory = null;
		this.planet = null;
		this.gameData = null;
	}

	private EAggressiveLevel aggressiveLevel => this.gameData.history.combatSettings.aggressiveLevel;

	// One build chance a tick, at the speed the combat settings give the Dark Fog's growth.
	public int TicksToBuildChances(int ticks)
	{
		float speed = this.gameData.history.combatSettings.growthSpeedFactor;
		// A growth speed below 1 only takes hold for spans of 3600 ticks or more. Shorter spans
		// run at full speed.
		if (speed < 1f && ticks < 3600)
		{
			speed = 1f;
		}
		// Adding 0.9999 rounds any fraction of at least 0.0001 up. For example, 5 ticks at speed
		// 1.5 give 7.5, so 8 chances, and 3600 ticks at 0.5 give exactly 1800.
		return (int)((float)ticks * speed + 0.9999f);
	}

	// Lays out a new base of the given pattern on the ground below pos (where its relay hovers),
	// turned by yaw.
	public GrowthPattern_DFGround.Builder[] BakePatternBuilders(int patternIndex, int seed, Vector3 pos, float yaw)
	{
		GrowthPattern_DFGround pattern = new GrowthPattern_DFGround();
		// Pattern index 2 loads "Patterns/df-ground-2".
		pattern.LoadFromAsset(EnemyDFGroundSystem.kGroundPatternPath + patternIndex.ToString());
		// Scaling the normalized position to the planet radius puts the pattern's centre on the
		// surface straight below pos.
		pattern.Bake(seed, pos.normalized * this.planet.realRadius, yaw);
		GrowthPattern_DFGround.Builder[] result = pattern.builders;
		pattern.Free();
		// The new base's rails take up the truck segments after those of the bases here.
		int segCursor = 0;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = this.bases.buffer[i];
			// Skips slots whose base was removed (the id no longer matches) or that have no
			// pattern.
			if (dfBase != null && dfBase.id == i && dfBase.pbuilders != null)
			{
				for (int j = 0; j < dfBase.pbuilders.Length; j++)
				{
					if (dfBase.pbuilders[j].isConn)
					{
						int end = dfBase.pbuilders[j].truckSegOffset + EnemyDFGroundSystem.TruckSegmentCount(dfBase.pbuilders[j].length);
						// segCursor ends at the furthest end of any live base's rails, so space
						// freed by removed bases is not reused here.
						segCursor = (end > segCursor) ? end : segCursor;
					}
				}
			}
		}
		this.ArrangeTruckSegments(result, segCursor);
		return result;
	}

	// A rail carries a truck segment for every three metres of its length, as the renderer draws them.
	private static int TruckSegmentCount(float length)
	{
		// Adding 1 before truncating gives every rail at least one segment. A rail of length 10
		// gets 4 (10/3 + 1 = 4.33), and one of length 0 gets 1.
		return (int)(length / 3f + 1f);
	}

	// Lays the rails of a base one after the other in the truck segments from segCursor on, making
	// room as needed; returns where the next base's rails begin.
	private int ArrangeTruckSegments(GrowthPattern_DFGround.Builder[] pbuilders, int segCursor)
	{
		for (int i = 0; i < pbuilders.Length; i++)
		{
			if (pbuilders[i].isConn)
			{
				pbuilders[i].truckSegOffset = segCursor;
				segCursor += EnemyDFGroundSystem.TruckSegmentCount(pbuilders[i].length);
			}
		}
		// Grows to double the size, or to exactly segCursor when doubling is not enough. With 1024
		// segments, a cursor of 1500 gives 2048 and a cursor of 3000 gives 3000. Old bytes are
		// copied, so trucks on existing rails keep their place.
		if (segCursor > this.truckSegments.Length)
		{
			byte[] segments = new byte[this.truckSegments.Length * 2 > segCursor ? this.truckSegments.Length * 2 : segCursor];
			System.Array.Copy(this.truckSegments, segments, this.truckSegments.Length);
			this.truckSegments = segments;
		}
		// With no rails, segCursor comes back unchanged.
		return segCursor;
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
		// Count is read on every pass, so removals queued while this loop runs are done in the
		// same call, before the list is cleared.
		for (int i = 0; i < this.removeEnemyList.Count; i++)
		{
			planetFactory.RemoveEnemyFinal(this.removeEnemyList[i]);
		}
		this.removeEnemyList.Clear();
		for (int i = 0; i < this.addEnemyList.Count; i++)
		{
			// The base may have been removed since the request was queued; its slot id then no
			// longer matches.
			DFGBaseComponent dfBase = this.bases[this.addEnemyList[i].baseId];
			// Two builders may have asked for the same place; it is built once.
			if (dfBase != null && dfBase.id == this.addEnemyList[i].baseId && dfBase.pbuilders[this.addEnemyList[i].builderIndex].instId == 0)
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
			// A port value of 1 means a unit waits there, and 2 means it is out as an enemy.
			// Requests for any other port state are skipped.
			if (form.units[item.portId] != 1)
			{
				continue;
			}
			// The port is marked out before the enemy is created, and set back to 1 if creation
			// fails, so the unit stays in its port.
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
			enemy.hashAddress = planetFactory.hashSystemDynamic.UpdateObjectHashAddress(enemy.hashAddress, enemyId, item.pos, EObjectType.Enemy);
			ref EnemyUnitComponent unit = ref this.units.buffer[enemy.unitId];
			// With a tick above 0, the unit starts in Initial with that many state ticks.
			// Otherwise it starts in SeekForm with stateTick 0.
			if (unit.id == enemy.unitId)
			{
				unit.baseId = item.baseId;
				unit.baseEnemyId = dfBase.enemyId;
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
		// Unlike the deferred path, the port is marked out only after creation succeeds, so a
		// failed call leaves it at 1.
		int enemyId = planetFactory.CreateEnemyFinal(formId + EnemyDFGroundSystem.kUnitProtoBase, baseId, portId, (int)(gameTick % 1512000L));
		if (enemyId == 0)
		{
			return 0;
		}
		form.units[portId] = 2;
		ref EnemyData enemy = ref planetFactory.enemyPool[enemyId];
		ref EnemyData core = ref planetFactory.enemyPool[dfBase.enemyId];
		// The unit takes up its place in the formation at once.
		VectorLF3 pos = core.pos;
		// The seed is widened to long before the add so the sum cannot overflow. This is the same
		// seed-offset clock, modulo 151200, as formTick in GameTickLogic.
		enemy.Formation((int)(((long)this.planet.seed + gameTick) % 151200L), ref core, this.planet.realRadius, ref pos, ref enemy.rot, ref enemy.vel);
		enemy.pos = pos;
		enemy.hashAddress = planetFactory.hashSystemDynamic.UpdateObjectHashAddress(enemy.hashAddress, enemyId, (Vector3)pos, EObjectType.Enemy);
		ref EnemyUnitComponent unit = ref this.units.buffer[enemy.unitId];
		unit.baseId = baseId;
		unit.baseEnemyId = dfBase.enemyId;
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
		// The port goes back to 1 only if it was marked out. A proto outside the base's formations
		// leaves the ports alone, but the enemy is removed either way.
		if (dfBase != null && formId >= 0 && formId < dfBase.forms.Length && dfBase.forms[formId].units[enemy.port] > 1)
		{
			dfBase.forms[formId].units[enemy.port] = 1;
		}
		planetFactory.RemoveEnemyFinal(enemyId);
	}

	// Joins a new structure of a base into it: a rail links the builders at its two ends (and the
	// rails that end at a new structure link its builder), a replicator makes its base's units, a
	// shield guards the base.
	public void SetupReferenceOnEnemyCreate(int enemyId)
	{
		PlanetFactory planetFactory = this.Factory;
		ref EnemyData enemy = ref planetFactory.enemyPool[enemyId];
		DFGBaseComponent dfBase = this.bases[enemy.owner];
		int builderId = enemy.builderId;
		// An enemy with no builder, or one whose owning base was removed, gets no components here.
		if (dfBase == null || dfBase.id != enemy.owner || builderId == 0)
		{
			return;
		}
		GrowthPattern_DFGround.Builder[] pbuilders = dfBase.pbuilders;
		int pidx = this.builders.buffer[builderId].builderIndex;
		PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[enemy.modelIndex];
		int[] connections = pbuilders[pidx].connections;
		if (pbuilders[pidx].isConn)
		{
			ref DFGConnectorComponent conn = ref this.connectors.Add();
			conn.enemyId = enemyId;
			conn.builderId = builderId;
			conn.baseId = dfBase.id;
			conn.length = pbuilders[pidx].length;
			conn.matterSpeed = pbuilders[pidx].matterSpeed;
			// connections[0] and connections[1] are the rail's two ends. When an end is built
			// later, the branch below writes its builder id into the rail.
			conn.builderAId = pbuilders[connections[0]].instBuilderId;
			conn.builderBId = pbuilders[connections[1]].instBuilderId;
			enemy.dfGConnectorId = conn.id;
		}
		else
		{
			for (int i = 0; i < connections.Length; i++)
			{
				int connEnemyId = pbuilders[connections[i]].instId;
				int connId = (connEnemyId > 0) ? planetFactory.enemyPool[connEnemyId].dfGConnectorId : 0;
				if (connId > 0)
				{
					ref DFGConnectorComponent conn = ref this.connectors.buffer[connId];
					// Which end of the rail this builder sits at decides whether A or B is set.
					if (pbuilders[connections[i]].connections[0] == pidx)
					{
						conn.builderAId = builderId;
					}
					if (pbuilders[connections[i]].connections[1] == pidx)
					{
						conn.builderBId = builderId;
					}
				}
			}
		}
		if (pdesc.isDFGroundReplicator)
		{
			ref DFGReplicatorComponent rep = ref this.replicators.Add();
			rep.enemyId = enemyId;
			rep.builderId = builderId;
			rep.baseId = dfBase.id;
			rep.productId = pdesc.dfReplicatorProductId;
			rep.productFormId = DFGReplicatorComponent.ProductToForm(rep.productId);
			rep.productSpMatter = pdesc.dfReplicatorProductSpMatter;
			rep.productSpEnergy = pdesc.dfReplicatorProductSpEnergy;
			rep.productSpMax = pdesc.dfReplicatorProductSpMax;
			rep.turboSpeed = pdesc.dfReplicatorTurboSpeed;
			rep.unitSupply = pdesc.dfReplicatorUnitSupply;
			rep.productInitialPos = (Vector3)enemy.pos + enemy.rot * pdesc.dfReplicatorProductInitialPos;
			rep.productInitialRot = enemy.rot * pdesc.dfReplicatorProductInitialRot;
			rep.productInitialVel = enemy.rot * pdesc.dfReplicatorProductInitialVel;
			rep.productInitialTick = pdesc.dfReplicatorProductInitialTick;
			// A base that grew while nobody was near gets the units its replicator made meanwhile.
			int workTicks = pbuilders[pidx].workTicks / 2;
			int lastMatter = rep.unitSupply * rep.productSpMax;
			if (workTicks > lastMatter)
			{
				workTicks = lastMatter;
			}
			int unitCount = workTicks / rep.productSpMax;
			rep.productSp = workTicks % rep.productSpMax;
			for (int i = 0; i < unitCount; i++)
			{
				dfBase.forms[rep.productFormId].AddUnit();
			}
			enemy.dfGReplicatorId = rep.id;
		}
		// Passing true also finds a shield description on an inactive child of the prefab.
		if (pdesc.prefab.GetComponentInChildren<DFGShieldDesc>(true) != null)
		{
			ref DFGShieldComponent shield = ref this.shields.Add();
			shield.enemyId = enemyId;
			shield.builderId = builderId;
			shield.baseId = dfBase.id;
			enemy.dfGShieldId = shield.id;
		}
	}

	// Takes an enemy out of its base before it goes: a unit leaves its port, a structure its pattern
	// place, its components go, and a rail left with no end is taken away too.
	public void ClearReferencesOnEnemyRemove(int enemyId)
	{
		PlanetFactory planetFactory = this.Factory;
		ref EnemyData enemy = ref planetFactory.enemyPool[enemyId];
		// A stale owner id is treated as no base, so only the enemy's own components are removed.
		DFGBaseComponent dfBase = (enemy.owner > 0) ? this.bases[enemy.owner] : null;
		if (dfBase != null && dfBase.id != enemy.owner)
		{
			dfBase = null;
		}
		int formId = enemy.protoId - EnemyDFGroundSystem.kUnitProtoBase;
		// The port is freed only for a unit that is out (port value above 1) in a formation its
		// base has.
		if (dfBase != null && enemy.unitId != 0 && formId >= 0 && formId < dfBase.forms.Length && enemy.port > 0 && dfBase.forms[formId].units[enemy.port] > 1)
		{
			dfBase.forms[formId].RemoveUnit(enemy.port);
		}
		int builderId = enemy.builderId;
		if (builderId != 0)
		{
			int pidx = this.builders.buffer[builderId].builderIndex;
			// Pattern index 0 keeps its instance ids even when its enemy goes.
			if (dfBase != null && pidx > 0)
			{
				GrowthPattern_DFGround.Builder[] pbuilders = dfBase.pbuilders;
				int[] connections = pbuilders[pidx].connections;
				for (int i = 0; i < connections.Length; i++)
				{
					int connEnemyId = pbuilders[connections[i]].instId;
					int connId = (connEnemyId > 0) ? planetFactory.enemyPool[connEnemyId].dfGConnectorId : 0;
					if (connId > 0)
					{
						ref DFGConnectorComponent conn = ref this.connectors.buffer[connId];
						if (conn.builderAId == builderId)
						{
							conn.builderAId = 0;
						}
						if (conn.builderBId == builderId)
						{
							conn.builderBId = 0;
						}
						// A rail with neither end left goes too. It is queued rather than removed
						// at once.
						if (conn.builderAId == 0 && conn.builderBId == 0)
						{
							this.RemoveEnemyDeferred(connEnemyId);
						}
					}
				}
				pbuilders[pidx].instId = 0;
				pbuilders[pidx].instBuilderId = 0;
			}
			// The builder leaves the pool only after the rails have been checked against its id.
			this.builders.Remove(builderId);
		}
		if (enemy.dfGTurretId != 0)
		{
			this.turrets.Remove(enemy.dfGTurretId);
		}
		if (enemy.dfGConnectorId != 0)
		{
			this.connectors.Remove(enemy.dfGConnectorId);
		}
		if (enemy.dfGReplicatorId != 0)
		{
			this.replicators.Remove(enemy.dfGReplicatorId);
		}
		if (enemy.dfGShieldId != 0)
		{
			this.shields.Remove(enemy.dfGShieldId);
		}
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
		HashSystem hashSystemDynamic = planetFactory.hashSystemDynamic;
		float altitude = this.planet.realRadius;
		// The formation clock, offset by the planet seed as DFGBaseComponent.UnderAttack places the units.
		int formTick = (int)(((long)this.planet.seed + gameTick) % 151200L);
		int sensorKey = (int)(gameTick % 20L);
		EnemyDFHiveSystem.HatredFade(agg, out float fadeRatio, out int fadeOffset);
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = baseBuffer[i];
			if (dfBase != null && dfBase.id == i)
			{
				// Per-base counts are zeroed here and rebuilt by the unit loop below, so they hold
				// only this tick's values.
				dfBase.currentReadyUnitCount = 0;
				dfBase.currentReadyRaiderCount = 0;
				dfBase.currentReadyRangerCount = 0;
				dfBase.currentActivatedUnitCount = 0;
				dfBase.currentIncomingAssaultingUnitCount = 0;
				dfBase.currentClosetIncomingAssaultingUnitDist2 = 0.0;
			}
		}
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
			// Each unit senses and fades its hatred once every 20 ticks, spread by unit id. Unit
			// 45, for example, does so on ticks where gameTick % 20 is 5.
			if (i % 20 == sensorKey)
			{
				unit.hatred.Fade(fadeRatio, fadeOffset);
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
				unit.ReclaimThreatCarry(this);
				unit.RunBehavior_KeepForm(formTick, enemyPool, baseBuffer, altitude, ref enemy);
				// An idle unit back in its place goes into its port once its time is up and nothing hurts it.
				if (enemy.combatStatId == 0 && unit.stateTick == 0 && unit.behavior == EEnemyBehavior.KeepForm)
				{
					this.deactivateUnitList.Add(i);
				}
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
			enemy.hashAddress = hashSystemDynamic.UpdateObjectHashAddress(enemy.hashAddress, enemy.id, (Vector3)enemy.pos, EObjectType.Enemy);
			if (enemy.modelId != 0)
			{
				GameMain.gpuiManager.AlterModel(enemy.modelIndex, enemy.modelId, enemy.id, (Vector3)enemy.pos, enemy.rot, true);
			}
			// A unit whose base is gone still moves but is left out of every base's counts.
			DFGBaseComponent owner = (enemy.owner > 0) ? baseBuffer[enemy.owner] : null;
			if (owner == null || owner.id != enemy.owner)
			{
				continue;
			}
			owner.currentActivatedUnitCount++;
			if (unit.behavior >= EEnemyBehavior.SeekTarget && enemy.isAssaultingUnit)
			{
				// The assaulting unit nearest to its target is the one the assault marker follows.
				owner.currentIncomingAssaultingUnitCount++;
				double dist2 = ((Vector3)enemy.pos - unit.assaults.target).sqrMagnitude;
				// A distance of 0.0 stands for no assaulting unit found yet this tick.
				if (dist2 < owner.currentClosetIncomingAssaultingUnitDist2 || owner.currentClosetIncomingAssaultingUnitDist2 == 0.0)
				{
					owner.currentClosetIncomingAssaultingUnitDist2 = dist2;
					owner.currentIncomingAssaultingUnitPos = (Vector3)enemy.pos;
				}
			}
			else if (unit.behavior == EEnemyBehavior.KeepForm)
			{
				owner.currentReadyUnitCount++;
				if (unit.protoId == EnemyDFGroundSystem.kUnitProtoBase)
				{
					owner.currentReadyRaiderCount++;
				}
				else if (unit.protoId == EnemyDFGroundSystem.kUnitProtoBase + 1)
				{
					owner.currentReadyRangerCount++;
				}
			}
		}
		// Units are deactivated only after the loop, because DeactivateUnit removes the unit's
		// enemy.
		for (int i = 0; i < this.deactivateUnitList.Count; i++)
		{
			this.DeactivateUnit(this.deactivateUnitList[i]);
		}
		this.deactivateUnitList.Clear();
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
					// A turret that lost its target goes back to Searching but still runs Aim this
					// tick.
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
		// Rampage and above allow 5 waves, Sharp and above 4, and any lower level 3.
		this.maxAssaultWaves = (agg >= EAggressiveLevel.Rampage) ? 5 : ((agg >= EAggressiveLevel.Sharp) ? 4 : 3);
		bool isLocal = this.gameData.localPlanet == this.planet;
		EnemyBuilderComponent[] builderBuffer = this.builders.buffer;
		DFGBaseComponent[] baseBuffer = this.bases.buffer;
		DFGReplicatorComponent[] replicatorBuffer = this.replicators.buffer;
		// A formation holds as many units as the base's standing replicators supply.
		int assaultingBases = 0;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = baseBuffer[i];
			if (dfBase != null && dfBase.id == i)
			{
				for (int j = 0; j < dfBase.forms.Length; j++)
				{
					// Supply is recounted from zero before anything below runs, so every later
					// step in this tick sees this tick's totals.
					dfBase.forms[j].supply = 0;
				}
				if (dfBase.evolve.waveTicks > 0)
				{
					assaultingBases++;
				}
			}
		}
		for (int i = 1; i < this.replicators.cursor; i++)
		{
			// Only replicators whose builder state is above 0 add to supply.
			if (replicatorBuffer[i].id == i && builderBuffer[replicatorBuffer[i].builderId].state > 0)
			{
				DFGBaseComponent dfBase = baseBuffer[replicatorBuffer[i].baseId];
				if (dfBase != null && dfBase.id == replicatorBuffer[i].baseId)
				{
					dfBase.forms[replicatorBuffer[i].productFormId].supply += replicatorBuffer[i].unitSupply;
				}
			}
		}
		// The player standing on the planet threatens the bases as the combat settings weigh battle.
		ref CombatSettings combatSettings = ref this.gameData.history.combatSettings;
		// For example, a battleThreatFactor of 1.5 makes a grounded player weigh 1500. Off the
		// ground or away from the planet, the player weighs 0.
		float playerThreat = this.local_player_grounded_alive ? (combatSettings.battleThreatFactor * 1000f) : 0f;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			DFGBaseComponent dfBase = baseBuffer[i];
			if (dfBase != null && dfBase.id == i && dfBase.builderId > 0)
			{
				dfBase.LogicTick(ref builderBuffer[dfBase.builderId], agg, time);
				// assaultingBases counts the planet's bases with waveTicks above 0.
				dfBase.UpdateFactoryThreat(ref builderBuffer[dfBase.builderId], agg, combatSettings.powerThreatFactor, playerThreat, assaultingBases);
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
		for (int i = 1; i < this.replicators.cursor; i++)
		{
			if (replicatorBuffer[i].id == i)
			{
				DFGBaseComponent dfBase = baseBuffer[replicatorBuffer[i].baseId];
				if (dfBase != null)
				{
					// While turboTicks is above 0, the base's replicators run at speed 2 instead
					// of 1.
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
			// Only builders in state 3 or higher build, but every builder of a live base refreshes
			// its animation.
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
			// Sensor range is updated at every aggressiveness level; hatred only above Passive.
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

	// A base is a pit while its core lies destroyed (its builder at no sp) in its ruin.
	public bool IsBasePit(int baseId)
	{
		DFGBaseComponent dfBase = this.bases[baseId];
		// A base with no ruin is never a pit.
		if (dfBase == null || dfBase.id != baseId || dfBase.ruinId == 0)
		{
			return false;
		}
		return this.builders.buffer[dfBase.builderId].sp == 0;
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
		DFGBaseComponent dfBase = this.bases[baseId];
		EnemyData[] enemyPool = this.Factory.enemyPool;
		int cursor = this.Factory.enemyCursor;
		for (int i = 1; i < cursor; i++)
		{
			// The base's own core is left out. Dynamic enemies count as units and static ones as
			// buildings. For example, a base that is not a pit with two units out gives 1 | 4 = 5.
			if (enemyPool[i].id == i && enemyPool[i].owner == baseId && (dfBase == null || i != dfBase.enemyId))
			{
				state |= enemyPool[i].dynamic ? 4 : 2;
			}
		}
		// Units waiting in the formations' ports count as well.
		if (dfBase != null && dfBase.id == baseId && dfBase.totalUnitCount > 0)
		{
			state |= 4;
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
		// Every enemy the base owns goes, its core included, before the base leaves the pool.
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
		// A ruin id of 0 or less is ignored.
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
		// A ruin that no base owns is removed on its own.
		this.Factory.RemoveRuinWithComponet(ruinId);
	}

	public void Export(BinaryWriter w)
	{
		// Format version 0; Import reads this byte and ignores it. The field order here must match
		// Import exactly.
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
		// The length comes first so Import knows how many bytes to read.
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
		// The rails' truck segments are not saved with the pattern; they are laid out again.
		int segCursor = 0;
		for (int i = 1; i < this.bases.cursor; i++)
		{
			if (this.bases.buffer[i] != null && this.bases.buffer[i].id == i)
			{
				// Each base is pointed back at this system after loading.
				this.bases.buffer[i].groundSystem = this;
				// segCursor carries over from base to base, so their rails follow one another
				// without overlap. truckSegments grows if the saved array is too short.
				segCursor = this.ArrangeTruckSegments(this.bases.buffer[i].pbuilders, segCursor);
			}
		}
	}
}
