using System.Collections.Generic;
using UnityEngine;

// Builds planets on request: a planet's surface (raw data from its algorithm) and then its factory
// with physics, audio and model. Requests queue up and are worked off in the next Update, one
// whole planet at a time, so a caller may subscribe to the planet's events right after asking.
public class PlanetModelingManager : MonoBehaviour
{
	public static VegeProto[] vegeProtos;

	public static Vector4[] vegeScaleRanges;

	public static int[] vegeHps;

	public static VeinProto[] veinProtos;

	public static int[] veinModelIndexs;

	public static int[] veinModelCounts;

	public static int[] veinProducts;

	public static Camera heightmapCamera;

	// The factory load stops after this stage (for testing the loading stages); 0 means no limit.
	public static int Debug_LoadingPlanetFactoryMain_MaxStage;

	private static PlanetModelingManager instance;

	private static Queue<PlanetData> planetQueue = new Queue<PlanetData>();

	private static Queue<PlanetData> factoryQueue = new Queue<PlanetData>();

	// Vegetable and vein tables indexed by proto id, read by the planet algorithms.
	public static void PrepareWorks()
	{
		VegeProto[] veges = LDB.veges.dataArray;
		int vegeLength = 1;
		for (int i = 0; i < veges.Length; i++)
		{
			vegeLength = Mathf.Max(vegeLength, veges[i].ID + 1);
		}
		PlanetModelingManager.vegeProtos = new VegeProto[vegeLength];
		PlanetModelingManager.vegeScaleRanges = new Vector4[vegeLength];
		PlanetModelingManager.vegeHps = new int[vegeLength];
		for (int i = 0; i < veges.Length; i++)
		{
			int id = veges[i].ID;
			PlanetModelingManager.vegeProtos[id] = veges[i];
			PlanetModelingManager.vegeScaleRanges[id] = veges[i].ScaleRange;
			PlanetModelingManager.vegeHps[id] = veges[i].HpMax;
		}
		VeinProto[] veins = LDB.veins.dataArray;
		// Vein generation indexes these by vein type up to 14, so they hold at least 15 slots.
		int veinLength = 15;
		for (int i = 0; i < veins.Length; i++)
		{
			veinLength = Mathf.Max(veinLength, veins[i].ID + 1);
		}
		PlanetModelingManager.veinProtos = new VeinProto[veinLength];
		PlanetModelingManager.veinModelIndexs = new int[veinLength];
		PlanetModelingManager.veinModelCounts = new int[veinLength];
		PlanetModelingManager.veinProducts = new int[veinLength];
		for (int i = 0; i < veins.Length; i++)
		{
			int id = veins[i].ID;
			PlanetModelingManager.veinProtos[id] = veins[i];
			PlanetModelingManager.veinModelIndexs[id] = veins[i].ModelIndex;
			PlanetModelingManager.veinModelCounts[id] = veins[i].ModelCount;
			PlanetModelingManager.veinProducts[id] = veins[i].MiningItem;
		}
	}

	// The algorithm of the planet's theme, ready to work on that planet.
	public static PlanetAlgorithm Algorithm(PlanetData planet)
	{
		if (PlanetModelingManager.veinProtos == null)
		{
			PlanetModelingManager.PrepareWorks();
		}
		PlanetAlgorithm algorithm;
		switch (planet.algoId)
		{
		case 2:
			algorithm = new PlanetAlgorithm2();
			break;
		case 3:
			algorithm = new PlanetAlgorithm3();
			break;
		case 6:
			algorithm = new PlanetAlgorithm6();
			break;
		case 9:
			algorithm = new PlanetAlgorithm9();
			break;
		case 11:
			algorithm = new PlanetAlgorithm11();
			break;
		case 14:
			algorithm = new PlanetAlgorithm14();
			break;
		default:
			algorithm = new PlanetAlgorithm();
			break;
		}
		algorithm.Reset(planet);
		return algorithm;
	}

	private static void EnsureInstance()
	{
		if (PlanetModelingManager.instance == null)
		{
			GameObject gameObject = new GameObject("Planet Modeling Manager");
			PlanetModelingManager.instance = gameObject.AddComponent<PlanetModelingManager>();
			// The camera that renders the local planet's heightmap on request; it never renders by itself.
			GameObject cameraObject = new GameObject("Heightmap Camera");
			cameraObject.transform.SetParent(gameObject.transform, false);
			PlanetModelingManager.heightmapCamera = cameraObject.AddComponent<Camera>();
			PlanetModelingManager.heightmapCamera.enabled = false;
		}
	}

	public static void RequestLoadPlanet(PlanetData planet)
	{
		PlanetModelingManager.EnsureInstance();
		PlanetModelingManager.planetQueue.Enqueue(planet);
	}

	public static void RequestLoadFactory(PlanetData planet)
	{
		PlanetModelingManager.EnsureInstance();
		PlanetModelingManager.factoryQueue.Enqueue(planet);
	}

	private void Update()
	{
		while (PlanetModelingManager.planetQueue.Count > 0)
		{
			PlanetModelingManager.ModelingPlanet(PlanetModelingManager.planetQueue.Dequeue());
		}
		// A factory held back by a stage limit is queued again, for the next Update.
		int count = PlanetModelingManager.factoryQueue.Count;
		for (int i = 0; i < count; i++)
		{
			PlanetModelingManager.LoadingFactory(PlanetModelingManager.factoryQueue.Dequeue());
		}
	}

	private void OnDestroy()
	{
		if (PlanetModelingManager.instance == this)
		{
			PlanetModelingManager.instance = null;
		}
	}

	private static void ModelingPlanet(PlanetData planet)
	{
		if (!planet.wanted || planet.loaded)
		{
			planet.loading = false;
			return;
		}
		if (planet.data == null)
		{
			planet.GenerateRawData(false);
		}
		// The planet's look comes from its theme, the style picking one of its variations; each
		// planet gets its own copies, since the simulators set per-planet values on them.
		if (planet.terrainMaterial == null)
		{
			ThemeProto theme = LDB.themes.Select(planet.theme);
			planet.terrainMaterial = Object.Instantiate(theme.terrainMat[planet.style % theme.terrainMat.Length]);
			planet.oceanMaterial = Object.Instantiate(theme.oceanMat[planet.style % theme.oceanMat.Length]);
			planet.atmosMaterial = Object.Instantiate(theme.atmosMat[planet.style % theme.atmosMat.Length]);
			planet.atmosMaterialLate = Object.Instantiate(planet.atmosMaterial);
			planet.nephogramMaterial = Object.Instantiate(theme.nephogramMat[planet.style % theme.nephogramMat.Length]);
			planet.cloudMaterial = Object.Instantiate(theme.cloudMat[planet.style % theme.cloudMat.Length]);
			planet.minimapMaterial = Object.Instantiate(theme.minimapMat[planet.style % theme.minimapMat.Length]);
			planet.ambientDesc = Resources.Load<AmbientDesc>(theme.MaterialPath + "ambient");
		}
		if (planet.gameObject == null)
		{
			planet.gameObject = new GameObject(planet.displayName);
			planet.bodyObject = new GameObject("Planet Body");
			planet.bodyObject.transform.SetParent(planet.gameObject.transform, false);
			// The body: its surface in the terrain material, the reform overlay above it, and the
			// sphere collider that stands for the planet while it is not the local one.
			GameObject surface = new GameObject("Surface");
			surface.transform.SetParent(planet.bodyObject.transform, false);
			surface.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			MeshRenderer surfaceRenderer = surface.AddComponent<MeshRenderer>();
			surfaceRenderer.sharedMaterial = planet.terrainMaterial;
			// The ground that rays meet where the player sees it: the surface at its heights, a vertex
			// each cell, in tiles of 128 x 128 cells, each a mesh collider facing outward.
			bool simulated = GameMain.universeSimulator != null && planet.star == GameMain.localStar;
			List<Collider> surfaceColliders = new List<Collider>();
			PlanetRawData raw = planet.data;
			for (int y0 = 0; simulated && planet.type != EPlanetType.Gas && y0 + 1 < raw.stride; y0 += 128)
			{
				for (int x0 = 0; x0 + 1 < raw.stride; x0 += 128)
				{
					int w = Mathf.Min(129, raw.stride - x0);
					Vector3[] verts = PlanetModelingManager.GroundVertices(raw, x0, y0);
					int[] tris = new int[(w - 1) * (verts.Length / w - 1) * 6];
					int t = 0;
					for (int k = 0; k < verts.Length - w; k++)
					{
						if (k % w == w - 1)
						{
							continue;
						}
						bool outward = Vector3.Dot(Vector3.Cross(verts[k + w] - verts[k], verts[k + 1] - verts[k]), verts[k]) > 0f;
						int b = outward ? k + w : k + 1;
						int c = outward ? k + 1 : k + w;
						tris[t++] = k;
						tris[t++] = b;
						tris[t++] = c;
						tris[t++] = c;
						tris[t++] = b;
						tris[t++] = k + w + 1;
					}
					Mesh mesh = new Mesh();
					mesh.vertices = verts;
					mesh.triangles = tris;
					GameObject tile = new GameObject("Ground");
					tile.transform.SetParent(surface.transform, false);
					MeshCollider tileCollider = tile.AddComponent<MeshCollider>();
					tileCollider.sharedMesh = mesh;
					surfaceColliders.Add(tileCollider);
				}
			}
			GameObject reform = new GameObject("Reform");
			reform.transform.SetParent(planet.bodyObject.transform, false);
			reform.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			MeshRenderer reformRenderer = reform.AddComponent<MeshRenderer>();
			SphereCollider sphereCollider = planet.bodyObject.AddComponent<SphereCollider>();
			sphereCollider.radius = planet.realRadius;
			// The sea at its level, a trigger that rays of the water layer meet.
			SphereCollider oceanCollider = null;
			if (simulated && planet.waterItemId != 0)
			{
				oceanCollider = new GameObject("Ocean").AddComponent<SphereCollider>();
				oceanCollider.transform.SetParent(planet.gameObject.transform, false);
				oceanCollider.radius = planet.realRadius + planet.waterHeight;
				oceanCollider.isTrigger = true;
			}
			if (simulated)
			{
				PlanetSimulator simulator = planet.gameObject.AddComponent<PlanetSimulator>();
				simulator.surfaceRenderer = new Renderer[] { surfaceRenderer };
				simulator.surfaceCollider = surfaceColliders.ToArray();
				simulator.reformRenderer = reformRenderer;
				simulator.sphereCollider = sphereCollider;
				simulator.oceanCollider = oceanCollider;
				GameMain.universeSimulator.SetPlanetSimulator(simulator, planet);
			}
		}
		planet.NotifyLoaded();
	}

	// The vertices of the ground tile whose first cell is (x0, y0): each cell's direction at its
	// height as changed by the factory.
	private static Vector3[] GroundVertices(PlanetRawData raw, int x0, int y0)
	{
		int w = Mathf.Min(129, raw.stride - x0);
		int h = Mathf.Min(129, raw.stride - y0);
		Vector3[] verts = new Vector3[w * h];
		for (int k = 0; k < verts.Length; k++)
		{
			Vector3 dir = raw.vertices[(y0 + k / w) * raw.stride + x0 + k % w];
			verts[k] = dir * raw.QueryModifiedHeight(dir);
		}
		return verts;
	}

	// Lays the ground tiles over the rows row0 to row1 anew, at the surface's present heights.
	public static void UpdateGround(PlanetData planet, int row0, int row1)
	{
		PlanetSimulator simulator = (planet.gameObject != null) ? planet.gameObject.GetComponent<PlanetSimulator>() : null;
		if (simulator == null || simulator.surfaceCollider == null)
		{
			return;
		}
		PlanetRawData raw = planet.data;
		int columns = (raw.stride + 126) / 128;
		for (int i = 0; i < simulator.surfaceCollider.Length; i++)
		{
			int x0 = i % columns * 128;
			int y0 = i / columns * 128;
			if (y0 <= row1 && y0 + 128 >= row0)
			{
				(simulator.surfaceCollider[i] as MeshCollider).sharedMesh.vertices = PlanetModelingManager.GroundVertices(raw, x0, y0);
			}
		}
	}

	private static void LoadingFactory(PlanetData planet)
	{
		if (!planet.factoryLoading)
		{
			return;
		}
		int maxStage = (PlanetModelingManager.Debug_LoadingPlanetFactoryMain_MaxStage > 0) ? PlanetModelingManager.Debug_LoadingPlanetFactoryMain_MaxStage : 5;
		if (planet.factingCompletedStage < 1 && maxStage >= 1)
		{
			GameMain.data.GetOrCreateFactory(planet);
			if (planet.aux == null)
			{
				planet.aux = new PlanetAuxData(planet);
			}
			planet.factingCompletedStage = 1;
		}
		if (planet.factingCompletedStage < 2 && maxStage >= 2)
		{
			planet.physics = new PlanetPhysics(planet);
			planet.physics.Init();
			planet.audio = new PlanetAudio(planet);
			planet.audio.Init();
			planet.factingCompletedStage = 2;
		}
		if (planet.factingCompletedStage < 3 && maxStage >= 3)
		{
			planet.factoryModel = planet.gameObject.AddComponent<FactoryModel>();
			planet.factoryModel.planet = planet;
			planet.factoryModel.Init();
			planet.factoryAudio = planet.gameObject.AddComponent<FactoryAudio>();
			planet.factoryAudio.planet = planet;
			planet.factoryAudio.Init();
			planet.factingCompletedStage = 3;
		}
		if (planet.factingCompletedStage < 4 && maxStage >= 4)
		{
			PlanetFactory factory = planet.factory;
			for (int i = 1; i < factory.entityCursor; i++)
			{
				if (factory.entityPool[i].id == i)
				{
					factory.CreateEntityDisplayComponents(i);
				}
			}
			for (int i = 1; i < factory.prebuildCursor; i++)
			{
				if (factory.prebuildPool[i].id == i)
				{
					factory.CreatePrebuildDisplayComponents(i);
				}
			}
			for (int i = 1; i < factory.craftCursor; i++)
			{
				if (factory.craftPool[i].id == i)
				{
					factory.CreateCraftDisplayComponents(i);
				}
			}
			for (int i = 1; i < factory.enemyCursor; i++)
			{
				if (factory.enemyPool[i].id == i)
				{
					factory.CreateEnemyDisplayComponents(i);
				}
			}
			// Plants and veins get their models and colliders, as a planted vein does; the colliders are what
			// miners and the build tools find them by.
			for (int i = 1; i < factory.vegeCursor; i++)
			{
				ref VegeData vege = ref factory.vegePool[i];
				VegeProto vegeProto = (vege.id == i) ? LDB.veges.Select(vege.protoId) : null;
				if (vegeProto == null)
				{
					continue;
				}
				vege.modelId = GameMain.gpuiManager.AddModel(vege.modelIndex, i, vege.pos, vege.rot, false);
				ColliderData[] colliders = vegeProto.prefabDesc.colliders;
				for (int j = 0; colliders != null && j < colliders.Length; j++)
				{
					vege.colliderId = planet.physics.AddColliderData(colliders[j].BindToObject(i, vege.colliderId, EObjectType.Vegetable, vege.pos, vege.rot, vege.scl));
				}
			}
			for (int i = 1; i < factory.veinCursor; i++)
			{
				ref VeinData vein = ref factory.veinPool[i];
				VeinProto veinProto = (vein.id == i) ? LDB.veins.Select((int)vein.type) : null;
				if (veinProto == null)
				{
					continue;
				}
				Quaternion rot = Quaternion.FromToRotation(Vector3.up, vein.pos.normalized);
				vein.modelId = GameMain.gpuiManager.AddModel(vein.modelIndex, i, vein.pos, rot, false);
				ColliderData[] colliders = veinProto.prefabDesc.colliders;
				for (int j = 0; colliders != null && j < colliders.Length; j++)
				{
					vein.colliderId = planet.physics.AddColliderData(colliders[j].BindToObject(i, vein.colliderId, EObjectType.Vein, vein.pos, rot));
				}
			}
			// The power and defense renderers take the factory as it stands; later changes
			// refresh them as they happen.
			planet.factoryModel.RefreshPowerNodes();
			planet.factoryModel.RefreshPowerConsumers();
			planet.factoryModel.RefreshTurrets();
			planet.factingCompletedStage = 4;
		}
		if (planet.factingCompletedStage < 5 && maxStage >= 5)
		{
			planet.factingCompletedStage = 5;
			planet.NotifyFactoryLoaded();
		}
		else
		{
			// A stage limit holds the load here; it goes on once the limit is lifted.
			PlanetModelingManager.factoryQueue.Enqueue(planet);
		}
	}
}
