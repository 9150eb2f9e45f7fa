// Stands in for Unity's physics queries: plain geometry over the enabled colliders of the scene's active objects,
// each checked by its box in world space first; triggers count unless a query ignores them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		// Every collider and body made, until destroyed.
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

		// How far above a surface a body is put back.
		internal const float skin = 0.001f;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Physics.Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, null, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Physics.Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Physics.Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, null, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Physics.Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			Vector3 e = new Vector3(radius, radius, radius);
			return Physics.Overlap(position - e, position + e, layerMask, QueryTriggerInteraction.UseGlobal, null, c => c.Near(position, position, radius)) > 0;
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask, QueryTriggerInteraction queryTriggerInteraction)
		{
			Physics.Box box = new Physics.Box(center, halfExtents, orientation);
			Vector3 min, max;
			box.Bounds(out min, out max);
			return Physics.Overlap(min, max, layermask, queryTriggerInteraction, null, c => c.Meets(box)) > 0;
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			Vector3 e = new Vector3(radius, radius, radius);
			return Physics.Overlap(position - e, position + e, layerMask, queryTriggerInteraction, results, c => c.Near(position, position, radius));
		}

		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask, QueryTriggerInteraction queryTriggerInteraction)
		{
			Physics.Box box = new Physics.Box(center, halfExtents, orientation);
			Vector3 min, max;
			box.Bounds(out min, out max);
			return Physics.Overlap(min, max, mask, queryTriggerInteraction, results, c => c.Meets(box));
		}

		public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			Vector3 e = new Vector3(radius, radius, radius);
			return Physics.Overlap(Physics.Min(point0, point1) - e, Physics.Max(point0, point1) + e, layerMask, queryTriggerInteraction, results, c => c.Near(point0, point1, radius));
		}

		static bool Counts(Collider c, int mask, QueryTriggerInteraction rule)
		{
			return !c.isDestroyed && c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && rule == QueryTriggerInteraction.Ignore) && c.gameObject.activeInHierarchy;
		}

		static bool InBox(Collider c, Vector3 min, Vector3 max)
		{
			Vector3 lo, hi;
			return c.WorldBounds(out lo, out hi) && lo.x <= max.x && hi.x >= min.x && lo.y <= max.y && hi.y >= min.y && lo.z <= max.z && hi.z >= min.z;
		}

		// Whether the ray passes through the box between t0 and t1 along it; t0 and t1 are narrowed
		// to where it enters and leaves the box.
		internal static bool RayThroughBox(Vector3 origin, Vector3 direction, Vector3 lo, Vector3 hi, ref float t0, ref float t1)
		{
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(direction[i]) < 1e-9f)
				{
					if (origin[i] < lo[i] || origin[i] > hi[i])
						return false;
					continue;
				}
				float a = (lo[i] - origin[i]) / direction[i];
				float b = (hi[i] - origin[i]) / direction[i];
				t0 = Math.Max(t0, Math.Min(a, b));
				t1 = Math.Min(t1, Math.Max(a, b));
				if (t0 > t1)
					return false;
			}
			return true;
		}

		// Whether the ray, grown by the radius, passes through the collider's world box within the
		// distance, and where it enters the box.
		static bool OnRay(Collider c, Vector3 origin, Vector3 direction, float radius, float distance, out float enter)
		{
			enter = 0f;
			Vector3 lo, hi;
			if (!c.WorldBounds(out lo, out hi))
				return false;
			Vector3 e = new Vector3(radius, radius, radius);
			float t1 = distance;
			return Physics.RayThroughBox(origin, direction, lo - e, hi + e, ref enter, ref t1);
		}

		// The nearest collider a moving sphere (a ray when the radius is 0) meets; for a body, only the
		// solid colliders that no body carries.
		internal static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction rule, Rigidbody body, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			direction = direction.normalized;
			bool found = false;
			float best = Math.Min(maxDistance, 1e7f);
			// The colliders whose boxes the ray enters, in the order it enters them: none beyond the
			// nearest hit is tried.
			List<KeyValuePair<float, Collider>> met = new List<KeyValuePair<float, Collider>>();
			for (int i = 0; i < Physics.colliders.Count; i++)
			{
				Collider c = Physics.colliders[i];
				float enter;
				if (!Physics.Counts(c, mask, rule) || !Physics.OnRay(c, origin, direction, radius, best, out enter))
					continue;
				if (body != null && (c.isTrigger || c.GetComponentInParent<Rigidbody>() != null))
					continue;
				met.Add(new KeyValuePair<float, Collider>(enter, c));
			}
			met.Sort((a, b) => a.Key.CompareTo(b.Key));
			for (int i = 0; i < met.Count && met[i].Key <= best; i++)
			{
				RaycastHit h;
				if (met[i].Value.Cast(origin, direction, radius, best, out h) && h.distance <= best)
				{
					best = h.distance;
					hit = h;
					found = true;
				}
			}
			return found;
		}

		static int Overlap(Vector3 min, Vector3 max, int mask, QueryTriggerInteraction rule, Collider[] results, Func<Collider, bool> meets)
		{
			int n = 0;
			for (int i = 0; i < Physics.colliders.Count; i++)
			{
				Collider c = Physics.colliders[i];
				if (!Physics.Counts(c, mask, rule) || !Physics.InBox(c, min, max) || !meets(c))
					continue;
				if (results == null)
					return 1;
				if (n >= results.Length)
					break;
				results[n++] = c;
			}
			return n;
		}

		// The fixed step: each awake body that is not kinematic moves by its velocity.
		internal static void Step(float dt)
		{
			// Unlike Unity, which pulls bodies by gravity and slows them by drag at each physics
			// step, this stub's step moves a body by its velocity alone, so that velocity stays as
			// set until a surface takes the part that points into it.
			for (int i = 0; i < Physics.bodies.Count; i++)
			{
				Rigidbody b = Physics.bodies[i];
				if (!b.isDestroyed && !b.isKinematic && !b.IsSleeping() && b.gameObject.activeInHierarchy)
					b.Move(dt);
			}
		}

		// A box in world space: its center, half extents and axes.
		internal struct Box
		{
			public Vector3 center;
			public Vector3 half;
			public Vector3 x;
			public Vector3 y;
			public Vector3 z;

			public Box(Vector3 center, Vector3 half, Quaternion rotation)
			{
				this.center = center;
				this.half = half;
				this.x = rotation * Vector3.right;
				this.y = rotation * Vector3.up;
				this.z = rotation * Vector3.forward;
			}

			public Vector3 Axis(int i)
			{
				return i == 0 ? this.x : i == 1 ? this.y : this.z;
			}

			public Vector3 Local(Vector3 p)
			{
				Vector3 d = p - this.center;
				return new Vector3(Vector3.Dot(d, this.x), Vector3.Dot(d, this.y), Vector3.Dot(d, this.z));
			}

			public float Distance(Vector3 p)
			{
				Vector3 l = this.Local(p);
				Vector3 outside = new Vector3(Math.Max(Math.Abs(l.x) - this.half.x, 0f), Math.Max(Math.Abs(l.y) - this.half.y, 0f), Math.Max(Math.Abs(l.z) - this.half.z, 0f));
				return outside.magnitude;
			}

			public void Bounds(out Vector3 min, out Vector3 max)
			{
				Vector3 e = Vector3.zero;
				for (int i = 0; i < 3; i++)
				{
					Vector3 a = this.Axis(i) * this.half[i];
					e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
				}
				min = this.center - e;
				max = this.center + e;
			}

			public void Corners(Span<Vector3> corners)
			{
				for (int i = 0; i < 8; i++)
					corners[i] = this.center + this.x * ((i & 1) == 0 ? -this.half.x : this.half.x) + this.y * ((i & 2) == 0 ? -this.half.y : this.half.y) + this.z * ((i & 4) == 0 ? -this.half.z : this.half.z);
			}
		}

		internal static Vector3 Min(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		}

		internal static Vector3 Max(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		}

		// The box around a box carried through the matrix.
		internal static void Transformed(Matrix4x4 m, Vector3 min, Vector3 max, out Vector3 lo, out Vector3 hi)
		{
			lo = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			hi = -lo;
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
				lo = Physics.Min(lo, p);
				hi = Physics.Max(hi, p);
			}
		}

		internal static bool TriangleInBox(Vector3 a, Vector3 b, Vector3 c, Vector3 lo, Vector3 hi)
		{
			return Math.Min(a.x, Math.Min(b.x, c.x)) <= hi.x && Math.Max(a.x, Math.Max(b.x, c.x)) >= lo.x
				&& Math.Min(a.y, Math.Min(b.y, c.y)) <= hi.y && Math.Max(a.y, Math.Max(b.y, c.y)) >= lo.y
				&& Math.Min(a.z, Math.Min(b.z, c.z)) <= hi.z && Math.Max(a.z, Math.Max(b.z, c.z)) >= lo.z;
		}

		internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float den = Vector3.Dot(ab, ab);
			if (den < 1e-12f)
				return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / den);
		}

		// The distance along the unit direction at which the ray enters the points within r of a-b; -1 for none,
		// or when it starts among them.
		internal static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
		{
			if ((o - Physics.OnSegment(o, a, b)).sqrMagnitude <= r * r)
				return -1f;
			Vector3 ba = b - a;
			Vector3 oa = o - a;
			float baba = Vector3.Dot(ba, ba);
			float bard = Vector3.Dot(ba, d);
			float baoa = Vector3.Dot(ba, oa);
			float k2 = baba - bard * bard;
			if (baba > 1e-12f && k2 > 1e-9f)
			{
				float k1 = baba * Vector3.Dot(oa, d) - baoa * bard;
				float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
				float h = k1 * k1 - k2 * k0;
				if (h >= 0f)
				{
					float t = (-k1 - (float)Math.Sqrt(h)) / k2;
					float y = baoa + t * bard;
					if (t >= 0f && y > 0f && y < baba)
						return t;
				}
			}
			float ta = Physics.RaySphere(o, d, a, r);
			float tb = Physics.RaySphere(o, d, b, r);
			return ta < 0f ? tb : tb < 0f ? ta : Math.Min(ta, tb);
		}

		static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
		{
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d);
			float h = b * b - (Vector3.Dot(oc, oc) - r * r);
			if (h < 0f)
				return -1f;
			float t = -b - (float)Math.Sqrt(h);
			return t >= 0f ? t : -1f;
		}

		// A ray's entry through the front face of a triangle: its distance in units of d, and the weights of b and c.
		internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float v)
		{
			t = u = v = 0f;
			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			Vector3 p = Vector3.Cross(d, e2);
			float det = Vector3.Dot(e1, p);
			if (!(det > 0f))
				return false;
			Vector3 s = o - a;
			u = Vector3.Dot(s, p) / det;
			if (u < 0f || u > 1f)
				return false;
			Vector3 q = Vector3.Cross(s, e1);
			v = Vector3.Dot(d, q) / det;
			if (v < 0f || u + v > 1f)
				return false;
			t = Vector3.Dot(e2, q) / det;
			return true;
		}

		// The point of the triangle nearest p.
		internal static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f)
				return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3)
				return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
				return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6)
				return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
				return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
				return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			float sum = va + vb + vc;
			if (sum <= 0f)
				return a;
			return a + ab * (vb / sum) + ac * (vc / sum);
		}

		// Whether a point of the segment a-b lies within r of a convex shape, by its distance to it (convex along the segment).
		internal static bool SegmentWithin(Vector3 a, Vector3 b, float r, Func<Vector3, float> distance)
		{
			if (distance(a) <= r || distance(b) <= r)
				return true;
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				float f1 = distance(a + (b - a) * m1);
				float f2 = distance(a + (b - a) * m2);
				if (f1 <= r || f2 <= r)
					return true;
				if (f1 < f2)
					hi = m2;
				else
					lo = m1;
			}
			return false;
		}

		// Whether the axis separates the two sets of points.
		internal static bool Separated(Vector3 axis, Span<Vector3> p, Span<Vector3> q)
		{
			if (axis.sqrMagnitude < 1e-12f)
				return false;
			float pMin = float.PositiveInfinity, pMax = float.NegativeInfinity, qMin = float.PositiveInfinity, qMax = float.NegativeInfinity;
			foreach (Vector3 v in p)
			{
				float x = Vector3.Dot(v, axis);
				pMin = Math.Min(pMin, x);
				pMax = Math.Max(pMax, x);
			}
			foreach (Vector3 v in q)
			{
				float x = Vector3.Dot(v, axis);
				qMin = Math.Min(qMin, x);
				qMax = Math.Max(qMax, x);
			}
			return pMax < qMin || qMax < pMin;
		}
	}

	/// <summary>
	/// In Unity the members of RaycastHit are properties, and collider, triangleIndex and the
	/// texture coordinates are read-only; here every member is a plain field that any code can set.
	/// </summary>
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Vector3 barycentricCoordinate;
		public int triangleIndex;
		public Vector2 textureCoord;
		public Vector2 textureCoord2;
		public Collider collider;
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	/// <summary>
	/// Only VelocityChange is defined here, with the value 2 it has in Unity; Unity's ForceMode
	/// also has Force, Impulse and Acceleration.
	/// </summary>
	public enum ForceMode
	{
		VelocityChange = 2
	}

	/// <summary>
	/// Unity's ContactPoint also reports the point, separation and both colliders of a contact;
	/// this stub keeps only the normal.
	/// </summary>
	public struct ContactPoint
	{
		public Vector3 normal;
	}

	// A collision report; bodies send no collision messages, so none is made.
	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];

		public int contactCount
		{
			get { return this.contacts.Length; }
		}

		public GameObject gameObject
		{
			get { return this.collider != null ? this.collider.gameObject : null; }
		}
	}
}
