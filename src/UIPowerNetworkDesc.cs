/*
 * Shows a summary of one power network: generation, demand, served power, battery flow, stored
 * energy, export and the consumer satisfaction ratio, plus ring gauges that split one circle
 * between these quantities. A host window assigns powerNetwork and then calls the update each
 * frame. The update reads the network's counters, formats them into reused StringBuilders, picks
 * labels and colours by sign and threshold, and scales every ring against one shared maximum. A
 * null network blanks the panel and empties the rings.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerNetworkDesc : ManualBehaviour
{
    [SerializeField]
    public Text idText;
    [SerializeField]
    public Text valueText1;
    [SerializeField]
    public Text valueText2;
    [SerializeField]
    public Text valueText3;
    [SerializeField]
    public Text valueText4;
    [SerializeField]
    public Text valueText5;
    [SerializeField]
    public Text valueText6;
    [SerializeField]
    public Text valueTextc;
    [SerializeField]
    public Text labelTextc;
    [SerializeField]
    public Text labelText4;
    [SerializeField]
    public Text labelText6;

    [SerializeField]
    public Image genCircle;
    [SerializeField]
    public Image consCircle;
    [SerializeField]
    public Image outCircle;
    [SerializeField]
    public Image inCircle;
    [SerializeField]
    public Image shieldCircle;
    [SerializeField]
    public Image legend5;

    [SerializeField]
    public Color powerColor0;
    [SerializeField]
    public Color powerColor1;
    [SerializeField]
    public Color powerColor2;

    public PowerNetwork powerNetwork;

    /// <summary>
    /// Six reusable buffers, one per value text, so formatting does not allocate a new builder each
    /// frame.
    /// </summary>
    private StringBuilder sb1;
    private StringBuilder sb2;
    private StringBuilder sb3;
    private StringBuilder sb4;
    private StringBuilder sb5;
    private StringBuilder sb6;

    protected override void _OnCreate()
    {
        // Each buffer starts as padding followed by a unit letter; WriteKMG fills it with a width
        // of 8. Only sb5, used for stored energy, ends in J.
        sb1 = new StringBuilder("         W", 12);
        sb2 = new StringBuilder("         W", 12);
        sb3 = new StringBuilder("         W", 12);
        sb4 = new StringBuilder("         W", 12);
        sb5 = new StringBuilder("         J", 12);
        sb6 = new StringBuilder("         W", 12);
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnOpen()
    {
        // Value boxes are given a width of 140 under the Chinese localization and 160 otherwise.
        if (Localization.isZHCN)
        {
            valueText1.rectTransform.sizeDelta = new Vector2(140f, 20f);
            valueText2.rectTransform.sizeDelta = new Vector2(140f, 20f);
            valueText3.rectTransform.sizeDelta = new Vector2(140f, 20f);
            valueText4.rectTransform.sizeDelta = new Vector2(140f, 20f);
            valueText5.rectTransform.sizeDelta = new Vector2(140f, 20f);
            valueText6.rectTransform.sizeDelta = new Vector2(140f, 20f);
        }
        else
        {
            valueText1.rectTransform.sizeDelta = new Vector2(160f, 20f);
            valueText2.rectTransform.sizeDelta = new Vector2(160f, 20f);
            valueText3.rectTransform.sizeDelta = new Vector2(160f, 20f);
            valueText4.rectTransform.sizeDelta = new Vector2(160f, 20f);
            valueText5.rectTransform.sizeDelta = new Vector2(160f, 20f);
            valueText6.rectTransform.sizeDelta = new Vector2(160f, 20f);
        }
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        PowerNetwork powerNetwork = this.powerNetwork;

        // With no network, the values and rings are reset and the label shows the empty-grid text,
        // so data from a previous network never stays on screen.
        if (powerNetwork == null)
        {
            idText.text = Localization.Translate("电网空");

            valueText1.text = "";
            valueText2.text = "";
            valueText3.text = "";
            valueText4.text = "";
            valueText5.text = "";
            valueTextc.text = "";

            genCircle.fillAmount = 0f;
            outCircle.fillAmount = 0f;
            consCircle.fillAmount = 0f;
            inCircle.fillAmount = 0f;
            outCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
            inCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
            return;
        }

        // Net battery flow is the accumulated plus the exchanged amount. A positive value is
        // reported as charging and a negative one as discharging. Only a positive export counts as
        // shield power.
        long energy = powerNetwork.energyAccumulated + powerNetwork.energyExchanged;
        long shield = powerNetwork.energyExport > 0 ? powerNetwork.energyExport : 0;

        idText.text = Localization.Translate("电网号") + powerNetwork.id.ToString();

        // Per-tick amounts are multiplied by 60 to give the rate shown against the W suffix.
        // Stored energy on sb5 is shown unscaled. Battery flow is shown as a magnitude, and its
        // sign goes to labelText4 instead.
        StringBuilderUtility.WriteKMG(sb1, 8, powerNetwork.energyCapacity * 60, true);
        StringBuilderUtility.WriteKMG(sb2, 8, powerNetwork.energyRequired * 60, true);
        StringBuilderUtility.WriteKMG(sb3, 8, (powerNetwork.energyServed + energy) * 60, true);
        StringBuilderUtility.WriteKMG(sb4, 8, (System.Math.Abs(energy)) *60, true);
        StringBuilderUtility.WriteKMG(sb5, 8, powerNetwork.energyStored, true);
        StringBuilderUtility.WriteKMG(sb6, 8, shield * 60, true);
        valueText1.text = sb1.ToString();
        valueText2.text = sb2.ToString();
        valueText3.text = sb3.ToString();
        valueText4.text = sb4.ToString();
        valueText5.text = sb5.ToString();
        valueText6.text = sb6.ToString();

        labelText4.text = (energy >= 0) ? Localization.Translate("蓄电池充电") : Localization.Translate("蓄电池放电");
        // The export label, its value and its legend appear only while the network exports a
        // positive amount.
        labelText6.gameObject.SetActive(shield > 0);
        valueText6.gameObject.SetActive(shield > 0);
        legend5.gameObject.SetActive(shield > 0);

        // An exact ratio of 1 shows 100 %, except on a network with zero capacity that is not
        // discharging, which shows 0 %. A ratio of at least 0.1 shows one decimal, for example
        // 0.8523 gives "85.2 %". Anything lower uses powerColor2 and the translated off text.
        if (powerNetwork.consumerRatio == 1)
        {
            valueTextc.color = powerColor0;
            labelTextc.color = powerColor0;
            if (powerNetwork.energyCapacity == 0L && energy >= 0)
            {
                valueTextc.text = "0 %";
            }
            else
            {
                valueTextc.text = "100 %";
            }
        }
        else if (powerNetwork.consumerRatio >= 0.1)
        {
            valueTextc.color = powerColor1;
            labelTextc.color = powerColor1;
            valueTextc.text = (powerNetwork.consumerRatio * 100).ToString("0.0") + " %";
        }
        else
        {
            valueTextc.color = powerColor2;
            labelTextc.color = powerColor2;
            valueTextc.text = Localization.Translate("关闭");
        }

        // Each signed flow is split into its positive part and its negated negative part. energy6
        // gathers energy flowing into storage or exchange, and energy7 gathers energy flowing out.
        long energy2 = powerNetwork.energyAccumulated > 0 ? powerNetwork.energyAccumulated : 0;
        long energy3 = powerNetwork.energyAccumulated < 0 ? -powerNetwork.energyAccumulated : 0;
        long energy4 = powerNetwork.energyExchanged > 0 ? powerNetwork.energyExchanged : 0;
        long energy5 = powerNetwork.energyExchanged < 0 ? -powerNetwork.energyExchanged : 0;

        long energy6 = energy2 + energy4;
        long energy7 = energy3 + energy5;

        // Both sides share one scale: supply is capacity plus outflow, and usage is demand plus
        // inflow. For example, capacity 100, demand 60 and accumulated +20 give vmax max(100, 80)
        // = 100, so gen fills 1.0, cons 0.6 and in 0.2. If vmax is zero or less, every ring stays
        // empty.
        long vmax = System.Math.Max(powerNetwork.energyCapacity + energy7, powerNetwork.energyRequired + energy6);

        double num1 = 0d;
        double num2 = 0d;
        double num3 = 0d;
        double num4 = 0d;
        double num5 = 0d;

        if (vmax > 0)
        {
            num1 = (double)powerNetwork.energyCapacity / (double)vmax;
            num2 = (double)energy7 / (double)vmax;
            num3 = (double)powerNetwork.energyRequired / (double)vmax;
            num4 = (double)energy6 / (double)vmax;
            num5 = (double)shield / (double)vmax;
        }

        genCircle.fillAmount = (float)num1;
        outCircle.fillAmount = (float)num2;
        consCircle.fillAmount = (float)num3;
        inCircle.fillAmount = (float)num4;
        shieldCircle.fillAmount = (float)num5;
        // Each stacked arc is rotated by minus 360 degrees times the fraction before it, so it
        // starts where the previous arc ends. In the example, the in arc starts at -216 degrees,
        // after the 0.6 consumption arc, and the shield arc starts after cons plus in, at 0.8.
        outCircle.transform.eulerAngles = new Vector3(0f, 0f, (float)(-360.0 * num1));
        inCircle.transform.eulerAngles = new Vector3(0f, 0f, (float)(-360.0 * num3));
        shieldCircle.transform.eulerAngles = new Vector3(0f, 0f, (float)(-360.0 * (num3 + num4)));
    }
}
