/*
 * Extends the base instanced renderer with a per-instance scale. A Vector3 pool runs parallel to
 * the instance pool, with a matching GPU buffer kept in step on add, remove, clear, growth and
 * sync. Scales are read from the factory's vegetable pool when an instance is added. Render runs
 * the LOD culling compute shader, then draws each LOD batch with the scale buffer bound and
 * _UseScale enabled.
 */
using System;
using UnityEngine;

public class VegeRenderer : ObjectRenderer
{
	public override void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
	{
		base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
		// Turns on _UseScale for every LOD batch, the same for either manager type.
		for (int i = 0; i < this.lodBatches.Length; i++)
		{
			this.lodBatches[i].SetAdditionalFloat("_UseScale", 1f);
		}
	}

	public override void Init(BPGPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
	{
		base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
		for (int i = 0; i < this.lodBatches.Length; i++)
		{
			this.lodBatches[i].SetAdditionalFloat("_UseScale", 1f);
		}
	}

	public override void Free()
	{
		base.Free();
		// Releases the scale buffer after the base resources; a second call skips the release
		// because the field is nulled.
		if (this.scaleBuffer != null)
		{
			this.scaleBuffer.Release();
			this.scaleBuffer = null;
		}
		this.scalePool = null;
	}

	protected override void SetInstCapacity(int newCapacity)
	{
		base.SetInstCapacity(newCapacity);
		Vector3[] array = this.scalePool;
		// Grows the scale pool, keeping the old values, then rebuilds the GPU buffer at the new
		// size with a 12-byte stride (one Vector3) and refills it.
		this.scalePool = new Vector3[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.scalePool, array.Length);
		}
		if (this.scaleBuffer != null)
		{
			this.scaleBuffer.Release();
		}
		this.scaleBuffer = new ComputeBuffer(newCapacity, 12, ComputeBufferType.Default);
		this.scaleBuffer.SetData(this.scalePool);
	}

	public override void SyncInstBuffer()
	{
		this.instBuffer.SetData(this.instPool);
		this.scaleBuffer.SetData(this.scalePool);
	}

	public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		int result = base.AddInst(objId, pos, rot, setBuffer);
		// The scale is looked up by objId in the manager's active factory vegetable pool, so an
		// active factory must exist. It is stored at the same index the base returned.
		this.scalePool[result] = this.manager.activeFactory.vegePool[objId].scl;
		if (setBuffer)
		{
			this.scaleBuffer.SetData(this.scalePool, result, result, 1);
		}
		return result;
	}

	public override void RemoveInst(int id, bool setBuffer = true)
	{
		base.RemoveInst(id, setBuffer);
		// The removed slot's scale is zeroed.
		this.scalePool[id] = Vector3.zero;
		if (setBuffer)
		{
			this.scaleBuffer.SetData(this.scalePool, id, id, 1);
		}
	}

	public override void Clear()
	{
		base.Clear();
		// Clears scales up to instCapacity and uploads the whole pool.
		Array.Clear(this.scalePool, 0, this.instCapacity);
		this.scaleBuffer.SetData(this.scalePool);
	}

	public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
	{
		if (this.instCursor <= 1)
		{
			return;
		}
		// lodDistances is read at indices 0 to 3 whatever lodCount is, so it needs four entries.
		ComputeShader lodcullingShader = Configs.GPGPU.LODCullingShader;
		int lodCount = this.objectDesc.lodCount;
		lodcullingShader.SetVector("_CameraPos", camPos);
		lodcullingShader.SetVector("_CameraFwd", camFwd);
		lodcullingShader.SetFloat("_CullingDot", camCullDot);
		lodcullingShader.SetFloat("_PlanetRadius", planetRadius);
		lodcullingShader.SetFloat("_CullingRadius", cullingRadius);
		lodcullingShader.SetFloat("_CullingHeight", this.objectDesc.cullingHeight);
		lodcullingShader.SetInt("_LODCount", lodCount);
		lodcullingShader.SetFloat("_LOD_0_Dist", this.objectDesc.lodDistances[0]);
		lodcullingShader.SetFloat("_LOD_1_Dist", this.objectDesc.lodDistances[1]);
		lodcullingShader.SetFloat("_LOD_2_Dist", this.objectDesc.lodDistances[2]);
		lodcullingShader.SetFloat("_LOD_3_Dist", this.objectDesc.lodDistances[3]);
		lodcullingShader.SetBuffer(this.csKernelId, "_InstBuffer", this.instBuffer);
		if (lodCount > 0)
		{
			lodcullingShader.SetBuffer(this.csKernelId, "_LOD_0_ID_Buffer", this.lodBatches[0].idBuffer);
		}
		if (lodCount > 1)
		{
			lodcullingShader.SetBuffer(this.csKernelId, "_LOD_1_ID_Buffer", this.lodBatches[1].idBuffer);
		}
		if (lodCount > 2)
		{
			lodcullingShader.SetBuffer(this.csKernelId, "_LOD_2_ID_Buffer", this.lodBatches[2].idBuffer);
		}
		if (lodCount > 3)
		{
			lodcullingShader.SetBuffer(this.csKernelId, "_LOD_3_ID_Buffer", this.lodBatches[3].idBuffer);
		}
		for (int i = 0; i < lodCount; i++)
		{
			// Append counters are reset so each dispatch refills the LOD id lists from zero.
			this.lodBatches[i].idBuffer.SetCounterValue(0U);
		}
		// One thread group per csThreads instances, at least one: 130 instances at 64 threads
		// dispatch 3 groups.
		lodcullingShader.Dispatch(this.csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)this.instCursor / (float)this.csThreads)), 1, 1);
		for (int j = 0; j < lodCount; j++)
		{
			// Each LOD batch gets the animation and scale buffers before drawing.
			this.lodBatches[j].SetAdditionalBuffer("_AnimBuffer", animBuffer);
			this.lodBatches[j].SetAdditionalFloat("_UseScale", 1f);
			this.lodBatches[j].SetAdditionalBuffer("_ScaleBuffer", this.scaleBuffer);
			this.lodBatches[j].Render();
		}
	}

	private ComputeBuffer scaleBuffer;

	private Vector3[] scalePool;
}
