/*
 * Runs a modal HSV/alpha color picker for the mecha editor, built from a hue ring, a rotating
 * saturation/value triangle, four linear sliders, four numeric fields and a hex field. All inputs
 * feed one integer HSVA state and one 8-bit RGBA color; each edit path updates the state, rebuilds
 * the color and calls OnRGBAChanged, which redraws every image, field and handle from that state.
 * Each frame, _OnUpdate polls the fields, hit-tests a new mouse press once, then drags whichever
 * control was hit while the button is held. The static current reference keeps only one picker
 * open, and onResponse is called every frame with target and index.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaEditorColorPicker : ManualBehaviour
{
    [SerializeField]
    public UIMechaEditor mechaEditor;
    [SerializeField]
    public RectTransform rectTrans;
    [SerializeField]
    public Text titleText;
    [SerializeField]
    public Image hueCircleBar;
    [SerializeField]
    public Image paletteBar;
    [SerializeField]
    public Image finalColorImage;
    [SerializeField]
    public Image finalColorDot;
    [SerializeField]
    public Image paletteHueImage;
    [SerializeField]
    public Image SHueImage;
    [SerializeField]
    public Image SValueImage;
    [SerializeField]
    public Image VHueImage;
    [SerializeField]
    public Image AHueImage;
    [SerializeField]
    public Image HFloorImage;
    [SerializeField]
    public Image SFloorImage;
    [SerializeField]
    public Image VFloorImage;
    [SerializeField]
    public Image AFloorImage;
    [SerializeField]
    public Text HText;
    [SerializeField]
    public Text SText;
    [SerializeField]
    public Text VText;
    [SerializeField]
    public Text AText;
    [SerializeField]
    public InputField HInputField;     // [0~360]
    [SerializeField]
    public InputField SInputField;     // [0~100]
    [SerializeField]
    public InputField VInputField;     // [0~100]
    [SerializeField]
    public InputField AInputField;     // [0~100]
    [SerializeField]
    public InputField hexaDecInputField;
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
    /// Handle tints: darkColor or lightColor is chosen per frame so the hue-ring and palette
    /// handles contrast with the color under them.
    /// </summary>
    [SerializeField]
    public Color lightColor;
    [SerializeField]
    public Color darkColor;
    /// <summary>
    /// Pairs of text and image tints: the "changing" colors mark the slider row being dragged and
    /// the "ori" colors restore the others (see SetUIColors).
    /// </summary>
    [SerializeField]
    public Color oriTextColor;
    [SerializeField]
    public Color changingTextColor;
    [SerializeField]
    public Color oriImageColor;
    [SerializeField]
    public Color changingImageColor;
    
    // defined by struct
    public const int HUE_MAX_SIZE = 360;
    public const int SATURATION_MAX_SIZE = 100;
    public const int VALUE_MAX_SIZE = 100;
    public const int ALPHA_MAX_SIZE = 100;

    // defined by image
    private const int HUE_CIRCLE_RADIUS = 512;
    /// <summary>
    /// The radius and thickness are only used as a ratio, to size the inner edge of the clickable
    /// ring and the mid-ring track of the hue handle.
    /// </summary>
    private const int HUE_CIRCLE_THICKNESS = 45;
    /// <summary>
    /// Fractions of the palette frame's width that locate the triangle's vertices: left margin for
    /// the shared x of the bottom and top vertices, half a side-length inset for their y, and the
    /// right vertex's x.
    /// </summary>
    private const float LEFT_MARGIN_MULTIPLE = 0.2578125f;
    private const float SIDE_LENGTH_MULTIPLE = 0.1796875f;
    private const float RIGHT_POINT_MULTIPLE = 0.96875f;

    /// <summary>
    /// When true the hex field takes eight digits instead of six, and the alpha pair is moved to
    /// the end of the displayed string.
    /// </summary>
    public bool hasAlpha;
    /// <summary>
    /// Authoritative 8-bit color; hsva_tmp is kept in step with it by every path that writes either
    /// one.
    /// </summary>
    Color32 _color;
    IntVector4 hsva_tmp;       // r: [0~360]; g[0~100]; b[0~100]; a[0~100]
    /// <summary>
    /// Press position and time of the last right-click, used to tell a short tap, which closes the
    /// picker, from a drag.
    /// </summary>
    Vector2 rightClickPos = Vector2.zero;
    Vector2 mousePos;
    Camera worldCam;
    /// <summary>
    /// Last full-length hex string, shown again when an edit ends with too few digits.
    /// </summary>
    string lastEndEditStr;

    public delegate void DResponse(object _tar, int _idx);
    /// <summary>
    /// Called from _OnUpdate every frame while open, not only on change, so the receiver can read
    /// color or color32 live.
    /// </summary>
    public DResponse onResponse;
    public object target;
    public int index;
    /// <summary>
    /// The one open picker, set in _OnOpen and cleared in _OnClose.
    /// </summary>
    public static UIMechaEditorColorPicker current;

    double rightClickTime;

    /// <summary>
    /// Closes whichever picker is open; OpenPicker calls it first, so reopening the current picker
    /// closes it and then opens it again.
    /// </summary>
    public static void CloseCurrent()
    {
        if (UIMechaEditorColorPicker.current != null)
        {
            UIMechaEditorColorPicker.current._Close();
        }
    }

    /// <summary>
    /// Places the picker vertically near _y, then stores the callback and context and seeds the
    /// color. The position is stretched away from screen center by 1.04, shifted down by the panel
    /// height times its normalized height, and rounded to a multiple of 10. Example: screen height
    /// 1080, _y 800, panel 400 high: 800-540=260, *1.04=270.4, +540=810.4, norm 0.750, minus 300.2
    /// gives 510.2, rounded to 510.
    /// </summary>
    public void OpenPicker(float _y, DResponse _response, string title, UnityEngine.Color32 _inicolor, object _target, int _index)
    {
        CloseCurrent();
        float _height = mechaEditor.screenSize.y;
        _y -= _height / 2;
        _y *= 1.04f;
        _y += _height / 2;
        float _normY = _y / _height;
        _y -= rectTrans.rect.height * _normY;
        _y /= 10;
        _y = (int)(_y + 0.5f);
        _y *= 10;

        this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, _y);

        this.onResponse = _response;
        this.target = _target;
        this.index = _index;
        // Set before _Open so the color setter fills hsva_tmp; an empty or null title falls back
        // to a fixed localization key.
        this.color32 = _inicolor;
        titleText.text = Localization.Translate(string.IsNullOrEmpty(title) ? "调色板" : title);

        _Open();
    }
    /// <summary>
    /// Same as the other overload but leaves the panel's position unchanged.
    /// </summary>
    public void OpenPicker(DResponse _response, string title, UnityEngine.Color32 _inicolor, object _target, int _index)
    {
        CloseCurrent();
        this.onResponse = _response;
        this.target = _target;
        this.index = _index;
        this.color32 = _inicolor;
        titleText.text = Localization.Translate(string.IsNullOrEmpty(title) ? "调色板" : title);
        
        _Open();
    }

    public Color color
    {
        get
        {
            return _color;
        }
        // Clamps each channel to [0,1], rounds it to a byte (0.5*255+0.5 gives 128), and only when
        // the byte color differs rebuilds hsva_tmp with hue in degrees and S, V, A in percent,
        // then refreshes the UI. Skipping equal colors keeps the hue the user chose, because a
        // gray would otherwise be read back with hue 0.
        set
        {
            if(value.r < 0){ value.r = 0f; }else if(value.r > 1){ value.r = 1f; }
            if(value.g < 0){ value.g = 0f; }else if(value.g > 1){ value.g = 1f; }
            if(value.b < 0){ value.b = 0f; }else if(value.b > 1){ value.b = 1f; }
            if(value.a < 0){ value.a = 0f; }else if(value.a > 1){ value.a = 1f; }
            Color32 c = new Color32((byte)(value.r * 255 + 0.5f), (byte)(value.g * 255 + 0.5f), (byte)(value.b * 255 + 0.5f), (byte)(value.a * 255 + 0.5f));
            if (c.r != _color.r || c.g != _color.g || c.b != _color.b || c.a != _color.a)
            {
                _color = c;
                float _h, _s, _v;
                Color.RGBToHSV(value, out _h, out _s, out _v);
                hsva_tmp = new IntVector4((int)(_h * 360 + 0.5f), (int)(_s * 100 + 0.5f), (int)(_v * 100 + 0.5f), (int)(value.a * 100 + 0.5f));
                OnRGBAChanged();
            }
        }
    }

    public Color32 color32
    {
        get
        {
            return this._color;
        }
        set
        {
            color = value;
        }
    }

    /// <summary>
    /// Resets every drag flag, hooks the hex field's end-edit event and sets its digit limit,
    /// caches the overlay camera for screen-to-local conversion, and redraws from the current color
    /// before registering as current.
    /// </summary>
    protected override void _OnOpen()
    {
        // if there is an existed picker, close it.
        if (UIMechaEditorColorPicker.current != null && UIMechaEditorColorPicker.current != this)
        {
            UIMechaEditorColorPicker.current._Close();
        }

        hueCircleOnClick = false;
        paletteOnClick   = false;
        HImageOnClick    = false;
        SImageOnClick    = false;
        VImageOnClick    = false;
        AImageOnClick    = false;
        hexaDecEndEdit   = false;

        hexaDecInputField.onEndEdit.AddListener(OnHexaDecimalEndEdit);
        hexaDecInputField.characterLimit = hasAlpha ? 8 : 6;

        worldCam = UIRoot.instance.overlayCanvas.worldCamera;

        OnRGBAChanged();
        SetUIColors();

        UIMechaEditorColorPicker.current = this;

    }

    /// <summary>
    /// Clears state so the next open starts neutral: _color becomes white and hsva_tmp becomes hue
    /// 0, saturation 0, value 100, alpha 100, which match each other. It also unhooks the hex
    /// listener added in _OnOpen and drops the callback and context.
    /// </summary>
    protected override void _OnClose()
    {
        current = null;

        _color = Color.white;
        
        hueCircleOnClick = false;
        paletteOnClick   = false;
        HImageOnClick    = false;
        SImageOnClick    = false;
        VImageOnClick    = false;
        AImageOnClick    = false;
        hexaDecEndEdit   = false;
        hCircleSPos      = Vector2.zero;

        hexaDecInputField.onEndEdit.RemoveListener(OnHexaDecimalEndEdit);

        hsva_tmp.x = 0;
        hsva_tmp.y = 0;
        hsva_tmp.z = 100;
        hsva_tmp.w = 100;

        worldCam = null;

        OnRGBAChanged();
        SetUIColors();

        this.onResponse = null;
        this.target = null;
        this.index = 0;
    }

    /// <summary>
    /// Per-frame driver. In order it reads the numeric fields, hit-tests a new press, drags the
    /// active control, filters and applies the hex field, shows the final color, notifies
    /// onResponse, and checks the close gestures.
    /// </summary>
    protected override void _OnUpdate()
    {
        int _val;
        bool needRefresh = false;

        // Each numeric field is parsed, clamped to its range and written back, so typing 400 in
        // the hue field shows 360. Text that does not parse is left as is and ignored.
        if (StringConversion.ToInt(HInputField.text, out _val))
        {
            _val = Mathf.Clamp(_val, 0, HUE_MAX_SIZE);
            HInputField.text = _val.ToString();
            if (hsva_tmp.x != _val)
            {
                needRefresh = true;
                hsva_tmp.x = _val;
            }
        }
        if (StringConversion.ToInt(SInputField.text, out _val))
        {
            _val = Mathf.Clamp(_val, 0, SATURATION_MAX_SIZE);
            SInputField.text = _val.ToString();
            if (hsva_tmp.y != _val)
            {
                needRefresh = true;
                hsva_tmp.y = _val;
            }
        }
        if (StringConversion.ToInt(VInputField.text, out _val))
        {
            _val = Mathf.Clamp(_val, 0, VALUE_MAX_SIZE);
            VInputField.text = _val.ToString();
            if (hsva_tmp.z != _val)
            {
                needRefresh = true;
                hsva_tmp.z = _val;
            }
        }
        if (StringConversion.ToInt(AInputField.text, out _val))
        {
            _val = Mathf.Clamp(_val, 0, ALPHA_MAX_SIZE);
            AInputField.text = _val.ToString();
            if (hsva_tmp.w != _val)
            {
                needRefresh = true;
                hsva_tmp.w = _val;
            }
        }

        // The color is rebuilt from HSVA every frame but only stored and redrawn when a field
        // actually changed, so typing into a field does not fight the redraw that rewrites its
        // text.
        Color _tc = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _tc.a = hsva_tmp.w / 100f;
        Color32 _tc32 = new Color32((byte)(_tc.r * 255 + 0.5f), (byte)(_tc.g * 255 + 0.5f), (byte)(_tc.b * 255 + 0.5f), (byte)(_tc.a * 255 + 0.5f));
        if (needRefresh)
        {
            _color = _tc32;
            OnRGBAChanged();
        }

        // The hit test runs once per press; the flags it sets pick the single control that the
        // rest of the drag drives, even if the mouse later leaves it.
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            mousePos = Input.mousePosition;
            CheckMouseIn();
            SetUIColors();
        }

        // Pressing the palette handle forces palette dragging even when the press fell outside the
        // triangle test.
        if (paletteBarUIButton._isPointerDown)
        {
            paletteOnClick = true;
            hueCircleOnClick = false;
        }

        if (Input.GetKey(KeyCode.Mouse0))// onclick
        {
            mousePos = Input.mousePosition;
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
            // Releasing the button ends any drag so the next press must hit-test again.
            hueCircleOnClick = false;
            paletteOnClick = false;
            HImageOnClick = false;
            SImageOnClick = false;
            VImageOnClick = false;
            AImageOnClick = false;
        }

        // Strips every non-hex character each frame. While no edit has ended, the filtered text is
        // written straight back into the field.
        string _inputStr = hexaDecInputField.text.ToUpper();
        string _tmpStr = "";
        foreach (var c in _inputStr)
        {
            string _s = c.ToString();
            if (System.Text.RegularExpressions.Regex.IsMatch(_s, "(?i)^[0-9A-F]+$"))
            {
                _tmpStr += _s;
            }
        }

        // On end edit with exactly the required digit count the string is reordered and parsed.
        // With alpha, "11223344" becomes "#44112233", moving the last pair to the front, which
        // undoes the display order set in RefreshAll. A short string instead restores the last
        // good one.
        if (hexaDecEndEdit)
        {
            if (_tmpStr.Length == hexaDecInputField.characterLimit)
            {
                if(hasAlpha)
                {
                    _tmpStr = "#" + _tmpStr.Substring(6,2) + _tmpStr.Substring(0,6);
                }
                else
                {
                    _tmpStr = "#"+_tmpStr;
                }
                if (StringConversion.ToColor32(_tmpStr, out this._color))
                {
                    Color _des = this._color;
                    float _h, _s, _v;
                    Color.RGBToHSV(_des, out _h, out _s, out _v);
                    hsva_tmp = new IntVector4((int)(_h * 360 + 0.5f), (int)(_s * 100 + 0.5f), (int)(_v * 100 + 0.5f), (int)(_des.a * 100 + 0.5f));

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
            hexaDecInputField.text = _tmpStr;
        }

        // The dot shows the same color at full opacity, so it stays visible at low alpha.
        finalColorImage.color = color;
        Color _faded = color;
        _faded.a = 1;
        finalColorDot.color = _faded;

        if(onResponse != null)
        {
            onResponse(target, index);
        }

        // A right-click closes the picker only if released within 5 pixels of where it was pressed
        // and less than 0.3 after it, so right-drags elsewhere do not close it.
        if (Input.GetMouseButtonDown(1))// right click
        {
            rightClickPos = Input.mousePosition;
            rightClickTime = GlobalObject.timeSinceStart;
        }
        if (Input.GetMouseButtonUp(1))// right click
        {
            if((Input.mousePosition - (Vector3)rightClickPos).magnitude < 5 && ((GlobalObject.timeSinceStart - rightClickTime) < 0.3))
            {
                _Close();
            }
        }

        // Both inputs are consumed before closing so no other handler acts on the same press.
        if (mechaEditor.input.interact)
        {
            mechaEditor.input.UseInteract();
            _Close();
        }
        if (mechaEditor.input.escape)
        {
            mechaEditor.input.UseEscape();
            _Close();
        }


    }

    /// <summary>
    /// Screen-space hit-test geometry stored by CheckMouseIn; the drag methods read it on later
    /// frames, so they must run only after a press has been tested. The palette positions are
    /// rewritten into the palette frame's local space.
    /// </summary>
    Vector2 hCircleSPos;
    Vector2 paletteTopSPos;
    Vector2 paletteBottomSPos;
    Vector2 paletteRightSPos;
    Vector2 HImageMinSPos;
    Vector2 HImageMaxSPos;
    Vector2 SImageMinSPos;
    Vector2 SImageMaxSPos;
    Vector2 VImageMinSPos;
    Vector2 VImageMaxSPos;
    Vector2 AImageMinSPos;
    Vector2 AImageMaxSPos;

    bool hueCircleOnClick = false;
    bool paletteOnClick = false;
    bool HImageOnClick = false;
    bool SImageOnClick = false;
    bool VImageOnClick = false;
    bool AImageOnClick = false;

    /// <summary>
    /// Set by the hex field's end-edit event and read in _OnUpdate; while set, RefreshAll leaves
    /// the hex text alone.
    /// </summary>
    bool hexaDecEndEdit = false;
    Color col_tmp;

    /// <summary>
    /// Tests the press against the controls in a fixed order and keeps only the first hit: hue
    /// ring, palette triangle, then the H, S, V and A bars. Every flag is cleared first, so a press
    /// on nothing leaves no drag active.
    /// </summary>
    public void CheckMouseIn()
    {
        hueCircleOnClick = false;
        paletteOnClick   = false;
        HImageOnClick    = false;
        SImageOnClick    = false;
        VImageOnClick    = false;
        AImageOnClick    = false;
        // 事实上这个寻找的距离要比 outerDist 和 innerDist 小一点
        // 会截掉 hueCircle 的一个角， 但是我没找到一个能完美囊括所有像素的
        // 所以只好牺牲一个角
        hCircleSPos = UIRoot.WorldToScreenPoint(hueCircleRectTrans.position);
        float pointx = mousePos.x;
        float pointy = mousePos.y;

        // The ring test compares squared distances. The outer radius is half the ring's on-screen
        // width; the inner radius is that times 1 - 90/512 = 0.824.
        float ax = hCircleSPos.x - pointx;
        float ay = hCircleSPos.y - pointy;

        float sqrMag = ax * ax + ay * ay;
        float innerClicedMultiple = 1 - HUE_CIRCLE_THICKNESS * 2f / HUE_CIRCLE_RADIUS;
        Vector3 localMin = hueCircleRectTrans.TransformPoint(hueCircleRectTrans.rect.min);
        Vector3 localMax = hueCircleRectTrans.TransformPoint(hueCircleRectTrans.rect.max);
        Vector2 sMin = UIRoot.WorldToScreenPoint(localMin);
        float outerCliceWidth = (UIRoot.WorldToScreenPoint(localMax).x - sMin.x) * 0.5f;
        float outerDist = outerCliceWidth;
        float innerDist = outerDist * innerClicedMultiple;
        if (sqrMag <= outerDist * outerDist && sqrMag >= innerDist * innerDist)
        {
            hueCircleOnClick = true;
            return;
        }

        // Triangle vertices are computed from the unrotated palette frame and converted into its
        // local space, while the mouse is converted into the rotated palette's local space. The
        // test is therefore made relative to the rotated triangle.
        localMin = paletteFixedTrans.TransformPoint(paletteFixedTrans.rect.min);
        localMax = paletteFixedTrans.TransformPoint(paletteFixedTrans.rect.max);
        sMin = UIRoot.WorldToScreenPoint(localMin);
        Vector2 sMax = UIRoot.WorldToScreenPoint(localMax);
        float width = sMax.x - sMin.x;
        paletteBottomSPos = new Vector2(sMin.x + LEFT_MARGIN_MULTIPLE * width, sMin.y + SIDE_LENGTH_MULTIPLE * width * 0.5f);
        paletteTopSPos = new Vector2(paletteBottomSPos.x, (sMax.y - SIDE_LENGTH_MULTIPLE * width * 0.5f));
        paletteRightSPos = new Vector2(width * RIGHT_POINT_MULTIPLE + sMin.x, width * 0.5f + sMin.y);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteBottomSPos, worldCam, out paletteBottomSPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteTopSPos, worldCam, out paletteTopSPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteRightSPos, worldCam, out paletteRightSPos);
        Vector2 localMouseSPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRectTrans, mousePos, worldCam, out localMouseSPos);
        float mousex = localMouseSPos.x;
        float mousey = localMouseSPos.y;
        float u1 = paletteBottomSPos.x - mousex;
        float v1 = paletteBottomSPos.y - mousey;
        float u2 = paletteTopSPos.x - mousex;
        float v2 = paletteTopSPos.y - mousey;
        float u3 = paletteRightSPos.x - mousex;
        float v3 = paletteRightSPos.y - mousey;
        // Same-sign cross products mean the point lies on the same side of all three edges, i.e.
        // inside the triangle or on an edge.
        float crossproduct1 = u1 * v2 - u2 * v1;
        float crossproduct2 = u2 * v3 - u3 * v2;
        float crossproduct3 = u3 * v1 - u1 * v3;
        paletteOnClick = (crossproduct1 * crossproduct2 >= 0) && (crossproduct2 * crossproduct3 >= 0) && (crossproduct3 * crossproduct1 >= 0);
        if (paletteOnClick)
        {
            return;
        }

        localMin = HImageRectTrans.TransformPoint(HImageRectTrans.rect.min);
        localMax = HImageRectTrans.TransformPoint(HImageRectTrans.rect.max);
        HImageMinSPos = UIRoot.WorldToScreenPoint(localMin);
        HImageMaxSPos = UIRoot.WorldToScreenPoint(localMax);
        // Zero margin: the bars are hit only strictly within their screen rectangles.
        float extra = 0;
        HImageOnClick = pointx >= HImageMinSPos.x - extra && pointx <= HImageMaxSPos.x + extra && pointy >= HImageMinSPos.y - extra && pointy <= HImageMaxSPos.y + extra;
        if (HImageOnClick)
        {
            return;
        }

        localMin = SImageRectTrans.TransformPoint(SImageRectTrans.rect.min);
        localMax = SImageRectTrans.TransformPoint(SImageRectTrans.rect.max);
        SImageMinSPos = UIRoot.WorldToScreenPoint(localMin);
        SImageMaxSPos = UIRoot.WorldToScreenPoint(localMax);
        SImageOnClick = pointx >= SImageMinSPos.x - extra && pointx <= SImageMaxSPos.x + extra && pointy >= SImageMinSPos.y - extra && pointy <= SImageMaxSPos.y + extra;
        if (SImageOnClick)
        {
            return;
        }

        localMin = VImageRectTrans.TransformPoint(VImageRectTrans.rect.min);
        localMax = VImageRectTrans.TransformPoint(VImageRectTrans.rect.max);
        VImageMinSPos = UIRoot.WorldToScreenPoint(localMin);
        VImageMaxSPos = UIRoot.WorldToScreenPoint(localMax);
        VImageOnClick = pointx >= VImageMinSPos.x - extra && pointx <= VImageMaxSPos.x + extra && pointy >= VImageMinSPos.y - extra && pointy <= VImageMaxSPos.y + extra;
        if (VImageOnClick)
        {
            return;
        }

        localMin = AImageRectTrans.TransformPoint(AImageRectTrans.rect.min);
        localMax = AImageRectTrans.TransformPoint(AImageRectTrans.rect.max);
        AImageMinSPos = UIRoot.WorldToScreenPoint(localMin);
        AImageMaxSPos = UIRoot.WorldToScreenPoint(localMax);
        AImageOnClick = pointx >= AImageMinSPos.x - extra && pointx <= AImageMaxSPos.x + extra && pointy >= AImageMinSPos.y - extra && pointy <= AImageMaxSPos.y + extra;
        if (AImageOnClick)
        {
            return;
        }
    }

    /// <summary>
    /// Records that editing finished; the text is kept as the fallback only when it has the full
    /// digit count.
    /// </summary>
    public void OnHexaDecimalEndEdit(string text)
    {
        hexaDecEndEdit = true;
        if (hexaDecInputField.text.Length == hexaDecInputField.characterLimit)
        {
            lastEndEditStr = text;
        }
    }

    /// <summary>
    /// Highlights the label, field text and backdrop of the bar being dragged and restores the
    /// other rows. It also retunes each slider button's transitions after the first: the hover
    /// color is set to the current tint so hovering causes no change, and the normal color depends
    /// on whether that bar is active.
    /// </summary>
    public void SetUIColors()
    {
        // focus bar change colors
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

        // UIButton change colors
        int HTl = HUIButton.transitions.Length;
        int STl = SUIButton.transitions.Length;
        int VTl = VUIButton.transitions.Length;
        int ATl = AUIButton.transitions.Length;
        for (int i = 1; i < HTl; ++i)
        {
            UIButton.Transition trans = HUIButton.transitions[i];
            trans.mouseoverColor = trans.target.color;
            trans.normalColor = HImageOnClick ? trans.highlightColorOverride : trans.pressedColor;
        }
        for (int i = 1; i < STl; ++i)
        {
            UIButton.Transition trans = SUIButton.transitions[i];
            trans.mouseoverColor = trans.target.color;
            trans.normalColor = SImageOnClick ? trans.highlightColorOverride : trans.pressedColor;
        }
        for (int i = 1; i < VTl; ++i)
        {
            UIButton.Transition trans = VUIButton.transitions[i];
            trans.mouseoverColor = trans.target.color;
            trans.normalColor = VImageOnClick ? trans.highlightColorOverride : trans.pressedColor;
        }
        for (int i = 1; i < ATl; ++i)
        {
            UIButton.Transition trans = AUIButton.transitions[i];
            trans.mouseoverColor = trans.target.color;
            trans.normalColor = AImageOnClick ? trans.highlightColorOverride : trans.pressedColor;
        }
    }

    /// <summary>
    /// Maps the angle from the ring's center to the mouse into hue, changing only the hue. acos
    /// yields 0 to 180, and negative y mirrors it. Mouse straight below gives acos(0)=90, which
    /// becomes 360-90=270; straight left gives 180. The _h != 0 guard keeps a point just below the
    /// positive x axis at 0 rather than 360.
    /// </summary>
    public void HueCircleBarChangeHSVA()
    {
        Vector2 dir = new Vector2(this.mousePos.x - this.hCircleSPos.x, this.mousePos.y - this.hCircleSPos.y);
        dir = dir.normalized;
        int _h = Mathf.RoundToInt(Mathf.Acos(dir.x) * Mathf.Rad2Deg);
        if (dir.y < 0 && _h != 0)
        {
            _h = HUE_MAX_SIZE - _h;
        }
        if (Mathf.RoundToInt(hsva_tmp.x) != _h)
        {
            hsva_tmp.x = _h;
        }
        Color _des = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _des.a = hsva_tmp.w / 100f;
        Color32 _des32 = new Color32((byte)(_des.r * 255 + 0.5f), (byte)(_des.g * 255 + 0.5f), (byte)(_des.b * 255 + 0.5f), (byte)(_des.a * 255 + 0.5f));
        _color = _des32;
        OnRGBAChanged();
    }

    /// <summary>
    /// Inverts MovePaletteBarFromHSVA in the rotated palette's local space, with top (x0,y0),
    /// bottom (x1,y1) and right (x2,y2) vertices. Saturation uses a line through the mouse parallel
    /// to the top-right edge. It is crossed with the left edge x=x0 and with the bottom-right edge,
    /// and the mouse is projected onto that segment. The ratio is clamped to [0,1] and is 0 when
    /// the projection points backward.
    /// </summary>
    public void PaletteBarChangeHSVA()
    {
        float x0 = paletteTopSPos.x;
        float y0 = paletteTopSPos.y;
        float x1 = paletteBottomSPos.x;
        float y1 = paletteBottomSPos.y;
        float x2 = paletteRightSPos.x;
        float y2 = paletteRightSPos.y;
        Vector2 localMouseSPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRectTrans, mousePos, worldCam, out localMouseSPos);
        float reline_mouseX = localMouseSPos.x;
        float reline_mouseY = localMouseSPos.y;
        float reline_x0 = x0 - x2;
        float reline_l1 = (y0 - y2) / reline_x0;
        float reline_l1b = reline_mouseY - reline_l1 * reline_mouseX;
        float reline_pos_line0x = x0;
        float reline_pos_line0y = x0 * reline_l1 + reline_l1b;
        float reline_x2 = x2 - x1;
        float reline_l2 = (y2 - y1) / reline_x2;
        float reline_x01 = ((y2 - reline_l2 * x2 - reline_l1b) / (reline_l1 - reline_l2));
        float reline_pos_line01x = reline_x01;
        float reline_pos_line01y = reline_l1 * reline_x01 + reline_l1b;
        Vector2 reline_directon_line;
        Vector2 reline_directon_vetex;
        // When the left-edge crossing is at or below the bottom vertex the segment is measured
        // from the bottom-right-edge crossing instead.
        if (reline_pos_line0y <= y1)
        {
            reline_directon_line = new Vector2(reline_pos_line0x - reline_pos_line01x, reline_pos_line0y - reline_pos_line01y);
            reline_directon_vetex = new Vector2(reline_mouseX - reline_pos_line01x, reline_mouseY - reline_pos_line01y);
        }
        else
        {
            reline_directon_line = new Vector2(reline_pos_line01x - reline_pos_line0x, reline_pos_line01y - reline_pos_line0y);
            reline_directon_vetex = new Vector2(reline_mouseX - reline_pos_line0x, reline_mouseY - reline_pos_line0y);
        }
        float reline_lineMag = reline_directon_line.magnitude;
        float reline_dir_linex = reline_directon_line.x;
        float reline_dir_liney = reline_directon_line.y;
        float reline_multip = (reline_dir_linex * reline_directon_vetex.x + reline_dir_liney * reline_directon_vetex.y) / (reline_lineMag * reline_lineMag);
        Vector2 reline_mapLocalVetex = new Vector2(reline_multip * reline_dir_linex, reline_multip * reline_dir_liney);
        float saturation = (reline_mapLocalVetex.x * reline_dir_linex + reline_mapLocalVetex.y * reline_dir_liney > 0) ? Mathf.Clamp01(reline_mapLocalVetex.magnitude / reline_lineMag) : 0;

        // value
        float rotate_cx = (x0 + x2) * 0.5f;
        float rotate_cy = (y0 + y2) * 0.5f;
        // Value is the mouse's projection onto the line from the bottom vertex to the middle of
        // the top-right edge, as a clamped fraction. A mouse on that midpoint gives 1; on the
        // bottom vertex it gives 0.
        float rotate_brightMidx = (rotate_cx - x1);
        float rotate_brightMidy = (rotate_cy - y1);
        float rotate_localMousex = reline_mouseX - x1;
        float rotate_localMousey = reline_mouseY - y1;
        reline_directon_line = new Vector2(rotate_brightMidx, rotate_brightMidy);
        reline_directon_vetex = new Vector2(rotate_localMousex, rotate_localMousey);
        reline_lineMag = reline_directon_line.magnitude;
        reline_dir_linex = reline_directon_line.x;
        reline_dir_liney = reline_directon_line.y;
        reline_multip = (reline_dir_linex * reline_directon_vetex.x + reline_dir_liney * reline_directon_vetex.y) / (reline_lineMag * reline_lineMag);
        reline_mapLocalVetex = new Vector2(reline_multip * reline_dir_linex, reline_multip * reline_dir_liney);
        float value = (reline_mapLocalVetex.x * reline_dir_linex + reline_mapLocalVetex.y * reline_dir_liney > 0) ? Mathf.Clamp01(reline_mapLocalVetex.magnitude / reline_lineMag) : 0;
        int isx = Mathf.RoundToInt(saturation * 100);
        int isy = Mathf.RoundToInt(value * 100);
        if (Mathf.RoundToInt(hsva_tmp.y) != isx || Mathf.RoundToInt(hsva_tmp.z) != isy)
        {
            hsva_tmp.y = isx;
            hsva_tmp.z = isy;
        }
        Color _des = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _des.a = hsva_tmp.w / 100f;
        Color32 _des32 = new Color32((byte)(_des.r * 255 + 0.5f), (byte)(_des.g * 255 + 0.5f), (byte)(_des.b * 255 + 0.5f), (byte)(_des.a * 255 + 0.5f));
        _color = _des32;
        OnRGBAChanged();
    }

    /// <summary>
    /// Maps mouse x into hue 0 to 360 along the bar, inset by half the handle width at each end so
    /// the handle stays within the bar. Example: bar from 100 to 460, handle 20 wide gives range
    /// 110 to 450; mouse at 280 gives 170/340*360 = 180.
    /// </summary>
    public void HColorBarChangeHSVA()
    {
        float barHalfWeight = HBarRectTrans.rect.width * 0.5f;
        float _min = HImageMinSPos.x + barHalfWeight;
        float _max = HImageMaxSPos.x - barHalfWeight;
        float _allMag = _max - _min;
        int _h = Mathf.RoundToInt(((Mathf.Clamp(mousePos.x, _min, _max) - _min) / _allMag) * 360f);
        if (Mathf.RoundToInt(hsva_tmp.x) != _h)
        {
            hsva_tmp.x = _h;
        }
        Color _des = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _des.a = hsva_tmp.w / 100f;
        Color32 _des32 = new Color32((byte)(_des.r * 255 + 0.5f), (byte)(_des.g * 255 + 0.5f), (byte)(_des.b * 255 + 0.5f), (byte)(_des.a * 255 + 0.5f));
        _color = _des32;
        OnRGBAChanged();
    }

    /// <summary>
    /// Same mapping as the hue bar, giving saturation 0 to 100.
    /// </summary>
    public void SColorBarChangeHSVA()
    {
        float barHalfWeight = SBarRectTrans.rect.width * 0.5f;
        float _min = SImageMinSPos.x + barHalfWeight;
        float _max = SImageMaxSPos.x - barHalfWeight;
        float _allMag = _max - _min;
        int _s = Mathf.RoundToInt(((Mathf.Clamp(mousePos.x, _min, _max) - _min) / _allMag) * 100f);
        if (Mathf.RoundToInt(hsva_tmp.y) != _s)
        {
            hsva_tmp.y = _s;
        }
        Color _des = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _des.a = hsva_tmp.w / 100f;
        Color32 _des32 = new Color32((byte)(_des.r * 255 + 0.5f), (byte)(_des.g * 255 + 0.5f), (byte)(_des.b * 255 + 0.5f), (byte)(_des.a * 255 + 0.5f));
        _color = _des32;
        OnRGBAChanged();
    }

    /// <summary>
    /// Same mapping as the hue bar, giving value 0 to 100.
    /// </summary>
    public void VColorBarChangeHSVA()
    {
        float barHalfWeight = VBarRectTrans.rect.width * 0.5f;
        float _min = VImageMinSPos.x + barHalfWeight;
        float _max = VImageMaxSPos.x - barHalfWeight;
        float _allMag = _max - _min;
        int _v = Mathf.RoundToInt(((Mathf.Clamp(mousePos.x, _min, _max) - _min) / _allMag) * 100f);
        if (Mathf.RoundToInt(hsva_tmp.z) != _v)
        {
            hsva_tmp.z = _v;
        }
        Color _des = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _des.a = hsva_tmp.w / 100f;
        Color32 _des32 = new Color32((byte)(_des.r * 255 + 0.5f), (byte)(_des.g * 255 + 0.5f), (byte)(_des.b * 255 + 0.5f), (byte)(_des.a * 255 + 0.5f));
        _color = _des32;
        OnRGBAChanged();
    }

    /// <summary>
    /// Same mapping as the hue bar, giving alpha 0 to 100.
    /// </summary>
    public void AColorBarChangeHSVA()
    {
        float barHalfWeight = ABarRectTrans.rect.width * 0.5f;
        float _min = AImageMinSPos.x + barHalfWeight;
        float _max = AImageMaxSPos.x - barHalfWeight;
        float _allMag = _max - _min;
        int _a = Mathf.RoundToInt(((Mathf.Clamp(mousePos.x, _min, _max) - _min) / _allMag) * 100f);
        if (Mathf.RoundToInt(hsva_tmp.w) != _a)
        {
            hsva_tmp.w = _a;
        }
        Color _des = Color.HSVToRGB(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f);
        _des.a = hsva_tmp.w / 100f;
        Color32 _des32 = new Color32((byte)(_des.r * 255 + 0.5f), (byte)(_des.g * 255 + 0.5f), (byte)(_des.b * 255 + 0.5f), (byte)(_des.a * 255 + 0.5f));
        _color = _des32;
        OnRGBAChanged();
    }

    /// <summary>
    /// Single redraw entry used after every change to _color or hsva_tmp.
    /// </summary>
    public void OnRGBAChanged()
    {

        RefreshAll();
    }

    /// <summary>
    /// Pushes hsva_tmp into the field texts and the hex text, then positions every handle. Because
    /// the fields now hold the current values, the next _OnUpdate parse finds no change.
    /// </summary>
    public void RefreshAll()
    {
        RefreshHSVAImage();

        HInputField.text = (hsva_tmp.x).ToString();
        SInputField.text = (hsva_tmp.y).ToString();
        VInputField.text = (hsva_tmp.z).ToString();
        AInputField.text = (hsva_tmp.w).ToString();
        if (!hexaDecEndEdit)
        {
            // The hex text drops the leading character. With alpha, the first two digits are moved
            // to the end, the reverse of the reordering in _OnUpdate, and the result is saved as
            // the fallback string.
            string _outStr = hasAlpha ? StringConversion.Color32ToString(_color).Substring(1) : StringConversion.Color32RGBToString(_color).Substring(1);
            if (hasAlpha)
            {
                _outStr = _outStr.Substring(2, 6) + _outStr.Substring(0, 2);
            }
            hexaDecInputField.text = _outStr;
            lastEndEditStr = hexaDecInputField.text;
        }

        MoveHueCircleBarFromHSVA();
        RotatePaletteFromHSVA();
        MovePaletteBarFromHSVA();
        MoveHColorBarFromHSVA();
        MoveSColorBarFromHSVA();
        MoveVColorBarFromHSVA();
        MoveAColorBarFromHSVA();
    }

    /// <summary>
    /// Tints the gradient layers. The palette and saturation bar get the pure hue. The saturation
    /// bar's black overlay grows as value drops, with alpha (1-v)^(1/2.2) capped at 0.98: v=0.5
    /// gives about 0.73, v=0 gives 0.98. The value bar gets hue and saturation at full value, and
    /// the alpha bar the full color, opaque.
    /// </summary>
    public void RefreshHSVAImage()
    {
        Vector4 _tmp = new Vector4(hsva_tmp.x / 360f, hsva_tmp.y / 100f, hsva_tmp.z / 100f, hsva_tmp.w / 100f);

        Vector4 tmpForHueImage = _tmp;
        tmpForHueImage.y = 1.0f;
        tmpForHueImage.z = 1.0f;
        col_tmp = Color.HSVToRGB(tmpForHueImage.x, tmpForHueImage.y, tmpForHueImage.z);
        paletteHueImage.color = col_tmp;
        SHueImage.color = col_tmp;

        Color _tc = Color.black;
        float _multiple = 1 - _tmp.z;
        _tc.a = Mathf.Min(Mathf.Pow(_multiple, 1 / 2.2f), 0.98f);
        SValueImage.color = _tc;

        Vector4 tmpForVHue = _tmp;
        tmpForVHue.z = 1;
        col_tmp = Color.HSVToRGB(tmpForVHue.x, tmpForVHue.y, tmpForVHue.z);
        VHueImage.color = col_tmp;

        col_tmp = Color.HSVToRGB(_tmp.x, _tmp.y, _tmp.z);
        col_tmp.a = 1;
        AHueImage.color = col_tmp;
    }

    /// <summary>
    /// Puts the handle on the ring's middle track, at radius half the ring width times (1 -
    /// 22.5/256). With width 512 that is 256*0.912 = 233.5, and hue 270 lands at about (0,-233.5).
    /// Since sqrt only gives positive y, angles strictly between 180 and 360 flip it.
    /// </summary>
    public void MoveHueCircleBarFromHSVA()
    {
        float _angle = hsva_tmp.x;
        float tmpx = Mathf.Cos(_angle * Mathf.Deg2Rad);
        float tmpy = Mathf.Sqrt(1 - tmpx * tmpx);
        if (_angle > 180 && _angle < 360)
        {
            tmpy = -tmpy;
        }
        Vector2 _pos = new Vector2(tmpx, tmpy);

        _pos.x *= (hueCircleRectTrans.rect.width * 0.5f * (1 - (HUE_CIRCLE_THICKNESS * 0.5f) / (HUE_CIRCLE_RADIUS * 0.5f)));
        _pos.y *= (hueCircleRectTrans.rect.width * 0.5f * (1 - (HUE_CIRCLE_THICKNESS * 0.5f) / (HUE_CIRCLE_RADIUS * 0.5f)));

        hueCircleBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(_pos.x), Mathf.Round(_pos.y));
        float _tmpangle = _angle;
        float multiple = 0.5833333f;
        // Light or dark handle tint is chosen by whether the hue falls at or below a fixed
        // fraction of the full turn.
        hueCircleBar.color = ((_tmpangle >= 0 && _tmpangle <= 360 * multiple)) ? darkColor : lightColor;
    }

    /// <summary>
    /// Rotates the palette by the hue in degrees, which is why the hit test and drag work in the
    /// rotated palette's local space.
    /// </summary>
    public void RotatePaletteFromHSVA()
    {
        var _angle = (int)hsva_tmp.x;
        paletteRectTrans.eulerAngles = (Vector3)new IntVector3(0, 0, _angle);
    }

    /// <summary>
    /// Places the palette handle in the unrotated frame's local space. Value moves a point from the
    /// bottom vertex toward the middle of the top-right edge. A line through that point parallel to
    /// the top-right edge meets the left edge at (b0,b01) and the bottom-right edge at x01, and
    /// saturation interpolates between those two. At v=0 both meet at the bottom vertex, so
    /// saturation has no effect.
    /// </summary>
    public void MovePaletteBarFromHSVA()
    {
        float _imgToValue = hsva_tmp.z / 100f;   // normalize by dividing 100
        float _imgToSaturation = hsva_tmp.y / 100f;  // normalize by dividing 100

        Vector2 _fixPaletteLocalMin = paletteFixedTrans.rect.min;
        Vector2 _fixPaletteLocalMax = paletteFixedTrans.rect.max;
        float _fixPaletteWidth = _fixPaletteLocalMax.x - _fixPaletteLocalMin.x;
        float bottomy = _fixPaletteLocalMin.y + _fixPaletteWidth * SIDE_LENGTH_MULTIPLE * 0.5f;
        float topy = _fixPaletteLocalMax.y - _fixPaletteWidth * SIDE_LENGTH_MULTIPLE * 0.5f;
        float bottomx = _fixPaletteLocalMin.x + _fixPaletteWidth * LEFT_MARGIN_MULTIPLE;
        float topx = bottomx;
        float leftx = bottomx;
        float lefty = bottomy;
        float rightx = _fixPaletteWidth * RIGHT_POINT_MULTIPLE + _fixPaletteLocalMin.x;
        float righty = _fixPaletteWidth * 0.5f + _fixPaletteLocalMin.y;
        float dirx0 = (topx + rightx) * 0.5f;
        float diry0 = (topy + righty) * 0.5f;
        float tpx0 = (dirx0 - bottomx) * _imgToValue;
        float tpy0 = (diry0 - bottomy) * _imgToValue;
        float node0x = bottomx + tpx0;
        float node0y = bottomy + tpy0;

        float slope1 = (topy - righty) / (topx - rightx);
        float b1 = node0y - slope1 * node0x;

        float b0 = bottomx;
        float b01 = bottomx * slope1 + b1;

        float tly = (righty - lefty) / (rightx - leftx);
        float x01;
        float tly1 = (x01 = ((lefty - tly * leftx - b1) / (slope1 - tly))) * slope1 + b1;
        var normailzedDirx = (x01 - b0);
        var normailzedDiry = (tly1 - b01);

        var mdX = normailzedDirx * _imgToSaturation;
        var mdY = normailzedDiry * _imgToSaturation;
        var _x = b0 + mdX;
        var _y = b01 + mdY;
        paletteBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(_x), Mathf.Round(_y));
        // Example: v=1, s=0 gives 1 > 0.5, so the dark tint; v=1, s=1 gives 0.5, not greater, so
        // the light tint.
        paletteBar.color = (_imgToValue - _imgToSaturation * 0.5f > 0.5f) ? darkColor : lightColor;
    }

    /// <summary>
    /// Handle x runs from 0 to the bar width minus the handle width. Example: hue 180 on a 360-wide
    /// bar with a 20-wide handle gives 340*0.5 = 170.
    /// </summary>
    public void MoveHColorBarFromHSVA()
    {
        float outerCliceWidth = HImageRectTrans.rect.width - HBarRectTrans.rect.width;
        float _y = hsva_tmp.x / 360f * outerCliceWidth;

        HBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(_y), HBarRectTrans.anchoredPosition.y);
    }

    /// <summary>
    /// Same as the hue handle, scaled by saturation out of 100.
    /// </summary>
    public void MoveSColorBarFromHSVA()
    {
        float outerCliceWidth = SImageRectTrans.rect.width - SBarRectTrans.rect.width;
        float _y = hsva_tmp.y / 100f * outerCliceWidth;

        SBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(_y), SBarRectTrans.anchoredPosition.y);
    }

    /// <summary>
    /// Same as the hue handle, scaled by value out of 100.
    /// </summary>
    public void MoveVColorBarFromHSVA()
    {
        float outerCliceWidth = VImageRectTrans.rect.width - VBarRectTrans.rect.width;
        float _y = hsva_tmp.z / 100f * outerCliceWidth;

        VBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(_y), VBarRectTrans.anchoredPosition.y);
    }

    /// <summary>
    /// Same as the hue handle, scaled by alpha out of 100.
    /// </summary>
    public void MoveAColorBarFromHSVA()
    {
        float outerCliceWidth = AImageRectTrans.rect.width - ABarRectTrans.rect.width;
        float _y = hsva_tmp.w / 100f * outerCliceWidth;

        ABarRectTrans.anchoredPosition = new Vector2(Mathf.Round(_y), ABarRectTrans.anchoredPosition.y);
    }

    // if the window is in background or not focused
    public void OnApplicationFocus(bool focus)
    {
        // Unity calls this on focus changes; losing focus closes the picker, and regaining it does
        // nothing.
        if (!focus)
        {
            _Close();
        }
    }

    public void OnCloseClick()
    {
        _Close();
    }
}
