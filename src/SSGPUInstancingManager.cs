/*
 * Owns one lazily created space renderer per model and a shared indirect-argument buffer in which
 * each model has a 100-entry slice at modelIndex * 100. Adds and alterations go straight to the
 * model's renderer, while removals are queued as (model, slot, flags) triples under a lock and
 * applied in LateUpdate through RemoveObjectModelUpdate. Render runs each frame over models from
 * index 273 up, picking an animation buffer by object type and skipping crafts, enemies or relays
 * according to the toggles; it does nothing until sectorModel is set. Init must run before any
 * other call, since every table and the argument buffer come from it.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
public class SSGPUInstancingManager
{
	public int rendererArrayLength { get; private set; }

	/// <summary>
	/// Copies per-model data from the model table into flat arrays indexed by model index; missing
	/// models get null, Entity, zero LODs and renderer type 0, so GetObjectRenderer never builds a
	/// renderer for them.
	/// </summary>
	public void Init()
	{
        ModelProto[] modelArray = LDB.models.modelArray;
        int num = modelArray.Length;
        this.rendererArrayLength = num;
        this.prefabDescs = new PrefabDesc[num];
        this.objectTypes = new EObjectType[num];
        this.lodCounts = new int[num];
        this.rendererTypes = new int[num];
        for (int i = 0; i < num; i++)
        {
            if (modelArray[i] != null)
            {
                this.prefabDescs[i] = modelArray[i].prefabDesc;
                this.objectTypes[i] = modelArray[i].ObjectType;
                this.lodCounts[i] = modelArray[i].prefabDesc.lodCount;
                this.rendererTypes[i] = modelArray[i].RendererType;
            }
            else
            {
                this.prefabDescs[i] = null;
                this.objectTypes[i] = EObjectType.Entity;
                this.lodCounts[i] = 0;
                this.rendererTypes[i] = 0;
            }
        }
        this.objectRenderers = new SpaceObjectRenderer[num];
        // Room for num * 100 * 2 four-byte entries; a model's slice starts at modelIndex * 100, so
        // model 300 starts at entry 30000.
        this.argBuffer = new ComputeBuffer(num * kModelArgLength * 2, 4, ComputeBufferType.IndirectArguments);
        this._tmpArgArray = new uint[num * kModelArgLength];
        this.argBuffer.SetData(_tmpArgArray);
        // Sized from the field initializer's capacity of 32, giving 96 ints, three per queued
        // removal.
        this.objRendererRefreshPool = new int[this.objRendererRefreshCapacity * 3];
        this.objRendererRefreshCursor = 0;
        this.objRendererRefreshCapacity = 32;
        this.renderEnemy = true;
        this.renderCraft = true;
	}

	/// <summary>
	/// Releases the argument buffer and each renderer; removals still queued are dropped without
	/// being applied.
	/// </summary>
	public void Free()
	{
		if (this.objectRenderers != null)
		{
			this.argBuffer.Release();
			for (int i = 0; i < this.objectRenderers.Length; i++)
			{
				if (this.objectRenderers[i] != null)
				{
					this.objectRenderers[i].Free();
					this.objectRenderers[i] = null;
				}
			}
			this.argBuffer = null;
			this.objectRenderers = null;
		}
        if (this.objRendererRefreshPool != null)
        {
            this.objRendererRefreshPool = null;
        }
	}

	/// <summary>
	/// Clears each existing renderer's instances but keeps the renderers and their buffers.
	/// </summary>
	public void Reset()
	{
		if (this.objectRenderers != null)
		{
			for (int i = 0; i < this.objectRenderers.Length; i++)
			{
				if (this.objectRenderers[i] != null)
				{
					this.objectRenderers[i].Clear();
				}
			}
		}
	}

	/// <summary>
	/// Returns null for index 0, out-of-range indices and models with no LODs; otherwise builds the
	/// renderer on first request and returns the cached one afterwards. Renderer type 4 builds a
	/// SpaceDynamicRenderer, 5 a SpaceRuinRenderer, and 0 or any other value a SpaceObjectRenderer.
	/// </summary>
	public SpaceObjectRenderer GetObjectRenderer(int modelIndex)
	{
		if (modelIndex == 0)
		{
			return null;
		}
		if (modelIndex < 0 || modelIndex >= this.objectRenderers.Length)
		{
			return null;
		}
		if (this.objectRenderers[modelIndex] == null)
		{
			if (this.lodCounts[modelIndex] > 0)
			{
                if (this.rendererTypes[modelIndex] == 0)
                {
                    this.objectRenderers[modelIndex] = new SpaceObjectRenderer();
                }
                else if (this.rendererTypes[modelIndex] == 4)
                {
                    this.objectRenderers[modelIndex] = new SpaceDynamicRenderer();
                }
                else if (this.rendererTypes[modelIndex] == 5)
                {
                    this.objectRenderers[modelIndex] = new SpaceRuinRenderer();
                }
                else
                {
                    this.objectRenderers[modelIndex] = new SpaceObjectRenderer();
                }
				// Passes this model's slice offset into the shared argument buffer and no
				// replacement material.
				this.objectRenderers[modelIndex].Init(this,modelIndex, this.prefabDescs[modelIndex], argBuffer, modelIndex * kModelArgLength, null);
				return this.objectRenderers[modelIndex];
			}
			return null;
		}
		else
		{
			return this.objectRenderers[modelIndex];
		}
	}

    /// <summary>
    /// Add model instance immediately.
    /// </summary>
	public int AddModel(int modelIndex, int objId, int astroId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		SpaceObjectRenderer objectRenderer = this.GetObjectRenderer(modelIndex);
		if (objectRenderer != null)
		{
			// 0 comes back when the model has no renderer.
			return objectRenderer.AddInst(objId, astroId, pos, rot, setBuffer);
		}
		return 0;
	}

    /// <summary>
    /// Applies each queued removal in queue order; bit value 2 of the flags word carries setBuffer.
    /// Requests naming a model without a renderer are dropped.
    /// </summary>
    public void RemoveObjectModelUpdate()
    {
        lock (this.objRendererRefreshLock)
        {
            if (this.objRendererRefreshCursor > 0)
            {
                for (int i = 0; i < this.objRendererRefreshCursor; i++)
                {
                    int num = this.objRendererRefreshPool[i * 3];
                    int modelId = this.objRendererRefreshPool[i * 3 + 1];
                    int num2 = this.objRendererRefreshPool[i * 3 + 2];
                    SpaceObjectRenderer objectRenderer = this.GetObjectRenderer(num);
                    if (objectRenderer != null)
                    {
                        objectRenderer.RemoveInst(modelId, (num2 & 2) > 0);
                    }
                }
            }
            // The processing and this reset run under the same lock that queuing takes.
            this.objRendererRefreshCursor = 0;
        }
    }

	/// <summary>
	/// Removal is deferred to LateUpdate so that it can be queued from several threads. The lock is
	/// taken on a dedicated object that is never replaced.
	/// </summary>
	public void RemoveModel(int modelIndex, int modelId, bool setBuffer = true)
	{
        // Each request takes three ints: model index, slot and flags. setBuffer true gives flags
        // 2; RemovePrebuildModel adds 1, giving 3.
        lock (this.objRendererRefreshLock)
        {
            int num = this.objRendererRefreshCursor++;
            // The cursor is already past the end here, so the pool is doubled before the write:
            // the 33rd request gets index 32, capacity becomes 64 and the pool 192 ints.
            if (num == this.objRendererRefreshCapacity)
            {
                this.SetObjRefreshCapacity(this.objRendererRefreshCapacity * 2);
            }
            this.objRendererRefreshPool[num * 3] = modelIndex;
            this.objRendererRefreshPool[num * 3 + 1] = modelId;
            int num2 = (setBuffer ? 1 : 0) << 1;
            this.objRendererRefreshPool[num * 3 + 2] = num2;
        }
	}

	public void RemovePrebuildModel(int modelIndex, int modelId, bool setBuffer = true)
	{
		lock (this.objRendererRefreshLock)
		{
			int num = this.objRendererRefreshCursor++;
			if (num == this.objRendererRefreshCapacity)
			{
				this.SetObjRefreshCapacity(this.objRendererRefreshCapacity * 2);
			}
			this.objRendererRefreshPool[num * 3] = modelIndex;
			this.objRendererRefreshPool[num * 3 + 1] = modelId;
			int num2 = 1 + ((setBuffer ? 1 : 0) << 1);
			this.objRendererRefreshPool[num * 3 + 2] = num2;
		}
	}

	/// <summary>
	/// Copies as many old triples as fit in the new size.
	/// </summary>
	public void SetObjRefreshCapacity(int newCapacity)
	{
		// It takes no lock itself; in this class it is called only while the queue lock is held.
		int[] array = this.objRendererRefreshPool;
        this.objRendererRefreshPool = new int[newCapacity * 3];
		if (array != null)
		{
			Array.Copy(array, this.objRendererRefreshPool, ((newCapacity > this.objRendererRefreshCapacity) ? this.objRendererRefreshCapacity : newCapacity) * 3);
        }
        this.objRendererRefreshCapacity = newCapacity;
	}

    /// <summary>
    /// Applied at once rather than queued, so it runs on the calling thread without taking the
    /// queue lock.
    /// </summary>
    public void AlterModel(int modelIndex, int modelId, int objId, int astroId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        SpaceObjectRenderer objectRenderer = this.GetObjectRenderer(modelIndex);
        if (objectRenderer != null)
        {
            objectRenderer.AlterInst(modelId, objId, astroId, pos, rot, setBuffer);
        }
    }

    /// <summary>
    /// Re-uploads each renderer's full instance pool, for renderers edited with setBuffer false.
    /// </summary>
    public void SyncAllGPUBuffer()
    {
        for (int i = MIN_MODELINDEX; i < this.objectRenderers.Length; i++)
        {
            var kv = this.objectRenderers[i];
            if (kv != null)
            {
                kv.SyncInstBuffer();
            }
        }
    }

	public void LateUpdate()
	{
		this.RemoveObjectModelUpdate();
	}

    public void Render()
    {
        if (this.sectorModel == null)
        {
            return;
        }
        // F7 forces a full re-upload of every instance pool before drawing.
        if (Input.GetKeyDown(UnityEngine.KeyCode.F7))
        {
            SyncAllGPUBuffer();
        }
        var cameraPos = GameCamera.main.transform.position;
        var cameraFwd = GameCamera.main.transform.forward;
        // Horizontal half-angle from the vertical field of view and aspect, widened by 5 percent,
        // turned into a cosine. FOV 60 and aspect 16/9: tan 30 = 0.577, times 1.778 and 1.05 gives
        // 1.078, atan is about 47.2 degrees, cos about 0.68.
        float cullingDot = Mathf.Cos(Mathf.Atan(Mathf.Tan(GameCamera.main.fieldOfView * Mathf.Deg2Rad * 0.5f) * GameCamera.main.aspect * 1.05f));
        ComputeBuffer astroBuffer = this.sectorModel.astroBuffer;
        // Models below index 273 are never drawn by this loop, nor synced by SyncAllGPUBuffer.
        for (int mi = MIN_MODELINDEX; mi < objectRenderers.Length; mi++)
        {
            var kv = objectRenderers[mi];
            if (kv != null)
            {
                ComputeBuffer astroAniamtionBuffer = null;
                if (objectTypes[mi] == EObjectType.Enemy)
                {
                    astroAniamtionBuffer = this.sectorModel.enemyAnimBuffer;
                }
                else if (objectTypes[mi] == EObjectType.Craft)
                {
                    astroAniamtionBuffer = this.sectorModel.craftAnimBuffer;
                }
                else
                {
                    astroAniamtionBuffer = null;
                }
                // prefabDescs[mi] is non-null here because a renderer only exists for a model with
                // LODs, which requires a model entry.
                if ((renderCraft || objectTypes[mi] != EObjectType.Craft) && (renderEnemy || objectTypes[mi] != EObjectType.Enemy) && (!disableRelays || !prefabDescs[mi].isDFRelay))
                {
                    kv.Render(cameraPos, cameraFwd, cullingDot, astroAniamtionBuffer, astroBuffer, this.sectorModel.galaxyAstroBuffer);
                }
            }
        }
    }

	public int[] lodCounts;

    public int[] rendererTypes;

	public EObjectType[] objectTypes;

	public PrefabDesc[] prefabDescs;

	/// <summary>
	/// Indexed by model index; null until GetObjectRenderer first builds the entry.
	/// </summary>
	public SpaceObjectRenderer[] objectRenderers;

    /// <summary>
    /// Flat queue of removal triples; objRendererRefreshCursor counts triples, not ints.
    /// </summary>
    public int[] objRendererRefreshPool;

    public int objRendererRefreshCursor;

    public int objRendererRefreshCapacity = 32;

    private readonly object objRendererRefreshLock = new object();

	public bool renderEnemy = true;

	public bool renderCraft = true;

    public bool disableRelays = false;

    public SectorModel sectorModel;

    private ComputeBuffer argBuffer;

	private uint[] _tmpArgArray;

	private const int kModelArgLength = 100;


	private const int MIN_MODELINDEX = 273;
}
