/*
 * Draws the on-screen tip shown while an inserter is being placed, and lets the player pick the
 * inserter's item filter from a grid of icons. Other code sets the public fields (endpoint
 * positions, gridLen, input/output flags, desc) and calls SetOutputEntity with the entity at the
 * output end. SetOutputEntity rebuilds filterItems and the pooled icon images. Each _OnUpdate
 * places the tip beside the projected endpoints, sets the status and rate text, and moves the
 * selection with the keys. It then writes the chosen filter into BuildingParameters.template.
 * _OnInit must run first, because it caches the camera, build action and history that both paths
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIInserterBuildTip : ManualBehaviour
{
    /// <summary>
    /// Root of the arrow and text tip; it is hidden whenever the tip position is off screen or
    /// unset.
    /// </summary>
    [SerializeField]    public GameObject topGroup;
    [SerializeField]    public RectTransform rectTrans;
    [SerializeField]    public Image arrowImage;
    [SerializeField]    public RectTransform arrowTrans;
    [SerializeField]    public Text arrowTipText;
    [SerializeField]    public Text arrowTipText2;
    [SerializeField]    public GameObject filterGroup;
    [SerializeField]    public RectTransform filterTrans;
    [SerializeField]    public RectTransform selectTrans;
    [SerializeField]    public Image selectImage;
    [SerializeField]    public Text noneText;
    [SerializeField]    public Image iconImageProto;
    /// <summary>
    /// The arrow colour when the inserter links both ends or neither end; input and output use
    /// their own colours.
    /// </summary>
    [SerializeField]    public Color noneColor;
    [SerializeField]    public Color inputColor;
    [SerializeField]    public Color outputColor;
    [SerializeField]    public Color noneFilterColor;
    [SerializeField]    public Color selectedFilterColor;

    /// <summary>
    /// Cached in _OnInit and cleared in _OnFree, so _OnUpdate may only run while the tip is inited.
    /// </summary>
    private Camera cam;
    private PlayerAction_Build actionBuild;
    private GameHistoryData history;
    /// <summary>
    /// Item id to preselect when SetOutputEntity rebuilds the list; it is reset to 0 on init and
    /// close.
    /// </summary>
    public int tryFindFilter;
    /// <summary>
    /// Index into filterItems of the highlighted icon; _OnUpdate keeps it within 0..Count-1 while
    /// the filter group is shown.
    /// </summary>
    public int selectedIndex;
    /// <summary>
    /// Item id at selectedIndex, or 0 for the leading no-filter slot.
    /// </summary>
    public int selectedFilter;
    public Vector3 direction;
    /// <summary>
    /// World point that anchors the tip; a squared length of 1 or less (such as the zero set on
    /// close) counts as unset and hides the tip.
    /// </summary>
    public Vector3 position;
    /// <summary>
    /// The two endpoints of the inserter; their screen projections orient the arrow and place the
    /// tip beside them.
    /// </summary>
    public Vector3 position1;
    public Vector3 position2;
    /// <summary>
    /// Span length multiplied into desc.inserterSTT for the rate text; 0 or less shows a rate of
    /// 0.00.
    /// </summary>
    public int gridLen;
    public bool input;
    public bool output;
    public bool inputBelt;
    public bool outputBelt;
    public int outputEntityId;
    public PrefabDesc desc;
    /// <summary>
    /// Candidate filter ids with 0 always first as the no-filter choice; it stays null until the
    /// first SetOutputEntity call.
    /// </summary>
    private List<int> filterItems;
    /// <summary>
    /// Recipes with more than one result, gathered once on first use and reused for every later
    /// assembler lookup.
    /// </summary>
    private List<RecipeProto> multiProductRecipes;
    /// <summary>
    /// Pool of icon clones that grows to the largest list seen; slots past the current count are
    /// hidden, not destroyed.
    /// </summary>
    private List<Image> iconImages;

    protected override void _OnCreate()
    {
        selectedFilter = 0;
    }

    protected override void _OnDestroy()
    {
        selectedFilter = 0;
    }

    protected override bool _OnInit()
    {
        tryFindFilter = 0;
        selectedFilter = 0;
        direction = Vector3.zero;
        cam = GameCamera.main;
        actionBuild = GameMain.mainPlayer.controller.actionBuild;
        history = GameMain.history;
        return true;
    }

    protected override void _OnFree()
    {
        cam = null;
        actionBuild = null;
        history = null;
        selectedFilter = 0;
        direction = Vector3.zero;
    }

    protected override void _OnOpen()
    {
        // Paired with the decrement in _OnClose, so the lock counter stays balanced only if every
        // open is matched by a close.
        VFInput.fastTransferLock++;
    }

    protected override void _OnClose()
    {
        input = false;
        output = false;
        outputEntityId = 0;
        desc = null;
        position = Vector3.zero;
        position1 = Vector3.zero;
        position2 = Vector3.zero;
        direction = Vector3.zero;
        // Restores the single no-filter entry so a later _OnUpdate reads filter 0 rather than
        // stale items.
        if (filterItems != null)
        {
            filterItems.Clear();
            filterItems.Add(0);
        }
        filterGroup.SetActive(false);
        selectedIndex = 0;
        selectedFilter = 0;
        tryFindFilter = 0;
        VFInput.fastTransferLock--;
    }

    protected override void _OnUpdate()
    {
        // Stays 0 when the endpoints project onto nearly the same screen point, so the arrow keeps
        // its unrotated pose.
        float arrowAngle = 0f;
        if (position.sqrMagnitude > 1f)
        {
            Vector3 outPoint = cam.WorldToScreenPoint(position);
            Vector3 point1 = cam.WorldToScreenPoint(position1);
            Vector3 point2 = cam.WorldToScreenPoint(position2);
            Vector2 fdir = (Vector2)(point2 - point1);
            if (fdir.sqrMagnitude > 0.01f)
            {
                // Converts the screen direction from point1 to point2 to degrees and subtracts 90;
                // for example a straight-up direction (0,1) gives 90 - 90 = 0 degrees.
                arrowAngle = Mathf.Atan2(fdir.y, fdir.x) * 57.29578f - 90f;
            }
            bool inScreen = true;
            // A depth below 0.1 means the point is behind or too close to the camera, so its
            // screen x and y are not usable.
            if (outPoint.z < 0.1f)
            {
                inScreen = false;
            }
            // Allows a 10 pixel margin beyond each screen edge before the tip is hidden.
            if ((double)outPoint.x < -10.0 || (double)outPoint.y < -10.0 || (double)outPoint.x > Screen.width + 10 || (double)outPoint.y > Screen.height + 10)
            {
                inScreen = false;
            }
            bool toRight = false;
            if (inScreen)
            {
                var parentRect = base.transform.parent as RectTransform;
                var parentRectWH = parentRect.rect;
                // Converts screen pixels to the parent rect's units so the tip can be compared
                // with the parent width and positioned in it.
                outPoint.x *= parentRectWH.width / Screen.width;
                outPoint.y *= parentRectWH.height / Screen.height;
                // Within 375 units of the right edge the tip flips to the left side of the
                // leftmost endpoint; otherwise it sits right of the rightmost one. The new point
                // comes from raw screen coordinates and is scaled again below.
                if (outPoint.x > parentRectWH.width - 375f)
                {
                    toRight = false;
                    outPoint = new UnityEngine.Vector3(Mathf.Min(point1.x, point2.x), (point1.y + point2.y) * 0.5f, 0f);
                }
                else
                {
                    toRight = true;
                    outPoint = new UnityEngine.Vector3(Mathf.Max(point1.x, point2.x), (point1.y + point2.y) * 0.5f, 0f);
                }
                outPoint.x *= parentRectWH.width / Screen.width;
                outPoint.y *= parentRectWH.height / Screen.height;
                // Shifts 150 units toward the chosen side and moves vertically by (y/height -
                // 0.6)*300. For example, at height 1080 a point at y = 648 is unchanged and y =
                // 1080 moves down 120 to 960.
                rectTrans.anchoredPosition = new Vector2(Mathf.Round(outPoint.x + (toRight ? 150 : -150)), Mathf.Round(outPoint.y  - ((outPoint.y / parentRectWH.height) - 0.6f) * 300));
                // Sizes the filter panel for at most 3 columns. With 5 entries it is 3 columns by
                // 2 rows, 166 x 164, anchored 53+75+8 = 136 units toward the tip's side.
                if (filterItems != null && filterItems.Count > 1)
                {
                    int filterCols = 3;
                    if (filterItems.Count < filterCols)
                    {
                        filterCols = filterItems.Count;
                    }
                    int filterRows = (filterItems.Count - 1) / 3 + 1;
                    filterTrans.sizeDelta = new Vector2(filterCols * 50 + 16, filterRows * 50 + 64);
                    filterTrans.anchoredPosition = new Vector2((53 + 25 * filterCols + 8) * (toRight ? 1 : -1), 0f);
                }
            }
            topGroup.SetActive(inScreen);
            Vector3 posidelta = position1 - position2;
            // Coincident endpoints clear every connection flag, so the status falls through to the
            // final no-connection label.
            if (posidelta.magnitude < 0.001f)
            {
                input = false;
                output = false;
                inputBelt = false;
                outputBelt = false;
            }
            // Linked on both ends shows the same label as a belt-to-belt link; otherwise the first
            // matching flag picks the colour and label.
            if (input && output)
            {
                arrowImage.color = noneColor;
                Text text2 = arrowTipText;
                Text text = arrowTipText2;
                Color color1;
                Color color2 = color1 = noneColor;
                text.color = color1;
                Color color3 = color1;
                text2.color = color3;
                arrowTipText.text = "桥接".Translate();
            }
            else if (input)
            {
                arrowImage.color = inputColor;
                Text text2 = arrowTipText;
                Text text = arrowTipText2;
                Color color1;
                // The text uses the input colour with 1.5 times its alpha, so it reads stronger
                // than the arrow tinted with the plain colour.
                Color color2 = color1 = new Color(inputColor.r, inputColor.g, inputColor.b, inputColor.a * 1.5f);
                text.color = color1;
                Color color3 = color1;
                text2.color = color3;
                arrowTipText.text = "大写输入".Translate();
            }
            else if (output)
            {
                arrowImage.color = outputColor;
                Text text2 = arrowTipText;
                Text text = arrowTipText2;
                Color color1;
                Color color2 = color1 = new Color(outputColor.r, outputColor.g, outputColor.b, outputColor.a * 1.5f);
                text.color = color1;
                Color color3 = color1;
                text2.color = color3;
                arrowTipText.text = "大写输出".Translate();
            }
            else
            {
                arrowImage.color = noneColor;
                Text text2 = arrowTipText;
                Text text = arrowTipText2;
                Color color1;
                Color color2 = color1 = noneColor;
                text.color = color1;
                Color color3 = color1;
                text2.color = color3;
                // Belt ends alone can still form a link when neither building end connects;
                // otherwise the no-connection label is shown.
                if (inputBelt && outputBelt)
                {
                    arrowTipText.text = "桥接".Translate();
                }
                else
                {
                    arrowTipText.text = "无连接".Translate();
                }
            }
            // Rounds inserterSTT times gridLen to the nearest integer and raises it to at least
            // 10000. For example, 8000 becomes 10000 and the text reads 300000/10000 = 30.00,
            // while 20000 reads 15.00.
            int maxSTT = (int)((desc.inserterSTT * gridLen) + 0.499f);
            if (maxSTT < 10000)
            {
                maxSTT = 10000;
            }
            // gridLen is an int, so this test holds for 0 or negative spans, which skip the
            // division and show 0.00.
            if (gridLen < 0.001f)
            {
                arrowTipText2.text = 0.ToString("0.00") + "往返每秒".Translate();
            }
            else
            {
                arrowTipText2.text = ((300000.0f / (float)maxSTT).ToString("0.00") + "往返每秒".Translate());
            }
        }
        else
        {
            // With no valid position the tip is hidden and the rest of the update is skipped, so
            // the selection and template are left unchanged.
            arrowTipText2.text = "";
            topGroup.SetActive(false);
            return;
        }
        // A near-zero direction hides the arrow; the rotation computed above is applied only when
        // a direction is set.
        if (direction.sqrMagnitude < 0.1)
        {
            arrowImage.enabled = false;
        }
        else
        {
            arrowImage.enabled = true;
            arrowTrans.eulerAngles = new Vector3(0.0f, 0.0f, arrowAngle);
        }
        // Keyboard navigation runs only while the filter group is visible and has more than the
        // no-filter entry; otherwise the selection snaps back to slot 0.
        if (filterGroup.activeSelf && filterItems != null && filterItems.Count > 1)
        {
            int filterCols = 3;
            // Number of rows times 3 gives the full grid slot count, which up/down moves wrap
            // against.
            int filterSlots = (filterItems.Count - 1) / filterCols + 1;
            int filterSlots2 = filterSlots * filterCols;
            // The sorter-switch inputs step one slot and wrap around the item count; with 7 items,
            // right from 6 gives 0 and left from 0 gives 6.
            if (VFInput._switchRightSorter)
            {
                selectedIndex++;
                if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex -= filterItems.Count;
                }
            }
            if (VFInput._switchLeftSorter)
            {
                selectedIndex--;
                if (selectedIndex < 0)
                {
                    selectedIndex += filterItems.Count;
                }
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Moves one row down. With 7 items (9 slots), index 8 is past the last item and
                // clamps to 6, while index 9 wraps to 0.
                selectedIndex += filterCols;
                if (selectedIndex >= filterSlots2)
                {
                    selectedIndex -= filterSlots2;
                }
                else if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex = filterItems.Count - 1;
                }
                if (selectedIndex < 0)
                {
                    selectedIndex = 0;
                }
                else if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex = filterItems.Count - 1;
                }
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Moves one row up and wraps through the full slot count. With 7 items, index 1
                // becomes -2 + 9 = 7, which then clamps to the last item, 6.
                selectedIndex -= filterCols;
                if (selectedIndex < 0)
                {
                    selectedIndex += filterSlots2;
                }
                if (selectedIndex < 0)
                {
                    selectedIndex = 0;
                }
                else if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex = filterItems.Count - 1;
                }
            }
        }
        else
        {
            selectedIndex = 0;
        }
        // selectedIndex can point past a list shrunk by SetOutputEntity or _OnClose, so it is
        // range-checked before indexing.
        if (filterItems != null && selectedIndex >= 0 && selectedIndex < filterItems.Count)
        {
            selectedFilter = filterItems[selectedIndex];
            // Pushes the choice into the shared build template every frame while the picker is
            // shown. NotifyTemplateChange lets the build action see the new filterId.
            if (filterGroup.activeSelf && BuildingParameters.template.type == BuildingType.Inserter)
            {
                BuildingParameters.template.filterId = selectedFilter;
                actionBuild.NotifyTemplateChange();
            }
        }
        else
        {
            selectedFilter = 0;
        }
        // Same grid layout as the icons, 50 units per cell; index 4 lands at (63, -87).
        selectTrans.anchoredPosition = new Vector2(selectedIndex % 3 * 50 + 13, selectedIndex / 3 * -50 - 37);
        selectImage.color = selectedFilter > 0 ? selectedFilterColor : noneFilterColor;
        // Closes the tip as soon as the build input stops being ready, which also resets all state
        // in _OnClose.
        if (!VFInput.readyToBuild)
        {
            this._Close();
        }
    }

    /// <summary>
    /// Rebuilds the filter candidates only when the output entity changes, so calling again with
    /// the same id does nothing. The list always starts with 0. Items come from an assembler's
    /// products, a station's storage slots, a storage box's grids, or the cargo on a belt's path.
    /// </summary>
    public void SetOutputEntity(int entityId)
    {
        if (outputEntityId != entityId)
        {
            outputEntityId = entityId;
            // Both lists are created together, so iconImages is non-null whenever filterItems is.
            if (filterItems == null)
            {
                filterItems = new List<int>();
                iconImages = new List<Image>();
            }
            filterItems.Clear();
            filterItems.Add(0);
            // Zero or negative ids mean nothing is at the output end, so only the no-filter entry
            // is kept and the panel is hidden.
            if (entityId <= 0)
            {
                filterGroup.SetActive(false);
                return;
            }
            var planet = actionBuild.player.factory;
            if (planet != null)
            {
                if (this.multiProductRecipes == null)
                {
                    multiProductRecipes = new List<RecipeProto>();
                    var recipeProtoArray = LDB.recipes.dataArray;
                    for (int i = 0, n = recipeProtoArray.Length; i < n; i++)
                    {
                        if (recipeProtoArray[i].Results.Length > 1)
                        {
                            multiProductRecipes.Add(recipeProtoArray[i]);
                        }
                    }
                }
                var entityData = planet.entityPool[entityId];
                if (entityData.assemblerId > 0)
                {
                    var assemblerComponent = planet.factorySystem.assemblerPool[entityData.assemblerId];
                    Assert.True(assemblerComponent.id == entityData.assemblerId);
                    if (assemblerComponent.id == entityData.assemblerId)
                    {
                        if (assemblerComponent.recipeId > 0)
                        {
                            // A recipe with a single product needs no filter, so products are
                            // listed only when there are two or more.
                            if (assemblerComponent.products.Length > 1)
                            {
                                for (int i = 0; i < assemblerComponent.products.Length; i++)
                                {
                                    if (!filterItems.Contains(assemblerComponent.products[i]))
                                    {
                                        filterItems.Add(assemblerComponent.products[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no recipe set, offers every unlocked product of any
                            // multi-result recipe that this building's recipe type can make.
                            var itemProto = LDB.items.Select(entityData.protoId);
                            if (itemProto != null)
                            {
                                int recipeCount = multiProductRecipes.Count;
                                var assemblerRecipeType = itemProto.prefabDesc.assemblerRecipeType;
                                for (int i = 0; i < recipeCount; i++)
                                {
                                    if (multiProductRecipes[i].Type == assemblerRecipeType)
                                    {
                                        foreach (int productId in multiProductRecipes[i].Results)
                                        {
                                            if (history.ItemUnlocked(productId) && !filterItems.Contains(productId))
                                            {
                                                filterItems.Add(productId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A list holding only the 0 entry plus one item is collapsed back to just
                        // 0, so the panel stays hidden for a lone choice.
                        if (filterItems.Count < 3)
                        {
                            filterItems.Clear();
                            filterItems.Add(0);
                        }
                    }
                }
                else if (entityData.stationId > 0)
                {
                    var stationComponent = planet.transport.stationPool[entityData.stationId];
                    Assert.NotNull(stationComponent);
                    if (stationComponent != null)
                    {
                        var storage = stationComponent.storage;
                        // Adds each distinct non-empty slot item with no cap on count, and no
                        // collapse of a single item.
                        for (int i = 0; i < storage.Length; i++)
                        {
                            var itemId = storage[i].itemId;
                            if (itemId > 0 && !filterItems.Contains(itemId))
                            {
                                filterItems.Add(itemId);
                            }
                        }
                    }
                }
                else if (entityData.storageId > 0)
                {
                    var storageComponent = planet.factoryStorage.storagePool[entityData.storageId];
                    Assert.NotNull(storageComponent);
                    if (storageComponent != null)
                    {
                        for (int i = 0; i < storageComponent.grids.Length; i++)
                        {
                            var itemId = storageComponent.grids[i].itemId;
                            if (itemId > 0 && !filterItems.Contains(itemId))
                            {
                                filterItems.Add(itemId);
                            }
                            // Stops at 9 entries (0 plus 8 items), three full rows of the grid.
                            if (filterItems.Count == 9)
                            {
                                break;
                            }
                        }
                    }
                }
                else if (entityData.beltId > 0)
                {
                    var cargoPath = planet.cargoTraffic.GetCargoPath(planet.cargoTraffic.beltPool[entityData.beltId].segPathId);
                    Assert.NotNull(cargoPath);
                    if (cargoPath != null)
                    {
                        Cargo[] cargoPool = planet.cargoContainer.cargoPool;
                        var spdo = 5;
                        var scar = 10;
                        byte[] buffer = cargoPath.buffer;
                        int bufferLen = cargoPath.pathLength;
                        // Walks the path buffer. A 0 byte advances 5 positions. A 250 byte has a
                        // cargo id in the next four bytes, and the walk then advances 10. Bytes
                        // 246..249 first advance by 250 - objid (248 moves 2) before reading the
                        // same way.
                        for (int i = 0; i < bufferLen;)
                        {
                            byte objid = buffer[i];
                            if (objid == 0)
                            {
                                i += spdo;
                            }
                            else if (objid == 250)
                            {
                                // Each of the four bytes minus 1 is one base-100 digit, lowest
                                // first; bytes 2,1,1,1 give cargo id 1, and 1,2,1,1 give 100.
                                int cargoId = (int)buffer[i + 1] - 1 + ((int)buffer[i + 2] - 1) * 100 + ((int)buffer[i + 3] - 1) * 10000 + ((int)buffer[i + 4] - 1) * 1000000;
                                int checkFilter = cargoPool[cargoId].item;
                                if (checkFilter > 0)
                                {
                                    if (!filterItems.Contains(checkFilter))
                                    {
                                        filterItems.Add(checkFilter);
                                    }
                                    if (filterItems.Count == 9)
                                    {
                                        break;
                                    }
                                }
                                i += scar;
                            }
                            else if (246 <= objid && objid < 250)
                            {
                                i += 250 - objid;
                                int cargoId = (int)buffer[i + 1] - 1 + ((int)buffer[i + 2] - 1) * 100 + ((int)buffer[i + 3] - 1) * 10000 + ((int)buffer[i + 4] - 1) * 1000000;
                                int checkFilter = cargoPool[cargoId].item;
                                if (checkFilter > 0)
                                {
                                    if (!filterItems.Contains(checkFilter))
                                    {
                                        filterItems.Add(checkFilter);
                                    }
                                    if (filterItems.Count == 9)
                                    {
                                        break;
                                    }
                                }
                                i += scar;
                            }
                            else
                            {
                                // Any other byte value ends the walk, keeping whatever items were
                                // found so far.
                                Assert.CannotBeReached("断言失败：buffer数据有误");
                                break;
                            }
                        }
                        if (filterItems.Count < 3)
                        {
                            filterItems.Clear();
                            filterItems.Add(0);
                        }
                    }
                }
            }
            // The previous selection is dropped unless tryFindFilter is found in the new list, in
            // which case that entry is preselected.
            selectedIndex = 0;
            selectedFilter = 0;
            for (int i = 0; i < filterItems.Count; i++)
            {
                var itemProto = LDB.items.Select(filterItems[i]);
                var sprite = itemProto == null ? null : itemProto.iconSprite;
                Image img = null;
                if (i < iconImages.Count)
                {
                    img = iconImages[i];
                }
                else
                {
                    // Clones the prototype under the same parent, so new icons share its layout
                    // container.
                    img = GameObject.Instantiate<Image>(iconImageProto, iconImageProto.transform.parent);
                    iconImages.Add(img);
                }
                img.gameObject.SetActive(true);
                // When the lookup finds no proto, the image is disabled but still takes its slot.
                img.enabled = itemProto != null;
                img.sprite = sprite;
                img.rectTransform.anchoredPosition = new Vector2(i % 3 * 50 + 13, i / 3 * -50 - 37);
                if (filterItems[i] == tryFindFilter)
                {
                    selectedIndex = i;
                    selectedFilter = tryFindFilter;
                }
            }
            for (int i = filterItems.Count; i < iconImages.Count; i++)
            {
                iconImages[i].gameObject.SetActive(false);
            }
            // Only shows the panel when there is at least one real item besides the no-filter
            // entry.
            filterGroup.SetActive(filterItems.Count > 1 ? true : false);
            int filterCols = 3;
            if (filterItems.Count < filterCols)
            {
                filterCols = filterItems.Count;
            }
            int filterRows = (filterItems.Count - 1) / 3 + 1;
            filterTrans.sizeDelta = new Vector2(filterCols * 50 + 16, filterRows * 50 + 64);
        }
    }
}
