/*
 * Uses the same two-round node, frame and shell picking as the Remove brush, but a mouse press
 * records the hovered object in the public selection fields instead of deleting it. Clicking empty
 * space clears the editor selection. The left button clears all of it, unless LeftControl is held;
 * the right button clears the components first and everything on the next press. After picking,
 * the editor info panel is updated from the fields. Within _OnUpdate, the layer and node fields
 * hold -1 as a marker for "no click this frame" and are restored at the end, so the panel changes
 * only on frames where a click set or cleared the selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDysonBrush_Select : UIDysonBrush
{
	/// <summary>
	/// Persistent selection: ids into the selected layer's pools, with 0 meaning none. A click
	/// leaves at most one of node, frame and shell nonzero.
	/// </summary>
	public int selectedLayerId;
	public int selectedNodeId;
	public int selectedFrameId;
	public int selectedShellId;

	private const float kMaxFrameLen = 0.518f;
	/// <summary>
	/// Node test sphere radius; the next constant is its square, used as the frame-picking distance
	/// limit.
	/// </summary>
	private const float kTestRadius = 0.017f;
	private const float kTestRadius2 = 0.00028900002f;

	/// <summary>
	/// Candidate frames and shells for one layer, cleared after each layer is tested.
	/// </summary>
	private List<DysonFrame> _tmp_frame_list;
	private List<DysonShell> _tmp_shell_list;

	protected override bool _OnInit()
	{
		_tmp_frame_list = new List<DysonFrame>();
		_tmp_shell_list = new List<DysonShell>();
		return true;
	}

	protected override void _OnFree()
	{
		_tmp_frame_list.Clear();
		_tmp_frame_list = null;

		_tmp_shell_list.Clear();
		_tmp_shell_list = null;
	}

	protected override void _OnOpen()
	{
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	/// <summary>
	/// Deselect(false) zeros the selection without notifying the editor panel; the gizmos are then
	/// cleared through their properties.
	/// </summary>
	protected override void _OnClose()
	{
		Deselect(false);
		selectedNodeId = 0;
		selectedFrameId = 0;
		selectedShellId = 0;
		_tmp_frame_list.Clear();
		_tmp_shell_list.Clear();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	protected override void _OnUpdate()
	{
		if (this.dysonSphere == null)
		{
			return;
		}

		UIDysonDrawingGrid[] grids = this.editor.drawingGrids;
		Camera screenCamera = this.editor.screenCamera;

		// The previous layer and node are saved, then set to -1 so the end of the method can tell
		// whether a click assigned a new selection.
		int lastLayerId = this.selectedLayerId;
		int lastNodeId = this.selectedNodeId;
		this.selectedNodeId = -1;
		this.selectedLayerId = -1;

		if (!UIBlockZone.blocked)
		{
			RCHCPU res;
			// These locals shadow the fields inside this block, so hovering alone changes only the
			// gizmos; the fields are written only on a press.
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
				// Scales the ray into the space where unit node directions are the sphere centres;
				// the stored distance is scaled back.
				layerRay.origin /= (float)(layer.orbitRadius * 0.00025);
				for (int j = 1; j < layer.nodeCursor; j++)
				{
					if (layer.nodePool[j] != null && layer.nodePool[j].id == j)
					{
						var direction = layer.currentRotation * layer.nodePool[j].pos.normalized;
						// Only nodes on the near side (negative dot product) within the current
						// closest distance are accepted.
						if (Vector3.Dot(layerRay.direction, direction) < 0f && Phys.RayCastSphere(layerRay.origin, layerRay.direction, closestDist, direction, kTestRadius, out res))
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
					if (grids[0].RayCast(ray, layer.currentRotation, layer.orbitRadius, out hitPoint, true))
					{
						// Only nodes this close to the hit point, by squared distance on the unit
						// sphere, supply candidate frames and shells.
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
			// On a left or right press the hovered object's ids are copied into the fields, with
			// the other two kinds zeroed.
			if (selectedLayerId > 0 && castLayer != null)
			{
				if (selectedNodeId > 0)
				{
					this.castNodeGizmo = castLayer.nodePool[selectedNodeId];
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						this.selectedLayerId = selectedLayerId;
						this.selectedNodeId = selectedNodeId;
						this.selectedFrameId = 0;
						this.selectedShellId = 0;
					}
				}
				else if (selectedFrameId > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = castLayer.framePool[selectedFrameId];
					this.castShellGizmo = null;
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						this.selectedLayerId = selectedLayerId;
						this.selectedNodeId = 0;
						this.selectedFrameId = selectedFrameId;
						this.selectedShellId = 0;
					}
				}
				else if (selectedShellId > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = castLayer.shellPool[selectedShellId];
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						this.selectedLayerId = selectedLayerId;
						this.selectedNodeId = 0;
						this.selectedFrameId = 0;
						this.selectedShellId = selectedShellId;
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
				// Empty-space clicks: a left press without LeftControl zeros every field and
				// clears the whole editor selection. A right press clears only the components if
				// any node, frame or shell is selected, otherwise everything. Holding LeftControl
				// with a left press changes nothing.
				if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.LeftControl))
				{
					this.selectedLayerId = 0;
					this.selectedNodeId = 0;
					this.selectedFrameId = 0;
					this.selectedShellId = 0;
					this.editor.selection.ClearAllSelection();
				}
				else if (Input.GetMouseButtonDown(1))
				{
					var selection = this.editor.selection;
					if (selection.selectedFrames.Count > 0 || selection.selectedNodes.Count > 0 || selection.selectedShells.Count > 0)
					{
						selection.ClearComponentSelection();
					}
					else
					{
						selection.ClearAllSelection();
					}
				}
			}
		}
		else
		{
			this.castNodeGizmo = null;
			this.castFrameGizmo = null;
			this.castShellGizmo = null;
		}

		// Display info
		var selectedLayer = this.dysonSphere.GetLayer(selectedLayerId);
		if (selectedLayerId > 0 && selectedLayer != null)
		{
			if (selectedNodeId > 0)
			{
				this.editor.OnNodeClick(selectedLayer.nodePool[selectedNodeId]);
			}
			else if (selectedFrameId > 0)
			{
				this.editor.OnNodeClick(selectedLayer.framePool[selectedFrameId]);
			}
			else if (selectedShellId > 0)
			{
				this.editor.OnShellClick(selectedLayer.shellPool[selectedShellId]);
			}
			else
			{
				this.editor.OnNodeClick((DysonNode)null);
				this.editor.OnNodeClick((DysonFrame)null);
				this.editor.OnShellClick(null);
			}
		}
		else if (selectedLayerId == 0)
		{
			if (selectedNodeId == 0)
			{
				this.editor.OnNodeClick((DysonNode)null);
			}
			if (selectedFrameId == 0)
			{
				this.editor.OnNodeClick((DysonFrame)null);
			}
			if (selectedShellId == 0)
			{
				this.editor.OnShellClick(null);
			}
		}
		// No click assigned a layer this frame, so the saved layer and node are put back, undoing
		// the -1 marker.
		if (this.selectedLayerId == -1)
		{
			this.selectedLayerId = lastLayerId;
			this.selectedNodeId = lastNodeId;
		}
	}

	/// <summary>
	/// Zeros the whole selection; callback also clears the editor's node, frame and shell info
	/// panel.
	/// </summary>
	public void Deselect(bool callback)
	{
		this.selectedLayerId = 0;
		this.selectedNodeId = 0;
		this.selectedFrameId = 0;
		this.selectedShellId = 0;
		if (callback)
		{
			this.editor.OnNodeClick((DysonNode)null);
			this.editor.OnNodeClick((DysonFrame)null);
			this.editor.OnShellClick(null);
		}
	}

	/// <summary>
	/// Squared distance from point to the chord between two unit vectors, after the clamped chord
	/// point is normalized back onto the unit sphere; a near-zero chord returns the distance to
	/// begin.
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
	/// Moves state 1u from the previous hovered object to the new one; without a dysonSphere only
	/// the stored reference changes.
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
				if (_castNodeGizmo != null) 
				{ 
					this.dysonSphere.UpdateStates(_castNodeGizmo, 1u, false, true); 
				}
				if (value != null) 
				{ 
					this.dysonSphere.UpdateStates(value, 1u, true, false); 
				}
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
				if (_castFrameGizmo != null) 
				{ 
					this.dysonSphere.UpdateStates(_castFrameGizmo, 1u, false, true); 
				}
				if (value != null) 
				{ 
					this.dysonSphere.UpdateStates(value, 1u, true, false); 
				}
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

				if (_castShellGizmo != null) 
				{ 
					this.dysonSphere.UpdateStates(_castShellGizmo, 1u, false, true); 
				}
				if (value != null) 
				{ 
					this.dysonSphere.UpdateStates(value, 1u, true, false); 
				}
			}
			_castShellGizmo = value;
		}
	}

	/// <summary>
	/// Clears the hover highlights when the sphere changes, leaving the selection fields as they
	/// are.
	/// </summary>
	public override void OnDysonSphereChange()
	{
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

}
