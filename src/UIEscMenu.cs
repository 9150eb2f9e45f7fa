/*
 * Runs the in-game escape menu. Opening it writes a status text with the cluster, current
 * location, play time and metadata multiplier. The six buttons resume, save or skip the prologue,
 * load, open options, return to the main menu, or quit. A shared locked flag is cleared on every
 * open and close, and it is set when a main-menu return or exit starts so later clicks do nothing.
 * In combat mode a detail button swaps the button group for a panel of combat settings, and escape
 * swaps it back. Every update also decides whether the effective-difficulty rows show and moves
 * the state group to match.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIEscMenu : ManualBehaviour
{
    #region 字段

    [SerializeField] public Text stateText;
    [SerializeField] public Button button1;
    [SerializeField] public Button button2;
    [SerializeField] public Button button3;
    [SerializeField] public Button button4;
    [SerializeField] public Button button5;
    [SerializeField] public Button button6;

    [SerializeField] public UIButton combatDetailBtn;//“查看战斗模式设置”按钮
    [SerializeField] public RectTransform stateGroupRect;//保存游戏时的游戏状态界面

    [SerializeField] public Text button2Text;
    [SerializeField] public Text difficultyText;//难度
    [SerializeField] public Text validDifficultyText;//有效难度
    [SerializeField] public Text validDifficultyTitle;//有效难度字样
    [SerializeField] public Text aggresiveText;//敌人进攻性
    [SerializeField] public Text initLevelText;//敌人侦测等级
    [SerializeField] public Text initGrowthText;//据点演化进度
    [SerializeField] public Text initExpandText;//据点初始占领率
    [SerializeField] public Text maxDensityText;//敌人最大等级乘数
    [SerializeField] public Text growthSpeedText;//据点扩张速度
    [SerializeField] public Text powerThreatText;//敌人供能惩罚强度
    [SerializeField] public Text combatThreatText;//敌人战斗惩罚强度
    [SerializeField] public Text expText;//战斗经验系数
    [SerializeField] public GameObject combatDescGroup;//战斗说明组
    [SerializeField] public GameObject buttonGroup;//主按钮组

    #endregion

    #region 方法

    /// <summary>
    /// Reusable buffer for the play-time text. Its fixed "0000:00:00" layout gives hours four
    /// places and minutes and seconds two each, and _OnOpen writes into it in place.
    /// </summary>
    private StringBuilder timeText;
    /// <summary>
    /// Every click handler checks this first, so once OnButton5Click or OnButton6Click sets it, no
    /// button does anything until the next open or close.
    /// </summary>
    private bool locked;

    protected override void _OnRegEvent()
    {
        // _OnUnregEvent undoes this with RemoveAllListeners, which drops every listener on these
        // buttons, not only the ones added here.
        button1.onClick.AddListener(OnButton1Click);
        button2.onClick.AddListener(OnButton2Click);
        button3.onClick.AddListener(OnButton3Click);
        button4.onClick.AddListener(OnButton4Click);
        button5.onClick.AddListener(OnButton5Click);
        button6.onClick.AddListener(OnButton6Click);

        combatDetailBtn.onClick += OnCombatDetailBtnClicked;
        
    }

    protected override void _OnUnregEvent()
    {
        button1.onClick.RemoveAllListeners();
        button2.onClick.RemoveAllListeners();
        button3.onClick.RemoveAllListeners();
        button4.onClick.RemoveAllListeners();
        button5.onClick.RemoveAllListeners();
        button6.onClick.RemoveAllListeners();

        combatDetailBtn.onClick -= OnCombatDetailBtnClicked;
        
    }

    protected override void _OnCreate()
    {
        // Capacity 12 covers the ten-character template.
        timeText = new StringBuilder("0000:00:00", 12);
    }

    protected override void _OnOpen()
    {
        locked = false;
        // The location falls back from the local planet to the local star, then to the translated
        // outer-space text.
        string planetName = Localization.Translate("外太空");
        if (GameMain.localPlanet != null)
        {
            planetName = GameMain.localPlanet.displayName;
        }
        else if (GameMain.localStar != null)
        {
            planetName = GameMain.localStar.displayName;
        }
        // The fraction of gameTime is dropped. For 3725 seconds: hours 1, minutes 62 % 60 = 2,
        // seconds 5, each written over its own slot of the template.
        uint totalSeconds = (uint)GameMain.gameTime;
        uint hours = totalSeconds / 3600u;
        uint minutes = (totalSeconds / 60u) % 60u;
        uint seconds = totalSeconds % 60u;
        StringBuilderUtility.WriteUInt(this.timeText, 0, 4, hours, 2, ' ');
        StringBuilderUtility.WriteUInt(this.timeText, 5, 2, minutes, 2, ' ');
        StringBuilderUtility.WriteUInt(this.timeText, 8, 2, seconds, 2, ' ');
        // Trim removes spaces left around the written slots.
        string runText = this.timeText.ToString().Trim();
        // The multiplier uses "0%" formatting, so 0.5 shows as "50%".
        this.stateText.text = Localization.Translate("星区") + GameMain.data.gameDesc.clusterString + "\r\n" + planetName + " " + runText + "\r\n" + Localization.Translate("元数据生成倍率") + " " + GameMain.data.history.minimalPropertyMultiplier.ToString("0%");
        // The canvas alpha is forced to full on both open and close.
        UIRoot.instance.uiGame.canvasGroup.alpha = 1f;
        VFInput.ResetAllAxes();
        // The label follows the same guideRunning test that OnButton2Click uses to choose its
        // action.
        this.button2Text.text = Localization.Translate(GameMain.data.guideRunning ? "跳过序幕" : "保存游戏");
        VFAudio.Create("common-popup-4", null, Vector3.zero, true, 2, -1, -1L);

        if(GameMain.data.gameDesc.isCombatMode)
        {
            combatDetailBtn.gameObject.SetActive(true);
        }
        else
        {
            combatDetailBtn.gameObject.SetActive(false);
        }
    }

    protected override void _OnClose()
    {
        locked = false;
        UIRoot.instance.uiGame.canvasGroup.alpha = 1f;
    }

    protected override void _OnUpdate()
    {
        // Escape only does something here while the combat panel is shown. The press is consumed,
        // and both groups flip so the buttons return.
        if(combatDescGroup.gameObject.activeSelf && VFInput.escape)
        {
            VFInput.UseEscape();
            combatDescGroup.gameObject.SetActive(!combatDescGroup.gameObject.activeSelf);
            buttonGroup.gameObject.SetActive(!buttonGroup.gameObject.activeSelf);
        }
        // This runs every frame, so the effective-difficulty rows follow setting changes without
        // reopening the menu.
        DetermineElementVisible();
    }

    private void OnButton1Click()
    {
        if (locked)
        {
            return;
        }
        // The menu closes before the game resumes.
        _Close();
        GameMain.Resume();
    }

    private void OnButton2Click()
    {
        if (locked)
        {
            return;
        }
        // While the guide runs, this button becomes a skip: the game restarts from the current
        // gameDesc without the prologue, and no save window opens.
        if (GameMain.data.guideRunning)
        {
            DSPGame.StartGameSkipPrologue(GameMain.data.gameDesc);
            return;
        }
        UIRoot.instance.OpenSaveGameWindow();
    }

    private void OnButton3Click()
    {
        if (locked)
        {
            return;
        }
        UIRoot.instance.OpenLoadGameWindow();
    }

    private void OnButton4Click()
    {
        if (locked)
        {
            return;
        }
        UIRoot.instance.OpenOptionWindow();
    }

    private void OnButton5Click()
    {
        if (locked)
        {
            return;
        }
        // The lock is set before ending the game, and backToMainMenu is already set by the time
        // EndGame runs.
        locked = true;
        UIRoot.instance.backToMainMenu = true;
        DSPGame.EndGame();
    }

    private void OnButton6Click()
    {
        if (locked)
        {
            return;
        }
        // The same lock is taken before exiting the program.
        locked = true;
        DSPGame.ExitProgram();
    }

    //点击回合战斗信息按钮后触发
    private void OnCombatDetailBtnClicked(int obj)
    {
        if(locked)
        {
            return;
        }

        CombatSettings settings = GameMain.data.history.combatSettings;
        // Both groups flip on every click, so a second click brings the buttons back.
        combatDescGroup.gameObject.SetActive(!combatDescGroup.gameObject.activeSelf);
        buttonGroup.gameObject.SetActive(!buttonGroup.gameObject.activeSelf);
        float difficulty = settings.difficulty;
        float minDifficulty = GameMain.data.history.minimalDifficulty;
        // Values of 9.9999 or more get two decimals and smaller ones get three: 10 shows "10.00"
        // and 1.5 shows "1.500".
        difficultyText.text = difficulty >= 9.9999f ? difficulty.ToString("0.00") : difficulty.ToString("0.000");
        validDifficultyText.text = minDifficulty >= 9.9999f ? minDifficulty.ToString("0.00") : minDifficulty.ToString("0.000");

        float aggressiveness = settings.aggressiveness;
        // Upper bounds -0.99, 0.01, 0.51, 1.01 and 2.01 pick one of six labels. For example 0.5
        // shows 消极, 1.0 shows 正常 and 3.0 shows 狂暴.
        if (aggressiveness < -0.99f) aggresiveText.text = Localization.Translate("活靶子");
        else if (aggressiveness < 0.01f) aggresiveText.text = Localization.Translate("被动");
        else if (aggressiveness < 0.51f) aggresiveText.text = Localization.Translate("消极");
        else if (aggressiveness < 1.01f) aggresiveText.text = Localization.Translate("正常");
        else if (aggressiveness < 2.01f) aggresiveText.text = Localization.Translate("积极");
        else aggresiveText.text = Localization.Translate("狂暴");

        initLevelText.text = settings.initialLevel.ToString();
        // Fractions become percentages by multiplying by 100, so 0.75 shows "75%". maxDensity is
        // shown as a multiplier with "x".
        initGrowthText.text = (settings.initialGrowth * 100f).ToString() + "%";
        initExpandText.text = (settings.initialColonize * 100f).ToString() + "%";
        maxDensityText.text = settings.maxDensity.ToString() + "x";
        growthSpeedText.text = (settings.growthSpeedFactor * 100f).ToString() + "%";
        powerThreatText.text = (settings.powerThreatFactor * 100f).ToString() + "%";
        combatThreatText.text = (settings.battleThreatFactor * 100f).ToString() + "%";
        expText.text = (settings.battleExpFactor * 100f).ToString() + "%";
    }

    //根据有效难度和难度设置不同的显示模式
    public void DetermineElementVisible()
    {
        // The effective-difficulty rows are hidden when the two values are within 0.001 of each
        // other (2.0 against 2.0005, for example) and shown otherwise.
        float difficulty = GameMain.data.history.combatSettings.difficulty;
        float minDifficulty = GameMain.data.history.minimalDifficulty;

        //关闭有效难度字样及文本
        if(Mathf.Abs(difficulty - minDifficulty) < 0.001f)
        {
            validDifficultyText.gameObject.SetActive(false);
            validDifficultyTitle.gameObject.SetActive(false);
        }
        else
        {
            validDifficultyText.gameObject.SetActive(true);
            validDifficultyTitle.gameObject.SetActive(true);
        }

        // IsActive requires the Text to be enabled and active in the hierarchy, not just the
        // SetActive call above. If a parent is hidden, this reads false and the group sits at y
        // 30; with the rows visible it sits at y 0.
        if(validDifficultyTitle.IsActive())
        {
            stateGroupRect.anchoredPosition = new Vector2(stateGroupRect.anchoredPosition.x,0f);
        }
        else
        {
            stateGroupRect.anchoredPosition = new Vector2(stateGroupRect.anchoredPosition.x, 30f);
        }
    }

    #endregion
}
