/// <summary>
/// Every 300 ticks on a loaded planet, walks the miners and, for the first live miner that is
/// powered or has no power consumer, reacts by the resource multiplier. At a multiplier of exactly
/// 100.0 it marks the tip used and frees. Otherwise, if any such miner's minimumVeinAmount is below
/// the target, it shows the tip and frees.
/// </summary>
public class ADV_VeinAmountLow : AdvisorDeterminator
{
    float threshold;
    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 1)
            return false;

        this.threshold = this.parameters[0];

        return true;
    }
    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;

        if (planetFactory != null && time % 300L == 0L)
        {
            ref MinerComponent[] minerPool = ref planetFactory.factorySystem.minerPool;
            // The loop runs to the array length, not a cursor, and the id check skips empty slots.
            for (int i = 1; i < minerPool.Length; i++)
            {
                if (minerPool[i].id != 0 && minerPool[i].id == i)
                {
                    MinerComponent minerComponent = minerPool[i];
                    int entityId = minerComponent.entityId;
                    
                    EntityData entityData = planetFactory.entityPool[entityId];
                    // Miners on no network, or on one under 0.1 consumerRatio, are passed over;
                    // miners without a consumer are still checked.
                    if (entityData.powerConId > 0)
                    {
                        PowerConsumerComponent powerConsumerComponent = planetFactory.powerSystem.consumerPool[entityData.powerConId];
                        if (powerConsumerComponent.networkId == 0 || planetFactory.powerSystem.netPool[powerConsumerComponent.networkId] == null || planetFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio < 0.1f)
                        {
                            continue;
                        }
                    }

                    // This test sits inside the loop, so it fires on the first live miner that
                    // reaches it.
                    if( this. gameData.gameDesc.resourceMultiplier == 100.0 )
                    {
                        this.advisorLogic.SetAdvisorTipUsed(this.protoId);
                        this.Free();
                        return;
                    }
 
                    int cur = minerComponent.minimumVeinAmount;
                    // Multipliers above 1.001 keep the raw threshold, and lower ones scale it:
                    // threshold 1000 with multiplier 0.5 gives a target of 500.
                    float target = ( this.gameData.gameDesc.resourceMultiplier > 1.001 ? this.threshold : this.threshold * this.gameData.gameDesc.resourceMultiplier );
                    if (cur < target)
                    {
                        UnlockTip();
                        Free();
                        return;
                    }
                }
            }
        }


    }
}
