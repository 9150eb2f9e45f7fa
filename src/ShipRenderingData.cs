using UnityEngine;

/// <summary>
/// Per-ship instance data of the logistic ship renderer, gathered from each station every frame:
/// the ship's scene-relative pose, its animation state (z near 1 while in flight) and the item it
/// carries.
/// </summary>
public struct ShipRenderingData
{
	public Vector3 pos;

	public Quaternion rot;

	public Vector3 anim;

	public uint itemId;
}
