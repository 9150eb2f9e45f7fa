/*
 * Drives the dialog that adds a Dyson sphere layer from three sliders, each mirrored by a text
 * field. The first slider sets the orbit radius, and the other two are angles fed into
 * Quaternion.Euler(0, -slider2, -slider1). Every late update it checks the radius against the
 * viewed sphere, tints the radius slider, enables or disables OK, and pushes radius and rotation
 * to the editor's orbit preview. On OK the radius goes through QueryLayerRadius and, if accepted,
 * a layer is added and selected. sliderEventLock stops slider and text handlers from re-entering
 * one another while they write back rounded or clamped values.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIDEAddLayerDialogue : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	/// <summary>
	/// slider1 spans 0 to 180 and slider2 spans 0 to 360; the radius range is set in
	/// OnViewStarChange.
	/// </summary>
	protected override bool _OnInit()
	{
		this.slider1.minValue = 0f;
		this.slider1.maxValue = 180f;
		this.slider2.minValue = 0f;
		this.slider2.maxValue = 360f;
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		this.okButton.onClick += this.OnOkClick;
		this.cancelButton.onClick += this.OnCancelClick;
		this.randomizeButton.onClick += this.RandomizeParams;
		this.slider0.onValueChanged.AddListener(new UnityAction<float>(this.OnSlider0Change));
		this.slider1.onValueChanged.AddListener(new UnityAction<float>(this.OnSlider1Change));
		this.slider2.onValueChanged.AddListener(new UnityAction<float>(this.OnSlider2Change));
		this.input0.onEndEdit.AddListener(new UnityAction<string>(this.OnInput0ValueEnd));
		this.input1.onEndEdit.AddListener(new UnityAction<string>(this.OnInput1ValueEnd));
		this.input2.onEndEdit.AddListener(new UnityAction<string>(this.OnInput2ValueEnd));
	}

	protected override void _OnUnregEvent()
	{
		this.okButton.onClick -= this.OnOkClick;
		this.cancelButton.onClick -= this.OnCancelClick;
		this.randomizeButton.onClick -= this.RandomizeParams;
		// RemoveAllListeners drops every listener on these events, not only the ones added in
		// _OnRegEvent.
		this.slider0.onValueChanged.RemoveAllListeners();
		this.slider1.onValueChanged.RemoveAllListeners();
		this.slider2.onValueChanged.RemoveAllListeners();
		this.input0.onEndEdit.RemoveAllListeners();
		this.input1.onEndEdit.RemoveAllListeners();
		this.input2.onEndEdit.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		// Starts from random parameters and opens the preview already set to them.
		this.RandomizeParams(0);
		Quaternion targetRotation = Quaternion.Euler(0f, -this.slider2.value, -this.slider1.value);
		this.editor.orbitPreview.targetRadius = this.slider0.value;
		this.editor.orbitPreview.targetRotation = targetRotation;
		this.editor.orbitPreview.isLayer = true;
		this.editor.orbitPreview._Open();
	}

	protected override void _OnClose()
	{
		this.editor.orbitPreview.ToClose();
		this.controlPanel.orbitErrorTip._Close();
	}

	protected override void _OnUpdate()
	{
	}

	protected override void _OnLateUpdate()
	{
		string text = "";
		float num = this.slider0.value;
		// Runs each frame and expects a viewed sphere. Zero means the radius is usable; -2, -1 and
		// any other value each pick a warning text. Any warning turns the slider red, disables OK,
		// sets preview state 1 and shows the tip.
		switch (this.editor.selection.viewDysonSphere.CheckLayerRadius(num))
		{
		case -2:
			text = "靠近行星轨道";
			break;
		case -1:
			text = "靠近戴森壳层";
			break;
		case 0:
			break;
		default:
			text = "半径超出范围";
			break;
		}
		this.slider0Fg.color = (string.IsNullOrEmpty(text) ? this.controlPanel.normalColor3 : this.controlPanel.redColor3);
		this.okButton.button.interactable = string.IsNullOrEmpty(text);
		float num2 = this.slider0.value;
		Quaternion targetRotation = Quaternion.Euler(0f, -this.slider2.value, -this.slider1.value);
		this.editor.orbitPreview.state = ((!string.IsNullOrEmpty(text)) ? 1 : 0);
		this.editor.orbitPreview.targetRadius = num2;
		this.editor.orbitPreview.targetRotation = targetRotation;
		this.editor.orbitPreview.isLayer = true;
		if (!string.IsNullOrEmpty(text))
		{
			float normalizedValue = this.slider0.normalizedValue;
			// Places the tip along the slider: with the handle halfway, normalizedValue 0.5 gives
			// 139 + 115 = 254.
			this.controlPanel.orbitErrorTip.offset.x = 139f + normalizedValue * 230f;
			this.controlPanel.orbitErrorTip.SetText(text);
			return;
		}
		this.controlPanel.orbitErrorTip._Close();
	}

	/// <summary>
	/// Null is ignored. wholeNumbers limits the radius to integers, and both angles reset to zero.
	/// </summary>
	public void OnViewStarChange(DysonSphere dysonSphere)
	{
		if (dysonSphere == null)
		{
			return;
		}
		this.slider0.minValue = dysonSphere.minOrbitRadius;
		this.slider0.maxValue = dysonSphere.maxOrbitRadius;
		this.slider0.wholeNumbers = true;
		this.slider0.value = dysonSphere.defOrbitRadius;
		this.slider1.value = 0f;
		this.slider2.value = 0f;
	}

	public void RandomizeParams(int obj)
	{
		// The radius is drawn from the slider range and rounded to a multiple of 100, so 12345
		// becomes 12300. QueryLayerRadius may change it through ref; if the query returns false,
		// the rounded draw is kept.
		float num = Mathf.Round(UnityEngine.Random.Range(this.slider0.minValue, this.slider0.maxValue) / 100f) * 100f;
		float orbitRadius = num;
		float num2 = 0f;
		if (!this.editor.selection.viewDysonSphere.QueryLayerRadius(ref num, out num2))
		{
			num = orbitRadius;
		}
		this.slider0.value = num;
		// The first angle is drawn only from 0 to 90, not over the slider's full 0 to 180 range.
		this.slider1.value = Mathf.Round(UnityEngine.Random.Range(this.slider1.minValue, 90f));
		this.slider2.value = Mathf.Round(UnityEngine.Random.Range(this.slider2.minValue, this.slider2.maxValue));
		// Setting the slider values already triggers their change handlers; the texts are written
		// again here with the dialog's own formats.
		this.input0.text = this.slider0.value.ToString("0");
		this.input1.text = this.slider1.value.ToString("0.0##");
		this.input2.text = this.slider2.value.ToString("0.0##");
	}

	/// <summary>
	/// The radius is checked again with QueryLayerRadius, which may adjust it and yields the extra
	/// value passed to AddLayer; the new layer is then selected with notification. The dialog
	/// closes even when the query fails and no layer is added.
	/// </summary>
	public void OnOkClick(int obj)
	{
		GameMain.UnlockFullscreenPauseOneFrame();
		DysonSphere viewDysonSphere = this.editor.selection.viewDysonSphere;
		float radius = this.slider0.value;
		Quaternion rotation = Quaternion.Euler(0f, -this.slider2.value, -this.slider1.value);
		float num = 0f;
		if (viewDysonSphere.QueryLayerRadius(ref radius, out num))
		{
			this.editor.selection.AddLayerSelection(viewDysonSphere.AddLayer(radius, rotation, num).id, true);
		}
		this.editor.orbitPreview._Close();
		this._Close();
	}

	public void OnCancelClick(int obj)
	{
		this.editor.orbitPreview.ToClose();
		this._Close();
	}

	/// <summary>
	/// Writing slider0.value raises onValueChanged again, and the lock makes that inner call return
	/// at once. Values are rounded to whole numbers, so 7342.6 becomes 7343.
	/// </summary>
	public void OnSlider0Change(float val)
	{
		if (this.sliderEventLock)
		{
			return;
		}
		this.sliderEventLock = true;
		val = Mathf.Round(val);
		this.slider0.value = val;
		this.input0.text = val.ToString("0");
		this.sliderEventLock = false;
	}

	/// <summary>
	/// Rounds to the nearest degree, so 45.6 becomes 46, shown as 46.0.
	/// </summary>
	public void OnSlider1Change(float val)
	{
		if (this.sliderEventLock)
		{
			return;
		}
		this.sliderEventLock = true;
		val = Mathf.Round(val / 1f) * 1f;
		this.slider1.value = val;
		this.input1.text = val.ToString("0.0##");
		this.sliderEventLock = false;
	}

	public void OnSlider2Change(float val)
	{
		if (this.sliderEventLock)
		{
			return;
		}
		this.sliderEventLock = true;
		val = Mathf.Round(val / 1f) * 1f;
		this.slider2.value = val;
		this.input2.text = val.ToString("0.0##");
		this.sliderEventLock = false;
	}

	/// <summary>
	/// The lock is held while the slider is set, so the slider handler neither rounds nor rewrites
	/// the text. Unparsable input leaves the slider unchanged, and the text is reset from the
	/// slider's value.
	/// </summary>
	public void OnInput0ValueEnd(string val)
	{
		this.sliderEventLock = true;
		float num = 0f;
		if (float.TryParse(val, out num))
		{
			this.slider0.value = Mathf.Clamp(num, this.slider0.minValue, this.slider0.maxValue);
		}
		else
		{
			num = this.slider0.value;
		}
		this.input0.text = this.slider0.value.ToString();
		this.sliderEventLock = false;
	}

	/// <summary>
	/// Parsed input is clamped to the slider range, so 500 becomes 180.
	/// </summary>
	public void OnInput1ValueEnd(string val)
	{
		this.sliderEventLock = true;
		float num = 0f;
		if (float.TryParse(val, out num))
		{
			this.slider1.value = Mathf.Clamp(num, this.slider1.minValue, this.slider1.maxValue);
		}
		else
		{
			num = this.slider1.value;
		}
		this.input1.text = this.slider1.value.ToString();
		this.sliderEventLock = false;
	}

	public void OnInput2ValueEnd(string val)
	{
		this.sliderEventLock = true;
		float num = 0f;
		if (float.TryParse(val, out num))
		{
			this.slider2.value = Mathf.Clamp(num, this.slider2.minValue, this.slider2.maxValue);
		}
		else
		{
			num = this.slider2.value;
		}
		this.input2.text = this.slider2.value.ToString();
		this.sliderEventLock = false;
	}

	public UIDysonEditor editor;

	public UIDEControlPanel controlPanel;

	[SerializeField]
	public Image slider0Fg;

	[SerializeField]
	public Slider slider0;

	[SerializeField]
	public InputField input0;

	[SerializeField]
	public Slider slider1;

	[SerializeField]
	public InputField input1;

	[SerializeField]
	public Slider slider2;

	[SerializeField]
	public InputField input2;

	[SerializeField]
	public UIButton okButton;

	[SerializeField]
	public UIButton cancelButton;

	[SerializeField]
	public UIButton randomizeButton;

	/// <summary>
	/// True while a handler is writing slider or text values; the slider handlers return early
	/// while it is set.
	/// </summary>
	private bool sliderEventLock;
}
