/*
 * Drives a multi-position toggle: each click advances currMode cyclically, and every frame Update
 * eases the thumb toward the rail position for that mode. Each time the thumb moves, imagePosX is
 * set to the same value, and that resizes the bars on either side of it. Start hooks the button
 * click and pushes the serialized colors through the color setters. The color setters tint two of
 * the button's transitions and the bars. onModeChange fires on clicks and in SetMode unless
 * event_lock is set, while SetModeNoEvent snaps to a mode without notifying.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMultipleModesSwitch : MonoBehaviour
{
	public UIButton uiButton;
	public RectTransform selfRectTrans;
	public RectTransform thumbRailRectTrans;
	public RectTransform thumbRectTrans;
	public RectTransform barLeftTrans;
	public RectTransform barRightTrans;
	public Image thumbImg;
	public Image barLeftImg;
	public Image barRightImg;
	public Color _leftColor;
	public Color _rightColor;
	public ColorBlock colorBlock;
	private float _thumbPosX;
	private float _imagePosX;
	public float lerpSpeed = 20f;
	public int modeCount;
	public int currMode;
	public bool event_lock;
	/// <summary>
	/// Splits the rail width evenly into modeCount-1 gaps; with a 200-wide rail and 3 modes, mode 1
	/// gives 100 and mode 2 gives 200/2*2 = 200. Zero or one mode pins the thumb at 0, which also
	/// avoids dividing by zero.
	/// </summary>
	public float targetThumbPosX
	{
		get
		{
			if (modeCount <= 1)
			{
				return 0f;
			}
			return thumbRailRectTrans.sizeDelta.x / (float)(modeCount - 1) * (float)currMode;
		}
	}
	public float thumbPosX
	{
		get
		{
			return _thumbPosX;
		}
		set
		{
			_thumbPosX = value;
			// Only the anchored position is rounded to whole units; the field keeps the unrounded
			// value, so the tween in Update keeps converging smoothly instead of sticking on
			// rounding.
			thumbRectTrans.anchoredPosition = new Vector2(Mathf.RoundToInt(value), 0f);
		}
	}
	public float imagePosX
	{
		get
		{
			return _imagePosX;
		}
		set
		{
			_imagePosX = value;
			float width = thumbRectTrans.rect.width;
			// Each bar reaches one thumb width past its side of the thumb position; e.g. rail 200,
			// thumb 20, value 50 gives a left width of 70 and a right width of 200+20-50 = 170.
			barLeftTrans.sizeDelta = new Vector2(Mathf.Round(value + width), barLeftTrans.sizeDelta.y);
			barRightTrans.sizeDelta = new Vector2(Mathf.Round(thumbRailRectTrans.rect.width + width - value), barRightTrans.sizeDelta.y);
		}
	}
	public Color leftColor
	{
		get
		{
			return _leftColor;
		}
		set
		{
			_leftColor = value;
			float r = value.r;
			float g = value.g;
			float b = value.b;
			float a = value.a;
			// Every state color of a transition is the chosen tint multiplied component-wise by
			// the colorBlock's matching state color and by its multiplier; transition 0 is tinted
			// by the left color and transition 1 by the right color.
			float colorMultiplier = colorBlock.colorMultiplier;
			uiButton.transitions[0].normalColor = new Color(r * colorBlock.normalColor.r * colorMultiplier, g * colorBlock.normalColor.g * colorMultiplier, b * colorBlock.normalColor.b * colorMultiplier, a * colorBlock.normalColor.a * colorMultiplier);
			uiButton.transitions[0].mouseoverColor = new Color(r * colorBlock.highlightedColor.r * colorMultiplier, g * colorBlock.highlightedColor.g * colorMultiplier, b * colorBlock.highlightedColor.b * colorMultiplier, a * colorBlock.highlightedColor.a * colorMultiplier);
			uiButton.transitions[0].pressedColor = new Color(r * colorBlock.pressedColor.r * colorMultiplier, g * colorBlock.pressedColor.g * colorMultiplier, b * colorBlock.pressedColor.b * colorMultiplier, a * colorBlock.pressedColor.a * colorMultiplier);
			uiButton.transitions[0].disabledColor = new Color(r * colorBlock.disabledColor.r * colorMultiplier, g * colorBlock.disabledColor.g * colorMultiplier, b * colorBlock.disabledColor.b * colorMultiplier, a * colorBlock.disabledColor.a * colorMultiplier);
			// The bar takes the resting (normal) state color, so it matches the button when not
			// hovered or pressed.
			barLeftImg.color = uiButton.transitions[0].normalColor;
		}
	}
	public Color rightColor
	{
		get
		{
			return _rightColor;
		}
		set
		{
			_rightColor = value;
			float r = value.r;
			float g = value.g;
			float b = value.b;
			float a = value.a;
			float colorMultiplier = colorBlock.colorMultiplier;
			uiButton.transitions[1].normalColor = new Color(r * colorBlock.normalColor.r * colorMultiplier, g * colorBlock.normalColor.g * colorMultiplier, b * colorBlock.normalColor.b * colorMultiplier, a * colorBlock.normalColor.a * colorMultiplier);
			uiButton.transitions[1].mouseoverColor = new Color(r * colorBlock.highlightedColor.r * colorMultiplier, g * colorBlock.highlightedColor.g * colorMultiplier, b * colorBlock.highlightedColor.b * colorMultiplier, a * colorBlock.highlightedColor.a * colorMultiplier);
			uiButton.transitions[1].pressedColor = new Color(r * colorBlock.pressedColor.r * colorMultiplier, g * colorBlock.pressedColor.g * colorMultiplier, b * colorBlock.pressedColor.b * colorMultiplier, a * colorBlock.pressedColor.a * colorMultiplier);
			uiButton.transitions[1].disabledColor = new Color(r * colorBlock.disabledColor.r * colorMultiplier, g * colorBlock.disabledColor.g * colorMultiplier, b * colorBlock.disabledColor.b * colorMultiplier, a * colorBlock.disabledColor.a * colorMultiplier);
			barRightImg.color = uiButton.transitions[1].normalColor;
		}
	}
	public event Action<int> onModeChange;
	private void Start()
	{
		// Re-assigning the fields through their own setters applies the inspector colors to the
		// button transitions and bars once at startup.
		uiButton.onClick += OnClick;
		leftColor = _leftColor;
		rightColor = _rightColor;
	}
	private void OnDestroy()
	{
		uiButton.onClick -= OnClick;
	}
	private void Update()
	{
		// Clicks only change currMode; the visible motion toward the new mode happens here, frame
		// by frame.
		thumbPosX = Lerp.Tween(thumbPosX, targetThumbPosX, lerpSpeed);
		imagePosX = thumbPosX;
	}
	public void SetModeNoEvent(int mode)
	{
		if (mode != currMode)
		{
			currMode = mode;
		}
		// Snaps straight to the target instead of tweening, so the new mode shows in the same
		// frame.
		thumbPosX = targetThumbPosX;
		imagePosX = thumbPosX;
	}
	public void SetMode(int mode)
	{
		if (mode != currMode)
		{
			currMode = mode;
		}
		thumbPosX = targetThumbPosX;
		imagePosX = thumbPosX;
		// The callback receives the mode after the change and fires even when the mode was already
		// current; event_lock suppresses it.
		if (!event_lock && this.onModeChange != null)
		{
			this.onModeChange(currMode);
		}
	}
	private void OnClick(int obj)
	{
		// Wraps past the last mode back to 0; with modeCount 3 clicks cycle 0, 1, 2, 0. The click
		// argument is ignored.
		currMode++;
		if (currMode >= modeCount)
		{
			currMode = 0;
		}
		if (!event_lock && this.onModeChange != null)
		{
			this.onModeChange(currMode);
		}
	}
}
