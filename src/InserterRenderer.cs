/*
 * Keeps a second pose per inserter instance (a position, a rotation and two flags t1 and t2) in
 * pose2Pool and mirrors it to pose2Buffer on the GPU. Every add, alter or remove first lets the
 * base class handle its slot, then writes the pose2Pool entry at the same index and, when
 * setBuffer is true, uploads that one element. The values come either from the built entity's
 * inserter component or, when isPrebuild is set, from the prebuild record and its connections.
 * Render runs the LOD culling compute shader, then draws each LOD batch with pose2Buffer bound as
 * _Pose2Buffer.
 */
using System;
using UnityEngine;

public class InserterRenderer : ObjectRenderer
{
    /// <summary>
    /// GPU copy of pose2Pool with one element per instance slot; it is replaced on every capacity
    /// change.
    /// </summary>
    private ComputeBuffer pose2Buffer;
    /// <summary>
    /// Parallel to the base instance pool: entry i belongs to the instance at slot i, the index the
    /// base AddInst returns.
    /// </summary>
    public ADDPOSE[] pose2Pool;
    /// <summary>
    /// Chooses where the single-argument AddInst and AlterInst read pose2 data: true reads
    /// prebuildPool plus connections, false reads the entity's inserter component.
    /// </summary>
    public bool isPrebuild;

    /// <summary>
    /// Both Init overloads only forward to the base; this class allocates pose2Pool and pose2Buffer
    /// only in SetInstCapacity, so the methods that touch them need that to have run first.
    /// </summary>
    public override void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
    {
        base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
    }

    public override void Init(BPGPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
    {
        base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
    }

    public override void Free()
    {
        // The base resources are freed first; the null check lets Free run again without releasing
        // pose2Buffer twice.
        base.Free();
        if (pose2Buffer != null)
        {
            pose2Buffer.Release();
            pose2Buffer = null;
        }
        pose2Pool = null;
    }

    /// <summary>
    /// Grows pose2Pool to newCapacity and keeps existing entries at the same indices; Array.Copy
    /// copies the whole old array, so newCapacity must be at least its length. A ComputeBuffer
    /// cannot be resized, so it is released, recreated and filled from the pool so the preserved
    /// entries reach the GPU.
    /// </summary>
    protected override void SetInstCapacity(int newCapacity)
    {
        base.SetInstCapacity(newCapacity);

        ADDPOSE[] array = pose2Pool;
        pose2Pool = new ADDPOSE[newCapacity];
        if (array != null)
        {
            Array.Copy(array, pose2Pool, array.Length);
        }
        
        if (pose2Buffer != null)
        {
            pose2Buffer.Release();
        }
        // The 36-byte stride must equal one ADDPOSE: nine four-byte values px, py, pz, rx, ry, rz,
        // rw, t1, t2.
        pose2Buffer = new ComputeBuffer(newCapacity, 36);

        // sync all object buffers
        pose2Buffer.SetData(pose2Pool);
    }

    public override void SyncInstBuffer()
    {
        // Uploads both pools in full, for use after calls made with setBuffer false.
        instBuffer.SetData(instPool);
        pose2Buffer.SetData(pose2Pool);
    }

    /// <summary>
    /// Object ids are signed: positive indexes entityPool, negative indexes prebuildPool by its
    /// magnitude, and 0 never exists. An id exists when the stored record's id matches, e.g. -7
    /// exists only if prebuildPool[7].id is 7.
    /// </summary>
    private bool _object_exist(int objId)
    {
        if (objId > 0)
        {
            return manager.activeFactory.entityPool[objId].id == objId;
        }
        if (objId < 0)
        {
            return manager.activeFactory.prebuildPool[-objId].id == -objId;
        }
        return false;
    }

    /// <summary>
    /// Uses the same sign convention as _object_exist. An entity is a belt when beltId &gt; 0; a
    /// prebuild is judged by the prefab of its protoId, and a protoId with no item counts as not a
    /// belt.
    /// </summary>
    private bool _object_is_belt(int objId) {
        if (objId > 0) {
            return manager.activeFactory.entityPool[objId].beltId > 0;
        }
        if (objId < 0)
        {
            int protoId = manager.activeFactory.prebuildPool[-objId].protoId;
            var itemProto = LDB.items.Select(protoId);
            if (itemProto == null)
            {
                return false;
            }

            return itemProto.prefabDesc.isBelt;
        }
        return false;
    }

    public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        int index = base.AddInst(objId, pos, rot, setBuffer);
        // Keeps only the low 24 bits before the id is used as a pool index, e.g. 0x01000005
        // becomes 5.
        objId &= 0xffffff;

        if (isPrebuild)
        {
            var prebuildData = manager.activeFactory.prebuildPool[objId];
            Assert.Positive(prebuildData.id);
            // A record with id 0 returns 0 instead of the slot index, and neither this pose2 entry
            // nor pose2Buffer is written.
            if (prebuildData.id == 0)
            {
                return 0;
            }

            pose2Pool[index].px = prebuildData.pos2.x;
            pose2Pool[index].py = prebuildData.pos2.y;
            pose2Pool[index].pz = prebuildData.pos2.z;
            pose2Pool[index].rx = prebuildData.rot2.x;
            pose2Pool[index].ry = prebuildData.rot2.y;
            pose2Pool[index].rz = prebuildData.rot2.z;
            pose2Pool[index].rw = prebuildData.rot2.w;
            // Both flags start at 0 and become 1 only through the connection checks below.
            pose2Pool[index].t1 = 0;
            pose2Pool[index].t2 = 0;
            // The prebuild is addressed as -objId, its negative-id form. The second out value of
            // each call is the id of the connected object, and that id is what gets tested:
            // connection 1 drives t1 and connection 0 drives t2.
            manager.activeFactory.ReadObjectConn(-objId, 0, out _, out int slots1, out int otherObjId);
            manager.activeFactory.ReadObjectConn(-objId, 1, out _, out int slots2, out int otherObjId2);
            // This path needs only a non-zero id that is not a belt; AlterInst also requires the
            // object to exist.
            if (slots2 != 0 && !_object_is_belt(slots2))
            {
                pose2Pool[index].t1 = 1;
            }
            if (slots1 != 0 && !_object_is_belt(slots1))
            {
                pose2Pool[index].t2 = 1;
            }
        }
        else
        {
            // A built inserter is reached through the entity's inserterId, and its pos2, rot2, t1
            // and t2 are copied as stored.
            int i = manager.activeFactory.entityPool[objId].inserterId;
            InserterComponent inserterComponent = manager.activeFactory.factorySystem.inserterPool[i];
            Assert.Positive(inserterComponent.id);
            if (inserterComponent.id == 0)
            {
                return 0;
            }
        
            pose2Pool[index].px = inserterComponent.pos2.x;
            pose2Pool[index].py = inserterComponent.pos2.y;
            pose2Pool[index].pz = inserterComponent.pos2.z;
            pose2Pool[index].rx = inserterComponent.rot2.x;
            pose2Pool[index].ry = inserterComponent.rot2.y;
            pose2Pool[index].rz = inserterComponent.rot2.z;
            pose2Pool[index].rw = inserterComponent.rot2.w;
            pose2Pool[index].t1 = inserterComponent.t1;
            pose2Pool[index].t2 = inserterComponent.t2;
        }
        // SetData(pool, index, index, 1) uploads only this element, to the same position in the
        // buffer.
        if (setBuffer) pose2Buffer.SetData(pose2Pool, index, index, 1);
        return index;
    }

    /// <summary>
    /// The caller supplies pose2, rotation and flags directly, so there is no factory lookup and
    /// isPrebuild has no effect.
    /// </summary>
    public override int AddInst(int objId, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, int t1, int t2, bool setBuffer = true)
    {
        int index = base.AddInst(objId, pos, rot, pos2, rot2, t1, t2, setBuffer);
        objId &= 0xffffff;

        pose2Pool[index].px = pos2.x;
        pose2Pool[index].py = pos2.y;
        pose2Pool[index].pz = pos2.z;
        pose2Pool[index].rx = rot2.x;
        pose2Pool[index].ry = rot2.y;
        pose2Pool[index].rz = rot2.z;
        pose2Pool[index].rw = rot2.w;
        pose2Pool[index].t1 = t1;
        pose2Pool[index].t2 = t2;
        if (setBuffer) pose2Buffer.SetData(pose2Pool, index, index, 1);
        return index;
    }

    /// <summary>
    /// Rewrites the pose2 entry of an existing slot from the same sources as AddInst; a record with
    /// id 0 makes it return early, so the slot keeps its previous pose2 data.
    /// </summary>
    public override void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        base.AlterInst(index, objId, pos, rot, setBuffer);
        objId &= 0xffffff;

        if (isPrebuild)
        {
            var prebuildData = manager.activeFactory.prebuildPool[objId];
            Assert.Positive(prebuildData.id);
            if (prebuildData.id == 0)
            {
                return;
            }

            pose2Pool[index].px = prebuildData.pos2.x;
            pose2Pool[index].py = prebuildData.pos2.y;
            pose2Pool[index].pz = prebuildData.pos2.z;
            pose2Pool[index].rx = prebuildData.rot2.x;
            pose2Pool[index].ry = prebuildData.rot2.y;
            pose2Pool[index].rz = prebuildData.rot2.z;
            pose2Pool[index].rw = prebuildData.rot2.w;
            pose2Pool[index].t1 = 0;
            pose2Pool[index].t2 = 0;
            manager.activeFactory.ReadObjectConn(-objId, 0, out _, out int otherObjId1, out int otherSlot1);
            manager.activeFactory.ReadObjectConn(-objId, 1, out _, out int otherObjId2, out int otherSlot2);
            // The connected object must exist in its pool and must not be a belt; connection 1
            // sets t1 and connection 0 sets t2, the same pairing as AddInst.
            if (_object_exist(otherObjId2) && !_object_is_belt(otherObjId2))
            {
                pose2Pool[index].t1 = 1;
            }
            if (_object_exist(otherObjId1) && !_object_is_belt(otherObjId1))
            {
                pose2Pool[index].t2 = 1;
            }
        }
        else
        {
            int i = manager.activeFactory.entityPool[objId].inserterId;
            InserterComponent inserterComponent = manager.activeFactory.factorySystem.inserterPool[i];
            Assert.Positive(inserterComponent.id);
            if (inserterComponent.id == 0)
            {
                return;
            }

            pose2Pool[index].px = inserterComponent.pos2.x;
            pose2Pool[index].py = inserterComponent.pos2.y;
            pose2Pool[index].pz = inserterComponent.pos2.z;
            pose2Pool[index].rx = inserterComponent.rot2.x;
            pose2Pool[index].ry = inserterComponent.rot2.y;
            pose2Pool[index].rz = inserterComponent.rot2.z;
            pose2Pool[index].rw = inserterComponent.rot2.w;
            pose2Pool[index].t1 = inserterComponent.t1;
            pose2Pool[index].t2 = inserterComponent.t2;
        }
        if (setBuffer) pose2Buffer.SetData(pose2Pool, index, index, 1);
    }

    /// <summary>
    /// Overwrites the slot with caller-supplied pose2 values, with no factory lookup.
    /// </summary>
    public override void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, int t1, int t2, bool setBuffer = true)
    {
        base.AlterInst(index, objId, pos, rot, pos2, rot2, t1, t2, setBuffer);
        objId &= 0xffffff;

        pose2Pool[index].px = pos2.x;
        pose2Pool[index].py = pos2.y;
        pose2Pool[index].pz = pos2.z;
        pose2Pool[index].rx = rot2.x;
        pose2Pool[index].ry = rot2.y;
        pose2Pool[index].rz = rot2.z;
        pose2Pool[index].rw = rot2.w;
        pose2Pool[index].t1 = t1;
        pose2Pool[index].t2 = t2;
        if (setBuffer) pose2Buffer.SetData(pose2Pool, index, index, 1);
    }

    public override void RemoveInst(int id, bool setBuffer = true)
    {
        base.RemoveInst(id, setBuffer);
        // The removed slot's pose2 entry is zeroed, and on the GPU too when setBuffer is true.
        pose2Pool[id].SetZero();
        if (setBuffer) pose2Buffer.SetData(pose2Pool, id, id, 1);
    }

    public override void Clear()
    {
        base.Clear();
        // Only the first instCapacity entries are cleared; then the whole pool is uploaded.
        Array.Clear(pose2Pool, 0, instCapacity);
        pose2Buffer.SetData(pose2Pool);
    }

    public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
    {
        // Nothing is culled or drawn while instCursor is 0 or 1.
        if (instCursor <= 1) return;

        var cs = Configs.GPGPU.LODCullingShader;
        int lodCount = objectDesc.lodCount;

        cs.SetVector("_CameraPos", camPos);
        cs.SetVector("_CameraFwd", camFwd);
        cs.SetFloat("_CullingDot", camCullDot);
        cs.SetFloat("_PlanetRadius", planetRadius);
        cs.SetFloat("_CullingRadius", cullingRadius);
        cs.SetFloat("_CullingHeight", objectDesc.cullingHeight);
        cs.SetInt("_LODCount", lodCount);
        // All four LOD distances are read whatever lodCount is, so lodDistances needs at least
        // four entries.
        cs.SetFloat("_LOD_0_Dist", objectDesc.lodDistances[0]);
        cs.SetFloat("_LOD_1_Dist", objectDesc.lodDistances[1]);
        cs.SetFloat("_LOD_2_Dist", objectDesc.lodDistances[2]);
        cs.SetFloat("_LOD_3_Dist", objectDesc.lodDistances[3]);

        cs.SetBuffer(csKernelId, "_InstBuffer", instBuffer);
        if (lodCount > 0) cs.SetBuffer(csKernelId, "_LOD_0_ID_Buffer", lodBatches[0].idBuffer);
        if (lodCount > 1) cs.SetBuffer(csKernelId, "_LOD_1_ID_Buffer", lodBatches[1].idBuffer);
        if (lodCount > 2) cs.SetBuffer(csKernelId, "_LOD_2_ID_Buffer", lodBatches[2].idBuffer);
        if (lodCount > 3) cs.SetBuffer(csKernelId, "_LOD_3_ID_Buffer", lodBatches[3].idBuffer);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            // Each ID buffer's counter is reset to 0 before the dispatch, so the culling pass
            // fills it from empty on this call.
            lodBatches[lod].idBuffer.SetCounterValue(0);
        }
        // One thread group per csThreads instances, rounded up and never fewer than 1: instCursor
        // 130 with csThreads 64 gives 130/64 = 2.03, so 3 groups.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt(instCursor / (float)csThreads)), 1, 1);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            lodBatches[lod].SetAdditionalBuffer("_AnimBuffer", animBuffer);
            // pose2Buffer is bound to every batch so the draw can read each instance's second
            // pose.
            lodBatches[lod].SetAdditionalBuffer("_Pose2Buffer", pose2Buffer);

            lodBatches[lod].Render();
        }
    }
}
