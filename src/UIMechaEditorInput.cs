/*
 * Gathers the mecha editor's input for each frame into public fields that other editor code reads.
 * _OnUpdate samples the keys and tracks each mouse button from down, through press and drag, to
 * release. A left release without a drag becomes confirm, and a right one becomes cancel. It then
 * casts a ray from the editor camera to find the hovered part or bone model and, for a bone, the
 * voxel cell and face under the cursor. Edge flags such as leftDown, confirm or escape are set
 * only in _OnUpdate and are cleared by ClearStatesBeforeFrame, ClearAllStates or a Use method, so
 * a consumer calls a Use method to swallow an event.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Audio;

public class UIMechaEditorInput : ManualBehaviour
{
	public UIMechaEditor mechaEditor;

	/// <summary>
	/// Set by OnScreenBlankUp for a click on empty space with nothing hovered, and reset by
	/// ClearStatesAfterFrame. blankLeftClick or blankRightClick tells which button was used.
	/// </summary>
	public bool blankClick;

	public bool blankLeftClick;

	public bool blankRightClick;

	public bool escape;

	public bool interact;

	public bool shift;

	public bool ctrl;

	public bool alt;

	public bool tab;

	/// <summary>
	/// True only in the frame a Ctrl key goes down, unlike ctrl, which stays true while the key is
	/// held.
	/// </summary>
	public bool ctrlDown;

	/// <summary>
	/// onGui, onGizmo and inputing together make up usingGUI, and all three are recomputed at the
	/// start of every _OnUpdate.
	/// </summary>
	public bool onGui;

	public bool onGizmo;

	public bool inputing;

	/// <summary>
	/// Set when the left button is released without having dragged; cancel does the same for the
	/// right button.
	/// </summary>
	public bool confirm;

	public bool cancel;

	public bool leftDown;

	public bool leftUp;

	/// <summary>
	/// Stays true from button down until button up or loss of application focus, while leftDown and
	/// leftUp mark only the edge frames.
	/// </summary>
	public bool leftPress;

	public bool leftDragging;

	/// <summary>
	/// Screen position where the left press began. leftDragOffset is the current mouse position
	/// minus this, updated every frame while the button is pressed.
	/// </summary>
	public Vector2 leftDragBegin;

	public Vector2 leftDragOffset;

	public bool rightDown;

	public bool rightUp;

	public bool rightPress;

	public bool rightDragging;

	public Vector2 rightDragBegin;

	public Vector2 rightDragOffset;

	public Ray mouseRay;

	public RaycastHit mouseRaycastHit;

	/// <summary>
	/// A hit sets only one of hoverPartId and hoverBoneId. Both are 0 when nothing is hovered,
	/// which OnScreenBlankUp relies on.
	/// </summary>
	public int hoverPartId;

	public int hoverBoneId;

	public PartArmorModel hoverPartModel;

	public BoneArmorModel hoverBoneModel;

	public Vector3 raycastVoxelPositionF;

	/// <summary>
	/// Integer voxel cell hit on a bone model. raycastVoxelNormal is a unit axis toward the cell
	/// face nearest the hit point. Both are zero when no bone is hit.
	/// </summary>
	public IntVector3 raycastVoxelPositionI;

	public IntVector3 raycastVoxelNormal;

	public void UseBlankClick()
	{
		this.blankClick = false;
		this.blankLeftClick = false;
		this.blankRightClick = false;
	}

	public void UseEscape()
	{
		this.escape = false;
		VFInput.UseEscape();
	}

	public void UseInteract()
	{
		this.interact = false;
	}

	/// <summary>
	/// True when the cursor is over blocking UI or a gizmo, or when a text field has focus.
	/// </summary>
	public bool usingGUI
	{
		get
		{
			return this.onGui || this.onGizmo || this.inputing;
		}
	}

	public void UseConfirm()
	{
		this.confirm = false;
	}

	public void UseCancel()
	{
		this.cancel = false;
	}

	/// <summary>
	/// Opening and closing both wipe every flag, so a press held across a reopen does not carry
	/// into the editor.
	/// </summary>
	protected override void _OnOpen()
	{
		this.ClearAllStates();
	}

	protected override void _OnClose()
	{
		this.ClearAllStates();
	}

	protected override void _OnUpdate()
	{
		this.onGui = UIBlockZone.blocked;
		this.onGizmo = (this.mechaEditor.movingGizmo.MouseOver || this.mechaEditor.rotatingGizmo.MouseOver || this.mechaEditor.scalingGizmo.MouseOver);
		// EventSystem.current can be null, so the selected object is only looked up when an event
		// system exists.
		GameObject gameObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
		this.inputing = (gameObject != null && gameObject.GetComponent<InputField>() != null);
		// While an InputField is selected, every key flag is forced false so that typing does not
		// trigger editor keys. Mouse tracking below is not affected.
		this.escape = (!this.inputing && Input.GetKeyDown(KeyCode.Escape));
		this.interact = (!this.inputing && Input.GetKeyDown(KeyCode.E));
		this.shift = (!this.inputing && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)));
		this.ctrl = (!this.inputing && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)));
		this.alt = (!this.inputing && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)));
		this.tab = (!this.inputing && Input.GetKeyDown(KeyCode.Tab));
		this.ctrlDown = (!this.inputing && (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)));
		// Drag data is reset on the first frame after release, so leftDragging can still be read
		// on the release frame itself.
		if (!this.leftPress)
		{
			this.leftDragging = false;
			this.leftDragBegin = Vector2.zero;
			this.leftDragOffset = Vector2.zero;
		}
		// A new press restarts tracking from the current mouse position.
		if (Input.GetMouseButtonDown(0))
		{
			this.leftDown = true;
			this.leftPress = true;
			this.leftDragging = false;
			this.leftDragBegin = Input.mousePosition;
			this.leftDragOffset = Vector2.zero;
		}
		if (this.leftPress)
		{
			this.leftDragOffset = ((Vector2)Input.mousePosition) - this.leftDragBegin;
			// The threshold is compared squared and means more than 10 pixels. An offset of (6,8)
			// gives 100 and is still a click; (8,7) gives 113 and becomes a drag, which stays
			// latched until release.
			if (this.leftDragOffset.sqrMagnitude > 100f)
			{
				this.leftDragging = true;
			}
		}
		// Only a release that never crossed the drag threshold counts as a click, so a drag does
		// not also confirm.
		if (Input.GetMouseButtonUp(0))
		{
			this.leftPress = false;
			if (!this.leftDragging)
			{
				this.confirm = true;
				this.leftUp = true;
			}
		}
		// Same press and drag tracking as for the left button, applied to the right button.
		if (!this.rightPress)
		{
			this.rightDragging = false;
			this.rightDragBegin = Vector2.zero;
			this.rightDragOffset = Vector2.zero;
		}
		if (Input.GetMouseButtonDown(1))
		{
			this.rightDown = true;
			this.rightPress = true;
			this.rightDragging = false;
			this.rightDragBegin = Input.mousePosition;
			this.rightDragOffset = Vector2.zero;
		}
		if (this.rightPress)
		{
			this.rightDragOffset = ((Vector2)Input.mousePosition) - this.rightDragBegin;
			if (this.rightDragOffset.sqrMagnitude > 100f)
			{
				this.rightDragging = true;
			}
		}
		if (Input.GetMouseButtonUp(1))
		{
			this.rightPress = false;
			if (!this.rightDragging)
			{
				this.cancel = true;
				this.rightUp = true;
			}
		}
		this.mouseRay = this.mechaEditor.cameraController.editorCamera.ScreenPointToRay(Input.mousePosition);
		// The voxel results are cleared every frame, but the hover ids and models are cleared only
		// by ClearStatesBeforeFrame.
		this.raycastVoxelPositionF = Vector3.zero;
		this.raycastVoxelPositionI = IntVector3.zero;
		this.raycastVoxelNormal = IntVector3.zero;
		// The cast reaches 100 units, tests only colliders on the given layer mask and ignores
		// triggers.
		if (Physics.Raycast(this.mouseRay, out this.mouseRaycastHit, 100f, 67108864, QueryTriggerInteraction.Ignore))
		{
			// A part model wins over a bone model when the collider sits under both.
			PartArmorModel componentInParent = this.mouseRaycastHit.collider.GetComponentInParent<PartArmorModel>();
			if (componentInParent != null)
			{
				this.hoverPartId = componentInParent.partId;
				this.hoverBoneId = 0;
				this.hoverPartModel = componentInParent;
				this.hoverBoneModel = null;
			}
			else
			{
				BoneArmorModel componentInParent2 = this.mouseRaycastHit.collider.GetComponentInParent<BoneArmorModel>();
				if (componentInParent2 != null)
				{
					this.hoverPartId = 0;
					this.hoverBoneId = componentInParent2.boneId;
					this.hoverPartModel = null;
					this.hoverBoneModel = componentInParent2;
					// The hit's texture coordinates are read as a voxel-space position: x and y
					// come from the first set and z from the second.
					Vector2 inversableTexcoord = RaycastHitExtend.GetInversableTexcoord(this.mouseRaycastHit);
					Vector2 inversableTexcoord2 = RaycastHitExtend.GetInversableTexcoord2(this.mouseRaycastHit);
					this.raycastVoxelPositionF.x = inversableTexcoord.x;
					this.raycastVoxelPositionF.y = inversableTexcoord.y;
					this.raycastVoxelPositionF.z = inversableTexcoord2.x;
					this.raycastVoxelPositionI.x = (int)this.raycastVoxelPositionF.x;
					this.raycastVoxelPositionI.y = (int)this.raycastVoxelPositionF.y;
					this.raycastVoxelPositionI.z = (int)this.raycastVoxelPositionF.z;
					// This is the hit's offset from the cell centre. For example, F = (3.9, 2.5,
					// 1.4) gives cell (3, 2, 1) and offset (0.4, 0, -0.1); x has the largest
					// magnitude, so the normal is (1, 0, 0).
					Vector3 vector = this.raycastVoxelPositionF - (Vector3)this.raycastVoxelPositionI;
					vector -= new Vector3(0.5f, 0.5f, 0.5f);
					Vector3 vector2 = vector;
					if (vector2.x < 0f)
					{
						vector2.x = -vector2.x;
					}
					if (vector2.y < 0f)
					{
						vector2.y = -vector2.y;
					}
					if (vector2.z < 0f)
					{
						vector2.z = -vector2.z;
					}
					// The axis with the largest offset magnitude picks the face, and the sign of
					// the signed offset picks the direction. An offset of exactly 0 gives -1.
					if (vector2.x > vector2.y && vector2.x >= vector2.z)
					{
						this.raycastVoxelNormal.x = ((vector.x > 0f) ? 1 : -1);
					}
					if (vector2.y >= vector2.x && vector2.y >= vector2.z)
					{
						this.raycastVoxelNormal.y = ((vector.y > 0f) ? 1 : -1);
					}
					if (vector2.z >= vector2.x && vector2.z > vector2.y)
					{
						this.raycastVoxelNormal.z = ((vector.z > 0f) ? 1 : -1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the one-frame edges and the hover results. Press, drag and held-modifier state
	/// survive, so tracking continues across frames.
	/// </summary>
	public void ClearStatesBeforeFrame()
	{
		this.escape = false;
		this.interact = false;
		this.confirm = false;
		this.cancel = false;
		this.tab = false;
		this.ctrlDown = false;
		this.leftDown = false;
		this.leftUp = false;
		this.rightDown = false;
		this.rightUp = false;
		this.mouseRaycastHit = default(RaycastHit);
		this.hoverPartId = 0;
		this.hoverBoneId = 0;
		this.hoverPartModel = null;
		this.hoverBoneModel = null;
	}

	/// <summary>
	/// Resets only the blank-click flags, which are set by the event callback rather than by
	/// _OnUpdate.
	/// </summary>
	public void ClearStatesAfterFrame()
	{
		this.blankClick = false;
		this.blankLeftClick = false;
		this.blankRightClick = false;
	}

	/// <summary>
	/// Unlike the per-frame clears, this also drops press and drag tracking and the held modifiers.
	/// Hover ids, hover models and voxel results are left as they are.
	/// </summary>
	public void ClearAllStates()
	{
		this.blankClick = false;
		this.blankLeftClick = false;
		this.blankRightClick = false;
		this.escape = false;
		this.interact = false;
		this.shift = false;
		this.ctrl = false;
		this.alt = false;
		this.tab = false;
		this.ctrlDown = false;
		this.confirm = false;
		this.cancel = false;
		this.leftDown = false;
		this.leftUp = false;
		this.leftPress = false;
		this.leftDragging = false;
		this.leftDragBegin = Vector2.zero;
		this.leftDragOffset = Vector2.zero;
		this.rightDown = false;
		this.rightUp = false;
		this.rightPress = false;
		this.rightDragging = false;
		this.rightDragBegin = Vector2.zero;
		this.rightDragOffset = Vector2.zero;
		this.mouseRay = new Ray(Vector3.zero, Vector3.zero);
		this.mouseRaycastHit = default(RaycastHit);
	}

	public void OnScreenBlankDown(BaseEventData evt)
	{
	}

	public void OnScreenBlankUp(BaseEventData evt)
	{
		PointerEventData pointerEventData = evt as PointerEventData;
		// A click counts as blank only if it is a left or right release that the event system
		// still treats as a click rather than a drag, and the raycast found no part or bone.
		if (pointerEventData != null && (pointerEventData.button == PointerEventData.InputButton.Left || pointerEventData.button == PointerEventData.InputButton.Right) && pointerEventData.eligibleForClick && !pointerEventData.dragging && this.hoverPartId == 0 && this.hoverBoneId == 0)
		{
			this.blankClick = true;
			if (pointerEventData.button == PointerEventData.InputButton.Left)
			{
				this.blankLeftClick = true;
				return;
			}
			if (pointerEventData.button == PointerEventData.InputButton.Right)
			{
				this.blankRightClick = true;
				return;
			}
		}
	}

	/// <summary>
	/// A button release can happen while the application is unfocused, so press and drag state is
	/// dropped here to keep a button from staying pressed.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.leftPress = false;
			this.leftDragging = false;
			this.leftDragBegin = Vector2.zero;
			this.leftDragOffset = Vector2.zero;
			this.rightPress = false;
			this.rightDragging = false;
			this.rightDragBegin = Vector2.zero;
			this.rightDragOffset = Vector2.zero;
		}
	}
}
