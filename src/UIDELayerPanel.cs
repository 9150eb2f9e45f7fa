/*
 * Drives the layer panel of the DysonSphere editor: one button per layer id, add and remove
 * controls, render toggles for the selected layers and for all layers, and copy and paste of
 * single-layer and multi-layer blueprint codes through the system clipboard. _OnRegEvent wires the
 * buttons and selection events to the handlers here. _OnOpen resets the layout, and _OnUpdate then
 * refreshes buttons, toggle sprites and the animated layout each frame. UpdateDisplayToggleSprite
 * computes displayStateE1 and displayStateG1, which the selected-layer toggle handlers read to
 * decide between turning layers on and switching them. Paste handlers only open a confirmation
 * box; the Apply methods re-read the clipboard and run the import when the box calls them back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDELayerPanel : ManualBehaviour
{
    // Awake
    protected override void _OnCreate()
    {
    }

    // OnDestroy
    protected override void _OnDestroy()
    {
    }

    // call from UIRoot
    protected override bool _OnInit()
    {
        return true;
    }

    // call from UIRoot
    protected override void _OnFree()
    {
        
    }

    /// <summary>
    /// _OnUnregEvent removes exactly these handlers, so any subscription added here needs a
    /// matching removal there.
    /// </summary>
    protected override void _OnRegEvent()
    {
        layerAddButton.onClick += OnLayerAddClick;
        layerRmvButton.onClick += OnLayerRemoveClick;

        bpCopyButton1.onClick += OnCopyClick1;
        bpPasteButton1.onClick += OnPasteClick1;
        bpCopyButton2.onClick += OnCopyClick2;
        bpPasteButton2.onClick += OnPasteClick2;

        for (int i = 0; i < layerButtons.Length; i++)
        {
            if (layerButtons[i] != null)
            {
                // The button at array index i carries layer id i + 1 as its data, so index 0 maps
                // to layer 1; this matches the i + 1 lookups in UpdateIndexButtons and layerFull.
                layerButtons[i].data = i + 1;
                layerButtons[i].onClick += OnShellLayerButtonLeftClick;
                layerButtons[i].onRightClick += OnShellLayerButtonRightClick;
            }
        }

        // Both the selection change and the viewed-star change route to OnSelectionChange, which
        // has an empty body; the per-frame refresh in _OnUpdate is what reflects the new
        // selection.
        editor.selection.onSelectionChange += OnSelectionChange;
        editor.selection.onViewStarChange += OnSelectionChange;

        displayToggleE1.onClick += OnDisplayEButtonClick1;
        displayToggleG1.onClick += OnDisplayGButtonClick1;
        displayToggleE2.onClick += OnDisplayEButtonClick2;
        displayToggleG2.onClick += OnDisplayGButtonClick2;
        hideFarSideToggle.onClick += OnHideFarSideButtonClick;
        hideRocketToggle.onClick += OnHideRocketButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        layerAddButton.onClick -= OnLayerAddClick;
        layerRmvButton.onClick -= OnLayerRemoveClick;

        bpCopyButton1.onClick -= OnCopyClick1;
        bpPasteButton1.onClick -= OnPasteClick1;
        bpCopyButton2.onClick -= OnCopyClick2;
        bpPasteButton2.onClick -= OnPasteClick2;

        for (int i = 0; i < layerButtons.Length; i++)
        {
            if (layerButtons[i] != null)
            {
                layerButtons[i].data = i + 1;
                layerButtons[i].onClick -= OnShellLayerButtonLeftClick;
                layerButtons[i].onRightClick -= OnShellLayerButtonRightClick;
            }
        }

        editor.selection.onSelectionChange -= OnSelectionChange;
        editor.selection.onViewStarChange -= OnSelectionChange;

        displayToggleE1.onClick -= OnDisplayEButtonClick1;
        displayToggleG1.onClick -= OnDisplayGButtonClick1;
        displayToggleE2.onClick -= OnDisplayEButtonClick2;
        displayToggleG2.onClick -= OnDisplayGButtonClick2;
        hideFarSideToggle.onClick -= OnHideFarSideButtonClick;
        hideRocketToggle.onClick -= OnHideRocketButtonClick;
    }

    protected override void _OnOpen()
    {
        // Paste buttons are enabled from the clipboard content as it is when the panel opens,
        // checked once against each blueprint type; _OnUpdate does not re-evaluate them.
        bpPasteButton1.button.interactable = editor.blueprint.CheckValid(GUIUtility.systemCopyBuffer, EDysonBlueprintType.SingleLayer);
        bpPasteButton2.button.interactable = editor.blueprint.CheckValid(GUIUtility.systemCopyBuffer, EDysonBlueprintType.Layers);

        // ResetRects puts the layout in its collapsed state before the first UpdateRects, so the
        // groups animate open from zero.
        ResetRects();
        UpdateIndexButtons();
        UpdateDisplayToggleSprite();
    }

    protected override void _OnClose()
    {
        // Resetting on close zeroes the opened timers and alpha, so the next open fades the groups
        // in again.
        ResetRects();
    }

    // Update is called once per frame
    protected override void _OnUpdate()
    {
        // Runs every frame so buttons, toggle sprites and displayStateE1/G1 follow selection and
        // render changes made elsewhere in the editor.
        UpdateIndexButtons();
        UpdateDisplayToggleSprite();
        UpdateRects();
    }

    public void OnSelectionChange()
    {
        
    }

    //
    // UI measures
    //
    float display_opened_time = 0, bp_opened_time = 0;

    /// <summary>
    /// The whole panel; ResetRects and UpdateRects set its height from the bottom of the blueprint
    /// group and keep its width fixed at 230.
    /// </summary>
    [SerializeField] public RectTransform selfRect;

    [SerializeField] public RectTransform displayGroupRectTrans;
    [SerializeField] public CanvasGroup display1CanvasGroup;

    [SerializeField] public RectTransform displayToggleRectTrans1;
    [SerializeField] public RectTransform displayToggleRectTrans2;
    [SerializeField] public RectTransform displayToggleRectTrans3;
    [SerializeField] public RectTransform displayToggleRectTrans4;

    [SerializeField] public UIButton displayToggleE1;
    [SerializeField] public UIButton displayToggleG1;
    [SerializeField] public Image displayToggleImgE1;
    [SerializeField] public Image displayToggleImgG1;

    [SerializeField] public UIButton displayToggleE2;
    [SerializeField] public UIButton displayToggleG2;
    [SerializeField] public Image displayToggleImgE2;
    [SerializeField] public Image displayToggleImgG2;

    [SerializeField] public UIButton hideFarSideToggle;
    [SerializeField] public Image hideFarSideToggleImg;
    [SerializeField] public UIButton hideRocketToggle;
    [SerializeField] public Image hideRocketToggleImg;
    [SerializeField] public Sprite check_off_sprite;
    [SerializeField] public Sprite check_on_sprite;
    [SerializeField] public Sprite check_mix_sprite;
    
    [SerializeField] public UIButton layerAddButton;
    [SerializeField] public UIButton layerRmvButton;
    [SerializeField] public Text layerRmvText;
    /// <summary>
    /// layerButtons and layerButtonsImg are indexed in parallel by UpdateIndexButtons, so
    /// layerButtonsImg needs at least as many entries; layerButtons.Length also bounds the layer
    /// ids that layerFull checks.
    /// </summary>
    [SerializeField] public UIButton[] layerButtons;
    [SerializeField] public Image[] layerButtonsImg;

    [SerializeField] public RectTransform bpGroupRectTrans;
    [SerializeField] public CanvasGroup bp1CanvasGroup;
    [SerializeField] public RectTransform bpRectTrans1, bpRectTrans2;
    [SerializeField] public UIButton bpCopyButton1;
    [SerializeField] public UIButton bpPasteButton1;
    [SerializeField] public UIButton bpCopyButton2;
    [SerializeField] public UIButton bpPasteButton2;
    /// <summary>
    /// The default sprite marks a layer button whose layer is rendered according to IsRender(id,
    /// false, true); the hollow sprite marks one that is not.
    /// </summary>
    [SerializeField] public Sprite buttonDefaultSprite;
    [SerializeField] public Sprite buttonHollowSprite;
    
    /// <summary>
    /// Backing fields for the layout properties below; each property setter also writes the rounded
    /// value into its RectTransform, so assign through the property rather than these fields.
    /// </summary>
    float _displayGroupHeight = 0;
    float _display1PosY = 0;
    float _display2PosY = 0;
    float _display3PosY = 0;
    float _display4PosY = 0;
    float _bpGroupPosY = 0;
    float _bp1PosY = 0;
    float _bp2PosY = 0;
    /// <summary>
    /// Fraction of the selected layers that are rendered, from 0 to 1, for the E state (IsRender
    /// third argument true) and the G state (false); written by UpdateDisplayToggleSprite and read
    /// by the selected-layer toggle handlers.
    /// </summary>
    float displayStateE1 = 0;
    float displayStateG1 = 0;

    /// <summary>
    /// True only when every id from 1 to layerButtons.Length has a layer with a non-zero id in
    /// layersIdBased; the first empty slot ends the scan. With 10 buttons, a missing layer 4 makes
    /// it false and enables the add button. It is read only from UpdateIndexButtons, after that
    /// method's viewDysonSphere null check.
    /// </summary>
    bool layerFull
    {
        get
        {
            bool result = true;
            DysonSphereLayer[] lb = editor.selection.viewDysonSphere.layersIdBased;
            for (int i = 1; i <= layerButtons.Length; i++)
            {
                if (lb[i] == null || lb[i].id == 0)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// The display toggles expand when any layer is selected, and the blueprint row only while
    /// singleSelectedLayer is set; OnCopyClick1 and OnPasteClick1 use the latter as their guard.
    /// </summary>
    bool displayGroupExpand => editor.selection.selectedLayers.Count > 0;
    bool blueprintGroupExpand => editor.selection.singleSelectedLayer != null;
    public float displayGroupHeight //use this to change the height
    {
        get => _displayGroupHeight;
        set
        {
            _displayGroupHeight = value;
            // Adding 0.5 and then casting to int snaps the height to whole pixels: 108.4 becomes
            // 108 and 108.6 becomes 109.
            displayGroupRectTrans.sizeDelta = new Vector2(displayGroupRectTrans.sizeDelta.x, (float)(int)(_displayGroupHeight + 0.5f));
        }
    }
    float display1PosY
    {
        get => _display1PosY;
        set
        {
            _display1PosY = value;
            // Uses the same pixel snapping as displayGroupHeight; x is always 0, so only the
            // vertical position moves.
            displayToggleRectTrans1.anchoredPosition = new Vector2(0, (float)(int)(_display1PosY + 0.5f));
        }
    }
    float display2PosY
    {
        get => _display2PosY;
        set
        {
            _display2PosY = value;
            displayToggleRectTrans2.anchoredPosition = new Vector2(0, (float)(int)(_display2PosY + 0.5f));
        }
    }
    float display3PosY
    {
        get => _display3PosY;
        set
        {
            _display3PosY = value;
            displayToggleRectTrans3.anchoredPosition = new Vector2(0, (float)(int)(_display3PosY + 0.5f));
        }
    }
    float display4PosY
    {
        get => _display4PosY;
        set
        {
            _display4PosY = value;
            displayToggleRectTrans4.anchoredPosition = new Vector2(0, (float)(int)(_display4PosY + 0.5f));
        }
    }
    float bpGroupPosY
    {
        get => _bpGroupPosY;
        set
        {
            _bpGroupPosY = value;
            bpGroupRectTrans.anchoredPosition = new Vector2(0, (float)(int)(_bpGroupPosY + 0.5f));
        }
    }
    float bp1PosY
    {
        get => _bp1PosY;
        set
        {
            _bp1PosY = value;
            bpRectTrans1.anchoredPosition = new Vector2(0, (float)(int)(_bp1PosY + 0.5f));
        }
    }
    float bp2PosY
    {
        get => _bp2PosY;
        set
        {
            _bp2PosY = value;
            bpRectTrans2.anchoredPosition = new Vector2(0, (float)(int)(_bp2PosY + 0.5f));
        }
    }
    
    /// <summary>
    /// Source of the selection, render state, blueprint generation and the viewed DysonSphere for
    /// the handlers here; most methods dereference it and editor.selection without null checks.
    /// </summary>
    [SerializeField] public UIDysonEditor editor;
    /// <summary>
    /// Used for its toolbox, which the render toggles open or close, and for the add-layer
    /// dialogue.
    /// </summary>
    [SerializeField] public UIDEControlPanel controlPanel;
    [SerializeField] public UIDEHierarchy hierarchy;
    [SerializeField] public UIDEInspector inspector;

    /// <summary>
    /// Puts both groups in their collapsed layout, with zero alpha and their first rows hidden, and
    /// restarts the opened timers. These are the same targets that UpdateRects lerps toward when
    /// nothing is selected.
    /// </summary>
    public void ResetRects()
    {
        display_opened_time = 0;
        bp_opened_time = 0;

        display1CanvasGroup.alpha = 0;
        bp1CanvasGroup.alpha = 0;
        
        displayToggleRectTrans1.gameObject.SetActive(false);
        bpRectTrans1.gameObject.SetActive(false);

        display1PosY = 0;
        display2PosY = -24;
        display3PosY = display2PosY - 28;
        display4PosY = display3PosY - 28;
        // The collapsed rows sit at 0, -24, -52 and -80, so displayGroupHeight is 80 + 28 = 108.
        displayGroupHeight = -display4PosY + 28;

        // The blueprint group starts right under the display group; with the display group
        // anchored at y = -30, it lands at -30 - 108 = -138.
        bpGroupPosY = displayGroupRectTrans.anchoredPosition.y - displayGroupHeight;
        bp1PosY = 0;
        bp2PosY = -24;

        // The panel height reaches the bottom of the second blueprint row plus 38: for bpGroupPosY
        // -138 and bp2PosY -24, it is 138 + 24 + 38 = 200.
        selfRect.sizeDelta = new Vector2(230f, -bpGroupPosY - bp2PosY + 38);
    }

    /// <summary>
    /// Animates both groups each frame. The opened timers grow while a group is expanded and drop
    /// to 0 as soon as it collapses. The first rows ease toward their targets by halving the
    /// remaining distance, and everything below them is re-derived from those rows, so the panel
    /// height follows the animation.
    /// </summary>
    public void UpdateRects()
    {
        //
        // opened time
        //
        if (displayGroupExpand) display_opened_time += Time.deltaTime; else display_opened_time = 0;
        if (blueprintGroupExpand) bp_opened_time += Time.deltaTime; else bp_opened_time = 0;

        //
        // canvas group alpha
        //
        display1CanvasGroup.alpha = Mathf.Clamp01((display_opened_time - 0.1f) * 5);
        bp1CanvasGroup.alpha = Mathf.Clamp01((bp_opened_time - 0.1f) * 5);
        
        // A group becomes interactable after 0.2 s, when its alpha has reached (0.2 - 0.1) * 5 =
        // 0.5; the alpha itself stays 0 until 0.1 s and reaches 1 at 0.3 s. Collapsing resets the
        // timer, so alpha and interactivity drop at once.
        display1CanvasGroup.interactable = display_opened_time > 0.2f;
        bp1CanvasGroup.interactable = bp_opened_time > 0.2f;

        //
        // set gameobject active condition
        //
        displayToggleRectTrans1.gameObject.SetActive(displayGroupExpand);
        // The first row of each group is active only while that group is expanded, so collapsing
        // hides it immediately while the rows below ease back up.
        bpRectTrans1.gameObject.SetActive(blueprintGroupExpand);

        //
        // pos target
        //
        display1PosY = Mathf.Lerp(display1PosY, displayGroupExpand? -24: 0, 0.5f);
        // display1PosY has just moved halfway toward its target: expanding from 0, it goes -12,
        // -18, -21 and so on toward -24. When expanded, the spacing below is 28, giving final rows
        // of -24, -52, -80 and -108 and a height of 136; when collapsed, the rows return to 0,
        // -24, -52 and -80 with a height of 108.
        display2PosY = displayGroupExpand? display1PosY - 28: display1PosY - 24;
        display3PosY = display2PosY - 28;
        display4PosY = display3PosY - 28;
        displayGroupHeight = -display4PosY + 28;
        bpGroupPosY = displayGroupRectTrans.anchoredPosition.y - displayGroupHeight;

        // The blueprint rows ease the same way: their expanded targets are -28 and -56 and their
        // collapsed targets 0 and -24, so the blueprint group alone adds 32 to the panel height
        // when it expands.
        bp1PosY = Mathf.Lerp(bp1PosY, blueprintGroupExpand? -28: 0, 0.5f);
        bp2PosY = blueprintGroupExpand? bp1PosY - 28: bp1PosY - 24;
        
        selfRect.sizeDelta = new Vector2(230f, -bpGroupPosY - bp2PosY + 38);
    }

    /// <summary>
    /// A button is enabled only when layersIdBased holds a layer whose id equals that button's id;
    /// for example, index 2 needs layersIdBased[3].id == 3. While no DysonSphere is viewed, nothing
    /// is refreshed and the buttons keep their last state.
    /// </summary>
    public void UpdateIndexButtons()
    {
        DysonSphere dysonSphere = editor.selection.viewDysonSphere;
        if (dysonSphere != null)
        {
            DysonSphereLayer[] layerSorted = dysonSphere.layersIdBased;
            for (int i = 0; i < layerButtons.Length; i++)
            {
                if (layerButtons[i] == null) continue;
                bool filled = (layerSorted != null && layerSorted[i + 1] != null && layerSorted[i + 1].id == i + 1);
                layerButtons[i].button.interactable = filled;
                layerButtons[i].highlighted = editor.selection.IsLayerSelected(i + 1);
                layerButtonsImg[i].sprite = editor.IsRender(i + 1, false, true) ? buttonDefaultSprite : buttonHollowSprite;
            }
            // Remove needs at least one selected layer; add is disabled once every id slot up to
            // layerButtons.Length is filled.
            layerRmvButton.button.interactable = editor.selection.selectedLayers.Count > 0;
            layerAddButton.button.interactable = !layerFull;
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// obj is the layer id stored in the button's data by _OnRegEvent.
    /// </summary>
    public void OnShellLayerButtonLeftClick(int obj)
    {
        editor.selection.OnLayerButtonClick(obj);
    }

    /// <summary>
    /// A right click flips the E render state of the clicked layer if that slot exists. Then, when
    /// a single layer is selected, it opens or closes the toolbox according to the clicked layer's
    /// new state, not the selected layer's.
    /// </summary>
    public void OnShellLayerButtonRightClick(int obj)
    {
        if (editor.selection.viewDysonSphere.layersIdBased[obj] != null)
        {
            editor.SwitchRenderState(obj, false, true);
        }

        if (editor.selection.singleSelectedLayer != null)
        {
            if (!editor.IsRender(obj, false, true))
            {
                controlPanel.toolbox._Close();
            }
            else
            {
                controlPanel.toolbox._Open();
            }
        }

        UpdateDisplayToggleSprite();
    }

    public void OnLayerAddClick(int obj)
    {
        // The selection is cleared before the add-layer dialogue opens.
        editor.selection.ClearAllSelection();
        controlPanel.addLayerDialogue._Open();
    }

    /// <summary>
    /// Removes each non-null selected layer from the viewed sphere. For every removed id, it then
    /// switches on whichever of the E and G render states is off, and finally clears the selection.
    /// With no viewed sphere, nothing happens beyond UnlockFullscreenPauseOneFrame.
    /// </summary>
    public void RemoveLayer()
    {
        GameMain.UnlockFullscreenPauseOneFrame();
        if (editor.selection.viewDysonSphere != null)
        {
            List<int> list = new List<int>();
            foreach (DysonSphereLayer layer in editor.selection.selectedLayers)
            {
                if (layer != null)
                {
                    list.Add(layer.id);
                    editor.selection.viewDysonSphere.RemoveLayer(layer);
                }
            }
            if (list.Count > 0)
            {
                foreach (int i in list)
                {
                    if (!editor.IsRender(i, false, true))
                    {
                        editor.SwitchRenderState(i, false, true);
                    }
                    if (!editor.IsRender(i, false, false))
                    {
                        editor.SwitchRenderState(i, false, false);
                    }
                }
            }
            editor.selection.ClearAllSelection();
        }
    }

    /// <summary>
    /// Strips all structures from every selected layer, then removes those layers through
    /// RemoveLayer, which also clears the selection. A null selection list skips both steps.
    /// </summary>
    public void ClearAndRemoveLayer()
    {
        var s = editor.selection.selectedLayers;
        if (s == null) return;
        foreach (var layer in s)
        {
            layer.RemoveAllStructure();
        }

        RemoveLayer();
    }

    /// <summary>
    /// If any selected layer has nodes, frames or shells, this stops and shows a message box with
    /// ClearAndRemoveLayer as its callback. Only when every selected layer is empty are they
    /// removed immediately.
    /// </summary>
    public void OnLayerRemoveClick(int obj)
    {
        foreach (var layer in editor.selection.selectedLayers)
        {
            if (layer.nodeCount > 0 || layer.frameCount > 0 || layer.shellCount > 0)
            {
                UIMessageBox.Show(
                    "删除层级非空标题".Translate(),
                    "删除层级非空描述".Translate(),
                    "取消".Translate(), "确定".Translate(), 1,
                    null,
                    ClearAndRemoveLayer);
                VFAudio.Create("ui-error", null, Vector3.zero, true);
                return;
            }
        }

        RemoveLayer();
    }

    /// <summary>
    /// Layers failing CheckLayerNodeCount are refused with a message. Otherwise a SingleLayer code
    /// is generated and, if valid, copied to the clipboard; CheckCopyBoard runs after generation
    /// whether or not the code was valid.
    /// </summary>
    public void OnCopyClick1(int obj)
    {
        if (!blueprintGroupExpand) return;

        if (!editor.selection.singleSelectedLayer.CheckLayerNodeCount())
        {
            UIMessageBox.Show("戴森球数据不正确蓝图标题".Translate(), "戴森球数据不正确蓝图描述".Translate(), "确定".Translate(), 3, null);
            return;
        }

        editor.GenerateBlueprintCode(EDysonBlueprintType.SingleLayer);
        if (editor.blueprint.isValid(EDysonBlueprintType.SingleLayer))
        {
            GUIUtility.systemCopyBuffer = editor.blueprint.dataString;
            UIMessageBox.Show("戴森球蓝图复制成功标题".Translate(), "戴森层级蓝图复制成功描述".Translate(), "确定".Translate(), 0, null);
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        }
        else
        {
            VFAudio.Create("ui-error", null, Vector3.zero, true);
        }

        editor.CheckCopyBoard();
    }

    /// <summary>
    /// There are three outcomes. A layer with nodes refuses the paste and offers no callback. A
    /// layer with cell colors shows a different message box that still offers
    /// ApplySingleLayerBlueprint. Any other layer gets a plain confirmation with that same
    /// callback.
    /// </summary>
    void OnPasteClick1(int obj)
    {
        if (!blueprintGroupExpand) return;
        if (editor.selection.singleSelectedLayer.nodeCount > 0)
        {
            string messageBoxText = string.Format("戴森球蓝图非空描述".Translate(), "层级".Translate());
            UIMessageBox.Show("戴森球蓝图非空标题".Translate(), messageBoxText.Translate(),
                "确定".Translate(), 1, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
        }else if (editor.selection.singleSelectedLayer.cellColors != null)
        {
            string messageBoxText = string.Format("戴森球蓝图网格画布覆盖描述".Translate(), "层级".Translate());
            UIMessageBox.Show("戴森球蓝图网格画布覆盖标题".Translate(), messageBoxText, "取消".Translate(), "确定".Translate(), 2,
                null, ApplySingleLayerBlueprint);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
        }
        else
        {
            UIMessageBox.Show("使用戴森球蓝图确认标题".Translate(), "粘贴戴森层级蓝图代码描述".Translate(), "取消".Translate(), "确定".Translate(), 2,
                null, ApplySingleLayerBlueprint);
        }
    }

    /// <summary>
    /// Reads the clipboard again at confirmation time, so it imports whatever the clipboard holds
    /// then; an empty clipboard returns silently. FromBase64String receives the viewed sphere and
    /// the selected layer as its targets.
    /// </summary>
    public void ApplySingleLayerBlueprint()
    {
        string systemCopyBuffer = GUIUtility.systemCopyBuffer;
        if (string.IsNullOrEmpty(systemCopyBuffer))
        {
            return;
        }
        GameMain.UnlockFullscreenPauseOneFrame();

        DysonBlueprintData dysonBlueprintData = new DysonBlueprintData();
        DysonBlueprintDataIOError error = dysonBlueprintData.FromBase64String(
            systemCopyBuffer, EDysonBlueprintType.SingleLayer,
            editor.selection.viewDysonSphere, editor.selection.singleSelectedLayer);
        // On success, only a sound is played; unlike ApplyDysonLayersBlueprint, no follow-up
        // method is called.
        if (error == DysonBlueprintDataIOError.OK)
        {
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
            return;
        }

        if (error == DysonBlueprintDataIOError.StressExceed)
        {
            UIMessageBox.Show("戴森球蓝图纬度过高标题".Translate(), "戴森球蓝图纬度过高描述".Translate(), "确定".Translate(), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            return;
        }

        // Relies on the type-mismatch errors being ordered at or above TypeMismatchSphere in the
        // enum. Those errors get the type-mismatch message, which names the type that the switch
        // maps the error to; any other non-OK error falls through to the generic message.
        if (error >= DysonBlueprintDataIOError.TypeMismatchSphere)
        {
            string translateName = "";
            switch (error)
            {
                case DysonBlueprintDataIOError.TypeMismatchSphere:
                translateName = "戴森球".Translate();
                break;

                case DysonBlueprintDataIOError.TypeMismatchSwarm:
                translateName = "戴森云".Translate();
                break;
                            
                case DysonBlueprintDataIOError.TypeMismatchLayers:
                translateName = "戴森壳".Translate();
                break;
            }

            string messageBoxText = string.Format("戴森球蓝图类型不匹配描述".Translate(), translateName,
                "戴森层级".Translate());
            UIMessageBox.Show("戴森球蓝图类型不匹配标题".Translate(), messageBoxText, "确定".Translate(), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            return;
        }

        UIMessageBox.Show("戴森球蓝图错误标题".Translate(), "戴森球蓝图错误描述".Translate(), "确定".Translate(), 3, null);
        VFAudio.Create("ui-error", null, Vector3.zero, true);
    }

    /// <summary>
    /// Every non-null entry in layersIdBased, slot 0 included, must pass CheckLayerNodeCount before
    /// a Layers code is generated; the first failure shows the message and stops the copy.
    /// </summary>
    public void OnCopyClick2(int obj)
    {
        for (int i = 0; i < editor.selection.viewDysonSphere.layersIdBased.Length; i++)
        {
            DysonSphereLayer dysonSphereLayer = editor.selection.viewDysonSphere.layersIdBased[i];
            if (dysonSphereLayer != null && !dysonSphereLayer.CheckLayerNodeCount())
            {
                UIMessageBox.Show("戴森球数据不正确蓝图标题".Translate(), "戴森球数据不正确蓝图描述".Translate(), "确定".Translate(), 3, null);
                return;
            }
        }
        editor.GenerateBlueprintCode(EDysonBlueprintType.Layers);
        if (editor.blueprint.isValid(EDysonBlueprintType.Layers))
        {
            GUIUtility.systemCopyBuffer = editor.blueprint.dataString;
            UIMessageBox.Show("戴森球蓝图复制成功标题".Translate(), "戴森壳蓝图复制成功描述".Translate(), "确定".Translate(), 0, null);
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        }
        else
        {
            VFAudio.Create("ui-error", null, Vector3.zero, true);
        }

        editor.CheckCopyBoard();
    }

    /// <summary>
    /// The whole sphere must have no nodes. If any layer in layersSorted has cell colors, a
    /// different confirmation is shown, and otherwise a plain one; both offer
    /// ApplyDysonLayersBlueprint as their callback.
    /// </summary>
    void OnPasteClick2(int obj)
    {
        DysonSphere viewDysonSphere = editor.selection.viewDysonSphere;
        if (viewDysonSphere == null) return;
        if (viewDysonSphere.totalNodeCount > 0)
        {
            string messageBoxText = string.Format("戴森球蓝图非空描述".Translate(), "戴森球无空格".Translate());
            UIMessageBox.Show("戴森球蓝图非空标题".Translate(), messageBoxText, "确定".Translate(), 1, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            return;
        }

        for (int i = 0; i < viewDysonSphere.layersSorted.Length; i++)
        {
            if (viewDysonSphere.layersSorted[i] != null && viewDysonSphere.layersSorted[i].cellColors != null)
            {
                string messageBoxText = string.Format("戴森球蓝图网格画布覆盖描述".Translate(), "戴森球无空格".Translate());
                UIMessageBox.Show("戴森球蓝图网格画布覆盖标题".Translate(), messageBoxText, "取消".Translate(), "确定".Translate(), 2,
                    null, ApplyDysonLayersBlueprint);
                VFAudio.Create("ui-error", null, Vector3.zero, true);
                return;
            }
        }
        UIMessageBox.Show("使用戴森球蓝图确认标题".Translate(), "粘贴戴森壳蓝图代码描述".Translate(),
            "取消".Translate(), "确定".Translate(), 2, null, ApplyDysonLayersBlueprint);
    }

    /// <summary>
    /// Mirrors ApplySingleLayerBlueprint but targets the whole viewed sphere. The selection is
    /// cleared before the import runs, and on success OnBlueprintSuccessful is called, which has an
    /// empty body.
    /// </summary>
    public void ApplyDysonLayersBlueprint()
    {
        string systemCopyBuffer = GUIUtility.systemCopyBuffer;
        if (string.IsNullOrEmpty(systemCopyBuffer))
        {
            return;
        }
        GameMain.UnlockFullscreenPauseOneFrame();
        editor.selection.ClearAllSelection();

        DysonBlueprintData dysonBlueprintData = new DysonBlueprintData();
        DysonBlueprintDataIOError error = dysonBlueprintData.FromBase64String(
            systemCopyBuffer, EDysonBlueprintType.Layers, editor.selection.viewDysonSphere);
        if (error == DysonBlueprintDataIOError.OK)
        {
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
            OnBlueprintSuccessful();
            return;
        }

        if (error == DysonBlueprintDataIOError.StressExceed)
        {
            UIMessageBox.Show("戴森球蓝图纬度过高标题".Translate(), "戴森球蓝图纬度过高描述".Translate(), "确定".Translate(), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            return;
        }

        // Uses the same enum-ordering test as the single-layer path; here the switch names swarm
        // and single-layer mismatches.
        if (error >= DysonBlueprintDataIOError.TypeMismatchSphere)
        {
            string translateName = "";
            switch (error)
            {
                case DysonBlueprintDataIOError.TypeMismatchSwarm:
                translateName = "戴森云".Translate();
                break;
                            
                case DysonBlueprintDataIOError.TypeMismatchSingleLayer:
                translateName = "戴森层级".Translate();
                break;
            }

            string messageBoxText = string.Format("戴森球蓝图类型不匹配描述".Translate(), translateName, "戴森壳".Translate());
            UIMessageBox.Show("戴森球蓝图类型不匹配标题".Translate(), messageBoxText, "确定".Translate(), 3, null);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            return;
        }

        UIMessageBox.Show("戴森球蓝图错误标题".Translate(), "戴森球蓝图错误描述".Translate(), "确定".Translate(), 3, null);
        VFAudio.Create("ui-error", null, Vector3.zero, true);
    }

    public void OnBlueprintSuccessful()
    {
        
    }

    /// <summary>
    /// The E1 and G1 sprites show off, mixed or on according to the fraction of selected layers
    /// rendered: with 3 layers selected and 2 rendered, 2 / 3 ≈ 0.67 gives the mixed sprite.
    /// Dividing by Count is safe because this block runs only while at least one layer is selected;
    /// with nothing selected, the states keep their previous values.
    /// </summary>
    public void UpdateDisplayToggleSprite()
    {
        if (displayGroupExpand)
        {
            displayStateE1 = displayStateG1 = 0;
            foreach (var layer in editor.selection.selectedLayers)
            {
                if (layer != null)
                {
                    if (editor.IsRender(layer.id, false, true)) displayStateE1 += 1;
                    if (editor.IsRender(layer.id, false, false)) displayStateG1 += 1;
                }
            }
            displayStateE1 /= editor.selection.selectedLayers.Count;
            displayStateG1 /= editor.selection.selectedLayers.Count;
            if (displayStateG1 == 0)
            {
                displayToggleImgG1.sprite = check_off_sprite;
            }
            else if (displayStateG1 > 0 && displayStateG1 < 1)
            {
                displayToggleImgG1.sprite = check_mix_sprite;
            }
            else
            {
                displayToggleImgG1.sprite = check_on_sprite;
            }
            if (displayStateE1 == 0)
            {
                displayToggleImgE1.sprite = check_off_sprite;
            }
            else if (displayStateE1 > 0 && displayStateE1 < 1)
            {
                displayToggleImgE1.sprite = check_mix_sprite;
            }
            else
            {
                displayToggleImgE1.sprite = check_on_sprite;
            }
        }

        // A mask value of -1 shows on, 0 shows off and any other value shows mixed; the E2 and G2
        // handlers only ever write -1 or 0.
        if (editor.currentSphereEditorMaskL == -1)
        {
            displayToggleImgE2.sprite = check_on_sprite;
        }
        else if (editor.currentSphereEditorMaskL == 0)
        {
            displayToggleImgE2.sprite = check_off_sprite;
        }
        else
        {
            displayToggleImgE2.sprite = check_mix_sprite;
        }

        if (editor.currentSphereGameMaskL == -1)
        {
            displayToggleImgG2.sprite = check_on_sprite;
        }
        else if (editor.currentSphereGameMaskL == 0)
        {
            displayToggleImgG2.sprite = check_off_sprite;
        }
        else
        {
            displayToggleImgG2.sprite = check_mix_sprite;
        }

        // These two toggles read static flags, so their sprites also reflect changes made outside
        // this panel.
        hideFarSideToggleImg.sprite = UIDysonEditor.hideFarSide ? check_on_sprite : check_off_sprite;

        hideRocketToggleImg.sprite = DysonRocketRenderer.hideRocketBody ? check_on_sprite : check_off_sprite;
    }

    /// <summary>
    /// Uses displayStateE1 from the last UpdateDisplayToggleSprite. Below 1, meaning none or only
    /// some selected layers are rendered, it turns every selected layer on with SetDisplayTrue; at
    /// 1, it switches each layer's state instead. The toolbox then follows the single selected
    /// layer's render state.
    /// </summary>
    public void OnDisplayEButtonClick1(int obj)
    {
        if (displayStateE1 < 1)
        {
            foreach (var layer in editor.selection.selectedLayers)
            {
                editor.SetDisplayTrue(layer.id, false, true);
            }
        }
        else
        {
            foreach (var layer in editor.selection.selectedLayers)
            {
                editor.SwitchRenderState(layer.id, false, true);
            }
        }

        if (editor.selection.singleSelectedLayer != null)
        {
            if (!editor.IsRender(editor.selection.singleSelectedLayer.id, false, true))
            {
                controlPanel.toolbox._Close();
            }
            else
            {
                controlPanel.toolbox._Open();
            }
        }
        UpdateDisplayToggleSprite();
    }

    /// <summary>
    /// Applies the same rule to the G state, and does not touch the toolbox.
    /// </summary>
    public void OnDisplayGButtonClick1(int obj)
    {
        if (displayStateG1 < 1)
        {
            foreach (var layer in editor.selection.selectedLayers)
            {
                editor.SetDisplayTrue(layer.id, false, false);
            }
        }
        else
        {
            foreach (var layer in editor.selection.selectedLayers)
            {
                editor.SwitchRenderState(layer.id, false, false);
            }
        }
        UpdateDisplayToggleSprite();
    }

    /// <summary>
    /// -1 becomes 0, and any other value, a mixed mask included, becomes -1, so one click on a
    /// mixed mask turns it fully on. The toolbox then follows the single selected layer.
    /// </summary>
    public void OnDisplayEButtonClick2(int obj)
    {
        editor.currentSphereEditorMaskL = editor.currentSphereEditorMaskL == -1 ? 0 : -1;

        if (editor.selection.singleSelectedLayer != null)
        {
            if (!editor.IsRender(editor.selection.singleSelectedLayer.id, false, true))
            {
                controlPanel.toolbox._Close();
            }
            else
            {
                controlPanel.toolbox._Open();
            }
        }
        UpdateDisplayToggleSprite();
    }
    
    public void OnDisplayGButtonClick2(int obj)
    {
        editor.currentSphereGameMaskL = editor.currentSphereGameMaskL == -1 ? 0 : -1;

        UpdateDisplayToggleSprite();
    }

    public void OnHideFarSideButtonClick(int obj)
    {
        UIDysonEditor.hideFarSide = !UIDysonEditor.hideFarSide;
        UpdateDisplayToggleSprite();
    }

    public void OnHideRocketButtonClick(int obj)
    {
        DysonRocketRenderer.hideRocketBody = !DysonRocketRenderer.hideRocketBody;
        UpdateDisplayToggleSprite();
    }
}
