/// <summary>
/// Every 120 ticks at a protoId phase, sets willUnlock when the globe view is ready and advisor tip
/// 57 has been used. waitTick comes from the first parameter, and base.OnGameTick runs every tick.
/// </summary>
public class ADV_PlanetViewDetail_2 : AdvisorWaitDeterminator
{

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 1)
            return false;

        this.waitTick = (int)this.parameters[0];

        return true;
    }

    protected override void OnGameTick(long time)
    {

        if (time % 120L == this.protoId % 120 && UIGame.viewMode == EViewMode.Globe && UIGame.viewModeReady && advisorLogic.AdvisorTipUsed(57))
        {
            this.willUnlock = true;
        }

        base.OnGameTick(time);

    }
}
