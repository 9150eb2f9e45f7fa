/*
 * Renders a loaded planet's factory and the overlays drawn on top of it. Update advances per-frame
 * renderers and, in combat mode, rebuilds the list of enemy ground bases that the formation
 * renderers read. LateUpdate copies the factory's animation pools into GPU compute buffers, issues
 * instanced draws for the main camera, and draws block batches for the minimap or the radar map. A
 * post-render camera callback draws the power and turret overlays and the entity signs. planet
 * must be set before Init, which wires every sub-renderer to planet.factory, and Free undoes all
 * of it. Wreckage requests go through the AddWreckage overloads to a container stepped in
 * FixedUpdate.
 */
using System;
using UnityEngine;

public class FactoryModel : MonoBehaviour
{
	/// <summary>
	/// Planet whose factory is drawn. Init dereferences planet.factory, so it must be assigned
	/// first. Free sets it to null, which makes Update and LateUpdate return early.
	/// </summary>
	public PlanetData planet;

	public GPUInstancingManager gpuiManager;

	public BPGPUInstancingManager bpgpuiManager;

	public ConnGizmoRenderer connGizmoRenderer;

	public PowerSystemRenderer powerSystemRenderer;

	public DefenseSystemRenderer defenseSystemRenderer;

	public EntitySignRenderer entitySignRenderer;

	public EnemyDFGroundRenderer dfGroundRenderer;

	public EnemyFormationRenderer[] dfFormRenderers;

	/// <summary>
	/// Rebuilt each combat-mode Update. Only the first enemyFormationBaseCount entries are valid,
	/// and the array only grows, up to the base pool's capacity.
	/// </summary>
	private EnemyFormationGroup[] enemyFormationBases;

	private int enemyFormationBaseCount;

	/// <summary>
	/// Element counts each compute buffer was last allocated with. A mismatch with the current pool
	/// length makes the matching Check method reallocate.
	/// </summary>
	private int entityAnimBufferLen;

	private int entitySignBufferLen;

	private int craftAnimBufferLen;

	private int veinAnimBufferLen;

	private int enemyAnimBufferLen;

	public WreckageContainer wreckageContainer;

	/// <summary>
	/// Static, so it is shared by every instance. It holds whether blueprint mode is active and is
	/// mirrored into the _Global_WhiteMode0 shader global.
	/// </summary>
	public static bool whiteMode0 = false;

	public bool disableTraffics;

	public bool disableCargos;

	public bool disableLogisticDrones;

	public bool disableLogisticCouriers;

	public bool disableFactoryEntities;

	public bool disableFleet;

	public bool disableMinimapBatches;

	public bool disableEntitySigns;

	public bool disableDFTrucks;

	public bool disableDFUnits;

	public bool drawPowerConn;

	public bool drawPowerDisks;

	public bool drawPowerConsumers;

	public bool drawATFieldShape;

	public Material stationCollectorMat;

	public Color collectorEffectColor;

	private Camera minimapCamera;

	private Camera radarMapCamera;

	/// <summary>
	/// Set elsewhere. The next DrawInstancedBatches call re-syncs the instance buffers of model
	/// indices 300 to 302 and clears the flag.
	/// </summary>
	public bool enemyUnitsDirty;

	public const int kEnemyRaiderModelIndex = 300;

	public const int kEnemyRangerModelIndex = 301;

	public const int kEnemyGuardianModelIndex = 302;

	/// <summary>
	/// Consumed the same way for the fleet, fighter and drone model indices listed below.
	/// </summary>
	public bool craftDirty;

	public const int kMechaGroundFleetModelIndex = 442;

	public const int kBattleBaseGroundFleetModelIndex = 447;

	public const int kFighterTypeAModelIndex = 448;

	public const int kFighterTypeFModelIndex = 449;

	public const int kFighterTypeEModelIndex = 450;

	public const int kConstructionDroneModelIndex = 454;

	/// <summary>
	/// Unlike the other draw flags, this defaults to true, so arcs are drawn unless
	/// PowerSystemRenderer.forceArcsOff is set.
	/// </summary>
	public bool drawPowerArc = true;

	/// <summary>
	/// Created or recreated by the matching Check method and refilled from the factory pool on
	/// every DrawInstancedBatches call.
	/// </summary>
	public ComputeBuffer entityAnimBuffer { get; private set; }

	public ComputeBuffer entitySignBuffer { get; private set; }

	public ComputeBuffer entitySignIdBuffer { get; private set; }

	public ComputeBuffer craftAnimBuffer { get; private set; }

	public ComputeBuffer veinAnimBuffer { get; private set; }

	public ComputeBuffer enemyAnimBuffer { get; private set; }

	private void Update()
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Renderer);
		// Render state is applied before the planet null check, so the shader globals stay current
		// even when no planet is attached.
		SetGlobalRenderState();
		SetFactoryRenderState();
		if (planet == null)
		{
			return;
		}
		// Per-frame renderer updates run only for the planet the player is on, and only once its
		// factory has loaded.
		if (planet.factoryLoaded && GameMain.localPlanet == planet)
		{
			connGizmoRenderer.Update();
			powerSystemRenderer.Update();
			planet.factory.transport.droneRenderer.Update();
			planet.factory.transport.courierRenderer.Update();
			if (GameMain.data.gameDesc.isCombatMode)
			{
				dfGroundRenderer.Update();
				// Runs before the formation renderers update, because their determine-instances
				// callbacks read enemyFormationBases and enemyFormationBaseCount.
				UpdateEnemyFormationBases();
				if (enemyFormationBases != null && enemyFormationBaseCount > 0)
				{
					for (int i = 0; i < dfFormRenderers.Length; i++)
					{
						dfFormRenderers[i].Update();
					}
				}
			}
			SetCollectorEffectColor();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Renderer);
	}

	/// <summary>
	/// Wreckage is advanced on the physics step rather than per frame.
	/// </summary>
	private void FixedUpdate()
	{
		if (wreckageContainer != null)
		{
			wreckageContainer.FixedUpdate();
		}
	}

	private void LateUpdate()
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DrawCall);
		SetGlobalRenderState();
		SetFactoryRenderState();
		if (planet == null)
		{
			return;
		}
		// The main-camera draw runs for any planet whose factory is loaded. The minimap and radar
		// draws below also require that this is the local planet.
		if (planet.factoryLoaded)
		{
			DrawInstancedBatches(Camera.main);
		}
		// The UI cameras are looked up lazily and cached. The lookup repeats each frame until it
		// returns a non-null camera.
		if (minimapCamera == null)
		{
			minimapCamera = UIRoot.instance.uiGame.planetGlobe.minimapControl.cam;
		}
		if (radarMapCamera == null)
		{
			radarMapCamera = UIRoot.instance.uiGame.zScreen.radarMap.radarMapControl.cam;
		}
		if (planet == GameMain.localPlanet && planet.factoryLoaded)
		{
			// The two map draws are mutually exclusive: inCombatScreenGUI selects the radar map,
			// otherwise the minimap is drawn.
			if (minimapCamera != null && !VFInput.inCombatScreenGUI)
			{
				DrawMinimapBatches(minimapCamera);
			}
			if (radarMapCamera != null && VFInput.inCombatScreenGUI)
			{
				DrawRadarMapBatches(radarMapCamera);
			}
		}
		if (planet.factoryLoaded && drawATFieldShape)
		{
			planet.factory.planetATField.RenderDisplay();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.DrawCall);
	}

	public void SetGlobalRenderState()
	{
		// White mode is on whenever the blueprint mode enum is nonzero. Vegetation rendering is
		// turned off while it is on.
		whiteMode0 = (int)GameMain.mainPlayer.controller.actionBuild.blueprintMode > 0;
		Shader.SetGlobalFloat("_Global_WhiteMode0", whiteMode0 ? 1 : 0);
		gpuiManager.renderVegetable = !whiteMode0;
	}

	public void SetFactoryRenderState()
	{
		if (planet != null)
		{
			// With no planet, the ion height global keeps whatever value was last set.
			Shader.SetGlobalFloat("_Global_Ion_Height", planet.ionHeight);
		}
	}

	/// <summary>
	/// Steps run in a fixed order: size the compute buffers, upload the pools, then draw. Passing
	/// forceRender = true skips the inOtherScene check. Nothing is drawn when planet or its factory
	/// is null.
	/// </summary>
	public void DrawInstancedBatches(Camera cam, bool forceRender = false)
	{
		if (!forceRender && GameMain.inOtherScene)
		{
			return;
		}
		PlanetFactory factory = planet?.factory;
		if (factory == null)
		{
			return;
		}
		// Each Check runs before SetData, so each buffer's element count matches the pool array it
		// receives.
		CheckEntityAnimBuffer();
		CheckEntitySignBuffer();
		CheckCraftAnimBuffer();
		CheckVeinAnimBuffer();
		CheckEnemyAnimBuffer();
		entityAnimBuffer.SetData(factory.entityAnimPool);
		entitySignBuffer.SetData(factory.entitySignPool);
		craftAnimBuffer.SetData(factory.craftAnimPool);
		veinAnimBuffer.SetData(factory.veinAnimPool);
		enemyAnimBuffer.SetData(factory.enemyAnimPool);
		if (!disableCargos)
		{
			factory.cargoContainer.Draw(cam);
		}
		if (!disableTraffics)
		{
			factory.cargoTraffic.Draw(cam);
		}
		if (!disableLogisticDrones)
		{
			factory.transport.droneRenderer.Draw();
		}
		if (!disableLogisticCouriers)
		{
			planet.factory.transport.courierRenderer.Draw();
		}
		if (!disableFactoryEntities)
		{
			// gpuiManager.LateUpdate runs before the dirty re-syncs and before Render.
			gpuiManager.LateUpdate();
			ObjectRenderer[] objectRenderers = gpuiManager.objectRenderers;
			if (objectRenderers != null)
			{
				// Each dirty flag is cleared as it is consumed. The null-conditional skips model
				// slots that have no renderer.
				if (enemyUnitsDirty)
				{
					enemyUnitsDirty = false;
					objectRenderers[300]?.SyncInstBuffer();
					objectRenderers[301]?.SyncInstBuffer();
					objectRenderers[302]?.SyncInstBuffer();
				}
				if (craftDirty)
				{
					craftDirty = false;
					// With disableFleet set, the two ground-fleet renderers are not re-synced, but
					// craftDirty is still cleared.
					if (!disableFleet)
					{
						objectRenderers[442]?.SyncInstBuffer();
						objectRenderers[447]?.SyncInstBuffer();
					}
					objectRenderers[448]?.SyncInstBuffer();
					objectRenderers[449]?.SyncInstBuffer();
					objectRenderers[450]?.SyncInstBuffer();
					objectRenderers[454]?.SyncInstBuffer();
				}
			}
			gpuiManager.Render();
		}
		// Blueprint previews and connection gizmos are drawn even when disableFactoryEntities is
		// set.
		bpgpuiManager.LateUpdate();
		bpgpuiManager.Render();
		connGizmoRenderer.Draw();
		if (GameMain.data.gameDesc.isCombatMode)
		{
			if (!disableDFTrucks)
			{
				dfGroundRenderer.Render(GameCamera.main);
			}
			if (!disableDFUnits)
			{
				// Adding the planet seed offsets the animation tick per planet, and the modulo
				// keeps it small enough for the int cast. Example: seed 1000 and tick 151000 give
				// 152000 % 151200 = 800.
				long entityTick = (planet.seed + GameMain.gameTick) % 151200;
				for (int i = 0; i < dfFormRenderers.Length; i++)
				{
					dfFormRenderers[i].Render((int)entityTick, GameCamera.main, planet);
				}
			}
		}
	}

	/// <summary>
	/// Draws the factory's block container through the given camera, unless disableMinimapBatches
	/// is set.
	/// </summary>
	private void DrawMinimapBatches(Camera cam)
	{
		if (GameMain.inOtherScene)
		{
			return;
		}
		if (!disableMinimapBatches)
		{
			planet.factory.blockContainer.Draw(cam);
		}
	}

	/// <summary>
	/// Draws the same block container as the minimap, for the radar map camera. It is gated by the
	/// same disable flag.
	/// </summary>
	private void DrawRadarMapBatches(Camera cam)
	{
		if (GameMain.inOtherScene)
		{
			return;
		}
		if (!disableMinimapBatches)
		{
			planet.factory.blockContainer.Draw(cam);
		}
	}

	/// <summary>
	/// Requires planet and planet.factory to be set. It resets the shared GPU instancing managers
	/// taken from GameMain and builds each sub-renderer against this factory.
	/// </summary>
	public void Init()
	{
		gpuiManager = GameMain.gpuiManager;
		gpuiManager.Reset();
		bpgpuiManager = GameMain.bpgpuiManager;
		bpgpuiManager.Reset();
		connGizmoRenderer = new ConnGizmoRenderer();
		connGizmoRenderer.factory = planet.factory;
		powerSystemRenderer = new PowerSystemRenderer();
		powerSystemRenderer.Init();
		powerSystemRenderer.powerSystem = planet.factory.powerSystem;
		defenseSystemRenderer = new DefenseSystemRenderer();
		defenseSystemRenderer.Init();
		defenseSystemRenderer.defenseSystem = planet.factory.defenseSystem;
		entitySignRenderer = new EntitySignRenderer();
		entitySignRenderer.factory = planet.factory;
		entitySignRenderer.factoryModel = this;
		entitySignRenderer.Init();
		dfGroundRenderer = new EnemyDFGroundRenderer();
		dfGroundRenderer.enemySystem = planet.factory.enemySystem;
		dfGroundRenderer.Init();
		// Renderer index 0, 1 and 2 must match the formation index used in EnemyFormDetermineInsts
		// and in forms[j] in UpdateEnemyFormationBases.
		dfFormRenderers = new EnemyFormationRenderer[3];
		for (int i = 0; i < dfFormRenderers.Length; i++)
		{
			dfFormRenderers[i] = new EnemyFormationRenderer();
		}
		dfFormRenderers[0].Init(Configs.combat.groundRaiderFormationDescs, Configs.combat.groundRaiderFormationCulling, onPlanet: true, RaiderFormDetermineInsts);
		dfFormRenderers[1].Init(Configs.combat.groundRangerFormationDescs, Configs.combat.groundRangerFormationCulling, onPlanet: true, RangerFormDetermineInsts);
		dfFormRenderers[2].Init(Configs.combat.groundGuardianFormationDescs, Configs.combat.groundGuardianFormationCulling, onPlanet: true, GuardianFormDetermineInsts);
		// Cleared so that groups left over from an earlier planet are not drawn before the next
		// Update rebuilds them.
		enemyFormationBases = null;
		enemyFormationBaseCount = 0;
		wreckageContainer = new WreckageContainer();
		wreckageContainer.Init(this);
		MainCamera.onPostRender += OnCameraPostRender;
		// Must come after gpuiManager is assigned, because the collector material is taken from
		// one of its object renderers.
		InitCollectorMaterial();
	}

	/// <summary>
	/// Each step is null-guarded, and removing an event handler that is not subscribed does
	/// nothing. A second call, such as OnDestroy after an explicit Free, therefore finds the fields
	/// already null and skips them.
	/// </summary>
	public void Free()
	{
		if (gpuiManager != null)
		{
			gpuiManager.Reset();
			gpuiManager = null;
		}
		if (bpgpuiManager != null)
		{
			bpgpuiManager.Reset();
			bpgpuiManager = null;
		}
		if (connGizmoRenderer != null)
		{
			connGizmoRenderer.Destroy();
			connGizmoRenderer = null;
		}
		if (powerSystemRenderer != null)
		{
			powerSystemRenderer.Free();
			powerSystemRenderer = null;
		}
		if (defenseSystemRenderer != null)
		{
			defenseSystemRenderer.Free();
			defenseSystemRenderer = null;
		}
		if (entitySignRenderer != null)
		{
			entitySignRenderer.Free();
			entitySignRenderer = null;
		}
		if (dfGroundRenderer != null)
		{
			dfGroundRenderer.Free();
			dfGroundRenderer = null;
		}
		if (dfFormRenderers != null)
		{
			for (int i = 0; i < dfFormRenderers.Length; i++)
			{
				dfFormRenderers[i].Free();
				dfFormRenderers[i] = null;
			}
			dfFormRenderers = null;
		}
		if (wreckageContainer != null)
		{
			wreckageContainer.Free();
			wreckageContainer = null;
		}
		planet = null;
		FreeEntityAnimBuffer();
		FreeEntitySignBuffer();
		FreeCraftAnimBuffer();
		FreeVeinAnimBuffer();
		FreeEnemyAnimBuffer();
		// The lengths are zeroed so the next Check reallocates even when the new pool length
		// equals the old one.
		entityAnimBufferLen = 0;
		entitySignBufferLen = 0;
		craftAnimBufferLen = 0;
		veinAnimBufferLen = 0;
		enemyAnimBufferLen = 0;
		MainCamera.onPostRender -= OnCameraPostRender;
		// Resets the static flag and the shader global, so white mode does not carry over after
		// this model is freed.
		whiteMode0 = false;
		Shader.SetGlobalFloat("_Global_WhiteMode0", 0f);
	}

	private void OnDestroy()
	{
		Free();
	}

	/// <summary>
	/// A model with a RuinId always uses the ruin prefab's fragments. Otherwise, fragments come
	/// from the model's own prefab, and only if it has a wreckage prefab. stateIndex selects which
	/// fragment set is spawned.
	/// </summary>
	public void AddWreckage(ModelProto modelProto, int stateIndex, ref Vector3 pos, ref Quaternion rot)
	{
		if (modelProto.RuinId != 0)
		{
			PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[modelProto.RuinId];
			wreckageContainer.AddFragments(prefabDesc.wreckageFragments[stateIndex], ref pos, ref rot);
			return;
		}
		PrefabDesc prefabDesc2 = PlanetFactory.PrefabDescByModelIndex[modelProto.ID];
		if (prefabDesc2.wreckagePrefab != null)
		{
			wreckageContainer.AddFragments(prefabDesc2.wreckageFragments[stateIndex], ref pos, ref rot);
		}
	}

	/// <summary>
	/// Same selection as above, with the position passed by value and an initial velocity forwarded
	/// to the fragments.
	/// </summary>
	public void AddWreckage(ModelProto modelProto, int stateIndex, Vector3 pos, ref Quaternion rot, ref Vector3 vel)
	{
		if (modelProto.RuinId != 0)
		{
			PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[modelProto.RuinId];
			wreckageContainer.AddFragments(prefabDesc.wreckageFragments[stateIndex], ref pos, ref rot, ref vel);
			return;
		}
		PrefabDesc prefabDesc2 = PlanetFactory.PrefabDescByModelIndex[modelProto.ID];
		if (prefabDesc2.wreckagePrefab != null)
		{
			wreckageContainer.AddFragments(prefabDesc2.wreckageFragments[stateIndex], ref pos, ref rot, ref vel);
		}
	}

	/// <summary>
	/// The overloads that take impact data do nothing when WreckageContainer.maxFragment is 0,
	/// which the two overloads above do not check.
	/// </summary>
	public void AddWreckage(ModelProto modelProto, int stateIndex, ref Vector3 pos, ref Quaternion rot, ref ImpactData impact)
	{
		if (WreckageContainer.maxFragment != 0)
		{
			if (modelProto.RuinId != 0)
			{
				PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[modelProto.RuinId];
				wreckageContainer.AddFragments(prefabDesc.wreckageFragments[stateIndex], ref pos, ref rot, ref impact);
				return;
			}
			PrefabDesc prefabDesc2 = PlanetFactory.PrefabDescByModelIndex[modelProto.ID];
			if (prefabDesc2.wreckagePrefab != null)
			{
				wreckageContainer.AddFragments(prefabDesc2.wreckageFragments[stateIndex], ref pos, ref rot, ref impact);
			}
		}
	}

	/// <summary>
	/// data and transformType are forwarded unchanged to the container.
	/// </summary>
	public void AddWreckage(ModelProto modelProto, int stateIndex, ref Vector3 pos, ref Quaternion rot, Vector3 data, ref ImpactData impact, WreckageHandler.ETransformType transformType)
	{
		if (WreckageContainer.maxFragment != 0)
		{
			if (modelProto.RuinId != 0)
			{
				PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[modelProto.RuinId];
				wreckageContainer.AddFragments(prefabDesc.wreckageFragments[stateIndex], ref pos, ref rot, data, ref impact, transformType);
				return;
			}
			PrefabDesc prefabDesc2 = PlanetFactory.PrefabDescByModelIndex[modelProto.ID];
			if (prefabDesc2.wreckagePrefab != null)
			{
				wreckageContainer.AddFragments(prefabDesc2.wreckageFragments[stateIndex], ref pos, ref rot, data, ref impact, transformType);
			}
		}
	}

	/// <summary>
	/// Combines the velocity and impact variants. It has the same maxFragment guard and the same
	/// ruin-or-own prefab choice.
	/// </summary>
	public void AddWreckage(ModelProto modelProto, int stateIndex, Vector3 pos, ref Quaternion rot, ref Vector3 vel, ref ImpactData impact)
	{
		if (WreckageContainer.maxFragment != 0)
		{
			if (modelProto.RuinId != 0)
			{
				PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[modelProto.RuinId];
				wreckageContainer.AddFragments(prefabDesc.wreckageFragments[stateIndex], ref pos, ref rot, ref vel, ref impact);
				return;
			}
			PrefabDesc prefabDesc2 = PlanetFactory.PrefabDescByModelIndex[modelProto.ID];
			if (prefabDesc2.wreckagePrefab != null)
			{
				wreckageContainer.AddFragments(prefabDesc2.wreckageFragments[stateIndex], ref pos, ref rot, ref vel, ref impact);
			}
		}
	}

	/// <summary>
	/// Forwards the fragment cap to the container. It must be called after Init creates the
	/// container.
	/// </summary>
	public void SetWreckageLimit(int max)
	{
		wreckageContainer.SetFragmentCapacity(max);
	}

	/// <summary>
	/// Reallocates only when the pool length changes. Example: when the pool grows from 1024 to
	/// 2048 entries, the old buffer is released and a new 2048-element buffer with a 20-byte stride
	/// is created.
	/// </summary>
	public void CheckEntityAnimBuffer()
	{
		int num = planet.factory.entityAnimPool.Length;
		if (entityAnimBufferLen != num)
		{
			entityAnimBufferLen = num;
			FreeEntityAnimBuffer();
			entityAnimBuffer = new ComputeBuffer(num, 20, ComputeBufferType.Default);
		}
	}

	/// <summary>
	/// The sign buffer and its raw 4-byte id buffer always share one element count and are freed
	/// together.
	/// </summary>
	public void CheckEntitySignBuffer()
	{
		int num = planet.factory.entitySignPool.Length;
		if (entitySignBufferLen != num)
		{
			entitySignBufferLen = num;
			FreeEntitySignBuffer();
			entitySignBuffer = new ComputeBuffer(num, 56, ComputeBufferType.Default);
			entitySignIdBuffer = new ComputeBuffer(num, 4, ComputeBufferType.Raw);
		}
	}

	public void CheckCraftAnimBuffer()
	{
		int num = planet.factory.craftAnimPool.Length;
		if (craftAnimBufferLen != num)
		{
			craftAnimBufferLen = num;
			FreeCraftAnimBuffer();
			craftAnimBuffer = new ComputeBuffer(num, 20, ComputeBufferType.Default);
		}
	}

	public void CheckVeinAnimBuffer()
	{
		int num = planet.factory.veinAnimPool.Length;
		if (veinAnimBufferLen != num)
		{
			veinAnimBufferLen = num;
			FreeVeinAnimBuffer();
			veinAnimBuffer = new ComputeBuffer(num, 20, ComputeBufferType.Default);
		}
	}

	public void CheckEnemyAnimBuffer()
	{
		int num = planet.factory.enemyAnimPool.Length;
		if (enemyAnimBufferLen != num)
		{
			enemyAnimBufferLen = num;
			FreeEnemyAnimBuffer();
			enemyAnimBuffer = new ComputeBuffer(num, 20, ComputeBufferType.Default);
		}
	}

	/// <summary>
	/// Releases the GPU memory and nulls the property, so a later Check or Free call handles it
	/// correctly.
	/// </summary>
	public void FreeEntityAnimBuffer()
	{
		if (entityAnimBuffer != null)
		{
			entityAnimBuffer.Release();
			entityAnimBuffer = null;
		}
	}

	public void FreeEntitySignBuffer()
	{
		if (entitySignBuffer != null)
		{
			entitySignBuffer.Release();
			entitySignBuffer = null;
		}
		if (entitySignIdBuffer != null)
		{
			entitySignIdBuffer.Release();
			entitySignIdBuffer = null;
		}
	}

	public void FreeCraftAnimBuffer()
	{
		if (craftAnimBuffer != null)
		{
			craftAnimBuffer.Release();
			craftAnimBuffer = null;
		}
	}

	public void FreeVeinAnimBuffer()
	{
		if (veinAnimBuffer != null)
		{
			veinAnimBuffer.Release();
			veinAnimBuffer = null;
		}
	}

	public void FreeEnemyAnimBuffer()
	{
		if (enemyAnimBuffer != null)
		{
			enemyAnimBuffer.Release();
			enemyAnimBuffer = null;
		}
	}

	/// <summary>
	/// Passed to the raider renderer in Init. Each of these wrappers binds a fixed formation index.
	/// </summary>
	private void RaiderFormDetermineInsts()
	{
		EnemyFormDetermineInsts(0);
	}

	private void RangerFormDetermineInsts()
	{
		EnemyFormDetermineInsts(1);
	}

	private void GuardianFormDetermineInsts()
	{
		EnemyFormDetermineInsts(2);
	}

	/// <summary>
	/// Gives the renderer the base list built this frame. It then appends each live base's
	/// unit-state array for this formation to stateArr at stateCursor, and adds up unitCount.
	/// Example: stateGroupCount 20 and 64 base slots require 1280 ints. Bases are filtered by
	/// buffer[i].id == i, starting from slot 1, just as UpdateEnemyFormationBases filters them, so
	/// both walks visit bases in the same order.
	/// </summary>
	private void EnemyFormDetermineInsts(int formId)
	{
		dfFormRenderers[formId].groupArr = enemyFormationBases;
		dfFormRenderers[formId].groupCursor = enemyFormationBaseCount;
		EnemyDFGroundSystem enemySystem = planet.factory.enemySystem;
		DFGBaseComponent[] buffer = enemySystem.bases.buffer;
		int cursor = enemySystem.bases.cursor;
		int num = dfFormRenderers[formId].stateGroupCount * enemyFormationBases.Length;
		if (dfFormRenderers[formId].capacity < num)
		{
			dfFormRenderers[formId].stateArr = new int[num];
		}
		for (int i = 1; i < cursor; i++)
		{
			DFGBaseComponent dFGBaseComponent = buffer[i];
			if (dFGBaseComponent != null && dFGBaseComponent.id == i)
			{
				EnemyFormation enemyFormation = dFGBaseComponent.forms[formId];
				int num2 = enemyFormation.units.Length;
				Array.Copy(enemyFormation.units, 0, dfFormRenderers[formId].stateArr, dfFormRenderers[formId].stateCursor, num2);
				dfFormRenderers[formId].stateCursor += num2;
				dfFormRenderers[formId].unitCount += enemyFormation.unitCount;
			}
		}
	}

	/// <summary>
	/// Collects every live ground base, meaning a non-null slot whose id equals its index, and
	/// records its id, position and rotation from the enemy pool. The array is grown to the pool
	/// capacity when it is smaller.
	/// </summary>
	private void UpdateEnemyFormationBases()
	{
		EnemyDFGroundSystem enemySystem = planet.factory.enemySystem;
		DFGBaseComponent[] buffer = enemySystem.bases.buffer;
		int cursor = enemySystem.bases.cursor;
		int capacity = enemySystem.bases.capacity;
		EnemyData[] enemyPool = planet.factory.enemyPool;
		if ((enemyFormationBases?.Length ?? 0) < capacity)
		{
			enemyFormationBases = new EnemyFormationGroup[capacity];
		}
		enemyFormationBaseCount = 0;
		for (int i = 1; i < cursor; i++)
		{
			if (buffer[i] == null || buffer[i].id != i)
			{
				continue;
			}
			// stateGroupCount is set lazily, from the first live base seen while renderer 0 still
			// reports 0. Each renderer takes the unit array length of its own formation.
			if (dfFormRenderers[0].stateGroupCount == 0)
			{
				for (int j = 0; j < dfFormRenderers.Length; j++)
				{
					dfFormRenderers[j].stateGroupCount = buffer[i].forms[j].units.Length;
				}
			}
			int enemyId = buffer[i].enemyId;
			// Written by ref, so the struct in the array is filled in place rather than as a copy.
			ref EnemyFormationGroup reference = ref enemyFormationBases[enemyFormationBaseCount];
			reference.id = (uint)i;
			reference.rpos = (Vector3)enemyPool[enemyId].pos;
			reference.rrot = enemyPool[enemyId].rot;
			enemyFormationBaseCount++;
		}
	}

	/// <summary>
	/// Subscribed in Init. It skips work while paused or in another scene, and draws only for the
	/// local planet with its factory loaded. Each overlay turns on through a static renderer toggle
	/// or through this instance's draw flag.
	/// </summary>
	private void OnCameraPostRender(Camera cam)
	{
		if (GameMain.isPaused || GameMain.inOtherScene)
		{
			return;
		}
		if (planet != null && planet.factoryLoaded && GameMain.localPlanet == planet)
		{
			if (PowerSystemRenderer.powerGraphOn || PowerSystemRenderer.forceDisksOn || drawPowerDisks)
			{
				powerSystemRenderer.DrawDisks();
			}
			if (PowerSystemRenderer.powerGraphOn || PowerSystemRenderer.forceConsumersOn || drawPowerConsumers)
			{
				powerSystemRenderer.DrawConsumers();
			}
			if (!PowerSystemRenderer.forceArcsOff && drawPowerArc)
			{
				powerSystemRenderer.DrawArcs();
			}
			if (PowerSystemRenderer.powerGraphOn || PowerSystemRenderer.forceLinesOn || drawPowerConn)
			{
				powerSystemRenderer.DrawConnections();
			}
			if (DefenseSystemRenderer.turretGraphOn)
			{
				defenseSystemRenderer.DrawDisks();
			}
			if (!disableEntitySigns && EntitySignRenderer.entitySignOn)
			{
				entitySignRenderer.Draw();
			}
		}
	}

	/// <summary>
	/// These Refresh methods forward to their sub-renderers, so they require Init to have run.
	/// </summary>
	public void RefreshPowerNodes()
	{
		powerSystemRenderer.RefreshPowerNodes();
	}

	public void RefreshTurrets()
	{
		defenseSystemRenderer.RefreshTurrets();
	}

	public void RefreshPowerConsumers()
	{
		powerSystemRenderer.RefreshPowerConsumers();
	}

	/// <summary>
	/// Takes the collector model's LOD-0 second material as the effect material, and takes the tint
	/// from this planet's atmosphere _Color3.
	/// </summary>
	public void InitCollectorMaterial()
	{
		ItemProto itemProto = LDB.items.Select(ItemProto.stationCollectorId);
		ObjectRenderer objectRenderer = gpuiManager.GetObjectRenderer(itemProto.ModelIndex);
		if (objectRenderer != null)
		{
			stationCollectorMat = objectRenderer.lodBatches[0].materials[1];
		}
		collectorEffectColor = planet.atmosMaterial.GetColor("_Color3");
	}

	/// <summary>
	/// Called from each local-planet Update, so the collector tint follows the current planet's
	/// atmosphere color.
	/// </summary>
	public void SetCollectorEffectColor()
	{
		if (stationCollectorMat != null)
		{
			stationCollectorMat.SetColor("_TintColor", collectorEffectColor);
		}
	}
}
