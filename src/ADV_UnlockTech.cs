/*
 * Sets willUnlock when the advisor's tech unlock event reports tarTechId, read from the second
 * parameter after waitTick. The handler is attached in OnRegEvent and detached in OnUnregEvent.
 */
using System;

public class ADV_UnlockTech : AdvisorWaitDeterminator
{
    private int tarTechId;

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }
        this.waitTick = (int)this.parameters[0];
        this.tarTechId = (int)this.parameters[1];

        return true;
    }
    protected override void OnRegEvent()
    {
        advisorLogic.onUnlockTech += new Action<int>(OnUnlockTech);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onUnlockTech -= new Action<int>(OnUnlockTech);
    }

    private void OnUnlockTech(int techId)
    {
        if (this.tarTechId == techId)
        {
            this.willUnlock = true;
        }
    }
}
