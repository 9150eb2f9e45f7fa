/// <summary>
/// 检测宇宙矩阵的消耗
/// </summary>
public class ABN_ConsumptionForUpgrade : AbnormalityDeterminator
{
    /// <summary>
    /// Edge flag, so the check runs once each time the tech tree panel opens, not on every tick
    /// while it stays open.
    /// </summary>
    private bool openCheck;

    protected override void OnGameTick(long time)
    {
        if ((UIGame.uiPanelActiveMask & EUIPanel.TechTree) == EUIPanel.TechTree)
        {
            if (!this.openCheck)
            {
                this.CheckUniverseMatrix();
            }
            this.openCheck = true;
            return;
        }
        this.openCheck = false;
    }

    protected override void OnRegEvent()
    {
        // 在存档前和开新游戏后进行检查
        this.abnormalLogic.beforeGameSave += this.CheckUniverseMatrix;
        this.abnormalLogic.onGameBegin += this.CheckUniverseMatrix;
    }

    protected override void OnUnregEvent()
    {
        this.abnormalLogic.beforeGameSave -= this.CheckUniverseMatrix;
        this.abnormalLogic.onGameBegin -= this.CheckUniverseMatrix;
    }

    /// <summary>
    /// Compares the matrix item 6006 spent on nine leveled techs with the total produced across all
    /// factories.
    /// </summary>
    private void CheckUniverseMatrix()
    {
        //这里用内置计算方法 计算出玩家升级科技所花的宇宙矩阵量
        long num = CalTechConsumeUniMatrix(3606);
        long num2 = CalTechConsumeUniMatrix(3904);
        long num3 = CalTechConsumeUniMatrix(3407);
        long num4 = CalTechConsumeUniMatrix(3208);
        long num5 = CalTechConsumeUniMatrix(2906);
        long num6 = CalTechConsumeUniMatrix(2606);
        long num7 = CalTechConsumeUniMatrix(2506);
        long num8 = CalTechConsumeUniMatrix(2407);
        long num9 = CalTechConsumeUniMatrix(2106);

        //计算玩家生产出的宇宙矩阵总量

        long num10 = 0L;
        FactoryProductionStat[] factoryStatPool = this.gameData.statistics.production.factoryStatPool;
        // Index into each stat's total array. The same slot is read for every factory.
        int num11 = 6;
        for (int i = 0; i < factoryStatPool.Length; i++)
        {
            if (factoryStatPool[i] != null)
            {
                ProductStat[] productPool = factoryStatPool[i].productPool;
                if (productPool != null)
                {
                    int num12 = 0;
                    // productIndices maps an item id to its slot in productPool.
                    num12 = factoryStatPool[i].productIndices[6006];
                    if (productPool[num12] != null)
                    {
                        num10 += productPool[num12].total[num11];
                    }
                }
            }
        }
        //人为制造容错 留出一些时间给玩家生产矩阵和损失三成的用处
        if ((double)num10 < ((double)num + (double)num2 + (double)num3 + (double)num4 + (double)num5 + (double)num6 + (double)num7 + (double)num8 + (double)num9) * 0.72 - 4000.0)
        {
            // Evidence is the produced total followed by the nine tech costs, in the order they
            // were computed.
            this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
            {
                num10,
                num,
                num2,
                num3,
                num4,
                num5,
                num6,
                num7,
                num8,
                num9
            });
        }
    }

    /// <summary>
    /// Returns 0 for an unknown tech, for a tech with no state, for one whose first cost item is
    /// not 6006, or for one not yet above its base level.
    /// </summary>
    private long CalTechConsumeUniMatrix(int techId)
    {
        //根据玩家科技id获取科技信息  然后做些计算 这计算是和游戏内置的一致的计算方法
        TechProto techProto = LDB.techs.Select(techId);
        if (techProto == null || !this.gameData.history.techStates.ContainsKey(techId) || techProto.Items[0] != 6006)
        {
            return 0L;
        }
        TechState techState = this.gameData.history.techStates[techId];
        if (techState.curLevel <= techProto.Level)
        {
            return 0L;
        }
        // Levels completed. With Level 5 and curLevel 7 not yet unlocked, this is 2, covering
        // levels 5 and 6.
        long num = (long)(techState.curLevel - techProto.Level + (techState.unlocked ? 1 : 0));
        long num2 = (long)techProto.Level;
        // The highest completed level, which is 6 in that example.
        long num3 = (long)(techState.unlocked ? techState.curLevel : (techState.curLevel - 1));
        // Sum of the completed levels as an arithmetic series: 2 × (5 + 6) / 2 = 11.
        long num4 = num * (num2 + num3) / 2L;
        // Sum of the squares of the completed levels, in closed form: 2 × 5 × 6 + 2 × 1 × 3 / 6 =
        // 61, which is 25 + 36.
        long num5 = num * num2 * num3 + num * (num - 1L) * (2L * num - 1L) / 6L;
        // Each level costs HashNeeded + coef1 × level + coef2 × level². The total is scaled by the
        // item's points per hash and divided by 3600.
        return (techProto.HashNeeded * num + num4 * (long)techProto.LevelCoef1 + num5 * (long)techProto.LevelCoef2) * (long)techProto.ItemPoints[0] / 3600L;
    }
}
