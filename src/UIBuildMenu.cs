/*
 * Runs the build bar. Category buttons 1 to 9 open a row of item slots, category 10 enters
 * dismantle and category 11 enters upgrade, with a reform sub-panel on category 9 and a
 * cursor/filter panel for 10 and 11. A static table maps each item's BuildIndex to a category and
 * slot, and nearly every method reads it. _OnUpdate runs each frame: it fades four canvas groups,
 * unlocks buttons from game history, polls hotkeys, refreshes counts and reform visuals, and
 * schedules reminder tips. SetCurrentCategory switches the visible groups and pushes the matching
 * command into the player controller, and clicks and hotkeys route through it. _OnOpen caches the
 * player and tool references, and _OnClose clears player, which turns most handlers into no-ops.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIBuildMenu : ManualBehaviour
{
	public UIButton[] categoryButtons;

	public Image[] categoryIcons;

	public Text[] categoryTips;

	public UIButton[] childButtons;

	public Image[] childIcons;

	public Text[] childNumTexts;

	public Text[] childTips;

	public UIButton blueprintButton;

	public Text blueprintTip;

	public UISandPanel sandPanel;

	public UIReformSelect reformSelect;

	public UIButton reformTypeButton0;

	public UIButton reformTypeButton1;

	public UIButton reformColorSelectBtn;

	public UIButton veinBuriedButton;

	public UIButton reformAllButton;

	public UIButton reformRevertButton;

	public Image reformColorImage;

	public Image reformColorFloorImage;

	public Image reformTypeImage;

	public Sprite[] reformTypeIcons;

	public UIRandomTip[] randRemindTips;

	public GameObject childGroup;

	public GameObject reformGroup;

	public GameObject uxGroup;

	public CanvasGroup mainCanvas;

	public CanvasGroup childCanvas;

	public CanvasGroup reformCanvas;

	public CanvasGroup uxCanvas;

	public UIButton uxSingleButton;

	public UIButton uxAreaButton;

	public UIButton uxChainButton;

	public UIButton uxLevelButton;

	public UIButton uxFacilityCheck;

	public UIButton uxBeltCheck;

	public UIButton uxInserterCheck;

	public UIButton uxUButton;

	public Image uxLevelImage;

	public Text uxLevelText;

	public Image uxFacilityCheckSign;

	public Image uxBeltCheckSign;

	public Image uxInserterCheckSign;

	public Image uxUButtonIconImage;

	public Color buriedNormalColor;

	public Color buriedMouseoverColor;

	public Color buriedPressedColor;

	public Color excavateNormalColor;

	public Color excavateMouseoverColor;

	public Color excavatePressedColor;

	public Color uxChainUpgradeHighColor;

	public Color uxChainDngradeHighColor;

	public Color uxChainDismantleHighColor;

	public Color uxLevelIconUpgradeColor;

	public Color uxLevelIconDngradeColor;

	public Color uxLevelTextUpgradeColor;

	public Color uxLevelTextDngradeColor;

	public Sprite uxUpgradeSprite;

	public Sprite uxDngradeSprite;

	public Color uButtonColorU0;

	public Color uButtonColorU1;

	public Color uButtonColorU2;

	public Color uButtonColorU3;

	public Color uButtonColorU4;

	public Color uButtonColorU5;

	public Color uButtonColorU6;

	public Color uButtonColorD0;

	public Color uButtonColorD1;

	public Color uButtonColorD2;

	public Color uButtonColorD3;

	public Color uButtonColorD4;

	public Color uButtonColorD5;

	public Color uButtonColorD6;

	public Image buriedIcon;

	public Sprite buriedSprite;

	public Sprite excavateSprite;

	public Color tipTextColor = Color.white;

	public Color tipTextHidingColor = new Color(1f, 1f, 1f, 0f);

	/// <summary>
	/// 0 means no category is open, 1 to 9 are item categories, 10 is dismantle and 11 is upgrade;
	/// the value is compared directly with categoryButtons indices.
	/// </summary>
	public int currentCategory;

	private const int kMaxCategory = 15;

	private const int kMaxChild = 12;

	private static bool staticLoaded = false;

	/// <summary>
	/// Shared by every instance, indexed [category, slot] and filled once by StaticLoad. The
	/// dimensions allow category 0 to 15 and slot 0 to 12; empty cells stay null.
	/// </summary>
	private static ItemProto[,] protos = new ItemProto[16, 13];

	/// <summary>
	/// Reused to format item counts through WriteKMG at width 5, so counts need no new builder each
	/// frame; the text is trimmed before display.
	/// </summary>
	private StringBuilder strb = new StringBuilder("      ", 6);

	/// <summary>
	/// Set just before a hotkey calls a click handler. SetCurrentCategory and OnChildButtonClick
	/// play their sound only while it is set and then clear it, so calls made without it play
	/// nothing from here.
	/// </summary>
	private bool isKeyDownCallingAudio;

	public bool isAnyCategoryUnlocked;

	public bool isAnyUpgradeUnlocked;

	/// <summary>
	/// Each alpha starts at -0.5 and rises by 4 per second, so a group stays invisible for its
	/// first 0.125 s; the canvas alpha is the value floored at 0.
	/// </summary>
	private float mainAlpha = -0.5f;

	private float childAlpha = -0.5f;

	private float reformAlpha = -0.5f;

	private float uxAlpha = -0.5f;

	/// <summary>
	/// Cooldown between reminder tips. It drops by 1 every 60 frames and is set to 60 when a tip
	/// opens, so tips are at least 3600 frames apart.
	/// </summary>
	private float remindCdTime;

	/// <summary>
	/// Which reform brush button is chosen: clear or decal. While category 9 is open, _OnUpdate
	/// rewrites both from reformTool.brushType every frame.
	/// </summary>
	private bool reformClearTypeSelected;

	private bool reformDecalTypeSelected;

	/// <summary>
	/// Set by the reform click handlers so that the same frame's _OnUpdate does not close the popup
	/// they just opened; _OnUpdate clears it right after that check.
	/// </summary>
	private bool reformSelectClicked;

	/// <summary>
	/// The base colors of reformTypeButton1, captured in _OnCreate. Each frame multiplies them by
	/// the brush tint, and starting from the stored values keeps the tint from compounding.
	/// </summary>
	private Color reformTypeBtn1NormalCol;

	private Color reformTypeBtn1MouseoverCol;

	private Color reformTypeBtn1PressedCol;

	private Player player;

	private PlayerController playerController;

	private PlayerAction_Build actionBuild;

	private BuildTool_Reform reformTool;

	private BuildTool_Upgrade upgradeTool;

	private BuildTool_Dismantle dismantleTool;

	private BuildTool_BlueprintCopy blueprintCopyTool;

	/// <summary>
	/// The last child slot clicked and its game time, used for double-click detection in
	/// OnChildButtonClick.
	/// </summary>
	private double dblClickTime;

	private int dblClickIndex;

	/// <summary>
	/// Set by OnPlayerPackageChange and consumed once in the next _OnUpdate, so several inventory
	/// changes in one frame cause a single rebuild.
	/// </summary>
	private bool willPlayerPackageChange;

	/// <summary>
	/// Toggles flipped by the chain button. The hotkey code falls back to them whenever the chain
	/// key is not held, and releasing Shift resets them.
	/// </summary>
	private bool forceUpgradeChain;

	private bool forceDismantleChain;

	public bool isDismantleMode => currentCategory == 10;

	public bool isUpgradeMode => currentCategory == 11;

	/// <summary>
	/// In sandbox mode with instant items, locked categories and slots are shown and usable anyway.
	/// </summary>
	public bool showButtonsAnyways => GameMain.data.gameDesc.isSandboxMode && UIRoot.instance.uiGame.replicator.isInstantItem;

	/// <summary>
	/// Returns true as soon as any slot of the category holds an unlocked item. Only slots 0 to 11
	/// are scanned, and fewer if childNumTexts is shorter.
	/// </summary>
	public bool CategoryUnlocked(int category)
	{
		GameHistoryData history = GameMain.history;
		for (int i = 0; i < 12 && i < childNumTexts.Length; i++)
		{
			if (protos[category, i] != null)
			{
				int itemId = protos[category, i].ID;
				if (history.ItemUnlocked(itemId))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Decodes each BuildIndex as category * 100 + slot. For example 305 gives category 3, slot 5.
	/// Later items with the same BuildIndex overwrite earlier ones.
	/// </summary>
	public static void StaticLoad()
	{
		// The table is static, so only the first menu created pays for the scan.
		if (staticLoaded)
		{
			return;
		}
		for (int i = 0; i < LDB.items.dataArray.Length; i++)
		{
			int buildIndex = LDB.items.dataArray[i].BuildIndex;
			// A BuildIndex of 0 or less keeps the item off the bar.
			if (buildIndex > 0)
			{
				int num = buildIndex / 100;
				int num2 = buildIndex % 100;
				// Out-of-range codes are skipped. For example 1701 gives category 17 and is
				// dropped, so it cannot index outside the 16 by 13 array.
				if (num <= 15 && num2 <= 12)
				{
					protos[num, num2] = LDB.items.dataArray[i];
				}
			}
		}
		staticLoaded = true;
	}

	protected override void _OnCreate()
	{
		// The table must be filled before the reminder tips below are checked against it.
		StaticLoad();
		sandPanel._Create();
		reformSelect._Create();
		for (int i = 0; i < randRemindTips.Length; i++)
		{
			if (!(randRemindTips[i] == null))
			{
				// The featureId uses the same code as BuildIndex. For example 301 points at
				// category 3, slot 1.
				int num = randRemindTips[i].featureId;
				int num2 = num / 100;
				int num3 = num % 100;
				if (protos[num2, num3] != null)
				{
					randRemindTips[i]._Create();
				}
				else
				{
					// A tip whose slot has no item gets featureId 0 and skips its own _Create.
					randRemindTips[i].featureId = 0;
				}
			}
		}
		// These colors must be read here, before _OnUpdate starts tinting them.
		reformTypeBtn1NormalCol = reformTypeImage.color;
		reformTypeBtn1MouseoverCol = reformTypeButton1.transitions[1].mouseoverColor;
		reformTypeBtn1PressedCol = reformTypeButton1.transitions[1].pressedColor;
	}

	protected override bool _OnInit()
	{
		// Also resets the double-click state, so a click right after init cannot count as a second
		// click.
		sandPanel._Init(data);
		reformSelect._Init(data);
		isKeyDownCallingAudio = false;
		for (int i = 0; i < randRemindTips.Length; i++)
		{
			if (!(randRemindTips[i] == null))
			{
				randRemindTips[i]._Init(data);
			}
		}
		dblClickTime = 0.0;
		dblClickIndex = 0;
		return true;
	}

	protected override void _OnFree()
	{
		// Mirrors _OnInit: it frees the sub-panels and tips and clears the double-click and
		// hotkey-audio state.
		sandPanel._Free();
		reformSelect._Free();
		isKeyDownCallingAudio = false;
		for (int i = 0; i < randRemindTips.Length; i++)
		{
			if (!(randRemindTips[i] == null))
			{
				randRemindTips[i]._Free();
			}
		}
		dblClickTime = 0.0;
		dblClickIndex = 0;
	}

	protected override void _OnRegEvent()
	{
		// UIButton passes its data to onClick, so OnUXCursorButtonClick receives 0 for single and
		// 1 for area, and stores it directly as cursorType.
		uxSingleButton.data = 0;
		uxAreaButton.data = 1;
		uxSingleButton.onClick += OnUXCursorButtonClick;
		uxAreaButton.onClick += OnUXCursorButtonClick;
		uxChainButton.onClick += OnUXChainButtonClick;
		uxLevelButton.onClick += OnUXLevelButtonClick;
		uxFacilityCheck.onClick += OnUXFacilityFilterClick;
		uxBeltCheck.onClick += OnUXBeltFilterClick;
		uxInserterCheck.onClick += OnUXInserterFilterClick;
		// The bar's buttons carry their category or slot as data.
		for (int i = 1; i < categoryButtons.Length; i++)
		{
			// Index 0, meaning no category or slot, gets no handler.
			categoryButtons[i].onClick += OnCategoryButtonClick;
		}
		for (int j = 1; j < childButtons.Length; j++)
		{
			childButtons[j].onClick += OnChildButtonClick;
		}
	}

	protected override void _OnUnregEvent()
	{
		// Must remove exactly the handlers added in _OnRegEvent, or repeated open/close cycles
		// would stack duplicate calls.
		uxSingleButton.onClick -= OnUXCursorButtonClick;
		uxAreaButton.onClick -= OnUXCursorButtonClick;
		uxChainButton.onClick -= OnUXChainButtonClick;
		uxLevelButton.onClick -= OnUXLevelButtonClick;
		uxFacilityCheck.onClick -= OnUXFacilityFilterClick;
		uxBeltCheck.onClick -= OnUXBeltFilterClick;
		uxInserterCheck.onClick -= OnUXInserterFilterClick;
		for (int i = 1; i < categoryButtons.Length; i++)
		{
			categoryButtons[i].onClick -= OnCategoryButtonClick;
		}
		for (int j = 1; j < childButtons.Length; j++)
		{
			childButtons[j].onClick -= OnChildButtonClick;
		}
	}

	protected override void _OnOpen()
	{
		// The tool references are cached once per open. Later code assumes they are set, so
		// _OnOpen must run before any update or click.
		player = GameMain.mainPlayer;
		playerController = player.controller;
		actionBuild = playerController.actionBuild;
		reformTool = actionBuild.reformTool;
		upgradeTool = actionBuild.upgradeTool;
		dismantleTool = actionBuild.dismantleTool;
		blueprintCopyTool = actionBuild.blueprintCopyTool;
		// Starts all groups hidden and non-interactive, so the bar fades in from the -0.5 start
		// each time it opens.
		ResetGroupAlphas();
		if (player != null)
		{
			SetCurrentCategory(0);
		}
		reformClearTypeSelected = false;
		reformDecalTypeSelected = false;
	}

	protected override void _OnClose()
	{
		// With player null, _OnUpdate stops after fading and most click handlers return at once.
		player = null;
		sandPanel._Close();
		reformSelect._Close();
		// reformAlpha and uxAlpha are not reset here, but the groups are deactivated, so the next
		// _OnUpdate sets them back to -0.5.
		ResetGroupAlphas();
		reformClearTypeSelected = false;
		reformDecalTypeSelected = false;
	}

	private void ResetGroupAlphas()
	{
		mainAlpha = -0.5f;
		childAlpha = -0.5f;
		mainCanvas.alpha = 0f;
		mainCanvas.interactable = false;
		childCanvas.alpha = 0f;
		childCanvas.interactable = false;
		reformCanvas.alpha = 0f;
		reformCanvas.interactable = false;
		uxCanvas.alpha = 0f;
		uxCanvas.interactable = false;
		childGroup.SetActive(value: false);
		reformGroup.SetActive(value: false);
		uxGroup.SetActive(value: false);
	}

	protected override void _OnUpdate()
	{
		// The main group always fades in. The other groups fade in only while active and snap back
		// to -0.5 when inactive, so each reappearance starts a fresh fade.
		mainAlpha += Time.deltaTime * 4f;
		if (childGroup.activeSelf)
		{
			childAlpha += Time.deltaTime * 4f;
		}
		else
		{
			childAlpha = -0.5f;
		}
		if (reformGroup.activeSelf)
		{
			reformAlpha += Time.deltaTime * 4f;
		}
		else
		{
			reformAlpha = -0.5f;
		}
		if (uxGroup.activeSelf)
		{
			uxAlpha += Time.deltaTime * 4f;
		}
		else
		{
			uxAlpha = -0.5f;
		}
		// The clamp bounds each value to [-0.5, 1], so a long stay open cannot push the fade far
		// past 1.
		mainAlpha = Mathf.Clamp(mainAlpha, -0.5f, 1f);
		childAlpha = Mathf.Clamp(childAlpha, -0.5f, 1f);
		reformAlpha = Mathf.Clamp(reformAlpha, -0.5f, 1f);
		uxAlpha = Mathf.Clamp(uxAlpha, -0.5f, 1f);
		mainCanvas.alpha = Mathf.Max(0f, mainAlpha);
		childCanvas.alpha = Mathf.Max(0f, childAlpha);
		reformCanvas.alpha = Mathf.Max(0f, reformAlpha);
		uxCanvas.alpha = Mathf.Max(0f, uxAlpha);
		// Input is enabled only above 0.8. From -0.5 at 4 per second, that is after about 0.33 s,
		// so a half-faded bar cannot take clicks.
		mainCanvas.interactable = mainAlpha > 0.8f;
		childCanvas.interactable = childAlpha > 0.8f;
		reformCanvas.interactable = reformAlpha > 0.8f;
		uxCanvas.interactable = uxAlpha > 0.8f;
		GameHistoryData history = GameMain.history;
		// Fading still runs after close, but everything below needs a player.
		if (player == null)
		{
			return;
		}
		// Leaving build-ready state collapses any open category.
		if (!VFInput.readyToBuild && currentCategory != 0)
		{
			currentCategory = 0;
			SetCurrentCategory(0);
		}
		isAnyCategoryUnlocked = false;
		// Categories 1 to 9 unlock when any of their slots is unlocked. That also sets
		// isAnyCategoryUnlocked, which gates dismantle below.
		for (int i = 1; i <= 9; i++)
		{
			bool flag = false;
			for (int j = 0; j < 12 && j < childNumTexts.Length; j++)
			{
				if (protos[i, j] != null)
				{
					int itemId = protos[i, j].ID;
					if (history.ItemUnlocked(itemId))
					{
						flag = true;
						isAnyCategoryUnlocked = true;
						break;
					}
				}
			}
			if (flag || showButtonsAnyways)
			{
				categoryButtons[i].button.interactable = true;
				categoryTips[i].gameObject.SetActive(value: true);
				// Alpha1 + (i - 1) maps number key 1 to category 1 and so on up to 9, and only
				// when the screen is in build-ready state and no text input is active.
				if (Input.GetKeyDown(KeyCode.Alpha1 + (i - 1)) && VFInput.inScreen && VFInput.readyToBuild && !VFInput.inputing && !UIGridSplit.opened)
				{
					isKeyDownCallingAudio = true;
					OnCategoryButtonClick(i);
					VFAudio.Create("ui-click-0", null, Vector3.zero, true, 0, -1, -1L);
				}
			}
			else
			{
				// A category that was usable and has just become locked collapses the open
				// category, whichever one it is.
				if (categoryButtons[i].button.interactable)
				{
					SetCurrentCategory(0);
				}
				categoryButtons[i].button.interactable = false;
				categoryTips[i].gameObject.SetActive(value: false);
			}
		}
		// Dismantle is offered once any building category is unlocked.
		if (isAnyCategoryUnlocked || showButtonsAnyways)
		{
			categoryButtons[10].button.interactable = true;
			categoryTips[10].gameObject.SetActive(value: true);
		}
		else
		{
			categoryButtons[10].button.interactable = false;
			categoryTips[10].gameObject.SetActive(value: false);
		}
		// The blueprint button needs a positive blueprint limit.
		blueprintButton.button.interactable = history.blueprintLimit > 0;
		blueprintTip.gameObject.SetActive(history.blueprintLimit > 0);
		isAnyUpgradeUnlocked = false;
		// Upgrade mode unlocks when any one of these four items is unlocked.
		if (history.ItemUnlocked(2002))
		{
			isAnyUpgradeUnlocked = true;
		}
		if (history.ItemUnlocked(2012))
		{
			isAnyUpgradeUnlocked = true;
		}
		if (history.ItemUnlocked(2304))
		{
			isAnyUpgradeUnlocked = true;
		}
		if (history.ItemUnlocked(2104))
		{
			isAnyUpgradeUnlocked = true;
		}
		if (isAnyUpgradeUnlocked || showButtonsAnyways)
		{
			categoryButtons[11].button.interactable = true;
			categoryTips[11].gameObject.SetActive(value: true);
		}
		else
		{
			categoryButtons[11].button.interactable = false;
			categoryTips[11].gameObject.SetActive(value: false);
		}
		// While a slot row is shown, F1 to F10 select slots 1 to 10. The row is hidden in modes 10
		// and 11, so this does not clash with the F-key use in UpdateUXPanelHotKey.
		if (childGroup.gameObject.activeSelf)
		{
			for (int k = 1; k <= 10; k++)
			{
				if (Input.GetKeyDown(KeyCode.F1 + (k - 1)) && VFInput.inScreen && VFInput.readyToBuild && !VFInput.inputing)
				{
					isKeyDownCallingAudio = true;
					OnChildButtonClick(k);
					VFAudio.Create("ui-click-0", null, Vector3.zero, true, 0, -1, -1L);
				}
			}
		}
		// The dismantle and upgrade hotkeys work only when their button is interactable, meaning
		// unlocked this frame.
		if (VFInput._dismantleModeKey && !VFInput.inputing && !VFInput.inCombatScreenGUI && VFInput.inScreen && VFInput.readyToBuild && categoryButtons[10].button.interactable)
		{
			isKeyDownCallingAudio = true;
			OnCategoryButtonClick(10);
			VFAudio.Create("ui-click-0", null, Vector3.zero, true, 0, -1, -1L);
		}
		if (VFInput._upgradeModeKey && !VFInput.inputing && !VFInput.inCombatScreenGUI && VFInput.inScreen && VFInput.readyToBuild && categoryButtons[11].button.interactable)
		{
			isKeyDownCallingAudio = true;
			OnCategoryButtonClick(11);
			VFAudio.Create("ui-click-0", null, Vector3.zero, true, 0, -1, -1L);
		}
		// Rebuilds the slot row once after inventory changes, before the per-frame refresh below.
		if (willPlayerPackageChange)
		{
			willPlayerPackageChange = false;
			DoPlayerPackageChange();
		}
		// The per-frame slot refresh. Unlike SetCurrentCategory, it also shows locked slots in
		// sandbox instant mode.
		if (currentCategory >= 1 && currentCategory <= 9)
		{
			StorageComponent package = player.package;
			for (int l = 0; l < 12 && l < childNumTexts.Length; l++)
			{
				if (protos[currentCategory, l] != null)
				{
					int itemId2 = protos[currentCategory, l].ID;
					if (history.ItemUnlocked(itemId2) || showButtonsAnyways)
					{
						childButtons[l].tips.itemId = itemId2;
						childButtons[l].tips.itemInc = 0;
						childButtons[l].tips.itemCount = 0;
						childButtons[l].tips.corner = 8;
						childButtons[l].tips.delay = 0.2f;
						childButtons[l].tips.type = UIButton.ItemTipType.Other;
						childButtons[l].button.gameObject.SetActive(value: true);
						// The count shown includes items in hand. For example 3 in the package
						// plus 2 held shows 5, and a count of 0 shows no text.
						int num = package.GetItemCount(itemId2);
						bool flag2 = player.inhandItemId == itemId2;
						if (flag2)
						{
							num += player.inhandItemCount;
						}
						StringBuilderUtility.WriteKMG(strb, 5, num);
						childNumTexts[l].text = ((num > 0) ? strb.ToString().Trim() : "");
						childButtons[l].button.interactable = true;
						// Fills an icon only if it is missing, for slots revealed here that
						// SetCurrentCategory left blank.
						if (childIcons[l].sprite == null && protos[currentCategory, l] != null)
						{
							childIcons[l].sprite = protos[currentCategory, l].iconSprite;
						}
						childTips[l].color = tipTextColor;
						childButtons[l].highlighted = flag2;
					}
					else
					{
						childButtons[l].tips.itemId = 0;
						childButtons[l].tips.itemInc = 0;
						childButtons[l].tips.itemCount = 0;
						childButtons[l].tips.type = UIButton.ItemTipType.Other;
						childButtons[l].button.interactable = false;
						childButtons[l].button.gameObject.SetActive(value: false);
					}
				}
			}
			// Brush type 7 is the selection of reformTypeButton0 (see OnReformTypeRemoveClick);
			// any other value counts as a decal brush.
			bool flag3 = reformTool.brushType != 7;
			// Category 9 keeps the sand panel, popup and reform buttons in step with the reform
			// tool every frame.
			if (currentCategory == 9)
			{
				sandPanel._Open();
				sandPanel._Update();
				reformSelect._Update();
				if (reformColorSelectBtn.tipShowing)
				{
					reformTypeButton1.CloseTip();
				}
				if (reformSelect.active)
				{
					reformTypeButton1.CloseTip();
					reformColorSelectBtn.CloseTip();
				}
				int brushColor = reformTool.brushColor;
				Color[] reformCustomColors = player.factory.platformSystem.reformCustomColors;
				// Colors 0 to 15 come from the built-in palette and higher indices from the
				// planet's custom colors. For example brushColor 18 reads custom color 2.
				Color color = ((brushColor < 16) ? Configs.builtin.reformColors[brushColor] : reformCustomColors[brushColor - 16]);
				GameObject gameObject = reformColorSelectBtn.gameObject;
				// The color picker button shows only while the pointer is over the decal button or
				// the color popup is open.
				if (reformTypeButton1._isPointerEnter || reformSelect.reformColorGroup.activeSelf)
				{
					if (!gameObject.activeSelf)
					{
						gameObject.SetActive(value: true);
					}
				}
				else if (gameObject.activeSelf)
				{
					gameObject.SetActive(value: false);
				}
				reformColorImage.color = color;
				UIButton.Transition transition = reformTypeButton1.transitions[1];
				// Tints the decal button's image and every transition state from the stored base
				// colors.
				Color color2 = ToUIReformTypeImageColor(color);
				reformTypeImage.color = reformTypeBtn1NormalCol * color2;
				transition.normalColor = reformTypeBtn1NormalCol * color2;
				transition.mouseoverColor = reformTypeBtn1MouseoverCol * color2;
				transition.pressedColor = reformTypeBtn1PressedCol * color2;
				// The floor swatch is shown opaque whatever the brush alpha.
				color.a = 1f;
				reformColorFloorImage.color = color;
				reformTypeButton0.tips.itemId = 0;
				reformTypeButton0.tips.itemInc = 0;
				reformTypeButton0.tips.itemCount = 0;
				reformTypeButton0.tips.type = UIButton.ItemTipType.Other;
				reformTypeButton0.button.interactable = true;
				reformTypeButton0.button.gameObject.SetActive(value: true);
				// Highlight and selection flags are rewritten here, so changes made through
				// reformTool directly are reflected next frame.
				reformTypeButton0.highlighted = !flag3;
				reformClearTypeSelected = !flag3;
				reformTypeButton1.tips.itemId = 0;
				reformTypeButton1.tips.itemInc = 0;
				reformTypeButton1.tips.itemCount = 0;
				reformTypeButton1.tips.type = UIButton.ItemTipType.Other;
				reformTypeButton1.button.interactable = true;
				reformTypeButton1.button.gameObject.SetActive(value: true);
				reformTypeButton1.highlighted = flag3;
				reformDecalTypeSelected = flag3;
				bool buryVeins = reformTool.buryVeins;
				veinBuriedButton.tips.itemId = 0;
				veinBuriedButton.tips.itemInc = 0;
				veinBuriedButton.tips.itemCount = 0;
				veinBuriedButton.tips.type = UIButton.ItemTipType.Other;
				veinBuriedButton.button.interactable = true;
				veinBuriedButton.button.gameObject.SetActive(value: true);
				veinBuriedButton.transitions[0].normalColor = (buryVeins ? buriedNormalColor : excavateNormalColor);
				veinBuriedButton.transitions[0].mouseoverColor = (buryVeins ? buriedMouseoverColor : excavateMouseoverColor);
				veinBuriedButton.transitions[0].pressedColor = (buryVeins ? buriedPressedColor : excavatePressedColor);
				veinBuriedButton.highlighted = true;
				buriedIcon.sprite = (buryVeins ? buriedSprite : excavateSprite);
				// Reform-all and revert appear only when sandbox tools are enabled.
				reformAllButton.gameObject.SetActive(GameMain.sandboxToolsEnabled);
				reformRevertButton.gameObject.SetActive(GameMain.sandboxToolsEnabled);
				// Decal types start at 1, so type 1 uses icon 0.
				reformTypeImage.sprite = reformTypeIcons[reformTool.brushDecalType - 1];
			}
			else
			{
				// Outside category 9, the reform controls are hidden and disabled every frame.
				sandPanel._Close();
				reformTypeButton0.tips.itemId = 0;
				reformTypeButton0.tips.itemInc = 0;
				reformTypeButton0.tips.itemCount = 0;
				reformTypeButton0.tips.type = UIButton.ItemTipType.Other;
				reformTypeButton0.button.interactable = false;
				reformTypeButton0.button.gameObject.SetActive(value: false);
				reformTypeButton1.tips.itemId = 0;
				reformTypeButton1.tips.itemInc = 0;
				reformTypeButton1.tips.itemCount = 0;
				reformTypeButton1.tips.type = UIButton.ItemTipType.Other;
				reformTypeButton1.button.interactable = false;
				reformTypeButton1.button.gameObject.SetActive(value: false);
				reformSelect._Close();
				veinBuriedButton.tips.itemId = 0;
				veinBuriedButton.tips.itemInc = 0;
				veinBuriedButton.tips.itemCount = 0;
				veinBuriedButton.tips.type = UIButton.ItemTipType.Other;
				veinBuriedButton.button.interactable = false;
				veinBuriedButton.button.gameObject.SetActive(value: false);
				reformAllButton.gameObject.SetActive(value: false);
				reformRevertButton.gameObject.SetActive(value: false);
			}
		}
		CommandState cmd = playerController.cmd;
		// Dismantle runs as command mode -1 and upgrade as -2. A mode of 0 or more means another
		// tool took over, so the menu falls back to no category.
		if (isDismantleMode && cmd.mode >= 0)
		{
			currentCategory = 0;
			SetCurrentCategory(0);
		}
		// Closes the reform popup once the command is no longer a mode-4 build, unless a reform
		// handler opened it this frame.
		if (!reformSelectClicked && (cmd.type != ECommand.Build || cmd.mode != 4))
		{
			reformSelect._Close();
		}
		reformSelectClicked = false;
		if (isUpgradeMode && playerController.cmd.mode >= 0)
		{
			currentCategory = 0;
			SetCurrentCategory(0);
		}
		// Hotkeys run before the panel refresh, so this frame's key changes show at once.
		UpdateUXPanelHotKey();
		UpdateUXPanel();
		// Every 60 frames, reminder tips count up their delay while their item is unlocked but its
		// feature key is not yet recorded.
		if (Time.frameCount % 60 == 0 && VFInput.readyToBuild)
		{
			for (int m = 0; m < randRemindTips.Length; m++)
			{
				if (!(randRemindTips[m] == null) && !randRemindTips[m].popOver)
				{
					int featureId = randRemindTips[m].featureId;
					int num2 = featureId / 100;
					int num3 = featureId % 100;
					ItemProto itemProto = protos[num2, num3];
					bool flag4 = itemProto != null && history.HasFeatureKey(itemProto.ID);
					// Tip 301 waits for the feature of category 2 slot 1, and tip 304 waits for
					// category 3 slot 1.
					if (featureId == 301 && !history.HasFeatureKey(protos[2, 1].ID))
					{
						continue;
					}
					if (featureId == 304 && !history.HasFeatureKey(protos[3, 1].ID))
					{
						continue;
					}
					if (itemProto != null && history.ItemUnlocked(itemProto.ID) && !flag4)
					{
						randRemindTips[m].delay++;
					}
					// Once the feature key exists, pop is set to popCount.
					if (flag4)
					{
						randRemindTips[m].pop = randRemindTips[m].popCount;
					}
				}
			}
			remindCdTime -= 1f;
			if (remindCdTime < 0f)
			{
				remindCdTime = 0f;
			}
		}
		// With no cooldown left, at most one ready tip opens, checked every 200 frames.
		if (remindCdTime == 0f && Time.frameCount % 200 == 0 && VFInput.readyToBuild)
		{
			for (int n = 0; n < randRemindTips.Length; n++)
			{
				if (!(randRemindTips[n] == null) && !randRemindTips[n].popOver && randRemindTips[n].delayOver)
				{
					randRemindTips[n]._Open();
					remindCdTime = 60f;
					break;
				}
			}
		}
		for (int num4 = 0; num4 < randRemindTips.Length; num4++)
		{
			if (!(randRemindTips[num4] == null) && randRemindTips[num4].active)
			{
				int featureId2 = randRemindTips[num4].featureId;
				int num5 = featureId2 / 100;
				int num6 = featureId2 % 100;
				if (currentCategory == num5)
				{
					// A tip sits above its slot when its category is open and above its category
					// button otherwise. For example slot 3 gives x = -130 and category 3 gives x =
					// -181.
					randRemindTips[num4].position = new Vector2(num6 * 52 - 286, 40f);
				}
				else
				{
					randRemindTips[num4].position = new Vector2(num5 * 52 - 337, -32f);
				}
			}
		}
		// Open tips close whenever the player leaves build-ready state.
		if (VFInput.readyToBuild)
		{
			return;
		}
		for (int num7 = 0; num7 < randRemindTips.Length; num7++)
		{
			if (!(randRemindTips[num7] == null) && randRemindTips[num7].active)
			{
				randRemindTips[num7]._Close();
			}
		}
	}

	/// <summary>
	/// Clicking the open category again closes it.
	/// </summary>
	public void OnCategoryButtonClick(int index)
	{
		if (player != null)
		{
			if (currentCategory != index)
			{
				SetCurrentCategory(index);
			}
			else
			{
				SetCurrentCategory(0);
			}
		}
	}

	/// <summary>
	/// Selects or drops the slot's item in hand. A double-click on one slot within 0.33 s of game
	/// time instead focuses the replicator on that item.
	/// </summary>
	public void OnChildButtonClick(int index)
	{
		bool flag = false;
		if (player == null)
		{
			return;
		}
		if (protos[currentCategory, index] == null)
		{
			return;
		}
		int itemId = protos[currentCategory, index].ID;
		if (!showButtonsAnyways && !GameMain.history.ItemUnlocked(itemId))
		{
			return;
		}
		// Only a second click on the same slot counts. Resetting the time and index afterward
		// makes a third click start a new pair.
		if (index == dblClickIndex && GameMain.gameTime - dblClickTime < 0.33000001311302185)
		{
			UIRoot.instance.uiGame.FocusOnReplicate(itemId);
			dblClickTime = 0.0;
			dblClickIndex = 0;
			flag = true;
		}
		dblClickIndex = index;
		dblClickTime = GameMain.gameTime;
		// Clicking a slot closes any open reminder tip that points at it.
		for (int i = 0; i < randRemindTips.Length; i++)
		{
			if (!(randRemindTips[i] == null) && randRemindTips[i].active)
			{
				int featureId = randRemindTips[i].featureId;
				int num = featureId / 100;
				int num2 = featureId % 100;
				if (currentCategory == num && index == num2)
				{
					randRemindTips[i]._Close();
				}
			}
		}
		// With none in the package, only category 9 slot 1 can still be taken in hand. Otherwise a
		// translated hint pops up, except on the click that triggered the double-click.
		if (player.package.GetItemCount(itemId) <= 0 && (currentCategory != 9 || index != 1))
		{
			if (!flag)
			{
				UIRealtimeTip.Popup("双击打开合成器".Translate(), true, 2);
			}
			return;
		}
		// Clicking the item already in hand puts it away.
		if (player.inhandItemId == itemId)
		{
			player.SetHandItems(0, 0);
		}
		else if (player.package.GetItemCount(itemId) > 0 || (currentCategory == 9 && index == 1))
		{
			player.SetHandItems(itemId, 0);
		}
		else
		{
			player.SetHandItems(0, 0);
		}
		if (isKeyDownCallingAudio)
		{
			VFAudio.Create("build-menu-child", null, Vector3.zero, false, 0, -1, -1L).Play();
			isKeyDownCallingAudio = false;
		}
	}

	/// <summary>
	/// Switches the reform brush to the given clear type, makes sure slot 1 of the open category is
	/// in hand, and closes the popup. brushType changes only when clear was not already selected.
	/// </summary>
	public void OnReformTypeRemoveClick(int type)
	{
		if (!reformClearTypeSelected)
		{
			reformClearTypeSelected = true;
			reformTypeButton0.highlighted = true;
			if (player != null)
			{
				reformTool.brushType = type;
			}
		}
		reformDecalTypeSelected = false;
		// OnChildButtonClick toggles, so it is called only when slot 1 is not already highlighted;
		// otherwise it would drop the tool.
		if (!childButtons[1].highlighted)
		{
			OnChildButtonClick(1);
		}
		reformSelect._Close();
	}

	/// <summary>
	/// The first click on an unselected decal button only switches the brush to its stored decal
	/// type. The popup opens on a later click, once decal is selected and a mode-4 build command is
	/// active.
	/// </summary>
	public void OnReformTypeSelectClick()
	{
		reformClearTypeSelected = false;
		if (!childButtons[1].highlighted)
		{
			OnChildButtonClick(1);
		}
		GameObject reformTypeGroup = reformSelect.reformTypeGroup;
		reformSelect.CloseReformColor();
		CommandState cmd = playerController.cmd;
		// A second click while the type popup is open closes it.
		if (reformTypeGroup.activeSelf)
		{
			reformSelect._Close();
		}
		else if (reformDecalTypeSelected && cmd.type == ECommand.Build && cmd.mode == 4)
		{
			reformSelect._Open();
			reformTypeGroup.SetActive(value: true);
		}
		// Keeps this frame's _OnUpdate from closing the popup just opened.
		reformSelectClicked = true;
		if (!reformDecalTypeSelected)
		{
			reformDecalTypeSelected = true;
			reformTypeButton1.highlighted = true;
			reformTool.brushType = reformTool.brushDecalType;
		}
	}

	/// <summary>
	/// Unlike type select, it selects decal first, so the color popup toggles on the first click.
	/// </summary>
	public void OnReformColorSelectClick()
	{
		reformSelectClicked = true;
		if (!reformDecalTypeSelected)
		{
			reformDecalTypeSelected = true;
			reformTypeButton1.highlighted = true;
			reformTool.brushType = reformTool.brushDecalType;
		}
		reformClearTypeSelected = false;
		if (!childButtons[1].highlighted)
		{
			OnChildButtonClick(1);
		}
		GameObject reformColorGroup = reformSelect.reformColorGroup;
		// Only one of the type and color popups is shown at a time.
		reformSelect.CloseReformType();
		if (reformColorGroup.activeSelf)
		{
			reformSelect._Close();
			reformTypeButton1.CloseTip();
		}
		else
		{
			reformSelect._Open();
			reformColorGroup.SetActive(value: true);
		}
	}

	/// <summary>
	/// Flips between burying and restoring veins and updates the button's colors, tip text and icon
	/// to match the new state.
	/// </summary>
	public void OnVeinBuriedClick()
	{
		if (player != null)
		{
			veinBuriedButton.highlighted = true;
			if (reformTool.buryVeins)
			{
				veinBuriedButton.transitions[0].normalColor = excavateNormalColor;
				veinBuriedButton.transitions[0].mouseoverColor = excavateMouseoverColor;
				veinBuriedButton.transitions[0].pressedColor = excavatePressedColor;
				veinBuriedButton.tips.tipTitle = "矿物还原标题";
				veinBuriedButton.tips.tipText = "矿物还原";
				buriedIcon.sprite = excavateSprite;
				reformTool.buryVeins = false;
			}
			else
			{
				veinBuriedButton.transitions[0].normalColor = buriedNormalColor;
				veinBuriedButton.transitions[0].mouseoverColor = buriedMouseoverColor;
				veinBuriedButton.transitions[0].pressedColor = buriedPressedColor;
				veinBuriedButton.tips.tipTitle = "矿物掩埋标题";
				veinBuriedButton.tips.tipText = "矿物掩埋";
				buriedIcon.sprite = buriedSprite;
				reformTool.buryVeins = true;
			}
			veinBuriedButton.UpdateTip();
			if (!childButtons[1].highlighted)
			{
				OnChildButtonClick(1);
			}
		}
	}

	/// <summary>
	/// Applies the current brush type, color and vein setting to the whole local planet at once.
	/// </summary>
	public void OnReformAllClick()
	{
		if (player != null && GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			BuildTool_Reform buildTool_Reform = player.controller.actionBuild.reformTool;
			GameMain.localPlanet.factory.PlanetReformAll(buildTool_Reform.brushType, buildTool_Reform.brushColor, buildTool_Reform.buryVeins);
		}
	}

	/// <summary>
	/// Needs a local planet with a factory, like reform-all.
	/// </summary>
	public void OnReformRevertClick()
	{
		if (player != null && GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			GameMain.localPlanet.factory.PlanetReformRevert();
		}
	}

	public void OnPlayerPackageChange()
	{
		// Only a flag; the rebuild runs in the next _OnUpdate.
		willPlayerPackageChange = true;
	}

	/// <summary>
	/// Re-applying the same category rebuilds icons and counts without changing mode.
	/// </summary>
	public void DoPlayerPackageChange()
	{
		if (currentCategory >= 1 && currentCategory <= 9)
		{
			SetCurrentCategory(currentCategory);
		}
	}

	/// <summary>
	/// Sets the category and rebuilds the whole bar to match it: the slot row, reform group, UX
	/// group, highlights and the controller command.
	/// </summary>
	public void SetCurrentCategory(int category)
	{
		if (!(player != null))
		{
			return;
		}
		int num = currentCategory;
		currentCategory = category;
		if (num != currentCategory)
		{
			// Any real change of category turns off pick mode.
			player.controller.actionPick.pickMode = false;
		}
		GameHistoryData history = GameMain.history;
		if (category >= 1 && category <= 9)
		{
			childGroup.gameObject.SetActive(value: true);
			StorageComponent package = player.package;
			for (int i = 0; i < childButtons.Length; i++)
			{
				if (!(childButtons[i] != null))
				{
					continue;
				}
				// The rebuild shows a slot only for an unlocked item that is an entity or uses
				// build mode 4; any other slot is hidden with its icon and count cleared.
				if (protos[category, i] != null && (protos[category, i].IsEntity || protos[category, i].BuildMode == 4))
				{
					int itemId = protos[category, i].ID;
					if (history.ItemUnlocked(itemId))
					{
						int num2 = package.GetItemCount(protos[category, i].ID);
						if (protos[category, i].ID == player.inhandItemId)
						{
							num2 += player.inhandItemCount;
						}
						childButtons[i].gameObject.SetActive(value: true);
						childIcons[i].sprite = protos[category, i].iconSprite;
						StringBuilderUtility.WriteKMG(strb, 5, num2);
						childNumTexts[i].text = ((num2 > 0) ? strb.ToString().Trim() : "");
						childButtons[i].button.interactable = true;
						childTips[i].color = tipTextColor;
					}
					else
					{
						childButtons[i].gameObject.SetActive(value: false);
						childIcons[i].sprite = null;
						StringBuilderUtility.WriteKMG(strb, 5, 0L);
						childNumTexts[i].text = "";
					}
				}
				else
				{
					childButtons[i].gameObject.SetActive(value: false);
					childIcons[i].sprite = null;
					StringBuilderUtility.WriteKMG(strb, 5, 0L);
					childNumTexts[i].text = "";
				}
				// Runs once per slot; each pass sets the reform group to the same state, so the
				// result does not depend on slot order.
				if (category == 9)
				{
					reformGroup.SetActive(value: true);
					sandPanel._Open();
					bool buryVeins = reformTool.buryVeins;
					reformTypeButton0.gameObject.SetActive(value: true);
					reformTypeButton1.gameObject.SetActive(value: true);
					veinBuriedButton.gameObject.SetActive(value: true);
					reformTypeButton0.button.interactable = true;
					reformTypeButton1.button.interactable = true;
					veinBuriedButton.button.interactable = true;
					buriedIcon.sprite = (buryVeins ? buriedSprite : excavateSprite);
					veinBuriedButton.tips.tipTitle = (buryVeins ? "矿物掩埋标题" : "矿物还原标题");
					veinBuriedButton.tips.tipText = (buryVeins ? "矿物掩埋" : "矿物还原");
				}
				else
				{
					reformGroup.SetActive(value: false);
				}
			}
		}
		else
		{
			// Categories 0, 10 and 11 hide the slot row and close the reform panels.
			childGroup.gameObject.SetActive(value: false);
			reformGroup.SetActive(value: false);
			sandPanel._Close();
			reformSelect._Close();
			for (int j = 0; j < childButtons.Length; j++)
			{
				if (childButtons[j] != null)
				{
					childButtons[j].gameObject.SetActive(value: false);
				}
			}
		}
		// The cursor/filter panel shows only in dismantle or upgrade.
		uxGroup.SetActive(isDismantleMode || isUpgradeMode);
		bool activeSelf = childGroup.gameObject.activeSelf;
		for (int k = 0; k < categoryButtons.Length; k++)
		{
			if (categoryButtons[k] != null)
			{
				categoryButtons[k].highlighted = currentCategory == k;
			}
		}
		// Highlights the slot whose item is in hand.
		if (activeSelf && currentCategory <= 9)
		{
			for (int l = 0; l < childButtons.Length; l++)
			{
				if (childButtons[l] != null && protos[currentCategory, l] != null)
				{
					bool highlighted = player.inhandItemId == protos[currentCategory, l].ID;
					childButtons[l].highlighted = highlighted;
				}
			}
		}
		if (isDismantleMode)
		{
			if (!player.sailing)
			{
				// Entering dismantle while not sailing stores the hand item in the tool and
				// empties the hand, then starts a build command in mode -1; upgrade does the same
				// below with mode -2.
				if (player.inhandItemId > 0)
				{
					playerController.actionBuild.dismantleTool.handItemBeforeExtraMode = player.inhandItemId;
					player.SetHandItems(0, 0);
				}
				playerController.cmd.type = ECommand.Build;
				playerController.cmd.mode = -1;
				playerController.cmd.refId = 0;
				playerController.cmd.stage = 0;
				playerController.cmd.state = 0;
			}
		}
		else if (isUpgradeMode)
		{
			if (!player.sailing)
			{
				if (player.inhandItemId > 0)
				{
					playerController.actionBuild.upgradeTool.handItemBeforeExtraMode = player.inhandItemId;
					player.SetHandItems(0, 0);
				}
				playerController.cmd.type = ECommand.Build;
				playerController.cmd.mode = -2;
				playerController.cmd.refId = 0;
				playerController.cmd.stage = 0;
				playerController.cmd.state = 0;
			}
		}
		else if (currentCategory == 0 && num == 10)
		{
			// Leaving dismantle for category 0 resets the mode to 0. The command is cleared
			// entirely only if no hand item was stored on entry. Switching from 10 directly to
			// another category skips this branch.
			if (player.inhandItemId > 0)
			{
				player.SetHandItems(0, 0);
			}
			playerController.cmd.mode = 0;
			if (player.controller.actionBuild.dismantleTool.handItemBeforeExtraMode == 0)
			{
				playerController.cmd.SetNoneCommand();
			}
		}
		else if (currentCategory == 0 && num == 11)
		{
			if (player.inhandItemId > 0)
			{
				player.SetHandItems(0, 0);
			}
			playerController.cmd.mode = 0;
			if (player.controller.actionBuild.upgradeTool.handItemBeforeExtraMode == 0)
			{
				playerController.cmd.SetNoneCommand();
			}
		}
		if (isKeyDownCallingAudio)
		{
			VFAudio.Create("build-menu-category", null, Vector3.zero, false, 0, -1, -1L).Play();
			isKeyDownCallingAudio = false;
		}
	}

	/// <summary>
	/// obj is 0 for single and 1 for area (set in _OnRegEvent); it goes to whichever mode is
	/// active.
	/// </summary>
	public void OnUXCursorButtonClick(int obj)
	{
		if (isUpgradeMode)
		{
			upgradeTool.cursorType = obj;
		}
		if (isDismantleMode)
		{
			dismantleTool.cursorType = obj;
		}
		UpdateUXPanel();
	}

	/// <summary>
	/// Flips the stored toggle and not just the tool, so the per-frame hotkey code keeps the choice
	/// when Shift is up.
	/// </summary>
	public void OnUXChainButtonClick(int obj)
	{
		if (isUpgradeMode)
		{
			forceUpgradeChain = !forceUpgradeChain;
			upgradeTool.chainReaction = forceUpgradeChain;
		}
		if (isDismantleMode)
		{
			forceDismantleChain = !forceDismantleChain;
			dismantleTool.chainReaction = forceDismantleChain;
		}
		UpdateUXPanel();
	}

	/// <summary>
	/// Cycles the level through 1, 2, -1, -2 and back to 1; any other value restarts at 1.
	/// </summary>
	public void OnUXLevelButtonClick(int obj)
	{
		if (isUpgradeMode)
		{
			if (upgradeTool.upgradeLevel == 1)
			{
				upgradeTool.upgradeLevel = 2;
			}
			else if (upgradeTool.upgradeLevel == 2)
			{
				upgradeTool.upgradeLevel = -1;
			}
			else if (upgradeTool.upgradeLevel == -1)
			{
				upgradeTool.upgradeLevel = -2;
			}
			else
			{
				upgradeTool.upgradeLevel = 1;
			}
		}
		UpdateUXPanel();
	}

	public void OnUXFacilityFilterClick(int obj)
	{
		if (isUpgradeMode)
		{
			upgradeTool.filterFacility = !upgradeTool.filterFacility;
		}
		if (isDismantleMode)
		{
			dismantleTool.filterFacility = !dismantleTool.filterFacility;
			// In dismantle, turning the facility filter on also turns the inserter filter on.
			if (dismantleTool.filterFacility)
			{
				dismantleTool.filterInserter = true;
			}
		}
		UpdateUXPanel();
	}

	public void OnUXBeltFilterClick(int obj)
	{
		if (isUpgradeMode)
		{
			upgradeTool.filterBelt = !upgradeTool.filterBelt;
		}
		if (isDismantleMode)
		{
			dismantleTool.filterBelt = !dismantleTool.filterBelt;
		}
		UpdateUXPanel();
	}

	public void OnUXInserterFilterClick(int obj)
	{
		if (isUpgradeMode)
		{
			upgradeTool.filterInserter = !upgradeTool.filterInserter;
		}
		if (isDismantleMode)
		{
			dismantleTool.filterInserter = !dismantleTool.filterInserter;
			// Turning the inserter filter off also turns the facility filter off, so in dismantle
			// facility on always comes with inserter on.
			if (!dismantleTool.filterInserter)
			{
				dismantleTool.filterFacility = false;
			}
		}
		UpdateUXPanel();
	}

	/// <summary>
	/// Copies the active tool's state into the panel. Upgrade levels of 0 or more use the upgrade
	/// sprite and colors, and negative levels use the downgrade set.
	/// </summary>
	private void UpdateUXPanel()
	{
		if (isUpgradeMode)
		{
			uxSingleButton.highlighted = upgradeTool.cursorType == 0;
			uxAreaButton.highlighted = upgradeTool.cursorType == 1;
			uxChainButton.highlighted = upgradeTool.chainReaction;
			uxLevelButton.gameObject.SetActive(value: true);
			uxLevelImage.sprite = ((upgradeTool.upgradeLevel >= 0) ? uxUpgradeSprite : uxDngradeSprite);
			if (upgradeTool.upgradeLevel == 1)
			{
				uxLevelText.text = "+1";
			}
			else if (upgradeTool.upgradeLevel == 2)
			{
				uxLevelText.text = "+2";
			}
			else if (upgradeTool.upgradeLevel == -1)
			{
				uxLevelText.text = "-1";
			}
			else if (upgradeTool.upgradeLevel == -2)
			{
				uxLevelText.text = "-2";
			}
			else
			{
				// Any level outside ±1 and ±2 shows no text.
				uxLevelText.text = "";
			}
			uxFacilityCheckSign.enabled = upgradeTool.filterFacility;
			uxBeltCheckSign.enabled = upgradeTool.filterBelt;
			uxInserterCheckSign.enabled = upgradeTool.filterInserter;
			uxSingleButton.transitions[0].highlightColorOverride = (uxAreaButton.transitions[0].highlightColorOverride = (uxChainButton.transitions[0].highlightColorOverride = ((upgradeTool.upgradeLevel >= 0) ? uxChainUpgradeHighColor : uxChainDngradeHighColor)));
			uxLevelImage.color = ((upgradeTool.upgradeLevel >= 0) ? uxLevelIconUpgradeColor : uxLevelIconDngradeColor);
			uxLevelText.color = ((upgradeTool.upgradeLevel >= 0) ? uxLevelTextUpgradeColor : uxLevelTextDngradeColor);
			uxSingleButton.updating = true;
			uxAreaButton.updating = true;
			uxChainButton.updating = true;
		}
		if (isDismantleMode)
		{
			uxSingleButton.highlighted = dismantleTool.cursorType == 0;
			uxAreaButton.highlighted = dismantleTool.cursorType == 1;
			uxChainButton.highlighted = dismantleTool.chainReaction;
			uxLevelButton.gameObject.SetActive(value: false);
			uxFacilityCheckSign.enabled = dismantleTool.filterFacility;
			uxBeltCheckSign.enabled = dismantleTool.filterBelt;
			uxInserterCheckSign.enabled = dismantleTool.filterInserter;
			uxSingleButton.transitions[0].highlightColorOverride = (uxAreaButton.transitions[0].highlightColorOverride = (uxChainButton.transitions[0].highlightColorOverride = uxChainDismantleHighColor));
			uxSingleButton.updating = true;
			uxAreaButton.updating = true;
			uxChainButton.updating = true;
		}
		// The U button's colors follow upgradeTool.upgradeLevel in every mode, dismantle included.
		uxUButton.updating = true;
		uxUButtonIconImage.sprite = ((upgradeTool.upgradeLevel >= 0) ? uxUpgradeSprite : uxDngradeSprite);
		uxUButton.transitions[0].normalColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU0 : uButtonColorD0);
		uxUButton.transitions[0].mouseoverColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU1 : uButtonColorD1);
		uxUButton.transitions[0].pressedColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU2 : uButtonColorD2);
		uxUButton.transitions[0].disabledColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU3 : uButtonColorD3);
		uxUButton.transitions[1].normalColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU4 : uButtonColorD4);
		uxUButton.transitions[1].mouseoverColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU5 : uButtonColorD5);
		uxUButton.transitions[1].pressedColor = ((upgradeTool.upgradeLevel >= 0) ? uButtonColorU6 : uButtonColorD6);
	}

	/// <summary>
	/// Polled each frame in modes 10 and 11. F1 and F2 pick the cursor, and F5 to F7 toggle the
	/// facility, belt and inserter filters.
	/// </summary>
	private void UpdateUXPanelHotKey()
	{
		if (isUpgradeMode)
		{
			if (Input.GetKeyDown(KeyCode.F1))
			{
				OnUXCursorButtonClick(0);
			}
			if (Input.GetKeyDown(KeyCode.F2))
			{
				OnUXCursorButtonClick(1);
			}
			// Releasing Shift clears the stored chain toggle, so holding Shift only forces chain
			// mode for as long as it is held.
			if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
			{
				forceUpgradeChain = false;
			}
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				upgradeTool.chainReaction = true;
			}
			else
			{
				upgradeTool.chainReaction = forceUpgradeChain;
			}
			// The up arrow raises the level, skipping 0 and stopping at 2. For example -1 becomes
			// 0, which turns into 1.
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				upgradeTool.upgradeLevel++;
				if (upgradeTool.upgradeLevel > 2)
				{
					upgradeTool.upgradeLevel = 2;
				}
				else if (upgradeTool.upgradeLevel == 0)
				{
					upgradeTool.upgradeLevel = 1;
				}
			}
			// Fires on key release. It lowers the level, skipping 0 and stopping at -2, so 1
			// becomes -1.
			if (Input.GetKeyUp(KeyCode.DownArrow))
			{
				upgradeTool.upgradeLevel--;
				if (upgradeTool.upgradeLevel < -2)
				{
					upgradeTool.upgradeLevel = -2;
				}
				else if (upgradeTool.upgradeLevel == 0)
				{
					upgradeTool.upgradeLevel = -1;
				}
			}
			if (Input.GetKeyDown(KeyCode.F5))
			{
				OnUXFacilityFilterClick(0);
			}
			if (Input.GetKeyDown(KeyCode.F6))
			{
				OnUXBeltFilterClick(0);
			}
			if (Input.GetKeyDown(KeyCode.F7))
			{
				OnUXInserterFilterClick(0);
			}
		}
		else if (isDismantleMode)
		{
			if (Input.GetKeyDown(KeyCode.F1))
			{
				OnUXCursorButtonClick(0);
			}
			if (Input.GetKeyDown(KeyCode.F2))
			{
				OnUXCursorButtonClick(1);
			}
			if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
			{
				forceDismantleChain = false;
			}
			// Dismantle reads the chain-reaction input instead of raw Shift, but still resets its
			// toggle on Shift release.
			if (VFInput._chainReaction)
			{
				dismantleTool.chainReaction = true;
			}
			else
			{
				dismantleTool.chainReaction = forceDismantleChain;
			}
			if (Input.GetKeyDown(KeyCode.F5))
			{
				OnUXFacilityFilterClick(0);
			}
			if (Input.GetKeyDown(KeyCode.F6))
			{
				OnUXBeltFilterClick(0);
			}
			if (Input.GetKeyDown(KeyCode.F7))
			{
				OnUXInserterFilterClick(0);
			}
		}
		else
		{
			_ = blueprintCopyTool.active;
		}
	}

	public void OnBlueprintButtonClick()
	{
		UIRoot.instance.uiGame.ToggleBlueprintBrowser();
	}

	/// <summary>
	/// Converts the brush color into a muted, lighter tint for the decal button. Saturation drops
	/// more for dark colors, and value is remapped from [0, 1] to [0.2, 0.9].
	/// </summary>
	private Color ToUIReformTypeImageColor(Color color)
	{
		Color.RGBToHSV(color, out var H, out var S, out var V);
		S *= 0.8f;
		// For example V = 0.5 gives S × 0.8 × 0.75 = 0.6 S, and V = 0 leaves no saturation, giving
		// a flat grey.
		S *= 1f - Mathf.Pow(1f - V, 2f);
		V = 0.7f * V + 0.2f;
		Color result = Color.HSVToRGB(H, S, V);
		// Forced opaque so a transparent brush color still tints the button visibly.
		result.a = 1f;
		return result;
	}
}
