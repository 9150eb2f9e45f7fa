/*
 * Every 60 ticks, unlocks its tip when the scenario's space capsule recycle progress is at least
 * 0.3 and below 0.99, then frees itself.
 */
using UnityEngine;

public class ADV_CollectResource : AdvisorDeterminator
{
    protected override void OnGameTick(long time)
    {
        if (time % 60L == 0L)
        {
            if ((GameMain.gameScenario.spaceCapsuleRecycleProgress >= 0.3) && (GameMain.gameScenario.spaceCapsuleRecycleProgress < 0.99))
            {
                this.UnlockTip();
                base.Free();
            }
        }
    }
}
