/// <summary>
/// Unlocks when a killed enemy belongs to a relay still at stage 0 whose target astro ID is above
/// 100, at most 204899, and not a multiple of 100.
/// </summary>
public class ACH_RelayKilledOnTheWay: AchievementDeterminator
{
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 0){
			return true;
		}
		return false;
	}
	
	protected override void OnRegEvent()
	{
		achievementLogic.onEnemyKilled += OnEnemyKilled;
	}
	
	protected override void OnUnregEvent()
	{
		achievementLogic.onEnemyKilled -= OnEnemyKilled;
	}
	
	public void OnEnemyKilled(SkillTarget killer, ref EnemyData enemyData)
	{
		int relayId = enemyData.dfRelayId;
        if (relayId == 0)
        {
            return;
        }
        int originAstroId = enemyData.originAstroId;
        // The astro ID minus 1000000 indexes the hive table, and the relay slot must still hold
        // that relay's id.
        EnemyDFHiveSystem enemyDFHiveSystem = this.gameData.spaceSector.dfHivesByAstro[originAstroId - 1000000];
        if (enemyDFHiveSystem == null)
        {
            return;
        }
        DFRelayComponent dfrelayComponent = enemyDFHiveSystem.relays.buffer[relayId];
        if (dfrelayComponent == null || dfrelayComponent.id != relayId)
        {
            return;
        }
        int targetAstroId = dfrelayComponent.targetAstroId;
        // For example, target 10203 passes, while 10200 fails because its remainder mod 100 is 0.
        if (dfrelayComponent.stage == 0 && targetAstroId > 100 && targetAstroId <= 204899 && targetAstroId % 100 > 0)
        {
			Unlock();
			Free();
        }
    }
}
