/*
 * Places screen labels over the vein groups of the inspected planet, plus one cursor label for the
 * group under the mouse. Labels come from a pool in allTips. SetInspectPlanet frees them all and
 * hands one to each vein group from index 1 through CreateOrOpenATip, which reuses or instantiates
 * nodes. Each update repositions every initialized label, hiding those behind the camera, occluded
 * by the planet, or far off screen. A recalculation callback from the factory only sets a flag,
 * and the rebuild happens on the next update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIVeinDetail : ManualBehaviour
{
	[SerializeField]
	public RectTransform contentTrans;

	[SerializeField]
	public UIVeinDetailNode nodePrefab;

	[SerializeField]
	public UIVeinDetailNode cursorNode;

	[NonSerialized]
	public List<UIVeinDetailNode> allTips;

	/// <summary>
	/// Set by the factory callback and consumed in _OnUpdate, so the rebuild runs during the UI
	/// update rather than inside the callback.
	/// </summary>
	private bool willRecalculate;

	public PlanetData inspectPlanet { get; private set; }

	protected override void _OnCreate()
	{
		allTips = new List<UIVeinDetailNode>();
		cursorNode._Create();
	}

	protected override void _OnDestroy()
	{
		allTips = null;
		cursorNode._Destroy();
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
		for (int i = 0; i < allTips.Count; i++)
		{
			allTips[i]._Destroy();
		}
		allTips.Clear();
	}

	protected override void _OnOpen()
	{
		// Inspects the current local planet; a planet without a loaded factory is treated as none.
		SetInspectPlanet(GameMain.localPlanet);
		cursorNode._Init(data);
	}

	protected override void _OnClose()
	{
		if (inspectPlanet != null)
		{
			// Unsubscribes before clearing inspectPlanet, so a closed panel receives no more
			// recalculation callbacks.
			inspectPlanet.factory.onVeinGroupsRecalculated -= OnVeinGroupsRecalculated;
		}
		inspectPlanet = null;
		for (int i = 0; i < allTips.Count; i++)
		{
			if (allTips[i] != null)
			{
				allTips[i]._Free();
			}
		}
		cursorNode._Free();
	}

	private void UpdateCursorNodeVisible()
	{
		// Every exit that finds no target clears the cursor node's factory and index and frees it.
		// These exits cover a running guide, no local planet or an unloaded factory, build mode,
		// and a pointer over GUI.
		if (GameMain.data.guideRunning)
		{
			cursorNode.inspectFactory = null;
			cursorNode.veinGroupIndex = 0;
			cursorNode._Free();
			return;
		}
		PlanetData localPlanet = GameMain.localPlanet;
		if (localPlanet == null)
		{
			cursorNode.inspectFactory = null;
			cursorNode.veinGroupIndex = 0;
			cursorNode._Free();
			return;
		}
		PlanetFactory factory = localPlanet.factory;
		if (factory == null || !localPlanet.factoryLoaded)
		{
			cursorNode.inspectFactory = null;
			cursorNode.veinGroupIndex = 0;
			cursorNode._Free();
			return;
		}
		if (GameMain.mainPlayer.controller.cmd.type == ECommand.Build)
		{
			cursorNode.inspectFactory = null;
			cursorNode.veinGroupIndex = 0;
			cursorNode._Free();
			return;
		}
		if (VFInput.onGUI)
		{
			cursorNode.inspectFactory = null;
			cursorNode.veinGroupIndex = 0;
			cursorNode._Free();
			return;
		}
		VeinGroup[] veinGroups = factory.veinGroups;
		_ = GameCamera.main.transform.localPosition;
		_ = GameCamera.main.transform.forward;
		Ray ray = GameCamera.main.ScreenPointToRay(Input.mousePosition);
		float realRadius = localPlanet.realRadius;
		// The mouse ray must first hit a sphere 1 unit above the surface within 600 units.
		if (Phys.RayCastSphere(ray.origin, ray.direction, 600f, Vector3.zero, realRadius + 1f, out var hit))
		{
			// The nearest group within 24 units of the hit point wins. Index 0 is skipped, and
			// groups are compared at pos times radius.
			float num = 24f;
			int vgi = -1;
			Vector3 vector = Vector3.zero;
			for (int i = 1; i < veinGroups.Length; i++)
			{
				VeinGroup veinGroup = veinGroups[i];
				float num2 = Vector3.Distance(hit.point, veinGroup.pos * realRadius);
				if (num2 < num)
				{
					num = num2;
					vgi = i;
					vector = veinGroup.pos * (realRadius + 2.5f);
				}
			}
			// The chosen group must also lie on the ray. A 3.5-unit sphere centred 2.5 units above
			// the surface at that group must be hit, or no group is selected.
			if (vgi >= 0 && !Phys.RayCastSphere(ray.origin, ray.direction, 600f, vector, 3.5f, out hit))
			{
				vgi = -1;
			}
			if (vgi >= 0)
			{
				cursorNode.inspectFactory = factory;
				cursorNode.veinGroupIndex = vgi;
				bool visible = UIRoot.ScreenPointIntoRect(GameCamera.main.WorldToScreenPoint(vector), contentTrans, out var localPos);
				// Points more than 8000 units from the rect origin count as off screen, and the
				// position is then rounded to whole units.
				if (Mathf.Abs(localPos.x) > 8000f)
				{
					visible = false;
				}
				if (Mathf.Abs(localPos.y) > 8000f)
				{
					visible = false;
				}
				localPos.x = Mathf.Round(localPos.x);
				localPos.y = Mathf.Round(localPos.y);
				cursorNode._Init(data);
				cursorNode.rectTrans.anchoredPosition = localPos;
				if (visible)
				{
					cursorNode._Open();
				}
				else
				{
					cursorNode._Close();
				}
				cursorNode._Update();
				return;
			}
		}
		cursorNode.inspectFactory = null;
		cursorNode.veinGroupIndex = 0;
		cursorNode._Free();
	}

	protected override void _OnUpdate()
	{
		UpdateCursorNodeVisible();
		// With nothing to inspect or a fullscreen GUI open, initialized labels are closed but kept
		// in the pool.
		if (inspectPlanet == null || VFInput.inFullscreenGUI)
		{
			for (int i = 0; i < allTips.Count; i++)
			{
				if (allTips[i] != null && allTips[i].inited)
				{
					allTips[i]._Close();
				}
			}
			return;
		}
		PlanetFactory factory = inspectPlanet.factory;
		if (factory == null || !inspectPlanet.factoryLoaded)
		{
			for (int j = 0; j < allTips.Count; j++)
			{
				if (allTips[j] != null && allTips[j].inited)
				{
					allTips[j]._Close();
				}
			}
			return;
		}
		if (willRecalculate)
		{
			willRecalculate = false;
			DoVeinGroupsRecalculate();
		}
		Vector3 localPosition = GameCamera.main.transform.localPosition;
		Vector3 forward = GameCamera.main.transform.forward;
		float realRadius = inspectPlanet.realRadius;
		for (int k = 0; k < allTips.Count; k++)
		{
			if (allTips[k] == null || !allTips[k].inited)
			{
				continue;
			}
			// Labels whose index is beyond the current vein group count are freed and detached
			// from the factory.
			if (allTips[k].veinGroupIndex >= factory.veinGroups.Length)
			{
				allTips[k]._Free();
				allTips[k].inspectFactory = null;
				continue;
			}
			VeinGroup vg = factory.veinGroups[allTips[k].veinGroupIndex];
			// The anchor sits 2.5 units above the surface along the group's direction.
			Vector3 vector = vg.pos.normalized * (realRadius + 2.5f);
			Vector3 vector2 = vector - localPosition;
			float num = vector2.magnitude;
			float num2 = Vector3.Dot(forward, vector2);
			// Hidden when the anchor is within 1 unit of the camera or less than 1 unit in front
			// of it along the view direction, which covers anything behind the camera.
			if (num < 1f || num2 < 1f)
			{
				allTips[k]._Close();
				continue;
			}
			bool visible = UIRoot.ScreenPointIntoRect(GameCamera.main.WorldToScreenPoint(vector), contentTrans, out var localPos);
			if (Mathf.Abs(localPos.x) > 8000f)
			{
				visible = false;
			}
			if (Mathf.Abs(localPos.y) > 8000f)
			{
				visible = false;
			}
			// Occlusion test: a ray from the camera toward the anchor, limited to its distance,
			// that hits the planet sphere means the planet hides the label.
			if (Phys.RayCastSphere(localPosition, vector2 / num, num, Vector3.zero, realRadius, out var _))
			{
				visible = false;
			}
			if (visible)
			{
				allTips[k]._Open();
			}
			else
			{
				allTips[k]._Close();
			}
			localPos.x = Mathf.Round(localPos.x);
			localPos.y = Mathf.Round(localPos.y);
			allTips[k].rectTrans.anchoredPosition = localPos;
			allTips[k]._Update();
		}
	}

	public void SetInspectPlanet(PlanetData planet)
	{
		// A planet without a loaded factory is treated as none.
		PlanetFactory planetFactory = ((planet == null) ? null : planet.factory);
		if (planetFactory == null || !planet.factoryLoaded)
		{
			planet = null;
		}
		// The handler is removed from the old factory before switching, so the old planet stops
		// triggering rebuilds here.
		if (inspectPlanet != null)
		{
			inspectPlanet.factory.onVeinGroupsRecalculated -= OnVeinGroupsRecalculated;
		}
		inspectPlanet = planet;
		// Every pooled label is freed and pointed at the new factory before the groups are
		// reassigned below.
		for (int i = 0; i < allTips.Count; i++)
		{
			if (allTips[i] != null)
			{
				allTips[i]._Free();
				allTips[i].inspectFactory = planetFactory;
			}
		}
		if (inspectPlanet != null)
		{
			inspectPlanet.factory.onVeinGroupsRecalculated += OnVeinGroupsRecalculated;
			// Index 0 is skipped, and every other vein group gets a label.
			for (int j = 1; j < planetFactory.veinGroups.Length; j++)
			{
				CreateOrOpenATip(planetFactory, j);
			}
		}
	}

	/// <summary>
	/// Works in three tiers. First it refreshes an initialized label already showing this factory
	/// and index. Otherwise it initializes the first free pooled label. Failing both, it
	/// instantiates nodePrefab under the prefab's parent and adds it to the pool.
	/// </summary>
	public UIVeinDetailNode CreateOrOpenATip(PlanetFactory factory, int vgIndex)
	{
		for (int i = 0; i < allTips.Count; i++)
		{
			if (allTips[i].inited && allTips[i].inspectFactory == factory && allTips[i].veinGroupIndex == vgIndex)
			{
				allTips[i].Refresh();
				return allTips[i];
			}
		}
		for (int j = 0; j < allTips.Count; j++)
		{
			if (!allTips[j].inited)
			{
				allTips[j].inspectFactory = factory;
				allTips[j].veinGroupIndex = vgIndex;
				allTips[j]._Init(data);
				return allTips[j];
			}
		}
		UIVeinDetailNode uIVeinDetailNode = UnityEngine.Object.Instantiate(nodePrefab, nodePrefab.transform.parent);
		uIVeinDetailNode._Create();
		uIVeinDetailNode.inspectFactory = factory;
		uIVeinDetailNode.veinGroupIndex = vgIndex;
		allTips.Add(uIVeinDetailNode);
		uIVeinDetailNode._Init(data);
		return uIVeinDetailNode;
	}

	private void OnVeinGroupsRecalculated()
	{
		willRecalculate = true;
	}

	private void DoVeinGroupsRecalculate()
	{
		// The rebuild runs only while the dfVeinOnFinal flag on the game UI is set; otherwise the
		// pending flag has already been cleared with no change.
		if (UIRoot.instance.uiGame.dfVeinOnFinal && inspectPlanet != null)
		{
			PlanetFactory factory = inspectPlanet.factory;
			for (int i = 0; i < allTips.Count; i++)
			{
				if (allTips[i] != null)
				{
					allTips[i]._Free();
					allTips[i].inspectFactory = factory;
				}
			}
			int num = factory.veinGroups.Length;
			for (int j = 1; j < num; j++)
			{
				CreateOrOpenATip(factory, j);
			}
		}
	}
}
