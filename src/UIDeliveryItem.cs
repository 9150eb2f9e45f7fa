/*
 * Drives one slot of the delivery panel's grid. SetIndex places the slot and picks the grid entry
 * that every other method reads. Each update recolours the slot and its mask and enables the
 * setting button. It also scans the dispensers paired with the slot to choose a state icon and a
 * failure reason. Clicks change the panel's shared selectIndex, may move the held item into the
 * slot, and HandTake moves items from the slot into the player's hand. _OnInit must run before any
 * of this, because it caches the package that all methods read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDeliveryItem : ManualBehaviour
{
	[SerializeField]
	public UIPlayerDeliveryPanel deliveryPanel;

	private DeliveryPackage deliveryPackage;

	private int index;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public TranslucentImage bgImage;

	[SerializeField]
	public Image maskImage;

	[SerializeField]
	public Image stateIconImage;

	[SerializeField]
	public UIButton settingButton;

	[SerializeField]
	public Image settingButtonCollider;

	[SerializeField]
	public Sprite supplyingIcon;

	[SerializeField]
	public Sprite recyclingIcon;

	[SerializeField]
	public Sprite supplyingAndRecyclingIcon;

	[SerializeField]
	public Sprite fullyTransparentIcon;

	[SerializeField]
	public Color supplyingColor;

	[SerializeField]
	public Color recyclingColor;

	[SerializeField]
	public Color supplyingAndRecyclingColor;

	[SerializeField]
	public Color failureArrowColor;

	[SerializeField]
	public Color maskNormalColor;

	[SerializeField]
	public Color maskHoverColor;

	[SerializeField]
	public Color maskPressColor;

	[SerializeField]
	public Color maskSelectedColor;

	[SerializeField]
	public Color maskSelectedHoverColor;

	[SerializeField]
	public Color maskSelectedPressColor;

	public EDeliveryFailureState failureState;

	public bool providing;

	public bool recycling;

	public bool wantProvide;

	public bool wantRecycle;

	/// <summary>
	/// Hover and selection live on the panel; the slot only compares the panel's indices with its
	/// own index.
	/// </summary>
	public bool hover => deliveryPanel.hoverIndex == index;

	public bool hoverAbsolute => deliveryPanel.hoverIndexAbsolute == index;

	public bool selected => deliveryPanel.selectIndex == index;

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
		// SetIndex reparents these two objects to the slot's parent, so destroying this slot would
		// not destroy them; they are removed explicitly.
		Object.Destroy(settingButton.gameObject);
		Object.Destroy(stateIconImage.gameObject);
	}

	protected override bool _OnInit()
	{
		// The package comes from the panel and is cleared again in _OnFree, so Refresh, Operate
		// and the delivery scan must not run before init or after free.
		deliveryPackage = deliveryPanel.deliveryPackage;
		return true;
	}

	protected override void _OnFree()
	{
		deliveryPackage = null;
		// These objects are siblings of the slot rather than children, so deactivating the slot
		// would leave them visible; they are hidden by hand here and in _OnClose.
		settingButton.gameObject.SetActive(false);
		stateIconImage.gameObject.SetActive(false);
	}

	protected override void _OnRegEvent()
	{
		settingButton.onMouseDown += OnSettingButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		settingButton.onMouseDown -= OnSettingButtonClick;
	}

	protected override void _OnOpen()
	{
		Refresh();
		settingButton.gameObject.SetActive(true);
		stateIconImage.gameObject.SetActive(true);
		// The icon is drawn at once, so the first frame after opening does not show a stale icon.
		UpdateDeliveringState();
	}

	protected override void _OnClose()
	{
		settingButton.gameObject.SetActive(false);
		stateIconImage.gameObject.SetActive(false);
	}

	protected override void _OnUpdate()
	{
		Refresh();
		UpdateDeliveringState();
		Operate();
	}

	public void SetIndex(int _index)
	{
		index = _index;
		IntVector2 xYByIndex = deliveryPanel.deliveryPackage.GetXYByIndex(index);
		// Cells are 50 units apart, stepping left and down from (-7, -2); a grid position of x=2,
		// y=1 gives (-107, -52).
		rectTrans.anchoredPosition = new Vector2(-7f + (float)xYByIndex.x * -50f, -2f + (float)xYByIndex.y * -50f);
		RectTransform rectTransform = settingButton.transform as RectTransform;
		// The button is parented to the slot only so that (-46, -34) is measured from the slot.
		// Moving it back with worldPositionStays keeps that spot under the slot's parent.
		rectTransform.SetParent(transform, true);
		rectTransform.anchoredPosition = new Vector2(-46f, -34f);
		rectTransform.SetParent(transform.parent, true);
		rectTransform.localScale = Vector3.one;
		// As the last sibling, the button draws above all the slot backgrounds.
		rectTransform.SetAsLastSibling();
		// The state icon is placed the same way, at (-46, -5) from the slot.
		stateIconImage.rectTransform.SetParent(transform, true);
		stateIconImage.rectTransform.anchoredPosition = new Vector2(-46f, -5f);
		stateIconImage.rectTransform.SetParent(transform.parent, true);
		stateIconImage.rectTransform.localScale = Vector3.one;
		stateIconImage.rectTransform.SetAsLastSibling();
	}

	private void Refresh()
	{
		int itemId = deliveryPackage.grids[index].itemId;
		Color color = bgImage.color;
		// Occupied slots (itemId > 0) get alpha 0.49 and empty ones get 0.13; the RGB of the
		// colour is kept.
		color.a = ((itemId > 0) ? 0.49f : 0.13f);
		bgImage.color = color;
	}

	private void Operate()
	{
		DeliveryPackage.GRID[] grids = deliveryPackage.grids;
		int itemId = grids[index].itemId;
		// True while the slot is hovered and any of mouse buttons 0 to 2 is held. It picks the
		// press colours below.
		bool flag = hover && (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2));
		if (selected)
		{
			maskImage.color = (hoverAbsolute ? (flag ? maskSelectedPressColor : maskSelectedHoverColor) : maskSelectedColor);
		}
		else
		{
			maskImage.color = (hoverAbsolute ? (flag ? maskPressColor : maskHoverColor) : maskNormalColor);
		}
		((Selectable)settingButton.button).interactable = hoverAbsolute && itemId > 0 && grids[index].count > 0 && deliveryPanel.player.inhandItemId == 0;
		settingButtonCollider.raycastTarget = ((Selectable)settingButton.button).interactable;
	}

	private void UpdateDeliveringState()
	{
		GameData gameData = deliveryPanel.gameData;
		Player mainPlayer = gameData.mainPlayer;
		// With no local planet or an unloaded factory, every later reference ends as null. The
		// pair scan is then skipped and the failure check reports InSailMode.
		PlanetFactory planetFactory = ((gameData.localPlanet == null) ? null : (gameData.localPlanet.factoryLoaded ? gameData.localPlanet.factory : null));
		PlanetTransport planetTransport = ((planetFactory == null) ? null : planetFactory.transport);
		DispenserComponent[] dispenserPool = ((planetTransport == null) ? null : planetTransport.dispenserPool);
		DeliveryPackage.GRID gRID = deliveryPackage.grids[index];
		int itemId = gRID.itemId;
		// This slot's id on the player side, matched against order otherId and pair ids: index 0
		// gives -1, index 3 gives -4.
		int num = -(index + 1);
		Vector3 vector = mainPlayer.position;
		// A point 2.66666 units further out along the line from the origin through the player,
		// used as the range target.
		Vector3 vector2 = vector + vector.normalized * 2.66666f;
		// Cosine of the maximum angle in degrees. At 179° it is about -0.99985, which is below
		// -0.999, so it snaps to -1, the same as 180°.
		double num2 = System.Math.Cos(gameData.history.dispenserDeliveryMaxAngle * System.Math.PI / 180.0);
		if (num2 < -0.999)
		{
			num2 = -1.0;
		}
		providing = false;
		recycling = false;
		// A slot wants supply when inventory plus the hand plus the slot is below
		// clampedRequireCount: 30 + 10 = 40 < 50 wants supply. Recycling leaves out the hand and
		// needs more than recycleCount. Both can be true at once.
		wantProvide = itemId != 0 && mainPlayer.packageUtility.GetPackageItemCountIncludeHandItem(gRID.itemId) + gRID.count < gRID.clampedRequireCount;
		wantRecycle = itemId != 0 && mainPlayer.packageUtility.GetPackageItemCount(gRID.itemId) + gRID.count > gRID.recycleCount;
		// flag stays true only when something is wanted but no courier carries it. num3 counts
		// pairs in a wanted direction, flag2 notes any dispenser in range, and result and result2
		// keep the highest runtime states.
		bool flag = true;
		int num3 = 0;
		bool flag2 = false;
		DispenserComponent.EPlayerDeliveryCondition ePlayerDeliveryCondition = DispenserComponent.EPlayerDeliveryCondition.None;
		int result = 0;
		int result2 = 0;
		if (dispenserPool != null)
		{
			SupplyDemandPair[] gridsPairs = deliveryPackage.gridsPairs;
			int[] gridsPairOffsets = deliveryPackage.gridsPairOffsets;
			// This slot's pairs are the entries from offsets[index] up to offsets[index+1], so the
			// offsets array needs one entry past the last slot.
			int num4 = gridsPairOffsets[index];
			int num5 = gridsPairOffsets[index + 1];
			for (int i = num4; i < num5; i++)
			{
				int dispenserId = 0;
				if (gridsPairs[i].supplyId > 0)
				{
					dispenserId = gridsPairs[i].supplyId;
					if (wantProvide)
					{
						num3++;
					}
				}
				else if (gridsPairs[i].demandId > 0)
				{
					dispenserId = gridsPairs[i].demandId;
					if (wantRecycle)
					{
						num3++;
					}
				}
				// A pair with neither id positive leaves dispenserId at 0, so entry 0 of the pool
				// is read; null entries are skipped.
				DispenserComponent dispenserComponent = dispenserPool[dispenserId];
				if (dispenserComponent == null)
				{
					continue;
				}
				// Keeps the highest delivery condition of any paired dispenser; the failure switch
				// below reads it.
				if (dispenserComponent.playerDeliveryCondition > ePlayerDeliveryCondition)
				{
					ePlayerDeliveryCondition = dispenserComponent.playerDeliveryCondition;
				}
				if (dispenserComponent.CheckDeliveryRange(planetFactory.entityPool[dispenserComponent.entityId].pos, vector2, num2, out var _))
				{
					flag2 = true;
				}
				// An order from a working courier naming this slot means supply while going out
				// (otherOrdered > 0) or recycling while coming back (otherOrdered < 0).
				for (int j = 0; j < dispenserComponent.workCourierCount; j++)
				{
					ref DeliveryLogisticOrder reference = ref dispenserComponent.orders[j];
					if (reference.otherOrdered > 0 && reference.otherId == num && reference.itemId == itemId)
					{
						providing = true;
					}
					else if (reference.otherOrdered < 0 && reference.otherId == num && reference.itemId == itemId)
					{
						recycling = true;
					}
				}
				// Only dispensers with enough energy add their pair runtime states.
				if (dispenserComponent.playerDeliveryCondition != DispenserComponent.EPlayerDeliveryCondition.EnergyEnough)
				{
					continue;
				}
				for (int k = 0; k < dispenserComponent.playerPairCount; k++)
				{
					SupplyDemandPair supplyDemandPair = dispenserComponent.pairs[k];
					// Where this slot supplies, the state goes to result2, read when recycling.
					// Where it demands, it goes to result, read when supplying.
					if (supplyDemandPair.supplyId == num)
					{
						if (supplyDemandPair.runtimeState > result2)
						{
							result2 = supplyDemandPair.runtimeState;
						}
					}
					else if (supplyDemandPair.demandId == num && supplyDemandPair.runtimeState > result)
					{
						result = supplyDemandPair.runtimeState;
					}
				}
			}
		}
		// Icon order: active deliveries first, then a wanted direction shown in failure colour,
		// then a transparent icon.
		if (providing && recycling)
		{
			stateIconImage.sprite = supplyingAndRecyclingIcon;
			stateIconImage.color = supplyingAndRecyclingColor;
			flag = false;
		}
		else if (providing)
		{
			stateIconImage.sprite = supplyingIcon;
			stateIconImage.color = supplyingColor;
			flag = false;
		}
		else if (recycling)
		{
			stateIconImage.sprite = recyclingIcon;
			stateIconImage.color = recyclingColor;
			flag = false;
		}
		else if (wantProvide)
		{
			stateIconImage.sprite = supplyingIcon;
			stateIconImage.color = failureArrowColor;
		}
		else if (wantRecycle)
		{
			stateIconImage.sprite = recyclingIcon;
			stateIconImage.color = failureArrowColor;
		}
		else
		{
			stateIconImage.sprite = fullyTransparentIcon;
			stateIconImage.color = failureArrowColor;
			flag = false;
		}
		// The checks run in order and the first match sets the reason; no reason is set unless
		// something is wanted and idle.
		failureState = EDeliveryFailureState.None;
		if (!flag)
		{
			return;
		}
		failureState = EDeliveryFailureState.Unknown;
		if (!deliveryPackage.unlockedAndEnabled)
		{
			failureState = EDeliveryFailureState.DeliveryDisabled;
			return;
		}
		if (dispenserPool == null || mainPlayer.sailing)
		{
			failureState = EDeliveryFailureState.InSailMode;
			return;
		}
		// planetTransport cannot be null here, because a null pool returned above.
		if (planetTransport.dispenserCount <= 0)
		{
			failureState = EDeliveryFailureState.NoDispenser;
			return;
		}
		if (num3 <= 0)
		{
			failureState = EDeliveryFailureState.NoMatchDispenser;
			return;
		}
		if (!flag2)
		{
			failureState = EDeliveryFailureState.OutOfDeliveryRange;
			return;
		}
		// EnergyEnough, or any condition not listed, falls through to the runtime-state checks.
		switch (ePlayerDeliveryCondition)
		{
		case DispenserComponent.EPlayerDeliveryCondition.None:
			failureState = EDeliveryFailureState.WaitingForOrder;
			return;
		case DispenserComponent.EPlayerDeliveryCondition.Traversed:
			failureState = EDeliveryFailureState.NoAvailableCourier;
			return;
		case DispenserComponent.EPlayerDeliveryCondition.HasCourier:
			failureState = EDeliveryFailureState.Unknown;
			return;
		case DispenserComponent.EPlayerDeliveryCondition.HasPair:
			failureState = EDeliveryFailureState.OutOfDeliveryRange;
			return;
		case DispenserComponent.EPlayerDeliveryCondition.InRange:
			failureState = EDeliveryFailureState.NoEnergy;
			return;
		}
		// When both directions are wanted, the supply reason wins and recycling is not checked.
		if (wantProvide)
		{
			switch (result)
			{
			case 0:
				failureState = EDeliveryFailureState.WaitingForOrder;
				return;
			case 1:
				failureState = EDeliveryFailureState.NoTask;
				return;
			case 2:
				failureState = EDeliveryFailureState.InventoryFull;
				return;
			case 3:
				failureState = EDeliveryFailureState.NoProvidableItem;
				return;
			default:
				failureState = EDeliveryFailureState.Unknown;
				return;
			}
		}
		if (!wantRecycle)
		{
			return;
		}
		switch (result2)
		{
		case 0:
			failureState = EDeliveryFailureState.WaitingForOrder;
			break;
		case 1:
			failureState = EDeliveryFailureState.NoRecyclableSpace;
			break;
		case 2:
			failureState = EDeliveryFailureState.NoTask;
			break;
		case 3:
			failureState = EDeliveryFailureState.NoRecyclableSpace;
			break;
		default:
			failureState = EDeliveryFailureState.Unknown;
			break;
		}
	}

	/// <summary>
	/// Clicks with an item change only the selection, and button 1 may also clear the slot's item.
	/// An empty slot takes the held item, or toggles selection when the hand is empty.
	/// </summary>
	public void OnButtonClick(int button)
	{
		DeliveryPackage.GRID[] grids = deliveryPackage.grids;
		int itemId = grids[index].itemId;
		Player player = deliveryPanel.player;
		if (itemId > 0)
		{
			if (button == 0)
			{
				// With button 0, selection toggles only when the hand is empty and the slot is
				// empty but assigned; otherwise it is cleared.
				if (player.inhandItemId > 0)
				{
					deliveryPanel.selectIndex = -1;
				}
				else if (grids[index].count == 0)
				{
					if (deliveryPanel.selectIndex == index)
					{
						deliveryPanel.selectIndex = -1;
					}
					else
					{
						deliveryPanel.selectIndex = index;
					}
				}
				else
				{
					deliveryPanel.selectIndex = -1;
				}
			}
			if (button == 1)
			{
				deliveryPanel.selectIndex = -1;
				// Button 1 unassigns the slot only when the hand is empty and the slot count is 0.
				if (player.inhandItemId <= 0 && grids[index].count == 0)
				{
					player.SetDeliveryItem(index, 0);
				}
			}
			else if (button == 2 && player.inhandItemId <= 0)
			{
				if (deliveryPanel.selectIndex == index)
				{
					deliveryPanel.selectIndex = -1;
				}
				else
				{
					deliveryPanel.selectIndex = index;
				}
			}
		}
		else if (player.inhandItemId > 0)
		{
			// The slot is selected only if the held item was accepted.
			if (SetInhandItemToGrid())
			{
				deliveryPanel.selectIndex = index;
			}
			else
			{
				deliveryPanel.selectIndex = -1;
			}
		}
		else if (deliveryPanel.selectIndex == index)
		{
			deliveryPanel.selectIndex = -1;
		}
		else
		{
			deliveryPanel.selectIndex = index;
		}
	}

	private bool SetInhandItemToGrid()
	{
		DeliveryPackage.GRID[] grids = deliveryPackage.grids;
		Player player = deliveryPanel.player;
		int inhandItemId = player.inhandItemId;
		// Refuses any item already assigned to a grid slot, shows a tip and leaves the hand
		// untouched.
		for (int i = 0; i < deliveryPackage.gridLength; i++)
		{
			if (grids[i].itemId == inhandItemId)
			{
				UIRealtimeTip.Popup("不选择重复物品".Translate());
				return false;
			}
		}
		player.SetDeliveryItem(index, inhandItemId);
		if (player.inhandItemCount > 0)
		{
			// The hand loses only what AddItem accepted: holding 100 with 60 accepted leaves 40,
			// and the hand inc becomes what remains.
			int addedCount = deliveryPackage.AddItem(index, inhandItemId, player.inhandItemCount, player.inhandItemInc, out var remainInc);
			player.NotifyDeliveryPackageAddItem(inhandItemId, addedCount, player.inhandItemInc - remainInc);
			player.AddHandItemCount_Unsafe(-addedCount);
			player.SetHandItemInc_Unsafe(remainInc);
		}
		// Once the hand is empty, its id, count and inc are all reset.
		if (player.inhandItemCount <= 0)
		{
			player.SetHandItemId_Unsafe(0);
			player.SetHandItemCount_Unsafe(0);
			player.SetHandItemInc_Unsafe(0);
		}
		return true;
	}

	/// <summary>
	/// Takes up to count from this slot into the hand and returns the amount taken. It returns 0
	/// when the hand holds a different item.
	/// </summary>
	public int HandTake(Player player, int itemId, int count = 0)
	{
		int count2 = count;
		// The grid call updates itemId and count2 by ref to what was taken.
		deliveryPackage.TakeItemFromGrid(index, ref itemId, ref count2, out var takeInc);
		if (count2 > 0 && itemId > 0)
		{
			if (player.inhandItemId > 0 && player.inhandItemCount > 0)
			{
				if (itemId != player.inhandItemId)
				{
					// A different item is already in the hand, so the taken items go back into the
					// slot.
					deliveryPackage.AddItem(index, itemId, count2, takeInc, out var _);
					return 0;
				}
			}
			else
			{
				// A hand with an id but no count, or a count but no id, is cleared before it takes
				// the new stack.
				player.SetHandItemId_Unsafe(0);
				player.SetHandItemCount_Unsafe(0);
				player.SetHandItemInc_Unsafe(0);
			}
			if (player.inhandItemId == 0 || player.inhandItemCount == 0 || player.inhandItemId == itemId)
			{
				player.SetHandItemId_Unsafe(itemId);
				player.AddHandItemCount_Unsafe(count2);
				// The taken inc is added to the hand's existing inc.
				player.SetHandItemInc_Unsafe(takeInc + player.inhandItemInc);
			}
		}
		else if (player.inhandItemId == 0 || player.inhandItemCount == 0)
		{
			// Nothing was taken, so a half-empty hand state is cleared.
			player.SetHandItemId_Unsafe(0);
			player.SetHandItemCount_Unsafe(0);
			player.SetHandItemInc_Unsafe(0);
		}
		return count2;
	}

	public void OnSettingButtonClick(int obj, PointerEventData.InputButton button)
	{
		if (deliveryPanel.selectIndex == index)
		{
			deliveryPanel.selectIndex = -1;
		}
		else
		{
			deliveryPanel.selectIndex = index;
		}
		// Clears Unity's input state for the rest of the frame, so this press is not handled again
		// by other input polling.
		Input.ResetInputAxes();
	}
}
