/// <summary>
/// Every 30 ticks, offset by protoId, unlocks when the player stands on a planet that is not the
/// birth planet and not a gas planet. The player must be below Fly state, within 10 units of the
/// radius, and the tick must be no later than limitTick + 59.
/// </summary>
public class ACH_FirstLandInTime : AchievementDeterminator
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
    protected override void OnGameTick(long time)
    {
        if (time % 30 == protoId % 30)
        {
            if (gameData.localPlanet == null || gameData.localPlanet.id == gameData.galaxy.birthPlanetId || gameData.localPlanet.type == EPlanetType.Gas) return;
            Player player = gameData.mainPlayer;
            if (player.movementState >= EMovementState.Fly) return;
            // After the deadline every check returns early; Free is never called on this path.
            if (GameMain.gameTick > (limitTick + 59)) return;
            // Position magnitude minus realRadius is the height above the planet radius.
            if ((player.position.magnitude - gameData.localPlanet.realRadius) > 10f) return;

            Unlock();
            Free();
        }
    }
}
