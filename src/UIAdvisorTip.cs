/*
 * Queues advisor tips by priority and plays one at a time as a sliding portrait panel, with
 * optional voice audio. RequestAdvisorTip and RunAdvisorTip pick a tip and store it in nextTip.
 * DoFade, driven from _OnUpdate, moves fadeTime toward fadeTarget or counts down switchCountDown.
 * When that finishes, RollNext moves nextTip into playingTip and starts it through PlayAdvisorTip.
 * Determine serves queued requests once the current tip has played long enough, and _OnLateUpdate
 * turns fadeTime into position, size and alpha through the animation curves.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NGPT;
using System.Collections.Generic;

public class UIAdvisorTip : ManualBehaviour
{
    protected override void _OnUpdate()
    {
        // Volume is re-read every frame so SetVolume always scales by the current global audio
        // level.
        sysvol = VFAudio.audioVolume * 1f;

        float delta_time = Time.deltaTime;

        // Both click timers count down and are clamped at zero, which OnPanelClick relies on when
        // it tests dbCoolTime == 0.
        dblPanelClick -= delta_time;
        if (dblPanelClick < 0)
        {
            dblPanelClick = 0;
        }
        dbCoolTime -= delta_time;
        if (dbCoolTime < 0)
        {
            dbCoolTime = 0;
        }

        if (playingTip != null)
        {
            float min_length = playingTip.MinLength;
            float max_length = playingTip.MaxLength;
            // With a voice clip the timing windows stretch to fit the audio. For a 3 s clip and
            // MinLength 2, clip_remain is 1.5, so min_length becomes 3.5 (clip plus half a second)
            // and max_length grows by 1.5. A negative MinLength is left as is, while max_length
            // still grows.
            if (playingTip.auclip != null)
            {
                // 注意这里，一个是自身的0.5秒，一个是除开最小时间后的时间，一定是0.5s，所以attention just会显示0.5s
                float clip_remain = playingTip.auclip.length + 0.5f - Mathf.Abs(min_length);
                if (min_length > 0)
                {
                    min_length += clip_remain;
                }
                max_length += clip_remain;
            }

            // Any fade or switch resets playTime to zero, so the windows below count from the
            // moment the panel is settled.
            if (fadeTime == 1f && switchCountDown == 0f) // 正常播放，时间累积
            {
                playTime += delta_time;
            }
            else // 休眠状态置0
            {
                playTime = 0f;
            }

            // Past max_length the panel fades out and the text is cleared; DoFade closes the panel
            // once fadeTime reaches zero.
            if (playTime >= max_length) // 模拟play结束发现，目前已经没有自动循环了
            {
                fadeTarget = 0f;
                tipText.text = "";
                tipString = "";
            }

            // A negative min_length never registers the key. Once registered, RequestAdvisorTip
            // rejects this ID, since it checks the same 2000000 + ID key.
            if (playTime > min_length * .7f && min_length >= 0) // 正常播放完顾问语音
            {
                GameMain.history.RegFeatureKey(2000000 + playingTip.ID);
            }

            // 确认过是audio，且在正常播报，重要！
            if (playingTip.auclip != null)
            {
                if (ausrc.isPlaying)
                {
                    circle_audio.enabled = true;
                    // Glow and shader both use playback time divided by clip length, so they index
                    // the same point in the sample array.
                    SetAdvisorEmissionByAudio(ausrc.time / ausrc.clip.length, playingTip.samples, ausrc.clip.channels);
                    circleAudioMat.SetBuffer("_SampleBuffer", audioSampleBuffer);
                    circleAudioMat.SetInt("_SampleCount", playingTip.samples.Length);
                    circleAudioMat.SetFloat("_SampleTime", ausrc.time / ausrc.clip.length);
                }
                else // 不然就关掉呼吸
                {
                    circle_audio.enabled = false;
                    SetAdvisorEmission(0f);
                }
            }
            else // 如果是文字，就走原有流程
            {
                circle_audio.enabled = false;
                if (playTime > 0)
                {
                    // Text tips pulse between 0 and 1 with a period of about 2.1 s (2π/3).
                    SetAdvisorEmission((Mathf.Sin(playTime * 3f) * 0.5f) + 0.5f);
                }
                else
                {
                    SetAdvisorEmission(0f);
                }
            }
        }
        else
        {
            SetAdvisorEmission(0f);
        }

        DoFade(delta_time);
    }

    protected override void _OnLateUpdate()
    {
        // Extra width from long text blends in linearly from fadeTime 0.6 to 1: at 0.8 with
        // widthAdd 200, 100 is added. Below 0.6 the term is negative and narrows the panel.
        float v = panelWCurve.Evaluate(fadeTime) + widthAdd * (fadeTime - 0.6f) / 0.4f;

        rectTrans.anchoredPosition = new Vector2(-200, rectYCurve.Evaluate(fadeTime));
        panelTrans.sizeDelta = new Vector2(v, panelTrans.sizeDelta.y);
        circle0.rectTransform.sizeDelta = Vector2.one * circle0RCurve.Evaluate(fadeTime);
        circle1.rectTransform.sizeDelta = Vector2.one * circle1RCurve.Evaluate(fadeTime);
        circle2.rectTransform.sizeDelta = Vector2.one * circle2RCurve.Evaluate(fadeTime);

        advisorPortraitBg.color = new Color(advisorPortraitBg.color.r, advisorPortraitBg.color.g, advisorPortraitBg.color.b, portraitAlphaCurve.Evaluate(fadeTime));
        this.portraitCanvas.alpha = portraitAlphaCurve.Evaluate(fadeTime);

        // Spins at 220 degrees per second, with the angle kept in 0 to 360 by Mathf.Repeat.
        rotatingCircle.enabled = ausrc.isPlaying;
        rotatingCircle.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Repeat(rotatingCircle.transform.localEulerAngles.z - (Time.deltaTime * 220f), 360f));

        // The text panel stays hidden until its width passes 276, so it appears only once the
        // slide-in is well under way.
        panelTrans.gameObject.SetActive(v > 276);

        // 适配听者
        ausrc.transform.position = VFListener.listenerTransform.TransformPoint(new Vector3(0, 0, 8));
    }

    /// <summary>
    /// Three exclusive phases: fading in, fading out, or switching tips at full visibility. Fading
    /// runs at 1.2 per second, so 0 to 1 takes about 0.83 s. Reaching the target while fading in
    /// calls RollNext, which is how a tip requested while the panel opens starts playing.
    /// </summary>
    private void DoFade(float dt)
    {
        if (fadeTime < fadeTarget)
        {
            fadeTime += dt * 1.2f;
            if (fadeTime >= fadeTarget)
            {
                fadeTime = fadeTarget;
                RollNext();
            }
            SetVolume(fadeTime);
        }
        else if (fadeTime > fadeTarget)
        {
            fadeTime -= dt * 1.2f;
            if (fadeTime <= fadeTarget)
            {
                fadeTime = fadeTarget;
            }
            SetVolume(fadeTime);
        }
        else if (switchCountDown > 0)
        {
            // switchCountDown starts at 1 and falls 2 per second. For the first 0.25 s volume
            // ramps from 1 to 0; then the current tip is stopped, and after 0.5 s in total
            // RollNext starts nextTip without the panel fading.
            switchCountDown -= dt * 2f;
            if (switchCountDown > 0.5f)
            {
                SetVolume((switchCountDown - 0.5f) * 2f);
            }
            else
            {
                SetVolume(0f);
                StopAdvisorTip();
            }
            if (switchCountDown <= 0)
            {
                RollNext();
                switchCountDown = 0f;
            }
        }

        // Runs after every branch, so a fully faded-out panel closes in the same frame.
        if (fadeTime <= 0f && fadeTarget <= 0f)
        {
            _Close();
        }
    }

    /// <summary>
    /// Keeps the panel under lowParent and pauses the voice while the game is paused. It resumes
    /// only when the panel is fully shown and no switch is running, the same condition under which
    /// playTime advances.
    /// </summary>
    public void ForceUpdate()
    {
        // 这里专门看有没有挂在canvas底下，同时是否音频在人声过程中paused了
        RectTransform lowPanel = lowParent;
        if (rectTrans.parent != lowPanel)
        {
            rectTrans.SetParent(lowPanel, false);
        }
        if (ausrc.clip != null)
        {
            if (ausrc.isPlaying && GameMain.isPaused)
            {
                ausrc.Pause();
            }
            else if (!ausrc.isPlaying && !GameMain.isPaused && fadeTime == 1f && switchCountDown == 0)
            {
                ausrc.UnPause();
            }
        }
    }

    /// <summary>
    /// Pulls the next queued request at once when the panel is closed, otherwise only after
    /// playTime exceeds the tip's minimum length plus one second. For a 3 s clip with MinLength 2,
    /// min_length becomes 3.5, so the next request is served after 4.5 s of settled playback.
    /// </summary>
    public void Determine()
    {
        if (!active)
        {
            Serve();
        }
        else if (playingTip != null && fadeTime == 1f && switchCountDown == 0f)
        {
            float min_length = playingTip.MinLength;
            if (playingTip.auclip != null)
            {
                // 注意这里，一个是自身的0.5秒，一个是除开最小时间后的时间，一定是0.5s，所以attention just会显示0.5s
                float clip_remain = playingTip.auclip.length + 0.5f - min_length;
                min_length += clip_remain;
            }
            if (playTime > min_length + 1f)
            {
                Serve();
            }
        }
    }

    /// <summary>
    /// Requests are kept sorted by priority, so index 0 is the most urgent.
    /// </summary>
    private void Serve()
    {
        if (requests.Count <= 0)
        {
            return;
        }
        int item = requests[0];
        requests.RemoveAt(0);
        RunAdvisorTip(item);
    }

    /// <summary>
    /// Rejects ID 0, unknown IDs, tips whose feature key is already registered, IDs already queued
    /// and the tip now playing. Lower Priority values are more urgent.
    /// </summary>
    public void RequestAdvisorTip(int id)
    {
        if (id == 0)
        {
            return;
        }
        AdvisorTipProto protoById = LDB.advisorTips.Select(id);
        if (protoById == null)
        {
            return;
        }
        int num = 2000000 + id;
        if (GameMain.history.HasFeatureKey(num))
        {
            return;
        }
        if (requests.Contains(id))
        {
            return;
        }
        if (playingTip != null)
        {
            if (playingTip.ID == id)
            {
                return;
            }
        }
        // With nothing playing the bar is 10000, so any tip with a priority below that runs at
        // once instead of being queued.
        int IfNothingToPlayPriorityToPlay = ((playingTip == null) ? 10000 : playingTip.Priority); // 初始化
        if (protoById.Priority < IfNothingToPlayPriorityToPlay) // 如果有比当前更高优先级的，直接打断
        {
            RunAdvisorTip(id);
            return;
        }
        for (int i = 0; i < requests.Count; i++) // 否则就插入合适的优先级的位置
        {
            // Inserts before the first entry with a strictly larger value, so equal priorities
            // keep arrival order: a new 3 added to 1, 3, 3 goes last.
            if (LDB.advisorTips.Select(requests[i]).Priority > protoById.Priority)
            {
                requests.Insert(i, id);
                return;
            }
        }
        requests.Add(id);
        
    }

    public AdvisorTipProto playingTip { get; private set; }

    public void SetVolume(float vol)
    {
        // Clamped to 0..1 before scaling by the global volume, so callers may pass values outside
        // that range.
        this.ausrc.volume = Mathf.Clamp01(vol) * this.sysvol;
    }

    public void SetAdvisorEmission(float em)
    {
        this.portraitEmission = em;
        // Emission 0 still leaves the overlay at alpha 0.2; emission 1 gives alpha 1.
        this.advisorPortraitEm.color = new Color(1f, 1f, 1f, em * 0.8f + 0.2f);
    }

    public void SetAdvisorEmissionByAudio(float nt, float[] samples, int channels)
    {
        // Arrays with fewer than two samples leave emission unchanged.
        if (samples == null || samples.Length <= 1)
        {
            return;
        }
        int conutLimited = samples.Length - 1;
        // Rounds to the nearest index, then floors to a multiple of channels to land on a frame's
        // first channel: with 1001 samples, nt 0.5 and two channels, index 500 stays 500.
        // Amplitude 0.03 times 20 gives 0.6, and emission moves 18% of the way there each frame.
        int sampleId = (int)(nt * ((float)conutLimited) + 0.5);
        sampleId /= channels;
        sampleId *= channels;
        float conv = Mathf.Clamp01(Mathf.Abs(samples[sampleId] * 20));
        SetAdvisorEmission(Mathf.Lerp(portraitEmission, conv, 0.18f));
    }

    /// <summary>
    /// Two clicks within 0.3 s fade the panel out, and a single click brings it to the front. The
    /// 0.1 s cooldown stops that second click from re-arming, so a third quick click only brings
    /// the panel forward.
    /// </summary>
    public void OnPanelClick()
    {
        if (this.dblPanelClick > 0f)
        {
            this.FadeOutAndStop();
            this.dblPanelClick = 0f;
            this.dbCoolTime = 0.1f;
        }
        else
        {
            base.transform.SetAsLastSibling();
        }
        if (this.dbCoolTime == 0f)
        {
            this.dblPanelClick = 0.3f;
        }
    }

    public void FadeOutAndStop()
    {
        if (this.active)
        {
            this.fadeTarget = 0f;
            this.StopAdvisorTip();
        }
    }

    /// <summary>
    /// Clears audio and text but leaves playingTip and the fade state untouched.
    /// </summary>
    private void StopAdvisorTip()
    {
        if (this.ausrc.isPlaying)
        {
            this.ausrc.Stop();
        }
        this.tipString = "";
        this.tipText.text = "";
    }

    private void PlayAdvisorTip()
    {
        if (this.playingTip == null)
        {
            return;
        }

        // 不播放的逻辑在这里，不开展的逻辑也在这里
        {
            // A tip stopped here stays in playingTip but gets no audio or text from this call.
            int id = playingTip.ID;
            if (!showAdvisorTips && id >= 4 && id != 55)
            {
                return;
            }
        }

        SetVolume(1);
        ausrc.clip = playingTip.auclip;
        if (ausrc.clip != null)
        {
            ausrc.time = 0;
            ausrc.Play();
            // Copies at most the buffer's capacity of 5,760,000 floats, so longer sample arrays
            // are truncated.
            audioSampleBuffer.SetData(playingTip.samples, 0, 0, playingTip.samples.Length < audioSampleBuffer.count ? playingTip.samples.Length : audioSampleBuffer.count);
            circleAudioMat.SetBuffer("_SampleBuffer", audioSampleBuffer);
        }

        this.tipString = playingTip.script;


        // 计算高度
        tipText.rectTransform.sizeDelta = new Vector2(340f, 30f);
        this.tipText.text = this.tipString;

        // The text was laid out 340 wide to measure it; half its preferred height picks the extra
        // width in steps of 100. A preferred height of 120 gives 60, so widthAdd is 200 and the
        // text is laid out again at 540.
        int height_add = (int)(tipText.preferredHeight / 2);
        widthAdd = 0;
        if (height_add > 75) widthAdd = 400;
        else if (height_add > 65) widthAdd = 300;
        else if (height_add > 55) widthAdd = 200;
        else if (height_add > 45) widthAdd = 100;

        tipText.rectTransform.sizeDelta = new Vector2(340f + widthAdd, 30f);
        height_add = (int)(tipText.preferredHeight / 2);
        // After remeasuring at the new width, the text moves up from -102 by half its height, but
        // never above -65.
        tipText.rectTransform.anchoredPosition = new Vector2(tipText.rectTransform.anchoredPosition.x, Mathf.Max(-65, -102 + height_add));

    }

    public void RunAdvisorTip(int id)
    {
        // When showAdvisorTips is false, only IDs below 4 and ID 55 get through.
        if (!showAdvisorTips && id >= 4 && id != 55)
        {
            return;
        }

        AdvisorTipProto protoById = LDB.advisorTips.Select(id);
        if (protoById == null)
        {
            return;
        }

        // Only one pending tip is held, so a later call overwrites nextTip before it rolls in.
        this.nextTip = protoById;
        if (!this.active) // 如果面板还没开，就打开，并交给面对开或者未开的处理逻辑
        {
            this._Open();
            return;
        }
        if (this.fadeTime < 1f) // 如果能立刻切，就立刻切
        {
            this.fadeTarget = 1f;
            return;
        }
        if (this.switchCountDown <= 0f) // 如果在切换区间就保持，否则就只有重新开始倒数
        {
            this.switchCountDown = 1f;
        }
    }

    // nextTip -> playingTip
    private void RollNext()
    {
        // A null nextTip closes the panel, which happens when a fade-in or switch finishes with
        // nothing pending.
        this.playingTip = this.nextTip;
        this.nextTip = null;
        this.playTime = 0f;
        if (this.playingTip == null)
        {
            this._Close();
            return;
        }
        this.PlayAdvisorTip();
    }

    protected override void _OnCreate()
    {
        requests = new List<int>();
        // The material is copied so the sample buffer set on it affects only this instance.
        circleAudioMat = UnityEngine.Object.Instantiate(circle_audio.material);
        circle_audio.material = circleAudioMat;
        audioSampleBuffer = new ComputeBuffer(5760000, sizeof(float));
        circleAudioMat.SetBuffer("_SampleBuffer", audioSampleBuffer);
    }

    protected override void _OnDestroy()
    {
        requests = null;

        if (circleAudioMat)
        {
            Destroy(circleAudioMat);
            circleAudioMat = null;
        }
        if (audioSampleBuffer != null)
        {
            audioSampleBuffer.Release();
            audioSampleBuffer = null;
        }
    }

    protected override bool _OnInit()
    {
        // requests is created in _OnCreate, which must have run first.
        this.requests.Clear();
        this.sysvol = VFAudio.audioVolume * 1f;

        return true;
    }

    protected override void _OnFree()
    {
        this.requests.Clear();
    }

    protected override void _OnOpen()
    {
        // fadeTarget 1 with fadeTime 0 starts the slide-in; when DoFade reaches 1 it calls
        // RollNext to start the nextTip set by RunAdvisorTip.
        this.sysvol = VFAudio.audioVolume * 1f;
        this.fadeTarget = 1f;
        this.fadeTime = 0f;
        this.playTime = 0f;
        this.switchCountDown = 0f;
        
        VFAudio.Create("advisor-popup", null, Vector3.zero, true, 0, -1, -1L);
        RectTransform lowPanel = this.lowParent;
        if (this.rectTrans.parent != lowPanel)
        {
            this.rectTrans.SetParent(lowPanel, false);
        }
        base.transform.SetAsLastSibling();
        this.SetAdvisorEmission(0f);
    }

    /// <summary>
    /// Resets all timers and drops both tips but keeps the request queue, so Determine can reopen
    /// with the next request.
    /// </summary>
    protected override void _OnClose()
    {
        this.fadeTarget = 0f;
        this.fadeTime = 0f;
        this.playTime = 0f;
        this.switchCountDown = 0f;
        this.widthAdd = 0f;
        this.nextTip = null;
        this.playingTip = null;
        this.StopAdvisorTip();
        this.SetAdvisorEmission(0f);
    }

    public RectTransform lowParent;

    public RectTransform rectTrans;

    public RectTransform panelTrans;

    public AudioSource ausrc;

    public Text tipText;

    public Image rotatingCircle;

    public Image circle0;

    public Image circle1;

    public Image circle2;

    public Image circle_audio;

    public Image advisorPortrait;

    public Image advisorPortraitBg;

    public Image advisorPortraitEm;

    public CanvasGroup portraitCanvas;

    public AnimationCurve rectYCurve;

    public AnimationCurve panelWCurve;

    public AnimationCurve circle0RCurve;

    public AnimationCurve circle1RCurve;

    public AnimationCurve circle2RCurve;

    public AnimationCurve portraitAlphaCurve;

    /// <summary>
    /// 0..1 visibility that drives all curves; reaching 1 while fading in starts a tip.
    /// </summary>
    public float fadeTime;

    public float fadeTarget;

    public float playTime;

    /// <summary>
    /// Timer from 1 down to 0 for swapping tips at full visibility; 0 means no switch is running.
    /// </summary>
    public float switchCountDown;

    private AdvisorTipProto nextTip;

    private string tipString;

    private float widthAdd; // 这个是加宽

    private float sysvol = 1f;

    private Material circleAudioMat;
    private ComputeBuffer audioSampleBuffer;

    /// <summary>
    /// Static, so it applies to every instance.
    /// </summary>
    public static bool showAdvisorTips = false;

    private float portraitEmission;

    /// <summary>
    /// Seconds left in which another click counts as a double click.
    /// </summary>
    public float dblPanelClick;
    public float dbCoolTime;

    /// <summary>
    /// Tip IDs waiting to play, ordered by ascending Priority.
    /// </summary>
    public List<int> requests;
}
