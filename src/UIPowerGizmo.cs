/*
 * Draws power-network helpers on the local planet: coverage areas of power nodes, lines between
 * connected power points, and small markers on consumer plugs. Each _OnUpdate resets three
 * counters and then draws for the raycast target, the inspected entity, and each build preview in
 * Ok condition outside blueprint mode. DrawLine, DrawArea and DrawCover each fill their own pool
 * by index and instantiate only when it runs out. Cleanup hides unused entries in all three pools.
 * Object ids passed to GetObjectPowerPoint are signed: positive ids index entityPool, negative ids
 * index prebuildPool by their absolute value, and zero returns the origin.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerGizmo : ManualBehaviour
{
    [SerializeField]
    public LineRenderer lineGizmoPrefab;

    [SerializeField]
    public MeshRenderer areaGizmoPrefab;

    [SerializeField]
    public MeshRenderer coverGizmoPrefab;

    /// <summary>
    /// The three pools only grow. Each has its own counter, and Cleanup hides entries at or past
    /// that counter.
    /// </summary>
    [System.NonSerialized]
    public List<MeshRenderer> areas;

    [System.NonSerialized]
    public List<LineRenderer> lines;

    [System.NonSerialized]
    public List<MeshRenderer> covers;

    private Player player;

    private PlayerController controller;

    private PlayerAction_Inspect actionInspect;

    private PlayerAction_Build actionBuild;

    /// <summary>
    /// Number of lines drawn so far this frame, which is also the next slot DrawLine writes to.
    /// </summary>
    private int lineCount;

    private int areaCount;

    private int coverCount;

    protected override void _OnCreate()
    {
        this.areas = new List<MeshRenderer>();
        this.lines = new List<LineRenderer>();
        this.covers = new List<MeshRenderer>();
    }

    protected override void _OnDestroy()
    {
        this.areas.Clear();
        this.lines.Clear();
        this.covers.Clear();
        this.areas = null;
        this.lines = null;
        this.covers = null;
    }

    protected override bool _OnInit()
    {
        this.player = GameMain.mainPlayer;
        this.controller = this.player.controller;
        this.actionInspect = this.controller.actionInspect;
        this.actionBuild = this.controller.actionBuild;
        return true;
    }

    protected override void _OnFree()
    {
        this.player = null;
        this.controller = null;
        this.actionInspect = null;
        this.actionBuild = null;
        this.lineCount = 0;
        this.areaCount = 0;
        this.coverCount = 0;
        this.Cleanup();
    }

    protected override void _OnUpdate()
    {
        this.lineCount = 0;
        this.areaCount = 0;
        this.coverCount = 0;
        // In pick mode, or without a factory, every counter stays zero and Cleanup hides all
        // gizmos.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null && !this.player.controller.inPickMode)
        {
            PlanetFactory factory = GameMain.localPlanet.factory;
            PowerSystem powerSystem = factory.powerSystem;
            CommandState cmd = this.controller.cmd;
            if (cmd.raycast != null)
            {
                PrefabDesc prefabDesc = null;
                Vector3 zero = Vector3.zero;
                RaycastLogic raycast = cmd.raycast;
                if (raycast.castEntity.modelIndex > 0)
                {
                    ModelProto modelProto = LDB.models.Select((int)raycast.castEntity.modelIndex);
                    prefabDesc = ((modelProto != null) ? modelProto.prefabDesc : null);
                    zero = raycast.castEntity.pos;
                }
                else if (raycast.castPrebuild.modelIndex > 0)
                {
                    ModelProto modelProto2 = LDB.models.Select((int)raycast.castPrebuild.modelIndex);
                    prefabDesc = ((modelProto2 != null) ? modelProto2.prefabDesc : null);
                    zero = raycast.castPrebuild.pos;
                }
                // The area is drawn for either hit kind. Connections need castEntity's
                // powerNodeId, so they are drawn only when castEntity.id is positive; a prebuild
                // hit gets only its area.
                if (prefabDesc != null && prefabDesc.isPowerNode)
                {
                    this.DrawArea(zero, (float)prefabDesc.powerCoverRadius);
                    if (raycast.castEntity.id > 0)
                    {
                        this.DrawPowerEntityConn(raycast.castEntity.powerNodeId, powerSystem);
                    }
                }
            }
            if (this.actionInspect.inspectType == 0 && this.actionInspect.inspectId > 0)
            {
                PrefabDesc prefabDesc2 = null;
                Vector3 zero2 = Vector3.zero;
                EntityData entityData = factory.entityPool[this.actionInspect.inspectId];
                ModelProto modelProto3 = LDB.models.Select((int)entityData.modelIndex);
                prefabDesc2 = ((modelProto3 != null) ? modelProto3.prefabDesc : null);
                zero2 = entityData.pos;
                if (prefabDesc2 != null && prefabDesc2.isPowerNode)
                {
                    this.DrawArea(zero2, (float)prefabDesc2.powerCoverRadius);
                    this.DrawPowerEntityConn(entityData.powerNodeId, powerSystem);
                }
            }
            BuildTool activeTool = this.actionBuild.activeTool;
            if (activeTool != null && this.actionBuild.blueprintMode == EBlueprintMode.None)
            {
                for (int i = 0; i < activeTool.buildPreviews.Count; i++)
                {
                    BuildPreview buildPreview = activeTool.buildPreviews[i];
                    if (buildPreview.condition == EBuildCondition.Ok)
                    {
                        Vector3 lpos = buildPreview.lpos;
                        Quaternion lrot = buildPreview.lrot;
                        if (buildPreview.desc != null && buildPreview.desc.isPowerNode)
                        {
                            this.DrawArea(lpos, (float)buildPreview.desc.powerCoverRadius);
                            // Squared cover radius, compared with squared distances so no square
                            // root is needed. Radius 10 gives 100, and a plug offset by (6, 6, 3)
                            // has 81 < 100, so it gets a marker.
                            float num = (float)(buildPreview.desc.powerCoverRadius * buildPreview.desc.powerCoverRadius);
                            PowerConsumerComponent[] consumerPool = factory.powerSystem.consumerPool;
                            int consumerCursor = factory.powerSystem.consumerCursor;
                            // The scan starts at index 1 and runs up to consumerCursor. The id ==
                            // j test skips slots whose stored id does not match their index.
                            for (int j = 1; j < consumerCursor; j++)
                            {
                                if (consumerPool[j].id == j)
                                {
                                    float num2 = lpos.x - consumerPool[j].plugPos.x;
                                    float num3 = lpos.y - consumerPool[j].plugPos.y;
                                    float num4 = lpos.z - consumerPool[j].plugPos.z;
                                    if (num2 * num2 + num3 * num3 + num4 * num4 < num)
                                    {
                                        this.DrawCover(consumerPool[j].plugPos, 0.2f);
                                    }
                                }
                            }
                        }
                        // Draws a line from the preview's power point to each nonzero id in its
                        // nearestPowerObjId. The preview's point is its local offset rotated by
                        // lrot and added to lpos.
                        if (buildPreview.nearestPowerObjId != null)
                        {
                            int[] nearestPowerObjId = buildPreview.nearestPowerObjId;
                            for (int l = 0; l < nearestPowerObjId.Length; l++)
                            {
                                int objId = nearestPowerObjId[l];
                                if (objId != 0)
                                {
                                    this.DrawLine(lpos + lrot * buildPreview.desc.powerPoint, this.GetObjectPowerPoint(factory, objId));
                                }
                            }
                        }
                    }
                }
            }
        }
        this.Cleanup();
    }

    /// <summary>
    /// Draws the links and consumer markers of one existing power node. A slot whose id is 0 or
    /// differs from powerNodeId is ignored. The node is found by a linear search of its network's
    /// node list; then a line goes to each linked node's power point, and a 0.2 marker goes on each
    /// consumer's plug.
    /// </summary>
    public void DrawPowerEntityConn(int powerNodeId, PowerSystem psys)
    {
        PowerNodeComponent powerNodeComponent = psys.nodePool[powerNodeId];
        if (powerNodeComponent.id == 0 || powerNodeComponent.id != powerNodeId)
        {
            return;
        }
        PowerNetwork powerNetwork = psys.netPool[powerNodeComponent.networkId];
        if (powerNetwork != null)
        {
            List<PowerNetworkStructures.Node> nodes = powerNetwork.nodes;
            int count = nodes.Count;
            PowerNetworkStructures.Node node = null;
            for (int i = 0; i < count; i++)
            {
                if (nodes[i].id == powerNodeId)
                {
                    node = nodes[i];
                    break;
                }
            }
            // The assert flags a node missing from its own network; the null check below still
            // skips drawing in that case.
            Assert.NotNull(node);
            if (node != null)
            {
                Vector3 objectPowerPoint = this.GetObjectPowerPoint(psys.factory, powerNodeComponent.entityId);
                for (int j = 0; j < node.lines.Count; j++)
                {
                    Vector3 objectPowerPoint2 = this.GetObjectPowerPoint(psys.factory, psys.nodePool[node.lines[j].id].entityId);
                    this.DrawLine(objectPowerPoint, objectPowerPoint2);
                }
                for (int k = 0; k < node.consumers.Count; k++)
                {
                    Vector3 plugPos = psys.consumerPool[node.consumers[k]].plugPos;
                    this.DrawCover(plugPos, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Returns the origin for id 0 or for a model LDB does not find. Otherwise it returns pos + rot
    /// * powerPoint for that object; an id of -5 reads prebuildPool[5].
    /// </summary>
    private Vector3 GetObjectPowerPoint(PlanetFactory factory, int objId)
    {
        if (objId == 0)
        {
            return Vector3.zero;
        }
        Vector3 vector;
        Quaternion quaternion;
        Vector3 vector2;
        if (objId > 0)
        {
            vector = factory.entityPool[objId].pos;
            quaternion = factory.entityPool[objId].rot;
            ModelProto modelProto = LDB.models.Select((int)factory.entityPool[objId].modelIndex);
            if (modelProto == null)
            {
                return Vector3.zero;
            }
            vector2 = modelProto.prefabDesc.powerPoint;
        }
        else
        {
            vector = factory.prebuildPool[-objId].pos;
            quaternion = factory.prebuildPool[-objId].rot;
            ModelProto modelProto2 = LDB.models.Select((int)factory.prebuildPool[-objId].modelIndex);
            if (modelProto2 == null)
            {
                return Vector3.zero;
            }
            vector2 = modelProto2.prefabDesc.powerPoint;
        }
        return vector + quaternion * vector2;
    }

    public void DrawLine(Vector3 a, Vector3 b)
    {
        if (this.lineCount >= this.lines.Count)
        {
            // New lines are parented like the prefab, so their positions share the prefab's space.
            LineRenderer lineRenderer = UnityEngine.Object.Instantiate<LineRenderer>(this.lineGizmoPrefab, this.lineGizmoPrefab.transform.parent);
            this.lines.Add(lineRenderer);
        }
        this.lines[this.lineCount].SetPosition(0, a);
        this.lines[this.lineCount].SetPosition(1, b);
        if (!this.lines[this.lineCount].gameObject.activeSelf)
        {
            this.lines[this.lineCount].gameObject.SetActive(true);
        }
        this.lineCount++;
    }

    public void DrawArea(Vector3 center, float radius)
    {
        if (this.areaCount >= this.areas.Count)
        {
            MeshRenderer meshRenderer = UnityEngine.Object.Instantiate<MeshRenderer>(this.areaGizmoPrefab, this.areaGizmoPrefab.transform.parent);
            this.areas.Add(meshRenderer);
        }
        // Same diameter rule as the defense gizmo, radius 10 giving 9.7 * 2.008 ≈ 19.48. Here the
        // disc sits at center with no inward offset.
        float num = Mathf.Max(0f, radius - 0.3f) * 2.008f;
        this.areas[this.areaCount].transform.localPosition = center;
        this.areas[this.areaCount].transform.localRotation = Quaternion.LookRotation(center.normalized);
        this.areas[this.areaCount].transform.localScale = new Vector3(num, num, num);
        if (!this.areas[this.areaCount].gameObject.activeSelf)
        {
            this.areas[this.areaCount].gameObject.SetActive(true);
        }
        this.areaCount++;
    }

    public void DrawCover(Vector3 center, float radius)
    {
        if (this.coverCount >= this.covers.Count)
        {
            MeshRenderer meshRenderer = UnityEngine.Object.Instantiate<MeshRenderer>(this.coverGizmoPrefab, this.coverGizmoPrefab.transform.parent);
            this.covers.Add(meshRenderer);
        }
        // Cover markers skip the 0.3 trim, so radius 0.2 gives a scale of 0.4016.
        float num = radius * 2.008f;
        this.covers[this.coverCount].transform.localPosition = center;
        this.covers[this.coverCount].transform.localRotation = Quaternion.LookRotation(center.normalized);
        this.covers[this.coverCount].transform.localScale = new Vector3(num, num, num);
        if (!this.covers[this.coverCount].gameObject.activeSelf)
        {
            this.covers[this.coverCount].gameObject.SetActive(true);
        }
        this.coverCount++;
    }

    /// <summary>
    /// Each pool is trimmed by its own counter, so a frame with lines but no areas hides every
    /// area.
    /// </summary>
    private void Cleanup()
    {
        for (int i = this.lineCount; i < this.lines.Count; i++)
        {
            this.lines[i].gameObject.SetActive(false);
        }
        for (int j = this.areaCount; j < this.areas.Count; j++)
        {
            this.areas[j].gameObject.SetActive(false);
        }
        for (int k = this.coverCount; k < this.covers.Count; k++)
        {
            this.covers[k].gameObject.SetActive(false);
        }
    }
}
