/// <summary>
/// Reports as progress the number of stations whose entity has proto 2105, summed across all gas
/// planets. The count is rebuilt from scratch at game begin, after that proto is built or
/// dismantled, and on achievement enable or refresh events. There is no per-tick work, and it frees
/// once unlocked.
/// </summary>
public class ACH_OrbitalCollectorCount: AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		achievementLogic.onGameBegin += CheckBuildingCount;
		achievementLogic.onBuild += OnBuildDismantleBuild;
		achievementLogic.onDismantleEntity += OnBuildDismantleBuild;
		
		achievementLogic.onCustomEventTriggered += NotifyCustomEventTriggered;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onGameBegin -= CheckBuildingCount;
		achievementLogic.onBuild -= OnBuildDismantleBuild;
		achievementLogic.onDismantleEntity -= OnBuildDismantleBuild;
		
		achievementLogic.onCustomEventTriggered -= NotifyCustomEventTriggered;
	}
	
	private void OnBuildDismantleBuild(int planetId, int protoId, int entityId)
	{
		// Other builds cannot change the count, so they skip the full scan.
		if(protoId == 2105)
		    CheckBuildingCount();
	}
	
	// 自动刷新成就 - 开启时
	private void NotifyCustomEventTriggered(GameScenarioLogic.ECustomEvent eType, int param)
    {
		if(eType == GameScenarioLogic.ECustomEvent.AchievementEnable || eType == GameScenarioLogic.ECustomEvent.AchievementRefresh)
			CheckBuildingCount();
	}
	
	private void CheckBuildingCount()
	{
		int collectorNum = 0;
		for (int i=0;i<gameData.factoryCount;i++) {
			PlanetFactory factory = gameData.factories[i];
			if(factory != null) {
				if(factory.planet.type == EPlanetType.Gas) {
					StationComponent[] stationPool = factory.transport.stationPool;
                    int stationCursor = factory.transport.stationCursor;
                    // Slot 0 is skipped, and obj2.id == c filters out freed slots below the
                    // cursor. For example, two gas planets with 3 and 4 collectors give progress
                    // 7.
                    for (int c = 1; c < stationCursor; c++)
                    {
                        StationComponent obj2 = stationPool[c];
                        if (obj2 != null && obj2.id == c)
						{
							if(factory.entityPool[obj2.entityId].protoId == 2105) collectorNum++;
						}
                    }
				}
			}
		}
		SetProgress(collectorNum);
		if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		    Free();
	}

}
