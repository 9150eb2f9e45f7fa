/*
 * Milestone check that arms when the build path tool completes a path longer than 0.01. About 100
 * ticks later it stores that length and unlocks. The completion handler is attached in OnInit and
 * removed in OnFree, and once the check is armed, later paths are ignored.
 */
using UnityEngine;

public class MST_PlanningBelt : MilestoneDeterminator
{
    bool checkFlag;
    int delay;
    int delayMax = 100;
    float pathLength;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

        if (gameData == null)
        {
            return false;
        }

        checkFlag = false;

        delay = 0;

        pathLength = 0;

        gameData.mainPlayer.controller.actionBuild.pathTool.onPathCompleted += OnPathCompleted;

        return true;
    }

    protected override void OnFree()
    {
        gameData.mainPlayer.controller.actionBuild.pathTool.onPathCompleted -= OnPathCompleted;
        gameData = null;
    }

    protected override void OnGameTick(long gameTick)
    {
        if (checkFlag)
        {
            // Because delay is compared before it is incremented, the unlock comes on the 101st
            // tick after arming.
            if (delay++ >= delayMax)
            {
                journalData.Set(0, pathLength);
                Unlock(gameTick);
                Free();
            }
        }
    }

    void OnPathCompleted()
    {
        if (!checkFlag)
        {
            // The length is read on every completion until one exceeds the threshold; a shorter
            // path leaves the check unarmed.
            pathLength = gameData.mainPlayer.controller.actionBuild.pathTool.buildindPathLength;
            if (pathLength > 0.01f)
            {
                checkFlag = true;
            }
        }
    }
}
