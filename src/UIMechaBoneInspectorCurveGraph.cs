/*
 * Draws a curve filter as point handles joined by rotated line images over a zoomable, pannable
 * grid, and turns pointer input into edits of filter.pointSet and filter.stateSet. Opening picks a
 * zoom from filter.size and activates filter.size + 1 pooled points and filter.size lines. Each
 * update applies scroll zoom, background panning and point dragging, syncs the selection flags,
 * and repositions every handle and line. OnPointLeftDown, OnPointLeftUp and OnPointRightDown take
 * a point index and share selectedPoints, the drag flags and _lastSelectPoint with that update
 * loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.UI;

#pragma warning disable 0649

public class UIMechaBoneInspectorCurveGraph : UIMechaBoneInspectorBase, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public VoxelFilter_Curve filter;

    public RectTransform contentRect;

    public RectTransform graphRect;

    public Image gridImage;

    private Material gridMat;

    /// <summary>
    /// On-screen pixels per filter unit; every point and line position is its filter coordinate
    /// times this value.
    /// </summary>
    public float _pixelStep = 10f;

    /// <summary>
    /// Filter-space point shown at the graph's origin; graphRect is offset by its negation times
    /// _pixelStep.
    /// </summary>
    private Vector2 _viewCenter;

    public UIMechaCurvePoint pointPrefab;

    public Image linePrefab;

    public Color xLineColor;

    public Color zLineColor;

    private UIMechaCurvePoint[] points;

    private Image[] lines;

    /// <summary>
    /// Indices into filter.pointSet of the selected points. UIMechaBoneInspectorCurveFilter reads
    /// this list each frame to fill its fields.
    /// </summary>
    [NonSerialized]
    public List<int> selectedPoints;

    public bool hovering;

    public PointerEventData hoveringEvt;

    public bool dragging;

    public PointerEventData draggingEvt;

    public bool pointDragging;

    public PointerEventData pointDraggingEvt;

    /// <summary>
    /// Set once a point drag moves more than a quarter pixel, which tells OnPointLeftUp that the
    /// press was a drag and not a click.
    /// </summary>
    public bool pointDragged;

    /// <summary>
    /// Pixel motion held back while ctrl-snapping, until it adds up to just over a quarter unit.
    /// </summary>
    private Vector2 accPointDragDelta;

    /// <summary>
    /// The point newly added to the selection by the current press, so that a ctrl release does not
    /// toggle it straight back off.
    /// </summary>
    private int _downCtrlIndex = -1;

    /// <summary>
    /// The point whose state a right click last advanced, so that a second right click on it ends
    /// the cycle at 0.
    /// </summary>
    private int _lastSelectPoint = -1;

    public float pixelStep
    {
        get
        {
            return _pixelStep;
        }
        set
        {
            _pixelStep = value;
            // Both setters move graphRect so that viewCenter lands on the origin, rounded to whole
            // pixels: viewCenter (8, 0) at step 15 gives anchoredPosition (-120, 0).
            Vector2 vec = -viewCenter * _pixelStep;
            vec.x = Mathf.Round(vec.x);
            vec.y = Mathf.Round(vec.y);
            graphRect.anchoredPosition = vec;
        }
    }

    public Vector2 viewCenter
    {
        get
        {
            return _viewCenter;
        }
        set
        {
            _viewCenter = value;
            Vector2 vec = -viewCenter * _pixelStep;
            vec.x = Mathf.Round(vec.x);
            vec.y = Mathf.Round(vec.y);
            graphRect.anchoredPosition = vec;
        }
    }

    /// <summary>
    /// Bounds are (minH, minV, maxH, maxV) in filter units. Each half extent is (box size + 41) / 2
    /// in integer division, so a maxBox.x of 19 gives 30. The horizontal half uses the box axis
    /// matching filter.axis, or Y when there is no filter; the vertical half always uses the y
    /// extent.
    /// </summary>
    public Vector4 minmaxPos
    {
        get
        {
            EAxis axis = EAxis.Y;
            if (filter != null)
                axis = filter.axis;
            int xmax = ((boneArmorModel.maxBox.x) + 41) / 2;
            int ymax = ((boneArmorModel.maxBox.y) + 41) / 2;
            int zmax = ((boneArmorModel.maxBox.z) + 41) / 2;
            int smax = axis == EAxis.Z ? zmax : (axis == EAxis.X ? xmax : ymax);
            int xzmax = ymax;
            return new Vector4(-smax, -xzmax, smax, xzmax);
        }
    }

    protected override void _OnCreate()
    {
        points = new UIMechaCurvePoint[256];
        lines = new Image[256];
        // The grid material is instanced so that the _GridSettings written on each update change
        // only this panel's copy; _OnDestroy destroys the copy.
        gridMat = Instantiate(gridImage.material);
        gridImage.material = gridMat;
        selectedPoints = new List<int>();
    }

    protected override void _OnDestroy()
    {
        points = null;
        lines = null;
        Destroy(gridMat);
        gridMat = null;
        selectedPoints = null;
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
        // The integer result of 305 / filter.size is snapped down to a zoom of 20, 15, 10, 8, 7 or
        // 6, so filter.size must be positive. Size 16 gives 19, which is above 15, so the zoom is
        // 15. Size 40 gives 7, which is not above 7, so the zoom is 6. The view then starts at
        // (size / 2, 0).
        var iPixelStep = 305 / filter.size;
        if (iPixelStep > 20)
            iPixelStep = 20;
        else if (iPixelStep > 15)
            iPixelStep = 15;
        else if (iPixelStep > 10)
            iPixelStep = 10;
        else if (iPixelStep > 8)
            iPixelStep = 8;
        else if (iPixelStep > 7)
            iPixelStep = 7;
        else
            iPixelStep = 6;
        pixelStep = iPixelStep;
        viewCenter = new Vector2(filter.size / 2.0f, 0f);

        for (int i = 0; i <= filter.size; ++i)
        {
            GetOrCreatePoint(i);
        }
        // The pools keep instances from earlier opens, and entries past the active count are
        // hidden. There is one more point than there are lines because each line joins two
        // neighbouring points.
        DisableTailUIs(filter.size + 1, points);

        for (int i = 0; i < filter.size; ++i)
        {
            GetOrCreateLine(i);
        }
        DisableTailUIs(filter.size, lines);
    }

    /// <summary>
    /// Closing hides every pooled handle and line and resets all interaction state, the selection
    /// included.
    /// </summary>
    protected override void _OnClose()
    {
        DisableTailUIs(0, points);
        DisableTailUIs(0, lines);
        hovering = false;
        dragging = false;
        pointDragging = false;
        pointDragged = false;
        pointDraggingEvt = null;
        _downCtrlIndex = -1;
        _lastSelectPoint = -1;
        accPointDragDelta = Vector2.zero;
        ClearSelectedPoints();
    }

    protected override void _OnUpdate()
    {
        Vector4 minMax = this.minmaxPos;
        // The graph rect spans 80 units plus one pixel at the current zoom; at step 10 that is 801
        // pixels.
        graphRect.sizeDelta = new Vector2(80f * pixelStep + 1f, 80f * pixelStep + 1f);

        if (mechaEditor.input.blankClick)
        {
            ClearSelectedPoints();
        }
        // Scrolling changes the zoom by whole steps, clamped to 6..20. Each pixelStep assignment
        // also re-anchors graphRect around viewCenter.
        if (hovering && hoveringEvt != null)
        {
            pixelStep += hoveringEvt.scrollDelta.x + hoveringEvt.scrollDelta.y;
            pixelStep = Mathf.Round(pixelStep);
            pixelStep = Mathf.Clamp(pixelStep, 6f, 20f);
        }
        
        // A background drag pans by the pointer delta converted to units (pixels / pixelStep). The
        // centre is kept at least 5 units inside minmaxPos, and the clamped value is what ends up
        // in viewCenter.
        if(dragging && draggingEvt != null)
        {
            Vector2 delta = viewCenter - draggingEvt.delta / pixelStep;
            viewCenter -= draggingEvt.delta / pixelStep;
            if (delta.x < minMax.x + 5)
                delta.x = minMax.x + 5;
            if (delta.x > minMax.z - 5)
                delta.x = minMax.z - 5;
            if (delta.y < minMax.y + 5)
                delta.y = minMax.y + 5;
            if (delta.y > minMax.w - 5)
                delta.y = minMax.w - 5;
            viewCenter = delta;
        }
        if (pointDragging && pointDraggingEvt != null)
        {
            Vector2 delta = pointDraggingEvt.delta;
            // Motion of a quarter pixel or less is ignored, so a plain click on a point is not
            // counted as a drag. Shift zeroes the horizontal delta so points move only vertically.
            if (delta.magnitude > 0.25f)
            {
                pointDragged = true;
                if (mechaEditor.input.shift)
                    delta.x = 0;
                // With ctrl, small deltas are accumulated until either axis reaches pixelStep /
                // 3.98 pixels and are then applied at once. At step 10 the threshold is about 2.51
                // pixels against a 2.5-pixel quarter unit, so each applied move rounds to the next
                // quarter-unit snap.
                if (mechaEditor.input.ctrl)
                {
                    Vector2 deltaAcc = accPointDragDelta + delta;
                    if (Mathf.Abs(deltaAcc.x) < pixelStep / 3.98f && Mathf.Abs(deltaAcc.y) < pixelStep / 3.98f)
                    {
                        accPointDragDelta += delta;
                        delta = Vector2.zero;
                    }
                    else
                    {
                        delta = deltaAcc;
                        accPointDragDelta = Vector2.zero;
                    }
                }
                for (int i = 0; i < selectedPoints.Count; i++)
                {
                    int index = selectedPoints[i];
                    // Each selected point is moved, clamped to minmaxPos, then snapped to quarter
                    // units with ctrl or to whole pixels (1 / pixelStep) without it; an x of 1.37
                    // with ctrl becomes 1.25.
                    Vector2 pos = (filter.pointSet[index] + delta / pixelStep);
                    if (pos.x < minMax.x)
                        pos.x = minMax.x;
                    if (pos.x > minMax.z)
                        pos.x = minMax.z;
                    if (pos.y < minMax.y)
                        pos.y = minMax.y;
                    if (pos.y > minMax.w)
                        pos.y = minMax.w;
                    if (mechaEditor.input.ctrl)
                    {
                        pos.x = Mathf.Round(pos.x * 4f) / 4f;
                        pos.y = Mathf.Round(pos.y * 4f) / 4f;
                    }
                    else
                    {
                        pos.x = Mathf.Round(pos.x * pixelStep) / pixelStep;
                        pos.y = Mathf.Round(pos.y * pixelStep) / pixelStep;
                    }

                    filter.pointSet[index] = pos;
                    // A moved point on auto (0) becomes hard (2), and the first and last points
                    // are promoted the same way.
                    if (filter.stateSet[index] == 0)
                        filter.stateSet[index] = 2;
                    if (filter.stateSet[0] == 0)
                        filter.stateSet[0] = 2;
                    if (filter.stateSet[filter.size] == 0)
                        filter.stateSet[filter.size] = 2;
                }

                filter.Normalize();
                boneArmorData.NotifyDataChanged();
            }
        }
        
        // Selection flags are cleared on every active point and then set again from
        // selectedPoints, so the handles mirror the list.
        for (int i = 0; i <= filter.size; ++i)
        {
            points[i].selected = false;
        }
        for (int i = 0; i < selectedPoints.Count; ++i)
        {
            points[selectedPoints[i]].selected = true;
        }

        // The grid shader receives rect width, rect height, zoom and point count through
        // _GridSettings on the rendering material.
        gridImage.materialForRendering.SetVector("_GridSettings", new Vector4(gridImage.rectTransform.rect.width, gridImage.rectTransform.rect.height, pixelStep, filter.size));
        for (int i = 0; i <= filter.size; ++i)
        {
            RefreshPoint(i);
        }
        for (int i = 0; i < filter.size; ++i)
        {
            RefreshLine(i);
        }
    }

    /// <summary>
    /// Pool slots are filled lazily with copies of the prefab parented beside it, and existing
    /// entries are returned as they are.
    /// </summary>
    private T GetOrCreateUI<T>(T prefab, int index, T[] pool) where T : Component
    {
        T ui = pool[index];
        if (pool[index] == null)
        {
            ui = GameObject.Instantiate(prefab, prefab.transform.parent);
            CommonUtils.SetTransformIdentity(ui);
            pool[index] = ui;
        }
        return ui;
    }

    /// <summary>
    /// Hides entries from startIndex onward and stops at the first null or already inactive one. It
    /// therefore relies on the active entries forming an unbroken prefix, which _OnOpen keeps by
    /// activating indices from 0 upward.
    /// </summary>
    private void DisableTailUIs<T>(int startIndex, T[] pool) where T : Component
    {
        for (int i = startIndex; i < pool.Length; i++)
        {
            if (pool[i] != null && pool[i].gameObject.activeSelf)
            {
                pool[i].gameObject.SetActive(false);
                continue;
            }
            break;
        }
    }

    private UIMechaCurvePoint GetOrCreatePoint(int index)
    {
        UIMechaCurvePoint ui = GetOrCreateUI(pointPrefab, index, points);
        ui.graph = this;
        ui.index = index;
        RefreshPoint(index);
        ui.gameObject.SetActive(true);
        return ui;
    }

    private Image GetOrCreateLine(int index)
    {
        Image ui = GetOrCreateUI(linePrefab, index, lines);
        RefreshLine(index);
        ui.color = ((filter.axis == EAxis.X) ? xLineColor : zLineColor);
        ui.gameObject.SetActive(true);
        return ui;
    }

    public void RefreshPoint(int index)
    {
        // Point i is placed at its filter coordinates times the zoom, and its state goes to
        // SetPointState together with the filter axis.
        points[index].position = filter.pointSet[index] * this._pixelStep;
        points[index].SetPointState(filter.axis, filter.stateSet[index]);
    }

    public void RefreshLine(int index)
    {
        // Line i joins points i and i + 1. It is centred at their midpoint, rotated by the atan2
        // angle in degrees (57.29578 is 180 / π), 3 pixels thick and 5 pixels shorter than the
        // span. Points (0, 0) and (3, 4) at step 10 give centre (15, 20), width 45 and about 53.13
        // degrees.
        Vector2 v = filter.pointSet[index + 1] - filter.pointSet[index];
        float num = Mathf.Atan2(v.y, v.x) * 57.29578f;
        lines[index].rectTransform.anchoredPosition = (filter.pointSet[index] + filter.pointSet[index + 1]) * (_pixelStep / 2.0f);
        lines[index].rectTransform.sizeDelta = new Vector2(v.magnitude * _pixelStep - 5f, 3f);
        lines[index].rectTransform.localEulerAngles = new Vector3(0f, 0f, num);
    }

    public void OnPointerEnter(PointerEventData pointer)
    {
        hovering = true;
        hoveringEvt = pointer;
    }

    public void OnPointerExit(PointerEventData pointer)
    {
        // Exit only clears the flag; hoveringEvt is kept but is ignored until the next enter.
        hovering = false;
    }

    public void OnPointerDown(PointerEventData pointer)
    {
        // Only the left button pans, but any press on the background also resets the right-click
        // state cycle.
        if (pointer.button == PointerEventData.InputButton.Left)
        {
            dragging = true;
            draggingEvt = pointer;
        }
        this._lastSelectPoint = -1;
    }

    public void OnPointerUp(PointerEventData pointer)
    {
        // A plain background click that did not drag clears the selection; holding shift or ctrl
        // keeps it.
        if (!mechaEditor.input.shift && !mechaEditor.input.ctrl && !pointer.dragging)
        {
            ClearSelectedPoints();
        }
        dragging = false;
    }

    public void ClearSelectedPoints()
    {
        selectedPoints.Clear();
    }

    public void OnPointLeftDown(int index, PointerEventData pointer)
    {
        // Pressing an unselected point selects it, replacing the selection unless shift or ctrl is
        // held. In every case the press starts a drag of the whole selection.
        if (!selectedPoints.Contains(index))
        {
            if (!mechaEditor.input.shift && !mechaEditor.input.ctrl)
                ClearSelectedPoints();
            this.selectedPoints.Add(index);
            this._downCtrlIndex = index;
        }
        this.pointDragging = true;
        this.pointDragged = false;
        this.pointDraggingEvt = pointer;
        this.accPointDragDelta = Vector2.zero;
        this._lastSelectPoint = -1;
    }

    public void OnPointLeftUp(int index, PointerEventData pointer)
    {
        // A release without a drag counts as a click. A plain click leaves only this point
        // selected, and shift adds the point. Ctrl toggles the point, unless this same press just
        // added it.
        if (!pointDragged)
        {
            if (!mechaEditor.input.shift && !mechaEditor.input.ctrl)
                ClearSelectedPoints();
            if (selectedPoints.Contains(index))
            {
                if (mechaEditor.input.ctrl && index != _downCtrlIndex)
                    selectedPoints.Remove(index);
            }else
                selectedPoints.Add(index);
        }
        this.pointDragging = false;
        this.pointDragged = false;
        this.pointDraggingEvt = null;
        this._downCtrlIndex = -1;
        this.accPointDragDelta = Vector2.zero;
    }

    public void OnPointRightDown(int index, PointerEventData pointer)
    {
        // Right clicks cycle the state, with 2 hard, 1 soft and 0 auto. From auto, clicks go 0 →
        // 1, then 1 → 2 (remembered), and a repeat click on that point gives 0. From hard, 2 → 1
        // is remembered and a repeat click gives 0. Any left press in between resets the memory.
        if (index == this._lastSelectPoint)
        {
            if (this.filter.stateSet[index] == 0)
            {
                this.filter.stateSet[index] = 1;
            }
            else if (this.filter.stateSet[index] == 1)
            {
                this.filter.stateSet[index] = 0;
            }
            else if (this.filter.stateSet[index] == 2)
            {
                this.filter.stateSet[index] = 0;
            }
            this._lastSelectPoint = -1;
        }
        else if (this.filter.stateSet[index] == 0)
        {
            this.filter.stateSet[index] = 1;
            this._lastSelectPoint = -1;
        }
        else if (this.filter.stateSet[index] == 1)
        {
            this.filter.stateSet[index] = 0x02;
            this._lastSelectPoint = index;
        }
        else if (this.filter.stateSet[index] == 0x02)
        {
            this.filter.stateSet[index] = 0x01;
            this._lastSelectPoint = index;
        }
        this.filter.Normalize();
        boneArmorData.NotifyDataChanged();
    }

    private void OnApplicationFocus(bool focus)
    {
        // Any focus change, gained or lost, drops hover and drag state so that a release missed
        // while unfocused cannot leave a drag running. The selection is kept.
        hovering = false;
        dragging = false;
        pointDragging = false;
        pointDragged = false;
        pointDraggingEvt = null;
        _downCtrlIndex = -1;
        _lastSelectPoint = -1;
        accPointDragDelta = Vector2.zero;
    }
}
