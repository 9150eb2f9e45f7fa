/*
 * Shows one fluid tank of the local planet's factory and lets the player pour a held fluid into it
 * or draw fluid from it by holding the pointer down. Pointer handlers only set three flags. Each
 * update reads those flags, moves fluid between the player's hand and the tank entry in the
 * storage pool, and then redraws the window. The redraw covers the action hint, the fluid colors,
 * the fill circles and the input and output switch buttons. The switch buttons are subscribed on
 * open and unsubscribed on close.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITankWindow : ManualBehaviour
{
	[SerializeField]
	public Text titleText;
	[SerializeField]
	public Text countLabel;
	[SerializeField]
	public Text countText;
	[SerializeField]
	public Image circle0;
	[SerializeField]
	public Image circle1;
	[SerializeField]
	public Image circle2;
	[SerializeField]
	public Image circle3;
	[SerializeField]
	public Image productIcon;
	[SerializeField]
	public UIIncArrow productIncArrow;
	[SerializeField]
	public UIButton productTipButton;
	[SerializeField]
	public Image actionImage0;
	[SerializeField]
	public Text actionText;
	[SerializeField]
	public Sprite extractSprite;
	[SerializeField]
	public Sprite injectSprite;
	[SerializeField]
	public RectTransform circle2RT;
	[SerializeField]
	public RectTransform circle3RT;
	[SerializeField]
	public UIButton outputButton;
	[SerializeField]
	public UIButton inputButton;
	[SerializeField]
	public Text outputSwitchText;
	[SerializeField]
	public Text inputSwitchText;
	[SerializeField]
	public Color oriColor;
	[SerializeField]
	public Color openMouseOverColor;
	[SerializeField]
	public Color openPressColor;
	[SerializeField]
	public Color openNormalColor;
	[SerializeField]
	public Color closeMouseOverColor;
	[SerializeField]
	public Color closePressColor;
	[SerializeField]
	public Color closeNormalColor;
	public PlanetFactory factory;
	public FactoryStorage storage;
	public Player player;
	private int _tankId;
	/// <summary>
	/// pointerPress is true while the pointer is held down. pointerPut records whether that press
	/// pours into the tank (true) or draws from it (false). pointerIn is true while the pointer is
	/// over the area.
	/// </summary>
	private bool pointerPress;
	private bool pointerPut;
	private bool pointerIn;
	/// <summary>
	/// These RGB values are combined with the per-element alpha fields below by
	/// exchangeAndColoring.
	/// </summary>
	public Color waterColor = new Color32(161, 203, 214, byte.MaxValue);
	public Color refinedOilColor = new Color32(214, 169, 132, byte.MaxValue);
	public Color oilColor = new Color32(89, 68, 111, byte.MaxValue);
	public Color sulfuricAcidColor = new Color32(217, 205, 119, byte.MaxValue);
	public Color hydrogenColor = new Color32(177, 209, 209, byte.MaxValue);
	public Color heavyHydrogenColor = new Color32(217, 217, 217, byte.MaxValue);
	public float countLabelAlpha = 0.66f;
	public float countTextAlpha = 0.66f;
	public float circle0Alpha = 0.3f;
	public float circle1Alpha = 0.855f;
	public float circle2Alpha = 0.125f;
	public float circle3Alpha = 0.035f;
	public float action0Alpha = 0.15f;
	/// <summary>
	/// The setter only refreshes the title when the id really changes.
	/// </summary>
	public int tankId
	{
		get
		{
			return _tankId;
		}
		set
		{
			if (_tankId != value)
			{
				_tankId = value;
				OnTankIdChange();
			}
		}
	}
	protected override void _OnCreate()
	{
}
	protected override void _OnDestroy()
	{
}
	protected override bool _OnInit()
	{
return true;
}
	protected override void _OnFree()
	{
}
	protected override void _OnOpen()
	{
if ((object)GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
{
factory = GameMain.localPlanet.factory;
storage = factory.factoryStorage;
player = GameMain.mainPlayer;
outputButton.onClick += OnOutputSwitchClick;
inputButton.onClick += OnInputSwitchClick;
OnTankIdChange();
// Sets the starting horizontal offsets of the two moving circles: circle2 a quarter of its width
// to the right, circle3 an eighth of its width to the left.
circle2RT.anchoredPosition = new Vector2(circle2RT.rect.width / 4f, 0f);
circle3RT.anchoredPosition = new Vector2((0f - circle3RT.rect.width) / 8f, 0f);
}
else
{
_Close();
return;
}
base.transform.SetAsLastSibling();
}
	protected override void _OnClose()
	{
if (tankId != 0 && factory != null)
{
PlayerAction_Inspect actionInspect = player.controller.actionInspect;
if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && factory.entityPool[actionInspect.inspectId].tankId == tankId)
{
actionInspect.InspectNothing();
}
}
tankId = 0;
factory = null;
storage = null;
player = null;
outputButton.onClick -= OnOutputSwitchClick;
inputButton.onClick -= OnInputSwitchClick;
// Pointer flags are reset so that a press left over from before closing is not applied when the
// window opens again.
pointerPress = false;
pointerPut = false;
pointerIn = false;
}
	protected override void _OnUpdate()
	{
if (tankId == 0 || factory == null)
{
_Close();
return;
}
TankComponent tankComponent = storage.tankPool[tankId];
// An id mismatch means the pool slot no longer holds this tank.
if (tankComponent.id != tankId)
{
_Close();
return;
}
// While the pointer is held, at most 2 units move in each update.
if (pointerPress)
{
if (pointerPut)
{
// Pouring needs fluid in hand, and the tank must be empty or hold that same fluid.
if (player.inhandItemId > 0 && ItemProto.isFluid(player.inhandItemId) && player.inhandItemCount > 0 && (player.inhandItemId == tankComponent.fluidId || tankComponent.fluidId == 0 || tankComponent.fluidCount == 0))
{
// Pours 2 units, or 1 if only one is held, capped by free space. For example, with capacity 1000
// and 999 units stored, only 1 unit is poured.
int num = ((player.inhandItemCount > 1) ? 2 : 1);
int num2 = tankComponent.fluidCapacity - tankComponent.fluidCount;
if (num2 < num)
{
num = num2;
}
if (num > 0)
{
int item;
// UseHandItems reports in item the increment points removed along with the units, and these points
// are added to the tank.
player.UseHandItems(num, out item);
// The tank takes the hand's fluid id only while it is empty.
if (storage.tankPool[tankId].fluidId == 0 || storage.tankPool[tankId].fluidCount == 0)
{
storage.tankPool[tankId].fluidId = player.inhandItemId;
}
storage.tankPool[tankId].fluidCount += num;
storage.tankPool[tankId].fluidInc += item;
if (player.inhandItemCount <= 0)
{
// When the hand runs out, it is cleared completely.
player.SetHandItems(0, 0, 0);
}
}
}
}
else if (player.inhandItemId == 0 || player.inhandItemId == tankComponent.fluidId)
{
// Drawing needs an empty hand or one holding the tank's fluid, plus fluid in the tank.
if (tankComponent.fluidId > 0 && tankComponent.fluidCount > 0)
{
int num3 = ((tankComponent.fluidCount > 1) ? 2 : 1);
// Increment points leave in proportion to the units drawn, rounded. With 10 points over 4 units,
// drawing 2 units gives 10 / 4 * 2 + 0.5 = 5.5, which truncates to 5.
int val = (int)((double)storage.tankPool[tankId].fluidInc / storage.tankPool[tankId].fluidCount * num3 + 0.5);
player.SetHandItemId_Unsafe(tankComponent.fluidId);
player.AddHandItemCount_Unsafe(num3);
player.SetHandItemInc_Unsafe(player.inhandItemInc + val);
storage.tankPool[tankId].fluidCount -= num3;
storage.tankPool[tankId].fluidInc -= val;
if (storage.tankPool[tankId].fluidCount == 0)
{
// An emptied tank forgets its fluid id, so any fluid can be poured in next.
storage.tankPool[tankId].fluidId = 0;
}
}
}
}
// Reads the entry again after the transfer above, so the display uses this update's values.
tankComponent = storage.tankPool[tankId];
if (pointerIn || pointerPress)
{
// The pour hint shows while hovering with a compatible fluid and no shift or control key held, or
// during a press in pour mode.
if (player.inhandItemId > 0 && ItemProto.isFluid(player.inhandItemId) && player.inhandItemCount > 0 && (player.inhandItemId == tankComponent.fluidId || tankComponent.fluidId == 0 || tankComponent.fluidCount == 0) && ((!pointerPress && !VFInput.shift && !VFInput.control) || (pointerPress && pointerPut)))
{
actionImage0.gameObject.SetActive(value: true);
actionImage0.sprite = injectSprite;
actionText.text = "注入流体".Translate();
}
else if ((player.inhandItemId == 0 || player.inhandItemId == tankComponent.fluidId) && tankComponent.fluidId > 0 && tankComponent.fluidCount > 0 && (!pointerPress || (pointerPress && !pointerPut)))
{
// The draw hint shows when the tank has fluid the hand can take, unless a press in pour mode is
// active.
actionImage0.gameObject.SetActive(value: true);
actionImage0.sprite = extractSprite;
actionText.text = "抽取流体".Translate();
}
else
{
actionImage0.gameObject.SetActive(value: false);
actionText.text = "";
}
}
else
{
actionImage0.gameObject.SetActive(value: false);
}
// Each listed fluid item id has its own color field. Any other fluid is drawn red at half alpha.
if (tankComponent.fluidId > 0)
{
ItemProto itemProto = LDB.items.Select(tankComponent.fluidId);
if (itemProto.ID == 1000)
{
exchangeAndColoring(waterColor);
}
else if (itemProto.ID == 1114)
{
exchangeAndColoring(refinedOilColor);
}
else if (itemProto.ID == 1007)
{
exchangeAndColoring(oilColor);
}
else if (itemProto.ID == 1116)
{
exchangeAndColoring(sulfuricAcidColor);
}
else if (itemProto.ID == 1120)
{
exchangeAndColoring(hydrogenColor);
}
else if (itemProto.ID == 1121)
{
exchangeAndColoring(heavyHydrogenColor);
}
else
{
Color color = Color.red;
color.a *= 0.5f;
countLabel.color = color;
countText.color = color;
circle0.color = color;
circle1.color = color;
circle2.color = color;
circle3.color = color;
}
productIcon.enabled = true;
productIcon.sprite = itemProto.iconSprite;
// Average points per unit, in integer division; a tank holding no units shows no points.
productIncArrow.incLevel = ((tankComponent.fluidCount > 0) ? (tankComponent.fluidInc / tankComponent.fluidCount) : 0);
}
else
{
// An empty tank uses the base color. While hovered, only the action hint takes the color of the
// fluid in hand.
exchangeAndColoring(oriColor);
productIcon.enabled = false;
productIncArrow.incLevel = 0;
if (pointerIn)
{
if (player.inhandItemId == 1000)
{
exchangeAndColoringAction(waterColor);
}
else if (player.inhandItemId == 1114)
{
exchangeAndColoringAction(refinedOilColor);
}
else if (player.inhandItemId == 1007)
{
exchangeAndColoringAction(oilColor);
}
else if (player.inhandItemId == 1116)
{
exchangeAndColoringAction(sulfuricAcidColor);
}
else if (player.inhandItemId == 1120)
{
exchangeAndColoringAction(hydrogenColor);
}
else if (player.inhandItemId == 1121)
{
exchangeAndColoringAction(heavyHydrogenColor);
}
else
{
exchangeAndColoringAction(oriColor);
}
}
}
productTipButton.tips.itemId = tankComponent.fluidId;
productTipButton.tips.itemInc = tankComponent.fluidInc;
productTipButton.tips.itemCount = tankComponent.fluidCount;
productTipButton.tips.type = UIButton.ItemTipType.Item;
countText.text = tankComponent.fluidCount.ToString();
// Fill fraction of the tank, from 0 to 1, which also drives circle1's fill.
float fluidPercent = (float)((double)tankComponent.fluidCount / tankComponent.fluidCapacity);
circle1.fillAmount = fluidPercent;
Vector2 anchoredPosition = circle2RT.anchoredPosition;
Vector2 anchoredPosition2 = circle3RT.anchoredPosition;
float height = circle2RT.rect.height;
// Vertical offset of the moving circles. With a height of 200 and a 25% fill, the offset is 0.25 *
// 200 - 200 = -150.
float num4 = fluidPercent * height - height;
// In each update circle2 moves 0.65 left and circle3 moves 0.45 right.
float num5 = anchoredPosition.x - 0.65f;
float num6 = anchoredPosition2.x + 0.45f;
if (tankComponent.fluidCount <= tankComponent.fluidCapacity * 0.5f)
{
// Up to half full, the circles shrink vertically to fill + 0.5 and are raised to compensate. At
// 25% the scale is 0.75 and the offset becomes -150 + 0.25 * 200 * 0.5 = -125.
float num7 = fluidPercent + 0.5f;
circle2RT.localScale = new Vector3(1f, num7, 1f);
circle3RT.localScale = new Vector3(1f, num7, 1f);
if (tankComponent.fluidCount > 0)
{
num4 += (1f - num7) * circle2RT.rect.height * 0.5f;
}
}
else
{
circle2RT.localScale = Vector3.one;
circle3RT.localScale = Vector3.one;
}
if (tankComponent.fluidCount >= tankComponent.fluidCapacity || tankComponent.fluidCount <= 0)
{
// A full or empty tank stops the horizontal motion and centres both circles; a full tank doubles
// their scale.
num5 = 0f;
num6 = 0f;
if (tankComponent.fluidCount > 0)
{
circle2RT.localScale = new Vector3(2f, 2f, 2f);
circle3RT.localScale = new Vector3(2f, 2f, 2f);
}
else
{
circle2RT.localScale = Vector3.one;
circle3RT.localScale = Vector3.one;
}
}
else
{
// Each circle jumps back to its starting side once it drifts a quarter of its width past centre,
// so the motion repeats.
if (num5 <= (0f - circle2RT.rect.width) / 4f)
{
num5 = circle2RT.rect.width / 4f;
}
if (num6 >= circle3RT.rect.width / 4f)
{
num6 = (0f - circle3RT.rect.width) / 4f;
}
}
circle2RT.anchoredPosition = new Vector2(num5, num4);
circle3RT.anchoredPosition = new Vector2(num6, num4);
// Each switch button gets its label and all three transition colors from the tank's current switch
// state.
if (tankComponent.inputSwitch)
{
inputSwitchText.text = "储液罐开".Translate();
inputButton.transitions[0].mouseoverColor = openMouseOverColor;
inputButton.transitions[0].pressedColor = openPressColor;
inputButton.transitions[0].normalColor = openNormalColor;
}
else
{
inputSwitchText.text = "储液罐关".Translate();
inputButton.transitions[0].mouseoverColor = closeMouseOverColor;
inputButton.transitions[0].pressedColor = closePressColor;
inputButton.transitions[0].normalColor = closeNormalColor;
}
if (tankComponent.outputSwitch)
{
outputSwitchText.text = "储液罐开".Translate();
outputButton.transitions[0].mouseoverColor = openMouseOverColor;
outputButton.transitions[0].pressedColor = openPressColor;
outputButton.transitions[0].normalColor = openNormalColor;
}
else
{
outputSwitchText.text = "储液罐关".Translate();
outputButton.transitions[0].mouseoverColor = closeMouseOverColor;
outputButton.transitions[0].pressedColor = closePressColor;
outputButton.transitions[0].normalColor = closeNormalColor;
}
inputButton.updating = true;
outputButton.updating = true;
}
	/// <summary>
	/// Applies one color to all tinted elements, each keeping its own alpha field.
	/// </summary>
	public void exchangeAndColoring(Color rgb)
	{
countLabel.color = new Color(rgb.r, rgb.g, rgb.b, countLabelAlpha);
countText.color = new Color(rgb.r, rgb.g, rgb.b, countTextAlpha);
circle0.color = new Color(rgb.r, rgb.g, rgb.b, circle0Alpha);
circle1.color = new Color(rgb.r, rgb.g, rgb.b, circle1Alpha);
circle2.color = new Color(rgb.r, rgb.g, rgb.b, circle2Alpha);
circle3.color = new Color(rgb.r, rgb.g, rgb.b, circle3Alpha);
actionImage0.color = new Color(rgb.r, rgb.g, rgb.b, action0Alpha);
actionText.color = new Color(rgb.r, rgb.g, rgb.b, countTextAlpha);
}
	public void exchangeAndColoringAction(Color rgb)
	{
actionImage0.color = new Color(rgb.r, rgb.g, rgb.b, action0Alpha);
actionText.color = new Color(rgb.r, rgb.g, rgb.b, countTextAlpha);
}
	public void OnOutputSwitchClick(int data)
	{
// Toggles the tank's output switch; the next update redraws the button.
if (storage.tankPool[tankId].outputSwitch)
{
storage.tankPool[tankId].SetOutputSwitchClose();
}
else
{
storage.tankPool[tankId].SetOutputSwitchOpen();
}
}
	public void OnInputSwitchClick(int data)
	{
if (storage.tankPool[tankId].inputSwitch)
{
storage.tankPool[tankId].SetInputSwitchClose();
}
else
{
storage.tankPool[tankId].SetInputSwitchOpen();
}
}
	public void OnTankIdChange()
	{
// Only updates while the window is active. It closes the window for id 0, a missing factory or a
// pool slot whose id no longer matches; otherwise it sets the title from the entity's prototype
// name.
if (active)
{
if (tankId == 0 || factory == null)
{
_Close();
return;
}
TankComponent tankComponent = storage.tankPool[tankId];
if (tankComponent.id != tankId)
{
_Close();
}
else
{
ItemProto itemProto = LDB.items.Select(factory.entityPool[tankComponent.entityId].protoId);
titleText.text = itemProto.name;
}
}
}
	public void OnTakeBackPointerEnter()
	{
pointerIn = true;
}
	public void OnTakeBackPointerExit()
	{
pointerIn = false;
}
	public void OnTakeBackPointerDown()
	{
pointerPress = true;
// Pour or draw mode is fixed when the press starts: a non-empty hand with no shift or control key
// pours, and anything else draws.
if (player.inhandItemId > 0 && player.inhandItemCount > 0 && !VFInput.shift && !VFInput.control)
{
pointerPut = true;
}
else
{
pointerPut = false;
}
}
	public void OnTakeBackPointerUp()
	{
pointerPress = false;
pointerPut = false;
}
	private void OnApplicationFocus(bool focus)
	{
// Losing application focus clears all pointer flags, so a pointer release that never arrives
// cannot keep fluid moving.
if (!focus)
{
pointerPress = false;
pointerPut = false;
pointerIn = false;
}
}
}
