/*
 * Inspector settings for a replicator: per-step matter and energy costs, progress cap, turbo
 * speed, supply, and spawn transforms.
 */
using UnityEngine;

public class DFGReplicatorDesc : MonoBehaviour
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
