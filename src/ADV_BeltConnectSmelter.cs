/*
 * Decides when to show a tip about linking belts to production buildings, or retires it once the
 * player has done so. Every 1800 ticks it scans the local factory for an assembler, a lab and a
 * storage that each have an inserter on one of their 16 connection slots. Finding all three marks
 * the tip finished instead of unlocked. On every tick it also watches build mode: with a belt in
 * hand and the cursor on an assembler, lab or storage, a left click or hovering one target long
 * enough unlocks the tip. targetId and acc carry the hover state between ticks.
 */
using UnityEngine;

public class ADV_BeltConnectSmelter : AdvisorDeterminator
{
    /// <summary>
    /// Number of consecutive ticks the cursor must rest on one target before the tip unlocks; read
    /// from the first parameter.
    /// </summary>
    private int inspectTime;
    /// <summary>
    /// Entity id hovered on the previous tick; compared with newTargetId to tell whether the cursor
    /// moved to another building.
    /// </summary>
    private int targetId;
    private int newTargetId;
    /// <summary>
    /// Ticks spent hovering targetId; reset to 0 on a new target or when no entity is hovered.
    /// </summary>
    private int acc;

    protected override bool OnInit()
    {
        base.OnInit();

        // Returns false when the parameter array is missing or empty, leaving inspectTime unset.
        if (parameters != null && parameters.Length >= 1)
        {
            this.inspectTime = (int)parameters[0];
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = (gameData.localPlanet != null && gameData.localPlanet.factoryLoaded) ? gameData.localPlanet.factory : null;
        if (planetFactory != null && time % 1800L == 0L)
        {
            ref AssemblerComponent[] assemblerPool = ref planetFactory.factorySystem.assemblerPool;
            ref LabComponent[] labPool = ref planetFactory.factorySystem.labPool;
            ref StorageComponent[] storagePool = ref planetFactory.factorySystem.storage.storagePool;
            // Each flag is set by the first pool entry found with an inserter connected, and
            // setting it ends that pool's scan early.
            bool findIn = false;
            bool findOut = false;
            bool findStorage = false;
            PrefabDesc prefabDesc;


            for (int i = 1; i < planetFactory.factorySystem.assemblerCursor; i++)
            {
                AssemblerComponent assemblerComponent = assemblerPool[i];
                prefabDesc = null;
                if (assemblerComponent.id != 0 && assemblerComponent.id == i)
                {
                    // Each of the 16 slots is read with ReadObjectConn. A positive id names a
                    // built entity, a negative id is negated to index prebuildPool, and 0 means
                    // the slot is empty.
                    for (int j = 0; j < 16; j++)
                    {
                        bool input;
                        int otherObjectId, otherSlot;
                        planetFactory.ReadObjectConn(assemblerComponent.entityId, j, out input, out otherObjectId, out otherSlot);
                        if (otherObjectId != 0)
                        {
                            if (otherObjectId > 0)
                            {
                                ref EntityData entityData = ref planetFactory.entityPool[otherObjectId];
                                prefabDesc = LDB.items.Select(entityData.protoId).prefabDesc;
                            }
                            else if (otherObjectId < 0)
                            {
                                ref PrebuildData prebuildData = ref planetFactory.prebuildPool[-otherObjectId];
                                prefabDesc = LDB.items.Select(prebuildData.protoId).prefabDesc;
                            }
                            if (prefabDesc != null && prefabDesc.isInserter)
                            {
                                findIn = true;
                                break;
                            }
                        }
                    }
                }
                // One assembler with an inserter is enough, so the outer scan stops as well.
                if (findIn)
                {
                    break;
                }
            }

            // Same slot scan as the assembler loop, applied to labs; a hit sets findOut.
            for (int i = 1; i < planetFactory.factorySystem.labCursor; i++)
            {
                LabComponent labComponent = labPool[i];
                prefabDesc = null;
                if (labComponent.id != 0 && labComponent.id == i)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        bool input;
                        int otherObjectId, otherSlot;
                        planetFactory.ReadObjectConn(labComponent.entityId, j, out input, out otherObjectId, out otherSlot);
                        if (otherObjectId != 0)
                        {
                            if (otherObjectId > 0)
                            {
                                ref EntityData entityData = ref planetFactory.entityPool[otherObjectId];
                                prefabDesc = LDB.items.Select(entityData.protoId).prefabDesc;
                            }
                            else if (otherObjectId < 0)
                            {
                                ref PrebuildData prebuildData = ref planetFactory.prebuildPool[-otherObjectId];
                                prefabDesc = LDB.items.Select(prebuildData.protoId).prefabDesc;
                            }
                            if (prefabDesc != null && prefabDesc.isInserter)
                            {
                                findOut = true;
                                break;
                            }
                        }
                    }
                }
                if (findOut)
                {
                    break;
                }
            }

            // Storage entries are references and may be null, so a null check replaces the id != 0
            // test used for the other pools.
            for (int i = 1; i < planetFactory.factorySystem.storage.storageCursor; i++)
            {
                prefabDesc = null;
                StorageComponent storageComponent = storagePool[i];
                if (storageComponent != null && storageComponent.id == i)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        bool input;
                        int otherObjectId, otherSlot;
                        planetFactory.ReadObjectConn(storageComponent.entityId, j, out input, out otherObjectId, out otherSlot);
                        if (otherObjectId != 0)
                        {
                            if (otherObjectId > 0)
                            {
                                ref EntityData entityData = ref planetFactory.entityPool[otherObjectId];
                                prefabDesc = LDB.items.Select(entityData.protoId).prefabDesc;
                            }
                            else if (otherObjectId < 0)
                            {
                                ref PrebuildData prebuildData = ref planetFactory.prebuildPool[-otherObjectId];
                                prefabDesc = LDB.items.Select(prebuildData.protoId).prefabDesc;
                            }
                            if (prefabDesc != null && prefabDesc.isInserter)
                            {
                                findStorage = true;
                                break;
                            }
                        }
                    }
                }
                if (findStorage)
                {
                    break;
                }
            }

            // When all three kinds are already wired, the tip is marked finished rather than
            // unlocked, and the determinator frees itself.
            if (findStorage && findOut && findIn)
            {
                base.advisorLogic.SetAdvisorTipFinished(protoId);
                base.Free();
                return;
            }
        }

        // The hover check below runs on every tick, not only on the 1800-tick scans.
        PlayerController playerController = gameData.mainPlayer.controller;
        // Only build command mode 2 is watched, and an empty hand ends the tick here.
        if (playerController.cmd.type == ECommand.Build && playerController.cmd.mode == 2)
        {
            if (gameData.mainPlayer.inhandItemId == 0)
                return;
            if (LDB.items.Select(gameData.mainPlayer.inhandItemId).prefabDesc.isBelt)
            {
                // A positive cast entity id means the cursor rests on a built entity; 0 or less
                // resets the hover count.
                int target_id = playerController.cmd.raycast.castEntity.id;
                if (target_id > 0)
                {
                    // castItemProto can be null even when an entity id is present; that case ends
                    // the tick.
                    ItemProto itemProto = playerController.cmd.raycast.castItemProto;
                    if (itemProto == null)
                    {
                        return;
                    }
                    PrefabDesc prefabDesc = itemProto.prefabDesc;
                    if (prefabDesc.isAssembler || prefabDesc.isLab || prefabDesc.isStorage)
                    {
                        // GetKeyDown is true only on the frame the left button goes down, so a
                        // click on a matching target unlocks at once.
                        if (Input.GetKeyDown(KeyCode.Mouse0))
                        {
                            base.UnlockTip();
                            base.Free();
                            return;
                        }

                        // Example with inspectTime 60: the first tick on a new target sets acc to
                        // 0 and each later tick on it adds 1, so the 61st consecutive tick reaches
                        // 60 and unlocks. Hovering an entity of another kind leaves both acc and
                        // targetId unchanged.
                        newTargetId = target_id;
                        if (targetId != newTargetId)
                        {
                            acc = 0;
                            targetId = newTargetId;
                        }
                        else
                        {
                            acc++;
                        }
                        if (acc >= inspectTime)
                        {
                            base.UnlockTip();
                            base.Free();
                            return;
                        }
                    }
                }
                else
                {
                    acc = 0;
                }
            }
        }
    }
}
