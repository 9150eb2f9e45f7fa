using System;
using UnityEngine;

/// <summary>
/// Gizmo of the mecha editor that scales its target along its own x, y or z axis by the handle's
/// relative change in length (never below 0.01), and reports the result to the listeners.
/// </summary>
public class ScalingGizmo : AxisGizmo
{
	public event Action<Vector3> OnTargetScale;

	protected override Quaternion HandleRotation(Transform target)
	{
		return target.rotation;
	}

	protected override Vector3 AxisOf(Transform target, int i)
	{
		Vector3 axis = (i == 0) ? Vector3.right : ((i == 1) ? Vector3.up : Vector3.forward);
		return target.TransformDirection(axis).normalized;
	}

	protected override void Drag(Transform target, int axis, Vector2 mouseDelta, Vector2 screenAxis, float pixelLength)
	{
		float factor = 1f + Vector2.Dot(mouseDelta, screenAxis / pixelLength) / pixelLength;
		Vector3 scale = target.localScale;
		scale[axis] = Mathf.Max(0.01f, scale[axis] * factor);
		target.localScale = scale;
		this.OnTargetScale?.Invoke(target.localScale);
	}
}
