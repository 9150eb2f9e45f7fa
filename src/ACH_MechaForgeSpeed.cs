/// <summary>
/// Unlocks once the mecha forge's actual replicate speed reaches the first parameter, checked on
/// ticks divisible by 30. OnInit fails without that parameter.
/// </summary>
public class ACH_MechaForgeSpeed: AchievementDeterminator
{
	private int goalSpeed = 0;
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 1){
            goalSpeed = (int) parameters[0];
			return true;
		}
		return false;
	}
	
	protected override void OnGameTick(long time)
	{
		if(time % 30L == 0L){
			Player mainPlayer = this.gameData.mainPlayer;
            Mecha mecha = mainPlayer.mecha;
			if(mecha != null && mecha.forge.actualReplicateSpeed >= goalSpeed) {
				Unlock();
				Free();
			}
		}
	}

}
