/*
 * Toolbox for the voxel-altering brush: shape buttons and material balls set the brush's shape
 * type and style from each button's data value, and each frame the matching buttons are
 * highlighted. The material balls follow this toolbox's lifecycle calls, and each shows the armour
 * material found through the brush target's matIds. Escape leaves the brush at once, two cancel
 * presses within 0.3 s do the same, and a double-click on a ball opens or shuts the material
 * panel. Closing also shuts the colour picker, material library and material panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaVoxelToolbox : ManualBehaviour
{
    // 复合控件引用
    public UIMechaEditor mechaEditor;
    public UIMechaEditorInput input;

    public UIMechaBrush_AlterVoxel brush;
    public UIButton[] shapeButtons;

    // 核心引用

    public UIMechaMaterialBall[] materialBalls;

    // 运行参数

    private double lastCancelTime = 0;
    /// <summary>
    /// Time of the last material click, used the same way to detect double-clicks.
    /// </summary>
    private double lastClickTime = 0;

    // 虚函数实现

    protected override void _OnCreate()
    {
        foreach (var t in materialBalls)
            t._Create();
    }
    protected override void _OnDestroy()
    {
        foreach (var t in materialBalls)
            t._Destroy();
    }

    protected override bool _OnInit()
    {
        foreach (var t in materialBalls)
            t._Init(data);
        return true;
    }
    protected override void _OnFree()
    {
        foreach (var t in materialBalls)
            t._Free();
    }

    protected override void _OnRegEvent()
    {
        foreach (var b in shapeButtons)
        {
            b.onClick += OnShapeButtonClick;
        }

        foreach (var t in materialBalls)
        {
            t.settingButton.onClick.AddListener(OnMaterialSelectButtonClick);
            t.button.onClick += OnMaterialButtonClick;
        }
    }
    protected override void _OnUnregEvent()
    {
        foreach (var b in shapeButtons)
        {
            b.onClick -= OnShapeButtonClick;
        }

        foreach (var t in materialBalls)
        {
            t.settingButton.onClick.RemoveAllListeners();
            t.button.onClick -= OnMaterialButtonClick;
        }
    }

    protected override void _OnOpen()
    {
        // 刷新 ballimage

        var armor = brush.targetBoneArmor;
        var materials = mechaEditor.mechaArmor.materials;
        foreach (var mball in materialBalls)
        {
            // The ball's data is a slot index into the target armour's matIds, which in turn
            // indexes the editor's materials; e.g. data 2 with matIds[2] = 5 shows materials[5].
            mball.SetMaterial(materials[armor.matIds[mball.button.data]]);
        }

        // 开启所有的球体组
        foreach (var t in materialBalls)
            t._Open();
    }

    protected override void _OnClose()
    {
        // 关闭快速颜色选择器
        mechaEditor.bottomColorPicker._Close();

        // 关闭弹出的材质库
        mechaEditor.ShutMaterialLibrary();

        // 关闭弹出的材质面板
        mechaEditor.ShutMaterialPanel();

        // 关闭所有的球体组
        foreach (var t in materialBalls)
            t._Close();

        lastCancelTime = 0;
    }

    protected override void _OnUpdate()
    {
        // Without a brush there is nothing to highlight or leave, so escape and cancel go
        // unhandled here.
        if (brush == null) return;

        // 刷新形状按键
        for (var i = 0; i < shapeButtons.Length; i++)
        {
            var btn = shapeButtons[i];
            btn.highlighted = brush.brushShapeType == btn.data;
        }

        // 刷新材质按键
        for (var i = 0; i < materialBalls.Length; i++)
        {
            var ball = materialBalls[i];
            ball.highlighted = brush.brushStyle == ball.button.data;
        }


        // 更新所有的球体组
        foreach (var t in materialBalls)
            t._Update();

        // ESC 踹飞刷子
        if (input.cancel)
        {
            // Two cancels within 0.3 s, e.g. at 10.0 s and 10.2 s, leave the brush, and the
            // escape, cancel and blank-click inputs are marked used. Resetting lastCancelTime to 0
            // makes a third press start a new pair.
            if (GlobalObject.timeSinceStart - lastCancelTime < 0.3)
            {
                input.UseEscape();
                input.UseCancel();
                input.UseBlankClick();
                lastCancelTime = 0;

                mechaEditor.boneGroup.inspector.functionIndex = 0;
                mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
            }
            else
            {
                // A single cancel only starts the 0.3 s window.
                lastCancelTime = GlobalObject.timeSinceStart;
            }
        }

        // ESC 收工具箱
        if (input.escape)
        {
            // Escape leaves the brush immediately and returns, skipping the rest of the frame.
            input.UseEscape();
            input.UseBlankClick();

            mechaEditor.boneGroup.inspector.functionIndex = 0;
            mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
            return;
        }
    }

    public void RefreshAllMaterialBalls()
    {
        // Skipped while closed; _OnOpen assigns the materials itself when the toolbox opens.
        if (!active) return;

        var armor = brush.targetBoneArmor;
        var materials = mechaEditor.mechaArmor.materials;
        foreach (var mball in materialBalls)
        {
            mball.SetMaterial(materials[armor.matIds[mball.button.data]]);
        }

        // 刷新所有的球体图像
        foreach (var t in materialBalls)
            t.RefreshBallImage();
    }

    // 声明事件器

    private void OnShapeButtonClick(int obj)
    {
        if (brush != null)
        {
            brush.brushShapeType = obj;
        }
    }

    private void OnMaterialButtonClick(int obj)
    {
        if (brush != null)
        {
            brush.brushStyle = obj;

            // 双击相当于点击材质选择按钮
            if (GlobalObject.timeSinceStart - lastClickTime < 0.3)
            {
                OnMaterialSelectButtonClick();
                lastClickTime = 0;
                return;
            }
            else
            {
                lastClickTime = GlobalObject.timeSinceStart;
            }
        }
    }

    private void OnMaterialSelectButtonClick()
    {
        // Acts as a toggle: shuts the panel if it is open, otherwise opens it.
        if (mechaEditor.materialPanel.active)
        {
            mechaEditor.ShutMaterialPanel();
            return;
        }

        mechaEditor.OpenMaterialPanel();
    }
}
