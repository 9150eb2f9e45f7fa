/*
 * Sets willUnlock when the advisor's vegetable-mined event reports id 9999. waitTick comes from
 * the first parameter. Init fails when history reports no space capsule. OnGameTick only forwards
 * to the base class.
 */
using System;

public class ADV_SpaceCapsuleRecycled : AdvisorWaitDeterminator
{
	protected override bool OnInit()
	{
        base.OnInit();
        this.willUnlock = false;

        if (this.parameters == null || this.parameters.Length < 1)
        {
            return false;
        }
        this.waitTick = (int)this.parameters[0];

        // This check comes after waitTick is read, so a save without a capsule still has its wait
        // set.
        if(!gameData.history.SpaceCapsuleExist() )
        {
            return false;
        }

        return true;
    }

    protected override void OnGameTick(long time)
    {
        base.OnGameTick(time);
    }

    protected override void OnRegEvent()
    {
        advisorLogic.onVegetableMined += new Action<int>(OnMined);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onVegetableMined -= new Action<int>(OnMined);
    }

    /// <summary>
    /// Every other mined id is ignored.
    /// </summary>
    private void OnMined( int vegeId )
    {
        if (vegeId == 9999)  // 特殊ID单位
        {
            this.willUnlock = true;
        }
    }
}
