using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Gathers the working couriers of every dispenser in one PlanetTransport into one buffer and
/// draws them instanced with the courier item's mesh.
/// </summary>
public class LogisticCourierRenderer
{
	public PlanetTransport transport;

	/// <summary>
	/// Starts at 64 couriers and doubles when needed; it never shrinks.
	/// </summary>
	private CourierData[] couriersArr = new CourierData[64];

	private ComputeBuffer couriersBuffer;

	private ComputeBuffer argBuffer;

	private uint[] argArr = new uint[5];

	private Mesh courierMesh;

	private Material courierMat;

	private int courierCount;

	public LogisticCourierRenderer(PlanetTransport _transport)
	{
		this.transport = _transport;
		PrefabDesc prefabDesc = LDB.items.Select(5003)?.prefabDesc;
		if (prefabDesc != null && prefabDesc.lodMeshes != null && prefabDesc.lodMeshes.Length > 0)
		{
			this.courierMesh = prefabDesc.lodMeshes[0];
			if (prefabDesc.lodMaterials != null && prefabDesc.lodMaterials[0] != null && prefabDesc.lodMaterials[0].Length > 0)
			{
				this.courierMat = Object.Instantiate<Material>(prefabDesc.lodMaterials[0][0]);
			}
		}
		// The stride of 52 must equal the byte size of CourierData, or the shader reads misaligned
		// data.
		this.couriersBuffer = new ComputeBuffer(this.couriersArr.Length, 52, ComputeBufferType.Default);
		// Holds five 4-byte values: index count, instance count, index start, base vertex and
		// start instance.
		this.argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
	}

	public void Destroy()
	{
		this.couriersArr = null;
		this.couriersBuffer?.Release();
		this.couriersBuffer = null;
		this.argBuffer?.Release();
		this.argBuffer = null;
	}

	public void Update()
	{
		this.courierCount = 0;
		// Slot 0 of the pool is never used. A slot whose id differs from its index is free and is
		// skipped.
		for (int i = 1; i < this.transport.dispenserCursor; i++)
		{
			DispenserComponent dispenser = this.transport.dispenserPool[i];
			if (dispenser == null || dispenser.id != i || dispenser.workCourierCount <= 0)
			{
				continue;
			}
			int total = this.courierCount + dispenser.workCourierCount;
			if (total > this.couriersArr.Length)
			{
				int capacity = this.couriersArr.Length;
				// Doubles until everything fits: 64 slots with 150 needed grow to 128, then 256.
				while (capacity < total)
				{
					capacity *= 2;
				}
				CourierData[] old = this.couriersArr;
				this.couriersArr = new CourierData[capacity];
				// Only the couriers gathered so far this frame are worth keeping.
				System.Array.Copy(old, this.couriersArr, this.courierCount);
				// The GPU buffer is remade at the new capacity so that SetData stays within its
				// size.
				this.couriersBuffer.Release();
				this.couriersBuffer = new ComputeBuffer(capacity, 52, ComputeBufferType.Default);
			}
			// Couriers are packed back to back in dispenser order; courierCount is the write
			// offset.
			System.Array.Copy(dispenser.workCourierDatas, 0, this.couriersArr, this.courierCount, dispenser.workCourierCount);
			this.courierCount = total;
		}
		this.couriersBuffer.SetData(this.couriersArr, 0, 0, this.courierCount);
	}

	public void Draw()
	{
		// Without the courier item's mesh or material nothing is drawn, though Update still fills
		// the buffer.
		if (this.courierCount <= 0 || this.courierMesh == null || this.courierMat == null)
		{
			return;
		}
		this.argArr[0] = this.courierMesh.GetIndexCount(0);
		this.argArr[1] = (uint)this.courierCount;
		this.argArr[2] = this.courierMesh.GetIndexStart(0);
		this.argArr[3] = this.courierMesh.GetBaseVertex(0);
		this.argArr[4] = 0U;
		this.argBuffer.SetData(this.argArr);
		this.courierMat.SetBuffer("_CourierBuffer", this.couriersBuffer);
		// The 10000-unit bounds at the origin keep Unity from culling the whole batch.
		Graphics.DrawMeshInstancedIndirect(this.courierMesh, 0, this.courierMat, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 0, null, ShadowCastingMode.On, true, 0);
	}
}
