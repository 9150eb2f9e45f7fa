/*
 * Shows the armor's material slots as a fixed, serialized set of balls. Each ball's button data is
 * an index into mechaArmor.materials. Clicking a ball points the voxel brush's current channel at
 * that slot, and a double click or the ball's setting button toggles the material library. Each
 * frame the panel closes on escape, interact or cancel, or when the left color picker opens, and
 * it highlights the slot that the brush channel uses. Closing the panel also closes the bottom
 * color picker and the library.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaMaterialPanel : ManualBehaviour
{
    [SerializeField]
    public UIMechaEditor mechaEditor;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public UIMechaMaterialBall[] materialBalls;

    [SerializeField]
    public Text titleText;

    /// <summary>
    /// Time of the previous click, used to detect a double click. It is reset to 0 after a double
    /// click.
    /// </summary>
    private double lastClickTime;

    protected override void _OnCreate()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall._Create();
        }
    }

    protected override void _OnDestroy()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall._Destroy();
        }
    }

    protected override bool _OnInit()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall._Init(this.data);
        }
        return true;
    }

    protected override void _OnFree()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall._Free();
        }
    }

    protected override void _OnRegEvent()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall.settingButton.onClick.AddListener(this.OnMaterialSelectButtonClick);
            materialBall.button.onClick += OnMaterialButtonClick;
        }
    }

    protected override void _OnUnregEvent()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            // RemoveAllListeners clears every listener on the setting button, including any not
            // added in _OnRegEvent.
            materialBall.settingButton.onClick.RemoveAllListeners();
            materialBall.button.onClick -= OnMaterialButtonClick;
        }
    }

    protected override void _OnOpen()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            // Each ball shows the armor's material in the slot given by its button data.
            materialBall.SetMaterial(mechaEditor.mechaArmor.materials[materialBall.button.data]);
            materialBall._Open();
        }
        // The translated format string receives the mecha's display name as {0}.
        titleText.text = String.Format(Localization.Translate("已选用材质"), mechaEditor.mechaAppearance.displayName);
    }

    protected override void _OnClose()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall.SetMaterial(null);
            materialBall._Close();
        }
        // The bottom color picker and the library are closed together with the panel.
        mechaEditor.bottomColorPicker._Close();
        mechaEditor.ShutMaterialLibrary();
    }

    protected override void _OnUpdate()
    {
        if(mechaEditor.input.escape)
        {
            mechaEditor.input.UseEscape();
            _Close();
            return;
        }
        if (mechaEditor.input.interact)
        {
            mechaEditor.input.UseInteract();
            _Close();
            return;
        }
        if (mechaEditor.input.cancel)
        {
            mechaEditor.input.UseBlankClick();
            mechaEditor.input.UseCancel();
            _Close();
            return;
        }
        // Only the left color picker closes the panel. An open bottom picker leaves it open.
        if (mechaEditor.leftColorPicker.active)
        {
            this._Close();
            return;
        }

        UIMechaBrush_AlterVoxel altVox = mechaEditor.brush_AlterVoxel;
        if (altVox != null && altVox.active && altVox.targetBoneArmor != null)
        {
            BoneArmor boneArmor = altVox.targetBoneArmor;
            int brushStyle = altVox.brushStyle;
            foreach (UIMechaMaterialBall materialBall in materialBalls)
            {
                // The slot index is compared directly, not a protoId. With matIds[brushStyle] = 2,
                // the ball with data 2 is highlighted.
                materialBall.highlighted = materialBall.button.data == boneArmor.matIds[brushStyle];
            }
        }
        else
        {
            foreach (UIMechaMaterialBall materialBall in materialBalls)
            {
                materialBall.highlighted = false;
            }
        }

        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall._Update();
        }
    }

    /// <summary>
    /// Does nothing while the panel is inactive. SetMaterial leaves each image hidden with alpha 0,
    /// and the second pass renders and reveals every ball.
    /// </summary>
    public void RefreshAllMaterialBalls()
    {
        if (!this.active)
            return;

        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall.SetMaterial(mechaEditor.mechaArmor.materials[materialBall.button.data]);
        }
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall.RefreshBallImage();
        }
    }

    /// <summary>
    /// obj is the clicked slot index. The double-click check sits outside the brush condition, so a
    /// double click toggles the library even when the brush is inactive.
    /// </summary>
    private void OnMaterialButtonClick(int obj)
    {
        UIMechaBrush_AlterVoxel altVox = mechaEditor.brush_AlterVoxel;
        if (altVox.active && altVox.targetBoneArmor != null)
        {
            BoneArmor boneArmor = mechaEditor.brush_AlterVoxel.targetBoneArmor;
            int brushStyle = altVox.brushStyle;
            boneArmor.SetMaterialChannel(brushStyle, obj);
            mechaEditor.voxelToolBox.RefreshAllMaterialBalls();
        }

        if (GlobalObject.timeSinceStart - lastClickTime < 0.3)
        {
            OnMaterialSelectButtonClick();
            lastClickTime = 0;
        }
        else
        {
            lastClickTime = GlobalObject.timeSinceStart;
        }
    }

    private void OnMaterialSelectButtonClick()
    {
        // Any open color picker is closed before the library is toggled.
        UIMechaEditorColorPicker.CloseCurrent();
        if (mechaEditor.materialLibrary.active)
        {
            mechaEditor.ShutMaterialLibrary();
        }
        else
        {
            mechaEditor.OpenMaterialLibrary();
        }
    }

    public void OnCloseButtonClick()
    {
        _Close();
    }
}
