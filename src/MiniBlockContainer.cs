/*
 * Holds a growable pool of minimap blocks and draws them with one indirect instanced call. Slot 0
 * is never handed out, so cursor starts at 1. Freed slots go into a ring queue and are reused
 * before the pool grows. When the last slot is filled, the pool and its GPU buffer double in size.
 * Draw uploads every slot below cursor each call.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class MiniBlockContainer
{
    private Material blockInstMat;
    public MiniBlock[] blockPool;
    private int[] recycleIds;
    /// <summary>
    /// recycleBegin and recycleEnd count dequeues and enqueues; their difference is the number of
    /// queued free slots.
    /// </summary>
    private int recycleBegin;
    private int recycleEnd;
    public ComputeBuffer computeBuffer;
    private ComputeBuffer argBuffer;
    private UIMinimap3DControl uiControl;
    private Vector4 uiPos;
    /// <summary>
    /// Must stay a power of two, because ring positions are taken with &amp; (poolCapacity - 1).
    /// </summary>
    private int poolCapacity = 4;
    public int cursor = 1;
    private uint[] argArray = new uint[5];

    public MiniBlockContainer()
    {
        blockPool = new MiniBlock[poolCapacity];
        recycleIds = new int[poolCapacity];
        // 48 bytes per block; the argument buffer holds five uints.
        computeBuffer = new ComputeBuffer(poolCapacity, 48);
        argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
    }

    public void Free()
    {
        blockPool = null;
        recycleIds = null;

        if (computeBuffer != null)
        {
            computeBuffer.Release();
            computeBuffer = null;
        }
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }
        if (blockInstMat != null)
        {
            UnityEngine.Object.Destroy(blockInstMat);
            blockInstMat = null;
        }

        cursor = 1;
        recycleEnd = (recycleBegin = 0);
    }

    public int AddMiniBlock(MiniBlock block)
    {
        int num;
        if (recycleEnd - recycleBegin > 0)
        {
            // Dequeues the oldest freed index. When the queue empties, both counters return to 0;
            // when begin reaches capacity, both drop by capacity, which keeps them small without
            // changing their difference.
            num = (recycleBegin & poolCapacity - 1);

            blockPool[recycleIds[num]] = block;
            recycleBegin++;
            if (recycleBegin == recycleEnd)
            {
                recycleEnd = (recycleBegin = 0);
            }
            else if (recycleBegin == poolCapacity)
            {
                recycleBegin -= poolCapacity;
                recycleEnd -= poolCapacity;
            }

            return recycleIds[num];
        }

        recycleEnd = (recycleBegin = 0);

        // This append path is reached only with an empty queue. Example: capacity 4 fills slots 1
        // to 3; writing slot 3 makes cursor 4 and doubles capacity to 8.
        blockPool[cursor++] = block;

        if (cursor == poolCapacity)
        {
            Expand2x();
        }

        return cursor - 1;

    }

    /// <summary>
    /// Chooses a slot the same way as the other overload but sets the fields on that slot one by
    /// one.
    /// </summary>
    public int AddMiniBlock(int objId, int type, Vector3 pos, Quaternion rot, Vector3 scl)
    {
        int num1;
        int num2;
        if (recycleEnd - recycleBegin > 0)
        {
            num1 = (recycleBegin & poolCapacity - 1);
            num2 = recycleIds[num1];

            blockPool[num2].objectId = objId;
            blockPool[num2].type = type;
            blockPool[num2].position = pos;
            blockPool[num2].rotation = rot;
            blockPool[num2].scale = scl;

            recycleBegin++;
            if (recycleBegin == recycleEnd)
            {
                recycleEnd = (recycleBegin = 0);
            }
            else if (recycleBegin == poolCapacity)
            {
                recycleBegin -= poolCapacity;
                recycleEnd -= poolCapacity;
            }

            return num2;
        }

        recycleEnd = (recycleBegin = 0);

        num2 = cursor++;

        blockPool[num2].objectId = objId;
        blockPool[num2].type = type;
        blockPool[num2].position = pos;
        blockPool[num2].rotation = rot;
        blockPool[num2].scale = scl;

        if (cursor == poolCapacity)
        {
            Expand2x();
        }

        return num2;

    }

    /// <summary>
    /// A slot with objectId 0 counts as free, so a second removal does nothing. Only id, type and
    /// position are reset; the slot stays below cursor and is still uploaded.
    /// </summary>
    public void RemoveMiniBlock(int index)
    {
        if (blockPool == null) return;
        // active
        if (blockPool[index].objectId != 0)
        {
            blockPool[index].objectId = 0;
            blockPool[index].type = 0;
            blockPool[index].position = Vector3.zero;
            // enq
            int num = recycleEnd & poolCapacity - 1;
            recycleIds[num] = index;
            recycleEnd++;
        }

    }

    public void Clear()
    {
        Array.Clear(blockPool, 0, blockPool.Length);
        Array.Clear(recycleIds, 0, recycleIds.Length);

        cursor = 1;
        recycleEnd = (recycleBegin = 0);
    }

    /// <summary>
    /// The new recycle array is not copied from the old one. Called from AddMiniBlock, this runs
    /// only while the queue is empty. The GPU buffer is recreated at the new size.
    /// </summary>
    public void Expand2x()
    {
        int num = poolCapacity << 1;
        MiniBlock[] array = blockPool;

        blockPool = new MiniBlock[num];
        recycleIds = new int[num];

        Array.Copy(array, blockPool, poolCapacity);
        poolCapacity = num;

        computeBuffer.Release();
        computeBuffer = new ComputeBuffer(poolCapacity, 48);
    }

    public void Draw(Camera _cam)
    {
        // Set Datas
        Mesh miniBlockMesh = Configs.builtin.miniBlockMesh;
        uint num = miniBlockMesh.GetIndexCount(0);

        // Uploads slots 0 through cursor - 1, freed ones included.
        computeBuffer.SetData(blockPool, 0, 0, cursor);

        // draw
        if (cursor - (recycleEnd - recycleBegin) > 0)
        {
            if (blockInstMat == null)
            {
                blockInstMat = UnityEngine.Object.Instantiate(Configs.builtin.miniBlockMat);
            }

            // localpos
            if (uiControl == null)
            {
                // The minimap control and its position are cached on the first draw; only the
                // scale ratio in w is refreshed each call.
                uiControl = UIRoot.instance.uiGame.planetGlobe.minimapControl;
                uiPos = uiControl.transform.localPosition;
            }
            uiPos.w = (float)uiControl.scaleRatio;
            blockInstMat.SetVector("_Local", uiPos);

            blockInstMat.SetBuffer("_Buffer", computeBuffer);
            // Arguments are index count, instance count (cursor), start index, base vertex and
            // start instance.
            argArray[0] = num;
            argArray[1] = (uint)cursor;
            argArray[2] = 0u;
            argArray[3] = 0u;
            argArray[4] = 0u;
            argBuffer.SetData(argArray);
            // Unity culls with a 10000-unit cube at the origin; the mesh is drawn on layer 28 for
            // the given camera only.
            Graphics.DrawMeshInstancedIndirect(miniBlockMesh, 0, blockInstMat,
                new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), argBuffer, 0, null,
                ShadowCastingMode.Off, receiveShadows: false,
                28, _cam, LightProbeUsage.Off);

            GpuAnalysis();
        }

    }

    void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            // Live blocks are slots handed out below cursor minus queued free ones; for example,
            // cursor 6 with 2 queued gives 3.
            var blocks = (cursor - (recycleEnd - recycleBegin) - 1);
            var vertex = Configs.builtin.miniBlockMesh.vertexCount;
            PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Minimap, blocks, blocks * vertex);
        }

    }

}
