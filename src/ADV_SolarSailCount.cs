/// <summary>
/// Every 1800 ticks at a protoId phase, reads the sail count of the Dyson swarm around the local
/// star. When it reaches tarCount the tip shows and the determinator frees. Outside a star system
/// the check is skipped.
/// </summary>
public class ADV_SolarSailCount : AdvisorDeterminator
{
    int tarCount;
    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 1)
            return false;

        this.tarCount = (int)this.parameters[0];

        return true;
    }
    protected override void OnGameTick(long time)
    {
        if (time % 1800L == this.protoId % 1800) {
            if (gameData.localStar == null) {
                return;
            }

            int num = 0;
            // dysonSpheres is indexed by the star's index. A missing sphere counts as zero sails,
            // so a tarCount of 0 still unlocks.
            DysonSphere dysonSphere = this.gameData.dysonSpheres[this.gameData.localStar.index];
            if (dysonSphere != null) {
                num = dysonSphere.swarm.sailCount;
            }
            if (num >= this.tarCount) {
                UnlockTip();
                Free();
            }

        }
    }

}
