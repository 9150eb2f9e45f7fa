/// <summary>
/// Unlocks and frees on the first planet name change reported by the achievement logic.
/// </summary>
public class ACH_NameOnePlanet: AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		achievementLogic.onPlanetNameChange += OnPlanetNameChange;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onPlanetNameChange -= OnPlanetNameChange;
	}
	
	private void OnPlanetNameChange()
	{
        // get the achievement
        Unlock();
        Free();
	}

}
