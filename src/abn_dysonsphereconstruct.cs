/// <summary>
/// Checks each non-null Dyson sphere once per opening of the Dyson editor, before every save and
/// when a game begins. For each sphere it sums total[13] of item 1503 over the factories on that
/// sphere's star's planets that have a factory index. It reports the star id, the constructed
/// structure points and that sum when the sum is below points × 0.9 × 0.25 − 500. With 10000 points
/// the threshold is 2250 − 500 = 1750, so a sum of 1700 is reported. Only production in the same
/// star system counts toward its sphere.
/// </summary>
public class ABN_DysonSphereConstruct : AbnormalityDeterminator
{
    private bool openCheck;

    protected override void OnGameTick(long time)
    {
        if ((UIGame.uiPanelActiveMask & EUIPanel.DysonEditor) == EUIPanel.DysonEditor)
        {
            if (!this.openCheck)
            {
                this.CheckLocalDysonSphereBuild();
            }
            this.openCheck = true;
            return;
        }
        this.openCheck = false;
    }

    protected override void OnRegEvent()
    {
        // 在存档前和开新游戏后进行检查
        this.abnormalLogic.beforeGameSave += this.CheckLocalDysonSphereBuild;
        this.abnormalLogic.onGameBegin += this.CheckLocalDysonSphereBuild;
    }

    protected override void OnUnregEvent()
    {
        this.abnormalLogic.beforeGameSave -= this.CheckLocalDysonSphereBuild;
        this.abnormalLogic.onGameBegin -= this.CheckLocalDysonSphereBuild;
    }

    private void CheckLocalDysonSphereBuild()
    {
        DysonSphere[] dysonSpheres = this.gameData.dysonSpheres;
        for (int i = 0; i < dysonSpheres.Length; i++)
        {
            if (dysonSpheres[i] != null)
            {
                int totalConstructedStructurePoint = dysonSpheres[i].totalConstructedStructurePoint;
                long num = 0L;
                int num2 = 13;
                FactoryProductionStat[] factoryStatPool = this.gameData.statistics.production.factoryStatPool;
                PlanetData[] planets = dysonSpheres[i].starData.planets;
                if (planets != null)
                {
                    for (int j = 0; j < planets.Length; j++)
                    {
                        if (planets[j].factoryIndex != -1)
                        {
                            FactoryProductionStat factoryProductionStat = factoryStatPool[planets[j].factoryIndex];
                            if (factoryProductionStat != null)
                            {
                                ProductStat[] productPool = factoryProductionStat.productPool;
                                int[] productIndices = factoryProductionStat.productIndices;
                                if (productPool != null)
                                {
                                    int num3 = 0;
                                    num3 = productIndices[1503];
                                    if (productPool[num3] != null)
                                    {
                                        num += productPool[num3].total[num2];
                                    }
                                }
                            }
                        }
                    }
                }
                // 人为制造容错 要考虑到玩家只建了少量的结构点 生产的壳幕不够多  所以我们要留出一些容错
                if ((double)num < (double)totalConstructedStructurePoint * 0.9 * 0.25 - 500)
                {
                    this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
                    {
                        (long)dysonSpheres[i].starData.id,
                        (long)totalConstructedStructurePoint,
                        num
                    });
                }
            }
        }
    }
}
