/// <summary>
/// Every 300 ticks, shows the tip and frees when the player is stranded in space. That means moving
/// in Sail or a later state, off any planet, with no reactor item, core energy at or under
/// threshold, alive, and no item with a FuelType above zero in the package.
/// </summary>
public class ADV_SpaceTrash : AdvisorDeterminator
{
    float threshold;
    protected override bool OnInit()
    {
        if (!base.OnInit())
            return false;

        if (this.parameters == null || this.parameters.Length < 1)
            return false;

        // The parameter is in tenths: 2 gives 0.2.
        this.threshold = this.parameters[0] * 0.1f;

        return true;
    }


    protected override void OnGameTick(long time)
    {
        if (time % 300L == 0L)
        {
            Player player = this.gameData.mainPlayer;
            // Movement states ordered before Sail return, so only sailing or later states go on.
            if (player.movementState < EMovementState.Sail)
            {
                return;
            }
            if (this.gameData.localPlanet != null)
            {
                return;
            }
            Mecha mecha = player.mecha;
            if (mecha.reactorItemId > 0)
            {
                return;
            }
            // Example: cap 1000 and threshold 0.2 continue at a core of 150 but return at 250.
            if (mecha.coreEnergy / mecha.coreEnergyCap > this.threshold)
            {
                return;
            }
            if (!player.isAlive)
            {
                return;
            }

            if (player != null && player.package != null) {
                StorageComponent.GRID[] grids = player.package.grids;
                // One fuel item anywhere in the package is enough to skip the tip.
                for (int i = 0; i < grids.Length; ++i) {
                    if (grids[i].itemId != 0) {
                        ItemProto itemProto = LDB.items.Select(grids[i].itemId);
                        if (itemProto != null && itemProto.FuelType > 0) {
                            return;
                        }
                    }
                }
            }
            
            UnlockTip();
            Free();
        }

    }
}
