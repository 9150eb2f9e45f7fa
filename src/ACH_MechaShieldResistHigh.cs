/*
 * Unlocks when shield resistance summed over a rolling window reaches the first parameter. The
 * window lives in runtime data stored in the game's achievement data, so OnInit fails without it
 * and OnFree leaves it in place. Every 60 ticks the current resistance is pushed into the window.
 */
using System;

public class ACH_MechaShieldResistHigh: AchievementDeterminator
{
	public AchievementRuntimeData_MechaShieldResist runtimeData;
	private long energyLevel;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if(gameData == null){
			return false;
		}
		if(gameData.gameAchievement.runtimeDatas.ContainsKey(protoId)){
			runtimeData = gameData.gameAchievement.runtimeDatas[protoId] as AchievementRuntimeData_MechaShieldResist;
		}
		if (parameters != null && parameters.Length >= 1){
            energyLevel = parameters[0];
		}
		if(runtimeData == null)
		{
			return false;
		}
		return true;
	}
	
	protected override void OnFree()
	{
		//keep runtimeData to avoid restart
	}
	
	protected override void OnGameTick(long time)
	{
		if (time % 60L == 0L) {
			Mecha mecha = GameMain.mainPlayer.mecha;
			long totalResist = 0L;
			if(mecha != null && runtimeData.historyResist != null){
				// refresh
				runtimeData.historyResist[0] = mecha.energyShieldResistCurrent;
				// Writing slot 0 and then shifting right by one puts the new sample in slot 1 and
				// drops the last slot. Slot 0 is then zeroed, so the sum covers the latest Length
				// - 1 samples.
				Array.Copy(runtimeData.historyResist, 0, runtimeData.historyResist, 1, runtimeData.historyResist.Length - 1);
				runtimeData.historyResist[0] = 0L;
				for(int i=0;i<runtimeData.historyResist.Length;i++){
					totalResist += runtimeData.historyResist[i];
				}
				if(totalResist >= energyLevel){
					Unlock();
					Free();
				}
			}
		}
	}
}
