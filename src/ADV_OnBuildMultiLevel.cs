/*
 * Like a single-item build watcher, but any of several item ids triggers it. The first parameter
 * is waitTick and every later parameter is a target item. The build event handler sets willUnlock
 * on a match and is attached and detached with the event registration calls.
 */
using System;

public class ADV_OnBuildMultiLevel : AdvisorWaitDeterminator
{
    private int[] targetItems;

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }

        this.waitTick = (int)this.parameters[0];

        // Parameters {60, 5, 7} give waitTick 60 and targetItems {5, 7}. Init fails unless at
        // least one target follows the wait.
        this.targetItems = new int[this.parameters.Length - 1 ];
        for (int i = 0; i < targetItems.Length; i ++)
        {
            this.targetItems[i] = (int)this.parameters[i + 1];
        }

        return true;
    }

    protected override void OnRegEvent()
    {
        advisorLogic.onBuild += new Action<int, int, int>(OnMultiLevelBuild);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onBuild -= new Action<int, int, int>(OnMultiLevelBuild);
    }

    private void OnMultiLevelBuild(int planetId, int itemId, int entityId)
    {
        // Any match sets the flag. Repeated ids in the list change nothing, since the flag is only
        // ever set.
        for (int i = 0; i < this.targetItems.Length ; i++)
        {
            if (this.targetItems[i] == itemId)
            {
                this.willUnlock = true;
            }
        }
    }

}
