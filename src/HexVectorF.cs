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

	public float x;

	public float y;

	public float z;
}
