using UnityEngine;

/// <summary>
/// Where a piece of trash is and how it moves: in space (u*) or landed on a planet (l*), and the bodies near it.
/// </summary>
public struct TrashData
{
	public int landPlanetId;

	public VectorLF3 lPos;

	public int nearPlanetId;

	public double nearStarGravity;

	public int nearStarId;

	public Vector3 uAgl;

	public VectorLF3 uPos;

	public Quaternion uRot;

	public VectorLF3 uVel;
}
