/*
 * Fills a planet's per-vertex height and biome values from seeded simplex noise, then scatters
 * vegetation instances over that grid. GenerateTerrain must run first, because GenerateVegetables
 * reads the heightData and biomoData it writes and picks plant groups by those values. Both
 * methods derive their noise seeds from planet.seed through DotNet35Random, so the same seed
 * yields the same terrain and placements. Each placed instance is added through data.AddVegeData,
 * and the returned id is recorded in vegeIds.
 */
using System;
using UnityEngine;

public class PlanetAlgorithm6 : PlanetAlgorithm
{
	public override void GenerateTerrain(double modX, double modY)
	{
		// Two draws from the planet seed feed two noise fields, and the order of the Next calls
		// decides which field gets which seed.
		DotNet35Random dotNet35Random = new DotNet35Random(this.planet.seed);
		int seed = dotNet35Random.Next();
		int seed2 = dotNet35Random.Next();
		SimplexNoise simplexNoise = new SimplexNoise(seed);
		SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
		PlanetRawData data = this.planet.data;
		for (int i = 0; i < data.dataLength; i++)
		{
			double x = data.vertices[i].x * this.planet.radius;
			double y = data.vertices[i].y * this.planet.radius;
			double z = data.vertices[i].z * this.planet.radius;
			double num = 0.0;
			double num2 = 0.0;
			// Levelize of the scaled position plus small noise offsets gives warped coordinates,
			// so the second field sampled at them forms irregular lines.
			double num3 = Maths.Levelize(x * 0.007, 1.0, 0.0);
			double num4 = Maths.Levelize(y * 0.007, 1.0, 0.0);
			double num5 = Maths.Levelize(z * 0.007, 1.0, 0.0);
			num3 += simplexNoise.Noise(x * 0.05, y * 0.05, z * 0.05) * 0.04;
			num4 += simplexNoise.Noise(y * 0.05, z * 0.05, x * 0.05) * 0.04;
			num5 += simplexNoise.Noise(z * 0.05, x * 0.05, y * 0.05) * 0.04;
			// num6 is near zero along those lines; num7 maps it to a mask that is 1 where num6 is
			// at most 0.06 and 0 from 0.16 up, then squares it to sharpen the edge.
			double num6 = Math.Abs(simplexNoise2.Noise(num3, num4, num5));
			double num7 = (0.16 - num6) * 10.0;
			num7 = ((num7 > 0.0) ? ((num7 > 1.0) ? 1.0 : num7) : 0.0);
			num7 *= num7;
			// A large-scale FBM mask, clamped to 0..1, scales how deeply the lines cut down.
			double num8 = (simplexNoise.Noise3DFBM(y * 0.005, z * 0.005, x * 0.005, 4, 0.5, 2.0) + 0.22) * 5.0;
			num8 = ((num8 > 0.0) ? ((num8 > 1.0) ? 1.0 : num8) : 0.0);
			double num9 = Math.Abs(simplexNoise2.Noise3DFBM(num3 * 1.5, num4 * 1.5, num5 * 1.5, 2, 0.5, 2.0));
			num -= num7 * 1.2 * num8;
			// Bumps are added only where the cut term was zero, that is where num7 or num8 is 0.
			if (num >= 0.0)
			{
				num += num6 * 0.25 + num9 * 0.6;
			}
			num -= 0.1;
			// Below -0.3, the depth t is clamped to 1 and passed through the smoothstep 3t²-2t³,
			// which scales a drop of up to 3.7. For example, num = -0.8 gives t = 0.5, smoothstep
			// 0.5 and num = -2.15.
			double num10 = -0.3 - num;
			if (num10 > 0.0)
			{
				num10 = ((num10 > 1.0) ? 1.0 : num10);
				num10 = (3.0 - num10 - num10) * num10 * num10;
				num = -0.3 - (num10 * 3.700000047683716);
			}
			double num11 = (num7 > 0.30000001192092896) ? num7 : 0.30000001192092896;
			num11 = Maths.Levelize(num11, 0.7, 0.0);
			// Values at or below -0.8 are replaced by a value built from num11 and num6, and the
			// next step floors the result at -1.2.
			num = ((num > -0.800000011920929) ? num : ((-num11 - num6) * 0.8999999761581421));
			num = ((num > -1.2000000476837158) ? num : -1.2000000476837158);
			// The biome value grows with num6 and with depth inside the lines; results strictly
			// between 1.7 and 2 are snapped to 2.
			num2 = num * num7;
			num2 += num6 * 2.1 + 0.800000011920929;
			if (num2 > 1.7000000476837158 && num2 < 2.0)
			{
				num2 = 2.0;
			}
			// Height is stored in hundredths: radius 200 and num 0 give (200 + 0 + 0.2) * 100 =
			// 20020. Biome is stored times 100 and clamped to 0..200.
			data.heightData[i] = (ushort)((this.planet.radius + num + 0.2) * 100.0);
			data.biomoData[i] = (byte)Mathf.Clamp((float)(num2 * 100.0), 0f, 200f);
		}
	}

	public override void GenerateVegetables()
	{
		// Without a theme there are no vegetable lists, so nothing is placed.
		ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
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
		// These set noise amplitude, offset and scatter spread: num to num3 serve the low-biome
		// group and num4 to num6 the others. num7 and num8 shape the second noise, and scaleFixer
		// is the second group's spread.
		float num = 1.3f;
		float num2 = -0.5f;
		float num3 = 2.5f;
		float num4 = 4f;
		float num5 = 0.5f;
		float num6 = 1f;
		float num7 = 2f;
		float num8 = -0.2f;
		float scaleFixer = 1.4f;
		// Three draws are skipped before the fourth seeds the placement generator, so these seeds
		// differ from the two that GenerateTerrain takes from the same planet seed.
		DotNet35Random dotNet35Random = new DotNet35Random(this.planet.seed);
		dotNet35Random.Next();
		dotNet35Random.Next();
		dotNet35Random.Next();
		DotNet35Random dotNet35Random2 = new DotNet35Random(dotNet35Random.Next());
		int seed = dotNet35Random2.Next();
		int seed2 = dotNet35Random2.Next();
		SimplexNoise simplexNoise = new SimplexNoise(seed);
		SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
		PlanetRawData data = this.planet.data;
		int stride = data.stride;
		int num9 = stride / 2;
		// Circumference divided by precision*4 gives the unit distance for scattering an instance
		// away from its vertex.
		float num10 = this.planet.radius * 3.14159f * 2f / (data.precision * 4f);
		VegeData vegeData = default(VegeData);
		VegeProto[] protos = PlanetModelingManager.vegeProtos;
		Vector4[] vegeScaleRanges = PlanetModelingManager.vegeScaleRanges;
		for (int i = 0; i < data.dataLength; i++)
		{
			int num11 = i % stride;
			int num12 = i / stride;
			// Indices past the middle shift down by one before the odd test, so the odd-odd
			// pattern is counted separately on each side of the middle row and column. Only those
			// vertices become candidates.
			if (num11 > num9)
			{
				num11--;
			}
			if (num12 > num9)
			{
				num12--;
			}
			if (num11 % 2 == 1 && num12 % 2 == 1)
			{
				Vector3 vector = data.vertices[i];
				double num13 = data.vertices[i].x * this.planet.radius;
				double num14 = data.vertices[i].y * this.planet.radius;
				double num15 = data.vertices[i].z * this.planet.radius;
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
				float num26 = this.planet.radius + 0.2f;
				// A candidate qualifies only when the whole 3x3 block is at least radius + 0.2,
				// which is the stored height for a terrain value of 0.
				if (num16 >= num26 && num17 >= num26 && num18 >= num26 && num19 >= num26 && num20 >= num26 && num21 >= num26 && num22 >= num26 && num23 >= num26 && num24 >= num26)
				{
					// flag checks only the four diagonal neighbours and gates only the first
					// group.
					bool flag = true;
					if (diff(num16, num17) > 0.2f)
					{
						flag = false;
					}
					if (diff(num16, num18) > 0.2f)
					{
						flag = false;
					}
					if (diff(num16, num19) > 0.2f)
					{
						flag = false;
					}
					if (diff(num16, num20) > 0.2f)
					{
						flag = false;
					}
					// All eight values are drawn for every qualifying vertex, even when nothing is
					// placed, which keeps the sequence for later vertices fixed. Squaring num27
					// biases the list index toward early entries.
					double num27 = dotNet35Random2.NextDouble();
					num27 *= num27;
					double num28 = dotNet35Random2.NextDouble();
					float num29 = (float)dotNet35Random2.NextDouble() - 0.5f;
					float num30 = (float)dotNet35Random2.NextDouble() - 0.5f;
					float num31 = (float)Math.Sqrt(dotNet35Random2.NextDouble());
					float num32 = (float)dotNet35Random2.NextDouble() * 360f;
					float num33 = (float)dotNet35Random2.NextDouble();
					float num34 = (float)dotNet35Random2.NextDouble();
					float num35 = 1f;
					float num36 = 0.5f;
					float extraYOffset = 1f;
					int[] array7;
					// A biome value under 0.8 selects Vegetables0, under 2 selects Vegetables1,
					// and anything higher selects Vegetables5.
					if (num25 < 0.8f)
					{
						array7 = array;
						num35 = num;
						num36 = num2;
						extraYOffset = num3;
					}
					else if (num25 < 2f)
					{
						array7 = array2;
						num35 = num4;
						num36 = num5;
						extraYOffset = num6;
					}
					else
					{
						array7 = array6;
						num35 = num4;
						num36 = num5;
						extraYOffset = num6;
					}
					int[] array8;
					double num38;
					int num39;
					// An instance is placed when num28 falls below num37, so higher noise here
					// means denser cover.
					double num37 = simplexNoise.Noise(num13 * 0.07, num14 * 0.07, num15 * 0.07) * (double)num35 + (double)num36 + 0.5;
					double num40 = simplexNoise2.Noise(num13 * 0.4, num14 * 0.4, num15 * 0.4) * (double)num7 + (double)num8 + 0.5;
					double num41 = num40 - 0.55;
					// Above 1, Vegetables2 gets four tries per vertex. Above 0.5 (Vegetables3) and
					// above 0 (Vegetables4) get one try each, with the threshold lowered by 0.55.
					// At 0 or below there is no second group.
					if (num25 > 1f)
					{
						array8 = array3;
						num38 = num40;
						num39 = 4;
					}
					else if (num25 > 0.5f)
					{
						array8 = array4;
						num38 = num41;
						num39 = 1;
					}
					else if (num25 > 0f)
					{
						array8 = array5;
						num38 = num41;
						num39 = 1;
					}
					else
					{
						array8 = null;
						num38 = num40;
						num39 = 1;
					}
					if (flag && num28 < num37 && array7 != null && array7.Length != 0)
					{
						// num27 lies in [0,1), so the index stays below the list length.
						vegeData.protoId = (short)array7[(int)(num27 * (double)array7.Length)];
						Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, vector);
						Vector3 vector2 = quaternion * Vector3.forward;
						Vector3 vector3 = quaternion * Vector3.right;
						Vector4 vector4 = vegeScaleRanges[(int)vegeData.protoId];
						Vector3 vector5 = vector * num16;
						// The offset is a random tangent direction times sqrt of a uniform value
						// times spread times num10. The point is then normalized and scaled by the
						// height QueryHeight reports there.
						Vector3 vector6 = (vector3 * num29 + vector2 * num30).normalized;
						float d = num31 * extraYOffset;
						Vector3 vector7 = vector6 * (d * num10);
						// The height factor spans [1-x, 1+y) of the scale range, and the width
						// factor, drawn likewise from z and w, is multiplied by it.
						float num42 = num34 * (vector4.x + vector4.y) + (1f - vector4.x);
						float y = (num33 * (vector4.z + vector4.w) + (1f - vector4.z)) * num42;
						vegeData.pos = (vector5 + vector7).normalized;
						// num16 is overwritten here, so the second group below takes its base
						// point from the height queried for this instance.
						num16 = data.QueryHeight(vegeData.pos);
						vegeData.pos *= num16;
						vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(num32, Vector3.up);
						vegeData.scl = new Vector3(y, num42, y);
						vegeData.modelIndex = (short)protos[(int)vegeData.protoId].ModelIndex;
						vegeData.hash.InitHashBits((double)vegeData.pos.x, (double)vegeData.pos.y, (double)vegeData.pos.z);
						int num43 = data.AddVegeData(vegeData);
						// vegeIds keeps one id per vertex, so a later placement at the same vertex
						// replaces it.
						data.vegeIds[i] = (ushort)num43;
					}
					if (num28 < num38 && array8 != null && array8.Length != 0)
					{
						vegeData.protoId = (short)array8[(int)(num27 * (double)array8.Length)];
						Quaternion quaternion2 = Quaternion.FromToRotation(Vector3.up, vector);
						Vector3 vector8 = quaternion2 * Vector3.forward;
						Vector3 vector9 = quaternion2 * Vector3.right;
						Vector4 vector10 = vegeScaleRanges[(int)vegeData.protoId];
						// Each try draws six more values, so the four-try case consumes more of
						// the sequence.
						for (int j = 0; j < num39; j++)
						{
							float x2 = (float)dotNet35Random2.NextDouble() - 0.5f;
							float x3 = (float)dotNet35Random2.NextDouble() - 0.5f;
							float d2 = (float)Math.Sqrt(dotNet35Random2.NextDouble());
							float num44 = (float)dotNet35Random2.NextDouble() * 360f;
							float num45 = (float)dotNet35Random2.NextDouble();
							float num46 = (float)dotNet35Random2.NextDouble();
							Vector3 vector11 = vector * num16;
							Vector3 vector12 = (vector9 * x2 + vector8 * x3).normalized;
							float d3 = d2 * scaleFixer;
							Vector3 vector13 = vector12 * (d3 * num10);
							float num47 = num46 * (vector10.x + vector10.y) + (1f - vector10.x);
							float y2 = (num45 * (vector10.z + vector10.w) + (1f - vector10.z)) * num47;
							vegeData.pos = (vector11 + vector13).normalized;
							num16 = data.QueryHeight(vegeData.pos);
							vegeData.pos *= num16;
							vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(num44, Vector3.up);
							vegeData.scl = new Vector3(y2, num47, y2);
							vegeData.modelIndex = (short)protos[(int)vegeData.protoId].ModelIndex;
							vegeData.hash.InitHashBits((double)vegeData.pos.x, (double)vegeData.pos.y, (double)vegeData.pos.z);
							int num48 = data.AddVegeData(vegeData);
							data.vegeIds[i] = (ushort)num48;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the absolute difference of the two values.
	/// </summary>
	private static float diff(float a, float b)
	{
		if (a <= b)
		{
			return b - a;
		}
		return a - b;
	}
}
