using UnityEngine;

/// <summary>
/// A delivery courier in flight between its dispenser and another dispenser or the player (endId
/// negative); direction and t as for drones.
/// </summary>
public struct CourierData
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
}
