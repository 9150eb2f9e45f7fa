/*
 * Runs a Unity window that shows game statistics in tabs. The production, power, research, Dyson
 * and kill tabs build their lists from the statistics pools, and the milestone, achievement,
 * performance and property tabs hand their work to sub-panels. The hooks come in pairs:
 * _OnCreate/_OnDestroy make and destroy the pooled row widgets, _OnInit/_OnFree bind and release
 * game data, and _OnOpen/_OnClose add and remove event handlers. Each _OnUpdate on a statistics
 * tab reads the combo boxes, rebuilds the entry list from factory or astro stat groups, recycles
 * rows by scroll offset, then refills detail curves from those same groups. RefreshAll resyncs the
 * controls and clears the caches, so the next update rebuilds from scratch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIStatisticsWindow : ManualBehaviour
{
	/// <summary>
	/// The sort, time and astro combo boxes of the current tab. OnTabButtonClick swaps them, and on
	/// tabs without that control they are null or left over from an earlier tab.
	/// </summary>
	private UIComboBox sortBox;

	private UIComboBox timeBox;

	private UIComboBox astroBox;

	public GameData gameData;

	public ProductionStatistics productionStat;

	public KillStatistics killStat;

	/// <summary>
	/// Selects which stats are summed: -1 whole galaxy, 0 local planet, -2 player (kill tab only),
	/// a multiple of 100 for a star system header, otherwise a planet id. These are the values
	/// RefreshAstroBox stores in ItemsData.
	/// </summary>
	public int astroFilter;

	/// <summary>
	/// Holds one of the MILESTONE..KILL constants. OnTabButtonClick turns it into the is*Tab flags.
	/// </summary>
	public int tabIndex;

	/// <summary>
	/// Index into the time combo (ONE_MIN..LEVEL_TOTAL). The compute methods add 1 to it to index
	/// the per-level statistics arrays.
	/// </summary>
	public int timeLevel;

	/// <summary>
	/// Bit set of FAVORITE_1/2/3. Each favorite button toggles one bit, and the production list is
	/// filtered by it.
	/// </summary>
	public int favoriteMask;

	/// <summary>
	/// Same bit layout as favoriteMask, kept separately for the kill list.
	/// </summary>
	public int killFavoriteMask;

	/// <summary>
	/// Sort combo index (SORT_DEFAULT/DESC/ASC), shared by the production and kill tabs.
	/// </summary>
	public int sortMethod;

	/// <summary>
	/// Pool of cloned row widgets recycled while scrolling. Each frame row i shows list item
	/// lastBeginIndex + i, so only enough rows to cover the scroll area exist.
	/// </summary>
	private UIProductEntry[] productEntries;

	private int productEntriesLen;

	/// <summary>
	/// Row pool for the kill list, sized and recycled the same way as productEntries.
	/// </summary>
	private UIKillEntry[] killEntries;

	private int killEntriesLen;

	/// <summary>
	/// First list index shown last frame. When the computed index differs, detail curves are
	/// recomputed; -1 marks it unknown so the next update sees a change, except when the list is
	/// empty, which also yields -1.
	/// </summary>
	private int lastBeginIndex;

	public UIProductEntryList productEntryList;

	public UIKillEntryList killEntryList;

	/// <summary>
	/// Buffer of factory stat groups with one slot per entry of the factories array.
	/// ComputeDisplayProductEntries fills it up to factoryStatGroupCursor, and
	/// ComputeDisplayEntriesDetail reads the same slots, so entries must be computed before
	/// details.
	/// </summary>
	public UIStatisticsWindow.UIFactoryStatGroup[] factoryStatGroup;

	public int factoryStatGroupCursor;

	/// <summary>
	/// Buffer of kill stat groups sized to the galaxy astro array. ComputeDisplayKillEntries fills
	/// it up to astroStatGroupCursor for ComputeDisplayEntriesDetail.
	/// </summary>
	public UIStatisticsWindow.UIAstroStatGroup[] astroStatGroup;

	public int astroStatGroupCursor;

	public UIStatisticsWindow.UIAstroStatGroup mechaStatGroup;

	/// <summary>
	/// Tick bucket (gameTick / divisor) at which details were last computed. RefreshAll resets it
	/// to 0 to force a recompute.
	/// </summary>
	public long detailUpdateTick;

	/// <summary>
	/// Entry count of the previous rebuild, handed back to the entry lists through
	/// PrepareDisplayEntries and RefreshDatasIndices.
	/// </summary>
	public int lastListCursor;

	[SerializeField]
    public GameObject productPanel;

	[SerializeField]
    public GameObject powerPanel;

	[SerializeField]
    public GameObject researchPanel;

	[SerializeField]
    public GameObject dysonPanel;

	[SerializeField]
    public GameObject killPanel;

	[SerializeField]
    public GameObject performancePanel;

	[SerializeField]
    public UIProductEntry productEntry;

	[SerializeField]
    public UIProductEntry powerGenEntry;

	[SerializeField]
    public UIProductEntry powerChaEntry;

	[SerializeField]
    public UIProductEntry researchEntry;

	[SerializeField]
    public UIProductEntry dysonEntry1;

	[SerializeField]
    public UIProductEntry dysonEntry2;

	[SerializeField]
    public UIProductEntry dysonEntry3;

	[SerializeField]
    public UIKillEntry killEntry;

	[SerializeField]
    public GameObject verticalTab;

	[SerializeField]
    public UIButton verMilUIBtn;

	[SerializeField]
    public UIButton verProUIBtn;

	[SerializeField]
    public UIButton verPowUIBtn;

	[SerializeField]
    public UIButton verResUIBtn;

	[SerializeField]
    public UIButton verDysUIBtn;

	[SerializeField]
    public UIButton verAchUIBtn;

	[SerializeField]
    public UIButton verPrpUIBtn;

	[SerializeField]
    public UIButton verPrfUIBtn;

	[SerializeField]
    public GameObject horizontalTab;

	[SerializeField]
    public UIButton horMilUIBtn;

	[SerializeField]
    public UIButton horProUIBtn;

	[SerializeField]
    public UIButton horPowUIBtn;

	[SerializeField]
    public UIButton horResUIBtn;

	[SerializeField]
    public UIButton horDysUIBtn;

	[SerializeField]
    public UIButton horKilUIBtn;

	[SerializeField]
    public UIButton horAchUIBtn;

    [SerializeField]
    public UIButton horPrpUIBtn;

	[SerializeField]
    public UIButton horPrfUIBtn;

	[SerializeField]
    public UIButton favoriteFilter1;

	[SerializeField]
    public UIButton favoriteFilter2;

	[SerializeField]
    public UIButton favoriteFilter3;

	[SerializeField]
    public UIButton killFavoriteFilter1;

	[SerializeField]
    public UIButton killFavoriteFilter2;

	[SerializeField]
    public UIButton killFavoriteFilter3;

	[SerializeField]
    public UIComboBox productSortBox;

	[SerializeField]
    public UIComboBox productTimeBox;

	[SerializeField]
    public UIComboBox productAstroBox;

	[SerializeField]
    public UIComboBox powerTimeBox;

	[SerializeField]
    public UIComboBox powerAstroBox;

	[SerializeField]
    public UIComboBox researchTimeBox;

	[SerializeField]
    public UIComboBox researchAstroBox;

	[SerializeField]
    public UIComboBox dysonTimeBox;

	[SerializeField]
    public UIComboBox dysonAstroBox;

	[SerializeField]
    public UIComboBox killSortBox;

	[SerializeField]
    public UIComboBox killTimeBox;

	[SerializeField]
    public UIComboBox killAstroBox;

	[SerializeField]
    public UnityEngine.RectTransform scrollContentRect;

	[SerializeField]
    public UnityEngine.RectTransform scrollVbarRect;

	[SerializeField]
    public UnityEngine.RectTransform scrollViewportRect;

	[SerializeField]
    public UnityEngine.UI.ScrollRect scrollRect;

	[SerializeField]
    public UnityEngine.RectTransform killScrollContentRect;

	[SerializeField]
    public UnityEngine.RectTransform killScrollVbarRect;

	[SerializeField]
    public UnityEngine.RectTransform killScrollViewportRect;

	[SerializeField]
    public UnityEngine.UI.ScrollRect killScrollRect;

    [SerializeField]
    public UIPerformancePanel performancePanelUI;

	[SerializeField]
    public UIAchievementPanel achievementPanelUI;

	[SerializeField]
    public UIMilestonePanel milestonePanelUI;

	[SerializeField]
    public UIPropertyWindow propertyPanelUI;

	/// <summary>
	/// Special astroFilter values; a positive value is a star header (multiple of 100) or a planet
	/// id.
	/// </summary>
	private const int PLAYER = -2;

	private const int ALL_GALAXY = -1;

	private const int LOCAL_PLANET = 0;

	/// <summary>
	/// Single bits, so the three favorite groups can be combined in one mask.
	/// </summary>
	public const int FAVORITE_1 = 1;

	public const int FAVORITE_2 = 2;

	public const int FAVORITE_3 = 4;

	/// <summary>
	/// Tab index values. The tab buttons pass one of these as _data to OnTabButtonClick.
	/// </summary>
	public const int MILESTONE = 0;

	public const int PRODUCTION = 1;

	public const int POWER = 2;

	public const int RESEARCH = 3;

	public const int DYSON = 4;

	public const int ACHIEVEMENT = 5;

	public const int PERFORMANCE = 6;

	public const int PROPERTY = 7;

	public const int KILL = 8;

	/// <summary>
	/// Sort combo item indices, in combo order.
	/// </summary>
	public const int SORT_DEFAULT = 0;

	public const int SORT_DESC = 1;

	public const int SORT_ASC = 2;

	/// <summary>
	/// Time combo item indices. LEVEL_TOTAL has no fixed level of its own;
	/// ComputeDisplayEntriesDetail picks one from the elapsed game ticks.
	/// </summary>
	public const int ONE_MIN = 0;

	public const int TEN_MIN = 1;

	public const int ONE_H = 2;

	public const int TEN_H = 3;

	public const int HUNDRED_H = 4;

	public const int LEVEL_TOTAL = 5;

	/// <summary>
	/// Seconds spent updating a statistics tab since the window opened. It is reset on open and
	/// close and gates the feature-key registration in _OnUpdate.
	/// </summary>
	private float openTime;

	/// <summary>
	/// Tab flags that mirror tabIndex. OnTabButtonClick sets one of them true for a valid index,
	/// and every update and refresh branches on them.
	/// </summary>
	public bool isMilestoneTab;

	public bool isProductionTab;

	public bool isPowerTab;

	public bool isResearchTab;

	public bool isDysonTab;

	public bool isKillTab;

	public bool isAchievementTab;

	public bool isPerformanceTab;

	public bool isPropertyTab;

	/// <summary>
	/// Value from the previous frame, compared after reading the combo box to detect a user change.
	/// </summary>
	private int lastSortMethod;

	private int lastTimeLevel;

	private int lastAstroFilter;

	/// <summary>
	/// Time level used for the detail curves. It equals timeLevel except for LEVEL_TOTAL, which is
	/// mapped to 0..4 from game time.
	/// </summary>
	public int detailLv;

	/// <summary>
	/// True for the tabs driven by combo boxes and entry lists. The other tabs only forward updates
	/// to their sub-panels.
	/// </summary>
	public bool isStatisticsTab
    {
		get
        {
			return this.isProductionTab || this.isPowerTab || this.isResearchTab || this.isDysonTab || this.isKillTab;
        }
    }

	protected override void _OnCreate()
	{
		this.productEntryList = new UIProductEntryList();
		this.killEntryList = new UIKillEntryList();
		// The row count covers the scroll area rounded up; for example, a 300-unit-high content
		// rect with 40-unit rows gives CeilToInt(7.5) = 8 rows.
		this.productEntriesLen = UnityEngine.Mathf.CeilToInt(this.scrollContentRect.rect.height / this.productEntry.rectTransform.rect.height);
		this.productEntries = new UIProductEntry[this.productEntriesLen];
		for (int i = 0; i < this.productEntriesLen; i++)
		{
			// Clones go under the template's parent so they sit in the same scroll content. The
			// template itself is only a source to copy from here.
			UIProductEntry entry = UnityEngine.Object.Instantiate<UIProductEntry>(this.productEntry, this.productEntry.transform.parent);
			entry._Create();
			this.productEntries[i] = entry;
		}
		this.killEntriesLen = UnityEngine.Mathf.CeilToInt(this.killScrollContentRect.rect.height / this.killEntry.rectTransform.rect.height);
		this.killEntries = new UIKillEntry[this.killEntriesLen];
		for (int i = 0; i < this.killEntriesLen; i++)
		{
			UIKillEntry entry = UnityEngine.Object.Instantiate<UIKillEntry>(this.killEntry, this.killEntry.transform.parent);
			entry._Create();
			this.killEntries[i] = entry;
		}
		// The power, research and Dyson tabs each use fixed scene entries rather than pooled rows,
		// so these are created directly.
		this.powerGenEntry._Create();
		this.powerChaEntry._Create();
		this.researchEntry._Create();
		this.dysonEntry1._Create();
		this.dysonEntry2._Create();
		this.dysonEntry3._Create();
		this.performancePanelUI._Create();
        this.achievementPanelUI._Create();
		this.milestonePanelUI._Create();
		this.propertyPanelUI._Create();
	}

	protected override void _OnDestroy()
	{
		// Rows are nulled after _Destroy so no stale widget references remain in the array.
		for (int i = 0; i < this.productEntriesLen; i++)
		{
			if (this.productEntries[i] != null)
			{
				this.productEntries[i]._Destroy();
				this.productEntries[i] = null;
			}
		}
		this.productEntries = null;
		for (int i = 0; i < this.killEntriesLen; i++)
		{
			if (this.killEntries[i] != null)
			{
				this.killEntries[i]._Destroy();
				this.killEntries[i] = null;
			}
		}
		this.killEntries = null;
		this.powerGenEntry._Destroy();
		this.powerChaEntry._Destroy();
		this.researchEntry._Destroy();
		this.dysonEntry1._Destroy();
		this.dysonEntry2._Destroy();
		this.dysonEntry3._Destroy();
		this.performancePanelUI._Destroy();
		this.achievementPanelUI._Destroy();
		this.milestonePanelUI._Destroy();
		this.propertyPanelUI._Destroy();
	}

	protected override bool _OnInit()
	{
		// All statistics come from the GameData passed in as data; production and kill stats are
		// cached for the event subscriptions in _OnOpen.
		this.gameData = (base.data as GameData);
		this.productionStat = this.gameData.statistics.production;
		this.killStat = this.gameData.statistics.kill;
		this.productEntryList.Init();
		this.killEntryList.Init();
		// One group slot per factory slot and per astro, so the add loops can write by cursor
		// without growing the arrays.
		this.factoryStatGroup = new UIStatisticsWindow.UIFactoryStatGroup[this.gameData.factories.Length];
		this.astroStatGroup = new UIStatisticsWindow.UIAstroStatGroup[this.gameData.galaxy.astrosData.Length];
		// Defaults: production tab, default sort, ten-minute time level and local-planet filter.
		// The combo references start on the production boxes to match.
		this.tabIndex = 1;
		this.isMilestoneTab = false;
		this.isProductionTab = true;
		this.isPowerTab = false;
		this.isResearchTab = false;
		this.isDysonTab = false;
		this.isKillTab = false;
		this.isAchievementTab = false;
		this.isPropertyTab = false;
		this.sortBox = this.productSortBox;
		this.timeBox = this.productTimeBox;
		this.astroBox = this.productAstroBox;
		this.favoriteMask = 0;
		this.killFavoriteMask = 0;
		this.sortMethod = 0;
		this.timeLevel = 1;
		this.astroFilter = 0;
		this.detailLv = 1;
		// Pooled rows start with no data and stay closed until _OnUpdate assigns an entry and
		// opens them.
		for (int i = 0; i < this.productEntriesLen; i++)
		{
			this.productEntries[i]._Init(null);
		}
		for (int i = 0; i < this.killEntriesLen; i++)
		{
			this.killEntries[i]._Init(null);
		}
		this.powerGenEntry._Init(null);
		this.powerChaEntry._Init(null);
		this.researchEntry._Init(null);
		this.dysonEntry1._Init(null);
		this.dysonEntry2._Init(null);
		this.dysonEntry3._Init(null);
		// The fixed entries are opened at once, because their visibility is controlled by their
		// panel GameObjects in TabPanelActive.
		this.powerGenEntry._Open();
		this.powerChaEntry._Open();
		this.researchEntry._Open();
		this.dysonEntry1._Open();
		this.dysonEntry2._Open();
		this.dysonEntry3._Open();
		this.performancePanelUI._Init(data);
		this.achievementPanelUI._Init(null);
		this.milestonePanelUI._Init(null);
		this.propertyPanelUI._Init(data);
		return true;
	}

	protected override void _OnFree()
	{
		this.productEntryList.Free();
		this.killEntryList.Free();
		// tabIndex 0 with every flag false leaves no tab selected until the next _OnInit.
		this.tabIndex = 0;
		this.isMilestoneTab = false;
		this.isProductionTab = false;
		this.isPowerTab = false;
		this.isResearchTab = false;
		this.isDysonTab = false;
		this.isKillTab = false;
		this.isAchievementTab = false;
		this.isPropertyTab = false;
		this.isPerformanceTab = false;
		this.sortBox = null;
		this.timeBox = null;
		this.astroBox = null;
		this.favoriteMask = 0;
		this.killFavoriteMask = 0;
		this.sortMethod = 0;
		this.timeLevel = 0;
		this.astroFilter = 0;
		this.detailLv = 0;
		// Each row is closed before being freed, the reverse of the init-then-open order.
		for (int i = 0; i < this.productEntriesLen; i++)
		{
			this.productEntries[i]._Close();
			this.productEntries[i]._Free();
		}
		for (int i = 0; i < this.killEntriesLen; i++)
		{
			this.killEntries[i]._Close();
			this.killEntries[i]._Free();
		}
		this.powerGenEntry._Close();
		this.powerChaEntry._Close();
		this.researchEntry._Close();
		this.dysonEntry1._Close();
		this.dysonEntry2._Close();
		this.dysonEntry3._Close();
		this.powerGenEntry._Free();
		this.powerChaEntry._Free();
		this.researchEntry._Free();
		this.dysonEntry1._Free();
		this.dysonEntry2._Free();
		this.dysonEntry3._Free();
		this.performancePanelUI._Free();
		this.achievementPanelUI._Free();
		this.milestonePanelUI._Free();
		this.propertyPanelUI._Free();
	}

	protected override void _OnOpen()
	{
		// Both vertical and horizontal tab buttons route to the same handler; the kill tab has
		// only a horizontal button. The same set must be removed in _OnClose.
		this.verMilUIBtn.onClick += this.OnTabButtonClick;
		this.verProUIBtn.onClick += this.OnTabButtonClick;
		this.verPowUIBtn.onClick += this.OnTabButtonClick;
		this.verResUIBtn.onClick += this.OnTabButtonClick;
		this.verDysUIBtn.onClick += this.OnTabButtonClick;
		this.verPrfUIBtn.onClick += this.OnTabButtonClick;
		this.verAchUIBtn.onClick += this.OnTabButtonClick;
		this.verPrpUIBtn.onClick += this.OnTabButtonClick;
		this.horMilUIBtn.onClick += this.OnTabButtonClick;
		this.horProUIBtn.onClick += this.OnTabButtonClick;
		this.horPowUIBtn.onClick += this.OnTabButtonClick;
		this.horResUIBtn.onClick += this.OnTabButtonClick;
		this.horDysUIBtn.onClick += this.OnTabButtonClick;
		this.horKilUIBtn.onClick += this.OnTabButtonClick;
		this.horPrfUIBtn.onClick += this.OnTabButtonClick;
		this.horAchUIBtn.onClick += this.OnTabButtonClick;
		this.horPrpUIBtn.onClick += this.OnTabButtonClick;
		this.favoriteFilter1.onClick += this.OnFavoriteButtonClick;
		this.favoriteFilter2.onClick += this.OnFavoriteButtonClick;
		this.favoriteFilter3.onClick += this.OnFavoriteButtonClick;
		this.killFavoriteFilter1.onClick += this.OnKillFavoriteButtonClick;
		this.killFavoriteFilter2.onClick += this.OnKillFavoriteButtonClick;
		this.killFavoriteFilter3.onClick += this.OnKillFavoriteButtonClick;
		// A change of local astro alters which astro combo items exist (the local-planet entry),
		// so the whole window is refreshed.
		this.gameData.mainPlayer.onLocalAstroChange += this.RefreshAll;
		// An item change only invalidates the scroll cache, which forces a detail recompute on the
		// next update.
		this.productionStat.onItemChange += this.OnItemChange;
		// RefreshAll runs before the first update so the combo boxes already hold the current
		// filter, sort and time values.
		this.RefreshAll();
		this.openTime = 0f;
		// Moves the window to the end of its parent's children so Unity draws it above its
		// siblings.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		this.verMilUIBtn.onClick -= this.OnTabButtonClick;
		this.verProUIBtn.onClick -= this.OnTabButtonClick;
		this.verPowUIBtn.onClick -= this.OnTabButtonClick;
		this.verResUIBtn.onClick -= this.OnTabButtonClick;
		this.verDysUIBtn.onClick -= this.OnTabButtonClick;
		this.verPrfUIBtn.onClick -= this.OnTabButtonClick;
		this.verAchUIBtn.onClick -= this.OnTabButtonClick;
		this.verPrpUIBtn.onClick -= this.OnTabButtonClick;
		this.horMilUIBtn.onClick -= this.OnTabButtonClick;
		this.horProUIBtn.onClick -= this.OnTabButtonClick;
		this.horPowUIBtn.onClick -= this.OnTabButtonClick;
		this.horResUIBtn.onClick -= this.OnTabButtonClick;
		this.horDysUIBtn.onClick -= this.OnTabButtonClick;
		this.horKilUIBtn.onClick -= this.OnTabButtonClick;
		this.horPrfUIBtn.onClick -= this.OnTabButtonClick;
		this.horAchUIBtn.onClick -= this.OnTabButtonClick;
		this.horPrpUIBtn.onClick -= this.OnTabButtonClick;
		this.favoriteFilter1.onClick -= this.OnFavoriteButtonClick;
		this.favoriteFilter2.onClick -= this.OnFavoriteButtonClick;
		this.favoriteFilter3.onClick -= this.OnFavoriteButtonClick;
		this.killFavoriteFilter1.onClick -= this.OnKillFavoriteButtonClick;
		this.killFavoriteFilter2.onClick -= this.OnKillFavoriteButtonClick;
		this.killFavoriteFilter3.onClick -= this.OnKillFavoriteButtonClick;
		this.gameData.mainPlayer.onLocalAstroChange -= this.RefreshAll;
		this.productionStat.onItemChange -= this.OnItemChange;
		this.performancePanelUI._Close();
		this.achievementPanelUI._Close();
		this.milestonePanelUI._Close();
		this.propertyPanelUI._Close();
		this.openTime = 0f;
		// Forces the next open to treat the scroll position as changed and recompute details.
		this.lastBeginIndex = -1;
	}

	public void OnGameBegin()
    {
		// Forwards game start only to the achievement and property panels.
		this.achievementPanelUI.OnGameBegin();
		this.propertyPanelUI.OnGameBegin();
    }

	protected override void _OnUpdate()
	{
		if (this.isStatisticsTab)
		{
			// Reading the combo boxes can call RefreshAll; it runs first so the list rebuilt below
			// already uses the new filter, sort or time level.
			this.SortBoxToValue();
			this.TimeBoxToValue();
			this.AstroBoxToValue();
			if (this.isKillTab)
			{
				this.ComputeDisplayKillEntries();
			}
			else
			{
				this.ComputeDisplayProductEntries();
			}
			// Number of entries after filtering. visibleCount caps it at 7 rows, so 20 entries
			// give 7 and 4 entries give 4.
			int entryCount = (!this.isKillTab) ? this.productEntryList.entryDatasCursor : this.killEntryList.entryDatasCursor;
			int visibleCount = (entryCount > 6) ? 7 : entryCount;
			int beginIndex = 0;
			int endIndex = 0;
			bool beginChanged = false;
			if (this.isProductionTab)
			{
				float entryHeight = this.productEntry.rectTransform.rect.height;
				// Runs when the list has become shorter than the current content height. The
				// scroll position is pulled back so it stays in range; for example, rows of 40 and
				// 10 entries give maxPosY = (10 - 7 + 1) * 40 = 160.
				if (entryHeight * (float)entryCount < this.scrollContentRect.sizeDelta.y - 1f)
				{
					float maxPosY = (float)(entryCount - visibleCount + 1) * entryHeight;
					maxPosY = ((maxPosY >= 0f) ? maxPosY : 0f);
					if (this.scrollContentRect.anchoredPosition.y > maxPosY)
					{
						this.scrollContentRect.anchoredPosition = new UnityEngine.Vector2(this.scrollContentRect.anchoredPosition.x, maxPosY);
					}
				}
				// Content height becomes the full list height so the ScrollRect scrolls over every
				// entry. The position is then rounded to whole units so the row division below is
				// stable.
				this.scrollContentRect.sizeDelta = new UnityEngine.Vector2(this.scrollContentRect.sizeDelta.x, entryHeight * (float)entryCount);
				this.scrollContentRect.anchoredPosition = new UnityEngine.Vector2(UnityEngine.Mathf.Round(this.scrollContentRect.anchoredPosition.x), UnityEngine.Mathf.Round(this.scrollContentRect.anchoredPosition.y));
				// The viewport is 6 units narrower while the vertical scrollbar is shown.
				this.scrollViewportRect.sizeDelta = (this.scrollVbarRect.gameObject.activeSelf ? new UnityEngine.Vector2(-6f, 0f) : UnityEngine.Vector2.zero);
				// First visible list index is the integer scroll offset divided by row height; for
				// example, offset 130 with rows of 40 gives 3. An empty list gives -1.
				beginIndex = ((entryCount == 0) ? -1 : ((int)this.scrollContentRect.anchoredPosition.y / (int)entryHeight));
				if (beginIndex != this.lastBeginIndex)
				{
					beginChanged = true;
				}
				// Last visible list index. With an empty list, begin -1 and visibleCount 0 give
				// endIndex -2, so every row falls past it and is closed.
				endIndex = beginIndex + visibleCount - 1;
				for (int i = 0; i < this.productEntriesLen; i++)
				{
					UIProductEntry entry = this.productEntries[i];
					int index = beginIndex + i;
					// SetTrans runs only when a row moves to a new list index, which avoids
					// repositioning rows every frame.
					if (entry.index != index)
					{
						entry.index = index;
						entry.SetTrans();
					}
					if (index <= endIndex)
					{
						entry.entryData = this.productEntryList.entryDatas[index];
						entry._Open();
					}
					else
					{
						entry._Close();
					}
				}
				this.lastBeginIndex = beginIndex;
			}
			else if (this.isPowerTab)
			{
				// The power tab shows the first two list entries built by ComputePowerTab, the
				// research tab the first one and the Dyson tab the first three. These tabs skip
				// sorting, so the order is the insertion order.
				this.powerGenEntry.entryData = this.productEntryList.entryDatas[0];
				this.powerChaEntry.entryData = this.productEntryList.entryDatas[1];
			}
			else if (this.isResearchTab)
			{
				this.researchEntry.entryData = this.productEntryList.entryDatas[0];
			}
			else if (this.isDysonTab)
			{
				this.dysonEntry1.entryData = this.productEntryList.entryDatas[0];
				this.dysonEntry2.entryData = this.productEntryList.entryDatas[1];
				this.dysonEntry3.entryData = this.productEntryList.entryDatas[2];
			}
			else if (this.isKillTab)
			{
				float entryHeight = this.killEntry.rectTransform.rect.height;
				if (entryHeight * (float)entryCount < this.killScrollContentRect.sizeDelta.y - 1f)
				{
					float maxPosY = (float)(entryCount - visibleCount + 1) * entryHeight;
					maxPosY = ((maxPosY >= 0f) ? maxPosY : 0f);
					if (this.killScrollContentRect.anchoredPosition.y > maxPosY)
					{
						this.killScrollContentRect.anchoredPosition = new UnityEngine.Vector2(this.killScrollContentRect.anchoredPosition.x, maxPosY);
					}
				}
				this.killScrollContentRect.sizeDelta = new UnityEngine.Vector2(this.killScrollContentRect.sizeDelta.x, entryHeight * (float)entryCount);
				this.killScrollContentRect.anchoredPosition = new UnityEngine.Vector2(Mathf.Round(this.killScrollContentRect.anchoredPosition.x), Mathf.Round(this.killScrollContentRect.anchoredPosition.y));
				this.killScrollViewportRect.sizeDelta = (this.killScrollVbarRect.gameObject.activeSelf ? new UnityEngine.Vector2(-6f, 0f) : UnityEngine.Vector2.zero);
				beginIndex = ((entryCount == 0) ? -1 : ((int)this.killScrollContentRect.anchoredPosition.y / (int)entryHeight));
				if (beginIndex != this.lastBeginIndex)
				{
					beginChanged = true;
				}
				endIndex = beginIndex + visibleCount - 1;
				for (int i = 0; i < this.killEntriesLen; i++)
				{
					UIKillEntry entry = this.killEntries[i];
					int index = beginIndex + i;
					if (entry.index != index)
					{
						entry.index = index;
						entry.SetTrans();
					}
					if (index <= endIndex)
					{
						entry.entryData = this.killEntryList.entryDatas[index];
						entry._Open();
					}
					else
					{
						entry._Close();
					}
				}
				this.lastBeginIndex = beginIndex;
			}
			if (!this.isProductionTab && !this.isKillTab)
			{
				// Fixed-entry tabs have no scroll position; -1 makes a switch back to a list tab
				// count as a change.
				this.lastBeginIndex = -1;
			}
			long gameTick = GameMain.gameTick;
			// Detail refresh period in ticks per time level: 6, 60, 360, 3600, 36000. LEVEL_TOTAL
			// keeps 1, so it recomputes every tick. For example, timeLevel 1 changes detailTick
			// once every 60 ticks.
			int tickDivisor = 1;
			if (this.timeLevel == 0)
			{
				tickDivisor = 6;
			}
			else if (this.timeLevel == 1)
			{
				tickDivisor = 60;
			}
			else if (this.timeLevel == 2)
			{
				tickDivisor = 360;
			}
			else if (this.timeLevel == 3)
			{
				tickDivisor = 3600;
			}
			else if (this.timeLevel == 4)
			{
				tickDivisor = 36000;
			}
			long detailTick = gameTick / (long)tickDivisor;
			// Details are recomputed when the tick bucket rolls over or the first visible row
			// changed; the scroll case needs it because newly shown rows carry different items.
			if (this.detailUpdateTick != detailTick | beginChanged)
			{
				this.ComputeDisplayEntriesDetail();
				this.detailUpdateTick = detailTick;
			}
			// Only the entries of the active tab are updated, after their data and details are set
			// above.
			if (this.isProductionTab)
			{
				for (int i = 0; i < this.productEntriesLen; i++)
				{
					this.productEntries[i]._Update();
				}
			}
			else if (this.isPowerTab)
			{
				this.powerGenEntry._Update();
				this.powerChaEntry._Update();
			}
			else if (this.isResearchTab)
			{
				this.researchEntry._Update();
			}
			else if (this.isDysonTab)
			{
				this.dysonEntry1._Update();
				this.dysonEntry2._Update();
				this.dysonEntry3._Update();
			}
			else if (this.isKillTab)
			{
				for (int i = 0; i < this.killEntriesLen; i++)
				{
					this.killEntries[i]._Update();
				}
			}
			this.openTime += UnityEngine.Time.deltaTime;
			// After 5 seconds on a production list with more than 2 entries, checked every 60th
			// frame, a history feature key is registered.
			if (this.isProductionTab && this.openTime > 5f && UnityEngine.Time.frameCount % 60 == 0 && entryCount > 2)
			{
				this.gameData.history.RegFeatureKey(1000107);
				return;
			}
		}
        else
        {
			// Non-statistics tabs only forward the update to their own panel; at most one of them
			// is active.
			if (this.isMilestoneTab)
			{
				this.milestonePanelUI._Update();
                return;
			}
			if (this.isAchievementTab)
			{
				this.achievementPanelUI._Update();
				return;
			}
			if (this.isPerformanceTab)
			{
				this.performancePanelUI._Update();
				return;
			}
			if (this.isPropertyTab)
			{
				this.propertyPanelUI._Update();
				return;
			}
		}
	}

	public void OnTabButtonClick(int _data)
	{
		// Clicking the current tab does nothing, so no refresh is triggered.
		if (this.tabIndex == _data)
		{
			return;
		}
		this.tabIndex = _data;
		this.isMilestoneTab = (this.tabIndex == 0);
		this.isProductionTab = (this.tabIndex == 1);
		this.isPowerTab = (this.tabIndex == 2);
		this.isResearchTab = (this.tabIndex == 3);
		this.isDysonTab = (this.tabIndex == 4);
		this.isKillTab = (this.tabIndex == 8);
		this.isAchievementTab = (this.tabIndex == 5);
		this.isPerformanceTab = (this.tabIndex == 6);
		this.isPropertyTab = (this.tabIndex == 7);
		if (this.isMilestoneTab)
		{
			this.timeBox = null;
			this.astroBox = null;
		}
		else if (this.isProductionTab)
		{
			// Only the production and kill tabs change sortBox. The other tabs keep the last one,
			// but the sort methods only touch it on those two tabs.
			this.sortBox = this.productSortBox;
			this.timeBox = this.productTimeBox;
			this.astroBox = this.productAstroBox;
		}
		else if (this.isPowerTab)
		{
			this.timeBox = this.powerTimeBox;
			this.astroBox = this.powerAstroBox;
		}
		else if (this.isResearchTab)
		{
			this.timeBox = this.researchTimeBox;
			this.astroBox = this.researchAstroBox;
		}
		else if (this.isDysonTab)
		{
			this.timeBox = this.dysonTimeBox;
			this.astroBox = this.dysonAstroBox;
		}
		else if (this.isKillTab)
		{
			this.sortBox = this.killSortBox;
			this.timeBox = this.killTimeBox;
			this.astroBox = this.killAstroBox;
		}
		else if (this.isAchievementTab)
		{
			this.timeBox = null;
			this.astroBox = null;
		}
		else if (this.isMilestoneTab)
		{
			this.timeBox = null;
			this.astroBox = null;
		}
		else if (this.isPerformanceTab)
		{
			this.timeBox = null;
			this.astroBox = null;
		}
		else if (this.isPropertyTab)
		{
			this.timeBox = null;
			this.astroBox = null;
		}
		// Rebuilds highlights, panels and combo contents for the new tab and clears the list
		// caches.
		this.RefreshAll();
	}

	public void TabButtonHighlighted()
	{
		// Each tab's vertical and horizontal buttons share one highlight state; the kill tab has
		// only the horizontal one.
		this.verMilUIBtn.highlighted = (this.horMilUIBtn.highlighted = this.isMilestoneTab);
		this.verProUIBtn.highlighted = (this.horProUIBtn.highlighted = this.isProductionTab);
		this.verPowUIBtn.highlighted = (this.horPowUIBtn.highlighted = this.isPowerTab);
		this.verResUIBtn.highlighted = (this.horResUIBtn.highlighted = this.isResearchTab);
		this.verDysUIBtn.highlighted = (this.horDysUIBtn.highlighted = this.isDysonTab);
		this.horKilUIBtn.highlighted = this.isKillTab;
		this.verAchUIBtn.highlighted = (this.horAchUIBtn.highlighted = this.isAchievementTab);
        this.verPrpUIBtn.highlighted = (this.horPrpUIBtn.highlighted = this.isPropertyTab);
        this.verPrfUIBtn.highlighted = (this.horPrfUIBtn.highlighted = this.isPerformanceTab);
    }

	public void TabPanelActive()
	{
		// Sub-panels are opened or closed through their own lifecycle; the list panels are only
		// shown or hidden as GameObjects.
		if (this.isPerformanceTab)
		{
			this.performancePanelUI._Open();
		}
		else
		{
			this.performancePanelUI._Close();
		}
		if (this.isAchievementTab)
		{
			this.achievementPanelUI._Open();
		}
		else
		{
			this.achievementPanelUI._Close();
		}
		if (this.isMilestoneTab)
		{
			this.milestonePanelUI._Open();
		}
		else
		{
			this.milestonePanelUI._Close();
		}
		if (this.isPropertyTab)
		{
			this.propertyPanelUI._Open();
		}
		else
		{
			this.propertyPanelUI._Close();
		}
		this.productPanel.SetActive(this.isProductionTab);
		this.powerPanel.SetActive(this.isPowerTab);
		this.researchPanel.SetActive(this.isResearchTab);
		this.dysonPanel.SetActive(this.isDysonTab);
		this.killPanel.SetActive(this.isKillTab);
		this.performancePanel.SetActive(this.isPerformanceTab);
    }

	public void OnFavoriteButtonClick(int _data)
	{
		// _data is one favorite bit, and clicking toggles it. For example, mask 5 with a click on
		// 4 gives 1, and a click on 2 gives 7.
		if ((this.favoriteMask & _data) > 0)
		{
			this.favoriteMask &= ~_data;
		}
		else
		{
			this.favoriteMask |= _data;
		}
		// A refresh is needed because the filter changes which entries the list holds.
		this.RefreshAll();
	}

	public void FavoriteButtonHighlighted()
	{
		this.favoriteFilter1.highlighted = ((this.favoriteMask & 1) > 0);
		this.favoriteFilter2.highlighted = ((this.favoriteMask & 2) > 0);
		this.favoriteFilter3.highlighted = ((this.favoriteMask & 4) > 0);
	}

	public void OnKillFavoriteButtonClick(int _data)
	{
		// Same toggle as OnFavoriteButtonClick, applied to the kill mask.
		if ((this.killFavoriteMask & _data) > 0)
		{
			this.killFavoriteMask &= ~_data;
		}
		else
		{
			this.killFavoriteMask |= _data;
		}
		this.RefreshAll();
	}

	public void KillFavoriteButtonHighlighted()
	{
		this.killFavoriteFilter1.highlighted = ((this.killFavoriteMask & 1) > 0);
		this.killFavoriteFilter2.highlighted = ((this.killFavoriteMask & 2) > 0);
		this.killFavoriteFilter3.highlighted = ((this.killFavoriteMask & 4) > 0);
	}

	public void ValueToSortBox()
	{
		// Only the production and kill tabs have a sort control, so sortBox is not touched
		// elsewhere.
		if (this.isProductionTab || this.isKillTab)
		{
			this.sortBox.itemIndex = this.sortMethod;
		}
	}

	public void SortBoxToValue()
	{
		if (this.isProductionTab || this.isKillTab)
		{
			// Polled every update; a changed selection triggers RefreshAll, which resets the list
			// caches.
			this.lastSortMethod = this.sortMethod;
			this.sortMethod = this.sortBox.itemIndex;
			if (this.lastSortMethod != this.sortMethod)
			{
				this.RefreshAll();
			}
		}
	}

	public void ValueToTimeBox()
	{
		if (this.isStatisticsTab)
		{
			// The power and research time combos have no LEVEL_TOTAL entry, so level 5 is clamped
			// to 4 before it is pushed.
			if (this.isPowerTab || this.isResearchTab)
			{
				this.timeLevel = ((this.timeLevel >= 5) ? 4 : this.timeLevel);
			}
			this.timeBox.itemIndex = this.timeLevel;
		}
	}

	public void TimeBoxToValue()
	{
		if (this.isStatisticsTab)
		{
			this.lastTimeLevel = this.timeLevel;
			// Runs every update on statistics tabs; a changed time level triggers a full refresh.
			this.timeLevel = this.timeBox.itemIndex;
			if (this.lastTimeLevel != this.timeLevel)
			{
				this.RefreshAll();
			}
		}
	}

	public void ValueToAstroBox()
	{
		if (this.isStatisticsTab)
		{
			// Filter 0 means local planet. Without a local planet it falls back to the local
			// star's astroId, or -1 when there is no local star. The Dyson tab always maps 0 that
			// way, because its combo has no local-planet entry.
			if (this.astroFilter == 0)
			{
				if (this.isDysonTab)
				{
					this.astroFilter = ((this.gameData.localStar == null) ? -1 : this.gameData.localStar.astroId);
				}
				else
				{
					this.astroFilter = ((this.gameData.localPlanet == null) ? ((this.gameData.localStar == null) ? -1 : this.gameData.localStar.astroId) : this.astroFilter);
				}
			}
			if (this.isDysonTab && this.astroFilter > 0)
			{
				// The Dyson combo lists only star headers, so a planet id is rounded down to its
				// star's header; for example, 1203 becomes 1200.
				this.astroFilter = this.astroFilter / 100 * 100;
			}
			int index = 0;
			int count = this.astroBox.Items.Count;
			// Searches the combo data for the filter value. If nothing matches, item 0 (whole
			// galaxy) is selected, and the next AstroBoxToValue then changes the filter to -1 and
			// refreshes.
			while (index < count && this.astroFilter != this.astroBox.ItemsData[index])
			{
				index++;
			}
			if (index == count)
			{
				index = 0;
			}
			this.astroBox.itemIndex = index;
		}
	}

	public void AstroBoxToValue()
	{
		if (this.isStatisticsTab)
		{
			this.lastAstroFilter = this.astroFilter;
			// The filter value is taken from the data list parallel to the combo items, not from
			// the item text.
			this.astroFilter = this.astroBox.ItemsData[this.astroBox.itemIndex];
			if (this.lastAstroFilter != this.astroFilter)
			{
				this.RefreshAll();
			}
		}
	}

	public void RefreshAstroBox()
	{
		if (this.isStatisticsTab)
		{
			List<string> items = this.astroBox.Items;
			List<int> itemsData = this.astroBox.ItemsData;
			// Items and ItemsData are parallel lists rebuilt together: fixed options first, then
			// star headers each followed by their planets in ascending planet index.
			items.Clear();
			itemsData.Clear();
			items.Add("统计全星系".Translate());
			itemsData.Add(-1);
			// The Dyson tab has no local-planet option, and only the kill tab gets the player
			// option (-2).
			if (!this.isDysonTab && this.gameData.localPlanet != null)
			{
				items.Add("统计当前星球".Translate());
				itemsData.Add(0);
			}
			if (this.isKillTab)
			{
				items.Add("统计玩家".Translate());
				itemsData.Add(-2);
			}
			int factoryCount = this.gameData.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				int planetId = this.gameData.factories[i].planetId;
				// A planet id packs the star and the planet within it; for example, 1203 gives
				// star 12 and planet 3, and its header is 1200.
				int starIndex = planetId / 100;
				int planetIndex = planetId % 100;
				bool starFound = false;
				bool planetFound = false;
				int j;
				// Finds the star header; from there it skips listed planets with a smaller index
				// and stops at a larger one or the next header. j ends at the insertion point, or
				// at Count if the star's planets run to the end of the list.
				for (j = 0; j < itemsData.Count; j++)
				{
					if (starFound)
					{
						// For example, with items [-1, 0, 1200, 1201, 1204] and planet 1203: the
						// header is found at 2, 1201 is skipped, and the search stops at 1204, so
						// 1203 is inserted at 4.
						int listedPlanetIndex = itemsData[j] % 100;
						if (listedPlanetIndex < planetIndex && listedPlanetIndex != 0)
						{
							continue;
						}
						if (listedPlanetIndex != planetIndex)
						{
							break;
						}
						planetFound = true;
						break;
					}
					else
					{
						starFound = (starIndex == itemsData[j] / 100);
					}
				}
				if (!planetFound)
				{
					PlanetData planet = this.gameData.factories[i].planet;
					string planetName = planet.displayName;
					if (starFound)
					{
						if (!this.isDysonTab)
						{
							// Planets of a known star are inserted in order; the Dyson tab keeps
							// only headers.
							itemsData.Insert(j, planetId);
							items.Insert(j, planetName);
						}
					}
					else
					{
						// A star not yet listed gets a header appended (its display name plus a
						// translated suffix), then its planet unless on the Dyson tab.
						string starName = planet.star.displayName + "空格行星系".Translate();
						itemsData.Add(starIndex * 100);
						items.Add(starName);
						if (!this.isDysonTab)
						{
							itemsData.Add(planetId);
							items.Add(planetName);
						}
					}
				}
			}
			// Reselects the filter in the rebuilt list, since item indices may have shifted.
			this.ValueToAstroBox();
		}
	}

	public void RefreshAll()
	{
		// Pushes every state value into the controls, then clears the caches: detailUpdateTick 0
		// and lastBeginIndex -1 force a detail recompute, and lastListCursor 0 restarts the entry
		// lists.
		this.TabButtonHighlighted();
		this.TabPanelActive();
		this.FavoriteButtonHighlighted();
		this.KillFavoriteButtonHighlighted();
		this.ValueToSortBox();
		this.ValueToTimeBox();
		this.RefreshAstroBox();
		this.ValueToAstroBox();
		this.detailUpdateTick = 0L;
		this.lastListCursor = 0;
		this.lastBeginIndex = -1;
		this.productEntryList.ResetListStatus();
		this.killEntryList.ResetListStatus();
	}

	public void AddFactoryStatGroup(int _factoryIndex)
	{
		// Negative factory indices are skipped and do not advance the cursor.
		if (_factoryIndex < 0)
		{
			return;
		}
		FactoryProductionStat factoryProductionStat = this.productionStat.factoryStatPool[_factoryIndex];
		// The pools and id map are stored by reference; productCursor and energyConsumption are
		// copies taken at this call. The caller resets the cursor before each rebuild.
		this.factoryStatGroup[this.factoryStatGroupCursor].factoryIndex = _factoryIndex;
		this.factoryStatGroup[this.factoryStatGroupCursor].productPool = factoryProductionStat.productPool;
		this.factoryStatGroup[this.factoryStatGroupCursor].powerPool = factoryProductionStat.powerPool;
		this.factoryStatGroup[this.factoryStatGroupCursor].productIds = factoryProductionStat.productIndices;
		this.factoryStatGroup[this.factoryStatGroupCursor].productCursor = factoryProductionStat.productCursor;
		this.factoryStatGroup[this.factoryStatGroupCursor].energyConsumption = factoryProductionStat.energyConsumption;
		this.factoryStatGroupCursor++;
	}

	public void ComputeDisplayProductEntries()
	{
		this.productEntryList.PrepareDisplayEntries(this.lastListCursor);
		this.factoryStatGroupCursor = 0;
		// Filter -1 takes all factories; 0 with a local planet takes the local factory; a multiple
		// of 100 takes the factories on that star's planets; any other value takes the single
		// planet by id.
		if (this.astroFilter == -1)
		{
			int factoryCount = this.gameData.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				this.AddFactoryStatGroup(i);
			}
		}
		else if (this.gameData.localPlanet != null && this.astroFilter == 0)
		{
			this.AddFactoryStatGroup(this.gameData.localPlanet.factoryIndex);
		}
		else if (this.astroFilter % 100 == 0)
		{
			int starId = this.astroFilter / 100;
			// Filter 0 reaches here only without a local planet and then uses the local star. If
			// no star is found, all factories are summed.
			StarData starData = (this.astroFilter != 0) ? this.gameData.galaxy.StarById(starId) : this.gameData.localStar;
			if (starData != null)
			{
				for (int i = 0; i < starData.planetCount; i++)
				{
					if (starData.planets[i].factory != null)
					{
						this.AddFactoryStatGroup(starData.planets[i].factoryIndex);
					}
				}
			}
			else
			{
				int factoryCount = this.gameData.factoryCount;
				for (int j = 0; j < factoryCount; j++)
				{
					this.AddFactoryStatGroup(j);
				}
			}
		}
		else
		{
			this.AddFactoryStatGroup(this.gameData.galaxy.PlanetById(this.astroFilter).factoryIndex);
		}
		// Level l's totals are at l+1 and its second series at l+8. For example, timeLevel 1 reads
		// total[2] and total[9].
		int plv = this.timeLevel + 1;
		int plv2 = plv + 7;
		bool isItemTab = this.isProductionTab || this.isDysonTab;
		int itemId = 0;
		long[] total = null;
		for (int i = 0; i < this.factoryStatGroupCursor; i++)
		{
			UIStatisticsWindow.UIFactoryStatGroup statGroup = this.factoryStatGroup[i];
			ProductStat[] productPool = statGroup.productPool;
			PowerStat[] powerPool = statGroup.powerPool;
			// Production reads pool slots 1..productCursor-1; the loop starts at 1. The Dyson tab
			// visits j = 1..3 for three fixed item ids. Power and research use 1, so this loop is
			// skipped.
			int productCount = isItemTab ? (this.isDysonTab ? 4 : statGroup.productCursor) : 1;
			int[] productIds = statGroup.productIds;
			for (int j = 1; j < productCount; j++)
			{
				if (this.isDysonTab)
				{
					itemId = ((j >= 3) ? 11903 : ((j == 1) ? 11901 : 11902));
					// productIds maps an item id to its pool slot, and 0 means the factory has no
					// stats for that item; the item is then added without totals so the Dyson rows
					// still exist.
					int productIndex = productIds[itemId];
					if (productIndex > 0)
					{
						total = productPool[productIndex].total;
						this.productEntryList.Add(itemId, total[plv], total[plv2]);
					}
					else
					{
						this.productEntryList.Add(itemId);
					}
				}
				else
				{
					ProductStat productStat = productPool[j];
					itemId = productStat.itemId;
					total = productStat.total;
					this.productEntryList.Add(itemId, total[plv], total[plv2]);
				}
			}
			if (this.isPowerTab)
			{
				this.ComputePowerTab(powerPool, statGroup.energyConsumption, (long)statGroup.factoryIndex);
			}
			else if (this.isResearchTab)
			{
				this.ComputeResearchTab(powerPool, plv);
			}
		}
		// Records the entry count before favorite filtering; it is passed to the lists at the next
		// prepare and at RefreshDatasIndices.
		this.lastListCursor = this.productEntryList.entryDatasCursor;
		if (this.isProductionTab)
		{
			// Only the production list is favorite-filtered and sorted. lastIndex is -1 for an
			// empty list.
			this.productEntryList.SetEntriesFavorite(this.productionStat.favoriteIds);
			this.productEntryList.FilterEntries(this.favoriteMask);
			int lastIndex = this.productEntryList.entryDatasCursor - 1;
			if (this.sortMethod == 0)
			{
				this.productEntryList.QuickSortByItemIndex(this.productEntryList.entryDatas, 0, lastIndex);
			}
			else if (this.sortMethod == 1)
			{
				this.productEntryList.QuickSortByProductionDesc(this.productEntryList.entryDatas, 0, lastIndex);
			}
			else
			{
				this.productEntryList.QuickSortByProductionAsc(this.productEntryList.entryDatas, 0, lastIndex);
			}
		}
		this.productEntryList.RefreshDatasIndices(this.lastListCursor);
	}

	public void AddAstroStatGroup(int _astroId)
	{
		// Any negative id means the player's own kill stats, stored under astroId -1. If those
		// stats are null, no group is added.
		if (_astroId < 0)
		{
			_astroId = -1;
			AstroKillStat mechaKillStat = this.killStat.mechaKillStat;
			if (mechaKillStat == null)
			{
				return;
			}
			this.astroStatGroup[this.astroStatGroupCursor].astroId = _astroId;
			this.astroStatGroup[this.astroStatGroupCursor].killPool = mechaKillStat.killStatPool;
		}
		else if (_astroId % 100 == 0)
		{
			// Star headers resolve through StarById(id / 100) to that star's kill pool. A missing
			// star or stat adds nothing and leaves the cursor unchanged.
			StarData starData = this.gameData.galaxy.StarById(_astroId / 100);
			if (starData == null)
			{
				return;
			}
			AstroKillStat astroKillStat = this.killStat.starKillStatPool[starData.id];
			if (astroKillStat == null)
			{
				return;
			}
			this.astroStatGroup[this.astroStatGroupCursor].astroId = _astroId;
			this.astroStatGroup[this.astroStatGroupCursor].killPool = astroKillStat.killStatPool;
		}
		else
		{
			// Planet ids resolve to the planet's factory kill pool, so planets without a factory
			// add nothing.
			PlanetData planetData = this.gameData.galaxy.PlanetById(_astroId);
			if (planetData == null)
			{
				return;
			}
			PlanetFactory factory = planetData.factory;
			if (factory == null)
			{
				return;
			}
			AstroKillStat factoryKillStat = this.killStat.factoryKillStatPool[factory.index];
			if (factoryKillStat == null)
			{
				return;
			}
			this.astroStatGroup[this.astroStatGroupCursor].astroId = _astroId;
			this.astroStatGroup[this.astroStatGroupCursor].killPool = factoryKillStat.killStatPool;
		}
		this.astroStatGroupCursor++;
	}

	public void ComputeDisplayKillEntries()
	{
		this.killEntryList.PrepareDisplayEntries(this.lastListCursor);
		this.astroStatGroupCursor = 0;
		// The whole galaxy sums every factory planet, then every star, then AddAstroStatGroup(0),
		// which goes through the star-header branch.
		if (this.astroFilter == -1)
		{
			int factoryCount = this.gameData.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				PlanetFactory planetFactory = this.gameData.factories[i];
				if (planetFactory != null)
				{
					this.AddAstroStatGroup(planetFactory.planet.astroId);
				}
			}
			int starCount = this.gameData.galaxy.starCount;
			for (int j = 0; j < starCount; j++)
			{
				StarData starData = this.gameData.galaxy.stars[j];
				if (starData != null)
				{
					this.AddAstroStatGroup(starData.astroId);
				}
			}
			this.AddAstroStatGroup(0);
		}
		else if (this.gameData.localPlanet != null && this.astroFilter == 0)
		{
			this.AddAstroStatGroup(this.gameData.localPlanet.astroId);
		}
		else if (this.astroFilter == -2)
		{
			this.AddAstroStatGroup(-1);
		}
		else if (this.astroFilter % 100 == 0)
		{
			int starId = this.astroFilter / 100;
			// A star system sums all its planets plus the star's own pool. If no star resolves, it
			// falls back to the galaxy-wide set.
			StarData starData = (this.astroFilter != 0) ? this.gameData.galaxy.StarById(starId) : this.gameData.localStar;
			if (starData != null)
			{
				for (int k = 0; k < starData.planetCount; k++)
				{
					if (starData.planets[k] != null)
					{
						this.AddAstroStatGroup(starData.planets[k].astroId);
					}
				}
				this.AddAstroStatGroup(starData.astroId);
			}
			else
			{
				int factoryCount = this.gameData.factoryCount;
				for (int l = 0; l < factoryCount; l++)
				{
					PlanetFactory planetFactory = this.gameData.factories[l];
					if (planetFactory != null)
					{
						this.AddAstroStatGroup(planetFactory.planet.astroId);
					}
				}
				int starCount = this.gameData.galaxy.starCount;
				for (int m = 0; m < starCount; m++)
				{
					starData = this.gameData.galaxy.stars[m];
					if (starData != null)
					{
						this.AddAstroStatGroup(starData.astroId);
					}
				}
				this.AddAstroStatGroup(0);
			}
		}
		else
		{
			this.AddAstroStatGroup(this.gameData.galaxy.PlanetById(this.astroFilter).astroId);
		}
		int plv = this.timeLevel + 1;
		int modelIndex = 0;
		KillStat stat = null;
		int[] total = null;
		for (int i = 0; i < this.astroStatGroupCursor; i++)
		{
			KillStat[] killPool = this.astroStatGroup[i].killPool;
			int maxModelIndex = ModelProto.maxModelIndex;
			// Kill pools are indexed by model index 1..maxModelIndex inclusive; null slots are
			// models with no kills and are skipped. Only the total at plv is used.
			for (int j = 1; j <= maxModelIndex; j++)
			{
				stat = killPool[j];
				if (stat != null)
				{
					modelIndex = stat.modelIndex;
					total = stat.total;
					this.killEntryList.Add(modelIndex, (long)total[plv]);
				}
			}
		}
		this.lastListCursor = this.killEntryList.entryDatasCursor;
		// On the kill tab, favorites are applied, entries are filtered by killFavoriteMask and
		// sorted by the shared sortMethod.
		if (this.isKillTab)
		{
			this.killEntryList.SetEntriesFavorite(this.killStat.favoriteIds);
			this.killEntryList.FilterEntries(this.killFavoriteMask);
			int lastIndex = this.killEntryList.entryDatasCursor - 1;
			if (this.sortMethod == 0)
			{
				this.killEntryList.QuickSortByItemIndex(this.killEntryList.entryDatas, 0, lastIndex);
			}
			else if (this.sortMethod == 1)
			{
				this.killEntryList.QuickSortByKillDesc(this.killEntryList.entryDatas, 0, lastIndex);
			}
			else
			{
				this.killEntryList.QuickSortByKillAsc(this.killEntryList.entryDatas, 0, lastIndex);
			}
		}
		this.killEntryList.RefreshDatasIndices(this.lastListCursor);
	}

	public void ComputeDisplayEntriesDetail()
	{
		this.detailLv = this.timeLevel;
		// LEVEL_TOTAL picks the detail level from the elapsed game ticks; for example, gameTick
		// 50000 exceeds 36000 but not 216000, which gives level 2.
		if (this.detailLv == 5)
		{
			long gameTick = GameMain.gameTick;
			if (gameTick <= 3600L)
			{
				this.detailLv = 0;
			}
			else if (gameTick <= 36000L)
			{
				this.detailLv = 1;
			}
			else if (gameTick <= 216000L)
			{
				this.detailLv = 2;
			}
			else if (gameTick <= 2160000L)
			{
				this.detailLv = 3;
			}
			else
			{
				this.detailLv = 4;
			}
		}
		// Each level's ring buffer holds 600 samples at [plv*600, plv*600+599], and the second
		// series is 6 levels later. For example, detailLv 1 gives the segments 1200..1799 and
		// 4800..5399.
		int plv = this.detailLv + 1;
		int plv2 = plv + (this.isKillTab ? 6 : 6);
		int lvLen = (!this.isKillTab) ? 600 : 600;
		int firstBegin = plv * lvLen;
		int secondBegin = plv2 * lvLen;
		int lastCursor = firstBegin + lvLen - 1;
		int lastCursor2 = secondBegin + lvLen - 1;
		bool hasList = this.isProductionTab || this.isDysonTab || this.isKillTab;
		int[] count = null;
		UIProductEntryData[] entryDatas = this.productEntryList.entryDatas;
		int entryCount = (!this.isKillTab) ? this.productEntryList.entryDatasCursor : this.killEntryList.entryDatasCursor;
		// Production and kill walk every pooled row; the Dyson tab walks the list entries; power
		// and research use 0, which skips the per-entry loop.
		int computeCount = hasList ? (this.isDysonTab ? entryCount : (this.isKillTab ? this.killEntriesLen : this.productEntriesLen)) : 0;
		// Detail arrays of active rows and fixed entries are cleared first, because the loops
		// below add into them for each factory or astro group.
		if (this.isProductionTab)
		{
			for (int i = 0; i < this.productEntriesLen; i++)
			{
				UIProductEntry entry = this.productEntries[i];
				if (entry.active)
				{
					this.EntryPrepareComputeDetail(entry);
				}
			}
		}
		else if (this.isPowerTab)
		{
			this.EntryPrepareComputeDetail(this.powerGenEntry);
			this.EntryPrepareComputeDetail(this.powerChaEntry);
		}
		else if (this.isResearchTab)
		{
			this.EntryPrepareComputeDetail(this.researchEntry);
		}
		else if (this.isDysonTab)
		{
			this.EntryPrepareComputeDetail(this.dysonEntry1);
			this.EntryPrepareComputeDetail(this.dysonEntry2);
			this.EntryPrepareComputeDetail(this.dysonEntry3);
		}
		else if (this.isKillTab)
		{
			for (int i = 0; i < this.killEntriesLen; i++)
			{
				UIKillEntry entry = this.killEntries[i];
				if (entry.active)
				{
					this.EntryPrepareComputeDetail(entry);
				}
			}
		}
		if (!this.isKillTab)
		{
			for (int i = 0; i < this.factoryStatGroupCursor; i++)
			{
				UIStatisticsWindow.UIFactoryStatGroup statGroup = this.factoryStatGroup[i];
				ProductStat[] productPool = statGroup.productPool;
				PowerStat[] powerPool = statGroup.powerPool;
				int[] productIds = statGroup.productIds;
				for (int j = 0; j < computeCount; j++)
				{
					UIProductEntry entry = this.productEntries[j];
					if (this.isDysonTab)
					{
						// Dyson list positions 0, 1 and 2 go to the three fixed entries, so the
						// sum for each item lands in its own chart.
						entry = ((j >= 2) ? this.dysonEntry3 : ((j > 0) ? this.dysonEntry2 : this.dysonEntry1));
					}
					UIProductEntryData entryData = this.isDysonTab ? entryDatas[j] : entry.entryData;
					if (entryData != null)
					{
						// The same item can sit in a different pool slot in each factory, so the
						// slot is looked up per group; 0 means the factory has no stats for that
						// item.
						int productIndex = productIds[entryData.itemId];
						if (productIndex > 0)
						{
							long[] detail = entry.entryData.detail;
							ProductStat productStat = productPool[productIndex];
							count = productStat.count;
							int[] cursor = productStat.cursor;
							int cur = cursor[plv];
							int cur2 = cursor[plv2];
							this.ComputeFirstHalfDetail(lastCursor, lvLen, cur, count, detail);
							this.ComputeSecondHalfDetail(lastCursor2, lvLen, cur2, count, detail);
						}
					}
				}
				if (this.isPowerTab)
				{
					this.ComputePowerTabDetail(powerPool, plv, lastCursor, lvLen);
				}
				else if (this.isResearchTab)
				{
					// Research detail comes from power pool slot 4, the same slot
					// ComputeResearchTab reads its total from.
					this.ComputeResearchTabDetail(powerPool[4], plv, lastCursor, lvLen);
				}
			}
			return;
		}
		// Kill rows accumulate only the first series, summing each astro group's samples for the
		// row's model id.
		for (int i = 0; i < this.astroStatGroupCursor; i++)
		{
			KillStat[] killPool = this.astroStatGroup[i].killPool;
			for (int j = 0; j < computeCount; j++)
			{
				UIKillEntry entry = this.killEntries[j];
				UIKillEntryData killEntryData = entry.entryData;
				if (killEntryData != null)
				{
					long[] detail = entry.entryData.detail;
					KillStat stat = killPool[killEntryData.modelId];
					if (stat != null)
					{
						count = stat.count;
						int cur = stat.cursor[plv];
						this.ComputeFirstHalfDetail(lastCursor, lvLen, cur, count, detail);
					}
				}
			}
		}
	}

	public void ComputePowerTab(PowerStat[] powerPool, long energyConsumption, long factoryIndex)
	{
		// Adds four entries for each factory: item 1 twice, from pools 0 and 1, and item 2 twice,
		// from pools 3 and 2. The first of each pair carries an extra fourth value.
		long power = this.ComputePower(powerPool[0]);
		this.productEntryList.Add(1, power, 0L, energyConsumption);
		power = this.ComputePower(powerPool[1]);
		this.productEntryList.Add(1, 0L, power);
		power = this.ComputePower(powerPool[3]);
		long energyStored = 0L;
		PowerSystem powerSystem = this.gameData.factories[factoryIndex].powerSystem;
		int netCursor = powerSystem.netCursor;
		PowerNetwork[] netPool = powerSystem.netPool;
		// Network slot 0 is skipped, as are null or zero-id networks; the stored energy of the
		// rest is summed.
		for (int i = 1; i < netCursor; i++)
		{
			PowerNetwork powerNetwork = netPool[i];
			if (powerNetwork != null && powerNetwork.id != 0)
			{
				energyStored += netPool[i].energyStored;
			}
		}
		this.productEntryList.Add(2, power, 0L, energyStored);
		power = this.ComputePower(powerPool[2]);
		this.productEntryList.Add(2, 0L, power);
	}

	public void ComputeResearchTab(PowerStat[] powerPool, int plv)
	{
		// Research gets a single entry with the level total from power pool slot 4.
		this.productEntryList.Add(3, powerPool[4].total[plv], 0L);
	}

	public void ComputePowerTabDetail(PowerStat[] powerPool, int plv, int lastCursor, int lvLen)
	{
		long[] detail = this.powerGenEntry.entryData.detail;
		PowerStat powerStat = powerPool[0];
		PowerStat powerStat2 = powerPool[1];
		// The generation entry's first half reads pool 0 and its second half pool 1; the other
		// entry uses pools 3 and 2. Both halves use the same level segment.
		this.ComputeFirstHalfDetail(lastCursor, lvLen, powerStat.cursor[plv], powerStat.energy, detail);
		this.ComputeSecondHalfDetail(lastCursor, lvLen, powerStat2.cursor[plv], powerStat2.energy, detail);
		detail = this.powerChaEntry.entryData.detail;
		powerStat = powerPool[3];
		powerStat2 = powerPool[2];
		this.ComputeFirstHalfDetail(lastCursor, lvLen, powerStat.cursor[plv], powerStat.energy, detail);
		this.ComputeSecondHalfDetail(lastCursor, lvLen, powerStat2.cursor[plv], powerStat2.energy, detail);
	}

	public void ComputeResearchTabDetail(PowerStat power, int plv, int lastCursor, int lvLen)
	{
		this.ComputeFirstHalfDetail(lastCursor, lvLen, power.cursor[plv], power.energy, this.researchEntry.entryData.detail);
	}

	public void EntryPrepareComputeDetail(UIProductEntry entry)
	{
		long[] detail = entry.entryData.detail;
		// Zeroed because the ComputeFirstHalfDetail/ComputeSecondHalfDetail methods add into the
		// array rather than overwrite it.
		Array.Clear(detail, 0, detail.Length);
	}

	public void EntryPrepareComputeDetail(UIKillEntry entry)
	{
		long[] detail = entry.entryData.detail;
		Array.Clear(detail, 0, detail.Length);
	}

	public long ComputePower(PowerStat powerStat)
	{
		long total = 0L;
		// Sums the 60 level-0 slots just before cursor[0], wrapping below 0 into the 600-slot
		// ring. For example, cursor 10 reads slots 550..599 and then 0..9.
		for (int i = 59; i >= 0; i--)
		{
			int index = powerStat.cursor[0] - 1 - i;
			if (index < 0)
			{
				index += 600;
			}
			total += (long)powerStat.energy[index];
		}
		return total;
	}

	public void ComputeFirstHalfDetail(int lastCursor, int lvlen, int cur, int[] detail, long[] targetDetail)
	{
		// Copies the lvlen-sample segment starting at cur into targetDetail[0..lvlen-1], wrapping
		// past lastCursor back to the segment start. For example, cur 1700 in 1200..1799 reads
		// 1700..1799 and then 1200..1699.
		for (int i = 0; i < lvlen; i++)
		{
			int i2 = cur + i;
			if (i2 > lastCursor)
			{
				i2 -= lvlen;
			}
			targetDetail[i] += (long)detail[i2];
		}
	}

	public void ComputeFirstHalfDetail(int lastCursor, int lvlen, int cur, long[] detail, long[] targetDetail)
	{
		// Same wrap-and-add as the int overload, for long sample arrays such as power energy.
		for (int i = 0; i < lvlen; i++)
		{
			int i2 = cur + i;
			if (i2 > lastCursor)
			{
				i2 -= lvlen;
			}
			targetDetail[i] += detail[i2];
		}
	}

	public void ComputeSecondHalfDetail(int lastCursor, int lvlen, int cur, int[] detail, long[] targetDetail)
	{
		// Same wrap as ComputeFirstHalfDetail but writes to targetDetail[lvlen..2*lvlen-1], so
		// target arrays need at least 2*lvlen slots.
		for (int i = 0; i < lvlen; i++)
		{
			int i2 = cur + i;
			if (i2 > lastCursor)
			{
				i2 -= lvlen;
			}
			targetDetail[i + lvlen] += (long)detail[i2];
		}
	}

	public void ComputeSecondHalfDetail(int lastCursor, int lvlen, int cur, long[] detail, long[] targetDetail)
	{
		// Long-sample version of the second-half copy, with the same offset into the upper half of
		// targetDetail.
		for (int i = 0; i < lvlen; i++)
		{
			int i2 = cur + i;
			if (i2 > lastCursor)
			{
				i2 -= lvlen;
			}
			targetDetail[i + lvlen] += detail[i2];
		}
	}

	public void OnItemChange()
	{
		// Forces the scroll check in the next update to see a change, so details are recomputed
		// for the current rows.
		this.lastBeginIndex = -1;
	}

	/// <summary>
	/// One astro's kill pool, indexed by model index, collected for the current kill list.
	/// </summary>
	public struct UIAstroStatGroup
	{
		public int astroId;

		public KillStat[] killPool;
	}

	/// <summary>
	/// References to one factory's product and power pools, plus the product id-to-slot map,
	/// collected per rebuild. A slot value of 0 in productIds means the item has no stats there.
	/// </summary>
	public struct UIFactoryStatGroup
	{
		public int factoryIndex;

		public ProductStat[] productPool;

		public PowerStat[] powerPool;

		public int[] productIds;

		public int productCursor;

		public long energyConsumption;
	}
}
