/// <summary>
/// Every 600 ticks, when in combat mode, unlocks if a living hive around the local planet's star
/// lies within closeDistance of that planet's surface. Outside combat mode it calls Free at the
/// next check.
/// </summary>
public class ACH_HiveNearPlanet : AchievementDeterminator
{
    int closeDistance;
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 1)
        {
            closeDistance = (int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        // Not offset by protoId, so all instances check on the same ticks.
        if (time % 600 == 0)
        {
            if (!gameData.gameDesc.isCombatMode)
            {
                Free();
                return;
            }

            PlanetData planetData = gameData.localPlanet;
            if (planetData != null)
            {
                int starIdx = planetData.star.index;
                SpaceSector spaceSector = gameData.spaceSector;
                // Hives of one star form a linked list through nextSibling.
                for (EnemyDFHiveSystem system = spaceSector.dfHives[starIdx]; system != null; system = system.nextSibling)
                {
                    // The hive's astro index in the sector is hiveAstroId − 1000000.
                    VectorLF3 v = spaceSector.astros[system.hiveAstroId - 1000000].uPos;
                    VectorLF3 uPosition = planetData.uPosition;
                    bool isAlive = system.isAlive;
                    // Surface distance is the center distance minus realRadius, e.g. 5000 − 200 =
                    // 4800, which is then compared with closeDistance.
                    if ((v - uPosition).magnitude - planetData.realRadius < (double)closeDistance && isAlive)
                    {
                        Unlock();
                        Free();
                        return;
                    }
                }
            }
        }
    }
}
