// Stands in for Unity's engine: a 2D rectangle from (x, y) with a width and height.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			this.m_XMin = x;
			this.m_YMin = y;
			this.m_Width = width;
			this.m_Height = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			this.m_XMin = position.x;
			this.m_YMin = position.y;
			this.m_Width = size.x;
			this.m_Height = size.y;
		}

		public static Rect zero
		{
			get { return new Rect(0f, 0f, 0f, 0f); }
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public float x
		{
			get { return this.m_XMin; }
			set { this.m_XMin = value; }
		}

		public float y
		{
			get { return this.m_YMin; }
			set { this.m_YMin = value; }
		}

		public float width
		{
			get { return this.m_Width; }
			set { this.m_Width = value; }
		}

		public float height
		{
			get { return this.m_Height; }
			set { this.m_Height = value; }
		}

		public Vector2 position
		{
			get { return new Vector2(this.m_XMin, this.m_YMin); }
			set
			{
				this.m_XMin = value.x;
				this.m_YMin = value.y;
			}
		}

		public Vector2 size
		{
			get { return new Vector2(this.m_Width, this.m_Height); }
			set
			{
				this.m_Width = value.x;
				this.m_Height = value.y;
			}
		}

		public Vector2 center
		{
			get { return new Vector2(this.m_XMin + this.m_Width / 2f, this.m_YMin + this.m_Height / 2f); }
		}

		public Vector2 min
		{
			get { return new Vector2(this.xMin, this.yMin); }
		}

		public Vector2 max
		{
			get { return new Vector2(this.xMax, this.yMax); }
		}

		public float xMin
		{
			// With a negative width this gives the right edge, x + width; Unity's xMin returns x
			// itself and xMax returns x + width, so Contains here also accepts points Unity
			// rejects.
			get { return Math.Min(this.m_XMin, this.m_XMin + this.m_Width); }
			set
			{
				float oldMax = this.xMax;
				this.m_XMin = value;
				this.m_Width = oldMax - value;
			}
		}

		public float yMin
		{
			get { return Math.Min(this.m_YMin, this.m_YMin + this.m_Height); }
			set
			{
				float oldMax = this.yMax;
				this.m_YMin = value;
				this.m_Height = oldMax - value;
			}
		}

		public float xMax
		{
			get { return Math.Max(this.m_XMin, this.m_XMin + this.m_Width); }
			set { this.m_Width = value - this.m_XMin; }
		}

		public float yMax
		{
			get { return Math.Max(this.m_YMin, this.m_YMin + this.m_Height); }
			set { this.m_Height = value - this.m_YMin; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= this.xMin && point.x < this.xMax && point.y >= this.yMin && point.y < this.yMax;
		}

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.m_XMin == rhs.m_XMin && lhs.m_YMin == rhs.m_YMin && lhs.m_Width == rhs.m_Width && lhs.m_Height == rhs.m_Height;
		}

		public static bool operator !=(Rect lhs, Rect rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Rect other)
		{
			return this == other;
		}

		public override bool Equals(object other)
		{
			return other is Rect && this == (Rect)other;
		}

		public override int GetHashCode()
		{
			return this.m_XMin.GetHashCode() ^ (this.m_Width.GetHashCode() << 2) ^ (this.m_YMin.GetHashCode() >> 2) ^ (this.m_Height.GetHashCode() >> 1);
		}
	}
}
