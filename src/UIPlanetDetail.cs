/*
 * Shows a planet's detail panel. It holds the name and type, the orbital figures, and a list of
 * resource rows built from the planet's veins, ocean, land, wind, light, gas and station data.
 * Assigning planet rebuilds the row list in OnPlanetDataSet, taking rows from a reusable pool.
 * RefreshDynamicProperties later rewrites only the values of rows tagged with a vein id. Both
 * methods compute the same observation flag, so the list's shape and its values agree on what may
 * be shown. Each update eases the panel between the parameter view and a brief text view, and
 * refreshes values every 30 frames while the brief view is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Implements the pointer handlers so that moving the pointer out of the panel collapses the brief
/// view again.
/// </summary>
public class UIPlanetDetail : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private UIGame uiGame;

    /// <summary>
    /// Panel root. SetResCount writes its size, but _OnUpdate overwrites it every frame from
    /// toWidth and toHeight, so only originHeight carries SetResCount's height forward.
    /// </summary>
    [SerializeField] public RectTransform rectTrans;

    [SerializeField] public RectTransform briefRect;

    [SerializeField] public RectTransform briefContentRect;

    [SerializeField] public RectTransform planetBackContentRect;

    /// <summary>
    /// Template for resource rows. New rows are instantiated under the template's own parent, so
    /// they join the same layout.
    /// </summary>
    [SerializeField] public UIResAmountEntry entryPrafab;

    [SerializeField] public InputField nameInput;

    [SerializeField] public Text typeText;

    [SerializeField] public UIComboBox displayCombo;

    [SerializeField] public Image displayComboColorCard;

    [SerializeField] public RectTransform paramGroup;

    [SerializeField] public Text orbitRadiusValueText;

    [SerializeField] public Text orbitRadiusValueTextEx;

    [SerializeField] public Text orbitPeriodValueText;

    [SerializeField] public Text rotationPeriodValueText;

    [SerializeField] public Text inclinationValueText;

    [SerializeField] public Text longiAscValueText;

    [SerializeField] public Text obliquityValueText;

    /// <summary>
    /// Icons for the land, wind and light rows, in that order (sprite6, sprite8, sprite9).
    /// </summary>
    [SerializeField] public Sprite sprite6;

    [SerializeField] public Sprite sprite8;

    [SerializeField] public Sprite sprite9;

    /// <summary>
    /// Icon for gas rows on planets that are not yet observed.
    /// </summary>
    [SerializeField] public Sprite unknownResIcon;

    [SerializeField] public GameObject trslBg;

    [SerializeField] public GameObject imgBg;

    [SerializeField] public GameObject scrollBar;

    [SerializeField] public UIButton detailButton;
    [SerializeField] public CanvasGroup detailGroup;
    [SerializeField] public CanvasGroup briefGroup;

    [SerializeField] public RectTransform details;

    [SerializeField] public Text planetBrief;

    /// <summary>
    /// True while the brief text view is shown. It latches on while the pointer is over the detail
    /// button, and is cleared on pointer exit, on losing application focus and on open.
    /// </summary>
    [SerializeField] private bool showDetailInfo;

    /// <summary>
    /// 0 means the parameter view and 1 means the brief view. Each frame it is eased 20% of the way
    /// toward fadeTarget.
    /// </summary>
    private float fade;

    private float fadeTarget;

    [SerializeField]
    private int defaultWidth = 240;

    [SerializeField]
    private float widthWant = 280;

    /// <summary>
    /// Panel height from the last SetResCount call, used as the starting point of the height
    /// animation.
    /// </summary>
    private int originHeight;

    private float toHeight;

    private float toWidth;

    /// <summary>
    /// Target height of the brief view. It is set in FadeIn and kept during fade-out, so the panel
    /// shrinks back along the same span it grew.
    /// </summary>
    private float heightWanted;

    /// <summary>
    /// Rows that have been emptied and are waiting for reuse. GetEntry takes from the end of this
    /// list.
    /// </summary>
    [NonSerialized]
    public List<UIResAmountEntry> pool;

    /// <summary>
    /// Rows currently shown, in display order. Their position index is the num passed to SetInfo.
    /// </summary>
    [NonSerialized]
    public List<UIResAmountEntry> entries;

    /// <summary>
    /// Row that shows the required exploration level when the planet is not observed. It is null
    /// when no such row exists.
    /// </summary>
    private UIResAmountEntry tipEntry;

    private UIResAmountEntry speedTipEntry;

    /// <summary>
    /// Per-vein-type totals and counts, indexed by vein id and sized 64. They are cleared and
    /// refilled on every rebuild and refresh, and stay all zero when the planet is unobserved.
    /// </summary>
    private long[] veinAmounts;
    private int[] veinCounts;

    public void SetResCount(int count)
    {
        // Rows take 20 units each, with a floor of 46. For example, count 5 gives 100, so the
        // height is 326 and paramGroup sits at -206. Count 1 is raised to 46, giving height 272.
        int num20 = count * 20;
        if (num20 < 46)
        {
            num20 = 46;
        }
        rectTrans.sizeDelta = new Vector2(defaultWidth, 226 + num20);
        paramGroup.anchoredPosition = new Vector2(paramGroup.anchoredPosition.x, -106 - num20);
        originHeight = (int)rectTrans.sizeDelta.y;
    }

    /// <summary>
    /// Scratch set passed to the vein calculations and reused between calls.
    /// </summary>
    private HashSet<int> tmp_ids = new HashSet<int>();

    public Color displayComboNormalColor;
    public Color displayComboFilterColor;

    private PlanetData _planet;
    /// <summary>
    /// Whether the planet's calculation was finished at the last rebuild. RefreshDynamicProperties
    /// compares it to the planet's current state to detect completion.
    /// </summary>
    private bool calculated = false;

    public PlanetData planet
    {
        get
        {
            return _planet;
        }
        set
        {
            // Rebuilds only when the reference changes, so reassigning the same planet does
            // nothing. Assigning null still runs OnPlanetDataSet, which returns every row to the
            // pool.
            if (value != _planet)
            {
                _planet = value;
                this.OnPlanetDataSet();
            }
        }
    }

    private void OnPlanetDataSet()
    {
        bool show_speed_tips = false;
        // Every shown row is emptied and returned to the pool before new rows are drawn, so rows
        // are reused rather than destroyed.
        for (int i = 0; i < entries.Count; i++)
        {
            UIResAmountEntry uIResAmountEntry = entries[i];
            uIResAmountEntry.SetEmpty();
            pool.Add(uIResAmountEntry);
        }
        entries.Clear();
        // Cleared here because the tip rows, if needed, are recreated at the end of the list
        // below.
        tipEntry = null;
        speedTipEntry = null;

        // Allocated lazily, since this can run before RefreshDynamicProperties has ever allocated
        // them.
        if (veinAmounts == null)
        {
            veinAmounts = new long[64];
        }
        if (veinCounts == null)
        {
            veinCounts = new int[64];
        }
        Array.Clear(this.veinAmounts, 0, this.veinAmounts.Length);
        Array.Clear(this.veinCounts, 0, this.veinCounts.Length);

        this.calculated = false;
        if (planet != null)
        {
            // Starts the planet's calculation if needed. If calculated is still false when read on
            // the next line, rows are built without vein data, and RefreshDynamicProperties
            // rebuilds once it turns true.
            if (!planet.calculated)
            {
                planet.RunCalculateThread();
            }
            this.calculated = planet.calculated;
            // Observation level needed: 1 for the local planet, 2 for the same star, 3 within
            // 14,400,000 units of the player, 4 otherwise. The planet counts as observed when the
            // player's universe observe level reaches it.
            int level = (planet == GameMain.localPlanet) ? 1 : ((planet.star == GameMain.localStar) ? 2 : ((GameMain.mainPlayer.uPosition - planet.uPosition).magnitude < 14400000.0) ? 3 : 4);
            bool flag = GameMain.history.universeObserveLevel >= level;
            // A planet with a factory counts as observed whenever the observe level is at least 1,
            // regardless of distance.
            if (planet.factory != null && GameMain.history.universeObserveLevel >= 1)
            {
                flag = true;
            }
            // Vein data is filled only for a calculated, observed planet, using the current
            // display filter.
            if (this.calculated && flag)
            {
                planet.CalcVeinAmounts(ref this.veinAmounts, this.tmp_ids, this.uiGame.veinAmountDisplayFilter);
                planet.CalcVeinCounts(ref this.veinCounts, this.tmp_ids, this.uiGame.veinAmountDisplayFilter);
            }
            // Leaves the text alone while the player is typing, so a rebuild does not discard the
            // edit.
            if (!this.nameInput.isFocused)
            {
                this.nameInput.text = this.planet.displayName;
            }
            string text = "";
            text = "<color=\"#FD965EC0\">" + this.planet.singularityString + "</color>";
            this.typeText.text = string.Format("{0} {1}", this.planet.typeString, text);
            // Picks one of the ';'-separated brief texts. If there are fewer terrain variants than
            // texts, the pick is random. If there are more variants, the style index is wrapped.
            // For example, 3 variants and style 7 give index 1, and with 2 texts index 1 % 2 = 1.
            // If the counts are equal, the variant index is used directly.
            string[] array = this.planet.briefString.Split(';');
            string text2 = "";
            ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
            int themeVariation = themeProto.terrainMat.Length;
            int num2 = this.planet.style % themeProto.terrainMat.Length;
            if (themeVariation < array.Length)
            {
                text2 = array[UnityEngine.Random.Range(0, array.Length)];
            }
            else if (themeVariation > array.Length)
            {
                text2 = array[num2 % array.Length];
            }
            else
            {
                text2 = array[num2];
            }
            this.planetBrief.text = Localization.Translate(text2);
            // Both containers take the text's preferred height. The back content height later
            // feeds heightWanted in FadeIn.
            this.planetBackContentRect.sizeDelta = new Vector2(this.planetBackContentRect.sizeDelta.x, this.planetBrief.preferredHeight);
            this.briefContentRect.sizeDelta = new Vector2(Mathf.Round(this.briefContentRect.sizeDelta.x), Mathf.Round(this.planetBrief.preferredHeight));
            this.briefContentRect.anchoredPosition = new Vector2(Mathf.Round(this.briefContentRect.anchoredPosition.x), 0);
            this.orbitRadiusValueText.text = this.planet.orbitRadius.ToString("0.00#") + " AU";
            // orbitAround 0 means the planet orbits the star. Otherwise the parent's index is
            // shown as a roman numeral.
            this.orbitRadiusValueTextEx.text = (this.planet.orbitAround == 0) ? "环绕恒星".Translate() : ("环绕空格".Translate() + NameGen.roman[this.planet.orbitAround] + "号星".Translate());
            this.orbitPeriodValueText.text = this.planet.orbitalPeriod.ToString("#,##0") + "空格秒".Translate();
            this.rotationPeriodValueText.text = this.planet.rotationPeriod.ToString("#,##0") + "空格秒".Translate();
            // A negative inclination is shown as positive, and the node longitude is turned 180
            // degrees to match. For example, inclination -5.5 with longitude 30 gives 5.5 and 330.
            float num3 = this.planet.orbitInclination;
            float num4 = 180f - this.planet.orbitLongitude;
            if (num3 < 0f)
            {
                num3 = -num3;
                num4 = 180f + num4;
            }
            // Splits degrees into whole degrees and whole arcminutes. For example, 5.5 gives 5°
            // 30′.
            float num5a = Mathf.Abs(num3);
            int num6 = (int)num5a;
            int num7 = (int)((num5a - (float)num6) * 60f);
            // For obliquity -23.5, the magnitude gives 23 and 30, and the sign is put back on the
            // degrees only, giving -23° 30′.
            float num5b = Mathf.Abs(this.planet.obliquity);
            int num8 = (int)num5b;
            int num9 = (int)((num5b - (float)num8) * 60f);
            if (this.planet.obliquity < 0f)
            {
                num8 = -num8; //南极北。。。
            }
            // Wraps the longitude into [0, 360) before splitting, so -30 becomes 330.
            float num6z = Mathf.Repeat(num4, 360f);
            int num7s = (int)num6z;
            int num8s = (int)((num6z - (float)num7s) * 60f);
            this.inclinationValueText.text = string.Format("{0}° {1}′", num6, num7);
            this.obliquityValueText.text = string.Format("{0}° {1}′", num8, num9);
            this.longiAscValueText.text = string.Format("{0}° {1}′", num7s, num8s);
            int num = 0;
            // Solid-planet rows, in order: veins 1 to 6, ocean or water, land, wind, light, rare
            // veins 7 to 14, then the tip rows.
            if (planet.type != EPlanetType.Gas)
            {
                if (flag)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        int num16 = i + 1;
                        VeinProto veinProto = LDB.veins.Select(num16);
                        ItemProto item = LDB.items.Select(veinProto.MiningItem);
                        if (veinProto != null && item != null)
                        {
                            // Filter 1 drops veins with zero amount. Other filters list every
                            // common vein.
                            if (this.uiGame.veinAmountDisplayFilter != 1 || veinAmounts[num16] > 0)
                            {
                                UIResAmountEntry entry = this.GetEntry();
                                entries.Add(entry);
                                // The value stays blank here, and RefreshDynamicProperties writes
                                // the numbers later through refId.
                                entry.SetInfo(num, item.name, veinProto.iconSprite, veinProto.description, false, false, "                ");
                                // A non-zero refId marks the row for value updates in
                                // RefreshDynamicProperties.
                                entry.refId = num16;
                                num += 1;
                            }
                        }
                    }
                }
                // Negative waterItemId values select a label: -1 and -2 have their own keys, and
                // any other negative value is shown as unknown. If the item lookup finds an item,
                // its icon and name replace the label.
                int wateritem = this.planet.waterItemId;
                Sprite spr = null;
                string txt = "无".Translate();
                if (wateritem < 0)
                {
                    if (wateritem == -1)
                    {
                        txt = "熔岩".Translate();
                    }
                    else if (wateritem == -2)
                    {
                        txt = "冰".Translate();
                    }
                    else
                    {
                        txt = "未知".Translate();
                    }
                }
                ItemProto item41 = LDB.items.Select(wateritem);
                if (item41 != null)
                {
                    spr = item41.iconSprite;
                    txt = item41.name;
                }
                // Filter 0 always lists the ocean row, even when the planet has no water item.
                if (this.uiGame.veinAmountDisplayFilter == 0)
                {
                    UIResAmountEntry entry = this.GetEntry();
                    entries.Add(entry);
                    // The sixth argument is true for any ocean item except id 1000.
                    entry.SetInfo(num, "海洋类型".Translate(), spr, (item41 != null) ? item41.description : "", false, item41 != null && wateritem != 1000, "");
                    entry.valueString = txt;
                    num += 1;
                }
                else if (this.uiGame.veinAmountDisplayFilter == 1)
                {
                    if (flag)
                    {
                        float miningSpeed = 0f;
                        float clusterSpeed = GameMain.history.miningSpeedScale;
                        PlanetFactory factory = this.planet.factory;
                        if (factory != null)
                        {
                            MinerComponent[] minerPool = factory.factorySystem.minerPool;
                            int num112 = factory.factorySystem.minerCursor;
                            PowerConsumerComponent[] consumerPool = factory.powerSystem.consumerPool;
                            // Scans used miner slots. The id check skips freed slots. Only water
                            // miners whose power consumer is on a network (networkId > 0) count.
                            for (int miId = 0; miId < num112; miId++)
                            {
                                ref MinerComponent mi = ref minerPool[miId];
                                if (mi.id == miId && mi.type == EMinerType.Water && consumerPool[mi.pcId].networkId > 0)
                                {
                                    // For example, period 600000 gives t = 1 and gs = 60. Speed
                                    // 10000 gives mul = 1.0, so that miner adds 60 to miningSpeed.
                                    float t = (float)(mi.period / 600000.0);
                                    float gs = 60f / t;
                                    float mul = (float)(0.0001 * (double)mi.speed);
                                    miningSpeed += mul * gs;
                                }
                            }
                        }
                        if (miningSpeed > 0f)
                        {
                            UIResAmountEntry entry = this.GetEntry();
                            entries.Add(entry);
                            entry.SetInfo(num, txt ?? "", spr, (item41 != null) ? item41.description : "", false, item41 != null && wateritem != 1000, "");
                            // The sum is scaled by the global mining speed scale and rounded to a
                            // whole number.
                            entry.valueString = (miningSpeed * GameMain.history.miningSpeedScale).ToString("0") + " /min";
                            num += 1;
                            show_speed_tips = true;
                        }
                    }
                }
                // The land, wind and light rows appear only under filter 0.
                if (this.uiGame.veinAmountDisplayFilter == 0)
                {
                    UIResAmountEntry entry3 = this.GetEntry();
                    entries.Add(entry3);
                    entry3.SetInfo(num, "适建区域".Translate(), this.sprite6, "", false, false, "      %");
                    // Land percentage is recalculated only when marked dirty, then cached on the
                    // planet.
                    if (this.planet.landPercentDirty)
                    {
                        PlanetAlgorithm.CalcLandPercent(this.planet);
                        this.planet.landPercentDirty = false;
                    }
                    // For example, landPercent 0.4567 is written as 45.7, one decimal in a
                    // 5-character field.
                    entry3.sb.WritePositiveFloat(0, 5, this.planet.landPercent * 100f, 1, ' ');
                    entry3.DisplayStringBuilder();
                    num += 1;
                }
                if (this.uiGame.veinAmountDisplayFilter == 0)
                {
                    UIResAmountEntry entry4 = this.GetEntry();
                    entries.Add(entry4);
                    entry4.SetInfo(num, "风能利用率".Translate(), this.sprite8, "", false, this.planet.windStrength > 1.499f, "    %");
                    // The +0.4999 rounds to the nearest whole percent: wind 1.236 gives 124, and
                    // 1.234 gives 123. The row is highlighted above 1.499.
                    entry4.sb.WriteUInt(0, 3, (uint)((int)(this.planet.windStrength * 100f + 0.4999f)), 1, ' ');
                    entry4.DisplayStringBuilder();
                    num += 1;
                }
                if (this.uiGame.veinAmountDisplayFilter == 0)
                {
                    UIResAmountEntry entry5 = this.GetEntry();
                    entries.Add(entry5);
                    entry5.SetInfo(num, "光能利用率".Translate(), this.sprite9, "", false, this.planet.luminosity > 1.499f, "    %");
                    // Same rounding and highlight threshold as the wind row, applied to
                    // luminosity.
                    entry5.sb.WriteUInt(0, 3, (uint)((int)(this.planet.luminosity * 100f + 0.4999f)), 1, ' ');
                    entry5.DisplayStringBuilder();
                    num += 1;
                }
                if (flag)
                {
                    // Rare veins 7 to 14 are listed only if at least one vein of that type exists.
                    // Vein 7 gets a "/s" template because its value is a rate rather than an
                    // amount.
                    for (int i = 7; i < 15; i++)
                    {
                        int num16 = i;
                        VeinProto veinProto2 = LDB.veins.Select(num16);
                        ItemProto item2 = LDB.items.Select(veinProto2.MiningItem);
                        if (veinProto2 != null && item2 != null && veinCounts[num16] > 0)
                        {
                            UIResAmountEntry entry = this.GetEntry();
                            entries.Add(entry);
                            entry.SetInfo(num, item2.name, veinProto2.iconSprite, veinProto2.description, true, false, (i == 7) ? "         /s" : "                ");
                            entry.refId = num16;
                            num += 1;
                            if (i == 7 && uiGame.veinAmountDisplayFilter == 1)
                            {//原油带流速提示
                                show_speed_tips = true;
                            }
                        }
                    }
                }
                // An unobserved planet gets a tip row. Its text is filled by
                // RefreshDynamicProperties.
                if (!flag)
                {
                    UIResAmountEntry entry12 = this.GetEntry();
                    this.entries.Add(entry12);
                    entry12.SetInfo(num, "", null, "", true, true, "");
                    this.tipEntry = entry12;
                    num += 1;
                }
                // Added once, after all rows, if any row under filter 1 shows a real collection
                // rate.
                if (show_speed_tips)
                {
                    UIResAmountEntry entry12 = this.GetEntry();
                    this.entries.Add(entry12);
                    entry12.SetInfo(num, "实际采集速度".Translate(), null, "", false, false, "");
                    this.speedTipEntry = entry12;
                    this.speedTipEntry.valueString = "";
                    num += 1;
                }
            }
            else
            {
                if (flag)
                {

                    // Gas planet: one row per gas item that resolves to an item. The filter
                    // decides what each row shows.
                    for (int i = 0; i < planet.gasItems.Length; i++)
                    {//流体
                        ItemProto item = LDB.items.Select(planet.gasItems[i]);
                        if (item != null)
                        {
                            if (uiGame.veinAmountDisplayFilter == 0)
                            {
                                var entry = GetEntry();
                                entries.Add(entry);
                                entry.SetInfo(num, "可采集".Translate() + item.name, item.iconSprite, "环绕行星手动采集".Translate(), false, false, "        /s");
                                // Manual harvest rate per gas, written with 4 decimals in a
                                // 7-character field.
                                entry.sb.WritePositiveFloat(0, 7, planet.gasSpeeds[i], 4, ' ');
                                entry.DisplayStringBuilder();
                                entry.SetObserved(flag);
                                num += 1;
                            }
                            else if (uiGame.veinAmountDisplayFilter == 1)
                            {//触发显示
                                // Filter 1 sums what collector stations supply for this gas, and
                                // shows a row only if the sum is above zero.
                                double realSpeed = 0d;
                                float clusterSpeed = GameMain.history.miningSpeedScale;
                                PlanetFactory factory = this.planet.factory;
                                //获取采集站采集速度
                                if (factory != null)
                                {
                                    StationComponent[] stationPool = factory.transport.stationPool;
                                    int num112 = factory.transport.stationCursor;
                                    //stationPool的长度有扩容机制，会变长
                                    for (int j = 1; j < num112; j++)
                                    {//需要遍历特定的
                                        StationComponent sta = stationPool[j];

                                        if (sta != null && sta.id == j && sta.isCollector)
                                        {
                                            for (int k = 0; k < sta.storage.Length; k++)
                                            {
                                                if (sta.storage[k].itemId == planet.gasItems[i] && (sta.storage[k].remoteLogic == ELogisticStorage.Supply))
                                                {
                                                    // Energy per unit collected, taken from the
                                                    // collector prefab: work energy per tick times 60,
                                                    // divided by collect speed.
                                                    PrefabDesc desc = LDB.items.Select(ItemProto.stationCollectorId).prefabDesc;
                                                    double costEnergy = desc.workEnergyPerTick * 60.0 / desc.stationCollectSpeed;

                                                    double miningSpeedScaleM = (double)clusterSpeed;
                                                    double realPowerPerTick = costEnergy;
                                                    double normalPower = planet.gasTotalHeat;

                                                    // Output fraction from the planet's gas heat and the
                                                    // collector cost. For example, heat 1000, cost 200
                                                    // and scale 1.5 give (1500 - 200) / 800 = 1.625. If
                                                    // heat does not exceed cost, the fraction is 1.
                                                    double outputPowerCharge = (normalPower - realPowerPerTick <= 0.0) ? 1f : (float)((miningSpeedScaleM * normalPower - realPowerPerTick) / (normalPower - realPowerPerTick));
                                                    double collectionMax = sta.collectionPerTick[k];
                                                    double mul0 = collectionMax * outputPowerCharge;
                                                    // Each supplying slot's per-tick collection times
                                                    // the fraction, times 3600, is added to the total
                                                    // shown with the /min label.
                                                    double realMul0 = 3600.0 * mul0;
                                                    if (realMul0 > 0d)
                                                    {
                                                        realSpeed += realMul0;
                                                        show_speed_tips = true;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                                //若采集
                                if (realSpeed > 0d)
                                {
                                    var entry = GetEntry();
                                    entries.Add(entry);
                                    entry.SetInfo(num, item.name, item.iconSprite, item.description, false, false, "");
                                    // Shortens large rates: 9999.9 shows as 9999.9/min, 12345 as
                                    // 12.35k/min, and 2500000 as 2.500M/min.
                                    if (realSpeed < 10000)
                                    {
                                        entry.valueString = $"{realSpeed:0.0}/min";
                                    }
                                    else if (realSpeed < 1000000)
                                    {
                                        entry.valueString = $"{realSpeed / 1000:0.00}k/min";
                                    }
                                    else
                                    {
                                        entry.valueString = $"{realSpeed / 1000000:0.000}M/min";
                                    }


                                    entry.SetObserved(flag);
                                    num += 1;
                                }
                            }
                            else if (uiGame.veinAmountDisplayFilter == 2)
                            {//触发隐藏
                                // Filter 2 lists a gas only when no collector station supplies it.
                                // The scan stops at the first match.
                                bool hasCollectedByStation = false;
                                PlanetFactory factory = this.planet.factory;
                                //获取采集站采集速度
                                if (factory != null)
                                {
                                    StationComponent[] stationPool = factory.transport.stationPool;
                                    int num112 = factory.transport.stationCursor;
                                    //stationPool的长度有扩容机制，会变长
                                    for (int j = 1; j < num112; j++)
                                    {//需要遍历特定的
                                        StationComponent sta = stationPool[j];

                                        if (sta != null && sta.id == j && sta.isCollector)
                                        {
                                            for (int k = 0; k < sta.storage.Length; k++)
                                            {
                                                if (sta.storage[k].itemId == planet.gasItems[i] && (sta.storage[k].remoteLogic == ELogisticStorage.Supply))
                                                {
                                                    hasCollectedByStation = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (hasCollectedByStation)
                                        {
                                            break;
                                        }
                                    }
                                }
                                //若采集
                                if (!hasCollectedByStation)
                                {
                                    var entry = GetEntry();
                                    entries.Add(entry);
                                    entry.SetInfo(num, "可采集".Translate() + item.name, item.iconSprite, "环绕行星手动采集".Translate(), false, false, "        /s");
                                    entry.sb.WritePositiveFloat(0, 7, planet.gasSpeeds[i], 4, ' ');
                                    entry.DisplayStringBuilder();
                                    entry.SetObserved(flag);
                                    num += 1;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Unobserved gas planet: rows show unknown values, with no speeds read from
                    // the planet.
                    for (int i = 0; i < planet.gasItems.Length; i++)
                    {
                        if (LDB.items.Select(planet.gasItems[i]) != null)
                        {
                            // Filters 0 and 2 list every gas as unknown.
                            if (uiGame.veinAmountDisplayFilter != 1)
                            {//未知数据默认显示，开启时不显示
                                var entry = GetEntry();
                                entries.Add(entry);
                                entry.SetInfo(num, "未知".Translate(), unknownResIcon, "", false, false, "        /s");
                                entry.valueString = "未知".Translate();
                                entry.SetObserved(flag);
                                num += 1;
                            }
                            else
                            {//触发采集站且等级不够未采集
                                // Filter 1 lists an unknown gas row only when some collector
                                // station supplies that gas.
                                bool hasCollected = false;
                                PlanetFactory factory = this.planet.factory;
                                if (factory != null)
                                {
                                    StationComponent[] stationPool = factory.transport.stationPool;
                                    int num112 = factory.transport.stationCursor;
                                    //stationPool的长度有扩容机制，会变长
                                    for (int j = 1; j < num112; j++)
                                    {//需要遍历特定的
                                        StationComponent sta = stationPool[j];
                                        if (sta != null && sta.id == j && sta.isCollector)
                                        {
                                            for (int k = 0; k < sta.storage.Length; k++)
                                            {
                                                if (sta.storage[k].itemId == planet.gasItems[i] && (sta.storage[k].remoteLogic == ELogisticStorage.Supply))
                                                {
                                                    hasCollected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (hasCollected)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (hasCollected)
                                {
                                    var entry = GetEntry();
                                    entries.Add(entry);
                                    entry.SetInfo(num, "未知".Translate(), unknownResIcon, "", false, false, "        /s");
                                    entry.valueString = "未知".Translate();
                                    entry.SetObserved(flag);
                                    num += 1;
                                }
                            }
                        }
                    }
                }

                if (!flag)
                {
                    UIResAmountEntry entry12 = this.GetEntry();
                    this.entries.Add(entry12);
                    entry12.SetInfo(num, "", null, "", true, true, "");
                    this.tipEntry = entry12;
                    num += 1;
                }
                if (show_speed_tips)
                {
                    UIResAmountEntry entry12 = this.GetEntry();
                    this.entries.Add(entry12);
                    entry12.SetInfo(num, "实际采集速度".Translate(), null, "", false, false, "");
                    this.speedTipEntry = entry12;
                    this.speedTipEntry.valueString = "";
                    num += 1;
                }
            }
            // The height covers every row built, tip rows included, and the refresh fills in the
            // vein values right away.
            this.SetResCount(num);
            this.RefreshDynamicProperties();
        }
    }

    /// <summary>
    /// Re-reads vein data and rewrites the values of refId rows without changing the list. It runs
    /// right after each rebuild and every 30 frames from _OnUpdate.
    /// </summary>
    public void RefreshDynamicProperties()
    {
        if (veinAmounts == null)
        {
            veinAmounts = new long[64];
        }
        if (veinCounts == null)
        {
            veinCounts = new int[64];
        }
        Array.Clear(this.veinAmounts, 0, this.veinAmounts.Length);
        Array.Clear(this.veinCounts, 0, this.veinCounts.Length);
        bool isInfiniteResource = GameMain.data.gameDesc.isInfiniteResource;
        if (planet != null)
        {
            // When the planet's calculation finished after the last rebuild, the whole list is
            // rebuilt instead, because which vein rows exist depends on that data.
            if (!this.calculated && planet.calculated)
            {
                this.OnPlanetDataSet();
                return;
            }
            this.calculated = planet.calculated;
            // Same observation rule as OnPlanetDataSet, so values follow the rows built there.
            int level = (planet == GameMain.localPlanet) ? 1 : ((planet.star == GameMain.localStar) ? 2 : ((GameMain.mainPlayer.uPosition - planet.uPosition).magnitude < 14400000.0) ? 3 : 4);
            bool flag = GameMain.history.universeObserveLevel >= level;
            if (planet.factory != null && GameMain.history.universeObserveLevel >= 1)
            {
                flag = true;
            }
            if (this.calculated && flag)
            {
                planet.CalcVeinAmounts(ref this.veinAmounts, this.tmp_ids, this.uiGame.veinAmountDisplayFilter);
                planet.CalcVeinCounts(ref this.veinCounts, this.tmp_ids, this.uiGame.veinAmountDisplayFilter);
            }
            foreach (UIResAmountEntry entry in this.entries)
            {
                if (entry.refId > 0)
                {
                    if (flag)
                    {
                        if (entry.refId == 7)
                        {
                            // The oil row shows its amount times the oil speed multiplier. Under
                            // filter 1 it is also scaled by the mining speed scale, and it is
                            // written with 2 decimals in 8 characters.
                            double num = this.veinAmounts[entry.refId] * (double)VeinData.oilSpeedMultiplier;
                            if (this.uiGame.veinAmountDisplayFilter == 1)
                            {
                                num *= GameMain.history.miningSpeedScale;
                            }
                            entry.sb.WritePositiveFloat(0, 8, (float)num, 2, ' ');
                            entry.DisplayStringBuilder();
                        }
                        else
                        {
                            long num2 = this.veinAmounts[entry.refId];
                            int num3 = this.veinCounts[entry.refId];
                            // With infinite resources, the vein count is shown instead of the
                            // amount.
                            if(isInfiniteResource)
                            {
                                entry.sb.WriteCommaULong(0, 16, (ulong)num3, 1, ' ');
                            }
                            else if (num2 < 1000000000L)
                            {
                                // Amounts below 1,000,000,000 are shown with comma separators.
                                // Larger amounts, such as 1,234,567,890, switch to K/M/G notation.
                                entry.sb.WriteCommaULong(0, 16, (ulong)num2, 1, ' ');
                            }
                            else
                            {
                                entry.sb.WriteKMG(15, num2, false);
                            }
                            entry.DisplayStringBuilder();
                        }
                        entry.SetObserved(true);
                    }
                    else
                    {
                        // Unobserved rows show unknown. Rare veins (refId above 7) also get a
                        // replacement label and the unobserved state, while common veins stay
                        // marked as observed.
                        entry.valueString = "未知".Translate();
                        if (entry.refId > 7)
                        {
                            entry.overrideLabel = "未知珍奇信号".Translate();
                        }
                        if (entry.refId > 7)
                        {
                            entry.SetObserved(false);
                        }
                        else
                        {
                            entry.SetObserved(true);
                        }
                    }
                }
            }
            // The tip row shows the needed level only while the planet is unobserved. When it is
            // observed, the tip row is not counted in the panel height.
            if (this.tipEntry != null)
            {
                if (!flag)
                {
                    tipEntry.valueString = "宇宙探索等级".Translate() + level.ToString();
                }
                else
                {
                    tipEntry.valueString = "";
                }
                this.SetResCount(flag ? this.entries.Count - 1 : this.entries.Count);
            }
        }
    }

    /// <summary>
    /// Reuses the most recently pooled row. If the pool is empty, it creates a new row from the
    /// template under the template's parent.
    /// </summary>
    private UIResAmountEntry GetEntry()
    {
        if (this.pool.Count > 0)
        {
            UIResAmountEntry result = this.pool[this.pool.Count - 1];
            this.pool.RemoveAt(this.pool.Count - 1);
            return result;
        }
        return UnityEngine.Object.Instantiate<UIResAmountEntry>(this.entryPrafab, this.entryPrafab.transform.parent);
    }

    /// <summary>
    /// The lists must exist before any planet is assigned, because OnPlanetDataSet iterates entries
    /// and adds to pool.
    /// </summary>
    protected override void _OnCreate()
    {
        this.uiGame = UIRoot.instance.uiGame;
        this.pool = new List<UIResAmountEntry>();
        this.entries = new List<UIResAmountEntry>();
    }

    protected override void _OnDestroy()
    {
        this.pool.Clear();
        this.pool = null;
        this.entries.Clear();
        this.entries = null;
        this.uiGame = null;
    }

    /// <summary>
    /// A panel opened without a planet closes itself at once. Otherwise it starts in the parameter
    /// view with fade at 0.
    /// </summary>
    protected override void _OnOpen()
    {
        if (planet == null)
        {
            this._Close();
            return;
        }
        this.fadeTarget = 0f;
        this.fade = 0f;
        // Shows the current shared filter in the combo before the change listener is attached, so
        // this assignment does not go through OnDisplayFilterChange.
        this.displayCombo.itemIndex = uiGame.veinAmountDisplayFilter;
        this.nameInput.onEndEdit.AddListener(this.OnNameInputEndEdit);
        this.displayCombo.onItemIndexChange.AddListener(this.OnDisplayFilterChange);
        SetToDefaultLayOut();
        this.showDetailInfo = false;
    }
    /// <summary>
    /// Removes all listeners, which pairs with the two added in _OnOpen. Setting planet to null
    /// returns every row to the pool.
    /// </summary>
    protected override void _OnClose()
    {
        this.nameInput.onEndEdit.RemoveAllListeners();
        this.displayCombo.onItemIndexChange.RemoveAllListeners();
        if (this.nameInput.isFocused)
        {
            // Deselects the name field so it does not keep keyboard focus after the panel closes.
            EventSystem.current.SetSelectedGameObject(null);
        }
        this.planet = null;
        this.fadeTarget = 0f;
        this.fade = 0f;
    }

    protected override void _OnUpdate()
    {
        // Only turns the brief view on here. Turning it off happens in OnPointerExit,
        // OnApplicationFocus and _OnOpen.
        if (!this.showDetailInfo)
        {
            this.showDetailInfo = this.detailButton._isPointerEnter;
        }
        DoFade();
        // Values refresh every 30 frames, and only while the parameter view is shown.
        if (Time.frameCount % 30 == 0 && !this.showDetailInfo)
        {
            this.RefreshDynamicProperties();
        }
        // Moves the panel to x 600 on the Z screen and to -20 otherwise. It writes only when the
        // position is more than 0.5 off.
        float num = this.uiGame.inZScreen ? 600 : -20;
        if (Mathf.Abs(this.rectTrans.anchoredPosition.x - num) > 0.5f)
        {
            this.rectTrans.anchoredPosition = new Vector2(num, this.rectTrans.anchoredPosition.y);
        }
        // The starmap uses the image background, and other views use the other background.
        bool flag = UIGame.viewMode == EViewMode.Starmap;
        this.trslBg.gameObject.SetActive(!flag);
        this.imgBg.gameObject.SetActive(flag);
        // The color card uses the filter color whenever a non-zero filter is active.
        this.displayComboColorCard.color = this.uiGame.veinAmountDisplayFilter > 0 ? this.displayComboFilterColor : this.displayComboNormalColor;
        // Applies the size eased by FadeIn or FadeOut, rounded to whole units.
        this.rectTrans.sizeDelta = new Vector2(Mathf.Round(this.toWidth), Mathf.Round(this.toHeight));
    }
    private void DoFade()
    {
        if (this.showDetailInfo)
        {
            this.FadeIn();
        }
        else
        {
            this.FadeOut();
        }
        // Maps fade to layout. At fade 0 the brief sits at -280, the details at 0, and the brief
        // is fully transparent while the details are opaque. At fade 1 the brief is at 0, the
        // details at 290, and the alphas are swapped.
        float x = -280f + (this.fade - 0f) * 280;
        float xDetail = 0 + (this.fade - 0f) * 290;
        float alphaBrief = 0 + (this.fade - 0f) * (1f - 0f);
        float alphaDetail = 1 + (this.fade - 0f) * (0f - 1f);

        this.briefRect.anchoredPosition = new Vector2(Mathf.Round(x), this.briefRect.anchoredPosition.y);
        // The brief area is 60 units shorter than the wanted height.
        this.briefRect.sizeDelta = new Vector2(briefRect.sizeDelta.x, Mathf.Round(this.heightWanted - 60f));
        this.details.anchoredPosition = new Vector2(Mathf.Round(xDetail), this.details.anchoredPosition.y);
        this.briefGroup.alpha = alphaBrief;
        this.detailGroup.alpha = alphaDetail;
    }
    private void FadeIn()
    {
        this.scrollBar.SetActive(true);
        // Takes the larger of the row-based height and the brief content height, capped at 600.
        // For example, originHeight 326 and content 700 give 600.
        this.heightWanted = (float)((int)this.originHeight < this.planetBackContentRect.sizeDelta.y ? this.planetBackContentRect.sizeDelta.y : this.originHeight);
        if (heightWanted >= 600f)
        {
            heightWanted = 600f;
        }
        this.fadeTarget = 1f;

        // Easing 20% per frame from 0 gives 0.2, 0.36, 0.488 and so on, approaching 1 without
        // reaching it.
        this.fade = Mathf.Lerp(this.fade, this.fadeTarget, 0.2f);
        this.toHeight = (float)this.originHeight + (this.fade - 0f) * (this.heightWanted - (float)this.originHeight);
        this.toWidth = defaultWidth + (fade - 0f) * (widthWant - defaultWidth);
    }
    private void FadeOut()
    {
        // Hides the scroll bar and eases fade back toward 0, shrinking the height from
        // heightWanted to originHeight.
        this.scrollBar.SetActive(false);
        this.fadeTarget = 0f;
        this.fade = Mathf.Lerp(this.fade, this.fadeTarget, 0.2f);
        this.toHeight = (float)this.originHeight + (this.fade - 0f) * (this.heightWanted - (float)this.originHeight);
        this.toWidth = defaultWidth + (fade - 0f) * (widthWant - defaultWidth);
    }

    private void SetToDefaultLayOut()
    {
        // Resets the brief to x -250, the details to 0, full detail alpha and the default width.
        // DoFade then takes over from the next update.
        this.briefRect.anchoredPosition = new Vector2(Mathf.Round(-250), this.briefRect.anchoredPosition.y);
        this.details.anchoredPosition = new Vector2(Mathf.Round(0), this.details.anchoredPosition.y);
        this.detailGroup.alpha = 1;
        this.rectTrans.sizeDelta = new Vector2(defaultWidth, this.rectTrans.sizeDelta.y);
    }

    private void OnNameInputEndEdit(string str)
    {
        // A trimmed name that is empty, or equal to the planet's generated name, clears the
        // override. Any other name becomes the override and notifies the scenario, if one exists.
        if (this.planet != null)
        {
            string text = this.nameInput.text;
            text = text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                this.planet.overrideName = "";
            }
            else if (string.Equals(text, this.planet.name))
            {
                this.planet.overrideName = "";
            }
            else
            {
                this.planet.overrideName = text;
                if (GameMain.gameScenario != null)
                {
                    GameMain.gameScenario.NotifyOnPlanetNameChange();
                }
            }
            // Both the planet and the galaxy are notified in every case. The field is then reset
            // to the planet's resulting display name.
            this.planet.NotifyOnDisplayNameChange();
            GameMain.galaxy.NotifyAstroNameChange();
            this.nameInput.text = this.planet.displayName;
        }
    }

    private void OnDisplayFilterChange()
    {
        // A negative combo index falls back to filter 0. Any change rebuilds the whole list,
        // because the filter decides which rows exist.
        if (this.displayCombo.itemIndex >= 0)
        {
            this.uiGame.veinAmountDisplayFilter = this.displayCombo.itemIndex;
        }
        else
        {
            this.uiGame.veinAmountDisplayFilter = 0;
        }
        this.OnPlanetDataSet();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the panel collapses the brief view, even if the pointer entered it through the
        // detail button.
        this.showDetailInfo = false;
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing application focus also collapses the brief view, so it does not stay open after
        // switching away.
        if (!focus)
        {
            this.showDetailInfo = false;
        }
    }
}
