/// <summary>
/// Reports as progress how far above the planet's real radius a grounded, walking player moving at
/// 10 or less stands, truncated to a whole number. For example, radius 200 and position magnitude
/// 203.7 give progress 3. At or below the radius nothing is reported, and checks run every 30 ticks
/// staggered by protoId.
/// </summary>
public class ACH_StandHigh: AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if(time % 30L == (((long)this.protoId)%30)){
			Player mainPlayer = this.gameData.mainPlayer;
            Mecha mecha = mainPlayer.mecha;
            if(mainPlayer.movementState != EMovementState.Walk)
            {
                return;
            }
            if (this.gameData.localPlanet == null) 
            {
                return;
            }
            if(!mainPlayer.controller.actionWalk.isGrounded)
            {
                return;
            }
            if(mainPlayer.controller.velocity.magnitude > 10.0f)
            {
                return;
            }
            double distance = mainPlayer.position.magnitude - gameData.localPlanet.realRadius;
            if(distance > 0)
            {
                SetProgress((long)distance);
				if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
				    Free();
            }
		}
	}

}
