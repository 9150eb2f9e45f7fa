/*
 * Lazily creates one root Transform at the origin that gizmo instances are parented under, and can
 * destroy all of that root's children while keeping the root itself.
 */
using System;
using UnityEngine;

public static class GameGizmo
{
	public static Transform gizmoGroup
	{
		get
		{
			if (GameGizmo._gizmoGroup == null)
			{
				GameObject obj = new GameObject("Game Gizmos");
				obj.transform.position = Vector3.zero;
				obj.transform.rotation = Quaternion.identity;
				GameGizmo._gizmoGroup = obj.transform;
			}
			return GameGizmo._gizmoGroup;
		}
	}

	public static void ClearGizmos()
	{
		if (GameGizmo._gizmoGroup != null)
		{
			foreach (object obj in GameGizmo._gizmoGroup)
			{
				UnityEngine.Object.Destroy(((Transform)obj).gameObject);
			}
		}
	}

	private static Transform _gizmoGroup;
}
