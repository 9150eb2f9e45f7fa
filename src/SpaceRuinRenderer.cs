/*
 * Keeps a SpaceRuinRenderingData record for each ruin instance in infoPool, mirrors it to
 * infoBuffer, and binds it to each LOD batch as _InfoBuffer. AddInst copies the record from the
 * space sector's ruin buffer at objId, RemoveInst resets it, and Clear zeroes it. Render follows
 * the space culling path with the astro buffers.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SpaceRuinRenderer : SpaceObjectRenderer
{
    /// <summary>
    /// GPU mirror of infoPool, whose stride comes from the struct's marshalled size.
    /// </summary>
    private ComputeBuffer infoBuffer;
    public SpaceRuinRenderingData[] infoPool;

    public override void Free()
    {
        base.Free();
        if (infoBuffer != null)
        {
            infoBuffer.Release();
            infoBuffer = null;
        }
        infoPool = null;
    }

    /// <summary>
    /// Old records keep their indices, so newCapacity must be at least the previous length; the
    /// buffer is then recreated and refilled.
    /// </summary>
    protected override void SetInstCapacity(int newCapacity)
    {
        base.SetInstCapacity(newCapacity);
        SpaceRuinRenderingData[] array = infoPool;
        infoPool = new SpaceRuinRenderingData[newCapacity];

        if (array != null)
        {
            Array.Copy(array, infoPool, array.Length);
        }
        
        if (infoBuffer != null)
        {
            infoBuffer.Release();
        }
        // Marshal.SizeOf gives the unmanaged size of the type, which keeps the stride in step with
        // its layout.
        infoBuffer = new ComputeBuffer(newCapacity, Marshal.SizeOf(typeof(SpaceRuinRenderingData)));
        // sync all object buffers
        infoBuffer.SetData(infoPool);
    }

    public override void SyncInstBuffer()
    {
        instBuffer.SetData(instPool);
        infoBuffer.SetData(infoPool);
    }

    public override int AddInst(int objId, int astroId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        int index = base.AddInst(objId, astroId, pos, rot, setBuffer);
        // objId is used as the index into spaceRuins.buffer as given, without the 24-bit mask that
        // InserterRenderer and LabRenderer apply.
        infoPool[index] = GameMain.spaceSector.spaceRuins.buffer[objId].renderingData;

        if (setBuffer) infoBuffer.SetData(infoPool, index, index, 1);
        return index;
    }

    public override void RemoveInst(int id, bool setBuffer = true)
    {
        base.RemoveInst(id, setBuffer);
        // Removal calls Reset on the record, while Clear below uses Array.Clear.
        infoPool[id].Reset();
        if (setBuffer) infoBuffer.SetData(infoPool, id, id, 1);
    }

    public override void Clear()
    {
        base.Clear();
        // Clears the first instCapacity records to default values, then uploads the whole pool.
        Array.Clear(infoPool, 0, instCapacity);
        infoBuffer.SetData(infoPool);
    }

    public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, ComputeBuffer animBuffer, ComputeBuffer astroBuffer, ComputeBuffer galaxyAstroBuffer)
    {
        if (instCursor <= 1) return;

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
        // The culling kernel gets astroBuffer without a check; only the per-batch binding below
        // tests it for null.
        cs.SetBuffer(csKernelId, "_AstroBuffer", astroBuffer);
        if (lodCount > 0) cs.SetBuffer(csKernelId, "_LOD_0_ID_Buffer", lodBatches[0].idBuffer);
        if (lodCount > 1) cs.SetBuffer(csKernelId, "_LOD_1_ID_Buffer", lodBatches[1].idBuffer);
        if (lodCount > 2) cs.SetBuffer(csKernelId, "_LOD_2_ID_Buffer", lodBatches[2].idBuffer);
        if (lodCount > 3) cs.SetBuffer(csKernelId, "_LOD_3_ID_Buffer", lodBatches[3].idBuffer);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            lodBatches[lod].idBuffer.SetCounterValue(0);
        }
        // The thread group count is instCursor / csThreads rounded up, never fewer than 1.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt(instCursor / (float)csThreads)), 1, 1);
        for (int lod = 0; lod < lodCount; ++lod)
        {
            if (astroBuffer != null)
            {
                lodBatches[lod].SetAdditionalBuffer("_AstroBuffer", astroBuffer);
            }
            // Within this class infoBuffer is null only before SetInstCapacity or after Free, and
            // then the batches draw without _InfoBuffer.
            if (infoBuffer != null)
            {
                lodBatches[lod].SetAdditionalBuffer("_InfoBuffer", infoBuffer);
            }
            lodBatches[lod].Render();
        }
    }
}
