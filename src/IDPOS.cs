using UnityEngine;

// An object id with a position.
public struct IDPOS
{
	public int id;

	public Vector3 pos;
}
