/// <summary>
/// At init, finds the star farthest from the birth star. It unlocks when the player reaches that
/// star, either through the onTravelToStar event or a 30-tick poll. The poll requires the local
/// star to be that star and the history feature key 3000000 plus its id to be set.
/// </summary>
public class ACH_TravelFarthestStar : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.gameData == null)
		{
			return false;
		}
		GalaxyData galaxy = this.gameData.galaxy;
		StarData[] stars = galaxy.stars;
		StarData star = galaxy.StarById(galaxy.birthStarId);
		double num = 0.0;
		for (int i = 0; i < stars.Length; i++)
		{
			if (stars[i].id != star.id)
			{
				// Squared distances order stars the same way as distances, so no square root is
				// needed. If no star lies beyond distance 0, fartherstStarId keeps its default of
				// 0.
				double sqrMagnitude = (stars[i].uPosition - star.uPosition).sqrMagnitude;
				if (sqrMagnitude > num)
				{
					num = sqrMagnitude;
					this.fartherstStarId = stars[i].id;
				}
			}
		}
		return true;
	}

	protected override void OnFree()
	{
		this.gameData = null;
	}

	protected override void OnGameTick(long gameTick)
	{
		if (gameTick % 30L != (long)(this.protoId % 30))
		{
			return;
		}
		if (this.gameData.localStar == null)
		{
			return;
		}
		// Both conditions must hold on the same polled tick; being at the star without the feature
		// key does not unlock.
		if (this.gameData.localStar.id == this.fartherstStarId && this.gameData.history.HasFeatureKey(3000000 + this.fartherstStarId))
		{
			this.Unlock();
			this.Free();
		}
	}

	protected override void OnRegEvent()
	{
		this.achievementLogic.onTravelToStar += this.OnTravelToStar;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onTravelToStar -= this.OnTravelToStar;
	}

	private void OnTravelToStar(StarData star)
	{
		if (star.id != this.fartherstStarId)
		{
			return;
		}
		this.Unlock();
		this.Free();
	}

	private int fartherstStarId;
}
