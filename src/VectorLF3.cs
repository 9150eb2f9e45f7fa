using System;
using UnityEngine;

/// <summary>
/// A three-component vector of doubles, used for universe-space positions and velocities where
/// float precision is not enough.
/// </summary>
[Serializable]
public struct VectorLF3
{
	public VectorLF3(double x_, double y_, double z_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
	}

	/// <summary>
	/// Widening float to double is exact, so no precision is lost here.
	/// </summary>
	public VectorLF3(float x_, float y_, float z_)
	{
		this.x = (double)x_;
		this.y = (double)y_;
		this.z = (double)z_;
	}

	public static VectorLF3 zero
	{
		get
		{
			return new VectorLF3(0.0, 0.0, 0.0);
		}
	}

	public static VectorLF3 unit_x
	{
		get
		{
			return new VectorLF3(1.0, 0.0, 0.0);
		}
	}

	public static VectorLF3 unit_y
	{
		get
		{
			return new VectorLF3(0.0, 1.0, 0.0);
		}
	}

	public static VectorLF3 unit_z
	{
		get
		{
			return new VectorLF3(0.0, 0.0, 1.0);
		}
	}

	public double sqrMagnitude
	{
		get
		{
			return this.x * this.x + this.y * this.y + this.z * this.z;
		}
	}

	public double magnitude
	{
		get
		{
			return Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
		}
	}

	public VectorLF3 normalized
	{
		get
		{
			double mag = Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
			// Near-zero vectors give zero instead of a division that would yield huge, infinite or
			// NaN components.
			if (mag < 1E-34)
			{
				return new VectorLF3(0.0, 0.0, 0.0);
			}
			return new VectorLF3(this.x / mag, this.y / mag, this.z / mag);
		}
	}

	public static double Dot(VectorLF3 a, VectorLF3 b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public static VectorLF3 Cross(VectorLF3 a, VectorLF3 b)
	{
		// Right-handed: unit_x crossed with unit_y gives unit_z, and swapping the arguments flips
		// the sign.
		return new VectorLF3(a.y * b.z - b.y * a.z, a.z * b.x - b.z * a.x, a.x * b.y - b.x * a.y);
	}

	public static double AngleRAD(VectorLF3 a, VectorLF3 b)
	{
		// The square root of the product of squared lengths gives |a|·|b| with one Sqrt. If either
		// vector is near zero the angle is reported as 0.
		double mags = Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
		if (mags < 1E-30)
		{
			return 0.0;
		}
		double cos = VectorLF3.Dot(a, b) / mags;
		// Rounding can push the cosine just past ±1, where Math.Acos returns NaN.
		if (cos > 1.0)
		{
			cos = 1.0;
		}
		else if (cos < -1.0)
		{
			cos = -1.0;
		}
		return Math.Acos(cos);
	}

	public static double AngleDEG(VectorLF3 a, VectorLF3 b)
	{
		// 57.29577951308232 is 180/π.
		return VectorLF3.AngleRAD(a, b) * 57.29577951308232;
	}

	public static VectorLF3 MoveTowards(VectorLF3 current, VectorLF3 target, double maxDistanceDelta)
	{
		VectorLF3 delta = target - current;
		double dist = delta.magnitude;
		// Snaps to the target once it is within one step, which also avoids dividing by a zero
		// distance. E.g. from the origin toward (10,0,0) with step 4 the result is (4,0,0).
		if (dist <= maxDistanceDelta || dist < 1E-30)
		{
			return target;
		}
		return current + delta / dist * maxDistanceDelta;
	}

	public static VectorLF3 operator +(VectorLF3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
	}

	public static VectorLF3 operator +(VectorLF3 lhs, Vector3 rhs)
	{
		return new VectorLF3(lhs.x + (double)rhs.x, lhs.y + (double)rhs.y, lhs.z + (double)rhs.z);
	}

	public static VectorLF3 operator +(Vector3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3((double)lhs.x + rhs.x, (double)lhs.y + rhs.y, (double)lhs.z + rhs.z);
	}

	public static VectorLF3 operator -(VectorLF3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
	}

	public static VectorLF3 operator -(VectorLF3 lhs, Vector3 rhs)
	{
		return new VectorLF3(lhs.x - (double)rhs.x, lhs.y - (double)rhs.y, lhs.z - (double)rhs.z);
	}

	public static VectorLF3 operator -(Vector3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3((double)lhs.x - rhs.x, (double)lhs.y - rhs.y, (double)lhs.z - rhs.z);
	}

	public static VectorLF3 operator -(VectorLF3 v)
	{
		return new VectorLF3(-v.x, -v.y, -v.z);
	}

	public static VectorLF3 operator *(VectorLF3 v, double s)
	{
		return new VectorLF3(v.x * s, v.y * s, v.z * s);
	}

	public static VectorLF3 operator *(double s, VectorLF3 v)
	{
		return new VectorLF3(v.x * s, v.y * s, v.z * s);
	}

	public static VectorLF3 operator /(VectorLF3 v, double s)
	{
		return new VectorLF3(v.x / s, v.y / s, v.z / s);
	}

	public static bool operator ==(VectorLF3 lhs, VectorLF3 rhs)
	{
		// Exact comparison with no tolerance; a vector with a NaN component is never equal, even
		// to itself.
		return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
	}

	public static bool operator !=(VectorLF3 lhs, VectorLF3 rhs)
	{
		return lhs.x != rhs.x || lhs.y != rhs.y || lhs.z != rhs.z;
	}

	public override bool Equals(object obj)
	{
		return obj is VectorLF3 && this == (VectorLF3)obj;
	}

	public override int GetHashCode()
	{
		return this.x.GetHashCode() ^ (this.y.GetHashCode() << 2) ^ (this.z.GetHashCode() >> 2);
	}

	public override string ToString()
	{
		return string.Format("[{0},{1},{2}]", this.x, this.y, this.z);
	}

	public Vector3 ToVector3()
	{
		return new Vector3((float)this.x, (float)this.y, (float)this.z);
	}

	public static implicit operator VectorLF3(Vector3 v)
	{
		return new VectorLF3((double)v.x, (double)v.y, (double)v.z);
	}

	/// <summary>
	/// Implicit narrowing to float silently loses precision: a coordinate near 1e9 lands on a
	/// multiple of 64.
	/// </summary>
	public static implicit operator Vector3(VectorLF3 v)
	{
		return new Vector3((float)v.x, (float)v.y, (float)v.z);
	}

	public double x;

	public double y;

	public double z;
}
