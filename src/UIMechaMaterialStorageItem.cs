/*
 * One cell of a material storage grid. It shows an item icon, the stored count and a signed cost,
 * with a background color for the selected, non-empty or empty state. matsGroup owns the
 * selection, and a click reports this cell's item id back to it. SetIndex places the cell,
 * SetStorage fills it, and UpdateUI recolors the background.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaMaterialStorageItem : MonoBehaviour
{
    [SerializeField]
    public UIMechaMatsGroup matsGroup;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public Image bgImage;

    [SerializeField]
    public Image iconImage;

    [SerializeField]
    public Text countText;

    [SerializeField]
    public Text costText;

    [SerializeField]
    public Color positiveColor;

    [SerializeField]
    public Color negativeColor;

    [SerializeField]
    public Color whiteColor;

    [SerializeField]
    public Color redColor;

    [SerializeField]
    public Color bgColor0;

    [SerializeField]
    public Color bgColor1;

    [SerializeField]
    public Color bgColor2;

    private int index;
    private int itemId;
    private int count;
    private int cost;

    public bool selected
    {
        get
        {
            // Item id 0 is never selected, even when selectedItemId is 0.
            return this.itemId == matsGroup.selectedItemId && this.itemId != 0;
        }
    }

    public void SetIndex(int _index)
    {
        this.index = _index;
        // Six cells per row, 60 pixels apart, offset by 2. Index 8 lands in column 2, row 1, which
        // gives position (122, -62).
        this.rectTrans.anchoredPosition = new Vector2((float)(_index % 6 * 60 + 2), (float)(-(_index / 6) * 60 - 2));
    }

    public void SetStorage(int _itemId, int _count, int _cost)
    {
        ItemProto itemProto = LDB.items.Select(_itemId);
        this.iconImage.sprite = (itemProto != null) ? itemProto.iconSprite : null;
        if (_count != 0)
        {
            this.countText.text = _count.ToString();
        }
        else
        {
            this.countText.text = "0";
        }
        // A positive cost is shown with a '+' and a negative one with its own '-'. A zero cost is
        // hidden.
        if (_cost > 0)
        {
            this.costText.text = "+" + _cost.ToString();
            this.costText.color = positiveColor;
        }
        else if (_cost < 0)
        {
            this.costText.text = _cost.ToString();
            this.costText.color = negativeColor;
        }
        else
        {
            this.costText.text = "";
            this.costText.color = Color.clear;
        }
        // The count turns red when count plus cost drops below zero. For example, count 3 with
        // cost -5 gives -2, so the count shows red.
        if ((_cost + _count >= 0))
        {
            this.countText.color = whiteColor;
        }
        else
        {
            this.countText.color = redColor;
        }
        // Icon alpha is 1 with stock, 0.3 at zero or below, and 0 when no item matches.
        this.iconImage.color = new Color(1f, 1f, 1f, (itemProto != null) ? ((_count > 0) ? 1f : 0.3f) : 0f);
        this.itemId = _itemId;
        this.count = _count;
        this.cost = _cost;
    }

    public void UpdateUI()
    {
        // Selection wins over content. A pending cost alone is enough for the non-empty color.
        if (selected)
        {
            bgImage.color = bgColor2;
        }
        else if (count > 0 || cost != 0)
        {
            bgImage.color = bgColor1;
        }
        else
        {
            bgImage.color = bgColor0;
        }
    }

    public void OnButtonClick()
    {
        matsGroup.OnStorageItemClick(itemId);
    }
}
