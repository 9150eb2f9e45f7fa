/*
 * Draws formation instances on the starmap with one mesh, one material and a single LOD. Update
 * zeroes the cursors, calls DetermineInstanceArray to refill stateArr and groupArr, and uploads
 * them. Render runs the "_StarmapCulling" kernel to append visible instances, then draws them
 * using the append counter as the instance count. The camera position comes from the starmap view
 * rotation and zoom distance, not from the screen camera's transform.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

public class EnemyFormationUIRenderer
{
    // state buffer
    public int[] stateArr;
    public int stateCursor = 0;
    private int stateStride;
    private ComputeBuffer stateBuffer;
    public int stateGroupCount;

    // group buffer
    public EnemyFormationGroup[] groupArr;
    public int groupCursor = 0;
    private int groupStride;
    private ComputeBuffer groupBuffer;

    // culling
    private int instStride;
    private ComputeShader instCullingShader;
    private ComputeBuffer instBuffer;
    public Material instMat;
    private Mesh instMesh;
    private Layer layer;
    private EGpuWorkEntry gpuWorkType;
    private int bufferPropertyId;

    // render
    private int csKernelId;
    private uint csThreads;
    private ComputeBuffer argBuffer;
    private uint[] argArr;
    protected static string csKernelName = "_StarmapCulling";

    // callback
    public Action DetermineInstanceArray;

    private string rendererName = "";
    private string updateProfilerName = "";
    private string renderProfilerName = "";
    private string bufferPropertyName = "";

    /// <summary>
    /// Uses only submesh 0 of the mesh and the first descriptor material, which is copied here and
    /// destroyed in Free. desc.useModelId is not read, so the mesh comes from meshProcedured or
    /// mesh.
    /// </summary>
    public void Init(RenderableObjectDesc desc, ComputeShader instCullingShader, Action determineInstsFunction)
    {
        // states
        stateStride = Marshal.SizeOf<int>();
        groupStride = Marshal.SizeOf<EnemyFormationGroup>();

        // instance
        instStride = Marshal.SizeOf<EnemyFormationInst>();
        // Five draw arguments: index count, instance count, start index, base vertex and start
        // instance; Render writes the instance count on the GPU.
        argArr = new uint[5];
        instMesh = desc.meshProcedured ?? desc.mesh;
        instMat = UnityEngine.Object.Instantiate(desc.materials[0]);
        layer = desc.layer;
        gpuWorkType = desc.gpuWorkType;
        rendererName = desc.rendererName ?? "";
        bufferPropertyName = desc.bufferPropertyName ?? "";
        bufferPropertyId = Shader.PropertyToID(bufferPropertyName);
        updateProfilerName = rendererName + ".Update()";
        renderProfilerName = rendererName + ".Render()";

        argArr[0] = (uint)instMesh.GetIndexCount(0);
        argArr[1] = 0;
        argArr[2] = (uint)instMesh.GetIndexStart(0);
        argArr[3] = (uint)instMesh.GetBaseVertex(0);
        argArr[4] = 0;
        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);

        // render
        stateCursor = 0;
        this.instCullingShader = instCullingShader;
        DetermineInstanceArray = determineInstsFunction;
        csKernelId = instCullingShader.FindKernel(csKernelName);
        instCullingShader.GetKernelThreadGroupSizes(csKernelId, out csThreads, out uint y, out uint z);
    }

    /// <summary>
    /// Releases the buffers, destroys the material copy and drops the callback; Init must run again
    /// before reuse.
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
            this.instBuffer.Release();
            this.instBuffer = null;
        }
        if (this.argBuffer != null)
        {
            this.argBuffer.Release();
            this.argBuffer = null;
            this.argArr = null;
        }

        if (this.instMat != null)
        {
            UnityEngine.Object.Destroy(this.instMat);
            this.instMat = null;
        }
    }

    // dynamic cap
    public int capacity
    {
        get { return stateArr != null ? stateArr.Length : 0; }
    }

    private void RecreateInstComputeBuffer()
    {
        if (this.stateBuffer != null)
        {
            this.stateBuffer.Release();
            this.stateBuffer = null;
        }
        if (this.instBuffer != null)
        {
            this.instBuffer.Release();
            this.instBuffer = null;
        }
        // Buffers exist for any non-empty array, even while stateCursor is 0.
        if (this.stateArr != null && this.stateArr.Length > 0)
        {
            stateBuffer = new ComputeBuffer(capacity, stateStride, ComputeBufferType.Structured);
            instBuffer = new ComputeBuffer(capacity, instStride, ComputeBufferType.Append);
        }
    }

    private void RecreateGroupComputeBuffer()
    {
        if (this.groupBuffer != null)
        {
            this.groupBuffer.Release();
            this.groupBuffer = null;
        }
        if (this.groupArr != null && this.groupArr.Length > 0)
        {
            groupBuffer = new ComputeBuffer(groupArr.Length, groupStride, ComputeBufferType.Structured);
        }
    }

    /// <summary>
    /// Cursors are zeroed before the callback, so nothing draws unless the callback sets them
    /// again. Array references are compared before and after the call, and only a changed reference
    /// recreates buffers; a null array releases them. Only the first stateCursor and groupCursor
    /// entries are uploaded.
    /// </summary>
    public void Update()
    {
        stateCursor = 0;
        groupCursor = 0;
             
        // callbk
        int[] f1 = this.stateArr;
        EnemyFormationGroup[] f2 = this.groupArr;
        DetermineInstanceArray?.Invoke();

        // check compute buffer
        if (this.groupArr != f2)
        {
            RecreateGroupComputeBuffer();
        }
        if (this.stateArr != f1)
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
            if (this.instBuffer != null)
            {
                this.instBuffer.Release();
                this.instBuffer = null;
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

    public void Render(int ticks, UIStarmap uiStarmap)
    {
        // Unlike the world renderer, there is no unit count check; state entries and groups alone
        // allow drawing.
        if (stateArr == null || stateCursor <= 0 || instMesh == null || groupArr == null || groupCursor <= 0)
        {
            return;
        }

        var cam = uiStarmap.screenCamera;
        // The point at distance dist/0.00025 on the negative Z axis, rotated by the starmap view
        // rotation and converted to a float vector.
        var camPos = (Vector3)Maths.QRotateLF(uiStarmap.viewTargetURot, new VectorLF3(0.0, 0.0, -uiStarmap.screenCameraController.dist / 0.00025));
        var camFwd = cam.transform.forward;
        // The same cone as the world renderer, but widened by 20%: fov 60 and aspect 16/9 give
        // atan(0.577 × 1.778 × 1.2) ≈ 50.9°, so the dot is about 0.63.
        var camDot = Mathf.Cos(Mathf.Atan(Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * cam.aspect * 1.2f));

        // dynamic parameters
        instCullingShader.SetVector("_CameraPos", camPos);
        instCullingShader.SetVector("_CameraFwd", camFwd);
        instCullingShader.SetFloat("_CullingDot", camDot);
        // Groups are always bound as _HiveBuffer, and the culled output goes to the LOD 0 binding
        // name.
        instCullingShader.SetBuffer(csKernelId, "_HiveBuffer", groupBuffer);
        instCullingShader.SetBuffer(csKernelId, "_StateBuffer", stateBuffer);
        instCullingShader.SetInt("_StateGroupCount", stateGroupCount);
        instCullingShader.SetInt("_PortCount", stateGroupCount * groupCursor);
        instCullingShader.SetInt("_Ticks", ticks);
        instCullingShader.SetBuffer(csKernelId, "_LOD_0_InstBuffer", instBuffer);
        // Zeroing the counter before the dispatch keeps only this frame's appended instances.
        instBuffer.SetCounterValue(0);

        // dispatch
        instCullingShader.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt(stateCursor / (float)csThreads)), 1, 1);

        // indirect
        argBuffer.SetData(argArr);

        // rendering
        instMat.SetBuffer(bufferPropertyId, instBuffer);
        // Writes the append count into byte offset 4, the instance count slot that the argArr
        // upload just reset to 0.
        ComputeBuffer.CopyCount(instBuffer, argBuffer, 4);
        Graphics.DrawMeshInstancedIndirect(instMesh, 0, instMat, new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f)), argBuffer, 0, null, UnityEngine.Rendering.ShadowCastingMode.Off, false, (int)layer);
    }
}
