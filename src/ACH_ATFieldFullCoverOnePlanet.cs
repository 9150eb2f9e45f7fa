/*
 * Unlocks the achievement once some planet's field fills its mesh, but only after the tech
 * kPlanetFieldTechId is researched. Every 10 ticks it inspects one factory, taking them in turn.
 * After unlocking it calls Free so the checks stop.
 */
using UnityEngine;

public class ACH_ATFieldFullCoverOnePlanet : AchievementDeterminator
{
    private const int kPlanetFieldTechId = 1809;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        // Any non-null parameter array is accepted; this determinator reads no parameters.
        if (this.parameters != null && this.parameters.Length >= 0)
        {
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        if (!this.gameData.history.TechUnlocked(kPlanetFieldTechId))
        {
            return;
        }
        if (time % 10L == 0L)
        {
            PlanetFactory[] factories = this.gameData.factories;
            int factoryCount = this.gameData.factoryCount;
            if (factories == null)
            {
                return;
            }
            if (factoryCount == 0)
            {
                return;
            }
            // Picks factories round robin. With 3 factories, tick 50 gives 50 / 10 = 5, and 5 % 3
            // selects factory 2.
            long num = time / 10L;
            num %= (long)factoryCount;
            PlanetFactory planetFactory = factories[(int)num];
            if (planetFactory != null)
            {
                PlanetATField planetATField = planetFactory.planetATField;
                if (planetATField.physicsArgs == null)
                {
                    return;
                }
                // Unlocks when physicsArgs[0], divided by the original vertex count times 1000, is
                // within 0.001 of 0.99999.
                if (Mathf.Abs((float)(planetATField.physicsArgs[0] / (planetATField.physicsMeshVertsOriginal.Length * 1000.0)) - 0.99999f) < 0.001)
                {
                    this.Unlock();
                    this.Free();
                }
            }
        }
    }
}
