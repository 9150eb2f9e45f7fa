/*
 * Brush for placing shells in the sphere editor. Each update snaps the mouse ray to the first
 * drawing grid, gathers nearby nodes and frames, and keeps in node_list the nodes reachable from
 * the cursor without crossing a frame. From the nearest of these it asks for a cycle, then checks
 * its size, that the cursor lies inside it and no other nearby node does, and whether a live shell
 * already uses all its nodes. The outcome colours a line preview and pooled hover gizmos, and a
 * left click builds a shell or re-types the matched one. Scratch lists made in _OnInit persist
 * between updates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonBrush_Shell : UIDysonBrush
{
    /// <summary>
    /// Outcome of one update's checks. Ok allows building and Exist allows re-typing the matched
    /// shell; the others only colour the preview as an error.
    /// </summary>
    private enum BuildCondition
    {
        Ok,
        NoCycle,
        CycleTooLarge,
        OthersInCycle,
        Exist
    }

    private GameObject preview;
    private MeshFilter previewMeshFilter;
    private MeshRenderer previewRenderer;
    private Mesh previewMesh;
    public Material previewOkMat;
    public Material previewErrMat;
    public Material preview2OkMat;
    public Material preview2ErrMat;
    public Material preview2OverMat;

    public int shellProtoId;

    /// <summary>
    /// Line renderer that traces the candidate cycle, with 17 points per frame.
    /// </summary>
    private GameObject preview2;
    private LineRenderer previewRenderer2;

    public UIDysonNodeHoverGizmo nodeGizmoPrefab;
    /// <summary>
    /// Gizmos currently shown, keyed by node. Every value is also in nodeGizmoPool, which keeps
    /// inactive gizmos around for reuse.
    /// </summary>
    Dictionary<DysonNode, UIDysonNodeHoverGizmo> nodeGizmos;
    List<UIDysonNodeHoverGizmo> nodeGizmoPool;

    const float kMaxFrameLen = 0.51800f;

    public Color okColor;
    public Color errColor;
    public Color preColor;
    public Color overColor;

    /// <summary>
    /// Frames of every node near the cursor, rebuilt on each on-grid update, with each frame listed
    /// once.
    /// </summary>
    List<DysonFrame> _tmp_wall_list;
    /// <summary>
    /// Nodes closer still to the cursor, rebuilt each update. They are the candidates for node_list
    /// and the set that must lie outside the cycle.
    /// </summary>
    List<DysonNode> _tmp_node_test_list;
    /// <summary>
    /// Nodes reachable from the cursor without crossing a frame. Unlike the _tmp lists it carries
    /// over between updates, and it is cleared only when the cursor crosses a frame, leaves the
    /// grid, or the brush closes.
    /// </summary>
    List<DysonNode> node_list;
    /// <summary>
    /// Cycle filled by FindCycle, in walking order; the polygon build and the line preview both
    /// depend on that order.
    /// </summary>
    List<DysonNode> cycle_list;
    List<int> cycle_ids;

    /// <summary>
    /// Polygon built from the cycle's frame segments. cycle_polyn holds one edge-plane normal per
    /// edge, and cycle_polynu holds that normal's dot with the ray direction, for the crossing
    /// test.
    /// </summary>
    List<Vector3> cycle_polygons;
    List<VectorLF3> cycle_polyn;
    List<double> cycle_polynu;

    /// <summary>
    /// Snapped cursor point from the previous update. Vector3.zero marks it unset, and anything
    /// under 0.01 squared length counts as unset.
    /// </summary>
    Vector3 last_snapped_pos;

    List<DysonNode> del_list;


    protected override bool _OnInit()
    {
        // The line renderer uses half of this, 0.0125, at both ends.
        float lineWidth = 0.025f;

        preview = new GameObject("preview");
        preview.transform.parent = transform;
        preview.layer = 21;
        previewMeshFilter = preview.AddComponent<MeshFilter>();
        previewRenderer = preview.AddComponent<MeshRenderer>();
        preview.transform.localScale = new Vector3(1f, 1f, 1f);
        previewMeshFilter.mesh = null;

        //preview2 is LineRenderer
        preview2 = new GameObject("preview2");
        preview2.transform.parent = transform;
        preview2.layer = 21;
        previewRenderer2 = preview2.AddComponent<LineRenderer>();
        previewRenderer2.positionCount = 0;
        previewRenderer2.startWidth = lineWidth * 0.5f;
        previewRenderer2.endWidth = lineWidth * 0.5f;
        // World-space positions, so every point passed to SetPosition must already be rotated by
        // the layer and scaled.
        previewRenderer2.useWorldSpace = true;

        _tmp_wall_list = new List<DysonFrame>();
        _tmp_node_test_list = new List<DysonNode>();
        node_list = new List<DysonNode>();
        cycle_list = new List<DysonNode>();
        cycle_ids = new List<int>();

        cycle_polygons = new List<Vector3>();
        cycle_polyn = new List<VectorLF3>();
        cycle_polynu = new List<double>();
        del_list = new List<DysonNode>();

        nodeGizmos = new Dictionary<DysonNode, UIDysonNodeHoverGizmo>();
        nodeGizmoPool = new List<UIDysonNodeHoverGizmo>();


        return true;
    }

    /// <summary>
    /// Destroys the preview objects and every pooled gizmo, then drops the scratch lists. _OnInit
    /// must run again before any other callback, because they all use these lists.
    /// </summary>
    protected override void _OnFree()
    {
        if (previewMesh != null)
        {
            Destroy(previewMesh);
            previewMesh = null;
        }
        if (preview != null)
        {
            Destroy(preview);
            preview = null;
            previewMeshFilter = null;
            previewRenderer = null;
        }
        if (preview2 != null)
        {
            Destroy(preview2);
            preview2 = null;
            previewRenderer2 = null;
        }

        foreach (var item in nodeGizmoPool)
        {
            Destroy(item.gameObject);
        }

        _tmp_wall_list.Clear();
        _tmp_wall_list = null;

        _tmp_node_test_list.Clear();
        _tmp_node_test_list = null;

        node_list.Clear();
        node_list = null;

        cycle_list.Clear();
        cycle_list = null;

        cycle_ids.Clear();
        cycle_ids = null;

        cycle_polygons.Clear();
        cycle_polygons = null;

        cycle_polyn.Clear();
        cycle_polyn = null;

        cycle_polynu.Clear();
        cycle_polynu = null;

        nodeGizmos.Clear();
        nodeGizmos = null;

        nodeGizmoPool.Clear();
        nodeGizmoPool = null;

        del_list.Clear();
        del_list = null;
    }



    /// <summary>
    /// Leaves no component selected while this brush is active.
    /// </summary>
    protected override void _OnOpen()
    {
        if (editor != null)
        {
            editor.selection.ClearComponentSelection();
        }
    }

    /// <summary>
    /// Hides everything and resets per-session state. Gizmos are switched off at once rather than
    /// faded, and nodeGizmos is emptied while the pool keeps its objects for the next open.
    /// </summary>
    protected override void _OnClose()
    {
        preview.SetActive(false);
        preview2.SetActive(false);

        _tmp_wall_list.Clear();
        _tmp_node_test_list.Clear();
        node_list.Clear();
        cycle_list .Clear();
        cycle_ids.Clear();

        cycle_polygons.Clear();
        cycle_polyn.Clear();
        cycle_polynu.Clear();
        del_list.Clear();

        // Zero marks the snapped point as unset, so the next on-grid update starts node_list
        // afresh.
        last_snapped_pos = Vector3.zero;

        foreach (var item in nodeGizmos)
        {
            item.Value.gameObject.SetActive(false);
        }

        foreach (var item in nodeGizmoPool)
        {
            item.gameObject.SetActive(false);
        }

        nodeGizmos.Clear();
    }

    /// <summary>
    /// Runs the whole snap, check, preview and click pipeline once per update. The two exits
    /// besides the main path both hide the previews and reset node_list, cycle_list and
    /// last_snapped_pos.
    /// </summary>
    protected override void _OnUpdate()
    {
        // A right click that is not over blocking UI hands control back to the select brush.
        if (!UIBlockZone.blocked && Input.GetMouseButtonDown(1))
        {
            editor.brushMode = UIDysonEditor.EBrushMode.Select;
            return;
        }

        UIDysonDrawingGrid[] drawingGrids = editor.drawingGrids;
        Camera screenCamera = editor.screenCamera;

        if (!UIBlockZone.blocked)
        {
            UICursor.SetCursor(ECursor.DysonNodeCreate);

            Ray mouseRay = screenCamera.ScreenPointToRay(Input.mousePosition);

            Vector3 preview_pos;
            Quaternion preview_rot;
            Vector3 snappedPos;
            // The mesh preview sits on the mouse ray at half the length of the camera's local
            // position.
            preview_pos = mouseRay.GetPoint(screenCamera.transform.localPosition.magnitude * 0.5f);
            preview_rot = Quaternion.identity;


            BuildCondition condition = BuildCondition.Ok;
            // Everything below needs a snapped grid point; without one, the off-grid reset further
            // down runs instead.
            if (drawingGrids[0].RaySnap(mouseRay, out snappedPos))
            {
                // judge on sqr distance to the snapped position
                float radiusA = 0.26832402f;
                // radiusA decides which nodes contribute their frames, and kMaxDiff which nodes
                // become candidates. Both compare a squared distance between the node's unit
                // direction and the snapped point.
                float kMaxDiff = 0.16099441f;

                _tmp_wall_list.Clear();
                _tmp_node_test_list.Clear();

                // find the hover wall first
                DysonNode node;
                // A pool slot is live only where the stored node's id equals its index. Slot 0 is
                // skipped, and nodeCursor bounds the scan.
                int len = layer.nodeCursor;
                for (int n = 1; n < len; n++) // start with 1
                {
                    node = layer.nodePool[n];
                    if (node != null && node.id == n)
                    {
                        float diff = (node.pos.normalized - snappedPos).sqrMagnitude;
                        if (diff < radiusA)
                        {
                            // get frames' walls
                            for (int i = 0; i < node.frames.Count; i++)
                            {
                                if (!_tmp_wall_list.Contains(node.frames[i]))
                                {
                                    _tmp_wall_list.Add(node.frames[i]);
                                }
                            }

                            if (diff < kMaxDiff)
                            {
                                _tmp_node_test_list.Add(node);
                            }
                        }
                    }
                }

                // judge in current wall
                DysonNode tmpNode1, tmpNode2;
                DysonFrame tmpLine;
                int j, cnt, x;
                Vector3 nodePos;
                Vector3 vec1;
                Vector3 vec2;
                Vector3 vec5, vec4;
                VectorLF3 vecLF1;

                // A candidate joins node_list when no segment of the gathered frames separates it
                // from the cursor. Nodes already in node_list are skipped, and so are nodes with
                // fewer than two frames.
                for (int k = 0; k < _tmp_node_test_list.Count; k++)
                {
                    tmpNode1 = _tmp_node_test_list[k];
                    if (!node_list.Contains(tmpNode1) && tmpNode1.frames.Count >= 2)
                    {
                        nodePos = tmpNode1.pos.normalized;
                        // vec1 is the normal of the plane through the origin, the node and the
                        // cursor.
                        vec1 = Vector3.Cross(nodePos, snappedPos);
                        Vector3 testPos = nodePos;
                        // The test starts slightly off the node toward the cursor, so the node's
                        // own frames, which end at the node, do not count as crossings.
                        testPos += (snappedPos - nodePos).normalized * 0.001f;
                        bool flag = false;
                        for (j = 0; j < _tmp_wall_list.Count; j++)
                        {
                            tmpLine = _tmp_wall_list[j];
                            List<Vector3> segs = tmpLine.GetSegments();
                            cnt = segs.Count;
                            for (x = 0; x < cnt - 1; x++)
                            {
                                vec2 = Vector3.Cross(segs[x], segs[x + 1]);
                                // The arc crosses when the start and the cursor lie on opposite
                                // sides of the segment's plane, and the segment's ends lie on
                                // opposite sides of vec1's plane. The small negative bound ignores
                                // mere touching.
                                if (Vector3.Dot(testPos, vec2) * Vector3.Dot(snappedPos, vec2) < -0.000000001f)
                                {
                                    if (Vector3.Dot(segs[x], vec1) * Vector3.Dot(segs[x + 1], vec1) < -0.000000001f)
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                            if (flag)
                            {
                                break;
                            }
                        }
                        if (!flag)
                        {
                            node_list.Add(tmpNode1);
                        }
                    }
                }

                // On the first snapped update since a reset, the point is adopted and the
                // candidates just added are dropped, so node_list starts empty.
                if (last_snapped_pos.sqrMagnitude < 0.01f)
                {
                    last_snapped_pos = snappedPos;
                    node_list.Clear();
                }
                // Once the cursor moves at least 0.001 (0.000001 squared), the same arc test runs
                // on the step from the last point. Here touching counts too (<= 0), and crossing
                // any frame empties node_list; the next update refills it from the new side.
                if ((last_snapped_pos - snappedPos).sqrMagnitude >= 0.000001f)
                {
                    vec5 = Vector3.Cross(last_snapped_pos, snappedPos);
                    bool flag2 = false;
                    for (j = 0; j < _tmp_wall_list.Count; j++)
                    {
                        tmpLine = _tmp_wall_list[j];
                        List<Vector3> segs = tmpLine.GetSegments();
                        cnt = segs.Count;
                        for (x = 0; x < cnt - 1; x++)
                        {
                            vec4 = Vector3.Cross(segs[x], segs[x + 1]);
                            if (Vector3.Dot(last_snapped_pos, vec4) * Vector3.Dot(snappedPos, vec4) <= 0f)
                            {
                                if (Vector3.Dot(segs[x], vec5) * Vector3.Dot(segs[x + 1], vec5) <= 0f)
                                {
                                    flag2 = true;
                                    break;
                                }
                            }
                        }
                        if (flag2)
                        {
                            break;
                        }
                    }
                    if (flag2)
                    {
                        node_list.Clear();
                    }
                    last_snapped_pos = snappedPos;
                }

                #region 节点动效
                // Keeps gizmos in step with node_list. New nodes get one, nodes that left fade
                // out, and all of them start in preColor until the cycle nodes are recoloured
                // below.
                foreach (var item in node_list)
                {
                    if (!nodeGizmos.ContainsKey(item))
                    {
                        AddNodeGizmo(item);
                    }
                }

                // Removal goes through del_list because nodeGizmos cannot change while it is being
                // enumerated.
                del_list.Clear();
                foreach (var item in nodeGizmos)
                {
                    if (!node_list.Contains(item.Key))
                    {
                        del_list.Add(item.Key);
                    }
                }

                foreach (var item in del_list)
                {
                    RemoveNodeGizmo(item);
                }

                del_list.Clear();
                foreach (var item in nodeGizmos)
                {
                    item.Value.SetColor(preColor);
                }
                #endregion
                
                // Try to find cycle start form the closest node
                float minSqrDist = 100f;
                // The cycle search starts from the node in node_list nearest the cursor that has
                // at least two frames. minSqrDist starts at 100 as an upper bound.
                DysonNode startNode = null;
                float dist;
                for (int i = 0; i < node_list.Count; i++)
                {
                    dist = (node_list[i].pos.normalized - snappedPos).sqrMagnitude;
                    if (node_list[i].frames.Count >= 2 && dist < minSqrDist)
                    {
                        minSqrDist = dist;
                        startNode = node_list[i];
                    }
                }
                cycle_list.Clear();
                cycle_ids.Clear();
                int cycleResult = 0;
                if (startNode != null)
                {
                    // FindCycle fills cycle_list while searching within node_list. Only a return
                    // value of 1 is treated as success below.
                    cycleResult = startNode.FindCycle(cycle_list, node_list);
                }

                // Step 1: Cycle found?
                condition = BuildCondition.NoCycle;
                if (cycleResult == 1)
                {
                    condition = BuildCondition.Ok;
                }
                // Fewer than three nodes cannot enclose an area, so the result counts as no cycle.
                if (condition == BuildCondition.Ok && cycle_list.Count < 3)
                {
                    condition = BuildCondition.NoCycle;
                }
                // Step 2: Cycle size check
                if (condition == BuildCondition.Ok)
                {
                    // The cycle is too large when any node's direction lies farther, in squared
                    // distance, than radiusA * 0.6 (about 0.161, the same as kMaxDiff) from the
                    // normalized sum of the node positions.
                    Vector3 vec = Vector3.zero;
                    for (int i = 0; i < cycle_list.Count; i++)
                    {
                        vec += cycle_list[i].pos;
                    }
                    vec.Normalize();
                    for (int i = 0; i < cycle_list.Count; i++)
                    {
                        Vector3 sqr_diff_vector = vec - cycle_list[i].pos.normalized;
                        if (sqr_diff_vector.sqrMagnitude > radiusA * 0.6f)
                        {
                            condition = BuildCondition.CycleTooLarge;
                            break;
                        }
                    }
                }
                // Step 3: Other nodes in the cycle check
                if (condition == BuildCondition.Ok)
                {
                    // Builds the polygon from each frame's segments in cycle order, reversing a
                    // frame that runs from the next node. Each frame's last point is dropped
                    // because it repeats the next frame's first.
                    cycle_polygons.Clear();
                    cycle_polyn.Clear();
                    cycle_polynu.Clear();
                    for (int i = 0; i < cycle_list.Count; i++)
                    {
                        tmpNode1 = cycle_list[i];
                        // (i + 1) % Count wraps the last node back to the first, which closes the
                        // cycle.
                        tmpNode2 = cycle_list[(i + 1) % cycle_list.Count];
                        tmpLine = DysonNode.FrameBetween(tmpNode1, tmpNode2);
                        List<Vector3> segs = tmpLine.GetSegments();
                        if (tmpNode1 == tmpLine.nodeA)
                        {
                            for (j = 0; j < segs.Count - 1; j++)
                            {
                                cycle_polygons.Add(segs[j]);
                            }
                        }
                        else
                        {
                            for (j = segs.Count - 1; j >= 1; j--)
                            {
                                cycle_polygons.Add(segs[j]);
                            }
                        }
                    }
                    // Every point is rescaled to the length of the first point, so the polygon and
                    // the tested points lie on one sphere of radius num.
                    float num = 1f;
                    for (int i = 0; i < cycle_polygons.Count; i++)
                    {
                        dist = cycle_polygons[0].magnitude;
                        num = dist;
                        cycle_polygons[i] = cycle_polygons[i].normalized * num;
                    }
                    // refUp is perpendicular to both the cursor and world up. When the normalized
                    // cross product is shorter than 0.1, a fixed z axis replaces it.
                    VectorLF3 refUp = VectorLF3.Cross(snappedPos, Vector3.up).normalized; ;
                    if (refUp.magnitude < 0.1)
                    {
                        refUp = new VectorLF3(0.0, 0.0, 1.0);
                    }
                    VectorLF3 right = VectorLF3.Cross(refUp, snappedPos).normalized;
                    // refDir is a fixed blend of refUp and right, both tangent at the cursor, and
                    // serves as the direction of every crossing ray.
                    VectorLF3 refDir = refUp * 0.915662593339561 + right * 0.40194777665596015;

                    cnt = cycle_polygons.Count;
                    // For each edge, stores the normal of the plane through the origin and both
                    // edge points, plus its dot with refDir; that dot is the denominator of the
                    // ray-plane step.
                    for (int i = 0; i < cnt; i++)
                    {
                        vec5 = cycle_polygons[i];
                        vec1 = cycle_polygons[(i + 1) % cnt];
                        vecLF1 = VectorLF3.Cross(vec5, vec1).normalized;
                        cycle_polyn.Add(vecLF1);
                        cycle_polynu.Add(vecLF1.x * refDir.x + vecLF1.y * refDir.y + vecLF1.z * refDir.z);
                    }
                    // Index -1 tests the cursor itself, and the rest test nearby nodes that are
                    // not part of the cycle. Each point casts a ray along refDir and counts the
                    // edges it crosses; an odd count means inside.
                    for (int n = -1; n < _tmp_node_test_list.Count; n++)
                    {
                        nodePos = n >= 0 ? _tmp_node_test_list[n].pos : snappedPos;
                        if (n < 0 || !cycle_list.Contains(_tmp_node_test_list[n]))
                        {
                            VectorLF3 veclf32 = ((nodePos.normalized) * num);
                            int crossings = 0;
                            for (int i = 0; i < cnt; i++)
                            {
                                // t solves dot(normal, p + t * refDir) = 0, the point where the
                                // ray meets the edge's plane. Hits behind the point, where t < 0,
                                // are ignored.
                                double t = -(cycle_polyn[i].x * veclf32.x + cycle_polyn[i].y * veclf32.y + cycle_polyn[i].z * veclf32.z) / cycle_polynu[i];
                                if (!(t < 0.0))
                                {
                                    // The hit is pulled back onto the radius-num sphere. It lies
                                    // on the edge when the vectors to both endpoints point
                                    // opposite ways (negative dot), or when it coincides with the
                                    // first endpoint.
                                    VectorLF3 veclf33 = new VectorLF3(veclf32.x + t * refDir.x, veclf32.y + t * refDir.y, veclf32.z + t * refDir.z).normalized;
                                    veclf33.x *= num;
                                    veclf33.y *= num;
                                    veclf33.z *= num;
                                    VectorLF3 veclf34 = (VectorLF3)cycle_polygons[i] - veclf33;
                                    VectorLF3 veclf35 = (VectorLF3)cycle_polygons[(i + 1) % cnt] - veclf33;
                                    double num4 = veclf34.x * veclf35.x + veclf34.y * veclf35.y + veclf34.z * veclf35.z;
                                    if (num4 < 0.0 || (num4 == 0.0 && veclf34.x == 0.0 && veclf34.y == 0.0 && veclf34.z == 0.0))
                                    {
                                        crossings++;
                                    }
                                }
                            }
                            // the cursor must be inside the cycle
                            if (n < 0)
                            {
                                // An even count puts the cursor outside the cycle, so the result
                                // is reported as no cycle.
                                if ((crossings & 1) != 1)
                                {
                                    condition = BuildCondition.NoCycle;
                                }
                            }
                            // other nodes must not be inside the cycle
                            else if ((crossings & 1) == 1)
                            {
                                condition = BuildCondition.OthersInCycle;
                            }
                        }
                    }
                }
                // The result is Exist when some live shell's nodes all appear in cycle_list. That
                // shell is kept so a click can re-type it instead of adding another.
                DysonShell overlap_shell = null;
                if (condition == BuildCondition.Ok)
                {
                    for (int n = 1; n < layer.shellCursor; n++)
                    {
                        DysonShell shell = layer.shellPool[n];
                        if (shell != null && shell.id == n)
                        {
                            bool flag3 = true;
                            List<DysonNode> nodes = shell.nodes;
                            for (j = 0; j < nodes.Count; j++)
                            {
                                if (!cycle_list.Contains(nodes[j]))
                                {
                                    flag3 = false;
                                    break;
                                }
                            }
                            if (flag3)
                            {
                                condition = BuildCondition.Exist;
                                overlap_shell = shell;
                                break;
                            }
                        }
                    }
                }

                #region show cycle preview
                // Each frame of the cycle is drawn as 17 points, n = 0..16 at f = n/16, and
                // reversed when the frame runs from the next node. A 4-node cycle therefore uses
                // 68 positions.
                if (cycle_list.Count > 0)
                {
                    // set / reset preview points
                    if (previewRenderer2.positionCount != cycle_list.Count * 17)
                    {
                        previewRenderer2.positionCount = cycle_list.Count * 17;
                    }

                    // Exist shows the over material, Ok the ok material, and any other outcome the
                    // error material.
                    previewRenderer2.sharedMaterial = condition == BuildCondition.Exist ? preview2OverMat : (condition == BuildCondition.Ok ? preview2OkMat : preview2ErrMat);
                    for (int k = 0; k < cycle_list.Count; k++)
                    {
                        tmpNode1 = cycle_list[k];
                        tmpNode2 = cycle_list[(k + 1) % cycle_list.Count];
                        tmpLine = DysonNode.FrameBetween(tmpNode1, tmpNode2);
                        for (int n = 0; n <= 16; n++)
                        {
                            float f2 = (float)n / 16;
                            if (tmpLine.nodeA == tmpNode1)
                            {
                                // Points are rotated by the layer and scaled by 0.00025, the same
                                // transform the hover gizmos apply to node positions.
                                previewRenderer2.SetPosition(k * 17 + n, layer.currentRotation * tmpLine.Interpolate(f2) * 0.00025f);
                            }
                            else
                            {
                                previewRenderer2.SetPosition(k * 17 + n, layer.currentRotation * tmpLine.Interpolate(1f - f2) * 0.00025f);
                            }
                        }

                        // 覆盖动效
                        if (nodeGizmos.ContainsKey(tmpNode1))
                        {
                            // Cycle nodes that have a gizmo switch from preColor to the colour of
                            // the outcome.
                            nodeGizmos[tmpNode1].SetColor(condition == BuildCondition.Exist ? overColor : (condition == BuildCondition.Ok ? okColor : errColor));
                        }
                    }
                    previewRenderer2.enabled = true;
                    preview2.SetActive(true);
                }
                else
                {
                    preview2.SetActive(false);
                    previewRenderer2.enabled = false;
                }
                // Only these two outcomes show a cursor error message; NoCycle and Exist show
                // none.
                if (condition == BuildCondition.OthersInCycle)
                {
                    toolbox.ShowBrushCursorError("壳中有节点");
                }
                else if (condition == BuildCondition.CycleTooLarge)
                {
                    toolbox.ShowBrushCursorError("壳面太大");
                }
                #endregion

                if (Input.GetMouseButtonDown(0))
                {
                    if (condition == BuildCondition.Ok)
                    {
                        // Node ids are passed to NewDysonShell in cycle order.
                        for (int k = 0; k < cycle_list.Count; k++)
                        {
                            cycle_ids.Add(cycle_list[k].id);
                        }
                        layer.NewDysonShell(shellProtoId, cycle_ids);

                        GameMain.gameScenario.NotifyOnPlanDysonShell();
                    }
                    else if (condition == BuildCondition.Exist && overlap_shell != null)
                    {
                        // Clicking on an existing shell's cycle changes its proto id and refreshes
                        // its material variables instead of creating a new shell.
                        overlap_shell.SetProtoId(shellProtoId);
                        overlap_shell.SetMaterialStaticVars();
                    }
                }
                preview.transform.position = preview_pos;
                preview.transform.rotation = preview_rot;
                // Reaching this point means the cursor is on the grid, so the mesh preview is
                // shown whatever the outcome.
                preview.SetActive(true);
                return; // ok
            }

            // With the mouse off the grid, previews are hidden and node tracking is reset. Gizmos
            // fade out but stay in nodeGizmos until the next on-grid update prunes them.
            preview.transform.position = Vector3.zero;
            preview.transform.rotation = Quaternion.identity;
            preview.SetActive(false);
            previewRenderer.sharedMaterial = previewErrMat;
            preview2.SetActive(false);

            node_list.Clear();
            cycle_list.Clear();
            last_snapped_pos = Vector3.zero;
            foreach (var item in nodeGizmos)
            {
                item.Value.FadeOut();
            }

            return; // err
        }


        // With the pointer over blocking UI, the same reset as off-grid runs, but the gizmos are
        // left as they are.
        preview.transform.position = Vector3.zero;
        preview.transform.rotation = Quaternion.identity;
        preview.SetActive(false);
        previewRenderer.sharedMaterial = previewErrMat;
        preview2.SetActive(false);

        node_list.Clear();
        cycle_list .Clear();
        last_snapped_pos = Vector3.zero;

    }


    /// <summary>
    /// Picks a gizmo for the node in this order: the one already tracking it, a pooled one still
    /// bound to it, any inactive pooled one, or a new instance under the prefab's parent that then
    /// joins the pool.
    /// </summary>
    private void AddNodeGizmo(DysonNode node)
    {
        // 如果节点已被跟踪
        if (nodeGizmos.ContainsKey(node))
        {
            nodeGizmos[node].FadeIn(layer, node);
            return;
        }

        // 如果动画池中有对象与节点关联，则分配并播放动画
        for (int i = 0; i < nodeGizmoPool.Count; i++)
        {
            // Only an active gizmo can still be bound to a node, because OnDisable clears node.
            // This catches one that is fading out and fades it back in.
            if (nodeGizmoPool[i].node == node)
            {
                nodeGizmoPool[i].FadeIn(layer, node);
                nodeGizmos[node] = nodeGizmoPool[i];
                return;
            }
        }
        // 如果动画池中有空闲对象，则分配并播放动画
        for (int i = 0; i < nodeGizmoPool.Count; i++)
        {
            if (!nodeGizmoPool[i].gameObject.activeSelf)
            {
                nodeGizmoPool[i].FadeIn(layer, node);
                nodeGizmos[node] = nodeGizmoPool[i];
                return;
            }
        }

        //都不存在，则生成新的对象到动画池中
        UIDysonNodeHoverGizmo newGizmo = Instantiate(nodeGizmoPrefab, nodeGizmoPrefab.transform.parent);
        newGizmo.FadeIn(layer, node);
        nodeGizmos[node] = newGizmo;
        nodeGizmoPool.Add(newGizmo);
    }

    /// <summary>
    /// The gizmo stays in the pool after it fades, so AddNodeGizmo can reuse it.
    /// </summary>
    private void RemoveNodeGizmo(DysonNode node)
    {
        if (nodeGizmos.ContainsKey(node))
        {
            nodeGizmos[node].FadeOut();
            nodeGizmos.Remove(node);
        }
    }
}
