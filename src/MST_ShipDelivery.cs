/*
 * Milestone check that unlocks on the first ship delivery, recording the item, the source planet
 * and the destination planet. The delivery event only stores those values and raises a flag under
 * a lock. The next OnGameTick then writes them to the journal, unlocks and frees. If several
 * deliveries arrive before a tick, the values of the last one are recorded.
 */
using System.Threading;
using UnityEngine;

public class MST_ShipDelivery : MilestoneDeterminator
{
    public Mutex milestoneMutex25;

    int srcPlanetId;
    int dstPlanetId;
    int itemId;
    bool unlockFlag;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

        if (gameData == null)
        {
            return false;
        }

        milestoneMutex25 = new Mutex();
        unlockFlag = false;
        srcPlanetId = 0;
        dstPlanetId = 0;
        itemId = 0;
        return true;
    }

    protected override void OnFree()
    {
        gameData = null;
    }

    protected override void OnGameTick(long time)
    {
        if (unlockFlag)
        {
            unlockFlag = false;
            journalData.Set(0, itemId);
            journalData.Set(1, srcPlanetId);
            journalData.Set(2, dstPlanetId);
            Unlock(GameMain.gameTick);
            Free();
        }
    }

    protected override void OnRegEvent()
    {
        milestoneLogic.onShipDelivery += OnShipDelivery;
    }

    protected override void OnUnregEvent()
    {
        milestoneLogic.onShipDelivery -= OnShipDelivery;
    }

    public void OnShipDelivery(int srcPlanet, StationComponent srcStation, int dstPlanet, StationComponent dstStation, int item, int count)
    {
        // lock takes the monitor of the Mutex object rather than its wait handle, so the Mutex
        // serves only as the lock target.
        lock (milestoneMutex25)
        {
            unlockFlag = true;
            srcPlanetId = srcPlanet;
            dstPlanetId = dstPlanet;
            itemId = item;
        }
    }
}
