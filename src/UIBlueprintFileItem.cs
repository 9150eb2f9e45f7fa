/*
 * One tile in the browser grid, standing for either a subfolder or a blueprint .txt file.
 * SetItemLayout places the tile at a grid index in 8 columns of 110 by 120 pixel cells and returns
 * the content height. It reads the folder's book header, or only the file's blueprint header, to
 * pick the caption, background sprite and up to five signal icons. A click closes both inspectors,
 * then either passes the folder to the book inspector or loads the full blueprint into the
 * inspector, showing the corrupt tip if the load fails. A second click within 0.3 s of the tile's
 * own clock opens the folder, or starts paste mode and closes the browser.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIBlueprintFileItem : ManualBehaviour
{
    /// <summary>
    /// -1 means no first click is pending. It is compared against the tile's own time, not
    /// Time.time.
    /// </summary>
    private float lastClickTime = -1;
    public bool isDirectory;
    public string fullPath;
    public string shortName;  // text描述

    public int iconId0;
    public int iconId1;
    public int iconId2;
    public int iconId3;
    public int iconId4;

    private static string[] splitter = new string[] { "/", "\\" };
    public int position
    {
        // Each cell is offset by the margin. For example, index 9 is set to (1*110+10,
        // -(1*120+10)) = (120, -130), and the getter gives (120-10)/110 + (130-10)/120*8 = 1 + 8 =
        // 9.
        get { return Mathf.RoundToInt((this.rectTrans.anchoredPosition.x - kMargin) / (kWidth + kMargin)) + Mathf.RoundToInt((-this.rectTrans.anchoredPosition.y - kMargin) / (kHeight + kMargin)) * kColCount; }
        set { this.rectTrans.anchoredPosition = new Vector2(value % kColCount * (kWidth + kMargin) + kMargin, -(value / kColCount * (kHeight + kMargin) + kMargin)); }
    }

    private const int kMargin = 10;
    private const int kWidth = 100;
    private const int kHeight = 110;
    private const int kColCount = 8;

    [SerializeField] public UIBlueprintBrowser browser;
    [SerializeField] public RectTransform rectTrans;
    [SerializeField] public UIButton uibutton;
    [SerializeField] public Button button;
    [SerializeField] public Image bgImage;
    [SerializeField] public Text shortText;
    [SerializeField] public Image iconImage0;
    [SerializeField] public Image iconImage1;
    [SerializeField] public Image iconImage2;
    [SerializeField] public Image iconImage3;
    [SerializeField] public Image iconImage4;
    [SerializeField] public Sprite fileSprite;
    [SerializeField] public Sprite folderSprite;
    [SerializeField] public Sprite fileSpriteGrey;
    [SerializeField] public Sprite folderSpriteGrey;

    // tmp value
    private static BlueprintData _tmp_header_bp;

    /// <summary>
    /// A tile-local clock advanced in _OnUpdate, which the browser drives for every tile. Each
    /// frame adds at most 0.14 s, so the double-click window measures capped frame time rather than
    /// wall time.
    /// </summary>
    private float time;

    #region MonoBehaviour Methods
    protected override void _OnCreate() { }
    protected override void _OnDestroy() { }
    protected override bool _OnInit() { return true; }
    protected override void _OnFree() { }
    protected override void _OnRegEvent()
    {
        this.button.onClick.AddListener(OnThisClick);
    }
    protected override void _OnUnregEvent()
    {
        this.button.onClick.RemoveAllListeners();
    }
    protected override void _OnOpen()
    {
        this.time = 0f;
        this.lastClickTime = -1f;
    }
    protected override void _OnClose()
    {
        this.time = 0f;
        this.lastClickTime = -1f;
    }
    protected override void _OnUpdate()
    {
        this.time += Mathf.Min(0.14f, Time.deltaTime);
    }
    #endregion

    #region Events
    /// <summary>
    /// Folders take their caption from the folder name. Files read only the header, where a
    /// LoadHeader result of 0 gives the short description and file-name tooltip. Any other result
    /// gives the grey sprite and an empty caption. In both cases the thumbnail is drawn from the
    /// shared header. For example, index 9 returns (9/8+1)*120+10 = 250.
    /// </summary>
    public int SetItemLayout(int index, bool isdir, string path, string shortname)
    {
        this.position = index;
        this.isDirectory = isdir;
        this.fullPath = path;
        if (isdir)
        {
            this.bgImage.sprite = this.folderSprite;
            this.shortName = shortname;
            this.SetThumbnailLayout(this.shortName);
            this.uibutton.tips.tipTitle = "";
        }
        else
        {
            if (_tmp_header_bp == null)
            {
                _tmp_header_bp = new BlueprintData();
            }
            // 只包含头部的简单读取，header会用于构造显示的蓝图缩略图
            if (_tmp_header_bp.LoadHeader(fullPath) == 0)
            {
                this.shortName = _tmp_header_bp.shortDesc;
                this.bgImage.sprite = this.fileSprite;
                FileInfo fileInfo = new FileInfo(fullPath);
                this.uibutton.tips.tipTitle = fileInfo.Name;
            }
            else
            {
                this.shortName = "";
                this.bgImage.sprite = this.fileSpriteGrey;
                this.uibutton.tips.tipTitle = "";
            }
            this.SetThumbnailLayout(_tmp_header_bp);
            // Reset so that the next file tile starts from an empty header.
            _tmp_header_bp.Reset();
        }
        this.time = 0f;
        this.lastClickTime = -1f;
        return ((index / kColCount) + 1) * (kHeight + kMargin) + kMargin;
    }
    private void SetThumbnailLayout(BlueprintData blueprint)
    {
        // Captions longer than 39 characters are cut to their first 40.
        if (blueprint.shortDesc.Length < 40)
        {
            this.shortText.text = blueprint.shortDesc;
        }
        else
        {
            this.shortText.text = blueprint.shortDesc.Substring(0, 40);
        }
        // File captions sit along the bottom edge of the tile, with icons above in the blueprint's
        // layout.
        this.shortText.alignment = TextAnchor.LowerCenter;
        this.shortText.rectTransform.pivot = new Vector2(0.5f, 0f);
        this.shortText.rectTransform.anchorMin = new Vector2(0f, 0f);
        this.shortText.rectTransform.anchorMax = new Vector2(1f, 0f);
        this.shortText.rectTransform.anchoredPosition = new Vector2(0f, kMargin - 6);
        this.shortText.rectTransform.sizeDelta = new Vector2(-kMargin, 35);
        // 基于 layoutId 进行布局调整
        this.SetIconsLayout(blueprint);
        // 设置 IconImage 精灵内容
        this.SetImageIcon(this.iconImage0, blueprint.icon0);
        this.SetImageIcon(this.iconImage1, blueprint.icon1);
        this.SetImageIcon(this.iconImage2, blueprint.icon2);
        this.SetImageIcon(this.iconImage3, blueprint.icon3);
        this.SetImageIcon(this.iconImage4, blueprint.icon4);
    }
    private void SetThumbnailLayout(string foldername)
    {
        if (foldername.Length < 40)
        {
            this.shortText.text = foldername;
        }
        else
        {
            this.shortText.text = foldername.Substring(0, 40);
        }
        // Folder captions sit along the top edge instead.
        this.shortText.alignment = TextAnchor.UpperCenter;
        this.shortText.rectTransform.pivot = new Vector2(0.5f, 1f);
        this.shortText.rectTransform.anchorMin = new Vector2(0f, 1f);
        this.shortText.rectTransform.anchorMax = new Vector2(1f, 1f);
        this.shortText.rectTransform.anchoredPosition = new Vector2(2, -kMargin - 16);
        this.shortText.rectTransform.sizeDelta = new Vector2(-14, 35);
        // 基于 layoutId 进行布局调整
        this.SetIconsLayout(null);
        BlueprintBookHeader header = new BlueprintBookHeader();
        // The folder's icons come from a book header loaded via the folder's full path. icon3 and
        // icon4 still get sprites but stay hidden at size 0.
        header.LoadFromConfigFullPath(this.fullPath);
        // 设置 IconImage 精灵内容
        this.SetImageIcon(this.iconImage0, header.icon0);
        this.SetImageIcon(this.iconImage1, header.icon1);
        this.SetImageIcon(this.iconImage2, header.icon2);
        this.SetImageIcon(this.iconImage3, header.icon3);
        this.SetImageIcon(this.iconImage4, header.icon4);
    }

    private void SetIconsLayout(BlueprintData blueprint)
    {
        RectTransform icon0Trans = this.iconImage0.rectTransform;
        RectTransform icon1Trans = this.iconImage1.rectTransform;
        RectTransform icon2Trans = this.iconImage2.rectTransform;
        RectTransform icon3Trans = this.iconImage3.rectTransform;
        RectTransform icon4Trans = this.iconImage4.rectTransform;
        // Folder arrangement: three 40-pixel icons in a row at y = -21, with icon2 between icon0
        // and icon1.
        if (blueprint == null)
        {
            SetIconRect(icon0Trans, -18, -21, 40);
            SetIconRect(icon1Trans, 22, -21, 40);
            SetIconRect(icon2Trans, 2, -21, 40);
            SetIconRect(icon3Trans, 0, 0, 0);
            SetIconRect(icon4Trans, 0, 0, 0);
            return;
        }
        EIconLayout icon_layout_id = blueprint.layout;
        // Each layout gives every icon a centre offset and a square size, and size 0 hides the
        // icon. Layout values with no case here hide all five.
        switch (icon_layout_id)
        {
            case EIconLayout.None:
            case EIconLayout.NoIcon:
                SetIconRect(icon0Trans, 0, 0, 0);
                SetIconRect(icon1Trans, 0, 0, 0);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.OneIcon:
                SetIconRect(icon0Trans, -1, 9, 80);
                SetIconRect(icon1Trans, 0, 0, 0);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.OneIconSmall:
                SetIconRect(icon0Trans, -1, 9, 40);
                SetIconRect(icon1Trans, 0, 0, 0);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.TwoIcon46:
                SetIconRect(icon0Trans, -19, 9, 40);
                SetIconRect(icon1Trans, 18, 9, 40);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.TwoIcon53:
                SetIconRect(icon0Trans, -3, 9, 80);
                SetIconRect(icon1Trans, 20, -12, 40);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.TwoIcon59:
                SetIconRect(icon0Trans, -3, 9, 80);
                SetIconRect(icon1Trans, 20, 31, 40);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.TwoIcon57:
                SetIconRect(icon0Trans, 2, 9, 80);
                SetIconRect(icon1Trans, -21, 31, 40);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.TwoIcon51:
                SetIconRect(icon0Trans, 2, 9, 80);
                SetIconRect(icon1Trans, -21, -12, 40);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.ThreeIcon813:
                SetIconRect(icon0Trans, 0, 26, 40);
                SetIconRect(icon1Trans, -19, -9, 40);
                SetIconRect(icon2Trans, 19, -9, 40);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.ThreeIcon279:
                SetIconRect(icon0Trans, 0, -9, 40);
                SetIconRect(icon1Trans, -19, 26, 40);
                SetIconRect(icon2Trans, 19, 26, 40);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.ThreeIcon573:
                SetIconRect(icon0Trans, -1, 9, 80);
                SetIconRect(icon1Trans, -21, 31, 40);
                SetIconRect(icon2Trans, 20, -12, 40);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.ThreeIcon591:
                SetIconRect(icon0Trans, -1, 9, 80);
                SetIconRect(icon1Trans, 20, 31, 40);
                SetIconRect(icon2Trans, -21, -12, 40);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.FourIcon7913:
                SetIconRect(icon0Trans, -19, 26, 40);
                SetIconRect(icon1Trans, 18, 26, 40);
                SetIconRect(icon2Trans, -19, -11, 40);
                SetIconRect(icon3Trans, 18, -11, 40);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.FourIcon8462:
                SetIconRect(icon0Trans, -23, 8, 40);
                SetIconRect(icon1Trans, 23, 8, 40);
                SetIconRect(icon2Trans, 0, 30, 40);
                SetIconRect(icon3Trans, 0, -14, 40);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
            case EIconLayout.FiveIcon57913:
                SetIconRect(icon0Trans, -19, 26, 40);
                SetIconRect(icon1Trans, 18, 26, 40);
                SetIconRect(icon2Trans, -19, -12, 40);
                SetIconRect(icon3Trans, 18, -12, 40);
                SetIconRect(icon4Trans, 0, 7, 40);
                return;
            case EIconLayout.FiveIconPenta:
                SetIconRect(icon0Trans, -15, -14, 40);
                SetIconRect(icon1Trans, 14, -14, 40);
                SetIconRect(icon2Trans, -25, 13, 40);
                SetIconRect(icon3Trans, 24, 13, 40);
                SetIconRect(icon4Trans, -1, 32, 40);
                return;
            default:
                SetIconRect(icon0Trans, 0, 0, 0);
                SetIconRect(icon1Trans, 0, 0, 0);
                SetIconRect(icon2Trans, 0, 0, 0);
                SetIconRect(icon3Trans, 0, 0, 0);
                SetIconRect(icon4Trans, 0, 0, 0);
                return;
        }
    }
    private void SetIconRect(RectTransform rct, int x, int y, int w)
    {
        // Non-positive sizes only deactivate the icon and leave its old position and size in
        // place.
        bool any = w > 0;
        rct.gameObject.SetActive(any);
        if (any)
        {
            rct.anchoredPosition = new Vector2(x, y);
            rct.sizeDelta = new Vector2(w, w);
        }
    }
    private void SetImageIcon(Image image, int icon)
    {
        // Icon 0 means no icon. A failed sprite lookup also makes the image transparent.
        if (icon == 0)
        {
            image.sprite = null;
            image.color = Color.clear;
            return;
        }
        Sprite iconSprite = LDB.signals.IconSprite(icon);
        image.sprite = iconSprite;
        image.color = iconSprite == null ? Color.clear : Color.white;
    }
    /// <summary>
    /// A single click never navigates. For folders it re-checks existence and shows the normal or
    /// grey folder sprite. Both single-click actions run on every click, so a double click runs
    /// them twice and then OnThisDoubleClick.
    /// </summary>
    private void OnThisClick()
    {
        VFAudio.Create("ui-click-0", null, Vector3.zero, true);
        this.browser.inspector._Close();
        this.browser.boolInspector._Close();
        // 若是文件夹则直接跳转
        if (this.isDirectory)
        {
            // 目录没有被删除
            if (Directory.Exists(this.fullPath))
            {
                this.bgImage.sprite = this.folderSprite;
                this.browser.boolInspector.ResetOriginalPath(this.fullPath);
            }
            // 目录被删除了
            else
            {
                this.bgImage.sprite = this.folderSpriteGrey;
            }
            this.browser.corruptTip.SetActive(false);
        }
        // 是蓝图则弹出蓝图面板
        else
        {
            BlueprintData bp = BlueprintData.CreateFromFile(this.fullPath);
            if (bp != null)
            {
                this.browser.inspector.SetBlueprint(bp, this.fullPath);
                this.browser.inspector._Open();
                this.bgImage.sprite = this.fileSprite;
                this.browser.corruptTip.SetActive(false);
            }
            else
            {
                this.bgImage.sprite = this.fileSpriteGrey;
                this.browser.corruptTip.SetActive(true);
            }
        }
        // 双击事件
        if (this.time - this.lastClickTime < 0.3f)
        {
            // Resetting to -1 makes a third quick click start a new pair. time - (-1) is at least
            // 1, which exceeds 0.3.
            lastClickTime = -1;
            this.OnThisDoubleClick();
        }
        else
        {
            this.lastClickTime = this.time;
        }
    }
    private void OnThisDoubleClick()
    {
        // Navigating rebuilds every tile through SetCurrentDirectory, including this one. A folder
        // deleted since listing is ignored.
        if (this.isDirectory)
        {
            if (Directory.Exists(this.fullPath))
            {
                this.browser.SetCurrentDirectory(this.fullPath);
            }
        }
        else
        {
            // Files act only when VFInput.readyToBuild. The file is read again in full, and a null
            // or empty result aborts silently before paste mode opens and the browser closes.
            if (VFInput.readyToBuild)
            {
                // 尝试读取并解码蓝图数据文件
                BlueprintData bp = BlueprintData.CreateFromFile(this.fullPath);
                if (BlueprintData.IsNullOrEmpty(bp))
                {
                    return;
                }
                GameMain.mainPlayer.controller.OpenBlueprintPasteMode(bp, this.fullPath);
                this.browser._Close();
            }
        }
    }
    #endregion
}
