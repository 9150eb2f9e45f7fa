using System;
using System.Collections.Generic;

// Generates a galaxy from a game description: the same seed and star count always give the same
// stars, planets and names.
public static class UniverseGen
{
	public static GalaxyData CreateGalaxy(GameDesc gameDesc)
	{
		int galaxySeed = gameDesc.galaxySeed;
		int starCount = gameDesc.starCount;
		DotNet35Random random = new DotNet35Random(galaxySeed);
		GalaxyData galaxy = new GalaxyData();
		galaxy.seed = galaxySeed;
		galaxy.starCount = starCount;
		galaxy.stars = new StarData[starCount];
		galaxy.astrosData = new AstroData[(starCount + 1) * 100];
		galaxy.astrosFactory = new PlanetFactory[(starCount + 1) * 100];
		List<VectorLF3> positions = UniverseGen.GenerateStarPositions(random, starCount);
		int[] starSeeds = new int[starCount];
		for (int i = 0; i < starCount; i++)
		{
			starSeeds[i] = random.Next();
		}
		ThemeProto[] themes = LDB.themes.dataArray;
		HashSet<string> names = new HashSet<string>();
		for (int i = 0; i < starCount; i++)
		{
			DotNet35Random typeRandom = new DotNet35Random(starSeeds[i]);
			EStarType type = EStarType.MainSeqStar;
			ESpectrType spectr = ESpectrType.G;
			if (i > 0)
			{
				double t = typeRandom.NextDouble();
				double s = typeRandom.NextDouble();
				// The farthest star is always a black hole, and one in eight of the rest is an
				// uncommon kind.
				if (i == starCount - 1 && starCount > 2)
				{
					type = EStarType.BlackHole;
				}
				else if (t < 0.03)
				{
					type = EStarType.NeutronStar;
				}
				else if (t < 0.07)
				{
					type = EStarType.WhiteDwarf;
				}
				else if (t < 0.125)
				{
					type = EStarType.GiantStar;
				}
				if (type == EStarType.MainSeqStar)
				{
					spectr = (s < 0.25) ? ESpectrType.M : ((s < 0.5) ? ESpectrType.K : ((s < 0.7) ? ESpectrType.G : ((s < 0.84) ? ESpectrType.F : ((s < 0.94) ? ESpectrType.A : ((s < 0.985) ? ESpectrType.B : ESpectrType.O)))));
				}
				else
				{
					spectr = (type == EStarType.GiantStar) ? ESpectrType.M : ESpectrType.X;
				}
			}
			StarData star = StarGen.CreateStar(galaxy, positions[i], i + 1, starSeeds[i], type, spectr);
			star.name = NameGen.RandomStarName(starSeeds[i], names);
			galaxy.stars[i] = star;
		}
		for (int i = 0; i < starCount; i++)
		{
			StarData star = galaxy.stars[i];
			StarGen.CreateStarPlanets(galaxy, star, themes);
			ref AstroData starAstro = ref galaxy.astrosData[star.astroId];
			starAstro.id = star.astroId;
			starAstro.type = EAstroType.Star;
			starAstro.parentId = 0;
			starAstro.uRadius = star.physicsRadius;
			for (int j = 0; j < star.planetCount; j++)
			{
				PlanetData planet = star.planets[j];
				ref AstroData astro = ref galaxy.astrosData[planet.id];
				astro.id = planet.id;
				astro.type = EAstroType.Planet;
				astro.parentId = (planet.orbitAroundPlanet != null) ? planet.orbitAroundPlanet.id : star.astroId;
				astro.uRadius = planet.realRadius;
			}
		}
		galaxy.birthStarId = 1;
		StarData birthStar = galaxy.stars[0];
		galaxy.birthPlanetId = birthStar.planets[Math.Min(1, birthStar.planetCount - 1)].id;
		galaxy.RegeneratePlanetNames();
		UniverseGen.CreateGraphNodes(galaxy);
		galaxy.UpdatePoses(0.0);
		return galaxy;
	}

	// Star positions in light years: the birth star at the centre, the rest scattered in a flat
	// disc at least 2.5 ly apart, each near one placed before it.
	private static List<VectorLF3> GenerateStarPositions(DotNet35Random random, int count)
	{
		List<VectorLF3> positions = new List<VectorLF3>(count);
		positions.Add(new VectorLF3(0.0, 0.0, 0.0));
		int guard = 0;
		while (positions.Count < count && guard < count * 2000)
		{
			guard++;
			VectorLF3 basePos = positions[random.Next(positions.Count)];
			double angle = random.NextDouble() * Math.PI * 2.0;
			double dist = 2.5 + random.NextDouble() * 4.5;
			double height = (random.NextDouble() - 0.5) * 2.0;
			VectorLF3 pos = new VectorLF3(basePos.x + Math.Cos(angle) * dist, basePos.y * 0.5 + height, basePos.z + Math.Sin(angle) * dist);
			bool tooClose = false;
			for (int i = 0; i < positions.Count; i++)
			{
				double dx = positions[i].x - pos.x;
				double dy = positions[i].y - pos.y;
				double dz = positions[i].z - pos.z;
				if (dx * dx + dy * dy + dz * dz < 6.25)
				{
					tooClose = true;
					break;
				}
			}
			if (!tooClose)
			{
				positions.Add(pos);
			}
		}
		// Should the disc be too crowded, the remaining stars go on a widening spiral.
		while (positions.Count < count)
		{
			double a = positions.Count * 2.39996;
			double r = 4.0 * Math.Sqrt(positions.Count);
			positions.Add(new VectorLF3(Math.Cos(a) * r, 0.0, Math.Sin(a) * r));
		}
		return positions;
	}

	// Links each star to the stars within 7 ly of it (at least its nearest one); each link is
	// drawn once, from the star with the lower index.
	private static void CreateGraphNodes(GalaxyData galaxy)
	{
		int count = galaxy.starCount;
		galaxy.graphNodes = new StarGraphNode[count];
		for (int i = 0; i < count; i++)
		{
			galaxy.graphNodes[i] = new StarGraphNode(galaxy.stars[i]);
		}
		for (int i = 0; i < count; i++)
		{
			StarGraphNode node = galaxy.graphNodes[i];
			int nearest = -1;
			double nearestSqr = double.MaxValue;
			for (int j = 0; j < count; j++)
			{
				if (j == i)
				{
					continue;
				}
				double sqr = (galaxy.stars[j].position - galaxy.stars[i].position).sqrMagnitude;
				if (sqr < nearestSqr)
				{
					nearestSqr = sqr;
					nearest = j;
				}
				if (sqr < 49.0)
				{
					node.conns.Add(galaxy.graphNodes[j]);
				}
			}
			if (node.conns.Count == 0 && nearest >= 0)
			{
				node.conns.Add(galaxy.graphNodes[nearest]);
				galaxy.graphNodes[nearest].conns.Add(node);
			}
		}
		for (int i = 0; i < count; i++)
		{
			StarGraphNode node = galaxy.graphNodes[i];
			for (int k = 0; k < node.conns.Count; k++)
			{
				if (node.conns[k].index > i && !node.lines.Contains(node.conns[k]))
				{
					node.lines.Add(node.conns[k]);
				}
			}
		}
	}
}
