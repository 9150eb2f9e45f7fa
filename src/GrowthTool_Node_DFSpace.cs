/*
 * Builds and previews, in the Unity editor, one node of a directed node graph laid out on a hex
 * grid with vertical layers. Context-menu commands ask the parent GrowthTool_DFSpace for a new
 * node, place it one or two hex steps away or 200 units up or down in w, add it as an output, and
 * call Refresh. Refresh runs only while the node is marked dirty. It loads the node's model
 * through the enemy and model tables and places the node from its hex coordinate and w height. It
 * then refreshes each output and spawns a bridge or elevator object stretched to reach it. The
 * outputs and outputsSize lists, and the outputsMatterSpeed array, are all read by the same index.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]
public class GrowthTool_Node_DFSpace : MonoBehaviour
{
	public int protoId;
	/// <summary>
	/// xyz hold the hex coordinate, which Refresh converts through HexVectorF and scales by the
	/// parent's hexGridSize. w is added directly as local height, and a negative w also sets the
	/// 180 degree roll.
	/// </summary>
	public Vector4 hexCoord;
	public float yaw;
	public string displayName = "";
	public float rank;
	public int rankGroup;

	public int matterSpeed = 3;
	/// <summary>
	/// Holds one entry per output. Refresh replaces the whole array with all 3s whenever its length
	/// differs from outputs.Count, so values set before adding or removing an output are lost.
	/// </summary>
	public int[] outputsMatterSpeed;

	public List<GrowthTool_Node_DFSpace> rankShuffles = new List<GrowthTool_Node_DFSpace>();
	/// <summary>
	/// Directed links to downstream nodes. Refresh recurses into each entry and draws one
	/// connection object for it.
	/// </summary>
	public List<GrowthTool_Node_DFSpace> outputs = new List<GrowthTool_Node_DFSpace>();
	/// <summary>
	/// Width per output, at the same index as outputs. New links copy the last entry or start at 1,
	/// and Refresh raises any value below 1 to 1.
	/// </summary>
	public List<float> outputsSize = new List<float>();

	public Material material;
	/// <summary>
	/// Refresh does nothing unless this is true, and it clears the flag once the node is
	/// positioned.
	/// </summary>
	public bool dirty = false;
	public int isUpper;
	public bool displayRank = false;

	[Header("即时生成")]
	public GameObject nodeModel;
	public Transform connGroup;
	/// <summary>
	/// Rebuilt by each Refresh with one slot per output; slots for null outputs stay null.
	/// </summary>
	public GameObject[] connModels;

	void Update()
	{
	}

	[ContextMenu("Clear Display")]
	void ClearDisplay()
    {
		// Destroys every child, including nodeModel and connGroup. Unity's overloaded null check
		// then treats those fields as null, so the next Refresh creates a new group.
		while (transform.childCount > 0)
			DestroyImmediate(transform.GetChild(0).gameObject);
	}

	[ContextMenu("Add Next at [Left]")]
	void CreateNode0()
	{
		// The cast through Vector3 drops w, so the hex offset changes only xyz and the new node
		// keeps this node's w, staying on the same layer.
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.left;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		// Copying the last size makes a new link as wide as the previous one.
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		// Marking the child dirty is what lets the Refresh below move it: Refresh reaches it
		// through outputs, and a child that is not dirty would return early and keep its old
		// position.
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Left Up]")]
	void CreateNode1()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.leftup;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Left Dn]")]
	void CreateNode2()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.leftdn;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Right]")]
	void CreateNode3()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.right;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Right Up]")]
	void CreateNode4()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.rightup;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Right Dn]")]
	void CreateNode5()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.rightdn;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Left x2]")]
	void CreateNode02()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		// Doubling the direction steps two cells, so the link spans twice the distance and its
		// bridge is scaled longer.
		hexNode += HexVectorF.left * 2;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Left Up x2]")]
	void CreateNode12()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.leftup * 2;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Left Dn x2]")]
	void CreateNode22()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.leftdn * 2;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Right x2]")]
	void CreateNode32()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.right * 2;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Right Up x2]")]
	void CreateNode42()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.rightup * 2;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Right Dn x2]")]
	void CreateNode52()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		HexVectorF hexNode = (HexVectorF)(Vector3)hexCoord;
		hexNode += HexVectorF.rightdn * 2;
		node.hexCoord = new Vector4(hexNode.x, hexNode.y, hexNode.z, hexCoord.w);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Vert Up]")]
	void CreateNode6()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		// Only w changes, so the link is vertical. In Refresh its direction has |y| above 0.5,
		// which selects an elevator.
		node.hexCoord = new Vector4(hexCoord.x, hexCoord.y, hexCoord.z, hexCoord.w + 200f);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Add Next at [Vert Down]")]
	void CreateNode7()
	{
		GrowthTool_Node_DFSpace node = GetComponentInParent<GrowthTool_DFSpace>().CreateNode();
		node.hexCoord = new Vector4(hexCoord.x, hexCoord.y, hexCoord.z, hexCoord.w - 200f);
		outputs.Add(node);
		if (outputsSize.Count > 0)
			outputsSize.Add(outputsSize[outputsSize.Count - 1]);
		else
			outputsSize.Add(1f);
		node.dirty = true;

		dirty = true;
		Refresh ();
	}

	[ContextMenu("Refresh")]
	public void Refresh()
	{
		if (!dirty)
			return;

		// For example, with two outputs and either a null array or a three-element array, the
		// array becomes {3, 3}.
		if (outputsMatterSpeed == null || outputsMatterSpeed.Length != outputs.Count)
		{
			outputsMatterSpeed = new int[outputs.Count];
			for (int i = 0; i < outputsMatterSpeed.Length; i++)
				outputsMatterSpeed[i] = 3;
		}

		var nodesplit = GetComponentInParent<GrowthTool_DFSpace>();

		// The previous model is destroyed before reloading so that repeated refreshes don't stack
		// copies.
		if(nodeModel != null)
        {
			DestroyImmediate(nodeModel);
			nodeModel = null;
        }

		if (connGroup == null)
		{
			GameObject objgo = new GameObject("outputs");
			connGroup = objgo.transform;
			CommonUtils.SetIdentity(connGroup, transform);
		}
		// All old connection objects are removed before they are rebuilt from outputs below.
		while (connGroup.childCount > 0)
			DestroyImmediate(connGroup.GetChild(0).gameObject);
		connModels = null;

		// protoId selects an enemy proto, its ModelIndex selects a model proto, and that proto's
		// PrefabPath is loaded from Resources. If any step yields null, nodeModel stays null.
		EnemyProto enemyProto = LDB.enemies.Select(protoId);
		ModelProto modelProto = enemyProto == null ? null : LDB.models.Select(enemyProto.ModelIndex);
		if (modelProto != null)
		{
			GameObject prefabGo = Resources.Load(modelProto.PrefabPath) as GameObject;
            if (prefabGo != null)
            {
				nodeModel = GameObject.Instantiate<GameObject>(prefabGo, transform);
				CommonUtils.SetIdentity(nodeModel.transform);
				nodeModel.SetActive(true);
				foreach (var meshRenderer in nodeModel.GetComponentsInChildren<MeshRenderer>(true))
				{
					// Every renderer, including those under inactive children, gets this node's
					// material as its only material.
					meshRenderer.sharedMaterials = new Material[] { material };
					if (meshRenderer.gameObject.name == "space-node-core-sphere-3")
                    {
						meshRenderer.enabled = false;
                    }
				}
			}
		}
		else if (protoId != 0)
		{
			// Reached only when protoId is nonzero; protoId 0 is accepted as a node with no model.
			Debug.LogError($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的buildingProtoId填写错误");
		}

		HexVectorF hexNode = new HexVectorF(hexCoord.x, hexCoord.y, hexCoord.z);
		// An invalid coordinate is only logged; the node is still placed from it.
		if (!hexNode.valid)
			Debug.LogError($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的六边形坐标不合法 {hexNode}");
		// For example, w = 200 puts the node 200 local units above its grid position, whatever
		// hexGridSize is.
		transform.localPosition = hexNode.cartesian * nodesplit.hexGridSize + new Vector3(0f, hexCoord.w, 0f);
		// Nodes with negative w are rolled 180 degrees about z, except when protoId is 8108.
		transform.localEulerAngles = new Vector3(0f, yaw, hexCoord.w < 0f && protoId != 8108 ? 180 : 0);
		// Cleared before the output loop, so an output that links back here returns early from
		// Refresh instead of recursing without end.
		dirty = false;

		connModels = new GameObject[outputs.Count];

		if(outputs.Count != outputsSize.Count)
        {
			Debug.LogError($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的输出数组长度不匹配");
		}

		for (int i = 0; i < outputs.Count; i++)
		{
			if (outputs[i] == null)
			{
				Debug.LogError($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的输出有空值");
				continue;
			}
			// Self links and two-node loops are only logged; the connection is still built for
			// them.
			if(outputs[i] == this)
            {
				Debug.LogError($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的输出有自引用");
			}
			else
			{
				for(int k = 0; k < outputs[i].outputs.Count; k++)
	            {
					if (outputs[i].outputs[k] == this)
					{
						Debug.LogError($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的输出目标反过来输出自己");
						break;
					}
				}
			}
			// Sizes below 1 are written back as 1, so the stored list is changed, not just the
			// drawn width.
			if (outputsSize[i] < 1)
            {
				Debug.LogWarning($"[{gameObject.name}] (sblIdx = {transform.GetSiblingIndex()}) 的outputsSize小于1，已更正");
				outputsSize[i] = 1f;
			}

			// Refreshing the output first makes its localPosition current before the link is
			// measured. An output that is not dirty returns at once and keeps its existing
			// position.
			outputs[i].Refresh();

			Vector3 outputNormal = transform.localPosition;
			Vector3 inputPos = outputs[i].transform.localPosition;
			Vector3 dir = (inputPos - outputNormal).normalized;
			float len = (inputPos - outputNormal).magnitude;
			// For example, an output straight above gives dir (0,1,0) and an elevator, while a
			// neighbour on the same layer gives dir.y 0 and a bridge.
			bool isUp = Mathf.Abs(dir.y) > 0.5f;
			GameObject go = GameObject.Instantiate(isUp ? nodesplit.elevatorPrefab : nodesplit.bridgePrefab, connGroup);
			connModels[i] = go;
			CommonUtils.SetTransformIdentity(connModels[i]);
			if(isUp)
			{
				// Vector3.up would be parallel to a vertical dir, so forward is used as the up
				// hint. The z axis points at the output and is scaled to len, and x and y are
				// scaled to the output size.
				connModels[i].transform.rotation = Quaternion.LookRotation(dir, Vector3.forward);
				connModels[i].transform.localScale = new Vector3(outputsSize[i], outputsSize[i], len);
			}
			else
			{
				connModels[i].transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
				// Bridges scale their width by outputsSize, keep a height of 1, and stretch z to
				// the distance between the nodes.
				connModels[i].transform.localScale = new Vector3(outputsSize[i], 1, len);
			}
			connModels[i].SetActive(true);
		}
    }
}
