/*
 * Heads the editor with the mecha's display name and a set of colour cards bound to the
 * appearance's main colours. The cards follow this group's create, init, open, update, close, free
 * and destroy calls. _OnOpen points them at mainColors before opening them, and _OnClose clears
 * the target. The name is re-read every frame, so renames show without an explicit refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaTitleGroup : ManualBehaviour
{
    // 复合控件引用
    public UIMechaEditor mechaEditor;

    public RectTransform rectTrans;
    public Text nameText;
    public UIMechaColorCards colorCards;
    public Button mainButton;

    // 运行参数

    float _height;
    float _posY;

    public float height
    {
        get => _height;
        set
        {
            _height = value;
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

    // 虚函数实现

    protected override void _OnCreate()
    {
        _height = rectTrans.sizeDelta.y;
        colorCards._Create();
    }
    protected override void _OnDestroy()
    {
        colorCards._Destroy();
    }

    protected override bool _OnInit()
    {
        colorCards._Init(data);
        return true;
    }
    protected override void _OnFree()
    {
        colorCards._Free();
    }

    protected override void _OnOpen()
    {
        RefreshNameText();

        // 设置面板目标参数
        colorCards.colorTarget = mechaEditor.mechaAppearance.mainColors;

        // 开启卡片组
        colorCards._Open();
    }

    protected override void _OnClose()
    {
        // 关闭颜色卡牌组的目标参数
        colorCards.colorTarget = null;

        // 关闭颜色卡牌组
        colorCards._Close();
    }

    protected override void _OnUpdate()
    {
        // 更新卡牌面板
        colorCards._Update();

        RefreshNameText();
    }

    public void RefreshNameText()
    {
        // Also called by the save group after its name field is submitted.
        nameText.text = mechaEditor.mechaAppearance.displayName;
    }
}
