/*
 * Finds what a ray from the screen cursor and a ray along the player's sailing velocity hit in
 * space, and keeps a small set of pooled Unity colliders posed around the enemies the sail ray
 * meets. GameTick casts the cursor ray. PostGameTick then marks every held collider not live,
 * casts the sail ray, activates colliders on each enemy that ray hit, returns the untouched ones
 * to ColliderPoolLF and re-poses the survivors from the current astro poses. Both casts go through
 * RaycastAllColliders, which culls astros by bounding spheres, tests the collider chunks of the
 * astros it kept, then tests enemy formations, units, relays and tinders. It writes sorted,
 * de-duplicated hits into the shared customCastAll buffer, which each caller copies out and
 * clears. Init must run before any tick, and Free releases what Init built.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using rail;

public class SpaceColliderLogic
{
    /// <summary>
    /// Set only by Init. Its model supplies the astro pose arrays, its physics the collider chunks
    /// and collider data, and its enemy pool and hive tables the enemy data that the casts read.
    /// </summary>
    public SpaceSector sector
    {
        get;
        private set;
    }

    /// <summary>
    /// Binds the sector and allocates fixed buffers: room for 768 distinct active physics-block
    /// hashes per cast, and 512 hits in each of the cursor, sail and scratch hit buffers. The
    /// static mesh arrays take the references RaycastLogic holds at this moment, so a later
    /// reassignment there is not seen here.
    /// </summary>
    public void Init(SpaceSector _sector)
    {
        MCLs = RaycastLogic.MCLs;
        PCLs = RaycastLogic.PCLs;
        this.gameData = _sector.gameData;
        this.sector = _sector;
        // This shares the array object the physics holds, so chunks written into its slots later
        // are seen by the casts without copying.
        this.colChunks = this.sector.physics.colChunks;
        this.activeColHashes = new int[768];
        this.activeColHashCount = 0;
        this.colliderObjs = new Dictionary<int, ColliderObjectLF>();
        this.cursorCastAll = new RaycastData[512];
        this.cursorCastAllCount = 0;
        this.sailCastAll = new RaycastData[512];
        this.sailCastAllCount = 0;
        this.customCastAll = new RaycastData[512];
        this.customCastAllCount = 0;
        // The dummy is never moved, so its transform stays at the world origin with identity
        // rotation and unit scale. The build-box mesh stage in RaycastAllColliders depends on
        // this: Collider.Raycast works in world space, so a ray given in an object's own frame,
        // cast against this untransformed collider, returns hits in that same frame.
        GameObject mcl_dummy_go = new GameObject("Space MCL Dummy");
        mcl_dummy_go.transform.parent = null;
        mcl_dummy_go.transform.SetSiblingIndex(6);
        mcl_dummy_go.transform.localPosition = Vector3.zero;
        mcl_dummy_go.transform.localRotation = Quaternion.identity;
        mcl_dummy_go.transform.localScale = Vector3.one;
        mcl_dummy_go.layer = 28;
        this.mclDummy = mcl_dummy_go.AddComponent<MeshCollider>();
        this.mclDummy.isTrigger = false;
        this.mclDummy.enabled = true;
    }

    /// <summary>
    /// Undoes Init. Every collider object is first marked not live and then swept, which returns
    /// each held collider to ColliderPoolLF before the dictionary is dropped. Afterwards the
    /// buffers are null, so no tick or cast may run until Init is called again.
    /// </summary>
    public void Free()
    {
        // The colliders held go back to the pool, which outlives the game's physics.
        this.RefreshCollidersLive();
        this.DeleteDeadColliders();
        this.activeColHashes = null;
        this.activeColHashCount = 0;
        this.colliderObjs.Clear();
        this.colliderObjs = null;
        this.cursorCastAll = null;
        this.cursorCastAllCount = 0;
        this.sailCastAll = null;
        this.sailCastAllCount = 0;
        this.customCastAll = null;
        this.customCastAllCount = 0;
        // Free resets the hive index to 0, while a cast resets it to -1 as its no-hit value.
        this.castEnemyhiveIndex = 0;
        this.castEnemyFormId = 0;
        this.castEnemyPortId = 0;

        // The dummy collider lives on a scene GameObject created in Init, so that object is
        // destroyed, which removes the MeshCollider with it.
        if (this.mclDummy != null)
        {
            GameObject.Destroy(this.mclDummy.gameObject);
            this.mclDummy = null;
        }
    }

    /// <summary>
    /// First half of a mark-and-sweep: live is cleared on every held collider object, so any object
    /// not touched again before DeleteDeadColliders runs is released.
    /// </summary>
    private void RefreshCollidersLive()
    {
        foreach (KeyValuePair<int, ColliderObjectLF> obj in this.colliderObjs)
        {
            obj.Value.live = false;
        }
    }

    /// <summary>
    /// Second half of the sweep. Keys are gathered into _delList first because a Dictionary cannot
    /// be modified while it is being enumerated. Each dead entry's collider goes back to
    /// ColliderPoolLF, and its references are nulled before the entry is removed, so the pooled
    /// collider is no longer reachable from the removed object.
    /// </summary>
    private void DeleteDeadColliders()
    {
        this._delList.Clear();
        foreach (KeyValuePair<int, ColliderObjectLF> obj in this.colliderObjs)
        {
            if (!obj.Value.live)
            {
                this._delList.Add(obj.Key);
            }
        }
        foreach (int id in _delList)
        {
            ColliderPoolLF.PutCollider(this.colliderObjs[id].collider);
            this.colliderObjs[id].collider = null;
            this.colliderObjs[id].colliderTrans = null;
            this.colliderObjs.Remove(id);
        }
        this._delList.Clear();
    }

    /// <summary>
    /// Places each held collider in the frame the astro poses are expressed in. The stored local
    /// position is rotated by the owning astro's rotation and offset by its position, and the
    /// stored local rotation is applied after the astro's rotation. PostGameTick calls this after
    /// DeleteDeadColliders, so released entries are already gone.
    /// </summary>
    private void UpdateCollidersPose()
    {
        AstroPoseR[] nearbyPoses = this.sector.model.astroArr;
        AstroPoseR[] galaxyPoses = this.sector.model.galaxyAstroArr;
        foreach (KeyValuePair<int, ColliderObjectLF> obj in this.colliderObjs)
        {
            ColliderObjectLF colObj = obj.Value;
            if (colObj != null)
            {
                AstroPoseR pose;
                // The astroId range selects the pose table. Ids above 1000000 index astroArr by
                // their offset, so 1000003 reads astroArr[3]. Ids from 1 to 25599 index
                // galaxyAstroArr directly, so 300 reads galaxyAstroArr[300]. Any other id falls
                // back to a default pose.
                if (colObj.astroId > 1000000)
                {
                    pose = nearbyPoses[colObj.astroId - 1000000];
                }
                else if (colObj.astroId > 0 && colObj.astroId < 25600)
                {
                    pose = galaxyPoses[colObj.astroId];
                }
                else
                {
                    pose = default(AstroPoseR);
                }
                colObj.colliderTrans.localPosition = Maths.QRotate(pose.rrot, (Vector3)colObj.lpos) + pose.rpos;
                colObj.colliderTrans.localRotation = pose.rrot * colObj.lrot;
            }
        }
    }

    /// <summary>
    /// Linear scan over the held collider objects, matching the Unity Collider by reference. It
    /// returns the stored id of the first match, or 0 when the collider is not held, so 0 doubles
    /// as "not found". The cost grows with the number of held colliders.
    /// </summary>
    public int FindColliderId(Collider cc)
    {
        foreach (KeyValuePair<int, ColliderObjectLF> obj in this.colliderObjs)
        {
            if (obj.Value.collider == cc)
            {
                return obj.Value.id;
            }
        }
        return 0;
    }

    /// <summary>
    /// Adds the physics-block hash of astroId to the active list unless it is already there, so
    /// each block is scanned once per cast even when several astros map to the same block. The list
    /// is reset only at the start of RaycastAllColliders and has the 768 slots allocated in Init.
    /// </summary>
    private void MarkActivePos(int astroId)
    {
        int hash = SectorPhysics.HashPhysBlock(astroId);
        for (int i = 0; i < this.activeColHashCount; i++)
        {
            if (this.activeColHashes[i] == hash)
            {
                return;
            }
        }
        this.activeColHashes[this.activeColHashCount++] = hash;
    }

    /// <summary>
    /// Runs the cursor cast during the tick, so cursorCastAll holds this tick's hits once it
    /// returns.
    /// </summary>
    public void GameTick()
    {
        this.RaycastAllByCursorRay();
    }

    /// <summary>
    /// The order matters. All colliders are marked dead, the sail cast marks the ones it still
    /// reaches, the rest are released, and only then are the survivors posed, so newly activated
    /// colliders are placed in the same tick and no released entry is posed.
    /// </summary>
    public void PostGameTick()
    {
        this.RefreshCollidersLive();
        this.ActiveCollidersBySailRay();
        this.DeleteDeadColliders();
        this.UpdateCollidersPose();
    }

    /// <summary>
    /// Keeps customCastAll sorted by hit distance, nearest first, with at most one entry per object
    /// type and id pair. The first customCastAllCount entries are valid.
    /// </summary>
    private void InsertRaycast(EObjectType objType, int objId, RCHCPU rch)
    {
        float dist = rch.dist;
        // An object already in the list keeps a single entry. Its hit is replaced only when the
        // new distance is smaller, and the entry then slides toward the front. Example: distances
        // [5, 9, 14] and the third object re-hit at 6. With m starting at 2, slot 1 (9 > 6) is
        // shifted up, and at m = 1 the check stops on 5, giving [5, 6, 9]. A farther repeat hit is
        // ignored.
        for (int i = 0; i < this.customCastAllCount; i++)
        {
            if (this.customCastAll[i].objType == objType && this.customCastAll[i].objId == objId)
            {
                if (dist < this.customCastAll[i].rch.dist)
                {
                    RaycastData moved = this.customCastAll[i];
                    moved.rch = rch;
                    int m = i;
                    while (m > 0 && this.customCastAll[m - 1].rch.dist > dist)
                    {
                        this.customCastAll[m] = this.customCastAll[m - 1];
                        m--;
                    }
                    this.customCastAll[m] = moved;
                }
                return;
            }
        }
        // A new object is inserted in distance order. Example: [5, 9, 14] and a new hit at 10. The
        // scan stops at j = 2, Array.Copy shifts 14 to slot 3, and 10 goes in slot 2. When the
        // buffer already holds 512 entries, the new hit is dropped even if it is nearer.
        if (this.customCastAllCount < 512)
        {
            RaycastData data = default(RaycastData);
            data.objType = objType;
            data.objId = objId;
            data.rch = rch;
            int j = 0;
            while (j < this.customCastAllCount)
            {
                if (this.customCastAll[j].rch.dist > dist)
                {
                    Array.Copy(this.customCastAll, j, this.customCastAll, j + 1, this.customCastAllCount - j);
                    break;
                }
                j++;
            }
            this.customCastAll[j] = data;
            this.customCastAllCount++;
        }
    }

    /// <summary>
    /// Casts relative_ray, given in the frame the astro poses use, and leaves distance-sorted hits
    /// in customCastAll. ray_area thickens the ray by inflating every sphere, capsule and box by
    /// that amount. cast_physics chooses between the full shape pass and the build-box-only pass.
    /// distance is a local copy that shrinks when a body surface is hit, so colliders and enemies
    /// beyond that surface are not reported.
    /// </summary>
    public void RaycastAllColliders(Ray relative_ray, float distance, float ray_area, bool cast_physics)
    {
        // Because these are reset first, a cast that hits no body leaves castPlanetAstroId at 0
        // and starts with no active blocks.
        this.activeColHashCount = 0;
        this.castPlanetAstroId = 0;
        RCHCPU rch;

        AstroPoseR[] nearbyPoses = this.sector.model.astroArr;
        AstroPoseR[] galaxyPoses = this.sector.model.galaxyAstroArr;

        int nearAstrosCursor = this.sector.astroCursor;
        int starCount = this.gameData.galaxy.starCount;
        // The map is rebuilt for every cast. It holds relative_ray expressed in each culled
        // astro's local frame: the origin's offset from the astro and the direction are both
        // inverse-rotated by the astro's rotation.
        this.astroLocalRays.Clear();
        // Nearby astros occupy astroArr[1] up to sector.astroCursor - 1, and their ids are offset
        // by 1000000, matching UpdateCollidersPose. Poses with radius 1 or less are skipped. The
        // culling sphere widens both the reach and the radius by ray_area.
        for (int i = 1; i < nearAstrosCursor; i++)
        {
            if (nearbyPoses[i].radius > 1f && Phys.RayCastSphere(relative_ray.origin, relative_ray.direction, distance + ray_area, nearbyPoses[i].rpos, nearbyPoses[i].radius + ray_area))
            {
                int astroId = i + 1000000;
                this.MarkActivePos(astroId);
                Ray astroLocalRay = new Ray(Maths.QInvRotate(nearbyPoses[i].rrot, relative_ray.origin - nearbyPoses[i].rpos), Quaternion.Inverse(nearbyPoses[i].rrot) * relative_ray.direction);
                this.astroLocalRays[astroId] = astroLocalRay;
            }
        }
        // Each star k owns galaxyAstroArr slots k*100 to k*100+99, so star 3 covers 300 to 399.
        // The star is first culled with a fixed sphere of radius 3600000 around its position, and
        // only if the ray passes that sphere are its slots examined.
        for (int k = 1; k <= starCount; k++)
        {
            int astroId = k * 100;
            if (galaxyPoses[astroId].radius > 1f && Phys.RayCastSphere(relative_ray.origin, relative_ray.direction, distance, galaxyPoses[astroId].rpos, 3600000f))
            {
                MarkActivePos(astroId);
                Ray astroLocalRay = new Ray(Maths.QInvRotate(galaxyPoses[astroId].rrot, relative_ray.origin - galaxyPoses[astroId].rpos), Quaternion.Inverse(galaxyPoses[astroId].rrot) * relative_ray.direction);
                this.astroLocalRays[astroId] = astroLocalRay;

                // The star's slots are walked in order, stopping at the first with radius below 1,
                // so occupied slots must be contiguous from the star slot. Each slot is first
                // tested with its radius plus 1000. The star slot itself was already marked and
                // stored above, so only the other slots are added here.
                for (int l = astroId; l <= astroId + 99; l++)
                {
                    if (galaxyPoses[l].radius < 1f) break;

                    if (Phys.RayCastSphere(relative_ray.origin, relative_ray.direction, distance, galaxyPoses[l].rpos, 1000f + galaxyPoses[l].radius))
                    {
                        if (l != astroId)
                        {
                            MarkActivePos(l);
                            Ray orbiterLocalRay = new Ray(Maths.QInvRotate(galaxyPoses[l].rrot, relative_ray.origin - galaxyPoses[l].rpos), Quaternion.Inverse(galaxyPoses[l].rrot) * relative_ray.direction);
                            this.astroLocalRays[l] = orbiterLocalRay;
                        }
                        // An exact hit on a body surface shortens distance, so every later body,
                        // collider and enemy test in this cast is limited to the nearest surface
                        // found so far. castPlanetAstroId holds the last slot whose exact test
                        // hit.
                        if (Phys.RayCastSphere(relative_ray.origin, relative_ray.direction, distance, galaxyPoses[l].rpos, galaxyPoses[l].radius, out rch))
                        {
                            if (rch.dist < distance)
                            {
                                distance = rch.dist;
                            }
                            this.castPlanetAstroId = l;
                        }
                    }
                }
            }
        }
        // The scratch buffer is emptied before collecting so nothing from the previous caller
        // mixes in. Each caller copies the sorted hits out afterwards.
        this.customCastAllCount = 0;
        Array.Clear(this.customCastAll, 0, 512);
        if (this.activeColHashCount > 0)
        {
            // Each active hash indexes colChunks directly. The astro that PossibleAstroIdByHash
            // gives for the hash supplies a default local ray. A collider in the chunk with a
            // different astroId looks up its own ray, and colliders whose astro was not culled
            // into astroLocalRays are skipped.
            for (int j = 0; j < this.activeColHashCount; j++)
            {
                int hash = this.activeColHashes[j];
                if (hash < 0 || hash >= colChunks.Length)
                {
                    Debug.LogError("Hash 超出范围，hash = " + hash + " colChunks.Length = " + colChunks.Length + " activeColHashCount = " + activeColHashCount);
                }
                int astroId = SectorPhysics.PossibleAstroIdByHash(hash);
                Ray astroLocalRay = default(Ray);
                bool containsAstroId = this.astroLocalRays.ContainsKey(astroId);
                if (containsAstroId)
                {
                    astroLocalRay = this.astroLocalRays[astroId];
                }
                if (this.colChunks[hash] != null)
                {
                    ColliderDataLF[] colliderPool = this.colChunks[hash].colliderPool;
                    if (cast_physics)
                    {
                        // Pool slot 0 and slots at or past the chunk cursor are never read, and
                        // entries with idType 0 are skipped.
                        for (int k = 1; k < this.colChunks[hash].cursor; k++)
                        {
                            if (colliderPool[k].idType != 0)
                            {
                                Ray appAstroLocalRay;
                                if (colliderPool[k].astroId == astroId)
                                {
                                    if (!containsAstroId) continue;
                                    appAstroLocalRay = astroLocalRay;
                                }
                                else
                                {
                                    if (!this.astroLocalRays.ContainsKey(colliderPool[k].astroId)) continue;
                                    appAstroLocalRay = this.astroLocalRays[colliderPool[k].astroId];
                                }
                                // Boxes with the build flag get a two-stage test below. All other
                                // spheres, capsules and boxes are tested directly in the astro's
                                // local frame, with ray_area added to their size.
                                bool build_otv = colliderPool[k].isForBuild;
                                if (colliderPool[k].shape == EColliderShape.Sphere)
                                {
                                    if (Phys.RayCastSphere(appAstroLocalRay.origin, appAstroLocalRay.direction, distance, (Vector3)colliderPool[k].pos, colliderPool[k].radius + ray_area, out rch))
                                    {
                                        InsertRaycast(colliderPool[k].objType, colliderPool[k].objId, rch);
                                    }
                                }
                                else if (colliderPool[k].shape == EColliderShape.Capsule)
                                {
                                    // The capsule's segment runs from pos - ext to pos + ext, so
                                    // ext is half the segment as a vector. The radius is widened
                                    // by ray_area.
                                    if (Phys.RayCastCapsule(appAstroLocalRay.origin, appAstroLocalRay.direction, distance, (Vector3)colliderPool[k].pos - colliderPool[k].ext, (Vector3)colliderPool[k].pos + colliderPool[k].ext, colliderPool[k].radius + ray_area, out rch))
                                    {
                                        InsertRaycast(colliderPool[k].objType, colliderPool[k].objId, rch);
                                    }
                                }
                                else if (!build_otv && colliderPool[k].shape == EColliderShape.Box)
                                {
                                    // Each axis of ext is widened by ray_area, and q orients the
                                    // box, so the test is against an oriented box in the astro
                                    // frame.
                                    Vector3 ext = new Vector3(ray_area + colliderPool[k].ext.x, ray_area + colliderPool[k].ext.y, ray_area + colliderPool[k].ext.z);
                                    if (Phys.RayCastOBB(appAstroLocalRay.origin, appAstroLocalRay.direction, distance, ext, (Vector3)colliderPool[k].pos, colliderPool[k].q, out rch))
                                    {
                                        InsertRaycast(colliderPool[k].objType, colliderPool[k].objId, rch);
                                    }
                                }
                                else if (build_otv && colliderPool[k].shape == EColliderShape.Box)
                                {
                                    // Here the oriented box serves only as a broad phase. Passing
                                    // it leads to a mesh test, and the box hit itself is never
                                    // inserted.
                                    if (Phys.RayCastOBB(appAstroLocalRay.origin, appAstroLocalRay.direction, distance, new Vector3(ray_area + colliderPool[k].ext.x, ray_area + colliderPool[k].ext.y, ray_area + colliderPool[k].ext.z), (Vector3)colliderPool[k].pos, colliderPool[k].q, out rch))
                                    {
                                        int modelIndex = 0;
                                        Mesh mesh = null;
                                        int objId = colliderPool[k].objId;
                                        EObjectType objType = colliderPool[k].objType;
                                        Vector3 objAstroPos = Vector3.zero;
                                        Quaternion objAstroRot = Quaternion.identity;
                                        // Only enemies supply a model and a pose. For any other
                                        // object type, modelIndex stays 0 and the pose stays at
                                        // the origin with identity rotation.
                                        if (objType == EObjectType.Enemy)
                                        {
                                            modelIndex = this.sector.enemyPool[objId].modelIndex;
                                            objAstroPos = (Vector3)this.sector.enemyPool[objId].pos;
                                            objAstroRot = this.sector.enemyPool[objId].rot;
                                        }
                                        // An index past the end of MCLs, or a null mesh, skips the
                                        // mesh test, and the object gets no hit.
                                        if (modelIndex < MCLs.Length)
                                        {
                                            mesh = MCLs[modelIndex];
                                        }
                                        if (mesh != null)
                                        {
                                            RaycastHit rchit;
                                            // The ray moves from the astro frame into the object's
                                            // frame. mclDummy sits untransformed at the origin, so
                                            // its Raycast answers in that object frame, and the
                                            // point and normal are rotated and offset back into
                                            // the astro frame. A rigid transform of a unit-length
                                            // direction keeps lengths, so rchit.distance is stored
                                            // unchanged.
                                            Ray appAstroRelativeRay = new Ray(Maths.QInvRotate(objAstroRot, appAstroLocalRay.origin - objAstroPos), Quaternion.Inverse(objAstroRot) * appAstroLocalRay.direction);
                                            mclDummy.sharedMesh = mesh;
                                            if (mclDummy.Raycast(appAstroRelativeRay, out rchit, distance))
                                            {
                                                rch.point = Maths.QRotate(objAstroRot, rchit.point) + objAstroPos;
                                                rch.normal = Maths.QRotate(objAstroRot, rchit.normal);
                                                rch.dist = rchit.distance;
                                                InsertRaycast(objType, objId, rch);
                                            }
                                            // The shared mesh is cleared after each test, so the
                                            // dummy holds no mesh between casts and each build box
                                            // sets its own.
                                            mclDummy.sharedMesh = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without cast_physics, only build-flag boxes are considered, and only
                        // their oriented box is tested with no mesh step. The sail cast uses this
                        // coarser pass.
                        for (int k = 1; k < this.colChunks[hash].cursor; k++)
                        {   
                            if (colliderPool[k].idType != 0 && colliderPool[k].isForBuild && colliderPool[k].shape == EColliderShape.Box)
                            {
                                Ray appAstroLocalRay;
                                if (colliderPool[k].astroId == astroId)
                                {
                                    if (!containsAstroId) continue;
                                    appAstroLocalRay = astroLocalRay;
                                }
                                else
                                {
                                    if (!this.astroLocalRays.ContainsKey(colliderPool[k].astroId)) continue;
                                    appAstroLocalRay = this.astroLocalRays[colliderPool[k].astroId];
                                }
                                if (Phys.RayCastOBB(appAstroLocalRay.origin, appAstroLocalRay.direction, distance, new Vector3(ray_area + colliderPool[k].ext.x, ray_area + colliderPool[k].ext.y, ray_area + colliderPool[k].ext.z), (Vector3)colliderPool[k].pos, colliderPool[k].q, out rch))
                                {
                                    InsertRaycast(colliderPool[k].objType, colliderPool[k].objId, rch);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Enemies are tested with the distance left after any body hit, so those beyond the
        // nearest surface are skipped.
        RaycastAllEnemyUnitsAndForms(relative_ray, distance);
    }

    /// <summary>
    /// Tests enemies with an angular cone test instead of shape intersection. Formation ports of
    /// hives on nearby astros are sampled at a computed formation position, and a matching port is
    /// recorded in the castEnemy fields instead of being inserted as a hit. Units and relays of the
    /// local star's hives, and tinders of every star's hives, are inserted into customCastAll. With
    /// no local star, only tinders with astroId 0 are tested. Rays come from astroLocalRays, and
    /// missing ones are built and cached there.
    /// </summary>
    public void RaycastAllEnemyUnitsAndForms(Ray relative_ray, float distance)
    {
        // -1 means no formation port matched in this cast.
        this.castEnemyhiveIndex = -1;
        this.castEnemyFormId = 0;
        this.castEnemyPortId = 0;

        EnemyData[] enemyPool = this.sector.enemyPool;
        AstroPoseR[] nearbyPoses = this.sector.model.astroArr;
        AstroPoseR[] galaxyPoses = this.sector.model.galaxyAstroArr;
        VectorLF3 relativePos = GameMain.data.relativePos;
        Quaternion relativeRot = GameMain.data.relativeRot;
        long tick = GameMain.gameTick;

        float originX;
        float originY;
        float originZ;
        float directionX;
        float directionY;
        float directionZ;
        float dx, dy, dz;
        float dx2, dy2, dz2;

        float rayPointsDotSum;
        float rayDist = distance;

        // The squared reach is used for cheap rejection. For the cursor cast's 15000 it is
        // 225000000.
        float disToBase = distance * distance;
        double raycastDetectDistance;
        double cosine;

        Ray astroLocalRay;
        RCHCPU rch;

        // Only nearby astro ids, those above 1000000, can carry a hive here. The hive table is
        // indexed by the offset and must report the same astro id for the hive to be used.
        foreach (KeyValuePair<int, Ray> keyValuePair in this.astroLocalRays)
        {
            int astroId = keyValuePair.Key;
            if (astroId > 1000000)
            {
                int bid = astroId - 1000000;
                EnemyDFHiveSystem dfHiveSystem = this.sector.dfHivesByAstro[bid];
                if (dfHiveSystem != null && dfHiveSystem.hiveAstroId == astroId)
                {
                    // Formation positions are computed for (star seed + game tick) modulo 1512000,
                    // so each star's formation motion is shifted by its seed and its input repeats
                    // with that period.
                    long tickNoise = (dfHiveSystem.starData.seed + tick) % 1512000L;
                    if (this.astroLocalRays.ContainsKey(astroId))
                    {
                        astroLocalRay = this.astroLocalRays[astroId];
                    }
                    else
                    {
                        astroLocalRay = new Ray(Maths.QInvRotate(nearbyPoses[bid].rrot, relative_ray.origin - nearbyPoses[bid].rpos), Quaternion.Inverse(nearbyPoses[bid].rrot) * relative_ray.direction);
                        this.astroLocalRays[astroId] = astroLocalRay;
                    }

                    originX = astroLocalRay.origin.x;
                    originY = astroLocalRay.origin.y;
                    originZ = astroLocalRay.origin.z;
                    directionX = astroLocalRay.direction.x;
                    directionY = astroLocalRay.direction.y;
                    directionZ = astroLocalRay.direction.z;
                    // Formation i sets the scratch unit's protoId to 8113 - i and modelIndex to
                    // 285 - i, so formation 0 uses 8113 and 285 and formation 2 uses 8111 and 283.
                    // testEnemy is overwritten for every live port tested.
                    for (int i = 0; i < dfHiveSystem.forms.Length; i++)
                    {
                        EnemyFormation enemyFormation = dfHiveSystem.forms[i];
                        if (enemyFormation.unitCount > 0)
                        {
                            bool castformhit = false;
                            int j = 1;
                            for (; j <= enemyFormation.portCount; j++)
                            {
                                if (enemyFormation.units[j] == 1)//敌人存活
                                {
                                    this.testEnemy.protoId = (short)(8113 - i);
                                    this.testEnemy.modelIndex = (short)(285 - i);
                                    this.testEnemy.owner = (short)bid;
                                    this.testEnemy.port = (short)j;
                                    // Formation writes the port's position, rotation and velocity
                                    // into testEnemy from the hive's orbit radius and the shifted
                                    // tick. The position is then compared against the hive astro's
                                    // local ray.
                                    this.testEnemy.Formation((int)tickNoise, (float)dfHiveSystem.orbitRadius, ref this.testEnemy.pos, ref this.testEnemy.rot, ref this.testEnemy.vel);

                                    // Axis-by-axis early outs: a target whose offset along any
                                    // single axis already reaches distance is rejected before the
                                    // full squared length is formed.
                                    dx = (float)testEnemy.pos.x - originX;
                                    dx2 = dx * dx;
                                    if (dx2 >= disToBase) continue;

                                    dy = (float)testEnemy.pos.y - originY;
                                    dy2 = dy * dy;
                                    if (dy2 >= disToBase) continue;

                                    dz = (float)testEnemy.pos.z - originZ;
                                    dz2 = dz * dz;
                                    if (dz2 >= disToBase) continue;

                                    if (dx2 + dy2 + dz2 >= disToBase) continue;

                                    // roughRadius / distance approximates the target's angular
                                    // radius in radians. Its cosine is compared with the cosine of
                                    // the angle between the unit ray direction (the Ray
                                    // constructor normalizes it) and the target offset. Example: a
                                    // table radius of 10 becomes 12, and at 120 away the
                                    // half-angle is 0.1 with a cosine of about 0.995, so a target
                                    // within roughly 0.1 radians of the ray passes. A target
                                    // behind the origin gives a negative dot product and fails.
                                    float roughRadius = SkillSystem.RoughRadiusByModelIndex[(int)testEnemy.modelIndex] * 1.2f;
                                    raycastDetectDistance = System.Math.Sqrt(dx2 + dy2 + dz2);
                                    cosine = System.Math.Cos(roughRadius / raycastDetectDistance);

                                    rayPointsDotSum = dx * directionX + dy * directionY + dz * directionZ;

                                    // A matching port must also be nearer than rayDist, which then
                                    // shrinks to its distance. The break keeps the first matching
                                    // port of this formation, and j still holds that port number
                                    // because j is declared outside the loop.
                                    if ((rayPointsDotSum / raycastDetectDistance) > cosine && raycastDetectDistance < rayDist)
                                    {
                                        rayDist = (float)raycastDetectDistance;
                                        castformhit = true;
                                        break;
                                    }
                                }
                            }
                            // Later formations and hives overwrite these fields only with a port
                            // nearer than the current rayDist, so the fields end on the nearest of
                            // the recorded ports.
                            if (castformhit)
                            {
                                this.castEnemyhiveIndex = bid;
                                this.castEnemyFormId = i;
                                this.castEnemyPortId = j;
                            }
                        }
                    }
                }
            }
        }

        // With a local star, units and relays come only from that star's hives, walked through the
        // nextSibling chain that starts at dfHives[localStar.index].
        StarData localStar = gameData.localStar;
        if (localStar != null)
        {
            EnemyDFHiveSystem[] dFHivesByStar = this.sector.dfHives;
            for (EnemyDFHiveSystem system = dFHivesByStar[localStar.index]; 
                    system != null; 
                    system = system.nextSibling)
            {
                if (system.units.count > 0)
                {
                    EnemyUnitComponent[] buffer = system.units.buffer;
                    // Slots 1 up to the cursor are scanned. An entry whose id differs from its
                    // slot, or whose enemy record's id differs from enemyId, is skipped.
                    for (int i = system.units.cursor, j = 1; j < i; j++)
                    {
                        ref EnemyUnitComponent ptr = ref buffer[j];
                        if (ptr.id == j)
                        {
                            ref EnemyData ptr1 = ref enemyPool[ptr.enemyId];
                            if (ptr1.id == ptr.enemyId)
                            {
                                int astroId = ptr1.astroId;
                                // The ray frame follows the enemy's astro: nearby astros read
                                // astroArr at the offset, and others read galaxyAstroArr directly.
                                // A ray missing from astroLocalRays is built and cached, so later
                                // enemies on the same astro reuse it.
                                if (astroId > 1000000)
                                {
                                    if (this.astroLocalRays.ContainsKey(astroId))
                                    {
                                        astroLocalRay = this.astroLocalRays[astroId];
                                    }
                                    else
                                    {
                                        int localAstroId = astroId - 1000000;
                                        astroLocalRay = new Ray(Maths.QInvRotate(nearbyPoses[localAstroId].rrot, relative_ray.origin - nearbyPoses[localAstroId].rpos), Quaternion.Inverse(nearbyPoses[localAstroId].rrot) * relative_ray.direction);
                                        this.astroLocalRays[astroId] = astroLocalRay;
                                    }
                                    originX = astroLocalRay.origin.x;
                                    originY = astroLocalRay.origin.y;
                                    originZ = astroLocalRay.origin.z;
                                    directionX = astroLocalRay.direction.x;
                                    directionY = astroLocalRay.direction.y;
                                    directionZ = astroLocalRay.direction.z;
                                }
                                else
                                {
                                    if (this.astroLocalRays.ContainsKey(astroId))
                                    {
                                        astroLocalRay = this.astroLocalRays[astroId];
                                    }
                                    else
                                    {
                                        astroLocalRay = new Ray(Maths.QInvRotate(galaxyPoses[astroId].rrot, relative_ray.origin - galaxyPoses[astroId].rpos), Quaternion.Inverse(galaxyPoses[astroId].rrot) * relative_ray.direction);
                                        this.astroLocalRays[astroId] = astroLocalRay;
                                    }
                                    originX = astroLocalRay.origin.x;
                                    originY = astroLocalRay.origin.y;
                                    originZ = astroLocalRay.origin.z;
                                    directionX = astroLocalRay.direction.x;
                                    directionY = astroLocalRay.direction.y;
                                    directionZ = astroLocalRay.direction.z;
                                }
                                Vector3 enemyPos = ptr1.pos.ToVector3();
                                dx = enemyPos.x - originX;
                                dx2 = dx * dx;
                                if (dx2 >= disToBase) continue;

                                dy = enemyPos.y - originY;
                                dy2 = dy * dy;
                                if (dy2 >= disToBase) continue;

                                dz = enemyPos.z - originZ;
                                dz2 = dz * dz;
                                if (dz2 >= disToBase) continue;

                                if (dx2 + dy2 + dz2 >= disToBase) continue;

                                float roughRadius = SkillSystem.RoughRadiusByModelIndex[(int)ptr1.modelIndex] * 1.2f;
                                raycastDetectDistance = System.Math.Sqrt(dx2 + dy2 + dz2);
                                cosine = System.Math.Cos(roughRadius / raycastDetectDistance);

                                rayPointsDotSum = dx * directionX + dy * directionY + dz * directionZ;

                                // Units and relays skip the rayDist check used for formations.
                                // Every one inside the cone and within distance is inserted, and
                                // InsertRaycast puts them in order.
                                if ((rayPointsDotSum / raycastDetectDistance) > cosine)
                                {
                                    rch.point = enemyPos;
                                    // The hit point is the target's centre rather than a surface
                                    // point, and the normal is the unit vector from that centre
                                    // back toward the ray origin.
                                    rch.normal = (astroLocalRay.origin - enemyPos) / (float)raycastDetectDistance;
                                    rch.dist = (float)raycastDetectDistance;
                                    InsertRaycast(EObjectType.Enemy, ptr1.id, rch);
                                }
                            }
                        }
                    }
                }
                // Relay slots are checked for null as well as for an id mismatch. Otherwise relays
                // are tested exactly like units.
                if (system.relayCount > 0)
                {
                    DFRelayComponent[] buffer2 = system.relays.buffer;
                    for (int k = system.relays.cursor, j = 1; j < k; j++)
                    {
                        DFRelayComponent ptr2 = buffer2[j];
                        if (ptr2 != null && ptr2.id == j)
                        {
                            ref EnemyData ptr3 = ref enemyPool[ptr2.enemyId];
                            if (ptr3.id == ptr2.enemyId)
                            {
                                int astroId = ptr3.astroId;
                                if (astroId > 1000000)
                                {
                                    if (this.astroLocalRays.ContainsKey(astroId))
                                    {
                                        astroLocalRay = this.astroLocalRays[astroId];
                                    }
                                    else
                                    {
                                        int localAstroId = astroId - 1000000;
                                        astroLocalRay = new Ray(Maths.QInvRotate(nearbyPoses[localAstroId].rrot, relative_ray.origin - nearbyPoses[localAstroId].rpos), Quaternion.Inverse(nearbyPoses[localAstroId].rrot) * relative_ray.direction);
                                        this.astroLocalRays[astroId] = astroLocalRay;
                                    }
                                    originX = astroLocalRay.origin.x;
                                    originY = astroLocalRay.origin.y;
                                    originZ = astroLocalRay.origin.z;
                                    directionX = astroLocalRay.direction.x;
                                    directionY = astroLocalRay.direction.y;
                                    directionZ = astroLocalRay.direction.z;
                                }
                                else
                                {
                                    if (this.astroLocalRays.ContainsKey(astroId))
                                    {
                                        astroLocalRay = this.astroLocalRays[astroId];
                                    }
                                    else
                                    {
                                        astroLocalRay = new Ray(Maths.QInvRotate(galaxyPoses[astroId].rrot, relative_ray.origin - galaxyPoses[astroId].rpos), Quaternion.Inverse(galaxyPoses[astroId].rrot) * relative_ray.direction);
                                        this.astroLocalRays[astroId] = astroLocalRay;
                                    }
                                    originX = astroLocalRay.origin.x;
                                    originY = astroLocalRay.origin.y;
                                    originZ = astroLocalRay.origin.z;
                                    directionX = astroLocalRay.direction.x;
                                    directionY = astroLocalRay.direction.y;
                                    directionZ = astroLocalRay.direction.z;
                                }
                                Vector3 relayPos = ptr3.pos.ToVector3();
                                dx = relayPos.x - originX;
                                dx2 = dx * dx;
                                if (dx2 >= disToBase) continue;

                                dy = relayPos.y - originY;
                                dy2 = dy * dy;
                                if (dy2 >= disToBase) continue;

                                dz = relayPos.z - originZ;
                                dz2 = dz * dz;
                                if (dz2 >= disToBase) continue;

                                if (dx2 + dy2 + dz2 >= disToBase) continue;

                                float roughRadius = SkillSystem.RoughRadiusByModelIndex[(int)ptr3.modelIndex] * 1.2f;
                                raycastDetectDistance = System.Math.Sqrt(dx2 + dy2 + dz2);
                                cosine = System.Math.Cos(roughRadius / raycastDetectDistance);

                                rayPointsDotSum = dx * directionX + dy * directionY + dz * directionZ;

                                if ((rayPointsDotSum / raycastDetectDistance) > cosine)
                                {
                                    rch.point = relayPos;
                                    rch.normal = (astroLocalRay.origin - relayPos) / (float)raycastDetectDistance;
                                    rch.dist = (float)raycastDetectDistance;
                                    InsertRaycast(EObjectType.Enemy, ptr3.id, rch);
                                }
                            }
                        }
                    }
                }
            }
            // Tinders are scanned in every star's hive chain, not only the local star's, and empty
            // hives are skipped.
            for (int i = 0; i < dFHivesByStar.Length; i++)
            {
                for (EnemyDFHiveSystem system = dFHivesByStar[i]; system != null; system = system.nextSibling)
                {
                    if (system.isEmpty) continue;
                    if (system.tinderCount > 0)
                    {
                        DFTinderComponent[] buffer = system.tinders.buffer;
                        for (int j = system.tinders.cursor, k = 1; k < j; k++)
                        {
                            ref DFTinderComponent ptr = ref buffer[k];
                            if (ptr.id == k)
                            {
                                ref EnemyData ptr1 = ref enemyPool[ptr.enemyId];
                                if (ptr1.id == ptr.enemyId)
                                {
                                    int astroId = ptr1.astroId;
                                    if (astroId > 1000000)
                                    {
                                        if (this.astroLocalRays.ContainsKey(astroId))
                                        {
                                            astroLocalRay = this.astroLocalRays[astroId];
                                        }
                                        else
                                        {
                                            int localAstroId = astroId - 1000000;
                                            astroLocalRay = new Ray(Maths.QInvRotate(nearbyPoses[localAstroId].rrot, relative_ray.origin - nearbyPoses[localAstroId].rpos), Quaternion.Inverse(nearbyPoses[localAstroId].rrot) * relative_ray.direction);
                                            this.astroLocalRays[astroId] = astroLocalRay;
                                        }
                                        originX = astroLocalRay.origin.x;
                                        originY = astroLocalRay.origin.y;
                                        originZ = astroLocalRay.origin.z;
                                        directionX = astroLocalRay.direction.x;
                                        directionY = astroLocalRay.direction.y;
                                        directionZ = astroLocalRay.direction.z;
                                    }
                                    else
                                    {
                                        if (this.astroLocalRays.ContainsKey(astroId))
                                        {
                                            astroLocalRay = this.astroLocalRays[astroId];
                                        }
                                        else
                                        {
                                            astroLocalRay = new Ray(Maths.QInvRotate(galaxyPoses[astroId].rrot, relative_ray.origin - galaxyPoses[astroId].rpos), Quaternion.Inverse(galaxyPoses[astroId].rrot) * relative_ray.direction);
                                            this.astroLocalRays[astroId] = astroLocalRay;
                                        }
                                        originX = astroLocalRay.origin.x;
                                        originY = astroLocalRay.origin.y;
                                        originZ = astroLocalRay.origin.z;
                                        directionX = astroLocalRay.direction.x;
                                        directionY = astroLocalRay.direction.y;
                                        directionZ = astroLocalRay.direction.z;
                                    }

                                    // The tinder test is made in relative_ray's own frame, so its
                                    // origin and direction are taken here.
                                    originX = relative_ray.origin.x;
                                    originY = relative_ray.origin.y;
                                    originZ = relative_ray.origin.z;
                                    directionX = relative_ray.direction.x;
                                    directionY = relative_ray.direction.y;
                                    directionZ = relative_ray.direction.z;

                                    // Tinder positions are brought into relative_ray's frame. An
                                    // astroId of 0 means pos is already a universe position;
                                    // otherwise TransformFromAstro_ref first converts it out of
                                    // the astro frame. Both paths then subtract relativePos and
                                    // inverse-rotate by relativeRot, the same conversion
                                    // RaycastAllBySailRay applies to the player.
                                    Vector3 tinderPos;
                                    if (ptr1.astroId == 0)
                                    {
                                        tinderPos = Maths.QInvRotateLF(relativeRot, ptr1.pos - relativePos).ToVector3();
                                    }
                                    else
                                    {
                                        VectorLF3 pos;
                                        this.sector.TransformFromAstro_ref(ptr1.astroId, out pos, ref ptr1.pos);
                                        tinderPos = Maths.QInvRotateLF(relativeRot, pos - relativePos).ToVector3();
                                    }

                                    dx = tinderPos.x - originX;
                                    dx2 = dx * dx;
                                    if (dx2 >= disToBase) continue;

                                    dy = tinderPos.y - originY;
                                    dy2 = dy * dy;
                                    if (dy2 >= disToBase) continue;

                                    dz = tinderPos.z - originZ;
                                    dz2 = dz * dz;
                                    if (dz2 >= disToBase) continue;

                                    if (dx2 + dy2 + dz2 >= disToBase) continue;

                                    float roughRadius = SkillSystem.RoughRadiusByModelIndex[(int)ptr1.modelIndex] * 1.2f;
                                    raycastDetectDistance = System.Math.Sqrt(dx2 + dy2 + dz2);
                                    cosine = System.Math.Cos(roughRadius / raycastDetectDistance);

                                    rayPointsDotSum = dx * directionX + dy * directionY + dz * directionZ;

                                    if ((rayPointsDotSum / raycastDetectDistance) > cosine)
                                    {
                                        rch.point = tinderPos;
                                        rch.normal = (relative_ray.origin - tinderPos) / (float)raycastDetectDistance;
                                        rch.dist = (float)raycastDetectDistance;
                                        InsertRaycast(EObjectType.Enemy, ptr1.id, rch);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            //在太空中找到所有敌人
            EnemyDFHiveSystem[] dFHivesByStar = this.sector.dfHives;
            foreach (EnemyDFHiveSystem edfhs in dFHivesByStar)
            for (EnemyDFHiveSystem system = edfhs; 
                    system != null; 
                    system = system.nextSibling)
            {
                if (system.isEmpty) continue;
                if (system.tinderCount > 0)
                {
                    DFTinderComponent[] buffer = system.tinders.buffer;
                    for (int j = system.tinders.cursor, k = 1; k < j; k++)
                    {
                        ref DFTinderComponent ptr = ref buffer[k];
                        if (ptr.id == k)
                        {
                            ref EnemyData ptr1 = ref enemyPool[ptr.enemyId];
                            if (ptr1.id == ptr.enemyId)
                            {
                                // Tinders bound to an astro are not tested in this branch. Their
                                // pos is used as a universe position without any astro transform.
                                if (ptr1.astroId == 0)
                                {
                                    originX = relative_ray.origin.x;
                                    originY = relative_ray.origin.y;
                                    originZ = relative_ray.origin.z;
                                    directionX = relative_ray.direction.x;
                                    directionY = relative_ray.direction.y;
                                    directionZ = relative_ray.direction.z;
                                    Vector3 tinderPos = Maths.QInvRotateLF(relativeRot, ptr1.pos - relativePos).ToVector3();

                                    dx = tinderPos.x - originX;
                                    dx2 = dx * dx;
                                    if (dx2 >= disToBase) continue;

                                    dy = tinderPos.y - originY;
                                    dy2 = dy * dy;
                                    if (dy2 >= disToBase) continue;

                                    dz = tinderPos.z - originZ;
                                    dz2 = dz * dz;
                                    if (dz2 >= disToBase) continue;

                                    if (dx2 + dy2 + dz2 >= disToBase) continue;

                                    float roughRadius = SkillSystem.RoughRadiusByModelIndex[(int)ptr1.modelIndex] * 1.2f;
                                    raycastDetectDistance = System.Math.Sqrt(dx2 + dy2 + dz2);
                                    cosine = System.Math.Cos(roughRadius / raycastDetectDistance);

                                    rayPointsDotSum = dx * directionX + dy * directionY + dz * directionZ;

                                    if ((rayPointsDotSum / raycastDetectDistance) > cosine)
                                    {
                                        rch.point = tinderPos;
                                        rch.normal = (relative_ray.origin - tinderPos) / (float)raycastDetectDistance;
                                        rch.dist = (float)raycastDetectDistance;
                                        InsertRaycast(EObjectType.Enemy, ptr1.id, rch);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns sail-ray hits into held colliders. Only enemy hits yield a collider id; other object
    /// types leave colId at 0 and are passed over. An enemy's colliders form a chain through
    /// ColliderDataLF.link, which is followed until a link of 0.
    /// </summary>
    private void ActiveCollidersBySailRay()
    {
        this.RaycastAllBySailRay();
        for (int i = 0; i < this.sailCastAllCount; i++)
        {
            EObjectType objType = this.sailCastAll[i].objType;
            int objId = this.sailCastAll[i].objId;
            int colId = 0;
            int modelIndex = 0;
            VectorLF3 pos = VectorLF3.zero;
            Quaternion rot = Quaternion.identity;
            if (objType == EObjectType.Enemy)
            {
                colId = this.sector.enemyPool[objId].colliderId;
                modelIndex = this.sector.enemyPool[objId].modelIndex;
                pos = this.sector.enemyPool[objId].pos;
                rot = this.sector.enemyPool[objId].rot;
            }
            // The walk stops after 32 colliders even if link is non-zero. iter is decremented
            // before the check, so passes 1 to 32 run and the 32nd ends the loop, which also
            // bounds a chain that links back on itself.
            int iter = 32;
            while (colId != 0)
            {
                ColliderDataLF colData = this.sector.physics.GetColliderData(colId);
                // Existing objects are refreshed from the current collider data, and new ones are
                // built and stored under their collider id, so either way the entry is touched in
                // this tick. Build-flag colliders also receive the enemy's pose through
                // SetMCLAndLocalPose.
                if (this.colliderObjs.ContainsKey(colId))
                {
                    this.colliderObjs[colId].UpdateLive(colData);
                    if (colData.isForBuild)
                    {
                        this.colliderObjs[colId].SetMCLAndLocalPose(pos, rot);
                    }
                }
                else
                {
                    this.colliderObjs[colId] = new ColliderObjectLF
                                            (colId, modelIndex, colData);
                    if (colData.isForBuild)
                    {
                        this.colliderObjs[colId].SetMCLAndLocalPose(pos, rot);
                    }
                }
                colId = colData.link;
                if (--iter <= 0)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Casts along the player's velocity, in the same relative frame as the cursor ray, and copies
    /// the hits into sailCastAll.
    /// </summary>
    private void RaycastAllBySailRay()
    {
        this.sailCastAllCount = 0;
        Player mainPlayer = this.gameData.mainPlayer;
        // When the player is not sailing, the sail list stays empty, so every held collider stays
        // not live and is released in this tick.
        if (mainPlayer.sailing)
        {
            VectorLF3 uPosition = mainPlayer.uPosition;
            VectorLF3 b = Maths.QInvRotateLF(this.gameData.relativeRot, uPosition - this.gameData.relativePos);
            VectorLF3 uVelocity = mainPlayer.uVelocity;
            VectorLF3 b2 = Maths.QInvRotateLF(this.gameData.relativeRot, uVelocity);
            Ray sail_ray = new Ray(b.ToVector3(), b2.normalized.ToVector3());
            // The reach is the relative speed times 0.16, capped at 5000. A speed of 10000 gives
            // 1600; a speed of 50000 gives 8000, which is capped to 5000.
            float sail_dist = (float)(b2.magnitude * 0.16);
            if (sail_dist > 5000f)
            {
                sail_dist = 5000f;
            }
            // The origin is pulled back by a third of the reach, so the ray spans from sail_dist/3
            // behind the player to 2*sail_dist/3 ahead. With 1600 that is about 533 behind and
            // 1067 ahead.
            sail_ray.origin = sail_ray.GetPoint(-sail_dist / 3f);
            // ray_area 2 thickens the ray, and cast_physics false limits build colliders to their
            // boxes. The results are then copied out and the scratch buffer cleared, so the next
            // caller starts empty.
            this.RaycastAllColliders(sail_ray, sail_dist, 2, false);
            this.sailCastAllCount = this.customCastAllCount;
            Array.Copy(this.customCastAll, this.sailCastAll, this.customCastAllCount);
            this.customCastAllCount = 0;
            Array.Clear(this.customCastAll, 0, 512);
        }
    }

    /// <summary>
    /// Casts from the camera through the cursor and copies the hits into cursorCastAll, then clears
    /// the scratch buffer.
    /// </summary>
    private void RaycastAllByCursorRay()
    {
        Ray cursor_ray;
        // On the combat screen the cursor is a UI element, so its world position is converted to a
        // screen point with the overlay canvas camera before the ray is built. Otherwise the mouse
        // position is used.
        if (VFInput.inCombatScreenGUI)
        {
            Vector3 vector3 = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
            Vector3 vector4 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(vector3);
            cursor_ray = GameCamera.main.ScreenPointToRay(vector4);
        }
        else
        {
            cursor_ray = GameCamera.main.ScreenPointToRay(Input.mousePosition);
        }
        // ray_area 0 tests shapes at their true size, and cast_physics true enables the mesh stage
        // for build boxes.
        float cursor_dist = 15000f;
        this.RaycastAllColliders(cursor_ray, cursor_dist, 0f, true);
        this.cursorCastAllCount = this.customCastAllCount;
        Array.Copy(this.customCastAll, this.cursorCastAll, this.customCastAllCount);
        this.customCastAllCount = 0;
        Array.Clear(this.customCastAll, 0, 512);
    }

    /// <summary>
    /// Scratch list of dead collider keys, reused by DeleteDeadColliders so no list is allocated
    /// per sweep.
    /// </summary>
    private List<int> _delList = new List<int>(100);

    /// <summary>
    /// Maps an astro id to the current cast's ray in that astro's frame. It is cleared at the start
    /// of each RaycastAllColliders call and also filled lazily by the enemy pass.
    /// </summary>
    private Dictionary<int, Ray> astroLocalRays = new Dictionary<int, Ray>(64);

    public GameData gameData;

    /// <summary>
    /// Per physics-block collider containers, indexed by the hash from SectorPhysics.HashPhysBlock.
    /// </summary>
    private ColliderContainerLF[] colChunks;

    /// <summary>
    /// Collision meshes indexed by model index, used for the mesh stage of build boxes.
    /// </summary>
    public static Mesh[] MCLs;

    public static Mesh[] PCLs;

    /// <summary>
    /// A single shared MeshCollider that is given each tested mesh in turn and cleared again after
    /// each test.
    /// </summary>
    public MeshCollider mclDummy;

    /// <summary>
    /// Hashes of the physics blocks culled in the current cast. Only the first activeColHashCount
    /// entries are valid.
    /// </summary>
    private int[] activeColHashes;

    private int activeColHashCount;

    /// <summary>
    /// Held colliders keyed by collider id. An entry lives from its activation by the sail ray
    /// until the first PostGameTick whose sail cast no longer reaches its enemy.
    /// </summary>
    private Dictionary<int, ColliderObjectLF> colliderObjs;

    private const int kCastAllMax = 512;

    /// <summary>
    /// Hits of the last cursor cast, nearest first and one per object. Only the first
    /// cursorCastAllCount entries are valid.
    /// </summary>
    public RaycastData[] cursorCastAll;

    public int cursorCastAllCount;

    /// <summary>
    /// Hits of the last sail cast, in the same layout. The count is reset to 0 on each
    /// PostGameTick, even when the player is not sailing.
    /// </summary>
    public RaycastData[] sailCastAll;

    public int sailCastAllCount;

    /// <summary>
    /// Shared scratch buffer that every cast writes. It is meaningful only between a
    /// RaycastAllColliders call and the caller copying it out.
    /// </summary>
    public RaycastData[] customCastAll;

    public int customCastAllCount;

    /// <summary>
    /// Scratch enemy record used to compute formation port positions. It holds whatever the last
    /// tested port wrote into it.
    /// </summary>
    public EnemyData testEnemy;

    /// <summary>
    /// Offset astro index of the hive whose formation port matched, or -1 after a cast with none.
    /// It is read together with castEnemyFormId and castEnemyPortId. Both casts set these fields,
    /// so after a PostGameTick in which the player was sailing they describe the sail ray.
    /// </summary>
    public int castEnemyhiveIndex;

    public int castEnemyFormId;

    public int castEnemyPortId;

    /// <summary>
    /// Last body slot hit exactly by the latest cast, or 0 when none was hit. The sail cast
    /// overwrites the cursor cast's value whenever it runs.
    /// </summary>
    public int castPlanetAstroId;
}
