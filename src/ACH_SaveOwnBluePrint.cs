/// <summary>
/// Unlocks and frees the first time the achievement logic reports that the player saved their own
/// blueprint.
/// </summary>
public class ACH_SaveOwnBluePrint: AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		achievementLogic.onSaveOwnBluePrint += OnSaveOwnBluePrint;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onSaveOwnBluePrint -= OnSaveOwnBluePrint;
	}
	
	private void OnSaveOwnBluePrint()
	{
        // get the achievement
        Unlock();
        Free();
	}

}
