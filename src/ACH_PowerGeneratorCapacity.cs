/// <summary>
/// Unlocks when any factory's current generator capacity for the sub-id in the first parameter,
/// multiplied by 60, reaches the second parameter. For example, an entry of 1,000,000 counts as
/// 60,000,000. Checks run every 30 ticks staggered by protoId, and the first factory that qualifies
/// ends the scan.
/// </summary>
public class ACH_PowerGeneratorCapacity: AchievementDeterminator
{
	private int genSubId;
	private long genCapacity;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 2 && gameData != null){
            genSubId = (int) parameters[0];
            genCapacity = parameters[1];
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
		if (gameTick % 30L != (((long)this.protoId)%30)) return;
		
		PlanetFactory[] factories = gameData.factories;
		for(int i=0;i<gameData.factoryCount;i++) {
			if(factories[i]!=null) {
				PowerSystem powerSys = factories[i].powerSystem;
				if(powerSys.currentGeneratorCapacities != null && (powerSys.currentGeneratorCapacities[this.genSubId]*60L) >= this.genCapacity){
					Unlock();
					Free();
					return;
				}
			}
		}
	}

}
