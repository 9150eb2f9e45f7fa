/*
 * Stores smoke trails in one flat SmokeData array in which trail i takes trailStride consecutive
 * elements starting at i * trailStride. It draws the first trailCursor trails as instances of one
 * procedural mesh, one instance per trail, and passes the stride to the shader. InitRenderer must
 * run first: it fixes the stride, copies the material and prepares the indirect arguments.
 * SetTrailCapacity and Import resize the CPU pool, and Render recreates the GPU buffer whenever
 * its size no longer matches the pool. Export and Import leave trail 0 out of the stream.
 */
using System.Runtime.InteropServices;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class VFTrailRenderer
{
    /// <summary>
    /// Number of SmokeData elements in each trail.
    /// </summary>
    public int trailStride;
    public SmokeData[] smokePool;
    /// <summary>
    /// Trails below this index are uploaded and drawn. Render does nothing unless it is above 1.
    /// </summary>
    public int trailCursor;
    int instStride;
    ComputeBuffer instBuffer;
    public Material instMat;
    Mesh instMesh;
    Layer layer;
    EGpuWorkEntry gpuWorkType;
    int bufferPropertyId;
    string rendererName = "";
    string renderProfilerName = "";
    string bufferPropertyName = "";
    ComputeBuffer argBuffer;
    uint[] argArr;

    #region Renderer para implementation

    public void InitRenderer(RenderableObjectDesc desc, int trail_stride)
    {
        this.trailStride = trail_stride;
        // Byte size of one SmokeData, used as the GPU buffer stride.
        this.instStride = Marshal.SizeOf<SmokeData>();
        this.instMesh = desc.meshProcedured;
        this.layer = desc.layer;
        this.gpuWorkType = desc.gpuWorkType;
        this.rendererName = desc.rendererName ?? "";
        this.bufferPropertyName = desc.bufferPropertyName ?? "";
        this.bufferPropertyId = Shader.PropertyToID(this.bufferPropertyName);
        this.renderProfilerName = this.rendererName + ".Render()";
        // A material copy, so binding buffers and _Stride does not change the material in desc.
        this.instMat = UnityEngine.Object.Instantiate(desc.materials[0]);
        // Layout is index count, instance count, start index, base vertex, start instance; Render
        // fills in only the instance count.
        this.argArr = new uint[5];
        this.argArr[0] = instMesh.GetIndexCount(0);
        this.argArr[1] = 0;
        this.argArr[2] = instMesh.GetIndexStart(0);
        this.argArr[3] = instMesh.GetBaseVertex(0);
        this.argArr[4] = 0;
        this.argBuffer = new ComputeBuffer(this.argArr.Length, 4, ComputeBufferType.IndirectArguments);
    }
    /// <summary>
    /// Releases the GPU buffers and destroys the material copy; InitRenderer must run again before
    /// Render.
    /// </summary>
    public void FreeRenderer()
    {
        this.smokePool = null;
        if(this.instBuffer != null)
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
    public void ResetPool()
    {
        // The GPU buffer stays until a Render that gets past the cursor check runs
        // ValidateComputeBuffer and releases it.
        this.smokePool = null;
    }
    public void SetTrailCapacity(int newTrailCap)
    {
        if(newTrailCap < 0)
        {
            newTrailCap = 0;
        }
        // Capacity is measured in elements; for example, stride 8 and 100 trails gives 800.
        int newCapacity = newTrailCap * this.trailStride;
        int oldCapacity = this.smokePool != null ? this.smokePool.Length : 0;
        if(oldCapacity == newCapacity)
        {
            return;
        }
        SmokeData[] oldPool = this.smokePool;
        // Zero trails leaves no pool at all rather than an empty array.
        if (newTrailCap > 0)
        {
            this.smokePool = new SmokeData[newCapacity];
        }
        else
        {
            this.smokePool = null;
        }
        if (oldPool != null && this.smokePool != null)
        {
            // Keeps the leading elements, up to the smaller of the two sizes.
            Array.Copy(oldPool, this.smokePool, (newCapacity > oldCapacity) ? oldCapacity : newCapacity);
        }
    }
    public void Export(BinaryWriter w)
    {
        // Header: a zero byte, the stride, the cursor and the element count, followed by the
        // elements from index trailStride on.
        w.Write((byte)0);
        w.Write(this.trailStride);
        w.Write(this.trailCursor);
        int capacity = this.smokePool != null ? this.smokePool.Length : 0;
        // A pool that holds only trail 0 or less is written as capacity 0, so no elements follow.
        if (capacity <= this.trailStride)
        {
            capacity = 0;
        }
        w.Write(capacity);
        for (int i = this.trailStride; i < capacity; i++)
        {
            smokePool[i].Export(w);
        }
    }
    public void Import(BinaryReader r)
    {
        r.ReadByte();
        int oldTrailStride = r.ReadInt32();
        this.trailCursor = r.ReadInt32();
        // The saved stride and capacity may differ from this renderer's stride; the data is
        // reshaped after reading.
        int oldCapacity = r.ReadInt32();
        if (oldTrailStride <= 0 || oldCapacity < 0)
        {
            throw new InvalidDataException("Invalid trail data header.");
        }
        // On a seekable stream, rejects a header that declares more elements than there are bytes
        // left.
        if (r.BaseStream.CanSeek && oldCapacity > oldTrailStride
            && (long)(oldCapacity - oldTrailStride) > r.BaseStream.Length - r.BaseStream.Position)
        {
            throw new InvalidDataException("Trail data is shorter than its declared capacity.");
        }
        // Whole trails in the saved data; for example, capacity 40 and stride 4 gives 10.
        int trailCapacity = oldCapacity / oldTrailStride;
        if (oldCapacity > 0)
        {
            this.smokePool = new SmokeData[oldCapacity];
        }
        // The cursor is clamped to 1 through trailCapacity; a capacity of 0 still ends at 1.
        if (trailCursor > trailCapacity)
        {
            trailCursor = trailCapacity;
        }
        if (trailCursor < 1)
        {
            trailCursor = 1;
        }
        // Reads elements into the saved layout, skipping trail 0 just as Export does.
        for (int i = oldTrailStride; i < oldCapacity; i++)
        {
            smokePool[i].Import(r);
        }
        // Restrides each trail from 1 to trailCursor - 1, copying the shorter of the two strides.
        // For example, with old stride 4, new stride 6 and 10 trails, the new pool has 60 elements
        // and trail i moves from i*4 to i*6 with 4 elements.
        if (oldTrailStride != this.trailStride && oldCapacity > 0)
        {
            SmokeData[] oldSmokes = this.smokePool;
            this.smokePool = new SmokeData[checked(this.trailStride * (oldCapacity / oldTrailStride))];
            int stride = oldTrailStride < this.trailStride ? oldTrailStride : this.trailStride;
            for (int i = 1; i < this.trailCursor; i++)
            {
                Array.Copy(oldSmokes, i * oldTrailStride, this.smokePool, i * this.trailStride, stride);
            }
        }
    }

    /// <summary>
    /// Recreates the GPU buffer whenever its element count differs from the pool length, and leaves
    /// it null when the pool is empty.
    /// </summary>
    private void ValidateComputeBuffer()
    {
        int bufferCount = this.instBuffer?.count ?? 0;
        int bufferCountNew = this.smokePool != null ? this.smokePool.Length : 0;
        if (bufferCount != bufferCountNew)
        {
            if (instBuffer != null)
            {
                this.instBuffer.Release();
                this.instBuffer = null;
            }
            if (bufferCountNew > 0)
            {
                this.instBuffer = new ComputeBuffer(bufferCountNew, this.instStride, ComputeBufferType.Default);
            }
        }
    }

    public void Render()
    {
        if (this.trailCursor <= 1)
        {
            return;
        }

        this.ValidateComputeBuffer();
        if (this.instBuffer == null || this.smokePool == null || this.instMesh == null)
        {
            return;
        }
        // Uploads only the elements of trails below trailCursor.
        this.instBuffer.SetData(this.smokePool, 0, 0, this.trailCursor * this.trailStride);
        // One instance per trail; the shader uses _Stride to find each trail's elements.
        this.argArr[1] = (uint)this.trailCursor;
        this.argBuffer.SetData(this.argArr);
        if (this.instMat != null)
        {
            this.instMat.SetBuffer(this.bufferPropertyId, this.instBuffer);
            this.instMat.SetInt("_Stride", trailStride);
            // Drawn with very large fixed bounds, no shadows, no light probes, and on the layer
            // from the descriptor.
            Graphics.DrawMeshInstancedIndirect(this.instMesh, 0, this.instMat, new Bounds(Vector3.zero, new Vector3(400000, 400000, 400000)), this.argBuffer, 0, null, ShadowCastingMode.Off, false, (int)this.layer);
        }
        // Entries of type Other are not reported to the GPU profiler.
        if (this.gpuWorkType != EGpuWorkEntry.Other)
        {
            this.GpuAnalysis();
        }
    }
    void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            int numInstances = this.trailCursor;
            int vertexCount = this.instMesh.vertexCount;
            PerformanceMonitor.RecordGpuWork(this.gpuWorkType, numInstances, numInstances * vertexCount);
        }
    }

    #endregion
}
