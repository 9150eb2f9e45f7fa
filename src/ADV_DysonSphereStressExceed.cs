/*
 * Adds no behaviour of its own: initialization and every tick go straight to the wait base class.
 */
using UnityEngine;

public class ADV_DysonSphereStressExceed : AdvisorWaitDeterminator
{
    protected override bool OnInit()
    {
        return base.OnInit();
    }

    protected override void OnGameTick(long time)
    {
        base.OnGameTick(time);
    }
}
