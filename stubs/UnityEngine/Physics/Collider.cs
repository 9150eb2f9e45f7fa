// Stands in for Unity's colliders: each shape in world space, as Physics' queries and moving bodies meet it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal Collider()
		{
			Physics.colliders.Add(this);
		}

		// A ray against this collider alone.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return this.Cast(ray.origin, ray.direction, 0f, maxDistance, out hitInfo);
		}

		// A sphere or a capsule is the points within a radius of a segment; the other shapes answer for themselves.
		internal virtual bool Core(out Vector3 a, out Vector3 b, out float r)
		{
			a = b = Vector3.zero;
			r = 0f;
			return false;
		}

		// The box around the shape in world space; false when there is no shape.
		internal virtual bool WorldBounds(out Vector3 min, out Vector3 max)
		{
			min = max = Vector3.zero;
			Vector3 a, b;
			float r;
			if (!this.Core(out a, out b, out r))
				return false;
			Vector3 e = new Vector3(r, r, r);
			min = Physics.Min(a, b) - e;
			max = Physics.Max(a, b) + e;
			return true;
		}

		// The first touch of a sphere of the radius (a ray when 0) moved from origin along the unit direction,
		// within maxDistance; a shape it starts in is not met.
		internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Vector3 a, b;
			float r;
			if (!this.Core(out a, out b, out r))
				return false;
			float t = Physics.RayCapsule(origin, direction, a, b, r + radius);
			if (t < 0f || t > maxDistance)
				return false;
			Vector3 at = origin + direction * t;
			Vector3 n = (at - Physics.OnSegment(at, a, b)).normalized;
			hit.point = at - n * radius;
			hit.normal = n;
			hit.distance = t;
			hit.collider = this;
			return true;
		}

		// Whether the shape comes within the radius of the segment a-b (of the point when a == b).
		internal virtual bool Near(Vector3 a, Vector3 b, float radius)
		{
			Vector3 ca, cb;
			float r;
			return this.Core(out ca, out cb, out r) && Physics.SegmentWithin(a, b, r + radius, p => (p - Physics.OnSegment(p, ca, cb)).magnitude);
		}

		internal virtual bool Meets(Physics.Box box)
		{
			Vector3 a, b;
			float r;
			return this.Core(out a, out b, out r) && Physics.SegmentWithin(a, b, r, box.Distance);
		}

		// The largest scale of the axes but the one skipped (-1 for none).
		internal float MaxScale(int skip)
		{
			Vector3 s = this.transform.lossyScale;
			float m = 0f;
			for (int i = 0; i < 3; i++)
				if (i != skip)
					m = Math.Max(m, Math.Abs(s[i]));
			return m;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal Physics.Box WorldBox()
		{
			Vector3 s = this.transform.lossyScale;
			Vector3 half = new Vector3(Math.Abs(s.x) * this.size.x, Math.Abs(s.y) * this.size.y, Math.Abs(s.z) * this.size.z) * 0.5f;
			return new Physics.Box(this.transform.TransformPoint(this.center), half, this.transform.rotation);
		}

		internal override bool WorldBounds(out Vector3 min, out Vector3 max)
		{
			this.WorldBox().Bounds(out min, out max);
			return true;
		}

		internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Physics.Box box = this.WorldBox();
			Vector3 o = box.Local(origin);
			Vector3 d = new Vector3(Vector3.Dot(direction, box.x), Vector3.Dot(direction, box.y), Vector3.Dot(direction, box.z));
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float h = box.half[i] + radius;
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < -h || o[i] > h)
						return false;
					continue;
				}
				float t0 = (-h - o[i]) / d[i];
				float t1 = (h - o[i]) / d[i];
				if (t0 > t1)
				{
					float swap = t0;
					t0 = t1;
					t1 = swap;
				}
				if (t0 > enter)
				{
					enter = t0;
					axis = i;
				}
				exit = Math.Min(exit, t1);
			}
			if (axis < 0 || enter < 0f || enter > exit || enter > maxDistance)
				return false;
			Vector3 n = box.Axis(axis) * (d[axis] > 0f ? -1f : 1f);
			hit.distance = enter;
			hit.normal = n;
			hit.point = origin + direction * enter - n * radius;
			hit.collider = this;
			return true;
		}

		internal override bool Near(Vector3 a, Vector3 b, float radius)
		{
			return Physics.SegmentWithin(a, b, radius, this.WorldBox().Distance);
		}

		internal override bool Meets(Physics.Box box)
		{
			Span<Vector3> p = stackalloc Vector3[8];
			Span<Vector3> q = stackalloc Vector3[8];
			Physics.Box mine = this.WorldBox();
			mine.Corners(p);
			box.Corners(q);
			for (int i = 0; i < 3; i++)
				if (Physics.Separated(mine.Axis(i), p, q) || Physics.Separated(box.Axis(i), p, q))
					return false;
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					if (Physics.Separated(Vector3.Cross(mine.Axis(i), box.Axis(j)), p, q))
						return false;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override bool Core(out Vector3 a, out Vector3 b, out float r)
		{
			a = b = this.transform.TransformPoint(this.center);
			r = this.radius * this.MaxScale(-1);
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override bool Core(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 c = this.transform.TransformPoint(this.center);
			Vector3 local = this.direction == 0 ? Vector3.right : this.direction == 2 ? Vector3.forward : Vector3.up;
			r = this.radius * this.MaxScale(this.direction);
			float half = Math.Max(this.height * Math.Abs(this.transform.lossyScale[this.direction]) * 0.5f - r, 0f);
			Vector3 axis = this.transform.rotation * local;
			a = c - axis * half;
			b = c + axis * half;
			return true;
		}
	}

	// The triangles of its mesh; a ray meets their front faces only (where Cross(b - a, c - a) points).
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		/// <summary>
		/// This collider never reads convex, so its triangles are always met as they are, unlike
		/// Unity, which uses the mesh's convex hull when convex is set.
		/// </summary>
		public bool convex;

		// The local box of each run of 64 triangles of each sub-mesh (its low and high corners), made
		// anew when the mesh's arrays change, so that a query skips the runs away from it.
		const int kRun = 192;
		Vector3[] runsOfVertices;
		readonly List<int[]> runsOfTriangles = new List<int[]>();
		readonly List<Vector3[]> runs = new List<Vector3[]>();

		List<Vector3[]> Runs()
		{
			Vector3[] v = this.sharedMesh.vertexArray;
			List<int[]> subMeshes = this.sharedMesh.subMeshes;
			bool same = this.runsOfVertices == v && this.runsOfTriangles.Count == subMeshes.Count;
			for (int s = 0; same && s < subMeshes.Count; s++)
				same = this.runsOfTriangles[s] == subMeshes[s];
			if (same)
				return this.runs;
			this.runsOfVertices = v;
			this.runsOfTriangles.Clear();
			this.runs.Clear();
			foreach (int[] tris in subMeshes)
			{
				Vector3[] boxes = new Vector3[(tris.Length + kRun - 1) / kRun * 2];
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int r = i / kRun * 2;
					Vector3 lo = Physics.Min(v[tris[i]], Physics.Min(v[tris[i + 1]], v[tris[i + 2]]));
					Vector3 hi = Physics.Max(v[tris[i]], Physics.Max(v[tris[i + 1]], v[tris[i + 2]]));
					boxes[r] = i % kRun == 0 ? lo : Physics.Min(boxes[r], lo);
					boxes[r + 1] = i % kRun == 0 ? hi : Physics.Max(boxes[r + 1], hi);
				}
				this.runsOfTriangles.Add(tris);
				this.runs.Add(boxes);
			}
			return this.runs;
		}

		// How many triangles to pass over at index i: those of its run when the run is away from the
		// box, or, for a ray (a direction given), from the ray's part within the box.
		static int Skip(int[] tris, Vector3[] boxes, int i, Vector3 lo, Vector3 hi, Vector3 o, Vector3 d)
		{
			if (i % kRun != 0)
				return 0;
			Vector3 a = boxes[i / kRun * 2];
			Vector3 b = boxes[i / kRun * 2 + 1];
			bool meets = a.x <= hi.x && b.x >= lo.x && a.y <= hi.y && b.y >= lo.y && a.z <= hi.z && b.z >= lo.z;
			float t0 = float.MinValue;
			float t1 = float.MaxValue;
			Vector3 e = Vector3.one * 1e-3f;
			if (meets && d != Vector3.zero)
				meets = Physics.RayThroughBox(o, d, a - e, b + e, ref t0, ref t1);
			return meets ? 0 : Math.Min(kRun, tris.Length - i) / 3;
		}

		internal override bool WorldBounds(out Vector3 min, out Vector3 max)
		{
			min = max = Vector3.zero;
			if (this.sharedMesh == null || this.sharedMesh.vertexArray.Length == 0)
				return false;
			Physics.Transformed(this.transform.localToWorldMatrix, this.sharedMesh.bounds.min, this.sharedMesh.bounds.max, out min, out max);
			return true;
		}

		internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			if (this.sharedMesh == null)
				return false;
			Matrix4x4 toWorld = this.transform.localToWorldMatrix;
			Matrix4x4 toLocal = toWorld.inverse;
			Vector3[] v = this.sharedMesh.vertexArray;
			Vector3 o = toLocal.MultiplyPoint3x4(origin);
			Vector3 d = toLocal.MultiplyVector(direction);
			Vector3 lo, hi;
			// A ray is tried only against the triangles near its part within the mesh's box.
			float t0 = 0f;
			float t1 = maxDistance;
			if (radius <= 0f && !Physics.RayThroughBox(o, d, this.sharedMesh.bounds.min, this.sharedMesh.bounds.max, ref t0, ref t1))
				return false;
			Vector3 start = origin + direction * t0;
			Vector3 end = origin + direction * t1;
			Vector3 e = new Vector3(radius, radius, radius) + Vector3.one * 1e-3f;
			Physics.Transformed(toLocal, Physics.Min(start, end) - e, Physics.Max(start, end) + e, out lo, out hi);
			float best = maxDistance;
			int bestTriangle = -1;
			Vector3 bestUvw = Vector3.zero;
			Vector3 wa = Vector3.zero, wb = Vector3.zero, wc = Vector3.zero;
			int index = 0;
			List<Vector3[]> runs = this.Runs();
			for (int s = 0; s < runs.Count; s++)
			{
				int[] tris = this.sharedMesh.subMeshes[s];
				for (int i = 0; i + 2 < tris.Length; i += 3, index++)
				{
					int skip = MeshCollider.Skip(tris, runs[s], i, lo, hi, o, radius > 0f ? Vector3.zero : d);
					if (skip > 0)
					{
						i += skip * 3 - 3;
						index += skip - 1;
						continue;
					}
					Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
					if (!Physics.TriangleInBox(a, b, c, lo, hi))
						continue;
					float t, u, w;
					if (radius > 0f)
					{
						a = toWorld.MultiplyPoint3x4(a);
						b = toWorld.MultiplyPoint3x4(b);
						c = toWorld.MultiplyPoint3x4(c);
						Vector3 n = Vector3.Cross(b - a, c - a).normalized * radius;
						if (!Physics.RayTriangle(origin, direction, a + n, b + n, c + n, out t, out u, out w))
							continue;
					}
					else if (!Physics.RayTriangle(o, d, a, b, c, out t, out u, out w))
						continue;
					if (t >= 0f && t <= best)
					{
						best = t;
						bestTriangle = index;
						bestUvw = new Vector3(1f - u - w, u, w);
						wa = a;
						wb = b;
						wc = c;
					}
				}
			}
			if (bestTriangle < 0)
				return false;
			if (radius <= 0f)
			{
				wa = toWorld.MultiplyPoint3x4(wa);
				wb = toWorld.MultiplyPoint3x4(wb);
				wc = toWorld.MultiplyPoint3x4(wc);
			}
			hit.normal = Vector3.Cross(wb - wa, wc - wa).normalized;
			hit.distance = best;
			hit.point = origin + direction * best - hit.normal * radius;
			hit.triangleIndex = bestTriangle;
			hit.barycentricCoordinate = bestUvw;
			hit.collider = this;
			return true;
		}

		internal override bool Near(Vector3 a, Vector3 b, float radius)
		{
			Vector3 e = new Vector3(radius, radius, radius);
			return this.AnyTriangle(Physics.Min(a, b) - e, Physics.Max(a, b) + e, (p, q, r) => Physics.SegmentWithin(a, b, radius, x => (x - Physics.OnTriangle(x, p, q, r)).magnitude));
		}

		internal override bool Meets(Physics.Box box)
		{
			Vector3 min, max;
			box.Bounds(out min, out max);
			return this.AnyTriangle(min, max, (p, q, r) =>
			{
				Span<Vector3> corners = stackalloc Vector3[8];
				Span<Vector3> tri = stackalloc Vector3[] { p, q, r };
				box.Corners(corners);
				Vector3 n = Vector3.Cross(q - p, r - p);
				if (Physics.Separated(n, corners, tri))
					return false;
				for (int i = 0; i < 3; i++)
				{
					if (Physics.Separated(box.Axis(i), corners, tri))
						return false;
					for (int j = 0; j < 3; j++)
						if (Physics.Separated(Vector3.Cross(box.Axis(i), tri[(j + 1) % 3] - tri[j]), corners, tri))
							return false;
				}
				return true;
			});
		}

		// Whether a triangle (in world space) within the world box answers the test.
		bool AnyTriangle(Vector3 min, Vector3 max, Func<Vector3, Vector3, Vector3, bool> test)
		{
			if (this.sharedMesh == null)
				return false;
			Matrix4x4 toWorld = this.transform.localToWorldMatrix;
			Vector3 lo, hi;
			Physics.Transformed(toWorld.inverse, min, max, out lo, out hi);
			Vector3[] v = this.sharedMesh.vertexArray;
			List<Vector3[]> runs = this.Runs();
			for (int s = 0; s < runs.Count; s++)
			{
				int[] tris = this.sharedMesh.subMeshes[s];
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int skip = MeshCollider.Skip(tris, runs[s], i, lo, hi, Vector3.zero, Vector3.zero);
					if (skip > 0)
					{
						i += skip * 3 - 3;
						continue;
					}
					if (Physics.TriangleInBox(v[tris[i]], v[tris[i + 1]], v[tris[i + 2]], lo, hi)
						&& test(toWorld.MultiplyPoint3x4(v[tris[i]]), toWorld.MultiplyPoint3x4(v[tris[i + 1]]), toWorld.MultiplyPoint3x4(v[tris[i + 2]])))
						return true;
				}
			}
			return false;
		}
	}
}
