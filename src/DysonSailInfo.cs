using UnityEngine;

// What the swarm knows of a sail besides its motion (24 bytes): its orbit, the node it is being
// absorbed into, the low bits of its expiry tick and its position relative to that node.
public struct DysonSailInfo
{
	public uint orbit;

	public uint node;

	public uint kill;

	public Vector3 posr;

	public void SetEmpty()
	{
		this.orbit = 0u;
		this.node = 0u;
		this.kill = 0u;
		this.posr = Vector3.zero;
	}
}
