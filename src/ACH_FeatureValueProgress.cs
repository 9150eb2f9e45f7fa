/// <summary>
/// Pushes a history feature value as progress at a configurable tick interval. It calls Free once
/// the achievement system reports the achievement unlocked.
/// </summary>
public class ACH_FeatureValueProgress : AchievementDeterminator
{
    long checkInterval;
    int featureKey;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 2)
        {
            checkInterval = (long)parameters[0];
            featureKey = (int)parameters[1];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        // The protoId offset spreads checks, e.g. an interval of 60 with protoId 125 fires on
        // ticks where time % 60 == 5.
        if (time % checkInterval == (protoId % checkInterval))
        {
            SetProgress(gameData.history.GetFeatureValue(featureKey));
            if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(protoId))
            {
                Free();
            }
        }
    }

}
