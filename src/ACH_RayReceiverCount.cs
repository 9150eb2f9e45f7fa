/// <summary>
/// Reports the number of gamma generators whose efficiency reaches at least 0.85 at a rate of one
/// minus the solar energy loss rate. Checks run every 30 ticks, staggered by protoId, and are
/// skipped while the loss rate exceeds 0.27.
/// </summary>
public class ACH_RayReceiverCount: AchievementDeterminator
{
	// 检查太阳能接受站数量
	protected override void OnGameTick(long time)
	{
		if (time % 30L == (((long)this.protoId)%30)) {
			if(gameData.history.solarEnergyLossRate > 0.27) return; // 判断太阳系能不能开启
			int rayReceiverCount = 0;
			PlanetFactory[] factories = gameData.factories;
			for(int i=0;i<gameData.factoryCount;i++) {
				if(factories[i]!=null) {
					PowerGeneratorComponent[] genPool = factories[i].powerSystem.genPool;
					int genCursor = factories[i].powerSystem.genCursor;
					// Slot 0 is skipped, and id == j filters out freed slots.
					for(int j=1;j<genCursor;j++){
						if(genPool[j].gamma && genPool[j].id == j){
							float gammaRayReceiverRate = 1f - this.gameData.history.solarEnergyLossRate;
							if(genPool[j].EtaCurrent_Gamma(gammaRayReceiverRate) >= 0.85)
								rayReceiverCount++;
						}
					}
				}
			}
			SetProgress(rayReceiverCount);
			if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
			    Free();
		}
	}

}
