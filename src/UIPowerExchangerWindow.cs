/*
 * Drives the inspector window for one power exchanger on the local planet. Setting exchangerId
 * refreshes the title and proliferator arrows. _OnOpen wires the slot buttons, mode buttons and
 * player transfer event, and _OnClose unhooks them and clears the cached references. Each update
 * rereads the exchanger from powerSystem.excPool and closes the window once the id is 0, the
 * factory is gone, or the pool slot holds a different id. Otherwise it redraws the charge bars,
 * transition arrows, power readouts, slot tips, icons, mode highlights and a fade-driven height.
 * Slot clicks move items between the player's hand and the exchanger, capped at 20 per slot.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerExchangerWindow : ManualBehaviour
{
	[SerializeField]
	public UIPowerNetworkDesc powerNetworkDesc;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Image tap;

	[SerializeField]
	public Text emptyCountText;

	[SerializeField]
	public Text fullCountText;

	[SerializeField]
	public UIButton exchangerMode1UIButton;

	[SerializeField]
	public UIButton exchangerMode2UIButton;

	[SerializeField]
	public UIButton exchangerMode3UIButton;

	[SerializeField]
	public RectTransform rectTransform;

	[SerializeField]
	public RectTransform transition0;

	[SerializeField]
	public RectTransform transition1;

	[SerializeField]
	public Image[] progressImages;

	[SerializeField]
	public Text powerTextValue1;

	[SerializeField]
	public Text powerTextValue2;

	[SerializeField]
	public Image[] speedArrows;

	[SerializeField]
	public UIButton emptyUIButton;

	[SerializeField]
	public UIButton fullUIButton;

	[SerializeField]
	public Image emptyCountWarning;

	[SerializeField]
	public Image fullCountWarning;

	[SerializeField]
	public Image emptyIcon;

	[SerializeField]
	public Image fullIcon;

	[SerializeField]
	public Image[] emptyIncs;

	[SerializeField]
	public Image[] fullIncs;

	[SerializeField]
	public Color marqueeOnColor;

	[SerializeField]
	public Color marqueeOffColor;

	[SerializeField]
	public Color mode1TapColor;

	[SerializeField]
	public Color mode2TapColor;

	[SerializeField]
	public Color mode3TapColor;

	[SerializeField]
	public Color powerNormalColor;

	[SerializeField]
	public Color powerLowColor;

	public PlanetFactory factory;

	public PowerSystem powerSystem;

	public Player player;

	/// <summary>
	/// Base window height, set to 490 in OnExchangerIdChange; DoFade adds up to 20 on top of it.
	/// </summary>
	private float defaultHeight;

	/// <summary>
	/// 1 while the power network exports energy, 0 otherwise; fade eases toward it each update.
	/// </summary>
	private float fadeTarget;

	private float fade;

	private float toHeight;

	private int _exchangerId;

	/// <summary>
	/// The setter only refreshes when the value changes. OnExchangerIdChange returns early while
	/// the window is inactive, so _OnOpen calls it directly as well.
	/// </summary>
	public int exchangerId
	{
		get
		{
			return _exchangerId;
		}
		set
		{
			if (_exchangerId != value)
			{
				_exchangerId = value;
				OnExchangerIdChange();
			}
		}
	}

	/// <summary>
	/// Reused every update for the two power readouts, so no new builder is made per frame.
	/// </summary>
	private StringBuilder sb1;

	private StringBuilder sb2;

	/// <summary>
	/// Anchored positions captured once in _OnCreate. _OnUpdate swaps them between the two
	/// transition rects to reverse the arrows for state 1.
	/// </summary>
	private Vector2 transition0Pos;

	private Vector2 transition1Pos;

	protected override void _OnCreate()
	{
		powerNetworkDesc._Create();
		transition0Pos = transition0.anchoredPosition;
		transition1Pos = transition1.anchoredPosition;
	}

	protected override void _OnDestroy()
	{
		powerNetworkDesc._Destroy();
		transition0Pos = Vector2.zero;
		transition1Pos = Vector2.zero;
	}

	protected override bool _OnInit()
	{
		sb1 = new StringBuilder("         W", 12);
		sb2 = new StringBuilder("         W", 12);
		powerNetworkDesc._Init(data);
		return true;
	}

	protected override void _OnFree()
	{
		powerNetworkDesc._Free();
	}

	protected override void _OnOpen()
	{
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			factory = GameMain.localPlanet.factory;
			powerSystem = factory.powerSystem;
			player = GameMain.mainPlayer;
			// If the pool slot no longer holds this exchanger, no handlers are wired; the same
			// check in _OnUpdate then closes the window.
			PowerExchangerComponent powerExchangerComponent = powerSystem.excPool[exchangerId];
			if (powerExchangerComponent.id != exchangerId)
			{
				return;
			}
			// The slot buttons carry item ids, which the click handler compares with emptyId and
			// fullId.
			emptyUIButton.data = powerExchangerComponent.emptyId;
			fullUIButton.data = powerExchangerComponent.fullId;
			emptyUIButton.onClick += OnEmptyOrFullUIButtonClick;
			fullUIButton.onClick += OnEmptyOrFullUIButtonClick;
			exchangerMode1UIButton.onClick += OnModeButtonClick;
			exchangerMode2UIButton.onClick += OnModeButtonClick;
			exchangerMode3UIButton.onClick += OnModeButtonClick;
			OnExchangerIdChange();
			powerNetworkDesc._Open();
			// Transfer intents from the player are routed to the same slot-click logic.
			player.onIntendToTransferItems += OnPlayerIntendToTransferItems;
			base.transform.SetAsLastSibling();
		}
		else
		{
			_Close();
		}
	}

	protected override void _OnClose()
	{
		// player can still be null when _OnOpen returned before assigning it.
		if (player != null)
		{
			player.onIntendToTransferItems -= OnPlayerIntendToTransferItems;
		}
		powerNetworkDesc._Close();
		// This inspect check needs exchangerId, so it runs before the id is reset below.
		if (exchangerId != 0 && factory != null)
		{
			PlayerAction_Inspect actionInspect = player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && factory.entityPool[actionInspect.inspectId].powerExcId == exchangerId)
			{
				actionInspect.InspectNothing();
			}
		}
		emptyUIButton.tips.itemId = 0;
		emptyUIButton.tips.itemInc = 0;
		emptyUIButton.tips.itemCount = 0;
		emptyUIButton.tips.type = UIButton.ItemTipType.Item;
		fullUIButton.tips.itemId = 0;
		fullUIButton.tips.itemInc = 0;
		fullUIButton.tips.itemCount = 0;
		fullUIButton.tips.type = UIButton.ItemTipType.Item;
		exchangerId = 0;
		player = null;
		powerSystem = null;
		factory = null;
		emptyUIButton.data = 0;
		fullUIButton.data = 0;
		// Handlers are removed so that reopening the window does not subscribe them twice.
		emptyUIButton.onClick -= OnEmptyOrFullUIButtonClick;
		fullUIButton.onClick -= OnEmptyOrFullUIButtonClick;
		exchangerMode1UIButton.onClick -= OnModeButtonClick;
		exchangerMode2UIButton.onClick -= OnModeButtonClick;
		exchangerMode3UIButton.onClick -= OnModeButtonClick;
	}

	protected override void _OnUpdate()
	{
		if (exchangerId == 0 || factory == null)
		{
			_Close();
			return;
		}
		PowerExchangerComponent powerExchangerComponent = powerSystem.excPool[exchangerId];
		if (powerExchangerComponent.id != exchangerId)
		{
			_Close();
			return;
		}
		// Also hands the network to powerNetworkDesc, which redraws from it in _Update.
		PowerNetwork powerNetwork = (powerNetworkDesc.powerNetwork = powerSystem.netPool[powerExchangerComponent.networkId]);
		Assert.NotNull(powerNetwork);
		if (powerNetwork == null)
		{
			_Close();
			return;
		}
		powerNetworkDesc._Update();
		// Charge fraction of the internal pool: 3e6 of 6e6 fills every bar to 0.5.
		float fillAmount = (float)((double)powerExchangerComponent.currPoolEnergy / (double)powerExchangerComponent.maxPoolEnergy);
		Image[] array = progressImages;
		foreach (Image obj in array)
		{
			obj.fillAmount = fillAmount;
		}
		// State values are compared exactly against -1, 0 and 1, using either the current or the
		// target state. Because -1 is tested first, state -1 with target 1 uses the -1 layout.
		bool flag = powerExchangerComponent.state == -1f;
		bool flag2 = powerExchangerComponent.state == 0f;
		bool flag3 = powerExchangerComponent.state == 1f;
		bool flag4 = powerExchangerComponent.targetState == -1f;
		bool flag5 = powerExchangerComponent.targetState == 0f;
		bool flag6 = powerExchangerComponent.targetState == 1f;
		// The rects are only activated when both are inactive, and only hidden when both are
		// active.
		if (flag || flag4)
		{
			transition0.anchoredPosition = transition0Pos;
			transition1.anchoredPosition = transition1Pos;
			if (!transition0.gameObject.activeSelf && !transition1.gameObject.activeSelf)
			{
				transition0.gameObject.SetActive(value: true);
				transition1.gameObject.SetActive(value: true);
			}
		}
		else if (flag2 || flag5)
		{
			if (transition0.gameObject.activeSelf && transition1.gameObject.activeSelf)
			{
				transition0.gameObject.SetActive(value: false);
				transition1.gameObject.SetActive(value: false);
			}
		}
		else if (flag3 || flag6)
		{
			// Swapping the two positions mirrors the layout used for state -1.
			transition0.anchoredPosition = transition1Pos;
			transition1.anchoredPosition = transition0Pos;
			if (!transition0.gameObject.activeSelf && !transition1.gameObject.activeSelf)
			{
				transition0.gameObject.SetActive(value: true);
				transition1.gameObject.SetActive(value: true);
			}
		}
		// num picks the lit marquee arrow. For state 1 it is fraction×6, so half full gives 3. For
		// state -1 it is (1−fraction)×6, so a quarter full gives 4.5, which truncates to 4. For
		// state 0 it stays 0.
		float num = 0f;
		float num2 = 0f;
		long num3 = powerExchangerComponent.currEnergyPerTick;
		// Sign dropped so the rate and readout are magnitudes whatever the direction.
		if (num3 < 0)
		{
			num3 = -num3;
		}
		if (flag3)
		{
			num = (float)powerExchangerComponent.currPoolEnergy / (float)powerExchangerComponent.maxPoolEnergy * 6f;
		}
		else if (flag)
		{
			num = (1f - (float)powerExchangerComponent.currPoolEnergy / (float)powerExchangerComponent.maxPoolEnergy) * 6f;
		}
		// Share of the pool moved per second: 100000 per tick ×60 / 6e6 = 1.0. At or below 0.1,
		// every arrow is off and the text uses powerLowColor.
		num2 = (float)num3 * 60f / (float)powerExchangerComponent.maxPoolEnergy;
		int num4 = (int)num;
		for (int j = 0; j < speedArrows.Length; j++)
		{
			speedArrows[j].color = ((j == num4 && num2 > 0.1f) ? marqueeOnColor : marqueeOffColor);
		}
		// Per-tick energy ×60 gives a per-second value, formatted into the preallocated builders.
		StringBuilderUtility.WriteKMG(sb1, 8, num3 * 60, true);
		StringBuilderUtility.WriteKMG(sb2, 8, powerExchangerComponent.energyPerTick * 60, true);
		powerTextValue1.text = sb1.ToString();
		powerTextValue2.text = sb2.ToString();
		if (num2 > 0.1f)
		{
			powerTextValue1.color = powerNormalColor;
			powerTextValue2.color = powerNormalColor;
		}
		else
		{
			powerTextValue1.color = powerLowColor;
			powerTextValue2.color = powerLowColor;
		}
		// Tips fall back to item id 0 when the slot's item has no prototype.
		ItemProto itemProto = LDB.items.Select(powerExchangerComponent.emptyId);
		ItemProto itemProto2 = LDB.items.Select(powerExchangerComponent.fullId);
		emptyUIButton.tips.itemId = ((itemProto == null) ? 0 : itemProto.ID);
		emptyUIButton.tips.itemInc = powerExchangerComponent.emptyInc;
		emptyUIButton.tips.itemCount = powerExchangerComponent.emptyCount;
		emptyUIButton.tips.type = UIButton.ItemTipType.Item;
		fullUIButton.tips.itemId = ((itemProto2 == null) ? 0 : itemProto2.ID);
		fullUIButton.tips.itemInc = powerExchangerComponent.fullInc;
		fullUIButton.tips.itemCount = powerExchangerComponent.fullCount;
		fullUIButton.tips.type = UIButton.ItemTipType.Item;
		emptyCountText.text = powerExchangerComponent.emptyCount.ToString();
		fullCountText.text = powerExchangerComponent.fullCount.ToString();
		emptyIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
		fullIcon.sprite = ((itemProto2 == null) ? null : itemProto2.iconSprite);
		// Average proliferator points per item, capped at 10 as the index into fastIncArrowTable.
		// For example, inc 40 over 20 items gives 2. A table result of 1, 2 or 3 shows exactly
		// that one arrow; any other value hides all three.
		int num5 = ((powerExchangerComponent.emptyCount > 0 && powerExchangerComponent.emptyInc > 0) ? (powerExchangerComponent.emptyInc / powerExchangerComponent.emptyCount) : 0);
		int num6 = Cargo.fastIncArrowTable[((num5 <= 10) ? num5 : 10)];
		emptyIncs[0].enabled = num6 == 1;
		emptyIncs[1].enabled = num6 == 2;
		emptyIncs[2].enabled = num6 == 3;
		int num7 = ((powerExchangerComponent.fullCount > 0 && powerExchangerComponent.fullInc > 0) ? (powerExchangerComponent.fullInc / powerExchangerComponent.fullCount) : 0);
		int num8 = Cargo.fastIncArrowTable[((num7 <= 10) ? num7 : 10)];
		fullIncs[0].enabled = num8 == 1;
		fullIncs[1].enabled = num8 == 2;
		fullIncs[2].enabled = num8 == 3;
		// Each mode button lights when either state matches it. The tap color takes the first lit
		// mode in order 1, 2, 3.
		bool highlighted = (exchangerMode1UIButton.highlighted = flag || flag4);
		bool highlighted2 = (exchangerMode2UIButton.highlighted = flag2 || flag5);
		bool highlighted3 = (exchangerMode3UIButton.highlighted = flag3 || flag6);
		if (highlighted)
		{
			tap.color = mode1TapColor;
		}
		else if (highlighted2)
		{
			tap.color = mode2TapColor;
		}
		else if (highlighted3)
		{
			tap.color = mode3TapColor;
		}
		// The warning appears at 20 items, the same cap the click handler fills to.
		bool gameObject = powerExchangerComponent.emptyCount >= 20;
		bool gameObject2 = powerExchangerComponent.fullCount >= 20;
		emptyCountWarning.gameObject.SetActive(gameObject);
		fullCountWarning.gameObject.SetActive(gameObject2);
		fadeTarget = ((powerNetwork.energyExport > 0) ? 1 : 0);
		DoFade();
		// Sizes are rounded to whole units so the window edge does not land between pixels.
		rectTransform.sizeDelta = new Vector2(Mathf.Round(rectTransform.sizeDelta.x), Mathf.Round(toHeight));
	}

	public void DoFade()
	{
		// Moves 20% of the remaining gap per call. From fade 0 toward 1 this gives 0.2, 0.36,
		// 0.488…, so the height goes 494, 497.2, 499.76… toward 510.
		fade = Mathf.Lerp(fade, fadeTarget, 0.2f);
		toHeight = defaultHeight + (fade - 0f) * 20f;
	}

	private void OnExchangerIdChange()
	{
		if (!active)
		{
			return;
		}
		if (exchangerId == 0 || factory == null)
		{
			_Close();
			return;
		}
		PowerExchangerComponent powerExchangerComponent = powerSystem.excPool[exchangerId];
		if (powerExchangerComponent.id != exchangerId)
		{
			_Close();
			return;
		}
		// Title comes from the prototype of the entity that owns the exchanger.
		ItemProto itemProto = LDB.items.Select(factory.entityPool[powerExchangerComponent.entityId].protoId);
		titleText.text = itemProto.name;
		defaultHeight = 490f;
		// Same arrow calculation as _OnUpdate, so the arrows are right as soon as the id changes.
		int num = ((powerExchangerComponent.emptyCount > 0 && powerExchangerComponent.emptyInc > 0) ? (powerExchangerComponent.emptyInc / powerExchangerComponent.emptyCount) : 0);
		int num2 = Cargo.fastIncArrowTable[((num <= 10) ? num : 10)];
		emptyIncs[0].enabled = num2 == 1;
		emptyIncs[1].enabled = num2 == 2;
		emptyIncs[2].enabled = num2 == 3;
		int num3 = ((powerExchangerComponent.fullCount > 0 && powerExchangerComponent.fullInc > 0) ? (powerExchangerComponent.fullInc / powerExchangerComponent.fullCount) : 0);
		int num4 = Cargo.fastIncArrowTable[((num3 <= 10) ? num3 : 10)];
		fullIncs[0].enabled = num4 == 1;
		fullIncs[1].enabled = num4 == 2;
		fullIncs[2].enabled = num4 == 3;
	}

	public void OnEmptyOrFullUIButtonClick(int itemId)
	{
		if (exchangerId == 0 || factory == null || player == null)
		{
			return;
		}
		PowerExchangerComponent powerExchangerComponent = powerSystem.excPool[exchangerId];
		if (powerExchangerComponent.id != exchangerId)
		{
			return;
		}
		// A hand holding an item id with zero count is just cleared; nothing is inserted.
		if (player.inhandItemId > 0 && player.inhandItemCount == 0)
		{
			player.SetHandItems(0, 0, 0);
			return;
		}
		if (player.inhandItemId > 0 && player.inhandItemCount > 0)
		{
			// Only the item matching the clicked slot can be inserted.
			if (player.inhandItemId != itemId)
			{
				return;
			}
			int num = 0;
			if (itemId == powerExchangerComponent.emptyId)
			{
				// Free space up to 20. With 15 in the slot and 10 in hand, 5 are moved.
				num = 20 - powerExchangerComponent.emptyCount;
			}
			else if (itemId == powerExchangerComponent.fullId)
			{
				num = 20 - powerExchangerComponent.fullCount;
			}
			if (num < 0)
			{
				num = 0;
			}
			int num2 = ((player.inhandItemCount < num) ? player.inhandItemCount : num);
			if (num2 <= 0)
			{
				// Nothing fits, so a "slot full" tip is shown instead.
				UIRealtimeTip.Popup("栏位已满".Translate());
				return;
			}
			int num3 = player.inhandItemCount;
			int num4 = player.inhandItemInc;
			int num5 = num2;
			// Works on local copies of the hand count and inc; num6 is the share of proliferator
			// points that goes with the num5 items.
			int num6 = split_inc(ref num3, ref num4, num5);
			if (itemId == powerExchangerComponent.emptyId)
			{
				// New totals add to the counts read before the insert.
				powerSystem.excPool[exchangerId].SetEmptyCount(num5 + powerExchangerComponent.emptyCount, num6 + powerExchangerComponent.emptyInc);
			}
			else if (itemId == powerExchangerComponent.fullId)
			{
				powerSystem.excPool[exchangerId].SetFullCount(num5 + powerExchangerComponent.fullCount, num6 + powerExchangerComponent.fullInc);
			}
			// The hand loses the moved items and their points; an emptied hand is then fully
			// reset.
			player.AddHandItemCount_Unsafe(-num5);
			player.SetHandItemInc_Unsafe(player.inhandItemInc - num6);
			if (player.inhandItemCount <= 0)
			{
				player.SetHandItemId_Unsafe(0);
				player.SetHandItemCount_Unsafe(0);
				player.SetHandItemInc_Unsafe(0);
			}
		}
		else
		{
			// Taking items out requires a completely empty hand.
			if (player.inhandItemId != 0 || player.inhandItemCount != 0)
			{
				return;
			}
			bool flag = itemId == powerExchangerComponent.emptyId;
			int num7 = (flag ? powerExchangerComponent.emptyCount : powerExchangerComponent.fullCount);
			int num8 = (flag ? powerExchangerComponent.emptyInc : powerExchangerComponent.fullInc);
			// With Ctrl or Shift the stack goes to the inventory; otherwise the whole stack goes
			// into the hand.
			if (VFInput.control || VFInput.shift)
			{
				int num9 = player.TryAddItemToPackage(itemId, num7, num8);
				if (num9 > 0)
				{
					UIItemup.Up(itemId, num9);
				}
			}
			else
			{
				player.SetHandItemId_Unsafe(itemId);
				player.SetHandItemCount_Unsafe(num7);
				player.SetHandItemInc_Unsafe(num8);
			}
			// The clicked slot is emptied after its contents have been taken.
			if (itemId == powerExchangerComponent.emptyId)
			{
				powerSystem.excPool[exchangerId].SetEmptyCount(0, 0);
			}
			else if (itemId == powerExchangerComponent.fullId)
			{
				powerSystem.excPool[exchangerId].SetFullCount(0, 0);
			}
		}
	}

	public void OnPlayerIntendToTransferItems(int _itemId, int _itemCount, int _itemInc)
	{
		// Count and inc are ignored; the intent acts as a click on the slot holding that item.
		OnEmptyOrFullUIButtonClick(_itemId);
	}

	public void OnModeButtonClick(int targetState)
	{
		// Only the target is set; the next _OnUpdate reflects it in the highlights and
		// transitions.
		powerSystem.excPool[exchangerId].targetState = targetState;
	}

	/// <summary>
	/// Splits m proliferator points over n items when p items are taken. Each taken item gets the
	/// floor average, plus any remainder beyond one extra point for each remaining item. For n=10,
	/// m=25, p=8: the average is 2 and the remainder 5; after the take n becomes 2 and 5−2=3, so
	/// 16+3=19 is returned and 6 stay in m. If n is 0, it returns 0 and leaves n and m unchanged.
	/// </summary>
	private int split_inc(ref int n, ref int m, int p)
	{
		if (n == 0)
		{
			return 0;
		}
		int num = m / n;
		int num2 = m - num * n;
		n -= p;
		num2 -= n;
		num = ((num2 > 0) ? (num * p + num2) : (num * p));
		m -= num;
		return num;
	}
}
