/*
 * Unlocks its tip and frees itself when the advisor logic raises its game start event; the handler
 * is added and removed by the registration overrides.
 */
using System;

public class ADV_GameStart : AdvisorDeterminator
{
    protected override void OnRegEvent()
    {
        this.advisorLogic.onGameStart += new Action(this.OnGameStart);
    }

    protected override void OnUnregEvent()
    {
        this.advisorLogic.onGameStart -= new Action(this.OnGameStart);
    }

    public void OnGameStart()
    {
        this.UnlockTip();
        base.Free();
        return;
    }
}
