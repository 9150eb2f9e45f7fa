/*
 * Once every 60 ticks, at a phase set by protoId, checks a build command in mode 1, -1 or -2. If
 * the active tool's first build preview is out of reach, it shows the tip and frees.
 */
using System.Collections.Generic;

public class ADV_OutOfBuildRange : AdvisorDeterminator
{
    protected override void OnGameTick(long time)
    {
        // Example: protoId 75 checks when time % 60 == 15, which spreads determinators across
        // ticks.
        if (time % 60L == this.protoId % 60)
        {
            PlayerController controller = this.gameData.mainPlayer.controller;
            if (controller.cmd.type != ECommand.Build)
            {
                return;
            }

            if (controller.cmd.mode == 1
                || controller.cmd.mode == -1
                || controller.cmd.mode == -2)
            {
                BuildTool activeTool = this.gameData.mainPlayer.controller.actionBuild.activeTool;

                if (activeTool != null)
                {
                    List<BuildPreview> buildPreviews = activeTool.buildPreviews;
                    // With no previews there is nothing to test this check.
                    if (buildPreviews == null || buildPreviews.Count == 0)
                    {
                        return;
                    }
                    BuildPreview buildPreview = buildPreviews[0];

                    // Only the first preview is examined; later previews out of reach do not
                    // count.
                    if (buildPreviews[0].condition == EBuildCondition.OutOfReach)
                    {
                        this.UnlockTip();
                        this.Free();
                    }
                }
            }
        }
    }
}
