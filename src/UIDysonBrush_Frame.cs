/*
 * Brush that draws frames on a Dyson sphere layer by chaining clicks from node to node. Each
 * update casts the mouse ray onto the layer's drawing grid and snaps to a nearby existing node. It
 * positions three previews: the hovered point, the last chained node and the connecting arc. It
 * then runs CheckCondition and, on a left click with an Ok result, reuses or creates a node and
 * hands its id to CastAndClick. prevNodeId carries the chain between frames and clicks. The
 * preview objects built in _OnInit must exist before _OnClose or _OnUpdate run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonBrush_Frame : UIDysonBrush
{
	/// <summary>
	/// Requires slot 2 of editor.brushes to hold a UIDysonBrush_Node; otherwise the as-cast yields
	/// null and reading nodeProtoId throws.
	/// </summary>
	public int nodeProtoId
	{
		get
		{
			return (this.editor.brushes[2] as UIDysonBrush_Node).nodeProtoId;
		}
	}

	/// <summary>
	/// Builds three child previews: preview0 is the hovered node mesh, preview1 is the previous
	/// node mesh and preview2 is the arc line. Meshes use a uniform scale of 0.025, and the line
	/// width is 0.3 of that, which is 0.0075.
	/// </summary>
	protected override bool _OnInit()
	{
		float scale = 0.025f;
		this.preview0 = new GameObject("preview0");
		this.preview0.transform.parent = base.transform;
		this.preview0.layer = 21;
		this.previewMesh0 = this.preview0.AddComponent<MeshFilter>();
		this.previewRenderer0 = this.preview0.AddComponent<MeshRenderer>();
		this.preview0.transform.localScale = new Vector3(scale, scale, scale);
		this.preview1 = new GameObject("preview1");
		this.preview1.transform.parent = base.transform;
		this.preview1.layer = 21;
		this.previewMesh1 = this.preview1.AddComponent<MeshFilter>();
		this.previewRenderer1 = this.preview1.AddComponent<MeshRenderer>();
		this.preview1.transform.localScale = new Vector3(scale, scale, scale);
		this.preview2 = new GameObject("preview2");
		this.preview2.transform.parent = base.transform;
		this.preview2.layer = 21;
		this.previewRenderer2 = this.preview2.AddComponent<LineRenderer>();
		// The 33 positions match indices 0 to 32 written by SetLineSegs, so the two counts must
		// change together.
		this.previewRenderer2.positionCount = 33;
		this.previewRenderer2.startWidth = scale * 0.3f;
		this.previewRenderer2.endWidth = scale * 0.3f;
		// World space is used because SetLineSegs writes already rotated absolute positions.
		this.previewRenderer2.useWorldSpace = true;
		this.SetNodeModel0(0);
		this.SetNodeModel1(0);
		return true;
	}

	/// <summary>
	/// Besides destroying the previews, this drops the scratch lists; CheckCondition and
	/// GetSegments recreate them lazily.
	/// </summary>
	protected override void _OnFree()
	{
		if (this.preview0 != null)
		{
			UnityEngine.Object.Destroy(this.preview0);
			this.preview0 = null;
			this.previewMesh0 = null;
			this.previewRenderer0 = null;
		}
		if (this.preview1 != null)
		{
			UnityEngine.Object.Destroy(this.preview1);
			this.preview1 = null;
			this.previewMesh1 = null;
			this.previewRenderer1 = null;
		}
		if (this.preview2 != null)
		{
			UnityEngine.Object.Destroy(this.preview2);
			this.preview2 = null;
			this.previewRenderer2 = null;
		}
		this._tmp_frame_list = null;
		this._tmp_shell_list = null;
		this._tmp_vector_list = null;
	}

	protected override void _OnOpen()
	{
		// Zero means no chain, so the first click after opening starts a fresh frame chain.
		this.prevNodeId = 0;
		if (this.editor != null)
		{
			this.editor.selection.ClearComponentSelection();
		}
	}

	protected override void _OnClose()
	{
		// Zeroing the cached position makes the next RecalcNearestNode call rescan for any
		// position farther than 1e-4 from the origin.
		this.lastCalcPos = Vector3.zero;
		this.nearestNode = null;
		this.preview0.SetActive(false);
		this.preview1.SetActive(false);
		this.preview2.SetActive(false);
		if (this._tmp_frame_list != null)
		{
			this._tmp_frame_list.Clear();
		}
		if (this._tmp_vector_list != null)
		{
			this._tmp_vector_list.Clear();
		}
		if (this._tmp_shell_list != null)
		{
			this._tmp_shell_list.Clear();
		}
	}

	private void SetNodeModel0(int protoId)
	{
		this.previewMesh0.mesh = DysonSphereSegmentRenderer.GetNodeProtoMesh(protoId);
	}

	private void SetNodeModel1(int protoId)
	{
		this.previewMesh1.mesh = DysonSphereSegmentRenderer.GetNodeProtoMesh(protoId);
	}

	/// <summary>
	/// Rescans only when pos moved more than 1e-4 (the square root of 1e-8) since the last call, or
	/// when forced. Pool slots from 1 are taken only if the node's id equals its index, and
	/// distances compare unit directions. Starting minDistSqr at 0.00511 means no node farther than
	/// about 0.0715 is picked. The strict less-than keeps the first of equally near nodes.
	/// </summary>
	private void RecalcNearestNode(Vector3 pos, bool forceUpdate)
	{
		if ((this.lastCalcPos - pos).sqrMagnitude > 1E-08f || forceUpdate)
		{
			float minDistSqr = 0.0051122503f;
			this.nearestNode = null;
			for (int i = 1; i < this.layer.nodeCursor; i++)
			{
				if (this.layer.nodePool[i] != null && this.layer.nodePool[i].id == i)
				{
					float distSqr = (this.layer.nodePool[i].pos.normalized - pos).sqrMagnitude;
					if (distSqr < minDistSqr)
					{
						minDistSqr = distSqr;
						this.nearestNode = this.layer.nodePool[i];
					}
				}
			}
		}
		// The cache is updated even when no scan ran, so small drifts of under 1e-4 per frame
		// never trigger a scan.
		this.lastCalcPos = pos;
	}

	protected override void _OnUpdate()
	{
		bool blocked = UIBlockZone.blocked;
		// Right click first cancels an active chain; only a right click with no chain switches the
		// editor to Select mode. Either way the previews are not updated this frame.
		if (!blocked && Input.GetMouseButtonDown(1))
		{
			if (this.prevNodeId > 0)
			{
				this.prevNodeId = 0;
				return;
			}
			this.editor.brushMode = UIDysonEditor.EBrushMode.Select;
			return;
		}
		else
		{
			UIDysonDrawingGrid[] grids = this.editor.drawingGrids;
			Camera screenCamera = this.editor.screenCamera;
			Vector3 beginPos = Vector3.zero;
			if (this.prevNodeId > 0)
			{
				// A slot that is now null resets the chain and hides the previous node and line
				// previews.
				DysonNode prevNode = this.layer.nodePool[this.prevNodeId];
				if (prevNode != null)
				{
					// 0.00025 maps orbit-space positions into the editor's preview space; the
					// layer rotation is applied afterwards.
					Vector3 position = prevNode.pos * 0.00025f;
					Quaternion rotation = Maths.SphericalRotation(prevNode.pos, 0f);
					beginPos = prevNode.pos.normalized;
					position = this.layer.currentRotation * position;
					rotation = this.layer.currentRotation * rotation;
					this.preview1.transform.position = position;
					this.preview1.transform.rotation = rotation;
					this.preview1.SetActive(true);
					this.previewRenderer1.sharedMaterial = this.previewCoverMat;
					this.preview2.transform.position = Vector3.zero;
					this.preview2.transform.rotation = Quaternion.identity;
					this.preview2.SetActive(true);
					this.previewRenderer2.sharedMaterial = this.previewLineOkMat;
				}
				else
				{
					this.preview1.transform.position = Vector3.zero;
					this.preview1.transform.rotation = Quaternion.identity;
					this.preview1.SetActive(false);
					this.previewRenderer1.sharedMaterial = this.previewErrMat;
					this.preview2.transform.position = Vector3.zero;
					this.preview2.transform.rotation = Quaternion.identity;
					this.preview2.SetActive(false);
					this.previewRenderer2.sharedMaterial = this.previewLineErrMat;
					this.prevNodeId = 0;
				}
			}
			else
			{
				this.preview1.transform.position = Vector3.zero;
				this.preview1.transform.rotation = Quaternion.identity;
				this.preview1.SetActive(false);
				this.previewRenderer1.sharedMaterial = this.previewErrMat;
				this.preview2.transform.position = Vector3.zero;
				this.preview2.transform.rotation = Quaternion.identity;
				this.preview2.SetActive(false);
				this.previewRenderer2.sharedMaterial = this.previewLineErrMat;
			}
			// Stays OutOfRange when input is blocked or the ray misses the grid.
			UIDysonBrush_Frame.BuildCondition buildCondition = UIDysonBrush_Frame.BuildCondition.OutOfRange;
			if (!blocked)
			{
				Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
				Vector3 previewPos = ray.GetPoint(screenCamera.transform.localPosition.magnitude * 0.5f);
				Quaternion previewRot = Quaternion.identity;
				// drawingGridMode selects a grid only in the range 1 to Length minus 1; 0 or an
				// out-of-range value falls back to grids[0].
				UIDysonDrawingGrid grid = (this.layer.drawingGridMode > 0 && this.layer.drawingGridMode < grids.Length) ? grids[this.layer.drawingGridMode] : grids[0];
				Vector3 snapPos;
				if (grid.RaySnap(ray, out snapPos))
				{
					// snapPos is compared against normalized node positions, so it serves as a
					// direction that orbitRadius scales to the orbit.
					Vector3 orbitPos = snapPos * this.layer.orbitRadius;
					previewPos = orbitPos * 0.00025f;
					previewRot = Maths.SphericalRotation(snapPos, 0f);
					previewPos = this.layer.currentRotation * previewPos;
					previewRot = this.layer.currentRotation * previewRot;
					this.RecalcNearestNode(snapPos, false);
					if (this.nearestNode != null)
					{
						// Snapping needs a distance under 0.035 (0.035² = 0.001225), while
						// nearestNode accepts up to about 0.0715. For example, at distance 0.05
						// the squared value is 0.0025: it is near enough to be nearestNode but not
						// to snap, so the result is TooClose.
						if ((this.nearestNode.pos.normalized - snapPos).sqrMagnitude < 0.001225f)
						{
							previewPos = this.layer.currentRotation * (this.nearestNode.pos * 0.00025f);
							previewRot = this.layer.currentRotation * Maths.SphericalRotation(this.nearestNode.pos, 0f);
							this.previewRenderer0.sharedMaterial = this.previewCoverMat;
							Vector3 endPos = this.nearestNode.pos.normalized;
							int beginId = this.prevNodeId;
							int endId = this.nearestNode.id;
							// With no chain, begin equals end, so the check covers a single point
							// and SetLineSegs hides the degenerate line.
							if (this.prevNodeId == 0)
							{
								beginId = endId;
								beginPos = endPos;
							}
							this.SetLineSegs(beginPos, endPos);
							buildCondition = this.CheckCondition(beginPos, endPos, beginId, endId);
							if (buildCondition == UIDysonBrush_Frame.BuildCondition.StressExceed)
							{
								grid.highlight = true;
							}
							if (buildCondition == UIDysonBrush_Frame.BuildCondition.Ok && Input.GetMouseButtonDown(0))
							{
								// The forced rescan refreshes nearestNode right after the click.
								this.CastAndClick(this.nearestNode.id);
								this.RecalcNearestNode(snapPos, true);
							}
						}
						else
						{
							this.previewRenderer0.sharedMaterial = this.previewErrMat;
							// Here the line runs to the raw snap direction rather than the node,
							// because no snap happened.
							buildCondition = UIDysonBrush_Frame.BuildCondition.TooClose;
							Vector3 endPos = snapPos.normalized;
							if (this.prevNodeId == 0)
							{
								beginPos = endPos;
							}
							this.SetLineSegs(beginPos, endPos);
						}
					}
					else
					{
						this.previewRenderer0.sharedMaterial = this.previewOkMat;
						Vector3 endPos = snapPos.normalized;
						int beginId = this.prevNodeId;
						int endId = 0;
						if (this.prevNodeId == 0)
						{
							beginId = endId;
							beginPos = endPos;
						}
						this.SetLineSegs(beginPos, endPos);
						// endId 0 marks the end as a node that does not exist yet, which enables
						// the InShell check on it.
						buildCondition = this.CheckCondition(beginPos, endPos, beginId, endId);
						if (buildCondition == UIDysonBrush_Frame.BuildCondition.StressExceed)
						{
							grid.highlight = true;
						}
						if (buildCondition == UIDysonBrush_Frame.BuildCondition.Ok && Input.GetMouseButtonDown(0))
						{
							// The new node is created at the orbit position before chaining. The
							// forced rescan lets it become nearestNode immediately.
							int castId = this.layer.NewDysonNode(this.nodeProtoId, orbitPos);
							this.CastAndClick(castId);
							this.RecalcNearestNode(snapPos, true);
						}
					}
					this.preview0.transform.position = previewPos;
					this.preview0.transform.rotation = previewRot;
					this.preview0.SetActive(true);
				}
				else
				{
					// On a miss, the cache is cleared as well, so the next hit always rescans.
					this.preview0.transform.position = Vector3.zero;
					this.preview0.transform.rotation = Quaternion.identity;
					this.preview0.SetActive(false);
					this.lastCalcPos = Vector3.zero;
					this.nearestNode = null;
					grid.highlight = true;
				}
			}
			else
			{
				this.preview0.transform.position = Vector3.zero;
				this.preview0.transform.rotation = Quaternion.identity;
				this.preview0.SetActive(false);
				this.lastCalcPos = Vector3.zero;
				this.nearestNode = null;
				UIDysonDrawingGrid grid = (this.layer.drawingGridMode > 0 && this.layer.drawingGridMode < grids.Length) ? grids[this.layer.drawingGridMode] : grids[0];
				grid.highlight = true;
			}
			// Any non-Ok result overrides the materials set above with error materials. A cursor
			// message is shown only while input is not blocked, with one message per condition and
			// none for Ok.
			if (buildCondition != UIDysonBrush_Frame.BuildCondition.Ok)
			{
				this.previewRenderer0.sharedMaterial = this.previewErrMat;
				this.previewRenderer1.sharedMaterial = this.previewErrMat;
				this.previewRenderer2.sharedMaterial = this.previewLineErrMat;
				if (!blocked)
				{
					if (buildCondition == UIDysonBrush_Frame.BuildCondition.OutOfRange)
					{
						this.toolbox.ShowBrushCursorError("超出绘制范围");
					}
					else if (buildCondition == UIDysonBrush_Frame.BuildCondition.TooLong)
					{
						this.toolbox.ShowBrushCursorError("节点距离太远");
					}
					else if (buildCondition == UIDysonBrush_Frame.BuildCondition.Cross)
					{
						this.toolbox.ShowBrushCursorError("框架不能交叉");
					}
					else if (buildCondition == UIDysonBrush_Frame.BuildCondition.TooClose)
					{
						this.toolbox.ShowBrushCursorError("布局太拥挤");
					}
					else if (buildCondition == UIDysonBrush_Frame.BuildCondition.InShell)
					{
						this.toolbox.ShowBrushCursorError("不能位于壳上");
					}
					else if (buildCondition == UIDysonBrush_Frame.BuildCondition.Exist)
					{
						this.toolbox.ShowBrushCursorError("布局重合");
					}
					else if (buildCondition == UIDysonBrush_Frame.BuildCondition.StressExceed)
					{
						this.toolbox.ShowBrushCursorError("超出应力系统");
					}
				}
			}
			// Stored publicly so other code can read the latest result.
			this.condition = buildCondition;
			return;
		}
	}

	/// <summary>
	/// The first click only records the start node. Each later click on a different node builds a
	/// frame from the previous node and advances the chain to it. Clicking the same node again does
	/// nothing.
	/// </summary>
	private void CastAndClick(int castId)
	{
		if (this.prevNodeId == 0)
		{
			this.prevNodeId = castId;
			return;
		}
		if (this.prevNodeId != castId)
		{
			this.layer.NewDysonFrame(this.frameProtoId, this.prevNodeId, castId, this.isEuler);
			this.prevNodeId = castId;
		}
	}

	/// <summary>
	/// Fills all 33 line points along an Elerp or Slerp path, scaled by orbitRadius times 0.00025
	/// and rotated by the layer. Endpoints closer than 1e-5 disable the renderer and zero every
	/// point.
	/// </summary>
	private void SetLineSegs(Vector3 beginn, Vector3 endn)
	{
		bool degenerate = (beginn - endn).sqrMagnitude < 1E-10f;
		this.previewRenderer2.enabled = !degenerate;
		for (int i = 0; i <= 32; i++)
		{
			if (!degenerate)
			{
				float t = (float)i / 32f;
				Vector3 point = this.isEuler ? Maths.Elerp(beginn, endn, t) : Vector3.Slerp(beginn, endn, t);
				point *= this.layer.orbitRadius * 0.00025f;
				this.previewRenderer2.SetPosition(i, this.layer.currentRotation * point);
			}
			else
			{
				this.previewRenderer2.SetPosition(i, Vector3.zero);
			}
		}
	}

	/// <summary>
	/// The projection parameter t is clamped to the range 0 to 1, and the closest point is
	/// normalized back onto the unit sphere before measuring. For example, with begin (1,0,0), end
	/// (0,1,0) and point (0.6,0.8,0): t is 0.6, the closest point (0.4,0.6,0) normalizes to about
	/// (0.555,0.832,0), and the result is about 0.0031. A degenerate segment returns the plain
	/// squared distance to begin.
	/// </summary>
	public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
	{
		Vector3 segment = end - begin;
		float lengthSqr = segment.sqrMagnitude;
		if (lengthSqr < 1E-10f)
		{
			Vector3 offset = point - begin;
			return offset.sqrMagnitude;
		}
		float t = Mathf.Clamp01(Vector3.Dot(point - begin, segment) / lengthSqr);
		Vector3 closest = begin + t * segment;
		closest = closest.normalized - point;
		return closest.sqrMagnitude;
	}

	/// <summary>
	/// Returns the first failing rule in this order: latitude, length, node proximity, InShell for
	/// new endpoints, InShell for the middle of a link between existing nodes, then Exist, TooClose
	/// and Cross against nearby frames. Frames and shells are gathered only from nodes near the
	/// path.
	/// </summary>
	private UIDysonBrush_Frame.BuildCondition CheckCondition(Vector3 beginn, Vector3 endn, int beginId, int endId)
	{
		if (this._tmp_frame_list == null)
		{
			this._tmp_frame_list = new List<DysonFrame>(64);
		}
		this._tmp_frame_list.Clear();
		if (this._tmp_vector_list == null)
		{
			this._tmp_vector_list = new List<Vector3>(5);
		}
		this._tmp_vector_list.Clear();
		if (this._tmp_shell_list == null)
		{
			this._tmp_shell_list = new List<DysonShell>(64);
		}
		this._tmp_shell_list.Clear();
		int maxLatitude = Mathf.RoundToInt(GameMain.history.dysonNodeLatitude);
		// 57.29578 converts radians to degrees. For example, y = 0.5 gives 30°, which exceeds a
		// 20° allowance and yields StressExceed; Clamp01 keeps Asin defined.
		if (Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(beginn.y))) * 57.29578f) > maxLatitude)
		{
			return UIDysonBrush_Frame.BuildCondition.StressExceed;
		}
		if (Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(endn.y))) * 57.29578f) > maxLatitude)
		{
			return UIDysonBrush_Frame.BuildCondition.StressExceed;
		}
		Vector3 delta = endn - beginn;
		float length = delta.magnitude;
		// The length is the chord between unit directions and is compared with kMaxFrameLen.
		if (length > 0.518f)
		{
			return UIDysonBrush_Frame.BuildCondition.TooLong;
		}
		// True when no chain exists yet; end-based closeness and crossing tests are then skipped.
		bool isPoint = length < 1E-05f;
		// This is kMinNodeDist squared: 0.0525² = 0.00275625.
		float minDistSqr = 0.0027562499f;
		float nearRangeSqr = 0.13443033f;
		Vector3 checkPoint = beginn;
		this.GetSegments(beginn, endn);
		int count = this._tmp_vector_list.Count;
		// count / 2 picks the middle vertex; for example, count 3 gives index 1.
		if (count >= 3)
		{
			checkPoint = this._tmp_vector_list[count / 2];
		}
		for (int i = 1; i < this.layer.nodeCursor; i++)
		{
			DysonNode node = this.layer.nodePool[i];
			if (node != null && node.id == i)
			{
				Vector3 nodePos = node.pos.normalized;
				float distBeginSqr = (nodePos - beginn).sqrMagnitude;
				float distEndSqr = (nodePos - endn).sqrMagnitude;
				// Nodes far from both endpoints are skipped. In Euler mode they are still tested
				// when near the middle vertex, since that path can bow away from its ends.
				if (distBeginSqr >= nearRangeSqr && distEndSqr >= nearRangeSqr)
				{
					if (!this.isEuler)
					{
						continue;
					}
					if ((nodePos - checkPoint).sqrMagnitude >= nearRangeSqr)
					{
						continue;
					}
				}
				// The link's own endpoint nodes are excluded; any other node within kMinNodeDist
				// of a path piece gives TooClose.
				if (node.id != beginId && node.id != endId)
				{
					for (int j = 1; j < count; j++)
					{
						if (UIDysonBrush_Frame.PointToSegmentSqr(this._tmp_vector_list[j - 1], this._tmp_vector_list[j], nodePos) < minDistSqr)
						{
							return UIDysonBrush_Frame.BuildCondition.TooClose;
						}
					}
				}
				// Only frames and shells touching nearby nodes are collected, without duplicates,
				// and only these are tested below.
				for (int k = 0; k < node.frames.Count; k++)
				{
					if (!this._tmp_frame_list.Contains(node.frames[k]))
					{
						this._tmp_frame_list.Add(node.frames[k]);
					}
				}
				for (int shellIndex = 0; shellIndex < node.shells.Count; shellIndex++)
				{
					if (!this._tmp_shell_list.Contains(node.shells[shellIndex]))
					{
						this._tmp_shell_list.Add(node.shells[shellIndex]);
					}
				}
			}
		}
		// An id of 0 means that endpoint would be a new node, so it must not lie inside a gathered
		// shell.
		if (beginId == 0)
		{
			for (int shellIndex = 0; shellIndex < this._tmp_shell_list.Count; shellIndex++)
			{
				if (this._tmp_shell_list[shellIndex].IsPointInShell((VectorLF3)beginn))
				{
					return UIDysonBrush_Frame.BuildCondition.InShell;
				}
			}
		}
		if (endId == 0)
		{
			for (int shellIndex = 0; shellIndex < this._tmp_shell_list.Count; shellIndex++)
			{
				if (this._tmp_shell_list[shellIndex].IsPointInShell((VectorLF3)endn))
				{
					return UIDysonBrush_Frame.BuildCondition.InShell;
				}
			}
		}
		// When linking two distinct existing nodes, the middle of the path is tested against
		// shells. The middle path vertex is used when there is one, otherwise the normalized chord
		// midpoint.
		if (beginId != 0 && endId != 0 && beginId != endId)
		{
			checkPoint = Vector3.Lerp(beginn, endn, 0.5f).normalized;
			if (this._tmp_vector_list.Count >= 3)
			{
				checkPoint = this._tmp_vector_list[this._tmp_vector_list.Count / 2];
			}
			Vector3 direction = endn - beginn;
			if (direction.magnitude > 1E-05f)
			{
				for (int shellIndex = 0; shellIndex < this._tmp_shell_list.Count; shellIndex++)
				{
					if (this._tmp_shell_list[shellIndex].IsPointInShell((VectorLF3)checkPoint))
					{
						return UIDysonBrush_Frame.BuildCondition.InShell;
					}
				}
			}
		}
		int lastIndex = 0;
		// Short path pieces are merged. A piece is tested only once its squared length reaches
		// twice minDistSqr or it hits the last vertex, and lastIndex marks where the pending piece
		// starts.
		for (int segIndex = 1; segIndex < count; segIndex++)
		{
			Vector3 segBegin = this._tmp_vector_list[lastIndex];
			Vector3 segEnd = this._tmp_vector_list[segIndex];
			if ((segBegin - segEnd).sqrMagnitude >= minDistSqr * 2f || segIndex >= count - 1)
			{
				lastIndex = segIndex;
				// This is the normal of the great-circle plane through the piece, used by the
				// crossing test.
				Vector3 segNormal = Vector3.Cross(segBegin, segEnd).normalized;
				for (int frameIndex = 0; frameIndex < this._tmp_frame_list.Count; frameIndex++)
				{
					DysonFrame frame = this._tmp_frame_list[frameIndex];
					if (frame != null)
					{
						List<Vector3> segments = frame.GetSegments();
						if (segments != null)
						{
							int lastSeg = segments.Count - 1;
							if (lastSeg > 0)
							{
								// A frame already joining the same two nodes in either direction
								// gives Exist.
								if ((frame.nodeA.id == beginId && frame.nodeB.id == endId) || (frame.nodeB.id == beginId && frame.nodeA.id == endId))
								{
									return UIDysonBrush_Frame.BuildCondition.Exist;
								}
								Vector3 frameBegin = segments[0].normalized;
								Vector3 frameEnd = segments[lastSeg].normalized;
								for (int s = 1; s < segments.Count; s++)
								{
									Vector3 frameSegBegin = segments[s - 1].normalized;
									Vector3 frameSegEnd = segments[s].normalized;
									// These flags mark where the new path starts or ends at one of
									// this frame's nodes, on the frame piece at that node, so
									// touching there is not treated as too close or crossing.
									bool beginAtA = beginId == frame.nodeA.id && (frameSegBegin - frameBegin).sqrMagnitude < minDistSqr && (segBegin - beginn).sqrMagnitude < minDistSqr * 2f;
									bool beginAtB = beginId == frame.nodeB.id && (frameSegEnd - frameEnd).sqrMagnitude < minDistSqr && (segBegin - beginn).sqrMagnitude < minDistSqr * 2f;
									bool endAtA = endId == frame.nodeA.id && (frameSegBegin - frameBegin).sqrMagnitude < minDistSqr && (segEnd - endn).sqrMagnitude < minDistSqr * 2f;
									bool endAtB = endId == frame.nodeB.id && (frameSegEnd - frameEnd).sqrMagnitude < minDistSqr && (segEnd - endn).sqrMagnitude < minDistSqr * 2f;
									if (!beginAtA && !beginAtB && UIDysonBrush_Frame.PointToSegmentSqr(frameSegBegin, frameSegEnd, segBegin) < minDistSqr)
									{
										return UIDysonBrush_Frame.BuildCondition.TooClose;
									}
									if (!isPoint && !endAtA && !endAtB && UIDysonBrush_Frame.PointToSegmentSqr(frameSegBegin, frameSegEnd, segEnd) < minDistSqr)
									{
										return UIDysonBrush_Frame.BuildCondition.TooClose;
									}
									if (!beginAtA && !beginAtB && !endAtA && !endAtB && !isPoint)
									{
										Vector3 frameNormal = Vector3.Cross(frameSegBegin, frameSegEnd).normalized;
										// The pieces cross when each one's endpoints lie on
										// opposite sides of the other's great-circle plane. The
										// -1e-9 margin keeps touching or coplanar pieces from
										// counting.
										if (Vector3.Dot(segBegin, frameNormal) * Vector3.Dot(segEnd, frameNormal) < -1E-09f && Vector3.Dot(frameSegBegin, segNormal) * Vector3.Dot(frameSegEnd, segNormal) < -1E-09f)
										{
											return UIDysonBrush_Frame.BuildCondition.Cross;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// Lists are cleared only on Ok; after an early return they keep their contents until the
		// next call clears them.
		this._tmp_frame_list.Clear();
		this._tmp_shell_list.Clear();
		return UIDysonBrush_Frame.BuildCondition.Ok;
	}

	/// <summary>
	/// Straight mode yields just the two endpoints. Euler mode samples 16 steps and counts the
	/// great-circle pieces needed so every skipped sample stays within 0.013125 of the plane of its
	/// piece. It then emits segCount + 1 points evenly spaced in t, not at the split samples. If
	/// nothing deviates, the list is [beginn, endn].
	/// </summary>
	public void GetSegments(Vector3 beginn, Vector3 endn)
	{
		if (this._tmp_vector_list == null)
		{
			this._tmp_vector_list = new List<Vector3>(5);
		}
		this._tmp_vector_list.Clear();
		if (!this.isEuler)
		{
			this._tmp_vector_list.Add(beginn);
			this._tmp_vector_list.Add(endn);
			return;
		}
		int steps = 16;
		float tolerance = 0.013125f;
		Vector3 anchor = beginn;
		int lastSplit = 0;
		int segCount = 1;
		for (int i = 1; i < steps; i++)
		{
			Vector3 point = Maths.Elerp(beginn, endn, (float)i / (float)steps);
			// A plane through the origin, the anchor and the sample is the great circle joining
			// them.
			Plane plane = new Plane(Vector3.zero, anchor, point);
			for (int j = lastSplit + 1; j < i; j++)
			{
				Vector3 midPoint = Maths.Elerp(beginn, endn, (float)j / (float)steps);
				if (Mathf.Abs(plane.GetDistanceToPoint(midPoint)) > tolerance)
				{
					// On a deviation a new piece starts at the current sample, and later samples
					// are checked only after it.
					anchor = point;
					segCount++;
					lastSplit = i;
					break;
				}
			}
		}
		for (int k = 0; k <= segCount; k++)
		{
			this._tmp_vector_list.Add(Maths.Elerp(beginn, endn, (float)k / (float)segCount));
		}
	}

	private Vector3 lastCalcPos = Vector3.zero;

	/// <summary>
	/// True selects the Elerp path with several pieces; false selects the Slerp path with a single
	/// piece.
	/// </summary>
	public bool isEuler;

	private GameObject preview0;

	private MeshFilter previewMesh0;

	private MeshRenderer previewRenderer0;

	private GameObject preview1;

	private MeshFilter previewMesh1;

	private MeshRenderer previewRenderer1;

	private GameObject preview2;

	private LineRenderer previewRenderer2;

	public Material previewOkMat;

	public Material previewCoverMat;

	public Material previewErrMat;

	public Material previewLineOkMat;

	public Material previewLineErrMat;

	public int frameProtoId;

	public UIDysonBrush_Frame.BuildCondition condition;

	/// <summary>
	/// Zero means no chain; otherwise it holds the id of the node clicked last, which becomes the
	/// start of the next frame.
	/// </summary>
	private int prevNodeId;

	private const float kMaxFrameLen = 0.518f;

	private const float kMinNodeDist = 0.0525f;

	/// <summary>
	/// Set by RecalcNearestNode; null when no node lies within about 0.0715.
	/// </summary>
	private DysonNode nearestNode;

	/// <summary>
	/// Scratch lists reused across calls; each is created on first use and cleared at the start of
	/// every check.
	/// </summary>
	private List<Vector3> _tmp_vector_list;

	private List<DysonFrame> _tmp_frame_list;

	private List<DysonShell> _tmp_shell_list;

	/// <summary>
	/// Ok is the only value that allows a click to build; OutOfRange is the default when the grid
	/// is not hit.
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
		StressExceed
	}
}
