/// <summary>
/// Every 1800 ticks at a protoId phase, shows the tip and frees when the local planet's factory
/// holds 1000 or more entities and the statistics panel is not open.
/// </summary>
public class ADV_UseStatisticPanel : AdvisorDeterminator
{
    protected override void OnGameTick(long time)
    {
        if (time % 1800L == this.protoId % 1800)
        {
            int num = 0;
            if (this.gameData.localPlanet != null && this.gameData.localPlanet.factory != null)
            {
                num += this.gameData.localPlanet.factory.entityCount;
            }

            if (num >= 1000 && (UIGame.uiPanelActiveMask & EUIPanel.Statistics) != EUIPanel.Statistics)
            {
                UnlockTip();
                Free();
            }
        }
    }
}
