using System;
using UnityEngine;

/// <summary>
/// A cube coordinate on a hexagonal grid (x + y + z = 0), with the six neighbour directions.
/// </summary>
[Serializable]
public struct HexVectorF
{
	public HexVectorF(float x_, float y_, float z_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
	}

	public static HexVectorF right
	{
		get
		{
			return new HexVectorF(1f, -1f, 0f);
		}
	}

	public static HexVectorF left
	{
		get
		{
			return new HexVectorF(-1f, 1f, 0f);
		}
	}

	public static HexVectorF rightup
	{
		get
		{
			return new HexVectorF(1f, 0f, -1f);
		}
	}

	public static HexVectorF leftdn
	{
		get
		{
			return new HexVectorF(-1f, 0f, 1f);
		}
	}

	public static HexVectorF leftup
	{
		get
		{
			return new HexVectorF(0f, 1f, -1f);
		}
	}

	public static HexVectorF rightdn
	{
		get
		{
			return new HexVectorF(0f, -1f, 1f);
		}
	}

	/// <summary>
	/// A cube coordinate lies on the plane x + y + z = 0.
	/// </summary>
	public bool valid
	{
		get
		{
			return Math.Abs(this.x + this.y + this.z) < 0.001f;
		}
	}

	/// <summary>
	/// The cell centre on the XZ plane for neighbouring cells one unit apart: right is +X and
	/// the up directions lean to +Z.
	/// </summary>
	public Vector3 cartesian
	{
		get
		{
			return new Vector3(this.x + this.z * 0.5f, 0f, -this.z * 0.8660254f);
		}
	}

	public static HexVectorF operator +(HexVectorF lhs, HexVectorF rhs)
	{
		return new HexVectorF(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
	}

	public static HexVectorF operator *(HexVectorF v, float s)
	{
		return new HexVectorF(v.x * s, v.y * s, v.z * s);
	}

	public static explicit operator HexVectorF(Vector3 v)
	{
		return new HexVectorF(v.x, v.y, v.z);
	}

	public override string ToString()
	{
		return string.Format("({0}, {1}, {2})", this.x, this.y, this.z);
	}

	public float x;

	public float y;

	public float z;
}
