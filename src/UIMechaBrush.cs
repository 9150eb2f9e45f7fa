using UnityEngine;

/// <summary>
/// Base of the mecha editor's brush modes. The editor creates, inits, opens and updates the brush
/// of the current mode; a brush reaches the editor's camera, input, selection and armor model
/// through these shortcuts.
/// </summary>
public class UIMechaBrush : ManualBehaviour
{
	public UIMechaEditor mechaEditor => UIRoot.instance.uiMechaEditor;

	public MechaEditorCamera editorCameraController => this.mechaEditor.cameraController;

	public Camera editorCamera => this.editorCameraController.editorCamera;

	public UIMechaEditorInput input => this.mechaEditor.input;

	public MechaEditorSelection selection => this.mechaEditor.selection;

	public MechaArmorModel mechaArmorModel => this.mechaEditor.mechaArmorModel;

	public MechaArmor mechaArmor => this.mechaEditor.mechaArmor;

	public BoneArmorModel[] boneModels => this.mechaArmorModel.boneModels;
}
