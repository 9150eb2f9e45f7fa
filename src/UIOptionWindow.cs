/*
 * Edits a working copy of the game options through this window's controls and commits it to
 * DSPGame.globalOption only when Apply is pressed. _OnCreate builds the lookup tables and one key
 * entry per built-in key, and _OnOpen copies the global options into tempOption and pushes them
 * into the controls with TempOptionToUI. From then on, every _OnUpdate frame reads every control
 * back into tempOption with UIToTempOption, refreshes the value labels and glides the tab slider.
 * Cancel, Escape and Apply all close the window, and _OnClose resets tempOption from the global
 * options, so any edit that was not applied is dropped. The window also starts a server-side data
 * wipe with a five-minute button cooldown; its outcome arrives through ClearOwnDataFormMilkyWay.
 */
#pragma warning disable CS0649, CS1591, IDE1006

using System;
using System.Collections.Generic;
using NGPT;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Driven by the ManualBehaviour lifecycle hooks below. The fields under each Header are the
/// controls of one tab, in the same order as the revert cases 0 to 4.
/// </summary>
public class UIOptionWindow : ManualBehaviour
{
    [SerializeField]
    public UIButton[] tabButtons;
    [SerializeField]
    public Text[] tabTexts;
    [SerializeField]
    public Tweener[] tabTweeners;
    [SerializeField]
    public Image tabSlider;
    [SerializeField]
    public UIButton[] revertButtons;
    [SerializeField]
    public UIButton cancelButton;
    [SerializeField]
    public UIButton applyButton;
    /// <summary>
    /// Currently selected tab. SetTabIndex also treats it as the slider's resting target, at 160
    /// units per tab.
    /// </summary>
    int tabIndex;

    /// <summary>
    /// Holds the values the controls currently show. It reaches DSPGame.globalOption only in
    /// ApplyOptions.
    /// </summary>
    GameOption tempOption;
    /// <summary>
    /// Sorted so that its indices match resolutionComp's items one to one, which both
    /// TempOptionToUI and UIToTempOption rely on.
    /// </summary>
    List<Resolution> availableResolutions;
    /// <summary>
    /// Ascending layout heights that one slider step selects when the resolution-derived height is
    /// already in the table.
    /// </summary>
    int[] uiLayoutHeights;
    /// <summary>
    /// Same table with the resolution-derived height inserted in order. TempOptionToUI fills it,
    /// and the slider reads it whenever that height is not in uiLayoutHeights.
    /// </summary>
    int[] uiLayoutHeights1;
    /// <summary>
    /// The thread slider's value is an index into this array. Entry 0 is labelled as the default
    /// and entry 1 as single-threaded.
    /// </summary>
    int[] multithreadingCnts;
    /// <summary>
    /// The wreckage slider's value is an index into this array, so the slider range must stay
    /// within 0..20.
    /// </summary>
    int[] wreckageLimits;

    [Header("画面")]
    [SerializeField] public UIComboBox resolutionComp;
    [SerializeField] public UIToggle fullscreenComp;
    [SerializeField] public UIToggle vsyncComp;
    [SerializeField] public UIComboBox maxFpsComp;
    [SerializeField] public UIToggle ssaoComp;
    [SerializeField] public UIComboBox msaaComp;
    [SerializeField] public UIToggle fxaaComp;
    [SerializeField] public UIToggle terrShadowComp;
    [SerializeField] public Slider dofComp;
    [SerializeField] public Text dofComp1;
    [SerializeField] public UIToggle nephoComp;
    [SerializeField] public UIToggle cloudComp;
    [SerializeField] public Slider wreckageLimit;
    [SerializeField] public Text wreckageAmount;
    [SerializeField] public UIToggle ditheringComp;
    /// <summary>
    /// Set on each open. When true, the clear-data button stays hidden even while the online
    /// feature is enabled.
    /// </summary>
    private bool isStandalone;
    /// <summary>
    /// realtimeSinceStartup at the moment a data wipe was confirmed. It is the start of the
    /// 300-second button cooldown.
    /// </summary>
    private float clickClearDataBtnTime;
    private bool clickClearDataBtnCoolDown;

    [Header("声音")]
    [SerializeField] public Slider audioVolumeComp;
    [SerializeField] public Text audioVolumeComp1;
    [SerializeField] public Slider soundVolumeComp;
    [SerializeField] public Text soundVolumeComp1;
    [SerializeField] public Slider combatVolumeComp;
    [SerializeField] public Text combatVolumeComp1;
    [SerializeField] public Slider ambientVolumeComp;
    [SerializeField] public Text ambientVolumeComp1;
    [SerializeField] public Slider musicVolumeComp;
    [SerializeField] public Text musicVolumeComp1;
    [SerializeField] public Slider dfAttackAlertvolumeComp;
    [SerializeField] public Text dfAttackAlertvolumeComp1;
    [SerializeField] public Slider mechaAlertVolumeComp;
    [SerializeField] public Text mechaAlertVolumeComp1;

    [Header("游戏")]
    [SerializeField] public RectTransform gameScrollContentRect;
    [SerializeField] public RectTransform gameScrollVbarRect;
    [SerializeField] public RectTransform gameScrollViewportRect;
    [SerializeField] public Slider autoSaveComp;
    [SerializeField] public Text autoSaveComp1;
    [SerializeField] public Slider cameraRotateXComp;
    [SerializeField] public Text cameraRotateXComp1;
    [SerializeField] public UIToggle cameraRotateXToggle;
    [SerializeField] public Slider cameraRotateYComp;
    [SerializeField] public Text cameraRotateYComp1;
    [SerializeField] public UIToggle cameraRotateYToggle;
    [SerializeField] public Slider cameraScaleComp;
    [SerializeField] public Text cameraScaleComp1;
    [SerializeField] public UIToggle cameraScaleToggle;
    [SerializeField] public UIButton[] buildingWarnButtons;
    [SerializeField] public UIToggle techQueueComp;
    [SerializeField] public UIToggle intelligentMoveComp;
    [SerializeField] public GameObject intelligentMoveText;
    [SerializeField] public UIComboBox buildingViewComp;
    [SerializeField] public Slider uiLayoutHeightComp;
    [SerializeField] public Text uiLayoutHeightComp1;
    [SerializeField] public Text uiHeightText;
    [SerializeField] public UIToggle demolishContainerQueryToggle;
    [SerializeField] public Slider multithreadingComp;
    [SerializeField] public Text multithreadingComp1;
    [SerializeField] public Text multithreadingComp2;
    [SerializeField] public UIToggle milkyWayActivationComp;
    [SerializeField] public UIComboBox dataUploadToMilkyWayComp;
    [SerializeField] public UIButton clearOwnDataFormMilkyWayComp;
    [SerializeField] public Text clearOwnDataFormMilkyWayComp1;
    [SerializeField] public GameObject clearOwnDataFormMilkyWayLoading;
    [SerializeField] public GameObject dataUploadToMilkyWayTextGo;
    [SerializeField] public GameObject clearAllAchievementDataGo;
    [SerializeField] public UIButton clearAllAchievementDataComp;

    [Header("按键")]
    [SerializeField] public UIKeyEntry entryPrefab;
    [SerializeField] public RectTransform keyScrollContentRect;
    [SerializeField] public RectTransform keyScrollVbarRect;
    [SerializeField] public RectTransform keyScrollViewportRect;
    /// <summary>
    /// Holds one entry per DSPGame.key.builtinKeys element, in the same order, created once and
    /// reused on every open.
    /// </summary>
    UIKeyEntry[] keyEntries;

    [Header("杂项")]
    [SerializeField] public UIComboBox languageComp;
    [SerializeField] public UIComboBox tipLevelComp;
    [SerializeField] public Text languageTip;
    [SerializeField] public UIToggle advisorTipsComp;
    [SerializeField] public UIToggle openCgComp;

    protected override void _OnCreate()
    {
        availableResolutions = new List<Resolution>();
        uiLayoutHeights = new int[] { 900, 1080, 1440, 2160 };
        // One slot larger than the table, so that the resolution-derived height can be inserted
        // without dropping any entry.
        uiLayoutHeights1 = new int[uiLayoutHeights.Length + 1];
        multithreadingCnts = new int[] { 0, 1, 2, 4, 6, 8, 12, 16, 24, 32, 64, 128 };
        wreckageLimits = new int[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 150, 200, 250, 300, 350, 400, 500, 600, 800, 1000 };
        keyEntries = new UIKeyEntry[DSPGame.key.builtinKeys.Length];
        // Entries are built only here, so a change in the built-in key count after creation is not
        // reflected.
        for (int i = 0; i < DSPGame.key.builtinKeys.Length; i++)
        {
            UIKeyEntry entry = CreateKeyEntry(i, DSPGame.key.builtinKeys[i]);
            keyEntries[i] = entry;
        }

        // Note: Language table is encoded in LC ID, so the code doesn't care about
        // what order the languages are in
        languageComp.Items.Clear();
        languageComp.ItemsData.Clear();
        int languageCount = Localization.LanguageCount;
        for (int i = 0; i < languageCount; i++)
        {
            languageComp.Items.Add(Localization.Languages[i].name);
            languageComp.ItemsData.Add(Localization.Languages[i].lcId);
        }

        // Fix pixel gap in scroll view
        gameScrollContentRect.anchoredPosition = new Vector2(Mathf.Round(gameScrollContentRect.anchoredPosition.x), Mathf.Round(gameScrollContentRect.anchoredPosition.y));
        // Narrows the viewport by 10 units only while the scrollbar is shown, so the content does
        // not run under it.
        gameScrollViewportRect.sizeDelta = gameScrollVbarRect.gameObject.activeSelf ? new Vector2(-10, 0) : Vector2.zero;
        // Sizes the content to 42 units per key entry plus 8. For example, 50 entries give a
        // height of 2108.
        keyScrollContentRect.sizeDelta = new Vector2(keyScrollContentRect.sizeDelta.x, 42 * keyEntries.Length + 8);
        keyScrollContentRect.anchoredPosition = new Vector2(Mathf.Round(keyScrollContentRect.anchoredPosition.x), Mathf.Round(keyScrollContentRect.anchoredPosition.y));
        keyScrollViewportRect.sizeDelta = keyScrollVbarRect.gameObject.activeSelf ? new Vector2(-10, 0) : Vector2.zero;

        clickClearDataBtnCoolDown = false;
        dataClearing = false;
    }

    protected override void _OnDestroy()
    {
        availableResolutions.Clear(); availableResolutions = null;
        for (int i = 0; i < uiLayoutHeights.Length; i++)
        {
            uiLayoutHeights[i] = 0;
        }
        uiLayoutHeights = null;
        uiLayoutHeights1 = null;
        // Only the array slots are cleared here; the instantiated entry objects are not destroyed.
        Array.Clear(keyEntries, 0, keyEntries.Length);
        keyEntries = null;
        clickClearDataBtnCoolDown = false;
        dataClearing = false;
    }

    protected override void _OnRegEvent()
    {
        cancelButton.onClick += OnCancelClick;
        applyButton.onClick += OnApplyClick;
        // Each tab button's data is set to its index, which arrives in OnTabButtonClick and
        // OnRevertButtonClick as the tab number.
        for (int i = 0; i < tabButtons.Length; i++)
        {
            tabButtons[i].data = i;
            tabButtons[i].onClick += OnTabButtonClick;
            revertButtons[i].data = i;
            revertButtons[i].onClick += OnRevertButtonClick;
        }
        // The data of these buttons is not set here. The click handler and the highlight loops
        // treat that data as a bit mask, so each button's data is expected to be one warning flag.
        for (int i = 0; i < buildingWarnButtons.Length; i++)
        {
            buildingWarnButtons[i].onClick += OnBuildingWarnButtonClick;
        }

        clearOwnDataFormMilkyWayComp.onClick += OnClearOwnDataFormMilkyWayBtnClick;
        clearAllAchievementDataComp.onClick += OnClearAchievementDataBtnClick;
    }

    protected override void _OnUnregEvent()
    {
        cancelButton.onClick -= OnCancelClick;
        applyButton.onClick -= OnApplyClick;
        for (int i = 0; i < tabButtons.Length; i++)
        {
            tabButtons[i].onClick -= OnTabButtonClick;
            revertButtons[i].onClick -= OnRevertButtonClick;
        }
        for (int i = 0; i < buildingWarnButtons.Length; i++)
        {
            buildingWarnButtons[i].onClick -= OnBuildingWarnButtonClick;
        }

        clearOwnDataFormMilkyWayComp.onClick -= OnClearOwnDataFormMilkyWayBtnClick;
        clearAllAchievementDataComp.onClick -= OnClearAchievementDataBtnClick;
    }

    protected override void _OnOpen()
    {
        // Must run before TempOptionToUI, which looks up tempOption.resolution in
        // availableResolutions to choose the combo box item.
        CollectResolutions();
        // Discard previous tempory options
        tempOption.SetDefault();
        tempOption = DSPGame.globalOption;
        // Gives tempOption a fresh 256-entry overrideKeys array filled from the global entries, in
        // place of the one that came with the assignment.
        int num = 256;
        tempOption.overrideKeys = new CombineKey[num];
        for (int i = 0; i < num; i++)
        {
            tempOption.overrideKeys[i] = DSPGame.globalOption.overrideKeys[i];
        }
        TempOptionToUI();
        // immediate = true restyles all tabs and snaps the slider to tab 0 instead of gliding it.
        SetTabIndex(0, true);

        for (int i = 0; i < keyEntries.Length; i++)
        {
            keyEntries[i].RefreshTranslate();
        }
        // True for a Steam account or a null account. Because TempOptionToUI has already run at
        // this point, the clear button's visibility uses the new value from the first
        // UIToTempOption frame onward.
        isStandalone = AccountData.me.platform == ESalePlatform.Steam || AccountData.me.isNull;
        clearOwnDataFormMilkyWayComp.tipTextFormatString = AccountData.me.userName;
        clearAllAchievementDataComp.gameObject.SetActive(true);
        // The tip always uses this fixed translation key; the value set on the previous line is
        // overwritten at once.
        string desc = "";
        desc = "清除成就数据描述Steam";
        clearAllAchievementDataComp.tips.tipText = desc;
        clearAllAchievementDataComp.UpdateTip();
    }

    protected override void _OnClose()
    {
        // Runs on every close, whether the window closed through Cancel, Escape or Apply.
        GameMain.Resume();
        // Resetting the working copy drops any edits that were not applied. The next line undoes
        // the live language preview that UIToTempOption applies each frame.
        tempOption = DSPGame.globalOption;
        Localization.CurrentLanguageLCID = DSPGame.globalOption.languageLCID;

        for (int i = 0; i < DSPGame.key.builtinKeys.Length; i++)
        {
            keyEntries[i].Reset();
        }
    }

    protected override void _OnUpdate()
    {
        // Pulls every control into tempOption each frame, so tempOption always matches what the
        // window shows.
        UIToTempOption();
        // With the same index, no tabs are restyled; only the slider glides another 20% of the way
        // to its target.
        SetTabIndex(tabIndex, false);
        if (VFInput.escape)
        {
            VFInput.UseEscape();
            // Escape is consumed and handled exactly like Cancel.
            OnCancelClick(0);
            return;
        }
    }

    void OnTabButtonClick(int idx)
    {
        // Passing immediate = false restyles the tabs now. The slider then starts gliding on the
        // following _OnUpdate frames.
        SetTabIndex(idx, false);
    }

    void OnRevertButtonClick(int idx)
    {
        // idx is the tab number. Only that section of tempOption is reset, and an index outside
        // 0..4 only refreshes the controls.
        switch (idx)
        {
            case 0:
                tempOption.SetDefaultGraphic();
                break;
            case 1:
                tempOption.SetDefaultAudio();
                break;
            case 2:
                tempOption.SetDefaultGameplay();
                break;
            case 3:
                tempOption.SetDefaultKeys();
                break;
            case 4:
                tempOption.SetDefaultMisc();
                break;
        }
        // Pushes the reset values into the controls, so the next UIToTempOption reads them back
        // instead of overwriting them with the old control state.
        TempOptionToUI();
    }
    void OnBuildingWarnButtonClick(int idx)
    {
        // Toggles the clicked flag. For example, with a mask of 5, a click with idx 4 clears the
        // bit and gives 1, while a click with idx 2 sets it and gives 7.
        if ((tempOption.buildingWarningMask & idx) > 0)
        {
            tempOption.buildingWarningMask &= ~idx;
        }
        else
        {
            tempOption.buildingWarningMask |= idx;
        }
        int tb = tempOption.buildingWarningMask;
        // Every button is re-highlighted from the whole mask, not just the one clicked, so the
        // highlights always match the stored bits.
        for (int i = 0; i < buildingWarnButtons.Length; i++)
        {
            buildingWarnButtons[i].highlighted = (tb & buildingWarnButtons[i].data) > 0;
        }

    }

    void SetTabIndex(int index, bool immediate)
    {
        // Tab styles change only when the selection changes or when a snap is requested. The
        // active tab gets full white and a replayed tween, and the others get 55% alpha with their
        // tween reset and hidden.
        if (tabIndex != index || immediate)
        {
            for (int i = 0; i < tabButtons.Length; i++)
            {
                if (i == index)
                {
                    tabTexts[i].color = Color.white;
                    tabTweeners[i].gameObject.SetActive(true);
                    tabTweeners[i].Play0To1();
                }
                else
                {
                    tabTexts[i].color = new Color(1, 1, 1, 0.55f);
                    tabTweeners[i].normalizedTime = 0;
                    tabTweeners[i].gameObject.SetActive(false);
                }
            }
        }
        if (immediate)
        {
            tabSlider.rectTransform.anchoredPosition = new Vector2(160 * index, tabSlider.rectTransform.anchoredPosition.y);
        }
        else if (tabIndex == index)
        {
            tabSlider.rectTransform.anchoredPosition = Vector2.Lerp(
                tabSlider.rectTransform.anchoredPosition,
                new Vector2(160 * index, tabSlider.rectTransform.anchoredPosition.y),
                0.2f);
        }
        tabIndex = index;
    }



    private void OnClearOwnDataFormMilkyWayBtnClick(int _data)
    {
        // Ignored while the 300-second cooldown runs or a wipe is still pending. Only the confirm
        // button gets a callback; the other is null.
        if (clickClearDataBtnCoolDown) return;
        if (this.dataClearing) return;

        UIMessageBox.Show(Localization.Translate("确认清除数据标题"),
        Localization.Translate("确认清除数据提示"),
        Localization.Translate("取消"), Localization.Translate("确定"), 1,
        null,
        OnSureToClearMilkyWayDataClick);
    }

    private void OnClearAchievementDataBtnClick(int obj)
    {
        string cannotUploadTip = "";
        cannotUploadTip = Localization.Translate("确认清除成就数据Steam");
        UIMessageBox.Show(Localization.Translate("确认清除数据标题"),
        cannotUploadTip,
        Localization.Translate("取消"), Localization.Translate("确定"), 1,
        null,
        OnSureToClearAchievementDataClick);
    }
    void OnSureToClearMilkyWayDataClick()
    {
        // Starts the cooldown that UIToTempOption counts down. dataClearing stays true, which
        // shows the loading indicator and blocks new requests, until ClearOwnDataFormMilkyWay
        // reports the outcome.
        clickClearDataBtnCoolDown = true;
        clickClearDataBtnTime = Time.realtimeSinceStartup;
        DSPGame.milkyWayLogic.AsyncDeleteAllUserData();
        this.dataClearing = true;
    }
    void OnSureToClearAchievementDataClick()
    {
        DSPGame.achievementSystem.ResetAllAchievement();
        // Only a loaded, non-demo game has its save marked with achievements disabled. In the
        // menu, only the achievement system is reset.
        if (GameMain.data != null && !DSPGame.IsMenuDemo)
        {
            GameMain.data.gameDesc.achievementEnable = false;
        }
    }
    bool dataClearing = false;
    /// <summary>
    /// Receives the outcome of the asynchronous wipe. It always clears the pending flag, and it
    /// unloads the local online data only on success.
    /// </summary>
    public void ClearOwnDataFormMilkyWay(bool isDeleted)
    {
        this.dataClearing = false;
        if (isDeleted)
        {
            UIMessageBox.Show(Localization.Translate("清除数据结果标题"),
            Localization.Translate("银河系清除数据成功提示"),
            Localization.Translate("确定"), 0);
            DSPGame.milkyWayLogic.UnloadData();
        }
        else
        {
            UIMessageBox.Show(Localization.Translate("清除数据结果标题"),
            Localization.Translate("银河系清除数据失败提示"),
            Localization.Translate("确定"), 0);
        }
    }

    public void OnCancelClick(int obj)
    {
        // No rollback is needed here because _OnClose itself discards tempOption.
        _Close();
    }

    public void OnApplyClick(int obj)
    {
        // Does nothing while the Apply button is disabled, so the window stays open and nothing is
        // committed.
        if (!applyButton.button.interactable) return;
        ApplyOptions();
        _Close();
    }

    /// <summary>
    /// Derives a UI height from a resolution's height the same way TempOptionToUI does, halving at
    /// most twice and flooring at 900.
    /// </summary>
    private int UiHeightOfResolution(int height)
    {
        // For example, a height of 4320 halves once to 2160 and stops. A height of 5000 halves
        // twice to 1250. A height of 720 is raised to 900.
        for (int i = 0; i < 2; i++)
        {
            if (height <= uiLayoutHeights[uiLayoutHeights.Length - 1]) break;
            height /= 2;
        }
        if (height < uiLayoutHeights[0]) height = uiLayoutHeights[0];
        return height;
    }

    private void ApplyOptions()
    {
        int recTempOptUiHeight = UiHeightOfResolution(DSPGame.globalOption.resolution.height);
        int recNewOptUiHeight = UiHeightOfResolution(tempOption.resolution.height);
        // The layout height is re-derived only when the new resolution changes the derived height
        // and the user left the layout height equal to the global value. An explicit choice made
        // in this window is kept.
        if (recTempOptUiHeight != recNewOptUiHeight && tempOption.uiLayoutHeight == DSPGame.globalOption.uiLayoutHeight)
        {
            int tbUiHeight = tempOption.resolution.height;
            // Unlike UiHeightOfResolution, this result is clamped to 900..1080. For example,
            // switching from 1080 to 2160 changes the derived height from 1080 to 2160, and the
            // layout height becomes 1080.
            for (int i = 0; i < 2; i++)
            {
                if (tbUiHeight <= uiLayoutHeights[uiLayoutHeights.Length - 1]) break;
                tbUiHeight /= 2;
            }
            if (tbUiHeight < 900) tbUiHeight = 900;
            else if (tbUiHeight > 1080) tbUiHeight = 1080;
            tempOption.uiLayoutHeight = tbUiHeight;
        }
        // The working copy becomes the global options, and Apply then acts on them. The steps
        // after it run only inside a loaded, non-demo game.
        DSPGame.globalOption = tempOption;
        DSPGame.globalOption.Apply();
        if (GameMain.data != null && !DSPGame.IsMenuDemo)
        {
            GameMain.data.warningSystem.OnWarningMaskChange();
            PlanetData planet = GameMain.data.localPlanet;
            if (planet != null && planet.factoryModel != null)
            {
                // Only the local planet's factory model gets the wreckage limit refresh.
                planet.factoryModel.SetWreckageLimit(WreckageContainer.maxFragment);
            }
        }
    }

    public const float CAMERA_MAX_SENSITIVE = 2.7f;

    private void CollectResolutions()
    {
        // Rebuilt on every open, so monitor changes made while the window was closed are picked
        // up.
        availableResolutions.Clear();
        foreach (Resolution r in Screen.resolutions)
        {
            availableResolutions.Add(r);
        }
        // Screen.resolutions can be empty, so the current resolution is used to keep at least one
        // item in the list and the combo box.
        if (availableResolutions.Count == 0)
        {
            Assert.CannotBeReached();
            availableResolutions.Add(Screen.currentResolution);
        }
        // Sorts from the largest resolution down: by height, then width, then refresh rate.
        availableResolutions.Sort(ResolutionCompare);

        resolutionComp.Items.Clear();
        foreach (Resolution r in availableResolutions)
        {
            // Items are added in the sorted order, so item i describes availableResolutions[i].
            resolutionComp.Items.Add(r.width + " x " + r.height + "   " + r.refreshRate + "Hz");
        }
    }

    private void TempOptionToUI()
    {
        // Graphic
        int resolutionIndex = availableResolutions.IndexOf(tempOption.resolution);
        if (resolutionIndex < 0) resolutionIndex = 0;
        resolutionComp.itemIndex = resolutionIndex;
        fullscreenComp.isOn = tempOption.fullscreen;
        vsyncComp.isOn = tempOption.vSync;
        // Any frame cap not listed maps to item 0, which UIToTempOption turns into 320. For
        // example, a stored cap of 90 becomes 320 on the next frame.
        if (tempOption.maxFps == 30) maxFpsComp.itemIndex = 1;
        else if (tempOption.maxFps == 45) maxFpsComp.itemIndex = 2;
        else if (tempOption.maxFps == 60) maxFpsComp.itemIndex = 3;
        else if (tempOption.maxFps == 75) maxFpsComp.itemIndex = 4;
        else if (tempOption.maxFps == 100) maxFpsComp.itemIndex = 5;
        else if (tempOption.maxFps == 120) maxFpsComp.itemIndex = 6;
        else if (tempOption.maxFps == 144) maxFpsComp.itemIndex = 7;
        else if (tempOption.maxFps == 240) maxFpsComp.itemIndex = 8;
        else maxFpsComp.itemIndex = 0;

        ssaoComp.isOn = tempOption.ssao;
        // Any MSAA value other than 2, 4 or 8 shows as item 0 and is read back as 0.
        if (tempOption.msaa == 2) msaaComp.itemIndex = 1;
        else if (tempOption.msaa == 4) msaaComp.itemIndex = 2;
        else if (tempOption.msaa == 8) msaaComp.itemIndex = 3;
        else msaaComp.itemIndex = 0;

        fxaaComp.isOn = tempOption.fxaa;
        terrShadowComp.isOn = tempOption.terrainShadow;
        // The slider stores twentieths. For example, 0.35 becomes slider 7, which UIToTempOption
        // reads back as 0.35, and the label shows "35%".
        dofComp.value = Mathf.Round(tempOption.dof * 20);
        if (tempOption.dof < 0.001f)
        {
            dofComp1.text = Localization.Translate("关");
        }
        else
        {
            dofComp1.text = tempOption.dof.ToString("0%");
        }

        // When the stored limit is not in the table, the slider and label are left unchanged, and
        // the next UIToTempOption snaps the limit to whichever entry the slider points at.
        bool foundInTable = false;
        int length = wreckageLimits.Length;
        int index = 0;
        int val = tempOption.wreckageLimit;
        for (index = 0; index < length; index++)
        {
            if (wreckageLimits[index] == val)
            {
                foundInTable = true;
                break;
            }
        }
        if (foundInTable)
        {
            wreckageLimit.value = index;
            wreckageAmount.text = wreckageLimits[index].ToString();
        }

        // Any positive level counts as on; UIToTempOption writes it back as 2.
        nephoComp.isOn = tempOption.nephogram > 0;
        cloudComp.isOn = tempOption.cloud > 0;
        ditheringComp.isOn = tempOption.dithering;

        // Audio
        audioVolumeComp.value = Mathf.Round(tempOption.audioVolume * 100);
        if (tempOption.audioVolume < 0.001f)
        {
            audioVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            audioVolumeComp1.text = tempOption.audioVolume.ToString("0%");
        }

        soundVolumeComp.value = Mathf.Round(tempOption.soundVolume * 100);
        if (tempOption.soundVolume < 0.001f)
        {
            soundVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            soundVolumeComp1.text = tempOption.soundVolume.ToString("0%");
        }

        combatVolumeComp.value = Mathf.Round(tempOption.combatVolume * 100);
        if (tempOption.combatVolume < 0.001f)
        {
            combatVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            combatVolumeComp1.text = tempOption.combatVolume.ToString("0%");
        }

        ambientVolumeComp.value = Mathf.Round(tempOption.ambientVolume * 100);
        if (tempOption.ambientVolume < 0.001f)
        {
            ambientVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            ambientVolumeComp1.text = tempOption.ambientVolume.ToString("0%");
        }

        musicVolumeComp.value = Mathf.Round(tempOption.musicVolume * 100);
        if (tempOption.musicVolume < 0.001f)
        {
            musicVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            musicVolumeComp1.text = tempOption.musicVolume.ToString("0%");
        }

        dfAttackAlertvolumeComp.value = Mathf.Round(tempOption.dfAttackAlertVolume * 100);
        if (tempOption.dfAttackAlertVolume < 0.001f)
        {
            dfAttackAlertvolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            dfAttackAlertvolumeComp1.text = tempOption.dfAttackAlertVolume.ToString("0%");
        }

        mechaAlertVolumeComp.value = Mathf.Round(tempOption.mechaAlertVolume * 100);
        // This volume uses a 0.01 threshold here and in UIToTempOption, so at slider 1 it still
        // shows "1%".
        if (tempOption.mechaAlertVolume < 0.01f)
        {
            mechaAlertVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            mechaAlertVolumeComp1.text = tempOption.mechaAlertVolume.ToString("0%");
        }

        // Gameplay
        int autoSaveMin = tempOption.autoSaveTime / 60;
        if (autoSaveMin > 1)
        {
            autoSaveComp.value = autoSaveMin;
            autoSaveComp1.text = autoSaveMin.ToString() + Localization.Translate("空格分钟");
        }
        else
        {
            autoSaveComp.value = 1;
            autoSaveComp1.text = Localization.Translate("关");
        }

        // The sign carries the invert toggle and the slider holds tenths of the magnitude. For
        // example, -1.3 turns the toggle on and gives slider 13 with the label "1.3".
        bool reversed = tempOption.camRotSensX < 0;
        cameraRotateXToggle.isOn = reversed;
        int temp = Mathf.RoundToInt((reversed ? -tempOption.camRotSensX : tempOption.camRotSensX) * 10);
        cameraRotateXComp.value = temp;
        cameraRotateXComp1.text = (temp * 0.1f).ToString("0.0");

        reversed = tempOption.camRotSensY < 0;
        cameraRotateYToggle.isOn = reversed;
        temp = Mathf.RoundToInt((reversed ? -tempOption.camRotSensY : tempOption.camRotSensY) * 10);
        cameraRotateYComp.value = temp;
        cameraRotateYComp1.text = (temp * 0.1f).ToString("0.0");

        reversed = tempOption.camZoomSens < 0;
        cameraScaleToggle.isOn = reversed;
        temp = Mathf.RoundToInt((reversed ? -tempOption.camZoomSens : tempOption.camZoomSens) * 10);
        cameraScaleComp.value = temp;
        cameraScaleComp1.text = (temp * 0.1f).ToString("0.0");

        int wb = tempOption.buildingWarningMask;
        for (int i = 0; i < buildingWarnButtons.Length; i++)
        {
            buildingWarnButtons[i].highlighted = (wb & buildingWarnButtons[i].data) > 0;
        }
        techQueueComp.isOn = tempOption.showTechQueue;
        intelligentMoveComp.isOn = tempOption.buildTargetAutoMove;
        // Only modes 0 and 1 update the combo box and swap the toggle with its text. Any other
        // mode leaves both as they were.
        if (tempOption.buildingViewMode == 0)
        {
            buildingViewComp.itemIndex = 0;
            intelligentMoveComp.gameObject.SetActive(true);
            intelligentMoveText.SetActive(false);
        }
        else if (tempOption.buildingViewMode == 1)
        {
            buildingViewComp.itemIndex = 1;
            intelligentMoveComp.gameObject.SetActive(false);
            intelligentMoveText.SetActive(true);
        }

        bool isTableUiHeight = false;
        int origUiHeight = tempOption.resolution.height;
        int tableLen = uiLayoutHeights.Length;
        int len = tableLen + 1;
        int sliders = tableLen;
        int idealUiHeight = tempOption.uiLayoutHeight;
        // Derives the native UI height the same way as UiHeightOfResolution, but also caps it at
        // the table's top value of 2160.
        for (int i = 0; i < 2; i++)
        {
            if (origUiHeight <= uiLayoutHeights[tableLen - 1]) break;
            origUiHeight /= 2;
        }
        if (origUiHeight > uiLayoutHeights[tableLen - 1]) origUiHeight = uiLayoutHeights[tableLen - 1];
        if (origUiHeight < uiLayoutHeights[0]) origUiHeight = uiLayoutHeights[0];
        // The height is at most 2160, the last table entry, so this loop always breaks by index 3
        // and never reads past the four-entry table.
        for (int i = 0; i < len; i++)
        {
            // Inserts the height in order. For example, 1200 stops at index 2 (1440), copies 900,
            // 1080 and 1440 to the front and 1440, 2160 behind them, then overwrites slot 2,
            // giving 900, 1080, 1200, 1440, 2160.
            if (origUiHeight < uiLayoutHeights[i])
            {
                Array.Copy(uiLayoutHeights, 0, uiLayoutHeights1, 0, i + 1);
                Array.Copy(uiLayoutHeights, i, uiLayoutHeights1, i + 1, tableLen - i);
                uiLayoutHeights1[i] = origUiHeight;
                break;
            }
            if (origUiHeight == uiLayoutHeights[i])
            {
                isTableUiHeight = true;
                sliders--;
                break;
            }
        }
        // A table height gives maxValue 3 (four steps). An inserted height gives maxValue 4 (five
        // steps). UIToTempOption tells the two tables apart by this value.
        uiLayoutHeightComp.maxValue = sliders;
        int[] arr = uiLayoutHeights;
        int arrayLen = tableLen;
        if (!isTableUiHeight)
        {
            arr = uiLayoutHeights1;
            arrayLen = len;
        }
        int tableIndex = 0;
        {
            // Picks the first entry that is at least the stored layout height. If the stored
            // height lies between entries and is below the native height, it steps back one. For
            // example, a stored 1000 with native 1200 selects 900, while with native 900 it
            // selects 1080.
            for (tableIndex = 0; tableIndex < arrayLen; tableIndex++)
            {
                if (idealUiHeight < arr[tableIndex])
                {
                    if (origUiHeight > idealUiHeight)
                    {
                        tableIndex--;
                        break;
                    }
                    break;
                }
                if (idealUiHeight == arr[tableIndex]) break;
            }
        }
        // Stepping back from index 0 gives -1, for example when the stored height is below 900 and
        // the native height is above it, so the index is clamped to the first entry.
        if (tableIndex < 0) tableIndex = 0;
        uiLayoutHeightComp.value = tableIndex;
        uiLayoutHeightComp1.text = arr[tableIndex].ToString();
        uiHeightText.text = string.Format(Localization.Translate("分辨率高度"), origUiHeight.ToString());
        demolishContainerQueryToggle.isOn = this.tempOption.showDemolishContainerQuery;

        // An unknown thread count leaves the slider and its label unchanged. The hint with the
        // default thread count appears only for 0.
        int origThreadCnt = tempOption.threadCount;
        bool foundInTableThreadcnt = false;
        int len2 = multithreadingCnts.Length;
        int index2 = 0;
        {
            index2 = 0;
            while (index2 < len2)
            {
                if (multithreadingCnts[index2] == origThreadCnt)
                {
                    foundInTableThreadcnt = true;
                    break;
                }
                index2++;
            }
            if (foundInTableThreadcnt)
            {
                multithreadingComp.value = index2;
                if (origThreadCnt == 0)
                {
                    multithreadingComp1.text = Localization.Translate("默认");
                }
                else if (origThreadCnt == 1)
                {
                    multithreadingComp1.text = Localization.Translate("单线程");
                }
                else
                {
                    multithreadingComp1.text = multithreadingCnts[index2].ToString();
                }
            }
        }
        multithreadingComp2.gameObject.SetActive(origThreadCnt == 0);
        multithreadingComp2.text = string.Format(Localization.Translate("当前线程数量"), MultithreadSystem.defaultThreadCnt);

        bool cloudEnabled = tempOption.milkyWayActivated;
        milkyWayActivationComp.isOn = cloudEnabled;
        // The enum value is used directly as the combo box index; UIToTempOption maps indices
        // outside 0..2 back to Normal.
        this.dataUploadToMilkyWayComp.itemIndex = (int)this.tempOption.dataUploadToMilkyWay;
        if (cloudEnabled)
        {
            this.dataUploadToMilkyWayComp.gameObject.SetActive(true);
            // The clear-data button also needs a non-standalone account; the text object replaces
            // the upload combo box while the feature is off.
            this.clearOwnDataFormMilkyWayComp.gameObject.SetActive(!this.isStandalone);
            dataUploadToMilkyWayTextGo.SetActive(false);
        }
        else
        {
            this.dataUploadToMilkyWayComp.gameObject.SetActive(false);
            this.clearOwnDataFormMilkyWayComp.gameObject.SetActive(false);
            dataUploadToMilkyWayTextGo.SetActive(true);
        }



        // A language code that is not in the list falls back to item 0.
        int index3 = 0;
        for (int i = 0; i < Localization.LanguageCount; i++)
        {
            if (Localization.Languages[i].lcId == tempOption.languageLCID)
            {
                index3 = i;
                break;
            }
        }
        languageComp.itemIndex = index3;

        if (tempOption.tipLevel >= 0 && tempOption.tipLevel <= 2)
            tipLevelComp.itemIndex = tempOption.tipLevel;
        else tipLevelComp.itemIndex = 0;
        advisorTipsComp.isOn = tempOption.advisorTips;
        openCgComp.isOn = tempOption.openCg;

        // Switches the live language to the stored one; _OnClose restores the global language.
        Localization.CurrentLanguageLCID = tempOption.languageLCID;
    }

    private void UIToTempOption()
    {
        // An index outside the list stores the current screen resolution instead.
        if (resolutionComp.itemIndex >= 0 && resolutionComp.itemIndex < availableResolutions.Count)
        {
            tempOption.resolution = availableResolutions[resolutionComp.itemIndex];
        }
        else tempOption.resolution = Screen.currentResolution;
        tempOption.fullscreen = fullscreenComp.isOn;
        tempOption.vSync = vsyncComp.isOn;
        // Inverse of the mapping in TempOptionToUI, with item 0 standing for 320.
        if (maxFpsComp.itemIndex == 1) tempOption.maxFps = 30;
        else if (maxFpsComp.itemIndex == 2) tempOption.maxFps = 45;
        else if (maxFpsComp.itemIndex == 3) tempOption.maxFps = 60;
        else if (maxFpsComp.itemIndex == 4) tempOption.maxFps = 75;
        else if (maxFpsComp.itemIndex == 5) tempOption.maxFps = 100;
        else if (maxFpsComp.itemIndex == 6) tempOption.maxFps = 120;
        else if (maxFpsComp.itemIndex == 7) tempOption.maxFps = 144;
        else if (maxFpsComp.itemIndex == 8) tempOption.maxFps = 240;
        else tempOption.maxFps = 320;

        tempOption.ssao = ssaoComp.isOn;
        if (msaaComp.itemIndex == 1) tempOption.msaa = 2;
        else if (msaaComp.itemIndex == 2) tempOption.msaa = 4;
        else if (msaaComp.itemIndex == 3) tempOption.msaa = 8;
        else tempOption.msaa = 0;
        tempOption.fxaa = fxaaComp.isOn;
        tempOption.terrainShadow = terrShadowComp.isOn;
        tempOption.dof = dofComp.value / 20;
        if (tempOption.dof < 0.001f)
        {
            dofComp1.text = Localization.Translate("关");
        }
        else
        {
            dofComp1.text = tempOption.dof.ToString("0%");
        }

        // The slider value is rounded to an index into wreckageLimits, so a slider maximum above
        // 20 would index past the table.
        tempOption.wreckageLimit = wreckageLimits[Mathf.RoundToInt(wreckageLimit.value)];
        var rl = tempOption.wreckageLimit;
        wreckageAmount.text = rl.ToString();


        tempOption.nephogram = nephoComp.isOn ? 2 : 0;
        tempOption.cloud = cloudComp.isOn ? 2 : 0;
        tempOption.dithering = ditheringComp.isOn;

        // Audio
        tempOption.audioVolume = audioVolumeComp.value / 100;
        if (tempOption.audioVolume < 0.001f)
        {
            audioVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            audioVolumeComp1.text = tempOption.audioVolume.ToString("0%");
        }

        tempOption.soundVolume = soundVolumeComp.value / 100;
        if (tempOption.soundVolume < 0.001f)
        {
            soundVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            soundVolumeComp1.text = tempOption.soundVolume.ToString("0%");
        }

        tempOption.combatVolume = combatVolumeComp.value / 100;
        if (tempOption.combatVolume < 0.001f)
        {
            combatVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            combatVolumeComp1.text = tempOption.combatVolume.ToString("0%");
        }

        tempOption.ambientVolume = ambientVolumeComp.value / 100;
        if (tempOption.ambientVolume < 0.001f)
        {
            ambientVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            ambientVolumeComp1.text = tempOption.ambientVolume.ToString("0%");
        }

        tempOption.musicVolume = musicVolumeComp.value / 100;
        if (tempOption.musicVolume < 0.001f)
        {
            musicVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            musicVolumeComp1.text = tempOption.musicVolume.ToString("0%");
        }

        tempOption.dfAttackAlertVolume = dfAttackAlertvolumeComp.value / 100;
        if (tempOption.dfAttackAlertVolume < 0.001f)
        {
            dfAttackAlertvolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            dfAttackAlertvolumeComp1.text = tempOption.dfAttackAlertVolume.ToString("0%");
        }

        tempOption.mechaAlertVolume = mechaAlertVolumeComp.value / 100;
        if (tempOption.mechaAlertVolume < 0.01f)
        {
            mechaAlertVolumeComp1.text = Localization.Translate("关");
        }
        else
        {
            mechaAlertVolumeComp1.text = tempOption.mechaAlertVolume.ToString("0%");
        }

        // Gameplay
        if (autoSaveComp.value > 1.9f)
        {
            tempOption.autoSaveTime = Mathf.RoundToInt(autoSaveComp.value * 60);
            autoSaveComp1.text = (tempOption.autoSaveTime / 60).ToString() + Localization.Translate("空格分钟");
        }
        else
        {
            tempOption.autoSaveTime = 0;
            autoSaveComp1.text = Localization.Translate("关");
        }
        // Rounds to tenths, and the invert toggle sets the sign. For example, slider 13 with the
        // toggle on stores -1.3.
        float sens = Mathf.Round(cameraRotateXComp.value) * 0.1f;
        cameraRotateXComp1.text = sens.ToString("0.0");
        tempOption.camRotSensX = cameraRotateXToggle.isOn ? -sens : sens;
        sens = Mathf.Round(cameraRotateYComp.value) * 0.1f;
        cameraRotateYComp1.text = sens.ToString("0.0");
        tempOption.camRotSensY = cameraRotateYToggle.isOn ? -sens : sens;
        sens = Mathf.Round(cameraScaleComp.value) * 0.1f;
        cameraScaleComp1.text = sens.ToString("0.0");
        tempOption.camZoomSens = cameraScaleToggle.isOn ? -sens : sens;
        tempOption.showTechQueue = techQueueComp.isOn;
        tempOption.buildTargetAutoMove = intelligentMoveComp.isOn;
        tempOption.buildingViewMode = buildingViewComp.itemIndex;
        // A negative combo box index, such as no selection, is stored as mode 0.
        if (tempOption.buildingViewMode < 0) tempOption.buildingViewMode = 0;
        intelligentMoveComp.gameObject.SetActive(tempOption.buildingViewMode == 0);
        intelligentMoveText.SetActive(tempOption.buildingViewMode == 1);

        int len = uiLayoutHeights.Length;
        // maxValue equal to the table length (4) means TempOptionToUI built the inserted table.
        // That table stays as the last TempOptionToUI call left it, on open or revert, even after
        // the resolution combo box changes.
        bool isTableUiHeight = Mathf.RoundToInt(uiLayoutHeightComp.maxValue) == len ? false : true;
        int idx = Mathf.RoundToInt(uiLayoutHeightComp.value);
        if (isTableUiHeight) tempOption.uiLayoutHeight = uiLayoutHeights[idx];
        else tempOption.uiLayoutHeight = uiLayoutHeights1[idx];
        uiLayoutHeightComp1.text = tempOption.uiLayoutHeight.ToString();
        uiHeightText.text = string.Format(Localization.Translate("分辨率高度"), tempOption.resolution.height.ToString());
        tempOption.showDemolishContainerQuery = demolishContainerQueryToggle.isOn;

        tempOption.threadCount = multithreadingCnts[Mathf.RoundToInt(multithreadingComp.value)];
        int n = tempOption.threadCount;
        if (n == 0)
        {
            multithreadingComp1.text = Localization.Translate("默认");
        }
        else if (n == 1)
        {
            multithreadingComp1.text = Localization.Translate("单线程");
        }
        else
        {
            multithreadingComp1.text = n.ToString();
        }
        multithreadingComp2.gameObject.SetActive(n == 0);
        multithreadingComp2.text = string.Format(Localization.Translate("当前线程数量"), MultithreadSystem.defaultThreadCnt);

        bool cloudActived = milkyWayActivationComp.isOn;
        tempOption.milkyWayActivated = cloudActived;
        tempOption.dataUploadToMilkyWay = (EUploadDataToMilkyWay)this.dataUploadToMilkyWayComp.itemIndex;
        // Indices outside 0..2 fall back to Normal, so only the three enum positions are ever
        // stored.
        if ((int)tempOption.dataUploadToMilkyWay < 0 || (int)tempOption.dataUploadToMilkyWay >= 3)
        {
            tempOption.dataUploadToMilkyWay = EUploadDataToMilkyWay.Normal;
        }
        if (cloudActived)
        {
            this.dataUploadToMilkyWayComp.gameObject.SetActive(true);
            this.clearOwnDataFormMilkyWayComp.gameObject.SetActive(!this.isStandalone);
            dataUploadToMilkyWayTextGo.SetActive(false);
        }
        else
        {
            this.dataUploadToMilkyWayComp.gameObject.SetActive(false);
            this.clearOwnDataFormMilkyWayComp.gameObject.SetActive(false);
            dataUploadToMilkyWayTextGo.SetActive(true);
        }

        if (clickClearDataBtnCoolDown)
        {
            clearOwnDataFormMilkyWayComp.highlighted = true;
            // Counts down from 300 seconds. For example, after 61.2 seconds the ceiling is 62,
            // which leaves 238 and shows "3:58". At zero the flag is cleared, and from the next
            // frame the else branch restores the normal label.
            int timeRemaining = 5 * 60 - Mathf.CeilToInt(Time.realtimeSinceStartup - clickClearDataBtnTime);
            if (timeRemaining <= 0)
            {
                clickClearDataBtnCoolDown = false;
                clearOwnDataFormMilkyWayComp.highlighted = false;
                clearOwnDataFormMilkyWayComp1.text = Localization.Translate("清除数据");
            }
            int min = timeRemaining / 60;
            int sec = timeRemaining % 60;
            clearOwnDataFormMilkyWayComp1.text = min.ToString() + ":" + sec.ToString();
        }
        else
        {
            clearOwnDataFormMilkyWayComp.highlighted = false;
            clearOwnDataFormMilkyWayComp1.text = Localization.Translate("清除数据");
        }
        clearOwnDataFormMilkyWayLoading.SetActive(dataClearing);

        // The uint cast turns a negative index into a large value, so one comparison rejects both
        // ends. Index 0 or no match falls through to LCID 1033.
        if ((uint)languageComp.itemIndex < Localization.LanguageCount)
            tempOption.languageLCID = Localization.Languages[languageComp.itemIndex].lcId;
        else tempOption.languageLCID = 0;
        if (tempOption.languageLCID == 0)
            tempOption.languageLCID = 1033;
        // Applied every frame, so picking a language previews it at once; _OnClose undoes it if
        // the change is not applied.
        Localization.CurrentLanguageLCID = tempOption.languageLCID;

        // Clamped to 0..2, matching the range that TempOptionToUI accepts.
        tempOption.tipLevel = tipLevelComp.itemIndex;
        if (tempOption.tipLevel < 0) tempOption.tipLevel = 0;
        else if (tempOption.tipLevel > 2) tempOption.tipLevel = 2;
        tempOption.advisorTips = advisorTipsComp.isOn;
        tempOption.openCg = openCgComp.isOn;

    }

    public UIKeyEntry CreateKeyEntry(int index, BuiltinKey builtinKey)
    {
        // Each clone is placed under the prefab's own parent, so entries stack in the same list as
        // the prefab. SetEntry receives the key's index, the key and this window.
        UIKeyEntry entry = Instantiate(entryPrefab, entryPrefab.transform.parent);
        entry.SetEntry(index, builtinKey, this);
        entry.gameObject.SetActive(true);
        return entry;
    }

    public GameOption GetTempOption()
    {
        return this.tempOption;
    }

    public void SetTempOption(GameOption _tempOption)
    {
        // Replaces the working copy. The next UIToTempOption frame overwrites every field the
        // controls own with the control values, unless TempOptionToUI runs first; fields without a
        // control, such as overrideKeys, keep the new values.
        this.tempOption = _tempOption;
    }

    private static int ResolutionCompare(Resolution lhs, Resolution rhs)
    {
        // Weights the height difference by 10^8 and the width difference by 10^4, so a
        // lower-priority key decides only when the higher ones tie, as long as width and refresh
        // differences stay below 10000. long keeps the weighted sum from overflowing. Using rhs
        // minus lhs gives descending order: 1920x1080 against 2560x1440 yields +1, so the larger
        // resolution sorts first.
        long diff = ((long)rhs.height - lhs.height) * 100000000L +
            ((long)rhs.width - lhs.width) * 10000L +
            ((long)rhs.refreshRate - lhs.refreshRate);
        if (diff > 0) return 1;
        if (diff < 0) return -1;
        return 0;
    }
}
