/*
 * Drives a color-picker panel where a hue ring, a rotating saturation/value triangle, four H/S/V/A
 * slider bars, four numeric fields and a hex field all edit one color. The color is held twice:
 * _color as RGBA bytes and hsva_tmp as integers (hue 0–360, the others 0–100). Each edit path
 * updates both and then calls OnRGBAChanged, which rewrites the fields and moves the handles from
 * hsva_tmp. Each frame Update reads the numeric fields, hit-tests a fresh click with CheckMouseIn
 * to pick one drag target, feeds the held mouse to that target's ChangeHSVA method, filters and
 * applies the hex field, and may call the caller's Response. Show opens the shared panel, resets
 * it through Open and then applies the starting color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// UI面板：颜色调色盘
/// </summary>
public class UIColorPalettePanel : MonoBehaviour
{
    [SerializeField]
    public Image hueCircleBar;//色相环的拖曳条
    [SerializeField]
    public Image paletteBar;//色板的拖曳条
    [SerializeField]
    public Image paletteHueImage;//整体图像的底色：H色
    [SerializeField]
    public Image SHueImage;//S图像底色：H色
    [SerializeField]
    public Image SValueImage;//S图像上面的遮罩：B色
    [SerializeField]
    public Image VHueImage;//V图像底色：H色
    [SerializeField]
    public Image AHueImage;//A图像底色：HSVA色
    [SerializeField]
    public Image HFloorImage;//H色条的底板
    [SerializeField]
    public Image SFloorImage;//S色条的底板
    [SerializeField]
    public Image VFloorImage;//V色条的底板
    [SerializeField]
    public Image AFloorImage;//A色条的底板
    [SerializeField]
    public Text HText;//H的文本
    [SerializeField]
    public Text SText;//S的文本
    [SerializeField]
    public Text VText;//V的文本
    [SerializeField]
    public Text AText;//A的文本
    [SerializeField]
    public InputField HInputField;//H的输入字段
    [SerializeField]
    public InputField SInputField;//S的输入字段
    [SerializeField]
    public InputField VInputField;//V的输入字段
    [SerializeField]
    public InputField AInputField;//A的输入字段
    [SerializeField]
    public InputField hexaDecInputField;//十六进制透明的输入字段
    [SerializeField]
    public UIButton paletteBarUIButton;
    [SerializeField]
    public UIButton HUIButton;
    [SerializeField]
    public UIButton SUIButton;
    [SerializeField]
    public UIButton VUIButton;
    [SerializeField]
    public UIButton AUIButton;
    [SerializeField]
    public RectTransform hueCircleRectTrans;
    [SerializeField]
    public RectTransform paletteRectTrans;
    [SerializeField]
    public RectTransform HImageRectTrans;
    [SerializeField]
    public RectTransform SImageRectTrans;
    [SerializeField]
    public RectTransform VImageRectTrans;
    [SerializeField]
    public RectTransform AImageRectTrans;
    [SerializeField]
    public RectTransform hueCircleBarRectTrans;
    [SerializeField]
    public RectTransform paletteBarRectTrans;
    [SerializeField]
    public RectTransform HBarRectTrans;
    [SerializeField]
    public RectTransform SBarRectTrans;
    [SerializeField]
    public RectTransform VBarRectTrans;
    [SerializeField]
    public RectTransform ABarRectTrans;
    [SerializeField]
    public RectTransform paletteFixedTrans;
    /// <summary>
    /// Handle colors picked for contrast by MoveHueCircleBarFromHSVA and MovePaletteBarFromHSVA;
    /// the changing/ori pairs below are applied by SetUIColors to the active and idle slider rows.
    /// </summary>
    [SerializeField]
    public Color lightColor;
    [SerializeField]
    public Color darkColor;
    [SerializeField]
    public Color oriTextColor;
    [SerializeField]
    public Color changingTextColor;
    [SerializeField]
    public Color oriImageColor;
    [SerializeField]
    public Color changingImageColor;
    /// <summary>
    /// RGBA bytes of the current color, returned by color and color32; every edit path writes it
    /// together with hsva_tmp.
    /// </summary>
    private Color32 _color;
    /// <summary>
    /// Integer HSVA with x = hue 0..360, y = saturation, z = value and w = alpha each 0..100; the
    /// handles and numeric fields are always drawn from this, not from _color.
    /// </summary>
    private IntVector4 hsva_tmp;
    private Vector2 mousePos;
    /// <summary>
    /// Camera for screen-to-local conversions against the palette rects; taken from the overlay
    /// canvas in Open and cleared in Close.
    /// </summary>
    private Camera worldCam;
    /// <summary>
    /// Last hex text of full length; committing a shorter entry restores it.
    /// </summary>
    private string lastEndEditStr;
    
    /// <summary>
    /// Scale factors between the 0..1 floats of Color.RGBToHSV/HSVToRGB and the integers in
    /// hsva_tmp.
    /// </summary>
    public const int HUE_MAX_SIZE = 360;
    public const int SATURATION_MAX_SIZE = 100;
    public const int VALUE_MAX_SIZE = 100;
    public const int ALPHA_MAX_SIZE = 100;
    /// <summary>
    /// Used only as the ratio thickness/radius against the ring's on-screen size, so the absolute
    /// numbers never appear as pixels.
    /// </summary>
    private const int HUE_CIRCLE_RADIUS = 512;
    private const int HUE_CIRCLE_THICKNESS = 45;
    /// <summary>
    /// Fractions of the palette frame's width that place the triangle's three vertices;
    /// CheckMouseIn and MovePaletteBarFromHSVA must use them the same way so hit tests and handle
    /// placement agree.
    /// </summary>
    private const float LEFT_MARGIN_MULTIPLE = 0.2578125f;
    private const float SIDE_LENGTH_MULTIPLE = 0.1796875f;
    private const float RIGHT_POINT_MULTIPLE = 0.96875f;

    public delegate void Response(object _obj);
    private Response Resp;
    private object obj;
    /// <summary>
    /// When true, Update calls Resp(obj) every frame, so Resp has to be set for the whole time the
    /// panel is open.
    /// </summary>
    private bool updatePreTick;
    public static bool isOpened;
    /// <summary>
    /// Reuses the single panel held by UIRoot; Open runs first because it resets _color to white
    /// and clears the drag flags, so the caller's color applied afterwards survives.
    /// </summary>
    public static UIColorPalettePanel Show(Color oriColor, Vector2 anchoredPosition, bool updatePreTick, object _obj, Response resp)
    {
        UIColorPalettePanel panel = UIRoot.instance.uiGame.colorPalettePanel;
        panel.Resp = resp;
        panel.updatePreTick = updatePreTick;
        panel.Open();
        panel.obj = _obj;
        // Applying the color after Open means a start color that rounds to white changes nothing,
        // which still matches the (0,0,100,100) that Open leaves in hsva_tmp.
        panel.color = oriColor;
        (panel.transform as RectTransform).anchoredPosition = anchoredPosition;
        return panel;
    }
    /// <summary>
    /// Setting this clamps, converts to bytes and, only when a byte differs, rebuilds hsva_tmp from
    /// the float color and refreshes the whole panel.
    /// </summary>
    public Color color
    {
        get { return _color; }
        set
        {
            // Each channel is clamped to 0..1 so the byte cast below cannot wrap.
            if (value.r < 0) value.r = 0;
            else if (value.r > 1) value.r = 1;
            if (value.g < 0) value.g = 0;
            else if (value.g > 1) value.g = 1;
            if (value.b < 0) value.b = 0;
            else if (value.b > 1) value.b = 1;
            if (value.a < 0) value.a = 0;
            else if (value.a > 1) value.a = 1;
            // Adding 0.5 before the cast rounds to nearest: 0.5 gives 0.5*255+0.5 = 128.
            Color32 col = new Color32((byte)(value.r * 255 + 0.5f), (byte)(value.g * 255 + 0.5f),
                    (byte)(value.b * 255 + 0.5f), (byte)(value.a * 255 + 0.5f));
            // An unchanged byte color skips the refresh entirely, so hsva_tmp keeps its current
            // hue even for grays, where RGBToHSV would report hue 0.
            if (col.r != _color.r || col.g != _color.g || col.b != _color.b || col.a != _color.a)
            {
                _color = col;
                float h, s, b;
                Color.RGBToHSV(value, out h, out s, out b);
                // Example: h = 0.5 gives 0.5*360+0.5 = 180.5, stored as 180; alpha uses the float
                // value, not the rounded byte.
                hsva_tmp = new IntVector4((int)(h * HUE_MAX_SIZE + 0.5f), (int)(s * SATURATION_MAX_SIZE + 0.5f),
                    (int)(b * VALUE_MAX_SIZE + 0.5f), (int)(value.a * ALPHA_MAX_SIZE + 0.5f));
                OnRGBAChanged();
            }
        }
    }
    /// <summary>
    /// Same color as bytes; the setter goes through color, so clamping and the change check still
    /// apply.
    /// </summary>
    public Color32 color32
    {
        get { return _color; }
        set { color = value; }
    }

    /// <summary>
    /// Resets every drag flag, the cached ring center and both color stores to white /
    /// (0,0,100,100), then redraws the panel before isOpened is raised.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);

        _color = Color.white;
        //是否在色相环上按下按键
        hueCircleOnClick = false;
        //是否在色板上按下按键
        paletteOnClick = false;
        //是否在H色条上按下按键
        HImageOnClick = false;
        SImageOnClick = false;
        VImageOnClick = false;
        AImageOnClick = false;
        hexaDecEndEdit = false;
        isColorChanged = false;
        //色相环原点的屏幕坐标
        hCircleSPos = new Vector2();
        // The end-edit listener is paired with the RemoveListener in Close.
        hexaDecInputField.onEndEdit.AddListener(OnHexaDecimalEndEdit);
        hsva_tmp = new IntVector4(0, 0, VALUE_MAX_SIZE, ALPHA_MAX_SIZE);
        worldCam = UIRoot.instance.overlayCanvas.worldCamera;

        // Redrawing here writes the reset HSVA into the numeric fields, so the next Update parse
        // finds nothing changed.
        OnRGBAChanged();
        SetUIColors();

        isOpened = true;
    }
    /// <summary>
    /// Mirrors Open's reset, drops the caller's object and hides the panel; worldCam is nulled, so
    /// it is only valid between Open and Close.
    /// </summary>
    public void Close()
    {
        isOpened = false;
        _color = Color.white;
        //是否在色相环上按下按键
        hueCircleOnClick = false;
        //是否在色板上按下按键
        paletteOnClick = false;
        //是否在H色条上按下按键
        HImageOnClick = false;
        SImageOnClick = false;
        VImageOnClick = false;
        AImageOnClick = false;
        hexaDecEndEdit = false;
        isColorChanged = false;
        //色相环原点的屏幕坐标
        hCircleSPos = new Vector2();
        hexaDecInputField.onEndEdit.RemoveListener(OnHexaDecimalEndEdit);
        hsva_tmp = new IntVector4(0, 0, VALUE_MAX_SIZE, ALPHA_MAX_SIZE);
        worldCam = null;

        OnRGBAChanged();
        SetUIColors();
        obj = null;
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Per-frame order matters: the numeric fields are read first, then a new click is hit-tested,
    /// then the held mouse drives the chosen target, then the hex field is handled, and finally the
    /// caller is notified.
    /// </summary>
    private void Update()
    {
        //判断输入字段中的文本是否发生变化
        isColorChanged = false;
        float h;
        float s;
        float b;
        int valueInt;
        //H值
        bool hsvaOnValueChanged = false;
        // Text that does not parse leaves that component alone; parsed text is clamped and written
        // back, so typing 500 into H becomes 360 in the field.
        if (StringConversion.ToInt(HInputField.text, out valueInt))
        {
            valueInt = Mathf.Clamp(valueInt, 0, HUE_MAX_SIZE);
            HInputField.text = valueInt.ToString();
            // Only a real difference marks a change, so values that RefreshAll just wrote do not
            // trigger another refresh.
            if (hsva_tmp.x != valueInt)
            {
                hsvaOnValueChanged = true;
                hsva_tmp.x = valueInt;
            }
        }
        //S值
        if (StringConversion.ToInt(SInputField.text, out valueInt))
        {
            valueInt = Mathf.Clamp(valueInt, 0, SATURATION_MAX_SIZE);
            SInputField.text = valueInt.ToString();
            if (hsva_tmp.y != valueInt)
            {
                hsvaOnValueChanged = true;
                hsva_tmp.y = valueInt;
            }
        }
        //V值
        if (StringConversion.ToInt(VInputField.text, out valueInt))
        {
            valueInt = Mathf.Clamp(valueInt, 0, VALUE_MAX_SIZE);
            VInputField.text = valueInt.ToString();
            if (hsva_tmp.z != valueInt)
            {
                hsvaOnValueChanged = true;
                hsva_tmp.z = valueInt;
            }
        }
        //A值
        if (StringConversion.ToInt(AInputField.text, out valueInt))
        {
            valueInt = Mathf.Clamp(valueInt, 0, ALPHA_MAX_SIZE);
            AInputField.text = valueInt.ToString();
            if (hsva_tmp.w != valueInt)
            {
                hsvaOnValueChanged = true;
                hsva_tmp.w = valueInt;
            }
        }
        // Rebuilds RGBA bytes from the integer HSVA, e.g. H 120, S 100, V 50, A 100 gives (0, 0.5,
        // 0, 1) and bytes (0, 128, 0, 255).
        Color c = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        c.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(c.r * 255 + 0.5f), (byte)(c.g * 255 + 0.5f),
            (byte)(c.b * 255 + 0.5f), (byte)(c.a * 255 + 0.5f));
        if (hsvaOnValueChanged)
        {
            _color = col;
            OnRGBAChanged();
        }

        //获取单击事件
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            // A fresh press picks the single drag target for this hold, and SetUIColors highlights
            // that target's row right away.
            mousePos = Input.mousePosition;
            CheckMouseIn();
            SetUIColors();
        }
        // A pointer down on the palette handle forces a palette drag, overriding whatever
        // CheckMouseIn chose, including a ring hit.
        if (paletteBarUIButton._isPointerDown)
        {
            paletteOnClick = true;
            hueCircleOnClick = false;
        }
        //获取点击状态
        if (Input.GetKey(KeyCode.Mouse0))
        {
            //获取鼠标点击位置
            mousePos = Input.mousePosition;
            // While the button is held only one target is driven, in the same priority order as
            // CheckMouseIn; the flags stay as they are until release.
            if (hueCircleOnClick)
            {
                HueCircleBarChangeHSVA();
            }
            else if (paletteOnClick)
            {
                PaletteBarChangeHSVA();
            }
            else if (HImageOnClick)
            {
                HColorBarChangeHSVA();
            }
            else if (SImageOnClick)
            {
                SColorBarChangeHSVA();
            }
            else if (VImageOnClick)
            {
                VColorBarChangeHSVA();
            }
            else if (AImageOnClick)
            {
                AColorBarChangeHSVA();
            }
        }
        else
        {
            // Releasing the button ends every drag, so a later hold without a fresh press moves
            // nothing.
            hueCircleOnClick = false;
            paletteOnClick = false;
            HImageOnClick = false;
            SImageOnClick = false;
            VImageOnClick = false;
            AImageOnClick = false;
        }
        // Keeps only the characters 0–9 and A–F, tested one at a time after uppercasing.
        string hexText = hexaDecInputField.text.ToUpper();
        string hexTextCopy = "";
        foreach (char ch in hexText)
        {
            string str = ch.ToString();
            if (System.Text.RegularExpressions.Regex.IsMatch(str, @"(?i)^[0-9A-F]+$"))
            {
                hexTextCopy += str;
            }
        }
        // hexaDecEndEdit is raised by OnHexaDecimalEndEdit when the user commits the hex field.
        if (hexaDecEndEdit)
        {
            // Only a complete entry is parsed; a shorter one is replaced by the last complete
            // text.
            if (hexTextCopy.Length == hexaDecInputField.characterLimit)
            {
                // Moves the last two characters to the front behind '#', reversing the order
                // RefreshAll uses: "FF000080" becomes "#80FF0000" before parsing.
                hexTextCopy = "#" + hexTextCopy.Substring(6, 2) + hexTextCopy.Substring(0, 6);
                // On success _color is written directly, and hsva_tmp is rebuilt from it with the
                // same rounding as the color setter.
                if (StringConversion.ToColor32(hexTextCopy, out _color))
                {
                    Color temp_color = _color;
                    Color.RGBToHSV(temp_color, out h, out s, out b);
                    hsva_tmp = (IntVector4)new Vector4((int)(h * HUE_MAX_SIZE + 0.5f), (int)(s * SATURATION_MAX_SIZE + 0.5f),
                        (int)(b * VALUE_MAX_SIZE + 0.5f), (int)(temp_color.a * ALPHA_MAX_SIZE + 0.5f));
                    // The refresh runs while hexaDecEndEdit is still true, so RefreshAll keeps the
                    // typed hex text instead of regenerating it; the flag is cleared only
                    // afterwards.
                    OnRGBAChanged();
                    hexaDecEndEdit = false;
                }
            }
            else
            {
                hexaDecInputField.text = lastEndEditStr;
            }
        }
        else
        {
            // While not committing, the filtered text is written back each frame, so invalid
            // characters disappear as they are typed.
            hexaDecInputField.text = hexTextCopy;
        }
        if (updatePreTick)
        {
            // Passes the caller's own object back on every frame the panel updates, whether or not
            // the color changed.
            Resp(obj);
        }
    }
    //获取鼠标点击的位置
    public void CheckMouseIn()
    {
        // Hit-tests the press at mousePos against the ring, the palette triangle and the H, S, V
        // and A bars in that order and stops at the first hit; it also caches the screen geometry
        // that the drag methods read later.
        hueCircleOnClick = false;
        paletteOnClick = false;
        HImageOnClick = false;
        SImageOnClick = false;
        VImageOnClick = false;
        AImageOnClick = false;
        // The ring center is cached on every press; HueCircleBarChangeHSVA measures angles from
        // it.
        hCircleSPos = UIRoot.WorldToScreenPoint(hueCircleRectTrans.position);
        float p_1_x = mousePos.x;
        float p_1_y = mousePos.y;
        float p_2_x = hCircleSPos.x - p_1_x;
        float p_2_y = hCircleSPos.y - p_1_y;
        float t = (p_2_x * p_2_x) + (p_2_y * p_2_y);
        // Inner radius as a fraction of the outer: (512 - 90)/512 ≈ 0.824.
        float circleRadiusMul = (HUE_CIRCLE_RADIUS - HUE_CIRCLE_THICKNESS * 2) / (float)HUE_CIRCLE_RADIUS;
        Vector3 minPoint = hueCircleRectTrans.TransformPoint(hueCircleRectTrans.rect.min);
        Vector3 maxPoint = hueCircleRectTrans.TransformPoint(hueCircleRectTrans.rect.max);
        Vector2 hueCircleMinSPos = UIRoot.WorldToScreenPoint(minPoint);
        Vector2 hueCircleMaxSPos = UIRoot.WorldToScreenPoint(maxPoint);
        // The outer radius is half the ring rect's on-screen width; the test compares squared
        // distances to avoid a square root.
        float hueCircleRadius = (hueCircleMaxSPos.x - hueCircleMinSPos.x) * 0.5f;
        float hueCircleRadiusMin = hueCircleRadius * circleRadiusMul;
        // Example: outer radius 200 px gives inner ≈ 164.8 px; a click 180 px from the center has
        // t = 32400, inside 27174..40000, so it counts as a ring hit.
        hueCircleOnClick = t <= (hueCircleRadius * hueCircleRadius) && t >= (hueCircleRadiusMin * hueCircleRadiusMin);
        if (hueCircleOnClick) return;

        // The triangle vertices are rebuilt only when the ring was missed; PaletteBarChangeHSVA
        // uses whatever vertices this left behind.
        minPoint = paletteFixedTrans.TransformPoint(paletteFixedTrans.rect.min);
        maxPoint = paletteFixedTrans.TransformPoint(paletteFixedTrans.rect.max);
        Vector2 paletteFixedMinSPos = UIRoot.WorldToScreenPoint(minPoint);
        Vector2 paletteFixedMaxSPos = UIRoot.WorldToScreenPoint(maxPoint);
        float paletteFixedWidth = paletteFixedMaxSPos.x - paletteFixedMinSPos.x;
        float paletteBottomMarginLeft = paletteFixedMinSPos.x + LEFT_MARGIN_MULTIPLE * paletteFixedWidth;
        float paletteBottomMarginDown = paletteFixedMinSPos.y + SIDE_LENGTH_MULTIPLE * paletteFixedWidth * 0.5f;
        float paletteTopMarginUp = paletteFixedMaxSPos.y - SIDE_LENGTH_MULTIPLE * paletteFixedWidth * 0.5f;
        paletteBottomSPos = new Vector2(paletteBottomMarginLeft, paletteBottomMarginDown);
        paletteTopSPos = new Vector2(paletteBottomMarginLeft, paletteTopMarginUp);
        // For a 512-wide frame at (0,0) the vertices land at bottom (132, 46), top (132, 466) and
        // right (496, 256).
        paletteRightSPos = new Vector2(paletteFixedWidth * RIGHT_POINT_MULTIPLE + paletteFixedMinSPos.x, paletteFixedWidth * 0.5f + paletteFixedMinSPos.y);
        // The vertices are kept in the fixed frame's local space while the click goes into the
        // local space of paletteRectTrans, which RotatePaletteFromHSVA turns by the hue, so the
        // triangle is tested in the frame that turns with the hue.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteBottomSPos, worldCam, out paletteBottomSPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteTopSPos, worldCam, out paletteTopSPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteRightSPos, worldCam, out paletteRightSPos);
        Vector2 local = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRectTrans, mousePos, worldCam, out local);
        float clickedX = local.x;
        float clickedY = local.y;
        float side1_X = paletteBottomSPos.x - clickedX;
        float side1_Y = paletteBottomSPos.y - clickedY;
        float side2_X = paletteTopSPos.x - clickedX;
        float side2_Y = paletteTopSPos.y - clickedY;
        float side3_X = paletteRightSPos.x - clickedX;
        float side3_Y = paletteRightSPos.y - clickedY;
        // Two-dimensional cross products of the vectors from the click to each pair of vertices;
        // the click is inside when all three share a sign, and zero counts as inside, so the edges
        // are included.
        float S1_multiply_S2 = (side1_X * side2_Y) - (side2_X * side1_Y);
        float S2_multiply_S3 = (side2_X * side3_Y) - (side3_X * side2_Y);
        float S3_multiply_S1 = (side3_X * side1_Y) - (side1_X * side3_Y);
        paletteOnClick = S1_multiply_S2 * S2_multiply_S3 >= 0 && S2_multiply_S3 * S3_multiply_S1 >= 0 && S3_multiply_S1 * S1_multiply_S2 >= 0;
        if (paletteOnClick) return;
        // Each bar test is a plain screen-rectangle check, and its min/max corners are cached for
        // that bar's drag method.
        minPoint = HImageRectTrans.TransformPoint(HImageRectTrans.rect.min);
        maxPoint = HImageRectTrans.TransformPoint(HImageRectTrans.rect.max);
        HImageMinSPos = UIRoot.WorldToScreenPoint(minPoint);
        HImageMaxSPos = UIRoot.WorldToScreenPoint(maxPoint);
        // Zero offsets make the hit area exactly the bar image; raising them would widen every bar
        // test equally.
        float offsetX = 0.0f;
        float offsetY = 0.0f;
        HImageOnClick = p_1_x >= HImageMinSPos.x - offsetX && p_1_x <= HImageMaxSPos.x + offsetX && p_1_y >= HImageMinSPos.y - offsetY && p_1_y <= HImageMaxSPos.y + offsetY;
        if (HImageOnClick) return;
        minPoint = SImageRectTrans.TransformPoint(SImageRectTrans.rect.min);
        maxPoint = SImageRectTrans.TransformPoint(SImageRectTrans.rect.max);
        SImageMinSPos = UIRoot.WorldToScreenPoint(minPoint);
        SImageMaxSPos = UIRoot.WorldToScreenPoint(maxPoint);
        SImageOnClick = p_1_x >= SImageMinSPos.x - offsetX && p_1_x <= SImageMaxSPos.x + offsetX && p_1_y >= SImageMinSPos.y - offsetY && p_1_y <= SImageMaxSPos.y + offsetY;
        if (SImageOnClick) return;
        minPoint = VImageRectTrans.TransformPoint(VImageRectTrans.rect.min);
        maxPoint = VImageRectTrans.TransformPoint(VImageRectTrans.rect.max);
        VImageMinSPos = UIRoot.WorldToScreenPoint(minPoint);
        VImageMaxSPos = UIRoot.WorldToScreenPoint(maxPoint);
        VImageOnClick = p_1_x >= VImageMinSPos.x - offsetX && p_1_x <= VImageMaxSPos.x + offsetX && p_1_y >= VImageMinSPos.y - offsetY && p_1_y <= VImageMaxSPos.y + offsetY;
        if (VImageOnClick) return;
        minPoint = AImageRectTrans.TransformPoint(AImageRectTrans.rect.min);
        maxPoint = AImageRectTrans.TransformPoint(AImageRectTrans.rect.max);
        AImageMinSPos = UIRoot.WorldToScreenPoint(minPoint);
        AImageMaxSPos = UIRoot.WorldToScreenPoint(maxPoint);
        AImageOnClick = p_1_x >= AImageMinSPos.x - offsetX && p_1_x <= AImageMaxSPos.x + offsetX && p_1_y >= AImageMinSPos.y - offsetY && p_1_y <= AImageMaxSPos.y + offsetY;
        if (AImageOnClick) return;
    }
    //色相环的原点屏幕坐标
    private Vector2 hCircleSPos;
    //调色板的最上方屏幕坐标
    private Vector2 paletteTopSPos;
    //调色板的最下方屏幕坐标
    private Vector2 paletteBottomSPos;
    /// <summary>
    /// Palette triangle's right vertex, local to paletteFixedTrans like the other two vertices.
    /// </summary>
    private Vector2 paletteRightSPos;
    //H色条的最小位置
    private Vector2 HImageMinSPos;
    //H色条的最大位置
    private Vector2 HImageMaxSPos;
    //S色条的最小位置
    private Vector2 SImageMinSPos;
    //S色条的最大位置
    private Vector2 SImageMaxSPos;
    //V色条的最小位置
    private Vector2 VImageMinSPos;
    //V色条的最大位置
    private Vector2 VImageMaxSPos;
    //A色条的最小位置
    private Vector2 AImageMinSPos;
    //A色条的最大位置
    private Vector2 AImageMaxSPos;
    //是否在色相环上按下按键
    private bool hueCircleOnClick = false;
    //是否在色板上按下按键
    private bool paletteOnClick = false;
    //是否在H色条上按下按键
    private bool HImageOnClick = false;
    private bool SImageOnClick = false;
    private bool VImageOnClick = false;
    private bool AImageOnClick = false;
    /// <summary>
    /// Set by OnHexaDecimalEndEdit and cleared by Update after a successful parse; while set,
    /// RefreshAll leaves the hex field's text alone.
    /// </summary>
    private bool hexaDecEndEdit = false;
    /// <summary>
    /// Public change signal: set by RefreshAll and cleared at the start of each Update.
    /// </summary>
    public bool isColorChanged = false;
    
    //输入字段中的文本有变化执行的函数
    public void OnHexaDecimalEndEdit(string text)
    {
        // Raising the flag defers the actual parsing to Update; only full-length text is
        // remembered as the fallback.
        hexaDecEndEdit = true;
        if (hexaDecInputField.text.Length == hexaDecInputField.characterLimit)
        {
            lastEndEditStr = text;
        }
    }
    //设置ui的颜色
    public void SetUIColors()
    {
        // The row being dragged gets the changing colors and every other row gets the original
        // ones; it runs on each new press, so a row keeps its highlight after release until the
        // next press.
        if (HImageOnClick)
        {
            HFloorImage.color = changingImageColor;
            HText.color = changingTextColor;
            HInputField.textComponent.color = changingTextColor;
        }
        else
        {
            HFloorImage.color = oriImageColor;
            HText.color = oriTextColor;
            HInputField.textComponent.color = oriTextColor;
        }
        if (SImageOnClick)
        {
            SFloorImage.color = changingImageColor;
            SText.color = changingTextColor;
            SInputField.textComponent.color = changingTextColor;
        }
        else
        {
            SFloorImage.color = oriImageColor;
            SText.color = oriTextColor;
            SInputField.textComponent.color = oriTextColor;
        }
        if (VImageOnClick)
        {
            VFloorImage.color = changingImageColor;
            VText.color = changingTextColor;
            VInputField.textComponent.color = changingTextColor;
        }
        else
        {
            VFloorImage.color = oriImageColor;
            VText.color = oriTextColor;
            VInputField.textComponent.color = oriTextColor;
        }
        if (AImageOnClick)
        {
            AFloorImage.color = changingImageColor;
            AText.color = changingTextColor;
            AInputField.textComponent.color = changingTextColor;
        }
        else
        {
            AFloorImage.color = oriImageColor;
            AText.color = oriTextColor;
            AInputField.textComponent.color = oriTextColor;
        }

        // Each loop starts at index 1, so a button's first transition is never touched here.
        int HTransitionsCount = HUIButton.transitions.Length;
        int STransitionsCount = SUIButton.transitions.Length;
        int VTransitionsCount = VUIButton.transitions.Length;
        int ATransitionsCount = AUIButton.transitions.Length;
        for (int _index = 1; _index < HTransitionsCount; _index++)
        {
            UIButton.Transition transition = HUIButton.transitions[_index];
            // The hover color becomes the target's current color, and the normal color comes from
            // highlightColorOverride for the active row or pressedColor otherwise.
            transition.mouseoverColor = transition.target.color;
            transition.normalColor = HImageOnClick ? transition.highlightColorOverride : transition.pressedColor;
        }
        for (int _index = 1; _index < STransitionsCount; _index++)
        {
            UIButton.Transition transition = SUIButton.transitions[_index];
            transition.mouseoverColor = transition.target.color;
            transition.normalColor = SImageOnClick ? transition.highlightColorOverride : transition.pressedColor;
        }
        for (int _index = 1; _index < VTransitionsCount; _index++)
        {
            UIButton.Transition transition = VUIButton.transitions[_index];
            transition.mouseoverColor = transition.target.color;
            transition.normalColor = VImageOnClick ? transition.highlightColorOverride : transition.pressedColor;
        }
        for (int _index = 1; _index < ATransitionsCount; _index++)
        {
            UIButton.Transition transition = AUIButton.transitions[_index];
            transition.mouseoverColor = transition.target.color;
            transition.normalColor = AImageOnClick ? transition.highlightColorOverride : transition.pressedColor;
        }
    }
    //色相环条改变HSVA
    public void HueCircleBarChangeHSVA()
    {
        // Direction from the ring center cached by CheckMouseIn to the mouse, as a unit vector.
        Vector2 normalStartV = new Vector2(mousePos.x - hCircleSPos.x, mousePos.y - hCircleSPos.y).normalized;
        // Acos only gives 0..180, so the lower half-plane is mirrored: a mouse straight below the
        // center gives acos(0) = 90, which becomes 360 - 90 = 270.
        int angle = Mathf.RoundToInt(Mathf.Acos(normalStartV.x) * Mathf.Rad2Deg);
        // The angle != 0 guard keeps a direction pointing straight right at hue 0 rather than 360.
        if (normalStartV.y < 0 && angle != 0)
        {
            angle = HUE_MAX_SIZE - angle;
        }
        if (Mathf.RoundToInt(hsva_tmp.x) != angle)
        {
            hsva_tmp.x = angle;
        }
        // Recomputes the bytes from the full HSVA, so saturation, value and alpha carry over
        // unchanged while the hue moves.
        Color col_t = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        col_t.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(col_t.r * 255 + 0.5f), (byte)(col_t.g * 255 + 0.5f),
            (byte)(col_t.b * 255 + 0.5f), (byte)(col_t.a * 255 + 0.5f));
        _color = col;
        OnRGBAChanged();
    }
    //色板条改变HSVA
    public void PaletteBarChangeHSVA()
    {
        // The vertices come from the last CheckMouseIn and the mouse is converted into the rotated
        // palette's local space, matching the hit test.
        float top_x = paletteTopSPos.x;
        float top_y = paletteTopSPos.y;
        float bottom_x = paletteBottomSPos.x;
        float bottom_y = paletteBottomSPos.y;
        float right_x = paletteRightSPos.x;
        float right_y = paletteRightSPos.y;
        Vector2 lp;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRectTrans, mousePos, worldCam, out lp);
        float lp_x = lp.x;
        float lp_y = lp.y;

        float offsetX_leftTop_rightTop = top_x - right_x;
        //过鼠标点做平行于top-right边的直线p = k1 * c + m1;
        float k1 = (top_y - right_y) / offsetX_leftTop_rightTop;
        float m1 = lp_y - k1 * lp_x;
        //点I：该直线与左边(x = top_x)的交点
        float cI_x = top_x;
        float pI_y = top_x * k1 + m1;

        float offsetX_rightTop_bottom = right_x - bottom_x;
        //right-bottom边的斜率k2
        float k2 = (right_y - bottom_y) / offsetX_rightTop_bottom;
        //该直线与right-bottom边的交点的x坐标
        float I_x = (right_y - k2 * right_x - m1) / (k1 - k2);
        //点Z：该直线与right-bottom边的交点
        float cZ_x = I_x;
        float pZ_y = k1 * I_x + m1;

        Vector2 vectorIP = Vector2.zero;
        Vector2 v_tmp = Vector2.zero;
        if (pI_y <= bottom_y)
        {
            vectorIP = new Vector2(cI_x - cZ_x, pI_y - pZ_y);
            v_tmp = new Vector2(lp_x - cZ_x, lp_y - pZ_y);
        }
        else
        {
            vectorIP = new Vector2(cZ_x - cI_x, pZ_y - pI_y);
            v_tmp = new Vector2(lp_x - cI_x, lp_y - pI_y);
        }

        float lengthIP = vectorIP.magnitude;
        float lengthIPSquare = lengthIP * lengthIP;
        float vectorIP_x = vectorIP.x;
        float vectorIP_y = vectorIP.y;
        // Projects the mouse onto the segment; a projection pointing backwards gives 0, and
        // anything past the end is clamped to 1.
        float temp = (vectorIP_x * v_tmp.x + vectorIP_y * v_tmp.y) / lengthIPSquare;
        Vector2 vectorJP = new Vector2(temp * vectorIP_x, temp * vectorIP_y);
        float pJP = (vectorJP.x * vectorIP_x + vectorJP.y * vectorIP_y) > 0 ? Mathf.Clamp01(vectorJP.magnitude / lengthIP) : 0.0f;

        // Value: the same projection along the line from the bottom vertex to the midpoint of the
        // top-right edge, so the bottom vertex gives 0 and that midpoint gives 1.
        float middle_x = (top_x + right_x) * 0.5f;
        float middle_y = (top_y + right_y) * 0.5f;
        vectorIP = new Vector2(middle_x - bottom_x, middle_y - bottom_y);
        v_tmp = new Vector2(lp_x - bottom_x, lp_y - bottom_y);
        lengthIP = vectorIP.magnitude;
        lengthIPSquare = lengthIP * lengthIP;
        vectorIP_x = vectorIP.x;
        vectorIP_y = vectorIP.y;
        temp = (vectorIP_x * v_tmp.x + vectorIP_y * v_tmp.y) / lengthIPSquare;
        vectorJP = new Vector2(temp * vectorIP_x, temp * vectorIP_y);
        float qJP = (vectorJP.x * vectorIP_x + vectorJP.y * vectorIP_y) > 0 ? Mathf.Clamp01(vectorJP.magnitude / lengthIP) : 0.0f;

        // Saturation and value are rounded to whole steps of 0..100; hue and alpha are left as
        // they were.
        int saturationByte = Mathf.RoundToInt(pJP * SATURATION_MAX_SIZE);
        int valueByte = Mathf.RoundToInt(qJP * VALUE_MAX_SIZE);
        if (Mathf.RoundToInt(hsva_tmp.y) != saturationByte || Mathf.RoundToInt(hsva_tmp.z) != valueByte)
        {
            hsva_tmp.y = saturationByte;
            hsva_tmp.z = valueByte;
        }
        Color col_t = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        col_t.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(col_t.r * 255 + 0.5f), (byte)(col_t.g * 255 + 0.5f),
            (byte)(col_t.b * 255 + 0.5f), (byte)(col_t.a * 255 + 0.5f));
        _color = col;
        OnRGBAChanged();
    }
    //H色条改变HSVA
    public void HColorBarChangeHSVA()
    {
        // The handle's centre can travel between the bar's screen ends shrunk by half the handle
        // width on each side, and the mouse x is clamped into that range.
        float halfImageBarLength = HBarRectTrans.rect.width * 0.5f;
        float imageBarLengthLimitMinX = HImageMinSPos.x + halfImageBarLength;
        float imageBarLengthLimitMaxX = HImageMaxSPos.x - halfImageBarLength;
        float imageBarLengthLimitOffsetX = imageBarLengthLimitMaxX - imageBarLengthLimitMinX;
        // Example: bar at screen x 100..300 with a 20-wide handle gives the range 110..290; a
        // mouse at 200 maps to 90/180*360 = 180.
        int cKeyByte = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, imageBarLengthLimitMinX, imageBarLengthLimitMaxX) - imageBarLengthLimitMinX) / imageBarLengthLimitOffsetX * HUE_MAX_SIZE);
        if (Mathf.RoundToInt(hsva_tmp.x) != cKeyByte)
        {
            hsva_tmp.x = cKeyByte;
        }
        Color col_t = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        col_t.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(col_t.r * 255 + 0.5f), (byte)(col_t.g * 255 + 0.5f),
            (byte)(col_t.b * 255 + 0.5f), (byte)(col_t.a * 255 + 0.5f));
        _color = col;
        OnRGBAChanged();
    }
    //S色条改变HSVA
    public void SColorBarChangeHSVA()
    {
        // Same mapping as the H bar but onto saturation 0..100, using the S bar's bounds cached by
        // CheckMouseIn.
        float halfImageBarLength = SBarRectTrans.rect.width * 0.5f;
        float imageBarLengthLimitMinX = SImageMinSPos.x + halfImageBarLength;
        float imageBarLengthLimitMaxX = SImageMaxSPos.x - halfImageBarLength;
        float imageBarLengthLimitOffsetX = imageBarLengthLimitMaxX - imageBarLengthLimitMinX;
        int cKeyByte = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, imageBarLengthLimitMinX, imageBarLengthLimitMaxX) - imageBarLengthLimitMinX) / imageBarLengthLimitOffsetX * SATURATION_MAX_SIZE);
        if (Mathf.RoundToInt(hsva_tmp.y) != cKeyByte)
        {
            hsva_tmp.y = cKeyByte;
        }
        Color col_t = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        col_t.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(col_t.r * 255 + 0.5f), (byte)(col_t.g * 255 + 0.5f),
            (byte)(col_t.b * 255 + 0.5f), (byte)(col_t.a * 255 + 0.5f));
        _color = col;
        OnRGBAChanged();
    }
    //V色条改变HSVA
    public void VColorBarChangeHSVA()
    {
        // Same mapping onto value 0..100 with the V bar's cached bounds.
        float halfImageBarLength = VBarRectTrans.rect.width * 0.5f;
        float imageBarLengthLimitMinX = VImageMinSPos.x + halfImageBarLength;
        float imageBarLengthLimitMaxX = VImageMaxSPos.x - halfImageBarLength;
        float imageBarLengthLimitOffsetX = imageBarLengthLimitMaxX - imageBarLengthLimitMinX;
        int cKeyByte = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, imageBarLengthLimitMinX, imageBarLengthLimitMaxX) - imageBarLengthLimitMinX) / imageBarLengthLimitOffsetX * VALUE_MAX_SIZE);
        if (Mathf.RoundToInt(hsva_tmp.z) != cKeyByte)
        {
            hsva_tmp.z = cKeyByte;
        }
        Color col_t = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        col_t.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(col_t.r * 255 + 0.5f), (byte)(col_t.g * 255 + 0.5f),
            (byte)(col_t.b * 255 + 0.5f), (byte)(col_t.a * 255 + 0.5f));
        _color = col;
        OnRGBAChanged();
    }
    //A色条改变HSVA
    public void AColorBarChangeHSVA()
    {
        // Same mapping onto alpha 0..100 with the A bar's cached bounds; alpha only changes the
        // fourth byte.
        float halfImageBarLength = ABarRectTrans.rect.width * 0.5f;
        float imageBarLengthLimitMinX = AImageMinSPos.x + halfImageBarLength;
        float imageBarLengthLimitMaxX = AImageMaxSPos.x - halfImageBarLength;
        float imageBarLengthLimitOffsetX = imageBarLengthLimitMaxX - imageBarLengthLimitMinX;
        int cKeyByte = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, imageBarLengthLimitMinX, imageBarLengthLimitMaxX) - imageBarLengthLimitMinX) / imageBarLengthLimitOffsetX * ALPHA_MAX_SIZE);
        if (Mathf.RoundToInt(hsva_tmp.w) != cKeyByte)
        {
            hsva_tmp.w = cKeyByte;
        }
        Color col_t = Color.HSVToRGB(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE);
        col_t.a = hsva_tmp.w / (float)ALPHA_MAX_SIZE;
        Color32 col = new Color32((byte)(col_t.r * 255 + 0.5f), (byte)(col_t.g * 255 + 0.5f),
            (byte)(col_t.b * 255 + 0.5f), (byte)(col_t.a * 255 + 0.5f));
        _color = col;
        OnRGBAChanged();
    }
    //RGBA改变
    public void OnRGBAChanged()
    {
        // Single entry point after any edit; every path ends up in RefreshAll.
        RefreshAll();
    }
    //刷新调色板
    public void RefreshAll()
    {
        // Redraws from hsva_tmp, not _color: the swatches, the four numeric fields, the hex text
        // unless a committed entry is pending, then every handle position.
        RefreshHSVAImage();
        HInputField.text = hsva_tmp.x.ToString();
        SInputField.text = hsva_tmp.y.ToString();
        VInputField.text = hsva_tmp.z.ToString();
        AInputField.text = hsva_tmp.w.ToString();
        if (!hexaDecEndEdit)
        {
            // Drops the first character of the converted string and moves its next two characters
            // to the end, the reverse of the reordering in Update.
            string temp = StringConversion.Color32ToString(_color).Substring(1);
            temp = temp.Substring(2, 6) + temp.Substring(0, 2);
            hexaDecInputField.text = temp;
            // A regenerated full string becomes the new fallback for incomplete hex entries.
            lastEndEditStr = hexaDecInputField.text;
        }
        //刷新拖曳条
        MoveHueCircleBarFromHSVA();
        RotatePaletteFromHSVA();
        MovePaletteBarFromHSVA();
        MoveHColorBarFromHSVA();
        MoveSColorBarFromHSVA();
        MoveVColorBarFromHSVA();
        MoveAColorBarFromHSVA();
        //告知外部Color32已经被更改
        isColorChanged = true;
    }
    //刷新图片颜色
    private Color col_tmp;
    public void RefreshHSVAImage()
    {
        // Normalizes the integer HSVA to 0..1 once, so each swatch below can override single
        // components.
        Vector4 hsva = new Vector4(hsva_tmp.x / (float)HUE_MAX_SIZE, hsva_tmp.y / (float)SATURATION_MAX_SIZE,
            hsva_tmp.z / (float)VALUE_MAX_SIZE, hsva_tmp.w / (float)ALPHA_MAX_SIZE);
        Vector4 hsva_copy = hsva;
        hsva_copy.y = 1;
        hsva_copy.z = 1;
        // Pure hue at full saturation and value, shared by the palette base and the S bar base.
        col_tmp = Color.HSVToRGB(hsva_copy.x, hsva_copy.y, hsva_copy.z);
        paletteHueImage.color = col_tmp;

        SHueImage.color = col_tmp;
        float invValue = 1.0f - hsva.z;
        col_tmp = Color.black;
        // The dark overlay over the S bar grows as value drops: value 100 gives alpha 0, value 0
        // gives 1, capped at 0.98.
        col_tmp.a = Mathf.Min(Mathf.Pow(invValue, 0.4545455f), 0.98f);
        SValueImage.color = col_tmp;

        hsva_copy = hsva;
        hsva_copy.z = 1;
        // The V bar base keeps hue and saturation at full value; the A bar base is the exact
        // color, made opaque.
        col_tmp = Color.HSVToRGB(hsva_copy.x, hsva_copy.y, hsva_copy.z);
        VHueImage.color = col_tmp;

        col_tmp = Color.HSVToRGB(hsva.x, hsva.y, hsva.z);
        col_tmp.a = 1;
        AHueImage.color = col_tmp;
    }
    //移动色相环
    public void MoveHueCircleBarFromHSVA()
    {
        // Places the ring handle on a circle at the hue angle; the sine is rebuilt from the cosine
        // and made negative for hues strictly between 180 and 360.
        float angle = hsva_tmp.x;
        float posX = Mathf.Cos(angle * Mathf.PI / 180);
        float posY = Mathf.Sqrt(1 - posX * posX);
        if (angle > 180 && angle < 360) posY = -posY;  //这里的Y和X的关系使用的是勾股定理
        Vector2 pos = new Vector2(posX, posY);
        // Pulls the handle in from the outer edge by the ring thickness ratio 45/512, e.g. a
        // 400-wide ring gives radius 200*(1 - 45/512) ≈ 182.4.
        float thicknessMul = 1 - HUE_CIRCLE_THICKNESS / ((float)512);
        float circleWidth = hueCircleRectTrans.rect.width * 0.5f * thicknessMul;
        pos.x *= circleWidth;
        pos.y *= circleWidth;
        hueCircleBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(pos.x), Mathf.Round(pos.y));

        float angle2 = angle;
        float scale = 210.0f / 360.0f;
        // Hues 0..210 inclusive get the dark handle color, and higher hues the light one.
        hueCircleBar.color = (angle2 >= 0 && angle2 <= HUE_MAX_SIZE * scale) ? darkColor : lightColor;
    }
    //旋转调节板
    public void RotatePaletteFromHSVA()
    {
        // The triangle turns by the hue in degrees, which is why the hit test and the palette drag
        // work in its rotated local space.
        int angle = hsva_tmp.x;
        paletteRectTrans.eulerAngles = (Vector3)new IntVector3(0, 0, angle);
    }
    //移动调色板条
    public void MovePaletteBarFromHSVA()
    {
        // Inverse of PaletteBarChangeHSVA: value moves a point from the bottom vertex toward the
        // top-right midpoint, then saturation slides along a line parallel to the top-right edge,
        // from the left edge to the right-bottom edge.
        float v = hsva_tmp.z / (float)VALUE_MAX_SIZE;
        float s = hsva_tmp.y / (float)SATURATION_MAX_SIZE;
        Vector2 spaletteFixedMin = paletteFixedTrans.rect.min;
        Vector2 spaletteFixedMax = paletteFixedTrans.rect.max;
        float spaletteFixedMin_x = spaletteFixedMin.x;
        float paletteFixedWidth = spaletteFixedMax.x - spaletteFixedMin_x;
        // Builds the same three vertices as CheckMouseIn but in the frame's local rect, with no
        // screen round-trip.
        float spaletteFixedMin_yAndDownMargin = spaletteFixedMin.y + paletteFixedWidth * SIDE_LENGTH_MULTIPLE * 0.5f;
        float spaletteFixedMax_y = spaletteFixedMax.y - paletteFixedWidth * SIDE_LENGTH_MULTIPLE * 0.5f;
        float spaletteFixedMax_xAndLeftMargin = spaletteFixedMin_x + paletteFixedWidth * LEFT_MARGIN_MULTIPLE;
        float left_x = spaletteFixedMax_xAndLeftMargin;
        float top_y = spaletteFixedMax_y;
        float bottom_x = spaletteFixedMax_xAndLeftMargin;
        float bottom_y = spaletteFixedMin_yAndDownMargin;
        float right_x = paletteFixedWidth * RIGHT_POINT_MULTIPLE + spaletteFixedMin_x;
        float right_y = paletteFixedWidth * 0.5f + spaletteFixedMin.y;
        float middle_x = (left_x + right_x) * 0.5f;
        float middle_y = (top_y + right_y) * 0.5f;
        // Example: v = 0 puts the point on the bottom vertex, where both edge crossings meet, so
        // the handle sits there for any saturation; v = 1 puts it on the top-right edge, so s = 0
        // gives the top vertex and s = 1 the right vertex.
        float offsetX1 = (middle_x - bottom_x) * v;
        float offsetY1 = (middle_y - bottom_y) * v;
        float temp_x = bottom_x + offsetX1;
        float temp_y = bottom_y + offsetY1;
        //过明度点做平行于top-right边的直线：Y = K1X + B1，其中K1 = (top_y - right_y)/(left_x - right_x)
        float offsetLeft_Right = left_x - right_x;
        float K1 = (top_y - right_y) / offsetLeft_Right;
        // Intercept of the line through the value point with the top-right slope; its crossing
        // with the left edge x = left_x is the saturation-0 end.
        float B1 = temp_y - K1 * temp_x;
        //该直线与左边的交点
        float start_x = left_x;
        float start_y = left_x * K1 + B1;
        //right-bottom边的直线：Y = K2X + B2，其中K2 = (right_y - bottom_y)/(right_x - bottom_x)
        float offsetRight_Bottom = right_x - bottom_x;
        float K2 = (right_y - bottom_y) / offsetRight_Bottom;
        //两条直线的交点(A, B)
        float A = (bottom_y - K2 * bottom_x - B1) / (K1 - K2);
        float B = A * K1 + B1;
        float offsetX2 = (A - start_x) * s;
        float offsetY2 = (B - start_y) * s;
        float barPosX = start_x + offsetX2;
        float barPosY = start_y + offsetY2;
        paletteBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(barPosX), Mathf.Round(barPosY));
        // Dark handle when v - s/2 > 0.5: v 100, s 0 gives 1 and dark; v 100, s 100 gives exactly
        // 0.5 and light.
        paletteBar.color = (v - s * 0.5f) > 0.5f ? darkColor : lightColor;
    }
    //移动H色条
    public void MoveHColorBarFromHSVA()
    {
        // Inverse of HColorBarChangeHSVA in local units: hue 180 on a 200-wide bar with a 20-wide
        // handle gives x = 0.5*180 = 90, and y is kept.
        float barPos = hsva_tmp.x / (float)HUE_MAX_SIZE * (HImageRectTrans.rect.width - HBarRectTrans.rect.width);
        HBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(barPos), HBarRectTrans.anchoredPosition.y);
    }
    //移动S色条
    public void MoveSColorBarFromHSVA()
    {
        // Saturation 50 with the same sizes also gives x = 90; only the x of the handle moves.
        float barPos = hsva_tmp.y / (float)SATURATION_MAX_SIZE * (SImageRectTrans.rect.width - SBarRectTrans.rect.width);
        SBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(barPos), SBarRectTrans.anchoredPosition.y);
    }
    //移动V色条
    public void MoveVColorBarFromHSVA()
    {
        // Value mapped over the bar's width minus the handle's width, keeping the handle's y.
        float barPos = hsva_tmp.z / (float)VALUE_MAX_SIZE * (VImageRectTrans.rect.width - VBarRectTrans.rect.width);
        VBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(barPos), VBarRectTrans.anchoredPosition.y);
    }
    //移动A色条
    public void MoveAColorBarFromHSVA()
    {
        // Alpha mapped the same way; all four bar handles round to whole units before being
        // placed.
        float barPos = hsva_tmp.w / (float)ALPHA_MAX_SIZE * (AImageRectTrans.rect.width - ABarRectTrans.rect.width);
        ABarRectTrans.anchoredPosition = new Vector2(Mathf.Round(barPos), ABarRectTrans.anchoredPosition.y);
    }
}
