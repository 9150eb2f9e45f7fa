using System;
using UnityEngine;

/// <summary>
/// A two-component vector of doubles.
/// </summary>
[Serializable]
public struct VectorLF2
{
	public VectorLF2(double x_, double y_)
	{
		this.x = x_;
		this.y = y_;
	}

	public static VectorLF2 zero
	{
		get
		{
			return new VectorLF2(0.0, 0.0);
		}
	}

	public double sqrMagnitude
	{
		get
		{
			return this.x * this.x + this.y * this.y;
		}
	}

	public double magnitude
	{
		get
		{
			return Math.Sqrt(this.x * this.x + this.y * this.y);
		}
	}

	public VectorLF2 normalized
	{
		get
		{
			double mag = Math.Sqrt(this.x * this.x + this.y * this.y);
			// Near-zero vectors give zero instead of a division that would yield huge, infinite or
			// NaN components.
			if (mag < 1E-34)
			{
				return new VectorLF2(0.0, 0.0);
			}
			return new VectorLF2(this.x / mag, this.y / mag);
		}
	}

	public static VectorLF2 operator +(VectorLF2 lhs, VectorLF2 rhs)
	{
		return new VectorLF2(lhs.x + rhs.x, lhs.y + rhs.y);
	}

	public static VectorLF2 operator -(VectorLF2 lhs, VectorLF2 rhs)
	{
		return new VectorLF2(lhs.x - rhs.x, lhs.y - rhs.y);
	}

	public static VectorLF2 operator -(VectorLF2 v)
	{
		return new VectorLF2(-v.x, -v.y);
	}

	/// <summary>
	/// No check for s = 0; the result is then infinite or NaN.
	/// </summary>
	public static VectorLF2 operator /(VectorLF2 v, double s)
	{
		return new VectorLF2(v.x / s, v.y / s);
	}

	public static VectorLF2 operator *(VectorLF2 v, double s)
	{
		return new VectorLF2(v.x * s, v.y * s);
	}

	/// <summary>
	/// Explicit because double to float loses precision; the conversion from Vector2 is implicit
	/// since float to double is exact.
	/// </summary>
	public static explicit operator Vector2(VectorLF2 v)
	{
		return new Vector2((float)v.x, (float)v.y);
	}

	public static implicit operator VectorLF2(Vector2 v)
	{
		return new VectorLF2((double)v.x, (double)v.y);
	}

	public double x;

	public double y;
}
