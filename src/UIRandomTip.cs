/*
 * Shows a timed popup tip balloon that fades out and closes itself, and keeps counters that a
 * caller can read to pace repeat showings. Each open restarts the tween, resets life and delay,
 * counts the showing in pop and sizes the balloon for the current language. Update then advances
 * life every frame while active. popOver and delayOver only compare counters; the stepping of
 * delay happens elsewhere.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NGPT;

public class UIRandomTip : ManualBehaviour
{
    private void Update()
    {
        if (this.active)
        {
            this.life += Time.deltaTime;
            if (this.canvas != null)
            {
                // life starts at -0.3 on open, so with lifeTime 3, alpha stays 1 until life
                // reaches 2, then falls linearly to 0 at 3, when the tip closes.
                this.canvas.alpha = Mathf.Clamp01(this.lifeTime - this.life);
            }
            if (this.life > this.lifeTime)
            {
                this._Close();
            }
        }
    }

    public void OnBodyClick()
    {
        this._Close();
    }

    public bool popOver
    {
        get
        {
            // True once the tip has been opened popCount times since _OnInit reset pop.
            return this.pop >= this.popCount;
        }
    }

    public bool delayOver
    {
        get
        {
            return this.delay >= this.delayTime;
        }
    }

    public Vector2 position
    {
        get
        {
            return this.rectTrans.anchoredPosition;
        }
        set
        {
            this.rectTrans.anchoredPosition = value;
        }
    }

    protected override void _OnCreate()
    {
        this.rectTrans = base.GetComponent<RectTransform>();
        this.balloonTrans = (this.rectTrans.GetChild(0) as RectTransform);
        this.tweener = base.GetComponent<Tweener>();
        this.canvas = base.GetComponent<CanvasGroup>();
        this.bodyButton = base.GetComponent<Button>();
        if (this.bodyButton != null)
        {
            this.bodyButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnBodyClick));
        }
    }

    protected override void _OnDestroy()
    {
        if (this.bodyButton != null)
        {
            this.bodyButton.onClick.RemoveAllListeners();
        }
    }

    protected override bool _OnInit()
    {
        // delay starts at initDelay here but is zeroed on every open, so initDelay only affects
        // the wait before the first showing.
        this.delay = this.initDelay;
        this.pop = 0;
        return base._OnInit();
    }

    protected override void _OnOpen()
    {
        if (this.tweener != null)
        {
            this.tweener.enabled = true;
            this.tweener.Play0To1();
        }
        this.life = -0.3f;
        this.delay = 0f;
        this.pop++;

        Vector2 balloonSize = this.balloonTrans.sizeDelta;
        // The per-script sizes replace the balloon's own size only if both have a squared length
        // above 1; French adds 18 to the height either way.
        if (this.balloonTrans != null && this.cjkSize.sqrMagnitude > 1f && this.alphaSize.sqrMagnitude > 1f)
        {
            if (Localization.isCJK)
            {
                balloonSize = cjkSize;
            }
            else
            {
                balloonSize = alphaSize;
            }
            
        }
        if (Localization.isFRFR)
        {
            balloonSize.y += 18;
        }
        this.balloonTrans.sizeDelta = balloonSize;

        // Only positive IDs are reported to the scenario.
        if (this.randomTipId > 0)
        {
            GameMain.gameScenario.NotifyOnRandomTip(this.randomTipId);
        }
        VFAudio.Create("common-popup-0", null, Vector3.zero, true, 2, -1, -1L);

    }

    protected override void _OnClose()
    {
        if (this.tweener != null)
        {
            this.tweener.normalizedTime = 0f;

        }
        this.life = 0f;
    }
     
    public float lifeTime = 3f;

    private Tweener tweener;

    private CanvasGroup canvas;

    private Button bodyButton;

    [NonSerialized]
    public RectTransform rectTrans;

    [NonSerialized]
    public RectTransform balloonTrans;

    public Vector2 alphaSize;

    public Vector2 cjkSize;

    public int featureId;

    public int randomTipId;

    private float life;

    public float delayTime;

    public float initDelay;

    public float delay;

    public int popCount;

    public int pop;
}
