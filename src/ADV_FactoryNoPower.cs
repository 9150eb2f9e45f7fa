/*
 * Unlocks a tip when a building on the loaded local planet lacks power. Checks run every 300
 * ticks, except at tick 0, and only while no tip is shown, the tip is unfinished and the planet
 * has fewer than 200 entities.
 */
using System;
using UnityEngine;

public class ADV_FactoryNoPower : AdvisorDeterminator
{
    protected override void OnGameTick(long time)
    {
        if (time == 0L)
        {
            return;
        }
        PlanetFactory planetFactory = ((this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null);
        if (planetFactory != null && !base.uiGame.advisorTip.active && time % 300L == 0L && this.advisorLogic.AdvisorTipNotFinished(this.protoId) && planetFactory.entityCount < 200)
        {
            for (int i = 1; i < planetFactory.entityCursor; i++)
            {
                EntityData entityData = planetFactory.entityPool[i];
                if (entityData.id == i && entityData.powerConId > 0)
                {
                    ItemProto itemProto = LDB.items.Select(entityData.protoId);
                    // Turret and defense items are skipped, so only other power consumers count.
                    if (itemProto != null && (itemProto.Type == EItemType.Turret || itemProto.Type == EItemType.Defense))
                    {
                        continue;
                    }
                    PowerConsumerComponent powerConsumerComponent = planetFactory.powerSystem.consumerPool[entityData.powerConId];
                    // A consumer counts as unpowered with no network, a null net, or a consumer
                    // ratio below 0.1. The first one found unlocks the tip.
                    if (powerConsumerComponent.networkId == 0 || planetFactory.powerSystem.netPool[powerConsumerComponent.networkId] == null || planetFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio < 0.1f)
                    {
                        this.UnlockTip();
                        base.Free();
                        return;
                    }
                }
            }
        }
    }
}
