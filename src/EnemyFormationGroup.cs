using UnityEngine;

// Where a Dark Fog base or hive stands as the formation renderer reads it: its id, position and
// rotation relative to the view, and the hive's orbit radius.
public struct EnemyFormationGroup
{
	public uint id;

	public Vector3 rpos;

	public Quaternion rrot;

	public float alt;
}
