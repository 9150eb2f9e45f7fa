using System;
using System.Collections.Generic;
using UnityEngine;

// Fills a planet's raw data: terrain heights and biomes, vegetables and veins. This base class is
// the plain rolling terrain used by themes whose algorithm has no subclass of its own; subclasses
// override the steps they shape differently.
public class PlanetAlgorithm
{
	public PlanetData planet;

	public void Reset(PlanetData _planet)
	{
		this.planet = _planet;
	}

	/// <summary>
	/// modX raises the noise frequency (0 keeps 0.007, 1 doubles it); modY lifts the raw height by
	/// half its value before the land and sea shaping.
	/// </summary>
	public virtual void GenerateTerrain(double modX, double modY)
	{
		DotNet35Random random = new DotNet35Random(this.planet.seed);
		SimplexNoise noise = new SimplexNoise(random.Next());
		SimplexNoise noise2 = new SimplexNoise(random.Next());
		PlanetRawData data = this.planet.data;
		double freq = 0.007 * (1.0 + modX);
		for (int i = 0; i < data.dataLength; i++)
		{
			double x = data.vertices[i].x * this.planet.radius;
			double y = data.vertices[i].y * this.planet.radius;
			double z = data.vertices[i].z * this.planet.radius;
			double height = noise.Noise3DFBM(x * freq, y * freq, z * freq, 5, 0.5, 2.0) * 2.0 + modY * 0.5;
			// Land is flattened and sea deepened: 0.5 becomes 0.3, -0.5 becomes -1.0.
			height = (height > 0.0) ? (height * 0.6) : (height * 2.0);
			double biome = noise2.Noise3DFBM(x * 0.01, y * 0.01, z * 0.01, 3, 0.5, 2.0) + height * 0.3 + 1.0;
			// Heights are kept in hundredths: radius 200 and height 0.3 give (200 + 0.3 + 0.2) *
			// 100 = 20050. The ushort holds up to 65535, so radius plus height must stay under
			// about 655.
			data.heightData[i] = (ushort)((this.planet.radius + height + 0.2) * 100.0);
			// Biome in hundredths from 0 to 200, read back as 0 to 2 by the vegetable step.
			data.biomoData[i] = (byte)Mathf.Clamp((float)(biome * 100.0), 0f, 200f);
		}
	}

	public virtual void GenerateVegetables()
	{
		ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
		if (themeProto == null)
		{
			return;
		}
		// Every step reseeds from the planet seed and skips the draws the other steps take:
		// terrain uses the first two, vegetables the fourth, veins the fifth and sixth. Adding or
		// dropping a Next call reshuffles every planet made from a seed.
		DotNet35Random random = new DotNet35Random(this.planet.seed);
		random.Next();
		random.Next();
		random.Next();
		DotNet35Random rand = new DotNet35Random(random.Next());
		SimplexNoise noise = new SimplexNoise(rand.Next());
		PlanetRawData data = this.planet.data;
		VegeProto[] protos = PlanetModelingManager.vegeProtos;
		Vector4[] scaleRanges = PlanetModelingManager.vegeScaleRanges;
		int stride = data.stride;
		// Terrain adds 0.2 above the radius, so a cell under this height had a negative shaped
		// height and grows nothing.
		float ground = this.planet.radius + 0.2f;
		VegeData vege = default(VegeData);
		for (int i = stride * 2; i < data.dataLength - stride * 2; i++)
		{
			int x = i % stride;
			int y = i / stride;
			// One candidate in each 2 x 2 block of cells, two cells away from the grid's edges.
			if (x < 2 || x >= stride - 2 || x % 2 == 1 || y % 2 == 1)
			{
				continue;
			}
			float height = data.heightData[i] * 0.01f;
			if (height < ground)
			{
				continue;
			}
			float biome = data.biomoData[i] * 0.01f;
			int[] list = (biome < 0.8f) ? themeProto.Vegetables0 : ((biome < 1.5f) ? themeProto.Vegetables1 : themeProto.Vegetables2);
			// All five draws come before the density test, so every candidate cell uses up the
			// same share of rand whether or not it gets a vegetable.
			double chance = rand.NextDouble();
			double pick = rand.NextDouble();
			float angle = (float)rand.NextDouble() * 360f;
			float sizeH = (float)rand.NextDouble();
			float sizeW = (float)rand.NextDouble();
			Vector3 dir = data.vertices[i];
			double density = noise.Noise(dir.x * this.planet.radius * 0.05, dir.y * this.planet.radius * 0.05, dir.z * this.planet.radius * 0.05) * 0.5 + 0.2;
			if (list == null || list.Length == 0 || chance >= density)
			{
				continue;
			}
			vege.protoId = (short)list[(int)(pick * list.Length)];
			if (protos == null || vege.protoId >= protos.Length || protos[vege.protoId] == null)
			{
				continue;
			}
			Vector4 range = scaleRanges[vege.protoId];
			// sizeH runs the height scale from 1 - range.x to 1 + range.y: range (0.2, 0.3) and
			// sizeH 0.5 give 0.5 * 0.5 + 0.8 = 1.05.
			float scaleY = sizeH * (range.x + range.y) + (1f - range.x);
			// Width is scaled again by the height scale, so taller plants are also wider.
			float scaleXZ = (sizeW * (range.z + range.w) + (1f - range.z)) * scaleY;
			vege.pos = dir * data.QueryHeight(dir);
			vege.rot = Quaternion.FromToRotation(Vector3.up, dir) * Quaternion.AngleAxis(angle, Vector3.up);
			vege.scl = new Vector3(scaleXZ, scaleY, scaleXZ);
			vege.modelIndex = (short)protos[vege.protoId].ModelIndex;
			vege.hash.InitHashBits((double)vege.pos.x, (double)vege.pos.y, (double)vege.pos.z);
			data.vegeIds[i] = (ushort)data.AddVegeData(vege);
		}
	}

	public virtual void GenerateVeins()
	{
		lock (this.planet)
		{
			ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
			if (themeProto == null)
			{
				return;
			}
			DotNet35Random random = new DotNet35Random(this.planet.seed);
			random.Next();
			random.Next();
			random.Next();
			random.Next();
			int randSeed = random.Next();
			DotNet35Random rnd = new DotNet35Random(random.Next());
			PlanetRawData data = this.planet.data;
			// Angle between neighbouring nodes for 2.1 m of surface: radius 200 gives 0.0105.
			float spacing = 2.1f / this.planet.radius;
			VeinProto[] veinProtos = PlanetModelingManager.veinProtos;
			int[] modelIndexs = PlanetModelingManager.veinModelIndexs;
			int[] modelCounts = PlanetModelingManager.veinModelCounts;
			int[] products = PlanetModelingManager.veinProducts;
			int typeCount = veinProtos.Length;
			// Index 0 is no vein type; the theme's arrays begin at type 1, so they land one place
			// on and are cut at typeCount - 1.
			int[] spots = new int[typeCount];
			float[] counts = new float[typeCount];
			float[] opacities = new float[typeCount];
			if (themeProto.VeinSpot != null)
			{
				Array.Copy(themeProto.VeinSpot, 0, spots, 1, Math.Min(themeProto.VeinSpot.Length, typeCount - 1));
			}
			if (themeProto.VeinCount != null)
			{
				Array.Copy(themeProto.VeinCount, 0, counts, 1, Math.Min(themeProto.VeinCount.Length, typeCount - 1));
			}
			if (themeProto.VeinOpacity != null)
			{
				Array.Copy(themeProto.VeinOpacity, 0, opacities, 1, Math.Min(themeProto.VeinOpacity.Length, typeCount - 1));
			}
			// Rare veins of the theme: four settings each (chance on the first star, chance
			// elsewhere, chance of each extra spot, count and opacity).
			if (themeProto.RareVeins != null && themeProto.RareSettings != null)
			{
				for (int n = 0; n < themeProto.RareVeins.Length; n++)
				{
					int rare = themeProto.RareVeins[n];
					float chance = (this.planet.star.index == 0) ? themeProto.RareSettings[n * 4] : themeProto.RareSettings[n * 4 + 1];
					if (rare < typeCount && random.NextDouble() < (double)chance)
					{
						spots[rare]++;
						counts[rare] = themeProto.RareSettings[n * 4 + 3];
						opacities[rare] = themeProto.RareSettings[n * 4 + 3];
						for (int extra = 1; extra < 12 && random.NextDouble() < (double)themeProto.RareSettings[n * 4 + 2]; extra++)
						{
							spots[rare]++;
						}
					}
				}
			}
			bool isBirthPlanet = this.planet.galaxy.birthPlanetId == this.planet.id;
			if (isBirthPlanet)
			{
				this.planet.GenBirthPoints(data, randSeed);
			}
			float resourceCoef = this.planet.star.resourceCoef;
			if (isBirthPlanet)
			{
				// With rare resources a coefficient above 1 is damped, then cut by 0.7: 2 becomes
				// about 1.74, then 1.22.
				resourceCoef *= 0.6666667f;
			}
			else if (GameMain.data.gameDesc.isRareResource)
			{
				if (resourceCoef > 1f)
				{
					resourceCoef = Mathf.Pow(resourceCoef, 0.8f);
				}
				resourceCoef *= 0.7f;
			}
			bool isInfinite = GameMain.data.gameDesc.isInfiniteResource;
			List<Vector3> centers = new List<Vector3>();
			List<EVeinType> types = new List<EVeinType>();
			Vector3 bias;
			if (isBirthPlanet)
			{
				// Non-oil centres lean towards this vector: the birth point on the birth planet,
				// else a random direction of length 0.2 to 0.6.
				bias = this.planet.birthPoint.normalized * 0.75f;
				centers.Add(this.planet.birthResourcePoint0);
				types.Add(EVeinType.Iron);
				centers.Add(this.planet.birthResourcePoint1);
				types.Add(EVeinType.Copper);
			}
			else
			{
				bias = new Vector3((float)rnd.NextDouble() * 2f - 1f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() * 2f - 1f).normalized * (float)(rnd.NextDouble() * 0.4 + 0.2);
			}
			this.planet.veinBiasVector = bias;
			for (int t = 1; t < typeCount; t++)
			{
				EVeinType type = (EVeinType)t;
				int spotCount = spots[t];
				if (spotCount > 1)
				{
					spotCount += rnd.Next(-1, 2);
				}
				for (int s = 0; s < spotCount; s++)
				{
					// A spot with no fitting place after 200 tries is dropped.
					for (int attempt = 0; attempt < 200; attempt++)
					{
						Vector3 c = new Vector3((float)rnd.NextDouble() * 2f - 1f, (float)rnd.NextDouble() * 2f - 1f, (float)rnd.NextDouble() * 2f - 1f);
						if (type != EVeinType.Oil)
						{
							c += bias;
						}
						c.Normalize();
						float h = data.QueryHeight(c);
						if (h < this.planet.radius || (type == EVeinType.Oil && h < this.planet.radius + 0.5f))
						{
							continue;
						}
						// Centres must be at least 10 spacings apart for oil and 14 for other
						// types, checked against every centre so far, birth points included.
						float minSqr = spacing * spacing * ((type == EVeinType.Oil) ? 100f : 196f);
						bool tooClose = false;
						for (int o = 0; o < centers.Count; o++)
						{
							if ((centers[o] - c).sqrMagnitude < minSqr)
							{
								tooClose = true;
								break;
							}
						}
						if (!tooClose)
						{
							centers.Add(c);
							types.Add(type);
							break;
						}
					}
				}
			}
			data.veinCursor = 1;
			VeinData vein = default(VeinData);
			List<Vector2> nodes = new List<Vector2>();
			for (int g = 0; g < centers.Count; g++)
			{
				Vector3 center = centers[g].normalized;
				EVeinType type = types[g];
				int t = (int)type;
				Quaternion rot = Quaternion.FromToRotation(Vector3.up, center);
				Vector3 right = rot * Vector3.right;
				Vector3 forward = rot * Vector3.forward;
				// Oil is one node; other types aim at count times 20 to 24 nodes: count 1.5 gives
				// 30 to 36.
				int target = (type == EVeinType.Oil) ? 1 : Mathf.RoundToInt(counts[t] * rnd.Next(20, 25));
				float opacity = opacities[t];
				// These are the iron and copper spots added first.
				if (isBirthPlanet && g < 2)
				{
					target = 6;
					opacity = 0.2f;
				}
				// Grows a cluster of nodes one unit apart outward from the centre.
				nodes.Clear();
				nodes.Add(Vector2.zero);
				// At most 20 rounds, so a cluster may end below its target.
				for (int iter = 0; iter < 20 && nodes.Count < target; iter++)
				{
					int count = nodes.Count;
					for (int k = 0; k < count && nodes.Count < target; k++)
					{
						if (nodes[k].sqrMagnitude > 36f)
						{
							continue;
						}
						double a = rnd.NextDouble() * Math.PI * 2.0;
						Vector2 step = new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) + nodes[k] * 0.2f;
						step.Normalize();
						Vector2 next = nodes[k] + step;
						bool overlaps = false;
						for (int e = 0; e < nodes.Count; e++)
						{
							if ((nodes[e] - next).sqrMagnitude < 0.85f)
							{
								overlaps = true;
								break;
							}
						}
						if (!overlaps)
						{
							nodes.Add(next);
						}
					}
				}
				float coef = (type == EVeinType.Oil) ? Mathf.Pow(resourceCoef, 0.5f) : resourceCoef;
				// Opacity 0.6 and coefficient 1 give 60000. spread is 15/16 of the base, capped at
				// 15000: base 8000 gives amounts of 500 to 15500 before the 1.1 factor.
				int baseAmount = Math.Max(20, Mathf.RoundToInt(opacity * 100000f * coef));
				int spread = (baseAmount < 16000) ? Mathf.FloorToInt(baseAmount * 0.9375f) : 15000;
				for (int v = 0; v < nodes.Count; v++)
				{
					vein.type = type;
					// Group indices start at 1; 0 means no group.
					vein.groupIndex = (short)(g + 1);
					vein.modelIndex = (short)rnd.Next(modelIndexs[t], modelIndexs[t] + modelCounts[t]);
					vein.amount = Mathf.RoundToInt(rnd.Next(baseAmount - spread, baseAmount + spread + 1) * 1.1f);
					vein.amount = Mathf.RoundToInt(vein.amount * ((type != EVeinType.Oil) ? DSPGame.GameDesc.resourceMultiplier : DSPGame.GameDesc.oilAmountMultiplier));
					if (vein.amount < 1)
					{
						vein.amount = 1;
					}
					if (isInfinite && type != EVeinType.Oil)
					{
						vein.amount = 1000000000;
					}
					vein.productId = products[t];
					vein.pos = center + (nodes[v].x * right + nodes[v].y * forward) * spacing;
					if (type == EVeinType.Oil)
					{
						vein.pos = this.planet.aux.RawSnap(vein.pos);
					}
					vein.minerCount = 0;
					float h = data.QueryHeight(vein.pos);
					data.EraseVegetableAtPoint(vein.pos);
					vein.pos = vein.pos.normalized * h;
					// On planets with water, nodes below sea level are left out, though they have
					// already used up their draws of rnd.
					if (this.planet.waterItemId == 0 || h >= this.planet.radius)
					{
						data.AddVeinData(vein);
					}
				}
			}
		}
	}

	// The share of the surface above sea level (the planet's radius), stored in planet.landPercent.
	public static void CalcLandPercent(PlanetData _planet)
	{
		if (_planet == null || _planet.data == null)
		{
			return;
		}
		PlanetRawData data = _planet.data;
		int sea = (int)(_planet.radius * 100f);
		int land = 0;
		for (int i = 0; i < data.dataLength; i++)
		{
			if (data.heightData[i] >= sea)
			{
				land++;
			}
		}
		// Without data the share is 0 rather than a division by zero.
		_planet.landPercent = (data.dataLength > 0) ? ((float)land / data.dataLength) : 0f;
	}
}
