using UnityEngine;

// A builder of a Dark Fog growth pattern as the GPU draws it.
public struct DFPatternBuilderInst
{
	public uint protoId;

	public Vector3 pos;

	public Quaternion rot;

	public float size;

	public float length;

	public uint instId;

	public uint segOffset;
}
