/// <summary>
/// Unlocks when the player is sailing or beyond with no local planet, has no reactor item, has core
/// energy at or below 0.0001 of capacity, and carries no item whose FuelType is positive. Any
/// failed condition ends that check, which runs every 30 ticks staggered by protoId.
/// </summary>
public class ACH_SpaceTrash: AchievementDeterminator
{
	// 检查进入太空的时候
	protected override void OnGameTick(long time)
	{
		if(time % 30L == (((long)this.protoId)%30)){
			Player mainPlayer = this.gameData.mainPlayer;
            if (mainPlayer.movementState < EMovementState.Sail)
            {
                return;
            }
            if (this.gameData.localPlanet != null) 
            {
                return;
            }
            Mecha mecha = mainPlayer.mecha;
            if(mecha.reactorItemId > 0)
            {
                return;
            }
            if (mecha.coreEnergy / mecha.coreEnergyCap > 0.0001)
            {
                return;
            }
            if (mainPlayer != null && mainPlayer.package != null)
            {
                StorageComponent.GRID[] grids = mainPlayer.package.grids;
                // A single fuel item anywhere in the package blocks the unlock.
                for(int i = 0; i < grids.Length; i++)
                {
                    if(grids[i].itemId != 0)
                    {
                        ItemProto itemProto = LDB.items.Select(grids[i].itemId);
                        if(itemProto != null && itemProto.FuelType > 0)
                        {
							return;
                        }
                    }
                }
            }
			// get the achievement
			Unlock();
			Free();
		}
	}

}
