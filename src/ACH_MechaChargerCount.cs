/// <summary>
/// Unlocks when the mecha holds at least the required number of charger devices whose entity on the
/// local planet has the configured proto id. Both values come from the first two parameters. The
/// check runs every tenth tick, offset by protoId mod 10.
/// </summary>
public class ACH_MechaChargerCount: AchievementDeterminator
{
	private int chargerId;
	private int chargerCount;
	
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 2 && gameData != null){
            chargerId = (int) parameters[0];
            chargerCount = (int) parameters[1];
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
		if (gameTick % 10L != (((long)this.protoId)%10)) {
			return;
		}
	    Player mainPlayer = this.gameData.mainPlayer;
		int mechaChargerCount = mainPlayer.mecha.chargerCount;
		if (mechaChargerCount >= chargerCount)
        {
			int mechaChargerMatchCount = 0;
			PlanetData planet = gameData.localPlanet;
			if (planet != null && planet.factory != null)
			{
				int[] chargerDevice = mainPlayer.mecha.chargerDevice;
				// Only the local planet's entity pool is searched, so without a local factory the
				// match count stays 0 and nothing unlocks.
				for (int index = 0; index < mechaChargerCount; index++)
				{
					if (planet.factory.entityPool[chargerDevice[index]].protoId == chargerId)
					{
						mechaChargerMatchCount++;
					}
				}
			}
			if (mechaChargerMatchCount >= chargerCount)
			{
				Unlock();
				Free();
			}
		}
	}

}
