/// <summary>
/// Counts veins, across all factories, whose position magnitude lies within 5 units of the planet's
/// real radius minus 50, and reports that count as progress. The count is rebuilt from scratch at
/// game begin, after every vein reform and on AchievementEnable or AchievementRefresh events. The
/// determinator frees itself once the achievement system reports the achievement unlocked.
/// </summary>
public class ACH_VeinBuried : AchievementDeterminator
{
	protected override void OnRegEvent()
	{
		this.achievementLogic.onGameBegin += this.CheckBuriedVein;
		this.achievementLogic.onCustomEventTriggered += this.OnCustomEventTriggered;
		this.achievementLogic.onVeinReformed += this.OnVeinReformed;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onGameBegin -= this.CheckBuriedVein;
		this.achievementLogic.onCustomEventTriggered -= this.OnCustomEventTriggered;
		this.achievementLogic.onVeinReformed -= this.OnVeinReformed;
	}

	private void OnVeinReformed(int opt)
	{
		this.CheckBuriedVein();
	}

	private void OnCustomEventTriggered(GameScenarioLogic.ECustomEvent eType, int param)
	{
		if (eType == GameScenarioLogic.ECustomEvent.AchievementEnable || eType == GameScenarioLogic.ECustomEvent.AchievementRefresh)
		{
			this.CheckBuriedVein();
		}
	}

	private void CheckBuriedVein()
	{
		int num = 0;
		float num2 = 50f;
		PlanetFactory[] factories = this.gameData.factories;
		for (int i = 0; i < this.gameData.factoryCount; i++)
		{
			if (factories[i] != null)
			{
				VeinData[] veinPool = factories[i].veinPool;
				int veinCursor = factories[i].veinCursor;
				if (veinPool != null)
				{
					float num3 = factories[i].planet.realRadius - num2;
					// Vein slot 0 is skipped, and every slot up to veinCursor is checked without
					// an id test.
					for (int j = 1; j < veinCursor; j++)
					{
						float magnitude = veinPool[j].pos.magnitude;
						// The band is 10 units wide and open at both ends. With realRadius 200 the
						// centre is 150, so a vein counts at magnitudes strictly between 145 and
						// 155.
						if (magnitude < num3 + 5f && magnitude > num3 - 5f)
						{
							num++;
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
}
