/*
 * Sets willUnlock when the advisor's Dyson shell planning event fires. waitTick comes from the
 * first parameter, and the handler is attached in OnRegEvent and detached in OnUnregEvent.
 */
using System;

public class ADV_PlanningDysonShell : AdvisorWaitDeterminator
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
        advisorLogic.onPlanDysonShell += new Action(OnPlanDysonShell);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onPlanDysonShell -= new Action(OnPlanDysonShell);
    }

    private void OnPlanDysonShell()
    {
        // Every occurrence of the event counts the same; it carries no data to filter on.
        willUnlock = true;
    }

}
