using System;
using UnityEngine;

/// <summary>
/// Vector and quaternion helpers in float and double precision, planet-surface geometry and
/// terrain shaping curves.
/// </summary>
public static class Maths
{
	public static Vector3 QRotate(Quaternion q, Vector3 v)
	{
		float tx = 2f * (q.y * v.z - q.z * v.y);
		float ty = 2f * (q.z * v.x - q.x * v.z);
		float tz = 2f * (q.x * v.y - q.y * v.x);
		return new Vector3(v.x + q.w * tx + (q.y * tz - q.z * ty), v.y + q.w * ty + (q.z * tx - q.x * tz), v.z + q.w * tz + (q.x * ty - q.y * tx));
	}

	public static Vector3 QInvRotate(this Quaternion q, Vector3 v)
	{
		return Maths.QRotate(new Quaternion(-q.x, -q.y, -q.z, q.w), v);
	}

	public static void QRotate_ref(ref Quaternion q, ref Vector3 v, ref Vector3 result)
	{
		result = Maths.QRotate(q, v);
	}

	public static void QInvRotate_ref(ref Quaternion q, ref Vector3 v, ref Vector3 result)
	{
		result = Maths.QInvRotate(q, v);
	}

	public static VectorLF3 QRotateLF(Quaternion q, VectorLF3 v)
	{
		double qx = (double)q.x;
		double qy = (double)q.y;
		double qz = (double)q.z;
		double qw = (double)q.w;
		double tx = 2.0 * (qy * v.z - qz * v.y);
		double ty = 2.0 * (qz * v.x - qx * v.z);
		double tz = 2.0 * (qx * v.y - qy * v.x);
		return new VectorLF3(v.x + qw * tx + (qy * tz - qz * ty), v.y + qw * ty + (qz * tx - qx * tz), v.z + qw * tz + (qx * ty - qy * tx));
	}

	public static VectorLF3 QInvRotateLF(Quaternion q, VectorLF3 v)
	{
		return Maths.QRotateLF(new Quaternion(-q.x, -q.y, -q.z, q.w), v);
	}

	public static void QRotateLF_ref(ref Quaternion q, ref VectorLF3 v, ref VectorLF3 result)
	{
		result = Maths.QRotateLF(q, v);
	}

	public static void QInvRotateLF_ref(ref Quaternion q, ref VectorLF3 v, ref VectorLF3 result)
	{
		result = Maths.QInvRotateLF(q, v);
	}

	public static void QInvRotateLF_ref(ref Quaternion q, ref VectorLF3 v, ref Vector3 result)
	{
		result = Maths.QInvRotateLF(q, v);
	}

	public static void QInvRotateLF_refout(ref Quaternion q, ref VectorLF3 v, out VectorLF3 result)
	{
		result = Maths.QInvRotateLF(q, v);
	}

	private static Quaternion QMultiply(Quaternion a, Quaternion b)
	{
		return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z, a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	}

	public static void QMultiply_ref(ref Quaternion a, ref Quaternion b, out Quaternion result)
	{
		result = Maths.QMultiply(a, b);
	}

	public static Quaternion QInvMultiply(Quaternion a, Quaternion b)
	{
		return Maths.QMultiply(new Quaternion(-a.x, -a.y, -a.z, a.w), b);
	}

	public static void QInvMultiply_ref(ref Quaternion a, ref Quaternion b, out Quaternion result)
	{
		result = Maths.QInvMultiply(a, b);
	}

	public static Vector3 Forward(Quaternion q)
	{
		return new Vector3(2f * (q.x * q.z + q.w * q.y), 2f * (q.y * q.z - q.w * q.x), 1f - 2f * (q.x * q.x + q.y * q.y));
	}

	public static Vector3 Up(Quaternion q)
	{
		return new Vector3(2f * (q.x * q.y - q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z), 2f * (q.y * q.z + q.w * q.x));
	}

	public static Vector3 Right(Quaternion q)
	{
		return new Vector3(1f - 2f * (q.y * q.y + q.z * q.z), 2f * (q.x * q.y + q.w * q.z), 2f * (q.x * q.z - q.w * q.y));
	}

	public static void ForwardRight(Quaternion q, out Vector3 forward, out Vector3 right)
	{
		forward = Maths.Forward(q);
		right = Maths.Right(q);
	}

	public static void ForwardUp(Quaternion q, out Vector3 forward, out Vector3 up)
	{
		forward = Maths.Forward(q);
		up = Maths.Up(q);
	}

	/// <summary>
	/// The up direction of the rotation given by Euler angles in degrees (applied z, x, y as Unity does).
	/// </summary>
	public static Vector3 EulerUp(Vector3 euler)
	{
		float rx = euler.x * 0.017453292f;
		float ry = euler.y * 0.017453292f;
		float rz = euler.z * 0.017453292f;
		float sx = Mathf.Sin(rx);
		float cx = Mathf.Cos(rx);
		float sy = Mathf.Sin(ry);
		float cy = Mathf.Cos(ry);
		float sz = Mathf.Sin(rz);
		float cz = Mathf.Cos(rz);
		return new Vector3(cy * -sz + sy * sx * cz, cx * cz, -sy * -sz + cy * sx * cz);
	}

	public static Vector4 ConvertToVec4(Quaternion q)
	{
		return new Vector4(q.x, q.y, q.z, q.w);
	}

	/// <summary>
	/// The rotation whose forward is (fx, fy, fz) and whose up is as close as possible to (ux, uy, uz).
	/// </summary>
	public static void LookRotation(float fx, float fy, float fz, float ux, float uy, float uz, out Quaternion result)
	{
		float fm = Mathf.Sqrt(fx * fx + fy * fy + fz * fz);
		if (fm < 1E-12f)
		{
			result = new Quaternion(0f, 0f, 0f, 1f);
			return;
		}
		fx /= fm;
		fy /= fm;
		fz /= fm;
		float rx = uy * fz - uz * fy;
		float ry = uz * fx - ux * fz;
		float rz = ux * fy - uy * fx;
		float rm = Mathf.Sqrt(rx * rx + ry * ry + rz * rz);
		if (rm < 1E-12f)
		{
			rx = fz;
			ry = 0f;
			rz = -fx;
			rm = Mathf.Sqrt(rx * rx + rz * rz);
			if (rm < 1E-12f)
			{
				rx = 1f;
				rm = 1f;
			}
		}
		rx /= rm;
		ry /= rm;
		rz /= rm;
		float vx = fy * rz - fz * ry;
		float vy = fz * rx - fx * rz;
		float vz = fx * ry - fy * rx;
		float trace = rx + vy + fz;
		if (trace > 0f)
		{
			float s = Mathf.Sqrt(trace + 1f) * 2f;
			result = new Quaternion((vz - fy) / s, (fx - rz) / s, (ry - vx) / s, 0.25f * s);
		}
		else if (rx > vy && rx > fz)
		{
			float s = Mathf.Sqrt(1f + rx - vy - fz) * 2f;
			result = new Quaternion(0.25f * s, (vx + ry) / s, (fx + rz) / s, (vz - fy) / s);
		}
		else if (vy > fz)
		{
			float s = Mathf.Sqrt(1f + vy - rx - fz) * 2f;
			result = new Quaternion((vx + ry) / s, 0.25f * s, (fy + vz) / s, (fx - rz) / s);
		}
		else
		{
			float s = Mathf.Sqrt(1f + fz - rx - vy) * 2f;
			result = new Quaternion((fx + rz) / s, (fy + vz) / s, 0.25f * s, (ry - vx) / s);
		}
	}

	/// <summary>
	/// The rotation standing on a sphere at pos: up is away from the centre, forward points north,
	/// then turned by angle degrees about up.
	/// </summary>
	public static Quaternion SphericalRotation(Vector3 pos, float angle)
	{
		float mag = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y + pos.z * pos.z);
		if (mag < 1E-06f)
		{
			return new Quaternion(0f, 0f, 0f, 1f);
		}
		float ux = pos.x / mag;
		float uy = pos.y / mag;
		float uz = pos.z / mag;
		float fx = -uy * ux;
		float fy = 1f - uy * uy;
		float fz = -uy * uz;
		if (fx * fx + fy * fy + fz * fz < 1E-10f)
		{
			fx = 0f;
			fy = 0f;
			fz = (uy > 0f) ? -1f : 1f;
		}
		Quaternion look;
		Maths.LookRotation(fx, fy, fz, ux, uy, uz, out look);
		float half = angle * 0.5f * 0.017453292f;
		float s = Mathf.Sin(half);
		Quaternion yaw = new Quaternion(ux * s, uy * s, uz * s, Mathf.Cos(half));
		return Maths.QMultiply(yaw, look);
	}

	public static VectorLF3 HorzVector(in VectorLF3 vec, VectorLF3 normal)
	{
		return vec - normal * VectorLF3.Dot(vec, normal);
	}

	public static void HorzVertVector(VectorLF3 vec, VectorLF3 normal, out VectorLF3 horz, out VectorLF3 vert)
	{
		vert = normal * VectorLF3.Dot(vec, normal);
		horz = vec - vert;
	}

	public static float VectorSqrDistance(ref Vector3 a, ref Vector3 b)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		float dz = a.z - b.z;
		return dx * dx + dy * dy + dz * dz;
	}

	/// <summary>
	/// Distance from point to the segment from lineStart to lineEnd.
	/// </summary>
	public static float DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
	{
		Vector3 d = lineEnd - lineStart;
		float len2 = d.x * d.x + d.y * d.y + d.z * d.z;
		float t = 0f;
		if (len2 > 1E-12f)
		{
			t = ((point.x - lineStart.x) * d.x + (point.y - lineStart.y) * d.y + (point.z - lineStart.z) * d.z) / len2;
			t = (t < 0f) ? 0f : ((t > 1f) ? 1f : t);
		}
		float px = lineStart.x + d.x * t - point.x;
		float py = lineStart.y + d.y * t - point.y;
		float pz = lineStart.z + d.z * t - point.z;
		return Mathf.Sqrt(px * px + py * py + pz * pz);
	}

	/// <summary>
	/// Height change from a to b (radial) divided by the distance between them along the surface.
	/// </summary>
	public static float SphericalSlopeRatio(Vector3 a, Vector3 b)
	{
		float ma = a.magnitude;
		float mb = b.magnitude;
		if (ma < 1E-06f || mb < 1E-06f)
		{
			return 0f;
		}
		float cos = Vector3.Dot(a, b) / (ma * mb);
		cos = (cos > 1f) ? 1f : ((cos < -1f) ? -1f : cos);
		float horz = Mathf.Acos(cos) * (ma + mb) * 0.5f;
		if (horz < 1E-06f)
		{
			return (mb - ma == 0f) ? 0f : ((mb > ma) ? float.MaxValue : float.MinValue);
		}
		return (mb - ma) / horz;
	}

	/// <summary>
	/// The angle at o between the directions to a and to b, both taken in the plane tangent to
	/// the sphere at o.
	/// </summary>
	public static float SphericalAngleAOBInRAD(Vector3 o, Vector3 a, Vector3 b)
	{
		Vector3 n = o.normalized;
		Vector3 da = a - o;
		Vector3 db = b - o;
		da -= n * Vector3.Dot(da, n);
		db -= n * Vector3.Dot(db, n);
		float m = da.magnitude * db.magnitude;
		// With a or b at o (a belt's first piece sits on the port it leaves) there is no direction: the
		// right angle of two directionless vectors, neither bent nor straight.
		if (m < 1E-12f)
		{
			return 1.5707964f;
		}
		float cos = Vector3.Dot(da, db) / m;
		cos = (cos > 1f) ? 1f : ((cos < -1f) ? -1f : cos);
		return Mathf.Acos(cos);
	}

	/// <summary>
	/// Interpolates between two points on a sphere through latitude, longitude and radius.
	/// </summary>
	public static Vector3 Elerp(Vector3 a, Vector3 b, float t)
	{
		float ra = a.magnitude;
		float rb = b.magnitude;
		if (ra < 1E-06f || rb < 1E-06f)
		{
			return a + (b - a) * t;
		}
		float latA = Mathf.Asin(Mathf.Clamp(a.y / ra, -1f, 1f));
		float latB = Mathf.Asin(Mathf.Clamp(b.y / rb, -1f, 1f));
		float lonA = Mathf.Atan2(a.x, a.z);
		float lonB = Mathf.Atan2(b.x, b.z);
		float dlon = lonB - lonA;
		if (dlon > 3.1415927f)
		{
			dlon -= 6.2831855f;
		}
		else if (dlon < -3.1415927f)
		{
			dlon += 6.2831855f;
		}
		float lat = latA + (latB - latA) * t;
		float lon = lonA + dlon * t;
		float r = ra + (rb - ra) * t;
		float c = Mathf.Cos(lat);
		return new Vector3(Mathf.Sin(lon) * c * r, Mathf.Sin(lat) * r, Mathf.Cos(lon) * c * r);
	}

	public static Vector2 SLerp(ref Vector2 a, ref Vector2 b, float t)
	{
		float angA = Mathf.Atan2(a.y, a.x);
		float angB = Mathf.Atan2(b.y, b.x);
		float d = angB - angA;
		if (d > 3.1415927f)
		{
			d -= 6.2831855f;
		}
		else if (d < -3.1415927f)
		{
			d += 6.2831855f;
		}
		float ang = angA + d * t;
		float mag = a.magnitude + (b.magnitude - a.magnitude) * t;
		return new Vector2(Mathf.Cos(ang) * mag, Mathf.Sin(ang) * mag);
	}

	/// <summary>
	/// Latitude and longitude of a position in whole degrees and minutes; the flags tell which
	/// side of the equator and meridian it lies on (none when exactly on it).
	/// </summary>
	public static void GetLatitudeLongitude(Vector3 pos, out int latd, out int latf, out int logd, out int logf, out bool north, out bool south, out bool west, out bool east)
	{
		float mag = pos.magnitude;
		float lat = (mag < 1E-06f) ? 0f : Mathf.Asin(Mathf.Clamp(pos.y / mag, -1f, 1f)) * 57.29578f;
		float lon = Mathf.Atan2(pos.x, -pos.z) * 57.29578f;
		int latMinutes = (int)(Mathf.Abs(lat) * 60f + 0.5f);
		int lonMinutes = (int)(Mathf.Abs(lon) * 60f + 0.5f);
		latd = latMinutes / 60;
		latf = latMinutes % 60;
		logd = lonMinutes / 60;
		logf = lonMinutes % 60;
		north = lat > 0f;
		south = lat < 0f;
		east = lon > 0f;
		west = lon < 0f;
	}

	/// <summary>
	/// The position on a sphere of the given radius at latitude and longitude in degrees (north
	/// and east positive); the inverse of GetLatitudeLongitude.
	/// </summary>
	public static Vector3 GetPosByLatitudeAndLongitude(float latitude, float longitude, float radius)
	{
		float lat = latitude * 0.017453292f;
		float lon = longitude * 0.017453292f;
		float c = Mathf.Cos(lat);
		return new Vector3(Mathf.Sin(lon) * c * radius, Mathf.Sin(lat) * radius, -Mathf.Cos(lon) * c * radius);
	}

	/// <summary>
	/// Latitude and longitude of a position around a star, its distance, and whether it is above
	/// or below the star's equatorial plane.
	/// </summary>
	public static void GetLatitudeLongitudeSpace(VectorLF3 pos, out int latd, out int latf, out int logd, out int logf, out double distance, out bool above, out bool below)
	{
		distance = pos.magnitude;
		double lat = (distance < 1E-06) ? 0.0 : Math.Asin(Math.Max(-1.0, Math.Min(1.0, pos.y / distance))) * 57.29577951308232;
		double lon = Math.Atan2(pos.x, -pos.z) * 57.29577951308232;
		if (lon < 0.0)
		{
			lon += 360.0;
		}
		int latMinutes = (int)(Math.Abs(lat) * 60.0 + 0.5);
		int lonMinutes = (int)(lon * 60.0 + 0.5) % 21600;
		latd = latMinutes / 60;
		latf = latMinutes % 60;
		logd = lonMinutes / 60;
		logf = lonMinutes % 60;
		above = lat > 0.0;
		below = lat < 0.0;
	}

	public static double Clamp01(double x)
	{
		return (x < 0.0) ? 0.0 : ((x > 1.0) ? 1.0 : x);
	}

	public static double Repeat(double t, double length)
	{
		if (length <= 0.0)
		{
			return 0.0;
		}
		return t - Math.Floor(t / length) * length;
	}

	private static double SmoothStep(double t)
	{
		return (3.0 - 2.0 * t) * t * t;
	}

	/// <summary>
	/// Terraces a value: within each step of size level (shifted by offset) the fraction is eased,
	/// so values gather at whole steps.
	/// </summary>
	public static double Levelize(double f, double level = 1.0, double offset = 0.0)
	{
		double x = f / level - offset;
		double whole = Math.Floor(x);
		double frac = Maths.SmoothStep(x - whole);
		return (whole + frac + offset) * level;
	}

	public static double Levelize2(double f, double level = 1.0, double offset = 0.0)
	{
		double x = f / level - offset;
		double whole = Math.Floor(x);
		double frac = Maths.SmoothStep(Maths.SmoothStep(x - whole));
		return (whole + frac + offset) * level;
	}

	public static double Levelize3(double f, double level = 1.0, double offset = 0.0)
	{
		double x = f / level - offset;
		double whole = Math.Floor(x);
		double frac = Maths.SmoothStep(Maths.SmoothStep(Maths.SmoothStep(x - whole)));
		return (whole + frac + offset) * level;
	}

	public static double Levelize4(double f, double level = 1.0, double offset = 0.0)
	{
		double x = f / level - offset;
		double whole = Math.Floor(x);
		double frac = Maths.SmoothStep(Maths.SmoothStep(Maths.SmoothStep(Maths.SmoothStep(x - whole))));
		return (whole + frac + offset) * level;
	}
}
