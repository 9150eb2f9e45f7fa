/*
 * Stores a building prefab's slot and insert pose transforms, addon areas, selection box, sign
 * placement and bar size overrides, all set in the inspector.
 */
using UnityEngine;

public class SlotConfig : MonoBehaviour
{
	public float overrideBarWidth;

	public float overrideBarHeight;

	public Transform[] slotPoses;

	public Transform[] insertPoses;

	public Transform[] addonAreaCol;

	public Vector3[] addonAreaCenter;

	public Vector3 selectCenter = Vector3.zero;

	public Vector3 selectSize = Vector3.one;

	public float selectDistance = 34f;

	public float selectAlpha = 0.6f;

	public float signHeight = 3f;

	public float signSize = 2f;
}
