using System;

// A star of the generated galaxy and its planets. Its id counts from 1; its astro id is id * 100.
public class StarData
{
	public GalaxyData galaxy;

	public int id;

	public int index;

	public int seed;

	public string name;

	public string overrideName;

	// Position in light years; uPosition is the same point in universe units.
	public VectorLF3 position;

	public VectorLF3 uPosition;

	public float mass;

	public EStarType type;

	public ESpectrType spectr;

	// 0 to 1 along the star colour gradient, from cool red to hot blue.
	public float color;

	public float luminosity;

	public float radius;

	public float dysonRadius;

	public float orbitScaler;

	// Radius (in units of 40000) out to which the planets reach.
	public float systemRadius;

	public float physicsRadius;

	public float viewRadius;

	public float resourceCoef;

	public float safetyFactor;

	public int initialHiveCount;

	public int maxHiveCount;

	public int hivePatternLevel;

	public float expSharingFactor;

	public int planetCount;

	public PlanetData[] planets;

	public AstroOrbitData[] hiveAstroOrbits;

	public event Action<StarData> onDisplayNameChange;

	private bool loadRequested;

	public int astroId
	{
		get
		{
			return this.id * 100;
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

	// The energy a Dyson sphere around this star collects, relative to a sun-like star.
	public double dysonLumino
	{
		get
		{
			return Math.Round(Math.Pow(this.luminosity, 0.33) * 1000.0) / 1000.0;
		}
	}

	public string typeString
	{
		get
		{
			switch (this.type)
			{
			case EStarType.GiantStar:
				return "红巨星".Translate();
			case EStarType.WhiteDwarf:
				return "白矮星".Translate();
			case EStarType.NeutronStar:
				return "中子星".Translate();
			case EStarType.BlackHole:
				return "黑洞".Translate();
			default:
				return this.spectr.ToString() + "型恒星".Translate();
			}
		}
	}

	public bool hasAnyFactory
	{
		get
		{
			for (int i = 0; i < this.planetCount; i++)
			{
				if (this.planets[i].factory != null)
				{
					return true;
				}
			}
			return false;
		}
	}

	// True once every planet asked for by Load has its surface.
	public bool loaded
	{
		get
		{
			if (!this.loadRequested)
			{
				return false;
			}
			for (int i = 0; i < this.planetCount; i++)
			{
				if (!this.planets[i].loaded)
				{
					return false;
				}
			}
			return true;
		}
	}

	public void NotifyOnDisplayNameChange()
	{
		if (this.onDisplayNameChange != null)
		{
			this.onDisplayNameChange(this);
		}
	}

	// Asks for the surfaces of all planets of the star.
	public void Load()
	{
		this.loadRequested = true;
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.SetLocalStar(this);
		}
		for (int i = 0; i < this.planetCount; i++)
		{
			this.planets[i].Load();
		}
	}

	public void Unload()
	{
		this.loadRequested = false;
		for (int i = 0; i < this.planetCount; i++)
		{
			this.planets[i].Unload();
		}
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.SetLocalStar(null);
		}
	}
}
