/*
 * Unlocks its tip and frees itself when the advisor logic raises a random tip with id 1. The
 * handler is attached and detached by the registration overrides.
 */
using UnityEngine;

public class ADV_BuildMenuNeedUnlock : AdvisorDeterminator
{
    protected override void OnRegEvent()
    {
        base.advisorLogic.onRandomTip += this.OnRandomTip;
    }

    protected override void OnUnregEvent()
    {
        base.advisorLogic.onRandomTip -= this.OnRandomTip;
    }

    private void OnRandomTip(int tipId)
    {
        if (tipId == 1)
        {
            base.UnlockTip();
            base.Free();
        }
    }
}
