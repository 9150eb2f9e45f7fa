/*
 * Shows and edits the solar-sail orbits whose ids arrive as the panel's data, for the swarm of the
 * sphere that the editor has selected. _OnInit reads the ids, sets slider ranges and builds the
 * histogram. _OnOpen collapses the colour group and fills the orbit text. Each _OnUpdate rewrites
 * the title, the swarm status and the colour group, and on a self-tuning countdown rebuilds the
 * remaining-life histogram and the absorbed/free bar for sails on those orbits. Orbit edit mode
 * drives the editor's orbit preview, is checked in every _OnLateUpdate and is committed on
 * confirm, while two reentrancy flags keep the sliders and input fields in step.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDESwarmOrbitInfo : ManualBehaviour
{
    /// <summary>
    /// Seconds between automatic histogram rebuilds. It starts at 1 and SetHistoRefreshInterval
    /// retunes it after each rebuild from how long that rebuild took.
    /// </summary>
    private float histoRefreshInterval = 1f;

    [SerializeField]
    public UIDysonEditor editor;
    [SerializeField]
    public UIDEControlPanel controlPanel;
    [SerializeField]
    public RectTransform selfRect;

    [SerializeField]
    public Color defaultOrbirColor;

    [Header("Histogram")]
    [SerializeField]
    public UIHistogram sailHistogram;
    [SerializeField]
    public UIButton refreshButton;
    [SerializeField]
    public Gradient histogradient;

    [Header("Sail Stats")]
    [SerializeField]
    public RectTransform statsRect;
    [SerializeField]
    public RectTransform barRect;
    [SerializeField]
    public Image blueBarImg;
    [SerializeField]
    public Image orangeBarImg;
    [SerializeField]
    public Text leftLabelText;
    [SerializeField]
    public Text rightLabelText;
    [SerializeField]
    public Text leftValueText;
    [SerializeField]
    public Text rightValueText;
    /// <summary>
    /// Set by SetHistoRefreshInterval when a rebuild costs more than 30. It then stops automatic
    /// rebuilds and enables the refresh button, and only _OnInit clears it.
    /// </summary>
    private bool manualRefreshHisto;
    /// <summary>
    /// Countdown in seconds to the next automatic rebuild, reduced by Time.deltaTime in _OnUpdate.
    /// </summary>
    private float histoRefreshCd;
    private int histoDiv;

    [Header("Swarm Info")]
    [SerializeField]
    public RectTransform infoRect;
    [SerializeField]
    public Text titleText;
    [SerializeField]
    public Text statusText;
    [SerializeField]
    public Text sailCntText;
    [SerializeField]
    public Text swarmGenText;

    [Header("Orbit Info")]
    [SerializeField]
    public GameObject editGroup;
    [SerializeField]
    public GameObject valuesGroup;
    [SerializeField]
    public UIButton editOrbitButton;
    [SerializeField]
    public UIButton editConfirmButton;
    [SerializeField]
    public UIButton editCancelButton;

    [SerializeField]
    public Text radiusText;
    [SerializeField]
    public Text inclinationText;
    [SerializeField]
    public Text anText;

    [SerializeField]
    public Image Slider0Fg;
    [SerializeField]
    public Slider slider0;
    [SerializeField]
    public InputField input0;
    [SerializeField]
    public Slider slider1;
    [SerializeField]
    public InputField input1;
    [SerializeField]
    public Slider slider2;
    [SerializeField]
    public InputField input2;

    [Header("Color Group")]
    [SerializeField]
    public UIButton orbitColorButton;
    [SerializeField]
    public CanvasGroup colorEditCanvasGroup;
    [SerializeField]
    public RectTransform colorEditRect;

    [SerializeField]
    public Image orbitColorImg;
    [SerializeField]
    public Image saturationImg;
    [SerializeField]
    public Slider slider_h;
    [SerializeField]
    public InputField input_h;
    [SerializeField]
    public RectTransform handle_h;
    [SerializeField]
    public Slider slider_s;
    [SerializeField]
    public InputField input_s;
    [SerializeField]
    public RectTransform handle_s;
    [SerializeField]
    public Slider slider_v;
    [SerializeField]
    public InputField input_v;
    [SerializeField]
    public RectTransform handle_v;
    /// <summary>
    /// Drives the four target* properties below, and whether UpdateOrbitColorGroup writes the
    /// slider colour into the swarm.
    /// </summary>
    private bool editColorMode;

    
    private DysonSwarm swarm;
    /// <summary>
    /// Orbit ids taken from the panel data. The first entry alone supplies the colour, the edit
    /// values and the edited orbit.
    /// </summary>
    private List<int> orbits;
    /// <summary>
    /// When the colour editor expands by 86 px, the swarm info and sail stats blocks move down by
    /// the same 86 (-164 to -250, -264 to -350).
    /// </summary>
    private float targetColorGroupHeight => editColorMode ? 86f : 0f;
    private float targetColorGroupAlpha => editColorMode ? 1f : 0f;
    private float targetSwarmInfoPosY => editColorMode ? -250 : -164f;
    private float targetSailStatPosY => editColorMode ? -350f : -264f;

    /// <summary>
    /// This setter and the two position setters below truncate to int, so the layout lands on whole
    /// pixels while it is lerped each frame.
    /// </summary>
    private float colorGroupHeight
    {
        get => colorEditRect.rect.height;
        set => colorEditRect.sizeDelta = new Vector2(colorEditRect.sizeDelta.x, (int)value);
    }

    private float colorGroupAlpha
    {
        get => colorEditCanvasGroup.alpha;
        set => colorEditCanvasGroup.alpha = value;
    }

    private float swarmInfoPosY
    {
        get => infoRect.anchoredPosition.y;
        set => infoRect.anchoredPosition = new Vector2(infoRect.anchoredPosition.x, (int)value);
    }

    private float sailStatPosY
    {
        get => statsRect.anchoredPosition.y;
        set => statsRect.anchoredPosition = new Vector2(statsRect.anchoredPosition.x, (int)value);
    }

    private bool _orbitEditMode;
    /// <summary>
    /// Every assignment, even of the current value, swaps the edit/confirm/cancel buttons, swaps
    /// the edit and values groups, and opens or closes the editor's orbit preview.
    /// </summary>
    public bool orbitEditMode
    {
        get => _orbitEditMode;
        set
        {
            _orbitEditMode = value;
            editOrbitButton.gameObject.SetActive(!orbitEditMode);
            editConfirmButton.gameObject.SetActive(orbitEditMode);
            editCancelButton.gameObject.SetActive(orbitEditMode);

            editGroup.SetActive(orbitEditMode);
            valuesGroup.SetActive(!orbitEditMode);

            if (orbitEditMode)
            {
                editor.orbitPreview._Open();
            }
            else
            {
                editor.orbitPreview._Close();
            }
        }
    }

    /// <summary>
    /// Reused for the energy readout in UpdateSwarmInfo, so that no new builder is allocated each
    /// frame.
    /// </summary>
    private StringBuilder sbw;
    /// <summary>
    /// While a handler writes to an orbit slider, sliderEventLock is true so that the
    /// onValueChanged it raises is ignored. sliderEventLock2 does the same for the H/S/V sliders.
    /// </summary>
    private bool sliderEventLock;
    private bool sliderEventLock2;

    protected override void _OnCreate()
    {
        sbw = new StringBuilder("          W", 16);
        sailHistogram._Create();
    }

    protected override void _OnDestroy()
    {
        sailHistogram._Destroy();
    }

    protected override bool _OnInit()
    {
        // The cast yields null if data is not a List<int>. _OnUpdate indexes orbits[0], so it
        // needs at least one id.
        orbits = data as List<int>;
        swarm = editor.selection.viewDysonSphere.swarm;

        // Resets the edit buttons and closes the preview before the sliders are configured.
        orbitEditMode = false;

        // The radius range comes from the sphere and is whole numbers. Inclination is 0–180 and
        // azimuth is 0–360.
        slider0.minValue = editor.selection.viewDysonSphere.minOrbitRadius;
        slider0.maxValue = editor.selection.viewDysonSphere.maxOrbitRadius;
        slider0.wholeNumbers = true;
        slider1.minValue = 0f;
        slider1.maxValue = 180f;
        slider2.minValue = 0f;
        slider2.maxValue = 360f;

        // Colour sliders work in degrees and percent. UpdateOrbitColorGroup divides them back into
        // the 0–1 range.
        slider_h.minValue = 0f;
        slider_h.maxValue = 360f;
        slider_s.minValue = 0f;
        slider_s.maxValue = 100f;
        slider_v.minValue = 0f;
        slider_v.maxValue = 100f;

        // The histogram must be initialised before its division is read into histoDiv.
        InitSailHistogram();
        histoDiv = sailHistogram.division;
        histoRefreshCd = histoRefreshInterval;

        // This check uses the whole swarm's sailCount, not the count on the selected orbits;
        // _OnUpdate later narrows it to the selected orbits.
        if (swarm != null && swarm.sailCount > 0)
        {
            sailHistogram._Open();
            RefreshSailHistogram();
            barRect.gameObject.SetActive(true);
            RefreshSailStateStats();
        }
        else
        {
            sailHistogram._Close();
            barRect.gameObject.SetActive(false);
        }
        manualRefreshHisto = false;
        // The result is false only when the selection has no swarm.
        return swarm != null;
    }

    protected override void _OnFree()
    {
        swarm = null;
        orbitEditMode = false;
        sailHistogram._Free();
    }

    protected override void _OnRegEvent()
    {
        editOrbitButton.onClick += OnEditOrbitClick;
        editConfirmButton.onClick += OnEditConfirmClick;
        editCancelButton.onClick += OnEditCancelClick;
        orbitColorButton.onClick += OnColorButtonClick;
        slider0.onValueChanged.AddListener(OnSlider0Change);
        slider1.onValueChanged.AddListener(OnSlider1Change);
        slider2.onValueChanged.AddListener(OnSlider2Change);
        slider_h.onValueChanged.AddListener(OnSliderHChange);
        slider_s.onValueChanged.AddListener(OnSliderSChange);
        slider_v.onValueChanged.AddListener(OnSliderVChange);

        input0.onEndEdit.AddListener(OnInput0ValueEnd);
        input1.onEndEdit.AddListener(OnInput1ValueEnd);
        input2.onEndEdit.AddListener(OnInput2ValueEnd);
        input_h.onEndEdit.AddListener(OnInputHValueEnd);
        input_s.onEndEdit.AddListener(OnInputSValueEnd);
        input_v.onEndEdit.AddListener(OnInputValueEnd);

        refreshButton.onClick += OnRefreshButtonClick;
    }
    protected override void _OnUnregEvent()
    {
        editOrbitButton.onClick -= OnEditOrbitClick;
        editConfirmButton.onClick -= OnEditConfirmClick;
        editCancelButton.onClick -= OnEditCancelClick;
        orbitColorButton.onClick -= OnColorButtonClick;
        // RemoveAllListeners also drops any listeners that other code added to these events.
        slider0.onValueChanged.RemoveAllListeners();
        slider1.onValueChanged.RemoveAllListeners();
        slider2.onValueChanged.RemoveAllListeners();
        slider_h.onValueChanged.RemoveAllListeners();
        slider_s.onValueChanged.RemoveAllListeners();
        slider_v.onValueChanged.RemoveAllListeners();

        input0.onEndEdit.RemoveAllListeners();
        input1.onEndEdit.RemoveAllListeners();
        input2.onEndEdit.RemoveAllListeners();
        input_h.onEndEdit.RemoveAllListeners();
        input_s.onEndEdit.RemoveAllListeners();
        input_v.onEndEdit.RemoveAllListeners();

        refreshButton.onClick -= OnRefreshButtonClick;
    }

    protected override void _OnOpen()
    {
        if (swarm != null)
        {
            // Snaps the colour group shut at once. The positions match the non-edit targets, so
            // the lerps in UpdateOrbitColorGroup start already settled.
            editColorMode = false;
            colorGroupHeight = 0f;
            colorGroupAlpha = 0f;

            swarmInfoPosY = -164f;
            sailStatPosY = -264f;

            SetOrbitInfo();
            UpdateSwarmInfo();
        }
    }

    protected override void _OnClose()
    {
        editColorMode = false;
        _Free();
    }

    protected override void _OnUpdate()
    {
        // Translated label plus the first id. Further ids are appended comma-separated, so ids [3,
        // 5] give "... #3, 5".
        string orbitStrTitle = Localization.Translate("轨道") + " #" + orbits[0];

        if (orbits.Count == 1)
        {
            titleText.text = orbitStrTitle;
        }
        else
        {
            StringBuilder sb = new StringBuilder(orbitStrTitle);
            for (int i = 1; i < orbits.Count; i++)
            {
                sb.Append(", " + orbits[i]);
            }
            titleText.text = sb.ToString();
        }

        UpdateSwarmInfo();
        UpdateOrbitColorGroup();
        // Sails counted on the selected orbits only. This count decides whether the histogram and
        // bar are shown at all.
        int sailCount = 0;
        foreach (int item in orbits)
        {
            sailCount += swarm.SailCountOnOrbit(item);
        }
        if (sailCount > 0)
        {
            // Automatic mode. The button stays disabled, and once the countdown expires the
            // histogram is rebuilt under a stopwatch. The duration times 1000 retunes the interval
            // before the countdown restarts.
            if (!manualRefreshHisto)
            {
                refreshButton.button.interactable = false;
                histoRefreshCd -= Time.deltaTime;
                if (histoRefreshCd <= 0f)
                {
                    if (!sailHistogram.active)
                    {
                        sailHistogram._Open();
                    }
                    HighStopwatch hightStopwatch = new HighStopwatch();
                    hightStopwatch.Begin();
                    RefreshSailHistogram();
                    double duration = hightStopwatch.duration;
                    SetHistoRefreshInterval((float)duration * 1000f);
                    histoRefreshCd = histoRefreshInterval;

                }
                // In automatic mode the absorbed/free bar is refreshed every frame, independent of
                // the histogram countdown.
                barRect.gameObject.SetActive(true);
                RefreshSailStateStats();
            }
            else
            {
                // Manual mode. Only the refresh button rebuilds the histogram, and the bar is no
                // longer refreshed here.
                refreshButton.button.interactable = true;
            }
        }
        else
        {
            // With no sails on these orbits, the bar is hidden and the histogram closed. _Update
            // below still runs.
            barRect.gameObject.SetActive(false);
            sailHistogram._Close();
        }

        sailHistogram._Update();
    }

    protected override void _OnLateUpdate()
    {
        // Runs only while editing. CheckSwarmRadius returns 0 for a valid radius, and -2, -1 or
        // any other value each select a different localization key for the error tip.
        if (orbitEditMode)
        {
            string error = "";
            float radius = slider0.value;
            int retval = editor.selection.viewDysonSphere.CheckSwarmRadius(radius);
            if (retval == -2)
            {
                error = "靠近行星轨道";
            }
            else if (retval == -1)
            {
                error = "靠近戴森壳层";
            }
            else if (retval != 0)
            {
                error = "半径超出范围";
            }

            // An invalid radius turns the slider red, disables confirm and sets the preview to
            // state 1.
            Slider0Fg.color = (retval == 0) ? controlPanel.normalColor3 : controlPanel.redColor3;
            editConfirmButton.button.interactable = retval == 0;

            float radius2 = slider0.value;
            // Same Euler convention (0, -azimuth, -inclination) as OnEditOrbitClick and
            // OnEditConfirmClick, so the preview matches what confirm applies.
            Quaternion rotation = Quaternion.Euler(0, -slider2.value, -slider1.value);
            editor.orbitPreview.state = (retval == 0) ? 0 : 1;
            editor.orbitPreview.targetRadius = radius2;
            editor.orbitPreview.targetRotation = rotation;
            editor.orbitPreview.isLayer = false;

            if (!string.IsNullOrEmpty(error))
            {
                // Places the error tip along the radius slider. A value halfway along gives 139 +
                // 0.5 × 230 = 254.
                float radiusNormRange = slider0.normalizedValue;
                controlPanel.orbitErrorTip.offset.x = 139f + radiusNormRange * 230f;
                controlPanel.orbitErrorTip.SetText(error);
            }
            else
            {
                controlPanel.orbitErrorTip._Close();
            }

            controlPanel.orbitErrorTip._LateUpdate();
        }
    }

    public void UpdateOrbitColorGroup()
    {
        // Colour comes from the first orbit. A w above 0.5 means a stored colour is shown;
        // otherwise defaultOrbirColor is used.
        Vector4 hsva = swarm.orbitColorsHSVA[this.orbits[0]];
        Color color = Color.HSVToRGB(hsva.x, hsva.y, hsva.z);
        orbitColorButton.transitions[0].normalColor = orbitColorImg.color = hsva.w > 0.5f ? color : defaultOrbirColor;
        // The saturation strip shows the current hue at full saturation and value.
        saturationImg.color = Color.HSVToRGB(hsva.x, 1, 1);

        // Each frame moves halfway toward the target. From 0 toward 86 the height goes 43, 64, 75,
        // and so on.
        colorGroupHeight = Mathf.Lerp(colorGroupHeight, targetColorGroupHeight, 0.5f);
        colorGroupAlpha = Mathf.Lerp(colorGroupAlpha, targetColorGroupAlpha, 0.5f);
        // 350 = 264+86
        swarmInfoPosY = Mathf.Lerp(swarmInfoPosY, targetSwarmInfoPosY, 0.5f);
        sailStatPosY = Mathf.Lerp(sailStatPosY, targetSailStatPosY, 0.5f);

        // While the colour editor is open, this runs every frame. It converts the sliders to 0–1
        // and writes the colour with w = 1 to every selected orbit.
        if (editColorMode)
        {
            float h = slider_h.value / 360f;
            float s = slider_s.value / 100f;
            float v = slider_v.value / 100f;

            // The handle shifts left by up to 3 px. For h = 0.5, RoundToInt(1.5) = 2 gives -2.
            handle_h.anchoredPosition = new Vector2(-Mathf.RoundToInt(h * 3f), handle_h.anchoredPosition.y);
            handle_s.anchoredPosition = new Vector2(-Mathf.RoundToInt(s * 3f), handle_s.anchoredPosition.y);
            handle_v.anchoredPosition = new Vector2(-Mathf.RoundToInt(v * 3f), handle_v.anchoredPosition.y);

            Vector4 newHsva = new Vector4(h, s, v, 1f);
            foreach (int item in orbits)
            {
                
                swarm.SetOrbitColor(item, newHsva);
            }
        }
    }

    public void UpdateSwarmInfo()
    {
        // Becomes the fraction of selected orbits that are enabled. One of two enabled gives 0.5,
        // which shows "——" and keeps the text's previous colour.
        float enabled = 0f;
        int sailCount = 0;
        long numEnergyGen = 0L;

        foreach (int item in orbits)
        {
            if (swarm.OrbitEnabled(item))
            {
                enabled += 1f;
            }
            sailCount += swarm.SailCountOnOrbit(item);
            numEnergyGen += swarm.EnergyGenOnOrbit(item);
        }

        enabled /= orbits.Count;

        if (enabled == 0f)
        {
            statusText.text = Localization.Translate("已停用");
            statusText.color = controlPanel.redColor2;
        }
        else if ((enabled > 0f) && (enabled < 1f))
        {
            statusText.text = "——";
        }
        else
        {
            statusText.text = Localization.Translate("已启用");
            statusText.color = controlPanel.normalColor2;
        }
        sailCntText.text = sailCount.ToString();
        // The summed generation is multiplied by 60 and formatted into the reused builder.
        StringBuilderUtility.WriteKMG(sbw, 9, numEnergyGen * 60L, true);
        swarmGenText.text = sbw.ToString();
    }

    public void SetOrbitInfo()
    {
        if (orbits == null)
        {
            return;
        }
        editOrbitButton.button.interactable = true;
        // With several orbits, the values show dashes and editing is disabled, because only one
        // orbit can be edited.
        if (orbits.Count > 1)
        {
            string textval;
            inclinationText.text = textval = anText.text = "——";
            radiusText.text = textval;
            editOrbitButton.button.interactable = false;
        }
        else
        {
            SailOrbit sailOrbit = swarm.orbits[orbits[0]];
            radiusText.text = sailOrbit.radius.ToString("0#") + Localization.Translate("空格米");
            // Inclination is the negated z Euler angle, kept at 0 when zero and otherwise wrapped
            // by 360. A z of 330 gives 30. Azimuth uses y in the same way.
            float incline = -sailOrbit.rotation.eulerAngles.z == 0f ? (0f - sailOrbit.rotation.eulerAngles.z) : 360f + -sailOrbit.rotation.eulerAngles.z;
            float az = -sailOrbit.rotation.eulerAngles.y == 0f ? (0f - sailOrbit.rotation.eulerAngles.y) : 360f + -sailOrbit.rotation.eulerAngles.y;
            int inclineInt = (int)incline;
            // The fraction is converted to arcminutes, so 30.5 is shown as "30° 30′".
            int inclineDec = (int)((incline - inclineInt) * 60f);
            int azInt = (int)az;
            int azDec = (int)((az - azInt) * 60f);
            inclinationText.text = $"{inclineInt}° {inclineDec}′";
            anText.text = $"{azInt}° {azDec}′";
        }

        input0.textComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
        input1.textComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
        input2.textComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
    }

    public void OnDisplayEButtonClick(int obj)
    {
        if (orbits == null || swarm == null)
        {
            return;
        }
        foreach (int item in orbits)
        {
            // Applies the same render switch to each selected orbit. OnDisplayGButtonClick below
            // differs only in its last argument.
            editor.SwitchRenderState(item, true, true);
        }
    }
    public void OnDisplayGButtonClick(int obj)
    {
        if (orbits == null || swarm == null)
        {
            return;
        }
        foreach (int item in orbits)
        {
            editor.SwitchRenderState(item, true, false);
        }
    }


    public void OnEditOrbitClick(int obj)
    {
        if (orbits == null || swarm == null)
        {
            return;
        }
        // Toggles edit mode. Entering loads orbits[0] into the sliders, inputs and preview;
        // leaving restores the text values.
        orbitEditMode = !orbitEditMode;
        if (orbitEditMode)
        {
            SailOrbit sailOrbit = swarm.orbits[orbits[0]];
            float incline = -sailOrbit.rotation.eulerAngles.z == 0f ? (0f - sailOrbit.rotation.eulerAngles.z) : 360f + -sailOrbit.rotation.eulerAngles.z;
            float az = -sailOrbit.rotation.eulerAngles.y == 0f ? (0f - sailOrbit.rotation.eulerAngles.y) : 360f + -sailOrbit.rotation.eulerAngles.y;
            slider0.value = sailOrbit.radius;
            slider1.value = incline;
            slider2.value = az;
            // The slider writes above already ran OnSlider handlers, which rounded the values and
            // wrote the inputs. These lines overwrite that text with the unrounded angles.
            input0.text = slider0.value.ToString("0");
            input1.text = incline.ToString();
            input2.text = az.ToString();
            editor.orbitPreview.targetRadius = slider0.value;
            // Setting both target and real radius, plus the rotation, makes the preview start at
            // the orbit's current shape.
            editor.orbitPreview.realRadius = slider0.value;
            editor.orbitPreview.rotation = Quaternion.Euler(0, -slider2.value, -slider1.value);
            editor.orbitPreview.isLayer = false;
        }
        else
        {
            SetOrbitInfo();
        }
    }
    public void OnEditConfirmClick(int obj)
    {
        GameMain.UnlockFullscreenPauseOneFrame();
        DysonSphere viewDysonSphere = editor.selection.viewDysonSphere;
        float editRadius = slider0.value;
        // Typed angle text takes priority over the slider and is clamped to the slider range.
        // Unparsable text falls back to the slider value.
        if (!float.TryParse(input2.text, out float editAz))
        {
            editAz = slider2.value;
        }
        else
        {
            editAz = Mathf.Clamp(editAz, slider2.minValue, slider2.maxValue);
        }
        if (!float.TryParse(input1.text, out var editInc))
        {
            editInc = slider1.value;
        }
        else
        {
            editInc = Mathf.Clamp(editInc, slider1.minValue, slider1.maxValue);
        }
        Quaternion editRot = Quaternion.Euler(0, -editAz, -editInc);
        // The radius comes from the slider alone and may be adjusted in place by QuerySwarmRadius
        // before the edit is applied to orbits[0].
        viewDysonSphere.QuerySwarmRadius(ref editRadius);
        viewDysonSphere.swarm.EditOrbit(orbits[0], editRadius, editRot);
        orbitEditMode = false;
        SetOrbitInfo();
        // Orbit gizmos are rebuilt so that the scene reflects the new radius and rotation.
        editor.RefreshSwarmOrbitGizmos();
    }
    public void OnEditCancelClick(int obj)
    {
        orbitEditMode = false;
    }
    /// <summary>
    /// Rounds the value and writes it back. Writing slider0.value raises onValueChanged again,
    /// which the lock ignores, so the handler does not recurse.
    /// </summary>
    public void OnSlider0Change(float val)
    {
        if (!sliderEventLock)
        {
            sliderEventLock = true;
            val = Mathf.Round(val);
            slider0.value = val;
            input0.text = val.ToString("0");
            sliderEventLock = false;
        }
    }
    public void OnSlider1Change(float val)
    {
        if (!sliderEventLock)
        {
            sliderEventLock = true;
            // Rounds to whole degrees, so 45.6 becomes 46.
            val = Mathf.Round(val / 1f) * 1f;
            slider1.value = val;
            input1.text = val.ToString();
            sliderEventLock = false;
        }
    }
    public void OnSlider2Change(float val)
    {
        if (!sliderEventLock)
        {
            sliderEventLock = true;
            val = Mathf.Round(val / 1f) * 1f;
            slider2.value = val;
            input2.text = val.ToString();
            sliderEventLock = false;
        }
    }

    /// <summary>
    /// The lock is held so the slider handler's rounding is skipped. A parsed value is clamped into
    /// the slider; failed parsing keeps the slider value, and the text is always reset from the
    /// slider. Typing 500 against a maximum of 400 shows 400.
    /// </summary>
    public void OnInput0ValueEnd(string val)
    {
        sliderEventLock = true;

        if (!float.TryParse(val, out var radius))
        {
            radius = slider0.value;
        }
        else
        {
            slider0.value = Mathf.Clamp(radius, slider0.minValue, slider0.maxValue);
        }
        input0.text = slider0.value.ToString();

        sliderEventLock = false;
    }
    /// <summary>
    /// Because the lock skips rounding, typed fractions such as 12.5 stay on the slider unrounded.
    /// </summary>
    public void OnInput1ValueEnd(string val)
    {
        sliderEventLock = true;

        if (!float.TryParse(val, out var inclination))
        {
            inclination = slider1.value;
        }
        else
        {
            slider1.value = Mathf.Clamp(inclination, slider1.minValue, slider1.maxValue);
        }
        input1.text = slider1.value.ToString();

        sliderEventLock = false;
    }
    public void OnInput2ValueEnd(string val)
    {
        sliderEventLock = true;

        if (!float.TryParse(val, out var azimuth))
        {
            azimuth = slider2.value;
        }
        else
        {
            slider2.value = Mathf.Clamp(azimuth, slider2.minValue, slider2.maxValue);
        }
        input2.text = slider2.value.ToString();

        sliderEventLock = false;
    }

    /// <summary>
    /// Buckets sails on the selected orbits by their expiry time minus gameTick. The span is
    /// solarSailLife × 60, and step is span / division. With division 10 and a life of 600, step is
    /// 3600: a remaining time of 7300 falls in bucket 2, and 40000 gives index 11, which is clamped
    /// to the extra bucket 10 and later folded into bucket 9.
    /// </summary>
    public float[] CalculateSailLifeDistribution(int division, out float maxCount)
    {
        maxCount = 0f;
        // Any division of 1 or less, or a missing swarm, returns null with maxCount 0.
        if (division <= 1 || swarm == null)
        {
            return null;
        }
        ExpiryOrder[] expiryOrder = swarm.expiryOrder;
        float maxSailLife = GameMain.history.solarSailLife * 60f;
        long gameTick = GameMain.gameTick;
        float[] values = new float[division + 1];
        float step = maxSailLife / (float)division;
        for (int i = 0; i < expiryOrder.Length; i++)
        {
            // Entries whose index and time are both zero are treated as empty slots and skipped.
            if (expiryOrder[i].index != 0 || expiryOrder[i].time != 0)
            {
                int thisOrbit = (int)swarm.sailInfos[expiryOrder[i].index].orbit;
                if (!orbits.Contains(thisOrbit))
                {
                    continue;
                }

                // The cap at step × 1000 keeps the later float-to-int division small.
                // Already-expired sails give negative time and land in bucket 0.
                float time = expiryOrder[i].time - gameTick;
                if (time > step * 1000f)
                {
                    time = step * 1000.0f;
                }
                int group = (int)(time / step);
                if (group >= values.Length)
                {
                    group = values.Length - 1;
                }
                else if (group < 0)
                {
                    group = 0;
                }
                values[group] += 1f;
            }
        }
        float[] newValues = new float[division];
        for (int j = 0; j < newValues.Length; j++)
        {
            newValues[j] = values[j];
        }
        // Folds the overflow bucket into the last visible bucket, so the result has exactly
        // division entries.
        newValues[division - 1] += values[division];
        for (int k = 0; k < newValues.Length; k++)
        {
            maxCount = ((maxCount > newValues[k]) ? maxCount : newValues[k]);
        }
        return newValues;
    }

    public void InitSailHistogram()
    {
        sailHistogram._Init(null);
        sailHistogram.uiCamera = editor.uiCamera;

        // A one-pixel-high colour map the width of the graph, sampled from the gradient at
        // positions 0 up to just below 1.
        Texture2D colorMapTex1 = new Texture2D(sailHistogram.graph_width, 1, TextureFormat.ARGB32, false);
        for (int w = 0; w < sailHistogram.graph_width; w++)
        {
            colorMapTex1.SetPixel(w, 0, histogradient.Evaluate(w / (float)sailHistogram.graph_width));
        }
        colorMapTex1.Apply();

        sailHistogram.SetHistogram(
            colorMapTex1,
            "空格秒",
            null
        );
    }

    public void RefreshSailHistogram()
    {
        // Division is re-read on every refresh, so each rebuild uses the histogram's current
        // bucket count.
        histoDiv = sailHistogram.division;
        float maxCount;
        float[] values = CalculateSailLifeDistribution(histoDiv, out maxCount);
        // The range passed is the unscaled solarSailLife, while the buckets used the ×60 span.
        sailHistogram.SetData(values, GameMain.history.solarSailLife, maxCount);
    }

    /// <summary>
    /// Counts absorb orders with a positive time that belong to the selected orbits. Blue shows
    /// count / sailCount.
    /// </summary>
    public void RefreshSailStateStats()
    {
        AbsorbOrder[] absorbOrders = swarm.absorbOrder;

        int count = 0;

        for (int i = 0; i < absorbOrders.Length; i++)
        {
            
            if (absorbOrders[i].time > 0L)
            {
                if (orbits.Contains((int)swarm.sailInfos[absorbOrders[i].index].orbit))
                {
                    count++;
                }
            }
        }

        int sailCount = 0;
        foreach (int item in orbits)
        {
            sailCount += swarm.SailCountOnOrbit(item);
        }

        float NormalizedValue = 0.0f;
        if (sailCount > 0)
        {
            NormalizedValue = (float)count / (float)sailCount;
        }

        // A non-zero share gets at least 2 % of blue, and orange fills the rest less a 0.005 gap.
        // One of 200 gives 0.005, so blue is 0.02 and orange 0.975. Zero gives no blue and full
        // orange.
        blueBarImg.fillAmount = NormalizedValue > 0 ? Mathf.Max(NormalizedValue, 0.02f) : 0f;
        orangeBarImg.fillAmount = NormalizedValue > 0 ? 1f - blueBarImg.fillAmount - 0.005f : 1f;
        // Alphas are reset every call. The hover test below then brightens only the side under the
        // pointer, and returns early if the pointer is outside the bar.
        blueBarImg.color = new Color(blueBarImg.color.r, blueBarImg.color.g, blueBarImg.color.b, 0.6f);
        orangeBarImg.color = new Color(orangeBarImg.color.r, orangeBarImg.color.g, orangeBarImg.color.b, 0.5f);
        rightLabelText.color = leftValueText.color = rightValueText.color = leftLabelText.color = new Color(leftLabelText.color.r, leftLabelText.color.g, leftLabelText.color.b, 0.5f);
        rightValueText.text = (sailCount - count).ToString();
        leftValueText.text = count.ToString();

        Vector2 value;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(barRect, Input.mousePosition, editor.uiCamera, out value);
        if (!barRect.rect.Contains(value))
        {
            return;
        }
        // The pointer's fraction across the bar, compared with the blue fill, picks which side to
        // highlight.
        if (value.x / barRect.rect.width < blueBarImg.fillAmount)
        {
            blueBarImg.color = new Color(blueBarImg.color.r, blueBarImg.color.g, blueBarImg.color.b, 0.7f);
            leftValueText.color = leftLabelText.color = new Color(leftLabelText.color.r, leftLabelText.color.g, leftLabelText.color.b, 0.7f);
        }
        else
        {
            orangeBarImg.color = new Color(orangeBarImg.color.r, orangeBarImg.color.g, orangeBarImg.color.b, 0.6f);
            rightLabelText.color = rightValueText.color = new Color(rightLabelText.color.r, rightLabelText.color.g, rightLabelText.color.b, 0.7f);
        }
    }

    /// <summary>
    /// A cost of 5 or less gives 0.1 s. From 5 to 30 the interval runs linearly from 1 to 60, so
    /// 17.5 gives 12.5 / 25 × 59 + 1 = 30.5. Above 30, the interval is left alone and manual mode
    /// begins.
    /// </summary>
    public void SetHistoRefreshInterval(float timeCost)
    {
        if (timeCost <= 5f)
        {
            histoRefreshInterval = 0.1f;
        }
        else if (timeCost <= 30f)
        {
            histoRefreshInterval = (timeCost - 5f) / 25f * 59f + 1f;
        }
        else
        {
            manualRefreshHisto = true;
        }
    }

    public void OnRefreshButtonClick(int obj)
    {
        RefreshSailHistogram();
    }

    public void OnColorButtonClick(int obj)
    {
        // The sliders are loaded both when opening and when closing, from the first orbit's stored
        // colour or from defaultOrbirColor when w is below 0.5. Each write runs the rounding
        // handlers.
        editColorMode = !editColorMode;
        Vector4 hsva = swarm.orbitColorsHSVA[orbits[0]];
        if (hsva.w < 0.5f)
        {
            Color.RGBToHSV(defaultOrbirColor, out var h, out var s, out var v);
            slider_h.value = h * 360f;
            slider_s.value = s * 100f;
            slider_v.value = v * 100f;
        }
        else
        {
            slider_h.value = hsva.x * 360f;
            slider_s.value = hsva.y * 100f;
            slider_v.value = hsva.z * 100f;
        }
    }

    /// <summary>
    /// Same write-back pattern as the orbit sliders, guarded by the second lock, with hue shown
    /// without decimals.
    /// </summary>
    public void OnSliderHChange(float val)
    {
        if (!sliderEventLock2)
        {
            sliderEventLock2 = true;
            val = Mathf.Round(val / 1f) * 1f;
            slider_h.value = val;
            input_h.text = val.ToString("0");
            sliderEventLock2 = false;
        }
    }
    public void OnSliderSChange(float val)
    {
        if (!sliderEventLock2)
        {
            sliderEventLock2 = true;
            val = Mathf.Round(val / 1f) * 1f;
            slider_s.value = val;
            input_s.text = val.ToString();
            sliderEventLock2 = false;
        }
    }
    public void OnSliderVChange(float val)
    {
        if (!sliderEventLock2)
        {
            sliderEventLock2 = true;
            val = Mathf.Round(val / 1f) * 1f;
            slider_v.value = val;
            input_v.text = val.ToString();
            sliderEventLock2 = false;
        }
    }
    /// <summary>
    /// Same parse, clamp and revert pattern as the orbit inputs, using sliderEventLock2.
    /// </summary>
    public void OnInputHValueEnd(string val)
    {
        sliderEventLock2 = true;
        if (float.TryParse(val, out var a))
        {
            slider_h.value = Mathf.Clamp(a, slider_h.minValue, slider_h.maxValue);
        }
        else
        {
            a = slider_h.value;
        }
        input_h.text = slider_h.value.ToString();
        sliderEventLock2 = false;
    }
    public void OnInputSValueEnd(string val)
    {
        sliderEventLock2 = true;
        if (float.TryParse(val, out var a))
        {
            slider_s.value = Mathf.Clamp(a, slider_s.minValue, slider_s.maxValue);
        }
        else
        {
            a = slider_s.value;
        }
        input_s.text = slider_s.value.ToString();
        sliderEventLock2 = false;
    }
    /// <summary>
    /// Handles the V input; input_v is wired to this handler in _OnRegEvent.
    /// </summary>
    public void OnInputValueEnd(string val)
    {
        sliderEventLock2 = true;
        if (float.TryParse(val, out var a))
        {
            slider_v.value = Mathf.Clamp(a, slider_v.minValue, slider_v.maxValue);
        }
        else
        {
            a = slider_v.value;
        }
        input_v.text = slider_v.value.ToString();
        sliderEventLock2 = false;
    }

    public void OnSolarSailRemoveOrbitButtonClick()
    {
        if (swarm != null && orbits != null && orbits.Count > 0)
        {
            
            for (int i = 0; i < orbits.Count; i++)
            {
                // Only ids strictly between 0 and the swarm's orbitCursor are cleared; any others
                // are skipped.
                if (orbits[i] > 0 && orbits[i] < swarm.orbitCursor)
                {
                    swarm.RemoveSailsByOrbit(orbits[i]);
                }
            }
            // The histogram is rebuilt at once so that the removed sails disappear without waiting
            // for the countdown.
            RefreshSailHistogram();
        }
    }
}
