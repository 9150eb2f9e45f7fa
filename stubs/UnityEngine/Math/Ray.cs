// Stands in for Unity's engine: a half-line from an origin along a unit direction.
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.m_Origin = origin;
			this.m_Direction = direction.normalized;
		}

		public Vector3 origin
		{
			get { return this.m_Origin; }
			set { this.m_Origin = value; }
		}

		public Vector3 direction
		{
			get { return this.m_Direction; }
			set { this.m_Direction = value.normalized; }
		}

		public Vector3 GetPoint(float distance)
		{
			return this.m_Origin + this.m_Direction * distance;
		}
	}
}
