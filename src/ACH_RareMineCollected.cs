/// <summary>
/// Reports how many mine IDs listed in the parameters have a history feature value of at least 10
/// at key 2200000 plus the ID. It checks every 300 ticks, staggered by protoId, and at game begin.
/// For example, IDs whose values are 12 and 3 give progress 1.
/// </summary>
public class ACH_RareMineCollected: AchievementDeterminator
{
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length != 0 && gameData != null){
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
		if (gameTick % 300L != (((long)this.protoId)%300)) {
			return;
		}
		Check(gameTick);
	}
	
	protected override void OnRegEvent()
	{
		achievementLogic.onGameBegin += OnGameBegin;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onGameBegin -= OnGameBegin;
	}
	
	private void OnGameBegin()
	{
		Check(GameMain.gameTick);
	}
	
	private void OnEnableAchievement()
	{
		Check(GameMain.gameTick);
	}
	
	private void OnRefreshAchievement()
	{
		Check(GameMain.gameTick);
	}


	private void Check(long gameTick)
	{
		int rareNum = 0;
		// Every parameter is a mine ID, which is why OnInit requires at least one.
		foreach(long mineId in parameters) {
			if(gameData.history.GetFeatureValue(2200000 + (int)mineId) >= 10){
				rareNum++;
			}
		}
		SetProgress(rareNum);
		if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		    Free();
	}
}
