/// <summary>
/// Waits for the main player to hold the item given as the third parameter, with at least one in
/// hand and VFInput.onGUI false. The check runs every checkInterval ticks, offset by the item id.
/// When it passes it sets willUnlock, then passes every tick on to base.OnGameTick.
/// </summary>
public class ADV_ItemInHand : AdvisorWaitDeterminator
{
    private int checkInterval;
    private int itemId;

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 3)
            return false;

        this.waitTick = (int)this.parameters[0];
        this.checkInterval = (int)this.parameters[1];
        this.itemId = (int)this.parameters[2];
        return true;
    }

    protected override void OnGameTick(long time)
    {
        // The item id sets the phase: with checkInterval 60 and itemId 1001, the check runs when
        // time % 60 == 41.
        if (time % this.checkInterval == this.itemId % this.checkInterval &&
            this.gameData.mainPlayer.inhandItemId > 0 &&
            this.gameData.mainPlayer.inhandItemId == itemId &&
            this.gameData.mainPlayer.inhandItemCount > 0 && !VFInput.onGUI)
        {
            this.willUnlock = true;
        }
        base.OnGameTick(time);
    }


}
