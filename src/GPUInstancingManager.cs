/*
 * Owns the GPU-instanced renderers for one planet's factory. For each model index it lazily builds
 * an object renderer for finished objects and, for entity or prebuild models, a second prebuild
 * renderer with a ready-state material. Both kinds share one indirect-argument buffer split into
 * halves, with the prebuild half starting rendererArrayLength blocks in. Prebuild instances carry
 * status bits packed above the object id. Removals of either kind are queued under a lock with a
 * flag word and applied in LateUpdate. Render culls each renderer with a per-object-type animation
 * buffer and culling radius, honouring the render switches.
 */
using System;
using UnityEngine;

public class GPUInstancingManager
{
	public int rendererArrayLength { get; private set; }

	/// <summary>
	/// Unless specifyPlanet is set, the local planet counts only when its factory model's
	/// gpuiManager is this instance, so a manager belonging to another planet gets null.
	/// </summary>
	public PlanetData activePlanet
	{
		get
		{
			if (this.specifyPlanet != null)
			{
				return this.specifyPlanet;
			}
			PlanetData localPlanet = GameMain.localPlanet;
			if (localPlanet == null)
			{
				return null;
			}
			if (localPlanet.factoryModel == null)
			{
				return null;
			}
			if (localPlanet.factoryModel.gpuiManager == this)
			{
				return localPlanet;
			}
			return null;
		}
	}

	public PlanetFactory activeFactory
	{
		get
		{
			// Same ownership rule as activePlanet, but returns the planet's factory.
			if (this.specifyPlanet != null)
			{
				return this.specifyPlanet.factory;
			}
			PlanetData localPlanet = GameMain.localPlanet;
			if (localPlanet == null)
			{
				return null;
			}
			if (localPlanet.factoryModel == null)
			{
				return null;
			}
			if (localPlanet.factoryModel.gpuiManager == this)
			{
				return localPlanet.factory;
			}
			return null;
		}
	}

	public void Init()
	{
		ModelProto[] modelArray = LDB.models.modelArray;
		int num = modelArray.Length;
		// The model count is kept because prebuild renderers place their argument blocks after all
		// object blocks.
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
				// Null models default to Entity with zero LODs, so neither renderer getter builds
				// anything for them.
				this.objectTypes[i] = EObjectType.Entity;
				this.lodCounts[i] = 0;
				this.rendererTypes[i] = 0;
			}
		}
		this.objectRenderers = new ObjectRenderer[num];
		this.prebuildRenderers = new ObjectRenderer[num];
		// Holds twice num * 100 entries: the first half for object renderers and the second half
		// for prebuild renderers.
		this.argBuffer = new ComputeBuffer(num * 100 * 2, 4, ComputeBufferType.IndirectArguments);
		this._tmpArgArray = new uint[num * 100];
		this.argBuffer.SetData(this._tmpArgArray);
		// Each queued removal takes three ints. The pool is sized from the capacity field before
		// the cursor and capacity are reset.
		this.objRendererRefreshPool = new int[this.objRendererRefreshCapacity * 3];
		this.objRendererRefreshCursor = 0;
		this.objRendererRefreshCapacity = 32;
		// Every category starts visible.
		this.renderEntity = true;
		this.renderCraft = true;
		this.renderVegetable = true;
		this.renderVein = true;
		this.renderPrebuild = true;
		this.renderEnemy = true;
	}

	public void Free()
	{
		// A null object renderer array means the manager was never initialised or was already
		// freed, so a second Free skips this block.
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
			for (int j = 0; j < this.prebuildRenderers.Length; j++)
			{
				if (this.prebuildRenderers[j] != null)
				{
					this.prebuildRenderers[j].Free();
					this.prebuildRenderers[j] = null;
				}
			}
			this.argBuffer = null;
			this.objectRenderers = null;
			this.prebuildRenderers = null;
		}
		if (this.objRendererRefreshPool != null)
		{
			this.objRendererRefreshPool = null;
		}
	}

	public void Reset()
	{
		// Clears the instances of both renderer sets while keeping the renderers and their
		// buffers.
		if (this.objectRenderers != null)
		{
			for (int i = 0; i < this.objectRenderers.Length; i++)
			{
				if (this.objectRenderers[i] != null)
				{
					this.objectRenderers[i].Clear();
				}
			}
			for (int j = 0; j < this.prebuildRenderers.Length; j++)
			{
				if (this.prebuildRenderers[j] != null)
				{
					this.prebuildRenderers[j].Clear();
				}
			}
		}
	}

	public ObjectRenderer GetObjectRenderer(int modelIndex)
	{
		if (modelIndex == 0)
		{
			return null;
		}
		// Out-of-range indices return null rather than throwing.
		if (modelIndex < 0 || modelIndex >= this.objectRenderers.Length)
		{
			return null;
		}
		if (this.objectRenderers[modelIndex] != null)
		{
			return this.objectRenderers[modelIndex];
		}
		if (this.lodCounts[modelIndex] > 0)
		{
			// Types 1 to 4 pick VegeRenderer, InserterRenderer, LabRenderer and DynamicRenderer;
			// any other value gets the base renderer. Object renderers are not flagged as
			// prebuild.
			if (this.rendererTypes[modelIndex] == 1)
			{
				this.objectRenderers[modelIndex] = new VegeRenderer();
			}
			else if (this.rendererTypes[modelIndex] == 2)
			{
				this.objectRenderers[modelIndex] = new InserterRenderer();
			}
			else if (this.rendererTypes[modelIndex] == 3)
			{
				this.objectRenderers[modelIndex] = new LabRenderer();
			}
			else if (this.rendererTypes[modelIndex] == 4)
			{
				this.objectRenderers[modelIndex] = new DynamicRenderer();
			}
			else
			{
				this.objectRenderers[modelIndex] = new ObjectRenderer();
			}
			this.objectRenderers[modelIndex].isPreview = false;
			// Offset modelIndex * 100 places this block in the first half of argBuffer; no
			// replacement material is given.
			this.objectRenderers[modelIndex].Init(this, modelIndex, this.prefabDescs[modelIndex], this.argBuffer, modelIndex * 100, null);
			return this.objectRenderers[modelIndex];
		}
		return null;
	}

	public ObjectRenderer GetPrebuildRenderer(int modelIndex)
	{
		if (modelIndex == 0)
		{
			return null;
		}
		if (this.prebuildRenderers[modelIndex] != null)
		{
			return this.prebuildRenderers[modelIndex];
		}
		// Only Entity and Prebuild model types get a prebuild renderer; types such as Vein or
		// Vegetable return null.
		if (this.lodCounts[modelIndex] > 0 && (this.objectTypes[modelIndex] == EObjectType.Entity || this.objectTypes[modelIndex] == EObjectType.Prebuild))
		{
			if (this.rendererTypes[modelIndex] == 1)
			{
				this.prebuildRenderers[modelIndex] = new VegeRenderer();
			}
			else if (this.rendererTypes[modelIndex] == 2)
			{
				this.prebuildRenderers[modelIndex] = new InserterRenderer();
				(this.prebuildRenderers[modelIndex] as InserterRenderer).isPrebuild = true;
			}
			else if (this.rendererTypes[modelIndex] == 3)
			{
				this.prebuildRenderers[modelIndex] = new LabRenderer();
				(this.prebuildRenderers[modelIndex] as LabRenderer).isPrebuild = true;
			}
			else if (this.rendererTypes[modelIndex] == 4)
			{
				this.prebuildRenderers[modelIndex] = new DynamicRenderer();
			}
			else
			{
				this.prebuildRenderers[modelIndex] = new ObjectRenderer();
			}
			this.prebuildRenderers[modelIndex].isPreview = true;
			// Offset (modelIndex + rendererArrayLength) * 100 lands in the second half of
			// argBuffer: with 400 models, model 5 starts at 40500. Inserters get their own ready
			// material.
			this.prebuildRenderers[modelIndex].Init(this, modelIndex, this.prefabDescs[modelIndex], this.argBuffer, (modelIndex + this.rendererArrayLength) * 100, (this.rendererTypes[modelIndex] == 2) ? Configs.builtin.prebuildReadyMat_Inserter : Configs.builtin.prebuildReadyMat);
			return this.prebuildRenderers[modelIndex];
		}
		return null;
	}

	public int AddModel(int modelIndex, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = this.GetObjectRenderer(modelIndex);
		if (objectRenderer != null)
		{
			// Returns the renderer's instance index, or 0 when the model has no renderer.
			return objectRenderer.AddInst(objId, pos, rot, setBuffer);
		}
		return 0;
	}

	public int AddPrebuildModel(int modelIndex, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		// The id word packs status bits above objId: bit 24 when items are still required, bit 25
		// when destroyed, and the model's RuinType from bit 26. Ids at or above 16777216 would
		// overlap these bits. Example: objId 12 with items required and RuinType 1 gives 12 |
		// 16777216 | 67108864 = 83886092. Without an active factory, objId passes through
		// unchanged.
		int num = objId;
		if (this.activeFactory != null)
		{
			if (this.activeFactory.prebuildPool[objId].itemRequired > 0)
			{
				num |= 16777216;
			}
			if (this.activeFactory.prebuildPool[objId].isDestroyed)
			{
				num |= 33554432;
			}
			int num2 = (int)LDB.models.Select((int)this.activeFactory.prebuildPool[objId].modelIndex).RuinType;
			num |= num2 << 26;
		}
		ObjectRenderer prebuildRenderer = this.GetPrebuildRenderer(modelIndex);
		if (prebuildRenderer != null)
		{
			return prebuildRenderer.AddInst(num, pos, rot, setBuffer);
		}
		return 0;
	}

	private void RemoveObjectModelUpdate()
	{
		// The lock is held for the whole drain, so removals queued meanwhile wait rather than
		// being lost when the cursor resets.
		lock (this.objRendererRefreshLock)
		{
			if (this.objRendererRefreshCursor > 0)
			{
				for (int i = 0; i < this.objRendererRefreshCursor; i++)
				{
					int num = this.objRendererRefreshPool[i * 3];
					int num2 = this.objRendererRefreshPool[i * 3 + 1];
					int num3 = this.objRendererRefreshPool[i * 3 + 2];
					// Bit 0 of the flag word routes the entry to the prebuild renderer. Bit 1 is
					// the setBuffer value handed to RemoveInst, so each entry uploads on its own
					// when it asked to.
					if ((num3 & 1) > 0)
					{
						ObjectRenderer prebuildRenderer = this.GetPrebuildRenderer(num);
						if (prebuildRenderer != null)
						{
							prebuildRenderer.RemoveInst(num2, (num3 & 2) > 0);
						}
					}
					else
					{
						ObjectRenderer objectRenderer = this.GetObjectRenderer(num);
						if (objectRenderer != null)
						{
							objectRenderer.RemoveInst(num2, (num3 & 2) > 0);
						}
					}
				}
			}
			this.objRendererRefreshCursor = 0;
		}
	}

	public void RemoveModel(int modelIndex, int modelId, bool setBuffer = true)
	{
		lock (this.objRendererRefreshLock)
		{
			// The slot is taken by post-increment, and the pool doubles when the slot reaches
			// capacity. For example, the 33rd entry at capacity 32 grows the pool to 64 before
			// slot 32 is written.
			int num2 = this.objRendererRefreshCursor++;
			if (num2 == this.objRendererRefreshCapacity)
			{
				this.SetObjRefreshCapacity(this.objRendererRefreshCapacity * 2);
			}
			this.objRendererRefreshPool[num2 * 3] = modelIndex;
			this.objRendererRefreshPool[num2 * 3 + 1] = modelId;
			// Flag word for an object renderer: bit 0 is clear and bit 1 is set when setBuffer is
			// true, giving 2 or 0.
			int num3 = (setBuffer ? 1 : 0) << 1;
			this.objRendererRefreshPool[num2 * 3 + 2] = num3;
		}
	}

	public void RemovePrebuildModel(int modelIndex, int modelId, bool setBuffer = true)
	{
		lock (this.objRendererRefreshLock)
		{
			int num2 = this.objRendererRefreshCursor++;
			if (num2 == this.objRendererRefreshCapacity)
			{
				this.SetObjRefreshCapacity(this.objRendererRefreshCapacity * 2);
			}
			this.objRendererRefreshPool[num2 * 3] = modelIndex;
			this.objRendererRefreshPool[num2 * 3 + 1] = modelId;
			// Bit 0 marks a prebuild removal, so the flag is 3 with setBuffer and 1 without.
			int num3 = 1 + ((setBuffer ? 1 : 0) << 1);
			this.objRendererRefreshPool[num2 * 3 + 2] = num3;
		}
	}

	public void SetObjRefreshCapacity(int newCapacity)
	{
		int[] array = this.objRendererRefreshPool;
		this.objRendererRefreshPool = new int[newCapacity * 3];
		if (array != null)
		{
			// Copies three ints per entry for the smaller capacity: growing from 32 to 64 copies
			// 96 ints, and shrinking keeps only the first newCapacity entries.
			Array.Copy(array, this.objRendererRefreshPool, (newCapacity > this.objRendererRefreshCapacity) ? (this.objRendererRefreshCapacity * 3) : (newCapacity * 3));
		}
		this.objRendererRefreshCapacity = newCapacity;
	}

	public void AlterModel(int modelIndex, int modelId, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = this.GetObjectRenderer(modelIndex);
		if (objectRenderer != null)
		{
			// Alter calls change an instance in place immediately, unlike removals, which wait for
			// LateUpdate.
			objectRenderer.AlterInst(modelId, objId, pos, rot, setBuffer);
		}
	}

	public void AlterModel(int modelIndex, int modelId, int objId, Vector3 pos, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = this.GetObjectRenderer(modelIndex);
		if (objectRenderer != null)
		{
			objectRenderer.AlterInst(modelId, objId, pos, setBuffer);
		}
	}

	public void AlterPrebuildModel(int modelIndex, int modelId, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true, bool inspectee = false)
	{
		// Uses the same packing as AddPrebuildModel, plus bit 28 for the inspected prebuild. When
		// not inspected, the mask 268435455 keeps bits 0 to 27, clearing bit 28 and above.
		int num = objId;
		if (this.activeFactory != null)
		{
			if (this.activeFactory.prebuildPool[objId].itemRequired > 0)
			{
				num |= 16777216;
			}
			if (this.activeFactory.prebuildPool[objId].isDestroyed)
			{
				num |= 33554432;
			}
			int num2 = (int)LDB.models.Select((int)this.activeFactory.prebuildPool[objId].modelIndex).RuinType;
			num |= num2 << 26;
			num = (inspectee ? (num | 268435456) : (num & 268435455));
		}
		ObjectRenderer prebuildRenderer = this.GetPrebuildRenderer(modelIndex);
		if (prebuildRenderer != null)
		{
			prebuildRenderer.AlterInst(modelId, num, pos, rot, setBuffer);
		}
	}

	public void SyncAllGPUBuffer()
	{
		// Uploads both renderer sets in full; Render also calls this when F7 is pressed.
		for (int i = 0; i < this.objectRenderers.Length; i++)
		{
			if (this.objectRenderers[i] != null)
			{
				this.objectRenderers[i].SyncInstBuffer();
			}
		}
		for (int j = 0; j < this.prebuildRenderers.Length; j++)
		{
			if (this.prebuildRenderers[j] != null)
			{
				this.prebuildRenderers[j].SyncInstBuffer();
			}
		}
	}

	public void LateUpdate()
	{
		// Applies queued removals, once per call.
		this.RemoveObjectModelUpdate();
	}

	public void Render()
	{
		// Nothing is drawn without a factory owned by this manager. This check also guarantees
		// that planetData below is non-null.
		if (this.activeFactory == null)
		{
			return;
		}
		PlanetData planetData = this.activePlanet;
		FactoryModel factoryModel = planetData.factoryModel;
		float realRadius = planetData.realRadius;
		// num is the theme's culling radius. num2 is 10 smaller in sandbox mode and applies only
		// to veins and vegetation.
		float num = LDB.themes.Select((int)planetData.theme).CullingRadius;
		float num2 = num;
		if (GameMain.data.gameDesc.isSandboxMode)
		{
			num2 -= 10f;
		}
		if (Input.GetKeyDown(KeyCode.F7))
		{
			this.SyncAllGPUBuffer();
		}
		Vector3 position = GameCamera.main.transform.position;
		Vector3 forward = GameCamera.main.transform.forward;
		// Culling dot from the horizontal half FOV widened by 5%: a 60° vertical FOV at 16:9 gives
		// about 0.681.
		float num3 = Mathf.Cos(Mathf.Atan(Mathf.Tan(GameCamera.main.fieldOfView * 0.017453292f * 0.5f) * GameCamera.main.aspect * 1.05f));
		for (int i = 0; i < this.objectRenderers.Length; i++)
		{
			// Reset to the theme radius on each iteration. The prebuild renderer at the same index
			// reuses whatever value the object branch left.
			float cullingRadius = num;
			if (this.objectRenderers[i] != null)
			{
				ComputeBuffer animBuffer = null;
				if (this.objectTypes[i] == EObjectType.Entity)
				{
					animBuffer = factoryModel.entityAnimBuffer;
					cullingRadius = num;
				}
				else if (this.objectTypes[i] == EObjectType.Craft)
				{
					animBuffer = factoryModel.craftAnimBuffer;
					cullingRadius = num;
				}
				else if (this.objectTypes[i] == EObjectType.Vein)
				{
					animBuffer = factoryModel.veinAnimBuffer;
					cullingRadius = num2;
				}
				else if (this.objectTypes[i] == EObjectType.Vegetable)
				{
					animBuffer = null;
					cullingRadius = num2;
				}
				else if (this.objectTypes[i] == EObjectType.Enemy)
				{
					animBuffer = factoryModel.enemyAnimBuffer;
					cullingRadius = num;
				}
				// A hidden category exits through continue, which also skips the prebuild renderer
				// at this index.
				if ((!this.renderEntity && this.objectTypes[i] == EObjectType.Entity) || (!this.renderCraft && this.objectTypes[i] == EObjectType.Craft) || (!this.renderVegetable && this.objectTypes[i] == EObjectType.Vegetable) || (!this.renderVein && this.objectTypes[i] == EObjectType.Vein) || (!this.renderEnemy && this.objectTypes[i] == EObjectType.Enemy))
				{
					continue;
				}
				if (this.objectRenderers[i].instCursor > 1)
				{
					this.objectRenderers[i].Render(position, forward, num3, realRadius, cullingRadius, animBuffer);
				}
			}
			// Prebuild instances draw without an animation buffer.
			if (this.renderPrebuild && this.prebuildRenderers[i] != null && this.prebuildRenderers[i].instCursor > 1)
			{
				this.prebuildRenderers[i].Render(position, forward, num3, realRadius, cullingRadius, null);
			}
		}
	}

	private ComputeBuffer argBuffer;

	private uint[] _tmpArgArray;

	private const int kModelArgLength = 100;

	public int[] lodCounts;

	public int[] rendererTypes;

	public EObjectType[] objectTypes;

	public PrefabDesc[] prefabDescs;

	public ObjectRenderer[] objectRenderers;

	public ObjectRenderer[] prebuildRenderers;

	/// <summary>
	/// Queued removals at three ints each: model index, instance index and flag word (bit 0
	/// prebuild, bit 1 upload).
	/// </summary>
	public int[] objRendererRefreshPool;

	/// <summary>
	/// Guards the removal pool, its cursor and its capacity.
	/// </summary>
	private readonly object objRendererRefreshLock = new object();

	public int objRendererRefreshCursor;

	public int objRendererRefreshCapacity = 32;

	/// <summary>
	/// When set, overrides the local planet and skips the ownership check.
	/// </summary>
	public PlanetData specifyPlanet;

	public bool renderEntity = true;

	public bool renderCraft = true;

	public bool renderVegetable = true;

	public bool renderVein = true;

	public bool renderPrebuild = true;

	public bool renderEnemy = true;
}
