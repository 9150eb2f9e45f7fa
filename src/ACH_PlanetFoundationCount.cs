/// <summary>
/// Reports as progress the largest reformed count on any single planet whose theme matches the
/// first parameter. CheckAll scans all factories at game begin and on enable or refresh events.
/// After a reform operation with timing 2, only the loaded local planet is read again. Either path
/// frees once the achievement system reports the achievement unlocked.
/// </summary>
public class ACH_PlanetFoundationCount: AchievementDeterminator
{
	private int theme;
	private int count;
	private bool initCheck;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 2 && gameData != null){
            theme = (int) parameters[0];
            count = (int) parameters[1];
			return true;
		}
		return false;
	}
	
	protected override void OnFree()
	{
		this.gameData = null;
	}
	
	protected override void OnRegEvent()
	{
		achievementLogic.onGameBegin += OnGameBegin;
		achievementLogic.onDoReformOpt += OnDoReformOpt;
		achievementLogic.onCustomEventTriggered += OnEnableOrRefreshAchievement;
		achievementLogic.onCustomEventTriggered += OnEnableOrRefreshAchievement;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onGameBegin -= OnGameBegin;
		achievementLogic.onDoReformOpt -= OnDoReformOpt;
		achievementLogic.onCustomEventTriggered -= OnEnableOrRefreshAchievement;
		achievementLogic.onCustomEventTriggered -= OnEnableOrRefreshAchievement;
	}
	
	private void OnGameBegin()
	{
		CheckAll(GameMain.gameTick);
	}
	
	// 自动刷新成就 - 开启时
	private void OnEnableOrRefreshAchievement(GameScenarioLogic.ECustomEvent type, int param)
	{
		if(type == GameScenarioLogic.ECustomEvent.AchievementEnable || type == GameScenarioLogic.ECustomEvent.AchievementRefresh)
			CheckAll(GameMain.gameTick);
	}
	
	private void OnDoReformOpt(int timing)
	{
		if (timing == 2)
		{
			// The factory must be loaded, because platformSystem is read from it.
			PlanetData planet = gameData.localPlanet;
			if(planet != null && planet.theme == theme && planet.factoryLoaded) {
				SetProgress(planet.factory.platformSystem.GetReformedCount());
				if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
					Free();
			}
		}
	}
	
	private void CheckAll(long gameTick)
	{
		long num = 0L;
		PlanetFactory[] factories = gameData.factories;
		for (int i1 = 0; i1 < gameData.factoryCount; i1++)
		{
			if(factories[i1] != null && factories[i1].planet.theme == theme)
			{
				// The maximum is kept, not the sum, so themed planets with 120 and 450 reformed
				// give progress 450.
				int work = factories[i1].platformSystem.GetReformedCount();
				if(work > num)
					num = work;
			}
		}
		SetProgress(num);
		if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		    Free();
	}

}
