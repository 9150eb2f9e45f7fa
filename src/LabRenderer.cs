/*
 * Keeps one uint state per lab instance in statePool and mirrors it to stateBuffer, which each LOD
 * batch receives as _StateBuffer when drawn. Adds and alters let the base class handle the slot,
 * then take the state either from the caller or from connection slot 14 of the factory object.
 * That read uses the prebuild form (-objId) when isPrebuild is set. Calls made with setBuffer
 * false leave uploads to SyncInstBuffer.
 */
using System;
using UnityEngine;

public class LabRenderer : ObjectRenderer
{
    /// <summary>
    /// GPU mirror of statePool, four bytes per element, replaced on each capacity change.
    /// </summary>
    private ComputeBuffer stateBuffer;
    public uint[] statePool;
    /// <summary>
    /// Chooses whether the single-argument AddInst and AlterInst read connection 14 of a prebuild
    /// (-objId) or of a built entity (objId).
    /// </summary>
    public bool isPrebuild;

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
        base.Free();
        if (stateBuffer != null)
        {
            stateBuffer.Release();
            stateBuffer = null;
        }
        statePool = null;
    }

    /// <summary>
    /// Same grow-and-copy as the other pools: old entries keep their indices, newCapacity must be
    /// at least the old length, and the new buffer is refilled from the pool.
    /// </summary>
    protected override void SetInstCapacity(int newCapacity)
    {
        base.SetInstCapacity(newCapacity);

        uint[] array = statePool;
        statePool = new uint[newCapacity];
        if (array != null)
        {
            Array.Copy(array, statePool, array.Length);
        }
        
        if (stateBuffer != null)
        {
            stateBuffer.Release();
        }
        stateBuffer = new ComputeBuffer(newCapacity, 4);

        // sync all object buffers
        stateBuffer.SetData(statePool);
    }

    public override void SyncInstBuffer()
    {
        instBuffer.SetData(instPool);
        stateBuffer.SetData(statePool);
    }

    /// <summary>
    /// Positive ids are checked in entityPool and negative ids in prebuildPool at the negated
    /// index; 0 never exists.
    /// </summary>
    private bool _object_exist(int objId) {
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
   
    public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        int index = base.AddInst(objId, pos, rot, setBuffer);
        // Keeps the low 24 bits only, e.g. 0x01000009 becomes 9.
        objId &= 0xffffff;

        if (isPrebuild)
        {
            // Only the first out value is used: any non-zero value maps to state 1 and zero maps
            // to 0, e.g. 37 gives 1.
            manager.activeFactory.ReadObjectConn(-objId, 14, out bool outUsing, out int oParam0, out int oParam1);
            statePool[index] = (uint)(oParam0 == 0 ? 0 : 1);
        }
        else
        {
            // A built lab is read with its positive id; the mapping to 0 or 1 is the same.
            manager.activeFactory.ReadObjectConn(objId, 14, out bool outUsing, out int oParam0, out int oParam1);
            statePool[index] = (uint)(oParam0 == 0 ? 0 : 1);
        }
        if (setBuffer) stateBuffer.SetData(statePool, index, index, 1);
        return index;
    }

    /// <summary>
    /// Stores the caller's state as given, so this overload can pass values other than 0 and 1 to
    /// the shader.
    /// </summary>
    public override int AddInst(int objId, Vector3 pos, Quaternion rot, uint state, bool setBuffer = true)
    {
        int index = base.AddInst(objId, pos, rot, state, setBuffer);

        objId %= (int)10E6;

        statePool[index] = state;

        if (setBuffer) stateBuffer.SetData(statePool, index, index, 1);
        return index;
    }

    public override void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        base.AlterInst(index, objId, pos, rot, setBuffer);
        objId &= 0xffffff;

        if (isPrebuild)
        {
            manager.activeFactory.ReadObjectConn(-objId, 14, out bool outUsing, out int oParam0, out int oParam1);
            statePool[index] = (uint)(oParam0 == 0 ? 0 : 1);
        }
        else
        {
            manager.activeFactory.ReadObjectConn(objId, 14, out bool outUsing, out int oParam0, out int oParam1);
            statePool[index] = (uint)(oParam0 == 0 ? 0 : 1);
        }
        if (setBuffer) stateBuffer.SetData(statePool, index, index, 1);
    }

    /// <summary>
    /// Overwrites the slot's state with the given value without reading any connection.
    /// </summary>
    public override void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, uint state, bool setBuffer = true)
    {
        base.AlterInst(index, objId, pos, rot, state, setBuffer);
        objId &= 0xffffff;
        statePool[index] = state;
        if (setBuffer) stateBuffer.SetData(statePool, index, index, 1);
    }

    public override void RemoveInst(int id, bool setBuffer = true)
    {
        base.RemoveInst(id, setBuffer);
        // A removed slot gets state 0, the same value the factory path gives when oParam0 is 0.
        statePool[id] = 0;
        if (setBuffer) stateBuffer.SetData(statePool, id, id, 1);
    }

    public override void Clear()
    {
        base.Clear();
        // Clears the first instCapacity states, then uploads the whole pool.
        Array.Clear(statePool, 0, instCapacity);
        stateBuffer.SetData(statePool);
    }

    public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
    {
        // Returns without dispatching while instCursor is at most 1.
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
        // lodDistances[0] to [3] are always read, so four entries are needed even when lodCount is
        // lower.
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
            lodBatches[lod].idBuffer.SetCounterValue(0);
        }
        // The group count is instCursor / csThreads rounded up, with a minimum of 1.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt(instCursor / (float)csThreads)), 1, 1);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            lodBatches[lod].SetAdditionalBuffer("_AnimBuffer", animBuffer);
            // stateBuffer is bound to every LOD batch before it draws.
            lodBatches[lod].SetAdditionalBuffer("_StateBuffer", stateBuffer);

            lodBatches[lod].Render();
        }
    }
}
