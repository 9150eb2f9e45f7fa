// The Milky Way: the client uploads the running game's record to the stand-in server and downloads the
// galaxy back, which then shows the player's cluster.
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MilkyWayTests
{
	static readonly AccountData carol = new AccountData { platform = ESalePlatform.Steam, userId = 76561190000000003UL, detail = new AccountData.Detail { userName = "carol" } };

	// The client uploads a signed-in player's game once its Dyson swarm gives power; the galaxy
	// then downloaded shows the player's cluster.
	[Fact]
	public void UploadThenDownloadShowsTheCluster()
	{
		MilkyWay.Serve();
		Play.Boot();
		AccountData.me = carol;
		bool uploaded = false;
		Application.LogCallback log = (condition, stack, type) => { if (condition.StartsWith("Update cluster record:  Result code = 0")) { uploaded = true; } };
		Application.logMessageReceived += log;
		try
		{
			GameDesc desc = new GameDesc();
			desc.galaxySeed = 4321;
			desc.starCount = 8;
			DSPGame.StartGame(desc);
			Assert.True(Play.Until(() => GameMain.localPlanet != null && GameMain.localPlanet.factoryLoaded), "the new game did not load");
			Assert.False(GameMain.isRunning);
			DysonSphere sphere = GameMain.data.CreateDysonSphere(GameMain.localStar.index);
			float radius = sphere.minOrbitRadius * 2f;
			sphere.QuerySwarmRadius(ref radius);
			int orbit = sphere.swarm.NewOrbit(radius, Quaternion.identity);
			for (int i = 0; i < 20; i++)
			{
				sphere.swarm.AddSolarSail(default(DysonSail), orbit, long.MaxValue);
			}
			Assert.True(Play.UntilSeconds(() => uploaded, 20), "the record was not uploaded");

			Assert.True(DSPGame.PauseGameToMilkyWay());
			Assert.True(Play.UntilSeconds(() => DSPGame.milkyWayLogic.running, 20), "the galaxy did not load");
			long seedKey = GameMain.data.GetClusterSeedKey();
			ClusterContainer clusters = DSPGame.milkyWayLogic.milkyWayData.clusterContainer;
			Assert.Contains(clusters.clusterPool.Take(clusters.cCursor), c => c.seedKey == seedKey);
		}
		finally
		{
			Application.logMessageReceived -= log;
			DSPGame.ResumeGameFromMilkyWay();
			AccountData.me = AccountData.NULL;
		}
	}

	// A galaxy download that cannot be read ends the loading: the splash closes.
	[Fact]
	public void UnreadableGalaxyEndsTheLoading()
	{
		Play.Boot();
		DSPGame.UnloadMilkyWay();
		DSPGame.milkyWayWebClient.milkyWayfullData = new byte[] { 1, 2, 3, 4 };
		try
		{
			Assert.True(DSPGame.milkyWayLogic.Start());
			Assert.True(UIRoot.instance.milkyWayLoadingSplash.gameObject.activeSelf);
			Assert.True(Play.Until(() => !UIRoot.instance.milkyWayLoadingSplash.gameObject.activeSelf, 300), "the loading splash stayed up");
		}
		finally
		{
			DSPGame.UnloadMilkyWay();
		}
	}
}

// The stand-in Milky Way server, started once in this process on 127.0.0.1 at the port MILKYWAY_SERVER names.
static class MilkyWay
{
	static Thread server;

	public static void Serve()
	{
		if (MilkyWay.server != null)
		{
			return;
		}
		MilkyWay.server = new Thread(() => MilkyWayServer.Program.Main(new[] { Setup.milkyWayPort.ToString() })) { IsBackground = true };
		MilkyWay.server.Start();
		Thread.Sleep(200);
	}
}
