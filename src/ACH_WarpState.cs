/// <summary>
/// Unlocks on the first check, made every 10 ticks with a protoId offset, where the main player is
/// warping.
/// </summary>
public class ACH_WarpState : AchievementDeterminator
{
	protected override void OnGameTick(long time)
	{
		if (time % 10L == (long)this.protoId % 10L && this.gameData.mainPlayer.warping)
		{
			this.Unlock();
			this.Free();
		}
	}
}
