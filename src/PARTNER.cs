/// <summary>
/// Tracks which sale platform SDK is running and the logged-in account. STANDALONE is true only
/// when none of the three platform flags is set. Login just invokes the given callback, UserLogin
/// fills the shared account record from STEAMX and marks it logged in, and Logout resets it to
/// AccountData.NULL.
/// </summary>
public static class PARTNER
{
    public delegate void UserLogined();

    public static EUploadDataToMilkyWay willUploadDataToMilkyWay;
    public static bool STANDALONE => !STEAMWORKS && !RAILWORKS && !XGPWORKS;

    public static bool STEAMWORKS => SteamManager.Initialized;
    public static bool RAILWORKS => RailManager.Initialized;
    public static bool XGPWORKS => global::Microsoft.Xbox.Gdk.Initialized;

    public static bool logined = false;

    public static void InitAccount()
    {
        AccountData.me = AccountData.NULL;
    }

    public static void Login(UserLogined userLogin)
    {
        userLogin();
    }

    public static void UserLogin()
    {
        AccountData.me.platform = ESalePlatform.Steam;
        AccountData.me.userId = STEAMX.userId.m_SteamID;
        AccountData.me.detail.userName = STEAMX.username;
        // Ids at or above this bound have 2^63 subtracted; for example, 2^63+5 becomes 5.
        if (AccountData.me.userId >= 9223372036854775807UL)
        {
            AccountData.me.userId -= 9223372036854775808UL;
        }
        logined = true;
    }

    public static void Logout()
    {
        AccountData.me = AccountData.NULL;
        logined = false;
    }
}
