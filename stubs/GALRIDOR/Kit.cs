// Replaces the GALRIDOR library's Kit: the line geometry the blueprint paste tool uses.
using UnityEngine;

namespace GALRIDOR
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
	}
}
