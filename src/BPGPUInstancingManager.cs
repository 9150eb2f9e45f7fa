/*
 * Keeps one lazily built preview renderer per model index for drawing planned placements. All of
 * them share a single indirect-argument compute buffer in which each model owns a block of 100
 * uint entries. Adding and altering instances go straight to the model's renderer. Removals are
 * queued under a lock into a flat list of pairs and applied together in LateUpdate, followed by
 * one GPU sync of every renderer. Init must run before any other call, Free releases the GPU
 * buffers, and Render draws each non-empty renderer against the active planet.
 */
using System;
using UnityEngine;

public class BPGPUInstancingManager
{
	/// <summary>
	/// The planet in specifyPlanet wins; when it is null the game's current local planet is used,
	/// so the result can be null.
	/// </summary>
	public PlanetData activePlanet
	{
		get
		{
			if (this.specifyPlanet != null)
			{
				return this.specifyPlanet;
			}
			return GameMain.localPlanet;
		}
	}

	public PlanetFactory activeFactory
	{
		get
		{
			if (this.activePlanet == null)
			{
				return null;
			}
			return this.activePlanet.factory;
		}
	}

	public void Init()
	{
		// Model data is copied into per-index arrays so later renderer creation needs no lookup.
		// Null model slots get a null prefab and a zero LOD count, which makes
		// GetBuildPreviewRenderer return null for them.
		ModelProto[] modelArray = LDB.models.modelArray;
		int num = modelArray.Length;
		this.prefabDescs = new PrefabDesc[num];
		this.lodCounts = new int[num];
		this.rendererTypes = new int[num];
		for (int i = 0; i < num; i++)
		{
			if (modelArray[i] != null)
			{
				this.prefabDescs[i] = modelArray[i].prefabDesc;
				this.lodCounts[i] = modelArray[i].prefabDesc.lodCount;
				this.rendererTypes[i] = modelArray[i].RendererType;
			}
			else
			{
				this.prefabDescs[i] = null;
				this.lodCounts[i] = 0;
				this.rendererTypes[i] = 0;
			}
		}
		this.buildPreviewRenderers = new ObjectRenderer[num];
		// Each model gets 100 four-byte argument slots: for 300 models that is 30000 entries, and
		// model 7's block starts at 700. The zeroed array is uploaded so every slot starts at
		// zero.
		this.argBuffer = new ComputeBuffer(num * 100, 4, ComputeBufferType.IndirectArguments);
		this._tmpArgArray = new uint[num * 100];
		this.argBuffer.SetData(this._tmpArgArray);
		// Each queued removal takes two ints. The pool is sized from the capacity field before the
		// cursor and capacity are reset.
		this.bpRendererRefreshPool = new int[this.bpRendererRefreshCapacity * 2];
		this.bpRendererRefreshCursor = 0;
		this.bpRendererRefreshCapacity = 32;
	}

	public void Free()
	{
		// A null renderer array means the manager was never initialised or was already freed, so a
		// second Free skips this block.
		if (this.buildPreviewRenderers != null)
		{
			this.argBuffer.Release();
			for (int i = 0; i < this.buildPreviewRenderers.Length; i++)
			{
				if (this.buildPreviewRenderers[i] != null)
				{
					this.buildPreviewRenderers[i].Free();
					this.buildPreviewRenderers[i] = null;
				}
			}
			this.argBuffer = null;
			this.buildPreviewRenderers = null;
		}
		if (this.bpRendererRefreshPool != null)
		{
			this.bpRendererRefreshPool = null;
		}
	}

	public void Reset()
	{
		// Empties each existing renderer's instances but keeps the renderers and their GPU buffers
		// for reuse.
		if (this.buildPreviewRenderers != null)
		{
			for (int i = 0; i < this.buildPreviewRenderers.Length; i++)
			{
				if (this.buildPreviewRenderers[i] != null)
				{
					this.buildPreviewRenderers[i].Clear();
				}
			}
		}
	}

	public ObjectRenderer GetBuildPreviewRenderer(int modelIndex)
	{
		// Index 0 always yields null, as do models without LODs, so every caller must accept null.
		if (modelIndex == 0)
		{
			return null;
		}
		if (this.buildPreviewRenderers[modelIndex] != null)
		{
			return this.buildPreviewRenderers[modelIndex];
		}
		if (this.lodCounts[modelIndex] > 0)
		{
			// Renderer type picks the subclass (1 VegeRenderer, 2 InserterRenderer, 3 LabRenderer,
			// 4 DynamicRenderer, any other value the base ObjectRenderer). Inserter and lab
			// renderers are also flagged as prebuild.
			if (this.rendererTypes[modelIndex] == 1)
			{
				this.buildPreviewRenderers[modelIndex] = new VegeRenderer();
			}
			else if (this.rendererTypes[modelIndex] == 2)
			{
				this.buildPreviewRenderers[modelIndex] = new InserterRenderer();
				(this.buildPreviewRenderers[modelIndex] as InserterRenderer).isPrebuild = true;
			}
			else if (this.rendererTypes[modelIndex] == 3)
			{
				this.buildPreviewRenderers[modelIndex] = new LabRenderer();
				(this.buildPreviewRenderers[modelIndex] as LabRenderer).isPrebuild = true;
			}
			else if (this.rendererTypes[modelIndex] == 4)
			{
				this.buildPreviewRenderers[modelIndex] = new DynamicRenderer();
			}
			else
			{
				this.buildPreviewRenderers[modelIndex] = new ObjectRenderer();
			}
			this.buildPreviewRenderers[modelIndex].isPreview = true;
			// Inserters get their own preview material. The argument offset modelIndex * 100
			// matches the block reserved for this model in Init.
			this.buildPreviewRenderers[modelIndex].Init(this, modelIndex, this.prefabDescs[modelIndex], this.argBuffer, modelIndex * 100, (this.rendererTypes[modelIndex] == 2) ? Configs.builtin.previewGPUIMat_Inserter : Configs.builtin.previewGPUIMat);
			return this.buildPreviewRenderers[modelIndex];
		}
		return null;
	}

	public void AddBuildPreviewModel(int modelIndex, out int modelInstIdx, int animIdx, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		// modelInstIdx stays 0 when the model has no renderer, so 0 means nothing was added.
		modelInstIdx = 0;
		ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(modelIndex);
		if (buildPreviewRenderer != null)
		{
			modelInstIdx = buildPreviewRenderer.AddInst(animIdx, pos, rot, setBuffer);
		}
	}

	public void AddBuildPreviewModel(int modelIndex, out int modelInstIdx, int animIdx, Vector3 pos, Quaternion rot, uint state, bool setBuffer = true)
	{
		modelInstIdx = 0;
		ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(modelIndex);
		if (buildPreviewRenderer != null)
		{
			modelInstIdx = buildPreviewRenderer.AddInst(animIdx, pos, rot, state, setBuffer);
		}
	}

	public void AddBuildPreviewModel(int modelIndex, out int modelInstIdx, int animIdx, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, int t1, int t2, bool setBuffer = true)
	{
		modelInstIdx = 0;
		ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(modelIndex);
		if (buildPreviewRenderer != null)
		{
			modelInstIdx = buildPreviewRenderer.AddInst(animIdx, pos, rot, pos2, rot2, t1, t2, setBuffer);
		}
	}

	public void RemoveBuildPreviewModel(int modelIndex, int modelInstIdx, bool setBuffer = true)
	{
		// Removal is only queued here, and the instance keeps drawing until LateUpdate drains the
		// queue. The setBuffer argument is not stored, because the drain syncs all buffers once.
		lock (this.bpRendererRefreshLock)
		{
			// Post-increment hands out the slot, and the pool doubles first when the slot equals
			// capacity. For example, the 33rd removal at capacity 32 takes slot 32 after the pool
			// grows to 64.
			int num2 = this.bpRendererRefreshCursor++;
			if (num2 == this.bpRendererRefreshCapacity)
			{
				this.SetObjRefreshCapacity(this.bpRendererRefreshCapacity * 2);
			}
			this.bpRendererRefreshPool[num2 * 2] = modelIndex;
			this.bpRendererRefreshPool[num2 * 2 + 1] = modelInstIdx;
		}
	}

	public void RemoveObjectModelUpdate()
	{
		lock (this.bpRendererRefreshLock)
		{
			// Each queued pair is removed without an upload, then a single SyncAllGPUBuffer
			// uploads all renderers instead of one upload per removal.
			if (this.bpRendererRefreshCursor > 0)
			{
				for (int i = 0; i < this.bpRendererRefreshCursor; i++)
				{
					int num = this.bpRendererRefreshPool[i * 2];
					int num2 = this.bpRendererRefreshPool[i * 2 + 1];
					ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(num);
					if (buildPreviewRenderer != null)
					{
						buildPreviewRenderer.RemoveInst(num2, false);
					}
				}
				this.SyncAllGPUBuffer();
			}
			// Resetting the cursor empties the queue; the grown pool is kept for later frames.
			this.bpRendererRefreshCursor = 0;
		}
	}

	public void SetObjRefreshCapacity(int newCapacity)
	{
		int[] array = this.bpRendererRefreshPool;
		this.bpRendererRefreshPool = new int[newCapacity * 2];
		if (array != null)
		{
			// Copies the smaller of the old and new capacities at two ints per entry: growing from
			// 32 to 64 copies 64 ints.
			Array.Copy(array, this.bpRendererRefreshPool, (newCapacity > this.bpRendererRefreshCapacity) ? (this.bpRendererRefreshCapacity * 2) : (newCapacity * 2));
		}
		this.bpRendererRefreshCapacity = newCapacity;
	}

	public void AlterBuildPreviewModel(int modelIndex, int modelInstIdx, int animIdx, Vector3 pos, Quaternion rot, uint state, bool setBuffer = true)
	{
		ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(modelIndex);
		if (buildPreviewRenderer != null)
		{
			buildPreviewRenderer.AlterInst(modelInstIdx, animIdx, pos, rot, state, setBuffer);
		}
	}

	public void AlterBuildPreviewModel(int modelIndex, int modelInstId, int animIdx, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, int t1, int t2, bool setBuffer = true)
	{
		ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(modelIndex);
		if (buildPreviewRenderer != null)
		{
			buildPreviewRenderer.AlterInst(modelInstId, animIdx, pos, rot, pos2, rot2, t1, t2, setBuffer);
		}
	}

	public void AlterBuildPreviewModel(int modelIndex, int modelInstId, int animIdx, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		ObjectRenderer buildPreviewRenderer = this.GetBuildPreviewRenderer(modelIndex);
		if (buildPreviewRenderer != null)
		{
			buildPreviewRenderer.AlterInst(modelInstId, animIdx, pos, rot, setBuffer);
		}
	}

	public void SyncAllGPUBuffer()
	{
		// Uploads every existing renderer's whole instance pool, whether or not it changed.
		for (int i = 0; i < this.buildPreviewRenderers.Length; i++)
		{
			if (this.buildPreviewRenderers[i] != null)
			{
				this.buildPreviewRenderers[i].SyncInstBuffer();
			}
		}
	}

	public void LateUpdate()
	{
		// Queued removals are applied here, once per call.
		this.RemoveObjectModelUpdate();
	}

	public void Render()
	{
		// Nothing is drawn unless the active planet has a factory.
		if (this.activeFactory == null)
		{
			return;
		}
		PlanetData planetData = this.activePlanet;
		float realRadius = planetData.realRadius;
		float cullingRadius = LDB.themes.Select((int)planetData.theme).CullingRadius;
		Vector3 position = GameCamera.main.transform.position;
		Vector3 forward = GameCamera.main.transform.forward;
		// Culling dot is the cosine of the horizontal half field of view widened by 5%;
		// 0.017453292 converts degrees to radians. At a 60° vertical FOV and 16:9 aspect: tan 30°
		// × 1.778 × 1.05 ≈ 1.078, atan ≈ 47.1°, cos ≈ 0.681.
		float num = Mathf.Cos(Mathf.Atan(Mathf.Tan(GameCamera.main.fieldOfView * 0.017453292f * 0.5f) * GameCamera.main.aspect * 1.05f));
		for (int i = 0; i < this.buildPreviewRenderers.Length; i++)
		{
			// Renderers whose instance cursor is not above 1 are skipped.
			if (this.buildPreviewRenderers[i] != null && this.buildPreviewRenderers[i].instCursor > 1)
			{
				this.buildPreviewRenderers[i].Render(position, forward, num, realRadius, cullingRadius, this.animBuffer);
			}
		}
	}

	private ComputeBuffer argBuffer;

	private uint[] _tmpArgArray;

	private const int kModelArgLength = 100;

	/// <summary>
	/// Animation buffer passed to every preview renderer in Render.
	/// </summary>
	public ComputeBuffer animBuffer;

	public PrefabDesc[] prefabDescs;

	public ObjectRenderer[] buildPreviewRenderers;

	public int[] lodCounts;

	public int[] rendererTypes;

	/// <summary>
	/// Queued removals stored as flat pairs: model index at 2n and instance index at 2n+1. Only
	/// entries below bpRendererRefreshCursor are live.
	/// </summary>
	public int[] bpRendererRefreshPool;

	public int bpRendererRefreshCursor;

	public int bpRendererRefreshCapacity = 32;

	/// <summary>
	/// Guards the removal pool, its cursor and its capacity.
	/// </summary>
	private readonly object bpRendererRefreshLock = new object();

	public PlanetData specifyPlanet;
}
