/*
 * Keeps a CPU pool of path nodes with one float state per node, mirrors both into GPU compute
 * buffers, and draws all allocated slots as instances of one mesh through indirect arguments. New
 * nodes reuse freed slot ids from a stack first, then take the next slot from a growing cursor;
 * when the cursor reaches capacity, capacity doubles and both buffers are rebuilt. AddNode and
 * RemoveNode upload the touched slot at once, while AddNodeNoRefresh leaves uploading to a later
 * RefreshData. Draw re-uploads the states every frame, so edits to statePool need no upload of
 * their own.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class PathRenderingBatch
{
    /// <summary>
    /// Selects which entry of Configs.builtin.pathMesh and pathMat this batch draws with.
    /// </summary>
    public int batchIndex;
    public PathModel[] nodePool;
    public float[] statePool;
    /// <summary>
    /// One past the highest slot ever handed out; slots below it may be live or sitting in the
    /// recycle stack.
    /// </summary>
    public int nodeCursor;
    int nodeCapacity;
    /// <summary>
    /// Stack of freed slot ids; nodeRecycleCursor is its height, and AddNode pops from the top.
    /// </summary>
    int[] nodeRecycle;
    int nodeRecycleCursor;
    public ComputeBuffer nodeBuffer;
    public ComputeBuffer stateBuffer;
    ComputeBuffer argBuffer;
    /// <summary>
    /// Five uints in the layout DrawMeshInstancedIndirect reads: index count, instance count, start
    /// index, base vertex, start instance.
    /// </summary>
    uint[] argArray;
    Material pathMat;

    public PathRenderingBatch(int _batchIndex)
    {
        // The recycle stack is still empty here, so SetCapacity loses nothing when it reallocates
        // nodeRecycle.
        this.SetCapacity(128);
        this.argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
        this.argArray = new uint[5];
        this.batchIndex = _batchIndex;
    }
    public void Free()
    {
        this.nodePool = null;
        this.statePool = null;
        this.nodeRecycle = null;
        this.nodeCursor = 0;
        this.nodeCapacity = 0;
        this.nodeRecycleCursor = 0;
        if(this.nodeBuffer != null)
        {
            this.nodeBuffer.Release();
            this.nodeBuffer = null;
        }
        if (this.stateBuffer != null)
        {
            this.stateBuffer.Release();
            this.stateBuffer = null;
        }
        if (this.argBuffer != null)
        {
            this.argBuffer.Release();
            this.argBuffer = null;
        }
        if (this.pathMat != null)
        {
            UnityEngine.Object.Destroy(this.pathMat);
            this.pathMat = null;
        }
        this.argArray = null;
    }
    private void SetCapacity(int newCapacity)
    {
        PathModel[] newNodePool = this.nodePool;
        float[] newStatePool = this.statePool;
        this.nodePool = new PathModel[newCapacity];
        this.statePool = new float[newCapacity];
        // nodeRecycle is replaced without copying. Growth happens only in the constructor or in
        // AddNode after the recycle stack was found empty, so no pending ids are dropped.
        this.nodeRecycle = new int[newCapacity];
        // Copies the smaller of the old and new capacity. For example, growing 128 to 256 copies
        // 128 entries.
        if (newNodePool != null) Array.Copy(newNodePool, this.nodePool, (newCapacity > this.nodeCapacity) ? this.nodeCapacity : newCapacity);
        if (newStatePool != null) Array.Copy(newStatePool, this.statePool, (newCapacity > this.nodeCapacity) ? this.nodeCapacity : newCapacity);
        this.nodeCapacity = newCapacity;
        if(this.nodeBuffer != null)
        {
            this.nodeBuffer.Release();
            this.nodeBuffer = null;
        }
        this.nodeBuffer = new ComputeBuffer(this.nodeCapacity, 36, ComputeBufferType.Default);
        // Uploads only slots below nodeCursor; the rest of the new buffer is left unwritten.
        this.nodeBuffer.SetData(this.nodePool, 0, 0, nodeCursor);
        if (this.stateBuffer != null)
        {
            this.stateBuffer.Release();
            this.stateBuffer = null;
        }
        this.stateBuffer = new ComputeBuffer(this.nodeCapacity, 4, ComputeBufferType.Default);
        this.stateBuffer.SetData(this.statePool, 0, 0, nodeCursor);
    }
    public int AddNode(int pathId, int next, Vector3 pos, Quaternion rot)
    {
        int id;
        // A freed slot is reused before the cursor advances, which keeps the instance range
        // compact.
        if (this.nodeRecycleCursor > 0)
        {
            id = this.nodeRecycle[--this.nodeRecycleCursor];
            this.nodePool[id].pathId = pathId;
            this.nodePool[id].next = next;
            this.nodePool[id].pos = pos;
            this.nodePool[id].rot = rot;
            this.statePool[id] = 0f;
            this.nodeBuffer.SetData(this.nodePool, id, id, 1);
            this.stateBuffer.SetData(this.statePool, id, id, 1);
            return id;
        }
        id = this.nodeCursor++;
        // For example, with capacity 128 the 129th new node gets id 128, which equals capacity, so
        // the pools grow to 256 before index 128 is written.
        if (id == this.nodeCapacity)
        {
            this.SetCapacity(this.nodeCapacity * 2);
        }
        this.nodePool[id].pathId = pathId;
        this.nodePool[id].next = next;
        this.nodePool[id].pos = pos;
        this.nodePool[id].rot = rot;
        this.statePool[id] = 0f;
        this.nodeBuffer.SetData(this.nodePool, id, id, 1);
        this.stateBuffer.SetData(this.statePool, id, id, 1);
        return id;
    }
    /// <summary>
    /// Same slot allocation as AddNode but without any GPU upload. The caller must later call
    /// RefreshData, or the node buffer keeps old contents for these slots.
    /// </summary>
    public int AddNodeNoRefresh(int pathId, int next, Vector3 pos, Quaternion rot)
    {
        int id;
        if (this.nodeRecycleCursor > 0)
        {
            id = this.nodeRecycle[--this.nodeRecycleCursor];
            this.nodePool[id].pathId = pathId;
            this.nodePool[id].next = next;
            this.nodePool[id].pos = pos;
            this.nodePool[id].rot = rot;
            this.statePool[id] = 0f;
            return id;
        }
        id = this.nodeCursor++;
        if (id == this.nodeCapacity)
        {
            this.SetCapacity(this.nodeCapacity * 2);
        }
        this.nodePool[id].pathId = pathId;
        this.nodePool[id].next = next;
        this.nodePool[id].pos = pos;
        this.nodePool[id].rot = rot;
        this.statePool[id] = 0f;
        return id;
    }
    public void RemoveNode(int id)
    {
        // A slot whose pathId is 0 counts as already empty, so removing it again does not push a
        // second copy of the id onto the recycle stack.
        if (this.nodePool[id].pathId == 0) return;
        this.nodePool[id].SetEmpty();
        this.statePool[id] = 0f;
        this.nodeBuffer.SetData(this.nodePool, id, id, 1);
        this.stateBuffer.SetData(this.statePool, id, id, 1);
        this.nodeRecycle[this.nodeRecycleCursor++] = id;
    }
    public void RefreshData()
    {
        // Uploads the whole capacity, unused slots included, which covers every slot written by
        // AddNodeNoRefresh.
        this.nodeBuffer.SetData(this.nodePool, 0, 0, this.nodeCapacity);
        this.stateBuffer.SetData(this.statePool, 0, 0, this.nodeCapacity);
    }
    public void ClearStates()
    {
        // Only the CPU array is zeroed; the next Draw uploads the states for slots below
        // nodeCursor.
        Array.Clear(this.statePool, 0, this.nodeCapacity);
    }
    public void Draw(Camera _cam)
    {
        // Live node count: slots handed out minus slots waiting in the recycle stack.
        if (this.nodeCursor - this.nodeRecycleCursor > 0)
        {
            this.stateBuffer.SetData(this.statePool, 0, 0, this.nodeCursor);
            Mesh targetMesh = Configs.builtin.pathMesh[this.batchIndex];
            uint numIndices = targetMesh.GetIndexCount(0);
            // The material is copied once, on first use, so the SetBuffer calls below change only
            // this batch's copy and not the shared entry in Configs.
            if (this.pathMat == null)
            {
                Material original = Configs.builtin.pathMat[this.batchIndex];
                this.pathMat = UnityEngine.Object.Instantiate(original);
            }
            this.pathMat.SetBuffer("_Buffer", this.nodeBuffer);
            this.pathMat.SetBuffer("_PathStateBuffer", this.stateBuffer);
            this.argArray[0] = numIndices;
            // The instance count is nodeCursor, so recycled slots below the cursor are also
            // submitted; they hold the data RemoveNode uploaded for them.
            this.argArray[1] = (uint)this.nodeCursor;
            this.argArray[2] = (uint)0;
            this.argArray[3] = (uint)0;
            this.argArray[4] = (uint)0;
            this.argBuffer.SetData(this.argArray);
            // A fixed 10000-unit box centred on the origin serves as the culling bounds for all
            // instances.
            Graphics.DrawMeshInstancedIndirect(targetMesh, 0, this.pathMat, new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)), this.argBuffer);
            GpuAnalysis();
        }
    }

    void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            // Reports only live nodes, not the full nodeCursor instance count passed to the draw.
            int numInstances = this.nodeCursor - this.nodeRecycleCursor;
            PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Belt, numInstances, numInstances * Configs.builtin.pathMesh[this.batchIndex].vertexCount);
        }
    }
}
