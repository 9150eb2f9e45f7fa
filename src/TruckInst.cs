using UnityEngine;

// A transport truck of a ground base as the culling pass hands it to the GPU to draw.
public struct TruckInst
{
	public Vector3 pos;

	public Quaternion rot;
}
