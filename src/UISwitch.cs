/*
 * An animated on/off switch. A click flips isOn and raises onToggle unless event_lock is set, and
 * Update then eases the thumb and bar colour toward their targets using lerpSpeed. SetToggle and
 * SetToggleNoEvent instead snap both visuals at once, and only SetToggle raises the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISwitch : MonoBehaviour
{
	public float targetThumbPosX
	{
		get
		{
			if (!this.isOn)
			{
				return 0f;
			}
			// When on, the thumb rests at the rail's width; when off, it rests at 0.
			return this.thumbRailRectTrans.sizeDelta.x;
		}
	}

	public float thumbPosX
	{
		get
		{
			return this._thumbPosX;
		}
		set
		{
			this._thumbPosX = value;
			// The stored value keeps its fraction so the tween can progress smoothly, while the
			// thumb is drawn at whole pixels.
			this.thumbRectTrans.anchoredPosition = new Vector2((float)Mathf.RoundToInt(value), 0f);
		}
	}

	public Color targetSwitchBarColor
	{
		get
		{
			if (!this.isOn)
			{
				return this.offBarColor;
			}
			return this.onBarColor;
		}
	}

	public Color switchBarColor
	{
		get
		{
			return this.barImg.color;
		}
		set
		{
			this.barImg.color = value;
		}
	}

	public event Action<bool> onToggle;

	private void Start()
	{
		this.uiButton.onClick += this.OnClick;
	}

	private void OnDestroy()
	{
		this.uiButton.onClick -= this.OnClick;
	}

	private void Update()
	{
		this.thumbPosX = Lerp.Tween(this.thumbPosX, this.targetThumbPosX, this.lerpSpeed);
		this.switchBarColor = Lerp.Tween(this.switchBarColor, this.targetSwitchBarColor, this.lerpSpeed);
	}

	public void SetToggleNoEvent(bool _isOn)
	{
		this.isOn = _isOn;
		this.thumbPosX = this.targetThumbPosX;
		this.switchBarColor = this.targetSwitchBarColor;
	}

	public void SetToggle(bool _isOn)
	{
		this.isOn = _isOn;
		this.thumbPosX = this.targetThumbPosX;
		this.switchBarColor = this.targetSwitchBarColor;
		// event_lock blocks the event here as well as for clicks, so setting it silences both
		// paths.
		if (!this.event_lock && this.onToggle != null)
		{
			this.onToggle(this.isOn);
		}
	}

	/// <summary>
	/// A click does not snap the visuals; the change is animated over the following Update calls.
	/// </summary>
	public void OnClick(int obj)
	{
		this.isOn = !this.isOn;
		if (!this.event_lock && this.onToggle != null)
		{
			this.onToggle(this.isOn);
		}
	}

	public UIButton uiButton;

	public RectTransform selfRectTrans;

	public RectTransform thumbRailRectTrans;

	public RectTransform thumbRectTrans;

	public Image thumbImg;

	public Image barImg;

	public Color onBarColor;

	public Color offBarColor;

	public float lerpSpeed = 20f;

	private float _thumbPosX;

	public bool isOn;

	public bool event_lock;
}
