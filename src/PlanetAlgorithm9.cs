/*
 * Builds a planet's surface in two passes that share a seeded random sequence. GenerateTerrain
 * samples two simplex noise fields at each vertex, scaled by planet.radius, and stores a height in
 * heightData and a biome value in biomoData. modX sets the frequency of one noise sample, and modY
 * sets how deep terrain must sit before it blends toward a second profile. GenerateVegetables
 * reads the heightData and biomoData that GenerateTerrain writes, so it relies on that pass having
 * run first. It then visits a quarter of the grid and places theme vegetation in two tiers,
 * drawing every choice from random2 so the same seed always gives the same result.
 */
using System;
using UnityEngine;

public class PlanetAlgorithm9 : PlanetAlgorithm
{
	public override void GenerateTerrain(double modX, double modY)
	{
		double num13 = 0.01;
		double num14 = 0.012;
		double num15 = 0.01;
		double num16 = 3.0;
		double num17 = -0.2;
		double num18 = 0.9;
		double num19 = 0.5;
		double num20 = 2.5;
		double num21 = 0.3;
		// The same planet.seed gives the same two noise seeds, so the terrain can be reproduced.
		DotNet35Random random = new DotNet35Random(planet.seed);
		int seed = random.Next();
		int seed2 = random.Next();
		SimplexNoise simplexNoise = new SimplexNoise(seed);
		SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
		PlanetRawData data = planet.data;
		for (int i = 0; i < data.dataLength; i++)
		{
			double num = data.vertices[i].x * planet.radius;
			double num2 = data.vertices[i].y * planet.radius;
			double num3 = data.vertices[i].z * planet.radius;
			double num4 = 0.0;
			// Six-octave base relief. Its y frequency (0.012*0.5=0.006) is lower than its x and z
			// frequency (0.01*0.75=0.0075), so features stretch along y.
			double num6 = simplexNoise.Noise3DFBM(num * num13 * 0.75, num2 * num14 * 0.5, num3 * num15 * 0.75, 6, 0.5, 2.0) * num16 + num17;
			double num7 = simplexNoise2.Noise3DFBM(num * 0.0025, num2 * 0.0025, num3 * 0.0025, 3, 0.5, 2.0) * num16 * num18 + num19;
			double num8 = ((!(num7 > 0.0)) ? num7 : (num7 * 0.5));
			double num9 = num6 + num8;
			// Uneven scaling deepens lows and flattens highs: -0.5 becomes -0.8, while 0.5 becomes
			// 0.25.
			double num10 = ((!(num9 > 0.0)) ? (num9 * 1.6) : (num9 * 0.5));
			double num11 = ((!(num10 > 0.0)) ? Maths.Levelize2(num10, 0.5, 0.0) : Maths.Levelize3(num10, 0.7, 0.0));
			num11 += 0.618;
			// Values below -1 are steepened much harder, so -1.2 becomes -4.8 while 0.4 becomes
			// 0.6.
			num11 = ((!(num11 > -1.0)) ? (num11 * 4.0) : (num11 * 1.5));
			double num12 = simplexNoise2.Noise3DFBM(num * num13 * 2.5, num2 * num14 * 8.0, num3 * num15 * 2.5, 2, 0.5, 2.0) * 0.6 - 0.3;
			// The biome input is built from num10, not the levelized num11, so biome follows the
			// unshaped relief plus a fine noise band.
			double num26 = num10 * num20 + num12 + num21;
			double x = Maths.Levelize(num26 + 0.7, 1.0, 0.0);
			double num23 = simplexNoise.Noise3DFBM(num * num13 * modX, num2 * num14 * modX, num3 * num15 * modX, 6, 0.5, 2.0) * num16 + num17;
			double num24 = simplexNoise2.Noise3DFBM(num * 0.0025, num2 * 0.0025, num3 * 0.0025, 3, 0.5, 2.0) * num16 * num18 + num19;
			double num25 = ((!(num24 > 0.0)) ? num24 : (num24 * 0.5));
			// Second profile. When num23+num25=0 this gives 0.65^6≈0.0754, so
			// num22≈0.0754*24-24≈-22.19.
			double num22 = (num23 + num25 + 5.0) * 0.13;
			num22 = Math.Pow(num22, 6.0) * 24.0 - 24.0;
			// The blend weight is 0 while num11 ≥ -modY and reaches 1 five units further down. For
			// example, modY=2 and num11=-4.5 give |−2.5|/5=0.5.
			double num30 = ((num11 >= -modY) ? 0.0 : Math.Pow(Math.Min(Math.Abs(num11 + modY) / 5.0, 1.0), 1.0));
			num4 = num11 * (1.0 - num30) + num22 * num30;
			num4 = ((!(num4 > 0.0)) ? num4 : (num4 * 0.5));
			// Only values above zero are quartered, and the floor of -0.99 keeps this factor from
			// going below -1.
			double num27 = simplexNoise2.Noise3DFBM(num * num13 * 1.5, num2 * num14 * 2.0, num3 * num15 * 1.5, 6, 0.5, 2.0) * num16 + num17;
			num27 = Math.Max(num27 + 1.0, -0.99);
			num27 = ((!(num27 > 0.0)) ? num27 : (num27 * 0.25));
			// Biome values in [0,1] pass through unchanged. Values above 1 are remapped: with
			// num28=1.5 and num27=0.4 the result is 0.5*0.4*1.15+1=1.23, capped at 2.
			double num28 = Math.Max(x, 0.0);
			float num29 = Mathf.Clamp01((float)(num28 - 1.0));
			num28 = ((!(num28 > 1.0)) ? num28 : ((double)num29 * num27 * 1.15 + 1.0));
			num28 = Math.Min(num28, 2.0);
			// Height is stored in hundredths of a unit. Radius 200 with num4=-3 gives
			// (197.2)*100=19720.
			data.heightData[i] = (ushort)((planet.radius + num4 + 0.2) * 100.0);
			// biomoData also holds hundredths, clamped to 0..200 so it fits in a byte.
			data.biomoData[i] = (byte)Mathf.Clamp((float)(num28 * 100.0), 0f, 200f);
		}
	}

	public override void GenerateVegetables()
	{
		ThemeProto themeProto = LDB.themes.Select(planet.theme);
		if (themeProto == null)
		{
			return;
		}
		int[] array = themeProto.Vegetables0;
		int[] array2 = themeProto.Vegetables1;
		int[] array3 = themeProto.Vegetables2;
		int[] array4 = themeProto.Vegetables3;
		int[] array5 = themeProto.Vegetables4;
		int[] array6 = themeProto.Vegetables5;
		float num = 1.3f;
		float num2 = -0.5f;
		float num2b = 2.5f;
		float num3 = 4f;
		float num4 = 0.5f;
		float num5 = 1f;
		float num6 = 2f;
		float num7 = -0.2f;
		float num8 = 1.4f;
		DotNet35Random random = new DotNet35Random(planet.seed);
		// These three discarded draws keep random2 separate from the two terrain seeds taken by
		// GenerateTerrain from the same planet.seed.
		random.Next();
		random.Next();
		random.Next();
		DotNet35Random random2 = new DotNet35Random(random.Next());
		SimplexNoise simplexNoise = new SimplexNoise(random2.Next());
		SimplexNoise simplexNoise2 = new SimplexNoise(random2.Next());
		PlanetRawData data = planet.data;
		int stride = data.stride;
		int num9 = stride / 2;
		// Circumference divided by precision*4 gives a grid spacing. This spacing scales every
		// placement offset below.
		float num10 = planet.radius * 3.14159f * 2f / (data.precision * 4);
		VegeData vegeData = default(VegeData);
		VegeProto[] array7 = PlanetModelingManager.vegeProtos;
		Vector4[] array8 = PlanetModelingManager.vegeScaleRanges;
		_ = PlanetModelingManager.vegeHps;
		for (int i = 0; i < data.dataLength; i++)
		{
			int num11 = i % stride;
			int num12 = i / stride;
			// Indices past the middle row or column shift down by one. With stride 10 (num9=5),
			// columns 5 and 6 both map to 5 and pass the odd test.
			if (num11 > num9)
			{
				num11--;
			}
			if (num12 > num9)
			{
				num12--;
			}
			// Only cells whose adjusted row and column are both odd are used, which is roughly one
			// cell in four.
			if (num11 % 2 != 1 || num12 % 2 != 1)
			{
				continue;
			}
			Vector3 vector = data.vertices[i];
			double num13 = data.vertices[i].x * planet.radius;
			double num14 = data.vertices[i].y * planet.radius;
			double num15 = data.vertices[i].z * planet.radius;
			// Heights are converted back from hundredths to world units: the centre and its eight
			// neighbours.
			float num16 = (float)data.heightData[i] * 0.01f;
			float num17 = (float)data.heightData[i + 1 + stride] * 0.01f;
			float num18 = (float)data.heightData[i - 1 + stride] * 0.01f;
			float num19 = (float)data.heightData[i + 1 - stride] * 0.01f;
			float num20 = (float)data.heightData[i - 1 - stride] * 0.01f;
			float num21 = (float)data.heightData[i + 1] * 0.01f;
			float num22 = (float)data.heightData[i - 1] * 0.01f;
			float num23 = (float)data.heightData[i + stride] * 0.01f;
			float num24 = (float)data.heightData[i - stride] * 0.01f;
			float num25 = (float)data.biomoData[i] * 0.01f;
			// If the centre or any neighbour is below radius+0.15, the cell is treated as low
			// ground.
			float num26 = planet.radius + 0.15f;
			bool flag = false;
			if (num16 < num26)
			{
				flag = true;
			}
			else if (num17 < num26)
			{
				flag = true;
			}
			else if (num18 < num26)
			{
				flag = true;
			}
			else if (num19 < num26)
			{
				flag = true;
			}
			else if (num20 < num26)
			{
				flag = true;
			}
			else if (num21 < num26)
			{
				flag = true;
			}
			else if (num22 < num26)
			{
				flag = true;
			}
			else if (num23 < num26)
			{
				flag = true;
			}
			else if (num24 < num26)
			{
				flag = true;
			}
			// Low cells are skipped entirely when the theme has no Vegetables5 list.
			if (flag && (array6 == null || array6.Length == 0))
			{
				continue;
			}
			// Only the four diagonal neighbours are compared. A height step over 0.2 blocks the
			// large tier.
			bool flag2 = true;
			if (diff(num16, num17) > 0.2f)
			{
				flag2 = false;
			}
			if (diff(num16, num18) > 0.2f)
			{
				flag2 = false;
			}
			if (diff(num16, num19) > 0.2f)
			{
				flag2 = false;
			}
			if (diff(num16, num20) > 0.2f)
			{
				flag2 = false;
			}
			// All eight draws happen before any branch, so every cell past this point consumes
			// them in the same order. Reordering them changes every later placement. Squaring
			// num27 favours lower list indices, and the square root on num31 spreads offsets
			// evenly over a disc.
			double num27 = random2.NextDouble();
			num27 *= num27;
			double num28 = random2.NextDouble();
			float num29 = (float)random2.NextDouble() - 0.5f;
			float num30 = (float)random2.NextDouble() - 0.5f;
			float num31 = (float)Math.Sqrt(random2.NextDouble());
			float num32 = (float)random2.NextDouble() * 360f;
			float num33 = (float)random2.NextDouble();
			float num34 = (float)random2.NextDouble();
			float num35 = 1f;
			float num36 = 0.5f;
			float num37 = 1f;
			int[] array9;
			// Large-tier settings: biome below 0.8 uses Vegetables0 with its noise scale and bias,
			// otherwise Vegetables1. Low cells get no large tier.
			if (!flag)
			{
				if (num25 < 0.8f)
				{
					array9 = array;
					num35 = num;
					num36 = num2;
					num37 = num2b;
				}
				else
				{
					array9 = array2;
					num35 = num3;
					num36 = num4;
					num37 = num5;
				}
			}
			else
			{
				array9 = null;
			}
			int[] vegetable;
			double num38;
			double num39;
			// num41 is the threshold for the large tier and num42 for the small tier, each a noise
			// field scaled and biased per branch.
			double num41 = simplexNoise.Noise((double)num13 * 0.07, (double)num14 * 0.07, (double)num15 * 0.07) * (double)num35 + (double)num36 + 0.5;
			double num42 = simplexNoise2.Noise((double)num13 * 0.4, (double)num14 * 0.4, (double)num15 * 0.4) * (double)num6 + (double)num7 + 0.5;
			double num43 = num42 - 0.55;
			double num44 = num42 - 1.1;
			if (!flag)
			{
				// Higher biome picks denser small lists. Above 1, Vegetables2 places 4 items, or 2
				// when the theme has Vegetables5.
				if ((double)num25 > 1.0)
				{
					vegetable = array3;
					num38 = num42;
					num39 = 4.0;
					if (array6 != null && array6.Length > 0)
					{
						num39 = 2.0;
					}
				}
				else if ((double)num25 > 0.5)
				{
					vegetable = array4;
					num38 = num43;
					num39 = 1.0;
				}
				else if ((double)num25 > 0.0)
				{
					vegetable = array5;
					num38 = num43;
					num39 = 1.0;
				}
				else
				{
					vegetable = null;
					num38 = num42;
					num39 = 1.0;
				}
			}
			else
			{
				// Low cells continue only if their centre lies strictly between 1 and 2.2 units
				// under the threshold, for example 197.95..199.15 at radius 200.
				if (!(num16 < num26 - 1f) || !(num16 > num26 - 2.2f))
				{
					continue;
				}
				vegetable = array6;
				num38 = num44;
				num39 = 1.0;
			}
			if (flag2 && num28 < num41 && array9 != null && array9.Length > 0)
			{
				// num27 is below 1, so the index stays inside array9.
				vegeData.protoId = (short)array9[(int)(num27 * (double)array9.Length)];
				Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, vector);
				Vector3 vector2 = quaternion * Vector3.forward;
				Vector3 vector3 = quaternion * Vector3.right;
				Vector4 vector4 = array8[(int)vegeData.protoId];
				Vector3 vector5 = vector * num16;
				// The offset lies in the tangent plane and has length num31*num37*num10.
				Vector3 vector6 = (vector3 * num29 + vector2 * num30).normalized * (num31 * num37 * num10);
				// Height scale lies in [1-x, 1+y]: with x=0.2, y=0.3 and num34=0.5 it is 1.05.
				// Width is its own range multiplied by this height scale.
				float num45 = num34 * (vector4.x + vector4.y) + (1f - vector4.x);
				float num46 = (num33 * (vector4.z + vector4.w) + (1f - vector4.z)) * num45;
				vegeData.pos = (vector5 + vector6).normalized;
				// The offset point is pushed back onto the queried surface so the item sits on the
				// terrain.
				num16 = data.QueryHeight(vegeData.pos);
				vegeData.pos *= num16;
				// The item's up axis is aligned with the surface normal, then given a random spin
				// about that axis.
				vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(num32, Vector3.up);
				vegeData.scl = new Vector3(num46, num45, num46);
				vegeData.modelIndex = (short)array7[vegeData.protoId].ModelIndex;
				vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
				int vegeId = data.AddVegeData(vegeData);
				data.vegeIds[i] = (ushort)vegeId;
			}
			if (!(num28 < num38) || vegetable == null || vegetable.Length == 0)
			{
				continue;
			}
			vegeData.protoId = (short)vegetable[(int)(num27 * (double)vegetable.Length)];
			Quaternion quaternion2 = Quaternion.FromToRotation(Vector3.up, vector);
			Vector3 vector7 = quaternion2 * Vector3.forward;
			Vector3 vector8 = quaternion2 * Vector3.right;
			Vector4 vector9 = array8[vegeData.protoId];
			// num39 sets how many small items this cell receives. Each draws six fresh values.
			for (int j = 0; (double)j < num39; j++)
			{
				float num47 = (float)random2.NextDouble() - 0.5f;
				float num48 = (float)random2.NextDouble() - 0.5f;
				float num49 = (float)Math.Sqrt(random2.NextDouble());
				float num50 = (float)random2.NextDouble() * 360f;
				float num51 = (float)random2.NextDouble();
				float num52 = (float)random2.NextDouble();
				Vector3 vector10 = vector * num16;
				Vector3 vector11 = (vector8 * num47 + vector7 * num48).normalized * (num49 * num8 * num10);
				float num53 = num52 * (vector9.x + vector9.y) + (1f - vector9.x);
				float num54 = (num51 * (vector9.z + vector9.w) + (1f - vector9.z)) * num53;
				vegeData.pos = (vector10 + vector11).normalized;
				// Low cells place items at the fixed threshold height instead of the terrain
				// height.
				num16 = ((!flag) ? data.QueryHeight(vegeData.pos) : num26);
				vegeData.pos *= num16;
				vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(num50, Vector3.up);
				vegeData.scl = new Vector3(num54, num53, num54);
				vegeData.modelIndex = (short)array7[vegeData.protoId].ModelIndex;
				vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
				int vegeId2 = data.AddVegeData(vegeData);
				data.vegeIds[i] = (ushort)vegeId2;
			}
		}
	}

	/// <summary>
	/// Absolute difference of two floats.
	/// </summary>
	private static float diff(float a, float b)
	{
		return (!(a > b)) ? (b - a) : (a - b);
	}
}
