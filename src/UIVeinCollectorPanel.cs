/*
 * Runs the inspection panel for one miner on the local planet, chosen by minerId. _OnOpen caches
 * the planet's factory, factory system, power system and player. Each _OnUpdate re-reads the miner
 * from the pool and closes the panel once the id no longer matches its slot. It then redraws the
 * product, the vein readout, the mining rate, the power supply and the work state. Two button
 * handlers act on the same miner: one moves its buffered product into the player's inventory, and
 * the other toggles the entity's warning. _OnClose clears the cached references and the id. Every
 * method checks minerId and factory before touching the pools.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIVeinCollectorPanel : ManualBehaviour
{
	public int minerId
	{
		get
		{
			return this._minerId;
		}
		// Assigning an id validates it at once. While the panel is open, a bad id closes the
		// panel.
		set
		{
			this._minerId = value;
			this.OnMinerIdChange();
		}
	}

	protected override bool _OnInit()
	{
		// Both builders are reused every frame. Their space-filled templates give
		// StringBuilderUtility fixed slots to fill: the amount in the first one, and the energy,
		// the W unit and the percentage in the second.
		this.veinAmountSB = new StringBuilder("         ", 10);
		this.powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		this.productIconButton.button.onClick.AddListener(new UnityAction(this.OnProductIconClick));
		this.alarmSwitchButton.onClick += this.OnAlarmSwitchButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		this.productIconButton.button.onClick.RemoveListener(new UnityAction(this.OnProductIconClick));
		this.alarmSwitchButton.onClick -= this.OnAlarmSwitchButtonClick;
	}

	protected override void _OnOpen()
	{
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.factorySystem = this.factory.factorySystem;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			this.OnMinerIdChange();
		}
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		this._minerId = 0;
		this.factory = null;
		this.factorySystem = null;
		this.powerSystem = null;
		this.player = null;
	}

	/// <summary>
	/// Only acts while the panel is open. An id of zero, no factory, or a pool slot whose id
	/// differs (a freed or reused slot) closes the panel.
	/// </summary>
	private void OnMinerIdChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.minerId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		if (this.factorySystem.minerPool[this.minerId].id != this.minerId)
		{
			this._Close();
			return;
		}
	}

	protected override void _OnUpdate()
	{
		if (this.minerId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		MinerComponent minerComponent = this.factorySystem.minerPool[this.minerId];
		if (minerComponent.id != this.minerId)
		{
			this._Close();
			return;
		}
		bool flag = this.factory.entityPool[minerComponent.entityId].warningId > 0;
		this.alarmSwitchButton.highlighted = flag;
		this.alarmSwitchText.text = (flag ? "警报开" : "警报关").Translate();
		VeinData[] veinPool = this.factory.veinPool;
		// num is the vein id now being mined, or 0 when the miner covers no veins.
		int num = (minerComponent.veinCount == 0) ? 0 : minerComponent.veins[minerComponent.currentVeinIndex];
		int num2 = minerComponent.productId;
		// The miner's own product wins. If it has none, the current vein's product is used. Water
		// miners always use their own.
		if (num2 == 0)
		{
			num2 = veinPool[num].productId;
		}
		if (minerComponent.type == EMinerType.Water)
		{
			num2 = minerComponent.productId;
		}
		ItemProto itemProto = LDB.items.Select(num2);
		if (num2 != 0)
		{
			this.productIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
			this.productIcon.enabled = true;
			this.productIconButton.tips.itemId = num2;
			this.productIconButton.tips.itemInc = 0;
			this.productIconButton.tips.type = UIButton.ItemTipType.Item;
			this.productIconButton.tips.corner = 2;
			this.productIconButton.tips.delay = 0.2f;
		}
		else
		{
			this.productIcon.sprite = null;
			this.productIcon.enabled = false;
			this.productIconButton.tips.itemId = 0;
			this.productIconButton.tips.itemInc = 0;
			this.productIconButton.tips.type = UIButton.ItemTipType.Item;
		}
		// The product group and the clickable icon appear only while the miner holds a buffered
		// product.
		this.productGroup.SetActive(minerComponent.productId > 0 && minerComponent.productCount > 0);
		if (minerComponent.productId > 0 && minerComponent.productCount > 0)
		{
			this.productIconButton.button.interactable = true;
			this.productCountText.text = minerComponent.productCount.ToString();
		}
		else
		{
			this.productIconButton.button.interactable = false;
			this.productCountText.text = "";
		}
		if (minerComponent.type != EMinerType.Vein && minerComponent.type != EMinerType.Oil)
		{
			if (minerComponent.type == EMinerType.Water)
			{
				ItemProto itemProto2 = LDB.items.Select((int)this.factory.planet.waterItemId);
				if (itemProto2 != null)
				{
					this.veinIcon.sprite = itemProto2.iconSprite;
				}
				else
				{
					this.veinIcon.sprite = null;
				}
			}
			else
			{
				this.veinIcon.sprite = null;
			}
		}
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[minerComponent.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// The supply ratio is 0 when the miner has no network, whose id is 0. This ratio drives
		// the rate, the estimate, the power text and the state colour below.
		float num3 = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		if (minerComponent.type == EMinerType.Vein)
		{
			this.coverText.text = "覆盖矿".Translate() + minerComponent.veinCount.ToString() + "个矿脉".Translate();
			if (num == 0)
			{
				this.veinGroup.gameObject.SetActive(false);
				this.veinAmountText.text = "";
				this.speedText.text = "";
			}
			else
			{
				this.veinGroup.gameObject.SetActive(true);
				VeinData veinData = veinPool[num];
				VeinProto veinProto = LDB.veins.Select((int)veinData.type);
				if (veinProto != null)
				{
					this.veinIcon.sprite = veinProto.iconSprite;
					this.veinIcon.color = new Color32(150, 150, 150, byte.MaxValue);
				}
				else
				{
					this.veinIcon.sprite = null;
					this.veinIcon.color = new Color32(0, 0, 0, 0);
				}
				// Sums only the veins of the same type as the current one. For example, with iron,
				// iron and copper veins while mining iron, only the two iron amounts are added.
				// Amounts are hidden for infinite-resource games.
				long num4 = 0L;
				for (int i = 0; i < minerComponent.veinCount; i++)
				{
					int num5 = minerComponent.veins[i];
					if (veinPool[num5].type == veinData.type)
					{
						num4 += veinPool[num5].amount;
					}
				}
				if (GameMain.data.gameDesc.isInfiniteResource)
				{
					this.veinAmountText.text = "";
				}
				else
				{
					StringBuilderUtility.WriteKMG(this.veinAmountSB, 8, num4, false);
					this.veinAmountText.text = this.veinAmountSB.ToString();
				}
			}
			this.veinEstText.gameObject.SetActive(false);
		}
		else if (minerComponent.type == EMinerType.Oil)
		{
			this.coverText.text = "";
			if (num == 0)
			{
				this.veinGroup.gameObject.SetActive(false);
				this.veinAmountText.text = "";
				this.speedText.text = "";
				this.veinEstText.gameObject.SetActive(false);
			}
			else
			{
				this.veinGroup.gameObject.SetActive(true);
				VeinData veinData2 = veinPool[num];
				VeinProto veinProto2 = LDB.veins.Select((int)veinData2.type);
				if (veinProto2 != null)
				{
					this.veinIcon.sprite = veinProto2.iconSprite;
					this.veinIcon.color = new Color32(150, 150, 150, byte.MaxValue);
				}
				else
				{
					this.veinIcon.sprite = null;
					this.veinIcon.color = new Color32(0, 0, 0, 0);
				}
				this.veinAmountText.text = (veinData2.amount * VeinData.oilSpeedMultiplier).ToString("0.0000") + "/s";
				// The estimate needs a running miner with at least 10% power. The resource
				// multiplier is raised to a floor of 0.41666666, and a value above 99.5 becomes
				// 100000. With the multiplier, mining speed scale, cost rate and ratio all at 1,
				// num8 = 1 / 0.40111667 ≈ 2.49, and the text shows about 12.0. With the 100000
				// case, num8 exceeds 10000 and the estimate is hidden.
				if (minerComponent.workstate == EWorkState.Running && num3 >= 0.1f)
				{
					float num6 = this.factory.gameData.gameDesc.resourceMultiplier;
					if (num6 > 99.5f)
					{
						num6 = 100000f;
					}
					float num7 = num6;
					if (num7 < 0.41666666f)
					{
						num7 = 0.41666666f;
					}
					float miningSpeedScale = this.factory.gameData.history.miningSpeedScale;
					float num8 = num7 / 0.40111667f / miningSpeedScale / this.factory.gameData.history.miningCostRate / num3;
					if (num8 < 10000f && minerComponent.workstate == EWorkState.Running)
					{
						float num9 = 4.8134f * num8;
						this.veinEstText.gameObject.SetActive(true);
						this.veinEstText.text = string.Format("采集减半".Translate(), num9);
					}
					else
					{
						this.veinEstText.gameObject.SetActive(false);
					}
				}
				else
				{
					this.veinEstText.gameObject.SetActive(false);
				}
			}
		}
		else if (minerComponent.type == EMinerType.Water)
		{
			this.coverText.text = "";
			this.veinGroup.gameObject.SetActive(true);
			this.veinIcon.color = new Color32(150, 150, 150, byte.MaxValue);
			this.veinAmountText.text = "";
			this.veinEstText.gameObject.SetActive(false);
		}
		// Items per minute equal 60 / (period / 600000) times num12. For example, a period of
		// 600000 with speed 10000, damper 1, full power, scale 1 and 3 veins gives 60 * 1 * 3 =
		// 180.0. Oil scales by the vein's rate instead of the vein count. A work state whose int
		// value is zero or less, or under 10% power, shows 0.0.
		float num10 = (float)(minerComponent.period / 600000.0);
		float num11 = 60f / num10;
		float num12 = (float)(0.0001 * (double)minerComponent.speed * (double)minerComponent.speedDamper * (double)num3 * (double)GameMain.history.miningSpeedScale);
		if (minerComponent.type == EMinerType.Vein)
		{
			num12 *= (float)minerComponent.veinCount;
		}
		else if (minerComponent.type == EMinerType.Oil)
		{
			num12 *= (float)((double)veinPool[num].amount * (double)VeinData.oilSpeedMultiplier);
		}
		if ((int)minerComponent.workstate <= 0 || num3 < 0.1f)
		{
			num12 = 0f;
		}
		num11 *= num12;
		this.speedText.text = num11.ToString("0.0") + "每分钟".Translate();
		// Shows the energy delivered: required energy times 60 times the ratio, followed by the
		// ratio as a percentage. A ratio of 0.5 writes half the energy and 50.
		long num13 = (long)((double)(powerConsumerComponent.requiredEnergy * 60L) * (double)num3);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num13, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num3 * 100f), 1, ' ');
		// Three tiers: exactly 1 is normal, 0.1 or more is low, and below 0.1 shows the unpowered
		// text.
		if (num3 == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (num3 >= 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerLowIconColor;
			this.powerText.color = this.powerLowColor;
		}
		else
		{
			this.powerText.text = "未供电".Translate();
			this.powerIcon.color = Color.clear;
			this.powerText.color = this.powerOffColor;
		}
		// The running and outputting states share one branch, and their colour follows the same
		// power tiers as above.
		switch (minerComponent.workstate)
		{
		case EWorkState.Idle:
			this.stateText.text = "无矿物".Translate();
			this.stateText.color = this.idleColor;
			return;
		case EWorkState.Lack:
			this.stateText.text = "缺少原材料".Translate();
			this.stateText.color = this.workStoppedColor;
			return;
		case EWorkState.Full:
			this.stateText.text = "产物堆积".Translate();
			this.stateText.color = this.workStoppedColor;
			return;
		case EWorkState.Running:
		case EWorkState.Outputing:
			if (num3 == 1f)
			{
				this.stateText.text = "正常运转".Translate();
				this.stateText.color = this.workNormalColor;
				return;
			}
			if (num3 >= 0.1f)
			{
				this.stateText.text = "电力不足".Translate();
				this.stateText.color = this.powerLowColor;
				return;
			}
			this.stateText.text = "停止运转".Translate();
			this.stateText.color = this.powerOffColor;
			return;
		default:
			return;
		}
	}

	private void OnProductIconClick()
	{
		if (this.minerId == 0 || this.factory == null)
		{
			return;
		}
		MinerComponent minerComponent = this.factorySystem.minerPool[this.minerId];
		if (minerComponent.id != this.minerId)
		{
			return;
		}
		if (minerComponent.productId == 0 || minerComponent.productCount == 0)
		{
			return;
		}
		// Refused while the player holds an item.
		if (this.player.inhandItemId > 0)
		{
			UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
			return;
		}
		// The miner's product and count are cleared after the add, whatever addedCount is. The
		// pickup popup appears only if something was added.
		int addedCount = this.player.TryAddItemToPackage(minerComponent.productId, (int)minerComponent.productCount, 0, false, 0, false);
		this.factorySystem.minerPool[this.minerId].productCount = 0;
		this.factorySystem.minerPool[this.minerId].productId = 0;
		if (addedCount > 0)
		{
			UIItemup.Up(minerComponent.productId, addedCount);
		}
	}

	private void OnAlarmSwitchButtonClick(int obj)
	{
		if (this.minerId == 0 || this.factory == null)
		{
			return;
		}
		MinerComponent minerComponent = this.factorySystem.minerPool[this.minerId];
		if (minerComponent.id != this.minerId)
		{
			return;
		}
		int entityId = minerComponent.entityId;
		// A warningId above 0 means the warning is on, so the click turns it off; otherwise it
		// turns it on.
		if (this.factory.entityPool[entityId].warningId > 0)
		{
			this.factory.DisableEntityWarning(entityId);
			return;
		}
		this.factory.EnableEntityWarning(entityId);
	}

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
	public GameObject productGroup;

	[SerializeField]
	public Image productIcon;

	[SerializeField]
	public Text productCountText;

	[SerializeField]
	public UIButton productIconButton;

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

	private int _minerId;

	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public PowerSystem powerSystem;

	public Player player;

	private StringBuilder veinAmountSB;

	private StringBuilder powerServedSB;
}
