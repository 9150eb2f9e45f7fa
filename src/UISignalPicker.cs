/*
 * Shows a 14-by-10 grid of signal icons in a popup and reports the chosen signal ID through a
 * one-shot callback. Popup stores the callback and opens the shared instance from UIRoot. Each tab
 * click calls RefreshIcons, which fills two parallel 160-cell arrays: signalArray holds the signal
 * ID for each cell and indexArray holds its icon index. Every frame, indexArray is uploaded to a
 * compute buffer that the icon material's shader reads, and the cursor is mapped to a cell. A
 * click on a filled cell stores its ID and closes the picker, and _OnClose passes that ID (or 0 if
 * nothing was picked) to the callback.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISignalPicker : ManualBehaviour
{
	private const int colCount = 14;

	private const int rowCount = 10;

	private const int kGridSize = 46;

	private const int kPadding = 3;

	[SerializeField]
	public RectTransform pickerTrans;

	[SerializeField]
	public UIButton typeButton1;

	[SerializeField]
	public UIButton typeButton2;

	[SerializeField]
	public UIButton typeButton3;

	[SerializeField]
	public UIButton typeButton4;

	[SerializeField]
	public UIButton typeButton5;

	[SerializeField]
	public UIButton typeButton6;

	[SerializeField]
	public UIButton typeButton7;

	[SerializeField]
	public Image selImage;

	[SerializeField]
	public RawImage iconImage;

	private EventTrigger eventTrigger;

	private Material iconMat;

	/// <summary>
	/// Icon index for each grid cell, indexed row * 14 + column. It is copied to indexBuffer every
	/// frame.
	/// </summary>
	private uint[] indexArray;

	/// <summary>
	/// Signal ID for each cell, in the same layout as indexArray. A value of 0 marks an empty cell,
	/// and empty cells cannot be hovered or picked.
	/// </summary>
	private int[] signalArray;

	private ComputeBuffer indexBuffer;

	/// <summary>
	/// Selected tab, from 1 to 7, matching the data values given to the type buttons in _OnCreate.
	/// </summary>
	private int currentType = 1;

	private int selectedSignal;

	/// <summary>
	/// Cell under the cursor, or -1 when the cursor is on no filled cell.
	/// </summary>
	private int hoveredIndex;

	[SerializeField]
	public bool showItemTips = true;

	[SerializeField]
	public float showItemTipsDelay = 0.4f;

	[SerializeField]
	public int itemTipAnchor = 7;

	public Action<int> onReturn;

	private UIItemTip screenItemTip;

	private float mouseInTime;

	private bool mouseInBox;

	/// <summary>
	/// Calls _onReturn(0) right away when there is no UI root, or when the picker is not
	/// initialised or is already open. Otherwise it opens the picker at pos, and the callback runs
	/// later, once, from _OnClose.
	/// </summary>
	public static void Popup(Vector2 pos, Action<int> _onReturn)
	{
		if (UIRoot.instance == null)
		{
			if (_onReturn != null)
			{
				_onReturn(0);
			}
			return;
		}
		UISignalPicker uISignalPicker = UIRoot.instance.uiGame.signalPicker;
		if (!uISignalPicker.inited || uISignalPicker.active)
		{
			if (_onReturn != null)
			{
				_onReturn(0);
			}
		}
		else
		{
			uISignalPicker.onReturn = _onReturn;
			uISignalPicker._Open();
			uISignalPicker.pickerTrans.anchoredPosition = pos;
		}
	}

	public static void Close()
	{
		if (!(UIRoot.instance == null))
		{
			UISignalPicker uISignalPicker = UIRoot.instance.uiGame.signalPicker;
			if (uISignalPicker.active)
			{
				uISignalPicker._Close();
			}
		}
	}

	public static bool isOpened
	{
		get
		{
			if (UIRoot.instance == null)
			{
				return false;
			}
			return UIRoot.instance.uiGame.signalPicker.active;
		}
	}

	protected override void _OnCreate()
	{
		// Object.Instantiate copies the material, so the buffer and vectors set below change only
		// this picker's material.
		iconMat = UnityEngine.Object.Instantiate(iconImage.material);
		iconImage.material = iconMat;
		indexArray = new uint[160];
		// One uint per cell, so the stride is 4 bytes and the element count matches the 160-cell
		// arrays.
		indexBuffer = new ComputeBuffer(indexArray.Length, 4);
		signalArray = new int[160];
		typeButton1.data = 1;
		typeButton2.data = 2;
		typeButton3.data = 3;
		typeButton4.data = 4;
		typeButton5.data = 5;
		typeButton6.data = 6;
		typeButton7.data = 7;
		// The grid is a single RawImage, so one trigger on it catches pointer down, enter and exit
		// for the whole grid.
		eventTrigger = iconImage.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = null;
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener(OnBoxMouseDown);
		eventTrigger.triggers.Add(entry);
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerEnter;
		entry.callback.AddListener(OnBoxMouseEnter);
		eventTrigger.triggers.Add(entry);
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerExit;
		entry.callback.AddListener(OnBoxMouseExit);
		eventTrigger.triggers.Add(entry);
		SetMaterialProps();
	}

	protected override void _OnDestroy()
	{
		if (screenItemTip != null)
		{
			UnityEngine.Object.Destroy(screenItemTip.gameObject);
			screenItemTip = null;
		}
		UnityEngine.Object.Destroy(iconMat);
		iconMat = null;
		// The compute buffer is native GPU memory, so it has to be released here.
		indexBuffer.Release();
		indexBuffer = null;
	}

	protected override bool _OnInit()
	{
		Array.Clear(indexArray, 0, indexArray.Length);
		Array.Clear(signalArray, 0, signalArray.Length);
		iconImage.texture = GameMain.iconSet.texture;
		return true;
	}

	protected override void _OnFree()
	{
		Array.Clear(indexArray, 0, indexArray.Length);
		Array.Clear(signalArray, 0, signalArray.Length);
	}

	protected override void _OnRegEvent()
	{
		typeButton1.onClick += OnTypeButtonClick;
		typeButton2.onClick += OnTypeButtonClick;
		typeButton3.onClick += OnTypeButtonClick;
		typeButton4.onClick += OnTypeButtonClick;
		typeButton5.onClick += OnTypeButtonClick;
		typeButton6.onClick += OnTypeButtonClick;
		typeButton7.onClick += OnTypeButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		typeButton1.onClick -= OnTypeButtonClick;
		typeButton2.onClick -= OnTypeButtonClick;
		typeButton3.onClick -= OnTypeButtonClick;
		typeButton4.onClick -= OnTypeButtonClick;
		typeButton5.onClick -= OnTypeButtonClick;
		typeButton6.onClick -= OnTypeButtonClick;
		typeButton7.onClick -= OnTypeButtonClick;
	}

	protected override void _OnOpen()
	{
		Array.Clear(indexArray, 0, indexArray.Length);
		Array.Clear(signalArray, 0, signalArray.Length);
		if (currentType == 0)
		{
			currentType = 1;
		}
		// The assignment above is overwritten, so every open starts on tab 2.
		currentType = 2;
		iconImage.texture = GameMain.iconSet.texture;
		// Rebuilds the grid for that tab and sets the button states before the buffer is uploaded
		// and the material is bound.
		OnTypeButtonClick(currentType);
		SetBufferData();
		SetMaterialProps();
		mouseInBox = false;
		hoveredIndex = -1;
		selectedSignal = 0;
	}

	protected override void _OnClose()
	{
		// onReturn is cleared right after it is invoked, so the callback fires at most once per
		// Popup.
		if (onReturn != null)
		{
			onReturn(selectedSignal);
			onReturn = null;
		}
		if (screenItemTip != null)
		{
			screenItemTip.gameObject.SetActive(false);
		}
		Array.Clear(indexArray, 0, indexArray.Length);
		Array.Clear(signalArray, 0, signalArray.Length);
		mouseInBox = false;
		hoveredIndex = -1;
		selectedSignal = 0;
		onReturn = null;
	}

	protected override void _OnUpdate()
	{
		TestMouseIndex();
		// The upload runs every frame, so any change to indexArray shows on the next frame.
		SetBufferData();
		// Item tooltips are shown only on tabs 2 and 3, the two tabs that list items.
		if (showItemTips && (currentType == 2 || currentType == 3))
		{
			int num = -1;
			int num2 = -1;
			int num3 = 0;
			if (hoveredIndex >= 0)
			{
				num3 = signalArray[hoveredIndex];
				// Turns the cell index into a column and a row. For example, cell 30 gives column
				// 2 and row 2, so the tip is placed at (2*46+15, -2*46-50) = (107, -142).
				num = hoveredIndex % 14;
				num2 = hoveredIndex / 14;
			}
			// Tip time builds up only while the hovered cell holds an ID that LDB.items can
			// resolve. Any other state resets the timer and hides the tip.
			if (((num3 == 0) ? null : LDB.items.Select(num3)) != null)
			{
				mouseInTime += Time.deltaTime;
				if (mouseInTime > showItemTipsDelay)
				{
					// The tip object is created once and then reused. Later frames only reactivate
					// it, or retarget it when the hovered item changes.
					if (screenItemTip == null)
					{
						screenItemTip = UIItemTip.Create(num3, itemTipAnchor, new Vector2(num * 46 + 15, -num2 * 46 - 50), iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
					}
					if (!screenItemTip.gameObject.activeSelf)
					{
						screenItemTip.gameObject.SetActive(value: true);
						screenItemTip.SetTip(num3, itemTipAnchor, new Vector2(num * 46 + 15, -num2 * 46 - 50), iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
					}
					else if (screenItemTip.showingItemId != num3)
					{
						screenItemTip.SetTip(num3, itemTipAnchor, new Vector2(num * 46 + 15, -num2 * 46 - 50), iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
					}
				}
			}
			else
			{
				if (mouseInTime > 0f)
				{
					mouseInTime = 0f;
				}
				if (screenItemTip != null)
				{
					screenItemTip.showingItemId = 0;
					screenItemTip.gameObject.SetActive(value: false);
				}
			}
		}
		// Pressing any mouse button outside pickerTrans closes the picker, which returns 0 unless
		// a cell was already picked.
		if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
		{
			Camera worldCamera = UIRoot.instance.overlayCanvas.worldCamera;
			if (!RectTransformUtility.RectangleContainsScreenPoint(pickerTrans, Input.mousePosition, worldCamera))
			{
				_Close();
			}
		}
	}

	/// <summary>
	/// Binds indexBuffer to the shader and sets the grid size (14 columns, 10 rows) together with
	/// the layout values the shader uses.
	/// </summary>
	private void SetMaterialProps()
	{
		iconMat.SetBuffer("_IndexBuffer", indexBuffer);
		float num = 0.06521739f;
		float y = 1.15f;
		Vector4 vector = new Vector4(14f, 10f, 0.04f, 0.04f);
		Vector4 vector2 = new Vector4(num, num, y, y);
		iconMat.SetVector("_Grid", vector);
		iconMat.SetVector("_Rect", vector2);
	}

	private void SetBufferData()
	{
		indexBuffer.SetData(indexArray);
	}

	/// <summary>
	/// Clears both arrays and fills them for currentType. Tabs 1 to 3 place each entry by its
	/// GridIndex. Tabs 4 to 6 pack the matching entries from cell 0 upward and stop at 160.
	/// </summary>
	private void RefreshIcons()
	{
		Array.Clear(indexArray, 0, indexArray.Length);
		Array.Clear(signalArray, 0, signalArray.Length);
		_ = GameMain.history;
		IconSet iconSet = GameMain.iconSet;
		if (currentType == 1)
		{
			SignalProto[] dataArray = LDB.signals.dataArray;
			for (int i = 0; i < dataArray.Length; i++)
			{
				if (dataArray[i].GridIndex >= 1101)
				{
					// The thousands digit of GridIndex picks the page. Tab 1 takes page 3, tab 2
					// page 1 and tab 3 page 2.
					int num = dataArray[i].GridIndex / 1000;
					if (num != 3)
					{
						continue;
					}
					// The hundreds digit is the 1-based row and the last two digits are the
					// 1-based column. For example, GridIndex 3205 gives row 1 and column 4, so it
					// lands in cell 1*14+4 = 18. Values outside the 10x14 grid are skipped.
					int num2 = (dataArray[i].GridIndex - num * 1000) / 100 - 1;
					int num3 = dataArray[i].GridIndex % 100 - 1;
					if (num2 >= 0 && num3 >= 0 && num2 < 10 && num3 < 14)
					{
						int num4 = num2 * 14 + num3;
						if (num4 >= 0 && num4 < indexArray.Length)
						{
							int num5 = SignalProtoSet.SignalId(ESignalType.None, dataArray[i].ID);
							indexArray[num4] = iconSet.signalIconIndex[num5];
							signalArray[num4] = num5;
						}
					}
				}
			}
		}
		else if (currentType == 2)
		{
			ItemProto[] dataArray2 = LDB.items.dataArray;
			for (int i = 0; i < dataArray2.Length; i++)
			{
				if (dataArray2[i].GridIndex >= 1101)
				{
					int num6 = dataArray2[i].GridIndex / 1000;
					if (num6 != 1)
					{
						continue;
					}
					int num7 = (dataArray2[i].GridIndex - num6 * 1000) / 100 - 1;
					int num8 = dataArray2[i].GridIndex % 100 - 1;
					if (num7 >= 0 && num8 >= 0 && num7 < 10 && num8 < 14)
					{
						int num9 = num7 * 14 + num8;
						if (num9 >= 0 && num9 < indexArray.Length)
						{
							int num10 = SignalProtoSet.SignalId(ESignalType.Item, dataArray2[i].ID);
							indexArray[num9] = iconSet.signalIconIndex[num10];
							signalArray[num9] = num10;
						}
					}
				}
			}
		}
		else if (currentType == 3)
		{
			ItemProto[] dataArray3 = LDB.items.dataArray;
			for (int i = 0; i < dataArray3.Length; i++)
			{
				if (dataArray3[i].GridIndex >= 1101)
				{
					int num11 = dataArray3[i].GridIndex / 1000;
					if (num11 != 2)
					{
						continue;
					}
					int num12 = (dataArray3[i].GridIndex - num11 * 1000) / 100 - 1;
					int num13 = dataArray3[i].GridIndex % 100 - 1;
					if (num12 >= 0 && num13 >= 0 && num12 < 10 && num13 < 14)
					{
						int num14 = num12 * 14 + num13;
						if (num14 >= 0 && num14 < indexArray.Length)
						{
							int num15 = SignalProtoSet.SignalId(ESignalType.Item, dataArray3[i].ID);
							indexArray[num14] = iconSet.signalIconIndex[num15];
							signalArray[num14] = num15;
						}
					}
				}
			}
		}
		else if (currentType == 4)
		{
			int num16 = 0;
			RecipeProto[] dataArray4 = LDB.recipes.dataArray;
			for (int i = 0; i < dataArray4.Length; i++)
			{
				// The counter moves forward only when a recipe is placed, so recipes without an
				// icon leave no gaps.
				if (dataArray4[i].hasIcon && num16 >= 0 && num16 < indexArray.Length)
				{
					int num17 = SignalProtoSet.SignalId(ESignalType.Recipe, dataArray4[i].ID);
					indexArray[num16] = iconSet.signalIconIndex[num17];
					signalArray[num16] = num17;
					num16++;
				}
			}
		}
		else if (currentType == 5)
		{
			int num18 = 0;
			TechProto[] dataArray5 = LDB.techs.dataArray;
			for (int i = 0; i < dataArray5.Length; i++)
			{
				// Tab 5 lists published techs with an ID of 1999 or less. Tab 6 lists published
				// techs with an ID of 2000 or more.
				if (dataArray5[i].Published && dataArray5[i].ID <= 1999 && num18 >= 0 && num18 < indexArray.Length)
				{
					int num19 = SignalProtoSet.SignalId(ESignalType.Tech, dataArray5[i].ID);
					indexArray[num18] = iconSet.signalIconIndex[num19];
					signalArray[num18] = num19;
					num18++;
				}
			}
		}
		else if (currentType == 6)
		{
			int num20 = 0;
			TechProto[] dataArray6 = LDB.techs.dataArray;
			for (int i = 0; i < dataArray6.Length; i++)
			{
				if (dataArray6[i].Published && dataArray6[i].ID >= 2000 && num20 >= 0 && num20 < indexArray.Length)
				{
					int num21 = SignalProtoSet.SignalId(ESignalType.Tech, dataArray6[i].ID);
					indexArray[num20] = iconSet.signalIconIndex[num21];
					signalArray[num20] = num21;
					num20++;
				}
			}
		}
		else if (currentType == 7)
		{
			int num22 = 0;
			// Tab 7 goes through the same entries as tab 6 but skips the first 140 matches. So
			// match 140 goes to cell 0, and matches up to 299 fill cells up to 159.
			int num23 = 140;
			TechProto[] dataArray7 = LDB.techs.dataArray;
			for (int i = 0; i < dataArray7.Length; i++)
			{
				if (dataArray7[i].Published && dataArray7[i].ID >= 2000 && num22 >= 0 && num22 - num23 < indexArray.Length)
				{
					if (num22 >= num23)
					{
						int num24 = SignalProtoSet.SignalId(ESignalType.Tech, dataArray7[i].ID);
						indexArray[num22 - num23] = iconSet.signalIconIndex[num24];
						signalArray[num22 - num23] = num24;
					}
					num22++;
				}
			}
		}
	}

	/// <summary>
	/// Updates the tab, rebuilds the grid and highlights only the active button. The active button
	/// is also made non-interactable, so clicking it again cannot trigger a rebuild.
	/// </summary>
	private void OnTypeButtonClick(int type)
	{
		currentType = type;
		RefreshIcons();
		typeButton1.highlighted = ((type == 1) ? true : false);
		typeButton2.highlighted = ((type == 2) ? true : false);
		typeButton3.highlighted = ((type == 3) ? true : false);
		typeButton4.highlighted = ((type == 4) ? true : false);
		typeButton5.highlighted = ((type == 5) ? true : false);
		typeButton6.highlighted = ((type == 6) ? true : false);
		typeButton7.highlighted = ((type == 7) ? true : false);
		typeButton1.button.interactable = type != 1;
		typeButton2.button.interactable = type != 2;
		typeButton3.button.interactable = type != 3;
		typeButton4.button.interactable = type != 4;
		typeButton5.button.interactable = type != 5;
		typeButton6.button.interactable = type != 6;
		typeButton7.button.interactable = type != 7;
	}

	/// <summary>
	/// Maps the cursor to a cell only while it is inside the grid image. Local y grows negative
	/// going down, so the row uses -y. For example, local (100, -50) gives column 2 and row 1,
	/// which is cell 16.
	/// </summary>
	private void TestMouseIndex()
	{
		int num = -1;
		if (mouseInBox)
		{
			if (UIRoot.ScreenPointIntoRect(Input.mousePosition, iconImage.rectTransform, out var anchoredPosition))
			{
				int num2 = Mathf.FloorToInt(anchoredPosition.x / 46f);
				int num3 = Mathf.FloorToInt(0f - anchoredPosition.y / 46f);
				if (num2 >= 0 && num3 >= 0 && num2 < 14 && num3 < 10)
				{
					num = num2 + num3 * 14;
				}
			}
			// An empty cell counts as no hover, which keeps the highlight, the tooltip and clicks
			// off blank slots.
			if (num >= 0 && num < signalArray.Length && signalArray[num] == 0)
			{
				num = -1;
			}
		}
		hoveredIndex = num;
		if (hoveredIndex >= 0)
		{
			// Moves the highlight to the hovered cell, offset by one pixel. Cell 16 puts it at
			// (91, -45).
			selImage.rectTransform.anchoredPosition = new Vector2((float)(hoveredIndex % 14 * 46 - 1), -(hoveredIndex / 14 * 46) + 1);
			selImage.gameObject.SetActive(value: true);
		}
		else
		{
			selImage.rectTransform.anchoredPosition = new Vector2(-1f, 1f);
			selImage.gameObject.SetActive(value: false);
		}
	}

	private void OnBoxMouseDown(BaseEventData evtData)
	{
		if (hoveredIndex >= 0)
		{
			// Reads the ID before _Close, because _OnClose hands selectedSignal to the callback
			// and then resets it to 0.
			selectedSignal = signalArray[hoveredIndex];
			VFInput.UseMouseLeft();
			_Close();
		}
	}

	private void OnBoxMouseEnter(BaseEventData evtData)
	{
		mouseInBox = true;
	}

	private void OnBoxMouseExit(BaseEventData evtData)
	{
		mouseInBox = false;
		// Clears the hover state right away. Otherwise clicks and tips would keep the last cell
		// until the next TestMouseIndex run.
		hoveredIndex = -1;
	}
}
