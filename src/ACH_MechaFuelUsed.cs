/*
 * Counts how many distinct fuel items the history records as used and reports that count as
 * progress. OnInit lists every item proto with a nonzero FuelType. Check looks up each one at
 * feature key 2100000 plus its ID, so ID 1128 gives 2101128, and frees once unlocked. Check runs
 * every 30 ticks offset by protoId mod 30, and also at game begin.
 */
using System.Collections.Generic;

public class ACH_MechaFuelUsed: AchievementDeterminator
{
	private List<int> allFuelItem;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if(gameData == null){
			return false;
		}
		allFuelItem = new List<int>();
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int index = 0; index < dataArray.Length; index++)
		{
			if (dataArray[index].FuelType != 0)
			{
				this.allFuelItem.Add(dataArray[index].ID);
			}
		}
		return true;
	}
	
	protected override void OnFree()
	{
		// Check reads both fields, so it must not run after this clears them.
		this.gameData = null;
		allFuelItem = null;
	}
	
	protected override void OnGameTick(long gameTick)
	{
		if (gameTick % 30L != (((long)this.protoId)%30)) {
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
		int FuelNum = 0;
		foreach(int key in allFuelItem) {
			int num = 2100000 + key;
			if(gameData.history.GetFeatureValue(num) > 0){
				FuelNum++;
			}
		}
		SetProgress(FuelNum);
		if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		    Free();
	}
}
