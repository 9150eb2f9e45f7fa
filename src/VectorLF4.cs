using System;
using UnityEngine;

/// <summary>
/// A four-component vector of doubles.
/// </summary>
[Serializable]
public struct VectorLF4
{
	public VectorLF4(double x_, double y_, double z_, double w_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
		this.w = w_;
	}

	public double sqrMagnitude
	{
		get
		{
			// Squared length; no square root is taken.
			return this.x * this.x + this.y * this.y + this.z * this.z + this.w * this.w;
		}
	}

	public static implicit operator VectorLF4(Vector4 v)
	{
		return new VectorLF4((double)v.x, (double)v.y, (double)v.z, (double)v.w);
	}

	/// <summary>
	/// Implicit narrowing to float silently loses precision; the conversion from Vector4 is exact.
	/// </summary>
	public static implicit operator Vector4(VectorLF4 v)
	{
		return new Vector4((float)v.x, (float)v.y, (float)v.z, (float)v.w);
	}

	public double x;

	public double y;

	public double z;

	public double w;
}
