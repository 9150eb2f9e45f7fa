/*
 * Drives the inspection panel for one power generator on the local planet's factory, with
 * generatorId picking a slot in powerSystem.genPool. _OnOpen binds factory, powerSystem and player
 * and applies the id, and _OnClose clears them. _OnUpdate re-reads the slot on every update and
 * closes the window when the slot, prototype or network no longer matches. Otherwise it draws one
 * of three layouts: an ambient generator (wind, solar or geothermal), a gamma receiver, or a fuel
 * burner. The click handlers move items between the player's hand or package and the generator's
 * fuel, catalyst or product stock, splitting inc points with split_inc so that both sides keep
 * consistent totals.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerGeneratorWindow : ManualBehaviour
{
    /// <summary>
    /// Sub-panel for the network the generator belongs to. Its create, init, free and destroy calls
    /// are forwarded from this window's own. _OnUpdate opens it for ambient and fuel generators and
    /// closes it for gamma receivers.
    /// </summary>
    [SerializeField] public UIPowerNetworkDesc powerNetworkDesc;
    [SerializeField] public Text titleText;
    [SerializeField] public RectTransform rectTransform;
    /// <summary>
    /// _OnUpdate toggles these layout groups. group0 is shown for ambient and gamma generators, and
    /// group2 only for fuel burners. group4_gammainfo is shown only for gamma. group5_product is
    /// shown for gamma with a product, and group6_elec otherwise. group1 is set inactive in every
    /// branch.
    /// </summary>
    [SerializeField] public RectTransform group0;
    [SerializeField] public RectTransform group1;
    [SerializeField] public RectTransform group2;
    [SerializeField] public RectTransform group4_gammainfo;
    [SerializeField] public RectTransform group5_product;
    [SerializeField] public RectTransform group6_elec;
    [SerializeField] public RectTransform speedGroup;
    [SerializeField] public RectTransform elecGroup;

    /// <summary>
    /// Blue fill is the share of demand that supply covers; red fill is the remainder when demand
    /// exceeds supply. Both come from the load ratio computed in _OnUpdate.
    /// </summary>
    [SerializeField] public Image elecCircleBlue;
    [SerializeField] public Image elecCircleRed;
    [SerializeField] public Text elecText;

    /// <summary>
    /// fuelCircle0 shows the strength of ambient and gamma generators. fuelCircle2 and
    /// fuelCircleInc2 split the fuel burner's remaining item energy into a base part and a bonus
    /// part.
    /// </summary>
    [SerializeField] public Image fuelCircle0;
    [SerializeField] public Image fuelCircle1a;
    [SerializeField] public Image fuelCircle1b;
    [SerializeField] public Image fuelCircle2;
    [SerializeField] public Image fuelCircleInc2;

    [SerializeField] public Text fuelText0;
    [SerializeField] public Text fuelText1a;
    [SerializeField] public Text fuelText1b;
    [SerializeField] public Text fuelText2;

    [SerializeField] public Image fuelIcon0;
    [SerializeField] public Image fuelIcon1a;
    [SerializeField] public Image fuelIcon1b;
    [SerializeField] public Image fuelIcon2;
    /// <summary>
    /// Three arrows lit cumulatively from the fuel's average inc per item, looked up through
    /// Cargo.fastIncArrowTable.
    /// </summary>
    [SerializeField] public Image[] fuelIncs2;

    [SerializeField] public Text fuelCount1a;
    [SerializeField] public Text fuelCount1b;
    [SerializeField] public Text fuelCount2;

    /// <summary>
    /// Unity Buttons use AddListener, while the UIButton wrappers carry the hover tooltips that
    /// every path resets or fills with item id, inc and count.
    /// </summary>
    [SerializeField] public Button fuelButton1;
    [SerializeField] public Button fuelButton2;
    [SerializeField] public Button fluidButton;
    [SerializeField] public UIButton fuelUIButton1;
    [SerializeField] public UIButton fuelUIButton2;
    [SerializeField] public UIButton fluidUIButton;

    [SerializeField] public UIButton alarmSwitchButton;
    [SerializeField] public Text alarmSwitchText;
    [SerializeField] public GameObject alarmSwitchMask;

    /// <summary>
    /// Marquee arrows, one of which is lit at a time as marqueeTime advances, when power is
    /// flowing.
    /// </summary>
    [SerializeField] public Image[] speedArrows;
    [SerializeField] public Text speedText;

    [SerializeField] public UIButton gammaMode1Button;
    [SerializeField] public UIButton gammaMode2Button;

    [SerializeField] public Image gammaWarmupFg;
    [SerializeField] public Text gammaWarmupText;
    [SerializeField] public Text gammaOutputText;
    [SerializeField] public Text gammaOutputIncreaseText;
    [SerializeField] public Text gammaEtaText;
    [SerializeField] public Text gammaReqText;
    [SerializeField] public Text gammaDysonText;

    [SerializeField] public CanvasGroup cataGroup;
    [SerializeField] public Image cataIcon;
    /// <summary>
    /// Unlike fuelIncs2, exactly one of these arrows is enabled, matching the table value 1, 2 or
    /// 3.
    /// </summary>
    [SerializeField] public Image[] cataIncArrows;
    [SerializeField] public Text cataCountText;
    [SerializeField] public Text cataSpeedText;
    [SerializeField] public Image cataCircleFg;
    [SerializeField] public Button cataButton;
    [SerializeField] public UIButton cataUIButton;

    [SerializeField] public Image productIcon;
    [SerializeField] public Text productCountText;
    [SerializeField] public Text productSpeedText;
    [SerializeField] public Image productCircleFg;
    [SerializeField] public Button productButton;
    [SerializeField] public UIButton productUIButton;

    [SerializeField] public UISwitch boostSwitch;

    [SerializeField] public Sprite windSprite;
    [SerializeField] public Sprite solarSprite;
    [SerializeField] public Sprite gammaSprite;
    [SerializeField] public Sprite geothermalSprite;

    /// <summary>
    /// powerColor0 marks a normal state, powerColor2 a partial one such as overload or stacked
    /// product, and powerColor3 a failing one.
    /// </summary>
    [SerializeField] public Color powerColor0;
    [SerializeField] public Color powerColor1;
    [SerializeField] public Color powerColor2;
    [SerializeField] public Color powerColor3;

    [SerializeField] public Color marqueeOnColor;
    [SerializeField] public Color marqueeOffColor;

    /// <summary>
    /// Rich-text wrappers put around the gamma readouts when the Dyson sphere's response
    /// coefficient is below 1. The noPower prefix is used below 0.1, and the lowPower prefix
    /// otherwise.
    /// </summary>
    [SerializeField] public string lowPowerColorPrefix = "<color=\"#\">";
    [SerializeField] public string noPowerColorPrefix = "<color=\"#\">";
    [SerializeField] public string colorPostfix = "</color>";

    public PlanetFactory factory;
    public PowerSystem powerSystem;
    public Player player;

    /// <summary>
    /// defaultHeight is set to 410 in OnGeneratorIdChange. DoFade eases fade toward fadeTarget, and
    /// toHeight adds up to 20 to that base height.
    /// </summary>
    float defaultHeight;
    float fadeTarget;
    float fade;
    float toHeight;

    /// <summary>
    /// Reset to false at the start of every update. Then set true only for gamma and fuel
    /// generators, the kinds whose slots take items.
    /// </summary>
    [NonSerialized] public bool needInventory;

    int _generatorId;

    /// <summary>
    /// The setter calls OnGeneratorIdChange only when the value actually changes, so assigning the
    /// current id again does not refresh the title or the tooltips.
    /// </summary>
    public int generatorId
    {
        get => _generatorId;
        set
        {
            if (_generatorId != value)
            {
                _generatorId = value;
                OnGeneratorIdChange();
            }
        }
    }

    /// <summary>
    /// One builder is shared by all WriteKMG calls. Each call overwrites it, so its text must be
    /// read with ToString before the next value is written.
    /// </summary>
    StringBuilder powerGenSB;
    /// <summary>
    /// marqueeTime accumulates arrow movement across updates. counter counts updates since opening
    /// and throttles the gamma text refresh.
    /// </summary>
    float marqueeTime;
    int counter;

    protected override void _OnCreate()
    {
        powerNetworkDesc._Create();
    }
    protected override void _OnDestroy()
    {
        powerNetworkDesc._Destroy();
    }
    protected override bool _OnInit()
    {
        // The builder starts as a ten-character line ending in W, with capacity 12, ready for
        // WriteKMG to write into.
        powerGenSB = new StringBuilder("         W", 12);
        powerNetworkDesc._Init(data);

        // Each listener added here has a matching removal in _OnFree. Re-initialising without
        // freeing would register the handlers twice.
        fuelButton1.onClick.AddListener(OnFuelButtonClick);
        fuelButton2.onClick.AddListener(OnFuelButtonClick);
        cataButton.onClick.AddListener(OnCataButtonClick);
        productButton.onClick.AddListener(OnProductButtonClick);

        gammaMode1Button.onClick += OnGammaMode1Click;
        gammaMode2Button.onClick += OnGammaMode2Click;

        alarmSwitchButton.onClick += OnAlarmSwitchButtonClick;
        return true;

    }
    protected override void _OnFree()
    {
        fuelButton1.onClick.RemoveListener(OnFuelButtonClick);
        fuelButton2.onClick.RemoveListener(OnFuelButtonClick);
        cataButton.onClick.RemoveListener(OnCataButtonClick);
        productButton.onClick.RemoveListener(OnProductButtonClick);

        gammaMode1Button.onClick -= OnGammaMode1Click;
        gammaMode2Button.onClick -= OnGammaMode2Click;

        alarmSwitchButton.onClick -= OnAlarmSwitchButtonClick;
        
        powerNetworkDesc._Free();
    }
    protected override void _OnOpen()
    {
        // The window only works for the planet the player is on. Without a local factory it closes
        // at once.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            factory = GameMain.localPlanet.factory;
            powerSystem = factory.powerSystem;
            player = GameMain.mainPlayer;
            // OnGeneratorIdChange does nothing while the window is inactive, so an id assigned
            // before opening is applied here.
            OnGeneratorIdChange();
            powerNetworkDesc._Open();
            // This lets the player's generic transfer intent feed fuel or catalyst into this
            // generator. _OnClose removes the subscription.
            player.onIntendToTransferItems += OnPlayerIntendToTransferItems;
        }
        else
        {
            _Close();
        }
        counter = 0;
        // Moves this window to the end of its parent's children, so Unity draws it above its
        // siblings.
        transform.SetAsLastSibling();
    }
    protected override void _OnClose()
    {
        // player is null if _OnOpen closed early, so the unsubscribe is guarded.
        if (player != null)
        {
            player.onIntendToTransferItems -= OnPlayerIntendToTransferItems;
        }
        powerNetworkDesc._Close();
        // If the player is still inspecting the entity that owns this generator, the inspection is
        // dropped along with the window.
        if (generatorId != 0 && factory != null)
        {
            PlayerAction_Inspect actionInspect = player.controller.actionInspect;
            if (actionInspect.inspectId > 0
                && actionInspect.inspectType == EObjectType.Entity
                && factory.entityPool[actionInspect.inspectId].powerGenId == generatorId)
            {
                actionInspect.InspectNothing();
            }
        }
        // Tooltips are cleared so that a later generator does not briefly show stale item data.
        fuelUIButton1.tips.itemId = 0;
        fuelUIButton1.tips.itemInc = 0;
        fuelUIButton1.tips.itemCount = 0;
        fuelUIButton1.tips.type = UIButton.ItemTipType.Item;
        fuelUIButton2.tips.itemId = 0;
        fuelUIButton2.tips.itemInc = 0;
        fuelUIButton2.tips.itemCount = 0;
        fuelUIButton2.tips.type = UIButton.ItemTipType.Item;
        fluidUIButton.tips.itemId = 0;
        fluidUIButton.tips.itemInc = 0;
        fluidUIButton.tips.itemCount = 0;
        fluidUIButton.tips.type = UIButton.ItemTipType.Item;
        cataUIButton.tips.itemId = 0;
        cataUIButton.tips.itemInc = 0;
        cataUIButton.tips.itemCount = 0;
        cataUIButton.tips.type = UIButton.ItemTipType.Item;
        productUIButton.tips.itemId = 0;
        productUIButton.tips.itemInc = 0;
        productUIButton.tips.itemCount = 0;
        productUIButton.tips.type = UIButton.ItemTipType.Item;
        // Assigning through the property runs OnGeneratorIdChange for the change to 0.
        generatorId = 0;
        factory = null;
        powerSystem = null;
        player = null;
        counter = 0;
    }

    protected override void _OnUpdate()
    {
        needInventory = false;
        if (generatorId == 0 || factory == null)
        {
            _Close();
            return;
        }
        // The slot's own id differs from generatorId once the slot has been freed or reused, so
        // the window closes rather than show another generator.
        ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            _Close();
            return;
        }
        int protoId = factory.entityPool[ptr.entityId].protoId;
        ItemProto itemProto = LDB.items.Select(protoId);
        bool flag2 = itemProto == null;
        if (flag2)
        {
            _Close();
            return;
        }
        // The network is handed to the description panel before the null check, so the panel
        // always sees the current network.
        PowerNetwork netPool = powerSystem.netPool[ptr.networkId];
        powerNetworkDesc.powerNetwork = netPool;
        Assert.NotNull(netPool);
        bool flag3 = netPool == null;
        if (flag3)
        {
            _Close();
            return;
        }
        // num is the load ratio: above 1 means demand exceeds supply. With consumerRatio 1 it is
        // the generator ratio, and otherwise it is 1/consumerRatio, capped at 10 when
        // consumerRatio is 0.1 or less. For example, consumerRatio 0.5 gives num 2: blue fill 0.5,
        // red fill 0.5, and the text reads 200%.
        double num = 0.0;
        if (netPool.consumerRatio == 1.0)
        {
            num = netPool.generaterRatio;
        }
        else if (netPool.consumerRatio > 0.1)
        {
            num = 1.0 / netPool.consumerRatio;
        }
        else
        {
            num = 10.0;
        }
        // At or below full load, the blue fill is the load itself. For example, generaterRatio
        // 0.75 gives 75%.
        if (num <= 1.0)
        {
            elecCircleBlue.fillAmount = (float)num;
            elecCircleRed.fillAmount = 0f;
            elecText.text = "电网负荷".Translate() + (num * 100.0).ToString("0") + "%";
            elecText.color = powerColor0;
            // The marquee only advances in the under-load and overloaded cases. At partial
            // overload the arrows stay where they are.
            marqueeTime += (float)(0.025 * netPool.generaterRatio);
        }
        else if (num >= 10.0)
        {
            elecCircleBlue.fillAmount = 0f;
            elecCircleRed.fillAmount = 1f;
            elecText.text = "无法负荷".Translate();
            elecText.color = powerColor3;
            marqueeTime += (float)(0.025 * netPool.consumerRatio);
        }
        else
        {
            elecCircleBlue.fillAmount = (float)(1.0 / num);
            elecCircleRed.fillAmount = 1f - elecCircleBlue.fillAmount;
            elecText.text = "电网负荷".Translate() + (num * 100.0).ToString("0") + "%";
            elecText.color = powerColor2;
        }
        // Current capacity is scaled by 60 for display.
        long num2 = ptr.capacityCurrentTick * 60L;
        // A fuel-using generator running at zero strength is shown as producing nothing.
        bool flag4 = ptr.fuelMask > 0 && ptr.currentStrength == 0f;
        if (flag4)
        {
            num2 = 0L;
        }
        powerGenSB.WriteKMG(8, num2, unitSpace: true);
        speedText.text = powerGenSB.ToString();
        // Picks which arrow is lit. For example, with 4 arrows and marqueeTime 1.3, (int)5.2 % 4
        // gives arrow 1.
        int num3 = (int)(marqueeTime * speedArrows.Length) % speedArrows.Length;
        for (int i = 0; i < speedArrows.Length; i++)
        {
            // An arrow is lit only when there is output, consumers are not starved and the
            // generator ratio is positive.
            speedArrows[i].color = ((i == num3 && num2 > 0 && netPool.consumerRatio > 0.1f && netPool.generaterRatio > 0.0) ? marqueeOnColor : marqueeOffColor);
        }
        powerNetworkDesc._Update();

        // The alarm toggle is offered only to fuel-using generators. Its highlight follows whether
        // the entity currently has a warning.
        bool showAlarmSwitch = (ptr.useFuelPerTick > 0);
        bool highlightAlarmSwitch = factory.entityPool[ptr.entityId].warningId > 0;
        alarmSwitchButton.highlighted = highlightAlarmSwitch;
        alarmSwitchText.text = (highlightAlarmSwitch ? "警报开" : "警报关").Translate();
        alarmSwitchButton.gameObject.SetActive(showAlarmSwitch);
        alarmSwitchMask.SetActive(showAlarmSwitch);
        // Ambient generators show a strength percentage and the network panel. There is no item
        // slot, so no inventory is needed.
        if (ptr.wind || ptr.photovoltaic || ptr.geothermal)
        {
            group0.gameObject.SetActive(true);
            group1.gameObject.SetActive(false);
            group2.gameObject.SetActive(false);
            if (!powerNetworkDesc.active)
            {
                powerNetworkDesc._Open();
            }
            group4_gammainfo.gameObject.SetActive(false);
            group5_product.gameObject.SetActive(false);
            group6_elec.gameObject.SetActive(true);
            // elecGroup takes speedGroup's y as well, so the two readouts stay on one row.
            speedGroup.anchoredPosition = new Vector2(0, speedGroup.anchoredPosition.y);
            elecGroup.anchoredPosition = new Vector2(-80, speedGroup.anchoredPosition.y);

            needInventory = false;
            if (ptr.wind)
            {
                fuelIcon0.sprite = windSprite;
                fuelText0.text = "风力".Translate() + (ptr.currentStrength * 100f).ToString("0") + "%";
            }
            else if (ptr.photovoltaic)
            {
                fuelIcon0.sprite = solarSprite;
                fuelText0.text = "光强".Translate() + (ptr.currentStrength * 100f).ToString("0") + "%";
            }
            else if (ptr.geothermal)
            {
                fuelIcon0.sprite = geothermalSprite;
                fuelText0.text = "地热强度".Translate() + (ptr.currentStrength * 100f).ToString("0") + "%";
            }
            
            fuelText0.color = powerColor0;
            // Strength can exceed the circle's range, so it is clamped to 0..1 for the fill.
            fuelCircle0.fillAmount = Mathf.Clamp01(ptr.currentStrength);
        }
        else if (ptr.gamma)
        {
            GameHistoryData history = GameMain.history;

            group0.gameObject.SetActive(true);
            group1.gameObject.SetActive(false);
            group2.gameObject.SetActive(false);
            // The gamma layout replaces the network panel with its own info group.
            if (powerNetworkDesc.active)
            {
                powerNetworkDesc._Close();
            }
            group4_gammainfo.gameObject.SetActive(true);
            // The product slot and the electricity readout are mutually exclusive, chosen by
            // whether a product is being made.
            group5_product.gameObject.SetActive(ptr.productId > 0);
            group6_elec.gameObject.SetActive(ptr.productId == 0);

            needInventory = true;

            fuelIcon0.sprite = gammaSprite;
            fuelText0.text = "照射".Translate() + (ptr.currentStrength * 100f).ToString("0") + "%";
            // Color goes by strength: full (0.999 or more) is normal, partial is the middle color,
            // and zero is the failing color.
            fuelText0.color = ptr.currentStrength > 0.0f ? (ptr.currentStrength >= 0.999f ? powerColor0 : powerColor2) : powerColor3;
            fuelCircle0.fillAmount = Mathf.Clamp01(ptr.currentStrength);

            ItemProto fuel0Proto = LDB.items.Select(itemProto.prefabDesc.powerProductId);
            ItemProto cataProto = LDB.items.Select(itemProto.prefabDesc.powerCatalystId);

            // Product mode requires the product item to exist and be unlocked. The catalyst slot
            // requires the catalyst item and history.useIonLayer.
            bool productUnlocked = fuel0Proto != null && history.ItemUnlocked(itemProto.prefabDesc.powerProductId);
            bool cataUnlocked = cataProto != null && history.useIonLayer;

            gammaMode1Button.highlighted = ptr.productId == 0;
            gammaMode2Button.highlighted = ptr.productId > 0;
            gammaMode2Button.button.interactable = productUnlocked;

            // Warmup is shown as a fill every update, while its text only changes on the throttled
            // refresh below.
            gammaWarmupFg.fillAmount = ptr.warmup;

            // The text readouts refresh on every sixth update, starting from the first one after
            // opening, since _OnOpen resets counter to 0.
            if (counter % 6 == 0)
            {
                DysonSphere ds = factory.dysonSphere;
                float dysonCoef = ds == null ? 0 : ds.energyRespCoef;
                float dysonGain = 1.0f - history.solarEnergyLossRate;
                float currentEta = ptr.EtaCurrent_Gamma(dysonGain);
                gammaWarmupText.text = (ptr.warmup * 100f).ToString("0.00") + "%";
                powerGenSB.WriteKMG(8, ptr.MaxOutputCurrent_Gamma() * 60L, unitSpace: true);
                gammaOutputText.text = powerGenSB.ToString();
                gammaEtaText.text = (currentEta * 100f).ToString("0.00") + "%";
                // With any catalyst loaded, output is doubled and then raised by the inc bonus.
                // For example, a table entry of 0.25 gives 2 × 1.25 = 2.5, shown as (+150%).
                // Without catalyst the multiplier is 1 and the text is empty.
                float speedMultiplier = ptr.catalystPoint <= 0 ? 1.0f : 2.0f * (1.0f + (float)Cargo.accTableMilli[ptr.catalystIncLevel]);
                if (speedMultiplier > 1.0f)
                {
                    gammaOutputIncreaseText.text = "(+" + ((speedMultiplier - 1.0f) * 100f).ToString("0") + "%)";
                }
                else
                {
                    gammaOutputIncreaseText.text = "";
                }
                string str = "";

                // Raw energy received from the sphere is recovered by dividing the current
                // capacity by the current efficiency.
                long dysonGen = (long)((double)ptr.capacityCurrentTick / (double)currentEta) * 60L;

                long dysonReq2 = ptr.RequiresCurrent_Gamma(dysonGain) * 60L;

                long dysonReq = ds == null ? 0 : ds.energyReqCurrentTick * 60L;
                long dysonGen2 = ds == null ? 0 : ds.energyGenCurrentTick * 60L;

                powerGenSB.WriteKMG(8, dysonGen, unitSpace: true);
                // The received figure is tinted by the sphere's response coefficient. It stays
                // plain at full response, or when the generator requests nothing.
                if (dysonCoef == 1.0f || dysonReq2 == 0)
                {
                    str = powerGenSB.ToString();
                }
                else if (dysonCoef < 0.1f)
                {
                    str = noPowerColorPrefix + powerGenSB.ToString() + colorPostfix;
                }
                else
                {
                    str = lowPowerColorPrefix + powerGenSB.ToString() + colorPostfix;
                }
                // The request is written only after the received figure has been read out of the
                // shared builder. It is trimmed so the padding does not widen the line.
                powerGenSB.WriteKMG(8, dysonReq2, unitSpace: true);
                str = str + " / " + powerGenSB.ToString().Trim();
                gammaReqText.text = str;
                str = "";
                // The second line shows the sphere's total request over its generation, tinted the
                // same way but keyed on whether the sphere requests anything.
                powerGenSB.WriteKMG(8, dysonReq, unitSpace: true);
                str = powerGenSB.ToString() + " / ";
                powerGenSB.WriteKMG(8, dysonGen2, unitSpace: true);
                if (dysonCoef == 1.0f || dysonReq == 0)
                {
                    str += powerGenSB.ToString().Trim();
                }
                else if (dysonCoef < 0.1f)
                {
                    str = noPowerColorPrefix + str + powerGenSB.ToString().Trim() + colorPostfix;
                }
                else
                {
                    str = lowPowerColorPrefix + str + powerGenSB.ToString().Trim() + colorPostfix;
                }
                gammaDysonText.text = str;
            }

            // A locked catalyst slot is dimmed to 30% and not clickable, but still drawn.
            cataGroup.alpha = cataUnlocked ? 1 : 0.3f;
            cataGroup.interactable = cataUnlocked;
            cataIcon.sprite = cataProto == null ? null : cataProto.iconSprite;
            cataIcon.enabled = cataUnlocked && ptr.catalystPoint > 0;
            Color cataColor = cataIcon.color;
            // Catalyst is stored as points with 3600 per item, as the insert path shows. The icon
            // is full opacity when at least one whole item remains and faint when only a partial
            // one does.
            cataColor.a = ptr.catalystPoint >= 3600 ? 1f : 0.25f;
            cataIcon.color = cataColor;
            cataIcon.enabled = cataUnlocked && ptr.catalystPoint > 0;

            // Working copies are used: split_inc removes the partial item's points and its share
            // of inc, leaving whole items. For example, 7300 points with 14600 inc removes 100
            // points and 200 inc, so the tooltip shows 2 items with 4 inc.
            int catalystPoint = ptr.catalystPoint;
            int catalystIncPoint = ptr.catalystIncPoint;
            int num3r = ptr.catalystPoint % 3600;
            split_inc(ref catalystPoint, ref catalystIncPoint, num3r);
            int num2r = catalystPoint / 3600;
            int num1r = catalystIncPoint / 3600;

            cataUIButton.tips.itemId = cataProto == null ? 0 : cataProto.ID;
            cataUIButton.tips.itemInc = num1r;
            cataUIButton.tips.itemCount = num2r;
            cataUIButton.tips.type = UIButton.ItemTipType.Item;
            // The count is of whole items only, and the empty string when no points are left.
            cataCountText.text = ptr.catalystPoint > 0 ? (ptr.catalystPoint / 3600).ToString() : "";
            cataSpeedText.text = cataUnlocked ? (ptr.catalystPoint > 0 ? "0.100 / min" : "0.100 / min") : "尚未解锁".Translate();
            // The circle shows how much of the current item is left. For example, 7300 points
            // leaves 100/3600, about 0.03.
            cataCircleFg.fillAmount = ptr.catalystPoint % 3600 / 3600.0f;
            cataButton.interactable = cataUnlocked;
            // The average inc per point picks the arrow level, capped at index 10 of the table.
            int incFactor = ptr.catalystPoint > 0 ? (ptr.catalystIncPoint / ptr.catalystPoint) : 0;
            int incF = Cargo.fastIncArrowTable[incFactor > 10 ? 10 : incFactor];
            cataIncArrows[0].enabled = incF == 1;
            cataIncArrows[1].enabled = incF == 2;
            cataIncArrows[2].enabled = incF == 3;

            productIcon.sprite = fuel0Proto == null ? null : fuel0Proto.iconSprite;
            productIcon.enabled = productUnlocked && fuel0Proto != null;
            productUIButton.tips.itemId = fuel0Proto == null ? 0 : fuel0Proto.ID;
            productUIButton.tips.itemInc = 0;
            productUIButton.tips.itemCount = 0;
            productUIButton.tips.type = UIButton.ItemTipType.Item;
            // Only whole products can be taken out, so the count is truncated and the fractional
            // part is shown by productCircleFg.
            productCountText.text = ((int)(ptr.productCount)).ToString();
            // At 20 or more stored products the slot is reported as stacked up instead of showing
            // a rate.
            if (ptr.productCount >= 20.0f)
            {
                productSpeedText.text = "产物堆积".Translate();
                productSpeedText.color = powerColor2;
            }
            else
            {
                // Rate per minute is capacity divided by the heat each product needs, times 3600.
                // For example, capacity 1000 with productHeat 60000 gives 60.00 / min.
                productSpeedText.text = ((double)ptr.capacityCurrentTick / (double)ptr.productHeat * 3600.0).ToString("0.00") + " / min";
                productSpeedText.color = powerColor0;
            }
            productCircleFg.fillAmount = ptr.productCount - ((int)ptr.productCount);
            productButton.interactable = productUnlocked && fuel0Proto != null;
        }
        else if (ptr.useFuelPerTick > 0L)
        {
            group0.gameObject.SetActive(false);
            group1.gameObject.SetActive(false);
            group2.gameObject.SetActive(true);
            if (!powerNetworkDesc.active)
            {
                powerNetworkDesc._Open();
            }
            group4_gammainfo.gameObject.SetActive(false);
            group5_product.gameObject.SetActive(false);
            group6_elec.gameObject.SetActive(true);
            speedGroup.anchoredPosition = new Vector2(0, speedGroup.anchoredPosition.y);
            elecGroup.anchoredPosition = new Vector2(-80, speedGroup.anchoredPosition.y);

            // Fuel burners need the player inventory for the fuel slot.
            needInventory = true;
            // The conversion label is replaced with a need-fuel prompt only when there is no
            // current fuel, no stored energy and no queued fuel item.
            if (ptr.curFuelId == 0 && ptr.fuelEnergy == 0L && ptr.fuelId == 0)
            {
                fuelText2.text = "需要燃料".Translate();
            }
            else
            {
                // Conversion percentage is generated energy over consumed energy per tick. For
                // example, 2000 over 2500 shows 80%.
                fuelText2.text = "转化率".Translate() + ((float)ptr.genEnergyPerTick * 100f / (float)ptr.useFuelPerTick).ToString("0.#") + "%";
            }
            ItemProto proto2 = LDB.items.Select(ptr.fuelId);
            ItemProto proto4 = LDB.items.Select(ptr.curFuelId);
            fuelIcon2.sprite = (proto2 == null) ? null : proto2.iconSprite;
            fuelIcon2.enabled = (fuelIcon2.sprite != null);
            fuelUIButton2.tips.itemId = ((proto2 == null) ? 0 : proto2.ID);
            fuelUIButton2.tips.itemInc = ((proto2 == null) ? 0 : ((int)ptr.fuelInc));
            fuelUIButton2.tips.itemCount = ((proto2 == null) ? 0 : ((int)ptr.fuelCount));
            fuelUIButton2.tips.type = UIButton.ItemTipType.Item;
            // With the "#" format, a count of 0 prints as an empty string, so an empty slot shows
            // no number.
            fuelCount2.text = ((int)ptr.fuelCount).ToString("#");
            // Average inc per fuel item, 0 when either value is 0, capped at index 10 for the
            // arrow table.
            int fastIncByteF = (ptr.fuelCount <= 0 || ptr.fuelInc <= 0) ? 0 : (ptr.fuelInc / ptr.fuelCount);
            int fifF = Cargo.fastIncArrowTable[fastIncByteF > 10 ? 10 : fastIncByteF];
            fuelIncs2[0].enabled = fifF >= 1;
            fuelIncs2[1].enabled = fifF >= 2;
            fuelIncs2[2].enabled = fifF >= 3;
            // A productive fuel gets a bonus share shown by rotating the base circle. For example,
            // a table value of 250 gives prodInc 1.25 and auThres 0.8, so stpct is 0.2 and the
            // circle turns -72 degrees.
            float prodInc = (ptr.productive ? (1f + ((float)Cargo.incTable[ptr.fuelIncLevel] * 0.001f)) : 1f);
            float auThres = 1f / prodInc;
            float stpct = 1f - auThres;
            float sta = Mathf.Lerp(0, -360, stpct);
            fuelCircle2.transform.eulerAngles = new Vector3(0f, 0f, sta);
            // The remaining fraction of the current item's heat is split into two circles. Above
            // stpct it fills the base circle, and below it the inc circle. With stpct 0.2 and 0.5
            // remaining, the circles fill 0.3 and 0.2.
            float stPct2 = ((proto4 == null) ? 0 : ((float)ptr.fuelEnergy / (float)proto4.HeatValue));
            fuelCircle2.fillAmount = Mathf.Max(stPct2 - stpct, 0); 
            fuelCircleInc2.fillAmount = Mathf.Min(stPct2, stpct);

            // Sandbox tools apply the boost switch directly to the pool slot, but only for
            // generators whose fuelMask is 4.
            if (GameMain.sandboxToolsEnabled && ptr.fuelMask == 4)
            {
                powerSystem.genPool[generatorId].SetBoost(boostSwitch.isOn);
            }
        }
        else
        {
            // A generator of none of the three kinds is not shown.
            _Close();
            return;
        }
        counter++;
        // Gamma receivers keep the fixed height set in OnGeneratorIdChange. Other kinds grow by up
        // to 20 when the network panel is active and the network exports energy.
        if (!ptr.gamma)
        {
            if (powerNetworkDesc.active && netPool.energyExport > 0L)
            {
                fadeTarget = 1f;
            }
            else
            {
                fadeTarget = 0f;
            }
            DoFade();
            rectTransform.sizeDelta = new Vector2(Mathf.Round(rectTransform.sizeDelta.x), Mathf.Round(toHeight));
        }
    }
    /// <summary>
    /// Moves fade a fifth of the way to its target on each call. From 0 toward 1 it goes 0.2, then
    /// 0.36 and so on, raising the height from 410 to 414, then 417.2.
    /// </summary>
    public void DoFade()
    {
        fade = Mathf.Lerp(fade, fadeTarget, 0.2f);
        toHeight = defaultHeight + (fade - 0f) * 20f;
    }
    private void OnGeneratorIdChange()
    {
        // Does nothing while the window is inactive, which is why _OnOpen calls it again.
        if (active)
        {
            if (generatorId == 0 || factory == null)
            {
                _Close();
                return;
            }
            ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
            bool flag = ptr.id != generatorId;
            if (flag)
            {
                _Close();
                return;
            }
            ItemProto itemProto = LDB.items.Select(factory.entityPool[ptr.entityId].protoId);
            // The title comes from the owning entity's item prototype. Unlike _OnUpdate, there is
            // no null check on that prototype here.
            titleText.text = itemProto.name;
            needInventory = (ptr.useFuelPerTick > 0L);
            fuelUIButton1.tips.itemId = 0;
            fuelUIButton1.tips.itemInc = 0;
            fuelUIButton1.tips.itemCount = 0;
            fuelUIButton1.tips.type = UIButton.ItemTipType.Item;
            fuelUIButton2.tips.itemId = 0;
            fuelUIButton2.tips.itemInc = 0;
            fuelUIButton2.tips.itemCount = 0;
            fuelUIButton2.tips.type = UIButton.ItemTipType.Item;
            fluidUIButton.tips.itemId = 0;
            fluidUIButton.tips.itemInc = 0;
            fluidUIButton.tips.itemCount = 0;
            fluidUIButton.tips.type = UIButton.ItemTipType.Item;
            cataUIButton.tips.itemId = 0;
            cataUIButton.tips.itemInc = 0;
            cataUIButton.tips.itemCount = 0;
            cataUIButton.tips.type = UIButton.ItemTipType.Item;
            productUIButton.tips.itemId = 0;
            productUIButton.tips.itemInc = 0;
            productUIButton.tips.itemCount = 0;
            productUIButton.tips.type = UIButton.ItemTipType.Item;
            // The boost switch is shown only in sandbox mode for fuelMask 4. Its state is synced
            // without firing its change event.
            boostSwitch.gameObject.SetActive(GameMain.sandboxToolsEnabled && ptr.fuelMask == 4);
            boostSwitch.SetToggleNoEvent(ptr.boost);

            defaultHeight = 410;
            // Gamma receivers get their height set here once, since _OnUpdate does not resize
            // them.
            if (ptr.gamma)
            {
                rectTransform.sizeDelta = new Vector2(Mathf.Round(rectTransform.sizeDelta.x), Mathf.Round(defaultHeight));
            }
        }
    }
    /// <summary>
    /// One click handles the fuel slot according to what the player holds. A hand with an item but
    /// zero count is cleared. A held item is inserted, topping up the same fuel or swapping a
    /// different one. An empty hand takes the fuel out. With shift or control, items go to the
    /// package instead of the hand.
    /// </summary>
    public void OnFuelButtonClick()
    {
        if (generatorId == 0 || factory == null || player == null)
        {
            return;
        }
        PowerGeneratorComponent ptr = powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            return;
        }
        bool flag2 = ptr.useFuelPerTick == 0L;
        if (flag2)
        {
            return;
        }
        // fuelMask indexes the list of accepted fuel item ids. When no list exists, nothing
        // happens.
        int[] array = ItemProto.fuelNeeds[ptr.fuelMask];
        bool flag3 = array == null;
        if (!flag3)
        {
            bool flag4 = player.inhandItemId > 0 && player.inhandItemCount == 0;
            if (flag4)
            {
                player.SetHandItems(0, 0, 0);
            }
            else
            {
                bool flag5 = player.inhandItemId > 0 && player.inhandItemCount > 0;
                if (flag5)
                {
                    // A held item with id 1000 is ignored without a message.
                    bool flag6 = player.inhandItemId == 1000;
                    if (flag6)
                    {
                        return;
                    }
                    bool stop = false;
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array[i] == player.inhandItemId)
                        {
                            stop = true;
                            break;
                        }
                    }
                    bool flag7 = !stop;
                    if (flag7)
                    {
                        UIRealtimeTip.Popup("错误燃料".Translate(), true, 0);
                        return;
                    }
                    // Same fuel, or an empty slot: top up to at most 100 items.
                    bool flag8 = player.inhandItemId == ptr.fuelId || ptr.fuelId == 0;
                    if (flag8)
                    {
                        // For example, 70 stored and 50 in hand gives room 30, so 30 are moved. A
                        // slot already above 100 gets room 0 and reports full.
                        int num = 100 - (int)ptr.fuelCount;
                        bool flag9 = num < 0;
                        if (flag9)
                        {
                            num = 0;
                        }
                        int num2 = (player.inhandItemCount < num) ? player.inhandItemCount : num;
                        bool flag10 = num2 <= 0;
                        if (flag10)
                        {
                            UIRealtimeTip.Popup("栏位已满".Translate(), true, 0);
                            return;
                        }
                        int num3 = player.inhandItemCount;
                        int num4 = player.inhandItemInc;
                        int n = num2;
                        // split_inc works on copies of the hand values and returns the inc carried
                        // by the moved items. The hand then gives up exactly that count and inc.
                        int num5 = split_inc(ref num3, ref num4, n);
                        if (ptr.fuelId == 0)
                        {
                            powerSystem.genPool[generatorId].SetNewFuel(player.inhandItemId, (short)num2, (short)num5);
                        }
                        else
                        {
                            powerSystem.genPool[generatorId].fuelCount += (short)num2;
                            powerSystem.genPool[generatorId].fuelInc += (short)num5;
                        }
                        player.AddHandItemCount_Unsafe(-num2);
                        player.SetHandItemInc_Unsafe(player.inhandItemInc - num5);
                        // An emptied hand is reset completely so that no id with a zero count
                        // remains.
                        bool flag11 = player.inhandItemCount <= 0;
                        if (flag11)
                        {
                            player.SetHandItemId_Unsafe(0);
                            player.SetHandItemCount_Unsafe(0);
                            player.SetHandItemInc_Unsafe(0);
                        }
                    }
                    else
                    {
                        // A different fuel is swapped only if the hand holds 100 or fewer. The
                        // held stack becomes the generator's fuel, and the fuel fields read
                        // through ptr go to the hand or package.
                        bool flag12 = player.inhandItemCount > 100;
                        if (flag12)
                        {
                            UIRealtimeTip.Popup("无法交换燃料".Translate(), true, 0);
                            return;
                        }
                        powerSystem.genPool[generatorId].SetNewFuel(player.inhandItemId, (short)player.inhandItemCount, (short)player.inhandItemInc);
                        player.SetHandItemId_Unsafe(0);
                        player.SetHandItemCount_Unsafe(0);
                        player.SetHandItemInc_Unsafe(0);
                        bool flag13 = VFInput.shift || VFInput.control;
                        if (flag13)
                        {
                            int num6 = player.TryAddItemToPackage(ptr.fuelId, (int)ptr.fuelCount, (int)ptr.fuelInc, false, 0, false);
                            UIItemup.Up(ptr.fuelId, num6);
                        }
                        else
                        {
                            player.SetHandItemId_Unsafe(ptr.fuelId);
                            player.SetHandItemCount_Unsafe((int)ptr.fuelCount);
                            player.SetHandItemInc_Unsafe((int)ptr.fuelInc);
                        }
                    }
                }
                else
                {
                    // Taking out fuel needs a truly empty hand and a loaded slot. ClearFuel runs
                    // before the fuel fields read through ptr are handed out.
                    if (player.inhandItemId == 0 && player.inhandItemCount == 0)
                    {
                        bool flag15 = ptr.fuelId == 0;
                        if (!flag15)
                        {
                            powerSystem.genPool[generatorId].ClearFuel();
                            if (VFInput.shift || VFInput.control)
                            {
                                int num7 = player.TryAddItemToPackage(ptr.fuelId, (int)ptr.fuelCount, (int)ptr.fuelInc, false, 0, false);
                                UIItemup.Up(ptr.fuelId, num7);
                            }
                            else
                            {
                                player.SetHandItemId_Unsafe(ptr.fuelId);
                                player.SetHandItemCount_Unsafe((int)ptr.fuelCount);
                                player.SetHandItemInc_Unsafe((int)ptr.fuelInc);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same hand-state pattern as the fuel slot, but for catalyst. It requires a catalyst id,
    /// history.useIonLayer and an existing item prototype, and the stored amount is kept as 3600
    /// points per item.
    /// </summary>
    public void OnCataButtonClick()
    {
        if (generatorId == 0 || factory == null || player == null)
        {
            return;
        }
        ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            return;
        }
        int catalystId = ptr.catalystId;
        bool flag2 = catalystId == 0;
        if (!flag2)
        {
            GameHistoryData history = GameMain.history;

            ItemProto itemProto = LDB.items.Select(catalystId);
            bool flag3 = !history.useIonLayer;
            if (!flag3)
            {
                bool flag4 = itemProto == null;
                if (!flag4)
                {
                    int stackSize = itemProto.StackSize;
                    bool flag5 = player.inhandItemId > 0 && player.inhandItemCount == 0;
                    if (flag5)
                    {
                        player.SetHandItems(0, 0, 0);
                    }
                    else
                    {
                        bool flag6 = player.inhandItemId > 0 && player.inhandItemCount > 0;
                        if (flag6)
                        {
                            bool flag7 = player.inhandItemId != catalystId;
                            if (flag7)
                            {
                                // Any other held item only triggers a popup naming the accepted
                                // catalyst, and nothing is moved.
                                UIRealtimeTip.Popup("只能放入".Translate() + itemProto.name, true, 0);
                            }
                            else
                            {
                                // Room is counted in whole items against the stack size. For
                                // example, stack size 100 with 7300 points gives room 98.
                                int num = stackSize - ptr.catalystPoint / 3600;
                                bool flag8 = num < 0;
                                if (flag8)
                                {
                                    num = 0;
                                }
                                int num2 = (player.inhandItemCount < num) ? player.inhandItemCount : num;
                                bool flag9 = num2 <= 0;
                                if (flag9)
                                {
                                    UIRealtimeTip.Popup("栏位已满".Translate(), true, 0);
                                }
                                else
                                {
                                    int num3 = player.inhandItemCount;
                                    int num4 = player.inhandItemInc;
                                    int n = num2;
                                    int num5 = split_inc(ref num3, ref num4, n);
                                    // Whole items are stored as points, so both count and inc are
                                    // multiplied by 3600.
                                    powerSystem.genPool[generatorId].catalystPoint += num2 * 3600;
                                    powerSystem.genPool[generatorId].catalystIncPoint += num5 * 3600;
                                    player.AddHandItemCount_Unsafe(-num2);
                                    player.SetHandItemInc_Unsafe(player.inhandItemInc - num5);
                                    bool flag10 = player.inhandItemCount <= 0;
                                    if (flag10)
                                    {
                                        player.SetHandItemId_Unsafe(0);
                                        player.SetHandItemCount_Unsafe(0);
                                        player.SetHandItemInc_Unsafe(0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            bool flag11 = player.inhandItemId == 0 && player.inhandItemCount == 0;
                            if (flag11)
                            {
                                // Only whole items are taken out. The partial item's points and
                                // its inc share stay in the slot. With fewer than one whole item,
                                // nothing happens.
                                int num6 = ptr.catalystPoint;
                                int num7 = ptr.catalystIncPoint;
                                int num3 = ptr.catalystPoint % 3600;
                                int num4 = split_inc(ref num6, ref num7, num3);
                                int num8 = num6 / 3600;
                                int num9 = num7 / 3600;
                                bool flag12 = num8 <= 0;
                                if (!flag12)
                                {
                                    powerSystem.genPool[generatorId].catalystPoint = num3;
                                    powerSystem.genPool[generatorId].catalystIncPoint = num4;
                                    bool flag13 = VFInput.shift || VFInput.control;
                                    if (flag13)
                                    {
                                        int num10 = player.TryAddItemToPackage(catalystId, num8, num9, false, 0, false);
                                        UIItemup.Up(catalystId, num10);
                                    }
                                    else
                                    {
                                        player.SetHandItemId_Unsafe(catalystId);
                                        player.SetHandItemCount_Unsafe(num8);
                                        player.SetHandItemInc_Unsafe(num9);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Products can only be taken out. Any held item is refused, and a hand with an item but zero
    /// count is also cleared.
    /// </summary>
    public void OnProductButtonClick()
    {
        if (generatorId == 0 || factory == null || player == null)
        {
            return;
        }
        ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            return;
        }
        int productId = ptr.productId;
        bool flag2 = productId == 0;
        if (!flag2)
        {
            ItemProto itemProto = LDB.items.Select(productId);
            bool flag3 = itemProto == null;
            if (!flag3)
            {
                GameHistoryData history = GameMain.history;

                bool flag4 = !history.ItemUnlocked(productId);
                if (!flag4)
                {
                    // The whole part of productCount is taken, and subtracting it leaves the
                    // fraction in progress. For example, 5.4 leaves 0.4.
                    int num = (int)ptr.productCount;
                    bool flag5 = player.inhandItemId > 0 && player.inhandItemCount == 0;
                    if (flag5)
                    {
                        UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
                        player.SetHandItems(0, 0, 0);
                    }
                    else
                    {
                        bool flag6 = player.inhandItemId > 0 && player.inhandItemCount > 0;
                        if (flag6)
                        {
                            UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
                        }
                        else
                        {
                            bool flag7 = player.inhandItemId == 0 && player.inhandItemCount == 0;
                            if (flag7)
                            {
                                bool flag8 = num == 0;
                                if (!flag8)
                                {
                                    powerSystem.genPool[generatorId].productCount -= (float)num;
                                    bool flag9 = VFInput.shift || VFInput.control;
                                    if (flag9)
                                    {
                                        int num2 = player.TryAddItemToPackage(productId, num, 0, false, 0, false);
                                        UIItemup.Up(productId, num2);
                                    }
                                    else
                                    {
                                        player.SetHandItemId_Unsafe(productId);
                                        player.SetHandItemCount_Unsafe(num);
                                        player.SetHandItemInc_Unsafe(0);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// The transfer arguments are ignored. The current hand is offered to the fuel slot and then to
    /// the catalyst slot, and each handler returns early when it does not apply.
    /// </summary>
    private void OnPlayerIntendToTransferItems(int _itemId, int _itemCount, int _itemInc)
    {
        OnFuelButtonClick();
        OnCataButtonClick();
    }
    /// <summary>
    /// Switches the receiver back to plain power output. Any whole products are first moved to the
    /// package, and then the product id and count are reset.
    /// </summary>
    private void OnGammaMode1Click(int obj)
    {
        if (generatorId == 0 || factory == null || player == null)
        {
            return;
        }
        ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            return;
        }
        int productId = ptr.productId;
        int num = (int)ptr.productCount;
        bool flag3 = productId != 0 && num > 0;
        if (flag3)
        {
            int num2 = player.TryAddItemToPackage(productId, num, 0, true, 0, false);
            UIItemup.Up(productId, num2);
        }
        powerSystem.genPool[generatorId].productId = 0;
        powerSystem.genPool[generatorId].productCount = 0f;
    }
    /// <summary>
    /// Product mode is set only when the generator prototype's product exists and is unlocked.
    /// Otherwise the product id is forced back to 0.
    /// </summary>
    private void OnGammaMode2Click(int obj)
    {
        if (generatorId == 0 || factory == null || player == null)
        {
            return;
        }
        ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            return;
        }
        ItemProto itemProto = LDB.items.Select(factory.entityPool[ptr.entityId].protoId);
        bool flag2 = itemProto == null;
        if (flag2)
        {
            return;
        }
        GameHistoryData history = GameMain.history;
        bool flag3 = LDB.items.Select(itemProto.prefabDesc.powerProductId) != null && history.ItemUnlocked(itemProto.prefabDesc.powerProductId);
        if (!flag3)
        {
            powerSystem.genPool[generatorId].productId = 0;
            return;
        }
        powerSystem.genPool[generatorId].productId = itemProto.prefabDesc.powerProductId;
    }
    /// <summary>
    /// Toggles the owning entity's warning: an existing warning is disabled, and otherwise one is
    /// enabled.
    /// </summary>
    private void OnAlarmSwitchButtonClick(int obj)
    {
        if (generatorId == 0 || factory == null || player == null)
        {
            return;
        }
        ref PowerGeneratorComponent ptr = ref powerSystem.genPool[generatorId];
        bool flag = ptr.id != generatorId;
        if (flag)
        {
            return;
        }
        int warningId = factory.entityPool[ptr.entityId].warningId;
        bool flag3 = warningId > 0;
        if (flag3)
        {
            factory.DisableEntityWarning(ptr.entityId);
        }
        else
        {
            factory.EnableEntityWarning(ptr.entityId);
        }
    }
    /// <summary>
    /// Splits m inc points over n items and removes the inc belonging to p of them, lowering n by p
    /// and m by the returned amount. Leftover inc goes to the remaining items first, and the
    /// removed part only gets what exceeds one per remaining item. For example, n 10, m 29, p 4
    /// returns 11 (n becomes 6, m 18), while m 25 returns 8 (m 17). With n 0 it returns 0 and
    /// changes nothing.
    /// </summary>
    int split_inc(ref int n, ref int m, int p)
    {
        if (n == 0)
        {
            return 0;
        }
        int num = m / n;
        int num2 = m - num * n; // inc remain
        n -= p;
        num2 -= n; // inc remain - n_original + p
        // Each removed item gets the base share num. Leftover inc is added only when it exceeds
        // the number of items that stay.
        num = ((num2 > 0) ? (num * p + num2) : (num * p));
        m -= num;
        return num;
    }
}
