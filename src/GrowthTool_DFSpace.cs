using UnityEngine;

/// <summary>
/// Editor root of a hive growth layout: the hex grid scale and the link prefabs that its
/// GrowthTool_Node_DFSpace children use, and the place where new nodes are made.
/// </summary>
public class GrowthTool_DFSpace : MonoBehaviour
{
	public float hexGridSize = 1f;

	public GameObject bridgePrefab;

	public GameObject elevatorPrefab;

	public GrowthTool_Node_DFSpace CreateNode()
	{
		GameObject go = new GameObject("node " + this.transform.childCount);
		go.transform.SetParent(this.transform, false);
		return go.AddComponent<GrowthTool_Node_DFSpace>();
	}
}
