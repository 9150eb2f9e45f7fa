using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Every skill in flight (shots, beams, missiles, blasts) of the mecha, turrets, fighters and the
// Dark Fog, the combat stats (hp records) of whatever they hit, and the hit effects.
public class SkillSystem
{
	public delegate void EnemyKilledHandler(SkillTarget killer, ref EnemyData enemy);

	public delegate void EntityKilledHandler(SkillTarget killer, ref EntityData entity);

	public SpaceSector sector;

	public GameData gameData;

	public Mecha mecha;

	public SkillAudioLogic audio;

	// Factories by astro id, so a skill on a planet finds its factory directly.
	public PlanetFactory[] astroFactories;

	public int localAstroId;

	public int localPlanetAstroId;

	public int playerAstroId;

	public float playerAltL;

	public float playerEnergyShieldRadius;

	public Vector3 playerSkillTargetL;

	public Vector3 playerSkillCastRightL;

	public Vector3 playerVelocityL;

	public VectorLF3 playerSkillTargetU;

	public Vector3 playerVelocityU;

	public Quaternion playerRotU;

	// Per-tick copies of the combat settings that the enemies' hatred code reads.
	public int maxHatredSpaceTmp;

	public int maxHatredSpaceHiveTmp;

	public float enemyAggressiveHatredCoefTmp;

	public HashSet<SkillTarget> removedSkillTargets = new HashSet<SkillTarget>();

	// Index of the ray test that DeterminePlanetATFieldRaytestInStar queued last.
	public int lastRayTestId;

	public DataPool<CombatStat> combatStats;

	public DataPoolRenderer<ParticleData>[] hitEffects;

	public DataPoolRenderer<LocalGeneralProjectile> localGeneralProjectiles;

	public DataPoolRenderer<LocalGeneralProjectile> mechaLocalGaussProjectiles;

	public DataPoolRenderer<LocalGeneralProjectile> turretGaussProjectiles;

	public DataPoolRenderer<LocalGeneralProjectile> fighterPlasmas;

	public DataPoolRenderer<LocalGeneralProjectile> fighterShieldPlasmas;

	public DataPoolRenderer<LocalGeneralProjectile> rangerPlasmas;

	public DataPoolRenderer<LocalGeneralProjectile> guardianPlasmas;

	public DataPoolRenderer<LocalGeneralProjectile> dfgTowerPlasmas;

	public DataPoolRenderer<LocalLaserOneShot> localLaserOneShots;

	public DataPoolRenderer<LocalLaserOneShot> mechaLocalLaserOneShots;

	public DataPoolRenderer<LocalLaserOneShot> raiderLasers;

	public DataPoolRenderer<LocalLaserOneShot> dfgTowerLasers;

	public DataPoolRenderer<LocalLaserOneShot> fighterLasers;

	public DataPoolRenderer<LocalLaserContinuous> localLaserContinuous;

	public DataPoolRenderer<LocalLaserContinuous> turretLaserContinuous;

	public DataPoolRenderer<LocalCannonade> localCannonades;

	public DataPoolRenderer<LocalCannonade> mechaLocalCannonades;

	public DataPoolRenderer<LocalCannonade> turretCannonades;

	public DataPoolRenderer<GeneralProjectile> generalProjectiles;

	public DataPoolRenderer<GeneralProjectile> mechaPlasmas;

	public DataPoolRenderer<GeneralProjectile> mechaSpaceGaussProjectiles;

	public DataPoolRenderer<GeneralProjectile> turretPlasmas;

	public DataPoolRenderer<GeneralProjectile> lancerSpacePlasma;

	public DataPoolRenderer<GeneralProjectile> dfsTowerPlasmas;

	public DataPoolRenderer<GeneralProjectile> warshipTypeFPlasmas;

	public DataPoolRenderer<GeneralProjectile> warshipTypeAPlasmas;

	public DataPoolRenderer<GeneralMissile> mechaMissiles;

	public DataPoolRenderer<GeneralMissile> turretMissiles;

	public DataPoolRenderer<GeneralCannonade> mechaSpaceCannonades;

	public DataPoolRenderer<GeneralExpImpProjectile> humpbackProjectiles;

	public DataPool<SpaceLaserOneShot> spaceLaserOneShots;

	public DataPool<SpaceLaserOneShot> mechaSpaceLaserOneShots;

	public DataPool<SpaceLaserOneShot> lancerLaserOneShots;

	public DataPool<SpaceLaserOneShot> dfsTowerLasers;

	public DataPool<SpaceLaserOneShot> warshipTypeFLasers;

	public DataPool<SpaceLaserSweep> spaceLaserSweeps;

	public DataPool<SpaceLaserSweep> lancerLaserSweeps;

	public GenericRenderer<SpaceLaserOneShotRenderingData> spaceLaserOneShotRenderer;

	public GenericRenderer<SpaceLaserOneShotRenderingData> mechaSpaceLaserOneShotRenderer;

	public GenericRenderer<SpaceLaserOneShotRenderingData> lancerLaserOneShotRenderer;

	public GenericRenderer<SpaceLaserOneShotRenderingData> dfsTowerLaserRenderer;

	public GenericRenderer<SpaceLaserOneShotRenderingData> warshipTypeFLaserRenderer;

	public GenericRenderer<SpaceLaserOneShotRenderingData> spaceLaserSweepRenderer;

	public GenericRenderer<SpaceLaserOneShotRenderingData> lancerLaserSweepRenderer;

	public DataPoolRenderer<GeneralMissile> turretMissileRenderer;

	public VFTrailRenderer turretMissileTrails;

	public EnemyKilledHandler onEnemyKilled;

	public EntityKilledHandler onEntityKilled;

	public const float localCannonadeBlastRadius0 = 3f;

	public const float localCannonadeBlastRadius1 = 8f;

	public const float localCannonadeBlastFalloff = 0.5f;

	public const float spaceCannonadeBlastRadius0 = 30f;

	public const float spaceCannonadeBlastRadius1 = 80f;

	public const float spaceCannonadeBlastFalloff = 0.5f;

	public const float plasmaDamageRadius1 = 10f;

	public const float plasmaDamageFalloff = 0.5f;

	public const float antimatterDamageRadius1 = 20f;

	public const float antimatterDamageFalloff = 0.5f;

	// Per model index: rough size, collider complexity (0 none, 1 one sphere, 2 a collider chain)
	// and hp, taken from the model table.
	public static float[] RoughHeightByModelIndex;

	public static float[] RoughRadiusByModelIndex;

	public static float[] RoughWidthByModelIndex;

	public static byte[] ColliderComplexityByModelIndex;

	public static int[] HpMaxByModelIndex;

	public static int[] HpUpgradeByModelIndex;

	public static int[] HpRecoverByModelIndex;

	static SkillSystem()
	{
		// The arrays are allocated before the model table check, so they are never null. Without
		// models every entry stays 0.
		RoughHeightByModelIndex = new float[ModelProto.MAX_ARRAY_SIZE];
		RoughRadiusByModelIndex = new float[ModelProto.MAX_ARRAY_SIZE];
		RoughWidthByModelIndex = new float[ModelProto.MAX_ARRAY_SIZE];
		ColliderComplexityByModelIndex = new byte[ModelProto.MAX_ARRAY_SIZE];
		HpMaxByModelIndex = new int[ModelProto.MAX_ARRAY_SIZE];
		HpUpgradeByModelIndex = new int[ModelProto.MAX_ARRAY_SIZE];
		HpRecoverByModelIndex = new int[ModelProto.MAX_ARRAY_SIZE];
		if (LDB.models == null)
		{
			return;
		}
		ModelProto[] dataArray = LDB.models.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			ModelProto modelProto = dataArray[i];
			int id = modelProto.ID;
			// Id 0 and out-of-range ids are skipped, so index 0 keeps zeros. An object with model
			// 0 therefore gets hp 1 in GetCombatStat.
			if (id <= 0 || id >= ModelProto.MAX_ARRAY_SIZE)
			{
				continue;
			}
			HpMaxByModelIndex[id] = modelProto.HpMax;
			HpUpgradeByModelIndex[id] = modelProto.HpUpgrade;
			HpRecoverByModelIndex[id] = modelProto.HpRecover;
			PrefabDesc prefabDesc = modelProto.prefabDesc;
			if (prefabDesc != null)
			{
				RoughHeightByModelIndex[id] = prefabDesc.roughHeight;
				RoughWidthByModelIndex[id] = prefabDesc.roughWidth;
				// Radius is half the larger extent. Example: width 4 and height 10 give 5.
				RoughRadiusByModelIndex[id] = Mathf.Max(prefabDesc.roughWidth, prefabDesc.roughHeight) * 0.5f;
				int colliderCount = (prefabDesc.colliders == null) ? 0 : prefabDesc.colliders.Length;
				// Any count above two is stored as 2, so the value always fits 0..2.
				ColliderComplexityByModelIndex[id] = (byte)((colliderCount > 2) ? 2 : colliderCount);
			}
		}
	}

	public SkillSystem(SpaceSector _sector)
	{
		this.sector = _sector;
		this.gameData = _sector.gameData;
		this.combatStats = new DataPool<CombatStat>();
		this.combatStats.Reset();
		CombatConfig combat = Configs.combat;
		// One hit-effect pool per configured descriptor, or 40 with no combat config. Pools built
		// without a descriptor get no renderer.
		int hitCount = (combat != null && combat.skillHitDescs != null) ? combat.skillHitDescs.Length : 40;
		this.hitEffects = new DataPoolRenderer<ParticleData>[hitCount];
		for (int i = 0; i < hitCount; i++)
		{
			this.hitEffects[i] = SkillSystem.NewPool<ParticleData>((combat != null) ? combat.skillHitDescs[i] : null);
		}
		this.localGeneralProjectiles = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.localGeneralProjectileDesc);
		this.mechaLocalGaussProjectiles = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.mechaLocalGaussProjectileDesc);
		this.turretGaussProjectiles = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.turretGaussGeneralDesc);
		this.fighterPlasmas = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.fighterPlasmaDesc);
		this.fighterShieldPlasmas = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.fighterShieldPlasmaDesc);
		this.rangerPlasmas = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.rangerPlasmaDesc);
		this.guardianPlasmas = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.guardianPlasmaDesc);
		this.dfgTowerPlasmas = SkillSystem.NewPool<LocalGeneralProjectile>(combat?.dfgTowerPlasmaDesc);
		this.localLaserOneShots = SkillSystem.NewPool<LocalLaserOneShot>(combat?.localLaserOneShotDesc);
		this.mechaLocalLaserOneShots = SkillSystem.NewPool<LocalLaserOneShot>(combat?.mechaLocalLaserDesc);
		this.raiderLasers = SkillSystem.NewPool<LocalLaserOneShot>(combat?.raiderLaserDesc);
		this.dfgTowerLasers = SkillSystem.NewPool<LocalLaserOneShot>(combat?.dfgTowerLaserDesc);
		this.fighterLasers = SkillSystem.NewPool<LocalLaserOneShot>(combat?.fighterLaserDesc);
		this.localLaserContinuous = SkillSystem.NewPool<LocalLaserContinuous>(combat?.localLaserContinuousDesc);
		this.turretLaserContinuous = SkillSystem.NewPool<LocalLaserContinuous>(combat?.turretLaserContinuousDesc);
		// Cannonades are created with no descriptor, so no renderer is initialised for them.
		this.localCannonades = SkillSystem.NewPool<LocalCannonade>(null);
		this.mechaLocalCannonades = SkillSystem.NewPool<LocalCannonade>(null);
		this.turretCannonades = SkillSystem.NewPool<LocalCannonade>(null);
		this.generalProjectiles = SkillSystem.NewPool<GeneralProjectile>(combat?.generalProjectileDesc);
		this.mechaPlasmas = SkillSystem.NewPool<GeneralProjectile>(combat?.mechaPlasmaDesc);
		this.mechaSpaceGaussProjectiles = SkillSystem.NewPool<GeneralProjectile>(combat?.mechaSpaceGaussProjectileDesc);
		this.turretPlasmas = SkillSystem.NewPool<GeneralProjectile>(combat?.turretPlasmaDesc);
		this.lancerSpacePlasma = SkillSystem.NewPool<GeneralProjectile>(combat?.lancerPlasmaDesc);
		this.dfsTowerPlasmas = SkillSystem.NewPool<GeneralProjectile>(combat?.dfsTowerPlasmaDesc);
		this.warshipTypeFPlasmas = SkillSystem.NewPool<GeneralProjectile>(combat?.warshipTypeFPlasmaDesc);
		this.warshipTypeAPlasmas = SkillSystem.NewPool<GeneralProjectile>(combat?.warshipTypeAPlasmaDesc);
		this.mechaMissiles = SkillSystem.NewPool<GeneralMissile>(combat?.mechaMissileDesc);
		this.turretMissiles = SkillSystem.NewPool<GeneralMissile>(combat?.turretMissileDesc);
		// This is the same object as turretMissiles, not a second pool. Resetting or freeing
		// either affects both.
		this.turretMissileRenderer = this.turretMissiles;
		this.mechaSpaceCannonades = SkillSystem.NewPool<GeneralCannonade>(null);
		this.humpbackProjectiles = SkillSystem.NewPool<GeneralExpImpProjectile>(combat?.humpbackProjectileDesc);
		this.spaceLaserOneShots = SkillSystem.NewDataPool<SpaceLaserOneShot>();
		this.mechaSpaceLaserOneShots = SkillSystem.NewDataPool<SpaceLaserOneShot>();
		this.lancerLaserOneShots = SkillSystem.NewDataPool<SpaceLaserOneShot>();
		this.dfsTowerLasers = SkillSystem.NewDataPool<SpaceLaserOneShot>();
		this.warshipTypeFLasers = SkillSystem.NewDataPool<SpaceLaserOneShot>();
		this.spaceLaserSweeps = SkillSystem.NewDataPool<SpaceLaserSweep>();
		this.lancerLaserSweeps = SkillSystem.NewDataPool<SpaceLaserSweep>();
		this.spaceLaserOneShotRenderer = this.NewRenderer(combat?.spaceLaserOneShotDesc, this.spaceLaserOneShots);
		this.mechaSpaceLaserOneShotRenderer = this.NewRenderer(combat?.mechaSpaceLaserDesc, this.mechaSpaceLaserOneShots);
		this.lancerLaserOneShotRenderer = this.NewRenderer(combat?.lancerLaserOneShotDesc, this.lancerLaserOneShots);
		this.dfsTowerLaserRenderer = this.NewRenderer(combat?.dfsTowerLaserOneShotDesc, this.dfsTowerLasers);
		this.warshipTypeFLaserRenderer = this.NewRenderer(combat?.warshipTypeFLaserDesc, this.warshipTypeFLasers);
		this.spaceLaserSweepRenderer = this.NewRenderer(combat?.spaceLaserSweepDesc, this.spaceLaserSweeps);
		this.lancerLaserSweepRenderer = this.NewRenderer(combat?.lancerLaserSweepDesc, this.lancerLaserSweeps);
		this.turretMissileTrails = new VFTrailRenderer();
		if (combat != null && combat.turretMissileTrailDesc != null)
		{
			this.turretMissileTrails.InitRenderer(combat.turretMissileTrailDesc, 16);
		}
		this.audio = new SkillAudioLogic();
	}

	private static DataPoolRenderer<T> NewPool<T>(RenderableObjectDesc desc) where T : struct, IPoolElement
	{
		DataPoolRenderer<T> pool = new DataPoolRenderer<T>();
		if (desc != null)
		{
			pool.InitRenderer(desc);
		}
		// Reset runs whether or not a renderer was set up, so every pool starts empty.
		pool.ResetPool();
		return pool;
	}

	private static DataPool<T> NewDataPool<T>() where T : struct, IPoolElement
	{
		DataPool<T> pool = new DataPool<T>();
		pool.Reset();
		return pool;
	}

	private GenericRenderer<SpaceLaserOneShotRenderingData> NewRenderer(RenderableObjectDesc desc, DataPool<SpaceLaserOneShot> pool)
	{
		GenericRenderer<SpaceLaserOneShotRenderingData> renderer = new GenericRenderer<SpaceLaserOneShotRenderingData>();
		// The callback captures this renderer and pool and reads the pool's contents whenever the
		// renderer asks for instances.
		System.Action determine = () => this.DetermineLaserInstances(renderer, pool);
		if (desc != null)
		{
			renderer.Init(desc, determine);
		}
		else
		{
			// Without a descriptor the renderer is not initialised but still gets the callback.
			renderer.DetermineInstanceArray = determine;
		}
		return renderer;
	}

	private GenericRenderer<SpaceLaserOneShotRenderingData> NewRenderer(RenderableObjectDesc desc, DataPool<SpaceLaserSweep> pool)
	{
		GenericRenderer<SpaceLaserOneShotRenderingData> renderer = new GenericRenderer<SpaceLaserOneShotRenderingData>();
		System.Action determine = () => this.DetermineSweepInstances(renderer, pool);
		if (desc != null)
		{
			renderer.Init(desc, determine);
		}
		else
		{
			renderer.DetermineInstanceArray = determine;
		}
		return renderer;
	}

	// The beams of a laser pool, from their muzzles to where they hit, relative to the view.
	private void DetermineLaserInstances(GenericRenderer<SpaceLaserOneShotRenderingData> renderer, DataPool<SpaceLaserOneShot> pool)
	{
		VectorLF3 relativePos = this.gameData.relativePos;
		Quaternion relativeRot = this.gameData.relativeRot;
		SpaceLaserOneShot[] buffer = pool.buffer;
		// Slot 0 is unused. A slot is live only while its id equals its index, and freed slots
		// fail this test.
		for (int i = 1; i < pool.cursor; i++)
		{
			if (buffer[i].id != i)
			{
				continue;
			}
			// Grow first, because the write below takes the next instance slot without a bounds
			// check.
			if (renderer.instCursor >= renderer.capacity)
			{
				renderer.ExpandInstanceArray();
			}
			ref SpaceLaserOneShotRenderingData data = ref renderer.instArr[renderer.instCursor++];
			data.id = i;
			data.beginPos = (Vector3)Maths.QInvRotateLF(relativeRot, buffer[i].beginPosU - relativePos);
			// deltaPos is added after the rotation, so it is an offset in view space, not sector
			// space.
			data.finalPos = (Vector3)Maths.QInvRotateLF(relativeRot, buffer[i].endPosU - relativePos) + buffer[i].deltaPos;
			data.life = buffer[i].life;
		}
	}

	// The beams of a sweep pool, from above the planet to the swept point, relative to the view.
	private void DetermineSweepInstances(GenericRenderer<SpaceLaserOneShotRenderingData> renderer, DataPool<SpaceLaserSweep> pool)
	{
		VectorLF3 relativePos = this.gameData.relativePos;
		Quaternion relativeRot = this.gameData.relativeRot;
		SpaceLaserSweep[] buffer = pool.buffer;
		for (int i = 1; i < pool.cursor; i++)
		{
			if (buffer[i].id != i)
			{
				continue;
			}
			VectorLF3 beginU;
			VectorLF3 endU;
			// Sweep endpoints are kept relative to their astro and are converted to sector space
			// every frame, so they follow the planet's motion.
			this.sector.TransformFromAstro(buffer[i].astroId, out beginU, (VectorLF3)buffer[i].beginPos);
			this.sector.TransformFromAstro(buffer[i].astroId, out endU, (VectorLF3)buffer[i].endPos);
			if (renderer.instCursor >= renderer.capacity)
			{
				renderer.ExpandInstanceArray();
			}
			ref SpaceLaserOneShotRenderingData data = ref renderer.instArr[renderer.instCursor++];
			data.id = i;
			data.beginPos = (Vector3)Maths.QInvRotateLF(relativeRot, beginU - relativePos);
			data.finalPos = (Vector3)Maths.QInvRotateLF(relativeRot, endU - relativePos);
			data.life = buffer[i].life;
		}
	}

	public KillStatistics killStatistics => this.gameData.statistics.kill;

	// A new game starts with no skills in flight and no hp records.
	public void SetForNewGame()
	{
		this.combatStats.Reset();
		for (int i = 0; i < this.hitEffects.Length; i++)
		{
			this.hitEffects[i].ResetPool();
		}
		this.localGeneralProjectiles.ResetPool();
		this.mechaLocalGaussProjectiles.ResetPool();
		this.turretGaussProjectiles.ResetPool();
		this.fighterPlasmas.ResetPool();
		this.fighterShieldPlasmas.ResetPool();
		this.rangerPlasmas.ResetPool();
		this.guardianPlasmas.ResetPool();
		this.dfgTowerPlasmas.ResetPool();
		this.localLaserOneShots.ResetPool();
		this.mechaLocalLaserOneShots.ResetPool();
		this.raiderLasers.ResetPool();
		this.dfgTowerLasers.ResetPool();
		this.fighterLasers.ResetPool();
		this.localLaserContinuous.ResetPool();
		this.turretLaserContinuous.ResetPool();
		this.localCannonades.ResetPool();
		this.mechaLocalCannonades.ResetPool();
		this.turretCannonades.ResetPool();
		this.generalProjectiles.ResetPool();
		this.mechaPlasmas.ResetPool();
		this.mechaSpaceGaussProjectiles.ResetPool();
		this.turretPlasmas.ResetPool();
		this.lancerSpacePlasma.ResetPool();
		this.dfsTowerPlasmas.ResetPool();
		this.warshipTypeFPlasmas.ResetPool();
		this.warshipTypeAPlasmas.ResetPool();
		this.mechaMissiles.ResetPool();
		this.turretMissiles.ResetPool();
		this.mechaSpaceCannonades.ResetPool();
		this.humpbackProjectiles.ResetPool();
		this.spaceLaserOneShots.Reset();
		this.mechaSpaceLaserOneShots.Reset();
		this.lancerLaserOneShots.Reset();
		this.dfsTowerLasers.Reset();
		this.warshipTypeFLasers.Reset();
		this.spaceLaserSweeps.Reset();
		this.lancerLaserSweeps.Reset();
		this.removedSkillTargets.Clear();
	}

	public void Free()
	{
		// Audio is freed only if Init ran, which is what sets its gameData.
		if (this.audio != null && this.audio.gameData != null)
		{
			this.audio.Free();
		}
		this.audio = null;
		this.combatStats.Free();
		for (int i = 0; i < this.hitEffects.Length; i++)
		{
			this.hitEffects[i].FreeRenderer();
		}
		this.localGeneralProjectiles.FreeRenderer();
		this.mechaLocalGaussProjectiles.FreeRenderer();
		this.turretGaussProjectiles.FreeRenderer();
		this.fighterPlasmas.FreeRenderer();
		this.fighterShieldPlasmas.FreeRenderer();
		this.rangerPlasmas.FreeRenderer();
		this.guardianPlasmas.FreeRenderer();
		this.dfgTowerPlasmas.FreeRenderer();
		this.localLaserOneShots.FreeRenderer();
		this.mechaLocalLaserOneShots.FreeRenderer();
		this.raiderLasers.FreeRenderer();
		this.dfgTowerLasers.FreeRenderer();
		this.fighterLasers.FreeRenderer();
		this.localLaserContinuous.FreeRenderer();
		this.turretLaserContinuous.FreeRenderer();
		this.localCannonades.FreeRenderer();
		this.mechaLocalCannonades.FreeRenderer();
		this.turretCannonades.FreeRenderer();
		this.generalProjectiles.FreeRenderer();
		this.mechaPlasmas.FreeRenderer();
		this.mechaSpaceGaussProjectiles.FreeRenderer();
		this.turretPlasmas.FreeRenderer();
		this.lancerSpacePlasma.FreeRenderer();
		this.dfsTowerPlasmas.FreeRenderer();
		this.warshipTypeFPlasmas.FreeRenderer();
		this.warshipTypeAPlasmas.FreeRenderer();
		this.mechaMissiles.FreeRenderer();
		this.turretMissiles.FreeRenderer();
		this.mechaSpaceCannonades.FreeRenderer();
		this.humpbackProjectiles.FreeRenderer();
		this.spaceLaserOneShots.Free();
		this.mechaSpaceLaserOneShots.Free();
		this.lancerLaserOneShots.Free();
		this.dfsTowerLasers.Free();
		this.warshipTypeFLasers.Free();
		this.spaceLaserSweeps.Free();
		this.lancerLaserSweeps.Free();
		this.spaceLaserOneShotRenderer.Free();
		this.mechaSpaceLaserOneShotRenderer.Free();
		this.lancerLaserOneShotRenderer.Free();
		this.dfsTowerLaserRenderer.Free();
		this.warshipTypeFLaserRenderer.Free();
		this.spaceLaserSweepRenderer.Free();
		this.lancerLaserSweepRenderer.Free();
		this.turretMissileTrails.FreeRenderer();
		this.removedSkillTargets.Clear();
		this.onEnemyKilled = null;
		this.onEntityKilled = null;
		this.astroFactories = null;
		this.mecha = null;
	}

	// Clears what the previous tick removed and refreshes the factory lookup.
	public void PrepareTick()
	{
		// Audio is initialised on the first tick in which the game data uses this sector.
		if (this.audio.gameData == null && this.gameData.spaceSector == this.sector)
		{
			this.audio.Init(this.gameData);
		}
		this.removedSkillTargets.Clear();
		int astroCount = this.sector.galaxyAstros.Length;
		// The array is reused while the astro count is unchanged. Only slots of factories present
		// this tick are written.
		if (this.astroFactories == null || this.astroFactories.Length != astroCount)
		{
			this.astroFactories = new PlanetFactory[astroCount];
		}
		for (int i = 0; i < this.gameData.factoryCount; i++)
		{
			PlanetFactory factory = this.gameData.factories[i];
			// Planet id 0 and ids past the astro table are skipped.
			if (factory != null && factory.planetId > 0 && factory.planetId < astroCount)
			{
				this.astroFactories[factory.planetId] = factory;
				if (factory.planetATField != null)
				{
					// Each field opens a new batch of ray tests every tick, before the space
					// lasers queue theirs in TickSpaceLasers.
					factory.planetATField.BeginRayTests(64);
				}
			}
		}
	}

	public void CollectTempStates()
	{
		PlanetData localPlanet = this.gameData.localPlanet;
		this.localPlanetAstroId = (localPlanet != null) ? localPlanet.astroId : 0;
		this.localAstroId = (localPlanet != null && localPlanet.factoryLoaded) ? localPlanet.astroId : 0;
		CombatSettings combatSettings = this.gameData.history.combatSettings;
		// Hatred caps grow with aggressiveness. Example: aggressiveness 1 gives 4000 and 40000; -1
		// gives 0 for both.
		this.maxHatredSpaceTmp = (int)(2000f * (1f + combatSettings.aggressiveness));
		this.maxHatredSpaceHiveTmp = (int)(20000f * (1f + combatSettings.aggressiveness));
		// Negative aggressiveness gives 0. Otherwise 0 gives 0.5 and 1 gives 1.0.
		this.enemyAggressiveHatredCoefTmp = (combatSettings.aggressiveness < 0f) ? 0f : (0.5f + combatSettings.aggressiveness * 0.5f);
	}

	// Where the mecha is this tick, both on its planet and in the sector, for the skills aimed at it.
	public void CollectPlayerStates()
	{
		Player player = this.gameData.mainPlayer;
		this.mecha = player.mecha;
		PlanetData planetData = player.planetData;
		this.playerAstroId = (planetData != null) ? planetData.astroId : 0;
		// The aim point sits 1.5 units above the player along the planet's radial direction.
		this.playerSkillTargetL = player.position + player.position.normalized * 1.5f;
		this.playerSkillCastRightL = this.mecha.skillCastRightL;
		this.playerVelocityL = player.controller.velocity;
		// Height above the planet's surface, or 0 when the player is on no planet.
		this.playerAltL = (planetData != null) ? (player.position.magnitude - planetData.realRadius) : 0f;
		this.playerSkillTargetU = this.mecha.skillTargetUCenter;
		this.playerVelocityU = (Vector3)player.uVelocity;
		this.playerRotU = player.uRotation;
		this.playerEnergyShieldRadius = this.mecha.energyShieldRadius * this.mecha.energyShieldRadiusMultiplier;
	}

	public void GameTick(long time)
	{
		PlanetFactory[] factories = this.astroFactories;
		// Nothing is ticked until PrepareTick has built the factory lookup.
		if (factories == null)
		{
			return;
		}
		// Order: planet-local skills, then space skills, then space lasers, then hp records, hit
		// effects and shield decay. The hp records therefore see all damage dealt this tick.
		this.TickLocal(this.localGeneralProjectiles, factories);
		this.TickLocal(this.mechaLocalGaussProjectiles, factories);
		this.TickLocal(this.turretGaussProjectiles, factories);
		this.TickLocal(this.fighterPlasmas, factories);
		this.TickLocal(this.fighterShieldPlasmas, factories);
		this.TickLocal(this.rangerPlasmas, factories);
		this.TickLocal(this.guardianPlasmas, factories);
		this.TickLocal(this.dfgTowerPlasmas, factories);
		this.TickLocal(this.localLaserOneShots, factories);
		this.TickLocal(this.mechaLocalLaserOneShots, factories);
		this.TickLocal(this.raiderLasers, factories);
		this.TickLocal(this.dfgTowerLasers, factories);
		this.TickLocal(this.fighterLasers, factories);
		this.TickLocal(this.localCannonades, factories);
		this.TickLocal(this.mechaLocalCannonades, factories);
		this.TickLocal(this.turretCannonades, factories);
		this.TickLocal(this.localLaserContinuous, factories);
		this.TickLocal(this.turretLaserContinuous, factories);
		this.TickSpace(this.generalProjectiles);
		this.TickSpace(this.mechaPlasmas);
		this.TickSpace(this.mechaSpaceGaussProjectiles);
		this.TickSpace(this.turretPlasmas);
		this.TickSpace(this.lancerSpacePlasma);
		this.TickSpace(this.dfsTowerPlasmas);
		this.TickSpace(this.warshipTypeFPlasmas);
		this.TickSpace(this.warshipTypeAPlasmas);
		this.TickSpace(this.mechaMissiles);
		this.TickSpace(this.turretMissiles);
		this.TickSpace(this.mechaSpaceCannonades);
		this.TickSpace(this.humpbackProjectiles);
		this.TickSpace(this.spaceLaserSweeps);
		this.TickSpace(this.lancerLaserSweeps);
		this.TickSpaceLasers(this.spaceLaserOneShots);
		this.TickSpaceLasers(this.mechaSpaceLaserOneShots);
		this.TickSpaceLasers(this.lancerLaserOneShots);
		this.TickSpaceLasers(this.dfsTowerLasers);
		this.TickSpaceLasers(this.warshipTypeFLasers);
		CombatStat[] stats = this.combatStats.buffer;
		for (int i = 1; i < this.combatStats.cursor; i++)
		{
			if (stats[i].id == i)
			{
				stats[i].TickSkillLogic(this.gameData, this);
			}
		}
		for (int k = 0; k < this.hitEffects.Length; k++)
		{
			DataPoolRenderer<ParticleData> pool = this.hitEffects[k];
			ParticleData[] buffer = pool.buffer;
			for (int i = 1; i < pool.cursor; i++)
			{
				if (buffer[i].id == i)
				{
					// A hit effect drifts by vel * inertia / 60 each tick. Example: vel 10 and
					// inertia 0.45 move it 0.075 per tick.
					buffer[i].time++;
					buffer[i].pos += buffer[i].vel * (buffer[i].inertia / 60f);
					// A negative duration lasts until its owner sets one.
					if (buffer[i].duration >= 0 && buffer[i].time >= buffer[i].duration)
					{
						pool.Remove(i);
					}
				}
			}
		}
		this.EnergyShieldResistDecay();
	}

	private void EnergyShieldResistDecay()
	{
		if (this.mecha != null)
		{
			// Resisted damage decays by 2% per tick with truncation, so it reaches 0. Example:
			// 1000 becomes 980, and 1 becomes 0.
			this.mecha.energyShieldResistCurrent = (long)((double)this.mecha.energyShieldResistCurrent * 0.98);
		}
	}

	private void TickLocal(DataPoolRenderer<LocalGeneralProjectile> pool, PlanetFactory[] factories)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this, factories);
				// Projectiles run their removal handling before the slot is freed. Lasers below
				// leave only at life exactly 0, and continuous beams at fade 0.
				if (pool.buffer[i].life <= 0)
				{
					pool.buffer[i].HandleRemoving(this);
					pool.Remove(i);
				}
			}
		}
	}

	private void TickLocal(DataPoolRenderer<LocalLaserOneShot> pool, PlanetFactory[] factories)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				// Targets removed this tick are handled before the laser's own tick logic runs.
				pool.buffer[i].HandleSkillTargetRemove(this);
				pool.buffer[i].TickSkillLogic(this, factories);
				if (pool.buffer[i].life == 0)
				{
					pool.Remove(i);
				}
			}
		}
	}

	// A beam that has faded out after being stopped is done.
	private void TickLocal(DataPoolRenderer<LocalLaserContinuous> pool, PlanetFactory[] factories)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this, factories);
				if (pool.buffer[i].fade == 0f)
				{
					pool.Remove(i);
				}
			}
		}
	}

	private void TickLocal(DataPoolRenderer<LocalCannonade> pool, PlanetFactory[] factories)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this, factories);
				if (pool.buffer[i].life <= 0)
				{
					pool.Remove(i);
				}
			}
		}
	}

	private void TickSpace(DataPoolRenderer<GeneralProjectile> pool)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this);
				if (pool.buffer[i].life <= 0)
				{
					pool.buffer[i].HandleRemoving(this);
					pool.Remove(i);
				}
			}
		}
	}

	private void TickSpace(DataPoolRenderer<GeneralMissile> pool)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this);
				if (pool.buffer[i].life <= 0)
				{
					pool.buffer[i].HandleRemoving(this);
					pool.Remove(i);
				}
			}
		}
	}

	private void TickSpace(DataPoolRenderer<GeneralCannonade> pool)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this);
				if (pool.buffer[i].life <= 0)
				{
					pool.Remove(i);
				}
			}
		}
	}

	private void TickSpace(DataPoolRenderer<GeneralExpImpProjectile> pool)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this);
				if (pool.buffer[i].life <= 0)
				{
					pool.Remove(i);
				}
			}
		}
	}

	private void TickSpace(DataPool<SpaceLaserSweep> pool)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this);
				if (pool.buffer[i].life <= 0)
				{
					pool.Remove(i);
				}
			}
		}
	}

	// Lasers are tested against the planetary shields first: every laser queues its ray, the
	// shields answer all rays at once, and only rays a shield stopped keep their ray id.
	private void TickSpaceLasers(DataPool<SpaceLaserOneShot> pool)
	{
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].HandleSkillTargetRemove(this);
				pool.buffer[i].BeforeTickSkillLogic(this, ERayTestSkillType.spaceLaserSweep);
				if (pool.buffer[i].atfAstroId > 0)
				{
					// Read straight after the call above, because the next laser's call overwrites
					// lastRayTestId.
					pool.buffer[i].atfRayId = this.lastRayTestId;
				}
			}
		}
		// The fields are read only after every laser of the pool has queued its ray.
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i && pool.buffer[i].atfRayId > 0)
			{
				PlanetATField field = this.astroFactories[pool.buffer[i].atfAstroId].planetATField;
				field.EndRayTests();
				if (field.rayTests[pool.buffer[i].atfRayId].testState < 1.5f)
				{
					pool.buffer[i].atfRayId = 0;
				}
			}
		}
		for (int i = 1; i < pool.cursor; i++)
		{
			if (pool.buffer[i].id == i)
			{
				pool.buffer[i].TickSkillLogic(this, ref this.gameData.relativePos, ref this.gameData.relativeRot);
				if (pool.buffer[i].life == 0)
				{
					pool.Remove(i);
				}
			}
		}
	}

	public void RendererUpdate()
	{
		this.spaceLaserOneShotRenderer.Update();
		this.mechaSpaceLaserOneShotRenderer.Update();
		this.lancerLaserOneShotRenderer.Update();
		this.dfsTowerLaserRenderer.Update();
		this.warshipTypeFLaserRenderer.Update();
		this.spaceLaserSweepRenderer.Update();
		this.lancerLaserSweepRenderer.Update();
	}

	public void RendererDraw()
	{
		for (int i = 0; i < this.hitEffects.Length; i++)
		{
			this.hitEffects[i].Render();
		}
		this.localGeneralProjectiles.Render();
		this.mechaLocalGaussProjectiles.Render();
		this.turretGaussProjectiles.Render();
		this.fighterPlasmas.Render();
		this.fighterShieldPlasmas.Render();
		this.rangerPlasmas.Render();
		this.guardianPlasmas.Render();
		this.dfgTowerPlasmas.Render();
		this.localLaserOneShots.Render();
		this.mechaLocalLaserOneShots.Render();
		this.raiderLasers.Render();
		this.dfgTowerLasers.Render();
		this.fighterLasers.Render();
		this.localLaserContinuous.Render();
		this.turretLaserContinuous.Render();
		this.generalProjectiles.Render();
		this.mechaPlasmas.Render();
		this.mechaSpaceGaussProjectiles.Render();
		this.turretPlasmas.Render();
		this.lancerSpacePlasma.Render();
		this.dfsTowerPlasmas.Render();
		this.warshipTypeFPlasmas.Render();
		this.warshipTypeAPlasmas.Render();
		this.mechaMissiles.Render();
		this.turretMissiles.Render();
		this.humpbackProjectiles.Render();
		this.spaceLaserOneShotRenderer.Render();
		this.mechaSpaceLaserOneShotRenderer.Render();
		this.lancerLaserOneShotRenderer.Render();
		this.dfsTowerLaserRenderer.Render();
		this.warshipTypeFLaserRenderer.Render();
		this.spaceLaserSweepRenderer.Render();
		this.lancerLaserSweepRenderer.Render();
	}

	public static bool IsPlanetAstro(int astroId)
	{
		// Multiples of 100 are excluded, and star ids are astro ids divided by 100. Example: 305
		// counts as a planet, 300 does not, and 204899 is the largest accepted.
		return astroId > 100 && astroId <= 204899 && astroId % 100 > 0;
	}

	public void OnRemovingSkillTarget(int id, int astroId, ETargetType type)
	{
		SkillTarget target;
		target.type = type;
		target.id = id;
		target.astroId = astroId;
		// A set, so a target removed twice in one tick is recorded once. PrepareTick clears it.
		this.removedSkillTargets.Add(target);
	}

	// The hp record of an object; made from the object's model the first time it is hit.
	public ref CombatStat GetCombatStat(SkillTarget target)
	{
		int statId = 0;
		int modelIndex = 0;
		int level = 0;
		bool dynamic = false;
		Vector3 localPos = Vector3.zero;
		int astroId = target.astroId;
		// A factory is looked up only for planet astros inside the table. Otherwise the sector's
		// pools are used.
		PlanetFactory factory = (SkillSystem.IsPlanetAstro(astroId) && this.astroFactories != null && astroId < this.astroFactories.Length) ? this.astroFactories[astroId] : null;
		// statIdRef is rebound below to the object's own combatStatId, so the assignment at the
		// end links the new record to the object.
		ref int statIdRef = ref statId;
		switch (target.type)
		{
		case ETargetType.Enemy:
			if (factory != null)
			{
				ref EnemyData enemy = ref factory.enemyPool[target.id];
				// A stale or zero id gets the shared empty record instead of a new one.
				if (enemy.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref enemy.combatStatId;
				modelIndex = enemy.modelIndex;
				dynamic = enemy.dynamic;
				localPos = (Vector3)enemy.pos;
				DFGBaseComponent dfgBase = (enemy.owner > 0) ? factory.enemySystem.bases[enemy.owner] : null;
				level = (dfgBase != null) ? dfgBase.evolve.level : 0;
			}
			else
			{
				ref EnemyData enemy = ref this.sector.enemyPool[target.id];
				if (enemy.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref enemy.combatStatId;
				modelIndex = enemy.modelIndex;
				dynamic = enemy.dynamic;
				localPos = (Vector3)enemy.pos;
				// A space enemy's record is keyed to its origin astro, not the astro in the
				// target.
				astroId = enemy.originAstroId;
				EnemyDFHiveSystem hive = this.sector.GetHiveByAstroId(enemy.originAstroId);
				level = (hive != null) ? hive.evolve.level : 0;
			}
			break;
		case ETargetType.Craft:
			if (factory != null)
			{
				ref CraftData craft = ref factory.craftPool[target.id];
				if (craft.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref craft.combatStatId;
				modelIndex = craft.modelIndex;
				dynamic = craft.dynamic;
				localPos = (Vector3)craft.pos;
			}
			else
			{
				ref CraftData craft = ref this.sector.craftPool[target.id];
				if (craft.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref craft.combatStatId;
				modelIndex = craft.modelIndex;
				dynamic = craft.dynamic;
				localPos = (Vector3)craft.pos;
			}
			break;
		case ETargetType.Entity:
			if (factory == null)
			{
				return ref CombatStat.empty;
			}
			{
				ref EntityData entity = ref factory.entityPool[target.id];
				if (entity.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref entity.combatStatId;
				modelIndex = entity.modelIndex;
				localPos = entity.pos;
			}
			break;
		case ETargetType.Vegetable:
			if (factory == null)
			{
				return ref CombatStat.empty;
			}
			{
				ref VegeData vege = ref factory.vegePool[target.id];
				if (vege.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref vege.combatStatId;
				modelIndex = vege.modelIndex;
				localPos = vege.pos;
			}
			break;
		case ETargetType.Vein:
			if (factory == null)
			{
				return ref CombatStat.empty;
			}
			{
				ref VeinData vein = ref factory.veinPool[target.id];
				if (vein.id != target.id || target.id == 0)
				{
					return ref CombatStat.empty;
				}
				statIdRef = ref vein.combatStatId;
				modelIndex = vein.modelIndex;
				localPos = vein.pos;
			}
			break;
		default:
			return ref CombatStat.empty;
		}
		// An existing record is reused only while its slot still holds that record.
		if (statIdRef > 0 && this.combatStats.buffer[statIdRef].id == statIdRef)
		{
			return ref this.combatStats.buffer[statIdRef];
		}
		ref CombatStat stat = ref this.combatStats.Add();
		// Example: HpMax 1000, HpUpgrade 50 and level 3 give 1150. A result of 0 or less is raised
		// to 1.
		int hpMax = SkillSystem.HpMaxByModelIndex[modelIndex] + level * SkillSystem.HpUpgradeByModelIndex[modelIndex];
		if (hpMax <= 0)
		{
			hpMax = 1;
		}
		stat.hp = hpMax;
		stat.hpMax = hpMax;
		stat.hpRecover = SkillSystem.HpRecoverByModelIndex[modelIndex];
		stat.hpIncoming = 0;
		stat.originAstroId = astroId;
		stat.astroId = astroId;
		stat.objectType = (int)target.type;
		stat.objectId = target.id;
		stat.dynamic = dynamic ? 1 : 0;
		stat.localPos = localPos;
		stat.size = SkillSystem.RoughRadiusByModelIndex[modelIndex];
		statIdRef = stat.id;
		return ref stat;
	}

	// Damage to a target of any kind; slice splits the damage over that many hits for the effects.
	public void DamageObject(int damage, int slice, ref SkillTarget target, ref SkillTarget caster)
	{
		// Zero or negative damage and target id 0 do nothing. The player is handled separately
		// because it has no hp record.
		if (damage <= 0 || target.id == 0)
		{
			return;
		}
		if (target.type == ETargetType.Player)
		{
			this.DamagePlayer(damage, ref caster);
			return;
		}
		ref CombatStat stat = ref this.GetCombatStat(target);
		if (stat.id == 0)
		{
			return;
		}
		stat.hp -= damage;
		stat.lastCaster = caster;
		// A turret's building as the caster: the turret counts the damage it dealt.
		if (caster.type == ETargetType.Entity && caster.id > 0 && SkillSystem.IsPlanetAstro(caster.astroId) && this.astroFactories != null && this.astroFactories[caster.astroId] != null)
		{
			PlanetFactory casterFactory = this.astroFactories[caster.astroId];
			int turretId = casterFactory.entityPool[caster.id].turretId;
			if (turretId > 0)
			{
				casterFactory.defenseSystem.turrets.buffer[turretId].totalDamage += damage;
			}
		}
	}

	public void DamageGroundObjectByLocalCaster(PlanetFactory factory, int damage, int slice, ref SkillTargetLocal target, ref SkillTargetLocal caster)
	{
		if (factory == null)
		{
			return;
		}
		SkillTarget t;
		t.type = target.type;
		t.id = target.id;
		// Target and caster are both placed on the factory's planet.
		t.astroId = factory.planetId;
		SkillTarget c;
		c.type = caster.type;
		c.id = caster.id;
		c.astroId = factory.planetId;
		this.DamageObject(damage, slice, ref t, ref c);
	}

	private void DamagePlayer(int damage, ref SkillTarget caster)
	{
		Player player = this.gameData.mainPlayer;
		// No damage while the player is dead or invincible.
		if (player == null || !player.isAlive || player.invincibleTicks > 0)
		{
			return;
		}
		// The shield absorbs first, and only the rest reaches hp.
		this.MechaEnergyShieldResist(caster, ref damage);
		if (damage <= 0)
		{
			return;
		}
		this.mecha.hp -= damage;
		// Any hp damage restarts the shield's 240-tick recovery delay.
		this.mecha.energyShieldRecoverCD = 240;
		if (this.mecha.hp <= 0)
		{
			// Hp is clamped to 0 before the player is killed.
			this.mecha.hp = 0;
			player.Kill();
		}
	}

	// The energy shield takes what it can of the damage, at energyShieldEnergyRate energy per hp.
	public bool MechaEnergyShieldResist(SkillTarget caster, ref int damage)
	{
		Mecha m = this.mecha;
		// Nothing is absorbed when the stored energy cannot pay for even one hp.
		if (m == null || damage <= 0 || m.energyShieldEnergyRate <= 0L || m.energyShieldEnergy < m.energyShieldEnergyRate)
		{
			return false;
		}
		// Example: energy 5000 and rate 100 can absorb 50. Damage 30 is then absorbed fully,
		// leaving energy 2000 and damage 0.
		long resist = m.energyShieldEnergy / m.energyShieldEnergyRate;
		if (resist > (long)damage)
		{
			resist = (long)damage;
		}
		m.energyShieldEnergy -= resist * m.energyShieldEnergyRate;
		m.energyShieldResistCurrent += resist;
		m.energyShieldRecoverCD = 240;
		damage -= (int)resist;
		return resist > 0L;
	}

	public bool MechaEnergyShieldResist(SkillTargetLocal caster, int astroId, ref int damage)
	{
		SkillTarget c;
		c.type = caster.type;
		c.id = caster.id;
		c.astroId = astroId;
		return this.MechaEnergyShieldResist(c, ref damage);
	}

	public void NotifyObjectKilled(SkillTarget killer, int objectType, int astroId, int objectId)
	{
		// A turret's building as the killer: the turret counts the kill.
		if (killer.type == ETargetType.Entity && killer.id > 0 && SkillSystem.IsPlanetAstro(killer.astroId) && this.astroFactories != null && this.astroFactories[killer.astroId] != null)
		{
			PlanetFactory killerFactory = this.astroFactories[killer.astroId];
			int turretId = killerFactory.entityPool[killer.id].turretId;
			if (turretId > 0)
			{
				killerFactory.defenseSystem.turrets.buffer[turretId].totalKillCount++;
			}
		}
		if (objectType == (int)ETargetType.Enemy)
		{
			if (this.onEnemyKilled == null)
			{
				return;
			}
			// Enemies on a planet astro come from that factory's pool, others from the sector's.
			PlanetFactory factory = (SkillSystem.IsPlanetAstro(astroId) && this.astroFactories != null) ? this.astroFactories[astroId] : null;
			if (factory != null)
			{
				this.onEnemyKilled(killer, ref factory.enemyPool[objectId]);
			}
			else
			{
				this.onEnemyKilled(killer, ref this.sector.enemyPool[objectId]);
			}
		}
		else if (objectType == (int)ETargetType.Entity && this.onEntityKilled != null)
		{
			// Entities exist only in factories, so without one no event is raised.
			PlanetFactory factory = (this.astroFactories != null && astroId < this.astroFactories.Length) ? this.astroFactories[astroId] : null;
			if (factory != null)
			{
				this.onEntityKilled(killer, ref factory.entityPool[objectId]);
			}
		}
	}

	public void AddGroundEnemyHatred(DFGBaseComponent dfgBase, ref EnemyData enemy, ETargetType type, int id)
	{
		int value = 100;
		// Each hit adds 100 hatred, capped at 10000 on the ground. In space the caps come from
		// CollectTempStates.
		dfgBase.hatred.HateTarget(type, id, value, 10000, EHatredOperation.Add);
		if (enemy.unitId > 0)
		{
			ref EnemyUnitComponent unit = ref dfgBase.groundSystem.units.buffer[enemy.unitId];
			if (unit.id == enemy.unitId)
			{
				unit.hatred.HateTarget(type, id, value, 10000, EHatredOperation.Add);
			}
		}
	}

	public void AddSpaceEnemyHatred(EnemyDFHiveSystem hive, ref EnemyData enemy, ETargetType type, int astroId, int id)
	{
		int value = 100;
		hive.hatred.HateTarget(type, id, value, this.maxHatredSpaceHiveTmp, EHatredOperation.Add);
		if (enemy.unitId > 0)
		{
			ref EnemyUnitComponent unit = ref hive.units.buffer[enemy.unitId];
			if (unit.id == enemy.unitId)
			{
				unit.hatred.HateTarget(type, id, value, this.maxHatredSpaceTmp, EHatredOperation.Add);
			}
		}
	}

	// An attack on a base from out of its reach raises the base's threat.
	public void AddGroundEnemyThreat(DFGBaseComponent dfgBase, ref EnemyData enemy)
	{
		// Example: threat 95 with maxThreat 100 becomes 100.
		dfgBase.evolve.threat += 10;
		if (dfgBase.evolve.threat > dfgBase.evolve.maxThreat)
		{
			dfgBase.evolve.threat = dfgBase.evolve.maxThreat;
		}
	}

	public bool GetObjectUPosition(ref SkillTarget target, out VectorLF3 upos)
	{
		Vector3 vel;
		return this.GetObjectUPositionAndVelocity(ref target, out upos, out vel);
	}

	public bool GetObjectUVelocity(ref SkillTarget target, out Vector3 uvel)
	{
		VectorLF3 upos;
		return this.GetObjectUPositionAndVelocity(ref target, out upos, out uvel);
	}

	public bool GetObjectUPose(ref SkillTarget target, out VectorLF3 upos, out Quaternion urot)
	{
		Vector3 vel;
		// Rotation stays identity for planet-local targets.
		urot = Quaternion.identity;
		if (!this.GetObjectUPositionAndVelocity(ref target, out upos, out vel))
		{
			return false;
		}
		if (target.type == ETargetType.Player)
		{
			urot = this.playerRotU;
		}
		else if (target.type == ETargetType.Enemy && !SkillSystem.IsPlanetAstro(target.astroId))
		{
			ref EnemyData enemy = ref this.sector.enemyPool[target.id];
			// This recomputes upos as well, from the enemy's own astro frame.
			this.sector.TransformFromAstro(enemy.astroId, out upos, out urot, enemy.pos, enemy.rot);
		}
		else if (target.type == ETargetType.Craft && !SkillSystem.IsPlanetAstro(target.astroId))
		{
			ref CraftData craft = ref this.sector.craftPool[target.id];
			// A craft with astro id 0 keeps its rotation unchanged.
			urot = (craft.astroId > 0) ? (this.sector.galaxyAstros[craft.astroId].uRot * craft.rot) : craft.rot;
		}
		return true;
	}

	// Sector position and velocity of a target; false when the target is gone.
	public bool GetObjectUPositionAndVelocity(ref SkillTarget target, out VectorLF3 upos, out Vector3 uvel)
	{
		upos = VectorLF3.zero;
		uvel = Vector3.zero;
		if (target.type == ETargetType.Player)
		{
			// The player is answered before the id test because its target id may be 0.
			upos = this.playerSkillTargetU;
			uvel = this.playerVelocityU;
			return true;
		}
		if (target.id == 0)
		{
			return false;
		}
		if (target.type == ETargetType.Astro)
		{
			// For an astro target the id is the astro index, and its velocity stays zero.
			upos = this.sector.galaxyAstros[target.id].uPos;
			return true;
		}
		int astroId = target.astroId;
		if (SkillSystem.IsPlanetAstro(astroId))
		{
			PlanetFactory factory = (this.astroFactories != null) ? this.astroFactories[astroId] : null;
			if (factory == null)
			{
				return false;
			}
			VectorLF3 lpos;
			Vector3 lvel = Vector3.zero;
			SkillTargetLocal local;
			local.type = target.type;
			local.id = target.id;
			if (!SkillSystem.GetObjectLPosition(factory, ref local, out lpos))
			{
				return false;
			}
			if (target.type == ETargetType.Enemy)
			{
				lvel = factory.enemyPool[target.id].vel;
			}
			else if (target.type == ETargetType.Craft)
			{
				lvel = factory.craftPool[target.id].vel;
			}
			ref AstroData astro = ref this.sector.galaxyAstros[astroId];
			// The planet-local position and velocity are turned into sector values through the
			// planet's frame.
			astro.PositionU(ref lpos, out upos);
			Vector3 lposf = (Vector3)lpos;
			astro.VelocityL2U(ref lposf, ref lvel, out uvel);
			return true;
		}
		if (target.type == ETargetType.Enemy)
		{
			ref EnemyData enemy = ref this.sector.enemyPool[target.id];
			if (enemy.id != target.id)
			{
				return false;
			}
			// A space enemy's frame is mostly its hive's, which the sector keeps beside the galaxy's astros.
			this.sector.TransformFromAstro(enemy.astroId, out upos, out Quaternion urot, enemy.pos, Quaternion.identity);
			uvel = urot * enemy.vel;
			return true;
		}
		if (target.type == ETargetType.Craft)
		{
			ref CraftData craft = ref this.sector.craftPool[target.id];
			if (craft.id != target.id)
			{
				return false;
			}
			this.sector.TransformFromAstro(craft.astroId, out upos, craft.pos);
			uvel = (craft.astroId > 0) ? (this.sector.galaxyAstros[craft.astroId].uRot * craft.vel) : craft.vel;
			return true;
		}
		return false;
	}

	public void GetObjectLVelocity(ref SkillTargetLocal target, PlanetFactory factory, out Vector3 lvel)
	{
		lvel = Vector3.zero;
		if (target.type == ETargetType.Player)
		{
			lvel = this.playerVelocityL;
		}
		else if (target.type == ETargetType.Enemy && factory.enemyPool[target.id].id == target.id)
		{
			lvel = factory.enemyPool[target.id].vel;
		}
		else if (target.type == ETargetType.Craft && factory.craftPool[target.id].id == target.id)
		{
			lvel = factory.craftPool[target.id].vel;
		}
	}

	// Planet-local position of a target on that planet; false when the target is gone.
	public static bool GetObjectLPosition(PlanetFactory factory, ref SkillTargetLocal target, out VectorLF3 lpos)
	{
		lpos = VectorLF3.zero;
		int id = target.id;
		switch (target.type)
		{
		case ETargetType.Player:
			// This is a static method, so it reads the player aim point from the global game's
			// skill system.
			lpos = GameMain.data.spaceSector.skillSystem.playerSkillTargetL;
			return true;
		case ETargetType.Enemy:
			if (id > 0 && factory.enemyPool[id].id == id)
			{
				lpos = factory.enemyPool[id].pos;
				return true;
			}
			break;
		case ETargetType.Craft:
			if (id > 0 && factory.craftPool[id].id == id)
			{
				lpos = factory.craftPool[id].pos;
				return true;
			}
			break;
		case ETargetType.Entity:
			if (id > 0 && factory.entityPool[id].id == id)
			{
				lpos = factory.entityPool[id].pos;
				return true;
			}
			break;
		case ETargetType.Vegetable:
			if (id > 0 && factory.vegePool[id].id == id)
			{
				lpos = factory.vegePool[id].pos;
				return true;
			}
			break;
		case ETargetType.Vein:
			if (id > 0 && factory.veinPool[id].id == id)
			{
				lpos = factory.veinPool[id].pos;
				return true;
			}
			break;
		}
		return false;
	}

	// Queues a ray test against the planetary shields of a star's planets and returns the astro id
	// of the first planet whose shield the segment may cross, or 0. The queued test's index is
	// left in lastRayTestId.
	public int DeterminePlanetATFieldRaytestInStar(int starAstroId, ERayTestSkillType skillType, int skillId, ref VectorLF3 beginPos, ref VectorLF3 endPos, int exceptAstroId)
	{
		this.lastRayTestId = 0;
		// Star id is the astro id divided by 100. Example: 305 gives star 3.
		StarData star = this.gameData.galaxy.StarById(starAstroId / 100);
		if (star == null)
		{
			return 0;
		}
		VectorLF3 dir = endPos - beginPos;
		double length = dir.magnitude;
		// A zero-length segment queues no test and returns 0.
		if (length <= 0.0)
		{
			return 0;
		}
		dir /= length;
		for (int i = 0; i < star.planetCount; i++)
		{
			PlanetData planet = star.planets[i];
			if (planet.astroId == exceptAstroId || planet.factory == null || planet.factory.planetATField == null)
			{
				continue;
			}
			PlanetATField field = planet.factory.planetATField;
			if (field.physicsArgs[0] == 0u)
			{
				continue;
			}
			VectorLF3 center = this.sector.galaxyAstros[planet.astroId].uPos;
			// The shield is tested as a sphere 50 units larger than the planet.
			double radius = (double)planet.realRadius + 50.0;
			VectorLF3 oc = beginPos - center;
			// Ray-sphere test with dir normalised: b = oc·dir and c = |oc|² - r². A negative b² -
			// c means the line misses the sphere. The line is unbounded, so a pass only means the
			// segment may cross.
			double b = oc.x * dir.x + oc.y * dir.y + oc.z * dir.z;
			double c = oc.sqrMagnitude - radius * radius;
			if (b * b - c < 0.0)
			{
				continue;
			}
			VectorLF3 lbegin;
			VectorLF3 lend;
			this.sector.InverseTransformToAstro(planet.astroId, beginPos, out lbegin);
			this.sector.InverseTransformToAstro(planet.astroId, endPos, out lend);
			Vector3 b3 = (Vector3)lbegin;
			Vector3 e3 = (Vector3)lend;
			// Only the first candidate in planet order gets a test, and later planets are not
			// checked.
			this.lastRayTestId = field.AddRaycastTest(skillType, skillId, ref b3, ref e3, (float)length);
			return planet.astroId;
		}
		return 0;
	}

	// Hit effect at a planet-local point, shown only on the loaded planet.
	public void AddLocalHitEffect(int hitIndex, int astroId, Vector3 pos, Vector3 dir, Vector3 vel, float size)
	{
		// Index 0 is never a valid effect. Local effects appear only on the planet whose factory
		// is loaded.
		if (hitIndex <= 0 || hitIndex >= this.hitEffects.Length || astroId != this.localAstroId)
		{
			return;
		}
		ref ParticleData p = ref this.hitEffects[hitIndex].Add();
		// Effects last 50 ticks, counted by GameTick.
		p.duration = 50;
		p.astroId = astroId;
		p.pos = pos;
		p.dir = dir;
		p.vel = vel;
		p.inertia = 0.45f;
		p.size = size;
	}

	// Hit effect at a sector point.
	public void AddSpaceHitEffect(int hitIndex, int astroId, VectorLF3 upos, Vector3 dir, float size)
	{
		if (hitIndex <= 0 || hitIndex >= this.hitEffects.Length)
		{
			return;
		}
		ref ParticleData p = ref this.hitEffects[hitIndex].Add();
		p.duration = 50;
		p.astroId = astroId;
		p.upos = upos;
		p.dir = dir;
		p.size = size;
		// The view position is filled at once so the effect draws correctly before its first tick.
		p.CalculatePosFromUPos(ref this.gameData.relativePos, ref this.gameData.relativeRot);
	}

	public void Export(BinaryWriter w)
	{
		// Leading byte that Import reads and discards. The pool order here must match Import
		// exactly.
		w.Write((byte)0);
		this.combatStats.Export(w);
		this.localGeneralProjectiles.Export(w);
		this.mechaLocalGaussProjectiles.Export(w);
		this.turretGaussProjectiles.Export(w);
		this.fighterPlasmas.Export(w);
		this.fighterShieldPlasmas.Export(w);
		this.rangerPlasmas.Export(w);
		this.guardianPlasmas.Export(w);
		this.dfgTowerPlasmas.Export(w);
		this.localLaserOneShots.Export(w);
		this.mechaLocalLaserOneShots.Export(w);
		this.raiderLasers.Export(w);
		this.dfgTowerLasers.Export(w);
		this.fighterLasers.Export(w);
		this.localLaserContinuous.Export(w);
		this.turretLaserContinuous.Export(w);
		this.localCannonades.Export(w);
		this.mechaLocalCannonades.Export(w);
		this.turretCannonades.Export(w);
		this.generalProjectiles.Export(w);
		this.mechaPlasmas.Export(w);
		this.mechaSpaceGaussProjectiles.Export(w);
		this.turretPlasmas.Export(w);
		this.lancerSpacePlasma.Export(w);
		this.dfsTowerPlasmas.Export(w);
		this.warshipTypeFPlasmas.Export(w);
		this.warshipTypeAPlasmas.Export(w);
		this.mechaMissiles.Export(w);
		this.turretMissiles.Export(w);
		this.mechaSpaceCannonades.Export(w);
		this.humpbackProjectiles.Export(w);
		this.spaceLaserOneShots.Export(w);
		this.mechaSpaceLaserOneShots.Export(w);
		this.lancerLaserOneShots.Export(w);
		this.dfsTowerLasers.Export(w);
		this.warshipTypeFLasers.Export(w);
		this.spaceLaserSweeps.Export(w);
		this.lancerLaserSweeps.Export(w);
		// The pool count is written so a save with more pools than the current config still loads.
		w.Write(this.hitEffects.Length);
		for (int i = 0; i < this.hitEffects.Length; i++)
		{
			this.hitEffects[i].Export(w);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.combatStats.Import(r);
		this.localGeneralProjectiles.Import(r);
		this.mechaLocalGaussProjectiles.Import(r);
		this.turretGaussProjectiles.Import(r);
		this.fighterPlasmas.Import(r);
		this.fighterShieldPlasmas.Import(r);
		this.rangerPlasmas.Import(r);
		this.guardianPlasmas.Import(r);
		this.dfgTowerPlasmas.Import(r);
		this.localLaserOneShots.Import(r);
		this.mechaLocalLaserOneShots.Import(r);
		this.raiderLasers.Import(r);
		this.dfgTowerLasers.Import(r);
		this.fighterLasers.Import(r);
		this.localLaserContinuous.Import(r);
		this.turretLaserContinuous.Import(r);
		this.localCannonades.Import(r);
		this.mechaLocalCannonades.Import(r);
		this.turretCannonades.Import(r);
		this.generalProjectiles.Import(r);
		this.mechaPlasmas.Import(r);
		this.mechaSpaceGaussProjectiles.Import(r);
		this.turretPlasmas.Import(r);
		this.lancerSpacePlasma.Import(r);
		this.dfsTowerPlasmas.Import(r);
		this.warshipTypeFPlasmas.Import(r);
		this.warshipTypeAPlasmas.Import(r);
		this.mechaMissiles.Import(r);
		this.turretMissiles.Import(r);
		this.mechaSpaceCannonades.Import(r);
		this.humpbackProjectiles.Import(r);
		this.spaceLaserOneShots.Import(r);
		this.mechaSpaceLaserOneShots.Import(r);
		this.lancerLaserOneShots.Import(r);
		this.dfsTowerLasers.Import(r);
		this.warshipTypeFLasers.Import(r);
		this.spaceLaserSweeps.Import(r);
		this.lancerLaserSweeps.Import(r);
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			if (i < this.hitEffects.Length)
			{
				this.hitEffects[i].Import(r);
			}
			else
			{
				// Extra saved pools are read into a throwaway pool, so the stream stays aligned.
				SkillSystem.NewPool<ParticleData>(null).Import(r);
			}
		}
	}

	internal static void WriteTarget(BinaryWriter w, ref SkillTarget target)
	{
		// Fixed 9-byte layout: type byte, id and astro id. ReadTarget must read the same order.
		w.Write((byte)target.type);
		w.Write(target.id);
		w.Write(target.astroId);
	}

	internal static void ReadTarget(BinaryReader r, ref SkillTarget target)
	{
		target.type = (ETargetType)r.ReadByte();
		target.id = r.ReadInt32();
		target.astroId = r.ReadInt32();
	}

	// Damages the space enemies around a point: full damage at the centre, falling off by falloff
	// toward the edge of range. The enemy already hit directly is skipped.
	internal void SplashSpace(ref VectorLF3 center, int damage, float range, float falloff, int exceptId, ref SkillTarget caster)
	{
		if (range <= 0f || damage <= 0)
		{
			return;
		}
		SpaceSector sector = this.sector;
		EnemyData[] pool = sector.enemyPool;
		int cursor = sector.enemyCursor;
		double rangeSqr = (double)range * (double)range;
		for (int i = 1; i < cursor; i++)
		{
			ref EnemyData enemy = ref pool[i];
			if (enemy.id != i || i == exceptId)
			{
				continue;
			}
			VectorLF3 upos;
			sector.TransformFromAstro(enemy.astroId, out upos, enemy.pos);
			double distSqr = (upos - center).sqrMagnitude;
			if (distSqr > rangeSqr)
			{
				continue;
			}
			// Example: range 80, falloff 0.5 and distance 40 give ratio 0.75, so damage 100
			// becomes 75 after rounding half up. Targets at the edge take 1 - falloff.
			float ratio = 1f - falloff * (float)(System.Math.Sqrt(distSqr) / (double)range);
			SkillTarget t;
			t.type = ETargetType.Enemy;
			t.id = i;
			// The record is looked up by origin astro, matching GetCombatStat for space enemies.
			t.astroId = enemy.originAstroId;
			this.DamageObject((int)((float)damage * ratio + 0.5f), 1, ref t, ref caster);
		}
	}
}
