/*
 * MonoBehaviour holding a replicator's product id, step costs and counts, supply, initial spawn
 * pose, velocity and tick.
 */
using UnityEngine;

public class DFSReplicatorDesc : MonoBehaviour
{
	public int productId;

	public int productSpMatter = 1;

	public int productSpEnergy = 10;

	public int productSpMax = 10;

	public int turboSpeed = 5;

	public int unitSupply = 12;

	public Transform productInitialPose;

	public Transform productInitialVel;

	public int productInitialTick;
}
