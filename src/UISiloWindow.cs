/*
 * Drives the inspector window for one silo in the local planet's factory. Setting siloId runs
 * OnSiloIdChange, which checks the pool entry, sets the title and builds a one-slot
 * StorageComponent that copies the silo's bullet id, count and inc into the servingBox grid. Each
 * _OnUpdate rewrites that slot from the silo, redraws the power, alarm, rate, charge bar and state
 * readouts, and closes the window once the silo is gone. Edits the player makes in the grid return
 * through onStorageChange to OnManualServingContentChange, which writes count and inc back into
 * siloPool. _OnOpen fills factory and the system references that the handlers test, so it must run
 * before siloId has any effect.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UISiloWindow : ManualBehaviour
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
	public UIButton alarmSwitchButton;
	[SerializeField]
	public Text alarmSwitchText;
	[SerializeField]
	public Text value0Text;
	[SerializeField]
	public Text value1Text;
	[SerializeField]
	public Text value2Text;
	[SerializeField]
	public Text value3Text;
	[SerializeField]
	public RectTransform servingGroup;
	[SerializeField]
	public UIStorageGrid servingBox;
	[SerializeField]
	public Image chargeFg;
	[SerializeField]
	public UIButton autoButton;
	[SerializeField]
	public UIButton editButton;
	[SerializeField]
	public Text nodeIdText;
	[SerializeField]
	public UISwitch boostSwitch;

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
	public Color chargeColor;
	[SerializeField]
	public Color coldColor;
	/// <summary>
	/// Backing field for siloId, where zero means no silo. _OnClose writes it directly, which skips
	/// OnSiloIdChange.
	/// </summary>
	private int _siloId;
	public PlanetFactory factory;
	public FactorySystem factorySystem;
	public PowerSystem powerSystem;
	public Player player;
	public DysonSphere dysonSphere;
	/// <summary>
	/// Scratch one-grid storage built by OnServingBoxChange and bound to servingBox. It holds a
	/// copy of the silo's bullets, so the code pushes changes in both directions.
	/// </summary>
	private StorageComponent servingStorage;
	/// <summary>
	/// Created in _OnInit and reused by the power readout in _OnUpdate every frame, instead of
	/// building a new string each time.
	/// </summary>
	private StringBuilder powerServedSB;
	public int siloId
	{
		get
		{
			return this._siloId;
		}
		set
		{
			// There is no equality check, so assigning even the same id reruns OnSiloIdChange and
			// rebuilds the serving storage.
			this._siloId = value;
			this.OnSiloIdChange();
		}
	}
	protected override void _OnCreate()
	{
		this.servingBox._Create();
	}
	protected override void _OnDestroy()
	{
		this.servingBox._Destroy();
	}
	protected override bool _OnInit()
	{
		this.powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}
	protected override void _OnFree()
	{
		this.servingBox._Close();
		this.servingBox._Free();
	}
	protected override void _OnRegEvent()
	{
		this.alarmSwitchButton.onClick += this.OnAlarmSwitchButtonClick;
		// Before a manual edit of the grid, the slot is refreshed from the silo so the edit starts
		// from the silo's current counts.
		this.servingBox.beforeManualChange += this.SyncServingStorage;
	}
	protected override void _OnUnregEvent()
	{
		this.alarmSwitchButton.onClick -= this.OnAlarmSwitchButtonClick;
		this.servingBox.beforeManualChange -= this.SyncServingStorage;
	}
	protected override void _OnOpen()
	{
		// Without a local planet factory nothing is bound, and _OnUpdate closes the window on its
		// first call. The window is still moved to the front.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.factorySystem = this.factory.factorySystem;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			this.dysonSphere = this.factory.dysonSphere;
			if (this.player != null)
			{
				this.player.SetHandItems(0, 0, 0);
				// A fast fill-in from the inspect action also resyncs the slot from the silo.
				this.player.controller.actionInspect.onFastFillIn += this.SyncServingStorage;
			}
			// Called again here because the siloId setter returns early while the window is
			// inactive, so an id set before opening takes effect now.
			this.OnSiloIdChange();
			this.autoButton.onClick += this.OnAutoToggleClick;
			this.editButton.onClick += this.OnEditNodeClick;
		}
		base.transform.SetAsLastSibling();
	}
	protected override void _OnClose()
	{
		if (this.player != null)
		{
			this.player.controller.actionInspect.onFastFillIn -= this.SyncServingStorage;
		}
		if (this.siloId != 0 && this.factory != null)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && this.factory.entityPool[actionInspect.inspectId].siloId == this.siloId)
			{
				actionInspect.InspectNothing();
			}
		}
		this.autoButton.onClick -= this.OnAutoToggleClick;
		this.editButton.onClick -= this.OnEditNodeClick;
		this.FreeServingBox();
		// The field is cleared rather than the property, so closing does not trigger
		// OnSiloIdChange.
		this._siloId = 0;
		this.factory = null;
		this.factorySystem = null;
		this.powerSystem = null;
		this.player = null;
		this.dysonSphere = null;
	}
	/// <summary>
	/// A silo counts as gone when its pool slot's id no longer equals siloId. The same test guards
	/// the later methods.
	/// </summary>
	private void OnSiloIdChange()
	{
		if (!base.active)
		{
			return;
		}
		if (this.siloId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
		if (siloComponent.id != this.siloId)
		{
			this._Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(this.factory.entityPool[siloComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
		this.OnServingBoxChange();
		// The boost switch is shown only with sandbox tools enabled, and it takes its state from
		// the silo's boost flag.
		this.boostSwitch.gameObject.SetActive(GameMain.sandboxToolsEnabled);
		this.boostSwitch.SetToggleNoEvent(siloComponent.boost);
	}
	/// <summary>
	/// Unsubscribes before freeing, so a later storage change cannot write into the silo.
	/// servingBox is freed even when no storage exists.
	/// </summary>
	private void FreeServingBox()
	{
		if (this.servingStorage != null)
		{
			this.servingStorage.onStorageChange -= this.OnManualServingContentChange;
			this.servingStorage.Free();
			this.servingStorage = null;
		}
		this.servingBox._Free();
	}
	/// <summary>
	/// Copies the silo's bullet id, count and inc into the single grid and asks the grid view to
	/// redraw. The stack size of 20 matches the value given in OnServingBoxChange.
	/// </summary>
	public void SyncServingStorage()
	{
		if (!base.active)
		{
			return;
		}
		if (this.siloId == 0 || this.factory == null)
		{
			return;
		}
		SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
		if (siloComponent.id != this.siloId)
		{
			return;
		}
		if (this.servingStorage == null)
		{
			return;
		}
		if (this.servingStorage != null)
		{
			this.servingStorage.grids[0].filter = siloComponent.bulletId;
			this.servingStorage.grids[0].itemId = siloComponent.bulletId;
			this.servingStorage.grids[0].stackSize = 20;
			this.servingStorage.grids[0].count = siloComponent.bulletCount;
			this.servingStorage.grids[0].inc = siloComponent.bulletInc;
			this.servingBox.OnStorageContentChanged();
		}
	}
	/// <summary>
	/// This is the reverse direction. It takes count and inc from the grid and writes them through
	/// siloPool by index, not through the local copy. The item id is not written back.
	/// </summary>
	public void OnManualServingContentChange()
	{
		if (this.siloId == 0 || this.factory == null)
		{
			return;
		}
		SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
		if (siloComponent.id != this.siloId)
		{
			return;
		}
		if (this.servingStorage == null)
		{
			return;
		}
		this.factorySystem.siloPool[this.siloId].bulletCount = this.servingStorage.grids[0].count;
		this.factorySystem.siloPool[this.siloId].bulletInc = this.servingStorage.grids[0].inc;
	}
	private void OnServingBoxChange()
	{
		// Frees the previous storage first, so repeated calls never leave an older storage
		// subscribed.
		this.FreeServingBox();
		if (this.siloId == 0 || this.factory == null)
		{
			return;
		}
		SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
		if (siloComponent.id != this.siloId)
		{
			return;
		}
		// Builds a single filtered slot. SetFilterDirect receives slot 0, the silo's bullet id and
		// 20.
		this.servingStorage = new StorageComponent(1);
		this.servingStorage.type = EStorageType.Filtered;
		this.servingStorage.SetFilterDirect(0, siloComponent.bulletId, 20);
		this.servingStorage.grids[0].count = siloComponent.bulletCount;
		this.servingStorage.grids[0].inc = siloComponent.bulletInc;
		// Subscribed only after the grid has been filled from the silo.
		this.servingStorage.onStorageChange += this.OnManualServingContentChange;
		this.servingBox.colCount = 1;
		this.servingBox._Init(this.servingStorage);
		this.servingBox._Open();
		this.servingBox.OnStorageContentChanged();
	}
	protected override void _OnUpdate()
	{
		if (this.siloId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
		if (siloComponent.id != this.siloId)
		{
			this._Close();
			return;
		}
		// The alarm shows as on when the silo's entity has a warningId above zero.
		bool flag = this.factory.entityPool[siloComponent.entityId].warningId > 0;
		this.alarmSwitchButton.highlighted = flag;
		this.alarmSwitchText.text = Localization.Translate(flag ? "警报开" : "警报关");
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[siloComponent.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// num is the network's consumer ratio, or 0 when the consumer sits on network 0 or the
		// network slot is null. Both the power readout and the state text use it.
		float num = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		// Example: requiredEnergy 5000 at ratio 0.5 gives 5000 * 60 * 0.5 = 150000.
		long num2 = (long)((double)(powerConsumerComponent.requiredEnergy * 60L) * (double)num);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num2, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num * 100f), 1, ' ');
		// A ratio of exactly 1 uses the normal colours. Above 0.1 the figure is shown in the low
		// colours. At 0.1 or below, the unpowered text is shown with a cleared icon.
		if (num == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (num > 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerLowIconColor;
			this.powerText.color = this.powerLowColor;
		}
		else
		{
			this.powerText.text = Localization.Translate("未供电");
			this.powerIcon.color = Color.clear;
			this.powerText.color = this.powerOffColor;
		}
		// The slot is rewritten every frame so changes the factory makes to the silo's bullets
		// appear in the grid.
		if (this.servingStorage != null)
		{
			this.servingStorage.grids[0].filter = siloComponent.bulletId;
			this.servingStorage.grids[0].itemId = siloComponent.bulletId;
			this.servingStorage.grids[0].stackSize = 20;
			this.servingStorage.grids[0].count = siloComponent.bulletCount;
			this.servingStorage.grids[0].inc = siloComponent.bulletInc;
			this.servingBox.OnStorageContentChanged();
		}
		this.servingBox._Update();
		int direction = siloComponent.direction;
		// Rate: 60 / (chargeSpend + coldSpend) * 600000, times (accTableMilli[incLevel] + 1),
		// times 10 with boost. For example, a sum of 600000 with a table value of 0.25 gives 60 *
		// 1.25 = 75, or 750 with boost.
		float num3 = (float)(Cargo.accTableMilli[siloComponent.incLevel] + 1.0);
		float num4 = (60f / (siloComponent.chargeSpend + siloComponent.coldSpend)) * 600000f;
		num4 *= num3;
		if (siloComponent.boost)
		{
			num4 *= 10f;
		}
		// The bar colour follows direction: positive is charge, negative is cold, zero is idle.
		if (direction > 0)
		{
			this.chargeFg.color = this.chargeColor;
		}
		else if (direction < 0)
		{
			this.chargeFg.color = this.coldColor;
		}
		else
		{
			this.chargeFg.color = this.idleColor;
		}
		this.value0Text.text = num4.ToString("0.0") + Localization.Translate("每分钟");
		// Fill is time / chargeSpend while direction is positive, otherwise time / coldSpend,
		// clamped to 0..1. For example, time 300 with chargeSpend 600 fills half the bar.
		float num5 = (direction > 0) ? Mathf.Clamp01((float)((double)siloComponent.time / (double)siloComponent.chargeSpend)) : Mathf.Clamp01((float)((double)siloComponent.time / (double)siloComponent.coldSpend));
		this.chargeFg.fillAmount = num5;
		// Checked in priority order: no node, then no bullets, then a ratio under 0.1, then
		// charging or cooling, else idle. The under-0.1 case also dims the bar colour chosen
		// above.
		if (!siloComponent.hasNode)
		{
			this.stateText.text = Localization.Translate("待机无需求");
			this.stateText.color = this.idleColor;
		}
		else if (siloComponent.bulletCount == 0)
		{
			this.stateText.text = Localization.Translate("缺少火箭");
			this.stateText.color = this.workStoppedColor;
		}
		else if (num < 0.1f)
		{
			this.stateText.text = Localization.Translate("电力不足");
			this.stateText.color = this.powerOffColor;
			this.chargeFg.color = this.powerOffColor * 0.5f;
		}
		else if (siloComponent.direction != 0)
		{
			if (num == 1f)
			{
				this.stateText.text = ((siloComponent.direction > 0) ? Localization.Translate("充能中") : Localization.Translate("冷却中"));
				this.stateText.color = this.workNormalColor;
			}
			else
			{
				this.stateText.text = Localization.Translate("电力不足");
				this.stateText.color = this.powerLowColor;
			}
		}
		else
		{
			this.stateText.text = Localization.Translate("待机");
			this.stateText.color = this.idleColor;
		}
		if (this.dysonSphere != null)
		{
			// Shows constructed versus total structure points of the factory's Dyson sphere, or
			// "-" when there is none.
			this.value3Text.text = string.Format("{0} / {1}", this.dysonSphere.totalConstructedStructurePoint, this.dysonSphere.totalStructurePoint);
		}
		else
		{
			this.value3Text.text = "-";
		}
		// With sandbox tools on, the switch state is written into the silo every frame, not only
		// when it is toggled.
		if (GameMain.sandboxToolsEnabled)
		{
			this.factorySystem.siloPool[this.siloId].SetBoost(this.boostSwitch.isOn);
		}
	}
	private void OnAutoToggleClick(int obj)
	{
	}
	private void OnEditNodeClick(int obj)
	{
		UIRoot.instance.uiGame.OpenDysonEditor();
	}
	private void OnSetNode(int layerId, int nodeId)
	{
	}
	/// <summary>
	/// Toggles the alarm for the silo's entity: disables it if warningId is set, otherwise enables
	/// it.
	/// </summary>
	private void OnAlarmSwitchButtonClick(int obj)
	{
		if (this.siloId == 0 || this.factory == null)
		{
			return;
		}
		SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
		if (siloComponent.id != this.siloId)
		{
			return;
		}
		if (this.factory.entityPool[siloComponent.entityId].warningId > 0)
		{
			this.factory.DisableEntityWarning(siloComponent.entityId);
			return;
		}
		this.factory.EnableEntityWarning(siloComponent.entityId);
	}
}
