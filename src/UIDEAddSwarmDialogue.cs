/*
 * Lets the user choose a radius and two angles for a new swarm orbit, shows it live in the
 * editor's orbit preview, and creates the orbit when confirmed. OnViewStarChange sets the radius
 * slider's range from the viewed sphere. Opening the dialogue randomizes all three values and
 * opens the preview. Each late update checks the radius, tints the slider, enables or disables OK,
 * copies the values into the preview and shows or hides the error tip. Each slider is paired with
 * a text field that mirrors it, and sliderEventLock stops one side's update from running the other
 * side's handler again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIDEAddSwarmDialogue : ManualBehaviour
{
    protected override void _OnCreate()
    {
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        // The angle ranges are fixed in degrees, while slider0's range depends on the viewed
        // sphere and is set in OnViewStarChange. The orbit rotation is built as Euler(0, -slider2,
        // -slider1), so slider1 turns the orbit about Z and slider2 turns it about Y.
        this.slider1.minValue = 0f;
        this.slider1.maxValue = 180f;
        this.slider2.minValue = 0f;
        this.slider2.maxValue = 360f;
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnRegEvent()
    {
        this.okButton.onClick += this.OnOkClick;
        this.cancelButton.onClick += this.OnCancelClick;
        this.randomizeButton.onClick += this.RandomizeParams;
        // Each slider and its text field are wired crosswise: dragging a slider rewrites its
        // field, and finishing an edit in a field sets the slider.
        this.slider0.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnSlider0Change));
        this.slider1.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnSlider1Change));
        this.slider2.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.OnSlider2Change));
        this.input0.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnInput0ValueEnd));
        this.input1.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnInput1ValueEnd));
        this.input2.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnInput2ValueEnd));
    }

    protected override void _OnUnregEvent()
    {
        this.okButton.onClick -= this.OnOkClick;
        this.cancelButton.onClick -= this.OnCancelClick;
        this.randomizeButton.onClick -= this.RandomizeParams;
        // RemoveAllListeners drops every listener on these UnityEvents, not only the ones added in
        // _OnRegEvent.
        this.slider0.onValueChanged.RemoveAllListeners();
        this.slider1.onValueChanged.RemoveAllListeners();
        this.slider2.onValueChanged.RemoveAllListeners();
        this.input0.onEndEdit.RemoveAllListeners();
        this.input1.onEndEdit.RemoveAllListeners();
        this.input2.onEndEdit.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        // Randomizing first means the preview below starts from the new values. The int argument
        // is ignored.
        this.RandomizeParams(0);
        // Both angles are negated. For example, slider1 = 30 and slider2 = 90 give Euler(0, -90,
        // -30).
        Quaternion rotation = Quaternion.Euler(0f, -this.slider2.value, -this.slider1.value);
        this.editor.orbitPreview.targetRadius = this.slider0.value;
        this.editor.orbitPreview.targetRotation = rotation;
        this.editor.orbitPreview.isLayer = false;
        this.editor.orbitPreview._Open();
    }

    protected override void _OnClose()
    {
        this.editor.orbitPreview.ToClose();
        // The tip is closed here because _OnLateUpdate, which hides it when the radius is valid,
        // stops running once the dialogue is closed.
        this.controlPanel.orbitErrorTip._Close();
    }

    protected override void _OnUpdate()
    {
    }

    protected override void _OnLateUpdate()
    {
        string text = "";
        float num = this.slider0.value;
        // A result of 0 means the radius is acceptable. -2 and -1 each get their own message, and
        // any other nonzero value gets a third message.
        int num2 = this.editor.selection.viewDysonSphere.CheckSwarmRadius(num);
        if (num2 == -2)
        {
            text = "靠近行星轨道";
        }
        else if (num2 == -1)
        {
            text = "靠近戴森壳层";
        }
        else if (num2 != 0)
        {
            text = "半径超出范围";
        }
        // OK is clickable and the slider keeps its normal color only while the check passes.
        this.slider0Fg.color = ((num2 == 0) ? this.controlPanel.normalColor3 : this.controlPanel.redColor3);
        this.okButton.button.interactable = (num2 == 0);
        float targetRadius = this.slider0.value;
        Quaternion targetRotation = Quaternion.Euler(0f, -this.slider2.value, -this.slider1.value);
        // The preview state is 0 for a valid radius and 1 otherwise. The target values are pushed
        // every frame, so the preview follows the sliders as they move.
        this.editor.orbitPreview.state = ((num2 == 0) ? 0 : 1);
        this.editor.orbitPreview.targetRadius = targetRadius;
        this.editor.orbitPreview.targetRotation = targetRotation;
        this.editor.orbitPreview.isLayer = false;
        if (!string.IsNullOrEmpty(text))
        {
            float normalizedValue = this.slider0.normalizedValue;
            // The tip's x offset follows the slider handle. At the midpoint (normalizedValue 0.5)
            // it is 139 + 0.5 × 230 = 254.
            this.controlPanel.orbitErrorTip.offset.x = 139f + normalizedValue * 230f;
            this.controlPanel.orbitErrorTip.SetText(text);
            // Returning here skips the close below, so the tip stays up for as long as a message
            // exists.
            return;
        }
        this.controlPanel.orbitErrorTip._Close();
    }

    public void OnViewStarChange(DysonSphere dysonSphere)
    {
        if (dysonSphere == null)
        {
            // A null sphere leaves the current ranges and values untouched.
            return;
        }
        this.slider0.minValue = dysonSphere.minOrbitRadius;
        this.slider0.maxValue = dysonSphere.maxOrbitRadius;
        this.slider0.wholeNumbers = true;
        // The value is set after the range, so the slider setter clamps it into the range. The
        // change also fires the slider handlers, which copy the new values into the text fields.
        this.slider0.value = dysonSphere.defOrbitRadius;
        this.slider1.value = 0f;
        this.slider2.value = 0f;
    }

    public void RandomizeParams(int obj)
    {
        // The random radius is rounded to the nearest 100. For example, 4321 becomes 43.21, rounds
        // to 43, and gives 4300. QuerySwarmRadius can then change it through the ref argument.
        float num = Mathf.Round(UnityEngine.Random.Range(this.slider0.minValue, this.slider0.maxValue) / 100f) * 100f;
        this.editor.selection.viewDysonSphere.QuerySwarmRadius(ref num);
        this.slider0.value = num;
        // The first angle is drawn only from 0–90, not the slider's full 0–180, and both angles
        // are rounded to whole degrees.
        this.slider1.value = Mathf.Round(UnityEngine.Random.Range(this.slider1.minValue, 90f));
        this.slider2.value = Mathf.Round(UnityEngine.Random.Range(this.slider2.minValue, this.slider2.maxValue));
        // The fields are written directly because the slider handlers do not fire when a value
        // stays the same.
        this.input0.text = this.slider0.value.ToString("0");
        this.input1.text = this.slider1.value.ToString("0.0##");
        this.input2.text = this.slider2.value.ToString("0.0##");
    }

    public void OnOkClick(int obj)
    {
        GameMain.UnlockFullscreenPauseOneFrame();
        DysonSphere viewDysonSphere = this.editor.selection.viewDysonSphere;
        float orbitRadius = this.slider0.value;
        Quaternion orbitRotation = Quaternion.Euler(0f, -this.slider2.value, -this.slider1.value);
        // The radius is passed through QuerySwarmRadius again, so the new orbit uses the adjusted
        // value rather than the raw slider value.
        viewDysonSphere.QuerySwarmRadius(ref orbitRadius);
        // The orbit returned by NewOrbit is added to the editor's selection.
        this.editor.selection.AddSwarmOrbitSelection(viewDysonSphere.swarm.NewOrbit(orbitRadius, orbitRotation));
        this.editor.orbitPreview._Close();
        this._Close();
    }

    public void OnCancelClick(int obj)
    {
        this.editor.orbitPreview.ToClose();
        this._Close();
    }

    public void OnSlider0Change(float val)
    {
        if (this.sliderEventLock)
        {
            return;
        }
        // Setting slider0.value below fires onValueChanged again. The lock makes that nested call
        // return at once instead of recursing.
        this.sliderEventLock = true;
        // For example, 4321.6 rounds to 4322.
        val = Mathf.Round(val);
        this.slider0.value = val;
        this.input0.text = val.ToString("0");
        this.sliderEventLock = false;
    }

    public void OnSlider1Change(float val)
    {
        if (this.sliderEventLock)
        {
            return;
        }
        this.sliderEventLock = true;
        // Rounding snaps to whole degrees. The "0.0##" format always shows at least one decimal,
        // so 45 is displayed as "45.0".
        val = Mathf.Round(val / 1f) * 1f;
        this.slider1.value = val;
        this.input1.text = val.ToString("0.0##");
        this.sliderEventLock = false;
    }

    public void OnSlider2Change(float val)
    {
        if (this.sliderEventLock)
        {
            return;
        }
        this.sliderEventLock = true;
        val = Mathf.Round(val / 1f) * 1f;
        this.slider2.value = val;
        this.input2.text = val.ToString("0.0##");
        this.sliderEventLock = false;
    }

    public void OnInput0ValueEnd(string val)
    {
        // The slider setter below fires onValueChanged. The lock keeps the slider handler from
        // rewriting the field, because this method writes the field itself.
        this.sliderEventLock = true;
        float value = 0f;
        // TryParse uses the current culture. A parsed value is clamped into the slider's range, so
        // "999999" becomes the maximum. Text that fails to parse leaves the slider unchanged and
        // restores its value in the field.
        if (float.TryParse(val, out value))
        {
            this.slider0.value = Mathf.Clamp(value, this.slider0.minValue, this.slider0.maxValue);
        }
        else
        {
            value = this.slider0.value;
        }
        // The text is written with a plain ToString(), so the format can differ from the slider
        // handler's "0" format.
        this.input0.text = this.slider0.value.ToString();
        this.sliderEventLock = false;
    }

    public void OnInput1ValueEnd(string val)
    {
        this.sliderEventLock = true;
        float value = 0f;
        if (float.TryParse(val, out value))
        {
            // A typed angle is clamped to the full 0–180 range, even though randomizing only
            // produces 0–90.
            this.slider1.value = Mathf.Clamp(value, this.slider1.minValue, this.slider1.maxValue);
        }
        else
        {
            value = this.slider1.value;
        }
        this.input1.text = this.slider1.value.ToString();
        this.sliderEventLock = false;
    }

    public void OnInput2ValueEnd(string val)
    {
        this.sliderEventLock = true;
        float value = 0f;
        if (float.TryParse(val, out value))
        {
            // The second angle is clamped to 0–360.
            this.slider2.value = Mathf.Clamp(value, this.slider2.minValue, this.slider2.maxValue);
        }
        else
        {
            value = this.slider2.value;
        }
        this.input2.text = this.slider2.value.ToString();
        this.sliderEventLock = false;
    }

    public int lerpCoef1 = 300;

    public int lerpCoef2 = 8;

    /// <summary>
    /// editor provides the viewed sphere, the selection and the orbit preview. controlPanel
    /// provides the tint colors and the error tip.
    /// </summary>
    public UIDysonEditor editor;

    public UIDEControlPanel controlPanel;

    [SerializeField]
    public UnityEngine.UI.Image slider0Fg;

    [SerializeField]
    public UnityEngine.UI.Slider slider0;

    [SerializeField]
    public UnityEngine.UI.InputField input0;

    [SerializeField]
    public UnityEngine.UI.Slider slider1;

    [SerializeField]
    public UnityEngine.UI.InputField input1;

    [SerializeField]
    public UnityEngine.UI.Slider slider2;

    [SerializeField]
    public UnityEngine.UI.InputField input2;

    [SerializeField]
    public UIButton okButton;

    [SerializeField]
    public UIButton cancelButton;

    [SerializeField]
    public UIButton randomizeButton;

    /// <summary>
    /// This flag is set while one side of a slider/field pair is being written, so the other side's
    /// handler does not react.
    /// </summary>
    private bool sliderEventLock;
}
