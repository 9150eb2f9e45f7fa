/*
 * Builds a planet's surface in three passes over its vertex data. GenerateTerrain writes a height
 * and a biome value for each vertex from seeded simplex noise. GenerateVegetables reads those
 * values back to place plants and grass, and GenerateVeins places ore clusters on the resulting
 * heights and erases vegetation under each vein. Each pass rebuilds its random generators from
 * planet.seed and skips a fixed number of draws, so the same seed always gives the same planet.
 * Vein placement keeps cluster centres in the veinVectors fields and grows each cluster in
 * tmp_vecs before writing VeinData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlanetAlgorithm11 : PlanetAlgorithm
{
	public override void GenerateTerrain(double modX, double modY)
	{
		double freqX = 0.007;
		double freqY = 0.007;
		double freqZ = 0.007;
		// Biome frequencies scale with modX, and the y axis samples four times faster than x and
		// z.
		double biomeFreqX = 0.002 * modX;
		double biomeFreqY = 0.002 * modX * 4.0;
		double biomeFreqZ = 0.002 * modX;
		// Three draws seed the shape, detail and biome noise; the other passes skip exactly these
		// draws before taking their own seeds.
		DotNet35Random random = new DotNet35Random(this.planet.seed);
		int seed0 = random.Next();
		int seed1 = random.Next();
		int seed2 = random.Next();
		SimplexNoise shapeNoise = new SimplexNoise(seed0);
		SimplexNoise detailNoise = new SimplexNoise(seed1);
		SimplexNoise biomeNoise = new SimplexNoise(seed2);
		PlanetRawData data = this.planet.data;
		for (int i = 0; i < data.dataLength; i++)
		{
			// Vertices are unit directions, so scaling by radius makes the noise sample
			// world-space positions.
			double vx = data.vertices[i].x * this.planet.radius;
			double vy = data.vertices[i].y * this.planet.radius;
			double vz = data.vertices[i].z * this.planet.radius;
			double detail = detailNoise.Noise3DFBM(vx * freqX * 4.0, vy * freqY * 8.0, vz * freqZ * 4.0, 3, 0.5, 2.0);
			double stretch = 0.6;
			// Landmass is 95% low-frequency shape noise and 5% detail. Its y frequency is
			// 0.007*1.5*2.5 against 0.007*0.6 on x and z, so it varies faster along y.
			double landmass = shapeNoise.Noise3DFBM(vx * freqX * stretch, vy * freqX * 1.5 * 2.5, vz * freqX * stretch, 6, 0.45, 1.8) * 0.95 + detail * 0.05;
			// Remap moves the noise from -1..1 into 0..1, and raising it to modY reshapes the
			// curve: with modY 2, a value of 0.5 becomes 0.25. The +1 then shifts the value into
			// 1..2 before Levelize2.
			landmass = this.Remap(-1.0, 1.0, 0.0, 1.0, landmass);
			landmass = Math.Pow(landmass, modY);
			landmass += 1.0;
			landmass = Maths.Levelize2(landmass, 1.0, 0.0);
			double biomeValue = biomeNoise.Noise3DFBM(vx * biomeFreqX, vy * biomeFreqY * 1.0, vz * biomeFreqZ, 5, 0.55, 2.0);
			biomeValue = this.Remap(-1.0, 1.0, 0.0, 1.0, biomeValue);
			biomeValue = Math.Pow(biomeValue, 0.65);
			// The levelled biome noise is scaled by landmass, so both fields shape the final
			// biome.
			double biome = Maths.Levelize3(biomeValue, 1.0, 0.0) * landmass;
			// Worked example: biome 1.0 gives (1.0-0.4)*0.9 = 0.54; biome 0 gives -0.36, which the
			// next line raises to the -0.3 floor.
			double height = (biome - 0.4) * 0.9;
			height = Math.Max(-0.3, height);
			// Heights are stored in hundredths of a unit: with radius 200 and height 0.54 the
			// stored value is 20054, and with the -0.3 floor it is 19970.
			data.heightData[i] = (ushort)((this.planet.radius + height) * 100.0);
			// The biome is stored times 100 and clamped to 0..200; GenerateVegetables multiplies
			// by 0.01 to get 0..2 back.
			data.biomoData[i] = (byte)Mathf.Clamp((float)(biome * 100.0), 0f, 200f);
		}
	}

	/// <summary>
	/// Linear map from one range to another: x = 0.2 from -1..1 to 0..1 gives (0.2+1)/2*1+0 = 0.6.
	/// </summary>
	private double Remap(double sourceMin, double sourceMax, double targetMin, double targetMax, double x)
	{
		return (x - sourceMin) / (sourceMax - sourceMin) * (targetMax - targetMin) + targetMin;
	}

	public override void GenerateVegetables()
	{
		// Without a theme there are no vegetable lists, so nothing is placed.
		ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
		if (themeProto == null)
		{
			return;
		}
		int[] vegetables0 = themeProto.Vegetables0;
		int[] vegetables1 = themeProto.Vegetables1;
		int[] vegetables2 = themeProto.Vegetables2;
		double freqX = 0.005;
		double freqY = 0.02;
		double freqZ = 0.005;
		float densityAmp = 0.25f;
		float densityBias = -0.5f;
		float scatterBase = 1f;
		float grassNoiseAmp = 2f;
		float grassNoiseBias = -0.5f;
		float grassScatter = 1.4f;
		// Skips the three draws GenerateTerrain used; the fourth seeds this pass, keeping it
		// independent of terrain noise.
		DotNet35Random seedRandom = new DotNet35Random(this.planet.seed);
		seedRandom.Next();
		seedRandom.Next();
		seedRandom.Next();
		DotNet35Random random = new DotNet35Random(seedRandom.Next());
		SimplexNoise densityNoise = new SimplexNoise(random.Next());
		SimplexNoise grassNoise = new SimplexNoise(random.Next());
		PlanetRawData data = this.planet.data;
		int stride = data.stride;
		int halfStride = stride / 2;
		// cellSize is the circumference divided by precision*4: radius 200 and precision 200 give
		// about 1256.6/800 ≈ 1.57 units.
		float cellSize = this.planet.radius * 3.14159f * 2f / ((float)data.precision * 4f);
		// One VegeData value is refilled and passed to AddVegeData for each instance placed.
		VegeData vege = default(VegeData);
		VegeProto[] vegeProtos = PlanetModelingManager.vegeProtos;
		Vector4[] vegeScaleRanges = PlanetModelingManager.vegeScaleRanges;
		for (int i = 0; i < data.dataLength; i++)
		{
			// Columns and rows past the midpoint shift down by one, and only vertices where both
			// shifted indices are odd are used. With stride 10, halfStride is 5: column 6 → 5 is
			// used, column 7 → 6 is not.
			int col = i % stride;
			int row = i / stride;
			if (col > halfStride)
			{
				col--;
			}
			if (row > halfStride)
			{
				row--;
			}
			if (col % 2 == 1 && row % 2 == 1)
			{
				Vector3 normal = data.vertices[i];
				double px = data.vertices[i].x * this.planet.radius;
				double py = data.vertices[i].y * this.planet.radius;
				double pz = data.vertices[i].z * this.planet.radius;
				float height = (float)data.heightData[i] * 0.01f;
				float biome = (float)data.biomoData[i] * 0.01f;
				// These eight draws happen before any branch, so they are consumed whether or not
				// a plant is placed.
				double pick = random.NextDouble();
				double chance = random.NextDouble();
				float offsetX = (float)random.NextDouble() - 0.5f;
				float offsetY = (float)random.NextDouble() - 0.5f;
				// Taking the square root of a uniform value spreads offsets evenly over the area
				// of a disc rather than bunching them at the centre.
				float offsetLen = (float)Math.Sqrt(random.NextDouble());
				float angle = (float)random.NextDouble() * 360f;
				float scaleRandZ = (float)random.NextDouble();
				float scaleRandW = (float)random.NextDouble();
				float densityScale = 1f;
				float densityOffset = 0.5f;
				float scatter = 1f;
				int[] plants = null;
				int[] grasses = null;
				// Biome below 0.5 or from 0.5 to 0.95 gets no plants; above 0.95 and below 1.5
				// uses Vegetables1; 1.5 and above uses Vegetables2 with doubled density amplitude.
				if (biome < 0.5f)
				{
					plants = null;
				}
				else if (biome < 1.5f && biome > 0.95f)
				{
					freqX = 0.5;
					freqY = 0.5;
					freqZ = 0.5;
					// Squaring pick in 0..1 skews the choice toward the start of the plant list.
					pick *= pick;
					plants = vegetables1;
					densityScale = densityAmp;
					densityOffset = densityBias + 0.1f;
					scatter = scatterBase;
				}
				else if (biome >= 1.5f)
				{
					freqX = 0.015;
					freqY = 0.03;
					freqZ = 0.015;
					pick *= pick;
					plants = vegetables2;
					densityScale = densityAmp * 2f;
					densityOffset = densityBias + 0.05f;
					scatter = scatterBase;
				}
				else
				{
					plants = null;
				}
				double grassDensity;
				int grassCount;
				// The density noise is scaled and offset, then compared with chance in 0..1, so
				// higher values place plants more often.
				double plantDensity = densityNoise.Noise3DFBM(px * freqX, py * freqY, pz * freqZ, 2, 0.5, 2.0) * (double)densityScale + (double)densityOffset + 0.5;
				double grassNoiseValue = grassNoise.Noise(px * 0.4, py * 0.4, pz * 0.4) * (double)grassNoiseAmp + (double)grassNoiseBias + 0.5;
				// Grass grows only where biome is below 0.6, two tufts per vertex, with density
				// taken from the grass noise.
				if (biome < 0.6f)
				{
					grasses = vegetables0;
					grassDensity = grassNoiseValue;
					grassCount = 2;
				}
				else
				{
					grasses = null;
					grassDensity = 0.0;
					grassCount = 0;
				}
				// The same chance value is tested against both plant and grass density.
				if (chance < plantDensity && plants != null && plants.Length != 0)
				{
					// pick is below 1, so the index stays below plants.Length.
					vege.protoId = (short)plants[(int)(pick * (double)plants.Length)];
					Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);
					Vector3 forward = rotation * Vector3.forward;
					Vector3 right = rotation * Vector3.right;
					// The point is offset in the tangent plane, normalized, then scaled by
					// QueryHeight so it sits on the terrain surface.
					Vector3 basePos = normal * height;
					Vector3 dir = (right * offsetX + forward * offsetY).normalized;
					float offsetDist = offsetLen * scatter;
					Vector3 offset = dir * (offsetDist * cellSize);
					Vector4 scaleRange = vegeScaleRanges[vege.protoId];
					// scaleY runs from 1-x to 1+y of the scale range: with x 0.2 and y 0.3, it
					// goes from 0.8 to 1.3. The XZ scale is also multiplied by scaleY.
					float scaleY = scaleRandW * (scaleRange.x + scaleRange.y) + (1f - scaleRange.x);
					float scaleXZ = (scaleRandZ * (scaleRange.z + scaleRange.w) + (1f - scaleRange.z)) * scaleY;
					vege.pos = (basePos + offset).normalized;
					height = data.QueryHeight(vege.pos);
					vege.pos *= height;
					// Aligns the model's up with the surface direction, then spins it by the
					// random angle around that up.
					vege.rot = Quaternion.FromToRotation(Vector3.up, vege.pos.normalized) * Quaternion.AngleAxis(angle, Vector3.up);
					vege.scl = new Vector3(scaleXZ, scaleY, scaleXZ);
					vege.modelIndex = (short)vegeProtos[vege.protoId].ModelIndex;
					vege.hash.InitHashBits(vege.pos.x, vege.pos.y, vege.pos.z);
					int vegeId = data.AddVegeData(vege);
					// vegeIds holds a single id per vertex, so a later grass tuft at this vertex
					// replaces it.
					data.vegeIds[i] = (ushort)vegeId;
				}
				if (chance < grassDensity && grasses != null && grasses.Length != 0)
				{
					vege.protoId = (short)grasses[(int)(pick * (double)grasses.Length)];
					Quaternion rotation2 = Quaternion.FromToRotation(Vector3.up, normal);
					Vector3 forward2 = rotation2 * Vector3.forward;
					Vector3 right2 = rotation2 * Vector3.right;
					Vector4 scaleRange2 = vegeScaleRanges[vege.protoId];
					// Each tuft takes six more draws, so these draws depend on whether grass was
					// placed.
					for (int j = 0; j < grassCount; j++)
					{
						float grassOffsetX = (float)random.NextDouble() - 0.5f;
						float grassOffsetY = (float)random.NextDouble() - 0.5f;
						float grassOffsetLen = (float)Math.Sqrt(random.NextDouble());
						float grassAngle = (float)random.NextDouble() * 360f;
						float grassScaleRandZ = (float)random.NextDouble();
						float grassScaleRandW = (float)random.NextDouble();
						// height holds the last QueryHeight result, which sets the length the
						// offset is added to before normalizing.
						Vector3 grassBasePos = normal * height;
						Vector3 grassDir = (right2 * grassOffsetX + forward2 * grassOffsetY).normalized;
						float grassOffsetDist = grassOffsetLen * grassScatter;
						Vector3 grassOffset = grassDir * (grassOffsetDist * cellSize);
						float grassScaleY = grassScaleRandW * (scaleRange2.x + scaleRange2.y) + (1f - scaleRange2.x);
						float grassScaleXZ = (grassScaleRandZ * (scaleRange2.z + scaleRange2.w) + (1f - scaleRange2.z)) * grassScaleY;
						vege.pos = (grassBasePos + grassOffset).normalized;
						height = data.QueryHeight(vege.pos);
						vege.pos *= height;
						vege.rot = Quaternion.FromToRotation(Vector3.up, vege.pos.normalized) * Quaternion.AngleAxis(grassAngle, Vector3.up);
						vege.scl = new Vector3(grassScaleXZ, grassScaleY, grassScaleXZ);
						vege.modelIndex = (short)vegeProtos[vege.protoId].ModelIndex;
						vege.hash.InitHashBits(vege.pos.x, vege.pos.y, vege.pos.z);
						int grassId = data.AddVegeData(vege);
						data.vegeIds[i] = (ushort)grassId;
					}
				}
			}
		}
	}

	public override void GenerateVeins()
	{
		// Holds the planet lock for the whole pass, including the shared veinVectors and tmp_vecs
		// fields.
		lock (this.planet)
		{
			ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
			if (themeProto != null)
			{
				// Skips four draws; the fifth seeds the birth points and the sixth seeds rnd,
				// which is used for placement.
				DotNet35Random random = new DotNet35Random(this.planet.seed);
				random.Next();
				random.Next();
				random.Next();
				random.Next();
				int randSeed = random.Next();
				DotNet35Random rnd = new DotNet35Random(random.Next());
				PlanetRawData data = this.planet.data;
				// Spacing in unit-sphere terms: 2.1 surface units divided by the radius.
				float veinSpacing = 2.1f / this.planet.radius;
				VeinProto[] veinProtos = PlanetModelingManager.veinProtos;
				int[] veinModelIndexs = PlanetModelingManager.veinModelIndexs;
				int[] veinModelCounts = PlanetModelingManager.veinModelCounts;
				int[] veinProducts = PlanetModelingManager.veinProducts;
				int[] veinSpots = new int[veinProtos.Length];
				float[] veinCounts = new float[veinProtos.Length];
				float[] veinOpacities = new float[veinProtos.Length];
				if (themeProto.VeinSpot != null)
				{
					// Theme arrays are copied starting at index 1, so each index equals its
					// EVeinType value. Math.Min stops a longer theme array from overrunning.
					Array.Copy(themeProto.VeinSpot, 0, veinSpots, 1, Math.Min(themeProto.VeinSpot.Length, veinSpots.Length - 1));
				}
				if (themeProto.VeinCount != null)
				{
					Array.Copy(themeProto.VeinCount, 0, veinCounts, 1, Math.Min(themeProto.VeinCount.Length, veinCounts.Length - 1));
				}
				if (themeProto.VeinOpacity != null)
				{
					Array.Copy(themeProto.VeinOpacity, 0, veinOpacities, 1, Math.Min(themeProto.VeinOpacity.Length, veinOpacities.Length - 1));
				}
				// rareCoef raises rare-vein odds: a larger value pushes 1-(1-p)^rareCoef closer to
				// 1.
				float rareCoef = 1f;
				switch (this.planet.star.type)
				{
				case EStarType.MainSeqStar:
					switch (this.planet.star.spectr)
					{
					case ESpectrType.M:
						rareCoef = 2.5f;
						break;
					case ESpectrType.K:
						rareCoef = 1f;
						break;
					case ESpectrType.G:
						rareCoef = 0.7f;
						break;
					case ESpectrType.F:
						rareCoef = 0.6f;
						break;
					case ESpectrType.A:
						rareCoef = 1f;
						break;
					case ESpectrType.B:
						rareCoef = 0.4f;
						break;
					case ESpectrType.O:
						rareCoef = 1.6f;
						break;
					}
					break;
				case EStarType.GiantStar:
					rareCoef = 2.5f;
					break;
				case EStarType.WhiteDwarf:
					rareCoef = 3.5f;
					// White dwarfs give types 9 and 10 at least two spots each, plus one more per
					// draw below about 0.45, up to 11 extra. Type 12 gets one spot, with each
					// extra at chance 0.5.
					veinSpots[9]++;
					veinSpots[9]++;
					for (int i = 1; i < 12; i++)
					{
						if (random.NextDouble() >= 0.44999998807907104)
						{
							break;
						}
						veinSpots[9]++;
					}
					veinCounts[9] = 0.7f;
					veinOpacities[9] = 1f;
					veinSpots[10]++;
					veinSpots[10]++;
					for (int j = 1; j < 12; j++)
					{
						if (random.NextDouble() >= 0.44999998807907104)
						{
							break;
						}
						veinSpots[10]++;
					}
					veinCounts[10] = 0.7f;
					veinOpacities[10] = 1f;
					veinSpots[12]++;
					for (int k = 1; k < 12; k++)
					{
						if (random.NextDouble() >= 0.5)
						{
							break;
						}
						veinSpots[12]++;
					}
					veinCounts[12] = 0.7f;
					veinOpacities[12] = 0.3f;
					break;
				case EStarType.NeutronStar:
					// Neutron stars and black holes add type 14, with each extra spot at chance
					// about 0.65.
					rareCoef = 4.5f;
					veinSpots[14]++;
					for (int l = 1; l < 12; l++)
					{
						if (random.NextDouble() >= 0.6499999761581421)
						{
							break;
						}
						veinSpots[14]++;
					}
					veinCounts[14] = 0.7f;
					veinOpacities[14] = 0.3f;
					break;
				case EStarType.BlackHole:
					rareCoef = 5f;
					veinSpots[14]++;
					for (int m = 1; m < 12; m++)
					{
						if (random.NextDouble() >= 0.6499999761581421)
						{
							break;
						}
						veinSpots[14]++;
					}
					veinCounts[14] = 0.7f;
					veinOpacities[14] = 0.3f;
					break;
				}
				// RareSettings holds four floats per rare vein: the chance at star index 0, the
				// chance elsewhere, the chance of each extra spot, and the count/opacity value.
				for (int n = 0; n < themeProto.RareVeins.Length; n++)
				{
					int rareVein = themeProto.RareVeins[n];
					float probability = (this.planet.star.index == 0) ? themeProto.RareSettings[n * 4] : themeProto.RareSettings[n * 4 + 1];
					float moreChance = themeProto.RareSettings[n * 4 + 2];
					float countOpacity = themeProto.RareSettings[n * 4 + 3];
					// Example: p 0.3 with rareCoef 2.5 gives 1-0.7^2.5 ≈ 0.59.
					probability = 1f - Mathf.Pow(1f - probability, rareCoef);
					countOpacity = 1f - Mathf.Pow(1f - countOpacity, rareCoef);
					if (random.NextDouble() < (double)probability)
					{
						veinSpots[rareVein]++;
						veinCounts[rareVein] = countOpacity;
						veinOpacities[rareVein] = countOpacity;
						for (int extra = 1; extra < 12; extra++)
						{
							if (random.NextDouble() >= (double)moreChance)
							{
								break;
							}
							veinSpots[rareVein]++;
						}
					}
				}
				bool isBirthPlanet = this.planet.galaxy.birthPlanetId == this.planet.id;
				if (isBirthPlanet)
				{
					this.planet.GenBirthPoints(data, randSeed);
				}
				float resourceCoef = this.planet.star.resourceCoef;
				bool isInfiniteResource = GameMain.data.gameDesc.isInfiniteResource;
				bool isRareResource = GameMain.data.gameDesc.isRareResource;
				// The birth planet keeps two thirds. With rare resources, a coefficient above 1 is
				// compressed and then cut: 2 → 2^0.8 ≈ 1.74 → about 1.22.
				if (isBirthPlanet)
				{
					resourceCoef *= 0.6666667f;
				}
				else if (isRareResource)
				{
					if (resourceCoef > 1f)
					{
						resourceCoef = Mathf.Pow(resourceCoef, 0.8f);
					}
					resourceCoef *= 0.7f;
				}
				float amountScale = 1f;
				amountScale *= 1.1f;
				// The fields are reused between calls, so they are cleared first.
				Array.Clear(this.veinVectors, 0, this.veinVectors.Length);
				Array.Clear(this.veinVectorTypes, 0, this.veinVectorTypes.Length);
				this.veinVectorCount = 0;
				// Non-oil candidates are pulled toward this vector. On the birth planet it points
				// at the birth point with length 0.75; elsewhere it has a random direction with a
				// flattened y and a length of 0.2 to 0.6.
				Vector3 biasVector;
				if (isBirthPlanet)
				{
					biasVector = this.planet.birthPoint;
					biasVector.Normalize();
					biasVector *= 0.75f;
				}
				else
				{
					biasVector.x = (float)rnd.NextDouble() * 2f - 1f;
					biasVector.y = (float)rnd.NextDouble() - 0.5f;
					biasVector.z = (float)rnd.NextDouble() * 2f - 1f;
					biasVector.Normalize();
					biasVector *= (float)(rnd.NextDouble() * 0.4 + 0.2);
				}
				this.planet.veinBiasVector = biasVector;
				// The birth planet's first two groups are fixed as Iron and Copper at the birth
				// resource points.
				if (isBirthPlanet)
				{
					this.veinVectorTypes[0] = EVeinType.Iron;
					this.veinVectors[0] = this.planet.birthResourcePoint0;
					this.veinVectorTypes[1] = EVeinType.Copper;
					this.veinVectors[1] = this.planet.birthResourcePoint1;
					this.veinVectorCount = 2;
				}
				for (int typeIndex = 1; typeIndex < 15; typeIndex++)
				{
					if (this.veinVectorCount >= this.veinVectors.Length)
					{
						break;
					}
					EVeinType veinType = (EVeinType)typeIndex;
					int spotCount = veinSpots[typeIndex];
					if (spotCount > 1)
					{
						// Next(-1, 2) returns -1, 0 or 1, so counts above one vary by one spot.
						spotCount += rnd.Next(-1, 2);
					}
					for (int spot = 0; spot < spotCount; spot++)
					{
						int attempts = 0;
						Vector3 candidate = Vector3.zero;
						bool found = false;
						// After 200 rejected tries the spot is dropped.
						while (attempts++ < 200)
						{
							candidate.x = (float)rnd.NextDouble() * 2f - 1f;
							candidate.y = (float)rnd.NextDouble() * 2f - 1f;
							candidate.z = (float)rnd.NextDouble() * 2f - 1f;
							if (veinType != EVeinType.Oil)
							{
								candidate += biasVector;
							}
							candidate.Normalize();
							float height = data.QueryHeight(candidate);
							// Candidates below the radius are rejected. Oil needs at least
							// radius+0.5, types up to Copper must stay at or below radius+0.7, and
							// Silicium and Titanium must be above it.
							if (height < this.planet.radius)
							{
								continue;
							}
							if (veinType == EVeinType.Oil && height < this.planet.radius + 0.5f)
							{
								continue;
							}
							if (veinType <= EVeinType.Copper && height > this.planet.radius + 0.7f)
							{
								continue;
							}
							if ((veinType == EVeinType.Silicium || veinType == EVeinType.Titanium) && height <= this.planet.radius + 0.7f)
							{
								continue;
							}
							bool tooClose = false;
							// The squared threshold makes the minimum distance 10 spacings for oil
							// and 14 for others: with radius 200 that is 0.105 or 0.147 on the
							// unit sphere.
							float minDistance = (veinType == EVeinType.Oil) ? 100f : 196f;
							for (int other = 0; other < this.veinVectorCount; other++)
							{
								if ((this.veinVectors[other] - candidate).sqrMagnitude < veinSpacing * veinSpacing * minDistance)
								{
									tooClose = true;
									break;
								}
							}
							if (!tooClose)
							{
								found = true;
								break;
							}
						}
						if (found)
						{
							this.veinVectors[this.veinVectorCount] = candidate;
							this.veinVectorTypes[this.veinVectorCount] = veinType;
							this.veinVectorCount++;
							if (this.veinVectorCount == this.veinVectors.Length)
							{
								break;
							}
						}
					}
				}
				// Resets the vein cursor to 1 before any vein is added.
				data.veinCursor = 1;
				this.tmp_vecs.Clear();
				VeinData vein = default(VeinData);
				for (int group = 0; group < this.veinVectorCount; group++)
				{
					this.tmp_vecs.Clear();
					Vector3 center = this.veinVectors[group].normalized;
					EVeinType groupType = this.veinVectorTypes[group];
					int groupTypeIndex = (int)groupType;
					Quaternion rotation = Quaternion.FromToRotation(Vector3.up, center);
					Vector3 right = rotation * Vector3.right;
					Vector3 forward = rotation * Vector3.forward;
					this.tmp_vecs.Add(Vector2.zero);
					// targetCount is veinCounts times 20..24: a count of 1 gives 20 to 24 veins.
					// Oil always forms a single vein.
					int targetCount = Mathf.RoundToInt(veinCounts[groupTypeIndex] * (float)rnd.Next(20, 25));
					if (groupType == EVeinType.Oil)
					{
						targetCount = 1;
					}
					float opacity = veinOpacities[groupTypeIndex];
					// The birth planet's first two groups are fixed at six veins with opacity 0.2.
					if (isBirthPlanet && group < 2)
					{
						targetCount = 6;
						opacity = 0.2f;
					}
					int iterations = 0;
					while (iterations++ < 20)
					{
						int count = this.tmp_vecs.Count;
						// The count is taken before the pass, so only points that existed at the
						// start of the pass spawn new ones.
						for (int k = 0; k < count; k++)
						{
							if (this.tmp_vecs.Count >= targetCount)
							{
								break;
							}
							// Points more than 6 units from the centre stop spawning.
							if (!(this.tmp_vecs[k].sqrMagnitude > 36f))
							{
								double angle = rnd.NextDouble() * 3.141592653589793 * 2.0;
								Vector2 step = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
								// Adding 0.2 of the point's position tilts each unit step outward,
								// so clusters grow away from the centre.
								step += this.tmp_vecs[k] * 0.2f;
								step.Normalize();
								Vector2 next = this.tmp_vecs[k] + step;
								bool overlaps = false;
								for (int existing = 0; existing < this.tmp_vecs.Count; existing++)
								{
									// A new point is dropped if it lies within √0.85 ≈ 0.92 of any
									// existing point.
									if ((this.tmp_vecs[existing] - next).sqrMagnitude < 0.85f)
									{
										overlaps = true;
										break;
									}
								}
								if (!overlaps)
								{
									this.tmp_vecs.Add(next);
								}
							}
						}
						if (this.tmp_vecs.Count >= targetCount)
						{
							break;
						}
					}
					float coef = resourceCoef;
					if (groupType == EVeinType.Oil)
					{
						coef = Mathf.Pow(resourceCoef, 0.5f);
					}
					// Oil uses the square root of the coefficient. Example: opacity 0.2 with coef
					// 1 gives 20000; any result is raised to at least 20.
					int baseAmount = Mathf.RoundToInt(opacity * 100000f * coef);
					if (baseAmount < 20)
					{
						baseAmount = 20;
					}
					// Example: base 20000 gives spread 15000 and amounts 5000..35000; base 1000
					// gives spread 937 and amounts 63..1937.
					int spread = (baseAmount < 16000) ? Mathf.FloorToInt((float)baseAmount * 0.9375f) : 15000;
					int minAmount = baseAmount - spread;
					int maxAmount = baseAmount + spread + 1;
					for (int v = 0; v < this.tmp_vecs.Count; v++)
					{
						// Cluster coordinates lie on the tangent plane at the centre and are
						// scaled by veinSpacing.
						Vector3 offset = (this.tmp_vecs[v].x * right + this.tmp_vecs[v].y * forward) * veinSpacing;
						vein.type = groupType;
						// Group indices start at 1.
						vein.groupIndex = (short)(group + 1);
						// The upper bound is exclusive, so the model index falls within the type's
						// modelCount models.
						vein.modelIndex = (short)rnd.Next(veinModelIndexs[groupTypeIndex], veinModelIndexs[groupTypeIndex] + veinModelCounts[groupTypeIndex]);
						vein.amount = Mathf.RoundToInt((float)rnd.Next(minAmount, maxAmount) * amountScale);
						if (groupType != EVeinType.Oil)
						{
							vein.amount = Mathf.RoundToInt((float)vein.amount * DSPGame.GameDesc.resourceMultiplier);
						}
						else
						{
							vein.amount = Mathf.RoundToInt((float)vein.amount * DSPGame.GameDesc.oilAmountMultiplier);
						}
						// Multipliers can round the amount to zero, so it is raised to at least 1.
						if (vein.amount < 1)
						{
							vein.amount = 1;
						}
						if (isInfiniteResource && vein.type != EVeinType.Oil)
						{
							vein.amount = 1000000000;
						}
						vein.productId = veinProducts[groupTypeIndex];
						vein.pos = center + offset;
						if (vein.type == EVeinType.Oil)
						{
							vein.pos = this.planet.aux.RawSnap(vein.pos);
						}
						vein.minerCount = 0;
						float surfaceHeight = data.QueryHeight(vein.pos);
						data.EraseVegetableAtPoint(vein.pos);
						vein.pos = vein.pos.normalized * surfaceHeight;
						// On planets with a water item, veins below the radius are not added,
						// although their vegetation has already been erased.
						if (this.planet.waterItemId == 0 || surfaceHeight >= this.planet.radius)
						{
							data.AddVeinData(vein);
						}
					}
				}
				this.tmp_vecs.Clear();
			}
		}
	}

	/// <summary>
	/// Holds at most 512 cluster centres across all types; the placement loops stop when it is
	/// full.
	/// </summary>
	private Vector3[] veinVectors = new Vector3[512];

	private EVeinType[] veinVectorTypes = new EVeinType[512];

	private int veinVectorCount;

	/// <summary>
	/// Scratch list of 2D cluster offsets, in units of veinSpacing, refilled for each group.
	/// </summary>
	private List<Vector2> tmp_vecs = new List<Vector2>(100);
}
