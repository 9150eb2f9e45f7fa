/// <summary>
/// When the player is killed, calls Free outside combat mode and unlocks if the aggressive level is
/// Passive. Any other level keeps the handler registered, so later deaths are checked again.
/// </summary>
public class ACH_KilledOnPassiveDifficulty : AchievementDeterminator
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
        achievementLogic.onPlayerKilled += OnPlayerKilled;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onPlayerKilled -= OnPlayerKilled;
    }
    public void OnPlayerKilled()
    {
        // The level is read before the combat check; it is only used when combat mode is on.
        EAggressiveLevel agLevel = gameData.history.combatSettings.aggressiveLevel;

        if (!gameData.gameDesc.isCombatMode)
        {
            Free();
            return;
        }

        if (agLevel == EAggressiveLevel.Passive)
        {
            Unlock();
            Free();
        }
    }
}
