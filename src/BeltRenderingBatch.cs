/*
 * Keeps a CPU-side pool of belt anchor records, plus one float state per anchor, copies both into
 * two GPU compute buffers, and draws one mesh instance for each group of nodeWidth anchors with an
 * indirect instanced draw. Each belt takes a block of nodeWidth consecutive slots. AddNode reuses
 * a freed block when the recycle stack holds one; otherwise it appends at nodeCursor and doubles
 * the arrays and buffers when they fill. RemoveNode pushes a block's slots onto the recycle stack,
 * and it resets the whole pool once every appended slot has been freed. AddNodeNoRefresh skips the
 * GPU upload, so RefreshData has to run before those belts show; Draw re-uploads the state array
 * on every call.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public struct BeltAnchor
{
    public float t;
    public Vector3 pos;
    public Quaternion rot;
    /// <summary>
    /// 32 bytes per anchor: one float t, three floats for pos and four for rot. This matches the
    /// stride of anchorBuffer in SetCapacity.
    /// </summary>
    public const int dataLen = 8 * 4;

    /// <summary>
    /// t = 0 also makes the block fail RemoveNode's t &gt; 1 test, so removing an already emptied
    /// block again does nothing.
    /// </summary>
    public void SetEmpty()
    {
        t = 0;
        pos = Vector3.zero;
        rot = Quaternion.identity;
    }
}

public class BeltRenderingBatch
{
    public int batchIndex = 0;

    public int nodeWidth = 2;
    /// <summary>
    /// Both pools are indexed by slot; a belt id returned by AddNode owns slots id to id +
    /// nodeWidth - 1.
    /// </summary>
    public BeltAnchor[] nodePool = null;
    public float[] statePool = null;

    /// <summary>
    /// High-water mark of appended slots, not the live count; the live count is nodeCursor -
    /// nodeRecycleCursor.
    /// </summary>
    public int nodeCursor = 0;
    private int nodeCapacity = 0;
    /// <summary>
    /// Stack of freed slot indices: RemoveNode pushes one entry per slot, and AddNode pops
    /// nodeWidth entries at once.
    /// </summary>
    private int[] nodeRecycle = null;
    private int nodeRecycleCursor = 0;

    public ComputeBuffer anchorBuffer = null;
    public ComputeBuffer stateBuffer = null;

    private ComputeBuffer argBuffer = null;
    /// <summary>
    /// Five indirect-draw arguments: index count, instance count, then three zeros.
    /// </summary>
    private uint[] argArray = null;

    private Material beltMat = null;

    public BeltRenderingBatch(int _batchIndex, int _nodeWidth)
    {
        SetCapacity(128);
        argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
        argArray = new uint[5];
        this.batchIndex = _batchIndex;
        this.nodeWidth = _nodeWidth;
    }

    public void Free()
    {
        nodePool = null;
        statePool = null;
 
		nodeRecycle = null;
        nodeCursor = 0;
        nodeCapacity = 0;
        nodeRecycleCursor = 0;

        if (anchorBuffer != null) { anchorBuffer.Release(); anchorBuffer = null; }
        if (stateBuffer != null) { stateBuffer.Release(); stateBuffer = null; }
        if (argBuffer != null) { argBuffer.Release(); argBuffer = null; }
        if (beltMat != null) { UnityEngine.Object.Destroy(beltMat); beltMat = null; }

        argArray = null;
    }
	
    /// <summary>
    /// Copies min(old capacity, new capacity) entries. Growth is reached only from the append path,
    /// which runs only while the recycle stack is empty, so nodeRecycle can be recreated without
    /// copying.
    /// </summary>
    private void SetCapacity(int newCapacity)
    {
        BeltAnchor[] nodePoolOld = nodePool;
        float[] statePoolOld = statePool;
        this.nodePool = new BeltAnchor[newCapacity];
        this.statePool = new float[newCapacity];
        this.nodeRecycle = new int[newCapacity];

        if (nodePoolOld != null)
        {
            Array.Copy(nodePoolOld, nodePool, newCapacity > nodeCapacity ? nodeCapacity : newCapacity);
        }

        if (statePoolOld != null)
        {
            Array.Copy(statePoolOld, statePool, newCapacity > nodeCapacity ? nodeCapacity : newCapacity);
        }

        nodeCapacity = newCapacity;

        // Both buffers are recreated at the new size and refilled with the first nodeCursor
        // entries, because a new ComputeBuffer starts without the old data.
        if (anchorBuffer != null) { anchorBuffer.Release(); anchorBuffer = null; }
        anchorBuffer = new ComputeBuffer(nodeCapacity, 32, ComputeBufferType.Default);
        anchorBuffer.SetData(nodePool, 0, 0, nodeCursor);

        if (stateBuffer != null) { stateBuffer.Release(); stateBuffer = null; }
        stateBuffer = new ComputeBuffer(nodeCapacity, 4, ComputeBufferType.Default);
        stateBuffer.SetData(statePool, 0, 0, nodeCursor);
    }

    public int AddNode(BeltAnchor[] nodes)
    {
        if (nodeRecycleCursor > 0)
        {
            // Rounds the top recycled slot down to its block start. RemoveNode pushes slots from
            // last to first, so with nodeWidth 2, freeing block 4 pushes 5 then 4, and 4 / 2 * 2 =
            // 4.
            var index = nodeRecycle[nodeRecycleCursor - 1] / nodeWidth * nodeWidth;
            for (int i = 0; i < nodeWidth; i++ )
            {
                nodePool[index + i].t = nodes[i].t;
                nodePool[index + i].pos = nodes[i].pos;
                nodePool[index + i].rot = nodes[i].rot;
                statePool[index + i] = 0;
            }
            nodeRecycleCursor -= nodeWidth;
            anchorBuffer.SetData(nodePool, index, index, nodeWidth);
            stateBuffer.SetData(statePool, index, index, nodeWidth);
            return index;
        }

        int beltId = nodeCursor;
        for (int i = 0; i < nodeWidth; i++)
        {
            // Growth happens when the cursor reaches capacity, so the next slot exists before it
            // is written. With capacity 128, nodeCursor 127 and nodeWidth 2: the pool grows to 256
            // before slot 127 is written, and slot 128 follows.
            nodeCursor++;
            if (nodeCursor == nodeCapacity)
            {
                SetCapacity(nodeCapacity * 2);
            }
            nodePool[beltId+i].t = nodes[i].t;
            nodePool[beltId + i].pos = nodes[i].pos;
            nodePool[beltId + i].rot = nodes[i].rot;
            statePool[beltId + i] = 0;
        }
        anchorBuffer.SetData(nodePool, beltId, beltId, nodeWidth);
        stateBuffer.SetData(statePool, beltId, beltId, nodeWidth);
        return beltId;
    }

    /// <summary>
    /// Same slot choice as AddNode, but the GPU buffers stay stale until RefreshData or a capacity
    /// change uploads them.
    /// </summary>
    public int AddNodeNoRefresh(BeltAnchor[] nodes)
    {
        if (nodeRecycleCursor > 0)
        {
            var index = nodeRecycle[nodeRecycleCursor - 1] / nodeWidth * nodeWidth;
            for (int i = 0; i < nodeWidth; i++)
            {
                nodePool[index + i].t = nodes[i].t;
                nodePool[index + i].pos = nodes[i].pos;
                nodePool[index + i].rot = nodes[i].rot;
                statePool[index + i] = 0;
            }
            nodeRecycleCursor -= nodeWidth;
            return index;
        }

        int beltId = nodeCursor;
        for (int i = 0; i < nodeWidth; i++)
        {
            nodeCursor++;
            if (nodeCursor == nodeCapacity)
            {
                SetCapacity(nodeCapacity * 2);
            }
            nodePool[beltId + i].t = nodes[i].t;
            nodePool[beltId + i].pos = nodes[i].pos;
            nodePool[beltId + i].rot = nodes[i].rot;
            statePool[beltId + i] = 0;
        }
        return beltId;
    }

    public void RemoveNode(int index)
    {
        index = index / nodeWidth * nodeWidth;
        // Only blocks whose first anchor has t above 1 are freed; an emptied block has t 0, so it
        // can never be pushed twice.
        if (nodePool[index].t > 1)
        {
            for (int i = nodeWidth - 1; i >= 0; i--)
            {
				nodePool[index+i].SetEmpty();
                statePool[index+i] = 0;
                nodeRecycle[nodeRecycleCursor] = index+i;
				nodeRecycleCursor++;
            }
            anchorBuffer.SetData(nodePool, index, index, nodeWidth);
            stateBuffer.SetData(statePool, index, index, nodeWidth);
            // Once every appended slot is on the recycle stack, everything is cleared and
            // appending restarts at slot 0.
            if (nodeRecycleCursor >= nodeCursor)
            {
                Array.Clear(nodePool, 0, nodeCapacity);
                Array.Clear(nodeRecycle, 0, nodeCapacity);
                Array.Clear(statePool, 0, nodeCapacity);
                nodeCursor = 0;
                nodeRecycleCursor = 0;
                anchorBuffer.SetData(nodePool, 0, 0, nodeCapacity);
                stateBuffer.SetData(statePool, 0, 0, nodeCapacity);
            }
        }
    }

    /// <summary>
    /// Uploads the whole capacity, including unused slots.
    /// </summary>
    public void RefreshData() 
    {
        anchorBuffer.SetData(nodePool, 0, 0, nodeCapacity);
        stateBuffer.SetData(statePool, 0, 0, nodeCapacity);
    }

    /// <summary>
    /// Clears only the CPU copy; the next Draw uploads it.
    /// </summary>
    public void ClearStates()
    {
        Array.Clear(statePool, 0, nodeCapacity);
    }

    public void Draw(Camera _cam)
    {
        // No live slots means nothing to draw.
        if (nodeCursor - nodeRecycleCursor <= 0) return;

        // state data always refresh
        stateBuffer.SetData(statePool, 0, 0, nodeCursor);

        var mesh = Configs.builtin.beltMesh[batchIndex];

        // Argument buffer used by DrawMeshInstancedIndirect.
        uint numIndices = mesh.GetIndexCount(0);
        // Each batch gets its own material copy, so binding its buffers leaves the shared config
        // material untouched.
        if (beltMat == null)
        {
            Material refMat = Configs.builtin.beltMat[batchIndex];
            beltMat = GameObject.Instantiate(refMat);
        }

        beltMat.SetBuffer("_Buffer", anchorBuffer);
        beltMat.SetBuffer("_BeltStateBuffer", stateBuffer);

        // Indirect args
        argArray[0] = (uint)numIndices;
        // The instance count covers every appended block. For example, nodeCursor 10 with
        // nodeWidth 2 gives 5 instances; freed blocks inside that range are still instanced, with
        // the zeroed data RemoveNode wrote.
        argArray[1] = (uint)(nodeCursor / nodeWidth);
        argArray[2] = 0;
        argArray[3] = 0;
        argArray[4] = 0;
        argBuffer.SetData(argArray);

        // A fixed cube of 10000 per side centred on the origin serves as the culling bounds for
        // all instances.
        Graphics.DrawMeshInstancedIndirect(
             mesh,
             0,
             beltMat,
            new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)),
             argBuffer
            );

        GpuAnalysis();
    }

    private void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            // Counts live belts only, excluding recycled blocks, unlike the draw's instance count.
            int count = (nodeCursor - nodeRecycleCursor) / nodeWidth;
            PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Belt, count, count * Configs.builtin.beltMesh[batchIndex].vertexCount);
        }
    }

}
