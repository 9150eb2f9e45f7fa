// Achievements: the account's file is written through the cipher and read back; a file under another
// account's key is reported as a decrypt error.
using System.IO;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class AchievementTests
{
	static readonly AccountData alice = new AccountData { platform = ESalePlatform.Steam, userId = 0x0000_0001_0000_0002UL, detail = new AccountData.Detail { userName = "alice" } };
	static readonly AccountData bob = new AccountData { platform = ESalePlatform.Steam, userId = 0x0000_0001_0000_0007UL, detail = new AccountData.Detail { userName = "bob" } };

	// Unlocked achievements survive the file; the same file under another key reports a decrypt error.
	[Fact]
	public void AchievementsReadBackAndRefuseAWrongKey()
	{
		Play.Boot();
		AccountData.me = alice;
		AchievementSystem system = new AchievementSystem();
		system.Init();
		system.Start();
		int id = LDB.achievements.dataArray[0].ID;
		system.UnlockAchievement(id, 100L);
		system.End();

		AchievementSystem again = new AchievementSystem();
		again.Init();
		again.Start();
		Assert.Equal(AchievementSystem.EAchievementLoadError.NoError, again.loadError);
		Assert.True(again.IsLocalAchievementUnlocked(id));

		string folder = GameConfig.achievementFolder;
		File.Copy(folder + alice.platform + "_" + alice.userId, folder + bob.platform + "_" + bob.userId, true);
		AccountData.me = bob;
		AchievementSystem other = new AchievementSystem();
		other.Init();
		other.Start();
		Assert.Equal(AchievementSystem.EAchievementLoadError.DecryptError, other.loadError);
		Assert.False(other.IsLocalAchievementUnlocked(id));
		AccountData.me = AccountData.NULL;
	}
}
