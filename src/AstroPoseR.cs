using UnityEngine;

// An astro's pose relative to the camera's frame, laid out for the GPU buffers of SectorModel.
public struct AstroPoseR
{
	public Vector3 rpos;

	public Quaternion rrot;

	public float radius;
}
