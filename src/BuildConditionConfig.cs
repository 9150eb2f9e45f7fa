/*
 * Holds per-prefab placement settings set in the Unity inspector: land and water test points,
 * multi-level stacking rules, addon type and drag-build sizing.
 */
using UnityEngine;

public class BuildConditionConfig : MonoBehaviour
{
	public Vector3[] landPoints;

	public float landOffset;

	public bool allowBuildInWater;

	public bool needBuildInWaterTech;

	public Vector3[] waterPoints;

	public int[] waterTypes;

	public bool multiLevel;

	public bool multiLevelAllowInserter;

	public bool multiLevelAllowRotate;

	/// <summary>
	/// Both multi-level alternative arrays start as empty arrays rather than null.
	/// </summary>
	public int[] multiLevelAlternativeIds = new int[0];

	public bool[] multiLevelAlternativeYawTransposes = new bool[0];

	public EAddonType addonType;

	public Vector3 lapJoint;

	public bool veinMiner;

	public bool oilMiner;

	public bool dragBuild;

	public Vector2 dragBuildDistOverride = Vector2.zero;

	public Vector2 blueprintBoxSizeOverride = Vector2.zero;
}
