/// <summary>
/// Unlocks when the local star has the type given by the first parameter and the player is within
/// 4000 of it, measured against the view radius minus 120. For example, view radius 620 and
/// distance 4400 leave 3900, which unlocks. Checks run every 900 ticks, offset by protoId mod 900.
/// </summary>
public class ACH_SailAroundStar: AchievementDeterminator
{
	private EStarType type;
    protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length != 0){
            type = (EStarType)((int) parameters[0]);
			return true;
		}
		return false;
	}
	
	protected override void OnGameTick(long time)
	{
		if(time % 900L == (((long)this.protoId)%900)){
            Player mainPlayer = this.gameData.mainPlayer;
            StarData localStar = this.gameData.localStar;
            if (localStar == null)
            {
                return;
            }
            if (localStar.type != this.type)
            {
                return;
            }
            if ((mainPlayer.uPosition - localStar.uPosition).magnitude - (localStar.viewRadius - 120f) > 4000.0)
            {
                return;
            }
            // get the achievement
            Unlock();
            Free();
		}
	}

}
