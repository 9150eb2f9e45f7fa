/// <summary>
/// Every 30 ticks, offset by protoId, unlocks when the player is on the local planet below Sail
/// state, moving at no more than 300, within 60 units of the radius, and the planet has every
/// singularity flag set in type.
/// </summary>
public class ACH_LandSingularPlanet : AchievementDeterminator
{
    EPlanetSingularity type;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0)
        {
            type = (EPlanetSingularity)(int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        if (time % 30 == protoId % 30)
        {
            Player player = gameData.mainPlayer;
            if (player.movementState >= EMovementState.Sail) return;
            if (gameData.localPlanet == null) return;
            if (player.controller.velocity.magnitude > 300f) return;
            // All requested flags must be present. For example, a type with two flags needs both,
            // and a type of 0 passes on any planet.
            if ((gameData.localPlanet.singularity & type) != type) return;
            if (player.position.magnitude - gameData.localPlanet.realRadius > 60f) return;

            Unlock();
            Free();
        }
    }
}
