using System;
using System.Collections.Generic;
using UnityEngine;

// A planet of the generated galaxy: its orbit, rotation and climate, its surface (raw data) once
// loaded, and its factory once that is loaded. The id is the star's id * 100 plus its index + 1,
// and is also its astro id.
public class PlanetData
{
	public GalaxyData galaxy;

	public StarData star;

	public int id;

	public int index;

	public int seed;

	// 0 when the planet orbits its star, else the orbit index (number) of the planet it circles.
	public int orbitAround;

	public int number;

	public PlanetData orbitAroundPlanet;

	public string name;

	public string overrideName;

	public float orbitRadius;

	public float orbitInclination;

	public float orbitLongitude;

	public double orbitalPeriod;

	public float orbitPhase;

	public float obliquity;

	public double rotationPeriod;

	public float rotationPhase;

	public float radius;

	public float scale;

	public int precision;

	public int segment;

	public float sunDistance;

	public float luminosity;

	public float windStrength;

	public float ionHeight;

	public float atmosphereHeight;

	public float waterHeight;

	public int waterItemId;

	public int iceFlag;

	public bool levelized;

	public EPlanetType type;

	public EPlanetSingularity singularity;

	public int theme;

	public int algoId;

	public int style;

	public double mod_x;

	public double mod_y;

	public int[] gasItems;

	public float[] gasSpeeds;

	public double gasTotalHeat;

	public float landPercent;

	public bool landPercentDirty;

	public Vector3 birthPoint;

	public Vector3 birthResourcePoint0;

	public Vector3 birthResourcePoint1;

	public Vector3 veinBiasVector;

	public Quaternion runtimeOrbitRotation;

	public float runtimeOrbitPhase;

	public Quaternion runtimeSystemRotation;

	public Quaternion runtimeRotation;

	public Quaternion runtimeRotationNext;

	// Position relative to the star.
	public Vector3 runtimePosition;

	public VectorLF3 uPosition;

	public VectorLF3 uPositionNext;

	public Vector3 runtimeLocalSunDirection;

	public PlanetRawData data;

	public PlanetAuxData aux;

	public PlanetPhysics physics;

	public PlanetAudio audio;

	private PlanetFactory _factory;

	public int factoryIndex = -1;

	public FactoryModel factoryModel;

	public FactoryAudio factoryAudio;

	// One flag per mesh chunk of the surface, set when a chunk's heights were modified.
	public bool[] dirtyFlags;

	public bool wanted;

	public bool loading;

	public bool loaded;

	public bool factoryLoading;

	public bool factoryLoaded;

	// How far the factory load has gone: 0 not started, up to 5 when every part is ready.
	public int factingCompletedStage;

	public bool calculating;

	public bool calculated;

	public GameObject gameObject;

	public GameObject bodyObject;

	public Material terrainMaterial;

	public Material oceanMaterial;

	public Material atmosMaterial;

	public Material atmosMaterialLate;

	public Material nephogramMaterial;

	public Material cloudMaterial;

	public Material minimapMaterial;

	public Material reformMaterial0;

	public Material reformMaterial1;

	public RenderTexture heightmap;

	public AmbientDesc ambientDesc;

	public Color groundScreenColor;

	public AudioClip ambientSfx;

	public float ambientSfxVolume;

	public event Action<PlanetData> onLoaded;

	public event Action<PlanetData> onFactoryLoaded;

	public event Action<PlanetData> onDisplayNameChange;

	public const int kDirtyChunkCount = 64;

	// Kept in the galaxy's astrosFactory table as well, under the planet's astro id.
	public PlanetFactory factory
	{
		get
		{
			return this._factory;
		}
		set
		{
			this._factory = value;
			if (this.galaxy != null && this.galaxy.astrosFactory != null)
			{
				this.galaxy.astrosFactory[this.id] = value;
			}
		}
	}

	public int astroId
	{
		get
		{
			return this.id;
		}
	}

	public float realRadius
	{
		get
		{
			return this.radius * this.scale;
		}
	}

	public string displayName
	{
		get
		{
			if (!string.IsNullOrEmpty(this.overrideName))
			{
				return this.overrideName;
			}
			return this.name;
		}
	}

	public string typeString
	{
		get
		{
			ThemeProto themeProto = LDB.themes.Select(this.theme);
			return (themeProto != null) ? themeProto.name : "";
		}
	}

	public string singularityString
	{
		get
		{
			string text = "";
			if ((this.singularity & EPlanetSingularity.TidalLocked) != EPlanetSingularity.None)
			{
				text += "潮汐锁定永昼永夜".Translate();
			}
			return text;
		}
	}

	public string briefString
	{
		get
		{
			ThemeProto themeProto = LDB.themes.Select(this.theme);
			return (themeProto != null && themeProto.BriefIntroduction != null) ? themeProto.BriefIntroduction.Translate() : "";
		}
	}

	public void NotifyOnDisplayNameChange()
	{
		if (this.onDisplayNameChange != null)
		{
			this.onDisplayNameChange(this);
		}
		if (this.galaxy != null)
		{
			this.galaxy.NotifyAstroNameChange();
		}
	}

	// Sets the runtime orbit, rotation and universe position for the given game time in seconds.
	// An orbited planet must be updated first.
	public void UpdateRuntimePose(double time)
	{
		float rotationPhase;
		this.PoseAt(time, out this.runtimeOrbitPhase, out rotationPhase, out this.runtimeOrbitRotation, out this.runtimeSystemRotation, out this.runtimePosition, out this.runtimeRotation);
		float phaseNext;
		float rotationPhaseNext;
		Quaternion orbitRotationNext;
		Quaternion systemRotationNext;
		Vector3 positionNext;
		this.PoseAt(time + 1.0 / 60.0, out phaseNext, out rotationPhaseNext, out orbitRotationNext, out systemRotationNext, out positionNext, out this.runtimeRotationNext);
		VectorLF3 starPos = this.star.uPosition;
		this.uPosition = new VectorLF3(starPos.x + this.runtimePosition.x, starPos.y + this.runtimePosition.y, starPos.z + this.runtimePosition.z);
		this.uPositionNext = new VectorLF3(starPos.x + positionNext.x, starPos.y + positionNext.y, starPos.z + positionNext.z);
		this.runtimeLocalSunDirection = Maths.QInvRotate(this.runtimeRotation, -this.runtimePosition);
	}

	private Vector3 PositionAt(double time)
	{
		float phase;
		float rotationPhase;
		Quaternion orbitRotation;
		Quaternion systemRotation;
		Vector3 position;
		Quaternion rotation;
		this.PoseAt(time, out phase, out rotationPhase, out orbitRotation, out systemRotation, out position, out rotation);
		return position;
	}

	private void PoseAt(double time, out float phase, out float rotationPhase, out Quaternion orbitRotation, out Quaternion systemRotation, out Vector3 position, out Quaternion rotation)
	{
		double p = this.orbitPhase / 360.0 + time / this.orbitalPeriod;
		p -= Math.Floor(p);
		phase = (float)(p * 360.0);
		double r = this.rotationPhase / 360.0 + time / this.rotationPeriod;
		r -= Math.Floor(r);
		rotationPhase = (float)(r * 360.0);
		orbitRotation = Quaternion.AngleAxis(this.orbitLongitude, Vector3.up) * Quaternion.AngleAxis(this.orbitInclination, Vector3.forward);
		if (this.orbitAroundPlanet != null)
		{
			orbitRotation = this.orbitAroundPlanet.runtimeOrbitRotation * orbitRotation;
		}
		double a = p * Math.PI * 2.0;
		float dist = this.orbitRadius * 40000f;
		position = orbitRotation * new Vector3((float)Math.Cos(a) * dist, 0f, (float)Math.Sin(a) * dist);
		if (this.orbitAroundPlanet != null)
		{
			position += this.orbitAroundPlanet.PositionAt(time);
		}
		systemRotation = orbitRotation * Quaternion.AngleAxis(this.obliquity, Vector3.forward);
		rotation = systemRotation * Quaternion.AngleAxis(rotationPhase, Vector3.down);
	}

	// Universe velocity (per second) of a point fixed on the surface at lpos, at the given time.
	public VectorLF3 GetUniversalVelocityAtLocalPoint(double time, Vector3 lpos)
	{
		double dt = 1.0 / 60.0;
		Vector3 p0 = this.PositionAt(time);
		Vector3 p1 = this.PositionAt(time + dt);
		float phase;
		float rotationPhase;
		Quaternion orbitRotation;
		Quaternion systemRotation;
		Vector3 position;
		Quaternion rot0;
		Quaternion rot1;
		this.PoseAt(time, out phase, out rotationPhase, out orbitRotation, out systemRotation, out position, out rot0);
		this.PoseAt(time + dt, out phase, out rotationPhase, out orbitRotation, out systemRotation, out position, out rot1);
		Vector3 w0 = p0 + rot0 * lpos;
		Vector3 w1 = p1 + rot1 * lpos;
		return new VectorLF3((w1.x - w0.x) / dt, (w1.y - w0.y) / dt, (w1.z - w0.z) / dt);
	}

	// The local situation of a surface point at a time: season (1 summer or 0 equinox, -1 winter
	// hemisphere), whether it is tropical or polar, its latitude and longitude in degrees,
	// whether the sun is up (1) or down (-1), and the seconds until that changes (1000000 when it
	// does not change within a day).
	public void GetLocalGeography(Vector3 localPos, double time, out int season, out bool tropical, out bool polar, out float latitude, out float longitude, out int dayState, out float secondsToChange)
	{
		Vector3 n = localPos.normalized;
		Vector3 sun = this.LocalSunDirectionAt(time);
		float declination = Mathf.Asin(Mathf.Clamp(sun.y, -1f, 1f));
		float lat = Mathf.Asin(Mathf.Clamp(n.y, -1f, 1f));
		latitude = lat * Mathf.Rad2Deg;
		longitude = Mathf.Atan2(n.x, -n.z) * Mathf.Rad2Deg;
		season = (lat * declination > 0f) ? 1 : ((lat * declination < 0f) ? -1 : 0);
		tropical = Mathf.Abs(lat) <= Mathf.Abs(declination);
		polar = Mathf.Abs(lat) >= Mathf.PI * 0.5f - Mathf.Abs(declination);
		dayState = (Vector3.Dot(n, sun) >= 0f) ? 1 : -1;
		secondsToChange = 1000000f;
		double period = Math.Abs(this.rotationPeriod);
		double step = period / 720.0;
		for (int i = 1; i <= 720; i++)
		{
			double t = time + step * i;
			int state = (Vector3.Dot(n, this.LocalSunDirectionAt(t)) >= 0f) ? 1 : -1;
			if (state != dayState)
			{
				secondsToChange = (float)(step * i);
				break;
			}
		}
	}

	private Vector3 LocalSunDirectionAt(double time)
	{
		float phase;
		float rotationPhase;
		Quaternion orbitRotation;
		Quaternion systemRotation;
		Vector3 position;
		Quaternion rotation;
		this.PoseAt(time, out phase, out rotationPhase, out orbitRotation, out systemRotation, out position, out rotation);
		return (Quaternion.Inverse(rotation) * -position).normalized;
	}

	// Where a new player lands, and the two starting vein spots beside it, from the planet's seed.
	public void GenBirthPoints()
	{
		if (this.data == null)
		{
			return;
		}
		DotNet35Random random = new DotNet35Random(this.seed);
		random.Next();
		random.Next();
		random.Next();
		random.Next();
		this.GenBirthPoints(this.data, random.Next());
	}

	public void GenBirthPoints(PlanetRawData rawData, int _birthSeed)
	{
		DotNet35Random random = new DotNet35Random(_birthSeed);
		Vector3 sunDir = (this.runtimeLocalSunDirection.sqrMagnitude > 0f) ? this.runtimeLocalSunDirection.normalized : Vector3.forward;
		for (int attempt = 0; attempt < 256; attempt++)
		{
			// Tries points on the day side, away from the poles, on dry and level ground.
			Vector3 dir = new Vector3((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() * 2f - 1f);
			dir = (dir.normalized + sunDir * 0.6f).normalized;
			Vector3 side = Vector3.Cross(dir, Vector3.up).normalized;
			if (side.sqrMagnitude < 0.5f)
			{
				continue;
			}
			Vector3 other = Vector3.Cross(dir, side).normalized;
			float spacing = 7.5f / this.realRadius;
			Vector3 p0 = (dir + side * spacing).normalized;
			Vector3 p1 = (dir - side * spacing * 0.5f + other * spacing * 0.866f).normalized;
			float h = rawData.QueryHeight(dir);
			float h0 = rawData.QueryHeight(p0);
			float h1 = rawData.QueryHeight(p1);
			float ground = this.realRadius + 0.2f;
			if (h >= ground && h < ground + 1f && h0 >= ground && h1 >= ground && h0 < ground + 0.7f && h1 < ground + 0.7f)
			{
				this.birthPoint = dir * (h + 0.2f);
				this.birthResourcePoint0 = p0;
				this.birthResourcePoint1 = p1;
				return;
			}
		}
		// A gas giant has no terrain: its surface is its radius.
		float sunHeight = (this.type == EPlanetType.Gas) ? this.realRadius : rawData.QueryHeight(sunDir);
		this.birthPoint = sunDir * (sunHeight + 0.2f);
		this.birthResourcePoint0 = (sunDir + Vector3.Cross(sunDir, Vector3.up).normalized * 0.05f).normalized;
		this.birthResourcePoint1 = (sunDir - Vector3.Cross(sunDir, Vector3.up).normalized * 0.05f).normalized;
	}

	// The direction veins cluster toward, drawn the same way vein generation draws it.
	public void GenVeinBiasVector()
	{
		DotNet35Random random = new DotNet35Random(this.seed);
		random.Next();
		random.Next();
		random.Next();
		random.Next();
		random.Next();
		DotNet35Random rnd = new DotNet35Random(random.Next());
		Vector3 bias = new Vector3((float)rnd.NextDouble() * 2f - 1f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() * 2f - 1f);
		this.veinBiasVector = bias.normalized * (float)(rnd.NextDouble() * 0.4 + 0.2);
	}

	// Raises a surface cell's modification level by the given steps, up to 3, and marks its chunk.
	public void AddHeightMapModLevel(int index, int level)
	{
		int current = this.data.GetModLevel(index);
		int next = current + level;
		next = (next > 3) ? 3 : ((next < 0) ? 0 : next);
		if (next != current)
		{
			this.data.SetModLevel(index, next);
			this.dirtyFlags[index * kDirtyChunkCount / this.data.dataLength] = true;
		}
	}

	// Clears the chunk flags; true when any chunk had changed. The ground tiles over a changed
	// chunk (a band of rows of the surface grid) are laid anew at its heights.
	public bool UpdateDirtyMeshes()
	{
		bool any = false;
		if (this.dirtyFlags != null)
		{
			for (int i = 0; i < this.dirtyFlags.Length; i++)
			{
				if (this.dirtyFlags[i])
				{
					this.dirtyFlags[i] = false;
					any = true;
					PlanetModelingManager.UpdateGround(this, i * this.data.dataLength / kDirtyChunkCount / this.data.stride, (i + 1) * this.data.dataLength / kDirtyChunkCount / this.data.stride);
				}
			}
		}
		return any;
	}

	// Builds the raw data from the seed: terrain, vegetables and veins.
	public void GenerateRawData(bool terrainOnly)
	{
		this.data = new PlanetRawData(this.precision, this.realRadius);
		this.data.CalcVerts();
		this.dirtyFlags = new bool[kDirtyChunkCount];
		if (this.aux == null)
		{
			this.aux = new PlanetAuxData(this);
		}
		PlanetAlgorithm algorithm = PlanetModelingManager.Algorithm(this);
		if (this.type != EPlanetType.Gas)
		{
			algorithm.GenerateTerrain(this.mod_x, this.mod_y);
			PlanetAlgorithm.CalcLandPercent(this);
			if (!terrainOnly)
			{
				algorithm.GenerateVegetables();
			}
		}
		if (!terrainOnly)
		{
			algorithm.GenerateVeins();
		}
		else if (this.galaxy.birthPlanetId == this.id)
		{
			this.GenBirthPoints();
		}
		this.calculated = true;
	}

	public void RegenerateRawDataImmediately()
	{
		this.GenerateRawData(false);
	}

	public void RegenerateRawDataTerrainOnlyImmediately()
	{
		this.GenerateRawData(true);
	}

	// Places the vegetation anew on the current terrain.
	public void RegenerateVegetations()
	{
		if (this.data == null || this.type == EPlanetType.Gas)
		{
			return;
		}
		this.data.vegeCursor = 1;
		Array.Clear(this.data.vegeIds, 0, this.data.vegeIds.Length);
		PlanetModelingManager.Algorithm(this).GenerateVegetables();
	}

	// Computes the raw data (and so vein amounts and land share) when it is not there yet.
	public void RunCalculateThread()
	{
		if (this.calculated || this.calculating)
		{
			return;
		}
		this.calculating = true;
		if (this.data == null)
		{
			this.GenerateRawData(false);
		}
		this.calculating = false;
		this.calculated = true;
	}

	public void NotifyCalculated()
	{
		this.calculated = true;
	}

	private bool VeinPassFilter(ref VeinData vein, int filter)
	{
		// 0 counts every vein, 1 only veins being mined, 2 only veins not being mined.
		if (filter == 1)
		{
			return vein.minerCount > 0;
		}
		if (filter == 2)
		{
			return vein.minerCount == 0;
		}
		return true;
	}

	// Sums vein amounts by vein type; tmp_ids collects the types found.
	public void CalcVeinAmounts(ref long[] veinAmounts, HashSet<int> tmp_ids, int filter)
	{
		VeinData[] pool = (this.factory != null) ? this.factory.veinPool : ((this.data != null) ? this.data.veinPool : null);
		int cursor = (this.factory != null) ? this.factory.veinCursor : ((this.data != null) ? this.data.veinCursor : 0);
		Array.Clear(veinAmounts, 0, veinAmounts.Length);
		tmp_ids.Clear();
		for (int i = 1; i < cursor; i++)
		{
			if (pool[i].id == i && this.VeinPassFilter(ref pool[i], filter) && (int)pool[i].type < veinAmounts.Length)
			{
				veinAmounts[(int)pool[i].type] += pool[i].amount;
				tmp_ids.Add((int)pool[i].type);
			}
		}
	}

	// Counts vein groups by vein type; tmp_ids collects the groups already counted.
	public void CalcVeinCounts(ref int[] veinCounts, HashSet<int> tmp_ids, int filter)
	{
		VeinData[] pool = (this.factory != null) ? this.factory.veinPool : ((this.data != null) ? this.data.veinPool : null);
		int cursor = (this.factory != null) ? this.factory.veinCursor : ((this.data != null) ? this.data.veinCursor : 0);
		Array.Clear(veinCounts, 0, veinCounts.Length);
		tmp_ids.Clear();
		for (int i = 1; i < cursor; i++)
		{
			if (pool[i].id == i && this.VeinPassFilter(ref pool[i], filter) && (int)pool[i].type < veinCounts.Length && tmp_ids.Add(pool[i].groupIndex))
			{
				veinCounts[(int)pool[i].type]++;
			}
		}
	}

	// Asks the modeling manager for the surface; onLoaded fires once it is there.
	public void Load()
	{
		if (this.loaded || this.loading)
		{
			return;
		}
		this.wanted = true;
		this.loading = true;
		PlanetModelingManager.RequestLoadPlanet(this);
	}

	// Called by the modeling manager once the raw data is built.
	public void NotifyLoaded()
	{
		this.loading = false;
		this.loaded = true;
		if (this.onLoaded != null)
		{
			this.onLoaded(this);
		}
	}

	public void Unload()
	{
		this.wanted = false;
		if (this.factoryLoaded || this.factoryLoading)
		{
			return;
		}
		this.loaded = false;
		this.loading = false;
		this.data = null;
		this.dirtyFlags = null;
		if (this.gameObject != null)
		{
			UnityEngine.Object.Destroy(this.gameObject);
			this.gameObject = null;
			this.bodyObject = null;
		}
	}

	// Asks the modeling manager to set up the factory; onFactoryLoaded fires once it is ready.
	public void LoadFactory()
	{
		if (this.factoryLoaded || this.factoryLoading)
		{
			return;
		}
		this.factoryLoading = true;
		this.factingCompletedStage = 0;
		PlanetModelingManager.RequestLoadFactory(this);
	}

	// Called by the modeling manager once the factory and its physics and audio are ready.
	public void NotifyFactoryLoaded()
	{
		this.factoryLoading = false;
		this.factoryLoaded = true;
		if (this.onFactoryLoaded != null)
		{
			this.onFactoryLoaded(this);
		}
	}

	// Frees what the loaded factory uses on the local planet; the factory's data itself stays.
	public void UnloadFactory()
	{
		if (!this.factoryLoaded)
		{
			return;
		}
		this.factoryLoaded = false;
		this.factingCompletedStage = 0;
		// The factory's models, colliders and sounds go with the physics and audio that held them.
		this.factory.UnloadDisplay();
		if (this.physics != null)
		{
			this.physics.Free();
			this.physics = null;
		}
		if (this.audio != null)
		{
			this.audio.Free();
			this.audio = null;
		}
		if (this.factoryModel != null)
		{
			// Gone at once, freed by its OnDestroy: a model freed but still in the frame would draw
			// with nothing, and one freed at the frame's end would clear the next planet's instances.
			UnityEngine.Object.DestroyImmediate(this.factoryModel);
			this.factoryModel = null;
		}
		if (this.factoryAudio != null)
		{
			this.factoryAudio.Free();
			UnityEngine.Object.Destroy(this.factoryAudio);
			this.factoryAudio = null;
		}
	}
}
