/*
 * Keeps a CPU-side pool of per-instance records (object id, position, rotation) for one model,
 * mirrors it into a GPU compute buffer, and draws it with one BatchRenderer per LOD. Init sizes
 * the pool, carves this model's slice of a shared indirect-argument buffer into per-LOD ranges and
 * picks a culling kernel for the LOD count. AddInst, AlterInst and RemoveInst edit slots in the
 * pool, reuse freed slots through a stack and can upload just the touched element. Render binds
 * camera and LOD settings, the instance buffer and each LOD's id buffer to the culling compute
 * shader, dispatches it over all issued slots, then has each LOD batch draw.
 */
using System;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Slot 0 of the pool is never handed out: instCursor starts at 1 and each reset returns it to 1,
/// and a slot whose objId is 0 counts as empty.
/// </summary>
public class ObjectRenderer
{
    /// <summary>
    /// One of the Init overloads must run before any other call; the overload used decides whether
    /// manager or bpManager is set, and the other stays null. With lodCount 0 it returns right
    /// after storing the model, leaving no pool, buffers or batches.
    /// </summary>
    public virtual void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
    {
        this.manager = _manager;
        this.modelId = _modelId;
        this.modelProto = LDB.models.Select(modelId);
        this.objectDesc = _objectDesc;
        if (_objectDesc.lodCount == 0)
        {
            return;
        }
        // Done before the batches are built, so lodBatches is still null on a first Init and each
        // BatchRenderer receives the new instBuffer through its constructor instead.
        SetInstCapacity(_objectDesc.startInstCapacity);
        this.argBuffer = _argBuffer;
        this.argOffset = _argOffset;
        this.lodBatches = new BatchRenderer[_objectDesc.lodCount];
        int num = this.argOffset;
        Material[] array = null;
        if (replaceMat != null)
        {
            // One replacement material per sub-mesh slot, up to eight, so each sub-mesh of each
            // LOD draws with replaceMat instead of the prefab's materials.
            array = new Material[8];
            for (int i = 0; i < 8; i++)
            {
                array[i] = replaceMat;
            }
        }
        // isPreview is copied into each batch here, so it must be set before Init to reach them.
        for (int i = 0; i < _objectDesc.lodCount; i++)
        {
            this.lodBatches[i] = new BatchRenderer(_objectDesc.lodMeshes[i], (array == null) ? _objectDesc.lodMaterials[i] : array, i, _objectDesc.batchCapacity, this.instBuffer, this.argBuffer, num, _objectDesc.lodVertas[i], 0, _objectDesc.castShadow, _objectDesc.recvShadow);
            // Each sub-mesh reserves five argument entries, so LODs sit back to back in this
            // model's slice: with argOffset 500 and a two-sub-mesh LOD 0, LOD 1 starts at 510.
            num += _objectDesc.lodMeshes[i].subMeshCount * 5;
            this.lodBatches[i].modelProto = this.modelProto;
            this.lodBatches[i].isPreview = this.isPreview;
        }
        ComputeShader lodCullingShader = Configs.GPGPU.LODCullingShader;
        // The kernel is picked by LOD count from csKernelNames, so lodCount must be below eight;
        // csThreads keeps the kernel's X group size for the dispatch in Render.
        this.csKernelId = lodCullingShader.FindKernel(csKernelNames[_objectDesc.lodCount]);
        lodCullingShader.GetKernelThreadGroupSizes(this.csKernelId, out this.csThreads, out var y, out var z);
        animBufferPropID = Shader.PropertyToID("_AnimBuffer");
    }

	/// <summary>
	/// Same steps as the other overload, but the owner is kept in bpManager.
	/// </summary>
	public virtual void Init(BPGPUInstancingManager _manager,int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
	{
        this.bpManager = _manager;
        this.modelId = _modelId;
        this.modelProto = LDB.models.Select(modelId);
		this.objectDesc = _objectDesc;
		if (_objectDesc.lodCount == 0)
		{
			return;
		}
		SetInstCapacity(_objectDesc.startInstCapacity);
		this.argBuffer = _argBuffer;
		this.argOffset = _argOffset;
		this.lodBatches = new BatchRenderer[_objectDesc.lodCount];
		int num = this.argOffset;
		Material[] array = null;
		if (replaceMat != null)
		{
			array = new Material[8];
			for (int i = 0; i < 8; i++)
			{
				array[i] = replaceMat;
			}
		}
		for (int i = 0; i < _objectDesc.lodCount; i++)
		{
			this.lodBatches[i] = new BatchRenderer(_objectDesc.lodMeshes[i], (array == null) ? _objectDesc.lodMaterials[i] : array, i, _objectDesc.batchCapacity, this.instBuffer, this.argBuffer, num, _objectDesc.lodVertas[i], 0, _objectDesc.castShadow, _objectDesc.recvShadow);
			num += _objectDesc.lodMeshes[i].subMeshCount * 5;
			this.lodBatches[i].modelProto = this.modelProto;
            this.lodBatches[i].isPreview = this.isPreview;
		}
		ComputeShader lodCullingShader = Configs.GPGPU.LODCullingShader;
		this.csKernelId = lodCullingShader.FindKernel(csKernelNames[_objectDesc.lodCount]);
		lodCullingShader.GetKernelThreadGroupSizes(this.csKernelId, out this.csThreads, out var y, out var z);
        animBufferPropID = Shader.PropertyToID("_AnimBuffer");
    }

	/// <summary>
	/// Returns the renderer to its empty state and releases the instance buffer and each LOD batch.
	/// argBuffer is only dropped, not released, because it is a slice of a buffer the manager that
	/// passed it in releases.
	/// </summary>
	public virtual void Free()
	{
        this.manager = null;
        this.bpManager = null;
		this.objectDesc = null;
		this.argBuffer = null;
		this.argOffset = 0;
		this.instPool = null;
		this.instRecycle = null;
		this.instCursor = 1;
		this.instCapacity = 0;
		this.instRecycleCursor = 0;
		if (this.instBuffer != null)
		{
			this.instBuffer.Release();
			this.instBuffer = null;
		}
		if (this.lodBatches != null)
		{
			for (int i = 0; i < this.lodBatches.Length; i++)
			{
				if (this.lodBatches[i] != null)
				{
					this.lodBatches[i].Free();
					this.lodBatches[i] = null;
				}
			}
			this.lodBatches = null;
		}
		this.csKernelId = 0;
		this.csThreads = 0U;
	}

	/// <summary>
	/// Reallocates the pool and recycle stack, copies the old pool up to the smaller of old and new
	/// capacity, and replaces the GPU buffer with a fresh one holding the whole pool. The recycle
	/// stack is not copied; AddInst only grows when that stack is empty, so no freed slot is lost.
	/// </summary>
	protected virtual void SetInstCapacity(int newCapacity)
	{
		GPUOBJECT[] array = this.instPool;
        this.instPool = new GPUOBJECT[newCapacity];
		this.instRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.instPool, (newCapacity > this.instCapacity) ? this.instCapacity : newCapacity);
		}
		this.instCapacity = newCapacity;
		if (this.instBuffer != null)
		{
			this.instBuffer.Release();
		}
        // Element stride is 32 bytes and must match the GPUOBJECT layout the culling shader reads.
        this.instBuffer = new ComputeBuffer(newCapacity, 32);
		this.instBuffer.SetData(this.instPool);
		// Batches hold their own reference to the instance buffer, so each one is repointed at the
		// new buffer after the old one is released.
		if (this.lodBatches != null)
		{
			for (int i = 0; i < this.lodBatches.Length; i++)
			{
				this.lodBatches[i].instBuffer = this.instBuffer;
			}
		}
	}

    /// <summary>
    /// Looks the kernel up on SpaceLODCullingShader; the kernel id and thread group size change
    /// only when the lookup returns a non-negative index.
    /// </summary>
    public void SetLODCullingShaderKernelId(string kernelName)
    {
        ComputeShader computeShader = Configs.GPGPU.SpaceLODCullingShader;
        int kernel = computeShader.FindKernel(kernelName);
        if (kernel >= 0)
        {
            this.csKernelId = kernel;
            computeShader.GetKernelThreadGroupSizes(this.csKernelId, out this.csThreads, out uint y, out uint z);
        }
    }

	/// <summary>
	/// Uploads the whole pool, for callers that edited slots with setBuffer false.
	/// </summary>
	public virtual void SyncInstBuffer()
	{
        instBuffer.SetData(instPool);
	}

	/// <summary>
	/// Takes the most recently freed slot first; only when the recycle stack is empty does it issue
	/// instCursor and grow. Example: capacity 4 with slots 1 to 3 issued, the next call gets slot
	/// 4, doubles capacity to 8, then writes slot 4. With setBuffer false only the CPU pool changes
	/// until a later upload.
	/// </summary>
	public virtual int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		int num = 0;
		if (this.instRecycleCursor > 0)
		{
			num = this.instRecycle[--this.instRecycleCursor];
		}
		else
		{
			num = this.instCursor++;
			if (num == this.instCapacity)
			{
				this.SetInstCapacity(this.instCapacity * 2);
			}
		}
		this.instPool[num].objId = (uint)objId;
		this.instPool[num].posx = pos.x;
		this.instPool[num].posy = pos.y;
		this.instPool[num].posz = pos.z;
		this.instPool[num].rotx = rot.x;
		this.instPool[num].roty = rot.y;
		this.instPool[num].rotz = rot.z;
		this.instPool[num].rotw = rot.w;
		if (setBuffer)
		{
			// Uploads only element num of the pool to the same index in the buffer.
			this.instBuffer.SetData(this.instPool, num, num, 1);
		}
		return num;
	}

    public virtual int AddInst(int objId, Vector3 pos, Quaternion rot, uint state, bool setBuffer = true)
    {
        int num = 0;
        if (this.instRecycleCursor > 0)
        {
            num = this.instRecycle[--this.instRecycleCursor];
        }
        else
        {
            num = this.instCursor++;
            if (num == this.instCapacity)
            {
                this.SetInstCapacity(this.instCapacity * 2);
            }
        }
        this.instPool[num].objId = (uint)objId;
        this.instPool[num].posx = pos.x;
        this.instPool[num].posy = pos.y;
        this.instPool[num].posz = pos.z;
        this.instPool[num].rotx = rot.x;
        this.instPool[num].roty = rot.y;
        this.instPool[num].rotz = rot.z;
        this.instPool[num].rotw = rot.w;
        if (setBuffer)
        {
            this.instBuffer.SetData(this.instPool, num, num, 1);
        }
        return num;
    }

    public virtual int AddInst(int objId, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, int t1, int t2, bool setBuffer = true)
    {
        int num = 0;
        if (this.instRecycleCursor > 0)
        {
            num = this.instRecycle[--this.instRecycleCursor];
        }
        else
        {
            num = this.instCursor++;
            if (num == this.instCapacity)
            {
                this.SetInstCapacity(this.instCapacity * 2);
            }
        }
        this.instPool[num].objId = (uint)objId;
        this.instPool[num].posx = pos.x;
        this.instPool[num].posy = pos.y;
        this.instPool[num].posz = pos.z;
        this.instPool[num].rotx = rot.x;
        this.instPool[num].roty = rot.y;
        this.instPool[num].rotz = rot.z;
        this.instPool[num].rotw = rot.w;
        if (setBuffer)
        {
            this.instBuffer.SetData(this.instPool, num, num, 1);
        }
        return num;
    }

    /// <summary>
    /// index is expected to be a live slot from AddInst; nothing here checks range or whether the
    /// slot is empty.
    /// </summary>
    public virtual void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        this.instPool[index].objId = (uint)objId;
        this.instPool[index].posx = pos.x;
        this.instPool[index].posy = pos.y;
        this.instPool[index].posz = pos.z;
        this.instPool[index].rotx = rot.x;
        this.instPool[index].roty = rot.y;
        this.instPool[index].rotz = rot.z;
        this.instPool[index].rotw = rot.w;
        if (setBuffer)
        {
            this.instBuffer.SetData(this.instPool, index, index, 1);
        }
    }

    public virtual void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, uint state, bool setBuffer = true)
    {
        this.instPool[index].objId = (uint)objId;
        this.instPool[index].posx = pos.x;
        this.instPool[index].posy = pos.y;
        this.instPool[index].posz = pos.z;
        this.instPool[index].rotx = rot.x;
        this.instPool[index].roty = rot.y;
        this.instPool[index].rotz = rot.z;
        this.instPool[index].rotw = rot.w;
        if (setBuffer)
        {
            this.instBuffer.SetData(this.instPool, index, index, 1);
        }
    }

    public virtual void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, int t1, int t2, bool setBuffer = true)
    {
        this.instPool[index].objId = (uint)objId;
        this.instPool[index].posx = pos.x;
        this.instPool[index].posy = pos.y;
        this.instPool[index].posz = pos.z;
        this.instPool[index].rotx = rot.x;
        this.instPool[index].roty = rot.y;
        this.instPool[index].rotz = rot.z;
        this.instPool[index].rotw = rot.w;
        if (setBuffer)
        {
            this.instBuffer.SetData(this.instPool, index, index, 1);
        }
    }

    /// <summary>
    /// Position-only variant: the slot's stored rotation is kept.
    /// </summary>
    public virtual void AlterInst(int index, int objId, Vector3 pos, bool setBuffer = true)
    {
        this.instPool[index].objId = (uint)objId;
        this.instPool[index].posx = pos.x;
        this.instPool[index].posy = pos.y;
        this.instPool[index].posz = pos.z;
        if (setBuffer)
        {
            this.instBuffer.SetData(this.instPool, index, index, 1);
        }
    }

	/// <summary>
	/// A slot whose objId is already 0 is ignored, so removing twice does not push it onto the
	/// recycle stack twice. Otherwise the slot is zeroed and pushed for reuse.
	/// </summary>
	public virtual void RemoveInst(int id, bool setBuffer = true)
	{
		if (this.instPool[id].objId != 0U)
		{
			this.instPool[id].objId = 0U;
			this.instPool[id].posx = 0f;
			this.instPool[id].posy = 0f;
			this.instPool[id].posz = 0f;
			this.instPool[id].rotx = 0f;
			this.instPool[id].roty = 0f;
			this.instPool[id].rotz = 0f;
			this.instPool[id].rotw = 0f;
			this.instRecycle[this.instRecycleCursor++] = id;
			// When every issued slot is free the renderer resets to empty. Example: slots 1 to 3
			// issued (instCursor 4); after the third removal instRecycleCursor is 3, equal to
			// instCursor - 1, so the pool is cleared, instCursor returns to 1 and the full pool is
			// uploaded whatever setBuffer says.
			if (this.instRecycleCursor == this.instCursor - 1)
			{
				Array.Clear(this.instPool, 0, this.instCapacity);
				Array.Clear(this.instRecycle, 0, this.instRecycle.Length);
				this.instCursor = 1;
				this.instRecycleCursor = 0;
				this.instBuffer.SetData(this.instPool);
				return;
			}
			if (this.instRecycleCursor < this.instCursor - 1)
			{
				if (setBuffer)
				{
					this.instBuffer.SetData(this.instPool, id, id, 1);
				}
			}
			else
			{
				// The recycle stack can never hold more entries than there are issued slots.
				Assert.CannotBeReached();
			}
		}
	}

	/// <summary>
	/// Empties all slots while keeping the current capacity and GPU buffer, then uploads the zeroed
	/// pool.
	/// </summary>
	public virtual void Clear()
	{
		Array.Clear(this.instPool, 0, this.instCapacity);
		Array.Clear(this.instRecycle, 0, this.instRecycle.Length);
		this.instCursor = 1;
		this.instRecycleCursor = 0;
        instBuffer.SetData(this.instPool);
	}

    public virtual void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
    {
        // instCursor 1 means no slot has been issued since the last reset, so nothing is
        // dispatched or drawn.
        if (this.instCursor <= 1)
        {
            return;
        }
        int lodCount = this.objectDesc.lodCount;
        ComputeShader lodCullingShader = Configs.GPGPU.LODCullingShader;
        lodCullingShader.SetVector("_CameraPos", camPos);
        lodCullingShader.SetVector("_CameraFwd", camFwd);
        lodCullingShader.SetFloat("_CullingDot", camCullDot);
        lodCullingShader.SetFloat("_PlanetRadius", planetRadius);
        lodCullingShader.SetFloat("_CullingRadius", cullingRadius);
        lodCullingShader.SetFloat("_CullingHeight", this.objectDesc.cullingHeight);
        lodCullingShader.SetInt("_LODCount", lodCount);
        // All four distances are read whatever the LOD count, so lodDistances needs at least four
        // entries.
        lodCullingShader.SetFloat("_LOD_0_Dist", this.objectDesc.lodDistances[0]);
        lodCullingShader.SetFloat("_LOD_1_Dist", this.objectDesc.lodDistances[1]);
        lodCullingShader.SetFloat("_LOD_2_Dist", this.objectDesc.lodDistances[2]);
        lodCullingShader.SetFloat("_LOD_3_Dist", this.objectDesc.lodDistances[3]);
        lodCullingShader.SetBuffer(this.csKernelId, "_InstBuffer", this.instBuffer);
        if (lodCount > 0)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_0_ID_Buffer", this.lodBatches[0].idBuffer);
        }
        if (lodCount > 1)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_1_ID_Buffer", this.lodBatches[1].idBuffer);
        }
        if (lodCount > 2)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_2_ID_Buffer", this.lodBatches[2].idBuffer);
        }
        if (lodCount > 3)
        {
            lodCullingShader.SetBuffer(this.csKernelId, "_LOD_3_ID_Buffer", this.lodBatches[3].idBuffer);
        }
        // The id buffers' counters are reset before each dispatch, so the culling pass appends
        // into empty lists each frame.
        for (int i = 0; i < lodCount; i++)
        {
            this.lodBatches[i].idBuffer.SetCounterValue(0U);
        }
        // One thread per issued slot, freed ones included, rounded up to whole groups: instCursor
        // 130 with 64-thread groups gives ceil(2.03) = 3 groups, and at least one group is
        // dispatched.
        lodCullingShader.Dispatch(this.csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)this.instCursor / this.csThreads)), 1, 1);
        for (int i = 0; i < lodCount; i++)
        {
            this.lodBatches[i].SetAdditionalBuffer(animBufferPropID, animBuffer);
            this.lodBatches[i].Render();
        }
    }

    /// <summary>
    /// Indexed by lodCount, so the entry at index 0 is never chosen, since Init returns early for
    /// zero LODs.
    /// </summary>
    protected static string[] csKernelNames = new string[] { "_0LODCulling", "_1LODCulling", "_2LODCulling", "_3LODCulling", "_4LODCulling", "_5LODCulling", "_6LODCulling", "_7LODCulling" };

	public GPUInstancingManager manager { get; private set; }

    public BPGPUInstancingManager bpManager { get; private set; }

	public ModelProto modelProto;

    public int modelId { get; private set; }

    public PrefabDesc objectDesc { get; private set; }

	/// <summary>
	/// Next never-issued slot; slots 1 to instCursor - 1 have been issued and are either live or on
	/// the recycle stack.
	/// </summary>
	public int instCursor = 1;

	public bool isPreview;

	public BatchRenderer[] lodBatches;

	protected ComputeBuffer instBuffer;

	protected ComputeBuffer argBuffer;

	protected int argOffset;

	protected int csKernelId;

	protected uint csThreads;

	/// <summary>
	/// CPU copy of the instance records; the GPU buffer mirrors it only through the uploads made in
	/// these methods.
	/// </summary>
	public GPUOBJECT[] instPool;

	public int instCapacity;

	/// <summary>
	/// Stack of freed slot indices; instRecycleCursor is its count and the next push position.
	/// </summary>
	public int[] instRecycle;

	public int instRecycleCursor;


    private int animBufferPropID;
}
