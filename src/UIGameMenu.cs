/*
 * Drives the in-game main menu bar: six buttons open panels through the shared UIGame, and seven
 * detail-function buttons switch map overlays and display flags. Each frame, _OnUpdate shows the
 * current research icon, its progress fill and a tooltip, and mirrors every overlay flag into its
 * button's highlight. It also owns three UIRandomTip children and passes its own create, destroy,
 * init and free calls on to them. Every 200th frame it checks whether one of those tips should pop
 * up, and the click callbacks close them again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIGameMenu : ManualBehaviour
{
    public UIGame uiGame;
    public Button button0;
    public Button button1;
    public Button button2;
    public Button button3;
    public Button button4;
    public Button button5;
    public Sprite defaultTechIcon;
    public Image techImage;
    public Image techProgress;
    public UIButton techTip;
    public RectTransform detailFuncGroup;
    public UIButton dfVeinButton;
    public UIButton dfPowerButton;
    public UIButton dfGuideButton;
    public UIButton dfDefenseButton;
    public UIButton dfSignButton;
    public UIButton dfIconButton;
    public UIButton dfLightButton;
    /// <summary>
    /// Three pop-up hints, each tagged with a featureId in _OnCreate; once the history holds a
    /// tip's feature key, that tip is never opened again.
    /// </summary>
    public UIRandomTip randTipButton0;
    public UIRandomTip randTipButton1;
    public UIRandomTip randTipButton2;

    protected override void _OnCreate()
    {
        // Keeps the tooltip text as authored so it can be put back whenever no research is
        // running; it must be read here, before _OnUpdate overwrites it.
        this.techTipText = this.techTip.tips.tipText;
        this.detailFuncGroup.gameObject.SetActive(false);
        // Each featureId is set before _Create is called on its tip, and the same ids are used
        // later with HasFeatureKey and RegFeatureKey.
        this.randTipButton0.featureId = 1000100;
        this.randTipButton1.featureId = 1000101;
        this.randTipButton2.featureId = 1000102;
        this.randTipButton0._Create();
        this.randTipButton1._Create();
        this.randTipButton2._Create();
    }

    protected override void _OnDestroy()
    {
        this.randTipButton0._Destroy();
        this.randTipButton1._Destroy();
        this.randTipButton2._Destroy();
    }

    protected override bool _OnInit()
    {
        // Passes on the data object handed to this menu, so the tips are initialised with the same
        // data.
        this.randTipButton0._Init(data);
        this.randTipButton1._Init(data);
        this.randTipButton2._Init(data);
        return true;
    }

    protected override void _OnFree()
    {
        this.randTipButton0._Free();
        this.randTipButton1._Free();
        this.randTipButton2._Free();
        // Hides the detail group again, leaving it in the state _OnCreate set up.
        this.detailFuncGroup.gameObject.SetActive(false);
    }

    protected override void _OnRegEvent()
    {
        this.button0.onClick.AddListener(new UnityAction(this.OnButton0Click));
        this.button1.onClick.AddListener(new UnityAction(this.OnButton1Click));
        this.button2.onClick.AddListener(new UnityAction(this.OnButton2Click));
        this.button3.onClick.AddListener(new UnityAction(this.OnButton3Click));
        this.button4.onClick.AddListener(new UnityAction(this.OnButton4Click));
        this.button5.onClick.AddListener(new UnityAction(this.OnButton5Click));
        this.dfVeinButton.button.onClick.AddListener(new UnityAction(this.OnDfVeinButtonClick));
        this.dfPowerButton.button.onClick.AddListener(new UnityAction(this.OnDfPowerButtonClick));
        this.dfGuideButton.button.onClick.AddListener(new UnityAction(this.OnDfGuideButtonClick));
        this.dfDefenseButton.button.onClick.AddListener(new UnityAction(this.OnDfDefenseButtonClick));
        this.dfSignButton.button.onClick.AddListener(new UnityAction(this.OnDfSignButtonClick));
        this.dfIconButton.button.onClick.AddListener(new UnityAction(this.OnDfIconButtonClick));
        this.dfLightButton.button.onClick.AddListener(new UnityAction(this.OnDfLightButtonClick));
    }

    protected override void _OnUnregEvent()
    {
        // RemoveAllListeners also drops any non-persistent listener added to these buttons by
        // other code, not only the ones added in _OnRegEvent.
        this.button0.onClick.RemoveAllListeners();
        this.button1.onClick.RemoveAllListeners();
        this.button2.onClick.RemoveAllListeners();
        this.button3.onClick.RemoveAllListeners();
        this.button4.onClick.RemoveAllListeners();
        this.button5.onClick.RemoveAllListeners();
        this.dfVeinButton.button.onClick.RemoveAllListeners();
        this.dfPowerButton.button.onClick.RemoveAllListeners();
        this.dfGuideButton.button.onClick.RemoveAllListeners();
        this.dfDefenseButton.button.onClick.RemoveAllListeners();
        this.dfSignButton.button.onClick.RemoveAllListeners();
        this.dfIconButton.button.onClick.RemoveAllListeners();
        this.dfLightButton.button.onClick.RemoveAllListeners();
    }

    protected override void _OnUpdate()
    {
        GameHistoryData history = GameMain.history;
        TechProto techProto = LDB.techs.Select(history.currentTech);
        // The vein overlay can only be clicked once the universe observe level is above zero, or
        // when sandbox tools are on.
        this.dfVeinButton.button.interactable = (history.universeObserveLevel > 0 || GameMain.sandboxToolsEnabled);
        float progress = 0f;
        Sprite sprite = this.defaultTechIcon;
        if (techProto != null)
        {
            sprite = techProto.iconSprite;
            TechState techState = history.TechState(techProto.ID);
            // Research progress is the share of hashes uploaded, worked out in double. For
            // example, 300 of 1200 hashes gives a fill of 0.25.
            progress = (float)((double)techState.hashUploaded / (double)techState.hashNeeded);
            // A tech with current and max level both 0 has no levels, so its tooltip shows only
            // the name. showingTechCurLevel is set to -1 so the levelled branch never treats it as
            // already shown.
            if (techState.curLevel == 0 && techState.maxLevel == 0)
            {
                // showingTech and showingTechCurLevel cache what the tooltip shows, so the string
                // is rebuilt and UpdateTip is called only when the tech or its level changes, not
                // every frame.
                if (this.showingTech != history.currentTech)
                {
                    this.showingTech = history.currentTech;
                    this.showingTechCurLevel = -1;
                    this.techTip.tips.tipText = "\r\n" + "正在研究".Translate() + " <color=\"" + "#FD965EC0" + "\">" + techProto.name + "</color>";
                    this.techTip.UpdateTip();
                }
            }
            else if (this.showingTech != history.currentTech || this.showingTechCurLevel != techState.curLevel)
            {
                this.showingTech = history.currentTech;
                this.showingTechCurLevel = techState.curLevel;
                this.techTip.tips.tipText = "\r\n" + "正在研究".Translate() + " <color=\"" + "#FD965EC0" + "\">" + techProto.name + "杠等级".Translate() + techState.curLevel.ToString() + "</color>";
                this.techTip.UpdateTip();
            }
        }
        else
        {
            // With no current research, the tooltip goes back to the text cached in _OnCreate.
            this.techTip.tips.tipText = this.techTipText;
        }
        float currentFill = this.techProgress.fillAmount;
        // The fill is written only when it is off by more than 0.003, which skips tiny writes. The
        // two branches below still snap it to exactly 0 or 1. For example, a fill of 0.998 with
        // progress 1.0 differs by only 0.002, so it falls through to the third branch and is set
        // to 1.
        if (Mathf.Abs(currentFill - progress) > 0.003)
        {
            this.techProgress.fillAmount = progress;
        }
        else if (currentFill != 0f && progress == 0f)
        {
            this.techProgress.fillAmount = 0f;
        }
        else if (currentFill != 1f && progress == 1f)
        {
            this.techProgress.fillAmount = 1f;
        }
        if (this.techImage.sprite != sprite)
        {
            this.techImage.sprite = sprite;
        }
        // Highlights are copied from the shared flags every frame, so whatever changes a flag, the
        // button follows it within one frame.
        this.dfVeinButton.highlighted = this.uiGame.dfVeinOn;
        this.dfPowerButton.highlighted = PowerSystemRenderer.powerGraphOn;
        this.dfGuideButton.highlighted = this.uiGame.dfSpaceGuideOn;
        this.dfDefenseButton.highlighted = DefenseSystemRenderer.turretGraphOn;
        this.dfSignButton.highlighted = EntitySignRenderer.showSign;
        this.dfIconButton.highlighted = EntitySignRenderer.showIcon;
        this.dfLightButton.highlighted = PostEffectController.headlight;
        float deltaTime = Time.deltaTime;
        // Each tip's delay grows by the frame time, and delayOver is read in the checks below.
        this.randTipButton0.delay += deltaTime;
        this.randTipButton1.delay += deltaTime;
        this.randTipButton2.delay += deltaTime;
        // The pop-up checks run only on frames whose count is a multiple of 200, and only while no
        // fullscreen or combat-screen GUI is open.
        if (Time.frameCount % 200 == 0 && !VFInput.inFullscreenGUI && !VFInput.inCombatScreenGUI)
        {
            // A tip opens only if it has not popped over, its feature key is not yet registered,
            // its delay is over, and neither of the other two tips is active.
            if (!this.randTipButton0.popOver && !history.HasFeatureKey(1000100) && this.randTipButton0.delayOver && !this.randTipButton2.active && !this.randTipButton1.active)
            {
                this.randTipButton0._Open();
            }
            // The vein hint also needs an observe level above zero, which matches the rule for the
            // vein button. Opening it also sets that button's tooltip.
            if (history.universeObserveLevel > 0 && !this.randTipButton1.popOver && !history.HasFeatureKey(1000101) && this.randTipButton1.delayOver && !this.randTipButton2.active && !this.randTipButton0.active)
            {
                this.randTipButton1._Open();
                this.dfVeinButton.tips.tipText = "矿脉提示".Translate();
            }
            // The energy hint also needs the mecha core below 20% of its cap. For example, with a
            // cap of 1000, it qualifies at 150 but not at 250.
            if (!this.randTipButton2.popOver && !history.HasFeatureKey(1000102) && this.randTipButton2.delayOver && !this.randTipButton1.active && !this.randTipButton0.active && (double)GameMain.mainPlayer.mecha.coreEnergy < (double)GameMain.mainPlayer.mecha.coreEnergyCap * 0.2f)
            {
                this.randTipButton2._Open();
            }
        }
    }

    public void OnButton0Click()
    {
        this.uiGame.On_T_Switch();
    }

    /// <summary>
    /// These callbacks are not wired in _OnRegEvent. The first two close their tip without
    /// registering a feature key, so those tips can still open again later.
    /// </summary>
    public void OnButton0ClickCallback()
    {
        this.randTipButton0._Close();
    }

    public void OnButton1Click()
    {
        this.uiGame.On_H_Switch();
    }

    public void OnButton1ClickCallback()
    {
        this.randTipButton1._Close();
    }

    public void OnButton2Click()
    {
        this.uiGame.On_C_Switch();
    }

    public void OnButton2ClickCallback()
    {
        // Closing is done only while the tip is active. Registering 1000102 makes the
        // HasFeatureKey check in _OnUpdate fail from then on, so this tip never reopens.
        if (this.randTipButton2.active)
        {
            this.randTipButton2._Close();
            GameMain.history.RegFeatureKey(1000102);
        }
    }

    public void OnButton3Click()
    {
        this.uiGame.On_F_Switch();
    }

    public void OnButton4Click()
    {
        this.uiGame.On_E_Switch();
    }

    public void OnButton5Click()
    {
        this.uiGame.On_P_Switch();
    }

    public void OnDfVeinButtonClick()
    {
        // The vein and guide toggles go through UIGame, whose dfVeinOn and dfSpaceGuideOn flags
        // _OnUpdate reads back for highlighting. The other five buttons flip static flags
        // directly.
        this.uiGame.ToggleVeinDistributionDetail();
    }

    public void OnDfPowerButtonClick()
    {
        PowerSystemRenderer.powerGraphOn = !PowerSystemRenderer.powerGraphOn;
    }

    public void OnDfGuideButtonClick()
    {
        this.uiGame.ToggleStarGuideDetail();
    }

    public void OnDfDefenseButtonClick()
    {
        DefenseSystemRenderer.turretGraphOn = !DefenseSystemRenderer.turretGraphOn;
    }

    public void OnDfSignButtonClick()
    {
        EntitySignRenderer.showSign = !EntitySignRenderer.showSign;
    }

    public void OnDfIconButtonClick()
    {
        EntitySignRenderer.showIcon = !EntitySignRenderer.showIcon;
    }

    public void OnDfLightButtonClick()
    {
        PostEffectController.headlight = !PostEffectController.headlight;
    }

    private string techTipText = "";

    /// <summary>
    /// -1 means no tech has been shown yet, so the first current tech always rebuilds the tooltip.
    /// </summary>
    private int showingTech = -1;

    /// <summary>
    /// -1 forces the levelled tooltip to be rebuilt.
    /// </summary>
    private int showingTechCurLevel = -1;
}
