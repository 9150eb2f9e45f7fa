/*
 * Runs one star's Dyson structure: a sail swarm, up to ten shell layers, a pool of rockets flying
 * to layer nodes, and a pool of per-node render records mirrored to a GPU buffer. Init binds the
 * star and derives orbit limits and energy rates, after which ResetNew builds a fresh first layer
 * or Import restores saved state. Each tick, BeforeGameTick totals energy from the swarm and
 * layers and applies the hive debuff, GameTick advances layers, node render data and the swarm,
 * and a RocketGameTick overload steers rockets and calls ConstructSp when one docks. Layers live
 * in two arrays kept in step: layersIdBased indexed by id with slot 0 never assigned, and
 * layersSorted ordered by orbit radius, which LayerSort reorders and recounts. The rocket and
 * node-render pools share one allocation scheme: slot 0 reserved, a growing cursor, and a stack of
 * freed indices reused first.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

public class DysonSphere
{
	public DysonSphere()
	{
	}

	public GameData gameData;

	public StarData starData;

	/// <summary>
	/// Set in Init to the star's dysonRadius times 40000, rounded to a multiple of 100; ResetNew
	/// starts its first layer from this radius.
	/// </summary>
	public float defOrbitRadius;

	/// <summary>
	/// Lower bound for swarm and layer radii: 1.5 times the star's physics radius, raised to at
	/// least 4000, cut by 40% for giant stars, then rounded up to a multiple of 100.
	/// </summary>
	public float minOrbitRadius;

	/// <summary>
	/// Upper bound for swarm and layer radii, twice defOrbitRadius before both are rounded to
	/// multiples of 100.
	/// </summary>
	public float maxOrbitRadius;

	/// <summary>
	/// Orbit radius of the star's first planet; swarm and layer radii must keep at least 2200 away
	/// from it, tested against 2199.95 so a gap of exactly 2200 still passes.
	/// </summary>
	public float avoidOrbitRadius;

	/// <summary>
	/// Scales with the star's mass; QueryLayerRadius turns it into a layer's angular speed as
	/// sqrt(gravity / r) / r, converted from radians to degrees.
	/// </summary>
	public float gravity;

	public Color sunColor = Color.white;

	public Color emissionColor = Color.white;

	/// <summary>
	/// layersSorted has this many slots; layersIdBased has one more because ids run from 1 to 10
	/// and slot 0 stays empty.
	/// </summary>
	public const int kMaxLayerCount = 10;

	/// <summary>
	/// The 1000 spacing that CheckLayerRadius and QueryLayerRadius enforce between layers, written
	/// there as 999.95 and 1000.
	/// </summary>
	public const float kMinOrbitInterval = 1000f;

	/// <summary>
	/// Per-gamma energy loss applied to the swarm's share of output in energyDFHivesDebuffCoef; the
	/// layer share uses kEnergyDebuffPerDFGammaL.
	/// </summary>
	public const double kEnergyDebuffPerDFGammaS = 0.0003;

	public const double kEnergyDebuffPerDFGammaL = 0.0007;

	/// <summary>
	/// Seeded from the star in Init, advanced by PickAutoNode's random picks, and saved and loaded
	/// so later picks continue the same sequence.
	/// </summary>
	public int randSeed;

	public DysonSwarm swarm;

	public int layerCount;

	/// <summary>
	/// Holds the same layers as layersIdBased, with non-null entries packed at the front in
	/// ascending orbit radius after each LayerSort.
	/// </summary>
	public DysonSphereLayer[] layersSorted;

	/// <summary>
	/// Indexed by layer id; a slot counts as live only when its layer's id equals the index, the
	/// test every lookup here repeats.
	/// </summary>
	public DysonSphereLayer[] layersIdBased;

	/// <summary>
	/// Rocket slots from 1 to rocketCursor - 1 may be live; a slot is live when its id equals its
	/// index, and slot 0 is never handed out so index 0 can mean failure.
	/// </summary>
	public DysonRocket[] rocketPool;

	public int rocketCapacity;

	public int rocketCursor = 1;

	/// <summary>
	/// Stack of freed rocket indices; rocketRecycleCursor is its depth, and AddDysonRocket pops
	/// from it before advancing rocketCursor.
	/// </summary>
	public int[] rocketRecycle;

	public int rocketRecycleCursor;

	/// <summary>
	/// Up to eight nodes with outstanding structure-point orders, kept packed at the front by
	/// ArrangeAutoNodes; every access locks this array.
	/// </summary>
	public DysonNode[] autoNodes;

	public int autoNodeCount;

	public const int kAutoNodeMax = 8;

	/// <summary>
	/// One render record per node, indexed by the node's rid, using the same cursor and
	/// recycle-stack scheme as the rocket pool.
	/// </summary>
	public DysonNodeRData[] nrdPool;

	public int nrdCapacity;

	public int nrdCursor = 1;

	public int[] nrdRecycle;

	public int nrdRecycleCursor;

	public DysonSphereSegmentRenderer modelRenderer;

	public DysonRocketRenderer rocketRenderer;

	/// <summary>
	/// GPU copy of nrdPool, recreated with each capacity change and refilled from the whole pool
	/// after any change to it.
	/// </summary>
	public ComputeBuffer nrdBuffer;

	public Mutex dysonSphere_mx = new Mutex();

	public long energyGenCurrentTick;

	/// <summary>
	/// Total energy before the hive debuff; energyGenCurrentTick holds the same total after the
	/// debuff is applied.
	/// </summary>
	public long energyGenOriginalCurrentTick;

	public long energyReqCurrentTick;

	/// <summary>
	/// Largest grossRadius of the swarm and all layers, recomputed in BeforeGameTick.
	/// </summary>
	public float grossRadius;

	/// <summary>
	/// Per-sail, per-node, per-frame and per-shell-cell output, taken from the config and
	/// multiplied by the star's dysonLumino in Init.
	/// </summary>
	public long energyGenPerSail;

	public long energyGenPerNode;

	public long energyGenPerFrame;

	public long energyGenPerShell;

	/// <summary>
	/// Production and consumption arrays of the factory statistics picked in Init; ConstructSp
	/// writes into productRegister under a lock on it.
	/// </summary>
	public int[] productRegister;

	public int[] consumeRegister;

	/// <summary>
	/// Render masks start at -1 (all bits set), are saved from format version 3 on, and are passed
	/// to shaders in DrawModel and DrawPost.
	/// </summary>
	public int inEditorRenderMaskS;

	public int inEditorRenderMaskL;

	public int inGameRenderMaskS;

	public int inGameRenderMaskL;

	public static ERenderPlace renderPlace;

	/// <summary>
	/// Fraction of this tick's demand that generation covers, capped at 1 and 0 when either side is
	/// zero; for example 600 generated against 800 requested gives 0.75, and 900 against 600 gives
	/// 1.
	/// </summary>
	public float energyRespCoef
	{
		get
		{
			if (this.energyGenCurrentTick == 0L || this.energyReqCurrentTick == 0L)
			{
				return 0f;
			}
			double ratio = (double)this.energyGenCurrentTick / (double)this.energyReqCurrentTick;
			if (ratio > 1.0)
			{
				return 1f;
			}
			return (float)ratio;
		}
	}

	/// <summary>
	/// Walks the linked list of hives at this star summing their gamma counts, then blends the
	/// per-gamma loss by the swarm's share of pre-debuff output. With the swarm supplying half,
	/// each gamma costs 0.0003·0.5 + 0.0007·0.5 = 0.0005, so 100 gammas give 0.95. It reads
	/// energyGenOriginalCurrentTick, so BeforeGameTick stores that total before calling it.
	/// </summary>
	public double energyDFHivesDebuffCoef
	{
		get
		{
			int gammaCount = 0;
			EnemyDFHiveSystem hive = this.gameData.spaceSector.dfHives[this.starData.index];
			while (hive != null)
			{
				gammaCount += hive.gammas.count;
				hive = hive.nextSibling;
			}
			double swarmShare = (this.energyGenOriginalCurrentTick == 0L) ? 0.0 : ((double)this.energyGenCurrentTick_Swarm / (double)this.energyGenOriginalCurrentTick);
			double debuffPerGamma = 0.0003 * swarmShare + 0.0007 * (1.0 - swarmShare);
			return 1.0 - (double)gammaCount * debuffPerGamma;
		}
	}

	public long energyGenCurrentTick_Swarm
	{
		get
		{
			return this.swarm.energyGenCurrentTick;
		}
	}

	/// <summary>
	/// Adds each occupied id slot's layer output; unlike the counters below it does not check that
	/// the layer's id matches its slot.
	/// </summary>
	public long energyGenCurrentTick_Layers
	{
		get
		{
			long total = 0L;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				if (this.layersIdBased[i] != null)
				{
					total += this.layersIdBased[i].energyGenCurrentTick;
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Counts nodes holding any structure points, walking each live layer's node pool up to its
	/// cursor and skipping slots whose id does not match their index.
	/// </summary>
	public int totalConstructedNodeCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
				if (dysonSphereLayer != null && dysonSphereLayer.id == i)
				{
					for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
					{
						DysonNode dysonNode = dysonSphereLayer.nodePool[j];
						if (dysonNode != null && dysonNode.id == j && dysonNode.sp > 0)
						{
							count++;
						}
					}
				}
			}
			return count;
		}
	}

	public int totalNodeCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
				{
					count += this.layersIdBased[i].nodeCount;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// A frame counts as constructed when either of its two sides, spA or spB, has any points.
	/// </summary>
	public int totalConstructedFrameCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
				if (dysonSphereLayer != null && dysonSphereLayer.id == i)
				{
					for (int j = 1; j < dysonSphereLayer.frameCursor; j++)
					{
						DysonFrame dysonFrame = dysonSphereLayer.framePool[j];
						if (dysonFrame != null && dysonFrame.id == j && dysonFrame.spA + dysonFrame.spB > 0)
						{
							count++;
						}
					}
				}
			}
			return count;
		}
	}

	public int totalFrameCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
				{
					count += this.layersIdBased[i].frameCount;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Sums the full structure-point capacity of all live nodes and frames, the denominator that
	/// totalConstructedStructurePoint is measured against.
	/// </summary>
	public int totalStructurePoint
	{
		get
		{
			int total = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
				if (dysonSphereLayer != null && dysonSphereLayer.id == i)
				{
					for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
					{
						DysonNode dysonNode = dysonSphereLayer.nodePool[j];
						if (dysonNode != null && dysonNode.id == j)
						{
							total += dysonNode.spMax;
						}
					}
					for (int k = 1; k < dysonSphereLayer.frameCursor; k++)
					{
						DysonFrame dysonFrame = dysonSphereLayer.framePool[k];
						if (dysonFrame != null && dysonFrame.id == k)
						{
							total += dysonFrame.spMax;
						}
					}
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Sums the points already built: node sp plus both sides of every frame.
	/// </summary>
	public int totalConstructedStructurePoint
	{
		get
		{
			int total = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
				if (dysonSphereLayer != null && dysonSphereLayer.id == i)
				{
					for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
					{
						DysonNode dysonNode = dysonSphereLayer.nodePool[j];
						if (dysonNode != null && dysonNode.id == j)
						{
							total += dysonNode.sp;
						}
					}
					for (int k = 1; k < dysonSphereLayer.frameCursor; k++)
					{
						DysonFrame dysonFrame = dysonSphereLayer.framePool[k];
						if (dysonFrame != null && dysonFrame.id == k)
						{
							total += dysonFrame.spA + dysonFrame.spB;
						}
					}
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Totals cellPoint over live shells as a long.
	/// </summary>
	public long totalConstructedCellPoint
	{
		get
		{
			long total = 0L;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
				{
					DysonShell[] shellPool = this.layersIdBased[i].shellPool;
					for (int j = 1; j < this.layersIdBased[i].shellCursor; j++)
					{
						if (shellPool[j] != null && shellPool[j].id == j)
						{
							total += (long)shellPool[j].cellPoint;
						}
					}
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Totals each live node's totalCpMax, scanning the whole node pool length rather than stopping
	/// at nodeCursor.
	/// </summary>
	public long totalCellPoint
	{
		get
		{
			long total = 0L;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
				{
					DysonNode[] nodePool = this.layersIdBased[i].nodePool;
					for (int j = 1; j < nodePool.Length; j++)
					{
						if (nodePool[j] != null && nodePool[j].id == j)
						{
							total += (long)nodePool[j].totalCpMax;
						}
					}
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Returns null for ids outside 1 to the array's end, for empty slots, and for slots whose
	/// layer carries a different id.
	/// </summary>
	public DysonSphereLayer GetLayer(int layerId)
	{
		if (layerId <= 0 || layerId >= this.layersIdBased.Length)
		{
			return null;
		}
		if (this.layersIdBased[layerId] == null)
		{
			return null;
		}
		if (this.layersIdBased[layerId].id != layerId)
		{
			return null;
		}
		return this.layersIdBased[layerId];
	}

	public bool LayerExist(int layerId)
	{
		return layerId > 0 && layerId < this.layersIdBased.Length && this.layersIdBased[layerId] != null && this.layersIdBased[layerId].id == layerId;
	}

	/// <summary>
	/// Must run before ResetNew or Import, since it creates the swarm, layer arrays, auto-node
	/// array and renderers they use. Astro ids encode the star as id / 100, so planet 1203 belongs
	/// to star 12; the loop takes the factory of the first listed planet at this star, and factory
	/// index 0 is used when none matches.
	/// </summary>
	public void Init(GameData _gameData, StarData _starData)
	{
		this.gameData = _gameData;
		this.starData = _starData;
		ProductionStatistics production = _gameData.statistics.production;
		int[] firstCreateIds = production.firstCreateIds;
		int idCount = firstCreateIds.Length;
		int factoryIndex = 0;
		for (int i = 0; i < idCount; i++)
		{
			int starId = firstCreateIds[i] / 100;
			if (_starData.id == starId)
			{
				factoryIndex = _gameData.galaxy.PlanetById(firstCreateIds[i]).factoryIndex;
				break;
			}
		}
		FactoryProductionStat factoryProductionStat = production.factoryStatPool[factoryIndex];
		this.productRegister = factoryProductionStat.productRegister;
		this.consumeRegister = factoryProductionStat.consumeRegister;
		this.sunColor = Color.white;
		// The per-unit rates keep these config values if _starData is null; otherwise they are
		// rescaled below by the star's luminosity.
		this.energyGenPerSail = Configs.freeMode.solarSailEnergyPerTick;
		this.energyGenPerNode = Configs.freeMode.dysonNodeEnergyPerTick;
		this.energyGenPerFrame = Configs.freeMode.dysonFrameEnergyPerTick;
		this.energyGenPerShell = Configs.freeMode.dysonShellEnergyPerTick;
		if (_starData != null)
		{
			float gravityScale = 4f;
			this.gravity = (float)(86646732.73933044 * (double)_starData.mass) * gravityScale;
			double dysonLumino = _starData.dysonLumino;
			this.energyGenPerSail = (long)((double)this.energyGenPerSail * dysonLumino);
			this.energyGenPerNode = (long)((double)this.energyGenPerNode * dysonLumino);
			this.energyGenPerFrame = (long)((double)this.energyGenPerFrame * dysonLumino);
			this.energyGenPerShell = (long)((double)this.energyGenPerShell * dysonLumino);
			this.sunColor = Configs.builtin.dysonSphereSunColors.Evaluate(_starData.color);
			this.emissionColor = Configs.builtin.dysonSphereEmissionColors.Evaluate(_starData.color);
			if (_starData.type == EStarType.NeutronStar)
			{
				this.sunColor = Configs.builtin.dysonSphereNeutronSunColor;
				this.emissionColor = Configs.builtin.dysonSphereNeutronEmissionColor;
			}
			// Example: dysonRadius 0.5 gives defOrbitRadius 20000 and maxOrbitRadius 40000;
			// physicsRadius 3000 gives minOrbitRadius 4500, or 2700 for a giant star, because the
			// 0.6 cut comes after the 4000 floor.
			this.defOrbitRadius = (float)(_starData.dysonRadius * 40000.0);
			this.minOrbitRadius = _starData.physicsRadius * 1.5f;
			if (this.minOrbitRadius < 4000f)
			{
				this.minOrbitRadius = 4000f;
			}
			this.maxOrbitRadius = this.defOrbitRadius * 2f;
			this.avoidOrbitRadius = (float)(_starData.planets[0].orbitRadius * 40000.0);
			if (_starData.type == EStarType.GiantStar)
			{
				this.minOrbitRadius *= 0.6f;
			}
			// The minimum is rounded up, not to nearest, so rounding never moves it below the
			// computed bound.
			this.defOrbitRadius = Mathf.Round(this.defOrbitRadius / 100f) * 100f;
			this.minOrbitRadius = Mathf.Ceil(this.minOrbitRadius / 100f) * 100f;
			this.maxOrbitRadius = Mathf.Round(this.maxOrbitRadius / 100f) * 100f;
			this.randSeed = _starData.seed;
		}
		this.swarm = new DysonSwarm(this);
		this.swarm.Init();
		this.layerCount = 0;
		this.layersSorted = new DysonSphereLayer[10];
		this.layersIdBased = new DysonSphereLayer[11];
		// No pool arrays exist yet; ResetNew or Import allocates them through SetRocketCapacity
		// and SetNrdCapacity, and both cursors start at 1 to keep slot 0 reserved.
		this.rocketCapacity = 0;
		this.rocketCursor = 1;
		this.rocketRecycleCursor = 0;
		this.autoNodes = new DysonNode[8];
		this.autoNodeCount = 0;
		this.nrdCapacity = 0;
		this.nrdCursor = 1;
		this.nrdRecycleCursor = 0;
		this.modelRenderer = new DysonSphereSegmentRenderer(this);
		this.modelRenderer.Init();
		this.rocketRenderer = new DysonRocketRenderer(this);
		this.inEditorRenderMaskL = -1;
		this.inEditorRenderMaskS = -1;
		this.inGameRenderMaskL = -1;
		this.inGameRenderMaskS = -1;
	}

	/// <summary>
	/// Starts a new sphere: resets the swarm, allocates 256 rocket slots and 128 node-render slots,
	/// and adds one layer just inside the default radius. Example: defOrbitRadius 20000, clear of
	/// the avoided orbit, becomes 19500 and is floored to 19000 before QueryLayerRadius checks it
	/// against spacing rules.
	/// </summary>
	public void ResetNew()
	{
		this.swarm.ResetNew();
		this.SetRocketCapacity(256);
		this.SetNrdCapacity(128);
		float orbitRadius = this.defOrbitRadius;
		this.QuerySwarmRadius(ref orbitRadius);
		orbitRadius -= 500f;
		orbitRadius = Mathf.Floor(orbitRadius / 1000f) * 1000f;
		float orbitAngularSpeed;
		this.QueryLayerRadius(ref orbitRadius, out orbitAngularSpeed);
		this.AddLayer(orbitRadius, Quaternion.identity, orbitAngularSpeed);
	}

	/// <summary>
	/// Clears both layer arrays, frees each layer and the renderers, drops both pools and releases
	/// the GPU buffer; the cursors return to the values Init sets.
	/// </summary>
	public void Free()
	{
		this.swarm.Free();
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] != null)
			{
				this.layersIdBased[this.layersSorted[i].id] = null;
				this.layersSorted[i].Free();
				this.layersSorted[i] = null;
			}
		}
		Array.Clear(this.layersIdBased, 0, this.layersIdBased.Length);
		this.modelRenderer.Free();
		this.rocketRenderer.Destroy();
		this.layerCount = 0;
		this.rocketPool = null;
		this.rocketCursor = 1;
		this.rocketCapacity = 0;
		this.rocketRecycle = null;
		this.rocketRecycleCursor = 0;
		this.nrdPool = null;
		this.nrdCursor = 1;
		this.nrdCapacity = 0;
		this.nrdRecycle = null;
		this.nrdRecycleCursor = 0;
		if (this.nrdBuffer != null)
		{
			this.nrdBuffer.Release();
			this.nrdBuffer = null;
		}
	}

	/// <summary>
	/// Like AddLayer but with the caller's id, as when restoring a layer; refuses when ten layers
	/// exist or the slot is taken, and an id outside 0 to 10 makes the array index throw.
	/// </summary>
	public DysonSphereLayer AddLayerOnId(int _id, float orbitRadius, Quaternion orbitRotation, float orbitAngularSpeed)
	{
		if (this.layerCount == 10 || this.layersIdBased[_id] != null)
		{
			return null;
		}
		DysonSphereLayer dysonSphereLayer = new DysonSphereLayer(this);
		dysonSphereLayer.Init();
		dysonSphereLayer.ResetNew();
		dysonSphereLayer.id = _id;
		dysonSphereLayer.orbitRadius = orbitRadius;
		dysonSphereLayer.orbitRotation = (dysonSphereLayer.targetOrbitRotation = orbitRotation);
		dysonSphereLayer.orbitAngularSpeed = orbitAngularSpeed;
		// currentRotation turns the orbit plane by -currentAngle about its Y axis; nextRotation is
		// the same one tick of 1/60 second later, so the layer's pose for the following tick is
		// ready.
		dysonSphereLayer.currentRotation = orbitRotation * Quaternion.Euler(0f, -dysonSphereLayer.currentAngle, 0f);
		dysonSphereLayer.nextRotation = orbitRotation * Quaternion.Euler(0f, -dysonSphereLayer.currentAngle - orbitAngularSpeed * 0.016666668f, 0f);
		Assert.Positive(dysonSphereLayer.id);
		if (dysonSphereLayer.id > 0)
		{
			this.layersIdBased[dysonSphereLayer.id] = dysonSphereLayer;
		}
		// The new layer takes the first empty sorted slot; LayerSort then moves it into radius
		// order and recounts layerCount.
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] == null)
			{
				this.layersSorted[i] = dysonSphereLayer;
				this.LayerSort();
				return dysonSphereLayer;
			}
		}
		return null;
	}

	/// <summary>
	/// The id comes from QueryLayerId; if none is free it is 0 and the layer is not stored in
	/// layersIdBased. The capacity check relies on layerCount, which only LayerSort updates.
	/// </summary>
	public DysonSphereLayer AddLayer(float orbitRadius, Quaternion orbitRotation, float orbitAngularSpeed)
	{
		if (this.layerCount == 10)
		{
			return null;
		}
		DysonSphereLayer dysonSphereLayer = new DysonSphereLayer(this);
		dysonSphereLayer.Init();
		dysonSphereLayer.ResetNew();
		dysonSphereLayer.id = this.QueryLayerId();
		dysonSphereLayer.orbitRadius = orbitRadius;
		dysonSphereLayer.orbitRotation = (dysonSphereLayer.targetOrbitRotation = orbitRotation);
		dysonSphereLayer.orbitAngularSpeed = orbitAngularSpeed;
		dysonSphereLayer.currentRotation = orbitRotation * Quaternion.Euler(0f, -dysonSphereLayer.currentAngle, 0f);
		dysonSphereLayer.nextRotation = orbitRotation * Quaternion.Euler(0f, -dysonSphereLayer.currentAngle - orbitAngularSpeed * 0.016666668f, 0f);
		Assert.Positive(dysonSphereLayer.id);
		if (dysonSphereLayer.id > 0)
		{
			this.layersIdBased[dysonSphereLayer.id] = dysonSphereLayer;
		}
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] == null)
			{
				this.layersSorted[i] = dysonSphereLayer;
				this.LayerSort();
				return dysonSphereLayer;
			}
		}
		return null;
	}

	/// <summary>
	/// The id slot is cleared before Free runs, so lookups stop finding the layer; LayerSort then
	/// closes the gap in layersSorted and recounts.
	/// </summary>
	public void RemoveLayer(DysonSphereLayer layer)
	{
		if (layer == null)
		{
			return;
		}
		this.layersIdBased[layer.id] = null;
		layer.Free();
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] == layer)
			{
				this.layersSorted[i] = null;
			}
		}
		this.LayerSort();
		this.modelRenderer.RebuildModels();
	}

	/// <summary>
	/// Same as the overload taking a layer, found by id; an id outside the array throws rather than
	/// returning.
	/// </summary>
	public void RemoveLayer(int id)
	{
		DysonSphereLayer dysonSphereLayer = this.layersIdBased[id];
		if (dysonSphereLayer == null)
		{
			return;
		}
		this.layersIdBased[id] = null;
		dysonSphereLayer.Free();
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] == dysonSphereLayer)
			{
				this.layersSorted[i] = null;
			}
		}
		this.LayerSort();
		this.modelRenderer.RebuildModels();
	}

	/// <summary>
	/// Exchange sort over all ten slots: a null before a non-null, or a larger radius before a
	/// smaller, swaps, so [null, 8000, 5000] becomes [5000, 8000, null]. The nearest-layer searches
	/// in QueryLayerRadius depend on this ascending order with nulls last.
	/// </summary>
	public void LayerSort()
	{
		for (int i = 0; i < 9; i++)
		{
			for (int j = i + 1; j < 10; j++)
			{
				bool swap = false;
				if (this.layersSorted[i] == null && this.layersSorted[j] != null)
				{
					swap = true;
				}
				else if (this.layersSorted[i] != null && this.layersSorted[j] != null && this.layersSorted[i].orbitRadius > this.layersSorted[j].orbitRadius)
				{
					swap = true;
				}
				if (swap)
				{
					DysonSphereLayer temp = this.layersSorted[j];
					this.layersSorted[j] = this.layersSorted[i];
					this.layersSorted[i] = temp;
				}
			}
		}
		// layerCount is recounted here, not kept by the add and remove methods, so any change to
		// layersSorted must end with this call.
		this.layerCount = 0;
		for (int k = 0; k < 10; k++)
		{
			if (this.layersSorted[k] != null)
			{
				this.layerCount++;
			}
		}
		this.modelRenderer.RebuildModels();
	}

	/// <summary>
	/// Returns the lowest id whose slot is empty or holds an id-0 layer, or 0 when all ten ids are
	/// taken.
	/// </summary>
	public int QueryLayerId()
	{
		for (int i = 1; i < this.layersIdBased.Length; i++)
		{
			if (this.layersIdBased[i] == null || this.layersIdBased[i].id == 0)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Validates a swarm radius: -3 when outside the min–max range, -2 when within 2200 of the
	/// first planet's orbit, 0 when allowed; other layers are not checked.
	/// </summary>
	public int CheckSwarmRadius(float swarmRadius)
	{
		if (swarmRadius < this.minOrbitRadius)
		{
			return -3;
		}
		if (swarmRadius > this.maxOrbitRadius)
		{
			return -3;
		}
		if (Mathf.Abs(this.avoidOrbitRadius - swarmRadius) < 2199.95f)
		{
			return -2;
		}
		return 0;
	}

	/// <summary>
	/// Same codes as CheckSwarmRadius plus -1 when the radius lies within 1000 of an existing
	/// layer; thresholds of 999.95 and 2199.95 let a gap of exactly 1000 or 2200 pass despite float
	/// rounding.
	/// </summary>
	public int CheckLayerRadius(float orbitRadius)
	{
		if (orbitRadius < this.minOrbitRadius)
		{
			return -3;
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			return -3;
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			return -2;
		}
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] != null && Mathf.Abs(this.layersSorted[i].orbitRadius - orbitRadius) < 999.95f)
			{
				return -1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Clamps to the allowed range, then pushes a radius inside the avoided band out to the nearer
	/// edge. Example: avoided orbit 10000 turns 9000 into 7800 and 11000 into 12200.
	/// </summary>
	public void QuerySwarmRadius(ref float orbitRadius)
	{
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.maxOrbitRadius;
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			if (orbitRadius < this.avoidOrbitRadius)
			{
				orbitRadius = Mathf.Floor(this.avoidOrbitRadius - 2200f);
				return;
			}
			orbitRadius = Mathf.Ceil(this.avoidOrbitRadius + 2200f);
		}
	}

	/// <summary>
	/// Finds the allowed layer radius nearest the request and the matching angular speed in
	/// degrees. Two candidates are built: lowerRadius by moving upward past conflicts first,
	/// capping at the maximum and then moving down; upperRadius by moving downward first and then
	/// up. Returns false when a candidate cannot be placed, otherwise picks whichever is closer to
	/// the request, ties going to upperRadius.
	/// </summary>
	public bool QueryLayerRadius(ref float orbitRadius, out float orbitAngularSpeed)
	{
		orbitAngularSpeed = 0f;
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.maxOrbitRadius;
		}
		float requestedRadius = orbitRadius;
		// Scanning the ascending sorted array forward lets one push chain through neighbours:
		// layers at 10000 and 11000 move a request of 10300 to 11000, then to 12000.
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] != null && Mathf.Abs(this.layersSorted[i].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[i].orbitRadius + 1000f);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Ceil(this.avoidOrbitRadius + 2200f);
		}
		for (int j = 0; j < 10; j++)
		{
			if (this.layersSorted[j] != null && Mathf.Abs(this.layersSorted[j].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[j].orbitRadius + 1000f);
			}
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.maxOrbitRadius;
		}
		// The downward scans run from the last slot so pushes chain through layers in descending
		// order; null slots sit at the end and are skipped.
		for (int k = 9; k >= 0; k--)
		{
			if (this.layersSorted[k] != null && Mathf.Abs(this.layersSorted[k].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[k].orbitRadius - 1000f);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Floor(this.avoidOrbitRadius - 2200f);
		}
		for (int l = 9; l >= 0; l--)
		{
			if (this.layersSorted[l] != null && Mathf.Abs(this.layersSorted[l].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[l].orbitRadius - 1000f);
			}
		}
		// No room remains on this route, so the minimum radius is returned with its speed and the
		// method reports failure.
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
			orbitAngularSpeed = Mathf.Sqrt(this.gravity / orbitRadius) / orbitRadius * 57.29578f;
			return false;
		}
		// Example with one layer at 10000 and range 4000–40000: a request of 10300 gives
		// lowerRadius 11000, the second route gives 9000, and 11000 wins because it is 700 from
		// the request against 1300.
		float lowerRadius = orbitRadius;
		orbitRadius = requestedRadius;
		for (int m = 9; m >= 0; m--)
		{
			if (this.layersSorted[m] != null && Mathf.Abs(this.layersSorted[m].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[m].orbitRadius - 1000f);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Floor(this.avoidOrbitRadius - 2200f);
		}
		for (int n = 9; n >= 0; n--)
		{
			if (this.layersSorted[n] != null && Mathf.Abs(this.layersSorted[n].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[n].orbitRadius - 1000f);
			}
		}
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
		}
		for (int o = 0; o < 10; o++)
		{
			if (this.layersSorted[o] != null && Mathf.Abs(this.layersSorted[o].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[o].orbitRadius + 1000f);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Ceil(this.avoidOrbitRadius + 2200f);
		}
		for (int p = 0; p < 10; p++)
		{
			if (this.layersSorted[p] != null && Mathf.Abs(this.layersSorted[p].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[p].orbitRadius + 1000f);
			}
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
			orbitAngularSpeed = Mathf.Sqrt(this.gravity / orbitRadius) / orbitRadius * 57.29578f;
			Assert.CannotBeReached();
			return false;
		}
		float upperRadius = orbitRadius;
		// The caller's request is restored so both candidates are compared against it.
		orbitRadius = requestedRadius;
		if (Mathf.Abs(lowerRadius - orbitRadius) < Mathf.Abs(upperRadius - orbitRadius))
		{
			orbitRadius = lowerRadius;
		}
		else
		{
			orbitRadius = upperRadius;
		}
		// sqrt(gravity / r) / r is the angular speed in radians for this radius; 57.29578 converts
		// it to degrees.
		orbitAngularSpeed = Mathf.Sqrt(this.gravity / orbitRadius) / orbitRadius * 57.29578f;
		return true;
	}

	/// <summary>
	/// Books one structure-point order on the node; once no order remains, the node leaves the
	/// auto-build list and two picks try to refill it, each adding at most one node while fewer
	/// than eight are listed.
	/// </summary>
	public void OrderConstructSp(DysonNode node)
	{
		node.OrderConstructSp();
		if (node.spReqOrder <= 0)
		{
			this.RemoveAutoNode(node);
			this.PickAutoNode();
			this.PickAutoNode();
		}
	}

	/// <summary>
	/// node.ConstructSp returns the node or frame that received the point, or null if nothing was
	/// built; the matching model progress is refreshed and one unit counted in productRegister. The
	/// lock matters because the threaded rocket tick can call this from several workers.
	/// </summary>
	public void ConstructSp(DysonNode node)
	{
		object constructed = node.ConstructSp();
		if (constructed != null)
		{
			if (constructed is DysonNode)
			{
				this.UpdateProgress(constructed as DysonNode);
			}
			else if (constructed is DysonFrame)
			{
				this.UpdateProgress(constructed as DysonFrame);
			}
			lock (this.productRegister)
			{
				this.productRegister[11902]++;
			}
		}
	}

	/// <summary>
	/// modelIdx is a 1-based index into the batch's segments chosen by protoId, with 0 meaning no
	/// model; the segment is edited under the batch's lock and the batch marked dirty for upload.
	/// </summary>
	public void UpdateColor(DysonNode node)
	{
		if (node.modelIdx > 0)
		{
			DysonSphereSegmentRenderer.Batch batch = this.modelRenderer.batches[node.protoId];
			lock (batch)
			{
				this.modelRenderer.batches[node.protoId].segs[node.modelIdx - 1].color = node.color;
				this.modelRenderer.batches[node.protoId].SetBatchBufferDirty();
			}
		}
	}

	/// <summary>
	/// A frame owns modelCount consecutive segments starting at modelIdx - 1, and all of them take
	/// the frame's color.
	/// </summary>
	public void UpdateColor(DysonFrame frame)
	{
		if (frame.modelIdx > 0 && frame.modelCount > 0)
		{
			DysonSphereSegmentRenderer.Batch batch = this.modelRenderer.batches[frame.protoId];
			lock (batch)
			{
				DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[frame.protoId].segs;
				int modelCount = frame.modelCount;
				for (int i = 0; i < modelCount; i++)
				{
					segs[frame.modelIdx - 1 + i].color = frame.color;
				}
				this.modelRenderer.batches[frame.protoId].SetBatchBufferDirty();
			}
		}
	}

	/// <summary>
	/// Both progress channels of the node's segment get sp / spMax, so a node with 30 of 60 points
	/// renders half built.
	/// </summary>
	public void UpdateProgress(DysonNode node)
	{
		if (node.modelIdx > 0)
		{
			DysonSphereSegmentRenderer.Batch batch = this.modelRenderer.batches[node.protoId];
			lock (batch)
			{
				DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[node.protoId].segs;
				float progress = (float)node.sp / (float)node.spMax;
				segs[node.modelIdx - 1].progress0 = progress;
				segs[node.modelIdx - 1].progress1 = progress;
				this.modelRenderer.batches[node.protoId].SetBatchBufferDirty();
			}
		}
	}

	/// <summary>
	/// Each side fills segments at 10 points per segment, side A from the first segment and side B
	/// from the last. Example with three segments, spA 15 and spB 25: progressA 1.5 gives 1, 0.5, 0
	/// and progressB 2.5 gives 0.5, 1, 1.
	/// </summary>
	public void UpdateProgress(DysonFrame frame)
	{
		if (frame.modelIdx > 0 && frame.modelCount > 0)
		{
			DysonSphereSegmentRenderer.Batch batch = this.modelRenderer.batches[frame.protoId];
			lock (batch)
			{
				DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[frame.protoId].segs;
				int modelCount = frame.modelCount;
				float progressA = (float)frame.spA / 10f;
				float progressB = (float)frame.spB / 10f;
				for (int i = 0; i < modelCount; i++)
				{
					segs[frame.modelIdx - 1 + i].progress0 = Mathf.Clamp01(progressA - (float)i);
					segs[frame.modelIdx - 1 + i].progress1 = Mathf.Clamp01(progressB - (float)(modelCount - i - 1));
				}
				this.modelRenderer.batches[frame.protoId].SetBatchBufferDirty();
			}
		}
	}

	/// <summary>
	/// add ORs the bits in, remove clears them, and with neither flag the state is replaced; add
	/// wins if both are set.
	/// </summary>
	public void UpdateStates(DysonNode node, uint state, bool add, bool remove)
	{
		if (node.modelIdx > 0)
		{
			DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[node.protoId].segs;
			if (add)
			{
				segs[node.modelIdx - 1].state |= state;
			}
			else if (remove)
			{
				segs[node.modelIdx - 1].state &= ~state;
			}
			else
			{
				segs[node.modelIdx - 1].state = state;
			}
			this.modelRenderer.batches[node.protoId].SetBatchBufferDirty();
		}
	}

	/// <summary>
	/// Applies the same bit rule to every segment the frame owns, then marks the batch dirty once.
	/// </summary>
	public void UpdateStates(DysonFrame frame, uint state, bool add, bool remove)
	{
		if (frame.modelIdx > 0 && frame.modelCount > 0)
		{
			DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[frame.protoId].segs;
			int modelCount = frame.modelCount;
			for (int i = 0; i < modelCount; i++)
			{
				if (add)
				{
					segs[frame.modelIdx - 1 + i].state |= state;
				}
				else if (remove)
				{
					segs[frame.modelIdx - 1 + i].state &= ~state;
				}
				else
				{
					segs[frame.modelIdx - 1 + i].state = state;
				}
			}
			this.modelRenderer.batches[frame.protoId].SetBatchBufferDirty();
		}
	}

	/// <summary>
	/// Shells keep their state on the shell itself, so no renderer segment is touched or marked
	/// dirty.
	/// </summary>
	public void UpdateStates(DysonShell shell, uint state, bool add, bool remove)
	{
		if (add)
		{
			shell.state |= state;
			return;
		}
		if (remove)
		{
			shell.state &= ~state;
			return;
		}
		shell.state = state;
	}

	/// <summary>
	/// Picks one node with outstanding structure-point orders uniformly at random, only while fewer
	/// than eight are listed. The first pass counts candidates, RandomTable.Integer draws an index
	/// below that count, and the second pass walks the same layer and node order to the chosen one;
	/// with 5 candidates a draw of 3 selects the fourth.
	/// </summary>
	public void PickAutoNode()
	{
		lock (this.autoNodes)
		{
			if (this.autoNodeCount < 8)
			{
				int candidateCount = 0;
				for (int i = 1; i < this.layersIdBased.Length; i++)
				{
					DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
					if (dysonSphereLayer != null && dysonSphereLayer.id == i)
					{
						for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
						{
							DysonNode dysonNode = dysonSphereLayer.nodePool[j];
							if (dysonNode != null && dysonNode.id == j && dysonNode.spReqOrder > 0)
							{
								candidateCount++;
							}
						}
					}
				}
				if (candidateCount != 0)
				{
					int pick = RandomTable.Integer(ref this.randSeed, candidateCount);
					for (int k = 1; k < this.layersIdBased.Length; k++)
					{
						DysonSphereLayer layer = this.layersIdBased[k];
						if (layer != null && layer.id == k)
						{
							for (int l = 1; l < layer.nodeCursor; l++)
							{
								DysonNode candidate = layer.nodePool[l];
								if (candidate != null && candidate.id == l && candidate.spReqOrder > 0)
								{
									if (pick == 0)
									{
										this.autoNodes[this.autoNodeCount++] = candidate;
										return;
									}
									pick--;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears every slot holding the node, then compacts; ArrangeAutoNodes takes its own lock after
	/// this one is released.
	/// </summary>
	public void RemoveAutoNode(DysonNode node)
	{
		lock (this.autoNodes)
		{
			for (int i = 0; i < 8; i++)
			{
				if (this.autoNodes[i] == node)
				{
					this.autoNodes[i] = null;
				}
			}
		}
		this.ArrangeAutoNodes();
	}

	/// <summary>
	/// Moves non-null entries to the front in order and recounts, so [a, null, b] becomes [a, b]
	/// with a count of 2; GetAutoDysonNode relies on this packing.
	/// </summary>
	public void ArrangeAutoNodes()
	{
		lock (this.autoNodes)
		{
			this.autoNodeCount = 0;
			for (int i = 0; i < 8; i++)
			{
				if (this.autoNodes[i] != null)
				{
					this.autoNodes[this.autoNodeCount++] = this.autoNodes[i];
				}
			}
			for (int j = this.autoNodeCount; j < 8; j++)
			{
				this.autoNodes[j] = null;
			}
		}
	}

	/// <summary>
	/// Drops nodes whose orders are fully served and compacts the list without picking
	/// replacements.
	/// </summary>
	public void CheckAutoNodes()
	{
		lock (this.autoNodes)
		{
			for (int i = 0; i < 8; i++)
			{
				if (this.autoNodes[i] != null && this.autoNodes[i].spReqOrder <= 0)
				{
					this.autoNodes[i] = null;
				}
			}
			this.autoNodeCount = 0;
			for (int j = 0; j < 8; j++)
			{
				if (this.autoNodes[j] != null)
				{
					this.autoNodes[this.autoNodeCount++] = this.autoNodes[j];
				}
			}
			for (int k = this.autoNodeCount; k < 8; k++)
			{
				this.autoNodes[k] = null;
			}
		}
	}

	/// <summary>
	/// Returns a node only when the layer id is in range and live and the node id lies below the
	/// layer's nodeCursor with a matching id; anything else yields null.
	/// </summary>
	public DysonNode FindNode(int _layerId, int _nodeId)
	{
		if (_layerId <= 0 || _layerId >= this.layersIdBased.Length)
		{
			return null;
		}
		DysonSphereLayer dysonSphereLayer = this.layersIdBased[_layerId];
		if (dysonSphereLayer == null)
		{
			return null;
		}
		if (dysonSphereLayer.id != _layerId)
		{
			return null;
		}
		if (_nodeId > 0 && _nodeId < dysonSphereLayer.nodeCursor)
		{
			DysonNode dysonNode = dysonSphereLayer.nodePool[_nodeId];
			if (dysonNode != null && dysonNode.id == _nodeId)
			{
				return dysonNode;
			}
		}
		return null;
	}

	public DysonShell FindShell(int _layerId, int _shellId)
	{
		if (_layerId <= 0 || _layerId >= this.layersIdBased.Length)
		{
			return null;
		}
		DysonSphereLayer dysonSphereLayer = this.layersIdBased[_layerId];
		if (dysonSphereLayer == null)
		{
			return null;
		}
		if (dysonSphereLayer.id != _layerId)
		{
			return null;
		}
		if (_shellId > 0 && _shellId < dysonSphereLayer.shellCursor)
		{
			DysonShell dysonShell = dysonSphereLayer.shellPool[_shellId];
			if (dysonShell != null && dysonShell.id == _shellId)
			{
				return dysonShell;
			}
		}
		return null;
	}

	/// <summary>
	/// Rotates the node's layer-local position by its layer's current rotation; the node's layer
	/// must exist, since GetLayer's null is not checked.
	/// </summary>
	public VectorLF3 NodePositionRelativeToStar(DysonNode node)
	{
		return Maths.QRotateLF(this.GetLayer(node.layerId).currentRotation, (VectorLF3)node.pos);
	}

	/// <summary>
	/// Replaces both arrays and copies the smaller of old and new capacity into the pool; the
	/// recycle stack starts empty. AddDysonRocket grows the pool only when that stack is already
	/// empty, and Import refills it after this call, so no freed index is lost.
	/// </summary>
	private void SetRocketCapacity(int newCapacity)
	{
		DysonRocket[] oldPool = this.rocketPool;
		this.rocketPool = new DysonRocket[newCapacity];
		this.rocketRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.rocketPool, (newCapacity > this.rocketCapacity) ? this.rocketCapacity : newCapacity);
		}
		this.rocketCapacity = newCapacity;
	}

	/// <summary>
	/// Returns the rocket's slot index, or 0 when GiveRefNode leaves it without a node. A recycled
	/// index is reused first; otherwise the cursor advances, and reaching capacity doubles the pool
	/// before the write, so index 256 in a 256-slot pool lands in the grown 512-slot one.
	/// </summary>
	public int AddDysonRocket(DysonRocket rocket, DysonNode node)
	{
		int result;
		lock (this.rocketPool)
		{
			rocket.GiveRefNode(this, node);
			if (rocket.node != null)
			{
				int index;
				if (this.rocketRecycleCursor > 0)
				{
					this.rocketRecycleCursor--;
					index = this.rocketRecycle[this.rocketRecycleCursor];
				}
				else
				{
					index = this.rocketCursor++;
					if (index == this.rocketCapacity)
					{
						this.SetRocketCapacity(this.rocketCapacity * 2);
					}
				}
				this.rocketPool[index] = rocket;
				this.rocketPool[index].id = index;
				// A negative t puts the rocket in the launch phase of RocketGameTick;
				// OrderConstructSp then books the point this rocket will deliver.
				this.rocketPool[index].t = -1f;
				this.OrderConstructSp(node);
				result = index;
			}
			else
			{
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Pushes the slot onto the recycle stack for AddDysonRocket to reuse; slots already carrying
	/// id 0 are skipped.
	/// </summary>
	public void RemoveDysonRocket(int id)
	{
		lock (this.rocketPool)
		{
			if (this.rocketPool[id].id != 0)
			{
				this.rocketPool[id].SetEmpty();
				this.rocketRecycle[this.rocketRecycleCursor++] = id;
			}
		}
	}

	/// <summary>
	/// Removes every live rocket headed for the node; the nested lock in RemoveDysonRocket is on
	/// the same object, which C# locks allow on the same thread.
	/// </summary>
	public void RemoveNodeRocket(DysonNode node)
	{
		lock (this.rocketPool)
		{
			for (int i = 1; i < this.rocketCursor; i++)
			{
				if (this.rocketPool[i].id == i && this.rocketPool[i].node == node)
				{
					this.RemoveDysonRocket(i);
				}
			}
		}
	}

	/// <summary>
	/// Besides reallocating like SetRocketCapacity, releases the old GPU buffer, creates one sized
	/// to the new capacity with a 56-byte stride, and uploads the whole pool.
	/// </summary>
	private void SetNrdCapacity(int newCapacity)
	{
		DysonNodeRData[] oldPool = this.nrdPool;
		this.nrdPool = new DysonNodeRData[newCapacity];
		this.nrdRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.nrdPool, (newCapacity > this.nrdCapacity) ? this.nrdCapacity : newCapacity);
		}
		this.nrdCapacity = newCapacity;
		if (this.nrdBuffer != null)
		{
			this.nrdBuffer.Release();
		}
		this.nrdBuffer = new ComputeBuffer(this.nrdCapacity, 56);
		this.nrdBuffer.SetData(this.nrdPool);
	}

	/// <summary>
	/// Allocates a render slot the same way as rockets and fills it from the node and its layer,
	/// using zero speed and identity rotation when the layer is missing. The index is stored in
	/// node.rid so RemoveDysonNodeRData can find it; passing false for refreshBuffer lets bulk
	/// callers such as Import upload once at the end.
	/// </summary>
	public int AddDysonNodeRData(DysonNode node, bool refreshBuffer = true)
	{
		int index;
		if (this.nrdRecycleCursor > 0)
		{
			this.nrdRecycleCursor--;
			index = this.nrdRecycle[this.nrdRecycleCursor];
		}
		else
		{
			index = this.nrdCursor++;
			if (index == this.nrdCapacity)
			{
				this.SetNrdCapacity(this.nrdCapacity * 2);
			}
		}
		DysonSphereLayer dysonSphereLayer = this.GetLayer(node.layerId);
		this.nrdPool[index] = new DysonNodeRData
		{
			id = node.id,
			layerId = node.layerId,
			pos = node.pos,
			angularVel = ((dysonSphereLayer != null) ? dysonSphereLayer.orbitAngularSpeed : 0f),
			layerRot = ((dysonSphereLayer != null) ? dysonSphereLayer.currentRotation : Quaternion.identity)
		};
		node.rid = index;
		if (refreshBuffer)
		{
			this.nrdBuffer.SetData(this.nrdPool);
		}
		return index;
	}

	/// <summary>
	/// Frees the node's slot for reuse, clears its rid and reuploads the buffer; the node must
	/// currently hold a valid rid.
	/// </summary>
	public void RemoveDysonNodeRData(DysonNode node)
	{
		this.nrdPool[node.rid].SetEmpty();
		this.nrdRecycle[this.nrdRecycleCursor++] = node.rid;
		node.rid = 0;
		this.nrdBuffer.SetData(this.nrdPool);
	}

	public int GetAutoNodeCount()
	{
		lock (this.autoNodes)
		{
			return this.autoNodeCount;
		}
	}

	/// <summary>
	/// idx is wrapped by the current count, so callers can pass an ever-growing counter to cycle
	/// through the list.
	/// </summary>
	public DysonNode GetAutoDysonNode(int idx)
	{
		lock (this.autoNodes)
		{
			return this.autoNodes[idx % this.autoNodeCount];
		}
	}

	/// <summary>
	/// Builds everything instantly: for each layer slot and each pool entry, up to six rounds order
	/// and build structure points, then up to six rounds order and build cell points. GameTick
	/// calls it only when sandbox tools are on and the feature key is present.
	/// </summary>
	public void AutoConstruct()
	{
		for (int i = 0; i < this.layersIdBased.Length; i++)
		{
			DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
			if (dysonSphereLayer != null)
			{
				DysonNode[] nodePool = dysonSphereLayer.nodePool;
				int nodeCount = nodePool.Length;
				for (int j = 0; j < nodeCount; j++)
				{
					DysonNode dysonNode = nodePool[j];
					if (dysonNode != null)
					{
						for (int k = 0; k < 6; k++)
						{
							if (dysonNode.spReqOrder > 0)
							{
								this.OrderConstructSp(dysonNode);
								this.ConstructSp(dysonNode);
							}
						}
						for (int l = 0; l < 6; l++)
						{
							if (dysonNode.cpReqOrder > 0)
							{
								dysonNode.cpOrdered++;
								dysonNode.ConstructCp();
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets this tick's energy totals and recomputes them; anything reading energy for this tick
	/// must run after it. Swarm output is sails times per-sail energy, each live node reports its
	/// own output given node and frame rates, and each shell adds cellPoint times per-shell energy.
	/// </summary>
	public void BeforeGameTick(long times)
	{
		this.energyReqCurrentTick = 0L;
		this.energyGenCurrentTick = 0L;
		this.energyGenOriginalCurrentTick = 0L;
		this.swarm.energyGenCurrentTick = this.swarm.sailCount * this.energyGenPerSail;
		this.energyGenCurrentTick += this.swarm.energyGenCurrentTick;
		this.grossRadius = this.swarm.grossRadius;
		int genPerNode = (int)this.energyGenPerNode;
		int genPerFrame = (int)this.energyGenPerFrame;
		for (int i = 0; i < 10; i++)
		{
			DysonSphereLayer dysonSphereLayer = this.layersSorted[i];
			if (dysonSphereLayer != null)
			{
				if (dysonSphereLayer.grossRadius > this.grossRadius)
				{
					this.grossRadius = dysonSphereLayer.grossRadius;
				}
				dysonSphereLayer.energyGenCurrentTick = 0L;
				long layerGen = 0L;
				DysonNode[] nodePool = dysonSphereLayer.nodePool;
				DysonShell[] shellPool = dysonSphereLayer.shellPool;
				for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
				{
					if (nodePool[j] != null && nodePool[j].id == j)
					{
						layerGen += nodePool[j].EnergyGenCurrentTick(genPerNode, genPerFrame);
					}
				}
				for (int k = 1; k < dysonSphereLayer.shellCursor; k++)
				{
					if (shellPool[k] != null && shellPool[k].id == k)
					{
						layerGen += (long)shellPool[k].cellPoint * this.energyGenPerShell;
					}
				}
				dysonSphereLayer.energyGenCurrentTick = layerGen;
				this.energyGenCurrentTick += layerGen;
			}
		}
		// The undebuffed total is stored first because energyDFHivesDebuffCoef reads it; a total
		// of 100000 with a coefficient of 0.95 becomes 95000.
		this.energyGenOriginalCurrentTick = this.energyGenCurrentTick;
		this.energyGenCurrentTick = (long)((double)this.energyGenCurrentTick * this.energyDFHivesDebuffCoef);
	}

	/// <summary>
	/// Layers tick first so their rotations have advanced before each node-render record copies its
	/// layer's currentRotation.
	/// </summary>
	public void GameTick(long gameTick)
	{
		GameData data = GameMain.data;
		if (data != null && GameMain.sandboxToolsEnabled && data.history.HasFeatureKey(1100002))
		{
			this.AutoConstruct();
		}
		for (int i = 0; i < 10; i++)
		{
			if (this.layersSorted[i] != null)
			{
				this.layersSorted[i].GameTick(gameTick);
			}
		}
		for (int j = 1; j < this.nrdCursor; j++)
		{
			// Records whose layer id selects an empty slot, including id 0 since slot 0 is never
			// assigned, get the identity rotation.
			DysonSphereLayer dysonSphereLayer = this.layersIdBased[this.nrdPool[j].layerId];
			if (dysonSphereLayer != null)
			{
				this.nrdPool[j].layerRot = dysonSphereLayer.currentRotation;
			}
			else
			{
				this.nrdPool[j].layerRot = Quaternion.identity;
			}
		}
		this.nrdBuffer.SetData(this.nrdPool);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DysonSwarm);
		this.swarm.GameTick(gameTick);
		PerformanceMonitor.EndSample(ECpuWorkEntry.DysonSwarm);
	}

	/// <summary>
	/// Single-threaded rocket update. Each rocket has three phases keyed on t: negative while
	/// lifting off near its planet, 0 while flying to its node's entry point, and positive while
	/// docking into the node slot. After steering, the rocket is carried along with its planet or
	/// layer and moved by one 1/60 s step.
	/// </summary>
	public void RocketGameTick()
	{
		AstroData[] astrosData = this.starData.galaxy.astrosData;
		double deltaTime = 0.016666666666666666;
		// Larger spheres get faster rockets: speedScale is (defOrbitRadius / 40000 × 4)^0.4, at
		// least 1, so a 40000 radius gives about 1.74 and a top speed near 4870.
		float speedScale = Mathf.Max(1f, (float)Math.Pow((double)this.defOrbitRadius / 40000.0 * 4.0, 0.4));
		float speedUp = 7.5f;
		float speedDown = 18f * speedScale;
		float maxSpeed = 2800f * speedScale;
		for (int i = 1; i < this.rocketCursor; i++)
		{
			if (this.rocketPool[i].id == i)
			{
				ref DysonRocket rocket = ref this.rocketPool[i];
				if (rocket.node == null)
				{
					this.RemoveDysonRocket(i);
				}
				else
				{
					DysonSphereLayer layer = this.layersIdBased[rocket.node.layerId];
					ref AstroData planet = ref astrosData[rocket.planetId];
					VectorLF3 toPlanet;
					toPlanet.x = planet.uPos.x - rocket.uPos.x;
					toPlanet.y = planet.uPos.y - rocket.uPos.y;
					toPlanet.z = planet.uPos.z - rocket.uPos.z;
					double planetDist = Math.Sqrt(toPlanet.x * toPlanet.x + toPlanet.y * toPlanet.y + toPlanet.z * toPlanet.z) - (double)planet.uRadius;
					// Within 200 of the surface, speed eases 10% per tick toward lift² × 600 + 15
					// and t tracks height. Example: 100 above ground gives lift 0.5, a target
					// speed of 165 and t of -0.6.
					if (rocket.t <= 0f)
					{
						if (planetDist < 200.0)
						{
							float lift = (float)planetDist / 200f;
							if (lift < 0f)
							{
								lift = 0f;
							}
							float liftSpeed = lift * lift * 600f + 15f;
							rocket.uSpeed = rocket.uSpeed * 0.9f + liftSpeed * 0.1f;
							rocket.t = (lift - 1f) * 1.2f;
							if (rocket.t < -1f)
							{
								rocket.t = -1f;
							}
						}
						else
						{
							VectorLF3 enterPos;
							layer.NodeEnterUPos(rocket.node, out enterPos);
							VectorLF3 toTarget = enterPos - rocket.uPos;
							double targetDist = Math.Sqrt(toTarget.x * toTarget.x + toTarget.y * toTarget.y + toTarget.z * toTarget.z);
							// Getting within 50 of the entry point sets a small positive t,
							// switching the rocket to docking on the next tick.
							if (targetDist < 50.0)
							{
								rocket.t = 0.0001f;
							}
							else
							{
								rocket.t = 0f;
							}
							// desiredSpeed is uSpeed × dist / (uSpeed + 0.1) × 0.382 + 150, close
							// to 0.382 × dist + 150, so a target 1000 away asks for about 532;
							// speed then moves at most speedUp per tick up or speedDown per tick
							// down.
							double etaFactor = targetDist / ((double)rocket.uSpeed + 0.1) * 0.382;
							double distRatio = targetDist / (double)maxSpeed;
							float desiredSpeed = (float)((double)rocket.uSpeed * etaFactor) + 150f;
							if (desiredSpeed > maxSpeed)
							{
								desiredSpeed = maxSpeed;
							}
							if (rocket.uSpeed < desiredSpeed - speedUp)
							{
								rocket.uSpeed += speedUp;
							}
							else if (rocket.uSpeed > desiredSpeed + speedDown)
							{
								rocket.uSpeed -= speedDown;
							}
							else
							{
								rocket.uSpeed = desiredSpeed;
							}
							int avoidIndex = -1;
							double avoidProjection = 0.0;
							double avoidDistSqr = 1E+40;
							// Astro slots systemBase to systemBase + 9 hold the star (at a
							// multiple of 100) and its first bodies. The nearest body the rocket
							// is closing on (negative dot product of velocity and offset), or any
							// within sqrt(7) radii, becomes the one to avoid.
							int systemBase = rocket.planetId / 100 * 100;
							for (int j = systemBase; j < systemBase + 10; j++)
							{
								float radius = astrosData[j].uRadius;
								if (radius >= 1f)
								{
									VectorLF3 offset = rocket.uPos - astrosData[j].uPos;
									double distSqr = offset.x * offset.x + offset.y * offset.y + offset.z * offset.z;
									double approach = -((double)rocket.uVel.x * offset.x + (double)rocket.uVel.y * offset.y + (double)rocket.uVel.z * offset.z);
									if ((approach > 0.0 || distSqr < (double)(radius * radius * 7f)) && distSqr < avoidDistSqr)
									{
										avoidProjection = ((approach < 0.0) ? 0.0 : approach);
										avoidIndex = j;
										avoidDistSqr = distSqr;
									}
								}
							}
							VectorLF3 avoidDir = VectorLF3.zero;
							float avoidBoost = 0f;
							if (avoidIndex > 0)
							{
								float avoidRadius = astrosData[avoidIndex].uRadius;
								bool isStar = avoidIndex % 100 == 0;
								if (isStar)
								{
									// For the star, the layer's radius minus 400 stands in for the
									// body radius, so rockets keep clear of the inside of their
									// own shell.
									avoidRadius = layer.orbitRadius - 400f;
								}
								double avoidRange = 1.25;
								// predicted is the body-relative position at the closest approach
								// along the current heading; avoidance acts only while it lies
								// within 1.25 avoid radii.
								VectorLF3 predicted = rocket.uPos + (VectorLF3)rocket.uVel * avoidProjection - astrosData[avoidIndex].uPos;
								double rangeRatio = predicted.magnitude / (double)avoidRadius;
								if (rangeRatio < avoidRange)
								{
									double clearance = Math.Sqrt(avoidDistSqr) - (double)avoidRadius * 0.82;
									if (clearance < 1.0)
									{
										clearance = 1.0;
									}
									// falloff is 1 at or inside the radius and drops to 0 at 1.25
									// radii; strength grows with speed over clearance, is clamped
									// to 0–1.5, squared, and pushes the heading away from the
									// body. Planets also raise the turn rate through avoidBoost;
									// the star does not.
									double falloff = (rangeRatio - 1.0) / (avoidRange - 1.0);
									if (falloff < 0.0)
									{
										falloff = 0.0;
									}
									falloff = 1.0 - falloff * falloff;
									double strength = (double)(rocket.uSpeed - 6f) / clearance * 2.5 - 0.01;
									if (strength > 1.5)
									{
										strength = 1.5;
									}
									else if (strength < 0.0)
									{
										strength = 0.0;
									}
									strength = strength * strength * falloff;
									avoidBoost = (float)(isStar ? 0.0 : (strength * 0.5));
									avoidDir = predicted.normalized * strength * 2.0;
								}
							}
							// turnRate is maxSpeed / distance - 0.05, and Mathf.Lerp clamps it to
							// 0–1, so distant rockets turn at 0.005 per tick and those within
							// about maxSpeed of the target approach 0.08; at 28000 away with top
							// speed 2800 the factor is about 0.0088.
							float turnRate = 1f / (float)distRatio - 0.05f;
							turnRate += avoidBoost;
							float turnLerp = Mathf.Lerp(0.005f, 0.08f, turnRate);
							rocket.uVel = Vector3.Slerp(rocket.uVel, (Vector3)(toTarget.normalized + avoidDir), turnLerp).normalized;
							Quaternion targetRot;
							// Within 350 of the entry point, the facing blends from the node's
							// rotation (at 50) toward the travel direction (at 350).
							if (targetDist < 350.0)
							{
								float blend = ((float)targetDist - 50f) / 300f;
								targetRot = Quaternion.Slerp(layer.NodeURot(rocket.node), Quaternion.LookRotation(rocket.uVel), blend);
							}
							else
							{
								targetRot = Quaternion.LookRotation(rocket.uVel);
							}
							rocket.uRot = Quaternion.Slerp(rocket.uRot, targetRot, 0.2f);
						}
					}
					else
					{
						VectorLF3 slotPos;
						layer.NodeSlotUPos(rocket.node, out slotPos);
						VectorLF3 toSlot = slotPos - rocket.uPos;
						double slotDist = Math.Sqrt(toSlot.x * toSlot.x + toSlot.y * toSlot.y + toSlot.z * toSlot.z);
						// Within 2 of the slot the rocket delivers its point and frees its slot;
						// continue skips the motion update for the freed entry.
						if (slotDist < 2.0)
						{
							this.ConstructSp(rocket.node);
							this.RemoveDysonRocket(i);
							continue;
						}
						float approachSpeed = (float)(slotDist * 0.75 + 15.0);
						if (approachSpeed > maxSpeed)
						{
							approachSpeed = maxSpeed;
						}
						if (rocket.uSpeed < approachSpeed - speedUp)
						{
							rocket.uSpeed += speedUp;
						}
						else if (rocket.uSpeed > approachSpeed + speedDown)
						{
							rocket.uSpeed -= speedDown;
						}
						else
						{
							rocket.uSpeed = approachSpeed;
						}
						rocket.uVel = Vector3.Slerp(rocket.uVel, (Vector3)toSlot.normalized, 0.1f);
						rocket.uRot = Quaternion.Slerp(rocket.uRot, layer.NodeURot(rocket.node), 0.2f);
						// t rises from 0 at 350 away to 1 at 20 away and stays at least 0.0001 so
						// the rocket remains in docking; 185 away gives 0.5.
						rocket.t = (350f - (float)slotDist) / 330f;
						if (rocket.t > 1f)
						{
							rocket.t = 1f;
						}
						else if (rocket.t < 0.0001f)
						{
							rocket.t = 0.0001f;
						}
					}
					VectorLF3 follow = new VectorLF3(0f, 0f, 0f);
					bool followsPlanet = false;
					// The planet pull is full within 200 of the surface and fades to none at 400;
					// the smoothstep (3 - 2x)x² softens the edges, and the rocket is moved by that
					// fraction of the planet's motion to its next pose.
					double planetFollow = 2f - (float)planetDist / 200f;
					if (planetFollow > 1.0)
					{
						planetFollow = 1.0;
					}
					else if (planetFollow < 0.0)
					{
						planetFollow = 0.0;
					}
					if (planetFollow > 0.0)
					{
						VectorLF3 fromPlanet = rocket.uPos - planet.uPos;
						VectorLF3 localPos = Maths.QInvRotateLF(planet.uRot, fromPlanet);
						VectorLF3 nextPos = Maths.QRotateLF(planet.uRotNext, localPos) + planet.uPosNext;
						Quaternion localRot = Quaternion.Inverse(planet.uRot) * rocket.uRot;
						Quaternion nextRot = planet.uRotNext * localRot;
						planetFollow = (3.0 - planetFollow - planetFollow) * planetFollow * planetFollow;
						follow = (nextPos - rocket.uPos) * planetFollow;
						rocket.uRot = Quaternion.Slerp(rocket.uRot, nextRot, (float)planetFollow);
						followsPlanet = true;
					}
					// Away from the planet the rocket follows its layer's rotation instead: fully
					// within 900 of the shell, fading to nothing at 2700.
					if (!followsPlanet)
					{
						VectorLF3 fromStar = rocket.uPos - this.starData.uPosition;
						double shellDist = Math.Abs(Math.Sqrt(fromStar.x * fromStar.x + fromStar.y * fromStar.y + fromStar.z * fromStar.z) - (double)layer.orbitRadius);
						double layerFollow = 1.5 - (float)shellDist / 1800f;
						if (layerFollow > 1.0)
						{
							layerFollow = 1.0;
						}
						else if (layerFollow < 0.0)
						{
							layerFollow = 0.0;
						}
						if (layerFollow > 0.0)
						{
							VectorLF3 localPos = Maths.QInvRotateLF(layer.currentRotation, fromStar);
							VectorLF3 nextPos = Maths.QRotateLF(layer.nextRotation, localPos) + this.starData.uPosition;
							Quaternion localRot = Quaternion.Inverse(layer.currentRotation) * rocket.uRot;
							Quaternion nextRot = layer.nextRotation * localRot;
							layerFollow = (3.0 - layerFollow - layerFollow) * layerFollow * layerFollow;
							follow = (nextPos - rocket.uPos) * layerFollow;
							rocket.uRot = Quaternion.Slerp(rocket.uRot, nextRot, (float)layerFollow);
						}
					}
					double step = (double)rocket.uSpeed * deltaTime;
					rocket.uPos.x = rocket.uPos.x + (double)rocket.uVel.x * step + follow.x;
					rocket.uPos.y = rocket.uPos.y + (double)rocket.uVel.y * step + follow.y;
					rocket.uPos.z = rocket.uPos.z + (double)rocket.uVel.z * step + follow.z;
					toPlanet = planet.uPos - rocket.uPos;
					planetDist = Math.Sqrt(toPlanet.x * toPlanet.x + toPlanet.y * toPlanet.y + toPlanet.z * toPlanet.z) - (double)planet.uRadius;
					// Below 180 above the surface the rocket is snapped onto its launch direction
					// at its current height in the planet's frame, pinning it to its launch line
					// during lift-off.
					if (planetDist < 180.0)
					{
						rocket.uPos = planet.uPos + Maths.QRotateLF(planet.uRot, (VectorLF3)rocket.launch * ((double)planet.uRadius + planetDist));
						rocket.uRot = planet.uRot * Quaternion.LookRotation(rocket.launch);
					}
				}
			}
		}
	}

	/// <summary>
	/// Worker-thread version of RocketGameTick handling the slot range CalculateMissionIndex
	/// assigns to this thread. It matches the other overload except that avoidance skips the
	/// rocket's own planet and bodies beyond a distance limit, steering in open space runs only
	/// every sixth tick per rocket, docking steering runs every other tick, and the surface snap is
	/// tested only when the rocket started within 250.
	/// </summary>
	public void RocketGameTick(int _usedThreadCnt, int _curThreadIdx, int _minimumMissionCnt)
	{
		AstroData[] astrosData = this.starData.galaxy.astrosData;
		double deltaTime = 0.016666666666666666;
		float speedScale = Mathf.Max(1f, (float)Math.Pow((double)this.defOrbitRadius / 40000.0 * 4.0, 0.4));
		float speedUp = 7.5f;
		float speedDown = 18f * speedScale;
		float maxSpeed = 2800f * speedScale;
		long gameTick = GameMain.gameTick;
		int start;
		int end;
		if (!WorkerThreadExecutor.CalculateMissionIndex(1, this.rocketCursor - 1, _usedThreadCnt, _curThreadIdx, _minimumMissionCnt, out start, out end))
		{
			return;
		}
		VectorLF3 starPos = this.starData.uPosition;
		for (int i = start; i < end; i++)
		{
			if (this.rocketPool[i].id == i)
			{
				ref DysonRocket rocket = ref this.rocketPool[i];
				if (rocket.node == null)
				{
					this.RemoveDysonRocket(i);
				}
				else
				{
					DysonSphereLayer layer = this.layersIdBased[rocket.node.layerId];
					ref AstroData planet = ref astrosData[rocket.planetId];
					VectorLF3 fromPlanet;
					fromPlanet.x = rocket.uPos.x - planet.uPos.x;
					fromPlanet.y = rocket.uPos.y - planet.uPos.y;
					fromPlanet.z = rocket.uPos.z - planet.uPos.z;
					double planetDist = Math.Sqrt(fromPlanet.x * fromPlanet.x + fromPlanet.y * fromPlanet.y + fromPlanet.z * fromPlanet.z) - (double)planet.uRadius;
					if (rocket.t <= 0f)
					{
						if (planetDist < 200.0)
						{
							float lift = (float)planetDist / 200f;
							if (lift < 0f)
							{
								lift = 0f;
							}
							float liftSpeed = lift * lift * 600f + 15f;
							rocket.uSpeed = rocket.uSpeed * 0.9f + liftSpeed * 0.1f;
							rocket.t = (lift - 1f) * 1.2f;
							if (rocket.t < -1f)
							{
								rocket.t = -1f;
							}
						}
						else
						{
							VectorLF3 enterPos;
							layer.NodeEnterUPos(rocket.node, out enterPos);
							VectorLF3 toTarget;
							toTarget.x = enterPos.x - rocket.uPos.x;
							toTarget.y = enterPos.y - rocket.uPos.y;
							toTarget.z = enterPos.z - rocket.uPos.z;
							double targetDist = Math.Sqrt(toTarget.x * toTarget.x + toTarget.y * toTarget.y + toTarget.z * toTarget.z);
							if (targetDist < 50.0)
							{
								rocket.t = 0.0001f;
							}
							else
							{
								rocket.t = 0f;
							}
							double etaFactor = targetDist / ((double)rocket.uSpeed + 0.1) * 0.382;
							double distRatio = targetDist / (double)maxSpeed;
							float desiredSpeed = (float)((double)rocket.uSpeed * etaFactor) + 150f;
							if (desiredSpeed > maxSpeed)
							{
								desiredSpeed = maxSpeed;
							}
							if (rocket.uSpeed < desiredSpeed - speedUp)
							{
								rocket.uSpeed += speedUp;
							}
							else if (rocket.uSpeed > desiredSpeed + speedDown)
							{
								rocket.uSpeed -= speedDown;
							}
							else
							{
								rocket.uSpeed = desiredSpeed;
							}
							int avoidIndex = -1;
							double avoidProjection = 0.0;
							double avoidDistSqr = 1E+40;
							int systemBase = rocket.planetId / 100 * 100;
							for (int j = systemBase; j < systemBase + 10; j++)
							{
								float radius = astrosData[j].uRadius;
								if (radius >= 1f && j != rocket.planetId)
								{
									// Bodies count for avoidance only within this limit: the star
									// up to the layer radius plus 8000, planets up to their radius
									// plus 6500.
									float avoidLimit = (j == systemBase) ? (layer.orbitRadius + 8000f) : (radius + 6500f);
									VectorLF3 offset;
									offset.x = rocket.uPos.x - astrosData[j].uPos.x;
									offset.y = rocket.uPos.y - astrosData[j].uPos.y;
									offset.z = rocket.uPos.z - astrosData[j].uPos.z;
									double distSqr = offset.x * offset.x + offset.y * offset.y + offset.z * offset.z;
									double approach = -((double)rocket.uVel.x * offset.x + (double)rocket.uVel.y * offset.y + (double)rocket.uVel.z * offset.z);
									if ((approach > 0.0 || distSqr < (double)(radius * radius * 7f)) && distSqr < avoidDistSqr && distSqr < (double)(avoidLimit * avoidLimit))
									{
										avoidProjection = ((approach < 0.0) ? 0.0 : approach);
										avoidIndex = j;
										avoidDistSqr = distSqr;
									}
								}
							}
							VectorLF3 avoidDir = VectorLF3.zero;
							float avoidBoost = 0f;
							if (avoidIndex > 0)
							{
								float avoidRadius = astrosData[avoidIndex].uRadius;
								bool isStar = avoidIndex % 100 == 0;
								if (isStar)
								{
									avoidRadius = layer.orbitRadius - 400f;
								}
								double avoidRange = 1.25;
								VectorLF3 predicted = rocket.uPos + (VectorLF3)rocket.uVel * avoidProjection - astrosData[avoidIndex].uPos;
								double rangeRatio = predicted.magnitude / (double)avoidRadius;
								if (rangeRatio < avoidRange)
								{
									double clearance = Math.Sqrt(avoidDistSqr) - (double)avoidRadius * 0.82;
									if (clearance < 1.0)
									{
										clearance = 1.0;
									}
									double falloff = (rangeRatio - 1.0) / (avoidRange - 1.0);
									if (falloff < 0.0)
									{
										falloff = 0.0;
									}
									falloff = 1.0 - falloff * falloff;
									double strength = (double)(rocket.uSpeed - 6f) / clearance * 2.5 - 0.01;
									if (strength > 1.5)
									{
										strength = 1.5;
									}
									else if (strength < 0.0)
									{
										strength = 0.0;
									}
									strength = strength * strength * falloff;
									avoidBoost = (float)(isStar ? 0.0 : (strength * 0.5));
									avoidDir = predicted.normalized * strength * 2.0;
								}
							}
							// Near a body, the planet or the target, steering runs every tick;
							// otherwise only on ticks where gameTick + i is a multiple of 6,
							// spreading rockets across ticks, and the turn factor is multiplied by
							// 6 to keep the same turn per second.
							int turnInterval = (avoidIndex > 0 || planetDist < 2000.0 || targetDist < 2000.0) ? 1 : 6;
							if (turnInterval == 1 || (gameTick + (long)i) % (long)turnInterval == 0L)
							{
								float turnRate = 1f / (float)distRatio - 0.05f;
								turnRate += avoidBoost;
								float turnLerp = Mathf.Lerp(0.005f, 0.08f, turnRate) * (float)turnInterval;
								rocket.uVel = Vector3.Slerp(rocket.uVel, (Vector3)(toTarget.normalized + avoidDir), turnLerp).normalized;
								Quaternion targetRot;
								if (targetDist < 350.0)
								{
									float blend = ((float)targetDist - 50f) / 300f;
									targetRot = Quaternion.Slerp(layer.NodeURot(rocket.node), Quaternion.LookRotation(rocket.uVel), blend);
								}
								else
								{
									targetRot = Quaternion.LookRotation(rocket.uVel);
								}
								rocket.uRot = Quaternion.Slerp(rocket.uRot, targetRot, 0.2f);
							}
						}
					}
					else
					{
						VectorLF3 slotPos;
						layer.NodeSlotUPos(rocket.node, out slotPos);
						VectorLF3 toSlot;
						toSlot.x = slotPos.x - rocket.uPos.x;
						toSlot.y = slotPos.y - rocket.uPos.y;
						toSlot.z = slotPos.z - rocket.uPos.z;
						double slotDist = Math.Sqrt(toSlot.x * toSlot.x + toSlot.y * toSlot.y + toSlot.z * toSlot.z);
						if (slotDist < 2.0)
						{
							this.ConstructSp(rocket.node);
							this.RemoveDysonRocket(i);
							continue;
						}
						float approachSpeed = (float)(slotDist * 0.75 + 15.0);
						if (approachSpeed > maxSpeed)
						{
							approachSpeed = maxSpeed;
						}
						if (rocket.uSpeed < approachSpeed - speedUp)
						{
							rocket.uSpeed += speedUp;
						}
						else if (rocket.uSpeed > approachSpeed + speedDown)
						{
							rocket.uSpeed -= speedDown;
						}
						else
						{
							rocket.uSpeed = approachSpeed;
						}
						// Docking heading and facing update on alternate ticks, chosen by the
						// parity of gameTick + i, with a 0.15 turn factor.
						if ((gameTick + (long)i) % 2L == 0L)
						{
							rocket.uVel = Vector3.Slerp(rocket.uVel, (Vector3)toSlot.normalized, 0.15f);
							rocket.uRot = Quaternion.Slerp(rocket.uRot, layer.NodeURot(rocket.node), 0.2f);
						}
						rocket.t = (350f - (float)slotDist) / 330f;
						if (rocket.t > 1f)
						{
							rocket.t = 1f;
						}
						else if (rocket.t < 0.0001f)
						{
							rocket.t = 0.0001f;
						}
					}
					VectorLF3 follow = new VectorLF3(0f, 0f, 0f);
					bool followsPlanet = false;
					double planetFollow = 2f - (float)planetDist / 200f;
					if (planetFollow > 1.0)
					{
						planetFollow = 1.0;
					}
					else if (planetFollow < 0.0)
					{
						planetFollow = 0.0;
					}
					if (planetFollow > 0.0)
					{
						VectorLF3 localPos;
						Maths.QInvRotateLF_refout(ref planet.uRot, ref fromPlanet, out localPos);
						VectorLF3 nextPos = Maths.QRotateLF(planet.uRotNext, localPos) + planet.uPosNext;
						Quaternion localRot;
						Maths.QInvMultiply_ref(ref planet.uRot, ref rocket.uRot, out localRot);
						Quaternion nextRot;
						Maths.QMultiply_ref(ref planet.uRotNext, ref localRot, out nextRot);
						planetFollow = (3.0 - planetFollow - planetFollow) * planetFollow * planetFollow;
						follow = (nextPos - rocket.uPos) * planetFollow;
						// At full follow weight the next rotation is taken directly, skipping the
						// Slerp.
						rocket.uRot = ((planetFollow == 1.0) ? nextRot : Quaternion.Slerp(rocket.uRot, nextRot, (float)planetFollow));
						followsPlanet = true;
					}
					if (!followsPlanet)
					{
						VectorLF3 fromStar;
						fromStar.x = rocket.uPos.x - starPos.x;
						fromStar.y = rocket.uPos.y - starPos.y;
						fromStar.z = rocket.uPos.z - starPos.z;
						double shellDist = Math.Abs(Math.Sqrt(fromStar.x * fromStar.x + fromStar.y * fromStar.y + fromStar.z * fromStar.z) - (double)layer.orbitRadius);
						double layerFollow = 1.5 - (float)shellDist / 1800f;
						if (layerFollow > 1.0)
						{
							layerFollow = 1.0;
						}
						else if (layerFollow < 0.0)
						{
							layerFollow = 0.0;
						}
						if (layerFollow > 0.0)
						{
							VectorLF3 localPos;
							Maths.QInvRotateLF_refout(ref layer.currentRotation, ref fromStar, out localPos);
							VectorLF3 nextPos = Maths.QRotateLF(layer.nextRotation, localPos) + starPos;
							Quaternion localRot;
							Maths.QInvMultiply_ref(ref layer.currentRotation, ref rocket.uRot, out localRot);
							Quaternion nextRot;
							Maths.QMultiply_ref(ref layer.nextRotation, ref localRot, out nextRot);
							layerFollow = (3.0 - layerFollow - layerFollow) * layerFollow * layerFollow;
							follow = (nextPos - rocket.uPos) * layerFollow;
							rocket.uRot = ((layerFollow == 1.0) ? nextRot : Quaternion.Slerp(rocket.uRot, nextRot, (float)layerFollow));
						}
					}
					double step = (double)rocket.uSpeed * deltaTime;
					rocket.uPos.x = rocket.uPos.x + (double)rocket.uVel.x * step + follow.x;
					rocket.uPos.y = rocket.uPos.y + (double)rocket.uVel.y * step + follow.y;
					rocket.uPos.z = rocket.uPos.z + (double)rocket.uVel.z * step + follow.z;
					if (planetDist < 250.0)
					{
						VectorLF3 toPlanet;
						toPlanet.x = planet.uPos.x - rocket.uPos.x;
						toPlanet.y = planet.uPos.y - rocket.uPos.y;
						toPlanet.z = planet.uPos.z - rocket.uPos.z;
						planetDist = Math.Sqrt(toPlanet.x * toPlanet.x + toPlanet.y * toPlanet.y + toPlanet.z * toPlanet.z) - (double)planet.uRadius;
						if (planetDist < 180.0)
						{
							rocket.uPos = planet.uPos + Maths.QRotateLF(planet.uRot, (VectorLF3)rocket.launch * ((double)planet.uRadius + planetDist));
							rocket.uRot = planet.uRot * Quaternion.LookRotation(rocket.launch);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes format version 3 in a fixed order that Import reads back: seed, swarm, marker 1212,
	/// layer count and slot count with each slot's id or 0 followed by its layer, rocket pool state
	/// and recycle stack, auto nodes as layer and node ids, node-render pool state, then the four
	/// render masks.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(3);
		w.Write(this.randSeed);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonSwarm);
		this.swarm.Export(w);
		w.Write(1212);
		PerformanceMonitor.EndData(ESaveDataEntry.DysonSwarm);
		w.Write(this.layerCount);
		int length = this.layersIdBased.Length;
		w.Write(length);
		for (int i = 1; i < length; i++)
		{
			if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
			{
				w.Write(i);
				this.layersIdBased[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonRocket);
		w.Write(this.rocketCapacity);
		w.Write(this.rocketCursor);
		w.Write(this.rocketRecycleCursor);
		for (int j = 1; j < this.rocketCursor; j++)
		{
			this.rocketPool[j].Export(w);
		}
		for (int k = 0; k < this.rocketRecycleCursor; k++)
		{
			w.Write(this.rocketRecycle[k]);
		}
		w.Write(this.autoNodeCount);
		length = this.autoNodes.Length;
		w.Write(length);
		for (int l = 0; l < length; l++)
		{
			if (this.autoNodes[l] != null)
			{
				w.Write(1);
				w.Write(this.autoNodes[l].layerId);
				w.Write(this.autoNodes[l].id);
			}
			else
			{
				w.Write(0);
			}
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonRocket);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonNode);
		w.Write(this.nrdCapacity);
		w.Write(this.nrdCursor);
		w.Write(this.nrdRecycleCursor);
		for (int m = 1; m < this.nrdCursor; m++)
		{
			this.nrdPool[m].Export(w);
		}
		for (int n = 0; n < this.nrdRecycleCursor; n++)
		{
			w.Write(this.nrdRecycle[n]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonNode);
		w.Write(this.inEditorRenderMaskL);
		w.Write(this.inEditorRenderMaskS);
		w.Write(this.inGameRenderMaskL);
		w.Write(this.inGameRenderMaskS);
	}

	/// <summary>
	/// Version 0 means nothing was saved and builds a fresh sphere. Init must already have run. The
	/// marker after the swarm detects a misread, and each layer is parked in layersSorted[i - 1]
	/// until LayerSort orders the array by radius.
	/// </summary>
	public void Import(BinaryReader r)
	{
		int version = r.ReadInt32();
		if (version == 0)
		{
			this.ResetNew();
			return;
		}
		this.randSeed = r.ReadInt32();
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonSwarm);
		this.swarm.Import(r);
		if (r.ReadInt32() != 1212)
		{
			throw new Exception("dyson swarm reading failed!");
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonSwarm);
		this.layerCount = r.ReadInt32();
		int length = r.ReadInt32();
		for (int i = 1; i < length; i++)
		{
			int layerId = r.ReadInt32();
			if (layerId != 0)
			{
				Assert.True(i == layerId);
				if (i != layerId)
				{
					throw new Exception("dyson layerId doesn't match! (1)");
				}
				DysonSphereLayer dysonSphereLayer = new DysonSphereLayer(this);
				dysonSphereLayer.Init();
				if (i < this.layersIdBased.Length)
				{
					this.layersIdBased[i] = dysonSphereLayer;
					this.layersSorted[i - 1] = dysonSphereLayer;
				}
				dysonSphereLayer.Import(r);
				Assert.True(i == dysonSphereLayer.id);
				if (i != dysonSphereLayer.id)
				{
					throw new Exception("dyson layerId doesn't match! (2)");
				}
			}
		}
		this.LayerSort();
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonRocket);
		// SetRocketCapacity empties the recycle array, so the saved stack is read after it.
		int capacity = r.ReadInt32();
		this.SetRocketCapacity(capacity);
		this.rocketCursor = r.ReadInt32();
		this.rocketRecycleCursor = r.ReadInt32();
		for (int j = 1; j < this.rocketCursor; j++)
		{
			this.rocketPool[j].Import(r, this);
		}
		for (int k = 0; k < this.rocketRecycleCursor; k++)
		{
			this.rocketRecycle[k] = r.ReadInt32();
		}
		// Auto nodes are resolved by id through FindNode, so layers must be loaded first;
		// ArrangeAutoNodes then recounts from what was found, replacing the stored count.
		this.autoNodeCount = r.ReadInt32();
		length = r.ReadInt32();
		for (int l = 0; l < length; l++)
		{
			if (r.ReadInt32() > 0)
			{
				int nodeLayerId = r.ReadInt32();
				int nodeId = r.ReadInt32();
				if (l < this.autoNodes.Length)
				{
					this.autoNodes[l] = this.FindNode(nodeLayerId, nodeId);
				}
			}
		}
		this.ArrangeAutoNodes();
		PerformanceMonitor.EndData(ESaveDataEntry.DysonRocket);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonNode);
		if (version >= 2)
		{
			capacity = r.ReadInt32();
			this.SetNrdCapacity(capacity);
			this.nrdCursor = r.ReadInt32();
			this.nrdRecycleCursor = r.ReadInt32();
			for (int m = 1; m < this.nrdCursor; m++)
			{
				this.nrdPool[m].Import(r);
			}
			for (int n = 0; n < this.nrdRecycleCursor; n++)
			{
				this.nrdRecycle[n] = r.ReadInt32();
			}
			this.nrdBuffer.SetData(this.nrdPool);
		}
		else
		{
			this.SetNrdCapacity(128);
			for (int p = 0; p < 10; p++)
			{
				DysonSphereLayer layer = this.layersIdBased[p];
				if (layer != null)
				{
					for (int q = 1; q < layer.nodeCursor; q++)
					{
						if (layer.nodePool[q] != null && layer.nodePool[q].id == q)
						{
							this.AddDysonNodeRData(layer.nodePool[q], false);
						}
					}
				}
			}
			this.nrdBuffer.SetData(this.nrdPool);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonNode);
		// An empty auto-build list gets up to four random picks.
		if (this.autoNodeCount == 0)
		{
			this.PickAutoNode();
			this.PickAutoNode();
			this.PickAutoNode();
			this.PickAutoNode();
		}
		// Older saves keep the -1 masks set in Init.
		if (version >= 3)
		{
			this.inEditorRenderMaskL = r.ReadInt32();
			this.inEditorRenderMaskS = r.ReadInt32();
			this.inGameRenderMaskL = r.ReadInt32();
			this.inGameRenderMaskS = r.ReadInt32();
		}
	}

	/// <summary>
	/// Skipped when sceneIndex is 2 or while the starmap changes to the galaxy view. Node colors
	/// are copied into the render records as hue, saturation, value and alpha before upload;
	/// records with layer id 0 or whose node no longer exists keep their old color.
	/// </summary>
	public void DrawModel()
	{
		if (GameCamera.sceneIndex == 2)
		{
			return;
		}
		if (DysonSphere.renderPlace == ERenderPlace.Starmap && UIStarmap.isChangingToMilkyWay)
		{
			return;
		}
		for (int i = 1; i < this.nrdCursor; i++)
		{
			int layerId = this.nrdPool[i].layerId;
			if (layerId != 0)
			{
				DysonNode dysonNode = this.FindNode(layerId, this.nrdPool[i].id);
				if (dysonNode != null)
				{
					Color color = dysonNode.color;
					float h;
					float s;
					float v;
					Color.RGBToHSV(color, out h, out s, out v);
					this.nrdPool[i].color = new Vector4(h, s, v, color.a);
				}
			}
		}
		this.nrdBuffer.SetData(this.nrdPool);
		Shader.SetGlobalInt("_Global_DS_RenderPlace", (int)DysonSphere.renderPlace);
		Shader.SetGlobalInt("_Global_DS_EditorMaskL", this.inEditorRenderMaskL);
		Shader.SetGlobalInt("_Global_DS_GameMaskL", this.inGameRenderMaskL);
		Shader.SetGlobalInt("_Global_DS_HideFarSide", UIDysonEditor.hideFarSide ? 1 : 0);
		// The swarm is drawn here only for render places up to DysonEditor in enum order; layer
		// models and rockets are drawn in every place.
		if (DysonSphere.renderPlace <= ERenderPlace.DysonEditor)
		{
			this.swarm.DrawModel(DysonSphere.renderPlace, this.inEditorRenderMaskS, this.inGameRenderMaskS);
		}
		this.modelRenderer.DrawModels(DysonSphere.renderPlace, this.inEditorRenderMaskL, this.inGameRenderMaskL);
		this.rocketRenderer.Update(DysonSphere.renderPlace);
		this.rocketRenderer.Draw(DysonSphere.renderPlace);
	}

	/// <summary>
	/// Same skip conditions as DrawModel; sets the swarm's S-mask shader globals and lets the swarm
	/// draw its post pass.
	/// </summary>
	public void DrawPost()
	{
		if (GameCamera.sceneIndex == 2)
		{
			return;
		}
		if (DysonSphere.renderPlace == ERenderPlace.Starmap && UIStarmap.isChangingToMilkyWay)
		{
			return;
		}
		Shader.SetGlobalInt("_Global_DS_RenderPlace", (int)DysonSphere.renderPlace);
		Shader.SetGlobalInt("_Global_DS_EditorMaskS", this.inEditorRenderMaskS);
		Shader.SetGlobalInt("_Global_DS_GameMaskS", this.inGameRenderMaskS);
		Shader.SetGlobalInt("_Global_DS_HideFarSide", UIDysonEditor.hideFarSide ? 1 : 0);
		this.swarm.DrawPost(DysonSphere.renderPlace);
	}
}
