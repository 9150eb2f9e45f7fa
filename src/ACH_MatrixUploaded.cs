/// <summary>
/// Reports uploaded universe matrix points divided by 3600 as progress, so 7250 gives 2. It checks
/// every 30 ticks, offset by protoId mod 30.
/// </summary>
public class ACH_MatrixUploaded: AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if(time % 30L == (((long)this.protoId)%30)){
			long hour = this.gameData.history.universeMatrixPointUploaded / 3600L;
			SetProgress(hour);
			if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
			    Free();
		}
	}
}
