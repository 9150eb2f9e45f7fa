/*
 * Sets willUnlock when the player runs short of items while building, detected two ways. Each tick
 * the active build tool's previews are scanned for a NotEnoughItem condition. The advisor's
 * warning-tip event also triggers it for tip ids 1 and 2. Both paths do nothing while the
 * Replicator bit is set in the active panel mask. The event handler is attached in OnRegEvent and
 * detached in OnUnregEvent. base.OnGameTick still runs every tick.
 */
using System;

public class ADV_ItemShortage : AdvisorWaitDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 1)
        {
            return false;
        }
        this.waitTick = (int)this.parameters[0];
        return true;
    }

    protected override void OnGameTick(long time)
    {
        // Testing willUnlock first skips the preview scan once either path has set it.
        if (!this.willUnlock 
            && this.gameData.mainPlayer.controller.actionBuild.active
            && (UIGame.uiPanelActiveMask & EUIPanel.Replicator) != EUIPanel.Replicator)
        {
            BuildTool activeTool = this.gameData.mainPlayer.controller.actionBuild.activeTool;
            if(activeTool != null && activeTool.buildPreviews != null && activeTool.buildPreviews.Count > 0)
            {
                foreach (BuildPreview preview in activeTool.buildPreviews)
                {
                    // One preview lacking items is enough; the remaining previews cannot clear the
                    // flag again.
                    if( preview.condition == EBuildCondition.NotEnoughItem )
                    {
                        this.willUnlock = true;
                    }
                }
            }
        }
        base.OnGameTick(time);
    }

    protected override void OnRegEvent()
    {
        base.advisorLogic.onWarningTip += new Action<int>(OnWarningTip);
    }
    protected override void OnUnregEvent()
    {
        // Removing a freshly built delegate works because C# delegates for the same method and
        // target compare equal.
        base.advisorLogic.onWarningTip -= new Action<int>(OnWarningTip);
    }
    private void OnWarningTip(int tipId)
    {
        // These two tip ids count the same as a NotEnoughItem preview.
        if (tipId == 1 || tipId == 2)
        {
            if ((UIGame.uiPanelActiveMask & EUIPanel.Replicator) != EUIPanel.Replicator)
            {
                this.willUnlock = true;
            }
        }
    }

}
