// Token: 0x02000ABD RID: 2749
public class MST_ItemProduction : MilestoneDeterminator
{
	// Token: 0x06007C9B RID: 31899 RVA: 0x003818CF File Offset: 0x0037FACF
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// Parameters are item id, target count and journal mode; fewer than three make Init fail.
		if (this.parameters != null && this.parameters.Length >= 3 && this.gameData != null)
		{
			this.item = (int)this.parameters[0];
			this.count = this.parameters[1];
			this.journalParamType = (int)this.parameters[2];
			return true;
		}
		return false;
	}

	// Token: 0x06007C9C RID: 31900 RVA: 0x0037A5FF File Offset: 0x003787FF
	protected override void OnFree()
	{
		this.gameData = null;
	}

	// Token: 0x06007C9D RID: 31901 RVA: 0x00381910 File Offset: 0x0037FB10
	protected override void OnGameTick(long gameTick)
	{
		FactoryProductionStat[] factoryStatPool = this.gameData.statistics.production.factoryStatPool;
		for (int i = 0; i < this.gameData.factoryCount; i++)
		{
			FactoryProductionStat factoryProductionStat = factoryStatPool[i];
			if (factoryProductionStat != null)
			{
				ProductStat productStat = factoryProductionStat.productPool[factoryProductionStat.productIndices[this.item]];
				// Index 6 of total is compared with the target count; the first factory reaching
				// it unlocks, and no sum is taken across factories.
				if (productStat != null && productStat.total[6] >= this.count)
				{
					// Mode 1 records the tick reached, mode 2 that factory's star, and any other
					// mode leaves the journal unset.
					if (this.journalParamType == 1)
					{
						this.journalData.Set(0, gameTick);
					}
					else if (this.journalParamType == 2)
					{
						StarData star = this.gameData.factories[i].planet.star;
						this.journalData.Set(0, (long)star.id);
					}
					base.Unlock(gameTick);
					this.Free();
					break;
				}
			}
		}
	}

	// Token: 0x04008D66 RID: 36198
	private int item;

	// Token: 0x04008D67 RID: 36199
	private long count;

	// Token: 0x04008D68 RID: 36200
	private int journalParamType;
}
