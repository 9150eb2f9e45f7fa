// Stands in for the WeGame client API (rail): a machine with no WeGame client and no account.
// Nothing starts, so there is no factory and no player, and no event is ever posted.
namespace rail
{
	public static class rail_api
	{
		public static bool RailInitialize()
		{
			return false;
		}

		public static IRailFactory RailFactory()
		{
			return null;
		}
	}

	public enum RailResult
	{
		kSuccess,
		kFailure
	}

	public enum RAILEventID
	{
		kRailEventAchievementPlayerAchievementReceived,
		kRailEventAchievementPlayerAchievementStored
	}

	public class RailID
	{
		public ulong id_;
	}

	public class EventBase
	{
		public RailResult result;
	}

	public class RailDirtyWordsCheckResult
	{
		public int dirty_type;

		public string replace_string;
	}

	public delegate void RailEventCallBackHandler(RAILEventID event_id, EventBase data);

	// Keeps no handlers: with no client running, no event is ever posted to them.
	public class RailCallBackHelper
	{
		public static readonly RailCallBackHelper Instance = new RailCallBackHelper();

		public void RegisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
		{
		}

		public void UnregisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
		{
		}
	}

	public interface IRailFactory
	{
		IRailPlayer RailPlayer();

		IRailUtils RailUtils();

		IRailAchievementHelper RailAchievementHelper();
	}

	public interface IRailPlayer
	{
		RailID GetRailID();

		RailResult GetPlayerName(out string name);
	}

	public interface IRailUtils
	{
		RailResult DirtyWordsFilter(string words, bool replace_sensitive, RailDirtyWordsCheckResult check_result);
	}

	public interface IRailAchievementHelper
	{
		IRailPlayerAchievement CreatePlayerAchievement(RailID player);
	}

	public interface IRailPlayerAchievement
	{
		RailResult AsyncRequestAchievement(string user_data);

		RailResult HasAchieved(string name, out bool achieved);

		RailResult GetAchievementInfo(string name, out string achievement_info);

		RailResult MakeAchievement(string name);

		RailResult AsyncTriggerAchievementProgress(string name, uint current_value);

		RailResult AsyncStoreAchievement(string user_data);

		RailResult ResetAllAchievements();
	}
}
