/*
 * Edits the selected control points of a curve voxel filter through two numeric fields and three
 * state buttons, next to an embedded graph panel that owns point selection and drawing. Each
 * lifecycle hook is relayed to the graph, which is handed the filter before it opens and again on
 * every update, so it always draws the filter this inspector holds. Late update reads
 * graph.selectedPoints to fill the fields and light the buttons. Every edit writes straight into
 * filter.pointSet or filter.stateSet, then calls filter.Normalize and
 * boneArmorData.NotifyDataChanged in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 0649

public class UIMechaBoneInspectorCurveFilter : UIMechaBoneInspectorBase
{
    public VoxelFilter_Curve filter;

    public UIMechaBoneInspectorCurveGraph graph;

    public GameObject pointInfoGroup;

    public UIButton resetButton;

    public Text xLabel;

    public InputField xInput;

    public InputField yInput;

    public UIButton hardButton;

    public UIButton softButton;

    public UIButton autoButton;

    protected override void _OnCreate()
    {
        graph._Create();
    }

    protected override void _OnDestroy()
    {
        graph._Destroy();
    }

    protected override bool _OnInit()
    {
        graph._Init(data);
        return true;
    }

    protected override void _OnFree()
    {
        graph._Free();
    }

    protected override void _OnRegEvent()
    {
        resetButton.onClick += OnResetButtonClick;
        hardButton.onClick += OnHardButtonClick;
        softButton.onClick += OnSoftButtonClick;
        autoButton.onClick += OnAutoButtonClick;
        // Field listeners are UnityEvents. Unregistering uses RemoveAllListeners, which drops
        // every listener on these two fields, not only the ones added here.
        xInput.onEndEdit.AddListener(OnXInputEndEdit);
        yInput.onEndEdit.AddListener(OnYInputEndEdit);
    }

    protected override void _OnUnregEvent()
    {
        resetButton.onClick -= OnResetButtonClick;
        hardButton.onClick -= OnHardButtonClick;
        softButton.onClick -= OnSoftButtonClick;
        autoButton.onClick -= OnAutoButtonClick;
        xInput.onEndEdit.RemoveAllListeners();
        yInput.onEndEdit.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        // The filter is assigned before _Open because opening the graph reads filter.size to
        // choose its zoom and build its points.
        graph.SetStatic();
        graph.filter = filter;
        graph._Open();
    }

    protected override void _OnClose()
    {
        graph.SetDynamic(0);
        graph._Close();
    }

    protected override void _OnUpdate()
    {
        // Rebinding the bone id and the filter every frame keeps the graph on whatever filter this
        // inspector currently holds. The height is reset to a fixed 198 on each update.
        graph.SetDynamic(boneId);
        graph.filter = filter;
        graph._Update();
        height = 103f + 95f;
    }

    protected override void _OnLateUpdate()
    {
        // Only axis X gets an "X" caption; every other axis, Y included, shows "Z".
        xLabel.text = ((filter.axis != EAxis.X) ? "Z" : "X");

        List<int> obj = graph.selectedPoints;
        pointInfoGroup.SetActive(obj.Count > 0);
        // Highlight colours follow the armor model's thumb colour at full alpha, and the fields'
        // pressed colour is the same colour at half alpha. ColorBlock is a struct, so it is read,
        // edited and then assigned back to both fields.
        Color a = UIMechaEditor.ToUIColor(boneArmorModel.thumbColor);
        a.a = 1f;
        hardButton.transitions[0].highlightColorOverride = a;
        softButton.transitions[0].highlightColorOverride = a;
        autoButton.transitions[0].highlightColorOverride = a;
        var colors = xInput.colors;
        colors.highlightedColor = a;
        a.a = 0.5f;
        colors.pressedColor = a;
        xInput.colors = colors;
        yInput.colors = colors;

        // With several points selected, a field shows a value only when all of them share it,
        // otherwise the placeholder "─"; for example, x values 2, 2, 3 give "─". A focused field
        // is skipped so the text being typed is not overwritten each frame.
        if (obj.Count > 0)
        {
            float x = filter.pointSet[obj[0]].x;
            float y = filter.pointSet[obj[0]].y;
            int state = filter.stateSet[obj[0]];
            bool xSame = true;
            bool ySame = true;
            bool stateSame = true;
            
            foreach (var num in obj)
            {
                if (filter.pointSet[num].x != x)
                    xSame = false;
                if (filter.pointSet[num].y != y)
                    ySame = false;
                if (filter.stateSet[num] != state)
                    stateSame = false;
            }

            if (!xInput.isFocused)
            {
                if (xSame)
                    xInput.text = x.ToString("0.#####");
                else
                    xInput.text = "─";
            }
            if (!yInput.isFocused)
            {
                if (ySame)
                    yInput.text = y.ToString("0.#####");
                else
                    yInput.text = "─";
            }
            // A state button lights only when every selected point has that state: 2 is hard, 1
            // soft and 0 auto.
            hardButton.highlighted = stateSame && state == 0x02;
            softButton.highlighted = stateSame && state == 0x01;
            autoButton.highlighted = stateSame && state == 0x00;
        }
        else
        {
            // With nothing selected, both fields are blanked even if focused, and the info group
            // was already hidden above.
            xInput.text = "";
            yInput.text = "";
            hardButton.highlighted = false;
            softButton.highlighted = false;
            autoButton.highlighted = false;
        }
    }

    private void OnResetButtonClick(int obj)
    {
        // Zeroing all 256 state slots puts every point back on auto before Normalize runs.
        Array.Clear(filter.stateSet, 0, 256);
        filter.Normalize();
        boneArmorData.NotifyDataChanged();
    }

    /// <summary>
    /// Hard, soft and auto each write one state to every selected point. With an empty selection,
    /// only Normalize and the change notification run.
    /// </summary>
    private void OnHardButtonClick(int obj)
    {
        List<int> a = graph.selectedPoints;
        for (int i = 0; i < a.Count; i++)
        {
            int p = a[i];
            filter.stateSet[p] = 0x02;
        }
        filter.Normalize();
        boneArmorData.NotifyDataChanged();
    }

    private void OnSoftButtonClick(int obj)
    {
        List<int> a = graph.selectedPoints;
        for (int i = 0; i < a.Count; i++)
        {
            int p = a[i];
            filter.stateSet[p] = 0x01;
        }
        filter.Normalize();
        boneArmorData.NotifyDataChanged();
    }

    private void OnAutoButtonClick(int obj)
    {
        List<int> a = graph.selectedPoints;
        for (int i = 0; i < a.Count; i++)
        {
            int p = a[i];
            filter.stateSet[p] = 0x00;
        }
        filter.Normalize();
        boneArmorData.NotifyDataChanged();
    }

    private void OnXInputEndEdit(string text)
    {
        // The handler reads xInput.text rather than its argument. Empty text and the mixed-value
        // placeholder are ignored, so a multi-selection with differing x values keeps them.
        if (string.IsNullOrEmpty(xInput.text))
            return;
        if (xInput.text.Equals("─"))
            return;
        // Text that fails to parse leaves the filter untouched. A parsed value is clamped to the
        // graph's horizontal range: with minmaxPos (-30, -30, 30, 30), typing 45 stores 30.
        if (StringConversion.ToDouble(xInput.text, out double x))
        {
            Vector4 a = graph.minmaxPos;
            if (x < a.x)
            {
                x = a.x;
            }
            else if (x > a.z)
            {
                x = a.z;
            }

            List<int> obj = graph.selectedPoints;
            bool changed = false;
            foreach (var num in obj)
            {
                if (filter.pointSet[num].x != (float)x)
                {
                    filter.pointSet[num].x = (float)x;
                    changed = true;
                }
            }
            
            // When any point actually changed, each selected point still on auto (0) becomes hard
            // (2). The first point and the last point, at index filter.size, are promoted the same
            // way, matching what dragging in the graph does.
            if (changed)
            {
                foreach (var num in obj)
                {
                    if (filter.stateSet[num] == 0)
                        filter.stateSet[num] = 2;
                }
                if (filter.stateSet[0] == 0)
                    filter.stateSet[0] = 2;
                if (filter.stateSet[filter.size] == 0)
                    filter.stateSet[filter.size] = 2;
            }
            
            // Normalize and the notification run even when no value changed.
            filter.Normalize();
            boneArmorData.NotifyDataChanged();
        }
    }

    private void OnYInputEndEdit(string text)
    {
        if (string.IsNullOrEmpty(yInput.text))
            return;
        if (yInput.text.Equals("─"))
            return;
        if (StringConversion.ToDouble(yInput.text, out double y))
        {
            Vector4 a = graph.minmaxPos;
            // y is clamped to minmaxPos.y..minmaxPos.w, which the graph derives from the model's y
            // extent whatever the filter axis.
            if (y < a.y)
            {
                y = a.y;
            }
            else if (y > a.w)
            {
                y = a.w;
            }
            
            List<int> obj = graph.selectedPoints;
            bool changed = false;
            foreach (var num in obj)
            {
                if (filter.pointSet[num].y != (float)y)
                {
                    filter.pointSet[num].y = (float)y;
                    changed = true;
                }
            }
            
            if (changed)
            {
                foreach (var num in obj)
                {
                    if (filter.stateSet[num] == 0)
                        filter.stateSet[num] = 2;
                }
                if (filter.stateSet[0] == 0)
                    filter.stateSet[0] = 2;
                if (filter.stateSet[filter.size] == 0)
                    filter.stateSet[filter.size] = 2;
            }

            filter.Normalize();
            boneArmorData.NotifyDataChanged();
        }
    }
}
