/*
 * Drives the in-game HUD tip layer: a fading critical-warning banner with a looping alert sound,
 * the view-mode label and build prompt, the cursor-following build text and construct-progress
 * circle, and the hover brief panels for entities and enemies. It also pools floating realtime
 * tips and shows a research-complete banner. The ManualBehaviour hooks order the work: _OnCreate
 * publishes the static instance, _OnInit binds GameData and the child panels, and _OnRegEvent
 * subscribes to tech unlocks and warning-text changes. Each hook is mirrored by its free,
 * unregister or destroy counterpart.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIGeneralTips : ManualBehaviour
{
    [SerializeField]
    public RectTransform tipPanelRect;
    [SerializeField]
    public CanvasGroup warningCanvas;
    [SerializeField]
    public Text warningText;
    [SerializeField]
    public Image warningIcon;
    [SerializeField]
    public UIRealtimeTip realtimeTipPrefab;
    [SerializeField]
    public Text modeText;
    [SerializeField]
    public Text promptText;
    [SerializeField]
    public Text buildCursorTextComp;
    [SerializeField]
    public RectTransform reconstructCircleGroup;
    [SerializeField]
    public Image reconstructCircle;
    [SerializeField]
    public UIMechaMoveTip mechaMoveTip;
    [SerializeField]
    public UIEntityBriefInfo entityBriefInfo;
    [SerializeField]
    public UIEnemyBriefInfo enemyBriefInfo;
    /// <summary>
    /// Pool of tip objects; an inactive entry is reused before a new one is instantiated. Created
    /// in _OnInit and set to null in _OnFree.
    /// </summary>
    private List<UIRealtimeTip> realtimeTips;
    [SerializeField]
    public Animation researchCompleteTip;
    [SerializeField]
    public Text researchCompleteText;
    private GameData gameData;
    /// <summary>
    /// Non-null only while a critical warning is playing its sound.
    /// </summary>
    private VFAudio warning_sfx;
    /// <summary>
    /// Either 0 or 1; the banner alpha moves toward it each update.
    /// </summary>
    private float warningAlphaTarget;
    private static UIGeneralTips instance;
    /// <summary>
    /// The frame and delay of the last staggered tip, used so several tips in one frame appear one
    /// after another.
    /// </summary>
    private int lastRealtimeTipFrame;
    private float lastRealtimeTipDelay;
    /// <summary>
    /// Zero means white cursor text; any other value means warningColor.
    /// </summary>
    private int _buildCursorTextColor;
    public Color warningColor;

    public Rect panelRect
    {
        get
        {
            return tipPanelRect.rect;
        }
    }

    protected override void _OnCreate()
    {
        // The static buildCursorText properties reach the component through this reference.
        instance = this;
        mechaMoveTip._Create();
        entityBriefInfo._Create();
        enemyBriefInfo._Create();
    }

    protected override void _OnDestroy()
    {
        mechaMoveTip._Destroy();
        entityBriefInfo._Destroy();
        enemyBriefInfo._Destroy();
        instance = null;
    }

    protected override bool _OnInit()
    {
        // Requires data to be a GameData; `as` yields null otherwise, and the following calls
        // would then throw.
        gameData = data as GameData;
        realtimeTips = new List<UIRealtimeTip>();
        mechaMoveTip._Init(gameData.mainPlayer);
        entityBriefInfo._Init(gameData);
        enemyBriefInfo._Init(gameData.spaceSector);
        return true;
    }

    protected override void _OnFree()
    {
        // Destroys every pooled tip object, not just the active ones, then hides the banner and
        // stops the warning sound.
        foreach (UIRealtimeTip realtimeTip in realtimeTips)
            Destroy(realtimeTip.gameObject);
        realtimeTips.Clear();
        realtimeTips = null;
        mechaMoveTip._Free();
        entityBriefInfo._Free();
        enemyBriefInfo._Free();
        researchCompleteTip.Stop();
        researchCompleteTip.gameObject.SetActive(false);
        warningAlphaTarget = 0.0f;
        warningCanvas.alpha = 0.0f;
        warningCanvas.gameObject.SetActive(false);
        if (!(warning_sfx != null))
            return;
        warning_sfx.occupied = false;
        warning_sfx.Stop();
        warning_sfx = null;
    }

    protected override void _OnRegEvent()
    {
        gameData.history.onTechUnlocked += OnTechUnlocked;
        gameData.warningSystem.onCriticalWarningTextChanged += OnWarningTextChanged;
    }

    protected override void _OnUnregEvent()
    {
        gameData.history.onTechUnlocked -= OnTechUnlocked;
        gameData.warningSystem.onCriticalWarningTextChanged -= OnWarningTextChanged;
    }

    protected override void _OnOpen()
    {
        mechaMoveTip._Open();
    }

    protected override void _OnClose()
    {
        mechaMoveTip._Close();
        entityBriefInfo._Close();
        enemyBriefInfo._Close();
    }

    protected override void _OnUpdate()
    {
        warningAlphaTarget = gameData.warningSystem.hasCriticalWarning ? 1f : 0.0f;
        if (gameData.warningSystem.hasCriticalWarning)
        {
            // The looping sound is created once and kept until the warning clears.
            if (warning_sfx == null)
            {
                warning_sfx = VFAudio.Create("energy-warning", null, Vector3.zero, true, 0, -1, -1L);
                warning_sfx.occupied = true;
            }
        }
        else if (warning_sfx != null)
        {
            warning_sfx.occupied = false;
            // Fades the sound out over 0.8 seconds instead of cutting it.
            warning_sfx.fadeOutDuration = 0.8f;
            warning_sfx.Stop();
            warning_sfx = null;
        }
        // Alpha moves at one unit per second, so a full fade in or out takes about a second. The
        // canvas object is switched off at or below 0.01. The clamp afterwards absorbs overshoot
        // from the step.
        if (warningAlphaTarget > warningCanvas.alpha)
        {
            warningCanvas.alpha += Time.deltaTime;
            warningCanvas.gameObject.SetActive(warningCanvas.alpha > 0.01f);
        }
        else if (warningAlphaTarget < warningCanvas.alpha)
        {
            warningCanvas.alpha -= Time.deltaTime;
            warningCanvas.gameObject.SetActive(warningCanvas.alpha > 0.01f);
        }
        warningCanvas.alpha = Mathf.Clamp01(warningCanvas.alpha);
        if (UIGame.viewMode == EViewMode.Build)
        {
            PlayerAction_Build actionBuild = gameData.mainPlayer.controller.actionBuild;
            modeText.gameObject.SetActive(true);
            modeText.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
            if (!string.IsNullOrEmpty(actionBuild.model.promptText))
            {
                promptText.gameObject.SetActive(true);
                promptText.text = actionBuild.model.promptText;
            }
            else
            {
                promptText.gameObject.SetActive(false);
                promptText.text = "";
            }
            int mode = gameData.mainPlayer.controller.cmd.mode;
            // Blueprint mode decides the label first. With no blueprint mode, cmd.mode picks it:
            // -1, -2 and 4 each have their own label, and 4 must be tested before the general
            // nonnegative case. Any other negative value leaves the label empty.
            switch (actionBuild.blueprintMode)
            {
                case EBlueprintMode.None:
                    if (mode == -1)
                    {
                        modeText.text = Localization.Translate("拆除模式");
                        break;
                    }
                    if (mode == -2)
                    {
                        modeText.text = Localization.Translate("升级模式");
                        break;
                    }
                    if (mode == 4)
                    {
                        modeText.text = Localization.Translate("地表改造模式");
                        break;
                    }
                    if (mode >= 0)
                    {
                        modeText.text = Localization.Translate("建造模式");
                        break;
                    }
                    modeText.text = "";
                    break;
                case EBlueprintMode.Copy:
                    modeText.text = Localization.Translate("复制蓝图");
                    break;
                case EBlueprintMode.Paste:
                    modeText.text = Localization.Translate("粘贴蓝图");
                    break;
                default:
                    modeText.text = "";
                    break;
            }
        }
        else if (UIGame.viewMode == EViewMode.Starmap && UIGame.viewModeReady)
        {
            modeText.gameObject.SetActive(true);
            modeText.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
            modeText.text = Localization.Translate("星图");
            promptText.gameObject.SetActive(false);
            promptText.text = "";
        }
        else if (UIGame.viewMode == EViewMode.Globe)
        {
            modeText.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
            modeText.gameObject.SetActive(true);
            modeText.text = Localization.Translate("行星视图");
            promptText.gameObject.SetActive(false);
            promptText.text = "";
        }
        else if (UIGame.viewMode == EViewMode.Sail)
        {
            modeText.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
            modeText.gameObject.SetActive(false);
            modeText.text = "";
            promptText.gameObject.SetActive(false);
            promptText.text = "";
        }
        else
        {
            modeText.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
            modeText.gameObject.SetActive(false);
            modeText.text = "";
            promptText.gameObject.SetActive(false);
            promptText.text = "";
        }
        // Converts mouse pixels to panel units. For example, mouse x 960 on a 1920-wide screen
        // with a 1600-wide panel gives 800.
        float mouseX = (float) Input.mousePosition.x / Screen.width * tipPanelRect.rect.width;
        float mouseY = (float) Input.mousePosition.y / Screen.height * tipPanelRect.rect.height;
        // Text sits 20 right and 15 up from the cursor, rounded to whole units.
        Vector2 cursorTextPos = new Vector2(mouseX + 20f, mouseY + 15f);
        cursorTextPos.x = Mathf.Round(cursorTextPos.x);
        cursorTextPos.y = Mathf.Round(cursorTextPos.y);
        buildCursorTextComp.rectTransform.anchoredPosition = cursorTextPos;
        Player mainPlayer = GameMain.mainPlayer;
        PlayerAction_Inspect actionInspect = mainPlayer.controller.actionInspect;
        Vector2 circlePos = new Vector2(mouseX, mouseY);
        circlePos.x = Mathf.Round(circlePos.x);
        circlePos.y = Mathf.Round(circlePos.y);
        reconstructCircleGroup.anchoredPosition = circlePos;
        float constructProgress = actionInspect.manualConstructProgress;
        // The circle is shown above 0.005 progress. Scaling by 1.05 fills it at about 0.95
        // progress. For example, 0.5 → 0.525 → smoothstep 0.5375 → power 0.55 ≈ 0.71.
        if (constructProgress > 0.005f)
        {
            reconstructCircleGroup.gameObject.SetActive(true);
            reconstructCircle.fillAmount = Mathf.Pow(Mathf.SmoothStep(0.0f, 1f, Mathf.Clamp01(constructProgress * 1.05f)), 0.55f);
        }
        else
        {
            reconstructCircle.fillAmount = 0.0f;
            reconstructCircleGroup.gameObject.SetActive(false);
        }
        mechaMoveTip._Update();
        // The hovered entity is pushed every frame so the panel can turn itself on or off; it
        // updates only while active.
        entityBriefInfo.SetInfo(mainPlayer.factory, actionInspect.hoveringEntityId);
        if (entityBriefInfo.active)
            entityBriefInfo._Update();
        int astroId = actionInspect.hoveringEnemyAstroId;
        int enemyId = actionInspect.hoveringEnemyId;
        PlayerController controller = mainPlayer.controller;
        bool canInspect = !controller.inPickMode && controller.actionBuild.activeTool == null && (VFInput.readyToBuild || UIGame.viewMode == EViewMode.Globe) && (!VFInput.inputing && !UIGridSplit.opened && VFInput.inScreen) && UnityEngine.Application.isFocused;
        bool isPointerEnter = UIRoot.instance.uiGame.removeBasePitBtn.btn._isPointerEnter;
        int runeCastId = 0;
        // A ruin under the cursor is looked up only on a planet with no hovered entity. A positive
        // ruin id redirects the enemy panel to the player's planet with enemy id 0.
        if (controller.cmd.onPlanet && actionInspect.hoveringEntityId == 0)
        {
            runeCastId = controller.cmd.raycast.castRuin.id;
            if (runeCastId > 0)
            {
                astroId = mainPlayer.planetId;
                enemyId = 0;
            }
        }
        // The ruin id is cleared when inspecting isn't possible, or when building with an item in
        // hand.
        if (!canInspect || controller.actionBuild.active && mainPlayer.inhandItemId != 0)
            runeCastId = 0;
        enemyBriefInfo.SetEnemyId(astroId, enemyId, actionInspect.hoveringEnemyClusterId, actionInspect.hoveringEnemyFormId, actionInspect.hoveringEnemyPortId, runeCastId, isPointerEnter);
        if (!enemyBriefInfo.active)
            return;
        enemyBriefInfo._Update();
    }

    protected override void _OnLateUpdate()
    {
        if (!enemyBriefInfo.active)
            return;
        enemyBriefInfo._LateUpdate();
    }

    /// <summary>
    /// Reuses or creates a pooled tip and shows it 10 units right of the cursor. Tips in the same
    /// frame are staggered by 0.7 seconds each, giving 0, 0.7, 1.4 and so on.
    /// </summary>
    public void InvokeRealtimeTip(string tipText)
    {
        UIRealtimeTip uiRealtimeTip = null;
        for (int index = 0; index < realtimeTips.Count; ++index)
        {
            if (!realtimeTips[index].gameObject.activeSelf)
            {
                uiRealtimeTip = realtimeTips[index];
                break;
            }
        }
        if (uiRealtimeTip == null)
        {
            uiRealtimeTip = Instantiate(realtimeTipPrefab, realtimeTipPrefab.transform.parent);
            realtimeTips.Add(uiRealtimeTip);
        }
        uiRealtimeTip.upSpeed = 40f;
        uiRealtimeTip.delayTime = Time.frameCount == lastRealtimeTipFrame ? lastRealtimeTipDelay + 0.7f : 0.0f;
        float mouseX = (float) Input.mousePosition.x / Screen.width * tipPanelRect.rect.width;
        float mouseY = (float) Input.mousePosition.y / Screen.height * tipPanelRect.rect.height;
        uiRealtimeTip.SetText(tipText, new Vector3(mouseX + 10f, mouseY));
        lastRealtimeTipFrame = Time.frameCount;
        lastRealtimeTipDelay = uiRealtimeTip.delayTime;
        // Only the stored delay is reduced by 10, so a long same-frame chain restarts low. For
        // example, a stored 10.5 becomes 0.5, and the next tip gets 1.2.
        if (lastRealtimeTipDelay <= 10f)
            return;
        lastRealtimeTipDelay -= 10f;
    }

    /// <summary>
    /// Same staggering as the cursor overload but at the given position, without the 10-second
    /// reduction.
    /// </summary>
    public void InvokeRealtimeTip(string tipText, Vector2 pos)
    {
        UIRealtimeTip uiRealtimeTip = null;
        for (int index = 0; index < realtimeTips.Count; ++index)
        {
            if (!realtimeTips[index].gameObject.activeSelf)
            {
                uiRealtimeTip = realtimeTips[index];
                break;
            }
        }
        if (uiRealtimeTip == null)
        {
            uiRealtimeTip = Instantiate(realtimeTipPrefab, realtimeTipPrefab.transform.parent);
            realtimeTips.Add(uiRealtimeTip);
        }
        uiRealtimeTip.upSpeed = 40f;
        uiRealtimeTip.delayTime = Time.frameCount == lastRealtimeTipFrame ? lastRealtimeTipDelay + 0.7f : 0.0f;
        uiRealtimeTip.SetText(tipText, pos);
        lastRealtimeTipFrame = Time.frameCount;
        lastRealtimeTipDelay = uiRealtimeTip.delayTime;
    }

    /// <summary>
    /// The caller sets speed and delay directly, with speed 1 equal to the default of 40. The
    /// stagger state is neither read nor written.
    /// </summary>
    public void InvokeRealtimeTip(string tipText, Vector2 pos, float upSpeed, float delay)
    {
        UIRealtimeTip uiRealtimeTip = null;
        for (int index = 0; index < realtimeTips.Count; ++index)
        {
            if (!realtimeTips[index].gameObject.activeSelf)
            {
                uiRealtimeTip = realtimeTips[index];
                break;
            }
        }
        if (uiRealtimeTip == null)
        {
            uiRealtimeTip = Instantiate(realtimeTipPrefab, realtimeTipPrefab.transform.parent);
            realtimeTips.Add(uiRealtimeTip);
        }
        uiRealtimeTip.upSpeed = upSpeed * 40f;
        uiRealtimeTip.delayTime = delay;
        uiRealtimeTip.SetText(tipText, pos);
    }

    /// <summary>
    /// Shows the tip 25 units right of the panel centre, joining the same-frame stagger chain.
    /// </summary>
    public void InvokeRealtimeTipAhead(string tipText)
    {
        UIRealtimeTip uiRealtimeTip = null;
        for (int index = 0; index < realtimeTips.Count; ++index)
        {
            if (!realtimeTips[index].gameObject.activeSelf)
            {
                uiRealtimeTip = realtimeTips[index];
                break;
            }
        }
        if (uiRealtimeTip == null)
        {
            uiRealtimeTip = Instantiate(realtimeTipPrefab, realtimeTipPrefab.transform.parent);
            realtimeTips.Add(uiRealtimeTip);
        }
        uiRealtimeTip.upSpeed = 40f;
        uiRealtimeTip.delayTime = Time.frameCount == lastRealtimeTipFrame ? lastRealtimeTipDelay + 0.7f : 0.0f;
        uiRealtimeTip.SetText(tipText, new Vector2(tipPanelRect.rect.width * 0.5f + 25f, tipPanelRect.rect.height * 0.5f));
        lastRealtimeTipFrame = Time.frameCount;
        lastRealtimeTipDelay = uiRealtimeTip.delayTime;
    }

    /// <summary>
    /// The text is updated only while a critical warning exists. The icon is placed left of half
    /// the text width, minus 16 and rounded; for example, a width of 200 gives -116.
    /// </summary>
    private void OnWarningTextChanged()
    {
        if (!gameData.warningSystem.hasCriticalWarning)
            return;
        warningText.text = gameData.warningSystem.criticalWarningTexts;
        warningIcon.rectTransform.anchoredPosition = new Vector2(Mathf.Round(-warningText.preferredWidth / 2f - 16f), 0.0f);
    }

    private void OnTechUnlocked(int techId, int level, bool unlockedDirect)
    {
        // Id 1 and ids with no proto produce no banner.
        if (techId == 1)
            return;
        TechProto techProto = LDB.techs.Select(techId);
        if (techProto == null)
            return;
        if (level == 0)
            researchCompleteText.text = techProto.name;
        else
            researchCompleteText.text = techProto.name + Localization.Translate("杠等级") + level;
        researchCompleteTip.gameObject.SetActive(true);
        // Stopping before Play restarts the banner animation if it is already running.
        researchCompleteTip.Stop();
        researchCompleteTip.Play();
        // Tech 1508 plays a different sound from every other tech.
        if (techId != 1508)
            VFAudio.Create("research-complete", null, Vector3.zero, true, 2, -1, -1L);
        else
            VFAudio.Create("mission-accomplished", null, Vector3.zero, true, 0, -1, -1L);
        // Directly unlocked techs skip the research result tip.
        if (unlockedDirect)
            return;
        UIRoot.instance.uiGame.researchResultTip.SetTechId(techProto.ID);
    }

    /// <summary>
    /// The setter does nothing while no instance exists; the getter reads the instance directly.
    /// </summary>
    public static string buildCursorText
    {
        get
        {
            return instance.buildCursorTextComp.text;
        }
        set
        {
            if (!(instance != null))
                return;
            instance.buildCursorTextComp.text = value;
        }
    }

    public static int buildCursorTextColor
    {
        get
        {
            return instance._buildCursorTextColor;
        }
        set
        {
            if (!(instance != null))
                return;
            instance._buildCursorTextColor = value;
            // Reads the value back through the getter, so a nonzero value selects warningColor.
            instance.buildCursorTextComp.color = buildCursorTextColor != 0 ? instance.warningColor : Color.white;
        }
    }
}
