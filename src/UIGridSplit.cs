/*
 * Lets the player pick an amount between 1 and maxCount, mainly by moving the mouse sideways, with
 * keyboard shortcuts on top. The real state is the normalized position u in [0, 1]. Each update
 * moves u by the mouse's x movement times a sensitivity, chosen by how far the pointer sits above
 * or below bgRect. It then derives value as u times maxCount, rounded. Shift snaps value to whole
 * stacks, plus and minus step by a stack, and digit keys type an exact amount. Each of these
 * writes value and then rewrites u, so the next mouse move continues from the new amount.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGridSplit : ManualBehaviour
{
    /// <summary>
    /// Starts the slider at the midpoint and clears any half-typed number; maxCount, stackCount and
    /// value are not touched here.
    /// </summary>
    protected override void _OnOpen()
    {
        valueText.text = "";
        sliderImg.fillAmount = 0.5f;
        opened = true;
        this.u = 0.5;
        this.keypadInput = -1;
    }

    /// <summary>
    /// Resets maxCount to 0 and stackCount to 1 so values from this use do not carry into the next
    /// open, and clears the static opened flag set in _OnOpen.
    /// </summary>
    protected override void _OnClose()
    {
        this.maxCount = 0;
        this.value = 0;
        this.stackCount = 1;
        this.u = 0.5;
        valueText.text = "";
        UIGridSplit.opened = false;
        this.tipGroup.SetActive(false);
        this.keypadInput = -1;
    }

    protected override void _OnUpdate()
    {
        // With nothing to split, the slider is emptied and the label shows 0, and the rest of the
        // update is skipped, including all key handling.
        if (this.maxCount <= 0)
        {
            this.value = 0;
            this.sliderImg.fillAmount = 0f;
            this.valueText.text = "0";
        }
        else
        {
            // flag2 is true while the history feature key is not registered. The tip shows only
            // then, and only when maxCount is at least 100 and at least two stacks, e.g. maxCount
            // 250 with stackCount 100.
            bool flag2 = !GameMain.history.HasFeatureKey(1000115);
            bool flag3 = this.maxCount >= this.stackCount * 2 && this.maxCount >= 100;
            this.tipGroup.SetActive(flag2 && flag3);
            // Slash toggles that key unless VFInput.inputing is set. The tip picks up the new
            // state on the next update, because SetActive already ran above.
            if (Input.GetKeyDown(KeyCode.Slash) || Input.GetKeyDown(KeyCode.KeypadDivide))
            {
                bool inputing = VFInput.inputing;
                if (!inputing)
                {
                    flag2 = !flag2;
                    if (flag2)
                    {
                        GameMain.history.UnregFeatureKey(1000115);
                    }
                    else
                    {
                        GameMain.history.RegFeatureKey(1000115);
                    }
                }
            }
            Vector2 vector;
            // vector is the pointer in bgRect's local space; only its vertical distance from the
            // origin is used, to select a sensitivity.
            UIRoot.ScreenPointIntoRect(Input.mousePosition, this.bgRect, out vector);
            double num = 0.05;
            // num2 is a lower bound on the step per unit of mouse movement: 0.05 / (maxCount / 10)
            // times maxCount is always 0.5 items. num3 caps the step at about one fifteenth of the
            // range.
            double num2 = 0.05 / ((double)this.maxCount / 10.0);
            double num3 = 0.06666666666666;
            double num4 = Math.Abs((double)vector.y);
            // Moving the pointer farther from the bar gives finer control: 0.05 of the range per
            // unit under 60, then 0.02, 0.01 and 0.002, and beyond 240 two items per unit whatever
            // maxCount is.
            if (num4 < 60.0)
            {
                num = 0.05;
            }
            else
            {
                if (num4 < 120.0)
                {
                    num = 0.02;
                }
                else
                {
                    if (num4 < 180.0)
                    {
                        num = 0.01;
                    }
                    else
                    {
                        if (num4 < 240.0)
                        {
                            num = 0.002;
                        }
                        else
                        {
                            num = 2.0 / (double)this.maxCount;
                        }
                    }
                }
            }
            // While Shift snaps to stacks, the floor is multiplied by 0.3 times stackCount. With
            // maxCount 1000 and stackCount 100 the floor goes from 0.0005 to 0.015, which is 15
            // items per unit.
            if (VFInput.shift && this.stackCount < this.maxCount && this.u < 1.0)
            {
                num2 *= (double)((float)this.stackCount) * 0.3;
            }
            // The floor is applied before the cap, so when the floor is above num3 the cap wins.
            if (num < num2)
            {
                num = num2;
            }
            if (num > num3)
            {
                num = num3;
            }
            this.u += (double)VFInput.mouseMoveAxis.x * num;
            if (this.u > 1.0)
            {
                this.u = 1.0;
            }
            else
            {
                if (this.u < 0.0)
                {
                    this.u = 0.0;
                }
            }
            // value follows u directly; u 0.437 with maxCount 1000 gives fastround(437.0) = 437.
            this.value = this.fastround(this.u * (double)this.maxCount);
            // stackCount is forced to at least 1 before the divisions by it below.
            if (this.stackCount < 1)
            {
                this.stackCount = 1;
            }
            // Snaps to the nearest whole stack, then clamps into [stackCount, maxCount]: 437 with
            // stackCount 100 becomes fastround(4.37) * 100 = 400. At u = 1 no snap is made, so the
            // exact maxCount stays reachable. Holding Shift also drops any typed number every
            // frame.
            if (VFInput.shift && this.stackCount < this.maxCount && this.u < 1.0)
            {
                this.value = this.fastround((double)this.value / (double)this.stackCount) * this.stackCount;
                if (this.value < this.stackCount)
                {
                    this.value = this.stackCount;
                }
                if (this.value > this.maxCount)
                {
                    this.value = this.maxCount;
                }
                this.keypadInput = -1;
            }
            // Plus first snaps to the nearest stack and then adds one stack, so 437 with
            // stackCount 100 becomes 500, capped at maxCount. When one stack covers the whole
            // count, it steps by a single item instead. u is rewritten so mouse motion continues
            // from the new value.
            if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.Equals))
            {
                if (this.stackCount < this.maxCount)
                {
                    this.value = this.fastround((double)this.value / (double)this.stackCount) * this.stackCount;
                    this.value += this.stackCount;
                    if (this.value < this.stackCount)
                    {
                        this.value = this.stackCount;
                    }
                    if (this.value > this.maxCount)
                    {
                        this.value = this.maxCount;
                    }
                }
                else
                {
                    this.value++;
                }
                this.keypadInput = -1;
                this.u = (double)this.value / (double)this.maxCount;
            }
            // Minus mirrors plus but never goes below one stack: 437 becomes 300, and 150 becomes
            // fastround(1.5) * 100 - 100 = 100.
            if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
            {
                if (this.stackCount < this.maxCount)
                {
                    this.value = this.fastround((double)this.value / (double)this.stackCount) * this.stackCount;
                    this.value -= this.stackCount;
                    if (this.value < this.stackCount)
                    {
                        this.value = this.stackCount;
                    }
                    if (this.value > this.maxCount)
                    {
                        this.value = this.maxCount;
                    }
                }
                else
                {
                    this.value--;
                }
                this.keypadInput = -1;
                this.u = (double)this.value / (double)this.maxCount;
            }
            // In Unity, KeyCode 256 to 265 are the keypad digits and 48 to 57 the top-row digits,
            // so either row types digit i.
            for (int i = 0; i <= 9; i++)
            {
                KeyCode keyCode = (KeyCode)(256 + i);
                KeyCode keyCode2 = (KeyCode)(48 + i);
                if (Input.GetKeyDown(keyCode) || Input.GetKeyDown(keyCode2))
                {
                    // Digits build up while the buffer is live, and once the number would pass
                    // maxCount the buffer restarts at 0. With maxCount 250, typing 3, 0, 0 gives
                    // 3, then 30, then 300, which resets to 0, and value is clamped to 1.
                    if (this.keypadInput == -1)
                    {
                        this.keypadInput = i;
                    }
                    else
                    {
                        if (this.keypadInput <= this.maxCount)
                        {
                            this.keypadInput = this.keypadInput * 10 + i;
                        }
                        else
                        {
                            this.keypadInput = 0;
                        }
                    }
                    if (this.keypadInput > this.maxCount)
                    {
                        this.keypadInput = 0;
                    }
                    // Each accepted digit sets value clamped to [1, maxCount], moves u to match,
                    // and restarts the 2.5 second window that keeps the buffer alive.
                    if (this.keypadInput >= 0)
                    {
                        this.value = this.keypadInput;
                        if (this.value < 1)
                        {
                            this.value = 1;
                        }
                        if (this.value > this.maxCount)
                        {
                            this.value = this.maxCount;
                        }
                        this.u = (double)this.value / (double)this.maxCount;
                        this.keypadCool = 2.5f;
                    }
                }
            }
            // Backspace drops the last typed digit, so 123 becomes 12, then 1, then 0. With no
            // live buffer it starts one at 0, which clamps value to 1.
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                if (this.keypadInput >= 0)
                {
                    this.keypadInput /= 10;
                }
                else
                {
                    this.keypadInput = 0;
                }
                this.value = this.keypadInput;
                if (this.value < 1)
                {
                    this.value = 1;
                }
                if (this.value > this.maxCount)
                {
                    this.value = this.maxCount;
                }
                this.u = (double)this.value / (double)this.maxCount;
                this.keypadCool = 2.5f;
            }
            // After 2.5 seconds without a digit or Backspace the buffer is dropped, so the next
            // digit starts a new number instead of being appended.
            this.keypadCool -= Time.deltaTime;
            if (this.keypadCool < 0f)
            {
                this.keypadInput = -1;
            }
            // The final clamps keep value in [1, maxCount] and u in [0, 1], whichever input path
            // ran this frame.
            if (this.value < 1)
            {
                this.value = 1;
            }
            if (this.value > this.maxCount)
            {
                this.value = this.maxCount;
            }
            if (this.u > 1.0)
            {
                this.u = 1.0;
            }
            else
            {
                if (this.u < 0.0)
                {
                    this.u = 0.0;
                }
            }
            // The fill is drawn from value, not u, so after a Shift snap the bar shows the snapped
            // amount while u keeps the unsnapped position.
            this.sliderImg.fillAmount = (float)this.value / (float)this.maxCount;
            this.valueText.text = this.value.ToString();
        }
    }

    /// <summary>
    /// Rounds half up by adding 0.5 and truncating; this holds for non-negative input, which every
    /// call here passes.
    /// </summary>
    private int fastround(double x)
    {
        return (int)(x + 0.5);
    }

    [SerializeField]
    public Text valueText;

    [SerializeField]
    public RectTransform bgRect;

    [SerializeField]
    public Image sliderImg;

    [SerializeField]
    public GameObject tipGroup;

    public int maxCount = 0;

    public int value = 0;

    /// <summary>
    /// Size used for Shift snapping and for plus and minus steps; raised to 1 each update if lower.
    /// </summary>
    public int stackCount;

    /// <summary>
    /// Normalized slider position in [0, 1], edited by mouse movement; value is derived from it
    /// each update.
    /// </summary>
    private double u = 0.5;

    /// <summary>
    /// Static, so it is shared by all instances; true between _OnOpen and _OnClose.
    /// </summary>
    public static bool opened = false;

    /// <summary>
    /// Number typed so far, or -1 when no typing is in progress.
    /// </summary>
    public int keypadInput = -1;

    /// <summary>
    /// Seconds left before the typed number is discarded.
    /// </summary>
    public float keypadCool;
}
