/*
 * Lays out one UIMechaPartEntry per layouts element, colours each entry from the mecha appearance
 * and tracks the selected part, with a UIMechaPartInspector for the selection. Each layout vector
 * holds a line-start flag in x (0 starts a line), the row in y, the part id in z and the colour
 * slot in w. Each frame _OnUpdate refreshes colours and visibility from partCustomMask and
 * partHideMask, moves the selection highlight, eases the height and opens or closes the entries.
 * The click handlers only edit partHideMask or selection.partId on mechaEditor, and that update
 * does the redraw.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaPartGroup : ManualBehaviour
{

    public UIMechaEditor mechaEditor;
    public RectTransform rectTrans;

    [SerializeField] public Button disableAllButton;
    [SerializeField] public Button enableAllButton;
    [SerializeField] public Button foldButton;
    [SerializeField] public Button expandButton;
    private RectTransform disableAllButtonTrans;
    private RectTransform enableAllButtonTrans;
    private RectTransform foldButtonTrans;
    private RectTransform expandButtonTrans;

    public Image selectBgImage;
    public UIMechaPartInspector inspector;
    public UIMechaPartEntry entryPrefab;
    public IntVector4[] layouts;
    private UIMechaPartEntry[] entries;
    private MechaArmorModel mechaModel;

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

    public float posY
    {
        get { return _posY; }
        set
        {
            _posY = value;
            rectTrans.anchoredPosition = new Vector2(0, (int)(_posY + 0.5f));
        }
    }
    private float _posY;

    public bool expand = true;
    /// <summary>
    /// True once expanded and above 305, i.e. close to the full 341 entry-list height.
    /// </summary>
    public bool fullExpanded { get { return expand && height > 305; } }

    protected override void _OnCreate()
    {
        this._height = rectTrans.sizeDelta.y;
        // The entries array is sized to layouts here but filled in _OnInit; the inspector's
        // lifecycle calls are all driven from this group.
        this.entries = new UIMechaPartEntry[layouts.Length];
        this.inspector._Create();
        this.disableAllButtonTrans = this.disableAllButton.transform as RectTransform;
        this.enableAllButtonTrans = this.enableAllButton.transform as RectTransform;
        this.foldButtonTrans = this.foldButton.transform as RectTransform;
        this.expandButtonTrans = this.expandButton.transform as RectTransform;
    }

    protected override void _OnDestroy()
    {
        this.inspector._Destroy();
        this.entries = null;
    }

    protected override bool _OnInit()
    {
        this.mechaModel = mechaEditor.mechaArmorModel;
        // Entries follow the order of layouts and are placed left to right with an 8-unit gap.
        // Whenever a layout has x == 0, placement restarts at 20.
        int posx = 0;
        for (int i = 0; i < layouts.Length; i++)
        {
            UIMechaPartEntry entry = UIMechaPartEntry.Instantiate(this.entryPrefab, this.entryPrefab.transform.parent);
            CommonUtils.SetTransformIdentity(entry);
            entry.partId = layouts[i].z;
            entry._Create();
            entry._Init(data);
            entry.row = layouts[i].y;
            if (layouts[i].x == 0)
            {
                posx = 20;
            }
            entry.posx = posx;
            entry.SetNameText(this.mechaModel.partModels[layouts[i].z].partName);
            posx += entry.width + 8;
            entries[i] = entry;
        }
        this.inspector._Init(data);
        return true;
    }

    protected override void _OnFree()
    {
        this.inspector._Free();
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i]._Destroy();
            entries[i] = null;
        }
        this.mechaModel = null;
    }

    protected override void _OnRegEvent()
    {
        mechaEditor.selection.onArmorSelectionChange += OnSelectedPartChange;
        disableAllButton.onClick.AddListener(OnDisableAllButtonClick);
        enableAllButton.onClick.AddListener(OnEnableAllButtonClick);
        foldButton.onClick.AddListener(OnFoldButtonClick);
        expandButton.onClick.AddListener(OnExpandButtonClick);
    }

    protected override void _OnUnregEvent()
    {
        mechaEditor.selection.onArmorSelectionChange -= OnSelectedPartChange;
        disableAllButton.onClick.RemoveAllListeners();
        enableAllButton.onClick.RemoveAllListeners();
        foldButton.onClick.RemoveAllListeners();
        expandButton.onClick.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        this.expand = true;
        // Opens at 341 (305 + 36) and re-places the entries with a 12-unit gap, after
        // RefreshLayout re-translates each name, because a new text can change an entry's width.
        this.height = 305 + 36;
        int posx = 0;
        for (int i = 0; i < entries.Length; i++)
        {
            if (layouts[i].x == 0)
            {
                posx = 20;
            }
            entries[i].posx = posx;
            entries[i].RefreshLayout();
            posx += entries[i].width + 12;
            entries[i]._Open();
        }
    }

    protected override void _OnClose()
    {
        this.inspector._Close();
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i]._Close();
        }
    }

    protected override void _OnUpdate()
    {
        this.inspector._Update();
        MechaAppearance mapp = mechaEditor.mechaAppearance;
        MechaEditorSelection selection = mechaEditor.selection;
        bool hasSelection = false;
        // Hover tracking only runs while no brush mode is active.
        bool flagBrushMode = mechaEditor.brushMode == UIMechaEditor.EBrushMode.None;

        bool hasDisable = false;
        bool hasEnable = false;
        for (int i = 0; i < entries.Length; i++)
        {
            int partId = entries[i].partId;
            Color color;
            // A set bit in partCustomMask picks the part's own colour for slot w; otherwise the
            // shared main colour for slot w is used. A set bit in partHideMask marks the part
            // hidden. In C#, 1UL << partId wraps at 64, so part ids must stay below 64 to get
            // distinct bits.
            if ((mapp.partCustomMask & (1UL << partId)) > 0ul)
            {
                color = mapp.partColors[partId, layouts[i].w];
            }
            else
            {
                color = mapp.mainColors[layouts[i].w];
            }
            entries[i].visible = (mapp.partHideMask & (1UL << partId)) == 0;
            // Slots 3 and 4 are drawn with the raised alpha. Parts in slot 2 are left out of the
            // hide-all and show-all state.
            entries[i].SetColor(color, layouts[i].w == 3 || layouts[i].w == 4);
            if (layouts[i].w != 2)
            {
                if (entries[i].visible)
                {
                    hasEnable = true;
                }
                else
                {
                    hasDisable = true;
                }
            }
            if (selection.partId == partId)
            {
                hasSelection = true;
                // The highlight sits 4 left of and 3 above the entry, 7 wider and 6 taller, tinted
                // with image 1's colour at double alpha.
                selectBgImage.rectTransform.anchoredPosition = entries[i].rectTrans.anchoredPosition + new Vector2(-4f, 3f);
                selectBgImage.rectTransform.sizeDelta = entries[i].rectTrans.sizeDelta + new Vector2(7f, 6f);
                Color color3 = entries[i].images[1].color;
                color3.a *= 2f;
                selectBgImage.color = color3;
            }
            if (flagBrushMode && entries[i].labelButton._isPointerEnter)
            {
                selection.hoverPartId = partId;
            }
        }
        selectBgImage.gameObject.SetActive(hasSelection);

        float moveSpeed = 0.25f;
        // Eases toward 395 while the inspector is active, 341 otherwise, or 34 when folded,
        // closing a quarter of the remaining gap each frame.
        height = Mathf.Lerp(height, expand ? (inspector.active ? 341 + 54 : 341) : 34, moveSpeed);

        // Entries are opened while fully expanded; otherwise they and the highlight are closed, so
        // they stay hidden during the animation.
        if (fullExpanded)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i]._Open();
            }
        }
        else
        {
            selectBgImage.gameObject.SetActive(false);
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i]._Close();
            }
        }

        this.UpdateTopButtons(hasDisable, hasEnable);
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// Hide-all shows when any part is visible and show-all when any is hidden. When both show,
    /// hide-all moves 70 further left to make room.
    /// </summary>
    private void UpdateTopButtons(bool hasDisable, bool hasEnable)
    {
        this.disableAllButton.gameObject.SetActive(hasEnable);
        this.enableAllButton.gameObject.SetActive(hasDisable);
        this.foldButton.gameObject.SetActive(this.expand && this.fullExpanded);
        this.expandButton.gameObject.SetActive(!this.expand && this.height < 50);
        this.disableAllButtonTrans.anchoredPosition = hasDisable ? new Vector2(-73f - 70, -1) : new Vector2(-73, -1);
    }

    /// <summary>
    /// While the panel is not fully expanded the inspector receives part 0, so nothing is inspected
    /// in a folded panel.
    /// </summary>
    private void OnSelectedPartChange()
    {
        int pId = mechaEditor.selection.partId;
        if (!this.fullExpanded)
        {
            pId = 0;
        }
        this.inspector.SetSelectedPartId(pId);
        this.selectBgImage.gameObject.SetActive(pId > 0);
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i] != null && entries[i].partId == pId)
            {
                selectBgImage.rectTransform.anchoredPosition = entries[i].rectTrans.anchoredPosition + new Vector2(-4f, 3f);
                selectBgImage.rectTransform.sizeDelta = entries[i].rectTrans.sizeDelta + new Vector2(7f, 6f);
                Color color3 = entries[i].images[1].color;
                color3.a *= 2f;
                selectBgImage.color = color3;
                break;
            }
        }
    }

    public void OnEntryToggleClick(int partId)
    {
        // XOR flips only this part's hide bit; the history is then marked and the DIY property
        // recalculated for the new mask.
        mechaEditor.mechaAppearance.partHideMask ^= (1UL << partId);
        if (inspector.active)
        {
            inspector.RefreshTitle();
        }
        mechaEditor.MarkUsedInHistory();
        mechaEditor.CalcDIYProperty();
    }

    public void OnEntryClick(int partId)
    {
        // Clicking the selected part again clears the selection to 0.
        if (mechaEditor.selection.partId == partId)
        {
            mechaEditor.selection.partId = 0;
        }
        else
        {
            mechaEditor.selection.partId = partId;
        }
        mechaEditor.MarkUsedInHistory();
    }

    private void OnDisableAllButtonClick()
    {
        // Sets the hide bit for every part whose colour slot is not 2; OnEnableAllButtonClick
        // clears the same set of bits.
        for (int i = 0; i < layouts.Length; i++)
        {
            if (layouts[i].w != 2)
            {
                mechaEditor.mechaAppearance.partHideMask |= (1UL << layouts[i].z);
            }
        }
        if (inspector.active)
        {
            inspector.RefreshTitle();
        }
        mechaEditor.MarkUsedInHistory();
        mechaEditor.CalcDIYProperty();
    }

    private void OnEnableAllButtonClick()
    {
        for (int i = 0; i < layouts.Length; i++)
        {
            if (layouts[i].w != 2)
            {
                mechaEditor.mechaAppearance.partHideMask &= ~(1UL << layouts[i].z);
            }
        }
        if (inspector.active)
        {
            inspector.RefreshTitle();
        }
        mechaEditor.MarkUsedInHistory();
        mechaEditor.CalcDIYProperty();
    }

    private void OnFoldButtonClick()
    {
        // Folding and expanding both clear the selection, so the highlight and the inspector start
        // empty.
        this.expand = false;
        mechaEditor.selection.partId = 0;
    }

    private void OnExpandButtonClick()
    {
        this.expand = true;
        mechaEditor.selection.partId = 0;
    }
}
