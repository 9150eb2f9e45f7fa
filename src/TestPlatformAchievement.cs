/*
 * Draws three debug buttons along the top-left of the screen. They unlock the achievement selected
 * by curAchievementId, set its progress to progressValue, or reset all achievements, each through
 * RAILX.
 */
using UnityEngine;

public class TestPlatformAchievement : MonoBehaviour
{
    public int curAchievementId;
    public int progressValue;
    // Start is called before the first frame update
    private void Start()
    {
    }
    void OnGUI()
    {
        if (GUI.Button(new Rect(0, 0, 200, 50), "Unlcok WeGame Ach"))
        {
            // A click does nothing when the lookup gives null. The platform call receives the
            // proto's PlatformSID, not curAchievementId itself.
            AchievementProto achievementProto = LDB.achievements.Select(curAchievementId);
            if (achievementProto != null)
            {
                RAILX.UnlockAchievement(achievementProto.PlatformSID);
            }
        }
        if (GUI.Button(new Rect(200, 0, 200, 50), "Set WeGame Ach Progress"))
        {
            AchievementProto achievementProto = LDB.achievements.Select(curAchievementId);
            if (achievementProto != null)
            {
                RAILX.SetAchievementProgress(achievementProto.PlatformSID, progressValue);
            }
        }
        // Needs no selected achievement, since curAchievementId is not read here.
        if (GUI.Button(new Rect(400, 0, 200, 50), "Reset All WeGame Ach"))
        {
            RAILX.ResetAllAchievement();
        }
    }
}
