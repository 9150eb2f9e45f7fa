/*
 * Drives a sandbox placement menu that picks what the player's plant action places or removes:
 * vein types in categories 1 and 2, vegetation in 3 and 4, the item with proto ID 2030 in 5, a
 * tools group in 6, and removal mode in 10. Category buttons, number keys and the dismantle key
 * all go through OnCategoryButtonClick, and SetCurrentCategory rebuilds the child buttons and
 * layouts. Child buttons, F keys and vegetation buttons go through OnChildButtonClick, which
 * writes the choice into actionPlant. Each frame _OnUpdate syncs highlights and fades every group
 * in or out by alpha. Player, controller and actionPlant are cached in _OnOpen and cleared in
 * _OnClose, so most methods do nothing while the menu is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;

public class UISandboxMenu : ManualBehaviour
{

    /// <summary>
    /// Indexed by category number: button i is highlighted while currentCategory equals i, and
    /// number key n selects category n for n from 1 to the array length minus 1.
    /// </summary>
    [SerializeField]
    public UIButton[] categoryButtons;
    [SerializeField]
    public Image[] categoryIcons;
    [SerializeField]
    public Text[] categoryTips;
    /// <summary>
    /// Shared child slots. In categories 1 and 2, slot i shows the vein at column i of the vein
    /// table. In category 5 only slot 1 is shown.
    /// </summary>
    [SerializeField]
    public UIButton[] childButtons;
    [SerializeField]
    public Image[] childIcons;

    [SerializeField]
    public UIToggle veinRandomRotToggle;
    [SerializeField]
    public GameObject veinAmountSliderGO;
    [SerializeField]
    public Slider veinAmountSlider;
    [SerializeField]
    public Text veinAmountText;

    [SerializeField]
    public UIToggle veinFilterToggle;
    [SerializeField]
    public UIToggle vegeFilterToggle;

    [SerializeField]
    public GameObject infiniteItemTip;

    [SerializeField]
    public RectTransform panelBgRect;
    [SerializeField]
    public RectTransform generalGroup;

    [SerializeField]
    public RectTransform vegeScrollViewConent;
    [SerializeField]
    public RectTransform vegeGroup;
    [SerializeField]
    public RectTransform localVegeGroup;
    [SerializeField]
    public RectTransform otherVegeGroup;
    [SerializeField]
    public CanvasGroup localVegeCanvas;
    [SerializeField]
    public CanvasGroup otherVegeCanvas;
    [SerializeField]
    public UIButton vegeButtonPrefab;
    /// <summary>
    /// Filled by SetVegeLayout from vegeButtonDic. The button's data holds the vegetation proto ID,
    /// which _OnUpdate compares with actionPlant.handVegeProtoId to highlight it.
    /// </summary>
    [SerializeField]
    public List<UIButton> localVegeButtons;
    [SerializeField]
    public List<UIButton> otherVegeButtons;

    [SerializeField]
    public RectTransform toolsGroup;
    [SerializeField]
    public CanvasGroup toolsCanvas;
    [SerializeField]
    public Slider fastBuildBatchSizeSlider;
    [SerializeField]
    public Text fastBuildBatchSizeText;
    [SerializeField]
    public Text fastBuildTip;

    [SerializeField]
    public CanvasGroup mainCanvas;
    [SerializeField]
    public CanvasGroup childCanvas;

    [SerializeField]
    public CanvasGroup uxCanvas;
    [SerializeField]
    public UIButton uxSingleButton;
    [SerializeField]
    public UIButton uxAreaButton;

    [SerializeField]
    public GameObject childGroup;
    [SerializeField]
    public GameObject uxGroup;


    /// <summary>
    /// 0 means nothing is chosen. The branches below use 1–2 for veins, 3–4 for local and other
    /// vegetation, 5 for the item, 6 for tools and 10 for removal.
    /// </summary>
    public int currentCategory;
    /// <summary>
    /// Fade levels run from -0.5 to 1 and are shown as max(0, level), so a group rising at 4 per
    /// second stays invisible for 0.125 s after it starts.
    /// </summary>
    private float mainAlpha = -0.5f;
    private float childAlpha = -0.5f;
    private float uxAlpha = -0.5f;
    private float localVegeAlpha = -0.5f;
    private float otherVegeAlpha = -0.5f;
    private float toolsAlpha = -0.5f;

    /// <summary>
    /// These are the categories that show a scrolling group, so generalGroup is tweened open to 240
    /// units only for them.
    /// </summary>
    public bool showGeneralGroup => currentCategory == 3 || currentCategory == 4 || currentCategory == 6;
    public bool isRemovalMode => currentCategory == 10;

    private const int kMaxVeinCategory = 2;
    private const int kMaxVeinChild = 8;
    /// <summary>
    /// A 3 by 9 table indexed [category, child]. Row 0 and column 0 are never filled, so they
    /// always look up as null.
    /// </summary>
    private static VeinProto[,] veinProtos = new VeinProto[kMaxVeinCategory + 1, kMaxVeinChild + 1];

    private const int kMonitorProtoId = 2030;

    /// <summary>
    /// Slider steps 0 to 6 map to these batch sizes, in the same order as the literals written in
    /// OnFastBuildBatchSizeValueChange.
    /// </summary>
    public const int FAST_BUILD_BATCH_SIZE_0 = 0;
    public const int FAST_BUILD_BATCH_SIZE_1 = 1;
    public const int FAST_BUILD_BATCH_SIZE_2 = 5;
    public const int FAST_BUILD_BATCH_SIZE_3 = 10;
    public const int FAST_BUILD_BATCH_SIZE_4 = 50;
    public const int FAST_BUILD_BATCH_SIZE_5 = 100;
    public const int FAST_BUILD_BATCH_SIZE_6 = 1000;

    private static bool staticLoaded = false;
    /// <summary>
    /// Fills the shared vein table once per process, whatever the number of menu instances. Each
    /// entry is placed by its index in LDB.veins.dataArray, so every resulting column must stay
    /// within 0 to 8.
    /// </summary>
    public static void StaticLoad()
    {
        if (!staticLoaded)
        {
            for (int i = 0; i < LDB.veins.dataArray.Length; i++)
            {
                var veinData = LDB.veins.dataArray[i];
                const int deuteriumVeinType = 7;
                // IDs below 7 go to row 1 at column i+1. For example, the entry at index 0 lands
                // at [1,1].
                if (veinData.ID < deuteriumVeinType)
                {
                    veinProtos[1, i + 1] = veinData;
                }
                else
                {
                    // Other IDs go to row 2 at column i-5. For example, index 7 lands at [2,2].
                    veinProtos[2, i - deuteriumVeinType + 2] = veinData;
                }
            }
            staticLoaded = true;
        }
    }

    /// <summary>
    /// Returns null outside rows 0–2 or columns 0–8 and for empty slots, so callers can pass any
    /// category or key index and only need a null check.
    /// </summary>
    public VeinProto GetVeinProto(int category, int child)
    {
        if (category < 0 || category > kMaxVeinCategory)
        {
            return null;
        }
        if (child < 0 || child > kMaxVeinChild)
        {
            return null;
        }
        return veinProtos[category, child];
    }

    protected override void _OnCreate()
    {
        StaticLoad();
    }

    protected override void _OnDestroy()
    {

    }

    /// <summary>
    /// Builds two lookups used by SetVegeLayout: each theme's distinct vegetation IDs, and one
    /// button per eligible vegetation proto.
    /// </summary>
    protected override bool _OnInit()
    {
        this.planetVegesDic = new Dictionary<int, List<int>>();

        for (int i = 0; i < LDB.themes.dataArray.Length; i++)
        {
            List<int> allVegeList = new List<int>();
            ThemeProto theme = LDB.themes.dataArray[i];
            // The six per-theme arrays are merged. The Contains check drops duplicates, so an ID
            // listed in two arrays appears once.
            int[][] allVegeIdList = new int[][] { theme.Vegetables0, theme.Vegetables1, theme.Vegetables2, theme.Vegetables3, theme.Vegetables4, theme.Vegetables5 };
            for (int i1 = 0; i1 < allVegeIdList.Length; i1++)
            {
                for (int i2 = 0; i2 < allVegeIdList[i1].Length; i2++)
                {
                    if (!allVegeList.Contains(allVegeIdList[i1][i2]))
                    {
                        allVegeList.Add(allVegeIdList[i1][i2]);
                    }
                }
            }
            this.planetVegesDic.Add(theme.ID, allVegeList);
        }

        vegeButtonDic = new Dictionary<int, UIButton>();
        // The loop starts at array index 90, not at proto ID 90. Entries with no icon sprite or of
        // type VFX get no button.
        for (int i = 90; i < LDB.veges.dataArray.Length; i++)
        {
            VegeProto vegeData = LDB.veges.dataArray[i];
            if (vegeData.iconSprite == null)
            {
                continue;
            }
            if (vegeData.Type == EVegeType.VFX)
            {
                continue;
            }
            // Each button starts under otherVegeGroup. SetVegeLayout moves it to the local group
            // when the planet theme lists its ID.
            UIButton vegeButton = UnityEngine.Object.Instantiate(vegeButtonPrefab, otherVegeGroup);
            vegeButton.transform.GetChild(0).GetComponent<Image>().sprite = vegeData.iconSprite;
            vegeButton.data = vegeData.ID;
            vegeButton.gameObject.SetActive(true);
            vegeButtonDic.Add(vegeData.ID, vegeButton);
        }

        this.localVegeButtons = new List<UIButton>();
        this.otherVegeButtons = new List<UIButton>();

        // With lastTheme at 0, the first SetVegeLayout call lays out the buttons for any planet
        // whose theme ID is not 0.
        this.lastTheme = 0;
        return true;
    }

    private int lastTheme;
    private Dictionary<int, List<int>> planetVegesDic;
    private Dictionary<int, UIButton> vegeButtonDic;

    private Player player;
    private PlayerController playerController;
    private PlayerAction_Plant actionPlant;

    /// <summary>
    /// Destroys the vegetation buttons made in _OnInit and drops every lookup, so _OnInit must run
    /// again before the menu is used.
    /// </summary>
    protected override void _OnFree()
    {
        this.planetVegesDic.Clear();
        this.planetVegesDic = null;
        foreach (var button in vegeButtonDic.Values)
        {
            UnityEngine.Object.Destroy(button.gameObject);
        }
        vegeButtonDic.Clear();
        vegeButtonDic = null;
        this.localVegeButtons.Clear();
        this.localVegeButtons = null;
        this.otherVegeButtons.Clear();
        this.otherVegeButtons = null;
    }

    /// <summary>
    /// Subscriptions here must match the removals in _OnUnregEvent one for one. Otherwise a handler
    /// would fire twice or keep firing after unregistration.
    /// </summary>
    protected override void _OnRegEvent()
    {
        foreach (var button in vegeButtonDic.Values)
        {
            button.onClick += this.OnChildButtonClick;
        }
        // These data values are passed to OnUXCursorButtonClick and stored as
        // actionPlant.removalCursorType, where 0 is single and 1 is area.
        uxSingleButton.data = 0;
        uxAreaButton.data = 1;
        uxSingleButton.onClick += this.OnUXCursorButtonClick;
        uxAreaButton.onClick += this.OnUXCursorButtonClick;
        veinAmountSlider.onValueChanged.AddListener(OnVeinAmountValueChange);
        fastBuildBatchSizeSlider.onValueChanged.AddListener(OnFastBuildBatchSizeValueChange);
    }

    protected override void _OnUnregEvent()
    {
        foreach (var button in vegeButtonDic.Values)
        {
            button.onClick -= this.OnChildButtonClick;
        }
        uxSingleButton.onClick -= this.OnUXCursorButtonClick;
        uxAreaButton.onClick -= this.OnUXCursorButtonClick;
        veinAmountSlider.onValueChanged.RemoveListener(OnVeinAmountValueChange);
        fastBuildBatchSizeSlider.onValueChanged.RemoveListener(OnFastBuildBatchSizeValueChange);
    }

    /// <summary>
    /// Caches the player objects that every other handler relies on.
    /// </summary>
    protected override void _OnOpen()
    {
        player = GameMain.mainPlayer;
        playerController = player.controller;
        actionPlant = playerController.actionPlant;

        // Every group restarts hidden at alpha -0.5 and fades in again from UpdateMainUIs.
        ResetGroupAlphas();
        if (player != null)
        {
            SetCurrentCategory(0);
            this.veinRandomRotToggle.isOn = actionPlant.veinRandomRot;
        }
        UpdateParametersUIDisplay();
    }

    /// <summary>
    /// Category 0 is set before the player is cleared, because SetCurrentCategory does nothing
    /// without a player. Setting it afterwards would skip CloseRemovalMode and the button reset.
    /// </summary>
    protected override void _OnClose()
    {
        SetCurrentCategory(0);
        actionPlant.SetNoneMode();

        player = null;
        playerController = null;
        actionPlant = null;

        ResetGroupAlphas();
    }

    /// <summary>
    /// Runs every frame while the menu is open. It fades the groups, handles hotkeys, mirrors
    /// actionPlant state into highlights and toggles, and falls back to category 0 when planting is
    /// no longer allowed.
    /// </summary>
    protected override void _OnUpdate()
    {
        UpdateMainUIs();
        if (player == null)
        {
            return;
        }

        // When VFInput no longer reports readyToPlant, any open category is dropped so no
        // placement stays selected.
        if (!VFInput.readyToPlant && currentCategory != 0)
        {
            currentCategory = 0;
            SetCurrentCategory(currentCategory);
        }

        // KeyCode.Alpha1 + (i - 1) maps key 1 to category 1, key 2 to category 2, and so on.
        // Category 0 has no key.
        for (int i = 1; i <= categoryButtons.Length - 1; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + (i - 1)) && VFInput.inScreen && VFInput.readyToPlant && !VFInput.inputing && !UIGridSplit.opened)
            {
                OnCategoryButtonClick(i);
                VFAudio.Create("ui-click-0", null, Vector3.zero, true);
            }
        }
        // F1 to F10 pick child slots 1 to 10 only while the child group is shown. In removal mode
        // that group is hidden, so F1 and F2 go to the cursor hotkeys instead.
        if (childGroup.gameObject.activeSelf)
        {
            for (int i = 1; i <= 10; i++)
            {
                if (Input.GetKeyDown(KeyCode.F1 + (i - 1)) && VFInput.inScreen && VFInput.readyToPlant && !VFInput.inputing)
                {
                    OnChildButtonClick(i);
                    VFAudio.Create("ui-click-0", null, Vector3.zero, true);
                }
            }
        }
        // The dismantle key toggles category 10. A second press returns to 0 through
        // OnCategoryButtonClick.
        if (VFInput._dismantleModeKey && !VFInput.inputing && VFInput.inScreen && VFInput.readyToPlant)
        {
            OnCategoryButtonClick(10);
            VFAudio.Create("ui-click-0", null, Vector3.zero, true);
        }

        // The vein amount slider and the random rotation toggle only apply to categories 0 to 2.
        veinAmountSliderGO.SetActive(currentCategory <= 2);
        this.veinRandomRotToggle.gameObject.SetActive(currentCategory <= 2);
        actionPlant.veinRandomRot = this.veinRandomRotToggle.isOn;
        this.infiniteItemTip.SetActive(currentCategory == 5);
        // Vein categories highlight the slot whose proto ID matches the vein in hand. Null slots
        // keep their old highlight.
        if (currentCategory <= 2)
        {
            for (int i = 0; i < kMaxVeinChild; i++)
            {
                VeinProto veinData = GetVeinProto(currentCategory, i);
                if (veinData != null)
                {
                    bool highlighted = actionPlant.handVeinProtoId == veinData.ID;
                    childButtons[i].highlighted = highlighted;
                }

            }

            // Vein proto 7 uses a 0–29 rate scale and every other vein a 0–57 amount scale. The
            // position is rescaled to keep its fraction, so 28 of 57 becomes round(0.491 × 29) =
            // 14, and the amount is then recomputed.
            if (actionPlant.handVeinProtoId == 7 && this.veinAmountSlider.maxValue != 29)
            {
                float temp = this.veinAmountSlider.value / this.veinAmountSlider.maxValue;
                this.veinAmountSlider.maxValue = 29;
                this.veinAmountSlider.value = Mathf.RoundToInt(temp * this.veinAmountSlider.maxValue);
                OnVeinAmountValueChange(0);
            }
            else if (actionPlant.handVeinProtoId != 7 && this.veinAmountSlider.maxValue != 57)
            {
                float temp = this.veinAmountSlider.value / this.veinAmountSlider.maxValue;
                this.veinAmountSlider.maxValue = 57;
                this.veinAmountSlider.value = Mathf.RoundToInt(temp * this.veinAmountSlider.maxValue);
                OnVeinAmountValueChange(0);
            }
        }
        else if (currentCategory <= 4)
        {
            if (currentCategory == 3)
            {
                for (int i = 0; i < localVegeButtons.Count; i++)
                {
                    int vegeType = this.localVegeButtons[i].data;
                    bool highlighted = actionPlant.handVegeProtoId == vegeType;
                    localVegeButtons[i].highlighted = highlighted;
                }
            }
            else if (currentCategory == 4)
            {
                for (int i = 0; i < otherVegeButtons.Count; i++)
                {
                    int vegeType = this.otherVegeButtons[i].data;
                    bool highlighted = actionPlant.handVegeProtoId == vegeType;
                    otherVegeButtons[i].highlighted = highlighted;
                }
            }
        }
        else if (currentCategory == 5)
        {
            // Category 5 has a single visible slot, index 1, which is lit while that item is in
            // the player's hand.
            childButtons[1].highlighted = player.inhandItemId == kMonitorProtoId;
        }

        // Category 10 is kept only while actionPlant reports removal mode. Otherwise the menu
        // falls back to 0.
        if (isRemovalMode && !actionPlant.removalMode)
        {
            currentCategory = 0;
            SetCurrentCategory(currentCategory);
        }

        UpdateUXPanelHotKey();
        UpdateUXPanel();
        // Any left or right click outside panelBgRect and not on GUI, while the tools group is
        // shown, toggles category 6 off.
        if (toolsGroup.gameObject.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
            {
                if (!VFInput.onGUI)
                {
                    if (!RectTransformUtility.RectangleContainsScreenPoint(panelBgRect, Input.mousePosition, UIRoot.instance.overlayCanvas.worldCamera))
                    {
                        OnCategoryButtonClick(6);
                    }
                }
            }
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// Fades each group toward full opacity at 4 per second while its condition holds, and drops it
    /// to -0.5 otherwise. From -0.5 a group is activated after 0.15 s (level 0.1), becomes
    /// interactable after 0.325 s (level 0.8) and is fully opaque after 0.375 s.
    /// </summary>
    private void UpdateMainUIs()
    {
        // mainAlpha only rises. Only ResetGroupAlphas sets it back to -0.5.
        mainAlpha += Time.deltaTime * 4f;
        if (childGroup.activeSelf)
        {
            childAlpha += Time.deltaTime * 4f;
        }
        else
        {
            childAlpha = -0.5f;
        }
        if (uxGroup.activeSelf)
        {
            uxAlpha += Time.deltaTime * 4f;
        }
        else
        {
            uxAlpha = -0.5f;
        }
        if (currentCategory == 3)
        {
            localVegeAlpha += Time.deltaTime * 4f;
        }
        else
        {
            localVegeAlpha = -0.5f;
        }
        if (currentCategory == 4)
        {
            otherVegeAlpha += Time.deltaTime * 4f;
        }
        else
        {
            otherVegeAlpha = -0.5f;
        }
        if (currentCategory == 6)
        {
            toolsAlpha += Time.deltaTime * 4f;
        }
        else
        {
            toolsAlpha = -0.5f;
        }

        // Clamping stops the levels from growing past 1, so a fade-out or restart always begins
        // from a known value.
        mainAlpha = Mathf.Clamp(mainAlpha, -0.5f, 1f);
        childAlpha = Mathf.Clamp(childAlpha, -0.5f, 1f);
        uxAlpha = Mathf.Clamp(uxAlpha, -0.5f, 1f);
        localVegeAlpha = Mathf.Clamp(localVegeAlpha, -0.5f, 1f);
        otherVegeAlpha = Mathf.Clamp(otherVegeAlpha, -0.5f, 1f);
        toolsAlpha = Mathf.Clamp(toolsAlpha, -0.5f, 1f);

        this.mainCanvas.alpha = Mathf.Max(0f, mainAlpha);
        this.childCanvas.alpha = Mathf.Max(0f, childAlpha);
        this.uxCanvas.alpha = Mathf.Max(0f, uxAlpha);
        this.localVegeCanvas.alpha = Mathf.Max(0f, localVegeAlpha);
        this.otherVegeCanvas.alpha = Mathf.Max(0f, otherVegeAlpha);
        this.toolsCanvas.alpha = Mathf.Max(0f, toolsAlpha);

        // Input is accepted only once a group is mostly opaque, which stops clicks on a group that
        // is still fading in.
        this.mainCanvas.interactable = mainAlpha > 0.8f;
        this.childCanvas.interactable = childAlpha > 0.8f;
        this.uxCanvas.interactable = uxAlpha > 0.8f;
        this.localVegeCanvas.interactable = localVegeAlpha > 0.8f;
        this.otherVegeCanvas.interactable = otherVegeAlpha > 0.8f;
        this.toolsCanvas.interactable = toolsAlpha > 0.8f;

        // GameObjects are toggled from the fade levels rather than from the category, so they
        // appear one step after the level passes 0.1.
        vegeGroup.gameObject.SetActive(localVegeAlpha > 0.1f || otherVegeAlpha > 0.1f);
        this.localVegeCanvas.gameObject.SetActive(localVegeAlpha > 0.1f);
        this.otherVegeGroup.gameObject.SetActive(otherVegeAlpha > 0.1f);
        toolsGroup.gameObject.SetActive(toolsAlpha > 0.1f);

        // The general group eases toward 240 or 0 in height through Lerp.Tween, and it is
        // deactivated once the height is at or below 0.1.
        float targetHeight = Lerp.Tween(generalGroup.sizeDelta.y, showGeneralGroup ? 240 : 0, 20f);
        this.generalGroup.sizeDelta = new Vector2(generalGroup.sizeDelta.x, targetHeight);
        this.generalGroup.gameObject.SetActive(targetHeight > 0.1f);
    }

    /// <summary>
    /// In removal mode, F1 picks the single cursor and F2 picks the area cursor.
    /// </summary>
    private void UpdateUXPanelHotKey()
    {
        if (isRemovalMode)
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                OnUXCursorButtonClick(0);
            }
            if (Input.GetKeyDown(KeyCode.F2))
            {
                OnUXCursorButtonClick(1);
            }
        }
    }

    /// <summary>
    /// Each frame in removal mode, the cursor highlights are mirrored from actionPlant and the two
    /// filter toggles are pushed into it. Outside removal mode nothing is written.
    /// </summary>
    private void UpdateUXPanel()
    {
        if (isRemovalMode)
        {
            uxSingleButton.highlighted = actionPlant.removalCursorType == 0;
            uxAreaButton.highlighted = actionPlant.removalCursorType == 1;
            uxSingleButton.updating = true;
            uxAreaButton.updating = true;

            actionPlant.veinRemovalFilter = veinFilterToggle.isOn;
            actionPlant.vegeRemovalFilter = vegeFilterToggle.isOn;
        }
    }

    /// <summary>
    /// Snaps every group to hidden, with both the level and the CanvasGroup state reset, and
    /// collapses the general group's height, so opening or closing shows no leftover frame of a
    /// fade.
    /// </summary>
    private void ResetGroupAlphas()
    {
        mainAlpha = -0.5f;
        childAlpha = -0.5f;
        this.mainCanvas.alpha = 0;
        this.mainCanvas.interactable = false;
        this.childCanvas.alpha = 0;
        this.childCanvas.interactable = false;
        this.childGroup.SetActive(false);
        this.uxCanvas.alpha = 0;
        this.uxCanvas.interactable = false;
        this.uxGroup.SetActive(false);
        localVegeAlpha = -0.5f;
        this.localVegeCanvas.alpha = 0;
        this.localVegeCanvas.interactable = false;
        this.localVegeGroup.gameObject.SetActive(false);
        otherVegeAlpha = -0.5f;
        this.otherVegeCanvas.alpha = 0;
        this.otherVegeCanvas.interactable = false;
        this.otherVegeGroup.gameObject.SetActive(false);
        vegeGroup.gameObject.SetActive(false);
        toolsAlpha = -0.5f;
        this.toolsCanvas.alpha = 0;
        this.toolsCanvas.interactable = false;
        toolsGroup.gameObject.SetActive(false);
        this.generalGroup.sizeDelta = new Vector2(generalGroup.sizeDelta.x, 0);
        this.generalGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches the menu to a category and rebuilds the matching child buttons, vegetation layout
    /// and removal state, then plays the category sound. It does nothing while no player is cached.
    /// </summary>
    public void SetCurrentCategory(int category)
    {
        if (player != null)
        {
            currentCategory = category;
            for (int i = 0; i < categoryButtons.Length; i++)
            {
                if (categoryButtons[i] != null)
                {
                    categoryButtons[i].highlighted = currentCategory == i;
                }
            }
            // Each slot shows the vein at [category, i] with its icon. Empty table slots are
            // hidden and their sprite is cleared.
            if (category == 1 || category == 2)
            {
                childGroup.gameObject.SetActive(true);
                for (int i = 0; i < childButtons.Length; i++)
                {
                    if (childButtons[i] != null)
                    {
                        var veinData = GetVeinProto(category, i);
                        if (veinData != null)
                        {
                            childButtons[i].gameObject.SetActive(true);
                            childIcons[i].sprite = veinData.iconSprite;
                            childButtons[i].button.interactable = true;
                        }
                        else
                        {
                            childButtons[i].gameObject.SetActive(false);
                            childIcons[i].sprite = null;
                        }
                    }
                }
            }
            else if (category == 5)
            {
                // Only slot 1 is used, showing the icon of item 2030.
                childGroup.gameObject.SetActive(true);
                for (int i = 0; i < childButtons.Length; i++)
                {
                    if (childButtons[i] != null)
                    {
                        if (i == 1)
                        {
                            childButtons[i].gameObject.SetActive(true);
                            childIcons[i].sprite = LDB.items.Select(kMonitorProtoId).iconSprite;
                            childButtons[i].button.interactable = true;
                        }
                        else
                        {
                            childButtons[i].gameObject.SetActive(false);
                            childIcons[i].sprite = null;
                        }
                    }
                }
            }
            else
            {
                childGroup.gameObject.SetActive(false);
                for (int i = 0; i < childButtons.Length; i++)
                {
                    if (childButtons[i] != null)
                    {
                        childButtons[i].gameObject.SetActive(false);
                    }
                }
            }

            // Switching to 3 or 4 re-runs the layout, then sets the scroll content height to that
            // group's computed height.
            if (category == 3 || category == 4)
            {
                SetVegeLayout();
                this.vegeScrollViewConent.sizeDelta = new Vector2(0, currentCategory == 3 ? localVegeGroup.sizeDelta.y : otherVegeGroup.sizeDelta.y);
            }

            // Removal mode is entered only when the player is not sailing and the local planet is
            // not gaseous. Any other category closes it.
            if (this.isRemovalMode)
            {
                if (!player.sailing && GameMain.data.localPlanet.type != EPlanetType.Gas)
                {
                    this.actionPlant.SetRemovalMode();
                    this.uxGroup.SetActive(true);
                }
                else
                {
                    this.uxGroup.SetActive(false);
                }
            }
            else
            {
                this.actionPlant.CloseRemovalMode();
                this.uxGroup.SetActive(false);
            }

            VFAudio audio = VFAudio.Create("build-menu-category", null, Vector3.zero, false);
            audio.Play();
        }
    }

    /// <summary>
    /// Splits the vegetation buttons between the local group (IDs listed by the current planet's
    /// theme) and the other group. It lays each group out in rows of 12.
    /// </summary>
    public void SetVegeLayout()
    {
        PlanetData localPlanet = GameMain.localPlanet;
        if (localPlanet != null)
        {
            // The layout is rebuilt only when the theme changes, and only for themes found in
            // planetVegesDic. Otherwise the previous split stays as it was.
            if (this.planetVegesDic.ContainsKey(localPlanet.theme) && this.lastTheme != localPlanet.theme)
            {
                this.lastTheme = localPlanet.theme;

                localVegeButtons.Clear();
                otherVegeButtons.Clear();

                List<int> localVegeList = this.planetVegesDic[localPlanet.theme];
                foreach (var kvp in vegeButtonDic)
                {
                    UIButton button = kvp.Value;
                    if (localVegeList.Contains(kvp.Key))
                    {
                        button.gameObject.transform.SetParent(localVegeGroup);
                        // Button n sits at x = (n % 12) × 50, y = -(n / 12) × 50 - 36. For
                        // example, the 13th button (n = 12) goes to (0, -86).
                        button.GetComponent<RectTransform>().anchoredPosition = new Vector2(localVegeButtons.Count % 12 * 50, -(localVegeButtons.Count / 12) * 50 - 36);
                        localVegeButtons.Add(button);
                    }
                    else
                    {
                        button.gameObject.transform.SetParent(otherVegeGroup);
                        button.GetComponent<RectTransform>().anchoredPosition = new Vector2(otherVegeButtons.Count % 12 * 50, -(otherVegeButtons.Count / 12) * 50 - 36);
                        otherVegeButtons.Add(button);
                    }
                }

                // Height is (rows + 1) × 50 + 40 with rows = count / 12. For example, 12 buttons
                // give (1 + 1) × 50 + 40 = 140.
                this.localVegeGroup.sizeDelta = new Vector2(this.localVegeGroup.sizeDelta.x, (localVegeButtons.Count / 12 + 1) * 50 + 40);
                this.otherVegeGroup.sizeDelta = new Vector2(this.otherVegeGroup.sizeDelta.x, (otherVegeButtons.Count / 12 + 1) * 50 + 40);
            }
        }
    }

    /// <summary>
    /// Clicking the current category again toggles back to 0.
    /// </summary>
    public void OnCategoryButtonClick(int index)
    {
        if (player == null)
        {
            return;
        }
        if (currentCategory != index)
        {
            SetCurrentCategory(index);
        }
        else
        {
            SetCurrentCategory(0);
        }
    }

    /// <summary>
    /// Handles a child pick. For veins the data is a slot index, for vegetation it is a proto ID,
    /// and for category 5 it is ignored. Picking the item already in hand clears it by setting 0.
    /// </summary>
    public void OnChildButtonClick(int data)
    {
        if (player == null)
        {
            return;
        }
        // Category 0 also lands here, but its row is empty, so the lookup returns null and no
        // sound plays.
        if (currentCategory <= kMaxVeinCategory)
        {
            VeinProto veinData = GetVeinProto(currentCategory, data);
            if (veinData == null)
            {
                return;
            }
            if (actionPlant.handVeinProtoId == veinData.ID)
            {
                actionPlant.SetHandVein(0);
            }
            else
            {
                actionPlant.SetHandVein(veinData.ID);
            }
        }
        else if (currentCategory <= 4)
        {
            // Vegetation buttons carry the proto ID itself as data, so it is passed straight to
            // SetHandVege.
            if (actionPlant.handVegeProtoId == data)
            {
                actionPlant.SetHandVege(0);
            }
            else
            {
                actionPlant.SetHandVege(data);
            }
        }
        else if (currentCategory == 5)
        {
            if (player.inhandItemId == kMonitorProtoId)
            {
                player.SetHandItems(0, 0, 0);
            }
            else
            {
                // When the package holds none of item 2030, 100 are added before the item is put
                // in hand.
                if (player.package.GetItemCount(kMonitorProtoId) == 0)
                {
                    player.TryAddItemToPackage(kMonitorProtoId, 100, 0, throwTrash: false);
                }
                player.SetHandItems(kMonitorProtoId, 0, 0);
            }
        }
        VFAudio audio = VFAudio.Create("build-menu-child", null, Vector3.zero, false);
        audio.Play();
    }

    /// <summary>
    /// Sets the removal cursor type (0 single, 1 area) only in removal mode, then refreshes the
    /// highlights.
    /// </summary>
    public void OnUXCursorButtonClick(int obj)
    {
        if (isRemovalMode)
        {
            this.actionPlant.removalCursorType = obj;
        }
        UpdateUXPanel();
    }

    /// <summary>
    /// Re-syncs both parameter displays from current state. It recomputes the vein amount from the
    /// slider and moves the batch slider to the step for the stored batch size.
    /// </summary>
    public void UpdateParametersUIDisplay()
    {
        OnVeinAmountValueChange(0);

        float batchSize = GameMain.preferences.fastBuildBatchSize;
        string str = "";
        // Each threshold is a step value plus 0.01, so a stored 50 selects step 4. Values above
        // 1000.01 leave the slider where it is.
        if (batchSize < 0.01f)
        {
            this.fastBuildBatchSizeSlider.value = 0;
        }
        else if (batchSize < 1.01f)
        {
            this.fastBuildBatchSizeSlider.value = 1;
        }
        else if (batchSize < 5.01f)
        {
            this.fastBuildBatchSizeSlider.value = 2;
        }
        else if (batchSize < 10.01f)
        {
            this.fastBuildBatchSizeSlider.value = 3;
        }
        else if (batchSize < 50.01f)
        {
            this.fastBuildBatchSizeSlider.value = 4;
        }
        else if (batchSize < 100.01f)
        {
            this.fastBuildBatchSizeSlider.value = 5;
        }
        else if (batchSize < 1000.01f)
        {
            this.fastBuildBatchSizeSlider.value = 6;
        }
        // Sizes strictly between 0 and 1000 show as a number with an x suffix, such as 50x. 1000
        // or more, or 0 or less, each show a translated label.
        if (batchSize < 1000f && batchSize > 0f)
        {
            str = batchSize.ToString() + "x";
        }
        else if (batchSize >= 50f)
        {
            str = "所有".Translate();
        }
        else if (batchSize <= 0f)
        {
            str = "关闭".Translate();
        }
        this.fastBuildBatchSizeText.text = str;
    }

    /// <summary>
    /// Divides the rate by VeinData.oilSpeedMultiplier and rounds to the nearest int.
    /// </summary>
    public int OilRateToAmount(int rate)
    {
        return Mathf.RoundToInt((float)rate / VeinData.oilSpeedMultiplier);
    }

    const int minVeinAmount = 1;
    const int maxVeinAmount = 1000000000;
    private StringBuilder sb;
    /// <summary>
    /// Turns the slider position into actionPlant.veinAmount and sets the label. The val argument
    /// is ignored, because the position is always read from the slider.
    /// </summary>
    public void OnVeinAmountValueChange(float val)
    {
        int pos = (int)veinAmountSlider.value;
        int amount = minVeinAmount;
        // For vein proto 7 the position is a rate: position p shows (p + 1) / s, so positions 0 to
        // 29 give 1 to 30, and the rate is converted through OilRateToAmount.
        if (actionPlant.handVeinProtoId == 7)
        {
            amount = OilRateToAmount(pos + 1);
            this.veinAmountText.text = (pos + 1).ToString() + " / s";
        }
        else
        {
            // Positions 0 to 6 map to 1, 5, 10, 50, 100, 200 and 500.
            if (pos <= 6)
            {
                switch (pos)
                {
                    case 0:
                        amount = minVeinAmount;
                        break;
                    case 1:
                        amount = 5;
                        break;
                    case 2:
                        amount = 10;
                        break;
                    case 3:
                        amount = 50;
                        break;
                    case 4:
                        amount = 100;
                        break;
                    case 5:
                        amount = 200;
                        break;
                    case 6:
                        amount = 500;
                        break;
                }
            }
            else if (pos > 6 && pos <= 56)
            {
                // Positions 7 to 56 step through 1 to 10 times 100 × 10^k. Position 7 gives 1 ×
                // 100 × 10 = 1000, position 17 gives 10,000, and position 56 gives 10 × 100 × 10^5
                // = 100,000,000.
                int tempAmount = (pos - 7) % 10 + 1;
                int tempPow = (pos - 7) / 10 + 1;
                amount = tempAmount * 100 * (int)Mathf.Pow(10, tempPow);
            }
            else if (pos == 57)
            {
                amount = maxVeinAmount;
            }

            // These clamps keep the amount within 1 to 1,000,000,000. A position above 57 keeps
            // the starting value of 1.
            if (amount < minVeinAmount)
            {
                amount = minVeinAmount;
            }
            if (amount > maxVeinAmount)
            {
                amount = maxVeinAmount;
            }
            // The builder is created once and reused for each label update. Position 57 shows a
            // translated label instead of a number.
            if (pos <= 56)
            {
                if (this.sb == null)
                {
                    this.sb = new StringBuilder("         ", 10);
                }
                sb.WriteKMG(8, amount, false);
                this.veinAmountText.text = this.sb.ToString();
            }
            else if (pos == 57)
            {
                this.veinAmountText.text = "无限".Translate();
            }
        }
        actionPlant.veinAmount = amount;
    }

    /// <summary>
    /// Snaps the slider position to the nearest step by midpoints (0.5, 1.5, …, 6.5), stores the
    /// batch size in preferences and sets the tip text. Step 0 clears the tip and step 6 shows a
    /// fixed translated tip.
    /// </summary>
    public void OnFastBuildBatchSizeValueChange(float val)
    {
        float pos = this.fastBuildBatchSizeSlider.value;
        GamePrefsData gamePrefsData = GameMain.preferences;
        if (pos < (0 + 1) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 0;
            this.fastBuildTip.text = "";
        }
        else if (pos < (1 + 2) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 1;
        }
        else if (pos < (2 + 3) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 5;
        }
        else if (pos < (3 + 4) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 10;
        }
        else if (pos < (4 + 5) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 50;
        }
        else if (pos < (5 + 6) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 100;
        }
        else if (pos < (6 + 7) / 2f)
        {
            gamePrefsData.fastBuildBatchSize = 1000;
            this.fastBuildTip.text = "快速建造所有提示".Translate();
        }

        // Steps 1 to 5 replace the tip with a formatted message that includes the chosen batch
        // size.
        if (pos > 1/2f && pos < 6f)
        {
            this.fastBuildTip.text = string.Format("快速建造数量提示".Translate(), gamePrefsData.fastBuildBatchSize);
        }

        // Refreshes the slider and label from the value just stored, so the display always matches
        // the preference.
        this.UpdateParametersUIDisplay();
    }
}
