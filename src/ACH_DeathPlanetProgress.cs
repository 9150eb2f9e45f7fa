/// <summary>
/// Unlocks when any planet factory's platform system reports IsAllReformed. Every factory is
/// scanned when the game begins and on the AchievementEnable or AchievementRefresh custom events.
/// After each reform operation only the local planet's factory is checked, which avoids a full scan
/// per edit.
/// </summary>
public class ACH_DeathPlanetProgress : AchievementDeterminator
{
    protected override void OnRegEvent()
    {
        achievementLogic.onGameBegin += FindDeathPlanet;
        achievementLogic.onDoReformOpt += OnDoReformOpt;
        achievementLogic.onCustomEventTriggered += OnCustomEventTrigger;
    }
    protected override void OnUnregEvent()
    {

        achievementLogic.onGameBegin -= FindDeathPlanet;
        achievementLogic.onDoReformOpt -= OnDoReformOpt;
        achievementLogic.onCustomEventTriggered -= OnCustomEventTrigger;
    }
    /// <summary>
    /// The reform type is ignored; every reform operation triggers the local check.
    /// </summary>
    private void OnDoReformOpt(int type)
    {
        CheckLocalDeath();
    }
    private void OnCustomEventTrigger(GameScenarioLogic.ECustomEvent eType, int param)
    {
        // Other custom event types are ignored.
        if(eType == GameScenarioLogic.ECustomEvent.AchievementEnable || 
            eType == GameScenarioLogic.ECustomEvent.AchievementRefresh)
        {
            FindDeathPlanet();
        }
    }
    private void FindDeathPlanet()
    {
        PlanetFactory[] factoryPool = gameData.factories;

        // Stops at the first reformed factory, which is enough to unlock.
        for (int i = 0; i < gameData.factoryCount; i++)
        {
            if (factoryPool[i] != null)
            {
                if (factoryPool[i].platformSystem.IsAllReformed())
                {
                    Unlock();
                    Free();
                    return;
                }
            }
        }
    }
    private void CheckLocalDeath()
    {
        // A local planet without a factory, or no local planet, is skipped without effect.
        if (gameData.localPlanet != null && gameData.localPlanet.factory != null && gameData.localPlanet.factory.platformSystem.IsAllReformed())
        {
            Unlock();
            Free();
        }
    }
}
