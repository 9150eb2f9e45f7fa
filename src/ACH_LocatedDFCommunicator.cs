/*
 * Unlocks in combat mode when the player is at the birth star, is not warping, and is within 1000
 * units of a cosmic message whose doodad proto id is 5. The check runs only on ticks divisible by
 * 120, and leaving combat mode frees it instead.
 */
using UnityEngine;

public class ACH_LocatedDFCommunicator: AchievementDeterminator
{
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		// Length is never negative, so this only rejects null parameters.
		if (parameters != null && parameters.Length >= 0)
			return true;
		return false;
	}
	
	protected override void OnGameTick(long time)
	{
		if (time % 120L == 0L)
        {
            if (!this.gameData.gameDesc.isCombatMode)
            {
                this.Free();
				return;
            }
            Player mainPlayer = this.gameData.mainPlayer;
            StarData localStar = this.gameData.localStar;
            if (localStar == null)
            {
                return;
            }
            if (localStar.id != this.gameData.galaxy.birthStarId)
            {
                return;
            }
            if (mainPlayer.warping)
            {
                return;
            }
            CosmicMessageData[] messages = GameMain.gameScenario.cosmicMessageManager.messages;
            // Index 0 is skipped, and the distance is taken between the universe positions of the
            // message and the player.
            for (int i = 1; i < messages.Length; i++)
            {
                CosmicMessageData cosmicMessageData = messages[i];
                if(cosmicMessageData.doodadProtoId == 5)
                {
					VectorLF3 pos = cosmicMessageData.uPosition;
                    VectorLF3 localPosition = pos - mainPlayer.uPosition;
                    if(localPosition.magnitude < 1000.0){
                        // get the achievement
                        Unlock();
                        Free();
						return;
                    }
                }
            }
		}
	}

}
