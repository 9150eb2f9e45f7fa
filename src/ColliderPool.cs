/*
 * Keeps reusable box, capsule and sphere colliders for the planet surface, so callers borrow one
 * with TakeCollider and hand it back with PutCollider instead of creating and destroying objects.
 * Each shape has its own array used as a stack. A cursor counts the idle colliders: Take pops from
 * the top or clones the prefab when the stack is empty, and Put pushes onto the top and doubles
 * the array when it fills. Every static method goes through the single instance set in Awake, so
 * Create must run first; until then Take returns null and Put does nothing.
 */
using System;
using UnityEngine;

public class ColliderPool : MonoBehaviour
{
	/// <summary>
	/// Prefabs read from Configs.builtin in Awake and cloned whenever a shape's stack is empty.
	/// </summary>
	private BoxCollider bcPrefab;
	private CapsuleCollider ccPrefab;
	private SphereCollider scPrefab;
	/// <summary>
	/// Stacks of idle, deactivated colliders; entries below the matching cursor are ready to reuse,
	/// and the cursor is both their count and the next free slot.
	/// </summary>
	private BoxCollider[] bcPool;
	private CapsuleCollider[] ccPool;
	private SphereCollider[] scPool;
	private int bcCap;
	private int ccCap;
	private int scCap;
	private int bcCursor;
	private int ccCursor;
	private int scCursor;
	public static ColliderPool instance
	{
		get;
		private set;
	}
	/// <summary>
	/// AddComponent runs Awake at once, which registers the instance, so a second call finds it and
	/// only logs a warning.
	/// </summary>
	public static void Create()
	{
		if (ColliderPool.instance != null)
		{
			Debug.LogWarning("Collider pool already exist!");
			return;
		}
		GameObject gameObject = new GameObject("Planet Collider Pool");
		gameObject.AddComponent<ColliderPool>();
	}
	/// <summary>
	/// Unity destroys the object at the end of the frame, so instance stays non-null until
	/// OnDestroy clears it then.
	/// </summary>
	public static void Destroy()
	{
		if (ColliderPool.instance != null)
		{
			UnityEngine.Object.Destroy(ColliderPool.instance.gameObject);
		}
	}
	/// <summary>
	/// Each stack starts with 128 slots and a cursor of zero, so the first takes of every shape
	/// instantiate from the prefabs.
	/// </summary>
	private void Awake()
	{
		ColliderPool.instance = this;
		this.SetBCapacity(128);
		this.SetCCapacity(128);
		this.SetSCapacity(128);
		this.bcPrefab = Configs.builtin.boxColliderPrefab;
		this.ccPrefab = Configs.builtin.capsuleColliderPrefab;
		this.scPrefab = Configs.builtin.sphereColliderPrefab;
	}
	private void OnDestroy()
	{
		ColliderPool.instance = null;
		this.bcPool = null;
		this.ccPool = null;
		this.scPool = null;
	}
	/// <summary>
	/// Replaces the array and copies the first min(old capacity, new capacity) entries, so growing
	/// 128 to 256 copies 128; on the first call from Awake the old array is null and nothing is
	/// copied.
	/// </summary>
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
	/// Returns an active collider set up from cdata, or null when no pool exists or the shape is
	/// not box, capsule or sphere; the caller keeps it until passing it to PutCollider.
	/// </summary>
	public static Collider TakeCollider(ColliderData cdata)
	{
		if (ColliderPool.instance == null)
		{
			return null;
		}
		if (cdata.shape == EColliderShape.Box)
		{
			BoxCollider boxCollider = null;
			// Pop the most recently returned box; otherwise clone the prefab as a child of the
			// pool without keeping its world position.
			if (ColliderPool.instance.bcCursor > 0)
			{
				BoxCollider[] array = ColliderPool.instance.bcPool;
				ColliderPool instance = ColliderPool.instance;
				int num = instance.bcCursor - 1;
				instance.bcCursor = num;
				boxCollider = array[num];
			}
			else
			{
				boxCollider = GameObject.Instantiate<BoxCollider>(ColliderPool.instance.bcPrefab);
				boxCollider.transform.SetParent(ColliderPool.instance.transform, false);
			}
			// Build and Through usages make a trigger, others a solid collider; Build usage takes
			// layer 17 before the object type is looked at.
			boxCollider.isTrigger = (cdata.usage == EColliderUsage.Build || cdata.usage == EColliderUsage.Through);
			if (cdata.usage == EColliderUsage.Build)
			{
				boxCollider.gameObject.layer = 17;
			}
			else if (cdata.objType == EObjectType.None)
			{
				boxCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Craft)
			{
				boxCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Vegetable)
			{
				boxCollider.gameObject.layer = 10;
			}
			else if (cdata.objType == EObjectType.Vein)
			{
				boxCollider.gameObject.layer = 11;
			}
			else if (cdata.objType == EObjectType.Enemy)
			{
				boxCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Prebuild)
			{
				boxCollider.gameObject.layer = 1;
			}
			else
			{
				boxCollider.gameObject.layer = 0;
			}
			boxCollider.transform.position = cdata.pos;
			boxCollider.transform.rotation = cdata.q;
			// ext holds half extents, so ext (1, 2, 3) gives size (2, 4, 6).
			boxCollider.size = cdata.ext * 2f;
			boxCollider.gameObject.SetActive(true);
			return boxCollider;
		}
		else if (cdata.shape == EColliderShape.Capsule)
		{
			CapsuleCollider capsuleCollider = null;
			if (ColliderPool.instance.ccCursor > 0)
			{
				CapsuleCollider[] array2 = ColliderPool.instance.ccPool;
				ColliderPool instance2 = ColliderPool.instance;
				int num = instance2.ccCursor - 1;
				instance2.ccCursor = num;
				capsuleCollider = array2[num];
			}
			else
			{
				capsuleCollider = GameObject.Instantiate<CapsuleCollider>(ColliderPool.instance.ccPrefab);
				capsuleCollider.transform.SetParent(ColliderPool.instance.transform, false);
			}
			float magnitude = cdata.ext.magnitude;
			capsuleCollider.isTrigger = (cdata.usage == EColliderUsage.Build || cdata.usage == EColliderUsage.Through);
			if (cdata.usage == EColliderUsage.Build)
			{
				capsuleCollider.gameObject.layer = 17;
			}
			else if (cdata.objType == EObjectType.None)
			{
				capsuleCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Craft)
			{
				capsuleCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Vegetable)
			{
				capsuleCollider.gameObject.layer = 10;
			}
			else if (cdata.objType == EObjectType.Vein)
			{
				capsuleCollider.gameObject.layer = 11;
			}
			else if (cdata.objType == EObjectType.Enemy)
			{
				capsuleCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Prebuild)
			{
				capsuleCollider.gameObject.layer = 1;
			}
			else
			{
				capsuleCollider.gameObject.layer = 0;
			}
			// Enemies and ruins may overwrite the layer picked above, looking up cdata.objId in
			// the local planet's factory: an enemy with a nonzero dfGBaseId gets layer 4 when its
			// builder's sp is 0 and 12 otherwise, and a ruin with a nonzero id and modelIndex 406
			// gets layer 4. Without a local planet or factory the earlier layer stays.
			if (cdata.objType == EObjectType.Enemy)
			{
				PlanetData localPlanet = GameMain.data.localPlanet;
				if (localPlanet != null && localPlanet.factory != null)
				{
					EnemyData[] enemyPool = localPlanet.factory.enemyPool;
					if (enemyPool[cdata.objId].dfGBaseId != 0)
					{
						if (localPlanet.factory.enemySystem.builders.buffer[enemyPool[cdata.objId].builderId].sp == 0)
						{
							capsuleCollider.gameObject.layer = 4;
						}
						else
						{
							capsuleCollider.gameObject.layer = 12;
						}
					}
				}
			}
			else if (cdata.objType == EObjectType.Ruin)
			{
				PlanetData localPlanet2 = GameMain.data.localPlanet;
				if (localPlanet2 != null && localPlanet2.factory != null)
				{
					RuinData ruinData = localPlanet2.factory.ruinPool[cdata.objId];
					if (ruinData.id != 0 && ruinData.modelIndex == 406)
					{
						capsuleCollider.gameObject.layer = 4;
					}
				}
			}
			// Direction 1 is the Y axis, so pointing transform.up along ext lays the capsule along
			// ext, and the height covers both ends plus the caps. Radius 0.5 with ext (0, 2, 0)
			// gives magnitude 2, up (0, 1, 0) and height (0.5 + 2) * 2 = 5. With zero ext the
			// height 2 * radius makes a sphere, so the rotation left from earlier use does not
			// matter.
			capsuleCollider.direction = 1;
			capsuleCollider.transform.position = cdata.pos;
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
			if (ColliderPool.instance.scCursor > 0)
			{
				SphereCollider[] array3 = ColliderPool.instance.scPool;
				ColliderPool instance3 = ColliderPool.instance;
				int num = instance3.scCursor - 1;
				instance3.scCursor = num;
				sphereCollider = array3[num];
			}
			else
			{
				sphereCollider = GameObject.Instantiate<SphereCollider>(ColliderPool.instance.scPrefab);
				sphereCollider.transform.SetParent(ColliderPool.instance.transform, false);
			}
			sphereCollider.isTrigger = (cdata.usage == EColliderUsage.Build || cdata.usage == EColliderUsage.Through);
			if (cdata.usage == EColliderUsage.Build)
			{
				sphereCollider.gameObject.layer = 17;
			}
			else if (cdata.objType == EObjectType.None)
			{
				sphereCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Craft)
			{
				sphereCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Vegetable)
			{
				sphereCollider.gameObject.layer = 10;
			}
			else if (cdata.objType == EObjectType.Vein)
			{
				sphereCollider.gameObject.layer = 11;
			}
			else if (cdata.objType == EObjectType.Enemy)
			{
				sphereCollider.gameObject.layer = 12;
			}
			else if (cdata.objType == EObjectType.Prebuild)
			{
				sphereCollider.gameObject.layer = 1;
			}
			else
			{
				sphereCollider.gameObject.layer = 0;
			}
			sphereCollider.transform.position = cdata.pos;
			sphereCollider.radius = cdata.radius;
			sphereCollider.gameObject.SetActive(true);
			return sphereCollider;
		}
	}
	/// <summary>
	/// Deactivates c and pushes it onto the stack of its shape. The slot at the cursor is always
	/// free, because the array doubles as soon as the cursor reaches capacity: on a fresh pool the
	/// 128th put raises the cursor to 128 and the array grows to 256. Any other collider type has
	/// its GameObject destroyed.
	/// </summary>
	public static void PutCollider(Collider c)
	{
		if (ColliderPool.instance == null)
		{
			return;
		}
		c.gameObject.SetActive(false);
		if (c is BoxCollider)
		{
			ColliderPool.instance.bcPool[ColliderPool.instance.bcCursor++] = ((c is BoxCollider) ? (c as BoxCollider) : null);
			if (ColliderPool.instance.bcCursor == ColliderPool.instance.bcCap)
			{
				ColliderPool.instance.SetBCapacity(ColliderPool.instance.bcCap * 2);
				return;
			}
		}
		else if (c is CapsuleCollider)
		{
			ColliderPool.instance.ccPool[ColliderPool.instance.ccCursor++] = ((c is CapsuleCollider) ? (c as CapsuleCollider) : null);
			if (ColliderPool.instance.ccCursor == ColliderPool.instance.ccCap)
			{
				ColliderPool.instance.SetCCapacity(ColliderPool.instance.ccCap * 2);
				return;
			}
		}
		else if (c is SphereCollider)
		{
			ColliderPool.instance.scPool[ColliderPool.instance.scCursor++] = ((c is SphereCollider) ? (c as SphereCollider) : null);
			if (ColliderPool.instance.scCursor == ColliderPool.instance.scCap)
			{
				ColliderPool.instance.SetSCapacity(ColliderPool.instance.scCap * 2);
				return;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(c.gameObject);
		}
	}
}
