/// <summary>
/// Unlocks when the player launches from one planet and lands on a different one with the
/// configured fuel item in the reactor the whole time. A launch sets checkFlag, each tick clears it
/// if reactorItemId differs from fuelItemId, and a landing consumes the flag.
/// </summary>
public class ACH_TravelUsingOneFuel : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 1 && this.gameData != null)
		{
			this.fuelItemId = (int)this.parameters[0];
			this.checkFlag = false;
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
		this.achievementLogic.onLandPlanet += this.OnLandOnPlanet;
		this.achievementLogic.onLaunchFromPlanet += this.OnLaunchFromPlanet;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onLandPlanet -= this.OnLandOnPlanet;
		this.achievementLogic.onLaunchFromPlanet -= this.OnLaunchFromPlanet;
	}

	protected override void OnGameTick(long gameTick)
	{
		if (this.checkFlag && this.gameData.mainPlayer.mecha.reactorItemId != this.fuelItemId)
		{
			this.checkFlag = false;
		}
	}

	private void OnLaunchFromPlanet(PlanetData planet)
	{
		this.checkFlag = true;
	}

	private void OnLandOnPlanet(PlanetData planet)
	{
		if (this.checkFlag)
		{
			this.checkFlag = false;
			// Landing back on the same planet clears the flag without unlocking. Only a
			// lastLandPlanetId that differs from curLandPlanetId counts.
			if (this.gameData.mainPlayer.controller.lastLandPlanetId != this.gameData.mainPlayer.controller.curLandPlanetId)
			{
				this.Unlock();
			}
		}
	}

	public int fuelItemId;

	private bool checkFlag;
}
