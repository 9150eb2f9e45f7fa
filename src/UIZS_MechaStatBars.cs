/*
 * Updates the mecha's energy, shield and health bars every frame from the Mecha held in data. It
 * also writes an energy readout and a shield-plus-health text, and shows arrows for whether core
 * energy is rising or falling and how fast. The arrow group follows the right end of the energy
 * bar, and a flash tween loops while energy drains below a fifth of capacity. Nothing is updated
 * while there is no main player.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZS_MechaStatBars : ManualBehaviour
{
    [SerializeField]
    public Image energyBar;

    [SerializeField]
    public Image shieldBar;

    [SerializeField]
    public Image hpBar;

    [SerializeField]
    public Image shieldIcon;

    [SerializeField]
    public Text energyText;

    [SerializeField]
    public Text shieldHpText;

    [SerializeField]
    public RectTransform arrowGroup;

    [SerializeField]
    public Image[] arrows;

    [SerializeField]
    public NGPT.Tweener flashTweener;

    [SerializeField]
    public Color leftColor;

    [SerializeField]
    public Color rightColor;

    [SerializeField]
    public Color shieldIconNormalColor;

    [SerializeField]
    public Color shieldIconDiableColor;

    [SerializeField]
    public Sprite leftArrow;

    [SerializeField]
    public Sprite rightArrow;

    /// <summary>
    /// Reused text buffer for the energy readout, created once with ten characters and room for
    /// twelve. WriteKMG rewrites it each update, and leading spaces are trimmed before display.
    /// </summary>
    private System.Text.StringBuilder textBuilderJ;

    protected override void _OnCreate()
    {
        textBuilderJ = new System.Text.StringBuilder("         J", 12);
    }

    protected override void _OnRegEvent()
    {
    }

    protected override void _OnUnregEvent()
    {
    }

    protected override void _OnUpdate()
    {
        if (GameMain.mainPlayer != null)
        {
            Mecha mecha = data as Mecha;
            // With feature key 1100000 present and sandbox tools on, the energy bar shows full and
            // the text shows the capacity instead of the current energy.
            bool infiniteEnergy = GameMain.data.history.HasFeatureKey(1100000) && GameMain.sandboxToolsEnabled;
            // A zero capacity gives an empty bar instead of a division by zero.
            energyBar.fillAmount = ((mecha.coreEnergyCap == 0.0) ? 0f : (infiniteEnergy ? 1f : ((float)(mecha.coreEnergy / mecha.coreEnergyCap))));
            // The arrow group sits at the bar's fill edge on a 600-unit scale, so a half-full bar
            // puts it at x = 300.
            float arrowX = energyBar.fillAmount * 600f;
            shieldBar.fillAmount = ((mecha.energyShieldCapacity == 0L) ? 0f : ((float)((double)mecha.energyShieldEnergy / (double)mecha.energyShieldCapacity)));
            hpBar.fillAmount = (float)mecha.hp / (float)mecha.hpMaxApplied;
            arrowGroup.anchoredPosition = new Vector2(arrowX, 0f);
            // 0.1 is added before truncating to long, so a value lying just under a whole number
            // is not shown one lower.
            long energyValue = (long)(infiniteEnergy ? ((double)mecha.coreEnergyCap + 0.1) : ((double)mecha.coreEnergy + 0.1));
            StringBuilderUtility.WriteKMG(textBuilderJ, 8, energyValue, true);
            energyText.text = textBuilderJ.ToString().TrimStart(System.Array.Empty<char>());
            // Health shows in hundredths, rounded down, but never as 0 while the mecha is alive:
            // hp 50 shows 1.
            int hpValue = mecha.hp / 100;
            if (hpValue < 1 && mecha.hp > 0)
            {
                hpValue = 1;
            }
            // There are three color tiers from integer thirds of max health; with hpMaxApplied
            // 1000 the cut points are 666 and 333. When shield energy is positive, the shield
            // energy divided by its rate and by 100 is shown first, joined to health by a plus
            // between punctuation spaces.
            if (mecha.hp > mecha.hpMaxApplied / 3 * 2)
            {
                shieldHpText.text = ((mecha.energyShieldEnergy <= 0) ? $"<color='#7DFF6FAB'>{hpValue}</color>" : $"<color='#92E4FFAB'>{mecha.energyShieldEnergy / mecha.energyShieldEnergyRate / 100}</color>\u2008+\u2008<color='#7DFF6FAB'>{hpValue}</color>");
            }
            else if (mecha.hp > mecha.hpMaxApplied / 3)
            {
                shieldHpText.text = ((mecha.energyShieldEnergy <= 0) ? $"<color='#FDAB5EAF'>{hpValue}</color>" : $"<color='#92E4FFAB'>{mecha.energyShieldEnergy / mecha.energyShieldEnergyRate / 100}</color>\u2008+\u2008<color='#FDAB5EAF'>{hpValue}</color>");
            }
            else if (hpValue > 0)
            {
                shieldHpText.text = ((mecha.energyShieldEnergy <= 0) ? $"<color='#FF6251B4'>{hpValue}</color>" : $"<color='#92E4FFAB'>{mecha.energyShieldEnergy / mecha.energyShieldEnergyRate / 100}</color>\u2008+\u2008<color='#FF6251B4'>{hpValue}</color>");
            }
            else
            {
                shieldHpText.text = ((mecha.energyShieldEnergy <= 0) ? "0" : $"<color='#92E4FFAB'>{mecha.energyShieldEnergy / mecha.energyShieldEnergyRate / 100}</color>\u2008+\u20080");
            }
            shieldIcon.color = ((!mecha.energyShieldRechargeEnabled) ? shieldIconDiableColor : shieldIconNormalColor);
            shieldIcon.enabled = (mecha.energyShieldCapacity > 0);
            double totalEnergyChange = mecha.totalEnergyChange;
            int arrowCount = 0;
            if (totalEnergyChange < 0.0)
            {
                Image[] array = arrows;
                foreach (Image image in array)
                {
                    image.sprite = leftArrow;
                    image.color = leftColor;
                }
                // The arrow count grows with how fast the net change would empty the full
                // capacity, or, in the branch below, fill it. A result over 18000 gives one arrow,
                // over 4000 gives two, otherwise three; capacity 1000000 draining at 100 gives
                // 10000, so two arrows. With no change at all, every arrow is hidden.
                double drainTime = mecha.coreEnergyCap / (0.0 - totalEnergyChange);
                if (drainTime > 18000.0)
                {
                    arrowCount = 1;
                }
                else if (drainTime > 4000.0)
                {
                    arrowCount = 2;
                }
                else
                {
                    arrowCount = 3;
                }
            }
            else if (totalEnergyChange > 0.0)
            {
                Image[] array = arrows;
                foreach (Image image2 in array)
                {
                    image2.sprite = rightArrow;
                    image2.color = rightColor;
                }
                double fillTime = mecha.coreEnergyCap / totalEnergyChange;
                if (fillTime > 18000.0)
                {
                    arrowCount = 1;
                }
                else if (fillTime > 4000.0)
                {
                    arrowCount = 2;
                }
                else
                {
                    arrowCount = 3;
                }
            }
            for (int j = 0; j < arrows.Length; j++)
            {
                if (j < arrowCount)
                {
                    arrows[j].enabled = true;
                }
                else
                {
                    arrows[j].enabled = false;
                }
            }
            // While energy drains below 20% the flash loops. Otherwise the tween stays enabled but
            // is set to stop when it is back at its beginning.
            if (totalEnergyChange < 0.0 && energyBar.fillAmount < 0.2f)
            {
                flashTweener.enabled = true;
                flashTweener.playMode = NGPT.PlayMode.PlayForever;
            }
            else
            {
                flashTweener.playMode = NGPT.PlayMode.StopWhenBackToBeginning;
            }
            // The arrow group hides near the bar's right end, and the more arrows there are, the
            // earlier it hides: with three arrows it hides from x = 572, about 95% fill.
            arrowGroup.gameObject.SetActive(arrowX < (float)(590 - arrowCount * 6));
        }

    }
}
