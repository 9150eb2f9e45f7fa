using UnityEngine;

/// <summary>
/// A ray hit computed on the CPU: distance along the ray, hit point and surface normal.
/// </summary>
public struct RCHCPU
{
	public float dist;

	public Vector3 point;

	public Vector3 normal;
}
