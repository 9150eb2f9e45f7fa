/*
 * Breaks down one Dyson sphere's power as four text readouts and a ring chart, refreshed on every
 * update. All values come from the sphere's per-tick counters multiplied by 60. The readouts are
 * demand, swarm output, layer output, and the negated gap between original and actual generation.
 * The rings show demand, swarm and layer arcs as fractions of original generation, plus an arc for
 * the 1 − energyDFHivesDebuffCoef fraction, with a logo placed at that arc's midpoint. ResetUI
 * zeroes every text, fill and rotation, and is used when there is no sphere.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDEPowerDesc : ManualBehaviour
{
    protected override void _OnCreate()
    {
        // A single builder is reused by all four readouts, each written 8 wide.
        this.sb = new StringBuilder("         W", 12);
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        this.dysonSphere = (this.data as DysonSphere);
        if (this.dysonSphere == null)
        {
            return false;
        }
        // Resets first so nothing from a previous sphere stays visible before the first update.
        this.ResetUI();
        this.UpdateUI();
        return true;
    }

    protected override void _OnFree()
    {
        this.dysonSphere = null;
        this.ResetUI();
    }

    protected override void _OnClose()
    {
        base._Free();
    }

    public void ResetUI()
    {
        this.supplyRatioText.text = "0 %";
        this.valueText1.text = "0 W";
        this.valueText2.text = "0 W";
        this.valueText3.text = "0 W";
        this.valueText4.text = "0 W";
        this.consCircle.fillAmount = 0f;
        this.layerCircle.fillAmount = 0f;
        this.swarmCircle.fillAmount = 0f;
        this.dfCircle.fillAmount = 0f;
        this.layerCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        this.swarmCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        this.dfCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
    }

    protected override void _OnUpdate()
    {
        this.UpdateUI();
    }

    public void UpdateUI()
    {
        // With no sphere, the panel shows the reset state.
        if (this.dysonSphere == null)
        {
            this.ResetUI();
            return;
        }
        long num = this.dysonSphere.energyGenCurrentTick * 60L;
        long num2 = this.dysonSphere.energyReqCurrentTick * 60L;
        long num3 = this.dysonSphere.energyGenCurrentTick_Swarm * 60L;
        long num4 = this.dysonSphere.energyGenCurrentTick_Layers * 60L;
        long num5 = this.dysonSphere.energyGenOriginalCurrentTick * 60L;
        // The gap is original minus actual generation and is shown negated. For example, original
        // 100 and actual 80 give a gap of 20, displayed as −20. The hive label and logo are shown
        // only when the gap is positive.
        long num6 = num5 - num;
        StringBuilderUtility.WriteKMG(this.sb, 8, num2, true);
        this.valueText1.text = this.sb.ToString();
        StringBuilderUtility.WriteKMG(this.sb, 8, num3, true);
        this.valueText2.text = this.sb.ToString();
        StringBuilderUtility.WriteKMG(this.sb, 8, num4, true);
        this.valueText3.text = this.sb.ToString();
        StringBuilderUtility.WriteKMG(this.sb, 8, -num6, true);
        this.valueText4.text = this.sb.ToString();
        this.dfLableGO.SetActive(num6 > 0L);
        // num7 is demand over original generation, num8 is swarm output over original, and num9 is
        // the inverse of num7. Adding 0.01 keeps the divisors from being zero.
        float num7 = (float)((double)num2 / ((double)num5 + 0.01));
        float num8 = (float)((double)num3 / ((double)num5 + 0.01));
        float num9 = 1f / num7;
        float num10 = 1f - (float)this.dysonSphere.energyDFHivesDebuffCoef;
        // Leaves a 2-degree gap between the swarm and layer arcs, but only when the swarm produces
        // something.
        float num11 = (num3 > 0L) ? 2f : 0f;
        this.dfLogoImg.gameObject.SetActive(num6 > 0L);
        // This is (generation + 0.01) / demand, capped at 1. Generation 80 and demand 100 give
        // "80.0 %". Zero demand gives infinity, which the cap turns into 100 %.
        float num12 = Mathf.Min(1f, 1f / (float)((double)num2 / ((double)num + 0.01)));
        // Values at or near 1 show as "100 %" with no decimal.
        if (num12 > 0.9999999f)
        {
            this.supplyRatioText.text = "100 %";
        }
        else
        {
            this.supplyRatioText.text = (num12 * 100f).ToString("0.0") + " %";
        }
        // Demand fits within original generation, so arcs are sized directly by their share. For
        // example, num8 = 0.25 with the 2-degree gap gives a layer fill of 1 − 0.25 − 2/360 ≈
        // 0.744, rotated −92° to start after the swarm arc. With zero generation and no excess
        // demand, neither branch runs and the circles keep their earlier fills.
        if (num7 <= 1f && num > 0L)
        {
            this.consCircle.fillAmount = num7;
            this.swarmCircle.fillAmount = num8;
            this.layerCircle.fillAmount = 1f - num8 - num11 / 360f;
            this.layerCircle.transform.eulerAngles = new Vector3(0f, 0f, -360f * num8 - num11);
            this.dfCircle.fillAmount = num10;
            this.dfCircle.transform.eulerAngles = new Vector3(180f, 0f, 180f);
            // The logo angle is half the hive arc's span (360 × num10). It is then clamped out of
            // fixed bands: below 40 becomes 40, 140–180 becomes 140, 180–220 becomes 220, and
            // above 320 becomes 320. For example, num10 = 0.9 gives 162, which becomes 140.
            float d = 180f * num10;
            if (d < 40f)
            {
                d = 40f;
            }
            else if (d > 140f && d < 180f)
            {
                d = 140f;
            }
            else if (d > 180f && d < 220f)
            {
                d = 220f;
            }
            else if (d > 320f)
            {
                d = 320f;
            }
            // Rotates (0, 70) by the angle to place the logo on a radius-70 circle. The position
            // is then cut to whole units by an int cast, which truncates toward zero.
            this.dfLogoImg.anchoredPosition = Quaternion.Euler(new Vector3(0f, 0f, d)) * new Vector2(0f, 70f);
            this.dfLogoImg.anchoredPosition = new Vector2((float)((int)this.dfLogoImg.anchoredPosition.x), (float)((int)this.dfLogoImg.anchoredPosition.y));
            return;
        }
        // Demand exceeds original generation, so the consumption ring is full and every arc is
        // scaled by num9. For example, demand 200, original 100 and a swarm share of 0.4 give a
        // swarm fill of about 0.2.
        if (num7 > 1f)
        {
            this.consCircle.fillAmount = 1f;
            this.swarmCircle.fillAmount = num8 * num9;
            this.layerCircle.fillAmount = num9 - num8 * num9 - num11 / 360f;
            this.layerCircle.transform.eulerAngles = new Vector3(0f, 0f, -360f * (num8 * num9) - num11);
            this.dfCircle.fillAmount = num10 * num9;
            // d2 is the unused span in degrees. The hive arc is turned back by that amount, and
            // the logo goes at the arc's midpoint, half of its 360 × num10 × num9 span past that
            // point.
            float d2 = 360f * (1f - num9);
            this.dfCircle.transform.eulerAngles = new Vector3(180f, 0f, 180f - d2);
            d2 += num10 * num9 * 180f;
            if (d2 < 40f)
            {
                d2 = 40f;
            }
            else if (d2 > 140f && d2 < 180f)
            {
                d2 = 140f;
            }
            else if (d2 > 180f && d2 < 220f)
            {
                d2 = 220f;
            }
            else if (d2 > 320f)
            {
                d2 = 320f;
            }
            this.dfLogoImg.anchoredPosition = Quaternion.Euler(new Vector3(0f, 0f, d2)) * new Vector2(0f, 70f);
            this.dfLogoImg.anchoredPosition = new Vector2((float)((int)this.dfLogoImg.anchoredPosition.x), (float)((int)this.dfLogoImg.anchoredPosition.y));
        }
    }

    [SerializeField]
    public Text supplyRatioText;

    [SerializeField]
    public Text valueText1;

    [SerializeField]
    public Text valueText2;

    [SerializeField]
    public Text valueText3;

    [SerializeField]
    public Text valueText4;

    [SerializeField]
    public Image consCircle;

    [SerializeField]
    public Image layerCircle;

    [SerializeField]
    public Image swarmCircle;

    [SerializeField]
    public Image dfCircle;

    [SerializeField]
    public GameObject dfLableGO;

    [SerializeField]
    public RectTransform dfLogoImg;

    private StringBuilder sb;

    private DysonSphere dysonSphere;
}
