/*
 * Draws the in-game clock, the wall-clock time and a frame-rate readout, and hosts a popup with
 * two linked sliders that set FPSController's fix ratio. Update measures render frames with a
 * HighStopwatch, and FixedUpdate measures fixed steps and advances the game clock. Both write
 * digits in place into preallocated StringBuilder templates and raise a changed flag. Update
 * copies a template to its Text only when that flag is set. The readout appears while the game
 * runs and the player has either toggled it on or the frame rate lies between 0.1 and 27.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class UIFpsStat : ManualBehaviour
{
    [SerializeField] public Text timeTextComp;
    [SerializeField] public Text realTimeTextComp;
    [SerializeField] public Text fpsTextLabel;
    [SerializeField] public Text fpsTextComp;
    [SerializeField] public UIButton fpsSettingButton;
    [SerializeField] public RectTransform fpsSettingGroup;
    [SerializeField] public Slider fpsSettingSlider1;
    [SerializeField] public Slider fpsSettingSlider2;
    [SerializeField] public Text fpsSettingValueText;
    [SerializeField] public UIButton fpsSettingTips;

    /// <summary>
    /// Null if construction failed in Start; each timing path checks it and is skipped in that
    /// case.
    /// </summary>
    HighStopwatch watch;

    /// <summary>
    /// Stopwatch ticks: counter_f marks the previous render frame, and lastCounter_f and
    /// lastCounter_u mark the start of the current render and fixed-step sampling windows.
    /// </summary>
    long counter_f;
    long lastCounter_f;
    long lastCounter_u;
    /// <summary>
    /// Counts fixed steps seen by FixedUpdate; lastframe_f and lastframe_u hold the frame and step
    /// counts at the start of each window.
    /// </summary>
    int frame_u;
    int lastframe_f;
    int lastframe_u;
    public float fps;
    public float ups;
    bool showFPS;
    /// <summary>
    /// Minimum frame time in seconds before a frame can count as a lag spike.
    /// </summary>
    public double threshold = 0.025f;
    const int kHistCnt = 10;
    /// <summary>
    /// Ring buffer of the latest kHistCnt measured step rates; upsSum is their running sum and
    /// upscnt the total samples written.
    /// </summary>
    float[] upsArr = new float[kHistCnt];
    float upsSum;
    int upscnt;
    string lagText = "";
    StringBuilder timeText;
    StringBuilder amRealTimeText;
    StringBuilder pmRealTimeText;
    StringBuilder fpsText1;
    StringBuilder fpsText2;
    StringBuilder fpsText3;
    bool timeTextChanged;
    bool fpsTextChanged;
    float lagTextTime;
    float showing_ups;
    /// <summary>
    /// Set while code moves the sliders itself, so the slider handlers return without acting.
    /// </summary>
    bool event_lock = false;
    bool showFPSSetting;
    float showFPSSettingTime;

    void Awake()
    {
        fps = 0;
        ups = 0;
        // Hours are written at index 0 with width 4, minutes at 5 and seconds at 8; the clock
        // templates below take the hour at 0 and the minute at 3.
        timeText = new StringBuilder("0000:00:00", 12);
        // The frame rate field starts at index 17 with width 3. The step rate field starts at
        // index 46, with width 1, 2 or 3 across the three templates.
        fpsText1 = new StringBuilder("<color=#7EFC5DB4>000</color>┊<color=#61D8FFB6>0</color>", 64);
        fpsText2 = new StringBuilder("<color=#7EFC5DB4>000</color>┊<color=#61D8FFB6>00</color>", 64);
        fpsText3 = new StringBuilder("<color=#7EFC5DB4>000</color>┊<color=#61D8FFB6>000</color>", 64);
        amRealTimeText = new StringBuilder("00:00 AM", 12);
        pmRealTimeText = new StringBuilder("00:00 PM", 12);
        fpsSettingButton.onClick += OnFPSSettingButtonClick;
        showFPS = false;
    }
    void Start()
    {
        try
        {
            // If the stopwatch cannot be created, the exception is swallowed and the panel runs
            // without timing.
            watch = new HighStopwatch();
        }
        catch
        {
        }
        if (watch != null)
        {
            counter_f = watch.current;
            lastCounter_f = counter_f;
            lastCounter_u = counter_f;
        }
    }

    void OnEnable()
    {
        // Restarting the windows here keeps time spent disabled out of the first frame and rate
        // samples.
        if (watch != null)
        {
            counter_f = watch.current;
            lastCounter_f = counter_f;
            lastCounter_u = counter_f;
        }
        StringBuilderUtility.WriteUInt(timeText, 0, 4, 0, 2, ' ');
        StringBuilderUtility.WriteUInt(timeText, 5, 2, 0, 2, ' ');
        StringBuilderUtility.WriteUInt(timeText, 8, 2, 0, 2, ' ');
        StringBuilderUtility.WritePositiveFloat(fpsText1, 17, 3, 0f, 0, ' ');
        StringBuilderUtility.WritePositiveFloat(fpsText1, 46, 1, 0f, 0, ' ');
        StringBuilderUtility.WritePositiveFloat(fpsText2, 17, 3, 0f, 0, ' ');
        StringBuilderUtility.WritePositiveFloat(fpsText2, 46, 2, 0f, 0, ' ');
        StringBuilderUtility.WritePositiveFloat(fpsText3, 17, 3, 0f, 0, ' ');
        StringBuilderUtility.WritePositiveFloat(fpsText3, 46, 3, 0f, 0, ' ');

        // Setting slider values below may fire the slider handlers; the lock makes them skip until
        // it is released at the end.
        event_lock = true;

        double fixRatio = FPSController.GetFixRatio();
        int v = 8;
        // Maps the current ratio to a slider step by bands; for example, 0.7 is below 0.8 but not
        // below 0.675, so v is 10.
        if (fixRatio < 0.22)
            v = 4;
        else if (fixRatio < 0.3)
            v = 5;
        else if (fixRatio < 0.37)
            v = 6;
        else if (fixRatio < 0.45)
            v = 7;
        else if (fixRatio < 0.55)
            v = 8;
        else if (fixRatio < 0.675)
            v = 9;
        else if (fixRatio < 0.8)
            v = 10;
        else if (fixRatio < 0.92)
            v = 11;
        else if (fixRatio < 1.1)
            v = 12;
        else if (fixRatio < 1.25)
            v = 13;
        else if (fixRatio < 1.5)
            v = 14;
        else if (fixRatio < 1.75)
            v = 15;
        else
            v = 16;
        // The second slider mirrors the first so their values sum to 24, giving it the range 8 to
        // 20; v of 10 gives 14.
        int v2 = 24 - v;

        fpsSettingSlider1.value = v;
        fpsSettingSlider2.value = v2;
        // The ratio is replaced by the table value for v, so the controller gets an exact step:
        // 0.7 becomes 0.75, shown as "3 : 4".
        fixRatio = 0.5;
        string valueText = "";
        switch (v)
        {
            case 4:
                fixRatio = 0.2;
                valueText = "1 : 5";
                break;
            case 5:
                fixRatio = 0.25;
                valueText = "1 : 4";
                break;
            case 6:
                fixRatio = 0.33333333;
                valueText = "1 : 3";
                break;
            case 7:
                fixRatio = 0.4;
                valueText = "2 : 5";
                break;
            case 8:
                fixRatio = 0.5;
                valueText = "1 : 2";
                break;
            case 9:
                fixRatio = 0.6;
                valueText = "3 : 5";
                break;
            case 10:
                fixRatio = 0.75;
                valueText = "3 : 4";
                break;
            case 11:
                fixRatio = 0.83333333;
                valueText = "5 : 6";
                break;
            case 12:
                fixRatio = 1;
                valueText = "1 : 1";
                break;
            case 13:
                fixRatio = 1.2;
                valueText = "6 : 5";
                break;
            case 14:
                fixRatio = 1.3333334f;
                valueText = "4 : 3";
                break;
            case 15:
                fixRatio = 1.6666666f;
                valueText = "5 : 3";
                break;
            case 16:
                fixRatio = 2;
                valueText = "2 : 1";
                break;
        }
        FPSController.SetFixRatio(fixRatio);
        fpsSettingValueText.text = valueText;

        event_lock = false;
    }

    void Update()
    {
        if (watch != null)
        {
            // Seconds since the previous Update, from stopwatch ticks.
            var deltaTime = UpdateTime();
            if (lagTextTime > 0)
            {
                lagTextTime -= (float)deltaTime;
            }
            if (lagTextTime < 0)
            {
                lagTextTime = 0;
            }
            // A frame is flagged only if it is longer than threshold and than five average frames.
            // At 60 fps the bound is about 83 ms, so a 100 ms frame shows "Lag: 100 ms" for one
            // second. While fps is 0 the bound is infinite, so nothing is flagged.
            if (deltaTime > threshold && GameMain.isRunning)
            {
                if (deltaTime > 5 / fps)
                {
                    lagText = "\r\n<color=#FD965EB0>Lag: " + (deltaTime * 1000).ToString("0") + " ms</color>";
                    lagTextTime = 1f;
                }
            }
            // Frame rate is sampled over windows of a quarter of the target rate, in frames; with
            // a target of 60, 15 frames taking 0.25 s give 60.
            if (Time.frameCount - lastframe_f >= FPSController.targetFPS * 0.25f)
            {
                var elapsed_f = (double)(watch.current - lastCounter_f) / HighStopwatch.frequency;
                float fpsf = (float)((1 / elapsed_f) * (Time.frameCount - lastframe_f));
                // Samples from the first 100 frames are discarded, but the window still restarts
                // below.
                if (Time.frameCount > 100)
                {
                    fps = fpsf;
                    StringBuilderUtility.WritePositiveFloat(fpsText1, 17, 3, fps, 0, ' ');
                    StringBuilderUtility.WritePositiveFloat(fpsText2, 17, 3, fps, 0, ' ');
                    StringBuilderUtility.WritePositiveFloat(fpsText3, 17, 3, fps, 0, ' ');
                }
                lastframe_f = Time.frameCount;
                lastCounter_f = watch.current;
            }

            // Each press of the FPS key flips the manual toggle.
            if (VFInput._showFPS)
                showFPS = !showFPS;
        }
        bool battleInited = GameMain.isRunning;
        // The readout and the settings button show while running when the toggle is on or the
        // measured rate is above 0.1 and below 27.
        var flag = battleInited && (showFPS || (fps < 27 && fps > 0.1f));
        fpsSettingButton.gameObject.SetActive(flag);
        if (timeTextChanged)
        {
            // Converts to 12-hour form: 13 becomes 1 PM, 12 stays 12 PM and 0 stays 0 AM.
            uint hour = (uint)DateTime.Now.Hour;
            uint minute = (uint)DateTime.Now.Minute;
            bool bam = hour < 12;
            if (hour > 12) hour -= 12;
            StringBuilder realTimeText = bam ? amRealTimeText : pmRealTimeText;
            StringBuilderUtility.WriteUInt(realTimeText, 0, 2, hour, 2, ' ');
            StringBuilderUtility.WriteUInt(realTimeText, 3, 2, minute, 2, ' ');
            timeTextComp.text = timeText.ToString();
            realTimeTextComp.text = realTimeText.ToString();
            timeTextChanged = false;
        }
        if (flag && fpsTextChanged)
        {
            // Picks the template whose step-rate field width matches the digits FixedUpdate wrote.
            if (showing_ups < 10)
                fpsTextComp.text = fpsText1.ToString();
            else if (showing_ups < 100)
                fpsTextComp.text = fpsText2.ToString();
            else
                fpsTextComp.text = fpsText3.ToString();
            fpsTextChanged = false;
            // The lag note is appended to the Text, not the template, so it disappears at the
            // first refresh after lagTextTime runs out.
            if (lagTextTime > 0)
            {
                fpsTextComp.text = fpsTextComp.text + lagText;
            }
        }
        // Enabled states are written only when they change.
        if (timeTextComp.enabled != battleInited)
        {
            timeTextComp.enabled = battleInited;
        }
        if (fpsTextComp.enabled != flag)
        {
            fpsTextComp.enabled = flag;
            fpsTextLabel.enabled = flag;
        }
        if (showFPSSetting)
        {
            showFPSSettingTime += Time.deltaTime;
            // After a 0.1 s grace period, a left click closes the popup unless the selected UI
            // object is the popup, a slider or the button. A right click closes it anywhere, and
            // it also closes when the readout is hidden.
            if (showFPSSettingTime > 0.1f && Input.GetMouseButtonDown(0))
            {
                GameObject cur = EventSystem.current.currentSelectedGameObject;
                if (cur != fpsSettingGroup.gameObject && cur != fpsSettingSlider1.gameObject && cur != fpsSettingSlider2.gameObject && cur != fpsSettingButton.gameObject)
                {
                    showFPSSetting = false;
                    fpsSettingButton.highlighted = showFPSSetting;
                    fpsSettingGroup.gameObject.SetActive(showFPSSetting);
                    showFPSSettingTime = 0;
                }
            }
            if (showFPSSettingTime > 0.1f && Input.GetMouseButtonDown(1))
            {
                showFPSSetting = false;
                fpsSettingButton.highlighted = showFPSSetting;
                fpsSettingGroup.gameObject.SetActive(showFPSSetting);
                showFPSSettingTime = 0;
            }
            if (!flag)
            {
                showFPSSetting = false;
                fpsSettingButton.highlighted = showFPSSetting;
                fpsSettingGroup.gameObject.SetActive(showFPSSetting);
                showFPSSettingTime = 0;
            }
        }
    }
    void FixedUpdate()
    {
        if (watch != null)
        {
            // Every 15 fixed steps, the step rate is measured the same way as the frame rate.
            if (frame_u - lastframe_u >= 15f)
            {
                var elapsed_u = (double)(watch.current - lastCounter_u) / HighStopwatch.frequency;
                float fpsu = (float)((1 / elapsed_u) * (frame_u - lastframe_u));
                // Samples count only after frame 100 and while the controller's rate is below 360.
                if (Time.frameCount > 100 && FPSController.currentUPS < 360)
                {
                    // The new sample overwrites the oldest slot, and the sum is adjusted by the
                    // difference. ups divides by the slots filled so far: by 3 after three
                    // samples, and by 10 from the tenth sample on.
                    int index = upscnt++ % kHistCnt;
                    float org = upsArr[index];
                    upsArr[index] = fpsu;
                    upsSum += fpsu - org;
                    ups = upsSum / (upscnt > kHistCnt ? kHistCnt : upscnt);
                    // The readout shows the controller's rate rounded, so 59.6 becomes 60; it does
                    // not show the measured average ups.
                    showing_ups = (int)(FPSController.currentUPS + 0.5);
                    if (showing_ups < 10)
                        StringBuilderUtility.WritePositiveFloat(fpsText1, 46, 1, showing_ups, 0, ' ');
                    else if (showing_ups < 100)
                        StringBuilderUtility.WritePositiveFloat(fpsText2, 46, 2, showing_ups, 0, ' ');
                    else
                        StringBuilderUtility.WritePositiveFloat(fpsText3, 46, 3, showing_ups, 0, ' ');
                    fpsTextChanged = true;
                }
                lastframe_u = frame_u;
                lastCounter_u = watch.current;
            }
            // Every 60 fixed steps, step 0 included, the game clock is rewritten: 3725 seconds
            // gives 1 hour, 2 minutes and 5 seconds.
            if (frame_u % 60 == 0)
            {
                uint gameTime = (uint)GameMain.gameTime;
                uint hours = gameTime / 3600;
                uint minutes = (gameTime / 60) % 60;
                uint seconds = gameTime % 60;
                StringBuilderUtility.WriteUInt(timeText, 0, 4, hours, 2, ' ');
                StringBuilderUtility.WriteUInt(timeText, 5, 2, minutes, 2, ' ');
                StringBuilderUtility.WriteUInt(timeText, 8, 2, seconds, 2, ' ');
                timeTextChanged = true;
            }
            frame_u += 1;
        }
    }
    double UpdateTime()
    {
        // Returns 0 without a stopwatch or with a zero frequency, which avoids dividing by zero.
        if (watch == null || HighStopwatch.frequency == 0) return 0;
        var last = counter_f;
        counter_f = watch.current;
        return (double)(counter_f - last) / HighStopwatch.frequency;
    }

    public void OnSlider1Change(float sv)
    {
        if (!event_lock)
        {
            event_lock = true;

            // Moves the other slider so the pair sums to 24, then clamps both to their ranges.
            fpsSettingSlider2.value = 24 - fpsSettingSlider1.value;

            fpsSettingSlider1.value = Mathf.Clamp(fpsSettingSlider1.value, 4, 16);
            fpsSettingSlider2.value = Mathf.Clamp(fpsSettingSlider2.value, 8, 20);

            // Rounds to the nearest step; a step without a case keeps the "1 : 2" default.
            int v = (int)(fpsSettingSlider1.value + 0.5f);

            float fixRatio = 0.5f;
            string valueText = "1 : 2";
            switch (v)
            {
                case 4:
                    fixRatio = 0.2f;
                    valueText = "1 : 5";
                    break;
                case 5:
                    fixRatio = 0.25f;
                    valueText = "1 : 4";
                    break;
                case 6:
                    fixRatio = 0.33333334f;
                    valueText = "1 : 3";
                    break;
                case 7:
                    fixRatio = 0.4f;
                    valueText = "2 : 5";
                    break;
                case 8:
                    fixRatio = 0.5f;
                    valueText = "1 : 2";
                    break;
                case 9:
                    fixRatio = 0.6f;
                    valueText = "3 : 5";
                    break;
                case 10:
                    fixRatio = 0.75f;
                    valueText = "3 : 4";
                    break;
                case 11:
                    fixRatio = 0.8333333f;
                    valueText = "5 : 6";
                    break;
                case 12:
                    fixRatio = 1f;
                    valueText = "1 : 1";
                    break;
                case 13:
                    fixRatio = 1.2f;
                    valueText = "6 : 5";
                    break;
                case 14:
                    fixRatio = 1.3333334f;
                    valueText = "4 : 3";
                    break;
                case 15:
                    fixRatio = 1.6666666f;
                    valueText = "5 : 3";
                    break;
                case 16:
                    fixRatio = 2f;
                    valueText = "2 : 1";
                    break;
            }
            FPSController.SetFixRatio(fixRatio);
            fpsSettingValueText.text = valueText;

            event_lock = false;
        }
    }

    public void OnSlider2Change(float sv)
    {
        if (!event_lock)
        {
            event_lock = true;

            // Mirrors OnSlider1Change, driven by the second slider. The step is still read from
            // the first slider after syncing, so a second-slider value of 14 gives step 10 and "3
            // : 4".
            fpsSettingSlider1.value = 24 - fpsSettingSlider2.value;

            fpsSettingSlider1.value = Mathf.Clamp(fpsSettingSlider1.value, 4, 16);
            fpsSettingSlider2.value = Mathf.Clamp(fpsSettingSlider2.value, 8, 20);

            int v = (int)(fpsSettingSlider1.value + 0.5f);

            float fixRatio = 0.5f;
            string valueText = "1 : 2";
            switch (v)
            {
                case 4:
                    fixRatio = 0.2f;
                    valueText = "1 : 5";
                    break;
                case 5:
                    fixRatio = 0.25f;
                    valueText = "1 : 4";
                    break;
                case 6:
                    fixRatio = 0.33333334f;
                    valueText = "1 : 3";
                    break;
                case 7:
                    fixRatio = 0.4f;
                    valueText = "2 : 5";
                    break;
                case 8:
                    fixRatio = 0.5f;
                    valueText = "1 : 2";
                    break;
                case 9:
                    fixRatio = 0.6f;
                    valueText = "3 : 5";
                    break;
                case 10:
                    fixRatio = 0.75f;
                    valueText = "3 : 4";
                    break;
                case 11:
                    fixRatio = 0.8333333f;
                    valueText = "5 : 6";
                    break;
                case 12:
                    fixRatio = 1f;
                    valueText = "1 : 1";
                    break;
                case 13:
                    fixRatio = 1.2f;
                    valueText = "6 : 5";
                    break;
                case 14:
                    fixRatio = 1.3333334f;
                    valueText = "4 : 3";
                    break;
                case 15:
                    fixRatio = 1.6666666f;
                    valueText = "5 : 3";
                    break;
                case 16:
                    fixRatio = 2f;
                    valueText = "2 : 1";
                    break;
            }
            FPSController.SetFixRatio(fixRatio);
            fpsSettingValueText.text = valueText;

            event_lock = false;
        }
    }

    public void OnFPSSettingButtonClick(int obj)
    {
        // Opening the popup also turns the manual toggle on, so the button stays visible at normal
        // frame rates.
        showFPS = true;
        showFPSSetting = !showFPSSetting;
        fpsSettingButton.highlighted = showFPSSetting;
        fpsSettingGroup.gameObject.SetActive(showFPSSetting);
        // Restarts the 0.1 s grace period that Update checks before closing the popup on a click.
        showFPSSettingTime = 0;
    }
}
