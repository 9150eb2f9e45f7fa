/// <summary>
/// Every 30 ticks, offset by protoId, reports as progress the number of factories flagged landed.
/// It calls Free once the achievement system reports the achievement unlocked.
/// </summary>
public class ACH_LandPlanetCount : AchievementDeterminator
{
    protected override void OnGameTick(long time)
    {
        if (time % 30 == (protoId % 30))
        {
            int curResult = 0;
            PlanetFactory[] factories = gameData.factories;
            for (int i = 0; i < gameData.factoryCount; i++)
            {
                // Null factory slots below factoryCount are skipped.
                if (factories[i] != null && factories[i].landed)
                {
                    curResult++;
                }
            }

            SetProgress(curResult);

            if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(protoId))
            {
                Free();
            }
        }
    }
}
