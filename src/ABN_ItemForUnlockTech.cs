/*
 * When a tech is unlocked, checks each item it requires whose id appears in matrixIds against how
 * many of that item were produced across all factory statistics pools. The produced count is
 * summed from index 13 of each pool's total array, and a record is raised when it falls short of a
 * threshold derived from the required count.
 */
using System;
using System.Linq;

public class ABN_ItemForUnlockTech : AbnormalityDeterminator
{
	/// <summary>
	/// Only requirements whose item id is in this list are checked on unlock; requirements for
	/// other ids are skipped.
	/// </summary>
	public static int[] matrixIds = new int[]
	{
		6001,
		6002,
		6003,
		6004,
		6005,
		6006
	};

	protected override void OnRegEvent()
	{
		abnormalLogic.onUnlockTech += OnUnlockTech;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onUnlockTech -= OnUnlockTech;
	}

	private void OnUnlockTech(int techId)
	{
		TechProto selectTech = LDB.techs.Select(techId);
		IDCNT[] unlockNeedItemArray = selectTech.unlockNeedItemArray;
		// Techs with no item requirement array return before any statistics are read.
		if (unlockNeedItemArray == null)
		{
			return;
		}
		ProductionStatistics production = gameData.statistics.production;
		for (int i = 0; i < unlockNeedItemArray.Length; i++)
		{
			// Zero-count requirements are skipped, as are ids not listed in matrixIds.
			if (unlockNeedItemArray[i].count > 0 && Array.IndexOf(matrixIds, unlockNeedItemArray[i].id) != -1)
			{
				long producedCount = 0L;
				for (int j = 0; j < production.factoryStatPool.Length; j++)
				{
					if (production.factoryStatPool[j] != null)
					{
						ProductStat[] productPool = production.factoryStatPool[j].productPool;
						// productIndices maps an item id to its slot in productPool; null factory
						// pools and null stat slots add nothing to the sum.
						int statIndex = production.factoryStatPool[j].productIndices[unlockNeedItemArray[i].id];
						if (productPool[statIndex] != null)
						{
							producedCount += productPool[statIndex].total[13];
						}
					}
				}
				// The threshold is 48% of the required count minus 50. For a requirement of 1000
				// it is 430, so 429 produced triggers and 430 does not; requirements of 104 or
				// fewer give a threshold at or below zero.
				if ((double)producedCount < (double)unlockNeedItemArray[i].count * 0.48 - 50.0)
				{
					// Evidence order is {techId, item id, required count, produced count}.
					abnormalData.TriggerAbnormality(protoId, 1, new long[] { techId, (long)unlockNeedItemArray[i].id, unlockNeedItemArray[i].count, producedCount });
				}
			}
		}
	}

	private void BeforeGameSave()
	{
		long total6001 = 0L;
		long total6002 = 0L;
		long total6003 = 0L;
		long total6004 = 0L;
		long total6005 = 0L;
		long total6006 = 0L;
		FactoryProductionStat[] factoryStatPool = gameData.statistics.production.factoryStatPool;
		int totalIndex = 13;
		for (int i = 0; i < factoryStatPool.Length; i++)
		{
			if (factoryStatPool[i] != null)
			{
				ProductStat[] productPool = factoryStatPool[i].productPool;
				int[] productIndices = factoryStatPool[i].productIndices;
				if (productPool != null)
				{
					int statIndex = productIndices[6001];
					if (productPool[statIndex] != null)
					{
						total6001 += productPool[statIndex].total[totalIndex];
					}
					statIndex = productIndices[6002];
					if (productPool[statIndex] != null)
					{
						total6002 += productPool[statIndex].total[totalIndex];
					}
					statIndex = productIndices[6003];
					if (productPool[statIndex] != null)
					{
						total6003 += productPool[statIndex].total[totalIndex];
					}
					statIndex = productIndices[6004];
					if (productPool[statIndex] != null)
					{
						total6004 += productPool[statIndex].total[totalIndex];
					}
					statIndex = productIndices[6005];
					if (productPool[statIndex] != null)
					{
						total6005 += productPool[statIndex].total[totalIndex];
					}
					statIndex = productIndices[6006];
					if (productPool[statIndex] != null)
					{
						total6006 += productPool[statIndex].total[totalIndex];
					}
				}
			}
		}
	}
}
