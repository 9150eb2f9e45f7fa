// Stands in for Unity's Random: a xorshift128 generator, seeded from the clock at start like Unity's.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random()
		{
			Random.Seed(Environment.TickCount);
		}

		internal static void Seed(int seed)
		{
			Random.s0 = (uint)seed;
			Random.s1 = Random.s0 * 1812433253u + 1u;
			Random.s2 = Random.s1 * 1812433253u + 1u;
			Random.s3 = Random.s2 * 1812433253u + 1u;
		}

		static uint NextUInt()
		{
			uint t = Random.s0 ^ (Random.s0 << 11);
			Random.s0 = Random.s1;
			Random.s1 = Random.s2;
			Random.s2 = Random.s3;
			Random.s3 = Random.s3 ^ (Random.s3 >> 19) ^ t ^ (t >> 8);
			return Random.s3;
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (Random.NextUInt() & 0x7FFFFF) / 8388607f; }
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * Random.value;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
				return minInclusive;
			return minInclusive + (int)(Random.NextUInt() % (uint)(maxExclusive - minInclusive));
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Random.Range(-1f, 1f);
				float angle = Random.Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return Random.onUnitSphere * (float)Math.Pow(Random.value, 1.0 / 3.0); }
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Random.Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Random.value);
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}

		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = Random.value;
				float u2 = Random.value * 2f * Mathf.PI;
				float u3 = Random.value * 2f * Mathf.PI;
				float a = (float)Math.Sqrt(1f - u1);
				float b = (float)Math.Sqrt(u1);
				return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
			}
		}
	}
}
