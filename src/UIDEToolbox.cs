/*
 * Drives the dyson editor's tool strip. At creation it builds the grid, node, frame and shell
 * option buttons. Tool clicks are turned into editor.brushMode and a set of show flags, and each
 * update matches the option groups, the node input panel and the color palette to those flags. The
 * toolbox width, the decoration label and the color button ease toward targets that depend on
 * whether the selection has components. Colors of the selected components drive a single swatch or
 * a mixed marker, and OnColorChange writes a picked color back to them. _OnRegEvent walks the
 * button arrays filled in _OnCreate, so creation must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIDEToolbox : ManualBehaviour
{

    /// <summary>
    /// Resource path prefixes for the option icons; the icon for option i loads prefix + (i + 1),
    /// so grid option 0 uses the prefix followed by "1".
    /// </summary>
    private static string gridIconPre = "Dyson Sphere/Icons/grid-proto-icon-";
    private static string nodeIconPre = "Dyson Sphere/Icons/node-proto-icon-";
    private static string frameIconPre = "Dyson Sphere/Icons/frame-proto-icon-";
    private static string shellIconPre = "Dyson Sphere/Icons/shell-proto-icon-";

    public UIDysonEditor editor;
    public UIDEControlPanel controlPanel;

    #region Common Elements

    [SerializeField]
    public RectTransform selfRect;
    [SerializeField]
    public UIButton optionButtonPrefab;
    [SerializeField]
    public UIButton selectToolButton;
    [SerializeField]
    public UIButton removeToolButton;
    [SerializeField]
    public Text modeToolText;
    [SerializeField]
    public Text inspectToolText;
    /// <summary>
    /// Message set by ShowBrushCursorError; an empty string means no error, and _OnUpdate shows it
    /// either in the input panel or in the cursor tip.
    /// </summary>
    public String brushError = "";
    #endregion

    #region Grids
    [Header("Grids Group")]
    [SerializeField]
    public RectTransform gridOptionGroup;
    [SerializeField]
    public UIButton gridToolButton;
    [SerializeField]
    public Image gridToolButtonImg;
    [SerializeField]
    public UIButton[] gridOptionButtons;
    [SerializeField]
    public Sprite[] gridOptionSprites;
    [SerializeField]
    public UISwitch paintGridSwitch;

    /// <summary>
    /// The show flags are the wanted state, and UpdateUIElements applies them each frame; most tool
    /// handlers clear the other flags when setting one.
    /// </summary>
    private bool showGridOption = false;
    #endregion

    #region Nodes
    [Header("Node Group")]
    [SerializeField]
    public RectTransform nodeOptionGroup;
    [SerializeField]
    public UIButton nodeToolButton;
    [SerializeField]
    public UIButton[] nodeProtoButtons;
    [SerializeField]
    public UIDENodeBrushInputPanel inputPanel;
    public bool nodeBuildFlag = false;

    private bool showNodeOption = false;

    /// <summary>
    /// True while the mouse lies inside the input panel's rect; it decides where brush errors
    /// appear and whether the panel is interactable.
    /// </summary>
    public bool nodePreciseMode
    {
        get
        {
            Vector2 position = Input.mousePosition;
            Vector2 _out = Vector2.zero;

            // The mapping can fail, in which case the result is false; otherwise the local point
            // is tested against the panel's own rect.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(inputPanel.rectTrans, position, editor.uiCamera, out _out))
            {
                if (inputPanel.rectTrans.rect.Contains(_out))
                {
                    return true;
                }
            }

            return false;
        }
    }

    #endregion

    #region Frames
    [Header("Frame Group")]
    [SerializeField]
    public RectTransform frameOptionGroup;
    [SerializeField]
    public UIButton frameGeoToolButton;
    [SerializeField]
    public UIButton frameEulerToolButton;
    [SerializeField]
    public UIButton[] frameProtoButtons;

    private bool showFrameOption = false;
    #endregion

    #region Shells
    [Header("Shell Group")]
    [SerializeField]
    public RectTransform shellOptionGroup;
    [SerializeField]
    public UIButton shellToolButton;
    [SerializeField]
    public UIButton[] shellProtoButtons;

    private bool showShellOption = false;
    #endregion

    #region Decoration
    [Header("Decoration Group")]
    [SerializeField]
    public UIButton PaintModeButton;
    [SerializeField]
    public RectTransform paintModeButtonRect;
    [SerializeField]
    public UIButton colorButton;
    [SerializeField]
    public Image colorImg;
    [SerializeField]
    public Image mixImg;
    [SerializeField]
    public RectTransform colorButtonRect;
    [SerializeField]
    public CanvasGroup colorButtonCanvasGroup;
    [SerializeField]
    public RectTransform decLabelRect;
    [SerializeField]
    public UIDEColorPalettePanel colorPalette;

    /// <summary>
    /// Every layout target below (width, label width, button position and alpha) switches on this
    /// one value.
    /// </summary>
    public bool showColorButton => editor.selection.hasComponentSelection;
    public bool showColorPalette = false;
    private List<Color32> selectedComponentColors;

    #endregion

    /// <summary>
    /// The setter rounds to whole pixels and keeps the current height.
    /// </summary>
    public float selfWidth
    {
        get => selfRect.rect.width;
        set
        {
            selfRect.sizeDelta = new Vector2(Mathf.RoundToInt(value), selfRect.sizeDelta.y);
        }
    }

    public float colorButtonPosX
    {
        get => colorButtonRect.anchoredPosition.x;
        // The int cast truncates toward zero, so 59.7 becomes 59.
        set => colorButtonRect.anchoredPosition = new Vector2((int)value, colorButtonRect.anchoredPosition.y);
    }
    public float colorButtonAlpha
    {
        get => colorButtonCanvasGroup.alpha;
        set => colorButtonCanvasGroup.alpha = value;
    }
    /// <summary>
    /// Width grows by 60 when the color button shows, matching its 60 pixel shift and the 56 to 116
    /// label growth.
    /// </summary>
    private float targetSelfWidth =>
        showColorButton ? 566 : 506;
    public float decLabelWidth
    {
        get => decLabelRect.rect.width;
        set => decLabelRect.sizeDelta = new Vector2((int)value, decLabelRect.sizeDelta.y);
    }
    private float targetDecLabelWidth => showColorButton ? 116 : 56;
    private float targetColorButtonAlpha => showColorButton ? 1 : 0;
    /// <summary>
    /// When hidden the color button sits on top of the paint mode button, and when shown it sits 60
    /// to its right, so it slides out while fading in.
    /// </summary>
    private float targetColorButtonPosX
    {
        get
        {
            if (showColorButton)
            {
                return paintModeButtonRect.anchoredPosition.x + 60;
            }
            else
            {
                return paintModeButtonRect.anchoredPosition.x;
            }
        }
    }

    #region Methods: PreCommon

    /// <summary>
    /// The counts fix the array sizes. Each button stores its index in data, which the option click
    /// handlers take as a grid mode or prototype index.
    /// </summary>
    protected override void _OnCreate()
    {
        int gridOptionCount = 5;
        int nodeOptionCount = 1;
        int frameOptionCount = 3;
        int shellOptionCount = 7;

        gridOptionButtons = new UIButton[gridOptionCount];
        nodeProtoButtons = new UIButton[nodeOptionCount];
        frameProtoButtons = new UIButton[frameOptionCount];
        shellProtoButtons = new UIButton[shellOptionCount];

        for (int i = 0; i < gridOptionCount; i++)
        {
            var button = UnityEngine.Object.Instantiate(optionButtonPrefab, gridOptionGroup);
            button.data = i;
            // Buttons are 50 wide with 10 spacing, so x = i * 60 + 10; button 2 sits at 130. The
            // grid row is placed at y 10, the others at y 0.
            button.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 60 + 10, 10);
            button.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(gridIconPre + (i + 1).ToString());
            gridOptionButtons[i] = button;
            button.gameObject.SetActive(true);
        }
        // Group width = n * 50 + (n + 1) * 10; for 5 grid buttons that is 250 + 60 = 310. The grid
        // group is 90 high, the others 70.
        gridOptionGroup.sizeDelta = new Vector2((gridOptionCount * 50) + ((gridOptionCount + 1) * 10), 90);

        for (int i = 0; i < nodeOptionCount; i++)
        {
            var button = UnityEngine.Object.Instantiate(optionButtonPrefab, nodeOptionGroup);
            button.data = i;
            button.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 60 + 10, 0);
            button.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(nodeIconPre + (i + 1).ToString());
            nodeProtoButtons[i] = button;
            button.gameObject.SetActive(true);
        }
        nodeOptionGroup.sizeDelta = new Vector2((nodeOptionCount * 50) + ((nodeOptionCount + 1) * 10), 70);

        for (int i = 0; i < frameOptionCount; i++)
        {
            var button = UnityEngine.Object.Instantiate(optionButtonPrefab, frameOptionGroup);
            button.data = i;
            button.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 60 + 10, 0);
            button.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(frameIconPre + (i + 1).ToString());
            frameProtoButtons[i] = button;
            button.gameObject.SetActive(true);
        }
        frameOptionGroup.sizeDelta = new Vector2((frameOptionCount * 50) + ((frameOptionCount + 1) * 10), 70);

        for (int i = 0; i < shellOptionCount; i++)
        {
            var button = UnityEngine.Object.Instantiate(optionButtonPrefab, shellOptionGroup);
            button.data = i;
            button.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 60 + 10, 0);
            button.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(shellIconPre + (i + 1).ToString());
            shellProtoButtons[i] = button;
            button.gameObject.SetActive(true);
        }
        shellOptionGroup.sizeDelta = new Vector2((shellOptionCount * 50) + ((shellOptionCount + 1) * 10), 70);


        // The input panel follows the toolbox's own lifecycle: created here, then initialised,
        // freed and destroyed in the matching methods.
        inputPanel._Create();
    }
    /// <summary>
    /// The arrays are nulled after their buttons are destroyed, so a second call skips the loops.
    /// </summary>
    protected override void _OnDestroy()
    {
        inputPanel._Destroy();


        if (gridOptionButtons != null)
        {
            for (int i = 0; i < gridOptionButtons.Length; i++)
            {
                UnityEngine.Object.Destroy(gridOptionButtons[i].gameObject);
            }
            gridOptionButtons = null;
        }

        if (nodeProtoButtons != null)
        {
            for (int i = 0; i < nodeProtoButtons.Length; i++)
            {
                UnityEngine.Object.Destroy(nodeProtoButtons[i].gameObject);
            }
            nodeProtoButtons = null;
        }

        if (frameProtoButtons != null)
        {
            for (int i = 0; i < frameProtoButtons.Length; i++)
            {
                UnityEngine.Object.Destroy(frameProtoButtons[i].gameObject);
            }
            frameProtoButtons = null;
        }

        if (shellProtoButtons != null)
        {
            for (int i = 0; i < shellProtoButtons.Length; i++)
            {
                UnityEngine.Object.Destroy(shellProtoButtons[i].gameObject);
            }
            shellProtoButtons = null;
        }

    }
    /// <summary>
    /// The color list is allocated here and dropped in _OnFree; UpdateColor and UpdateUIElements
    /// read it, so they depend on init having run.
    /// </summary>
    protected override bool _OnInit()
    {
        inputPanel._Init(this);
        selectedComponentColors = new List<Color32>();
        return true;
    }
    protected override void _OnFree()
    {
        inputPanel._Free();
        selectedComponentColors.Clear();
        selectedComponentColors = null;
    }
    /// <summary>
    /// data is reset to the array index before each option handler is attached.
    /// </summary>
    protected override void _OnRegEvent()
    {
        selectToolButton.onClick += this.OnSelectToolButtonClick;
        removeToolButton.onClick += this.OnRemoveToolButtonClick;

        gridToolButton.onClick += this.OnGridToolButtonClick;

        for (int i = 0; i < gridOptionButtons.Length; i++)
        {
            gridOptionButtons[i].data = i;
            gridOptionButtons[i].onClick += this.OnGridOptionButtonClick;
        }

        nodeToolButton.onClick += this.OnNodeToolButtonClick;

        for (int i = 0; i < nodeProtoButtons.Length; i++)
        {
            nodeProtoButtons[i].data = i;
            nodeProtoButtons[i].onClick += this.OnNodeOptionButtonClick;
        }

        frameGeoToolButton.onClick += this.OnFrameGeoToolButtonClick;
        frameEulerToolButton.onClick += this.OnFrameEulerToolButtonClick;

        for (int i = 0; i < frameProtoButtons.Length; i++)
        {
            frameProtoButtons[i].data = i;
            frameProtoButtons[i].onClick += this.OnFrameOptionButtonClick;
        }

        shellToolButton.onClick += this.OnShellToolButtonClick;

        for (int i = 0; i < shellProtoButtons.Length; i++)
        {
            shellProtoButtons[i].data = i;
            shellProtoButtons[i].onClick += this.OnShellOptionButtonClick;
        }

        PaintModeButton.onClick += this.OnPaintButtonClick;
        colorButton.onClick += this.OnColorPaletteButtonClick;

    }
    /// <summary>
    /// Detaches the same handlers that _OnRegEvent attached; it walks the button arrays, so it has
    /// to run while they are still set, before _OnDestroy nulls them.
    /// </summary>
    protected override void _OnUnregEvent()
    {
        selectToolButton.onClick -= this.OnSelectToolButtonClick;
        removeToolButton.onClick -= this.OnRemoveToolButtonClick;
        gridToolButton.onClick -= this.OnGridToolButtonClick;

        for (int i = 0; i < gridOptionButtons.Length; i++)
        {
            gridOptionButtons[i].data = i;
            gridOptionButtons[i].onClick -= this.OnGridOptionButtonClick;
        }

        nodeToolButton.onClick -= this.OnNodeToolButtonClick;

        for (int i = 0; i < nodeProtoButtons.Length; i++)
        {
            nodeProtoButtons[i].data = i;
            nodeProtoButtons[i].onClick -= this.OnNodeOptionButtonClick;
        }

        frameGeoToolButton.onClick -= this.OnFrameGeoToolButtonClick;
        frameEulerToolButton.onClick -= this.OnFrameEulerToolButtonClick;

        for (int i = 0; i < frameProtoButtons.Length; i++)
        {
            frameProtoButtons[i].data = i;
            frameProtoButtons[i].onClick -= this.OnFrameOptionButtonClick;
        }

        shellToolButton.onClick -= this.OnShellToolButtonClick;

        for (int i = 0; i < shellProtoButtons.Length; i++)
        {
            shellProtoButtons[i].data = i;
            shellProtoButtons[i].onClick -= this.OnShellOptionButtonClick;
        }

        PaintModeButton.onClick -= this.OnPaintButtonClick;
        colorButton.onClick -= this.OnColorPaletteButtonClick;
    }

    /// <summary>
    /// Layout is snapped straight to its targets instead of eased, so the toolbox opens at its
    /// final size. Brush mode returns to None and the grid options start hidden.
    /// </summary>
    protected override void _OnOpen()
    {
        editor.brushMode = UIDysonEditor.EBrushMode.None;
        showGridOption = false;

        selfWidth = targetSelfWidth;
        decLabelWidth = targetDecLabelWidth;
        colorButtonPosX = targetColorButtonPosX;
        colorButtonAlpha = targetColorButtonAlpha;
    }
    /// <summary>
    /// All show flags are cleared so a reopen starts with no group or palette. The tip, input panel
    /// and palette are closed here directly rather than left to UpdateUIElements.
    /// </summary>
    protected override void _OnClose()
    {
        showNodeOption = showFrameOption = showShellOption = showGridOption = showColorPalette = false;

        controlPanel.brushCursorErrorTip._Close();
        inputPanel._Close();
        colorPalette._Close();

    }

    protected override void _OnUpdate()
    {
        // The X key acts like clicking the remove tool, toggling between Remove and Select; the
        // argument is not used.
        if (Input.GetKeyDown(KeyCode.X))
        {
            OnRemoveToolButtonClick(0);
        }
        // This may close the toolbox itself when there is no single selected layer.
        UpdateUIElements();
        inputPanel._Update();

        // Over the input panel the error shows in the panel and the cursor tip closes. Elsewhere
        // the panel error is cleared and the tip shows the error only if it is non-empty.
        if (nodePreciseMode)
        {
            controlPanel.brushCursorErrorTip._Close();
            inputPanel.SetError(brushError);
        }
        else
        {
            inputPanel.SetError("");
            if (!string.IsNullOrEmpty(brushError))
            {
                controlPanel.brushCursorErrorTip.SetText(brushError);
            }
            else
            {
                controlPanel.brushCursorErrorTip._Close();
            }
        }

    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// Reconciles all widgets with the show flags and editor state once per frame. It only works
    /// while exactly one layer is selected; otherwise it closes the toolbox.
    /// </summary>
    private void UpdateUIElements()
    {
        var layer = editor.selection.singleSelectedLayer;
        var brushMode = editor.brushMode;

        if (layer != null)
        {
            // A 0.5 factor halves the remaining gap each frame: 506 toward 566 gives 536, then
            // 551. The color button uses 0.85 so it settles faster.
            selfWidth = Mathf.Lerp(selfWidth, targetSelfWidth, 0.5f);
            decLabelWidth = Mathf.Lerp(decLabelWidth, targetDecLabelWidth, 0.5f);
            colorButtonPosX = Mathf.Lerp(colorButtonPosX, targetColorButtonPosX, 0.85f);
            colorButtonAlpha = Mathf.Lerp(colorButtonAlpha, targetColorButtonAlpha, 0.85f);

            // In Select mode the node, frame and shell groups are forced off every frame, whatever
            // a handler set.
            if (brushMode == UIDysonEditor.EBrushMode.Select)
            {
                showNodeOption = showFrameOption = showShellOption = false;
            }

            // SetActive is called only when the state differs, so unchanged groups are left alone.
            if (showGridOption != gridOptionGroup.gameObject.activeSelf)
            {
                gridOptionGroup.gameObject.SetActive(showGridOption);
            }
            if (showNodeOption != nodeOptionGroup.gameObject.activeSelf)
            {
                nodeOptionGroup.gameObject.SetActive(showNodeOption);
            }
            if (showFrameOption != frameOptionGroup.gameObject.activeSelf)
            {
                frameOptionGroup.gameObject.SetActive(showFrameOption);
            }
            if (showShellOption != shellOptionGroup.gameObject.activeSelf)
            {
                shellOptionGroup.gameObject.SetActive(showShellOption);
            }
            if (showColorPalette != colorPalette.active)
            {
                if (showColorPalette)
                {
                    // The palette is placed at the color button: the button's world position goes
                    // to the screen through the UI camera, then to a local point in the control
                    // panel, raised 50 pixels.
                    Vector3 vector = editor.uiCamera.WorldToScreenPoint(colorButtonRect.position);
                    Vector2 _out;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(editor.controlPanel.selfRect, vector, editor.uiCamera, out _out);
                    colorPalette.rectTrans.anchoredPosition = _out + new Vector2(0, 50);
                    colorPalette.backgroundColor = Color.black;
                    colorPalette.syncBrush = false;
                    colorPalette._Open();
                    // The list still holds last frame's colors, because UpdateColor runs further
                    // down. The palette starts at the first component's color only if its alpha is
                    // above 127, and at white otherwise.
                    if (selectedComponentColors.Count > 0 && selectedComponentColors[0].a > 127)
                    {
                        colorPalette.color = selectedComponentColors[0];
                    }
                    else
                    {
                        colorPalette.color = Color.white;
                    }
                }
                else
                {
                    colorPalette._Close();
                }
            }

            // Losing the component selection clears the palette flag, and the palette closes on
            // the next frame's check.
            if (!showColorButton)
            {
                showColorPalette = false;
            }
            else
            {
                UpdateColor();
            }

            if (showNodeOption != inputPanel.active)
            {
                if (showNodeOption)
                {
                    inputPanel._Open();
                }
                else
                {
                    inputPanel._Close();
                }
            }

            // Tool highlights are derived from brushMode each frame, never stored on their own.
            selectToolButton.highlighted = brushMode == UIDysonEditor.EBrushMode.Select;
            nodeToolButton.highlighted = brushMode == UIDysonEditor.EBrushMode.Node;
            frameGeoToolButton.highlighted = brushMode == UIDysonEditor.EBrushMode.FrameGeo;
            frameEulerToolButton.highlighted = brushMode == UIDysonEditor.EBrushMode.FrameEuler;
            shellToolButton.highlighted = brushMode == UIDysonEditor.EBrushMode.Shell;
            removeToolButton.highlighted = brushMode == UIDysonEditor.EBrushMode.Remove;
            colorButton.highlighted = showColorPalette;

            // Only the open group's buttons are refreshed. A grid button is highlighted when its
            // index equals the layer's drawingGridMode, and the switch mirrors the layer's preview
            // state.
            if (showGridOption)
            {
                for (int i = 0; i < gridOptionButtons.Length; i++)
                {
                    gridOptionButtons[i].highlighted = layer.drawingGridMode == i;
                }

                bool gridPreview = editor.IsPreviewPaintingGrid(editor.selection.singleSelectedLayer.id);
                paintGridSwitch.isOn = gridPreview;
            }
            else if (showNodeOption)
            {
                for (int i = 0; i < nodeProtoButtons.Length; i++)
                {
                    nodeProtoButtons[i].highlighted = editor.nodeProtoId == i;
                }
            }
            else if (showFrameOption)
            {
                for (int i = 0; i < frameProtoButtons.Length; i++)
                {
                    frameProtoButtons[i].highlighted = editor.frameProtoId == i;
                }
            }
            else if (showShellOption)
            {
                for (int i = 0; i < shellProtoButtons.Length; i++)
                {
                    shellProtoButtons[i].highlighted = editor.shellProtoId == i;
                }
            }

            // The input panel is shown at half alpha and ignores input unless the mouse is over
            // it.
            inputPanel.targetAlpha = nodePreciseMode ? 1.0f : 0.5f;
            inputPanel.canvasGroup.interactable = nodePreciseMode;

            switch (brushMode)
            {
                case UIDysonEditor.EBrushMode.Node:
                    modeToolText.text = Localization.Translate("绘制蓝图点");
                    break;
                case UIDysonEditor.EBrushMode.FrameGeo:
                    modeToolText.text = Localization.Translate("绘制蓝图测地线");
                    break;
                case UIDysonEditor.EBrushMode.FrameEuler:
                    modeToolText.text = Localization.Translate("绘制蓝图经纬线");
                    break;
                case UIDysonEditor.EBrushMode.Shell:
                    modeToolText.text = Localization.Translate("绘制蓝图壳");
                    break;
                default:
                    modeToolText.text = Localization.Translate("绘制蓝图");
                    break;
            }

            // Grid modes 1 to 4 get named labels; any other value, 0 included, falls to the
            // default label.
            switch (layer.drawingGridMode)
            {
                case 1:
                    inspectToolText.text = Localization.Translate("选择工具") + "(" + Localization.Translate("经纬网格") + ")";
                    break;
                case 2:
                    inspectToolText.text = Localization.Translate("选择工具") + "(" + Localization.Translate("几何网格") + "1" + ")";
                    break;
                case 3:
                    inspectToolText.text = Localization.Translate("选择工具") + "(" + Localization.Translate("几何网格") + "2" + ")";
                    break;
                case 4:
                    inspectToolText.text = Localization.Translate("选择工具") + "(" + Localization.Translate("几何网格") + "3" + ")";
                    break;
                default:
                    inspectToolText.text = Localization.Translate("选择工具") + "(" + Localization.Translate("无网格") + ")";
                    break;
            }

            // The sprite array is indexed by drawingGridMode directly, so it needs an entry for
            // every mode a layer can hold.
            gridToolButtonImg.sprite = gridOptionSprites[layer.drawingGridMode];

            // Tool tips on buttons whose option group is open are closed each frame.
            if (showNodeOption)
            {
                nodeToolButton.CloseTip();
            }
            if (showFrameOption)
            {
                frameEulerToolButton.CloseTip();
                frameGeoToolButton.CloseTip();
            }
            if (showShellOption)
            {
                shellToolButton.CloseTip();
            }
        }
        else
        {
            this._Close();
        }
    }

    /// <summary>
    /// Rebuilds the color list in the order nodes, frames, shells, then compares each entry to the
    /// first. Equal colors show the swatch, and any difference shows the mix image.
    /// UpdateUIElements calls it only while showColorButton is true.
    /// </summary>
    public void UpdateColor()
    {
        selectedComponentColors.Clear();
        foreach (var node in editor.selection.selectedNodes)
        {
            selectedComponentColors.Add(node.color);
        }
        foreach (var frame in editor.selection.selectedFrames)
        {
            selectedComponentColors.Add(frame.color);
        }
        foreach (var shell in editor.selection.selectedShells)
        {
            selectedComponentColors.Add(shell.color);
        }

        bool allEqual = true;
        foreach (var color in selectedComponentColors)
        {
            // Every color is compared to index 0, alpha included.
            if (!ColorEuqal(color, selectedComponentColors[0]))
            {
                allEqual = false;
                break;
            }
        }
        colorImg.color = selectedComponentColors[0];
        colorImg.gameObject.SetActive(allEqual);
        mixImg.gameObject.SetActive(!allEqual);
    }

    /// <summary>
    /// Alpha is forced to 255, so the color passes the above-127 test used when the palette opens.
    /// Nodes and frames also refresh their view through viewDysonSphere.UpdateColor, while shells
    /// only get the field assigned here.
    /// </summary>
    public void OnColorChange(Color32 color)
    {
        color.a = 255;
        foreach (DysonNode node in editor.selection.selectedNodes)
        {
            node.color = color;
            editor.selection.viewDysonSphere.UpdateColor(node);
        }
        foreach (DysonFrame frame in editor.selection.selectedFrames)
        {
            frame.color = color;
            editor.selection.viewDysonSphere.UpdateColor(frame);
        }
        foreach (DysonShell shell in editor.selection.selectedShells)
        {
            shell.color = color;
        }
    }

    /// <summary>
    /// Exact per-channel equality on the four bytes.
    /// </summary>
    public bool ColorEuqal(Color32 c1, Color32 c2)
    {
        return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
    }

    public void ShowBrushCursorError(string text)
    {
        brushError = text;
    }

    /// <summary>
    /// A selection change closes the palette through the flag on the next update.
    /// </summary>
    public void OnSelectionChange()
    {
        showColorPalette = false;
    }

    #endregion

    #region Methods: Tools

    /// <summary>
    /// Toggles the grid painting view for the single selected layer; _OnRegEvent does not attach it
    /// to any button.
    /// </summary>
    public void OnViewPaintingGridButtonClick(int obj)
    {
        editor.SwitchPaintingGridView(editor.selection.singleSelectedLayer.id);
    }

    /// <summary>
    /// Toggles the palette and hides the option groups, but leaves brushMode unchanged.
    /// </summary>
    public void OnColorPaletteButtonClick(int obj)
    {
        showNodeOption = showFrameOption = showShellOption = showGridOption = false;
        showColorPalette = !showColorPalette;
    }

    public void OnSelectToolButtonClick(int obj)
    {
        showNodeOption = showFrameOption = showShellOption = showGridOption = showColorPalette = false;
        editor.brushMode = UIDysonEditor.EBrushMode.Select;
    }

    #region Grids

    /// <summary>
    /// Sets brushMode to None and toggles the grid group at once instead of waiting for the update.
    /// When opening, the switch is set to the layer's current preview state.
    /// </summary>
    public void OnGridToolButtonClick(int obj)
    {
        showNodeOption = showFrameOption = showShellOption = showColorPalette = false;
        editor.brushMode = UIDysonEditor.EBrushMode.None;

        showGridOption = !showGridOption;
        gridOptionGroup.gameObject.SetActive(showGridOption);

        if (showGridOption)
        {
            bool is_painting = editor.IsPreviewPaintingGrid(editor.selection.singleSelectedLayer.id);
            paintGridSwitch.SetToggleNoEvent(is_painting);
        }
    }

    /// <summary>
    /// Sets the first selected layer's drawingGridMode to the clicked index, then closes the grid
    /// group.
    /// </summary>
    public void OnGridOptionButtonClick(int obj)
    {
        DysonSphereLayer layer = editor.selection.selectedLayers[0];

        if (layer != null)
        {
            layer.drawingGridMode = obj;
        }

        showGridOption = false;
    }

    #endregion

    #region Nodes

    /// <summary>
    /// Clicking the active tool returns to Select; showNodeOption ends true only when Node mode is
    /// active afterwards.
    /// </summary>
    public void OnNodeToolButtonClick(int obj)
    {
        showFrameOption = showShellOption = showGridOption = showColorPalette = false;

        if (editor.brushMode == UIDysonEditor.EBrushMode.Node)
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Select;
        }
        else
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Node;
        }

        showNodeOption = editor.brushMode == UIDysonEditor.EBrushMode.Node;
    }

    public void OnNodeOptionButtonClick(int protoId)
    {
        editor.nodeProtoId = protoId;
    }

    #endregion

    #region Frames

    /// <summary>
    /// The Geo and Euler tools share one frame option group, moved under the clicked button at x
    /// 218 or 278, 60 apart. The true set just below is overwritten by the mode check at the end.
    /// </summary>
    public void OnFrameGeoToolButtonClick(int obj)
    {
        showNodeOption = showShellOption = showGridOption = showColorPalette = false;
        showFrameOption = true;

        if (editor.brushMode == UIDysonEditor.EBrushMode.FrameGeo)
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Select;
        }
        else
        {
            editor.brushMode = UIDysonEditor.EBrushMode.FrameGeo;
        }

        frameOptionGroup.anchoredPosition = new Vector2(218, 6f);
        showFrameOption = editor.brushMode == UIDysonEditor.EBrushMode.FrameGeo;
    }

    public void OnFrameEulerToolButtonClick(int obj)
    {
        showNodeOption = showShellOption = showGridOption = showColorPalette = false;

        if (editor.brushMode == UIDysonEditor.EBrushMode.FrameEuler)
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Select;
        }
        else
        {
            editor.brushMode = UIDysonEditor.EBrushMode.FrameEuler;
        }

        frameOptionGroup.anchoredPosition = new Vector2(278f, 6f);
        showFrameOption = editor.brushMode == UIDysonEditor.EBrushMode.FrameEuler;
    }

    public void OnFrameOptionButtonClick(int protoId)
    {
        editor.frameProtoId = protoId;
    }

    #endregion

    #region Shells 
    public void OnShellToolButtonClick(int obj)
    {
        showNodeOption = showFrameOption = showGridOption = showColorPalette = false;

        if (editor.brushMode == UIDysonEditor.EBrushMode.Shell)
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Select;
        }
        else
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Shell;
        }

        showShellOption = editor.brushMode == UIDysonEditor.EBrushMode.Shell;
    }

    public void OnShellOptionButtonClick(int protoId)
    {
        editor.shellProtoId = protoId;
    }

    #endregion

    #region Paint
    /// <summary>
    /// Clears the component selection and enters Paint mode; unlike the other tools it neither
    /// toggles nor clears the show flags.
    /// </summary>
    public void OnPaintButtonClick(int obj)
    {
        editor.selection.ClearComponentSelection();
        editor.brushMode = UIDysonEditor.EBrushMode.Paint;
    }
    #endregion

    #region Remove

    /// <summary>
    /// Toggles between Remove and Select, hiding every option group and the palette.
    /// </summary>
    public void OnRemoveToolButtonClick(int obj)
    {
        showNodeOption = showFrameOption = showShellOption = showGridOption = showColorPalette = false;

        if (editor.brushMode == UIDysonEditor.EBrushMode.Remove)
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Select;
        }
        else
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Remove;
        }
    }

    #endregion

    #endregion

}
