/// <summary>
/// Every 60 ticks on a loaded planet, looks for any power network whose consumerRatio lies above
/// 0.1 but below percent. acc counts consecutive checks that found one and drops to zero after any
/// that did not. When acc reaches acc_total the tip shows and the determinator frees.
/// </summary>
public class ADV_PowerNetOverLoad : AdvisorDeterminator
{
    float percent;
    int acc_total;
    int acc;
    bool hasLowPower;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }
        // The first parameter is in tenths: 5 gives 0.5 and 10 gives 1.0.
        this.percent = (int)this.parameters[0] * 0.10f;
        this.acc_total = (int)this.parameters[1];
        return true;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;

        if (planetFactory != null && time % 60L == 0L)
        {
            this.hasLowPower = false;

            PowerSystem powerSystem = planetFactory.powerSystem;
            ref PowerNetwork[] netPool = ref powerSystem.netPool;
            // Slot 0 is skipped, and a network counts only when its id equals its slot.
            for (int i = 1; i < powerSystem.netCursor; i++)
            {
                PowerNetwork powerNetwork = netPool[i];
                if (powerNetwork != null && powerNetwork.id == i)
                {
                    double consumerRatio = powerNetwork.consumerRatio;
                    // Example: with percent 0.5, ratios of 0.3 count, while 0.05 and 0.6 do not.
                    if (consumerRatio > 0.1 && consumerRatio < this.percent)
                    {
                        this.hasLowPower = true;
                        break;
                    }
                }
            }

            if (this.hasLowPower)
            {
                this.acc++;
            }
            else
            {
                // One check without a strained network restarts the run.
                this.acc = 0;
            }

            // Example: with acc_total 5, five strained checks in a row, spanning 240 ticks, show
            // the tip.
            if (this.acc >= this.acc_total)
            {
                UnlockTip();
                Free();
            }
        }
    }
}
