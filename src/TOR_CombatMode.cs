/*
 * Tutorial check that, in a combat-mode game after tick 240, pops the tip for its own proto id and
 * frees itself. If the tutorial is already unlocked, it neither pops the tip nor frees, and the
 * same test repeats on later ticks.
 */
using UnityEngine;

public class TOR_CombatMode : TutorialDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

        if (gameData != null)
        {
            return true;
        }else
        {
            return false;
        }
    }

    protected override void OnGameTick(long gameTick)
    {
        if (GameMain.data.gameDesc.isCombatMode && gameTick > 240)
        {
            if (TutorialNotUnlocked(protoId))
            {
                string key = null;
                PopupTutorialTip(protoId, protoId, 0, ref key);
                Free();
            }
        }
    }
}
