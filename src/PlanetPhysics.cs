/*
 * Sorts a planet's collider data into 600 chunks, one 10 by 10 grid on each of six cube faces,
 * picked by projecting a position onto its dominant axis. A collider id packs the chunk index
 * above bit 20 and the slot inside that chunk in the low 20 bits, and every accessor splits ids
 * that way. Init builds the chunks before the near-collider and raycast helpers, since
 * RaycastLogic.Init reads planet.physics.colChunks; Free releases all three. A dirty flag set by
 * SetColliderData and object removal is consumed in LateUpdate.
 */
using UnityEngine;

public class PlanetPhysics
{
	public PlanetData planet { get; private set; }

	public PlanetPhysics(PlanetData _planet)
	{
		this.planet = _planet;
		this.colChunks = null;
	}

	public void Init()
	{
		this.colChunks = new ColliderContainer[600];
		for (int i = 0; i < 600; i++)
		{
			this.colChunks[i] = new ColliderContainer();
		}
		this.nearColliderLogic = new NearColliderLogic();
		this.nearColliderLogic.Init(this.planet);
		this.raycastLogic = new RaycastLogic();
		this.raycastLogic.Init(this.planet);
	}

	public void Free()
	{
		for (int i = 0; i < 600; i++)
		{
			this.colChunks[i].Free();
			this.colChunks[i] = null;
		}
		this.colChunks = null;
		if (this.nearColliderLogic != null)
		{
			this.nearColliderLogic.Free();
			this.nearColliderLogic = null;
		}
		if (this.raycastLogic != null)
		{
			this.raycastLogic.Free();
			this.raycastLogic = null;
		}
	}

	/// <summary>
	/// Returns -1 for a position at the origin; otherwise the packed id, e.g. chunk 123 and slot 5
	/// give 123 &lt;&lt; 20 | 5 = 128974853, and chunk 599 still fits in a positive int.
	/// </summary>
	public int AddColliderData(ColliderData cd)
	{
		int chunkIndex = PlanetPhysics.HashPhysBlock(cd.pos);
		if (chunkIndex == -1)
		{
			return -1;
		}
		int localId = this.colChunks[chunkIndex].AddColliderData(cd);
		return chunkIndex << 20 | localId;
	}

	public void RemoveColliderData(int colId)
	{
		int chunkIndex = colId >> 20;
		// 1048575 is 2^20 - 1, keeping only the slot bits.
		colId &= 1048575;
		this.colChunks[chunkIndex].RemoveColliderData(colId);
	}

	/// <summary>
	/// Follows the link field of each entry and removes it, stopping once the link is zero or
	/// negative; the link is read before removal so the chain can still be followed.
	/// </summary>
	public void RemoveLinkedColliderData(int colId)
	{
		while (colId > 0)
		{
			int chunkIndex = colId >> 20;
			colId &= 1048575;
			int link = this.colChunks[chunkIndex].colliderPool[colId].link;
			this.colChunks[chunkIndex].RemoveColliderData(colId);
			colId = link;
		}
	}

	public ColliderData GetColliderData(int colId)
	{
		int chunkIndex = colId >> 20;
		colId &= 1048575;
		return this.colChunks[chunkIndex].colliderPool[colId];
	}

	public ref ColliderData GetColliderDataRef(int colId)
	{
		int chunkIndex = colId >> 20;
		colId &= 1048575;
		return ref this.colChunks[chunkIndex].colliderPool[colId];
	}

	public void SetColliderData(int colId, ColliderData cd)
	{
		int chunkIndex = colId >> 20;
		colId &= 1048575;
		this.colChunks[chunkIndex].colliderPool[colId] = cd;
		// Marks the planet dirty so the next RefreshColliders passes the change to the
		// near-collider logic.
		this.isPlanetPhysicsColliderDirty = true;
	}

	public bool GetColliderData(Collider cc, out ColliderData cd)
	{
		int colId = this.nearColliderLogic.FindColliderId(cc);
		// An id of zero or less means the collider was not found, so cd is defaulted.
		if (colId <= 0)
		{
			cd = default(ColliderData);
			return false;
		}
		int chunkIndex = colId >> 20;
		colId &= 1048575;
		cd = this.colChunks[chunkIndex].colliderPool[colId];
		return true;
	}

	/// <summary>
	/// A zero vector returns minusone. The largest absolute axis (ties go to x, then y) picks face
	/// 0 to 5 for +x, -x, +y, -y, +z, -z, and dividing by it puts the other two components in [-1,
	/// 1]. Each maps to (v + 0.9999) * 5 truncated: -1 gives 0, 0 gives 4, 1 gives 9, so no cell
	/// reaches 10.
	/// </summary>
	public static IntVector3 PhysBlockIPos(Vector3 pos)
	{
		if (pos.x == 0f && pos.y == 0f && pos.z == 0f)
		{
			return IntVector3.minusone;
		}
		float absX = (pos.x > 0f) ? pos.x : (-pos.x);
		float absY = (pos.y > 0f) ? pos.y : (-pos.y);
		float absZ = (pos.z > 0f) ? pos.z : (-pos.z);
		if (absX >= absY && absX >= absZ)
		{
			pos.x /= absX;
			pos.y /= absX;
			pos.z /= absX;
			return new IntVector3((pos.x > 0f) ? 0 : 1, (int)((pos.y + 0.9999f) * 0.5f * 10f), (int)((pos.z + 0.9999f) * 0.5f * 10f));
		}
		if (absY >= absX && absY >= absZ)
		{
			pos.x /= absY;
			pos.y /= absY;
			pos.z /= absY;
			return new IntVector3((pos.y > 0f) ? 2 : 3, (int)((pos.z + 0.9999f) * 0.5f * 10f), (int)((pos.x + 0.9999f) * 0.5f * 10f));
		}
		pos.x /= absZ;
		pos.y /= absZ;
		pos.z /= absZ;
		return new IntVector3((pos.z > 0f) ? 4 : 5, (int)((pos.x + 0.9999f) * 0.5f * 10f), (int)((pos.y + 0.9999f) * 0.5f * 10f));
	}

	/// <summary>
	/// Face times 100 plus two cells, e.g. (2, 4, 9) gives 249, so valid blocks hash to 0 through
	/// 599.
	/// </summary>
	public static int IPosToHash(IntVector3 ipos)
	{
		return ipos.x * 100 + ipos.y * 10 + ipos.z;
	}

	/// <summary>
	/// Same mapping as PhysBlockIPos followed by IPosToHash, inlined; the origin gives -1.
	/// </summary>
	public static int HashPhysBlock(Vector3 pos)
	{
		if (pos.x == 0f && pos.y == 0f && pos.z == 0f)
		{
			return -1;
		}
		float absX = (pos.x > 0f) ? pos.x : (-pos.x);
		float absY = (pos.y > 0f) ? pos.y : (-pos.y);
		float absZ = (pos.z > 0f) ? pos.z : (-pos.z);
		if (absX >= absY && absX >= absZ)
		{
			pos.x /= absX;
			pos.y /= absX;
			pos.z /= absX;
			return ((pos.x > 0f) ? 0 : 1) * 100 + (int)((pos.y + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.z + 0.9999f) * 0.5f * 10f);
		}
		if (absY >= absX && absY >= absZ)
		{
			pos.x /= absY;
			pos.y /= absY;
			pos.z /= absY;
			return ((pos.y > 0f) ? 2 : 3) * 100 + (int)((pos.z + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.x + 0.9999f) * 0.5f * 10f);
		}
		pos.x /= absZ;
		pos.y /= absZ;
		pos.z /= absZ;
		return ((pos.z > 0f) ? 4 : 5) * 100 + (int)((pos.x + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.y + 0.9999f) * 0.5f * 10f);
	}

	public void Update()
	{
		this.nearColliderLogic.Update();
	}

	public void GameTick()
	{
		this.nearColliderLogic.GameTick();
		this.raycastLogic.GameTick();
	}

	public void LateUpdate()
	{
		this.RefreshColliders();
	}

	/// <summary>
	/// The flag is cleared even when this planet is not the local one, so such a change is neither
	/// refreshed by this call nor kept pending.
	/// </summary>
	public void RefreshColliders()
	{
		if (!this.isPlanetPhysicsColliderDirty)
		{
			return;
		}
		if (GameMain.localPlanet == this.planet)
		{
			this.nearColliderLogic.RefreshCollidersOnArrayChange();
		}
		this.isPlanetPhysicsColliderDirty = false;
	}

	public void SetPlanetPhysicsColliderDirty()
	{
		this.isPlanetPhysicsColliderDirty = true;
	}

	public void UpdateCollidersForCursor()
	{
		this.nearColliderLogic.UpdateCursorNear();
	}

	public void NotifyObjectRemove(EObjectType objType, int objId)
	{
		this.raycastLogic.NotifyObjectRemove(objType, objId);
		this.SetPlanetPhysicsColliderDirty();
	}

	public NearColliderLogic nearColliderLogic;

	public RaycastLogic raycastLogic;

	public ColliderContainer[] colChunks;

	public const int kColBlockPerAxis = 10;

	public const int kColBlockPerFace = 100;

	/// <summary>
	/// Six faces of kColBlockPerFace chunks each; Init and Free use the literal 600.
	/// </summary>
	public const int kColBlockCount = 600;

	public bool isPlanetPhysicsColliderDirty;
}
