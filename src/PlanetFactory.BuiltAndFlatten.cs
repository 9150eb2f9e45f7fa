/*
 * Links newly built belts, inserters and addon buildings to nearby belts, and reshapes planet
 * terrain under a box-shaped footprint. OnBeltBuilt scans entities within 6 units of a new belt.
 * It snaps empty inserter ends to the closest point on the belt's cargo path, and hands belt-type
 * addons to TryConnAddonBuilding; OnAddonBuilt does the same search for every belt near a new
 * addon. OnInserterBuilt drops connections whose ends have moved too far. FlattenTerrain and
 * FlattenTerrainOffline turn the footprint into per-vertex modification levels kept in
 * tmp_levelChanges, apply them to the height map, then remove or re-seat vegetation and veins;
 * with autoRefresh off, FlattenTerrain calls are meant to sit between BeginFlattenTerrain and
 * EndFlattenTerrain, which share that dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class PlanetFactory
{
    /// <summary>
    /// Called for a newly built belt entity: refreshes its renderer, then connects nearby inserters
    /// whose pick or insert end is free and lies on this belt's cargo path, and offers the belt to
    /// nearby belt-type addon buildings.
    /// </summary>
    public void OnBeltBuilt(int beltEntityId)
    {
        int beltId = entityPool[beltEntityId].beltId;
        // A belt id of 0 means the entity carries no belt component, so there is nothing to render
        // or connect.
        if (beltId == 0)
        {
            return;
        }
        // The renderer update needs the physics collider chunks, so it is skipped while the planet
        // has no physics.
        if (planet.physics != null)
        {
            cargoTraffic.AlterBeltRenderer(beltId, this.entityPool, this.planet.physics.colChunks, false);
        }
        BeltComponent beltComponent = cargoTraffic.beltPool[beltId];
        // A pool slot whose stored id differs from its index is not a live belt; the path lookup
        // below would read garbage.
        if (beltComponent.id != beltId)
        {
            Assert.CannotBeReached();
            return;
        }
        CargoPath cargoPath = cargoTraffic.GetCargoPath(beltComponent.segPathId);
        Assert.NotNull(cargoPath);
        if (cargoPath == null)
        {
            return;
        }
        Vector3 pos = this.entityPool[beltEntityId].pos;
        Vector3[] pointPos = cargoPath.pointPos;
        int beginIndex = beltComponent.segIndex;
        int endIndex = beltComponent.segIndex + beltComponent.segLength - 1;
        // The search window spans the belt's own path points plus 20 on each side. Example:
        // segIndex 10, segLength 10 gives 10..19, widened to -10..39, then clamped below.
        beginIndex -= 20;
        endIndex += 20;
        // Both clamps keep the scan inside [4, pathLength - 6], the only path indices this method
        // reads. Example: pathLength 30 caps endIndex at 24.
        if (beginIndex < 4)
        {
            beginIndex = 4;
        }
        if (endIndex > cargoPath.pathLength - 5 - 1)
        {
            endIndex = cargoPath.pathLength - 5 - 1;
        }
        if (this.tmp_ids == null)
        {
            this.tmp_ids = new int[1024];
        }
        // Clears ids left by earlier queries; only the first count entries returned by the query
        // are read below.
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        // Collects static entities within 6 units of the belt into tmp_ids and returns how many
        // were written; the array is passed by ref, so the call may hand back a different array.
        int entitiesInAreaNonAlloc = this.hashSystemStatic.GetEntitiesInAreaNonAlloc(this.entityPool[beltEntityId].pos, 6f, ref this.tmp_ids, this.entityPool);
        for (int i = 0; i < entitiesInAreaNonAlloc; i++)
        {
            int nearId = this.tmp_ids[i];
            // Id 0 is an empty slot and a mismatched id is a stale one; both are skipped.
            if (nearId != 0 && this.entityPool[nearId].id == nearId)
            {
                if (this.entityPool[nearId].inserterId > 0)
                {
                    int inserterId = this.entityPool[nearId].inserterId;
                    InserterComponent inserterComponent = this.factorySystem.inserterPool[inserterId];
                    Vector3 pickPos = this.entityPool[nearId].pos;
                    Vector3 insertPos = inserterComponent.pos2;
                    // Both inserter ends are pushed 0.15 units outward along their direction from
                    // the planet centre before they are compared with path points.
                    pickPos += pickPos.normalized * 0.15f;
                    insertPos += insertPos.normalized * 0.15f;
                    bool connected = false;
                    // This is a squared distance: only path points closer than about 0.141 units
                    // to the inserter end can be picked.
                    float minSqrDist = 0.02f;
                    int nearestIndex = -1;
                    // Only a pick end with no target is filled; an existing pick target is never
                    // replaced here.
                    if (inserterComponent.pickTarget == 0)
                    {
                        // The pick end must lie within about 1.414 units (squared distance below
                        // 2) of the belt entity for the path scan to run.
                        if ((pickPos - pos).sqrMagnitude < 2f)
                        {
                            // The strict comparison keeps the first of several equally near
                            // points, so ties go to the lower path index.
                            for (int j = beginIndex; j <= endIndex; j++)
                            {
                                float sqrMagnitude = (pointPos[j] - pickPos).sqrMagnitude;
                                if (sqrMagnitude < minSqrDist)
                                {
                                    minSqrDist = sqrMagnitude;
                                    nearestIndex = j;
                                }
                            }
                            if (nearestIndex >= 0)
                            {
                                int pickBeltEntityId = 0;
                                int pickPivotIndex = 0;
                                // Finds the belt whose segment [segIndex, segIndex + segLength)
                                // covers the chosen path point. Its pivot is segIndex +
                                // segPivotOffset. Example: nearestIndex 57 in a belt with segIndex
                                // 50 and segPivotOffset 4 gives pivot 54 and offset 3.
                                for (int k = 0; k < cargoPath.belts.Count; k++)
                                {
                                    int segIndex = cargoTraffic.beltPool[cargoPath.belts[k]].segIndex;
                                    int segEnd = cargoTraffic.beltPool[cargoPath.belts[k]].segIndex + cargoTraffic.beltPool[cargoPath.belts[k]].segLength;
                                    if (segIndex <= nearestIndex && nearestIndex < segEnd)
                                    {
                                        pickBeltEntityId = cargoTraffic.beltPool[cargoPath.belts[k]].entityId;
                                        pickPivotIndex = segIndex + cargoTraffic.beltPool[cargoPath.belts[k]].segPivotOffset;
                                        break;
                                    }
                                }
                                Assert.Positive(pickBeltEntityId);
                                if (pickBeltEntityId > 0)
                                {
                                    connected = true;
                                    // Slot 1 is the pick side, the same slot OnInserterBuilt reads
                                    // as the pick connection.
                                    WriteObjectConn(nearId, 1, false, pickBeltEntityId, -1);
                                    // The inserter stores the path offset relative to the belt's
                                    // pivot point, not the absolute path index.
                                    this.factorySystem.SetInserterPickTarget(inserterId, pickBeltEntityId, nearestIndex - pickPivotIndex);
                                    if (minSqrDist > 0.02f)
                                    {
                                        (this.entityPool[nearId]).pos = pointPos[nearestIndex] - pointPos[nearestIndex].normalized * 0.15f;
                                        (this.entityPool[nearId]).alt = (this.entityPool[nearId]).pos.magnitude;
                                        GameMain.gpuiManager.AlterModel((int)(this.entityPool[nearId]).modelIndex, (this.entityPool[nearId]).modelId, nearId, (this.entityPool[nearId]).pos, true);
                                    }
                                }
                            }
                        }
                    }
                    // Resets the search state so the insert scan starts fresh with the same 0.02
                    // threshold.
                    minSqrDist = 0.02f;
                    nearestIndex = -1;
                    // The insert side is tried only when the pick side did not connect, so one
                    // call never links both ends of an inserter to this path.
                    if (!connected && inserterComponent.insertTarget == 0 && (insertPos - pos).sqrMagnitude < 2f)
                    {
                        for (int l = beginIndex; l <= endIndex; l++)
                        {
                            float sqrMagnitude2 = (pointPos[l] - insertPos).sqrMagnitude;
                            if (sqrMagnitude2 < minSqrDist)
                            {
                                minSqrDist = sqrMagnitude2;
                                nearestIndex = l;
                            }
                        }
                        if (nearestIndex >= 0)
                        {
                            int insertBeltEntityId = 0;
                            int insertPivotIndex = 0;
                            for (int k = 0; k < cargoPath.belts.Count; k++)
                            {
                                int segIndex = cargoTraffic.beltPool[cargoPath.belts[k]].segIndex;
                                int segEnd = cargoTraffic.beltPool[cargoPath.belts[k]].segIndex + cargoTraffic.beltPool[cargoPath.belts[k]].segLength;
                                if (segIndex <= nearestIndex && nearestIndex < segEnd)
                                {
                                    insertBeltEntityId = cargoTraffic.beltPool[cargoPath.belts[k]].entityId;
                                    insertPivotIndex = segIndex + cargoTraffic.beltPool[cargoPath.belts[k]].segPivotOffset;
                                    break;
                                }
                            }
                            Assert.Positive(insertBeltEntityId);
                            if (insertBeltEntityId > 0)
                            {
                                connected = true;
                                // Slot 0 is the insert side, written with the flag true where the
                                // pick side used false.
                                WriteObjectConn(nearId, 0, true, insertBeltEntityId, -1);
                                this.factorySystem.SetInserterInsertTarget(inserterId, insertBeltEntityId, nearestIndex - insertPivotIndex);
                                if (minSqrDist > 0.02f)
                                {
                                    (this.factorySystem.inserterPool[inserterId]).pos2 = pointPos[nearestIndex] - pointPos[nearestIndex].normalized * 0.15f;
                                    GameMain.gpuiManager.AlterModel((int)(this.entityPool[nearId]).modelIndex, (this.entityPool[nearId]).modelId, nearId, (this.entityPool[nearId]).pos, true);
                                }
                            }
                        }
                    }
                }
                // This test runs for every valid nearby entity, not only inserters, so addons near
                // the new belt get a chance to attach to it.
                if ((PrefabDescByModelIndex[(int)(this.entityPool[nearId]).modelIndex]).addonType == EAddonType.Belt)
                {
                    this.TryConnAddonBuilding(nearId, beltEntityId);
                }
            }
        }
    }

    /// <summary>
    /// Checks a built inserter's recorded insert and pick connections against its geometry. Any
    /// connection whose end is too far from its target is cleared, along with the factory-side
    /// target it set.
    /// </summary>
    public void OnInserterBuilt(int entityId)
    {
        // Slot 0 holds the insert connection and slot 1 the pick connection. A positive id is an
        // entity; a negative id indexes prebuildPool by its negation.
        this.ReadObjectConn(entityId, 0, out bool _, out int insertObjId, out int _);
        this.ReadObjectConn(entityId, 1, out bool _, out int pickObjId, out int _);
        Vector3 pos = (this.entityPool[entityId]).pos;
        Vector3 pos2 = this.factorySystem.inserterPool[(this.entityPool[entityId]).inserterId].pos2;
        bool insertValid = true;
        bool pickValid = true;
        // A squared length above 50, about 7.07 units between the inserter and its insert end,
        // invalidates the insert side outright.
        if ((Maths.VectorSqrDistance(ref pos, ref pos2)) > 50f)
        {
            insertValid = false;
        }
        if (insertValid && insertObjId != 0)
        {
            int insertProtoId = (insertObjId > 0) ? (this.entityPool[insertObjId]).protoId : (this.prebuildPool[-insertObjId]).protoId;
            // Only targets with these three prototype ids get the proximity check; for any other
            // target the connection is kept.
            if (insertProtoId == 2003 || insertProtoId == 2002 || insertProtoId == 2001)
            {
                Vector3 insertObjPos;
                if (insertObjId > 0)
                {
                    insertObjPos = (this.entityPool[insertObjId]).pos;
                }
                else
                {
                    insertObjPos = (this.prebuildPool[-insertObjId]).pos;
                }
                // The insert target must stay within about 2.24 units (squared distance 5) of the
                // insert end pos2.
                if ((Maths.VectorSqrDistance(ref insertObjPos, ref pos2)) > 5f)
                {
                    insertValid = false;
                }
            }
        }
        // The pick side is measured from the inserter's own position rather than from pos2.
        if (pickValid && pickObjId != 0)
        {
            int pickProtoId = (pickObjId > 0) ? this.entityPool[pickObjId].protoId : this.prebuildPool[-pickObjId].protoId;
            if (pickProtoId == 2003 || pickProtoId == 2002 || pickProtoId == 2001)
            {
                Vector3 pickObjPos;
                if (pickObjId > 0)
                {
                    pickObjPos = this.entityPool[pickObjId].pos;
                }
                else
                {
                    pickObjPos = this.prebuildPool[-pickObjId].pos;
                }
                if ((Maths.VectorSqrDistance(ref pickObjPos, ref pos)) > 5f)
                {
                    pickValid = false;
                }
            }
        }
        // With both sides valid the method returns at once; otherwise a warning is logged and only
        // the failing sides are cleared below.
        if (!insertValid || !pickValid)
        {
            Debug.LogWarning("位移过大，将取消连接");
        }
        else
        {
            return;
        }
        int inserterId = this.entityPool[entityId].inserterId;
        if (!insertValid)
        {
            this.ClearObjectConn(entityId, 0);
            // The factory target is reset only while it still points at the object recorded in the
            // slot, so a target set some other way is left alone.
            if ((this.factorySystem.inserterPool[inserterId]).insertTarget == insertObjId)
            {
                this.factorySystem.SetInserterInsertTarget(inserterId, 0, 0);
            }
        }
        if (!pickValid)
        {
            this.ClearObjectConn(entityId, 1);
            if ((this.factorySystem.inserterPool[inserterId]).pickTarget == pickObjId)
            {
                this.factorySystem.SetInserterPickTarget(inserterId, 0, 0);
            }
        }
    }

    /// <summary>
    /// Called for a newly built addon building. A belt-type addon connects each of its addon areas
    /// to the nearest fitting belt, and a storage dispenser sets its animation state from what slot
    /// 0 is connected to and may guess its filter.
    /// </summary>
    public void OnAddonBuilt(int entityId)
    {
        ItemProto itemProto = LDB.items.Select((int)(this.entityPool[entityId]).protoId);
        if (itemProto == null)
        {
            // Without an item prototype there is no prefab to read, so nothing is connected.
            return;
        }
        PrefabDesc prefabDesc = itemProto.prefabDesc;
        if (prefabDesc.addonType == EAddonType.Belt)
        {
            if (this.tmp_ids == null)
            {
                this.tmp_ids = new int[1024];
            }
            // Candidates come from static entities within 6 units of the addon.
            int entitiesInAreaNonAlloc = this.hashSystemStatic.GetEntitiesInAreaNonAlloc((this.entityPool[entityId]).pos, 6f, ref this.tmp_ids, this.entityPool);
            PrefabDesc modelPrefabDesc = (LDB.models.modelArray[(int)(this.entityPool[entityId]).modelIndex]).prefabDesc;
            Pose[] addonAreaColPoses = (modelPrefabDesc).addonAreaColPoses;
            Vector3[] addonAreaSize = (modelPrefabDesc).addonAreaSize;
            // Each addon area is matched separately; its index i is also the connection slot
            // written for that area.
            for (int i = 0; i < (modelPrefabDesc).addonAreaPoses.Length; i++)
            {
                // Starting at the largest float means any belt that passes the other two tests
                // becomes the first candidate.
                float minSqrDist = 3.40282347E+38F;
                int connBeltEntityId = 0;
                // lineStart and lineEnd bound a segment through the area's collider pose along its
                // forward axis, reaching 1.5 times size.z on each side, placed in world space by
                // the entity's rotation and position. Example: size.z 0.5 gives 0.75 per side, 1.5
                // in all.
                Vector3 lineStart = this.entityPool[entityId].pos + (this.entityPool[entityId]).rot * (addonAreaColPoses[i].position + addonAreaColPoses[i].forward * addonAreaSize[i].z * 1.5f);
                Vector3 lineEnd = this.entityPool[entityId].pos + (this.entityPool[entityId]).rot * (addonAreaColPoses[i].position - addonAreaColPoses[i].forward * addonAreaSize[i].z * 1.5f);
                for (int j = 0; j < entitiesInAreaNonAlloc; j++)
                {
                    int nearId = this.tmp_ids[j];
                    if (nearId != 0 && this.entityPool[nearId].id == nearId && this.entityPool[nearId].beltId > 0)
                    {
                        Pose areaPose = (modelPrefabDesc).addonAreaPoses[i];
                        // The area pose is moved into world space so belt distances can be
                        // measured from the area centre.
                        Pose worldPose = areaPose.GetTransformedBy(new Pose((this.entityPool[entityId]).pos, (this.entityPool[entityId]).rot));
                        float sqrMagnitude = (this.entityPool[nearId].pos - worldPose.position).sqrMagnitude;
                        Vector3 nearPos = this.entityPool[nearId].pos;
                        float lineDist = Maths.DistancePointLine(nearPos, lineStart, lineEnd);
                        // A belt qualifies when it is within 1 unit of the area centre and within
                        // 0.3 units of the segment; among those, the nearest to the centre wins.
                        if (sqrMagnitude < minSqrDist && sqrMagnitude < 1f && lineDist < 0.3f)
                        {
                            connBeltEntityId = nearId;
                            minSqrDist = sqrMagnitude;
                        }
                    }
                }
                if (connBeltEntityId > 0)
                {
                    // Records the connection in slot i. The remaining calls hook the belt into
                    // whichever monitor, spraycoater or turret component the addon has.
                    this.WriteObjectConn(entityId, i, true, connBeltEntityId, 13);
                    if ((this.entityPool[entityId]).monitorId > 0)
                    {
                        this.cargoTraffic.ConnectToMonitor((this.entityPool[entityId]).monitorId, (this.entityPool[connBeltEntityId]).beltId, 0);
                    }
                    if ((this.entityPool[entityId]).spraycoaterId > 0)
                    {
                        SpraycoaterComponent spraycoaterComponent = this.cargoTraffic.spraycoaterPool[(this.entityPool[entityId]).spraycoaterId];
                        int cargoBeltId = spraycoaterComponent.cargoBeltId;
                        int incBeltId = spraycoaterComponent.incBeltId;
                        // Area 0 replaces the spraycoater's cargo belt and keeps its current inc
                        // belt; any other area replaces the inc belt and keeps the cargo belt.
                        this.cargoTraffic.ConnectToSpraycoater((this.entityPool[entityId]).spraycoaterId, ((i == 0) ? (this.entityPool[connBeltEntityId]).beltId : cargoBeltId), ((i == 0) ? incBeltId : (this.entityPool[connBeltEntityId]).beltId));
                    }
                    if ((this.entityPool[entityId]).turretId > 0)
                    {
                        this.defenseSystem.ConnectToTurret((this.entityPool[entityId]).turretId, (this.entityPool[connBeltEntityId]).beltId);
                    }
                }
            }
            return;
        }
        // Dispensers take the second branch: they do no belt search and only react to their
        // existing slot 0 connection.
        if (prefabDesc.addonType == EAddonType.Storage && prefabDesc.isDispenser)
        {
            // A positive id reads the entity pool, a negative one reads prebuildPool at its
            // negation, and 0 leaves the animation state as it is.
            this.ReadObjectConn(entityId, 0, out bool _, out int connId, out int _);
            if (connId > 0)
            {
                (this.entityAnimPool[entityId]).state = (uint)(((this.entityPool[connId]).protoId == 2101) ? 1 : 0);
            }
            else if (connId < 0)
            {
                (this.entityAnimPool[entityId]).state = (uint)(((this.prebuildPool[-connId]).protoId == 2101) ? 1 : 0);
            }
            DispenserComponent dispenserComponent = this.transport.dispenserPool[(this.entityPool[entityId]).dispenserId];
            // A filter of 0 means none is set, so the dispenser is asked to guess one from this
            // factory.
            if (dispenserComponent.filter == 0)
            {
                dispenserComponent.GuessFilter(this);
            }
        }
    }

    /// <summary>
    /// Tests one given belt entity against every addon area of one addon entity, using the same
    /// segment and distance rules as OnAddonBuilt, and writes the connection and component hookups
    /// for each area it fits.
    /// </summary>
    public void TryConnAddonBuilding(int addonEntityId, int beltEntityId)
    {
        PrefabDesc prefabDesc = (LDB.models.modelArray[(int)(this.entityPool[addonEntityId]).modelIndex]).prefabDesc;
        Pose[] addonAreaColPoses = (prefabDesc).addonAreaColPoses;
        Vector3[] addonAreaSize = (prefabDesc).addonAreaSize;
        for (int i = 0; i < (prefabDesc).addonAreaPoses.Length; i++)
        {
            // With a single candidate, the reset minimum only lets the threshold tests decide. The
            // same belt can therefore be written into several areas if it passes each one.
            float minSqrDist = 3.40282347E+38F;
            int connBeltEntityId = 0;
            Vector3 lineStart = this.entityPool[addonEntityId].pos + (this.entityPool[addonEntityId]).rot * (addonAreaColPoses[i].position + addonAreaColPoses[i].forward * addonAreaSize[i].z * 1.5f);
            Vector3 lineEnd = this.entityPool[addonEntityId].pos + (this.entityPool[addonEntityId]).rot * (addonAreaColPoses[i].position - addonAreaColPoses[i].forward * addonAreaSize[i].z * 1.5f);
            // An empty, stale or non-belt entity id leaves connBeltEntityId at 0, so no area is
            // connected.
            if (beltEntityId != 0 && (this.entityPool[beltEntityId]).id == beltEntityId && (this.entityPool[beltEntityId]).beltId > 0)
            {
                Pose areaPose = (prefabDesc).addonAreaPoses[i];
                Pose worldPose = areaPose.GetTransformedBy(new Pose((this.entityPool[addonEntityId]).pos, (this.entityPool[addonEntityId]).rot));
                float sqrMagnitude = ((this.entityPool[beltEntityId]).pos - worldPose.position).sqrMagnitude;
                Vector3 beltPos = (this.entityPool[beltEntityId]).pos;
                float lineDist = Maths.DistancePointLine(beltPos, lineStart, lineEnd);
                if (sqrMagnitude < minSqrDist && sqrMagnitude < 1f && lineDist < 0.3f)
                {
                    connBeltEntityId = beltEntityId;
                    minSqrDist = sqrMagnitude;
                }
            }
            if (connBeltEntityId > 0)
            {
                this.WriteObjectConn(addonEntityId, i, true, connBeltEntityId, 13);
                if ((this.entityPool[addonEntityId]).monitorId > 0)
                {
                    this.cargoTraffic.ConnectToMonitor((this.entityPool[addonEntityId]).monitorId, (this.entityPool[connBeltEntityId]).beltId, 0);
                }
                if ((this.entityPool[addonEntityId]).spraycoaterId > 0)
                {
                    SpraycoaterComponent spraycoaterComponent = this.cargoTraffic.spraycoaterPool[(this.entityPool[addonEntityId]).spraycoaterId];
                    int cargoBeltId = spraycoaterComponent.cargoBeltId;
                    int incBeltId = spraycoaterComponent.incBeltId;
                    this.cargoTraffic.ConnectToSpraycoater((this.entityPool[addonEntityId]).spraycoaterId, ((i == 0) ? (this.entityPool[connBeltEntityId]).beltId : cargoBeltId), ((i == 0) ? incBeltId : (this.entityPool[connBeltEntityId]).beltId));
                }
                if ((this.entityPool[addonEntityId]).turretId > 0)
                {
                    this.defenseSystem.ConnectToTurret((this.entityPool[addonEntityId]).turretId, (this.entityPool[connBeltEntityId]).beltId);
                }
            }
        }
    }

    /// <summary>
    /// Starts a batch of terrain changes by emptying the shared level dictionary that
    /// FlattenTerrain with autoRefresh off fills and EndFlattenTerrain applies.
    /// </summary>
    public void BeginFlattenTerrain()
    {
        if (this.tmp_levelChanges == null)
        {
            this.tmp_levelChanges = new Dictionary<int, int>();
        }
        this.tmp_levelChanges.Clear();
    }

    /// <summary>
    /// Applies the level changes gathered in tmp_levelChanges, refreshes terrain meshes and GPU
    /// buffers, and can mark the planet's land percentage for recount. The dictionary is not
    /// cleared here; BeginFlattenTerrain or an autoRefresh FlattenTerrain clears it.
    /// </summary>
    public void EndFlattenTerrain(bool needRefreshLandPercent = false)
    {
        ushort[] heightData = this.planet.data.heightData;
        bool levelized = this.planet.levelized;
        // Heights are stored in hundredths of a unit. Example: realRadius 200 gives (short)20020 -
        // 60 = 19960, which is 199.6 units.
        int minHeight = (int)((short)(this.planet.realRadius * 100f + 20f)) - 60;
        if (needRefreshLandPercent)
        {
            // Uses planet.radius, not realRadius. Example: radius 200 gives 19980, and a changed
            // vertex below that height flags the land percentage for recount.
            float seaHeight = this.planet.radius * 100f - 20f;
            foreach (KeyValuePair<int, int> keyValuePair in this.tmp_levelChanges)
            {
                // Entries of 0 or less carry no raise and are skipped.
                if (keyValuePair.Value > 0)
                {
                    // The height is read before AddHeightMapModLevel runs, so the sea check below
                    // compares the pre-change height.
                    ushort height = heightData[keyValuePair.Key];
                    if (levelized)
                    {
                        // On levelized planets only vertices at or above minHeight are changed. A
                        // vertex whose mod level is below 3 also has its mod plane set to 0 first.
                        if (height >= minHeight)
                        {
                            if (this.planet.data.GetModLevel(keyValuePair.Key) < 3)
                            {
                                this.planet.data.SetModPlane(keyValuePair.Key, 0);
                            }
                            this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                    else
                    {
                        this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                    }
                    if (height < seaHeight)
                    {
                        this.planet.landPercentDirty = true;
                    }
                }
            }
        }
        else
        {
            // Same application as above without the land-percent check.
            foreach (KeyValuePair<int, int> keyValuePair in this.tmp_levelChanges)
            {
                if (keyValuePair.Value > 0)
                {
                    if (levelized)
                    {
                        if (heightData[keyValuePair.Key] >= minHeight)
                        {
                            if (this.planet.data.GetModLevel(keyValuePair.Key) < 3)
                            {
                                this.planet.data.SetModPlane(keyValuePair.Key, 0);
                            }
                            this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                    else
                    {
                        this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
        }
        // The heightmap is re-rendered only while the game is running and the mesh update reported
        // a change.
        bool meshesDirty = this.planet.UpdateDirtyMeshes();
        if (GameMain.isRunning && meshesDirty)
        {
            this.RenderLocalPlanetHeightmap();
        }
        // GPU buffers are synced here because FlattenTerrain with autoRefresh off skips its own
        // sync.
        GameMain.gpuiManager.SyncAllGPUBuffer();
    }

    /// <summary>
    /// Raises modification levels of terrain vertices under an oriented box with a fade band. It
    /// then removes or re-seats vegetation and veins nearby and returns a sand change: positive
    /// where higher ground was levelled, negative where ground below the base was raised. With
    /// autoRefresh true the whole job finishes here; with it false, level changes stay in
    /// tmp_levelChanges for EndFlattenTerrain.
    /// </summary>
    public int FlattenTerrain(Vector3 pos, Quaternion rot, Bounds bound, float fade0 = 6f, float fade1 = 1f, bool removeVein = false, bool lift = false, bool emitEffects = true, bool autoRefresh = true, Bounds removeVegeBound = default(Bounds))
    {
        if (this.tmp_levelChanges == null)
        {
            this.tmp_levelChanges = new Dictionary<int, int>();
        }
        // Without autoRefresh the dictionary keeps entries from earlier calls in the same batch.
        if (autoRefresh)
        {
            this.tmp_levelChanges.Clear();
        }
        // Adds 0.5 to the y half-extent, making the box one unit taller.
        bound.extents = new Vector3(bound.extents.x, bound.extents.y + 0.5f, bound.extents.z);
        // Negating only w of a unit quaternion yields the inverse rotation, used below to bring
        // world points into the box's local frame.
        Quaternion invRot = rot;
        invRot.w = -invRot.w;
        // Orients the sample pattern around pos with a 22.5 degree turn from
        // Maths.SphericalRotation.
        Quaternion sphericalRot = Maths.SphericalRotation(pos, 22.5f);
        float realRadius = this.planet.realRadius;
        float extentsLength = bound.extents.magnitude;
        // range is the half-diagonal of the box plus the outer fade distance; vertices beyond it
        // are never touched.
        float range = extentsLength + fade0;
        float rangeSqr = range * range;
        // gridSize approximates the spacing of height-map vertices. Example: realRadius 200 and
        // precision 200 give 200 * pi / 400, about 1.571.
        float gridSize = realRadius * 3.14159274F / (this.planet.precision * 2f);
        // Example: box extents of length 2 and fade0 6 give range 8; 8 * 1.414 / 1.571 * 1.5 + 0.5
        // is about 11.3, so each sample point scans 12 rows and columns in every direction.
        int gridRange = Mathf.CeilToInt(range * 1.414f / gridSize * 1.5f + 0.5f);
        // Nine scan centres: pos, plus eight points at 1.414 * range from it along the pattern's
        // axes and diagonals, 45 degrees apart, so the index windows together cover the whole
        // range.
        Vector3[] samplePoints = new Vector3[]
        {
            pos,
            pos + sphericalRot * (new Vector3(0f, 0f, 1.414f) * range),
            pos + sphericalRot * (new Vector3(0f, 0f, -1.414f) * range),
            pos + sphericalRot * (new Vector3(1.414f, 0f, 0f) * range),
            pos + sphericalRot * (new Vector3(-1.414f, 0f, 0f) * range),
            pos + sphericalRot * (new Vector3(1f, 0f, 1f) * range),
            pos + sphericalRot * (new Vector3(-1f, 0f, -1f) * range),
            pos + sphericalRot * (new Vector3(1f, 0f, -1f) * range),
            pos + sphericalRot * (new Vector3(-1f, 0f, 1f) * range)
        };
        int stride = this.planet.data.stride;
        int dataLength = this.planet.data.dataLength;
        Vector3 point;
        Vector3 offset;
        Vector3[] vertices = this.planet.data.vertices;
        ushort[] heightData = this.planet.data.heightData;
        // Base height in hundredths: realRadius 200 gives 20020, a level 0.2 units above the
        // radius.
        short baseHeight = (short)(this.planet.realRadius * 100f + 20f);
        int sandChange = 0;
        foreach (Vector3 samplePoint in samplePoints)
        {
            int centerIndex = this.planet.data.QueryIndex(samplePoint);
            for (int j = -gridRange; j <= gridRange; j++)
            {
                // Stepping by stride moves one row in the height-map index; rows outside the data
                // are skipped.
                int rowIndex = centerIndex + j * stride;
                if (rowIndex >= 0 && rowIndex < dataLength)
                {
                    for (int k = -gridRange; k <= gridRange; k++)
                    {
                        int index = rowIndex + k;
                        // The unsigned cast rejects negative indices and those past the end in one
                        // test.
                        if ((uint)index < (uint)dataLength)
                        {
                            // Without lift, only vertices above the base height are considered, so
                            // lower ground is left as it is.
                            if (lift || heightData[index] > baseHeight)
                            {
                                // Vertices are stored at unit length and scaled by realRadius to
                                // get positions in world units.
                                point.x = vertices[index].x * realRadius;
                                point.y = vertices[index].y * realRadius;
                                point.z = vertices[index].z * realRadius;
                                offset.x = point.x - pos.x;
                                offset.y = point.y - pos.y;
                                offset.z = point.z - pos.z;
                                // The squared-distance test against range is what really limits
                                // the area; the index windows only bound the search.
                                if (offset.x * offset.x + offset.y * offset.y + offset.z * offset.z < rangeSqr)
                                {
                                    // With autoRefresh, each vertex is handled once per call.
                                    // Without it, a vertex can be revisited until it reaches the
                                    // full level 3, so several calls in a batch can add up.
                                    if ((autoRefresh && !this.tmp_levelChanges.ContainsKey(index)) || (!autoRefresh && (!this.tmp_levelChanges.ContainsKey(index) || this.tmp_levelChanges[index] < 3)))
                                    {
                                        // Moves the vertex into the box's local frame so
                                        // bound.Contains and ClosestPoint work on an axis-aligned
                                        // box.
                                        point = invRot * (point - pos);
                                        if (bound.Contains(point))
                                        {
                                            // Vertices inside the box get the full level 3.
                                            this.tmp_levelChanges[index] = 3;
                                        }
                                        else
                                        {
                                            float dist = Vector3.Distance(bound.ClosestPoint(point), point);
                                            // Level fades from 3 at distance fade1 to 0 at fade0.
                                            // Example with fade0 6 and fade1 1: distance 3.5 gives
                                            // 2.5 / 5 * 3 + 0.5 = 2.0, level 2; distance 0 gives
                                            // 4.1, clamped to 3.
                                            int level = (int)((fade0 - dist) / (fade0 - fade1) * (float)3 + 0.5f);
                                            if (level < 0)
                                            {
                                                level = 0;
                                            }
                                            else if (level > 3)
                                            {
                                                level = 3;
                                            }
                                            int modLevel = this.planet.data.GetModLevel(index);
                                            int levelDiff = level - modLevel;
                                            // A vertex is only ever raised: a computed level at or
                                            // below its current mod level leaves it unchanged.
                                            if (level >= modLevel && levelDiff != 0)
                                            {
                                                // In a batch, a vertex already present gets the new
                                                // level added to its stored value rather than
                                                // replacing it.
                                                if (autoRefresh || !this.tmp_levelChanges.ContainsKey(index))
                                                {
                                                    this.tmp_levelChanges[index] = level;
                                                }
                                                else
                                                {
                                                    this.tmp_levelChanges[index] += level;
                                                }
                                                float height = (float)heightData[index] * 0.01f;
                                                float heightGap = realRadius + 0.2f - height;
                                                // Sand is a third of the level step times the gap to
                                                // 0.2 above the radius, in hundredths. Example:
                                                // realRadius 200, stored height 20620 (206.2) and a
                                                // step of 3 give a gap of about -6, amount -600, so
                                                // sandChange rises by 600.
                                                float amount = 100f * (float)levelDiff * heightGap * 0.333333343f;
                                                sandChange += -Mathf.FloorToInt(amount);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if (autoRefresh)
        {
            bool levelized = this.planet.levelized;
            // planeLevel counts steps of 1.3333 units above the radius plus 0.2. Example: |pos|
            // 201.533 with realRadius 200 gives 1; planeHeight is then 133 + 20020 - 60 = 20093.
            int planeLevel = Mathf.RoundToInt((pos.magnitude - 0.2f - this.planet.realRadius) / 1.33333337f);
            int planeHeight = planeLevel * 133 + (int)baseHeight - 60;
            foreach (KeyValuePair<int, int> keyValuePair in this.tmp_levelChanges)
            {
                if (keyValuePair.Value > 0)
                {
                    if (levelized)
                    {
                        // On levelized planets only vertices at or above the plane height are
                        // raised; those below are left as they are.
                        if (heightData[keyValuePair.Key] >= planeHeight)
                        {
                            if (this.planet.data.GetModLevel(keyValuePair.Key) < 3)
                            {
                                // The vertex's mod plane is set to the build's plane level while
                                // its mod level is still below 3.
                                this.planet.data.SetModPlane(keyValuePair.Key, planeLevel);
                            }
                            this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                    else
                    {
                        this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            // As in EndFlattenTerrain, the heightmap is re-rendered only while running and only if
            // meshes changed.
            bool meshesDirty = this.planet.UpdateDirtyMeshes();
            if (GameMain.isRunning && meshesDirty)
            {
                this.RenderLocalPlanetHeightmap();
            }
        }
        PlanetPhysics physics = this.planet.physics;
        // The box grows 1.5 units per axis before vegetation and vein handling, so objects near
        // the edge are also cleared.
        Vector3 enlargedExtents = bound.extents + new Vector3(1.5f, 1.5f, 1.5f);
        bound.extents = enlargedExtents;
        NearColliderLogic nearColliderLogic = physics.nearColliderLogic;
        if (this.tmp_ids == null)
        {
            this.tmp_ids = new int[1024];
        }
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        Bounds vegeBound = removeVegeBound;
        point = vegeBound.extents;
        // A removeVegeBound with all three extents at 0 is treated as unset and replaced by the
        // enlarged box.
        if (point.x == 0f)
        {
            point = vegeBound.extents;
            if (point.y == 0f)
            {
                point = vegeBound.extents;
                if (point.z == 0f)
                {
                    removeVegeBound = bound;
                }
            }
        }
        // Vegetation is searched within the original half-diagonal plus fade0; the 1.5 enlargement
        // does not widen this radius.
        int vegeCount = nearColliderLogic.GetVegetablesInAreaNonAlloc(pos, extentsLength + fade0, this.tmp_ids);
        for (int l = 0; l < vegeCount; l++)
        {
            int vegeId = this.tmp_ids[l];
            point = (this.vegePool[vegeId]).pos;
            point = invRot * (point - pos);
            // Vegetation inside the removal box whose protoId is below 9999 is removed; all other
            // vegetation found is re-seated on the new surface.
            if (removeVegeBound.Contains(point) && this.vegePool[vegeId].protoId < 9999)
            {
                // Mining effects and audio play only when requested and the game has ticked at
                // least once.
                if (emitEffects && GameMain.gameTick > 0L)
                {
                    VegeProto vegeProto = LDB.veges.Select((int)this.vegePool[vegeId].protoId);
                    if (vegeProto != null)
                    {
                        VFEffectEmitter.Emit(vegeProto.MiningEffect, this.vegePool[vegeId].pos, this.vegePool[vegeId].rot);
                        VFAudio.Create(vegeProto.MiningAudio, (Transform)null, this.vegePool[vegeId].pos, true, 1, -1, -1L);
                    }
                }
                this.RemoveVegeWithComponents(vegeId);
            }
            else
            {
                // Re-seats the plant 0.03 units below the modified surface along its radial
                // direction.
                float vegeHeight = this.planet.data.QueryModifiedHeight(this.vegePool[vegeId].pos) - 0.03f;
                (this.vegePool[vegeId]).pos = (this.vegePool[vegeId]).pos.normalized * vegeHeight;
                GameMain.gpuiManager.AlterModel((int)(this.vegePool[vegeId]).modelIndex, this.vegePool[vegeId].modelId, vegeId, this.vegePool[vegeId].pos, this.vegePool[vegeId].rot, false);
            }
        }
        // The vein query overwrites tmp_ids, which is safe because the vegetation loop has
        // finished with them.
        int veinCount = nearColliderLogic.GetVeinsInAreaNonAlloc(pos, extentsLength + fade0, this.tmp_ids);
        bool veinRemoved = false;
        for (int m = 0; m < veinCount; m++)
        {
            int veinId = this.tmp_ids[m];
            point = (this.veinPool[veinId]).pos;
            // Removal uses the enlarged box and happens only when removeVein is set.
            if (removeVein && bound.Contains(invRot * (point - pos)))
            {
                this.RemoveVeinWithComponents(veinId);
                veinRemoved = true;
            }
            else if (point.magnitude > this.planet.realRadius)
            {
                // Veins above the radius are re-seated 0.13 units below the modified surface.
                float veinHeight = this.planet.data.QueryModifiedHeight(point) - 0.13f;
                (this.veinPool[veinId]).pos = point.normalized * veinHeight;
                // A fresh random rotation is used only if the vein actually moved; otherwise only
                // its position is updated.
                Quaternion veinRot = Maths.SphericalRotation(this.veinPool[veinId].pos, Random.value * 360f);
                // Movement counts when the vein shifted more than 0.1 units, a squared length of
                // 0.01.
                if ((point - this.veinPool[veinId].pos).sqrMagnitude > 0.01)
                {
                    GameMain.gpuiManager.AlterModel((int)(this.veinPool[veinId]).modelIndex, this.veinPool[veinId].modelId, veinId, this.veinPool[veinId].pos, veinRot, false);
                }
                else
                {
                    GameMain.gpuiManager.AlterModel((int)(this.veinPool[veinId]).modelIndex, this.veinPool[veinId].modelId, veinId, this.veinPool[veinId].pos, false);
                }
                int colliderIndex = (this.veinPool[veinId]).colliderId;
                int chunkIndex = colliderIndex >> 20;
                // colliderId packs the chunk index in the bits above 20 and the collider index in
                // the low 20 bits.
                colliderIndex &= 1048575;
                (physics.colChunks[chunkIndex].colliderPool[colliderIndex]).pos = this.veinPool[veinId].pos + this.veinPool[veinId].pos.normalized * 0.4f;
                // The collider sits 0.4 units above the vein, and the physics is flagged so the
                // change is picked up.
                physics.SetPlanetPhysicsColliderDirty();
            }
        }
        // Vein groups are recalculated once after all removals rather than once per vein.
        if (veinRemoved)
        {
            this.RecalculateAllVeinGroups();
        }
        // A batch (autoRefresh off) keeps its entries for EndFlattenTerrain, which applies them
        // and syncs GPU buffers.
        if (autoRefresh)
        {
            this.tmp_levelChanges.Clear();
        }
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        if (autoRefresh)
        {
            GameMain.gpuiManager.SyncAllGPUBuffer();
        }
        // In a batch the sand counts only the levels computed in this call, not those stored by
        // earlier calls.
        return sandChange;
    }

    /// <summary>
    /// Same terrain levelling as FlattenTerrain, always applied at once with the build's plane
    /// level. It differs by counting no sand, rendering no heightmap, updating no GPU models, and
    /// finding vegetation and veins by scanning their pools with a spatial hash mask instead of a
    /// collider query.
    /// </summary>
    public void FlattenTerrainOffline(Vector3 pos, Quaternion rot, Bounds bound, float fade0 = 6f, float fade1 = 1f, bool removeVein = false, bool lift = false)
    {
        if (this.tmp_levelChanges == null)
        {
            this.tmp_levelChanges = new Dictionary<int, int>();
        }
        // Always starts empty, so no batch can be built with this method.
        this.tmp_levelChanges.Clear();
        bound.extents = new Vector3(bound.extents.x, bound.extents.y + 0.5f, bound.extents.z);
        Quaternion invRot = rot;
        invRot.w = -invRot.w;
        Quaternion sphericalRot = Maths.SphericalRotation(pos, 22.5f);
        float realRadius = this.planet.realRadius;
        float extentsLength = bound.extents.magnitude;
        float range = extentsLength + fade0;
        float rangeSqr = range * range;
        float gridSize = realRadius * 3.14159274F / (this.planet.precision * 2f);
        int gridRange = Mathf.CeilToInt(range * 1.414f / gridSize * 1.5f + 0.5f);
        Vector3[] samplePoints = new Vector3[]
        {
            pos,
            pos + sphericalRot * (new Vector3(0f, 0f, 1.414f) * range),
            pos + sphericalRot * (new Vector3(0f, 0f, -1.414f) * range),
            pos + sphericalRot * (new Vector3(1.414f, 0f, 0f) * range),
            pos + sphericalRot * (new Vector3(-1.414f, 0f, 0f) * range),
            pos + sphericalRot * (new Vector3(1f, 0f, 1f) * range),
            pos + sphericalRot * (new Vector3(-1f, 0f, -1f) * range),
            pos + sphericalRot * (new Vector3(1f, 0f, -1f) * range),
            pos + sphericalRot * (new Vector3(-1f, 0f, 1f) * range)
        };
        int stride = this.planet.data.stride;
        int dataLength = this.planet.data.dataLength;
        Vector3 point;
        Vector3 offset;
        Vector3[] vertices = this.planet.data.vertices;
        ushort[] heightData = this.planet.data.heightData;
        short baseHeight = (short)(this.planet.realRadius * 100f + 20f);
        foreach (Vector3 samplePoint in samplePoints)
        {
            int centerIndex = this.planet.data.QueryIndex(samplePoint);
            for (int j = -gridRange; j <= gridRange; j++)
            {
                int rowIndex = centerIndex + j * stride;
                if (rowIndex >= 0 && rowIndex < dataLength)
                {
                    for (int k = -gridRange; k <= gridRange; k++)
                    {
                        int index = rowIndex + k;
                        if ((uint)index < (uint)dataLength)
                        {
                            if (lift || heightData[index] > baseHeight)
                            {
                                point.x = vertices[index].x * realRadius;
                                point.y = vertices[index].y * realRadius;
                                point.z = vertices[index].z * realRadius;
                                offset.x = point.x - pos.x;
                                offset.y = point.y - pos.y;
                                offset.z = point.z - pos.z;
                                // Like FlattenTerrain's batch mode, a vertex is revisited until it
                                // reaches level 3, and levels add up when it appears under several
                                // sample points.
                                if (offset.x * offset.x + offset.y * offset.y + offset.z * offset.z < rangeSqr && (!this.tmp_levelChanges.ContainsKey(index) || this.tmp_levelChanges[index] < 3))
                                {
                                    point = invRot * (point - pos);
                                    if (bound.Contains(point))
                                    {
                                        this.tmp_levelChanges[index] = 3;
                                    }
                                    else
                                    {
                                        float dist = Vector3.Distance(bound.ClosestPoint(point), point);
                                        int level = (int)((fade0 - dist) / (fade0 - fade1) * (float)3 + 0.5f);
                                        if (level < 0)
                                        {
                                            level = 0;
                                        }
                                        else if (level > 3)
                                        {
                                            level = 3;
                                        }
                                        int modLevel = this.planet.data.GetModLevel(index);
                                        int levelDiff = level - modLevel;
                                        if (level >= modLevel && levelDiff != 0)
                                        {
                                            // A vertex already stored gets the new level added to
                                            // its value.
                                            if (!this.tmp_levelChanges.ContainsKey(index))
                                            {
                                                this.tmp_levelChanges[index] = level;
                                            }
                                            else
                                            {
                                                this.tmp_levelChanges[index] += level;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Changes are applied as in FlattenTerrain with autoRefresh on, including setting the mod
        // plane to planeLevel.
        bool levelized = this.planet.levelized;
        int planeLevel = Mathf.RoundToInt((pos.magnitude - 0.2f - this.planet.realRadius) / 1.33333337f);
        int planeHeight = planeLevel * 133 + (int)baseHeight - 60;
        foreach (KeyValuePair<int, int> keyValuePair in this.tmp_levelChanges)
        {
            if (keyValuePair.Value > 0)
            {
                if (levelized)
                {
                    if (heightData[keyValuePair.Key] >= planeHeight)
                    {
                        if (this.planet.data.GetModLevel(keyValuePair.Key) < 3)
                        {
                            this.planet.data.SetModPlane(keyValuePair.Key, planeLevel);
                        }
                        this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                    }
                }
                else
                {
                    this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }
        // Meshes are updated but nothing is rendered and no GPU buffers are synced.
        this.planet.UpdateDirtyMeshes();
        Vector3 enlargedExtents = bound.extents + new Vector3(1.5f, 1.5f, 1.5f);
        bound.extents = enlargedExtents;
        if (this.tmp_ids == null)
        {
            this.tmp_ids = new int[1024];
        }
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        // Builds a spatial hash mask around pos; only pool entries whose hash passes it are
        // examined.
        uint hashMask = SimpleHash.GenerateHashMask(pos.x, pos.y, pos.z, 1);
        int count = 0;
        // Live vegetation slots run from 1 to vegeCursor; a slot whose id differs from its index
        // is empty.
        for (int l = 1; l < this.vegeCursor; l++)
        {
            if (this.vegePool[l].id == l && this.vegePool[l].hash.MaskPass(hashMask))
            {
                this.tmp_ids[count++] = l;
            }
        }
        for (int m = 0; m < count; m++)
        {
            int vegeId = this.tmp_ids[m];
            point = this.vegePool[vegeId].pos;
            point = invRot * (point - pos);
            // Unlike FlattenTerrain, the enlarged box is always the removal box, and no effects or
            // audio are played.
            if (bound.Contains(point) && this.vegePool[vegeId].protoId < 9999)
            {
                this.RemoveVegeWithComponents(vegeId);
            }
            else
            {
                // Re-seats the plant 0.03 units below the modified surface; no model is updated.
                float vegeHeight = this.planet.data.QueryModifiedHeight(this.vegePool[vegeId].pos) - 0.03f;
                (this.vegePool[vegeId]).pos = (this.vegePool[vegeId]).pos.normalized * vegeHeight;
            }
        }
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        count = 0;
        for (int n = 1; n < this.veinCursor; n++)
        {
            if (this.veinPool[n].id == n)
            {
                uint veinMask = SimpleHash.GenerateHashMask(this.veinPool[n].pos.x, this.veinPool[n].pos.y, this.veinPool[n].pos.z, 1);
                // A vein passes when every bit of its own mask is also set in the search mask.
                if ((hashMask & veinMask) == veinMask)
                {
                    this.tmp_ids[count++] = n;
                }
            }
        }
        bool veinRemoved = false;
        for (int i = 0; i < count; i++)
        {
            int veinId = this.tmp_ids[i];
            point = this.veinPool[veinId].pos;
            // Removed veins get no model or collider work; surviving veins above the radius are
            // moved 0.13 units below the modified surface without touching models or colliders.
            if (removeVein && bound.Contains(invRot * (point - pos)))
            {
                this.RemoveVeinWithComponents(veinId);
                veinRemoved = true;
            }
            else if (point.magnitude > this.planet.realRadius)
            {
                (this.veinPool[veinId]).pos = point.normalized * (this.planet.data.QueryModifiedHeight(point) - 0.13f);
            }
        }
        // Vein groups are recalculated once after all removals.
        if (veinRemoved)
        {
            this.RecalculateAllVeinGroups();
        }
    }
}
