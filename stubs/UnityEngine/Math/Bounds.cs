// Stands in for Unity's engine: an axis-aligned box by center and extents.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.m_Center = center;
			this.m_Extents = size * 0.5f;
		}

		public Vector3 center
		{
			get { return this.m_Center; }
			set { this.m_Center = value; }
		}

		public Vector3 size
		{
			get { return this.m_Extents * 2f; }
			set { this.m_Extents = value * 0.5f; }
		}

		public Vector3 extents
		{
			get { return this.m_Extents; }
			set { this.m_Extents = value; }
		}

		public Vector3 min
		{
			get { return this.m_Center - this.m_Extents; }
		}

		public Vector3 max
		{
			get { return this.m_Center + this.m_Extents; }
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = this.min;
			Vector3 hi = this.max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = this.min;
			Vector3 hi = this.max;
			return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
		}
	}
}
