/*
 * Drives one node panel of a technology tree UI. It binds a TechProto and shows its name, icon,
 * unlocked recipes, item costs and research progress, and it grows or shrinks the panel as the
 * node gains hover or selection focus. The lifecycle overrides chain the work: init binds the
 * prototype and prerequisite text and decides hidden-tech visibility, and open rebuilds static
 * content and snaps focus. Each update animates layout, and each late update refreshes per-frame
 * state. UpdateConnDynamic draws lines to post-techs through the shared tree.nodes map and writes
 * straitIndex into those target nodes. Button and pointer handlers enqueue, buy out or unlock the
 * tech through GameMain.history, or change tree.selected.
 */
#pragma warning disable IDE0044
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Pointer enter and exit keep tree.mouseInTechTree and this node's hover flags in step, and a left
/// click toggles tree selection.
/// </summary>
public class UITechNode : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] public UITechTree tree;
    public RectTransform panelRect;
    [SerializeField] public CanvasGroup panelCanvas;
    [SerializeField] public CanvasGroup unlockCanvas;
    [SerializeField] public CanvasGroup costCanvas;
    [SerializeField] public CanvasGroup pCostCanvas;
    [SerializeField] public CanvasGroup startCanvas;
    [SerializeField] public CanvasGroup progressCanvas;
    [SerializeField] public Image bgImage;
    [SerializeField] public Image brImage;
    [SerializeField] public Image bd1Image;
    [SerializeField] public Image bd2Image;
    [SerializeField] public Text titleText;
    [SerializeField] public Text titleText2;
    [SerializeField] public Text prerequisiteText;
    [SerializeField] public Text preReqItem;
    [SerializeField] public Text developTipText;
    [SerializeField] public Text researchingText;
    [SerializeField] public Text levelText;
    [SerializeField] public Text percentText;
    [SerializeField] public Image techIcon;
    [SerializeField] public Text techDescText;
    [SerializeField] public RectTransform unlockGroup;
    [SerializeField] public RectTransform unlockIconBox;
    [SerializeField] public RectTransform prerequisiteGroup;
    [SerializeField] public int preReqMargin;
    [SerializeField] public Image preReqCheckOn;
    [SerializeField] public Image preReqCheckOff;
    [SerializeField] public Image preReqIcon;
    [SerializeField] public Image[] unlockIcons;
    [SerializeField] public UIButton[] unlockButtons;
    [SerializeField] public Text unlockText;
    [SerializeField] public RectTransform unlockTextTrans;
    [SerializeField] public RectTransform costBg;
    [SerializeField] public RectTransform costGroup;
    [SerializeField] public Image[] costIcons;
    [SerializeField] public UIButton[] costButtons;
    [SerializeField] public Text[] costCountTexts;
    [SerializeField] public RectTransform pCostGroup;
    [SerializeField] public Image[] pCostIcons;
    [SerializeField] public Text[] pCostCountTexts;
    [SerializeField] public RectTransform startGroup;
    [SerializeField] public Text hashValueText;
    [SerializeField] public UIButton startButton;
    [SerializeField] public UIButton enqueueButton;
    [SerializeField] public UIButton hashTip;
    [SerializeField] public Image startButtonImg;
    [SerializeField] public RectTransform startButtonRect;
    [SerializeField] public Sprite button_full;
    [SerializeField] public Sprite button_half;
    [SerializeField] public Text startButtonText;
    [SerializeField] public Text implicitReqTipText;
    [SerializeField] public RectTransform progressGroup;
    [SerializeField] public Image progressBar;
    [SerializeField] public Image progressDot;
    [SerializeField] public Text progressText;
    [SerializeField] public Text progressErrorText;
    [SerializeField] public Text progressSpeedText;
    [SerializeField] public UIButton buyoutButton;
    [SerializeField] public UIButton unlockDirectButton;
    [SerializeField] public UIButton preReqButton;
    [SerializeField] public RectTransform connGroup;
    [SerializeField] public RectTransform outputLine;
    [SerializeField] public Image outputArrow;
    [SerializeField] public RectTransform expandLine;
    [SerializeField] public RectTransform arrowPrefab;
    /// <summary>
    /// One arrow per entry of techProto.postTechArray, at the same index, created in SetTechProto;
    /// UpdateConnDynamic indexes both arrays with one counter, so their lengths must match.
    /// </summary>
    [NonSerialized] RectTransform[] arrows;
    /// <summary>
    /// Every Image under connGroup, inactive ones included, tinted together in UpdateConnDynamic by
    /// whether this tech is unlocked.
    /// </summary>
    [NonSerialized] Image[] connImages;
    [SerializeField] public Text mainLineTip;

    /// <summary>
    /// Shared by all nodes and false here, so unpublished techs cannot take hover or selection
    /// focus and get the placeholder icon and faded title.
    /// </summary>
    private static bool ignorePublish = false;

    [Header("Settings")]
    [SerializeField] public Color bgColor0;
    [SerializeField] public Color bgColor1;
    [SerializeField] public Color bgColor2;
    [SerializeField] public Color bdColor1;
    [SerializeField] public Color bdColor2;
    [SerializeField] public Color bdColor3;
    [SerializeField] public Color bdColor4;
    [SerializeField] public Color bdColor5;
    [SerializeField] public Color bdColor6;
    [SerializeField] public Color titleColor0;
    [SerializeField] public Color titleColor1;
    [SerializeField] public Color speedColor0;
    [SerializeField] public Color speedColor1;
    [SerializeField] public Color stateColor0;
    [SerializeField] public Color stateColor1;
    [SerializeField] public Color lineTextColor0;
    [SerializeField] public Color lineTextColor1;
    [SerializeField] public Color buyoutNormalColor0;
    [SerializeField] public Color buyoutNormalColor1;
    [SerializeField] public Color buyoutMouseOverColor0;
    [SerializeField] public Color buyoutMouseOverColor1;
    [SerializeField] public Color buyoutPressedColor0;
    [SerializeField] public Color buyoutPressedColor1;
    [SerializeField] public int minWidth;
    [SerializeField] public int baseWidth;
    [SerializeField] public int maxWidth;
    [SerializeField] public int minHeight;
    [SerializeField] public int midHeight;
    [SerializeField] public int maxHeight;
    [SerializeField] public int maxUnlockHeight;
    [SerializeField] public Sprite defaultIcon;
    [SerializeField] public Sprite unpublishedIcon;
    [SerializeField] public Sprite outputArrowTrunk;
    [SerializeField] public Sprite outputArrowDefault;
    /// <summary>
    /// Preferred pixel height of the description text, measured in UpdateInfoComplete only when the
    /// description is non-empty; it is added, plus 16, to the mid and max panel heights.
    /// </summary>
    public int descHeight;

    /// <summary>
    /// Pixels per unlock icon cell; it sets the unlock box width and a lower bound on the focused
    /// panel width, e.g. 3 recipes give 2 + 46 × 3 = 140.
    /// </summary>
    const int kGridSize = 46;

    [NonSerialized]
    public bool selected;

    [NonSerialized]
    public TechProto techProto;

    /// <summary>
    /// Extra vertical space claimed by the node while selected, recomputed in UpdateLayoutDynamic;
    /// it is 0 whenever the node is not selected.
    /// </summary>
    [NonSerialized]
    public int squeezeAmount;

    /// <summary>
    /// Scratch builders reused across calls for KMG number formatting; tmpsb is rewritten by
    /// several steps in one method, so each result is read right after it is written.
    /// </summary>
    StringBuilder tmpsb;
    StringBuilder tmpsb2;
    StringBuilder tmpsb3;

    /// <summary>
    /// Written by a predecessor's UpdateConnDynamic when this node lies in the trunk: the index, in
    /// this node's preTechArray, of the predecessor on the same row. Incoming lines are offset
    /// relative to it so that predecessor's line stays straight.
    /// </summary>
    private int straitIndex;

    /// <summary>
    /// Animated focus level: target -0.8 idle, 1.0 hovered, 2.4 selected. UpdateLayoutDynamic uses
    /// thresholds near 0.75, 1, 1.8 and 2 to size the panel and fade its sections in.
    /// </summary>
    [NonSerialized]
    public float focusState;

    /// <summary>
    /// Set from outside this class; when true, connector lines are drawn 22 px thick, the output
    /// arrow is hidden and the main-line tip is shown.
    /// </summary>
    public bool inTrunk;

    /// <summary>
    /// Hover that drives focus; it is set only when the tree is not zoomed and the tech is
    /// published, and it is cleared every layout pass while zoomed.
    /// </summary>
    public bool isPointerEntered;

    /// <summary>
    /// Hover regardless of zoom or publish state; it lets the zoomed title stay visible under the
    /// pointer.
    /// </summary>
    public bool isPointerEnteredIgnoreZoom;

    /// <summary>
    /// These values match the non-zero entries of metaReqType.
    /// </summary>
    const int kEM = 6001;
    const int kM_Energy = 6002;
    const int kM_Structure = 6003;
    const int kM_Info = 6004;
    const int kEMReq = 20;

    protected override void _OnCreate()
    {
        // Each builder starts as nine spaces with capacity 12; the WriteKMG calls write width-8
        // numbers into them, and TrimStart is applied where a number sits inside a sentence.
        tmpsb = new StringBuilder("         ", 12);
        tmpsb2 = new StringBuilder("         ", 12);
        tmpsb3 = new StringBuilder("         ", 12);

        // Buttons are initialised on creation, before _OnRegEvent attaches handlers to them.
        startButton.Init();
        enqueueButton.Init();
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        // The prototype is bound first because the prerequisite text and the hidden-tech check
        // both read techProto.
        SetTechProto(data as TechProto);
        SetTechPrerequisite(techProto);
        DetermineHiddenTechVisible();
        return true;
    }

    protected override void _OnFree()
    {
        // Passing null clears techProto and the prerequisite text; UpdateInfoComplete does nothing
        // when techProto is null.
        SetTechProto(null);
        SetTechPrerequisite(null);
    }

    /// <summary>
    /// Each handler added here is removed in _OnUnregEvent. The start and enqueue buttons share
    /// OnStartButtonClick, and the unlock icons, cost icons and hash tip share OnOtherIconClick.
    /// </summary>
    protected override void _OnRegEvent()
    {
        for (int i = 0; i < unlockButtons.Length; i++)
        {
            unlockButtons[i].onClick += OnOtherIconClick;
        }
        for (int i = 0; i < costButtons.Length; i++)
        {
            costButtons[i].onClick += OnOtherIconClick;
        }
        hashTip.onClick += OnOtherIconClick;
        startButton.onClick += OnStartButtonClick;
        buyoutButton.onClick += OnBuyoutButtonClick;
        enqueueButton.onClick += OnStartButtonClick;
        unlockDirectButton.onClick += OnUnlockDirectButton;
        preReqButton.onClick += OnPreReqIconButtonClicked;
    }

    protected override void _OnUnregEvent()
    {
        for (int i = 0; i < unlockButtons.Length; i++)
        {
            unlockButtons[i].onClick -= OnOtherIconClick;
        }
        for (int i = 0; i < costButtons.Length; i++)
        {
            costButtons[i].onClick -= OnOtherIconClick;
        }
        hashTip.onClick -= OnOtherIconClick;
        startButton.onClick -= OnStartButtonClick;
        buyoutButton.onClick -= OnBuyoutButtonClick;
        enqueueButton.onClick -= OnStartButtonClick;
        unlockDirectButton.onClick -= OnUnlockDirectButton;
        preReqButton.onClick -= OnPreReqIconButtonClicked;
    }

    /// <summary>
    /// Binds the prototype, runs a full content refresh, then clones one arrow per post-tech and
    /// collects the connector images.
    /// </summary>
    void SetTechProto(TechProto proto)
    {
        techProto = proto;

        UpdateInfoComplete();

        if (techProto != null)
        {
            TechProto[] postProtos = techProto.postTechArray;
            // Array length follows postTechArray so UpdateConnDynamic can address arrow i for
            // post-tech i; an empty array leaves connImages empty and nothing to tint.
            arrows = new RectTransform[postProtos.Length];
            if (postProtos.Length != 0)
            {
                for (int i = 0; i < postProtos.Length; i++)
                {
                    arrows[i] = Instantiate(arrowPrefab, arrowPrefab.parent).transform as RectTransform;
                    // Moved to first sibling so the arrows render behind later siblings in the
                    // same parent, as Unity UI draws children in order.
                    arrows[i].transform.SetAsFirstSibling();
                    arrows[i].gameObject.SetActive(true);
                }
                connGroup.gameObject.SetActive(true);
                // Gathered after activation with includeInactive true, so images under inactive
                // children are tinted as well.
                connImages = connGroup.GetComponentsInChildren<Image>(true);
            }
            else
            {
                connImages = new Image[0];
            }
        }
    }

    /// <summary>
    /// Lays out this node's connectors: an output line from the panel to a junction, a vertical
    /// expand line spanning all targets, and one horizontal arrow per post-tech reaching the target
    /// panel. Line thickness depends on inTrunk and tree.zoomed2. It reads target positions from
    /// tree.nodes and writes the targets' straitIndex, so results depend on the order in which
    /// nodes run this.
    /// </summary>
    public void UpdateConnDynamic()
    {
        GameHistoryData history = GameMain.history;

        Vector2 outPos = panelRect.anchoredPosition;
        // The junction starts at the panel's right edge, at connGroup's height, in tree
        // coordinates.
        Vector2 junctionPos = new Vector2(panelRect.sizeDelta.x, connGroup.anchoredPosition.y) + panelRect.anchoredPosition;
        // outLen cancels the current panel width, so the junction sits at x = pos.x + minWidth +
        // 140 however wide the panel grows; e.g. with minWidth 200 and width 260, outLen is 80 and
        // the junction lands 340 right of the panel anchor.
        float outLen = minWidth - panelRect.sizeDelta.x + 140;
        // The line is 12 px shorter than outLen normally and 16 px longer in trunk mode; it is 22
        // px thick in trunk, else 3 when zoomed2 exceeds 0.01, else 2.
        outputLine.sizeDelta = new Vector2(outLen - (inTrunk ? -16 : 12), inTrunk ? 22 : tree.zoomed2 > 0.01f ? 3 : 2);
        outputLine.anchoredPosition = new Vector2(inTrunk ? 0 : 14, outputLine.anchoredPosition.y);
        outputArrow.rectTransform.anchoredPosition = new Vector2(inTrunk ? 1 : 2, 0f);
        outputArrow.sprite = inTrunk ? outputArrowTrunk : outputArrowDefault;
        outputArrow.enabled = !inTrunk;
        mainLineTip.enabled = inTrunk;
        junctionPos.x += outLen;
        TechProto[] postProtos = techProto.postTechArray;
        float outMove = 0;
        int mainLineIndex = -1;
        // Finds the post-tech on the same row (anchor y within 10 px) as the main line. The output
        // line drops 16 px per index of this tech in that target's preTechArray, so several inputs
        // enter a target at staggered heights. A trunk target instead records the index as its
        // straitIndex and takes no drop. If several targets share the row, the last one found
        // wins.
        for (int i = 0; i < postProtos.Length; i++)
        {
            int postId = postProtos[i].ID;
            if (tree.nodes.ContainsKey(postId) && Mathf.Abs(tree.nodes[postId].panelRect.anchoredPosition.y - outPos.y) < 10)
            {
                for (int j = 0; j < postProtos[i].preTechArray.Length; j++)
                {
                    if (postProtos[i].preTechArray[j] == techProto)
                    {
                        outMove = -16 * j;
                        mainLineIndex = i;
                        if (!tree.nodes[postId].inTrunk)
                        {
                            break;
                        }
                        else
                        {
                            tree.nodes[postId].straitIndex = j;
                            outMove = 0;
                            break;
                        }
                    }
                }
            }
        }
        outputLine.anchoredPosition = new Vector2(outputLine.anchoredPosition.x, outMove);
        junctionPos.y += outMove;
        // Extents of the vertical expand line start at the line thickness below the junction and
        // grow to cover every arrow.
        int yMin = inTrunk ? -22 : tree.zoomed2 > 0.01f ? -3 : -2;
        int yMax = inTrunk ? 0 : 0;
        for (int i = 0; i < postProtos.Length; i++)
        {
            Vector2 postPos = junctionPos;
            int postId = postProtos[i].ID;
            if (tree.nodes.ContainsKey(postId))
            {
                var anchor = tree.nodes[postId].panelRect.anchoredPosition;
                postPos = tree.nodes[postId].panelRect.anchoredPosition;
                // Each arrow aims 40 px below the target's anchor, then 16 px lower per step of
                // this tech's index past the target's straitIndex; e.g. index 2 with straitIndex 0
                // lands 32 px lower, and the straitIndex predecessor lands at exactly -40.
                postPos.y -= 40;
                for (int j = 0; j < postProtos[i].preTechArray.Length; j++)
                {
                    if (postProtos[i].preTechArray[j] == techProto)
                    {
                        postPos.y -= 16 * (j - tree.nodes[postId].straitIndex);
                        break;
                    }
                }
            }
            // The arrow stops 16 px short of the target, or 32 px for non-main arrows in trunk
            // mode.
            int postLen = Mathf.RoundToInt(postPos.x - junctionPos.x) - (inTrunk && i != mainLineIndex ? 32 : 16);
            int postMove = Mathf.RoundToInt(postPos.y - junctionPos.y);
            arrows[i].anchoredPosition = new Vector2(2, postMove);
            arrows[i].sizeDelta = new Vector2(postLen, (i == mainLineIndex && inTrunk) ? 22 : tree.zoomed2 > 0.01f ? 3 : 2);
            // Child 0 of the arrow is hidden only for the main line in trunk mode.
            arrows[i].transform.GetChild(0).gameObject.SetActive(i != mainLineIndex || !inTrunk);
            // Before updating the extents, upward offsets shrink by 10 in trunk mode and downward
            // offsets grow by 12 in trunk or 2 otherwise, so the vertical segment reaches past
            // each arrow's thickness.
            if(postMove > 0)
            {
                postMove -= inTrunk ? 10 : 0;
            }
            if (postMove < 0)
            {
                postMove -= inTrunk ? 12 : 2;
            }
            if (postMove < yMin)
            {
                yMin = postMove;
            }
            if (postMove > yMax)
            {
                yMax = postMove;
            }
        }
        // Arrows to hidden post-techs show only once every PreItem is unlocked or the tech itself
        // is unlocked. When such a tech is the only post-tech and neither holds, the output line
        // and arrow are hidden too; otherwise the output line is re-enabled each pass.
        for (int i = 0; i < postProtos.Length; i++)
        {
            int postId = postProtos[i].ID;
            bool hideLine = false;
            if (tree.nodes.ContainsKey(postId))
            {
                var postProto = postProtos[i];
                if (postProto.IsHiddenTech)
                {
                    hideLine = postProtos.Length == 1;

                    bool preItemReceived = true;
                    for (int j = 0; j < postProto.PreItem.Length; j++)
                    {
                        int preItem = postProto.PreItem[j];
                        if (!history.ItemUnlocked(preItem))
                        {
                            preItemReceived = false;
                            break;
                        }
                    }
                    bool hasUnlocked = history.TechUnlocked(postId);
                    arrows[i].gameObject.SetActive(preItemReceived || hasUnlocked);

                    if (hideLine && !(preItemReceived || hasUnlocked))
                    {
                        outputArrow.enabled = false;
                        outputLine.gameObject.SetActive(false);
                    }
                    else
                    {
                        outputLine.gameObject.SetActive(true);
                    }
                }
            }
        }
        // The expand line hangs from yMax down to yMin; e.g. targets at +30 and -50 outside trunk
        // give yMax 30, yMin -52 and a 82 px segment.
        expandLine.anchoredPosition = new Vector2(0, yMax);
        expandLine.sizeDelta = new Vector2(tree.zoomed2 > 0.01f ? 3 : 2, yMax - yMin);
        var available = history.TechUnlocked(techProto.ID);
        foreach (var img in connImages)
        {
            img.color = available ? bdColor3 : bgColor0;
        }
        mainLineTip.color = available ? lineTextColor1 : lineTextColor0;
    }

    /// <summary>
    /// Per-frame layout: it places the icon, titles and percent text by the zoom values, moves
    /// focusState toward its target, then sizes the panel and fades its sections by focusState.
    /// forceUpdate runs the sizing even when focus has settled, and forceReset also snaps focus to
    /// its target.
    /// </summary>
    public void UpdateLayoutDynamic(bool forceUpdate = false, bool forceReset = false)
    {
        GameHistoryData history = GameMain.history;
        TechState ts = history.TechState(techProto.ID);

        float _zoomed = tree.zoomed;
        float _zoomed2 = tree.zoomed2;

        // While zoomed, hover is dropped each frame so panels keep their idle size until the tree
        // is unzoomed.
        if (_zoomed > 0.01f)
        {
            isPointerEntered = false;
        }

        bool isCurrentTech = history.currentTech == techProto.ID;

        float targetFocus = selected ? 2.4f : isPointerEntered ? 1.0f : -0.8f;

        float diff = Mathf.Abs(targetFocus - focusState);
        float titleFocusedState = focusState;
        // With a progress percentage showing, the icon uses its focused position even when idle.
        if (!string.IsNullOrEmpty(percentText.text))
        {
            titleFocusedState = 1.0f;
        }
        // Mathf.Lerp clamps t to 0..1, so focus values of 2.4 or -0.8 act as 1 or 0; e.g.
        // unzoomed, idle puts the icon at (70, -40) and focused at (18, -40).
        techIcon.rectTransform.anchoredPosition = Vector2.Lerp(
            new Vector2(Mathf.Lerp(70f, 18f, titleFocusedState), -40f),
            new Vector2(Mathf.Lerp(54f, 12f, titleFocusedState), Mathf.Lerp(-14f, -15f, _zoomed2)),
            _zoomed);
        techIcon.rectTransform.sizeDelta = Vector2.Lerp(new Vector2(60f, 60f), new Vector2(90f, 90f), _zoomed);

        titleText.enabled = _zoomed < 0.8f;
        
        // The prerequisite row shows only unzoomed, for the five ids HasPrerequisite accepts, and
        // while the tech is neither current nor unlocked.
        prerequisiteGroup.gameObject.SetActive(_zoomed < 0.8f && HasPrerequisite() && !isCurrentTech && !ts.unlocked);
        if (prerequisiteGroup.gameObject.activeSelf)
        {
            bool dpsResult = DeterminePrerequisiteSuffice();
            int techLevel = techProto.Level;
            // metaReqQuantity is indexed by Level, so this assumes Level is 0..5; e.g. Level 2
            // needs 30.
            int reqQuantity = metaReqQuantity[techLevel];
            int metaProduction = CalculateEMProduction(techLevel);
            prerequisiteText.color = dpsResult ? stateColor0 : bdColor2;
            // When unmet, a coloured suffix shows production against the requirement, e.g. "(12 /
            // 30)".
            prerequisiteText.text = dpsResult
                ? String.Format(Localization.Translate("前提条件元电磁"), reqQuantity)
                : String.Format(Localization.Translate("前提条件元电磁"), reqQuantity) + String.Format(" <color=#FF5D4C50>({0} / {1})</color>", metaProduction, reqQuantity);;
            preReqItem.color = dpsResult ? stateColor0 : bdColor2;
            // The unmet layout sits 24 px further left than the met layout.
            prerequisiteGroup.anchoredPosition = dpsResult ? new Vector2(-4, prerequisiteGroup.anchoredPosition.y) : new Vector2(-28, prerequisiteGroup.anchoredPosition.y);
            preReqCheckOn.gameObject.SetActive(dpsResult);
        }

        titleText2.enabled = _zoomed > 0.8f && (_zoomed2 < 0.1f || isPointerEnteredIgnoreZoom);
        researchingText.enabled = _zoomed < 0.8f;
        levelText.enabled = _zoomed < 0.8f;
        developTipText.enabled = _zoomed < 0.8f;

        titleText2.rectTransform.anchoredPosition = Vector2.Lerp(new Vector2(0f, 0f), new Vector2(0f, -6f), _zoomed2);
        titleText2.rectTransform.localScale = Vector3.Lerp(new Vector3(0.9f, 0.9f, 0.9f), new Vector3(1.2f, 1.2f, 1.2f), _zoomed2);

        percentText.rectTransform.anchoredPosition = Vector2.Lerp(
            Vector2.Lerp(new Vector2(108f, -40f), new Vector2(114f, -24f), _zoomed),
            new Vector2(102f, -15), _zoomed2);
        percentText.rectTransform.localScale = Vector3.Lerp(
            Vector3.Lerp(new Vector3(1.0f, 1.0f, 1.0f), new Vector3(1.2f, 1.2f, 1.2f), _zoomed),
            new Vector3(1.5f, 1.5f, 1.5f), _zoomed2);

        // While keypad divide is held the zoomed title shows the tech id; the name returns only
        // when UpdateInfoComplete rewrites titleText2.
        if (Input.GetKey(KeyCode.KeypadDivide))
        {
            titleText2.text = "id: " + techProto.ID.ToString();
        }

        // Everything above runs every call; the sizing and fades below are skipped once focus has
        // settled, unless the node is selected or a force flag is set.
        if (diff == 0 && !selected && !forceUpdate && !forceReset)
        {
            return;
        }

        // Focus snaps when within 0.00001 of the target or on a forced reset; otherwise Lerp.Tween
        // eases it toward the target with factor 7.
        if (diff < 0.00001f || forceReset)
        {
            focusState = targetFocus;
        }
        else
        {
            focusState = Lerp.Tween(focusState, targetFocus, 7.0f);
        }

        //  计算框图大小
        float width0 = minWidth;
        // The focused width fits either the unlock text or the icon row (46 px per recipe), plus
        // baseWidth, and is at least minWidth; e.g. 4 recipes give at least 184 + baseWidth.
        float width1 = Mathf.Max(unlockText.preferredWidth - 40f + unlockTextTrans.anchoredPosition.x, techProto.unlockRecipeArray.Length * kGridSize) + baseWidth;
        float width2 = maxWidth;
        if (width1 < width0)
        {
            width1 = width0;
        }
        // How far the unlock text overflows maxUnlockHeight, clamped at 0. UpdateInfoComplete
        // computes the same value to push the cost and start groups down, so both formulas must
        // stay in step.
        float descHeight2 = string.IsNullOrEmpty(unlockText.text) ? 0 : unlockText.preferredHeight + (-unlockTextTrans.anchoredPosition.y) - maxUnlockHeight;
        if (descHeight2 < 0)
        {
            descHeight2 = 0;
        }
        float height2 = maxHeight;
        float height1 = midHeight;
        
        if(descHeight > 0)
        {
            height1 += descHeight + 16;
            height2 += descHeight + 16;
        }
        
        float height0 = minHeight;
        float height01 = minHeight + descHeight2;
        // The current tech's fully focused height uses maxHeight, with room for the progress
        // group; other techs use midHeight.
        float height12 = (isCurrentTech ? height2 : height1) + descHeight2;
        // Size is a two-segment curve. Focus 0→1 goes from min size to (width1, height01), and 1→2
        // goes on to (maxWidth, height12). Lerp clamps, so -0.8 stays at min size and 2..2.4 stays
        // at max while the fades below finish. For example, focus 0.5 gives a width halfway
        // between minWidth and width1.
        if (focusState < 1)
        {
            panelRect.sizeDelta = new Vector2(
                Mathf.Lerp(width0, width1, focusState),
                Mathf.Lerp(height0, height01, focusState)
            );
        }
        else
        {
            panelRect.sizeDelta = new Vector2(
                Mathf.Lerp(width1, width2, focusState - 1),
                Mathf.Lerp(height01, height12, focusState - 1)
            );
        }
        // The title leaves 65 px on the right when a level is shown, else 25.
        titleText.rectTransform.sizeDelta = new Vector2(panelRect.sizeDelta.x - (ts.curLevel > 0 ? 65 : 25), 24);

        float midHeight2 = panelRect.sizeDelta.y - minHeight;
        // While selected: midHeight - minHeight + overflow + descHeight - 16; e.g. 160 - 80 + 0 +
        // 40 - 16 = 104.
        squeezeAmount = selected ? midHeight - minHeight + (int)descHeight2 + descHeight - 32 + 16 : 0;

        // The unlock section fades in over focus 0.75→0.95, and the start and progress sections
        // over 2.0→2.333; selection targets 2.4, so they reach full alpha.
        unlockCanvas.alpha = Mathf.Clamp01((focusState - 0.75f) * 5.0f);
        startCanvas.alpha = Mathf.Clamp01((focusState - 2.0f) * 3.0f);
        progressCanvas.alpha = Mathf.Clamp01((focusState - 2.0f) * 3.0f);

        // Cost fade factor over focus 1.8→2.133. Within it, the item cost and property cost groups
        // tween toward opposite alphas, so they swap while the pointer is on the buyout button.
        float startCanvas1 = Mathf.Clamp01((focusState - 1.8f) * 3.0f);
        costCanvas.alpha = Lerp.Tween(costCanvas.alpha, showPropertyCostGroup ? 0 : 1, 8f) * startCanvas1;
        pCostCanvas.alpha = Lerp.Tween(pCostCanvas.alpha, showPropertyCostGroup ? 1 : 0, 8f) * startCanvas1;

        // The percent text fades out as focus rises from 0.55 to 0.75, so it shows only on idle
        // panels.
        percentText.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01((0.75f - focusState) * 5.0f));

        //  激活预设位置
        unlockGroup.gameObject.SetActive(unlockCanvas.alpha > 0.01f);
        techDescText.gameObject.SetActive(focusState >= 2);
        costGroup.gameObject.SetActive(costCanvas.alpha > 0.01f);
        pCostCanvas.gameObject.SetActive(pCostCanvas.alpha > 0.01f);
        costBg.gameObject.SetActive(costGroup.gameObject.activeSelf || pCostCanvas.gameObject.activeSelf);
        // Start buttons accept input only when more than half visible; the progress group accepts
        // input when above 0.1.
        startCanvas.interactable = startCanvas.alpha > 0.5f;
        progressCanvas.interactable = progressCanvas.alpha > 0.1f;
        brImage.color = new Color(1f, 1f, 1f, 0.4f * Mathf.Clamp01(focusState));

        // Below focus 2 both groups are hidden; UpdateInfoDynamic runs later in the frame and
        // re-enables them only for a selected node.
        if (focusState < 2)
        {
            progressGroup.gameObject.SetActive(false);
            startGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reset at the start of each UpdateInfoDynamic and set only while the pointer is on a shown
    /// buyout button; the next frame's UpdateLayoutDynamic reads it to choose which cost group to
    /// show.
    /// </summary>
    bool showPropertyCostGroup = false;
    /// <summary>
    /// Per-frame state refresh: it moves the panel toward its squeezed tree position and recolours
    /// the borders. It sets the researching and percent texts, and for a selected node fills either
    /// the progress group (current tech) or the start group with buttons, labels and property
    /// costs.
    /// </summary>
    public void UpdateInfoDynamic(bool forceReset)
    {
        showPropertyCostGroup = false;
        
        if (techProto != null)
        {
            if (forceReset)
            {
                // A forced reset jumps straight to the squeezed position; otherwise the panel
                // tweens there with factor 10.
                panelRect.anchoredPosition = tree.GetSqueezedPos(techProto.Position);
            }
            else
            {
                panelRect.anchoredPosition = Lerp.Tween(panelRect.anchoredPosition, tree.GetSqueezedPos(techProto.Position), 10f);
            }
            GameHistoryData history = GameMain.history;
            GameStatData statistics = GameMain.statistics;
            TechState ts = history.TechState(techProto.ID);
            bool avaliable = history.TechUnlocked(techProto.ID);
            bool isCurrentTech = history.currentTech == techProto.ID;
            bool inQueue = history.TechInQueue(techProto.ID);

            // Techs outside the five prerequisite ids count as satisfied.
            bool prerequisiteSuffice = !HasPrerequisite() || DeterminePrerequisiteSuffice();

            // bd1 marks selection (not on the current tech); bd2 marks unlocked, researching or
            // queued.
            bd1Image.enabled = selected && !isCurrentTech;
            bd2Image.enabled = (avaliable || isCurrentTech || inQueue);

            researchingText.gameObject.SetActive(isCurrentTech);
            if (isCurrentTech)
            {
                // No hashes over the last 10 frames counts as stalled; the message is chosen by
                // whether core energy exceeds 8000.
                if (statistics.techHashedFor10Frames == 0)
                {
                    double cred = GameMain.mainPlayer.mecha.coreEnergy; 
                    if (cred > 8000)
                    {
                        researchingText.text = Localization.Translate("缺少研究材料");
                    }
                    else
                    {
                        researchingText.text = Localization.Translate("机体能量耗尽");                        
                    }
                    researchingText.color = stateColor1;
                }
                else
                {
                    researchingText.text = Localization.Translate("正在研究时");
                    researchingText.color = stateColor0;
                }
            }

            if (bd1Image.enabled)
            {
                if (avaliable)
                {
                    bd1Image.color = bdColor1;
                }
                else
                {
                    bd1Image.color = bdColor2;
                }
            }

            if (bd2Image.enabled)
            {
                // Pulses the alpha of the researching colours, 0.1..0.5 for bdColor4 and
                // 0.25..0.45 for bdColor5; these writes change the serialized colour fields
                // themselves.
                bdColor4.a = Mathf.Sin(Time.time * 2.5f) * 0.2f + 0.3f;
                bdColor5.a = Mathf.Sin(Time.time * 2.5f) * 0.1f + 0.35f;
                if (avaliable)
                {
                    bd2Image.color = bdColor3;
                }
                else if (isCurrentTech)
                {
                    bd2Image.color = bdColor4;
                    // A frame with no hashes uses the dimmer pulse colour.
                    if (statistics.techHashedThisFrame == 0)
                    {
                        bd2Image.color = bdColor5;
                    }
                }
                else if(inQueue)
                {
                    bd2Image.color = bdColor6;
                }
            }

            // The percentage shows only for a partly researched locked tech; "0%" scales by 100,
            // so 250 of 1000 shows "25%".
            if (ts.hashUploaded > 0 && !ts.unlocked)
            { 
                float hashPercent = Mathf.Clamp01((float)((double)ts.hashUploaded / (double)ts.hashNeeded));
                percentText.text = hashPercent.ToString("0%");
            }
            else
            {
                percentText.text = "";
            }

            if (selected)
            {
                int implicitReqId = history.ImplicitPreTechRequired(techProto.ID);

                int itemQueued = history.TechQueuedCount(techProto.ID);
                bool enqueueCondition1 = history.CanEnqueueTechIgnoreFull(techProto.ID);
                bool enqueueCondition2 = history.CanEnqueueTech(techProto.ID);
                int queueLength = history.techQueueLength;
                // The queue counts as full when its length equals the capacity of the techQueue
                // array.
                bool queueFull = queueLength == history.techQueue.Length;

                if (isCurrentTech)
                {
                    // in progress
                    progressGroup.gameObject.SetActive(true);
                    enqueueButton.gameObject.SetActive(enqueueCondition1);
                    startGroup.gameObject.SetActive(false);
                    startButton.gameObject.SetActive(false);
                    buyoutButton.gameObject.SetActive(false);
                    unlockDirectButton.gameObject.SetActive(false);

                    float hashPercent = Mathf.Clamp01((float)((double)ts.hashUploaded / (double)ts.hashNeeded));
                    progressBar.fillAmount = hashPercent;
                    progressDot.rectTransform.anchoredPosition = new Vector2(hashPercent * progressBar.rectTransform.rect.width, 0);
                    StringBuilderUtility.WriteKMG(tmpsb, 8, ts.hashUploaded);
                    StringBuilderUtility.WriteKMG(tmpsb2, 8, ts.hashNeeded);

                    // avgHps is this frame's hashes times 60. Once 60 history samples exist,
                    // avgHps2 sums the first 60 entries; before that it falls back to avgHps.
                    long avgHps = statistics.techHashedThisFrame * 60;
                    long avgHps2 = 0;
                    int avgHpsCounter2 = statistics.techHashedRecorded >= 60 ? 60 : 0;
                    if (avgHpsCounter2 > 0)
                    {
                        for (int i = 0; i < avgHpsCounter2; i++)
                        {
                            avgHps2 += statistics.techHashedHistory[i];
                        }
                    }
                    else
                    {
                        avgHps2 = avgHps;
                    }

                    // Interactable state is written only when it changes, and LateUpdate is called
                    // immediately so the visible button matches at once; this happens only if the
                    // enqueue button is shown.
                    bool t = !avaliable && enqueueCondition2;
                    if(enqueueButton.button.interactable != t)
                    {
                        enqueueButton.button.interactable = t;
                        if(enqueueCondition1)
                        {
                            enqueueButton.LateUpdate();
                        }
                    }

                    progressText.text = tmpsb.ToString() + " / " + tmpsb2.ToString().TrimStart() + Localization.Translate("空格哈希");
                    // Speed and time remaining show only when hashes arrived this frame; otherwise
                    // the progress dot is made transparent.
                    if (avgHps > 0)
                    {
                        StringBuilderUtility.WriteKMG1000(tmpsb, 8, avgHps2);
                        if (avgHps2 > 0)
                        {
                            // Remaining seconds are remaining hashes over avgHps2, truncated; e.g.
                            // 9000 remaining at 60 per second gives 150 s, shown as 2 min 30 s.
                            int leftSeconds = (int)((ts.hashNeeded - ts.hashUploaded) / avgHps2);
                            int leftSecondsInMinute = leftSeconds % 60;
                            int leftMinutes = leftSeconds / 60;
                            if (leftMinutes < 1)
                            {
                                progressSpeedText.text = Localization.Translate("算力") + tmpsb.ToString().TrimStart()
                                    + Localization.Translate("剩余哈希数") + leftSeconds + Localization.Translate("空格秒");
                            }
                            else
                            {
                                progressSpeedText.text = Localization.Translate("算力") + tmpsb.ToString().TrimStart()
                                    + Localization.Translate("剩余哈希数") + leftMinutes + Localization.Translate("双空格分") + leftSecondsInMinute + Localization.Translate("空格秒");
                            }
                        }
                        else
                        {
                            progressSpeedText.text = "";
                        }
                        progressSpeedText.color = speedColor0;
                        Color color = progressDot.color;
                        color.a = Mathf.Sin(Time.time * 2.5f) * 0.2f + 0.7f;
                        progressDot.color = color;
                        progressErrorText.text = "";
                    }
                    else
                    {
                        progressSpeedText.text = "";
                        progressSpeedText.color = speedColor1;
                        var cc = progressDot.color;
                        cc.a = 0;
                        progressDot.color = cc;
                    }
                }
                else
                {
                    // Not the current tech: this branch fills the start group, with optional
                    // buyout and sandbox unlock buttons beside the start button.
                    long clusterSeedKey = GameMain.data.GetClusterSeedKey();
                    bool inSandbox = GameMain.sandboxToolsEnabled;
                    // The start button shows when the tech can be queued (even with the queue
                    // full), is already queued, or is finished, and its prerequisite is met.
                    bool startAvaliable = (((enqueueCondition1 || itemQueued > 0) || avaliable) && prerequisiteSuffice);
                    // Buyout is offered outside sandbox only when the tree-wide flag is on, the
                    // tech can be enqueued now, its prerequisite is met and it is not hidden.
                    bool showProperty = UITechTree.showProperty && enqueueCondition2 && !inSandbox && prerequisiteSuffice && !techProto.IsHiddenTech;
                    // In sandbox, direct unlock takes buyout's place.
                    bool unlockDirect = enqueueCondition2 && inSandbox;
                    bool propertyAvailable = history.HasPreTechUnlocked(techProto.ID);

                    bool propertyAvaliable2 = propertyAvailable;
                    // Recomputes the property cost still owed. Override items owe ceil(count × (1
                    // − progress)); e.g. 100 at 25% owes 75. Otherwise each item owes ItemPoints ×
                    // remaining hashes / 3600 in integer maths; e.g. 1 × 7200 / 3600 = 2. Any
                    // shortfall only recolours the buyout button.
                    if (showProperty && propertyAvaliable2)
                    {
                        TechState tss = history.techStates[techProto.ID];
                        if (techProto.PropertyOverrideItemArray != null)
                        {
                            for (int i = 0; i < techProto.PropertyOverrideItemArray.Length; i++)
                            {
                                long total = techProto.PropertyOverrideItemArray[i].count;
                                float t1 = Mathf.Clamp01((float)((double)tss.hashUploaded / (double)tss.hashNeeded));
                                int count = Mathf.CeilToInt(total * (1 - t1));
                                StringBuilderUtility.WriteKMG(tmpsb, 8, count);
                                pCostCountTexts[i].text = tmpsb.ToString();
                                if(DSPGame.propertySystem.GetItemAvaliableProperty(clusterSeedKey, techProto.PropertyOverrideItemArray[i].id) < count)
                                {
                                    propertyAvaliable2 = false;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < techProto.itemArray.Length; i++)
                            {
                                int count = (int)(techProto.ItemPoints[i] * (tss.hashNeeded - tss.hashUploaded) / 3600L);
                                StringBuilderUtility.WriteKMG(tmpsb, 8, count);
                                pCostCountTexts[i].text = tmpsb.ToString();
                                if (DSPGame.propertySystem.GetItemAvaliableProperty(clusterSeedKey, techProto.itemArray[i].ID) < count)
                                {
                                    propertyAvaliable2 = false;
                                }
                            }
                        }
                    }
                    showPropertyCostGroup = showProperty && buyoutButton._isPointerEnter && !inSandbox;

                    startButton.gameObject.SetActive(startAvaliable);
                    buyoutButton.gameObject.SetActive(showProperty);
                    unlockDirectButton.gameObject.SetActive(unlockDirect);
                    progressGroup.gameObject.SetActive(false);
                    startGroup.gameObject.SetActive(true);

                    // When another button shares the row, the start button uses the half sprite at
                    // 110 px instead of the full sprite at 150 px.
                    startButtonImg.sprite = (showProperty || unlockDirect) ? button_half : button_full;
                    startButtonRect.sizeDelta = (showProperty || unlockDirect)  ? new Vector2(110f, 40f) : new Vector2(150f, 40f);

                    buyoutButton.transitions[0].normalColor = propertyAvaliable2 ? buyoutNormalColor0 : buyoutNormalColor1;
                    buyoutButton.transitions[0].mouseoverColor = propertyAvaliable2 ? buyoutMouseOverColor0 : buyoutMouseOverColor1;
                    buyoutButton.transitions[0].pressedColor = propertyAvaliable2 ? buyoutPressedColor0 : buyoutPressedColor1;
                    if (showProperty) buyoutButton.updating = true;

                    // The unlock-direct colours follow only whether prerequisite techs are
                    // unlocked, not the property balance.
                    unlockDirectButton.transitions[0].normalColor = propertyAvailable ? buyoutNormalColor0 : buyoutNormalColor1;
                    unlockDirectButton.transitions[0].mouseoverColor = propertyAvailable ? buyoutMouseOverColor0 : buyoutMouseOverColor1;
                    unlockDirectButton.transitions[0].pressedColor = propertyAvailable ? buyoutPressedColor0 : buyoutPressedColor1;
                    if (showProperty) unlockDirectButton.updating = true;

                    bool t = !avaliable && enqueueCondition2;
                    if (startButton.button.interactable != t)
                    {
                        startButton.button.interactable = t;
                        if (startAvaliable)
                        {
                            startButton.LateUpdate();
                        }
                    }

                    // The label is picked in priority order: finished, startable (queue or start),
                    // full queue, already queued, full queue again, else empty.
                    if (avaliable)
                    {
                        startButtonText.text = Localization.Translate("研究完成");
                    }
                    else if (enqueueCondition2)
                    {
                        if (queueLength > 0)
                        {
                            startButtonText.text = Localization.Translate("加入队列");
                        }
                        else
                        {
                            startButtonText.text = Localization.Translate("启动");
                        }
                    }
                    else if (enqueueCondition1 && queueFull)
                    {
                        startButtonText.text = Localization.Translate("研究队列已满");
                    }
                    else if (itemQueued > 0)
                    {
                        startButtonText.text = Localization.Translate("排队中");
                    }
                    else if (queueFull)
                    {
                        startButtonText.text = Localization.Translate("研究队列已满");
                    }
                    else
                    {
                        startButtonText.text = "";
                    }

                    // The local techProto here is the implicit requirement and shadows the field,
                    // so this.techProto supplies the PreTechsMax choice. If the lookup returns
                    // null, the tip keeps its previous text and visibility.
                    if (implicitReqId > 0)
                    {
                        var techProto = LDB.techs.Select(implicitReqId);
                        if (techProto != null)
                        {
                            if (this.techProto.PreTechsMax)
                            {
                                implicitReqTipText.text = string.Format(Localization.Translate("需要隐式科技"), techProto.nameAndMaxLevel);
                            }
                            else
                            {
                                implicitReqTipText.text = string.Format(Localization.Translate("需要隐式科技"), techProto.nameAndLevel);
                            }
                            implicitReqTipText.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        implicitReqTipText.text = "";
                        implicitReqTipText.gameObject.SetActive(false);
                    }

                    // Clearing the percent while selected also resets the icon to its focus-driven
                    // position in UpdateLayoutDynamic.
                    percentText.text = "";
                }
            }
            else
            {
                // Unselected nodes hide every action group.
                progressGroup.gameObject.SetActive(false);
                startGroup.gameObject.SetActive(false);
                buyoutButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Full content rebuild, run from SetTechProto and _OnOpen. It sets colours, texts, the icon,
    /// unlock recipe icons, both cost lists, and the progress or start group, and it offsets the
    /// lower groups by the unlock text overflow.
    /// </summary>
    public void UpdateInfoComplete()
    {
        if (techProto != null)
        {
            GameHistoryData history = GameMain.history;
            TechState ts = history.TechState(techProto.ID);
            bool avaliable = history.TechUnlocked(techProto.ID);
            bool hasPreTechUnlocked = history.PreTechUnlocked(techProto.ID);

            panelRect.anchoredPosition = tree.GetSqueezedPos(techProto.Position);

            panelCanvas.alpha = hasPreTechUnlocked ? 1f : 1f;
            // Three background states: prerequisites locked, available but not unlocked, unlocked.
            bgImage.color = hasPreTechUnlocked
                ? (avaliable ? bgColor2 : bgColor1)
                : bgColor0;
            titleText.color = hasPreTechUnlocked ? titleColor1 : titleColor0;

            bd2Image.enabled = avaliable || history.currentTech == techProto.ID;
            bd1Image.enabled = selected || history.currentTech == techProto.ID;
            if (avaliable)
            {
                bd1Image.color = bdColor1;
            }
            else
            {
                bd1Image.color = bdColor2;
            }
            if (avaliable)
            {
                bd2Image.color = bdColor3;
            }
            else
            {
                bd2Image.color = bdColor4;
            }

            titleText.text = techProto.name;
            developTipText.gameObject.SetActive(!techProto.Published && !ignorePublish);

            if (ts.curLevel > 0)
            {
                levelText.text = Localization.Translate("等级") + ts.curLevel;
                titleText2.text = techProto.name + " ( " + ts.curLevel + " )";
            }
            else
            {
                levelText.text = "";
                titleText2.text = techProto.name;
            }

            techIcon.sprite = techProto.iconSprite;
            if (techIcon.sprite == null)
            {
                techIcon.sprite = defaultIcon;
            }

            if (!string.IsNullOrEmpty(techProto.description))
            {
                techDescText.text = techProto.description;
                descHeight = (int)techDescText.preferredHeight;
            }

            // An unpublished tech gets the placeholder icon, and its title and icon become almost
            // transparent.
            if (!techProto.Published && !ignorePublish)
            {
                techIcon.sprite = unpublishedIcon;
                titleText2.text = titleText2.text + Localization.Translate("努力制作");
                titleText2.color = new Color(1f, 1f, 1f, 0.04f);
                techIcon.color = new Color(1f, 1f, 1f, 0.02f);
            }

            // The box width is capped at three cells: 2 + 46 × min(3, n).
            unlockIconBox.sizeDelta = new Vector2(2 + kGridSize * Mathf.Min(3, techProto.unlockRecipeArray.Length), unlockIconBox.sizeDelta.y);
            if (techProto.unlockRecipeArray.Length > 0)
            {
                // Bounded by both arrays, so recipes beyond the available buttons get no icon.
                for (int i = 0; i < techProto.unlockRecipeArray.Length && i < unlockButtons.Length; i++)
                {
                    RecipeProto recipeProto = techProto.unlockRecipeArray[i];
                    unlockIcons[i].sprite = recipeProto.iconSprite;
                    // Explicit recipes pass their negated recipe ID to the tip; others pass their
                    // first result item ID.
                    unlockButtons[i].tips.itemId = recipeProto.Explicit ? -recipeProto.ID : recipeProto.Results[0];
                    unlockButtons[i].tips.itemInc = 0;
                    unlockButtons[i].tips.itemCount = 0;
                    unlockButtons[i].tips.type = UIButton.ItemTipType.Other;
                    unlockIcons[i].gameObject.SetActive(true);
                }
                unlockTextTrans.anchoredPosition = new Vector2(40, -54);
            }
            else
            {
                // With no recipes the icon box is hidden and the unlock text moves up to (0, -24).
                unlockIconBox.gameObject.SetActive(false);
                unlockTextTrans.anchoredPosition = new Vector2(0, -24);
            }
            unlockText.text = techProto.UnlockFunctionText(tmpsb3);
            float descHeight2 = string.IsNullOrEmpty(unlockText.text) ? 0 : unlockText.preferredHeight + (-unlockTextTrans.anchoredPosition.y) - maxUnlockHeight;
            if (descHeight2 < 0)
            {
                descHeight2 = 0;
            }
            // The cost rows sit at y -138 and the start and progress groups at -202, each pushed
            // down by the overflow; e.g. 20 px of overflow puts costs at -158.
            costGroup.anchoredPosition = pCostGroup.anchoredPosition = costBg.anchoredPosition = new Vector2(14, -138 - descHeight2);
            startGroup.anchoredPosition = new Vector2(14, -202 - descHeight2);
            progressGroup.anchoredPosition = new Vector2(14, -202 - descHeight2);

            // Property cost icons come from the override list when one exists, else from the
            // research items; the pCost arrays must be at least as long as whichever list is used.
            if(techProto.PropertyOverrideItemArray != null)
            {
                for (int i = 0; i < techProto.PropertyOverrideItemArray.Length; i++)
                {
                    int itemId = techProto.PropertyOverrideItemArray[i].id;
                    ItemProto itemProto = LDB.items.Select(itemId);
                    pCostIcons[i].sprite = itemProto == null ? null : itemProto.propertyIconSprite;
                    long total = techProto.PropertyOverrideItemArray[i].count;
                    StringBuilderUtility.WriteKMG(tmpsb, 8, total);
                    pCostCountTexts[i].text = tmpsb.ToString();
                    pCostIcons[i].gameObject.SetActive(true);
                    pCostCountTexts[i].gameObject.SetActive(true);
                }
            }
            else
            {
                for (int i = 0; i < techProto.itemArray.Length; i++)
                {
                    var itemProto = techProto.itemArray[i];
                    pCostIcons[i].sprite = itemProto != null ? itemProto.propertyIconSprite : null;
                    // The full-level cost is hashes needed × ItemPoints / 3600 in integer maths;
                    // e.g. 36000 × 2 / 3600 = 20.
                    long count = techProto.GetHashNeeded(ts.curLevel) * techProto.ItemPoints[i] / 3600L;
                    StringBuilderUtility.WriteKMG(tmpsb, 8, count);
                    pCostCountTexts[i].text = tmpsb.ToString();
                    pCostIcons[i].gameObject.SetActive(true);
                    pCostCountTexts[i].gameObject.SetActive(true);
                }
            }

            for (int i = 0; i < techProto.itemArray.Length; i++)
            {
                ItemProto itemProto = techProto.itemArray[i];
                costIcons[i].sprite = itemProto != null ? itemProto.iconSprite : null;
                costButtons[i].tips.itemId = itemProto != null ? itemProto.ID : 0;
                costButtons[i].tips.itemInc = 0;
                costButtons[i].tips.itemCount = 0;
                costButtons[i].tips.type = UIButton.ItemTipType.Other;
                costButtons[i].data = itemProto != null ? itemProto.ID : 0;
                long count = techProto.GetHashNeeded(ts.curLevel) * techProto.ItemPoints[i] / 3600L;
                StringBuilderUtility.WriteKMG(tmpsb, 8, count);
                costCountTexts[i].text = tmpsb.ToString();
                costIcons[i].gameObject.SetActive(true);
                costCountTexts[i].gameObject.SetActive(true);
            }
            if (history.currentTech == techProto.ID)
            {
                // in progress
                progressGroup.gameObject.SetActive(true);
                startGroup.gameObject.SetActive(false);

                float hashPercent = Mathf.Clamp01((float)((double)ts.hashUploaded / (double)ts.hashNeeded));
                progressBar.fillAmount = hashPercent;
                progressDot.rectTransform.anchoredPosition = new Vector2(hashPercent * progressBar.rectTransform.rect.width, 0);
                StringBuilderUtility.WriteKMG(tmpsb, 8, ts.hashUploaded);
                StringBuilderUtility.WriteKMG(tmpsb2, 8, ts.hashNeeded);
                progressText.text = tmpsb.ToString() + " / " + tmpsb2.ToString().TrimStart() + Localization.Translate("空格哈希");
            }
            else
            {
                progressGroup.gameObject.SetActive(false);
                startGroup.gameObject.SetActive(true);
                startButton.button.interactable = !avaliable;
                // The start button shows only when prerequisite techs are unlocked; for a selected
                // node UpdateInfoDynamic overrides this every late update.
                startButton.gameObject.SetActive(hasPreTechUnlocked);
                startButtonText.text = avaliable ? Localization.Translate("研究完成") : Localization.Translate("启动");
            }
            long hashNeeded2 = techProto.GetHashNeeded(ts.curLevel);
            StringBuilderUtility.WriteKMG(tmpsb, 8, hashNeeded2);
            hashValueText.text = tmpsb.ToString().TrimStart() + Localization.Translate("大号哈希块");
            // Hashes are divided by 60 with integer division to give the seconds figure; e.g. 7200
            // hashes gives 120.
            hashTip.tips.tipText = Localization.Translate("相当于一个研究站") + (hashNeeded2 / 60) + Localization.Translate("秒工作量");
        }
    }

    /// <summary>
    /// Both tables are indexed by tech Level 1..5, with 0 unused; e.g. Level 3 requires 30 of type
    /// 6002.
    /// </summary>
    static public int[] metaReqQuantity = new int[] {0, 6, 30, 30, 30, 30 };
    static public int[] metaReqType = new int[] { 0, 6001, 6001, 6002, 6003, 6004 };

    protected override void _OnOpen()
    {
        UpdateInfoComplete();
        // Focus snaps to its target so a freshly opened node appears at final size, and
        // forceUpdate makes the layout pass run even though focus has not moved.
        focusState = selected ? 2.4f : isPointerEntered ? 1.0f : -0.8f;
        UpdateLayoutDynamic(true);
    }

    protected override void _OnClose()
    {
        // Closing clears hover and parks focus at 0; _OnOpen sets it again from selection and
        // hover.
        OnPointerExit();
        focusState = 0;
    }

    protected override void _OnUpdate()
    {
        // Layout runs in Update and info in LateUpdate, so visibility set in UpdateInfoDynamic
        // wins for the frame.
        UpdateLayoutDynamic();
    }

    protected override void _OnLateUpdate()
    {
        UpdateInfoDynamic(false);
    }

    void OnStartButtonClick(int _data)
    {
        DoStartTech();
    }

    /// <summary>
    /// Tech 1 is never enqueued. A tech whose first prerequisite is tech 1 also triggers the tree's
    /// tip before it is enqueued.
    /// </summary>
    void DoStartTech()
    {
        if (techProto.ID == 1)
        {
            return;
        }

        if (techProto.PreTechs.Length > 0 && techProto.PreTechs[0] == 1)
        {
            tree.ShowRandomTip1();
        }
        if (techProto != null)
        {
            GameMain.history.EnqueueTech(techProto.ID);
        }
    }

    const int kBlueprintTechID = 2701;
    const int kBlueprintTechID_2 = 2702;
    const int kBlueprintTechID_3 = 2703;
    const int kBlueprintTechID_4 = 2704;
    const int kBlueprintTechID_5 = 2705;

    /// <summary>
    /// Checks run in order: paused, locked prerequisite techs, insufficient property. If the
    /// account has not used property before, a confirm dialog is shown with DoBuyoutTech as its
    /// callback; otherwise the buyout runs at once.
    /// </summary>
    public void OnBuyoutButtonClick(int _data)
    {
        if(GameMain.isFullscreenPaused) 
        {
            return;
        }
        if (!GameMain.data.history.HasPreTechUnlocked(techProto.ID))
        {
            UIRealtimeTip.Popup(Localization.Translate("存在未解锁的前置科技"), true);
            return;
        }
        if (!GameMain.data.history.CheckPropertyAdequateForBuyout(techProto.ID))
        {
            UIRealtimeTip.Popup(Localization.Translate("元数据不足"), true);
            return;
        }
        if (!GameMain.data.history.hasUsedPropertyBanAchievement)
        {
            UIMessageBox.Show(
                Localization.Translate("初次使用元数据标题"), 
                Localization.Translate("初次使用元数据描述"),
                Localization.Translate("取消"), 
                Localization.Translate("确定"),
                2, null, DoBuyoutTech);
            return;
        }
        DoBuyoutTech();
    }

    /// <summary>
    /// Tech 1 and hidden techs cannot be bought out; the tip shows only when BuyoutTech reports
    /// success.
    /// </summary>
    void DoBuyoutTech()
    {
        if (techProto.ID == 1)
        {
            return;
        }

        if (techProto == null)
        {
            return;
        }
        if (techProto.IsHiddenTech)
        {
            return;
        }
        if (GameMain.history.BuyoutTech(techProto.ID) && techProto.PreTechs.Length > 0 && techProto.PreTechs[0] == 1)
        {
            tree.ShowRandomTip1();
        }
    }

    /// <summary>
    /// Sandbox unlock checks only pause state and prerequisite techs before calling
    /// UnlockTechUnlimited with true.
    /// </summary>
    public void OnUnlockDirectButton(int _data)
    {
        if(GameMain.isFullscreenPaused) 
        {
            return;
        }
        if (!GameMain.data.history.HasPreTechUnlocked(techProto.ID))
        {
            UIRealtimeTip.Popup(Localization.Translate("存在未解锁的前置科技"), true);
            return;
        }
        GameMain.history.UnlockTechUnlimited(techProto.ID, true);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        tree.mouseInTechTree = true;
        OnPointerEnter();
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        tree.mouseInTechTree = false;
        OnPointerExit();
    }

    /// <summary>
    /// Hinders are sent to the back on any click. A left click selects only if the tree drag offset
    /// is under 4 px, so drags do not toggle selection; a right click goes to the tree's blank-area
    /// handler.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        UIRoot.instance.uiGame.SendAllHindersToBack();
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (tree.dragOffset.magnitude < 4)
            {
                OnPointerDown();
            }
        }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            tree.OnBlankUp(eventData);
        }
    }


    /// <summary>
    /// Tech 1 never takes hover focus, and unpublished techs never do either unless ignorePublish
    /// is set.
    /// </summary>
    void OnPointerEnter()
    {
        isPointerEnteredIgnoreZoom = true;
        if (techProto.ID == 1)
        { 
            return;
        }

        if (tree.zoomed < 0.01f)
        {
            if (techProto.Published || ignorePublish)
            {
                isPointerEntered = true;
            }
        }
    }

    void OnPointerExit()
    {
        isPointerEnteredIgnoreZoom = false;
        if (techProto.ID == 1)
        { 
            return;
        }

        isPointerEntered = false;
    }

    /// <summary>
    /// Toggles this node as the tree's selection; an unpublished tech clears the selection instead.
    /// Hand items are emptied on every accepted click.
    /// </summary>
    void OnPointerDown()
    {
        if (techProto.ID == 1)
        {
            return;
        }

        if (techProto.Published || ignorePublish)
        {
            if (tree.selected != this)
            {
                tree.selected = this;
            }
            else
            {
                tree.selected = null;
            }
        }
        else
        {
            tree.selected = null;
        }
        GameMain.mainPlayer.SetHandItems(0, 0, 0);
    }

    /// <summary>
    /// Last icon clicked and its game time, used to detect double clicks within 0.33 time units.
    /// </summary>
    double dblClickTime = 0.0;

    int dblClickObj = 0;

    /// <summary>
    /// Receives an icon's data value. A second click on the same positive id within 0.33 opens the
    /// replicator for it if unlocked, else shows a not-unlocked tip. Every click then records the
    /// id and time and also toggles this node's selection through OnPointerDown.
    /// </summary>
    private void OnOtherIconClick(int obj)
    {
        if (techProto.ID == 1)
        {
            return;
        }

        if (obj > 0)
        {
            if (obj == dblClickObj && GameMain.gameTime - dblClickTime < 0.33)
            {
                dblClickObj = 0;
                dblClickTime = 0.0;
                if (GameMain.history.ItemUnlocked(obj))
                {
                    UIRoot.instance.uiGame.FocusOnReplicate(obj);
                }
                else
                {
                    var itemProto = LDB.items.Select(obj);
                    if (itemProto != null)
                    {
                        UIRealtimeTip.Popup(itemProto.name + Localization.Translate("尚未解锁"), true);
                    }
                }
            }
            dblClickObj = obj;
            dblClickTime = GameMain.gameTime;
        }
        OnPointerDown();
    }

    /// <summary>
    /// Opens the production window on tab 7 only when the stat window is not already active.
    /// </summary>
    public void OnPreReqIconButtonClicked(int _data)
    {
        if(!UIRoot.instance.uiGame.statWindow.active )
        {
            UIRoot.instance.uiGame.OpenProductionWindow();
            UIRoot.instance.uiGame.statWindow.OnTabButtonClick(7);
        }
    }

    /// <summary>
    /// Only the five prerequisite ids fill the row. The item named by metaReqType[Level] supplies
    /// the small icon and name, and the requirement text is placed after icon, name and
    /// preReqMargin. The lookup result is dereferenced directly, so that item must exist.
    /// </summary>
    void SetTechPrerequisite(TechProto proto)
    {
        if (proto == null)
        {
            prerequisiteText.text = "";
            return;
        }
        int id = proto.ID;
        if (id >= kBlueprintTechID && id <= kBlueprintTechID_5)
        {
            int techLevel = proto.Level;
            int reqQuantity = metaReqQuantity[techLevel];
            int reqType = metaReqType[techLevel];
            prerequisiteText.text = String.Format(Localization.Translate("前提条件元电磁"), reqQuantity);
            ItemProto pItemProto = LDB.items.Select(reqType);
            preReqIcon.sprite = pItemProto.propertyIconSpriteSmall;
            preReqItem.text = pItemProto.propertyName;
            float prereqItemTextLen = preReqItem.preferredWidth;
            float prereqIconLen = preReqIcon.rectTransform.rect.width;
            prerequisiteText.rectTransform.anchoredPosition = new Vector2(Mathf.Round(preReqIcon.rectTransform.anchoredPosition.x + prereqItemTextLen + prereqIconLen + preReqMargin), prerequisiteText.rectTransform.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Returns false when no game data is loaded or the id is outside 2701–2705; otherwise it
    /// compares total production of the level's item type with the required quantity.
    /// </summary>
    bool DeterminePrerequisiteSuffice()
    {
        if (GameMain.data == null)
        {
            return false;
        }
        int id = techProto.ID;
        if (id >= kBlueprintTechID && id <= kBlueprintTechID_5)
        {
            int techLevel = techProto.Level;
            int reqQuantity = metaReqQuantity[techLevel];
            if (CalculateEMProduction(techLevel) >= reqQuantity)
            {
                return true;
            }
        }
        return false;
    }

    int CalculateEMProduction(int techLevel)
    {
        int emReqMod = metaReqType[techLevel];
        int emProd = DSPGame.propertySystem.GetItemTotalProduction(emReqMod);
        return emProd;
    }

    /// <summary>
    /// True exactly for ids 2701–2705, the same range the other prerequisite checks test.
    /// </summary>
    bool HasPrerequisite()
    {
        switch (techProto.ID)
        {
            case kBlueprintTechID_5:
            {
                return true;
            }
            case kBlueprintTechID_4:
            {
                return true;
            }
            case kBlueprintTechID_3:
            {
                return true;
            }
            case kBlueprintTechID_2:
            {
                return true;
            }
            case kBlueprintTechID:
            {
                return true;
            }
            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Non-hidden techs report visible without opening or closing the node. A hidden tech closes
    /// the node and returns false if any PreItem is locked while the tech itself is not unlocked;
    /// otherwise, including an empty PreItem list, the node is opened.
    /// </summary>
    public bool DetermineHiddenTechVisible()
    {
        GameHistoryData history = GameMain.history;
        TechProto postProto = techProto;
        if (!postProto.IsHiddenTech)
        {
            return true;
        }
        else 
        {
            for (int j = 0; j < postProto.PreItem.Length; j++)
            {
                int preItem = postProto.PreItem[j];
                bool reqSuffice = history.ItemUnlocked(preItem);
                bool hasUnlocked = history.TechUnlocked(postProto.ID);
                if (!reqSuffice && !hasUnlocked)
                {
                    this._Close();
                    return false;
                }
            }
            this._Open();
            return true;
        }
    }
}
