// Stands in for the Xbox game runtime (XGamingRuntime): a machine with no Xbox services and no
// signed-in user. Every call fails with E_FAIL and gives back nothing.
using System;

namespace XGamingRuntime
{
	internal static class HR
	{
		public const int E_FAIL = unchecked((int)0x80004005);
	}

	public class XUserHandle
	{
	}

	public enum XUserGamertagComponent
	{
		Classic,
		Modern,
		ModernSuffix,
		UniqueModern
	}

	public static class SDK
	{
		public static int XUserGetGamertag(XUserHandle user, XUserGamertagComponent gamertagComponent, out string gamertag)
		{
			gamertag = "";
			return HR.E_FAIL;
		}

		// Xbox Live calls; their types stand beside SDK in this namespace.
		public static class XBL
		{
		}
	}

	public class XblAchievementsResultHandle
	{
	}

	public delegate void XblAchievementsGetAchievementResult(int hresult, XblAchievementsResultHandle result);

	public enum XblAchievementProgressState
	{
		Unknown,
		Achieved,
		NotStarted,
		InProgress
	}

	public class XblAchievementRequirement
	{
		public string CurrentProgressValue;
	}

	public class XblAchievementProgression
	{
		public XblAchievementRequirement[] Requirements;

		public DateTime TimeUnlocked;
	}

	public class XblAchievement
	{
		public XblAchievementProgressState ProgressState;

		public XblAchievementProgression Progression;
	}
}
