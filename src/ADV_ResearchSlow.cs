/// <summary>
/// Every 60 ticks while the player is alive and the head of the tech queue is the current lab tech,
/// judges research speed. It uses the sum of the last 60 entries of techHashedHistory, or this
/// frame's hashes times 60 until 60 are recorded. Research is slow when that sum, less
/// mechaLabModify unless lab items are auto-managed, is below threshold. acc counts consecutive
/// slow checks. At acc_total the labs across all factories are counted. More than labRequirement
/// labs researching finishes the tip silently. Otherwise five or more remaining labs set
/// willUnlock, and acc restarts.
/// </summary>
public class ADV_ResearchSlow : AdvisorWaitDeterminator
{
    int threshold;
    int mechaLabModify;
    int labRequirement;

    int acc_total;
    int acc;

    bool isSlow;


    protected override bool OnInit()
    {
        base.OnInit();

        if (this.parameters == null || this.parameters.Length < 5)
        {
            return false;
        }
        this.waitTick = (int)this.parameters[0];


        this.threshold = (int)this.parameters[1];
        this.mechaLabModify = (int)this.parameters[2];
        this.labRequirement = (int)this.parameters[3];
        this.acc_total = (int)this.parameters[4];

        return true;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory[] factories = this.gameData.factories;

        if (time % 60 == 0 && gameData.history.techQueue != null)
        {
            // A dead player ends the tick here, skipping base.OnGameTick as well.
            if (!gameData.mainPlayer.isAlive)
            {
                return;
            }

            int techId = gameData.history.techQueue[0];

            isSlow = false;

            if (techId > 0 && techId == gameData.history.currentTech)
            {
                TechProto techProto = LDB.techs.Select(techId);
                // Techs that are not lab techs end the tick without touching acc.
                if (!techProto.IsLabTech )
                {
                    return;
                }
                GameStatData statistics = GameMain.statistics;
                bool autoManageLabItems = gameData.history.autoManageLabItems;
                int num = statistics.techHashedThisFrame * 60;
                int num2 = 0;
                // num3 is 60 once at least 60 entries are recorded, else 0, which selects the
                // fallback estimate.
                int num3 = statistics.techHashedRecorded >= 60 ? 60 : 0;
                if (num3 > 0)
                {
                    for (int i = 0; i < num3; i++)
                    {
                        num2 += statistics.techHashedHistory[i];
                    }
                }
                else
                {
                    num2 = num;
                }
                // Example: threshold 100 and mechaLabModify 20. Auto-managed, a sum of 90 is slow.
                // Otherwise 115 gives 95, which is slow, while 125 gives 105, which is not.
                isSlow = autoManageLabItems ? num2 < this.threshold : num2 - this.mechaLabModify < this.threshold;

                if( isSlow)
                {
                    this.acc++;
                }
                else
                {
                    this.acc = 0;
                }

                if( this.acc >= this.acc_total )
                {
                    int count = 0;

                    int labcount = 0;
                    for (int j = 0; j < gameData.factoryCount; j++)
                    {
                        PlanetFactory planetFactory = factories[j];
                        if (planetFactory != null)
                        {
                            // labcount starts from each factory's labCount and loses one for every
                            // lab slot below whose consumer is off-network, under 0.1 ratio, or in
                            // neither matrix nor research mode.
                            labcount += planetFactory.factorySystem.labCount;

                            for (int k = 1; k < planetFactory.factorySystem.labCursor; k++)
                            {

                                LabComponent labComponent = planetFactory.factorySystem.labPool[k];
                                EntityData entityData = planetFactory.entityPool[labComponent.entityId];
                                
                                if (entityData.powerConId > 0)
                                {
                                    PowerConsumerComponent pcc = planetFactory.powerSystem.consumerPool[entityData.powerConId];
                                    // Labs without a power consumer skip this test and keep
                                    // counting.
                                    if (pcc.networkId == 0 || planetFactory.powerSystem.netPool[pcc.networkId] == null ||  planetFactory.powerSystem.netPool[pcc.networkId].consumerRatio < 0.1f || (!labComponent.matrixMode && !labComponent.researchMode)) {
                                        labcount--;
                                        continue;
                                    }
                                }

                                if (labComponent.id != 0 && labComponent.id == k)
                                {
                                    // A lab adds to count only in research mode with hashBytes
                                    // above zero.
                                    count += (!labComponent.researchMode || labComponent.hashBytes <= 0) ? 0 : 1;
                                }

                                // Tested inside the loop, so the first lab that takes count past
                                // labRequirement ends the whole scan.
                                if (count > labRequirement)
                                {
                                    advisorLogic.SetAdvisorTipFinished(protoId);
                                    Free();
                                    return;
                                }

                            }
                        }
                    }

                    if(labcount >= 5)
                    {
                        willUnlock = true;
                    }

                    // Reset so another full run of acc_total slow checks is needed before labs are
                    // counted again.
                    this.acc = 0;
                }

            }

        }

        base.OnGameTick(time);
    }
}
