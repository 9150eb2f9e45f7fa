/// <summary>
/// Unlocks if, before GameMain.gameTick passes the second parameter, any hive in the birth star's
/// hive chain has positive wave ticks while minimal difficulty is at least 1. Checks run on ticks
/// divisible by the first parameter, which must be nonzero. After the limit passes, it frees
/// without unlocking.
/// </summary>
public class ACH_SpaceAttackInTime: AchievementDeterminator
{
	private long checkInterval;
	private long limitTick;
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 2){
			checkInterval = (long) parameters[0];
			limitTick = (long) parameters[1];			
			return true;
		}
		return false;
	}
	
	protected override void OnGameTick(long time)
	{
		if (time % this.checkInterval == 0L){
			if(GameMain.gameTick > limitTick) {
				Free();
				return;
			}
			float buffDifficulty = this.gameData.history.minimalDifficulty;
			SpaceSector spaceSector = this.gameData.spaceSector;
			int birthStarId = this.gameData.galaxy.birthStarId;
			StarData starData = this.gameData.galaxy.StarById(birthStarId);
			if(starData == null || spaceSector == null){
				return;
			}
			// The hives at a star are chained through nextSibling, starting from the entry at the
			// star's index.
			for (EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHives[starData.index]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
            {
                if (enemyDFHiveSystem.evolve.waveTicks > 0)
                {
                    if (buffDifficulty >= 1f)
                    {
                        // get the achievement
                        Unlock();
                        Free();
						break;
                    }
                }
            }
		}
	}

}
