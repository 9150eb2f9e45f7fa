/*
 * Shows one blueprint in a detail panel and writes edits to it back to disk. The panel tracks two
 * paths relative to GameConfig.blueprintFolder, both without ".txt": originalPath, the file the
 * blueprint came from, and newPath, where it would be saved. SetBlueprint derives both paths from
 * a full file path. Refresh then checks the text and path, redraws the thumbnail, component rows,
 * layout and share code, and enables or disables the buttons. Almost every handler changes the
 * blueprint or newPath and then calls Refresh, with flags that say what to redraw. The usage mode
 * decides which buttons appear, whether the path can be edited, whether item stock is checked, and
 * whether the blueprint is freed on close.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The lifecycle overrides come in pairs: Create/Destroy make and drop the scratch collections,
/// Init/Free bind and release the player and build tools, RegEvent/UnregEvent wire and unwire the
/// controls, and Open/Close subscribe to package changes and release the blueprint.
/// </summary>
public class UIBlueprintInspector : ManualBehaviour
{
    /// <summary>
    /// Copy mode works through copyBuildTool and Paste mode through pasteBuildTool. Browser mode
    /// edits the blueprint and its file directly and is the only mode that frees the blueprint on
    /// close.
    /// </summary>
    public enum EUsage { Browser = 0, Copy = 1, Paste = 2 }

    /// <summary>
    /// Empty when there is no existing file behind the blueprint. That disables the delete button,
    /// and in Paste mode a non-empty value locks the path field to this path.
    /// </summary>
    [NonSerialized] public string originalPath;
    /// <summary>
    /// Only after Refresh finds the path valid does this field hold the normalized form, with
    /// forward slashes and trimmed segments. Otherwise it keeps the trimmed text the user typed.
    /// </summary>
    [NonSerialized] public string newPath;
    /// <summary>
    /// Refresh replaces a null or invalid blueprint with an empty one, so code that runs after
    /// Refresh can count on a non-null value.
    /// </summary>
    [NonSerialized] public BlueprintData blueprint;

    [NonSerialized] public bool pathErrored;
    public string preoriginalPath;
    /// <summary>
    /// Read by Refresh and by every handler, so it must be set before the panel is opened or
    /// refreshed.
    /// </summary>
    public EUsage usage;

    [SerializeField] public UIGame uiGame;
    [SerializeField] public UIBlueprintBrowser browser;
    [SerializeField] public RectTransform rectTrans;
    [SerializeField] public RectTransform group1;  //缩略图，名字，描述
    [SerializeField] public RectTransform group2;  //需求物品
    [SerializeField] public RectTransform group3;  //复制粘贴删除
    [SerializeField] public UIComboBox thumbLayoutCombo;
    [SerializeField] public Image thumbImage;
    [SerializeField] public Text thumbShortText;
    [SerializeField] public Image thumbIconImage0;
    [SerializeField] public Image thumbIconImage1;
    [SerializeField] public Image thumbIconImage2;
    [SerializeField] public Image thumbIconImage3;
    [SerializeField] public Image thumbIconImage4;
    /// <summary>
    /// Fetched from the five thumbnail images in _OnCreate. They supply the left and right clicks
    /// that pick or clear each icon slot.
    /// </summary>
    UIButton thumbIconButton0, thumbIconButton1, thumbIconButton2, thumbIconButton3, thumbIconButton4;
    [SerializeField] public InputField savePathInput;
    [SerializeField] public InputField shortTextInput;
    [SerializeField] public InputField descTextInput;
    [SerializeField] public GameObject savePathErrorTip;
    [SerializeField] public GameObject shortTextErrorTip;
    [SerializeField] public GameObject descTextErrorTip;
    [SerializeField] public Text savePathStateText;
    [SerializeField] public Text savePathErrorText;
    [SerializeField] public Text shortTextErrorText;
    [SerializeField] public Text buildingCountText;
    [SerializeField] public UIBlueprintComponentItem componentPrefab;
    [SerializeField] public Text creationVersionText;
    [SerializeField] public Text creationTimeText;
    [SerializeField] public Text shareCodeText;
    [SerializeField] public Text shareLengthText;
    [SerializeField] public Button copyButton;
    [SerializeField] public Button pasteButton;
    [SerializeField] public Button saveChangesButton;
    [SerializeField] public Button deleteButton;
    [SerializeField] public Button saveButton;
    [SerializeField] public Button useButton;
    [SerializeField] public Button quitButton;
    [SerializeField] public Button resetButton;
    [SerializeField] public Color buildingCountNormalColor;
    [SerializeField] public Color buildingCountExceedColor;
    [SerializeField] public Color buildingPathNormalColor;
    [SerializeField] public Color buildingPathWarningColor;
    /// <summary>
    /// Shown in any icon slot whose value is 0, and in any slot whose signal id resolves to no
    /// sprite.
    /// </summary>
    [SerializeField] public Sprite iconNeededSprite;

    /// <summary>
    /// A pool that only grows. Rows past componentCount are closed but kept, so the next Refresh
    /// reuses them.
    /// </summary>
    private List<UIBlueprintComponentItem> componentItems;
    /// <summary>
    /// Number of rows in use. Besides the row count, it sets the height of the component area in
    /// Refresh.
    /// </summary>
    private int componentCount;

    [NonSerialized]
    public Player player;
    [NonSerialized]
    public PlayerController playerController;
    [NonSerialized]
    public BuildTool_BlueprintCopy copyBuildTool;
    [NonSerialized]
    public BuildTool_BlueprintPaste pasteBuildTool;

    static char[] splitter = new char[] {'/'};
    /// <summary>
    /// The slot (0 to 4) that the open signal picker will write into, or -1 when no pick is
    /// pending.
    /// </summary>
    private int icon_picking_idx = -1;
    /// <summary>
    /// Scratch map from item id to building count. Refresh clears it before and after use, so it
    /// holds nothing between calls.
    /// </summary>
    private Dictionary<int, int> _tmp_dict;
    /// <summary>
    /// Set by the end-edit handlers. The next _OnUpdate rewrites the three input fields from
    /// newPath and the blueprint, outside the end-edit callback.
    /// </summary>
    private bool refreshInputNextFrame;

    protected override void _OnCreate()
    {
        componentItems = new List<UIBlueprintComponentItem>();
        _tmp_dict = new Dictionary<int, int>();
        componentCount = 0;
        // GetComponent returns null when an image has no UIButton, and _OnRegEvent would then
        // throw when it subscribes.
        thumbIconButton0 = thumbIconImage0.GetComponent<UIButton>();
        thumbIconButton1 = thumbIconImage1.GetComponent<UIButton>();
        thumbIconButton2 = thumbIconImage2.GetComponent<UIButton>();
        thumbIconButton3 = thumbIconImage3.GetComponent<UIButton>();
        thumbIconButton4 = thumbIconImage4.GetComponent<UIButton>();
    }

    protected override void _OnDestroy()
    {
        componentItems = null;
        _tmp_dict = null;
    }

    protected override bool _OnInit()
    {
        originalPath = "";
        newPath = "";
        // Needs GameMain.mainPlayer to exist at init time, because the controller and both
        // blueprint tools are read through it.
        player = GameMain.mainPlayer;
        playerController = GameMain.mainPlayer.controller;
        copyBuildTool = GameMain.mainPlayer.controller.actionBuild.blueprintCopyTool;
        pasteBuildTool = GameMain.mainPlayer.controller.actionBuild.blueprintPasteTool;
        return true;
    }

    protected override void _OnFree()
    {
        // Destroys every pooled row, not just the active ones, so the pool starts empty on the
        // next open.
        for (int i = 0; i < componentItems.Count; i++)
        {
            componentItems[i]._Destroy();
            componentItems[i] = null;
        }
        componentItems.Clear();
        componentCount = 0;
        player = null;
        playerController = null;
        copyBuildTool = null;
        pasteBuildTool = null;
        _tmp_dict.Clear();
    }

    protected override void _OnRegEvent()
    {
        savePathInput.onEndEdit.AddListener(OnSavePathEndEdit);
        shortTextInput.onEndEdit.AddListener(OnShortTextEndEdit);
        descTextInput.onEndEdit.AddListener(OnDescTextEndEdit);
        copyButton.onClick.AddListener(OnCopyClick);
        pasteButton.onClick.AddListener(OnPasteClick);
        saveChangesButton.onClick.AddListener(OnSaveChangesClick);
        deleteButton.onClick.AddListener(OnDeleteClick);
        saveButton.onClick.AddListener(OnSaveClick);
        useButton.onClick.AddListener(OnUseClick);
        quitButton.onClick.AddListener(OnQuitClick);
        resetButton.onClick.AddListener(OnResetClick);
        thumbLayoutCombo.onItemIndexChange.AddListener(OnLayoutItemIndexChange);
        // UIButton exposes C# events, so each handler is added here and removed one by one with -=
        // in _OnUnregEvent.
        thumbIconButton0.onClick += OnThumbIcon0Click;
        thumbIconButton1.onClick += OnThumbIcon1Click;
        thumbIconButton2.onClick += OnThumbIcon2Click;
        thumbIconButton3.onClick += OnThumbIcon3Click;
        thumbIconButton4.onClick += OnThumbIcon4Click;
        thumbIconButton0.onRightClick += OnThumbIcon0RightClick;
        thumbIconButton1.onRightClick += OnThumbIcon1RightClick;
        thumbIconButton2.onRightClick += OnThumbIcon2RightClick;
        thumbIconButton3.onRightClick += OnThumbIcon3RightClick;
        thumbIconButton4.onRightClick += OnThumbIcon4RightClick;
    }

    protected override void _OnUnregEvent()
    {
        // RemoveAllListeners removes every listener on these Unity events, including any added
        // outside this class.
        savePathInput.onEndEdit.RemoveAllListeners();
        shortTextInput.onEndEdit.RemoveAllListeners();
        descTextInput.onEndEdit.RemoveAllListeners();
        copyButton.onClick.RemoveAllListeners();
        pasteButton.onClick.RemoveAllListeners();
        saveChangesButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();
        saveButton.onClick.RemoveAllListeners();
        useButton.onClick.RemoveAllListeners();
        quitButton.onClick.RemoveAllListeners();
        resetButton.onClick.RemoveAllListeners();
        thumbLayoutCombo.onItemIndexChange.RemoveAllListeners();
        thumbIconButton0.onClick -= OnThumbIcon0Click;
        thumbIconButton1.onClick -= OnThumbIcon1Click;
        thumbIconButton2.onClick -= OnThumbIcon2Click;
        thumbIconButton3.onClick -= OnThumbIcon3Click;
        thumbIconButton4.onClick -= OnThumbIcon4Click;
        thumbIconButton0.onRightClick -= OnThumbIcon0RightClick;
        thumbIconButton1.onRightClick -= OnThumbIcon1RightClick;
        thumbIconButton2.onRightClick -= OnThumbIcon2RightClick;
        thumbIconButton3.onRightClick -= OnThumbIcon3RightClick;
        thumbIconButton4.onRightClick -= OnThumbIcon4RightClick;
    }

    protected override void _OnOpen()
    {
        // forModify false reloads the input texts from the blueprint. The package subscription
        // keeps the "enough items" marks up to date while the panel is open.
        Refresh(false, true, true);
        player.package.onStorageChange += OnPlayerPackageChange;
    }

    protected override void _OnClose()
    {
        player.package.onStorageChange -= OnPlayerPackageChange;
        // Closes all rows and sets componentCount to 0.
        ClearComponentItems(0);
        if (blueprint != null)
        {
            // In Copy and Paste modes the reference is dropped without calling Free.
            if (usage == EUsage.Browser)
            {
                blueprint.Free();
            }
            blueprint = null;
        }
        originalPath = "";
        newPath = "";
        // Closing the picker here stops a pending pick from writing into whatever blueprint is
        // shown later.
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
        }
    }

    protected override void _OnUpdate()
    {
        // Reads blueprint without a null check. The flag is only set by handlers that have already
        // returned early when blueprint is null.
        if (refreshInputNextFrame)
        {
            refreshInputNextFrame = false;
            savePathInput.text = newPath;
            shortTextInput.text = blueprint.shortDesc;
            descTextInput.text = blueprint.desc;
        }
    }

    /// <summary>
    /// Turns a full file path into the relative paths. For example, if the normalized folder is
    /// "C:/BP/" and the file is "C:/BP/mine/Tower.txt", the remainder is "mine/Tower.txt", so
    /// originalPath and newPath both become "mine/Tower". A path outside the folder, or a file that
    /// does not exist, clears originalPath, so the blueprint is treated as new.
    /// </summary>
    public void SetBlueprint(BlueprintData _blueprint, string _fullpath)
    {
        blueprint = _blueprint;
        string str1 = GameConfig.blueprintFolder;
        str1 = CommonUtils.SlashDirectory(str1);
        int baseLen = str1.Length;

        string str2;
        _fullpath = CommonUtils.SlashFilename(_fullpath);
        // A path no longer than the folder itself cannot name a file inside it, so it is handled
        // like a path outside the folder.
        if (_fullpath.Length <= baseLen)
        {
            str2 = "";
        }
        else
        {
            string tmp1 = _fullpath.Substring(0, baseLen);
            string tmp2 = _fullpath.Substring(baseLen, _fullpath.Length - baseLen);
            // The folder prefix is compared case-insensitively. A path under a different root
            // gives an empty remainder, which leads to a generated name below.
            if (tmp1.Equals(str1, StringComparison.OrdinalIgnoreCase))
            {
                str2 = tmp2;
            }
            else
            {
                str2 = "";
            }
        }

        if (string.IsNullOrEmpty(str2))
        {
            originalPath = "";
            // Only the file name of the generated path is kept. Its last four characters are
            // dropped as the extension, so the suggested name lands at the folder root.
            str2 = new FileInfo(BlueprintData.GenerateNewFileName()).Name;
            newPath = str2.Substring(0, str2.Length - ".txt".Length);
        }
        else
        {
            // Requires more than four characters, so a bare ".txt" is kept as-is instead of being
            // cut to an empty name.
            if (str2.Length > 4 && str2.Substring(str2.Length - 4, 4).Equals(".txt", StringComparison.OrdinalIgnoreCase))
            {
                originalPath = str2.Substring(0, str2.Length - 4);
                newPath = originalPath;
            }
            else
            {
                originalPath = str2;
                newPath = str2;
            }
            // The path stays as a suggested save name, but with no file behind it the blueprint
            // counts as new: saving creates the file, and delete stays disabled.
            if (!File.Exists(_fullpath))
            {
                originalPath = "";
            }
        }
        // When the panel is inactive, _OnOpen does the Refresh later.
        if (active)
        {
            Refresh(false, true, true);
        }
    }

    /// <summary>
    /// forModify true means the user is editing. It keeps the short-text and description fields as
    /// typed and skips generating a default name. refreshComponent rebuilds the item rows, and
    /// refreshCode re-encodes the share code. Every call re-runs validation and button states.
    /// </summary>
    public void Refresh(bool forModify, bool refreshComponent, bool refreshCode)
    {
        // Makes sure a usable blueprint exists, reusing the object when it is only invalid. Layout
        // None hides all thumbnail icons.
        if (blueprint == null || !blueprint.isValid)
        {
            if (blueprint == null)
                blueprint = BlueprintData.CreateNew();
            else
                blueprint.ResetAsEmpty();
            blueprint.layout = EIconLayout.None;
        }

        // A blueprint with no backing file gets a generated default name, but only when newPath is
        // empty, so a name the user typed is kept.
        if (!forModify && string.IsNullOrEmpty(originalPath))
        {
            originalPath = "";
            if (string.IsNullOrEmpty(newPath))
            {
                string tmp = new FileInfo(BlueprintData.GenerateNewFileName()).Name;
                newPath = tmp.Substring(0, tmp.Length - ".txt".Length);
            }
        }
        // In Paste mode a blueprint loaded from a file must keep that file's path, so newPath is
        // pinned and the field is locked.
        if (usage == EUsage.Paste)
        {
            if (!string.IsNullOrEmpty(originalPath))
            {
                newPath = originalPath;
                savePathInput.interactable = false;
            }
            else
            {
                savePathInput.interactable = true;
            }
        }
        else
        {
            savePathInput.interactable = true;
        }
        // Shows the trimmed path before normalization. The normalized form reaches the field later
        // through refreshInputNextFrame or the next Refresh.
        savePathInput.text = newPath.Trim();
        if (!forModify)
        {
            shortTextInput.text = blueprint.shortDesc;
            descTextInput.text = blueprint.desc;
        }

        // flag marks a text-length error: the short text is over 60 characters or the description
        // is over 1000. Either one blocks saving and copying.
        bool flag = false;
        if (blueprint.shortDesc.Length > 60)
        {
            flag = true;
            shortTextErrorTip.SetActive(true);
            shortTextErrorText.text = Localization.Translate("缩略图文字太长");
        }
        else
        {
            shortTextErrorTip.SetActive(false);
            shortTextErrorText.text = "";
        }
        if (blueprint.desc.Length > 1000)
        {
            flag = true;
            descTextErrorTip.SetActive(true);
        }
        else
        {
            descTextErrorTip.SetActive(false);
        }
        // flag2 marks a path error. newPath2 collects the normalized path, which replaces newPath
        // only when no error is found.
        bool flag2 = false;
        newPath = newPath.Trim();
        string newPath2 = "";
        if (string.IsNullOrEmpty(newPath))
        {
            flag2 = true;
            savePathErrorTip.SetActive(true);
            savePathErrorText.text = Localization.Translate("蓝图无路径名称");
        }
        else if (newPath.Length > 120)
        {
            flag2 = true;
            savePathErrorTip.SetActive(true);
            savePathErrorText.text = Localization.Translate("蓝图路径名称太长");
        }
        else
        {
            // Example: "a\\b//c" becomes "a/b/c". Replace makes one non-overlapping pass, so
            // "a///b" becomes "a//b", whose empty middle segment is then rejected below.
            newPath = newPath.Replace('\\', '/');
            newPath = newPath.Replace("//", "/");
            string[] strTmp = newPath.Split(splitter, StringSplitOptions.None);
            if (strTmp.Length < 1)
            {
                flag2 = true;
                savePathErrorTip.SetActive(true);
                savePathErrorText.text = Localization.Translate("蓝图无路径名称");
            }
            else if (strTmp.Length > 6)
            {
                flag2 = true;
                savePathErrorTip.SetActive(true);
                savePathErrorText.text = Localization.Translate("蓝图路径名称太长");
            }
            else
            {
                // Every segment except the last must be a valid folder name, and the last must be
                // a valid file name. An empty segment, from a leading, trailing or doubled slash
                // or a blank part such as "a/ /b", stops the loop at once. The other failures keep
                // looping but show the same message.
                for (int j = 0; j < strTmp.Length; j++)
                {
                    strTmp[j] = strTmp[j].Trim();
                    newPath2 += strTmp[j];
                    if (j < strTmp.Length - 1)
                    {
                        newPath2 += "/";
                    }
                    if (string.IsNullOrEmpty(strTmp[j]))
                    {
                        flag2 = true;
                        savePathErrorTip.SetActive(true);
                        savePathErrorText.text = Localization.Translate("蓝图无效路径名称");
                        break;
                    }
                    if (j < strTmp.Length - 1)
                    {
                        if (!CommonUtils.IsValidDirectoryName(strTmp[j]))
                        {
                            flag2 = true;
                            savePathErrorTip.SetActive(true);
                            savePathErrorText.text = Localization.Translate("蓝图无效路径名称");
                        }
                    }
                    else
                    {
                        if (!CommonUtils.IsValidFileName(strTmp[j]))
                        {
                            flag2 = true;
                            savePathErrorTip.SetActive(true);
                            savePathErrorText.text = Localization.Translate("蓝图无效路径名称");
                        }
                    }
                }
            }
        }
        if (!flag2)
        {
            savePathErrorTip.SetActive(false);
            savePathErrorText.text = "";

            // Example: "dir / Tower" becomes "dir/Tower".
            newPath = newPath2;
            // The state line compares the path case-insensitively with the original and then
            // checks for an existing file. It shows one of three outcomes: unchanged path,
            // overwrite of an existing file, or a new file.
            if (newPath.Equals(originalPath, StringComparison.OrdinalIgnoreCase))
            {
                savePathStateText.text = Localization.Translate("文件路径未改变");
                savePathStateText.color = buildingPathNormalColor;
            }
            else if (File.Exists(GameConfig.blueprintFolder + newPath + ".txt"))
            {
                savePathStateText.text = Localization.Translate("将覆盖旧文件");
                savePathStateText.color = buildingPathWarningColor;
            }
            else
            {
                savePathStateText.text = Localization.Translate("将另存为新文件");
                savePathStateText.color = buildingPathNormalColor;
            }
        }
        else
        {
            savePathStateText.text = "";
        }

        // flag3 allows saving and needs a valid path, valid texts and a non-empty blueprint. flag4
        // allows copying and using, and ignores path errors.
        bool flag3 = !flag2 && !flag && !BlueprintData.IsNullOrEmpty(blueprint);
        bool flag4 = !flag && !BlueprintData.IsNullOrEmpty(blueprint);
        // Bad inserter data in an active copy tool blocks saving, copying and using, whatever the
        // other checks say.
        if (copyBuildTool.active && copyBuildTool.hasErrorInserterData)
        {
            flag3 = false;
            flag4 = false;
        }

        SetThumbnailLayout();

        // Finds the combo entry whose data value equals the layout, or -1 when none matches.
        // event_lock stops OnLayoutItemIndexChange from writing this programmatic change back into
        // the blueprint.
        int selectedIndex = -1;
        for (int i = 0; i < thumbLayoutCombo.ItemsData.Count; i++)
        {
            if (thumbLayoutCombo.ItemsData[i] == (int)blueprint.layout)
            {
                selectedIndex = i;
                break;
            }
        }
        event_lock = true;
        thumbLayoutCombo.itemIndex = selectedIndex;
        event_lock = false;

        creationVersionText.text = blueprint.gameVersion;
        creationTimeText.text = blueprint.time.ToString("yyyy-MM-dd HH:mm:ss");

        GameHistoryData history = GameMain.history;
        // A missing history, or a limit above 1,000,000, is shown as unlimited. The count turns to
        // the exceed color only when a history exists and the building count is over its limit.
        if (history == null || history.blueprintLimit > 1000000)
            buildingCountText.text = string.Format(Localization.Translate("几个蓝图设施无限"), blueprint.buildings.Length);
        else
            buildingCountText.text = string.Format(Localization.Translate("几个蓝图设施"), blueprint.buildings.Length, history.blueprintLimit);

        buildingCountText.color = (history != null && blueprint.buildings.Length > history.blueprintLimit) ? buildingCountExceedColor : buildingCountNormalColor;
        _tmp_dict.Clear();
        // Counts buildings per item id. For example, item ids 2001, 2001, 2002 give {2001: 2,
        // 2002: 1}, which fills two rows in the map's enumeration order.
        if (refreshComponent)
        {
            foreach (BlueprintBuilding building in blueprint.buildings)
            {
                if (_tmp_dict.ContainsKey(building.itemId))
                {
                    int num2 = _tmp_dict[building.itemId];
                    _tmp_dict[building.itemId] = num2 + 1;
                }
                else
                {
                    _tmp_dict[building.itemId] = 1;
                }
            }
            int num3 = 0;
            foreach (KeyValuePair<int, int> keyValuePair in _tmp_dict)
            {
                SetComponentItem(num3, keyValuePair.Key, keyValuePair.Value);
                num3++;
            }
            // Closes any rows left from a larger earlier list.
            ClearComponentItems(num3);
            componentCount = num3;
        }
        _tmp_dict.Clear();
        // The description height is rounded to an even number, with a minimum of 38. For example,
        // a preferredHeight of 57.3 gives round(28.6) × 2 = 58, so group1 is 194 high and the text
        // box 60. The component area adds 46 per row of eight items plus 22: 10 items give 114,
        // and 0 items still give 68, because -1 / 8 truncates to 0.
        int num5 = Mathf.RoundToInt((descTextInput.preferredHeight - 0.1f) / 2f) * 2;
        if (num5 < 38)
        {
            num5 = 38;
        }
        int num6 = num5 + 136;
        int num7 = num5 + 2;
        int num8 = 22 + ((componentCount - 1) / 8 + 1) * 46;
        // The total height budget and the gap between groups depend on the mode: 454 and 18 in
        // Browser mode, 697 and 24 otherwise.
        int num9 = (usage == EUsage.Browser) ? 454 : 697;
        int num10 = (usage == EUsage.Browser) ? 18 : 24;
        // When the groups overflow, group1 and the text box shrink together, but the text box
        // never goes below 40. Example in Browser mode: num6 536, num7 402, num8 68 overflow by
        // 150, giving 386 and 252, which exactly fills 454.
        if (num6 + num8 > num9)
        {
            int tmp1 = num9 - num8;
            int tmp2 = num6 - tmp1;
            num6 -= tmp2;
            num7 -= tmp2;
            if (num7 < 40)
            {
                int tmp3 = 40 - num7;
                num7 += tmp3;
                num6 += tmp3;
            }
        }
        // If the 40 minimum still leaves an overflow, the component area takes the cut instead.
        if (num6 + num8 > num9)
        {
            num8 = num9 - num6;
        }
        (descTextInput.transform as RectTransform).sizeDelta = new Vector2((descTextInput.transform as RectTransform).sizeDelta.x, (float)num7);
        group1.sizeDelta = new Vector2(group1.sizeDelta.x, (float)num6);
        group2.sizeDelta = new Vector2(group2.sizeDelta.x, (float)num8);
        // group2 sits one gap below group1, and group3 sits below group2 by two gaps.
        group2.anchoredPosition = new Vector2(group2.anchoredPosition.x, (float)(-num6 - num10));
        group3.anchoredPosition = new Vector2(group3.anchoredPosition.x, (float)(-num6 - num8 - num10 - num10));

        if (refreshCode)
        {
            // The label shows the full encoded length, while the visible code is cut to its first
            // 256 characters. The clipboard copy in OnCopyClick re-encodes the full string.
            StringBuilder codeBuilders = blueprint.ToBase64StringBuilder();
            shareLengthText.text = string.Format(Localization.Translate("几字节"), codeBuilders.Length);
            if (codeBuilders.Length > 256)
            {
                codeBuilders.Length = 256;
            }
            shareCodeText.text = codeBuilders.ToString();
        }
        copyButton.interactable = flag4;
        // Pasting over the shown blueprint is only possible in Browser mode.
        pasteButton.interactable = (usage == EUsage.Browser);
        saveChangesButton.gameObject.SetActive(usage == EUsage.Browser);
        deleteButton.gameObject.SetActive(usage == EUsage.Browser);
        saveButton.gameObject.SetActive(usage == EUsage.Copy || usage == EUsage.Paste);
        useButton.gameObject.SetActive(usage == EUsage.Copy);
        quitButton.gameObject.SetActive(usage == EUsage.Copy);
        resetButton.gameObject.SetActive(usage == EUsage.Copy);
        saveChangesButton.interactable = (usage == EUsage.Browser && flag3);
        // Delete needs an existing file, so a blueprint that was never saved cannot be deleted.
        deleteButton.interactable = (usage == EUsage.Browser && !string.IsNullOrEmpty(originalPath));
        saveButton.interactable = flag3;
        useButton.interactable = flag4;
        quitButton.interactable = true;
        resetButton.interactable = true;
    }

    /// <summary>
    /// The thumbnail shows at most the first 40 characters, while up to 60 pass validation in
    /// Refresh.
    /// </summary>
    private void SetThumbnailLayout()
    {
        if (blueprint.shortDesc.Length < 40)
        {
            thumbShortText.text = blueprint.shortDesc;
        }
        else
        {
            thumbShortText.text = blueprint.shortDesc.Substring(0, 40);
        }

        SetIconsLayout();

        SetImageIcon(thumbIconImage0, blueprint.icon0);
        SetImageIcon(thumbIconImage1, blueprint.icon1);
        SetImageIcon(thumbIconImage2, blueprint.icon2);
        SetImageIcon(thumbIconImage3, blueprint.icon3);
        SetImageIcon(thumbIconImage4, blueprint.icon4);
    }

    /// <summary>
    /// Each layout gives each of the five icons an x and y offset and a square size. A size of 0
    /// hides the icon, and so does any layout value not listed.
    /// </summary>
    private void SetIconsLayout()
    {
        RectTransform rct0 = thumbIconImage0.rectTransform;
        RectTransform rct1 = thumbIconImage1.rectTransform;
        RectTransform rct2 = thumbIconImage2.rectTransform;
        RectTransform rct3 = thumbIconImage3.rectTransform;
        RectTransform rct4 = thumbIconImage4.rectTransform;
        EIconLayout newLayout = blueprint.layout;

        switch (newLayout)
        {
            case EIconLayout.None:
            case EIconLayout.NoIcon:
                SetIconRect(rct0, 0, 0, 0);
                SetIconRect(rct1, 0, 0, 0);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.OneIcon:
                SetIconRect(rct0, -1, 9, 80);
                SetIconRect(rct1, 0, 0, 0);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.OneIconSmall:
                SetIconRect(rct0, -1, 9, 40);
                SetIconRect(rct1, 0, 0, 0);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.TwoIcon46:
                SetIconRect(rct0, -19, 9, 40);
                SetIconRect(rct1, 18, 9, 40);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.TwoIcon53:
                SetIconRect(rct0, -3, 9, 80);
                SetIconRect(rct1, 20, -12, 40);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.TwoIcon59:
                SetIconRect(rct0, -3, 9, 80);
                SetIconRect(rct1, 20, 31, 40);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.TwoIcon57:
                SetIconRect(rct0, 2, 9, 80);
                SetIconRect(rct1, -21, 31, 40);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.TwoIcon51:
                SetIconRect(rct0, 2, 9, 80);
                SetIconRect(rct1, -21, -12, 40);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.ThreeIcon813:
                SetIconRect(rct0, 0, 26, 40);
                SetIconRect(rct1, -19, -9, 40);
                SetIconRect(rct2, 19, -9, 40);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.ThreeIcon279:
                SetIconRect(rct0, 0, -9, 40);
                SetIconRect(rct1, -19, 26, 40);
                SetIconRect(rct2, 19, 26, 40);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.ThreeIcon573:
                SetIconRect(rct0, -1, 9, 80);
                SetIconRect(rct1, -21, 31, 40);
                SetIconRect(rct2, 20, -12, 40);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.ThreeIcon591:
                SetIconRect(rct0, -1, 9, 80);
                SetIconRect(rct1, 20, 31, 40);
                SetIconRect(rct2, -21, -12, 40);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.FourIcon7913:
                SetIconRect(rct0, -19, 26, 40);
                SetIconRect(rct1, 18, 26, 40);
                SetIconRect(rct2, -19, -11, 40);
                SetIconRect(rct3, 18, -11, 40);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.FourIcon8462:
                SetIconRect(rct0, -23, 8, 40);
                SetIconRect(rct1, 23, 8, 40);
                SetIconRect(rct2, 0, 30, 40);
                SetIconRect(rct3, 0, -14, 40);
                SetIconRect(rct4, 0, 0, 0);
                break;
            case EIconLayout.FiveIcon57913:
                SetIconRect(rct0, -19, 26, 40);
                SetIconRect(rct1, 18, 26, 40);
                SetIconRect(rct2, -19, -12, 40);
                SetIconRect(rct3, 18, -12, 40);
                SetIconRect(rct4, 0, 7, 40);
                break;
            case EIconLayout.FiveIconPenta:
                SetIconRect(rct0, -15, -14, 40);
                SetIconRect(rct1, 14, -14, 40);
                SetIconRect(rct2, -25, 13, 40);
                SetIconRect(rct3, 24, 13, 40);
                SetIconRect(rct4, -1, 32, 40);
                break;
            default:
                SetIconRect(rct0, 0, 0, 0);
                SetIconRect(rct1, 0, 0, 0);
                SetIconRect(rct2, 0, 0, 0);
                SetIconRect(rct3, 0, 0, 0);
                SetIconRect(rct4, 0, 0, 0);
                break;
        }
    }

    /// <summary>
    /// Position and size are written only for shown icons, so a hidden icon keeps its old rect
    /// until a layout shows it again.
    /// </summary>
    private void SetIconRect(RectTransform rct, int x, int y, int w)
    {
        bool isActive = (w > 0);
        rct.gameObject.SetActive(isActive);
        if (isActive)
        {
            rct.anchoredPosition = new Vector2(x, y);
            rct.sizeDelta = new Vector2(w, w);
        }
    }

    /// <summary>
    /// Slot value 0 means the slot is empty and shows the placeholder. A non-zero id that yields no
    /// sprite also falls back to the placeholder.
    /// </summary>
    private void SetImageIcon(Image image, int icon)
    {
        if (icon == 0)
        {
            image.sprite = iconNeededSprite;
            return;
        }
        Sprite sprite = LDB.signals.IconSprite(icon);
        if (sprite == null)
        {
            sprite = iconNeededSprite;
        }
        image.sprite = sprite;
    }

    /// <summary>
    /// Indices above 256 return null without a row, so at most 257 rows (indices 0 to 256) can
    /// appear. The pool grows by cloning the prefab under the prefab's parent. In Copy mode every
    /// row is marked as having enough items; in other modes the player's stock is compared with the
    /// needed count.
    /// </summary>
    private UIBlueprintComponentItem SetComponentItem(int index, int itemId, int itemCount)
    {
        if (index < 0)
        {
            return null;
        }
        if (index > 256)
        {
            return null;
        }
        while (index >= componentItems.Count)
        {
            UIBlueprintComponentItem item = Instantiate<UIBlueprintComponentItem>(componentPrefab, componentPrefab.transform.parent);
            item._Create();
            item._Init(data);
            componentItems.Add(item);
        }
        componentItems[index].SetDisplay(index, itemId, itemCount, usage == EUsage.Copy || player.package.GetItemCount(itemId) >= itemCount);
        componentItems[index]._Open();
        return componentItems[index];
    }

    /// <summary>
    /// Closes, but keeps, every pooled row from activeCount on, and records activeCount as the
    /// number in use.
    /// </summary>
    private void ClearComponentItems(int activeCount = 0)
    {
        for (int i = activeCount; i < componentItems.Count; i++)
        {
            componentItems[i]._Close();
        }
        componentCount = activeCount;
    }

    /// <summary>
    /// forModify true validates the new path without reloading the text fields. In Copy mode the
    /// copy tool gets the full path, with the ".txt" added, even when the path failed validation.
    /// </summary>
    void OnSavePathEndEdit(string str)
    {
        if (blueprint == null)
        {
            return;
        }
        newPath = str.Trim();
        Refresh(true, false, false);
        refreshInputNextFrame = true;
        if (usage == EUsage.Copy)
        {
            copyBuildTool.blueprintPath = GameConfig.blueprintFolder + newPath + ".txt";
        }
    }

    /// <summary>
    /// The share code is rebuilt because the short text is part of the encoded blueprint.
    /// </summary>
    void OnShortTextEndEdit(string str)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.shortDesc = str;
        Refresh(true, false, true);
        refreshInputNextFrame = true;
    }

    void OnDescTextEndEdit(string str)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.desc = str;
        Refresh(true, false, true);
        refreshInputNextFrame = true;
    }

    /// <summary>
    /// Held true only while Refresh sets the combo index, so that change is not taken as a user
    /// choice.
    /// </summary>
    private bool event_lock = false;

    /// <summary>
    /// With no entry selected (index -1), the layout becomes value 0.
    /// </summary>
    void OnLayoutItemIndexChange()
    {
        if (blueprint == null)
        {
            return;
        }

        if (!event_lock)
        {
            int itemIndex = thumbLayoutCombo.itemIndex;
            int newLayout = 0;
            if (itemIndex >= 0)
            {
                newLayout = thumbLayoutCombo.ItemsData[itemIndex];
            }
            blueprint.layout = (EIconLayout)newLayout;
            Refresh(true, false, true);
        }
    }

    /// <summary>
    /// A click while the picker is open only closes it, but icon_picking_idx has already been set
    /// to this slot. The callback writes to whichever slot was clicked last.
    /// </summary>
    void OnThumbIcon0Click(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        icon_picking_idx = 0;
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
            return;
        }
        UISignalPicker.Popup(new Vector2(50, 350), OnSignalPickerReturn);
    }

    void OnThumbIcon1Click(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        icon_picking_idx = 1;
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
            return;
        }
        UISignalPicker.Popup(new Vector2(50, 350), OnSignalPickerReturn);
    }

    void OnThumbIcon2Click(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        icon_picking_idx = 2;
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
            return;
        }
        UISignalPicker.Popup(new Vector2(50, 350), OnSignalPickerReturn);
    }

    void OnThumbIcon3Click(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        icon_picking_idx = 3;
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
            return;
        }
        UISignalPicker.Popup(new Vector2(50, 350), OnSignalPickerReturn);
    }

    void OnThumbIcon4Click(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        icon_picking_idx = 4;
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
            return;
        }
        UISignalPicker.Popup(new Vector2(50, 350), OnSignalPickerReturn);
    }

    /// <summary>
    /// Sets the slot to 0, which SetImageIcon shows as the placeholder. The share code is rebuilt
    /// because the icon is part of the blueprint.
    /// </summary>
    void OnThumbIcon0RightClick(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.icon0 = 0;
        Refresh(true, false, true);
    }

    void OnThumbIcon1RightClick(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.icon1 = 0;
        Refresh(true, false, true);
    }

    void OnThumbIcon2RightClick(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.icon2 = 0;
        Refresh(true, false, true);
    }

    void OnThumbIcon3RightClick(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.icon3 = 0;
        Refresh(true, false, true);
    }

    void OnThumbIcon4RightClick(int obj)
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.icon4 = 0;
        Refresh(true, false, true);
    }

    /// <summary>
    /// An index other than 0 to 4 changes no slot. Resetting to -1 makes later picker results
    /// change nothing until another icon is clicked.
    /// </summary>
    void OnSignalPickerReturn(int signalId)
    {
        if (blueprint == null)
        {
            return;
        }
        if (icon_picking_idx == 0)
        {
            blueprint.icon0 = signalId;
        }
        else if (icon_picking_idx == 1)
        {
            blueprint.icon1 = signalId;
        }
        else if (icon_picking_idx == 2)
        {
            blueprint.icon2 = signalId;
        }
        else if (icon_picking_idx == 3)
        {
            blueprint.icon3 = signalId;
        }
        else if (icon_picking_idx == 4)
        {
            blueprint.icon4 = signalId;
        }
        icon_picking_idx = -1;
        Refresh(true, false, true);
    }

    /// <summary>
    /// Browser and Paste modes remove the buildings from the blueprint data directly, and Paste
    /// then makes its tool re-evaluate the changed blueprint. Copy mode removes through the copy
    /// tool, and only while it is active. A full Refresh then recounts the rows.
    /// </summary>
    public void OnItemRemove(int itemId)
    {
        if (blueprint == null)
        {
            return;
        }
        if (usage == EUsage.Browser || usage == EUsage.Paste)
        {
            blueprint.RemoveBuildings(itemId);
            if (usage == EUsage.Paste)
            {
                pasteBuildTool.ForceDetermineBP();
            }
        }
        else if (usage == EUsage.Copy)
        {
            if (copyBuildTool.active)
            {
                copyBuildTool.RemoveByItemProto(itemId);
            }
        }
        Refresh(true, true, true);
    }

    /// <summary>
    /// Copies the full encoded string, not the 256-character preview shown in the panel.
    /// </summary>
    void OnCopyClick()
    {
        if (blueprint == null)
        {
            return;
        }
        GUIUtility.systemCopyBuffer = blueprint.ToBase64StringBuilder().ToString();
        VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
    }

    /// <summary>
    /// The clipboard is decoded into a fresh object, and the shown blueprint is freed and replaced
    /// only when the decode gives a valid blueprint. Otherwise the current blueprint stays as it
    /// was and an error sound plays.
    /// </summary>
    void OnPasteClick()
    {
        if (blueprint == null)
        {
            return;
        }
        string str = GUIUtility.systemCopyBuffer;
        if (string.IsNullOrEmpty(str))
        {
            return;
        }
        BlueprintData tmpMd = new BlueprintData();
        tmpMd.FromBase64String(str);
        if (tmpMd.isValid)
        {
            blueprint.Free();
            blueprint = tmpMd;
            VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
            Refresh(false, true, true);
            return;
        }
        VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
    }

    /// <summary>
    /// An empty originalPath takes newPath, so a new blueprint is written straight to its target.
    /// Example: originalPath "a/old" and newPath "b/new" write "a/old.txt", create folder "b" if
    /// needed, and move the file to "b/new.txt".
    /// </summary>
    void OnSaveChangesClick()
    {
        if (blueprint == null)
        {
            return;
        }
        if (blueprint != null && blueprint.isValid)
        {
            if (string.IsNullOrEmpty(originalPath))
            {
                originalPath = newPath;
            }
            if (string.IsNullOrEmpty(newPath))
            {
                newPath = originalPath;
            }
            string originalDir = GameConfig.blueprintFolder + originalPath + ".txt";
            string targetDir = GameConfig.blueprintFolder + newPath + ".txt";
            // The blueprint is written to its old file first and then moved. The move overwrites
            // any existing file at the target; a change of case alone renames the same file.
            if (!string.IsNullOrEmpty(originalPath))
            {
                blueprint.SaveBlueprintData(originalDir);
                // The comparison is ordinal and case-sensitive, unlike the case-insensitive check
                // in Refresh, so a change of case alone still goes through File.Move.
                if (!originalPath.Equals(newPath))
                {
                    FileInfo fileInfo = new FileInfo(targetDir);
                    if (!Directory.Exists(fileInfo.Directory.FullName))
                    {
                        Directory.CreateDirectory(fileInfo.Directory.FullName);
                    }
                    File.Move(originalDir, targetDir, true);
                }
                originalPath = newPath;
                if (browser != null && usage == EUsage.Browser)
                {
                    // With no slash, LastIndexOf returns -1 and the substring is empty, so the
                    // browser opens at the blueprint folder root.
                    int num1 = newPath.LastIndexOf('/');
                    string str3 = newPath.Substring(0, num1 + 1);
                    string str4 = originalPath;
                    // The panel is closed, the browser is pointed at the target folder, and the
                    // blueprint is reloaded from the saved file before reopening. The panel then
                    // shows what is on disk, and the close frees the old Browser-mode blueprint.
                    _Close();
                    browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
                    string str2 = GameConfig.blueprintFolder + str4 + ".txt";
                    SetBlueprint(BlueprintData.CreateFromFile(str2), str2);
                    _Open();
                }
                else if (browser != null && usage == EUsage.Copy)
                {
                    int num1 = newPath.LastIndexOf('/');
                    string str3 = newPath.Substring(0, num1 + 1);
                    if (browser.active)
                    {
                        browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
                    }
                    else
                    {
                        browser.openPath = GameConfig.blueprintFolder + str3;
                        browser._Open();
                    }
                }
            }
            VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
        }
    }

    /// <summary>
    /// Deletes the file at originalPath, sends the browser to that file's folder, and closes the
    /// panel. In Copy mode the browser is opened there if it is closed.
    /// </summary>
    void OnDeleteClick()
    {
        if (blueprint == null)
        {
            return;
        }
        File.Delete(GameConfig.blueprintFolder + originalPath + ".txt");
        if (browser != null && usage == EUsage.Browser)
        {
            int num1 = originalPath.LastIndexOf('/');
            string str3 = originalPath.Substring(0, num1 + 1);
            browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
        }
        else if (browser != null && usage == EUsage.Copy)
        {
            int num1 = originalPath.LastIndexOf('/');
            string str3 = originalPath.Substring(0, num1 + 1);
            if (browser.active)
            {
                browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
            }
            else
            {
                browser.openPath = GameConfig.blueprintFolder + str3;
                browser._Open();
            }
        }
        _Close();
        VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
    }

    /// <summary>
    /// Writes the blueprint to newPath, overwriting any file there, and treats that path as the
    /// original from then on. The browser is moved to, or opened at, the target folder. Only a
    /// successful save in Copy mode, or in Paste mode when the paste tool was opened from a copy,
    /// notifies the game scenario.
    /// </summary>
    void OnSaveClick()
    {
        if (blueprint != null && blueprint.isValid)
        {
            if (string.IsNullOrEmpty(originalPath))
            {
                originalPath = newPath;
            }
            if (string.IsNullOrEmpty(newPath))
            {
                VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
                return;
            }
            originalPath = newPath;
            bool flag = blueprint.SaveBlueprintData(GameConfig.blueprintFolder + newPath + ".txt");
            
            if (browser != null && usage == EUsage.Browser)
            {
                int num1 = newPath.LastIndexOf('/');
                string str3 = newPath.Substring(0, num1 + 1);
                browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
            }
            else if (browser != null && usage == EUsage.Copy)
            {
                int num1 = newPath.LastIndexOf('/');
                string str3 = newPath.Substring(0, num1 + 1);
                if (browser.active)
                {
                    browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
                }
                else
                {
                    browser.openPath = GameConfig.blueprintFolder + str3;
                    browser._Open();
                }
            }
            else if (browser != null && usage == EUsage.Paste)
            {
                int num1 = newPath.LastIndexOf('/');
                string str3 = newPath.Substring(0, num1 + 1);
                if (browser.active)
                {
                    browser.SetCurrentDirectory(GameConfig.blueprintFolder + str3);
                }
                else
                {
                    browser.openPath = GameConfig.blueprintFolder + str3;
                    browser._Open();
                }
            }

            VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
            if (flag)
            {
                if (usage == EUsage.Copy || (usage == EUsage.Paste && pasteBuildTool.openFromCopy))
                {
                    if (GameMain.gameScenario != null)
                    {
                        GameMain.gameScenario.NotifyOnSaveOwnBluePrint();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copy mode with an active copy tool and a non-empty blueprint passes the path and switches
    /// the tool straight to pasting; an empty blueprint gives an error sound. Browser mode, when
    /// input allows building, opens paste mode with this blueprint and closes the browser.
    /// </summary>
    void OnUseClick()
    {
        if (blueprint == null)
        {
            return;
        }
        if (usage == EUsage.Copy)
        {
            if (copyBuildTool.active)
            {
                if (!blueprint.isEmpty)
                {
                    copyBuildTool.blueprintPath = GameConfig.blueprintFolder + newPath + ".txt";
                    copyBuildTool.UseToPasteNow();
                    VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
                    return;
                }
                VFAudio.Create("ui-error", null, Vector3.zero, true, 1, -1, -1L);
                return;
            }
        }
        else if (usage == EUsage.Browser)
        {
            if (VFInput.readyToBuild)
            {
                if (BlueprintData.IsNullOrEmpty(blueprint))
                {
                    return;
                }
                GameMain.mainPlayer.controller.OpenBlueprintPasteMode(blueprint, GameConfig.blueprintFolder + newPath + ".txt");
                browser._Close();
            }
        }
    }

    /// <summary>
    /// Copy and Paste modes empty the player's hand, close their tool and close the build action.
    /// Browser mode only plays the click sound.
    /// </summary>
    void OnQuitClick()
    {
        if (usage == EUsage.Copy)
        {
            player.SetHandItems(0, 0, 0);
            copyBuildTool._Close();
            playerController.actionBuild.Close();
        }
        else if (usage == EUsage.Paste)
        {
            player.SetHandItems(0, 0, 0);
            pasteBuildTool._Close();
            playerController.actionBuild.Close();
        }
        VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
    }

    /// <summary>
    /// Empties the blueprint's contents but keeps the object. forModify false then reloads the text
    /// fields from it. In Copy mode the copy tool is reset as well.
    /// </summary>
    void OnResetClick()
    {
        if (blueprint == null)
        {
            return;
        }
        blueprint.ResetContentAsEmpty();
        Refresh(false, true, true);
        if (usage == EUsage.Copy)
        {
            copyBuildTool.ResetBlueprint();
        }
        VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
    }

    /// <summary>
    /// Re-checks each row's "enough items" mark against the player's current stock. Copy mode is
    /// skipped because SetComponentItem always marks its rows as enough there.
    /// </summary>
    public void OnPlayerPackageChange()
    {
        if (usage == EUsage.Copy)
        {
            return;
        }
        foreach (UIBlueprintComponentItem cpntItm in componentItems)
        {
            cpntItm.SetEnoughDisplay(player.package.GetItemCount(cpntItm.itemId) >= cpntItm.itemCount);
        }
    }
}
