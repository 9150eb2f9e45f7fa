/// <summary>
/// While the player is sailing and not warping, reports the truncated magnitude of the visual sail
/// velocity as progress every 30 ticks, staggered by protoId, and frees once unlocked.
/// </summary>
public class ACH_SailSpeed: AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if(time % 30L == (((long)this.protoId)%30)){
			Player mainPlayer = this.gameData.mainPlayer;
			if(mainPlayer.movementState == EMovementState.Sail && !mainPlayer.warping)
			{
				SetProgress((long)mainPlayer.controller.actionSail.visual_uvel.magnitude);
				if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
				    Free();
			}
		}
	}

}
