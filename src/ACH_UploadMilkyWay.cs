/// <summary>
/// Unlocks and frees itself on the first onUploadMilkyWay event, without checking any condition.
/// </summary>
public class ACH_UploadMilkyWay : AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		this.achievementLogic.onUploadMilkyWay += this.OnUploadMilkyWay;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onUploadMilkyWay -= this.OnUploadMilkyWay;
	}

	private void OnUploadMilkyWay()
	{
		this.Unlock();
		this.Free();
	}
}
