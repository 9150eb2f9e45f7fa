/*
 * Builds a read-only summary of one enemy, enemy formation or base-pit ruin by copying values out
 * of live sector and planet data. SetBriefInfo always starts with Reset and then chooses a branch:
 * a positive cluster id reads a formation, and otherwise a positive enemy id reads that enemy and
 * its components. Which data is read, space hive or planet factory, depends on the range astroId
 * falls in. Every lookup checks that the slot's id matches before it reads, and on a mismatch it
 * returns early with whatever fields are filled so far. A final step can turn a ruin into a
 * base-pit summary.
 */
using UnityEngine;

public class EnemyBriefInfo
{
	public int astroId;

	public int enemyId;

	public int enemyClusterId;

	public int enemyFormId;

	public int enemyPortId;

	public int enemyFormUnitCount;

	public bool isBasePit;

	public int protoId;

	public int modelIndex;

	public EnemyProto enemyProto;

	public PrefabDesc prefabDesc;

	public Vector3 pos;

	public int baseId;

	public int hiveIndex;

	public int level;

	public int exp;

	public int expNext;

	public int turboTicks;

	public int hp;

	public int hpMax;

	public int builderState;

	public int sp;

	public int spMax;

	public int productSp;

	public int productSpMax;

	public int buildRelaySp;

	public int buildRelaySpMax;

	public int buildTinderSp;

	public int buildTinderSpMax;

	public int relayCount;

	public int tinderCount;

	public int turretState;

	public int matter;

	public int matterMax;

	public int matterChange;

	public int energy;

	public int energyMax;

	public int energyChange;

	/// <summary>
	/// Set to 2 in both formation branches; for a single enemy it holds the unit's behavior cast to
	/// byte.
	/// </summary>
	public int unitState;

	/// <summary>
	/// 1 when the relay's direction is positive and its stage is at least -1, -1 when the direction
	/// is negative and the stage is at most 1, otherwise 0.
	/// </summary>
	public int relayState;

	public int tinderState;

	/// <summary>
	/// The tinder is checked after the relay, so when both apply the tinder's target is the one
	/// kept.
	/// </summary>
	public int targetAstroId;

	public EnemyBriefInfo()
	{
	}

	public void Reset()
	{
		astroId = 0;
		enemyId = 0;
		enemyClusterId = 0;
		enemyFormId = 0;
		enemyPortId = 0;
		enemyFormUnitCount = 0;
		isBasePit = false;
		protoId = 0;
		modelIndex = 0;
		enemyProto = null;
		prefabDesc = null;
		pos.x = 0f;
		pos.y = 0f;
		pos.z = 0f;
		baseId = 0;
		// Unlike every other field, hiveIndex resets to -1, and only the space enemy branch sets
		// it.
		hiveIndex = -1;
		level = 0;
		exp = (expNext = 0);
		turboTicks = 0;
		hp = (hpMax = 0);
		builderState = 0;
		sp = (spMax = 0);
		productSp = (productSpMax = 0);
		buildRelaySp = (buildRelaySpMax = 0);
		buildTinderSp = (buildTinderSpMax = 0);
		relayCount = 0;
		tinderCount = 0;
		turretState = 0;
		matter = (matterMax = (matterChange = 0));
		energy = (energyMax = (energyChange = 0));
		unitState = 0;
		relayState = 0;
		tinderState = 0;
		targetAstroId = 0;
	}

	/// <summary>
	/// Only calls Reset, so an instance can be reused after Free.
	/// </summary>
	public void Free()
	{
		Reset();
	}

	public void SetBriefInfo(SpaceSector _sector, int _astroId, int _enemyId, int _enemyClusterId, int _enemyFormId, int _enemyPortId, int _ruinId)
	{
		Reset();
		// With all three ids zero the summary stays in its reset state, astroId included.
		if (_enemyId == 0 && _enemyClusterId == 0 && _ruinId == 0)
		{
			return;
		}
		astroId = _astroId;
		enemyId = _enemyId;
		enemyClusterId = _enemyClusterId;
		enemyFormId = _enemyFormId;
		enemyPortId = _enemyPortId;
		// The cluster id is checked first, so when both a cluster id and an enemy id are given the
		// formation branch wins and the enemy id is only stored.
		if (enemyClusterId > 0)
		{
			if (astroId > 1000000)
			{
				// Cluster ids start at 1 and owners at 0, so cluster 1 becomes owner 0.
				int hiveOrder = enemyClusterId - 1;
				EnemyDFHiveSystem enemyDFHiveSystem = _sector.GetHiveByAstroId(astroId);
				if (enemyDFHiveSystem == null || enemyDFHiveSystem.hiveAstroId != astroId)
				{
					return;
				}
				// The prototype id counts down with the form, e.g. form 0 gives 8113 and form 2
				// gives 8111.
				protoId = 8113 - enemyFormId;
				enemyProto = LDB.enemies.Select(protoId);
				modelIndex = ((enemyProto != null) ? enemyProto.ModelIndex : 0);
				prefabDesc = ((enemyProto != null) ? enemyProto.prefabDesc : null);
				// The tick stays below 1512000 for non-negative sums, and adding the star seed
				// offsets it per star.
				long formationTick = (enemyDFHiveSystem.starData.seed + GameMain.gameTick) % 1512000;
				// A temporary record exists only so Formation can compute pose; it is not put in
				// any pool, and its pose is converted to a sector-relative position.
				EnemyData _data = default(EnemyData);
				_data.protoId = (short)protoId;
				_data.modelIndex = (short)(285 - enemyFormId);
				_data.owner = (short)hiveOrder;
				_data.port = (short)enemyPortId;
				_data.Formation((int)formationTick, (float)enemyDFHiveSystem.orbitRadius, ref _data.pos, ref _data.rot, ref _data.vel);
				pos = _sector.GetRelativePose(astroId, _data.pos, _data.rot).position;
				level = enemyDFHiveSystem.evolve.level;
				exp = enemyDFHiveSystem.evolve.expf;
				expNext = EvolveData.levelExps[level];
				// hp equals hpMax at the base value plus one upgrade step per level, e.g. base
				// 1000, step 50, level 3 gives 1150.
				hp = (hpMax = SkillSystem.HpMaxByModelIndex[modelIndex] + level * SkillSystem.HpUpgradeByModelIndex[modelIndex]);
				unitState = 2;
			}
			else if (astroId > 100 && astroId <= 204899 && astroId % 100 > 0)
			{
				PlanetFactory planetFactory = _sector.skillSystem.astroFactories[astroId];
				if (planetFactory == null)
				{
					return;
				}
				EnemyDFGroundSystem enemySystem = planetFactory.enemySystem;
				if (enemySystem == null)
				{
					return;
				}
				protoId = enemyFormId + 8128;
				enemyProto = LDB.enemies.Select(protoId);
				modelIndex = ((enemyProto != null) ? enemyProto.ModelIndex : 0);
				prefabDesc = ((enemyProto != null) ? enemyProto.prefabDesc : null);
				// Ground bases are indexed directly by the cluster id.
				DFGBaseComponent dFGBaseComponent = enemySystem.bases[enemyClusterId];
				if (dFGBaseComponent == null)
				{
					return;
				}
				ref EnemyData baseEnemy = ref planetFactory.enemyPool[dFGBaseComponent.enemyId];
				if (baseEnemy.id != dFGBaseComponent.enemyId)
				{
					return;
				}
				pos = (Vector3)baseEnemy.pos;
				level = dFGBaseComponent.evolve.level;
				exp = dFGBaseComponent.evolve.expf;
				expNext = EvolveData.levelExps[level];
				hp = (hpMax = SkillSystem.HpMaxByModelIndex[modelIndex] + level * SkillSystem.HpUpgradeByModelIndex[modelIndex]);
				// Ports run from 1 to portCount, so index 0 of units is never counted; only
				// entries equal to 1 add to the count.
				int[] units = dFGBaseComponent.forms[enemyFormId].units;
				for (int i = 1; i <= dFGBaseComponent.forms[enemyFormId].portCount; i++)
				{
					if (units[i] == 1)
					{
						enemyFormUnitCount++;
					}
				}
				unitState = 2;
			}
		}
		else if (enemyId > 0)
		{
			if (astroId > 1000000)
			{
				// The sector pool is indexed by enemyId, and the slot is used only if it still
				// holds that id.
				ref EnemyData enemy = ref _sector.enemyPool[enemyId];
				if (enemy.id != _enemyId)
				{
					return;
				}
				EnemyDFHiveSystem hiveByAstroId = _sector.GetHiveByAstroId(astroId);
				if (hiveByAstroId == null)
				{
					return;
				}
				protoId = enemy.protoId;
				modelIndex = enemy.modelIndex;
				enemyProto = LDB.enemies.Select(protoId);
				prefabDesc = ((enemyProto != null) ? enemyProto.prefabDesc : null);
				// The enemy's own astroId, not the argument, decides whether pos is copied as is
				// or converted with GetRelativePose.
				int id = enemy.astroId;
				if (id > 100 && id <= 204899 && id % 100 > 0)
				{
					pos = (Vector3)enemy.pos;
				}
				else
				{
					pos = _sector.GetRelativePose(id, enemy.pos, enemy.rot).position;
				}
				hiveIndex = hiveByAstroId.hiveOrbitIndex;
				level = hiveByAstroId.evolve.level;
				exp = hiveByAstroId.evolve.expf;
				expNext = EvolveData.levelExps[level];
				// A live combat stat gives current hp; otherwise both values come from the level
				// formula.
				if (enemy.combatStatId > 0)
				{
					ref CombatStat combatStat = ref _sector.skillSystem.combatStats.buffer[enemy.combatStatId];
					hp = combatStat.hp;
					hpMax = combatStat.hpMax;
				}
				else
				{
					hp = (hpMax = SkillSystem.HpMaxByModelIndex[modelIndex] + level * SkillSystem.HpUpgradeByModelIndex[modelIndex]);
				}
				if (enemy.builderId > 0)
				{
					ref EnemyBuilderComponent builder = ref hiveByAstroId.builders.buffer[enemy.builderId];
					if (builder.id == enemy.builderId)
					{
						builderState = builder.state;
						sp = builder.sp;
						spMax = builder.spMax;
						matter = builder.matter;
						matterMax = builder.maxMatter;
						// While sp is below spMax, matter drains by spMatter; afterwards a
						// positive genMatter is shown, and otherwise matterChange stays 0.
						if (sp < spMax)
						{
							matterChange = -builder.spMatter;
						}
						else if (builder.genMatter > 0)
						{
							matterChange = builder.genMatter;
						}
						energy = builder.energy;
						energyMax = builder.maxEnergy;
						if (sp >= spMax)
						{
							// After building, state below 4 uses idle draw and 4 or more uses work
							// draw, plus generation, e.g. idle 5, gen 8 gives +3.
							energyChange = ((builderState < 4) ? (-builder.idleEnergy) : (-builder.workEnergy)) + builder.genEnergy;
						}
						else
						{
							energyChange = -builder.spEnergy;
						}
					}
				}
				if (enemy.dfSReplicatorId > 0)
				{
					ref DFSReplicatorComponent replicator = ref hiveByAstroId.replicators.buffer[enemy.dfSReplicatorId];
					// builderState is filled by the builder step above, so this must run after it;
					// without a builder productSp stays 0.
					if (replicator.id == enemy.dfSReplicatorId && builderState >= 4)
					{
						productSp = replicator.productSp;
						productSpMax = replicator.productSpMax;
					}
				}
				if (enemy.dfSTurretId > 0)
				{
					ref DFSTurretComponent turret = ref hiveByAstroId.turrets.buffer[enemy.dfSTurretId];
					if (turret.id == enemy.dfSTurretId)
					{
						turretState = (byte)turret.state;
					}
				}
				if (enemy.unitId > 0)
				{
					ref EnemyUnitComponent unit = ref hiveByAstroId.units.buffer[enemy.unitId];
					if (unit.id == enemy.unitId)
					{
						unitState = (byte)unit.behavior;
					}
				}
				if (enemy.dfRelayId > 0)
				{
					DFRelayComponent relay = hiveByAstroId.relays.buffer[enemy.dfRelayId];
					// Relay entries are object references, so the slot can be null as well as hold
					// another id.
					if (relay != null && relay.id == enemy.dfRelayId)
					{
						if (relay.direction > 0 && relay.stage >= -1)
						{
							relayState = 1;
							targetAstroId = relay.targetAstroId;
						}
						else if (relay.direction < 0 && relay.stage <= 1)
						{
							relayState = -1;
						}
					}
				}
				if (enemy.dfTinderId > 0)
				{
					ref DFTinderComponent tinder = ref hiveByAstroId.tinders.buffer[enemy.dfTinderId];
					if (tinder.id == enemy.dfTinderId && tinder.direction > 0 && tinder.stage >= -1)
					{
						tinderState = 1;
						targetAstroId = tinder.targetHiveAstroId;
					}
				}
				if (enemy.dfSCoreId > 0)
				{
					ref DFSCoreComponent core = ref hiveByAstroId.cores.buffer[enemy.dfSCoreId];
					if (core.id == enemy.dfSCoreId)
					{
						relayCount = hiveByAstroId.relayCount;
						tinderCount = hiveByAstroId.tinderCount;
						// Build progress is copied only while positive; otherwise both values stay
						// 0 from Reset.
						if (core.buildRelaySp > 0)
						{
							buildRelaySp = core.buildRelaySp;
							buildRelaySpMax = core.buildRelaySpMax;
						}
						if (core.buildTinderSp > 0)
						{
							buildTinderSp = core.buildTinderSp;
							buildTinderSpMax = core.buildTinderSpMax;
						}
					}
				}
			}
			else if (astroId > 100 && astroId <= 204899 && astroId % 100 > 0)
			{
				PlanetFactory planetFactory2 = _sector.skillSystem.astroFactories[astroId];
				if (planetFactory2 == null)
				{
					return;
				}
				ref EnemyData groundEnemy = ref planetFactory2.enemyPool[enemyId];
				if (groundEnemy.id != enemyId)
				{
					return;
				}
				EnemyDFGroundSystem enemySystem2 = planetFactory2.enemySystem;
				if (enemySystem2 == null)
				{
					return;
				}
				protoId = groundEnemy.protoId;
				modelIndex = groundEnemy.modelIndex;
				enemyProto = LDB.enemies.Select(protoId);
				prefabDesc = ((enemyProto != null) ? enemyProto.prefabDesc : null);
				pos = (Vector3)groundEnemy.pos;
				DFGBaseComponent dFGBaseComponent2 = null;
				// A positive owner is used as a base index; if that base's id differs, the enemy
				// is treated as having no base.
				if (groundEnemy.owner > 0)
				{
					dFGBaseComponent2 = enemySystem2.bases[groundEnemy.owner];
					if (dFGBaseComponent2.id != groundEnemy.owner)
					{
						dFGBaseComponent2 = null;
					}
				}
				if (dFGBaseComponent2 != null)
				{
					baseId = dFGBaseComponent2.id;
					level = dFGBaseComponent2.evolve.level;
					exp = dFGBaseComponent2.evolve.expf;
					expNext = EvolveData.levelExps[level];
					turboTicks = dFGBaseComponent2.turboTicks;
					// Marked as base pit only for an enemy that is itself a base and whose base
					// IsBasePit reports true.
					if (groundEnemy.dfGBaseId > 0 && enemySystem2.IsBasePit(dFGBaseComponent2.id))
					{
						isBasePit = true;
					}
				}
				if (groundEnemy.combatStatId > 0)
				{
					ref CombatStat groundCombatStat = ref _sector.skillSystem.combatStats.buffer[groundEnemy.combatStatId];
					hp = groundCombatStat.hp;
					hpMax = groundCombatStat.hpMax;
				}
				else
				{
					hp = (hpMax = SkillSystem.HpMaxByModelIndex[modelIndex] + level * SkillSystem.HpUpgradeByModelIndex[modelIndex]);
				}
				if (groundEnemy.builderId > 0)
				{
					ref EnemyBuilderComponent groundBuilder = ref enemySystem2.builders.buffer[groundEnemy.builderId];
					if (groundBuilder.id == groundEnemy.builderId)
					{
						builderState = groundBuilder.state;
						sp = groundBuilder.sp;
						spMax = groundBuilder.spMax;
						matter = groundBuilder.matter;
						matterMax = groundBuilder.maxMatter;
						if (sp < spMax)
						{
							matterChange = -groundBuilder.spMatter;
						}
						else if (groundBuilder.genMatter > 0)
						{
							matterChange = groundBuilder.genMatter;
						}
						energy = groundBuilder.energy;
						energyMax = groundBuilder.maxEnergy;
						if (sp >= spMax)
						{
							energyChange = ((builderState < 4) ? (-groundBuilder.idleEnergy) : (-groundBuilder.workEnergy)) + groundBuilder.genEnergy;
						}
						else
						{
							energyChange = -groundBuilder.spEnergy;
						}
						// For the base enemy itself, the base's current matter gen and energy use
						// replace the builder values computed just above.
						if (groundEnemy.dfGBaseId > 0 && dFGBaseComponent2 != null)
						{
							matterChange = dFGBaseComponent2.currentMatterGen;
							energyChange = -dFGBaseComponent2.currentEnergyUse;
						}
					}
				}
				if (groundEnemy.dfGReplicatorId > 0)
				{
					ref DFGReplicatorComponent groundReplicator = ref enemySystem2.replicators.buffer[groundEnemy.dfGReplicatorId];
					if (groundReplicator.id == groundEnemy.dfGReplicatorId && builderState >= 4)
					{
						productSp = groundReplicator.productSp;
						productSpMax = groundReplicator.productSpMax;
					}
				}
				if (groundEnemy.dfGTurretId > 0)
				{
					ref DFGTurretComponent groundTurret = ref enemySystem2.turrets.buffer[groundEnemy.dfGTurretId];
					if (groundTurret.id == groundEnemy.dfGTurretId)
					{
						turretState = (byte)groundTurret.state;
					}
				}
				if (groundEnemy.unitId > 0)
				{
					ref EnemyUnitComponent groundUnit = ref enemySystem2.units.buffer[groundEnemy.unitId];
					if (groundUnit.id == groundEnemy.unitId)
					{
						unitState = (byte)groundUnit.behavior;
					}
				}
			}
		}
		// Runs only if no early return happened; it is skipped without a ruin id, when the summary
		// is already a base pit, or when astroId is outside the planet-factory range used above.
		if (_ruinId <= 0 || isBasePit || (astroId <= 100 || astroId > 204899) || astroId % 100 <= 0)
		{
			return;
		}
		PlanetFactory planetFactory3 = _sector.skillSystem.astroFactories[astroId];
		if (planetFactory3 != null)
		{
			ref RuinData ruin = ref planetFactory3.ruinPool[_ruinId];
			// The ruin counts only if its slot holds this id and its modelIndex is 406; it then
			// replaces pos and marks the summary as a base pit.
			if (ruin.id > 0 && ruin.id == _ruinId && ruin.modelIndex == 406)
			{
				pos = ruin.pos;
				isBasePit = true;
			}
		}
	}
}
