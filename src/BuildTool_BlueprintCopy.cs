/*
 * Runs an interactive selection tool: the player drags latitude and longitude boxes over a planet
 * to pick buildings and prebuilds, and the picked set is turned into blueprint data and a
 * clipboard copy. Each tick, UpdateRaycast finds the cursor's ground point and hovered object.
 * Operating then acts as a small state machine over SelectMethod that starts, updates and commits
 * add or subtract drags. A committed change goes through ArrangeSelection, RefreshBlueprintData
 * and DeterminePreviews, which rebuilds pooled BuildPreview objects and their GPU colours. Object
 * ids are signed throughout: positive for entities and negative for prebuilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildTool_BlueprintCopy : BuildTool
{
	/// <summary>
	/// Idle, adding drag or subtracting drag. Add is entered by a blueprintCopyOperate0 press; Sub
	/// by an rtsCancel press while something is selected.
	/// </summary>
	public enum SelectMethod
	{
		None,
		Add,
		Sub
	}

	public BlueprintData blueprint;

	public string blueprintPath;

	public string targetPath;

	/// <summary>
	/// Raw hit point of the ground ray, or the hovered object's position when an object is hovered.
	/// </summary>
	public Vector3 castGroundPos = Vector3.zero;

	/// <summary>
	/// The hit point snapped to the grid, then pushed out to planet radius plus 0.2 so it sits just
	/// above the surface whatever the terrain height.
	/// </summary>
	public Vector3 castGroundPosSnapped = Vector3.zero;

	public bool castTerrain;

	public bool castPlatform;

	public bool castGround;

	public bool castObject;

	public int castObjectId;

	/// <summary>
	/// Hovered id that the current previews were built with; while idle, Operating rebuilds
	/// previews only when castObjectId differs from it.
	/// </summary>
	public int castObjectIdDisplayed;

	public Vector3 castObjectPos;

	public bool cursorValid;

	public Vector3 cursorTarget;

	public SelectMethod currSelectMethod;

	/// <summary>
	/// Drag anchor; while idle it follows the cursor each frame, so the next drag starts where the
	/// cursor is.
	/// </summary>
	public Vector3 startGroundPosSnapped = Vector3.zero;

	/// <summary>
	/// Previous frame's cursor point, used to accumulate longitude change during a drag; it is not
	/// advanced while the cursor is at a pole.
	/// </summary>
	public Vector3 lastGroundPosSnapped = Vector3.zero;

	/// <summary>
	/// Normalized box used for hit tests: min and max edges, far longitude wrapped into [-π, π),
	/// padded.
	/// </summary>
	public BPGratBox preSelectGratBox = BPGratBox.zero;

	/// <summary>
	/// Box from the last scan; a scan runs again only when preSelectGratBox differs from it.
	/// </summary>
	public BPGratBox lastPreSelectGratBox = BPGratBox.zero;

	/// <summary>
	/// Raw drag arc from start to current point; its end longitude accumulates and can run past ±π.
	/// </summary>
	public BPGratBox preSelectArcBox = BPGratBox.zero;

	/// <summary>
	/// Longitude at which the selection is cut when it is converted to a blueprint.
	/// </summary>
	public float divideLineRad = -(float)Math.PI;

	public HashSet<int> preSelectObjIds;

	public HashSet<int> selectedObjIds;

	/// <summary>
	/// Scratch array passed to BlueprintUtils; when too small it is replaced by one 1.5 times the
	/// selection count.
	/// </summary>
	private int[] _tmp_selected_ids = new int[1024];

	private const int BP_LENGTH = 256;

	/// <summary>
	/// Preview pool; index 0 is never handed out, so index doubles as a positive bpgpuiModelId.
	/// </summary>
	public BuildPreview[] bpPool;

	public AnimData[] animPool;

	/// <summary>
	/// GPU copy of animPool, 20 bytes per element, one element per pool slot.
	/// </summary>
	public ComputeBuffer animBuffer;

	private int bpPoolCapacity;

	/// <summary>
	/// Stack of freed pool indices; GetBuildPreview pops from it before taking a new index.
	/// </summary>
	private int[] bpRecycle;

	private int bpRecycleCursor;

	public int bpCursor = 1;

	public const int MAX_AREA_COUNT = 64;

	/// <summary>
	/// Filled by SplitGratBoxInTropicAreas; curActiveAreaGratBoxCursor holds how many entries are
	/// in use.
	/// </summary>
	public BPGratBox[] tropicGratBoxRadRangeArr;

	public BPGratBox[] displayGratBoxArr;

	public int curActiveAreaGratBoxCursor;

	private const float Pi = (float)Math.PI;

	private const float HalfPi = (float)Math.PI / 2f;

	private const float DoublePi = (float)Math.PI * 2f;

	private UIBlueprintInspector uiInspector;

	private double enterSubModeTime;

	private double exitSubModeTime;

	private const double kDoubleClickThreshold = 0.30000001192092896;

	/// <summary>
	/// One flag per longitude bin in DetermineDivideLine; only indices 0 to 999 are ever set.
	/// </summary>
	private bool[] _divideline_marks;

	private const int kDividelineMarksCount = 1001;

	private List<int> _tmp_int_list;

	private int _tmp_selected_cnt;

	/// <summary>
	/// Set by GenerateBlueprintData when a selected inserter fails CheckInserterDataLegal; it
	/// blocks pasting and forces an error cursor.
	/// </summary>
	public bool hasErrorInserterData;

	/// <summary>
	/// Falls back to 200 segments when the planet has no active grid.
	/// </summary>
	public int segment => planet.aux.activeGrid?.segment ?? 200;

	/// <summary>
	/// Allocates the sets, a 256-slot preview pool and the 64-entry area arrays; the other methods
	/// dereference these, so this must run first.
	/// </summary>
	protected override void _OnInit()
	{
		preSelectObjIds = new HashSet<int>();
		selectedObjIds = new HashSet<int>();
		SetDisplayPreviewCapacity(256);
		tropicGratBoxRadRangeArr = new BPGratBox[64];
		displayGratBoxArr = new BPGratBox[64];
		uiInspector = UIRoot.instance.uiGame.blueprintCopyInspector;
	}

	/// <summary>
	/// Drops the sets and releases all preview objects and the compute buffer.
	/// </summary>
	protected override void _OnFree()
	{
		preSelectObjIds = null;
		selectedObjIds = null;
		FreeBuildPreviews();
	}

	/// <summary>
	/// Clears all cast and drag state and starts a fresh empty blueprint shown in the inspector, so
	/// a selection does not carry over between openings.
	/// </summary>
	protected override void _OnOpen()
	{
		ClearPreSelection();
		ClearSelection();
		ResetBuildPreviews();
		curActiveAreaGratBoxCursor = 0;
		castTerrain = false;
		castPlatform = false;
		castGround = false;
		castGroundPos = Vector3.zero;
		currSelectMethod = SelectMethod.None;
		castGroundPosSnapped = (startGroundPosSnapped = (lastGroundPosSnapped = Vector3.zero));
		preSelectGratBox = (lastPreSelectGratBox = (preSelectArcBox = BPGratBox.zero));
		castObject = false;
		castObjectId = 0;
		castObjectIdDisplayed = 0;
		castObjectPos = Vector3.zero;
		cursorValid = false;
		cursorTarget = Vector3.zero;
		blueprint = BlueprintData.CreateNew();
		uiInspector.SetBlueprint(blueprint, "");
		uiInspector._Open();
	}

	/// <summary>
	/// Leaves copy mode only if the mode is still Copy, and hands a clone of a non-empty blueprint
	/// to the clipboard, or clears the clipboard when the blueprint is empty.
	/// </summary>
	protected override void _OnClose()
	{
		ClearPreSelection();
		ClearSelection();
		ResetBuildPreviews();
		curActiveAreaGratBoxCursor = 0;
		currSelectMethod = SelectMethod.None;
		castGroundPosSnapped = (startGroundPosSnapped = (lastGroundPosSnapped = Vector3.zero));
		preSelectGratBox = (lastPreSelectGratBox = (preSelectArcBox = BPGratBox.zero));
		castObject = false;
		castObjectId = 0;
		castObjectIdDisplayed = 0;
		castObjectPos = Vector3.zero;
		cursorValid = false;
		cursorTarget = Vector3.zero;
		if (actionBuild.blueprintMode == EBlueprintMode.Copy)
		{
			actionBuild.blueprintMode = EBlueprintMode.None;
		}
		if (!BlueprintData.IsNullOrEmpty(blueprint))
		{
			actionBuild.blueprintClipboard = blueprint.Clone();
		}
		else
		{
			actionBuild.blueprintClipboard = null;
		}
		blueprint = null;
		uiInspector._Close();
	}

	/// <summary>
	/// The raycast runs first so Operating sees this frame's cursor.
	/// </summary>
	protected override void _OnTick(long time)
	{
		UpdateRaycast();
		Operating();
		if (active)
		{
			UpdatePreviewModels(actionBuild.model);
		}
	}

	/// <summary>
	/// A planet with gas items forces blueprint mode off, so the tool can never be active there.
	/// </summary>
	public override bool DetermineActive()
	{
		if (planet != null && planet.gasItems != null && planet.gasItems.Length != 0)
		{
			actionBuild.blueprintMode = EBlueprintMode.None;
		}
		return actionBuild.blueprintMode == EBlueprintMode.Copy && controller.cmd.mode == 0;
	}

	/// <summary>
	/// Every cast field is cleared up front, so a frame with no hit ends with cursorValid false and
	/// a zero target.
	/// </summary>
	public void UpdateRaycast()
	{
		castTerrain = false;
		castPlatform = false;
		castGround = false;
		castGroundPos = Vector3.zero;
		castGroundPosSnapped = Vector3.zero;
		castObject = false;
		castObjectId = 0;
		castObjectPos = Vector3.zero;
		cursorValid = false;
		cursorTarget = Vector3.zero;
		// Casting is skipped while the pointer is over GUI or outside the screen.
		if (!VFInput.onGUI && VFInput.inScreen)
		{
			int mask = 8720;
			// The ground ray reaches 800 units on a fixed layer mask; the layer of the collider
			// hit decides terrain (terrain or water) versus platform.
			if ((bool)(castGround = Physics.Raycast(mouseRay, out var hitInfo, 800f, mask, QueryTriggerInteraction.Collide)))
			{
				Layer layer = (Layer)hitInfo.collider.gameObject.layer;
				castTerrain = layer == Layer.Terrain || layer == Layer.Water;
				castPlatform = layer == Layer.Platform;
				controller.cmd.test = (castGroundPos = (controller.cmd.target = hitInfo.point));
				castGroundPosSnapped = actionBuild.planetAux.Snap(castGroundPos, castTerrain);
				castGroundPosSnapped = castGroundPosSnapped.normalized * (planet.realRadius + 0.2f);
				controller.cmd.test = castGroundPosSnapped;
				Vector3 normalized = castGroundPosSnapped.normalized;
				// A short ray cast downward from 10 units above the snapped point only refines
				// cmd.test onto the real surface; cursorTarget keeps the projected point.
				if (Physics.Raycast(new Ray(castGroundPosSnapped + normalized * 10f, -normalized), out hitInfo, 20f, 8720, QueryTriggerInteraction.Collide))
				{
					controller.cmd.test = hitInfo.point;
				}
				cursorTarget = castGroundPosSnapped;
				cursorValid = true;
			}
			// The hovered object is the first entity or prebuild in the controller's cast-all
			// results; prebuild ids are negated.
			int castAllCount = controller.cmd.raycast.castAllCount;
			RaycastData[] castAll = controller.cmd.raycast.castAll;
			int hitObjId = 0;
			for (int i = 0; i < castAllCount; i++)
			{
				if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
				{
					hitObjId = ((castAll[i].objType != EObjectType.Entity) ? (-castAll[i].objId) : castAll[i].objId);
					break;
				}
			}
			// A hovered object overrides the ground hit: its unsnapped position, projected to
			// radius plus 0.2, becomes the cursor, so drags and clicks start at the object.
			if (hitObjId != 0)
			{
				castObject = true;
				castObjectId = hitObjId;
				castObjectPos = GetObjectPose(hitObjId).position;
				cursorTarget = castObjectPos;
				controller.cmd.test = castObjectPos;
				castGroundPosSnapped = (castGroundPos = castObjectPos);
				castGroundPosSnapped = castGroundPosSnapped.normalized * (planet.realRadius + 0.2f);
				controller.cmd.test = castGroundPosSnapped;
				Vector3 normalized2 = castGroundPosSnapped.normalized;
				if (Physics.Raycast(new Ray(castGroundPosSnapped + normalized2 * 10f, -normalized2), out var hitInfo2, 20f, 8720, QueryTriggerInteraction.Collide))
				{
					controller.cmd.test = hitInfo2.point;
				}
				cursorTarget = castGroundPosSnapped;
				cursorValid = true;
			}
		}
		controller.cmd.state = (cursorValid ? 1 : 0);
		controller.cmd.target = (cursorValid ? cursorTarget : Vector3.zero);
	}

	/// <summary>
	/// Order matters: drag starts are checked first, then commits, then cancel, then per-frame box
	/// updates for whichever mode is current after those steps.
	/// </summary>
	public void Operating()
	{
		bool noModifier = !VFInput.shift && !VFInput.control;
		// A blueprintCopyOperate0 press with a valid cursor starts an Add drag anchored at the
		// snapped cursor.
		if (currSelectMethod == SelectMethod.None && VFInput.blueprintCopyOperate0.onDown && cursorValid)
		{
			currSelectMethod = SelectMethod.Add;
			startGroundPosSnapped = castGroundPosSnapped;
			lastGroundPosSnapped = startGroundPosSnapped;
			InitPreSelectGratBox();
			VFInput.UseMouseLeft();
		}
		else if (currSelectMethod == SelectMethod.None && noModifier && VFInput.rtsCancel.onDown && cursorValid && selectedObjIds.Count > 0)
		{
			if (GlobalObject.timeSinceStart - exitSubModeTime < kDoubleClickThreshold && castObjectId == 0)
			{
				ClearSelection();
				ClearPreSelection();
				RefreshBlueprintData();
				DeterminePreviews();
				currSelectMethod = SelectMethod.None;
			}
			else
			{
				currSelectMethod = SelectMethod.Sub;
				startGroundPosSnapped = castGroundPosSnapped;
				lastGroundPosSnapped = startGroundPosSnapped;
				InitPreSelectGratBox();
				enterSubModeTime = GlobalObject.timeSinceStart;
			}
			VFInput.UseMouseRight();
		}
		// Moving more than 0.1 units from the anchor (squared distance 0.01) counts as a drag; a
		// release without dragging over an object acts as a click.
		bool dragged = (castGroundPosSnapped - startGroundPosSnapped).sqrMagnitude > 0.01f;
		// Add commits on a second press, which lets the player click one corner and then the
		// other, or on a release over an object without dragging. ArrangeSelection refills
		// preSelectObjIds with companion objects, and the second loop adds those companions
		// without arranging them again.
		if (currSelectMethod == SelectMethod.Add && (((VFInput.blueprintCopyOperate0.onDown || VFInput.blueprintCopyOperate1.onDown) && cursorValid) || (VFInput.blueprintCopyOperate0.onUp && castObjectId != 0 && !dragged)))
		{
			foreach (int preSelectObjId in preSelectObjIds)
			{
				selectedObjIds.Add(preSelectObjId);
			}
			preSelectObjIds.Clear();
			ArrangeSelection();
			foreach (int preSelectObjId2 in preSelectObjIds)
			{
				selectedObjIds.Add(preSelectObjId2);
			}
			ClearPreSelection();
			RefreshBlueprintData();
			DeterminePreviews();
			currSelectMethod = SelectMethod.None;
			VFInput.UseMouseLeft();
			VFInput.UseEnterConfirm();
		}
		// Releasing rtsCancel mid-Add abandons the drag and keeps the existing selection.
		if (currSelectMethod == SelectMethod.Add && VFInput.rtsCancel.onUp)
		{
			currSelectMethod = SelectMethod.None;
			startGroundPosSnapped = castGroundPosSnapped;
			lastGroundPosSnapped = startGroundPosSnapped;
			ClearPreSelection();
			DeterminePreviews();
		}
		// Sub commits on any press with a valid cursor, or on an rtsCancel release over a selected
		// object without dragging.
		if (currSelectMethod == SelectMethod.Sub && (((VFInput.blueprintCopyOperate0.onDown || VFInput.rtsCancel.onDown || VFInput.blueprintCopyOperate1.onDown) && cursorValid) || (VFInput.rtsCancel.onUp && castObjectId != 0 && !dragged && selectedObjIds.Contains(castObjectId))))
		{
			// A second rtsCancel press within kDoubleClickThreshold of entering Sub wipes the
			// whole selection.
			if (VFInput.rtsCancel.onDown && GlobalObject.timeSinceStart - enterSubModeTime < kDoubleClickThreshold)
			{
				ClearSelection();
				ClearPreSelection();
			}
			else
			{
				// The pre-selection is removed, ArrangeSelection runs on the reduced set, and any
				// objects it proposes are added back to the selection.
				foreach (int preSelectObjId3 in preSelectObjIds)
				{
					selectedObjIds.Remove(preSelectObjId3);
				}
				preSelectObjIds.Clear();
				ArrangeSelection();
				foreach (int preSelectObjId4 in preSelectObjIds)
				{
					selectedObjIds.Add(preSelectObjId4);
				}
				ClearPreSelection();
			}
			RefreshBlueprintData();
			DeterminePreviews();
			currSelectMethod = SelectMethod.None;
			VFInput.UseMouseRight();
			VFInput.UseEnterConfirm();
			// Read by the double-click check in the idle branch above.
			exitSubModeTime = GlobalObject.timeSinceStart;
		}
		// While dragging, the box is recomputed every frame, but objects are rescanned only when
		// the normalized box changed.
		bool needRefresh = false;
		if (currSelectMethod == SelectMethod.Add)
		{
			DeterminePreSelectGratBox();
			InitDivideLine();
			if (lastPreSelectGratBox != preSelectGratBox)
			{
				DetermineAddPreSelection();
				lastPreSelectGratBox = preSelectGratBox;
				needRefresh = true;
			}
		}
		else if (currSelectMethod == SelectMethod.Sub)
		{
			DeterminePreSelectGratBox();
			if (lastPreSelectGratBox != preSelectGratBox)
			{
				DetermineSubPreSelection();
				lastPreSelectGratBox = preSelectGratBox;
				needRefresh = true;
			}
		}
		else
		{
			// Idle: the anchor follows the cursor, and previews are rebuilt only when the hovered
			// object changes.
			startGroundPosSnapped = castGroundPosSnapped;
			needRefresh = castObjectId != castObjectIdDisplayed;
			if (VFInput.blueprintCopyOperate1.onDown)
			{
				UseToPasteNow();
			}
		}
		if (needRefresh)
		{
			DeterminePreviews();
		}
		// Applied last, so the error cursor wins over anything set earlier in the frame, every
		// frame the flag is set.
		if (hasErrorInserterData)
		{
			actionBuild.model.cursorState = -1;
			actionBuild.model.cursorText = BuildPreview.GetConditionText(EBuildCondition.ErrorInserterData);
		}
	}

	/// <summary>
	/// Rebuilds the blueprint from the current selection; only a non-empty blueprint with no
	/// inserter error is cloned to the clipboard and opened in the paste tool, flagged as coming
	/// from copy.
	/// </summary>
	public void UseToPasteNow()
	{
		RefreshBlueprintData();
		if (!BlueprintData.IsNullOrEmpty(blueprint) && !hasErrorInserterData)
		{
			actionBuild.blueprintClipboard = blueprint.Clone();
			controller.OpenBlueprintPasteMode(blueprint, blueprintPath);
			actionBuild.blueprintPasteTool.openFromCopy = true;
		}
	}

	/// <summary>
	/// Drops drag state and both selections; the refresh then leaves the blueprint empty and the
	/// clipboard null.
	/// </summary>
	public void ResetBlueprint()
	{
		currSelectMethod = SelectMethod.None;
		startGroundPosSnapped = castGroundPosSnapped;
		lastGroundPosSnapped = startGroundPosSnapped;
		ClearPreSelection();
		ClearSelection();
		RefreshBlueprintData();
		DeterminePreviews();
	}

	/// <summary>
	/// Both boxes start as the minimum grat box around the drag start. Within 1e-5 of a pole,
	/// latitude is pinned to ±π/2 and the end longitude is pushed far past the start, so the clamp
	/// in DeterminePreSelectGratBox stretches the box across nearly a full turn.
	/// </summary>
	private void InitPreSelectGratBox()
	{
		BlueprintUtils.GetMinimumGratBox(startGroundPosSnapped.normalized, ref preSelectGratBox);
		preSelectArcBox = preSelectGratBox;
		if (preSelectArcBox.y >= (float)Math.PI / 2f - 1E-05f)
		{
			preSelectArcBox.y = (preSelectArcBox.w = (float)Math.PI / 2f);
			preSelectArcBox.z = preSelectArcBox.x + 628.31854f;
		}
		else if (preSelectArcBox.y <= 0f - ((float)Math.PI / 2f) + 1E-05f)
		{
			preSelectArcBox.y = (preSelectArcBox.w = 0f - ((float)Math.PI / 2f));
			preSelectArcBox.z = preSelectArcBox.x + 628.31854f;
		}
		lastPreSelectGratBox = preSelectGratBox;
	}

	/// <summary>
	/// Does nothing without a valid cursor, so the box freezes where it was.
	/// </summary>
	public void DeterminePreSelectGratBox()
	{
		if (!cursorValid)
		{
			return;
		}
		float longitudeRad = BlueprintUtils.GetLongitudeRad(castGroundPosSnapped.normalized);
		float longitudeRad2 = BlueprintUtils.GetLongitudeRad(lastGroundPosSnapped.normalized);
		float latitudeRad = BlueprintUtils.GetLatitudeRad(castGroundPosSnapped.normalized);
		bool atPole = latitudeRad >= (float)Math.PI / 2f - 1E-05f || latitudeRad <= 0f - ((float)Math.PI / 2f) + 1E-05f;
		// The frame's longitude change is wrapped into [-π, π), so crossing the ±π seam keeps
		// growing the arc instead of jumping. Example: last 3.1, now -3.1; raw -6.2 wraps to about
		// +0.083.
		float value = (atPole ? 0f : (longitudeRad - longitudeRad2));
		value = Mathf.Repeat(value + (float)Math.PI, (float)Math.PI * 2f) - (float)Math.PI;
		preSelectArcBox.endLongitudeRad += value;
		preSelectArcBox.endLatitudeRad = latitudeRad;
		preSelectGratBox = preSelectArcBox;
		// Longitudes are sorted into min and max, and the span is clamped just under 2π. The far
		// edge is then wrapped into [-π, π), so for a box crossing the seam z can end up below x.
		preSelectGratBox.x = ((!(preSelectArcBox.x < preSelectArcBox.z)) ? preSelectArcBox.z : preSelectArcBox.x);
		preSelectGratBox.z = ((!(preSelectArcBox.x > preSelectArcBox.z)) ? preSelectArcBox.z : preSelectArcBox.x);
		if (preSelectArcBox.x < preSelectArcBox.z)
		{
			if (preSelectGratBox.z > preSelectGratBox.x + (float)Math.PI * 2f - 1E-05f - 4E-06f)
			{
				preSelectGratBox.z = preSelectGratBox.x + (float)Math.PI * 2f - 1E-05f - 4E-06f;
			}
			preSelectGratBox.z = Mathf.Repeat(preSelectGratBox.z + (float)Math.PI, (float)Math.PI * 2f) - (float)Math.PI;
		}
		else
		{
			if (preSelectGratBox.x < preSelectGratBox.z - (float)Math.PI * 2f + 1E-05f + 4E-06f)
			{
				preSelectGratBox.x = preSelectGratBox.z - (float)Math.PI * 2f + 1E-05f + 4E-06f;
			}
			preSelectGratBox.x = Mathf.Repeat(preSelectGratBox.x + (float)Math.PI, (float)Math.PI * 2f) - (float)Math.PI;
		}
		preSelectGratBox.y = ((!(preSelectArcBox.y < preSelectArcBox.w)) ? preSelectArcBox.w : preSelectArcBox.y);
		preSelectGratBox.w = ((!(preSelectArcBox.y > preSelectArcBox.w)) ? preSelectArcBox.w : preSelectArcBox.y);
		// Padding is a third of one grid cell's longitude width at 200 segments, taken at
		// whichever of start or cursor has the smaller |y|, plus 0.002 rad of latitude.
		float longitudeRadPerGrid = BlueprintUtils.GetLongitudeRadPerGrid((!(Mathf.Abs(castGroundPosSnapped.y) < Mathf.Abs(startGroundPosSnapped.y))) ? startGroundPosSnapped.normalized : castGroundPosSnapped.normalized, 200);
		preSelectGratBox.Extend(longitudeRadPerGrid * 0.33f, 0.002f);
		if (!atPole)
		{
			lastGroundPosSnapped = castGroundPosSnapped;
		}
	}

	/// <summary>
	/// An arc under 0.01 rad on both axes with an object hovered is a click and pre-selects just
	/// that object. Otherwise every entity and prebuild whose pool entry id matches its index, that
	/// is not yet selected and lies in the box, is pre-selected.
	/// </summary>
	public void DetermineAddPreSelection()
	{
		preSelectObjIds.Clear();
		if (Mathf.Abs(preSelectArcBox.x - preSelectArcBox.z) < 0.01f && Mathf.Abs(preSelectArcBox.y - preSelectArcBox.w) < 0.01f && castObjectId != 0)
		{
			preSelectObjIds.Add(castObjectId);
		}
		else
		{
			EntityData[] entityPool = factory.entityPool;
			int entityCursor = factory.entityCursor;
			for (int i = 1; i < entityCursor; i++)
			{
				int item = i;
				if (entityPool[i].id == i && !selectedObjIds.Contains(item) && preSelectGratBox.InGratBox(entityPool[i].pos))
				{
					preSelectObjIds.Add(item);
				}
			}
			PrebuildData[] prebuildPool = factory.prebuildPool;
			int prebuildCursor = factory.prebuildCursor;
			for (int j = 1; j < prebuildCursor; j++)
			{
				int item2 = -j;
				if (prebuildPool[j].id == j && !selectedObjIds.Contains(item2) && preSelectGratBox.InGratBox(prebuildPool[j].pos))
				{
					preSelectObjIds.Add(item2);
				}
			}
		}
		DetermineChainPreSelection();
	}

	/// <summary>
	/// A click on a selected object pre-selects it and, for multiLevel objects, each selected
	/// object reached by following connection slot 15 repeatedly until it reads 0. A drag
	/// pre-selects selected objects inside the box.
	/// </summary>
	public void DetermineSubPreSelection()
	{
		preSelectObjIds.Clear();
		if (Mathf.Abs(preSelectArcBox.x - preSelectArcBox.z) < 0.01f && Mathf.Abs(preSelectArcBox.y - preSelectArcBox.w) < 0.01f && castObjectId != 0)
		{
			if (selectedObjIds.Contains(castObjectId))
			{
				preSelectObjIds.Add(castObjectId);
				if (GetPrefabDesc(castObjectId).multiLevel)
				{
					int objId = castObjectId;
					int slot;
					do
					{
						factory.ReadObjectConn(objId, 15, out var _, out objId, out slot);
						if (objId != 0 && selectedObjIds.Contains(objId))
						{
							preSelectObjIds.Add(objId);
						}
					}
					while (objId != 0);
				}
			}
		}
		else
		{
			EntityData[] entityPool = factory.entityPool;
			PrebuildData[] prebuildPool = factory.prebuildPool;
			foreach (int selectedObjId in selectedObjIds)
			{
				Vector3 v = ((selectedObjId > 0) ? entityPool[selectedObjId].pos : prebuildPool[-selectedObjId].pos);
				// Positions with length under 1 are never matched.
				if (!(v.x * v.x + v.y * v.y + v.z * v.z < 1f) && preSelectGratBox.InGratBox(v))
				{
					preSelectObjIds.Add(selectedObjId);
				}
			}
		}
		DetermineChainPreSelection();
	}

	/// <summary>
	/// Only while the chain-reaction input is held: adds every object directly connected through
	/// any slot of each pre-selected object, one hop only. Ids are collected in a list first
	/// because the set cannot change while it is being enumerated.
	/// </summary>
	public void DetermineChainPreSelection()
	{
		if (!VFInput._chainReaction)
		{
			return;
		}
		if (_tmp_int_list == null)
		{
			_tmp_int_list = new List<int>();
		}
		_tmp_int_list.Clear();
		foreach (int preSelectObjId in preSelectObjIds)
		{
			int slotCount = GetPrefabDesc(preSelectObjId).slotPoses.Length;
			if (slotCount <= 0)
			{
				continue;
			}
			for (int i = 0; i < slotCount; i++)
			{
				factory.ReadObjectConn(preSelectObjId, i, out var _, out var otherObjId, out var _);
				if (otherObjId != 0)
				{
					_tmp_int_list.Add(otherObjId);
				}
			}
		}
		foreach (int item in _tmp_int_list)
		{
			preSelectObjIds.Add(item);
		}
		_tmp_int_list.Clear();
	}

	/// <summary>
	/// With nothing selected yet, the line sits half a turn from the drag start longitude; for
	/// example a start of 1 gives 1 - π ≈ -2.14.
	/// </summary>
	public void InitDivideLine()
	{
		if (selectedObjIds.Count == 0 && currSelectMethod == SelectMethod.Add)
		{
			divideLineRad = Mathf.Repeat(preSelectArcBox.x, (float)Math.PI * 2f) - (float)Math.PI;
		}
	}

	/// <summary>
	/// Splits 2π into 1000 bins and marks those covered by selected objects. It then puts the line
	/// in the middle of the widest run of empty bins, so the cut falls where no selected building
	/// sits.
	/// </summary>
	public void DetermineDivideLine()
	{
		if (selectedObjIds.Count == 0)
		{
			return;
		}
		if (_divideline_marks == null)
		{
			_divideline_marks = new bool[1001];
		}
		Array.Clear(_divideline_marks, 0, 1001);
		_ = factory.entityPool;
		_ = factory.prebuildPool;
		double step = (double)DoublePi / 1000.0;
		foreach (int selectedObjId in selectedObjIds)
		{
			if (GetPrefabDesc(selectedObjId) == null)
			{
				continue;
			}
			Vector3 normalized = GetObjectPose(selectedObjId).position.normalized;
			float x = normalized.x;
			float latitude = Mathf.Asin(normalized.y);
			float longitude = Mathf.Atan2(x, (0f - normalized.z));
			int longitudeSegmentCount = BlueprintUtils.GetLongitudeSegmentCount(latitude, segment);
			// Each mark is widened by half the number of grid cells one longitude segment spans.
			// Example: segment 200, 50 segments at that latitude: ceil(200/50)=4, (4-1)*0.5=1.5,
			// ceil gives 2, so 5 bins are marked.
			int halfWidth = Mathf.CeilToInt((float)(Mathf.CeilToInt((float)segment / (float)longitudeSegmentCount) - 1) * 0.5f);
			// Longitude is shifted to [0, 2π] and divided by the bin width; a value of 1000 at +π
			// wraps to bin 0.
			int centerMark = (int)Math.Round((longitude + Pi) / step);
			for (int i = -halfWidth; i <= halfWidth; i++)
			{
				int markIndex = (int)Mathf.Repeat(centerMark + i, 1000f);
				_divideline_marks[markIndex] = true;
			}
		}
		int firstMark = -1;
		int lastMark = -1;
		int prevMark = -1;
		int gapStart = -1;
		int maxGap = 0;
		for (int j = 0; j < 1001; j++)
		{
			if (_divideline_marks[j])
			{
				if (prevMark == -1)
				{
					prevMark = j;
					firstMark = j;
					lastMark = j;
					continue;
				}
				int gap = j - prevMark;
				if (gap > maxGap)
				{
					gapStart = prevMark;
					maxGap = gap;
				}
				prevMark = j;
				lastMark = j;
			}
		}
		// The gap that wraps from the last mark back to the first must be strictly larger to win.
		// Example: marks only in 100..300 give a wrap gap of 800, so the line goes at bin 700,
		// which is 700·step - π ≈ 1.26 rad.
		int wrapGap = firstMark + 1000 - lastMark;
		if (wrapGap > maxGap)
		{
			int lineMark = lastMark + wrapGap / 2;
			divideLineRad = Mathf.Repeat((float)((double)lineMark * step), (float)Math.PI * 2f) - (float)Math.PI;
		}
		else
		{
			int lineMark2 = gapStart + maxGap / 2;
			divideLineRad = (float)((double)lineMark2 * step - 3.1415927410125732);
		}
	}

	/// <summary>
	/// Fixes the selection's edges. Objects it proposes go into preSelectObjIds, and only when
	/// _canAddPreSelect is true. Objects to drop go into _tmp_int_list and are removed after the
	/// loop, because the set cannot change during enumeration.
	/// </summary>
	public void ArrangeSelection(bool _canAddPreSelect = true)
	{
		if (_tmp_int_list == null)
		{
			_tmp_int_list = new List<int>();
		}
		_tmp_int_list.Clear();
		foreach (int selectedObjId in selectedObjIds)
		{
			PrefabDesc prefabDesc = GetPrefabDesc(selectedObjId);
			bool isBelt = prefabDesc.isBelt;
			bool connExists;
			int objId;
			// An inserter stays only if the object on its slot 0 or slot 1 is also selected.
			if (prefabDesc.isInserter)
			{
				bool linked = false;
				factory.ReadObjectConn(selectedObjId, 0, out connExists, out objId, out var _);
				if (objId != 0 && selectedObjIds.Contains(objId))
				{
					linked = true;
				}
				factory.ReadObjectConn(selectedObjId, 1, out connExists, out objId, out var _);
				if (objId != 0 && selectedObjIds.Contains(objId))
				{
					linked = true;
				}
				if (!linked)
				{
					_tmp_int_list.Add(selectedObjId);
				}
				continue;
			}
			objId = selectedObjId;
			// For multiLevel objects, every object reached through slot 14, one after another, is
			// proposed.
			if (prefabDesc.multiLevel)
			{
				do
				{
					factory.ReadObjectConn(objId, 14, out connExists, out objId, out var _);
					if (objId != 0 && _canAddPreSelect)
					{
						preSelectObjIds.Add(objId);
					}
				}
				while (objId != 0);
			}
			// For storage addons, the object on slot 0 and its slot-14 chain are proposed.
			if (prefabDesc.addonType != EAddonType.None && prefabDesc.addonType == EAddonType.Storage)
			{
				objId = selectedObjId;
				factory.ReadObjectConn(objId, 0, out connExists, out objId, out var _);
				if (objId != 0 && _canAddPreSelect)
				{
					preSelectObjIds.Add(objId);
					do
					{
						factory.ReadObjectConn(objId, 14, out connExists, out objId, out var _);
						if (objId != 0 && _canAddPreSelect)
						{
							preSelectObjIds.Add(objId);
						}
					}
					while (objId != 0);
				}
			}
			// For non-belts, an unselected belt on slots 0 to 13 is proposed when its own slot 0
			// leads to a selected belt.
			if (!isBelt)
			{
				for (int i = 0; i < 14; i++)
				{
					factory.ReadObjectConn(selectedObjId, i, out connExists, out objId, out var _);
					if (connExists && objId != 0 && ObjectIsBelt(objId) && !selectedObjIds.Contains(objId))
					{
						factory.ReadObjectConn(objId, 0, out var _, out var objId2, out var _);
						if (objId2 != 0 && ObjectIsBelt(objId2) && selectedObjIds.Contains(objId2) && _canAddPreSelect)
						{
							preSelectObjIds.Add(objId);
						}
					}
				}
			}
			if (!isBelt)
			{
				continue;
			}
			bool hubSelected = false;
			bool hasHub = false;
			// A belt's first neighbour on slot 0 or 1 that is neither belt nor inserter decides
			// its fate: if that neighbour is selected, belts on slots 0 to 3 are proposed; if it
			// is not selected, the belt is dropped.
			for (int j = 0; j < 2; j++)
			{
				factory.ReadObjectConn(selectedObjId, j, out connExists, out objId, out var _);
				if (objId != 0 && !ObjectIsBelt(objId) && !ObjectIsInserter(objId))
				{
					hubSelected = selectedObjIds.Contains(objId);
					hasHub = true;
					break;
				}
			}
			if (hubSelected)
			{
				for (int k = 0; k < 4; k++)
				{
					factory.ReadObjectConn(selectedObjId, k, out connExists, out objId, out var _);
					if (objId != 0 && ObjectIsBelt(objId) && _canAddPreSelect)
					{
						preSelectObjIds.Add(objId);
					}
				}
				continue;
			}
			if (hasHub)
			{
				_tmp_int_list.Add(selectedObjId);
				continue;
			}
			// A belt with no such neighbour proposes the belt on its slot 0 when that belt's own
			// slot 0 leads to a selected object that is neither belt nor inserter.
			factory.ReadObjectConn(selectedObjId, 0, out connExists, out objId, out var _);
			if (objId != 0 && ObjectIsBelt(objId))
			{
				factory.ReadObjectConn(objId, 0, out connExists, out var nextObjId, out var _);
				if (nextObjId != 0 && !ObjectIsBelt(nextObjId) && !ObjectIsInserter(nextObjId) && selectedObjIds.Contains(nextObjId) && _canAddPreSelect)
				{
					preSelectObjIds.Add(objId);
				}
			}
		}
		foreach (int item in _tmp_int_list)
		{
			selectedObjIds.Remove(item);
		}
	}

	public void ClearSelection()
	{
		selectedObjIds.Clear();
	}

	/// <summary>
	/// Also zeroes all three boxes, so the next frame's change test compares against the zero box.
	/// </summary>
	public void ClearPreSelection()
	{
		preSelectObjIds.Clear();
		preSelectGratBox = (lastPreSelectGratBox = (preSelectArcBox = BPGratBox.zero));
	}

	/// <summary>
	/// Rebuilds every preview from scratch. The pre-selection is coloured by mode, selected objects
	/// outside it as Ok, and the hovered object last, so it may get a second preview. Any inserter
	/// error overrides the colour. Anim data is uploaded and the GPU manager is synced at the end.
	/// </summary>
	public void DeterminePreviews()
	{
		ResetBuildPreviews();
		foreach (int preSelectObjId in preSelectObjIds)
		{
			BuildPreview buildPreview = GetBuildPreview(preSelectObjId);
			buildPreview.condition = ((currSelectMethod == SelectMethod.Add) ? EBuildCondition.BlueprintPreSelectObj : EBuildCondition.BlueprintDeleteSelectObj);
			if (!CheckInserterDataLegal(preSelectObjId))
			{
				buildPreview.condition = EBuildCondition.ErrorInserterData;
			}
			AddBPGPUIModel(buildPreview);
		}
		foreach (int selectedObjId in selectedObjIds)
		{
			if (!preSelectObjIds.Contains(selectedObjId))
			{
				BuildPreview buildPreview2 = GetBuildPreview(selectedObjId);
				buildPreview2.condition = EBuildCondition.Ok;
				if (!CheckInserterDataLegal(selectedObjId))
				{
					buildPreview2.condition = EBuildCondition.ErrorInserterData;
				}
				AddBPGPUIModel(buildPreview2);
			}
		}
		if (castObjectId != 0)
		{
			BuildPreview buildPreview3 = GetBuildPreview(castObjectId);
			// The hovered object shows the delete colour only in Sub; when idle or adding it shows
			// the pre-select colour.
			buildPreview3.condition = ((currSelectMethod != SelectMethod.Sub) ? EBuildCondition.BlueprintPreSelectObj : EBuildCondition.BlueprintDeleteSelectObj);
			if (!CheckInserterDataLegal(castObjectId))
			{
				buildPreview3.condition = EBuildCondition.ErrorInserterData;
			}
			AddBPGPUIModel(buildPreview3);
		}
		castObjectIdDisplayed = castObjectId;
		SyncAnimBuffer();
		planet.factoryModel.bpgpuiManager.animBuffer = animBuffer;
		planet.factoryModel.bpgpuiManager.SyncAllGPUBuffer();
	}

	/// <summary>
	/// Only belt previews with a GPU model are handled. Codes are belt speed times 10, with 100 for
	/// pre-select and 1000 for delete. Built belts get the code as their render state; prebuild
	/// belts are drawn as connRenderer points using the same code.
	/// </summary>
	public override void UpdatePreviewModels(BuildModel model)
	{
		for (int i = 1; i < bpCursor; i++)
		{
			BuildPreview buildPreview = bpPool[i];
			if (buildPreview == null || buildPreview.bpgpuiModelId <= 0 || !buildPreview.isConnNode)
			{
				continue;
			}
			if (buildPreview.objId > 0)
			{
				int state = buildPreview.desc.beltSpeed * 10;
				if (buildPreview.condition == EBuildCondition.BlueprintPreSelectObj)
				{
					state = 100;
				}
				if (buildPreview.condition == EBuildCondition.BlueprintDeleteSelectObj)
				{
					state = 1000;
				}
				factory.cargoTraffic.SetBeltState(factory.entityPool[buildPreview.objId].beltId, state);
				continue;
			}
			uint color = (uint)(buildPreview.desc.beltSpeed * 10);
			if (buildPreview.condition == EBuildCondition.BlueprintPreSelectObj)
			{
				color = 100u;
			}
			if (buildPreview.condition == EBuildCondition.BlueprintDeleteSelectObj)
			{
				color = 1000u;
			}
			// A major point is drawn when either end is missing or coverbp is set.
			if (buildPreview.outputObjId == 0 || buildPreview.inputObjId == 0 || buildPreview.coverbp != null)
			{
				model.connRenderer.AddBlueprintBeltMajorPoint(buildPreview.lpos, buildPreview.lrot, color);
			}
			else
			{
				model.connRenderer.AddBlueprintBeltPoint(buildPreview.lpos, buildPreview.lrot, color);
			}
		}
	}

	/// <summary>
	/// Skips previews without a model id or without a mesh. The colour packs into state as bytes R,
	/// G, B, A from high to low; for example (255, 128, 0, 255) gives 0xFF8000FF. Built entities
	/// first copy their live anim data.
	/// </summary>
	public void AddBPGPUIModel(BuildPreview _bp)
	{
		if (_bp == null || _bp.bpgpuiModelId <= 0 || !_bp.needModel)
		{
			return;
		}
		ModelProto modelProto = LDB.models.Select(_bp.desc.modelIndex);
		// Renderer type 2 also passes the second pose and the t1/t2 flags.
		if (modelProto.RendererType == 2)
		{
			GetInserterT1T2(_bp.objId, out var t, out var t2);
			Color32 color = Configs.builtin.copySelectedColor;
			if (_bp.condition == EBuildCondition.BlueprintPreSelectObj)
			{
				color = Configs.builtin.copyPreselectColor;
			}
			else if (_bp.condition == EBuildCondition.BlueprintDeleteSelectObj)
			{
				color = Configs.builtin.copyDeleteColor;
			}
			else if (_bp.condition == EBuildCondition.ErrorInserterData)
			{
				color = Configs.builtin.copyErrorColor;
			}
			if (_bp.objId > 0)
			{
				animPool[_bp.bpgpuiModelId] = factory.entityAnimPool[_bp.objId];
			}
			animPool[_bp.bpgpuiModelId].state = ((uint)color.r << 24) + ((uint)color.g << 16) + ((uint)color.b << 8) + color.a;
			planet.factoryModel.bpgpuiManager.AddBuildPreviewModel(_bp.desc.modelIndex, out _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, _bp.lpos2, _bp.lrot2, t ? 1 : 0, t2 ? 1 : 0, setBuffer: false);
			return;
		}
		// Renderer type 3 also passes whether slot 14 has a connection.
		if (modelProto.RendererType == 3)
		{
			factory.ReadObjectConn(_bp.objId, 14, out var _, out var objId, out var _);
			Color32 color2 = Configs.builtin.copySelectedColor;
			if (_bp.condition == EBuildCondition.BlueprintPreSelectObj)
			{
				color2 = Configs.builtin.copyPreselectColor;
			}
			else if (_bp.condition == EBuildCondition.BlueprintDeleteSelectObj)
			{
				color2 = Configs.builtin.copyDeleteColor;
			}
			else if (_bp.condition == EBuildCondition.ErrorInserterData)
			{
				color2 = Configs.builtin.copyErrorColor;
			}
			if (_bp.objId > 0)
			{
				animPool[_bp.bpgpuiModelId] = factory.entityAnimPool[_bp.objId];
			}
			animPool[_bp.bpgpuiModelId].state = ((uint)color2.r << 24) + ((uint)color2.g << 16) + ((uint)color2.b << 8) + color2.a;
			planet.factoryModel.bpgpuiManager.AddBuildPreviewModel(_bp.desc.modelIndex, out _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, (uint)((objId != 0) ? 1 : 0), setBuffer: false);
			return;
		}
		Color32 color3 = Configs.builtin.copySelectedColor;
		if (_bp.condition == EBuildCondition.BlueprintPreSelectObj)
		{
			color3 = Configs.builtin.copyPreselectColor;
		}
		else if (_bp.condition == EBuildCondition.BlueprintDeleteSelectObj)
		{
			color3 = Configs.builtin.copyDeleteColor;
		}
		else if (_bp.condition == EBuildCondition.ErrorInserterData)
		{
			color3 = Configs.builtin.copyErrorColor;
		}
		if (_bp.objId > 0)
		{
			animPool[_bp.bpgpuiModelId] = factory.entityAnimPool[_bp.objId];
		}
		animPool[_bp.bpgpuiModelId].state = ((uint)color3.r << 24) + ((uint)color3.g << 16) + ((uint)color3.b << 8) + color3.a;
		// Ejectors also carry their localDir.z in the power field.
		if (_bp.objId > 0 && _bp.desc.isEjector)
		{
			animPool[_bp.bpgpuiModelId].power = factory.factorySystem.ejectorPool[factory.entityPool[_bp.objId].ejectorId].localDir.z;
		}
		planet.factoryModel.bpgpuiManager.AddBuildPreviewModel(_bp.desc.modelIndex, out _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, setBuffer: false);
	}

	/// <summary>
	/// GenerateGratBox must run first: it also computes divideLineRad, which GenerateBlueprintData
	/// uses. The clipboard is set to null when the result is empty.
	/// </summary>
	public void RefreshBlueprintData()
	{
		GenerateGratBox();
		GenerateBlueprintData();
		actionBuild.blueprintClipboard = blueprint.Clone();
		if (BlueprintData.IsNullOrEmpty(actionBuild.blueprintClipboard))
		{
			actionBuild.blueprintClipboard = null;
		}
		uiInspector.Refresh(false, true, true);
	}

	/// <summary>
	/// A missing proto or prefab resets the preview. needModel holds only when the first LOD mesh
	/// exists. Inserters take their second pose from GetObjectPose2.
	/// </summary>
	public void GeneratePreviewByObjId(BuildPreview _bp, int _objId)
	{
		ItemProto itemProto = GetItemProto(_objId);
		PrefabDesc prefabDesc = GetPrefabDesc(_objId);
		if (prefabDesc == null || itemProto == null)
		{
			_bp.ResetAll();
			return;
		}
		Pose objectPose = GetObjectPose(_objId);
		Pose pose = (prefabDesc.isInserter ? GetObjectPose2(_objId) : objectPose);
		_bp.item = itemProto;
		_bp.desc = prefabDesc;
		_bp.lpos = objectPose.position;
		_bp.lrot = objectPose.rotation;
		_bp.lpos2 = objectPose.position;
		_bp.lrot2 = objectPose.rotation;
		_bp.objId = _objId;
		_bp.genNearColliderArea2 = 0f;
		if (_bp.desc.lodCount > 0 && _bp.desc.lodMeshes != null && _bp.desc.lodMeshes[0] != null)
		{
			_bp.needModel = true;
		}
		else
		{
			_bp.needModel = false;
		}
		_bp.isConnNode = prefabDesc.isBelt;
		// On belt slots 0 to 3, a connection with connExists set is the output, the first other
		// connection becomes the input, and any further one sets coverbp.
		if (prefabDesc.isBelt)
		{
			for (int i = 0; i < 4; i++)
			{
				factory.ReadObjectConn(_objId, i, out var connExists, out var objId, out var _);
				if (objId != 0)
				{
					if (connExists)
					{
						_bp.outputObjId = objId;
					}
					else if (_bp.inputObjId == 0)
					{
						_bp.inputObjId = objId;
					}
					else
					{
						_bp.coverbp = _bp;
					}
				}
			}
		}
		if (prefabDesc.isInserter)
		{
			_bp.lpos2 = pose.position;
			_bp.lrot2 = pose.rotation;
		}
	}

	/// <summary>
	/// Leaves the cursor at 0 for an empty selection.
	/// </summary>
	public void GenerateGratBox()
	{
		curActiveAreaGratBoxCursor = 0;
		if (selectedObjIds.Count == 0)
		{
			return;
		}
		DetermineDivideLine();
		if (selectedObjIds.Count > _tmp_selected_ids.Length)
		{
			_tmp_selected_ids = new int[(int)((double)selectedObjIds.Count * 1.5)];
		}
		Array.Clear(_tmp_selected_ids, 0, _tmp_selected_ids.Length);
		selectedObjIds.CopyTo(_tmp_selected_ids);
		_tmp_selected_cnt = selectedObjIds.Count;
		BPGratBox boundingRange = BlueprintUtils.GetBoundingRange(planet, actionBuild.planetAux, _tmp_selected_ids, _tmp_selected_cnt, divideLineRad);
		float longitudeRadPerGrid = BlueprintUtils.GetLongitudeRadPerGrid(boundingRange.startLatitudeRad, segment);
		float latitudeRadPerGrid = BlueprintUtils.GetLatitudeRadPerGrid(segment);
		// Small selections get extra padding: max(3 - cells/2, 1) cells per axis with integer
		// halving. A width of 2 cells gives 2 cells of padding; a width of 10 gives 1.
		float x = Math.Max(3 - Mathf.RoundToInt(boundingRange.width / longitudeRadPerGrid) / 2, 1);
		float z = Math.Max(3 - Mathf.RoundToInt(boundingRange.height / latitudeRadPerGrid) / 2, 1);
		boundingRange = BlueprintUtils.GetExtendedGratBox(boundingRange, x, z);
		curActiveAreaGratBoxCursor = BlueprintUtils.SplitGratBoxInTropicAreas(boundingRange, tropicGratBoxRadRangeArr, displayGratBoxArr, segment);
		Array.Clear(_tmp_selected_ids, 0, _tmp_selected_ids.Length);
	}

	/// <summary>
	/// Returns false and empties the blueprint when nothing is selected. An inserter error only
	/// sets the flag; the blueprint is still generated.
	/// </summary>
	public bool GenerateBlueprintData()
	{
		hasErrorInserterData = false;
		if (selectedObjIds.Count == 0)
		{
			blueprint.ResetContentAsEmpty();
			return false;
		}
		foreach (int selectedObjId in selectedObjIds)
		{
			if (!CheckInserterDataLegal(selectedObjId))
			{
				hasErrorInserterData = true;
				break;
			}
		}
		if (selectedObjIds.Count > _tmp_selected_ids.Length)
		{
			_tmp_selected_ids = new int[(int)((double)selectedObjIds.Count * 1.5)];
		}
		Array.Clear(_tmp_selected_ids, 0, _tmp_selected_ids.Length);
		selectedObjIds.CopyTo(_tmp_selected_ids);
		_tmp_selected_cnt = selectedObjIds.Count;
		BlueprintUtils.GenerateBlueprintData(blueprint, planet, actionBuild.planetAux, _tmp_selected_ids, _tmp_selected_cnt, divideLineRad);
		blueprint.CheckBuildingData();
		Array.Clear(_tmp_selected_ids, 0, _tmp_selected_ids.Length);
		return true;
	}

	/// <summary>
	/// Keeps preview objects for reuse but resets them, zeroes anim and recycle data, restarts the
	/// cursor at 1 and uploads the zeroed anim data.
	/// </summary>
	public void ResetBuildPreviews()
	{
		if (planet != null && planet.factoryLoaded && planet.factoryModel.bpgpuiManager != null)
		{
			planet.factoryModel.bpgpuiManager.Reset();
		}
		for (int i = 0; i < bpPool.Length; i++)
		{
			if (bpPool[i] != null)
			{
				bpPool[i].ResetAll();
			}
		}
		Array.Clear(animPool, 0, bpPoolCapacity);
		Array.Clear(bpRecycle, 0, bpPoolCapacity);
		bpCursor = 1;
		bpRecycleCursor = 0;
		animBuffer.SetData(animPool);
	}

	/// <summary>
	/// Unlike ResetBuildPreviews, this drops the objects and releases the compute buffer.
	/// </summary>
	public void FreeBuildPreviews()
	{
		if (planet != null && planet.factoryLoaded && planet.factoryModel.bpgpuiManager != null)
		{
			planet.factoryModel.bpgpuiManager.Reset();
		}
		for (int i = 0; i < bpPool.Length; i++)
		{
			if (bpPool[i] != null)
			{
				bpPool[i].Free();
				bpPool[i] = null;
			}
		}
		animPool = null;
		bpPool = null;
		bpCursor = 1;
		bpPoolCapacity = 0;
		bpRecycle = null;
		bpRecycleCursor = 0;
		if (animBuffer != null)
		{
			animBuffer.Release();
			animBuffer = null;
		}
	}

	/// <summary>
	/// Reallocates all three arrays and copies min(old, new) entries of previews and anim data; the
	/// recycle stack starts empty. Example: 256 slots full, index 256 requested, capacity becomes
	/// 512.
	/// </summary>
	private void SetDisplayPreviewCapacity(int newCapacity)
	{
		BuildPreview[] sourceArray = bpPool;
		AnimData[] sourceArray2 = animPool;
		bpPool = new BuildPreview[newCapacity];
		animPool = new AnimData[newCapacity];
		bpRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, 0, bpPool, 0, (newCapacity > bpPoolCapacity) ? bpPoolCapacity : newCapacity);
			Array.Copy(sourceArray2, 0, animPool, 0, (newCapacity > bpPoolCapacity) ? bpPoolCapacity : newCapacity);
		}
		bpPoolCapacity = newCapacity;
		if (animBuffer != null)
		{
			animBuffer.Release();
		}
		// The new buffer is not filled here; SyncAnimBuffer uploads later.
		animBuffer = new ComputeBuffer(newCapacity, 20);
	}

	/// <summary>
	/// Pops a recycled index first, last freed first out, and otherwise takes the next cursor
	/// index, doubling the pool when that reaches capacity. The index is also used as the anim slot
	/// and GPU model id, and its anim data is cleared.
	/// </summary>
	public BuildPreview GetBuildPreview(int objId)
	{
		int index;
		if (bpRecycleCursor > 0)
		{
			index = bpRecycle[--bpRecycleCursor];
			BuildPreview buildPreview = bpPool[index];
			if (buildPreview == null)
			{
				buildPreview = new BuildPreview();
				bpPool[index] = buildPreview;
			}
			GeneratePreviewByObjId(buildPreview, objId);
			animPool[index] = default(AnimData);
			buildPreview.previewIndex = index;
			buildPreview.bpgpuiModelId = index;
			return buildPreview;
		}
		index = bpCursor++;
		if (index == bpPoolCapacity)
		{
			SetDisplayPreviewCapacity(bpPoolCapacity * 2);
		}
		BuildPreview buildPreview2 = bpPool[index];
		if (buildPreview2 == null)
		{
			buildPreview2 = new BuildPreview();
			bpPool[index] = buildPreview2;
		}
		GeneratePreviewByObjId(buildPreview2, objId);
		animPool[index] = default(AnimData);
		buildPreview2.previewIndex = index;
		buildPreview2.bpgpuiModelId = index;
		return buildPreview2;
	}

	/// <summary>
	/// Clears the slot's anim fields and pushes the index onto the recycle stack for
	/// GetBuildPreview.
	/// </summary>
	public void RemoveBuildPreview(int id)
	{
		if (bpPool[id] != null && bpPool[id].previewIndex >= 0)
		{
			animPool[id].time = 0f;
			animPool[id].prepare_length = 0f;
			animPool[id].working_length = 0f;
			animPool[id].state = 0u;
			animPool[id].power = 0f;
			bpPool[id].ResetAll();
			bpRecycle[bpRecycleCursor++] = id;
		}
	}

	public void SyncAnimBuffer()
	{
		if (animBuffer != null)
		{
			animBuffer.SetData(animPool);
		}
	}

	/// <summary>
	/// When an object's id changes, for example a prebuild turning into an entity, the old id is
	/// swapped for the new one in both sets so the selection follows it.
	/// </summary>
	public override void NotifyBuilt(int preObjId, int postObjId)
	{
		base.NotifyBuilt(preObjId, postObjId);
		if (postObjId == preObjId)
		{
			return;
		}
		if (preSelectObjIds.Remove(preObjId))
		{
			preSelectObjIds.Add(postObjId);
		}
		if (selectedObjIds.Remove(preObjId))
		{
			selectedObjIds.Add(postObjId);
		}
	}

	public override void NotifyDismantled(int objId)
	{
		base.NotifyDismantled(objId);
		preSelectObjIds.Remove(objId);
		selectedObjIds.Remove(objId);
	}

	public override void NotifyKilled(int preObjId, int postObjId)
	{
		base.NotifyKilled(preObjId, postObjId);
		if (preSelectObjIds.Remove(preObjId))
		{
			preSelectObjIds.Add(postObjId);
		}
		if (selectedObjIds.Remove(preObjId))
		{
			selectedObjIds.Add(postObjId);
		}
	}

	/// <summary>
	/// Cancels any drag, drops selected objects whose item id matches, and then runs
	/// ArrangeSelection with proposals off, so it only drops inserters and belts left without their
	/// partners.
	/// </summary>
	public void RemoveByItemProto(int itemId)
	{
		if (_tmp_int_list == null)
		{
			_tmp_int_list = new List<int>();
		}
		currSelectMethod = SelectMethod.None;
		startGroundPosSnapped = castGroundPosSnapped;
		lastGroundPosSnapped = startGroundPosSnapped;
		ClearPreSelection();
		DeterminePreviews();
		_tmp_int_list.Clear();
		foreach (int selectedObjId in selectedObjIds)
		{
			if (GetItemProto(selectedObjId).ID == itemId)
			{
				_tmp_int_list.Add(selectedObjId);
			}
		}
		foreach (int item in _tmp_int_list)
		{
			selectedObjIds.Remove(item);
		}
		_tmp_int_list.Clear();
		ArrangeSelection(_canAddPreSelect: false);
		RefreshBlueprintData();
		DeterminePreviews();
	}

	/// <summary>
	/// With a selection, Esc only clears it and the tool stays open. With none, Esc or an in-scene
	/// right click closes the tool when idle, and Esc cancels an ongoing drag. Esc and the right
	/// click are consumed whenever they occurred.
	/// </summary>
	public override void EscLogic()
	{
		bool inScene = !VFInput.onGUI && VFInput.inScreen && !VFInput.inputing;
		bool escPressed = VFInput.escKey.onDown || VFInput.escape;
		bool rightCancel = !VFInput._godModeMechaMove && VFInput.rtsCancel.onDown && inScene;
		bool closeTool = false;
		bool resetSelection = false;
		if (selectedObjIds.Count > 0)
		{
			if (escPressed)
			{
				resetSelection = true;
			}
		}
		else
		{
			if (rightCancel && currSelectMethod == SelectMethod.None)
			{
				closeTool = true;
			}
			if (escPressed)
			{
				if (currSelectMethod == SelectMethod.None)
				{
					closeTool = true;
				}
				else
				{
					resetSelection = true;
				}
			}
		}
		if (resetSelection)
		{
			ResetBlueprint();
		}
		if (closeTool)
		{
			player.SetHandItems(0, 0, 0);
			_Close();
			actionBuild.Close();
		}
		if (escPressed)
		{
			VFInput.UseEscape();
		}
		if (rightCancel)
		{
			VFInput.UseMouseRight();
		}
	}

	/// <summary>
	/// Null prefabs fail and non-inserters pass. The slot-0 link must have connExists set and the
	/// slot-1 link must not.
	/// </summary>
	public bool CheckInserterDataLegal(int _objId)
	{
		PrefabDesc prefabDesc = GetPrefabDesc(_objId);
		if (prefabDesc == null)
		{
			return false;
		}
		if (!prefabDesc.isInserter)
		{
			return true;
		}
		Pose objectPose = GetObjectPose(_objId);
		Pose objectPose2 = GetObjectPose2(_objId);
		factory.ReadObjectConn(_objId, 0, out var connExists, out var objId, out var slot);
		factory.ReadObjectConn(_objId, 1, out var connExists2, out var objId2, out var slot2);
		if ((objId != 0 && !connExists) || (objId2 != 0 && connExists2))
		{
			return false;
		}
		if (objId != 0)
		{
			PrefabDesc prefabDesc2 = GetPrefabDesc(objId);
			if (prefabDesc2 == null)
			{
				return false;
			}
			// For a non-belt target with a valid slot, the matching inserter pose must lie within
			// 0.8 units of the slot pose, and the slot's forward must not point against the
			// inserter's direction.
			if (!prefabDesc2.isBelt && prefabDesc2.slotPoses.Length > slot)
			{
				Pose objectPose3 = GetObjectPose(objId);
				Pose pose = prefabDesc2.slotPoses[slot].GetTransformedBy(new Pose(objectPose3.position, objectPose3.rotation));
				if ((objectPose2.position - pose.position).magnitude > 0.8f)
				{
					return false;
				}
				if (Vector3.Dot(pose.forward, (objectPose.position - objectPose2.position).normalized) < 0f)
				{
					return false;
				}
			}
		}
		if (objId2 != 0)
		{
			PrefabDesc prefabDesc3 = GetPrefabDesc(objId2);
			if (prefabDesc3 == null)
			{
				return false;
			}
			if (!prefabDesc3.isBelt && prefabDesc3.slotPoses.Length > slot2)
			{
				Pose objectPose4 = GetObjectPose(objId2);
				Pose pose2 = prefabDesc3.slotPoses[slot2].GetTransformedBy(new Pose(objectPose4.position, objectPose4.rotation));
				if ((objectPose.position - pose2.position).magnitude > 0.8f)
				{
					return false;
				}
				if (Vector3.Dot(pose2.forward, (objectPose2.position - objectPose.position).normalized) < 0f)
				{
					return false;
				}
			}
		}
		return true;
	}
}
