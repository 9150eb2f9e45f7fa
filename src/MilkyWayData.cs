using System.IO;

/// <summary>
/// The Milky Way's clusters and totals as downloaded from the server. clusterContainer holds every
/// cluster, clusterContainer1 the peace-mode ones and clusterContainer2 the combat-mode ones; the
/// view picks one by its show mode (0, 1, 2).
/// </summary>
public class MilkyWayData
{
	// The seed the cluster positions are laid out from.
	private const int MILKY_SEED = 898;

	public ClusterContainer clusterContainer;

	public ClusterContainer clusterContainer1;

	public ClusterContainer clusterContainer2;

	public long totalDysonSphere;

	public long totalGenCap;

	public long totalSailLaunched;

	public void Init()
	{
		this.clusterContainer = new ClusterContainer();
		this.clusterContainer.Init();
		this.clusterContainer1 = new ClusterContainer();
		this.clusterContainer1.Init();
		this.clusterContainer2 = new ClusterContainer();
		this.clusterContainer2.Init();
	}

	public void Free()
	{
		this.clusterContainer = null;
		this.clusterContainer1 = null;
		this.clusterContainer2 = null;
	}

	public void Unload()
	{
		this.clusterContainer.Clear();
		this.clusterContainer1.Clear();
		this.clusterContainer2.Clear();
		this.totalDysonSphere = 0L;
		this.totalGenCap = 0L;
		this.totalSailLaunched = 0L;
	}

	public ClusterContainer GetClusterContainerByShowMode(int showMode)
	{
		if (showMode == 1)
		{
			return this.clusterContainer1;
		}
		if (showMode == 2)
		{
			return this.clusterContainer2;
		}
		return this.clusterContainer;
	}

	/// <summary>
	/// The totals of the whole Milky Way: Dyson spheres, generation capacity per tick, sails launched.
	/// </summary>
	public void LoadStatisticData(BinaryReader r)
	{
		this.totalDysonSphere = r.ReadInt64();
		this.totalGenCap = r.ReadInt64();
		this.totalSailLaunched = r.ReadInt64();
	}

	/// <summary>
	/// Reads the totals, then the cluster count and each cluster (seed, capacity, player count), into
	/// the container of the given show mode: 0 takes them all, 1 the peace-mode seeds, 2 the
	/// combat-mode seeds. Each cluster is placed where the generator lays its seed out.
	/// </summary>
	public void Load(BinaryReader r, int showMode)
	{
		ClusterContainer container = this.GetClusterContainerByShowMode(showMode);
		container.Clear();
		this.LoadStatisticData(r);
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			ClusterData cluster = default(ClusterData);
			cluster.seedKey = r.ReadInt64();
			cluster.caps = r.ReadInt64();
			cluster.num = r.ReadInt32();
			bool combat = GameDesc.IsCombatModeSeedKey(cluster.seedKey);
			if (showMode == 0 || (showMode == 2) == combat)
			{
				cluster.pos = (UnityEngine.Vector3)(MilkyWayGenerator.GenerateClusterPosition(MILKY_SEED, cluster.seedKey) / 10.0);
				container.AddCluster(cluster);
			}
		}
		container.InitRenderState();
	}
}
