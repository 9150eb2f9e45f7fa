/*
 * Binds a fan filter's axis and angle to a combo box, a slider and a text field in both
 * directions. RefreshUI copies the filter into the controls on open and on every late update with
 * event_lock raised, so the listeners ignore those writes. User edits go through the handlers,
 * which write the filter, normalize it and notify the bone data. The angle is stored as an integer
 * in tenths and shown divided by 10.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaBoneInspectorFanFilter : UIMechaBoneInspectorBase
{
    public VoxelFilter_Fan filter;
    public UIComboBox axisBox;
    public Slider angleSlider;
    public InputField angleInput;

    /// <summary>
    /// Raised while RefreshUI writes the controls, so the listeners do not write those same values
    /// back into the filter.
    /// </summary>
    private bool event_lock;

    protected override void _OnCreate()
    {
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnRegEvent()
    {
        this.axisBox.onItemIndexChange.AddListener(this.OnAxisBoxItemIndexChange);
        this.angleSlider.onValueChanged.AddListener(this.OnAngleSliderValueChange);
        this.angleInput.onEndEdit.AddListener(this.OnAngleInputEndEdit);
    }

    protected override void _OnUnregEvent()
    {
        this.axisBox.onItemIndexChange.RemoveAllListeners();
        this.angleSlider.onValueChanged.RemoveAllListeners();
        this.angleInput.onEndEdit.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        this.RefreshUI();
    }

    protected override void _OnClose()
    {
    }
    protected override void _OnUpdate()
    {
        // Fixed panel height, which the owning filter inspector adds to its own height.
        this.height = 60f;
    }
    protected override void _OnLateUpdate()
    {
        this.RefreshUI();
    }
    private void RefreshUI()
    {
        this.event_lock = true;
        int axisIndex = -1;
        // Finds the combo item whose data equals the filter axis; the result is -1 if none match,
        // and the last match wins if several do.
        for (int i = 0; i < this.axisBox.ItemsData.Count; i++)
        {
            if (this.axisBox.ItemsData[i] == (int)this.filter.axis)
            {
                axisIndex = i;
            }
        }
        this.axisBox.itemIndex = axisIndex;
        // The text is left alone while it has focus, so typing is not overwritten each frame; an
        // angle of 455 shows as 45.5.
        if (!this.angleInput.isFocused)
        {
            this.angleInput.text = (this.filter.angle * 0.1f).ToString("0.0");
        }
        this.angleSlider.value = this.filter.angle * 0.1f;
        this.event_lock = false;
    }

    private void OnAngleInputEndEdit(string text)
    {
        if (this.event_lock)
        {
            return;
        }
        if (string.IsNullOrEmpty(this.angleInput.text))
        {
            return;
        }
        double val = 0.0;
        if (StringConversion.ToDouble(this.angleInput.text, out val))
        {
            // Typed values are stored in tenths and rounded, so 12.34 becomes 123; unparsable text
            // leaves the filter unchanged.
            this.filter.angle = Mathf.RoundToInt((float)(val * 10.0));
            this.filter.Normalize();
            this.boneArmorData.NotifyDataChanged();
        }
    }

    private void OnAngleSliderValueChange(float val)
    {
        if (this.event_lock)
        {
            return;
        }
        this.filter.angle = Mathf.RoundToInt(this.angleSlider.value * 10f);
        this.filter.Normalize();
        this.boneArmorData.NotifyDataChanged();
    }

    private void OnAxisBoxItemIndexChange()
    {
        if (this.event_lock)
        {
            return;
        }
        if (!this.active || this.filter == null)
        {
            return;
        }
        int index = this.axisBox.itemIndex;
        // An unmatched selection (-1) falls back to the first item.
        if (index < 0)
        {
            index = 0;
        }
        this.filter.axis = (EAxis)this.axisBox.ItemsData[index];
        // The axis change is reported before Normalize runs.
        this.boneArmorData.NotifyFilterAxisChange(this.filter);
        this.filter.Normalize();
        this.boneArmorData.NotifyDataChanged();
    }
}
