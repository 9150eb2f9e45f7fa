/*
 * Draws the starmap view of instances held by a SpaceObjectRenderer, reusing that renderer's
 * instance buffer and cursor instead of keeping a pool of its own. Init builds one BatchRenderer
 * for the prefab's starmap mesh and looks up the starmap culling kernel. Render dispatches that
 * kernel into the batch's id buffer and then draws the batch.
 */
using System.Linq;
using UnityEngine;

public class StarmapObjectRenderer
{
    protected static string csKernelName = "_StarmapCulling";

    private StarmapGPUInstancingManager manager;

    /// <summary>
    /// Identity is read through relatedRenderer, so these report 0 or null until Init succeeds.
    /// </summary>
    public int modelId => relatedRenderer == null ? 0 : relatedRenderer.modelId;
    public ModelProto modelProto => relatedRenderer == null ? null : relatedRenderer.modelProto;

    public PrefabDesc objectDesc => relatedRenderer == null ? null : relatedRenderer.objectDesc;

    public SpaceObjectRenderer relatedRenderer;

    public BatchRenderer batchRenderer;

    public int observeLevel;

    protected ComputeBuffer argBuffer;
    protected int argOffset;

    protected int csKernelId;
    protected uint csThreads;
    protected bool disable_culling;

    public virtual void Init(StarmapGPUInstancingManager _manager, SpaceObjectRenderer _relatedRenderer, ComputeBuffer _argBuffer, int _argOffset)
    {
        PrefabDesc prefabDesc = _relatedRenderer.objectDesc;
        Mesh mesh = prefabDesc.starmapMesh;
        // Without a starmap mesh nothing is set, and Render needs relatedRenderer and
        // batchRenderer in place.
        if (mesh == null)
        {
            return;
        }
        manager = _manager;
        relatedRenderer = _relatedRenderer;
        ComputeBuffer instBuffer = _relatedRenderer.GetInstBuffer();
        argBuffer = _argBuffer;
        argOffset = _argOffset;
        Material[] materials = new Material[] { prefabDesc.starmapMaterial };
        batchRenderer = new BatchRenderer(mesh, materials, 0, prefabDesc.batchCapacity, instBuffer, argBuffer, argOffset, prefabDesc.starmapVerta, 20, 0, 0);
        batchRenderer.modelProto = _relatedRenderer.modelProto;
        ComputeShader cs = Configs.GPGPU.SpaceLODCullingShader;
        csKernelId = cs.FindKernel(csKernelName);
        cs.GetKernelThreadGroupSizes(csKernelId, out csThreads, out _, out _);
        // The culling switch comes from the prefab and stays fixed after Init.
        disable_culling = relatedRenderer.objectDesc.disableStarmapCulling;
    }

    public virtual void Free()
    {
        manager = null;
        argBuffer = null;
        argOffset = 0;
        if (batchRenderer != null)
        {
            batchRenderer.Free();
            batchRenderer = null;
        }
        observeLevel = 0;
        csKernelId = 0;
        csThreads = 0;
    }

    public virtual void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, ComputeBuffer animBuffer, ComputeBuffer astroBuffer, ComputeBuffer galaxyAstroBuffer)
    {
        // Cursor and buffer are re-read on every call because the related renderer replaces its
        // buffer when its pool grows.
        int instCursor = relatedRenderer.instCursor;
        if (instCursor <= 1)
        {
            return;
        }
        ComputeBuffer instBuffer = relatedRenderer.GetInstBuffer();
        batchRenderer.instBuffer = instBuffer;
        ComputeShader cs = Configs.GPGPU.SpaceLODCullingShader;
        cs.SetVector("_CameraPos", camPos);
        cs.SetVector("_CameraFwd", camFwd);
        cs.SetFloat("_CullingDot", camCullDot);
        cs.SetFloat("_CullingHeight", objectDesc.cullingHeight);
        cs.SetBool("_Disable_Culling", disable_culling);
        cs.SetBuffer(csKernelId, "_SpaceInstBuffer", instBuffer);
        cs.SetBuffer(csKernelId, "_Global_Starmap_GalaxyAstroBuffer", galaxyAstroBuffer);
        cs.SetBuffer(csKernelId, "_Starmap_AstroBuffer", astroBuffer);
        cs.SetBuffer(csKernelId, "_LOD_0_ID_Buffer", batchRenderer.idBuffer);
        batchRenderer.idBuffer.SetCounterValue(0);
        // Same sizing as the space renderer: one thread per slot index from 0 to instCursor - 1,
        // with at least one group.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)instCursor / (float)csThreads)), 1, 1);
        if (astroBuffer != null)
        {
            batchRenderer.SetAdditionalBuffer("_Starmap_AstroBuffer", astroBuffer);
        }
        if (animBuffer != null)
        {
            batchRenderer.SetAdditionalBuffer("_AnimBuffer", animBuffer);
        }
        batchRenderer.Render();
    }

}
