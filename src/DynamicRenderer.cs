/*
 * Extends ObjectRenderer with one extra Vector4 per instance slot, kept in extraPool and mirrored
 * into extraBuffer. Every change to instance slots is matched in this extra data: resizing copies
 * it, adding and removing zero the slot, and clearing wipes it. Render dispatches the LOD culling
 * compute shader to refill each LOD batch's id buffer, then binds the animation and extra buffers
 * and draws each batch.
 */
using System;
using UnityEngine;
public class DynamicRenderer : ObjectRenderer
{
    private ComputeBuffer extraBuffer;
    public Vector4[] extraPool;

    public override void Free()
    {
        base.Free();
        if (this.extraBuffer != null)
        {
            this.extraBuffer.Release();
            this.extraBuffer = null;
        }
        this.extraPool = null;
    }

    /// <summary>
    /// The old pool is copied into a new array of newCapacity, and a new buffer with a 16-byte
    /// stride is created and uploaded in full, since a ComputeBuffer cannot be resized.
    /// </summary>
    protected override void SetInstCapacity(int newCapacity)
    {
        base.SetInstCapacity(newCapacity);
        Vector4[] array = this.extraPool;
        this.extraPool = new Vector4[newCapacity];
        if (array != null)
        {
            Array.Copy(array, this.extraPool, array.Length);
        }
        if (this.extraBuffer != null)
        {
            this.extraBuffer.Release();
        }
        this.extraBuffer = new ComputeBuffer(newCapacity, 16, ComputeBufferType.Default);
        this.extraBuffer.SetData(this.extraPool);
    }

    public override void SyncInstBuffer()
    {
        this.instBuffer.SetData(this.instPool);
        this.extraBuffer.SetData(this.extraPool);
    }

    /// <summary>
    /// The slot index returned by the base is reused for the extra data, which starts at zero. With
    /// setBuffer false, the GPU copy stays stale until SyncInstBuffer uploads both pools.
    /// </summary>
    public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        int result = base.AddInst(objId, pos, rot, setBuffer);
        this.extraPool[result].x = 0f;
        this.extraPool[result].y = 0f;
        this.extraPool[result].z = 0f;
        this.extraPool[result].w = 0f;
        if (setBuffer)
        {
            this.extraBuffer.SetData(this.extraPool, result, result, 1);
        }
        return result;
    }

    /// <summary>
    /// Zeroes the removed slot the same way, so it keeps no leftover extra values.
    /// </summary>
    public override void RemoveInst(int id, bool setBuffer = true)
    {
        base.RemoveInst(id, setBuffer);
        this.extraPool[id].x = 0f;
        this.extraPool[id].y = 0f;
        this.extraPool[id].z = 0f;
        this.extraPool[id].w = 0f;
        if (setBuffer)
        {
            this.extraBuffer.SetData(this.extraPool, id, id, 1);
        }
    }

    public override void Clear()
    {
        base.Clear();
        Array.Clear(this.extraPool, 0, this.instCapacity);
        this.extraBuffer.SetData(this.extraPool);
    }

    public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
    {
        // No culling or drawing happens while instCursor is 0 or 1.
        if (this.instCursor <= 1)
        {
            return;
        }
        ComputeShader lodCullingShader = Configs.GPGPU.LODCullingShader;
        int lodCount = this.objectDesc.lodCount;
        lodCullingShader.SetVector("_CameraPos", camPos);
        lodCullingShader.SetVector("_CameraFwd", camFwd);
        lodCullingShader.SetFloat("_CullingDot", camCullDot);
        lodCullingShader.SetFloat("_PlanetRadius", planetRadius);
        lodCullingShader.SetFloat("_CullingRadius", cullingRadius);
        lodCullingShader.SetFloat("_CullingHeight", this.objectDesc.cullingHeight);
        lodCullingShader.SetInt("_LODCount", lodCount);
        // All four LOD distances are read regardless of lodCount, so lodDistances needs at least
        // four entries.
        lodCullingShader.SetFloat("_LOD_0_Dist", this.objectDesc.lodDistances[0]);
        lodCullingShader.SetFloat("_LOD_1_Dist", this.objectDesc.lodDistances[1]);
        lodCullingShader.SetFloat("_LOD_2_Dist", this.objectDesc.lodDistances[2]);
        lodCullingShader.SetFloat("_LOD_3_Dist", this.objectDesc.lodDistances[3]);
        lodCullingShader.SetBuffer(this.csKernelId, "_InstBuffer", this.instBuffer);
        if (lodCount > 0)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_0_ID_Buffer", this.lodBatches[0].idBuffer);
        }
        if (lodCount > 1)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_1_ID_Buffer", this.lodBatches[1].idBuffer);
        }
        if (lodCount > 2)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_2_ID_Buffer", this.lodBatches[2].idBuffer);
        }
        if (lodCount > 3)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_3_ID_Buffer", this.lodBatches[3].idBuffer);
        }
        // Append counters are reset before dispatch so each frame's culling starts from empty id
        // lists.
        for (int i = 0; i < lodCount; i++)
        {
            this.lodBatches[i].idBuffer.SetCounterValue(0U);
        }
        // Dispatches one thread group per csThreads instances, with at least one group. For
        // example, instCursor 130 with 64 threads gives CeilToInt(2.03) = 3 groups.
        lodCullingShader.Dispatch(this.csKernelId, Mathf.Max(1, Mathf.CeilToInt(this.instCursor / (float)this.csThreads)), 1, 1);
        for (int j = 0; j < lodCount; j++)
        {
            this.lodBatches[j].SetAdditionalBuffer("_AnimBuffer", animBuffer);
            this.lodBatches[j].SetAdditionalBuffer("_ExtraBuffer", this.extraBuffer);
            this.lodBatches[j].Render();
        }
    }
}
