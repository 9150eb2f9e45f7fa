/*
 * Holds the Dyson sphere editor's selection for one viewed star: layers and swarm orbits as
 * bitmasks keyed by id, and nodes, frames and shells as lists. Click handlers read the left shift
 * key to choose between toggling one item and replacing the whole selection. Changes made with
 * notify set end in NotifySelectionChange. While any component is selected, that call rebuilds the
 * layer bits from the components' layer ids and drops the orbit bits before firing
 * onSelectionChange. Init must run before use; after Free the per-component add, remove, clear and
 * click methods return early because their lists are null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DESelection
{
	/// <summary>
	/// Starts with nothing selected. The two private lists are scratch buffers that the
	/// selectedLayers and selectedSwarmOrbitIds getters refill on every read.
	/// </summary>
	public void Init()
	{
		this.layerSelection = 0;
		this.swarmOrbitSelection = 0;
		this.selectedNodes = new List<DysonNode>();
		this.selectedFrames = new List<DysonFrame>();
		this.selectedShells = new List<DysonShell>();
		this._selectedLayers = new List<DysonSphereLayer>();
		this._selectedSwarmOrbitIds = new List<int>();
	}

	/// <summary>
	/// Clears every selection without notifying and then drops the lists.
	/// </summary>
	public void Free()
	{
		this.ClearSwarmOrbitSelection(false);
		this.ClearLayerSelection(false);
		this.ClearNodeSelection(false);
		this.ClearFrameSelection(false);
		this.ClearShellSelection(false);
		this.layerSelection = 0;
		this.swarmOrbitSelection = 0;
		this.selectedNodes = null;
		this.selectedFrames = null;
		this.selectedShells = null;
		this._selectedLayers = null;
		this._selectedSwarmOrbitIds = null;
	}

	/// <summary>
	/// Layer bits are derived state while components are selected: SyncLayerSelection replaces them
	/// with the layers the components sit on, so a lone shell on layer 4 leaves only bit 4 set.
	/// With no components selected, the layer and orbit bits stay as they are.
	/// </summary>
	public void NotifySelectionChange()
	{
		if (this.selectedNodes.Count > 0 || this.selectedFrames.Count > 0 || this.selectedShells.Count > 0)
		{
			this.SyncLayerSelection();
		}
		// Listener exceptions are caught and logged, so a failing handler does not propagate out
		// of the code that changed the selection.
		try
		{
			Action action = this.onSelectionChange;
			if (action != null)
			{
				action();
			}
		}
		catch (Exception arg)
		{
			Debug.LogError("DE Selection Change Call Back Error: \r\n" + arg);
		}
	}

	public void NotifyDysonShpereChange()
	{
		try
		{
			Action action = this.onViewStarChange;
			if (action != null)
			{
				action();
			}
		}
		catch (Exception arg)
		{
			Debug.LogError("DE DysonSphere Change Call Back Error: \r\n" + arg);
		}
	}

	/// <summary>
	/// The selection is cleared first, with its notification, so components of the old sphere are
	/// dropped before the view switches. The sphere is then fetched from game data by star index,
	/// or set to null for no star, and the view-star callback fires last.
	/// </summary>
	public void SetViewStar(StarData starData)
	{
		this.ClearAllSelection();
		this.viewStar = starData;
		if (starData != null)
		{
			this.viewDysonSphere = GameMain.data.CreateDysonSphere(starData.index);
		}
		else
		{
			this.viewDysonSphere = null;
		}
		this.NotifyDysonShpereChange();
	}

	/// <summary>
	/// Refills the shared scratch list on every read by testing ids 1 through 10 against the
	/// bitmask and mapping each set id through layersIdBased. A list kept from an earlier read
	/// changes on the next read. Returns an empty list when no sphere is viewed.
	/// </summary>
	public List<DysonSphereLayer> selectedLayers
	{
		get
		{
			this._selectedLayers.Clear();
			if (this.viewDysonSphere == null)
			{
				return this._selectedLayers;
			}
			for (int i = 1; i <= 10; i++)
			{
				if (this.IsLayerSelected(i))
				{
					this._selectedLayers.Add(this.viewDysonSphere.layersIdBased[i]);
				}
			}
			return this._selectedLayers;
		}
	}

	/// <summary>
	/// Null unless exactly one layer is selected; each access to selectedLayers rebuilds the list.
	/// </summary>
	public DysonSphereLayer singleSelectedLayer
	{
		get
		{
			if (this.selectedLayers.Count != 1)
			{
				return null;
			}
			return this.selectedLayers[0];
		}
	}

	/// <summary>
	/// With shift held, a selected layer is removed along with its components. An unselected layer
	/// is added only if no swarm orbit is selected; otherwise the click does nothing. Without
	/// shift, everything is cleared first. Clicking the sole selected layer leaves nothing
	/// selected, while clicking a layer that was one of several reduces the selection to that
	/// layer.
	/// </summary>
	public void OnLayerButtonClick(int id)
	{
		bool flag = this.IsLayerSelected(id);
		if (Input.GetKey(KeyCode.LeftShift))
		{
			if (flag)
			{
				this.RemoveLayerSelection(id, true);
				return;
			}
			if (this.selectedSwarmOrbitIds.Count <= 0)
			{
				this.AddLayerSelection(id, true);
				return;
			}
		}
		else
		{
			bool flag2 = this.selectedLayers.Count > 1;
			this.ClearSwarmOrbitSelection(false);
			this.ClearLayerSelection(false);
			this.ClearNodeSelection(false);
			this.ClearFrameSelection(false);
			this.ClearShellSelection(false);
			// After the clears the bit is already zero, so RemoveLayerSelection here serves only
			// to send the notification.
			if (flag && !flag2)
			{
				this.RemoveLayerSelection(id, true);
				return;
			}
			this.AddLayerSelection(id, true);
		}
	}

	public bool IsLayerSelected(int id)
	{
		// Layer id n maps to bit n, so layer 3 is tested against 1 << 3 = 8. Bit 0 is never read
		// by selectedLayers.
		return (this.layerSelection & 1 << id) > 0;
	}

	public void AddLayerSelection(int id, bool notify = true)
	{
		this.layerSelection |= 1 << id;
		if (notify)
		{
			this.NotifySelectionChange();
		}
	}

	/// <summary>
	/// Also drops selected nodes, frames and shells whose layerId matches. Unlike
	/// AddLayerSelection, it does not notify by default.
	/// </summary>
	public void RemoveLayerSelection(int id, bool notify = false)
	{
		this.layerSelection &= ~(1 << id);
		this.ClearNodeSelectionOnLayer(id);
		this.ClearFrameSelectionOnLayer(id);
		this.ClearShellSelectionOnLayer(id);
		if (notify)
		{
			this.NotifySelectionChange();
		}
	}

	public void ClearLayerSelection(bool notify = false)
	{
		this.layerSelection = 0;
		if (notify)
		{
			this.NotifySelectionChange();
		}
	}

	/// <summary>
	/// Tests ids 0 through 20 and refills the shared scratch list, so, as with selectedLayers, the
	/// returned list is only valid until the next read.
	/// </summary>
	public List<int> selectedSwarmOrbitIds
	{
		get
		{
			this._selectedSwarmOrbitIds.Clear();
			for (int i = 0; i <= 20; i++)
			{
				if (this.IsSwarmOrbitSelected(i))
				{
					this._selectedSwarmOrbitIds.Add(i);
				}
			}
			return this._selectedSwarmOrbitIds;
		}
	}

	/// <summary>
	/// Mirrors OnLayerButtonClick with layers and orbits swapped: shift adds an orbit only while no
	/// layer is selected. AddSwarmOrbitSelection always notifies.
	/// </summary>
	public void OnSwarmOrbitButtonClick(int id)
	{
		bool flag = this.IsSwarmOrbitSelected(id);
		if (Input.GetKey(KeyCode.LeftShift))
		{
			if (flag)
			{
				this.RemoveSwarmOrbitSelection(id, true);
				return;
			}
			if (this.selectedLayers.Count <= 0)
			{
				this.AddSwarmOrbitSelection(id);
				return;
			}
		}
		else
		{
			bool flag2 = this.selectedSwarmOrbitIds.Count > 1;
			this.ClearSwarmOrbitSelection(false);
			this.ClearLayerSelection(false);
			this.ClearNodeSelection(false);
			this.ClearFrameSelection(false);
			this.ClearShellSelection(false);
			if (flag && !flag2)
			{
				this.RemoveSwarmOrbitSelection(id, true);
				return;
			}
			this.AddSwarmOrbitSelection(id);
		}
	}

	public bool IsSwarmOrbitSelected(int id)
	{
		// Orbit id n uses bit n, so orbit 0 is the value 1 and orbit 5 is 32.
		return (this.swarmOrbitSelection & 1 << id) > 0;
	}

	public void AddSwarmOrbitSelection(int id)
	{
		this.swarmOrbitSelection |= 1 << id;
		this.NotifySelectionChange();
	}

	public void RemoveSwarmOrbitSelection(int id, bool notify = false)
	{
		this.swarmOrbitSelection &= ~(1 << id);
		if (notify)
		{
			this.NotifySelectionChange();
		}
	}

	public void ClearSwarmOrbitSelection(bool notify = false)
	{
		this.swarmOrbitSelection = 0;
		if (notify)
		{
			this.NotifySelectionChange();
		}
	}

	public bool hasComponentSelection
	{
		get
		{
			return this.selectedNodes.Count > 0 || this.selectedFrames.Count > 0 || this.selectedShells.Count > 0;
		}
	}

	/// <summary>
	/// A null node clears only the node list. Without shift, orbits and all component lists are
	/// cleared but layer bits are kept. If the node was the only one selected, the click just
	/// deselects it and notifies; otherwise the node becomes the sole selection. IsNodeSelected is
	/// read before the clears so it reflects the earlier state.
	/// </summary>
	public void OnNodeClick(DysonNode node)
	{
		if (this.selectedNodes == null)
		{
			return;
		}
		bool flag = this.IsNodeSelected(node);
		if (node == null)
		{
			this.ClearNodeSelection(true);
			return;
		}
		if (Input.GetKey(KeyCode.LeftShift))
		{
			if (this.selectedNodes.Contains(node))
			{
				this.RemoveNodeSelection(node, true);
				return;
			}
			this.AddNodeSelection(node);
		}
		else
		{
			bool flag2 = this.selectedNodes.Count > 1;
			this.ClearSwarmOrbitSelection(false);
			this.ClearNodeSelection(false);
			this.ClearFrameSelection(false);
			this.ClearShellSelection(false);
			if (flag && !flag2)
			{
				this.NotifySelectionChange();
				return;
			}
			this.AddNodeSelection(node);
		}
	}

	/// <summary>
	/// Needs exactly one selected layer. Each newly added node fires its own notification, and
	/// already selected nodes are skipped silently.
	/// </summary>
	public void SelectAllNode()
	{
		if (this.singleSelectedLayer == null)
		{
			return;
		}
		for (int i = 0; i < this.singleSelectedLayer.nodePool.Length; i++)
		{
			if (this.singleSelectedLayer.nodePool[i] != null)
			{
				this.AddNodeSelection(this.singleSelectedLayer.nodePool[i]);
			}
		}
	}

	public bool IsNodeSelected(DysonNode node)
	{
		return this.selectedNodes != null && this.selectedNodes.Contains(node);
	}

	/// <summary>
	/// Duplicates are ignored and send no notification; a new node always notifies.
	/// </summary>
	public void AddNodeSelection(DysonNode node)
	{
		if (this.selectedNodes == null)
		{
			return;
		}
		if (!this.selectedNodes.Contains(node))
		{
			this.selectedNodes.Add(node);
			this.NotifySelectionChange();
		}
	}

	public void RemoveNodeSelection(DysonNode node, bool notify = false)
	{
		if (this.selectedNodes == null)
		{
			return;
		}
		if (this.selectedNodes.Contains(node))
		{
			this.selectedNodes.Remove(node);
			if (notify)
			{
				this.NotifySelectionChange();
			}
		}
	}

	/// <summary>
	/// Notifies only if the list was non-empty, so clearing an empty selection is silent even with
	/// notify set.
	/// </summary>
	public void ClearNodeSelection(bool notify = false)
	{
		if (this.selectedNodes == null)
		{
			return;
		}
		if (this.selectedNodes.Count > 0)
		{
			this.selectedNodes.Clear();
			if (notify)
			{
				this.NotifySelectionChange();
			}
		}
	}

	public void ClearNodeSelectionOnLayer(int layerId)
	{
		if (this.selectedNodes == null)
		{
			return;
		}
		// Iterates from the end so RemoveAt does not shift unvisited items past the index. No
		// notification is sent.
		for (int i = this.selectedNodes.Count - 1; i >= 0; i--)
		{
			if (this.selectedNodes[i].layerId == layerId)
			{
				this.selectedNodes.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Same rules as OnNodeClick, applied to frames.
	/// </summary>
	public void OnFrameClick(DysonFrame frame)
	{
		if (this.selectedFrames == null)
		{
			return;
		}
		bool flag = this.IsFrameSelected(frame);
		if (frame == null)
		{
			this.ClearFrameSelection(true);
			return;
		}
		if (Input.GetKey(KeyCode.LeftShift))
		{
			if (this.selectedFrames.Contains(frame))
			{
				this.RemoveFrameSelection(frame, true);
				return;
			}
			this.AddFrameSelection(frame);
		}
		else
		{
			bool flag2 = this.selectedFrames.Count > 1;
			this.ClearSwarmOrbitSelection(false);
			this.ClearNodeSelection(false);
			this.ClearFrameSelection(false);
			this.ClearShellSelection(false);
			if (flag && !flag2)
			{
				this.NotifySelectionChange();
				return;
			}
			this.AddFrameSelection(frame);
		}
	}

	/// <summary>
	/// Same rules as SelectAllNode, using the layer's frame pool.
	/// </summary>
	public void SelectAllFrame()
	{
		if (this.singleSelectedLayer == null)
		{
			return;
		}
		for (int i = 0; i < this.singleSelectedLayer.framePool.Length; i++)
		{
			if (this.singleSelectedLayer.framePool[i] != null)
			{
				this.AddFrameSelection(this.singleSelectedLayer.framePool[i]);
			}
		}
	}

	public bool IsFrameSelected(DysonFrame frame)
	{
		return this.selectedFrames != null && this.selectedFrames.Contains(frame);
	}

	public void AddFrameSelection(DysonFrame frame)
	{
		if (this.selectedFrames == null)
		{
			return;
		}
		if (!this.selectedFrames.Contains(frame))
		{
			this.selectedFrames.Add(frame);
			this.NotifySelectionChange();
		}
	}

	public void RemoveFrameSelection(DysonFrame frame, bool notify = false)
	{
		if (this.selectedFrames == null)
		{
			return;
		}
		if (this.selectedFrames.Contains(frame))
		{
			this.selectedFrames.Remove(frame);
			if (notify)
			{
				this.NotifySelectionChange();
			}
		}
	}

	public void ClearFrameSelection(bool notify = false)
	{
		if (this.selectedFrames == null)
		{
			return;
		}
		if (this.selectedFrames.Count > 0)
		{
			this.selectedFrames.Clear();
			if (notify)
			{
				this.NotifySelectionChange();
			}
		}
	}

	public void ClearFrameSelectionOnLayer(int layerId)
	{
		if (this.selectedFrames == null)
		{
			return;
		}
		for (int i = this.selectedFrames.Count - 1; i >= 0; i--)
		{
			if (this.selectedFrames[i].layerId == layerId)
			{
				this.selectedFrames.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Same rules as OnNodeClick, applied to shells.
	/// </summary>
	public void OnShellClick(DysonShell shell)
	{
		if (this.selectedShells == null)
		{
			return;
		}
		bool flag = this.IsShellSelected(shell);
		if (shell == null)
		{
			this.ClearShellSelection(true);
			return;
		}
		if (Input.GetKey(KeyCode.LeftShift))
		{
			if (this.selectedShells.Contains(shell))
			{
				this.RemoveShellSelection(shell, true);
				return;
			}
			this.AddShellSelection(shell);
		}
		else
		{
			bool flag2 = this.selectedShells.Count > 1;
			this.ClearSwarmOrbitSelection(false);
			this.ClearNodeSelection(false);
			this.ClearFrameSelection(false);
			this.ClearShellSelection(false);
			if (flag && !flag2)
			{
				this.NotifySelectionChange();
				return;
			}
			this.AddShellSelection(shell);
		}
	}

	/// <summary>
	/// Same rules as SelectAllNode, using the layer's shell pool.
	/// </summary>
	public void SelectAllShell()
	{
		if (this.singleSelectedLayer == null)
		{
			return;
		}
		for (int i = 0; i < this.singleSelectedLayer.shellPool.Length; i++)
		{
			if (this.singleSelectedLayer.shellPool[i] != null)
			{
				this.AddShellSelection(this.singleSelectedLayer.shellPool[i]);
			}
		}
	}

	public bool IsShellSelected(DysonShell shell)
	{
		return this.selectedShells != null && this.selectedShells.Contains(shell);
	}

	public void AddShellSelection(DysonShell shell)
	{
		if (this.selectedShells == null)
		{
			return;
		}
		if (!this.selectedShells.Contains(shell))
		{
			this.selectedShells.Add(shell);
			this.NotifySelectionChange();
		}
	}

	public void RemoveShellSelection(DysonShell shell, bool notify = false)
	{
		if (this.selectedShells == null)
		{
			return;
		}
		if (this.selectedShells.Contains(shell))
		{
			this.selectedShells.Remove(shell);
			if (notify)
			{
				this.NotifySelectionChange();
			}
		}
	}

	public void ClearShellSelection(bool notify = false)
	{
		if (this.selectedShells == null)
		{
			return;
		}
		if (this.selectedShells.Count > 0)
		{
			this.selectedShells.Clear();
			if (notify)
			{
				this.NotifySelectionChange();
			}
		}
	}

	public void ClearShellSelectionOnLayer(int layerId)
	{
		if (this.selectedShells == null)
		{
			return;
		}
		for (int i = this.selectedShells.Count - 1; i >= 0; i--)
		{
			if (this.selectedShells[i].layerId == layerId)
			{
				this.selectedShells.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Clears orbit and layer bits, then sets one bit per distinct layerId among the selected
	/// nodes, frames and shells. For example, two nodes on layer 2 plus a frame on layer 5 give
	/// bits 2 and 5, a value of 36. Uses notify false throughout so it does not recurse into
	/// NotifySelectionChange.
	/// </summary>
	public void SyncLayerSelection()
	{
		this.ClearSwarmOrbitSelection(false);
		this.ClearLayerSelection(false);
		foreach (DysonNode dysonNode in this.selectedNodes)
		{
			if (!this.IsLayerSelected(dysonNode.layerId))
			{
				this.AddLayerSelection(dysonNode.layerId, false);
			}
		}
		foreach (DysonFrame dysonFrame in this.selectedFrames)
		{
			if (!this.IsLayerSelected(dysonFrame.layerId))
			{
				this.AddLayerSelection(dysonFrame.layerId, false);
			}
		}
		foreach (DysonShell dysonShell in this.selectedShells)
		{
			if (!this.IsLayerSelected(dysonShell.layerId))
			{
				this.AddLayerSelection(dysonShell.layerId, false);
			}
		}
	}

	/// <summary>
	/// Leaves layer and orbit bits alone and always sends one notification.
	/// </summary>
	public void ClearComponentSelection()
	{
		this.ClearNodeSelection(false);
		this.ClearFrameSelection(false);
		this.ClearShellSelection(false);
		this.NotifySelectionChange();
	}

	/// <summary>
	/// Clears everything silently, then sends exactly one notification.
	/// </summary>
	public void ClearAllSelection()
	{
		this.ClearSwarmOrbitSelection(false);
		this.ClearLayerSelection(false);
		this.ClearNodeSelection(false);
		this.ClearFrameSelection(false);
		this.ClearShellSelection(false);
		this.NotifySelectionChange();
	}

	/// <summary>
	/// Sphere of the viewed star, or null; selectedLayers resolves layer ids through it.
	/// </summary>
	public DysonSphere viewDysonSphere;

	public StarData viewStar;

	/// <summary>
	/// Bitmask of selected layer ids.
	/// </summary>
	public int layerSelection;

	/// <summary>
	/// Bitmask of selected swarm orbit ids.
	/// </summary>
	public int swarmOrbitSelection;

	public List<DysonNode> selectedNodes;

	public List<DysonFrame> selectedFrames;

	public List<DysonShell> selectedShells;

	/// <summary>
	/// Fired by NotifyDysonShpereChange after the viewed star changes.
	/// </summary>
	public Action onViewStarChange;

	public Action onSelectionChange;

	private List<DysonSphereLayer> _selectedLayers;

	private List<int> _selectedSwarmOrbitIds;
}
