/// <summary>
/// Counts the stars whose history has feature key 3000000 plus the star ID, so star 5 gives
/// 3000005. It reports that count as progress every 60 ticks, offset by protoId mod 60.
/// </summary>
public class ACH_StarTravelledCount: AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if (time % 60L == (((long)this.protoId)%60)){
			int locNum = 0;
			StarData[] stars = gameData.galaxy.stars;
			for (int i=0;i<stars.Length;i++) {
				if(stars[i]!=null) {
					if(this.gameData.history.HasFeatureKey(3000000 + stars[i].id))
						locNum++;
				}
			}
			SetProgress(locNum);
			if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
			    Free();
		}
	}

}
