// The end of the program: the host's loop ends cleanly, and the licence check ends it on a machine
// with no Steam account. These run last, after the scene the other tests share.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

[TestCaseOrderer("Tests.ByName", "tests")]
public class EndTests
{
	// The host runs the frames it is given and ends cleanly.
	[Fact]
	public void A_HostRunsAndQuits()
	{
		Engine.Reset();
		Assert.Equal(0, Program.Main(new[] { "20" }));
		Assert.True(Engine.quitRequested);
	}

	// With no Steam account the launch splash ends the program once the player has picked a language.
	[Fact]
	public void B_ProgramQuitsWithoutASteamAccount()
	{
		Engine.Reset();
		Engine.frameDeltaTime = 1f / 60f;
		Program.LoadScene();
		Play.Frames(2);
		UIRoot.instance.launchSplash.SelectLanguageENUS();
		Assert.True(Play.Until(() => Engine.quitRequested, 3000), "the program did not stop");
		Assert.False(SteamManager.Initialized);
		Assert.True(AccountData.me.isNull);
	}
}

public class ByName : Xunit.Sdk.ITestCaseOrderer
{
	public System.Collections.Generic.IEnumerable<T> OrderTestCases<T>(System.Collections.Generic.IEnumerable<T> testCases) where T : Xunit.Abstractions.ITestCase
	{
		return System.Linq.Enumerable.OrderBy(testCases, t => t.TestMethod.Method.Name);
	}
}
