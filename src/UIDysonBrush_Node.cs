/*
 * Places new Dyson nodes on the current layer, either from a mouse ray snapped to a drawing grid
 * or from a position typed into the toolbox input panel. Each update turns that input into a
 * unit-sphere direction and moves and rotates a preview mesh there. It then checks the direction
 * against three rules: latitude against the researched limit, distance to existing nodes via
 * RecalcCollides, and nearby shells and frames via CheckCondition. The preview gets the ok or
 * error material and a cursor error is shown, and a valid left click or build flag calls
 * layer.NewDysonNode. lastCalcPos caches the last collision test and is reset to zero whenever
 * that result must not be reused.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable

public class UIDysonBrush_Node : UIDysonBrush
{
  private const float kMaxFrameLen = 0.518f;
  /// <summary>
  /// Its square (0.0525² = 0.00275625) is the frame-distance limit written out inside
  /// CheckCondition.
  /// </summary>
  private const float kMinNodeDist = 0.0525f;
  private GameObject preview;
  private MeshFilter previewMesh;
  private MeshRenderer previewRenderer;
  /// <summary>
  /// Set by RecalcCollides when an existing node lies within the crowding radius of the tested
  /// direction; it blocks building on its own.
  /// </summary>
  private bool collideWithOtherNodes;
  /// <summary>
  /// Set together with collideWithOtherNodes when that node is at practically the same spot
  /// (squared distance under 1e-8); it silences the crowding message but still blocks building.
  /// </summary>
  private bool overrideWithOtherNodes;
  /// <summary>
  /// Scratch lists reused by CheckCondition to gather nearby frames and shells without
  /// reallocating; created lazily with capacity 64.
  /// </summary>
  private List<DysonFrame> _tmp_frame_list;
  private List<DysonShell> _tmp_shell_list;
  public Material previewWhiteMat;
  public Material previewOkMat;
  public Material previewErrMat;
  public int nodeProtoId;
  /// <summary>
  /// Result of the latest check; set on every update that evaluates a position, OutOfRange when the
  /// grid snap misses.
  /// </summary>
  public UIDysonBrush_Node.BuildCondition condition;
  /// <summary>
  /// Direction of the last collision test; zero never equals a unit direction, so resetting it to
  /// zero forces the next RecalcCollides to rescan.
  /// </summary>
  private Vector3 lastCalcPos = Vector3.zero;

  protected override bool _OnInit()
  {
    // The preview child is scaled uniformly to 0.025, gets the node mesh for nodeProtoId and is
    // destroyed in _OnFree.
    this.preview = new GameObject("preview");
    this.preview.transform.parent = this.transform;
    this.preview.layer = 21;
    this.previewMesh = this.preview.AddComponent<MeshFilter>();
    this.previewRenderer = this.preview.AddComponent<MeshRenderer>();
    float num = 0.025f;
    this.preview.transform.localScale = new Vector3(num, num, num);
    this.LoadNodeModel(this.nodeProtoId);
    return true;
  }

  protected override void _OnFree()
  {
    if ((Object) this.preview != (Object) null)
    {
      Object.Destroy((Object) this.preview);
      this.preview = (GameObject) null;
      this.previewMesh = (MeshFilter) null;
      this.previewRenderer = (MeshRenderer) null;
    }
    this._tmp_frame_list = (List<DysonFrame>) null;
    this._tmp_shell_list = (List<DysonShell>) null;
  }

  protected override void _OnOpen()
  {
    if (!((Object) this.editor != (Object) null))
      return;
    // Entering node placement drops any component selection.
    this.editor.selection.ClearComponentSelection();
  }

  protected override void _OnClose()
  {
    this.lastCalcPos = Vector3.zero;
    this.collideWithOtherNodes = false;
    // Relies on _OnInit having created the preview.
    this.preview.SetActive(false);
    if (this._tmp_frame_list != null)
      this._tmp_frame_list.Clear();
    if (this._tmp_shell_list == null)
      return;
    this._tmp_shell_list.Clear();
  }

  /// <summary>
  /// Swaps the preview mesh to the given prototype and resets it to the neutral white material.
  /// </summary>
  private void LoadNodeModel(int protoId)
  {
    this.previewMesh.mesh = DysonSphereSegmentRenderer.GetNodeProtoMesh(protoId);
    this.previewRenderer.sharedMaterial = this.previewWhiteMat;
  }

  /// <summary>
  /// Rescans only when pos moved more than 1e-4 (squared 1e-8) since the last call; otherwise the
  /// previous flags stand. A slot counts when it is non-null and its id equals its index. The scan
  /// stops at the first node within squared distance 0.00511, so overrideWithOtherNodes reflects
  /// that node alone.
  /// </summary>
  private void RecalcCollides(Vector3 pos)
  {
    if ((this.lastCalcPos - pos).sqrMagnitude > 1.00000001168609E-08)
    {
      this.collideWithOtherNodes = false;
      this.overrideWithOtherNodes = false;
      for (int nodeIndex = 1; nodeIndex < this.layer.nodeCursor; ++nodeIndex)
      {
        if (this.layer.nodePool[nodeIndex] != null && this.layer.nodePool[nodeIndex].id == nodeIndex)
        {
          // Stored node positions lie at orbit scale; normalizing puts them on the same unit
          // sphere as pos.
          float sqrMagnitude = (this.layer.nodePool[nodeIndex].pos.normalized - pos).sqrMagnitude;
          if ((double) sqrMagnitude < 0.0051122503168880939)
          {
            this.collideWithOtherNodes = true;
            if ((double) sqrMagnitude >= 9.9999999392252903E-09)
              break;
            this.overrideWithOtherNodes = true;
            break;
          }
        }
      }
    }
    this.lastCalcPos = pos;
  }

  protected override void _OnUpdate()
  {
    // Right click leaves for the select brush before any placement work is done.
    if (!UIBlockZone.blocked && Input.GetMouseButtonDown(1))
    {
      this.editor.brushMode = UIDysonEditor.EBrushMode.Select;
      return;
    }
    UIDysonDrawingGrid[] drawingGrids = this.editor.drawingGrids;
    Camera screenCamera = this.editor.screenCamera;
    if (!UIBlockZone.blocked)
    {
      UICursor.SetCursor(ECursor.DysonNodeCreate);
      Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
      // Fallback preview spot used when the snap fails: along the ray at half the camera's
      // distance from its parent origin.
      Vector3 position = ray.GetPoint(screenCamera.transform.localPosition.magnitude * 0.5f);
      Quaternion rotation = Quaternion.identity;
      // drawingGridMode values outside 1..Length-1 fall back to grid 0.
      UIDysonDrawingGrid dysonDrawingGrid = this.layer.drawingGridMode <= 0 || this.layer.drawingGridMode >= drawingGrids.Length ? drawingGrids[0] : drawingGrids[this.layer.drawingGridMode];
      Vector3 rayHitLocal;
      int rayHitIndex;
      if (dysonDrawingGrid.RaySnap(ray, out rayHitLocal, out rayHitIndex))
      {
        // Latitude in whole degrees: asin(|y|) times 57.29578 degrees per radian. For y = 0.5 this
        // gives 30, which exceeds a researched limit of 20 and forces StressExceed below.
        int num1 = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(rayHitLocal.y))) * 57.29578f);
        int num2 = Mathf.RoundToInt(GameMain.history.dysonNodeLatitude);
        // Scaling the hit direction by orbitRadius gives the layer-space node position, which is
        // also shown in the input panel. Multiplying by 0.00025 converts it to scene units (radius
        // 4000 gives 1), and the layer rotation is applied after.
        Vector3 vector3 = rayHitLocal * this.layer.orbitRadius;
        this.toolbox.inputPanel.nodePos = vector3;
        position = vector3 * 0.00025f;
        rotation = Maths.SphericalRotation(rayHitLocal, 0.0f);
        position = this.layer.currentRotation * position;
        rotation = this.layer.currentRotation * rotation;
        this.RecalcCollides(rayHitLocal);
        UIDysonBrush_Node.BuildCondition condition = this.CheckCondition(rayHitLocal);
        // The latitude check overrides whatever CheckCondition returned.
        if (num1 > num2)
        {
          condition = UIDysonBrush_Node.BuildCondition.StressExceed;
          dysonDrawingGrid.highlight = true;
        }
        // Message priority is shell, then stress; any other failure, TooClose included, shows the
        // crowding message unless the hit node sits at the exact same spot.
        if (this.collideWithOtherNodes || condition != UIDysonBrush_Node.BuildCondition.Ok)
        {
          if (condition == UIDysonBrush_Node.BuildCondition.InShell)
            this.toolbox.ShowBrushCursorError("不能位于壳上");
          else if (condition == UIDysonBrush_Node.BuildCondition.StressExceed)
            this.toolbox.ShowBrushCursorError("超出应力系统");
          else if (!this.overrideWithOtherNodes)
            this.toolbox.ShowBrushCursorError("布局太拥挤");
        }
        this.previewRenderer.sharedMaterial = !this.collideWithOtherNodes && condition == UIDysonBrush_Node.BuildCondition.Ok ? this.previewOkMat : this.previewErrMat;
        // Builds only on a fresh left click that passes every check. lastCalcPos is reset because
        // the new node changes the collision result at this spot.
        if (Input.GetMouseButtonDown(0) && !this.collideWithOtherNodes && condition == UIDysonBrush_Node.BuildCondition.Ok)
        {
          this.layer.NewDysonNode(this.nodeProtoId, vector3);
          this.lastCalcPos = Vector3.zero;
        }
        this.condition = condition;
      }
      else
      {
        // On a missed snap the collision cache is dropped, and the preview stays white at the ray
        // fallback point.
        this.lastCalcPos = Vector3.zero;
        this.collideWithOtherNodes = false;
        this.previewRenderer.sharedMaterial = this.previewWhiteMat;
        this.toolbox.ShowBrushCursorError("超出绘制范围");
        dysonDrawingGrid.highlight = true;
        this.condition = UIDysonBrush_Node.BuildCondition.OutOfRange;
      }
      this.preview.transform.position = position;
      this.preview.transform.rotation = rotation;
      this.preview.SetActive(true);
    }
    else if (this.toolbox.nodePreciseMode)
    {
      UIDysonDrawingGrid dysonDrawingGrid = this.layer.drawingGridMode <= 0 || this.layer.drawingGridMode >= drawingGrids.Length ? drawingGrids[0] : drawingGrids[this.layer.drawingGridMode];
      // Normalizing the typed position lets a value entered at any radius map onto this layer's
      // orbit.
      Vector3 normalized = this.toolbox.inputPanel.nodePos.normalized;
      int num1 = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(normalized.y))) * 57.29578f);
      int num2 = Mathf.RoundToInt(GameMain.history.dysonNodeLatitude);
      Vector3 vector3_1 = normalized * this.layer.orbitRadius;
      Vector3 position = vector3_1 * 0.00025f;
      Quaternion rotation = Maths.SphericalRotation(normalized, 0.0f);
      position = this.layer.currentRotation * position;
      rotation = this.layer.currentRotation * rotation;
      this.RecalcCollides(normalized);
      UIDysonBrush_Node.BuildCondition condition = this.CheckCondition(normalized);
      if (num1 > num2)
      {
        condition = UIDysonBrush_Node.BuildCondition.StressExceed;
        dysonDrawingGrid.highlight = true;
      }
      if (this.collideWithOtherNodes || condition != UIDysonBrush_Node.BuildCondition.Ok)
      {
        if (condition == UIDysonBrush_Node.BuildCondition.InShell)
          this.toolbox.ShowBrushCursorError("不能位于壳上");
        else if (condition == UIDysonBrush_Node.BuildCondition.StressExceed)
          this.toolbox.ShowBrushCursorError("超出应力系统");
        else if (!this.overrideWithOtherNodes)
          this.toolbox.ShowBrushCursorError("布局太拥挤");
      }
      this.previewRenderer.sharedMaterial = !this.collideWithOtherNodes && condition == UIDysonBrush_Node.BuildCondition.Ok ? this.previewOkMat : this.previewErrMat;
      // nodeBuildFlag is a one-shot request: it is cleared after one attempt, whether or not the
      // node was built.
      if (this.toolbox.nodeBuildFlag)
      {
        if (!this.collideWithOtherNodes && condition == UIDysonBrush_Node.BuildCondition.Ok)
        {
          this.layer.NewDysonNode(this.nodeProtoId, vector3_1);
          this.lastCalcPos = Vector3.zero;
        }
        this.toolbox.nodeBuildFlag = false;
      }
      this.condition = condition;
      this.preview.transform.position = position;
      this.preview.transform.rotation = rotation;
      this.preview.SetActive(true);
    }
    else
    {
      // Neither input source is active, so the preview is hidden and the caches are reset.
      this.preview.transform.position = Vector3.zero;
      this.preview.transform.rotation = Quaternion.identity;
      this.preview.SetActive(false);
      this.lastCalcPos = Vector3.zero;
      this.collideWithOtherNodes = false;
      this.previewRenderer.sharedMaterial = this.previewWhiteMat;
      (this.layer.drawingGridMode <= 0 || this.layer.drawingGridMode >= drawingGrids.Length ? drawingGrids[0] : drawingGrids[this.layer.drawingGridMode]).highlight = true;
    }
  }

  /// <summary>
  /// Squared distance from point to the segment, taken after projecting the closest segment point
  /// back onto the unit sphere, so for unit inputs it follows the arc. Example: begin (1,0,0), end
  /// (0,1,0), point (0.7071,0.7071,0) gives t = 0.5 and closest point (0.5,0.5,0), which normalizes
  /// onto the point itself, result 0. A segment shorter than 1e-5 falls back to the plain distance
  /// to begin.
  /// </summary>
  public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
  {
    Vector3 vector3 = end - begin;
    float sqrMagnitude = vector3.sqrMagnitude;
    if ((double) sqrMagnitude < 1E-10)
      return (point - begin).sqrMagnitude;
    float num = Mathf.Clamp01(Vector3.Dot(point - begin, vector3) / sqrMagnitude);
    Vector3 po = begin + num * vector3;
    return (po.normalized - point).sqrMagnitude;
  }

  /// <summary>
  /// Returns InShell if posn lies in a shell of a nearby node, else TooClose if a segment of a
  /// nearby frame is within kMinNodeDist, else Ok. Only nodes within squared distance 0.1344 of
  /// posn contribute, and a frame or shell shared by several nodes is gathered once.
  /// </summary>
  private UIDysonBrush_Node.BuildCondition CheckCondition(Vector3 posn)
  {
    if (this._tmp_frame_list == null)
      this._tmp_frame_list = new List<DysonFrame>(64);
    this._tmp_frame_list.Clear();
    if (this._tmp_shell_list == null)
      this._tmp_shell_list = new List<DysonShell>(64);
    this._tmp_shell_list.Clear();
    // Equals kMinNodeDist squared.
    float num1 = 0.0027562499f;
    float num2 = 0.13443033f;
    for (int index = 1; index < this.layer.nodeCursor; ++index)
    {
      DysonNode dysonNode = this.layer.nodePool[index];
      if (dysonNode != null && dysonNode.id == index && (double) (dysonNode.pos.normalized - posn).sqrMagnitude < (double) num2)
      {
        for (int num3 = 0; num3 < dysonNode.frames.Count; ++num3)
        {
          if (!this._tmp_frame_list.Contains(dysonNode.frames[num3]))
            this._tmp_frame_list.Add(dysonNode.frames[num3]);
        }
        for (int num4 = 0; num4 < dysonNode.shells.Count; ++num4)
        {
          if (!this._tmp_shell_list.Contains(dysonNode.shells[num4]))
            this._tmp_shell_list.Add(dysonNode.shells[num4]);
        }
      }
    }
    // Shells are tested before frames, so a point inside a shell reports InShell even when a frame
    // is also close.
    for (int num5 = 0; num5 < this._tmp_shell_list.Count; ++num5)
    {
      if (this._tmp_shell_list[num5].IsPointInShell((VectorLF3) posn))
        return UIDysonBrush_Node.BuildCondition.InShell;
    }
    for (int num6 = 0; num6 < this._tmp_frame_list.Count; ++num6)
    {
      DysonFrame dysonFrame = this._tmp_frame_list[num6];
      if (dysonFrame != null)
      {
        // Consecutive points form the frame's polyline; fewer than two points leave no segment to
        // test.
        List<Vector3> segments = dysonFrame.GetSegments();
        if (segments != null && segments.Count - 1 > 0)
        {
          for (int num3 = 1; num3 < segments.Count; ++num3)
          {
            Vector3 normalized1 = segments[num3 - 1].normalized;
            Vector3 normalized2 = segments[num3].normalized;
            if ((double) UIDysonBrush_Node.PointToSegmentSqr(normalized1, normalized2, posn) < (double) num1)
              return UIDysonBrush_Node.BuildCondition.TooClose;
          }
        }
      }
    }
    this._tmp_frame_list.Clear();
    this._tmp_shell_list.Clear();
    return UIDysonBrush_Node.BuildCondition.Ok;
  }

  /// <summary>
  /// Reason a placement is allowed or refused; stored in condition.
  /// </summary>
  public enum BuildCondition
  {
    Ok,
    OutOfRange,
    TooLong,
    Cross,
    TooClose,
    InShell,
    Exist,
    StressExceed,
  }
}
