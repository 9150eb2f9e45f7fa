using UnityEngine;

/// <summary>
/// Per-ship instance data of the starmap ship markers: the ship (gid 0 marks an unused entry), its
/// universe position, and rpos, that position relative to the starmap's view target.
/// </summary>
public struct ShipUIRenderingData
{
	public int gid;

	public Vector3 rpos;

	public VectorLF3 upos;
}
