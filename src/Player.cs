/*
 * Models the player: the mecha, the inventory package and delivery package, the item held in hand,
 * a separate sand counter, which planet the player is attached to, and saving and loading of all
 * of these. Items flow through TryAddItemToPackage into the package, then the delivery package,
 * then either the hand or the trash system. Item id 1099 never stays in a grid; it is moved into
 * sandCount. Create builds the object, SetForNewGame or Import fills its storage,
 * SetAfterGameDataReady and SetReady finish setup, GameTick runs each frame, and Free tears
 * everything down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Player
{
	public delegate void DItemNotify(int itemId, int count, int inc);

	/// <summary>
	/// Raised with the new total first and the signed change second, only when the value actually
	/// changes.
	/// </summary>
	public event System.Action<long, long> sandCountChanged;

	public event System.Action onEnterCombatState;

	public event System.Action onExitCombatState;

	/// <summary>
	/// Receives the hand item's id, count and inc, in that order.
	/// </summary>
	public event System.Action<int, int, int> onIntendToTransferItems;

	public event System.Action<int> onCollectSandFromTrash;

	public event System.Action onLocalAstroChange;

	public event System.Action onPlayerKilled;

	public event DItemNotify onPackageAddItem;

	public event DItemNotify onDeliveryPackageAddItem;

	/// <summary>
	/// Row width of the package grid; the row-count formulas below use the literal 10 for the same
	/// width.
	/// </summary>
	public const int PACKAGE_GRID_COUNT_PER_ROW = 10;

	public int protoId { get; private set; }

	public GameObject gameObject { get; private set; }

	public Transform transform { get; private set; }

	public Transform cameraTarget { get; private set; }

	public Transform buildTarget { get; private set; }

	public PlanetData planetData { get; private set; }

	public PlayerController controller { get; private set; }

	public PlayerControlGizmo gizmo { get; private set; }

	public PlayerAnimator animator { get; private set; }

	public PlayerAudio audio { get; private set; }

	public PlayerEffect effect { get; private set; }

	public MechaArmorModel mechaArmorModel { get; private set; }

	public StorageComponent package { get; private set; }

	public DeliveryPackage deliveryPackage { get; private set; }

	public PlayerPackageUtility packageUtility { get; private set; }

	public PlayerNavigation navigation { get; private set; }

	public PlayerBodyPart bodyPart { get; private set; }

	/// <summary>
	/// Depends on enum order: every EMovementState value at or after Sail counts as sailing.
	/// </summary>
	public bool sailing => movementState >= EMovementState.Sail;

	/// <summary>
	/// True while the warp is still active or a warp has only been commanded.
	/// </summary>
	public bool warping => warpState > 0f || warpCommand;

	public bool navigating => navigation.navigating;

	public bool respawning => controller.actionDeath.respawning;

	public bool invincible => invincibleTicks > 0;

	public bool fastTravelling => controller.actionSail.fastTravelling;

	public int inhandItemId { get; private set; }

	public int inhandItemCount { get; private set; }

	public int inhandItemInc { get; private set; }

	public long sandCount { get; private set; }

	public bool isAlive;

	public int deathCount;

	public int timeSinceKilled;

	public int invincibleTicks;

	/// <summary>
	/// Clamps negative totals to zero, so the delta passed to listeners can be smaller than
	/// requested. For example, with 5 sand and a new value of -3, the total becomes 0 and the event
	/// reports -5.
	/// </summary>
	public void SetSandCount(long newSandCount)
	{
		if (newSandCount <= 0)
		{
			newSandCount = 0L;
		}
		long num = newSandCount - sandCount;
		sandCount = newSandCount;
		if (num != 0)
		{
			this.sandCountChanged?.Invoke(sandCount, num);
		}
	}

	private bool _combatState;

	/// <summary>
	/// The setter raises the enter or exit event only on a real transition. Setting the same value
	/// twice does nothing.
	/// </summary>
	public bool combatState
	{
		get
		{
			return _combatState;
		}
		set
		{
			if (value != _combatState)
			{
				_combatState = value;
				if (_combatState)
				{
					this.onEnterCombatState?.Invoke();
				}
				else
				{
					this.onExitCombatState?.Invoke();
				}
			}
		}
	}

	public void IntendToTransferItems()
	{
		// Nothing is raised when the hand is empty or holds an id with a zero count.
		if (onIntendToTransferItems != null && inhandItemId != 0 && inhandItemCount != 0)
		{
			onIntendToTransferItems(inhandItemId, inhandItemCount, inhandItemInc);
		}
	}

	public void NotifyLocalAstroChange()
	{
		if (this.onLocalAstroChange != null)
		{
			this.onLocalAstroChange();
		}
	}

	public void NotifySandCollectFromTrash(int sandCount)
	{
		if (onCollectSandFromTrash != null)
		{
			onCollectSandFromTrash(sandCount);
		}
	}

	public PlayerOrder orders { get; private set; }

	public Mecha mecha { get; private set; }

	public OrderNode currentOrder => orders.currentOrder;

	/// <summary>
	/// With multiple set, the order is queued behind existing ones. Otherwise PlayerOrder.Order
	/// handles it directly.
	/// </summary>
	public void Order(OrderNode order, bool multiple)
	{
		if (multiple)
		{
			orders.Enqueue(order);
		}
		else
		{
			orders.Order(order);
		}
	}

	public void AchieveOrder()
	{
		orders.Achieve();
	}

	public void AbortOrder()
	{
		orders.Abort();
	}

	public void ClearOrders()
	{
		orders.Clear();
	}

	/// <summary>
	/// The _Unsafe setters only clamp to zero. They do not touch the package, so callers must keep
	/// id, count and inc consistent themselves.
	/// </summary>
	public void SetHandItemId_Unsafe(int id)
	{
		if (id < 0)
		{
			id = 0;
		}
		inhandItemId = id;
	}

	public void SetHandItemCount_Unsafe(int cnt)
	{
		if (cnt < 0)
		{
			cnt = 0;
		}
		inhandItemCount = cnt;
	}

	public void SetHandItemInc_Unsafe(int inc)
	{
		if (inc < 0)
		{
			inc = 0;
		}
		inhandItemInc = inc;
	}

	/// <summary>
	/// The count is clamped at zero after adding, so an over-large negative addcnt empties the
	/// count but leaves the id in place.
	/// </summary>
	public void AddHandItemCount_Unsafe(int addcnt)
	{
		inhandItemCount += addcnt;
		if (inhandItemCount < 0)
		{
			inhandItemCount = 0;
		}
	}

	public void AddHandItemInc_Unsafe(int addinc)
	{
		inhandItemInc += addinc;
		if (inhandItemInc < 0)
		{
			inhandItemInc = 0;
		}
	}

	/// <summary>
	/// Returns the current hand items to the package first, then takes the new ones from grid
	/// ref_grid. TakeItemFromGrid may change id and cnt through ref, so the hand ends up with what
	/// the grid actually yielded.
	/// </summary>
	public void SetHandItems(int id, int cnt, int ref_grid = 0)
	{
		if (id < 0)
		{
			id = 0;
		}
		if (cnt < 0)
		{
			cnt = 0;
		}
		// Asking for what is already held is a no-op, so the items are not put back and taken
		// again.
		if (id == inhandItemId && cnt == inhandItemCount)
		{
			return;
		}
		if (id == 0 && inhandItemId == 0)
		{
			inhandItemId = 0;
			inhandItemCount = 0;
			return;
		}
		// PutHandItems sends any overflow to the trash, so held items are never silently dropped
		// here.
		if (inhandItemId > 0 && inhandItemCount > 0)
		{
			PutHandItems();
		}
		inhandItemId = 0;
		inhandItemCount = 0;
		if (id > 0)
		{
			// A positive id with a zero count selects an item without taking any from the package.
			if (cnt == 0)
			{
				inhandItemId = id;
				inhandItemCount = 0;
				inhandItemInc = 0;
			}
			else
			{
				package.TakeItemFromGrid(ref_grid, ref id, ref cnt, out var ifinc);
				inhandItemId = id;
				inhandItemCount = cnt;
				inhandItemInc = ifinc;
			}
		}
	}

	/// <summary>
	/// Returns how many items were consumed, which may be fewer than useCnt, and reports the
	/// matching share of inc in useInc.
	/// </summary>
	public int UseHandItems(int useCnt, out int useInc)
	{
		useInc = 0;
		if (inhandItemId > 0)
		{
			// A partial use splits inc with split_inc. Using the whole stack hands over all the
			// inc, so no rounding remainder is left behind.
			if (inhandItemCount > useCnt)
			{
				int count = inhandItemCount;
				int inc = inhandItemInc;
				useInc = split_inc(ref count, ref inc, useCnt);
				inhandItemInc = inc;
				inhandItemCount = count;
				return useCnt;
			}
			int usedCount = inhandItemCount;
			useInc = inhandItemInc;
			inhandItemCount = 0;
			inhandItemInc = 0;
			return usedCount;
		}
		return 0;
	}

	private void PutHandItems()
	{
		TryAddItemToPackage(inhandItemId, inhandItemCount, inhandItemInc, throwTrash: true, 0, trashLife: false);
		inhandItemId = 0;
		inhandItemCount = 0;
		inhandItemInc = 0;
	}

	/// <summary>
	/// The ref parameters come back holding whatever could not be delivered. They are all zeroed
	/// only when everything was placed.
	/// </summary>
	public void SendItemToPlayer(ref int itemId, ref int itemCount, ref int itemInc, bool toPackage, ItemBundle sentList)
	{
		if (itemId <= 0 || itemCount <= 0)
		{
			return;
		}
		if (toPackage)
		{
			// The package may accept only part of the stack. The remaining count and inc stay with
			// the caller.
			int num = package.AddItemStacked(itemId, itemCount, itemInc, out var remainInc);
			NotifyPackageAddItem(itemId, num, itemInc - remainInc);
			itemCount -= num;
			itemInc = remainInc;
			sentList?.Alter(itemId, num);
			if (itemCount <= 0)
			{
				itemId = 0;
				itemCount = 0;
				itemInc = 0;
			}
		}
		else if (inhandItemId == 0 || inhandItemId == itemId)
		{
			inhandItemId = itemId;
			inhandItemCount += itemCount;
			inhandItemInc += itemInc;
			sentList?.Alter(itemId, itemCount);
			itemId = 0;
			itemCount = 0;
			itemInc = 0;
		}
	}

	/// <summary>
	/// On return, itemId and itemCount describe what was actually taken, and they are all zero when
	/// nothing was.
	/// </summary>
	public void TakeItemFromPlayer(ref int itemId, ref int itemCount, out int itemInc, bool fromPackage, ItemBundle takeList)
	{
		itemInc = 0;
		if (itemId == 0 || itemCount == 0)
		{
			itemId = 0;
			itemCount = 0;
			return;
		}
		if (fromPackage)
		{
			package.TakeTailItems(ref itemId, ref itemCount, out itemInc, false);
			if (itemId > 0 && itemCount > 0)
			{
				takeList?.Alter(itemId, itemCount);
			}
			else
			{
				itemId = 0;
				itemCount = 0;
				itemInc = 0;
			}
			return;
		}
		// Takes at most what the hand holds. Only the inc share comes from split_inc on local
		// copies; the hand fields are then reduced directly.
		if (inhandItemId == itemId && inhandItemCount > 0)
		{
			int count = inhandItemCount;
			int inc = inhandItemInc;
			int num = ((inhandItemCount < itemCount) ? inhandItemCount : itemCount);
			int num2 = split_inc(ref count, ref inc, num);
			itemId = inhandItemId;
			itemCount = num;
			itemInc = num2;
			inhandItemCount -= num;
			inhandItemInc -= num2;
			if (inhandItemCount <= 0)
			{
				inhandItemId = 0;
				inhandItemCount = 0;
				inhandItemInc = 0;
			}
			takeList?.Alter(itemId, itemCount);
		}
		else
		{
			itemId = 0;
			itemCount = 0;
			itemInc = 0;
		}
	}

	/// <summary>
	/// Removes p of n items from a stack whose total inc is m, and returns the inc given to the
	/// removed part. n and m are left describing the rest. The rest keeps its even share of inc
	/// plus as much of the division remainder as it has items; any extra goes with the removed
	/// part.
	/// </summary>
	private int split_inc(ref int n, ref int m, int p)
	{
		if (n == 0)
		{
			return 0;
		}
		// For example, n=10, m=25, p=7: base share 2, remainder 5, and 3 items stay. The remainder
		// exceeds 3 by 2, so the result is 2*7+2=16 and m becomes 9. With p=4, 6 items stay, which
		// covers all 5 remainder, so the result is 8 and m becomes 17.
		int num = m / n;
		int num2 = m - num * n;
		n -= p;
		num2 -= n;
		num = ((num2 > 0) ? (num * p + num2) : (num * p));
		m -= num;
		return num;
	}

	/// <summary>
	/// Returns only the count placed in the main package. Whatever goes to the delivery package,
	/// hand, trash or sand counter is not included.
	/// </summary>
	public int TryAddItemToPackage(int itemId, int count, int inc, bool throwTrash = false, int objId = 0, bool trashLife = false)
	{
		// Item 1099 goes straight into sandCount and returns 0, since no package grid received it.
		if (itemId == 1099 && count > 0)
		{
			SetSandCount(sandCount + count);
			if (trashLife)
			{
				NotifySandCollectFromTrash(count);
			}
			return 0;
		}
		if (itemId <= 0 || count <= 0)
		{
			return 0;
		}
		int num = package.AddItemStacked(itemId, count, inc, out var remainInc);
		NotifyPackageAddItem(itemId, num, inc - remainInc);
		int k = count - num;
		// Overflow goes to the delivery package only after it has been unlocked.
		if (k > 0 && deliveryPackage.unlocked)
		{
			int num2 = deliveryPackage.AddItem(itemId, k, remainInc, out var remainInc2);
			NotifyDeliveryPackageAddItem(itemId, num2, remainInc - remainInc2);
			k -= num2;
			remainInc = remainInc2;
		}
		if (k > 0)
		{
			if (throwTrash)
			{
				// Leftovers go to the trash with a life of 1800 when trashLife is set, and 0
				// otherwise.
				ThrowTrash(itemId, k, remainInc, objId, trashLife ? 1800 : 0);
			}
			else
			{
				// When trash is not allowed, the current hand items are thrown first and the
				// overflow becomes the new hand stack.
				ThrowHandItems();
				inhandItemId = itemId;
				inhandItemCount = k;
				inhandItemInc = remainInc;
			}
		}
		// Production statistics are recorded only for additions flagged with trashLife, and are
		// attributed to nearestFactory.
		if (trashLife && num > 0 && itemId > 0)
		{
			mecha.AddProductionStat(itemId, num, nearestFactory);
		}
		return num;
	}

	public void ThrowTrash(int itemId, int count, int inc, int objId, int life = 0)
	{
		VFAudio.Create("knock-0", null, position, true, 3, -1, -1L);
		controller.gameData.trashSystem.AddTrash(itemId, count, inc, objId, life);
	}

	/// <summary>
	/// Clears the hand even when it held an id with a zero count. In that case nothing is added to
	/// the trash.
	/// </summary>
	public void ThrowHandItems()
	{
		if (inhandItemId > 0 && inhandItemCount > 0)
		{
			VFAudio.Create("knock-0", null, position, true, 3, -1, -1L);
			controller.gameData.trashSystem.AddTrash(inhandItemId, inhandItemCount, inhandItemInc, 0, 0);
		}
		inhandItemId = 0;
		inhandItemCount = 0;
		inhandItemInc = 0;
	}

	public void NotifyPackageAddItem(int itemId, int count, int inc)
	{
		if (count > 0 && itemId > 0)
		{
			// Sand that landed in package grids is converted into sandCount right away.
			if (itemId == 1099)
			{
				ExchangeSand();
			}
			// Exceptions from listeners are logged rather than thrown, so the caller's item
			// bookkeeping still completes.
			try
			{
				this.onPackageAddItem?.Invoke(itemId, count, inc);
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
			}
		}
	}

	public void NotifyDeliveryPackageAddItem(int itemId, int count, int inc)
	{
		if (count > 0 && itemId > 0)
		{
			try
			{
				this.onDeliveryPackageAddItem?.Invoke(itemId, count, inc);
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
			}
		}
	}

	/// <summary>
	/// Sums every grid holding item 1099, then empties those grids completely, including filter and
	/// stackSize. The whole sum is then added to sandCount in one step, so listeners see a single
	/// change.
	/// </summary>
	public void ExchangeSand()
	{
		int num = 0;
		for (int i = 0; i < package.size; i++)
		{
			if (package.grids[i].itemId == 1099)
			{
				num += package.grids[i].count;
				package.grids[i].itemId = 0;
				package.grids[i].filter = 0;
				package.grids[i].count = 0;
				package.grids[i].inc = 0;
				package.grids[i].stackSize = 0;
			}
		}
		SetSandCount(sandCount + num);
	}

	private int _planetId;

	/// <summary>
	/// Looks up the planet and reparents the transform to its game object. The universe position is
	/// turned into planet-local coordinates by the inverse of the planet's runtime rotation. If the
	/// id is unknown or the galaxy is missing, the id becomes 0 and the transform is detached.
	/// </summary>
	public int planetId
	{
		get
		{
			return _planetId;
		}
		set
		{
			if (GameMain.galaxy == null)
			{
				_planetId = 0;
				planetData = null;
				transform.SetParent(null, worldPositionStays: true);
				transform.transform.localScale = Vector3.one;
			}
			else
			{
				_ = planetData;
				planetData = GameMain.galaxy.PlanetById(value);
				if (planetData != null)
				{
					_planetId = planetData.id;
					if (planetData.gameObject != null)
					{
						transform.SetParent(planetData.gameObject.transform, worldPositionStays: true);
						transform.localPosition = Maths.QInvRotateLF(planetData.runtimeRotation, uPosition - planetData.uPosition);
						transform.transform.localScale = Vector3.one;
					}
					else
					{
						transform.SetParent(null, worldPositionStays: true);
						transform.transform.localScale = Vector3.one;
					}
				}
				else
				{
					_planetId = 0;
					transform.SetParent(null, worldPositionStays: true);
					transform.localPosition = Vector3.zero;
					transform.transform.localScale = Vector3.one;
				}
			}
		}
	}

	public Transform planetTrans
	{
		get
		{
			if (planetData != null && planetData.gameObject != null)
			{
				return planetData.gameObject.transform;
			}
			return null;
		}
	}

	/// <summary>
	/// These accessors return null unless the current planet's factory is loaded.
	/// </summary>
	public PlanetFactory factory
	{
		get
		{
			if (planetData != null && planetData.factoryLoaded)
			{
				return planetData.factory;
			}
			return null;
		}
	}

	public FactoryModel factoryModel
	{
		get
		{
			if (planetData != null && planetData.factoryLoaded)
			{
				return planetData.factoryModel;
			}
			return null;
		}
	}

	public FactoryAudio factoryAudio
	{
		get
		{
			if (planetData != null && planetData.factoryLoaded)
			{
				return planetData.factoryAudio;
			}
			return null;
		}
	}

	/// <summary>
	/// Prefers the current planet's factory. Otherwise it picks the factory whose planet surface is
	/// closest, measured as center distance minus realRadius; for example, a center 5000 away with
	/// radius 200 scores 4800.
	/// </summary>
	public PlanetFactory nearestFactory
	{
		get
		{
			if (factory != null)
			{
				return factory;
			}
			double num = double.MaxValue;
			PlanetFactory result = null;
			StarData localStar = GameMain.localStar;
			if (localStar != null)
			{
				PlanetData[] planets = localStar.planets;
				foreach (PlanetData planetData in planets)
				{
					if (planetData.factory != null)
					{
						double num2 = (planetData.uPosition - uPosition).magnitude - (double)planetData.realRadius;
						if (num2 < num)
						{
							num = num2;
							result = planetData.factory;
						}
					}
				}
			}
			if (result != null)
			{
				return result;
			}
			// Falls back to all factories. The scan stops at the first null slot, so only the
			// entries before it are considered.
			PlanetFactory[] factories = controller.gameData.factories;
			foreach (PlanetFactory planetFactory in factories)
			{
				if (planetFactory == null)
				{
					break;
				}
				PlanetData planet = planetFactory.planet;
				double num3 = (planet.uPosition - uPosition).magnitude - (double)planet.realRadius;
				if (num3 < num)
				{
					num = num3;
					result = planetFactory;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Position is local, relative to the planet transform when the player is attached to one.
	/// </summary>
	public Vector3 position
	{
		get
		{
			return transform.localPosition;
		}
		set
		{
			transform.localPosition = value;
		}
	}

	public Vector3 forward => controller.model.forward;

	public float speed => controller.speed;

	public VectorLF3 uPosition;

	public Quaternion uRotation;

	public EMovementState movementState;

	public float warpState;

	public bool warpCommand;

	public VectorLF3 uVelocity;

	/// <summary>
	/// Returns null when protoId has no PlayerProto. Components receive their player back-reference
	/// before controller.Init and animator.Init run.
	/// </summary>
	public static Player Create(GameData gameData, int protoId)
	{
		PlayerProto playerProto = LDB.players.Select(protoId);
		if (playerProto != null)
		{
			UnityEngine.GameObject gameObject = Resources.Load<UnityEngine.GameObject>(playerProto.PrefabPath);
			UnityEngine.GameObject gameObject2 = UnityEngine.GameObject.Instantiate(gameObject);
			gameObject2.name = gameObject.name;
			Player player = new Player();
			player.protoId = protoId;
			player.isAlive = true;
			player.deathCount = 0;
			player.invincibleTicks = 0;
			player.gameObject = gameObject2;
			player.transform = gameObject2.transform;
			UnityEngine.GameObject gameObject3 = new UnityEngine.GameObject("Camera Target");
			gameObject3.transform.SetParent(player.transform, worldPositionStays: false);
			player.cameraTarget = gameObject3.transform;
			UnityEngine.GameObject gameObject4 = new UnityEngine.GameObject("Build Target");
			// The build target is left unparented, so it does not follow the player transform.
			// Free destroys it separately.
			gameObject4.transform.SetParent(null, worldPositionStays: false);
			player.uRotation = Quaternion.identity;
			player.mecha = new Mecha();
			player.mecha.Init(gameData, player);
			player.deliveryPackage = new DeliveryPackage();
			player.deliveryPackage.Init();
			player.buildTarget = gameObject4.transform;
			player.controller = gameObject2.GetComponent<PlayerController>();
			player.animator = gameObject2.GetComponent<PlayerAnimator>();
			player.animator.player = player;
			player.audio = gameObject2.GetComponent<PlayerAudio>();
			player.audio.player = player;
			player.effect = gameObject2.GetComponent<PlayerEffect>();
			player.effect.player = player;
			player.mechaArmorModel = gameObject2.GetComponentInChildren<MechaArmorModel>();
			player.mechaArmorModel._Create();
			player.orders = new PlayerOrder(player);
			player.controller.gameData = gameData;
			player.controller.player = player;
			player.controller.mecha = player.mecha;
			player.gizmo = new PlayerControlGizmo(player);
			player.navigation = new PlayerNavigation(gameData, player);
			player.navigation.Init();
			player.sandCount = 0L;
			player.bodyPart = gameObject2.GetComponent<PlayerBodyPart>();
			player.bodyPart.player = player;
			player.controller.Init();
			player.animator.Init();
			return player;
		}
		return null;
	}

	/// <summary>
	/// Starting items are added with throwTrash false, so anything that does not fit in the
	/// packages ends up in the hand.
	/// </summary>
	public void SetForNewGame()
	{
		package = new StorageComponent(Configs.freeMode.playerPackageSize);
		package.type = EStorageType.Default;
		package.isPlayerInventory = true;
		IDCNTINC[] items = Configs.freeMode.items;
		if (items != null)
		{
			for (int i = 0; i < items.Length; i++)
			{
				TryAddItemToPackage(items[i].id, items[i].count, 0, throwTrash: false, 0, trashLife: false);
			}
		}
		package.onStorageSizeChange += OnPackageSizeChange;
		deliveryPackage.SetForNewGame();
		// Delivery rows match package rows, rounded up. For example, a size of 25 gives (24)/10+1
		// = 3 rows.
		deliveryPackage.rowCount = (package.size - 1) / 10 + 1;
		packageUtility = new PlayerPackageUtility(this);
		mecha.SetForNewGame();
		navigation.SetForNewGame();
	}

	/// <summary>
	/// A player loaded while dead gets the dead armor state, and
	/// GameMain.UnlockPlayerKilledPauseOneFrame is called.
	/// </summary>
	public void SetAfterGameDataReady()
	{
		controller.SetWhenGameDataReady();
		deliveryPackage.NotifySizeChange();
		mechaArmorModel._Init(this);
		if (isAlive)
		{
			mechaArmorModel._Open();
			return;
		}
		mechaArmorModel.SetDead();
		GameMain.UnlockPlayerKilledPauseOneFrame();
	}

	public void SetReady()
	{
		controller.SetReady();
	}

	public void Kill()
	{
		// The isAlive guard makes repeated calls harmless, so deathCount rises once per death.
		if (isAlive)
		{
			isAlive = false;
			deathCount++;
			timeSinceKilled = 0;
			invincibleTicks = 0;
			warpCommand = false;
			combatState = false;
			mecha.Kill();
			mechaArmorModel.Kill();
			controller.Kill();
			// On a planet, movement falls back to Walk. In space, the movement state is kept.
			if (planetData != null)
			{
				movementState = EMovementState.Walk;
			}
			NotifyPlayerKilled();
			VFAudio.Create("mecha-death", transform, Vector3.zero, true, 0, -1, -1L);
		}
	}

	public void NotifyPlayerKilled()
	{
		if (this.onPlayerKilled != null)
		{
			this.onPlayerKilled();
		}
		GameMain.gameScenario.NotifyOnPlayerKilled();
	}

	public void PrepareRedeploy()
	{
		mecha.PrepareRedeploy();
		packageUtility.ThrowAllItemsInAllPackage();
	}

	/// <summary>
	/// Each part is checked for null and then nulled after release. The size-change handler is
	/// removed before the package is freed.
	/// </summary>
	public void Free()
	{
		if (packageUtility != null)
		{
			packageUtility.Free();
			packageUtility = null;
		}
		if (package != null)
		{
			package.onStorageSizeChange -= OnPackageSizeChange;
			package.Free();
			package = null;
		}
		if (deliveryPackage != null)
		{
			deliveryPackage.Free();
			deliveryPackage = null;
		}
		if (controller != null)
		{
			controller.Free();
		}
		else
		{
			Debug.Log("! Player Controller 提前销毁 !");
			controller.Free();
		}
		if (gameObject != null)
		{
			UnityEngine.Object.Destroy(gameObject);
			gameObject = null;
		}
		if (navigation != null)
		{
			navigation.Free();
			navigation = null;
		}
		if (mechaArmorModel != null)
		{
			mechaArmorModel._Destroy();
			mechaArmorModel = null;
		}
		if (mecha != null)
		{
			mecha.Free();
			mecha = null;
		}
		if (buildTarget != null)
		{
			UnityEngine.Object.Destroy(buildTarget.gameObject);
			buildTarget = null;
		}
		sandCount = 0L;
	}

	/// <summary>
	/// Runs a fixed 1/60 s step. Energy is generated before the controller, orders and mecha tick.
	/// </summary>
	public void GameTick(long time)
	{
		float deltaTime = 1f / 60f;
		mecha.GenerateEnergy(0.016666666666666666);
		controller.GameTick(time);
		gizmo.GameTick();
		orders.GameTick(time);
		mecha.GameTick(time, deltaTime);
		// Any sand that reached package grids during this tick is moved into sandCount.
		ExchangeSand();
	}

	public void ApplyGamePauseState(bool isPaused)
	{
		controller.ApplyGamePauseState(isPaused);
	}

	public void OnDraw()
	{
		mecha.OnDraw();
	}

	public void OnPackageSizeChange()
	{
		deliveryPackage.rowCount = (package.size - 1) / 10 + 1;
		deliveryPackage.NotifySizeChange();
	}

	public void SetDeliveryItem(int deliveryIndex, int itemId)
	{
		deliveryPackage.SetDeliveryItem(deliveryIndex, itemId);
		if (factory != null && factory.transport.playerDeliveryEnabled)
		{
			// Delivery slots are identified by negative numbers here; for example, slot 0 is
			// passed as -1.
			factory.transport.RefreshDispenserTraffic(-(deliveryIndex + 1));
		}
		if (itemId == 0)
		{
			deliveryPackage.grids[deliveryIndex].ordered = 0;
		}
	}

	public void Export(BinaryWriter w)
	{
		// The leading 5 is the save version. Import branches on it, so the field order here must
		// match Import exactly.
		w.Write(5);
		w.Write(planetId);
		w.Write(isAlive);
		w.Write(deathCount);
		w.Write(invincibleTicks);
		w.Write(position.x);
		w.Write(position.y);
		w.Write(position.z);
		w.Write(uPosition.x);
		w.Write(uPosition.y);
		w.Write(uPosition.z);
		w.Write(uRotation.x);
		w.Write(uRotation.y);
		w.Write(uRotation.z);
		w.Write(uRotation.w);
		w.Write((int)movementState);
		w.Write(warpState);
		w.Write(warpCommand);
		w.Write(uVelocity.x);
		w.Write(uVelocity.y);
		w.Write(uVelocity.z);
		w.Write(inhandItemId);
		w.Write(inhandItemCount);
		w.Write(inhandItemInc);
		mecha.Export(w);
		package.Export(w);
		deliveryPackage.Export(w);
		navigation.Export(w);
		w.Write(sandCount);
	}

	/// <summary>
	/// Reads the version first. Older saves lack some fields, and defaults are used for them.
	/// </summary>
	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		// The saved planet id is read and discarded, so planetId is not set by Import.
		r.ReadInt32();
		if (num >= 4)
		{
			isAlive = r.ReadBoolean();
			deathCount = r.ReadInt32();
			if (num >= 5)
			{
				invincibleTicks = r.ReadInt32();
			}
			else
			{
				invincibleTicks = 0;
			}
		}
		else
		{
			isAlive = true;
			deathCount = 0;
			invincibleTicks = 0;
		}
		Vector3 position = default(Vector3);
		position.x = r.ReadSingle();
		position.y = r.ReadSingle();
		position.z = r.ReadSingle();
		this.position = position;
		uPosition.x = r.ReadDouble();
		uPosition.y = r.ReadDouble();
		uPosition.z = r.ReadDouble();
		uRotation.x = r.ReadSingle();
		uRotation.y = r.ReadSingle();
		uRotation.z = r.ReadSingle();
		uRotation.w = r.ReadSingle();
		movementState = (EMovementState)r.ReadInt32();
		warpState = r.ReadSingle();
		warpCommand = r.ReadBoolean();
		uVelocity.x = r.ReadDouble();
		uVelocity.y = r.ReadDouble();
		uVelocity.z = r.ReadDouble();
		inhandItemId = r.ReadInt32();
		inhandItemCount = r.ReadInt32();
		if (num >= 2)
		{
			inhandItemInc = r.ReadInt32();
		}
		else
		{
			inhandItemInc = 0;
		}
		// Written directly to the field, so no combat enter or exit events fire during load.
		_combatState = false;
		mecha.Import(r);
		package = new StorageComponent(10);
		package.type = EStorageType.Default;
		package.isPlayerInventory = true;
		package.Import(r);
		package.onStorageSizeChange += OnPackageSizeChange;
		if (num >= 3)
		{
			deliveryPackage.Import(r);
		}
		else
		{
			deliveryPackage.SetForNewGame();
		}
		// Same row formula as in SetForNewGame, but capped at 20 rows for loaded games.
		deliveryPackage.rowCount = (package.size - 1) / 10 + 1;
		if (deliveryPackage.rowCount > 20)
		{
			deliveryPackage.rowCount = 20;
		}
		deliveryPackage.RecalcIndexMaps();
		packageUtility = new PlayerPackageUtility(this);
		if (num >= 1)
		{
			navigation.Import(r);
		}
		if (num >= 4)
		{
			sandCount = r.ReadInt64();
		}
		else
		{
			// Saves before version 4 stored sand as a 32-bit value.
			sandCount = r.ReadInt32();
		}
		// Saves with patch below 7 get delivery package capacity adjustments based on the listed
		// tech states. The column count is capped at 5.
		if (GameMain.data.patch < 7)
		{
			Dictionary<int, TechState> techStates = GameMain.data.history.techStates;
			if (techStates[2303].unlocked)
			{
				deliveryPackage.stackSizeMultiplier += 2;
			}
			if (techStates[2304].unlocked)
			{
				deliveryPackage.colCount++;
				deliveryPackage.stackSizeMultiplier += 2;
				if (deliveryPackage.colCount > 5)
				{
					deliveryPackage.colCount = 5;
				}
			}
			if (techStates[2305].unlocked)
			{
				deliveryPackage.stackSizeMultiplier += 2;
			}
			if (techStates[2306].unlocked)
			{
				deliveryPackage.stackSizeMultiplier += 2;
			}
		}
		// A player loaded while dead gets timeSinceKilled set to 65536, and the wreckage center is
		// placed at the saved universe position.
		if (!isAlive)
		{
			timeSinceKilled = 65536;
			mechaArmorModel.wreckagesCenterUPos = uPosition;
		}
	}
}
