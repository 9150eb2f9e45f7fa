using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;


public class EnemyDFHiveRenderer
{
	public SectorModel model;
	
	public EnemyDFHiveSystem hive;
	public DFPatternBuilderInst[] builderArr;
	private ComputeBuffer builderBuffer;
	private int builderStride;
	// 飞行蚁实例
	public int[] antBuilderIndices;
	private ComputeBuffer antBuilderIndicesBuffer;
	private ComputeBuffer antSegmentBuffer;
	private int antCapacity;
	private int antInstStride;
	private int antLodCount;
	private uint[] antArgArr;
	private ComputeBuffer antArgBuffer;
	private ComputeBuffer[] antInstBuffer;
	private Mesh[] antMesh;
	private Material[][] antMats;
	private ComputeShader antCullingShader;
	private int antCSKernelId;
	private uint antCSThreads;

	private static string antCSKernelName = "_AntCulling";
	public int hiveIndex;
	private const int PROTO_ANT = 8117;
	private const int ANT_PER_SEGMENT = 3;

	public void Init(SectorModel sectorModel)
	{
		this.model = sectorModel;
		builderStride = Marshal.SizeOf<DFPatternBuilderInst>();
		antInstStride = Marshal.SizeOf<AntInst>();

		PrefabDesc antDesc = LDB.enemies.Select(PROTO_ANT).prefabDesc;
		antCullingShader = Configs.combat.spaceAntCulling;

		antLodCount = antDesc.lodCount;
		antInstBuffer = new ComputeBuffer[antLodCount];
		antMats = new Material[antLodCount][];
		antMesh = new Mesh[antLodCount];
		// Each LOD gets ten uints, room for two five-uint DrawMeshInstancedIndirect blocks, so
		// submesh k of LOD j starts at j * 10 + k * 5.
		antArgArr = new uint[antLodCount * 2 * 5];
		for (int j = 0; j < antLodCount; j++)
		{
			antMesh[j] = antDesc.lodMeshes[j];
			antMats[j] = new Material[antMesh[j].subMeshCount];
			for (int k = 0; k < antMats[j].Length; ++k)
			{
				antMats[j][k] = UnityEngine.Object.Instantiate(antDesc.lodMaterials[j][k]);
			}

			for (int k = 0; k < antMats[j].Length; k++)
			{
				antArgArr[k * 5 + j * 10] = antMesh[j].GetIndexCount(k);
				antArgArr[k * 5 + 1 + j * 10] = 0U;
				antArgArr[k * 5 + 2 + j * 10] = antMesh[j].GetIndexStart(k);
				antArgArr[k * 5 + 3 + j * 10] = antMesh[j].GetBaseVertex(k);
				antArgArr[k * 5 + 4 + j * 10] = 0U;
			}
		}
		antArgBuffer = new ComputeBuffer(antArgArr.Length, 4, ComputeBufferType.IndirectArguments);
		antCSKernelId = antCullingShader.FindKernel(antCSKernelName);
		antCullingShader.GetKernelThreadGroupSizes(antCSKernelId, out antCSThreads, out _, out _);
	}
	public void Free()
	{
		// Unsubscribes from the hive first so its builder events stop reaching this renderer
		// before the arrays are dropped.
		UnBindHive();
		builderArr = null;
		builderBuffer?.Release();
		antSegmentBuffer?.Release();
		antBuilderIndicesBuffer?.Release();
		antArgBuffer?.Release();
		builderBuffer = null;
		antSegmentBuffer = null;
		antBuilderIndices = null;
		antBuilderIndicesBuffer = null;
		antArgArr = null;
		antArgBuffer = null;
		if (antInstBuffer != null)
		{
			for (int k = 0; k < antInstBuffer.Length; ++k)
			{
				if (antInstBuffer[k] != null)
				{
					antInstBuffer[k].Release();
					antInstBuffer[k] = null;
				}
			}
			antInstBuffer = null;
		}
		antCullingShader = null;
		if (antMats != null)
		{
			for (int k = 0; k < antMats.Length; ++k)
			{
				Material[] lodMats = antMats[k];
				foreach (Material antMat in lodMats)
				{
					UnityEngine.Object.Destroy(antMat);
				}
			}
			antMats = null;
		}
	}

	public void Update()
	{
	}

	public void BindHive(EnemyDFHiveSystem _hive)
	{
		UnBindHive();
		hive = _hive;
		hive.onBuilderCreate += OnHiveBuilderCreate;
		hive.onBuilderRemove += OnHiveBuilderRemove;
		// 创建基座相关在下面一起搞定
		int realAntCapacity = hive.antSegments.Length;
		// Each LOD's append buffer holds three ants per segment: 200 segments give 600 slots.
		antCapacity = realAntCapacity * ANT_PER_SEGMENT;
		// Ant segments状态Buffer
		if (antBuilderIndices == null || antBuilderIndices.Length < realAntCapacity)
		{
			antBuilderIndicesBuffer?.Release();
			antSegmentBuffer?.Release();
			if (antInstBuffer != null)
			{
				for (int k = 0; k < antInstBuffer.Length; ++k)
				{
					if (antInstBuffer[k] != null)
					{
						antInstBuffer[k].Release();
						antInstBuffer[k] = null;
					}
				}
			}
			antBuilderIndices = new int[realAntCapacity];
			antBuilderIndicesBuffer = new ComputeBuffer(realAntCapacity, 4, ComputeBufferType.Default);
			// Segment bytes are packed four per uint and rounded up, so 10 segments need 3 uints.
			int segBufferSpan = (realAntCapacity + 3) / 4;
			antSegmentBuffer = new ComputeBuffer(segBufferSpan, 4, ComputeBufferType.Default);
			for (int k = 0; k < antInstBuffer.Length; k++)
			{
				antInstBuffer[k] = new ComputeBuffer(antCapacity, antInstStride, ComputeBufferType.Append);
			}
		}

		// 基座建造列表
		var pbl = hive.pbuilders;
		int len = pbl.Length;
		// The builder table only grows; a hive with fewer builders leaves the previous hive's
		// trailing entries in place.
		if (builderArr == null || builderArr.Length < len)
		{
			builderBuffer?.Release();
			builderArr = new DFPatternBuilderInst[len];
			builderBuffer = new ComputeBuffer(len, builderStride, ComputeBufferType.Default);
		}
		for (int i = 0; i < len; ++i)
		{
			ref var pb = ref pbl[i];
			builderArr[i].protoId = (uint)pb.protoId;
			builderArr[i].pos = pb.pos;
			builderArr[i].rot = pb.rot;
			builderArr[i].size = pb.size;
			builderArr[i].length = pb.length;
			builderArr[i].instId = (uint)pb.instId;
			builderArr[i].segOffset = (uint)pb.antSegOffset;

			// Only builders with proto 8109 carry ant segments. Each spans length / 25 + 1
			// segments, truncated, so a length of 60 gives 3.4 and covers 3 segments from
			// antSegOffset.
			if (pb.protoId == 8109)
			{
				int segRange = (int)(pb.length / 25f + 1f);
				bool connectFinish = hive.builders.buffer[pb.instBuilderId].state >= 4;
				for (int k = pb.antSegOffset; k < pb.antSegOffset + segRange; k++)
				{
					antBuilderIndices[k] = i;
					// The non-short-circuit & still requires both a positive instance id and a
					// builder state of at least 4; segments failing it keep their current value.
					if (pb.instId > 0 & connectFinish)
					{
						// Stores a nonzero value that cycles from 1 to 255 by segment index:
						// segment 254 gets 255 and segment 255 wraps to 1.
						hive.antSegments[k] = (byte)((k % 255) + 1);
					}
				}
			}
		}
		this.antBuilderIndicesBuffer.SetData(this.antBuilderIndices, 0, 0, this.antBuilderIndices.Length);
		this.builderBuffer.SetData(this.builderArr, 0, 0, this.builderArr.Length);
		
	}

	public void UnBindHive()
	{
		if (this.hive != null)
		{
			this.hive.onBuilderCreate -= this.OnHiveBuilderCreate;
			this.hive.onBuilderRemove -= this.OnHiveBuilderRemove;
			this.hive = null;
		}
	}

	public void OnHiveBuilderCreate(int builderIndex, int instId)
	{
		if (this.builderArr != null)
		{
			// builderIndex is the position in hive.pbuilders, which BindHive used as the
			// builderArr slot; only that one element is re-uploaded.
			this.builderArr[builderIndex].instId = (uint)instId;
			this.builderBuffer?.SetData(this.builderArr, builderIndex, builderIndex, 1);
		}
	}

	public void OnHiveBuilderRemove(int builderIndex)
	{
		if (this.builderArr != null)
		{
			this.builderArr[builderIndex].instId = 0U;
			this.builderBuffer?.SetData(this.builderArr, builderIndex, builderIndex, 1);
		}
	}

	public void RenderAnt(Camera cam)
	{
		ComputeShader cs = antCullingShader;
		cs.SetVector("_CameraPos", cam.transform.position);
		cs.SetVector("_CameraFwd", cam.transform.forward);
		// Same widened half-horizontal-FOV cosine as the truck pass: about 0.68 at a 60 degree
		// vertical FOV and 16:9 aspect.
		cs.SetFloat("_CullingDot", Mathf.Cos(Mathf.Atan(Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * cam.aspect * 1.05f)));

		antSegmentBuffer.SetData(hive.antSegments);
		cs.SetBuffer(antCSKernelId, "_SegmentBuffer", this.antSegmentBuffer);
		cs.SetBuffer(antCSKernelId, "_BuilderIndiceBuffer", this.antBuilderIndicesBuffer);
		cs.SetBuffer(antCSKernelId, "_BuilderBuffer", this.builderBuffer);
		cs.SetBuffer(antCSKernelId, "_LOD_0_InstBuffer", this.antInstBuffer[0]);
		// Only LOD 0 and LOD 1 are bound, so this expects the prefab to have at least two LODs.
		cs.SetBuffer(antCSKernelId, "_LOD_1_InstBuffer", this.antInstBuffer[1]);
		// Subtracting 1000000 from the hive's astro id gives its index in astroArr; that astro's
		// relative position and rotation are passed to the kernel.
		var hiveAstro = model.astroArr[hive.hiveAstroId - 1000000];
		cs.SetVector("_HiveRPos", hiveAstro.rpos);
		cs.SetVector("_HiveRRot", Maths.ConvertToVec4(hiveAstro.rrot));
		cs.SetInt("_Ticks", hive.keytick_timer);
		cs.SetTexture(antCSKernelId, "RandTex", Configs.builtin.noise256);

		for (int i = 0; i < antLodCount; i++)
		{
			// 对LOD进行遍历清空
			antInstBuffer[i].SetCounterValue(0);
		}
		// One dispatch fills every LOD buffer, using ceil(antCapacity / threads) groups and at
		// least 1; for example, 600 slots at 64 threads give 10 groups.
		cs.Dispatch(antCSKernelId, Mathf.Max(1, Mathf.CeilToInt((float)antCapacity / antCSThreads)), 1, 1);

		antArgBuffer.SetData(antArgArr);
		for (int i = 0; i < antLodCount; i++)
		{
			Material[] array = antMats[i];
			for (int j = 0; j < array.Length; j++)
			{
				Material mat = array[j];
				if (mat != null)
				{
					// This is the block offset in uints. For LOD 1 submesh 1 it is 15, so the
					// instance count is written at byte (15 + 1) * 4 = 64 and arguments are read
					// from byte 60.
					int l = i * 10 + j * 5;
					mat.SetBuffer("_AntBuffer", antInstBuffer[i]);
					ComputeBuffer.CopyCount(antInstBuffer[i], antArgBuffer, (l + 1) * 4);
					Graphics.DrawMeshInstancedIndirect(antMesh[i], j, mat, new Bounds(Vector3.zero, new Vector3(160000f, 160000f, 160000f)), antArgBuffer, l * 4, null, ShadowCastingMode.Off, false, 0);
				}
			}
		}
		this.GpuAnalysisAnt();
	}
	public void Render(Camera cam)
	{
		if (hive == null)
		{
			return;
		}
		// Ants are drawn only while the hive lies within 10000 units of GameMain.data.relativePos,
		// compared squared against 1e8.
		if ((model.sector.astros[hive.hiveAstroId - 1000000].uPos - GameMain.data.relativePos).sqrMagnitude <= 1e8)
		{
			RenderAnt(cam);
		}
	}

	private void GpuAnalysisAnt()
	{
		if (PerformanceMonitor.GpuProfilerOn)
		{
			int drawCount = 0;
			int fragCount = 0;
			antArgBuffer.GetData(this.antArgArr, 0, 0, this.antLodCount * 10);
			for (int i = 0; i < this.antLodCount; i++)
			{
				// Reads only the first submesh's count per LOD, since CopyCount gives every
				// submesh of a LOD the same count from that LOD's append buffer.
				int subCount = (int)this.antArgArr[i * 10 + 1];
				int vertexCount = this.antMesh[i].vertexCount;
				drawCount += subCount;
				fragCount += subCount * vertexCount;
			}
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DFAnt, drawCount, fragCount);
		}
	}
}
