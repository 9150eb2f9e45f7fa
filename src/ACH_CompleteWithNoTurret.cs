/// <summary>
/// When tech 1508 is unlocked, it calls Free without unlocking if minimal difficulty is below 1 or
/// combat mode is off. Otherwise it unlocks only if history shows none of the item ids in
/// ItemProto.turrets as built. Init also requires gameData, and OnFree clears it.
/// </summary>
public class ACH_CompleteWithNoTurret : AchievementDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0 && gameData != null)
        {
            return true;
        }
        return false;
    }
    protected override void OnFree()
    {
        gameData = null;
    }
    protected override void OnRegEvent()
    {
        achievementLogic.onUnlockTech += OnMissionComplete;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onUnlockTech -= OnMissionComplete;
    }
    private void OnMissionComplete(int techId)
    {
        if (techId == 1508)
        {
            if (gameData.history.minimalDifficulty < 1d || !gameData.gameDesc.isCombatMode)
            {
                Free();
                return;
            }

            int[] tarItemIds = ItemProto.turrets;
            // A null list returns without Unlock or Free, so a later 1508 event would evaluate
            // again.
            if (tarItemIds == null) return;

            foreach (int itemId in tarItemIds)
            {
                // The first built turret item rejects at once.
                if (gameData.history.IsItemBuilt(itemId))
                {
                    Free();
                    return;
                }
            }
            Unlock();
            Free();
        }
    }
}
