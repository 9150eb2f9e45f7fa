/// <summary>
/// On an external call, unlocks and frees, but only once initialized and while its logic is active.
/// </summary>
public class ACH_ManualUnlock: AchievementDeterminator
{
	public void ManualUnlock()
    {
		if(this.inited)
		{
			if(this.achievementLogic.active)
			{
				Unlock();
				Free();
			}
		}
    }
}
