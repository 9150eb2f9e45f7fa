using System;
using UnityEngine;

/// <summary>
/// A three-component integer vector, used for voxel and block coordinates.
/// </summary>
[Serializable]
public struct IntVector3
{
	public IntVector3(int x_, int y_, int z_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
	}

	public static IntVector3 zero
	{
		get
		{
			return new IntVector3(0, 0, 0);
		}
	}

	public static IntVector3 minusone
	{
		get
		{
			return new IntVector3(-1, -1, -1);
		}
	}

	public int sqrMagnitude
	{
		get
		{
			// The sum is exact only while it fits in an int; with all three components equal, each
			// must stay within ±26,754.
			return this.x * this.x + this.y * this.y + this.z * this.z;
		}
	}

	public static IntVector3 operator +(IntVector3 lhs, IntVector3 rhs)
	{
		return new IntVector3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
	}

	public static bool operator ==(IntVector3 lhs, IntVector3 rhs)
	{
		return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
	}

	public static bool operator !=(IntVector3 lhs, IntVector3 rhs)
	{
		return lhs.x != rhs.x || lhs.y != rhs.y || lhs.z != rhs.z;
	}

	public override bool Equals(object obj)
	{
		// Unboxes and compares component by component, so any other type or a null gives false.
		return obj is IntVector3 && this == (IntVector3)obj;
	}

	public override int GetHashCode()
	{
		// Shifts y and z to separate bit offsets before mixing; (1, 1, 1) hashes to 1 ^ 1024 ^
		// 1048576 = 1049601.
		return this.x ^ (this.y << 10) ^ (this.z << 20);
	}

	public static implicit operator Vector3(IntVector3 v)
	{
		return new Vector3((float)v.x, (float)v.y, (float)v.z);
	}

	public int x;

	public int y;

	public int z;
}
