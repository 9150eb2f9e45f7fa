/*
 * Holds a longitude/latitude rectangle in radians and tests whether a direction or an angle pair
 * falls inside it. x and z are the start and end longitude, and y and w are the start and end
 * latitude. A longitude range whose end is below its start wraps across ±π, and width, the
 * InGratBox tests and Extend all read it that way. Extend grows the box and brings its longitudes
 * back into [-π, π), and equality goes through Vector4 with a small tolerance.
 */
using UnityEngine;

public struct BPGratBox
{
	private const float Pi = 3.1415927f;

	private const float DoublePi = 6.2831855f;

	public float x;

	public float y;

	public float z;

	public float w;

	public const float kEpsilon = 1E-05f;

	public float startLongitudeRad
	{
		get
		{
			return x;
		}
		set
		{
			x = value;
		}
	}

	public float startLatitudeRad
	{
		get
		{
			return y;
		}
		set
		{
			y = value;
		}
	}

	public float endLongitudeRad
	{
		get
		{
			return z;
		}
		set
		{
			z = value;
		}
	}

	public float endLatitudeRad
	{
		get
		{
			return w;
		}
		set
		{
			w = value;
		}
	}

	public BPGratBox(float _x, float _y, float _z, float _w)
	{
		x = _x;
		y = _y;
		z = _z;
		w = _w;
	}

	public void SetNull()
	{
		x = (y = (z = (w = 0f)));
	}

	public static BPGratBox zero
	{
		get
		{
			return new BPGratBox(0f, 0f, 0f, 0f);
		}
	}

	/// <summary>
	/// A wrapped range adds 2π: x = 3.0 and z = -3.0 give -6.0 + 2π ≈ 0.283. Ends within kEpsilon
	/// of each other give a width of zero.
	/// </summary>
	public float width
	{
		get
		{
			if (z < x - kEpsilon)
			{
				return z - x + DoublePi;
			}
			if (z > x + kEpsilon)
			{
				return z - x;
			}
			return 0f;
		}
	}

	public float height
	{
		get
		{
			return w - y;
		}
	}

	public bool InGratBox(Vector3 pos)
	{
		// After normalizing, y is the sine of latitude. When its magnitude exceeds 0.999999,
		// longitude is undefined, so the test only checks whether the box reaches close to +π/2 or
		// -π/2.
		pos.Normalize();
		float sinLatitude = pos.y;
		if (sinLatitude > 0.999999f)
		{
			return w >= 1.5707864f;
		}
		if (sinLatitude < -0.999999f)
		{
			return y <= -1.5707864f;
		}
		float latitude = Mathf.Asin(sinLatitude);
		// Longitude 0 lies along -z: pos (1,0,0) gives atan2(1, 0) = π/2.
		float longitude = Mathf.Atan2(pos.x, 0f - pos.z);
		return InGratBox(longitude, latitude);
	}

	public bool InGratBox(float _longitudeRad, float _latitudeRad)
	{
		if (_latitudeRad <= w + kEpsilon && _latitudeRad >= y - kEpsilon)
		{
			// A zero-width range, with ends within kEpsilon, matches no longitude here or in the
			// strict test.
			if (z > x + kEpsilon)
			{
				if (_longitudeRad <= z + kEpsilon && _longitudeRad >= x - kEpsilon)
				{
					return true;
				}
			}
			else if (z < x - kEpsilon && (_longitudeRad <= z + kEpsilon || _longitudeRad >= x - kEpsilon))
			{
				return true;
			}
		}
		return false;
	}

	public bool InGratBox(float _latitudeRad)
	{
		if (_latitudeRad <= w + kEpsilon && _latitudeRad >= y - kEpsilon)
		{
			return true;
		}
		return false;
	}

	public bool InGratBoxStrict(float _longitudeRad, float _latitudeRad)
	{
		if (_latitudeRad <= w && _latitudeRad >= y)
		{
			if (z > x + kEpsilon)
			{
				if (_longitudeRad <= z && _longitudeRad >= x)
				{
					return true;
				}
			}
			else if (z < x - kEpsilon && (_longitudeRad <= z || _longitudeRad >= x))
			{
				return true;
			}
		}
		return false;
	}

	public bool InGratBoxStrict(float _latitudeRad)
	{
		if (_latitudeRad <= w && _latitudeRad >= y)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pads the longitude range by longitude on each side and the latitude range by latitude. The
	/// end is first unwrapped by 2π so the span is measured forward. Negative padding that inverts
	/// the span collapses both ends to their midpoint.
	/// </summary>
	public void Extend(float longitude, float latitude)
	{
		float start = x;
		float end = z;
		if (!(end > start + kEpsilon))
		{
			if (end < start - kEpsilon)
			{
				end += DoublePi;
			}
			else
			{
				end = start;
			}
		}
		start -= longitude;
		end += longitude;
		float span = end - start;
		if (span < 0f)
		{
			start = (end = (start + end) / 2f);
		}
		else if (span > 6.2831693f)
		{
			// A span at or near 2π is clamped to a full circle. Both ends meet at one point, then
			// move 7e-6 apart so the end sits 1.4e-5 below the start. That reads as a wrapped
			// range of width 2π - 1.4e-5.
			float excess = (span - DoublePi) / 2f;
			start += excess;
			end = start;
			start += 7E-06f;
			end -= 7E-06f;
		}
		if (start < -3.1415927f)
		{
			start += DoublePi;
		}
		else if (start >= Pi)
		{
			start -= DoublePi;
		}
		if (end < -3.1415927f)
		{
			end += DoublePi;
		}
		else if (end >= Pi)
		{
			end -= DoublePi;
		}
		x = start;
		z = end;
		// Latitude is not clamped, so it can pass ±π/2.
		y -= latitude;
		w += latitude;
	}

	public override string ToString()
	{
		return $"LNG: [{x:0.0000} , {z:0.0000}] ; LAT: [{y:0.0000} , {w:0.0000}]";
	}

	public override bool Equals(object obj)
	{
		if (obj is BPGratBox)
		{
			return this == (BPGratBox)obj;
		}
		return false;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static explicit operator BPGratBox(Vector4 v)
	{
		return new BPGratBox(v.x, v.y, v.z, v.w);
	}

	public static implicit operator Vector4(BPGratBox b)
	{
		return new Vector4(b.x, b.y, b.z, b.w);
	}

	public static bool operator ==(BPGratBox lhs, BPGratBox rhs)
	{
		// Two boxes are equal when the sqrMagnitude of their difference, taken through VectorLF4,
		// is below 9e-12, a distance of about 3e-6.
		return ((VectorLF4)((Vector4)lhs - (Vector4)rhs)).sqrMagnitude < 9.000000000000001E-12;
	}

	public static bool operator !=(BPGratBox lhs, BPGratBox rhs)
	{
		return ((VectorLF4)((Vector4)lhs - (Vector4)rhs)).sqrMagnitude >= 9.000000000000001E-12;
	}
}
