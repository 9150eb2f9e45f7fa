/*
 * Shows one Dyson sphere's summary: its star, its current generation, blueprint copy and paste,
 * and a sandbox auto-construct switch. _OnInit takes the sphere from the panel's data and fills
 * the static texts. _OnUpdate refreshes the generation readout every frame and writes the switch
 * state into the game history as a feature key. Copy and paste move a blueprint string between the
 * editor's blueprint object and the system clipboard, with message boxes for feedback. Open,
 * Update and the button handlers read dysonSphere, which is set only by a successful _OnInit and
 * cleared again by _OnFree.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDEOverview : ManualBehaviour
{
    protected override void _OnCreate()
    {
        // One builder, created once with blank padding in front of a W unit, is reused by the
        // generation readout in both _OnInit and _OnUpdate.
        this.sbw = new StringBuilder("          W", 16);
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        // If the data is null or not a DysonSphere, the cast gives null and init reports failure.
        this.dysonSphere = (this.data as DysonSphere);
        if (this.dysonSphere == null)
        {
            return false;
        }
        this.nameText.text = Localization.Translate("的戴森球") + this.dysonSphere.starData.displayName;
        // text and text3 both refer to starLuminText, so the same string is assigned to it twice.
        // For a luminosity of 1.5 it reads "x 1.500".
        Text text = this.starLuminText;
        string text2 = "x ";
        double dysonLumino = this.dysonSphere.starData.dysonLumino;
        Text text3 = text;
        string text4 = text2 + dysonLumino.ToString("0.000");
        this.starLuminText.text = text4;
        text3.text = text4;
        // The per-tick figure is multiplied by 60 and written into a field 9 wide. For example,
        // 1,000 per tick is written as 60,000 before the W suffix.
        StringBuilderUtility.WriteKMG(this.sbw, 9, this.dysonSphere.energyGenCurrentTick * 60L, true);
        this.genEnergyText.text = this.sbw.ToString();
        return true;
    }

    protected override void _OnFree()
    {
        this.dysonSphere = null;
    }

    protected override void _OnRegEvent()
    {
        UIButton uibutton = this.bpCopyButton;
        // Combine appends the handlers. _OnUnregEvent must remove the same pair, or a second
        // registration would make each click fire twice.
        uibutton.onClick = (Action<int>)Delegate.Combine(uibutton.onClick, new Action<int>(this.OnCopyClick));
        UIButton uibutton2 = this.bpPasteButton;
        uibutton2.onClick = (Action<int>)Delegate.Combine(uibutton2.onClick, new Action<int>(this.OnPasteClick));
    }

    protected override void _OnUnregEvent()
    {
        UIButton uibutton = this.bpCopyButton;
        uibutton.onClick = (Action<int>)Delegate.Remove(uibutton.onClick, new Action<int>(this.OnCopyClick));
        UIButton uibutton2 = this.bpPasteButton;
        uibutton2.onClick = (Action<int>)Delegate.Remove(uibutton2.onClick, new Action<int>(this.OnPasteClick));
    }

    protected override void _OnOpen()
    {
        // Paste is enabled only if the clipboard holds a string that checks valid as a sphere
        // blueprint. This is checked once when the panel opens.
        this.bpPasteButton.button.interactable = this.editor.blueprint.CheckValid(GUIUtility.systemCopyBuffer, EDysonBlueprintType.DysonSphere);
        // Sets the switch from the stored feature key without raising its change event, so opening
        // the panel does not write history.
        this.autoConstructSwitch.SetToggleNoEvent(GameMain.data.history.HasFeatureKey(1100002));
        bool sandboxToolsEnabled = GameMain.sandboxToolsEnabled;
        this.autoConstructGroup.SetActive(sandboxToolsEnabled);
        // The panel grows from 210 to 236 in height when the sandbox-only group is shown.
        this.selfRect.sizeDelta = new Vector2(this.selfRect.sizeDelta.x, (float)(sandboxToolsEnabled ? 236 : 210));
    }

    protected override void _OnClose()
    {
        // Closing frees the panel. _OnFree then drops the sphere, so the panel needs a new init
        // before it can open again.
        base._Free();
    }

    protected override void _OnUpdate()
    {
        StringBuilderUtility.WriteKMG(this.sbw, 9, this.dysonSphere.energyGenCurrentTick * 60L, true);
        this.genEnergyText.text = this.sbw.ToString();
        GameHistoryData history = GameMain.data.history;
        // This is a one-way sync from switch to history. If the switch is on and the key is
        // missing, the key is registered. If it is off and the key is present, the key is removed.
        // Otherwise nothing changes.
        if (this.autoConstructSwitch.isOn && !history.HasFeatureKey(1100002))
        {
            history.RegFeatureKey(1100002);
            return;
        }
        if (!this.autoConstructSwitch.isOn && history.HasFeatureKey(1100002))
        {
            history.UnregFeatureKey(1100002);
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// Copy stays usable when more than one orbit exists or any node is built.
    /// </summary>
    public void UpdateBlueprintGroup()
    {
        int num = 0;
        for (int i = 0; i < this.dysonSphere.swarm.orbits.Length; i++)
        {
            if (this.dysonSphere.swarm.OrbitExist(i))
            {
                num++;
            }
        }
        // For example, with one orbit and zero nodes, copy is disabled.
        this.bpCopyButton.button.interactable = (num > 1 || this.dysonSphere.totalNodeCount > 0);
    }

    public void OnCopyClick(int obj)
    {
        // Checks the editor's viewed sphere, not this.dysonSphere, and skips null layer slots. Any
        // layer that fails its node-count check aborts the copy with an error box, before any code
        // is generated.
        for (int i = 0; i < this.editor.selection.viewDysonSphere.layersIdBased.Length; i++)
        {
            DysonSphereLayer dysonSphereLayer = this.editor.selection.viewDysonSphere.layersIdBased[i];
            if (dysonSphereLayer != null && !dysonSphereLayer.CheckLayerNodeCount())
            {
                UIMessageBox.Show(Localization.Translate("戴森球数据不正确蓝图标题"), Localization.Translate("戴森球数据不正确蓝图描述"), Localization.Translate("确定"), 3, null);
                return;
            }
        }
        // Fills editor.blueprint. Only if the result is valid is its string put on the clipboard.
        this.editor.GenerateBlueprintCode(EDysonBlueprintType.DysonSphere);
        if (this.editor.blueprint.isValid(EDysonBlueprintType.DysonSphere))
        {
            GUIUtility.systemCopyBuffer = this.editor.blueprint.dataString;
            UIMessageBox.Show(Localization.Translate("戴森球蓝图复制成功标题"), Localization.Translate("戴森球蓝图复制成功描述"), Localization.Translate("确定"), 0, null);
            VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
        }
        else
        {
            VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
        }
        // Runs after both a successful and a failed copy.
        this.editor.CheckCopyBoard();
    }

    private void OnPasteClick(int obj)
    {
        // Paste is refused while the sphere has any built node.
        if (this.dysonSphere.totalNodeCount > 0)
        {
            string text = string.Format(Localization.Translate("戴森球蓝图非空描述"), Localization.Translate("戴森球无空格"));
            UIMessageBox.Show(Localization.Translate("戴森球蓝图非空标题"), text, Localization.Translate("确定"), 1, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
            return;
        }
        // If any layer has cell colors (a painted grid), the user is warned and confirming still
        // calls ApplyBlueprint. Otherwise a plain confirmation is shown. Either way, applying
        // happens only through the dialog's response.
        for (int i = 0; i < this.dysonSphere.layersSorted.Length; i++)
        {
            if (this.dysonSphere.layersSorted[i] != null && this.dysonSphere.layersSorted[i].cellColors != null)
            {
                string text2 = string.Format(Localization.Translate("戴森球蓝图网格画布覆盖描述"), Localization.Translate("戴森球无空格"));
                UIMessageBox.Show(Localization.Translate("戴森球蓝图网格画布覆盖标题"), text2, Localization.Translate("取消"), Localization.Translate("确定"), 2, null, new UIMessageBox.Response(this.ApplyBlueprint));
                VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
                return;
            }
        }
        UIMessageBox.Show(Localization.Translate("使用戴森球蓝图确认标题"), Localization.Translate("粘贴戴森球蓝图代码描述"), Localization.Translate("取消"), Localization.Translate("确定"), 2, null, new UIMessageBox.Response(this.ApplyBlueprint));
    }

    public void ApplyBlueprint()
    {
        // The clipboard is read again when the user confirms. If it is empty, the method returns
        // without clearing the selection.
        string systemCopyBuffer = GUIUtility.systemCopyBuffer;
        if (string.IsNullOrEmpty(systemCopyBuffer))
        {
            return;
        }
        GameMain.UnlockFullscreenPauseOneFrame();
        DysonBlueprintData dysonBlueprintData = new DysonBlueprintData();
        // Parses the clipboard into the editor's viewed sphere. The returned code decides which
        // sound and message follow.
        DysonBlueprintDataIOError dysonBlueprintDataIOError = dysonBlueprintData.FromBase64String(systemCopyBuffer, EDysonBlueprintType.DysonSphere, this.editor.selection.viewDysonSphere, null);
        if (dysonBlueprintDataIOError == DysonBlueprintDataIOError.Success)
        {
            VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
            this.OnBlueprintSuccess();
        }
        else if (dysonBlueprintDataIOError == DysonBlueprintDataIOError.StressExceed)
        {
            UIMessageBox.Show(Localization.Translate("戴森球蓝图纬度过高标题"), Localization.Translate("戴森球蓝图纬度过高描述"), Localization.Translate("确定"), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
        }
        else if (dysonBlueprintDataIOError >= DysonBlueprintDataIOError.TypeMismatchSwarm)
        {
            string text = "";
            switch (dysonBlueprintDataIOError)
            {
                case DysonBlueprintDataIOError.TypeMismatchSwarm:
                    text = Localization.Translate("戴森云");
                    break;
                case DysonBlueprintDataIOError.TypeMismatchLayers:
                    text = Localization.Translate("戴森壳");
                    break;
                case DysonBlueprintDataIOError.TypeMismatchSingleLayer:
                    text = Localization.Translate("戴森层级");
                    break;
            }
            string text2 = string.Format(Localization.Translate("戴森球蓝图类型不匹配描述"), text, Localization.Translate("戴森球无空格"));
            UIMessageBox.Show(Localization.Translate("戴森球蓝图类型不匹配标题"), text2, Localization.Translate("确定"), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
        }
        else
        {
            // Every other failure code gets one generic error box.
            UIMessageBox.Show(Localization.Translate("戴森球蓝图错误标题"), Localization.Translate("戴森球蓝图错误描述"), Localization.Translate("确定"), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
        }
        // Runs after every non-empty paste attempt, whether it succeeded or failed.
        this.editor.selection.ClearAllSelection();
    }

    public void OnBlueprintSuccess()
    {
    }

    /// <summary>
    /// Source of the blueprint object, the selection and the viewed sphere used by copy and paste.
    /// </summary>
    [SerializeField]
    public UIDysonEditor editor;

    [SerializeField]
    public RectTransform selfRect;

    [SerializeField]
    public Text nameText;

    [SerializeField]
    public Text starLuminText;

    [SerializeField]
    public Text genEnergyText;

    [SerializeField]
    public GameObject bpGroup;

    [SerializeField]
    public UIButton bpCopyButton;

    [SerializeField]
    public UIButton bpPasteButton;

    [SerializeField]
    public GameObject autoConstructGroup;

    [SerializeField]
    public UISwitch autoConstructSwitch;

    /// <summary>
    /// Set by a successful _OnInit and null after _OnFree.
    /// </summary>
    private DysonSphere dysonSphere;

    private StringBuilder sbw;
}
