/*
 * Panel for choosing the foundation reform brush type and color. Opening attaches click handlers
 * to the color and type buttons, paints preset swatches from the built-in reform colors and custom
 * swatches from the local planet's custom colors, and caches the player's reform tool and platform
 * system. Each update fades the panel in, repaints the custom swatches and highlights the buttons
 * that match the tool's brush type and color. The panel closes itself when either the tool or the
 * platform is missing. Right- or double-clicking a custom swatch toggles a color palette whose
 * edits are written back into the custom colors and refresh the platform texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIReformSelect : ManualBehaviour
{
    [SerializeField]
    public UIButton[] colorSelectUIButtons;
    [SerializeField]
    public Image[] colorSelectImages;
    [SerializeField]
    public Image[] customAlphaImages;
    [SerializeField]
    public Image[] defaultAlphaImages;
    [SerializeField]
    public UIButton[] typeSelectUIButtons;
    [SerializeField]
    public CanvasGroup reformSelectCanvas;

    public GameObject reformTypeGroup;
    public GameObject reformColorGroup;

    /// <summary>
    /// colorPalette is the palette panel last shown, and customColIdx is the custom slot it edits,
    /// -1 when none.
    /// </summary>
    private UIColorPalettePanel colorPalette;
    private Color[] customColors;
    private BuildTool_Reform reformTool;
    private PlatformSystem platform;
    /// <summary>
    /// Starts at 0.2 and rises by 3 per second, clamped to 1.
    /// </summary>
    private float reformSelectAlpha = 0.2f;
    private int customColIdx;

    protected override void _OnCreate()
    {
    }

    protected override void _OnDestroy()
    {
        colorPalette = null;
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnOpen()
    {
        Color[] reformColors = Configs.builtin.reformColors;
        // Requires a local planet with a factory when the panel opens.
        this.customColors = GameMain.localPlanet.factory.platformSystem.reformCustomColors;

        int colorCount = this.colorSelectUIButtons.Length;
        // The last 16 buttons are custom slots, and each reads custom color idx - 16; with 32
        // buttons, button 16 shows custom color 0.
        int customColStart = colorCount - 16;

        for (int idx = 0; idx < colorCount; idx++)
        {
            // Handlers are added on every open and removed in _OnClose.
            this.colorSelectUIButtons[idx].onClick += OnColorSelectClicked;
            if (idx >= customColStart)
            {
                this.colorSelectUIButtons[idx].onRightClick += OnColorSelectCustomClicked;
                this.colorSelectUIButtons[idx].onDoubleClick += OnColorSelectCustomClicked;
                this.colorSelectImages[idx].color = this.customColors[idx - 16];
            }
            else
            {
                this.colorSelectImages[idx].color = reformColors[idx];
                Color col;

                col = this.customColors[idx];
                col.a = 1;
                this.customAlphaImages[idx].color = col;

                col = reformColors[idx];
                col.a = 1;
                this.defaultAlphaImages[idx].color = col;
            }
        }

        int typeCount = this.typeSelectUIButtons.Length;
        for (int idx = 0; idx < typeCount; idx++)
        {
            this.typeSelectUIButtons[idx].onClick += OnTypeSelectClicked;
        }

        // Resets the fade so the panel fades in from a hidden, non-interactive state.
        ResetGroupAlphas();
        this.customColIdx = -1;

        Player player = GameMain.mainPlayer;
        if (player != null)
        {
            this.reformTool = player.controller.actionBuild.reformTool;

            if (player.factory != null)
            {
                this.platform = player.factory.platformSystem;
            }
        }

    }

    protected override void _OnClose()
    {
        this.customColors = null;

        int colorCount = this.colorSelectUIButtons.Length;
        int customColStart = colorCount - 16 - 1;

        for (int idx = 0; idx < colorCount; idx++)
        {
            this.colorSelectUIButtons[idx].onClick -= OnColorSelectClicked;
            if (idx >= customColStart)
            {
                this.colorSelectUIButtons[idx].onRightClick -= OnColorSelectCustomClicked;
                this.colorSelectUIButtons[idx].onDoubleClick -= OnColorSelectCustomClicked;
            }
        }

        ResetGroupAlphas();

        this.customColIdx = -1;

        this.reformTool = null;

        CloseReformType();
        CloseReformColor();
    }

    protected override void _OnUpdate()
    {
        if (this.reformTool == null || this.platform == null)
        {
            this._Close();
            return;
        }

        // From 0.2 the alpha reaches 1 in about 0.27 s and becomes interactable above 0.8, after
        // about 0.2 s.
        this.reformSelectAlpha += Time.deltaTime * 3f;
        this.reformSelectAlpha = Mathf.Clamp(this.reformSelectAlpha, 0.2f, 1f);

        this.reformSelectCanvas.alpha = Mathf.Max(0f, this.reformSelectAlpha);
        this.reformSelectCanvas.interactable = this.reformSelectCanvas.alpha > 0.8f;

        // 刷新自定义色块的颜色
        int colorCount = this.colorSelectUIButtons.Length;
        int customColOrigin = 16;

        // Repainted every frame so palette edits show live on the swatches.
        for (int idx = customColOrigin; idx < colorCount; idx++)
        {
            int customIdx = idx - customColOrigin;
            this.colorSelectImages[idx].color = this.customColors[customIdx];

            Color col = this.customColors[customIdx];
            col.a = 1;
            this.customAlphaImages[customIdx].color = col;
        }

        // reform brush type
        int typeCount = this.typeSelectUIButtons.Length;
        for (int idx = 0; idx < typeCount; idx++)
        {
            // Brush types are 1-based: button 0 is highlighted for brushType 1.
            this.typeSelectUIButtons[idx].highlighted = (this.reformTool.brushType == idx + 1);
        }

        // reform color select
        colorCount = this.colorSelectUIButtons.Length;
        for (int idx = 0; idx < colorCount; idx++)
        {
            this.colorSelectUIButtons[idx].highlighted = (idx == this.reformTool.brushColor) || // 默认16色
                (idx == this.customColIdx + customColOrigin && this.customColIdx > 0);          // 自定义色块
        }
    }

    private void ResetGroupAlphas()
    {
        this.reformSelectAlpha = 0.2f;
        this.reformSelectCanvas.alpha = 0f;
        this.reformSelectCanvas.interactable = false;
    }

    /// <summary>
    /// Sets the brush color from the button's data, then closes any open palette unless the clicked
    /// button is the custom slot it is editing (customColIdx + 16).
    /// </summary>
    public void OnColorSelectClicked(int data)
    {
        this.reformTool.brushColor = data;

        // colorPalette 处理
        int customColor = this.customColIdx + 16;
        if (this.colorPalette != null && this.colorPalette.gameObject.activeSelf && data != customColor)
        {
            this.colorPalette.Close();
            this.customColIdx = -1;
        }
    }

    /// <summary>
    /// Clicking the slot whose palette is already open closes it instead of reopening it. The
    /// palette position is the group's screen point scaled into canvas units, raised by the group
    /// height minus 14 plus half the palette height, and rounded to whole units.
    /// </summary>
    public void OnColorSelectCustomClicked(int data)
    {
        this.reformTool.brushColor = data;

        // colorPalette 处理
        Vector2 anchoredPosition;
        int customIdx = data - 16;

        RectTransform bg = this.reformColorGroup.transform as RectTransform;
        Canvas canvas = UIRoot.instance.overlayCanvas;

        Vector3 vector3 = canvas.worldCamera.WorldToScreenPoint(bg.position);
        float localY = bg.rect.height - 14;
        localY += ((UIRoot.instance.uiGame.colorPalettePanel.transform as RectTransform).rect.height * 0.5f);

        RectTransform canvasTrans = canvas.transform as RectTransform;
        // Converts screen pixels to canvas units, e.g. a 1920-wide canvas on a 3840-pixel screen
        // gives 0.5, so screen x 1000 becomes 500.
        float canvasRatioX = canvasTrans.sizeDelta.x / Screen.width;
        float canvasRatioY = canvasTrans.sizeDelta.y / Screen.height;
        float localX = vector3.x * canvasRatioX;
        localY += vector3.y * canvasRatioY;

        anchoredPosition = bg.anchoredPosition + new Vector2(Mathf.Round(localX), Mathf.Round(localY));

        if (colorPalette != null)
        {
            if (this.colorPalette.gameObject.activeSelf && this.customColIdx == customIdx)
            {
                this.colorPalette.Close();
                this.customColIdx = -1;
                return;
            }
            else
            {
                this.customColIdx = customIdx;
                this.colorPalette = UIColorPalettePanel.Show(this.customColors[this.customColIdx],
                    anchoredPosition, true, this.customColIdx, DoColorChange);
            }
        }
        else
        {
            this.customColIdx = customIdx;
            this.colorPalette = UIColorPalettePanel.Show(this.customColors[this.customColIdx],
                anchoredPosition, true, this.customColIdx, DoColorChange);
        }
    }

    /// <summary>
    /// Palette callback that receives the slot index as a boxed int and copies the palette color
    /// into that slot; the platform texture is refreshed only when the palette reports a change.
    /// </summary>
    private void DoColorChange(object _obj)
    {
        int idx = (int)_obj;
        this.customColors[idx] = this.colorPalette.color;
        if (this.colorPalette.isColorChanged)
        {
            // 修改后的默认色给予system，用以刷新贴图
            this.platform.RefreshColorsTexture();
        }
    }

    /// <summary>
    /// Both the brush type and the decal type take the same value.
    /// </summary>
    public void OnTypeSelectClicked(int data)
    {
        this.reformTool.brushType = data;
        this.reformTool.brushDecalType = data;
    }

    /// <summary>
    /// Hides the color group and also closes any open palette, clearing the edited slot.
    /// </summary>
    public void CloseReformColor()
    {
        this.reformColorGroup.SetActive(false);
        if (colorPalette != null)
        {
            colorPalette.Close();
            customColIdx = -1;
        }
    }

    public void CloseReformType()
    {
        this.reformTypeGroup.SetActive(false);
    }
}
