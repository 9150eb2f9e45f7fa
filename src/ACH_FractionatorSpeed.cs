/*
 * Tracks the largest growth in fractionator output on one factory over a sliding window and
 * reports it as progress. Per-factory state lives in runtime data taken from
 * gameData.gameAchievement.runtimeDatas by protoId, so it persists outside this object. Every 360
 * ticks each factory's output total is sampled into a 600-slot window. That total is the sum over
 * live fractionators plus a correction for dismantled ones. The total minus the oldest sample
 * becomes progress when larger. The dismantle handler adds a fractionator's output into the
 * correction before removal, so totals do not drop.
 */
using System;

public class ACH_FractionatorSpeed : AchievementDeterminator
{
    /// <summary>
    /// Holds factoryCount, capacity, per-factory productFix offsets, 600 samples per factory in
    /// heavyHydSamp, and the best progress so far.
    /// </summary>
    public AchievementRuntimeData_Fractinator runtimeData;

    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (gameData == null) return false;
        if (gameData.gameAchievement.runtimeDatas.ContainsKey(protoId)) 
        { runtimeData = gameData.gameAchievement.runtimeDatas[protoId] as AchievementRuntimeData_Fractinator; }
        // Init fails when the entry is missing or is a different runtime data type.
        if (runtimeData == null) return false;

        return true;
    }
    protected override void OnFree()
    {
        runtimeData = null;
        gameData = null;
    }
    protected override void OnGameTick(long gameTick)
    {
        if (gameTick % 360 != protoId % 360) return;

        runtimeData.factoryCount = gameData.factoryCount;
        // Capacity grows to twice the factory count, e.g. 5 factories past a capacity of 4 give
        // 10.
        if (runtimeData.factoryCount > runtimeData.capacity)
        {
            runtimeData.SetSampCapacity(2 * runtimeData.factoryCount);
        }

        PlanetFactory[] factoryPool = gameData.factories;
        for (int i = 0; i < runtimeData.factoryCount; i++)   //遍历
        {
            if (factoryPool[i] != null)
            {
                long totalProductHereL = 0;
                FactorySystem factorySystem = factoryPool[i].factorySystem;
                FractionatorComponent[] fractionatorPool = factoryPool[i].factorySystem.fractionatorPool;
                for (int j = 1; j < factorySystem.fractionatorCursor; j++)
                {
                    // Slot 0 is skipped, and only slots whose id matches their index are summed.
                    if (fractionatorPool[j].id == j)
                    {
                        totalProductHereL += fractionatorPool[j].productOutputTotal;
                    }
                }

                totalProductHereL += runtimeData.productFix[i];
                int baseIndexPlc = i * 600;
                // Compares against the newest sample in the last slot. If the total fell below it,
                // the shortfall goes into productFix so the total never decreases between samples.
                long fixCount = runtimeData.heavyHydSamp[baseIndexPlc + 600 - 1] - totalProductHereL;
                if (fixCount > 0)
                {
                    runtimeData.productFix[i] += fixCount;
                    totalProductHereL += fixCount;
                    UnityEngine.Debug.LogError(string.Format("重氢转转转成就异常修复！ factoryIndex:{0} fixCount{1}", i, fixCount));
                }
                //总和计算完毕

                if (totalProductHereL > 0)
                {
                    // On a fresh window the first slot is zero, so seeding it with the current
                    // total gives zero growth rather than the whole lifetime output.
                    if (runtimeData.heavyHydSamp[baseIndexPlc] == 0) { runtimeData.heavyHydSamp[baseIndexPlc] = totalProductHereL; }//如果第一个值为0 那么用totalnow发射到数组第一个

                    //开始采样
                    long oldest = runtimeData.heavyHydSamp[baseIndexPlc];
                    // The oldest slot was written 600 checks ago, i.e. 216000 ticks at 360 ticks
                    // per check, or holds the carried baseline while the window fills.
                    long p = totalProductHereL - oldest; //计算差值

                    if (p > runtimeData.progress)
                    {
                        runtimeData.progress = p;
                    }

                    // Shifts the window left by one slot and appends the new total.
                    Array.Copy(runtimeData.heavyHydSamp, baseIndexPlc + 1, runtimeData.heavyHydSamp, baseIndexPlc, 600 - 1);  //插入操作 底下代码为插入新值
                    runtimeData.heavyHydSamp[baseIndexPlc + 600 - 1] = totalProductHereL;
                    // While the window is filling, the slot shifted into first position is still
                    // zero, so the baseline is carried forward.
                    if (runtimeData.heavyHydSamp[baseIndexPlc] == 0) { runtimeData.heavyHydSamp[baseIndexPlc] = oldest; } //如果第一个值为0 用旧值发射0号位置避免重复增速
                }
            }
        }

        SetProgress(runtimeData.progress);
        // Reads the progress back from the achievement system so the in-memory maximum matches the
        // stored value.
        runtimeData.progress = DSPGame.achievementSystem.GetLocalAchievementProgressValue(protoId);
        //进度更新 吸吸更新内存变量进度
        if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(protoId))
        {
            Free();
        }
    }

    protected override void OnRegEvent()
    {
        achievementLogic.beforeDismantleEntity += BeforeEntityDismantle;
        achievementLogic.onGameBegin += OnGameBegin;
    }

    protected override void OnUnregEvent()
    {
        achievementLogic.beforeDismantleEntity -= BeforeEntityDismantle;
        achievementLogic.onGameBegin -= OnGameBegin;
    }
    /// <summary>
    /// Here protoId is the parameter and hides the field: it is the dismantled entity's proto,
    /// compared with 2314.
    /// </summary>
    private void BeforeEntityDismantle(int planetId, int protoId, int entityId)
    {
        if (protoId == 2314)
        {
            PlanetData planetDat = gameData.galaxy.PlanetById(planetId);
            if (planetDat != null && planetDat.factory != null)
            {
                int fracId = planetDat.factory.entityPool[entityId].fractionatorId;
                // The output is added before the entity is removed, so the per-factory total
                // includes it after the fractionator is gone.
                runtimeData.productFix[planetDat.factory.index] += planetDat.factory.factorySystem.fractionatorPool[fracId].productOutputTotal;
            }
        }
    }
    private void OnGameBegin()
    {
        // Restores the stored maximum as progress when a game begins.
        SetProgress(runtimeData.progress);
    }
}
