/*
 * Drives a small icon-and-count widget. Its setters take the icon from signal, item-property or
 * vein data, and write the count as plain, grouped or KMG-formatted text. Every setter checks
 * iconImage and countText for null, so a widget without one of them still updates the other. The
 * position properties move rectTrans and iconRect through anchoredPosition, and the visibility
 * properties switch the widget, bg and fg objects on or off.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIIconCount : MonoBehaviour
{
    /// <summary>
    /// Writes only when the value differs, so setting the same position every frame leaves the
    /// RectTransform untouched.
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

    /// <summary>
    /// Each axis setter rebuilds the vector from the current value of the other axis, so it moves
    /// along one axis only.
    /// </summary>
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

    public float iconX
    {
        get
        {
            return this.iconRect.anchoredPosition.x;
        }
        set
        {
            this.iconRect.anchoredPosition = new Vector2(value, this.iconRect.anchoredPosition.y);
        }
    }

    public float iconY
    {
        get
        {
            return this.iconRect.anchoredPosition.y;
        }
        set
        {
            this.iconRect.anchoredPosition = new Vector2(this.iconRect.anchoredPosition.x, value);
        }
    }

    /// <summary>
    /// A missing sprite shows as white at 0.2 alpha, as an empty slot. omitCount blanks the text.
    /// KMG text is written into one StringBuilder kept by the widget, created on first use as nine
    /// spaces, with 8 passed to WriteKMG.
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
                    if (this.sb == null)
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
    }

    /// <summary>
    /// Uses the item's small or large property icon. An unknown id clears the sprite but, unlike
    /// Set, leaves the color as it was.
    /// </summary>
    public void SetPropertyIcon(int itemId, int count, bool small = true)
    {
        bool flag = this.iconImage != null;
        if (flag)
        {
            ItemProto itemProto = LDB.items.Select(itemId);
            this.iconImage.sprite = ((itemProto == null) ? null : (small ? itemProto.propertyIconSpriteSmall : itemProto.propertyIconSprite));
        }
        bool flag2 = this.countText != null;
        if (flag2)
        {
            this.countText.text = count.ToString();
        }
    }

    /// <summary>
    /// N0 adds the current culture's group separators with no decimals, e.g. 12345 as 12,345 under
    /// an English culture.
    /// </summary>
    public void SetCountTextN0(int count)
    {
        bool flag = this.countText != null;
        if (flag)
        {
            this.countText.text = count.ToString("N0");
        }
    }

    /// <summary>
    /// Same text as the overload above, and it also sets the color, which stays until something
    /// sets it again.
    /// </summary>
    public void SetCountTextN0(int count, Color color)
    {
        bool flag = this.countText != null;
        if (flag)
        {
            this.countText.text = count.ToString("N0");
            this.countText.color = color;
        }
    }

    public void SetCountText(int count)
    {
        bool flag = this.countText != null;
        if (flag)
        {
            this.countText.text = count.ToString();
        }
    }

    /// <summary>
    /// Counts of 1 or less show no text, so only the icon appears. A missing prototype dims the
    /// empty icon the same way Set does.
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
    /// Reads false when bg is unassigned and ignores writes then, so callers need not check it.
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

    public RectTransform iconRect;

    public Image iconImage;

    public Text countText;

    public Image bg;

    public Image fg;

    /// <summary>
    /// Builder for KMG text, kept across calls.
    /// </summary>
    private StringBuilder sb;
}
