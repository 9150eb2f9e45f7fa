using UnityEngine;

/// <summary>
/// One box drawn on the minimap for an entity: its object id (0 marks a free slot), minimap type
/// and pose.
/// </summary>
public struct MiniBlock
{
	public int objectId;

	public int type;

	public Vector3 position;

	public Quaternion rotation;

	public Vector3 scale;
}
