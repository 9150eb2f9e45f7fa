using UnityEngine;


/// <summary>
/// Unlocks a tip when the player is alive and near the local star, and that star's Dyson sphere
/// generates more than a threshold this tick. It can also require a live hive at the same star.
/// Checks run every 60 ticks.
/// </summary>
public class ADV_DysonSphereEnergy : AdvisorDeterminator
{
    private int energyThreshold;
    private int checkHive;
    private int distMult;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters != null && this.parameters.Length >= 3)
        {
            this.energyThreshold = (int)this.parameters[0];
            this.checkHive = (int)this.parameters[1];
            this.distMult = (int)this.parameters[2];
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        StarData starData = ((this.gameData.localStar != null) ? this.gameData.localStar : null);
        if (starData == null)
        {
            return;
        }
        if (time % 60L == 0L)
        {
            if (!gameData.mainPlayer.isAlive)
                return;
            int index = starData.index;
            // radius is dysonRadius times distMult. toStarDist is the player-to-star distance
            // divided by 40000 and must be below it.
            var radius = starData.dysonRadius * this.distMult;
            DysonSphere dysonSphere = this.gameData.dysonSpheres[index];

            VectorLF3 deltaPos = starData.uPosition - gameData.mainPlayer.uPosition;
            double toStarDist = deltaPos.magnitude / 40000f;

            if (dysonSphere != null && toStarDist < radius && dysonSphere.energyGenCurrentTick > this.energyThreshold)
            {
                // With checkHive 1, nothing unlocks until a live hive is found at this star, and
                // the check repeats every 60 ticks. Any other value unlocks on energy and distance
                // alone.
                if(checkHive == 1)
                {
                    // Only the hives held directly in dfHives are matched by star index; hives
                    // reached only through nextSibling are not visited.
                    foreach (EnemyDFHiveSystem enemyDFHiveSystem in this.gameData.spaceSector.dfHives)
                    {
                        if (enemyDFHiveSystem != null && enemyDFHiveSystem.starData.index == index && enemyDFHiveSystem.isAlive)
                        {
                            this.UnlockTip();
                            base.Free();
                            return;
                        }
                    }
                }
                else
                {
                    this.UnlockTip();
                    base.Free();
                }
            }
        }
    }
}
