/// <summary>
/// Unlocks when any Dyson sphere generates at least the configured power around a star of the
/// configured type whose spectral class lies between the configured minimum and maximum, inclusive.
/// The four parameters are read in that order. Check runs every 600 ticks offset by protoId mod
/// 600, at game begin, and on enable or refresh events.
/// </summary>
public class ACH_SpecialStarDysonPower: AchievementDeterminator
{
	private ESpectrType minSpectr;
	private ESpectrType maxSpectr;
	private EStarType starType;
	private long dysonPower;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 4 && gameData != null){
            minSpectr = (ESpectrType) ((int) parameters[0]);
			maxSpectr = (ESpectrType) ((int) parameters[1]);
			starType = (EStarType) ((int) parameters[2]);
            dysonPower = (long) parameters[3];
			return true;
		}
		return false;
	}
	
	protected override void OnFree()
	{
		this.gameData = null;
	}
	
	protected override void OnGameTick(long gameTick)
	{
		if (gameTick % 600L != (((long)this.protoId)%600)) {
			return;
		}
		Check(gameTick);
	}
	
	protected override void OnRegEvent()
	{
		achievementLogic.onGameBegin += OnGameBegin;
		achievementLogic.onCustomEventTriggered += OnEnableOrRefreshAchievement;
		achievementLogic.onCustomEventTriggered += OnEnableOrRefreshAchievement;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onGameBegin -= OnGameBegin;
		achievementLogic.onCustomEventTriggered -= OnEnableOrRefreshAchievement;
		achievementLogic.onCustomEventTriggered -= OnEnableOrRefreshAchievement;
	}

	private void OnGameBegin()
	{
		Check(GameMain.gameTick);
	}
	
	// 自动刷新成就 - 开启时
	private void OnEnableOrRefreshAchievement(GameScenarioLogic.ECustomEvent type, int param)
	{
		if(type == GameScenarioLogic.ECustomEvent.AchievementEnable || type == GameScenarioLogic.ECustomEvent.AchievementRefresh) {
			Check(GameMain.gameTick);
		}
	}

	private void Check(long gameTick)
	{
		// OnFree clears gameData, so a check that arrives after Free returns here.
		if (gameData == null) {
			return;
		}
		DysonSphere[] dysons = gameData.dysonSpheres;
		for(int i = 0;i<dysons.Length;i++){
			if(dysons[i]!=null) {
				StarData starData = dysons[i].starData;
				// Swarm plus layer generation per tick is multiplied by 60 and compared as a
				// double, so 50,000 per tick counts as 3,000,000.
				if (starData.type == this.starType && starData.spectr >= this.minSpectr && starData.spectr <= this.maxSpectr && (double)((dysons[i].energyGenCurrentTick_Swarm + dysons[i].energyGenCurrentTick_Layers) * 60L) >= (double)dysonPower)
				{
					Unlock();
					Free();
					break;
				}
			}
		}
	}
}
