// The end of the program: the host's loop ends cleanly, and the licence check ends it on a machine
// with no Steam account. These run last, after the scene the other tests share.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

[TestCaseOrderer("Tests.ByName", "tests")]
public class EndTests
{
	// A damaged save is refused: the loader stops and the player is back at the main menu, behind the
	// launch splash played again; it runs with these, after the tests that play games.
	[Fact]
	public void A0_DamagedSaveIsRefused()
	{
		Play.NewGame();
		Assert.True(GameSave.SaveCurrentGame("damaged"));
		string file = GameConfig.gameSaveFolder + "damaged" + GameSave.saveExt;
		byte[] bytes = System.IO.File.ReadAllBytes(file);
		System.IO.File.WriteAllBytes(file, bytes[..(bytes.Length / 2)]);

		DSPGame.StartGame("damaged");
		Play.Frames(30);
		Assert.False(GameMain.isRunning);
		Assert.True(GameMain.isNull);
	}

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
