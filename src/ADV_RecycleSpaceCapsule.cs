/// <summary>
/// Every 60 ticks from tick 1500 up to 216000, shows the tip and frees if the scenario's capsule
/// recycle progress is still zero and history lacks feature key 1000103.
/// </summary>
public class ADV_RecycleSpaceCapsule : AdvisorDeterminator
{
	protected override void OnGameTick(long time)
	{
		if (time % 60L == 0L &&
            time >= 1500L &&
            time < 60 * 60 * 60 && // 216000 = 60 * 60 * 60
            GameMain.gameScenario.spaceCapsuleRecycleProgress == 0f &&
            !gameData.history.HasFeatureKey(1000103))
		{
			UnlockTip();
			Free();
		}
	}
}
