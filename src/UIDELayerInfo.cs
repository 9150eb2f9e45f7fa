/*
 * Shows a panel for one or more selected Dyson sphere layers: summed node, frame and shell counts,
 * power output, structure and cell point progress graphs, and the orbit of a single layer. The
 * editor passes the layers in through data, and _OnInit keeps them only if they are a
 * List<DysonSphereLayer>. _OnUpdate refreshes the title, counts and graphs every frame. Clicking
 * the edit button switches orbitEditMode: the sliders and inputs then edit inclination and
 * ascending node longitude, _OnLateUpdate pushes them into the editor's orbit preview, and confirm
 * writes the new target rotation to the layer. Paint mode and clearing all structures are also
 * started here.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDELayerInfo : ManualBehaviour
{
	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public UIDEControlPanel controlPanel;

	[SerializeField]
	public UIDEPointDescGraph pointGraphs;

	[SerializeField]
	public UIButton paintButton;

	[Header("Layer Info")]
	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Text nodeCntText;

	[SerializeField]
	public Text frameCntText;

	[SerializeField]
	public Text shellCntText;

	[SerializeField]
	public Text layerGenText;

	[SerializeField]
	public UIButton emptyLayerButton;

	[Header("Orbit Info")]
	[SerializeField]
	public GameObject editGroup;

	[SerializeField]
	public GameObject valuesGroup;

	[SerializeField]
	public UIButton editOrbitButton;

	[SerializeField]
	public UIButton editConfirmButton;

	[SerializeField]
	public UIButton editCancelButton;

	[SerializeField]
	public Text radiusText;

	[SerializeField]
	public Text inclinationLable;

	[SerializeField]
	public Text inclinationValue;

	[SerializeField]
	public Text anLable;

	[SerializeField]
	public Text anValue;

	[SerializeField]
	public Image Slider0Fg;

	[SerializeField]
	public Slider slider0;

	[SerializeField]
	public InputField input0;

	[SerializeField]
	public Slider slider1;

	[SerializeField]
	public InputField input1;

	/// <summary>
	/// Set from data in _OnInit and cleared in _OnFree, so every public handler checks it for null
	/// before use.
	/// </summary>
	private List<DysonSphereLayer> layers;

	/// <summary>
	/// Reused text buffer, created in _OnCreate, that the power readout is written into.
	/// </summary>
	private StringBuilder sbw;

	private bool _orbitEditMode;

	/// <summary>
	/// Set while a handler writes to a slider or input, so the slider change event that write
	/// raises does not run the handler again.
	/// </summary>
	private bool sliderEventLock;

	/// <summary>
	/// Setting this only switches which buttons and groups are visible and opens or closes the
	/// orbit preview; the slider values are loaded by OnEditOrbitClick.
	/// </summary>
	public bool orbitEditMode
	{
		get
		{
			return _orbitEditMode;
		}
		set
		{
			_orbitEditMode = value;
			editOrbitButton.gameObject.SetActive(!orbitEditMode);
			editConfirmButton.gameObject.SetActive(orbitEditMode);
			editCancelButton.gameObject.SetActive(orbitEditMode);
			editGroup.SetActive(orbitEditMode);
			valuesGroup.SetActive(!orbitEditMode);
			if (orbitEditMode)
			{
				editor.orbitPreview._Open();
			}
			else
			{
				editor.orbitPreview._Close();
			}
		}
	}

	protected override void _OnCreate()
	{
		sbw = new StringBuilder("          W", 16);
		pointGraphs._Create();
	}

	protected override void _OnDestroy()
	{
		pointGraphs._Destroy();
	}

	protected override bool _OnInit()
	{
		// Resets the edit buttons and closes the preview before any layers are known, so each
		// opening starts out of edit mode.
		orbitEditMode = false;
		// Slider ranges in degrees: inclination 0 to 180, longitude 0 to 360; the input handlers
		// and OnEditConfirmClick clamp typed values to these same limits.
		slider0.minValue = 0f;
		slider0.maxValue = 180f;
		slider1.minValue = 0f;
		slider1.maxValue = 360f;
		pointGraphs._Init(null);
		pointGraphs.uiCamera = editor.uiCamera;
		layers = data as List<DysonSphereLayer>;
		// Returning false rejects data that is not a List<DysonSphereLayer>.
		return layers != null;
	}

	protected override void _OnFree()
	{
		pointGraphs._Free();
		orbitEditMode = false;
		layers = null;
	}

	protected override void _OnRegEvent()
	{
		paintButton.onClick += OnPaintButtonClick;
		editOrbitButton.onClick += OnEditOrbitClick;
		editConfirmButton.onClick += OnEditConfirmClick;
		editCancelButton.onClick += OnEditCancelClick;
		slider0.onValueChanged.AddListener(OnSlider0Change);
		slider1.onValueChanged.AddListener(OnSlider1Change);
		input0.onEndEdit.AddListener(OnInput0ValueEnd);
		input1.onEndEdit.AddListener(OnInput1ValueEnd);
		emptyLayerButton.onClick += OnClearLayerButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		paintButton.onClick -= OnPaintButtonClick;
		editOrbitButton.onClick -= OnEditOrbitClick;
		editConfirmButton.onClick -= OnEditConfirmClick;
		editCancelButton.onClick -= OnEditCancelClick;
		slider0.onValueChanged.RemoveAllListeners();
		slider1.onValueChanged.RemoveAllListeners();
		input0.onEndEdit.RemoveAllListeners();
		input1.onEndEdit.RemoveAllListeners();
		emptyLayerButton.onClick -= OnClearLayerButtonClick;
	}

	protected override void _OnOpen()
	{
		pointGraphs._Open();
		if (layers != null)
		{
			UpdateOrbitInfo();
			UpdateSelfInfo();
			if (layers.Count == 1)
			{
				// With exactly one layer selected, the blueprint is pointed at that layer.
				editor.blueprint.SetSingleLayer(layers[0]);
			}
		}
	}

	protected override void _OnClose()
	{
		pointGraphs._Close();
		// Closing also frees the panel, so layers is null once it is closed.
		_Free();
	}

	/// <summary>
	/// Reads layers[0] without a check, so it relies on _OnInit having accepted a non-empty list.
	/// </summary>
	protected override void _OnUpdate()
	{
		string text = Localization.Translate("层级") + $" #{layers[0].id}";
		if (layers.Count == 1)
		{
			titleText.text = text;
		}
		else
		{
			StringBuilder stringBuilder = new StringBuilder(text);
			// Appends the other ids after the first, e.g. layers 2 and 5 give "#2, 5" after the
			// translated prefix.
			for (int i = 1; i < layers.Count; i++)
			{
				stringBuilder.Append($", {layers[i].id}");
			}
			titleText.text = stringBuilder.ToString();
		}
		UpdateSelfInfo();
		pointGraphs._Update();
	}

	protected override void _OnLateUpdate()
	{
		if (orbitEditMode)
		{
			Quaternion targetRotation = Quaternion.Euler(0f, 0f - slider1.value, 0f - slider0.value);
			editor.orbitPreview.targetRadius = layers[0].orbitRadius;
			editor.orbitPreview.targetRotation = targetRotation;
			editor.orbitPreview.isLayer = true;
		}
	}

	public void UpdateSelfInfo()
	{
		if (layers == null)
		{
			return;
		}
		// Orbit text is refreshed together with the counts, so it follows the layer while it moves
		// to a new rotation.
		UpdateOrbitInfo();
		int nodeCount = 0;
		int frameCount = 0;
		int shellCount = 0;
		long energyGen = 0L;
		float totalSp = 0f;
		float spOrdered = 0f;
		float totalSpMax = 0f;
		float totalCp = 0f;
		float cpOrdered = 0f;
		float totalCpMax = 0f;
		foreach (DysonSphereLayer layer in layers)
		{
			nodeCount += layer.nodeCount;
			frameCount += layer.frameCount;
			shellCount += layer.shellCount;
			energyGen += layer.energyGenCurrentTick;
			DysonNode[] nodePool = layer.nodePool;
			// nodePool can hold null slots, which are skipped.
			foreach (DysonNode dysonNode in nodePool)
			{
				if (dysonNode != null)
				{
					totalSp += dysonNode.totalSp;
					spOrdered += dysonNode.spOrdered;
					totalSpMax += dysonNode.totalSpMax;
					totalCp += dysonNode.totalCp;
					cpOrdered += dysonNode.cpOrdered;
					totalCpMax += dysonNode.totalCpMax;
				}
			}
		}
		if (totalSpMax > 0f)
		{
			float t = totalSp / totalSpMax;
			float spTarget = (totalSp + spOrdered) / totalSpMax;
			if (spOrdered > 0f)
			{
				// While points are ordered, the target mark is kept at least 5% ahead of the
				// current fill so it stays visible. For example, 40 of 100 with 2 ordered gives t
				// = 0.4, and the target rises from 0.42 to 0.45.
				spTarget = Mathf.Max(spTarget, t + 0.05f);
			}
			pointGraphs.SetSPGraph(t, spTarget, true);
		}
		else
		{
			pointGraphs.SetSPGraph(0f, 0f, false);
		}
		if (totalCpMax > 0f)
		{
			float t2 = totalCp / totalCpMax;
			float cpTarget = (totalCp + cpOrdered) / totalCpMax;
			if (cpOrdered > 0f)
			{
				cpTarget = Mathf.Max(cpTarget, t2 + 0.05f);
			}
			pointGraphs.SetCPGraph(t2, cpTarget, true);
		}
		else
		{
			pointGraphs.SetCPGraph(0f, 0f, false);
		}
		pointGraphs.SetSPText(totalSpMax, spOrdered, totalSp);
		pointGraphs.SetCPText(totalCpMax, cpOrdered, totalCp);
		nodeCntText.text = nodeCount.ToString();
		frameCntText.text = frameCount.ToString();
		shellCntText.text = shellCount.ToString();
		// The summed current-tick output is multiplied by 60 before it is written into sbw.
		StringBuilderUtility.WriteKMG(sbw, 9, energyGen * 60, true);
		layerGenText.text = sbw.ToString();
		// Clearing is offered only when the selection has nodes, and painting only when exactly
		// one layer is selected.
		emptyLayerButton.button.interactable = nodeCount > 0;
		paintButton.button.interactable = layers.Count == 1;
		paintButton.highlighted = editor.brushMode == UIDysonEditor.EBrushMode.Paint;
	}

	public void UpdateOrbitInfo()
	{
		if (layers == null)
		{
			return;
		}
		editOrbitButton.button.interactable = true;
		// Several layers have no single orbit, so dashes are shown and orbit editing is disabled.
		if (layers.Count > 1)
		{
			inclinationValue.text = (anValue.text = (radiusText.text = "——"));
			editOrbitButton.button.interactable = false;
		}
		else
		{
			DysonSphereLayer dysonSphereLayer = layers[0];
			radiusText.text = dysonSphereLayer.orbitRadius.ToString("0#") + Localization.Translate("空格米");
			Quaternion targetOrbitRotation = dysonSphereLayer.targetOrbitRotation;
			Quaternion orbitRotation = dysonSphereLayer.orbitRotation;
			// Turns the negated Euler angle stored in the rotation back into a positive angle: a
			// zero stays 0, anything else becomes 360 minus the angle. If eulerAngles.z reports
			// 330, the inclination shown is 30.
			float targetInclination = ((0f - targetOrbitRotation.eulerAngles.z == 0f) ? (0f - targetOrbitRotation.eulerAngles.z) : (0f - targetOrbitRotation.eulerAngles.z + 360f));
			float targetLongitude = ((0f - targetOrbitRotation.eulerAngles.y == 0f) ? (0f - targetOrbitRotation.eulerAngles.y) : (0f - targetOrbitRotation.eulerAngles.y + 360f));
			float inclination = ((0f - orbitRotation.eulerAngles.z == 0f) ? (0f - orbitRotation.eulerAngles.z) : (0f - orbitRotation.eulerAngles.z + 360f));
			float longitude = ((0f - orbitRotation.eulerAngles.y == 0f) ? (0f - orbitRotation.eulerAngles.y) : (0f - orbitRotation.eulerAngles.y + 360f));
			int targetInclinationDeg = (int)targetInclination;
			// Splits decimal degrees into whole degrees and arcminutes, truncating both; 30.5
			// gives 30° 30′.
			int targetInclinationMin = (int)((targetInclination - (float)targetInclinationDeg) * 60f);
			int targetLongitudeDeg = (int)targetLongitude;
			int targetLongitudeMin = (int)((targetLongitude - (float)targetLongitudeDeg) * 60f);
			int inclinationDeg = (int)inclination;
			int inclinationMin = (int)((inclination - (float)inclinationDeg) * 60f);
			int longitudeDeg = (int)longitude;
			int longitudeMin = (int)((longitude - (float)longitudeDeg) * 60f);
			// While the layer is still turning toward its target, the labels also show the target
			// angles. This is not done in edit mode, where the sliders already show the target.
			if (dysonSphereLayer.transtioning && !orbitEditMode)
			{
				inclinationLable.text = Localization.Translate("轨道倾角") + " (" + Localization.Translate("任务目标") + ": " + $"{targetInclinationDeg}° {targetInclinationMin}′" + ")";
				anLable.text = Localization.Translate("升交点黄经") + " (" + Localization.Translate("任务目标") + ": " + $"{targetLongitudeDeg}° {targetLongitudeMin}′" + ")";
			}
			else
			{
				inclinationLable.text = Localization.Translate("轨道倾角");
				anLable.text = Localization.Translate("升交点黄经");
			}
			inclinationValue.text = $"{inclinationDeg}° {inclinationMin}′";
			anValue.text = $"{longitudeDeg}° {longitudeMin}′";
		}
		input0.textComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
		input1.textComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
	}

	public void OnClearLayerButtonClick(int obj)
	{
		if (layers != null)
		{
			// ClearLayer is passed as the dialog's callback, so structures are removed only when
			// the dialog invokes it.
			UIMessageBox.Show(Localization.Translate("拆除层级标题"), Localization.Translate("拆除层级描述"), Localization.Translate("取消"), Localization.Translate("确定"), 1, null, ClearLayer);
		}
	}

	public void ClearLayer()
	{
		if (layers == null)
		{
			return;
		}
		foreach (DysonSphereLayer layer in layers)
		{
			// Every selected layer is emptied, not just the first.
			layer.RemoveAllStructure();
		}
	}

	public void OnPaintButtonClick(int obj)
	{
		if (editor.brushMode == UIDysonEditor.EBrushMode.Paint)
		{
			editor.brushMode = UIDysonEditor.EBrushMode.Select;
		}
		else
		{
			editor.brushMode = UIDysonEditor.EBrushMode.Paint;
		}
	}

	public void OnEditOrbitClick(int obj)
	{
		if (layers == null)
		{
			return;
		}
		// The same button both enters and leaves edit mode; leaving it this way discards slider
		// changes.
		orbitEditMode = !orbitEditMode;
		if (orbitEditMode)
		{
			DysonSphereLayer dysonSphereLayer = layers[0];
			radiusText.text = dysonSphereLayer.orbitRadius.ToString("0#") + " " + Localization.Translate("米");
			// Loads the target rotation, not the current one, using the same angle conversion as
			// UpdateOrbitInfo.
			float inclination = ((0f - dysonSphereLayer.targetOrbitRotation.eulerAngles.z == 0f) ? (0f - dysonSphereLayer.targetOrbitRotation.eulerAngles.z) : (0f - dysonSphereLayer.targetOrbitRotation.eulerAngles.z + 360f));
			float longitude = ((0f - dysonSphereLayer.targetOrbitRotation.eulerAngles.y == 0f) ? (0f - dysonSphereLayer.targetOrbitRotation.eulerAngles.y) : (0f - dysonSphereLayer.targetOrbitRotation.eulerAngles.y + 360f));
			// Assigning a slider raises its change handler when the value differs, which rounds
			// the slider. The input texts are written afterwards, so they keep the unrounded
			// angle.
			slider0.value = inclination;
			slider1.value = longitude;
			input0.text = inclination.ToString();
			input1.text = longitude.ToString();
			editor.orbitPreview.targetRadius = dysonSphereLayer.orbitRadius;
			editor.orbitPreview.realRadius = dysonSphereLayer.orbitRadius;
			// Target and current preview values start out equal, so the preview starts at the
			// layer's target orbit.
			editor.orbitPreview.targetRotation = (editor.orbitPreview.rotation = dysonSphereLayer.targetOrbitRotation);
			editor.orbitPreview.isLayer = true;
		}
		else
		{
			UpdateOrbitInfo();
		}
	}

	public void OnEditConfirmClick(int obj)
	{
		GameMain.UnlockFullscreenPauseOneFrame();
		float result;
		// Typed text takes priority and is clamped to the slider range; if it does not parse, the
		// slider value is used instead.
		float longitude = (float.TryParse(input1.text, out result) ? Mathf.Clamp(result, slider1.minValue, slider1.maxValue) : slider1.value);
		float result2;
		float inclination = (float.TryParse(input0.text, out result2) ? Mathf.Clamp(result2, slider0.minValue, slider0.maxValue) : slider0.value);
		// Angles are negated to match the convention that UpdateOrbitInfo reverses, so a 30°
		// inclination is stored as z = -30.
		Quaternion quaternion = Quaternion.Euler(0f, 0f - longitude, 0f - inclination);
		layers[0].targetOrbitRotation = quaternion;
		// Gives the layer both its current rotation and the new target, so the change is applied
		// from where the layer is now.
		layers[0].InitOrbitRotation(layers[0].orbitRotation, quaternion);
		orbitEditMode = false;
		UpdateOrbitInfo();
	}

	public void OnEditCancelClick(int obj)
	{
		// Only leaves edit mode; the layer's rotation is not touched.
		orbitEditMode = false;
	}

	public void OnSlider0Change(float val)
	{
		if (!sliderEventLock)
		{
			sliderEventLock = true;
			// Snaps to whole degrees, e.g. 45.6 becomes 46 and the input shows "46.0".
			val = Mathf.Round(val / 1f) * 1f;
			// Writing the slider raises this handler again; sliderEventLock stops that second
			// call.
			slider0.value = val;
			input0.text = val.ToString("0.0##");
			sliderEventLock = false;
		}
	}

	public void OnSlider1Change(float val)
	{
		if (!sliderEventLock)
		{
			sliderEventLock = true;
			val = Mathf.Round(val / 1f) * 1f;
			slider1.value = val;
			input1.text = val.ToString("0.0##");
			sliderEventLock = false;
		}
	}

	public void OnInput0ValueEnd(string val)
	{
		// The lock keeps the slider handler from rounding and rewriting the input while the slider
		// is set below.
		sliderEventLock = true;
		float result = 0f;
		if (float.TryParse(val, out result))
		{
			// Out-of-range text is clamped, e.g. "200" sets the inclination slider to 180.
			slider0.value = Mathf.Clamp(result, slider0.minValue, slider0.maxValue);
		}
		else
		{
			result = slider0.value;
		}
		// The input is rewritten from the slider, so unparseable text is replaced by the slider's
		// current value.
		input0.text = slider0.value.ToString();
		sliderEventLock = false;
	}

	public void OnInput1ValueEnd(string val)
	{
		sliderEventLock = true;
		float result = 0f;
		if (float.TryParse(val, out result))
		{
			// Clamped to 0 to 360.
			slider1.value = Mathf.Clamp(result, slider1.minValue, slider1.maxValue);
		}
		else
		{
			result = slider1.value;
		}
		input1.text = slider1.value.ToString();
		sliderEventLock = false;
	}
}
