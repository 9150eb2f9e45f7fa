/// <summary>
/// Periodically and when a game begins, sums lifetime production totals for a fixed set of item ids
/// across all factories, together with sail count and constructed cell and structure points from
/// every dyson sphere, then tests ratios between them. Each rule compares one total with a minimum
/// derived from another and raises a record when it is below. Notifications share one cooldown:
/// IsNeedNotifyAbnormality is read only after a rule fails, marks needUpdateCoolTime, and at the
/// end of the pass the cooldown is moved 3600 ticks past the current game tick.
/// </summary>
public class ABN_ItemProduction : AbnormalityDeterminator
{
	/// <summary>
	/// Set by the IsNeedNotifyAbnormality getter when a notification is allowed and cleared at the
	/// start of every CheckItems pass; it decides whether the cooldown is renewed at the end.
	/// </summary>
	private bool needUpdateCoolTime = false;

	private long notifyCoolTime = 0L;

	/// <summary>
	/// This getter has a side effect. The rules evaluate it after their ratio test with &amp;&amp;,
	/// so only failing rules set the flag. The cooldown is written only at the end of the pass, so
	/// every rule that fails in the same pass is reported.
	/// </summary>
	private bool IsNeedNotifyAbnormality
	{
		get
		{
			if (notifyCoolTime <= GameMain.gameTick)
			{
				needUpdateCoolTime = true;
				return true;
			}
			return false;
		}
	}

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// Resetting to 0 lets the first failing check after init report at once, since any game
		// tick is at least 0.
		notifyCoolTime = 0L;
		return true;
	}

	protected override void OnGameTick(long time)
	{
		// Staggers determinators over ticks: with an interval of 60 and protoId 7, the check runs
		// on ticks 7, 67, 127 and so on.
		if (time % checkInterval != protoId % checkInterval)
		{
			return;
		}
		CheckItems();
	}

	protected override void OnRegEvent()
	{
		abnormalLogic.onGameBegin += CheckItems;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onGameBegin -= CheckItems;
	}

	private void CheckItems()
	{
		needUpdateCoolTime = false;
		long total6001 = 0L;
		long total6002 = 0L;
		long total6003 = 0L;
		long total6004 = 0L;
		long total6005 = 0L;
		long total6006 = 0L;
		long total1125 = 0L;
		long total1126 = 0L;
		long total1127 = 0L;
		long total1205 = 0L;
		long total1206 = 0L;
		long total1304 = 0L;
		long total1403 = 0L;
		long total1404 = 0L;
		long total1501 = 0L;
		long total1503 = 0L;
		long total1802 = 0L;
		long total1803 = 0L;
		long total11901 = 0L;
		long total11902 = 0L;
		long total11903 = 0L;
		long sailCount = 0L;
		int structurePoints = 0;
		long cellPoints = 0L;
		DysonSphere[] dysonSpheres = gameData.dysonSpheres;
		// Null dyson sphere slots are skipped; the counts from every other sphere are summed
		// across all stars.
		for (int i = 0; i < dysonSpheres.Length; i++)
		{
			if (dysonSpheres[i] != null)
			{
				sailCount += dysonSpheres[i].swarm.sailCount;
				cellPoints += dysonSpheres[i].totalConstructedCellPoint;
				structurePoints += dysonSpheres[i].totalConstructedStructurePoint;
			}
		}
		FactoryProductionStat[] factoryStatPool = gameData.statistics.production.factoryStatPool;
		// Most items read index 13 of the total array, while ids 11901 to 11903 read index 6
		// (killTotalIndex).
		int totalIndex = 13;
		int killTotalIndex = 6;
		// The loop runs up to gameData.factoryCount rather than the full pool length, and skips
		// null stat entries and null product pools.
		for (int j = 0; j < gameData.factoryCount; j++)
		{
			if (factoryStatPool[j] == null)
			{
				continue;
			}
			ProductStat[] productPool = factoryStatPool[j].productPool;
			int[] productIndices = factoryStatPool[j].productIndices;
			if (productPool == null)
			{
				continue;
			}
			int statIndex = 0;
			statIndex = productIndices[6001];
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
			statIndex = productIndices[1125];
			if (productPool[statIndex] != null)
			{
				total1125 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1126];
			if (productPool[statIndex] != null)
			{
				total1126 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1127];
			if (productPool[statIndex] != null)
			{
				total1127 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1205];
			if (productPool[statIndex] != null)
			{
				total1205 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1206];
			if (productPool[statIndex] != null)
			{
				total1206 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1304];
			if (productPool[statIndex] != null)
			{
				total1304 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1403];
			if (productPool[statIndex] != null)
			{
				total1403 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1404];
			if (productPool[statIndex] != null)
			{
				total1404 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1501];
			if (productPool[statIndex] != null)
			{
				total1501 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1503];
			if (productPool[statIndex] != null)
			{
				total1503 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1802];
			if (productPool[statIndex] != null)
			{
				total1802 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[1803];
			if (productPool[statIndex] != null)
			{
				total1803 += productPool[statIndex].total[totalIndex];
			}
			statIndex = productIndices[11901];
			if (productPool[statIndex] != null)
			{
				total11901 += productPool[statIndex].total[killTotalIndex];
			}
			statIndex = productIndices[11902];
			if (productPool[statIndex] != null)
			{
				total11902 += productPool[statIndex].total[killTotalIndex];
			}
			statIndex = productIndices[11903];
			if (productPool[statIndex] != null)
			{
				total11903 += productPool[statIndex].total[killTotalIndex];
			}
		}
		// This rule applies only once total11902 is positive; it then fires if any of the four
		// totals is under its fixed minimum.
		if (total11902 > 0)
		{
			if ((double)total6001 < 7520.0 || (double)total6002 < 7360.0 || (double)total6003 < 2400.0 || (double)total6004 < 2080.0)
			{
				if (IsNeedNotifyAbnormality)
				{
					abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 11902L, total11902, 6001L, total6001, 6002L, total6002, 6003L, total6003, 6004L, total6004 });
				}
			}
		}
		// Applies only once any cell points have been constructed; each of the five totals has its
		// own fixed minimum.
		if (cellPoints > 0)
		{
			if ((double)total6001 < 8928.800000000001 || (double)total6002 < 8770.4 || (double)total6003 < 3860.0 || (double)total6004 < 3543.2000000000003 || (double)total6005 < 1484.0)
			{
				if (IsNeedNotifyAbnormality)
				{
					abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 20003L, cellPoints, 6001L, total6001, 6002L, total6002, 6003L, total6003, 6004L, total6004, 6005L, total6005 });
				}
			}
		}
		// With total1501 of 10000 the minimum is 10000 × 0.5 × 0.95 × 0.25 − 1000 = 187.5, so a
		// total1404 of 187 triggers. The subtracted 1000 keeps small totals from firing.
		if ((double)total1404 < (double)total1501 * 0.5 * 0.95 * 0.25 - 1000.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 1404L, total1404, 1501L, total1501 });
		}
		if ((double)total1126 < (double)total1304 * 0.95 * 0.25 - 1000.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 1126L, total1126, 1304L, total1304 });
		}
		// structurePoints is an int summed from every sphere; it is the basis of the minimum and
		// is also reported as evidence.
		if ((double)total1503 < (double)structurePoints * 0.95 * 0.25 - 1000.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 1503L, total1503, 1L, (long)structurePoints });
		}
		// The basis is six times total1503; with total1503 of 1000 the minimum is 6000 × 0.95 ×
		// 0.25 − 1000 = 425.
		if ((double)total1125 < (double)(total1503 * 6L) * 0.95 * 0.25 - 1000.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 1125L, total1125, 1503L, total1503 });
		}
		// Unlike the other ratio rules, this one raises at level 0, has no 0.95 factor and
		// subtracts 500: a total1127 of 4000 gives a minimum of 8000 × 0.25 − 500 = 1500.
		if ((double)total1206 < (double)(total1127 * 2L) * 0.25 - 500.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 0, new long[] { 1L, 1206L, total1206, 1127L, total1127 });
		}
		// Here it is twice total1403 that is compared; with total1803 of 10000 the limit is 1875,
		// so a total1403 of 937 triggers.
		if ((double)(2L * total1403) < (double)total1803 * 0.95 * 0.25 - 500.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 1403L, total1403, 1803L, total1803 });
		}
		if ((double)(2L * total1205) < (double)total1802 * 0.95 * 0.25 - 500.0 && IsNeedNotifyAbnormality)
		{
			abnormalData.TriggerAbnormality(protoId, 1, new long[] { 1L, 1205L, total1205, 1802L, total1802 });
		}
		// If no rule was reported in this pass, the existing cooldown stays as it was.
		if (needUpdateCoolTime)
		{
			notifyCoolTime = GameMain.gameTick + 3600;
		}
	}
}
