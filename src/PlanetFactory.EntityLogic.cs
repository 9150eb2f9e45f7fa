/*
 * Turns a newly added entity record into working simulation parts. AddEntityDataWithComponents
 * checks the item proto, stores the entity, finds its prefab description through the model table,
 * and hands any prebuild connection data over to the new entity. It then calls
 * CreateEntityLogicComponents and, once the planet factory has loaded far enough, creates the
 * display components. CreateEntityLogicComponents checks each capability flag on the PrefabDesc in
 * a fixed order, asks the matching subsystem (cargo traffic, power, factory, storage, transport,
 * defense, construction or combat) for a component, and wires belts or storages found in the
 * entity's connection slots. Later blocks reuse ids made by earlier ones, chiefly the power
 * consumer id and the miner id, so the order of the blocks matters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
public partial class PlanetFactory {
	/// <summary>
	/// Builds every logic component the prefab asks for on an entity that is already stored.
	/// prebuildId may be zero or stale, and only a live prebuild supplies connection and parameter
	/// data. Several flags can hold at once, for example a monitor that is also a speaker, so most
	/// blocks are independent ifs; only belt and splitter exclude each other.
	/// </summary>
	public void CreateEntityLogicComponents(int entityId, PrefabDesc desc, int prebuildId) {
        // Places the entity's sign at its position, sized from the prefab, before any later block
        // writes sign icons (the miner block sets iconId0 and iconType).
        entitySignPool[entityId].Reset(entityPool[entityId].pos, desc.signHeight, desc.signSize);
        // A prebuild counts only when its id is positive and the pool slot still records that same
        // id, so a freed or reused slot is ignored.
        bool hasPrebuild = prebuildId > 0 && prebuildPool[prebuildId].id == prebuildId;
        int consumerId = 0;
        int minerId = 0;
        // Conveyor-like parts (belts, inserters, splitters, monitors, spraycoaters and pilers) get
        // no per-entity Mutex; every other building gets one keyed by its entity id.
        if (!desc.isBelt && !desc.isInserter && !desc.isSplitter && !desc.isMonitor && !desc.isSpraycoster && !desc.isPiler)
        {
            entityMutexs[entityId] = new Mutex(entityId);
        }
        if (desc.isBelt)
        {
            // The new belt id is what neighbouring splitters, tanks, fractionators and exchangers
            // are given below.
            int beltId = cargoTraffic.NewBeltComponent(entityId, desc.beltSpeed);
            if (hasPrebuild)
            {
                // Slots 0 and 1 also return the slot on the other object, which is needed when
                // that object is a splitter, tank, fractionator or exchanger; slots 2 and 3 return
                // only the neighbour id.
                ReadObjectConn(entityId, 0, out var _, out var connId0, out var slot0);
                ReadObjectConn(entityId, 1, out var _, out var connId1, out var slot1);
                ReadObjectConn(entityId, 2, out var _, out var connId2, out var _);
                ReadObjectConn(entityId, 3, out var _, out var connId3, out var _);
                int splitterId0 = 0;
                int splitterId1 = 0;
                int minerId1 = 0;
                int stationId1 = 0;
                int tankId0 = 0;
                int tankId1 = 0;
                int fractionatorId0 = 0;
                int fractionatorId1 = 0;
                int exchangerId0 = 0;
                int exchangerId1 = 0;
                int pilerId0 = 0;
                int pilerId1 = 0;
                // Negative connection ids are cleared to 0 so the lookups below use entity slot 0
                // instead of a negative index; elsewhere in this file a negative id names a
                // prebuild, as in the storage level check near the end.
                if (connId0 < 0)
                {
                    connId0 = 0;
                }
                if (connId1 < 0)
                {
                    connId1 = 0;
                }
                if (connId2 < 0)
                {
                    connId2 = 0;
                }
                if (connId3 < 0)
                {
                    connId3 = 0;
                }
                // Neighbour component ids must be read here, while connIdN still hold entity ids,
                // because the next steps overwrite them with belt ids.
                splitterId0 = entityPool[connId0].splitterId;
                splitterId1 = entityPool[connId1].splitterId;
                minerId1 = entityPool[connId1].minerId;
                stationId1 = entityPool[connId1].stationId;
                tankId0 = entityPool[connId0].tankId;
                tankId1 = entityPool[connId1].tankId;
                fractionatorId0 = entityPool[connId0].fractionatorId;
                fractionatorId1 = entityPool[connId1].fractionatorId;
                exchangerId0 = entityPool[connId0].powerExcId;
                exchangerId1 = entityPool[connId1].powerExcId;
                pilerId0 = entityPool[connId0].pilerId;
                pilerId1 = entityPool[connId1].pilerId;
                // Each neighbour entity id is replaced by that entity's belt id, the form
                // AlterBeltConnections takes for links.
                if (connId0 > 0)
                {
                    connId0 = entityPool[connId0].beltId;
                }
                if (connId1 > 0)
                {
                    connId1 = entityPool[connId1].beltId;
                }
                if (connId2 > 0)
                {
                    connId2 = entityPool[connId2].beltId;
                }
                if (connId3 > 0)
                {
                    connId3 = entityPool[connId3].beltId;
                }
                cargoTraffic.AlterBeltConnections(beltId, connId0, connId1, connId2, connId3);
                // Only the first match in this chain is wired. A splitter on slot 0 wins over one
                // on slot 1, followed in turn by pilers, a miner, tanks, fractionators and
                // exchangers. Slot-0 neighbours get forOutput true for splitters but false for
                // tanks, fractionators and exchangers, and slot-1 neighbours get the opposite
                // flag.
                if (splitterId0 > 0)
                {
                    cargoTraffic.ConnectToSplitter(splitterId0, beltId, slot0, forOutput: true);
                }
                else if (splitterId1 > 0)
                {
                    cargoTraffic.ConnectToSplitter(splitterId1, beltId, slot1, forOutput: false);
                }
                else if (pilerId0 > 0)
                {
                    cargoTraffic.RematchPilerConnection(pilerId0);
                }
                else if (pilerId1 > 0)
                {
                    cargoTraffic.RematchPilerConnection(pilerId1);
                }
                else if (minerId1 > 0)
                {
                    // A miner on slot 1 targets this belt only when that entity is not also a
                    // station, and it receives the belt's entity id rather than its belt id.
                    if (stationId1 == 0)
                    {
                        factorySystem.SetMinerInsertTarget(minerId1, entityId);
                    }
                }
                else if (tankId0 > 0)
                {
                    factoryStorage.SetTankBelt(tankId0, beltId, slot0, forOutput: false);
                }
                else if (tankId1 > 0)
                {
                    factoryStorage.SetTankBelt(tankId1, beltId, slot1, forOutput: true);
                }
                else if (fractionatorId0 > 0)
                {
                    factorySystem.SetFractionatorBelt(fractionatorId0, beltId, slot0, forOutput: false);
                }
                else if (fractionatorId1 > 0)
                {
                    factorySystem.SetFractionatorBelt(fractionatorId1, beltId, slot1, forOutput: true);
                }
                else if (exchangerId0 > 0)
                {
                    powerSystem.SetExchangerBelt(exchangerId0, beltId, slot0, forOutput: false);
                }
                else if (exchangerId1 > 0)
                {
                    powerSystem.SetExchangerBelt(exchangerId1, beltId, slot1, forOutput: true);
                }
            }
            else
            {
                // Without a prebuild the belt starts with all four links cleared.
                cargoTraffic.AlterBeltConnections(beltId, 0, 0, 0, 0);
            }
        }
        else if (desc.isSplitter)
        {
            // Splitter ports 0 to 3 are filled from the connection slots with the same numbers.
            int splitterId = cargoTraffic.NewSplitterComponent(entityId);
            if (hasPrebuild)
            {
                ReadObjectConn(entityId, 0, out var isOutput0, out var connId0, out int _);
                ReadObjectConn(entityId, 1, out var isOutput1, out var connId1, out int _);
                ReadObjectConn(entityId, 2, out var isOutput2, out var connId2, out int _);
                ReadObjectConn(entityId, 3, out var isOutput3, out var connId3, out int _);
                if (connId0 < 0)
                {
                    connId0 = 0;
                }
                if (connId1 < 0)
                {
                    connId1 = 0;
                }
                if (connId2 < 0)
                {
                    connId2 = 0;
                }
                if (connId3 < 0)
                {
                    connId3 = 0;
                }
                // The flag passed to the splitter is the negation of this entity's isOutput for
                // that slot. The exchanger, fractionator and tank blocks below pass isOutput
                // unchanged.
                if (connId0 > 0)
                {
                    connId0 = entityPool[connId0].beltId;
                    cargoTraffic.ConnectToSplitter(splitterId, connId0, 0, !isOutput0);
                }
                else
                {
                    // An empty port is still written, with belt 0 and forOutput false, so all four
                    // ports are set whether or not they are connected.
                    cargoTraffic.ConnectToSplitter(splitterId, 0, 0, forOutput: false);
                }
                if (connId1 > 0)
                {
                    connId1 = entityPool[connId1].beltId;
                    cargoTraffic.ConnectToSplitter(splitterId, connId1, 1, !isOutput1);
                }
                else
                {
                    cargoTraffic.ConnectToSplitter(splitterId, 0, 1, forOutput: false);
                }
                if (connId2 > 0)
                {
                    connId2 = entityPool[connId2].beltId;
                    cargoTraffic.ConnectToSplitter(splitterId, connId2, 2, !isOutput2);
                }
                else
                {
                    cargoTraffic.ConnectToSplitter(splitterId, 0, 2, forOutput: false);
                }
                if (connId3 > 0)
                {
                    connId3 = entityPool[connId3].beltId;
                    cargoTraffic.ConnectToSplitter(splitterId, connId3, 3, !isOutput3);
                }
                else
                {
                    cargoTraffic.ConnectToSplitter(splitterId, 0, 3, forOutput: false);
                }
            }
            else
            {
                // With no prebuild there are no known connections, so all four ports are reset the
                // same way.
                cargoTraffic.ConnectToSplitter(splitterId, 0, 0, forOutput: false);
                cargoTraffic.ConnectToSplitter(splitterId, 0, 1, forOutput: false);
                cargoTraffic.ConnectToSplitter(splitterId, 0, 2, forOutput: false);
                cargoTraffic.ConnectToSplitter(splitterId, 0, 3, forOutput: false);
            }
        }
        if (desc.isPowerGen)
        {
            int generatorId = powerSystem.NewGeneratorComponent(entityId, desc);
            // A generatorId of 0 means no generator was made, and the geothermal setup is skipped.
            if (generatorId != 0 && hasPrebuild && desc.geothermal)
            {
                PowerGeneratorComponent[] genPool = powerSystem.genPool;
                PrebuildData prebuildData = prebuildPool[prebuildId];
                int baseRuinId = 0;
                // For geothermal generators the first prebuild parameter holds a base ruin id; an
                // empty parameter list or a zero value leaves the generator without one.
                if (prebuildData.paramCount != 0)
                {
                    baseRuinId = prebuildData.parameters[0];
                    if (baseRuinId != 0)
                    {
                        genPool[generatorId].baseRuinId = baseRuinId;
                        Vector3 pos = entityPool[entityId].pos;
                        Quaternion rot = entityPool[entityId].rot;
                        // Strength is computed from the entity's placed position and rotation
                        // against that ruin, and the warm-up speed is set to a fixed constant.
                        genPool[generatorId].gthStrength = powerSystem.CalculateGeothermalStrenth(pos, rot, baseRuinId);
                        genPool[generatorId].warmupSpeed = 0.0027777778f;
                    }
                }
            }
        }
        if (desc.isPowerConsumer)
        {
            // consumerId stays 0 for entities that are not power consumers. Every later component
            // that stores a pcId takes this value: monitor, spraycoater, piler, miner, inserter,
            // assembler, fractionator, ejector, silo, lab, station and dispenser. This block must
            // therefore stay ahead of all of them.
            consumerId = powerSystem.NewConsumerComponent(entityId, desc.workEnergyPerTick, desc.idleEnergyPerTick);
        }
        if (desc.isMonitor)
        {
            int monitorId = cargoTraffic.NewMonitorComponent(entityId);
            cargoTraffic.monitorPool[monitorId].pcId = consumerId;
            // Monitors start with the entity warning enabled.
            EnableEntityWarning(entityId);
        }
        if (desc.isSpeaker)
        {
            int speakerId = digitalSystem.NewSpeakerComponent(entityId);
            if (desc.isMonitor)
            {
                // The monitor block has already run, so the entity record's monitorId is read to
                // link the new speaker to that monitor.
                cargoTraffic.monitorPool[entityPool[entityId].monitorId].speakerId = speakerId;
            }
        }
        if (desc.isSpraycoster)
        {
            int spraycoaterId = cargoTraffic.NewSpraycoaterComponent(entityId, desc.incCapacity);
            cargoTraffic.spraycoaterPool[spraycoaterId].pcId = consumerId;
        }
        if (desc.isPiler)
        {
            // After creation the piler's connection is rematched in both branches, whether or not
            // a prebuild exists.
            int pilerId = cargoTraffic.NewPilerComponent(entityId);
            cargoTraffic.pilerPool[pilerId].pcId = consumerId;
            if (hasPrebuild)
            {
                ReadObjectConn(entityId, 0, out var _, out var connId0, out var _);
                ReadObjectConn(entityId, 1, out var _, out var connId1, out var _);
                if (connId0 < 0)
                {
                    connId0 = 0;
                }
                if (connId1 < 0)
                {
                    connId1 = 0;
                }
                if (connId0 > 0)
                {
                    connId0 = entityPool[connId0].beltId;
                }
                if (connId1 > 0)
                {
                    connId1 = entityPool[connId1].beltId;
                }
                cargoTraffic.RematchPilerConnection(pilerId);
            }
            else
            {
                cargoTraffic.RematchPilerConnection(pilerId);
            }
        }
        if (desc.isAccumulator)
        {
            int accumulatorId = powerSystem.NewAccumulatorComponent(entityId, desc);
            ItemProto itemProto = LDB.items.Select(entityPool[entityId].protoId);
            // An accumulator whose item proto has a positive heat value starts with that much
            // stored energy.
            if (itemProto != null && itemProto.HeatValue > 0)
            {
                int modelIndex = itemProto.ModelIndex;
                powerSystem.accPool[accumulatorId].curEnergy = itemProto.HeatValue;
                // If the proto with the next lower id has zero heat value and the same model
                // index, the entity's protoId is lowered to it. For example, charged proto 11 and
                // uncharged proto 10 sharing a model leave the entity with protoId 10 and the
                // energy taken from proto 11's heat value.
                itemProto = LDB.items.Select(entityPool[entityId].protoId - 1);
                if (itemProto != null && itemProto.HeatValue == 0L && itemProto.ModelIndex == modelIndex)
                {
                    entityPool[entityId].protoId--;
                }
            }
        }
        if (desc.isPowerExchanger)
        {
            // Exchanger ports 0 to 3 follow the connection slots. Each port gets the neighbour's
            // belt id with this entity's isOutput flag, or belt 0 with forOutput false when the
            // slot is empty.
            int exchangerId = powerSystem.NewExchangerComponent(entityId, desc);
            if (hasPrebuild)
            {
                ReadObjectConn(entityId, 0, out var isOutput0, out var connId0, out int _);
                ReadObjectConn(entityId, 1, out var isOutput1, out var connId1, out int _);
                ReadObjectConn(entityId, 2, out var isOutput2, out var connId2, out int _);
                ReadObjectConn(entityId, 3, out var isOutput3, out var connId3, out int _);
                if (connId0 < 0)
                {
                    connId0 = 0;
                }
                if (connId1 < 0)
                {
                    connId1 = 0;
                }
                if (connId2 < 0)
                {
                    connId2 = 0;
                }
                if (connId3 < 0)
                {
                    connId3 = 0;
                }
                if (connId0 > 0)
                {
                    connId0 = entityPool[connId0].beltId;
                    powerSystem.SetExchangerBelt(exchangerId, connId0, 0, isOutput0);
                }
                else
                {
                    powerSystem.SetExchangerBelt(exchangerId, 0, 0, forOutput: false);
                }
                if (connId1 > 0)
                {
                    connId1 = entityPool[connId1].beltId;
                    powerSystem.SetExchangerBelt(exchangerId, connId1, 1, isOutput1);
                }
                else
                {
                    powerSystem.SetExchangerBelt(exchangerId, 0, 1, forOutput: false);
                }
                if (connId2 > 0)
                {
                    connId2 = entityPool[connId2].beltId;
                    powerSystem.SetExchangerBelt(exchangerId, connId2, 2, isOutput2);
                }
                else
                {
                    powerSystem.SetExchangerBelt(exchangerId, 0, 2, forOutput: false);
                }
                if (connId3 > 0)
                {
                    connId3 = entityPool[connId3].beltId;
                    powerSystem.SetExchangerBelt(exchangerId, connId3, 3, isOutput3);
                }
                else
                {
                    powerSystem.SetExchangerBelt(exchangerId, 0, 3, forOutput: false);
                }
            }
            else
            {
                powerSystem.SetExchangerBelt(exchangerId, 0, 0, forOutput: false);
                powerSystem.SetExchangerBelt(exchangerId, 0, 1, forOutput: false);
                powerSystem.SetExchangerBelt(exchangerId, 0, 2, forOutput: false);
                powerSystem.SetExchangerBelt(exchangerId, 0, 3, forOutput: false);
            }
        }
        if (desc.isPowerNode)
        {
            // Nodes take their connect distance and cover radius from the prefab.
            powerSystem.NewNodeComponent(entityId, desc.powerConnectDistance, desc.powerCoverRadius);
        }
        if (desc.isStorage)
        {
            // Capacity is columns times rows; for example, 10 columns by 3 rows gives 30 slots.
            StorageComponent storageComponent = factoryStorage.NewStorageComponent(entityId, desc.storageCol * desc.storageRow);
            storageComponent.InitConn();
            if (hasPrebuild)
            {
                // The addon slot may hold a dispenser. Only a positive entity id whose record
                // carries a dispenserId links that dispenser to this storage.
                ReadObjectConn(entityId, kAddonSlot, out var _, out var addonId, out var _);
                if (addonId < 0)
                {
                    addonId = 0;
                }
                if (addonId > 0)
                {
                    addonId = entityPool[addonId].dispenserId;
                    if (addonId > 0)
                    {
                        transport.ConnectToDispenser(addonId, storageComponent.id);
                    }
                }
            }
        }
        // A miner needs both a miner type and a positive period.
        if (desc.minerType != EMinerType.None && desc.minerPeriod > 0)
        {
            minerId = factorySystem.NewMinerComponent(entityId, desc);
            if (minerId != 0 && hasPrebuild)
            {
                MinerComponent[] minerPool = factorySystem.minerPool;
                // The prebuild is held by ref so the removals below edit its parameter array in
                // place.
                ref PrebuildData prebuild = ref prebuildPool[prebuildId];
                int filterId = prebuild.filterId;
                Vector3 prebuildPos = prebuild.pos;
                Quaternion prebuildRot = prebuild.rot;
                Pose pose = new Pose(prebuildPos, prebuildRot);
                // The parameters hold vein ids. For vein collectors they start at index 2048 and
                // the count is everything past that index; for other miners they start at 0 and
                // every parameter is a vein.
                int veinNum = prebuildPool[prebuildId].paramCount;
                int paramStart = 0;
                if (desc.isVeinCollector)
                {
                    paramStart = 2048;
                    veinNum = prebuildPool[prebuildId].paramCount - 2048;
                }
                // With a filter set, veins whose product differs from it are removed, and so are
                // matching veins out of reach of the miner's placed pose. The loop walks backwards
                // so a removal does not shift entries not yet visited, and veinNum drops with each
                // removal. With no filter, every vein is kept.
                if (filterId != 0)
                {
                    for (int paramIndex = paramStart + veinNum - 1; paramIndex >= paramStart; paramIndex--)
                    {
                        int veinId = prebuild.parameters[paramIndex];
                        // A vein id of 0 in the list trips an assertion.
                        if (veinId == 0)
                        {
                            Assert.CannotBeReached();
                        }
                        else if (veinPool[veinId].productId != 0 && veinPool[veinId].productId == filterId)
                        {
                            Vector3 veinPos = veinPool[veinId].pos;
                            // A vein lying more than 40 units inside the real radius is moved out
                            // along its own direction onto the radius before the range test. For
                            // example, with a radius of 200, a vein at distance 150 (below 160) is
                            // placed at distance 200 on the same ray.
                            if (veinPos.magnitude < planet.realRadius - 40f)
                            {
                                Vector3 direction = veinPos - new Vector3(0f, 0f, 0f);
                                veinPos = direction.normalized * planet.realRadius;
                            }
                            if (!MinerComponent.IsTargetVeinInRange(veinPos, pose, desc))
                            {
                                prebuild.RemoveParameterFromArray(paramIndex);
                                veinNum--;
                            }
                        }
                        else
                        {
                            prebuild.RemoveParameterFromArray(paramIndex);
                            veinNum--;
                        }
                    }
                }
                // The vein array is sized from the pruned count and filled from paramStart; when
                // no veins remain, nothing is copied.
                minerPool[minerId].InitVeinArray(veinNum);
                if (veinNum > 0)
                {
                    Array.Copy(prebuildPool[prebuildId].parameters, paramStart, minerPool[minerId].veins, 0, veinNum);
                }
                for (int veinIndex = 0; veinIndex < minerPool[minerId].veinCount; veinIndex++)
                {
                    // Each kept vein gets a mining display entry tied to this entity.
                    RefreshVeinMiningDisplay(minerPool[minerId].veins[veinIndex], entityId, 0);
                }
                minerPool[minerId].ArrangeVeinArray();
                minerPool[minerId].pcId = consumerId;
                minerPool[minerId].GetMinimumVeinAmount(this, veinPool);
                if (minerPool[minerId].type == EMinerType.Vein || minerPool[minerId].type == EMinerType.Oil)
                {
                    // Vein and oil miners show the product of their first vein, or the prebuild
                    // filter when they have no veins. iconType is 1 whenever the icon id is
                    // nonzero, otherwise 0.
                    int firstVeinId = ((minerPool[minerId].veinCount == 0) ? 0 : minerPool[minerId].veins[0]);
                    entitySignPool[entityId].iconId0 = (uint)((firstVeinId == 0) ? prebuildPool[prebuildId].filterId : veinPool[firstVeinId].productId);
                    entitySignPool[entityId].iconType = (uint)((entitySignPool[entityId].iconId0 <= 0) ? 0 : 1);
                }
                else
                {
                    // Other miner types show the planet's water item. An id above 12000 is cleared
                    // to 0, which also makes iconType 0.
                    entitySignPool[entityId].iconId0 = (uint)planet.waterItemId;
                    if (entitySignPool[entityId].iconId0 > 12000)
                    {
                        entitySignPool[entityId].iconId0 = 0u;
                    }
                    entitySignPool[entityId].iconType = (uint)((entitySignPool[entityId].iconId0 <= 0) ? 0 : 1);
                }
                // The total vein amount is gathered only for vein miners, and only when resources
                // are not infinite.
                if (minerPool[minerId].type == EMinerType.Vein && !gameData.gameDesc.isInfiniteResource)
                {
                    minerPool[minerId].GetTotalVeinAmount(veinPool);
                }
            }
        }
        if (desc.isInserter)
        {
            if (hasPrebuild)
            {
                // The second position and rotation come from the prebuild. Without one, the else
                // branch places pos2 2 units ahead along the entity's forward axis.
                Vector3 pos2 = prebuildPool[prebuildId].pos2;
                // The first parameter is a scale factor for the inserter's STT value; it defaults
                // to 1 when absent and is clamped to the range 1 to 4.
                double sttScale = ((prebuildPool[prebuildId].paramCount > 0) ? prebuildPool[prebuildId].parameters[0] : 1);
                if (prebuildPool[prebuildId].paramCount > 1)
                {
                    sttScale = prebuildPool[prebuildId].paramCount;
                    if (sttScale < 1.0)
                    {
                        sttScale = 1.0;
                    }
                    if (sttScale > 4.0)
                    {
                        sttScale = 4.0;
                    }
                    // The parameter array is then reset to one entry holding the scale, rounded by
                    // adding 0.499 and truncating.
                    prebuildPool[prebuildId].paramCount = 1;
                    prebuildPool[prebuildId].parameters = new int[1];
                    prebuildPool[prebuildId].parameters[0] = (int)(sttScale + 0.499);
                }
                if (sttScale < 1.0)
                {
                    sttScale = 1.0;
                }
                if (sttScale > 4.0)
                {
                    sttScale = 4.0;
                }
                // Adding 0.499 and truncating turns 2.5 into 2 and 2.6 into 3. For example, an
                // inserterSTT of 5000 with scale 3 gives 15000, and any result below 10000 is
                // raised to 10000.
                int stt = (int)((double)desc.inserterSTT * sttScale + 0.499);
                if (stt < 10000)
                {
                    stt = 10000;
                }
                int inserterId = factorySystem.NewInserterComponent(entityId, stt, desc.inserterDelay, prebuildPool[prebuildId].filterId, desc.inserterCanStack, desc.inserterStackSize);
                factorySystem.inserterPool[inserterId].pos2 = pos2;
                factorySystem.inserterPool[inserterId].rot2 = prebuildPool[prebuildId].rot2;
                factorySystem.inserterPool[inserterId].pcId = consumerId;
                // The prebuild must still hold at least one parameter at this point.
                Assert.Positive(prebuildPool[prebuildId].paramCount);
            }
            else
            {
                // Without a prebuild the inserter uses the prefab's STT unscaled, with no 10000
                // floor applied here and a filter of 0.
                int inserterId = factorySystem.NewInserterComponent(entityId, desc.inserterSTT, desc.inserterDelay, 0, desc.inserterCanStack, desc.inserterStackSize);
                factorySystem.inserterPool[inserterId].pos2 = entityPool[entityId].pos + entityPool[entityId].rot * new Vector3(0f, 0f, 2f);
                factorySystem.inserterPool[inserterId].rot2 = entityPool[entityId].rot;
                factorySystem.inserterPool[inserterId].pcId = consumerId;
            }
        }
        if (desc.isAssembler)
        {
            int assemblerId = factorySystem.NewAssemblerComponent(entityId, desc.assemblerSpeed);
            factorySystem.assemblerPool[assemblerId].pcId = consumerId;
        }
        if (desc.isFractionator)
        {
            // Fractionators have three ports fed from connection slots 0 to 2. Each port gets the
            // neighbour's belt id and this entity's isOutput, or belt 0 with forOutput false when
            // the slot is empty.
            int fractionatorId = factorySystem.NewFractionatorComponent(entityId, desc);
            factorySystem.fractionatorPool[fractionatorId].pcId = consumerId;
            if (hasPrebuild)
            {
                ReadObjectConn(entityId, 0, out var isOutput0, out var connId0, out int _);
                ReadObjectConn(entityId, 1, out var isOutput1, out var connId1, out int _);
                ReadObjectConn(entityId, 2, out var isOutput2, out var connId2, out int _);
                if (connId0 < 0)
                {
                    connId0 = 0;
                }
                if (connId1 < 0)
                {
                    connId1 = 0;
                }
                if (connId2 < 0)
                {
                    connId2 = 0;
                }
                if (connId0 > 0)
                {
                    connId0 = entityPool[connId0].beltId;
                    factorySystem.SetFractionatorBelt(fractionatorId, connId0, 0, isOutput0);
                }
                else
                {
                    factorySystem.SetFractionatorBelt(fractionatorId, 0, 0, forOutput: false);
                }
                if (connId1 > 0)
                {
                    connId1 = entityPool[connId1].beltId;
                    factorySystem.SetFractionatorBelt(fractionatorId, connId1, 1, isOutput1);
                }
                else
                {
                    factorySystem.SetFractionatorBelt(fractionatorId, 0, 1, forOutput: false);
                }
                if (connId2 > 0)
                {
                    connId2 = entityPool[connId2].beltId;
                    factorySystem.SetFractionatorBelt(fractionatorId, connId2, 2, isOutput2);
                }
                else
                {
                    factorySystem.SetFractionatorBelt(fractionatorId, 0, 2, forOutput: false);
                }
            }
            else
            {
                factorySystem.SetFractionatorBelt(fractionatorId, 0, 0, forOutput: false);
                factorySystem.SetFractionatorBelt(fractionatorId, 0, 1, forOutput: false);
                factorySystem.SetFractionatorBelt(fractionatorId, 0, 2, forOutput: false);
            }
        }
        if (desc.isEjector)
        {
            int ejectorId = factorySystem.NewEjectorComponent(entityId, desc);
            factorySystem.ejectorPool[ejectorId].pcId = consumerId;
        }
        if (desc.isSilo)
        {
            int siloId = factorySystem.NewSiloComponent(entityId, desc);
            factorySystem.siloPool[siloId].pcId = consumerId;
        }
        if (desc.isLab)
        {
            int labId = factorySystem.NewLabComponent(entityId, desc.labAssembleSpeed);
            factorySystem.labPool[labId].pcId = consumerId;
        }
        if (desc.isTank)
        {
            // Tanks follow the exchanger pattern over four ports, with their fluid capacity taken
            // from the prefab.
            int tankId = factoryStorage.NewTankComponent(entityId, desc.fluidStorageCount);
            if (hasPrebuild)
            {
                ReadObjectConn(entityId, 0, out var isOutput0, out var connId0, out var _);
                ReadObjectConn(entityId, 1, out var isOutput1, out var connId1, out var _);
                ReadObjectConn(entityId, 2, out var isOutput2, out var connId2, out var _);
                ReadObjectConn(entityId, 3, out var isOutput3, out var connId3, out var _);
                if (connId0 < 0)
                {
                    connId0 = 0;
                }
                if (connId1 < 0)
                {
                    connId1 = 0;
                }
                if (connId2 < 0)
                {
                    connId2 = 0;
                }
                if (connId3 < 0)
                {
                    connId3 = 0;
                }
                if (connId0 > 0)
                {
                    connId0 = entityPool[connId0].beltId;
                    factoryStorage.SetTankBelt(tankId, connId0, 0, isOutput0);
                }
                else
                {
                    factoryStorage.SetTankBelt(tankId, 0, 0, forOutput: false);
                }
                if (connId1 > 0)
                {
                    connId1 = entityPool[connId1].beltId;
                    factoryStorage.SetTankBelt(tankId, connId1, 1, isOutput1);
                }
                else
                {
                    factoryStorage.SetTankBelt(tankId, 0, 1, forOutput: false);
                }
                if (connId2 > 0)
                {
                    connId2 = entityPool[connId2].beltId;
                    factoryStorage.SetTankBelt(tankId, connId2, 2, isOutput2);
                }
                else
                {
                    factoryStorage.SetTankBelt(tankId, 0, 2, forOutput: false);
                }
                if (connId3 > 0)
                {
                    connId3 = entityPool[connId3].beltId;
                    factoryStorage.SetTankBelt(tankId, connId3, 3, isOutput3);
                }
                else
                {
                    factoryStorage.SetTankBelt(tankId, 0, 3, forOutput: false);
                }
            }
            else
            {
                factoryStorage.SetTankBelt(tankId, 0, 0, forOutput: false);
                factoryStorage.SetTankBelt(tankId, 0, 1, forOutput: false);
                factoryStorage.SetTankBelt(tankId, 0, 2, forOutput: false);
                factoryStorage.SetTankBelt(tankId, 0, 3, forOutput: false);
            }
        }
        if (desc.isStation)
        {
            StationComponent stationComponent = transport.NewStationComponent(entityId, consumerId, desc);
            // A vein-collector station uses the minerId set by the miner block above. Storage slot
            // 0 and collection id 0 take the first vein's product, or the prebuild filter when the
            // vein list is missing or starts with 0.
            if (desc.isVeinCollector)
            {
                stationComponent.minerId = minerId;
                MinerComponent[] stationMinerPool = factorySystem.minerPool;
                if (stationMinerPool[minerId].veins == null || stationMinerPool[minerId].veins[0] == 0)
                {
                    stationComponent.storage[0].itemId = prebuildPool[prebuildId].filterId;
                    stationComponent.collectionIds[0] = stationComponent.storage[0].itemId;
                }
                else
                {
                    stationComponent.storage[0].itemId = veinPool[stationMinerPool[minerId].veins[0]].productId;
                    stationComponent.collectionIds[0] = stationComponent.storage[0].itemId;
                }
            }
        }
        if (desc.isDispenser)
        {
            // A dispenser's slot 0 may hold a storage entity. That entity's storageId is linked;
            // otherwise the dispenser is linked to 0.
            int dispenserId = transport.NewDispenserComponent(entityId, consumerId, desc);
            if (hasPrebuild)
            {
                ReadObjectConn(entityId, 0, out var _, out var storageConnId, out int _);
                if (storageConnId < 0)
                {
                    storageConnId = 0;
                }
                if (storageConnId > 0)
                {
                    storageConnId = entityPool[storageConnId].storageId;
                    transport.ConnectToDispenser(dispenserId, storageConnId);
                }
                else
                {
                    transport.ConnectToDispenser(dispenserId, 0);
                }
            }
            else
            {
                transport.ConnectToDispenser(dispenserId, 0);
            }
        }
        if (desc.isTurret)
        {
            // Turret, beacon and field generator components are created without storing their ids
            // on the entity here, unlike the three blocks that follow.
            defenseSystem.NewTurretComponent(entityId, desc);
        }
        if (desc.isBeacon)
        {
            defenseSystem.NewBeaconComponent(entityId, desc);
        }
        if (desc.isFieldGenerator)
        {
            defenseSystem.NewFieldGeneratorComponent(entityId, desc);
        }
        if (desc.isConstructionModule)
        {
            int constructionModuleId = constructionSystem.NewConstructionModuleComponent(entityId, desc);
            // The returned module id is written onto the entity record.
            entityPool[entityId].constructionModuleId = constructionModuleId;
        }
        if (desc.isCombatModule)
        {
            int combatModuleId = combatGroundSystem.NewCombatModuleComponent(entityId, desc);
            entityPool[entityId].combatModuleId = combatModuleId;
        }
        if (desc.isBattleBase)
        {
            int battleBaseId = defenseSystem.NewBattleBaseComponent(entityId, desc);
            entityPool[entityId].battleBaseId = battleBaseId;
        }
        // Animation starts at zero time, state and power, with the prefab's prepare and working
        // lengths; the power exchanger step near the end overrides the time.
        entityAnimPool[entityId].time = 0f;
        entityAnimPool[entityId].prepare_length = desc.anim_prepare_length;
        entityAnimPool[entityId].working_length = desc.anim_working_length;
        entityAnimPool[entityId].state = 0u;
        entityAnimPool[entityId].power = 0f;
        // Every connection slot up to kMaxBuildingConn with a positive neighbour id is applied as
        // an output or an input, using the prebuild's insert or pick offset. Empty slots and
        // negative (prebuild) ids are skipped.
        for (int connSlot = 0; connSlot < kMaxBuildingConn; connSlot++)
        {
            ReadObjectConn(entityId, connSlot, out var isOutput, out var otherId, out var otherSlot);
            if (otherId > 0)
            {
                if (isOutput)
                {
                    ApplyEntityOutput(entityId, otherId, connSlot, otherSlot, prebuildPool[prebuildId].insertOffset);
                }
                else
                {
                    ApplyEntityInput(entityId, otherId, connSlot, otherSlot, prebuildPool[prebuildId].pickOffset);
                }
            }
        }
        if (hasPrebuild)
        {
            // Recipe, filter and parameters from the prebuild are applied once all components have
            // been created, followed by the warning flag and the extra info copied from the
            // prebuild.
            BuildingParameters.ApplyPrebuildParametersToEntity(entityId, prebuildPool[prebuildId].recipeId, prebuildPool[prebuildId].filterId, prebuildPool[prebuildId].parameters, this);
            if (prebuildPool[prebuildId].isWarningSetted)
            {
                EnableEntityWarning(entityId);
            }
            WriteExtraInfoOnEntity(entityId, ReadExtraInfoOnPrebuild(prebuildId));
        }
        if (desc.isLab)
        {
            // Lab functions are found and synced with the main player only after the prebuild
            // parameters have been applied.
            factorySystem.FindLabFunctionsForBuild(entityPool[entityId].labId);
            factorySystem.SyncLabFunctions(gameData.mainPlayer, entityPool[entityId].labId);
            factorySystem.SyncLabForceAccMode(gameData.mainPlayer, entityPool[entityId].labId);
        }
        if (desc.isSpraycoster)
        {
            // Reshape receives the animation pool, so it runs after the animation entries have
            // been set above.
            cargoTraffic.spraycoaterPool[entityPool[entityId].spraycoaterId].Reshape(this, entityAnimPool);
        }
        if (desc.isStorage)
        {
            // The multi-level input slot sets the storage's animation state. A positive id is
            // looked up as an entity, and a negative id is negated to index prebuildPool; the
            // state is 2 when that proto id is 3009 and 0 otherwise. An empty slot leaves the
            // state at 0 from the reset above.
            ReadObjectConn(entityId, kMultiLevelInputSlot, out var _, out var levelConnId, out var _);
            if (levelConnId > 0)
            {
                entityAnimPool[entityId].state = (uint)((entityPool[levelConnId].protoId == 3009) ? 2 : 0);
            }
            else if (levelConnId < 0)
            {
                entityAnimPool[entityId].state = (uint)((prebuildPool[-levelConnId].protoId == 3009) ? 2 : 0);
            }
        }
        if (desc.isPowerExchanger)
        {
            // Power exchangers start with animation time 2 instead of 0.
            entityAnimPool[entityId].time = 2f;
        }
        // Auto replenishment runs last, once every component and parameter is in place.
        EntityAutoReplenishIfNeeded(entityId, Vector2.zero);
	}
	/// <summary>
	/// Stores an entity and builds its components, returning the new entity id. It returns 0 when
	/// the item proto is missing or is not an entity. An entity whose model has no prefab
	/// description is stored but gets no components.
	/// </summary>
	public int AddEntityDataWithComponents(EntityData entity, int prebuildId) {
		var itemProto = LDB.items.Select(entity.protoId);
        if (itemProto == null || !itemProto.IsEntity)
        {
            return 0;
        }
        // The hash bits are set from the position before the record is added to the pool.
        entity.simpleHash.InitHashBits(entity.pos.x, entity.pos.y, entity.pos.z);
        int entityId = AddEntityData(entity);
        // A model index of 0 falls back to the item proto's model index.
        if (entity.modelIndex == 0)
        {
            entityPool[entityId].modelIndex = (short)itemProto.ModelIndex;
        }
        var modelProto = LDB.models.modelArray[entityPool[entityId].modelIndex];
        PrefabDesc prefabDesc = null;
        if (modelProto != null)
        {
            prefabDesc = modelProto.prefabDesc;
        }
        // A missing model or prefab description returns the stored id without creating components
        // or display.
        if (prefabDesc == null)
        {
            return entityId;
        }
        // Connection data names the prebuild by its negated id, and it is handed to the new entity
        // id before components are created, because CreateEntityLogicComponents reads this
        // entity's connection slots.
        if (prebuildId > 0)
        {
            HandleObjectConnChangeWhenBuild(-prebuildId, entityId);
        }
        CreateEntityLogicComponents(entityId, prefabDesc, prebuildId);
        // Display components are created only when the factory is loaded or loading has reached
        // stage 4.
        if (planet.factoryLoaded || planet.factingCompletedStage >= 4)
        {
            CreateEntityDisplayComponents(entityId);
        }
        return entityId;
	}
}
