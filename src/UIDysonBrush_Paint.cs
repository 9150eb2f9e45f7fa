/*
 * Colors Dyson nodes, frames and shells of the selected layer, or the layer's painting grid cells,
 * under the mouse. Each update ray-casts nodes as small spheres, then snaps the ray to drawing
 * grid 0 to find the closest frame segment or, failing that, the shell that contains the hit.
 * targetFilter bits decide which kind is acted on, with nodes checked first, then frames, then
 * shells. The item under the cursor is highlighted through the castXGizmo setters, which move a
 * state flag on the view sphere. Holding the left button paints, erases to transparent, or in pick
 * mode copies the item's color into paint and the top-bar palette.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable

public class UIDysonBrush_Paint : UIDysonBrush
{
  private const float kMaxFrameLen = 0.518f;
  /// <summary>
  /// Radius of the sphere each node is tested as, in unit-sphere space; its square is the limit for
  /// a frame segment to count as hit.
  /// </summary>
  private const float kTestRadius = 0.017f;
  private const float kTestRadius2 = kTestRadius * kTestRadius;
  /// <summary>
  /// Scratch lists reused each update to gather nearby frames and shells.
  /// </summary>
  private List<DysonFrame> _tmp_frame_list;
  private List<DysonShell> _tmp_shell_list;
  private DysonNode _castNodeGizmo;
  private DysonFrame _castFrameGizmo;
  private DysonShell _castShellGizmo;
  public UIDEPaintingbox paintingbox;
  /// <summary>
  /// Current brush color; defaults to (0,183,255,255) and is reset to that in _OnInit.
  /// </summary>
  private Color32 _paint = new Color32((byte) 0, (byte) 183, byte.MaxValue, byte.MaxValue);
  private int _size = 1;
  /// <summary>
  /// Bit set of EPaintBrushFilter values; _OnOpen sets it to 7 (node, frame and shell), and bit 8
  /// switches to grid painting.
  /// </summary>
  public int targetFilter;
  public bool pickColorMode;
  /// <summary>
  /// Set from picked grid cells: it turns on when the cell's alpha is above 127.
  /// </summary>
  public bool superBrightMode;
  public bool eraseMode;
  public float strength = 1f;

  public Color32 paint
  {
    get { return this._paint; }
    set { this._paint = value; }
  }

  public int maxPainterBrushSize
  {
    get
    {
      // Brush size cap: 6 when the single selected layer has a painting grid mode above 0,
      // otherwise 8, including when no single layer is selected.
      return this.editor.selection.singleSelectedLayer == null || this.editor.selection.singleSelectedLayer.paintingGridMode <= 0 ? 8 : 6;
    }
  }

  public int size
  {
    get { return this._size; }
    // Clamps to 1..maxPainterBrushSize, so 10 becomes 8 or 6.
    set { this._size = Mathf.Clamp(value, 1, this.maxPainterBrushSize); }
  }

  public bool isGridMode
  {
    get { return (this.targetFilter & 8) > 0; }
  }

  protected override bool _OnInit()
  {
    this._tmp_frame_list = new List<DysonFrame>();
    this._tmp_shell_list = new List<DysonShell>();
    this.paint = new Color32((byte) 0, (byte) 183, byte.MaxValue, byte.MaxValue);
    return true;
  }

  protected override void _OnFree()
  {
    // Requires the lists that _OnInit created.
    this._tmp_frame_list.Clear();
    this._tmp_frame_list = (List<DysonFrame>) null;
    this._tmp_shell_list.Clear();
    this._tmp_shell_list = (List<DysonShell>) null;
  }

  protected override void _OnOpen()
  {
    this.targetFilter = 0;
    // XOR on zero sets each bit: 1 ^ 2 ^ 4 gives 7, which leaves grid mode off.
    this.targetFilter ^= (int) UIDysonBrush_Paint.EPaintBrushFilter.node;
    this.targetFilter ^= (int) UIDysonBrush_Paint.EPaintBrushFilter.frame;
    this.targetFilter ^= (int) UIDysonBrush_Paint.EPaintBrushFilter.shell;
    this.eraseMode = false;
    this.pickColorMode = false;
  }

  protected override void _OnClose()
  {
    this.eraseMode = false;
    this.pickColorMode = false;
    this._tmp_frame_list.Clear();
    this._tmp_shell_list.Clear();
    // Clearing through the setters removes the highlight state from any item still marked.
    this.castNodeGizmo = (DysonNode) null;
    this.castFrameGizmo = (DysonFrame) null;
    this.castShellGizmo = (DysonShell) null;
  }

  protected override void _OnUpdate()
  {
    if (this.dysonSphere == null)
      return;
    // The cap drops when the layer's painting grid mode changes, so the size is re-clamped every
    // frame.
    this.size = this.size > this.maxPainterBrushSize ? this.maxPainterBrushSize : this.size;
    UIDysonDrawingGrid[] drawingGrids = this.editor.drawingGrids;
    Camera screenCamera = this.editor.screenCamera;
    // Painting grid indexed by the layer's mode; null when no layer is chosen.
    UIDysonPaintingGrid dysonPaintingGrid = this.layer != null ? this.editor.paintingGrids[this.layer.paintingGridMode] : (UIDysonPaintingGrid) null;
    // The cursor icon is changed only outside the inspector and hierarchy panels.
    if (!RectTransformUtility.RectangleContainsScreenPoint(this.editor.controlPanel.inspector.selfRect, (Vector2) Input.mousePosition, this.editor.uiCamera) && !RectTransformUtility.RectangleContainsScreenPoint(this.editor.controlPanel.hierarchy.selfRect, (Vector2) Input.mousePosition, this.editor.uiCamera))
    {
      if (this.eraseMode)
        UICursor.SetCursor(ECursor.DysonEraser);
      else if (this.pickColorMode)
        UICursor.SetCursor(ECursor.DysonEyedropper);
      else
        UICursor.SetCursor(ECursor.DysonPainter);
    }
    if (!UIBlockZone.blocked && !UIDysonEditor.onGUIOperate)
    {
      // id1, id2 and id3 hold the hit node, frame and shell ids, with 0 meaning none; viewMask
      // receives the layer id on any hit, and length1 limits the node ray cast.
      float length1 = 20000f;
      int viewMask = 0;
      int id1 = 0;
      int id2 = 0;
      int id3 = 0;
      DysonSphereLayer layer = (DysonSphereLayer) null;
      if (this.layer != null)
      {
        int id4 = this.layer.id;
        Ray ray1 = screenCamera.ScreenPointToRay(Input.mousePosition);
        Ray ray2 = ray1;
        // Dividing the origin by orbitRadius * 0.00025 moves the ray into the layer's unit-sphere
        // space, where node directions have length 1; the direction is left unchanged.
        ray2.origin = ray2.origin / (float) ((double) this.layer.orbitRadius * 0.00025);
        Vector3 hitNormal;
        for (int nodeIndex = 1; nodeIndex < this.layer.nodeCursor; ++nodeIndex)
        {
          if (this.layer.nodePool[nodeIndex] != null && this.layer.nodePool[nodeIndex].id == nodeIndex)
          {
            Vector3 dir = this.layer.currentRotation * this.layer.nodePool[nodeIndex].pos.normalized;
            RCHCPU rch;
            // Only nodes facing the camera are tested, so nodes on the far side of the sphere
            // cannot be picked.
            if ((double) Vector3.Dot(ray2.direction, dir) < 0.0 && Phys.RayCastSphere(ray2.origin, ray2.direction, length1, dir, kTestRadius, out rch))
            {
              length1 = rch.dist * (float) ((double) this.layer.orbitRadius * 0.00025);
              id1 = nodeIndex;
              viewMask = id4;
              layer = this.layer;
            }
          }
        }
        this._tmp_frame_list.Clear();
        this._tmp_shell_list.Clear();
        // Drawing grid 0 gives the hit direction on the layer's sphere; frames and shells are
        // gathered only from nodes within squared distance 0.161 of it.
        if (drawingGrids[0].RayCast(ray1, this.layer.currentRotation, this.layer.orbitRadius, out hitNormal, true))
        {
          double num1 = 0.16099441051483154;
          float length2;
          for (int nodeIndex = 1; nodeIndex < this.layer.nodeCursor; ++nodeIndex)
          {
            DysonNode dysonNode = this.layer.nodePool[nodeIndex];
            if (dysonNode != null && dysonNode.id == nodeIndex && (double) (this.layer.nodePool[nodeIndex].pos.normalized - hitNormal).sqrMagnitude < num1)
            {
              List<DysonFrame> frames = dysonNode.frames;
              for (int index = 0; index < frames.Count; ++index)
              {
                if (!this._tmp_frame_list.Contains(frames[index]))
                  this._tmp_frame_list.Add(frames[index]);
              }
              List<DysonShell> shells = dysonNode.shells;
              for (int index = 0; index < shells.Count; ++index)
              {
                if (!this._tmp_shell_list.Contains(shells[index]))
                  this._tmp_shell_list.Add(shells[index]);
              }
            }
          }
          // Starting from kTestRadius2 means only segments closer than 0.017 count, and the
          // closest of those across all frames is kept.
          length2 = kTestRadius2;
          DysonFrame dysonFrame = (DysonFrame) null;
          DysonShell dysonShell = (DysonShell) null;
          foreach (DysonFrame current in this._tmp_frame_list)
          {
            List<Vector3> segments = current.GetSegments();
            for (int index = 0; index < segments.Count - 1; ++index)
            {
              Vector3 begin = segments[index].normalized;
              Vector3 end = segments[index + 1].normalized;
              float sqrMagnitude = UIDysonBrush_Paint.PointToSegmentSqr(begin, end, hitNormal);
              if ((double) sqrMagnitude < (double) length2)
              {
                length2 = sqrMagnitude;
                dysonFrame = current;
              }
            }
          }
          // Shell containment is tested at the hit scaled to orbit radius.
          VectorLF3 point = (VectorLF3) (hitNormal * this.layer.orbitRadius);
          // A frame hit takes precedence, and shells are searched only when no segment was close
          // enough.
          if (dysonFrame != null)
          {
            id2 = dysonFrame.id;
            viewMask = id4;
            layer = this.layer;
          }
          else
          {
            foreach (DysonShell current in this._tmp_shell_list)
            {
              if (current.IsPointInShell(point))
              {
                dysonShell = current;
                break;
              }
            }
            if (dysonShell != null)
            {
              id3 = dysonShell.id;
              viewMask = id4;
              layer = this.layer;
            }
          }
        }
        this._tmp_frame_list.Clear();
      }
      // Acts only on a hit. A node wins over a frame and a frame over a shell, each subject to
      // targetFilter bits 1, 2 and 4, so a filtered-out node hit falls through to a frame or shell
      // hit.
      if (viewMask > 0 && layer != null)
      {
        if (id1 > 0 && (this.targetFilter & 1) > 0)
        {
          DysonNode node = this.castNodeGizmo = layer.nodePool[id1];
          this.castFrameGizmo = (DysonFrame) null;
          this.castShellGizmo = (DysonShell) null;
          if (this.pickColorMode)
          {
            if (Input.GetMouseButton(0))
            {
              // An unpainted item with alpha 0 yields a default color instead of a transparent
              // one.
              this.paint = node.color.a == (byte) 0 ? new Color32((byte) 96, (byte) 214, (byte) 253, byte.MaxValue) : node.color;
              this.editor.controlPanel.topFunction.colorPalette.color32 = this.paint;
            }
          }
          else if (Input.GetMouseButton(0))
          {
            // Erasing writes an all-zero color, the transparent state that pick mode treats as
            // unpainted; the view sphere is then told to refresh the node.
            node.color = this.eraseMode ? new Color32((byte) 0, (byte) 0, (byte) 0, (byte) 0) : this.paint;
            this.editor.selection.viewDysonSphere.UpdateColor(node);
          }
        }
        else if (id2 > 0 && (this.targetFilter & 2) > 0)
        {
          this.castNodeGizmo = (DysonNode) null;
          DysonFrame frame = this.castFrameGizmo = layer.framePool[id2];
          this.castShellGizmo = (DysonShell) null;
          if (this.pickColorMode)
          {
            if (Input.GetMouseButton(0))
            {
              this.paint = frame.color.a == (byte) 0 ? new Color32((byte) 231, (byte) 146, (byte) 90, byte.MaxValue) : frame.color;
              this.editor.controlPanel.topFunction.colorPalette.color32 = this.paint;
            }
          }
          else if (Input.GetMouseButton(0))
          {
            frame.color = this.eraseMode ? new Color32((byte) 0, (byte) 0, (byte) 0, (byte) 0) : this.paint;
            this.editor.selection.viewDysonSphere.UpdateColor(frame);
          }
        }
        else if (id3 > 0 && (this.targetFilter & 4) > 0)
        {
          this.castNodeGizmo = (DysonNode) null;
          this.castFrameGizmo = (DysonFrame) null;
          DysonShell shell = this.castShellGizmo = layer.shellPool[id3];
          if (this.pickColorMode)
          {
            if (Input.GetMouseButton(0))
            {
              this.paint = shell.color.a == (byte) 0 ? new Color32((byte) 96, (byte) 214, (byte) 253, byte.MaxValue) : shell.color;
              this.editor.controlPanel.topFunction.colorPalette.color32 = this.paint;
            }
          }
          else if (Input.GetMouseButton(0))
          {
            shell.color = this.eraseMode ? new Color32((byte) 0, (byte) 0, (byte) 0, (byte) 0) : this.paint;
          }
        }
        else
        {
          this.castNodeGizmo = (DysonNode) null;
          this.castFrameGizmo = (DysonFrame) null;
          this.castShellGizmo = (DysonShell) null;
        }
      }
      else
      {
        this.castNodeGizmo = (DysonNode) null;
        this.castFrameGizmo = (DysonFrame) null;
        this.castShellGizmo = (DysonShell) null;
      }
      if (this.isGridMode && dysonPaintingGrid != null)
      {
        if (this.pickColorMode)
        {
          Vector3 realPoint = Vector3.zero;
          int pId = 0;
          if (dysonPaintingGrid.RayCast(screenCamera.ScreenPointToRay(Input.mousePosition), out realPoint, out pId) && Input.GetMouseButton(0))
          {
            Color32 cell = dysonPaintingGrid.PickColorFromCell(pId);
            if (cell.a > (byte) 0)
            {
              // Cells with alpha 0 are ignored; alpha above 127 marks super-bright paint.
              this.superBrightMode = cell.a > (byte) 127;
              this.paint = cell;
              this.editor.controlPanel.topFunction.colorPalette.color32 = this.paint;
            }
          }
        }
        else if (dysonPaintingGrid.RayCastAndHightlight(screenCamera.ScreenPointToRay(Input.mousePosition), this.size) && Input.GetMouseButton(0))
        {
          dysonPaintingGrid.PaintCells(this.eraseMode ? new Color32((byte) 0, (byte) 0, (byte) 0, (byte) 0) : this.paint);
        }
      }
      // Pick mode lasts for one left-button press and ends on release.
      if (this.pickColorMode && Input.GetMouseButtonUp(0))
        this.pickColorMode = false;
      // Right click returns to the select brush, except in grid mode, where it switches the
      // painting grid.
      if (Input.GetMouseButtonDown(1))
      {
        if (!this.isGridMode)
        {
          this.editor.brushMode = UIDysonEditor.EBrushMode.Select;
          this._Close();
          return;
        }
        this.paintingbox.SwitchPaintingGrid();
      }
      // The E key toggles erase mode.
      if (Input.GetKeyDown(KeyCode.E))
        this.eraseMode = !this.eraseMode;
    }
    else
    {
      // While UI blocks the mouse, all highlights and grid cursor cells are cleared.
      this.castNodeGizmo = (DysonNode) null;
      this.castFrameGizmo = (DysonFrame) null;
      this.castShellGizmo = (DysonShell) null;
      if (dysonPaintingGrid != null)
        dysonPaintingGrid.ClearCursorCells();
    }
  }

  /// <summary>
  /// The setter moves state bit 1 from the old item to the new one on the view sphere; the field
  /// updates even when no sphere is set. Assigning the same item clears its state and then sets it
  /// again.
  /// </summary>
  public DysonNode castNodeGizmo
  {
    get { return this._castNodeGizmo; }
    set
    {
      if (this.dysonSphere != null)
      {
        if (this._castNodeGizmo != null)
          this.dysonSphere.UpdateStates(this._castNodeGizmo, 1U, false, true);
        if (value != null)
          this.dysonSphere.UpdateStates(value, 1U, true, false);
      }
      this._castNodeGizmo = value;
    }
  }

  public DysonFrame castFrameGizmo
  {
    get { return this._castFrameGizmo; }
    set
    {
      if (this.dysonSphere != null)
      {
        if (this._castFrameGizmo != null)
          this.dysonSphere.UpdateStates(this._castFrameGizmo, 1U, false, true);
        if (value != null)
          this.dysonSphere.UpdateStates(value, 1U, true, false);
      }
      this._castFrameGizmo = value;
    }
  }

  public DysonShell castShellGizmo
  {
    get { return this._castShellGizmo; }
    set
    {
      if (this.dysonSphere != null)
      {
        if (this._castShellGizmo != null)
          this.dysonSphere.UpdateStates(this._castShellGizmo, 1U, false, true);
        if (value != null)
          this.dysonSphere.UpdateStates(value, 1U, true, false);
      }
      this._castShellGizmo = value;
    }
  }

  /// <summary>
  /// Same unit-sphere segment distance as in the node brush; a result under kTestRadius2 counts as
  /// a frame hit.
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
  /// Packs RGBA into one int with red in the top byte: (0,183,255,255) becomes 0x00B7FFFF. A red of
  /// 128 or more gives a negative int.
  /// </summary>
  public static int Color32ToInt(Color32 color)
  {
    byte[] numArray = new byte[4]{ color.r, color.g, color.b, color.a };
    return ((int) numArray[0] & (int) byte.MaxValue) << 24 | ((int) numArray[1] & (int) byte.MaxValue) << 16 | ((int) numArray[2] & (int) byte.MaxValue) << 8 | (int) numArray[3] & (int) byte.MaxValue;
  }

  /// <summary>
  /// Index of the frame's segPos point nearest to point by straight-line distance; -1 when the
  /// array is empty, and on a tie the first index is kept.
  /// </summary>
  public int GetSegId(DysonFrame frame, Vector3 point)
  {
    float num1 = float.MaxValue;
    Vector3[] vector3Array = frame.segPos();
    int num2 = -1;
    for (int index = 0; index < vector3Array.Length; ++index)
    {
      float num3 = Vector3.Distance(point, vector3Array[index]);
      if ((double) num3 < (double) num1)
      {
        num1 = num3;
        num2 = index;
      }
    }
    return num2;
  }

  /// <summary>
  /// Resets all three hover highlights through their setters.
  /// </summary>
  public override void OnDysonSphereChange()
  {
    this.castNodeGizmo = (DysonNode) null;
    this.castFrameGizmo = (DysonFrame) null;
    this.castShellGizmo = (DysonShell) null;
  }

  /// <summary>
  /// Bit values combined in targetFilter.
  /// </summary>
  public enum EPaintBrushFilter
  {
    node = 1,
    frame = 2,
    shell = 4,
    grid = 8,
  }
}
