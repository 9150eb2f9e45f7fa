/*
 * Draws one row of the statistics window for the item or entry held in entryData. Each update
 * refreshes the name, icon and favourite highlights on the production tab, and swaps the labels
 * between totals and per-minute rates when the window's time level changes. It then uploads the
 * detail history to a per-row compute buffer that drives the graph material, and shows a peak
 * value rescaled for the current detail level. Production and consumption texts are divided by a
 * per-level divisor and formatted by magnitude. Favourite buttons toggle bits of a mask stored in
 * the window's production statistics.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIProductEntry : ManualBehaviour
{
    public UIProductEntryData entryData;

    [SerializeField]
    public Image itemIcon;
    [SerializeField]
    public UIButton favoriteBtn1;
    [SerializeField]
    public UIButton favoriteBtn2;
    [SerializeField]
    public UIButton favoriteBtn3;

    [SerializeField]
    public Text itemName;
    [SerializeField]
    public Text productLabel;
    [SerializeField]
    public Text consumeLabel;
    [SerializeField]
    public Text productText;
    [SerializeField]
    public Text consumeText;
    [SerializeField]
    public Text productUnitLabel;
    [SerializeField]
    public Text consumeUnitLabel;
    [SerializeField]
    public Text accumulatedText;
    [SerializeField]
    public Text peakText;
    public UnityEngine.UI.RawImage statGraph;

    [SerializeField]
    public Color zeroColor;
    [SerializeField]
    public Color productColor;
    [SerializeField]
    public Color consumeColor;

    [SerializeField]
    public RectTransform rectTransform;
    [SerializeField]
    public UIStatisticsWindow productionStatWindow;

    public int index;

    /// <summary>
    /// Divisors indexed by time level, refilled on every ShowInText call according to the active
    /// tab.
    /// </summary>
    private double[] lvDivisors;

    private StringBuilder sb1;
    private StringBuilder sb2;

    private ComputeBuffer productBuffer;
    private Material material;
    private int lastTimeLevel;

    private const double LEVEL_1_DIVISOR = 1d;
    private const double LEVEL_2_DIVISOR = 10d;
    private const double LEVEL_3_DIVISOR = 60d;
    private const double LEVEL_4_DIVISOR = 600d;
    private const double LEVEL_5_DIVISOR = 6000d;


    protected override void _OnCreate()
    {
        this.lvDivisors = new double[5];

        this.sb1 = new StringBuilder("         ", 12);
        this.sb2 = new StringBuilder("         ", 12);

        int bufferLength = 10 * 60 * 2;
        // detail holds 1200 longs, which is 9600 bytes. The buffer is declared as 2400 elements of
        // 4 bytes, which is the same size, so the whole long array fits.
        this.productBuffer = new ComputeBuffer(bufferLength * 2, 4, ComputeBufferType.Default);
        // The material is cloned so that setting _Buffer1 and _MaxCount1 on one row does not
        // change the graphs of the other rows.
        this.statGraph.material = UnityEngine.Object.Instantiate(this.statGraph.material);

        if (this.index >= 0)
        {
            // Rows stack downward by their own height: row 3 sits at -3 times the height. A
            // negative index skips positioning and favourite wiring.
            this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, -this.index * this.rectTransform.rect.height);
        }
    }

    protected override void _OnDestroy()
    {
        if (this.productBuffer != null)
        {
            this.productBuffer.Release();
            this.productBuffer = null;
        }
    }

    protected override bool _OnInit()
    {
        if (this.index >= 0)
        {
            // Each button passes its own value to the shared handler, which uses it as the bit to
            // toggle.
            this.favoriteBtn1.onClick += OnFavoriteButtonClick;
            this.favoriteBtn2.onClick += OnFavoriteButtonClick;
            this.favoriteBtn3.onClick += OnFavoriteButtonClick;
        }
        return true;
    }

    protected override void _OnFree()
    {
        if (this.index >= 0)
        {
            this.favoriteBtn1.onClick -= OnFavoriteButtonClick;
            this.favoriteBtn2.onClick -= OnFavoriteButtonClick;
            this.favoriteBtn3.onClick -= OnFavoriteButtonClick;
        }
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        bool flag = this.productionStatWindow.isProductionTab;
        bool flag2 = this.productionStatWindow.isDysonTab;
        bool countTab = flag || flag2;

        // 生产统计
        if (countTab)
        {
            // 物品收藏状态
            if (flag)
            {
                this.FavoriteButtonHighlighted();

                ItemProto itemProto = LDB.items.Select(this.entryData.itemId);
                if (itemProto == null)
                {
                    return;
                }
                this.itemName.text = itemProto.name;
                this.itemIcon.sprite = itemProto.iconSprite;
            }
            // Labels are rebuilt only when the time level differs from the cached one. Level 5
            // shows totals with no unit, and the other levels show rates per minute.
            if (this.lastTimeLevel != this.productionStatWindow.timeLevel)
            {
                if (this.productionStatWindow.timeLevel == 5)
                {
                    this.productLabel.text = Localization.Translate("生产总量");
                    this.consumeLabel.text = Localization.Translate("消耗总量");
                    this.productUnitLabel.text = "";
                    this.consumeUnitLabel.text = "";
                }
                else
                {
                    this.productLabel.text = Localization.Translate("生产速率");
                    this.consumeLabel.text = Localization.Translate("消耗速率");
                    this.productUnitLabel.text = "/min";
                    this.consumeUnitLabel.text = "/min";
                }
                this.lastTimeLevel = this.productionStatWindow.timeLevel;
            }
        }

        long[] detail = this.entryData.detail;
        // The raw peak is sent to the shader before rescaling, so the graph is normalised by the
        // stored maximum and not by the displayed one.
        float peak = this.ComputePeak(detail);
        if (this.material == null)
        {
            this.material = this.statGraph.GetModifiedMaterial(this.statGraph.material);
        }
        this.productBuffer.SetData(detail);
        this.material.SetFloat("_MaxCount1", peak);
        this.material.SetBuffer("_Buffer1", this.productBuffer);

        // The displayed peak is scaled by the detail level. The counting tabs use 600, 60, 10, 1
        // and 0.1, and the other tabs use 10, 1, 1/6, 1/60 and 1/600, which is always a factor of
        // 60 less. For example, a raw peak of 5 at level 2 shows 50 on a counting tab.
        int detailLv = this.productionStatWindow.detailLv;
        if (detailLv == 0)
        {
            peak = countTab ? peak * 600f : peak * 10f;
        }
        else if (detailLv == 1)
        {
            peak = countTab ? peak * 60f : peak;
        }
        else if (detailLv == 2)
        {
            peak = countTab ? peak * 10f : peak / 6f;
        }
        else if (detailLv == 3)
        {
            peak = countTab ? peak : peak / 60f;
        }
        else if (detailLv == 4)
        {
            peak = countTab ? peak * 0.1f : peak / 600f;
        }
        StringBuilderUtility.WriteKMG(sb2, 8, (long)peak, true);
        peakText.text = sb2.ToString();

        this.ShowInText(this.productionStatWindow.timeLevel);
    }

    public long ComputePeak(long[] detail)
    {
        long peak = 0;
        int size = this.entryData.detail.Length;
        
        // The scan starts from 0, so an all-zero or all-negative history reports a peak of 0.
        for (int i = size; i-- > 0; )
        {
            long val = detail[i];
            if (val > peak)
            {
                peak = val;
            }
        }
        return peak;
    }

    public void ShowInText(int level)
    {
        double production = this.entryData.production;
        double consumption = this.entryData.consumption;
        if (production < 0) production = -production;
        if (consumption < 0) consumption = -consumption;
        // Rates are scaled only below level 5 and outside the power tab. The research tab divides
        // 60 times more. For example, a production of 1200 at level 2 on the production tab
        // becomes 20 and is shown as "20.00".
        if (level != 5 && !this.productionStatWindow.isPowerTab)
        {
            if (this.productionStatWindow.isProductionTab || this.productionStatWindow.isDysonTab)
            {
                this.lvDivisors[0] = LEVEL_1_DIVISOR;
                this.lvDivisors[1] = LEVEL_2_DIVISOR;
                this.lvDivisors[2] = LEVEL_3_DIVISOR;
                this.lvDivisors[3] = LEVEL_4_DIVISOR;
                this.lvDivisors[4] = LEVEL_5_DIVISOR;
            }
            else if (this.productionStatWindow.isResearchTab)
            {
                int scale = 60;
                this.lvDivisors[0] = LEVEL_1_DIVISOR * scale;
                this.lvDivisors[1] = LEVEL_2_DIVISOR * scale;
                this.lvDivisors[2] = LEVEL_3_DIVISOR * scale;
                this.lvDivisors[3] = LEVEL_4_DIVISOR * scale;
                this.lvDivisors[4] = LEVEL_5_DIVISOR * scale;
            }

            production /= this.lvDivisors[level];
            consumption /= this.lvDivisors[level];
        }
        this.productText.text = this.ToLevelString(production, level);
        this.consumeText.text = this.ToLevelString(consumption, level);
        // Colours follow the raw signed values, so a negative value that is displayed as a
        // magnitude still uses zeroColor.
        this.productText.color = this.entryData.production > 0 ? this.productColor : this.zeroColor;
        this.consumeText.color = this.entryData.consumption > 0 ? this.consumeColor : this.zeroColor;
        if (this.productionStatWindow.isPowerTab)
        {
            // The accumulated amount is shown as a magnitude, and a plain "0" is used when there
            // is nothing to format.
            long accumalated = this.entryData.accumulated;
            if (accumalated < 0)
            {
                accumalated = -accumalated;
            }
            StringBuilderUtility.WriteKMG(sb1, 8, accumalated, true);
            this.accumulatedText.text = accumalated > 0 ? sb1.ToString() : accumalated.ToString();
            this.accumulatedText.color = accumalated > 0 ? this.productColor : this.zeroColor;
        }

    }

    public string ToLevelString(double value, int level)
    {
        // Levels 0 and 5, and values of 10000 or more, are truncated to an integer and
        // KMG-formatted, and a non-positive result is printed plainly. Otherwise 1000 to 9999
        // shows no decimals, 100 to 999 shows one, and smaller positive values show two, or one at
        // level 1.
        if (value >= 10000 || level == 5 || level == 0)
        {
            long longValue = (long)value;
            StringBuilderUtility.WriteKMG(sb1, 8, longValue, true);
            return longValue <= 0 ? longValue.ToString() : sb1.ToString();
        }
        else if (value >= 1000) return value.ToString("F0");
        else if (value >= 100 && level != 1) return value.ToString("F1");
        else if (value > 0)
        {
            if (level == 1) return value.ToString("F1");
            return value.ToString("F2");
        }
        return value.ToString();
    }

    public void OnFavoriteButtonClick(int _data)
    {
        int favoriteMask = this.entryData.favoriteMask;

        // A set bit is cleared and a clear bit is set. The new mask is then written to favoriteIds
        // for this item.
        if ((favoriteMask & _data) > 0)
        {
            favoriteMask = favoriteMask & ~_data;
        }
        else
        {
            favoriteMask |= _data;
        }

        this.productionStatWindow.productionStat.favoriteIds[this.entryData.itemId] = favoriteMask;

    }

    public void FavoriteButtonHighlighted()
    {
        int mask = this.entryData.favoriteMask;
        // Bits 1, 2 and 4 map to the three favourite buttons in order.
        this.favoriteBtn1.highlighted = (mask & 1) > 0;
        this.favoriteBtn2.highlighted = (mask & 2) > 0;
        this.favoriteBtn3.highlighted = (mask & 4) > 0;
    }

    public void SetTrans()
    {
        // Places the row again from its index, for use after the index changes.
        this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, -this.index * this.rectTransform.rect.height);
    }
}
