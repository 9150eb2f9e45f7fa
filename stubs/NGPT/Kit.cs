// Replaces the NGPT library's Kit: line geometry and the symmetric cipher the game's save files use.
using UnityEngine;

namespace NGPT
{
	public static class Kit
	{
		// Where the point nearest to p lies on the straight line through a and b, as a fraction of a to b (0 at a, 1 at b, outside that range beyond them).
		public static float ClosestPoint2Straight(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float sqr = Vector3.Dot(ab, ab);
			return sqr > 0f ? Vector3.Dot(p - a, ab) / sqr : 0f;
		}

		// The nearest pair of points of the line through a0 and a1 and the line through b0 and b1; parallel lines give a0 and its foot on the other line.
		public static void ClosestPoint(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, out Vector3 pointA, out Vector3 pointB)
		{
			Vector3 u = a1 - a0;
			Vector3 v = b1 - b0;
			Vector3 w = a0 - b0;
			float a = Vector3.Dot(u, u);
			float b = Vector3.Dot(u, v);
			float c = Vector3.Dot(v, v);
			float d = Vector3.Dot(u, w);
			float e = Vector3.Dot(v, w);
			float den = a * c - b * b;
			float s = 0f;
			float t = c > 0f ? e / c : 0f;
			if (den > 1E-12f * a * c)
			{
				s = (b * e - c * d) / den;
				t = (a * e - b * d) / den;
			}
			pointA = a0 + u * s;
			pointB = b0 + v * t;
		}

		// XORs length bytes of data from offset (length 0: to the end) with a keystream drawn from key, so a second call with the same key restores them.
		// Returns a code that depends on the key alone: the caller stores it when encrypting and compares it when decrypting to detect a wrong key.
		public static int EncryptDecrypt(uint key, byte[] data, int offset = 0, int length = 0)
		{
			if (length <= 0)
			{
				length = data.Length - offset;
			}
			uint state = Mix(key ^ 0x5bd1e995u);
			if (state == 0)
			{
				state = 0x9e3779b9u;
			}
			for (int i = offset; i < offset + length; i++)
			{
				state ^= state << 13;
				state ^= state >> 17;
				state ^= state << 5;
				data[i] ^= (byte)(state >> 24);
			}
			return (int)Mix(key);
		}

		// A bijective 32-bit mix, so different keys give different codes.
		private static uint Mix(uint h)
		{
			h ^= h >> 16;
			h *= 0x85ebca6bu;
			h ^= h >> 13;
			h *= 0xc2b2ae35u;
			h ^= h >> 16;
			return h;
		}
	}
}
