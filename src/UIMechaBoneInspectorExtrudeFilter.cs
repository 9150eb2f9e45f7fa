/*
 * Edits the selected control points of an extrude voxel filter through two numeric fields and
 * three state buttons, with an embedded graph panel that owns selection and drawing. Lifecycle
 * hooks are relayed to the graph, which is handed the filter before it opens and again on each
 * update. Late update fills the fields from graph.selectedPoints and shows the vertical value as a
 * percentage. Every edit writes filter.pointSet or filter.stateSet, then calls filter.Normalize
 * and then boneArmorData.NotifyDataChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 0649

public class UIMechaBoneInspectorExtrudeFilter : UIMechaBoneInspectorBase
{
    public VoxelFilter_Extrude filter;

    public UIMechaBoneInspectorExtrudeGraph graph;

    public GameObject pointInfoGroup;

    public UIButton resetButton;

    public Text xLabel;

    public Text yLabel;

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
        // RemoveAllListeners on unregister clears every listener on these two fields, not only the
        // ones added here.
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
        // The filter is handed over before _Open so that the graph opens on this inspector's
        // filter, and it is handed over again every update.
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
        graph.SetDynamic(boneId);
        graph.filter = filter;
        graph._Update();
        height = 103f + 95f;
    }

    protected override void _OnLateUpdate()
    {
        // Axis XZ labels the horizontal field "X" and the vertical one "Z %"; any other axis swaps
        // them to "Z" and "X %".
        xLabel.text = ((filter.axis == EAxis.XZ) ? "X" : "Z");
        yLabel.text = ((filter.axis == EAxis.XZ) ? "Z %" : "X %");

        List<int> obj = graph.selectedPoints;
        pointInfoGroup.SetActive(obj.Count > 0);
        // Buttons highlight in the model's opaque thumb colour, and the fields press in it at half
        // alpha. The ColorBlock copy is edited and then assigned back to both fields.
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

        // A field shows a value only when every selected point shares it, otherwise "─". Focused
        // fields are skipped so that typing is not overwritten.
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
                // x is shown with at most one decimal. y is stored as a fraction and shown times
                // 100 with up to three decimals, so 0.255 reads "25.5".
                if (xSame)
                    xInput.text = x.ToString("0.#");
                else
                    xInput.text = "─";
            }
            if (!yInput.isFocused)
            {
                if (ySame)
                    yInput.text = (y * 100f).ToString("0.###");
                else
                    yInput.text = "─";
            }
            // A button lights only when all selected points share its state: 2 hard, 1 soft, 0
            // auto.
            hardButton.highlighted = stateSame && state == 0x02;
            softButton.highlighted = stateSame && state == 0x01;
            autoButton.highlighted = stateSame && state == 0x00;
        }
        else
        {
            // With no selection, both fields are blanked whether or not they are focused.
            xInput.text = "";
            yInput.text = "";
            hardButton.highlighted = false;
            softButton.highlighted = false;
            autoButton.highlighted = false;
        }
    }

    private void OnResetButtonClick(int obj)
    {
        // All 256 state slots go back to auto (0) before Normalize runs.
        Array.Clear(filter.stateSet, 0, 256);
        filter.Normalize();
        boneArmorData.NotifyDataChanged();
    }

    private void OnHardButtonClick(int obj)
    {
        // Each selected point gets the button's state; an empty selection still normalizes and
        // notifies.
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
        // xInput.text is read instead of the argument. Empty text and the "─" placeholder leave
        // mixed values alone.
        if (string.IsNullOrEmpty(xInput.text))
            return;
        if (xInput.text.Equals("─"))
            return;
        // An unparsable entry changes nothing. A parsed x is clamped to the graph's
        // minmaxPos.x..z, so with bounds ±30, typing -40 stores -30.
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
            
            // If any value changed, selected points on auto become hard (2), as do the first point
            // and the last point at filter.size.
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

    private void OnYInputEndEdit(string text)
    {
        if (string.IsNullOrEmpty(yInput.text))
            return;
        if (yInput.text.Equals("─"))
            return;
        if (StringConversion.ToDouble(yInput.text, out double y))
        {
            // The typed percentage is divided by 10 before clamping and by 10 again after it. It
            // is therefore compared with minmaxPos.y..w in tens of percent and stored as a
            // fraction: typing 50 gives 5, then 0.5 if 5 lies in range, and a bound of 10 caps the
            // input at 100.
            y /= 10;
            Vector4 a = graph.minmaxPos;
            if (y < a.y)
            {
                y = a.y;
            }
            else if (y > a.w)
            {
                y = a.w;
            }
            y /= 10;
            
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

            // Normalize and the notification run even if no value changed.
            filter.Normalize();
            boneArmorData.NotifyDataChanged();
        }
    }
}
