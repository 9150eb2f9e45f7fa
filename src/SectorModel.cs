/*
 * Keeps the GPU-side view of a space sector in step with its simulation and issues the sector's
 * space draw calls each frame. Init wires it to the sector's data, allocates compute buffers and
 * renderers, and rebuilds display components for loaded entities. Free releases all of these and
 * is reached from OnDestroy. PostGameTick refreshes the astro pose buffers after a game tick;
 * Update pushes shader globals and animation buffers and steps the combat renderers; LateUpdate
 * refreshes starmap data and then draws. Formation renderers pull per-hive data through callbacks
 * that read group arrays this class rebuilds every frame.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SectorModel : MonoBehaviour
{
	public GameData gameData;
	public SpaceSector sector;
	public SectorPhysics sectorPhysics;
	public SectorAudio sectorAudio;

	public SSGPUInstancingManager gpuiManager;
	public StarmapGPUInstancingManager starmapgpuiManager;

	// Star Observed Data
	public AstroPoseR[] galaxyAstroArr;
	public ComputeBuffer galaxyAstroBuffer;
	/// <summary>
	/// Per-slot poses of sector.astros. CheckAstroBuffer reallocates this array together with
	/// astroBuffer whenever the astro count changes, and UpdateAstroBuffer refills it.
	/// </summary>
	public AstroPoseR[] astroArr;
	public AstroPoseR[] starmapGalaxyAstroArr;
	public ComputeBuffer starmapGalaxyAstroBuffer;
	public AstroPoseR[] starmapAstroArr;
	public ComputeBuffer astroBuffer { get; private set; }
	public ComputeBuffer starmapAstroBuffer { get; private set; }
	public ComputeBuffer enemyAnimBuffer { get; private set; }
	public ComputeBuffer craftAnimBuffer { get; private set; }
	/// <summary>
	/// Lengths the compute buffers were last built for. They start at 0, so the first Check call on
	/// a non-empty pool allocates.
	/// </summary>
	int astroBufferLen;
	int enemyAnimBufferLen;
	int craftAnimBufferLen;

	public CombatStatRenderer combatStatRenderer;
	public SpaceWreckageContainer wreckageContainer;
	/// <summary>
	/// Pushed to shaders as _Global_AggressiveHiveAstroId on every Update.
	/// </summary>
	public int aggressiveHiveAstroId;

	public bool inStarmap => UIGame.viewMode == EViewMode.Starmap;
	public bool inZScreen => VFInput.inCombatScreenGUI;

	/// <summary>
	/// These indices, like the enemy and craft ones below, select entries of
	/// gpuiManager.objectRenderers that DrawInstancedBatches syncs.
	/// </summary>
	public const int kCoreModelIndex = 273;
	public const int kRelayModelIndex = 288;
	public const int kTinderModelIndex = 291;

	/// <summary>
	/// DrawInstancedBatches clears this flag and resyncs the three enemy renderers once for each
	/// time it is set.
	/// </summary>
	public bool enemyUnitsDirty;
	public const int kEnemyLancerModelIndex = 285;
	public const int kEnemyHumpbackModelIndex = 284;
	public const int kEnemyFortressModelIndex = 283;

	/// <summary>
	/// Like enemyUnitsDirty, but it gates the fleet and warship renderers.
	/// </summary>
	public bool craftDirty;
	public const int kMechaSpaceFleetModelIndex0 = 443;
	public const int kMechaSpaceFleetModelIndex1 = 444;
	public const int kMechaSpaceFleetModelIndex2 = 445;
	public const int kMechaSpaceFleetModelIndex3 = 446;
	public const int kWarshipTypeAModelIndex = 451;
	public const int kWarshipTypeFModelIndex = 452;

	// GPUI 描画バッファに対する統合レンダリング。
	public void DrawInstancedBatches(Camera cam, bool forceRender = false)
	{
		// forceRender lets a caller draw while another scene is active, but disableAll still
		// suppresses everything.
		if ((!forceRender && GameMain.inOtherScene) || this.disableAll) { return; }

		// スペースエンティティを描画する。
		if (!this.disableSpaceEntities)
		{
			this.gpuiManager.LateUpdate();

			SpaceObjectRenderer[] objRenderers = this.gpuiManager.objectRenderers;
			if (objRenderers != null)
			{
				// Relay and tinder instance buffers are synced every frame, unlike the enemy and
				// craft buffers below, which wait for their dirty flags.
				objRenderers[kRelayModelIndex]?.SyncInstBuffer();
				objRenderers[kTinderModelIndex]?.SyncInstBuffer();

				if (enemyUnitsDirty)
				{
					// Cleared first, so each setting of the flag costs one resync of the three
					// enemy renderers.
					enemyUnitsDirty = false;
					objRenderers[kEnemyLancerModelIndex]?.SyncInstBuffer();
					objRenderers[kEnemyHumpbackModelIndex]?.SyncInstBuffer();
					objRenderers[kEnemyFortressModelIndex]?.SyncInstBuffer();
				}

				if (craftDirty)
				{
					// The flag is cleared even when disableFleet skips the fleet renderers, so
					// fleet changes made while disabled are only picked up at the next craftDirty.
					// Warships are synced in either case.
					craftDirty = false;
					// 艦隊類の描画を抑制する。
					if (!this.disableFleet)
					{
						objRenderers[kMechaSpaceFleetModelIndex0]?.SyncInstBuffer();
						objRenderers[kMechaSpaceFleetModelIndex1]?.SyncInstBuffer();
						objRenderers[kMechaSpaceFleetModelIndex2]?.SyncInstBuffer();
						objRenderers[kMechaSpaceFleetModelIndex3]?.SyncInstBuffer();
					}
					objRenderers[kWarshipTypeAModelIndex]?.SyncInstBuffer();
					objRenderers[kWarshipTypeFModelIndex]?.SyncInstBuffer();
				}
			}

			// Render runs after the syncs, so it draws this frame's instance data.
			this.gpuiManager.Render();
		}

		// Combat and skill drawing waits until the first tick has run, matching the guard Update
		// uses before it steps these renderers.
		if (GameMain.gameTick > 0)
		{
			if (gameData.gameDesc.isCombatMode)
			{
				// 指令塔を描画する。
				for (int i = 0; i < hiveRenderers.Length; i++)
				{
					// Uses GameCamera.main rather than the cam argument.
					hiveRenderers[i].Render(GameCamera.main);
				}
				// 搬送艦を描画する。
				if (!this.disableCarriers)
				{
					// Carriers read astro poses from astroBuffer, which UpdateAstroBuffer fills
					// after each tick.
					carrierRenderer.Draw(astroBuffer);
				}

				// 展開中の敵ユニット編隊群を描画する。
				if (gameData.localStar != null)
				{
					// The modulo keeps the value below 1512000, so the int cast cannot overflow.
					// The same star and tick always give the same seed.
					long seed = (gameData.localStar.seed + GameMain.gameTick) % 1512000L;
					for (int i = 0; i < dfFormRenderers.Length; i++)
					{
						dfFormRenderers[i].Render((int)seed, GameCamera.main, null);
					}
				}
			}

			// 防空スキルによるエフェクト等を描画する。
			if (!disableSkills)
			{
				sector.skillSystem.RendererDraw();
			}
		}
	}

	public void DrawStarmapBatches(UIStarmap uiStarmap)
	{
		// Mirrors the combat part of DrawInstancedBatches for the starmap, but keys formations off
		// starmapViewStar instead of localStar.
		starmapgpuiManager.Render(uiStarmap);

		if (gameData.gameDesc.isCombatMode)
		{
			// 搬送艦を描画する。
			carrierUIRenderer.Draw();

			// 展開中の敵ユニット編隊群を描画する。
			if (gameData.starmapViewStar != null)
			{
				// Same seed rule as the space view, using the viewed star's seed.
				long seed = (gameData.starmapViewStar.seed + GameMain.gameTick) % 1512000L;
				for (int i = 0; i < dfFormUIRenderers.Length; i++)
				{
					dfFormUIRenderers[i].Render((int)seed, uiStarmap);
				}
			}
		}
	}

	public void PostGameTick()
	{
		// Resizes first, so UpdateAstroBuffer writes into arrays sized to the current
		// sector.astros.
		CheckAstroBuffer();
		UpdateAstroBuffer();
	}

	private void Update()
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Renderer);
		UpdateGlobalShaderVars();
		// Each Check reallocates its buffer when the pool length has changed, so the Update calls
		// that follow upload the whole pool into a buffer of matching length.
		CheckEnemyAnimBuffer();
		CheckCraftAnimBuffer();
		UpdateEnemyAnimBuffer();
		UpdateCraftAnimBuffer();
		if (gameData.gameDesc.isCombatMode && GameMain.gameTick > 0)
		{
			UpdateHiveRenderers();
			carrierRenderer.Update();
			// Rebuilds enemyFormationHives before the formation renderers update, so their
			// callbacks read this frame's hive poses.
			UpdateEnemyFormationHives();
			for (int i = 0; i < dfFormRenderers.Length; i++)
			{
				dfFormRenderers[i].Update();
			}
		}
		if (GameMain.gameTick > 0)
		{
			sector.skillSystem.RendererUpdate();
			combatStatRenderer.Update();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Renderer);
	}

	private void FixedUpdate()
	{
		if (wreckageContainer != null)
		{
			// Wreckage is stepped on the physics timestep, keyed by the current game tick.
			wreckageContainer.FixedUpdate(GameMain.gameTick);
		}
	}

	private void LateUpdate()
	{
		// Starmap pose data is refreshed only while the starmap is open, and before
		// DrawStarmapBatches reads it.
		if (inStarmap)
		{
			UpdateStarmapAstroBuffer(gameData.starmapViewPos);
			if (gameData.gameDesc.isCombatMode && GameMain.gameTick > 0)
			{
				carrierUIRenderer.Update();
				UpdateStarmapEnemyFormationHives();
				for (int i = 0; i < dfFormUIRenderers.Length; i++)
				{
					dfFormUIRenderers[i].Update();
				}
			}
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DrawCall);
		// The space batches are drawn in every view mode; the starmap batches are drawn as well
		// only in starmap mode.
		DrawInstancedBatches(Camera.main, false);
		if (inStarmap)
		{
			UIStarmap uiStarmap = UIRoot.instance.uiGame.starmap;
			DrawStarmapBatches(uiStarmap);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.DrawCall);
	}

	/// <summary>
	/// One bit per EStarmapObjectType; ~0 enables every type.
	/// </summary>
	public int starmapRenderMask = ~0;
	public void StarmapRenderEnableAll() => starmapRenderMask = ~0;
	public void SwitchStarmapRenderState(EStarmapObjectType type, bool enable)
	{
		// For example, type value 3 gives bit 8. Enabling ORs the bit in, disabling clears it, and
		// the other bits are left as they were.
		int maskBit = 1 << (int)type;
		if (enable) { starmapRenderMask |= maskBit; }
		else { starmapRenderMask &= ~maskBit; }
	}

	#region Time Window
	/// <summary>
	/// Must run before the frame methods, because they dereference the fields and renderers set
	/// here.
	/// </summary>
	public void Init(GameData _gameData)
	{
		gameData = _gameData;
		sector = gameData.spaceSector;
		// Back-link so the sector can reach this model.
		sector.model = this;
		sectorPhysics = sector.physics;
		sectorAudio = sector.audio;

		gpuiManager = GameMain.ssgpuiManager;
		// Both instancing managers are reset before ModelingOnLoad recreates display components
		// for loaded entities.
		gpuiManager.Reset();
		starmapgpuiManager = GameMain.starmapgpuiManager;
		starmapgpuiManager.Reset();

		// Galaxy buffers are created here, while ModelingOnLoad allocates the astro and animation
		// buffers.
		CreateGalaxyAstroBuffer();
		ModelingOnLoad();

		// Starts with three hive renderers; UpdateHiveRenderers grows the array when the local
		// star has more hives.
		hiveRenderers = new EnemyDFHiveRenderer[3];
		for (int i = 0; i < hiveRenderers.Length; i++)
		{
			hiveRenderers[i] = new EnemyDFHiveRenderer();
			hiveRenderers[i].Init(this);
		}

		carrierRenderer = new DFCarrierRenderer(sector);
		carrierUIRenderer = new DFCarrierUIRenderer(sector);

		// Slots 0, 1 and 2 are lancer, humpback and fortress, matching the formId each callback
		// passes.
		dfFormRenderers = new EnemyFormationRenderer[3];
		dfFormUIRenderers = new EnemyFormationUIRenderer[3];
		for (int i = 0; i < dfFormRenderers.Length; i++)
		{
			dfFormRenderers[i] = new EnemyFormationRenderer();
			dfFormUIRenderers[i] = new EnemyFormationUIRenderer();
		}
		dfFormRenderers[0].Init(Configs.combat.spaceLancerFormationDescs, Configs.combat.spaceLancerFormationCulling, false, LancerFormDetermineInsts);
		dfFormRenderers[1].Init(Configs.combat.spaceHumpbackFormationDescs, Configs.combat.spaceHumpbackFormationCulling, false, HumpbackFormDetermineInsts);
		dfFormRenderers[2].Init(Configs.combat.spaceFortressFormationDescs, Configs.combat.spaceFortressFormationCulling, false, FortressFormDetermineInsts);
		dfFormUIRenderers[0].Init(Configs.combat.spaceLancerFormationUIDesc, Configs.combat.spaceLancerFormationCulling, LancerFormStarmapDetermineInsts);
		dfFormUIRenderers[1].Init(Configs.combat.spaceHumpbackFormationUIDesc, Configs.combat.spaceHumpbackFormationCulling, HumpbackFormStarmapDetermineInsts);
		dfFormUIRenderers[2].Init(Configs.combat.spaceFortressFormationUIDesc, Configs.combat.spaceFortressFormationCulling, FortressFormStarmapDetermineInsts);
		// Group arrays start null and are created by the first Update* formation call that finds
		// hives.
		enemyFormationHives = null;
		starmapEnemyFormationHives = null;
		enemyFormationHiveCount = 0;
		starmapEnemyFormationHiveCount = 0;

		combatStatRenderer = new CombatStatRenderer();
		combatStatRenderer.Init(gameData);

		wreckageContainer = new SpaceWreckageContainer();
		wreckageContainer.Init(this);

		// *Order* <- OnDestroy で Free() のコールバック解除
		MainCamera.onPostRenderLate += OnCameraPostRender;
	}

	/// <summary>
	/// Releases compute buffers, renderers and containers, nulling each reference, and unsubscribes
	/// the post-render callback added by Init. OnDestroy calls it.
	/// </summary>
	public void Free()
	{
		if (gpuiManager != null)
		{
			gpuiManager.Reset();
			gpuiManager = null;
		}
		if (starmapgpuiManager != null)
		{
			starmapgpuiManager.Reset();
			starmapgpuiManager = null;
		}

		FreeEnemyAnimBuffer();
		FreeCraftAnimBuffer();
		FreeAstroBuffer();
		FreeGalaxyAstroBuffer();

		if (hiveRenderers != null)
		{
			for (int i = 0; i < hiveRenderers.Length; i++)
			{
				if (hiveRenderers[i] != null)
				{
					hiveRenderers[i].Free();
				}
			}
			hiveRenderers = null;
		}

		if (carrierRenderer != null)
		{
			carrierRenderer.Destroy();
			carrierRenderer = null;
		}
		if (carrierUIRenderer != null)
		{
			carrierUIRenderer.Destroy();
			carrierUIRenderer = null;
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
		if (dfFormUIRenderers != null)
		{
			for (int i = 0; i < dfFormUIRenderers.Length; i++)
			{
				dfFormUIRenderers[i].Free();
				dfFormUIRenderers[i] = null;
			}
			dfFormUIRenderers = null;
		}

		if (combatStatRenderer != null)
		{
			combatStatRenderer.Free();
			combatStatRenderer = null;
		}

		if (wreckageContainer != null)
		{
			wreckageContainer.Free();
			wreckageContainer = null;
		}

		// *Order* <- Init() のコールバック登録解除
		MainCamera.onPostRenderLate -= OnCameraPostRender;

		// Data references are dropped last, after everything that uses them has been freed.
		gameData = null;
		sectorPhysics = null;
		sectorAudio = null;
		sector = null;
	}

	private void OnDestroy()
	{
		Free();
	}

	/// <summary>
	/// A model with a RuinId takes its fragments from the ruin's prefab. Otherwise, fragments are
	/// added only when the model's own prefab has a wreckage prefab. stateIndex selects the
	/// fragment set from wreckageFragments.
	/// </summary>
	public void AddWreckage(ModelProto modelProto, int stateIndex, int astroId, ref VectorLF3 pos, ref Quaternion rot, ref Vector3 vel)
	{
		PrefabDesc desc;
		if (modelProto.RuinId != 0)
		{
			desc = SpaceSector.PrefabDescByModelIndex[modelProto.RuinId];
			wreckageContainer.AddFragments(desc.wreckageFragments[stateIndex], astroId, ref pos, ref rot, ref vel);
			return;
		}
		desc = SpaceSector.PrefabDescByModelIndex[modelProto.ID];
		if (desc.wreckagePrefab != null)
		{
			wreckageContainer.AddFragments(desc.wreckageFragments[stateIndex], astroId, ref pos, ref rot, ref vel);
		}
	}

	public void CreateGalaxyAstroBuffer()
	{
		// A fixed 25600 entries, indexed directly by galaxy astro id. Each entry starts at the
		// origin with an identity rotation (w = 1) and zero radius, so slots UpdateAstroBuffer
		// never writes still hold a valid rotation.
		galaxyAstroArr = new AstroPoseR[25600];
		galaxyAstroBuffer = new ComputeBuffer(galaxyAstroArr.Length, Marshal.SizeOf(typeof(AstroPoseR)));
		for (int i = 0; i < galaxyAstroArr.Length; i++)
		{
			galaxyAstroArr[i].rpos.x = 0;
			galaxyAstroArr[i].rpos.y = 0;
			galaxyAstroArr[i].rpos.z = 0;
			galaxyAstroArr[i].rrot.x = 0;
			galaxyAstroArr[i].rrot.y = 0;
			galaxyAstroArr[i].rrot.z = 0;
			galaxyAstroArr[i].rrot.w = 1;
			galaxyAstroArr[i].radius = 0;
		}

		starmapGalaxyAstroArr = new AstroPoseR[25600];
		starmapGalaxyAstroBuffer = new ComputeBuffer(starmapGalaxyAstroArr.Length, Marshal.SizeOf(typeof(AstroPoseR)));
		// The starmap array starts as a copy of the same initial poses. AstroPoseR entries are
		// written in place without construction, so they are structs and Array.Copy copies their
		// values.
		Array.Copy(galaxyAstroArr, starmapGalaxyAstroArr, galaxyAstroArr.Length);
	}

	/// <summary>
	/// Compares against the last allocated length rather than a capacity, so a shrink also
	/// reallocates. The scene and starmap arrays and buffers are always replaced together.
	/// </summary>
	public void CheckAstroBuffer()
	{
		int len = sector.astros.Length;
		if (astroBufferLen != len)
		{
			astroBufferLen = len;
			FreeAstroBuffer();
			astroArr = new AstroPoseR[len];
			astroBuffer = new ComputeBuffer(len, Marshal.SizeOf(typeof(AstroPoseR)));

			starmapAstroArr = new AstroPoseR[len];
			starmapAstroBuffer = new ComputeBuffer(len, Marshal.SizeOf(typeof(AstroPoseR)));
		}
	}

	/// <summary>
	/// Same pattern as CheckAstroBuffer, applied to the enemy animation pool; the buffer stride is
	/// the size of AnimData. CheckCraftAnimBuffer does the same for crafts.
	/// </summary>
	public void CheckEnemyAnimBuffer()
	{
		int len = sector.enemyAnimPool.Length;
		if (enemyAnimBufferLen != len)
		{
			enemyAnimBufferLen = len;
			FreeEnemyAnimBuffer();
			enemyAnimBuffer = new ComputeBuffer(len, Marshal.SizeOf(typeof(AnimData)));
		}
	}

	public void CheckCraftAnimBuffer()
	{
		int len = sector.craftAnimPool.Length;
		if (craftAnimBufferLen != len)
		{
			craftAnimBufferLen = len;
			FreeCraftAnimBuffer();
			craftAnimBuffer = new ComputeBuffer(len, Marshal.SizeOf(typeof(AnimData)));
		}
	}

	/// <summary>
	/// Also clears the global shader bindings, so shaders stop referencing the released buffers.
	/// </summary>
	public void FreeGalaxyAstroBuffer()
	{
		if (galaxyAstroBuffer != null)
		{
			galaxyAstroArr = null;
			galaxyAstroBuffer.Release();
			galaxyAstroBuffer = null;
		}
		Shader.SetGlobalBuffer("_Global_GalaxyAstroBuffer", default(ComputeBuffer));

		if (starmapGalaxyAstroBuffer != null)
		{
			starmapGalaxyAstroArr = null;
			starmapGalaxyAstroBuffer.Release();
			starmapGalaxyAstroBuffer = null;
		}
		Shader.SetGlobalBuffer("_Global_Starmap_GalaxyAstroBuffer", default(ComputeBuffer));
	}

	/// <summary>
	/// Each array is nulled together with its buffer, so the two stay paired.
	/// </summary>
	public void FreeAstroBuffer()
	{
		if (astroBuffer != null)
		{
			astroArr = null;
			astroBuffer.Release();
			astroBuffer = null;
		}
		if (starmapAstroBuffer != null)
		{
			starmapAstroArr = null;
			starmapAstroBuffer.Release();
			starmapAstroBuffer = null;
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

	public void FreeCraftAnimBuffer()
	{
		if (craftAnimBuffer != null)
		{
			craftAnimBuffer.Release();
			craftAnimBuffer = null;
		}
	}


	public EnemyDFHiveRenderer[] hiveRenderers;

	/// <summary>
	/// Walks the local star's hive sibling list and grows the renderer array if it has fewer slots
	/// than hives. It then binds the realized hives to slots in list order.
	/// </summary>
	private void UpdateHiveRenderers()
	{
		int hivesLength = 0;
		if (gameData.localStar != null)
		{
			EnemyDFHiveSystem dfSys = sector.dfHives[gameData.localStar.index];
			EnemyDFHiveSystem sysPtr = dfSys;
			while (sysPtr != null)
			{
				hivesLength++;
				sysPtr = sysPtr.nextSibling;
			}
			// The array only grows; when it does, the old renderers are freed and every slot is
			// rebuilt.
			if ((hiveRenderers?.Length ?? 0) < hivesLength)
			{
				if (hiveRenderers != null)
				{
					for (int i = 0; i < hiveRenderers.Length; i++)
					{
						if (hiveRenderers[i] != null)
						{
							hiveRenderers[i].Free();
						}
					}
				}
				hiveRenderers = new EnemyDFHiveRenderer[hivesLength];
				for (int i = 0; i < hiveRenderers.Length; i++)
				{
					hiveRenderers[i] = new EnemyDFHiveRenderer();
					hiveRenderers[i].Init(this);
				}
			}

			sysPtr = dfSys;
			for (int i = 0; i < hiveRenderers.Length; i++)
			{
				// Unrealized hives are skipped, and slots beyond the realized hives are unbound.
				while (sysPtr != null && !sysPtr.realized)
				{
					sysPtr = sysPtr.nextSibling;
				}
				// Example: with siblings A (realized), B (unrealized) and C (realized) and three
				// slots, slot 0 binds A, slot 1 binds C and slot 2 is unbound.
				if (sysPtr != null && sysPtr.realized)
				{
					// BindHive is called only when the slot's hive has changed, so a steady set of
					// hives is not rebound every frame.
					if (hiveRenderers[i].hive != sysPtr)
					{
						hiveRenderers[i].BindHive(sysPtr);
					}
					sysPtr = sysPtr.nextSibling;
				}
				else
				{
					hiveRenderers[i].UnBindHive();
				}
			}
		}
		else
		{
			// With no local star, every slot is unbound.
			for (int i = 0; i < hiveRenderers.Length; i++)
			{
				hiveRenderers[i].UnBindHive();
			}
		}
	}

	public EnemyFormationRenderer[] dfFormRenderers;
	private EnemyFormationGroup[] enemyFormationHives;
	private int enemyFormationHiveCount;
	void LancerFormDetermineInsts()
	{
		EnemyFormDetermineInsts(0);
	}
	void HumpbackFormDetermineInsts()
	{
		EnemyFormDetermineInsts(1);
	}
	void FortressFormDetermineInsts()
	{
		EnemyFormDetermineInsts(2);
	}
	/// <summary>
	/// Fills formation renderer formId with the group array and count from
	/// UpdateEnemyFormationHives, then with the concatenated unit state arrays of every hive around
	/// the local star.
	/// </summary>
	void EnemyFormDetermineInsts(int formId)
	{
		dfFormRenderers[formId].groupArr = enemyFormationHives;
		dfFormRenderers[formId].groupCursor = enemyFormationHiveCount;
		if (gameData.localStar != null)
		{
			EnemyDFHiveSystem dfSys = sector.dfHives[gameData.localStar.index];
			// needed is the sum of each hive's units array length for this formation; for example,
			// hives with 8 and 12 slots need 20.
			int needed = 0;
			EnemyDFHiveSystem sysPtr = dfSys;
			while (sysPtr != null)
			{
				needed += sysPtr.forms[formId].units.Length;
				sysPtr = sysPtr.nextSibling;
			}
			if (dfFormRenderers[formId].capacity < needed)
			{
				dfFormRenderers[formId].stateArr = new int[needed];
			}
			sysPtr = dfSys;
			while (sysPtr != null)
			{
				int num = sysPtr.forms[formId].units.Length;
				// Each hive's block is appended at stateCursor, which then advances by the block
				// length.
				Array.Copy(sysPtr.forms[formId].units, 0, dfFormRenderers[formId].stateArr, dfFormRenderers[formId].stateCursor, num);
				dfFormRenderers[formId].stateCursor += num;
				dfFormRenderers[formId].stateGroupCount = num;

				// unitCount accumulates each hive's own unitCount, which can be lower than its
				// slot count.
				dfFormRenderers[formId].unitCount += sysPtr.forms[formId].unitCount;

				sysPtr = sysPtr.nextSibling;
			}
		}
	}
	/// <summary>
	/// Counts the local star's hives and grows the group array if needed. It then records each
	/// hive's id, its pose from astroArr and its orbit radius.
	/// </summary>
	private void UpdateEnemyFormationHives()
	{
		enemyFormationHiveCount = 0;
		if (gameData.localStar != null)
		{
			EnemyDFHiveSystem dfSys = sector.dfHives[gameData.localStar.index];
			EnemyDFHiveSystem sysPtr = dfSys;
			while (sysPtr != null)
			{
				enemyFormationHiveCount++;
				sysPtr = sysPtr.nextSibling;
			}
			if ((enemyFormationHives?.Length ?? 0) < enemyFormationHiveCount)
			{
				// Grows with two spare slots; for example, 3 hives and an array of length 2 give a
				// new length of 5.
				enemyFormationHives = new EnemyFormationGroup[enemyFormationHiveCount + 2];
			}

			enemyFormationHiveCount = 0;
			sysPtr = dfSys;
			while (sysPtr != null)
			{
				// A hive astro id maps to astroArr slot hiveAstroId − 1000000, so astroArr must
				// already hold this tick's poses from UpdateAstroBuffer.
				ref AstroPoseR puResult = ref this.astroArr[sysPtr.hiveAstroId - 1000000];
				enemyFormationHives[enemyFormationHiveCount].id = (uint)sysPtr.hiveAstroId;
				enemyFormationHives[enemyFormationHiveCount].rpos = puResult.rpos;
				enemyFormationHives[enemyFormationHiveCount].rrot = puResult.rrot;
				enemyFormationHives[enemyFormationHiveCount].alt = (float)sysPtr.orbitRadius;
				enemyFormationHiveCount++;
				sysPtr = sysPtr.nextSibling;
			}
		}
	}

	public EnemyFormationUIRenderer[] dfFormUIRenderers;
	private EnemyFormationGroup[] starmapEnemyFormationHives;
	private int starmapEnemyFormationHiveCount;
	void LancerFormStarmapDetermineInsts()
	{
		EnemyFormStarmapDetermineInsts(0);
	}
	void HumpbackFormStarmapDetermineInsts()
	{
		EnemyFormStarmapDetermineInsts(1);
	}
	void FortressFormStarmapDetermineInsts()
	{
		EnemyFormStarmapDetermineInsts(2);
	}
	/// <summary>
	/// Starmap counterpart of EnemyFormDetermineInsts, keyed by starmapViewStar. Unlike the space
	/// version, it does not accumulate unitCount.
	/// </summary>
	void EnemyFormStarmapDetermineInsts(int formId)
	{
		dfFormUIRenderers[formId].groupArr = starmapEnemyFormationHives;
		dfFormUIRenderers[formId].groupCursor = starmapEnemyFormationHiveCount;
		if (gameData.starmapViewStar != null)
		{
			EnemyDFHiveSystem dfSys = sector.dfHives[gameData.starmapViewStar.index];
			int needed = 0;
			EnemyDFHiveSystem sysPtr = dfSys;
			while (sysPtr != null)
			{
				needed += sysPtr.forms[formId].units.Length;
				sysPtr = sysPtr.nextSibling;
			}
			if ((dfFormUIRenderers[formId].capacity) < needed)
			{
				dfFormUIRenderers[formId].stateArr = new int[needed];
			}
			sysPtr = dfSys;
			while (sysPtr != null)
			{
				int num = sysPtr.forms[formId].units.Length;
				Array.Copy(sysPtr.forms[formId].units, 0, dfFormUIRenderers[formId].stateArr, dfFormUIRenderers[formId].stateCursor, num);
				dfFormUIRenderers[formId].stateCursor += num;
				dfFormUIRenderers[formId].stateGroupCount = num;
				sysPtr = sysPtr.nextSibling;
			}
		}
	}
	/// <summary>
	/// Starmap counterpart of UpdateEnemyFormationHives. It reads poses from starmapAstroArr, which
	/// LateUpdate refreshes just before calling this.
	/// </summary>
	private void UpdateStarmapEnemyFormationHives()
	{
		starmapEnemyFormationHiveCount = 0;
		if (gameData.starmapViewStar != null)
		{
			EnemyDFHiveSystem dfSys = sector.dfHives[gameData.starmapViewStar.index];
			EnemyDFHiveSystem sysPtr = dfSys;
			while (sysPtr != null)
			{
				starmapEnemyFormationHiveCount++;
				sysPtr = sysPtr.nextSibling;
			}
			if ((starmapEnemyFormationHives?.Length ?? 0) < starmapEnemyFormationHiveCount)
			{
				starmapEnemyFormationHives = new EnemyFormationGroup[starmapEnemyFormationHiveCount + 2];
			}

			starmapEnemyFormationHiveCount = 0;
			sysPtr = dfSys;
			while (sysPtr != null)
			{
				ref AstroPoseR puResult = ref this.starmapAstroArr[sysPtr.hiveAstroId - 1000000];
				starmapEnemyFormationHives[starmapEnemyFormationHiveCount].id = (uint)sysPtr.hiveAstroId;
				starmapEnemyFormationHives[starmapEnemyFormationHiveCount].rpos = puResult.rpos;
				starmapEnemyFormationHives[starmapEnemyFormationHiveCount].rrot = puResult.rrot;
				starmapEnemyFormationHives[starmapEnemyFormationHiveCount].alt = (float)sysPtr.orbitRadius;
				starmapEnemyFormationHiveCount++;
				sysPtr = sysPtr.nextSibling;
			}
		}
	}

	public DFCarrierRenderer carrierRenderer;
	public DFCarrierUIRenderer carrierUIRenderer;
	/// <summary>
	/// Converts universe poses into render space: subtracts relativePos, then rotates by the
	/// inverse of relativeRot.
	/// </summary>
	public void UpdateAstroBuffer()
	{
		StarData[] stars = gameData.galaxy.stars;
		VectorLF3 relativePos = gameData.relativePos;
		Quaternion relativeRot = gameData.relativeRot;
		Quaternion rrotInv = relativeRot;
		// Negating w alone gives the negated conjugate. For a unit quaternion that is the same
		// rotation as the inverse, so rrotInv * uRot expresses each rotation relative to the view.
		rrotInv.w = -rrotInv.w;

		AstroData[] galaxyAstros = sector.galaxyAstros;
		for (int i = 0; i < stars.Length; i++)
		{
			int id = stars[i].astroId;
			// Only stars and their planets are written here; other slots keep their earlier
			// values.
			galaxyAstroArr[id].rpos = Maths.QInvRotateLF(relativeRot, galaxyAstros[id].uPos - relativePos);
			galaxyAstroArr[id].rrot = rrotInv * galaxyAstros[id].uRot;
			galaxyAstroArr[id].radius = galaxyAstros[id].uRadius;
			foreach (var planet in stars[i].planets)
			{
				int num = planet.astroId;
				galaxyAstroArr[num].rpos = Maths.QInvRotateLF(relativeRot, galaxyAstros[num].uPos - relativePos);
				galaxyAstroArr[num].rrot = rrotInv * galaxyAstros[num].uRot;
				galaxyAstroArr[num].radius = galaxyAstros[num].uRadius;
			}
		}
		galaxyAstroBuffer.SetData(galaxyAstroArr);
		Shader.SetGlobalBuffer("_Global_GalaxyAstroBuffer", galaxyAstroBuffer);

		// Cleared every tick, so slots freed since the last update do not keep stale poses.
		Array.Clear(astroArr, 0, astroArr.Length);
		AstroData[] astros = sector.astros;
		int cursor = sector.astroCursor;
		// Slot 0 is skipped and stays zeroed; the loop stops before astroCursor.
		for (int i = 1; i < cursor; i++)
		{
			if (astros[i].id > 0)
			{
				astroArr[i].rpos = Maths.QInvRotateLF(relativeRot, astros[i].uPos - relativePos);
				astroArr[i].rrot = rrotInv * astros[i].uRot;
				astroArr[i].radius = astros[i].uRadius;
			}
			else
			{
				// Empty slots get w = 1, so their rotation is the identity rather than the
				// all-zero quaternion Clear leaves.
				astroArr[i].rrot.w = 1.0f;
			}
		}
		astroBuffer.SetData(astroArr);
	}

	/// <summary>
	/// Starmap version: positions are taken relative to starmapCamPos and cast to float, and no
	/// view rotation is applied.
	/// </summary>
	public void UpdateStarmapAstroBuffer(VectorLF3 starmapCamPos)
	{
		StarData[] stars = gameData.galaxy.stars;
		AstroData[] galaxyAstros = sector.galaxyAstros;
		for (int i = 0; i < stars.Length; i++)
		{
			int id = stars[i].astroId;
			starmapGalaxyAstroArr[id].rpos = (Vector3)(galaxyAstros[id].uPos - starmapCamPos);
			starmapGalaxyAstroArr[id].rrot = galaxyAstros[id].uRot;
			starmapGalaxyAstroArr[id].radius = galaxyAstros[id].uRadius;
			foreach (var planet in stars[i].planets)
			{
				int num = planet.astroId;
				starmapGalaxyAstroArr[num].rpos = (Vector3)(galaxyAstros[num].uPos - starmapCamPos);
				starmapGalaxyAstroArr[num].rrot = galaxyAstros[num].uRot;
				starmapGalaxyAstroArr[num].radius = galaxyAstros[num].uRadius;
			}
		}
		starmapGalaxyAstroBuffer.SetData(starmapGalaxyAstroArr);
		Shader.SetGlobalBuffer("_Global_Starmap_GalaxyAstroBuffer", starmapGalaxyAstroBuffer);

		System.Array.Clear(starmapAstroArr, 0, starmapAstroArr.Length);
		AstroData[] astros = sector.astros;
		int cursor = sector.astroCursor;
		for (int i = 1; i < cursor; i++)
		{
			if (astros[i].id > 0)
			{
				starmapAstroArr[i].rpos = (Vector3)(astros[i].uPos - starmapCamPos);
				starmapAstroArr[i].rrot = astros[i].uRot;
				starmapAstroArr[i].radius = astros[i].uRadius;
			}
			else
			{
				this.starmapAstroArr[i].rrot.w = 1.0f;
			}
		}
		starmapAstroBuffer.SetData(starmapAstroArr);
	}


	/// <summary>
	/// Uploads the whole pool every frame; CheckEnemyAnimBuffer must run first so the lengths
	/// match.
	/// </summary>
	public void UpdateEnemyAnimBuffer()
	{
		enemyAnimBuffer.SetData(sector.enemyAnimPool);
	}
	public void UpdateCraftAnimBuffer()
	{
		craftAnimBuffer.SetData(sector.craftAnimPool);
	}

	#endregion

	#region CombatStat
	/// <summary>
	/// Switches read by the draw paths. disableAll stops DrawInstancedBatches, the others each skip
	/// one kind of drawing, and disableHPBars skips combatStatRenderer in the post-render callback.
	/// </summary>
	public bool disableAll = false;
	public bool disableCarriers = false;
	public bool disableSpaceEntities = false;
	public bool disableFleet = false;
	public bool disableSkills = false;
	public bool disableHPBars = false;
	#endregion

	#region AstroPoseR

	/// <summary>
	/// Runs on each Update. It recomputes the approximate sun light, publishes ids and light values
	/// to shaders, and scales hit-effect density.
	/// </summary>
	void UpdateGlobalShaderVars()
	{
		CalcGlobalSunLight();

		Shader.SetGlobalInt("_Global_LocalAstroId", sector.skillSystem.localAstroId);
		Shader.SetGlobalInt("_Global_AggressiveHiveAstroId", aggressiveHiveAstroId);
		Shader.SetGlobalVector("_Global_SunLightRPos", new Vector4((float)simplifiedSunLightRPos.x, (float)simplifiedSunLightRPos.y, (float)simplifiedSunLightRPos.z, 1.0f));
		Shader.SetGlobalColor("_Global_SunLightColor", simplifiedSunLightColor);
		Shader.SetGlobalInt("_Global_InZScreen", inZScreen ? 1 : 0);

		// Divisor derived from the shield radius. A radius of 3 gives sqrt(1) × 1.5 = 1.5 and a
		// radius of 12 gives 2 × 1.5 = 3; results are clamped to 1..3.
		float num39 = Mathf.Clamp(Mathf.Sqrt(sector.skillSystem.playerEnergyShieldRadius / 3f) * 1.5f, 1f, 3f);
		DataPoolRenderer<ParticleData>[] hitEffects = sector.skillSystem.hitEffects;
		for (int l = 0; l < hitEffects.Length; l++)
		{
			if (hitEffects[l] != null)
			{
				float num40 = hitEffects[l].count;
				// Effects 2, 3, 5 and 6 are divided by the shield factor and effect 7 by 3; all
				// others use their raw count.
				if (l == 2 || l == 3 || l == 5 || l == 6)
				{
					num40 /= num39;
				}
				if (l == 7)
				{
					num40 /= 3f;
				}
				hitEffects[l].instMats[0].SetFloat("_Effect_Density", num40);
			}
		}
		DataPoolRenderer<LocalLaserOneShot> raiderLasers = sector.skillSystem.raiderLasers;
		raiderLasers.instMats[0].SetFloat("_Effect_Density", raiderLasers.count);
	}

	/// <summary>
	/// Subscribed in Init; it skips health-bar rendering while the game is paused or another scene
	/// is active.
	/// </summary>
	private void OnCameraPostRender(Camera cam)
	{
		if (GameMain.isPaused) { return; }
		if (GameMain.inOtherScene) { return; }
		if (!this.disableHPBars)
		{
			combatStatRenderer.Render();
		}
	}

	/// <summary>
	/// Produces a single light direction and colour. Near the local star it uses that star
	/// directly; otherwise it blends the nearby stars by weight.
	/// </summary>
	void CalcGlobalSunLight()
	{
		VectorLF3 lhs = VectorLF3.zero;
		VectorLF3 rhs = VectorLF3.zero;
		double num = 0.0;
		Vector3 position = GameCamera.main.transform.position;
		StarSimulator[] starSimulators = GameMain.universeSimulator.starSimulators;
		StarData starData = gameData.localStar;
		// Without a local star, num2 stays 1000000, so the blend branch is taken and starData is
		// never dereferenced.
		double num2 = 1000000.0;
		if (starData != null)
		{
			// Distance to the local star in units of 2400000; the direct branch needs it below
			// 0.25.
			num2 = (starData.uPosition - gameData.relativePos).magnitude / 2400000.0;
		}
		if (num2 < 0.25)
		{
			this.simplifiedSunLightRPos = Maths.QInvRotateLF(gameData.relativeRot, (starData.uPosition - gameData.relativePos));
			this.simplifiedSunLightColor = starSimulators[starData.index].sunLightColorInSpace;
		}
		else
		{
			Array.Clear(tmp_distLY2, 0, tmp_distLY2.Length);
			double num3 = 1E+12;
			StarData[] stars = gameData.galaxy.stars;
			for (int i = 0; i < stars.Length; i++)
			{
				// Squared distance in the same units; num3 ends up holding the smallest.
				double num203 = (stars[i].uPosition - gameData.relativePos).sqrMagnitude / 2400000.0 / 2400000.0;
				tmp_distLY2[i] = num203;
				if (num203 < num3)
				{
					num3 = num203;
				}
			}
			// A star counts when its squared distance is below 25 times the nearest star's, that
			// is within five times its distance. The threshold is never below 100, a distance of
			// 10.
			double num204 = num3 * 25.0;
			if (num204 < 100.0)
			{
				num204 = 100.0;
			}
			for (int j = 0; j < stars.Length; j++)
			{
				if (tmp_distLY2[j] < num204)
				{
					// Weight is 1/d², squared again when d² < 1: d² = 0.5 gives 2 and then 4,
					// while d² = 4 gives 0.25. An orbitScaler above 1 scales the weight further.
					double num205 = 1.0 / tmp_distLY2[j];
					if (num205 > 1.0)
					{
						num205 *= num205;
					}
					num205 *= Mathf.Max(1f, stars[j].orbitScaler);
					Color color = starSimulators[j].sunLightColorInSpace;
					// Brightness factor lerps from 0.4 to 1 by 0.5/d², clamped: d² = 5 gives 0.46
					// and d² ≤ 0.5 gives 1.
					double num206 = (double)Mathf.Lerp(0.4f, 1f, (float)(0.5 / tmp_distLY2[j]));
					lhs += Maths.QInvRotateLF(gameData.relativeRot, (stars[j].uPosition - gameData.relativePos)).normalized * num205;
					rhs += new VectorLF3((double)color.r * num206, (double)color.g * num206, (double)color.b * num206) * num205;
					num += num205;
				}
			}

			// Dividing by the total weight turns both sums into weighted averages of direction and
			// colour.
			lhs /= num;
			rhs /= num;

			// Rescales the averaged direction to the nearest star's distance, back in world units.
			lhs *= System.Math.Sqrt(num3) * 2400000.0;
			this.simplifiedSunLightRPos = lhs;
			this.simplifiedSunLightColor = new Color((float)rhs.x, (float)rhs.y, (float)rhs.z, 1f);
		}
		// The result is remapped relative to the camera position before use; only the first output
		// is kept.
		UniverseSimulator.VirtualMapping(simplifiedSunLightRPos.x, simplifiedSunLightRPos.y, simplifiedSunLightRPos.z, position, out var vresult2, out var _);
		simplifiedSunLightRPos = vresult2;
		if (showSimplifiedSunLight)
		{
			Debug.DrawLine(Vector3.zero, simplifiedSunLightRPos, simplifiedSunLightColor);
		}
	}
	public VectorLF3 simplifiedSunLightRPos;
	public Color simplifiedSunLightColor;
	public bool showSimplifiedSunLight;
	/// <summary>
	/// Scratch squared distances indexed by star, reused every frame.
	/// </summary>
	double[] tmp_distLY2 = new double[2048];
	#endregion

	#region ModelingOnLoad

	/// <summary>
	/// Sizes the buffers, then rebuilds the display components of every live enemy, craft and space
	/// ruin after a load.
	/// </summary>
	public void ModelingOnLoad()
	{
		CheckAstroBuffer();
		CheckEnemyAnimBuffer();
		CheckCraftAnimBuffer();

		EnemyData[] enemyPool = sector.enemyPool;
		{
			int enemyCursor = sector.enemyCursor;
			for (int i = 1; i < enemyCursor; i++)
			{
				// A slot is live when its id equals its index; index 0 is never visited.
				if (enemyPool[i].id == i)
				{
					// Display ids are zeroed before recreation, so the create call starts with no
					// model, block, collider or audio id.
					enemyPool[i].modelId = 0;
					enemyPool[i].mmblockId = 0;
					enemyPool[i].colliderId = 0;
					enemyPool[i].audioId = 0;
					sector.CreateEnemyDisplayComponents(i, null, false);
				}
			}
		}

		CraftData[] craftPool = sector.craftPool;
		{
			int craftCursor = sector.craftCursor;
			for (int i = 1; i < craftCursor; i++)
			{
				if (craftPool[i].id == i)
				{
					craftPool[i].modelId = 0;
					craftPool[i].mmblockId = 0;
					craftPool[i].colliderId = 0;
					craftPool[i].audioId = 0;
					sector.CreateCraftDisplayComponents(i);
				}
			}
		}

		SpaceRuinData[] buffer = sector.spaceRuins.buffer;
		{
			int cursor = sector.spaceRuins.cursor;
			for (int i = 1; i < cursor; i++)
			{
				if (buffer[i].id == i)
				{
					sector.CreateSpaceRuinDisplayComponent(ref buffer[i]);
				}
			}
		}
	}
	#endregion
}
