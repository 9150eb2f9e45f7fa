/// <summary>
/// On each bury-pit event, calls Free without unlocking once the game tick is past limitTick.
/// Otherwise it unlocks if minimal difficulty is at least 1.0. Lower difficulty returns with the
/// handler still registered.
/// </summary>
public class ACH_KillBaseInTime : AchievementDeterminator
{
    long limitTick;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 1)
        {
            limitTick = (int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnRegEvent()
    {
        achievementLogic.onBuryPit += OnBuryPit;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onBuryPit -= OnBuryPit;
    }

    private void OnBuryPit()
    {
        float difficulty = gameData.history.minimalDifficulty;
        // There is no extra grace here, so tick limitTick itself still qualifies.
        if(GameMain.gameTick > limitTick)
        {
            Free();
            return;
        }
        if (difficulty < 1.0f) return;

        Unlock();
        Free();
    }
}
