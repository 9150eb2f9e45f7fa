/*
 * Unlocks its tip once the game history holds a given feature key.
 */
using UnityEngine;

public class ADV_CopyRecipe : AdvisorDeterminator
{
    protected override void OnGameTick(long time)
    {
        // Checks are spaced 600 ticks apart and offset by protoId % 600.
        if (time % 600L == this.protoId % 600 && gameData.history.HasFeatureKey(1000109))
        {
            base.UnlockTip();
            base.Free();
        }
    }
}
