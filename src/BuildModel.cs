/*
 * Keeps a reusable pool of build preview models, plus the start, end and preview gizmos, for the
 * build action across game ticks. EarlyGameTick rebinds the factory's connector renderer, clears
 * it and sets the pool cursor back to zero. During the tick each AddPreviewModel call claims the
 * next slot, growing the pool when needed. LateGameTick hides every slot past the cursor, except
 * in Copy blueprint mode, and then rebuilds or updates the gizmos. Close hides previews and frees
 * gizmos but keeps the pool. Free destroys the pooled objects, so the lists built in Init are
 * needed again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BuildModel
{
	public PlayerAction_Build actionBuild;

	public GameObject buildPreviewGroup;

	/// <summary>
	/// These three lists are filled together, so index i in each refers to the same pooled preview
	/// object.
	/// </summary>
	private List<Transform> previewTransforms;

	private List<MeshFilter> previewMeshFilters;

	private List<BuildPreviewModel> previewModels;

	/// <summary>
	/// Slots from zero up to this cursor are the ones claimed this tick. It never exceeds the pool
	/// length.
	/// </summary>
	public int previewModelCursor;

	public FactoryModel factoryModel;

	public ConnGizmoGraph connGraph;

	public ConnGizmoRenderer connRenderer;

	public BuildGizmoDesc startGizmoDesc;

	public BuildGizmoDesc endGizmoDesc;

	public BuildGizmoDesc previewGizmoDesc;

	/// <summary>
	/// Object ids requested this tick, with zero meaning none. UpdateGizmos compares them with the
	/// objId of the existing descriptors to decide whether to rebuild.
	/// </summary>
	public int startGizmoObjId;

	public int endGizmoObjId;

	/// <summary>
	/// Requested state for the preview gizmo. UpdateGizmos may force it to false when there is no
	/// preview with an item.
	/// </summary>
	public bool previewGizmoOn;

	public int cursorState;

	public string cursorText;

	public string promptText;

	public int previewModelPoolLength => previewTransforms.Count;

	public void Init(PlayerAction_Build _actionBuild)
	{
		actionBuild = _actionBuild;
		buildPreviewGroup = new GameObject("Build Previews");
		previewTransforms = new List<Transform>(256);
		previewMeshFilters = new List<MeshFilter>(256);
		previewModels = new List<BuildPreviewModel>(256);
		cursorState = 0;
		cursorText = "";
		promptText = "";
	}

	/// <summary>
	/// Lists are set to null here, so any method that reads the pool fails until Init runs again.
	/// </summary>
	public void Free()
	{
		DestroyAllPreviewModels();
		previewTransforms.Clear();
		previewMeshFilters.Clear();
		previewModels.Clear();
		previewTransforms = null;
		previewMeshFilters = null;
		previewModels = null;
		previewModelCursor = 0;
		UnityEngine.Object.Destroy(buildPreviewGroup);
		buildPreviewGroup = null;
		cursorState = 0;
		cursorText = "";
		promptText = "";
	}

	public void Open()
	{
		factoryModel = actionBuild.factoryModel;
		connRenderer = factoryModel.connGizmoRenderer;
		connGraph = connRenderer.cursorGizmoGraph;
	}

	public void Close()
	{
		// Slots are hidden rather than destroyed, so the pool is reused after the next Open.
		ClearAllPreviewsModels();
		FreeAllGizmos();
		factoryModel = null;
		connRenderer = null;
		connGraph = null;
		previewModelCursor = 0;
		cursorState = 0;
		cursorText = "";
		promptText = "";
		UIGeneralTips.buildCursorText = "";
		UIGeneralTips.buildCursorTextColor = 0;
	}

	public void EarlyGameTickIgnoreActive()
	{
		PowerSystemRenderer.forceConsumersOn = false;
		PowerSystemRenderer.forceDisksOn = false;
		PowerSystemRenderer.forceLinesOn = false;
		cursorState = 0;
		cursorText = "";
		promptText = "";
	}

	public void EarlyGameTick()
	{
		// The renderer and graph are rebound on every tick, so this does not depend on Open having
		// been called.
		factoryModel = actionBuild.factoryModel;
		connRenderer = factoryModel.connGizmoRenderer;
		connGraph = connRenderer.cursorGizmoGraph;
		connRenderer.ClearAll();
		connGraph.SetPointCount(0, false);
		// Resetting the cursor lets this tick's AddPreviewModel calls reuse slots from zero.
		// Clearing the gizmo ids means a gizmo that is not requested again this tick is freed in
		// UpdateGizmos.
		previewModelCursor = 0;
		startGizmoObjId = 0;
		endGizmoObjId = 0;
		previewGizmoOn = false;
	}

	public void LateGameTick()
	{
		// In Copy mode slots past the cursor keep their current state instead of being hidden.
		if (actionBuild.blueprintMode != EBlueprintMode.Copy)
		{
			// Example: cursor 3 and pool length 10 disables slots 3 through 9, hiding previews
			// left over from an earlier tick.
			for (int i = previewModelCursor; i < previewModelPoolLength; i++)
			{
				DisablePreviewModel(i);
			}
		}
		UpdateGizmos();
	}

	public void LateGameTickIgnoreActive()
	{
		UIGeneralTips.buildCursorText = cursorText;
		// The cursor state is published negated as the tip colour value.
		UIGeneralTips.buildCursorTextColor = -cursorState;
		GpuAnalysis();
	}

	public void AddPreviewModel(BuildPreview bp, bool needRenderer = true)
	{
		if (bp == null)
		{
			return;
		}
		PrefabDesc desc = bp.desc;
		if (desc == null)
		{
			return;
		}
		// Because the cursor rises by one per call and resets to zero, this loop adds at most one
		// instance, placed under the preview group.
		while (previewModelCursor >= previewModelPoolLength)
		{
			BuildPreviewModel buildPreviewModel = UnityEngine.Object.Instantiate(Configs.builtin.buildModelPrefab, buildPreviewGroup.transform);
			MeshFilter mf = buildPreviewModel.mf;
			Transform trans = buildPreviewModel.trans;
			buildPreviewModel.gameObject.name = "Preview " + previewModelCursor;
			previewTransforms.Add(trans);
			previewModels.Add(buildPreviewModel);
			previewMeshFilters.Add(mf);
		}
		if (bp.desc.isInserter)
		{
			// An inserter is placed at the midpoint of its two ends, facing from lpos to lpos2,
			// with up along the midpoint direction. Example: lpos (0,10,0) and lpos2 (2,10,0) give
			// position (1,10,0) and forward +x.
			Vector3 vector = (bp.lpos + bp.lpos2) * 0.5f;
			Quaternion localRotation = Quaternion.LookRotation((bp.lpos2 - bp.lpos).normalized, vector.normalized);
			previewTransforms[previewModelCursor].localPosition = vector;
			previewTransforms[previewModelCursor].localRotation = localRotation;
		}
		else
		{
			previewTransforms[previewModelCursor].localPosition = bp.lpos;
			previewTransforms[previewModelCursor].localRotation = bp.lrot;
		}
		// The first LOD mesh is used when LODs exist, otherwise the plain mesh.
		previewMeshFilters[previewModelCursor].sharedMesh = ((desc.lodCount > 0) ? desc.lodMeshes[0] : desc.mesh);
		previewModels[previewModelCursor].SetCollider(bp, actionBuild.factory);
		previewModels[previewModelCursor].index = previewModelCursor;
		previewModels[previewModelCursor].buildPreview = bp;
		previewModels[previewModelCursor].mr.enabled = needRenderer;
		previewModels[previewModelCursor].gameObject.SetActive(value: true);
		// The slot index is stored on the preview so SetPreviewModelPose and material calls can
		// find this model later.
		bp.previewIndex = previewModelCursor;
		previewModelCursor++;
	}

	public void DisablePreviewModel(int idx)
	{
		if (idx < 0 || idx >= previewTransforms.Count)
		{
			return;
		}
		// A null check here also skips pooled objects Unity has already destroyed.
		if (previewTransforms[idx] != null)
		{
			previewModels[idx].buildPreview = null;
			previewModels[idx].mr.enabled = false;
			previewTransforms[idx].gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// This uses the same inserter midpoint rule as AddPreviewModel. If previewIndex is out of
	/// range, no transform is changed and identity is returned.
	/// </summary>
	public Pose SetPreviewModelPose(BuildPreview bp)
	{
		if (bp.previewIndex >= 0 && bp.previewIndex < previewModels.Count && previewModels[bp.previewIndex] != null)
		{
			Pose result = default(Pose);
			result.position = bp.lpos;
			result.rotation = bp.lrot;
			if (bp.desc.isInserter)
			{
				result.position = (bp.lpos + bp.lpos2) * 0.5f;
				result.rotation = Quaternion.LookRotation((bp.lpos2 - bp.lpos).normalized, result.position.normalized);
			}
			previewTransforms[bp.previewIndex].localPosition = result.position;
			previewTransforms[bp.previewIndex].localRotation = result.rotation;
			return result;
		}
		return Pose.identity;
	}

	public Material SetPreviewModelMaterial(int idx, Material originMaterial)
	{
		// idx is not range-checked, so it must be a valid pool index.
		if (previewModels[idx] != null)
		{
			return previewModels[idx].SetPreviewModelMaterial(originMaterial);
		}
		return null;
	}

	public void ClearAllPreviewsModels()
	{
		for (int i = 0; i < previewTransforms.Count; i++)
		{
			// Only active slots are touched, so slots that are already hidden stay as they are.
			if (previewTransforms[i] != null && previewTransforms[i].gameObject.activeSelf)
			{
				previewModels[i].mr.enabled = false;
				previewTransforms[i].gameObject.SetActive(value: false);
			}
		}
		if (connRenderer != null)
		{
			connRenderer.ClearAll();
			connGraph.SetPointCount(0, true);
		}
	}

	public void DestroyAllPreviewModels()
	{
		for (int i = 0; i < previewTransforms.Count; i++)
		{
			if (previewTransforms[i] != null)
			{
				// The renderer's material is destroyed before its object, because destroying the
				// object alone does not release it.
				if (previewModels[i].mr.sharedMaterial != null)
				{
					UnityEngine.Object.Destroy(previewModels[i].mr.sharedMaterial);
					previewModels[i].mr.sharedMaterial = null;
				}
				UnityEngine.Object.Destroy(previewModels[i].gameObject);
			}
		}
	}

	/// <summary>
	/// Returns null when objId is zero, when no tool is active, or when the tool finds no item for
	/// the id. Poses, prefab and reference array all come from the active tool, and body, ports and
	/// slots are hidden.
	/// </summary>
	public BuildGizmoDesc CreateObjectGizmoDesc(int objId)
	{
		if (objId == 0)
		{
			return null;
		}
		BuildTool buildTool = actionBuild.activeTool;
		if (buildTool != null)
		{
			BuildGizmoDesc buildGizmoDesc = new BuildGizmoDesc();
			buildGizmoDesc.objId = objId;
			buildGizmoDesc.item = buildTool.GetItemProto(objId);
			if (buildGizmoDesc.item != null)
			{
				Pose objectPose = buildTool.GetObjectPose(objId);
				Pose objectPose2 = buildTool.GetObjectPose2(objId);
				buildGizmoDesc.desc = buildTool.GetPrefabDesc(objId);
				buildGizmoDesc.wpos = objectPose.position;
				buildGizmoDesc.wpos2 = objectPose2.position;
				buildGizmoDesc.wrot = objectPose.rotation;
				buildGizmoDesc.wrot2 = objectPose2.rotation;
				buildGizmoDesc.showBody = false;
				buildGizmoDesc.showPorts = false;
				buildGizmoDesc.showSlots = false;
				buildGizmoDesc.refArr = buildTool.GetObjectRefArr(objId);
				buildGizmoDesc.CreateGizmo();
				return buildGizmoDesc;
			}
		}
		return null;
	}

	/// <summary>
	/// bp must not be null. Unlike object gizmos, this one shows ports and slots, uses the
	/// preview's local poses, and uses objId zero.
	/// </summary>
	public BuildGizmoDesc CreatePreviewGizmoDesc(BuildPreview bp)
	{
		BuildGizmoDesc buildGizmoDesc = new BuildGizmoDesc();
		buildGizmoDesc.objId = 0;
		buildGizmoDesc.item = bp.item;
		if (buildGizmoDesc.item != null)
		{
			buildGizmoDesc.desc = buildGizmoDesc.item.prefabDesc;
			buildGizmoDesc.wpos = bp.lpos;
			buildGizmoDesc.wpos2 = bp.lpos2;
			buildGizmoDesc.wrot = bp.lrot;
			buildGizmoDesc.wrot2 = bp.lrot2;
			buildGizmoDesc.showBody = false;
			buildGizmoDesc.showPorts = true;
			buildGizmoDesc.showSlots = true;
			buildGizmoDesc.refArr = bp.parameters;
			if (buildGizmoDesc.refArr == null)
			{
				buildGizmoDesc.refArr = BuildTool.emptyRefArr;
			}
			buildGizmoDesc.CreateGizmo();
			return buildGizmoDesc;
		}
		return null;
	}

	public void FreeAllGizmos()
	{
		if (startGizmoDesc != null)
		{
			startGizmoDesc.FreeGizmo();
			startGizmoDesc = null;
		}
		if (endGizmoDesc != null)
		{
			endGizmoDesc.FreeGizmo();
			endGizmoDesc = null;
		}
		if (previewGizmoDesc != null)
		{
			previewGizmoDesc.FreeGizmo();
			previewGizmoDesc = null;
		}
		previewGizmoOn = false;
		startGizmoObjId = 0;
		endGizmoObjId = 0;
	}

	/// <summary>
	/// Passing by ref lets the helper set the caller's field to null after freeing it.
	/// </summary>
	public void FreeGizmo(ref BuildGizmoDesc g)
	{
		if (g != null)
		{
			g.FreeGizmo();
			g = null;
		}
	}

	public void UpdateGizmos()
	{
		// Ids of the gizmos that exist now, compared below with the ids requested this tick.
		int num = ((startGizmoDesc != null) ? startGizmoDesc.objId : 0);
		int num2 = ((endGizmoDesc != null) ? endGizmoDesc.objId : 0);
		bool flag = previewGizmoDesc != null;
		List<BuildPreview> list = ((actionBuild.activeTool == null) ? actionBuild.noneTool.buildPreviews : actionBuild.activeTool.buildPreviews);
		// Picks the first preview of the last group, where the group size is the template count or
		// 1 when there are no templates. Example: 5 previews with 2 templates gives index 3; with
		// no templates it gives index 4. The index is clamped at 0.
		int num3 = 1;
		List<BuildPreview> templatePreviews = actionBuild.templatePreviews;
		if (templatePreviews.Count > 0)
		{
			num3 = templatePreviews.Count;
		}
		int num4 = list.Count - num3;
		if (num4 < 0)
		{
			num4 = 0;
		}
		BuildPreview buildPreview = ((list.Count > 0) ? list[num4] : null);
		if (buildPreview == null || buildPreview.item == null)
		{
			previewGizmoOn = false;
		}
		// The item is non-null whenever the descriptor exists, because CreatePreviewGizmoDesc
		// returns null without one. Comparing item ids rebuilds the gizmo when the previewed item
		// changes.
		int num5 = ((previewGizmoDesc != null) ? previewGizmoDesc.item.ID : 0);
		int num6 = ((buildPreview == null || buildPreview.item == null) ? 0 : buildPreview.item.ID);
		if (startGizmoObjId != num)
		{
			FreeGizmo(ref startGizmoDesc);
			startGizmoDesc = CreateObjectGizmoDesc(startGizmoObjId);
		}
		if (endGizmoObjId != num2)
		{
			FreeGizmo(ref endGizmoDesc);
			endGizmoDesc = CreateObjectGizmoDesc(endGizmoObjId);
		}
		if (previewGizmoOn != flag || num5 != num6)
		{
			FreeGizmo(ref previewGizmoDesc);
			// When the gizmo was turned off, it is only freed here and not created again.
			if (previewGizmoOn)
			{
				previewGizmoDesc = CreatePreviewGizmoDesc(buildPreview);
			}
		}
		// An existing preview gizmo follows the chosen preview's pose, condition and parameters on
		// every tick, even when it is not rebuilt.
		if (previewGizmoOn)
		{
			previewGizmoDesc.desc = buildPreview.desc;
			previewGizmoDesc.wpos = buildPreview.lpos;
			previewGizmoDesc.wpos2 = buildPreview.lpos2;
			previewGizmoDesc.wrot = buildPreview.lrot;
			previewGizmoDesc.wrot2 = buildPreview.lrot2;
			previewGizmoDesc.gizmo.transform.localPosition = buildPreview.lpos;
			previewGizmoDesc.gizmo.transform.localRotation = buildPreview.lrot;
			previewGizmoDesc.condition = buildPreview.condition;
			previewGizmoDesc.refArr = buildPreview.parameters;
			if (previewGizmoDesc.refArr == null)
			{
				previewGizmoDesc.refArr = BuildTool.emptyRefArr;
			}
		}
	}

	/// <summary>
	/// Only claimed slots that are active in the hierarchy are counted, along with the sum of their
	/// mesh vertex counts, and only while the GPU profiler is on.
	/// </summary>
	private void GpuAnalysis()
	{
		if (PerformanceMonitor.GpuProfilerOn)
		{
			int num = 0;
			int num2 = 0;
			for (int i = 0; i < previewModelCursor; i++)
			{
				if (previewModels[i].gameObject.activeInHierarchy)
				{
					num++;
					num2 += previewModels[i].mf.sharedMesh.vertexCount;
				}
			}
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, num, num2);
		}
	}
}
