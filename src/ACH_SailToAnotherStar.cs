/// <summary>
/// Unlocks when the player is below the sail movement state at a star other than the birth star.
/// Once tech 2904 is unlocked, it frees without unlocking.
/// </summary>
public class ACH_SailToAnotherStar: AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if(time % 30L == (((long)this.protoId)%30)){
			if(this.gameData.history.TechUnlocked(2904)){
				Free();
				return;
			}
			if(gameData.localStar == null || gameData.localStar.id == gameData.galaxy.birthStarId)
                return;
			if(gameData.mainPlayer.movementState < EMovementState.Sail)
			{
				// get the achievement
				Unlock();
				Free();
			}
		}
	}

}
