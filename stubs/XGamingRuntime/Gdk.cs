// Stands in for the Xbox helper layer (Microsoft.Xbox.Gdk) over XGamingRuntime: the runtime never
// starts here, no user is signed in, and each achievement call fails with E_FAIL.
using System;
using XGamingRuntime;

namespace Microsoft.Xbox
{
	public static class Gdk
	{
		public static bool Initialized => false;

		public static XUserHandle UserHandle => null;

		public static bool Succeeded(int hresult, string operationFriendlyName)
		{
			return hresult >= 0;
		}

		public static class Helpers
		{
			public static void UnlockAchievement(string achievementId, uint progress, Action<int> completed)
			{
				completed?.Invoke(HR.E_FAIL);
			}

			public static void GetAchievementAsync(string achievementId, XblAchievementsGetAchievementResult completed)
			{
				completed?.Invoke(HR.E_FAIL, null);
			}

			public static int GetAchievements(XblAchievementsResultHandle resultHandle, out XblAchievement[] achievements)
			{
				achievements = new XblAchievement[0];
				return HR.E_FAIL;
			}
		}
	}
}
