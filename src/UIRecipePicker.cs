/*
 * Popup grid that lets the player pick an unlocked recipe, returned through a callback. Popup
 * stores the filter and callback and opens the panel. Opening fills a 14 by 8 grid for the current
 * page from each recipe's GridIndex, building parallel arrays of icon indices and recipe protos.
 * The icon indices are uploaded every frame to a compute buffer that the icon material reads. Each
 * update maps the mouse to a cell, moves the highlight, shows a delayed recipe tip and closes on a
 * click outside the panel. Clicking a filled cell records that recipe and closes the panel, which
 * hands it to the callback.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRecipePicker : ManualBehaviour
{
	/// <summary>
	/// 14 by 8 gives 112 cells, which fit in the 160-entry index and proto arrays; cells are 46
	/// units square.
	/// </summary>
	private const int colCount = 14;
	private const int rowCount = 8;
	private const int kGridSize = 46;
	private const int kPadding = 3;

	/// <summary>
	/// Page number compared with the thousands digit of GridIndex; the two type buttons select
	/// pages 1 and 2.
	/// </summary>
	private int currentType = 1;
	[SerializeField]
	public RectTransform pickerTrans;
	[SerializeField]
	public UIButton typeButton1;
	[SerializeField]
	public UIButton typeButton2;
	[SerializeField]
	public Image selImage;
	[SerializeField]
	public RawImage iconImage;
	private EventTrigger eventTrigger;
	/// <summary>
	/// None shows every recipe type; any other value keeps only recipes of that type.
	/// </summary>
	private ERecipeType filter;

	private Material iconMat;
	/// <summary>
	/// Both arrays are indexed by cell, row * 14 + col, and an empty cell has a null proto.
	/// </summary>
	private uint[] indexArray;
	private RecipeProto[] protoArray;
	private ComputeBuffer indexBuffer;

	private RecipeProto selectedProto;
	/// <summary>
	/// -1 whenever the mouse is not over a filled cell.
	/// </summary>
	private int hoveredIndex;

	public Action<RecipeProto> onReturn;

	// tips params
	[SerializeField]
	public bool showTips = true;
	[SerializeField]
	public float showTipsDelay = 0.4f;
	[SerializeField]
	public int tipAnchor = 7;
	private UIItemTip screenTip;
	/// <summary>
	/// Time spent hovering a recipe cell; the tip appears once it exceeds showTipsDelay, and it
	/// resets when hovering stops.
	/// </summary>
	private float mouseInTime;

	// for escape detection
	private bool mouseInBox;

	/// <summary>
	/// If the UI is missing, not initialised or the picker is already open, the callback receives
	/// null at once and nothing opens.
	/// </summary>
	public static void Popup(Vector2 pos, Action<RecipeProto> _onReturn)
	{
        if (UIRoot.instance == null)
        {
			_onReturn?.Invoke(null);
			return;
        }
		UIRecipePicker recipePicker = UIRoot.instance.uiGame.recipePicker;
		if (!recipePicker.inited || recipePicker.active)
		{
			_onReturn?.Invoke(null);
			return;
		}
		recipePicker.filter = ERecipeType.None;
        recipePicker.onReturn = _onReturn;
		recipePicker._Open();
		// The position is applied after _Open, which resets the grid state.
		recipePicker.pickerTrans.anchoredPosition = pos;
	}

	public static void Popup(Vector2 pos, Action<RecipeProto> _onReturn, ERecipeType _filter)
	{
        if (UIRoot.instance == null)
        {
			_onReturn?.Invoke(null);
			return;
        }
		UIRecipePicker recipePicker = UIRoot.instance.uiGame.recipePicker;
		if (!recipePicker.inited || recipePicker.active)
		{
			_onReturn?.Invoke(null);
			return;
		}
		recipePicker.filter = _filter;
        recipePicker.onReturn = _onReturn;
		recipePicker._Open();
		recipePicker.pickerTrans.anchoredPosition = pos;
	}

	/// <summary>
	/// Closing this way gives the callback nothing unless a recipe was already selected.
	/// </summary>
	public static void Close()
	{
		if (UIRoot.instance == null)
		{
			return;
		}
        UIRecipePicker recipePicker = UIRoot.instance.uiGame.recipePicker;
		if (!recipePicker.active)
		{
			return;
		}
		recipePicker._Close();
	}

    public static bool isOpened
    {
        get
        {
            if (UIRoot.instance == null)
            {
				return false;
			}
            return UIRoot.instance.uiGame.recipePicker.active;
        }
    }

    #region Life Cycle
    protected override void _OnCreate()
	{
		// A per-instance material copy, so the buffer and grid vectors set here do not alter the
		// shared material.
		this.iconMat = UnityEngine.Object.Instantiate<Material>(this.iconImage.material);
		this.iconImage.material = this.iconMat;

		this.indexArray = new uint[160];
		// One 4-byte uint per entry, matching indexArray's length.
		this.indexBuffer = new ComputeBuffer(this.indexArray.Length, 4);
		this.protoArray = new RecipeProto[160];

		this.typeButton1.data = 1;
		this.typeButton2.data = 2;

		// Pointer enter and exit maintain mouseInBox, which TestMouseIndex needs before it reports
		// any hover; pointer down performs the selection.
		this.eventTrigger = this.iconImage.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = null;
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener(OnBoxMouseDown);
		this.eventTrigger.triggers.Add(entry);
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerEnter;
		entry.callback.AddListener(OnBoxMouseEnter);
		this.eventTrigger.triggers.Add(entry);
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerExit;
		entry.callback.AddListener(OnBoxMouseExit);
		this.eventTrigger.triggers.Add(entry);

		this.SetMaterialProps();
	}

	protected override void _OnDestroy()
	{
		if (this.screenTip != null)
		{
			UnityEngine.Object.Destroy(this.screenTip.gameObject);
			this.screenTip = null;
		}
		UnityEngine.Object.Destroy(this.iconMat);
		this.iconMat = null;

		this.indexBuffer.Release();
		this.indexBuffer = null;
	}

	protected override bool _OnInit()
	{
		Array.Clear(this.indexArray, 0, this.indexArray.Length);
		Array.Clear(this.protoArray, 0, this.protoArray.Length);

		this.iconImage.texture = GameMain.iconSet.texture;

		return true;
	}

	protected override void _OnFree()
	{
		Array.Clear(this.indexArray, 0, this.indexArray.Length);
		Array.Clear(this.protoArray, 0, this.protoArray.Length);
	}

	protected override void _OnRegEvent()
	{
		this.typeButton1.onClick += this.OnTypeButtonClick;
		this.typeButton2.onClick += this.OnTypeButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		this.typeButton1.onClick -= this.OnTypeButtonClick;
		this.typeButton2.onClick -= this.OnTypeButtonClick;
	}

	protected override void _OnOpen()
	{
		Array.Clear(this.indexArray, 0, this.indexArray.Length);
		Array.Clear(this.protoArray, 0, this.protoArray.Length);
		// Page 0 is invalid here and falls back to page 1.
		if (currentType == 0)
		{
			currentType = 1;
		}
		this.iconImage.texture = GameMain.iconSet.texture;
		// Refreshes the icons before the buffer upload so the first frame already shows the
		// current page.
		this.OnTypeButtonClick(this.currentType);
		this.SetBufferData();
		this.SetMaterialProps();

		this.mouseInBox = false;
		this.hoveredIndex = -1;
		this.selectedProto = null;
	}

	/// <summary>
	/// The callback is invoked only with a non-null selection; afterwards every per-open field is
	/// cleared so the next Popup starts fresh.
	/// </summary>
	protected override void _OnClose()
	{
        // 若ESC取消则不返回(避免误触)
		if (this.onReturn != null)
		{
            if (this.selectedProto != null)
			{
				this.onReturn(this.selectedProto);
            }
            this.onReturn = null;
		}

		if (this.screenTip != null)
		{
            this.screenTip.gameObject.SetActive(false);
		}

		Array.Clear(this.indexArray, 0, this.indexArray.Length);
		Array.Clear(this.protoArray, 0, this.protoArray.Length);
        this.mouseInBox = false;
		this.hoveredIndex = -1;
		this.selectedProto = null;
        this.onReturn = null;
	}

	protected override void _OnUpdate()
	{
		// The hover is resolved before the upload so tips and the highlight use this frame's cell.
		this.TestMouseIndex();
		this.SetBufferData();

		// Recipe tips
		if (this.showTips)
		{
			byte x = 0;
			byte y = 0;
			int itemId = 0;
			if (this.hoveredIndex >= 0)
			{
				itemId =  protoArray[this.hoveredIndex] == null ? 0 : protoArray[this.hoveredIndex].ID;
				// Converts the cell to a column and row, e.g. index 31 gives x 3 and y 2, and a
				// tip offset of (153, -142).
				x = (byte)(this.hoveredIndex % colCount);
				y = (byte)(this.hoveredIndex / colCount);
			}
			var recipeIndex = itemId == 0 ? null : LDB.recipes.Select(itemId);
			if (recipeIndex != null)
			{
				// Explicit recipes are passed to the tip as their negated recipe id, others as
				// their first result's item id.
				itemId = recipeIndex.Explicit ? -itemId : recipeIndex.Results[0];
				this.mouseInTime += Time.deltaTime;
				if (this.mouseInTime > this.showTipsDelay)
				{
					if (this.screenTip == null)
					{
						this.screenTip = UIItemTip.Create(itemId, this.tipAnchor, new Vector2(x * kGridSize + 15, -y * kGridSize - 50), this.iconImage.transform,
							0, 0, UIButton.ItemTipType.Recipe, false, false, true, false);
					}

					// SetTip runs only when the tip was hidden or the id changed, so it is not
					// rebuilt every frame.
					if (!this.screenTip.gameObject.activeSelf)
					{
						this.screenTip.gameObject.SetActive(true);
						this.screenTip.SetTip(itemId, this.tipAnchor, new Vector2(x * kGridSize + 15, -y * kGridSize - 50), this.iconImage.transform,
							0, 0, UIButton.ItemTipType.Recipe, false, false, true, false);
					}
					else if (this.screenTip.showingItemId != itemId)
					{
						this.screenTip.SetTip(itemId, this.tipAnchor, new Vector2(x * kGridSize + 15, -y * kGridSize - 50), this.iconImage.transform,
							0, 0, UIButton.ItemTipType.Recipe, false, false, true, false);
					}
				}
			}
			else
			{
				if (this.mouseInTime > 0f)
				{
					this.mouseInTime = 0f;
				}
				if (this.screenTip != null)
				{
					this.screenTip.showingItemId = 0;
					this.screenTip.gameObject.SetActive(false);
				}
			}
		}

		// A press of any mouse button outside the panel closes it with no selection; presses
		// inside are left to OnBoxMouseDown.
		if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
		{
			Camera uicam = UIRoot.instance.overlayCanvas.worldCamera;
			if (!RectTransformUtility.RectangleContainsScreenPoint(this.pickerTrans, Input.mousePosition, uicam))
			{
				this._Close();
			}
		}
	}
    #endregion

	private void SetMaterialProps()
	{
		this.iconMat.SetBuffer("_IndexBuffer", this.indexBuffer);
		float sizeX = 0.06521739f; // 45/690
		float sizeY = 1.15f; // no border
		Vector4 lineAndGrid = new Vector4(14f, 8f, 0.04f, 0.04f);
		Vector4 rect = new Vector4(sizeX, sizeX, sizeY, sizeY);
		this.iconMat.SetVector("_Grid", lineAndGrid);
		this.iconMat.SetVector("_Rect", rect);
	}

	// called in update
	private void SetBufferData()
	{
		this.indexBuffer.SetData(this.indexArray);
	}

	/// <summary>
	/// GridIndex is read as page * 1000 + row * 100 + col with 1-based row and column. For example,
	/// 1203 is page 1, row index 1, column index 2, which is cell 16. Indices below 1101, locked
	/// recipes and filtered-out types are skipped, and a later recipe on the same cell overwrites
	/// an earlier one.
	/// </summary>
	private void RefreshIcons()
	{
		Array.Clear(this.indexArray, 0, this.indexArray.Length);
		Array.Clear(this.protoArray, 0, this.protoArray.Length);
		GameHistoryData gameHistory = GameMain.history;
		RecipeProto[] dataArray = LDB.recipes.dataArray;
		IconSet iconSet = GameMain.iconSet;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (dataArray[i].GridIndex >= 1101 && gameHistory.RecipeUnlocked(dataArray[i].ID) && 
				((int)this.filter == 0 || this.filter == dataArray[i].Type))
			{
				int number = dataArray[i].GridIndex / 1000;
				int row = (dataArray[i].GridIndex - number * 1000) / 100 - 1;
				int col = dataArray[i].GridIndex % 100 - 1;
				if (row >= 0 && col >= 0 && row < rowCount && col < colCount)
				{
					int num = row * colCount + col;
					if (num >= 0 && num < this.indexArray.Length)
					{
						if (number == this.currentType)
						{
							this.indexArray[num] = iconSet.recipeIconIndex[dataArray[i].ID];
							this.protoArray[num] = dataArray[i];
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Highlights the active page's button and disables it so the current page cannot be clicked
	/// again.
	/// </summary>
	private void OnTypeButtonClick(int type)
	{
		this.currentType = type;
		this.RefreshIcons();
		this.typeButton1.highlighted = (type == 1);
		this.typeButton2.highlighted = (type == 2);
		this.typeButton1.button.interactable = (type != 1);
		this.typeButton2.button.interactable = (type != 2);
	}

	/// <summary>
	/// The rect's local y grows downward as negative values, hence the sign flip; a mouse at (100,
	/// -60) gives column 2, row 1 and index 16. Empty cells count as no hover.
	/// </summary>
	private void TestMouseIndex()
	{
		int index = -1;
		if (this.mouseInBox)
		{
			Vector2 mouseOnRect;
			if (UIRoot.ScreenPointIntoRect(Input.mousePosition, this.iconImage.rectTransform, out mouseOnRect))
			{
				int x = Mathf.FloorToInt(mouseOnRect.x / kGridSize);
				int y = Mathf.FloorToInt(-mouseOnRect.y / kGridSize);
				if (x >= 0 && y >= 0 && x < colCount && y < rowCount)
				{
					index = x + y * colCount;
				}
			}
			if (index >= 0 && index < this.protoArray.Length && this.protoArray[index] == null)
			{
				index = -1;
			}
		}
		this.hoveredIndex = index;
		if (this.hoveredIndex >= 0)
		{
			// Places the highlight at the cell's top-left corner, offset by one unit left and up.
			this.selImage.rectTransform.anchoredPosition = new Vector2(this.hoveredIndex % colCount * kGridSize - 1, -(this.hoveredIndex / colCount) * kGridSize + 1);
			this.selImage.gameObject.SetActive(true);
		}
		else
		{
			this.selImage.rectTransform.anchoredPosition = new Vector2(-1, 1); // to avoid numeric unstable
			this.selImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Acts only over a filled cell; it consumes the left click, and closing then passes the recipe
	/// to the callback.
	/// </summary>
	private void OnBoxMouseDown(BaseEventData evtData)
	{
		if (this.hoveredIndex >= 0)
		{
			this.selectedProto = this.protoArray[this.hoveredIndex];
			VFInput.UseMouseLeft();
			this._Close();
		}
	}

	private void OnBoxMouseEnter(BaseEventData evtData)
	{
        this.mouseInBox = true;
	}

	/// <summary>
	/// Clears the hover at once instead of waiting for the next TestMouseIndex.
	/// </summary>
	private void OnBoxMouseExit(BaseEventData evtData)
	{
        this.mouseInBox = false;
		this.hoveredIndex = -1;
	}
}
