/*
 * Draws every instance of one mesh with GPU instancing, reading per-instance data of type T from a
 * compute buffer bound to the materials. Init builds per-submesh material copies, shadow flags and
 * indirect draw arguments from a RenderableObjectDesc. Each Update lets the DetermineInstanceArray
 * callback refill instArr and instCursor, reallocates the GPU buffer when the array object was
 * replaced, and uploads the first instCursor entries. Render then issues one indirect draw per
 * submesh, and Free releases buffers and material copies.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class GenericRenderer<T> where T : struct
{
    public ComputeBuffer instBuffer { get; private set; }
    public T[] instArr;
    public int instCursor;
    private int instStride = 0;
    public Material[] instMats;
    private Mesh instMesh;
    private bool[] castShadow;
    private Layer layer;
    private EGpuWorkEntry gpuWorkType;
    private int bufferPropertyId;
    private ComputeBuffer argBuffer;
    private uint[] argArr;
    private string rendererName = "";
    private string updateProfilerName = "";
    private string renderProfilerName = "";
    private string bufferPropertyName = "";

    public void Init(RenderableObjectDesc desc, System.Action determineInstsFunction)
    {
        // Marshalled byte size of T, used as the stride when the instance buffer is created.
        instStride = Marshal.SizeOf<T>();
        if (desc.useModelId > 0)
            instMesh = LDB.models.modelArray[desc.useModelId].prefabDesc.lodMeshes[desc.useModelLOD];
        else
            instMesh = desc.meshProcedured ?? desc.mesh;
        layer = desc.layer;
        gpuWorkType = desc.gpuWorkType;
        rendererName = desc.rendererName ?? "";
        bufferPropertyName = desc.bufferPropertyName ?? "";
        bufferPropertyId = Shader.PropertyToID(bufferPropertyName);
        updateProfilerName = rendererName + ".Update()";
        renderProfilerName = rendererName + ".Render()";
        Material[] materials = desc.materials;
        // One material slot per submesh; a null mesh gives zero slots and so no draws.
        instMats = new Material[instMesh?.subMeshCount ?? 0];
        castShadow = new bool[instMats.Length];
        for (int index = 0; index < instMats.Length; ++index)
        {
            int materialCount = materials != null ? materials.Length : 0;
            // Each material is a copy, so buffers bound in Render stay on this renderer's copies;
            // submeshes beyond the supplied materials get null and are skipped when drawing.
            instMats[index] = index < materialCount ? GameObject.Instantiate<Material>(materials[index]) : (Material)null;
            int shadowCount = desc.castShadow?.Length ?? 0;
            // The last flag repeats for extra submeshes: {true,false} over three submeshes gives
            // true,false,false, and an empty or null array gives all false.
            castShadow[index] = shadowCount != 0 && (index < shadowCount ? desc.castShadow[index] : desc.castShadow[shadowCount - 1]);
        }
        // Five uints per submesh in the layout DrawMeshInstancedIndirect reads: index count,
        // instance count, start index, base vertex, start instance; each argument is 4 bytes, so
        // submesh i starts at byte i*5*4.
        argArr = new uint[instMats.Length * 5];
        for (int index = 0; index < instMats.Length; ++index)
        {
            argArr[index * 5] = instMesh.GetIndexCount(index);
            argArr[1 + index * 5] = 0U;
            argArr[2 + index * 5] = instMesh.GetIndexStart(index);
            argArr[3 + index * 5] = instMesh.GetBaseVertex(index);
            argArr[4 + index * 5] = 0U;
        }
        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);
        instCursor = 0;
        DetermineInstanceArray = determineInstsFunction;
    }

    public void Free()
    {
        DetermineInstanceArray = null;
        instArr = null;
        instCursor = 0;
        if (instBuffer != null)
        {
            instBuffer.Release();
            instBuffer = null;
        }
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
            argArr = null;
        }
        if (instMats != null)
        {
            for (int index = 0; index < instMats.Length; ++index)
                UnityEngine.Object.Destroy(instMats[index]);
            instMats = null;
        }
        castShadow = null;
    }

    public int capacity => instArr?.Length ?? 0;

    private void RecreateComputeBuffer()
    {
        if (instBuffer != null)
        {
            instBuffer.Release();
            instBuffer = null;
        }
        // A buffer is made only when there is data, sized to the whole array so the cursor can
        // grow up to capacity without reallocating.
        if (instArr != null && instCursor > 0)
            instBuffer = new ComputeBuffer(capacity, instStride, ComputeBufferType.Default);
    }

    public void Update()
    {
        // The count restarts each frame; only what the callback counts afterwards is uploaded and
        // drawn.
        instCursor = 0;
        T[] instArr = this.instArr;
        DetermineInstanceArray?.Invoke();
        // ExpandInstanceArray replaces the array object instead of resizing it, so a changed
        // reference means the GPU buffer no longer matches capacity.
        if (instArr != this.instArr)
            RecreateComputeBuffer();
        if (this.instArr == null)
        {
            if (instBuffer != null)
            {
                instBuffer.Release();
                instBuffer = null;
            }
            instCursor = 0;
        }
        if (instBuffer == null || this.instArr == null)
            return;
        instBuffer.SetData((System.Array)this.instArr, 0, 0, instCursor);
    }

    public void ExpandInstanceArray()
    {
        // Capacity doubles with a floor of 16: null gives 16, 16 gives 32, 32 gives 64; old
        // entries are copied to the front.
        int num = (instArr?.Length ?? 0) * 2;
        if (num < 16)
            num = 16;
        T[] oldArr = this.instArr;
        this.instArr = new T[num];
        if (oldArr != null)
            System.Array.Copy(oldArr, this.instArr, oldArr.Length);
        oldArr = null;
    }

    public void ResetInstanceArray()
    {
        instArr = null;
        instCursor = 0;
    }

    public System.Action DetermineInstanceArray;

    public void Render()
    {
        if (instArr == null || instCursor <= 0 || instMesh == null)
            return;
        for (int index = 0; index < instMats.Length; ++index)
            argArr[1 + index * 5] = (uint)instCursor;
        argBuffer.SetData((System.Array)argArr);
        for (int index = 0; index < instMats.Length; ++index)
        {
            if (instMats[index] != null)
            {
                instMats[index].SetBuffer(bufferPropertyId, instBuffer);
                // Bounds are a fixed cube 400000 units wide centred on the origin rather than
                // computed from instances; castShadow sets both casting and receiving.
                Graphics.DrawMeshInstancedIndirect(instMesh, index, instMats[index], new Bounds(Vector3.zero, new Vector3(400000f, 400000f, 400000f)), argBuffer, index * 5 * 4, (MaterialPropertyBlock)null, castShadow[index] ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off, castShadow[index], (int)layer);
            }
        }
        if (gpuWorkType == EGpuWorkEntry.None)
            return;
        GpuAnalysis();
    }

    private void GpuAnalysis()
    {
        if (!PerformanceMonitor.GpuProfilerOn)
            return;
        int nInsts = instCursor;
        // Vertex work is instances times mesh vertices, e.g. 100 instances of a 250-vertex mesh
        // count as 25000.
        int nVerts = instMesh.vertexCount;
        PerformanceMonitor.RecordGpuWork(gpuWorkType, nInsts, nInsts * nVerts);
    }
}
