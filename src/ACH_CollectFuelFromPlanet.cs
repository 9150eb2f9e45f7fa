/// <summary>
/// Unlocks once the player collects enough of one item while standing on a planet of a given type
/// with low core energy. Parameters are the planet type, an energy threshold as a whole percent,
/// the item id and the target count. Every 30 ticks, offset by protoId, it checks the planet type,
/// that the movement state is no higher than Fly, and the energy ratio. It snapshots the history
/// feature value 2250000 + colItemId when all conditions first hold, and any failed check clears
/// the snapshot so counting restarts.
/// </summary>
public class ACH_CollectFuelFromPlanet : AchievementDeterminator
{
    int colItemId;
    EPlanetType planetType;
    double percent;
    int tarCount;

    bool checkFlag = false;
    int beforeColCount = 0;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 4 && gameData != null)
        {
            planetType = (EPlanetType)(int)parameters[0];
            // A whole percent becomes a fraction, e.g. 20 gives 0.2, to compare against coreEnergy
            // / coreEnergyCap.
            percent = parameters[1] / 100d;
            colItemId = (int)parameters[2];
            tarCount = (int)parameters[3];
            return true;
        }
        return false;
    }
    protected override void OnFree()
    {
        gameData = null;
    }
    protected override void OnGameTick(long gameTick)
    {
        if (gameTick % 30 != protoId % 30) return;

        if (gameData.localPlanet != null && gameData.localPlanet.type == planetType && gameData.mainPlayer.movementState <= EMovementState.Fly)
        {
            if (gameData.mainPlayer.mecha.coreEnergy / gameData.mainPlayer.mecha.coreEnergyCap < percent)
            {
                // The baseline is taken only on the first qualifying check, so later checks
                // measure growth since the low-energy window began.
                if (checkFlag == false)
                {
                    beforeColCount = gameData.history.GetFeatureValue(2250000 + colItemId);
                    checkFlag = true;
                }
            }
            else checkFlag = false;
        }
        else checkFlag = false;

        if (checkFlag)
        {
            // For example, a baseline of 100, a current value of 150 and a tarCount of 50 unlock.
            if (gameData.history.GetFeatureValue(2250000 + colItemId) - beforeColCount >= tarCount)
            {
                Unlock();
                Free();
            }
        }
        else beforeColCount = 0;
    }
}
