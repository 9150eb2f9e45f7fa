/*
 * Holds what one build gizmo shows (two world poses, display flags, build condition) and owns the
 * gizmo object between CreateGizmo and FreeGizmo.
 */
using UnityEngine;

public class BuildGizmoDesc
{
	public EGizmoType gizmoType;

	public ItemProto item;

	public PrefabDesc desc;

	public Vector3 wpos;

	public Quaternion wrot;

	public Vector3 wpos2;

	public Quaternion wrot2;

	public bool t1;

	public bool t2;

	public int objId;

	public bool showBody;

	public bool showPorts;

	public bool showSlots;

	public EBuildCondition condition;

	public int[] refArr;

	public GizmoBase gizmo;

	/// <summary>
	/// Only entity items with gizmoType None get a building gizmo; if Create returns null, gizmo
	/// stays null.
	/// </summary>
	public void CreateGizmo()
	{
		if (gizmoType == EGizmoType.None && item != null && desc != null && item.IsEntity)
		{
			gizmo = BuildingGizmo.Create(this);
			if (gizmo != null)
			{
				gizmo.Open();
			}
		}
	}

	public void FreeGizmo()
	{
		if (gizmo != null)
		{
			gizmo.Close();
			gizmo = null;
		}
	}
}
