using UnityEngine;

// A formation unit that the culling shader appends for drawing: its group, position and rotation.
public struct EnemyFormationInst
{
	public uint groupIndex;

	public Vector3 pos;

	public Quaternion rot;
}
