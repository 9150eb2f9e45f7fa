/*
 * Keeps a growable pool of GPU instance structs on the CPU and draws them with one indirect
 * instanced call per submesh. Add hands out slot ids, taking ids that Remove stacked in recycleIds
 * first, and otherwise taking cursor and doubling the arrays when needed. Slot 0 is never handed
 * out, so id 0 can mean "none". Flush trims cursor and capacity back to the highest live slot.
 * Render uploads slots 0 to cursor-1 into a compute buffer of matching size and reads per-submesh
 * draw arguments that InitRenderer prepared; Export and Import use the same field order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

public class DataPoolRenderer<T> where T : struct, IPoolElement
{
    /// <summary>
    /// Slot i counts as live when buffer[i].ID equals i, which Flush relies on; Remove resets a
    /// slot to default, leaving ID 0.
    /// </summary>
    public T[] buffer;
    /// <summary>
    /// Next never-used id; it starts at 1 because slot 0 is reserved, so ids in use lie in 1 to
    /// cursor-1.
    /// </summary>
    public int cursor = 1;
    public int capacity;

    /// <summary>
    /// Stack of freed ids whose height is recycleCursor; entries at recycleCursor and above are not
    /// part of the stack.
    /// </summary>
    public int[] recycleIds;
    public int recycleCursor;

    protected int instStride;
    protected ComputeBuffer instBuffer;
    public Material[] instMats;
    protected Mesh instMesh;
    protected bool[] castShadow;
    protected Layer layer;
    protected EGpuWorkEntry gpuWorkType;
    protected int bufferPropertyId;

    public int sfxProtoId;

    protected ComputeBuffer argBuffer;
    protected uint[] argArr;

    protected string rendererName = "";
    protected string renderProfilerName = "";
    protected string bufferPropertyName = "";

    /// <summary>
    /// Live elements are the used ids minus the ones waiting for reuse; for example, cursor 5 with
    /// one recycled id gives 5 - 1 - 1 = 3.
    /// </summary>
    public int count => cursor - recycleCursor - 1;

    public virtual void InitRenderer(RenderableObjectDesc desc)
    {
        instStride = Marshal.SizeOf<T>();

        if (desc.useModelId > 0)
        {
            instMesh = LDB.models.modelArray[desc.useModelId].prefabDesc.lodMeshes[desc.useModelLOD];
        }
        else
        {
            instMesh = desc.meshProcedured ?? desc.mesh;
        }
    
        layer = desc.layer;
        gpuWorkType = desc.gpuWorkType;
        rendererName = desc.rendererName ?? "";
        bufferPropertyName = desc.bufferPropertyName ?? "";
        bufferPropertyId = Shader.PropertyToID(bufferPropertyName);
        renderProfilerName = rendererName + ".Render()";

        AudioProto audioProto = LDB.audios[desc.sfxName];
        sfxProtoId = audioProto != null ? audioProto.ID : 0;

        Material[] desc_mats = desc.materials;
        // Materials and shadow flags are sized by the mesh's submesh count, not by desc.materials,
        // so a mesh of 3 submeshes with 2 materials leaves the third null, and Render skips it.
        instMats = new Material[instMesh?.subMeshCount ?? 0];
        castShadow = new bool[instMats.Length];

        for (int i = 0; i < instMats.Length; i++)
        {
            int count = desc_mats != null ? desc_mats.Length : 0;
            instMats[i] = i < count ? UnityEngine.Object.Instantiate(desc_mats[i]) : null;

            count = desc.castShadow?.Length ?? 0;
            // Submeshes past the end of desc.castShadow reuse its last entry, and a null or empty
            // array gives false for every submesh; for example, {true} with 3 submeshes turns
            // shadows on for all three.
            castShadow[i] = (count != 0 && (i < count ? desc.castShadow[i] : desc.castShadow[count - 1]));
        }

        // Five uints per submesh in the layout DrawMeshInstancedIndirect reads: index count,
        // instance count, start index, base vertex and start instance. The instance count stays 0
        // here and Render writes it each frame.
        argArr = new uint[instMats.Length * 5];

        for (int i = 0; i < instMats.Length; i++)
        {
            argArr[i * 5] = (uint)instMesh.GetIndexCount(i);
            argArr[1 + i * 5] = 0;
            argArr[2 + i * 5] = (uint)instMesh.GetIndexStart(i);
            argArr[3 + i * 5] = (uint)instMesh.GetBaseVertex(i);
            argArr[4 + i * 5] = 0;
        }

        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);
    }

    public void FreeRenderer()
    {
        // Besides dropping the CPU pool, this releases both compute buffers and destroys the
        // material copies that InitRenderer instantiated.
        FreePool();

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

        if (this.instMats != null)
        {
            for (int i = 0; i < instMats.Length; i++)
            {
                UnityEngine.Object.Destroy(instMats[i]);
            }
            this.instMats = null;
        }
        this.castShadow = null;
    }

    /// <summary>
    /// Starts an empty pool of 8 slots in which only the reserved slot 0 is counted by cursor.
    /// </summary>
    public void ResetPool(){
        buffer = new T[8]; // must at least have 1 element for null, init here for better compat with GameSave
        cursor = 1; // must at least have 1 element for null, init here for better compat with GameSave
        capacity = 8; // must at least have 1 element for null, init here for better compat with GameSave
        recycleIds = new int[8];
        recycleCursor = 0;
    }

    public void FreePool(){
        buffer = null;
        cursor = 1; // must at least have 1 element for null
        capacity = 0;
        recycleIds = null;
        recycleCursor = 0;
    }

    /// <summary>
    /// Resizes buffer and recycleIds together. A negative size counts as 0, a size of 0 drops both
    /// arrays, and a non-zero size below cursor is ignored so that no used id is cut off. Old
    /// contents are copied up to the smaller of the old and new capacity.
    /// </summary>
    public void SetCapacity(int newCap){
        if(newCap < 0){
            newCap = 0;
        }
        if(this.capacity == newCap){
            return;
        }
        if(newCap > 0 && newCap < cursor){ // can not filled in valuable length
            return;
        }
        T[] oldBuffer = buffer;
        int[] oldRecycle = recycleIds;
        if(newCap > 0){
            buffer = new T[newCap];
            recycleIds = new int[newCap];
        }
        else{
            buffer = null;
            recycleIds = null;
        }
        if(oldBuffer != null && buffer != null)
        {
            // copy old data
            Array.Copy(oldBuffer, buffer, newCap > capacity ? capacity : newCap);
            if(recycleCursor > 0){
                Array.Copy(oldRecycle, recycleIds, newCap > capacity ? capacity : newCap);
            }
        }
        capacity = newCap;
    }

    /// <summary>
    /// Returns a reference into buffer so the caller fills the new element in place; because a
    /// later Add or Flush can swap in a new array, the reference should not be kept across such
    /// calls.
    /// </summary>
    public ref T Add()
    {
        int id = 0;

        // use recycled index first
        if (this.recycleCursor > 0)
        {
            id = recycleIds[--recycleCursor];
            if (id == 0) // 不应该为0
            {
                throw new Exception("Pool recycle array was corrupted!");
            }
        }
        else
        {
            id = cursor++;
            // Ids above this limit are refused; Import checks capacity against the same bound plus
            // one.
            if (id > 268435455)
            {
                throw new Exception("Pool max size reached!");
            }
            // auto allocate more space
            int newSize = capacity;
            // Capacity doubles from a floor of 8 until id fits: from capacity 0 the first id 1
            // gives 8, and with capacity 8 the id 8 grows both arrays to 16.
            while (id >= newSize)
            {
                if (newSize < 8)
                {
                    newSize = 8;
                }
                else
                {
                    newSize *= 2;
                }
            }
            if (newSize != capacity)
            {
                SetCapacity(newSize);
            }
        }

        // A recycled slot may still hold old data, so it is reset to default before the element's
        // own Reset runs; setting ID to the slot index marks it live.
        buffer[id] = default(T);
        buffer[id].Reset();
        buffer[id].ID = id;

        return ref buffer[id];
    }

    /// <summary>
    /// Only a slot with a nonzero ID is pushed for reuse, so removing an already empty slot just
    /// clears it again. When count falls to 0, both cursors rewind, which discards the recycle
    /// stack and restarts ids at 1.
    /// </summary>
    public void Remove(int id)
    {
        if (buffer[id].ID != 0)
        {
            recycleIds[recycleCursor++] = id;
        }
        buffer[id] = default(T);

        if(this.count <= 0)
        {
            cursor = 1;
            recycleCursor = 0;
        }
    }

    /// <summary>
    /// Finds the highest live slot, moves cursor just past it, and drops recycled ids at or beyond
    /// the new cursor. It then picks the smallest capacity, from 8 upward by doubling, that exceeds
    /// that slot: a highest live id of 9 gives cursor 10 and capacity 16. With no live slot, the
    /// pool is reset to 8 empty slots.
    /// </summary>
    public void Flush()
    {
        // if usage is low, reduce cap
        if (buffer != null)
        {
            int newCursor = 0;
            // reduce
            for (int i = cursor - 1; i >= 1; i--)
            {
                if (buffer[i].ID == i)
                {
                    newCursor = i;
                    break;
                }
            }
            if (newCursor == 0)
            {
                ResetPool();
                return;
            }
            cursor = newCursor + 1;

            // update recycleArray, remove items whose id >= new cursor
            int newRecycleCursor = 0;
            for (int i = 0; i < recycleCursor; i++)
            {
                if (recycleIds[i] < cursor)
                {
                    recycleIds[newRecycleCursor] = recycleIds[i];
                    newRecycleCursor++;
                }
            }
            recycleCursor = newRecycleCursor;
            // Zeroes everything from the new stack height to the end, so no stale ids remain past
            // the kept ones.
            Array.Clear(recycleIds, recycleCursor, capacity - recycleCursor); // clean left

            int newCap = 0;
            while (newCursor >= newCap)
            {
                if (newCap < 8)
                {
                    newCap = 8;
                }
                else
                {
                    newCap *= 2;
                }
            }
            if (newCap != capacity)
            {
                SetCapacity(newCap);
            }
        }
    }

    // Export & Import
    public void Export(BinaryWriter w)
    {
        // Layout: capacity, cursor and recycleCursor as ints, then the elements of slots 1 to
        // cursor-1 through their own Export, then the recycle stack; slot 0 is not written.
        w.Write(capacity);
        w.Write(cursor);
        w.Write(recycleCursor);
        for(int i = 1; i < cursor; i++){
            buffer[i].Export(w);
        }
        for(int i = 0; i < recycleCursor; i++){
            w.Write(recycleIds[i]);
        }
    }

    /// <summary>
    /// Reads the Export layout and checks the header before allocating. Capacity must lie between 0
    /// and the id limit plus one, and cursor must be at least 1 and not above capacity, or exactly
    /// 1 when capacity is 0. The recycle height must stay below cursor, since at most cursor-1 ids
    /// can be freed. Each recycled id must lie in 1 to cursor-1, and any failed check throws.
    /// </summary>
    public void Import(BinaryReader r)
    {
        int newCap = r.ReadInt32();
        int newCursor = r.ReadInt32();
        int newRecycleCursor = r.ReadInt32();
        if (newCap < 0 || newCap > 268435455 + 1
            || newCursor < 1 || (newCap == 0 ? newCursor != 1 : newCursor > newCap)
            || newRecycleCursor < 0 || newRecycleCursor > newCap || newRecycleCursor >= newCursor)
        {
            throw new Exception("Pool save data was corrupted!");
        }
        SetCapacity(newCap);
        // SetCapacity returns early when newCap equals the current capacity, so the array lengths
        // are checked again before elements are read into them.
        if ((newCursor > 1 && (buffer == null || buffer.Length < newCursor))
            || (newRecycleCursor > 0 && (recycleIds == null || recycleIds.Length < newRecycleCursor)))
        {
            throw new Exception("Pool save data was corrupted!");
        }
        cursor = newCursor;
        recycleCursor = newRecycleCursor;
        for(int i = 1; i < cursor; i++){
            buffer[i].Import(r);
        }
        for(int i = 0; i < recycleCursor; i++){
            int id = r.ReadInt32();
            if (id < 1 || id >= cursor)
            {
                throw new Exception("Pool recycle array was corrupted!");
            }
            recycleIds[i] = id;
        }
    }

    /// <summary>
    /// Keeps instBuffer's element count equal to buffer.Length, releasing and recreating it on any
    /// mismatch; with capacity 0 it stays null.
    /// </summary>
    protected void ValidateComputeBuffer()
    {
        int lengthComputeBuffer = this.instBuffer == null ? 0 : this.instBuffer.count;
        int lengthInst= this.buffer == null ? 0 : this.buffer.Length;
        if (lengthComputeBuffer != lengthInst)
        {
            if (this.instBuffer != null)
            {
                this.instBuffer.Release();
                this.instBuffer = null;
            }
            if (capacity > 0)
            {
                instBuffer = new ComputeBuffer(this.capacity, this.instStride);
            }
        }
    }

    public virtual void Render()
    {
        if (this.count == 0) return;

        this.ValidateComputeBuffer();
        if (this.instBuffer == null || this.buffer == null || instMesh == null)
        {
            return;
        }
        // Uploads slots 0 to cursor-1, matching the instance count of cursor written below;
        // removed slots are included with their default contents.
        instBuffer.SetData(buffer, 0, 0, cursor);
        
        for (int i = 0; i < instMats.Length; i++)
        {
            argArr[1 + i * 5] = (uint)cursor;
        }
        argBuffer.SetData(argArr);

        for (int i = 0; i < instMats.Length; i++)
        {
            if (instMats[i] != null)
            {
                instMats[i].SetBuffer(bufferPropertyId, instBuffer);
                // The byte offset i*5*4 selects submesh i's five argument uints; the bounds are a
                // large fixed box around the origin.
                Graphics.DrawMeshInstancedIndirect(instMesh, i, instMats[i], new Bounds(Vector3.zero, new Vector3(400000f, 400000f, 400000f)), argBuffer, i * 5 * 4, null, castShadow[i] ? ShadowCastingMode.On : ShadowCastingMode.Off, castShadow[i], (int)layer);
            }
        }

        // analysis
        if (gpuWorkType != EGpuWorkEntry.None)
        {
            GpuAnalysis();
        }
    }

    protected void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            int totalCount = count;
            // Records the live count and that count multiplied by the mesh's vertex count.
            int totalTri = instMesh.vertexCount;
            PerformanceMonitor.RecordGpuWork(gpuWorkType, totalCount, totalCount * totalTri);
        }
    }

}
