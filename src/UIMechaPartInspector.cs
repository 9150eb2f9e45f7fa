/*
 * Shows and edits the colours of one selected mecha part. SetSelectedPartId opens or reopens the
 * panel for a part, and _OnOpen points the shared colour cards at that part's row of partColors.
 * Each frame _OnUpdate fades the panel in and keeps the inheritance checkbox in step with the
 * colours. The part's bit in partCustomMask is shared state: _OnUpdate sets it once any of the
 * part's eight colours departs from the main colours, and the checkbox click flips it. partId must
 * be set before _Open runs, since _OnOpen and RefreshTitle index the models and masks by it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaPartInspector : ManualBehaviour
{
    // 复合控件引用
    public UIMechaEditor mechaEditor;
    public UIMechaPartGroup partGroup;

    public RectTransform rectTrans;
    public CanvasGroup canvasGroup;
    public Text nameText;
    public UIButton inheritCheckBox;
    public Image inheritCheckIcon;
    public UIMechaColorCards colorCards;

    /// <summary>
    /// Index of the shown part, also its bit in partCustomMask and partHideMask; 0 means nothing is
    /// shown, and _OnClose resets it to 0.
    /// </summary>
    private int partId;
    private MechaArmorModel mechaModel;
    /// <summary>
    /// Seconds since the panel opened, driving the fade-in in _OnUpdate.
    /// </summary>
    private float opened_time;

    public void SetSelectedPartId(int _partId)
    {
        // A slot without a part model is handled like no selection, so the panel closes below.
        if (mechaModel.partModels[_partId] == null)
            _partId = 0;

        // Records whether the selection changed before partId is overwritten, so an open panel is
        // reopened only for a different part.
        var inst = _partId != partId;
        partId = _partId;

        if (_partId == 0)
        {
            _Close();
            return;
        }

        if (!active)
        {
            partId = _partId;
            _Open();
        }

        if (active && inst)
        {
            // _Close runs _OnClose, which resets partId to 0, so the id is restored before _Open
            // reads it.
            _Close();
            partId = _partId;
            _Open();
        }
    }

    // 虚函数实现

    protected override void _OnCreate()
    {
        colorCards._Create();
    }
    protected override void _OnDestroy()
    {
        colorCards._Destroy();
    }

    protected override bool _OnInit()
    {
        mechaModel = mechaEditor.mechaArmorModel;
        colorCards._Init(data);
        return true;
    }
    protected override void _OnFree()
    {
        colorCards._Free();
        mechaModel = null;
    }

    protected override void _OnRegEvent()
    {
        inheritCheckBox.onClick += OnInheritCheckBoxClick;
    }
    protected override void _OnUnregEvent()
    {
        inheritCheckBox.onClick -= OnInheritCheckBoxClick;
    }

    protected override void _OnOpen()
    {
        // 设置面板目标参数
        colorCards.colorTarget = mechaEditor.mechaAppearance.partColors;
        colorCards.targetIndex = partId;
        colorCards.usedIndex = mechaModel.partModels[partId].paletteUse;

        // 开启面板
        colorCards._Open();

        // 开始淡入计时
        opened_time = 0f;

        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;

        // 刷新标题
        RefreshTitle();
    }

    protected override void _OnClose()
    {
        partId = 0;

        // 关闭颜色卡牌组的目标参数
        colorCards.colorTarget = null;
        colorCards.targetIndex = 0;
        colorCards.usedIndex = null;

        // 关闭颜色卡牌组
        colorCards._Close();

        // 重置淡入计数
        opened_time = 0f;
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;

        // 退出时关掉调色面板
        UIMechaEditorColorPicker.CloseCurrent();
    }

    protected override void _OnUpdate()
    {
        // 淡入计时
        opened_time += Time.deltaTime;
        // Alpha stays 0 for the first 0.1 s, then rises to 1 by 0.3 s; at 0.2 s it is (0.2 − 0.1)
        // × 5 = 0.5, which is also when input is enabled.
        canvasGroup.alpha = Mathf.Clamp01((opened_time - 0.1f) * 5f);
        canvasGroup.interactable = opened_time > 0.2f;

        // 更新卡牌面板
        colorCards._Update();

        // 更新颜色继承复选框
        var mechaAppearance = mechaEditor.mechaAppearance;

        // 检查零件颜色是否不同于继承颜色
        bool hasDiff = false;
        // Compares the part's eight colours channel by channel with the main colours; one
        // difference is enough to stop.
        for (var i = 0; i < 8; i++)
        {
            if (mechaAppearance.mainColors[i].r != mechaAppearance.partColors[partId, i].r ||
                mechaAppearance.mainColors[i].g != mechaAppearance.partColors[partId, i].g ||
                mechaAppearance.mainColors[i].b != mechaAppearance.partColors[partId, i].b ||
                mechaAppearance.mainColors[i].a != mechaAppearance.partColors[partId, i].a)
            {
                hasDiff = true;
                break;
            }
        }
        // This only sets the custom bit; clearing it is left to the checkbox handler. With partId
        // 3 the bit is 1ul << 3 = 8. The shift uses the low six bits of the count, so part ids
        // must stay below 64 to get distinct bits.
        if (hasDiff)
            mechaAppearance.partCustomMask |= 1ul << partId;

        // The check icon shows while the bit is clear, that is while the part still inherits the
        // main colours.
        inheritCheckIcon.enabled = (mechaAppearance.partCustomMask & (1ul << partId)) == 0;
    }

    // 功能实现

    public void RefreshTitle()
    {
        // A set bit in partHideMask marks the part as disabled, which appends a translated suffix
        // to the name.
        if ((mechaEditor.mechaAppearance.partHideMask & (1ul << partId)) > 0)
        {
            nameText.text = Localization.Translate(mechaModel.partModels[partId].partName) + "  ( " + Localization.Translate("已停用") + " )";
        }
        else
        {
            nameText.text = Localization.Translate(mechaModel.partModels[partId].partName);
        }
    }

    // 事件器

    private void OnInheritCheckBoxClick(int obj)
    {
        // 处理颜色继承切换
        var app = mechaEditor.mechaAppearance;
        // Closes any open colour picker before the part's colours may change underneath it.
        UIMechaEditorColorPicker.CloseCurrent();

        // Skipped when no part is shown (partId 0); otherwise flips the part's custom bit and
        // hands the part to NormalizePartColors.
        if(partId > 0)
        {
            app.partCustomMask ^= 1ul << partId;
            app.NormalizePartColors(partId);
        }
    }
}
