/// <summary>
/// Every 30 ticks, computes one of three factory-wide energy totals, chosen by parameters[0], and
/// compares it with parameters[1]. Type 1 sums the last 60 entries of each factory's powerPool[0]
/// history. Type 2 sums energyConsumption, and type 3 sums energyStored across power networks. Type
/// 2 is reported as progress, while types 1 and 3 unlock once the total reaches the threshold. Any
/// other type keeps the total at 0.
/// </summary>
public class ACH_TotalPowerStat : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 2)
		{
			this.type = (int)this.parameters[0];
			this.value = this.parameters[1];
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
		FactoryProductionStat[] factoryStatPool = this.gameData.statistics.production.factoryStatPool;
		long num = 0L;
		if (this.type == 1)
		{
			foreach (FactoryProductionStat factoryProductionStat in factoryStatPool)
			{
				if (factoryProductionStat != null)
				{
					PowerStat powerStat = factoryProductionStat.powerPool[0];
					for (int j = 59; j >= 0; j--)
					{
						// Walks backwards from the cursor over a 600-slot ring. With cursor[0] =
						// 10 and j = 59, the index 10 - 1 - 59 = -50 wraps to 550.
						int num2 = powerStat.cursor[0] - 1 - j;
						if (num2 < 0)
						{
							num2 += 600;
						}
						num += powerStat.energy[num2];
					}
				}
			}
		}
		else if (this.type == 2)
		{
			foreach (FactoryProductionStat factoryProductionStat2 in factoryStatPool)
			{
				if (factoryProductionStat2 != null)
				{
					num += factoryProductionStat2.energyConsumption;
				}
			}
		}
		else if (this.type == 3)
		{
			PlanetFactory[] factories = this.gameData.factories;
			for (int k = 0; k < this.gameData.factoryCount; k++)
			{
				PlanetFactory planetFactory = factories[k];
				if (planetFactory != null)
				{
					PowerSystem powerSystem = planetFactory.powerSystem;
					PowerNetwork[] netPool = powerSystem.netPool;
					int netCursor = powerSystem.netCursor;
					// Network slot 0 is skipped, and slots with id 0 are treated as empty.
					for (int num3 = 1; num3 < netCursor; num3++)
					{
						PowerNetwork powerNetwork = netPool[num3];
						if (powerNetwork != null && powerNetwork.id != 0)
						{
							num += netPool[num3].energyStored;
						}
					}
				}
			}
		}
		// Type 2 leaves the unlock to the achievement system and frees only once it reports the
		// achievement unlocked.
		if (this.type == 2)
		{
			this.SetProgress(num);
			if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
			{
				this.Free();
				return;
			}
		}
		else if (num >= this.value)
		{
			this.Unlock();
			this.Free();
		}
	}

	private int type;

	private long value;
}
