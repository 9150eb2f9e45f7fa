/*
 * Drives the Dyson sphere painting toolbox. It toggles bits 1, 2, 4 and 8 of the paint brush's
 * targetFilter from the node, frame, shell and grid buttons. Grid painting opens
 * editor.paintingGrids[layer.paintingGridMode] with the layer's cell colors. While grid painting
 * is on, the shell bit is cleared, and restore_shell_flag remembers whether to set it again when
 * grid painting ends. Each frame UpdateUIElements pushes slider strength into the brush, shows or
 * hides the palette, brush settings and grid options, and eases the super-bright switch. Changing
 * a grid that is already painted goes through a confirm box whose callback reads targetGrid.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIDEPaintingbox : ManualBehaviour
{
    [SerializeField]
    public UIDysonEditor editor;

    [SerializeField]
    public UIDysonBrush_Paint brush_paint;

    [SerializeField]
    public UIDEColorPalettePanel colorPalette;

    [SerializeField]
    public UIButton optionButtonPrefab;

    [SerializeField]
    public RectTransform colorPaletteButtonRect;

    [SerializeField]
    public UIButton colorPaletteButton;

    [SerializeField]
    public UIButton nodeButton;

    [SerializeField]
    public UIButton frameButton;

    [SerializeField]
    public UIButton shellButton;

    [SerializeField]
    public UIButton gridButton;

    [SerializeField]
    public UIButton eraserButton;

    [SerializeField]
    public Image colorPaletteImg;

    public bool showColorPalette;

    [Header("Brush Setting Group")]
    [SerializeField]
    public GameObject brushSettingPanelGO;

    [SerializeField]
    public Slider brushStrengthSlider;

    [SerializeField]
    public UIButton brushSizePlusButton;

    [SerializeField]
    public UIButton brushSizeMinusButton;

    [SerializeField]
    public Text brushSizeText;

    [SerializeField]
    public RectTransform switchHandle;

    /// <summary>
    /// The handle is placed on whole pixels and kept at y 0.
    /// </summary>
    float _handlePosX;
    public float handlePosX
    {
        get => _handlePosX;
        set
        {
            _handlePosX = value;
            switchHandle.anchoredPosition = new Vector2(Mathf.RoundToInt(value), 0f);
        }
    }
    /// <summary>
    /// The handle sits at +12 in super-bright mode and at -12 otherwise.
    /// </summary>
    public float targetHandlePosX => brush_paint.superBrightMode ? 12 : -12;

    [SerializeField]
    public Image switchBar;

    [SerializeField]
    public Color color1;

    [SerializeField]
    public Color color2;

    public Color switchBarColor
    {
        get => switchBar.color;
        set => switchBar.color = value;
    }

    public Color targetSwitchBarColor => brush_paint.superBrightMode ? color2 : color1;

    public bool showBrushSetting;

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

    private bool showGridOption;

    private DysonSphereLayer layer;
    /// <summary>
    /// This is true when enabling grid painting cleared the shell bit, so disabling grid painting
    /// sets that bit again.
    /// </summary>
    private bool restore_shell_flag;
    /// <summary>
    /// This holds the grid index chosen while the confirm box is open, for SetPaintingGrid to use.
    /// </summary>
    private int targetGrid;

    protected override void _OnCreate()
    {
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        // One option button is made per painting grid, and gridOptionSprites needs at least that
        // many entries. Buttons sit at x = i*60+10, so three grids give 10, 70 and 130. The group
        // width is num*50 + (num+1)*10, which is 190 for three grids.
        var num = editor.paintingGrids.Length;

        gridOptionButtons = new UIButton[num];
        for (var i = 0; i < num; i++)
        {
            var uiButton = Instantiate(optionButtonPrefab, gridOptionGroup);
            uiButton.data = i;
            uiButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 60 + 10, 0);
            uiButton.transform.GetChild(0).GetComponent<Image>().sprite = gridOptionSprites[i];
            gridOptionButtons[i] = uiButton;
            uiButton.gameObject.SetActive(true);
        }
        gridOptionGroup.sizeDelta = new Vector2(num * 50 + (num + 1) * 10, 70);

        // Brush strength ranges from 0.1 to 1.
        brushStrengthSlider.minValue = 0.1f;
        brushStrengthSlider.maxValue = 1f;

        return true;
    }

    protected override void _OnFree()
    {
        if (gridOptionButtons != null)
        {
            for (var i = 0; i < gridOptionButtons.Length; i++)
            {
                Destroy(gridOptionButtons[i].gameObject);
            }
            gridOptionButtons = null;
        }
    }

    protected override void _OnRegEvent()
    {
        gridToolButton.onClick += OnGridToolButtonClick;
        for (var i = 0; i < gridOptionButtons.Length; i++)
        {
            // data carries the grid index that OnGridOptionButtonClick receives as gridMode.
            gridOptionButtons[i].data = i;
            gridOptionButtons[i].onClick += OnGridOptionButtonClick;
        }

        brushStrengthSlider.onValueChanged.AddListener(OnBrushStrengthSliderValueChange);

        brushSizePlusButton.onClick += OnBrushSizePlusButtonClick;
        brushSizeMinusButton.onClick += OnBrushSizeMiunsButtonClick;

        nodeButton.onClick += OnNodeButtonClick;
        frameButton.onClick += OnFrameButtonClick;
        shellButton.onClick += OnShellButtonClick;
        gridButton.onClick += OnGridButtonClick;
        colorPaletteButton.onClick += OnColorPaletteButtonClick;
        eraserButton.onClick += OnEraserButtonClick;
        // A right click toggles the eraser just like a left click.
        eraserButton.onRightClick += OnEraserButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        gridToolButton.onClick -= OnGridToolButtonClick;
        for (var i = 0; i < gridOptionButtons.Length; i++)
        {
            gridOptionButtons[i].data = i;
            gridOptionButtons[i].onClick -= OnGridOptionButtonClick;
        }

        brushStrengthSlider.onValueChanged.RemoveAllListeners();

        brushSizePlusButton.onClick -= OnBrushSizePlusButtonClick;
        brushSizeMinusButton.onClick -= OnBrushSizeMiunsButtonClick;

        nodeButton.onClick -= OnNodeButtonClick;
        frameButton.onClick -= OnFrameButtonClick;
        shellButton.onClick -= OnShellButtonClick;
        gridButton.onClick -= OnGridButtonClick;
        colorPaletteButton.onClick -= OnColorPaletteButtonClick;
        eraserButton.onClick -= OnEraserButtonClick;
        eraserButton.onRightClick -= OnEraserButtonClick;
    }

    protected override void _OnOpen()
    {
        layer = editor.selection.singleSelectedLayer;

        // Each opening resets strength to full and hides the grid option list.
        brushStrengthSlider.value = 1f;
        showGridOption = false;
    }

    protected override void _OnClose()
    {
        // CloseGrid reads layer.paintingGridMode, so it must run before layer is set to null.
        colorPalette._Close();
        CloseGrid();
        layer = null;

        showColorPalette = false;
        showBrushSetting = false;

        editor.brushMode = UIDysonEditor.EBrushMode.Select;
    }

    protected override void _OnUpdate()
    {
        UpdateUIElements();
    }

    private void UpdateUIElements()
    {
        var brush = editor.brush_paint;
        var brushFilter = editor.brush_paint.targetFilter;

        // Brush settings follow grid mode each frame. An open grid option list hides them further
        // down.
        showBrushSetting = brush.isGridMode;

        brush.strength = brushStrengthSlider.value;

        // --- 颜色控制器
        if (showColorPalette != colorPalette.active)
        {
            if (showColorPalette)
            {
                var screenPoint = editor.uiCamera.WorldToScreenPoint(colorPaletteButtonRect.position);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(editor.controlPanel.selfRect, screenPoint, editor.uiCamera, out var temp);
                colorPalette.rectTrans.anchoredPosition = temp + new Vector2(0, 50);
                colorPalette.backgroundColor = Color.white;
                colorPalette.syncBrush = true;
                colorPalette._Open();
            }
            else
            {
                colorPalette._Close();
            }
        }
        // --- 颜色控制器

        // --- 是否显示网格按钮组
        if (showGridOption)
        {
            for (var i = 0; i < gridOptionButtons.Length; i++)
            {
                // This highlights the option matching the layer's current grid.
                gridOptionButtons[i].highlighted = layer.paintingGridMode == i;
            }
            showBrushSetting = false;
        }

        brushSettingPanelGO.SetActive(showBrushSetting);
        gridOptionGroup.gameObject.SetActive(showGridOption);
        // --- 是否显示笔刷设置,以及隐藏网格按钮组

        nodeButton.highlighted = (brushFilter & 1) > 0;
        // Filter bits: 1 node, 2 frame, 4 shell, 8 grid. Each button lights when its bit is set.
        frameButton.highlighted = (brushFilter & 2) > 0;
        shellButton.highlighted = (brushFilter & 4) > 0;
        gridButton.highlighted = (brushFilter & 8) > 0;
        eraserButton.highlighted = brush.eraseMode;

        if (showBrushSetting)
        {
            brushSizeText.text = brush_paint.size.ToString();
            // Plus is hidden at the maximum size and minus at size 1, so the buttons keep size
            // within 1..max.
            brushSizePlusButton.gameObject.SetActive(brush_paint.size < brush_paint.maxPainterBrushSize);
            brushSizeMinusButton.gameObject.SetActive(brush_paint.size > 1);

            handlePosX = Lerp.Tween(handlePosX, targetHandlePosX, 20f);
            switchBarColor = Lerp.Tween(switchBarColor, targetSwitchBarColor, 20f);
        }

        // paintingGridMode indexes both gridOptionSprites and editor.paintingGrids, so both must
        // cover every mode.
        gridToolButtonImg.sprite = gridOptionSprites[layer.paintingGridMode];

        colorPaletteImg.color = brush.paint;

        if (showColorPalette)
        {
            colorPaletteButton.CloseTip();
        }
    }

    /// <summary>
    /// 显示选中类型对应的涂色材质
    /// </summary>
    public void OpenGrid()
    {
        // The layer's stored cell colors are used when present, and their length must equal the
        // grid's cellCount. Otherwise the grid gets a new array of cellCount default colors.
        var uiDysonPaintingGrid = editor.paintingGrids[layer.paintingGridMode];
        if (layer.cellColors != null)
        {
            Assert.True(layer.cellColors.Length == uiDysonPaintingGrid.cellCount);
            uiDysonPaintingGrid.cellColors = layer.cellColors;
        }
        else
        {
            uiDysonPaintingGrid.cellColors = new Color32[uiDysonPaintingGrid.cellCount];
        }
        uiDysonPaintingGrid._Open();
    }

    /// <summary>
    /// 隐藏当前网格
    /// </summary>
    public void CloseGrid()
    {
        // This closes the grid for the layer's current mode, so it must be called before that mode
        // changes.
        editor.paintingGrids[layer.paintingGridMode]._Close();
    }

    /// <summary>
    /// 发生层选中变化时
    /// </summary>
    public void OnSelectionChange()
    {
        // While grid editing, the old layer's grid is closed before switching layers and the new
        // layer's grid is opened after.
        if (editor.isPaintingGridEditing)
        {
            CloseGrid();
            layer = editor.selection.singleSelectedLayer;
            OpenGrid();
        }
        else
        {
            layer = editor.selection.singleSelectedLayer;
        }
    }

    public void OnBrushPanelCloseButtonClick(int obj)
    {
        brushSettingPanelGO.SetActive(false);
        showBrushSetting = false;
    }

    public void OnBrushStrengthSliderValueChange(float val)
    {
        brushStrengthSlider.value = val;
    }

    public void OnBrushSizePlusButtonClick(int obj)
    {
        brush_paint.size++;
    }

    public void OnBrushSizeMiunsButtonClick(int obj)
    {
        brush_paint.size--;
    }

    public void OnSuperBrightnessButtonClick(int obj)
    {
        // Flipping this moves the switch handle and color targets that UpdateUIElements eases
        // toward.
        brush_paint.superBrightMode = !brush_paint.superBrightMode;
    }

    // 显示调色盘界面
    public void OnColorPaletteButtonClick(int obj)
    {
        // Opening or closing the palette also hides brush settings and leaves erase mode.
        showColorPalette = !showColorPalette;
        showBrushSetting = false;

        editor.brush_paint.eraseMode = false;
    }

    public void OnNodeButtonClick(int obj)
    {
        // XOR flips a single filter bit, so each click toggles that target.
        editor.brush_paint.targetFilter ^= 1;
    }

    public void OnFrameButtonClick(int obj)
    {
        editor.brush_paint.targetFilter ^= 2;
    }

    public void OnShellButtonClick(int obj)
    {
        // During grid editing, the shell button also flips bit 8, hides the grid options and
        // closes the grid.
        editor.brush_paint.targetFilter ^= 4;
        if (editor.isPaintingGridEditing)
        {
            editor.brush_paint.targetFilter ^= 8;
            showGridOption = false;
            CloseGrid();
        }
    }

    public void OnGridButtonClick(int obj)
    {
        SwitchPaintingGrid();
    }

    public void SwitchPaintingGrid()
    {
        // After bit 8 is flipped, isGridMode decides whether to open or close the grid.
        editor.brush_paint.targetFilter ^= 8;

        if (editor.brush_paint.isGridMode)
        {
            OpenGrid();
            if ((editor.brush_paint.targetFilter & 4) > 0)
            {
                editor.brush_paint.targetFilter ^= 4;
                restore_shell_flag = true;
            }
            else
            {
                restore_shell_flag = false;
            }

            // The switch snaps straight to its target so it does not ease in from a stale state.
            handlePosX = targetHandlePosX;
            switchBarColor = targetSwitchBarColor;
        }
        else
        {
            CloseGrid();
            showGridOption = false;
            // The shell bit is set again only if enabling grid painting had cleared it.
            if (restore_shell_flag)
            {
                editor.brush_paint.targetFilter ^= 4;
            }
        }
    }

    public void OnEraserButtonClick(int obj)
    {
        editor.brush_paint.eraseMode = !editor.brush_paint.eraseMode;
        editor.brush_paint.pickColorMode = false;
    }

    public void OnGridToolButtonClick(int obj)
    {
        // The first press enables grid painting with the same shell-bit handling as
        // SwitchPaintingGrid. Every press toggles the option list.
        colorPalette._Close();

        // 开启网格涂色模式
        if ((editor.brush_paint.targetFilter & 8) == 0)
        {
            editor.brush_paint.targetFilter ^= 8;
            OpenGrid();
            if ((editor.brush_paint.targetFilter & 4) > 0)
            {
                editor.brush_paint.targetFilter ^= 4;
                restore_shell_flag = true;
            }
            else
            {
                restore_shell_flag = false;
            }
        }

        // 显示可选网格
        showGridOption = !showGridOption;
        gridOptionGroup.gameObject.SetActive(showGridOption);
    }

    public void OnGridOptionButtonClick(int gridMode)
    {
        // 如果不是网格涂色模式
        if ((editor.brush_paint.targetFilter & 8) == 0)
        {
            return;
        }

        // If the current grid already holds paint, confirmation is asked first; SetPaintingGrid is
        // passed as the callback and uses the stored targetGrid.
        if (editor.paintingGrids[layer.paintingGridMode].isPainted)
        {
            targetGrid = gridMode;
            UIMessageBox.Show("确认切换戴森球涂色网格标题".Translate(), "确认切换戴森球涂色网格描述".Translate(), "取消".Translate(),
                "确定".Translate(), 2, null, SetPaintingGrid);
        }
        else
        {
            if (layer != null)
            {
                // If the grid is unpainted, the switch happens at once: the old grid is closed,
                // painting data cleared, the mode set and the new grid opened.
                CloseGrid();
                layer.SetPaintingData(null);
                layer.SetPaintingGrid(gridMode);
                OpenGrid();
            }
            showGridOption = false;
            gridOptionGroup.gameObject.SetActive(showGridOption);
        }
    }

    public void SetPaintingGrid()
    {
        // CloseGrid runs first because it is keyed to the old mode, before SetPaintingGrid changes
        // it.
        CloseGrid();
        layer.SetPaintingData(null);
        layer.SetPaintingGrid(targetGrid);
        OpenGrid();
        showGridOption = false;
    }
}
