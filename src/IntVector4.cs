using System;
using UnityEngine;

/// <summary>
/// A four-component integer vector.
/// </summary>
[Serializable]
public struct IntVector4
{
	public IntVector4(int x_, int y_, int z_, int w_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
		this.w = w_;
	}

	public static explicit operator IntVector4(Vector4 v)
	{
		// The float casts truncate toward zero, so (1.9, -1.9, 0, 0) becomes (1, -1, 0, 0).
		return new IntVector4((int)v.x, (int)v.y, (int)v.z, (int)v.w);
	}

	public static explicit operator Vector4(IntVector4 v)
	{
		return new Vector4((float)v.x, (float)v.y, (float)v.z, (float)v.w);
	}

	public int x;

	public int y;

	public int z;

	public int w;
}
