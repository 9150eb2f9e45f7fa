/*
 * Pastes a blueprint onto a planet surface. It runs in two stages driven by controller.cmd.stage.
 * In stage 0, each tick raycasts the mouse to a snapped ground point, turns the hover or drag into
 * snapped anchor dots, builds lat/long area boxes from them, and refreshes GPU-instanced previews.
 * Releasing a valid drag switches to stage 1, which runs the full per-building
 * CheckBuildConditions with preview colliders active and either builds at once or waits for a
 * confirm or force input. The dots, grat boxes, preview pool, anim/sign buffers and the per-frame
 * error list are shared by all of these steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildTool_BlueprintPaste : BuildTool
{
	/// <summary>
	/// Data being pasted. A null or empty blueprint in stage 0 makes the next tick close both this
	/// tool and the build action, and DetermineActive returns false while it is null.
	/// </summary>
	public BlueprintData blueprint;

	/// <summary>
	/// Result of the full CheckBuildConditions, set only when a drag is released with a passing
	/// prestage. Operating reads it to choose between the normal confirm input and the force-build
	/// input.
	/// </summary>
	public bool buildCondition;

	/// <summary>
	/// Set by UpdateRaycast each tick: true when the ground ray hit a collider on the Terrain or
	/// Water layer. It is passed to planetAux.Snap, so snapping can differ between bare terrain and
	/// other surfaces.
	/// </summary>
	public bool castTerrain;

	public bool castPlatform;

	public bool castGround;

	/// <summary>
	/// True from the press of paste operate0 (with a passing prestage) until its release. While
	/// set, UpdateRaycast pins the snapped cursor to the start point's radius and
	/// DeterminAnchorType ignores input.
	/// </summary>
	public bool isDragging;

	/// <summary>
	/// Fixed 15-slot buffer of snapped anchor points, allocated in _OnInit. Only the first
	/// dotsCursor entries are meaningful; hovering fills just index 0, while a drag may fill
	/// several via SnapDotsByGratBoxNonAlloc.
	/// </summary>
	public Vector3[] dotsSnapped;

	/// <summary>
	/// Count of valid dotsSnapped entries: 0 when the cursor is off the ground, 1 while hovering or
	/// for multi-area blueprints, otherwise whatever the grat-box snapping produced.
	/// </summary>
	public int dotsCursor;

	public bool cursorValid;

	public Vector3 cursorTarget;

	public bool openFromCopy;

	/// <summary>
	/// Number of valid entries in bpGratBoxArr and bpGratBoxConditionArr, returned by
	/// GenerateAreaGratBoxByBPData. Every loop over the boxes stops here rather than at the 64-slot
	/// array length.
	/// </summary>
	public int gratBoxCursor;

	public BPGratBox[] bpGratBoxArr;

	/// <summary>
	/// Per-box failure counts. A positive x, y, z or w maps, in CheckBuildConditionsPrestage, to
	/// area crossing a tropic, not enough space, anchor not aligned to a tropic, and wrong tropic
	/// ratio respectively.
	/// </summary>
	public IntVector4[] bpGratBoxConditionArr;

	/// <summary>
	/// Reusable preview objects; only the first bpCursor are live. Entries beyond bpCursor may
	/// still exist and are freed, not nulled, by ResetBuildPreviews.
	/// </summary>
	public BuildPreview[] bpPool;

	/// <summary>
	/// Per-instance animation state uploaded to animBuffer. It is indexed by a preview's
	/// bpgpuiModelId, so it is sized bpCursor + 1 whenever the pool is rebuilt.
	/// </summary>
	public AnimData[] animPool;

	/// <summary>
	/// GPU copy of animPool with a 20-byte stride, which has to match the AnimData struct size for
	/// SetData to accept the array. Released and recreated on every pool rebuild.
	/// </summary>
	public ComputeBuffer animBuffer;

	public SignData[] signPool;

	/// <summary>
	/// GPU copy of signPool with a 56-byte stride, which has to match SignData. It is bound to
	/// bpSignMat in OnCameraPostRender.
	/// </summary>
	public ComputeBuffer bpSignBuffer;

	/// <summary>
	/// Created lazily from the built-in entity sign material the first time signs are drawn, and
	/// destroyed in FreeBuildPreviews.
	/// </summary>
	public Material bpSignMat;

	public int bpCursor;

	public int gratAreaCount;

	/// <summary>
	/// Rotation in degrees, kept in [0, 360). Single-area blueprints step by 270, so 0, 270, 180,
	/// 90. Multi-area ones step by 180, or have it forced to 0 or 180 by hemisphere in
	/// DeterminRotate.
	/// </summary>
	public float yaw;

	/// <summary>
	/// Which point of the blueprint sits under the cursor; passed to RecalculateCursorPos and
	/// RecoverOldCursorPos. The values it cycles through depend on the blueprint's area shape (see
	/// DeterminAnchorType).
	/// </summary>
	public int anchorType;

	/// <summary>
	/// Marker object created in _OnOpen and destroyed in _OnClose. GenerateBlueprintGratBoxes moves
	/// it to the anchor position just above the terrain.
	/// </summary>
	public GameObject anchorObj;

	private const float Pi = 3.1415927f;

	private const float HalfPi = 1.5707964f;

	private const float DoublePi = 6.2831855f;

	private UIBlueprintInspector uiInspector;

	/// <summary>
	/// Set when the minus, plus or style key changes drag_box_size during a drag.
	/// DeterminePreviewsPrestage then rebuilds the preview pool even if the preview count happens
	/// to be unchanged.
	/// </summary>
	private bool drag_box_size_changed;

	/// <summary>
	/// Captured in GenerateBlueprintGratBoxes from the single previous box before it is
	/// regenerated: true when either latitude bound is within 0.0005 rad of a pole. It forces one
	/// pool rebuild in the next DeterminePreviewsPrestage, which then clears it.
	/// </summary>
	private bool _gratbox_contain_pole;

	/// <summary>
	/// Scratch maps from a position hash to a preview index, one per hash grid, used only inside
	/// ArrangeOverlapBP. They are cleared at its start and end so no stale indices survive between
	/// calls.
	/// </summary>
	private Dictionary<long, int> _tmp_pos_bpidx_dic;

	private Dictionary<long, int> _tmp_pos_bpidx_dic2;

	/// <summary>
	/// Set whenever the preview pool is rebuilt. Overlap arrangement then runs once, on the first
	/// refresh where the area is valid, and the flag is cleared.
	/// </summary>
	private bool notArrangeOverlapBP;

	/// <summary>
	/// Distinct error conditions gathered during the current frame. It is cleared each stage-0
	/// tick, and capped by maxErrorMessageCnt in AddErrorMessage.
	/// </summary>
	public List<EBuildCondition> _tmp_error_types;

	/// <summary>
	/// True when no box among the first gratBoxCursor has any positive failure count. With
	/// gratBoxCursor at 0 the loop never runs, so an empty set counts as valid.
	/// </summary>
	public bool isAreaValid
	{
		get
		{
			for (int i = 0; i < this.gratBoxCursor; i++)
			{
				if (this.bpGratBoxConditionArr[i].x > 0 || this.bpGratBoxConditionArr[i].y > 0 || this.bpGratBoxConditionArr[i].z > 0 || this.bpGratBoxConditionArr[i].w > 0)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Longitude segment count of the active planet grid, falling back to 200 when no grid is
	/// active. Every cursor-recalculation and snapping helper gets this value.
	/// </summary>
	public int segment
	{
		get
		{
			if (this.planet.aux.activeGrid != null)
			{
				return this.planet.aux.activeGrid.segment;
			}
			return 200;
		}
	}

	/// <summary>
	/// True only when the blueprint has content and the history's blueprintLimit is at least its
	/// building count. Example: limit 100 with 120 buildings gives false, so the prestage fails
	/// with BlueprintNeedTech and every preview is coloured as an error.
	/// </summary>
	public bool bMeetTech
	{
		get
		{
			return !BlueprintData.IsNullOrEmpty(this.blueprint) && this.actionBuild != null && this.actionBuild.history != null && this.actionBuild.history.blueprintLimit >= this.blueprint.buildings.Length;
		}
	}

	/// <summary>
	/// One-time setup. It allocates the fixed dot and box buffers that the rest of the class
	/// indexes without null checks, and hooks the camera post-render used to draw preview signs;
	/// _OnFree undoes the hook.
	/// </summary>
	protected override void _OnInit()
	{
		this.dotsSnapped = new Vector3[15];
		this.dotsCursor = 0;
		this.gratBoxCursor = 0;
		this.bpGratBoxArr = new BPGratBox[64];
		this.bpGratBoxConditionArr = new IntVector4[64];
		this.uiInspector = UIRoot.instance.uiGame.blueprintPasteInspector;
		MainCamera.onPostRender += this.OnCameraPostRender;
	}

	/// <summary>
	/// Drops the dot buffer, fully releases previews and GPU buffers, and unhooks the sign drawing
	/// so a freed tool is no longer called from the camera.
	/// </summary>
	protected override void _OnFree()
	{
		this.dotsSnapped = null;
		this.dotsCursor = 0;
		this.FreeBuildPreviews();
		MainCamera.onPostRender -= this.OnCameraPostRender;
	}

	/// <summary>
	/// Clears all cursor, drag and rotation state so a new paste starts from a single hover dot
	/// with yaw 0 and the default anchor. It creates a fresh anchor marker and frees the previous
	/// previews' instances.
	/// </summary>
	protected override void _OnOpen()
	{
		this.castTerrain = false;
		this.castPlatform = false;
		this.castGround = false;
		this.castGroundPos = Vector3.zero;
		this.startGroundPosSnapped = (this.lastGroundPosSnapped = (this.castGroundPosSnapped = Vector3.zero));
		this.dragArcBox = BPGratBox.zero;
		this.cursorValid = false;
		this.cursorTarget = Vector3.zero;
		this.isDragging = false;
		this.yaw = 0f;
		this.dotsCursor = 0;
		this.anchorType = 0;
		this.anchorObj = UnityEngine.Object.Instantiate<GameObject>(Configs.builtin.blueprintAnchor);
		this.ResetBuildPreviews();
		this.buildPreviews.Clear();
	}

	/// <summary>
	/// Leaves paste mode only if it is still the active blueprint mode, destroys the anchor marker,
	/// and resets drag and preview state. It then closes the inspector and forgets the blueprint,
	/// so the next DetermineActive returns false.
	/// </summary>
	protected override void _OnClose()
	{
		if (this.actionBuild.blueprintMode == EBlueprintMode.Paste)
		{
			this.actionBuild.blueprintMode = EBlueprintMode.None;
		}
		this.yaw = 0f;
		this.dotsCursor = 0;
		UnityEngine.Object.Destroy(this.anchorObj);
		this.anchorType = 0;
		this.startGroundPosSnapped = (this.lastGroundPosSnapped = (this.castGroundPosSnapped = Vector3.zero));
		this.dragArcBox = BPGratBox.zero;
		this.ResetStatesOnClose();
		this.openFromCopy = false;
		this.uiInspector._Close();
		this.blueprint = null;
		this.blueprintPath = "";
	}

	/// <summary>
	/// Order matters. Errors are cleared first (in stage 0 only), the raycast updates the cursor
	/// before either stage reads it, and the belt and sign previews plus cursor text are produced
	/// last from whatever the stage logic left behind.
	/// </summary>
	protected override void _OnTick(long time)
	{
		// An empty blueprint closes the tool only in stage 0. During stage 1 the confirmation step
		// keeps running on the previews already built.
		if (BlueprintData.IsNullOrEmpty(this.blueprint) && this.controller.cmd.stage == 0)
		{
			this.actionBuild.Close();
			this._Close();
			return;
		}
		this.ClearErrorMessage();
		this.UpdateRaycast();
		if (this.controller.cmd.stage == 0)
		{
			this.OperatingPrestage();
		}
		else if (this.controller.cmd.stage == 1)
		{
			this.Operating();
		}
		this.UpdatePreviewModels(this.actionBuild.model);
		this.ShowCursorText();
	}

	/// <summary>
	/// Planets with gas items force the blueprint mode to None, so the tool never activates there.
	/// Otherwise it is active only with a blueprint, paste mode selected and command mode 0.
	/// </summary>
	public override bool DetermineActive()
	{
		if (this.planet != null && this.planet.gasItems != null && this.planet.gasItems.Length != 0)
		{
			this.actionBuild.blueprintMode = EBlueprintMode.None;
		}
		return this.blueprint != null && this.actionBuild.blueprintMode == EBlueprintMode.Paste && this.controller.cmd.mode == 0;
	}

	/// <summary>
	/// Pushes the current blueprint and its path into the paste inspector and opens it.
	/// </summary>
	public void RefreshBlueprintUI()
	{
		this.uiInspector.SetBlueprint(this.blueprint, this.blueprintPath);
		this.uiInspector._Open();
	}

	/// <summary>
	/// Every output is reset first, so a GUI hover, an off-screen cursor or a missed ray leaves
	/// cursorValid false, cmd.state 0 and cmd.target at zero.
	/// </summary>
	public void UpdateRaycast()
	{
		this.castTerrain = false;
		this.castPlatform = false;
		this.castGround = false;
		this.castGroundPos = Vector3.zero;
		this.castGroundPosSnapped = Vector3.zero;
		this.cursorValid = false;
		this.cursorTarget = Vector3.zero;
		if (!VFInput.onGUI && VFInput.inScreen)
		{
			RaycastHit raycastHit;
			// Layer mask for ground hits; the same value is used for the short downward ray below.
			// The ray reaches 800 units and includes trigger colliders.
			int num = 8720;
			this.castGround = Physics.Raycast(this.mouseRay, out raycastHit, 800f, num, QueryTriggerInteraction.Collide);
			if (this.castGround)
			{
				Layer layer = (Layer)raycastHit.collider.gameObject.layer;
				this.castTerrain = (layer == Layer.Terrain || layer == Layer.Water);
				this.castPlatform = (layer == Layer.Platform);
				// The raw hit point goes to both cmd.test and cmd.target here; test is overwritten
				// with the snapped point just below, and target is set again at the end.
				this.castGroundPos = (this.controller.cmd.test = (this.controller.cmd.target = raycastHit.point));
				this.castGroundPosSnapped = this.actionBuild.planetAux.Snap(this.castGroundPos, this.castTerrain);
				// While dragging, the snapped point is rescaled onto the sphere through the drag
				// start, so every dot of one drag lies at the same radius even over uneven ground.
				if (this.isDragging)
				{
					this.castGroundPosSnapped = this.castGroundPosSnapped.normalized * this.startGroundPosSnapped.magnitude;
				}
				this.controller.cmd.test = this.castGroundPosSnapped;
				Vector3 normalized = this.castGroundPosSnapped.normalized;
				// A 20-unit ray cast down from 10 units above the snapped point moves cmd.test
				// onto the actual surface under it. If that ray misses, test stays at the snapped
				// point.
				if (Physics.Raycast(new Ray(this.castGroundPosSnapped + normalized * 10f, -normalized), out raycastHit, 20f, 8720, QueryTriggerInteraction.Collide))
				{
					this.controller.cmd.test = raycastHit.point;
				}
				this.cursorTarget = this.castGroundPosSnapped;
				this.cursorValid = true;
			}
		}
		this.controller.cmd.state = (this.cursorValid ? 1 : 0);
		this.controller.cmd.target = this.cursorValid ? this.cursorTarget : Vector3.zero;
	}

	/// <summary>
	/// Stage-0 input handling. While dragging it refreshes dots and previews and commits on
	/// release. Otherwise it follows the cursor with a single dot and starts a drag on press, but
	/// only when the prestage checks pass.
	/// </summary>
	public void OperatingPrestage()
	{
		this.controller.cmd.stage = 0;
		this.buildCondition = false;
		if (this.isDragging)
		{
			// While dragging, DeterminAnchorType always returns false, so only rotation and dot
			// movement can trigger a refresh.
			bool flag = this.DeterminRotate();
			bool flag2 = this.DeterminAnchorType();
			// Any change (cursor moved more than 0.1 units since last tick, drag size keys, or
			// rotation) regenerates boxes and previews. Otherwise the existing previews stay as
			// they are.
			if (this.DetermineDragDots(flag) | flag2 | flag)
			{
				// The prestage check runs before and after regenerating the boxes. If the area
				// just turned from failing to passing, the pool is force-rebuilt so previews built
				// while the area was invalid are recreated. AddErrorMessage drops duplicates, so
				// these repeated checks do not repeat messages.
				bool flag3 = this.CheckBuildConditionsPrestage();
				this.GenerateBlueprintGratBoxes();
				bool flag4 = this.CheckBuildConditionsPrestage();
				this.DeterminePreviewsPrestage(flag || (!flag3 && flag4));
			}
			bool flag5 = this.CheckBuildConditionsPrestage();
			// On release with a passing prestage, stage 1 begins. Boxes and previews are rebuilt,
			// preview colliders are added so the physics overlaps can see other previews, and the
			// full check runs and recolours the models. The colliders are then removed. If
			// everything passed, building happens at once and ResetStates returns to stage 0.
			if (VFInput.blueprintPasteOperate0.onUp)
			{
				if (flag5)
				{
					this.controller.cmd.stage = 1;
					this.GenerateBlueprintGratBoxes();
					this.DeterminePreviewsPrestage(true);
					this.ActiveColliders(this.actionBuild.model);
					this.buildCondition = this.CheckBuildConditions();
					this.DeterminePreviews();
					this.DeactiveColliders(this.actionBuild.model);
					if (this.buildCondition)
					{
						this.CreatePrebuilds(false);
						this.ResetStates();
					}
				}
				// The drag ends on release whether or not it was committed, and the start point
				// moves to the current cursor so the next hover compares against it.
				this.isDragging = false;
				this.startGroundPosSnapped = this.castGroundPosSnapped;
				return;
			}
		}
		else
		{
			// Because of the shift at the end of this branch, startGroundPosSnapped holds the
			// snapped point from two ticks earlier. Movement over 0.1 units (squared 0.01) since
			// then counts as a change.
			bool flag6 = (this.castGroundPosSnapped - this.startGroundPosSnapped).sqrMagnitude > 0.01f;
			bool flag7 = false;
			if (this.cursorValid)
			{
				bool flag8 = this.DeterminRotate();
				bool flag9 = this.DeterminAnchorType();
				flag6 |= flag8;
				flag6 |= flag9;
				// While hovering there is one dot: the cursor position corrected for yaw, anchor
				// type and grid segment. SnapTropic may then adjust it against the tropic lines.
				this.dotsSnapped[0] = BlueprintUtils.RecalculateCursorPos(this.castGroundPosSnapped, this.yaw, this.blueprint, this.anchorType, this.segment);
				this.dotsCursor = 1;
				BlueprintUtils.SnapTropic(this.actionBuild, this.blueprint, this.dotsSnapped, this.dotsCursor, this.yaw, this.segment);
				if (flag6)
				{
					bool flag10 = this.CheckBuildConditionsPrestage();
					this.GenerateBlueprintGratBoxes();
					bool flag11 = this.CheckBuildConditionsPrestage();
					this.DeterminePreviewsPrestage(flag8 || (!flag10 && flag11));
				}
				flag7 = this.CheckBuildConditionsPrestage();
				// Non-short-circuit &, so both the press and the passing prestage are evaluated. A
				// drag begins only on the press frame with a valid placement, with grag_box_tab
				// reset so the style key starts cycling from the blueprint's own size.
				if (VFInput.blueprintPasteOperate0.onDown & flag7)
				{
					this.isDragging = true;
					this.grag_box_tab = 2;
					this.drag_box_size_changed = false;
					this.InitArcGratBox();
					this.GenerateBlueprintGratBoxes();
					this.DeterminePreviewsPrestage(flag8);
				}
			}
			else
			{
				// With no ground under the cursor there are no dots. GenerateBlueprintGratBoxes
				// and DeterminePreviewsPrestage both return at once while cursorValid is false.
				this.dotsCursor = 0;
				if (flag6)
				{
					this.GenerateBlueprintGratBoxes();
					this.DeterminePreviewsPrestage(false);
				}
				flag7 = false;
			}
			// Shifts the history: start becomes last tick's point and last becomes this tick's.
			// This is what makes the movement test above span two ticks.
			if (!this.isDragging)
			{
				this.startGroundPosSnapped = this.lastGroundPosSnapped;
				this.lastGroundPosSnapped = this.castGroundPosSnapped;
			}
		}
	}

	/// <summary>
	/// Starts a drag at the previous tick's snapped point, where the press happened. It seeds
	/// dragArcBox with the smallest grat box around the anchor-corrected start, fills the dots
	/// once, and records the current point as last.
	/// </summary>
	private void InitArcGratBox()
	{
		this.startGroundPosSnapped = this.lastGroundPosSnapped;
		Vector3 groundPos = BlueprintUtils.RecalculateCursorPos(this.startGroundPosSnapped, this.yaw, this.blueprint, this.anchorType, this.segment);
		BlueprintUtils.GetMinimumGratBox(groundPos.normalized, ref this.dragArcBox);
		this.DetermineDragDots(false);
		this.lastGroundPosSnapped = this.castGroundPosSnapped;
	}

	/// <summary>
	/// Loads drag_box_size from the blueprint's stored box, swapping x and y for quarter turns.
	/// yaw/89.9 floors to 0 for 0°, 1 for 90° (90/89.9 is just over 1), 2 for 180° and 3 for 270°.
	/// So a 10×4 box stays 10×4 at 0° and 180° and becomes 4×10 at 90° and 270°.
	/// </summary>
	public void ResetDragboxSize(bool _resetYaw = false, bool _resetAnchorType = false)
	{
		if (_resetYaw)
		{
			this.yaw = 0f;
		}
		if (_resetAnchorType)
		{
			this.anchorType = 0;
		}
		int num = Mathf.FloorToInt(this.yaw / 89.9f);
		if (num == 0 || num == 2)
		{
			this.drag_box_size = new IntVector2(this.blueprint.dragBoxSize_x, this.blueprint.dragBoxSize_y);
			return;
		}
		this.drag_box_size = new IntVector2(this.blueprint.dragBoxSize_y, this.blueprint.dragBoxSize_x);
	}

	/// <summary>
	/// Returns true when the cursor moved more than 0.1 units since last tick or a size key changed
	/// the drag box. While the cursor is valid it grows dragArcBox toward the cursor and resamples
	/// the dots.
	/// </summary>
	public bool DetermineDragDots(bool _hasRotate)
	{
		bool result = (this.castGroundPosSnapped - this.lastGroundPosSnapped).sqrMagnitude > 0.01f;
		this.drag_box_size_changed = false;
		if (_hasRotate)
		{
			this.ResetDragboxSize(false, false);
		}
		if (this.cursorValid)
		{
			// All three points go through the same yaw and anchor correction as the hover dot, so
			// the box is measured between anchor positions rather than raw cursor points.
			Vector3 groundPos = BlueprintUtils.RecalculateCursorPos(this.startGroundPosSnapped, this.yaw, this.blueprint, this.anchorType, this.segment);
			Vector3 castGroundPosSnapped = BlueprintUtils.RecalculateCursorPos(this.castGroundPosSnapped, this.yaw, this.blueprint, this.anchorType, this.segment);
			Vector3 groundPos2 = BlueprintUtils.RecalculateCursorPos(this.lastGroundPosSnapped, this.yaw, this.blueprint, this.anchorType, this.segment);
			float longitudeRad = BlueprintUtils.GetLongitudeRad(castGroundPosSnapped.normalized);
			float longitudeRad2 = BlueprintUtils.GetLongitudeRad(groundPos2.normalized);
			float latitudeRad = BlueprintUtils.GetLatitudeRad(castGroundPosSnapped.normalized);
			// The longitude change is ignored when the cursor is within about 1e-5 rad of a pole,
			// where longitude is undefined and would jump.
			float num = (latitudeRad < 1.5707864f && latitudeRad > -1.5707864f) ? (longitudeRad - longitudeRad2) : 0f;
			// Wraps the change into [-π, π) so crossing the ±π seam extends the box instead of
			// flipping it. Example: last 3.1, now -3.1 gives a raw -6.2, which wraps to +0.083.
			// The end longitude keeps accumulating past π in this way.
			num = Mathf.Repeat(num + 3.1415927f, 6.2831855f) - 3.1415927f;
			this.dragArcBox.endLongitudeRad += num;
			this.dragArcBox.endLatitudeRad = latitudeRad;
			// The copy gets ordered bounds, x ≤ z in longitude, while dragArcBox keeps the drag
			// direction that the branch below reads.
			BPGratBox bpgratBox = this.dragArcBox;
			bpgratBox.x = ((this.dragArcBox.x < this.dragArcBox.z) ? this.dragArcBox.x : this.dragArcBox.z);
			bpgratBox.z = ((this.dragArcBox.x > this.dragArcBox.z) ? this.dragArcBox.x : this.dragArcBox.z);
			// Limits the span to just under a full turn (2π minus 1.4e-5) on the side the drag is
			// growing, then wraps that bound into [-π, π). Example: x=0 and z=7 caps z at
			// 6.2831715, which wraps to about -0.000014, so the box covers almost the whole
			// circle.
			if (this.dragArcBox.x < this.dragArcBox.z)
			{
				if (bpgratBox.z > bpgratBox.x + 6.2831855f - 1E-05f - 4E-06f)
				{
					bpgratBox.z = bpgratBox.x + 6.2831855f - 1E-05f - 4E-06f;
				}
				bpgratBox.z = Mathf.Repeat(bpgratBox.z + 3.1415927f, 6.2831855f) - 3.1415927f;
			}
			else
			{
				if (bpgratBox.x < bpgratBox.z - 6.2831855f + 1E-05f + 4E-06f)
				{
					bpgratBox.x = bpgratBox.z - 6.2831855f + 1E-05f + 4E-06f;
				}
				bpgratBox.x = Mathf.Repeat(bpgratBox.x + 3.1415927f, 6.2831855f) - 3.1415927f;
			}
			bpgratBox.y = ((this.dragArcBox.y < this.dragArcBox.w) ? this.dragArcBox.y : this.dragArcBox.w);
			bpgratBox.w = ((this.dragArcBox.y > this.dragArcBox.w) ? this.dragArcBox.y : this.dragArcBox.w);
			// Minus shrinks both sides by one, never below 1. grag_box_tab returns to 2, so a
			// later style press restarts its cycle from the blueprint size.
			if (VFInput._cursorMinusKey.onDown)
			{
				this.grag_box_tab = 2;
				this.drag_box_size.x = ((this.drag_box_size.x - 1 < 1) ? 1 : (this.drag_box_size.x - 1));
				this.drag_box_size.y = ((this.drag_box_size.y - 1 < 1) ? 1 : (this.drag_box_size.y - 1));
				result = true;
				this.drag_box_size_changed = true;
			}
			// Plus grows each side by one up to max(2 × blueprint size, 40). Example: a 30×10
			// blueprint caps at 60 in x and 40 in y.
			if (VFInput._cursorPlusKey.onDown)
			{
				this.grag_box_tab = 2;
				this.drag_box_size.x = ((this.drag_box_size.x + 1 > Math.Max(this.blueprint.dragBoxSize_x * 2, 40)) ? this.drag_box_size.x : (this.drag_box_size.x + 1));
				this.drag_box_size.y = ((this.drag_box_size.y + 1 > Math.Max(this.blueprint.dragBoxSize_y * 2, 40)) ? this.drag_box_size.y : (this.drag_box_size.y + 1));
				result = true;
				this.drag_box_size_changed = true;
			}
			// Each style press steps the offset from the blueprint's unrotated size along
			// PingPong(tab, 6) − 3. Starting from tab 2, presses give 0, +1, +2, +3, +2, +1, 0,
			// −1, −2, −3, −2, and so on, with each side clamped to at least 1.
			if (VFInput._switchModelStyle.onDown)
			{
				this.grag_box_tab++;
				int num2 = Mathf.RoundToInt(Mathf.PingPong((float)this.grag_box_tab, 6f)) - 3;
				this.drag_box_size.x = this.blueprint.dragBoxSize_x + num2;
				this.drag_box_size.y = this.blueprint.dragBoxSize_y + num2;
				this.drag_box_size.x = ((this.drag_box_size.x < 1) ? 1 : this.drag_box_size.x);
				this.drag_box_size.y = ((this.drag_box_size.y < 1) ? 1 : this.drag_box_size.y);
				result = true;
				this.drag_box_size_changed = true;
			}
			// Samples anchor dots over the ordered box into dotsSnapped and returns how many were
			// written; the last argument's buffer has 15 slots. Multi-area blueprints are flagged
			// here, and the next lines keep only their first dot, so they are pasted once.
			this.dotsCursor = this.planet.aux.SnapDotsByGratBoxNonAlloc(groundPos, castGroundPosSnapped, bpgratBox, this.drag_box_size, this.blueprint.areas.Length > 1, this.yaw, 0, this.dotsSnapped);
			if (this.blueprint.areas.Length > 1)
			{
				this.dotsCursor = 1;
			}
			BlueprintUtils.SnapTropic(this.actionBuild, this.blueprint, this.dotsSnapped, this.dotsCursor, this.yaw, this.segment);
			this.lastGroundPosSnapped = this.castGroundPosSnapped;
		}
		return result;
	}

	/// <summary>
	/// Blueprints with several areas whose primary area is not the exact middle of an odd count
	/// have yaw forced by hemisphere. Example: 4 areas, primary 0, puts yaw at 0 in the north and
	/// 180 in the south. That forced case returns false even when yaw changed. All other blueprints
	/// rotate on key press and return true.
	/// </summary>
	public bool DeterminRotate()
	{
		if ((this.blueprint.areas.Length % 2 != 1 || this.blueprint.areas.Length / 2 != this.blueprint.primaryAreaIdx) && this.blueprint.areas.Length > 1)
		{
			bool flag = this.blueprint.primaryAreaIdx < this.blueprint.areas.Length / 2;
			if (BlueprintUtils.GetLatitudeRad(this.castGroundPosSnapped.normalized) > 0f != flag)
			{
				this.yaw = 180f;
			}
			else
			{
				this.yaw = 0f;
			}
		}
		else if (VFInput._rotate.onDown)
		{
			// Multi-area blueprints only flip by 180. Single-area ones add 270, which after the
			// modulo turns them a quarter turn the other way: 0, 270, 180, 90, 0.
			this.yaw += ((this.blueprint.areas.Length > 1) ? 180f : 270f);
			this.yaw %= 360f;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The style key cycles anchor types only while not dragging; during a drag the same key
	/// resizes the box instead. Multi-area blueprints cycle 0 to 2, strips one cell wide or tall
	/// cycle 0, 2, 3, and other single areas cycle 0 to 4.
	/// </summary>
	public bool DeterminAnchorType()
	{
		if (this.isDragging)
		{
			return false;
		}
		if (VFInput._switchModelStyle.onDown)
		{
			if (this.blueprint.areas.Length > 1)
			{
				this.anchorType++;
				this.anchorType %= 3;
			}
			else if (this.blueprint.areas[0].height == 1 || this.blueprint.areas[0].width == 1)
			{
				if (this.anchorType == 0)
				{
					this.anchorType = 2;
				}
				else if (this.anchorType == 2)
				{
					this.anchorType = 3;
				}
				else if (this.anchorType == 3)
				{
					this.anchorType = 0;
				}
			}
			else
			{
				this.anchorType++;
				this.anchorType %= 5;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Derives the marker position from the first snapped dot with the same yaw, anchor type and
	/// segment used to compute that dot.
	/// </summary>
	public Vector3 GetAnchorPosition()
	{
		return BlueprintUtils.RecoverOldCursorPos(this.dotsSnapped[0], this.yaw, this.blueprint, this.anchorType, this.segment);
	}

	/// <summary>
	/// Recomputes the area boxes for the current dots and places the anchor marker. The pole flag
	/// is taken from the previous single box before it is overwritten, so leaving a pole still
	/// forces a preview rebuild.
	/// </summary>
	public void GenerateBlueprintGratBoxes()
	{
		if (!this.cursorValid)
		{
			return;
		}
		this._gratbox_contain_pole = false;
		if (this.gratBoxCursor == 1)
		{
			this._gratbox_contain_pole = (this.bpGratBoxArr[0].y > 1.5702964f || this.bpGratBoxArr[0].y < -1.5702964f || this.bpGratBoxArr[0].w > 1.5702964f || this.bpGratBoxArr[0].w < -1.5702964f);
		}
		this.gratBoxCursor = BlueprintUtils.GenerateAreaGratBoxByBPData(this.blueprint, this.bpGratBoxArr, this.bpGratBoxConditionArr, this.dotsSnapped, this.dotsCursor, this.yaw, this.segment);
		// Each box is widened by max(3.5 − blueprint drag size, 1.5) per axis. A size of 1 gets
		// 2.5 and any size of 2 or more gets 1.5, so small blueprints get a larger margin.
		float num = Math.Max(3.5f - (float)this.blueprint.dragBoxSize_x, 1.5f);
		float num2 = Math.Max(3.5f - (float)this.blueprint.dragBoxSize_y, 1.5f);
		for (int i = 0; i < this.gratBoxCursor; i++)
		{
			this.bpGratBoxArr[i] = BlueprintUtils.GetExtendedGratBox(this.bpGratBoxArr[i], num, num2);
		}
		Vector3 anchorPosition = this.GetAnchorPosition();
		// The marker sits 0.22 above the modified terrain height, but never below radius 200.22,
		// and its forward axis points straight out from the planet centre.
		float anchorHeight = this.factory.gameData.localPlanet.data.QueryModifiedHeight(this.GetAnchorPosition()) + 0.22f;
		anchorHeight = ((anchorHeight < 200.22f) ? 200.22f : anchorHeight);
		this.anchorObj.transform.position = anchorPosition.normalized * anchorHeight;
		this.anchorObj.transform.forward = this.anchorObj.transform.position.normalized;
	}

	/// <summary>
	/// Quantises a position into cells of about 0.2 units after a small fixed shift. Each rounded
	/// coordinate is biased by 2^20 and masked to 21 bits, then the three are packed into one
	/// 63-bit key. Example: x=1.0 gives 1.10123/0.2 ≈ 5.51, so cell 6, stored as 1048582.
	/// </summary>
	private long hash_one(Vector3 pos)
	{
		VectorLF3 vectorLF = (VectorLF3)pos;
		vectorLF.x += 0.10123456789101112;
		vectorLF.y += 0.11234567891011121;
		vectorLF.z += 0.12345678910111212;
		int num = this.fast_round(vectorLF.x / 0.200001234567891);
		int num2 = this.fast_round(vectorLF.y / 0.200001234567891);
		int num3 = this.fast_round(vectorLF.z / 0.200001234567891);
		num += 1048576;
		num2 += 1048576;
		num3 += 1048576;
		int num4 = num & 2097151;
		num2 &= 2097151;
		num3 &= 2097151;
		return (long)num4 << 42 | (long)num2 << 21 | (long)num3;
	}

	/// <summary>
	/// Same packing as hash_one on a grid shifted by a different amount per axis. Two points that
	/// straddle a cell edge in one grid are likely to share a cell in the other, so
	/// ArrangeOverlapBP checks both.
	/// </summary>
	private long hash_two(Vector3 pos)
	{
		VectorLF3 vectorLF = (VectorLF3)pos;
		vectorLF.x += 0.013579111315171921;
		vectorLF.y += 0.01987654321234568;
		vectorLF.z += 0.012357111317192328;
		int num = this.fast_round(vectorLF.x / 0.200001234567891);
		int num2 = this.fast_round(vectorLF.y / 0.200001234567891);
		int num3 = this.fast_round(vectorLF.z / 0.200001234567891);
		num += 1048576;
		num2 += 1048576;
		num3 += 1048576;
		int num4 = num & 2097151;
		num2 &= 2097151;
		num3 &= 2097151;
		return (long)num4 << 42 | (long)num2 << 21 | (long)num3;
	}

	/// <summary>
	/// Rounds half away from zero by adding or subtracting 0.5 and truncating: 2.5 gives 3, -2.5
	/// gives -3, 2.4 gives 2.
	/// </summary>
	private int fast_round(double x)
	{
		return (int)((x > 0.0) ? (x + 0.5) : (x - 0.5));
	}

	/// <summary>
	/// Finds previews of the same building that land on the same spot, which happens when repeated
	/// blueprint copies overlap. It hides all but the last one, then rewires the survivors' input
	/// and output links away from hidden copies.
	/// </summary>
	public void ArrangeOverlapBP()
	{
		if (this._tmp_pos_bpidx_dic == null)
		{
			this._tmp_pos_bpidx_dic = new Dictionary<long, int>();
		}
		this._tmp_pos_bpidx_dic.Clear();
		if (this._tmp_pos_bpidx_dic2 == null)
		{
			this._tmp_pos_bpidx_dic2 = new Dictionary<long, int>();
		}
		this._tmp_pos_bpidx_dic2.Clear();
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview buildPreview = this.bpPool[i];
			// Inserters are keyed on a weighted mix of both endpoints, so two inserters sharing
			// one end but reaching different targets get different keys.
			Vector3 pos = buildPreview.desc.isInserter ? (buildPreview.lpos * 0.8765432f + buildPreview.lpos2 * 1.4234567f) : buildPreview.lpos;
			long key = this.hash_one(pos);
			long key2 = this.hash_two(pos);
			bool flag = this._tmp_pos_bpidx_dic.ContainsKey(key);
			bool flag2 = this._tmp_pos_bpidx_dic2.ContainsKey(key2);
			BuildPreview buildPreview2 = flag ? this.bpPool[this._tmp_pos_bpidx_dic[key]] : null;
			BuildPreview buildPreview3 = flag2 ? this.bpPool[this._tmp_pos_bpidx_dic2[key2]] : null;
			// A key hit with the same prefab marks the earlier preview as BlueprintBPOverlap and
			// hides it (model id -1). The newer one records it in coverbp and takes over the key.
			// A hit with a different prefab leaves the map pointing at the earlier preview.
			if (flag)
			{
				if (buildPreview.desc == buildPreview2.desc)
				{
					buildPreview.coverbp = buildPreview2;
					buildPreview2.bpgpuiModelId = -1;
					buildPreview2.condition = EBuildCondition.BlueprintBPOverlap;
					this._tmp_pos_bpidx_dic[key] = i;
				}
			}
			else
			{
				this._tmp_pos_bpidx_dic[key] = i;
			}
			if (flag2)
			{
				if (buildPreview.desc == buildPreview3.desc)
				{
					buildPreview.coverbp = buildPreview3;
					buildPreview3.bpgpuiModelId = -1;
					buildPreview3.condition = EBuildCondition.BlueprintBPOverlap;
					this._tmp_pos_bpidx_dic2[key2] = i;
				}
			}
			else
			{
				this._tmp_pos_bpidx_dic2[key2] = i;
			}
		}
		// Second pass over surviving previews: walk the chain of hidden copies through coverbp,
		// and for each link that is missing or points at a hidden preview, find the surviving
		// preview at that neighbour's position.
		for (int j = 0; j < this.bpCursor; j++)
		{
			BuildPreview buildPreview4 = this.bpPool[j];
			if (buildPreview4.condition != EBuildCondition.BlueprintBPOverlap)
			{
				BuildPreview buildPreview5 = (buildPreview4.coverbp == null) ? buildPreview4 : buildPreview4.coverbp;
				for (;;)
				{
					// The replacement is looked up from the copy's neighbour if it has one,
					// otherwise from this preview's own hidden neighbour. The hash_one match is
					// preferred unless it is itself hidden, and slot indices come from the copy
					// whose link was used.
					if ((buildPreview4.output == null && buildPreview5.output != null) || (buildPreview4.output != null && buildPreview4.output.condition == EBuildCondition.BlueprintBPOverlap))
					{
						Vector3 pos2 = (buildPreview5.output != null) ? (buildPreview5.output.desc.isInserter ? (buildPreview5.output.lpos * 0.8765432f + buildPreview5.output.lpos2 * 1.4234567f) : buildPreview5.output.lpos) : (buildPreview4.output.desc.isInserter ? (buildPreview4.output.lpos * 0.8765432f + buildPreview4.output.lpos2 * 1.4234567f) : buildPreview4.output.lpos);
						long key3 = this.hash_one(pos2);
						long key4 = this.hash_two(pos2);
						bool flag3 = this._tmp_pos_bpidx_dic.ContainsKey(key3);
						bool flag4 = this._tmp_pos_bpidx_dic2.ContainsKey(key4);
						BuildPreview buildPreview6 = flag3 ? this.bpPool[this._tmp_pos_bpidx_dic[key3]] : null;
						BuildPreview buildPreview7 = flag4 ? this.bpPool[this._tmp_pos_bpidx_dic2[key4]] : null;
						BuildPreview output = (buildPreview6 != null && buildPreview6.condition != EBuildCondition.BlueprintBPOverlap) ? buildPreview6 : buildPreview7;
						buildPreview4.output = output;
						buildPreview4.outputFromSlot = ((buildPreview5.output != null) ? buildPreview5.outputFromSlot : buildPreview4.outputFromSlot);
						buildPreview4.outputToSlot = ((buildPreview5.output != null) ? buildPreview5.outputToSlot : buildPreview4.outputToSlot);
						// A belt that has no parameters of its own inherits them from the copy
						// whose output it took over, so belt settings are not lost when duplicates
						// collapse.
						if (buildPreview4.desc.isBelt && buildPreview5.output != null && (buildPreview4.parameters == null || buildPreview4.paramCount == 0) && buildPreview5.parameters != null && buildPreview5.paramCount > 0)
						{
							buildPreview4.SetParameters(buildPreview5.paramCount, buildPreview5.parameters);
						}
					}
					if ((buildPreview4.input == null && buildPreview5.input != null) || (buildPreview4.input != null && buildPreview4.input.condition == EBuildCondition.BlueprintBPOverlap))
					{
						Vector3 pos3 = (buildPreview5.input != null) ? (buildPreview5.input.desc.isInserter ? (buildPreview5.input.lpos * 0.8765432f + buildPreview5.input.lpos2 * 1.4234567f) : buildPreview5.input.lpos) : (buildPreview4.input.desc.isInserter ? (buildPreview4.input.lpos * 0.8765432f + buildPreview4.input.lpos2 * 1.4234567f) : buildPreview4.input.lpos);
						long key5 = this.hash_one(pos3);
						long key6 = this.hash_two(pos3);
						bool flag5 = this._tmp_pos_bpidx_dic.ContainsKey(key5);
						bool flag6 = this._tmp_pos_bpidx_dic2.ContainsKey(key6);
						BuildPreview buildPreview8 = flag5 ? this.bpPool[this._tmp_pos_bpidx_dic[key5]] : null;
						BuildPreview buildPreview9 = flag6 ? this.bpPool[this._tmp_pos_bpidx_dic2[key6]] : null;
						BuildPreview input = (buildPreview8 != null && buildPreview8.condition != EBuildCondition.BlueprintBPOverlap) ? buildPreview8 : buildPreview9;
						buildPreview4.input = input;
						buildPreview4.inputToSlot = ((buildPreview5.input != null) ? buildPreview5.inputToSlot : buildPreview4.inputToSlot);
						buildPreview4.inputFromSlot = ((buildPreview5.input != null) ? buildPreview5.inputFromSlot : buildPreview4.inputFromSlot);
						if (buildPreview4.desc.isBelt && buildPreview5.input != null && (buildPreview4.parameters == null || buildPreview4.paramCount == 0) && buildPreview5.parameters != null && buildPreview5.paramCount > 0)
						{
							buildPreview4.SetParameters(buildPreview5.paramCount, buildPreview5.parameters);
						}
					}
					// The chain is followed through every hidden copy, so links can be repaired
					// from any of them, not only the most recent.
					if (buildPreview5.coverbp == null)
					{
						break;
					}
					buildPreview5 = buildPreview5.coverbp;
				}
			}
		}
		this._tmp_pos_bpidx_dic.Clear();
		this._tmp_pos_bpidx_dic2.Clear();
	}

	/// <summary>
	/// Refreshes preview positions and conditions for the current dots. It rebuilds the pool only
	/// when the expected count, drag size, pole flag or caller demands it, then pushes model,
	/// animation and sign data to the GPU.
	/// </summary>
	public void DeterminePreviewsPrestage(bool _forceRefreshBP = false)
	{
		if (!this.cursorValid)
		{
			return;
		}
		int num = this.blueprint.buildings.Length;
		// Expected preview count: the building count for multi-area blueprints, otherwise
		// buildings × dots. Example: 50 buildings over 4 dots expects 200.
		int num2 = (this.blueprint.areas.Length > 1) ? num : (num * this.dotsCursor);
		if ((this.bpPool == null || this.bpCursor != num2 || this.drag_box_size_changed) | _forceRefreshBP || this._gratbox_contain_pole)
		{
			if (this.planet != null && this.planet.factoryLoaded && this.planet.factoryModel.bpgpuiManager != null)
			{
				this.planet.factoryModel.bpgpuiManager.Reset();
			}
			// The GPU manager is reset before the pool is re-initialised, so no stale instances
			// remain. Both compute buffers are released before being recreated at the new size.
			this.bpCursor = BlueprintUtils.InitBuildPreviewByBPData(this.blueprint, ref this.bpPool, this.dotsCursor);
			this.animPool = new AnimData[this.bpCursor + 1];
			if (this.animBuffer != null)
			{
				this.animBuffer.Release();
			}
			this.animBuffer = new ComputeBuffer(this.bpCursor + 1, 20);
			this.signPool = new SignData[this.bpCursor];
			if (this.bpSignBuffer != null)
			{
				this.bpSignBuffer.Release();
			}
			this.bpSignBuffer = new ComputeBuffer(this.bpCursor, 56);
			this.notArrangeOverlapBP = true;
			this._gratbox_contain_pole = false;
		}
		// Runs on every call, rebuild or not, and writes each preview's position and area-derived
		// condition for the current dots and yaw.
		BlueprintUtils.RefreshBuildPreview(this.planet, this.blueprint, this.bpPool, this.dotsSnapped, this.dotsCursor, this.bpGratBoxConditionArr, this.yaw, this.segment);
		// Overlap arrangement needs valid areas and runs once per rebuild; later refreshes keep
		// the links and hidden flags it set.
		if (this.notArrangeOverlapBP && this.isAreaValid)
		{
			this.ArrangeOverlapBP();
			this.notArrangeOverlapBP = false;
		}
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview buildPreview = this.bpPool[i];
			// A preview that has no GPU instance yet (instance index < 0) gets one added; one that
			// already has an instance is updated in place. Hidden previews (model id -1) are
			// skipped.
			if (buildPreview.bpgpuiModelId > 0 && buildPreview.needModel)
			{
				if (buildPreview.bpgpuiModelInstIndex < 0)
				{
					this.AddBPGPUIModel(buildPreview);
				}
				else
				{
					this.AlterBPGPUIModel(buildPreview);
				}
			}
		}
		this.SyncAnimBuffer();
		this.planet.factoryModel.bpgpuiManager.animBuffer = this.animBuffer;
		this.planet.factoryModel.bpgpuiManager.SyncAllGPUBuffer();
		this.SyncSignBuffer();
	}

	/// <summary>
	/// Cheap stage-0 gate. Missing tech is reported first, then gas planets, then the first
	/// positive failure count of the first failing box. Each failure records its message and
	/// returns false.
	/// </summary>
	public bool CheckBuildConditionsPrestage()
	{
		if (!this.bMeetTech)
		{
			this.AddErrorMessage(EBuildCondition.BlueprintNeedTech);
			return false;
		}
		if (this.planet != null && this.planet.gasItems != null && this.planet.gasItems.Length != 0)
		{
			this.AddErrorMessage(EBuildCondition.Failure);
			return false;
		}
		for (int i = 0; i < this.gratBoxCursor; i++)
		{
			Vector4 vector = (Vector4)this.bpGratBoxConditionArr[i];
			if (vector.x > 0f)
			{
				this.AddErrorMessage(EBuildCondition.BlueprintAreaCrossTropic);
				return false;
			}
			if (vector.y > 0f)
			{
				this.AddErrorMessage(EBuildCondition.BlueprintAreaNotEnoughSpace);
				return false;
			}
			if (vector.z > 0f)
			{
				this.AddErrorMessage(EBuildCondition.BlueprintNotAlignTropicAnchor);
				return false;
			}
			if (vector.w > 0f)
			{
				this.AddErrorMessage(EBuildCondition.BlueprintWrongTropicRatio);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Stage 1 waits for input. A passing full check builds on the confirm press; a failing one
	/// builds only on the force input, with force=true. Either way ResetStates returns to stage 0.
	/// </summary>
	public void Operating()
	{
		if (this.buildCondition)
		{
			if (VFInput.blueprintPasteOperate1.onDown)
			{
				this.CreatePrebuilds(false);
				this.ResetStates();
				return;
			}
		}
		else if (VFInput.blueprintPasteForceDown)
		{
			this.CreatePrebuilds(true);
			this.ResetStates();
		}
	}

	/// <summary>
	/// Returns to stage 0 and clears dots, boxes and previews. It then seeds a single hover dot at
	/// the cursor and regenerates so the preview follows the cursor again without waiting for
	/// movement.
	/// </summary>
	public void ResetStates()
	{
		this.controller.cmd.stage = 0;
		this.buildCondition = false;
		this.lastGroundPosSnapped = (this.startGroundPosSnapped = this.castGroundPosSnapped);
		this.isDragging = false;
		this.dotsCursor = 0;
		Array.Clear(this.dotsSnapped, 0, this.dotsSnapped.Length);
		this.gratBoxCursor = 0;
		this.gratAreaCount = 0;
		Array.Clear(this.bpGratBoxArr, 0, this.bpGratBoxArr.Length);
		Array.Clear(this.bpGratBoxConditionArr, 0, this.bpGratBoxConditionArr.Length);
		this.ResetBuildPreviews();
		this.dotsSnapped[0] = BlueprintUtils.RecalculateCursorPos(this.castGroundPosSnapped, this.yaw, this.blueprint, this.anchorType, this.segment);
		this.dotsCursor = 1;
		this.GenerateBlueprintGratBoxes();
		this.DeterminePreviewsPrestage(false);
	}

	/// <summary>
	/// Same clearing as ResetStates but without seeding a new dot or rebuilding previews, since the
	/// tool is closing.
	/// </summary>
	public void ResetStatesOnClose()
	{
		this.controller.cmd.stage = 0;
		this.buildCondition = false;
		this.lastGroundPosSnapped = (this.startGroundPosSnapped = this.castGroundPosSnapped);
		this.isDragging = false;
		this.dotsCursor = 0;
		Array.Clear(this.dotsSnapped, 0, this.dotsSnapped.Length);
		this.gratBoxCursor = 0;
		this.gratAreaCount = 0;
		Array.Clear(this.bpGratBoxArr, 0, this.bpGratBoxArr.Length);
		Array.Clear(this.bpGratBoxConditionArr, 0, this.bpGratBoxConditionArr.Length);
		this.ResetBuildPreviews();
	}

	/// <summary>
	/// Only updates previews that already have a GPU instance; it never adds any. It is used after
	/// the full check to recolour models by their new conditions.
	/// </summary>
	public void DeterminePreviews()
	{
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview buildPreview = this.bpPool[i];
			if (buildPreview.bpgpuiModelId > 0 && buildPreview.bpgpuiModelInstIndex >= 0 && buildPreview.needModel)
			{
				this.AlterBPGPUIModel(buildPreview);
			}
		}
		this.SyncAnimBuffer();
		this.planet.factoryModel.bpgpuiManager.animBuffer = this.animBuffer;
		this.planet.factoryModel.bpgpuiManager.SyncAllGPUBuffer();
		this.SyncSignBuffer();
	}

	/// <summary>
	/// Runs every tick. It sends belt points and links to the connection renderer and fills the
	/// sign for each belt that carries an icon parameter.
	/// </summary>
	public override void UpdatePreviewModels(BuildModel model)
	{
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview buildPreview = this.bpPool[i];
			this.signPool[i].SetEmpty();
			if (buildPreview != null && buildPreview.bpgpuiModelId > 0 && buildPreview.desc.isBelt)
			{
				// The belt speed serves as the item state. Any condition other than Ok or
				// NotEnoughItem sets it to 0, and a link is drawn with 0 whenever the belt at its
				// other end is not Ok.
				uint num = (uint)buildPreview.desc.beltSpeed;
				if (buildPreview.condition == EBuildCondition.NotEnoughItem)
				{
					num = (uint)buildPreview.desc.beltSpeed;
				}
				else if (buildPreview.condition != EBuildCondition.Ok)
				{
					num = 0U;
				}
				model.connRenderer.AddBlueprintBeltPoint(buildPreview.lpos, buildPreview.lrot, num);
				if (buildPreview.output != null)
				{
					uint itemState = num;
					if (num != 0U && buildPreview.output.condition != EBuildCondition.Ok)
					{
						itemState = 0U;
					}
					model.connRenderer.AddBlueprintBeltConn(buildPreview.lpos, buildPreview.output.lpos, itemState);
				}
				if (buildPreview.input != null)
				{
					uint itemState2 = num;
					if (num != 0U && buildPreview.input.condition != EBuildCondition.Ok)
					{
						itemState2 = 0U;
					}
					model.connRenderer.AddBlueprintBeltConn(buildPreview.input.lpos, buildPreview.lpos, itemState2);
				}
				// Belts carrying exactly two parameters with a non-zero first value show a sign:
				// icon type 4, the first parameter as icon id and the second as the count.
				if (buildPreview.parameters != null && buildPreview.parameters.Length == 2 && buildPreview.parameters[0] != 0)
				{
					this.signPool[i].Reset(buildPreview.lpos, buildPreview.desc.signHeight, buildPreview.desc.signSize);
					this.signPool[i].iconType = 4U;
					this.signPool[i].iconId0 = (uint)buildPreview.parameters[0];
					this.signPool[i].count0 = (float)((uint)buildPreview.parameters[1]);
				}
			}
		}
		this.SyncSignBuffer();
	}

	/// <summary>
	/// Rebuilds boxes and forces a full preview rebuild, but only in stage 0, so a confirmation in
	/// progress is left alone.
	/// </summary>
	public void ForceDetermineBP()
	{
		if (this.controller.cmd.stage == 0)
		{
			this.GenerateBlueprintGratBoxes();
			this.DeterminePreviewsPrestage(true);
		}
	}

	/// <summary>
	/// Connects an inserter's unattached ends to nearby slots. The output end is tried first, then
	/// the input. Each end searches a 0.8-radius sphere for belt, building or preview slots facing
	/// along the inserter, and the loop stops at the first end that finds nothing. Any end still
	/// unattached leaves NeedConn; otherwise the preview becomes Ok.
	/// </summary>
	private void MatchInserter(BuildPreview bp)
	{
		CargoTraffic cargoTraffic = this.factory.cargoTraffic;
		EntityData[] entityPool = this.factory.entityPool;
		bool flag = bp.output == null && bp.outputObjId == 0;
		bool flag2 = bp.input == null && bp.inputObjId == 0;
		while (flag || flag2)
		{
			// vector is the end being placed and vector2 the opposite end. vector3 points from the
			// opposite end toward the placed one, and a slot must face along it to qualify.
			Vector3 vector = flag ? bp.lpos2 : bp.lpos;
			Vector3 vector2 = flag ? bp.lpos : bp.lpos2;
			Vector3 vector3 = flag ? (bp.lpos2 - bp.lpos).normalized : (bp.lpos - bp.lpos2).normalized;
			Quaternion quaternion = flag ? bp.lrot2 : bp.lrot;
			Vector3 vector4 = Maths.Forward(flag ? bp.lrot : bp.lrot2);
			Vector3 vector5 = vector;
			Quaternion quaternion2 = quaternion;
			int objId = 0;
			BuildPreview output = null;
			int slotId = 0;
			int offset = 0;
			bool flag3 = false;
			float num = 99f;
			int objId2 = 0;
			BuildPreview buildPreview = null;
			int slot = 0;
			bool flag4 = false;
			int num2 = 393216;
			int num3 = Physics.OverlapSphereNonAlloc(vector, 0.8f, BuildTool._tmp_cols, num2, QueryTriggerInteraction.Collide);
			if (num3 > 0)
			{
				for (int i = 0; i < num3; i++)
				{
					float num4 = 100f;
					int num5 = 0;
					int num6 = 0;
					bool flag5 = false;
					BuildPreview buildPreview2 = null;
					ColliderData colliderData;
					if (this.planet.physics.GetColliderData(BuildTool._tmp_cols[i], out colliderData))
					{
						if (colliderData.objType == EObjectType.Entity || colliderData.objType == EObjectType.Prebuild)
						{
							num6 = 0;
							num5 = (colliderData.objType == EObjectType.Entity) ? colliderData.objId : (-colliderData.objId);
							flag5 = this.ObjectIsBelt(num5);
							// Belts are tried in four orientations 90° apart about their centre.
							// The first one facing the inserter within the looser thresholds wins,
							// and its distance is measured from the belt centre.
							if (flag5)
							{
								Pose objectPose = this.GetObjectPose(num5);
								Pose[] array = this.belt_slots;
								for (int j = 0; j < array.Length; j++)
								{
									Vector3 vector6 = objectPose.position + objectPose.rotation * array[j].position;
									Vector3 normalized = objectPose.rotation * array[j].rotation * new Vector3(0f, 0f, -1f);
									float num7 = Vector3.Dot(vector3, normalized);
									float num8 = Vector3.Dot((vector6 - vector2).normalized, normalized);
									if (num7 > 0.9f && num8 > 0.8f)
									{
										num4 = (objectPose.position - vector).sqrMagnitude;
										num6 = j;
										break;
									}
								}
							}
							else
							{
								Pose objectPose2 = this.GetObjectPose(num5);
								Pose[] localSlots = this.GetLocalSlots(num5);
								for (int k = 0; k < localSlots.Length; k++)
								{
									Vector3 vector7 = objectPose2.position + objectPose2.rotation * localSlots[k].position;
									Vector3 normalized2 = objectPose2.rotation * localSlots[k].rotation * new Vector3(0f, 0f, -1f);
									float num9 = Vector3.Dot(vector3, normalized2);
									float num10 = Vector3.Dot((vector7 - vector2).normalized, normalized2);
									// Building slots must face along the inserter within a tighter
									// threshold, and the nearest qualifying slot on that object
									// wins.
									if (num9 > 0.9702957f && num10 > 0.9702957f)
									{
										float sqrMagnitude = (vector7 - vector).sqrMagnitude;
										if (sqrMagnitude < num4)
										{
											num4 = sqrMagnitude;
											num6 = k;
										}
									}
								}
							}
						}
					}
					else if (BuildTool._tmp_cols[i].gameObject.layer == 18)
					{
						BuildPreviewModel component = BuildTool._tmp_cols[i].gameObject.GetComponent<BuildPreviewModel>();
						if (component != null)
						{
							Pose[] array2 = component.buildPreview.desc.slotPoses;
							if (array2 != null && array2.Length != 0)
							{
								Pose pose = new Pose(component.trans.localPosition, component.trans.localRotation);
								for (int l = 0; l < array2.Length; l++)
								{
									Vector3 vector8 = pose.position + pose.rotation * array2[l].position;
									Vector3 normalized3 = pose.rotation * array2[l].rotation * new Vector3(0f, 0f, -1f);
									float num11 = Vector3.Dot(vector3, normalized3);
									float num12 = Vector3.Dot((vector8 - vector2).normalized, normalized3);
									if (num11 > 0.9702957f && num12 > 0.9702957f)
									{
										float sqrMagnitude2 = (vector8 - vector).sqrMagnitude;
										if (sqrMagnitude2 < num4)
										{
											num4 = sqrMagnitude2;
											num6 = l;
											buildPreview2 = component.buildPreview;
										}
									}
								}
							}
						}
					}
					// Keeps the overall nearest candidate across every collider. It starts at 99
					// squared distance, and only matches under 6 are used.
					if (num4 < num)
					{
						num = num4;
						objId2 = num5;
						buildPreview = buildPreview2;
						slot = num6;
						flag4 = flag5;
					}
				}
			}
			if (num < 6f && (objId2 != 0 || buildPreview != null))
			{
				if (flag4)
				{
					// Only placed belt entities (positive ids) are followed along their cargo
					// path. A matched belt prebuild keeps the initial pose, with no object id or
					// offset.
					if (objId2 > 0)
					{
						Pose objectPose3 = this.GetObjectPose(objId2);
						Pose[] array3 = this.belt_slots;
						vector5 = objectPose3.position + objectPose3.rotation * array3[slot].position;
						quaternion2 = objectPose3.rotation * array3[slot].rotation;
						objId = objId2;
						output = null;
						slotId = -1;
						offset = 0;
						flag3 = true;
						Vector3 vector9 = vector2 - vector5;
						Vector3 vector10 = -vector9;
						int id = entityPool[objId2].beltId;
						Assert.Positive(id);
						BeltComponent beltComponent = cargoTraffic.beltPool[id];
						Assert.Positive(beltComponent.segPathId);
						CargoPath cargoPath = cargoTraffic.GetCargoPath(beltComponent.segPathId);
						Assert.NotNull(cargoPath);
						int num13 = beltComponent.segIndex;
						int num14 = beltComponent.segIndex + beltComponent.segLength;
						int num15 = beltComponent.segIndex + beltComponent.segPivotOffset;
						// The segment range is clamped to [4, pathLength − 6], so the m + 1
						// lookups below stay inside the path.
						if (num13 < 4)
						{
							num13 = 4;
						}
						if (num13 > cargoPath.pathLength - 5 - 1)
						{
							num13 = cargoPath.pathLength - 5 - 1;
						}
						if (num14 < 4)
						{
							num14 = 4;
						}
						if (num14 > cargoPath.pathLength - 5 - 1)
						{
							num14 = cargoPath.pathLength - 5 - 1;
						}
						if (num15 < 4)
						{
							num15 = 4;
						}
						if (num15 > cargoPath.pathLength - 5 - 1)
						{
							num15 = cargoPath.pathLength - 5 - 1;
						}
						for (int m = num13; m < num14; m++)
						{
							// Projects the inserter end onto each path segment. A hit inside the
							// segment sets the end position (lowered 0.15 toward the centre), the
							// interpolated rotation, and offset as the index distance from the
							// belt's pivot. A later segment hit overwrites an earlier one.
							float num16 = Vector3.Dot(vector10, vector4);
							Vector3 vector11 = cargoPath.pointPos[m];
							Vector3 vector12 = cargoPath.pointPos[m + 1];
							Vector3 vector13 = vector2 + vector4 * num16;
							float num17 = GALRIDOR.Kit.ClosestPoint2Straight(vector11, vector12, vector13);
							if (num17 >= 0f && num17 <= 1f)
							{
								vector5 = vector11 + (vector12 - vector11) * num17;
								vector5 -= vector5.normalized * 0.15f;
								quaternion2 = Quaternion.Slerp(cargoPath.pointRot[m], cargoPath.pointRot[m + 1], num17);
								Quaternion quaternion3 = Quaternion.identity;
								Vector3 forward = Vector3.zero;
								quaternion3 = quaternion2 * Quaternion.Euler(0f, 90f, 0f);
								forward = Maths.Forward(quaternion3);
								// Turns the pose by 90°, 180° and then −90° in turn, keeping each
								// turn whose forward is within 40° of the direction from the belt
								// to the far end, so the end faces that end.
								if (Vector3.Angle(vector9, forward) < 40f)
								{
									quaternion2 = quaternion3;
								}
								quaternion3 = quaternion2 * Quaternion.Euler(0f, 180f, 0f);
								forward = Maths.Forward(quaternion3);
								if (Vector3.Angle(vector9, forward) < 40f)
								{
									quaternion2 = quaternion3;
								}
								quaternion3 = quaternion2 * Quaternion.Euler(0f, -90f, 0f);
								forward = Maths.Forward(quaternion3);
								if (Vector3.Angle(vector9, forward) < 40f)
								{
									quaternion2 = quaternion3;
								}
								offset = m - num15;
							}
						}
					}
				}
				else
				{
					Pose pose2 = default(Pose);
					Pose[] array4 = null;
					if (objId2 != 0)
					{
						pose2 = this.GetObjectPose(objId2);
						array4 = this.GetLocalSlots(objId2);
					}
					else if (buildPreview != null)
					{
						pose2 = new Pose(buildPreview.lpos, buildPreview.lrot);
						array4 = buildPreview.desc.slotPoses;
					}
					if (array4 != null && array4.Length != 0)
					{
						vector5 = pose2.position + pose2.rotation * array4[slot].position;
						quaternion2 = pose2.rotation * array4[slot].rotation;
						objId = objId2;
						output = buildPreview;
						slotId = slot;
						offset = 0;
						flag3 = true;
					}
				}
			}
			if (!flag3)
			{
				break;
			}
			// An input match moves lpos and links into slot 1. An output match moves lpos2, turns
			// it 180° and links from slot 0. A preview reference clears the need for an object id.
			if (!flag)
			{
				bp.lpos = vector5;
				bp.lrot = quaternion2;
				bp.input = output;
				if (bp.input == null)
				{
					bp.inputObjId = objId;
				}
				bp.inputFromSlot = slotId;
				bp.inputToSlot = 1;
				bp.inputOffset = offset;
				flag2 = false;
			}
			else
			{
				bp.lpos2 = vector5;
				bp.lrot2 = quaternion2 * Quaternion.Euler(0f, 180f, 0f);
				bp.output = output;
				if (bp.output == null)
				{
					bp.outputObjId = objId;
				}
				bp.outputToSlot = slotId;
				bp.outputFromSlot = 0;
				bp.outputOffset = offset;
				flag = false;
			}
		}
		if (flag || flag2)
		{
			bp.condition = EBuildCondition.NeedConn;
			return;
		}
		bp.condition = EBuildCondition.Ok;
	}

	/// <summary>
	/// Adds the preview models whose colliders the full check's overlap queries detect on layer 18.
	/// Hidden overlap copies get no model, and model-less belts are added only when several copies
	/// are pasted.
	/// </summary>
	public void ActiveColliders(BuildModel model)
	{
		if (this.planet == null || this.factory == null || this.planet.physics == null)
		{
			return;
		}
		this.planet.physics.nearColliderLogic.ActiveBuildPreviewsNear(this.bpPool, this.bpCursor);
		model.previewModelCursor = 0;
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview buildPreview = this.bpPool[i];
			if (buildPreview.condition != EBuildCondition.BlueprintBPOverlap)
			{
				if (buildPreview.needModel)
				{
					model.AddPreviewModel(buildPreview, false);
				}
				else if (this.dotsCursor > 1 && buildPreview.desc.isBelt)
				{
					model.AddPreviewModel(buildPreview, false);
				}
			}
		}
	}

	public void DeactiveColliders(BuildModel model)
	{
		model.ClearAllPreviewsModels();
	}

	/// <summary>
	/// Full per-building validation in stage 1. Each Ok preview runs, in order, shape, resource,
	/// height, reach, belt-gap and collider checks, then spacing, ground, water and link checks for
	/// new placements. Later passes settle inserters, belts and stacked chains. It returns false
	/// when any visible preview ends in a blocking condition.
	/// </summary>
	public bool CheckBuildConditions()
	{
		GameHistoryData history = this.actionBuild.history;
		// Set when a vertical stacking check fails while the research level has already reached
		// its cap. The final pass reads it before re-adding that error.
		bool flag = false;
		bool flag2 = false;
		Vector3 birthPoint = Vector3.zero;
		// The birth-point clearance check applies only on the birth planet while the space capsule
		// still exists.
		if (this.planet.id == this.planet.galaxy.birthPlanetId && history.SpaceCapsuleExist())
		{
			birthPoint = this.planet.birthPoint;
			flag2 = true;
		}
		// First resolves inserters with a missing end against the world and other previews.
		// MatchInserter already tries both ends, so an inserter missing both is matched twice.
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview buildPreview = this.bpPool[i];
			if (buildPreview.condition == EBuildCondition.Ok && buildPreview.desc.isInserter)
			{
				bool flag3 = buildPreview.input == null;
				bool flag4 = buildPreview.output == null;
				if (flag3)
				{
					buildPreview.inputObjId = 0;
					this.MatchInserter(buildPreview);
				}
				if (flag4)
				{
					buildPreview.outputObjId = 0;
					this.MatchInserter(buildPreview);
				}
			}
		}
		for (int j = 0; j < this.bpCursor; j++)
		{
			BuildPreview buildPreview2 = this.bpPool[j];
			if (buildPreview2.condition != EBuildCondition.Ok)
			{
				// Previews already failing from RefreshBuildPreview skip all checks here; only
				// inserter data errors are reported from that state.
				if (buildPreview2.desc.isInserter && buildPreview2.condition == EBuildCondition.ErrorInserterData)
				{
					this.AddErrorMessage(buildPreview2.condition);
				}
			}
			else
			{
				Vector3 vector = buildPreview2.lpos;
				Quaternion quaternion = buildPreview2.lrot;
				Vector3 vector2 = buildPreview2.lpos2;
				Pose pose = new Pose(buildPreview2.lpos, buildPreview2.lrot);
				Vector3 forward = pose.forward;
				Vector3 up = pose.up;
				Vector3 position = Vector3.Lerp(vector, vector2, 0.5f);
				Vector3 span = vector2 - vector;
				// A zero-length inserter gets a forward direction derived from its spherical
				// rotation, so LookRotation below gets a non-zero vector.
				if (span.sqrMagnitude < 0.0001f)
				{
					span = Maths.Forward(Maths.SphericalRotation(vector, 0f));
				}
				// Rotation along the inserter's span with the local radial as up. The inserter's
				// stretched colliders are placed with it.
				Quaternion quaternion3 = Quaternion.LookRotation(span, position.normalized);
				bool flag5 = this.planet != null && this.planet.type == EPlanetType.Gas;
				// A preview within 1 unit of the planet centre has no valid placement at all.
				if (vector.sqrMagnitude < 1f)
				{
					buildPreview2.condition = EBuildCondition.Failure;
					this.AddErrorMessage(buildPreview2.condition);
				}
				else
				{
					// Building kinds that may match an existing same-item object at the same pose
					// and become a cover, for replacement or upgrade, instead of colliding with
					// it. Miners, addons, belts, splitters, stations, silos, stacked buildings,
					// pilers and battle bases are excluded, as are plain power nodes.
					bool flag6 = buildPreview2.desc.minerType == EMinerType.None && buildPreview2.desc.addonType == EAddonType.None && !buildPreview2.desc.isBelt && !buildPreview2.desc.isSplitter && (!buildPreview2.desc.isPowerNode || buildPreview2.desc.isPowerGen || buildPreview2.desc.isAccumulator || buildPreview2.desc.isPowerExchanger) && !buildPreview2.desc.isStation && !buildPreview2.desc.isSilo && !buildPreview2.desc.multiLevel && !buildPreview2.desc.isPiler && !buildPreview2.desc.isBattleBase;
					if (buildPreview2.desc.isSpraycoster || buildPreview2.desc.isTurret)
					{
						Vector3 reshapeData = SpraycoaterComponent.GetReshapeData(buildPreview2.lpos, buildPreview2.lrot);
						// Spraycoaters and turrets fail as TooSkew when either reshape component
						// exceeds 0.265, meaning the ground under them tilts too much.
						if (Mathf.Abs(reshapeData.x) > 0.265f || Mathf.Abs(reshapeData.y) > 0.265f)
						{
							buildPreview2.condition = EBuildCondition.TooSkew;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
					}
					if (buildPreview2.desc.veinMiner)
					{
						Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
						PrebuildData prebuildData = default(PrebuildData);
						prebuildData.isDestroyed = false;
						int num2 = 0;
						// Vein collectors gather veins from a radius-18 search centred 10 units
						// behind them, keeping those within 10 units, 7.75 along the facing and
						// 6.25 sideways. A second vein type marks the preview but all ids are
						// still recorded.
						if (buildPreview2.desc.isVeinCollector)
						{
							Vector3 vector3 = vector + forward * -10f;
							Vector3 normalized = -forward;
							Vector3 right = pose.right;
							int num3 = this.actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(vector3, 18f, BuildTool._tmp_ids);
							prebuildData.InitParametersArray(num3);
							VeinData[] veinPool = this.factory.veinPool;
							EVeinType evnType = EVeinType.None;
							for (int k = 0; k < num3; k++)
							{
								// Every id returned by the search must be non-zero and match its
								// pool slot; anything else is treated as impossible.
								if (BuildTool._tmp_ids[k] != 0 && veinPool[BuildTool._tmp_ids[k]].id == BuildTool._tmp_ids[k])
								{
									if (veinPool[BuildTool._tmp_ids[k]].type != EVeinType.Oil)
									{
										Vector3 vector4 = veinPool[BuildTool._tmp_ids[k]].pos - vector3;
										float sqrMagnitude = vector4.sqrMagnitude;
										float num4 = Mathf.Abs(Vector3.Dot(vector4, normalized));
										float num5 = Mathf.Abs(Vector3.Dot(vector4, right));
										if (sqrMagnitude <= 100f && num4 <= 7.75f && num5 <= 6.25f)
										{
											if (evnType != veinPool[BuildTool._tmp_ids[k]].type)
											{
												if (evnType == EVeinType.None)
												{
													evnType = veinPool[BuildTool._tmp_ids[k]].type;
												}
												else
												{
													buildPreview2.condition = EBuildCondition.NeedSingleResource;
													this.AddErrorMessage(buildPreview2.condition);
												}
											}
											prebuildData.parameters[num2++] = BuildTool._tmp_ids[k];
										}
									}
								}
								else
								{
									Assert.CannotBeReached();
								}
							}
						}
						else
						{
							// Regular miners search radius 12 from 1.2 units behind. They keep
							// veins within 7.75 horizontally (60.0625 is 7.75 squared), at most 2
							// up or down, and in front enough that the dot with the backward
							// direction is at least 0.73.
							Vector3 vector5 = vector + forward * -1.2f;
							Vector3 normalized2 = -forward;
							Vector3 upDir = up;
							int num6 = this.actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(vector5, 12f, BuildTool._tmp_ids);
							prebuildData.InitParametersArray(num6);
							VeinData[] veinPool2 = this.factory.veinPool;
							EVeinType evnType2 = EVeinType.None;
							for (int l = 0; l < num6; l++)
							{
								if (BuildTool._tmp_ids[l] != 0 && veinPool2[BuildTool._tmp_ids[l]].id == BuildTool._tmp_ids[l])
								{
									if (veinPool2[BuildTool._tmp_ids[l]].type != EVeinType.Oil)
									{
										Vector3 vector6 = veinPool2[BuildTool._tmp_ids[l]].pos - vector5;
										float num7 = Vector3.Dot(upDir, vector6);
										vector6 -= upDir * num7;
										float sqrMagnitude2 = vector6.sqrMagnitude;
										float num8 = Vector3.Dot(vector6.normalized, normalized2);
										if (sqrMagnitude2 <= 60.0625f && num8 >= 0.73f && Mathf.Abs(num7) <= 2f)
										{
											if (evnType2 != veinPool2[BuildTool._tmp_ids[l]].type)
											{
												if (evnType2 == EVeinType.None)
												{
													evnType2 = veinPool2[BuildTool._tmp_ids[l]].type;
												}
												else
												{
													buildPreview2.condition = EBuildCondition.NeedResource;
													this.AddErrorMessage(buildPreview2.condition);
												}
											}
											prebuildData.parameters[num2++] = BuildTool._tmp_ids[l];
										}
									}
								}
								else
								{
									Assert.CannotBeReached();
								}
							}
						}
						prebuildData.paramCount = num2;
						prebuildData.ArrageParametersArray();
						// A vein collector that already has parameters gets the new vein ids
						// appended after them; other miners have theirs replaced.
						if (buildPreview2.paramCount > 0 && buildPreview2.desc.isVeinCollector)
						{
							if (prebuildData.paramCount > 0)
							{
								Array.Resize<int>(ref buildPreview2.parameters, buildPreview2.paramCount + prebuildData.paramCount);
								Array.Copy(prebuildData.parameters, 0, buildPreview2.parameters, buildPreview2.paramCount, prebuildData.paramCount);
								buildPreview2.paramCount += prebuildData.paramCount;
							}
						}
						else
						{
							buildPreview2.parameters = prebuildData.parameters;
							buildPreview2.paramCount = prebuildData.paramCount;
						}
						Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
						if (prebuildData.paramCount == 0)
						{
							buildPreview2.condition = EBuildCondition.NeedResource;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
					}
					else if (buildPreview2.desc.oilMiner)
					{
						// Oil extractors take the single nearest oil vein whose horizontal offset
						// is under about 0.32 (0.1 squared), from a radius-10 search. Without one
						// the preview fails with NeedResource.
						Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
						Vector3 vector7 = vector;
						Vector3 upDir2 = -up;
						int num9 = this.actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(vector7, 10f, BuildTool._tmp_ids);
						PrebuildData prebuildData2 = default(PrebuildData);
						prebuildData2.isDestroyed = false;
						prebuildData2.InitParametersArray(num9);
						VeinData[] veinPool3 = this.factory.veinPool;
						int num10 = 0;
						float num11 = 0.1f;
						for (int m = 0; m < num9; m++)
						{
							if (BuildTool._tmp_ids[m] != 0 && veinPool3[BuildTool._tmp_ids[m]].id == BuildTool._tmp_ids[m] && veinPool3[BuildTool._tmp_ids[m]].type == EVeinType.Oil)
							{
								Vector3 pos = veinPool3[BuildTool._tmp_ids[m]].pos;
								Vector3 vector8 = pos - vector7;
								float num12 = Vector3.Dot(upDir2, vector8);
								vector8 -= upDir2 * num12;
								float sqrMagnitude3 = vector8.sqrMagnitude;
								if (sqrMagnitude3 < num11)
								{
									num11 = sqrMagnitude3;
									num10 = BuildTool._tmp_ids[m];
								}
							}
						}
						if (num10 != 0)
						{
							prebuildData2.parameters[0] = num10;
							prebuildData2.paramCount = 1;
							prebuildData2.ArrageParametersArray();
							buildPreview2.parameters = prebuildData2.parameters;
							buildPreview2.paramCount = prebuildData2.paramCount;
						}
						else
						{
							buildPreview2.condition = EBuildCondition.NeedResource;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
						Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
					}
					// Stacked storage, tanks, labs and splitters derive their level from height
					// above radius 200.2: tanks and labs every 4 units, 3-row storage and
					// splitters every 2.666667, 6-row storage every 4. Example: a tank at radius
					// 208.2 is level 2 and fails when the storage level is 2 or less.
					if (buildPreview2.desc.isTank || buildPreview2.desc.isStorage || buildPreview2.desc.isLab || buildPreview2.desc.isSplitter)
					{
						int num13 = buildPreview2.desc.isLab ? history.labLevel : history.storageLevel;
						int num14 = buildPreview2.desc.isLab ? 15 : 8;
						int num15 = 0;
						float num16 = buildPreview2.lpos.magnitude - 200.2f;
						if (buildPreview2.desc.isTank)
						{
							num15 = Mathf.RoundToInt(num16 / 4f);
						}
						if (buildPreview2.desc.isStorage)
						{
							if (buildPreview2.desc.storageRow == 3)
							{
								num15 = Mathf.RoundToInt(num16 / 2.666667f);
							}
							if (buildPreview2.desc.storageRow == 6)
							{
								num15 = Mathf.RoundToInt(num16 / 4f);
							}
						}
						if (buildPreview2.desc.isLab)
						{
							num15 = Mathf.RoundToInt(num16 / 4f);
						}
						if (buildPreview2.desc.isSplitter)
						{
							num15 = Mathf.RoundToInt(num16 / 2.666667f);
						}
						if (num15 >= num13)
						{
							flag = (num13 >= num14);
							buildPreview2.condition = EBuildCondition.OutOfVerticalConstructionHeight;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
					}
					if (this.planet != null)
					{
						// Maximum radius is the research build height plus 0.5 above the planet
						// radius, with the radius scaled by 1.025 on gas planets. Example: radius
						// 200 and height 30 allow up to 230.5.
						float num17 = history.buildMaxHeight + 0.5f + this.planet.realRadius * (flag5 ? 1.025f : 1f);
						if (vector.sqrMagnitude > num17 * num17)
						{
							buildPreview2.condition = EBuildCondition.OutOfReach;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
					}
					// Belt links must stay short. A belt-to-belt gap may be at most about 2.30
					// units (√5.3) when this belt has no input and about 2.24 (√5) when it has a
					// belt input, and links to non-belts may be at most 4 units.
					if (buildPreview2.desc.isBelt)
					{
						if (buildPreview2.input == null)
						{
							if (buildPreview2.output != null && buildPreview2.output.desc.isBelt)
							{
								if ((buildPreview2.output.lpos - buildPreview2.lpos).sqrMagnitude > 5.3f)
								{
									buildPreview2.condition = EBuildCondition.TooFar;
									this.AddErrorMessage(buildPreview2.condition);
									continue;
								}
							}
							else if (buildPreview2.outputObjId != 0)
							{
								PrefabDesc prefabDesc = this.GetPrefabDesc(buildPreview2.outputObjId);
								if (prefabDesc != null && prefabDesc.isBelt && (this.GetObjectPose(buildPreview2.outputObjId).position - buildPreview2.lpos).sqrMagnitude > 5.3f)
								{
									buildPreview2.condition = EBuildCondition.TooFar;
									this.AddErrorMessage(buildPreview2.condition);
									continue;
								}
							}
						}
						else if (buildPreview2.input.desc.isBelt)
						{
							if (buildPreview2.output != null && buildPreview2.output.desc.isBelt)
							{
								if ((buildPreview2.output.lpos - buildPreview2.lpos).sqrMagnitude > 5f)
								{
									buildPreview2.condition = EBuildCondition.TooFar;
									this.AddErrorMessage(buildPreview2.condition);
									continue;
								}
							}
							else if (buildPreview2.outputObjId != 0)
							{
								PrefabDesc prefabDesc2 = this.GetPrefabDesc(buildPreview2.outputObjId);
								if (prefabDesc2 != null && prefabDesc2.isBelt && (this.GetObjectPose(buildPreview2.outputObjId).position - buildPreview2.lpos).sqrMagnitude > 5f)
								{
									buildPreview2.condition = EBuildCondition.TooFar;
									this.AddErrorMessage(buildPreview2.condition);
									continue;
								}
							}
						}
						if (buildPreview2.output != null && !buildPreview2.output.desc.isBelt && (buildPreview2.output.lpos - buildPreview2.lpos).sqrMagnitude > 16f)
						{
							buildPreview2.condition = EBuildCondition.TooFar;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
						if (buildPreview2.input != null && !buildPreview2.input.desc.isBelt && (buildPreview2.input.lpos - buildPreview2.lpos).sqrMagnitude > 16f)
						{
							buildPreview2.condition = EBuildCondition.TooFar;
							this.AddErrorMessage(buildPreview2.condition);
							continue;
						}
					}
					if (buildPreview2.desc.hasBuildCollider)
					{
						for (int n = 0; n < buildPreview2.desc.buildColliders.Length; n++)
						{
							ColliderData colliderData = buildPreview2.desc.buildColliders[n];
							if (buildPreview2.desc.isInserter)
							{
								// Inserter colliders are stretched to half the span plus the base
								// extent minus 0.5. Each end touching a belt, or attached to
								// nothing, extends and shifts the box 0.35 further that way, with
								// a floor of 0.1.
								colliderData.ext = new Vector3(colliderData.ext.x, colliderData.ext.y, Vector3.Distance(vector2, vector) * 0.5f + colliderData.ext.z - 0.5f);
								if (this.ObjectIsBelt(buildPreview2.inputObjId) || (buildPreview2.input != null && buildPreview2.input.desc.isBelt))
								{
									colliderData.pos.z -= 0.35f;
									colliderData.ext.z += 0.35f;
								}
								else if (buildPreview2.inputObjId == 0 && buildPreview2.input == null)
								{
									colliderData.pos.z -= 0.35f;
									colliderData.ext.z += 0.35f;
								}
								if (this.ObjectIsBelt(buildPreview2.outputObjId) || (buildPreview2.output != null && buildPreview2.output.desc.isBelt))
								{
									colliderData.pos.z += 0.35f;
									colliderData.ext.z += 0.35f;
								}
								else if (buildPreview2.outputObjId == 0 && buildPreview2.output == null)
								{
									colliderData.pos.z += 0.35f;
									colliderData.ext.z += 0.35f;
								}
								if (colliderData.ext.z < 0.1f)
								{
									colliderData.ext.z = 0.1f;
								}
								colliderData.pos = position + quaternion3 * colliderData.pos;
								colliderData.q = quaternion3 * colliderData.q;
								colliderData.DebugDraw();
							}
							else
							{
								colliderData.pos = vector + quaternion * colliderData.pos;
								colliderData.q = quaternion * colliderData.q;
							}
							// Layer mask for the building overlap; miners use a narrower mask.
							int num18 = 395264;
							if (buildPreview2.desc.veinMiner || buildPreview2.desc.oilMiner)
							{
								num18 = 393216;
							}
							Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
							int num19 = 0;
							// Belts test a thin capsule along their own stretch. The ends go 65%
							// toward each belt neighbour and are then trimmed by 45% of the span
							// on connected sides, all projected to this belt's radius and lifted
							// 0.2. With neighbours 1 unit away on both sides the capsule runs from
							// -0.065 to +0.065; one missing neighbour makes it a sphere of radius
							// 0.23.
							if (buildPreview2.desc.isBelt)
							{
								bool flag7 = buildPreview2.input != null && buildPreview2.input.desc.isBelt;
								bool flag8 = buildPreview2.output != null && buildPreview2.output.desc.isBelt;
								Vector3 lift = buildPreview2.lpos.normalized * 0.2f;
								Vector3 vector9 = buildPreview2.lpos;
								Vector3 vector10 = flag7 ? buildPreview2.input.lpos : vector9;
								Vector3 vector11 = flag8 ? buildPreview2.output.lpos : vector9;
								vector10 = (vector10 - vector9) * 0.65f + vector9;
								vector11 = (vector11 - vector9) * 0.65f + vector9;
								Vector3 vector12 = vector11 - vector10;
								vector10 += (flag7 ? (vector12 * 0.45f) : Vector3.zero);
								vector11 -= (flag8 ? (vector12 * 0.45f) : Vector3.zero);
								float magnitude = vector9.magnitude;
								vector10 = vector10.normalized * magnitude;
								vector11 = vector11.normalized * magnitude;
								float radius = 0.23f;
								vector9 += lift;
								vector10 += lift;
								vector11 += lift;
								if (!flag7 || !flag8)
								{
									num19 = Physics.OverlapSphereNonAlloc(vector9, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
								}
								else if (flag8 || flag7)
								{
									num19 = Physics.OverlapCapsuleNonAlloc(vector10, vector11, radius, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
								}
								else
								{
									num19 = Physics.OverlapSphereNonAlloc(vector9, radius, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
								}
							}
							else
							{
								num19 = Physics.OverlapBoxNonAlloc(colliderData.pos, colliderData.ext, BuildTool._tmp_cols, colliderData.q, num18, QueryTriggerInteraction.Collide);
							}
							if (num19 > 0)
							{
								bool flag9 = false;
								bool flag10 = false;
								PlanetPhysics physics = this.player.planetData.physics;
								for (int num20 = 0; num20 < num19; num20++)
								{
									// Once a cover object has been chosen, the remaining hits are
									// ignored.
									if (buildPreview2.coverObjId != 0)
									{
										break;
									}
									ColliderData colliderData2;
									bool hasColliderData = physics.GetColliderData(BuildTool._tmp_cols[num20], out colliderData2);
									int num21 = 0;
									if (hasColliderData && colliderData2.isForBuild)
									{
										if (colliderData2.objType == EObjectType.Entity)
										{
											num21 = colliderData2.objId;
										}
										else if (colliderData2.objType == EObjectType.Prebuild)
										{
											num21 = -colliderData2.objId;
										}
										else if (colliderData2.objType == EObjectType.Enemy)
										{
											num21 = colliderData2.objId;
										}
										else if (colliderData2.objType == EObjectType.Ruin)
										{
											num21 = colliderData2.objId;
										}
									}
									// A belt passing along the addon line of an existing
									// belt-addon building, within 0.3 of a line three times the
									// area length, does not count as colliding with it.
									if (buildPreview2.desc.isBelt && num21 != 0 && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild))
									{
										PrefabDesc prefabDesc3 = this.GetPrefabDesc(num21);
										if (prefabDesc3.addonType == EAddonType.Belt)
										{
											Pose objectPose2 = this.GetObjectPose(num21);
											Pose[] addonAreaColPoses = prefabDesc3.addonAreaColPoses;
											Vector3[] addonAreaSize = prefabDesc3.addonAreaSize;
											bool flag11 = false;
											for (int num22 = 0; num22 < addonAreaColPoses.Length; num22++)
											{
												Vector3 vector13 = objectPose2.position + objectPose2.rotation * (addonAreaColPoses[num22].position + addonAreaColPoses[num22].forward * addonAreaSize[num22].z * 3f);
												Vector3 vector14 = objectPose2.position + objectPose2.rotation * (addonAreaColPoses[num22].position - addonAreaColPoses[num22].forward * addonAreaSize[num22].z * 3f);
												float num23 = Maths.DistancePointLine(buildPreview2.lpos, vector13, vector14);
												flag11 |= (num23 < 0.3f);
											}
											if (flag11)
											{
												continue;
											}
										}
									}
									// A belt addon meeting a belt with fewer than two inputs
									// passes if that belt and its neighbours lie on the addon
									// line. It attaches when the addon point is within about 0.22
									// (√0.05) of the belt.
									if (buildPreview2.desc.addonType == EAddonType.Belt && num21 != 0 && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild))
									{
										flag10 = true;
										if (this.GetPrefabDesc(num21).isBelt && this.GetBeltInputCount(num21) < 2)
										{
											Pose objectPose3 = this.GetObjectPose(num21);
											bool flag12;
											Pose beltOutputBeltPose = this.GetBeltOutputBeltPose(num21, out flag12);
											bool flag13;
											Pose beltInputBeltPose = this.GetBeltInputBeltPose(num21, out flag13);
											Pose[] addonAreaColPoses2 = buildPreview2.desc.addonAreaColPoses;
											Vector3[] addonAreaSize2 = buildPreview2.desc.addonAreaSize;
											bool flag14 = false;
											for (int num24 = 0; num24 < addonAreaColPoses2.Length; num24++)
											{
												bool flag15 = true;
												Vector3 vector15 = buildPreview2.lpos + buildPreview2.lrot * (addonAreaColPoses2[num24].position + addonAreaColPoses2[num24].forward * addonAreaSize2[num24].z * 4.5f);
												Vector3 vector16 = buildPreview2.lpos + buildPreview2.lrot * (addonAreaColPoses2[num24].position - addonAreaColPoses2[num24].forward * addonAreaSize2[num24].z * 4.5f);
												float num25 = Maths.DistancePointLine(objectPose3.position, vector15, vector16);
												flag15 &= (num25 < 0.3f);
												if (flag15 && (objectPose3.position - buildPreview2.lpos).magnitude < 2.5f)
												{
													if (flag12)
													{
														num25 = Maths.DistancePointLine(beltOutputBeltPose.position, vector15, vector16);
														flag15 &= (num25 < 0.3f);
													}
													if (flag13)
													{
														num25 = Maths.DistancePointLine(beltInputBeltPose.position, vector15, vector16);
														flag15 &= (num25 < 0.3f);
													}
												}
												if ((buildPreview2.lpos + buildPreview2.lrot * buildPreview2.desc.addonAreaPoses[num24].position - objectPose3.position).sqrMagnitude < 0.05f && flag15)
												{
													buildPreview2.addonObjId = num21;
												}
												flag14 |= flag15;
											}
											if (flag14)
											{
												continue;
											}
										}
									}
									Collider collider = BuildTool._tmp_cols[num20];
									if (collider.gameObject.layer == 18)
									{
										BuildPreviewModel component2 = collider.GetComponent<BuildPreviewModel>();
										// A hit on this preview's own model is ignored. Inserters
										// and non-inserters ignore each other's previews, and
										// non-belts ignore belt previews.
										if (component2 != null && component2.index == buildPreview2.previewIndex)
										{
											continue;
										}
										if (buildPreview2.desc.addonType == EAddonType.Belt)
										{
											flag10 = true;
											if (component2.buildPreview.desc.isBelt && this.AddonPass(buildPreview2, component2))
											{
												continue;
											}
										}
										if ((buildPreview2.desc.isInserter && !component2.buildPreview.desc.isInserter) || (!buildPreview2.desc.isInserter && component2.buildPreview.desc.isInserter) || (!buildPreview2.desc.isBelt && component2.buildPreview.desc.isBelt))
										{
											continue;
										}
										// Belt previews from the same pasted copy never collide
										// with each other; the copy is the model id minus one
										// divided by the building count. Example: with 50
										// buildings, ids 1 to 50 are copy 0 and 51 to 100 are copy
										// 1.
										if (this.dotsCursor > 1 && buildPreview2.desc.isBelt && component2 != null && component2.buildPreview.desc.isBelt)
										{
											int num26 = buildPreview2.bpgpuiModelId - 1;
											int num27 = component2.buildPreview.bpgpuiModelId - 1;
											if (num26 / this.blueprint.buildings.Length == num27 / this.blueprint.buildings.Length)
											{
												continue;
											}
										}
										if (buildPreview2.desc.isBelt && component2.buildPreview.desc.addonType == EAddonType.Belt && this.AddonPass(buildPreview2, component2))
										{
											continue;
										}
									}
									else if (buildPreview2.desc.isInserter)
									{
										// An inserter does not collide with the objects it
										// connects to, or with the objects its connected previews
										// will cover.
										if (num21 != 0 && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild) && (num21 == buildPreview2.inputObjId || num21 == buildPreview2.outputObjId || (buildPreview2.input != null && buildPreview2.input.objId == num21) || (buildPreview2.output != null && buildPreview2.output.objId == num21) || (buildPreview2.input != null && buildPreview2.input.coverObjId == num21) || (buildPreview2.output != null && buildPreview2.output.coverObjId == num21)))
										{
											continue;
										}
									}
									else if (buildPreview2.desc.geothermal)
									{
										// Geothermal buildings may overlap an enemy base that can
										// currently be removed, and the ruin with the model index
										// the geothermal pass below looks for.
										if (num21 != 0 && colliderData2.objType == EObjectType.Enemy)
										{
											EnemyData enemyData = this.factory.GetEnemyData(num21);
											if (enemyData.dfGBaseId != 0 && this.factory.enemySystem.CheckBaseCanRemoved(enemyData.dfGBaseId) == 0)
											{
												continue;
											}
										}
										else if (num21 != 0 && colliderData2.objType == EObjectType.Ruin && this.factory.GetRuinData(num21).modelIndex == 406)
										{
											continue;
										}
									}
									// The hit counts as a collision unless one of the cover rules
									// below matches it.
									flag9 = true;
									bool objectIsDestoryed = this.GetObjectIsDestoryed(num21);
									if (flag6 && num21 != 0 && !objectIsDestoryed && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild))
									{
										ItemProto prefabProto = this.GetItemProto(num21);
										// Same pose means within 0.1 in both positions and a
										// near-identical forward, except that inserters skip the
										// forward test. The same item is kept as is; a similar
										// item of a different id is marked for upgrade.
										if (buildPreview2.item.IsSimilar(prefabProto))
										{
											Pose objectPose4 = this.GetObjectPose(num21);
											Pose objectPose5 = this.GetObjectPose2(num21);
											if ((objectPose4.position - buildPreview2.lpos).sqrMagnitude < 0.01 && (objectPose5.position - buildPreview2.lpos2).sqrMagnitude < 0.01 && ((objectPose4.forward - forward).sqrMagnitude < 1E-06 || buildPreview2.desc.isInserter))
											{
												if (buildPreview2.item.ID == prefabProto.ID)
												{
													buildPreview2.coverObjId = num21;
													buildPreview2.willRemoveCover = false;
													flag9 = false;
													break;
												}
												buildPreview2.coverObjId = num21;
												buildPreview2.willRemoveCover = true;
												flag9 = false;
												break;
											}
										}
									}
									// A destroyed prebuild of a similar upgradable item at the
									// same pose becomes a cover to reconstruct, rather than a
									// collision.
									if (objectIsDestoryed && num21 != 0 && colliderData2.objType == EObjectType.Prebuild)
									{
										ItemProto itemProto = this.GetItemProto(num21);
										if (itemProto != null)
										{
											bool flag16 = itemProto.Upgrades.Length != 0;
											if (buildPreview2.item.IsSimilar(itemProto) && flag16 && flag6)
											{
												Pose objectPose6 = this.GetObjectPose(num21);
												Pose objectPose7 = this.GetObjectPose2(num21);
												if ((objectPose6.position - buildPreview2.lpos).sqrMagnitude < 0.01 && (objectPose7.position - buildPreview2.lpos2).sqrMagnitude < 0.01 && ((objectPose6.forward - forward).sqrMagnitude < 1E-06 || buildPreview2.desc.isInserter))
												{
													if (buildPreview2.item.ID == itemProto.ID)
													{
														buildPreview2.coverObjId = num21;
														buildPreview2.willRemoveCover = false;
														buildPreview2.willReconstructCover = true;
														flag9 = false;
														break;
													}
													buildPreview2.coverObjId = num21;
													buildPreview2.willRemoveCover = true;
													buildPreview2.willReconstructCover = true;
													flag9 = false;
													break;
												}
											}
										}
									}
									// A belt of the same type under a belt with an open end is
									// taken over when the existing belt's matching connection slot
									// is still free.
									if (buildPreview2.desc.isBelt && num21 != 0 && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild))
									{
										if (buildPreview2.input == null || buildPreview2.output == null)
										{
											PrefabDesc prefabDesc5 = this.GetPrefabDesc(num21);
											if (prefabDesc5.isBelt && prefabDesc5 == buildPreview2.desc)
											{
												if (buildPreview2.input == null && buildPreview2.output != null)
												{
													int num30;
													int num31;
													bool flag17;
													this.factory.ReadObjectConn(num21, 0, out flag17, out num30, out num31);
													if (num30 == 0)
													{
														buildPreview2.coverObjId = num21;
														buildPreview2.willRemoveCover = false;
														flag9 = false;
														break;
													}
												}
												if (buildPreview2.input == null && buildPreview2.output == null)
												{
													int num32;
													int num33;
													bool flag18;
													this.factory.ReadObjectConn(num21, 1, out flag18, out num32, out num33);
													if (num32 == 0)
													{
														buildPreview2.coverObjId = num21;
														buildPreview2.willRemoveCover = false;
														flag9 = false;
														break;
													}
												}
											}
										}
									}
								}
								// Second pass for belts only: any hit belt-addon building counts
								// as a collision unless the belt lies on its addon line and, when
								// the belt's direction is known, runs along it (|dot| over 0.95).
								for (int num34 = 0; num34 < num19; num34++)
								{
									if (!buildPreview2.desc.isBelt)
									{
										break;
									}
									ColliderData colliderData10;
									bool hasColliderData2 = physics.GetColliderData(BuildTool._tmp_cols[num34], out colliderData10);
									int num35 = 0;
									if (hasColliderData2 && colliderData10.isForBuild)
									{
										if (colliderData10.objType == EObjectType.Entity)
										{
											num35 = colliderData10.objId;
										}
										else if (colliderData10.objType == EObjectType.Prebuild)
										{
											num35 = -colliderData10.objId;
										}
									}
									if (num35 != 0)
									{
										PrefabDesc prefabDesc6 = this.GetPrefabDesc(num35);
										if (prefabDesc6.addonType == EAddonType.Belt && prefabDesc6.addonType == EAddonType.Belt)
										{
											Pose objectPose8 = this.GetObjectPose(num35);
											Pose[] addonAreaColPoses3 = prefabDesc6.addonAreaColPoses;
											Vector3[] addonAreaSize3 = prefabDesc6.addonAreaSize;
											bool flag19 = false;
											Vector3 beltDir = Vector3.forward;
											if (buildPreview2.input == null && buildPreview2.output != null)
											{
												flag19 = true;
												beltDir = (buildPreview2.output.lpos - buildPreview2.lpos).normalized;
											}
											if (buildPreview2.input != null && buildPreview2.output == null)
											{
												flag19 = true;
												beltDir = (buildPreview2.lpos - buildPreview2.input.lpos).normalized;
											}
											bool flag20 = false;
											for (int num36 = 0; num36 < addonAreaColPoses3.Length; num36++)
											{
												Vector3 vector17 = objectPose8.position + objectPose8.rotation * (addonAreaColPoses3[num36].position + addonAreaColPoses3[num36].forward * addonAreaSize3[num36].z * 3f);
												Vector3 vector18 = objectPose8.position + objectPose8.rotation * (addonAreaColPoses3[num36].position - addonAreaColPoses3[num36].forward * addonAreaSize3[num36].z * 3f);
												float num37 = 1f;
												if (flag19)
												{
													num37 = Mathf.Abs(Vector3.Dot((vector18 - vector17).normalized, beltDir));
												}
												float num38 = Maths.DistancePointLine(buildPreview2.lpos, vector17, vector18);
												flag20 |= (num38 < 0.3f && num37 > 0.95f);
											}
											if (flag20)
											{
												continue;
											}
											flag9 = true;
										}
									}
								}
								// A belt addon that met existing buildings but attached to none of
								// them counts as colliding.
								if (buildPreview2.desc.addonType == EAddonType.Belt && !flag9 && flag10 && buildPreview2.addonObjId == 0 && buildPreview2.addonbp == null)
								{
									flag9 = true;
								}
								if (flag9)
								{
									buildPreview2.condition = EBuildCondition.Collide;
									// Belts and inserters are not reported yet, since the later
									// passes may clear their collision.
									if (buildPreview2.desc.isBelt || buildPreview2.desc.isInserter)
									{
										break;
									}
									this.AddErrorMessage(buildPreview2.condition);
									break;
								}
							}
							// Vein miners also fail if their box touches anything on the separate
							// mask 2048.
							if (buildPreview2.desc.veinMiner && Physics.CheckBox(colliderData.pos, colliderData.ext, colliderData.q, 2048, QueryTriggerInteraction.Collide))
							{
								buildPreview2.condition = EBuildCondition.Collide;
								this.AddErrorMessage(buildPreview2.condition);
								break;
							}
							if (buildPreview2.desc.isBelt && buildPreview2.condition != EBuildCondition.Collide)
							{
								// Belts must also be clear within 0.5 of a point 0.4 above the
								// modified terrain height; heights below radius + 0.2 count as 0.
								float num39 = this.planet.data.QueryModifiedHeight(buildPreview2.lpos) - (this.planet.realRadius + 0.2f);
								if (num39 < 0f)
								{
									num39 = 0f;
								}
								num19 = Physics.OverlapSphereNonAlloc(buildPreview2.lpos + buildPreview2.lpos.normalized * (num39 + 0.4f), 0.5f, BuildTool._tmp_cols, 2048, QueryTriggerInteraction.Collide);
								if (num19 > 0)
								{
									buildPreview2.condition = EBuildCondition.Collide;
								}
							}
						}
						if (buildPreview2.condition != EBuildCondition.Ok)
						{
							continue;
						}
					}
					// Spacing, ground and link checks run only for new placements; covered objects
					// keep their existing placement.
					if (buildPreview2.coverObjId == 0)
					{
						if (buildPreview2.desc.isPowerNode && !buildPreview2.desc.isAccumulator)
						{
							// One nearest-node slot per power network, reallocated when too small.
							// Slot 0 holds the nearest pending power prebuild or preview, stored
							// as a negative index.
							if (buildPreview2.nearestPowerObjId == null || buildPreview2.nearestPowerObjId.Length != buildPreview2.nearestPowerObjId.Length || buildPreview2.nearestPowerObjId.Length < this.factory.powerSystem.netCursor)
							{
								buildPreview2.nearestPowerObjId = new int[this.factory.powerSystem.netCursor];
							}
							Array.Clear(buildPreview2.nearestPowerObjId, 0, buildPreview2.nearestPowerObjId.Length);
							float num40 = buildPreview2.desc.powerConnectDistance * buildPreview2.desc.powerConnectDistance;
							float num41 = vector.x;
							float num42 = vector.y;
							float num43 = vector.z;
							int netCursor = this.factory.powerSystem.netCursor;
							PowerNetwork[] netPool = this.factory.powerSystem.netPool;
							PowerNodeComponent[] nodePool = this.factory.powerSystem.nodePool;
							PowerGeneratorComponent[] genPool = this.factory.powerSystem.genPool;
							float num44 = 0f;
							float num45 = 0f;
							float num46 = 0f;
							float num47 = 4900f;
							bool windForcedPower = buildPreview2.desc.windForcedPower;
							bool geothermal = buildPreview2.desc.geothermal;
							for (int num48 = 1; num48 < netCursor; num48++)
							{
								if (netPool[num48] != null && netPool[num48].id != 0)
								{
									List<PowerNetworkStructures.Node> nodes = netPool[num48].nodes;
									int count = nodes.Count;
									num47 = 4900f;
									for (int num49 = 0; num49 < count; num49++)
									{
										float num50 = num41 - nodes[num49].x;
										num44 = num42 - nodes[num49].y;
										num45 = num43 - nodes[num49].z;
										num46 = num50 * num50 + num44 * num44 + num45 * num45;
										// Records the nearest node per network that is within
										// either that node's reach or this node's reach.
										if (num46 < num47 && (num46 < nodes[num49].connDistance2 || num46 < num40))
										{
											buildPreview2.nearestPowerObjId[num48] = nodePool[nodes[num49].id].entityId;
											num47 = num46;
										}
										// Wind-forced generators need 10.5 units from wind
										// generators (110.25 is 10.5 squared) and geothermal ones
										// 12 units from geothermal generators (144). Any other
										// node closer than 3.5 units (12.25) reports
										// PowerTooClose.
										if (windForcedPower && nodes[num49].genId > 0 && genPool[nodes[num49].genId].id == nodes[num49].genId && genPool[nodes[num49].genId].wind && num46 < 110.25f)
										{
											buildPreview2.condition = EBuildCondition.WindTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
										else if (geothermal && nodes[num49].genId > 0 && genPool[nodes[num49].genId].id == nodes[num49].genId && genPool[nodes[num49].genId].geothermal && num46 < 144f)
										{
											buildPreview2.condition = EBuildCondition.GeothermalTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
										else if (!buildPreview2.desc.isPowerGen && nodes[num49].genId == 0 && num46 < 12.25f)
										{
											buildPreview2.condition = EBuildCondition.PowerTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
										else if (num46 < 12.25f)
										{
											buildPreview2.condition = EBuildCondition.PowerTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
									}
								}
							}
							PrebuildData[] prebuildPool = this.factory.prebuildPool;
							int prebuildCursor = this.factory.prebuildCursor;
							num47 = 4900f;
							for (int num51 = 1; num51 < prebuildCursor; num51++)
							{
								// Pending power prebuilds are found by proto ids 2199 to 2299 and
								// must also have a power-node prefab.
								if (prebuildPool[num51].id == num51 && prebuildPool[num51].protoId >= 2199 && prebuildPool[num51].protoId <= 2299)
								{
									float num52 = num41 - prebuildPool[num51].pos.x;
									num44 = num42 - prebuildPool[num51].pos.y;
									num45 = num43 - prebuildPool[num51].pos.z;
									num46 = num52 * num52 + num44 * num44 + num45 * num45;
									if (num46 < num47)
									{
										ItemProto itemProto2 = LDB.items.Select(prebuildPool[num51].protoId);
										if (itemProto2 != null && itemProto2.prefabDesc.isPowerNode)
										{
											if (num46 < itemProto2.prefabDesc.powerConnectDistance * itemProto2.prefabDesc.powerConnectDistance || num46 < num40)
											{
												buildPreview2.nearestPowerObjId[0] = -num51;
												num47 = num46;
											}
											if (windForcedPower && itemProto2.prefabDesc.windForcedPower && num46 < 110.25f)
											{
												buildPreview2.condition = EBuildCondition.WindTooClose;
												this.AddErrorMessage(buildPreview2.condition);
											}
											else if (geothermal && itemProto2.prefabDesc.geothermal && num46 < 144f)
											{
												buildPreview2.condition = EBuildCondition.GeothermalTooClose;
												this.AddErrorMessage(buildPreview2.condition);
											}
											else if (!buildPreview2.desc.isPowerGen && !itemProto2.prefabDesc.isPowerGen && num46 < 12.25f)
											{
												buildPreview2.condition = EBuildCondition.PowerTooClose;
												this.AddErrorMessage(buildPreview2.condition);
											}
											else if (num46 < 12.25f)
											{
												buildPreview2.condition = EBuildCondition.PowerTooClose;
												this.AddErrorMessage(buildPreview2.condition);
											}
										}
									}
								}
							}
							// Other previews from this same paste are checked against the same
							// distances, so two new nodes cannot be placed too close to each
							// other.
							for (int num53 = 0; num53 < this.bpCursor; num53++)
							{
								if (num53 != j)
								{
									BuildPreview buildPreview4 = this.bpPool[num53];
									if (buildPreview4.item.ID >= 2199 && buildPreview4.item.ID <= 2299)
									{
										float num54 = num41 - buildPreview4.lpos.x;
										num44 = num42 - buildPreview4.lpos.y;
										num45 = num43 - buildPreview4.lpos.z;
										num46 = num54 * num54 + num44 * num44 + num45 * num45;
										if (num46 < num47)
										{
											ItemProto item = buildPreview4.item;
											if (item != null && item.prefabDesc.isPowerNode)
											{
												if (num46 < item.prefabDesc.powerConnectDistance * item.prefabDesc.powerConnectDistance || num46 < num40)
												{
													buildPreview2.nearestPowerObjId[0] = -num53;
													num47 = num46;
												}
												if (windForcedPower && item.prefabDesc.windForcedPower && num46 < 110.25f)
												{
													buildPreview2.condition = EBuildCondition.WindTooClose;
													this.AddErrorMessage(buildPreview2.condition);
												}
												else if (geothermal && item.prefabDesc.geothermal && num46 < 144f)
												{
													buildPreview2.condition = EBuildCondition.GeothermalTooClose;
													this.AddErrorMessage(buildPreview2.condition);
												}
												else if (!buildPreview2.desc.isPowerGen && !item.prefabDesc.isPowerGen && num46 < 12.25f)
												{
													buildPreview2.condition = EBuildCondition.PowerTooClose;
													this.AddErrorMessage(buildPreview2.condition);
												}
												else if (num46 < 12.25f)
												{
													buildPreview2.condition = EBuildCondition.PowerTooClose;
													this.AddErrorMessage(buildPreview2.condition);
												}
											}
										}
									}
								}
							}
						}
						if (buildPreview2.desc.isCollectStation)
						{
							// Orbital collectors need a gas planet. Net output 1 −
							// workEnergyPerTick / (collect speed × total heat / 60) must be
							// positive. Example: speed 1, heat 600000 and work 12000 give 1 − 1.2,
							// so NotEnoughEnergyToWorkCollection.
							if (this.planet == null || this.planet.gasItems == null || this.planet.gasItems.Length == 0)
							{
								buildPreview2.condition = EBuildCondition.OutOfReach;
								this.AddErrorMessage(buildPreview2.condition);
								continue;
							}
							for (int num55 = 0; num55 < this.planet.gasItems.Length; num55++)
							{
								double num56 = 0.0;
								if ((double)buildPreview2.desc.stationCollectSpeed * this.planet.gasTotalHeat != 0.0)
								{
									num56 = 1.0 - (double)buildPreview2.desc.workEnergyPerTick / ((double)buildPreview2.desc.stationCollectSpeed * this.planet.gasTotalHeat * 0.016666666666666666);
								}
								if (num56 <= 0.0)
								{
									buildPreview2.condition = EBuildCondition.NotEnoughEnergyToWorkCollection;
								}
							}
							// The cursor's y must be within ±0.1 for collectors, which the
							// BuildInEquator condition refers to; that condition is set without a
							// message.
							float y = this.cursorTarget.y;
							if (y > 0.1f || y < -0.1f)
							{
								buildPreview2.condition = EBuildCondition.BuildInEquator;
								continue;
							}
						}
						if (buildPreview2.desc.isFieldGenerator)
						{
							DataPool<FieldGeneratorComponent> fieldGenerators = this.factory.defenseSystem.fieldGenerators;
							EntityData[] entityPool = this.factory.entityPool;
							int cursor = fieldGenerators.cursor;
							int num57 = this.factory.defenseSystem.fieldGenerators.count;
							PrebuildData[] prebuildPool2 = this.factory.prebuildPool;
							// Field generators need 36 units (1296 is 36 squared) from every
							// generator and pending generator. Existing, pending and
							// earlier-accepted ones from this check may total at most 79.
							float num58 = 1296f;
							float num59 = float.MaxValue;
							for (int num60 = 1; num60 < cursor; num60++)
							{
								if (fieldGenerators.buffer[num60].ID != 0 && fieldGenerators.buffer[num60].ID == num60 && (entityPool[fieldGenerators.buffer[num60].entityId].pos - vector).sqrMagnitude < num59)
								{
									num59 = (entityPool[fieldGenerators.buffer[num60].entityId].pos - vector).sqrMagnitude;
								}
							}
							for (int num61 = 0; num61 < this.factory.prebuildCursor; num61++)
							{
								if (prebuildPool2[num61].id != 0 && PlanetFactory.PrefabDescByModelIndex[(int)prebuildPool2[num61].modelIndex].isFieldGenerator)
								{
									num57++;
									float num62 = vector.x - prebuildPool2[num61].pos.x;
									float num63 = vector.y - prebuildPool2[num61].pos.y;
									float num64 = vector.z - prebuildPool2[num61].pos.z;
									float num65 = num62 * num62 + num63 * num63 + num64 * num64;
									if (num65 < num59)
									{
										num59 = num65;
									}
								}
							}
							if (num59 < num58)
							{
								buildPreview2.condition = EBuildCondition.FieldGeneratorTooClose;
								this.AddErrorMessage(buildPreview2.condition);
							}
							else
							{
								// tmpFGenCount counts generators accepted earlier in this same
								// check and is reset after the main loop.
								num57 += this.tmpFGenCount;
								if (num57 >= 80)
								{
									buildPreview2.condition = EBuildCondition.ExceededMaximum;
									this.AddErrorMessage(buildPreview2.condition);
								}
								else
								{
									buildPreview2.condition = EBuildCondition.Ok;
									this.tmpFGenCount++;
								}
							}
							for (int num66 = 0; num66 < this.bpCursor; num66++)
							{
								if (num66 != j)
								{
									BuildPreview buildPreview5 = this.bpPool[num66];
									if (buildPreview5.desc.isFieldGenerator)
									{
										float num67 = vector.x - buildPreview5.lpos.x;
										float num68 = vector.y - buildPreview5.lpos.y;
										float num69 = vector.z - buildPreview5.lpos.z;
										if (num67 * num67 + num68 * num68 + num69 * num69 < num58)
										{
											buildPreview2.condition = EBuildCondition.FieldGeneratorTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
									}
								}
							}
						}
						if (buildPreview2.desc.isBattleBase)
						{
							BattleBaseComponent[] buffer = this.factory.defenseSystem.battleBases.buffer;
							EntityData[] entityPool2 = this.factory.entityPool;
							PrebuildData[] prebuildPool3 = this.factory.prebuildPool;
							int cursor2 = this.factory.defenseSystem.battleBases.cursor;
							// Battle bases need 10 units (100 is 10 squared) from existing bases,
							// pending bases and other bases in this paste.
							float num70 = 100f;
							float num71 = float.MaxValue;
							for (int num72 = 1; num72 < cursor2; num72++)
							{
								BattleBaseComponent battleBaseComponent = buffer[num72];
								if (battleBaseComponent != null && battleBaseComponent.ID != 0 && battleBaseComponent.ID == num72 && (entityPool2[battleBaseComponent.entityId].pos - vector).sqrMagnitude < num71)
								{
									num71 = (entityPool2[battleBaseComponent.entityId].pos - vector).sqrMagnitude;
								}
							}
							for (int num73 = 0; num73 < this.factory.prebuildCursor; num73++)
							{
								PrebuildData prebuildData3 = prebuildPool3[num73];
								if (prebuildData3.id != 0 && PlanetFactory.PrefabDescByModelIndex[(int)prebuildData3.modelIndex].isBattleBase && (prebuildPool3[num73].pos - vector).sqrMagnitude < num71)
								{
									num71 = (prebuildPool3[num73].pos - vector).sqrMagnitude;
								}
							}
							if (num71 < num70)
							{
								buildPreview2.condition = EBuildCondition.BattleBaseTooClose;
								this.AddErrorMessage(buildPreview2.condition);
							}
							else
							{
								buildPreview2.condition = EBuildCondition.Ok;
							}
							for (int num74 = 0; num74 < this.bpCursor; num74++)
							{
								if (num74 != j)
								{
									BuildPreview buildPreview6 = this.bpPool[num74];
									if (buildPreview6.desc.isBattleBase)
									{
										float num75 = vector.x - buildPreview6.lpos.x;
										float num76 = vector.y - buildPreview6.lpos.y;
										float num77 = vector.z - buildPreview6.lpos.z;
										if (num75 * num75 + num76 * num76 + num77 * num77 < num70)
										{
											buildPreview2.condition = EBuildCondition.BattleBaseTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
									}
								}
							}
						}
						if (buildPreview2.desc.isStation)
						{
							StationComponent[] stationPool = this.factory.transport.stationPool;
							int stationCursor = this.factory.transport.stationCursor;
							PrebuildData[] prebuildPool4 = this.factory.prebuildPool;
							int prebuildCursor2 = this.factory.prebuildCursor;
							EntityData[] entityPool3 = this.factory.entityPool;
							// Station clearance, as squared distances: 15 units normally, 25 for
							// vein collectors, 29 when either station is stellar, and about 119.6
							// (14297) for stellar checks by a collector station. Vein collectors
							// are not checked against each other.
							float num78 = 225f;
							float num79 = 625f;
							float num80 = 841f;
							float num81 = 14297f;
							num78 = (buildPreview2.desc.isVeinCollector ? num79 : num78);
							num80 = (buildPreview2.desc.isCollectStation ? num81 : num80);
							for (int num82 = 1; num82 < stationCursor; num82++)
							{
								if (stationPool[num82] != null && stationPool[num82].id == num82 && (!buildPreview2.desc.isVeinCollector || !stationPool[num82].isVeinCollector))
								{
									float num83 = (stationPool[num82].isStellar || buildPreview2.desc.isStellarStation) ? num80 : num78;
									if ((entityPool3[stationPool[num82].entityId].pos - vector).sqrMagnitude < num83)
									{
										if (stationPool[num82].isVeinCollector)
										{
											buildPreview2.condition = EBuildCondition.MK2MinerTooClose;
										}
										else
										{
											buildPreview2.condition = EBuildCondition.TowerTooClose;
										}
										this.AddErrorMessage(buildPreview2.condition);
									}
								}
							}
							for (int num84 = 1; num84 < prebuildCursor2; num84++)
							{
								if (prebuildPool4[num84].id == num84)
								{
									ItemProto itemProto3 = LDB.items.Select(prebuildPool4[num84].protoId);
									if (itemProto3 != null && itemProto3.prefabDesc.isStation && (!buildPreview2.desc.isVeinCollector || !itemProto3.prefabDesc.isVeinCollector))
									{
										float num85 = (itemProto3.prefabDesc.isStellarStation || buildPreview2.desc.isStellarStation) ? num80 : num78;
										float num86 = vector.x - prebuildPool4[num84].pos.x;
										float num87 = vector.y - prebuildPool4[num84].pos.y;
										float num88 = vector.z - prebuildPool4[num84].pos.z;
										if (num86 * num86 + num87 * num87 + num88 * num88 < num85)
										{
											if (itemProto3.prefabDesc.isVeinCollector)
											{
												buildPreview2.condition = EBuildCondition.MK2MinerTooClose;
											}
											else
											{
												buildPreview2.condition = EBuildCondition.TowerTooClose;
											}
											this.AddErrorMessage(buildPreview2.condition);
										}
									}
								}
							}
							for (int num89 = 0; num89 < this.bpCursor; num89++)
							{
								if (num89 != j)
								{
									BuildPreview buildPreview7 = this.bpPool[num89];
									if (buildPreview7.desc.isStation && (!buildPreview2.desc.isVeinCollector || !buildPreview7.desc.isVeinCollector))
									{
										float num90 = (buildPreview7.desc.isStellarStation || buildPreview2.desc.isStellarStation) ? num80 : num78;
										float num91 = vector.x - buildPreview7.lpos.x;
										float num92 = vector.y - buildPreview7.lpos.y;
										float num93 = vector.z - buildPreview7.lpos.z;
										if (num91 * num91 + num92 * num92 + num93 * num93 < num90)
										{
											if (buildPreview7.desc.isVeinCollector)
											{
												buildPreview2.condition = EBuildCondition.MK2MinerTooClose;
											}
											else
											{
												buildPreview2.condition = EBuildCondition.TowerTooClose;
											}
											this.AddErrorMessage(buildPreview2.condition);
										}
									}
								}
							}
						}
						if (!buildPreview2.desc.isInserter)
						{
							// Tall non-inserter buildings, more than 4.9 above the surface
							// including culling height, must keep 7.2 plus their horizontal
							// half-diagonal from ejectors. Vein collectors use 14.6, measured from
							// 10 units behind them.
							float num94 = vector.magnitude - this.planet.realRadius + buildPreview2.desc.cullingHeight;
							Vector3 extents = buildPreview2.desc.buildCollider.ext;
							float num95 = Mathf.Sqrt(extents.x * extents.x + extents.z * extents.z);
							float num96 = 7.2f + num95;
							Vector3 checkPos = vector;
							if (buildPreview2.desc.isVeinCollector)
							{
								num96 = 14.6f;
								checkPos -= forward * 10f;
							}
							if (num94 > 4.9f && !buildPreview2.desc.isEjector)
							{
								EjectorComponent[] ejectorPool = this.factory.factorySystem.ejectorPool;
								int ejectorCursor = this.factory.factorySystem.ejectorCursor;
								PrebuildData[] prebuildPool5 = this.factory.prebuildPool;
								int prebuildCursor3 = this.factory.prebuildCursor;
								EntityData[] entityPool4 = this.factory.entityPool;
								for (int num97 = 1; num97 < ejectorCursor; num97++)
								{
									if (ejectorPool[num97].id == num97 && (entityPool4[ejectorPool[num97].entityId].pos - checkPos).sqrMagnitude < num96 * num96)
									{
										buildPreview2.condition = EBuildCondition.EjectorTooClose;
										this.AddErrorMessage(buildPreview2.condition);
									}
								}
								for (int num98 = 1; num98 < prebuildCursor3; num98++)
								{
									if (prebuildPool5[num98].id == num98)
									{
										ItemProto itemProto4 = LDB.items.Select(prebuildPool5[num98].protoId);
										if (itemProto4 != null && itemProto4.prefabDesc.isEjector)
										{
											float num99 = checkPos.x - prebuildPool5[num98].pos.x;
											float num100 = checkPos.y - prebuildPool5[num98].pos.y;
											float num101 = checkPos.z - prebuildPool5[num98].pos.z;
											if (num99 * num99 + num100 * num100 + num101 * num101 < num96 * num96)
											{
												buildPreview2.condition = EBuildCondition.EjectorTooClose;
												this.AddErrorMessage(buildPreview2.condition);
											}
										}
									}
								}
							}
							for (int num102 = 0; num102 < this.bpCursor; num102++)
							{
								if (num102 != j)
								{
									BuildPreview buildPreview8 = this.bpPool[num102];
									// Two ejectors in the same paste need 10.6 units between them
									// (112.36 is 10.6 squared).
									if (buildPreview2.desc.isEjector && buildPreview8.desc.isEjector)
									{
										float num103 = vector.x - buildPreview8.lpos.x;
										float num104 = vector.y - buildPreview8.lpos.y;
										float num105 = vector.z - buildPreview8.lpos.z;
										if (num103 * num103 + num104 * num104 + num105 * num105 < 112.36001f)
										{
											buildPreview2.condition = EBuildCondition.EjectorTooClose;
											this.AddErrorMessage(buildPreview2.condition);
										}
									}
								}
							}
						}
						if (buildPreview2.desc.isEjector)
						{
							// An ejector checks nearby tall buildings with a per-target clearance:
							// 7.2 plus half-diagonal, 10.6 for ejectors, or 14.6 for vein
							// collectors measured from 10 units in front of them.
							this.GetOverlappedObjectsNonAlloc(vector, 20f, 14.5f, false);
							for (int num106 = 0; num106 < BuildTool._overlappedCount; num106++)
							{
								PrefabDesc prefabDesc7 = this.GetPrefabDesc(BuildTool._overlappedIds[num106]);
								Pose objectPose9 = this.GetObjectPose(BuildTool._overlappedIds[num106]);
								Vector3 position2 = objectPose9.position;
								if (position2.magnitude - this.planet.realRadius + prefabDesc7.cullingHeight > 4.9f)
								{
									float num107 = vector.x - position2.x;
									float num108 = vector.y - position2.y;
									float num109 = vector.z - position2.z;
									if (prefabDesc7.isVeinCollector)
									{
										num107 += objectPose9.forward.x * 10f;
										num108 += objectPose9.forward.y * 10f;
										num109 += objectPose9.forward.z * 10f;
									}
									float num110 = num107 * num107 + num108 * num108 + num109 * num109;
									Vector3 extents2 = prefabDesc7.buildCollider.ext;
									float num111 = Mathf.Sqrt(extents2.x * extents2.x + extents2.z * extents2.z);
									float num112 = 7.2f + num111;
									if (prefabDesc7.isEjector)
									{
										num112 = 10.6f;
									}
									else if (prefabDesc7.isVeinCollector)
									{
										num112 = 14.6f;
									}
									if (num110 < num112 * num112)
									{
										buildPreview2.condition = EBuildCondition.BlockTooClose;
										this.AddErrorMessage(buildPreview2.condition);
									}
								}
							}
						}
						// Near the capsule, any building less than 3 above the surface must leave
						// 3.7 beyond its half-diagonal from the birth point.
						if (flag2 && vector.magnitude < this.planet.realRadius + 3f)
						{
							Vector3 extents3 = buildPreview2.desc.buildCollider.ext;
							float num113 = Mathf.Sqrt(extents3.x * extents3.x + extents3.z * extents3.z);
							if ((vector - birthPoint).magnitude - num113 < 3.7f)
							{
								buildPreview2.condition = EBuildCondition.Collide;
								continue;
							}
						}
						// Ground checks skip stacked buildings that sit on an existing object and
						// skip inserters; only non-addons and turrets are tested.
						if (!buildPreview2.desc.multiLevel || buildPreview2.inputObjId == 0)
						{
							if (!buildPreview2.desc.isInserter)
							{
								if (buildPreview2.desc.addonType == EAddonType.None || buildPreview2.desc.isTurret)
								{
									// Building on water needs the prefab flag and, when water tech
									// is required, the history feature key formed by adding the
									// item id to 1600000. The planet's water type must also be one
									// of the allowed types, or the planet must have no water item.
									bool flag21 = buildPreview2.desc.allowBuildInWater && (!buildPreview2.desc.needBuildInWaterTech || history.HasFeatureKey(1600000 + buildPreview2.item.ID));
									float num114 = buildPreview2.desc.landOffset;
									RaycastHit raycastHit;
									if (flag21)
									{
										bool flag22 = false;
										int[] waterTypes = buildPreview2.desc.waterTypes;
										for (int num115 = 0; num115 < waterTypes.Length; num115++)
										{
											if (waterTypes[num115] == this.planet.waterItemId)
											{
												flag22 = true;
												break;
											}
										}
										if (this.planet.waterItemId == 0)
										{
											flag22 = true;
										}
										if (!flag22)
										{
											flag21 = false;
										}
									}
									// Stacked buildings test the land points of the bottom of
									// their input chain, following at most about 200 links. num121
									// is the landing offset plus the height difference between the
									// bottom building and the surface.
									if (buildPreview2.desc.multiLevel)
									{
										int num116 = 0;
										BuildPreview buildPreview9 = buildPreview2;
										BuildPreview buildPreview10 = buildPreview2;
										while (buildPreview10 != null)
										{
											buildPreview10 = buildPreview10.input;
											if (buildPreview10 == null)
											{
												break;
											}
											buildPreview9 = buildPreview10;
											int num117 = num116;
											num116 = num117 + 1;
											if (num117 >= 200)
											{
												break;
											}
										}
										if (buildPreview9 != null)
										{
											for (int num118 = 0; num118 < buildPreview9.desc.landPoints.Length; num118++)
											{
												Vector3 landPoint = buildPreview9.desc.landPoints[num118];
												landPoint.y = 0f;
												Vector3 vector19 = vector + quaternion * landPoint;
												Vector3 normalized2 = vector19.normalized;
												vector19 += normalized2 * 3f;
												Vector3 direction = -normalized2;
												float num119 = 0f;
												float num120 = 0f;
												float num121;
												if (flag5)
												{
													// On gas planets every landing ray starts 2.5% of
													// the radius lower along the cursor direction.
													Vector3 vector20 = this.cursorTarget.normalized * this.planet.realRadius * 0.025f;
													vector19 -= vector20;
												}
												num121 = num114 + this.factory.planet.realRadius - buildPreview9.lpos.magnitude;
												// Each land point casts 18 units down from 3 above.
												// No ground makes a bottom-level building
												// NeedGround, and ground below radius − 0.3 − offset
												// fails. Ground more than 0.27 + offset farther than
												// water also fails, meaning the point stands in
												// water.
												if (Physics.Raycast(new Ray(vector19, direction), out raycastHit, 18f, 8704, QueryTriggerInteraction.Collide))
												{
													if (!flag21)
													{
														num119 = raycastHit.distance;
														if (raycastHit.point.magnitude - this.factory.planet.realRadius < -0.3f - num121)
														{
															buildPreview9.condition = EBuildCondition.NeedGround;
															this.AddErrorMessage(buildPreview9.condition);
															continue;
														}
													}
												}
												else
												{
													if (buildPreview2.input == null)
													{
														buildPreview2.condition = (buildPreview9.condition = EBuildCondition.NeedGround);
														this.AddErrorMessage(buildPreview9.condition);
													}
													continue;
												}
												if (Physics.Raycast(new Ray(vector19, direction), out raycastHit, 5f, 16, QueryTriggerInteraction.Collide))
												{
													num120 = raycastHit.distance;
												}
												else
												{
													num120 = 1000f;
												}
												if (!flag21 && num119 - num120 > 0.27f + num121)
												{
													buildPreview9.condition = EBuildCondition.NeedGround;
													this.AddErrorMessage(buildPreview9.condition);
												}
											}
										}
									}
									else
									{
										for (int num122 = 0; num122 < buildPreview2.desc.landPoints.Length; num122++)
										{
											Vector3 landPoint = buildPreview2.desc.landPoints[num122];
											landPoint.y = 0f;
											Vector3 vector21 = vector + quaternion * landPoint;
											Vector3 normalized3 = vector21.normalized;
											vector21 += normalized3 * 3f;
											Vector3 direction2 = -normalized3;
											float num123 = 0f;
											float num124 = 0f;
											if (flag5)
											{
												Vector3 vector22 = this.cursorTarget.normalized * this.planet.realRadius * 0.025f;
												vector21 -= vector22;
											}
											if (Physics.Raycast(new Ray(vector21, direction2), out raycastHit, 18f, 8704, QueryTriggerInteraction.Collide))
											{
												if (!flag21)
												{
													num123 = raycastHit.distance;
													if (raycastHit.point.magnitude - this.factory.planet.realRadius < -0.3f - num114)
													{
														buildPreview2.condition = EBuildCondition.NeedGround;
														this.AddErrorMessage(buildPreview2.condition);
														continue;
													}
												}
											}
											else
											{
												if (buildPreview2.input == null)
												{
													buildPreview2.condition = EBuildCondition.NeedGround;
													this.AddErrorMessage(buildPreview2.condition);
												}
												continue;
											}
											if (Physics.Raycast(new Ray(vector21, direction2), out raycastHit, 5f, 16, QueryTriggerInteraction.Collide))
											{
												num124 = raycastHit.distance;
											}
											else
											{
												num124 = 1000f;
											}
											if (!flag21 && num123 - num124 > 0.27f + num114)
											{
												buildPreview2.condition = EBuildCondition.NeedGround;
												this.AddErrorMessage(buildPreview2.condition);
											}
										}
									}
									// Each water point needs the planet's water type in the
									// allowed list, water within 5 units below, and that water
									// surface more than 0.27 above the ground.
									for (int num125 = 0; num125 < buildPreview2.desc.waterPoints.Length; num125++)
									{
										bool flag23 = false;
										for (int num126 = 0; num126 < buildPreview2.desc.waterTypes.Length; num126++)
										{
											if (this.factory.planet.waterItemId == buildPreview2.desc.waterTypes[num126])
											{
												flag23 = true;
												break;
											}
										}
										if (!flag23)
										{
											if (buildPreview2.desc.geothermal)
											{
												buildPreview2.condition = EBuildCondition.NeedGeothermalResource;
											}
											else
											{
												buildPreview2.condition = EBuildCondition.NeedWater;
											}
											this.AddErrorMessage(buildPreview2.condition);
										}
										else
										{
											Vector3 waterPoint = buildPreview2.desc.waterPoints[num125];
											waterPoint.y = this.planet.waterHeight;
											Vector3 vector23 = vector + quaternion * waterPoint;
											Vector3 normalized4 = vector23.normalized;
											vector23 += normalized4 * 3f;
											Vector3 direction3 = -normalized4;
											float num127 = 0f;
											float num128 = 0f;
											if (Physics.Raycast(new Ray(vector23, direction3), out raycastHit, 5f, 8704, QueryTriggerInteraction.Collide))
											{
												num127 = raycastHit.distance;
											}
											else
											{
												num127 = 1000f;
											}
											if (Physics.Raycast(new Ray(vector23, direction3), out raycastHit, 5f, 16, QueryTriggerInteraction.Collide))
											{
												num128 = raycastHit.distance;
											}
											else
											{
												if (buildPreview2.desc.geothermal)
												{
													buildPreview2.condition = EBuildCondition.NeedGeothermalResource;
												}
												else
												{
													buildPreview2.condition = EBuildCondition.NeedWater;
												}
												this.AddErrorMessage(buildPreview2.condition);
												continue;
											}
											if (num127 - num128 <= 0.27f)
											{
												if (buildPreview2.desc.geothermal)
												{
													buildPreview2.condition = EBuildCondition.NeedGeothermalResource;
												}
												else
												{
													buildPreview2.condition = EBuildCondition.NeedWater;
												}
												this.AddErrorMessage(buildPreview2.condition);
											}
										}
									}
								}
							}
						}
						if (buildPreview2.desc.geothermal)
						{
							// Geothermal buildings bind to the first ruin with model index 406,
							// from a radius-10 search, that no generator or pending geothermal
							// prebuild already uses and whose horizontal offset is under about
							// 0.71 (√0.5). That ruin id goes into parameter 0, or 0 when none is
							// found.
							Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
							Vector3 vector24 = vector;
							int num129 = this.actionBuild.nearcdLogic.GetRuinsInAreaNonAlloc(vector24, 10f, BuildTool._tmp_ids);
							Vector3 upDir = -up;
							RuinData[] ruinPool = this.factory.ruinPool;
							bool flag24 = false;
							int num130 = 0;
							float num131 = 0.5f;
							for (int num132 = 0; num132 < num129; num132++)
							{
								if (BuildTool._tmp_ids[num132] != 0 && ruinPool[BuildTool._tmp_ids[num132]].id == BuildTool._tmp_ids[num132] && ruinPool[BuildTool._tmp_ids[num132]].modelIndex == 406)
								{
									int id2 = ruinPool[BuildTool._tmp_ids[num132]].id;
									flag24 = false;
									Vector3 pos2 = ruinPool[id2].pos;
									PowerGeneratorComponent[] genPool2 = this.factory.powerSystem.genPool;
									int genCursor = this.factory.powerSystem.genCursor;
									for (int num133 = 1; num133 < genCursor; num133++)
									{
										if (genPool2[num133].id == num133 && genPool2[num133].geothermal && genPool2[num133].baseRuinId == id2)
										{
											flag24 = true;
											break;
										}
									}
									PrebuildData[] prebuildPool6 = this.factory.prebuildPool;
									int prebuildCursor4 = this.factory.prebuildCursor;
									int num134 = 1;
									while (num134 < prebuildCursor4)
									{
										if (prebuildPool6[num134].id == num134 && PlanetFactory.PrefabDescByModelIndex[(int)prebuildPool6[num134].modelIndex].geothermal && prebuildPool6[num134].parameters[0] == id2)
										{
											flag24 = true;
											break;
										}
										num134++;
									}
									if (!flag24)
									{
										Vector3 ruinOffset = pos2 - vector24;
										float num135 = Vector3.Dot(upDir, ruinOffset);
										ruinOffset -= upDir * num135;
										if (ruinOffset.sqrMagnitude < num131)
										{
											num130 = id2;
											buildPreview2.condition = EBuildCondition.Ok;
											break;
										}
									}
								}
							}
							if (buildPreview2.paramCount == 0)
							{
								buildPreview2.parameters = new int[1];
								buildPreview2.paramCount = 1;
							}
							if (buildPreview2.paramCount > 0)
							{
								buildPreview2.parameters[0] = num130;
							}
							Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
						}
						if (buildPreview2.desc.addonType != EAddonType.None && buildPreview2.desc.addonType == EAddonType.Storage)
						{
							BuildPreview input2 = buildPreview2.input;
							// Dispensers may not sit on a battle base. An unconnected dispenser
							// must stand exactly on top of an existing storage: same rotation
							// within 0.01°, and within 0.01 of its collider top. It then links
							// from slot 13 of that storage.
							if (input2 != null && buildPreview2.desc.isDispenser && input2.desc.isBattleBase)
							{
								buildPreview2.condition = EBuildCondition.NeedAddonStorage;
								this.AddErrorMessage(buildPreview2.condition);
								continue;
							}
							if (input2 == null && buildPreview2.output == null)
							{
								Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
								if (buildPreview2.desc.isDispenser)
								{
									int entitiesInAreaNonAlloc = this.actionBuild.nearcdLogic.GetEntitiesInAreaNonAlloc(vector, 7f, ref BuildTool._tmp_ids);
									EntityData[] entityPool5 = this.factory.entityPool;
									bool flag25 = false;
									int objId3 = 0;
									for (int num136 = 0; num136 < entitiesInAreaNonAlloc; num136++)
									{
										int num137 = BuildTool._tmp_ids[num136];
										if (num137 != 0 && entityPool5[num137].storageId != 0)
										{
											ItemProto prefabProto2 = this.GetItemProto(num137);
											if (prefabProto2 != null && Quaternion.Angle(entityPool5[num137].rot, quaternion) <= 0.01f)
											{
												float num138 = prefabProto2.prefabDesc.colliders[0].pos.y + prefabProto2.prefabDesc.colliders[0].ext.y;
												if (((entityPool5[num137].pos.magnitude + num138) * entityPool5[num137].pos.normalized - vector).sqrMagnitude <= 0.0001f)
												{
													flag25 = true;
													objId3 = num137;
													break;
												}
											}
										}
									}
									if (!flag25)
									{
										buildPreview2.condition = EBuildCondition.BlueprintNeedAddonTheCorrectPosition;
										this.AddErrorMessage(buildPreview2.condition);
										continue;
									}
									buildPreview2.inputObjId = objId3;
									buildPreview2.inputFromSlot = 13;
									buildPreview2.inputToSlot = 0;
								}
								Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
							}
						}
						if (buildPreview2.desc.isInserter && buildPreview2.condition == EBuildCondition.Ok)
						{
							bool flag26 = this.ObjectIsBelt(buildPreview2.inputObjId) || (buildPreview2.input != null && buildPreview2.input.desc.isBelt);
							bool flag27 = this.ObjectIsBelt(buildPreview2.outputObjId) || (buildPreview2.output != null && buildPreview2.output.desc.isBelt);
							Vector3 vector25;
							if (buildPreview2.output != null)
							{
								vector25 = buildPreview2.output.lpos;
							}
							else
							{
								vector25 = this.GetObjectPose(buildPreview2.outputObjId).position;
							}
							Vector3 vector26;
							if (buildPreview2.input != null)
							{
								vector26 = buildPreview2.input.lpos;
							}
							else
							{
								vector26 = this.GetObjectPose(buildPreview2.inputObjId).position;
							}
							Vector3 midPos;
							// The grid-segment count is measured from the belt end's partner when
							// exactly one end is a belt, otherwise from the midpoint of both ends.
							if (flag26 && !flag27)
							{
								midPos = vector25;
							}
							else if (!flag26 && flag27)
							{
								midPos = vector26;
							}
							else
							{
								midPos = (vector25 + vector26) * 0.5f;
							}
							float num139 = this.actionBuild.planetAux.mainGrid.CalcSegmentsAcross(midPos, buildPreview2.lpos, buildPreview2.lpos2);
							float paramSegments = num139;
							float magnitude2 = span.magnitude;
							// Allowed length and segment ranges: one belt end 0.6–5.5 and
							// 0.88–3.499; both ends on belts 0.4–5 and 0.8–3.2; no belt end
							// 0.9–7.5 and 1.451–3.799, with 0.3 taken off the stored segment
							// value.
							float num140 = 5.5f;
							float num141 = 0.6f;
							float num142 = 3.499f;
							float num143 = 0.88f;
							if (flag26 && flag27)
							{
								num141 = 0.4f;
								num140 = 5f;
								num142 = 3.2f;
								num143 = 0.8f;
							}
							else if (!flag26 && !flag27)
							{
								num141 = 0.9f;
								num140 = 7.5f;
								num142 = 3.799f;
								num143 = 1.451f;
								paramSegments -= 0.3f;
							}
							if (magnitude2 > num140)
							{
								buildPreview2.condition = EBuildCondition.TooFar;
								this.AddErrorMessage(buildPreview2.condition);
							}
							else if (magnitude2 < num141)
							{
								buildPreview2.condition = EBuildCondition.TooClose;
								this.AddErrorMessage(buildPreview2.condition);
							}
							else if (num139 > num142)
							{
								buildPreview2.condition = EBuildCondition.TooFar;
								this.AddErrorMessage(buildPreview2.condition);
							}
							else if (num139 < num143)
							{
								buildPreview2.condition = EBuildCondition.TooClose;
								this.AddErrorMessage(buildPreview2.condition);
							}
							else
							{
								// The stored parameter is the segment count rounded after clamping
								// to 1–3. Example: no belt ends and 2.4 segments gives 2.1, which
								// rounds to 2.
								int num144 = Mathf.RoundToInt(Mathf.Clamp(paramSegments, 1f, 3f));
								buildPreview2.SetOneParameter(num144);
								// Ends whose rotations differ by more than 30°, or whose facing
								// strays more than 24° from the span, are TooSkew.
								if (Quaternion.Angle(buildPreview2.lrot, buildPreview2.lrot2) > 30f)
								{
									buildPreview2.condition = EBuildCondition.TooSkew;
									this.AddErrorMessage(buildPreview2.condition);
								}
								else
								{
									Vector3 normalized5 = (buildPreview2.lpos2 - buildPreview2.lpos).normalized;
									float num145 = Mathf.Abs(Vector3.Dot(normalized5, Maths.Forward(buildPreview2.lrot)));
									float num146 = Mathf.Abs(Vector3.Dot(normalized5, Maths.Forward(buildPreview2.lrot2)));
									float num147 = Mathf.Acos(num145) / 3.1415927f * 180f;
									float num148 = Mathf.Acos(num146) / 3.1415927f * 180f;
									if (num147 > 24f || num148 > 24f)
									{
										buildPreview2.condition = EBuildCondition.TooSkew;
										this.AddErrorMessage(buildPreview2.condition);
									}
								}
							}
						}
					}
				}
			}
		}
		// Resets the per-check field generator count so the next full check starts from zero.
		this.tmpFGenCount = 0;
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview preview = this.bpPool[i];
			// Belt addons that ended Ok without attaching to anything must stand on ground at
			// every land point: rays reach 100 units, ground below radius − 0.3 fails, and water
			// more than 0.27 above the ground fails.
			if (preview.desc.addonType == EAddonType.Belt && !preview.desc.isTurret && preview.condition == EBuildCondition.Ok && preview.addonbp == null && preview.addonObjId == 0)
			{
				for (int k = 0; k < preview.desc.landPoints.Length; k++)
				{
					Vector3 landPoint = preview.desc.landPoints[k];
					landPoint.y = 0f;
					Vector3 origin = preview.lpos + preview.lrot * landPoint;
					Vector3 surfaceNormal = origin.normalized;
					origin += surfaceNormal * 3f;
					Vector3 down = -surfaceNormal;
					float groundDistance = 0f;
					float waterDistance = 0f;
					RaycastHit hit;
					if (Physics.Raycast(new Ray(origin, down), out hit, 100f, 8704, QueryTriggerInteraction.Collide))
					{
						groundDistance = hit.distance;
						if (hit.point.magnitude - this.factory.planet.realRadius < -0.3f)
						{
							preview.condition = EBuildCondition.NeedGround;
							this.AddErrorMessage(preview.condition);
							continue;
						}
					}
					if (Physics.Raycast(new Ray(origin, down), out hit, 100f, 16, QueryTriggerInteraction.Collide))
					{
						waterDistance = hit.distance;
					}
					else
					{
						waterDistance = 1000f;
					}
					if (groundDistance - waterDistance > 0.27f)
					{
						preview.condition = EBuildCondition.NeedGround;
						this.AddErrorMessage(preview.condition);
					}
				}
			}
			else
			{
				// Adds back links, belt output to input and splitter input to output, so the later
				// passes can walk neighbours both ways; the final pass removes belt back links
				// again.
				if (preview.desc.isBelt && preview.output != null && preview.output.desc.isBelt)
				{
					preview.output.input = preview;
				}
				if (preview.desc.isSplitter && preview.input != null && preview.input.desc.isSplitter)
				{
					preview.input.output = preview;
				}
				// An inserter that collided but is attached to a covered object is retested with
				// one box per collider. If nothing but its own connections is hit it becomes Ok
				// and tries to attach its missing ends again.
				if (preview.desc.isInserter && preview.condition == EBuildCondition.Collide)
				{
					if ((preview.input != null && preview.input.coverObjId != 0) || (preview.output != null && preview.output.coverObjId != 0))
					{
						Vector3 startPos = preview.lpos;
						Quaternion startRot = preview.lrot;
						Vector3 endPos = preview.lpos2;
						Vector3 center = Vector3.Lerp(startPos, endPos, 0.5f);
						Vector3 reach = endPos - startPos;
						if (reach.sqrMagnitude < 0.0001f)
						{
							reach = Maths.Forward(Maths.SphericalRotation(startPos, 0f));
						}
						Quaternion reachRot = Quaternion.LookRotation(reach, center.normalized);
						ColliderData[] buildColliders = preview.desc.buildColliders;
						bool collided = false;
						for (int k = 0; k < buildColliders.Length; k++)
						{
							ColliderData box = preview.desc.buildColliders[k];
							box.ext = new Vector3(box.ext.x, box.ext.y, Vector3.Distance(endPos, startPos) * 0.5f + box.ext.z - 0.5f);
							if (preview.desc.isInserter)
							{
								if (this.ObjectIsBelt(preview.inputObjId) || (preview.input != null && preview.input.desc.isBelt))
								{
									box.pos.z -= 0.35f;
									box.ext.z += 0.35f;
								}
								else if (preview.inputObjId == 0 && preview.input == null)
								{
									box.pos.z -= 0.35f;
									box.ext.z += 0.35f;
								}
								if (this.ObjectIsBelt(preview.outputObjId) || (preview.output != null && preview.output.desc.isBelt))
								{
									box.pos.z += 0.35f;
									box.ext.z += 0.35f;
								}
								else if (preview.outputObjId == 0 && preview.output == null)
								{
									box.pos.z += 0.35f;
									box.ext.z += 0.35f;
								}
								if (box.ext.z < 0.1f)
								{
									box.ext.z = 0.1f;
								}
							}
							else
							{
								box.pos = startPos + startRot * box.pos;
								box.q = startRot * box.q;
							}
							box.pos = center + reachRot * box.pos;
							box.q = reachRot * box.q;
							box.DebugDraw();
							int mask = 395264;
							if (preview.desc.veinMiner || preview.desc.oilMiner)
							{
								mask = 393216;
							}
							Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
							int hitCount = Physics.OverlapBoxNonAlloc(box.pos, box.ext, BuildTool._tmp_cols, box.q, mask, QueryTriggerInteraction.Collide);
							if (hitCount > 0)
							{
								PlanetPhysics physics = this.player.planetData.physics;
								for (int n = 0; n < hitCount; n++)
								{
									if (preview.coverObjId != 0)
									{
										break;
									}
									ColliderData hitData;
									bool hasHitData = physics.GetColliderData(BuildTool._tmp_cols[n], out hitData);
									int hitObjId = 0;
									if (hasHitData && hitData.isForBuild)
									{
										if (hitData.objType == EObjectType.Entity)
										{
											hitObjId = hitData.objId;
										}
										else if (hitData.objType == EObjectType.Prebuild)
										{
											hitObjId = -hitData.objId;
										}
									}
									Collider hitCollider = BuildTool._tmp_cols[n];
									if (hitCollider.gameObject.layer == 18)
									{
										BuildPreviewModel component = hitCollider.GetComponent<BuildPreviewModel>();
										if ((component != null && component.index == preview.previewIndex) || (preview.desc.isInserter && !component.buildPreview.desc.isInserter))
										{
											continue;
										}
										if (!preview.desc.isInserter && component.buildPreview.desc.isInserter)
										{
											continue;
										}
									}
									else if (preview.desc.isInserter && hitObjId != 0 && (hitObjId == preview.inputObjId || hitObjId == preview.outputObjId || (preview.input != null && preview.input.objId == hitObjId) || (preview.output != null && preview.output.objId == hitObjId) || (preview.input != null && preview.input.coverObjId == hitObjId) || (preview.output != null && preview.output.coverObjId == hitObjId)))
									{
										continue;
									}
									collided = true;
								}
							}
						}
						if (!collided)
						{
							preview.condition = EBuildCondition.Ok;
							bool inputMissing = preview.input == null;
							bool outputMissing = preview.output == null;
							if (inputMissing)
							{
								preview.inputObjId = 0;
								this.MatchInserter(preview);
							}
							if (outputMissing)
							{
								preview.outputObjId = 0;
								this.MatchInserter(preview);
							}
						}
					}
					this.AddErrorMessage(preview.condition);
				}
			}
		}
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview preview = this.bpPool[i];
			// A stacked building linked through slot 15 takes on the first blocking condition
			// found down its input chain, checking at most 256 links.
			if (preview.desc.multiLevel && preview.inputFromSlot == 15)
			{
				BuildPreview chainPreview = preview.input;
				bool chainOk = true;
				EBuildCondition chainCondition = EBuildCondition.Ok;
				int guard = 256;
				while (chainPreview != null)
				{
					chainCondition = chainPreview.condition;
					if (chainPreview.condition != EBuildCondition.Ok && chainPreview.condition != EBuildCondition.NotEnoughItem)
					{
						chainOk = false;
						break;
					}
					chainPreview = chainPreview.input;
					if (guard-- == 0)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				if (!chainOk)
				{
					preview.condition = chainCondition;
					this.AddErrorMessage(preview.condition);
					continue;
				}
			}
			if (preview.desc.isBelt)
			{
				// A covered belt whose covered output belt already links back to it is marked
				// Collide.
				if (preview.condition == EBuildCondition.Ok && preview.coverObjId != 0 && preview.output != null && preview.output.desc.isBelt && preview.output.coverObjId != 0)
				{
					bool isOutput;
					int otherObjId;
					int otherSlot;
					this.factory.ReadObjectConn(preview.output.coverObjId, 0, out isOutput, out otherObjId, out otherSlot);
					if (otherObjId != 0 && otherObjId == preview.coverObjId)
					{
						preview.condition = EBuildCondition.Collide;
						this.AddErrorMessage(preview.condition);
						continue;
					}
				}
				ColliderData[] buildColliders = preview.desc.buildColliders;
				bool hitOther = false;
				BuildPreview hitPreview = null;
				// A belt passes here unless its capsule touches an existing belt that already has
				// two connections. Only belts that collide go on to the detailed re-check below.
				if (preview.condition != EBuildCondition.Collide)
				{
					for (int k = 0; k < buildColliders.Length; k++)
					{
						bool inputIsBelt = preview.input != null && preview.input.desc.isBelt;
						bool outputIsBelt = preview.output != null && preview.output.desc.isBelt;
						Vector3 lift = preview.lpos.normalized * 0.2f;
						Vector3 center = preview.lpos;
						Vector3 start = inputIsBelt ? preview.input.lpos : center;
						Vector3 end = outputIsBelt ? preview.output.lpos : center;
						start = (start - center) * 0.65f + center;
						end = (end - center) * 0.65f + center;
						Vector3 span = end - start;
						start += (inputIsBelt ? (span * 0.45f) : Vector3.zero);
						end -= (outputIsBelt ? (span * 0.45f) : Vector3.zero);
						float magnitude = center.magnitude;
						start = start.normalized * magnitude;
						end = end.normalized * magnitude;
						float radius = 0.23f;
						center += lift;
						start += lift;
						end += lift;
						int hitCount = 0;
						Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
						if (!inputIsBelt || !outputIsBelt)
						{
							hitCount = Physics.OverlapSphereNonAlloc(center, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
						}
						else if (outputIsBelt || inputIsBelt)
						{
							hitCount = Physics.OverlapCapsuleNonAlloc(start, end, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
						}
						else
						{
							hitCount = Physics.OverlapSphereNonAlloc(center, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
						}
						if (hitCount > 0)
						{
							PlanetPhysics physics = this.player.planetData.physics;
							for (int n = 0; n < hitCount; n++)
							{
								ColliderData hitData;
								bool hasHitData = physics.GetColliderData(BuildTool._tmp_cols[n], out hitData);
								int hitObjId = 0;
								if (hasHitData && hitData.isForBuild)
								{
									if (hitData.objType == EObjectType.Entity)
									{
										hitObjId = hitData.objId;
									}
									else if (hitData.objType == EObjectType.Prebuild)
									{
										hitObjId = -hitData.objId;
									}
								}
								Collider hitCollider = BuildTool._tmp_cols[n];
								if (hitCollider.gameObject.layer == 18)
								{
									BuildPreviewModel component = hitCollider.GetComponent<BuildPreviewModel>();
									if (component != null && component.index == preview.previewIndex)
									{
										continue;
									}
								}
								if (hitObjId != 0 && this.GetPrefabDesc(hitObjId).isBelt && this.GetBeltConnCount(hitObjId) == 2)
								{
									preview.condition = EBuildCondition.Collide;
									break;
								}
							}
						}
						if (preview.condition == EBuildCondition.Collide)
						{
							break;
						}
					}
					if (preview.condition != EBuildCondition.Collide)
					{
						continue;
					}
					this.AddErrorMessage(preview.condition);
				}
				for (int k = 0; k < buildColliders.Length; k++)
				{
					bool inputIsBelt = preview.input != null && preview.input.desc.isBelt;
					bool outputIsBelt = preview.output != null && preview.output.desc.isBelt;
					Vector3 lift = preview.lpos.normalized * 0.2f;
					Vector3 center = preview.lpos;
					Vector3 start = inputIsBelt ? preview.input.lpos : center;
					Vector3 end = outputIsBelt ? preview.output.lpos : center;
					start = (start - center) * 0.65f + center;
					end = (end - center) * 0.65f + center;
					Vector3 span = end - start;
					start += (inputIsBelt ? (span * 0.45f) : Vector3.zero);
					end -= (outputIsBelt ? (span * 0.45f) : Vector3.zero);
					float magnitude = center.magnitude;
					start = start.normalized * magnitude;
					end = end.normalized * magnitude;
					float radius = 0.23f;
					center += lift;
					start += lift;
					end += lift;
					int hitCount = 0;
					Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
					if (!inputIsBelt || !outputIsBelt)
					{
						hitCount = Physics.OverlapSphereNonAlloc(center, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
					}
					else if (outputIsBelt || inputIsBelt)
					{
						hitCount = Physics.OverlapCapsuleNonAlloc(start, end, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
					}
					else
					{
						hitCount = Physics.OverlapSphereNonAlloc(center, radius, BuildTool._tmp_cols, 395264, QueryTriggerInteraction.Collide);
					}
					if (hitCount > 0)
					{
						for (int n = 0; n < hitCount; n++)
						{
							Collider hitCollider = BuildTool._tmp_cols[n];
							if (hitCollider.gameObject.layer == 18)
							{
								BuildPreviewModel component = hitCollider.GetComponent<BuildPreviewModel>();
								if ((component != null && component.index == preview.previewIndex) || (preview.desc.isInserter && !component.buildPreview.desc.isInserter) || (!preview.desc.isInserter && component.buildPreview.desc.isInserter))
								{
									continue;
								}
								// Hits on non-belt previews are ignored when that building is this
								// belt's neighbour, or its neighbour's neighbour up to three belt
								// links away, including both sides of a splitter.
								if (component != null && !component.buildPreview.desc.isBelt)
								{
									hitPreview = component.buildPreview;
									int hitIndex = (hitPreview.previewIndex == -1) ? -2 : hitPreview.previewIndex;
									int hitOutputIndex = (hitPreview.desc.isSplitter && hitPreview.output != null) ? hitPreview.output.previewIndex : -2;
									int hitInputIndex = (hitPreview.desc.isSplitter && hitPreview.input != null) ? hitPreview.input.previewIndex : -2;
									if ((preview.output != null && (preview.output.previewIndex == hitIndex || preview.output.previewIndex == hitOutputIndex || preview.output.previewIndex == hitInputIndex)) || (preview.output != null && preview.output.desc.isBelt && preview.output.output != null && (preview.output.output.previewIndex == hitIndex || preview.output.output.previewIndex == hitOutputIndex || preview.output.output.previewIndex == hitInputIndex)) || (preview.output != null && preview.output.desc.isBelt && preview.output.output != null && preview.output.output.desc.isBelt && preview.output.output.output != null && preview.output.output.output.previewIndex == hitIndex) || (preview.input != null && (preview.input.previewIndex == hitIndex || preview.input.previewIndex == hitOutputIndex || preview.input.previewIndex == hitInputIndex)) || (preview.input != null && preview.input.desc.isBelt && preview.input.input != null && (preview.input.input.previewIndex == hitIndex || preview.input.input.previewIndex == hitOutputIndex || preview.input.input.previewIndex == hitInputIndex)) || (preview.input != null && preview.input.desc.isBelt && preview.input.input != null && preview.input.input.desc.isBelt && preview.input.input.input != null && preview.input.input.input.previewIndex == hitIndex))
									{
										continue;
									}
								}
								// A belt-addon preview blocks a belt only when the belt centre
								// falls inside one of its addon areas.
								if (component != null && component.buildPreview.desc.addonType == EAddonType.Belt)
								{
									Pose pose = new Pose(component.buildPreview.lpos, component.buildPreview.lrot);
									bool outsideAddon = true;
									PrefabDesc desc = component.buildPreview.desc;
									Pose[] addonAreaColPoses = component.buildPreview.desc.addonAreaColPoses;
									Vector3[] addonAreaSize = component.buildPreview.desc.addonAreaSize;
									for (int m = 0; m < desc.addonAreaColPoses.Length; m++)
									{
										Vector3 addonPos = pose.position + pose.rotation * desc.addonAreaPoses[m].position;
										Vector3 lineStart = pose.position + pose.rotation * (addonAreaColPoses[m].position + addonAreaColPoses[m].forward * addonAreaSize[m].z * 2.5f);
										Vector3 lineEnd = pose.position + pose.rotation * (addonAreaColPoses[m].position - addonAreaColPoses[m].forward * addonAreaSize[m].z * 2.5f);
										float lineDistance = Maths.DistancePointLine(center, lineStart, lineEnd);
										if (Mathf.Pow((center - addonPos).sqrMagnitude + lineDistance * lineDistance, 0.5f) < addonAreaSize[m].z)
										{
											outsideAddon = false;
										}
									}
									if (outsideAddon)
									{
										continue;
									}
								}
							}
							hitOther = true;
						}
					}
					else
					{
						// With nothing hit, the belt becomes Ok when the ground-level sphere is
						// also clear.
						float heightAboveGround = this.planet.data.QueryModifiedHeight(preview.lpos) - (this.planet.realRadius + 0.2f);
						if (heightAboveGround < 0f)
						{
							heightAboveGround = 0f;
						}
						hitCount = Physics.OverlapSphereNonAlloc(preview.lpos + preview.lpos.normalized * (heightAboveGround + 0.4f), 0.5f, BuildTool._tmp_cols, 2048, QueryTriggerInteraction.Collide);
						if (hitCount == 0)
						{
							preview.condition = EBuildCondition.Ok;
						}
					}
				}
				// After a real hit, the belt is Ok whenever its non-belt input or output is Ok.
				// With no real hit it takes the condition of the last non-belt preview seen, or Ok
				// when there was none.
				if (hitOther)
				{
					if (preview.output != null && !preview.output.desc.isBelt && preview.output.condition == EBuildCondition.Ok)
					{
						preview.condition = ((preview.output.condition == EBuildCondition.NotEnoughItem) ? EBuildCondition.Ok : preview.output.condition);
					}
					if (preview.input != null && !preview.input.desc.isBelt && preview.input.condition == EBuildCondition.Ok)
					{
						preview.condition = ((preview.input.condition == EBuildCondition.NotEnoughItem) ? EBuildCondition.Ok : preview.input.condition);
					}
				}
				if (!hitOther)
				{
					if (hitPreview != null)
					{
						preview.condition = ((hitPreview.condition == EBuildCondition.NotEnoughItem) ? EBuildCondition.Ok : hitPreview.condition);
					}
					else
					{
						preview.condition = EBuildCondition.Ok;
					}
				}
				this.AddErrorMessage(preview.condition);
			}
		}
		bool result = true;
		for (int i = 0; i < this.bpCursor; i++)
		{
			BuildPreview preview = this.bpPool[i];
			// Belt-to-belt input links are cut again, so belts keep only output links outside this
			// check. CreatePrebuilds restores them when forcing.
			if (preview.desc.isBelt && preview.input != null && preview.input.desc.isBelt)
			{
				preview.input = null;
			}
			// Only visible previews can fail the paste, and NeedConn and NotEnoughItem do not
			// block it.
			if (preview.bpgpuiModelId > 0 && preview.condition != EBuildCondition.Ok && preview.condition != EBuildCondition.NeedConn && preview.condition != EBuildCondition.NotEnoughItem)
			{
				result = false;
				this.actionBuild.model.cursorState = -1;
				if (preview.condition == EBuildCondition.OutOfVerticalConstructionHeight && !flag)
				{
					this.AddErrorMessage(EBuildCondition.OutOfVerticalConstructionHeight);
				}
			}
		}
		if (result)
		{
			this.actionBuild.model.cursorState = 0;
		}
		if (!result && !VFInput.onGUI)
		{
			UICursor.SetCursor(ECursor.Ban);
		}
		return result;
	}

	/// <summary>
	/// Turns previews into prebuilds, covers and connections. Forced builds restore belt back links
	/// so neighbour checks can look both ways, and they skip any building whose belt neighbourhood
	/// contains failures.
	/// </summary>
	public void CreatePrebuilds(bool force = false)
	{
		if (force)
		{
			for (int i = 0; i < this.bpCursor; i++)
			{
				BuildPreview buildPreview = this.bpPool[i];
				if (buildPreview.desc.isBelt && buildPreview.output != null && buildPreview.output.desc.isBelt)
				{
					buildPreview.output.input = buildPreview;
				}
			}
		}
		for (int j = 0; j < this.bpCursor; j++)
		{
			BuildPreview buildPreview2 = this.bpPool[j];
			if (buildPreview2.bpgpuiModelId > 0 && (buildPreview2.condition == EBuildCondition.Ok || buildPreview2.condition == EBuildCondition.NotEnoughItem))
			{
				// An inserter is built only when both connected previews are Ok or only short of
				// items. When forcing, the belt neighbours of those ends must pass too.
				if (!buildPreview2.desc.isInserter
					|| ((buildPreview2.input == null || buildPreview2.input.condition == EBuildCondition.Ok || buildPreview2.input.condition == EBuildCondition.NotEnoughItem)
						&& (buildPreview2.output == null || buildPreview2.output.condition == EBuildCondition.Ok || buildPreview2.output.condition == EBuildCondition.NotEnoughItem)
						&& (!force
							|| ((buildPreview2.input == null || !buildPreview2.input.desc.isBelt
									|| ((buildPreview2.input.input == null || !buildPreview2.input.input.desc.isBelt || buildPreview2.input.input.condition == EBuildCondition.Ok || buildPreview2.input.input.condition == EBuildCondition.NotEnoughItem)
										&& (buildPreview2.input.output == null || !buildPreview2.input.output.desc.isBelt || buildPreview2.input.output.condition == EBuildCondition.Ok || buildPreview2.input.output.condition == EBuildCondition.NotEnoughItem)))
								&& (buildPreview2.output == null || !buildPreview2.output.desc.isBelt
									|| ((buildPreview2.output.input == null || !buildPreview2.output.input.desc.isBelt || buildPreview2.output.input.condition == EBuildCondition.Ok || buildPreview2.output.input.condition == EBuildCondition.NotEnoughItem)
										&& (buildPreview2.output.output == null || !buildPreview2.output.output.desc.isBelt || buildPreview2.output.output.condition == EBuildCondition.Ok || buildPreview2.output.output.condition == EBuildCondition.NotEnoughItem)))))))
				{
					// A belt needs its belt neighbours to pass. Across a non-belt input or output
					// it also looks two links ahead or behind.
					if (!buildPreview2.desc.isBelt
						|| ((buildPreview2.input == null || !buildPreview2.input.desc.isBelt || buildPreview2.input.condition == EBuildCondition.Ok || buildPreview2.input.condition == EBuildCondition.NotEnoughItem)
							&& (buildPreview2.output == null || !buildPreview2.output.desc.isBelt || buildPreview2.output.condition == EBuildCondition.Ok || buildPreview2.output.condition == EBuildCondition.NotEnoughItem)
							&& (buildPreview2.input == null || buildPreview2.input.desc.isBelt || buildPreview2.output == null || buildPreview2.output.output == null || !buildPreview2.output.output.desc.isBelt || buildPreview2.output.output.condition == EBuildCondition.Ok || buildPreview2.output.output.condition == EBuildCondition.NotEnoughItem)
							&& (buildPreview2.output == null || buildPreview2.output.desc.isBelt || buildPreview2.input == null || buildPreview2.input.input == null || !buildPreview2.input.input.desc.isBelt || buildPreview2.input.input.condition == EBuildCondition.Ok || buildPreview2.input.input.condition == EBuildCondition.NotEnoughItem)))
					{
						if (buildPreview2.desc.multiLevel && buildPreview2.inputFromSlot == 15)
						{
							BuildPreview chainPreview = buildPreview2.input;
							bool chainOk = true;
							int guard = 256;
							while (chainPreview != null)
							{
								if (chainPreview.condition != EBuildCondition.Ok && chainPreview.condition != EBuildCondition.NotEnoughItem)
								{
									chainOk = false;
									break;
								}
								chainPreview = chainPreview.input;
								if (guard-- == 0)
								{
									Assert.CannotBeReached();
									break;
								}
							}
							if (!chainOk)
							{
								continue;
							}
						}
						if (buildPreview2.desc.addonType != EAddonType.None && buildPreview2.desc.addonType == EAddonType.Storage)
						{
							BuildPreview storageInput = buildPreview2.input;
							if (storageInput != null && storageInput.desc.isBattleBase)
							{
								buildPreview2.condition = EBuildCondition.NeedAddonStorage;
								continue;
							}
							if (storageInput != null && storageInput.desc.isStorage && storageInput.condition != EBuildCondition.Ok && storageInput.condition != EBuildCondition.NotEnoughItem)
							{
								buildPreview2.condition = storageInput.condition;
								continue;
							}
						}
						// When a covered belt leads into another covered belt, the old belt is
						// dismantled first. Its back-input belt is kept as this preview's input
						// object so that connection survives.
						if (buildPreview2.coverObjId > 0 && buildPreview2.desc.isBelt && buildPreview2.output != null && buildPreview2.output.desc.isBelt && buildPreview2.output.coverObjId > 0 && buildPreview2.output.condition == EBuildCondition.Ok)
						{
							int id = (int)this.factory.entityPool[buildPreview2.coverObjId].beltId;
							int backInputId = this.factory.cargoTraffic.beltPool[id].backInputId;
							if (backInputId > 0)
							{
								buildPreview2.inputObjId = this.factory.cargoTraffic.beltPool[backInputId].entityId;
							}
							this.actionBuild.DoDismantleObject(buildPreview2.coverObjId);
							buildPreview2.coverObjId = 0;
						}
						if (buildPreview2.coverObjId == 0)
						{
							// Connection nodes are placed upright, with their rotation reset from
							// position alone.
							if (buildPreview2.isConnNode)
							{
								buildPreview2.lrot = Maths.SphericalRotation(buildPreview2.lpos, 0f);
							}
							PrebuildData prebuildData = default(PrebuildData);
							prebuildData.isDestroyed = false;
							prebuildData.protoId = (short)buildPreview2.item.ID;
							prebuildData.modelIndex = (short)buildPreview2.desc.modelIndex;
							prebuildData.pos = buildPreview2.lpos;
							prebuildData.pos2 = buildPreview2.lpos2;
							prebuildData.rot = buildPreview2.lrot;
							prebuildData.rot2 = buildPreview2.lrot2;
							prebuildData.pickOffset = (short)buildPreview2.inputOffset;
							prebuildData.insertOffset = (short)buildPreview2.outputOffset;
							prebuildData.recipeId = buildPreview2.recipeId;
							prebuildData.filterId = buildPreview2.filterId;
							prebuildData.InitParametersArray(buildPreview2.paramCount);
							for (int k = 0; k < buildPreview2.paramCount; k++)
							{
								prebuildData.parameters[k] = buildPreview2.parameters[k];
							}
							int id2 = buildPreview2.item.ID;
							// One item is taken from the hand stack if it matches, otherwise from
							// the inventory tail. If none was taken, the prebuild is created
							// anyway with one item still required.
							int num = 1;
							if (this.player.inhandItemId == id2 && this.player.inhandItemCount > 0)
							{
								int num2;
								this.player.UseHandItems(num, out num2);
							}
							else
							{
								int num3;
								this.player.package.TakeTailItems(ref id2, ref num, out num3, false);
							}
							if (num == 1)
							{
								// Prebuild ids are stored negated, the same sign used for prebuild
								// hits in the checks.
								buildPreview2.objId = -this.factory.AddPrebuildDataWithComponents(prebuildData);
							}
							else
							{
								prebuildData.itemRequired = 1;
								buildPreview2.objId = -this.factory.AddPrebuildDataWithComponents(prebuildData);
							}
						}
					}
				}
			}
		}
		for (int l = 0; l < this.bpCursor; l++)
		{
			BuildPreview buildPreview3 = this.bpPool[l];
			if (force && buildPreview3.desc.isBelt && buildPreview3.input != null && buildPreview3.input.desc.isBelt)
			{
				buildPreview3.input = null;
			}
			// A geothermal building bound to a ruin removes the enemy base sitting on that ruin
			// and notifies the scenario.
			if (buildPreview3.desc.geothermal && buildPreview3.paramCount != 0)
			{
				int num4 = buildPreview3.parameters[0];
				if (num4 != 0)
				{
					ObjectPool<DFGBaseComponent> bases = this.factory.enemySystem.bases;
					DFGBaseComponent[] buffer = bases.buffer;
					int cursor = bases.cursor;
					for (int m = 1; m < cursor; m++)
					{
						DFGBaseComponent dfgbaseComponent = buffer[m];
						if (dfgbaseComponent != null && dfgbaseComponent.id == m && dfgbaseComponent.ruinId == num4)
						{
							this.factory.enemySystem.RemoveBase(dfgbaseComponent.id, false);
							GameMain.gameScenario.NotifyOnRemovePit();
							break;
						}
					}
				}
			}
		}
		bool flag = false;
		int num5 = 0;
		for (int n = 0; n < this.bpCursor; n++)
		{
			BuildPreview buildPreview4 = this.bpPool[n];
			if (force && buildPreview4.desc.isBelt && buildPreview4.input != null && buildPreview4.input.desc.isBelt)
			{
				buildPreview4.input = null;
			}
			// Kept or upgraded covers get the preview's building parameters pasted in. Failed
			// upgrades that report 1 trigger the shortage tip, and entities are auto-replenished
			// afterwards.
			if (buildPreview4.coverObjId != 0 && !buildPreview4.willReconstructCover)
			{
				if (buildPreview4.willRemoveCover)
				{
					int num6 = 0;
					if (this.actionBuild.DoUpgradeObject(buildPreview4.coverObjId, buildPreview4.item.Grade, 0, out num6))
					{
						num5++;
					}
					if (num6 == 1)
					{
						flag = true;
					}
					this.factory.planet.physics.SetPlanetPhysicsColliderDirty();
				}
				BuildingParameters buildingParameters = default(BuildingParameters);
				buildingParameters.CopyFromBuildPreview(buildPreview4);
				if (buildingParameters.PasteToFactoryObject(buildPreview4.coverObjId, this.factory))
				{
					num5++;
					if (buildPreview4.coverObjId > 0)
					{
						this.factory.EntityAutoReplenishIfNeeded(buildPreview4.coverObjId, Vector2.zero, false);
					}
				}
				buildPreview4.objId = buildPreview4.coverObjId;
			}
		}
		for (int num7 = 0; num7 < this.bpCursor; num7++)
		{
			BuildPreview buildPreview5 = this.bpPool[num7];
			if (force && buildPreview5.desc.isBelt && buildPreview5.input != null && buildPreview5.input.desc.isBelt)
			{
				buildPreview5.input = null;
			}
			// Covers marked for reconstruction are upgraded if needed, and destroyed prebuild
			// covers are reconstructed in place.
			if (buildPreview5.coverObjId != 0 && buildPreview5.coverObjId != 0 && buildPreview5.willReconstructCover)
			{
				if (buildPreview5.willRemoveCover)
				{
					int num8 = 0;
					if (this.actionBuild.DoUpgradeObject(buildPreview5.coverObjId, buildPreview5.item.Grade, 0, out num8))
					{
						num5++;
					}
					if (num8 == 1)
					{
						flag = true;
					}
					this.factory.planet.physics.SetPlanetPhysicsColliderDirty();
				}
				if (buildPreview5.coverObjId < 0)
				{
					this.factory.ReconstructTargetFinally(-buildPreview5.coverObjId);
				}
				buildPreview5.objId = buildPreview5.coverObjId;
			}
		}
		// One click sound for any upgrade or parameter paste, and an error sound and tip when some
		// upgrade lacked items.
		if (num5 > 0)
		{
			VFAudio.Create("ui-click-2", null, Vector3.zero, true, 7, -1, -1L);
		}
		if (flag)
		{
			VFAudio.Create("ui-error", null, Vector3.zero, true, 5, -1, -1L);
			UIRealtimeTip.Popup(Localization.Translate("升级物品不足"), false, 0);
		}
		for (int num9 = 0; num9 < this.bpCursor; num9++)
		{
			BuildPreview buildPreview6 = this.bpPool[num9];
			if (buildPreview6.condition == EBuildCondition.Ok || buildPreview6.condition == EBuildCondition.NotEnoughItem)
			{
				if (buildPreview6.objId != 0)
				{
					// Explicit object ids take priority over preview references. Outputs use
					// outputFromSlot to outputToSlot; inputs use this object's inputToSlot and the
					// other's inputFromSlot.
					if (buildPreview6.outputObjId != 0)
					{
						this.factory.WriteObjectConn(buildPreview6.objId, buildPreview6.outputFromSlot, true, buildPreview6.outputObjId, buildPreview6.outputToSlot);
					}
					else if (buildPreview6.output != null && buildPreview6.output.objId != 0)
					{
						this.factory.WriteObjectConn(buildPreview6.objId, buildPreview6.outputFromSlot, true, buildPreview6.output.objId, buildPreview6.outputToSlot);
					}
					if (buildPreview6.inputObjId != 0)
					{
						this.factory.WriteObjectConn(buildPreview6.objId, buildPreview6.inputToSlot, false, buildPreview6.inputObjId, buildPreview6.inputFromSlot);
					}
					else if (buildPreview6.input != null && buildPreview6.input.objId != 0)
					{
						this.factory.WriteObjectConn(buildPreview6.objId, buildPreview6.inputToSlot, false, buildPreview6.input.objId, buildPreview6.inputFromSlot);
					}
				}
			}
		}
		for (int num10 = 0; num10 < this.bpCursor; num10++)
		{
			BuildPreview buildPreview7 = this.bpPool[num10];
			if ((buildPreview7.condition == EBuildCondition.Ok || buildPreview7.condition == EBuildCondition.NotEnoughItem) && buildPreview7.objId < 0)
			{
				this.factory.PostRefreshPrebuildDisplay(-buildPreview7.objId);
			}
		}
		if (PlayerController.buildTargetAutoMove)
		{
			this.actionBuild.buildTargetPositionWanted = this.castGroundPosSnapped;
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.milestoneLogic.NotifyOnUseBluePrint(this.blueprint);
		}
		GC.Collect();
	}

	public override void NotifyBuilt(int preObjId, int postObjId)
	{
		base.NotifyBuilt(preObjId, postObjId);
	}

	public override void NotifyDismantled(int objId)
	{
		base.NotifyDismantled(objId);
	}

	public override void NotifyKilled(int preObjId, int postObjId)
	{
		base.NotifyKilled(preObjId, postObjId);
	}

	/// <summary>
	/// In stage 0, escape or right-click cancels a drag, or closes the tool and empties the hand
	/// when not dragging. In stage 1 either input drops back to stage 0. Right-click counts only
	/// outside GUI, on screen and when not in god-mode movement.
	/// </summary>
	public override void EscLogic()
	{
		bool flag = !VFInput.onGUI && VFInput.inScreen && !VFInput.inputing;
		bool down = VFInput.escKey.onDown;
		bool flag2 = VFInput.escape | down;
		bool flag3 = !VFInput._godModeMechaMove && VFInput.rtsCancel.onDown && flag;
		bool flag4 = false;
		bool flag5 = false;
		if (this.controller.cmd.stage == 0)
		{
			if (flag2 || flag3)
			{
				if (this.isDragging)
				{
					flag5 = true;
				}
				else
				{
					flag4 = true;
				}
				VFInput.UseEscape();
				VFInput.UseMouseRight();
			}
		}
		else if (this.controller.cmd.stage == 1 && (flag2 || flag3))
		{
			flag5 = true;
			VFInput.UseEscape();
			VFInput.UseMouseRight();
		}
		if (flag5)
		{
			this.ResetStates();
		}
		if (flag4)
		{
			this.player.SetHandItems(0, 0, 0);
			this._Close();
			this.actionBuild.Close();
		}
	}

	/// <summary>
	/// Decides whether a belt and a belt addon are compatible. Any addon area passes when the belt
	/// lies within 0.3 of the addon line (three times the area length) and runs along it when its
	/// direction is known. An addon point within about 0.22 of the belt also records the link in
	/// addonbp.
	/// </summary>
	private bool AddonPass(BuildPreview bp, BuildPreviewModel bpm)
	{
		bool flag = bp.desc.addonType == EAddonType.Belt;
		BuildPreview buildPreview = flag ? bp : bpm.buildPreview;
		BuildPreview buildPreview2 = flag ? bpm.buildPreview : bp;
		Pose[] addonAreaColPoses = buildPreview.desc.addonAreaColPoses;
		Vector3[] addonAreaSize = buildPreview.desc.addonAreaSize;
		Vector3 beltDir = Vector3.forward;
		bool flag2 = false;
		if (buildPreview2.input == null && buildPreview2.output != null)
		{
			flag2 = true;
			beltDir = (buildPreview2.output.lpos - buildPreview2.lpos).normalized;
		}
		if (buildPreview2.input != null && buildPreview2.output == null)
		{
			flag2 = true;
			beltDir = (buildPreview2.lpos - buildPreview2.input.lpos).normalized;
		}
		bool flag3 = false;
		for (int i = 0; i < addonAreaColPoses.Length; i++)
		{
			bool flag4 = false;
			if ((buildPreview.lpos + buildPreview.lrot * buildPreview.desc.addonAreaPoses[i].position - buildPreview2.lpos).sqrMagnitude < 0.05f)
			{
				buildPreview.addonbp = buildPreview2;
				flag4 = true;
			}
			Vector3 vector = buildPreview.lpos + buildPreview.lrot * (addonAreaColPoses[i].position + addonAreaColPoses[i].forward * addonAreaSize[i].z * 3f);
			Vector3 vector2 = buildPreview.lpos + buildPreview.lrot * (addonAreaColPoses[i].position - addonAreaColPoses[i].forward * addonAreaSize[i].z * 3f);
			float num = Maths.DistancePointLine(buildPreview2.lpos, vector, vector2);
			float num2 = 1f;
			if (flag2)
			{
				num2 = Mathf.Abs(Vector3.Dot((vector2 - vector).normalized, beltDir));
			}
			flag4 |= (num < 0.3f);
			flag4 &= (num2 > 0.95f);
			flag3 |= flag4;
		}
		return flag3;
	}

	public void SyncAnimBuffer()
	{
		if (this.animBuffer != null)
		{
			this.animBuffer.SetData(this.animPool);
		}
	}

	public void SyncSignBuffer()
	{
		if (this.bpSignBuffer != null)
		{
			this.bpSignBuffer.SetData(this.signPool);
		}
	}

	/// <summary>
	/// Creates the GPU instance and writes its colour into animPool. Colour is packed as RGBA
	/// bytes, high byte red: (255, 0, 0, 128) becomes 0xFF000080. Renderer type 2 takes both poses,
	/// with each end flag set when that end links to a non-belt.
	/// </summary>
	public void AddBPGPUIModel(BuildPreview _bp)
	{
		if (_bp == null || _bp.bpgpuiModelId <= 0)
		{
			return;
		}
		if (!_bp.needModel)
		{
			return;
		}
		ModelProto modelProto = LDB.models.Select(_bp.desc.modelIndex);
		Color32 previewColor = this.GetPreviewColor(_bp);
		if (modelProto.RendererType == 2)
		{
			bool flag = _bp.input != null && !_bp.input.desc.isBelt;
			bool flag2 = _bp.output != null && !_bp.output.desc.isBelt;
			if (_bp.outputObjId != 0 && !this.ObjectIsBelt(_bp.outputObjId))
			{
				flag2 = true;
			}
			if (_bp.inputObjId != 0 && !this.ObjectIsBelt(_bp.inputObjId))
			{
				flag = true;
			}
			this.animPool[_bp.bpgpuiModelId].state = ((uint)previewColor.r << 24) + ((uint)previewColor.g << 16) + ((uint)previewColor.b << 8) + (uint)previewColor.a;
			this.planet.factoryModel.bpgpuiManager.AddBuildPreviewModel(_bp.desc.modelIndex, out _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, _bp.lpos2, _bp.lrot2, flag ? 1 : 0, flag2 ? 1 : 0, false);
			return;
		}
		if (modelProto.RendererType == 3)
		{
			this.animPool[_bp.bpgpuiModelId].state = ((uint)previewColor.r << 24) + ((uint)previewColor.g << 16) + ((uint)previewColor.b << 8) + (uint)previewColor.a;
			this.planet.factoryModel.bpgpuiManager.AddBuildPreviewModel(_bp.desc.modelIndex, out _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, 0U, false);
			return;
		}
		this.animPool[_bp.bpgpuiModelId].state = ((uint)previewColor.r << 24) + ((uint)previewColor.g << 16) + ((uint)previewColor.b << 8) + (uint)previewColor.a;
		this.planet.factoryModel.bpgpuiManager.AddBuildPreviewModel(_bp.desc.modelIndex, out _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, false);
	}

	/// <summary>
	/// Same colour packing and end flags as AddBPGPUIModel, but it updates the existing instance at
	/// bpgpuiModelInstIndex instead of adding one.
	/// </summary>
	public void AlterBPGPUIModel(BuildPreview _bp)
	{
		if (_bp == null || _bp.bpgpuiModelId <= 0)
		{
			return;
		}
		if (!_bp.needModel)
		{
			return;
		}
		ModelProto modelProto = LDB.models.Select(_bp.desc.modelIndex);
		Color32 previewColor = this.GetPreviewColor(_bp);
		if (modelProto.RendererType == 2)
		{
			bool flag = _bp.input != null && !_bp.input.desc.isBelt;
			bool flag2 = _bp.output != null && !_bp.output.desc.isBelt;
			if (_bp.outputObjId != 0 && !this.ObjectIsBelt(_bp.outputObjId))
			{
				flag2 = true;
			}
			if (_bp.inputObjId != 0 && !this.ObjectIsBelt(_bp.inputObjId))
			{
				flag = true;
			}
			this.animPool[_bp.bpgpuiModelId].state = ((uint)previewColor.r << 24) + ((uint)previewColor.g << 16) + ((uint)previewColor.b << 8) + (uint)previewColor.a;
			this.planet.factoryModel.bpgpuiManager.AlterBuildPreviewModel(_bp.desc.modelIndex, _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, _bp.lpos2, _bp.lrot2, flag ? 1 : 0, flag2 ? 1 : 0, false);
			return;
		}
		if (modelProto.RendererType == 3)
		{
			this.animPool[_bp.bpgpuiModelId].state = ((uint)previewColor.r << 24) + ((uint)previewColor.g << 16) + ((uint)previewColor.b << 8) + (uint)previewColor.a;
			this.planet.factoryModel.bpgpuiManager.AlterBuildPreviewModel(_bp.desc.modelIndex, _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, 0U, false);
			return;
		}
		this.animPool[_bp.bpgpuiModelId].state = ((uint)previewColor.r << 24) + ((uint)previewColor.g << 16) + ((uint)previewColor.b << 8) + (uint)previewColor.a;
		this.planet.factoryModel.bpgpuiManager.AlterBuildPreviewModel(_bp.desc.modelIndex, _bp.bpgpuiModelInstIndex, _bp.bpgpuiModelId, _bp.lpos, _bp.lrot, false);
	}

	/// <summary>
	/// Stage 0 shows the hover colour for Ok and short-of-items and the error colour otherwise.
	/// Stage 1 shows the confirm colour for Ok and short-of-items and a separate colour for
	/// NeedConn. Overlap copies and pole points with area space errors are transparent.
	/// </summary>
	private Color32 GetPreviewColor(BuildPreview _bp)
	{
		Color32 result = Color.clear;
		if (this.controller.cmd.stage == 0)
		{
			if ((_bp.condition == EBuildCondition.BlueprintAreaNotEnoughSpace && BlueprintUtils.IsPolePoint(_bp.lpos, 5E-07f)) || _bp.condition == EBuildCondition.BlueprintBPOverlap)
			{
				result = Color.clear;
			}
			else if (_bp.condition == EBuildCondition.NotEnoughItem)
			{
				result = Configs.builtin.pastePrestageOkColor;
			}
			else if (_bp.condition != EBuildCondition.Ok)
			{
				result = Configs.builtin.pasteErrorColor;
			}
			else if (!this.bMeetTech)
			{
				result = Configs.builtin.pasteErrorColor;
			}
			else
			{
				result = Configs.builtin.pastePrestageOkColor;
			}
		}
		else if (this.controller.cmd.stage == 1)
		{
			if (_bp.condition == EBuildCondition.BlueprintBPOverlap)
			{
				result = Color.clear;
			}
			else if (_bp.condition == EBuildCondition.Ok)
			{
				result = Configs.builtin.pasteConfirmOkColor;
			}
			else if (_bp.condition == EBuildCondition.NotEnoughItem)
			{
				result = Configs.builtin.pasteConfirmOkColor;
			}
			else if (_bp.condition == EBuildCondition.NeedConn)
			{
				result = Configs.builtin.pasteConfirmNeedConnColor;
			}
			else if (!this.bMeetTech)
			{
				result = Configs.builtin.pasteErrorColor;
			}
			else
			{
				result = Configs.builtin.pasteErrorColor;
			}
		}
		return result;
	}

	/// <summary>
	/// Frees preview contents but keeps the pool array and GPU buffers for reuse, and uploads
	/// zeroed anim and sign data so nothing stale is drawn.
	/// </summary>
	public void ResetBuildPreviews()
	{
		if (this.planet != null && this.planet.factoryLoaded && this.planet.factoryModel.bpgpuiManager != null)
		{
			this.planet.factoryModel.bpgpuiManager.Reset();
		}
		if (this.bpPool != null)
		{
			for (int i = 0; i < this.bpPool.Length; i++)
			{
				if (this.bpPool[i] != null)
				{
					this.bpPool[i].Free();
				}
			}
		}
		this.bpCursor = 0;
		if (this.animPool != null)
		{
			Array.Clear(this.animPool, 0, this.animPool.Length);
			this.animBuffer.SetData(this.animPool);
		}
		if (this.signPool != null)
		{
			Array.Clear(this.signPool, 0, this.signPool.Length);
			this.bpSignBuffer.SetData(this.signPool);
		}
	}

	/// <summary>
	/// Full teardown: frees and nulls every preview, and releases both compute buffers and the sign
	/// material so no GPU resources outlive the tool.
	/// </summary>
	public void FreeBuildPreviews()
	{
		if (this.planet != null && this.planet.factoryLoaded && this.planet.factoryModel.bpgpuiManager != null)
		{
			this.planet.factoryModel.bpgpuiManager.Reset();
		}
		if (this.bpPool != null)
		{
			for (int i = 0; i < this.bpPool.Length; i++)
			{
				if (this.bpPool[i] != null)
				{
					this.bpPool[i].Free();
					this.bpPool[i] = null;
				}
			}
			this.bpPool = null;
		}
		this.bpCursor = 0;
		if (this.animPool != null)
		{
			Array.Clear(this.animPool, 0, this.animPool.Length);
			this.animPool = null;
		}
		if (this.animBuffer != null)
		{
			this.animBuffer.Release();
			this.animBuffer = null;
		}
		if (this.signPool != null)
		{
			Array.Clear(this.signPool, 0, this.signPool.Length);
			this.signPool = null;
		}
		if (this.bpSignBuffer != null)
		{
			this.bpSignBuffer.Release();
			this.bpSignBuffer = null;
		}
		if (this.bpSignMat != null)
		{
			UnityEngine.Object.Destroy(this.bpSignMat);
			this.bpSignMat = null;
		}
	}

	public bool cannotBuild
	{
		get
		{
			// True when any error was recorded this frame.
			return this._tmp_error_types != null && this._tmp_error_types.Count > 0;
		}
	}

	/// <summary>
	/// Ok, NotEnoughItem and BlueprintBPOverlap never count as errors. After BlueprintNeedTech
	/// nothing more is added, duplicates are dropped, and the list stops at maxErrorMessageCnt.
	/// </summary>
	public void AddErrorMessage(EBuildCondition _bdCondition)
	{
		switch (_bdCondition)
		{
		case EBuildCondition.Ok:
		case EBuildCondition.NotEnoughItem:
		case EBuildCondition.BlueprintBPOverlap:
			return;
		}
		if (this._tmp_error_types == null)
		{
			this._tmp_error_types = new List<EBuildCondition>();
		}
		if (this._tmp_error_types.Contains(_bdCondition) || this._tmp_error_types.Contains(EBuildCondition.BlueprintNeedTech))
		{
			return;
		}
		if (this._tmp_error_types.Count >= this.maxErrorMessageCnt)
		{
			return;
		}
		this._tmp_error_types.Add(_bdCondition);
	}

	/// <summary>
	/// Builds one line per recorded error. It stops right after the tech message; otherwise it
	/// appends the force-build hint, plus "..." when the list hit its cap.
	/// </summary>
	public void TranslateErrorType()
	{
		if (this._tmp_error_types == null)
		{
			this._tmp_error_types = new List<EBuildCondition>();
		}
		this.stageErrorMessage = "";
		for (int i = 0; i < this._tmp_error_types.Count; i++)
		{
			EBuildCondition bdCondition = this._tmp_error_types[i];
			this.stageErrorMessage = this.stageErrorMessage + BuildPreview.GetConditionText(bdCondition) + "\r\n";
			if (bdCondition == EBuildCondition.BlueprintNeedTech)
			{
				return;
			}
		}
		if (this._tmp_error_types.Count > 0)
		{
			this.stageErrorMessage = this.stageErrorMessage + Localization.Translate("蓝图强制建造提示") + "\r\n";
		}
		if (this._tmp_error_types.Count >= this.maxErrorMessageCnt)
		{
			this.stageErrorMessage += "...";
		}
	}

	/// <summary>
	/// Appends the anchor hint when there are no errors and no drag; otherwise it appends the error
	/// text.
	/// </summary>
	public void ShowCursorText()
	{
		this.TranslateErrorType();
		this.actionBuild.model.cursorState = ((this._tmp_error_types.Count > 0) ? -1 : 0);
		BuildModel model = this.actionBuild.model;
		model.cursorText += ((this._tmp_error_types.Count == 0 && !this.isDragging) ? Localization.Translate("蓝图建造锚点提示") : this.stageErrorMessage);
	}

	/// <summary>
	/// Errors are cleared only in stage 0, so the full check's messages stay on screen during
	/// confirmation.
	/// </summary>
	public void ClearErrorMessage()
	{
		if (this.controller.cmd.stage == 0)
		{
			if (this._tmp_error_types != null)
			{
				this._tmp_error_types.Clear();
			}
			this.stageErrorMessage = "";
			if (this.actionBuild != null && this.actionBuild.model != null)
			{
				this.actionBuild.model.cursorState = 0;
			}
		}
	}

	/// <summary>
	/// Draws preview signs after the camera renders, but only on the loaded local planet with
	/// entity signs enabled. It uses 8 vertices per entry, as quads, for bpCursor + 1 entries.
	/// </summary>
	private void OnCameraPostRender(Camera cam)
	{
		if (GameMain.isPaused)
		{
			return;
		}
		if (GameMain.inOtherScene)
		{
			return;
		}
		if (this.planet != null && this.planet.factoryLoaded && this.bpCursor > 0 && this.planet == GameMain.localPlanet && !this.actionBuild.model.factoryModel.disableEntitySigns && EntitySignRenderer.entitySignOn)
		{
			if (this.bpSignMat == null)
			{
				this.bpSignMat = UnityEngine.Object.Instantiate<Material>(Configs.builtin.entitySignMat);
			}
			Shader.SetGlobalFloat("_Global_ShowEntitySign", (EntitySignRenderer.showSign && EntitySignRenderer.entitySignOn) ? 1f : 0f);
			Shader.SetGlobalFloat("_Global_ShowEntityIcon", (EntitySignRenderer.showIcon && EntitySignRenderer.entitySignOn) ? 1f : 0f);
			this.bpSignMat.SetBuffer("_SignBuffer", this.bpSignBuffer);
			this.bpSignMat.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Quads, 8 * (this.bpCursor + 1), 1);
		}
	}

	public string blueprintPath = "";

	public Vector3 castGroundPos = Vector3.zero;

	public Vector3 castGroundPosSnapped = Vector3.zero;

	public Vector3 startGroundPosSnapped = Vector3.zero;

	public Vector3 lastGroundPosSnapped = Vector3.zero;

	public BPGratBox dragArcBox = BPGratBox.zero;

	/// <summary>
	/// Drag box size in grid cells, set from the blueprint by ResetDragboxSize and changed by the
	/// size keys during a drag.
	/// </summary>
	private IntVector2 drag_box_size = IntVector2.one;

	/// <summary>
	/// Four orientations 90° apart at a belt's centre, which MatchInserter tries when attaching an
	/// inserter end to a belt.
	/// </summary>
	private Pose[] belt_slots = new Pose[]
	{
		new Pose(new Vector3(0f, 0f, 0f), Quaternion.identity),
		new Pose(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f)),
		new Pose(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f)),
		new Pose(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, -90f, 0f))
	};

	/// <summary>
	/// Position in the style-key size cycle. Starting at 2 makes the first press give offset 0, the
	/// blueprint's own size.
	/// </summary>
	private int grag_box_tab = 2;

	private string stageErrorMessage = "";

	/// <summary>
	/// Upper limit on distinct error messages recorded per frame.
	/// </summary>
	private int maxErrorMessageCnt = 8;
}
