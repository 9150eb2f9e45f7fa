// Properties: the account's property file is written through the cipher and read back; a file under
// another account's key is refused.
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PropertyTests
{
	static readonly AccountData alice = new AccountData { platform = ESalePlatform.Steam, userId = 0x0000_0001_0000_0002UL, detail = new AccountData.Detail { userName = "alice" } };
	static readonly AccountData bob = new AccountData { platform = ESalePlatform.Steam, userId = 0x0000_0001_0000_0007UL, detail = new AccountData.Detail { userName = "bob" } };

	// Property tallies survive the file; another account's key is reported and changes nothing.
	[Fact]
	public void PropertiesReadBackAndRefuseAWrongKey()
	{
		Play.Boot();
		AccountData.me = alice;
		PropertySystem system = new PropertySystem();
		system.Init();
		system.Start();
		system.AddItemProduction(1234L, 6001, 40);
		system.NotifyBeforeGameSave();

		PropertySystem again = new PropertySystem();
		again.Init();
		again.Start();
		Assert.Equal(40, again.GetItemProduction(1234L, 6001));

		File.Copy(GameConfig.propertyFolder + alice.userId, GameConfig.propertyFolder + bob.userId, true);
		AccountData.me = bob;
		string error = null;
		Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Error) { error = condition; } };
		Application.logMessageReceived += log;
		PropertySystem other = new PropertySystem();
		other.Init();
		other.Start();
		Application.logMessageReceived -= log;
		Assert.Contains("Decrypt code wrong", error);
		Assert.Equal(0, other.GetItemProduction(1234L, 6001));
		AccountData.me = AccountData.NULL;
	}
}
