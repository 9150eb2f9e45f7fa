using System;
using System.Collections.Generic;

/// <summary>
/// The clusters of one view mode. Index 0 stays empty, because 0 means "no cluster" to the view;
/// clusters come in the server's order, largest first, so a smaller index is a higher rank.
/// </summary>
public class ClusterContainer
{
	public ClusterData[] clusterPool;

	public int cCursor;

	public int top10Num;

	public int top100Num;

	public int top1000Num;

	// The capacity of the 100th largest cluster (or the smallest when there are fewer), the scale the
	// name labels are weighed against.
	public float top100Cap;

	private Dictionary<long, int> seedIndex;

	public void Init()
	{
		this.clusterPool = new ClusterData[64];
		this.cCursor = 1;
		this.seedIndex = new Dictionary<long, int>();
		this.InitRenderState();
	}

	public void Clear()
	{
		Array.Clear(this.clusterPool, 0, this.clusterPool.Length);
		this.cCursor = 1;
		this.seedIndex.Clear();
		this.InitRenderState();
	}

	public void AddCluster(ClusterData cluster)
	{
		if (this.cCursor == this.clusterPool.Length)
		{
			Array.Resize(ref this.clusterPool, this.clusterPool.Length * 2);
		}
		int index = this.cCursor++;
		this.clusterPool[index] = cluster;
		this.seedIndex[cluster.seedKey] = index;
	}

	// 0 when the seed is not in this container.
	public int GetClusterIndexBySeed(long seedKey)
	{
		if (this.seedIndex.TryGetValue(seedKey, out int index))
		{
			return index;
		}
		return 0;
	}

	/// <summary>
	/// Recomputes what the view ranks and scales its clusters by: how many indices count as top 10,
	/// top 100 and top 1000, and the top-100 capacity.
	/// </summary>
	public void InitRenderState()
	{
		int count = this.cCursor - 1;
		this.top10Num = Math.Min(10, count);
		this.top100Num = Math.Min(100, count);
		this.top1000Num = Math.Min(1000, count);
		this.top100Cap = 1f;
		if (count > 0)
		{
			long[] caps = new long[count];
			for (int i = 0; i < count; i++)
			{
				caps[i] = this.clusterPool[i + 1].caps;
			}
			Array.Sort(caps);
			this.top100Cap = Math.Max(1f, caps[count - this.top100Num]);
		}
	}
}
