/*
 * Runs the title-screen menu. Nine buttons start a new game, continue, run the demo, load, open
 * the galaxy, options, credits, exit, or toggle the update log. A locked flag blocks clicks once a
 * game start, demo or exit has been requested, and it is cleared on each open. Button Y positions
 * are read once at create time and re-applied every update, and the other six buttons shift when
 * the galaxy button is hidden. The update log is rebuilt on demand from the global version list
 * and the serialized UpdateLog entries, reusing pooled Text and RawImage copies. UpdateDemoScene
 * drives a black fade overlay and planet switches from the game tick while the demo index is -3.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMainMenu : ManualBehaviour
{
    #region 字段

    [SerializeField] public UIMainMenuButton newGameButton;
    [SerializeField] public UIMainMenuButton continueButton;
    [SerializeField] public UIMainMenuButton demoButton;
    [SerializeField] public UIMainMenuButton loadGameButton;
    [SerializeField] public UIMainMenuButton galaxyButton;
    [SerializeField] public UIMainMenuButton optionsButton;
    [SerializeField] public UIMainMenuButton creditsButton;
    [SerializeField] public UIMainMenuButton exitButton;
    [SerializeField] public UIMainMenuButton updatelogButton;
    [SerializeField] public RectTransform newGameBtnRt;
    [SerializeField] public RectTransform continueBtnRt;
    [SerializeField] public RectTransform loadGameBtnRt;
    [SerializeField] public RectTransform optionsBtnRt;
    [SerializeField] public RectTransform creditsBtnRt;
    [SerializeField] public RectTransform exitBtnRt;
    [SerializeField] public GameObject updatelogGroup;
    [SerializeField] public RectTransform updatelogContent;
    [SerializeField] public Text updatelogText;
    [SerializeField] public RawImage updatelogPic;
    [SerializeField] public Image scenesCutBlackImage;//教程序幕场景切换黑幕
    /// <summary>
    /// Holds one Text copy per version index, created from updatelogText when first needed and
    /// reused on later rebuilds.
    /// </summary>
    private Text[] updatelogTexts;
    /// <summary>
    /// Picture copies are indexed in the order pictures are met during a rebuild. The list only
    /// grows.
    /// </summary>
    private List<RawImage> updatelogPics;
    [SerializeField] public UpdateLog[] updateLogs;

    /// <summary>
    /// These original Y positions are captured in _OnCreate. _OnUpdate places the buttons relative
    /// to them every frame, so the layout never accumulates offsets.
    /// </summary>
    private float newGameRtPosY;
    private float continueRtPosY;
    private float loadGameRtPosY;
    private float optionsRtPosY;
    private float creditsRtPosY;
    private float exitRtPosY;
    /// <summary>
    /// Half the vertical gap between New Game and Continue: with Y values -100 and -160 it is 30.
    /// </summary>
    private float btnRtsPosYDiff;
    private bool locked;
    /// <summary>
    /// Alpha of the demo black overlay. It is set as high as 4 while the screen is held black, then
    /// decays.
    /// </summary>
    private float scene_cut_alpha;

    #endregion

    #region 方法

    protected override void _OnCreate()
    {
        //初始化数据
        newGameRtPosY = newGameBtnRt.anchoredPosition.y;
        continueRtPosY = continueBtnRt.anchoredPosition.y;
        loadGameRtPosY = loadGameBtnRt.anchoredPosition.y;
        optionsRtPosY = optionsBtnRt.anchoredPosition.y;
        creditsRtPosY = creditsBtnRt.anchoredPosition.y;
        exitRtPosY = exitBtnRt.anchoredPosition.y;
        // The difference is halved because the hidden-galaxy layout moves each half of the buttons
        // by this amount.
        btnRtsPosYDiff = (newGameRtPosY - continueRtPosY) * 0.5f;

    }

    protected override void _OnDestroy()
    {
        // All captured positions are reset to zero on destroy.
        newGameRtPosY = 0;
        continueRtPosY = 0;
        loadGameRtPosY = 0;
        optionsRtPosY = 0;
        creditsRtPosY = 0;
        exitRtPosY = 0;
        btnRtsPosYDiff = 0;

    }

    protected override void _OnRegEvent()
    {
        // Listeners go on each wrapper's inner Button. _OnUnregEvent clears all listeners on those
        // Buttons.
        newGameButton.button.onClick.AddListener(OnNewGameButtonClick);
        continueButton.button.onClick.AddListener(OnContinueButtonClick);
        demoButton.button.onClick.AddListener(OnDemoButtonClick);
        loadGameButton.button.onClick.AddListener(OnLoadGameButtonClick);
        galaxyButton.button.onClick.AddListener(OnGalaxyButtonClick);
        optionsButton.button.onClick.AddListener(OnOptionsButtonClick);
        creditsButton.button.onClick.AddListener(OnCreditsButtonClick);
        exitButton.button.onClick.AddListener(OnExitButtonClick);
        updatelogButton.button.onClick.AddListener(OnUpdateLogButtonClick);

    }

    protected override void _OnUnregEvent()
    {
        newGameButton.button.onClick.RemoveAllListeners();
        continueButton.button.onClick.RemoveAllListeners();
        demoButton.button.onClick.RemoveAllListeners();
        loadGameButton.button.onClick.RemoveAllListeners();
        galaxyButton.button.onClick.RemoveAllListeners();
        optionsButton.button.onClick.RemoveAllListeners();
        creditsButton.button.onClick.RemoveAllListeners();
        exitButton.button.onClick.RemoveAllListeners();
        updatelogButton.button.onClick.RemoveAllListeners();

    }

    protected override void _OnOpen()
    {
        locked = false;
        // Continue is enabled if either the first autosave or the last-exit save exists.
        this.continueButton.button.interactable = (GameSave.SaveExist(GameSave.AutoSave0) || GameSave.SaveExist(GameSave.LastExit));
        if (this.continueButton.button.interactable)
        {
            // The warning appears only when continue is enabled and the last-exit save is not the
            // latest valid one. It is cleared in every other case.
            if (!GameSave.IsLastExitLatestAndValid())
            {
                this.continueButton.warningText.text = Localization.Translate("上次退出存档不为最新提示");
                return;
            }
            this.continueButton.warningText.text = "";
            return;
        }
        else
        {
            this.continueButton.warningText.text = "";
        }
    }

    protected override void _OnClose()
    {
        // Clears the fixed update rate that UpdateDemoScene sets to 40.
        FPSController.SetFixUPS(0.0);

	}

    private void OnNewGameButtonClick()
    {
        if (locked)
        {
            return;
        }
        // Galaxy selection opens before this menu closes. The lock stays set until the next
        // _OnOpen.
        UIRoot.instance.galaxySelect._Open();
        _Close();
        locked = true;
    }

    private void OnContinueButtonClick()
    {
        if (locked)
        {
            return;
        }
        // The last-exit save takes priority. AutoSave0 is tried only when no last-exit file
        // exists, so a last-exit file whose GameDesc loads as null starts nothing and leaves the
        // menu unlocked.
        if (GameSave.SaveExist(GameSave.LastExit))
        {
            GameDesc gameDesc = GameSave.LoadGameDesc(GameSave.LastExit);
            if (gameDesc != null)
            {
                DSPGame.StartGame(GameSave.LastExit);
                // Sandbox tools follow the mode stored in the loaded save's GameDesc.
                DSPGame.WillEnableSandboxTools = gameDesc.isSandboxMode;
                locked = true;
                DSPGame.RecordPlayVersion();
                return;
            }
        }
        else if (GameSave.SaveExist(GameSave.AutoSave0))
        {
            GameDesc gameDesc2 = GameSave.LoadGameDesc(GameSave.AutoSave0);
            if (gameDesc2 != null)
            {
                DSPGame.StartGame(GameSave.AutoSave0);
                DSPGame.WillEnableSandboxTools = gameDesc2.isSandboxMode;
                locked = true;
                DSPGame.RecordPlayVersion();
            }
        }
    }

    private void OnDemoButtonClick()
    {
        if (locked)
        {
            return;
        }
        // Starts demo 1 and locks the menu.
        DSPGame.StartDemoGame(1);
        locked = true;
    }

    private void OnLoadGameButtonClick()
    {
        if (locked)
        {
            return;
        }
        UIRoot.instance.OpenLoadGameWindow();
    }

    private void OnGalaxyButtonClick()
    {
        if (locked)
        {
            return;
        }
        DSPGame.PauseGameToMilkyWay();
    }

    private void OnOptionsButtonClick()
    {
        if (locked)
        {
            return;
        }
        UIRoot.instance.OpenOptionWindow();
    }

    private void OnCreditsButtonClick()
    {
        if (locked)
        {
            return;
        }
        UIRoot.instance.OpenCreditsScreen();
    }

    private void OnExitButtonClick()
    {
        if (locked)
        {
            return;
        }
        DSPGame.ExitProgram();
        locked = true;
    }

    //按钮按下后的响应
    private void OnUpdateLogButtonClick()
    {
        if (locked)
        {
            return;
        }
        // The log text is rebuilt on every click, including the click that hides the panel.
        UpdateLogText();
        updatelogGroup.SetActive(!updatelogGroup.activeSelf);
    }

    //刷新日志文本
    private void UpdateLogText()
    {
        // updatelogTexts is sized from the version count only on the first call, and is indexed by
        // version index afterwards.
        int versionCount = GlobalObject.versionList.Count;
        if (updatelogTexts == null)
        {
            updatelogTexts = new Text[versionCount];
        }
        if (updatelogPics == null)
        {
            updatelogPics = new List<RawImage>();
        }
        //隐藏全部日志文本
        foreach (Text text in updatelogTexts)
        {
            if (text != null)
            {
                text.gameObject.SetActive(value: false);
            }
        }
        //隐藏全部日志图片
        foreach (RawImage pic in updatelogPics)
        {
            if (pic != null)
            {
                pic.gameObject.SetActive(value: false);
            }
        }

        // posY is the running downward offset in pixels for the next version block, starting 16
        // from the top.
        int posY = 16;
        float textPosX = updatelogText.rectTransform.anchoredPosition.x;
        float textWidth = updatelogText.rectTransform.sizeDelta.x;
        int picIndex = 0;
        // Non-breaking spaces stop line wrapping from splitting the bullet prefix.
        string startString = "      -  ".Replace(" ", "\u00A0");
        // Walks from the newest version down to index 1. Index 0 only serves as prevBuild for
        // index 1 and gets no block of its own.
        for (int i = GlobalObject.versionList.Count - 1; i > 0; i--)
        {
            // Pictures start level with the top of their version block and stack downward on their
            // own, separate from the text.
            int picPosY = posY;
            int prevBuild = GlobalObject.versionList[i - 1].Build;
            int curBuild = GlobalObject.versionList[i].Build;
            bool hasPicture = false;
            string versionText = "";
            // Builds 12256 and 19999 get no bracketed version header. Build 12256 also drops the
            // Features heading below.
            if (GlobalObject.versionList[i].Build != 12256 && GlobalObject.versionList[i].Build != 19999)
            {
                versionText = versionText + "<b><color=\"#ffee00\">[Version " + GlobalObject.versionList[i].ToFullString() + "]</color></b>\r\n";
            }
            // Visits each category from Features to Misc in enum order, gathering entries from
            // every UpdateLog.
            for (UpdateLogType updateLogType = UpdateLogType.Features; updateLogType <= UpdateLogType.Misc; updateLogType++)
            {
                string typeText = "";
                if (GlobalObject.versionList[i].Build != 12256 || updateLogType != UpdateLogType.Features)
                {
                    typeText = typeText + "   <b><color=\"#ffee00\">" + updateLogType.ToString() + ":</color></b>\r\n";
                }
                int logCount = 0;
                for (int j = 0; j < updateLogs.Length; j++)
                {
                    UpdateLog updateLog = updateLogs[j];
                    for (int k = 0; k < updateLog.logs.Length; k++)
                    {
                        // An entry belongs to version i when prevBuild < build <= curBuild. With
                        // prevBuild 100 and curBuild 120, builds 101 to 120 count.
                        if (updateLog.logs[k].type == updateLogType && updateLog.logs[k].build > prevBuild && updateLog.logs[k].build <= curBuild)
                        {
                            logCount++;
                            typeText += startString;
                            // A Chinese locale always uses log. Other locales use logEn and fall
                            // back to log when logEn is empty.
                            if (Localization.isZHCN)
                            {
                                typeText += updateLog.logs[k].log;
                            }
                            else if (string.IsNullOrEmpty(updateLog.logs[k].logEn))
                            {
                                typeText += updateLog.logs[k].log;
                            }
                            else
                            {
                                typeText += updateLog.logs[k].logEn;
                            }
                            typeText += "\r\n";
                            if (updateLog.logs[k].picture != null)
                            {
                                hasPicture = true;
                                // The pool grows by one copy when the current picture index has
                                // none yet.
                                if (updatelogPics.Count <= picIndex)
                                {
                                    updatelogPics.Add(Instantiate(updatelogPic, updatelogPic.transform.parent));
                                }
                                float picWidth = updateLog.logs[k].picture.width;
                                float picHeight = updateLog.logs[k].picture.height;
                                // Pictures wider than 400 shrink to width 400 keeping their
                                // aspect: 800×450 gives a scale of 2, so 400×225, with the height
                                // then rounded.
                                if (picWidth > 400f)
                                {
                                    float scale = picWidth / 400f;
                                    picWidth /= scale;
                                    picHeight /= scale;
                                    picHeight = Mathf.Round(picHeight);
                                }
                                RawImage rawImage = updatelogPics[picIndex];
                                rawImage.texture = updateLog.logs[k].picture;
                                rawImage.rectTransform.sizeDelta = new Vector2(picWidth, picHeight);
                                // Each picture sits at x -20 and picPosY down. The next one goes
                                // 10 pixels below this picture's height.
                                rawImage.rectTransform.anchoredPosition = new Vector2(-20f, -picPosY);
                                picPosY += Mathf.RoundToInt(picHeight + 10f);
                                rawImage.gameObject.SetActive(value: true);
                                picIndex++;
                            }
                        }
                    }
                }
                // A category, heading included, is kept only if at least one entry matched.
                if (logCount > 0)
                {
                    versionText += typeText;
                }
            }
            versionText += "\r\n";

            if (GlobalObject.versionList[i].Build == 12256)
            {
                // These two builds pull their block up by 55 pixels before it is placed.
                posY -= 55;
            }
            if (GlobalObject.versionList[i].Build == 19999)
            {
                posY -= 55;
            }
            if (updatelogTexts[i] == null)
            {
                updatelogTexts[i] = Instantiate(updatelogText, updatelogText.transform.parent);
            }
            updatelogTexts[i].gameObject.SetActive(value: true);
            updatelogTexts[i].text = versionText;
            // The height is the text's preferred height plus 2, truncated to an int. It also
            // becomes the step down to the next block.
            int textHeight = (int)updatelogTexts[i].preferredHeight + 2;
            updatelogTexts[i].rectTransform.anchoredPosition = new Vector2(textPosX, -posY);
            updatelogTexts[i].rectTransform.sizeDelta = new Vector2(textWidth, textHeight);
            // When the block has a picture, the text's right edge moves in by 420, which is the
            // 400 picture-width cap plus the 20 offset.
            if (hasPicture)
            {
                Vector2 offsetMax = updatelogTexts[i].rectTransform.offsetMax;
                updatelogTexts[i].rectTransform.offsetMax = new Vector2(offsetMax.x - 420f, offsetMax.y);
            }
            // posY advances by the text height only; pictures add nothing to it.
            posY += textHeight;
        }
        // The scroll content height is the final posY plus 21.
        updatelogContent.sizeDelta = new Vector2(updatelogContent.sizeDelta.x, (float)(posY + 21));
        // A full garbage collection is forced after every rebuild.
        GC.Collect();
    }

    //正在播放教程序幕场景时执行的操作
    public void UpdateDemoScene()
    {
        // The scene runs only while LoadDemoIndex is -3. Otherwise the overlay is reset to
        // transparent and hidden.
        if(DSPGame.LoadDemoIndex == -3)
        {
            GameData data = GameMain.data;
            // Fixes the rate at 40 updates per second while the scene plays. _OnClose sets it back
            // to 0.
            FPSController.SetFixUPS(40.0);
            long tick = GameMain.onceGameTick;

            //加载3级星球
            if (tick >= 4960 && tick < 5000)
            {
                // From tick 4960 to 4999 the alpha rises 0.025 per tick, from 0.025 to 1.0, fading
                // to black.
                scene_cut_alpha = (float)(tick - 4959) * 0.025f;
            }
            if (tick >= 5000 && tick <= 5030 && data.mainPlayer.planetId == 0)
            {
                // Between ticks 5000 and 5030, if planetId is 0, the player arrives at planets[0]
                // and the overlay is forced to 4.
                scene_cut_alpha = 4f;
                data.ArrivePlanet(data.localStar.planets[0]);
            }
            if (tick >= 10000 && tick <= 10030 && data.mainPlayer.planetId != 0)
            {
                // Between ticks 10000 and 10030 the player leaves the planet if on one, with the
                // overlay at 4.
                scene_cut_alpha = 4f;
                data.LeavePlanet();
            }
            // Runs after the arrival check in the same call. Alpha is held at 4 until that
            // planet's factory loads, then multiplied by 0.8 per call. 4×0.8^6 ≈ 1.05 is still at
            // least 1, 4×0.8^7 ≈ 0.84, and the overlay drops under the 0.001 hide threshold after
            // 38 calls.
            if (tick >= 5000 && tick < 9960)
            {
                if (!data.localStar.planets[0].factoryLoaded)
                {
                    scene_cut_alpha = 4f;
                }
                else
                {
                    scene_cut_alpha *= 0.8f;
                }
            }
            if (tick >= 9960 && tick < 10000)
            {
                // A second fade to black runs from tick 9960 to 9999, before leaving.
                scene_cut_alpha = (float)(tick - 9959) * 0.025f;
            }
            if (tick > 10000 && tick < 19960)
            {
                // After leaving, the overlay decays on each call until tick 19959. Tick 10000
                // itself gets no decay.
                scene_cut_alpha *= 0.8f;
            }

            //加载4级星球
            if (tick >= 19960 && tick < 20000)
            {
                // The same pattern repeats for planets[3]: fade from 19960 to 19999, arrive
                // between 20000 and 20030, then hold until its factory loads and decay. This last
                // branch has no upper tick bound.
                scene_cut_alpha = (float)(tick - 19959) * 0.025f;
            }
            if (tick >= 20000 && tick <= 20030 && data.mainPlayer.planetId == 0)
            {
                scene_cut_alpha = 4f;
                data.ArrivePlanet(data.localStar.planets[3]);
            }
            if (tick >= 20000)
            {
                if (!data.localStar.planets[3].factoryLoaded)
                {
                    scene_cut_alpha = 4f;
                }
                else
                {
                    scene_cut_alpha *= 0.8f;
                }
            }

            // The overlay image is hidden once the alpha is 0.001 or below.
            scenesCutBlackImage.gameObject.SetActive(scene_cut_alpha > 0.001f);
            scenesCutBlackImage.color = new Color(0f, 0f, 0f, scene_cut_alpha);

		}
        else
        {
            scene_cut_alpha = 0f;
            scenesCutBlackImage.color = new Color(0f, 0f, 0f, 0f);
            scenesCutBlackImage.gameObject.SetActive(false);
        }
    }

    protected override void _OnUpdate()
    {
        galaxyButton.gameObject.SetActive(DSPGame.milkyWayActivated);

        // When the galaxy button is shown, buttons go to their original Y. Otherwise the top three
        // move by -btnRtsPosYDiff and the bottom three by +btnRtsPosYDiff; with a difference of
        // 30, New Game moves from -100 to -130.
        if (DSPGame.milkyWayActivated)
        {
            galaxyButton.gameObject.SetActive(true);
            newGameBtnRt.anchoredPosition = new Vector2(newGameBtnRt.anchoredPosition.x, newGameRtPosY);
            continueBtnRt.anchoredPosition = new Vector2(continueBtnRt.anchoredPosition.x, continueRtPosY);
            loadGameBtnRt.anchoredPosition = new Vector2(loadGameBtnRt.anchoredPosition.x, loadGameRtPosY);
            optionsBtnRt.anchoredPosition = new Vector2(optionsBtnRt.anchoredPosition.x, optionsRtPosY);
            creditsBtnRt.anchoredPosition = new Vector2(creditsBtnRt.anchoredPosition.x, creditsRtPosY);
            exitBtnRt.anchoredPosition = new Vector2(exitBtnRt.anchoredPosition.x, exitRtPosY);
        }
        else
        {
            galaxyButton.gameObject.SetActive(false);
            newGameBtnRt.anchoredPosition = new Vector2(newGameBtnRt.anchoredPosition.x, newGameRtPosY - btnRtsPosYDiff);
            continueBtnRt.anchoredPosition = new Vector2(continueBtnRt.anchoredPosition.x, continueRtPosY - btnRtsPosYDiff);
            loadGameBtnRt.anchoredPosition = new Vector2(loadGameBtnRt.anchoredPosition.x, loadGameRtPosY - btnRtsPosYDiff);
            optionsBtnRt.anchoredPosition = new Vector2(optionsBtnRt.anchoredPosition.x, optionsRtPosY + btnRtsPosYDiff);
            creditsBtnRt.anchoredPosition = new Vector2(creditsBtnRt.anchoredPosition.x, creditsRtPosY + btnRtsPosYDiff);
            exitBtnRt.anchoredPosition = new Vector2(exitBtnRt.anchoredPosition.x, exitRtPosY + btnRtsPosYDiff);
        }
        
        // E or escape closes the log. UseEscape is called whenever escape reads true here, whether
        // or not the log is open.
        if(Input.GetKeyDown(KeyCode.E))
        {
            updatelogGroup.SetActive(false);
        }
        if (VFInput.escape)
        {
            VFInput.UseEscape();
            updatelogGroup.SetActive(false);
        }

        if (updatelogGroup.activeSelf)
        {
            // While the log is open, the content position is rounded to whole pixels every frame.
            updatelogContent.anchoredPosition = new Vector2(
                Mathf.Round(updatelogContent.anchoredPosition.x),
                Mathf.Round(updatelogContent.anchoredPosition.y));
        }
        
    }

    #endregion
}
