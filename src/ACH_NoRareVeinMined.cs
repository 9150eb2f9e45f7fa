/// <summary>
/// Unlocks when tech 1508 is researched before any listed vein type has been mined. Each tick tests
/// bits 8 to 14 of the player's vein mining flags and of every factory's flags. A hit registers
/// feature key 1000112, which marks failure permanently, and frees. Once that key exists, the tick
/// frees at once and the tech event cannot unlock.
/// </summary>
public class ACH_NoRareVeinMined: AchievementDeterminator
{
	private int[] veinsToCheck;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		this.veinsToCheck = new int[] { 8, 9, 10, 11, 12, 13, 14 };
		return true;
	}
	
	protected override void OnFree()
	{
		this.gameData = null;
		this.veinsToCheck = null;
	}
	
	protected override void OnGameTick(long gameTick)
	{
		if (gameData.history.HasFeatureKey(1000112)) {
			Free();
			return;
		}
		for (int index = 0; index < this.veinsToCheck.Length; index++)
        {
            // For example, vein 8 gives mask 256, and that bit must be set in the flag.
            int num = 1 << this.veinsToCheck[index];
            if ((this.gameData.mainPlayer.controller.actionMine.veinMiningFlag & num) == num)
            {
                this.gameData.history.RegFeatureKey(1000112);
                Free();
                return;
            }
            for (int i = 0; i < this.gameData.factoryCount; i++)
            {
                if ((this.gameData.factories[i].veinMiningFlag & num) == num)
                {
                    this.gameData.history.RegFeatureKey(1000112);
                    Free();
                    return;
                }
            }
        }
	}
	
	protected override void OnRegEvent()
	{
		achievementLogic.onUnlockTech += OnTechUnlocked;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onUnlockTech -= OnTechUnlocked;
	}
	
	private void OnTechUnlocked(int techId)
	{
		if (techId == 1508 && !gameData.history.HasFeatureKey(1000112)) {
			// get the achievement
			Unlock();
			Free();
		}
	}

}
