/*
 * Keeps a CPU array of instance records for one model and mirrors it into a GPU buffer, issuing
 * slots from 1 upward; slot 0 is never issued and an objId of 0 marks a free slot. AddInst,
 * AlterInst and RemoveInst edit the array and upload changed records, reuse freed slots through a
 * stack, and double capacity when the cursor reaches it. Render feeds camera, LOD distances and
 * buffers to a shared culling compute shader, resets each LOD's id buffer counter, dispatches over
 * the issued slots, and then lets each LOD's BatchRenderer draw. Init with a nonzero lodCount must
 * run before the other calls.
 */
using System;
using System.Linq;
using UnityEngine;

public class SpaceObjectRenderer
{
    public SSGPUInstancingManager manager { get; private set; }

    public int modelId { get; private set; }
    public ModelProto modelProto;

    public PrefabDesc objectDesc { get; private set; }
    public BatchRenderer[] lodBatches;


    protected ComputeBuffer instBuffer;

    protected ComputeBuffer argBuffer;
    protected int argOffset;

    protected int csKernelId;
    protected uint csThreads;

    /// <summary>
    /// Because slot 0 is never issued, instCursor is one past the highest slot ever issued and
    /// instCursor - 1 counts issued slots.
    /// </summary>
    public SPACEOBJECT[] instPool;
    public int instCursor = 1;
    public int instCapacity;

    /// <summary>
    /// Stack of freed slot indices; instRecycleCursor is its depth and AddInst pops from the top.
    /// </summary>
    public int[] instRecycle;
    public int instRecycleCursor;

    /// <summary>
    /// Init indexes this table with the LOD count, so three LODs select _3LODCulling and the count
    /// must stay below 8.
    /// </summary>
    protected static string[] csKernelNames = new string[]
    {
        "_0LODCulling",
        "_1LODCulling",
        "_2LODCulling",
        "_3LODCulling",
        "_4LODCulling",
        "_5LODCulling",
        "_6LODCulling",
        "_7LODCulling"
    };

    public virtual void Init(
        SSGPUInstancingManager _manager,
        int _modelId,
        PrefabDesc _objectDesc,
        ComputeBuffer _argBuffer,
        int _argOffset,
        Material replaceMat)
    {
        manager = _manager;
        modelId = _modelId;
        modelProto = LDB.models.Select(modelId);
        objectDesc = _objectDesc;
        // With no LODs only the identity is kept; pool, buffers and batches are never created.
        if (_objectDesc.lodCount == 0)
        {
            return;
        }
        // The pool and instBuffer are created before the batches because each BatchRenderer
        // receives instBuffer at construction; lodBatches is still null here, so nothing is
        // re-pointed.
        SetInstCapacity(_objectDesc.startInstCapacity);
        argBuffer = _argBuffer;
        argOffset = _argOffset;
        lodBatches = new BatchRenderer[_objectDesc.lodCount];
        int currArgOffset = argOffset;
        Material[] replaceMats = null;
        // The replacement is repeated eight times to cover material slots 0 to 7 of every LOD.
        if (replaceMat != null)
        {
            replaceMats = new Material[8];
            for (int i = 0; i < 8; i++)
            {
                replaceMats[i] = replaceMat;
            }
        }
        for (int i = 0; i < _objectDesc.lodCount; i++)
        {
           lodBatches[i] = new BatchRenderer(_objectDesc.lodMeshes[i], replaceMats == null ? _objectDesc.lodMaterials[i] : replaceMats, i, _objectDesc.batchCapacity, instBuffer, argBuffer, currArgOffset, _objectDesc.lodVertas[i], 0, _objectDesc.castShadow, _objectDesc.recvShadow);
            // Each LOD takes five argument-buffer entries per submesh; with argOffset 10 and a
            // 2-submesh LOD0, LOD0 starts at 10 and LOD1 at 20.
            currArgOffset += (_objectDesc.lodMeshes[i].subMeshCount * 5);
            lodBatches[i].modelProto = modelProto;
            lodBatches[i].isPreview = false;
        }
        ComputeShader cs = Configs.GPGPU.SpaceLODCullingShader;
        csKernelId = cs.FindKernel(SpaceObjectRenderer.csKernelNames[_objectDesc.lodCount]);
        cs.GetKernelThreadGroupSizes(csKernelId, out csThreads, out _, out _);
    }

    public virtual void Free()
    {
        manager = null;
        objectDesc = null;
        argBuffer = null;
        argOffset = 0;
        instPool = null;
        instRecycle = null;
        instCursor = 1;
        instCapacity = 0;
        instRecycleCursor = 0;
        if (instBuffer != null)
        {
            instBuffer.Release();
            instBuffer = null;
        }
        if (lodBatches != null)
        {
            for (int i = 0; i < lodBatches.Length; i++)
            {
                if (lodBatches[i] != null)
                {
                    lodBatches[i].Free();
                    lodBatches[i] = null;
                }
            }
            lodBatches = null;
        }
        csKernelId = 0;
        csThreads = 0;
    }

    /// <summary>
    /// Copies the first min(old, new) records and rebuilds instBuffer at 36 bytes per record, two
    /// uints plus seven floats. The recycle stack comes back empty; AddInst only grows when that
    /// stack is empty, so no free slot is lost there. Every batch is re-pointed at the new buffer.
    /// </summary>
    protected virtual void SetInstCapacity(int newCapacity)
    {
        SPACEOBJECT[] oldPool = instPool;
        instPool = new SPACEOBJECT[newCapacity];
        instRecycle = new int[newCapacity];
        if (oldPool != null)
        {
            Array.Copy(oldPool, instPool, newCapacity > instCapacity ? instCapacity : newCapacity);
        }
        instCapacity = newCapacity;
        if (instBuffer != null)
        {
            instBuffer.Release();
        }
        instBuffer = new ComputeBuffer(newCapacity, 36);
        instBuffer.SetData(instPool);
        if (lodBatches != null)
        {
            for (int i = 0; i < lodBatches.Length; i++)
            {
                lodBatches[i].instBuffer = instBuffer;
            }
        }
    }

    /// <summary>
    /// Switches kernel only when FindKernel reports a non-negative index, and refreshes the thread
    /// group size to match.
    /// </summary>
    public void SetLODCullingShaderKernelId(string kernelName)
    {
        ComputeShader cs = Configs.GPGPU.SpaceLODCullingShader;
        int kernel = cs.FindKernel(kernelName);
        if (kernel >= 0)
        {
            csKernelId = kernel;
            cs.GetKernelThreadGroupSizes(csKernelId, out csThreads, out _, out _);
        }
    }

    /// <summary>
    /// Full upload, for callers that passed setBuffer false to group several edits.
    /// </summary>
    public virtual void SyncInstBuffer()
    {
        instBuffer.SetData(instPool);
    }

    public ComputeBuffer GetInstBuffer()
    {
        return instBuffer;
    }

    /// <summary>
    /// Pops a recycled slot first, otherwise takes instCursor. With capacity 4, slots 1 to 3 fit
    /// and the next add gets 4, doubling the pool to 8 before the record is written. The returned
    /// index is what AlterInst and RemoveInst take.
    /// </summary>
    public virtual int AddInst(int objId, int astroId, Vector3 lpos, Quaternion lrot, bool setBuffer = true)
    {
        int index = 0;
        if (instRecycleCursor > 0)
        {
            index = instRecycle[--instRecycleCursor];
        }
        else
        {
            index = instCursor++;
            if (index == instCapacity)
            {
                SetInstCapacity(instCapacity * 2);
            }
        }
        instPool[index].objId = (uint)objId;
        instPool[index].astroId = (uint)astroId;
        instPool[index].posx = lpos.x;
        instPool[index].posy = lpos.y;
        instPool[index].posz = lpos.z;
        instPool[index].rotx = lrot.x;
        instPool[index].roty = lrot.y;
        instPool[index].rotz = lrot.z;
        instPool[index].rotw = lrot.w;
        if (setBuffer)
        {
            // Uploads only this record, at the same offset in the buffer as in the array.
            instBuffer.SetData(instPool, index, index, 1);
        }
        return index;
    }

    /// <summary>
    /// Overwrites in place without touching the cursors or the recycle stack.
    /// </summary>
    public virtual void AlterInst(int index, int objId, int astroId, Vector3 lpos, Quaternion lrot, bool setBuffer = true)
    {
        instPool[index].objId = (uint)objId;
        instPool[index].astroId = (uint)astroId;
        instPool[index].posx = lpos.x;
        instPool[index].posy = lpos.y;
        instPool[index].posz = lpos.z;
        instPool[index].rotx = lrot.x;
        instPool[index].roty = lrot.y;
        instPool[index].rotz = lrot.z;
        instPool[index].rotw = lrot.w;
        if (setBuffer)
        {
            instBuffer.SetData(instPool, index, index, 1);
        }
    }

    public virtual void RemoveInst(int id, bool setBuffer = true)
    {
        // A zero objId marks a free slot, so removing the same slot twice is ignored.
        if (instPool[id].objId == 0)
        {
            return;
        }

        instPool[id].objId = 0u;
        instPool[id].astroId = 0u;
        instPool[id].posx = 0f;
        instPool[id].posy = 0f;
        instPool[id].posz = 0f;
        instPool[id].rotx = 0f;
        instPool[id].roty = 0f;
        instPool[id].rotz = 0f;
        instPool[id].rotw = 0f;
        instRecycle[instRecycleCursor++] = id;
        // When every issued slot is on the stack nothing is alive, so the pool resets and is fully
        // uploaded regardless of setBuffer; with instCursor 4 the third removal triggers this.
        if(instRecycleCursor == instCursor - 1)
        {
            Array.Clear(instPool, 0, instCapacity);
            Array.Clear(instRecycle, 0, instRecycle.Length);
            instCursor = 1;
            instRecycleCursor = 0;
            instBuffer.SetData(instPool);
        }
        else if(instRecycleCursor < instCursor - 1)
        {
            if (setBuffer)
            {
                instBuffer.SetData(instPool, id, id, 1);
            }
        }
        else
        {
            // A stack deeper than the issued count is treated as unreachable.
            Assert.CannotBeReached();
        }
    }

    /// <summary>
    /// Empties the pool but keeps its capacity and GPU buffer.
    /// </summary>
    public virtual void Clear()
    {
        Array.Clear(instPool, 0, instCapacity);
        Array.Clear(instRecycle, 0, instRecycle.Length);
        instCursor = 1;
        instRecycleCursor = 0;
        instBuffer.SetData(instPool);
    }

    public virtual void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, ComputeBuffer animBuffer, ComputeBuffer astroBuffer, ComputeBuffer galaxyAstroBuffer)
    {
        // No slot has been issued, so there is nothing to cull or draw.
        if (instCursor <= 1)
        {
            return;
        }
        // The compute shader is shared, so every parameter is set again on each call before
        // dispatching.
        ComputeShader cs = Configs.GPGPU.SpaceLODCullingShader;
        int lodCnt = objectDesc.lodCount;
        cs.SetVector("_CameraPos", camPos);
        cs.SetVector("_CameraFwd", camFwd);
        cs.SetFloat("_CullingDot", camCullDot);
        cs.SetFloat("_CullingHeight", objectDesc.cullingHeight);
        // Four distances are always read, so lodDistances needs at least four entries even for
        // fewer LODs.
        cs.SetFloat("_LOD_0_Dist", objectDesc.lodDistances[0]);
        cs.SetFloat("_LOD_1_Dist", objectDesc.lodDistances[1]);
        cs.SetFloat("_LOD_2_Dist", objectDesc.lodDistances[2]);
        cs.SetFloat("_LOD_3_Dist", objectDesc.lodDistances[3]);
        cs.SetBuffer(csKernelId, "_SpaceInstBuffer", instBuffer);
        cs.SetBuffer(csKernelId, "_Global_GalaxyAstroBuffer", galaxyAstroBuffer);
        cs.SetBuffer(csKernelId, "_AstroBuffer", astroBuffer);
        // Only the first four LOD id buffers are bound by name.
        if (lodCnt > 0)
        {
            cs.SetBuffer(csKernelId, "_LOD_0_ID_Buffer", lodBatches[0].idBuffer);
        }
        if (lodCnt > 1)
        {
            cs.SetBuffer(csKernelId, "_LOD_1_ID_Buffer", lodBatches[1].idBuffer);
        }
        if (lodCnt > 2)
        {
            cs.SetBuffer(csKernelId, "_LOD_2_ID_Buffer", lodBatches[2].idBuffer);
        }
        if (lodCnt > 3)
        {
            cs.SetBuffer(csKernelId, "_LOD_3_ID_Buffer", lodBatches[3].idBuffer);
        }
        // Counters restart at zero so the ids the kernel appends describe this call only.
        for (int i = 0; i < lodCnt; i++)
        {
            lodBatches[i].idBuffer.SetCounterValue(0);
        }
        // Covers slot indices 0 to instCursor - 1: instCursor 100 with 64 threads per group
        // dispatches 2 groups, and at least one group always runs.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)instCursor / (float)csThreads)), 1, 1);
        // Each batch draws after the dispatch, from the ids it just collected.
        for (int i = 0; i < lodCnt; i++)
        {
            if (astroBuffer != null)
            {
                lodBatches[i].SetAdditionalBuffer("_AstroBuffer", astroBuffer);
            }
            if (animBuffer != null)
            {
                lodBatches[i].SetAdditionalBuffer("_AnimBuffer", animBuffer);
            }
            lodBatches[i].Render();
        }
    }

}
