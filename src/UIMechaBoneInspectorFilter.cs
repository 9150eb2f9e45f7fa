/*
 * Lists the filters attached to a bone as a row of buttons and hosts one editor panel each for
 * curve, fan and extrude filters. The selected filter decides which panel is shown: each update
 * rebuilds the button row, opens and updates the matching panel with that filter, closes the other
 * two, and sums the open panels' heights into this inspector's height. Create, init, free, destroy
 * and late-update calls are forwarded to all three panels. New filters come from a prototype menu
 * that offers only kinds the bone lacks, and removal waits for a confirmation message box.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaBoneInspectorFilter : UIMechaBoneInspectorBase
{
    [SerializeField]
    public Text titleText;
    [SerializeField]
    public UIButton addButton;
    [SerializeField]
    public UIButton removeButton;
    [SerializeField]
    public UIMechaBoneFilterButton filterButtonPrefab;
    /// <summary>
    /// Pool of 16 button widgets indexed by filter position.
    /// </summary>
    private UIMechaBoneFilterButton[] filterButtons;

    public GameObject filterProtoGroup;
    public UIButton[] filterProtoButtons;

    [SerializeField]
    public UIMechaBoneInspectorCurveFilter curvePanel;
    [SerializeField]
    public UIMechaBoneInspectorFanFilter fanPanel;
    [SerializeField]
    public UIMechaBoneInspectorExtrudeFilter extrudePanel;

    /// <summary>
    /// Filter whose panel is shown and whose button is highlighted; null means no panel is shown.
    /// </summary>
    private VoxelFilter selectedFilter;
    /// <summary>
    /// Kept apart from selectedFilter so that DoRemoveFilter removes the filter the confirmation
    /// named.
    /// </summary>
    private VoxelFilter delFilter;

    protected override void _OnCreate()
    {
        this.curvePanel._Create();
        this.fanPanel._Create();
        this.extrudePanel._Create();

        this.filterButtons = new UIMechaBoneFilterButton[16];
    }

    protected override void _OnDestroy()
    {
        this.curvePanel._Destroy();
        this.fanPanel._Destroy();
        this.extrudePanel._Destroy();

        this.filterButtons = null;
    }

    protected override bool _OnInit()
    {
        this.curvePanel._Init(this.data);
        this.fanPanel._Init(this.data);
        this.extrudePanel._Init(this.data);
        return true;
    }

    protected override void _OnFree()
    {
        this.curvePanel._Free();
        this.fanPanel._Free();
        this.extrudePanel._Free();
    }

    protected override void _OnRegEvent()
    {
        this.addButton.onClick += this.OnAddButtonClick;
        this.removeButton.onClick += this.OnRemoveButtonClick;
        for (int i = 0; i < this.filterProtoButtons.Length; i++)
        {
            this.filterProtoButtons[i].onClick += this.OnFilterProtoClick;
        }
    }
    protected override void _OnUnregEvent()
    {
        this.addButton.onClick -= this.OnAddButtonClick;
        this.removeButton.onClick -= this.OnRemoveButtonClick;
        for (int i = 0; i < this.filterProtoButtons.Length; i++)
        {
            this.filterProtoButtons[i].onClick -= this.OnFilterProtoClick;
        }
    }


    protected override void _OnOpen()
    {
        this.curvePanel.SetStatic();
        this.fanPanel.SetStatic();
        this.extrudePanel.SetStatic();
        this.RefreshFilterButtonsFull();
        // Opening selects the most recently added filter, if there is one.
        if (this.boneArmorData.filter_cnt > 0)
        {
            this.selectedFilter = this.boneArmorData.filters[this.boneArmorData.filter_cnt - 1];
        }
    }

    protected override void _OnClose()
    {
        // Each panel is switched with SetDynamic(0) before _Close, the same order _OnUpdate uses.
        this.curvePanel.SetDynamic(0);
        this.curvePanel._Close();
        this.fanPanel.SetDynamic(0);
        this.fanPanel._Close();
        this.extrudePanel.SetDynamic(0);
        this.extrudePanel._Close();

        CommonUtils.DisableTailUIs(0, this.filterButtons);
        this.selectedFilter = null;
        this.filterProtoGroup.SetActive(false);
    }

    protected override void _OnUpdate()
    {
        this.RefreshFilterButtonsFull();

        VoxelFilter_Curve curveFilter = this.selectedFilter as VoxelFilter_Curve;
        VoxelFilter_Fan fanFilter = this.selectedFilter as VoxelFilter_Fan;
        VoxelFilter_Extrude extrudeFilter = this.selectedFilter as VoxelFilter_Extrude;

        if (curveFilter != null)
        {
            // If the panel is already showing a different curve filter, it is closed first and
            // then reopened below with the newly selected one.
            if (this.curvePanel.active && this.curvePanel.filter != curveFilter)
            {
                this.curvePanel.SetDynamic(0);
                this.curvePanel.filter = null;
                this.curvePanel._Close();
            }
            this.curvePanel.SetDynamic(this.boneId);
            this.curvePanel.filter = curveFilter;
            this.curvePanel._Open();
            this.curvePanel._Update();
        }
        else
        {
            // With no curve filter selected, the panel is detached and closed.
            this.curvePanel.SetDynamic(0);
            this.curvePanel.filter = null;
            this.curvePanel._Close();
        }

        if (fanFilter != null)
        {
            // Same switch as for the curve panel, applied to fan filters.
            if (this.fanPanel.active && this.fanPanel.filter != fanFilter)
            {
                this.fanPanel.SetDynamic(0);
                this.fanPanel.filter = null;
                this.fanPanel._Close();
            }
            this.fanPanel.SetDynamic(this.boneId);
            this.fanPanel.filter = fanFilter;
            this.fanPanel._Open();
            this.fanPanel._Update();
        }
        else
        {
            this.fanPanel.SetDynamic(0);
            this.fanPanel.filter = null;
            this.fanPanel._Close();
        }

        if (extrudeFilter != null)
        {
            // Same switch again, applied to extrude filters.
            if (this.extrudePanel.active && this.extrudePanel.filter != extrudeFilter)
            {
                this.extrudePanel.SetDynamic(0);
                this.extrudePanel.filter = null;
                this.extrudePanel._Close();
            }
            this.extrudePanel.SetDynamic(this.boneId);
            this.extrudePanel.filter = extrudeFilter;
            this.extrudePanel._Open();
            this.extrudePanel._Update();
        }
        else
        {
            this.extrudePanel.SetDynamic(0);
            this.extrudePanel.filter = null;
            this.extrudePanel._Close();
        }


        // Height is 44 for the button row plus each open panel's height; for example, 44 + 60 =
        // 104 with only the fan panel open.
        float fh = 44;
        if (this.curvePanel.active)
        {
            fh += this.curvePanel.height;
        }
        if (this.fanPanel.active)
        {
            fh += this.fanPanel.height;
        }
        if (this.extrudePanel.active)
        {
            fh += this.extrudePanel.height;
        }
        this.height = fh;
    }

    protected override void _OnLateUpdate()
    {
        this.curvePanel._LateUpdate();
        this.fanPanel._LateUpdate();
        this.extrudePanel._LateUpdate();
    }

    public void RefreshFilterButtonsFull()
    {
        // Buttons start 26.1 pixels past the title's preferred width, truncated to an int.
        int indexX = (int)(this.titleText.preferredWidth + 26.1f);
        for (int i = 0; i < this.boneArmorData.filter_cnt; i++)
        {
            VoxelFilter filter = this.boneArmorData.filters[i];
            UIMechaBoneFilterButton filterUI = CommonUtils.GetOrCreateUI<UIMechaBoneFilterButton>(this.filterButtonPrefab, i, this.filterButtons);
            filterUI.pos = indexX;
            filterUI.SetNameText(filter.displayName);
            indexX += filterUI.width;
            // The selected filter's button is followed by the remove button, which takes a
            // 22-pixel slot.
            if (this.selectedFilter == filter)
            {
                RectTransform delTransform = this.removeButton.transform as RectTransform;
                delTransform.anchoredPosition = new Vector2(indexX, delTransform.anchoredPosition.y);
                indexX += 22;
            }
            // Adds a 6-pixel gap after each button; the add button is placed at the final x.
            indexX += 6;

            // Stores the filter index in the button's data for the click handler.
            filterUI.button.data = i;
            filterUI.button.BindOnClickSafe(this.OnFilterButtonClick);

            // The highlight colour comes from the bone model's thumbnail colour, forced opaque.
            Color c = UIMechaEditor.ToUIColor(this.boneArmorModel.thumbColor);
            c.a = 1.0f;
            filterUI.button.transitions[0].highlightColorOverride = c;
            if (this.selectedFilter == filter)
            {
                filterUI.button.highlighted = true;
            }
            else
            {
                filterUI.button.highlighted = false;
            }
            filterUI.gameObject.SetActive(true);
        } // for each
        this.removeButton.gameObject.SetActive(this.selectedFilter != null);

        int protoIndexX = 0;
        int protoIndexY = 0;
        for (int i = 0; i < this.filterProtoButtons.Length; i++)
        {
            // A prototype is hidden when the bone already has a filter of that kind. Curve kinds
            // also match on axis, and any extrude filter hides both Extrude and ExtrudeScl.
            bool hasThisFilter = false;
            for (int j = 0; j < this.boneArmorData.filter_cnt; j++)
            {
                if (this.filterProtoButtons[i].data == (int)FilterProtoType.CurveX)
                {
                    if (this.boneArmorData.filters[j] is VoxelFilter_Curve && this.boneArmorData.filters[j].axis == EAxis.X)
                    {
                        hasThisFilter = true;
                        break;
                    }
                }
                else if (this.filterProtoButtons[i].data == (int)FilterProtoType.CurveZ)
                {
                    if (this.boneArmorData.filters[j] is VoxelFilter_Curve && this.boneArmorData.filters[j].axis == EAxis.Z)
                    {
                        hasThisFilter = true;
                        break;
                    }
                }
                else if (this.filterProtoButtons[i].data == (int)FilterProtoType.Fan)
                {
                    if (this.boneArmorData.filters[j] is VoxelFilter_Fan)
                    {
                        hasThisFilter = true;
                        break;
                    }
                }
                else if (this.filterProtoButtons[i].data == (int)FilterProtoType.Extrude)
                {
                    if (this.boneArmorData.filters[j] is VoxelFilter_Extrude)
                    {
                        hasThisFilter = true;
                        break;
                    }
                }
                else if (this.filterProtoButtons[i].data == (int)FilterProtoType.ExtrudeScl)
                {
                    if (this.boneArmorData.filters[j] is VoxelFilter_Extrude)
                    {
                        hasThisFilter = true;
                        break;
                    }
                }
            } // for filter
            this.filterProtoButtons[i].gameObject.SetActive(!hasThisFilter);
            (this.filterProtoButtons[i].transform as RectTransform).anchoredPosition =
                new Vector2(protoIndexX, protoIndexY);
            // Visible prototypes stack downward in 22-pixel rows; hidden ones are still positioned
            // but take up no row.
            if (!hasThisFilter)
            {
                protoIndexY -= 22;
            }
            // With no filters, every prototype is visible and the list wraps into a new column 80
            // pixels to the right after three rows, so the fourth button lands at (80, 0).
            if (this.boneArmorData.filter_cnt == 0 && protoIndexY <= -22 * 3)
            {
                protoIndexX += 80;
                protoIndexY = 0;
            }
        }

        // Hides buttons left over from filters that have been removed.
        CommonUtils.DisableTailUIs(this.boneArmorData.filter_cnt, this.filterButtons);

        RectTransform addTransform = this.addButton.transform as RectTransform;
        addTransform.anchoredPosition = new Vector2(indexX, addTransform.anchoredPosition.y);
        // The add button disappears once the bone has three or more filters.
        if (this.boneArmorData.filter_cnt >= 3)
        {
            this.addButton.gameObject.SetActive(false);
        }
        else
        {
            this.addButton.gameObject.SetActive(true);
        }
    }

    public void OnAddButtonClick(int obj)
    {
        this.selectedFilter = null;
        // Deselecting closes the current panel on the next update; the prototype menu toggles open
        // or shut.
        this.filterProtoGroup.SetActive(!this.filterProtoGroup.activeSelf);
    }
    public void OnRemoveButtonClick(int obj)
    {
        if (this.selectedFilter != null)
        {
            // The filter to delete is stored and confirmation is requested, with DoRemoveFilter
            // handed to the message box as its callback.
            this.delFilter = this.selectedFilter;
            UIMessageBox.Show(Localization.Translate("删除滤镜窗标题"), 
                string.Format(Localization.Translate("删除滤镜窗文字"), Localization.Translate(this.delFilter.displayName)), 
                Localization.Translate("取消"), Localization.Translate("删除"), 2, null, this.DoRemoveFilter);
        }
        this.filterProtoGroup.SetActive(false);
    }
    /// <summary>
    /// Removes the filter named in the confirmation and clears the selection, so no panel keeps
    /// showing it.
    /// </summary>
    private void DoRemoveFilter()
    {
        if (this.delFilter != null)
        {
            this.boneArmorData.RemoveFilter(this.delFilter);
        }
        this.selectedFilter = null;
        this.delFilter = null;
    }
    public void OnFilterButtonClick(int index)
    {
        VoxelFilter filter = this.boneArmorData.GetFilterByIndex(index);
        // Clicking the selected filter's button deselects it; clicking any other filter's button
        // selects that filter.
        if (this.selectedFilter != filter)
        {
            this.selectedFilter = filter;
        }
        else
        {
            this.selectedFilter = null;
        }
        this.filterProtoGroup.SetActive(false);
    }
    public void OnFilterProtoClick(int obj)
    {
        // Each prototype pushes a new filter and selects it: CurveX and CurveZ make curve filters
        // on X and Z, Fan makes a fan filter on ZX, Extrude makes an extrude filter on ZX, and
        // ExtrudeScl makes an extrude filter on XZ.
        if (obj == (int)FilterProtoType.CurveX)
        {
            VoxelFilter filter = this.boneArmorData.PushFilter((int)FilterType.Curve, EAxis.X);
            this.selectedFilter = filter;
        }
        else if (obj == (int)FilterProtoType.CurveZ)
        {
            VoxelFilter filter = this.boneArmorData.PushFilter((int)FilterType.Curve, EAxis.Z);
            this.selectedFilter = filter;
        }
        else if (obj == (int)FilterProtoType.Fan)
        {
            VoxelFilter filter = this.boneArmorData.PushFilter((int)FilterType.Fan, EAxis.ZX);
            this.selectedFilter = filter;
        }
        else if (obj == (int)FilterProtoType.Extrude)
        {
            VoxelFilter filter = this.boneArmorData.PushFilter((int)FilterType.Extrude, EAxis.ZX);
            this.selectedFilter = filter;
        }
        else if (obj == (int)FilterProtoType.ExtrudeScl)
        {
            VoxelFilter filter = this.boneArmorData.PushFilter((int)FilterType.Extrude, EAxis.XZ);
            this.selectedFilter = filter;
        }
        this.filterProtoGroup.SetActive(false);
    }
}
