/*
 * Picks the Dyson sphere node, frame or shell under the mouse, highlights it through the three
 * cast gizmo properties, and deletes it when the mouse button is pressed. _OnUpdate searches in
 * two rounds. The first round checks front-facing hits on layers from the end of layersSorted to
 * the start. The second round runs only if nothing was found and the far side is shown, and checks
 * back-facing hits from the start. Within a layer a node hit wins over a frame near the grid hit
 * point, which wins over a shell containing that point. The delete methods remove dependent frames
 * and shells before the picked object, then clear the gizmos and the editor info panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDysonBrush_Remove : UIDysonBrush
{
	private const float kMaxFrameLen = 0.518f;
	/// <summary>
	/// Radius of the test sphere placed on each node direction for the node ray cast, in the
	/// layer's scaled space.
	/// </summary>
	private const float kTestRadius = 0.017f;
	/// <summary>
	/// Square of kTestRadius (0.017 × 0.017 = 0.000289); frame picking starts with this as its
	/// squared-distance limit, so a segment must pass within 0.017 of the hit point on the unit
	/// sphere.
	/// </summary>
	private const float kTestRadius2 = 0.00028900002f;

	/// <summary>
	/// Scratch lists filled with candidate frames and shells for one layer during picking, then
	/// emptied before the next layer or frame.
	/// </summary>
	private List<DysonFrame> _tmp_frame_list;
	private List<DysonShell> _tmp_shell_list;
	/// <summary>
	/// Shell ids collected by DeleteSelectedFrame before any of them are removed.
	/// </summary>
	private List<int> _del_shell_list;

	protected override bool _OnInit()
	{
		_tmp_frame_list = new List<DysonFrame>();
		_tmp_shell_list = new List<DysonShell>();
		_del_shell_list = new List<int>();
		return true;
	}

	/// <summary>
	/// The lists are cleared and dropped here, so _OnInit must run again before the brush is opened
	/// or updated.
	/// </summary>
	protected override void _OnFree()
	{
		_tmp_frame_list.Clear();
		_tmp_frame_list = null;

		_tmp_shell_list.Clear();
		_tmp_shell_list = null;

		_del_shell_list.Clear();
		_del_shell_list = null;
	}

	/// <summary>
	/// Assigning null through the properties removes the highlight state from any previous target,
	/// not just the stored reference.
	/// </summary>
	protected override void _OnOpen()
	{
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		if (this.editor != null)
		{
			this.editor.selection.ClearComponentSelection();
		}
	}

	/// <summary>
	/// The casts pick between the node and frame overloads of OnNodeClick, so both kinds of info
	/// are cleared along with the shell info.
	/// </summary>
	protected override void _OnClose()
	{
		this.editor.OnNodeClick((DysonNode)null);
		this.editor.OnNodeClick((DysonFrame)null);
		this.editor.OnShellClick(null);
		_tmp_frame_list.Clear();
		_tmp_shell_list.Clear();
		_del_shell_list.Clear();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;

	}

	/// <summary>
	/// Runs once per frame while the brush is open; a right button press switches to the Select
	/// brush and returns before any picking.
	/// </summary>
	protected override void _OnUpdate()
	{
		if (Input.GetMouseButtonDown(1))
		{
			this.editor.brushMode = UIDysonEditor.EBrushMode.Select;
			return;
		}

		UIDysonDrawingGrid[] grids = this.editor.drawingGrids;
		Camera screenCamera = this.editor.screenCamera;
		// While the pointer is over a blocking UI zone nothing is picked and all highlights are
		// cleared in the else branch.
		if (!UIBlockZone.blocked)
		{
			UICursor.SetCursor(ECursor.Delete);
			RCHCPU res;
			// closestDist shrinks to each accepted node hit distance, so a later node replaces the
			// current one only if it is nearer; ids of 0 mean nothing has been found, since pool
			// slots start at 1.
			float closestDist = 20000f;
			int selectedLayerId = 0;
			int selectedNodeId = 0;
			int selectedFrameId = 0;
			int selectedShellId = 0;
			DysonSphereLayer castLayer = null;

			// The first round, check front face shells
			for (int i = dysonSphere.layersSorted.Length - 1; i >= 0; i--)
			{
				DysonSphereLayer layer = dysonSphere.layersSorted[i];
				if (layer == null)
				{
					continue;
				}
				if (!editor.IsRender(layer.id, false, true))
				{
					continue;
				}
				int layerId = layer.id;
				Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
				Ray layerRay = ray;
				// Dividing the origin by orbitRadius * 0.00025 puts the ray where the unit node
				// directions can serve as sphere centres; the hit distance is multiplied back by
				// the same factor when stored, so closestDist stays comparable between layers.
				layerRay.origin /= (float)(layer.orbitRadius * 0.00025);
				for (int j = 1; j < layer.nodeCursor; j++)
				{
					// A slot counts only when it is non-null and its id matches its index; other
					// slots are skipped.
					if (layer.nodePool[j] != null && layer.nodePool[j].id == j)
					{
						var direction = layer.currentRotation * layer.nodePool[j].pos.normalized;
						// A negative dot product keeps nodes whose direction points back toward
						// the ray, which are on the near side; closestDist is passed as the
						// maximum ray distance.
						if (Vector3.Dot(layerRay.direction, direction) < 0f && Phys.RayCastSphere(layerRay.origin, layerRay.direction, closestDist, direction, kTestRadius, out res))
						{
							closestDist = res.dist * (float)(layer.orbitRadius * 0.00025);
							selectedNodeId = j;
							selectedLayerId = layerId;
							castLayer = layer;
						}
					}
				}
				// Frames and shells are tested only when no node was hit, which gives nodes
				// priority.
				if (selectedNodeId == 0)
				{
					_tmp_frame_list.Clear();
					_tmp_shell_list.Clear();
					Vector3 hitPoint;
					// The grid cast gives hitPoint on the unit sphere in the layer's frame,
					// comparable with the normalized node positions; true selects the front-side
					// hit.
					if (grids[0].RayCast(ray, layer.currentRotation, layer.orbitRadius, out hitPoint, true))
					{
						// Only nodes whose unit position is within this squared distance of the
						// hit point contribute candidates, which keeps the segment tests local.
						double maxLen2 = 0.16099441051483154;
						for (int j = 1; j < layer.nodeCursor; j++)
						{
							DysonNode node = layer.nodePool[j];
							if (node != null && node.id == j)
							{
								Vector3 d = layer.nodePool[j].pos.normalized - hitPoint;
								if (d.sqrMagnitude < maxLen2)
								{
									List<DysonFrame> frames = node.frames;
									for (int k = 0; k < frames.Count; k++)
									{
										// Contains prevents duplicates, because a frame is listed
										// on both of its end nodes and a shell on every node it
										// touches.
										if (!_tmp_frame_list.Contains(frames[k]))
										{
											_tmp_frame_list.Add(frames[k]);
										}
									}
									List<DysonShell> shells = node.shells;
									for (int k = 0; k < shells.Count; k++)
									{
										if (!_tmp_shell_list.Contains(shells[k]))
										{
											_tmp_shell_list.Add(shells[k]);
										}
									}
								}
							}
						}

						float minDist2 = kTestRadius2;
						DysonFrame frame = null;
						DysonShell shell = null;
						// Every segment of every candidate is tested, and the nearest one under
						// the current limit wins.
						foreach (var tmpFrame in _tmp_frame_list)
						{
							List<Vector3> segments = tmpFrame.GetSegments();
							for (int j = 0; j < segments.Count - 1; j++)
							{
								// Segment points are normalized so the distance is measured
								// against hitPoint on the unit sphere.
								Vector3 begin = segments[j].normalized;
								Vector3 end = segments[j + 1].normalized;
								float dist = PointToSegmentSqr(begin, end, hitPoint);
								if (dist < minDist2)
								{
									minDist2 = dist;
									frame = tmpFrame;
								}
							}
						}
						if (frame != null)
						{
							selectedFrameId = frame.id;
							selectedLayerId = layerId;
							castLayer = layer;
						}
						else
						{
							// Shells are tested only when no frame was close enough, and the first
							// shell containing the point is taken.
							foreach (var tmpShell in _tmp_shell_list)
							{
								// The point is scaled by orbitRadius before the test, back into
								// the layer's own units.
								if (tmpShell.IsPointInShell((VectorLF3)(hitPoint * layer.orbitRadius)))
								{
									shell = tmpShell;
									break;
								}
							}
							if (shell != null)
							{
								selectedShellId = shell.id;
								selectedLayerId = layerId;
								castLayer = layer;
							}
						}
					}
					_tmp_frame_list.Clear();
					_tmp_shell_list.Clear();
				}
				if (castLayer != null)
				{
					// We've found a castLayer, break here
					break;
				}
			}
			// The second round, check back face shells
			if (castLayer == null && !UIDysonEditor.hideFarSide)
			{
				for (int i = 0; i < dysonSphere.layersSorted.Length; i++)
				{
					DysonSphereLayer layer = dysonSphere.layersSorted[i];
					if (layer == null)
					{
						continue;
					}
					if (!editor.IsRender(layer.id, false, true))
					{
						continue;
					}
					int layerId = layer.id;
					Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
					Ray layerRay = ray;
					layerRay.origin /= (float)(layer.orbitRadius * 0.00025);
					for (int j = 1; j < layer.nodeCursor; j++)
					{
						if (layer.nodePool[j] != null && layer.nodePool[j].id == j)
						{
							var direction = layer.currentRotation * layer.nodePool[j].pos.normalized;
							if (Vector3.Dot(layerRay.direction, direction) > 0f && Phys.RayCastSphere(layerRay.origin, layerRay.direction, closestDist, direction, kTestRadius, out res))
							{
								closestDist = res.dist * (float)(layer.orbitRadius * 0.00025);
								selectedNodeId = j;
								selectedLayerId = layerId;
								castLayer = layer;
							}
						}
					}
					if (selectedNodeId == 0)
					{
						_tmp_frame_list.Clear();
						_tmp_shell_list.Clear();
						Vector3 hitPoint;
						if (grids[0].RayCast(ray, layer.currentRotation, layer.orbitRadius, out hitPoint, false))
						{
							double maxLen2 = 0.16099441051483154;
							for (int j = 1; j < layer.nodeCursor; j++)
							{
								DysonNode node = layer.nodePool[j];
								if (node != null && node.id == j)
								{
									Vector3 d = layer.nodePool[j].pos.normalized - hitPoint;
									if (d.sqrMagnitude < maxLen2)
									{
										List<DysonFrame> frames = node.frames;
										for (int k = 0; k < frames.Count; k++)
										{
											if (!_tmp_frame_list.Contains(frames[k]))
											{
												_tmp_frame_list.Add(frames[k]);
											}
										}
										List<DysonShell> shells = node.shells;
										for (int k = 0; k < shells.Count; k++)
										{
											if (!_tmp_shell_list.Contains(shells[k]))
											{
												_tmp_shell_list.Add(shells[k]);
											}
										}
									}
								}
							}
							float minDist2 = kTestRadius2;
							DysonFrame frame = null;
							DysonShell shell = null;
							foreach (var tmpFrame in _tmp_frame_list)
							{
								List<Vector3> segments = tmpFrame.GetSegments();
								for (int j = 0; j < segments.Count - 1; j++)
								{
									Vector3 begin = segments[j].normalized;
									Vector3 end = segments[j + 1].normalized;
									float dist = PointToSegmentSqr(begin, end, hitPoint);
									if (dist < minDist2)
									{
										minDist2 = dist;
										frame = tmpFrame;
									}
								}
							}
							if (frame != null)
							{
								selectedFrameId = frame.id;
								selectedLayerId = layerId;
								castLayer = layer;
							}
							else
							{
								foreach (var tmpShell in _tmp_shell_list)
								{
									if (tmpShell.IsPointInShell((VectorLF3)(hitPoint * layer.orbitRadius)))
									{
										shell = tmpShell;
										break;
									}
								}
								if (shell != null)
								{
									selectedShellId = shell.id;
									selectedLayerId = layerId;
									castLayer = layer;
								}
							}
						}
						_tmp_frame_list.Clear();
						_tmp_shell_list.Clear();
					}
					if (castLayer != null)
					{
						// We've found a castLayer, break here
						break;
					}
				}
			}
			// Exactly one kind of object is highlighted and the rest are cleared; the cursor
			// message is formatted with the layer id and the object id.
			if (selectedLayerId > 0 && castLayer != null)
			{
				if (selectedNodeId > 0)
				{
					this.castNodeGizmo = castLayer.nodePool[selectedNodeId];
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
					toolbox.ShowBrushCursorError(
						string.Format(
							Localization.Translate("删除节点号"),
							selectedLayerId,
							selectedNodeId));
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						DeleteSelectedNode(selectedLayerId, selectedNodeId);
					}
				}
				else if (selectedFrameId > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = castLayer.framePool[selectedFrameId];
					this.castShellGizmo = null;
					toolbox.ShowBrushCursorError(
						string.Format(
							Localization.Translate("删除框架号"),
							selectedLayerId,
							selectedFrameId));
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						DeleteSelectedFrame(selectedLayerId, selectedFrameId);
					}
				}
				else if (selectedShellId > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = castLayer.shellPool[selectedShellId];
					toolbox.ShowBrushCursorError(
						string.Format(
							Localization.Translate("删除壳面号"),
							selectedLayerId,
							selectedShellId));
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						DeleteSelectedShell(selectedLayerId, selectedShellId);
					}
				}
				else
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
				}
			}
			else
			{
				this.castNodeGizmo = null;
				this.castFrameGizmo = null;
				this.castShellGizmo = null;
			}
		}
		else
		{
			this.castNodeGizmo = null;
			this.castFrameGizmo = null;
			this.castShellGizmo = null;
		}
	}

	/// <summary>
	/// The layer is looked up by id, so stale ids or ids of 0 leave the sphere unchanged but still
	/// clear the panel and the gizmos.
	/// </summary>
	public void DeleteSelectedNode(int selectedLayerId, int selectedNodeId)
	{
		var layer = dysonSphere.GetLayer(selectedLayerId);
		if (selectedNodeId > 0 && selectedLayerId > 0 && layer != null)
		{
			DysonNode node = layer.nodePool[selectedNodeId];
			if (node != null)
			{
				// Each pass removes element 0, so the loops end only if removal detaches the frame
				// or shell from the node; the shared counter caps both loops at about 4096 passes
				// and asserts if the cap is hit.
				int dummy = 0;
				while (node.frames.Count > 0)
				{
					layer.RemoveDysonFrame(node.frames[0].id);
					if (dummy++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				while (node.shells.Count > 0)
				{
					layer.RemoveDysonShell(node.shells[0].id);
					if (dummy++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				// Read before RemoveDysonNode, and the scenario is notified only when sp equals
				// spMax.
				bool othersHaveSp = node.sp == node.spMax;
				layer.RemoveDysonNode(node.id);
				if (othersHaveSp)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonNode();
				}
			}
		}
		this.editor.OnNodeClick((DysonNode)null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	public void DeleteSelectedFrame(int selectedLayerId, int selectedFrameId)
	{
		var layer = dysonSphere.GetLayer(selectedLayerId);
		if (selectedFrameId > 0 && selectedLayerId > 0 && layer != null)
		{
			DysonFrame frame = layer.framePool[selectedFrameId];
			if (frame != null)
			{
				// Shells on either end node that include this frame are gathered by id first, with
				// duplicates skipped, because a shell can be on both nodes; they are removed
				// outside the loops over the node shell lists.
				_del_shell_list.Clear();
				List<DysonShell> shellsA = frame.nodeA.shells;
				List<DysonShell> shellsB = frame.nodeB.shells;
				foreach (var shellA in shellsA)
				{
					if (shellA.frames.Contains(frame) && !_del_shell_list.Contains(shellA.id))
					{
						_del_shell_list.Add(shellA.id);
					}
				}
				foreach (var shellB in shellsB)
				{
					if (shellB.frames.Contains(frame) && !_del_shell_list.Contains(shellB.id))
					{
						_del_shell_list.Add(shellB.id);
					}
				}
				foreach (var shellId in _del_shell_list)
				{
					layer.RemoveDysonShell(shellId);
				}
				// Read before removal; for example spA = 15 and spB = 6 give 21, which triggers
				// the notification, while 10 + 10 does not.
				bool othersHaveSp = frame.spA + frame.spB > 20;
				layer.RemoveDysonFrame(frame.id);
				if (othersHaveSp)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonFrame();
				}
				_del_shell_list.Clear();
			}
		}
		this.editor.OnNodeClick((DysonFrame)null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	public void DeleteSelectedShell(int selectedLayerId, int selectedShellId)
	{
		var layer = dysonSphere.GetLayer(selectedLayerId);
		if (selectedShellId > 0 && selectedLayerId > 0 && layer != null)
		{
			DysonShell shell = layer.shellPool[selectedShellId];
			if (shell != null)
			{
				// The scenario is notified only for shells with cellPoint above 20, read before
				// the shell is removed.
				bool othersHaveSp = shell.cellPoint > 20;
				layer.RemoveDysonShell(shell.id);
				if (othersHaveSp)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonShell();
				}
			}
		}
		this.editor.OnShellClick(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	/// <summary>
	/// Squared distance from point to a chord between two unit vectors, measured to the chord point
	/// pushed back onto the unit sphere. For example, begin (1,0,0), end (0,1,0) and point
	/// (0.7071,0.7071,0) give t = 1/2, p = (0.5,0.5,0), which normalizes to the point itself, so
	/// the result is 0. t is clamped, so the ends cap the segment, and a near-zero chord falls back
	/// to the distance to begin.
	/// </summary>
	public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
	{
		Vector3 d = end - begin;
		float d2 = d.sqrMagnitude;
		if (d2 < 1e-10)
		{
			Vector3 p = point - begin;
			return p.sqrMagnitude;
		}
		else
		{
			float t = Mathf.Clamp01(Vector3.Dot(point - begin, d) / d2);
			Vector3 p = begin + t * d;
			p = p.normalized - point;
			return p.sqrMagnitude;
		}
	}

	// Gizmos start

	private DysonNode _castNodeGizmo;
	/// <summary>
	/// The setter unsets state 4u on the old target and sets it on the new one; this brush uses 4u
	/// where the Select brush uses 1u. With no dysonSphere only the field changes, so callers clear
	/// through this property rather than the field.
	/// </summary>
	public DysonNode castNodeGizmo
	{
		get
		{
			return _castNodeGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (_castNodeGizmo != null) { this.dysonSphere.UpdateStates(_castNodeGizmo, 4u, false, true); }
				if (value != null) { this.dysonSphere.UpdateStates(value, 4u, true, false); }
			}
			_castNodeGizmo = value;
		}
	}

	private DysonFrame _castFrameGizmo;
	public DysonFrame castFrameGizmo
	{
		get
		{
			return _castFrameGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (_castFrameGizmo != null) { this.dysonSphere.UpdateStates(_castFrameGizmo, 4u, false, true); }
				if (value != null) { this.dysonSphere.UpdateStates(value, 4u, true, false); }
			}
			_castFrameGizmo = value;
		}
	}

	private DysonShell _castShellGizmo;
	public DysonShell castShellGizmo
	{
		get
		{
			return _castShellGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{

				if (_castShellGizmo != null) { this.dysonSphere.UpdateStates(_castShellGizmo, 4u, false, true); }
				if (value != null) { this.dysonSphere.UpdateStates(value, 4u, true, false); }
			}
			_castShellGizmo = value;
		}
	}

	/// <summary>
	/// Highlights tied to the previous sphere are dropped after the base handling runs.
	/// </summary>
	public override void OnDysonSphereChange()
	{
		base.OnDysonSphereChange();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}


}
