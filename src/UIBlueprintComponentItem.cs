/*
 * One slot in a grid of item icons with counts, eight per row on a 46-pixel pitch. Its grid index
 * lives only in the RectTransform's anchored position. SetDisplay places the slot, redraws icon,
 * count and tooltip data when the item, count or enough flag differ, and returns the height its
 * row needs. A right-click asks the inspector to remove the item.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UIBlueprintComponentItem : ManualBehaviour
{
    public int itemId;
    public int itemCount;
    public bool enough;
    public int position
    {
        // The getter inverts the setter: column is x/46 and row is -y/46. kMargin is 0, so the
        // margin terms vanish. For example, index 10 is set to (92, -46), and reading it back
        // gives 2 + 1*8 = 10.
        get { return Mathf.RoundToInt((this.rectTrans.anchoredPosition.x - kMargin) / kWidth) + Mathf.RoundToInt((-this.rectTrans.anchoredPosition.y - kMargin) / kHeight) * kColCount; }
        set { this.rectTrans.anchoredPosition = new Vector2(value % kColCount * kWidth, -(value / kColCount * kHeight)); }
    }
    private const int kMargin = 0;
    private const int kWidth = 46;
    private const int kHeight = 46;
    private const int kColCount = 8;

    [SerializeField] public UIBlueprintInspector inspector;
    [SerializeField] public RectTransform rectTrans;
    [SerializeField] public UIButton button;
    [SerializeField] public Image iconImage;
    [SerializeField] public Text countText;

    #region MonoBehaviour Methods
    protected override void _OnCreate() { }
    protected override void _OnDestroy() { }
    protected override bool _OnInit() { return true; }
    protected override void _OnFree()
    {
        this.itemId = 0;
        this.itemCount = 0;
        this.enough = false;
        // button
        this.button.tips.itemId = 0;
        this.button.tips.itemInc = 0;
        this.button.tips.itemCount = 0;
        this.button.tips.type = UIButton.ItemTipType.Other;
        this.button.data = 0;
        this.iconImage.sprite = null;
        this.iconImage.color = Color.clear;
        this.countText.text = "";
    }
    protected override void _OnRegEvent()
    {
        this.button.onRightClick += this.OnRightClick;
    }
    protected override void _OnUnregEvent()
    {
        this.button.onRightClick -= this.OnRightClick;
    }
    protected override void _OnOpen() { }
    /// <summary>
    /// The ids are zeroed but the sprite and text are left alone. The next SetDisplay with a
    /// non-zero id or count then sees a change and redraws.
    /// </summary>
    protected override void _OnClose()
    {
        this.button.tips.itemId = 0;
        this.button.tips.itemInc = 0;
        this.button.tips.itemCount = 0;
        this.button.tips.type = UIButton.ItemTipType.Other;
        this.button.data = 0;

        this.itemId = 0;
        this.itemCount = 0;
        this.enough = false;
    }
    protected override void _OnUpdate() { }
    #endregion

    /// <summary>
    /// Unchanged content skips the sprite lookup and recolouring. The return value is the bottom of
    /// this slot's row; for example, index 10 gives (10/8+1)*46 = 92.
    /// </summary>
    public int SetDisplay(int _index, int _itemId, int _itemCount, bool _enough)
    {
        this.position = _index;
        // 内容有变化进行一次实例化调用
        if (this.itemId != _itemId || this.itemCount != _itemCount || this.enough != _enough)
        {
            this.itemId = _itemId;
            this.itemCount = _itemCount;
            this.enough = _enough;
            // A blue tint when the amount is enough and a red tint when it is short.
            // SetEnoughDisplay uses the same pair.
            this.countText.color = _enough ? new Color(0.382f, 0.8455f, 1f, 0.8f) : new Color(1f, 0.4163f, 0.3686f, 0.8f);
            // setup itembutton data
            this.button.tips.itemId = this.itemId;
            this.button.tips.itemInc = 0;
            this.button.tips.itemCount = _itemCount;
            this.button.tips.type = UIButton.ItemTipType.Other;
            this.button.data = this.itemId;
            // 设置内部精灵和数字
            ItemProto itemProto = LDB.items.Select(_itemId);
            // An unknown item id clears the sprite and makes the icon fully transparent.
            if (itemProto != null)
            {
                this.iconImage.sprite = itemProto.iconSprite;
                this.iconImage.color = Color.white;
            }
            else
            {
                this.iconImage.sprite = null;
                this.iconImage.color = Color.clear;
            }
            this.countText.text = _itemCount.ToString();
        }
        return ((_index / kColCount) + 1) * kHeight;
    }
    /// <summary>
    /// Recolours only. It still stores the flag, so the next SetDisplay compares against the new
    /// value.
    /// </summary>
    public void SetEnoughDisplay(bool _enough)
    {
        this.enough = _enough;
        this.countText.color = _enough ? new Color(0.382f, 0.8455f, 1f, 0.8f) : new Color(1f, 0.4163f, 0.3686f, 0.8f);
    }
    #region Events
    private void OnRightClick(int obj)
    {
        VFAudio.Create("ui-click-0", null, Vector3.zero, true);
        // SetDisplay stores the item id in button.data, and the int from the right-click event is
        // forwarded unchanged.
        this.inspector.OnItemRemove(obj);
    }
    #endregion
}
