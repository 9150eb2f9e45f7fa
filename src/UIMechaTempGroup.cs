/*
 * Foldable panel with no content logic of its own. _OnOpen starts it fully expanded, and each
 * frame _OnUpdate eases its height toward 150 when expanded or 34 when folded. It shows foldGroup0
 * only near full height and picks which of the fold and expand buttons to show. The button clicks
 * only flip expand; the animation does the rest.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaTempGroup : ManualBehaviour
{
    // 复合控件引用
    public UIMechaEditor mechaEditor;

    public RectTransform rectTrans;
    [SerializeField] public Button foldButton;
    [SerializeField] public Button expandButton;
    private RectTransform foldButtonTrans;
    private RectTransform expandButtonTrans;
    public GameObject foldGroup0;

    // 运行参数

    private int height0 = 150;
    private float _height;
    private float _contentHeight;
    private float _posY;

    public float height
    {
        get => _height;
        set
        {
            _height = value;
            // Height is rounded to a whole unit before being applied, e.g. 120.6 becomes 121.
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
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // 计算展开状态的高度
        _contentHeight = height0;

        float k = 0.25f;
        // A quarter of the remaining distance per frame: folding from 150 gives 150 − 0.25 × 116 =
        // 121, then 99.25, approaching 34.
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

    /// <summary>
    /// 刷新顶部按钮
    /// </summary>
    private void UpdateTopButtons()
    {
        // 完全展开 则显示收缩按钮
        foldButton.gameObject.SetActive(expand && fullExpanded);
        // While folding, no button shows until the height drops below 50; while expanding, none
        // shows until it passes 145.
        expandButton.gameObject.SetActive(!expand && height < 50);
    }

    private void OnFoldButtonClick()
    {
        expand = false;
    }
    private void OnExpandButtonClick()
    {
        expand = true;
    }
}
