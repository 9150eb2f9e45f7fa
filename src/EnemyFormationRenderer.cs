/*
 * Draws formation instances from several LOD meshes, choosing them by GPU culling. Update zeroes
 * the cursors and calls the DetermineInstanceArray callback, which fills stateArr, groupArr, their
 * cursors and unitCount. It then uploads both arrays into structured buffers, recreating a buffer
 * when its array reference changes. Render sets camera values on a compute shader whose kernel is
 * picked by LOD count; the kernel appends visible instances into one append buffer per LOD. Each
 * LOD's append counter is then copied into the indirect arguments, and every submesh of every LOD
 * is drawn, so Render uses whatever the last Update uploaded.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

public class EnemyFormationRenderer
{
    // state buffer
    public int[] stateArr;
    /// <summary>
    /// Number of stateArr entries uploaded in each Update and covered by the dispatch in Render.
    /// </summary>
    public int stateCursor = 0;
    /// <summary>
    /// Render draws nothing while this is 0, and Update zeroes it before calling the callback.
    /// </summary>
    public int unitCount = 0;
    private int stateStride;
    private ComputeBuffer stateBuffer;
    /// <summary>
    /// Passed to the shader unchanged and also multiplied by groupCursor to give _PortCount.
    /// </summary>
    public int stateGroupCount;

    // group buffer
    public EnemyFormationGroup[] groupArr;
    public int groupCursor = 0;
    private int groupStride;
    private ComputeBuffer groupBuffer;

    // culling
    private int instStride;
    private ComputeShader instCullingShader;
    /// <summary>
    /// One append buffer per LOD, each sized to stateArr.Length; the culling kernel fills them and
    /// the draws read them.
    /// </summary>
    private ComputeBuffer[] instBuffer;
    private int lodCount = 0;
    /// <summary>
    /// Indexed as [lod][submesh]; these are copies of the descriptor materials, and Free destroys
    /// them.
    /// </summary>
    public Material[][] instMats;
    private Mesh[] instMesh;
    private bool[] castShadow;
    private Layer layer;
    private EGpuWorkEntry gpuWorkType;
    private int bufferPropertyId;

    // render
    private int csKernelId;
    private uint csThreads;
    private ComputeBuffer argBuffer;
    /// <summary>
    /// 40 uints per LOD, which is eight submesh slots of five arguments each, so submesh i of LOD l
    /// starts at l*40 + i*5.
    /// </summary>
    private uint[] argArr;

    // callback
    public Action DetermineInstanceArray;

    private string rendererName = "";
    private string updateProfilerName = "";
    private string renderProfilerName = "";
    private string bufferPropertyName = "";

    /// <summary>
    /// Each descriptor in descs is one LOD, in order. Mesh, materials and draw arguments are set
    /// for every LOD, but layer, names, the buffer property and shadow flags come from the first
    /// descriptor only. onPlanet is not read here.
    /// </summary>
    public void Init(RenderableObjectDesc[] descs, ComputeShader instCullingShader, bool onPlanet, Action determineInstsFunction)
    {
        // states
        stateStride = Marshal.SizeOf<int>();
        groupStride = Marshal.SizeOf<EnemyFormationGroup>();

        // instance
        instStride = Marshal.SizeOf<EnemyFormationInst>();
        // The LOD count also picks the kernel below; for example, two descriptors select
        // "_2LODCulling" from the eight-name table.
        lodCount = descs.Length;
        instBuffer = new ComputeBuffer[lodCount];
        instMats = new Material[lodCount][];
        instMesh = new Mesh[lodCount];

        // arg
        argArr = new uint[lodCount * 8 * 5];

        for (int lodIndex = 0; lodIndex < descs.Length; lodIndex++)
        {
            RenderableObjectDesc desc = descs[lodIndex];

            if (desc.useModelId > 0)
            {
                instMesh[lodIndex] = LDB.models.modelArray[desc.useModelId].prefabDesc.lodMeshes[desc.useModelLOD];
            }
            else
            {
                instMesh[lodIndex] = desc.meshProcedured ?? desc.mesh;
            }

            Material[] desc_mats = desc.materials;
            int count = 0;
            instMats[lodIndex] = new Material[instMesh[lodIndex]?.subMeshCount ?? 0];
            Material[] inst_mats = instMats[lodIndex];
            if (lodIndex == 0)
            {
                layer = desc.layer;
                gpuWorkType = desc.gpuWorkType;
                rendererName = desc.rendererName ?? "";
                bufferPropertyName = desc.bufferPropertyName ?? "";
                bufferPropertyId = Shader.PropertyToID(bufferPropertyName);
                updateProfilerName = rendererName + ".Update()";
                renderProfilerName = rendererName + ".Render()";
                // Shadow flags are sized by LOD 0's submesh count and later applied by submesh
                // index to every LOD.
                castShadow = new bool[inst_mats.Length];
            }

            for (int i = 0; i < inst_mats.Length; i++)
            {
                count = desc_mats != null ? desc_mats.Length : 0;
                inst_mats[i] = i < count ? UnityEngine.Object.Instantiate(desc_mats[i]) : null;

                count = desc.castShadow?.Length ?? 0;
                if (lodIndex == 0)
                {
                    // Past the end of desc.castShadow the last entry repeats; a null or empty
                    // array gives false.
                    castShadow[i] = (count != 0 && (i < count ? desc.castShadow[i] : desc.castShadow[count - 1]));
                }
            }

            for (int i = 0; i < inst_mats.Length; i++)
            {
                // The instance count at offset 1 starts at 0; Render overwrites it on the GPU from
                // that LOD's append counter.
                argArr[i * 5 + lodIndex * 40] = (uint)instMesh[lodIndex].GetIndexCount(i);
                argArr[1 + i * 5 + lodIndex * 40] = 0;
                argArr[2 + i * 5 + lodIndex * 40] = (uint)instMesh[lodIndex].GetIndexStart(i);
                argArr[3 + i * 5 + lodIndex * 40] = (uint)instMesh[lodIndex].GetBaseVertex(i);
                argArr[4 + i * 5 + lodIndex * 40] = 0;
            }
        }

        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);

        stateCursor = 0;
        groupCursor = 0;
        this.instCullingShader = instCullingShader;
        DetermineInstanceArray = determineInstsFunction;

        // render
        csKernelId = instCullingShader.FindKernel(csKernelNames[lodCount]);
        // Only the X thread group size is kept, because Render divides stateCursor by it to count
        // thread groups.
        instCullingShader.GetKernelThreadGroupSizes(csKernelId, out csThreads, out uint y, out uint z);
    }

    /// <summary>
    /// Releases every GPU buffer, destroys the material copies and drops the callback, so Init must
    /// run again before further use.
    /// </summary>
    public void Free()
    {
        DetermineInstanceArray = null;
        this.stateArr = null;
        this.stateCursor = 0;
        if (this.stateBuffer != null)
        {
            this.stateBuffer.Release();
            this.stateBuffer = null;
        }

        this.groupArr = null;
        this.groupCursor = 0;
        if (this.groupBuffer != null)
        {
            this.groupBuffer.Release();
            this.groupBuffer = null;
        }

        this.instCullingShader = null;
        if (this.instBuffer != null)
        {
            for (int i = 0; i < instBuffer.Length; i++)
            {
                if (this.instBuffer[i] != null)
                {
                    this.instBuffer[i].Release();
                    this.instBuffer[i] = null;
                }
            }
            this.instBuffer = null;
        }
        if (this.argBuffer != null)
        {
            this.argBuffer.Release();
            this.argBuffer = null;
            this.argArr = null;
        }

        if (this.instMats != null)
        {
            for (int i = 0; i < instMats.Length; i++)
            {
                foreach (var item in instMats[i])
                {
                    UnityEngine.Object.Destroy(item);
                }
            }
            this.instMats = null;
        }
        this.castShadow = null;
    }

    // dynamic cap
    public int capacity
    {
        // Taken from stateArr's length, and used to size the state buffer and every per-LOD
        // instance buffer.
        get { return stateArr != null ? stateArr.Length : 0; }
    }

    private void RecreateInstComputeBuffer()
    {
        if (this.stateBuffer != null)
        {
            this.stateBuffer.Release();
            this.stateBuffer = null;
        }
        for (int i = 0; i < this.instBuffer.Length; i++)
        {
            if (this.instBuffer[i] != null)
            {
                this.instBuffer[i].Release();
                this.instBuffer[i] = null;
            }
        }
        // Buffers are created only when there are entries, so with stateCursor 0 they stay null
        // until a later Update sees stateBuffer missing while entries exist.
        if (this.stateArr != null && this.stateCursor > 0)
        {
            stateBuffer = new ComputeBuffer(capacity, stateStride, ComputeBufferType.Structured);
            for (int i = 0; i < this.instBuffer.Length; i++)
            {
                instBuffer[i] = new ComputeBuffer(capacity, instStride, ComputeBufferType.Append);
            }
        }
    }

    private void RecreateGroupComputeBuffer()
    {
        if (this.groupBuffer != null)
        {
            this.groupBuffer.Release();
            this.groupBuffer = null;
        }
        if (this.groupArr != null && this.groupCursor > 0)
        {
            groupBuffer = new ComputeBuffer(groupArr.Length, groupStride, ComputeBufferType.Structured);
        }
    }

    /// <summary>
    /// Cursors and unitCount are zeroed first, so anything the callback does not set stays empty
    /// for this frame. Both array references are captured before the callback, so a replaced array,
    /// or data arriving while its buffer is null, recreates the buffer. A null array releases its
    /// buffers. Only the first stateCursor and groupCursor entries are uploaded.
    /// </summary>
    public void Update()
    {
        unitCount = 0;
        stateCursor = 0;
        groupCursor = 0;
             
        // callbk
        int[] f1 = this.stateArr;
        EnemyFormationGroup[] f2 = this.groupArr;
        DetermineInstanceArray?.Invoke();

        // check compute buffer
        if (this.groupArr != f2 || (this.groupBuffer == null && this.groupArr != null && this.groupCursor > 0))
        {
            RecreateGroupComputeBuffer();
        }
        if (this.stateArr != f1 || (this.stateBuffer == null && this.stateArr != null && this.stateCursor > 0))
        {
            RecreateInstComputeBuffer();
        }

        // state
        if (this.stateArr == null)
        {
            if (this.stateBuffer != null)
            {
                this.stateBuffer.Release();
                this.stateBuffer = null;
            }
            this.stateCursor = 0;
            for (int i = 0; i < this.instBuffer.Length; i++)
            {
                if (this.instBuffer[i] != null)
                {
                    this.instBuffer[i].Release();
                    this.instBuffer[i] = null;
                }
            }
        }
        // group
        if (this.groupArr == null)
        {
            if (this.groupBuffer != null)
            {
                this.groupBuffer.Release();
                this.groupBuffer = null;
            }
            this.groupCursor = 0;
        }

        // upload
        if (stateBuffer != null && this.stateArr != null)
        {
            stateBuffer.SetData(this.stateArr, 0, 0, this.stateCursor);
        }
        if (groupBuffer != null && this.groupArr != null)
        {
            groupBuffer.SetData(this.groupArr, 0, 0, this.groupCursor);
        }
    }

    public void Render(int ticks, Camera cam, PlanetData planet)
    {
        // Nothing is dispatched or drawn unless the last Update supplied units, state entries and
        // groups.
        if (unitCount <= 0 || stateArr == null || stateCursor <= 0 || instMesh == null || groupArr == null || groupCursor <= 0)
        {
            return;
        }

        // mode
        bool onPlanet = planet != null;

        // dynamic parameters
        instCullingShader.SetVector("_CameraPos", cam.transform.position);
        instCullingShader.SetVector("_CameraFwd", cam.transform.forward);
        // The culling cone uses the horizontal half-angle derived from the vertical field of view
        // and the aspect, widened by 5%. For example, fov 60 and aspect 16/9 give atan(tan 30° ×
        // 1.778 × 1.05) ≈ 47.1°, so _CullingDot ≈ 0.68.
        instCullingShader.SetFloat("_CullingDot", Mathf.Cos(Mathf.Atan(Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * cam.aspect * 1.05f)));
        // On a planet the group data is bound as _BaseBuffer together with the planet radius;
        // otherwise it is bound as _HiveBuffer.
        if (onPlanet)
        {
            instCullingShader.SetFloat("_PlanetRadius", planet.realRadius);
            instCullingShader.SetBuffer(csKernelId, "_BaseBuffer", groupBuffer);
        }
        else
        {
            instCullingShader.SetBuffer(csKernelId, "_HiveBuffer", groupBuffer);
        }
        instCullingShader.SetBuffer(csKernelId, "_StateBuffer", stateBuffer);
        instCullingShader.SetInt("_StateGroupCount", stateGroupCount);
        instCullingShader.SetInt("_PortCount", stateGroupCount * groupCursor);
        instCullingShader.SetInt("_Ticks", ticks);
        // Output bindings exist by name only for the first four LODs.
        if (lodCount > 0) instCullingShader.SetBuffer(csKernelId, "_LOD_0_InstBuffer", instBuffer[0]);
        if (lodCount > 1) instCullingShader.SetBuffer(csKernelId, "_LOD_1_InstBuffer", instBuffer[1]);
        if (lodCount > 2) instCullingShader.SetBuffer(csKernelId, "_LOD_2_InstBuffer", instBuffer[2]);
        if (lodCount > 3) instCullingShader.SetBuffer(csKernelId, "_LOD_3_InstBuffer", instBuffer[3]);
        // Each append counter starts at 0 every frame, so each LOD's count covers only this
        // frame's visible instances. The dispatch below uses ceil(stateCursor / csThreads) groups
        // with a minimum of 1; for example, 100 entries at 64 threads per group give 2.
        for (int i = 0; i < lodCount; i++)
        {
            instBuffer[i].SetCounterValue(0);
        }

        // dispatch
        instCullingShader.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt(stateCursor / (float)csThreads)), 1, 1);

        // indirect
        argBuffer.SetData(argArr);

        // argArr was uploaded just before, restoring the index data with instance counts of 0. For
        // each drawn submesh, CopyCount then writes that LOD's append count into byte offset
        // 4*(argIndex+1), the instance count slot.
        for (int lodIndex = 0; lodIndex < lodCount; lodIndex++)
        {
            Material[] mats = instMats[lodIndex];
            for (int i = 0; i < mats.Length; i++)
            {
                if (mats[i] != null)
                {
                    int argIndex = lodIndex * 40 + i * 5;
                    // The shadow flag comes from LOD 0's table by submesh index.
                    bool castShadow = this.castShadow[i];

                    mats[i].SetBuffer(bufferPropertyId, instBuffer[lodIndex]);
                    ComputeBuffer.CopyCount(instBuffer[lodIndex], argBuffer, 4 * (argIndex + 1));
                    // The draw reads its five arguments starting at byte offset 4*argIndex.
                    Graphics.DrawMeshInstancedIndirect(instMesh[lodIndex], i, mats[i], new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f)), argBuffer, 4 * (argIndex), null, castShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off, castShadow, (int)layer);
                }
            }
        }

        // analysis
        if (gpuWorkType != EGpuWorkEntry.None)
        {
            GpuAnalysis();
        }
    }

    /// <summary>
    /// Readback scratch array, grown to capacity and kept between frames.
    /// </summary>
    private EnemyFormationInst[] _tmp_insts = null;

    /// <summary>
    /// Reads the draw arguments back from the GPU. For each LOD it sums the instance count of
    /// submesh 0 (slot lodIndex*40+1) and that count times the LOD mesh's vertex count, then
    /// records both totals.
    /// </summary>
    private void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            int totalCount= 0;
            int totalTri = 0;

            if (_tmp_insts == null || _tmp_insts.Length < capacity)
            {
                _tmp_insts = new EnemyFormationInst[capacity];
            }

            argBuffer.GetData(argArr, 0, 0, lodCount * 40);

            for (int lodIndex = 0; lodIndex < lodCount; lodIndex++)
            {
                instBuffer[lodIndex].GetData(_tmp_insts, 0, 0, capacity);
                int count = (int)argArr[lodIndex * 40 + 1];
                int vertCount = instMesh[lodIndex].vertexCount;
                totalCount += count;
                totalTri += (vertCount * count);
            }

            PerformanceMonitor.RecordGpuWork(gpuWorkType, totalCount, totalTri);
        }
    }

    /// <summary>
    /// Indexed by LOD count, 0 through 7.
    /// </summary>
    protected static string[] csKernelNames = new string[] {
        "_0LODCulling", "_1LODCulling", "_2LODCulling", "_3LODCulling",
        "_4LODCulling", "_5LODCulling", "_6LODCulling", "_7LODCulling"
    };
}
