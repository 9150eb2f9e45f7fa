/*
 * Creates one determinator for each milestone that names one, ticks them all every game tick, and
 * relays gameplay events to subscribing determinators. Init must run before GameTick because it
 * builds the determinator table. Free frees every determinator before clearing the events and the
 * game data. The Notify methods are the entry points for raising each event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class MilestoneLogic
{
    /// <summary>
    /// Keyed by milestone id. It holds a determinator for every milestone whose class was created,
    /// whether or not that determinator was initialised.
    /// </summary>
    Dictionary<int, MilestoneDeterminator> determinators;

    // events
    public event Action<int, int, int> onBuild;
    public event Action<PlanetFactory, StationComponent, StationComponent, int, int> onDroneDelivery;
    public event Action<int, StationComponent, int, StationComponent, int, int> onShipDelivery;
    public event Action<BlueprintData> onUseBluePrint;

    public GameData gameData { get; private set; }

    public MilestoneLogic()
    {
    }

    public void Init(GameData _gameData)
    {
        this.gameData = _gameData;
        InitDeterminators();
    }

    public void Free()
    {
        FreeDeterminators();

        onBuild = null;
        onShipDelivery = null;
        onDroneDelivery = null;
        onUseBluePrint = null;
        gameData = null;
    }

    public void GameTick(long time)
    {
        foreach (var determinator in determinators)
        {
            if (determinator.Value != null)
            {
                determinator.Value.GameTick(time);
            }
        }
    }

    public void InitDeterminators()
    {
        determinators = new Dictionary<int, MilestoneDeterminator>();

        // Determinator classes are looked up by name in the assembly that defines
        // MilestoneDeterminator. A name not found there, or a type that is not a
        // MilestoneDeterminator, yields null and is skipped.
        Assembly assembly = Assembly.GetAssembly(typeof(MilestoneDeterminator));
        var milestones = LDB.milestones.dataArray;
        for (int i = 0; i < milestones.Length; i++)
        {
            if (!string.IsNullOrEmpty(milestones[i].DeterminatorName))
            {
                MilestoneDeterminator mst = assembly.CreateInstance(milestones[i].DeterminatorName) as MilestoneDeterminator;
                if (mst != null)
                {
                    // Milestones already unlocked in the save are stored without Init, so only
                    // pending milestones receive game data and parameters.
                    if (!gameData.milestoneSystem.MilestoneUnlocked(milestones[i].ID))
                    {
                        mst.Init(gameData, milestones[i].ID, milestones[i].DeterminatorParams);
                    }
                    // Dictionary.Add throws on a repeated key, so milestone ids must be unique.
                    determinators.Add(milestones[i].ID, mst);
                }
            }
        }
    }

    public void FreeDeterminators()
    {
        // A second call finds the table null and does nothing.
        if (determinators != null)
        {
            foreach (var item in determinators)
            {
                item.Value.Free();
            }

            determinators = null;
        }
    }

    public void NotifyOnBuild(int planetId, int itemId, int entityId)
    {
        // Skips the call when there are no subscribers; each Notify method uses this same guard.
        if (onBuild != null)
        {
            onBuild(planetId, itemId, entityId);
        }
    }

    public void NotifyOnShipDelivery(int srcPlanet, StationComponent srcStation, int dstPlanet, StationComponent dstStation, int item, int count)
    {
        if (onShipDelivery != null)
        {
            onShipDelivery(srcPlanet, srcStation, dstPlanet, dstStation, item, count);
        }
    }

    public void NotifyOnDroneDelivery(PlanetFactory factory, StationComponent srcStation, StationComponent dstStation, int item, int count)
    {
        if (onDroneDelivery != null)
        {
            onDroneDelivery(factory, srcStation, dstStation, item, count);
        }
    }

    public void NotifyOnUseBluePrint(BlueprintData data)
    {
        if (onUseBluePrint != null)
        {
            onUseBluePrint(data);
        }
    }
}
