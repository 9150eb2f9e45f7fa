/*
 * Renders one StorageComponent as a grid of 50-unit slots and turns pointer input on it into item
 * moves between the slots, the player's hand and another open storage grid. Slot visuals come from
 * two cloned materials that read per-slot icon indices and states from compute buffers, while
 * pooled Text labels show the counts. OnStorageDataChanged, OnStorageSizeChanged and
 * OnStorageContentChanged rebuild these in that cascade, and _OnUpdate redraws whenever the
 * storage raises its changed flag, after resolving the hovered slot and driving the delayed item
 * tip. Clicks go through OnContentMouseDown to OnGridMouseDown, which dispatches on button,
 * modifiers and hand state to HandTake, HandPut, the split dialog, filter editing or bulk
 * transfers. Open grids register in the static openedStorages list, whose order decides each
 * grid's transfer partner.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityObject = UnityEngine.Object;

[ExecuteInEditMode]
public class UIStorageGrid : ManualBehaviour {
    /// <summary>
    /// When true, _OnOpen inserts this grid at the front of openedStorages instead of appending it,
    /// which makes it the partner GetOtherStorageGrid returns for every grid at a later index.
    /// </summary>
    public bool primary = false;

    /// <summary>
    /// Side length of one slot in the content rect's local units; mouse positions are divided by it
    /// to find column and row, and labels and tips are placed at multiples of it.
    /// </summary>
    const int kGridSize = 50;
    /// <summary>
    /// Border added on each side of the grid in SetRectSize, also passed to the shaders as a
    /// fraction of a slot (2 / 50 = 0.04).
    /// </summary>
    const int kPadding = 2;

    [SerializeField]
    public RectTransform rectTrans;
    [SerializeField]
    public RectTransform contentRect;
    [SerializeField]
    public Image bgImage;
    [SerializeField]
    public RawImage iconImage;
    [SerializeField]
    public Text prefabNumText;
    [SerializeField]
    public bool editableFilter = false;
    [SerializeField]
    public bool sortableFilter = false;
    [SerializeField]
    public Color numNormalColor;
    [SerializeField]
    public Color numLackColor;
    /// <summary>
    /// Divisor for the Filtered-storage lack color: 0 marks a slot as lacking only at count 0;
    /// otherwise a slot lacks when its count is below stackSize / lackParam in integer division,
    /// e.g. stackSize 100 and lackParam 4 color counts under 25 with numLackColor.
    /// </summary>
    [SerializeField]
    public int lackParam = 0;
    /// <summary>
    /// Slots per row; fixed here, while rowCount is recomputed from storage.size in
    /// OnStorageSizeChanged.
    /// </summary>
    public int colCount = 10;
    public int rowCount = 5;
    /// <summary>
    /// Vertical offset of each count label from the top edge of its slot, applied in
    /// RepositionGridGraphic.
    /// </summary>
    public int textYOffset = -34;
    /// <summary>
    /// Dead band in local units along each slot's edges where hovering selects nothing; with 3 and
    /// a 50-unit slot, only in-slot offsets 4 through 46 on both axes select the slot.
    /// </summary>
    public int gridHoverPadding = 3;

    [SerializeField]
    public Vector2 filterPickerWindowOffset = new Vector2(-80, 70);

    [SerializeField]
    public bool showTips = true;
    /// <summary>
    /// Seconds the pointer must rest on an occupied slot before the tip appears.
    /// </summary>
    [SerializeField]
    public float showTipsDelay = 0.4f;
    [SerializeField]
    public int tipAnchor = 7;
    [SerializeField]
    public Vector2 tipOffset = new Vector2(20, -50);

    /// <summary>
    /// Per-instance copies of the image materials made in _OnCreate; both read stateBuffer, and the
    /// icon material also reads iconIndexBuffer.
    /// </summary>
    Material iconImageMat;
    Material bgImageMat;
    /// <summary>
    /// One uint per slot uploaded to iconIndexBuffer: the item's icon index plus an arrow value
    /// from Cargo.fastIncArrowTable shifted into bits 24 and up. It has 1024 entries, more than
    /// kMaxGrid.
    /// </summary>
    uint[] iconIndexArray;
    /// <summary>
    /// One uint per slot uploaded to stateBuffer: 0 for a slot with no items, 1 for a slot holding
    /// items, 2 for a slot holding items with a filter set.
    /// </summary>
    uint[] stateArray;
    ComputeBuffer iconIndexBuffer;
    ComputeBuffer stateBuffer;
    /// <summary>
    /// Pooled count labels, created lazily by CreateGridGraphic and kept across storage changes;
    /// their kMaxGrid length caps colCount * rowCount.
    /// </summary>
    private Text[] numTexts;
    /// <summary>
    /// Last count written per slot, so Default storages rewrite a label only when the count differs
    /// or a modifier key is held.
    /// </summary>
    private int[] numbers;

    /// <summary>
    /// Scratch builder reused by the WriteKMG count formatting for every label.
    /// </summary>
    private StringBuilder strb = new StringBuilder("      ", 6);
    /// <summary>
    /// Slot used for the tip, as column and row; -1 when no occupied slot is hovered, another grid
    /// owns the mouse, a split is open or an item is held.
    /// </summary>
    int mouseOnX = -1;
    int mouseOnY = -1;
    /// <summary>
    /// Hovered slot index when this grid owns the mouse and no split dialog is open, else -1;
    /// unlike mouseOnX it stays set while the player holds an item and over empty slots.
    /// </summary>
    public int mouseOnGridIndex = -1;
    /// <summary>
    /// Hovered slot index from geometry alone, set even when another grid owns the mouse or a split
    /// is open.
    /// </summary>
    public int mouseOnGridIndexGeometry = -1;
    /// <summary>
    /// Slot the open split dialog was started from, -1 when none; while it is set, left and right
    /// presses on this grid are ignored.
    /// </summary>
    int splitGrid = -1;
    /// <summary>
    /// Slot waiting for a result from UIItemPicker; OnFilterItemPickerReturn reads it and resets it
    /// to -1.
    /// </summary>
    int _filter_picking_grid = -1;

    /// <summary>
    /// Capacity of numTexts and numbers; colCount * rowCount must stay within it.
    /// </summary>
    const int kMaxGrid = 400;
    StorageComponent storage;
    /// <summary>
    /// Shared by all instances and created by the first _OnCreate. Order matters:
    /// GetOtherStorageGrid pairs entry 0 with entry 1 and sends every other entry to entry 0.
    /// DeliveryFiltered grids are never added by _OnOpen.
    /// </summary>
    public static List<UIStorageGrid> openedStorages;
    /// <summary>
    /// Hover timer for the tip. It is parked at -1 while a split is open or an item is held, and
    /// since the resets in _OnUpdate only apply to positive values, a tip shown after that waits
    /// about one second longer than showTipsDelay unless mouse enter, mouse exit, closing or focus
    /// loss sets it to 0.
    /// </summary>
    float mouseInTime;
    UIItemTip tip;
    /// <summary>
    /// True when the open split draws from every slot holding the item rather than only splitGrid;
    /// OnGridSplitMouseUp reads and clears it.
    /// </summary>
    bool multiSplit;

    /// <summary>
    /// Allocates the CPU arrays, two compute buffers of 1024 entries, and clones both image
    /// materials so that binding buffers and grid vectors on them leaves the shared material assets
    /// untouched. The other methods that touch these objects assume this has run.
    /// </summary>
    protected override void _OnCreate()
    {
        numTexts = new Text[kMaxGrid];
        numbers = new int[kMaxGrid];
        iconIndexArray = new uint[1024];
        // A stride of 4 bytes matches one uint of iconIndexArray and stateArray.
        iconIndexBuffer = new ComputeBuffer(iconIndexArray.Length, 4);
        stateArray = new uint[1024];
        stateBuffer = new ComputeBuffer(stateArray.Length, 4);
        bgImageMat = UnityObject.Instantiate(bgImage.material);
        iconImageMat = UnityObject.Instantiate(iconImage.material);
        bgImageMat.SetBuffer("_StateBuffer", stateBuffer);
        iconImageMat.SetBuffer("_StateBuffer", stateBuffer);
        iconImageMat.SetBuffer("_IndexBuffer", iconIndexBuffer);
        bgImage.material = bgImageMat;
        iconImage.material = iconImageMat;

        if (openedStorages == null)
        {
            openedStorages = new List<UIStorageGrid>();
        }
    }

    /// <summary>
    /// Releases what _OnCreate allocated; compute buffers hold GPU memory that Unity frees only on
    /// an explicit Release.
    /// </summary>
    protected override void _OnDestroy() {
        if (tip != null)
        {
            Destroy(tip.gameObject);
            tip = null;
        }
        UnityObject.Destroy(bgImageMat);
        UnityObject.Destroy(iconImageMat);
        iconIndexBuffer.Release();
        stateBuffer.Release();

        numTexts = null;
        numbers = null;
        bgImageMat = null;
        iconImageMat = null;
        iconIndexArray = null;
        iconIndexBuffer = null;
        stateArray = null;
        stateBuffer = null;
    }

     /// <summary>
     /// Binds the icon atlas and the storage passed in data, which rebuilds all slot graphics
     /// through SetStorageData; returns false when no data was given.
     /// </summary>
     protected override bool _OnInit()
    {
        iconImage.texture = GameMain.iconSet.texture;
        SetStorageData(data as StorageComponent);
        mouseOnGridIndex = -1;
        return data != null;
    }

    /// <summary>
    /// Unbinding with null resets the grid to a single empty row, and any item picker still waiting
    /// on this grid is closed.
    /// </summary>
    protected override void _OnFree() {
        SetStorageData(null);
        UIItemPicker.Close();
    }

    /// <summary>
    /// Registers this grid as a transfer partner. It reads storage.type, so a storage must already
    /// be bound by _OnInit.
    /// </summary>
    protected override void _OnOpen() {
        if (this.storage.type != EStorageType.DeliveryFiltered) {
            if (primary) {
                openedStorages.Insert(0, this);
            }
            else{
                openedStorages.Add(this);
            }
        }
    }

    /// <summary>
    /// Hides the tip, leaves openedStorages, cancels any open split without taking items, drops
    /// mouse ownership and unbinds the storage.
    /// </summary>
    protected override void _OnClose() {
        if (tip != null)
        {
            tip.gameObject.SetActive(false);
        }
        openedStorages.Remove(this);
        if (UIRoot.instance != null)
        {
            UIRoot.instance.uiGame.CloseGridSplit();
        }
        splitGrid = -1;
        multiSplit = false;
        mouseInTime = 0;
        OnContentMouseExit(null);
        SetStorageData(null);
        mouseOnGridIndex = -1;
    }

    /// <summary>
    /// Per-frame pass: confirms an open split on Enter, resolves the hovered slot indices, drives
    /// the delayed item tip, redraws when the storage changed and refreshes the bans value.
    /// </summary>
    protected override void _OnUpdate()
    {
        // Enter applies the chosen split amount the same way releasing the right button over the
        // grid does.
        if (UIRoot.instance.uiGame.gridSplit.active && splitGrid >= 0)
        {
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                OnGridSplitMouseUp(GameMain.mainPlayer);
            }
        }

        int x = -1;
        int y = -1;

        Vector2 position = Vector2.zero;
        // Local y falls below zero going down from the content rect's top edge, hence the negated
        // y. Example: local (130, -75) gives column 2, row 1 and in-slot offsets 30 and 25, inside
        // the hover band, so the index is 2 + 1 * 10 = 12 with 10 columns.
        if (UIRoot.ScreenPointIntoRect(Input.mousePosition, contentRect, out position)) {
            x = Mathf.FloorToInt(position.x / kGridSize);
            y = Mathf.FloorToInt(-position.y / kGridSize);

            // Points left of or beyond the columns, or above or below the rows, select nothing.
            if (x < 0 || x >= colCount) {
                x = -1;
                y = -1;
            }
            else if (y < 0 || y >= rowCount) {
                x = -1;
                y = -1;
            }
            else
            {
                // Offsets inside the slot, tested against the hover dead band.
                int lx = (int)(position.x - x * kGridSize);
                int ly = (int)(-position.y - y * kGridSize);
                if (lx <= gridHoverPadding || ly <= gridHoverPadding || lx >= kGridSize - gridHoverPadding || ly >= kGridSize - gridHoverPadding) {
                    x = -1;
                    y = -1;
                }
            }
        }

        mouseOnGridIndexGeometry = (x >= 0 && y >= 0) ? (x + y * colCount) : -1;
        // Only the grid that OnContentMouseEnter made the owner reports a hovered slot, so at most
        // one grid at a time shows a tip.
        if (VFInput.mouseInStorage != this)
        {
            x = -1;
            y = -1;
        }
        if (UIRoot.instance.uiGame.gridSplit.active)
        {
            // An open split parks the hover timer at -1 and hides hover.
            mouseInTime = -1;
            x = -1;
            y = -1;
        }
        // Computed before the held-item check below, so this index still names the slot under the
        // cursor while the player carries an item.
        mouseOnGridIndex = (x >= 0 && y >= 0) ? (x + y * colCount) : -1;

        if (GameMain.mainPlayer.inhandItemId > 0)
        {
        // Holding an item hides the tip in the same way.
        mouseInTime = -1;
            x = -1;
            y = -1;
        }
        // Moving to another slot restarts a running timer so the tip waits again.
        if (mouseOnX != x || mouseOnY != y)
        {
            mouseOnX = x;
            mouseOnY = y;
            if (mouseInTime > 0)
            {
                mouseInTime = 0;
            }
        }

        int i2 = 0;
        int inc2 = 0;
        int count2 = 0;
        // The last row may be partly unused: with 45 slots and 10 columns, row 4 covers cells 40
        // to 49 but only 40 to 44 are slots, so the index is checked against storage.size.
        if (mouseOnX >= 0 && mouseOnY >= 0 && mouseOnX + mouseOnY * colCount < storage.size)
        {
            int index = mouseOnX + mouseOnY * colCount;
            i2 = storage.grids[index].itemId;
            inc2 = storage.grids[index].inc;
            count2 = storage.grids[index].count;
        }
        // Empty or non-slot cells count as not hovered, so no tip appears for them.
        if (i2 == 0)
        {
            mouseOnX = -1;
            mouseOnY = -1;
        }

        if (showTips)
        {
            if (mouseOnX >= 0 && mouseOnY >= 0)
            {
                mouseInTime += Time.deltaTime;
                if (mouseInTime > showTipsDelay)
                {
                    // The tip is created once and then reused by toggling its GameObject and
                    // calling SetTip. Its position is the slot's top-left corner plus tipOffset,
                    // e.g. column 2, row 1 with the default offset gives (120, -100).
                    if (tip == null)
                    {
                        tip = UIItemTip.Create(i2, tipAnchor, new Vector2(x * kGridSize + tipOffset.x, -y * kGridSize + tipOffset.y), contentRect, count2, inc2, UIButton.ItemTipType.Item, false, false, false, false);
                    }
                    if (!tip.gameObject.activeSelf)
                    {
                        tip.gameObject.SetActive(true);
                        tip.SetTip(i2, tipAnchor, new Vector2(x * kGridSize + tipOffset.x, -y * kGridSize + tipOffset.y), contentRect, count2, inc2, UIButton.ItemTipType.Item, false, false, false, false);
                    }
                    else if (tip.showingItemId != i2)
                    {
                        // A visible tip is refreshed only when the hovered item differs; another
                        // slot with the same item keeps the tip unchanged.
                        tip.SetTip(i2, tipAnchor, new Vector2(x * kGridSize + tipOffset.x, -y * kGridSize + tipOffset.y), contentRect, count2, inc2, UIButton.ItemTipType.Item, false, false, false, false);
                    }
                }
            }
            else
            {
                if (mouseInTime > 0)
                {
                    mouseInTime = 0;
                }

                if (tip != null)
                {
                    tip.showingItemId = 0;
                    tip.gameObject.SetActive(false);
                }
            }
        }
        else if (tip != null) {
            tip.showingItemId = 0;
            tip.gameObject.SetActive(false);
        }

        // The changed flag is consumed here, so content is redrawn at most once per frame however
        // many edits happened in between.
        if (storage != null && storage.changed)
        {
            OnStorageContentChanged();
            storage.changed = false;
        }

        // Pushed every frame, independent of the changed flag.
        SetStorageBansDisplay();
    }

    /// <summary>
    /// Losing focus cancels an open split without applying it, since the amount returned by
    /// CloseGridSplit is discarded, and drops hover state and mouse ownership.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus) {
            if (UIRoot.instance != null)
            {
                UIRoot.instance.uiGame.CloseGridSplit();
            }
            splitGrid = -1;
            multiSplit = false;
            mouseInTime = 0;
            mouseOnGridIndex = -1;
            OnContentMouseExit(null);
        }
    }

    /// <summary>
    /// Feeds the storage's bans value to the background shader as _Bans, or 0 when there is no
    /// storage or its id is not positive.
    /// </summary>
    void SetStorageBansDisplay() {
        if (bgImageMat != null) {
            if (storage != null && storage.id > 0) {
                bgImageMat.SetFloat("_Bans", storage.bans);
                return;
            }
            bgImageMat.SetFloat("_Bans", 0);
        }
    }

    /// <summary>
    /// Rebuilds only when the reference changes, so binding the same storage again keeps the
    /// current buffers and labels.
    /// </summary>
    void SetStorageData(StorageComponent _storage)
    {
        if (_storage != storage)
        {
            storage = _storage;
            OnStorageDataChanged();
        }
    }

    /// <summary>
    /// Sizes the rect to the slots plus padding on both sides, e.g. 10 by 5 slots give 504 by 254,
    /// and passes columns, rows and padding as a slot fraction to both materials as _Grid.
    /// </summary>
    void SetRectSize()
    {
        if (rectTrans != null)
        {
            rectTrans.sizeDelta = new Vector2(colCount * kGridSize + kPadding * 2, rowCount * kGridSize + kPadding * 2);
            // Outside play mode only the rect is resized and the material vectors are skipped.
            if (Application.isPlaying)
            {
                Vector4 gridAttr4 = new Vector4(colCount, rowCount, kPadding / (float)kGridSize, kPadding / (float)kGridSize);
                bgImageMat.SetVector("_Grid", gridAttr4);
                iconImageMat.SetVector("_Grid", gridAttr4);
                Vector4 rat = new Vector4(0.1f, 0.1f, 1.25f, 1.25f);
                iconImageMat.SetVector("_Rect", rat);
            }
        }
    }

    /// <summary>
    /// Instantiates a label under rectTrans the first time a slot index is used, then places it;
    /// whether it shows is left to OnStorageContentChanged.
    /// </summary>
    void CreateGridGraphic(int index)
    {
        if (numTexts[index] == null)
        {
            numTexts[index] = Instantiate(prefabNumText, rectTrans);
        }
        RepositionGridGraphic(index);
    }

    void ActiveGridGraphic(int index)
    {
        if (!numTexts[index].gameObject.activeSelf)
        {
            numTexts[index].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the label and zeroes the cached count and both shader entries for one slot; the
    /// buffers are not uploaded here, so the caller must call SetData afterwards.
    /// </summary>
    void DeactiveGridGraphic(int index)
    {
        if (numTexts[index].gameObject.activeSelf)
        {
            numTexts[index].text = "";
            numTexts[index].gameObject.SetActive(false);
        }

        numbers[index] = 0;
        stateArray[index] = 0;
        iconIndexArray[index] = 0;
    }

    /// <summary>
    /// Does what DeactiveGridGraphic does for every pooled label and all array entries, likewise
    /// leaving the buffer upload to the caller.
    /// </summary>
    void DeactiveAllGridGraphics() {
        for (int i = 0; i < kMaxGrid; i++) {
            if (numTexts[i] != null && numTexts[i].gameObject.activeSelf) {
                numTexts[i].text = "";
                numTexts[i].gameObject.SetActive(false);
            }
        }
        Array.Clear(numbers, 0, kMaxGrid);
        Array.Clear(stateArray, 0, stateArray.Length);
        Array.Clear(iconIndexArray, 0, iconIndexArray.Length);
    }

    /// <summary>
    /// Example: slot 23 with 10 columns is column 3, row 2, giving (150, -100 + textYOffset), which
    /// is (150, -134) with the default offset.
    /// </summary>
    void RepositionGridGraphic(int index) {
        int x = index % colCount;
        int y = index / colCount;
        numTexts[index].rectTransform.anchoredPosition = new Vector2(x * kGridSize, y * -kGridSize + textYOffset);
    }

    /// <summary>
    /// Clears both GPU buffers and rebinds them before recomputing the size, so no icons or states
    /// from the previous storage survive a switch.
    /// </summary>
    public void OnStorageDataChanged() {
        Array.Clear(stateArray, 0, stateArray.Length);
        stateBuffer.SetData(stateArray);

        bgImageMat.SetBuffer("_StateBuffer", stateBuffer);
        iconImageMat.SetBuffer("_StateBuffer", stateBuffer);

        Array.Clear(iconIndexArray, 0, iconIndexArray.Length);
        iconIndexBuffer.SetData(iconIndexArray);
        iconImageMat.SetBuffer("_IndexBuffer", iconIndexBuffer);

        OnStorageSizeChanged();
    }

    /// <summary>
    /// rowCount is the ceiling of size / colCount: 45 or 50 slots give 5 rows, 51 give 6, and a
    /// size of 0 gives 1 because C# integer division truncates -1 / 10 to 0.
    /// </summary>
    public void OnStorageSizeChanged() {
        if (storage == null) {
            rowCount = 1;
        }
        else {
            rowCount = (storage.size - 1) / colCount + 1;
        }

        SetRectSize();

        DeactiveAllGridGraphics();

        // Labels are made for every cell of the last row, including cells past storage.size, so
        // colCount * rowCount must not exceed kMaxGrid.
        for (int i = 0; i < colCount * rowCount; i++) {
            CreateGridGraphic(i);
        }

        // Fills the freshly cleared arrays from the storage and uploads them.
        OnStorageContentChanged();
    }

    /// <summary>
    /// Writes icon, state and label for each slot from storage.grids, then uploads both buffers
    /// once at the end. Does nothing without a storage.
    /// </summary>
    public void OnStorageContentChanged() {
        if (storage == null) {
            return;
        }

        // A size change detected here rebuilds everything; OnStorageSizeChanged calls back into
        // this method, where rowCount now matches so it does not recurse again, and this outer
        // call then runs the loop once more.
        if ((storage.size - 1) / colCount + 1 != rowCount) {
            OnStorageSizeChanged();
        }

        StorageComponent.GRID[] grids = storage.grids;
        // Only slots below storage.size are written; cells past it keep the zeros set by
        // DeactiveAllGridGraphics.
        for (int i = 0; i < storage.size; i++) {
            if (grids[i].itemId > 0) {
                ActiveGridGraphic(i);
                int inc;
                // Average inc per item, clamped to 0..10 as an index into Cargo.fastIncArrowTable;
                // e.g. inc 25 over 10 items gives 2, and a count of 0 gives 0 without dividing.
                if(grids[i].count <= 0){
                    inc = 0;
                }
                else{
                    inc = grids[i].inc/grids[i].count;
                }
                inc = inc>0? (inc> 10? 10: inc): 0;
                // Icon index in the low bits, arrow value in bits 24 and up, packed into one uint
                // per slot for the icon shader.
                iconIndexArray[i] = GameMain.iconSet.itemIconIndex[grids[i].itemId]
                + ((uint)Cargo.fastIncArrowTable[inc] << 24);
                // A slot with an itemId but count 0 gets state 0, the same as an empty slot.
                stateArray[i] = grids[i].count > 0 ? (grids[i].filter > 0 ? 2u : 1u) : 0u;
                // Holding keypad divide shows the item id instead of the count (Default storages
                // only); holding keypad multiply shows inc and count for slots with a nonzero inc.
                bool modifier1 = Input.GetKey(KeyCode.KeypadDivide);
                bool modifier2 = Input.GetKey(KeyCode.KeypadMultiply);
                bool numChgd = (numbers[i] != grids[i].count);
                numbers[i] = grids[i].count;
                // Filtered slots always show their count, 0 included, and color it by lackParam.
                if (storage.type == EStorageType.Filtered)
                {
                        if (modifier2 && grids[i].inc != 0)
                        {
                            numTexts[i].text = grids[i].inc.ToString() + " " + grids[i].count.ToString();
                        }
                        else
                        {
                            numTexts[i].text = grids[i].count.ToString();
                        }
                    if (lackParam == 0)
                    {
                        if (grids[i].count > 0)
                        {
                            numTexts[i].color = numNormalColor;
                        }
                        else
                        {
                            numTexts[i].color = numLackColor;
                        }
                    }else{
                        // Example: stackSize 50 and lackParam 2: counts of 25 and up use
                        // numNormalColor, 1 to 24 use numLackColor.
                        if (grids[i].count > 0 && grids[i].count >= (grids[i].stackSize / lackParam))
                        {
                            numTexts[i].color = numNormalColor;
                        }
                        else
                        {
                            numTexts[i].color = numLackColor;
                        }
                    }
                }
                else if (storage.type == EStorageType.DeliveryFiltered)
                {
                        if (modifier2 && grids[i].inc != 0)
                        {
                            numTexts[i].text = grids[i].inc.ToString() + " " + grids[i].count.ToString();
                        }
                        else
                        {
                            numTexts[i].text = grids[i].count.ToString();
                        }
                    if (grids[i].count > 0)
                    {
                        numTexts[i].color = numNormalColor;
                    }
                    else
                    {
                        numTexts[i].color = numLackColor;
                    }
                }
                else if (storage.type != EStorageType.Default)
                {
                    if (modifier2 && grids[i].inc != 0)
                    {
                        numTexts[i].text = grids[i].inc.ToString() + " " + grids[i].count.ToString();
                    }
                    else if (grids[i].count > 0)
                    {
                        numTexts[i].text = grids[i].count.ToString();
                    }
                    else
                    {
                        numTexts[i].text = "";
                    }
                    numTexts[i].color = numNormalColor;
                }
                else
                {
                    if (numChgd || modifier1 || modifier2)
                    {
                        if (modifier1)
                        {
                            numTexts[i].text = "id: " + grids[i].itemId;
                        }
                        else if (modifier2 && grids[i].inc != 0)
                        {
                            StringBuilderUtility.WriteKMG(strb, 5, grids[i].count, false);
                            numTexts[i].text = grids[i].inc.ToString() + " " + strb.ToString();
                        }
                        else if (grids[i].stackSize > 1)
                        {
                            StringBuilderUtility.WriteKMG(strb, 5, grids[i].count, false);
                            numTexts[i].text = strb.ToString();
                        }
                        else
                        {
                            // Items whose stackSize is 1 show only the icon, with no number.
                            numTexts[i].text = "";
                        }
                    }
                    numTexts[i].color = numNormalColor;
                }
            }
            else
            {
                // Slots without an item clear their shader entries and hide their label.
                iconIndexArray[i] = 0;
                stateArray[i] = 0;
                DeactiveGridGraphic(i);
            }
        }

        // One upload per call covers all slots.
        iconIndexBuffer.SetData(iconIndexArray);
        stateBuffer.SetData(stateArray);
    }
    /// <summary>
    /// The tip's RectTransform, or null until _OnUpdate has created a tip.
    /// </summary>
    public RectTransform tipRectTrans
    {
        get {
            return tip == null? null: tip.trans;
        }
    }

    /// <summary>
    /// Sorting is allowed only for Default storages or grids marked sortableFilter.
    /// </summary>
    public void OnSort() {
        if (storage.type == EStorageType.Default || this.sortableFilter) {
            storage.Sort(true);
        }
    }
    /// <summary>
    /// Makes this grid the mouse owner that _OnUpdate checks before reporting a hovered slot, and
    /// restarts the hover timer.
    /// </summary>
    public void OnContentMouseEnter(BaseEventData eventData) {
        mouseInTime = 0;
        if (VFInput.mouseInStorage != this)
        {
            VFInput.mouseInStorage = this;
        }
    }

    /// <summary>
    /// Also called with null from _OnClose and on focus loss. Ownership is dropped when this grid
    /// holds it, and dropped regardless of owner when VFInput.onGUI is false.
    /// </summary>
    public void OnContentMouseExit(BaseEventData eventData) {
        mouseInTime = 0;
        mouseOnX = -1;
        mouseOnY = -1;
        if (VFInput.mouseInStorage == this)
        {
            VFInput.mouseInStorage = null;
        }
        if (!VFInput.onGUI) {
            VFInput.mouseInStorage = null;
        }
    }

    /// <summary>
    /// Maps the press to a slot and forwards it with the current shift and control state. Unlike
    /// the hover test it has no dead band, so a press on a slot's edge still counts; nothing
    /// happens while the game is fullscreen-paused.
    /// </summary>
    public void OnContentMouseDown(BaseEventData eventData) {
        if (GameMain.mainPlayer == null || GameMain.isFullscreenPaused) {
            return;
        }
        Vector2 position = Vector2.zero;
        if (UIRoot.ScreenPointIntoRect(Input.mousePosition, contentRect, out position)) {
            int x = Mathf.FloorToInt(position.x / kGridSize);
            int y = Mathf.FloorToInt(-position.y / kGridSize);
            if (x < 0 || x >= colCount) {
                return;
            }
            if (y < 0 || y >= rowCount) {
                return;
            }
            int grid = x + y * colCount;
            // Only pointer events carry a button; other event data is ignored.
            var pEventData = eventData as UnityEngine.EventSystems.PointerEventData;
            if (pEventData != null) {
                OnGridMouseDown(grid, (int)pEventData.button, VFInput.shift, VFInput.control, GameMain.mainPlayer);
            }
        }
    }

    /// <summary>
    /// Releasing the right button applies an open split before the release is mapped to a slot and
    /// forwarded to OnGridMouseUp.
    /// </summary>
    public void OnContentMouseUp(BaseEventData eventData) {
        if (GameMain.mainPlayer == null) {
            return;
        }
        UnityEngine.EventSystems.PointerEventData pEventData = eventData as UnityEngine.EventSystems.PointerEventData;
        if (splitGrid >= 0 && pEventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right) {
            OnGridSplitMouseUp(GameMain.mainPlayer);
        }
        Vector2 position = Vector2.zero;
        if (UIRoot.ScreenPointIntoRect(Input.mousePosition, contentRect, out position)) {
            int x = Mathf.FloorToInt(position.x / kGridSize);
            int y = Mathf.FloorToInt(-position.y / kGridSize);
            if (x < 0 || x >= colCount) {
                return;
            }
            if (y < 0 || y >= rowCount) {
                return;
            }
            int grid = x + y * colCount;
            var pEvent = eventData as UnityEngine.EventSystems.PointerEventData;
            if (pEvent != null) {
                OnGridMouseUp(grid, (int)pEvent.button, VFInput.shift, VFInput.control, GameMain.mainPlayer);
            }
        }
    }

    /// <summary>
    /// Returns the transfer partner from openedStorages: entry 0 pairs with entry 1, and any other
    /// entry pairs with entry 0. With three grids A, B, C in that order, B and C target A and A
    /// targets B. Returns null when fewer than two grids are open or this grid is not in the list.
    /// </summary>
    UIStorageGrid GetOtherStorageGrid() {
        UIStorageGrid result = null;
        Assert.Positive(openedStorages.Count);
        if (openedStorages.Count > 1) {
            int index = openedStorages.IndexOf(this);
            Assert.True(index >= 0 || storage.type == EStorageType.DeliveryFiltered);
            // A grid missing from the list, as a DeliveryFiltered one is, has no partner.
            if (index < 0)
            {
                return null;
            }
            if (index == 0) {
                index = 1;
            }
            else {
                index = 0;
            }
            result = openedStorages[index];
        }

        Assert.True(result != this);
        if (result == this) {
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Same pairing, but when this grid is entry 0 it picks the first later grid whose storage fits
    /// the item: Fuel if HeatValue is positive, Ammo, Bomb and Fighter by the item's flags,
    /// Filtered or DeliveryFiltered if any slot filter equals the item; Default storages are
    /// skipped. If nothing fits or LDB has no such item, entry 1 is used as in the plain overload.
    /// </summary>
    UIStorageGrid GetOtherStorageGrid(int itemId){
        UIStorageGrid result = null;
        Assert.Positive(openedStorages.Count);
        if (openedStorages.Count > 1) {
            int index = openedStorages.IndexOf(this);
            Assert.True(index >= 0 || storage.type == EStorageType.DeliveryFiltered);
            if (index < 0)
            {
                return null;
            }
            if (index == 0) {
                index = 1;
                ItemProto itemProtoCur = LDB.items.Select(itemId);
                if(itemProtoCur != null){
                    // Example: for an item with positive HeatValue and the list [this, a Default
                    // grid, a Fuel grid], the Default grid is skipped and index 2 is chosen.
                    for (int i = 1; i < openedStorages.Count; ++i){
                        EStorageType storageType = openedStorages[i].storage.type;
                        if (storageType == EStorageType.Default){
                            continue;
                        }
                        else if (storageType == EStorageType.Fuel){
                            if(itemProtoCur.HeatValue > 0){
                                index = i;
                                break;
                            }
                            else{
                                continue;
                            }
                        }else if (storageType == EStorageType.Ammo){
                            if(itemProtoCur.isAmmo){
                                index = i;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }else if (storageType == EStorageType.Bomb){
                            if(itemProtoCur.isBomb){
                                index = i;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }else if (storageType == EStorageType.Fighter){
                            if(itemProtoCur.isFighter){
                                index = i;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }else if (storageType == EStorageType.Filtered){
                            bool isSameFilter = false;
                            for (int j = 0; j < openedStorages[i].storage.grids.Length; j++)
                            {
                                if(openedStorages[i].storage.grids[j].filter == itemId){
                                    index = i;
                                    isSameFilter = true;
                                    break;
                                }
                            }
                            if(!isSameFilter){
                                continue;
                            }
                            else{
                                break;
                            }
                        }else if (storageType == EStorageType.DeliveryFiltered){
                            bool isSameFilter = false;
                            for (int j = 0; j < openedStorages[i].storage.grids.Length; j++)
                            {
                                if(openedStorages[i].storage.grids[j].filter == itemId){
                                    index = i;
                                    isSameFilter = true;
                                    break;
                                }
                            }
                            if(isSameFilter){
                                break;
                            }
                        }
                    }
                }

            }
            else {
                index = 0;
            }
            result = openedStorages[index];
        }

        Assert.True(result != this);
        if (result == this) {
            result = null;
        }

        return result;
    }
    /// <summary>
    /// Dispatches one press by button (0 left, 1 right, 2 middle, cast from
    /// PointerEventData.InputButton) and by whether the hand is empty. Left takes, puts or swaps,
    /// bulk-moves to the partner grid with control or shift, or gathers every stack of an item into
    /// the hand. Right opens the split dialog or places one item. Middle toggles slot filters when
    /// editableFilter allows.
    /// </summary>
    void OnGridMouseDown(int grid, int button, bool shift, bool control, Player player) {
        if (button == 0) {
            // An open split dialog blocks further left presses until it is confirmed or closed.
            if (splitGrid >= 0) {
                return;
            }
            // Empty-hand left press. The partner is chosen by the clicked item, so a grid whose
            // type fits that item receives it ahead of entry 1.
            if (player.inhandItemId == 0 || player.inhandItemCount == 0) {
                UIStorageGrid otypeStorageGrid = null;
                if (storage.grids[grid].itemId == 0)
                {
                    otypeStorageGrid = GetOtherStorageGrid();
                }
                else
                {
                    otypeStorageGrid = GetOtherStorageGrid(storage.grids[grid].itemId);
                }
                if (otypeStorageGrid != null) {
                    if (!shift && !control) {
                        // A plain press takes the whole slot into the hand; an empty slot of a
                        // DeliveryFiltered storage is left alone.
                        if (!(storage.type == EStorageType.DeliveryFiltered && player.inhandItemCount == 0 && storage.grids[grid].itemId == 0)) {
                            HandTake(player, grid);
                        }
                        return;
                    }
                    else if (control) {
                        bool anyChanged = false;
                        if(storage.grids[grid].itemId > 0){
                            int itemId = storage.grids[grid].itemId;
                            for (int i = 0; i < storage.grids.Length; i++)
                            {
                                if(storage.grids[i].itemId == itemId){
                                    int itemId_out = 0;
                                    int itemInc_out = 0;
                                    int itemCount_out;
                                    // By the argument order HandTake uses, itemInc_out receives
                                    // the count taken and itemCount_out the inc, and both are
                                    // passed on in that order to AddItemStacked and AddItem. Ammo
                                    // and Fighter slots lose their filter while emptied and get it
                                    // back only when leftovers return.
                                    storage.TakeItemFromGrid(i, ref itemId_out, ref itemInc_out, out itemCount_out);
                                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                                        storage.SetFilter(i, 0);
                                    }
                                    if (itemInc_out > 0 && itemId_out > 0) {

                                        otypeStorageGrid.NotifyBeforeManualChange();

                                        int num6;
                                        int num7;
                                        // num5 is the count the partner accepted and num6 the inc
                                        // left over, so itemCount_out - num6 is the inc that
                                        // moved. Ammo and Fighter partners then have each slot's
                                        // filter set to the item it now holds.
                                        int num5 = otypeStorageGrid.storage.AddItemStacked(itemId_out, itemInc_out, itemCount_out, out num6);
                                        if (num5 > 0){
                                            anyChanged = true;
                                            if (otypeStorageGrid.storage.isPlayerInventory)
                                            {
                                                player.NotifyPackageAddItem(itemId_out, num5, itemCount_out - num6);
                                            }
                                            else{
                                                if(otypeStorageGrid.storage.type == EStorageType.Ammo || otypeStorageGrid.storage.type == EStorageType.Fighter)
                                                    for (int j = 0; j < otypeStorageGrid.storage.size; j++)
                                                    {
                                                        otypeStorageGrid.storage.SetFilter(j, otypeStorageGrid.storage.grids[j].itemId);
                                                    }
                                            }
                                        }
                                        // Leftovers go back into the same source slot, and the
                                        // loop stops at the first stack that did not move
                                        // completely.
                                        if (num5 < itemInc_out)
                                        {
                                            storage.AddItem(itemId_out, itemInc_out - num5, i, 1, num6, out num7);
                                            if(storage.type != EStorageType.Ammo && storage.type != EStorageType.Fighter){
                                                break;
                                            }
                                            else{
                                                storage.SetFilter(i, itemId_out);
                                                break;
                                            }

                                        }
                                    }
                                }
                            }
                        }else{

                            // Sorting packs the source first; then every slot is moved in turn, a
                            // slot the partner rejects entirely is retried on the partner chosen
                            // for its item, and there is no early stop.
                            if (storage.type == EStorageType.Default || this.sortableFilter) {
                                storage.Sort(true);
                            }
                            for (int i = 0; i < storage.grids.Length; i++)
                            {
                                int itemId_out = 0;
                                int itemInc_out = 0;
                                int itemCount_out;
                                storage.TakeItemFromGrid(i, ref itemId_out, ref itemInc_out, out itemCount_out);
                                if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                                    storage.SetFilter(i, 0);
                                }
                                if (itemInc_out > 0 && itemId_out > 0) {

                                    otypeStorageGrid.NotifyBeforeManualChange();

                                    int num6;
                                    int num7;
                                    int num5 = otypeStorageGrid.storage.AddItemStacked(itemId_out, itemInc_out, itemCount_out, out num6);
                                    if (num5 > 0){
                                        anyChanged = true;
                                        if (otypeStorageGrid.storage.isPlayerInventory)
                                        {
                                            player.NotifyPackageAddItem(itemId_out, num5, itemCount_out - num6);
                                        }
                                        else{
                                            if(otypeStorageGrid.storage.type == EStorageType.Ammo || otypeStorageGrid.storage.type == EStorageType.Fighter)
                                                for (int j = 0; j < otypeStorageGrid.storage.size; j++)
                                                {
                                                    otypeStorageGrid.storage.SetFilter(j, otypeStorageGrid.storage.grids[j].itemId);
                                                }
                                        }
                                    }
                                    else{
                                        // The partner chosen here stays in use for the following
                                        // slots.
                                        otypeStorageGrid = GetOtherStorageGrid(itemId_out);
                                        otypeStorageGrid.NotifyBeforeManualChange();

                                        num5 = otypeStorageGrid.storage.AddItemStacked(itemId_out, itemInc_out, itemCount_out, out num6);
                                        if (num5 > 0){
                                            anyChanged = true;
                                            if (otypeStorageGrid.storage.isPlayerInventory)
                                            {
                                                player.NotifyPackageAddItem(itemId_out, num5, itemCount_out - num6);
                                            }
                                            else{
                                                if(otypeStorageGrid.storage.type == EStorageType.Ammo || otypeStorageGrid.storage.type == EStorageType.Fighter)
                                                    for (int j = 0; j < otypeStorageGrid.storage.size; j++)
                                                    {
                                                        otypeStorageGrid.storage.SetFilter(j, otypeStorageGrid.storage.grids[j].itemId);
                                                    }
                                            }
                                        }


                                    }
                                    if (num5 < itemInc_out)
                                    {
                                        storage.AddItem(itemId_out, itemInc_out - num5, i, 1, num6, out num7);
                                        if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                                            storage.SetFilter(i, itemId_out);
                                        }
                                    }
                                }
                            }
                        }
                        // One sound per press, however many stacks moved.
                        if (anyChanged)
                        {
                            VFAudio.Create("transfer-item", null, Vector3.zero, true);
                        }

                        // When nothing could move, control falls back to gathering every stack of
                        // the item into the hand.
                        if(!anyChanged && storage.grids[grid].itemId > 0){
                            int itemId = storage.grids[grid].itemId;
                            for (int i = 0; i < storage.grids.Length; i++)
                            {
                                if(storage.grids[i].itemId == itemId){
                                HandTake(player, i);
                                }
                            }
                            return;
                        }
                    }
                    else if (shift) {
                        // Shift moves only the clicked slot to the partner, and takes it into the
                        // hand instead when nothing moved.
                        bool anyChanged = false;
                        if(storage.grids[grid].itemId > 0){
                            int itemId = 0;
                            int itemInc = 0;
                            int itemCount;
                            storage.TakeItemFromGrid(grid, ref itemId, ref itemInc, out itemCount);
                            if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                                storage.SetFilter(grid, 0);
                            }
                            if (itemInc > 0 && itemId > 0) {

                                otypeStorageGrid.NotifyBeforeManualChange();

                                int num6;
                                int num7;
                                int num5 = otypeStorageGrid.storage.AddItemStacked(itemId, itemInc, itemCount, out num6);
                                if (num5 > 0){
                                    anyChanged = true;
                                    if (otypeStorageGrid.storage.isPlayerInventory)
                                    {
                                        player.NotifyPackageAddItem(itemId, num5, itemCount - num6);
                                    }
                                    else{
                                        if(otypeStorageGrid.storage.type == EStorageType.Ammo || otypeStorageGrid.storage.type == EStorageType.Fighter)
                                            for (int j = 0; j < otypeStorageGrid.storage.size; j++)
                                            {
                                                otypeStorageGrid.storage.SetFilter(j, otypeStorageGrid.storage.grids[j].itemId);
                                            }
                                    }
                                }
                                if (num5 < itemInc)
                                {
                                    storage.AddItem(itemId, itemInc - num5, grid, 1, num6, out num7);
                                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                                        storage.SetFilter(grid, itemId);
                                    }

                                }
                            }
                        }
                        if (anyChanged)
                        {
                            VFAudio.Create("transfer-item", null, Vector3.zero, true);
                        }
                        else
                        {
                            HandTake(player, grid);
                        }
                    }
                }else{
                    // With no partner grid open, presses act on the hand only: plain takes the
                    // slot, control gathers every stack of the item, or sorts when the slot is
                    // empty.
                    if (!control) {
                        if (!(storage.type == EStorageType.DeliveryFiltered && player.inhandItemCount == 0 && storage.grids[grid].itemId == 0)) {
                            HandTake(player, grid);
                            if (player.inhandItemId == 1131)
                            {
                                UIBuildMenu buildMenu = UIRoot.instance.uiGame.buildMenu;
                                buildMenu.currentCategory = 9;
                                buildMenu.SetCurrentCategory(9);
                            }
                        }
                    }else if(storage.grids[grid].itemId > 0){
                        int itemId = storage.grids[grid].itemId;
                        for (int i = 0; i < storage.grids.Length; i++)
                        {
                            if(storage.grids[i].itemId == itemId){
                                HandTake(player, i);
                            }
                        }
                    }
                    else{
                        if (storage.type == EStorageType.Default || this.sortableFilter) {
                            storage.Sort(true);
                        }
                    }
                    if (shift || control) {
                        player.IntendToTransferItems();
                    }
                }
            }
            else {
                // Holding an item: a plain press puts or swaps it via HandPut, shift adds the
                // clicked stack of the same item to the hand, control adds every stack of that
                // item; other combinations do nothing.
                if (!shift && !control) {
                    HandPut(player, grid);
                    return;
                }
                else if (shift) {
                    if (storage.grids[grid].itemId == player.inhandItemId) {
                        HandTake(player, grid);
                        return;
                    }
                }
                else if (control) {
                    if (storage.grids[grid].itemId == player.inhandItemId) {
                        for (int i = 0; i < storage.grids.Length; i++)
                        {
                            if(storage.grids[i].itemId == player.inhandItemId){
                                HandTake(player, i);
                            }
                        }
                        return;
                    }
                }
            }
        }
        else if(button == 1){
            if (splitGrid >= 0) {
                return;
            }
            // A right press with an empty hand on an empty filterable slot clears its filter and
            // redraws.
            if (storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter || (editableFilter && storage.type == EStorageType.Filtered)) {
                if (storage.grids[grid].count == 0 && player.inhandItemId == 0) {
                    storage.SetFilter(grid, 0);
                    OnStorageContentChanged();
                }
            }
            // An id without a count or a count without an id is normalized to an empty hand first.
            if (player.inhandItemId == 0 || player.inhandItemCount == 0) {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
                if(storage.grids[grid].itemId > 0){
                    // A plain right press offers the slot's count in the split dialog; control
                    // offers the total over all stacks of the item, e.g. stacks of 100, 100 and 30
                    // give 230, and sets multiSplit.
                    if (!control) {
                        if (storage.grids[grid].count > 0) {
                            UIRoot.instance.uiGame.OpenGridSplit(storage.grids[grid].itemId, storage.grids[grid].count, Input.mousePosition);
                            splitGrid = grid;
                            return;
                        }
                    }else{
                        int itemId = storage.grids[grid].itemId;
                        int totalCount = 0;
                        for (int i = 0; i < storage.grids.Length; i++)
                        {
                            if(storage.grids[i].itemId == itemId){
                                totalCount += storage.grids[i].count;
                            }
                        }
                        if (totalCount > 0) {
                            UIRoot.instance.uiGame.OpenGridSplit(itemId, totalCount, Input.mousePosition);
                            splitGrid = grid;
                            multiSplit = true;
                            return;
                        }
                    }
                }
            }
            else {
                // Holding an item, a plain right press places one into an empty slot or into a
                // non-full stack of the same item.
                if (!shift && !control) {
                    if (storage.grids[grid].itemId == 0 || (storage.grids[grid].itemId == player.inhandItemId && storage.grids[grid].count < storage.grids[grid].stackSize)) {
                        HandPut(player, grid, 1);
                        return;
                    }
                }
                else {
                    // Shift or control on the same item opens the split for that slot or for all
                    // its stacks; the taken amount is later added to what is already in hand.
                    if (shift) {
                        if (storage.grids[grid].itemId == player.inhandItemId && storage.grids[grid].count > 0) {
                            UIRoot.instance.uiGame.OpenGridSplit(storage.grids[grid].itemId, storage.grids[grid].count, Input.mousePosition);
                            splitGrid = grid;
                            return;
                        }
                    }
                    else if (control && storage.grids[grid].itemId == player.inhandItemId) {
                        int itemId = storage.grids[grid].itemId;
                        int totalCount = 0;
                        for (int i = 0; i < storage.grids.Length; i++)
                        {
                            if(storage.grids[i].itemId == itemId){
                                totalCount += storage.grids[i].count;
                            }
                        }
                        if (totalCount > 0) {
                            UIRoot.instance.uiGame.OpenGridSplit(storage.grids[grid].itemId, totalCount, Input.mousePosition);
                            splitGrid = grid;
                            multiSplit = true;
                            return;
                        }
                    }
                }
            }
        }else if(button == 2){
            // Middle press edits filters only with an empty hand, with editableFilter set, and for
            // Default or Filtered storages. The type is forced to Filtered while editing and set
            // back to Default below when no slot keeps a filter.
            if (player.inhandItemId == 0 && player.inhandItemCount == 0) {
                if (editableFilter && (storage.type == EStorageType.Default || storage.type == EStorageType.Filtered)) {
                    // An occupied slot toggles between filtering its own item and no filter.
                    if (storage.grids[grid].itemId > 0 && storage.grids[grid].count > 0) {
                        storage.type = EStorageType.Filtered;
                        if (storage.grids[grid].filter == 0) {
                            storage.SetFilter(grid, storage.grids[grid].itemId);
                        }
                        else {
                            storage.SetFilter(grid, 0);
                        }
                    }
                    // An empty slot without a filter opens the item picker, whose choice arrives
                    // later in OnFilterItemPickerReturn; an empty slot with a filter has it
                    // cleared.
                    if (storage.grids[grid].count == 0) {
                        storage.type = EStorageType.Filtered;
                        if (storage.grids[grid].filter == 0) {
                            _filter_picking_grid = grid;
                            // Top-left corner of rectTrans in its local space from pivot and size,
                            // e.g. pivot (0.5, 0.5) and size 504 by 254 give (-252, 127), then
                            // mapped into overlay-canvas space.
                            Vector2 v = new Vector2(-rectTrans.pivot.x*rectTrans.sizeDelta.x, (1-rectTrans.pivot.y)*rectTrans.sizeDelta.y);
                            Vector2 v1 = UIRoot.instance.overlayCanvas.transform.InverseTransformPoint(rectTrans.TransformPoint(v));
                            // This local colCount holds the clicked slot's row. From row 10 on,
                            // the picker is moved down one slot height per row past 9, e.g. row 12
                            // lowers it by 150.
                            int colCount = grid / this.colCount;
                            if(colCount >= 10){
                                v1.y -= (colCount-9)*UIStorageGrid.kGridSize;
                            }
                            UIItemPicker.Popup(v1 + filterPickerWindowOffset, OnFilterItemPickerReturn);
                        }
                        else {
                            storage.SetFilter(grid, 0);
                        }
                    }
                    bool theStorageIsSetToFilterType = false;
                    for (int i = 0; i < storage.size; i++)
                    {
                        if(storage.grids[i].filter > 0){
                            theStorageIsSetToFilterType = true;
                            break;
                        }
                    }
                    if(!theStorageIsSetToFilterType){
                        storage.type = EStorageType.Default;
                    }
                    else
                    {
                        storage.type = EStorageType.Filtered;
                    }
                    OnStorageContentChanged();
                }
            }
        }
    }

    /// <summary>
    /// Applies the picked filter only when the slot is empty or already holds the picked item, then
    /// recomputes the storage type as the middle-press handler does. The pending slot is cleared
    /// whether or not a pick was applied.
    /// </summary>
    void OnFilterItemPickerReturn(ItemProto itemProto)
    {   
        if (_filter_picking_grid >= 0 && itemProto != null && storage != null)
        {
            storage.type = EStorageType.Filtered;
            int itemId = storage.grids[_filter_picking_grid].itemId;
            if (storage.grids[_filter_picking_grid].count <= 0 || itemId <= 0 || itemId == itemProto.ID)
            {
                storage.SetFilter(_filter_picking_grid, itemProto.ID);
            }
            bool theStorageIsSetToFilterType = false;
            for (int i = 0; i < storage.size; i++)
            {
                if(storage.grids[i].filter > 0){
                    theStorageIsSetToFilterType = true;
                    break;
                }
            }
            if(!theStorageIsSetToFilterType){
                storage.type = EStorageType.Default;
            }
            else
            {
                storage.type = EStorageType.Filtered;
            }
            OnStorageContentChanged();
        }
        _filter_picking_grid = -1;
    }

    /// <summary>
    /// Moves every slot of this storage into other the same way the control bulk move does,
    /// returning leftovers to their source slots and continuing through all slots; does nothing
    /// when other is null.
    /// </summary>
    public void TransferToOther(UIStorageGrid other, Player player) {
        if(other == null){
            return;
        }
        bool anyChanged = false;
        for (int i = 0; i < storage.grids.Length; i++)
        {
            int itemId = 0;
            int itemInc = 0;
            int itemCount;
            // As in OnGridMouseDown, itemInc is filled in the count position and itemCount in the
            // inc position.
            storage.TakeItemFromGrid(i, ref itemId, ref itemInc, out itemCount);
            if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                storage.SetFilter(i, 0);
            }
            if (itemInc > 0 && itemId > 0) {

                other.NotifyBeforeManualChange();

                int num6;
                int num7;
                int num5 = other.storage.AddItemStacked(itemId, itemInc, itemCount, out num6);
                if (num5 > 0){
                    anyChanged = true;
                    if (other.storage.isPlayerInventory)
                    {
                        player.NotifyPackageAddItem(itemId, num5, itemCount - num6);
                    }
                    else{
                        if(other.storage.type == EStorageType.Ammo || other.storage.type == EStorageType.Fighter)
                            for (int j = 0; j < other.storage.size; j++)
                            {
                                other.storage.SetFilter(j, other.storage.grids[j].itemId);
                            }
                    }
                }
                if (num5 < itemInc)
                {
                    storage.AddItem(itemId, itemInc - num5, i, 1, num6, out num7);
                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                        storage.SetFilter(i, itemId);
                    }
                }
            }
        }
        if (anyChanged)
        {
            VFAudio.Create("transfer-item", null, Vector3.zero, true);
        }
    }

    void OnGridMouseUp(int grid, int button, bool shift, bool control, Player player) {

    }

    /// <summary>
    /// Applies the amount chosen in the split dialog, returned by CloseGridSplit, by taking it into
    /// the hand. NotifyBeforeManualChange is raised even when no split is open.
    /// </summary>
    void OnGridSplitMouseUp(Player player) {
        NotifyBeforeManualChange();
        if (splitGrid >= 0) {
            int num = UIRoot.instance.uiGame.CloseGridSplit();
            if (multiSplit) {
                // A multi split walks slots from last to first and takes from each stack of the
                // item until the amount is covered: with 100 each in slots 2, 5 and 7 and 150
                // chosen, slot 7 gives 100 and slot 5 gives 50. The item is read from splitGrid,
                // and if that slot was emptied meanwhile nothing is taken.
                int grid = storage.size - 1;
                int itemId = storage.grids[splitGrid].itemId;
                if (itemId == 0) {
                    splitGrid = -1;
                    multiSplit = false;
                    return;
                }
                for (; grid >= 0 && num > 0; grid--) {
                    if (storage.grids[grid].itemId != itemId) {
                        continue;
                    }
                    int takeCount = storage.grids[grid].count;
                    if (takeCount > num) {
                        takeCount = num;
                    }
                    // HandTake may take less than asked, so the remainder shrinks by what it
                    // reports.
                    takeCount = HandTake(player, grid, takeCount);
                    num -= takeCount;
                }
            }
            else {
                HandTake(player, splitGrid, num);
            }
        }
        splitGrid = -1;
        multiSplit = false;
    }

    /// <summary>
    /// Moves items from a slot into the hand and returns how many moved. count goes to
    /// TakeItemFromGrid as the requested amount, and the count it reports back is what reaches the
    /// hand. A stack that differs from a non-empty hand is put back and 0 is returned; otherwise
    /// its inc is added to the hand's inc.
    /// </summary>
    int HandTake(Player player, int grid, int count = 0) {
        NotifyBeforeManualChange();

        int itemId = 0;
        int itemInc;
        int itemCount;
        itemCount = count;

        storage.TakeItemFromGrid(grid, ref itemId, ref itemCount, out itemInc);

        if (itemCount > 0 && itemId > 0){

            // A hand holding a different item refuses the stack, which returns to the same slot.
            if (player.inhandItemId > 0 && player.inhandItemCount > 0)
        {
                if (itemId != player.inhandItemId)
            {
                    int num6;
                    storage.AddItem(itemId, itemCount, grid, 1, itemInc, out num6);
                    return 0;
                }
            }
            else{
                // An id or count left alone in the hand is cleared before the stack is added.
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
            }

            // After the normalization above this holds for an empty hand or a hand with the same
            // item.
            if (player.inhandItemId == 0 || player.inhandItemCount == 0 || player.inhandItemId == itemId){
                player.SetHandItemId_Unsafe(itemId);
                player.AddHandItemCount_Unsafe(itemCount);
                player.SetHandItemInc_Unsafe(itemInc + player.inhandItemInc);
            }
            // Ammo and Fighter slots drop their filter once emptied.
            if(storage.type == EStorageType.Ammo && storage.grids[grid].count == 0){
                storage.SetFilter(grid, 0);
            }
            if(storage.type == EStorageType.Fighter && storage.grids[grid].count == 0){
                storage.SetFilter(grid, 0);
            }
        }else{
            // Nothing taken: an inconsistent hand is still normalized to empty.
            if (player.inhandItemId == 0 || player.inhandItemCount == 0){
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
            }
        }
        return itemCount;
    }

    /// <summary>
    /// Puts count items from the hand into a slot, with 0 meaning the whole hand. An empty slot
    /// receives items; an occupied slot with a whole-hand put swaps hand and slot, merging when the
    /// items match; a partial put onto the same item adds to that stack. A partial put onto a
    /// different item does nothing.
    /// </summary>
    void HandPut(Player player, int grid, int count = 0) {
        if (player.inhandItemId == 0 || player.inhandItemCount == 0) {
            player.SetHandItemId_Unsafe(0);
            player.SetHandItemCount_Unsafe(0);
            player.SetHandItemInc_Unsafe(0);
            return;
        }

        NotifyBeforeManualChange();

        // The inc going with the placed items is split off by split_inc, leaving itemCount and
        // itemInc as what stays in hand.
        if (storage.grids[grid].count == 0) {
            count = (count == 0) ? player.inhandItemCount : count;
            if (count > player.inhandItemCount) {
                count = player.inhandItemCount;
            }

            // For Ammo and Fighter the slot's filter is saved and cleared before adding and
            // restored when nothing was accepted; on success every slot's filter is set to the
            // item it holds.
            int filter = storage.grids[grid].filter;
            if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                storage.SetFilter(grid, 0);
            }
            int itemCount =player.inhandItemCount;
            int itemInc = player.inhandItemInc;
            var incTemp= split_inc(ref itemCount, ref itemInc, count);
            int itemInc_out;
            // num5 is the count the storage accepted and itemInc_out the inc it did not take,
            // which returns to the hand with the inc that never left it.
            int num5 = storage.AddItem(player.inhandItemId, count, grid, colCount * rowCount, incTemp, out itemInc_out);
            if (num5 > 0){
                VFAudio vfaudio = VFAudio.Create("transfer-item", null, Vector3.zero, true);
                if (storage.isPlayerInventory){
                    player.NotifyPackageAddItem(player.inhandItemId, num5, incTemp - itemInc_out);
                }
                else{
                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter)
                        for (int j = 0; j < storage.size; j++)
                        {
                            storage.SetFilter(j, storage.grids[j].itemId);
                        }
                }
            }
            else{
                if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                    storage.SetFilter(grid, filter);
                }
            }

            
            // A typed storage that accepted nothing shows a localized rejection tip for its type.
            if(storage.type != EStorageType.Default){
                if(storage.type == EStorageType.Fuel && num5 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入燃料"), true, 0);
                }
                else if(storage.type == EStorageType.Ammo && num5 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入弹药"), true, 0);
                }
                else if(storage.type == EStorageType.Bomb && num5 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入投弹"), true, 0);
                }
                else if(storage.type == EStorageType.Fighter && num5 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入战斗机"), true, 0);
                }
            }


            player.AddHandItemCount_Unsafe(-num5);
            player.SetHandItemInc_Unsafe(itemInc_out + itemInc);
            // Everything was placed, so the hand is cleared.
            if (player.inhandItemCount <= 0) {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
                return;
            }
        }
        else if (count == 0 || count == player.inhandItemCount) {
            // Whole-hand put onto an occupied slot: the slot's stack is lifted into the _off
            // locals first, the whole hand is added, and the result decides between a swap and a
            // rollback.
            int itemId_off = 0;
            int itemCount_off = 0;
            int itemInc_off;
            storage.TakeItemFromGrid(grid, ref itemId_off, ref itemCount_off, out itemInc_off);
            StorageComponent.GRID originalGrid = storage.grids[grid];
            if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                storage.SetFilter(grid, 0);
            }
            int itemInc_out;
            int itemId_onp = player.inhandItemId;
            int itemCount_onp = player.inhandItemCount;
            int itemInc_onp = player.inhandItemInc;

            int num4 = storage.AddItem(itemId_onp, itemCount_onp, grid, colCount * rowCount, itemInc_onp, out itemInc_out);
            if(num4 > 0){
                VFAudio vfaudio = VFAudio.Create("transfer-item", null, Vector3.zero, true);
            }

            if(storage.type != EStorageType.Default){
                if(storage.type == EStorageType.Fuel && num4 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入燃料"), true, 0);
                }
                else if(storage.type == EStorageType.Ammo && num4 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入弹药"), true, 0);
                }
                else if(storage.type == EStorageType.Bomb && num4 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入投弹"), true, 0);
                }
                else if(storage.type == EStorageType.Fighter && num4 == 0){
                    UIRealtimeTip.Popup(Localization.Translate("只能放入战斗机"), true, 0);
                }
            }
            player.AddHandItemCount_Unsafe(-num4);
            player.SetHandItemInc_Unsafe(itemInc_out);
            // Everything was placed: the lifted stack goes into the hand, completing a swap.
            if (player.inhandItemCount <= 0) {
                player.SetHandItemId_Unsafe(itemId_off);
                player.SetHandItemCount_Unsafe(itemCount_off);
                player.SetHandItemInc_Unsafe(itemInc_off);
                //replenishments ordering
                if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                    for (int i = 0; i < storage.size; i++)
                    {
                        storage.SetFilter(i, storage.grids[i].itemId);
                    }
                }
                int num2 = num4;
                int num3 = itemInc_onp - itemInc_out;

                // When the lifted stack is the same item that now sits in the slot, it is added
                // back onto that slot. Example: 30 in the slot, 50 in hand, stack size 100: 50 are
                // placed, the hand gets 30, then those 30 join too, leaving 80 and an empty hand.
                if (itemId_off == storage.grids[grid].itemId && itemId_off != 0)
                {
                    int num6 = storage.AddItem(player.inhandItemId, player.inhandItemCount, grid, 1, player.inhandItemInc, out itemInc_out);
                    num2 += num6;
                    num3 += player.inhandItemInc - itemInc_out;
                    player.AddHandItemCount_Unsafe(-num6);
                    player.SetHandItemInc_Unsafe(itemInc_out);
                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                        for (int j = 0; j < storage.size; j++)
                        {
                            storage.SetFilter(j, storage.grids[j].itemId);
                        }
                    }
                    if (player.inhandItemCount <= 0)
                    {
                        player.SetHandItemId_Unsafe(0);
                        player.SetHandItemCount_Unsafe(0);
                        player.SetHandItemInc_Unsafe(0);
                    }
                }

                

                // For the player inventory the net change is reported: the whole added amount for
                // a different item, or that amount minus the lifted stack when the items match.
                if (storage.isPlayerInventory)
                {
                    if (itemId_onp != itemId_off)
                    {
                        player.NotifyPackageAddItem(itemId_onp, num2, num3);
                        return;
                    }
                    player.NotifyPackageAddItem(itemId_onp, num2 - itemCount_off, num3 - itemInc_off);
                    return;
                }
            }
            else
            {
                // Not everything was placed. For the same item the lifted stack simply rejoins the
                // hand.
                if (itemId_off == player.inhandItemId)
                {
                    player.AddHandItemCount_Unsafe(itemCount_off);
                    player.SetHandItemInc_Unsafe(player.inhandItemInc + itemInc_off);
                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                        for (int j = 0; j < storage.size; j++)
                        {
                            storage.SetFilter(j, storage.grids[j].itemId);
                        }
                        return;
                    }
                }
                else
                {
                    // For a different item, whatever part of the hand landed in the slot is taken
                    // back into the hand and the lifted stack is restored, undoing the swap.
                    int num = 0;
                    int num2 = 0;
                    int num3;
                    storage.TakeItemFromGrid(grid, ref num, ref num2, out num3);
                    if(storage.type == EStorageType.Default){
                        Assert.True(num == player.inhandItemId);
                    }
                    player.AddHandItemCount_Unsafe(num2);
                    player.SetHandItemInc_Unsafe(player.inhandItemInc + num3);


                    int num7;
                    int num5 = storage.AddItem(itemId_off, itemCount_off, grid, 1, itemInc_off, out num7);
                    Assert.True(itemCount_off == num5);
                    if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                        for (int j = 0; j < storage.size; j++)
                        {
                            storage.SetFilter(j, storage.grids[j].itemId);
                        }
                        return;
                    }
                }
            }
        }
        else if (player.inhandItemId == storage.grids[grid].itemId) {
            // Partial put onto a stack of the same item, as with a one-item right press.
            count = (count == 0) ? player.inhandItemCount : count;
            if (count > player.inhandItemCount) {
                count = player.inhandItemCount;
            }
            int num4 = player.inhandItemCount;
            var incTemp = player.inhandItemInc;
            // num4 first holds the hand count for split_inc, then receives the inc AddItem left
            // over; incTemp holds the inc that stayed in hand, and both return to the hand.
            var split_inc_value = split_inc(ref num4, ref incTemp, count);
            int num5 = storage.AddItem(player.inhandItemId, count, grid, colCount * rowCount, split_inc_value, out num4);
            if (storage.isPlayerInventory)
            {
                player.NotifyPackageAddItem(player.inhandItemId, num5, split_inc_value - num4);
            }
            if (num5 > 0){
                VFAudio vfaudio = VFAudio.Create("transfer-item", null, Vector3.zero, true);
                if(storage.type == EStorageType.Ammo || storage.type == EStorageType.Fighter){
                    for (int j = 0; j < storage.size; j++)
                    {
                        storage.SetFilter(j, storage.grids[j].itemId);
                    }
                }
            }

            

            player.AddHandItemCount_Unsafe(-num5);
            player.SetHandItemInc_Unsafe(num4 + incTemp);
            if (player.inhandItemCount <= 0) {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
            }
        }         
    }

    /// <summary>
    /// Splits the inc m of n items when p of them are taken: returns the inc that goes with the p
    /// items and leaves n as the items kept and m as their inc. The remainder m mod n stays with
    /// the kept items, one per item, and only its excess goes with the taken ones. Example: n 10, m
    /// 29, p 4: base 2, remainder 9, the 6 kept items keep 6 of it, so 8 + 3 = 11 is returned and m
    /// becomes 18. n must be positive.
    /// </summary>
    int split_inc(ref int n, ref int m, int p){
        int itemInc = m / n;
        int remainInc = m - itemInc * n;
        n = n - p;
        remainInc -= n;
        itemInc = remainInc  > 0 ? itemInc * p + remainInc : itemInc * p;
        m = m - itemInc;
        return itemInc;
    }

    /// <summary>
    /// Raised before the edits that HandTake, HandPut and the split make on this grid, and on a
    /// partner grid before items are moved into it.
    /// </summary>
    public event System.Action beforeManualChange;

    /// <summary>
    /// Public so a grid moving items into another grid can notify that grid's subscribers.
    /// </summary>
    public void NotifyBeforeManualChange()
    {
        if (beforeManualChange != null)
        {
            beforeManualChange();
        }
    }
}
