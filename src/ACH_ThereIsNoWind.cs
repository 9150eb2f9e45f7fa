/// <summary>
/// Unlocks as soon as an entity of proto 2203 is built on a planet whose ionHeight is zero or
/// below; other protos and unknown planet ids are ignored.
/// </summary>
public class ACH_ThereIsNoWind : AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		this.achievementLogic.onBuild += this.OnBuild;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onBuild -= this.OnBuild;
	}

	private void OnBuild(int planetId, int protoId, int entityId)
	{
		if (protoId != 2203)
		{
			return;
		}
		PlanetData planetData = this.gameData.galaxy.PlanetById(planetId);
		if (planetData != null && planetData.ionHeight <= 0f)
		{
			this.Unlock();
			this.Free();
		}
	}
}
