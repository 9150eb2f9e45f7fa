using UnityEngine;

// A docking point of a Dark Fog hive: where a core, relay, carrier or seed sits, and the builder
// of the hive's growth pattern that makes it.
public struct DFDock
{
	public Vector3 pos;

	public Quaternion rot;

	public int builderIndex;
}
