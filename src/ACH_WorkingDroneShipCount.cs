/// <summary>
/// Every 30 ticks, sums workDroneCount (type 1) or workShipCount (type 2) over the live stations of
/// every factory and reports the sum as progress. It frees itself once the achievement system
/// reports the achievement unlocked. Factories are read from GameMain.data, not from the gameData
/// field.
/// </summary>
public class ACH_WorkingDroneShipCount : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 1)
		{
			this.type = (int)this.parameters[0];
			return true;
		}
		return false;
	}

	protected override void OnGameTick(long time)
	{
		if (time % 30L != (long)this.protoId % 30L)
		{
			return;
		}
		int num = 0;
		PlanetFactory[] factories = GameMain.data.factories;
		for (int i = 0; i < GameMain.data.factoryCount; i++)
		{
			PlanetFactory planetFactory = factories[i];
			if (planetFactory != null)
			{
				PlanetTransport transport = planetFactory.transport;
				for (int j = 1; j < transport.stationCursor; j++)
				{
					StationComponent stationComponent = transport.stationPool[j];
					// Station slot 0 is skipped, and a slot counts only when it is non-null and
					// its id equals its index. Types other than 1 and 2 add nothing, so they
					// report 0.
					if (stationComponent != null && stationComponent.id == j)
					{
						if (this.type == 1)
						{
							num += stationComponent.workDroneCount;
						}
						else if (this.type == 2)
						{
							num += stationComponent.workShipCount;
						}
					}
				}
			}
		}
		this.SetProgress((long)num);
		if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		{
			this.Free();
		}
	}

	private int type;
}
