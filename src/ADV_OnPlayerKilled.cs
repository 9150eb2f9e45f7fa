/*
 * Sets willUnlock whenever the advisor reports the player killed. waitTick comes from the one
 * parameter, and the handler is attached in OnRegEvent and detached in OnUnregEvent.
 */
using System;

public class ADV_OnPlayerKilled : AdvisorWaitDeterminator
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

    protected override void OnRegEvent()
    {
        advisorLogic.onPlayerKilled += new Action(OnPlayerKilled);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onPlayerKilled -= new Action(OnPlayerKilled);
    }

    private void OnPlayerKilled()
    {
        // Any kill counts; there is no filter.
        willUnlock = true;
    }

}
