/*
 * Drives the station inspection window: it reads one station from the local planet's transport
 * pool, fills the storage rows, sliders and toggles from it, and writes user edits straight back
 * into that station, its power consumer or its miner. The stationId setter and _OnOpen both call
 * OnStationIdChange, which rebuilds the layout for one of four station kinds: collector, vein
 * collector, stellar, or planetary. _OnUpdate redraws the power, energy and vehicle counts every
 * frame. Click handlers move drones, ships or warpers between the player's hand or inventory and
 * the station. event_lock stops the refresh's own writes to widgets from feeding back into the
 * station through the change handlers.
 */
using UnityEngine;

public class UIStationWindow: ManualBehaviour
{
    [SerializeField]
    public RectTransform windowTrans;
    [SerializeField]
    public UnityEngine.UI.Text titleText;
    [SerializeField]
    public UnityEngine.UI.InputField nameInput;
    [SerializeField]
    public UnityEngine.UI.Text namePlaceHolder;
    [SerializeField]
    public RectTransform powerGroupRect;
    [SerializeField]
    public UnityEngine.UI.Image powerIcon;
    [SerializeField]
    public UnityEngine.UI.Text powerText;
    [SerializeField]
    public UnityEngine.UI.Text stateText;
    [SerializeField]
    public UnityEngine.UI.Text energyText;
    [SerializeField]
    public UnityEngine.UI.Image energyBar;
    [SerializeField]
    public UIButton droneIconButton;
    [SerializeField]
    public UnityEngine.UI.Image droneIconImage;
    [SerializeField]
    public UnityEngine.UI.Text droneCountText;
    [SerializeField]
    public UIButton droneAutoReplenishButton;
    [SerializeField]
    public UIButton shipIconButton;
    [SerializeField]
    public UnityEngine.UI.Image shipIconImage;
    [SerializeField]
    public UnityEngine.UI.Text shipCountText;
    [SerializeField]
    public UIButton shipAutoReplenishButton;
    [SerializeField]
    public UIButton warperIconButton;
    [SerializeField]
    public UnityEngine.UI.Image warperIconImage;
    [SerializeField]
    public UnityEngine.UI.Text warperCountText;
    [SerializeField]
    public UnityEngine.GameObject panelDown;
    [SerializeField]
    public RectTransform panelDownTrans;
    [SerializeField]
    public UIVeinCollectorPanel veinCollectorPanel;
    [SerializeField]
    public UnityEngine.GameObject droneBox;
    [SerializeField]
    public UnityEngine.GameObject shipBox;
    [SerializeField]
    public UnityEngine.GameObject warperBox;
    [SerializeField]
    public UnityEngine.GameObject powerStateObj;
    [SerializeField]
    public UIStationStorage storageUIPrefab;
    /// <summary>
    /// Six storage row widgets are cloned from storageUIPrefab in _OnCreate. Each refresh binds the
    /// first N rows to the station and closes the rest, so a station with more than six slots only
    /// gets rows for the first six.
    /// </summary>
    private UIStationStorage[] storageUIs;
    [Header("Configuration UIs")]
    [SerializeField]
    public RectTransform configGroup;
    [SerializeField]
    public RectTransform maxChargePowerGroup;
    [SerializeField]
    public RectTransform maxTripDroneGroup;
    [SerializeField]
    public RectTransform maxTripVesselGroup;
    [SerializeField]
    public RectTransform includeOrbitCollectorGroup;
    [SerializeField]
    public RectTransform warperDistanceGroup;
    [SerializeField]
    public RectTransform warperNecessaryGroup;
    [SerializeField]
    public RectTransform minDeliverDroneGroup;
    [SerializeField]
    public RectTransform minDeliverVesselGroup;
    [SerializeField]
    public RectTransform minPilerGroup;
    [SerializeField]
    public RectTransform maxMiningSpeedGroup;
    [SerializeField]
    public RectTransform pilerTechGroup;
    [SerializeField]
    public UnityEngine.UI.Slider maxChargePowerSlider;
    [SerializeField]
    public UnityEngine.UI.Text maxChargePowerValue;
    [SerializeField]
    public UnityEngine.UI.Slider maxTripDroneSlider;
    [SerializeField]
    public UnityEngine.UI.Text maxTripDroneValue;
    [SerializeField]
    public UnityEngine.UI.Slider maxTripVesselSlider;
    [SerializeField]
    public UnityEngine.UI.Text maxTripVesselValue;
    [SerializeField]
    public UIButton includeOrbitCollectorButton;
    [SerializeField]
    public UnityEngine.UI.Image includeOrbitCollectorCheck;
    [SerializeField]
    public UnityEngine.UI.Slider warperDistanceSlider;
    [SerializeField]
    public UnityEngine.UI.Text warperDistanceValue;
    [SerializeField]
    public UIButton warperNecessaryButton;
    [SerializeField]
    public UnityEngine.UI.Image warperNecessaryCheck;
    [SerializeField]
    public UnityEngine.UI.Slider minDeliverDroneSlider;
    [SerializeField]
    public UnityEngine.UI.Text minDeliverDroneValue;
    [SerializeField]
    public UnityEngine.UI.Slider minDeliverVesselSlider;
    [SerializeField]
    public UnityEngine.UI.Text minDeliverVesselValue;
    [SerializeField]
    public UnityEngine.UI.Slider maxMiningSpeedSlider;
    [SerializeField]
    public UnityEngine.UI.Text maxMiningSpeedValue;
    [SerializeField]
    public UnityEngine.UI.Slider minPilerSlider;
    [SerializeField]
    public UnityEngine.UI.Image minPilerSliderFillImage;
    [SerializeField]
    public UnityEngine.UI.Text minPilerValue;
    [SerializeField]
    public UIButton techPilerButton;
    [SerializeField]
    public UnityEngine.UI.Image techPilerCheck;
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
    public Color powerOffIconColor;
    [SerializeField]
    public Color energyBarColor0;
    [SerializeField]
    public Color energyBarColor1;
    [SerializeField]
    public Color energyTextColor0;
    [SerializeField]
    public Color energyTextColor1;
    [SerializeField]
    public Color energyTextColor2;
    [SerializeField]
    public Color idleColor;
    [SerializeField]
    public Color chargeColor;
    [SerializeField]
    public Color orderInColor;
    [SerializeField]
    public Color orderOutColor;

    /// <summary>
    /// Backing store for stationId. _OnClose writes it directly so that resetting it to 0 does not
    /// run a refresh through the setter.
    /// </summary>
    int _stationId;
    /// <summary>
    /// Setting this id refreshes the window at once. OnStationIdChange does nothing while the
    /// window is inactive, and _OnOpen runs it again once factory and transport are in place.
    /// </summary>
    public int stationId
    {
        get
        {
            return this._stationId;
        }
        set
        {
            this._stationId = value;
            this.OnStationIdChange();
        }
    }

    /// <summary>
    /// These references are taken from the local planet in _OnOpen and nulled in _OnClose. Every
    /// handler checks factory for null before it touches the pools.
    /// </summary>
    public PlanetFactory factory;

    public PlanetTransport transport;

    public PowerSystem powerSystem;

    public FactorySystem factorySystem;

    public Player player;

    /// <summary>
    /// Holds the prefab's per-tick work energy from the last refresh. That refresh uses it to set
    /// the charge slider's range.
    /// </summary>
    public long workEnergyPrefab;

    /// <summary>
    /// Reusable text buffers that WriteKMG fills in place, so the per-frame update does not
    /// allocate a new builder. One buffer is for power (W) and one for stored energy (J).
    /// </summary>
    private System.Text.StringBuilder powerServedSB;
    private System.Text.StringBuilder powerAccumulatedSB;

    /// <summary>
    /// Set to true for the length of OnStationIdChange. Setting slider values and input text there
    /// fires their change events, and every handler that writes to the station returns early while
    /// this is true, so loading values never writes them back.
    /// </summary>
    private bool event_lock;

    /// <summary>
    /// Builds the six storage rows once for the life of the window and links each one back to this
    /// window, then creates the vein collector sub-panel.
    /// </summary>
    protected override void _OnCreate()
    {
        this.storageUIs = new UIStationStorage[6];
        for (int i = 0; i < 6; i++)
        {
            // Each clone is parented beside the prefab and stacked 76 units apart from y = -90.
            // Row 0 sits at -90 and row 5 at -470. The window heights in OnStationIdChange use the
            // same 76-unit step.
            this.storageUIs[i] = UnityEngine.Object.Instantiate<UIStationStorage>(this.storageUIPrefab, this.storageUIPrefab.transform.parent);
            (this.storageUIs[i].transform as RectTransform).anchoredPosition = new Vector2(40f, (float)(-90 - 76 * i));
            this.storageUIs[i].stationWindow = this;
            this.storageUIs[i]._Create();
        }
        this.veinCollectorPanel._Create();
    }

    /// <summary>
    /// Tears the rows and the sub-panel down in the same order _OnCreate built them, then drops the
    /// array.
    /// </summary>
    protected override void _OnDestroy()
    {
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Destroy();
        }
        this.storageUIs = null;
        this.veinCollectorPanel._Destroy();
    }

    /// <summary>
    /// Runs after _OnCreate, which it depends on, because it loops over storageUIs.
    /// </summary>
    protected override bool _OnInit()
    {
        // The builders start as nine spaces plus a unit letter, with a capacity of 12, which
        // leaves room for the width-8 writes done later.
        this.powerServedSB = new System.Text.StringBuilder("         W", 12);
        this.powerAccumulatedSB = new System.Text.StringBuilder("         J", 12);
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            // Every row and the sub-panel get the same data object as this window.
            this.storageUIs[i]._Init(this.data);
        }
        // The three icon buttons show item tips for the same item ids that their click handlers
        // accept (5001, 5002 and 1210). Their icons are loaded from LDB.items below.
        this.droneIconButton.tips.itemId = 5001;
        this.droneIconButton.tips.itemInc = 0;
        this.droneIconButton.tips.itemCount = 0;
        this.droneIconButton.tips.type = UIButton.ItemTipType.Other;
        this.shipIconButton.tips.itemId = 5002;
        this.shipIconButton.tips.itemInc = 0;
        this.shipIconButton.tips.itemCount = 0;
        this.shipIconButton.tips.type = UIButton.ItemTipType.Other;
        this.warperIconButton.tips.itemId = 1210;
        this.warperIconButton.tips.itemInc = 0;
        this.warperIconButton.tips.itemCount = 0;
        this.warperIconButton.tips.type = UIButton.ItemTipType.Other;
        // These lookups are not null-checked, so these three item ids must exist in the item
        // table.
        ItemProto itemProto = LDB.items.Select(5001);
        this.droneIconImage.sprite = itemProto.iconSprite;
        ItemProto itemProto2 = LDB.items.Select(5002);
        this.shipIconImage.sprite = itemProto2.iconSprite;
        ItemProto itemProto3 = LDB.items.Select(1210);
        this.warperIconImage.sprite = itemProto3.iconSprite;
        this.veinCollectorPanel._Init(this.data);
        return true;
    }

    /// <summary>
    /// Frees the child widgets. The rows themselves stay allocated until _OnDestroy.
    /// </summary>
    protected override void _OnFree()
    {
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Free();
        }
        this.veinCollectorPanel._Free();
    }

    /// <summary>
    /// The buttons use += on their onClick events, and the sliders use Unity listeners.
    /// _OnUnregEvent must undo both kinds.
    /// </summary>
    protected override void _OnRegEvent()
    {
        this.droneIconButton.onClick += this.OnDroneIconClick;
        this.shipIconButton.onClick += this.OnShipIconClick;
        this.warperIconButton.onClick += this.OnWarperIconClick;
        this.droneAutoReplenishButton.onClick += this.OnDroneAutoReplenishButtonClick;
        this.shipAutoReplenishButton.onClick += this.OnShipAutoReplenishButtonClick;
        this.warperNecessaryButton.onClick += this.OnWarperNecessaryClick;
        this.includeOrbitCollectorButton.onClick += this.OnIncludeOrbitCollectorClick;
        // Each slider handler checks event_lock before it writes to the station, except the warper
        // distance handler, which clamps the value first.
        this.maxChargePowerSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMaxChargePowerSliderValueChange));
        this.maxTripDroneSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMaxTripDroneSliderValueChange));
        this.maxTripVesselSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMaxTripVesselSliderValueChange));
        this.warperDistanceSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnWarperDistanceValueChange));
        this.minDeliverDroneSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMinDeliverDroneValueChange));
        this.minDeliverVesselSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMinDeliverVesselValueChange));
        this.maxMiningSpeedSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMaxMiningSpeedChange));
        this.minPilerSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnMinPilerValueChange));
        this.techPilerButton.onClick += this.OnTechPilerClick;

    }

    /// <summary>
    /// The slider side calls RemoveAllListeners, which removes every listener on those sliders,
    /// including ones not added in _OnRegEvent.
    /// </summary>
    protected override void _OnUnregEvent()
    {
        this.droneIconButton.onClick -= this.OnDroneIconClick;
        this.shipIconButton.onClick -= this.OnShipIconClick;
        this.warperIconButton.onClick -= this.OnWarperIconClick;
        this.droneAutoReplenishButton.onClick -= this.OnDroneAutoReplenishButtonClick;
        this.shipAutoReplenishButton.onClick -= this.OnShipAutoReplenishButtonClick;
        this.warperNecessaryButton.onClick -= this.OnWarperNecessaryClick;
        this.includeOrbitCollectorButton.onClick -= this.OnIncludeOrbitCollectorClick;
        // RemoveAllListeners only drops listeners added from script. Listeners wired in the
        // inspector are kept.
        this.maxChargePowerSlider.onValueChanged.RemoveAllListeners();
        this.maxTripDroneSlider.onValueChanged.RemoveAllListeners();
        this.maxTripVesselSlider.onValueChanged.RemoveAllListeners();
        this.warperDistanceSlider.onValueChanged.RemoveAllListeners();
        this.minDeliverDroneSlider.onValueChanged.RemoveAllListeners();
        this.minDeliverVesselSlider.onValueChanged.RemoveAllListeners();
        this.maxMiningSpeedSlider.onValueChanged.RemoveAllListeners();
        this.minPilerSlider.onValueChanged.RemoveAllListeners();
        this.techPilerButton.onClick -= this.OnTechPilerClick;
    }

    /// <summary>
    /// The window's data sources are bound only when the player is on a planet with a factory. If
    /// not, OnStationIdChange is never called here and _OnUpdate closes the window on its first
    /// frame.
    /// </summary>
    protected override void _OnOpen()
    {
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.transport = this.factory.transport;
            this.powerSystem = this.factory.powerSystem;
            this.factorySystem = this.factory.factorySystem;
            this.player = GameMain.mainPlayer;
            // The references above must be set first, because the refresh reads transport, factory
            // and factorySystem.
            this.OnStationIdChange();
            // The refresh may have closed the window for an invalid station. In that case no
            // name-input or transfer listeners are attached.
            if (this.active)
            {
                // Both the per-keystroke and end-of-edit events save the name. During a refresh,
                // OnNameInputSubmit ignores the event because event_lock is set.
                this.nameInput.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnNameInputSubmit));
                this.nameInput.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnNameInputSubmit));
                this.player.onIntendToTransferItems += this.OnPlayerIntendToTransferItems;
            }
        }
        // Moving the window to last sibling draws it above its sibling windows.
        base.transform.SetAsLastSibling();
        // The item picker's show-all mode follows whether sandbox tools are enabled.
        UIItemPicker.showAll = GameMain.sandboxToolsEnabled;
    }

    /// <summary>
    /// Unhooks the player and name-input listeners, closes child widgets and any open item picker,
    /// and clears the player's inspect target when it points at this station. It then clears every
    /// cached reference.
    /// </summary>
    protected override void _OnClose()
    {
        // player is null when _OnOpen did not bind a factory, so the unsubscribe is skipped in
        // that case.
        if (this.player != null)
        {
            this.player.onIntendToTransferItems -= this.OnPlayerIntendToTransferItems;
        }
        // The name field's listeners are cleared on every close, whether or not _OnOpen added
        // them.
        this.nameInput.onValueChanged.RemoveAllListeners();
        this.nameInput.onEndEdit.RemoveAllListeners();
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Close();
        }
        this.veinCollectorPanel._Close();
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        // This runs before player and _stationId are cleared, because it needs both. The inspect
        // target is cleared only when it is an entity whose stationId matches this window's
        // station.
        if (this.stationId != 0 && this.factory != null)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].stationId == this.stationId)
            {
                actionInspect.InspectNothing();
            }
        }
        // Writing the field directly skips the setter, which would run a refresh against a window
        // that is closing.
        this._stationId = 0;
        this.factory = null;
        this.transport = null;
        this.powerSystem = null;
        this.factorySystem = null;
        this.player = null;
        // This also covers the early returns in OnStationIdChange that close the window without
        // reaching its own reset of the lock.
        this.event_lock = false;
    }

    /// <summary>
    /// Rebuilds the whole window from the current station: title, name, storage rows, slider
    /// positions, and the layout for the station's kind. It is called from the setter, from
    /// _OnOpen, and after piler changes.
    /// </summary>
    private void OnStationIdChange()
    {
        // The lock stays set until the last line. Each slider and text assignment below fires a
        // change event that must not write back into the station.
        this.event_lock = true;
        // When the window is inactive nothing is read, and the method only sets and clears the
        // lock.
        if (this.active)
        {
            // A zero id or a missing factory means there is nothing to show, so the window closes
            // itself.
            if (this.stationId == 0 || this.factory == null)
            {
                this._Close();
                return;
            }
            StationComponent sc = this.transport.stationPool[this.stationId];
            // A null slot, or a slot whose id no longer matches, means the station was removed or
            // the slot was reused. Either way the window closes.
            if (sc == null || sc.id != this.stationId)
            {
                this._Close();
                return;
            }
            // Clears UI selection, so a focused field or slider from before the refresh no longer
            // receives input.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            // The title comes from the item proto of the station's entity. If that proto is
            // missing, the window closes.
            ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[sc.entityId].protoId);
            if (itemProto == null)
            {
                this._Close();
                return;
            }
            this.titleText.text = itemProto.name;
            // A saved custom name fills the input. The placeholder shows a localized label plus
            // gid for stellar stations, or plus id for planetary ones, and is visible only while
            // the name is empty.
            string stationName = this.factory.ReadExtraInfoOnEntity(sc.entityId);
            string placeHolder = (sc.isStellar ? Localization.Translate("星际站点号") + sc.gid.ToString() : (Localization.Translate("本地站点号") + sc.id.ToString()));
            this.nameInput.text = stationName;
            this.namePlaceHolder.text = placeHolder;
            // Collector and vein-collector stations show one row per collection id. Other stations
            // show one row per storage slot.
            int count = (sc.isCollector || sc.isVeinCollector) ? sc.collectionIds.Length : sc.storage.Length;
            // Rows past count are unbound with station null and closed. Every row's pop-up menu is
            // closed, whether the row is used or not.
            for (int i = 0; i < this.storageUIs.Length; i++)
            {
                if (i < count)
                {
                    this.storageUIs[i].station = sc;
                    this.storageUIs[i].index = i;
                    this.storageUIs[i]._Open();
                }
                else
                {
                    this.storageUIs[i].station = null;
                    this.storageUIs[i].index = 0;
                    this.storageUIs[i]._Close();
                }
                this.storageUIs[i].ClosePopMenu();
            }

            // The warp-drive unlock flag decides whether the warper icon is shown and how wide the
            // power group is.
            bool warpWillUnlock = GameMain.history.logisticShipWarpDrive;

            // The lower panel is hidden only for collectors.
            this.panelDown.SetActive(!sc.isCollector);
            this.shipIconButton.gameObject.SetActive(sc.isStellar);
            this.shipAutoReplenishButton.gameObject.SetActive(sc.isStellar);
            this.warperIconButton.gameObject.SetActive(sc.isStellar && warpWillUnlock);
            // The power group is 320 wide for stellar stations with warp, 380 for stellar stations
            // without warp, and 440 for planetary stations. _OnUpdate lays the energy bar text
            // over widths 140 smaller (180, 240, 300).
            this.powerGroupRect.sizeDelta = new Vector2(sc.isStellar ? (warpWillUnlock ? 320 : 380) : 440, 40);
            // The charge slider works in whole steps of 50000 energy per tick. Its range runs from
            // half the prefab's work energy to five times it. For a prefab value of 1,000,000 the
            // range is 10 to 100. Integer division truncates the bounds and the current value.
            this.workEnergyPrefab = itemProto.prefabDesc.workEnergyPerTick;
            long b = this.workEnergyPrefab * 5L;
            long a = this.workEnergyPrefab / 2L;
            long num4 = this.factory.powerSystem.consumerPool[sc.pcId].workEnergyPerTick;
            this.maxChargePowerSlider.maxValue = (float)(b / 50000L);
            this.maxChargePowerSlider.minValue = (float)(a / 50000L);
            this.maxChargePowerSlider.value = (float)(num4 / 50000L);
            // The current per-tick draw times 60 is written into the power buffer.
            // OnMaxChargePowerSliderValueChange writes the same quantity as 3000000 × slider
            // value.
            StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num4 * 60L, true);
            this.maxChargePowerValue.text = this.powerServedSB.ToString();
            // tripRangeDrones is stored as a cosine. It is clamped to [-1, 1] so that Acos never
            // gets an out-of-range argument. The result is converted to whole degrees, so 0 gives
            // 90° and -1 gives 180°.
            double num5 = sc.tripRangeDrones;
            if (num5 > 1.0)
            {
                num5 = 1.0;
            }
            else if (num5 < -1.0)
            {
                num5 = -1.0;
            }
            float num6 = (float)System.Math.Round(System.Math.Acos(num5) / System.Math.PI * 180.0);
            this.maxTripDroneSlider.value = num6;
            this.maxTripDroneValue.text = num6.ToString("0 °");
            // The stored ship range divided by 2400000 is the figure shown with the ly suffix.
            // Values of 9999 or more display as ∞.
            double num7 = sc.tripRangeShips / 2400000.0;
            if (num7 < 9999.0)
            {
                this.maxTripVesselValue.text = num7.ToString("0 ly");
            }
            else
            {
                this.maxTripVesselValue.text = "∞";
            }
            // The slider is piecewise. Ranges below 20.5 map one to one. Ranges up to 60.5 map to
            // (v + 20) / 2, so 40 gives slider 30. Anything larger pins the slider at 41, which
            // the handler reads back as 10000. Together with the ∞ text this makes a two-step
            // scale.
            if (num7 < 20.5)
            {
                this.maxTripVesselSlider.value = (float)num7;
            }
            else if (num7 < 60.5)
            {
                this.maxTripVesselSlider.value = (float)((num7 + 20.0) * 0.5);
            }
            else
            {
                this.maxTripVesselSlider.value = 41f;
            }
            this.includeOrbitCollectorCheck.enabled = sc.includeOrbitCollector;
            // warpEnableDist divided by 40000 is the AU value. Below 10 it shows one decimal
            // place, and from 10 up it shows whole numbers.
            double num8 = sc.warpEnableDist / 40000.0;
            if (num8 < 10.0)
            {
                this.warperDistanceValue.text = num8.ToString("0.0 AU");
            }
            else
            {
                this.warperDistanceValue.text = num8.ToString("0 AU");
            }
            // This is the inverse of the piecewise map in OnWarperDistanceValueChange. For example
            // 3 AU gives 3 × 2 + 1 = 7, 8 AU gives 12, and 20 AU gives 20. Values of 21.99 and
            // above pin the slider at 21 (read back as 60). Values under 0.49 give slider 1, which
            // that handler raises to 2.
            if (num8 < 0.49)
            {
                this.warperDistanceSlider.value = 1f;
            }
            else if (num8 < 3.01)
            {
                this.warperDistanceSlider.value = (float)(num8 * 2.0 + 1.0);
            }
            else if (num8 < 12.01)
            {
                this.warperDistanceSlider.value = (float)(num8 + 4.0);
            }
            else if (num8 < 21.99)
            {
                this.warperDistanceSlider.value = (float)(num8 * 0.5 + 10.0);
            }
            else
            {
                this.warperDistanceSlider.value = 21f;
            }
            this.warperNecessaryCheck.enabled = sc.warperNecessary;
            // Delivery thresholds are stored as whole percentages, and the slider holds one tenth
            // of that, so 50 % becomes 5.0. Values of 1 or less put the slider at 0, and the label
            // never shows less than 1 %.
            int num9 = sc.deliveryDrones;
            this.minDeliverDroneSlider.value = ((num9 > 1) ? (0.1f * (float)num9) : 0f);
            if (num9 < 1)
            {
                num9 = 1;
            }
            this.minDeliverDroneValue.text = num9.ToString("0") + " %";
            num9 = sc.deliveryShips;
            this.minDeliverVesselSlider.value = ((num9 > 1) ? (0.1f * (float)num9) : 0f);
            if (num9 < 1)
            {
                num9 = 1;
            }
            this.minDeliverVesselValue.text = num9.ToString("0") + " %";

            // pilerCount 0 is the automatic mode. In that mode the tech toggle is checked and the
            // slider is dimmed but shows the tech maximum. Any other value is a fixed count.
            int pilerCount = sc.pilerCount;
            // The maximum starts at 1. For each of techs 3801, 3802 and 3803 that is unlocked, the
            // first unlock value of that tech is added to it. The piler groups are shown only when
            // the total is above 1.
            int maxPilers = 1;
            maxPilers = factory.gameData.history.TechUnlocked(3801) ? maxPilers + (int)LDB.techs.Select(3801).UnlockValues[0] : maxPilers;
            maxPilers = factory.gameData.history.TechUnlocked(3802) ? maxPilers + (int)LDB.techs.Select(3802).UnlockValues[0] : maxPilers;
            maxPilers = factory.gameData.history.TechUnlocked(3803) ? maxPilers + (int)LDB.techs.Select(3803).UnlockValues[0] : maxPilers;
            bool enablePiler = maxPilers > 1;
            this.minPilerSlider.maxValue = maxPilers;
            if (pilerCount == 0)
            {
                this.techPilerCheck.enabled = true;
                var colors = this.minPilerSlider.colors;
                colors.normalColor = new Color(1, 1, 1, 0.1f);
                colors.highlightedColor = new Color(1, 1, 1, 0.2f);
                colors.pressedColor = new Color(1, 1, 1, 0.2f);
                this.minPilerSlider.colors = colors;
                this.minPilerSliderFillImage.color = new Color(1, 1, 1, 0.1f);

                this.minPilerSlider.value = maxPilers;
                this.minPilerValue.text = maxPilers.ToString();

            }
            else
            {
                this.techPilerCheck.enabled = false;
                var colors = this.minPilerSlider.colors;
                colors.normalColor = new Color(1, 1, 1, 0.5f);
                colors.highlightedColor = new Color(1, 1, 1, 1f);
                colors.pressedColor = new Color(1, 1, 1, 1f);
                this.minPilerSlider.colors = colors;
                this.minPilerSliderFillImage.color = new Color(1, 1, 1, 0.5f);

                this.minPilerSlider.value = pilerCount;
                this.minPilerValue.text = pilerCount.ToString();

            }

            // Only the first storage row is moved. A vein collector moves it down to -190, and
            // every other kind puts it back at -90, because refreshes can switch between kinds on
            // the same window.
            if (!sc.isVeinCollector)
            {
                (this.storageUIs[0].transform as RectTransform).anchoredPosition = new Vector2(40f, -90f);
                this.veinCollectorPanel._Close();
            }

            // The window height is a base that depends on the kind, plus 76 per used row, plus 36.
            // A collector with 2 rows is 100 + 152 + 36 = 288 tall, with all config groups hidden.
            if (sc.isCollector)
            {
                this.windowTrans.sizeDelta = new Vector2(600f, 100 + 76f * count + 36f);
                this.configGroup.gameObject.SetActive(false);
                this.maxChargePowerGroup.gameObject.SetActive(false);
                this.maxTripDroneGroup.gameObject.SetActive(false);
                this.maxTripVesselGroup.gameObject.SetActive(false);
                this.includeOrbitCollectorGroup.gameObject.SetActive(false);
                this.warperDistanceGroup.gameObject.SetActive(false);
                this.warperNecessaryGroup.gameObject.SetActive(false);
                this.minDeliverDroneGroup.gameObject.SetActive(false);
                this.minDeliverVesselGroup.gameObject.SetActive(false);
                this.maxMiningSpeedGroup.gameObject.SetActive(false);
                this.minPilerGroup.gameObject.SetActive(false);
                this.pilerTechGroup.gameObject.SetActive(false);

            }
            else if (sc.isVeinCollector)
            {
                // For the three config-bearing kinds, showing the piler rows adds 20 to the window
                // height and raises the lower panel by 20.
                if (enablePiler)
                {
                    this.windowTrans.sizeDelta = new Vector2(600f, 268 + 76f * count + 36f);
                    this.panelDownTrans.anchoredPosition = new Vector2(this.panelDownTrans.anchoredPosition.x, 80 + 0);
                }
                else
                {
                    this.windowTrans.sizeDelta = new Vector2(600f, 248 + 76f * count + 36f);
                    this.panelDownTrans.anchoredPosition = new Vector2(this.panelDownTrans.anchoredPosition.x, 60 + 0);
                }
                // The miner's speed is read only if minerId is inside the pool cursor and the
                // slot's id matches. Otherwise the slider and label keep the values from before
                // the refresh.
                if (sc.minerId < this.factorySystem.minerCursor && this.factorySystem.minerPool[sc.minerId].id == (int)sc.minerId)
                {
                    // Speed is converted back with integer math: 15000 becomes slider 5 and "150
                    // %".
                    this.maxMiningSpeedSlider.value = (this.factorySystem.minerPool[sc.minerId].speed - 10000) / 1000;
                    this.maxMiningSpeedValue.text = (this.factorySystem.minerPool[sc.minerId].speed / 100.0f).ToString("0") + " %";
                }
                (this.storageUIs[0].transform as RectTransform).anchoredPosition = new Vector2(40f, -190f);
                this.veinCollectorPanel._Open();
                // Vein collectors show only the mining speed and piler groups. They get their own
                // offsets and hide the drone, ship, warper and power boxes.
                this.maxMiningSpeedGroup.anchoredPosition = new Vector2(this.maxChargePowerGroup.anchoredPosition.x, -1 * 36);
                this.minPilerGroup.anchoredPosition = new Vector2(this.minPilerGroup.anchoredPosition.x, -1 * 56);
                this.pilerTechGroup.anchoredPosition = new Vector2(this.pilerTechGroup.anchoredPosition.x, -1 * 33);
                droneBox.SetActive(false);
                shipBox.SetActive(false);
                warperBox.SetActive(false);
                powerStateObj.SetActive(false);
                this.configGroup.gameObject.SetActive(true);
                this.maxChargePowerGroup.gameObject.SetActive(false);
                this.maxTripDroneGroup.gameObject.SetActive(false);
                this.maxTripVesselGroup.gameObject.SetActive(false);
                this.includeOrbitCollectorGroup.gameObject.SetActive(false);
                this.warperDistanceGroup.gameObject.SetActive(false);
                this.warperNecessaryGroup.gameObject.SetActive(false);
                this.minDeliverDroneGroup.gameObject.SetActive(false);
                this.minDeliverVesselGroup.gameObject.SetActive(false);
                this.maxMiningSpeedGroup.gameObject.SetActive(true);
                this.minPilerGroup.gameObject.SetActive(enablePiler);
                this.pilerTechGroup.gameObject.SetActive(enablePiler);

            }
            else if (sc.isStellar)
            {
                // Stellar stations show every config group except mining speed, stacked 20 units
                // apart from y = -36. The piler toggle sits 23 above the piler slider.
                if (enablePiler)
                {
                    this.windowTrans.sizeDelta = new Vector2(600f, 360f + 76f * count + 36f);
                    this.panelDownTrans.anchoredPosition = new Vector2(this.panelDownTrans.anchoredPosition.x, 186 + 0);
                }
                else
                {
                    this.windowTrans.sizeDelta = new Vector2(600f, 340f + 76f * count + 36f);
                    this.panelDownTrans.anchoredPosition = new Vector2(this.panelDownTrans.anchoredPosition.x, 166 + 0);
                }
                this.maxChargePowerGroup.anchoredPosition = new Vector2(this.maxChargePowerGroup.anchoredPosition.x, -1 * 36);
                this.maxTripDroneGroup.anchoredPosition = new Vector2(this.maxTripDroneGroup.anchoredPosition.x, -1 * 56);
                this.maxTripVesselGroup.anchoredPosition = new Vector2(this.maxTripVesselGroup.anchoredPosition.x, -1 * 76);
                this.warperDistanceGroup.anchoredPosition = new Vector2(this.warperDistanceGroup.anchoredPosition.x, -1 * 96);
                this.minDeliverDroneGroup.anchoredPosition = new Vector2(this.minDeliverDroneGroup.anchoredPosition.x, -1 * 116);
                this.minDeliverVesselGroup.anchoredPosition = new Vector2(this.minDeliverVesselGroup.anchoredPosition.x, -1 * 136);
                this.minPilerGroup.anchoredPosition = new Vector2(this.minPilerGroup.anchoredPosition.x, -1 * 156);
                this.pilerTechGroup.anchoredPosition = new Vector2(this.pilerTechGroup.anchoredPosition.x, -1 * 133);

                droneBox.SetActive(true);
                shipBox.SetActive(true);
                warperBox.SetActive(true);
                powerStateObj.SetActive(true);
                this.configGroup.gameObject.SetActive(true);
                this.maxChargePowerGroup.gameObject.SetActive(true);
                this.maxTripDroneGroup.gameObject.SetActive(true);
                this.maxTripVesselGroup.gameObject.SetActive(true);
                this.includeOrbitCollectorGroup.gameObject.SetActive(true);
                this.warperDistanceGroup.gameObject.SetActive(true);
                this.warperNecessaryGroup.gameObject.SetActive(true);
                this.minDeliverDroneGroup.gameObject.SetActive(true);
                this.minDeliverVesselGroup.gameObject.SetActive(true);
                this.maxMiningSpeedGroup.gameObject.SetActive(false);
                this.minPilerGroup.gameObject.SetActive(enablePiler);
                this.pilerTechGroup.gameObject.SetActive(enablePiler);
            }
            else
            {
                // Planetary stations drop the ship, orbit-collector and warper groups, so the
                // remaining groups move up to fill those spaces.
                if (enablePiler)
                {
                    this.windowTrans.sizeDelta = new Vector2(600f, 300f + 76f * count + 36f);
                    this.panelDownTrans.anchoredPosition = new Vector2(this.panelDownTrans.anchoredPosition.x, 126 + 0);
                }
                else
                {
                    this.windowTrans.sizeDelta = new Vector2(600f, 280f + 76f * count + 36f);
                    this.panelDownTrans.anchoredPosition = new Vector2(this.panelDownTrans.anchoredPosition.x, 106 + 0);
                }
                this.maxChargePowerGroup.anchoredPosition = new Vector2(this.maxChargePowerGroup.anchoredPosition.x, -1 * 36);
                this.maxTripDroneGroup.anchoredPosition = new Vector2(this.maxTripDroneGroup.anchoredPosition.x, -1 * 56);
                this.minDeliverDroneGroup.anchoredPosition = new Vector2(this.minDeliverDroneGroup.anchoredPosition.x, -1 * 76);
                this.minPilerGroup.anchoredPosition = new Vector2(this.minPilerGroup.anchoredPosition.x, -1 * 96);
                this.pilerTechGroup.anchoredPosition = new Vector2(this.pilerTechGroup.anchoredPosition.x, -1 * 73);
                droneBox.SetActive(true);
                shipBox.SetActive(true);
                warperBox.SetActive(true);
                powerStateObj.SetActive(true);
                this.configGroup.gameObject.SetActive(true);
                this.maxChargePowerGroup.gameObject.SetActive(true);
                this.maxTripDroneGroup.gameObject.SetActive(true);
                this.maxTripVesselGroup.gameObject.SetActive(false);
                this.includeOrbitCollectorGroup.gameObject.SetActive(false);
                this.warperDistanceGroup.gameObject.SetActive(false);
                this.warperNecessaryGroup.gameObject.SetActive(false);
                this.minDeliverDroneGroup.gameObject.SetActive(true);
                this.minDeliverVesselGroup.gameObject.SetActive(false);
                this.maxMiningSpeedGroup.gameObject.SetActive(false);
                this.minPilerGroup.gameObject.SetActive(enablePiler);
                this.pilerTechGroup.gameObject.SetActive(enablePiler);
            }

            // The highlights are copied here as well as every frame in _OnUpdate, so the buttons
            // are correct before the first update.
            this.droneAutoReplenishButton.highlighted = sc.droneAutoReplenish;
            this.shipAutoReplenishButton.highlighted = sc.shipAutoReplenish;

            // The one-argument overload calls the entity-level replenish on the factory, using a
            // position taken from the drone icon.
            this.ReplenishItemsIfNeeded(sc.entityId);
        }
        // Reached only on the paths that did not close the window. The early returns leave the
        // reset to _OnClose.
        this.event_lock = false;
    }

    /// <summary>
    /// Re-validates the station each frame in the same way as the refresh. It redraws power state,
    /// the energy bar, vehicle and warper counts and toggle states, then updates child widgets.
    /// </summary>
    protected override void _OnUpdate()
    {
        if (this.stationId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            this._Close();
            return;
        }

        bool warpWillUnlock = GameMain.history.logisticShipWarpDrive;
        // The warper icon is enabled as soon as warp unlocks while the window is open. It is never
        // disabled here.
        if (sc.isStellar && warpWillUnlock && !this.warperIconButton.gameObject.activeSelf)
        {
            this.warperIconButton.gameObject.SetActive(true);
        }

        // Charge flow is read through the station's power consumer. A network id of 0, or a null
        // network, gives a ratio of 0, which is shown as the unpowered state.
        PowerConsumerComponent pcc = this.powerSystem.consumerPool[sc.pcId];
        int netId = pcc.networkId;
        PowerNetwork pn = this.powerSystem.netPool[netId];
        float ratio = (pn != null && netId > 0) ? (float)pn.consumerRatio : 0f;
        // Stored energy is divided by its maximum to give a fraction that drives the bar fill, its
        // colours and the text position.
        float energyRatio = (float)((double)sc.energy / (double)sc.energyMax);
        // The required energy per tick times 60 is the possible draw. Multiplying it by the
        // consumer ratio gives the draw actually served, which is what gets displayed.
        double num5 = pcc.requiredEnergy * 60L;
        long num6 = (long)(num5 * (double)ratio);
        if (ratio > 0f)
        {
            StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num6, false);
            this.powerText.text = this.powerServedSB.ToString();
            // A fully charged station reports the full state. Otherwise the station reports
            // charging when it requests energy, and idle when it requests none.
            if (energyRatio == 1f)
            {
                this.stateText.text = Localization.Translate("已充满");
                this.stateText.color = this.idleColor;
            }
            else
            {
                this.stateText.text = ((num5 > 0.0) ? Localization.Translate("充电中") : Localization.Translate("待机中"));
                this.stateText.color = ((num5 > 0.0) ? this.chargeColor : this.idleColor);
            }
        }
        else
        {
            this.powerText.text = Localization.Translate("断电");
            this.stateText.text = Localization.Translate("无法充电");
            this.stateText.color = this.powerOffColor;
        }

        // WriteKMG pads the buffer, and TrimStart with no characters trims leading whitespace, so
        // the padding does not push the label off the bar.
        StringBuilderUtility.WriteKMG(this.powerAccumulatedSB, 8, sc.energy, false);
        this.energyText.text = this.powerAccumulatedSB.ToString().TrimStart(System.Array.Empty<char>());
        // The power icon keeps its normal colour while power flows or while stored energy is above
        // 12 %.
        this.powerIcon.color = ((ratio > 0f || energyRatio > 0.12f) ? this.powerNormalIconColor : this.powerOffIconColor);
        this.powerText.color = this.powerNormalColor;
        this.energyBar.fillAmount = (float)energyRatio;
        this.powerText.color = ((ratio > 0f) ? this.powerNormalColor : this.powerOffColor);

        // refwidth matches the power group widths set in the refresh, minus 140.
        float refwidth = sc.isStellar ? (warpWillUnlock ? 180 : 240) : 300;

        // Above 70 % full the label sits 30 units inside the bar's filled end. Otherwise it sits
        // 30 units beyond it. With refwidth 300, a fill of 0.8 places it at 210 and a fill of 0.5
        // at 180. Below 12 % the warning colours apply.
        if (energyRatio > 0.7f)
        {
            this.energyText.rectTransform.anchoredPosition = new Vector2(Mathf.Round(refwidth * energyRatio - 30f), 0f);
            this.energyText.color = this.energyTextColor1;
            this.energyBar.color = this.energyBarColor0;
        }
        else
        {
            this.energyText.rectTransform.anchoredPosition = new Vector2(Mathf.Round(refwidth * energyRatio + 30f), 0f);
            this.energyText.color = ((energyRatio < 0.12f) ? this.energyTextColor2 : this.energyTextColor0);
            this.energyBar.color = ((energyRatio < 0.12f) ? this.energyBarColor1 : this.energyBarColor0);
        }
        // Drones are shown as idle over total (idle plus working). Ships use the same format, only
        // for stellar stations.
        this.droneCountText.text = sc.idleDroneCount.ToString() + "/" + (sc.idleDroneCount + sc.workDroneCount).ToString();
        if (sc.isStellar)
        {
            this.shipCountText.text = sc.idleShipCount.ToString() + "/" + (sc.idleShipCount + sc.workShipCount).ToString();
            this.warperCountText.text = sc.warperCount.ToString();
        }
        this.droneAutoReplenishButton.highlighted = sc.droneAutoReplenish;
        this.shipAutoReplenishButton.highlighted = sc.shipAutoReplenish;
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Update();
        }
        this.warperNecessaryCheck.enabled = sc.warperNecessary;
        this.includeOrbitCollectorCheck.enabled = sc.includeOrbitCollector;
        this.veinCollectorPanel._Update();
    }
    /// <summary>
    /// The s argument is ignored, and the trimmed text of the field is saved as the entity's extra
    /// info. Because this runs on every keystroke as well as at end of edit, the name is saved
    /// continuously.
    /// </summary>
    private void OnNameInputSubmit(string s)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        string stationName = this.nameInput.text.Trim();
        this.factory.WriteExtraInfoOnEntity(sc.entityId, stationName);
        Debug.Log(string.Format("设置站点 [{0}] 的名称为：\"{1}\"", this.stationId, stationName));
    }

    /// <summary>
    /// The click runs one of three branches. If the hand holds an item id with a count of 0, the
    /// hand is cleared. If the hand holds items, they are deposited into the station. If the hand
    /// is empty, the station's idle drones are taken out. A hand with id 0 and a nonzero count
    /// matches none of these, so the click does nothing.
    /// </summary>
    private void OnDroneIconClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        // Collectors of either kind have no drone slot.
        if (sc.isCollector || sc.isVeinCollector)
        {
            return;
        }

        if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
        {
            this.player.SetHandItems(0, 0, 0);
            return;
        }
        // Only the item with id 5001 is accepted. Anything else shows a pop-up naming that item.
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
            int num = 5001;
            ItemProto itemProto = LDB.items.Select(num);
            if (this.player.inhandItemId != num)
            {
                UIRealtimeTip.Popup(Localization.Translate("只能放入") + itemProto.name, true, 0);
                return;
            }
            ItemProto itemProto2 = LDB.items.Select(this.factory.entityPool[sc.entityId].protoId);
            // Capacity is the station prefab's maximum drone count, or 10 if the proto lookup
            // fails. Working drones count toward it.
            int num2 = (itemProto2 != null) ? itemProto2.prefabDesc.stationMaxDroneCount : 10;
            int num3 = sc.idleDroneCount + sc.workDroneCount;
            // Free space is clamped at 0, and the amount moved is the smaller of the hand count
            // and the free space. For example, 7 in hand with 3 free moves 3. No free space shows
            // the full-slot pop-up.
            int num4 = num2 - num3;
            if (num4 < 0)
            {
                num4 = 0;
            }
            int num5 = (this.player.inhandItemCount < num4) ? this.player.inhandItemCount : num4;
            if (num5 <= 0)
            {
                UIRealtimeTip.Popup(Localization.Translate("栏位已满"), true, 0);
                return;
            }
            // split_inc works on local copies. Only its return value, the share of the hand's inc
            // belonging to the moved items, is used, and it is subtracted from the player's hand.
            int inhandItemCount = this.player.inhandItemCount;
            int inhandItemInc = this.player.inhandItemInc;
            int num6 = num5;
            int num7 = this.split_inc(ref inhandItemCount, ref inhandItemInc, num6);
            sc.idleDroneCount += num6;
            this.player.AddHandItemCount_Unsafe(-num6);
            this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc - num7);
            // An emptied hand has its id, count and inc all reset, so no empty stack is left.
            if (this.player.inhandItemCount <= 0)
            {
                this.player.SetHandItemId_Unsafe(0);
                this.player.SetHandItemCount_Unsafe(0);
                this.player.SetHandItemInc_Unsafe(0);
                return;
            }
        }
        else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
        {
            // Taking out moves every idle drone. Working drones stay with the station.
            int idleDroneCount = sc.idleDroneCount;
            if (idleDroneCount <= 0)
            {
                return;
            }
            // With shift or control, the drones go to the inventory and a pick-up notice shows the
            // count TryAddItemToPackage returned. Otherwise they go into the hand with inc 0.
            if (VFInput.shift || VFInput.control)
            {
                int num8 = this.player.TryAddItemToPackage(5001, idleDroneCount, 0, false, 0, false);
                UIItemup.Up(5001, num8);
            }
            else
            {
                this.player.SetHandItemId_Unsafe(5001);
                this.player.SetHandItemCount_Unsafe(idleDroneCount);
                this.player.SetHandItemInc_Unsafe(0);
            }
            // The idle count is zeroed in both paths, whatever count the inventory add returned.
            sc.idleDroneCount = 0;
        }
    }
    /// <summary>
    /// Same three-branch logic as the drone icon, using item 5002 and the prefab's ship capacity.
    /// It applies only to stellar stations that are not collectors.
    /// </summary>
    private void OnShipIconClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (!sc.isStellar)
        {
            return;
        }
        if (sc.isCollector || sc.isVeinCollector)
        {
            return;
        }

        if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
        {
            this.player.SetHandItems(0, 0, 0);
            return;
        }
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
            int num = 5002;
            ItemProto itemProto = LDB.items.Select(num);
            if (this.player.inhandItemId != num)
            {
                UIRealtimeTip.Popup(Localization.Translate("只能放入") + itemProto.name, true, 0);
                return;
            }
            ItemProto itemProto2 = LDB.items.Select(this.factory.entityPool[sc.entityId].protoId);
            // As with drones, capacity falls back to 10 when the proto is missing, and working
            // ships count toward it.
            int num2 = (itemProto2 != null) ? itemProto2.prefabDesc.stationMaxShipCount : 10;
            int num3 = sc.idleShipCount + sc.workShipCount;
            int num4 = num2 - num3;
            if (num4 < 0)
            {
                num4 = 0;
            }
            int num5 = (this.player.inhandItemCount < num4) ? this.player.inhandItemCount : num4;
            if (num5 <= 0)
            {
                UIRealtimeTip.Popup(Localization.Translate("栏位已满"), true, 0);
                return;
            }

            int inhandItemCount = this.player.inhandItemCount;
            int inhandItemInc = this.player.inhandItemInc;
            int num6 = num5;
            int num7 = this.split_inc(ref inhandItemCount, ref inhandItemInc, num6);
            sc.idleShipCount += num6;
            this.player.AddHandItemCount_Unsafe(-num6);
            this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc - num7);
            if (this.player.inhandItemCount <= 0)
            {
                this.player.SetHandItemId_Unsafe(0);
                this.player.SetHandItemCount_Unsafe(0);
                this.player.SetHandItemInc_Unsafe(0);
                return;
            }
        }
        else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
        {
            int idleShipCount = sc.idleShipCount;
            if (idleShipCount <= 0)
            {
                return;
            }
            if (VFInput.shift || VFInput.control)
            {
                int num8 = this.player.TryAddItemToPackage(5002, idleShipCount, 0, false, 0, false);
                UIItemup.Up(5002, num8);
            }
            else
            {
                this.player.SetHandItemId_Unsafe(5002);
                this.player.SetHandItemCount_Unsafe(idleShipCount);
                this.player.SetHandItemInc_Unsafe(0);
            }
            sc.idleShipCount = 0;
        }

    }

    /// <summary>
    /// Same deposit and withdraw logic for item 1210. It runs only on stellar stations after warp
    /// drive is unlocked. Capacity comes from the station's own warperMaxCount, not from the
    /// prefab.
    /// </summary>
    private void OnWarperIconClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (!sc.isStellar)
        {
            return;
        }
        if (!GameMain.history.logisticShipWarpDrive)
        {
            return;
        }
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
        {
            this.player.SetHandItems(0, 0, 0);
            return;
        }
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
            int num = 1210;
            ItemProto itemProto = LDB.items.Select(num);
            if (this.player.inhandItemId != num)
            {
                UIRealtimeTip.Popup(Localization.Translate("只能放入") + itemProto.name, true, 0);
                return;
            }
            int num2 = sc.warperMaxCount;
            int num3 = sc.warperCount;
            int num4 = num2 - num3;
            if (num4 < 0)
            {
                num4 = 0;
            }
            int num5 = (this.player.inhandItemCount < num4) ? this.player.inhandItemCount : num4;
            if (num5 <= 0)
            {
                UIRealtimeTip.Popup(Localization.Translate("栏位已满"), true, 0);
                return;
            }
            int inhandItemCount = this.player.inhandItemCount;
            int inhandItemInc = this.player.inhandItemInc;
            int num6 = num5;
            int num7 = this.split_inc(ref inhandItemCount, ref inhandItemInc, num6);
            sc.warperCount += num6;
            this.player.AddHandItemCount_Unsafe(-num6);
            this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc - num7);
            if (this.player.inhandItemCount <= 0)
            {
                this.player.SetHandItemId_Unsafe(0);
                this.player.SetHandItemCount_Unsafe(0);
                this.player.SetHandItemInc_Unsafe(0);
                return;
            }
        }
        else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
        {
            // All warpers are taken out, not just idle ones, because the station keeps only one
            // warper count.
            int idleShipCount = sc.warperCount;
            if (idleShipCount <= 0)
            {
                return;
            }
            if (VFInput.shift || VFInput.control)
            {
                int num8 = this.player.TryAddItemToPackage(1210, idleShipCount, 0, false, 0, false);
                UIItemup.Up(1210, num8);
            }
            else
            {
                this.player.SetHandItemId_Unsafe(1210);
                this.player.SetHandItemCount_Unsafe(idleShipCount);
                this.player.SetHandItemInc_Unsafe(0);
            }
            sc.warperCount = 0;
        }
    }

    /// <summary>
    /// Toggles drone auto-replenish, updates the highlight, and then asks the factory to replenish
    /// with isDrone true.
    /// </summary>
    private void OnDroneAutoReplenishButtonClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        sc.droneAutoReplenish = !sc.droneAutoReplenish;
        this.droneAutoReplenishButton.highlighted = sc.droneAutoReplenish;
        this.ReplenishItemsIfNeeded(sc.entityId, true);
    }
    /// <summary>
    /// Same toggle for ships. It runs only on stellar stations and passes isDrone false.
    /// </summary>
    private void OnShipAutoReplenishButtonClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (!sc.isStellar)
        {
            return;
        }
        sc.shipAutoReplenish = !sc.shipAutoReplenish;
        this.shipAutoReplenishButton.highlighted = sc.shipAutoReplenish;
        this.ReplenishItemsIfNeeded(sc.entityId, false);
    }
    /// <summary>
    /// Called when the player tries to move a held stack into this window. The item id picks the
    /// matching icon handler, and the transfer happens only if that button is interactable. Ships
    /// and warpers are routed only for stellar stations.
    /// </summary>
    private void OnPlayerIntendToTransferItems(int _itemId, int _itemCount, int _itemInc)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (_itemId == 5001)
        {
            // The item id is passed as the handler's unused click argument, so the transfer runs
            // exactly like a click.
            if (this.droneIconButton.button.interactable)
            {
                this.OnDroneIconClick(_itemId);
                return;
            }
        }
        else if (sc.isStellar)
        {
            if (_itemId == 5002)
            {
                if (this.shipIconButton.button.interactable)
                {
                    this.OnShipIconClick(_itemId);
                    return;
                }
            }
            else if (_itemId == 1210)
            {
                if (this.warperIconButton.button.interactable)
                {
                    this.OnWarperIconClick(_itemId);
                }
            }
        }
    }
    /// <summary>
    /// The slider value is in steps of 50000 per tick and is rounded to the nearest whole energy
    /// unit. The label uses 3000000 × value, the same per-tick amount times 60. A value of 2 sets
    /// 100000 per tick and shows 6000000 W.
    /// </summary>
    public void OnMaxChargePowerSliderValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        this.factory.powerSystem.consumerPool[sc.pcId].workEnergyPerTick = (long)(50000.0 * (double)value + 0.5);
        StringBuilderUtility.WriteKMG(this.powerServedSB, 8, (long)(3000000.0 * (double)value + 0.5), true);
        this.maxChargePowerValue.text = this.powerServedSB.ToString();
    }
    public void OnMaxTripDroneSliderValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        double num = (double)value;
        // Degrees are stored back as their cosine, the inverse of the refresh, so 90° stores 0.
        sc.tripRangeDrones = System.Math.Cos(num / 180.0 * System.Math.PI);
        this.maxTripDroneValue.text = num.ToString("0 °");
    }

    /// <summary>
    /// Reverses the two-step ship range scale. Slider values up to 20.5 are ly directly. Up to 40.5
    /// they become 2v - 20, so 30 gives 40 ly. Above 40.5 they become 10000, which displays as ∞.
    /// </summary>
    public void OnMaxTripVesselSliderValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        double num = 0.0;
        if (value > 40.5)
        {
            num = 10000.0;
        }
        else if (value > 20.5)
        {
            num = (double)(value * 2f - 20f);
        }
        else
        {
            num = (double)value;
        }
        // The ly figure times 2400000 is stored, mirroring the division in the refresh.
        sc.tripRangeShips = 2400000.0 * num;
        if (num < 9999.0)
        {
            this.maxTripVesselValue.text = num.ToString("0 ly");
        }
        else
        {
            this.maxTripVesselValue.text = "∞";
        }
    }
    /// <summary>
    /// Flips the station's include-orbit-collector flag and shows it on the check mark.
    /// </summary>
    private void OnIncludeOrbitCollectorClick(int obj)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        sc.includeOrbitCollector = !sc.includeOrbitCollector;
        this.includeOrbitCollectorCheck.enabled = sc.includeOrbitCollector;
    }
    /// <summary>
    /// Values below 2 are pushed up to 2, including the value 1 the refresh sets for short
    /// distances. The clamp comes before the event_lock check, so it also applies during a refresh,
    /// but with the lock set the station is not written.
    /// </summary>
    public void OnWarperDistanceValueChange(float value)
    {
        if (value < 2f)
        {
            value = 2f;
            this.warperDistanceSlider.value = 2f;
        }
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        // Piecewise slider-to-AU map: below 7.5, 0.5v - 0.5 (so 2 gives 0.5 and 7 gives 3). Below
        // 16.5, v - 4 (12 gives 8). Below 20.5, 2v - 20 (20 gives 20). From 20.5 up, 60.
        double num = 0.0;
        if (value < 1.5)
        {
            num = 0.2;
        }
        else if (value < 7.5)
        {
            num = (double)value * 0.5 - 0.5;
        }
        else if (value < 16.5)
        {
            num = (double)(value - 4f);
        }
        else if (value < 20.5)
        {
            num = (double)(value * 2f - 20f);
        }
        else
        {
            num = 60.0;
        }
        // The AU value times 40000 is stored, the inverse of the refresh's division.
        sc.warpEnableDist = 40000.0 * num;
        if (num < 10.0)
        {
            this.warperDistanceValue.text = num.ToString("0.0 AU");
        }
        else
        {
            this.warperDistanceValue.text = num.ToString("0 AU");
        }
    }
    /// <summary>
    /// Flips the station's warper-necessary flag and shows it on the check mark.
    /// </summary>
    public void OnWarperNecessaryClick(int obj)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        sc.warperNecessary = !sc.warperNecessary;
        this.warperNecessaryCheck.enabled = sc.warperNecessary;
    }
    /// <summary>
    /// Converts tenths back to a whole percent with rounding, then raises it to at least 1. Slider
    /// 0 stores 1 and slider 5 stores 50.
    /// </summary>
    public void OnMinDeliverDroneValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        int num = (int)(value * 10f + 0.5f);
        if (num < 1)
        {
            num = 1;
        }
        sc.deliveryDrones = num;
        this.minDeliverDroneValue.text = num.ToString("0") + " %";
    }

    /// <summary>
    /// In manual mode the rounded slider value, capped at the tech maximum, is written as
    /// pilerCount. In automatic mode nothing is stored. Both modes then refresh the window.
    /// </summary>
    public void OnMinPilerValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (!this.techPilerCheck.enabled)
        {
            // Recomputes the same three-tech maximum as the refresh.
            int maxPilers = 1;
            maxPilers = factory.gameData.history.TechUnlocked(3801) ? maxPilers + (int)LDB.techs.Select(3801).UnlockValues[0] : maxPilers;
            maxPilers = factory.gameData.history.TechUnlocked(3802) ? maxPilers + (int)LDB.techs.Select(3802).UnlockValues[0] : maxPilers;
            maxPilers = factory.gameData.history.TechUnlocked(3803) ? maxPilers + (int)LDB.techs.Select(3803).UnlockValues[0] : maxPilers;
            int num = Mathf.RoundToInt(value);
            if (num > maxPilers)
            {
                num = maxPilers;
            }

            this.transport.stationPool[stationId].pilerCount = num;
            this.minPilerValue.text = num.ToString();
        }
        // The refresh redraws the slider under event_lock, so it does not call this handler again.
        // In automatic mode this resets the slider to the maximum, so dragging it has no lasting
        // effect.
        this.OnStationIdChange();
    }

    /// <summary>
    /// Flips the automatic-piler check. Turning it on stores pilerCount 0. Turning it off stores
    /// the current tech maximum as a fixed count. The window is then refreshed to restyle the
    /// slider.
    /// </summary>
    public void OnTechPilerClick(int obj)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }

        this.techPilerCheck.enabled = !this.techPilerCheck.enabled;

        int autoPilers = 1;
        if (this.techPilerCheck.enabled)
        {
            autoPilers = 0;
        }
        else
        {
            autoPilers = factory.gameData.history.TechUnlocked(3801) ? autoPilers + (int)LDB.techs.Select(3801).UnlockValues[0] : autoPilers;
            autoPilers = factory.gameData.history.TechUnlocked(3802) ? autoPilers + (int)LDB.techs.Select(3802).UnlockValues[0] : autoPilers;
            autoPilers = factory.gameData.history.TechUnlocked(3803) ? autoPilers + (int)LDB.techs.Select(3803).UnlockValues[0] : autoPilers;
        }
        this.transport.stationPool[stationId].pilerCount = autoPilers;
        this.OnStationIdChange();
    }
    /// <summary>
    /// Same conversion as the drone threshold, written to deliveryShips.
    /// </summary>
    public void OnMinDeliverVesselValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        int num = (int)(value * 10f + 0.5f);
        if (num < 1)
        {
            num = 1;
        }
        sc.deliveryShips = num;
        this.minDeliverVesselValue.text = num.ToString("0") + " %";
    }
    /// <summary>
    /// Only vein collectors with a valid miner slot are changed, using the same bounds and id check
    /// as the refresh.
    /// </summary>
    public void OnMaxMiningSpeedChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (sc.isVeinCollector && sc.minerId < this.factorySystem.minerCursor && this.factorySystem.minerPool[sc.minerId].id == (int)sc.minerId)
        {
            // The slider value is rounded to a whole step, and each step adds 1000 to a base of
            // 10000. Value 5 sets 15000, shown as "150 %".
            int num = 10000 + (int)(value + 0.5f) * 1000;
            this.factory.factorySystem.minerPool[sc.minerId].speed = num;
            this.maxMiningSpeedValue.text = (num / 100).ToString("0") + " %";
        }
    }
    /// <summary>
    /// Refresh-time replenish: works out a position near the drone icon in the tip panel's space
    /// and calls the factory's entity-level replenish with it.
    /// </summary>
    private void ReplenishItemsIfNeeded(int entityId)
    {
        RectTransform rectTransform = UIRoot.instance.uiGame.generalTips.tipPanelRect;
        // The point (25, 15) in the drone icon's local space is converted to world space and then
        // into the tip panel's local space. Adding half the panel size moves the origin from the
        // panel's centre to its corner when the pivot is centred.
        Vector3 vector = this.droneIconImage.rectTransform.TransformPoint(new Vector3(25f, 15f, 0f));
        vector = rectTransform.InverseTransformPoint(vector) + (Vector3)(rectTransform.rect.size * 0.5f);
        this.factory.EntityAutoReplenishIfNeeded(entityId, vector, false);
    }
    /// <summary>
    /// Station-level replenish for the auto-replenish toggles. isDrone chooses between drones and
    /// ships, but both use the drone icon's position.
    /// </summary>
    private void ReplenishItemsIfNeeded(int entityId, bool isDrone)
    {
        RectTransform rectTransform = UIRoot.instance.uiGame.generalTips.tipPanelRect;
        Vector3 vector = this.droneIconImage.rectTransform.TransformPoint(new Vector3(25f, 15f, 0f));
        vector = rectTransform.InverseTransformPoint(vector) + (Vector3)(rectTransform.rect.size * 0.5f);
        this.factory.StationAutoReplenishIfNeeded(entityId, vector, isDrone, false);
    }
    /// <summary>
    /// n is the stack count, m its total inc, and p the number of items taken. It returns the inc
    /// that goes with the p items and reduces n and m to what remains. A zero count returns 0 and
    /// leaves both unchanged.
    /// </summary>
    private int split_inc(ref int n, ref int m, int p)
    {
        if (n == 0)
        {
            return 0;
        }
        // Each item gets m / n, and the remainder num2 is handed out one per item to the items
        // that stay, before any goes to the taken part.
        int num = m / n;
        int num2 = m - num * n;
        // The taken part gets an extra share only when the remainder is larger than the number of
        // items left. For n=10, m=25, p=4: 2 each, remainder 5, 6 left, so 4 × 2 = 8 is taken. For
        // p=7: 3 left, so 14 + 2 = 16 is taken.
        n -= p;
        num2 -= n;
        num = ((num2 > 0) ? (num * p + num2) : (num * p));
        // m keeps the inc of the items left behind, 17 and 9 in the examples above.
        m -= num;
        return num;
    }


}
