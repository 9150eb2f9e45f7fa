/*
 * Tracks the largest number of continuous turret lasers aimed at one target and reports it as
 * progress on every tick. OnInit reads the required count and creates the per-target tally
 * dictionary, and OnGameTick empties that dictionary before and after each pass so no counts carry
 * over between ticks. OnFree releases the dictionary. The pass runs only in combat mode, at a
 * minimal difficulty of at least 1, and while the local planet's factory is loaded.
 */
using System.Collections.Generic;

public class ACH_LaserOnOneTarget: AchievementDeterminator
{
	/// <summary>
	/// Taken from the first parameter; OnInit fails when no parameter is given.
	/// </summary>
	private int requireNum = 0;
	private Dictionary<int, int> targetIdCount;
	
	
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		targetIdCount = new Dictionary<int, int>();
		if (parameters != null && parameters.Length >= 1){
            requireNum = (int) parameters[0];
			return true;
		}
		return false;
	}
	
	protected override void OnFree()
	{
		if(targetIdCount != null){
			targetIdCount.Clear();
			targetIdCount = null;
		}
	}
	
	protected override void OnGameTick(long time)
	{
		if (gameData.history.minimalDifficulty < 1f)  return; // 开启非和平模式
	    // Leaving combat mode frees the determinator for good, whereas a low difficulty above only
	    // skips this tick.
	    if (!this.gameData.gameDesc.isCombatMode)
        {
            Free();
            return;
        }

        PlanetFactory factory = this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded ? this.gameData.localPlanet.factory : null;
        if (factory != null)
        {
            SkillSystem skillSystem = this.gameData.spaceSector.skillSystem;
            DefenseSystem defenseSystem = factory.defenseSystem;
            if (skillSystem == null || defenseSystem == null)
            {
                return;
            }
            targetIdCount.Clear();
            int maxTargetLaserTurretNum = 0;

            int turretLaserContinuousCursor = skillSystem.turretLaserContinuous.cursor;
            ref LocalLaserContinuous[] turretContinuousBuffer = ref skillSystem.turretLaserContinuous.buffer;
            // Slot 0 is skipped, and id == l keeps only live slots below the cursor. For example,
            // live lasers on targets 7, 7 and 9 give tallies {7:2, 9:1}, so progress is 2.
            for (int l = 1; l < turretLaserContinuousCursor; l++)
            {
                LocalLaserContinuous laserRef = turretContinuousBuffer[l];
                if (laserRef.id != 0 && laserRef.id == l)
                {
                    int targetId = laserRef.target.id;
                    if (targetIdCount.ContainsKey(targetId))
                    {
                        targetIdCount[targetId] = targetIdCount[targetId] + 1;
                    }
                    else
                    {
                        targetIdCount.Add(targetId, 1);
                    }
                }
            }
            foreach (KeyValuePair<int, int> targetCount in targetIdCount)
            {
                if (targetCount.Value > maxTargetLaserTurretNum) maxTargetLaserTurretNum = targetCount.Value;
            }
            targetIdCount.Clear();
			SetProgress(maxTargetLaserTurretNum);
			if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
			    Free();
		}
	}
}
