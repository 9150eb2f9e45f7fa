/*
 * Milestone check that watches every Dyson sphere for a live rocket. About 360 ticks after first
 * seeing one, it records that rocket's planet, node layer and node, then unlocks. Until a rocket
 * is found, OnGameTick scans the spheres; after that it only counts ticks, and the stored ids
 * always come from that first rocket.
 */
using UnityEngine;

public class MST_LaunchRocket : MilestoneDeterminator
{
    bool checkFlag;
    int delay;

    int nodeLayerId;
    int nodeId;
    int planetId;

    int delayMax = 360;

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

        checkFlag = false;

        delay = 0;

        nodeLayerId = 0;
        nodeId = 0;
        planetId = 0;

        return true;
    }

    protected override void OnFree()
    {
        gameData = null;
    }

    protected override void OnGameTick(long gameTick)
    {
        if (!checkFlag)
        {
            for (int i = 0; i < gameData.dysonSpheres.Length; i++)
            {
                // A cursor gap above 1 is the condition for scanning a sphere's pool. Slot j
                // counts as live only when its id equals j, and slot 0 is never examined.
                if (gameData.dysonSpheres[i] != null &&
                    gameData.dysonSpheres[i].rocketCursor - gameData.dysonSpheres[i].rocketRecycleCursor > 1)
                {
                    for (int j = 1; j < gameData.dysonSpheres[i].rocketCursor; j++)
                    {
                        if (gameData.dysonSpheres[i].rocketPool[j].id == j)
                        {
                            DysonRocket rocket = gameData.dysonSpheres[i].rocketPool[j];
                            nodeLayerId = rocket.nodeLayerId;
                            nodeId = rocket.nodeId;
                            planetId = rocket.planetId;
                            checkFlag = true;
                            break;
                        }
                    }

                    if (checkFlag)
                    {
                        break;
                    }
                }
            }
        }

        if (checkFlag)
        {
            // The postfix increment compares delay before it grows, so the unlock happens on the
            // 361st tick, counting the tick when the rocket was found as the first.
            if (delay++ >= delayMax)
            {
                journalData.Set(0, planetId);
                journalData.Set(1, nodeLayerId);
                journalData.Set(2, nodeId);
                Unlock(gameTick);
                Free();
            }
        }
    }
}
