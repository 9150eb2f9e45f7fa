using UnityEngine;

/// <summary>
/// One cluster (galaxy seed) shown in the Milky Way: its summed generation capacity, how many
/// players have uploaded it, and where it sits in the view. A zero seedKey is the null cluster.
/// </summary>
public struct ClusterData
{
	public long seedKey;

	public long caps;

	public int num;

	public Vector3 pos;

	public bool IsNull()
	{
		return this.seedKey == 0L;
	}

	public void SetNull()
	{
		this = default(ClusterData);
	}
}
