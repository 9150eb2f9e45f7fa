using System;
using UnityEngine;

/// <summary>
/// Gizmo of the mecha editor that moves its target along the x, y or z axis of the target's parent
/// by the distance the mouse travels along the handle, and reports the result to the listeners.
/// </summary>
public class MovingGizmo : AxisGizmo
{
	public event Action<Vector3> OnTargetMove;

	protected override void Drag(Transform target, int axis, Vector2 mouseDelta, Vector2 screenAxis, float pixelLength)
	{
		float distance = Vector2.Dot(mouseDelta, screenAxis / pixelLength) / pixelLength * this.handleLength;
		target.position += this.AxisOf(target, axis) * distance;
		this.OnTargetMove?.Invoke(target.localPosition);
	}
}
