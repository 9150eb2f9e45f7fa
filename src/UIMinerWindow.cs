/*
 * Drives an inspection window for one miner on the local planet's factory. Opening binds the
 * factory, its factory and power systems and the main player, and shows the player's package in an
 * inventory grid. Every update re-reads the miner component by id, closes the window if that slot
 * no longer holds this id, and rebuilds the product, vein, speed, power and state readouts from
 * it. Clicking the product icon moves the miner's buffered output into the player's package, and
 * the alarm button toggles the entity's warning. Closing clears the inspect target if it is this
 * miner and drops all references.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIMinerWindow : ManualBehaviour
{
	[SerializeField]
	public RectTransform windowTrans;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Image powerIcon;

	[SerializeField]
	public Text powerText;

	[SerializeField]
	public Text stateText;

	[SerializeField]
	public Text coverText;

	[SerializeField]
	public UIButton alarmSwitchButton;

	[SerializeField]
	public Text alarmSwitchText;

	[SerializeField]
	public Image productIcon;

	[SerializeField]
	public Image progressCircle;

	[SerializeField]
	public Text productCountText;

	[SerializeField]
	public UIButton productIconButton;

	[SerializeField]
	public RectTransform speedGroup;

	[SerializeField]
	public Image[] speedArrows;

	[SerializeField]
	public Text speedText;

	[SerializeField]
	public RectTransform veinGroup;

	[SerializeField]
	public Image veinIcon;

	[SerializeField]
	public Text veinAmountText;

	[SerializeField]
	public Text veinEstText;

	[SerializeField]
	public UIStorageGrid playerInventory;

	[Header("Colors & Settings")]
	[SerializeField]
	public Color powerNormalColor;

	[SerializeField]
	public Color powerLowColor;

	[SerializeField]
	public Color powerNormalIconColor;

	[SerializeField]
	public Color powerLowIconColor;

	[SerializeField]
	public Color powerOffColor;

	[SerializeField]
	public Color idleColor;

	[SerializeField]
	public Color workNormalColor;

	[SerializeField]
	public Color workStoppedColor;

	[SerializeField]
	public Color marqueeOnColor;

	[SerializeField]
	public Color marqueeOffColor;

	/// <summary>
	/// Zero means no miner is shown; _OnClose writes this field directly, so the change handler is
	/// skipped there.
	/// </summary>
	private int _minerId;

	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public PowerSystem powerSystem;

	public Player player;

	/// <summary>
	/// Both builders get space-filled templates in _OnInit, and the update overwrites their
	/// characters in place each frame instead of building new strings.
	/// </summary>
	private StringBuilder veinAmountSB;

	private StringBuilder powerServedSB;

	/// <summary>
	/// The setter calls OnMinerIdChange even when the value is unchanged, so reassigning the same
	/// id re-validates it and refreshes the title.
	/// </summary>
	public int minerId
	{
		get
		{
			return _minerId;
		}
		set
		{
			_minerId = value;
			OnMinerIdChange();
		}
	}

	protected override void _OnCreate()
	{
		playerInventory._Create();
	}

	protected override void _OnDestroy()
	{
		playerInventory._Destroy();
	}

	protected override bool _OnInit()
	{
		veinAmountSB = new StringBuilder("         ", 10);
		// The fixed 'W' and '%' characters stay put while the update writes the power figure and
		// the percentage into the blanks in front of them.
		powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		productIconButton.button.onClick.AddListener(OnProductIconClick);
		alarmSwitchButton.onClick += OnAlarmSwitchButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		productIconButton.button.onClick.RemoveListener(OnProductIconClick);
		alarmSwitchButton.onClick -= OnAlarmSwitchButtonClick;
	}

	protected override void _OnOpen()
	{
		// Without a local planet factory the references stay null, and the first _OnUpdate closes
		// the window because factory is null.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			factory = GameMain.localPlanet.factory;
			factorySystem = factory.factorySystem;
			powerSystem = factory.powerSystem;
			player = GameMain.mainPlayer;
			playerInventory._Init(player.package);
			playerInventory._Open();
			// The id may have been set while the window was inactive, when the handler returned
			// early, so the title is refreshed here once the factory is bound.
			OnMinerIdChange();
		}
		// Moving to the last sibling draws this window above the other windows under the same
		// parent.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (minerId != 0 && factory != null)
		{
			PlayerAction_Inspect actionInspect = player.controller.actionInspect;
			// The inspect target is cleared only when it is an entity belonging to this miner, so
			// closing leaves the inspection of any other building alone.
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && factory.entityPool[actionInspect.inspectId].minerId == minerId)
			{
				actionInspect.InspectNothing();
			}
		}
		playerInventory._Close();
		playerInventory._Free();
		_minerId = 0;
		factory = null;
		factorySystem = null;
		powerSystem = null;
		player = null;
	}

	private void OnMinerIdChange()
	{
		// While inactive there is no factory to read; _OnOpen calls this again after binding.
		if (!active)
		{
			return;
		}
		if (minerId == 0 || factory == null)
		{
			_Close();
			return;
		}
		// The pool is indexed by miner id, and an entry whose id differs means the slot was freed
		// or reused, so the window closes rather than show another miner.
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		if (minerComponent.id != minerId)
		{
			_Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(factory.entityPool[minerComponent.entityId].protoId);
		titleText.text = itemProto.name;
	}

	protected override void _OnUpdate()
	{
		if (minerId == 0 || factory == null)
		{
			_Close();
			return;
		}
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		if (minerComponent.id != minerId)
		{
			_Close();
			return;
		}
		playerInventory._Update();
		// The height grows 50 per inventory row over a base of 220; for example, 3 rows give 370.
		windowTrans.sizeDelta = new Vector2(windowTrans.sizeDelta.x, playerInventory.rowCount * 50 + 220);
		bool highlighted = factory.entityPool[minerComponent.entityId].warningId > 0;
		alarmSwitchButton.highlighted = highlighted;
		alarmSwitchText.text = Localization.Translate(highlighted ? "警报开" : "警报关");
		VeinData[] veinPool = factory.veinPool;
		// With no covered veins, veinId falls back to 0, and entry 0 of veinPool is then read for
		// the product.
		int veinId = ((minerComponent.veinCount == 0) ? 0 : minerComponent.veins[minerComponent.currentVeinIndex]);
		int productId = minerComponent.productId;
		// The miner's own productId wins; otherwise the current vein's product is shown. Water
		// miners always use their own productId, even when it is 0.
		if (productId == 0)
		{
			productId = veinPool[veinId].productId;
		}
		if (minerComponent.type == EMinerType.Water)
		{
			productId = minerComponent.productId;
		}
		ItemProto itemProto = LDB.items.Select(productId);
		// The icon appears whenever a product is resolved, but the button below is interactable
		// only when the miner actually holds a positive count.
		if (productId != 0)
		{
			productIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
			productIcon.enabled = true;
			productIconButton.tips.itemId = productId;
			productIconButton.tips.itemInc = 0;
			productIconButton.tips.itemCount = 0;
			productIconButton.tips.type = UIButton.ItemTipType.Item;
			productIconButton.tips.corner = 2;
			productIconButton.tips.delay = 0.2f;
		}
		else
		{
			productIcon.sprite = null;
			productIcon.enabled = false;
			productIconButton.tips.itemId = 0;
			productIconButton.tips.itemInc = 0;
			productIconButton.tips.itemCount = 0;
			productIconButton.tips.type = UIButton.ItemTipType.Item;
		}
		if (minerComponent.productId > 0 && minerComponent.productCount > 0)
		{
			productIconButton.button.interactable = true;
			productCountText.text = minerComponent.productCount.ToString();
		}
		else
		{
			productIconButton.button.interactable = false;
			productCountText.text = "";
		}
		// Only non-vein, non-oil miners set the vein icon here; water miners show the planet's
		// water item, and the vein and oil branches below set their own icons.
		if (minerComponent.type != EMinerType.Vein && minerComponent.type != EMinerType.Oil)
		{
			if (minerComponent.type == EMinerType.Water)
			{
				ItemProto waterItemProto = LDB.items.Select(factory.planet.waterItemId);
				if (waterItemProto != null)
				{
					veinIcon.sprite = waterItemProto.iconSprite;
				}
				else
				{
					veinIcon.sprite = null;
				}
			}
			else
			{
				veinIcon.sprite = null;
			}
		}
		PowerConsumerComponent powerConsumerComponent = powerSystem.consumerPool[minerComponent.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = powerSystem.netPool[networkId];
		// The ratio is 0 when the consumer has no network or the pool entry is null. Throughout
		// the update, exactly 1 counts as full power, at least 0.1 as low power, and below 0.1 as
		// unpowered.
		float consumerRatio = ((powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f);
		if (minerComponent.type == EMinerType.Vein)
		{
			coverText.text = Localization.Translate("覆盖矿") + minerComponent.veinCount + Localization.Translate("个矿脉");
			if (veinId == 0)
			{
				speedGroup.gameObject.SetActive(value: false);
				veinGroup.gameObject.SetActive(value: false);
				veinAmountText.text = "";
				speedText.text = "";
			}
			else
			{
				speedGroup.gameObject.SetActive(value: true);
				veinGroup.gameObject.SetActive(value: true);
				VeinData veinData = veinPool[veinId];
				VeinProto veinProto = LDB.veins.Select((int)veinData.type);
				if (veinProto != null)
				{
					veinIcon.sprite = veinProto.iconSprite;
					veinIcon.color = new Color32(150, 150, 150, byte.MaxValue);
				}
				else
				{
					veinIcon.sprite = null;
					veinIcon.color = new Color32(0, 0, 0, 0);
				}
				// Only covered veins of the same type as the current vein are summed; for example,
				// two iron veins of 1000 and 500 plus a copper vein give 1500.
				long totalAmount = 0L;
				for (int i = 0; i < minerComponent.veinCount; i++)
				{
					int coveredVeinId = minerComponent.veins[i];
					if (veinPool[coveredVeinId].type == veinData.type)
					{
						totalAmount += veinPool[coveredVeinId].amount;
					}
				}
				// With infinite resources the amount is left blank.
				if (GameMain.data.gameDesc.isInfiniteResource)
				{
					veinAmountText.text = "";
				}
				else
				{
					StringBuilderUtility.WriteKMG(veinAmountSB, 8, totalAmount, false);
					veinAmountText.text = veinAmountSB.ToString();
				}
			}
			veinEstText.gameObject.SetActive(value: false);
		}
		else if (minerComponent.type == EMinerType.Oil)
		{
			coverText.text = "";
			if (veinId == 0)
			{
				speedGroup.gameObject.SetActive(value: false);
				veinGroup.gameObject.SetActive(value: false);
				veinAmountText.text = "";
				speedText.text = "";
				veinEstText.gameObject.SetActive(value: false);
			}
			else
			{
				speedGroup.gameObject.SetActive(value: true);
				veinGroup.gameObject.SetActive(value: true);
				VeinData oilVein = veinPool[veinId];
				VeinProto oilVeinProto = LDB.veins.Select((int)oilVein.type);
				if (oilVeinProto != null)
				{
					veinIcon.sprite = oilVeinProto.iconSprite;
					veinIcon.color = new Color32(150, 150, 150, byte.MaxValue);
				}
				else
				{
					veinIcon.sprite = null;
					veinIcon.color = new Color32(0, 0, 0, 0);
				}
				// The oil vein's amount times oilSpeedMultiplier is shown as a per-second rate
				// with four decimals.
				veinAmountText.text = (oilVein.amount * VeinData.oilSpeedMultiplier).ToString("0.0000") + "/s";
				if (minerComponent.workstate == EWorkState.Running && consumerRatio >= 0.1f)
				{
					float resourceMultiplier = factory.gameData.gameDesc.resourceMultiplier;
					// Above 99.5 the multiplier jumps to 100000; with speed scale, cost rate and
					// consumer ratio all at 1, halvingFactor then becomes about 249,000, which is
					// past the 10000 cutoff, so the estimate is hidden.
					if (resourceMultiplier > 99.5f)
					{
						resourceMultiplier = 100000f;
					}
					float clampedMultiplier = resourceMultiplier;
					if (clampedMultiplier < 0.41666666f)
					{
						clampedMultiplier = 0.41666666f;
					}
					float miningSpeedScale = factory.gameData.history.miningSpeedScale;
					// The factor rises with the resource multiplier and falls as mining speed
					// scale, mining cost rate or served power ratio rise.
					float halvingFactor = clampedMultiplier / 0.40111667f / miningSpeedScale / factory.gameData.history.miningCostRate / consumerRatio;
					if (halvingFactor < 10000f && minerComponent.workstate == EWorkState.Running)
					{
						float halvingEstimate = 4.8134f * halvingFactor;
						veinEstText.gameObject.SetActive(value: true);
						veinEstText.text = string.Format(Localization.Translate("采集减半"), halvingEstimate);
					}
					else
					{
						veinEstText.gameObject.SetActive(value: false);
					}
				}
				else
				{
					veinEstText.gameObject.SetActive(value: false);
				}
			}
		}
		else if (minerComponent.type == EMinerType.Water)
		{
			coverText.text = "";
			speedGroup.gameObject.SetActive(value: true);
			veinGroup.gameObject.SetActive(value: true);
			veinIcon.color = new Color32(150, 150, 150, byte.MaxValue);
			veinAmountText.text = "";
			veinEstText.gameObject.SetActive(value: false);
		}
		// For example, a period of 1,200,000 gives 2 seconds per cycle and 30 cycles per minute
		// before speedFactor scales it.
		float periodSeconds = (float)((double)minerComponent.period / 600000.0);
		float perMinute = 60f / periodSeconds;
		// For example, speed 10000 with damper, ratio and speed scale all at 1 gives 1; a vein
		// miner covering 4 veins then shows 120 per minute.
		float speedFactor = (float)(0.0001 * (double)minerComponent.speed * (double)minerComponent.speedDamper * (double)consumerRatio * GameMain.history.miningSpeedScale);
		if (minerComponent.type == EMinerType.Vein)
		{
			speedFactor *= minerComponent.veinCount;
		}
		else if (minerComponent.type == EMinerType.Oil)
		{
			// For oil miners the rate scales with the current vein's amount, read from
			// veinPool[veinId] even when veinId is 0.
			speedFactor *= (float)((double)veinPool[veinId].amount * (double)VeinData.oilSpeedMultiplier);
		}
		// Idle or lower states, and power below 0.1, show 0 per minute whatever the other factors
		// are.
		if (minerComponent.workstate <= EWorkState.Idle || consumerRatio < 0.1f)
		{
			speedFactor = 0f;
		}
		perMinute *= speedFactor;
		speedText.text = perMinute.ToString("0.0") + Localization.Translate("每分钟");
		float progress = Mathf.Clamp01((float)((double)minerComponent.time / (double)minerComponent.period));
		progressCircle.fillAmount = progress;
		// The 0.999 keeps a full cycle from giving an index equal to the array length; for
		// example, 4 arrows at progress 0.5 give 1.998, so arrow 1 is lit.
		int marqueeIndex = (int)(progress * 0.999f * (float)speedArrows.Length) % speedArrows.Length;
		for (int i = 0; i < speedArrows.Length; i++)
		{
			// The lit arrow shows only while the miner is past Idle and powered, so a stalled
			// miner shows every arrow off.
			speedArrows[i].color = ((i == marqueeIndex && minerComponent.workstate > EWorkState.Idle && consumerRatio >= 0.1f) ? marqueeOnColor : marqueeOffColor);
		}
		// The required energy is scaled by 60 and by the served ratio; for example, 5000 at ratio
		// 0.5 gives 150000, and the percentage field receives 50.
		long usage = (long)((double)(powerConsumerComponent.requiredEnergy * 60) * (double)consumerRatio);
		StringBuilderUtility.WriteKMG(powerServedSB, 8, usage, false);
		StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(consumerRatio * 100f), 1, ' ');
		if (consumerRatio == 1f)
		{
			powerText.text = powerServedSB.ToString();
			powerIcon.color = powerNormalIconColor;
			powerText.color = powerNormalColor;
		}
		else if (consumerRatio >= 0.1f)
		{
			powerText.text = powerServedSB.ToString();
			powerIcon.color = powerLowIconColor;
			powerText.color = powerLowColor;
		}
		else
		{
			powerText.text = Localization.Translate("未供电");
			powerIcon.color = Color.clear;
			powerText.color = powerOffColor;
		}
		// Work states with no case here leave stateText as the previous frame set it.
		switch (minerComponent.workstate)
		{
		case EWorkState.Idle:
			stateText.text = Localization.Translate("无矿物");
			stateText.color = idleColor;
			break;
		case EWorkState.Lack:
			stateText.text = Localization.Translate("缺少原材料");
			stateText.color = workStoppedColor;
			break;
		case EWorkState.Full:
			stateText.text = Localization.Translate("产物堆积");
			stateText.color = workStoppedColor;
			break;
		case EWorkState.Running:
		case EWorkState.Outputing:
			if (consumerRatio == 1f)
			{
				stateText.text = Localization.Translate("正常运转");
				stateText.color = workNormalColor;
			}
			else if (consumerRatio >= 0.1f)
			{
				stateText.text = Localization.Translate("电力不足");
				stateText.color = powerLowColor;
			}
			else
			{
				stateText.text = Localization.Translate("停止运转");
				stateText.color = powerOffColor;
			}
			break;
		}
		veinEstText.rectTransform.anchoredPosition = (GameMain.history.TechUnlocked(3601) ? new Vector2(-32f, -20f) : new Vector2(15f, -2f));
	}

	private void OnProductIconClick()
	{
		if (minerId == 0 || factory == null)
		{
			return;
		}
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		if (minerComponent.id != minerId)
		{
			return;
		}
		// With nothing buffered there is nothing to hand over, so the click does nothing.
		if (minerComponent.productId == 0 || minerComponent.productCount == 0)
		{
			return;
		}
		// Taking is refused while the player holds an item in hand, and a popup explains why.
		if (player.inhandItemId > 0)
		{
			UIRealtimeTip.Popup(Localization.Translate("不能手动放入物品"));
			return;
		}
		int remainInc = player.TryAddItemToPackage(minerComponent.productId, minerComponent.productCount, 0, throwTrash: false);
		// The miner's buffer is zeroed whatever TryAddItemToPackage returns; a positive return
		// value is passed to UIItemup.Up with the product id.
		factorySystem.minerPool[minerId].productCount = 0;
		factorySystem.minerPool[minerId].productId = 0;
		if (remainInc > 0)
		{
			UIItemup.Up(minerComponent.productId, remainInc);
		}
	}

	private void OnAlarmSwitchButtonClick(int obj)
	{
		if (minerId == 0 || factory == null)
		{
			return;
		}
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		if (minerComponent.id != minerId)
		{
			return;
		}
		// A positive warningId counts as alarm on, the same test the update uses to highlight the
		// button, so each click switches it to the other state.
		if (factory.entityPool[minerComponent.entityId].warningId > 0)
		{
			factory.DisableEntityWarning(minerComponent.entityId);
			return;
		}
		factory.EnableEntityWarning(minerComponent.entityId);
	}
}
