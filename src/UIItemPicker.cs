/*
 * Shows a popup grid of up to 14 by 8 item icons and hands the clicked item, or null, back through
 * a callback. The icons are drawn by a material that reads a compute buffer of icon indices.
 * RefreshIcons fills that buffer from LDB items of the current category that are unlocked or shown
 * by showAll. protoArray keeps the matching item for hit testing. Popup stores the callback and
 * opens the picker, and _OnClose calls it once with selectedProto. A click on an icon or a mouse
 * press outside the panel closes the picker.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIItemPicker : ManualBehaviour
{
    /// <summary>
    /// Grid constants; the code below uses the same numbers as literals.
    /// </summary>
    private const int colCount = 14;
    private const int rowCount = 8;
    private const int kGridSize = 46;
    private const int kPadding = 3;
    [SerializeField]    public RectTransform pickerTrans;
    [SerializeField]    public UIButton typeButton1;
    [SerializeField]    public UIButton typeButton2;
    [SerializeField]    public Image selImage;
    [SerializeField]    public RawImage iconImage;
    [SerializeField]    public bool showTips = true;
    [SerializeField]    public float showTipsDelay = 0.4f;
    /// <summary>
    /// Anchor value passed straight to UIItemTip when the hover tip is created or updated.
    /// </summary>
    [SerializeField]    public int tipAnchor = 7;

    /// <summary>
    /// The item category shown: 1 or 2 from the type buttons; _OnOpen treats 0 as 1.
    /// </summary>
    private int currentType = 1;
    private EventTrigger eventTrigger;
    private Material iconMat;
    /// <summary>
    /// Icon index per grid cell, uploaded to indexBuffer; cells with no item stay 0.
    /// </summary>
    private uint[] indexArray;
    /// <summary>
    /// Item per grid cell, parallel to indexArray; null marks an empty cell that cannot be hovered
    /// or picked.
    /// </summary>
    private ItemProto[] protoArray;
    private ComputeBuffer indexBuffer;
    private ItemProto selectedProto;
    private int hoveredIndex;
    public Action<ItemProto> onReturn;
    private UIItemTip screenTip;
    /// <summary>
    /// Seconds spent hovering valid items; it is not reset when moving between items, only when
    /// nothing is hovered.
    /// </summary>
    private float mouseInTime;
    public static bool showAll;
    private bool mouseInBox;

    /// <summary>
    /// When the UI root is missing, the picker is not inited, or it is already open, the callback
    /// gets null at once and nothing opens. Otherwise the panel opens at pos, given in pickerTrans
    /// anchored coordinates.
    /// </summary>
    public static void Popup(Vector2 pos, Action<ItemProto> _onReturn)
    {
        if (UIRoot.instance == null)
        {
            if (_onReturn != null)
            {
                _onReturn(null);
            }
            return;
        }
        
        var itemPicker = UIRoot.instance.uiGame.itemPicker;
        if (!itemPicker.inited || itemPicker.active)
        {
            if (_onReturn != null)
            {
                _onReturn(null);
            }
            return;
        }
        
        itemPicker.onReturn = _onReturn;
        itemPicker._Open();
        itemPicker.pickerTrans.anchoredPosition = pos;
    }

    public static void Close()
    {
        if (UIRoot.instance == null)
        {
            return;
        }
        
        var itemPicker = UIRoot.instance.uiGame.itemPicker;
        if (!itemPicker.active)
        {
            return;
        }
        
        itemPicker._Close();
        // 界面的关闭下，showAll清0
        showAll = false;
    }

    public static bool isOpened
    {
        get
        {
            if (UIRoot.instance == null)
            {
                return false;
            }
            return UIRoot.instance.uiGame.itemPicker.active;
        }
    }

    protected override void _OnCreate()
    {
        // Uses a per-instance material copy so binding this picker's buffer and grid values does
        // not change the shared material.
        this.iconMat = GameObject.Instantiate<Material>(this.iconImage.material);
        this.iconImage.material = this.iconMat;
        this.indexArray = new uint[120];
        // One 4-byte uint per cell, matching the element type of indexArray.
        this.indexBuffer = new ComputeBuffer(this.indexArray.Length, 4);
        this.protoArray = new ItemProto[120];
        // The button data values are the category numbers passed to OnTypeButtonClick.
        this.typeButton1.data = 1;
        this.typeButton2.data = 2;
        this.eventTrigger = this.iconImage.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = null;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(OnBoxMouseDown));
        this.eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(OnBoxMouseEnter));
        this.eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(OnBoxMouseExit));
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
        // The compute buffer holds native memory, so it is released explicitly here.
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

    /// <summary>
    /// Rebuilds the grid for the last-used category, uploads it, and clears hover and selection so
    /// an earlier pick is not returned again.
    /// </summary>
    protected override void _OnOpen()
    {
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
        if (this.currentType == 0)
        {
            this.currentType = 1;
        }
        this.iconImage.texture = GameMain.iconSet.texture;
        this.OnTypeButtonClick(this.currentType);
        this.SetBufferData();
        this.SetMaterialProps();
        this.mouseInBox = false;
        this.hoveredIndex = -1;
        this.selectedProto = null;
    }

    protected override void _OnClose()
    {
        // Runs the callback before the fields are cleared, so it receives the clicked item, or
        // null when the picker closed without a pick.
        if (this.onReturn != null)
        {
            this.onReturn(this.selectedProto);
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
        this.TestMouseIndex();
        // Uploads the index array every frame, so changes from RefreshIcons reach the shader
        // without extra calls.
        this.SetBufferData();
        if (this.showTips)
        {
            int anchorX = -1;
            int anchorY = -1;
            int itemId = 0;
            if (this.hoveredIndex >= 0)
            {
                itemId = this.protoArray[this.hoveredIndex] == null ? 0 : this.protoArray[this.hoveredIndex].ID;
                // Converts the hovered index to a cell; index 17 is column 3, row 1, and the tip
                // goes at (3*46+15, -1*46-50) = (153, -96).
                anchorX = this.hoveredIndex % 14;
                anchorY = this.hoveredIndex / 14;
            }
            if ((itemId == 0 ? (ItemProto)null : LDB.items.Select(itemId)) != null)
            {
                this.mouseInTime += Time.deltaTime;
                if ((double) this.mouseInTime > (double) this.showTipsDelay)
                {
                    // The tip is created once and then reused; later hovers only re-target it with
                    // SetTip when it is hidden or shows another item.
                    if (this.screenTip == null)
                    {
                        this.screenTip = UIItemTip.Create(itemId, this.tipAnchor, new Vector2((float) (anchorX * 46 + 15), (float) (-anchorY * 46 - 50)), this.iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
                    }
                    if (!this.screenTip.gameObject.activeSelf)
                    {
                        this.screenTip.gameObject.SetActive(true);
                        this.screenTip.SetTip(itemId, this.tipAnchor, new Vector2((float) (anchorX * 46 + 15), (float) (-anchorY * 46 - 50)), this.iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
                    }
                    else if (this.screenTip.showingItemId != itemId)
                    {
                        this.screenTip.SetTip(itemId, this.tipAnchor, new Vector2((float) (anchorX * 46 + 15), (float) (-anchorY * 46 - 50)), this.iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
                    }
                }
            }
            else
            {
                if ((double) this.mouseInTime > 0.0)
                {
                    this.mouseInTime = 0.0f;
                }
                if (this.screenTip != null)
                {
                    this.screenTip.showingItemId = 0;
                    this.screenTip.gameObject.SetActive(false);
                }
            }
        }
        // Any mouse button pressed outside the panel closes it, which reports no selection unless
        // one was already made.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Mouse0) || UnityEngine.Input.GetKeyDown(KeyCode.Mouse1) || UnityEngine.Input.GetKeyDown(KeyCode.Mouse2))
        {
            var cam = UIRoot.instance.overlayCanvas.worldCamera;
            if (!RectTransformUtility.RectangleContainsScreenPoint(this.pickerTrans, UnityEngine.Input.mousePosition, cam))
            {
                this._Close();
            }
        }
    }

    private void SetMaterialProps()
    {
        this.iconMat.SetBuffer("_IndexBuffer", this.indexBuffer);
        float xrate = 0.06521739f;
        float yrate = 1.15f;
        // Grid shape for the shader: 14 columns by 8 rows, followed by two further grid values.
        Vector4 vector4_1 = new Vector4(14f, 8f, 0.04f, 0.04f);
        Vector4 vector4_2 = new Vector4(xrate, xrate, yrate, yrate);
        this.iconMat.SetVector("_Grid", vector4_1);
        this.iconMat.SetVector("_Rect", vector4_2);
    }

    private void SetBufferData()
    {
        this.indexBuffer.SetData(this.indexArray);
    }

    private void RefreshIcons()
    {
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
        GameHistoryData history = GameMain.history;
        ItemProto[] dataArray = LDB.items.dataArray;
        IconSet iconSet = GameMain.iconSet;
        for (int i = 0; i < dataArray.Length; i++)
        {
            // GridIndex encodes category, row and column as digits. 2305 gives category 2, row
            // (305/100)-1 = 2, column 5-1 = 4, and cell 2*14+4 = 32. Values below 1101 are
            // skipped.
            if (dataArray[i].GridIndex >= 1101)
            {
                if (UIItemPicker.showAll || history.ItemUnlocked(dataArray[i].ID))
                {
                    int num1 = dataArray[i].GridIndex / 1000;
                    int num2 = (dataArray[i].GridIndex - num1 * 1000) / 100 - 1;
                    int num3 = dataArray[i].GridIndex % 100 - 1;
                    // Rows and columns outside 8 by 14 are dropped, so array cells past 111 stay
                    // empty.
                    if (num2 >= 0 && num3 >= 0 && (num2 < 8 && num3 < 14))
                    {
                        int index = num2 * 14 + num3;
                        if (index >= 0 && index < this.indexArray.Length && num1 == this.currentType)
                        {
                            // A later item that decodes to the same cell overwrites an earlier
                            // one.
                            this.indexArray[index] = iconSet.itemIconIndex[dataArray[i].ID];
                            this.protoArray[index] = dataArray[i];
                        }
                    }
                }
            }
        }
    }

    private void OnTypeButtonClick(int type)
    {
        this.currentType = type;
        this.RefreshIcons();
        this.typeButton1.highlighted = type == 1;
        this.typeButton2.highlighted = type == 2;
        // The active category's button is disabled, so clicking it again cannot re-trigger a
        // refresh.
        this.typeButton1.button.interactable = type != 1;
        this.typeButton2.button.interactable = type != 2;
    }

    private void TestMouseIndex()
    {
        int aim = -1;
        if (this.mouseInBox)
        {
            Vector2 localPoint;
            // Local y grows downward as negative values, hence the negation. For example, a point
            // (100, -50) gives column 2, row 1, and cell 16.
            if (UIRoot.ScreenPointIntoRect(Input.mousePosition, this.iconImage.rectTransform, out localPoint))
            {
                int x = Mathf.FloorToInt(localPoint.x / 46f);
                int y = Mathf.FloorToInt(-localPoint.y / 46f);
                if (x >= 0 && y >= 0 && (x < 14 && y < 8))
                {
                    aim = x + y * 14;
                }
            }
            // Empty cells are not hoverable, so clicks and tips there are ignored.
            if (aim >= 0 && aim < this.protoArray.Length && this.protoArray[aim] == null)
            {
                aim = -1;
            }
        }
        this.hoveredIndex = aim;
        if (this.hoveredIndex >= 0)
        {
            // Moves the highlight to the hovered cell, offset by one unit up and left of the cell
            // corner.
            this.selImage.rectTransform.anchoredPosition = new Vector2((float) (this.hoveredIndex % 14 * 46 - 1), (float) (-(this.hoveredIndex / 14) * 46 + 1));
            this.selImage.gameObject.SetActive(true);
        }
        else
        {
            this.selImage.rectTransform.anchoredPosition = new Vector2(-1f, 1f);
            this.selImage.gameObject.SetActive(false);
        }
    }

    private void OnBoxMouseDown(BaseEventData evtData)
    {
        if (this.hoveredIndex >= 0)
        {
            // Stores the pick and closes at once; _OnClose then passes it to the callback.
            this.selectedProto = this.protoArray[this.hoveredIndex];
            VFInput.UseMouseLeft();
            this._Close();
        }
    }

    private void OnBoxMouseEnter(BaseEventData evtData)
    {
        this.mouseInBox = true;
    }

    private void OnBoxMouseExit(BaseEventData evtData)
    {
        this.mouseInBox = false;
        // Clears the hover immediately; TestMouseIndex would also report -1 on the next frame now
        // that mouseInBox is false.
        this.hoveredIndex = -1;
    }
}
