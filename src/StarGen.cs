using System;
using System.Collections.Generic;
using UnityEngine;

// Makes a star's physical values and its planets from the star's seed.
public static class StarGen
{
	// When above 0, the birth star gets this mass (in suns) or age (0 to 1 of its lifetime).
	public static float specifyBirthStarMass;

	public static float specifyBirthStarAge;

	// Orbit radii in AU before the star's orbit scaler is applied.
	private static readonly float[] orbitRadii = new float[]
	{
		0f, 0.4f, 0.7f, 1f, 1.4f, 1.9f, 2.5f, 3.3f, 4.3f, 5.5f, 6.9f, 8.4f, 10f, 11.7f, 13.5f, 15.4f, 17.5f
	};

	public static StarData CreateStar(GalaxyData galaxy, VectorLF3 pos, int id, int seed, EStarType needType, ESpectrType needSpectr)
	{
		StarData star = new StarData();
		star.galaxy = galaxy;
		star.index = id - 1;
		star.id = id;
		star.seed = seed;
		star.position = pos;
		star.uPosition = pos * 2400000.0;
		DotNet35Random random = new DotNet35Random(seed);
		star.type = needType;
		star.spectr = needSpectr;
		// The four draws are taken up front in this order and reused below for mass, size, light
		// and hive counts; reordering or adding a draw changes every star made from the same seed.
		double r1 = random.NextDouble();
		double r2 = random.NextDouble();
		double r3 = random.NextDouble();
		double r4 = random.NextDouble();
		bool birth = (id == 1);
		// The main-sequence mass of each spectral class, from M (0.3 suns) to O (30 suns).
		float classMass;
		switch (needSpectr)
		{
		case ESpectrType.M:
			classMass = 0.3f;
			break;
		case ESpectrType.K:
			classMass = 0.7f;
			break;
		case ESpectrType.G:
			classMass = 1f;
			break;
		case ESpectrType.F:
			classMass = 1.4f;
			break;
		case ESpectrType.A:
			classMass = 2.1f;
			break;
		case ESpectrType.B:
			classMass = 6f;
			break;
		default:
			classMass = 30f;
			break;
		}
		star.mass = classMass * (float)(0.8 + r1 * 0.4);
		float age = (float)(r2 * 0.8 + 0.1);
		// Overrides land before the type switch: a giant still multiplies a specified mass by 1.5,
		// and the remnant types overwrite it. Age only affects main-sequence radius and
		// luminosity.
		if (birth)
		{
			if (StarGen.specifyBirthStarMass > 0f)
			{
				star.mass = StarGen.specifyBirthStarMass;
			}
			if (StarGen.specifyBirthStarAge > 0f)
			{
				age = StarGen.specifyBirthStarAge;
			}
		}
		switch (needType)
		{
		case EStarType.GiantStar:
			star.mass *= 1.5f;
			star.radius = (float)(20.0 + r3 * 30.0);
			float temperature = (float)(3500.0 + r4 * 1000.0);
			// Radius squared times temperature to the fourth, relative to 5800 K; e.g. radius 20
			// at 4060 K gives 400 × 0.7^4 ≈ 96.
			star.luminosity = star.radius * star.radius * Mathf.Pow(temperature / 5800f, 4f);
			star.color = 0.05f;
			break;
		case EStarType.WhiteDwarf:
			star.mass = (float)(0.6 + r1 * 0.6);
			star.radius = 0.3f;
			star.luminosity = (float)(0.02 + r3 * 0.03);
			star.color = 0.8f;
			break;
		case EStarType.NeutronStar:
			star.mass = (float)(1.4 + r1 * 0.8);
			star.radius = 0.15f;
			star.luminosity = (float)(0.1 + r3 * 0.1);
			star.color = 1f;
			break;
		case EStarType.BlackHole:
			star.mass = (float)(5.0 + r1 * 20.0);
			star.radius = 0.1f;
			star.luminosity = 0.001f;
			star.color = 1f;
			break;
		default:
			// E.g. mass 1 and age 0.5 give radius 1.0 and luminosity 1.0.
			star.radius = Mathf.Pow(star.mass, 0.8f) * (0.9f + age * 0.2f);
			star.luminosity = Mathf.Pow(star.mass, 3.5f) * (0.8f + age * 0.4f);
			// Uses the numeric value of the ESpectrType member, clamped to 0..1.
			star.color = Mathf.Clamp01((float)needSpectr / 6f);
			break;
		}
		// E.g. mass 1 gives 1, mass 0.3 gives about 0.66, and mass 30 gives about 3.3, clamped to
		// 3.
		star.orbitScaler = Mathf.Clamp(Mathf.Pow(star.mass, 0.35f), 0.6f, 3f);
		star.dysonRadius = star.orbitScaler * 0.28f;
		// Keeps the Dyson radius at least twice the physics radius; e.g. a radius-50 giant forces
		// 50 × 800 × 2 / 40000 = 2.
		if (star.dysonRadius * 40000f < star.radius * 800f * 2f)
		{
			star.dysonRadius = star.radius * 800f * 2f / 40000f;
		}
		star.physicsRadius = star.radius * 800f;
		star.viewRadius = star.physicsRadius;
		// Farther stars and the rarer kinds hold richer veins; the birth star holds the least.
		double distance = pos.magnitude;
		// Rises from 0.6 at distance 0 to 4.2 at distance 32 or more; the birth override below
		// comes last and wins.
		star.resourceCoef = (float)Math.Pow(7.0, Math.Min(distance, 32.0) / 32.0) * 0.6f;
		if (needType != EStarType.MainSeqStar)
		{
			star.resourceCoef *= 1.5f;
		}
		if (birth)
		{
			star.resourceCoef = 0.6f;
		}
		// 1 for the birth star, falling off with distance from it.
		star.safetyFactor = birth ? 1f : Mathf.Clamp01((float)(1.0 - distance / 40.0 - r4 * 0.2));
		// (1 − safety) × 4 + r3 stays below 5, so at most 4 hives to start and 7 at most.
		star.initialHiveCount = birth ? 0 : Mathf.Clamp((int)((1f - star.safetyFactor) * 4f + (float)r3), 0, 8);
		star.maxHiveCount = birth ? 0 : Mathf.Clamp(star.initialHiveCount + 1 + (int)(r2 * 3.0), 0, 8);
		star.hivePatternLevel = Mathf.Clamp((int)((1f - star.safetyFactor) * 3.5f), 0, 3);
		star.expSharingFactor = (float)(0.5 + r1 * 0.5);
		star.hiveAstroOrbits = new AstroOrbitData[8];
		for (int i = 0; i < 8; i++)
		{
			AstroOrbitData orbit = new AstroOrbitData();
			// Base radii step by 0.6 with under 0.3 of jitter, so the eight rings stay strictly
			// increasing.
			orbit.orbitRadius = (float)((1.2 + i * 0.6 + random.NextDouble() * 0.3) * star.orbitScaler);
			orbit.orbitInclination = (float)(random.NextDouble() * 30.0 - 15.0);
			orbit.orbitLongitude = (float)(random.NextDouble() * 360.0);
			orbit.orbitPhase = (float)(random.NextDouble() * 360.0);
			orbit.orbitalPeriod = StarGen.OrbitalPeriod(orbit.orbitRadius, star.mass);
			orbit.runtimeOrbitPhase = orbit.orbitPhase;
			orbit.orbitRotation = Quaternion.AngleAxis(orbit.orbitLongitude, Vector3.up) * Quaternion.AngleAxis(orbit.orbitInclination, Vector3.forward);
			orbit.orbitNormal = Maths.QRotateLF(orbit.orbitRotation, new VectorLF3(0, 1, 0)).normalized;
			star.hiveAstroOrbits[i] = orbit;
		}
		return star;
	}

	// Period in seconds of an orbit of the given radius (AU) around the given mass (suns): Kepler's third law
	// with the gravitational constant that CosmicMessageManager uses.
	private static double OrbitalPeriod(double radiusAU, double mass)
	{
		// 39.478… is 4π², from T = √(4π²a³ / GM).
		return Math.Sqrt(39.478417604357432 * radiusAU * radiusAU * radiusAU / (1.3538551990520382E-06 * mass));
	}

	// Picks themes (by planet type and warmth) and fills every orbit of the star.
	public static void CreateStarPlanets(GalaxyData galaxy, StarData star, ThemeProto[] themes)
	{
		DotNet35Random random = new DotNet35Random(star.seed);
		random.Next();
		// Planet properties come from a separate stream, so count, gas and moon rolls from random
		// do not feed into a planet's own values.
		DotNet35Random planetRandom = new DotNet35Random(random.Next());
		bool birth = (star.id == 1);
		float habitableRadius = Mathf.Sqrt(star.luminosity);
		int count;
		if (birth)
		{
			count = 3;
		}
		else if (star.type == EStarType.BlackHole || star.type == EStarType.NeutronStar)
		{
			count = 1;
		}
		else if (star.type == EStarType.WhiteDwarf)
		{
			count = 1 + random.Next(2);
		}
		else if (star.type == EStarType.GiantStar)
		{
			count = 1 + random.Next(3);
		}
		else
		{
			count = 1 + random.Next(6);
		}
		List<PlanetData> planets = new List<PlanetData>();
		// First orbit is 1 or 2 and grows by 1 or 2 per planet, so index 0 (radius 0) is never
		// used and the Min only guards the table's end.
		int orbit = random.Next(2) + 1;
		for (int i = 0; i < count; i++)
		{
			float orbitRadius = StarGen.orbitRadii[Math.Min(orbit, StarGen.orbitRadii.Length - 1)] * star.orbitScaler;
			// Short-circuit: the 55% roll is drawn only for non-birth orbits beyond 2.5 habitable
			// radii, so moving the conditions shifts every later draw from random.
			bool gas = !birth && orbitRadius > habitableRadius * 2.5f && random.NextDouble() < 0.55;
			if (birth)
			{
				// The birth system: a rocky inner planet, the habitable birth planet, and a gas
				// giant with a moon.
				gas = (i == 2);
			}
			// Moons are added right after their parent, so indices interleave; at most 18 bodies
			// keep star.id × 100 + index + 1 unique.
			PlanetData planet = StarGen.CreatePlanet(galaxy, star, planets.Count, orbit, 0, null, orbitRadius, gas, planetRandom, themes, birth && i == 1);
			planets.Add(planet);
			if (gas && (birth || random.NextDouble() < 0.5))
			{
				int moons = birth ? 1 : (1 + random.Next(2));
				for (int m = 0; m < moons; m++)
				{
					float moonRadius = 0.05f + m * 0.03f;
					// orbitAround takes the parent's orbit number, not its list index.
					planets.Add(StarGen.CreatePlanet(galaxy, star, planets.Count, m + 1, orbit, planet, moonRadius, false, planetRandom, themes, false));
				}
			}
			orbit += 1 + random.Next(2);
		}
		star.planetCount = planets.Count;
		star.planets = planets.ToArray();
		float systemRadius = 0f;
		for (int i = 0; i < star.planetCount; i++)
		{
			systemRadius = Mathf.Max(systemRadius, star.planets[i].sunDistance);
		}
		star.systemRadius = systemRadius + 0.5f;
	}

	private static PlanetData CreatePlanet(GalaxyData galaxy, StarData star, int index, int orbitIndex, int orbitAround, PlanetData orbitAroundPlanet, float orbitRadius, bool gas, DotNet35Random random, ThemeProto[] themes, bool birthPlanet)
	{
		PlanetData planet = new PlanetData();
		planet.galaxy = galaxy;
		planet.star = star;
		planet.index = index;
		planet.id = star.id * 100 + index + 1;
		planet.seed = random.Next();
		planet.number = orbitIndex;
		planet.orbitAround = orbitAround;
		planet.orbitAroundPlanet = orbitAroundPlanet;
		planet.orbitRadius = orbitRadius;
		planet.orbitInclination = (float)(random.NextDouble() * 16.0 - 8.0);
		planet.orbitLongitude = (float)(random.NextDouble() * 360.0);
		planet.orbitPhase = (float)(random.NextDouble() * 360.0);
		planet.obliquity = (float)(random.NextDouble() * 50.0 - 25.0);
		planet.rotationPhase = (float)(random.NextDouble() * 360.0);
		// Moons use a fixed 0.01 mass, not the parent's.
		double periodMass = (orbitAroundPlanet != null) ? 0.01 : star.mass;
		planet.orbitalPeriod = StarGen.OrbitalPeriod(orbitRadius, periodMass);
		// Drawn even for birth and gas planets, so every planet takes the same number of draws
		// before its theme is picked.
		double tidal = random.NextDouble();
		planet.rotationPeriod = 1200.0 + random.NextDouble() * 2400.0;
		planet.singularity = EPlanetSingularity.None;
		if (!birthPlanet && !gas && tidal < 0.15)
		{
			planet.rotationPeriod = planet.orbitalPeriod;
			planet.singularity |= EPlanetSingularity.TidalLocked;
		}
		if (birthPlanet)
		{
			planet.obliquity *= 0.3f;
		}
		// A moon's sun distance is its parent's orbit radius; systemRadius relies on this.
		planet.sunDistance = (orbitAroundPlanet != null) ? orbitAroundPlanet.orbitRadius : orbitRadius;
		planet.scale = gas ? 10f : 1f;
		planet.radius = gas ? 80f : 200f;
		planet.precision = gas ? 64 : 200;
		planet.segment = gas ? 80 : 200;
		// The habitable zone lies where the star's light is as strong as the sun's at 1 AU.
		float habitableRadius = Mathf.Sqrt(star.luminosity);
		// E.g. luminosity 4 gives a habitable radius of 2; at 1 AU light is 2, squared 4, clamped
		// to 3.
		float light = habitableRadius / Mathf.Max(planet.sunDistance, 0.1f);
		planet.luminosity = Mathf.Clamp(light * light, 0.05f, 3f);
		// Warmth: positive inside the habitable zone's inner edge, negative beyond its outer edge.
		float warmth = (planet.sunDistance < habitableRadius * 0.7f) ? 1f : ((planet.sunDistance > habitableRadius * 1.6f) ? -1f : 0f);
		ThemeProto theme = StarGen.PickTheme(themes, gas, warmth, birthPlanet, random);
		planet.theme = (theme != null) ? theme.ID : 0;
		planet.style = random.Next(16);
		// Drawn before the theme null check so the stream stays aligned whether or not a theme is
		// found.
		double modX = random.NextDouble();
		double modY = random.NextDouble();
		if (theme != null)
		{
			planet.type = theme.PlanetType;
			planet.algoId = (theme.Algos != null && theme.Algos.Length > 0) ? theme.Algos[random.Next(theme.Algos.Length)] : 0;
			planet.mod_x = theme.ModX.x + modX * (theme.ModX.y - theme.ModX.x);
			planet.mod_y = theme.ModY.x + modY * (theme.ModY.y - theme.ModY.x);
			planet.windStrength = theme.Wind;
			planet.ionHeight = theme.IonHeight;
			planet.atmosphereHeight = (planet.windStrength > 0f) ? 30f : 0f;
			planet.waterHeight = theme.WaterHeight;
			planet.waterItemId = theme.WaterItemId;
			planet.iceFlag = theme.IceFlag;
			if (theme.GasItems != null && theme.GasSpeeds != null)
			{
				int gasCount = Math.Min(theme.GasItems.Length, theme.GasSpeeds.Length);
				planet.gasItems = new int[gasCount];
				planet.gasSpeeds = new float[gasCount];
				planet.gasTotalHeat = 0.0;
				for (int i = 0; i < gasCount; i++)
				{
					planet.gasItems[i] = theme.GasItems[i];
					planet.gasSpeeds[i] = theme.GasSpeeds[i] * (float)(0.75 + random.NextDouble() * 0.5);
					ItemProto item = LDB.items.Select(planet.gasItems[i]);
					if (item != null)
					{
						planet.gasTotalHeat += (double)planet.gasSpeeds[i] * item.HeatValue;
					}
				}
			}
		}
		else
		{
			planet.type = gas ? EPlanetType.Gas : EPlanetType.Desert;
		}
		return planet;
	}

	private static ThemeProto PickTheme(ThemeProto[] themes, bool gas, float warmth, bool birthPlanet, DotNet35Random random)
	{
		List<ThemeProto> candidates = new List<ThemeProto>();
		for (int i = 0; i < themes.Length; i++)
		{
			ThemeProto theme = themes[i];
			if (theme == null || (theme.PlanetType == EPlanetType.Gas) != gas)
			{
				continue;
			}
			if (birthPlanet)
			{
				if (theme.PlanetType == EPlanetType.Ocean)
				{
					candidates.Add(theme);
				}
			}
			else if (gas || warmth == 0f || Mathf.Sign(theme.Temperature) == Mathf.Sign(warmth))
			{
				candidates.Add(theme);
			}
		}
		// The fallback drops the warmth and ocean filters but keeps the gas match.
		if (candidates.Count == 0)
		{
			for (int i = 0; i < themes.Length; i++)
			{
				if (themes[i] != null && (themes[i].PlanetType == EPlanetType.Gas) == gas)
				{
					candidates.Add(themes[i]);
				}
			}
		}
		// One draw whatever the outcome, so later planets see the same stream.
		double pick = random.NextDouble();
		if (candidates.Count == 0)
		{
			return null;
		}
		// pick is below 1, so the index stays below Count.
		return candidates[(int)(pick * candidates.Count)];
	}
}
