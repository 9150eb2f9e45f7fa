// Stands in for Unity's engine: a plane by its unit normal and signed distance from the origin.
using System;

namespace UnityEngine
{
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			this.m_Normal = inNormal.normalized;
			this.m_Distance = -Vector3.Dot(this.m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			this.m_Normal = inNormal.normalized;
			this.m_Distance = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			this.m_Normal = Vector3.Cross(b - a, c - a).normalized;
			this.m_Distance = -Vector3.Dot(this.m_Normal, a);
		}

		public Vector3 normal
		{
			get { return this.m_Normal; }
			set { this.m_Normal = value; }
		}

		public float distance
		{
			get { return this.m_Distance; }
			set { this.m_Distance = value; }
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(this.m_Normal, point) + this.m_Distance;
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, this.m_Normal);
			float ndot = -Vector3.Dot(ray.origin, this.m_Normal) - this.m_Distance;
			// Here a ray counts as parallel whenever the absolute dot product is below 1E-06.
			// Unity treats only a dot product approximately equal to zero as parallel.
			if (Math.Abs(vdot) < 1E-06f)
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
