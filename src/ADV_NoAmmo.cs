/// <summary>
/// Every 60 ticks on a loaded planet with fewer turrets than threshold, looks for a powered,
/// non-laser turret holding no items and no bullets. acc counts consecutive checks that found one
/// and drops to zero after any check that did not. When acc reaches acc_total the tip shows and the
/// determinator frees. On a check where the turret count has reached threshold, the tip is marked
/// finished and freed without showing.
/// </summary>
public class ADV_NoAmmo : AdvisorDeterminator
{
    int threshold;
    int acc_total;
    int acc;
    bool hasNoAmmo;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters == null || this.parameters.Length < 2)
        {
            return false;
        }
        this.threshold = (int)this.parameters[0];
        this.acc_total = (int)this.parameters[1];
        return true;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;

        if (planetFactory != null && time % 60L == 0L)
        {
            // Cleared on each check so the flag reflects only this scan.
            this.hasNoAmmo = false;

            ref DataPool<TurretComponent> turrets = ref planetFactory.defenseSystem.turrets;
            // count is what is compared. The loop walks slots 1 to cursor-1 and skips any whose id
            // does not equal its index.
            if (turrets.count < this.threshold)
            {
                for (int i = 1; i < turrets.cursor; i++)
                {
                    if (turrets.buffer[i].id != 0 && turrets.buffer[i].id == i)
                    {
                        TurretComponent tc = turrets.buffer[i];
                        // 检查能量是否足够
                        int bufferIndex = turrets.buffer[i].entityId;
                        PowerConsumerComponent[] consumerPool = planetFactory.powerSystem.consumerPool;
                        EntityData entityData = planetFactory.entityPool[bufferIndex];
                        // The turret's power consumer is reached through its entity's powerConId.
                        PowerConsumerComponent powerConsumerComponent = consumerPool[entityData.powerConId];
                        // Powered means on a nonzero network whose consumerRatio is at least 0.1.
                        // Laser turrets are excluded whatever their stock.
                        if (powerConsumerComponent.networkId != 0 && 
                            planetFactory.powerSystem.netPool[powerConsumerComponent.networkId] != null && 
                            planetFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio >= 0.1f && 
                            tc.itemCount == 0 && tc.bulletCount == 0 &&  tc.type != ETurretType.Laser )
                        {
                            this.hasNoAmmo = true;
                            break;
                        }
                    }
                }

                if( this.hasNoAmmo )
                {
                    this.acc++;
                }
                else
                {
                    this.acc = 0;
                }

                // Example: with acc_total 3, the tip shows on the third consecutive check, 120
                // ticks after the first one that found an empty turret.
                if( this.acc >= this.acc_total)
                {
                    this.UnlockTip();
                    this.Free();
                }
            }
            else
            {
                advisorLogic.SetAdvisorTipFinished(protoId);
                Free();
            }

        }
    }
}
