/// <summary>
/// Frees without showing the tip as soon as history holds feature key 1000105. Otherwise, every
/// 1800 ticks at a protoId phase, it shows the tip and frees when the local planet's factory has at
/// least 100 entities before game tick 1080000.
/// </summary>
public class ADV_UsePlanetView : AdvisorDeterminator
{
	protected override void OnGameTick(long time)
	{
        // Tested on every tick, ahead of the phase test, so the key ends the determinator at once.
        if (gameData.history.HasFeatureKey(1000105))
        {
            Free();
            return;
        }

        if (time % 1800L == this.protoId % 1800)
        {
            int num = 0;
            if (this.gameData.localPlanet != null && this.gameData.localPlanet.factory != null)
            {
                num += this.gameData.localPlanet.factory.entityCount;
            }

            if (num >= 100 && !gameData.history.HasFeatureKey(1000105) && GameMain.gameTick < 1080000L)
            {
                UnlockTip();
                Free();
            }
        }
	}
}
