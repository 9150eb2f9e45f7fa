/*
 * Pools GeneralGizmo instances per prefab id. Create reuses an inactive instance or instantiates
 * the prefab under the shared gizmo root, CloseAll deactivates every instance of one id, and
 * disabling any instance resets its relate fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GeneralGizmo : GizmoBase
{
	public static GeneralGizmo Create(int gizmoId, Vector3 position, Quaternion rotation)
	{
		if (GeneralGizmo.pool == null)
		{
			GeneralGizmo.pool = new Dictionary<int, List<GeneralGizmo>>();
		}
		if (!GeneralGizmo.pool.ContainsKey(gizmoId))
		{
			GeneralGizmo.pool.Add(gizmoId, new List<GeneralGizmo>());
		}
		List<GeneralGizmo> list = GeneralGizmo.pool[gizmoId];
		// A reused instance is reset and moved, but it stays inactive until Open is called.
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && !list[i].gameObject.activeSelf)
			{
				list[i].Reset();
				list[i].transform.position = position;
				list[i].transform.rotation = rotation;
				return list[i];
			}
		}
		GeneralGizmo generalGizmo = UnityEngine.Object.Instantiate<GeneralGizmo>(Configs.builtin.generalGizmoPrefabs[gizmoId], GameGizmo.gizmoGroup);
		generalGizmo.Reset();
		generalGizmo.transform.position = position;
		generalGizmo.transform.rotation = rotation;
		// Destroyed instances compare equal to null in Unity, so their slots are refilled before
		// the list grows.
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] == null)
			{
				list[j] = generalGizmo;
				return generalGizmo;
			}
		}
		list.Add(generalGizmo);
		return generalGizmo;
	}

	public static void CloseAll(int gizmoId)
	{
		if (GeneralGizmo.pool != null && GeneralGizmo.pool.ContainsKey(gizmoId))
		{
			List<GeneralGizmo> list = GeneralGizmo.pool[gizmoId];
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null)
				{
					list[i].Close();
				}
			}
		}
	}

	public override void Open()
	{
		base.gameObject.SetActive(true);
	}

	public override void Close()
	{
		base.gameObject.SetActive(false);
	}

	public override void Reset()
	{
		base.Reset();
	}

	private void OnDisable()
	{
		this.Reset();
	}

	private static Dictionary<int, List<GeneralGizmo>> pool;
}
