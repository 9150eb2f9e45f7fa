/*
 * Runs each tick while the save has no abnormal flags and belongs to the current account. It takes
 * each product's production totals across all factories and keeps them as high-water marks in both
 * the save's property data and the cluster's shared property data. Init caches the property system
 * and queries each property item once for the current cluster seed key.
 */
using UnityEngine;

public class PropertyLogic
{
    public GameData gameData { get; private set; }
    public PropertySystem propertySystem { get; private set; }

    public bool isSelfFormalGame
    {
        get
        {
            // True only when both the platform and the user id of the current account match those
            // stored with the loaded game.
            return (AccountData.me.platform == GameMain.data.account.platform && AccountData.me.userId == GameMain.data.account.userId);
        }
    }

    public bool active
    {
        get
        {
            return gameData.abnormalData.NothingAbnormal() && isSelfFormalGame;
        }
    }

    public void Init(GameData _gameData)
    {
        propertySystem = DSPGame.propertySystem;
        gameData = _gameData;
        long clusterSeedKey = GameMain.data.GetClusterSeedKey();
        var items = PropertySystem.itemIds;
        for (int i = 0; i < items.Length; i++)
        {
            DSPGame.propertySystem.GetItemAvaliableProperty(clusterSeedKey, items[i]);
        }
    }

    public void Free()
    {
        gameData = null;
    }

    public void GameTick(long time)
    {
        if (active)
        {
            UpdateProduction();
        }
    }

    public void UpdateProduction()
    {
        FactoryProductionStat[] factoryStatPool = gameData.statistics.production.factoryStatPool;
        int factoryCount = gameData.factoryCount;
        long clusterSeedKey = gameData.GetClusterSeedKey();
        ClusterPropertyData clusterData = propertySystem.GetClusterData(clusterSeedKey);
        var playerPropertyData = gameData.history.propertyData;
        foreach (var id in PropertySystem.productIds)
        {
            int lastProduction = playerPropertyData.GetItemProduction(id);
            // For an id not yet recorded, this appends a zero entry to the cluster data, so the
            // comparison starts from 0.
            int clusterProduction = clusterData.GetItemProduction(id);
            long total = 0;
            for (int i = 0; i < factoryCount; i++)
            {
                // An index of 0 means the factory has no stat entry for this product, so it is
                // skipped.
                int index = factoryStatPool[i].productIndices[id];
                if (index > 0)
                {
                    total += factoryStatPool[i].productPool[index].total[3];
                }
            }

            // Scales the summed total by the property multiplier, divides by 60 and adds 0.001
            // before truncating, so a value like 99.9999 from floating-point error becomes 100.
            // For example, a total of 6000 with a multiplier of 1 gives 100.
            int totalProduction = (int)(((double)total * (double)gameData.history.minimalPropertyMultiplier) / 60.0 + 0.001);
            // Values only rise, and each record is compared on its own, so the cluster figure can
            // end up above the save's figure or below it.
            if (totalProduction > lastProduction)
            {
                playerPropertyData.SetItemProduction(id, totalProduction);
            }
            if (totalProduction > clusterProduction)
            {
                clusterData.SetItemProduction(id, totalProduction);
            }
        }
    }
}
