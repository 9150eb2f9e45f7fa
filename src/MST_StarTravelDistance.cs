/// <summary>
/// Milestone check that measures one warp trip. While the player sails with warp on, it adds up
/// speed each tick. When warping stops, it unlocks only if the local star differs from the one at
/// the start, storing the distance divided by 2400000 together with both star ids. A trip that ends
/// at the starting star just resets and waits for the next one.
/// </summary>
public class MST_StarTravelDistance : MilestoneDeterminator
{
    double distance;
    int startStarId;

    protected override bool OnInit()
    {
        if (!base.OnInit()) { return false; }
        if (gameData == null) { return false; }

        distance = 0;
        startStarId = -1;
        return true;
    }

    protected override void OnFree()
    {
        distance = 0;
        startStarId = -1;
        gameData = null;
    }

    protected override void OnGameTick(long time)
    {
        if (gameData.mainPlayer.movementState == EMovementState.Sail && gameData.mainPlayer.warping)
        {
            if (startStarId == -1)
            {
                distance = 0;
                // Being away from any star gives id 0, which is then compared like any other star
                // id.
                startStarId = gameData.localStar != null ? gameData.localStar.id : 0;
            }
            // The combined velocity magnitude is divided by 60 each tick, so a steady 120000 adds
            // 2000 per tick and 120000 per 60 ticks.
            distance += (gameData.mainPlayer.uVelocity + gameData.mainPlayer.controller.actionSail.currentWarpVelocity).magnitude / 60.0;
        }
        else if (startStarId != -1)
        {
            var endStarId = gameData.localStar != null ? gameData.localStar.id : 0;
            if (endStarId != startStarId)
            {
                journalData.Set(0, distance / 2400000);
                journalData.Set(1, startStarId);
                journalData.Set(2, endStarId);
                Unlock(time);
                Free();
            }
            startStarId = -1;
        }
    }
}
