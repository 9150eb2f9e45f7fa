/// <summary>
/// Every 30 ticks, offset by protoId, unlocks as soon as galactic transport reports at least one
/// remote pair.
/// </summary>
public class ACH_GalacticTransportCount : AchievementDeterminator
{
    protected override void OnGameTick(long time)
    {
        if (time % 30 == (protoId % 30))
        {
            if (gameData.galacticTransport.remotePairCount > 0)
            {
                Unlock();
                Free();
            }
        }
    }
}
