/*
 * Sets willUnlock when the advisor's build event reports an item equal to tarItemId, the second
 * parameter. waitTick comes from the first parameter. The handler is attached in OnRegEvent and
 * detached in OnUnregEvent.
 */
using System;

public class ADV_OnBuild : AdvisorWaitDeterminator
{
    private int tarItemId;

    protected override bool OnInit()
    {
        base.OnInit();
        // Cleared after base.OnInit so the determinator starts with no pending unlock.
        this.willUnlock = false;

        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }
        this.waitTick = (int)this.parameters[0];
        this.tarItemId = (int)this.parameters[1];

        return true;
    }

    protected override void OnRegEvent()
    {
        advisorLogic.onBuild += new Action<int, int, int>(OnBuild);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onBuild -= new Action<int, int, int>(OnBuild);
    }

    private void OnBuild(int planetId, int itemId, int entityId)
    {
        // Only the item id is compared; the planet and entity ids are ignored.
        if (itemId == this.tarItemId)
        {
            this.willUnlock = true;
        }
    }

}
