// Stands in for the Steam client API (Steamworks): a machine with no Steam client and no account.
// Nothing starts, nobody is signed in, and every call answers as Steam does when it is not running.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return false;
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return CSteamID.Nil;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return "";
		}
	}
}
