/*
 * Lists the save files in the game's save folder, shows details of the selected save and starts
 * loading it, optionally with sandbox tools. _OnCreate builds the property icon grid once, and
 * _OnOpen rebuilds the list through RefreshList, which destroys old entry objects and instantiates
 * new ones from the prefab. Setting selected triggers OnSelectedChange, which reads the save's
 * header, description and property data and fills the detail panel or shows the corrupt state.
 * _OnUpdate slides the property panel and copies the sandbox toggle into loadWithSandboxTools each
 * frame. The load button goes through LoadSelectedGame, which may ask for confirmation, to
 * DoLoadSelectedGame, which reads that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UILoadGameWindow : ManualBehaviour
{
    [SerializeField]
    public UIGameSaveEntry entryPrefab;
    [SerializeField]
    public UIButton cancelButton;
    [SerializeField]
    public UIButton loadButton;
    [SerializeField]
    public UIButton showButton;
    [SerializeField]
    public GameObject loadSandboxGroup;
    [SerializeField]
    public UIToggle loadSandboxToggle;
    [SerializeField]
    public Text loadSandboxTipText;

    [SerializeField]
    public Button blankPlace;
    [SerializeField]
    public RectTransform scrollContentRect;
    [SerializeField]
    public RectTransform scrollVbarRect;
    [SerializeField]
    public RectTransform scrollViewportRect;
    [SerializeField]
    public GameObject emptyTipText;

    [SerializeField]
    public RectTransform detailContent;
    [SerializeField]
    public RawImage screenShotImage;

    [SerializeField]
    public Text corruptText;
    [SerializeField]
    public Text prop1Text;
    [SerializeField]
    public Text prop2Text;
    [SerializeField]
    public Text prop3Text;
    [SerializeField]
    public Text prop4Text;
    [SerializeField]
    public Text prop5Text;
    [SerializeField]
    public Text prop6Text;
    [SerializeField]
    public Text prop7Text;
    [SerializeField]
    public Text prop8Text;

    [SerializeField]
    public GameObject creatorGo;

    [SerializeField]
    public Camera uiCamera;

    /// <summary>
    /// Backing value for propertyPosY; write it through the property so the panel's anchored
    /// position stays in step.
    /// </summary>
    public float _propertyPosY = 0f;

    [SerializeField]
    public RectTransform propertyContentRect;

    [SerializeField]
    public UIIconCount propertyItemPrefab;

    [SerializeField]
    public UIIconCount[] propertyItems;

    /// <summary>
    /// True only while the mouse is over the detail panel in uiCamera's screen space, a save is
    /// selected and its production total is not zero.
    /// </summary>
    public bool showPropertyPanel
    {
        get
        {
            return RectTransformUtility.RectangleContainsScreenPoint(this.detailContent, Input.mousePosition, this.uiCamera) && this.selected != null && !zeroPropertyProduction;
        }
    }

    /// <summary>
    /// 0 slides the property panel fully in, and the negative of its height moves it one full
    /// height down, e.g. a height of 124 gives -124.
    /// </summary>
    public float targetPropertyPosY
    {
        get
        {
            return this.showPropertyPanel ? 0f : -this.propertyContentRect.sizeDelta.y;
        }
    }

    public float propertyPosY
    {
        get
        {
            return this._propertyPosY;
        }
        set
        {
            this._propertyPosY = value;
            // (int)(y - 0.5f) truncates toward zero, so -10.3 becomes -10 and 3.7 becomes 3,
            // keeping the panel on whole pixels.
            this.propertyContentRect.anchoredPosition = new Vector2(0f, (int)(this._propertyPosY - 0.5f));
        }
    }

    /// <summary>
    /// Destroys the previous texture first so that textures do not accumulate across selections; a
    /// null buffer or one of 4 bytes or fewer leaves the image hidden.
    /// </summary>
    private void ReadScreenShotTexture(byte[] buffer)
    {
        if (screenShotTex != null)
        {
            UnityEngine.Object.Destroy(screenShotTex);
            screenShotTex = null;
        }
        if (buffer != null && buffer.Length > 4)
        {
            // The 4x4 size is only a starting size, since LoadImage resizes the texture to the
            // decoded image.
            screenShotTex = new Texture2D(4, 4, TextureFormat.ARGB32, false, true);
            screenShotTex.LoadImage(buffer);
        }
        screenShotImage.texture = screenShotTex;
        screenShotImage.enabled = (screenShotTex != null);
        if (screenShotTex != null)
        {
            // Wider images get width 480 and height 480/aspect; others get height 270 and width
            // 270*aspect, e.g. 1920x1080 gives 480x270, 4:3 gives 480x360 and 800x1000 gives
            // 216x270.
            float value = (float)screenShotTex.width / (float)screenShotTex.height;
            if (value > 1f)
            {
                screenShotImage.rectTransform.sizeDelta = new Vector2(480f, 480f / value);
            }
            else
            {
                screenShotImage.rectTransform.sizeDelta = new Vector2(270f * value, 270f);
            }
        }
    }

    /// <summary>
    /// Assigning the same entry again does nothing, so repeated clicks do not re-read the save.
    /// Otherwise the old entry's flag is cleared, the new one's is set, and the detail panel is
    /// refreshed.
    /// </summary>
    public UIGameSaveEntry selected
    {
        get
        {
            return this._selected;
        }
        set
        {
            if (value != this._selected)
            {
                if (this._selected != null)
                {
                    this._selected.selected = false;
                }
                this._selected = value;
                if (this._selected != null)
                {
                    this._selected.selected = true;
                }
                OnSelectedChange();
            }
        }
    }

    /// <summary>
    /// Lays out one icon per PropertySystem.itemIds entry in rows of 6. Later code indexes these
    /// icons with productIds, so productIds must not be longer than itemIds.
    /// </summary>
    protected override void _OnCreate()
    {
        this.entries = new List<UIGameSaveEntry>();
        int[] array = PropertySystem.itemIds;
        this.propertyItems = new UIIconCount[array.Length];
        for (int i = 0; i < array.Length; i++)
        {
            UIIconCount iconCount = UnityEngine.Object.Instantiate<UIIconCount>(propertyItemPrefab, propertyContentRect);
            // Columns are 63 apart starting at x=110 and rows 58 apart starting at y=-8, so icon 7
            // lands at column 1, row 1: x=173, y=-66.
            iconCount.x = 110f + (float)(i % 6) * 63f;
            iconCount.y = -8f - 58f * (float)((int)((float)i / (float)6));
            iconCount.gameObject.SetActive(true);
            this.propertyItems[i] = iconCount;
        }
        // Height counts only whole rows of 6: 12 icons give 8+116=124, and 13 icons give 124 as
        // well.
        this.propertyContentRect.sizeDelta = new Vector2(480f, 8f + (float)(58 * ((int)((float)this.propertyItems.Length / (float)6))));
    }

    protected override void _OnDestroy()
    {
        // Only the list is dropped here; entry objects are destroyed by ClearList, which _OnClose
        // calls.
        this.entries.Clear();
        this.entries = null;
        for (int i = 0; i < this.propertyItems.Length; i++)
        {
            if (this.propertyItems[i] != null)
            {
                UnityEngine.Object.Destroy(this.propertyItems[i].gameObject);
            }
        }
        this.propertyItems = null;
    }

    protected override void _OnRegEvent()
    {
        this.cancelButton.onClick += this.OnCancelClick;
        this.loadButton.onClick += this.OnLoadClick;
        this.showButton.onClick += this.OnShowClick;
        // blankPlace is a plain UnityEngine.UI.Button, so it uses a UnityEvent listener rather
        // than the onClick delegate of the UIButtons.
        this.blankPlace.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnBlankClick));
    }

    protected override void _OnUnregEvent()
    {
        this.cancelButton.onClick -= this.OnCancelClick;
        this.loadButton.onClick -= this.OnLoadClick;
        this.showButton.onClick -= this.OnShowClick;
        // Removes every listener on this UnityEvent, not just the one added in _OnRegEvent.
        this.blankPlace.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Re-enables cancel, which DoLoadSelectedGame disables, and resets each property icon to its
    /// product id with a count of 0.
    /// </summary>
    protected override void _OnOpen()
    {
        this.RefreshList();
        this.cancelButton.button.interactable = true;
        int[] array = PropertySystem.productIds;
        for (int i = 0; i < array.Length; i++)
        {
            int num = array[i];
            this.propertyItems[i].SetPropertyIcon(num, 0, false);
        }
    }

    /// <summary>
    /// Releases the list entries and this window's screenshot texture, then resumes the game.
    /// </summary>
    protected override void _OnClose()
    {
        ClearList();
        if (this.screenShotTex != null)
        {
            UnityEngine.Object.Destroy(this.screenShotTex);
            this.screenShotTex = null;
        }
        GameMain.Resume();
    }

    protected override void _OnUpdate()
    {
        // Once a load has started, cancel is disabled, so Escape and the viewport resize are
        // ignored from then on.
        if (this.cancelButton.button.interactable)
        {
            if (VFInput.escape)
            {
                VFInput.UseEscape();
                this.OnCancelClick(0);
            }
            // Narrows the viewport by 10 while the vertical scrollbar is shown, so the scrollbar
            // does not cover the rows.
            this.scrollViewportRect.sizeDelta = (this.scrollVbarRect.gameObject.activeSelf ? new Vector2(-10f, 0f) : Vector2.zero);
        }
        // Eases the panel toward its target at rate 20 each frame, so it slides in or out when the
        // mouse enters or leaves the details.
        this.propertyPosY = Lerp.Tween(this.propertyPosY, this.targetPropertyPosY, 20f);

        if(this.selected != null) {
            loadSandboxGroup.gameObject.SetActive(true);
            // The toggle's state is copied every frame while a save is selected, and
            // DoLoadSelectedGame reads it from here.
            loadWithSandboxTools = loadSandboxToggle.isOn;
            // The tip appears only when sandbox tools are requested for a save that is not itself
            // in sandbox mode.
            loadSandboxTipText.gameObject.SetActive(loadWithSandboxTools && !gameDescIsSandBox);
        } else {
            loadSandboxGroup.gameObject.SetActive(false);
            loadSandboxTipText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds entries in a fixed order: the last-exit save first with display index 0, then the
    /// autosaves with -1 to -4 in folder order, then every other file with the save extension. num
    /// is a running 1-based index across all entries, while num2 counts only the remaining saves.
    /// For example, files [a, autosave0, lastexit] give lastexit index 1 / display 0, autosave0
    /// index 2 / display -1, and a index 3 / display 1.
    /// </summary>
    public void RefreshList()
    {
        ClearList();

        string[] files = System.IO.Directory.GetFiles(GameConfig.gameSaveFolder, "*" + GameSave.saveExt, System.IO.SearchOption.TopDirectoryOnly);
        int num = 0;
        int num2 = 0;
        for (int i = 0; i < files.Length; i++)
        {
            FileInfo fileInfo = new FileInfo(files[i]);
            if (fileInfo.Name.Equals(GameSave.LastExitFullName))
            {
                num++;
                UIGameSaveEntry item = CreateEntry(num, 0, files[i]);
                entries.Add(item);
                // Stops after the first match, so the last-exit save is listed at most once.
                break;
            }
        }
        for (int i = 0; i < files.Length; i++)
        {
            FileInfo fileInfo = new FileInfo(files[i]);
            if (fileInfo.Name.Equals(GameSave.AutoSave0FullName))
            {
                num++;
                UIGameSaveEntry item2 = CreateEntry(num, -1, files[i]);
                entries.Add(item2);
            }
            else if (fileInfo.Name.Equals(GameSave.AutoSave1FullName))
            {
                num++;
                UIGameSaveEntry item3 = CreateEntry(num, -2, files[i]);
                entries.Add(item3);
            }
            else if (fileInfo.Name.Equals(GameSave.AutoSave2FullName))
            {
                num++;
                UIGameSaveEntry item4 = CreateEntry(num, -3, files[i]);
                entries.Add(item4);
            }
            else if (fileInfo.Name.Equals(GameSave.AutoSave3FullName))
            {
                num++;
                UIGameSaveEntry item5 = CreateEntry(num, -4, files[i]);
                entries.Add(item5);
            }
        }
        for (int i = 0; i < files.Length; i++)
        {
            FileInfo fileInfo = new FileInfo(files[i]);
            // Only this pass lower-cases the extension; the first two passes compare whole file
            // names exactly.
            if (!fileInfo.Name.Equals(GameSave.AutoSave0FullName) && !fileInfo.Name.Equals(GameSave.AutoSave1FullName) && !fileInfo.Name.Equals(GameSave.AutoSave2FullName) && !fileInfo.Name.Equals(GameSave.AutoSave3FullName) && !fileInfo.Name.Equals(GameSave.LastExitFullName) && fileInfo.Extension.ToLower().Equals(GameSave.saveExt))
            {
                num++;
                num2++;
                UIGameSaveEntry item6 = CreateEntry(num, num2, files[i]);
                entries.Add(item6);
            }
        }
        // Each row is 40 high, so the scroll content height is 40 times the entry count.
        scrollContentRect.sizeDelta = new Vector2(scrollContentRect.sizeDelta.x, (float)(40 * entries.Count));
        emptyTipText.SetActive(entries.Count == 0);
        // Clears the selection without going through the setter, because the entries it would
        // unmark were just recreated unselected, and then resets the detail panel.
        _selected = null;
        OnSelectedChange();
    }

    public UIGameSaveEntry CreateEntry(int index, int displayIndex, string filename)
    {
        FileInfo fileInfo = new FileInfo(filename);
        // Parents the copy under the prefab's own parent, so new rows join the same container as
        // the template.
        UIGameSaveEntry entry = UnityEngine.Object.Instantiate<UIGameSaveEntry>(entryPrefab, entryPrefab.transform.parent);
        entry.SetEntry(index, displayIndex, fileInfo);
        entry.selected = false;
        entry.gameObject.SetActive(true);
        return entry;
    }

    /// <summary>
    /// Destroys every entry object and leaves the detail panel in its empty state.
    /// </summary>
    public void ClearList()
    {
        foreach (UIGameSaveEntry uigameSaveEntry in entries)
        {
            UnityEngine.Object.Destroy(uigameSaveEntry.gameObject);
        }
        entries.Clear();
        _selected = null;
        OnSelectedChange();
    }

    private void LoadSelectedGame()
    {
        // When a real game is running (not the menu demo), the player must confirm first, and
        // DoLoadSelectedGame runs as the response. Otherwise it loads at once.
        if (this.loadButton.button.interactable)
        {
            if (DSPGame.Game != null && !DSPGame.Game.isMenuDemo)
            {
                UIMessageBox.Show(Localization.Translate("加载存档"), Localization.Translate("加载新存档"), Localization.Translate("取消"), Localization.Translate("加载存档按键"), 2, null, new UIMessageBox.Response(this.DoLoadSelectedGame));
                return;
            }
            this.DoLoadSelectedGame();
        }
    }

    private void DoLoadSelectedGame()
    {
        // The selection and the file are checked again because the file can disappear between
        // listing and confirming.
        if (this.selected != null && GameSave.SaveExist(this.selected.saveName))
        {
            // The toggle value is read before StartGame and written to WillEnableSandboxTools
            // after it.
            bool sandboxSwitch = loadWithSandboxTools;
            DSPGame.StartGame(this.selected.saveName);
            DSPGame.WillEnableSandboxTools = sandboxSwitch;
            // Disabling both buttons makes later clicks and Escape no-ops until the window is
            // opened again.
            this.cancelButton.button.interactable = false;
            this.loadButton.button.interactable = false;
            DSPGame.RecordPlayVersion();
            this._Close();
        }
    }

    public void OnCancelClick(int obj)
    {
        if (this.cancelButton.button.interactable)
        {
            this._Close();
        }
    }

    public void OnLoadClick(int obj)
    {
        if (this.loadButton.button.interactable)
        {
            this.LoadSelectedGame();
        }
    }

    public void OnShowClick(int obj)
    {
        if (this.showButton.button.interactable)
        {
            // Hands the save folder path to Application.OpenURL.
            Application.OpenURL(GameConfig.gameSaveFolder);
        }
    }

    public void OnBlankClick()
    {
        selected = null;
    }

    /// <summary>
    /// Has three outcomes: with no selection the details are hidden; with a readable header and
    /// description they are filled in; otherwise the corrupt text is shown with dashes. In both
    /// fallbacks loading is disabled and the sandbox controls are reset.
    /// </summary>
    public void OnSelectedChange()
    {
        if (this.selected == null || this.selected.saveName == null)
        {
            this.ReadScreenShotTexture(null);
            this.detailContent.gameObject.SetActive(false);
            this.prop1Text.text = "<color=#FFFFFF19>—</color>";
            this.prop2Text.text = "<color=#FFFFFF19>—</color>";
            this.prop3Text.text = "<color=#FFFFFF19>—</color>";
            this.prop4Text.text = "<color=#FFFFFF19>—</color>";
            this.prop5Text.text = "<color=#FFFFFF19>—</color>";
            this.prop6Text.text = "<color=#FFFFFF19>—</color>";
            this.prop7Text.text = "<color=#FFFFFF19>—</color>";
            this.prop8Text.text = "<color=#FFFFFF19>—</color>";
            this.loadButton.button.interactable = false;
            gameDescIsSandBox = false;
            loadWithSandboxTools = false;
            loadSandboxGroup.SetActive(false);
            loadSandboxToggle.isOn = false;
            loadSandboxTipText.gameObject.SetActive(false);
            return;
        }
        this.detailContent.gameObject.SetActive(true);
        GameSaveHeader gameSaveHeader;
        GameDesc gameDesc;
        ClusterPropertyData clusterPropertyData;

        GameSave.ReadHeaderAndDescAndProperty(this.selected.saveName, true, out gameSaveHeader, out gameDesc, out clusterPropertyData);

        if (gameSaveHeader != null && gameDesc != null)
        {
            this.ReadScreenShotTexture(gameSaveHeader.themeImage);
            this.corruptText.gameObject.SetActive(false);
            this.prop1Text.text = string.Format("{0:yyyy-MM-dd  HH:mm:ss}", gameSaveHeader.saveTime.ToLocalTime());
            // Splits gameTick by successive divisions by 60. For gameTick 223,530, second is 30,
            // num becomes 3725, then num2 is 62 and num3 is 1. After the remainders it shows
            // "01:02:05" with 30 in small text.
            int second = (int)(gameSaveHeader.gameTick % 60L);
            int num = (int)(gameSaveHeader.gameTick / 60L);
            int num2 = num / 60;
            int num3 = num2 / 60;
            num %= 60;
            num2 %= 60;

            this.prop2Text.text = string.Format("{0:00}:{1:00}:{2:00} <size=11>{3:00}</size>", new object[]
            {
                num3,
                num2,
                num,
                second
            });
            // Groups thousands, e.g. 1234567 shows as 1,234,567.
            this.prop3Text.text = gameSaveHeader.fileSize.ToString("#,##0");

            this.prop4Text.text = VersionToRichString(gameDesc.creationVersion) + " / " + VersionToRichString(gameSaveHeader.lastSaveVersion);
            // An empty user name shows the translated placeholder at 10% opacity.
            if (string.IsNullOrEmpty(gameSaveHeader.accountData.userName))
            {
                this.prop5Text.text = Localization.Translate("匿名");
                this.prop5Text.color = new Color(1f, 1f, 1f, 0.1f);
            }
            else
            {
                this.prop5Text.text = gameSaveHeader.accountData.userName;
                this.prop5Text.color = new Color(1f, 1f, 1f, 1f);
            }
            if (gameSaveHeader.clusterGeneration == 0UL)
            {
                this.prop6Text.text = "<color=#FFFFFF19>—</color>";
            }
            else
            {
                // Scales by 60 and groups digits, e.g. 1500 shows as "90,000 W"; 0 shows a dash.
                this.prop6Text.text = (gameSaveHeader.clusterGeneration * 60UL).ToString("#,##0") + " <size=14>W</size>";
            }
            prop7Text.text = gameDesc.clusterString;

            // Creation times not after the fixed cutoff in the code show a dash instead of a
            // timestamp.
            if (gameDesc.creationTime > new DateTime(2021, 6, 20))
            {
                prop8Text.text = string.Format("{0:yyyy-MM-dd  HH:mm:ss}", gameDesc.creationTime.ToLocalTime());
            }
            else
            {
                prop8Text.text = "<color=#FFFFFF19>—</color>";
            }
            this.loadButton.button.interactable = true;
            if (clusterPropertyData != null)
            {
                int[] productsIds = PropertySystem.productIds;
                int totalProduction = 0;
                // Sums the production of every product so zeroPropertyProduction can keep the
                // property panel hidden for saves with no production.
                for(int i = 0; i < productsIds.Length; i++) {
                    int itemId = productsIds[i];
                    int production = clusterPropertyData.GetItemProduction(itemId);
                    totalProduction += production;
                    propertyItems[i].SetCountTextN0(production);
                }
                zeroPropertyProduction = totalProduction == 0;
            }
            // The toggle starts at the save's own mode, and the tip stays hidden until _OnUpdate
            // sees a requested mode that differs from it.
            gameDescIsSandBox = gameDesc.isSandboxMode;
            loadWithSandboxTools = gameDescIsSandBox;
            loadSandboxGroup.SetActive(true);
            loadSandboxToggle.isOn = loadWithSandboxTools;
            loadSandboxTipText.gameObject.SetActive(false);

            return;
        }
        this.ReadScreenShotTexture(null);
        this.corruptText.gameObject.SetActive(true);
        this.prop1Text.text = "<color=#FFFFFF19>—</color>";
        this.prop2Text.text = "<color=#FFFFFF19>—</color>";
        this.prop3Text.text = "<color=#FFFFFF19>—</color>";
        this.prop4Text.text = "<color=#FFFFFF19>—</color>";
        this.prop5Text.text = "<color=#FFFFFF19>—</color>";
        this.prop6Text.text = "<color=#FFFFFF19>—</color>";
        this.prop7Text.text = "<color=#FFFFFF19>—</color>";
        this.prop8Text.text = "<color=#FFFFFF19>—</color>";
        this.loadButton.button.interactable = false;
        gameDescIsSandBox = false;
        loadWithSandboxTools = false;
        loadSandboxGroup.SetActive(false);
        loadSandboxToggle.isOn = false;
        loadSandboxTipText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both Build and Release zero gives a dash; Build zero gives ToString(); Release zero gives
    /// "&lt;Build&gt; Build"; otherwise ToString() is followed by the build number in smaller text.
    /// </summary>
    private string VersionToRichString(Version vs)
    {
        if (vs.Build == 0 && vs.Release == 0)
        {
            return "<color=#FFFFFF19>—</color>";
        }
        if (vs.Build == 0)
        {
            return vs.ToString();
        }
        if (vs.Release == 0)
        {
            return vs.Build.ToString() + " Build";
        }
        return vs.ToString() + " <size=13>" + vs.Build.ToString() + "</size>";
    }

    /// <summary>
    /// The selected save's own sandbox mode, compared against the toggle in _OnUpdate to show the
    /// tip.
    /// </summary>
    private bool gameDescIsSandBox;

    /// <summary>
    /// Entry objects instantiated by CreateEntry; ClearList destroys them.
    /// </summary>
    private List<UIGameSaveEntry> entries;

    /// <summary>
    /// The only texture this window creates; it is destroyed when replaced and on close.
    /// </summary>
    private Texture2D screenShotTex;

    private UIGameSaveEntry _selected;

    /// <summary>
    /// Set from the save's mode on selection, overwritten from the toggle each frame, and read when
    /// loading starts.
    /// </summary>
    public bool loadWithSandboxTools;

    /// <summary>
    /// Set from the production total when property data is read; showPropertyPanel stays false
    /// while it is true.
    /// </summary>
    private bool zeroPropertyProduction;
}
