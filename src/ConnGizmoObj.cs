using UnityEngine;

/// <summary>
/// One connection gizmo instance: position, rotation, length along its forward axis and a color
/// index. The layout (36 bytes) matches the gizmo buffer's stride.
/// </summary>
public struct ConnGizmoObj
{
	public Vector3 pos;

	public Quaternion rot;

	public float size;

	public uint color;
}
