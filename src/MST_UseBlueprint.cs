/*
 * Milestone check that unlocks on the first blueprint-use event carrying a non-null blueprint,
 * recording how many buildings it holds.
 */
using UnityEngine;

public class MST_UseBlueprint : MilestoneDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) { return false; }
        if (gameData == null) { return false; }
        return true;
    }

    protected override void OnFree()
    {
        gameData = null;
    }

    protected override void OnRegEvent()
    {
        milestoneLogic.onUseBluePrint += OnUseBluePrint;
    }

    protected override void OnUnregEvent()
    {
        milestoneLogic.onUseBluePrint -= OnUseBluePrint;
    }

    public void OnUseBluePrint(BlueprintData blueprintData)
    {
        // Null blueprint data is ignored, and the check stays active.
        if (blueprintData != null)
        {
            journalData.Set(0, blueprintData.buildings.Length);
            Unlock(GameMain.gameTick);
            Free();
        }
    }
}
