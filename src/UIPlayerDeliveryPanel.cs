/*
 * Shows the player's delivery package as a grid panel, with per-slot quantity settings and a hover
 * tip describing delivery state. The package grids are mirrored each frame into a throwaway
 * StorageComponent so the shared storage grid widget can draw and edit them, and manual edits flow
 * back through OnManualDeliveryContentChange. Selecting a slot opens either an item picker (empty
 * slot) or a dual-thumb slider whose require and recycle counts are buffered in
 * setting_requirecnt/setting_recyclecnt and written back only by ApplySettingPanel. Box positions
 * and package indices differ, so every crossing goes through the two index maps taken from the
 * package.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIPlayerDeliveryPanel : ManualBehaviour
{
	private UIGame uiGame;

	[SerializeField]
	public UIStorageGrid deliveryBox;

	[SerializeField]
	public UIDeliveryItem deliveryItemPrefab;

	[SerializeField]
	public UIToggle deliveryToggle;

	[Header("Setting Panel")]
	[SerializeField]
	public RectTransform settingPanelGroup;

	[SerializeField]
	public UIButton itemButton;

	[SerializeField]
	public Image itemImage;

	[SerializeField]
	public UIButton countSliderBtn;

	[SerializeField]
	public Slider countSlider;

	[SerializeField]
	public Image requireBarImage;

	[SerializeField]
	public Image recycleBarImage;

	[SerializeField]
	public Image requireMidBarImage;

	[SerializeField]
	public Image recycleMidBarImage;

	[SerializeField]
	public Image requireMidUpArrowImage;

	[SerializeField]
	public Image recycleMidUpArrowImage;

	[SerializeField]
	public Image midBarImage;

	[SerializeField]
	public Image midUpArrowImage;

	[SerializeField]
	public RectTransform fillRt;

	[SerializeField]
	public RectTransform requireBarRt;

	[SerializeField]
	public RectTransform recycleBarRt;

	[SerializeField]
	public RectTransform requireMidBarRt;

	[SerializeField]
	public RectTransform recycleMidBarRt;

	[SerializeField]
	public RectTransform midBarRt;

	[SerializeField]
	public Text requireCountText;

	[SerializeField]
	public Text recycleCountText;

	[SerializeField]
	public Color requireNormalColor;

	[SerializeField]
	public Color requireHighlightColor;

	[SerializeField]
	public Color recycleNormalColor;

	[SerializeField]
	public Color recycleHighlightColor;

	[SerializeField]
	public Color midBarDisableColor;

	[SerializeField]
	public Color midBarNormalColor;

	[SerializeField]
	public Color midBarHighlightColor;

	[SerializeField]
	public Color midUpArrowNormalColor;

	[SerializeField]
	public Color midUpArrowHighlightColor;

	[SerializeField]
	public Color countTextDisableColor;

	[SerializeField]
	public Color countTextNormalColor;

	[SerializeField]
	public Color countTextRequireColor;

	[SerializeField]
	public Color countTextRecycleColor;

	/// <summary>
	/// Slider interaction state driven each frame by DetermineCountSliderState: None until the
	/// pointer enters, Entering while hovering, and Pressing from a left press until release, so a
	/// drag keeps Pressing even after the pointer leaves the slider.
	/// </summary>
	private enum ECountSliderState
	{
		None,
		Entering,
		Pressing
	}

	[Header("State Tip")]
	[SerializeField]
	public RectTransform stateTipPanel;

	[SerializeField]
	public Text stateTitleText;

	[SerializeField]
	public Text stateFailureText;

	[SerializeField]
	public Text stateCountText;

	[SerializeField]
	public Text stateAvailableCountText;

	[SerializeField]
	public RectTransform stateCountGroupTrans;

	[SerializeField]
	public RectTransform availableCountTrans;

	[SerializeField]
	public Color deliveringTipColor;

	[SerializeField]
	public Color recyclingTipColor;

	[SerializeField]
	public Color waitDeliveryTipColor;

	/// <summary>
	/// Seconds the pointer has rested on a filled slot; the state tip appears once it passes 0.35
	/// and it is zeroed whenever the tip is suppressed or the hover changes.
	/// </summary>
	private float tipDelayTime;

	private UIItemTip itemTip;

	/// <summary>
	/// One item view per package grid index, created lazily; the array has 100 slots, so grid
	/// indices used here must stay below 100.
	/// </summary>
	private UIDeliveryItem[] deliveryItemPool;

	public GameData gameData;

	public GameHistoryData history;

	public PlanetFactory factory;

	public Player player;

	public DeliveryPackage deliveryPackage;

	/// <summary>
	/// Set when the package resizes so _OnLateUpdate moves the panel to the top of its siblings
	/// once more after other UI has updated.
	/// </summary>
	private bool packageSizeChanged;

	/// <summary>
	/// Maps a package grid index to its position in the displayed box; GetOffsetOfIndex reads it.
	/// </summary>
	private int[] _index_player2box;

	/// <summary>
	/// Maps a box position back to the package grid index; used whenever storage grids or
	/// mouse-over indices from the box are translated to package grids.
	/// </summary>
	private int[] _index_box2player;

	/// <summary>
	/// Temporary storage sized to the active grid count that feeds deliveryBox; rebuilt by
	/// OnDeliveryBoxChange and released by FreeDeliveryBox.
	/// </summary>
	private StorageComponent deliveryStorage;

	private int _hoverIndex;

	/// <summary>
	/// Package grid index whose setting panel is open, or -1 when none.
	/// </summary>
	private int _selectIndex = -1;

	public int selectIndex
	{
		get
		{
			return _selectIndex;
		}
		// Switching selection first applies the buffered counts to the previously selected grid
		// and then opens the panel for the new one; while the panel is inactive any value is
		// forced to -1, so closing the panel always commits pending edits.
		set
		{
			int num = value;
			if (!active)
			{
				num = -1;
			}
			if (num != _selectIndex)
			{
				if (UIItemPicker.isOpened)
				{
					UIItemPicker.Close();
				}
				if (_selectIndex >= 0)
				{
					ApplySettingPanel();
				}
				_selectIndex = num;
				if (_selectIndex >= 0)
				{
					OpenSettingPanel();
				}
			}
		}
	}

	public int hoverIndex
	{
		get
		{
			return _hoverIndex;
		}
		// A change of hover hides the current tips and restarts the tip delay, so the tip for a
		// new slot always waits the full delay.
		set
		{
			int num = value;
			if (!active)
			{
				num = -1;
			}
			if (num != _hoverIndex)
			{
				ResetStateTip();
				_hoverIndex = num;
			}
		}
	}

	/// <summary>
	/// Package index of the slot under the mouse by grid geometry, which drives the state tip,
	/// unlike hoverIndex which drives clicks.
	/// </summary>
	public int hoverIndexAbsolute { get; private set; }

	/// <summary>
	/// Width of the state tip as authored, captured at creation and used as the lower bound when
	/// StateTipValueToUI resizes it.
	/// </summary>
	private float stateTipMinWidth;

	/// <summary>
	/// Edit buffers for the selected grid's require and recycle counts; ApplySettingPanel writes
	/// them to the grid and AbortSettingPanel discards them, and int.MaxValue marks the slider's
	/// top stop.
	/// </summary>
	private int setting_requirecnt;

	private int setting_recyclecnt;

	private ECountSliderState countSliderState;

	/// <summary>
	/// True when the require bar is the one being dragged, false for the recycle bar; fixed by
	/// CalculateNearestBar while hovering and kept during a press.
	/// </summary>
	private bool nearestBar;

    protected override void _OnCreate()
	{
		uiGame = UIRoot.instance.uiGame;
		deliveryBox._Create();
		stateTipMinWidth = stateTipPanel.sizeDelta.x;
		// Pool size caps the number of package grid indices that can get an item view.
		deliveryItemPool = new UIDeliveryItem[100];
	}


	protected override void _OnDestroy()
	{
		deliveryBox._Destroy();
		if (deliveryItemPool != null)
		{
			for (int i = 0; i < deliveryItemPool.Length; i++)
			{
				if (deliveryItemPool[i] != null)
				{
					deliveryItemPool[i]._Destroy();
					deliveryItemPool[i] = null;
				}
			}
			deliveryItemPool = null;
		}
	}


	protected override bool _OnInit()
	{
		gameData = GameMain.data;
		history = gameData.history;
		player = data as Player;
		deliveryPackage = player.deliveryPackage;
		// Both maps are taken once here from the package and are read until _OnFree clears them.
		_index_player2box = deliveryPackage._index2pos;
		_index_box2player = deliveryPackage._pos2index;
		RefreshDeliveryItemPool();
		// The item button's tooltip for the setting panel is set to ignore the increment value.
		itemButton.tips.type = UIButton.ItemTipType.IgnoreIncPoint;
		return true;
	}


	protected override void _OnFree()
	{
		deliveryBox._Free();
		gameData = null;
		player = null;
		deliveryPackage = null;
		_index_player2box = null;
		_index_box2player = null;
		history = null;
		// Item views are freed but kept for reuse; only _OnDestroy destroys them.
		for (int i = 0; i < deliveryItemPool.Length; i++)
		{
			if (deliveryItemPool[i] != null)
			{
				deliveryItemPool[i]._Free();
			}
		}
	}

	private void RefreshDeliveryItemPool()
	{
		// For each active grid, creates its view on first use and initializes it if it was freed
		// earlier, opening it at once only when the panel is already open; views of grids that
		// became inactive are freed.
		for (int i = 0; i < deliveryPackage.gridLength; i++)
		{
			if (deliveryPackage.IsGridActive(i))
			{
				if (deliveryItemPool[i] == null)
				{
					deliveryItemPool[i] = Instantiate(deliveryItemPrefab, base.transform);
					deliveryItemPool[i]._Create();
					deliveryItemPool[i].SetIndex(i);
					// Placed first among siblings so the item views sit behind the other panel
					// children.
					deliveryItemPool[i].transform.SetAsFirstSibling();
				}
				if (!deliveryItemPool[i].inited)
				{
					deliveryItemPool[i]._Init(deliveryPackage);
					if (active)
					{
						deliveryItemPool[i]._Open();
					}
				}
			}
			else if (deliveryItemPool[i] != null && deliveryItemPool[i].inited)
			{
				deliveryItemPool[i]._Free();
			}
		}
	}

	protected override void _OnRegEvent()
	{
		deliveryBox.beforeManualChange += BeforeDeliveryBoxManualChange;
	}

	protected override void _OnUnregEvent()
	{
		deliveryBox.beforeManualChange -= BeforeDeliveryBoxManualChange;
	}

	protected override void _OnOpen()
	{
		// Copies the package's flag into the toggle before the listener is added, so this
		// assignment does not write back to the package.
		deliveryToggle.isOn = deliveryPackage.enable;
		deliveryToggle.toggle.onValueChanged.AddListener(OnDeliveryToggleChange);
		deliveryPackage.onSizeChange += OnDeliveryPackageSizeChanged;
		// Called directly once so the box, layout and item views are built for the current package
		// size on every open.
		OnDeliveryPackageSizeChanged();
		// The item picker lists every item only when sandbox tools are enabled.
		UIItemPicker.showAll = GameMain.sandboxToolsEnabled;
		for (int i = 0; i < deliveryItemPool.Length; i++)
		{
			if (deliveryItemPool[i] != null)
			{
				deliveryItemPool[i]._Open();
			}
		}
	}

	protected override void _OnClose()
	{
		// Clearing selection through the setter applies any pending slider edits before the panel
		// closes.
		selectIndex = -1;
		hoverIndex = -1;
		hoverIndexAbsolute = -1;
		packageSizeChanged = false;
		deliveryToggle.toggle.onValueChanged.RemoveListener(OnDeliveryToggleChange);
		deliveryPackage.onSizeChange -= OnDeliveryPackageSizeChanged;
		uiGame.CloseGridSplit();
		if (selectIndex >= 0)
		{
			ApplySettingPanel();
		}
		ResetStateTip();
		UIItemPicker.Close();
		// Releases the mirror storage and its change handler so no stale storage outlives the open
		// panel.
		FreeDeliveryBox();
		for (int i = 0; i < deliveryItemPool.Length; i++)
		{
			if (deliveryItemPool[i] != null)
			{
				deliveryItemPool[i]._Close();
			}
		}
	}

	protected override void _OnUpdate()
	{
		// The current factory is refreshed every frame because the state tip's dispenser scan
		// needs the local planet's factory and is skipped when there is none.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			factory = GameMain.localPlanet.factory;
		}
		else
		{
			factory = null;
		}
		// Forced from the package each frame, so a toggle change refused by OnDeliveryToggleChange
		// snaps back on the next update.
		deliveryToggle.isOn = deliveryPackage.enable;
		deliveryBox._Update();
		// Syncs after the box updates so hover indices and displayed stacks reflect the package
		// state for the click handling below.
		SyncDeliveryStorage();
		for (int i = 0; i < deliveryItemPool.Length; i++)
		{
			if (deliveryItemPool[i] != null)
			{
				deliveryItemPool[i]._Update();
			}
		}
		DeliveryPackage.GRID[] grids = deliveryPackage.grids;
		// Mouse buttons 0, 1 and 2 over a hovered slot are forwarded to that slot's item view with
		// the button index, and the input axes are reset so the press is not handled again
		// elsewhere this frame.
		if (hoverIndex >= 0 && !GameMain.isFullscreenPaused)
		{
			if (Input.GetMouseButtonDown(0))
			{
				if (deliveryItemPool[hoverIndex].active)
				{
					deliveryItemPool[hoverIndex].OnButtonClick(0);
				}
				Input.ResetInputAxes();
			}
			else if (Input.GetMouseButtonDown(1))
			{
				if (deliveryItemPool[hoverIndex].active)
				{
					deliveryItemPool[hoverIndex].OnButtonClick(1);
				}
				Input.ResetInputAxes();
			}
			else if (Input.GetMouseButtonDown(2))
			{
				if (deliveryItemPool[hoverIndex].active)
				{
					deliveryItemPool[hoverIndex].OnButtonClick(2);
				}
				Input.ResetInputAxes();
			}
		}
		if (selectIndex >= 0)
		{
			// Slider state is determined before values are read so a press begun this frame
			// already updates the buffered counts.
			DetermineCountSliderState();
			if (countSliderState == ECountSliderState.Pressing)
			{
				SettingPanelUIToValue();
			}
			if (countSliderState == ECountSliderState.Entering)
			{
				CalculateNearestBar();
			}
			RefreshCountSlider();
			// Escape on a slot with an item discards the buffered counts; on an empty slot it only
			// closes the picker and leaves the selection set. The escape is consumed and the frame
			// ends here.
			if (VFInput.escape && !VFInput.inputing)
			{
				if (grids[selectIndex].itemId > 0)
				{
					AbortSettingPanel();
				}
				else if (UIItemPicker.isOpened)
				{
					UIItemPicker.Close();
				}
				VFInput.UseEscape();
				return;
			}
			else if (Input.GetKeyDown(KeyCode.E) && !VFInput.inputing)
			{
				selectIndex = -1;
				Input.ResetInputAxes();
				return;
			}
			else if (grids[selectIndex].itemId > 0)
			{
				// For a slot with an item, a mouse press outside the setting panel or an Enter
				// press closes the panel and commits the counts.
				if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
				{
					Camera worldCamera = UIRoot.instance.overlayCanvas.worldCamera;
					if (!RectTransformUtility.RectangleContainsScreenPoint(settingPanelGroup, Input.mousePosition, worldCamera))
					{
						selectIndex = -1;
					}
				}
				if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					selectIndex = -1;
					VFInput.UseEnterConfirm();
				}
			}
		}
		// Runs last so the tip reads hover and selection after this frame's input changes.
		UpdateStateTip();
	}

	protected override void _OnLateUpdate()
	{
		if (packageSizeChanged)
		{
			base.transform.SetAsLastSibling();
			packageSizeChanged = false;
		}
	}

	/// <summary>
	/// The panel is shown only while at least one package grid is active.
	/// </summary>
	public void DetermineVisible()
	{
		if (deliveryPackage.activeCount > 0)
		{
			_Open();
		}
		else
		{
			_Close();
		}
	}

	private void FreeDeliveryBox()
	{
		if (deliveryStorage != null)
		{
			deliveryStorage.onStorageChange -= OnManualDeliveryContentChange;
			deliveryStorage.Free();
			deliveryStorage = null;
		}
		deliveryBox._Free();
	}

	public void SyncDeliveryStorage()
	{
		if (deliveryStorage == null)
		{
			return;
		}
		int activeCount = deliveryPackage.activeCount;
		// Rewrites every mirror grid from its package grid each frame, with filter and item both
		// set to the package item, so changes made to the package elsewhere appear in the box.
		if (activeCount > 0 && deliveryStorage != null)
		{
			for (int i = 0; i < activeCount; i++)
			{
				int num = _index_box2player[i];
				ref DeliveryPackage.GRID reference = ref deliveryPackage.grids[num];
				deliveryStorage.grids[i].filter = reference.itemId;
				deliveryStorage.grids[i].itemId = reference.itemId;
				deliveryStorage.grids[i].stackSize = reference.stackSizeModified;
				deliveryStorage.grids[i].count = reference.count;
				deliveryStorage.grids[i].inc = reference.inc;
			}
			deliveryBox.OnStorageContentChanged();
			// The box reports box positions; both are mapped to package indices, and -1 passes
			// through unchanged when the mouse is over no grid.
			int mouseOnGridIndex = deliveryBox.mouseOnGridIndex;
			int num2 = ((mouseOnGridIndex >= 0) ? _index_box2player[mouseOnGridIndex] : (-1));
			hoverIndex = num2;
			int mouseOnGridIndexGeometry = deliveryBox.mouseOnGridIndexGeometry;
			int num3 = ((mouseOnGridIndexGeometry >= 0) ? _index_box2player[mouseOnGridIndexGeometry] : (-1));
			hoverIndexAbsolute = num3;
		}
	}

	/// <summary>
	/// Runs when the player edits the mirror storage through the box; copies count and inc back to
	/// the package grids, skipping grids with no item so empty slots are never given contents.
	/// </summary>
	public void OnManualDeliveryContentChange()
	{
		if (deliveryStorage == null)
		{
			return;
		}
		int activeCount = deliveryPackage.activeCount;
		for (int i = 0; i < activeCount; i++)
		{
			int num = _index_box2player[i];
			ref DeliveryPackage.GRID reference = ref deliveryPackage.grids[num];
			if (reference.itemId > 0)
			{
				reference.count = deliveryStorage.grids[i].count;
				reference.inc = deliveryStorage.grids[i].inc;
			}
		}
	}

	/// <summary>
	/// Rebuilds the mirror storage from scratch: one filtered grid per active package grid in box
	/// order, each filtered to its package item and stack size, then rows and columns are clamped
	/// to at least 1 before the box is initialized. With no active grids the box stays freed.
	/// </summary>
	private void OnDeliveryBoxChange()
	{
		FreeDeliveryBox();
		int activeCount = deliveryPackage.activeCount;
		if (activeCount > 0)
		{
			deliveryStorage = new StorageComponent(activeCount);
			deliveryStorage.onStorageChange += OnManualDeliveryContentChange;
			deliveryStorage.type = EStorageType.DeliveryFiltered;
			for (int i = 0; i < activeCount; i++)
			{
				int num = _index_box2player[i];
				ref DeliveryPackage.GRID reference = ref deliveryPackage.grids[num];
				deliveryStorage.SetFilterDirect(i, reference.itemId, reference.stackSizeModified);
				deliveryStorage.grids[i].count = reference.count;
				deliveryStorage.grids[i].inc = reference.inc;
			}
			int num2 = deliveryPackage.rowCount;
			int num3 = deliveryPackage.colCount;
			if (num2 < 1)
			{
				num2 = 1;
			}
			if (num3 < 1)
			{
				num3 = 1;
			}
			deliveryBox.colCount = num3;
			deliveryBox.rowCount = num2;
			deliveryBox._Init(deliveryStorage);
			deliveryBox._Open();
			deliveryBox.OnStorageContentChanged();
		}
	}

	/// <summary>
	/// Refreshing the mirror before a manual change means the edit applies to current package
	/// counts and not to last frame's copy.
	/// </summary>
	private void BeforeDeliveryBoxManualChange()
	{
		SyncDeliveryStorage();
	}

	public void OnDeliveryPackageSizeChanged()
	{
		// Only acts while open; _OnOpen calls it again, so a resize while closed is picked up
		// then.
		if (active)
		{
			RefreshInventoryRectTransformSize();
			OnDeliveryBoxChange();
			RefreshDeliveryItemPool();
			packageSizeChanged = true;
			// Moved to the top now and again in _OnLateUpdate through packageSizeChanged.
			base.transform.SetAsLastSibling();
		}
	}

	private void RefreshInventoryRectTransformSize()
	{
		bool unlocked = deliveryPackage.unlocked;
		// Each cell is 50 units with fixed padding of 7 and 4; for example 5 columns by 2 rows
		// gives 257 by 104, and a locked package collapses to zero.
		float x = ((!unlocked) ? 0 : (deliveryPackage.colCount * 50 + 7));
		float y = ((!unlocked) ? 0 : (deliveryPackage.rowCount * 50 + 4));
		(base.transform as RectTransform).sizeDelta = new Vector2(x, y);
	}

	private void OnApplicationFocus(bool focus)
	{
		// On losing focus hover and selection are dropped and tips hidden; clearing the selection
		// through the setter still commits pending counts.
		if (!focus)
		{
			hoverIndex = -1;
			hoverIndexAbsolute = -1;
			selectIndex = -1;
			ResetStateTip();
		}
	}

	private int setting_requirecnt_display
	{
		get
		{
			// Caps the shown require count at 30 stacks of the selected grid, so the slider's
			// int.MaxValue stop reads as that cap; for stack size 100 it shows 3000.
			if (deliveryPackage != null && (uint)selectIndex < deliveryPackage.gridLength)
			{
				int num = deliveryPackage.grids[selectIndex].stackSize * 30;
				if (setting_requirecnt >= num)
				{
					return num;
				}
				return setting_requirecnt;
			}
			return setting_requirecnt;
		}
	}

	public void OpenSettingPanel()
	{
		if (UIItemPicker.isOpened)
		{
			UIItemPicker.Close();
		}
		// The unsigned cast rejects -1 and out-of-range indices with one comparison.
		if ((uint)selectIndex < deliveryPackage.gridLength)
		{
			DeliveryPackage.GRID[] grids = deliveryPackage.grids;
			if (grids[selectIndex].itemId > 0)
			{
				setting_requirecnt = grids[selectIndex].requireCount;
				setting_recyclecnt = grids[selectIndex].recycleCount;
				SettingPanelValueToUI();
				IntVector2 xYByIndex = deliveryPackage.GetXYByIndex(selectIndex);
				// Places the panel by the slot's grid coordinates; for x 2 and y 1 the position is
				// (-100, -77).
				settingPanelGroup.anchoredPosition = new Vector2(xYByIndex.x * -50, -27 - xYByIndex.y * 50);
				settingPanelGroup.transform.SetAsLastSibling();
				// The slider starts idle so a press left over from selecting the slot is not read
				// as a drag.
				countSliderState = ECountSliderState.None;
				if (!settingPanelGroup.gameObject.activeSelf)
				{
					settingPanelGroup.gameObject.SetActive(value: true);
				}
			}
			else
			{
				// Empty slot: the item picker opens beside the inventory window, shifted right by
				// the package width, and OnItemPickerReturn handles the result.
				UIItemPicker.Popup((uiGame.inventoryWindow.transform as RectTransform).anchoredPosition + new Vector2(50 + 50 * deliveryPackage.colCount, -84f), OnItemPickerReturn);
			}
		}
	}

	public void ApplySettingPanel()
	{
		if ((uint)selectIndex < deliveryPackage.gridLength)
		{
			DeliveryPackage.GRID[] grids = deliveryPackage.grids;
			if (grids[selectIndex].itemId > 0)
			{
				// Counts are written only for grids holding an item; the buffers are reset and the
				// panel hidden either way.
				grids[selectIndex].requireCount = setting_requirecnt;
				grids[selectIndex].recycleCount = setting_recyclecnt;
			}
		}
		countSliderState = ECountSliderState.None;
		if (settingPanelGroup.gameObject.activeSelf)
		{
			settingPanelGroup.gameObject.SetActive(value: false);
		}
		setting_requirecnt = 0;
		setting_recyclecnt = 0;
	}

	public void AbortSettingPanel()
	{
		// Writes the backing field directly, skipping the setter so ApplySettingPanel does not run
		// and the buffered counts are lost.
		_selectIndex = -1;
		countSliderState = ECountSliderState.None;
		if (settingPanelGroup.gameObject.activeSelf)
		{
			settingPanelGroup.gameObject.SetActive(value: false);
		}
		setting_requirecnt = 0;
		setting_recyclecnt = 0;
	}

	private void OnItemPickerReturn(ItemProto itemProto)
	{
		// A null pick, as when the picker is dismissed, leaves the slot empty and clears the
		// selection.
		if (itemProto == null)
		{
			AbortSettingPanel();
			return;
		}
		int id = itemProto.ID;
		int gridLength = deliveryPackage.gridLength;
		DeliveryPackage.GRID[] grids = deliveryPackage.grids;
		if ((uint)selectIndex < gridLength)
		{
			// The whole package is checked, so an item already assigned to any grid is refused
			// with a realtime tip and the selection is dropped.
			for (int i = 0; i < gridLength; i++)
			{
				if (grids[i].itemId == id)
				{
					UIRealtimeTip.Popup(Localization.Translate("不选择重复物品"), true, 0);
					AbortSettingPanel();
					return;
				}
			}
			player.SetDeliveryItem(selectIndex, id);
			// Reopened after assigning so the panel reads the slot's new item and settings.
			OpenSettingPanel();
			Input.ResetInputAxes();
		}
	}

	private void SettingPanelValueToUI()
	{
		int itemId = deliveryPackage.grids[selectIndex].itemId;
		if (itemId > 0)
		{
			itemButton.tips.itemId = itemId;
			ItemProto itemProto = LDB.items.Select(itemId);
			if (itemProto != null)
			{
				itemImage.sprite = itemProto.iconSprite;
				itemButton.gameObject.SetActive(value: true);
			}
			else
			{
				itemImage.sprite = null;
				itemButton.gameObject.SetActive(value: true);
			}
		}
		else
		{
			itemImage.sprite = null;
			itemButton.gameObject.SetActive(value: false);
		}
		RefreshCountSlider();
	}

	/// <summary>
	/// Converts the slider position into buffered counts for the bar being dragged. Each step is
	/// half a stack for even stack sizes and a whole stack for odd ones, giving 30 stacks over the
	/// slider's range; the top stop means int.MaxValue. Dragging require above recycle raises
	/// recycle, and dragging recycle below require lowers require, so require never exceeds
	/// recycle.
	/// </summary>
	private void SettingPanelUIToValue()
	{
		DeliveryPackage.GRID[] grids = deliveryPackage.grids;
		int num = ((grids[selectIndex].stackSize % 2 == 0) ? (grids[selectIndex].stackSize / 2) : grids[selectIndex].stackSize);
		if (nearestBar)
		{
			if (countSlider.value < countSlider.maxValue - 0.5f)
			{
				// For stack size 100 the step is 50, so slider value 10 gives 500; value 61 is
				// above maxValue minus 0.5 and gives int.MaxValue.
				setting_requirecnt = (int)countSlider.value * num;
			}
			else
			{
				setting_requirecnt = int.MaxValue;
			}
			if (setting_requirecnt > setting_recyclecnt)
			{
				setting_recyclecnt = setting_requirecnt;
			}
		}
		else
		{
			if (countSlider.value < countSlider.maxValue - 0.5f)
			{
				setting_recyclecnt = (int)countSlider.value * num;
			}
			else
			{
				setting_recyclecnt = int.MaxValue;
			}
			if (setting_requirecnt > setting_recyclecnt)
			{
				setting_requirecnt = setting_recyclecnt;
			}
		}
	}

	public void DetermineCountSliderState()
	{
		// These checks run in sequence, so at most one transition from None to Pressing is not
		// possible in a frame unless the pointer is over the slider when the button goes down.
		if (countSliderBtn._isPointerEnter && countSliderState == ECountSliderState.None)
		{
			countSliderState = ECountSliderState.Entering;
		}
		if (!countSliderBtn._isPointerEnter && countSliderState == ECountSliderState.Entering)
		{
			countSliderState = ECountSliderState.None;
		}
		if (Input.GetKeyDown(KeyCode.Mouse0) && countSliderState == ECountSliderState.Entering)
		{
			countSliderState = ECountSliderState.Pressing;
		}
		if (Input.GetKeyUp(KeyCode.Mouse0) && countSliderState == ECountSliderState.Pressing)
		{
			if (countSliderBtn._isPointerEnter)
			{
				countSliderState = ECountSliderState.Entering;
			}
			else
			{
				countSliderState = ECountSliderState.None;
			}
		}
	}

	private void OnDeliveryToggleChange(bool isOn)
	{
		// Changes made while fullscreen is paused are ignored here and reverted by the per-frame
		// sync in _OnUpdate.
		if (!GameMain.isFullscreenPaused)
		{
			deliveryPackage.enable = deliveryToggle.isOn;
		}
	}

	/// <summary>
	/// Compares the mouse x to the right end of the require bar and the left end of the recycle bar
	/// in screen space; the nearer one becomes the dragged bar, and a tie goes to require.
	/// </summary>
	private void CalculateNearestBar()
	{
		float num = UIRoot.WorldToScreenPoint(requireBarRt.TransformPoint(requireBarRt.rect.max)).x;
		float num2 = UIRoot.WorldToScreenPoint(recycleBarRt.TransformPoint(recycleBarRt.rect.min)).x;
		float x = Input.mousePosition.x;
		float num3 = Mathf.Abs(x - num);
		float num4 = Mathf.Abs(x - num2);
		if (num3 != num4)
		{
			nearestBar = num3 < num4;
		}
		else
		{
			nearestBar = true;
		}
	}

	private void RefreshCountSlider()
	{
		if ((uint)selectIndex >= deliveryPackage.gridLength)
		{
			return;
		}
		DeliveryPackage.GRID gRID = deliveryPackage.grids[selectIndex];
		bool flag = gRID.stackSize % 2 != 0;
		// Slider has 60 steps plus a top stop for even stack sizes and 30 plus one for odd ones,
		// matching the step size used in SettingPanelUIToValue.
		countSlider.maxValue = ((!flag) ? 60 : 30) + 1;
		float num = fillRt.rect.width - 2f;
		// Width per slider step, with 2 units of the fill reserved; for fill width 182 and
		// maxValue 61 this is 180 / 61, about 2.95.
		float num2 = num / countSlider.maxValue;
		int num3 = gRID.stackSize * 30;
		float num4 = 0f;
		if (setting_requirecnt > num3)
		{
			num4 = num;
		}
		else
		{
			// Require bar width grows from the left in proportion to the count over 30 stacks;
			// with 1500 of 3000 it is 0.5 * 60 * 2.95, about 88.5. Counts past 30 stacks fill the
			// bar fully.
			num4 = ((num3 != 0) ? ((float)setting_requirecnt / (float)num3 * (countSlider.maxValue - 1f) * num2) : 0f);
		}
		requireBarRt.sizeDelta = new Vector2(num4, requireBarRt.sizeDelta.y);
		requireMidBarRt.anchoredPosition = new Vector2(num4, 0f);
		float num5 = 0f;
		if (setting_recyclecnt > num3)
		{
			num5 = 0f;
		}
		else
		{
			// Recycle bar grows from the right; a count of 0 gives 61 steps, the full 180, and
			// int.MaxValue gives width 0.
			num5 = ((1f - (float)setting_recyclecnt / (float)num3) * (countSlider.maxValue - 1f) + 1f) * num2;
		}
		recycleBarRt.sizeDelta = new Vector2(num5, recycleBarRt.sizeDelta.y);
		recycleMidBarRt.anchoredPosition = new Vector2(0f - num5, 0f);
		// The gap left between the two bars is split into two end pieces whose width is 12 times
		// the gap's share of the total width, and a middle bar filling the rest.
		num += 2f;
		float num6 = num - num4 - num5;
		float num7 = num6 / num * 12f;
		requireMidBarRt.sizeDelta = new Vector2(num7, requireMidBarRt.sizeDelta.y);
		recycleMidBarRt.sizeDelta = new Vector2(num7, recycleMidBarRt.sizeDelta.y);
		midBarRt.anchoredPosition = new Vector2(num4 + num7, 0f);
		midBarRt.sizeDelta = new Vector2(num6 - num7 - num7, midBarRt.sizeDelta.y);
		if (countSliderState == ECountSliderState.None)
		{
			requireBarImage.color = requireNormalColor;
			recycleBarImage.color = recycleNormalColor;
			requireMidBarImage.color = midBarNormalColor;
			recycleMidBarImage.color = midBarNormalColor;
			requireMidUpArrowImage.enabled = false;
			recycleMidUpArrowImage.enabled = false;
			midUpArrowImage.enabled = false;
		}
		else
		{
			// When require equals recycle the two arrows are replaced by a single middle arrow.
			bool flag2 = setting_requirecnt == setting_recyclecnt;
			requireMidUpArrowImage.enabled = !flag2;
			recycleMidUpArrowImage.enabled = !flag2;
			midUpArrowImage.enabled = flag2;
			if (nearestBar)
			{
				requireBarImage.color = requireHighlightColor;
				recycleBarImage.color = recycleNormalColor;
				requireMidBarImage.color = midBarHighlightColor;
				recycleMidBarImage.color = midBarNormalColor;
				requireMidUpArrowImage.color = midUpArrowHighlightColor;
				recycleMidUpArrowImage.color = midUpArrowNormalColor;
			}
			else
			{
				requireBarImage.color = requireNormalColor;
				recycleBarImage.color = recycleHighlightColor;
				requireMidBarImage.color = midBarNormalColor;
				recycleMidBarImage.color = midBarHighlightColor;
				requireMidUpArrowImage.color = midUpArrowNormalColor;
				recycleMidUpArrowImage.color = midUpArrowHighlightColor;
			}
		}
		midBarImage.color = midBarNormalColor;
		// Zero require and zero or int.MaxValue recycle get their own fixed labels; other values
		// are shown with a prefix, require through the capped display value.
		if (setting_requirecnt == 0)
		{
			requireCountText.text = Localization.Translate("不配送");
			requireCountText.color = countTextNormalColor;
		}
		else
		{
			string text = setting_requirecnt_display.ToString();
			requireCountText.text = Localization.Translate("至少") + text;
			requireCountText.color = countTextRequireColor;
		}
		if (setting_recyclecnt == 0)
		{
			recycleCountText.text = Localization.Translate("全回收");
			recycleCountText.color = countTextRecycleColor;
		}
		else if (setting_recyclecnt == int.MaxValue)
		{
			recycleCountText.text = Localization.Translate("不回收");
			recycleCountText.color = countTextNormalColor;
		}
		else
		{
			recycleCountText.text = Localization.Translate("至多") + setting_recyclecnt;
			recycleCountText.color = countTextRecycleColor;
		}
	}

	private void StateTipValueToUI(int index, EDeliveryFailureState failureState)
	{
		DeliveryPackage.GRID[] gRIDs = deliveryPackage.grids;
		PlayerPackageUtility packageUtility = player.packageUtility;
		int count = gRIDs[index].count;
		int itemId = gRIDs[index].itemId;
		int clampedRequireCount = gRIDs[index].clampedRequireCount;
		int recycleCount = gRIDs[index].recycleCount;
		// The quantity shown is the grid's count plus the player's inventory count of the same
		// item, including the item in hand.
		int num = count + packageUtility.GetPackageItemCountIncludeHandItem(itemId);
		int ordered = deliveryPackage.grids[index].ordered;
		bool flag = deliveryItemPool[index] != null && deliveryItemPool[index].providing;
		bool flag2 = deliveryItemPool[index] != null && deliveryItemPool[index].recycling;
		bool flag3 = deliveryItemPool[index] != null && deliveryItemPool[index].wantProvide;
		bool flag4 = deliveryItemPool[index] != null && deliveryItemPool[index].wantRecycle;
		bool flag5 = true;
		bool flag6 = false;
		// The title picks the first true state in this order: both active, providing, recycling,
		// waiting to provide, waiting to recycle, then no task.
		if (flag && flag2)
		{
			stateTitleText.text = Localization.Translate("配送中回收中");
			Color color = Color.white;
			color.a = 0.5f;
			stateTitleText.color = color;
		}
		else if (flag)
		{
			stateTitleText.text = Localization.Translate("配送中");
			stateTitleText.color = deliveringTipColor;
		}
		else if (flag2)
		{
			stateTitleText.text = Localization.Translate("回收中");
			stateTitleText.color = recyclingTipColor;
		}
		else if (flag3)
		{
			stateTitleText.text = Localization.Translate("等待配送");
			stateTitleText.color = waitDeliveryTipColor;
		}
		else if (flag4)
		{
			stateTitleText.text = Localization.Translate("等待回收");
			stateTitleText.color = waitDeliveryTipColor;
		}
		else
		{
			stateTitleText.text = Localization.Translate("无物流任务");
			stateTitleText.color = waitDeliveryTipColor;
		}
		string text = "";
		switch (failureState)
		{
		case EDeliveryFailureState.None:
			text = "";
			break;
		case EDeliveryFailureState.DeliveryDisabled:
			text = "配送系统已关闭";
			break;
		case EDeliveryFailureState.InSailMode:
			text = "处于航行模式中";
			break;
		case EDeliveryFailureState.NoDispenser:
			text = "无配送器";
			break;
		case EDeliveryFailureState.NoMatchDispenser:
			text = "配送器设置不匹配";
			break;
		case EDeliveryFailureState.OutOfDeliveryRange:
			text = "超出配送范围";
			break;
		case EDeliveryFailureState.WaitingForOrder:
			text = "";
			break;
		case EDeliveryFailureState.NoAvailableCourier:
			text = "无可用配送运输机";
			break;
		case EDeliveryFailureState.NoEnergy:
			text = "配送器无能量";
			break;
		case EDeliveryFailureState.NoTask:
			text = "";
			break;
		case EDeliveryFailureState.InventoryFull:
			text = "物品清单已满";
			break;
		case EDeliveryFailureState.NoProvidableItem:
			text = "无物品来源";
			break;
		case EDeliveryFailureState.NoRecyclableSpace:
			text = "无回收空间";
			break;
		case EDeliveryFailureState.Unknown:
			text = "--";
			break;
		}
		// States mapped to an empty key hide the failure line, which also shrinks the tip height
		// below.
		if (string.IsNullOrEmpty(text))
		{
			flag6 = false;
			stateFailureText.text = "";
		}
		else
		{
			flag6 = true;
			stateFailureText.text = Localization.Translate(text);
		}
		string text2 = "";
		// A nonzero pending order is shown in parentheses, positive with a plus sign and in one
		// color, negative in another.
		if (ordered != 0)
		{
			string text3 = "";
			if (ordered > 0)
			{
				text3 = "+";
			}
			text2 = ((ordered >= 0) ? ("<color='#61D8FFB2'>(" + text3 + ordered + ")</color>") : ("<color='#FD965EB2'>(" + text3 + ordered + ")</color>"));
		}
		int num2 = 0;
		float num3 = 0f;
		if (factory != null)
		{
			Vector3 vector = player.position;
			// Delivery range is measured from a point 2.66666 units outward from the player along
			// its position vector.
			vector += vector.normalized * 2.66666f;
			double num4 = Math.Cos(history.dispenserDeliveryMaxAngle * (Math.PI / 180.0));
			// The cosine of the maximum delivery angle is clamped to exactly -1 when it is within
			// 0.001 of it.
			if (num4 < -0.999)
			{
				num4 = -1.0;
			}
			int logisticCourierCarries = history.logisticCourierCarries;
			double num5 = history.logisticCourierSpeedModified;
			DispenserComponent[] dispenserPool = factory.transport.dispenserPool;
			SupplyDemandPair[] gridsPairs = deliveryPackage.gridsPairs;
			int[] gridsPairOffsets = deliveryPackage.gridsPairOffsets;
			// Pairs for this grid lie between its offset and the next grid's offset, so
			// gridsPairOffsets must hold one more entry than the grids used.
			int num6 = gridsPairOffsets[index];
			int num7 = gridsPairOffsets[index + 1];
			for (int i = num6; i < num7; i++)
			{
				// Only pairs with a negative demandId are counted, and their demandIndex must
				// match this grid.
				if (gridsPairs[i].demandId >= 0)
				{
					continue;
				}
				int num8 = -1;
				num8 = gridsPairs[i].demandIndex;
				int supplyId = gridsPairs[i].supplyId;
				if ((uint)num8 >= 100u || num8 != index)
				{
					continue;
				}
				DispenserComponent dispenserComponent = dispenserPool[supplyId];
				if (!dispenserComponent.CheckDeliveryRange(factory.entityPool[dispenserComponent.entityId].pos, vector, num4, out var distance))
				{
					continue;
				}
				int num9 = 0;
				if (dispenserComponent.storage != null)
				{
					StorageComponent storageComponent = dispenserComponent.storage;
					// Sums the dispenser's filter item through its storage chain via
					// previousStorage.
					do
					{
						num9 += storageComponent.GetItemCount(dispenserComponent.filter);
						storageComponent = storageComponent.previousStorage;
					}
					while (storageComponent != null);
				}
				// A positive storageOrdered is ignored, while a negative one reduces the available
				// amount; dispensers left with nothing are skipped.
				int num10 = ((dispenserComponent.storageOrdered > 0) ? 0 : dispenserComponent.storageOrdered);
				int num11 = num9 + num10;
				if (num11 <= 0)
				{
					continue;
				}
				int num12 = dispenserComponent.idleCourierCount + dispenserComponent.workCourierCount;
				// Round-trip time is twice the distance over courier speed plus a small constant,
				// and trip energy is 20000 per unit of distance plus 100000.
				double num13 = distance / (num5 + 1E-08) * 2.0 + 0.0333333333;
				long num14 = (long)(distance * 10000.0 * 2.0 + 100000.0);
				ref PowerConsumerComponent reference = ref factory.powerSystem.consumerPool[dispenserComponent.pcId];
				float num15 = factory.powerSystem.networkServes[reference.networkId];
				double num16 = 0.05;
				// When the dispenser holds less than 1.5 trips of energy, the time to charge one
				// trip from its power draw and network satisfaction, at least 0.05, times the
				// courier count, becomes a floor on the trip time.
				if ((double)dispenserComponent.energy < (double)num14 * 1.5)
				{
					num16 = (double)num14 / ((double)reference.workEnergyPerTick * 60.0 * (double)num15 + 1E-06);
					if (num16 < 0.05)
					{
						num16 = 0.05;
					}
				}
				if (num13 < num16 * (double)num12)
				{
					num13 = num16 * (double)num12;
				}
				// Each dispenser adds couriers times carries over trip time, times 60, to the
				// rate; its available amount is summed separately.
				float num17 = (float)((float)(logisticCourierCarries * num12) / num13 * 60.0);
				num3 += num17;
				num2 += num11;
			}
		}
		float num18 = 0f;
		// The rate line is added only when some dispenser has items, adding 18 to the tip height.
		if (num2 <= 0)
		{
			stateAvailableCountText.text = string.Format(Localization.Translate("可配送"), num2);
		}
		else
		{
			stateAvailableCountText.text = string.Format(Localization.Translate("可配送物流速度"), num2, num3);
			num18 += 18f;
		}
		stateTitleText.enabled = flag5;
		stateFailureText.enabled = flag6;
		float num19 = 0f;
		float num20 = 0f;
		float num21 = 0f;
		// Base height, count group and offset depend on which of the title and failure lines are
		// shown: 100 for both, 80 for one.
		if (flag6 && flag5)
		{
			num19 = 100f;
			num20 = -52f;
			num21 = -25f;
		}
		else if (!flag6 && !flag5)
		{
			num19 = 60f;
			num20 = -12f;
			num21 = -5f;
		}
		else
		{
			num19 = 80f;
			num20 = -32f;
			num21 = -15f;
		}
		num19 += num18;
		float num22 = -19f;
		bool flag7 = clampedRequireCount == 0;
		bool flag8 = recycleCount == int.MaxValue;
		// When both a require count and a recycle limit are set, the count text needs an extra 20
		// units and the available-count line moves down to -40.
		if (!flag7 && !flag8)
		{
			num19 += 20f;
			num22 = -40f;
		}
		num21 += num19;
		stateCountGroupTrans.anchoredPosition = new Vector2(stateCountGroupTrans.anchoredPosition.x, num20);
		availableCountTrans.anchoredPosition = new Vector2(availableCountTrans.anchoredPosition.x, num22);
		int num23 = num;
		// One of four explanation formats is chosen by whether require is zero and whether recycle
		// is int.MaxValue; each takes the combined quantity and the order suffix.
		if (flag7 && flag8)
		{
			stateCountText.text = string.Format(Localization.Translate("未设置数量解释"), num23, text2);
		}
		else if (!flag7 && flag8)
		{
			stateCountText.text = string.Format(Localization.Translate("仅供应数量解释"), num23, text2, clampedRequireCount);
		}
		else if (flag7 && !flag8)
		{
			stateCountText.text = string.Format(Localization.Translate("仅回收数量解释"), num23, text2, recycleCount);
		}
		else
		{
			stateCountText.text = string.Format(Localization.Translate("供应和回收数量解释"), clampedRequireCount, num23, text2, recycleCount);
		}
		float width = stateTitleText.preferredWidth;
		float width2 = stateFailureText.preferredWidth;
		float width3 = stateCountText.preferredWidth;
		// Width is the widest of the three text lines plus 24 units of padding, never below the
		// authored width.
		float num24 = 24f + ((width2 > width) ? width2 : width);
		num24 = ((24f + width3 > num24) ? (24f + width3) : num24);
		if (stateTipMinWidth > num24)
		{
			num24 = stateTipMinWidth;
		}
		(stateTipPanel.transform as RectTransform).sizeDelta = new Vector2(num24, num19);
	}

	public void UpdateStateTip()
	{
		bool flag = false;
		// Uses the geometric hover index, so the tip can follow slots that the box does not report
		// as a click target.
		if (hoverIndexAbsolute >= 0)
		{
			tipDelayTime += Time.deltaTime;
			if (tipDelayTime > 0.35f)
			{
				flag = true;
				// After the delay, the tip is still withheld for an empty slot, an open setting
				// panel, an open grid split, or an item in hand; each of these restarts the delay.
				if (deliveryPackage.grids[hoverIndexAbsolute].itemId <= 0)
				{
					flag = false;
				}
				else if (selectIndex >= 0)
				{
					flag = false;
				}
				else if (UIGridSplit.opened)
				{
					flag = false;
				}
				else if (player.inhandItemId > 0)
				{
					flag = false;
				}
				if (!flag)
				{
					tipDelayTime = 0f;
				}
			}
		}
		else
		{
			tipDelayTime = 0f;
		}
		if (flag)
		{
			Vector2 offsetOfIndex = GetOffsetOfIndex(hoverIndexAbsolute);
			ref DeliveryPackage.GRID reference = ref deliveryPackage.grids[hoverIndexAbsolute];
			// The item tip is created on first use and reused after; SetTip runs only when it is
			// reactivated or the hovered item changes, so a steady hover does not rebuild it each
			// frame.
			if (itemTip == null)
			{
				itemTip = UIItemTip.Create(reference.itemId, 7, offsetOfIndex + new Vector2(50f, -52f), base.transform, reference.count, reference.inc, UIButton.ItemTipType.Item, false, false, false, false);
			}
			if (!itemTip.gameObject.activeSelf)
			{
				itemTip.gameObject.SetActive(value: true);
				itemTip.SetTip(reference.itemId, 7, offsetOfIndex + new Vector2(50f, -52f), base.transform, reference.count, reference.inc, UIButton.ItemTipType.Item, false, false, false, false);
			}
			else if (itemTip.showingItemId != reference.itemId)
			{
				itemTip.SetTip(reference.itemId, 7, offsetOfIndex + new Vector2(50f, -52f), base.transform, reference.count, reference.inc, UIButton.ItemTipType.Item, false, false, false, false);
			}
			if (!stateTipPanel.gameObject.activeSelf)
			{
				stateTipPanel.gameObject.SetActive(value: true);
				stateTipPanel.SetAsLastSibling();
			}
			StateTipValueToUI(hoverIndexAbsolute, deliveryItemPool[hoverIndexAbsolute].failureState);
			// The state panel follows the item tip, including the tip's own adjustment for screen
			// edges.
			stateTipPanel.anchoredPosition = offsetOfIndex + new Vector2(50f, -52f) + itemTip.posAdjustOffset;
		}
		else
		{
			if (itemTip != null)
			{
				// Clearing showingItemId forces SetTip on the next show even for the same item.
				itemTip.showingItemId = 0;
				itemTip.gameObject.SetActive(value: false);
			}
			if (stateTipPanel.gameObject.activeSelf)
			{
				stateTipPanel.gameObject.SetActive(value: false);
			}
		}
	}

	public void ResetStateTip()
	{
		tipDelayTime = 0f;
		if (itemTip != null)
		{
			itemTip.showingItemId = 0;
			itemTip.gameObject.SetActive(value: false);
		}
		if (stateTipPanel.gameObject.activeSelf)
		{
			stateTipPanel.gameObject.SetActive(value: false);
		}
	}

	public Vector2 GetOffsetOfIndex(int index)
	{
		// Turns a package index into a box cell offset; box position 7 with 5 columns gives column
		// 2, row 1, so (100, -50). Indices outside the active range return (-50, 50).
		int num = _index_player2box[index];
		if ((uint)num < deliveryPackage.activeCount)
		{
			int colCount = deliveryPackage.colCount;
			int num2 = num % colCount;
			int num3 = num / colCount;
			return new Vector2(num2 * 50, num3 * -50);
		}
		return new Vector2(-50f, 50f);
	}

	public struct Pair
	{
		public int dispenserId;

		public int gridIndex;

		public Pair(int _dispenserId, int _gridIndex)
		{
			dispenserId = _dispenserId;
			gridIndex = _gridIndex;
		}
	}
}
