/*
 * Base for abnormality checks. OnInit takes the scenario's abnormality logic and the game's
 * abnormality data and sets a check interval of 60; OnFree drops both references.
 */
using UnityEngine;

public class AbnormalityDeterminator : DeterminatorBase
{
    protected override bool OnInit()
    {
        this.abnormalLogic = GameMain.gameScenario.abnormalityLogic;
        // Reads this.gameData, so gameData must already be set when OnInit runs.
        this.abnormalData = this.gameData.abnormalData;
        this.checkInterval = 60;
        return true;
    }

    protected override void OnFree()
    {
        this.abnormalLogic = null;
        this.abnormalData = null;
    }

    public AbnormalityLogic abnormalLogic;

    public ABN.GameAbnormalityData_0925 abnormalData;

    protected int checkInterval;
}
