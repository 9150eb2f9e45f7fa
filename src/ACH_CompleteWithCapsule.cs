/// <summary>
/// When tech 1508 is unlocked, unlocks if history lacks feature key 1000111 or 1000103. If both
/// keys are present, neither Unlock nor Free is called.
/// </summary>
public class ACH_CompleteWithCapsule : AchievementDeterminator
{
    protected override void OnRegEvent()
    {
        achievementLogic.onUnlockTech += OnUnlockTech;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onUnlockTech -= OnUnlockTech;
    }
    private void OnUnlockTech(int techId)
    {
        if (techId == 1508)
        {
            if (!gameData.history.HasFeatureKey(1000111) || !gameData.history.HasFeatureKey(1000103))
            {
                Unlock();
                Free();
            }
        }
    }
}
