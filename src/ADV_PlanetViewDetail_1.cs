/// <summary>
/// Shows the tip and frees once the globe view is ready, checked every 120 ticks at a protoId-based
/// phase.
/// </summary>
public class ADV_PlanetViewDetail_1 : AdvisorDeterminator
{

	protected override void OnGameTick(long time)
	{
		if (time % 120L == this.protoId % 120 && UIGame.viewMode == EViewMode.Globe && UIGame.viewModeReady)
		{
            UnlockTip();
            Free();
		}
	}
}
