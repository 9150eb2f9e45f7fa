using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Player records from the Milky Way server: the top ten, the signed-in player's own clusters
/// (selfDatas, sCursor of them) and the players of each cluster asked for so far.
/// </summary>
public class MilkyWayCache
{
	public ClusterPlayerData[] topTenDatas;

	public ClusterPlayerData[] selfDatas;

	public int sCursor;

	private Dictionary<long, ClusterPlayerData[]> clusterPlayers;

	public void Init()
	{
		this.topTenDatas = new ClusterPlayerData[0];
		this.selfDatas = new ClusterPlayerData[0];
		this.sCursor = 0;
		this.clusterPlayers = new Dictionary<long, ClusterPlayerData[]>();
	}

	public void Free()
	{
		this.topTenDatas = null;
		this.selfDatas = null;
		this.sCursor = 0;
		this.clusterPlayers = null;
	}

	public void Clear()
	{
		this.topTenDatas = new ClusterPlayerData[0];
		this.selfDatas = new ClusterPlayerData[0];
		this.sCursor = 0;
		this.clusterPlayers.Clear();
	}

	// A count, then that many player records.
	private static ClusterPlayerData[] ReadPlayers(BinaryReader r)
	{
		int count = r.ReadInt32();
		ClusterPlayerData[] players = new ClusterPlayerData[count];
		for (int i = 0; i < count; i++)
		{
			players[i].Import(r);
		}
		return players;
	}

	public void LoadTopTenPlayerData(BinaryReader r)
	{
		this.topTenDatas = ReadPlayers(r);
	}

	public void LoadAllUserData(BinaryReader r)
	{
		this.selfDatas = ReadPlayers(r);
		this.sCursor = this.selfDatas.Length;
	}

	/// <summary>
	/// Reads a cluster's seed and one page of its players, keeps them for that seed and returns the seed.
	/// </summary>
	public long LoadClusterPlayers(BinaryReader r)
	{
		long seedKey = r.ReadInt64();
		this.clusterPlayers[seedKey] = ReadPlayers(r);
		return seedKey;
	}

	public bool IsClusterPlayerExist(long seedKey)
	{
		return this.clusterPlayers.ContainsKey(seedKey);
	}

	// Copies as many of the cluster's players as fit into list; nothing when the seed is not cached.
	public void GetClusterPlayerListBySeed(long seedKey, ClusterPlayerData[] list)
	{
		if (this.clusterPlayers.TryGetValue(seedKey, out ClusterPlayerData[] players))
		{
			Array.Copy(players, list, Math.Min(players.Length, list.Length));
		}
	}
}
