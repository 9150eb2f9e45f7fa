/// <summary>
/// Every 30 ticks, with no protoId offset and in combat mode, unlocks when the player is near the
/// local planet's surface. The player must be below Sail state, moving at no more than 300, within
/// 60 units of the radius, and the loaded factory must hold at least basesCount enemy bases.
/// Outside combat mode it calls Free at the next check.
/// </summary>
public class ACH_LandOnHighlyOccupiedPlanet : AchievementDeterminator
{
    int basesCount;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0)
        {
            basesCount = (int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        if (time % 30 == 0)
        {
            Player player = gameData.mainPlayer;
            if (!gameData.gameDesc.isCombatMode)
            {
                Free();
                return;
            }
            if (player.movementState >= EMovementState.Sail) return;
            if (gameData.localPlanet == null) return;
            if (player.controller.velocity.magnitude > 300f) return;
            // Position magnitude minus realRadius is the height above the planet radius.
            if (player.position.magnitude - gameData.localPlanet.realRadius > 60f) return;

            PlanetFactory factory = gameData.localLoadedPlanetFactory;
            // A planet with no loaded factory never qualifies.
            if (factory != null && factory.enemySystem.bases.count >= basesCount)
            {
                Unlock();
                Free();
            }
        }
    }
}
