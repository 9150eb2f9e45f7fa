/*
 * Runs a popup with two item grids. In the first, each item cycles through three pick-filter
 * states. In the second, items that enemies can drop are toggled between allowed and banned. When
 * the window opens, the player's pick filters and the trash system's drop bans are copied into
 * local collections, clicks edit only those copies, and _OnClose writes them back. Both grids are
 * drawn by a shader on one RawImage: RefreshIcons fills parallel per-cell arrays, and
 * SetBufferData uploads two of them to compute buffers every frame. _OnUpdate hit-tests the
 * pointer into a cell, shows an item tip and, on the drop grid, a computed drop-rate panel, and
 * closes the window on a press outside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UILootFilter : ManualBehaviour
{
    /// <summary>
    /// Opens the shared instance at pos. It returns without doing anything if the UI root is
    /// missing, the window isn't initialised, or the window is already open, so a second call while
    /// open neither moves nor reconfigures it. SetShowDropOnly must run before _Open because
    /// _OnOpen reads showDropOnly and currentType to choose the grid. The position is applied after
    /// opening.
    /// </summary>
    public static void Popup(Vector2 pos, bool _showDropOnly = false)
    {
        if (UIRoot.instance == null)
        {
            return;
        }
        UILootFilter uilootFilter = UIRoot.instance.uiGame.lootFilter;
        if (!uilootFilter.inited || uilootFilter.active)
        {
            return;
        }
        if (_showDropOnly)
        {
            uilootFilter.SetShowDropOnly();
        }
        uilootFilter._Open();
        uilootFilter.filterTrans.anchoredPosition = pos;
    }

    /// <summary>
    /// Closes the shared instance if it is open, which commits the staged filters through _OnClose.
    /// It then resets the static showAll flag, so the next opening applies the unlock and can-drop
    /// checks again. Closing by an outside press in _OnUpdate calls _Close directly and leaves
    /// showAll unchanged.
    /// </summary>
    public static void Close()
    {
        if (UIRoot.instance == null)
        {
            return;
        }
        UILootFilter uilootFilter = UIRoot.instance.uiGame.lootFilter;
        if (!uilootFilter.active)
        {
            return;
        }
        uilootFilter._Close();
        showAll = false;
    }

    /// <summary>
    /// Returns false rather than throwing when there is no UI root.
    /// </summary>
    public static bool isOpened
    {
        get
        {
            return !(UIRoot.instance == null) && UIRoot.instance.uiGame.lootFilter.active;
        }
    }

    /// <summary>
    /// The data object given at init, viewed as GameData; this is null if it is of another type.
    /// The tip, icon and settings methods all dereference it.
    /// </summary>
    private GameData gameData
    {
        get
        {
            return this.data as GameData;
        }
    }

    /// <summary>
    /// Allocates everything once per window life. This covers a private copy of the icon material,
    /// so that the buffer and grid settings stay on this image. It also covers 130-entry arrays
    /// with matching compute buffers of 4-byte (one uint) entries, one label per cell, and pointer
    /// hooks on the icon image, which is the only hit surface for both grids.
    /// </summary>
    protected override void _OnCreate()
    {
        this.iconMat = UnityEngine.Object.Instantiate<Material>(this.iconImage.material);
        this.iconImage.material = this.iconMat;
        this.indexArray = new uint[130];
        this.stateArray = new uint[this.indexArray.Length];
        this.indexBuffer = new ComputeBuffer(this.indexArray.Length, 4);
        this.stateBuffer = new ComputeBuffer(this.indexArray.Length, 4);
        this.protoArray = new ItemProto[130];
        this.autoPickTexts = new Text[130];
        for (int i = 0; i < this.autoPickTexts.Length; i++)
        {
            this.CreateGridText(i);
        }
        this.pickFilters = new Dictionary<int, int>();
        this.dropBans = new HashSet<int>();
        // These data values become the type argument of OnTypeButtonClick: 0 selects the pick grid
        // and 1 selects the drop grid.
        this.typeButton1.data = 0;
        this.typeButton2.data = 1;
        // Pointer-down toggles the hovered cell. Enter and exit only control whether
        // TestMouseIndex looks for a cell at all.
        this.eventTrigger = this.iconImage.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = null;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(new UnityAction<BaseEventData>(this.OnBoxMouseDown));
        this.eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener(new UnityAction<BaseEventData>(this.OnBoxMouseEnter));
        this.eventTrigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener(new UnityAction<BaseEventData>(this.OnBoxMouseExit));
        this.eventTrigger.triggers.Add(entry);
        this.SetMaterialProps();
    }

    /// <summary>
    /// Releases both compute buffers explicitly because they hold GPU memory. Also destroys the
    /// material copy and the tip object this window created.
    /// </summary>
    protected override void _OnDestroy()
    {
        if (this.screenTip != null)
        {
            UnityEngine.Object.Destroy(this.screenTip.gameObject);
            this.screenTip = null;
        }
        UnityEngine.Object.Destroy(this.iconMat);
        this.iconMat = null;
        this.indexArray = null;
        this.stateArray = null;
        this.protoArray = null;
        this.indexBuffer.Release();
        this.indexBuffer = null;
        this.stateBuffer.Release();
        this.stateBuffer = null;
        this.autoPickTexts = null;
        this.pickFilters = null;
        this.dropBans = null;
    }

    /// <summary>
    /// Starts each session with empty grids and binds the icon atlas texture from GameMain.iconSet.
    /// </summary>
    protected override bool _OnInit()
    {
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.stateArray, 0, this.stateArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
        this.iconImage.texture = GameMain.iconSet.texture;
        return true;
    }

    protected override void _OnFree()
    {
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.stateArray, 0, this.stateArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
    }

    protected override void _OnRegEvent()
    {
        this.typeButton1.onClick += this.OnTypeButtonClick;
        this.typeButton2.onClick += this.OnTypeButtonClick;
        this.pickAllButton.onClick += this.OnPickAllButtonClick;
        this.dropAllButton.onClick += this.OnDropAllButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        this.typeButton1.onClick -= this.OnTypeButtonClick;
        this.typeButton2.onClick -= this.OnTypeButtonClick;
        this.pickAllButton.onClick -= this.OnPickAllButtonClick;
        this.dropAllButton.onClick -= this.OnDropAllButtonClick;
    }

    /// <summary>
    /// Order matters here. The filter copies are loaded before OnTypeButtonClick, whose
    /// RefreshIcons reads them to set cell states. The arrays are cleared first so no cells from an
    /// earlier opening reach the buffers. A drop-only popup forces the drop grid; otherwise the
    /// grid chosen last time is kept, because currentType is not reset on close.
    /// </summary>
    protected override void _OnOpen()
    {
        this.GetFilterSettings();
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.stateArray, 0, this.stateArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
        if (this.showDropOnly)
        {
            this.currentType = 1;
        }
        this.iconImage.texture = GameMain.iconSet.texture;
        this.OnTypeButtonClick(this.currentType);
        this.SetBufferData();
        this.SetMaterialProps();
        this.RefreshWindow();
        this.mouseInBox = false;
        this.hoveredIndex = -1;
    }

    /// <summary>
    /// Commits the staged edits to the game first, then hides both tips and resets the hover and
    /// drop-only state. Zeroing the cached item id makes the next drop-rate panel rebuild.
    /// </summary>
    protected override void _OnClose()
    {
        this.ApplyFilterSettings();
        if (this.screenTip != null)
        {
            this.screenTip.gameObject.SetActive(false);
        }
        this.dropRateTipTrans.gameObject.SetActive(false);
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.stateArray, 0, this.stateArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
        this.mouseInBox = false;
        this.hoveredIndex = -1;
        this.showDropOnly = false;
        this.showingDropRateItemId = 0;
        this.showingPlanetAstroId = 0;
        this.showingItemDropEnabled = false;
    }

    /// <summary>
    /// Runs each frame in this order: resolve the hovered cell, upload the cell arrays, run the tip
    /// logic, then check for an outside press. The item tip appears once the pointer has rested on
    /// filled cells longer than showTipsDelay. mouseInTime resets only when no item is hovered, so
    /// moving between filled cells keeps the tip up and just retargets it.
    /// </summary>
    protected override void _OnUpdate()
    {
        this.TestMouseIndex();
        this.SetBufferData();
        if (this.showTips)
        {
            int column = -1;
            int row = -1;
            int itemId = 0;
            if (this.hoveredIndex >= 0)
            {
                // Converts the cell index to grid coordinates. For example, index 30 gives column
                // 30 % 14 = 2 and row 30 / 14 = 2.
                itemId = ((this.protoArray[this.hoveredIndex] == null) ? 0 : this.protoArray[this.hoveredIndex].ID);
                column = this.hoveredIndex % colCount;
                row = this.hoveredIndex / colCount;
            }
            ItemProto itemProto = (itemId == 0) ? null : LDB.items.Select(itemId);
            if (itemProto != null)
            {
                this.mouseInTime += Time.deltaTime;
                if (this.mouseInTime > this.showTipsDelay)
                {
                    if (this.screenTip == null)
                    {
                        this.screenTip = UIItemTip.Create(itemId, this.tipAnchor, new Vector2((float)(column * kGridSize + 15), (float)(-row * kGridSize - 50)), this.iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
                    }
                    // Tip offset in pixels from the grid origin. The pick grid places the tip 15
                    // right of and 50 below the cell's corner; the drop grid places it 50 right
                    // and one cell (46) below. For column 2, row 1 on the drop grid this gives
                    // (142, -92).
                    Vector2 position = (this.currentType == 0) ? new Vector2((float)(column * kGridSize + 15), (float)(-row * kGridSize - 50)) : new Vector2((float)(column * kGridSize + 50), (float)(-row * kGridSize - kGridSize));
                    // SetTip is called only when the tip becomes visible or the hovered item
                    // changes, not on every frame.
                    if (!this.screenTip.gameObject.activeSelf)
                    {
                        this.screenTip.gameObject.SetActive(true);
                        this.screenTip.SetTip(itemId, this.tipAnchor, position, this.iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
                    }
                    else if (this.screenTip.showingItemId != itemId)
                    {
                        this.screenTip.SetTip(itemId, this.tipAnchor, position, this.iconImage.transform, 0, 0, UIButton.ItemTipType.Other, false, false, false, true);
                    }
                    // The drop-rate panel exists only on the drop grid and is placed at the item
                    // tip's position. Switching to the pick grid while the panel is showing hides
                    // it.
                    if (!this.dropRateTipTrans.gameObject.activeSelf)
                    {
                        if (this.currentType == 1)
                        {
                            int astroId = (this.gameData.localPlanet != null) ? this.gameData.localPlanet.astroId : 0;
                            float techMultiplier = this.gameData.history.enemyDropScale;
                            bool dropEnabled = !this.dropBans.Contains(itemId);
                            this.dropRateTipTrans.gameObject.SetActive(true);
                            this.SetDropRateTip(itemId, itemProto, this.screenTip.trans.anchoredPosition, techMultiplier, astroId, dropEnabled);
                        }
                    }
                    else if (this.currentType == 0)
                    {
                        this.dropRateTipTrans.gameObject.SetActive(false);
                    }
                    else if (this.showingDropRateItemId != itemId || this.showingPlanetAstroId != ((this.gameData.localPlanet != null) ? this.gameData.localPlanet.astroId : 0) || Mathf.Abs(this.showingTechMultiplier - this.gameData.history.enemyDropScale) > 0.01f || this.showingItemDropEnabled != !this.dropBans.Contains(itemId))
                    {
                        // The panel is rebuilt only when something it shows has changed: the item,
                        // the local planet (0 in space), the enemy drop scale by more than 0.01,
                        // or the item's ban state after a click.
                        this.SetDropRateTip(itemId, itemProto, this.screenTip.trans.anchoredPosition, this.gameData.history.enemyDropScale, (this.gameData.localPlanet != null) ? this.gameData.localPlanet.astroId : 0, !this.dropBans.Contains(itemId));
                    }
                }
            }
            else
            {
                // No filled cell is hovered, so the delay is reset and both tips are hidden. The
                // tip's showingItemId is zeroed as it hides.
                if (this.mouseInTime > 0f)
                {
                    this.mouseInTime = 0f;
                }
                if (this.screenTip != null)
                {
                    this.screenTip.showingItemId = 0;
                    this.screenTip.gameObject.SetActive(false);
                }
                if (this.dropRateTipTrans.gameObject.activeSelf)
                {
                    this.dropRateTipTrans.gameObject.SetActive(false);
                }
            }
        }
        // A press of any mouse button outside both the window and buttonRect closes the window,
        // which commits the filters through _OnClose. Presses inside buttonRect leave it open.
        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
        {
            Camera worldCamera = UIRoot.instance.overlayCanvas.worldCamera;
            bool inButton = RectTransformUtility.RectangleContainsScreenPoint(this.buttonRect, Input.mousePosition, worldCamera);
            if (!RectTransformUtility.RectangleContainsScreenPoint(this.filterTrans, Input.mousePosition, worldCamera) && !inButton)
            {
                this._Close();
            }
        }
    }

    /// <summary>
    /// Passes the shader both buffers and the grid shape. _Grid holds 14 columns and 8 rows for the
    /// pick grid or 9 rows for the drop grid, plus fixed 0.04 values; _Rect holds fixed cell ratio
    /// and scale constants. Rerun this whenever currentType changes so the row count matches the
    /// buffer layout.
    /// </summary>
    private void SetMaterialProps()
    {
        this.iconMat.SetBuffer("_IndexBuffer", this.indexBuffer);
        this.iconMat.SetBuffer("_StateBuffer", this.stateBuffer);
        float cellRatio = 0.06521739f;
        float cellScale = 1.15f;
        int rowCount = (this.currentType == 0) ? 8 : 9;
        Vector4 gridVec = new Vector4((float)colCount, (float)rowCount, 0.04f, 0.04f);
        Vector4 rectVec = new Vector4(cellRatio, cellRatio, cellScale, cellScale);
        this.iconMat.SetVector("_Grid", gridVec);
        this.iconMat.SetVector("_Rect", rectVec);
    }

    /// <summary>
    /// Copies all 130 entries of both arrays to the GPU. It is called every frame from _OnUpdate
    /// and again after each edit.
    /// </summary>
    private void SetBufferData()
    {
        this.indexBuffer.SetData(this.indexArray);
        this.stateBuffer.SetData(this.stateArray);
    }

    /// <summary>
    /// Fills in and lays out the drop-rate panel for one item. Worked example for an unlocked item
    /// with EnemyDropRange.y 0.01, EnemyDropLevel 2 and EnemyDropCount 1, on Normal level with both
    /// multipliers at 1: dropRate is 0.03. dropCount is (1 + 0.2) * 1 * 2 = 2.4, and dropCountMax
    /// is 2 * 1 * 2 = 4. outputRate is 900 * 0.8 * 0.03 * 2.4 = 51.84, and outputRateMax is 86.4,
    /// shown as 51.8 and 86.4 per minute.
    /// </summary>
    private void SetDropRateTip(int itemId, ItemProto proto, Vector2 position, float techMultiplier, int astroId, bool dropEnabled)
    {
        float dropRate = proto.EnemyDropRange.y * 3f;
        float dropCount = (1f + (float)proto.EnemyDropLevel * 0.1f) * (float)proto.EnemyDropCount * 2f;
        float dropCountMax = 2f * (float)proto.EnemyDropCount * 2f;
        float dropMultiplier = this.gameData.gameDesc.enemyDropMultiplier;
        // Item ids 5200 through 5209 ignore the game's drop multiplier and use 1. Their multiplier
        // value and label are drawn in the disabled colour.
        bool fixedMultiplier = itemId >= 5200 && itemId <= 5209;
        if (fixedMultiplier)
        {
            dropMultiplier = 1f;
        }
        float aggressiveFactor;
        float growthFactor = Mathf.Pow(this.gameData.history.combatSettings.growthSpeedFactor / 2f, 0.4f);
        growthFactor = 1f;
        // Any aggressive level other than Normal, Sharp or Rampage takes the 0.5 factor.
        switch (this.gameData.history.combatSettings.aggressiveLevel)
        {
            case EAggressiveLevel.Normal:
                aggressiveFactor = 0.8f * growthFactor;
                break;
            case EAggressiveLevel.Sharp:
                aggressiveFactor = 1f * growthFactor;
                break;
            case EAggressiveLevel.Rampage:
                aggressiveFactor = 1.2f * growthFactor;
                break;
            default:
                aggressiveFactor = 0.5f * growthFactor;
                break;
        }
        float outputRate = 900f * aggressiveFactor * dropRate * dropCount * dropMultiplier * techMultiplier;
        float outputRateMax = 900f * aggressiveFactor * dropRate * dropCountMax * dropMultiplier * techMultiplier;
        // Locked items are shown at 40% of the computed rates, so 51.84 becomes 20.74. The locked
        // row is then shown and the output rows move down 20 pixels, which is why both branches
        // set all seven y positions.
        bool itemLocked = false;
        if (!this.gameData.history.ItemUnlocked(itemId))
        {
            itemLocked = true;
        }
        if (itemLocked)
        {
            outputRate *= 0.4f;
            outputRateMax *= 0.4f;
            this.itemLockedTitleText.gameObject.SetActive(true);
            this.itemLockedText.gameObject.SetActive(true);
            this.outputRateTitleText.rectTransform.anchoredPosition = new Vector2(this.outputRateTitleText.rectTransform.anchoredPosition.x, -134f);
            this.outputRateText.rectTransform.anchoredPosition = new Vector2(this.outputRateText.rectTransform.anchoredPosition.x, -134f);
            this.outputRateLabelText.rectTransform.anchoredPosition = new Vector2(this.outputRateLabelText.rectTransform.anchoredPosition.x, -134f);
            this.outputRateMaxText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxText.rectTransform.anchoredPosition.x, -134f);
            this.outputRateMaxLabelText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxLabelText.rectTransform.anchoredPosition.x, -134f);
            this.outputRateMaxCurrentText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxCurrentText.rectTransform.anchoredPosition.x, -154f);
            this.outputRateMaxCurrentLabelText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxCurrentLabelText.rectTransform.anchoredPosition.x, -154f);

        }
        else
        {
            this.itemLockedTitleText.gameObject.SetActive(false);
            this.itemLockedText.gameObject.SetActive(false);
            this.outputRateTitleText.rectTransform.anchoredPosition = new Vector2(this.outputRateTitleText.rectTransform.anchoredPosition.x, -114f);
            this.outputRateText.rectTransform.anchoredPosition = new Vector2(this.outputRateText.rectTransform.anchoredPosition.x, -114f);
            this.outputRateLabelText.rectTransform.anchoredPosition = new Vector2(this.outputRateLabelText.rectTransform.anchoredPosition.x, -114f);
            this.outputRateMaxText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxText.rectTransform.anchoredPosition.x, -114f);
            this.outputRateMaxLabelText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxLabelText.rectTransform.anchoredPosition.x, -114f);
            this.outputRateMaxCurrentText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxCurrentText.rectTransform.anchoredPosition.x, -134f);
            this.outputRateMaxCurrentLabelText.rectTransform.anchoredPosition = new Vector2(this.outputRateMaxCurrentLabelText.rectTransform.anchoredPosition.x, -134f);
        }
        // The title is the item name plus a translated suffix, with a further translated note in
        // parentheses while the item is banned.
        this.dropRateTitleText.text = proto.name + " " + Localization.Translate("掉落");
        if (!dropEnabled)
        {
            Text text = this.dropRateTitleText;
            text.text = text.text + " (" + Localization.Translate("已禁用") + ")";
        }
        this.dropRateText.text = (dropRate * 100f).ToString("0.00") + "%";
        this.dropCountText.text = dropCount.ToString();
        this.dropCountMaxText.text = dropCountMax.ToString();
        this.dropMultiplierText.text = dropMultiplier.ToString("0.0") + "x";
        this.techMultiplierText.text = techMultiplier.ToString("0.00") + "x";
        this.outputRateText.text = outputRate.ToString("0.0") + " / min";
        this.outputRateMaxText.text = outputRateMax.ToString("0.0") + " / min";
        // Any output text width beyond 50 pixels shifts the later columns and widens the panel by
        // the same amount. For example, a preferred width of 70 shifts them by 20, while widths of
        // 50 or less shift nothing.
        float extraWidth1 = this.outputRateText.preferredWidth - 50f;
        if (extraWidth1 < 0f)
        {
            extraWidth1 = 0f;
        }
        float extraWidth2 = this.outputRateText.preferredWidth - 50f;
        if (extraWidth2 < 0f)
        {
            extraWidth2 = 0f;
        }
        bool planetLimited = false;
        // The per-planet line is considered only on a planet (non-zero astroId). The required mask
        // is the theme's EigenBit plus bit 24 (16777216), and the item counts as limited when its
        // mask table entry lacks either bit. Without a theme proto the mask is 0, the test passes,
        // and no limit is shown.
        if (astroId != 0)
        {
            int planetMask = 0;
            ThemeProto themeProto = LDB.themes.Select((int)this.gameData.localPlanet.theme);
            if (themeProto != null)
            {
                planetMask = (1 << themeProto.EigenBit | 16777216);
            }
            if ((ItemProto.enemyDropMaskTable[itemId] & planetMask) != planetMask)
            {
                planetLimited = true;
            }
        }
        // Limited items get an extra line with the rate and maximum output scaled by their ratio
        // from enemyDropMaskRatioTable, and the panel grows by 20 pixels. A locked item adds
        // another 20, so the height is 140, 160 or 180.
        float tipHeight;
        if (planetLimited)
        {
            float maskRatio = ItemProto.enemyDropMaskRatioTable[itemId];
            float currentDropRate = dropRate * maskRatio;
            float currentOutputRateMax = outputRateMax * maskRatio;
            this.dropRateCurrentLabelText.text = Localization.Translate("当前行星括号");
            this.dropRateCurrentText.text = (currentDropRate * 100f).ToString("0.00") + "%";
            this.outputRateMaxCurrentLabelText.text = Localization.Translate("当前行星括号");
            this.outputRateMaxCurrentText.text = currentOutputRateMax.ToString("0.0") + " / min";
            tipHeight = (itemLocked ? 180f : 160f);
        }
        else
        {
            // Empty strings blank the per-planet line when the item isn't limited here.
            this.dropRateCurrentLabelText.text = "";
            this.dropRateCurrentText.text = "";
            this.outputRateMaxCurrentLabelText.text = "";
            this.outputRateMaxCurrentText.text = "";
            tipHeight = (itemLocked ? 160f : 140f);
        }
        // Widens the panel when the wider of these two labels exceeds 64 pixels. This value isn't
        // clamped at zero, so narrower labels make the panel narrower.
        float extraWidth3 = Mathf.Max(this.dropRateCurrentLabelText.preferredWidth, this.dropCountMaxLabelText.preferredWidth) - 64f;
        this.dropRateTipColumn2Trans.anchoredPosition = new Vector2(265f + extraWidth1, this.dropRateTipColumn2Trans.anchoredPosition.y);
        this.dropRateTipColumn3Trans.anchoredPosition = new Vector2(320f + extraWidth1 + extraWidth2, this.dropRateTipColumn2Trans.anchoredPosition.y);
        this.dropRateTipTrans.sizeDelta = new Vector2(362f + extraWidth1 + extraWidth2 + extraWidth3, tipHeight);
        // The panel is moved under the shared item tip root, keeping its world position, before
        // its anchored position is set. The position therefore lands in the same space as the item
        // tip's position passed in.
        this.dropRateTipTrans.SetParent(UIRoot.instance.itemTipTransform, true);
        this.dropRateTipTrans.anchoredPosition = position;
        // These values record what the panel now shows, so _OnUpdate can tell when a rebuild is
        // needed.
        this.showingDropRateItemId = itemId;
        this.showingPlanetAstroId = astroId;
        this.showingTechMultiplier = techMultiplier;
        this.showingItemDropEnabled = dropEnabled;
        // Banned items draw every value in the disabled colour. Allowed items use the enable
        // colours, except the fixed-multiplier case.
        if (dropEnabled)
        {

            this.dropRateTitleText.color = this.titleEnableColor;
            this.dropRateText.color = this.valueEnableColor1;
            this.dropRateCurrentText.color = this.valueEnableColor1;
            this.dropCountText.color = this.valueEnableColor1;
            this.dropCountMaxText.color = this.valueEnableColor1;
            this.dropMultiplierText.color = (fixedMultiplier ? this.valueDisableColor : this.valueEnableColor1);
            this.dropMultiplierLabelText.color = (fixedMultiplier ? this.valueDisableColor : this.labelNormalColor);
            this.techMultiplierText.color = this.valueEnableColor1;
            this.itemLockedTitleText.color = this.valueEnableColor3;
            this.itemLockedText.color = this.valueEnableColor3;
            this.outputRateText.color = this.valueEnableColor2;
            this.outputRateMaxText.color = this.valueEnableColor2;
            this.outputRateMaxCurrentText.color = this.valueEnableColor2;
        }
        else
        {
            this.dropRateTitleText.color = this.titleDisableColor;
            this.dropRateText.color = this.valueDisableColor;
            this.dropRateCurrentText.color = this.valueDisableColor;
            this.dropCountText.color = this.valueDisableColor;
            this.dropCountMaxText.color = this.valueDisableColor;
            this.dropMultiplierText.color = this.valueDisableColor;
            this.dropMultiplierLabelText.color = (fixedMultiplier ? this.valueDisableColor : this.labelNormalColor);
            this.techMultiplierText.color = this.valueDisableColor;
            this.itemLockedTitleText.color = this.labelNormalColor;
            this.itemLockedText.color = this.valueDisableColor;
            this.outputRateText.color = this.valueDisableColor;
            this.outputRateMaxText.color = this.valueDisableColor;
            this.outputRateMaxCurrentText.color = this.valueDisableColor;
        }
    }

    /// <summary>
    /// Switches the window frame between the two grids: backgrounds, content height, window size
    /// and texts. Content height is one cell per row, 8 * 46 = 368 for the pick grid and 9 * 46 =
    /// 414 for the drop grid. In drop-only mode the type buttons and the pick-all button are
    /// hidden, the title font grows, and typeButton2Rt moves up 13 pixels.
    /// </summary>
    private void RefreshWindow()
    {
        if (this.currentType == 0)
        {
            this.bgPickTrans.gameObject.SetActive(true);
            this.bgDropTrans.gameObject.SetActive(false);
            this.contentTrans.sizeDelta = new Vector2(this.contentTrans.sizeDelta.x, 368f);
            this.contentTrans.anchoredPosition = new Vector2(0f, this.contentTrans.anchoredPosition.y);
            this.filterTrans.sizeDelta = new Vector2(692f, 536f);
            this.tipText.text = Localization.Translate("拾取筛选提示");
            this.titleText.text = Localization.Translate("拾取筛选");
            this.titleText.fontSize = 16;
            this.typeButton1.gameObject.SetActive(true);
            this.typeButton2.gameObject.SetActive(true);
            this.pickAllButton.gameObject.SetActive(true);
            this.typeButton2Rt.anchoredPosition = new Vector2(-21f, -102f);
            return;
        }
        this.bgPickTrans.gameObject.SetActive(false);
        this.bgDropTrans.gameObject.SetActive(true);
        this.contentTrans.sizeDelta = new Vector2(this.contentTrans.sizeDelta.x, 414f);
        this.contentTrans.anchoredPosition = new Vector2(20f, this.contentTrans.anchoredPosition.y);
        this.filterTrans.sizeDelta = new Vector2(728f, 582f);
        this.tipText.text = Localization.Translate("掉落筛选提示");
        this.titleText.text = Localization.Translate("掉落筛选");
        this.titleText.fontSize = (this.showDropOnly ? 20 : 16);
        this.typeButton1.gameObject.SetActive(!this.showDropOnly);
        this.typeButton2.gameObject.SetActive(!this.showDropOnly);
        this.pickAllButton.gameObject.SetActive(!this.showDropOnly);
        this.typeButton2Rt.anchoredPosition = (this.showDropOnly ? new Vector2(-21f, -89f) : new Vector2(-21f, -102f));
    }

    /// <summary>
    /// Rebuilds all three cell arrays and the labels from the item table for the current grid.
    /// Cells with no item keep index 0, state 0 and a null proto; TestMouseIndex relies on the null
    /// proto to skip empty cells.
    /// </summary>
    private void RefreshIcons()
    {
        Array.Clear(this.indexArray, 0, this.indexArray.Length);
        Array.Clear(this.stateArray, 0, this.stateArray.Length);
        Array.Clear(this.protoArray, 0, this.protoArray.Length);
        int rowCount = (this.currentType == 0) ? 8 : 9;
        GameHistoryData history = this.gameData.history;
        ItemProto[] dataArray = LDB.items.dataArray;
        IconSet iconSet = GameMain.iconSet;
        int[] levelCounts = new int[9];
        this.DeactiveAllGridTexts();
        for (int i = 0; i < dataArray.Length; i++)
        {
            // Only GridIndex values of 1101 or more are placed. GridIndex is read as page * 1000 +
            // row * 100 + column, with 1-based rows and columns, so 1203 is page 1, row 1, column
            // 2, which is cell 1 * 14 + 2 = 16.
            if (dataArray[i].GridIndex >= 1101)
            {
                int page = dataArray[i].GridIndex / 1000;
                // The pick grid shows only page-1 items, and only when showAll is set, the item is
                // unlocked, or the item has been unlocked by enemy drop.
                if (this.currentType == 0 && page == this.currentType + 1)
                {
                    if (showAll || history.enemyDropItemUnlocked.Contains(dataArray[i].ID) || history.ItemUnlocked(dataArray[i].ID))
                    {
                        int row = (dataArray[i].GridIndex - page * 1000) / 100 - 1;
                        int col = dataArray[i].GridIndex % 100 - 1;
                        if (row >= 0 && col >= 0 && row < rowCount && col < colCount)
                        {
                            int pickIndex = row * colCount + col;
                            if (pickIndex >= 0 && pickIndex < this.indexArray.Length)
                            {
                                // Cell state comes from the staged filters: no entry gives 1, a
                                // stored 0 gives 0, and any other stored value gives 2. State-2
                                // cells also show their label.
                                uint state = (uint)((!this.pickFilters.ContainsKey(dataArray[i].ID)) ? 1 : ((this.pickFilters[dataArray[i].ID] == 0) ? 0 : 2));
                                this.indexArray[pickIndex] = iconSet.itemIconIndex[dataArray[i].ID];
                                this.stateArray[pickIndex] = state;
                                this.protoArray[pickIndex] = dataArray[i];
                                if (state == 2u)
                                {
                                    this.ActiveGridText(pickIndex);
                                }
                            }
                        }
                    }
                }
                else if (this.currentType == 1 && dataArray[i].EnemyDropCount > 0f && (showAll || history.ItemCanDropByEnemy(dataArray[i].ID)))
                {
                    // Drop grid entries are items with a positive EnemyDropCount that can drop, or
                    // all such items when showAll is set. Items whose UnlockKey is -2 are left out
                    // until they appear in enemyDropItemUnlocked.
                    ItemProto itemProto = LDB.items.Select(dataArray[i].ID);
                    if (itemProto != null && (itemProto.UnlockKey != -2 || history.enemyDropItemUnlocked.Contains(dataArray[i].ID)))
                    {
                        // The row is EnemyDropLevel, and columns fill left to right in item table
                        // order. For example, the third level-2 item lands in cell 2 * 14 + 2 =
                        // 30. Items past the fourteenth on a level are not shown, although the
                        // counter still advances.
                        int level = itemProto.EnemyDropLevel;
                        int levelCol = levelCounts[level]++;
                        if (level < rowCount && levelCol < colCount)
                        {
                            int dropIndex = level * colCount + levelCol;
                            if (dropIndex >= 0 && dropIndex < this.indexArray.Length)
                            {
                                bool dropEnabled = !this.dropBans.Contains(dataArray[i].ID);
                                this.indexArray[dropIndex] = iconSet.itemIconIndex[dataArray[i].ID];
                                // Drop cells hold state 1 when the item is allowed and 0 when it
                                // is banned.
                                this.stateArray[dropIndex] = (dropEnabled ? 1u : 0u);
                                this.protoArray[dropIndex] = dataArray[i];
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clones the template label under the content transform once per cell and places it. A cell
    /// that already has a label is only repositioned.
    /// </summary>
    private void CreateGridText(int index)
    {
        if (this.autoPickTexts[index] == null)
        {
            this.autoPickTexts[index] = UnityEngine.Object.Instantiate<Text>(this.autoPickText, this.contentTrans);
            this.autoPickTexts[index].text = Localization.Translate("自动");
        }
        this.RepositionGridText(index);
    }

    private void ActiveGridText(int index)
    {
        if (!this.autoPickTexts[index].gameObject.activeSelf)
        {
            this.autoPickTexts[index].gameObject.SetActive(true);
        }
    }

    private void DeactiveAllGridTexts()
    {
        for (int i = 0; i < this.autoPickTexts.Length; i++)
        {
            if (this.autoPickTexts[i] != null && this.autoPickTexts[i].gameObject.activeSelf)
            {
                this.autoPickTexts[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Places a label at its cell; for example, index 16 goes to (2 * 46, -46) = (92, -46).
    /// </summary>
    private void RepositionGridText(int index)
    {
        int col = index % colCount;
        int row = index / colCount;
        this.autoPickTexts[index].rectTransform.anchoredPosition = new Vector2((float)(col * kGridSize), (float)(row * -46));
    }

    /// <summary>
    /// Also serves as the grid setup path from _OnOpen. The active type's button is highlighted and
    /// made non-interactable, so it can't be clicked again.
    /// </summary>
    private void OnTypeButtonClick(int type)
    {
        this.currentType = type;
        this.RefreshWindow();
        this.SetMaterialProps();
        this.RefreshIcons();
        this.typeButton1.highlighted = (type == 0);
        this.typeButton2.highlighted = (type == 1);
        this.typeButton1.button.interactable = (type != 0);
        this.typeButton2.button.interactable = (type != 1);
    }

    /// <summary>
    /// Removes every item whose stored value is 0 (state 0) and keeps entries with value 1. The
    /// keys are collected first because a Dictionary can't be changed while it is being enumerated.
    /// </summary>
    private void OnPickAllButtonClick(int obj)
    {
        List<int> list = new List<int>();
        using (Dictionary<int, int>.Enumerator enumerator = this.pickFilters.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, int> keyValuePair = enumerator.Current;
                if (keyValuePair.Value == 0)
                {
                    list.Add(keyValuePair.Key);
                }
            }
        }
        using (List<int>.Enumerator enumerator2 = list.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                int key = enumerator2.Current;
                this.pickFilters.Remove(key);
            }
        }
        this.RefreshIcons();
        this.SetBufferData();
        this.SetMaterialProps();
    }

    /// <summary>
    /// Unbans every item in the staged set. The game's set is unchanged until the window closes.
    /// </summary>
    private void OnDropAllButtonClick(int obj)
    {
        this.dropBans.Clear();
        this.RefreshIcons();
        this.SetBufferData();
        this.SetMaterialProps();
    }

    /// <summary>
    /// Turns the pointer position into a cell index, or -1, and moves the selection frame. For
    /// example, a local point (100, -60) gives column floor(100 / 46) = 2 and row floor(60 / 46) =
    /// 1, so index 16. Cells past the current row count or without a proto count as none, so empty
    /// cells never highlight or take clicks.
    /// </summary>
    private void TestMouseIndex()
    {
        int index = -1;
        int rowCount = (this.currentType == 0) ? 8 : 9;
        if (this.mouseInBox)
        {
            Vector2 localPos;
            if (UIRoot.ScreenPointIntoRect(Input.mousePosition, this.iconImage.rectTransform, out localPos))
            {
                int col = Mathf.FloorToInt(localPos.x / (float)kGridSize);
                int row = Mathf.FloorToInt(-localPos.y / (float)kGridSize);
                if (col >= 0 && row >= 0 && col < colCount && row < rowCount)
                {
                    index = col + row * colCount;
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
            // The frame sits 1 pixel up and left of the cell corner; index 16 gives (91, -45).
            this.selImage.rectTransform.anchoredPosition = new Vector2((float)(this.hoveredIndex % colCount * kGridSize - 1), (float)(-(this.hoveredIndex / colCount) * kGridSize + 1));
            this.selImage.gameObject.SetActive(true);
            return;
        }
        this.selImage.rectTransform.anchoredPosition = new Vector2(-1f, 1f);
        this.selImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Acts only when TestMouseIndex found a filled cell, so the proto at hoveredIndex is not null
    /// here. After the toggle, the grid is rebuilt and uploaded, then VFInput.UseMouseLeft is
    /// called.
    /// </summary>
    private void OnBoxMouseDown(BaseEventData evtData)
    {
        if (this.hoveredIndex >= 0)
        {
            if (this.currentType == 0)
            {
                this.SetPickFilter(this.protoArray[this.hoveredIndex].ID);
            }
            else
            {
                this.SetEnemyDropBan(this.protoArray[this.hoveredIndex].ID);
            }
            this.RefreshIcons();
            this.SetBufferData();
            this.SetMaterialProps();
            VFInput.UseMouseLeft();
        }
    }

    private void OnBoxMouseEnter(BaseEventData evtData)
    {
        this.mouseInBox = true;
    }

    /// <summary>
    /// Clears the hover immediately instead of waiting for the next TestMouseIndex pass.
    /// </summary>
    private void OnBoxMouseExit(BaseEventData evtData)
    {
        this.mouseInBox = false;
        this.hoveredIndex = -1;
    }

    /// <summary>
    /// Copies the player's pick filters and the trash system's drop bans into the local
    /// collections. Edits made in the window stay off game state until ApplyFilterSettings runs.
    /// </summary>
    private void GetFilterSettings()
    {
        this.pickFilters.Clear();
        using (Dictionary<int, int>.Enumerator enumerator = this.gameData.mainPlayer.controller.actionPick.pickFilters.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, int> keyValuePair = enumerator.Current;
                this.pickFilters[keyValuePair.Key] = keyValuePair.Value;
            }
        }
        this.dropBans.Clear();
        using (HashSet<int>.Enumerator enumerator2 = this.gameData.trashSystem.enemyDropBans.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                int item = enumerator2.Current;
                this.dropBans.Add(item);
            }
        }
    }

    /// <summary>
    /// Replaces the contents of the game's dictionary and set with the local copies, then empties
    /// the copies. The game-side objects themselves are kept, so an entry removed locally is also
    /// gone from the game after this.
    /// </summary>
    private void ApplyFilterSettings()
    {
        Dictionary<int, int> pickFilters = this.gameData.mainPlayer.controller.actionPick.pickFilters;
        pickFilters.Clear();
        using (Dictionary<int, int>.Enumerator enumerator = this.pickFilters.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, int> keyValuePair = enumerator.Current;
                pickFilters[keyValuePair.Key] = keyValuePair.Value;
            }
        }
        this.pickFilters.Clear();
        HashSet<int> enemyDropBans = this.gameData.trashSystem.enemyDropBans;
        enemyDropBans.Clear();
        using (HashSet<int>.Enumerator enumerator2 = this.dropBans.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                int item = enumerator2.Current;
                enemyDropBans.Add(item);
            }
        }
        this.dropBans.Clear();
    }

    /// <summary>
    /// Cycles an item on each click: no entry (state 1), then value 1 (state 2, label shown), then
    /// value 0 (state 0), then removed (state 1 again).
    /// </summary>
    private void SetPickFilter(int itemId)
    {
        if (this.pickFilters.ContainsKey(itemId))
        {
            if (this.pickFilters[itemId] == 1)
            {
                this.pickFilters[itemId] = 0;
                return;
            }
            this.pickFilters.Remove(itemId);
            return;
        }
        else
        {
            this.pickFilters.Add(itemId, 1);
        }
    }

    /// <summary>
    /// Adds the item to the staged ban set or removes it, whichever flips its state.
    /// </summary>
    private void SetEnemyDropBan(int itemId)
    {
        if (this.dropBans.Contains(itemId))
        {
            this.dropBans.Remove(itemId);
            return;
        }
        this.dropBans.Add(itemId);
    }

    /// <summary>
    /// Popup calls this before _Open so that _OnOpen forces the drop grid; _OnClose clears the flag
    /// again.
    /// </summary>
    private void SetShowDropOnly()
    {
        this.showDropOnly = true;
        this.currentType = 1;
    }

    /// <summary>
    /// Column count for both grids. With at most 9 rows, the grids use at most 126 of the 130
    /// cells.
    /// </summary>
    private const int colCount = 14;

    private const int rowCountPick = 8;

    private const int rowCountDrop = 9;

    /// <summary>
    /// Cell pitch in pixels, used for hit tests, label placement, the selection frame and tip
    /// offsets.
    /// </summary>
    private const int kGridSize = 46;

    private const int kPadding = 3;

    /// <summary>
    /// Whole window rect: it is resized per grid, tested for outside presses, and positioned by
    /// Popup.
    /// </summary>
    [SerializeField]
    public RectTransform filterTrans;

    [SerializeField]
    public RectTransform contentTrans;

    [SerializeField]
    public RectTransform bgPickTrans;

    [SerializeField]
    public RectTransform bgDropTrans;

    [SerializeField]
    public RectTransform dropRateTipTrans;

    [SerializeField]
    public RectTransform dropRateTipColumn2Trans;

    [SerializeField]
    public RectTransform dropRateTipColumn3Trans;

    /// <summary>
    /// Presses inside this rect don't close the window in _OnUpdate.
    /// </summary>
    [SerializeField]
    public RectTransform buttonRect;

    [SerializeField]
    public RectTransform typeButton2Rt;

    [SerializeField]
    public UIButton typeButton1;

    [SerializeField]
    public UIButton typeButton2;

    [SerializeField]
    public UIButton pickAllButton;

    [SerializeField]
    public UIButton dropAllButton;

    [SerializeField]
    public Image selImage;

    /// <summary>
    /// The single RawImage the shader draws both grids on. Its pointer events and local space drive
    /// cell hit tests.
    /// </summary>
    [SerializeField]
    public RawImage iconImage;

    [SerializeField]
    public Text titleText;

    /// <summary>
    /// Template cloned into one label per cell in _OnCreate.
    /// </summary>
    [SerializeField]
    public Text autoPickText;

    [SerializeField]
    public Text tipText;

    [SerializeField]
    public Text dropRateTitleText;

    [SerializeField]
    public Text dropRateText;

    [SerializeField]
    public Text dropRateCurrentText;

    [SerializeField]
    public Text dropRateCurrentLabelText;

    [SerializeField]
    public Text dropCountText;

    [SerializeField]
    public Text dropCountMaxText;

    [SerializeField]
    public Text dropCountMaxLabelText;

    [SerializeField]
    public Text dropMultiplierText;

    [SerializeField]
    public Text dropMultiplierLabelText;

    [SerializeField]
    public Text techMultiplierText;

    [SerializeField]
    public Text itemLockedText;

    [SerializeField]
    public Text itemLockedTitleText;

    [SerializeField]
    public Text outputRateText;

    [SerializeField]
    public Text outputRateTitleText;

    [SerializeField]
    public Text outputRateLabelText;

    [SerializeField]
    public Text outputRateMaxText;

    [SerializeField]
    public Text outputRateMaxLabelText;

    [SerializeField]
    public Text outputRateMaxCurrentText;

    [SerializeField]
    public Text outputRateMaxCurrentLabelText;

    [SerializeField]
    public Color titleEnableColor;

    [SerializeField]
    public Color labelNormalColor;

    [SerializeField]
    public Color titleDisableColor;

    [SerializeField]
    public Color valueEnableColor1;

    [SerializeField]
    public Color valueEnableColor2;

    [SerializeField]
    public Color valueEnableColor3;

    [SerializeField]
    public Color valueDisableColor;

    /// <summary>
    /// When false, the whole item tip and drop-rate panel block in _OnUpdate is skipped.
    /// </summary>
    [SerializeField]
    public bool showTips = true;

    /// <summary>
    /// Seconds the pointer must rest on filled cells before the tip appears.
    /// </summary>
    [SerializeField]
    public float showTipsDelay = 0.4f;

    [SerializeField]
    public int tipAnchor = 7;

    private EventTrigger eventTrigger;

    private bool showDropOnly;

    /// <summary>
    /// 0 is the pick grid and 1 is the drop grid. The value survives closing, so a normal reopening
    /// returns to the grid used last.
    /// </summary>
    private int currentType;

    private Material iconMat;

    /// <summary>
    /// Per-cell icon index into the icon set, uploaded to _IndexBuffer; 0 in empty cells.
    /// </summary>
    private uint[] indexArray;

    /// <summary>
    /// Per-cell state uploaded to _StateBuffer: 0, 1 or 2 on the pick grid, and 0 or 1 on the drop
    /// grid.
    /// </summary>
    private uint[] stateArray;

    /// <summary>
    /// Per-cell item proto; null marks an empty cell.
    /// </summary>
    private ItemProto[] protoArray;

    private ComputeBuffer indexBuffer;

    private ComputeBuffer stateBuffer;

    /// <summary>
    /// Cell under the pointer, or -1 when there is none.
    /// </summary>
    private int hoveredIndex;

    /// <summary>
    /// Inputs of the drop-rate panel now shown, compared in _OnUpdate to decide whether to rebuild
    /// it.
    /// </summary>
    private int showingDropRateItemId;

    private int showingPlanetAstroId;

    private float showingTechMultiplier;

    private bool showingItemDropEnabled;

    private Text[] autoPickTexts;

    /// <summary>
    /// Staged copy of the player's pick filters, mapping item id to stored value. It holds data
    /// only between open and close.
    /// </summary>
    private Dictionary<int, int> pickFilters;

    /// <summary>
    /// Staged copy of the trash system's enemy drop bans.
    /// </summary>
    private HashSet<int> dropBans;

    private UIItemTip screenTip;

    /// <summary>
    /// Seconds the pointer has rested over filled cells, compared with showTipsDelay.
    /// </summary>
    private float mouseInTime;

    /// <summary>
    /// Static flag that lifts the unlock and can-drop checks in RefreshIcons; Close resets it.
    /// </summary>
    public static bool showAll;

    /// <summary>
    /// Set by pointer enter and exit on the icon image; TestMouseIndex finds no cell while it is
    /// false.
    /// </summary>
    private bool mouseInBox;
}
