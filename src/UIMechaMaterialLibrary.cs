/*
 * Grid picker holding every built-in armor material. One ball is cloned per config entry and laid
 * out six per row. Each ball's button data holds its config index, which is both the argument to
 * SetMaterial on open and the value compared with the armor's protoId for highlighting. A click
 * assigns the clicked material to the armor slot that the voxel brush's current channel uses. Each
 * frame the picker closes on escape, interact or cancel, or when either color picker is active.
 * Otherwise it highlights the current material and fills the property text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaMaterialLibrary : ManualBehaviour
{
    [SerializeField]
    public UIMechaEditor mechaEditor;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public UIMechaMaterialBall materialBallPrefab;

    [SerializeField]
    public Text propNameText;

    [SerializeField]
    public Text propValueText;

    private UIMechaMaterialBall[] materialBalls;
    /// <summary>
    /// Cached config list. Its length fixes the number of balls.
    /// </summary>
    private MechaMaterialSetting[] configMats;

    /// <summary>
    /// Time of the previous click, used to detect a double click. It is reset to 0 after a double
    /// click, so a third click does not count as another.
    /// </summary>
    private double lastClickTime;

    protected override void _OnCreate()
    {
        configMats = Configs.builtin.mechaArmorMaterials;

        materialBalls = new UIMechaMaterialBall[configMats.Length];
        for (int i = 0; i < configMats.Length; i++)
        {
            // Clones share the prefab's parent, so they sit in the same container and the prefab
            // itself stays untouched as the template.
            UIMechaMaterialBall materialBall = UnityEngine.Object.Instantiate<UIMechaMaterialBall>(materialBallPrefab, materialBallPrefab.transform.parent);
            CommonUtils.SetTransformIdentity(materialBall);
            // Six columns with 86-pixel spacing. Index 7 lands in row 1, column 1, which gives
            // position (-215, -172).
            int tr = i / 6;
            int tc = i % 6;
            materialBall.SetPosition(tc * 86 - 301, -tr * 86 - 86);
            // The config index travels as button data and comes back as the click argument.
            materialBall.button.data = i;
            materialBalls[i] = materialBall;
        }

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
            materialBall.button.onClick += OnMaterialButtonClick;
        }
    }

    protected override void _OnUnregEvent()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall.button.onClick -= OnMaterialButtonClick;
        }
    }

    protected override void _OnOpen()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            // The int overload builds the ball straight from the config entry at the ball's own
            // index.
            materialBall.SetMaterial(materialBall.button.data);
            materialBall._Open();
        }
    }

    protected override void _OnClose()
    {
        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall.SetMaterial(null);
            materialBall._Close();
        }
    }

    protected override void _OnUpdate()
    {
        // Each close path consumes its input and returns, so the balls are not updated in that
        // frame. Cancel also consumes the blank click.
        if (mechaEditor.input.escape)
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
        // Opening either color picker closes the library.
        if (mechaEditor.bottomColorPicker.active)
        {
            this._Close();
            return;
        }
        if (mechaEditor.leftColorPicker.active)
        {
            this._Close();
            return;
        }

        UIMechaBrush_AlterVoxel altVox = mechaEditor.brush_AlterVoxel;
        // The brush channel (brushStyle) picks a slot in the bone armor's matIds, and that slot's
        // material protoId selects the ball. For example, brushStyle 1 with matIds[1] = 4 and
        // materials[4].protoId = 9 highlights ball 9.
        if (altVox != null && altVox.active && altVox.targetBoneArmor != null)
        {
            BoneArmor boneArmor = altVox.targetBoneArmor;
            int brushStyle = altVox.brushStyle;
            var mechaArmor = mechaEditor.mechaArmor;
            foreach (UIMechaMaterialBall materialBall in materialBalls)
            {
                materialBall.highlighted = materialBall.button.data == mechaArmor.materials[boneArmor.matIds[brushStyle]].protoId;
            }

            int matProtoId = mechaArmor.materials[boneArmor.matIds[brushStyle]].protoId;
            if (matProtoId >= 0 && matProtoId < configMats.Length)
            {
                MechaMaterialSetting mat = configMats[matProtoId];
                var itemProto = LDB.items.Select(mat.itemId);
                // Four CRLF-terminated lines: item name (or "-" when no item matches), cost,
                // durability, density.
                propValueText.text = String.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n", itemProto == null ? "-" : itemProto.name, mat.cost, mat.durability, mat.density);
                propNameText.gameObject.SetActive(true);
                propValueText.gameObject.SetActive(true);
            }
            else
            {
                // An out-of-range protoId hides both property texts.
                propValueText.text = "";
                propNameText.gameObject.SetActive(false);
                propValueText.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (UIMechaMaterialBall materialBall in materialBalls)
            {
                materialBall.highlighted = false;
            }
            propValueText.text = "";
            propNameText.gameObject.SetActive(false);
            propValueText.gameObject.SetActive(false);
        }

        foreach (UIMechaMaterialBall materialBall in materialBalls)
        {
            materialBall._Update();
        }
    }

    /// <summary>
    /// obj is the clicked config index. Clicks are ignored unless the brush is active and has a
    /// target bone armor. After the material is set, both the panel and the toolbox re-render their
    /// balls. Two accepted clicks within 0.3 seconds close the library.
    /// </summary>
    private void OnMaterialButtonClick(int obj)
    {
        UIMechaBrush_AlterVoxel altVox = mechaEditor.brush_AlterVoxel;
        if (altVox.active && altVox.targetBoneArmor != null)
        {
            BoneArmor boneArmor = mechaEditor.brush_AlterVoxel.targetBoneArmor;
            int brushStyle = altVox.brushStyle;
            mechaEditor.mechaArmor.SetMaterial(boneArmor.matIds[brushStyle], obj);
            mechaEditor.materialPanel.RefreshAllMaterialBalls();
            mechaEditor.voxelToolBox.RefreshAllMaterialBalls();

            if (GlobalObject.timeSinceStart - lastClickTime < 0.3)
            {
                OnCloseButtonClick();
                lastClickTime = 0;
            }
            else
            {
                lastClickTime = GlobalObject.timeSinceStart;
            }
        }
    }

    public void OnCloseButtonClick()
    {
        _Close();
    }
}
