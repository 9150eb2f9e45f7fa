/// <summary>
/// Every 180 ticks until willUnlock is set, compares the production reported for item kEM against
/// threshold times a property multiplier. That multiplier is the smaller of the current and minimal
/// ones, or zero when the minimal one is zero. When production exceeds that value it sets
/// willUnlock, and base.OnGameTick runs every tick.
/// </summary>
public class ADV_PropertyUnlock : AdvisorWaitDeterminator
{
    private int threshold;

    private const int kEM = 6001;


    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }

        this.waitTick = (int)this.parameters[0];
        this.threshold = (int)this.parameters[1];

        return true;

    }

    protected override void OnGameTick(long time)
    {
        if (time % 180L == 0L)
        {

            // Once set, the flag stays and the production lookup is skipped.
            if (this.willUnlock) return;

            int desc = this.gameData.history.propertyData.GetItemProduction(kEM);
            float min = this.gameData.history.minimalPropertyMultiplier;
            float cur = this.gameData.gameDesc.propertyMultiplier;
            // Example: min 1.5, cur 1.0 and threshold 100 give cond 100. With min 0, cond is 0 and
            // any production above zero unlocks.
            float cond = ( min == 0 ? 0 : (cur < min ? cur : min )  ) * this.threshold;
            if ( desc > cond)
            {
                this.willUnlock = true;
            }

        }
        base.OnGameTick(time);
    }

}
