/// <summary>
/// Unlocks when a walking player on a planet with a water item has core energy at or below 5% of
/// capacity and is more than 2.9 below the planet's real radius, measured from the planet center.
/// For example, radius 200 and position magnitude 196.5 give a depth of 3.5, which unlocks. Checks
/// run every 30 ticks, staggered by protoId.
/// </summary>
public class ACH_MechaInTheWarter: AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if(time % 30L == (((long)this.protoId)%30)){
			Player mainPlayer = this.gameData.mainPlayer;
            if (mainPlayer == null)
            {
                return;
            }
            if (this.gameData.localPlanet == null) 
            {
                return;
            }
            Mecha mecha = mainPlayer.mecha;
            if (mainPlayer.movementState != EMovementState.Walk)
            {
                return;
            }
            if (mecha.coreEnergy / mecha.coreEnergyCap > 0.05)
            {
                return;
            }
			if (gameData.localPlanet.waterItemId <= 0)
            {
                return;
            }
			double deep = gameData.localPlanet.realRadius - mainPlayer.position.magnitude;
            if(deep > 2.9)
            {
				Unlock();
                Free();
            }
		}
	}
}
