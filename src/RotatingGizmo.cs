using System;
using UnityEngine;

/// <summary>
/// Gizmo of the mecha editor that turns its target about the x, y or z axis of the target's parent,
/// half a degree per pixel the mouse travels across the handle, and reports the result to the listeners.
/// </summary>
public class RotatingGizmo : AxisGizmo
{
	public event Action<Quaternion> OnTargetRotate;

	protected override void Drag(Transform target, int axis, Vector2 mouseDelta, Vector2 screenAxis, float pixelLength)
	{
		Vector2 across = new Vector2(-screenAxis.y, screenAxis.x) / pixelLength;
		float angle = Vector2.Dot(mouseDelta, across) * 0.5f;
		target.rotation = Quaternion.AngleAxis(angle, this.AxisOf(target, axis)) * target.rotation;
		this.OnTargetRotate?.Invoke(target.localRotation);
	}
}
