/*
 * Sets willUnlock when the advisor's recipe unlock event reports tarRecipeId, the second
 * parameter. waitTick comes from the first parameter, and the handler is attached in OnRegEvent
 * and detached in OnUnregEvent.
 */
using System;

public class ADV_UnlockRecipe : AdvisorWaitDeterminator
{
    private int tarRecipeId;

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }
        this.waitTick = (int)this.parameters[0];
        this.tarRecipeId = (int)this.parameters[1];

        return true;
    }
    protected override void OnRegEvent()
    {
        advisorLogic.onUnlockRecipe += new Action<int>(OnUnlockRecipe);
    }
    protected override void OnUnregEvent()
    {
        advisorLogic.onUnlockRecipe -= new Action<int>(OnUnlockRecipe);
    }

    private void OnUnlockRecipe( int recipeId)
    {
        // Only an exact id match counts; other recipe unlocks are ignored.
        if( this.tarRecipeId == recipeId )
        {
            this.willUnlock = true;
        }
    }

}
