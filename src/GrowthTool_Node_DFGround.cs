/*
 * Builds and edits a graph of nodes on a hex grid from Unity editor context menus. Each node holds
 * a hex coordinate with a height in w, a yaw, an enemy prototype id and a list of output nodes,
 * with one bridge width per output. Each create command gets a new node from the parent
 * GrowthTool_DFGround, offsets its coordinate, links it as an output, marks both nodes dirty and
 * calls Refresh. Refresh rebuilds the node's model and bridge objects, places the node from its
 * coordinate and the parent's grid size, and refreshes each output in turn. The dirty flag decides
 * whether a node is rebuilt, and it is cleared before outputs are visited.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;

public class GrowthTool_Node_DFGround : MonoBehaviour
{
    public int protoId;
    /// <summary>
    /// x, y and z are read as a hex coordinate through HexVectorF; w is added unscaled to the local
    /// y position in Refresh, and the vertical create commands change only w.
    /// </summary>
    public Vector4 hexCoord;
    public float yaw;
    public float rank;
    public int rankGroup;
    public List<GrowthTool_Node_DFGround> rankShuffles = new List<GrowthTool_Node_DFGround>();
    public string displayName = "";
    /// <summary>
    /// Nodes this node links to; Refresh builds one bridge object per entry and refreshes each
    /// target first.
    /// </summary>
    public List<GrowthTool_Node_DFGround> outputs = new List<GrowthTool_Node_DFGround>();
    /// <summary>
    /// Parallel to outputs and used as each bridge's x scale; Refresh pads it with 1.0 when it is
    /// shorter than outputs and raises values below 1 to 1.
    /// </summary>
    public List<float> outputsSize = new List<float>();
    /// <summary>
    /// Rebuilt by Refresh whenever its length differs from outputs.Count, which sets every entry
    /// back to 1 and drops earlier values.
    /// </summary>
    public int[] outputsMatterSpeed;
    public int matterSpeed = 3;
    public Material material;
    /// <summary>
    /// Refresh returns at once unless this is set; the create commands set it and Refresh clears it
    /// once the node is positioned.
    /// </summary>
    public bool dirty = false;


    [Header("即时生成")]
    public GameObject nodeModel;
    /// <summary>
    /// Container for the bridge objects; Refresh creates it when it is missing, including after
    /// ClearDisplay destroyed it, since Unity compares destroyed objects equal to null.
    /// </summary>
    public Transform connGroup;
    /// <summary>
    /// One slot per output; slots for null outputs stay null.
    /// </summary>
    public GameObject[] connModels;

    private void Update()
    {
    }

    [ContextMenu("Clear Display")]
    void ClearDisplay()
    {
        // DestroyImmediate removes the child at once so childCount drops each pass; a deferred
        // destroy would leave the count unchanged and the loop would not end. This also removes
        // nodeModel and connGroup.
        while (this.transform.childCount > 0)
        {
            DestroyImmediate(this.transform.GetChild(0).gameObject);
        }
    }

    [ContextMenu("Add Next at [Left]")]
    void CreateNode0()
    {
        // The parent tool supplies the new node; the offset is applied in hex space and w is
        // copied, so the new node sits at the same height.
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        hex += HexVectorF.left;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        // Each new output copies the width of the last existing output, so a chain keeps its
        // bridge width; the first output gets 1.
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        // Both nodes are marked dirty so the Refresh below rebuilds this node and, through its
        // output loop, places the new node.
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Left Up]")]
    void CreateNode1()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        // Same steps as the left command, with the left-up unit offset.
        hex += HexVectorF.leftup;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Left Dn]")]
    void CreateNode2()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        // Same steps as the left command, with the left-down unit offset.
        hex += HexVectorF.leftdn;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Right]")]
    void CreateNode3()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        // Same steps as the left command, with the right unit offset.
        hex += HexVectorF.right;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Right Up]")]
    void CreateNode4()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        // Same steps as the left command, with the right-up unit offset.
        hex += HexVectorF.rightup;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Right Dn]")]
    void CreateNode5()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        // Same steps as the left command, with the right-down unit offset.
        hex += HexVectorF.rightdn;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Left x2]")]
    void CreateNode02()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        // Scaling the unit direction by 2 places the node two cells away along the same axis; the
        // other x2 commands below do the same for their directions.
        hex += HexVectorF.left * 2;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Left Up x2]")]
    void CreateNode12()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        hex += HexVectorF.leftup * 2;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Left Dn x2]")]
    void CreateNode22()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        hex += HexVectorF.leftdn * 2;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Right x2]")]
    void CreateNode32()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        hex += HexVectorF.right * 2;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Right Up x2]")]
    void CreateNode42()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        hex += HexVectorF.rightup * 2;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Right Dn x2]")]
    void CreateNode52()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        HexVectorF hex = (HexVectorF)(Vector3)hexCoord;
        hex += HexVectorF.rightdn * 2;
        node0.hexCoord = new Vector4(hex.x, hex.y, hex.z, hexCoord.w);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Vert Up]")]
    void CreateNode6()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        // The hex coordinate is kept and only w rises, so the new node sits straight above this
        // one and its bridge is vertical.
        node0.hexCoord = new Vector4(hexCoord.x, hexCoord.y, hexCoord.z, hexCoord.w + 200);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Add Next at [Vert Down]")]
    void CreateNode7()
    {
        GrowthTool_Node_DFGround node0 = GetComponentInParent<GrowthTool_DFGround>().CreateNode();
        // Mirror of the vertical-up command: only w drops, by the same amount.
        node0.hexCoord = new Vector4(hexCoord.x, hexCoord.y, hexCoord.z, hexCoord.w - 200);
        outputs.Add(node0);
        if (outputsSize.Count > 0)
            outputsSize.Add(outputsSize[outputsSize.Count - 1]);
        else
            outputsSize.Add(1.0f);
        node0.dirty = true;
        this.dirty = true;
        Refresh();
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        // A clean node is skipped. This is what ends the recursion when outputs form a loop,
        // because dirty is cleared before the output loop runs.
        if (!dirty)
            return;

        if (this.outputsMatterSpeed == null || this.outputsMatterSpeed.Length != this.outputs.Count)
        {
            this.outputsMatterSpeed = new int[this.outputs.Count];
            for (int i = 0; i < this.outputsMatterSpeed.Length; i++)
            {
                this.outputsMatterSpeed[i] = 1;
            }
        }

        // Supplies hexGridSize and bridgePrefab below; GetComponentInParent searches this object
        // and then its ancestors.
        var parent = GetComponentInParent<GrowthTool_DFGround>();
        if (nodeModel != null)
        {
            DestroyImmediate(nodeModel);
            nodeModel = null;
        }
        if (connGroup == null)
        {
            var obj = new GameObject("outputs");
            connGroup = obj.transform;
            CommonUtils.SetIdentity(connGroup, base.transform);
        }
        // Bridges are always rebuilt from scratch rather than updated.
        while (connGroup.childCount > 0)
        {
            DestroyImmediate(connGroup.GetChild(0).gameObject);
        }
        connModels = null;

        // The model comes from the enemy prototype's model index. If either lookup gives null
        // there is no model, and an error is logged only for a non-zero protoId, so 0 leaves the
        // node without a model and without an error.
        EnemyProto einfo = LDB.enemies.Select(protoId);
        ModelProto minfo = einfo == null ? null : LDB.models.Select(einfo.ModelIndex);
        if (minfo != null)
        {
            GameObject nodePrefab = Resources.Load(minfo.PrefabPath) as GameObject;
            if (nodePrefab != null)
            {
                nodeModel = (GameObject)Instantiate(nodePrefab, this.transform);
                CommonUtils.SetIdentity(nodeModel.transform);
                nodeModel.SetActive(true);
                // Passing true also collects renderers on inactive children; each gets a
                // one-element material array, so every renderer shows only this.material.
                MeshRenderer[] mrs = nodeModel.GetComponentsInChildren<MeshRenderer>(true);
                foreach(var mr in mrs)
                {
                    mr.sharedMaterials = new Material[] { this.material };
                }
            }
        }
        else if (protoId != 0)
        {
            Debug.LogError(string.Format("[{0}] (sblIdx = {1}) 的buildingProtoId填写错误", this.gameObject.name, this.transform.GetSiblingIndex()));
        }

        HexVectorF hex = new HexVectorF(hexCoord.x, hexCoord.y, hexCoord.z);
        // An invalid coordinate is logged, but the node is still placed.
        if (!hex.valid)
        {
            Debug.LogError(string.Format("[{0}] (sblIdx = {1}) 的六边形坐标不合法 {2}", this.gameObject.name, this.transform.GetSiblingIndex(), hex));
        }
        // Cartesian position times grid size, with w added to y after scaling: with hexGridSize 2
        // and w 200, y becomes 2 times cartesian.y plus 200.
        this.transform.localPosition = hex.cartesian * (float)parent.hexGridSize + new Vector3(0, hexCoord.w, 0);
        this.transform.localEulerAngles = new Vector3(0, this.yaw, 0);
        // Cleared before the outputs are refreshed, so a path that leads back to this node stops
        // at the check above.
        this.dirty = false;

        this.connModels = new GameObject[this.outputs.Count];
        // A length mismatch is logged and then repaired by padding widths with 1.0, so the loop
        // below can index outputsSize safely.
        if (this.outputs.Count != this.outputsSize.Count)
        {
            Debug.LogError(string.Format("[{0}] (sblIdx = {1}) 的输出数组长度不匹配", this.gameObject.name, this.transform.GetSiblingIndex()));
            while (this.outputsSize.Count < this.outputs.Count)
                this.outputsSize.Add(1.0f);
        }
        EnemyProto matterEnergy = LDB.enemies.Select(8127);
        var maskModelProto = LDB.models.Select(matterEnergy.ModelIndex);
        for (int i = 0; i < this.outputs.Count; i++)
        {
            if (this.outputs[i] == null)
            {
                Debug.LogError(string.Format("[{0}] (sblIdx = {1}) 的输出有空值", this.gameObject.name, this.transform.GetSiblingIndex()));
                continue;
            }
            // A self-reference is logged but not skipped; its Refresh below returns at once
            // because dirty is already cleared.
            if (this.outputs[i] == this)
            {
                Debug.LogError(string.Format("[{0}] (sblIdx = {1}) 的输出有自引用", this.gameObject.name, this.transform.GetSiblingIndex()));
            }
            else
            {
                // Only a direct two-node loop is detected here; longer loops are not reported.
                for (int j = 0; j < this.outputs[i].outputs.Count; j++)
                {
                    if (this.outputs[i].outputs[j] == this)
                    {
                        Debug.LogError(string.Format("[{0}] (sblIdx = {1}) 的输出目标反过来输出自己", this.gameObject.name, this.transform.GetSiblingIndex()));
                        break;
                    }
                }
            }
            // Widths below 1 are raised to 1 and written back to the list.
            if (this.outputsSize[i] < 1)
            {
                Debug.LogWarning(string.Format("[{0}] (sblIdx = {1}) 的outputsSize小于1，已更正", this.gameObject.name, this.transform.GetSiblingIndex()));
                this.outputsSize[i] = 1;
            }
            // The target is refreshed first so the bridge reaches its updated position; a clean
            // target keeps its current position.
            this.outputs[i].Refresh();

            // Both positions are local. For lpos (0,0,0) and rpos (3,0,4), dis is 5 and fwd is
            // (0.6,0,0.8).
            Vector3 lpos = this.transform.localPosition;
            Vector3 rpos = this.outputs[i].transform.localPosition;
            Vector3 fwd = (rpos - lpos).normalized;
            float dis = (rpos - lpos).magnitude;
            this.connModels[i] = (GameObject)Instantiate(parent.bridgePrefab, this.connGroup);
            CommonUtils.SetTransformIdentity(this.connModels[i]);
            this.connModels[i].transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
            // The z scale is the distance between the nodes and the x scale is the output's width,
            // so the bridge stretches along its local z by dis.
            this.connModels[i].transform.localScale = new Vector3(this.outputsSize[i], 1, dis);
            this.connModels[i].SetActive(true);
        }
    }
}
