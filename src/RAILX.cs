/*
 * Exposes the rail platform SDK through static members. Awake records the component as the single
 * instance and, when the platform is initialized, fetches the factory, the player object and its
 * id. username, FilterDirtyWords and RailAchievementManager then use these. The achievement
 * methods forward to the serialized manager and return a neutral value (false, -1 or 0) when the
 * platform is off, the component is gone or no manager is assigned.
 */
using rail;
using UnityEngine;

public class RAILX : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake while the platform is active; RailAchievementManager uses it to create the
    /// player's achievement object.
    /// </summary>
    public static RailID userId;

    public static IRailFactory railFactory;
    public static IRailPlayer railPlayer;

    [SerializeField]
    public RailAchievementManager achievementManager;

    private static RAILX instance;

    public static string username => PARTNER.RAILWORKS ? GetPlayerName() : "";

    void Awake()
    {
        instance = this;

        if (!PARTNER.RAILWORKS)
        {
            return;
        }

        railFactory = rail_api.RailFactory();

        // With no factory, railPlayer and userId stay at their defaults.
        if (railFactory != null)
        {
            railPlayer = railFactory.RailPlayer();
            userId = railPlayer.GetRailID();
        }
    }

    /// <summary>
    /// Any SDK exception yields an empty name instead of reaching callers of username.
    /// </summary>
    private static string GetPlayerName()
    {
        string res = "";
        try
        {
            railPlayer.GetPlayerName(out res);
        }
        catch
        {
            return "";
        }
        return res;
    }

    /// <summary>
    /// Depends on railFactory from Awake. If the SDK filter call fails, the text comes back
    /// unchanged; if the call reports a non-zero dirty type, the SDK's replacement string is
    /// returned instead.
    /// </summary>
    public static string FilterDirtyWords(string words)
    {
        IRailUtils railUtils = railFactory.RailUtils();
        RailDirtyWordsCheckResult dirtyWordsCheckResult = new RailDirtyWordsCheckResult();
        RailResult ret = railUtils.DirtyWordsFilter(words, true, dirtyWordsCheckResult);
        if (ret != RailResult.kSuccess)
        {
            return words;
        }

        if (dirtyWordsCheckResult.dirty_type != 0)
        {
            return dirtyWordsCheckResult.replace_string;
        }

        return words;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static bool UnlockAchievement(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return false;
        }

        if (instance == null)
        {
            return false;
        }
        if (instance.achievementManager == null)
        {
            return false;
        }
        return instance.achievementManager.UnlockAchievement(achvSid);
    }

    public static bool SetAchievementProgress(string achvSid, int progress)
    {
        if (!PARTNER.RAILWORKS)
        {
            return false;
        }

        if (instance == null)
        {
            return false;
        }
        if (instance.achievementManager == null)
        {
            return false;
        }
        return instance.achievementManager.SetAchievementProgress(achvSid, progress);
    }

    /// <summary>
    /// -1 means the progress could not be read, which keeps it apart from a real progress of zero.
    /// </summary>
    public static int GetAchievementProgress(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return -1;
        }

        if (instance == null)
        {
            return -1;
        }
        if (instance.achievementManager == null)
        {
            return -1;
        }
        return instance.achievementManager.GetAchievementProgress(achvSid);
    }

    public static bool IsAchievementUnlocked(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return false;
        }

        if (instance == null)
        {
            return false;
        }
        if (instance.achievementManager == null)
        {
            return false;
        }
        return instance.achievementManager.IsAchievementUnlocked(achvSid);
    }

    /// <summary>
    /// 0 stands for not unlocked or not available.
    /// </summary>
    public static long GetAchievementUnlockTime(string achvSid)
    {
        if (!PARTNER.RAILWORKS)
        {
            return 0;
        }

        if (instance == null)
        {
            return 0;
        }
        if (instance.achievementManager == null)
        {
            return 0;
        }
        return instance.achievementManager.GetAchievementUnlockTime(achvSid);
    }

    public static void ResetAllAchievement()
    {
        if (!PARTNER.RAILWORKS)
        {
            return;
        }

        if (instance == null)
        {
            return;
        }
        if (instance.achievementManager == null)
        {
            return;
        }
        instance.achievementManager.ResetAllAchievement();
    }
}
