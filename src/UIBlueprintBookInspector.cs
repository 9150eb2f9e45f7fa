/*
 * Shows and edits a blueprint book, which is a folder under GameConfig.blueprintFolder, together
 * with its header (description and up to five icon ids). ResetOriginalPath turns a full folder
 * path into a relative path, loads the header and opens the panel, or closes it when the path is
 * unusable. Input and icon events update newPath or the header, and each one calls RefreshInfo,
 * which checks the path, redraws the thumbnail and error tips, and enables the save button. Saving
 * writes the header and renames the folder, and deleting removes the folder after a confirmation
 * box. Both then point the browser at the parent folder.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class UIBlueprintBookInspector : ManualBehaviour
{
    [NonSerialized]
    public string originalPath;
    [NonSerialized]
    public string newPath;

    /// <summary>
    /// Header of the open book. It is null whenever no book is loaded, and every handler returns
    /// early in that case.
    /// </summary>
    private BlueprintBookHeader header;

    [NonSerialized]
#pragma warning disable CS0414 // The field 'UIBlueprintBookInspector.pathErrored' is assigned but its value is never used
    public bool pathErrored = false;
#pragma warning restore CS0414 // The field 'UIBlueprintBookInspector.pathErrored' is assigned but its value is never used

    [SerializeField]
    public UIGame uiGame;
    [SerializeField]
    public UIBlueprintBrowser browser;

    [SerializeField]
    public RectTransform rectTrans;


    [SerializeField]
    public RectTransform group1;

    [SerializeField]
    public InputField savePathInput;

    [SerializeField]
    public InputField descTextInput;

    [SerializeField]
    public Text thumbShortText;

    [SerializeField]
    public Image thumbIconImage0;

    [SerializeField]
    public Image thumbIconImage1;

    [SerializeField]
    public Image thumbIconImage2;

    [SerializeField]
    public Image thumbIconImage3;

    [SerializeField]
    public Image thumbIconImage4;

    /// <summary>
    /// Looked up from the matching thumbIconImage objects in _OnCreate, so the images must carry a
    /// UIButton before events are registered.
    /// </summary>
    UIButton thumbIconButton0;
    UIButton thumbIconButton1;
    UIButton thumbIconButton2;
    UIButton thumbIconButton3;
    UIButton thumbIconButton4;


    [SerializeField]
    public GameObject savePathErrorTip;

    [SerializeField]
    public Text savePathErrorText;

    [SerializeField]
    public Text savePathStateText;

    [SerializeField]
    public GameObject descTextErrorTip;

    [SerializeField]
    public Button saveChangesButton;

    [SerializeField]
    public Button deleteButton;


    [SerializeField]
    public Sprite iconNeededSprite;


#pragma warning restore CS0169, CS0649, CS0414

    /// <summary>
    /// Confirmation box for a pending delete, with the folder it targets. Both are cleared by
    /// DoDeleteBook, CancelDelete or _OnClose.
    /// </summary>
    UIMessageBox del_box;
    string del_full_path = "";

    protected override void _OnCreate()
    {
        thumbIconButton0 = thumbIconImage0.GetComponent<UIButton>();
        thumbIconButton1 = thumbIconImage1.GetComponent<UIButton>();
        thumbIconButton2 = thumbIconImage2.GetComponent<UIButton>();
        thumbIconButton3 = thumbIconImage3.GetComponent<UIButton>();
        thumbIconButton4 = thumbIconImage4.GetComponent<UIButton>();
    }
    protected override void _OnDestroy() { }

    protected override bool _OnInit()
    {
        originalPath = "";
        newPath = "";
        header = null;
        return true;
    }

    protected override void _OnFree() { }

    /// <summary>
    /// Adds one handler per control. _OnUnregEvent must undo every handler added here, or repeated
    /// registration would fire handlers more than once.
    /// </summary>
    protected override void _OnRegEvent()
    {
        savePathInput.onEndEdit.AddListener(OnSavePathEndEdit);
        saveChangesButton.onClick.AddListener(OnSaveChangesClick);
        deleteButton.onClick.AddListener(OnDeleteClick);
        descTextInput.onEndEdit.AddListener(OnDescTextEndEdit);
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

    /// <summary>
    /// RemoveAllListeners drops every listener on those controls, including any added outside this
    /// class, while the UIButton events remove only these handlers.
    /// </summary>
    protected override void _OnUnregEvent()
    {
        savePathInput.onEndEdit.RemoveAllListeners();
        saveChangesButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();
        descTextInput.onEndEdit.RemoveAllListeners();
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

    protected override void _OnOpen() { }
    /// <summary>
    /// Clears the loaded book and closes any popup it owns, so a later icon pick or delete
    /// confirmation cannot act on a stale path.
    /// </summary>
    protected override void _OnClose()
    {
        originalPath = "";
        newPath = "";
        header = null;
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        if (del_box != null)
        {
            // Fires the first-button response, registered as CancelDelete in OnDeleteClick, so a
            // pending delete is dropped rather than left waiting.
            del_box.OnButton1Click();
            del_box = null;
        }
    }


    /// <summary>
    /// Set by the end-edit handlers so the fields are rewritten from the normalized state one frame
    /// after the user finishes editing.
    /// </summary>
    bool refreshInputNextFrame = false;
    protected override void _OnUpdate()
    {
        if (refreshInputNextFrame)
        {
            refreshInputNextFrame = false;
            RefreshInfo(false);
        }
    }

    /// <summary>
    /// Null or empty input, a path outside the blueprint root, the root itself, or a missing folder
    /// all clear the state and close the panel.
    /// </summary>
    public void ResetOriginalPath(string _fullpath)
    {
        if (string.IsNullOrEmpty(_fullpath))
        {
            originalPath = "";
            newPath = "";
            header = null;
            if (active)
                _Close();
            return;
        }
        // Relative path = full path minus the root prefix. With a root of length 6, a full path of
        // length 6 or less yields "" and closes the panel.
        string root = GameConfig.blueprintFolder;
        root = CommonUtils.SlashDirectory(root);
        int rootlen = root.Length;
        string rel = "";
        _fullpath = CommonUtils.SlashDirectory(_fullpath);
        if (_fullpath.Length <= rootlen)
        {
            rel = "";
        }
        else
        {
            string prefix = _fullpath.Substring(0, rootlen);
            string left = _fullpath.Substring(rootlen, _fullpath.Length - rootlen);
            // The prefix is matched ignoring case, and a path under another root also gives "".
            if (prefix.Equals(root, StringComparison.OrdinalIgnoreCase))
            {
                rel = left;
            }
            else
            {
                rel = "";
            }
        }
        originalPath = rel;

        if (string.IsNullOrEmpty(originalPath))
        {
            originalPath = "";
            newPath = "";
            header = null;
            if (active)
                _Close();
            return;
        }
        originalPath = CommonUtils.SlashDirectory(originalPath);
        // The relative path is appended straight onto blueprintFolder, so the existence check
        // depends on that concatenation forming a full path.
        if (!Directory.Exists(GameConfig.blueprintFolder + originalPath))
        {
            originalPath = "";
            newPath = "";
            header = null;
            if (active)
                _Close();
            return;
        }
        // Strips up to two trailing '/' characters, so "A/B/" becomes "A/B" before it serves as
        // originalPath and newPath.
        if (originalPath[originalPath.Length - 1] == '/')
        {
            originalPath = originalPath.Substring(0, originalPath.Length - 1);
        }
        if (originalPath[originalPath.Length - 1] == '/')
        {
            originalPath = originalPath.Substring(0, originalPath.Length - 1);
        }

        newPath = originalPath;
        header = new BlueprintBookHeader();
        header.LoadFromConfig(originalPath);
        RefreshInfo(false);
        if (!active)
            _Open();
    }

    /// <summary>
    /// With forModify false, the inputs are overwritten from newPath and header.desc. With true,
    /// the user's text is left in place while errors are checked.
    /// </summary>
    public void RefreshInfo(bool forModify = false)
    {
        if (header == null)
        {
            Debug.LogError("header is null");
            thumbShortText.text = "";
            return;
        }
        SetThumbnailLayout();


        if (!forModify)
        {
            savePathInput.text = newPath;
            descTextInput.text = header.desc;
        }

        bool error = false;

        // Path checks in order: empty, over 100 characters, more than 5 segments, then an empty or
        // invalid segment. Any failure shows the path error tip and disables saving.
        newPath = newPath.Trim();
        var ns = "";
        if (string.IsNullOrEmpty(newPath))
        {
            error = true;
            savePathErrorTip.SetActive(true);
            savePathErrorText.text = Localization.Translate("蓝图无路径名称");
            thumbShortText.text = "";
        }
        else if (newPath.Length > 100)
        {
            error = true;
            savePathErrorTip.SetActive(true);
            savePathErrorText.text = Localization.Translate("蓝图路径名称太长");
            thumbShortText.text = "";
        }
        else
        {
            // Example: "a\\b//c" becomes "a/b//c", then "a/b/c", which gives 3 segments. "a///b"
            // becomes "a//b", leaves an empty segment and is flagged invalid.
            newPath = newPath.Replace("\\", "/");
            newPath = newPath.Replace("//", "/");
            char[] splitter = { '/' };
            var words = newPath.Split(splitter, StringSplitOptions.None);
            if (words.Length < 1)
            {
                error = true;
                savePathErrorTip.SetActive(true);
                savePathErrorText.text = Localization.Translate("蓝图无路径名称");
                thumbShortText.text = "";
            }
            else if (words.Length > 5)
            {
                error = true;
                savePathErrorTip.SetActive(true);
                savePathErrorText.text = Localization.Translate("蓝图路径名称太长");
                thumbShortText.text = "";
            }
            else
            {
                // Each segment is trimmed and rejoined into ns with '/'. On an empty segment the
                // loop breaks, leaving ns partial, but ns is only used when there is no error.
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim();
                    ns += words[i];
                    if (i < words.Length - 1)
                    {
                        ns += "/";
                    }
                    if (string.IsNullOrEmpty(words[i]))
                    {
                        error = true;
                        savePathErrorTip.SetActive(true);
                        savePathErrorText.text = Localization.Translate("蓝图无效路径名称");
                        break;
                    }
                    if (!CommonUtils.IsValidDirectoryName(words[i]))
                    {
                        error = true;
                        savePathErrorTip.SetActive(true);
                        savePathErrorText.text = Localization.Translate("蓝图无效路径名称");
                    }
                }
                // The thumbnail label is the last segment, cut to its first 40 characters when it
                // has 40 or more.
                var short_name = words.Length == 0 ? "" : words[words.Length - 1];
                if (short_name.Length < 40)
                {
                    thumbShortText.text = short_name;
                }
                else
                {
                    thumbShortText.text = short_name.Substring(0, 40);
                }
            }
        }
        // An existing folder at a different path counts as a collision. Matching the original path
        // ignoring case does not, so a case-only rename is allowed here.
        if (!newPath.Equals(originalPath, StringComparison.OrdinalIgnoreCase)
            && Directory.Exists(GameConfig.blueprintFolder + newPath))
        {
            error = true;
            savePathErrorTip.SetActive(true);
            savePathErrorText.text = Localization.Translate("蓝图集路径重复");
        }
        if (!error)
        {
            savePathErrorTip.SetActive(false);
            savePathErrorText.text = "";
            // Only a valid path replaces newPath with the trimmed rejoined form, e.g. " a / b "
            // becomes "a/b".
            newPath = ns;
            if (newPath.Equals(originalPath, StringComparison.OrdinalIgnoreCase))
            {
                savePathStateText.text = Localization.Translate("文件路径未改变");
            }
            else if (!Directory.Exists(GameConfig.blueprintFolder + newPath))
            {
                savePathStateText.text = Localization.Translate("将另存为新蓝图集");
            }
        }
        else
        {
            savePathStateText.text = "";
        }

        // A description over 1000 characters shows its own tip and also blocks saving, independent
        // of the path checks.
        bool descOverFlowing = false;
        if (header.desc.Length > 1000)
        {
            descOverFlowing = true;
            descTextErrorTip.SetActive(true);
        }
        else
        {
            descTextErrorTip.SetActive(false);
        }
        saveChangesButton.interactable = !error && !descOverFlowing;
    }

    /// <summary>
    /// Validates at once without touching the input, then rewrites the input with the normalized
    /// path on the next frame through _OnUpdate.
    /// </summary>
    void OnSavePathEndEdit(string str)
    {
        newPath = str.Trim();
        RefreshInfo(true);
        refreshInputNextFrame = true;
    }

    void OnDescTextEndEdit(string str)
    {
        if (header == null) return;
        header.desc = str;
        RefreshInfo(true);
        refreshInputNextFrame = true;
    }
    
    /// <summary>
    /// Writes the header under the original path first. Then, when the target folder does not
    /// exist, it creates the target's parent and moves the folder there. When the target already
    /// exists, only the header is saved.
    /// </summary>
    void OnSaveChangesClick()
    {
        if (header == null) return;
        var originFullPath = GameConfig.blueprintFolder + originalPath;
        var newFullPath = GameConfig.blueprintFolder + newPath;
        if (Directory.Exists(GameConfig.blueprintFolder + originalPath))
        {
            header.SaveToConfig(originalPath);
        }
        // An existing target that equals the original full path, ignoring case, is the
        // unchanged-path case and plays the normal click.
        if (Directory.Exists(newFullPath))
        {
            //! collision of new path
            if (!newFullPath.Equals(originFullPath, StringComparison.OrdinalIgnoreCase))
                VFAudio.Create("ui-error");
            else
                VFAudio.Create("ui-click-1");
        }
        else
        {
            try
            {
                var info = new DirectoryInfo(newFullPath);
                var newParent = info.Parent.FullName;
                if (!Directory.Exists(newParent))
                    Directory.CreateDirectory(newParent);
                // originalPath advances only after a successful move. On failure it keeps the old
                // folder, which is then reopened below.
                Directory.Move(originFullPath, newFullPath);
                originalPath = newPath;
                VFAudio.Create("ui-click-1");
            }
            catch
            {
                VFAudio.Create("ui-error");
            }
        }
        // Captured before _Close, since closing clears originalPath in _OnClose. The captured full
        // path then reloads the book through ResetOriginalPath.
        var newinfo = new DirectoryInfo(GameConfig.blueprintFolder + originalPath);
        var parent_full_path = newinfo.Parent.FullName;

        _Close();
        if (browser.active)
        {
            browser.SetCurrentDirectory(parent_full_path);
        }
        ResetOriginalPath(newinfo.FullName);
    }

    /// <summary>
    /// Stores the target path because the deletion runs later, from the message box callback.
    /// Nothing happens if the folder is already gone.
    /// </summary>
    void OnDeleteClick()
    {
        if (header == null) return;
        del_full_path = GameConfig.blueprintFolder + originalPath;
        if (Directory.Exists(del_full_path))
        {
            var info = new DirectoryInfo(del_full_path);
            var msg = string.Format(Localization.Translate("删除蓝图集提示"),
                info.Name);
            del_box = UIMessageBox.Show(Localization.Translate("删除蓝图集"),
                msg, Localization.Translate("取消"), Localization.Translate("删除"),
                2, new UIMessageBox.Response(CancelDelete),
                new UIMessageBox.Response(DoDeleteBook));
        }
    }

    /// <summary>
    /// Deletes the folder recursively with its contents and moves the browser to the parent. Any
    /// exception only plays the error sound, and the pending state is cleared either way.
    /// </summary>
    void DoDeleteBook()
    {
        try
        {
            var info = new DirectoryInfo(del_full_path);
            var parent_path = info.Parent.FullName;
            VFAudio.Create("ui-click-1");
            Directory.Delete(del_full_path, true);
            if (browser.active)
            {
                browser.SetCurrentDirectory(parent_path);
            }
        }
        catch
        {
            VFAudio.Create("ui-error");
        }
        del_box = null;
        del_full_path = "";
    }

    /// <summary>
    /// Clears the pending delete so a later close does not act on it.
    /// </summary>
    void CancelDelete() {
        del_box = null;
        del_full_path = "";
    }

    void SetThumbnailLayout()
    {
        if (header == null) return;
        SetIconsLayout();
        SetImageIcon(thumbIconImage0, header.icon0);
        SetImageIcon(thumbIconImage1, header.icon1);
        SetImageIcon(thumbIconImage2, header.icon2);
        SetImageIcon(thumbIconImage3, header.icon3);
        SetImageIcon(thumbIconImage4, header.icon4);
    }


    /// <summary>
    /// Only three icon slots are shown: two side by side at y -21 (x -18 and 22) and one above at
    /// (2, 19), each 40×40. Slots 3 and 4 get width 0 and are hidden.
    /// </summary>
    void SetIconsLayout()
    {
        if (header == null) return;
        var rct4 = thumbIconImage0.rectTransform;
        var rct5 = thumbIconImage1.rectTransform;
        var rct6 = thumbIconImage2.rectTransform;
        var rct7 = thumbIconImage3.rectTransform;
        var rct8 = thumbIconImage4.rectTransform;
        SetIconRect(rct4, -18, -21, 40);
        SetIconRect(rct5, 22, -21, 40);
        SetIconRect(rct6, 2, 19, 40);
        SetIconRect(rct7, 0, 0, 0);
        SetIconRect(rct8, 0, 0, 0);
    }

    /// <summary>
    /// A width of zero or less deactivates the icon, and position and size are then left as they
    /// were.
    /// </summary>
    void SetIconRect(RectTransform rct, int x, int y, int w)
    {
        bool active = (w > 0);
        rct.gameObject.SetActive(active);
        if (active)
        {
            rct.anchoredPosition = new Vector2(x, y);
            rct.sizeDelta = new Vector2(w, w);
        }
    }

    /// <summary>
    /// Icon id 0 means no icon and shows iconNeededSprite, which is also used when the signal
    /// lookup returns no sprite.
    /// </summary>
    void SetImageIcon(Image image, int icon)
    {
        if (icon == 0)
        {
            image.sprite = iconNeededSprite;
        }
        else
        {
            var sprt = LDB.signals.IconSprite(icon);
            if (sprt == null) sprt = iconNeededSprite;
            image.sprite = sprt;
        }
    }

    /// <summary>
    /// Slot awaiting a picker result, or -1 when none. Each thumbnail click sets it before opening
    /// the picker, so OnItemPickerReturn knows which header icon to write.
    /// </summary>
    int icon_picking_idx = -1;
    /// <summary>
    /// Toggles the item picker: a click while it is open closes it, otherwise it opens at a fixed
    /// screen position with OnItemPickerReturn as callback.
    /// </summary>
    void OnThumbIcon0Click(int obj)
    {
        if (header == null) return;
        icon_picking_idx = 0;
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup(new Vector2(50f, 350f), new Action<ItemProto>(OnItemPickerReturn));
        }
    }
    void OnThumbIcon1Click(int obj)
    {
        if (header == null) return;
        icon_picking_idx = 1;
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup(new Vector2(50f, 350f), new Action<ItemProto>(OnItemPickerReturn));
        }
    }
    void OnThumbIcon2Click(int obj)
    {
        if (header == null) return;
        icon_picking_idx = 2;
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup(new Vector2(50f, 350f), new Action<ItemProto>(OnItemPickerReturn));
        }
    }
    void OnThumbIcon3Click(int obj)
    {
        if (header == null) return;
        icon_picking_idx = 3;
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup(new Vector2(50f, 350f), new Action<ItemProto>(OnItemPickerReturn));
        }
    }
    void OnThumbIcon4Click(int obj)
    {
        if (header == null) return;
        icon_picking_idx = 4;
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup(new Vector2(50f, 350f), new Action<ItemProto>(OnItemPickerReturn));
        }
    }


    /// <summary>
    /// Right-click clears the slot to 0, which shows the placeholder. RefreshInfo then rewrites
    /// both inputs from the stored state.
    /// </summary>
    private void OnThumbIcon0RightClick(int obj)
    {
        if (header == null) return;
        header.icon0 = 0;
        RefreshInfo();
    }
    private void OnThumbIcon1RightClick(int obj)
    {
        if (header == null) return;
        header.icon1 = 0;
        RefreshInfo();
    }
    private void OnThumbIcon2RightClick(int obj)
    {
        if (header == null) return;
        header.icon2 = 0;
        RefreshInfo();
    }
    private void OnThumbIcon3RightClick(int obj)
    {
        if (header == null) return;
        header.icon3 = 0;
        RefreshInfo();
    }
    private void OnThumbIcon4RightClick(int obj)
    {
        if (header == null) return;
        header.icon4 = 0;
        RefreshInfo();
    }

    /// <summary>
    /// A null item stores 0, which clears the slot. An index outside 0–4 changes no icon.
    /// </summary>
    void OnItemPickerReturn(ItemProto itemProto)
    {
        if (header == null) return;
        // If the folder vanished while the picker was open, the pick is ignored and
        // icon_picking_idx keeps its value.
        if (!Directory.Exists(GameConfig.blueprintFolder + originalPath))
            return;
        var iconId = 0;
        if (itemProto != null)
            iconId = itemProto.ID;
        if (icon_picking_idx == 0)
            header.icon0 = iconId;
        else if (icon_picking_idx == 1)
            header.icon1 = iconId;
        else if (icon_picking_idx == 2)
            header.icon2 = iconId;
        else if (icon_picking_idx == 3)
            header.icon3 = iconId;
        else if (icon_picking_idx == 4)
            header.icon4 = iconId;
        icon_picking_idx = -1;
        RefreshInfo();
    }

}
