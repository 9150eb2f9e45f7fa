/// <summary>
/// On each tech unlock, unlocks if the tech is 1508, minimal difficulty is at least 1.0, feature
/// key 2280000 is absent and the game is in combat mode. Otherwise nothing happens, so later unlock
/// events are checked again.
/// </summary>
public class ACH_CompleteWithNoDestroyedBuilding : AchievementDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        // Any non-null parameter array is accepted, including an empty one.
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
        // Difficulty and the feature key are read on every tech unlock, before techId is tested.
        float difficulty = gameData.history.minimalDifficulty;
        bool built = gameData.history.HasFeatureKey(2280000);
        if (techId == 1508 && difficulty >= 1.0f && !built && gameData.gameDesc.isCombatMode)
        {
            Unlock();
            Free();
            return;
        }
    }
}
