/*
 * Shows one selected bone through tabbed panels for info, transform, voxel, filter and material.
 * SetSelectedBoneId opens, closes or reopens the inspector for the new bone, and _OnOpen binds
 * every panel to shared editor state through SetStatic. Each frame, _OnUpdate fades the inspector
 * in, chooses the shown panel from functionIndex and the editor's transGizmoType, binds that panel
 * with SetDynamic(boneId) and takes its height, and unbinds the others with SetDynamic(0). The tab
 * and gizmo buttons write functionIndex and the editor's gizmo and brush modes, and the delete
 * button asks for confirmation before destroying the bone's armor.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaBoneInspector : ManualBehaviour
{
	public void SetSelectedBoneId(int _boneId)
	{
		// A bone without a model is treated as 0, meaning none, which closes the inspector.
		if (this.mechaModel.boneModels[_boneId] == null)
		{
			_boneId = 0;
		}
		// The change flag is taken before boneId is overwritten.
		bool flag = _boneId != this.boneId;
		this.boneId = _boneId;
		if (_boneId == 0)
		{
			this._Close();
			return;
		}
		if (!this.active)
		{
			this.boneId = _boneId;
			this._Open();
		}
		if (this.active && flag)
		{
			// On a change, the inspector closes and reopens so that _OnOpen reruns RefreshTitle
			// and SetStatic. boneId is reassigned in between because _OnClose resets it to 0.
			this._Close();
			this.boneId = _boneId;
			this._Open();
		}
	}

	public float height
	{
		get
		{
			return this._height;
		}
		set
		{
			// The setter rounds to the nearest whole pixel, the same way the group's height does.
			this._height = value;
			this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, (float)((int)(this._height + 0.5f)));
		}
	}

	protected override void _OnCreate()
	{
		this.infoPanel._Create();
		this.voxelPanel._Create();
		this.filterPanel._Create();
		this.materialPanel._Create();
		this.transformPanel._Create();
	}

	protected override void _OnDestroy()
	{
		this.infoPanel._Destroy();
		this.voxelPanel._Destroy();
		this.filterPanel._Destroy();
		this.materialPanel._Destroy();
		this.transformPanel._Destroy();
	}

	protected override bool _OnInit()
	{
		this.mechaModel = this.mechaEditor.mechaArmorModel;
		this.infoPanel._Init(this.data);
		this.voxelPanel._Init(this.data);
		this.filterPanel._Init(this.data);
		this.materialPanel._Init(this.data);
		this.transformPanel._Init(this.data);
		return true;
	}

	protected override void _OnFree()
	{
		this.infoPanel._Free();
		this.voxelPanel._Free();
		this.filterPanel._Free();
		this.materialPanel._Free();
		this.transformPanel._Free();
		this.mechaModel = null;
	}

	protected override void _OnRegEvent()
	{
		this.funcButton0.onClick.AddListener(new UnityAction(this.OnFunctionButton0Click));
		this.funcButton1.onClick.AddListener(new UnityAction(this.OnFunctionButton1Click));
		this.funcButton2.onClick.AddListener(new UnityAction(this.OnFunctionButton2Click));
		this.funcButton3.onClick.AddListener(new UnityAction(this.OnFunctionButton3Click));
		this.transButton1.onClick.AddListener(new UnityAction(this.OnTransButton1Click));
		this.transButton2.onClick.AddListener(new UnityAction(this.OnTransButton2Click));
		this.transButton3.onClick.AddListener(new UnityAction(this.OnTransButton3Click));
		this.delButton.onClick.AddListener(new UnityAction(this.OnDelButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.funcButton0.onClick.RemoveAllListeners();
		this.funcButton1.onClick.RemoveAllListeners();
		this.funcButton2.onClick.RemoveAllListeners();
		this.funcButton3.onClick.RemoveAllListeners();
		this.transButton1.onClick.RemoveAllListeners();
		this.transButton2.onClick.RemoveAllListeners();
		this.transButton3.onClick.RemoveAllListeners();
		this.delButton.onClick.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		// Resetting opened_time restarts the fade-in that _OnUpdate drives.
		this.opened_time = 0f;
		this.canvasGroup.alpha = 0f;
		this.canvasGroup.interactable = false;
		this.RefreshTitle();
		this.infoPanel.SetStatic();
		this.voxelPanel.SetStatic();
		this.filterPanel.SetStatic();
		this.materialPanel.SetStatic();
		this.transformPanel.SetStatic();
	}

	protected override void _OnClose()
	{
		// Every panel is unbound from its bone before it closes.
		this.infoPanel.SetDynamic(0);
		this.voxelPanel.SetDynamic(0);
		this.filterPanel.SetDynamic(0);
		this.materialPanel.SetDynamic(0);
		this.transformPanel.SetDynamic(0);
		this.infoPanel._Close();
		this.voxelPanel._Close();
		this.filterPanel._Close();
		this.materialPanel._Close();
		this.transformPanel._Close();
		// Voxel brush mode is cleared because the panel that uses it is closing.
		if (this.mechaEditor.brushMode == UIMechaEditor.EBrushMode.AlterVoxel)
		{
			this.mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
		}
		this.boneId = 0;
		this.opened_time = 0f;
		this.canvasGroup.alpha = 0f;
		this.canvasGroup.interactable = false;
		// The filter and material tabs (2 and 3) are kept across a close; any other tab returns to
		// 0.
		if (this.functionIndex != 2 && this.functionIndex != 3)
		{
			this.functionIndex = 0;
		}
		UIMechaEditorColorPicker.CloseCurrent();
	}

	protected override void _OnUpdate()
	{
		this.opened_time += Time.deltaTime;
		// Alpha stays 0 until 0.2 s, then rises linearly to 1 at 0.4 s; at 0.3 s it is (0.1) × 5 =
		// 0.5. Input is enabled after 0.3 s.
		this.canvasGroup.alpha = Mathf.Clamp01((this.opened_time - 0.2f) * 5f);
		this.canvasGroup.interactable = (this.opened_time > 0.3f);
		UIMechaEditor.ETransformType transGizmoType = this.mechaEditor.transGizmoType;
		// An active gizmo forces tab 0 unless the filter tab is open.
		if (transGizmoType != UIMechaEditor.ETransformType.None && this.functionIndex != 2)
		{
			this.functionIndex = 0;
		}
		this.funcButtonImage0.color = ((this.functionIndex == 0 && transGizmoType == UIMechaEditor.ETransformType.None) ? this.highlightColor : this.normalColor);
		this.funcButtonImage1.color = ((this.functionIndex == 1) ? this.highlightColor : this.normalColor);
		this.funcButtonImage2.color = ((this.functionIndex == 2) ? this.highlightColor : this.normalColor);
		this.funcButtonImage3.color = ((this.functionIndex == 3) ? this.highlightColor : this.normalColor);
		this.transButtonImage1.color = ((transGizmoType == UIMechaEditor.ETransformType.Move) ? this.highlightColor : this.normalColor);
		this.transButtonImage2.color = ((transGizmoType == UIMechaEditor.ETransformType.Rotate) ? this.highlightColor : this.normalColor);
		this.transButtonImage3.color = ((transGizmoType == UIMechaEditor.ETransformType.Scale) ? this.highlightColor : this.normalColor);
		// Each open panel sets the height to its own height plus 40, never less than 120.
		float num = 120f;
		// Tab 0 shows the info panel when no gizmo is active and the transform panel when one is.
		if (this.functionIndex == 0 && transGizmoType == UIMechaEditor.ETransformType.None)
		{
			this.infoPanel.SetDynamic(this.boneId);
			this.infoPanel._Open();
			this.infoPanel._Update();
			this.height = Math.Max(num, 40f + this.infoPanel.height);
		}
		else
		{
			this.infoPanel.SetDynamic(0);
			this.infoPanel._Close();
		}
		if (this.functionIndex == 0 && transGizmoType != UIMechaEditor.ETransformType.None)
		{
			this.transformPanel.SetDynamic(this.boneId);
			this.transformPanel._Open();
			this.transformPanel._Update();
			this.height = Math.Max(num, 40f + this.transformPanel.height);
		}
		else
		{
			this.transformPanel.SetDynamic(0);
			this.transformPanel._Close();
		}
		if (this.functionIndex == 1)
		{
			// The voxel tab reasserts AlterVoxel brush mode every frame while it is open.
			this.mechaEditor.brushMode = UIMechaEditor.EBrushMode.AlterVoxel;
			this.voxelPanel.SetDynamic(this.boneId);
			this.voxelPanel._Open();
			this.voxelPanel._Update();
			this.height = Math.Max(num, 40f + this.voxelPanel.height);
		}
		else
		{
			this.voxelPanel.SetDynamic(0);
			this.voxelPanel._Close();
			if (this.mechaEditor.brushMode == UIMechaEditor.EBrushMode.AlterVoxel)
			{
				this.mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
			}
		}
		if (this.functionIndex == 2)
		{
			this.filterPanel.SetDynamic(this.boneId);
			this.filterPanel._Open();
			this.filterPanel._Update();
			this.height = Math.Max(num, 40f + this.filterPanel.height);
		}
		else
		{
			this.filterPanel.SetDynamic(0);
			this.filterPanel._Close();
		}
		if (this.functionIndex == 3)
		{
			this.materialPanel.SetDynamic(this.boneId);
			this.materialPanel._Open();
			this.materialPanel._Update();
			this.height = Math.Max(num, 40f + this.materialPanel.height);
			// The early return skips only the material panel's unbind, which is the last panel
			// handled.
			return;
		}
		this.materialPanel.SetDynamic(0);
		this.materialPanel._Close();
	}

	protected override void _OnLateUpdate()
	{
		// Late update reaches every panel, whichever tab is open.
		this.infoPanel._LateUpdate();
		this.voxelPanel._LateUpdate();
		this.filterPanel._LateUpdate();
		this.materialPanel._LateUpdate();
		this.transformPanel._LateUpdate();
	}

	public void RefreshTitle()
	{
		// Missing or hidden armor appends a translated marker in parentheses to the name.
		if (this.mechaEditor.mechaArmor.boneArmors[this.boneId] == null || this.mechaEditor.mechaArmor.boneArmors[this.boneId].hide)
		{
			this.nameText.text = this.GetDisplayName(this.mechaModel.boneModels[this.boneId], null) + "  ( " + Localization.Translate("已停用") + " )";
			return;
		}
		this.nameText.text = this.GetDisplayName(this.mechaModel.boneModels[this.boneId], null);
	}

	/// <summary>
	/// A non-empty override name wins. Otherwise the name is translated, and the sub-index is
	/// appended when it is non-zero; for example, subIdx 2 gives the name followed by " 2".
	/// </summary>
	public string GetDisplayName(BoneArmorModel boneModel, string _override_name)
	{
		if (!string.IsNullOrEmpty(_override_name))
		{
			return _override_name;
		}
		if (boneModel.subIdx == 0)
		{
			return Localization.Translate(boneModel.boneName);
		}
		return Localization.Translate(boneModel.boneName) + " " + boneModel.subIdx.ToString();
	}

	/// <summary>
	/// Builds the name for the current boneId by the same sub-index rule as the overload above.
	/// </summary>
	public string GetDisplayName()
	{
		BoneArmorModel boneArmorModel = this.mechaModel.boneModels[this.boneId];
		string text = null;
		if (!string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (boneArmorModel.subIdx == 0)
		{
			return Localization.Translate(boneArmorModel.boneName);
		}
		return Localization.Translate(boneArmorModel.boneName) + " " + boneArmorModel.subIdx.ToString();
	}

	private void OnFunctionButton0Click()
	{
		// When the filter tab is open and a gizmo is active, this keeps the filter tab and only
		// clears the gizmo. In every other case it switches to tab 0.
		if (this.functionIndex != 2 || this.mechaEditor.transGizmoType == UIMechaEditor.ETransformType.None)
		{
			this.functionIndex = 0;
		}
		this.mechaEditor.transGizmoType = UIMechaEditor.ETransformType.None;
	}

	private void OnFunctionButton1Click()
	{
		this.functionIndex = 1;
		this.mechaEditor.transGizmoType = UIMechaEditor.ETransformType.None;
		// The voxel tab clears the gizmo and enters AlterVoxel brush mode at once, without waiting
		// for the next update.
		this.mechaEditor.brushMode = UIMechaEditor.EBrushMode.AlterVoxel;
	}

	private void OnFunctionButton2Click()
	{
		// The filter tab leaves the gizmo untouched, so a gizmo can stay active alongside it.
		this.functionIndex = 2;
	}

	private void OnFunctionButton3Click()
	{
		this.functionIndex = 3;
		this.mechaEditor.transGizmoType = UIMechaEditor.ETransformType.None;
	}

	private void OnTransButton1Click()
	{
		// Move, rotate and scale keep the filter tab open and otherwise switch to tab 0. The same
		// rule applies to the two handlers below.
		if (this.functionIndex != 2)
		{
			this.functionIndex = 0;
		}
		this.mechaEditor.transGizmoType = UIMechaEditor.ETransformType.Move;
	}

	private void OnTransButton2Click()
	{
		if (this.functionIndex != 2)
		{
			this.functionIndex = 0;
		}
		this.mechaEditor.transGizmoType = UIMechaEditor.ETransformType.Rotate;
	}

	private void OnTransButton3Click()
	{
		if (this.functionIndex != 2)
		{
			this.functionIndex = 0;
		}
		this.mechaEditor.transGizmoType = UIMechaEditor.ETransformType.Scale;
	}

	private void OnDelButtonClick()
	{
		// The formatted body names the bone, and DoRemoveBone is passed as the box's response
		// callback.
		UIMessageBox.Show(Localization.Translate("删除装甲片窗标题"), string.Format(Localization.Translate("删除装甲片窗文字"), this.GetDisplayName()), Localization.Translate("取消"), Localization.Translate("删除"), 2, null, new UIMessageBox.Response(this.DoRemoveBone));
	}

	private void DoRemoveBone()
	{
		this.mechaModel.DestoryBoneArmor(this.boneId);
		// Selection is reset to 0, the no-bone value.
		this.mechaEditor.selection.boneId = 0;
	}

	public UIMechaEditor mechaEditor;

	public UIMechaBoneGroup boneGroup;

	public RectTransform rectTrans;

	public CanvasGroup canvasGroup;

	public Text nameText;

	public Button funcButton0;

	public Button funcButton1;

	public Button funcButton2;

	public Button funcButton3;

	public Button transButton1;

	public Button transButton2;

	public Button transButton3;

	public Button delButton;

	public Image funcButtonImage0;

	public Image funcButtonImage1;

	public Image funcButtonImage2;

	public Image funcButtonImage3;

	public Image transButtonImage1;

	public Image transButtonImage2;

	public Image transButtonImage3;

	public Color normalColor;

	public Color highlightColor;

	public UIMechaBoneInspectorInfo infoPanel;

	public UIMechaBoneInspectorVoxel voxelPanel;

	public UIMechaBoneInspectorFilter filterPanel;

	public UIMechaBoneInspectorMaterial materialPanel;

	public UIMechaBoneInspectorTransform transformPanel;

	private int boneId;

	private MechaArmorModel mechaModel;

	/// <summary>
	/// 0 is info or transform, 1 is voxel, 2 is filter, and 3 is material.
	/// </summary>
	[NonSerialized]
	public int functionIndex;

	private float _height;

	/// <summary>
	/// Seconds since open; it drives the fade-in and interactable timing.
	/// </summary>
	private float opened_time;
}
