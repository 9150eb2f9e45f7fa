/*
 * Draws ground-base trucks with GPU instancing. Init prepares indirect draw arguments for each
 * submesh and a fixed-size builder table. CollectPBuilderInsts copies each base's pattern builders
 * into that table and points every truck segment at its builder slot. It calls CheckTruckBuffers
 * first so the segment, index and append buffers match the enemy system's current truckSegments
 * array. RenderTruck uploads segment states, runs the culling kernel that appends visible trucks,
 * and copies the appended count into each submesh's draw arguments; Free releases the buffers and
 * destroys the material copies.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;


public class EnemyDFGroundRenderer
{
	public EnemyDFGroundSystem enemySystem;
	public DFPatternBuilderInst[] builderArr;
	private ComputeBuffer builderBuffer;
	private int builderStride;
	// 巡逻机实例
	public byte[] truckSegments;
	private ComputeBuffer truckSegmentBuffer;
	public int[] truckBuilderIndices;
	private ComputeBuffer truckBuilderIndicesBuffer;
	private int truckCapacity;
	private int truckInstStride;
	private uint[] truckArgArr;
	private ComputeBuffer truckArgBuffer;
	private ComputeBuffer truckInstBuffer;
	private Mesh truckMesh;
	private Material[] truckMats;
	private ComputeShader truckCullingShader;
	private int truckCSKernelId;
	private uint truckCSThreads;
	private const int PROTO_TRUCK = 8131;
	private const int TRUCK_PER_SEGMENT = 3;
	private const int MAX_BASE_COUNT = 80;
	/// <summary>
	/// Each base owns a fixed block of 80 slots in builderArr, so builder j of base k sits at k *
	/// 80 + j; 80 bases give 6400 slots.
	/// </summary>
	private const int BUILDER_PER_BASE = 80;
	private static string truckCSKernelName = "_TruckCulling";

	public void Init()
	{
		// 初始化显卡相关实例
		builderStride = Marshal.SizeOf<DFPatternBuilderInst>();
		truckInstStride = Marshal.SizeOf<TruckInst>();

		PrefabDesc truckDesc = LDB.enemies.Select(PROTO_TRUCK).prefabDesc;
		truckCullingShader = Configs.combat.groundTruckCulling;
		truckMesh = truckDesc.lodMeshes[0];
		Material[] mats = truckDesc.lodMaterials[0];
		truckMats = new Material[mats.Length];
		for (int k = 0; k < truckMesh.subMeshCount && k < mats.Length; ++k)
		{
			truckMats[k] = UnityEngine.Object.Instantiate(mats[k]);
		}

		// Each submesh gets five uints in the DrawMeshInstancedIndirect layout: index count,
		// instance count, start index, base vertex and start instance. The instance count starts
		// at 0 and is filled on the GPU each frame.
		truckArgArr = new uint[mats.Length * 5];
		for (int k = 0; k < truckMats.Length; k++)
		{
			truckArgArr[k * 5 + 0] = truckMesh.GetIndexCount(k);
			truckArgArr[k * 5 + 1] = 0U;
			truckArgArr[k * 5 + 2] = truckMesh.GetIndexStart(k);
			truckArgArr[k * 5 + 3] = truckMesh.GetBaseVertex(k);
			truckArgArr[k * 5 + 4] = 0U;
		}

		// 基座建造列表
		builderArr = new DFPatternBuilderInst[MAX_BASE_COUNT * BUILDER_PER_BASE];
		builderBuffer = new ComputeBuffer(builderArr.Length, builderStride, ComputeBufferType.Default);
		// This call comes after builderArr and builderBuffer exist because it writes both; it
		// returns without work while enemySystem is still null.
		CollectPBuilderInsts();
		// Truck
		truckArgBuffer = new ComputeBuffer(truckArgArr.Length, 4, ComputeBufferType.IndirectArguments);
		truckCSKernelId = truckCullingShader.FindKernel(truckCSKernelName);
		truckCullingShader.GetKernelThreadGroupSizes(truckCSKernelId, out truckCSThreads, out _, out _);
	}

	public void Free()
	{
		builderBuffer?.Release();
		truckSegmentBuffer?.Release();
		truckBuilderIndicesBuffer?.Release();
		truckInstBuffer?.Release();
		truckArgBuffer?.Release();

		truckSegments = null;
		builderArr = null;
		truckBuilderIndices = null;
		truckArgArr = null;
		truckArgBuffer = null;
		truckBuilderIndicesBuffer = null;
		truckSegmentBuffer = null;
		builderBuffer = null;
		truckInstBuffer = null;
		truckCullingShader = null;

		if (truckMats != null)
		{
			for (int k = 0; k < truckMats.Length; ++k)
			{
				UnityEngine.Object.Destroy(truckMats[k]);
			}
			truckMats = null;
		}
	}
	/// <summary>
	/// Patches one builder's instance id and uploads only that element; for base 2, builder 5 the
	/// slot is 2 * 80 + 5 = 165, and slots past the table end are ignored.
	/// </summary>
	public void SetPBuildersInstId(int baseId, int builderIndex, int instId)
	{
		int realIndex = baseId * BUILDER_PER_BASE + builderIndex;
		if (realIndex >= builderArr.Length)
		{
			return;
		}
		builderArr[realIndex].instId = (uint)instId;
		builderBuffer.SetData(builderArr, realIndex, realIndex, 1);
	}
	public void CollectPBuilderInsts(int baseId = -1)
	{
		if (enemySystem == null || enemySystem.truckSegments == null)
		{
			return;
		}

		CheckTruckBuffers();

		int pCount = enemySystem.bases.cursor;
		// With baseId below zero, bases from index 1 up to bases.cursor are collected; otherwise k
		// runs from baseId to baseId + 1, so only that base is refreshed.
		for (int i = baseId < 0 ? pCount : baseId + 1, k = baseId < 0 ? 1 : baseId; k < i; ++k)
		{
			if (enemySystem.bases.buffer[k] == null || enemySystem.bases.buffer[k].pbuilders == null)
			{
				continue;
			}
			GrowthPattern_DFGround.Builder[] pbuilders = enemySystem.bases.buffer[k].pbuilders;
			int baseBBI = k * BUILDER_PER_BASE;
			// Stops at the first base whose builders would overflow the fixed table, leaving later
			// bases uncollected.
			if (baseBBI + pbuilders.Length > builderArr.Length)
			{
				break;
			}
			for (int j = 0; j < pbuilders.Length; j++)
			{
				ref GrowthPattern_DFGround.Builder pb = ref pbuilders[j];

				builderArr[baseBBI].protoId = (uint)pb.protoId;
				builderArr[baseBBI].pos = pb.pos;
				builderArr[baseBBI].rot = pb.rot;
				builderArr[baseBBI].length = pb.length;
				builderArr[baseBBI].instId = (uint)pb.instId;
				builderArr[baseBBI].segOffset = (uint)pb.truckSegOffset;

				if (pb.isConn)
				{
					// A segment is set to 1 when the connected builder's state is 4 or more, else
					// 0, and every segment in the range is pointed back at this builder's slot.
					bool connectFinish = enemySystem.builders.buffer[pb.instBuilderId].state >= 4;
					// Segments spanned by the connection, truncated: a length of 10 gives 10 / 3 +
					// 1 = 4.33, so 4 segments starting at truckSegOffset.
					int segRange = (int)(pb.length / TRUCK_PER_SEGMENT + 1f);
					for (int m = pb.truckSegOffset; m < pb.truckSegOffset + segRange; m++)
					{
						truckBuilderIndices[m] = baseBBI;
						enemySystem.truckSegments[m] = connectFinish ? (byte)1 : (byte)0;
					}
				}
				baseBBI++;
			}

		}
		builderBuffer.SetData(builderArr);
		truckBuilderIndicesBuffer.SetData(truckBuilderIndices);
	}
	public void CheckTruckBuffers()
	{
		byte[] preTruckSegs = truckSegments;
		truckSegments = enemySystem.truckSegments;
		// This is a reference comparison, so buffers are rebuilt only when the enemy system has
		// swapped in a new truckSegments array, not when its contents change.
		if (! (preTruckSegs == truckSegments))
		{
			truckBuilderIndicesBuffer?.Release();
			truckSegmentBuffer?.Release();
			truckInstBuffer?.Release();

			int truckSegLen = truckSegments.Length;
			// Three trucks per segment times two gives the append capacity: 100 segments give 600
			// instance slots.
			truckCapacity = truckSegLen * TRUCK_PER_SEGMENT * 2;
			// 迁移 truckBIndices
			int[] preTruckBIndices = truckBuilderIndices;
			truckBuilderIndices = new int[truckSegLen];
			truckBuilderIndicesBuffer = new ComputeBuffer(truckSegLen, 4, ComputeBufferType.Default);
			if (preTruckBIndices != null)
			{
				Array.Copy(preTruckBIndices, 0, truckBuilderIndices, 0, preTruckBIndices.Length);
			}

			// Segment states are bytes packed four per uint in the GPU buffer, rounded up: 10
			// segments need (10 + 3) / 4 = 3 uints.
			int segBufferSpan = (truckSegLen + 3) / 4;
			truckSegmentBuffer = new ComputeBuffer(segBufferSpan, 4, ComputeBufferType.Default);
			truckInstBuffer = new ComputeBuffer(truckCapacity, truckInstStride, ComputeBufferType.Append);
		}
	}

	public void Update()
	{
	}

	public void Render(Camera cam)
	{
		if (enemySystem == null)
		{
			return;
		}
		RenderTruck(cam);
	}

	public void RenderTruck(Camera cam)
	{
		if (builderArr == null  || truckSegments == null)
		{
			return;
		}
		ComputeShader cs = truckCullingShader;
		cs.SetVector("_CameraPos", cam.transform.position);
		cs.SetVector("_CameraFwd", cam.transform.forward);
		// Cosine of half the horizontal field of view, widened by 5%. At a 60 degree vertical FOV
		// and 16:9 aspect, tan 30° × 1.778 × 1.05 ≈ 1.08, and atan of that is about 47°, giving
		// about 0.68.
		cs.SetFloat("_CullingDot", Mathf.Cos(Mathf.Atan(Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * cam.aspect * 1.05f)));

		truckSegmentBuffer.SetData(truckSegments);
		cs.SetBuffer(truckCSKernelId, "_SegmentBuffer", truckSegmentBuffer);
		cs.SetBuffer(truckCSKernelId, "_InstBuffer", truckInstBuffer);
		cs.SetBuffer(truckCSKernelId, "_BuilderIndiceBuffer", truckBuilderIndicesBuffer);
		cs.SetBuffer(truckCSKernelId, "_BuilderBuffer", builderBuffer);
		cs.SetInt("_Ticks", enemySystem.keytick_timer);

		// The append counter is reset before each dispatch so only this frame's visible trucks are
		// counted.
		truckInstBuffer.SetCounterValue(0);
		// Dispatches one thread per instance slot and at least one group: 600 slots with 64-thread
		// groups give 10 groups.
		cs.Dispatch(truckCSKernelId, Mathf.Max(1,Mathf.CeilToInt((float)truckCapacity / truckCSThreads)), 1, 1);
		truckArgBuffer.SetData(truckArgArr);
		for (int i = 0; i < truckMats.Length; i++)
		{
			Material mat = truckMats[i];
			if (mat != null)
			{
				mat.SetBuffer("_TruckBuffer", truckInstBuffer);
				// Writes the appended count into uint i * 5 + 1, the instance-count field of
				// submesh i's block; for submesh 1 that is byte offset 24.
				ComputeBuffer.CopyCount(truckInstBuffer, truckArgBuffer, (i * 5 + 1) * 4);
				Graphics.DrawMeshInstancedIndirect(truckMesh, i, mat, new Bounds(Vector3.zero, new Vector3(2000f, 2000f, 2000f)), truckArgBuffer, i * 5 * 4, null, ShadowCastingMode.Off, false, 0);
			}
		}
		this.GpuAnalysisTruck();
	}

	private void GpuAnalysisTruck()
	{
		if (PerformanceMonitor.GpuProfilerOn)
		{
			int drawCount = 0;
			int fragCount = 0;
			truckArgBuffer.GetData(this.truckArgArr, 0, 0, truckArgArr.Length);
			for (int i = 0; i < truckMats.Length; i++)
			{
				int subCount = (int)truckArgArr[i * 5 + 1];
				int vertexCount = truckMesh.vertexCount;
				drawCount += subCount;
				fragCount += subCount * vertexCount;
			}
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DFTruck, drawCount, fragCount);
		}
	}
}
