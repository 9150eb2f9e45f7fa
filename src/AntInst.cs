using UnityEngine;

// A flying carrier of a hive as the culling pass hands it to the GPU to draw.
public struct AntInst
{
	public Vector3 pos;

	public Quaternion rot;
}
