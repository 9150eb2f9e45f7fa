/*
 * Coordinates the Dyson editor inspector, which is a persistent overview plus six detail panels.
 * SetInfo opens at most one detail panel, chosen from the current selection. Create, Destroy and
 * Close fan out to every child. Update and LateUpdate forward to the children only while a sphere
 * is being viewed. Selection changes rerun SetInfo, and a star change also re-initialises the
 * overview with the new sphere. RefreshLayout sizes every detail panel to fill the space below the
 * overview.
 */
using System.Text;
using UnityEngine;

public class UIDEInspector : ManualBehaviour
{
	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public UIDEControlPanel controlPanel;

	[SerializeField]
	public UIDEHierarchy hierarchy;

	[SerializeField]
	public RectTransform selfRect;

	public UIDEOverview overview;

	public UIDESphereInfo sphereInfo;

	public UIDELayerInfo layerInfo;

	public UIDESwarmOrbitInfo swarmInfo;

	public UIDENodeInfo nodeInfo;

	public UIDEFrameInfo frameInfo;

	public UIDEShellInfo shellInfo;

	private StringBuilder sbw;

	protected override void _OnCreate()
	{
		sbw = new StringBuilder("          W", 16);
		overview._Create();
		sphereInfo._Create();
		layerInfo._Create();
		swarmInfo._Create();
		nodeInfo._Create();
		frameInfo._Create();
		shellInfo._Create();
	}

	protected override void _OnDestroy()
	{
		overview._Destroy();
		sphereInfo._Destroy();
		layerInfo._Destroy();
		swarmInfo._Destroy();
		nodeInfo._Destroy();
		frameInfo._Destroy();
		shellInfo._Destroy();
	}

	protected override bool _OnInit()
	{
		return base._OnInit();
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		editor.selection.onSelectionChange += OnSelectionChange;
	}

	protected override void _OnUnregEvent()
	{
		editor.selection.onSelectionChange -= OnSelectionChange;
	}

	protected override void _OnOpen()
	{
		SetInfo();
		RefreshLayout();
	}

	protected override void _OnClose()
	{
		overview._Close();
		sphereInfo._Close();
		layerInfo._Close();
		swarmInfo._Close();
		nodeInfo._Close();
		frameInfo._Close();
		shellInfo._Close();
	}

	protected override void _OnUpdate()
	{
		// With no viewed sphere, none of the children are updated.
		if (!(editor.selection.viewDysonSphere == null))
		{
			overview._Update();
			layerInfo._Update();
			swarmInfo._Update();
			sphereInfo._Update();
			nodeInfo._Update();
			frameInfo._Update();
			shellInfo._Update();
		}
	}

	protected override void _OnLateUpdate()
	{
		if (!(editor.selection.viewDysonSphere == null))
		{
			sphereInfo._LateUpdate();
			layerInfo._LateUpdate();
			swarmInfo._LateUpdate();
			nodeInfo._LateUpdate();
			frameInfo._LateUpdate();
			shellInfo._LateUpdate();
		}
	}

	public void OnViewStarChange(DysonSphere dysonSphere)
	{
		// The overview is closed, re-initialised and reopened in that order so that it binds to
		// the new sphere.
		overview._Close();
		overview._Init(dysonSphere);
		overview._Open();
		SetInfo();
	}

	public void OnSelectionChange()
	{
		SetInfo();
	}

	public void RefreshLayout()
	{
		// All detail panels get the same height, which is the inspector height minus the overview
		// height minus a 4-unit gap. For example, 600 - 200 - 4 = 396. The x value of 0 leaves
		// their width to the anchors.
		sphereInfo.selfRect.sizeDelta = (layerInfo.selfRect.sizeDelta = (swarmInfo.selfRect.sizeDelta = (nodeInfo.selfRect.sizeDelta = (frameInfo.selfRect.sizeDelta = (shellInfo.selfRect.sizeDelta = new Vector2(0f, selfRect.rect.height - overview.selfRect.rect.height - 4f))))));
	}

	public void SetInfo()
	{
		DESelection selection = editor.selection;
		if (selection.viewDysonSphere == null)
		{
			return;
		}
		// Every detail panel is closed first so that the previous selection's panel cannot stay
		// open.
		sphereInfo._Close();
		layerInfo._Close();
		swarmInfo._Close();
		nodeInfo._Close();
		frameInfo._Close();
		shellInfo._Close();
		bool hasNodes = selection.selectedNodes.Count > 0;
		bool hasFrames = selection.selectedFrames.Count > 0;
		bool hasShells = selection.selectedShells.Count > 0;
		int selectedKinds = 0;
		if (hasNodes)
		{
			selectedKinds++;
		}
		if (hasFrames)
		{
			selectedKinds++;
		}
		if (hasShells)
		{
			selectedKinds++;
		}
		// A selection that mixes nodes, frames and shells opens no detail panel and leaves only
		// the overview.
		if (selectedKinds > 1)
		{
			return;
		}
		// Priority order is nodes, then frames, shells, swarm orbits and layers. When nothing is
		// selected, the sphere panel is shown.
		if (hasNodes)
		{
			nodeInfo._Init(selection.selectedNodes);
			nodeInfo._Open();
		}
		else if (hasFrames)
		{
			frameInfo._Init(selection.selectedFrames);
			frameInfo._Open();
		}
		else if (hasShells)
		{
			shellInfo._Init(selection.selectedShells);
			shellInfo._Open();
		}
		else if (selection.selectedSwarmOrbitIds.Count > 0)
		{
			swarmInfo._Init(selection.selectedSwarmOrbitIds);
			swarmInfo._Open();
		}
		else if (selection.selectedLayers.Count > 0)
		{
			layerInfo._Init(selection.selectedLayers);
			layerInfo._Open();
		}
		else
		{
			sphereInfo._Init(selection.viewDysonSphere);
			sphereInfo._Open();
		}
	}
}
