/*
 * Simulates and draws the swarm of solar sails around one star, plus the bullets that carry new
 * sails into orbit. Sail positions and per-sail info live in GPU compute buffers, with a CPU copy
 * of the info. Sail slots come from a recycle stack or a growing cursor. Each new sail joins a
 * ring-buffer expiry queue, and AbsorbSail moves the newest entry into a second ring queue that
 * hands the sail to a sphere node after a fixed delay. GameTick runs the GPU kernels, drains both
 * queues, lands finished bullets as sails and uploads the bullets. Init must run before ResetNew
 * or Import, because capacity changes use the compute shader and its kernel ids.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class DysonSwarm
{
	public DysonSphere dysonSphere;

	public GameData gameData;

	public StarData starData;

	/// <summary>
	/// Starts as the star's seed. RandomTable advances it whenever bullets and sails are scattered,
	/// and it is saved and loaded, so the scatter continues across saves.
	/// </summary>
	public int randSeed;

	/// <summary>
	/// Length of sailInfos, sailRecycle, expiryOrder, absorbOrder and both GPU sail buffers. Both
	/// ring queues wrap at this value.
	/// </summary>
	public int sailCapacity;

	/// <summary>
	/// One past the highest sail slot handed out so far. Slots below it may be empty and listed in
	/// sailRecycle. The GPU dispatches and the draws cover slots 0 to sailCursor - 1.
	/// </summary>
	public int sailCursor;

	/// <summary>
	/// CPU mirror of swarmInfoBuffer. It is pushed to the GPU one slot at a time and read back only
	/// by Export and RemoveSailsByOrbit.
	/// </summary>
	public DysonSailInfo[] sailInfos;

	/// <summary>
	/// Stack of freed sail slots, with sailRecycleCursor as its depth. AddSolarSail pops from it
	/// (last freed, first reused) before it grows sailCursor.
	/// </summary>
	public int[] sailRecycle;

	public int sailRecycleCursor;

	/// <summary>
	/// One-element staging array, used to upload a single sail record into swarmBuffer at a chosen
	/// slot.
	/// </summary>
	private DysonSail[] tmpSolarSail;

	/// <summary>
	/// Scratch CPU copy of the GPU sail pool. Export and Import reuse it, and RemoveSailsByOrbit
	/// rebuilds it and then drops it.
	/// </summary>
	private DysonSail[] sailPoolForSave;

	/// <summary>
	/// Indexed by orbit id. Slot 0 is a disabled placeholder and slot 30 is kept by
	/// Activate30thOrbit. A slot is live only while its id equals its index.
	/// </summary>
	public SailOrbit[] orbits;

	/// <summary>
	/// One past the highest regular orbit slot in use. It starts at 1 because slot 0 never holds a
	/// real orbit.
	/// </summary>
	public int orbitCursor = 1;

	public int orbitCapacity;

	/// <summary>
	/// NewOrbit enforces the same limit with a literal 20, returning -1 for ids above it.
	/// </summary>
	public const int kMaxOrbit = 20;

	/// <summary>
	/// One HSVA color per orbit slot (32 entries), uploaded to sailOrbitColorsBuffer at 16 bytes
	/// per entry.
	/// </summary>
	public Vector4[] orbitColorsHSVA;

	/// <summary>
	/// Ring queue of (expiry time, sail slot) pairs in insertion order. expiryCursor is the head
	/// and expiryEnding is one past the tail. Equal values mean the queue is empty, so it can hold
	/// at most sailCapacity - 1 entries.
	/// </summary>
	public ExpiryOrder[] expiryOrder;

	public int expiryCursor;

	public int expiryEnding;

	/// <summary>
	/// While set, AddSolarSail gives new sails an expiry of long.MaxValue. GameTick clears it on
	/// every tick outside sandbox mode.
	/// </summary>
	public bool eternal;

	/// <summary>
	/// AbsorbSail schedules absorption at gameTick plus this many ticks, written there as the
	/// literal 14400.
	/// </summary>
	public const int kAbsorbTick = 14400;

	/// <summary>
	/// Second ring queue of sails waiting for a node to absorb them. It follows the same cursor
	/// rules as expiryOrder and is due-ordered by insertion.
	/// </summary>
	public AbsorbOrder[] absorbOrder;

	public int absorbCursor;

	public int absorbEnding;

	/// <summary>
	/// Bullet slot 0 is never used. A bullet is live while its id equals its slot.
	/// </summary>
	public SailBullet[] bulletPool;

	public int bulletCapacity;

	public int bulletCursor = 1;

	public int[] bulletRecycle;

	public int bulletRecycleCursor;

	/// <summary>
	/// One 32-byte DysonSail per sail slot. The UpdateVel and UpdatePos kernels read and write it
	/// in place.
	/// </summary>
	private ComputeBuffer swarmBuffer;

	private ComputeBuffer sailOrbitColorsBuffer;

	/// <summary>
	/// One 24-byte DysonSailInfo per sail slot, matching the 24-byte records in save data.
	/// </summary>
	private ComputeBuffer swarmInfoBuffer;

	/// <summary>
	/// One 112-byte SailBullet per slot. GameTick creates it lazily and recreates it whenever
	/// bulletCapacity changes.
	/// </summary>
	private ComputeBuffer bulletBuffer;

	/// <summary>
	/// Append buffer that the AppendNear kernel fills with the ids of sails close to the camera.
	/// Its counter feeds the instance count of the indirect draw.
	/// </summary>
	private ComputeBuffer nearIdBuffer;

	/// <summary>
	/// Five uint indirect-draw arguments. Element 1, the instance count, is overwritten every frame
	/// by CopyCount at byte offset 4.
	/// </summary>
	private ComputeBuffer argBuffer;

	private ComputeShader computeShader;

	public Material sailFarMaterial;

	public Material sailNearMaterial;

	public Material bulletMaterial;

	private int kernelUpdatePosId;

	private int kernelUpdateVelId;

	private int kernelBlitBufferId;

	private int kernelAppendNearId;

	private int propGravityId;

	private int propBufferId;

	private int propNewBufferId;

	private int propInfoBufferId;

	private int propNewInfoBufferId;

	private int propNearBufferId;

	private int propNodeBufferId;

	private int propGameTickId;

	private int propCameraPosId;

	private int propNearThrshId;

	private int propNearCursorId;

	/// <summary>
	/// Thread-group X sizes read from the kernels. The Dispatch_ methods use them to round group
	/// counts up.
	/// </summary>
	private uint threadNumUpdatePos;

	private uint threadNumUpdateVel;

	private uint threadNumBlitBuffer;

	private uint threadNumAppendNear;

	private uint[] args = new uint[5];

	/// <summary>
	/// Overwritten in Init from the far material's _Size. DrawPost uses it to scale far sails.
	/// </summary>
	private float sizeInMat = 20f;

	private int propMatSizeId;

	/// <summary>
	/// Makes the one-time compaction for an empty swarm in GameTick run at most once per instance.
	/// </summary>
	private bool memory_cleared;

	/// <summary>
	/// Separate seed used only to pick orbit directions in AutoConstruct, so those picks do not
	/// disturb randSeed's sequence.
	/// </summary>
	private int autoConstructSeed;

	/// <summary>
	/// Live sails equal the slots handed out minus the slots waiting on the recycle stack.
	/// </summary>
	public int sailCount => sailCursor - sailRecycleCursor;

	/// <summary>
	/// Blends the largest live orbit radius (weight 0.75) with the mean live radius (weight 0.25).
	/// For radii 4000 and 6000: 0.75*6000 + 0.25*5000 = 5750. Only slots below orbitCursor are
	/// scanned.
	/// </summary>
	public float grossRadius
	{
		get
		{
			int num = 0;
			float num2 = 0f;
			float num3 = 0f;
			for (int i = 1; i < orbitCursor; i++)
			{
				if (orbits[i].id == i)
				{
					num3 += orbits[i].radius;
					num++;
					if (orbits[i].radius > num2)
					{
						num2 = orbits[i].radius;
					}
				}
			}
			// The mean is only divided out when some radius is positive. With no live orbits the
			// result is 0 and the count of 0 is never used as a divisor.
			if (num2 > 0f)
			{
				num3 /= (float)num;
			}
			return num2 * 0.75f + num3 * 0.25f;
		}
	}

	public long energyGenCurrentTick { get; set; }

	/// <summary>
	/// Returns 0 for an id of 0 or less, an id at or past orbitCursor, or a dead slot. Otherwise it
	/// multiplies the sphere's per-sail output by the orbit's sail count.
	/// </summary>
	public long EnergyGenOnOrbit(int orbitId)
	{
		if (orbitId <= 0)
		{
			return 0L;
		}
		if (orbitId >= orbitCursor)
		{
			return 0L;
		}
		if (orbits[orbitId].id != orbitId)
		{
			return 0L;
		}
		return dysonSphere.energyGenPerSail * orbits[orbitId].count;
	}

	public int SailCountOnOrbit(int orbitId)
	{
		if (orbitId <= 0)
		{
			return 0;
		}
		if (orbitId >= orbitCursor)
		{
			return 0;
		}
		if (orbits[orbitId].id != orbitId)
		{
			return 0;
		}
		return orbits[orbitId].count;
	}

	/// <summary>
	/// Orbit 30 always reports enabled here and existing in OrbitExist, whatever its slot holds and
	/// even when it is past orbitCursor.
	/// </summary>
	public bool OrbitEnabled(int orbitId)
	{
		if (orbitId == 30)
		{
			return true;
		}
		if (orbitId <= 0)
		{
			return false;
		}
		if (orbitId >= orbitCursor)
		{
			return false;
		}
		if (orbits[orbitId].id != orbitId)
		{
			return false;
		}
		return orbits[orbitId].enabled;
	}

	public bool OrbitExist(int orbitId)
	{
		if (orbitId == 30)
		{
			return true;
		}
		if (orbitId <= 0)
		{
			return false;
		}
		if (orbitId >= orbitCursor)
		{
			return false;
		}
		if (orbits[orbitId].id != orbitId)
		{
			return false;
		}
		return true;
	}

	public void SetOrbitEnable(int orbitId, bool enabled)
	{
		// Ids 0 and 1 are rejected, so orbit 1 cannot be toggled here. Orbit 30 is also ignored
		// unless it is below orbitCursor.
		if (orbitId <= 1)
		{
			return;
		}
		if (orbitId >= orbitCursor)
		{
			return;
		}
		if (orbits[orbitId].id != orbitId)
		{
			return;
		}
		orbits[orbitId].enabled = enabled;
	}

	/// <summary>
	/// Only copies references and the star seed. Init must still build the GPU objects before any
	/// other call.
	/// </summary>
	public DysonSwarm(DysonSphere _dysonSphere)
	{
		dysonSphere = _dysonSphere;
		gameData = dysonSphere.gameData;
		starData = dysonSphere.starData;
		randSeed = starData.seed;
	}

	/// <summary>
	/// Resets the cursors and builds materials, kernels, property ids and argBuffer. It allocates
	/// no sail or bullet arrays, so ResetNew or Import must follow to set capacities.
	/// </summary>
	public void Init()
	{
		tmpSolarSail = new DysonSail[1];
		sailCursor = 0;
		sailRecycleCursor = 0;
		bulletCursor = 1;
		bulletRecycleCursor = 0;
		orbitCursor = 1;
		orbitCapacity = 0;
		expiryCursor = 0;
		expiryEnding = 0;
		absorbCursor = 0;
		absorbEnding = 0;
		computeShader = Configs.GPGPU.DysonSwarmShader;
		sailFarMaterial = UnityEngine.Object.Instantiate(Configs.builtin.solarSailMaterialFar);
		sailNearMaterial = UnityEngine.Object.Instantiate(Configs.builtin.solarSailMaterialNear);
		bulletMaterial = UnityEngine.Object.Instantiate(Configs.builtin.sailBulletMaterial);
		sailFarMaterial.SetColor("_SunColor", dysonSphere.sunColor);
		sailNearMaterial.SetColor("_SunColor", dysonSphere.sunColor);
		// The args hold index count, instance count (filled per frame in DrawModel), start index,
		// base vertex and start instance for submesh 0.
		argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
		args[0] = Configs.builtin.solarSailMesh.GetIndexCount(0);
		args[1] = 0u;
		args[2] = Configs.builtin.solarSailMesh.GetIndexStart(0);
		args[3] = Configs.builtin.solarSailMesh.GetBaseVertex(0);
		args[4] = 0u;
		argBuffer.SetData(args);
		kernelUpdatePosId = computeShader.FindKernel("UpdatePos");
		kernelUpdateVelId = computeShader.FindKernel("UpdateVel");
		kernelBlitBufferId = computeShader.FindKernel("BlitBuffer");
		kernelAppendNearId = computeShader.FindKernel("AppendNear");
		propGravityId = Shader.PropertyToID("_Gravity");
		propBufferId = Shader.PropertyToID("_SwarmBuffer");
		propNewBufferId = Shader.PropertyToID("_NewSwarmBuffer");
		propInfoBufferId = Shader.PropertyToID("_SwarmInfoBuffer");
		propNewInfoBufferId = Shader.PropertyToID("_NewSwarmInfoBuffer");
		propNearBufferId = Shader.PropertyToID("_NearIdBuffer");
		propNodeBufferId = Shader.PropertyToID("_NodeBuffer");
		propGameTickId = Shader.PropertyToID("_GameTick");
		propMatSizeId = Shader.PropertyToID("_Size");
		propCameraPosId = Shader.PropertyToID("_CameraPos");
		propNearThrshId = Shader.PropertyToID("_NearThrsh");
		propNearCursorId = Shader.PropertyToID("_SailCursor");
		computeShader.GetKernelThreadGroupSizes(kernelUpdatePosId, out threadNumUpdatePos, out var _, out var _);
		computeShader.GetKernelThreadGroupSizes(kernelUpdateVelId, out threadNumUpdateVel, out var _, out var _);
		computeShader.GetKernelThreadGroupSizes(kernelBlitBufferId, out threadNumBlitBuffer, out var _, out var _);
		computeShader.GetKernelThreadGroupSizes(kernelAppendNearId, out threadNumAppendNear, out var _, out var _);
		Shader.SetGlobalFloat("_Global_VMapEnabled", (gameData != null) ? 1f : 0f);
		sizeInMat = sailFarMaterial.GetFloat(propMatSizeId);
		orbitColorsHSVA = new Vector4[32];
		// Every orbit starts with the same default HSVA color.
		for (int i = 0; i < orbitColorsHSVA.Length; i++)
		{
			orbitColorsHSVA[i] = new Vector4(0.069444f, 0.35f, 1f, 1f);
		}
		sailOrbitColorsBuffer = new ComputeBuffer(orbitColorsHSVA.Length, 16);
	}

	/// <summary>
	/// Builds a fresh swarm with room for 512 sails, 128 bullets and 32 orbits, plus one orbit at
	/// the default radius after QuerySwarmRadius adjusts it. With orbitCursor left at 1 by Init,
	/// that orbit gets id 1.
	/// </summary>
	public void ResetNew()
	{
		SetSailCapacity(512);
		SetBulletCapacity(128);
		SetOrbitCapacity(32);
		float r = dysonSphere.defOrbitRadius;
		dysonSphere.QuerySwarmRadius(ref r);
		NewOrbit(r, Quaternion.identity);
		orbitColorsHSVA = new Vector4[32];
		for (int i = 0; i < orbitColorsHSVA.Length; i++)
		{
			orbitColorsHSVA[i] = new Vector4(0.069444f, 0.35f, 1f, 1f);
		}
		// The color buffer from Init is released before it is replaced, so a second GPU buffer is
		// not left allocated.
		if (sailOrbitColorsBuffer != null)
		{
			sailOrbitColorsBuffer.Release();
		}
		sailOrbitColorsBuffer = new ComputeBuffer(orbitColorsHSVA.Length, 16);
	}

	/// <summary>
	/// Releases every GPU buffer and destroys the per-instance material copies, but not the shared
	/// compute shader. Init must run again before this swarm is used.
	/// </summary>
	public void Free()
	{
		sailCapacity = 0;
		sailCursor = 0;
		sailInfos = null;
		sailRecycle = null;
		sailRecycleCursor = 0;
		if (swarmBuffer != null)
		{
			swarmBuffer.Release();
			swarmBuffer = null;
		}
		if (swarmInfoBuffer != null)
		{
			swarmInfoBuffer.Release();
			swarmInfoBuffer = null;
		}
		if (bulletBuffer != null)
		{
			bulletBuffer.Release();
			bulletBuffer = null;
		}
		if (nearIdBuffer != null)
		{
			nearIdBuffer.Release();
			nearIdBuffer = null;
		}
		if (argBuffer != null)
		{
			argBuffer.Release();
			argBuffer = null;
		}
		if (sailOrbitColorsBuffer != null)
		{
			sailOrbitColorsBuffer.Release();
			sailOrbitColorsBuffer = null;
		}
		if (sailFarMaterial != null)
		{
			UnityEngine.Object.Destroy(sailFarMaterial);
			sailFarMaterial = null;
		}
		if (sailNearMaterial != null)
		{
			UnityEngine.Object.Destroy(sailNearMaterial);
			sailNearMaterial = null;
		}
		if (bulletMaterial != null)
		{
			UnityEngine.Object.Destroy(bulletMaterial);
			bulletMaterial = null;
		}
		tmpSolarSail = null;
		expiryOrder = null;
		expiryCursor = 0;
		expiryEnding = 0;
		absorbOrder = null;
		absorbCursor = 0;
		absorbEnding = 0;
		bulletPool = null;
		bulletRecycle = null;
		bulletCursor = 1;
		bulletRecycleCursor = 0;
		bulletCapacity = 0;
		orbitColorsHSVA = null;
		orbits = null;
		orbitCursor = 1;
		orbitCapacity = 0;
	}

	/// <summary>
	/// Writes format version 8. The sail pool is read back from the GPU first, because the kernels
	/// move sails there and the CPU never sees those positions otherwise.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		Stream baseStream = w.BaseStream;
		w.Write(8);
		w.Write(randSeed);
		w.Write(sailCapacity);
		w.Write(sailCursor);
		w.Write(sailRecycleCursor);
		if (sailPoolForSave == null || sailPoolForSave.Length < sailCapacity)
		{
			sailPoolForSave = new DysonSail[sailCapacity];
		}
		swarmBuffer.GetData(sailPoolForSave, 0, 0, sailCursor);
		UnsafeIO.WriteMassive(baseStream, sailPoolForSave, sailCursor);
		swarmInfoBuffer.GetData(sailInfos, 0, 0, sailCursor);
		for (int i = 0; i < sailCursor; i++)
		{
			// An info record is written only for a slot whose st is at least 0.001. Import reads
			// the pool first and applies the same test, so the two sides agree on which records
			// exist.
			if (!(sailPoolForSave[i].st < 0.001f))
			{
				UnsafeIO.Write(baseStream, ref sailInfos[i], 24);
			}
		}
		UnsafeIO.WriteInt32Array(baseStream, sailRecycle, sailRecycleCursor);
		w.Write(orbitCapacity);
		w.Write(orbitCursor);
		for (int j = 1; j < orbitCursor; j++)
		{
			orbits[j].Export(w);
		}
		// Both queues are written at full capacity, unused entries included, together with their
		// cursors, so the ring layout comes back exactly.
		int num = expiryOrder.Length;
		Assert.True(num == sailCapacity);
		w.Write(num);
		w.Write(expiryCursor);
		w.Write(expiryEnding);
		for (int k = 0; k < num; k++)
		{
			w.Write(expiryOrder[k].time);
			w.Write(expiryOrder[k].index);
		}
		w.Write(eternal);
		int num2 = absorbOrder.Length;
		Assert.True(num2 == sailCapacity);
		w.Write(num2);
		w.Write(absorbCursor);
		w.Write(absorbEnding);
		UnsafeIO.WriteMassive(baseStream, absorbOrder, num2);
		w.Write(orbitColorsHSVA.Length);
		for (int l = 0; l < orbitColorsHSVA.Length; l++)
		{
			w.Write(orbitColorsHSVA[l].x);
			w.Write(orbitColorsHSVA[l].y);
			w.Write(orbitColorsHSVA[l].z);
			w.Write(orbitColorsHSVA[l].w);
		}
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonBullet);
		// ArrangeBullet compacts live bullets into slots 1..n and empties the recycle stack before
		// anything is written. This renumbers live bullet ids as a side effect, and the recycle
		// count written is always 0.
		ArrangeBullet();
		w.Write(bulletCapacity);
		w.Write(bulletCursor);
		w.Write(bulletRecycleCursor);
		for (int m = 1; m < bulletCursor; m++)
		{
			bulletPool[m].Export(w);
		}
		for (int n = 0; n < bulletRecycleCursor; n++)
		{
			w.Write(bulletRecycle[n]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonBullet);
	}

	/// <summary>
	/// A version of 0 means no swarm data, so a default swarm is built. Versions 1 to 7 are read
	/// field by field, with each later field gated by version. Version 8 mirrors Export's bulk
	/// layout.
	/// </summary>
	public void Import(BinaryReader r)
	{
		Stream baseStream = r.BaseStream;
		int num = r.ReadInt32();
		if (num == 0)
		{
			ResetNew();
			return;
		}
		randSeed = r.ReadInt32();
		int newCap = r.ReadInt32();
		// SetSailCapacity allocates the arrays and GPU buffers and re-lays out the queues. The
		// cursors read next overwrite whatever values it left behind.
		SetSailCapacity(newCap);
		sailCursor = r.ReadInt32();
		sailRecycleCursor = r.ReadInt32();
		if (sailPoolForSave == null || sailPoolForSave.Length < sailCapacity)
		{
			sailPoolForSave = new DysonSail[sailCapacity];
		}
		// From version 5 on, a slot whose st is below 0.001 stores only st. Earlier versions store
		// all eight floats for every slot.
		bool flag = num >= 5;
		if (num <= 7)
		{
			for (int i = 0; i < sailCursor; i++)
			{
				sailPoolForSave[i].st = r.ReadSingle();
				if (!flag || !(sailPoolForSave[i].st < 0.001f))
				{
					sailPoolForSave[i].px = r.ReadSingle();
					sailPoolForSave[i].py = r.ReadSingle();
					sailPoolForSave[i].pz = r.ReadSingle();
					sailPoolForSave[i].vx = r.ReadSingle();
					sailPoolForSave[i].vy = r.ReadSingle();
					sailPoolForSave[i].vz = r.ReadSingle();
					sailPoolForSave[i].gs = r.ReadSingle();
				}
			}
		}
		else
		{
			UnsafeIO.ReadMassive(baseStream, sailPoolForSave, sailCursor);
		}
		// Uploads all sailCapacity entries of the scratch pool, not just the slots below
		// sailCursor.
		swarmBuffer.SetData(sailPoolForSave, 0, 0, sailCapacity);
		bool flag2 = num >= 3;
		bool flag3 = num >= 4;
		if (num <= 7)
		{
			for (int j = 0; j < sailCursor; j++)
			{
				if (!flag || !(sailPoolForSave[j].st < 0.001f))
				{
					// Versions 5 to 7 store the orbit as a 16-bit value and versions 1 to 4 as
					// 32-bit. node and kill start at version 3, and posr at version 4; missing
					// fields are zeroed.
					if (flag)
					{
						sailInfos[j].orbit = (uint)r.ReadInt16();
					}
					else
					{
						sailInfos[j].orbit = r.ReadUInt32();
					}
					if (flag2)
					{
						sailInfos[j].node = r.ReadUInt32();
						sailInfos[j].kill = r.ReadUInt32();
					}
					else
					{
						sailInfos[j].node = 0u;
						sailInfos[j].kill = 0u;
					}
					if (flag3)
					{
						sailInfos[j].posr.x = r.ReadSingle();
						sailInfos[j].posr.y = r.ReadSingle();
						sailInfos[j].posr.z = r.ReadSingle();
					}
					else
					{
						sailInfos[j].posr.x = 0f;
						sailInfos[j].posr.y = 0f;
						sailInfos[j].posr.z = 0f;
					}
				}
			}
		}
		else
		{
			for (int k = 0; k < sailCursor; k++)
			{
				if (!(sailPoolForSave[k].st < 0.001f))
				{
					UnsafeIO.Read(baseStream, ref sailInfos[k], 24);
				}
			}
		}
		swarmInfoBuffer.SetData(sailInfos);
		UnsafeIO.ReadInt32Array(baseStream, sailRecycle, sailRecycleCursor);
		int orbitCapacity = r.ReadInt32();
		// SetOrbitCapacity also runs Activate30thOrbit, so slot 30 is set up before the saved
		// orbits are read into slots 1 to orbitCursor - 1.
		SetOrbitCapacity(orbitCapacity);
		orbitCursor = r.ReadInt32();
		for (int l = 1; l < orbitCursor; l++)
		{
			orbits[l].Import(r);
		}
		int num2 = r.ReadInt32();
		// The queues share sailCapacity as their ring size, so the saved queue length must equal
		// the capacity restored above.
		Assert.True(num2 == newCap);
		Assert.True(expiryOrder.Length == newCap);
		expiryCursor = r.ReadInt32();
		expiryEnding = r.ReadInt32();
		for (int m = 0; m < num2; m++)
		{
			expiryOrder[m].time = r.ReadInt64();
			expiryOrder[m].index = r.ReadInt32();
		}
		// The eternal flag exists from version 7; older saves load as not eternal.
		if (num >= 7)
		{
			eternal = r.ReadBoolean();
		}
		else
		{
			eternal = false;
		}
		// The absorb queue exists from version 2; older saves start with it empty.
		if (num >= 2)
		{
			int num3 = r.ReadInt32();
			Assert.True(num3 == newCap);
			Assert.True(absorbOrder.Length == newCap);
			absorbCursor = r.ReadInt32();
			absorbEnding = r.ReadInt32();
			if (num <= 7)
			{
				for (int n = 0; n < num3; n++)
				{
					absorbOrder[n].time = r.ReadInt64();
					absorbOrder[n].index = r.ReadInt32();
					absorbOrder[n].layer = r.ReadInt32();
					absorbOrder[n].node = r.ReadInt32();
				}
			}
			else
			{
				UnsafeIO.ReadMassive(baseStream, absorbOrder, num3);
			}
		}
		else
		{
			absorbCursor = 0;
			absorbEnding = 0;
		}
		// Orbit colors exist from version 6. An all-zero color is replaced by the default HSVA
		// value.
		if (num >= 6)
		{
			int num4 = r.ReadInt32();
			for (int num5 = 0; num5 < num4; num5++)
			{
				Vector4 vector = new Vector4(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				if (vector.sqrMagnitude == 0f)
				{
					vector = new Vector4(0.069444f, 0.35f, 1f, 1f);
				}
				orbitColorsHSVA[num5] = vector;
			}
		}
		// The colors are pushed to the GPU for every version, so older saves get the defaults that
		// Init set.
		SetOrbitColorBuffer();
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonBullet);
		int newBulletCapacity = r.ReadInt32();
		SetBulletCapacity(newBulletCapacity);
		bulletCursor = r.ReadInt32();
		bulletRecycleCursor = r.ReadInt32();
		for (int num6 = 1; num6 < bulletCursor; num6++)
		{
			bulletPool[num6].Import(r, dysonSphere);
		}
		for (int num7 = 0; num7 < bulletRecycleCursor; num7++)
		{
			bulletRecycle[num7] = r.ReadInt32();
		}
		// Loaded bullets are compacted and the bullet capacity is resized to fit them, as in
		// Export.
		ArrangeBullet();
		PerformanceMonitor.EndData(ESaveDataEntry.DysonBullet);
	}

	/// <summary>
	/// Returns the sail's slot, or 0 with nothing stored when orbitId is 0 or less. A slot comes
	/// from the recycle stack first, or else from sailCursor. The sail also joins the tail of the
	/// expiry queue.
	/// </summary>
	public int AddSolarSail(DysonSail ss, int orbitId, long expiryTime)
	{
		if (orbitId <= 0)
		{
			return 0;
		}
		if (eternal)
		{
			expiryTime = long.MaxValue;
		}
		int num;
		if (sailRecycleCursor > 0)
		{
			int[] array = sailRecycle;
			DysonSwarm dysonSwarm = this;
			int num2 = sailRecycleCursor - 1;
			dysonSwarm.sailRecycleCursor = num2;
			num = array[num2];
		}
		else
		{
			num = sailCursor++;
		}
		// Growing as soon as sailCursor reaches capacity keeps one spare slot. For example, at
		// capacity 512, handing out slot 511 makes sailCursor 512, and capacity doubles to 1024
		// before slot 511 is written.
		if (sailCursor >= sailCapacity)
		{
			SetSailCapacity(sailCapacity * 2);
		}
		// st carries the orbit id into the GPU record, and Export and Import use it to tell
		// occupied slots from empty ones.
		ss.st = orbitId;
		tmpSolarSail[0] = ss;
		// Entries are appended in call order, not sorted by time. GameTick only pops the head
		// while it is due, so an entry with an earlier time waits behind the entries ahead of it.
		int num3 = expiryEnding++;
		if (expiryEnding == sailCapacity)
		{
			expiryEnding = 0;
		}
		Assert.True(expiryEnding != expiryCursor);
		expiryOrder[num3].time = expiryTime;
		expiryOrder[num3].index = num;
		sailInfos[num].orbit = (uint)orbitId;
		sailInfos[num].node = 0u;
		// kill keeps the low 32 bits of the expiry tick, the same truncation GameTick applies to
		// the _GameTick it passes to the kernels.
		sailInfos[num].kill = (uint)(expiryTime & 0xFFFFFFFFu);
		sailInfos[num].posr = Vector3.zero;
		swarmBuffer.SetData(tmpSolarSail, 0, num, 1);
		swarmInfoBuffer.SetData(sailInfos, num, num, 1);
		// Only a live orbit or orbit 30 gets its count and the product register incremented. A
		// sail on a dead orbit id is still stored.
		if (orbitId < orbitCursor && orbits[orbitId].id == orbitId)
		{
			orbits[orbitId].count++;
			dysonSphere.productRegister[11901]++;
		}
		else if (orbitId == 30)
		{
			// A cleared orbit 30 slot is reactivated on first use.
			if (orbits[30].id == 0)
			{
				Activate30thOrbit();
			}
			orbits[30].count++;
			dysonSphere.productRegister[11901]++;
		}
		return num;
	}

	/// <summary>
	/// Decrements the owning orbit's count, pushes the slot onto the recycle stack and uploads
	/// empty records for it. The queues are not touched, so callers must clear their own entry.
	/// sailCursor never shrinks here.
	/// </summary>
	public void RemoveSolarSail(int index)
	{
		int num = (int)sailInfos[index].orbit;
		if (num > 0 && num < orbitCursor && orbits[num].id == num)
		{
			orbits[num].count--;
			dysonSphere.consumeRegister[11901]++;
		}
		else if (num == 30)
		{
			orbits[30].count--;
			dysonSphere.consumeRegister[11901]++;
		}
		else
		{
			Assert.CannotBeReached();
		}
		// The stack cannot overflow, because at most sailCursor slots can be freed and sailCursor
		// never exceeds sailCapacity.
		sailRecycle[sailRecycleCursor++] = index;
		tmpSolarSail[0].SetEmpty();
		sailInfos[index].SetEmpty();
		swarmBuffer.SetData(tmpSolarSail, 0, index, 1);
		swarmInfoBuffer.SetData(sailInfos, index, index, 1);
	}

	/// <summary>
	/// newCap must be at least the old array length, or Array.Copy throws. The recycle stack is
	/// replaced with an empty one, so slots freed earlier are no longer reused and new sails take
	/// slots from sailCursor upward.
	/// </summary>
	public void SetSailCapacity(int newCap)
	{
		sailRecycle = new int[newCap];
		sailRecycleCursor = 0;
		DysonSailInfo[] array = sailInfos;
		sailInfos = new DysonSailInfo[newCap];
		if (array != null)
		{
			Array.Copy(array, sailInfos, array.Length);
		}
		ExpiryOrder[] array2 = expiryOrder;
		expiryOrder = new ExpiryOrder[newCap];
		if (array2 != null)
		{
			// Each ring queue is straightened to start at 0, using the old sailCapacity for the
			// wrap. Example at capacity 4, cursor 3, ending 1: the count is 1 - 3 + 4 = 2, old[3]
			// and old[0] go to new[0] and new[1], and the cursors become 0 and 2.
			int num = expiryEnding - expiryCursor;
			if (num < 0)
			{
				num += sailCapacity;
			}
			if (expiryCursor < expiryEnding)
			{
				Array.Copy(array2, expiryCursor, expiryOrder, 0, expiryEnding - expiryCursor);
			}
			else if (expiryCursor > expiryEnding)
			{
				Array.Copy(array2, expiryCursor, expiryOrder, 0, sailCapacity - expiryCursor);
				if (expiryEnding > 0)
				{
					Array.Copy(array2, 0, expiryOrder, sailCapacity - expiryCursor, expiryEnding);
				}
			}
			expiryCursor = 0;
			expiryEnding = num;
		}
		AbsorbOrder[] array3 = absorbOrder;
		absorbOrder = new AbsorbOrder[newCap];
		if (array3 != null)
		{
			int num2 = absorbEnding - absorbCursor;
			if (num2 < 0)
			{
				num2 += sailCapacity;
			}
			if (absorbCursor < absorbEnding)
			{
				Array.Copy(array3, absorbCursor, absorbOrder, 0, absorbEnding - absorbCursor);
			}
			else if (absorbCursor > absorbEnding)
			{
				Array.Copy(array3, absorbCursor, absorbOrder, 0, sailCapacity - absorbCursor);
				if (absorbEnding > 0)
				{
					Array.Copy(array3, 0, absorbOrder, sailCapacity - absorbCursor, absorbEnding);
				}
			}
			absorbCursor = 0;
			absorbEnding = num2;
		}
		ComputeBuffer computeBuffer = new ComputeBuffer(newCap, 32);
		ComputeBuffer computeBuffer2 = new ComputeBuffer(newCap, 24);
		if (swarmBuffer != null)
		{
			// The BlitBuffer kernel copies the old GPU data into the new buffers before the old
			// ones are released. sailCapacity still holds the old size here, so the dispatch
			// covers exactly the old entries.
			computeShader.SetBuffer(kernelBlitBufferId, propBufferId, swarmBuffer);
			computeShader.SetBuffer(kernelBlitBufferId, propNewBufferId, computeBuffer);
			computeShader.SetBuffer(kernelBlitBufferId, propInfoBufferId, swarmInfoBuffer);
			computeShader.SetBuffer(kernelBlitBufferId, propNewInfoBufferId, computeBuffer2);
			Dispatch_BlitBuffer();
			swarmBuffer.Release();
			swarmInfoBuffer.Release();
		}
		if (nearIdBuffer != null)
		{
			nearIdBuffer.Release();
		}
		nearIdBuffer = new ComputeBuffer(newCap, 4, ComputeBufferType.Append);
		swarmBuffer = computeBuffer;
		swarmInfoBuffer = computeBuffer2;
		sailCapacity = newCap;
	}

	/// <summary>
	/// Copies min(old, new) bullets and allocates an empty recycle array without touching
	/// bulletRecycleCursor. The callers here call it only with an empty stack, or reset or reload
	/// the count around it.
	/// </summary>
	private void SetBulletCapacity(int newBulletCapacity)
	{
		SailBullet[] array = bulletPool;
		bulletPool = new SailBullet[newBulletCapacity];
		bulletRecycle = new int[newBulletCapacity];
		if (array != null)
		{
			Array.Copy(array, bulletPool, (newBulletCapacity > bulletCapacity) ? bulletCapacity : newBulletCapacity);
		}
		bulletCapacity = newBulletCapacity;
	}

	public int AddBullet(SailBullet bullet, int orbitId)
	{
		// Bullets can be added and removed from other threads, so pool access is locked on the
		// swarm, which stays the same when the pool array is replaced.
		lock (this)
		{
			int num = 0;
			if (bulletRecycleCursor > 0)
			{
				int[] array = bulletRecycle;
				DysonSwarm dysonSwarm = this;
				int num2 = bulletRecycleCursor - 1;
				dysonSwarm.bulletRecycleCursor = num2;
				num = array[num2];
			}
			else
			{
				// A brand-new slot equal to bulletCapacity triggers doubling before the slot is
				// written.
				num = bulletCursor++;
				if (num == bulletCapacity)
				{
					SetBulletCapacity(bulletCapacity * 2);
				}
			}
			// The landing scatter grows slowly with flight time. Let s = maxt*0.15; if s > 1 it
			// becomes ln(s)+1 twice. For maxt=100: 15, then 3.708, then 2.31, which gives a
			// position spread of about 347 and a velocity spread of about 1.11.
			float num3 = bullet.maxt * 0.15f;
			if (num3 > 1f)
			{
				num3 = Mathf.Log(num3) + 1f;
				num3 = Mathf.Log(num3) + 1f;
			}
			bullet.uEnd += RandomTable.SphericNormal(ref randSeed, num3 * 150f);
			bullet.uEndVel += (Vector3)RandomTable.SphericNormal(ref randSeed, (double)num3 * 0.48);
			bulletPool[num] = bullet;
			bulletPool[num].id = num;
			// state holds the target orbit id. GameTick lands the bullet as a sail on that orbit
			// when state is positive.
			bulletPool[num].state = orbitId;
			return num;
		}
	}

	public void RemoveBullet(int id)
	{
		lock (this)
		{
			// Slot 0 is never live, and the id test also lets a repeated call for a slot with id 0
			// do nothing.
			if (bulletPool[id].id != 0)
			{
				bulletPool[id].SetEmpty();
				bulletRecycle[bulletRecycleCursor++] = id;
			}
		}
	}

	/// <summary>
	/// Copies min(old, new) orbits and re-initialises placeholder slot 0. Activate30thOrbit then
	/// calls back here with 32 whenever capacity is below 32. Orbit arrays are therefore always at
	/// least 32 long after this returns, which is what lets slot 30 be indexed directly.
	/// </summary>
	private void SetOrbitCapacity(int newOrbitCapacity)
	{
		SailOrbit[] array = orbits;
		orbits = new SailOrbit[newOrbitCapacity];
		if (array != null)
		{
			Array.Copy(array, orbits, (newOrbitCapacity > orbitCapacity) ? orbitCapacity : newOrbitCapacity);
		}
		orbitCapacity = newOrbitCapacity;
		if (orbitCapacity > 0)
		{
			orbits[0].id = 0;
			orbits[0].radius = 0f;
			orbits[0].rotation = Quaternion.identity;
			orbits[0].up = Vector3.up;
			orbits[0].enabled = false;
		}
		Activate30thOrbit();
	}

	/// <summary>
	/// Resets orbit 30's geometry and enables it, but keeps its sail count, so it can be called on
	/// a slot that already holds sails.
	/// </summary>
	public void Activate30thOrbit()
	{
		if (orbitCapacity < 32)
		{
			SetOrbitCapacity(32);
		}
		orbits[30].id = 30;
		orbits[30].radius = 1f;
		orbits[30].rotation = Quaternion.identity;
		orbits[30].up = Vector3.up;
		orbits[30].enabled = true;
	}

	/// <summary>
	/// Reuses the first dead slot below orbitCursor, or else appends at orbitCursor, growing
	/// capacity first (32 the first time, then doubling). Returns -1, storing nothing, when the
	/// chosen id would exceed 20. The radius is not passed through QuerySwarmRadius here.
	/// </summary>
	public int NewOrbit(float radius, Quaternion rotation)
	{
		SailOrbit item = default(SailOrbit);
		item.radius = radius;
		item.rotation = rotation;
		item.up = rotation * Vector3.up;
		item.enabled = true;
		if (orbitCapacity <= orbitCursor)
		{
			if (orbitCapacity == 0)
			{
				SetOrbitCapacity(32);
			}
			else
			{
				SetOrbitCapacity(orbitCapacity * 2);
			}
		}
		int num = orbitCursor;
		for (int i = 1; i < orbitCursor; i++)
		{
			if (orbits[i].id == 0)
			{
				num = i;
				break;
			}
		}
		if (num > 20)
		{
			return -1;
		}
		item.id = num;
		orbits[num] = item;
		if (num == orbitCursor)
		{
			orbitCursor++;
		}
		return item.id;
	}

	/// <summary>
	/// Writes the slot directly, with the sail count reset to 0 and no check of capacity or
	/// orbitCursor. orbitCursor does not move, and CalibrateOrbitCursor recomputes it from the slot
	/// ids.
	/// </summary>
	public void NewOrbitAtIndex(int orbitId, float radius, Quaternion rotation)
	{
		dysonSphere.QuerySwarmRadius(ref radius);
		SailOrbit sailOrbit = default(SailOrbit);
		sailOrbit.id = orbitId;
		sailOrbit.radius = radius;
		sailOrbit.rotation = rotation;
		sailOrbit.up = rotation * Vector3.up;
		sailOrbit.enabled = true;
		orbits[orbitId] = sailOrbit;
	}

	public void EditOrbit(int orbitId, float radius, Quaternion rotation)
	{
		if (OrbitExist(orbitId))
		{
			dysonSphere.QuerySwarmRadius(ref radius);
			orbits[orbitId].radius = radius;
			orbits[orbitId].rotation = rotation;
			orbits[orbitId].up = rotation * Vector3.up;
		}
	}

	/// <summary>
	/// Applies a described orbit state. A non-empty state edits and sets the enable flag on an
	/// existing orbit, or creates the orbit only if enabled. An empty state disables an orbit that
	/// still has sails and removes it otherwise.
	/// </summary>
	public void OverrideOrbit(int orbitId, float radius, Quaternion rotation, bool enabled, bool empty)
	{
		if (!empty)
		{
			if (OrbitExist(orbitId))
			{
				EditOrbit(orbitId, radius, rotation);
				SetOrbitEnable(orbitId, enabled);
			}
			else if (enabled)
			{
				NewOrbitAtIndex(orbitId, radius, rotation);
			}
		}
		else if (SailCountOnOrbit(orbitId) > 0)
		{
			dysonSphere.swarm.SetOrbitEnable(orbitId, enabled: false);
		}
		else
		{
			dysonSphere.swarm.RemoveOrbit(orbitId);
		}
	}

	/// <summary>
	/// Leaves orbitCursor one past the last slot, scanning upward, whose id is neither 0 nor 30.
	/// With live ids 1 and 3 it becomes 4. If no such slot exists, orbitCursor is left unchanged.
	/// </summary>
	public void CalibrateOrbitCursor()
	{
		for (int i = 0; i < orbits.Length; i++)
		{
			if (orbits[i].id != 0 && orbits[i].id != 30)
			{
				orbitCursor = orbits[i].id + 1;
			}
		}
	}

	public void SetOrbitColor(int orbitId, Vector4 hsva)
	{
		if (orbitId <= orbitCapacity && orbitId >= 0)
		{
			orbitColorsHSVA[orbitId] = hsva;
			SetOrbitColorBuffer();
		}
	}

	public void SetOrbitColorBuffer()
	{
		sailOrbitColorsBuffer.SetData(orbitColorsHSVA);
	}

	/// <summary>
	/// Clears only the orbit slot; sails still tagged with this id stay in the buffers. GameTick
	/// calls this for disabled orbits that have no sails left.
	/// </summary>
	public void RemoveOrbit(int orbitId)
	{
		orbits[orbitId].SetEmpty();
	}

	public void Dispatch_UpdatePos()
	{
		if (sailCursor > 0)
		{
			// Rounds the group count up. For example, 1000 sails with 64 threads per group needs
			// (1000+63)/64 = 16 groups.
			computeShader.Dispatch(kernelUpdatePosId, (sailCursor + (int)threadNumUpdatePos - 1) / (int)threadNumUpdatePos, 1, 1);
		}
	}

	public void Dispatch_UpdateVel()
	{
		if (sailCursor > 0)
		{
			computeShader.Dispatch(kernelUpdateVelId, (sailCursor + (int)threadNumUpdateVel - 1) / (int)threadNumUpdateVel, 1, 1);
		}
	}

	public void Dispatch_BlitBuffer()
	{
		if (sailCapacity > 0)
		{
			computeShader.Dispatch(kernelBlitBufferId, (sailCapacity + (int)threadNumBlitBuffer - 1) / (int)threadNumBlitBuffer, 1, 1);
		}
	}

	public void Dispatch_AppendNear()
	{
		// The append counter is reset every call, so CopyCount only sees this frame's near sails.
		nearIdBuffer.SetCounterValue(0u);
		if (sailCursor > 0)
		{
			computeShader.Dispatch(kernelAppendNearId, (sailCursor + (int)threadNumAppendNear - 1) / (int)threadNumAppendNear, 1, 1);
		}
	}

	public void GameTick(long time)
	{
		if (!gameData.gameDesc.isSandboxMode)
		{
			eternal = false;
		}
		// Every 216000 ticks, if there are fewer than 200000 sails, RemoveSailsByOrbit(0) compacts
		// the pool. That drops empty slots and sails tagged with orbit 0 and shrinks the
		// capacities to fit.
		if (time % 216000 == 0L && sailCount < 200000)
		{
			RemoveSailsByOrbit(0);
		}
		// Once both sails and bullets reach zero, the same compaction runs a single time and
		// brings the capacities back down to 512 sails and 128 bullets.
		if (sailCount == 0 && bulletCursor - bulletRecycleCursor - 1 == 0 && !memory_cleared)
		{
			memory_cleared = true;
			RemoveSailsByOrbit(0);
		}
		computeShader.SetFloat(propGravityId, dysonSphere.gravity);
		// Both kernels bind swarmBuffer as source and destination, so they update sails in place.
		// UpdateVel is dispatched before UpdatePos.
		computeShader.SetBuffer(kernelUpdatePosId, propBufferId, swarmBuffer);
		computeShader.SetBuffer(kernelUpdatePosId, propNewBufferId, swarmBuffer);
		computeShader.SetBuffer(kernelUpdatePosId, propInfoBufferId, swarmInfoBuffer);
		computeShader.SetBuffer(kernelUpdatePosId, propNodeBufferId, dysonSphere.nrdBuffer);
		computeShader.SetBuffer(kernelUpdateVelId, propBufferId, swarmBuffer);
		computeShader.SetBuffer(kernelUpdateVelId, propNewBufferId, swarmBuffer);
		computeShader.SetBuffer(kernelUpdateVelId, propInfoBufferId, swarmInfoBuffer);
		computeShader.SetBuffer(kernelUpdateVelId, propNodeBufferId, dysonSphere.nrdBuffer);
		computeShader.SetInt(propGameTickId, (int)(uint)(time & 0xFFFFFFFFu));
		Dispatch_UpdateVel();
		Dispatch_UpdatePos();
		// Pops expired sails from the head until the head is due in the future. Zeroing a popped
		// entry marks it as cleared, which AbsorbSail checks for.
		while (expiryCursor != expiryEnding && time >= expiryOrder[expiryCursor].time)
		{
			RemoveSolarSail(expiryOrder[expiryCursor].index);
			expiryOrder[expiryCursor].time = 0L;
			expiryOrder[expiryCursor].index = 0;
			expiryCursor++;
			if (expiryCursor == sailCapacity)
			{
				expiryCursor = 0;
			}
		}
		// Sails due for absorption are removed. The register is only credited when the node still
		// exists and ConstructCp returns a result.
		while (absorbCursor != absorbEnding && time >= absorbOrder[absorbCursor].time)
		{
			DysonNode dysonNode = dysonSphere.FindNode(absorbOrder[absorbCursor].layer, absorbOrder[absorbCursor].node);
			if (dysonNode != null && dysonNode.ConstructCp() != null)
			{
				dysonSphere.productRegister[11903]++;
			}
			RemoveSolarSail(absorbOrder[absorbCursor].index);
			absorbOrder[absorbCursor].time = 0L;
			absorbOrder[absorbCursor].index = 0;
			absorbOrder[absorbCursor].layer = 0;
			absorbOrder[absorbCursor].node = 0;
			absorbCursor++;
			if (absorbCursor == sailCapacity)
			{
				absorbCursor = 0;
			}
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DysonBullet);
		// Each tick is 1/60 s. The sail life in seconds is turned into ticks, and the +0.1 keeps a
		// product such as 899.9999 from truncating one tick short.
		float num = 0.016666668f;
		int num2 = (int)(GameMain.history.solarSailLife * 60f + 0.1f);
		VectorLF3 modelOffset = gameData.relativePos;
		Quaternion inverseRotation = gameData.relativeRot;
		for (int i = 1; i < bulletCursor; i++)
		{
			if (bulletPool[i].id != i)
			{
				continue;
			}
			bulletPool[i].t += num;
			// On arrival, a bullet whose target is a live orbit spawns one sail at the landing
			// point relative to the star, with jittered velocity. state is then zeroed so this
			// happens once, and the bullet stays drawn until it is 0.7 past maxt before removal.
			if (bulletPool[i].t >= bulletPool[i].maxt)
			{
				if (bulletPool[i].state > 0)
				{
					if (bulletPool[i].state < orbitCursor && orbits[bulletPool[i].state].id == bulletPool[i].state)
					{
						DysonSail ss = default(DysonSail);
						VectorLF3 vectorLF = bulletPool[i].uEnd - starData.uPosition;
						ss.px = (float)vectorLF.x;
						ss.py = (float)vectorLF.y;
						ss.pz = (float)vectorLF.z;
						vectorLF = (VectorLF3)bulletPool[i].uEndVel;
						vectorLF += RandomTable.SphericNormal(ref randSeed, 0.5);
						ss.vx = (float)vectorLF.x;
						ss.vy = (float)vectorLF.y;
						ss.vz = (float)vectorLF.z;
						ss.gs = 1f;
						AddSolarSail(ss, bulletPool[i].state, time + num2);
					}
				}
				else if (bulletPool[i].t > bulletPool[i].maxt + 0.7f)
				{
					RemoveBullet(i);
				}
				bulletPool[i].state = 0;
			}
			// Bullet endpoints are re-projected for the current view: the local frame, the star
			// map around its view target, or the sphere map around the star, with both map views
			// scaled by 0.00025.
			if (DysonSphere.renderPlace == ERenderPlace.Dyson)
			{
				bulletPool[i].rBegin = Maths.QInvRotateLF(inverseRotation, bulletPool[i].uBegin - modelOffset);
				bulletPool[i].rEnd = Maths.QInvRotateLF(inverseRotation, bulletPool[i].uEnd - modelOffset);
			}
			else if (DysonSphere.renderPlace == ERenderPlace.Starmap)
			{
				bulletPool[i].rBegin = (bulletPool[i].uBegin - UIStarmap.viewTargetStatic) * 0.00025;
				bulletPool[i].rEnd = (bulletPool[i].uEnd - UIStarmap.viewTargetStatic) * 0.00025;
			}
			else if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
			{
				bulletPool[i].rBegin = (bulletPool[i].uBegin - starData.uPosition) * 0.00025;
				bulletPool[i].rEnd = (bulletPool[i].uEnd - starData.uPosition) * 0.00025;
			}
		}
		if (GameMain.sandboxToolsEnabled && gameData.history.HasFeatureKey(1100002))
		{
			AutoConstruct(time, num2);
		}
		// Disabled orbits with no sails left are pruned on every tick.
		for (int j = 1; j < orbitCursor; j++)
		{
			if (orbits[j].id == j && orbits[j].count == 0 && !orbits[j].enabled)
			{
				RemoveOrbit(j);
			}
		}
		if (bulletBuffer == null)
		{
			bulletBuffer = new ComputeBuffer(bulletCapacity, 112);
		}
		// The bullet GPU buffer follows bulletCapacity, and the whole pool, empty slots included,
		// is uploaded on every tick.
		if (bulletBuffer.count != bulletCapacity)
		{
			bulletBuffer.Release();
			bulletBuffer = new ComputeBuffer(bulletCapacity, 112);
		}
		bulletBuffer.SetData(bulletPool);
		PerformanceMonitor.EndSample(ECpuWorkEntry.DysonBullet);
	}

	/// <summary>
	/// Adds one sail per tick to each live, enabled orbit holding fewer than 65536 sails. The
	/// position is a random point on the orbit circle (the orbit normal crossed with a random
	/// direction, scaled to the radius) plus a jitter of about 200. The velocity is tangential with
	/// speed sqrt(gravity/radius), plus two random terms.
	/// </summary>
	private void AutoConstruct(long time, int life)
	{
		for (int i = 1; i < orbitCursor; i++)
		{
			if (orbits[i].id == i && orbits[i].count < 65536 && orbits[i].enabled)
			{
				DysonSail ss = default(DysonSail);
				VectorLF3 vectorLF = VectorLF3.Cross((VectorLF3)orbits[i].up, RandomTable.SphericNormal(ref autoConstructSeed, 1.0)).normalized * (double)orbits[i].radius;
				vectorLF += RandomTable.SphericNormal(ref randSeed, 200.0);
				ss.px = (float)vectorLF.x;
				ss.py = (float)vectorLF.y;
				ss.pz = (float)vectorLF.z;
				vectorLF = VectorLF3.Cross(vectorLF, (VectorLF3)orbits[i].up).normalized * Math.Sqrt((double)(dysonSphere.gravity / orbits[i].radius));
				vectorLF += RandomTable.SphericNormal(ref randSeed, 0.6000000238418579);
				vectorLF += RandomTable.SphericNormal(ref randSeed, 0.5);
				ss.vx = (float)vectorLF.x;
				ss.vy = (float)vectorLF.y;
				ss.vz = (float)vectorLF.z;
				ss.gs = 1f;
				AddSolarSail(ss, i, time + life);
			}
		}
	}

	/// <summary>
	/// Takes the most recently queued sail from the expiry tail, not the oldest, and schedules it
	/// for absorption at gameTick + 14400. Returns false when the expiry queue is empty. Example:
	/// with expiryEnding 0 and capacity 512, the tail entry is at 511.
	/// </summary>
	public bool AbsorbSail(DysonNode node, long gameTick)
	{
		if (expiryCursor == expiryEnding)
		{
			return false;
		}
		expiryEnding--;
		if (expiryEnding < 0)
		{
			expiryEnding += sailCapacity;
		}
		int num = expiryEnding;
		int index = expiryOrder[num].index;
		// A zero time marks an entry as already cleared, which should not happen for a live tail
		// entry.
		if (expiryOrder[num].time == 0L)
		{
			Assert.CannotBeReached();
			return false;
		}
		expiryOrder[num].time = 0L;
		expiryOrder[num].index = 0;
		int num2 = absorbEnding++;
		if (absorbEnding == sailCapacity)
		{
			absorbEnding = 0;
		}
		Assert.True(absorbEnding != absorbCursor);
		absorbOrder[num2].time = gameTick + 14400;
		absorbOrder[num2].index = index;
		absorbOrder[num2].layer = node.layerId;
		absorbOrder[num2].node = node.id;
		// The sail's GPU info is pointed at the node's render id, and kill gets the absorption
		// tick, so the GPU can tell the sail is being absorbed by that node.
		sailInfos[index].node = (uint)node.rid;
		sailInfos[index].kill = (uint)(absorbOrder[num2].time & 0xFFFFFFFFu);
		sailInfos[index].posr = Vector3.zero;
		swarmInfoBuffer.SetData(sailInfos, index, index, 1);
		return true;
	}

	/// <summary>
	/// Detaches absorb entries that target the removed node. Their layer and node are zeroed, so
	/// GameTick finds no node, and the sail info gets node value 100000. The sails are still
	/// removed when due. The live range is scanned in one piece, or in two when it wraps past the
	/// end.
	/// </summary>
	public void OnNodeRemove(int layerId, int nodeId)
	{
		if (absorbCursor < absorbEnding)
		{
			for (int i = absorbCursor; i < absorbEnding; i++)
			{
				if (absorbOrder[i].node == nodeId && absorbOrder[i].layer == layerId)
				{
					int index = absorbOrder[i].index;
					absorbOrder[i].layer = 0;
					absorbOrder[i].node = 0;
					sailInfos[index].node = 100000u;
					swarmInfoBuffer.SetData(sailInfos, index, index, 1);
				}
			}
		}
		else
		{
			// Equal cursors mean an empty queue, so there is nothing to scan.
			if (absorbCursor <= absorbEnding)
			{
				return;
			}
			for (int j = absorbCursor; j < sailCapacity; j++)
			{
				if (absorbOrder[j].node == nodeId && absorbOrder[j].layer == layerId)
				{
					int index2 = absorbOrder[j].index;
					absorbOrder[j].layer = 0;
					absorbOrder[j].node = 0;
					sailInfos[index2].node = 100000u;
					swarmInfoBuffer.SetData(sailInfos, index2, index2, 1);
				}
			}
			for (int k = 0; k < absorbEnding; k++)
			{
				if (absorbOrder[k].node == nodeId && absorbOrder[k].layer == layerId)
				{
					int index3 = absorbOrder[k].index;
					absorbOrder[k].layer = 0;
					absorbOrder[k].node = 0;
					sailInfos[index3].node = 100000u;
					swarmInfoBuffer.SetData(sailInfos, index3, index3, 1);
				}
			}
		}
	}

	/// <summary>
	/// Compacts live bullets to slots 1..n in order, renumbering their ids, so ids held elsewhere
	/// go stale. Capacity becomes 128 times the smallest power of two not below bulletCursor. For
	/// example, 300 live bullets give bulletCursor 301, so capacity goes 128, 256, 512.
	/// </summary>
	public void ArrangeBullet()
	{
		int num = 128;
		// When every handed-out slot is on the recycle stack, the pool is simply reset to empty at
		// capacity 128.
		if (bulletRecycleCursor == bulletCursor - 1)
		{
			bulletCursor = 1;
			bulletRecycleCursor = 0;
			if (bulletCapacity != num)
			{
				SetBulletCapacity(num);
			}
			return;
		}
		int num2 = 1;
		for (int i = 1; i < bulletCursor; i++)
		{
			if (bulletPool[i].id == i)
			{
				if (i > num2)
				{
					bulletPool[num2] = bulletPool[i];
					bulletPool[num2].id = num2;
				}
				num2++;
			}
		}
		bulletCursor = num2;
		bulletRecycleCursor = 0;
		int num3 = num;
		while (num3 < num2 && num3 < 1073741822)
		{
			num3 *= 2;
		}
		if (bulletCapacity != num3)
		{
			SetBulletCapacity(num3);
		}
		Array.Clear(bulletPool, bulletCursor, bulletCapacity - bulletCursor);
		Array.Clear(bulletRecycle, 0, bulletCapacity);
	}

	/// <summary>
	/// Sandbox only. It sets eternal and rewrites every queued expiry to long.MaxValue, so GameTick
	/// never pops the head again.
	/// </summary>
	public void SetAllSailsEternal()
	{
		if (gameData.gameDesc.isSandboxMode)
		{
			eternal = true;
			for (int i = expiryCursor; i != expiryEnding; i++)
			{
				// At the wrap, i is reset to 0. When expiryEnding is 0 the loop would not re-check
				// its condition before writing, so the break stops it there.
				if (i == sailCapacity)
				{
					i = 0;
					if (expiryEnding == 0)
					{
						break;
					}
				}
				expiryOrder[i].time = long.MaxValue;
			}
		}
	}

	/// <summary>
	/// Compacts the sail pool, keeping occupied slots whose orbit differs from orbitId; a negative
	/// orbitId drops every sail and bullet. An id at or past orbitCursor (other than 30), or a dead
	/// one, becomes 0, which only drops orbit-0 sails and empty slots.
	/// </summary>
	public void RemoveSailsByOrbit(int orbitId)
	{
		if (orbitId == 30)
		{
			Activate30thOrbit();
		}
		if (orbitId >= orbitCursor && orbitId != 30)
		{
			orbitId = 0;
		}
		if (orbitId > 0 && orbits[orbitId].id != orbitId)
		{
			orbitId = 0;
		}
		bool flag = orbitId < 0;
		int[] array = new int[sailCapacity];
		if (sailPoolForSave == null || sailPoolForSave.Length != sailCapacity)
		{
			sailPoolForSave = new DysonSail[sailCapacity];
		}
		if (tmpSolarSail != null && tmpSolarSail.Length != 0)
		{
			tmpSolarSail[0].SetEmpty();
		}
		swarmBuffer.GetData(sailPoolForSave, 0, 0, sailCursor);
		swarmInfoBuffer.GetData(sailInfos, 0, 0, sailCursor);
		int num = 0;
		for (int i = 0; i < sailCursor; i++)
		{
			// A slot counts as occupied when st is positive. array maps each old slot to its new
			// slot, or to -1 when the sail is dropped.
			if (!flag && sailPoolForSave[i].st > 0f && sailInfos[i].orbit != orbitId)
			{
				if (i > num)
				{
					sailPoolForSave[num] = sailPoolForSave[i];
					sailInfos[num] = sailInfos[i];
				}
				array[i] = num;
				num++;
			}
			else
			{
				array[i] = -1;
			}
		}
		sailCursor = num;
		Array.Clear(sailPoolForSave, sailCursor, sailCapacity - sailCursor);
		int num2 = 512;
		// The new capacity is the smallest 512*2^k strictly greater than the live count, so at
		// least one slot stays free as AddSolarSail requires. 700 sails give 1024, and 1024 sails
		// give 2048.
		while (num2 <= sailCursor)
		{
			num2 *= 2;
			if (num2 <= 0)
			{
				throw new Exception("new capacity overflow");
			}
		}
		sailRecycle = new int[num2];
		sailRecycleCursor = 0;
		DysonSailInfo[] array2 = sailInfos;
		sailInfos = new DysonSailInfo[num2];
		Array.Copy(array2, sailInfos, sailCursor);
		ExpiryOrder[] array3 = expiryOrder;
		expiryOrder = new ExpiryOrder[num2];
		int num3 = 0;
		// Expiry entries are remapped through array. Entries for dropped sails are discarded and
		// the rest are packed from 0 in their old order.
		for (int j = expiryCursor; j != expiryEnding; j++)
		{
			if (j == sailCapacity)
			{
				j = 0;
				if (expiryEnding == 0)
				{
					break;
				}
			}
			if (array3[j].index >= 0 && array3[j].index < sailCapacity)
			{
				array3[j].index = array[array3[j].index];
				if (array3[j].index >= 0)
				{
					expiryOrder[num3] = array3[j];
					num3++;
				}
			}
			else
			{
				UnityEngine.Debug.LogWarning("整理 expiryOrder 异常");
			}
		}
		expiryCursor = 0;
		expiryEnding = num3;
		AbsorbOrder[] array4 = absorbOrder;
		absorbOrder = new AbsorbOrder[num2];
		num3 = 0;
		for (int k = absorbCursor; k != absorbEnding; k++)
		{
			if (k == sailCapacity)
			{
				k = 0;
				if (absorbEnding == 0)
				{
					break;
				}
			}
			if (array4[k].index >= 0 && array4[k].index < sailCapacity)
			{
				array4[k].index = array[array4[k].index];
			}
			else
			{
				UnityEngine.Debug.LogWarning("整理 absorbOrder 异常");
			}
			// A surviving absorb entry is kept. For a dropped sail, the target node's pending
			// construction is cancelled instead.
			if (array4[k].index >= 0 && array4[k].index < sailCursor)
			{
				absorbOrder[num3] = array4[k];
				num3++;
				continue;
			}
			DysonNode dysonNode = dysonSphere.FindNode(array4[k].layer, array4[k].node);
			if (dysonNode != null)
			{
				dysonNode.CancelOrderConstructCp();
			}
		}
		absorbCursor = 0;
		absorbEnding = num3;
		if (swarmBuffer != null)
		{
			swarmBuffer.Release();
		}
		if (swarmBuffer != null)
		{
			swarmInfoBuffer.Release();
		}
		if (nearIdBuffer != null)
		{
			nearIdBuffer.Release();
		}
		// The GPU buffers are rebuilt at the new size and refilled from the compacted CPU copies.
		swarmBuffer = new ComputeBuffer(num2, 32);
		swarmInfoBuffer = new ComputeBuffer(num2, 24);
		nearIdBuffer = new ComputeBuffer(num2, 4, ComputeBufferType.Append);
		swarmBuffer.SetData(sailPoolForSave, 0, 0, sailCursor);
		swarmInfoBuffer.SetData(sailInfos, 0, 0, sailCursor);
		sailPoolForSave = null;
		array = null;
		sailCapacity = num2;
		// Only the emptied orbit's count is reset, or every count when all sails were dropped.
		// Other orbits keep their sails and counts.
		if (orbitId > 0)
		{
			orbits[orbitId].count = 0;
		}
		else if (flag)
		{
			for (int l = 0; l < orbitCapacity; l++)
			{
				orbits[l].count = 0;
			}
		}
		num = 1;
		for (int m = 1; m < bulletCursor; m++)
		{
			// Bullets whose state equals orbitId are dropped as well. With orbitId 0 that includes
			// every bullet that has already landed or has no target.
			if (!flag && bulletPool[m].id == m && bulletPool[m].state != orbitId)
			{
				if (m > num)
				{
					bulletPool[num] = bulletPool[m];
					bulletPool[num].id = num;
				}
				num++;
			}
		}
		bulletCursor = num;
		int num4 = 128;
		while (num4 <= bulletCursor)
		{
			num4 *= 2;
			if (num4 <= 0)
			{
				throw new Exception("new bullet capacity overflow");
			}
		}
		SailBullet[] array5 = bulletPool;
		bulletPool = new SailBullet[num4];
		bulletRecycle = new int[num4];
		bulletRecycleCursor = 0;
		Array.Copy(array5, bulletPool, bulletCursor);
		bulletCapacity = num4;
		if (bulletBuffer != null)
		{
			bulletBuffer.Release();
		}
		bulletBuffer = new ComputeBuffer(bulletCapacity, 112);
		bulletBuffer.SetData(bulletPool);
		if (flag)
		{
			eternal = false;
		}
	}

	/// <summary>
	/// Draws the sails near the camera as instanced meshes. The sun position is taken relative to
	/// the player, rotated into the local planet's frame when there is one. AppendNear collects the
	/// sails within 2500 of the camera, and CopyCount writes their number into the instance count
	/// of argBuffer. Without a camera, star or game data, nothing is drawn and the near parameters
	/// are zeroed.
	/// </summary>
	public void DrawModel(ERenderPlace place, int editorMask, int gameMask)
	{
		if (Configs.builtin.solarSailMesh == null)
		{
			return;
		}
		uint num = (uint)(GameMain.gameTick & 0xFFFFFFFFu);
		if (starData != null && gameData != null && Camera.main != null)
		{
			Vector3 v = Vector3.zero;
			Vector4 one = new Vector4(0f, 0f, 0f, 1f);
			Vector3 zero = Vector3.zero;
			PlanetData localPlanet = gameData.localPlanet;
			Player mainPlayer = gameData.mainPlayer;
			VectorLF3 vectorLF = starData.uPosition;
			if (localPlanet != null)
			{
				vectorLF -= mainPlayer.uPosition;
				vectorLF = Maths.QInvRotateLF(localPlanet.runtimeRotation, vectorLF);
				vectorLF += (VectorLF3)mainPlayer.position;
			}
			else
			{
				vectorLF -= mainPlayer.uPosition;
			}
			v = vectorLF;
			if (DysonSphere.renderPlace == ERenderPlace.Starmap)
			{
				zero = (Vector3)((starData.uPosition - UIStarmap.viewTargetStatic) * 0.00025);
			}
			if (localPlanet != null)
			{
				one = new Vector4(localPlanet.runtimeRotation.x, localPlanet.runtimeRotation.y, localPlanet.runtimeRotation.z, localPlanet.runtimeRotation.w);
			}
			computeShader.SetBuffer(kernelAppendNearId, propBufferId, swarmBuffer);
			computeShader.SetBuffer(kernelAppendNearId, propInfoBufferId, swarmInfoBuffer);
			computeShader.SetBuffer(kernelAppendNearId, propNearBufferId, nearIdBuffer);
			computeShader.SetInt(propNearCursorId, sailCursor);
			VectorLF3 vectorLF2 = starData.uPosition;
			// Camera position relative to the star, the frame the sail positions in swarmBuffer
			// use.
			Vector3 v2 = mainPlayer.uPosition + (VectorLF3)Camera.main.transform.position - vectorLF2;
			computeShader.SetVector(propCameraPosId, v2);
			computeShader.SetFloat(propNearThrshId, 2500f);
			Dispatch_AppendNear();
			ComputeBuffer.CopyCount(nearIdBuffer, argBuffer, 4);
			SetOrbitColorBuffer();
			Material material = sailNearMaterial;
			material.SetBuffer("_NearIdBuffer", nearIdBuffer);
			material.SetBuffer("_SwarmBuffer", swarmBuffer);
			material.SetBuffer("_SwarmInfoBuffer", swarmInfoBuffer);
			material.SetBuffer("_NodeBuffer", dysonSphere.nrdBuffer);
			material.SetBuffer("_OrbitColor", sailOrbitColorsBuffer);
			material.SetVector("_SunPosition", v);
			material.SetVector("_SunPosition_Map", zero);
			material.SetVector("_LocalRot", one);
			material.SetInt("_GameTick", (int)num);
			material.SetInt("_Global_DS_RenderPlace", (int)DysonSphere.renderPlace);
			material.SetInt("_Global_DS_EditorMaskS", editorMask);
			material.SetInt("_Global_DS_GameMaskS", gameMask);
			// The render layer follows the view: 16 by default, 20 on the star map and 21 on the
			// sphere map.
			int layer = 16;
			if (DysonSphere.renderPlace == ERenderPlace.Starmap)
			{
				layer = 20;
			}
			else if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
			{
				layer = 21;
			}
			Graphics.DrawMeshInstancedIndirect(mesh: Configs.builtin.solarSailMesh, submeshIndex: 0, material: material, bounds: new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f)), bufferWithArgs: argBuffer, argsOffset: 0, properties: null, castShadows: ShadowCastingMode.Off, receiveShadows: false, layer: layer);
			GpuAnalysisModel();
		}
		else
		{
			computeShader.SetVector(propCameraPosId, Vector4.zero);
			computeShader.SetFloat(propNearThrshId, 0f);
		}
	}

	public void DrawPost(ERenderPlace place)
	{
		uint num = (uint)(GameMain.gameTick & 0xFFFFFFFFu);
		Vector3 v = Vector3.zero;
		Vector4 one = new Vector4(0f, 0f, 0f, 1f);
		Vector3 zero = Vector3.zero;
		if (starData != null && gameData != null)
		{
			PlanetData localPlanet = gameData.localPlanet;
			Player mainPlayer = gameData.mainPlayer;
			VectorLF3 vectorLF = starData.uPosition;
			if (localPlanet != null)
			{
				vectorLF -= mainPlayer.uPosition;
				vectorLF = Maths.QInvRotateLF(localPlanet.runtimeRotation, vectorLF);
				vectorLF += (VectorLF3)mainPlayer.position;
			}
			else
			{
				vectorLF -= mainPlayer.uPosition;
			}
			v = vectorLF;
			if (DysonSphere.renderPlace == ERenderPlace.Starmap)
			{
				zero = (Vector3)((starData.uPosition - UIStarmap.viewTargetStatic) * 0.00025);
			}
			if (localPlanet != null)
			{
				one = new Vector4(localPlanet.runtimeRotation.x, localPlanet.runtimeRotation.y, localPlanet.runtimeRotation.z, localPlanet.runtimeRotation.w);
			}
		}
		// Point scale = sizeInMat * screen height * 0.4 / tan(fov/2). With size 20, a height of
		// 1080 and a fov of 60: 8640 / 0.577, or about 14964.
		if (Camera.main != null)
		{
			float fieldOfView = Camera.main.fieldOfView;
			float num2 = sizeInMat * (float)Screen.height * 0.4f;
			float @float = 1f / Mathf.Tan(fieldOfView * ((float)Math.PI / 180f) * 0.5f) * num2;
			sailFarMaterial.SetFloat("_DistScalePoint", @float);
		}
		sailFarMaterial.SetInt("_Stride", 65536);
		sailFarMaterial.SetBuffer("_SwarmBuffer", swarmBuffer);
		sailFarMaterial.SetBuffer("_SwarmInfoBuffer", swarmInfoBuffer);
		sailFarMaterial.SetBuffer("_NodeBuffer", dysonSphere.nrdBuffer);
		sailFarMaterial.SetBuffer("_OrbitColor", sailOrbitColorsBuffer);
		sailFarMaterial.SetVector("_SunPosition", v);
		sailFarMaterial.SetVector("_SunPosition_Map", zero);
		sailFarMaterial.SetVector("_LocalRot", one);
		sailFarMaterial.SetInt("_GameTick", (int)num);
		sailFarMaterial.SetPass(0);
		// Up to 262144 sails are drawn as one instance of 12 vertices (three quads) per sail.
		// Beyond that, each instance covers 65536 sails, matching _Stride. For example, 300000
		// sails give 5 instances of 786432 vertices.
		if (sailCursor <= 262144)
		{
			Graphics.DrawProcedural(MeshTopology.Quads, sailCursor * 12, 1);
		}
		else
		{
			Graphics.DrawProcedural(MeshTopology.Quads, 262144 * 3, (sailCursor + 65536 - 1) / 65536);
		}
		bulletMaterial.SetBuffer("_BulletBuffer", bulletBuffer);
		bulletMaterial.SetPass(0);
		// Two quads per bullet slot below bulletCursor, with empty slots included.
		Graphics.DrawProcedural(MeshTopology.Quads, bulletCursor * 8, 1);
		GpuAnalysisPost();
	}

	private void GpuAnalysisModel()
	{
		if (PerformanceMonitor.GpuProfilerOn)
		{
			// Reading args back from the GPU stalls for the draw data, so it only happens when the
			// GPU profiler is on.
			argBuffer.GetData(args);
			int num = (int)args[1];
			int vertexCount = Configs.builtin.solarSailMesh.vertexCount;
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DysonSwarm, num, num * vertexCount);
		}
	}

	private void GpuAnalysisPost()
	{
		if (PerformanceMonitor.GpuProfilerOn)
		{
			int num = 0;
			int size = 0;
			num = sailCursor - sailRecycleCursor;
			size = 12;
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DysonSwarm, num, num * size);
			num = bulletCursor - bulletRecycleCursor - 1;
			size = 8;
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DysonBullet, num, num * size);
		}
	}
}
