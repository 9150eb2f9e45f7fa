using UnityEngine;

/// <summary>
/// One cloud particle instance: its position on the cloud shell around the planet.
/// </summary>
public struct CloudParticle
{
	public Vector3 pos;
}
