using UnityEngine;

/// <summary>
/// A logistic drone in flight, 56 bytes as the drone renderer uploads it: it flies from begin to
/// end (direction 1) and back (direction -1); t runs to maxt, the trip's length in seconds.
/// </summary>
public struct DroneData
{
	public Vector3 begin;

	public Vector3 end;

	public int endId;

	public float direction;

	public float maxt;

	public float t;

	public int itemId;

	public int itemCount;

	public int inc;

	public int gene;
}
