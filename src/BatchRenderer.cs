/*
 * Draws one mesh with GPU indirect instancing, one draw call per submesh. The constructor clones
 * the given materials, creates an append buffer of instance ids, and writes each submesh's
 * five-uint argument record into a shared argument buffer starting at argOffset. Other code fills
 * idBuffer each frame. Render then copies the buffer's counter into each record's instance-count
 * slot, binds the instance, id and optional VertaBuffer data to the materials, and issues the
 * draws.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class BatchRenderer
{
    /// <summary>
    /// Materials are cloned with Instantiate so that per-batch SetBuffer calls leave the source
    /// assets untouched. Submeshes past _mats.Length keep a null material and are skipped
    /// everywhere.
    /// </summary>
    public BatchRenderer(Mesh _mesh, Material[] _mats, int _lod, int _bufferCap, ComputeBuffer _instBuffer, ComputeBuffer _args, int _argOffset, VertaBuffer _verta, int _layer, int cast_shadow, int recv_shadow)
    {
        this.mesh = _mesh;
        this.subCount = this.mesh.subMeshCount;
        this.materials = new Material[this.subCount];
        if (_mats != null && _mats.Length != 0)
        {
            for (int i = 0; i < this.subCount; i++)
            {
                if (i < _mats.Length)
                {
                    this.materials[i] = UnityEngine.Object.Instantiate<Material>(_mats[i]);
                }
            }
        }
        this.lod = _lod;
        this.layer = _layer;
        this.instBuffer = _instBuffer;
        // A capacity below 1 is raised to 1 so the ComputeBuffer gets a nonzero count. The id
        // buffer holds four times the capacity, so 100 becomes 400 uint entries.
        if (_bufferCap < 1)
        {
            _bufferCap = 1;
        }
        this.idBuffer = new ComputeBuffer(_bufferCap * 4, 4, ComputeBufferType.Append);
        this.idBuffer.SetCounterValue(0U);
        this.argBuffer = _args;
        this.argOffset = _argOffset;
        this.vertaBuffer = _verta;
        this.tmpArgs = new uint[5];
        
        // The shader property that receives instBuffer is picked by its element stride: 32 bytes
        // binds _InstBuffer and 36 bytes binds _SpaceInstBuffer.
        if (this.instBuffer.stride == 32)
        {
            this.mat_inst_buffer_prop = Shader.PropertyToID("_InstBuffer");
        }
        else if (this.instBuffer.stride == 36)
        {
            this.mat_inst_buffer_prop = Shader.PropertyToID("_SpaceInstBuffer");
        }
        this.mat_id_buffer_prop = Shader.PropertyToID("_IdBuffer");
        if (this.vertaBuffer != null)
        {
            this.vertaBuffer.SetBufferData();
        }
        // Each submesh owns five consecutive uints from argOffset + j*5: index count, instance
        // count, start index, base vertex and start instance. Slots 1 and 4 are written as 0 here,
        // and Render's CopyCount fills slot 1.
        for (int j = 0; j < this.subCount; j++)
        {
            this.tmpArgs[0] = this.mesh.GetIndexCount(j);
            this.tmpArgs[2] = this.mesh.GetIndexStart(j);
            this.tmpArgs[3] = (uint)this.mesh.GetBaseVertex(j);
            this.argBuffer.SetData(this.tmpArgs, 0, this.argOffset + j * 5, 5);
            if (this.materials[j] != null)
            {
                this.materials[j].SetBuffer(this.mat_inst_buffer_prop, this.instBuffer);
                this.materials[j].SetBuffer(this.mat_id_buffer_prop, this.idBuffer);
                if (this.vertaBuffer != null)
                {
                    this.vertaBuffer.SetToAnimMaterial(this.materials[j]);
                }
            }
        }
        // Shadow values act as thresholds on submesh index. With cast_shadow = 1 only submesh 0
        // casts shadows, and with 0 none do.
        this.castShadow = cast_shadow;
        this.recvShadow = recv_shadow;
        if (this.isPreview)
        {
            this.castShadow = 0;
            this.recvShadow = 0;
        }
    }

    public Mesh mesh { get; private set; }
    public Material[] materials { get; private set; }
    public ComputeBuffer instBuffer { get; set; }
    public ComputeBuffer idBuffer { get; private set; }
    public ComputeBuffer argBuffer { get; private set; }
    public int argOffset { get; private set; }
    public VertaBuffer vertaBuffer { get; private set; }
    public int subCount { get; private set; }
    public int lod { get; private set; }
    public int layer { get; private set; }

    public ModelProto modelProto;
    public bool isPreview;

    /// <summary>
    /// Scratch record of five uints, reused to write argument records and to read one back in
    /// GpuAnalysis.
    /// </summary>
    private uint[] tmpArgs;
    private int mat_inst_buffer_prop;
    private int mat_id_buffer_prop;
    private int castShadow = 99;
    private int recvShadow = 99;

    /// <summary>
    /// Destroys the cloned materials and releases idBuffer, which this object created. instBuffer
    /// and argBuffer came from the caller, so they are only dropped, not released.
    /// </summary>
    public void Free()
    {
        if (this.materials != null)
        {
            for (int i = 0; i < this.materials.Length; i++)
            {
                UnityEngine.Object.Destroy(this.materials[i]);
            }
            this.materials = null;
        }
        this.instBuffer = null;
        if (this.idBuffer != null)
        {
            this.idBuffer.Release();
            this.idBuffer = null;
        }
        this.argBuffer = null;
        this.argOffset = 0;
        this.vertaBuffer = null;
        this.tmpArgs = null;
    }

    public void Render()
    {
        for (int i = 0; i < this.subCount; i++)
        {
            if (!(this.materials[i] == null))
            {
                // Buffers are re-bound on every draw because instBuffer has a public setter and
                // may be replaced after construction.
                this.materials[i].SetBuffer(this.mat_inst_buffer_prop, this.instBuffer);
                this.materials[i].SetBuffer(this.mat_id_buffer_prop, this.idBuffer);
                if (this.vertaBuffer != null)
                {
                    this.vertaBuffer.SetToAnimMaterial(this.materials[i]);
                }
                // CopyCount takes a byte offset. With argOffset 10 and submesh 1 it gets (10 + 5 +
                // 1) * 4 = 64, the instance-count slot of that record.
                ComputeBuffer.CopyCount(this.idBuffer, this.argBuffer, (this.argOffset + i * 5 + 1) * 4);
                // A 10000-unit cube around the origin is passed as bounds so Unity's own culling
                // keeps the draw. The args are read from the record's start, at byte offset
                // (argOffset + i*5) * 4.
                Graphics.DrawMeshInstancedIndirect(this.mesh, i, this.materials[i], new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, (this.argOffset + i * 5) * 4, null, (this.castShadow > i) ? ShadowCastingMode.On : ShadowCastingMode.Off, this.recvShadow > i, this.layer);
            }
        }
        this.GpuAnalysis();
    }

    /// <summary>
    /// Sets the float on each non-null cloned material; both SetAdditionalBuffer overloads follow
    /// the same pattern, by name or by property id.
    /// </summary>
    public void SetAdditionalFloat(string propertyName, float value)
    {
        for (int i = 0; i < this.subCount; i++)
        {
            if (!(this.materials[i] == null))
            {
                this.materials[i].SetFloat(propertyName, value);
            }
        }
    }

    public void SetAdditionalBuffer(string propertyName, ComputeBuffer buffer)
    {
        for (int i = 0; i < this.subCount; i++)
        {
            if (!(this.materials[i] == null))
            {
                this.materials[i].SetBuffer(propertyName, buffer);
            }
        }
    }

    public void SetAdditionalBuffer(int propertyNameID, ComputeBuffer buffer)
    {
        for (int i = 0; i < this.subCount; i++)
        {
            if (!(this.materials[i] == null))
            {
                this.materials[i].SetBuffer(propertyNameID, buffer);
            }
        }
    }

    /// <summary>
    /// Reads back only the record at argOffset, so the count is submesh 0's instances and vertices
    /// are that count times the whole mesh's vertexCount. For example, 50 instances of a
    /// 1200-vertex mesh record 60000.
    /// </summary>
    private void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            this.argBuffer.GetData(this.tmpArgs, 0, this.argOffset, 5);
            int renderCount = (int)this.tmpArgs[1];
            int vertexCount = this.mesh.vertexCount;
            // Preview takes priority over model type, and a missing modelProto or an unlisted
            // object type falls back to Vegetation.
            EGpuWorkEntry entry = EGpuWorkEntry.Vegetation;
            if (this.isPreview)
            {
                entry = EGpuWorkEntry.Preview;
            }
            else if (this.modelProto == null)
            {
                entry = EGpuWorkEntry.Vegetation;
            }
            else if (this.modelProto.ObjectType == EObjectType.Vegetable)
            {
                entry = EGpuWorkEntry.Vegetation;
            }
            else if (this.modelProto.ObjectType == EObjectType.Vein)
            {
                entry = EGpuWorkEntry.Vein;
            }
            else if (this.modelProto.ObjectType == EObjectType.Entity)
            {
                entry = EGpuWorkEntry.Facility;
            }
            else if (this.modelProto.ObjectType == EObjectType.Enemy)
            {
                entry = EGpuWorkEntry.Enemy;
            }
            else if (this.modelProto.ObjectType == EObjectType.Craft)
            {
                entry = EGpuWorkEntry.Craft;
            }
            PerformanceMonitor.RecordGpuWork(entry, renderCount, renderCount * vertexCount);
            if (this.modelProto != null)
            {
                PerformanceMonitor.RecordGpuWorkByModel(this.modelProto.ID, renderCount, renderCount * vertexCount);
            }
        }
    }
}
