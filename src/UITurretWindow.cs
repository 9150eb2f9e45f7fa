/*
 * Drives the inspection window for one defensive turret on the local planet. _OnOpen binds the
 * planet factory, its defense and power systems and the main player, then OnTurretIdChange lays
 * out the parts that change little, such as the title, ranges and laser-or-ammo mode. _OnUpdate
 * re-reads the turret component by ref every frame to refresh power, fire rate or damage, ammo,
 * status and the per-layer priority icons. Button handlers act on the same slot,
 * defenseSystem.turrets.buffer[turretId], and many of them first confirm that the slot's id still
 * equals turretId. The static burstModeIndex chooses whether the supernova button acts on this
 * turret, its group or the global set. A missing turret, factory or prototype closes the window,
 * and closing clears all bound references.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UITurretWindow : ManualBehaviour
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
	public UIButton activeSingleBtn;

	[SerializeField]
	public UIButton activeGroupBtn;

	[SerializeField]
	public UIButton activeGlobalBtn;

	[SerializeField]
	public UIButton superNovaBtn;

	[SerializeField]
	public UIButton clearMagBtn;

	[SerializeField]
	public UIButton[] groupSelectionBtns;

	[SerializeField]
	public Text supernovaBtnText;

	[SerializeField]
	public Text bpmTitle;

	[SerializeField]
	public Text bpmText;

	[SerializeField]
	public Text currentPowerText;

	[SerializeField]
	public Text burstPowerText;

	[SerializeField]
	public Text canStartSupernovaCntText0;

	[SerializeField]
	public Text canStartSupernovaCntText1;

	[SerializeField]
	public Image supernovaChargeBg;

	[SerializeField]
	public GameObject fireGo;

	[SerializeField]
	public Image fireImage0;

	[SerializeField]
	public Image magazineFillAmount;

	[SerializeField]
	public Text ammoCntText;

	[SerializeField]
	public Button ammoBtn;

	[SerializeField]
	public UIButton ammoUIBtn;

	[SerializeField]
	public Image ammoIcon;

	[SerializeField]
	public Image[] ammoIncImages;

	[SerializeField]
	public Image handFillAmmoIcon0;

	[SerializeField]
	public Image handFillAmmoIcon1;

	[SerializeField]
	public Image handFillAmmoIcon2;

	[SerializeField]
	public UIButton handFillAmmoBtn0;

	[SerializeField]
	public UIButton handFillAmmoBtn1;

	[SerializeField]
	public UIButton handFillAmmoBtn2;

	[SerializeField]
	public Sprite laserIcon;

	[SerializeField]
	public RectTransform mode0Rt;

	[SerializeField]
	public RectTransform mode1Rt;

	[SerializeField]
	public RectTransform mode2Rt;

	[SerializeField]
	public RectTransform mode3Rt;

	[SerializeField]
	public Image mode0Icon;

	[SerializeField]
	public Image mode1Icon;

	[SerializeField]
	public Image mode2Icon;

	[SerializeField]
	public Image mode3Icon;

	[SerializeField]
	public Image mode0Floor;

	[SerializeField]
	public Image mode1Floor;

	[SerializeField]
	public Image mode2Floor;

	[SerializeField]
	public Image mode3Floor;

	[SerializeField]
	public UIButton mode0Btn;

	[SerializeField]
	public UIButton mode1Btn;

	[SerializeField]
	public UIButton mode2Btn;

	[SerializeField]
	public UIButton mode3Btn;

	[SerializeField]
	public RectTransform selectBoxRt;

	[SerializeField]
	public UIButton select0Btn;

	[SerializeField]
	public UIButton select1Btn;

	[SerializeField]
	public UIButton select2Btn;

	[SerializeField]
	public UIButton select3Btn;

	[SerializeField]
	public Text vsGroundRangeText;

	[SerializeField]
	public Text vsSpaceRangeText;

	[SerializeField]
	public Text pitchLimitText;

	[SerializeField]
	public Text killCntText;

	[SerializeField]
	public Text totalDamageText;

	[SerializeField]
	public RectTransform vsGroundRangeLabelRt;

	[SerializeField]
	public RectTransform vsGroundRangeTextRt;

	[SerializeField]
	public RectTransform vsSpaceRangeLabelRt;

	[SerializeField]
	public RectTransform vsSpaceRangeTextRt;

	[SerializeField]
	public RectTransform pitchDownMaxLabelRt;

	[SerializeField]
	public RectTransform pitchDownMaxTextRt;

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
	public Color fireReadyColor;

	[SerializeField]
	public Color fireChargingColor;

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

	[SerializeField]
	public Color supernovaChargingColor;

	[SerializeField]
	public Color onSupernovaColor;

	[SerializeField]
	public Color disableModeColor;

	[SerializeField]
	public Sprite highPrioritySprite;

	[SerializeField]
	public Sprite normalPrioritySprite;

	[SerializeField]
	public Sprite lowPrioritySprite;

	[SerializeField]
	public Sprite fullTransparentSprite;

	/// <summary>
	/// Bound in _OnOpen from the local planet and nulled in _OnClose, so any use between those
	/// calls depends on the window being open.
	/// </summary>
	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public DefenseSystem defenseSystem;

	public PowerSystem powerSystem;

	public Player player;

	private StringBuilder powerServedSB;

	private StringBuilder powerCurrentSB;

	private StringBuilder powerBurstSB;

	private StringBuilder totalDamageSB;

	private GameHistoryData history;

	/// <summary>
	/// Static, so the single, group or global choice is shared by every instance and persists after
	/// closing. Value 0 highlights no burst button.
	/// </summary>
	public static int burstModeIndex;

	/// <summary>
	/// Set only in OnTurretIdChange from the turret type and read by every _OnUpdate.
	/// </summary>
	private bool isLaser;

	/// <summary>
	/// Layer index (0-3) that the priority selector box is editing. It is reset to 0 on close.
	/// </summary>
	private int vsModeSelectIndex;

	private int _turretId;

	/// <summary>
	/// Game time and item id of the last hand-fill click, compared with the next click to detect a
	/// double-click on the same shortcut.
	/// </summary>
	private double dblClickTime;

	private int dblClickItemId;

	private const int LASER_TOWER_ID = 3002;

	/// <summary>
	/// Setting the id re-runs OnTurretIdChange, which does nothing while the window is inactive.
	/// _OnOpen calls it again after binding the systems, so an id set before opening still takes
	/// effect.
	/// </summary>
	public int turretId
	{
		get
		{
			return _turretId;
		}
		set
		{
			_turretId = value;
			OnTurretIdChange();
		}
	}

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		// Fixed-width text templates whose fields the StringBuilderUtility calls in _OnUpdate
		// write at offset 8 (the value) and offset 12 (the three-digit percent in powerServedSB),
		// so the spaces reserve room for those fields.
		powerServedSB = new StringBuilder("         W     %", 20);
		powerCurrentSB = new StringBuilder("         W", 20);
		powerBurstSB = new StringBuilder("         W", 20);
		totalDamageSB = new StringBuilder("         ", 20);
		history = GameMain.history;
		return true;
	}

	protected override void _OnFree()
	{
		// Nulls the power builders and the history reference set in _OnInit.
		powerServedSB = null;
		powerCurrentSB = null;
		powerBurstSB = null;
		history = null;
	}

	protected override void _OnOpen()
	{
		// Without a local planet factory there is nothing to inspect, so the window closes at
		// once. Otherwise the systems must be bound before OnTurretIdChange, because that method
		// reads them.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			RefreshBurstModeUI();
			factory = GameMain.localPlanet.factory;
			factorySystem = factory.factorySystem;
			defenseSystem = factory.defenseSystem;
			powerSystem = factory.powerSystem;
			player = GameMain.mainPlayer;
			OnTurretIdChange();
			// Subscribed here and removed in _OnClose, so a transfer the player intends while the
			// window is open is routed into AmmoBtn_onClick.
			player.onIntendToTransferItems += OnPlayerIntedToTransferItems;
		}
		else
		{
			_Close();
		}
		// Moves the window to the front of its sibling UI elements.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (player != null)
		{
			player.onIntendToTransferItems -= OnPlayerIntedToTransferItems;
		}
		// Runs before factory and player are cleared below. If the inspect action targets an
		// entity with inspectType 0 whose turretId equals this turret, it is told to inspect
		// nothing, so closing the window also ends that inspection.
		if (turretId != 0 && factory != null)
		{
			PlayerAction_Inspect actionInspect = player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && factory.entityPool[actionInspect.inspectId].turretId == turretId)
			{
				actionInspect.InspectNothing();
			}
		}
		// Resets the ammo tooltip and hides the priority selector so the next open starts blank.
		ammoUIBtn.tips.itemId = 0;
		ammoUIBtn.tips.itemInc = 0;
		ammoUIBtn.tips.itemCount = 0;
		ammoUIBtn.tips.type = UIButton.ItemTipType.Item;
		vsModeSelectIndex = 0;
		selectBoxRt.gameObject.SetActive(value: false);
		// Writes the backing field rather than the property so that OnTurretIdChange does not run
		// during close.
		_turretId = 0;
		factory = null;
		factorySystem = null;
		defenseSystem = null;
		powerSystem = null;
		player = null;
	}

	/// <summary>
	/// The buttons in each set share one handler and are told apart by the int they pass. The three
	/// burst buttons store that int as burstModeIndex, the four layer buttons pick the layer to
	/// edit and the four select buttons give the priority.
	/// </summary>
	protected override void _OnRegEvent()
	{
		alarmSwitchButton.onClick += AlarmSwitchButton_onClick;
		activeSingleBtn.onClick += BurstModeBtn_onClick;
		activeGroupBtn.onClick += BurstModeBtn_onClick;
		activeGlobalBtn.onClick += BurstModeBtn_onClick;
		superNovaBtn.onClick += SuperNovaBtn_onClick;
		// ammoBtn is a plain Unity Button, so it takes a parameterless listener through
		// AddListener instead of the UIButton int event.
		ammoBtn.onClick.AddListener(AmmoBtn_onClick);
		handFillAmmoBtn0.onClick += OnHandFillAmmoButtonClick;
		handFillAmmoBtn1.onClick += OnHandFillAmmoButtonClick;
		handFillAmmoBtn2.onClick += OnHandFillAmmoButtonClick;
		clearMagBtn.onClick += ClearMagBtn_onClick;
		mode0Btn.onClick += OnVSModeButtonClicked;
		mode1Btn.onClick += OnVSModeButtonClicked;
		mode2Btn.onClick += OnVSModeButtonClicked;
		mode3Btn.onClick += OnVSModeButtonClicked;
		select0Btn.onClick += OnPrioritySelectButtonClicked;
		select1Btn.onClick += OnPrioritySelectButtonClicked;
		select2Btn.onClick += OnPrioritySelectButtonClicked;
		select3Btn.onClick += OnPrioritySelectButtonClicked;
		for (int i = 0; i < groupSelectionBtns.Length; i++)
		{
			groupSelectionBtns[i].onClick += GroupSelectionBtn_onClick;
		}
	}

	protected override void _OnUnregEvent()
	{
		// Mirrors _OnRegEvent line for line. A handler added there must also be removed here, or
		// it stays attached after unregistering.
		alarmSwitchButton.onClick -= AlarmSwitchButton_onClick;
		activeSingleBtn.onClick -= BurstModeBtn_onClick;
		activeGroupBtn.onClick -= BurstModeBtn_onClick;
		activeGlobalBtn.onClick -= BurstModeBtn_onClick;
		superNovaBtn.onClick -= SuperNovaBtn_onClick;
		ammoBtn.onClick.RemoveListener(AmmoBtn_onClick);
		handFillAmmoBtn0.onClick -= OnHandFillAmmoButtonClick;
		handFillAmmoBtn1.onClick -= OnHandFillAmmoButtonClick;
		handFillAmmoBtn2.onClick -= OnHandFillAmmoButtonClick;
		clearMagBtn.onClick -= ClearMagBtn_onClick;
		mode0Btn.onClick -= OnVSModeButtonClicked;
		mode1Btn.onClick -= OnVSModeButtonClicked;
		mode2Btn.onClick -= OnVSModeButtonClicked;
		mode3Btn.onClick -= OnVSModeButtonClicked;
		select0Btn.onClick -= OnPrioritySelectButtonClicked;
		select1Btn.onClick -= OnPrioritySelectButtonClicked;
		select2Btn.onClick -= OnPrioritySelectButtonClicked;
		select3Btn.onClick -= OnPrioritySelectButtonClicked;
		for (int i = 0; i < groupSelectionBtns.Length; i++)
		{
			groupSelectionBtns[i].onClick -= GroupSelectionBtn_onClick;
		}
	}

	protected override void _OnUpdate()
	{
		// The same three guards as in OnTurretIdChange: no id or factory, a slot whose stored id
		// no longer equals turretId, or an unknown prototype each close the window.
		if (turretId == 0 || factory == null)
		{
			_Close();
			return;
		}
		// Taken by ref so every read sees the live component in the pool rather than a copy.
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (reference.id != turretId)
		{
			_Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(factory.entityPool[reference.entityId].protoId);
		if (itemProto == null)
		{
			_Close();
			return;
		}
		// The alarm button shows whether the entity currently has a warning registered (warningId
		// > 0).
		bool flag = factory.entityPool[reference.entityId].warningId > 0;
		alarmSwitchButton.highlighted = flag;
		alarmSwitchText.text = Localization.Translate(flag ? "警报开" : "警报关");
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		int networkId = consumerPool[reference.pcId].networkId;
		PowerNetwork powerNetwork = powerSystem.netPool[networkId];
		// num is the network's consumer ratio. It is 0 when the consumer has network id 0 or the
		// network slot is empty, and it drives the served-power text and the status checks below.
		float num = ((powerNetwork == null || networkId <= 0) ? 0f : ((float)powerNetwork.consumerRatio));
		// Per-tick energy is scaled by 60 for display. num4 is the power actually served: 1000 per
		// tick at ratio 0.5 gives 60000 * 0.5 = 30000.
		double num2 = consumerPool[reference.pcId].requiredEnergy * 60;
		double num3 = (double)consumerPool[reference.pcId].workEnergyPerTick * 60.0;
		long num4 = (long)(num2 * (double)num);
		StringBuilderUtility.WriteKMG(powerServedSB, 8, num4);
		// Percent field: a ratio of 0.5 writes 50 into the three characters at offset 12.
		StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(num * 100f));
		StringBuilderUtility.WriteKMG(powerCurrentSB, 8, num4);
		StringBuilderUtility.WriteKMG(powerBurstSB, 8, (long)num3 * 6L);
		// totalDamage is divided by 100 before display.
		StringBuilderUtility.WriteKMG(totalDamageSB, 8, reference.totalDamage / 100);
		burstPowerText.text = powerBurstSB.ToString();
		// num5 is the network's serve ratio, which is separate from the consumer ratio num. The
		// supernova button is enabled only when num5 is at least 0.3 and the turret is either not
		// in supernova or in its charging or bursting phase. A serve ratio of 0.25, for example,
		// disables it.
		float num5 = powerSystem.networkServes[networkId];
		superNovaBtn.button.interactable = !(num5 < 0.3f) && (!reference.inSupernova || reference.supernovaCharging || reference.supernovaBursting);
		PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[itemProto.ModelIndex];
		// Laser damage per second. The serve ratio is capped by requiredEnergy / workEnergyPerTick
		// (at most 1), set to 0 while charging and multiplied by supernova_strength + 1 while
		// bursting. Example: serve 1, required energy half the work energy, both damage scales 1
		// and not bursting gives 100 * 0.5 * 0.6 = 30 /s. A turret that isn't working shows 0 /s,
		// and lasers hide the clear-magazine button.
		if (isLaser)
		{
			float num6 = (float)consumerPool[reference.pcId].requiredEnergy / (float)consumerPool[reference.pcId].workEnergyPerTick;
			num5 *= ((num6 > 1f) ? 1f : num6);
			float num7 = (reference.supernovaCharging ? 0f : (reference.supernovaBursting ? ((float)((int)reference.supernova_strength + 1) * num5) : num5));
			float num8 = 100f * prefabDesc.turretDamageScale * history.energyDamageScale * num7 * 0.6f;
			bpmText.text = (reference.isWorking ? (num8.ToString("0.##") + " /s") : (0.ToString() + " /s"));
			currentPowerText.text = powerCurrentSB.ToString();
			clearMagBtn.gameObject.SetActive(value: false);
		}
		else
		{
			// Shots per second: ROF times the muzzle count, 60, the serve ratio and
			// supernova_strength + 1, divided by one round's interval plus the gaps between
			// muzzles. Example: ROF 1, 2 muzzles, serve 1, strength 0, round interval 30 and
			// muzzle interval 5 give 120 / 35, shown as 3.43 /s.
			bpmText.text = (reference.isWorking ? ((prefabDesc.turretROF * (float)prefabDesc.turretMuzzleCount * 60f * num5 * (float)(reference.supernova_strength + 1) / (prefabDesc.turretRoundInterval + prefabDesc.turretMuzzleInterval * ((float)prefabDesc.turretMuzzleCount - 1f))).ToString("0.##") + " /s") : (0.ToString() + " /s"));
			currentPowerText.text = powerCurrentSB.ToString();
			clearMagBtn.gameObject.SetActive(value: true);
		}
		// Exactly 1 means fully supplied. Above 0.1 the percentage shows in the low colors. At 0.1
		// or below, the figure is replaced by the not-powered text and the icon is hidden by
		// clearing its color.
		if (num == 1f)
		{
			powerText.text = powerServedSB.ToString();
			powerIcon.color = powerNormalIconColor;
			powerText.color = powerNormalColor;
		}
		else if (num > 0.1f)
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
		// Lasers show the fixed laser sprite and hide the charge fill, the count, the hand-fill
		// shortcuts and the inc arrows, because this branch reads no ammo item.
		if (isLaser)
		{
			ammoIcon.sprite = laserIcon;
			ammoIcon.enabled = true;
			fireGo.SetActive(value: false);
			ammoCntText.enabled = false;
			handFillAmmoIcon0.gameObject.SetActive(value: false);
			handFillAmmoIcon1.gameObject.SetActive(value: false);
			handFillAmmoIcon2.gameObject.SetActive(value: false);
			ammoIncImages[0].enabled = false;
			ammoIncImages[1].enabled = false;
			ammoIncImages[2].enabled = false;
		}
		else
		{
			ItemProto itemProto2 = LDB.items.Select(reference.itemId);
			if (itemProto2 != null)
			{
				ammoIcon.sprite = itemProto2.iconSprite;
				ammoIcon.enabled = true;
				Color color = ammoIcon.color;
				// Half alpha marks a turret whose spare stock is 0 while its magazine still holds
				// bullets.
				color.a = ((reference.itemCount == 0 && reference.bulletCount != 0) ? 0.5f : 1f);
				ammoIcon.color = color;
			}
			else
			{
				ammoIcon.sprite = null;
				ammoIcon.enabled = false;
			}
			magazineFillAmount.enabled = ammoIcon.gameObject.activeSelf;
			fireGo.SetActive(itemProto2 != null);
			ammoCntText.enabled = itemProto2 != null;
			ammoUIBtn.tips.itemId = itemProto2?.ID ?? 0;
			ammoUIBtn.tips.itemInc = ((itemProto2 != null) ? reference.itemInc : 0);
			ammoUIBtn.tips.itemCount = ((itemProto2 != null) ? reference.itemCount : 0);
			ammoUIBtn.tips.type = UIButton.ItemTipType.Item;
			// The "#" format prints nothing for 0, so an empty stock shows no count.
			ammoCntText.text = reference.itemCount.ToString("#");
			// Hand-fill shortcuts appear only when both the stock and the magazine are empty. Each
			// of the first three turretNeeds entries for this type gets an icon, shown only if the
			// item exists and is unlocked in history, and its button tooltip takes that id. The
			// list must hold at least three entries here.
			if (reference.itemCount == 0 && reference.bulletCount == 0)
			{
				int[] array = ItemProto.turretNeeds[(uint)reference.type];
				ItemProto itemProto3 = LDB.items.Select(array[0]);
				if (itemProto3 != null)
				{
					bool num9 = history.ItemUnlocked(array[0]);
					handFillAmmoIcon0.gameObject.SetActive(num9);
					handFillAmmoIcon0.sprite = itemProto3.iconSprite;
					handFillAmmoBtn0.tips.itemId = array[0];
				}
				else
				{
					handFillAmmoIcon0.gameObject.SetActive(value: false);
				}
				itemProto3 = LDB.items.Select(array[1]);
				if (itemProto3 != null)
				{
					bool num10 = history.ItemUnlocked(array[1]);
					handFillAmmoIcon1.gameObject.SetActive(num10);
					handFillAmmoIcon1.sprite = itemProto3.iconSprite;
					handFillAmmoBtn1.tips.itemId = array[1];
				}
				else
				{
					handFillAmmoIcon1.gameObject.SetActive(value: false);
				}
				itemProto3 = LDB.items.Select(array[2]);
				if (itemProto3 != null)
				{
					bool num11 = history.ItemUnlocked(array[2]);
					handFillAmmoIcon2.gameObject.SetActive(num11);
					handFillAmmoIcon2.sprite = itemProto3.iconSprite;
					handFillAmmoBtn2.tips.itemId = array[2];
				}
				else
				{
					handFillAmmoIcon2.gameObject.SetActive(value: false);
				}
			}
			else
			{
				handFillAmmoIcon0.gameObject.SetActive(value: false);
				handFillAmmoIcon1.gameObject.SetActive(value: false);
				handFillAmmoIcon2.gameObject.SetActive(value: false);
			}
			// The average inc per item, capped at 10, picks an entry of Cargo.fastIncArrowTable,
			// and that value sets how many of the three arrow images show. Example: itemInc 40
			// over itemCount 10 looks up index 4.
			int num12 = ((reference.itemCount > 0 && reference.itemInc > 0) ? (reference.itemInc / reference.itemCount) : 0);
			int num13 = Cargo.fastIncArrowTable[(num12 > 10) ? 10 : num12];
			ammoIncImages[0].enabled = num13 >= 1;
			ammoIncImages[1].enabled = num13 >= 2;
			ammoIncImages[2].enabled = num13 >= 3;
		}
		// Highlights the group button whose data equals the turret's current group.
		for (int i = 0; i < groupSelectionBtns.Length; i++)
		{
			UIButton uIButton = groupSelectionBtns[i];
			uIButton.highlighted = uIButton.data == reference.group;
		}
		// flag2 tests bits 0xC0 and flag3 bits 0x0F of the prototype's capability mask. The window
		// is 544 high only when both are set and 524 otherwise, and this per-frame height replaces
		// the height set in OnTurretIdChange.
		bool flag2 = ((byte)itemProto.prefabDesc.turretVSCaps & 0xC0u) > 0;
		bool flag3 = ((byte)itemProto.prefabDesc.turretVSCaps & 0xFu) > 0;
		windowTrans.sizeDelta = (flag2 ? ((!flag3 || !flag2) ? new Vector2(windowTrans.sizeDelta.x, 524f) : new Vector2(windowTrans.sizeDelta.x, 544f)) : new Vector2(windowTrans.sizeDelta.x, 524f));
		killCntText.text = reference.totalKillCount.ToString();
		totalDamageText.text = totalDamageSB.ToString();
		// Magazine fill is bulletCount / itemBulletCount, so 15 of 30 gives 0.5. It is 0 when no
		// item is loaded.
		float fillAmount = ((reference.itemId != 0) ? ((float)reference.bulletCount / (float)reference.itemBulletCount) : 0f);
		magazineFillAmount.fillAmount = fillAmount;
		// num14 is 1 - roundFire / roundInterval when muzzleIndex equals the muzzle count, and 1
		// otherwise. The color is slerped in HSV from the charging color to the ready color with t
		// = (num14 - 0.2) * 1.25, which maps 0.2..1 onto 0..1. Vector3.Slerp clamps t, so progress
		// below 0.2 stays at the charging color.
		float num14 = ((reference.muzzleIndex == prefabDesc.turretMuzzleCount) ? (1f - (float)reference.roundFire / (float)prefabDesc.turretRoundInterval) : 1f);
		Color.RGBToHSV(fireChargingColor, out var H, out var S, out var V);
		Color.RGBToHSV(fireReadyColor, out var H2, out var S2, out var V2);
		Vector3 vector = Vector3.Slerp(new Vector3(H, S, V), new Vector3(H2, S2, V2), (num14 - 0.2f) * 1.25f);
		Color r2 = Color.HSVToRGB(vector.x, vector.y, vector.z);
		r2.a = 0.35f;
		fireImage0.color = r2;
		fireImage0.fillAmount = num14;
		// Supernova ring: full while bursting. While charging it is 1 - tick / -240, so
		// supernovaTick -240 gives 0 and -120 gives 0.5. It is empty otherwise.
		supernovaChargeBg.fillAmount = (reference.supernovaBursting ? 1f : (reference.supernovaCharging ? (1f - reference.supernovaTick / -240f) : 0f));
		// Status text: the first matching case wins. The order is a non-laser with empty stock,
		// magazine and bullet definition, then a consumer ratio below 0.1, then bursting, then
		// animation state 2 or 3. When none match, the previous frame's text stays.
		uint num15 = reference.CalculateAnimState(num);
		if (reference.itemCount == 0 && !isLaser && reference.bulletCount == 0 && reference.itemBulletCount == 0)
		{
			stateText.text = Localization.Translate("缺少弹药");
			stateText.color = workStoppedColor;
		}
		else if (num < 0.1f)
		{
			stateText.text = Localization.Translate("电力不足");
			stateText.color = powerOffColor;
		}
		else if (reference.supernovaBursting)
		{
			stateText.text = Localization.Translate("爆发中");
			stateText.color = workNormalColor;
		}
		else if (num15 == 2)
		{
			stateText.text = Localization.Translate("索敌中");
			stateText.color = workNormalColor;
		}
		else if (num15 == 3)
		{
			stateText.text = Localization.Translate("交战中");
			stateText.color = workNormalColor;
		}
		// vsCaps packs two bits per layer: bits 0-1 for mode0, 2-3 for mode1, 4-5 for mode2 and
		// 6-7 for mode3. A layer's button is interactable when either of its bits is set.
		mode0Btn.button.interactable = ((byte)reference.vsCaps & 3) > 0;
		mode1Btn.button.interactable = ((byte)reference.vsCaps & 0xCu) > 0;
		mode2Btn.button.interactable = ((byte)reference.vsCaps & 0x30u) > 0;
		mode3Btn.button.interactable = ((byte)reference.vsCaps & 0xC0u) > 0;
		supernovaChargeBg.rectTransform.localScale = (reference.supernovaBursting ? new Vector3(1.1f, 1.1f, 1f) : Vector3.one);
		supernovaChargeBg.color = (reference.supernovaBursting ? onSupernovaColor : supernovaChargingColor);
		// On cooldown and not bursting, the button shows a seconds countdown. supernovaTick 601
		// gives (601 - 1) / 60 = 10, printed as "00:10".
		supernovaBtnText.text = ((reference.supernovaOnCD && !reference.supernovaBursting) ? ("00:" + $"{(reference.supernovaTick - 1) / 60f:00}") : Localization.Translate("超新星"));
		// Index 2 shows the first count label and 3 the second. The count comes from the group
		// call for any index up to 2 and from the global call otherwise.
		canStartSupernovaCntText0.gameObject.SetActive(burstModeIndex == 2);
		canStartSupernovaCntText1.gameObject.SetActive(burstModeIndex == 3);
		int num16 = ((burstModeIndex <= 2) ? defenseSystem.CalculateGroupTurretsCanStartSupernovaCount(reference.group) : defenseSystem.CalculateGlobalTurretsCanStartSupernovaCount());
		canStartSupernovaCntText0.text = num16.ToString();
		canStartSupernovaCntText1.text = num16.ToString();
		// Tooltip titles are blanked for layers the turret can't target.
		mode0Btn.tips.tipTitle = ((!mode0Btn.button.interactable) ? "" : Localization.Translate("地面按钮标题"));
		// vsSettings uses the same two-bit layout as vsCaps and holds a 0-3 priority per layer. 0
		// shows the transparent sprite over the disabled floor color, and 1-3 pick the low, normal
		// and high sprites and tooltips. Example: 0xB4 gives mode0 0, mode1 1, mode2 3 and mode3
		// 2.
		int num17 = ((byte)reference.vsSettings & 3);
		if (num17 == 0)
		{
			mode0Icon.sprite = fullTransparentSprite;
			mode0Floor.color = disableModeColor;
			mode0Btn.tips.tipText = Localization.Translate("已关闭");
		}
		else
		{
			mode0Floor.color = Color.clear;
			if (num17 == 1)
			{
				mode0Icon.sprite = lowPrioritySprite;
				mode0Btn.tips.tipText = Localization.Translate("低优先");
			}
			else if (num17 == 2)
			{
				mode0Icon.sprite = normalPrioritySprite;
				mode0Btn.tips.tipText = Localization.Translate("均衡");
			}
			else if (num17 == 3)
			{
				mode0Icon.sprite = highPrioritySprite;
				mode0Btn.tips.tipText = Localization.Translate("高优先");
			}
		}
		mode1Btn.tips.tipTitle = ((!mode1Btn.button.interactable) ? "" : Localization.Translate("低空按钮标题"));
		int num18 = ((byte)reference.vsSettings & 0xC) >> 2;
		if (num18 == 0)
		{
			mode1Icon.sprite = fullTransparentSprite;
			mode1Floor.color = disableModeColor;
			mode1Btn.tips.tipText = Localization.Translate("已关闭");
		}
		else
		{
			mode1Floor.color = Color.clear;
			if (num18 == 1)
			{
				mode1Icon.sprite = lowPrioritySprite;
				mode1Btn.tips.tipText = Localization.Translate("低优先");
			}
			else if (num18 == 2)
			{
				mode1Icon.sprite = normalPrioritySprite;
				mode1Btn.tips.tipText = Localization.Translate("均衡");
			}
			else if (num18 == 3)
			{
				mode1Icon.sprite = highPrioritySprite;
				mode1Btn.tips.tipText = Localization.Translate("高优先");
			}
		}
		mode2Btn.tips.tipTitle = ((!mode2Btn.button.interactable) ? "" : Localization.Translate("高空按钮标题"));
		int num19 = ((byte)reference.vsSettings & 0x30) >> 4;
		if (num19 == 0)
		{
			mode2Icon.sprite = fullTransparentSprite;
			mode2Floor.color = disableModeColor;
			mode2Btn.tips.tipText = Localization.Translate("已关闭");
		}
		else
		{
			mode2Floor.color = Color.clear;
			if (num19 == 1)
			{
				mode2Icon.sprite = lowPrioritySprite;
				mode2Btn.tips.tipText = Localization.Translate("低优先");
			}
			else if (num19 == 2)
			{
				mode2Icon.sprite = normalPrioritySprite;
				mode2Btn.tips.tipText = Localization.Translate("均衡");
			}
			else if (num19 == 3)
			{
				mode2Icon.sprite = highPrioritySprite;
				mode2Btn.tips.tipText = Localization.Translate("高优先");
			}
		}
		mode3Btn.tips.tipTitle = ((!mode3Btn.button.interactable) ? "" : Localization.Translate("太空按钮标题"));
		int num20 = ((byte)reference.vsSettings & 0xC0) >> 6;
		if (num20 == 0)
		{
			mode3Icon.sprite = fullTransparentSprite;
			mode3Floor.color = disableModeColor;
			mode3Btn.tips.tipText = Localization.Translate("已关闭");
		}
		else
		{
			mode3Floor.color = Color.clear;
			if (num20 == 1)
			{
				mode3Icon.sprite = lowPrioritySprite;
				mode3Btn.tips.tipText = Localization.Translate("低优先");
			}
			else if (num20 == 2)
			{
				mode3Icon.sprite = normalPrioritySprite;
				mode3Btn.tips.tipText = Localization.Translate("均衡");
			}
			else if (num20 == 3)
			{
				mode3Icon.sprite = highPrioritySprite;
				mode3Btn.tips.tipText = Localization.Translate("高优先");
			}
		}
		// A mouse press outside the selector box rectangle, tested with the overlay canvas camera,
		// hides the box while it is open.
		if ((Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2)) && !RectTransformUtility.RectangleContainsScreenPoint(selectBoxRt, Input.mousePosition, UIRoot.instance.overlayCanvas.worldCamera) && selectBoxRt.gameObject.activeSelf)
		{
			selectBoxRt.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Lays out what depends only on the turret and its prototype, and seeds the per-frame fields
	/// once. It returns early while inactive, because the systems it reads are bound only in
	/// _OnOpen.
	/// </summary>
	private void OnTurretIdChange()
	{
		if (!active)
		{
			return;
		}
		if (turretId == 0 || factory == null)
		{
			_Close();
			return;
		}
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (reference.id != turretId)
		{
			_Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(factory.entityPool[reference.entityId].protoId);
		if (itemProto == null)
		{
			_Close();
			return;
		}
		titleText.text = itemProto.name;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		// Here the network serve ratio drives both the served power figure and the rate, whereas
		// _OnUpdate takes the served power from the consumer ratio.
		float num = powerSystem.networkServes[consumerPool[reference.pcId].networkId];
		long num2 = (long)((double)(consumerPool[reference.pcId].requiredEnergy * 60) * (double)num);
		PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[itemProto.ModelIndex];
		StringBuilderUtility.WriteKMG(powerCurrentSB, 8, num2);
		// isLaser is decided only here from the component type. The rate title switches between
		// two localized labels to match.
		if (reference.type == ETurretType.Laser)
		{
			isLaser = true;
			bpmTitle.text = Localization.Translate("每秒伤害");
			float num3 = (float)consumerPool[reference.pcId].requiredEnergy / (float)consumerPool[reference.pcId].workEnergyPerTick;
			num *= ((num3 > 1f) ? 1f : num3);
			float num4 = (reference.supernovaCharging ? 0f : (reference.supernovaBursting ? ((float)((int)reference.supernova_strength + 1) * num) : num));
			float num5 = 100f * prefabDesc.turretDamageScale * history.energyDamageScale * num4 * 0.6f;
			bpmText.text = (reference.isWorking ? (num5.ToString("0.##") + " /s") : (0.ToString() + " /s"));
			currentPowerText.text = powerCurrentSB.ToString();
		}
		else
		{
			isLaser = false;
			bpmTitle.text = Localization.Translate("当前射速");
			bpmText.text = (reference.isWorking ? ((prefabDesc.turretROF * (float)prefabDesc.turretMuzzleCount * 60f * num * (float)(reference.supernova_strength + 1) / (prefabDesc.turretRoundInterval + prefabDesc.turretMuzzleInterval * ((float)prefabDesc.turretMuzzleCount - 1f))).ToString("0.##") + " /s") : (0.ToString() + " /s"));
			currentPowerText.text = powerCurrentSB.ToString();
		}
		for (int i = 0; i < groupSelectionBtns.Length; i++)
		{
			UIButton uIButton = groupSelectionBtns[i];
			uIButton.highlighted = uIButton.data == reference.group;
		}
		// flag tests bits 0xC0 and flag2 bits 0x0F. When both are set, the space-range and pitch
		// rows move 20 units down, below the ground-range row that flag2 shows.
		bool flag = ((byte)itemProto.prefabDesc.turretVSCaps & 0xC0u) > 0;
		bool flag2 = ((byte)itemProto.prefabDesc.turretVSCaps & 0xFu) > 0;
		bool flag3 = flag2 && flag;
		vsGroundRangeLabelRt.gameObject.SetActive(flag2);
		vsGroundRangeTextRt.gameObject.SetActive(flag2);
		vsSpaceRangeLabelRt.gameObject.SetActive(flag);
		vsSpaceRangeTextRt.gameObject.SetActive(flag);
		vsSpaceRangeLabelRt.anchoredPosition = (flag3 ? new Vector2(12f, -52f) : new Vector2(12f, -32f));
		vsSpaceRangeTextRt.anchoredPosition = (flag3 ? new Vector2(12f, -52f) : new Vector2(12f, -32f));
		pitchDownMaxLabelRt.anchoredPosition = (flag3 ? new Vector2(12f, -72f) : new Vector2(12f, -52f));
		pitchDownMaxTextRt.anchoredPosition = (flag3 ? new Vector2(12f, -72f) : new Vector2(12f, -52f));
		// A minimum range of 0 shows only the maximum. Otherwise the text is "min ~ max", followed
		// by the localized unit suffix.
		vsGroundRangeText.text = ((prefabDesc.turretMinAttackRange == 0f) ? (prefabDesc.turretMaxAttackRange + Localization.Translate("空格米")) : ($"{prefabDesc.turretMinAttackRange} ~ {prefabDesc.turretMaxAttackRange}" + Localization.Translate("空格米")));
		vsSpaceRangeText.text = prefabDesc.turretSpaceAttackRange + Localization.Translate("空格米");
		// Pitch is shown as the negated down limit to the up limit: down 20 and up 60 print "-20°
		// ~ 60°".
		pitchLimitText.text = -prefabDesc.turretPitchDownMax + "° ~ " + prefabDesc.turretPitchUpMax + "°";
		ammoUIBtn.tips.itemId = 0;
		ammoUIBtn.tips.itemInc = 0;
		ammoUIBtn.tips.itemCount = 0;
		ammoUIBtn.tips.type = UIButton.ItemTipType.Item;
		// Height is 430 without the 0xC0 bits, 500 with them alone and 520 with both bit groups.
		// _OnUpdate then resets the height every frame.
		windowTrans.sizeDelta = ((!flag) ? new Vector2(windowTrans.sizeDelta.x, 430f) : (flag3 ? new Vector2(windowTrans.sizeDelta.x, 520f) : new Vector2(windowTrans.sizeDelta.x, 500f)));
		mode0Btn.button.interactable = ((byte)reference.vsCaps & 3) > 0;
		mode1Btn.button.interactable = ((byte)reference.vsCaps & 0xCu) > 0;
		mode2Btn.button.interactable = ((byte)reference.vsCaps & 0x30u) > 0;
		mode3Btn.button.interactable = ((byte)reference.vsCaps & 0xC0u) > 0;
		// Same two-bit priority decoding as in _OnUpdate, without the tooltip text.
		int num6 = ((byte)reference.vsSettings & 3);
		if (num6 == 0)
		{
			mode0Icon.sprite = fullTransparentSprite;
			mode0Floor.color = disableModeColor;
		}
		else
		{
			mode0Floor.color = Color.clear;
			if (num6 == 1)
			{
				mode0Icon.sprite = lowPrioritySprite;
			}
			else if (num6 == 2)
			{
				mode0Icon.sprite = normalPrioritySprite;
			}
			else if (num6 == 3)
			{
				mode0Icon.sprite = highPrioritySprite;
			}
		}
		int num7 = ((byte)reference.vsSettings & 0xC) >> 2;
		if (num7 == 0)
		{
			mode1Icon.sprite = fullTransparentSprite;
			mode1Floor.color = disableModeColor;
		}
		else
		{
			mode1Floor.color = Color.clear;
			if (num7 == 1)
			{
				mode1Icon.sprite = lowPrioritySprite;
			}
			else if (num7 == 2)
			{
				mode1Icon.sprite = normalPrioritySprite;
			}
			else if (num7 == 3)
			{
				mode1Icon.sprite = highPrioritySprite;
			}
		}
		int num8 = ((byte)reference.vsSettings & 0x30) >> 4;
		if (num8 == 0)
		{
			mode2Icon.sprite = fullTransparentSprite;
			mode2Floor.color = disableModeColor;
		}
		else
		{
			mode2Floor.color = Color.clear;
			if (num8 == 1)
			{
				mode2Icon.sprite = lowPrioritySprite;
			}
			else if (num8 == 2)
			{
				mode2Icon.sprite = normalPrioritySprite;
			}
			else if (num8 == 3)
			{
				mode2Icon.sprite = highPrioritySprite;
			}
		}
		int num9 = ((byte)reference.vsSettings & 0xC0) >> 6;
		if (num9 == 0)
		{
			mode3Icon.sprite = fullTransparentSprite;
			mode3Floor.color = disableModeColor;
			// The early return ends the method. Nothing follows the layer-3 block.
			return;
		}
		mode3Floor.color = Color.clear;
		if (num9 == 1)
		{
			mode3Icon.sprite = lowPrioritySprite;
		}
		else if (num9 == 2)
		{
			mode3Icon.sprite = normalPrioritySprite;
		}
		else if (num9 == 3)
		{
			mode3Icon.sprite = highPrioritySprite;
		}
	}

	/// <summary>
	/// Highlights the button matching burstModeIndex; 1, 2 and 3 line up with the single, group and
	/// global cases in SuperNovaBtn_onClick. Any other value leaves the highlights as they are.
	/// </summary>
	public void RefreshBurstModeUI()
	{
		switch (burstModeIndex)
		{
		case 1:
			activeSingleBtn.highlighted = true;
			activeGroupBtn.highlighted = false;
			activeGlobalBtn.highlighted = false;
			break;
		case 2:
			activeSingleBtn.highlighted = false;
			activeGroupBtn.highlighted = true;
			activeGlobalBtn.highlighted = false;
			break;
		case 3:
			activeSingleBtn.highlighted = false;
			activeGroupBtn.highlighted = false;
			activeGlobalBtn.highlighted = true;
			break;
		}
	}

	/// <summary>
	/// Toggles the entity's warning: a present warningId is disabled, otherwise a warning is
	/// enabled. _OnUpdate shows the new state on the next frame.
	/// </summary>
	private void AlarmSwitchButton_onClick(int obj)
	{
		if (turretId != 0 && factory != null)
		{
			ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
			if (reference.id == turretId)
			{
				if (factory.entityPool[reference.entityId].warningId > 0)
				{
					factory.DisableEntityWarning(reference.entityId);
				}
				else
				{
					factory.EnableEntityWarning(reference.entityId);
				}
			}
		}
	}

	/// <summary>
	/// Stores the button's data in the shared static mode, so the choice carries over to other
	/// turrets and later openings.
	/// </summary>
	private void BurstModeBtn_onClick(int obj)
	{
		burstModeIndex = obj;
		RefreshBurstModeUI();
	}

	/// <summary>
	/// This turret's own inSupernova decides the direction for all three scopes: if it is in
	/// supernova, the single, group or global supernova is cancelled, otherwise it is started.
	/// Afterwards the scenario is notified only if this turret ended up in supernova.
	/// </summary>
	private void SuperNovaBtn_onClick(int obj)
	{
		if (turretId != 0 && factory != null && player != null)
		{
			ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
			if (reference.id == turretId)
			{
				switch (burstModeIndex)
				{
				case 1:
					if (reference.inSupernova)
					{
						reference.CancelSupernova();
					}
					else
					{
						reference.SetSupernova();
					}
					break;
				case 2:
					if (reference.inSupernova)
					{
						defenseSystem.CancelGroupTurretSupernova(reference.group);
					}
					else
					{
						defenseSystem.SetGroupTurretsSupernova(reference.group);
					}
					break;
				case 3:
					if (reference.inSupernova)
					{
						defenseSystem.CancelGlobalTurretSupernova();
					}
					else
					{
						defenseSystem.SetGlobalTurretsSupernova();
					}
					break;
				}
				if (reference.inSupernova)
				{
					GameMain.gameScenario.NotifyOnSupernovaUITriggered();
				}
			}
		}
	}

	/// <summary>
	/// Moves ammo between the player's hand and the turret stock. A held id with a count of 0 is
	/// cleared. A held item not listed in turretNeeds is refused, a matching or empty stock is
	/// topped up toward 100, and a different loaded item is swapped when the hand holds at most
	/// 100. An empty hand takes the whole stock.
	/// </summary>
	private void AmmoBtn_onClick()
	{
		if (turretId == 0 || factory == null || player == null)
		{
			return;
		}
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (reference.id != turretId)
		{
			return;
		}
		int[] array = ItemProto.turretNeeds[(int)reference.type];
		if (array == null)
		{
			return;
		}
		if (player.inhandItemId > 0 && player.inhandItemCount == 0)
		{
			player.SetHandItems(0, 0);
			return;
		}
		if (player.inhandItemId > 0 && player.inhandItemCount > 0)
		{
			bool flag = false;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == player.inhandItemId)
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				UIRealtimeTip.Popup(Localization.Translate("错误弹种"));
				return;
			}
			// Top-up: the room is 100 minus the current stock, floored at 0, and the amount moved
			// is the smaller of the room and the hand count. Example: stock 70 and hand 50 move
			// 30. A stock of 100 moves nothing and shows the full-slot tip.
			if (player.inhandItemId == reference.itemId || reference.itemId == 0)
			{
				int num = 100 - reference.itemCount;
				if (num < 0)
				{
					num = 0;
				}
				int num2 = ((player.inhandItemCount < num) ? player.inhandItemCount : num);
				if (num2 <= 0)
				{
					UIRealtimeTip.Popup(Localization.Translate("栏位已满"));
					return;
				}
				// split_inc works on local copies, so only its return value, the inc points
				// leaving the hand, is used. The hand's inc is reduced by that amount below.
				int n = player.inhandItemCount;
				int m = player.inhandItemInc;
				int p = num2;
				int num3 = split_inc(ref n, ref m, p);
				if (reference.itemId == 0)
				{
					defenseSystem.turrets.buffer[turretId].SetNewItem(player.inhandItemId, (short)num2, (short)num3);
				}
				else
				{
					defenseSystem.turrets.buffer[turretId].itemCount += (short)num2;
					defenseSystem.turrets.buffer[turretId].itemInc += (short)num3;
				}
				player.AddHandItemCount_Unsafe(-num2);
				player.SetHandItemInc_Unsafe(player.inhandItemInc - num3);
				// An emptied hand has its id, count and inc all reset, so no zero-count item stays
				// held.
				if (player.inhandItemCount <= 0)
				{
					player.SetHandItemId_Unsafe(0);
					player.SetHandItemCount_Unsafe(0);
					player.SetHandItemInc_Unsafe(0);
				}
				return;
			}
			// Swap: the old stock is saved and replaced by the whole hand. The saved stock then
			// goes to the package when shift or control is held, and to the hand otherwise.
			if (player.inhandItemCount > 100)
			{
				UIRealtimeTip.Popup(Localization.Translate("无法交换弹药"));
				return;
			}
			short itemId = reference.itemId;
			short itemCount = reference.itemCount;
			short itemInc = reference.itemInc;
			reference.ClearItem();
			reference.SetNewItem(player.inhandItemId, (short)player.inhandItemCount, (short)player.inhandItemInc);
			player.SetHandItemId_Unsafe(0);
			player.SetHandItemCount_Unsafe(0);
			player.SetHandItemInc_Unsafe(0);
			if (VFInput.shift || VFInput.control)
			{
				int num4 = player.TryAddItemToPackage(itemId, itemCount, itemInc);
				UIItemup.Up(itemId, num4);
			}
			else
			{
				player.SetHandItemId_Unsafe(itemId);
				player.SetHandItemCount_Unsafe(itemCount);
				player.SetHandItemInc_Unsafe(itemInc);
			}
		}
		else
		{
			// Taking from the turret requires an empty hand and a loaded item id.
			if (player.inhandItemId != 0 || player.inhandItemCount != 0)
			{
				return;
			}
			if (reference.itemId == 0)
			{
				return;
			}
			// With a stock of 0, the method returns when either bulletCount or itemBulletCount is
			// non-zero.
			if (reference.itemCount == 0 && reference.bulletCount != 0)
			{
				return;
			}
			if (reference.itemCount == 0 && reference.itemBulletCount != 0)
			{
				return;
			}
			if (VFInput.shift || VFInput.control)
			{
				int num5 = player.TryAddItemToPackage(reference.itemId, reference.itemCount, reference.itemInc);
				UIItemup.Up(reference.itemId, num5);
			}
			else
			{
				player.SetHandItemId_Unsafe(reference.itemId);
				player.SetHandItemCount_Unsafe(reference.itemCount);
				player.SetHandItemInc_Unsafe(reference.itemInc);
			}
			// With bullets left in the magazine, ClearItemTurret is called instead of ClearItem.
			if (reference.bulletCount == 0)
			{
				reference.ClearItem();
			}
			else
			{
				reference.ClearItemTurret();
			}
		}
	}

	/// <summary>
	/// Loads one of the turret type's turretNeeds items from the package while the hand is empty,
	/// with obj as the index into that list. A second click on the same item within 0.33 seconds of
	/// game time instead calls FocusOnReplicate for it and resets the double-click state.
	/// </summary>
	public void OnHandFillAmmoButtonClick(int obj)
	{
		if (turretId == 0 || factory == null || player == null)
		{
			return;
		}
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (reference.id != turretId)
		{
			return;
		}
		int[] array = ItemProto.turretNeeds[(int)reference.type];
		if (array == null || player.inhandItemId > 0)
		{
			return;
		}
		int num = array[obj];
		if (dblClickItemId == num && GameMain.gameTime - dblClickTime < 0.33000001311302185)
		{
			UIRoot.instance.uiGame.FocusOnReplicate(num);
			dblClickTime = 0.0;
			dblClickItemId = 0;
			return;
		}
		dblClickItemId = num;
		dblClickTime = GameMain.gameTime;
		// When the package holds none, a tip shows and the click stays recorded, so a quick second
		// click still counts as a double-click.
		int itemCount = player.package.GetItemCount(num);
		if (itemCount == 0)
		{
			UIRealtimeTip.Popup(Localization.Translate("双击打开合成器"));
			return;
		}
		// Takes at most 100 from the package tail, so a package holding 250 gives 100.
		// TakeTailItems may change the id and count through ref, so SetNewItem runs only if both
		// stay positive.
		int num2 = ((itemCount > 100) ? 100 : itemCount);
		player.package.TakeTailItems(ref num, ref num2, out var inc);
		if (num > 0 && num2 > 0)
		{
			reference.SetNewItem((short)num, (short)num2, (short)inc);
			dblClickTime = 0.0;
			dblClickItemId = 0;
		}
	}

	/// <summary>
	/// The player's transfer-intent event acts as a click on the ammo slot. Its three arguments are
	/// ignored.
	/// </summary>
	private void OnPlayerIntedToTransferItems(int arg1, int arg2, int arg3)
	{
		AmmoBtn_onClick();
	}

	/// <summary>
	/// Clicking the turret's current group sets the group to 0. Any other button moves the turret
	/// to that group, and the highlights refresh at once rather than on the next update.
	/// </summary>
	private void GroupSelectionBtn_onClick(int obj)
	{
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (obj == reference.group)
		{
			reference.SetGroup(0);
		}
		else
		{
			reference.SetGroup(obj);
		}
		for (int i = 0; i < groupSelectionBtns.Length; i++)
		{
			UIButton uIButton = groupSelectionBtns[i];
			uIButton.highlighted = uIButton.data == reference.group;
		}
	}

	/// <summary>
	/// Offers the whole stock (id, count, inc) to the package, shows the pickup indicator with the
	/// count TryAddItemToPackage returns, then clears the turret's item.
	/// </summary>
	private void ClearMagBtn_onClick(int obj)
	{
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (reference.itemId != 0)
		{
			int num = player.TryAddItemToPackage(reference.itemId, reference.itemCount, reference.itemInc);
			UIItemup.Up(reference.itemId, num);
			reference.ClearItem();
		}
	}

	/// <summary>
	/// Remembers which layer (0-3) the selector edits and reparents the shared box under that
	/// layer's row. worldPositionStays false keeps the box's local layout.
	/// </summary>
	private void OnVSModeButtonClicked(int value)
	{
		vsModeSelectIndex = value;
		selectBoxRt.gameObject.SetActive(value: true);
		if (value == 0)
		{
			selectBoxRt.SetParent(mode0Rt, worldPositionStays: false);
		}
		else if (value == 1)
		{
			selectBoxRt.SetParent(mode1Rt, worldPositionStays: false);
		}
		else if (value == 2)
		{
			selectBoxRt.SetParent(mode2Rt, worldPositionStays: false);
		}
		else if (value == 3)
		{
			selectBoxRt.SetParent(mode3Rt, worldPositionStays: false);
		}
	}

	/// <summary>
	/// Writes the chosen priority (0-3) into the layer picked in OnVSModeButtonClicked. vsSettings
	/// is ANDed with a per-layer mask constant, then value &lt;&lt; layer * 2 is ORed in; layer 2
	/// with priority 3 ORs in 3 &lt;&lt; 4 = 0x30. Search reruns only when the settings actually
	/// changed, and the selector closes afterwards.
	/// </summary>
	private void OnPrioritySelectButtonClicked(int value)
	{
		if (turretId == 0 || factory == null || player == null)
		{
			return;
		}
		ref TurretComponent reference = ref defenseSystem.turrets.buffer[turretId];
		if (reference.id != turretId)
		{
			return;
		}
		VSLayerMask vSLayerMask = reference.vsSettings;
		switch (vsModeSelectIndex)
		{
		case 0:
			reference.vsSettings &= VSLayerMask.AirAngOrbitAndSpace;
			break;
		case 1:
			reference.vsSettings &= VSLayerMask.GroundAndOrbitAndSpace;
			break;
		case 2:
			reference.vsSettings &= VSLayerMask.GroundAndAirAndSpace;
			break;
		case 3:
			reference.vsSettings &= VSLayerMask.GroundAndAirAndOrbit;
			break;
		}
		reference.vsSettings |= (VSLayerMask)((byte)(value << vsModeSelectIndex * 2));
		if (reference.vsSettings != vSLayerMask)
		{
			reference.Search(factory, PlanetFactory.PrefabDescByModelIndex[factory.entityPool[reference.entityId].modelIndex], GameMain.gameTick);
		}
		selectBoxRt.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Splits the inc points m spread over n items when p items leave, returning the points taken
	/// and leaving n and m at what stays. Each item gets m / n points, and the remainder stays with
	/// the remaining items first. Example: n 10, m 25, p 4 gives base 2 and remainder 5; 6 items
	/// stay, so the 4 taken get 8 and m becomes 17. With p 8 only 2 stay, so the taken get 16 + 3 =
	/// 19. An n of 0 returns 0.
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
