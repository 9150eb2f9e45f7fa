/*
 * Draws an extrude filter's control points as an editable 2D graph and turns pointer input into
 * edits of the filter's pointSet and stateSet. On open, the zoom is chosen from filter.size and
 * pooled point and segment widgets are activated. Each update then applies scroll zoom, background
 * panning and vertical point dragging, marks the selected points, and repositions every widget
 * from the filter data. Pointer callbacks only record flags and event objects for _OnUpdate to
 * read, while point widgets report presses through OnPointLeftDown/Up and OnPointRightDown. Every
 * edit ends with filter.Normalize followed by boneArmorData.NotifyDataChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIMechaBoneInspectorExtrudeGraph : UIMechaBoneInspectorBase, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public VoxelFilter_Extrude filter;

    public RectTransform contentRect;
    public RectTransform graphRect;
    public Image gridImage;
    private Material gridMat;

    public float _pixelStep = 10;
    private Vector2 _viewCenter;

    /// <summary>
    /// Screen pixels per graph unit on x; y values are drawn ten times larger (see RefreshPoint).
    /// Setting it re-anchors graphRect at -viewCenter * step, rounded to whole pixels, so the view
    /// centre stays at the panel origin while zooming.
    /// </summary>
    public float pixelStep
    {
        get
        {
            return _pixelStep;
        }
        set
        {
            _pixelStep = value;
            Vector2 pos = -viewCenter * _pixelStep;
            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);
            graphRect.anchoredPosition = pos;
        }
    }

    /// <summary>
    /// Graph coordinate shown at the panel origin; setting it moves graphRect with the same rounded
    /// formula as pixelStep.
    /// </summary>
    public Vector2 viewCenter
    {
        get
        {
            return _viewCenter;
        }
        set
        {
            _viewCenter = value;
            Vector2 pos = -viewCenter * _pixelStep;
            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);
            graphRect.anchoredPosition = pos;
        }
    }
    /// <summary>
    /// Pan and edit bounds packed as (minX, minY, maxX, maxY): x runs from 0 to filter.size (10
    /// without a filter), y from 1 to 15 on the grid's tenfold y scale, which is 0.1 to 1.5 in
    /// pointSet.
    /// </summary>
    public Vector4 minmaxPos
    {
        get
        {
            return new Vector4(0, 1, filter == null ? 10 : filter.size, 15);
        }
    }


    public UIMechaExtrudePoint pointPrefab;
    public Image linePrefab;
    /// <summary>
    /// Fixed pools of 256 widgets; point i shows pointSet[i] for i in 0..filter.size, so
    /// filter.size must stay at most 255.
    /// </summary>
    private UIMechaExtrudePoint[] points;
    private Image[] lines;
    public Color xLineColor;
    public Color zLineColor;
    [NonSerialized]
    public List<int> selectedPoints;

    public bool hovering;
    public PointerEventData hoveringEvt;
    public bool dragging;
    public PointerEventData draggingEvt;

    public bool pointDragging;
    public PointerEventData pointDraggingEvt;
    public bool pointDragged;
    /// <summary>
    /// Vertical movement held back during a Ctrl drag until it is large enough to reach the next
    /// 1/40 snap step.
    /// </summary>
    private Vector2 accPointDragDelta;

    /// <summary>
    /// Point newly added to the selection by the current press, so the matching release does not
    /// toggle it back off.
    /// </summary>
    private int _downCtrlIndex = -1;
    /// <summary>
    /// Point left mid-cycle by the previous right click, or -1 when the next right click starts a
    /// fresh cycle.
    /// </summary>
    private int _lastSwitchPoint = -1;

    protected override void _OnCreate()
    {
        this.points = new UIMechaExtrudePoint[256];
        this.lines = new Image[256];
        // Each graph gets its own copy of the grid material, destroyed again in _OnDestroy.
        this.gridMat = UnityEngine.Object.Instantiate(gridImage.material);
        this.gridImage.material = this.gridMat;
        this.selectedPoints = new List<int>();
    }

    protected override void _OnDestroy()
    {
        this.points = null;
        this.lines = null;
        UnityEngine.Object.Destroy(this.gridMat);
        this.gridMat = null;
        this.selectedPoints = null;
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
        // Starting zoom is the whole number of pixels per point across a 305-pixel span, snapped
        // to 10, 8, 7 or 6: size 20 gives 15 → 10, size 30 gives 10 → 8 (only values above 10 give
        // 10), size 38 gives 8 → 7, size 40 gives 7 → 6.
        int new_ps = (int)(305 / filter.size);
        if (new_ps > 10)
        {
            new_ps = 10;
        }
        else if (new_ps > 8)
        {
            new_ps = 8;
        }
        else if (new_ps > 7)
        {
            new_ps = 7;
        }
        else
        {
            new_ps = 6;
        }
        // Both setters reposition graphRect; the second call leaves it at the new centre with the
        // new step.
        this.pixelStep = new_ps;
        // Centres on the middle point horizontally and at 6 on the tenfold scale, which is y =
        // 0.6.
        this.viewCenter = new Vector2(filter.size / 2f, 6f);

        // 立即实例化本地的控制点和绘制线
        // 数量是 滤镜点数 + 1 ，包括【前缀】【后缀】
        for (int i = 0; i <= filter.size; i++)
        {
            this.GetOrCreatePoint(i);
        }
        // Hides widgets left active by a larger filter; points keep filter.size + 1 active
        // entries.
        this.DisableTailUIs(filter.size + 1, this.points);
        // 数量是 滤镜点数 ，【后缀】不是自己的，不需要绘制
        for (int i = 0; i < filter.size; i++)
        {
            this.GetOrCreateLine(i);
        }
        this.DisableTailUIs(filter.size, this.lines);
    }

    protected override void _OnClose()
    {
        // Hides every pooled widget and drops all interaction state, so a reopen starts with no
        // selection and no drag in progress.
        this.DisableTailUIs(0, this.points);
        this.DisableTailUIs(0, this.lines);
        this.hovering = false;
        this.dragging = false;
        this.pointDragging = false;
        this.pointDragged = false;
        this.pointDraggingEvt = null;
        this._downCtrlIndex = -1;
        this._lastSwitchPoint = -1;
        this.accPointDragDelta = Vector2.zero;
        this.ClearSelectedPoints();
    }

    protected override void _OnUpdate()
    {
        Vector4 minmaxPos = this.minmaxPos;
        // 为了防止图形变形，矩阵的大小应为奇数
        this.graphRect.sizeDelta = new Vector2(
            80 * pixelStep + 1,
            80 * pixelStep + 1);

        if (this.mechaEditor.input.blankClick)
        {
            this.ClearSelectedPoints();
        }

        if (this.hovering && this.hoveringEvt != null)
        {
            // Zooms by the summed scroll axes, then rounds and clamps to 6–20 pixels per unit;
            // every assignment goes through the setter, so graphRect follows.
            this.pixelStep += this.hoveringEvt.scrollDelta.x + this.hoveringEvt.scrollDelta.y;
            this.pixelStep = Mathf.Round(this.pixelStep);
            this.pixelStep = Mathf.Clamp(this.pixelStep, 6, 20);
        }

        // 左键拖拽坐标系
        if (this.dragging && this.draggingEvt != null)
        {
            // Pans opposite to the pointer movement, converted from pixels to graph units, then
            // clamps the centre to 5 units beyond minmaxPos on every side (x −5 to size+5, y −4 to
            // 20).
            Vector2 clip = this.viewCenter - this.draggingEvt.delta / this.pixelStep;
            this.viewCenter -= this.draggingEvt.delta / this.pixelStep;
            if (clip.x < minmaxPos.x - 5) clip.x = minmaxPos.x - 5;
            if (clip.x > minmaxPos.z + 5) clip.x = minmaxPos.z + 5;
            if (clip.y < minmaxPos.y - 5) clip.y = minmaxPos.y - 5;
            if (clip.y > minmaxPos.w + 5) clip.y = minmaxPos.w + 5;
            this.viewCenter = clip;
        }

        // 选择点 拖拽点
        // 这里的事件数据非常稀疏 必须使用连续的数据
        if (this.pointDragging && this.pointDraggingEvt != null)
        {
            // Movements of 0.25 pixels or less are ignored and do not mark the press as a drag, so
            // a slightly shaky click still counts as a click in OnPointLeftUp.
            Vector2 realMoveDelta = this.pointDraggingEvt.delta;
            if (realMoveDelta.magnitude > 0.25f)
            {
                this.pointDragged = true;

                // 在x方向禁用精确操作
                realMoveDelta.x = 0;

                if (this.mechaEditor.input.ctrl)
                {
                    // With Ctrl, small moves are banked until the total passes pixelStep/3.98
                    // pixels, just over one 1/40 snap step (10 * pixelStep / 40 = pixelStep/4
                    // pixels). For example, at pixelStep 8 the threshold is about 2.01 pixels, and
                    // the banked amount is then applied at once.
                    if (Mathf.Abs(this.accPointDragDelta.y + realMoveDelta.y) < this.pixelStep / 3.98f)
                    {
                        this.accPointDragDelta += realMoveDelta;
                        realMoveDelta = Vector2.zero;
                    }
                    else
                    {
                        realMoveDelta += this.accPointDragDelta;
                        this.accPointDragDelta = Vector2.zero;
                    }
                }

                for (int i = 0; i < this.selectedPoints.Count; i++)
                {
                    int selectedIndex = this.selectedPoints[i];
                    // Converts the pixel delta to pointSet units; y is drawn at 10 * pixelStep
                    // pixels per unit, so 20 pixels at pixelStep 10 moves y by 0.2.
                    Vector2 point = filter.pointSet[selectedIndex] + (realMoveDelta / 10f) / this.pixelStep;

                    // Clamps to x in [0, size] and y in [0.1, 1.5], which are the minmaxPos bounds
                    // taken out of the tenfold y scale.
                    if (point.x < minmaxPos.x) point.x = minmaxPos.x;
                    if (point.x > minmaxPos.z) point.x = minmaxPos.z;
                    if (point.y < minmaxPos.y / 10f) point.y = minmaxPos.y / 10f;
                    if (point.y > minmaxPos.w / 10f) point.y = minmaxPos.w / 10f;

                    if (this.mechaEditor.input.ctrl)
                    {
                        // ctrl对齐到 1/4
                        point.x = Mathf.Round(point.x * 4f) / 4f;
                        // y snaps to 1/40 in pointSet, which is 1/4 on the displayed scale; for
                        // example, 0.637 becomes 0.625.
                        point.y = Mathf.Round(point.y *40f) / 40f;
                    }
                    else
                    {
                        // Without Ctrl, values round to 1/(10 * pixelStep), which for y is exactly
                        // one screen pixel at the current zoom; at pixelStep 10, 0.6234 becomes
                        // 0.62.
                        point.x = Mathf.Round(point.x * this.pixelStep * 10f) / this.pixelStep / 10f;
                        point.y = Mathf.Round(point.y * this.pixelStep * 10f) / this.pixelStep / 10f;
                    }
                    filter.pointSet[selectedIndex] = point;
                    // A moved Rejected point becomes Modified, and for every moved point the first
                    // and last points (indices 0 and filter.size) are promoted the same way.
                    if (filter.stateSet[selectedIndex] == (int)ExtrudeStateFlag.Rejected)
                    {
                        filter.stateSet[selectedIndex] = (int)ExtrudeStateFlag.Modified;
                    }
                    if (filter.stateSet[0] == (int)ExtrudeStateFlag.Rejected)
                    {
                        filter.stateSet[0] = (int)ExtrudeStateFlag.Modified;
                    }
                    if (filter.stateSet[filter.size] == (int)ExtrudeStateFlag.Rejected)
                    {
                        filter.stateSet[filter.size] = (int)ExtrudeStateFlag.Modified;
                    }
                }
                // Normalize and the change notification run once per frame of movement, after all
                // selected points are written.
                this.filter.Normalize();
                this.boneArmorData.NotifyDataChanged();
            }
        }

        // Selection flags are rebuilt from selectedPoints every frame, so the point widgets carry
        // no selection state of their own between frames.
        for (int i = 0; i <= filter.size; i++)
        {
            this.points[i].selected = false;
        }
        for (int i = 0; i < this.selectedPoints.Count; i++)
        {
            this.points[this.selectedPoints[i]].selected = true;
        }

        // Passes the grid rect size, the zoom and the point count to the grid material every
        // frame.
        this.gridImage.materialForRendering.SetVector("_GridSettings",
            new Vector4(
                this.gridImage.rectTransform.rect.width,
                this.gridImage.rectTransform.rect.height,
                this.pixelStep,
                filter.size));

        // Repositions every point and segment from the filter each frame, so changes made to the
        // filter elsewhere also show.
        for (int i = 0; i <= filter.size; i++)
        {
            this.RefreshPoint(i);
        }
        for (int i = 0; i < filter.size; i++)
        {
            this.RefreshLine(i);
        }
    }

    /// <summary>
    /// Returns the pooled widget at index. On first use it clones the prefab under the prefab's own
    /// parent and resets the clone's transform; later calls reuse the cached instance.
    /// </summary>
    private T GetOrCreateUI<T>(T prefab, int index, T[] pool) where T : Component
    {
        T ui = pool[index];
        if (pool[index] == null)
        {
            ui = UnityEngine.Object.Instantiate(prefab, prefab.transform.parent);
            CommonUtils.SetTransformIdentity(ui);
            pool[index] = ui;
        }
        return ui;
    }

    /// <summary>
    /// Deactivates widgets from startIndex onward and stops at the first empty slot or already
    /// inactive widget, so it relies on active widgets forming a contiguous run from index 0.
    /// </summary>
    private void DisableTailUIs<T>(int startIndex, T[] pool) where T : Component
    {
        for (int i = startIndex; i < pool.Length; i++)
        {
            if (pool[i] != null && pool[i].gameObject.activeSelf)
            {
                pool[i].gameObject.SetActive(false);
            }
            else
            {
                break;
            }
        }
    }


    private UIMechaExtrudePoint GetOrCreatePoint(int index)
    {
        // Binds the pooled widget to this graph and its point index, positions it, then activates
        // it.
        UIMechaExtrudePoint ui = this.GetOrCreateUI(this.pointPrefab, index, this.points);
        ui.graph = this;
        ui.index = index;
        this.RefreshPoint(index);
        ui.gameObject.SetActive(true);
        return ui;
    }

    private Image GetOrCreateLine(int index)
    {
        Image ui = this.GetOrCreateUI(this.linePrefab, index, this.lines);
        this.RefreshLine(index);
        // Segment colour follows the filter axis: ZX uses xLineColor, and any other axis uses
        // zLineColor.
        ui.color = this.filter.axis == EAxis.ZX ? this.xLineColor : this.zLineColor;
        ui.gameObject.SetActive(true);
        return ui;
    }

    public void RefreshPoint(int index)
    {
        // Point i is drawn at pointSet[i] * pixelStep with y scaled by a further 10; for example,
        // (3, 0.6) at step 10 lands at (30, 60) pixels.
        Vector2 pos = this.filter.pointSet[index] * this._pixelStep;
        pos.y *= 10;
        this.points[index].position = pos;
        this.points[index].SetPointState(this.filter.axis, this.filter.stateSet[index]);
    }
    public void RefreshLine(int index)
    {
        // Segment i joins points i and i+1. It is centred at their midpoint, rotated to their
        // direction in display space (y scaled by 10), 3 pixels thick, and 5 pixels shorter than
        // the displayed distance. For example, (0, 0.1) to (1, 0.1) at step 10 gives length 5,
        // angle 0 and centre (5, 10).
        Vector2 v = this.filter.pointSet[index + 1] - this.filter.pointSet[index];
        Vector2 pos = (this.filter.pointSet[index] + this.filter.pointSet[index + 1]) * (this._pixelStep / 2);
        v.y *= 10;
        pos.y *= 10;
        float rot = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
        ((RectTransform)this.lines[index].transform).anchoredPosition = pos;
        ((RectTransform)this.lines[index].transform).sizeDelta = new Vector2(v.magnitude * this._pixelStep - 5, 3);
        ((RectTransform)this.lines[index].transform).localEulerAngles = new Vector3(0, 0, rot);
    }


    public void OnPointerEnter(PointerEventData pointer)
    {
        this.hovering = true;
        // Only the event object is kept; _OnUpdate reads its scrollDelta while hovering.
        this.hoveringEvt = pointer;
    }
    public void OnPointerExit(PointerEventData pointer)
    {
        this.hovering = false;
    }
    public void OnPointerDown(PointerEventData pointer)
    {
        // A left press on the background starts panning, and any press there ends a pending second
        // right-click step.
        if (pointer.button == PointerEventData.InputButton.Left)
        {
            this.dragging = true;
            this.draggingEvt = pointer;
        }
        this._lastSwitchPoint = -1;
    }
    public void OnPointerUp(PointerEventData pointer)
    {
        // Releasing on the background clears the selection only for a plain click: no Shift or
        // Ctrl held, and the event system did not report a drag.
        if (!this.mechaEditor.input.shift && !this.mechaEditor.input.ctrl && !pointer.dragging)
        {
            this.ClearSelectedPoints();
        }
        this.dragging = false;
    }
    public void ClearSelectedPoints()
    {
        this.selectedPoints.Clear();
    }
    public void OnPointLeftDown(int index, PointerEventData pointer)
    {
        // Pressing an unselected point selects it, replacing the selection unless Shift or Ctrl is
        // held. Pressing an already selected point keeps the selection, so a drag moves the whole
        // group.
        if (!this.selectedPoints.Contains(index))
        {
            if (!this.mechaEditor.input.shift && !this.mechaEditor.input.ctrl)
            {
                this.ClearSelectedPoints();
            }
            this.selectedPoints.Add(index);
            this._downCtrlIndex = index;
        }
        this.pointDragging = true;
        this.pointDragged = false;
        this.pointDraggingEvt = pointer;
        this.accPointDragDelta = Vector2.zero;
        this._lastSwitchPoint = -1;
    }
    public void OnPointLeftUp(int index, PointerEventData pointer)
    {
        // A press without movement acts as a click. With no modifier, the selection becomes just
        // this point (cleared, then re-added below). With Ctrl, a point that was selected before
        // this press is deselected. With Shift, the point stays selected.
        if (!this.pointDragged)
        {
            if (!this.mechaEditor.input.shift && !this.mechaEditor.input.ctrl)
            {
                this.ClearSelectedPoints();
            }
            if (this.selectedPoints.Contains(index))
            {
                if (this.mechaEditor.input.ctrl)
                {
                    if (index != this._downCtrlIndex)
                    {
                        this.selectedPoints.Remove(index);
                    }
                }
            }
            else
            {
                this.selectedPoints.Add(index);
            }
        }
        this.pointDragging = false;
        this.pointDragged = false;
        this.pointDraggingEvt = null;
        this._downCtrlIndex = -1;
        this.accPointDragDelta = Vector2.zero;
    }
    public void OnPointRightDown(int index, PointerEventData pointer)
    {
        // Right clicks cycle the point's state. A first click turns Rejected into Intermediate and
        // swaps Intermediate and Modified; an immediate second click on the same point turns
        // Intermediate or Modified into Rejected. For example, starting from Intermediate:
        // Modified, Rejected, Intermediate. Any left press in between restarts the cycle.
        if (index == this._lastSwitchPoint)
        {
            // 再次切换
            if (this.filter.stateSet[index] == (int)ExtrudeStateFlag.Rejected)
            {
                this.filter.stateSet[index] = (int)ExtrudeStateFlag.Intermediate;
            }
            else if (this.filter.stateSet[index] == (int)ExtrudeStateFlag.Intermediate)
            {
                this.filter.stateSet[index] = (int)ExtrudeStateFlag.Rejected;
            }
            else if (this.filter.stateSet[index] == (int)ExtrudeStateFlag.Modified)
            {
                this.filter.stateSet[index] = (int)ExtrudeStateFlag.Rejected;
            }
            this._lastSwitchPoint = -1;
        }
        else
        {
            // 首次切换
            if (this.filter.stateSet[index] == (int)ExtrudeStateFlag.Rejected)
            {
                this.filter.stateSet[index] = (int)ExtrudeStateFlag.Intermediate;
                this._lastSwitchPoint = -1;
            }
            else if (this.filter.stateSet[index] == (int)ExtrudeStateFlag.Intermediate)
            {
                this.filter.stateSet[index] = (int)ExtrudeStateFlag.Modified;
                this._lastSwitchPoint = index;
            }
            else if (this.filter.stateSet[index] == (int)ExtrudeStateFlag.Modified)
            {
                this.filter.stateSet[index] = (int)ExtrudeStateFlag.Intermediate;
                this._lastSwitchPoint = index;
            }
        }
        
        this.filter.Normalize();
        this.boneArmorData.NotifyDataChanged();
    }

    private void OnApplicationFocus(bool focus)
    {
        // Any focus change, whether gained or lost, drops hover, pan and point-drag state; the
        // selection is kept.
        this.hovering = false;
        this.dragging = false;
        this.pointDragging = false;
        this.pointDragged = false;
        this.pointDraggingEvt = null;
        this._downCtrlIndex = -1;
        this._lastSwitchPoint = -1;
        this.accPointDragDelta = Vector2.zero;
    }
}
