// The tests' shared setup: the Unity stand-in keeps global state, so the tests run one at a time, and the
// program's own files (settings, saves, achievements) go to a folder of the test run, not the user's home.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.LastOrderer", "tests")]

static class Setup
{
	public static readonly string home = Path.Combine(Path.GetTempPath(), "sf-tests-" + Environment.ProcessId);

	// The port of the stand-in Milky Way server that the tests start in this process.
	public static int milkyWayPort;

	[ModuleInitializer]
	internal static void Init()
	{
		Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(home, "unity"));
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		milkyWayPort = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Environment.SetEnvironmentVariable("MILKYWAY_SERVER", "http://127.0.0.1:" + milkyWayPort + "/");
	}
}
