using System;
using UnityEngine;

// A planet's building grid in latitude and longitude. A meridian circle has segment * 5 grid
// steps; the latitude lines are grouped in bands of 5, and each band splits its circles of
// latitude into DetermineLongitudeSegmentCount * 5 steps, fewer toward the poles so that cells
// stay about square. Longitude is measured as atan2(x, -z). Positions are unit directions in the
// grid's frame (rotation).
public class PlanetGrid
{
	public EGridType gridType;

	public int segment;

	public Quaternion rotation;

	private const int kGridPerSeg = 5;

	public PlanetGrid(EGridType _gridType, int _segment, Quaternion _rotation)
	{
		this.gridType = _gridType;
		this.segment = _segment;
		this.rotation = _rotation;
	}

	// Longitude segments of the circles of latitude in a band (0 at the equator): the band's
	// circumference in segments, rounded up to a multiple of 4.
	public static int DetermineLongitudeSegmentCount(int latitudeBand, int segment)
	{
		double lat = latitudeBand * kGridPerSeg * (Math.PI * 2.0 / (segment * kGridPerSeg));
		if (lat >= Math.PI * 0.5)
		{
			return 4;
		}
		int count = (int)Math.Ceiling(segment * Math.Cos(lat) / 4.0 - 1E-06) * 4;
		return (count < 4) ? 4 : count;
	}

	private float latStep
	{
		get
		{
			return (float)(Math.PI * 2.0 / (this.segment * kGridPerSeg));
		}
	}

	private int maxLatIndex
	{
		get
		{
			return this.segment * kGridPerSeg / 4;
		}
	}

	// Longitude step (radians) on the latitude line of the given index.
	private float LonStep(int latIndex)
	{
		int idx = (latIndex < 0) ? (-latIndex) : latIndex;
		if (idx > 0)
		{
			idx--;
		}
		return (float)(Math.PI * 2.0 / (PlanetGrid.DetermineLongitudeSegmentCount(idx / kGridPerSeg, this.segment) * kGridPerSeg));
	}

	private void ToLatLon(Vector3 pos, out float lat, out float lon)
	{
		Vector3 n = (Quaternion.Inverse(this.rotation) * pos).normalized;
		lat = Mathf.Asin(Mathf.Clamp(n.y, -1f, 1f));
		lon = (n.x * n.x + n.z * n.z < 1E-12f) ? 0f : Mathf.Atan2(n.x, -n.z);
	}

	private Vector3 FromLatLon(float lat, float lon)
	{
		float r = Mathf.Cos(lat);
		return this.rotation * new Vector3(r * Mathf.Sin(lon), Mathf.Sin(lat), -r * Mathf.Cos(lon));
	}

	private int LatIndexOf(float lat)
	{
		int idx = Mathf.RoundToInt(lat / this.latStep);
		return Mathf.Clamp(idx, -this.maxLatIndex, this.maxLatIndex);
	}

	// The nearest grid point, as a unit direction.
	public Vector3 SnapTo(Vector3 pos)
	{
		float lat;
		float lon;
		this.ToLatLon(pos, out lat, out lon);
		int latIdx = this.LatIndexOf(lat);
		float lonStep = this.LonStep(latIdx);
		float snappedLon = Mathf.Round(lon / lonStep) * lonStep;
		return this.FromLatLon(latIdx * this.latStep, snappedLon);
	}

	// The size of one grid step at pos along dir, in the units of pos's length.
	public float CalcLocalGridSize(Vector3 pos, Vector3 dir)
	{
		float lat;
		float lon;
		this.ToLatLon(pos, out lat, out lon);
		Vector3 n = pos.normalized;
		Vector3 north = PlanetGrid.Tangent(this.rotation * Vector3.up, n);
		if (north.sqrMagnitude < 1E-10f)
		{
			north = PlanetGrid.Tangent(this.rotation * Vector3.forward, n);
		}
		north.Normalize();
		Vector3 east = Vector3.Cross(n, north).normalized;
		Vector3 tangent = PlanetGrid.Tangent(dir, n);
		float along = tangent.magnitude;
		float latSize = this.latStep;
		float lonSize = this.LonStep(this.LatIndexOf(lat)) * Mathf.Cos(lat);
		float size;
		if (along < 1E-06f)
		{
			size = latSize;
		}
		else
		{
			float dn = Vector3.Dot(tangent, north) / along;
			float de = Vector3.Dot(tangent, east) / along;
			size = Mathf.Sqrt(dn * dn * latSize * latSize + de * de * lonSize * lonSize);
		}
		return size * pos.magnitude;
	}

	// The part of v along the surface at the unit normal n.
	private static Vector3 Tangent(Vector3 v, Vector3 n)
	{
		return v - n * Vector3.Dot(v, n);
	}

	// How many grid steps (measured at center) lie between a and b.
	public float CalcSegmentsAcross(Vector3 center, Vector3 a, Vector3 b)
	{
		Vector3 d = b - a;
		float size = this.CalcLocalGridSize(center, d.normalized);
		return (size > 0f) ? (d.magnitude / size) : 0f;
	}

	// The longitude-latitude box (x, z longitudes and y, w latitudes, radians) of size grid steps
	// around center.
	public Vector4 GratboxByCenterSize(Vector3 center, int size)
	{
		float lat;
		float lon;
		this.ToLatLon(this.SnapTo(center), out lat, out lon);
		int latIdx = this.LatIndexOf(lat);
		float half = size * 0.5f;
		float lonStep = this.LonStep(latIdx);
		return new Vector4(lon - half * lonStep, lat - half * this.latStep, lon + half * lonStep, lat + half * this.latStep);
	}

	public bool IsPointInGratbox(Vector3 point, Vector4 gratbox)
	{
		float lat;
		float lon;
		this.ToLatLon(point, out lat, out lon);
		if (lat < gratbox.y || lat > gratbox.w)
		{
			return false;
		}
		// Longitudes are compared on the circle, so a box across the ±π seam still works.
		float mid = (gratbox.x + gratbox.z) * 0.5f;
		float halfWidth = (gratbox.z - gratbox.x) * 0.5f;
		float d = Mathf.DeltaAngle(mid * Mathf.Rad2Deg, lon * Mathf.Rad2Deg) * Mathf.Deg2Rad;
		return Mathf.Abs(d) <= halfWidth + 1E-05f;
	}

	// The centres of the size x size reform cells around pos; the count of cells written.
	public int ReformSnapTo(Vector3 pos, int reformSize, int reformType, int reformColor, Vector3[] reformPoints, int[] reformIndices, PlatformSystem platform, out Vector3 reformCenter)
	{
		return this.ReformCells(pos, reformSize, Vector3.zero, 0f, false, reformPoints, reformIndices, platform, out reformCenter);
	}

	// As ReformSnapTo, leaving out the cells inside the circle (world centre, squared radius).
	public int ReformSnapToExceptDisableCircle(Vector3 pos, int reformSize, int reformType, int reformColor, Vector3 disableOrExtraCenter, float disableOrExtraSqrRadius, Vector3[] reformPoints, int[] reformIndices, PlatformSystem platform, out Vector3 reformCenter)
	{
		return this.ReformCells(pos, reformSize, disableOrExtraCenter, disableOrExtraSqrRadius, true, reformPoints, reformIndices, platform, out reformCenter);
	}

	private int ReformCells(Vector3 pos, int reformSize, Vector3 disableCenter, float disableSqrRadius, bool useDisable, Vector3[] reformPoints, int[] reformIndices, PlatformSystem platform, out Vector3 reformCenter)
	{
		float lat;
		float lon;
		this.ToLatLon(pos, out lat, out lon);
		// Odd sizes centre on a cell, even sizes on a grid point.
		float latStep = this.latStep;
		float centerLat = (reformSize % 2 == 1) ? ((Mathf.Floor(lat / latStep) + 0.5f) * latStep) : (Mathf.Round(lat / latStep) * latStep);
		int centerLatIdx = this.LatIndexOf(centerLat);
		float centerLonStep = this.LonStep(centerLatIdx);
		float centerLon = (reformSize % 2 == 1) ? ((Mathf.Floor(lon / centerLonStep) + 0.5f) * centerLonStep) : (Mathf.Round(lon / centerLonStep) * centerLonStep);
		reformCenter = this.FromLatLon(centerLat, centerLon);
		float radius = disableCenter.magnitude;
		int count = 0;
		float half = (reformSize - 1) * 0.5f;
		for (int i = 0; i < reformSize; i++)
		{
			float cellLat = centerLat + (i - half) * latStep;
			if (cellLat <= -Mathf.PI * 0.5f || cellLat >= Mathf.PI * 0.5f)
			{
				continue;
			}
			float lonStep = this.LonStep(this.LatIndexOf(cellLat));
			for (int j = 0; j < reformSize; j++)
			{
				if (count >= reformPoints.Length)
				{
					return count;
				}
				Vector3 point = this.FromLatLon(cellLat, centerLon + (j - half) * lonStep);
				if (useDisable && (point * radius - disableCenter).sqrMagnitude < disableSqrRadius)
				{
					continue;
				}
				reformPoints[count] = point;
				reformIndices[count] = (platform != null) ? platform.GetReformIndexForPosition(point) : -1;
				count++;
			}
		}
		return count;
	}

	// All reform cells whose centres lie inside the circle (world centre, squared radius), except
	// those whose index is in existIndices.
	public int ReformSnapCircle(int reformSize, int reformType, int reformColor, Vector3 center, float sqrRadius, Vector3[] reformPoints, int[] reformIndices, int[] existIndices, PlatformSystem platform)
	{
		float radius = center.magnitude;
		if (radius <= 0f)
		{
			return 0;
		}
		float lat;
		float lon;
		this.ToLatLon(center, out lat, out lon);
		float latStep = this.latStep;
		int reach = Mathf.CeilToInt(Mathf.Sqrt(sqrRadius) / (radius * latStep)) + 1;
		int count = 0;
		int baseLat = Mathf.FloorToInt(lat / latStep);
		for (int i = -reach; i <= reach; i++)
		{
			float cellLat = (baseLat + i + 0.5f) * latStep;
			if (cellLat <= -Mathf.PI * 0.5f || cellLat >= Mathf.PI * 0.5f)
			{
				continue;
			}
			float lonStep = this.LonStep(this.LatIndexOf(cellLat));
			float cos = Mathf.Max(Mathf.Cos(cellLat), 0.01f);
			int lonReach = Mathf.Min(Mathf.CeilToInt(reach / cos), Mathf.CeilToInt(Mathf.PI / lonStep));
			int baseLon = Mathf.FloorToInt(lon / lonStep);
			for (int j = -lonReach; j <= lonReach; j++)
			{
				if (count >= reformPoints.Length)
				{
					return count;
				}
				Vector3 point = this.FromLatLon(cellLat, (baseLon + j + 0.5f) * lonStep);
				if ((point * radius - center).sqrMagnitude >= sqrRadius)
				{
					continue;
				}
				int index = (platform != null) ? platform.GetReformIndexForPosition(point) : -1;
				if (existIndices != null && index >= 0 && Array.IndexOf(existIndices, index) >= 0)
				{
					continue;
				}
				reformPoints[count] = point;
				reformIndices[count] = index;
				count++;
			}
		}
		return count;
	}

	// Grid points from begin toward end spaced interval (x across, y along the yaw) plus gap grid
	// steps, as unit directions; the count written.
	public int SnapDotsNonAlloc(Vector3 begin, Vector3 end, Vector2 interval, float yaw, float planetRadius, float gap, Vector3[] snaps)
	{
		bool swap = Mathf.Abs(Mathf.DeltaAngle(yaw, 90f)) < 45f || Mathf.Abs(Mathf.DeltaAngle(yaw, 270f)) < 45f;
		float stepLon = Mathf.Max(1f, (swap ? interval.y : interval.x) + gap);
		float stepLat = Mathf.Max(1f, (swap ? interval.x : interval.y) + gap);
		return this.SnapDots(begin, end, stepLon, stepLat, snaps);
	}

	// Blueprint copies tiled from begin toward end, each dot_size grid steps plus gap apart.
	public int SnapDotsByGratBoxNonAlloc(Vector3 begin, Vector3 end, BPGratBox gratBox, IntVector2 dot_size, bool alwaysHorz, float yaw, float planetRadius, int gap, Vector3[] snaps)
	{
		bool swap = !alwaysHorz && (Mathf.Abs(Mathf.DeltaAngle(yaw, 90f)) < 45f || Mathf.Abs(Mathf.DeltaAngle(yaw, 270f)) < 45f);
		float stepLon = Mathf.Max(1f, (swap ? dot_size.y : dot_size.x) + gap);
		float stepLat = Mathf.Max(1f, (swap ? dot_size.x : dot_size.y) + gap);
		return this.SnapDots(begin, end, stepLon, stepLat, snaps);
	}

	private int SnapDots(Vector3 begin, Vector3 end, float stepLon, float stepLat, Vector3[] snaps)
	{
		float lat0;
		float lon0;
		float lat1;
		float lon1;
		this.ToLatLon(this.SnapTo(begin), out lat0, out lon0);
		this.ToLatLon(this.SnapTo(end), out lat1, out lon1);
		float latStep = this.latStep;
		int latIdx0 = this.LatIndexOf(lat0);
		float lonStep = this.LonStep(latIdx0);
		float dLat = (lat1 - lat0) / latStep;
		float dLon = Mathf.DeltaAngle(lon0 * Mathf.Rad2Deg, lon1 * Mathf.Rad2Deg) * Mathf.Deg2Rad / lonStep;
		int nLat = Mathf.FloorToInt(Mathf.Abs(dLat) / stepLat + 0.5f);
		int nLon = Mathf.FloorToInt(Mathf.Abs(dLon) / stepLon + 0.5f);
		float sLat = (dLat >= 0f) ? 1f : -1f;
		float sLon = (dLon >= 0f) ? 1f : -1f;
		int count = 0;
		for (int i = 0; i <= nLat; i++)
		{
			float lat = lat0 + sLat * i * stepLat * latStep;
			if (lat < -Mathf.PI * 0.5f || lat > Mathf.PI * 0.5f)
			{
				break;
			}
			for (int j = 0; j <= nLon; j++)
			{
				if (count >= snaps.Length)
				{
					return count;
				}
				snaps[count++] = this.SnapTo(this.FromLatLon(lat, lon0 + sLon * j * stepLon * lonStep));
			}
		}
		return count;
	}

	// A belt path of grid points one step apart from begin to end: path 0 goes along the circle
	// of latitude first, path 1 along the meridian first, other paths step both at once.
	public int SnapLineNonAlloc(Vector3 begin, Vector3 end, int path, Vector3[] snaps)
	{
		int limit = snaps.Length - 10;
		float lat0;
		float lon0;
		float lat1;
		float lon1;
		this.ToLatLon(this.SnapTo(begin), out lat0, out lon0);
		this.ToLatLon(this.SnapTo(end), out lat1, out lon1);
		float latStep = this.latStep;
		int latIdx0 = this.LatIndexOf(lat0);
		int latIdx1 = this.LatIndexOf(lat1);
		float lon = lon0;
		int latIdx = latIdx0;
		int count = 0;
		if (limit <= 0)
		{
			return 0;
		}
		snaps[count++] = this.FromLatLon(latIdx * latStep, lon);
		int guard = 0;
		while (count < limit && guard++ < 100000)
		{
			float lonStep = this.LonStep(latIdx);
			float dLon = Mathf.DeltaAngle(lon * Mathf.Rad2Deg, lon1 * Mathf.Rad2Deg) * Mathf.Deg2Rad;
			bool lonDone = Mathf.Abs(dLon) < lonStep * 0.5f;
			bool latDone = latIdx == latIdx1;
			if (lonDone && latDone)
			{
				break;
			}
			bool stepLon = !lonDone && (path == 0 || latDone || (path != 1 && Mathf.Abs(dLon) / lonStep >= Mathf.Abs(latIdx1 - latIdx)));
			if (stepLon)
			{
				lon += Mathf.Sign(dLon) * lonStep;
			}
			else
			{
				latIdx += Math.Sign(latIdx1 - latIdx);
			}
			snaps[count++] = this.SnapTo(this.FromLatLon(latIdx * latStep, lon));
		}
		return count;
	}
}
