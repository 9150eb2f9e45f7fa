/*
 * Sets progress from production totals of the items listed in ItemProto.turretNeeds[1]. Every 10
 * ticks it reads one factory's statistics, taking factories in turn. It passes only that factory's
 * sum, so progress reflects only the factory checked last.
 */
using UnityEngine;

public class ACH_BulletRain : AchievementDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters != null && this.parameters.Length >= 0)
        {
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        if (time % 10L == 0L)
        {
            int num = 8;
            long num2 = 0L;
            long num3 = 0L;
            FactoryProductionStat[] factoryStatPool = this.gameData.statistics.production.factoryStatPool;
            int factoryCount = this.gameData.factoryCount;
            if (factoryStatPool == null)
            {
                return;
            }
            if (factoryCount == 0)
            {
                return;
            }
            // Round robin: with 4 factories, tick 70 gives 70 / 10 = 7, and 7 % 4 selects factory
            // 3.
            long num4 = time / 10L;
            num4 %= (long)factoryCount;
            int[] array = ItemProto.turretNeeds[1];
            if (factoryStatPool[(int)num4] != null)
            {
                ProductStat[] productPool = factoryStatPool[(int)num4].productPool;
                int[] productIndices = factoryStatPool[(int)num4].productIndices;
                if (productPool != null)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        int num5 = array[i];
                        // Maps the item ID to this factory's product slot; items with a null stat
                        // entry add nothing.
                        int num6 = productIndices[num5];
                        if (productPool[num6] != null)
                        {
                            // Adds entry 8 of each item's total array, while num3 keeps the
                            // largest running sum seen.
                            num2 += productPool[num6].total[num];
                        }
                        if (num2 > num3)
                        {
                            num3 = num2;
                        }
                    }
                }
            }
            // Progress is replaced on every check, with 0 when the chosen factory has no stats.
            this.SetProgress(num3);
            if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
            {
                this.Free();
            }
        }
    }
}
