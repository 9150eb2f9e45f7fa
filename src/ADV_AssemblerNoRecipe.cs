/*
 * Shows the tip for an assembler without a recipe once the loaded local factory holds one, then
 * frees itself. Checks run every 300 ticks and only while no advisor tip is on screen, the tip is
 * unfinished and the planet has fewer than 200 entities.
 */
using UnityEngine;

public class ADV_AssemblerNoRecipe : AdvisorDeterminator
{
    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = (gameData.localPlanet != null && gameData.localPlanet.factoryLoaded) ? gameData.localPlanet.factory : null;
        if (planetFactory != null && !uiGame.advisorTip.active && time % 300L == 0L
            && advisorLogic.AdvisorTipNotFinished(protoId) && planetFactory.entityCount < 200)
        {
            for (int i = 1; i < planetFactory.entityCursor; i++)
            {
                EntityData entityData = planetFactory.entityPool[i];
                // Entities on an unpowered network (no network, a null net, or a consumer ratio
                // under 0.1) are skipped. Only an assembler that is powered, or has no power
                // consumer, can trigger the tip.
                if (entityData.id == i && entityData.powerConId > 0)
                {
                    PowerConsumerComponent powerConsumerComponent = planetFactory.powerSystem.consumerPool[entityData.powerConId];
                    if (powerConsumerComponent.networkId == 0 ||
                        planetFactory.powerSystem.netPool[powerConsumerComponent.networkId] == null ||
                        planetFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio < 0.1f)
                    {
                        continue;
                    }
                }
                if (entityData.id == i && entityData.assemblerId > 0 && planetFactory.factorySystem.assemblerPool[entityData.assemblerId].recipeId == 0)
                {
                    base.UnlockTip();
                    base.Free();
                    break;
                }
            }
        }
    }
}
