    /// <summary>
    /// Once willUnlock is set, counts waitTick down by one per game tick, then unlocks the tip and
    /// frees itself. Init clears both fields, so nothing fires until they are set.
    /// </summary>
    public class AdvisorWaitDeterminator : AdvisorDeterminator
    {
        protected int waitTick;
        protected bool willUnlock;

        protected override bool OnInit()
        {
            if(!base.OnInit())
            {
                return false;
            }

            willUnlock = false;
            waitTick = 0;
            return true;
        }

        protected override void OnGameTick(long time)
        {
            if(willUnlock)
            {
                // With waitTick = 2 the tip unlocks on the third tick after arming: 2 to 1, 1 to
                // 0, then unlock at 0.
                if(waitTick <= 0)
                {
                    UnlockTip();
                    Free();
                }
                else
                {
                    --waitTick;
                }
            }
        }
    }
