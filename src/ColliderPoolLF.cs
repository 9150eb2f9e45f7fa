/*
 * Keeps reusable colliders for space, with one stack per shape as in the planet pool plus a fourth
 * stack of mesh colliders. TakeCollider pops or instantiates a collider, places it relative to the
 * pool's own transform and activates it. PutCollider deactivates a collider and pushes it back,
 * doubling an array when it is full. The static methods work through the instance registered in
 * Awake, so Create has to run first.
 */
using System;
using UnityEngine;

public class ColliderPoolLF : MonoBehaviour
{
	private BoxCollider bcPrefab;
	private CapsuleCollider ccPrefab;
	private SphereCollider scPrefab;
	/// <summary>
	/// Used in place of a box for Build usage; its shape comes from the prefab, not from cdata.
	/// </summary>
	private MeshCollider mcPrefab;
	private BoxCollider[] bcPool;
	private CapsuleCollider[] ccPool;
	private SphereCollider[] scPool;
	private MeshCollider[] mcPool;
	private int bcCap;
	private int ccCap;
	private int scCap;
	private int mcCap;
	private int bcCursor;
	private int ccCursor;
	private int scCursor;
	/// <summary>
	/// Count of idle mesh colliders and the index of the next free slot in mcPool.
	/// </summary>
	private int mcCursor;
	public static ColliderPoolLF instance
	{
		get;
		private set;
	}
	public static void Create()
	{
		if (ColliderPoolLF.instance != null)
		{
			Debug.LogWarning("Space collider pool already exist!");
			return;
		}
		GameObject gameObject = new GameObject("Space Collider Pool");
		gameObject.AddComponent<ColliderPoolLF>();
	}
	public static void Destroy()
	{
		if (ColliderPoolLF.instance != null)
		{
			UnityEngine.Object.Destroy(ColliderPoolLF.instance.gameObject);
		}
	}
	/// <summary>
	/// All four stacks start empty with 128 slots, so the first takes instantiate the space
	/// prefabs.
	/// </summary>
	private void Awake()
	{
		ColliderPoolLF.instance = this;
		this.SetBCapacity(128);
		this.SetCCapacity(128);
		this.SetSCapacity(128);
		this.SetMCapacity(128);
		this.bcPrefab = Configs.builtin.spaceBoxColliderPrefab;
		this.ccPrefab = Configs.builtin.spaceCapsuleColliderPrefab;
		this.scPrefab = Configs.builtin.spaceSphereColliderPrefab;
		this.mcPrefab = Configs.builtin.spaceMeshColliderPrefab;
	}
	private void OnDestroy()
	{
		ColliderPoolLF.instance = null;
		this.bcPool = null;
		this.ccPool = null;
		this.scPool = null;
		this.mcPool = null;
	}
	private void SetBCapacity(int newCapacity)
	{
		BoxCollider[] array = this.bcPool;
		this.bcPool = new BoxCollider[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.bcPool, (newCapacity > this.bcCap) ? this.bcCap : newCapacity);
		}
		this.bcCap = newCapacity;
	}
	private void SetCCapacity(int newCapacity)
	{
		CapsuleCollider[] array = this.ccPool;
		this.ccPool = new CapsuleCollider[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.ccPool, (newCapacity > this.ccCap) ? this.ccCap : newCapacity);
		}
		this.ccCap = newCapacity;
	}
	private void SetSCapacity(int newCapacity)
	{
		SphereCollider[] array = this.scPool;
		this.scPool = new SphereCollider[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.scPool, (newCapacity > this.scCap) ? this.scCap : newCapacity);
		}
		this.scCap = newCapacity;
	}
	/// <summary>
	/// Copies the first min(old, new capacity) entries into a new array; the first call from Awake
	/// copies nothing because mcPool is still null.
	/// </summary>
	private void SetMCapacity(int newCapacity)
	{
		MeshCollider[] array = this.mcPool;
		this.mcPool = new MeshCollider[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.mcPool, (newCapacity > this.mcCap) ? this.mcCap : newCapacity);
		}
		this.mcCap = newCapacity;
	}
	/// <summary>
	/// Returns null when there is no pool or the shape is unknown. Unlike the planet pool, the
	/// layer is always 19, and the object type plays no part.
	/// </summary>
	public static Collider TakeCollider(ColliderDataLF cdata)
	{
		if (ColliderPoolLF.instance == null)
		{
			return null;
		}
		if (cdata.shape == EColliderShape.Box)
		{
			// A Build box becomes a solid mesh collider, with ext unused and no size set; every
			// other collider below is a trigger.
			if (cdata.usage == EColliderUsage.Build)
			{
				MeshCollider meshCollider = null;
				if (ColliderPoolLF.instance.mcCursor > 0)
				{
					MeshCollider[] array = ColliderPoolLF.instance.mcPool;
					ColliderPoolLF instance = ColliderPoolLF.instance;
					int num = instance.mcCursor - 1;
					instance.mcCursor = num;
					meshCollider = array[num];
				}
				else
				{
					meshCollider = GameObject.Instantiate<MeshCollider>(ColliderPoolLF.instance.mcPrefab);
					meshCollider.transform.SetParent(ColliderPoolLF.instance.transform, false);
				}
				meshCollider.isTrigger = false;
				meshCollider.gameObject.layer = 19;
				// Position and rotation are local to the pool's transform, which is the parent of
				// every instantiated collider; pos is converted with an explicit Vector3 cast.
				meshCollider.transform.localPosition = (Vector3)cdata.pos;
				meshCollider.transform.localRotation = cdata.q;
				meshCollider.gameObject.SetActive(true);
				return meshCollider;
			}
			BoxCollider boxCollider = null;
			if (ColliderPoolLF.instance.bcCursor > 0)
			{
				BoxCollider[] array2 = ColliderPoolLF.instance.bcPool;
				ColliderPoolLF instance2 = ColliderPoolLF.instance;
				int num = instance2.bcCursor - 1;
				instance2.bcCursor = num;
				boxCollider = array2[num];
			}
			else
			{
				boxCollider = GameObject.Instantiate<BoxCollider>(ColliderPoolLF.instance.bcPrefab);
				boxCollider.transform.SetParent(ColliderPoolLF.instance.transform, false);
			}
			boxCollider.isTrigger = true;
			boxCollider.gameObject.layer = 19;
			boxCollider.transform.localPosition = (Vector3)cdata.pos;
			boxCollider.transform.localRotation = cdata.q;
			// ext holds half extents: ext (0.5, 1, 2) gives size (1, 2, 4).
			boxCollider.size = cdata.ext * 2f;
			boxCollider.gameObject.SetActive(true);
			return boxCollider;
		}
		else if (cdata.shape == EColliderShape.Capsule)
		{
			CapsuleCollider capsuleCollider = null;
			if (ColliderPoolLF.instance.ccCursor > 0)
			{
				CapsuleCollider[] array3 = ColliderPoolLF.instance.ccPool;
				ColliderPoolLF instance3 = ColliderPoolLF.instance;
				int num = instance3.ccCursor - 1;
				instance3.ccCursor = num;
				capsuleCollider = array3[num];
			}
			else
			{
				capsuleCollider = GameObject.Instantiate<CapsuleCollider>(ColliderPoolLF.instance.ccPrefab);
				capsuleCollider.transform.SetParent(ColliderPoolLF.instance.transform, false);
			}
			float magnitude = cdata.ext.magnitude;
			capsuleCollider.isTrigger = true;
			capsuleCollider.gameObject.layer = 19;
			// The capsule runs along its Y axis, turned to point along ext: radius 1 and an ext of
			// length 3 give height (1 + 3) * 2 = 8, while a zero ext gives height 2, which is a
			// sphere.
			capsuleCollider.direction = 1;
			capsuleCollider.transform.localPosition = (Vector3)cdata.pos;
			if (magnitude > 0f)
			{
				capsuleCollider.transform.up = cdata.ext / magnitude;
				capsuleCollider.height = (cdata.radius + magnitude) * 2f;
			}
			else
			{
				capsuleCollider.height = cdata.radius * 2f;
			}
			capsuleCollider.radius = cdata.radius;
			capsuleCollider.gameObject.SetActive(true);
			return capsuleCollider;
		}
		else
		{
			if (cdata.shape != EColliderShape.Sphere)
			{
				return null;
			}
			SphereCollider sphereCollider = null;
			if (ColliderPoolLF.instance.scCursor > 0)
			{
				SphereCollider[] array4 = ColliderPoolLF.instance.scPool;
				ColliderPoolLF instance4 = ColliderPoolLF.instance;
				int num = instance4.scCursor - 1;
				instance4.scCursor = num;
				sphereCollider = array4[num];
			}
			else
			{
				sphereCollider = GameObject.Instantiate<SphereCollider>(ColliderPoolLF.instance.scPrefab);
				sphereCollider.transform.SetParent(ColliderPoolLF.instance.transform, false);
			}
			sphereCollider.isTrigger = true;
			sphereCollider.gameObject.layer = 19;
			sphereCollider.transform.localPosition = (Vector3)cdata.pos;
			sphereCollider.radius = cdata.radius;
			sphereCollider.gameObject.SetActive(true);
			return sphereCollider;
		}
	}
	/// <summary>
	/// Mesh colliders go back to mcPool, which grows like the other stacks: at the 128th put the
	/// cursor meets capacity and the array doubles to 256, so the next put has a free slot. Any
	/// other collider type is destroyed rather than kept.
	/// </summary>
	public static void PutCollider(Collider c)
	{
		if (ColliderPoolLF.instance == null)
		{
			return;
		}
		c.gameObject.SetActive(false);
		if (c is BoxCollider)
		{
			ColliderPoolLF.instance.bcPool[ColliderPoolLF.instance.bcCursor++] = ((c is BoxCollider) ? (c as BoxCollider) : null);
			if (ColliderPoolLF.instance.bcCursor == ColliderPoolLF.instance.bcCap)
			{
				ColliderPoolLF.instance.SetBCapacity(ColliderPoolLF.instance.bcCap * 2);
				return;
			}
		}
		else if (c is CapsuleCollider)
		{
			ColliderPoolLF.instance.ccPool[ColliderPoolLF.instance.ccCursor++] = ((c is CapsuleCollider) ? (c as CapsuleCollider) : null);
			if (ColliderPoolLF.instance.ccCursor == ColliderPoolLF.instance.ccCap)
			{
				ColliderPoolLF.instance.SetCCapacity(ColliderPoolLF.instance.ccCap * 2);
				return;
			}
		}
		else if (c is SphereCollider)
		{
			ColliderPoolLF.instance.scPool[ColliderPoolLF.instance.scCursor++] = ((c is SphereCollider) ? (c as SphereCollider) : null);
			if (ColliderPoolLF.instance.scCursor == ColliderPoolLF.instance.scCap)
			{
				ColliderPoolLF.instance.SetSCapacity(ColliderPoolLF.instance.scCap * 2);
				return;
			}
		}
		else if (c is MeshCollider)
		{
			ColliderPoolLF.instance.mcPool[ColliderPoolLF.instance.mcCursor++] = ((c is MeshCollider) ? (c as MeshCollider) : null);
			if (ColliderPoolLF.instance.mcCursor == ColliderPoolLF.instance.mcCap)
			{
				ColliderPoolLF.instance.SetMCapacity(ColliderPoolLF.instance.mcCap * 2);
				return;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(c.gameObject);
		}
	}
}
