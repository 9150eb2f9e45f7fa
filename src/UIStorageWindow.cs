/*
 * Shows one storage container of the local planet's factory: a title, an item grid, a slider for
 * the usable slot count and buttons for per-slot filters. Opening caches the factory, its storage,
 * the player and the game history, then loads the container picked by storageId. Each update
 * checks that the container still exists in the storage pool, refreshes the grid and resizes the
 * window. The eventLock flag is set while code writes to the slider, so the slider's change
 * handler writes back only values the user moved.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStorageWindow : ManualBehaviour
{
	[SerializeField]
	public RectTransform windowTrans;
	[SerializeField]
	public Text titleText;
	[SerializeField]
	public UIStorageGrid storageUI;
	[SerializeField]
	public Slider bansSlider;
	[SerializeField]
	public Text bansValueText;
	[SerializeField]
	public UIButton bansButton;
	[SerializeField]
	public UIButton filterButton0;
	[SerializeField]
	public UIButton filterButton1;
	[SerializeField]
	public UIButton filterButton2;
	[SerializeField]
	public UIButton filterButton3;
	[SerializeField]
	public RectTransform filterSettingsGroup;
	public PlanetFactory factory;
	public FactoryStorage factoryStorage;
	public Player player;
	public GameHistoryData history;
	private int _storageId;
	private bool eventLock;
	/// <summary>
	/// The setter reloads the window only when the id really changes, so assigning the current id
	/// again does not rebuild the grid.
	/// </summary>
	public int storageId
	{
		get
		{
			return _storageId;
		}
		set
		{
			if (_storageId != value)
			{
				_storageId = value;
				OnStorageIdChange();
			}
		}
	}
	protected override void _OnCreate()
	{
storageUI._Create();
}
	protected override void _OnDestroy()
	{
storageUI._Destroy();
}
	protected override bool _OnInit()
	{
return true;
}
	protected override void _OnFree()
	{
}
	protected override void _OnRegEvent()
	{
bansSlider.onValueChanged.AddListener(OnBansSliderValueChange);
filterButton0.onClick += OnFilterButton0Click;
filterButton1.onClick += OnFilterButton1Click;
filterButton2.onClick += OnFilterButton2Click;
filterButton3.onClick += OnFilterButton3Click;
}
	protected override void _OnUnregEvent()
	{
// RemoveAllListeners clears every listener on the slider, not only the one added in _OnRegEvent.
bansSlider.onValueChanged.RemoveAllListeners();
filterButton0.onClick -= OnFilterButton0Click;
filterButton1.onClick -= OnFilterButton1Click;
filterButton2.onClick -= OnFilterButton2Click;
filterButton3.onClick -= OnFilterButton3Click;
}
	protected override void _OnOpen()
	{
if ((object)GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
{
factory = GameMain.localPlanet.factory;
factoryStorage = factory.factoryStorage;
player = GameMain.mainPlayer;
history = GameMain.history;
// Runs after the fields above are cached because it reads factoryStorage. With no local factory
// the fields stay null and the next update closes the window.
OnStorageIdChange();
eventLock = true;
}
base.transform.SetAsLastSibling();
}
	protected override void _OnClose()
	{
eventLock = true;
// If the player is inspecting the entity that owns this container, the inspection is dropped
// together with the window.
if (storageId != 0 && factory != null)
{
PlayerAction_Inspect actionInspect = player.controller.actionInspect;
if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && factory.entityPool[actionInspect.inspectId].storageId == storageId)
{
actionInspect.InspectNothing();
}
}
filterSettingsGroup.gameObject.SetActive(value: false);
// Goes through the setter, so OnStorageIdChange runs with id 0.
storageId = 0;
factory = null;
factoryStorage = null;
player = null;
history = null;
storageUI._Free();
}
	protected override void _OnUpdate()
	{
if (storageId == 0 || factory == null)
{
_Close();
return;
}
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
// A null entry or an id mismatch means the pool slot no longer holds this container, so the window
// closes.
if (storageComponent == null || storageComponent.id != storageId)
{
_Close();
return;
}
storageUI._Update();
// Height follows the grid's row count, for example 6 rows give 6 * 50 + 130 = 430.
windowTrans.sizeDelta = new Vector2(windowTrans.sizeDelta.x, storageUI.rowCount * 50 + 130);
eventLock = true;
bansSlider.maxValue = storageComponent.size;
// The slider shows usable slots, which is size minus bans. A size of 30 with 5 bans shows 25.
bansSlider.value = storageComponent.size - storageComponent.bans;
bansValueText.text = bansSlider.value.ToString();
// The tooltip key depends on whether tech 1608 is unlocked.
bansButton.tips.tipText = (history.TechUnlocked(1608) ? "自动化容量限制提示1".Translate() : "自动化容量限制提示".Translate());
eventLock = false;
}
	private void OnStorageIdChange()
	{
if (active)
{
if (storageId == 0 || factory == null)
{
_Close();
return;
}
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
if (storageComponent == null || storageComponent.id != storageId)
{
_Close();
return;
}
eventLock = true;
// The title is the item name of the entity's prototype, not of the stored items.
ItemProto itemProto = LDB.items.Select(factory.entityPool[storageComponent.entityId].protoId);
titleText.text = itemProto.name;
// The grid is freed before it is bound to the new component, then opened and told to reload its
// data.
storageUI._Free();
storageUI._Init(storageComponent);
storageUI._Open();
storageUI.OnStorageDataChanged();
bansSlider.maxValue = storageComponent.size;
bansSlider.value = storageComponent.size - storageComponent.bans;
bansValueText.text = bansSlider.value.ToString();
eventLock = false;
}
}
	public void OnSortClick()
	{
if (storageId != 0 && factory != null)
{
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
// Sorting is allowed only for default containers, or for filtered ones when the grid reports
// sortableFilter.
if (storageComponent != null && storageComponent.id == storageId && (storageComponent.type == EStorageType.Default || storageUI.sortableFilter))
{
storageComponent.Sort(true);
}
}
}
	public void OnBansSliderValueChange(float value)
	{
if (eventLock)
{
return;
}
if (storageId == 0 || factory == null)
{
return;
}
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
if (storageComponent == null || storageComponent.id != storageId)
{
return;
}
// The slot limit can change only in default containers, or in filtered ones whose grid reports
// editableFilter.
if ((storageComponent.type == EStorageType.Default || (storageComponent.type == EStorageType.Filtered && storageUI.editableFilter)) && storageComponent.id > 0)
{
int bans = storageComponent.bans;
// Reverses the display mapping: with a maximum of 30 and the slider moved to 20, bans become 10.
int num = Mathf.RoundToInt(bansSlider.maxValue - bansSlider.value);
if (bans != num)
{
storageComponent.SetBans(num);
}
}
}
	private void OnFilterButton0Click(int obj)
	{
// Shows or hides the filter settings panel.
filterSettingsGroup.gameObject.SetActive(!filterSettingsGroup.gameObject.activeSelf);
}
	private void OnFilterItemPickerReturn(ItemProto itemProto)
	{
if (itemProto == null || storageId == 0 || factory == null)
{
return;
}
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
if (storageComponent == null || storageComponent.id != storageId)
{
return;
}
storageComponent.type = EStorageType.Filtered;
for (int i = 0; i < storageComponent.grids.Length; i++)
{
int itemId = storageComponent.grids[i].itemId;
// Empty slots and slots already holding the picked item get it as their filter. Slots holding
// other items keep their current filter.
if (storageComponent.grids[i].count <= 0 || itemId <= 0 || itemId == itemProto.ID)
{
storageComponent.SetFilter(i, itemProto.ID);
}
}
storageUI.OnStorageContentChanged();
}
	private void OnFilterButton1Click(int obj)
	{
// The picker opens at a fixed offset from the window, and its result arrives in
// OnFilterItemPickerReturn.
UIItemPicker.Popup(windowTrans.anchoredPosition + new Vector2(-350f, 20f), OnFilterItemPickerReturn);
filterSettingsGroup.gameObject.SetActive(value: false);
}
	private void OnFilterButton2Click(int obj)
	{
if (storageId == 0 || factory == null)
{
return;
}
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
if (storageComponent != null && storageComponent.id == storageId)
{
storageComponent.type = EStorageType.Filtered;
for (int i = 0; i < storageComponent.grids.Length; i++)
{
int itemId = storageComponent.grids[i].itemId;
// Each slot that holds an item is filtered to that item. Empty slots keep their current filter.
if (itemId != 0)
{
storageComponent.SetFilter(i, itemId);
}
}
storageUI.OnStorageContentChanged();
filterSettingsGroup.gameObject.SetActive(value: false);
}
}
	private void OnFilterButton3Click(int obj)
	{
if (storageId == 0 || factory == null)
{
return;
}
StorageComponent storageComponent = factoryStorage.storagePool[storageId];
if (storageComponent != null && storageComponent.id == storageId)
{
// Clears every slot's filter before the container returns to the default type.
for (int i = 0; i < storageComponent.grids.Length; i++)
{
storageComponent.SetFilter(i, 0);
}
storageComponent.type = EStorageType.Default;
storageUI.OnStorageContentChanged();
filterSettingsGroup.gameObject.SetActive(value: false);
}
}
}
