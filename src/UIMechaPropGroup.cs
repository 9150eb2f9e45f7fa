/*
 * Foldable panel listing the edited mecha's weight, consumption and durability. _OnOpen starts it
 * fully expanded and fills the text. Each frame _OnUpdate eases the height toward the expanded
 * size or the 34-unit folded size, shows the contents only when nearly fully expanded, and
 * switches between the fold and expand buttons, whose clicks just flip expand.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaPropGroup : ManualBehaviour
{
    // 复合控件引用
    public UIMechaEditor mechaEditor;

    public RectTransform rectTrans;
    [SerializeField] public Button foldButton;
    [SerializeField] public Button expandButton;
    private RectTransform foldButtonTrans;
    private RectTransform expandButtonTrans;
    [SerializeField] public Text valueText;
    [SerializeField] public Text changeText;
    public GameObject foldGroup0;

    // 运行参数

    private int height0 = 110;
    private float _height;
    private float _contentHeight;
    private float _posY;

    public float height
    {
        get => _height;
        set
        {
            _height = value;
            // Rounds the height to the nearest whole unit before applying it, e.g. 52.5 becomes
            // 53.
            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, (int)(_height + .5f));
        }
    }
    public float posY
    {
        get => _posY;
        set
        {
            _posY = value;
            rectTrans.anchoredPosition = new Vector2(0, (int)(_posY + .5f));
        }
    }

    public bool expand = true;
    /// <summary>
    /// True only once the height is within 5 units of height0, i.e. above 105, so contents appear
    /// after the expand animation has almost finished.
    /// </summary>
    public bool fullExpanded => expand && height > (height0 - 5);

    // 虚函数实现

    protected override void _OnCreate()
    {
        _height = rectTrans.sizeDelta.y;

        foldButtonTrans = foldButton.transform as RectTransform;
        expandButtonTrans = expandButton.transform as RectTransform;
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

    protected override void _OnRegEvent()
    {
        foldButton.onClick.AddListener(OnFoldButtonClick);
        expandButton.onClick.AddListener(OnExpandButtonClick);
    }
    protected override void _OnUnregEvent()
    {
        foldButton.onClick.RemoveAllListeners();
        expandButton.onClick.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        expand = true;
        _contentHeight = height0;
        height = _contentHeight;
        UpdateProperty();
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // 计算展开状态的高度
        _contentHeight = height0;

        float k = 0.25f;
        // Each frame covers a quarter of the remaining distance: folding from 110 gives 110 − 0.25
        // × 76 = 91, then 86.25, and so on toward 34.
        height = Mathf.Lerp(height, expand ? _contentHeight : 34, k);

        // 是否完全展开
        if (fullExpanded)
        {
            foldGroup0.gameObject.SetActive(true);
        }
        else
        {
            foldGroup0.gameObject.SetActive(false);
        }

        // 刷新顶部按钮
        UpdateTopButtons();
    }
    protected override void _OnLateUpdate()
    {
    }

    // 功能实现

    public void UpdateProperty()
    {
        // Consumption uses the percent format, which multiplies by 100 (0.125 shows as 12.50 %).
        // Durability is divided by 100 first, so 12345 shows as 123.45 hp.
        valueText.text = string.Format("{0:#,##0.00} kg\r\n{1:0.00 %}\r\n{2:0.00} hp", mechaEditor.diyProperty.weight, mechaEditor.diyProperty.consumption, mechaEditor.diyProperty.durability / 100.0);

        changeText.text = "";
    }

    private void UpdateTopButtons()
    {
        // 完全展开 则显示收缩按钮
        foldButton.gameObject.SetActive(expand && fullExpanded);
        // The expand button appears only once folding has brought the height under 50.
        expandButton.gameObject.SetActive(!expand && height < 50);
    }

    private void OnFoldButtonClick()
    {
        expand = false;
    }
    private void OnExpandButtonClick()
    {
        expand = true;
        // Passes height0, the size the group is growing to, rather than the current animated
        // height.
        mechaEditor.EnsureGroupBottomInViewport(rectTrans, height0, 6);
    }
}
