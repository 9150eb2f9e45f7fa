/*
 * Shows the blueprint folder tree under GameConfig.blueprintFolder as a breadcrumb address bar
 * above a grid of folder and .txt file tiles. The browser can create files and folders, move up a
 * level, and switch to copy mode. SetCurrentDirectory is the hub: opening the browser, the up
 * button, the new-file and new-folder buttons and folder double-clicks in the tiles all go through
 * it, and it rebuilds every breadcrumb and tile from disk. Breadcrumb and tile objects are pooled.
 * Changing folders or closing only closes or frees them, and _OnFree is where they are destroyed.
 * currentRelativePath, currentDirectoryInfo and addrDepth describe the shown folder and are reset
 * on close. openPath is a one-shot request that the next open consumes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIBlueprintBrowser : ManualBehaviour
{
    /// <summary>
    /// Normalised through CommonUtils.SlashDirectory in _OnCreate. rootPathLen caches its length so
    /// that _set_current_path_by_fullpath can split a full path into the root prefix and the
    /// remainder.
    /// </summary>
    public string rootPath = "";
    /// <summary>
    /// The part of the shown folder's path after rootPath, where empty means the root itself.
    /// SetCurrentDirectory splits it on "/" only to build the breadcrumbs.
    /// </summary>
    public string currentRelativePath = "";
    /// <summary>
    /// Folder to show on the next open. OnCutButtonClick sets it so the browser can return to the
    /// same folder, and _OnOpen clears it once it is used.
    /// </summary>
    public string openPath = "";

    private static string[] splitter = new string[] { "/" };

    [NonSerialized] public DirectoryInfo rootPathInfo;
    [NonSerialized] public DirectoryInfo currentDirectoryInfo;

    [SerializeField] public RectTransform rectTrans;
    [SerializeField] public RectTransform addrTrans;
    [SerializeField] public ScrollRect browserScroll;
    [SerializeField] public RectTransform contentTrans;
    [SerializeField] public Text emptyTipText;

    [SerializeField] public Button   cutButton;
    [SerializeField] public Button   newFileButton;
    [SerializeField] public Button   newFolderButton;
    [SerializeField] public Button   upLevelButton;

    [SerializeField] public UIBlueprintAddrItem addrItemPrefab;
    [SerializeField] public UIBlueprintFileItem fileItemPrefab;
    [NonSerialized] public List<UIBlueprintAddrItem> addrItems;
    [NonSerialized] public List<UIBlueprintFileItem> fileItems;

    [SerializeField] public UIBlueprintInspector inspector;
    [SerializeField] public UIBlueprintBookInspector boolInspector;
    [SerializeField] public GameObject corruptTip;

    private int rootPathLen;
    /// <summary>
    /// Number of path segments below the root, which is 0 at the root. OnNewFolderButtonClick uses
    /// it to cap nesting.
    /// </summary>
    private int addrDepth;

    #region MonoBehaviour Methods
    protected override void _OnCreate()
    {
        this.rootPath = GameConfig.blueprintFolder;
        this.rootPath = CommonUtils.SlashDirectory(this.rootPath);
        this.rootPathInfo = new DirectoryInfo(this.rootPath);
        this.rootPathLen = this.rootPath.Length;
        // The root must exist before SetCurrentDirectory enumerates it, because
        // Directory.GetDirectories throws on a missing folder.
        if (!Directory.Exists(this.rootPath))
        {
            Directory.CreateDirectory(this.rootPath);
        }
        this.addrItems = new List<UIBlueprintAddrItem>();
        this.fileItems = new List<UIBlueprintFileItem>();
        this.inspector._Create();
        this.boolInspector._Create();
    }
    protected override void _OnDestroy()
    {
        this.inspector._Destroy();
        this.boolInspector._Destroy();
        this.rootPath = null;
        this.rootPathInfo = null;
        this.addrItems = null;
        this.fileItems = null;
    }
    protected override bool _OnInit()
    {
        this.inspector._Init(this.data);
        this.boolInspector._Init(this.data);
        return true;
    }
    /// <summary>
    /// Pooled items are destroyed here. _OnClose and folder changes only close or free them, so the
    /// lists keep growing to the largest count ever shown.
    /// </summary>
    protected override void _OnFree()
    {
        for (int i = 0; i < this.addrItems.Count; i++)
        {
            this.addrItems[i]._Destroy();
            this.addrItems[i] = null;
        }
        this.addrItems.Clear();
        for (int i = 0; i < this.fileItems.Count; i++)
        {
            this.fileItems[i]._Destroy();
            this.fileItems[i] = null;
        }
        this.fileItems.Clear();
        this.inspector._Free();
        this.boolInspector._Free();
    }
    protected override void _OnRegEvent()
    {
        this.cutButton.onClick.AddListener(OnCutButtonClick);
        this.newFileButton.onClick.AddListener(OnNewFileButtonClick);
        this.newFolderButton.onClick.AddListener(OnNewFolderButtonClick);
        this.upLevelButton.onClick.AddListener(OnUpLevelButtonClick);
    }
    protected override void _OnUnregEvent()
    {
        this.cutButton.onClick.RemoveAllListeners();
        this.newFileButton.onClick.RemoveAllListeners();
        this.newFolderButton.onClick.RemoveAllListeners();
        this.upLevelButton.onClick.RemoveAllListeners();
    }
    protected override void _OnOpen()
    {
        // Moves the panel last among its siblings so it draws over them.
        this.rectTrans.SetAsLastSibling();
        this.browserScroll.normalizedPosition = Vector2.zero;
        if (string.IsNullOrEmpty(this.openPath))
        {
            this.SetCurrentDirectory(this.rootPath);
        }
        else
        {
            this.SetCurrentDirectory(this.openPath);
        }
        // Cleared so that a later plain open starts from the root rather than the remembered
        // folder.
        this.openPath = "";
    }
    protected override void _OnClose()
    {
        // Items are closed and freed but stay in the pool lists for reuse.
        this.currentRelativePath = "";
        this.currentDirectoryInfo = null;
        this.addrDepth = 0;
        this.ClearAddrItems();
        this.ClearFileItems();
        this.corruptTip.SetActive(false);
        this.inspector._Close();
        this.boolInspector._Close();
    }
    protected override void _OnUpdate()
    {
        foreach (var fileItem in this.fileItems)
        {
            fileItem._Update();
        }
        this.inspector._Update();
        this.boolInspector._Update();
    }
    #endregion

    #region MB Methods
    /// <summary>
    /// Returns the first breadcrumb that is not active, which means one that ClearAddrItems closed.
    /// Otherwise it clones the prefab under the prefab's own parent. Breadcrumbs are created and
    /// initialised once, at clone time, because clearing only closes them.
    /// </summary>
    UIBlueprintAddrItem GetOrCreateAddrItem()
    {
        for (int i = 0; i < this.addrItems.Count; i++)
        {
            if (!this.addrItems[i].active)
            {
                return this.addrItems[i];
            }
        }
        UIBlueprintAddrItem addrItem = GameObject.Instantiate<UIBlueprintAddrItem>(this.addrItemPrefab, this.addrItemPrefab.transform.parent);
        addrItem._Create();
        addrItem._Init(this.data);
        this.addrItems.Add(addrItem);
        return addrItem;
    }
    void ClearAddrItems()
    {
        for (int i = 0; i < this.addrItems.Count; i++)
        {
            this.addrItems[i]._Close();
        }
    }
    /// <summary>
    /// Reuse is keyed on inited rather than active, because ClearFileItems frees tiles instead of
    /// closing them. A returned tile is not initialised, so callers must call _Init before laying
    /// it out.
    /// </summary>
    UIBlueprintFileItem GetOrCreateFileItem()
    {
        for (int i = 0; i < this.fileItems.Count; i++)
        {
            if (!this.fileItems[i].inited)
            {
                return this.fileItems[i];
            }
        }
        UIBlueprintFileItem fileItem = GameObject.Instantiate<UIBlueprintFileItem>(this.fileItemPrefab, this.fileItemPrefab.transform.parent);
        fileItem._Create();
        this.fileItems.Add(fileItem);
        return fileItem;
    }
    private void ClearFileItems()
    {
        for (int i = 0; i < this.fileItems.Count; i++)
        {
            this.fileItems[i]._Free();
        }
    }

    /// <summary>
    /// Missing paths fall back to the root. For example, with the relative path "A/B/", textSplit
    /// is ["A","B"] and addrDepth is 2. That yields three breadcrumbs: the root, then A, then B,
    /// with only B flagged as the last one. Every call rebuilds everything from disk and closes
    /// both inspectors.
    /// </summary>
    public void SetCurrentDirectory(string fullpath)
    {
        if (!Directory.Exists(this.rootPath))
        {
            Directory.CreateDirectory(this.rootPath);
        }
        // 无效路径
        if (!Directory.Exists(fullpath))
        {
            fullpath = this.rootPath;
        }
        // 计算相对路径
        this._set_current_path_by_fullpath(fullpath);
        string text = this.rootPath + this.currentRelativePath;
        this.currentDirectoryInfo = new DirectoryInfo(text);
        string[] textSplit = this.currentRelativePath.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
        string sumPath = this.rootPath;
        // 清空已有地址项列表
        this.ClearAddrItems();
        this.ClearFileItems();
        this.inspector._Close();
        this.boolInspector._Close();
        this.corruptTip.SetActive(false);
        // 地址栏Icon
        int contentY = 3;
        // 返回首项
        UIBlueprintAddrItem addrItem = this.GetOrCreateAddrItem();
        // The root crumb has empty text, and it is flagged last only when the shown folder is the
        // root.
        contentY = addrItem.SetText(contentY, "", sumPath, (textSplit.Length == 0));
        addrItem._Open();
        // 计算地址深度
        this.addrDepth = textSplit.Length;
        for (int i = 0; i < this.addrDepth; i++)
        {
            // sumPath accumulates segment by segment, so each crumb carries the full path of its
            // own folder.
            sumPath = sumPath + textSplit[i] + "/";
            UIBlueprintAddrItem addrItem2 = this.GetOrCreateAddrItem();
            contentY = addrItem2.SetText(contentY, textSplit[i], sumPath, (textSplit.Length == i + 1));
            addrItem2._Open();
        }
        // 滚动条复位
        this.browserScroll.normalizedPosition = Vector2.zero;
        // Folders are laid out before .txt files. num is one index shared by both loops, so file
        // tiles continue the grid after the folders. num2 ends as the height returned for the last
        // tile. For example, 9 tiles give index 8, and (8/8+1)*120+10 = 250. With no entries num2
        // stays 0 and the empty tip shows.
        string[] dirs = Directory.GetDirectories(text);
        string[] files = Directory.GetFiles(text, "*.txt");
        int num = 0;
        float num2 = 0;
        foreach (var dir in dirs)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(dir);
            var fileItem = this.GetOrCreateFileItem();
            fileItem._Init(this.data);
            num2 = fileItem.SetItemLayout(num++, true, CommonUtils.SlashFilename(dir), directoryInfo.Name);
            fileItem._Open();
        }
        foreach (var file in files)
        {
            FileInfo fileInfo = new FileInfo(file);
            var fileItem = this.GetOrCreateFileItem();
            fileItem._Init(this.data);
            num2 = fileItem.SetItemLayout(num++, false, CommonUtils.SlashFilename(file), fileInfo.Name);
            fileItem._Open();
        }
        emptyTipText.gameObject.SetActive(num == 0);
        this.contentTrans.sizeDelta = new Vector2(this.contentTrans.sizeDelta.x, num2);
        return;
    }

    #endregion

    #region Events
    /// <summary>
    /// Compares the first rootPathLen characters with rootPath, ignoring case. A path that is no
    /// longer than the root, lies outside it or no longer exists gives an empty relative path. For
    /// example, root "R/" and "R/A/" give "A/".
    /// </summary>
    private void _set_current_path_by_fullpath(string fullpath)
    {
        fullpath = CommonUtils.SlashDirectory(fullpath);
        if (fullpath.Length <= this.rootPathLen)
        {
            this.currentRelativePath = "";
            return;
        }
        string key = fullpath.Substring(0, this.rootPathLen);
        string val = fullpath.Substring(this.rootPathLen, fullpath.Length - this.rootPathLen);
        // 合法路径
        if (key.Equals(this.rootPath, StringComparison.OrdinalIgnoreCase))
        {
            // 目录存在
            if (Directory.Exists(fullpath))
            {
                this.currentRelativePath = val;
                return;
            }
            this.currentRelativePath = "";
            return;
        }
        this.currentRelativePath = "";
    }
    private void OnCutButtonClick()
    {
        if (VFInput.readyToBuild)
        {
            // The current folder is captured before the browser closes, because _OnClose clears
            // currentDirectoryInfo.
            this.openPath = this.currentDirectoryInfo.FullName;
            this._Close();
            GameMain.mainPlayer.controller.OpenBlueprintCopyMode();
        }
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
    }
    private void OnNewFileButtonClick()
    {
        // 创建新的默认文件
        string folderName = this.currentDirectoryInfo.FullName;
        // Saves a new default blueprint under a generated name in the current folder, then reloads
        // the folder so the tile appears.
        BlueprintData.CreateNew().SaveBlueprintData(BlueprintData.GenerateNewFileName(folderName));
        this.SetCurrentDirectory(folderName);
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
    }
    private void OnNewFolderButtonClick()
    {
        // 限制文件夹的创建深度
        if (this.addrDepth >= 5)
        {
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            return;
        }
        // 创建新的文件夹
        string folderName = this.currentDirectoryInfo.FullName;
        Directory.CreateDirectory(BlueprintData.GenerateNewFolderName(folderName));
        this.SetCurrentDirectory(folderName);
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
    }
    private void OnUpLevelButtonClick()
    {
        // At the root nothing changes apart from the click sound. Otherwise the parent's full path
        // goes back through SetCurrentDirectory, which derives the relative path again.
        if (!string.IsNullOrEmpty(this.currentRelativePath))
        {
            // 回退
            DirectoryInfo parentDirInfo = this.currentDirectoryInfo.Parent;
            // 设置路径
            this.SetCurrentDirectory(parentDirInfo.FullName);
        }
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
    }
    public void ShowInExplorer()
    {
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        // Hands the current folder's full path to Application.OpenURL.
        Application.OpenURL(this.currentDirectoryInfo.FullName);
    }
    #endregion
}
