/// <summary>
/// Every 300 ticks, shows the tip and frees once the mecha is alive and its core energy fraction is
/// at or below tarPercent. Once history holds feature key 1000108, it instead marks the tip
/// finished and frees.
/// </summary>
public class ADV_MechaNeedsPower : AdvisorDeterminator
{
    private double tarPercent;

    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 1)
            return false;

        // The parameter is a percentage: 25 becomes 0.25.
        this.tarPercent = this.parameters[0] / 100.0;
        return true;
    }

    protected override void OnGameTick(long time)
    {
        if (time % 300 == 0L)
        {
            if (!this.gameData.history.HasFeatureKey(1000108))
            {
                // Example: cap 1000 and tarPercent 0.25 unlock at a core of 250 or less.
                if (this.gameData.mainPlayer.mecha.coreEnergy / this.gameData.mainPlayer.mecha.coreEnergyCap <= this.tarPercent
                    && this.gameData.mainPlayer.isAlive )
                {
                    UnlockTip();
                    Free();
                }
            }
            else
            {
                this.advisorLogic.SetAdvisorTipFinished(this.protoId);
                this.Free();
            }
        }
    }
}
