/*
 * The same icon-and-count widget with an attached UIIncArrow. Set sends incLevel to the arrow, and
 * SetVeinIcon resets the arrow to level 0. Every setter skips any part left unassigned, and
 * position and visibility work by moving rectTrans and switching game objects on or off.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIIconCountInc : MonoBehaviour
{
    /// <summary>
    /// Writes only on change, so repeated identical positions leave the RectTransform untouched.
    /// </summary>
    public Vector2 position
    {
        get
        {
            return this.rectTrans.anchoredPosition;
        }
        set
        {
            bool flag = value != this.rectTrans.anchoredPosition;
            if (flag)
            {
                this.rectTrans.anchoredPosition = value;
            }
        }
    }

    public float x
    {
        get
        {
            return this.rectTrans.anchoredPosition.x;
        }
        set
        {
            this.rectTrans.anchoredPosition = new Vector2(value, this.rectTrans.anchoredPosition.y);
        }
    }

    public float y
    {
        get
        {
            return this.rectTrans.anchoredPosition.y;
        }
        set
        {
            this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, value);
        }
    }

    /// <summary>
    /// A missing sprite shows as white at 0.2 alpha. omitCount blanks the text, and KMG text reuses
    /// one StringBuilder created on first use.
    /// </summary>
    public void Set(int iconId, int count, int incLevel, bool KMG = true, bool omitCount = false)
    {
        bool flag = this.iconImage != null;
        if (flag)
        {
            this.iconImage.sprite = LDB.signals.IconSprite(iconId);
            this.iconImage.color = ((this.iconImage.sprite == null) ? new Color(1f, 1f, 1f, 0.2f) : Color.white);
        }
        bool flag2 = this.countText != null;
        if (flag2)
        {
            bool flag3 = omitCount;
            if (flag3)
            {
                this.countText.text = "";
            }
            else
            {
                bool flag4 = KMG;
                if (flag4)
                {
                    bool flag5 = this.sb == null;
                    if (flag5)
                    {
                        this.sb = new StringBuilder("         ");
                    }
                    StringBuilderUtility.WriteKMG(this.sb, 8, count, false);
                    this.countText.text = this.sb.ToString();
                }
                else
                {
                    this.countText.text = count.ToString();
                }
            }
        }
        // The arrow is updated even when omitCount blanks the text, so the inc level can show
        // without a count.
        if (this.incArrow != null)
        {
            this.incArrow.incLevel = incLevel;
        }
    }

    /// <summary>
    /// Counts of 1 or less leave the text empty, and a missing prototype dims the empty icon.
    /// </summary>
    public void SetVeinIcon(int veinType, int count)
    {
        bool flag = this.iconImage != null;
        if (flag)
        {
            VeinProto veinProto = LDB.veins.Select(veinType);
            bool flag2 = veinProto != null;
            if (flag2)
            {
                this.iconImage.sprite = veinProto.iconSprite;
            }
            else
            {
                this.iconImage.sprite = null;
            }
            this.iconImage.color = ((this.iconImage.sprite == null) ? new Color(1f, 1f, 1f, 0.2f) : Color.white);
        }
        bool flag3 = this.countText != null;
        if (flag3)
        {
            bool flag4 = count <= 1;
            if (flag4)
            {
                this.countText.text = "";
            }
            else
            {
                this.countText.text = count.ToString();
            }
        }
        // Level 0 maps to the first sprite in UIIncArrow, and the image is hidden if that sprite
        // is null.
        bool flag5 = this.incArrow != null;
        if (flag5)
        {
            this.incArrow.incLevel = 0;
        }
    }

    public bool visible
    {
        get
        {
            return base.gameObject.activeSelf;
        }
        set
        {
            base.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Reads false when bg is unassigned and ignores writes then.
    /// </summary>
    public bool bgVisible
    {
        get
        {
            return !(this.bg == null) && this.bg.gameObject.activeSelf;
        }
        set
        {
            bool flag = this.bg != null;
            if (flag)
            {
                this.bg.gameObject.SetActive(value);
            }
        }
    }

    public bool fgVisible
    {
        get
        {
            return !(this.fg == null) && this.fg.gameObject.activeSelf;
        }
        set
        {
            bool flag = this.fg != null;
            if (flag)
            {
                this.fg.gameObject.SetActive(value);
            }
        }
    }

    public RectTransform rectTrans;

    public Image iconImage;

    public Text countText;

    public UIIncArrow incArrow;

    public Image bg;

    public Image fg;

    /// <summary>
    /// Builder for KMG text, created on first use and reused after that.
    /// </summary>
    private StringBuilder sb;
}
