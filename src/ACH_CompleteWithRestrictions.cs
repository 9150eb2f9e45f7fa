/// <summary>
/// When tech 1508 is unlocked, unlocks if the resource multiplier is within parameter 0, read as a
/// whole percent, and the game tick is within parameter 1. Zero disables either limit. Failing
/// either check leaves the handler waiting with no Free.
/// </summary>
public class ACH_CompleteWithRestrictions : AchievementDeterminator
{
    double resorceMulti;
    long tickRestriction;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length > 0)
        {
            // For example, 50 gives 0.5.
            resorceMulti = parameters[0] / 100d;
            // A missing second parameter disables the time limit.
            tickRestriction = parameters.Length > 1 ? parameters[1] : 0;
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
        if (techId == 1508)
        {
            // The 0.001 slack lets a multiplier stored as 0.5 pass a limit of 50 despite floating
            // error.
            if (resorceMulti == 0 || gameData.gameDesc.resourceMultiplier <= (resorceMulti + 0.001))
            {
                // A limit of 36000 passes up to tick 36059, giving 59 extra ticks.
                if (tickRestriction == 0 || GameMain.gameTick <= (tickRestriction + 59))
                {
                    Unlock();
                    Free();
                }
            }
        }
    }

}
