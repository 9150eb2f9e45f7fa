/// <summary>
/// On each tech unlock, unlocks if the tech is 1508, minimal difficulty is at least 1.0, combat
/// mode is on and both history feature values 2270002 and 2270003 are zero. A failed check calls
/// neither Unlock nor Free.
/// </summary>
public class ACH_CompleteWithPeace : AchievementDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0)
        {
            return true;
        }
        return false;
    }
    protected override void OnRegEvent()
    {
        achievementLogic.onUnlockTech += OnMissionCompleted;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onUnlockTech -= OnMissionCompleted;
    }
    private void OnMissionCompleted(int techId)
    {
        float difficulty = gameData.history.minimalDifficulty;
        // Both values must be exactly zero; any nonzero value, including a negative one, fails.
        bool peace = (gameData.history.GetFeatureValue(2270002) == 0 && gameData.history.GetFeatureValue(2270003) == 0);
        if(techId == 1508 && difficulty >= 1.0f && peace && gameData.gameDesc.isCombatMode)
        {
            Unlock();
            Free();
            return;
        }
    }
}
