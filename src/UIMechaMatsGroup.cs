/*
 * Runs the mecha-material panel of the mecha editor. It shows one storage slot per entry in
 * ItemProto.mechaMaterials and lets the player move a chosen material from the player package into
 * mecha.diyItems, using a snapping slider or half/all buttons. It also offers apply, revert and
 * reset of the edited appearance. Each frame _OnUpdate eases the panel height, clamps and redraws
 * the transfer controls, and relabels the apply button from TestMaterialEnough. Slot counts come
 * from UpdateStorageItems, which every transfer and dialog handler calls afterwards, and
 * event_lock lets code write the slider without OnTransferSliderChange treating it as player
 * input.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaMatsGroup : ManualBehaviour
{

    public UIMechaEditor mechaEditor;
    public RectTransform rectTrans;

    [SerializeField] public Button foldButton;
    [SerializeField] public Button expandButton;
    private RectTransform foldButtonTrans;
    private RectTransform expandButtonTrans;

    [SerializeField] public UIMechaMaterialStorageItem storageItemPrefab;
    public GameObject foldGroup0;
    private UIMechaMaterialStorageItem[] storageItems;

    [SerializeField] public RectTransform transferGroup;
    [SerializeField] public Text transferTitleText;
    [SerializeField] public Image transferItemIcon;
    [SerializeField] public Text transferRemainText;
    [SerializeField] public Text transferInventoryText;
    [SerializeField] public Text transferButtonText;
    [SerializeField] public Button transferButton;
    [SerializeField] public Slider transferSlider;

    [SerializeField] public Text applyButtonText;

    /// <summary>
    /// Setting the height rounds to the nearest whole unit before writing sizeDelta.y, e.g. 485.6
    /// becomes 486. The getter returns the unrounded value, so the per-frame Lerp in _OnUpdate
    /// keeps its fractional progress instead of stalling on rounding.
    /// </summary>
    public float height
    {
        get { return _height; }
        set
        {
            _height = value;
            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, (int)(_height + 0.5f));
        }
    }
    private float _height;

    /// <summary>
    /// Same rounding as height, applied to anchoredPosition.y; x is always forced to 0.
    /// </summary>
    public float posY
    {
        get { return _posY; }
        set
        {
            _posY = value;
            rectTrans.anchoredPosition = new Vector2(0, (int)(_posY + 0.5f));
        }
    }
    private float _contentHeight;
    private float _posY;

    /// <summary>
    /// Expanded height without the transfer area (520 - 34 = 486); height1 is the extra 90 added
    /// while an item is selected, giving a target of 576.
    /// </summary>
    private int height0 = 520 - 34;
    private int height1 = 90;

    public bool expand = true;
    public int selectedItemId = 0;
    private ItemProto selectedItemProto = null;
    public int transferCount = 0;
    /// <summary>
    /// True only once the panel is expanded and has eased to above 481 (within 5 of height0); the
    /// material grid and the fold button wait for this.
    /// </summary>
    public bool fullExpanded { get { return expand && height > height0 - 5; } }

    /// <summary>
    /// 事件锁
    /// 在该变量为true时，大部分UI事件应当不执行
    /// </summary>
    private bool event_lock = false;

    /// <summary>
    /// Clears the selection and the transfer amount and hides the transfer area. The lock stops the
    /// slider write below from running the snapping in OnTransferSliderChange as if the player had
    /// dragged it.
    /// </summary>
    public void ResetTransfer()
    {
        event_lock = true;
        selectedItemId = 0;
        selectedItemProto = null;
        transferCount = 0;
        transferSlider.value = 0;
        transferButton.interactable = false;
        transferGroup.gameObject.SetActive(false);
        event_lock = false;
    }

    protected override void _OnCreate()
    {
        // Caches the height set on the prefab so the first Lerp in _OnUpdate starts from it rather
        // than from 0.
        this._height = rectTrans.sizeDelta.y;
        this.foldButtonTrans = foldButton.transform as RectTransform;
        this.expandButtonTrans = expandButton.transform as RectTransform;
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        // Slots are built only on the first init and reused afterwards. Each one starts with zero
        // counts until UpdateStorageItems fills them in.
        if (storageItems == null)
        {
            int[] itemIds = ItemProto.mechaMaterials;
            storageItems = new UIMechaMaterialStorageItem[itemIds.Length];
            for (int j = 0; j < itemIds.Length; j++)
            {
                UIMechaMaterialStorageItem ui = CommonUtils.GetOrCreateUI(storageItemPrefab, j, storageItems);
                ui.SetIndex(j);
                ui.SetStorage(itemIds[j], 0, 0);
                ui.gameObject.SetActive(true);
            }
        }
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnRegEvent()
    {
        foldButton.onClick.AddListener(OnFoldButtonClick);
        expandButton.onClick.AddListener(OnExpandButtonClick);
        transferSlider.onValueChanged.AddListener(OnTransferSliderChange);
    }

    protected override void _OnUnregEvent()
    {
        foldButton.onClick.RemoveAllListeners();
        expandButton.onClick.RemoveAllListeners();
        transferSlider.onValueChanged.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        // Opening always starts fully expanded with no selection, then fills the slot counts
        // without recalculating the DIY property.
        expand = true;
        _contentHeight = height0;
        height = _contentHeight;
        ResetTransfer();
        UpdateStorageItems(false);
    }

    protected override void _OnClose()
    {
        ResetTransfer();
    }

    protected override void _OnUpdate()
    {
        for (int i = 0; i < storageItems.Length; i++)
        {
            this.storageItems[i].UpdateUI();
        }

        // The target height is 576 with a selected item, 486 without one, or 34 when folded. Lerp
        // by 0.25 closes a quarter of the remaining gap each frame, e.g. from 34 toward 486 the
        // first step reaches 147.
        _contentHeight = height0 + (selectedItemProto != null ? height1 : 0);
        float moveSpeed = 0.25f;
        height = Mathf.Lerp(height, expand ? _contentHeight : 34, moveSpeed);

        // The transfer area appears only once the height passes 561 (576 minus 15), so it is not
        // drawn while the panel is still growing.
        this.transferGroup.gameObject.SetActive(selectedItemProto != null && height > height0 + height1 - 15);
        if (selectedItemProto != null)
        {
            int mechaInventroyCount = this.mechaEditor.mecha.diyItems.GetCount(selectedItemId);
            int itemInventroyCount = this.mechaEditor.player.package.GetItemCount(selectedItemId);
            // The package count can drop between frames, so the stored amount is clamped to
            // 0..itemInventroyCount before it is shown.
            if (transferCount > itemInventroyCount)
            {
                transferCount = itemInventroyCount;
            }
            else if (transferCount < 0)
            {
                transferCount = 0;
            }
            // Locked while writing maxValue and value, since those writes can raise onValueChanged
            // and would re-run the snapping. This is also where a snapped transferCount from
            // OnTransferSliderChange gets pushed back onto the slider.
            event_lock = true;
            this.transferTitleText.text = string.Format("从背包转入括号".Translate(), this.selectedItemProto.name);
            this.transferItemIcon.sprite = this.selectedItemProto.iconSprite;
            this.transferRemainText.text = mechaInventroyCount.ToString();
            this.transferSlider.maxValue = itemInventroyCount;
            this.transferSlider.value = transferCount;
            this.transferInventoryText.text = string.Format("物品清单剩余数量".Translate(), itemInventroyCount, (int)(itemInventroyCount - transferCount));
            this.transferButtonText.text = string.Format("转入按钮数量".Translate(), transferCount);
            this.transferButton.interactable = transferCount > 0;
            event_lock = false;
        }

        // The material grid group is shown only when fully expanded, so it stays hidden through
        // the fold and expand animation.
        if (fullExpanded)
        {
            foldGroup0.gameObject.SetActive(true);
        }
        else
        {
            foldGroup0.gameObject.SetActive(false);
        }

        bool isEnough = TestMaterialEnough();
        applyButtonText.text = ((isEnough ? "应用机甲" : "应用机甲材料不足").Translate());

        UpdateTopButtons();
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// The fold button appears only when fully open; the expand button appears only once folded and
    /// shrunk below 50.
    /// </summary>
    private void UpdateTopButtons()
    {
        foldButton.gameObject.SetActive(this.expand && this.fullExpanded);
        expandButton.gameObject.SetActive(!this.expand && this.height < 50);
    }

    private void OnFoldButtonClick()
    {
        this.expand = false;
        // Folding also drops the selection, so the panel reopens without a transfer area.
        ResetTransfer();
    }

    private void OnExpandButtonClick()
    {
        this.expand = true;
        UpdateStorageItems(false);
        //底部置顶
        this.mechaEditor.EnsureGroupBottomInViewport(this.rectTrans, height0, 6);
    }

    /// <summary>
    /// Returns true when no material would go negative. Each material's balance is its stored
    /// diyItems count plus the mechaProperty cost minus the diyProperty cost; the local flag marks
    /// a shortage and the loop stops at the first one. Example: stored 10, diyProperty cost 15 and
    /// mechaProperty cost 3 gives 10 + (3 - 15) = -2, so the result is false. Both properties must
    /// already be current, which is why OnApplyClick recalculates them first.
    /// </summary>
    public bool TestMaterialEnough()
    {
        bool isEnough = false;
        foreach (int materialId in ItemProto.mechaMaterials)
        {
            int curCount = this.mechaEditor.mecha.diyItems.GetCount(materialId);
            int usedCount = this.mechaEditor.diyProperty.costItems.GetCount(materialId);
            int diffCount = this.mechaEditor.mechaProperty.costItems.GetCount(materialId);
            if (curCount + (diffCount - usedCount) < 0)
            {
                isEnough = true;
                break;
            }
        }
        return !isEnough;
    }

    /// <summary>
    /// Writes each slot's stored count together with the same balance term (mechaProperty cost
    /// minus diyProperty cost) that TestMaterialEnough checks. Pass true to recalculate the DIY
    /// property first, as the transfer handlers do.
    /// </summary>
    public void UpdateStorageItems(bool calcProperty)
    {
        if (calcProperty)
        {
            this.mechaEditor.CalcDIYProperty();
        }

        int[] itemIds = ItemProto.mechaMaterials;
        for (int i = 0; i < itemIds.Length; i++)
        {
            // Indexes storageItems by position, so it relies on _OnInit having built the array
            // from the same mechaMaterials list.
            UIMechaMaterialStorageItem ui = storageItems[i];
            int itemId = itemIds[i];
            int curCount = this.mechaEditor.mecha.diyItems.GetCount(itemId);
            int usedCount = this.mechaEditor.diyProperty.costItems.GetCount(itemId);
            int diffCount = this.mechaEditor.mechaProperty.costItems.GetCount(itemId);
            ui.SetStorage(itemId, curCount, diffCount - usedCount);
        }
    }

    /// <summary>
    /// Clicking the selected slot again deselects it. A new id selects it with a zero amount, while
    /// id 0, or an id LDB.items cannot resolve, falls back to ResetTransfer.
    /// </summary>
    public void OnStorageItemClick(int itemId)
    {
        event_lock = true;
        this.UpdateStorageItems(false);
        if (selectedItemId == itemId)
        {
            ResetTransfer();
        }
        else
        {
            selectedItemId = itemId;
            if (selectedItemId != 0)
            {
                selectedItemProto = LDB.items.Select(selectedItemId);
                transferCount = 0;
                transferSlider.value = 0;
                transferButton.interactable = false;
                if (selectedItemProto == null)
                {
                    ResetTransfer();
                }
            }
            else
            {
                ResetTransfer();
            }
        }
        // Scrolls so the bottom of the panel at its selected height (486 + 90) stays in view.
        mechaEditor.EnsureGroupBottomInViewport(this.rectTrans, this.height0 + this.height1, 6); //底部置顶
        event_lock = false;
    }

    /// <summary>
    /// Snaps the slider amount to a grid whose step grows with the package count, and stores the
    /// result in transferCount. The slider itself picks up the snapped value in the next _OnUpdate.
    /// Changes made under event_lock, or made with no selection, are ignored.
    /// </summary>
    public void OnTransferSliderChange(float val)
    {
        if (event_lock)
        {
            return;
        }
        if (selectedItemProto == null)
        {
            return;
        }
        transferCount = Mathf.RoundToInt(this.transferSlider.value);
        int itemInventroyCount = this.mechaEditor.player.package.GetItemCount(selectedItemId);
        int remainCount = itemInventroyCount - transferCount;
        int valCount = transferCount;

        // The step is stackSize divided by a whole number of moves. With 300 in the package and a
        // stack size of 100: effectPerSecond = 300/150*6 = 12, movePerSecond = ceil(100/12.0001) =
        // 9, pieces = ceil(100/9) = 12, movePerSecond = ceil(100/12) = 9, chunkSize = 100/9 ≈
        // 11.11. The 0.0001 avoids dividing by zero on an empty package; that case clamps to
        // stackSize and gives a step of 1.
        float effectPerSecond = ((float)itemInventroyCount / 150) * 6f;
        int stackSize = selectedItemProto.StackSize;
        int movePerSecond = Mathf.CeilToInt(stackSize / (effectPerSecond + 0.0001f));
        if (movePerSecond < 1)
        {
            movePerSecond = 1;
        }
        else if (movePerSecond > stackSize)
        {
            movePerSecond = stackSize;
        }

        // Re-deriving movePerSecond from a whole number of pieces spreads the stack evenly, and
        // the second clamp keeps it within 1..stackSize again.
        int pieces = Mathf.CeilToInt((float)stackSize / (float)movePerSecond);
        movePerSecond = Mathf.CeilToInt((float)stackSize / (float)pieces);
        if (movePerSecond < 1)
        {
            movePerSecond = 1;
        }
        else if (movePerSecond > stackSize)
        {
            movePerSecond = stackSize;
        }

        float chunkSize = (float)stackSize / (float)movePerSecond;

        // The remaining count is snapped to the grid counted from the top end. A value within half
        // a step of either end snaps to 0 or to the full package count.
        if (remainCount < chunkSize * 0.5f)
        {
            remainCount = 0;
        }
        else if (remainCount > itemInventroyCount - chunkSize * 0.5f)
        {
            remainCount = itemInventroyCount;
        }
        else
        {
            remainCount = Mathf.RoundToInt(Mathf.RoundToInt(remainCount / chunkSize) * chunkSize);
        }

        // The transfer amount is snapped the same way, counted from the bottom end.
        if (valCount < chunkSize * 0.5f)
        {
            valCount = 0;
        }
        else if (valCount > itemInventroyCount - chunkSize * 0.5f)
        {
            valCount = itemInventroyCount;
        }
        else
        {
            valCount = Mathf.RoundToInt(Mathf.RoundToInt(valCount / chunkSize) * chunkSize);
        }

        // Of the two candidates, valCount and the package count minus the snapped remainder, the
        // one closer to the raw amount wins, and ties go to the remainder-based one. Continuing
        // the example with the slider at 157: remainder 143 snaps to round(12.87) * 11.11 = 144,
        // so diff1 = 156. valCount 157 snaps to 14 * 11.11 = 156. Both candidates are 1 away, so
        // transferCount becomes 156.
        int diff1 = itemInventroyCount - remainCount;
        int diff2 = transferCount - valCount;
        int diff11 = transferCount - diff1;
        if (diff2 < 0)
        {
            diff2 = -diff2;
        }
        if (diff11 < 0)
        {
            diff11 = -diff11;
        }
        if (diff2 < diff11)
        {
            transferCount = valCount;
            return;
        }
        else
        {
            transferCount = diff1;
            return;
        }
    }

    /// <summary>
    /// Takes transferCount of the selected item from the package tail and adds it to diyItems.
    /// Whatever itemId and count TakeTailItems leaves in its ref arguments is what gets added; a
    /// zero result plays the error sound instead. The amount and slider are then cleared, and the
    /// slots are refreshed with a property recalculation.
    /// </summary>
    public void OnTransferItemClick()
    {
        int count = transferCount;
        int itemId = selectedItemId;
        int inc;
        if (itemId != 0 && count != 0)
        {
            this.mechaEditor.player.package.TakeTailItems(ref itemId, ref count, out inc);
            if (itemId != 0 && count != 0)
            {
                this.mechaEditor.mecha.diyItems.Alter(itemId, count);
                VFAudio.Create("ui-click-1", null, Vector3.zero, true);
            }
            else
            {
                VFAudio.Create("ui-error", null, Vector3.zero, true);
            }
        }
        transferCount = 0;
        transferSlider.value = 0;
        transferButton.interactable = false;
        this.UpdateStorageItems(true);
    }

    /// <summary>
    /// Moves half of the package count, rounded up, of the selected item into diyItems; (n + 1) / 2
    /// turns 7 into 4 and 1 into 1. With no selection it does this for every material id above 0.
    /// The click sound plays only if at least one move succeeded, and there is no error sound.
    /// </summary>
    public void OnTransferHalfClick()
    {
        bool res = false;
        if (selectedItemId > 0)
        {
            int count = (this.mechaEditor.player.package.GetItemCount(this.selectedItemId) + 1) / 2;
            int itemId = selectedItemId;
            int inc;
            if (itemId != 0 && count != 0)
            {
                this.mechaEditor.player.package.TakeTailItems(ref itemId, ref count, out inc);
                if (itemId != 0 && count != 0)
                {
                    this.mechaEditor.mecha.diyItems.Alter(itemId, count);
                    res = true;
                }
            }
        }
        else
        {
            foreach (int materialId in ItemProto.mechaMaterials)
            {
                if (materialId > 0)
                {
                    int count = (this.mechaEditor.player.package.GetItemCount(materialId) + 1) / 2;
                    int itemId = materialId;
                    int inc;
                    if (itemId != 0 && count != 0)
                    {
                        this.mechaEditor.player.package.TakeTailItems(ref itemId, ref count, out inc);
                        if (itemId != 0 && count != 0)
                        {
                            this.mechaEditor.mecha.diyItems.Alter(itemId, count);
                            res = true;
                        }
                    }
                }
            }
        }
        if (res)
        {
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        }
        this.UpdateStorageItems(true);
    }

    /// <summary>
    /// Same flow as OnTransferHalfClick, but it moves the whole package count.
    /// </summary>
    public void OnTransferAllClick()
    {
        bool res = false;
        if (selectedItemId > 0)
        {
            int count = (this.mechaEditor.player.package.GetItemCount(this.selectedItemId));
            int itemId = selectedItemId;
            int inc;
            if (itemId != 0 && count != 0)
            {
                this.mechaEditor.player.package.TakeTailItems(ref itemId, ref count, out inc);
                if (itemId != 0 && count != 0)
                {
                    this.mechaEditor.mecha.diyItems.Alter(itemId, count);
                    res = true;
                }
            }
        }
        else
        {
            foreach (int materialId in ItemProto.mechaMaterials)
            {
                if (materialId > 0)
                {
                    int count = (this.mechaEditor.player.package.GetItemCount(materialId));
                    int itemId = materialId;
                    int inc;
                    if (itemId != 0 && count != 0)
                    {
                        this.mechaEditor.player.package.TakeTailItems(ref itemId, ref count, out inc);
                        if (itemId != 0 && count != 0)
                        {
                            this.mechaEditor.mecha.diyItems.Alter(itemId, count);
                            res = true;
                        }
                    }
                }
            }
        }
        if (res)
        {
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        }
        this.UpdateStorageItems(true);
    }

    /// <summary>
    /// Recalculates both properties before the check so the cost balance reflects the current
    /// design. Only when materials suffice are the transfer cleared, the appearance applied and the
    /// info box shown.
    /// </summary>
    public void OnApplyClick()
    {
        this.mechaEditor.CalcDIYProperty();
        this.mechaEditor.CalcMechaProperty();

        if (this.TestMaterialEnough())
        {
            ResetTransfer();
            mechaEditor.ApplyMechaAppearance();
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
            UIMessageBox.Show("应用机甲窗标题".Translate(), "应用机甲窗文字".Translate(), "确定".Translate(), UIMessageBox.INFO);
        }
        else
        {
            VFAudio.Create("ui-error", null, Vector3.zero, true);
        }
        this.UpdateStorageItems(false);
    }

    /// <summary>
    /// DoRevert is handed to the message box as a callback, so the revert runs only if the box
    /// invokes it. The slot refresh here happens before the player answers, and DoRevert refreshes
    /// again afterwards.
    /// </summary>
    public void OnRevertClick()
    {
        ResetTransfer();
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        UIMessageBox.Show("还原机甲窗标题".Translate(), "还原机甲窗文字".Translate(), "取消".Translate(), "确定".Translate(), UIMessageBox.QUESTION, null, DoRevert);
        this.UpdateStorageItems(false);
    }

    /// <summary>
    /// Same confirmation flow as OnRevertClick, with DoReset as the callback.
    /// </summary>
    public void OnResetClick()
    {
        ResetTransfer();
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        UIMessageBox.Show("重置机甲窗标题".Translate(), "重置机甲窗文字".Translate(), "取消".Translate(), "确定".Translate(), UIMessageBox.QUESTION, null, DoReset);
        this.UpdateStorageItems(false);
    }

    private void DoRevert()
    {
        mechaEditor.RevertMechaAppearance();
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        this.UpdateStorageItems(false);
    }

    private void DoReset()
    {
        mechaEditor.NewMechaAppearance();
        VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        this.UpdateStorageItems(false);
    }
}
