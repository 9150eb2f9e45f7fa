/// <summary>
/// Every 30 ticks, offset by protoId, reports as progress the number of remote station pairs whose
/// two stations sit around different stars. The number is halved before reporting. It does nothing
/// until tech 1605 is unlocked and at least two stars carry history feature key 3000000 + star id.
/// It calls Free once the achievement system reports the achievement unlocked.
/// </summary>
public class ACH_IntergalacticTrafficCount : AchievementDeterminator
{
    protected override void OnGameTick(long time)
    {
        if (time % 30 == (protoId % 30))
        {
            if (!gameData.history.TechUnlocked(1605)) return;
            int starCount = 0;
            StarData[] stars = gameData.galaxy.stars;
            for (int i = 0; i < stars.Length; i++)
            {
                // Counts stars whose key is present in history.
                if (stars[i] != null && gameData.history.HasFeatureKey(3000000 + stars[i].id))
                {
                    starCount++;
                }
            }
            //如果星球数小于2 不可能出现跨星星的拉撑供需关系
            if (starCount < 2) return;

            int curResult = 0;
            StationComponent[] pool = gameData.galacticTransport.stationPool;
            // Station slots start at 1, and only stations whose gid matches their slot are read.
            for (int i = 1; i < gameData.galacticTransport.stationCursor; i++)
            {
                StationComponent station = pool[i];
                if (station != null && station.gid == i && station.remotePairCount > 0)
                {
                    // Each remote pair record names a supply and a demand station by gid.
                    for (int j = 0; j < station.remotePairCount; j++)
                    {
                        int gidA = station.remotePairs[j].supplyId;
                        int gidB = station.remotePairs[j].demandId;
                        StationComponent stationA = pool[gidA];
                        StationComponent stationB = pool[gidB];
                        // Both ends must resolve to live stations whose gid matches the stored id.
                        if (stationA != null && stationA.gid == gidA && stationB != null && stationB.gid == gidB)
                        {
                            PlanetData planetDataA = gameData.galaxy.PlanetById(stationA.planetId);
                            PlanetData planetDataB = gameData.galaxy.PlanetById(stationB.planetId);
                            // Pairs on planets of the same star are not counted.
                            if (planetDataA != null && planetDataB != null && planetDataA.star.id != planetDataB.star.id)
                            {
                                curResult++;
                            }
                        }
                    }
                }
            }
            // Integer halving truncates, so 7 matching records report 3.
            curResult /= 2;

            SetProgress(curResult);

            if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(protoId))
            {
                Free();
            }
        }
    }
}
