/*
 * Sets willUnlock when the player deletes any Dyson sphere node, frame or shell. waitTick comes
 * from the first parameter.
 */
using System;

public class ADV_DeleteDysonSphereStructure : AdvisorWaitDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters != null && this.parameters.Length >= 1)
        {
            this.waitTick = (int)this.parameters[0];
            return true;
        }
        return false;
    }

    protected override void OnRegEvent()
    {
        this.advisorLogic.onDeleteDysonNode += new Action(this.OnDeleteDysonSphereStructure);
        this.advisorLogic.onDeleteDysonFrame += new Action(this.OnDeleteDysonSphereStructure);
        this.advisorLogic.onDeleteDysonShell += new Action(this.OnDeleteDysonSphereStructure);
    }

    protected override void OnUnregEvent()
    {
        // Unsubscribing with a new Action works because delegates compare equal by target and
        // method.
        this.advisorLogic.onDeleteDysonNode -= new Action(this.OnDeleteDysonSphereStructure);
        this.advisorLogic.onDeleteDysonFrame -= new Action(this.OnDeleteDysonSphereStructure);
        this.advisorLogic.onDeleteDysonShell -= new Action(this.OnDeleteDysonSphereStructure);
    }

    private void OnDeleteDysonSphereStructure()
    {
        // The flag is only ever set here, so later deletions change nothing.
        this.willUnlock = true;
    }
}
