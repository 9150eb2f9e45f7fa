/// <summary>
/// Every 900 ticks at a protoId phase, before game tick 4320000, sets willUnlock once its tech
/// conditions hold. The conditions are tech 2902 unlocked, or techs 4102 and 1501 unlocked with
/// advisor tip 32 used. waitTick comes from the first parameter, and base.OnGameTick runs every
/// tick.
/// </summary>
public class ADV_UseStarMap : AdvisorWaitDeterminator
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
        if (time % 900L == this.protoId % 900 && GameMain.gameTick < 4320000L)
        {
            // && binds tighter than ||, so tech 2902 alone is enough, while the other branch needs
            // all three conditions.
            if (gameData.history.TechUnlocked(2902) ||
                gameData.history.TechUnlocked(4102) && gameData.history.TechUnlocked(1501) && advisorLogic.AdvisorTipUsed(32))
            {
                this.willUnlock = true;
            }
        }

        base.OnGameTick(time);

    }

}
