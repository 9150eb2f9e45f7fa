/*
 * Unlocks its tip and frees itself the first time the advisor logic reports entering sail mode.
 */
using System;

public class ADV_EnterSailMode : AdvisorDeterminator
{
    protected override void OnRegEvent()
    {
        this.advisorLogic.onSailModeEnter += new Action(this.OnEnterSailMode);
    }

    protected override void OnUnregEvent()
    {
        this.advisorLogic.onSailModeEnter -= new Action(this.OnEnterSailMode);
    }

    private void OnEnterSailMode()
    {
        this.UnlockTip();
        base.Free();
        return;
    }
}
