/*
 * Gives each space object instance a Vector4 in extraPool, mirrors it to extraBuffer, and passes
 * it to each LOD batch as _ExtraBuffer. Within this class the entries are only ever set to zero,
 * on add, remove and clear. Render culls with the space culling shader using the astro buffers.
 */
using System;
using UnityEngine;

public class SpaceDynamicRenderer : SpaceObjectRenderer
{
    /// <summary>
    /// Four floats per element, which matches the 16-byte stride set in SetInstCapacity.
    /// </summary>
    private ComputeBuffer extraBuffer;
    public Vector4[] extraPool;

    public override void Free()
    {
        base.Free();
        if (extraBuffer != null)
        {
            extraBuffer.Release();
            extraBuffer = null;
        }
        extraPool = null;
    }

    /// <summary>
    /// Reallocates extraPool and copies old entries to the same indices, so newCapacity must not be
    /// below the old length; then extraBuffer is replaced and the pool uploaded.
    /// </summary>
    protected override void SetInstCapacity(int newCapacity)
    {
        base.SetInstCapacity(newCapacity);

        Vector4[] array = extraPool;
        extraPool = new Vector4[newCapacity];
        if (array != null)
        {
            Array.Copy(array, extraPool, array.Length);
        }
        
        if (extraBuffer != null)
        {
            extraBuffer.Release();
        }
        extraBuffer = new ComputeBuffer(newCapacity, 16);

        // sync all object buffers
        extraBuffer.SetData(extraPool);
    }

    public override void SyncInstBuffer()
    {
        instBuffer.SetData(instPool);
        extraBuffer.SetData(extraPool);
    }

    public override int AddInst(int objId, int astroId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        int index = base.AddInst(objId, astroId, pos, rot, setBuffer);
        // A new instance's extra vector starts at zero and overwrites whatever the slot held.
        extraPool[index].x = 0;
        extraPool[index].y = 0;
        extraPool[index].z = 0;
        extraPool[index].w = 0;
        if (setBuffer) extraBuffer.SetData(extraPool, index, index, 1);
        return index;
    }

    public override void RemoveInst(int id, bool setBuffer = true)
    {
        base.RemoveInst(id, setBuffer);
        // The vector is zeroed on removal too, so a freed slot carries no leftover values.
        extraPool[id].x = 0;
        extraPool[id].y = 0;
        extraPool[id].z = 0;
        extraPool[id].w = 0;
        if (setBuffer) extraBuffer.SetData(extraPool, id, id, 1);
    }

    public override void Clear()
    {
        base.Clear();
        // Only the first instCapacity entries are zeroed before the full upload.
        Array.Clear(extraPool, 0, instCapacity);
        extraBuffer.SetData(extraPool);
    }

    public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, ComputeBuffer animBuffer, ComputeBuffer astroBuffer, ComputeBuffer galaxyAstroBuffer)
    {
        if (instCursor <= 1) return;

        // Space objects use the space culling shader, which also needs the galaxy and local astro
        // buffers bound below.
        var cs = Configs.GPGPU.SpaceLODCullingShader;
        int lodCount = objectDesc.lodCount;

        cs.SetVector("_CameraPos", camPos);
        cs.SetVector("_CameraFwd", camFwd);
        cs.SetFloat("_CullingDot", camCullDot);
        cs.SetFloat("_CullingHeight", objectDesc.cullingHeight);
        cs.SetInt("_LODCount", lodCount);
        cs.SetFloat("_LOD_0_Dist", objectDesc.lodDistances[0]);
        cs.SetFloat("_LOD_1_Dist", objectDesc.lodDistances[1]);
        cs.SetFloat("_LOD_2_Dist", objectDesc.lodDistances[2]);
        cs.SetFloat("_LOD_3_Dist", objectDesc.lodDistances[3]);

        cs.SetBuffer(csKernelId, "_SpaceInstBuffer", instBuffer);
        cs.SetBuffer(csKernelId, "_Global_GalaxyAstroBuffer", galaxyAstroBuffer);
        cs.SetBuffer(csKernelId, "_AstroBuffer", astroBuffer);
        if (lodCount > 0) cs.SetBuffer(csKernelId, "_LOD_0_ID_Buffer", lodBatches[0].idBuffer);
        if (lodCount > 1) cs.SetBuffer(csKernelId, "_LOD_1_ID_Buffer", lodBatches[1].idBuffer);
        if (lodCount > 2) cs.SetBuffer(csKernelId, "_LOD_2_ID_Buffer", lodBatches[2].idBuffer);
        if (lodCount > 3) cs.SetBuffer(csKernelId, "_LOD_3_ID_Buffer", lodBatches[3].idBuffer);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            lodBatches[lod].idBuffer.SetCounterValue(0);
        }
        // Rounds instCursor / csThreads up with a minimum of one group, e.g. 130 and 64 give 3.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt(instCursor / (float)csThreads)), 1, 1);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            // Per-batch buffers are bound only when non-null, so a null anim, astro or extra
            // buffer leaves that binding unset.
            if (astroBuffer != null)
            {
                lodBatches[lod].SetAdditionalBuffer("_AstroBuffer", astroBuffer);
            }
            if (animBuffer != null)
            {
                lodBatches[lod].SetAdditionalBuffer("_AnimBuffer", animBuffer);
            }
            if (extraBuffer != null)
            {
                lodBatches[lod].SetAdditionalBuffer("_ExtraBuffer", extraBuffer);
            }
            lodBatches[lod].Render();
        }
    }
}
