using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the mecha editor's gizmos that work on the x, y or z axis of their target. A handle is
/// picked by pressing the left button within 10 pixels of its on-screen line; dragging then hands
/// the mouse's move, seen against the handle's on-screen line, to the gizmo's own operation.
/// </summary>
public abstract class AxisGizmo : ManualBehaviour
{
	/// <summary>The transforms the gizmo works on; the first one is edited.</summary>
	public List<Transform> Targets = new List<Transform>();

	/// <summary>Length of a handle in world units.</summary>
	[SerializeField]
	protected float handleLength = 1f;

	/// <summary>True while the mouse is over a handle or a handle is being dragged.</summary>
	public bool MouseOver { get; private set; }

	private const float kPickPixels = 10f;

	private int dragAxis = -1;

	private Vector3 lastMouse;

	/// <summary>How the gizmo itself turns to show its handles: as the target's parent.</summary>
	protected virtual Quaternion HandleRotation(Transform target)
	{
		return (target.parent != null) ? target.parent.rotation : Quaternion.identity;
	}

	/// <summary>Handle axis i (0 x, 1 y, 2 z) in world space: the target's parent's.</summary>
	protected virtual Vector3 AxisOf(Transform target, int i)
	{
		Vector3 axis = (i == 0) ? Vector3.right : ((i == 1) ? Vector3.up : Vector3.forward);
		return (target.parent != null) ? target.parent.TransformDirection(axis) : axis;
	}

	/// <summary>Applies a drag on the axis: the mouse's move and the handle's on-screen line of pixelLength pixels.</summary>
	protected abstract void Drag(Transform target, int axis, Vector2 mouseDelta, Vector2 screenAxis, float pixelLength);

	protected override void _OnClose()
	{
		this.dragAxis = -1;
		this.MouseOver = false;
	}

	protected override void _OnUpdate()
	{
		Transform target = (this.Targets.Count > 0) ? this.Targets[0] : null;
		Camera cam = UIRoot.instance.uiMechaEditor.cameraController.editorCamera;
		if (target == null || cam == null)
		{
			this.dragAxis = -1;
			this.MouseOver = false;
			return;
		}
		base.transform.position = target.position;
		base.transform.rotation = this.HandleRotation(target);
		Vector3 mouse = Input.mousePosition;
		this.MouseOver = this.dragAxis >= 0 || this.PickAxis(cam, target, mouse) >= 0;
		if (this.dragAxis < 0)
		{
			if (Input.GetMouseButtonDown(0) && !VFInput.onGUI)
			{
				this.dragAxis = this.PickAxis(cam, target, mouse);
				this.lastMouse = mouse;
			}
			return;
		}
		if (!Input.GetMouseButton(0))
		{
			this.dragAxis = -1;
			return;
		}
		Vector2 screenAxis = cam.WorldToScreenPoint(target.position + this.AxisOf(target, this.dragAxis) * this.handleLength) - cam.WorldToScreenPoint(target.position);
		float pixelLength = screenAxis.magnitude;
		Vector2 mouseDelta = mouse - this.lastMouse;
		this.lastMouse = mouse;
		if (pixelLength < 0.001f || mouseDelta.sqrMagnitude == 0f)
		{
			return;
		}
		this.Drag(target, this.dragAxis, mouseDelta, screenAxis, pixelLength);
	}

	/// <summary>
	/// The handle whose on-screen line passes nearest the mouse, or -1 when none is near enough.
	/// </summary>
	private int PickAxis(Camera cam, Transform target, Vector3 mouse)
	{
		Vector2 p = mouse;
		Vector2 a = cam.WorldToScreenPoint(target.position);
		int best = -1;
		float bestDist = kPickPixels;
		for (int i = 0; i < 3; i++)
		{
			Vector2 b = cam.WorldToScreenPoint(target.position + this.AxisOf(target, i) * this.handleLength);
			Vector2 ab = b - a;
			float t = (ab.sqrMagnitude > 0f) ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
			float dist = Vector2.Distance(p, a + ab * t);
			if (dist < bestDist)
			{
				bestDist = dist;
				best = i;
			}
		}
		return best;
	}
}
