using UnityEngine;

/// <summary>
/// Editor root of a ground base growth layout: the hex grid scale and the bridge prefab that its
/// GrowthTool_Node_DFGround children use, and the place where new nodes are made.
/// </summary>
public class GrowthTool_DFGround : MonoBehaviour
{
	public float hexGridSize = 1f;

	public GameObject bridgePrefab;

	public GrowthTool_Node_DFGround CreateNode()
	{
		GameObject go = new GameObject("node " + this.transform.childCount);
		go.transform.SetParent(this.transform, false);
		return go.AddComponent<GrowthTool_Node_DFGround>();
	}
}
