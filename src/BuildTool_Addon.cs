/*
 * Places add-on buildings each tick, such as belt-mounted monitors, spraycoasters and turrets, or
 * pieces stacked onto storage. It reads the item in hand, raycasts the cursor, builds one preview
 * or a dragged row of up to 15, snaps them onto nearby belts, checks every build condition, and
 * turns the previews into prebuilds when the confirm button is released. _OnTick fixes that order,
 * and each stage reads fields written by the stage before it. Per-preview state sits in jagged
 * arrays indexed by preview position, which is why the row is capped at 15. Belt candidates are
 * packed ints that carry a signed object id and an add-on area index in the low four bits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildTool_Addon : BuildTool
{
	/// <summary>
	/// Allocates the per-preview buffers. Each params row holds 128 entries, matching
	/// SetParameters(128, ...). Each area row holds 16 slots, because an area index must fit in
	/// four bits. Each candidate row starts at 256 entries and is grown by doubling later.
	/// potentialBeltCursorArray comes from its field initializer, not from here.
	/// </summary>
	protected override void _OnInit()
	{
		for (int i = 0; i < 15; i++)
		{
			this.handBpParams[i] = new int[128];
		}
		for (int j = 0; j < 15; j++)
		{
			this.addonAreaBeltObjIdArray[j] = new int[16];
		}
		for (int k = 0; k < 15; k++)
		{
			this.potentialBeltObjIdArray[k] = new int[256];
		}
		this.dotsSnapped = new Vector3[15];
		this.dotCount = 0;
	}

	/// <summary>
	/// Drops every per-preview buffer, so _OnInit must run again before another tick touches them.
	/// </summary>
	protected override void _OnFree()
	{
		this.handBpParams = null;
		this.addonAreaBeltObjIdArray = null;
		this.potentialBeltObjIdArray = null;
		this.potentialBeltCursorArray = null;
		this.dotsSnapped = null;
		this.dotCount = 0;
	}

	protected override void _OnOpen()
	{
		// Truncates the template yaw to a multiple of 90 toward zero: 135 gives 1.5, then 1, then
		// 90, and -135 gives -90.
		this.yaw = (float)((int)((float)BuildingParameters.template.yaw / 90f) * 90);
	}

	/// <summary>
	/// Clears drag and spacing state so the next open starts from a single preview. yaw is replaced
	/// again by _OnOpen anyway.
	/// </summary>
	protected override void _OnClose()
	{
		this.isDragging = false;
		this.yaw = 0f;
		this.gap = 0f;
		this.tabgapDir = false;
		this.dotCount = 0;
	}

	/// <summary>
	/// Later stages consume what earlier ones write. Previews must exist before the belt passes,
	/// and the belt passes must adjust poses before the models, conditions and prebuilds use them.
	/// </summary>
	protected override void _OnTick(long time)
	{
		// A hand item that cannot be built as an object ends the tool for this tick, before any
		// raycast.
		if (!this.UpdateHandItem())
		{
			this._Close();
			return;
		}
		this.UpdateRaycast();
		this.DeterminePreviews();
		this.ActiveColliders();
		// Only belt add-ons search for belts. The cursor array is zeroed first because both passes
		// append at the current cursor.
		if (this.handPrefabDesc.addonType == EAddonType.Belt)
		{
			Array.Clear(this.potentialBeltCursorArray, 0, this.potentialBeltCursorArray.Length);
			for (int i = 0; i < this.buildPreviews.Count; i++)
			{
				this.FindPotentialBelt(i);
				this.SnapToBelt(i);
				this.SnapToBeltAutoAdjust(i);
			}
			// Discards the loose candidate list. The strict pass then rebuilds it from the final
			// snapped poses, and CheckBuildConditions, IsPotentialBeltObj and IsPotentialBeltConn
			// read only that strict list.
			Array.Clear(this.potentialBeltCursorArray, 0, this.potentialBeltCursorArray.Length);
			for (int j = 0; j < this.buildPreviews.Count; j++)
			{
				this.FindPotentialBeltStrict(j);
			}
		}
		this.UpdatePreviewModels(this.actionBuild.model);
		bool flag = this.CheckBuildConditions();
		this.UpdatePreviewModelConditions(this.actionBuild.model);
		this.UpdateGizmos(this.actionBuild.model);
		// Prebuilds are created only on the tick the confirm button is released while the
		// conditions pass.
		if (this.ConfirmOperation(flag))
		{
			this.CreatePrebuilds();
		}
	}

	/// <summary>
	/// Prefers the prefab of the item's model entry and falls back to the item's own prefab. It
	/// returns false when there is no item, the item is not an entity, the item cannot be built, or
	/// the chosen prefab has no object.
	/// </summary>
	public bool UpdateHandItem()
	{
		this.handItem = LDB.items.Select(base.controller.cmd.refId);
		if (this.handItem != null && this.handItem.IsEntity && this.handItem.CanBuild)
		{
			ModelProto modelProto = LDB.models.Select(this.handItem.ModelIndex);
			this.handPrefabDesc = ((modelProto != null) ? modelProto.prefabDesc : this.handItem.prefabDesc);
			if (!this.handPrefabDesc.hasObject)
			{
				this.handPrefabDesc = null;
			}
		}
		else
		{
			this.handPrefabDesc = null;
		}
		return this.handPrefabDesc != null;
	}

	public void UpdateRaycast()
	{
		// Every cast result is reset first, so a tick with the cursor over GUI or off screen ends
		// with cursorValid false and command state 0.
		this.castTerrain = false;
		this.castPlatform = false;
		this.castGround = false;
		this.castGroundPos = Vector3.zero;
		this.castGroundPosSnapped = Vector3.zero;
		this.castObjectId = 0;
		this.castObjectPos = Vector3.zero;
		this.cursorValid = false;
		this.cursorTarget = Vector3.zero;
		this.multiLevelCovering = false;
		if (!VFInput.onGUI && VFInput.inScreen)
		{
			RaycastHit raycastHit;
			// Raycasts the mouse ray up to 800 units against layer mask 8720, with triggers
			// included.
			this.castGround = Physics.Raycast(base.mouseRay, out raycastHit, 800f, 8720, QueryTriggerInteraction.Collide);
			if (this.castGround)
			{
				Layer layer = (Layer)raycastHit.collider.gameObject.layer;
				this.castTerrain = (layer == Layer.Terrain || layer == Layer.Water);
				this.castPlatform = (layer == Layer.Platform);
				PlayerController controller = base.controller;
				Vector3 target;
				this.castGroundPos = (target = raycastHit.point);
				controller.cmd.test = (controller.cmd.target = target);
				// The grid-snapped point is pushed out to realRadius + 0.2 along its direction, so
				// all snapped positions share one shell above the surface.
				this.castGroundPosSnapped = this.actionBuild.planetAux.Snap(this.castGroundPos, this.castTerrain);
				this.castGroundPosSnapped = this.castGroundPosSnapped.normalized * (base.planet.realRadius + 0.2f);
				// While the confirm button is held, the radius stays equal to the drag start's, so
				// the whole row keeps one height.
				if (base.controller.cmd.stage == 1)
				{
					this.castGroundPosSnapped = this.castGroundPosSnapped.normalized * this.startGroundPosSnapped.magnitude;
				}
				base.controller.cmd.test = ((this.handPrefabDesc.addonType == EAddonType.Belt) ? this.castGroundPosSnapped : this.castGroundPos);
				Vector3 normalized = this.castGroundPosSnapped.normalized;
				// A short downward ray, starting 10 units above the snapped point and reaching 20,
				// moves the test point onto whatever surface lies under the snapped position.
				if (Physics.Raycast(new Ray(this.castGroundPosSnapped + normalized * 10f, -normalized), out raycastHit, 20f, 8720, QueryTriggerInteraction.Collide))
				{
					base.controller.cmd.test = raycastHit.point;
				}
				this.cursorTarget = ((this.handPrefabDesc.addonType == EAddonType.Belt) ? this.castGroundPosSnapped : this.castGroundPos);
				this.cursorValid = true;
			}
			int castAllCount = base.controller.cmd.raycast.castAllCount;
			RaycastData[] castAll = base.controller.cmd.raycast.castAll;
			int prebuildId = 0;
			// Takes the first entity, or the first prebuild that is not destroyed, from the
			// controller's cast list. Entities give positive ids, prebuilds give negated ids, and
			// 0 means no object; the rest of the code follows this sign convention.
			for (int i = 0; i < castAllCount; i++)
			{
				if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
				{
					if (castAll[i].objType == EObjectType.Prebuild)
					{
						int objId = castAll[i].objId;
						PrebuildData prebuildData = this.factory.prebuildPool[objId];
						if (prebuildData.id > 0 && prebuildData.isDestroyed)
						{
							continue;
						}
					}
					prebuildId = ((castAll[i].objType == EObjectType.Entity) ? castAll[i].objId : (-castAll[i].objId));
					break;
				}
			}
			PrefabDesc prefabDesc = this.GetPrefabDesc(prebuildId);
			if (prebuildId != 0 && prefabDesc != null)
			{
				if (this.handPrefabDesc.addonType == EAddonType.Belt)
				{
					// Belt add-ons lock onto a belt, or onto an object of the same multi-level
					// prefab as the hand, which marks the placement as stacking.
					if (prefabDesc.isBelt || (prefabDesc == this.handPrefabDesc && prefabDesc.multiLevel))
					{
						this.castObjectId = prebuildId;
						this.castObjectPos = this.GetObjectPose(prebuildId).position;
						this.cursorTarget = this.castObjectPos;
						base.controller.cmd.test = this.castObjectPos;
						if (prefabDesc.multiLevel)
						{
							this.multiLevelCovering = true;
						}
					}
				}
				else if (this.handPrefabDesc.addonType == EAddonType.Storage)
				{
					// Any hit object with a prefab makes the cursor valid for storage add-ons,
					// even if the ground ray missed.
					this.cursorValid = true;
					if (prefabDesc.isStorage && !prefabDesc.isBattleBase)
					{
						this.castObjectId = prebuildId;
						bool flag;
						int num;
						int num2;
						// Follows the slot-15 connection chain until a read returns 0. The add-on
						// then targets the last object in that chain.
						this.factory.ReadObjectConn(prebuildId, 15, out flag, out num, out num2);
						while (num != 0)
						{
							this.castObjectId = num;
							this.factory.ReadObjectConn(num, 15, out flag, out num, out num2);
						}
						this.castObjectPos = this.GetObjectPose(this.castObjectId).position;
						this.cursorTarget = this.castObjectPos;
						base.controller.cmd.test = this.castObjectPos;
						this.multiLevelCovering = true;
					}
				}
			}
		}
		// The command gets state 1 and the cursor target only when some target was found;
		// otherwise it gets 0 and the zero vector.
		int controlState = this.cursorValid ? 1 : 0;
		base.controller.cmd.state = controlState;
		PlayerController controller2 = base.controller;
		Vector3 cursorPos = this.cursorValid ? this.cursorTarget : Vector3.zero;
		controller2.cmd.target = cursorPos;
	}

	public void DeterminePreviews()
	{
		this.waitForConfirm = false;
		if (this.cursorValid)
		{
			// While dragging, the model-style key walks gap along 0, 1/3, 1/2, 1, 2, 3, 4, then
			// back down. At either end one press only flips tabgapDir. For example, at 4 going up
			// a press sets the direction down and leaves 4, and the next press gives 3. After
			// _OnClose sets tabgapDir false, the first press at gap 0 only flips it to true.
			if (VFInput._switchModelStyle.onDown && this.isDragging)
			{
				if (this.tabgapDir)
				{
					if (this.gap < 0.3f)
					{
						this.gap = 0.33333334f;
					}
					else if (this.gap < 0.4f)
					{
						this.gap = 0.5f;
					}
					else if (this.gap < 0.6f)
					{
						this.gap = 1f;
					}
					else if (this.gap < 3.5f)
					{
						this.gap += 1f;
					}
					else
					{
						this.tabgapDir = false;
					}
				}
				else if (this.gap > 1.5f)
				{
					this.gap -= 1f;
				}
				else if (this.gap > 0.6f)
				{
					this.gap = 0.5f;
				}
				else if (this.gap > 0.4f)
				{
					this.gap = 0.33333334f;
				}
				else if (this.gap > 0.3f)
				{
					this.gap = 0f;
				}
				else
				{
					this.tabgapDir = true;
				}
			}
			// Stacking onto a multi-level object always places a single piece, even for prefabs
			// that allow dragging.
			bool dragBuild = !this.multiLevelCovering && this.handPrefabDesc.dragBuild;
			// Pressing confirm enters stage 1 and pins the drag anchor at the current snapped
			// point.
			if (VFInput._buildConfirm.onDown && base.controller.cmd.stage != 1)
			{
				base.controller.cmd.stage = 1;
				this.startGroundPosSnapped = this.castGroundPosSnapped;
				if (dragBuild)
				{
					this.isDragging = true;
				}
			}
			// While idle, the anchor follows the cursor, so a later press starts the row where the
			// cursor is.
			if (base.controller.cmd.stage == 0)
			{
				this.startGroundPosSnapped = this.castGroundPosSnapped;
				this.isDragging = false;
			}
			this.waitForConfirm = (base.controller.cmd.stage == 1);
			if (this.isDragging)
			{
				// The plus and minus keys use the same ladder as the style key, but they stop at 4
				// and 0 instead of reversing.
				if (VFInput._cursorPlusKey.onDown)
				{
					if (this.gap < 0.3f)
					{
						this.gap = 0.33333334f;
					}
					else if (this.gap < 0.4f)
					{
						this.gap = 0.5f;
					}
					else if (this.gap < 0.6f)
					{
						this.gap = 1f;
					}
					else if (this.gap < 3.5f)
					{
						this.gap += 1f;
					}
				}
				if (VFInput._cursorMinusKey.onDown)
				{
					if (this.gap > 1.5f)
					{
						this.gap -= 1f;
					}
					else if (this.gap > 0.6f)
					{
						this.gap = 0.5f;
					}
					else if (this.gap > 0.4f)
					{
						this.gap = 0.33333334f;
					}
					else if (this.gap > 0.3f)
					{
						this.gap = 0f;
					}
				}
			}
			if (VFInput._rotate.onDown)
			{
				// Steps yaw by 90 and wraps, so 270 becomes 0.
				this.yaw += 90f;
				this.yaw %= 360f;
			}
			Array.Clear(this.dotsSnapped, 0, this.dotsSnapped.Length);
			int num = 1;
			if (this.isDragging)
			{
				// While dragging, the planet aux fills dotsSnapped with positions from the anchor
				// to the cursor and returns how many it wrote. Otherwise the single dot is the
				// cursor target.
				num = base.planet.aux.SnapDotsNonAlloc(this.startGroundPosSnapped, this.castGroundPosSnapped, this.handPrefabDesc.dragBuildDist, this.yaw, this.gap, this.dotsSnapped);
			}
			else
			{
				this.dotsSnapped[0] = this.cursorTarget;
			}
			this.dotCount = num;
			// Grows or trims the preview list to the dot count, reusing existing preview objects.
			while (this.buildPreviews.Count < num)
			{
				this.buildPreviews.Add(new BuildPreview());
			}
			while (this.buildPreviews.Count > num)
			{
				this.buildPreviews.RemoveAt(this.buildPreviews.Count - 1);
			}
			for (int i = 0; i < num; i++)
			{
				BuildPreview buildPreview = this.buildPreviews[i];
				List<BuildPreview> templatePreviews = this.actionBuild.templatePreviews;
				// The first template preview is reused only when its desc is a monitor, dispenser
				// or turret; any other non-null desc discards it.
				BuildPreview buildPreview2 = (templatePreviews.Count > 0) ? templatePreviews[0] : null;
				if (buildPreview2 != null && buildPreview2.desc != null && !buildPreview2.desc.isMonitor && !buildPreview2.desc.isDispenser && !buildPreview2.desc.isTurret)
				{
					buildPreview2 = null;
				}
				if (buildPreview2 != null)
				{
					buildPreview.Clone(buildPreview2);
					// Copies the template parameters into this preview's buffer. SetParameters at
					// the end of the loop writes them back, together with any belt ids added by
					// later passes.
					for (int j = 0; j < buildPreview.paramCount; j++)
					{
						this.handBpParams[i][j] = buildPreview.parameters[j];
					}
					buildPreview.condition = EBuildCondition.Ok;
				}
				else
				{
					// Without a template, the preview is rebuilt from the hand item.
					// SetDefaultParams writes only type-specific entries, so other buffer entries
					// keep earlier values.
					buildPreview.ResetAll();
					buildPreview.item = this.handItem;
					buildPreview.desc = this.handPrefabDesc;
					buildPreview.isConnNode = false;
					buildPreview.needModel = true;
					buildPreview.condition = EBuildCondition.Ok;
					this.SetDefaultParams(i);
				}
				Vector3 vector = this.dotsSnapped[i];
				Quaternion rhs = Maths.SphericalRotation(vector, this.yaw);
				// When the cursor locked onto an object, that object's pose replaces the dot
				// position. A spraycoaster target places the piece 2.666667 further out along its
				// radius and records slots 14 and 15. A storage target places it on top of
				// collider 0: with pos.y 1 and ext.y 1, that is 2 beyond the storage's radius,
				// linked from slot 13 to slot 0.
				if (this.castObjectId != 0)
				{
					PrefabDesc prefabDesc = this.GetPrefabDesc(this.castObjectId);
					Pose objectPose = this.GetObjectPose(this.castObjectId);
					if (prefabDesc.isSpraycoster)
					{
						float offset = 0f;
						offset = 2.666667f;
						buildPreview.inputObjId = this.castObjectId;
						buildPreview.inputToSlot = 14;
						buildPreview.outputToSlot = 14;
						buildPreview.outputFromSlot = 15;
						buildPreview.inputFromSlot = 15;
						vector = (objectPose.position.magnitude + offset) * objectPose.position.normalized;
						rhs = objectPose.rotation;
					}
					if (prefabDesc.isStorage)
					{
						float y = prefabDesc.colliders[0].pos.y + prefabDesc.colliders[0].ext.y;
						vector = (objectPose.position.magnitude + y) * objectPose.position.normalized;
						rhs = objectPose.rotation;
						buildPreview.inputObjId = this.castObjectId;
						buildPreview.inputFromSlot = 13;
						buildPreview.inputToSlot = 0;
					}
				}
				buildPreview.lpos = vector;
				buildPreview.lpos2 = vector;
				buildPreview.lrot = rhs;
				buildPreview.lrot2 = rhs;
				// Hands the preview its 128-entry parameter row for this index.
				buildPreview.SetParameters(128, this.handBpParams[i]);
			}
			// A drag that yields zero dots leaves no previews, so CheckBuildConditions returns
			// false this tick.
			if (num == 0)
			{
				this.buildPreviews.Clear();
				return;
			}
		}
		else
		{
			this.buildPreviews.Clear();
		}
	}

	public void ActiveColliders()
	{
		// Enables cursor colliders and entity build colliders within 5 units of each preview, so
		// the overlap queries later in the tick can hit them.
		this.UpdateCollidersForCursor();
		for (int i = 0; i < this.buildPreviews.Count; i++)
		{
			if (this.buildPreviews[i] != null)
			{
				base.planet.physics.nearColliderLogic.ActiveEntityBuildCollidersInArea(this.buildPreviews[i].lpos, 5f);
			}
		}
	}

	/// <summary>
	/// For each add-on area, it runs a box overlap with the area's size doubled and appends every
	/// belt it hits to this preview's candidate list. It also records, per area, the belt nearest
	/// the area anchor within 2 units, or 0 when none is that close. SnapToBelt reads that per-area
	/// array.
	/// </summary>
	public void FindPotentialBelt(int bpIndex)
	{
		BuildPreview buildPreview = this.buildPreviews[bpIndex];
		if (buildPreview == null)
		{
			return;
		}
		Array.Clear(this.potentialBeltObjIdArray[bpIndex], 0, this.potentialBeltObjIdArray[bpIndex].Length);
		Array.Clear(this.addonAreaBeltObjIdArray[bpIndex], 0, this.addonAreaBeltObjIdArray[bpIndex].Length);
		Vector3 vector2;
		Quaternion quaternion2;
		Vector3 vector3;
		Pose[] addonAreaPoses = buildPreview.desc.addonAreaPoses;
		Pose[] addonAreaColPoses = buildPreview.desc.addonAreaColPoses;
		Vector3[] addonAreaSize = buildPreview.desc.addonAreaSize;
		for (int i = 0; i < addonAreaColPoses.Length; i++)
		{
			// Starts at float.MaxValue, so the first belt under 2 units always becomes the
			// nearest.
			float num = 3.4028235E+38f;
			int num2 = 0;
			Vector3 vector = buildPreview.lpos + buildPreview.lrot * addonAreaPoses[i].position;
			vector2 = buildPreview.lpos + buildPreview.lrot * addonAreaColPoses[i].position;
			quaternion2 = buildPreview.lrot * addonAreaColPoses[i].rotation;
			vector3 = addonAreaSize[i] * 2f;
			int layerMask = 395264;
			// The shared collider buffer is cleared before each query, because the overlap writes
			// only the first num3 slots.
			Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
			int num3 = Physics.OverlapBoxNonAlloc(vector2, vector3, BuildTool._tmp_cols, quaternion2, layerMask, QueryTriggerInteraction.Collide);
			if (num3 > 0)
			{
				PlanetPhysics physics = this.player.planetData.physics;
				for (int j = 0; j < num3; j++)
				{
					ColliderData colliderData;
					bool colliderData2 = physics.GetColliderData(BuildTool._tmp_cols[j], out colliderData);
					int num4 = 0;
					if (colliderData2 && colliderData.isForBuild)
					{
						if (colliderData.objType == EObjectType.Entity)
						{
							num4 = colliderData.objId;
						}
						else if (colliderData.objType == EObjectType.Prebuild)
						{
							num4 = -colliderData.objId;
						}
					}
					PrefabDesc prefabDesc = this.GetPrefabDesc(num4);
					if (prefabDesc != null && prefabDesc.isBelt)
					{
						// When the row is full, its capacity doubles, for example from 256 to 512,
						// and the used prefix is copied over.
						if (this.potentialBeltCursorArray[bpIndex] >= this.potentialBeltObjIdArray[bpIndex].Length)
						{
							int[] array = this.potentialBeltObjIdArray[bpIndex];
							this.potentialBeltObjIdArray[bpIndex] = new int[this.potentialBeltCursorArray[bpIndex] * 2];
							if (array != null)
							{
								Array.Copy(array, this.potentialBeltObjIdArray[bpIndex], this.potentialBeltCursorArray[bpIndex]);
							}
						}
						// Packs the id and area index. A prebuild with id 7 (num4 = -7) in area 2
						// becomes (7 << 4) + 2 = 114, then -114. Decoding takes sign × (|v| >> 4)
						// = -7 for the id and |v| & 15 = 2 for the area.
						this.potentialBeltObjIdArray[bpIndex][this.potentialBeltCursorArray[bpIndex]] = (Mathf.Abs(num4) << 4) + i;
						this.potentialBeltObjIdArray[bpIndex][this.potentialBeltCursorArray[bpIndex]] *= (int)Mathf.Sign((float)num4);
						this.potentialBeltCursorArray[bpIndex]++;
						// Distance is measured from the area anchor pose, not from the collider
						// box centre used for the query.
						float num5 = (this.GetObjectPose(num4).position - vector).magnitude;
						if (num5 < num && num5 < 2f)
						{
							num = num5;
							num2 = num4;
						}
					}
				}
			}
			this.addonAreaBeltObjIdArray[bpIndex][i] = num2;
		}
	}

	/// <summary>
	/// Among the areas whose nearest belt has nothing on slot 13, it picks the closest one this
	/// hand type accepts. Monitors and turrets accept any such belt; spraycoasters accept a belt
	/// only when its radius is within 0.1 of the anchor's. It then resets the rotation from yaw
	/// and, if an area was picked, moves and turns the preview so that area's anchor sits on the
	/// belt.
	/// </summary>
	public void SnapToBelt(int bpIndex)
	{
		BuildPreview buildPreview = this.buildPreviews[bpIndex];
		if (buildPreview == null)
		{
			return;
		}
		// A single placement stacked on a multi-level object keeps the pose from
		// DeterminePreviews.
		if (!this.isDragging)
		{
			PrefabDesc prefabDesc = this.GetPrefabDesc(this.castObjectId);
			if (prefabDesc != null && prefabDesc.multiLevel)
			{
				return;
			}
		}
		bool flag = false;
		int num = 0;
		float num2 = 3.4028235E+38f;
		for (int i = 0; i < buildPreview.desc.addonAreaColPoses.Length; i++)
		{
			if (this.addonAreaBeltObjIdArray[bpIndex][i] != 0 && !this.HasAddonConn(this.addonAreaBeltObjIdArray[bpIndex][i]))
			{
				Vector3 vector = buildPreview.lpos + buildPreview.lrot * buildPreview.desc.addonAreaPoses[i].position;
				float magnitude = (this.GetObjectPose(this.addonAreaBeltObjIdArray[bpIndex][i]).position - vector).magnitude;
				bool flag2 = false;
				// Only a belt closer than the best so far can qualify, so the nearest accepted
				// belt wins.
				if (magnitude < num2)
				{
					if (this.handPrefabDesc.isMonitor || this.handPrefabDesc.isTurret)
					{
						flag2 = true;
					}
					else if (this.handPrefabDesc.isSpraycoster)
					{
						Pose objectPose = this.GetObjectPose(this.addonAreaBeltObjIdArray[bpIndex][i]);
						if (Mathf.Abs(objectPose.position.magnitude - vector.magnitude) < 0.1f)
						{
							flag2 = true;
						}
					}
				}
				if (flag2)
				{
					flag = true;
					num = i;
					num2 = magnitude;
				}
			}
		}
		// DeterminePreviews already added 90 on this key press. When a belt is found and no drag
		// is active, one press therefore moves yaw by 180 in that tick, for example from 0 to 180.
		if (VFInput._rotate.onDown && !this.isDragging && flag)
		{
			this.yaw += 90f;
			this.yaw %= 360f;
		}
		// Rotation is rebuilt from yaw at the current position, replacing any object-derived
		// rotation set earlier.
		Quaternion quaternion = Maths.SphericalRotation(buildPreview.lpos.normalized, this.yaw);
		buildPreview.lrot = quaternion;
		buildPreview.lrot2 = quaternion;
		if (!flag)
		{
			return;
		}
		int num3 = this.addonAreaBeltObjIdArray[bpIndex][num];
		int num4 = 0;
		Vector3 b = Vector3.zero;
		Quaternion quaternion2 = Quaternion.identity;
		bool flag3 = false;
		// A positive id is a built belt. If the belt has any connection, the target comes from its
		// cargo path point at segIndex + segPivotOffset, lowered 0.15 along the radius.
		if (num3 > 0)
		{
			EntityData[] entityPool = this.factory.entityPool;
			num4 = entityPool[num3].beltId;
			BeltComponent beltComponent = this.factory.cargoTraffic.beltPool[num4];
			if (beltComponent.outputId != 0 || beltComponent.backInputId != 0 || beltComponent.leftInputId != 0 || beltComponent.rightInputId != 0)
			{
				int segPathId = beltComponent.segPathId;
				CargoPath cargoPath = this.factory.cargoTraffic.GetCargoPath(segPathId);
				int num5 = beltComponent.segIndex + (int)beltComponent.segPivotOffset;
				b = cargoPath.pointPos[num5].normalized * (cargoPath.pointPos[num5].magnitude - 0.15f);
				// Yaw picks one of two facings along the path: RoundToInt(90) / 180 = 0 gives 0,
				// and RoundToInt(270) / 180 = 1 gives 180.
				float num6 = (float)(Mathf.RoundToInt(this.yaw) / 180) * 180f;
				quaternion2 = cargoPath.pointRot[num5] * Quaternion.Euler(0f, num6, 0f);
			}
			else
			{
				// A built belt with no connections leaves the pose unsnapped, and a spraycoaster
				// on it is marked NeedConn.
				flag3 = true;
				if (this.handPrefabDesc.isSpraycoster)
				{
					buildPreview.condition = EBuildCondition.NeedConn;
				}
			}
		}
		else
		{
			// Prebuild belts have no cargo path, so direction comes from the first non-empty slot
			// among 0 to 3. Slot 0 is taken as pointing from this belt to the neighbour; other
			// slots point from the neighbour to this belt.
			bool flag4 = false;
			for (int j = 0; j < 4; j++)
			{
				bool flag5;
				int otherObjId;
				int num7;
				this.factory.ReadObjectConn(num3, j, out flag5, out otherObjId, out num7);
				flag4 |= (otherObjId != 0);
				if (flag4)
				{
					Vector3 fromDir = (j == 0) ? (this.GetObjectPose(otherObjId).position - this.GetObjectPose(num3).position).normalized : (this.GetObjectPose(num3).position - this.GetObjectPose(otherObjId).position).normalized;
					Pose objectPose = this.GetObjectPose(num3);
					Vector3 normalized = objectPose.position.normalized;
					b = this.GetObjectPose(num3).position;
					float num8 = (float)(Mathf.RoundToInt(this.yaw) / 180) * 180f;
					quaternion2 = Quaternion.LookRotation(fromDir, normalized) * Quaternion.Euler(0f, num8, 0f);
					break;
				}
			}
		}
		if (!flag3)
		{
			// Cancels the area's own rotation, then shifts the preview so the area anchor lands on
			// b. The new lpos equals b - q × anchor offset, so lpos + q × offset = b.
			Quaternion quaternion3 = quaternion2 * Quaternion.Euler(-buildPreview.desc.addonAreaPoses[num].rotation.eulerAngles);
			Vector3 vector2 = buildPreview.lpos + quaternion3 * buildPreview.desc.addonAreaPoses[num].position;
			Vector3 a = buildPreview.lpos + b - vector2;
			buildPreview.lpos = a;
			buildPreview.lpos2 = a;
			buildPreview.lrot = quaternion3;
			buildPreview.lrot2 = quaternion3;
		}
		// Monitors and turrets store the belt's beltId in parameter 0, and spraycoasters store it
		// at the picked area's index. For prebuild belts num4 stays 0.
		if (this.handPrefabDesc.isMonitor || this.handPrefabDesc.isTurret)
		{
			this.handBpParams[bpIndex][0] = num4;
			return;
		}
		if (this.handPrefabDesc.isSpraycoster)
		{
			this.handBpParams[bpIndex][num] = num4;
		}
	}

	/// <summary>
	/// Uses the last area index with a non-zero parameter as the snapped area. If another
	/// belt-holding area lies at about 90 degrees to it, it finds the first such belt that runs
	/// parallel or anti-parallel to its area. When that belt is under 1 unit from the area's axis,
	/// the preview slides by that distance along the snapped area's forward direction, toward the
	/// belt.
	/// </summary>
	public void SnapToBeltAutoAdjust(int bpIndex)
	{
		BuildPreview buildPreview = this.buildPreviews[bpIndex];
		if (buildPreview == null)
		{
			return;
		}
		if (!this.isDragging)
		{
			PrefabDesc prefabDesc = this.GetPrefabDesc(this.castObjectId);
			if (prefabDesc != null && prefabDesc.multiLevel)
			{
				return;
			}
		}
		int num = 0;
		int num2 = 0;
		for (int i = 0; i < buildPreview.desc.addonAreaColPoses.Length; i++)
		{
			if (this.handBpParams[bpIndex][i] != 0)
			{
				num = this.handBpParams[bpIndex][i];
				num2 = i;
			}
		}
		if (num == 0)
		{
			return;
		}
		bool flag = false;
		for (int j = 0; j < buildPreview.desc.addonAreaColPoses.Length; j++)
		{
			// Area rotations must differ by 90 degrees within 1 degree, for example 89.5 passes
			// and 88 fails.
			if (j != num2 && this.addonAreaBeltObjIdArray[bpIndex][j] != 0 && Mathf.Abs(Quaternion.Angle(buildPreview.desc.addonAreaColPoses[j].rotation, buildPreview.desc.addonAreaColPoses[num2].rotation) - 90f) < 1f)
			{
				flag = true;
			}
		}
		if (!flag)
		{
			return;
		}
		Pose[] addonAreaPoses = buildPreview.desc.addonAreaPoses;
		Pose[] addonAreaColPoses = buildPreview.desc.addonAreaColPoses;
		Vector3[] addonAreaSize = buildPreview.desc.addonAreaSize;
		for (int k = 0; k < buildPreview.desc.addonAreaColPoses.Length; k++)
		{
			if (k != num2 && this.addonAreaBeltObjIdArray[bpIndex][k] != 0)
			{
				Vector3 vector = buildPreview.lpos + buildPreview.lrot * addonAreaColPoses[k].position;
				Quaternion quaternion = buildPreview.lrot * addonAreaPoses[k].rotation;
				Quaternion quaternion2 = buildPreview.lrot * addonAreaPoses[num2].rotation;
				Pose objectPose = this.GetObjectPose(this.addonAreaBeltObjIdArray[bpIndex][k]);
				float num3 = Quaternion.Angle(quaternion, objectPose.rotation);
				// A belt within 2 degrees of aligned or reversed counts as parallel. The first
				// such belt ends the search whether or not a shift is applied.
				if (num3 <= 2f || num3 >= 178f)
				{
					// The axis runs from +2.5 to -2.5 times size.z along the area's forward
					// direction, so a size.z of 0.4 gives a 2-unit segment.
					Vector3 vector2 = buildPreview.lpos + buildPreview.lrot * (addonAreaColPoses[k].position + addonAreaColPoses[k].forward * addonAreaSize[k].z * 2.5f);
					Vector3 vector3 = buildPreview.lpos + buildPreview.lrot * (addonAreaColPoses[k].position - addonAreaColPoses[k].forward * addonAreaSize[k].z * 2.5f);
					float num4 = Maths.DistancePointLine(objectPose.position, vector2, vector3);
					if (num4 < 1f)
					{
						float num5 = Mathf.Sign(Vector3.Dot((objectPose.position - vector).normalized, Maths.Forward(quaternion2)));
						buildPreview.lpos += Maths.Forward(quaternion2) * num4 * num5;
						buildPreview.lpos2 = buildPreview.lpos;
						break;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the candidate list with the exact area size instead of double. It keeps only belts
	/// within 0.3 of the area's forward axis, and it does not track a nearest belt. The caller must
	/// zero the cursor first, as _OnTick does.
	/// </summary>
	public void FindPotentialBeltStrict(int bpIndex)
	{
		BuildPreview buildPreview = this.buildPreviews[bpIndex];
		if (buildPreview == null)
		{
			return;
		}
		Array.Clear(this.potentialBeltObjIdArray[bpIndex], 0, this.potentialBeltObjIdArray[bpIndex].Length);
		Pose[] addonAreaColPoses = buildPreview.desc.addonAreaColPoses;
		Vector3[] addonAreaSize = buildPreview.desc.addonAreaSize;
		for (int i = 0; i < addonAreaColPoses.Length; i++)
		{
			Vector3 vector = buildPreview.lpos + buildPreview.lrot * (addonAreaColPoses[i].position + addonAreaColPoses[i].forward * addonAreaSize[i].z * 2.5f);
			Vector3 vector2 = buildPreview.lpos + buildPreview.lrot * (addonAreaColPoses[i].position - addonAreaColPoses[i].forward * addonAreaSize[i].z * 2.5f);
			Vector3 vector3 = buildPreview.lpos + buildPreview.lrot * addonAreaColPoses[i].position;
			Quaternion quaternion = buildPreview.lrot * addonAreaColPoses[i].rotation;
			Vector3 vector4 = addonAreaSize[i];
			int layerMask = 395264;
			Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
			int num = Physics.OverlapBoxNonAlloc(vector3, vector4, BuildTool._tmp_cols, quaternion, layerMask, QueryTriggerInteraction.Collide);
			if (num > 0)
			{
				PlanetPhysics physics = this.player.planetData.physics;
				for (int j = 0; j < num; j++)
				{
					ColliderData colliderData;
					bool colliderData2 = physics.GetColliderData(BuildTool._tmp_cols[j], out colliderData);
					int num2 = 0;
					if (colliderData2 && colliderData.isForBuild)
					{
						if (colliderData.objType == EObjectType.Entity)
						{
							num2 = colliderData.objId;
						}
						else if (colliderData.objType == EObjectType.Prebuild)
						{
							num2 = -colliderData.objId;
						}
					}
					PrefabDesc prefabDesc = this.GetPrefabDesc(num2);
					Pose objectPose = this.GetObjectPose(num2);
					if (prefabDesc != null && prefabDesc.isBelt && Maths.DistancePointLine(objectPose.position, vector, vector2) <= 0.3f)
					{
						if (this.potentialBeltCursorArray[bpIndex] >= this.potentialBeltObjIdArray[bpIndex].Length)
						{
							int[] array = this.potentialBeltObjIdArray[bpIndex];
							this.potentialBeltObjIdArray[bpIndex] = new int[this.potentialBeltCursorArray[bpIndex] * 2];
							if (array != null)
							{
								Array.Copy(array, this.potentialBeltObjIdArray[bpIndex], this.potentialBeltCursorArray[bpIndex]);
							}
						}
						this.potentialBeltObjIdArray[bpIndex][this.potentialBeltCursorArray[bpIndex]] = (Mathf.Abs(num2) << 4) + i;
						this.potentialBeltObjIdArray[bpIndex][this.potentialBeltCursorArray[bpIndex]] *= (int)Mathf.Sign((float)num2);
						this.potentialBeltCursorArray[bpIndex]++;
					}
				}
			}
		}
	}

	public override void UpdatePreviewModels(BuildModel model)
	{
		// Models are handed out in preview order. Pool entries past the cursor are disabled so
		// stale previews from a longer earlier row vanish.
		model.previewModelCursor = 0;
		for (int i = 0; i < this.buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = this.buildPreviews[i];
			if (buildPreview.needModel)
			{
				model.AddPreviewModel(buildPreview, true);
			}
		}
		for (int j = model.previewModelCursor; j < model.previewModelPoolLength; j++)
		{
			model.DisablePreviewModel(j);
		}
	}

	/// <summary>
	/// Assigns a condition to every preview, appends the first failure's text to the cursor text,
	/// and returns true only when all previews are Ok. Some checks overwrite a condition set
	/// earlier, while others run only while the condition is still Ok.
	/// </summary>
	public bool CheckBuildConditions()
	{
		int count = this.buildPreviews.Count;
		if (count == 0)
		{
			return false;
		}
		if (this.cursorValid)
		{
			for (int i = 0; i < count; i++)
			{
				BuildPreview buildPreview = this.buildPreviews[i];
				Vector3 b = base.player.position;
				// Reach uses squared distances, so a build area of 10 allows up to 100 in squared
				// units.
				float num = base.player.mecha.buildArea * base.player.mecha.buildArea;
				if ((buildPreview.lpos - b).sqrMagnitude > num)
				{
					buildPreview.condition = EBuildCondition.OutOfReach;
				}
				// A storage add-on with no storage under the cursor cannot be placed.
				if (this.handPrefabDesc.addonType == EAddonType.Storage && this.castObjectId == 0)
				{
					buildPreview.condition = EBuildCondition.NeedAddonStorage;
				}
			}
		}
		for (int j = 0; j < count; j++)
		{
			BuildPreview buildPreview2 = this.buildPreviews[j];
			if (this.handPrefabDesc.addonType == EAddonType.Belt)
			{
				if (buildPreview2 != null && buildPreview2.desc.isSpraycoster)
				{
					// The spraycoaster's reshape offsets must stay within 0.265 on both x and y.
					Vector3 reshapeData = SpraycoaterComponent.GetReshapeData(buildPreview2.lpos, buildPreview2.lrot);
					if (Mathf.Abs(reshapeData.x) > 0.265f || Mathf.Abs(reshapeData.y) > 0.265f)
					{
						buildPreview2.condition = EBuildCondition.TooSkew;
					}
				}
				// Scans the whole row, not just up to the cursor. Cleared tails decode to 0 and
				// are skipped. A belt fed by more than one input, with no add-on on it, blocks
				// placement.
				int[] array = this.potentialBeltObjIdArray[j];
				for (int k = 0; k < array.Length; k++)
				{
					int num2 = array[k];
					int num3 = (int)Mathf.Sign((float)num2) * (Mathf.Abs(num2) >> 4);
					if (num3 != 0 && this.GetBeltInputCount(num3) > 1 && !this.HasAddonConn(num3))
					{
						buildPreview2.condition = EBuildCondition.Collide;
					}
				}
				Pose[] addonAreaColPoses = buildPreview2.desc.addonAreaColPoses;
				Vector3[] addonAreaSize = buildPreview2.desc.addonAreaSize;
				// Turrets allow 18 degrees of misalignment and others allow 20.5. The reversed
				// direction also passes, so for a turret an angle under 18 or over 162 is fine.
				float num4 = buildPreview2.desc.isTurret ? 18f : 20.5f;
				float b2 = num4;
				float num5 = 180f - num4;
				for (int l = 0; l < this.potentialBeltCursorArray[j]; l++)
				{
					int num6 = this.potentialBeltObjIdArray[j][l];
					int num7 = (int)Mathf.Sign((float)num6) * (Mathf.Abs(num6) >> 4);
					// Low four bits give the add-on area that saw this belt.
					int num8 = Mathf.Abs(num6) & 15;
					Vector3 vector = buildPreview2.lpos + buildPreview2.lrot * buildPreview2.desc.addonAreaPoses[num8].position;
					Quaternion quaternion = buildPreview2.lrot * addonAreaColPoses[num8].rotation;
					Pose objectPose = this.GetObjectPose(num7);
					bool flag;
					Pose beltOutputBeltPose = this.GetBeltOutputBeltPose(num7, out flag);
					bool flag2;
					Pose beltInputBeltPose = this.GetBeltInputBeltPose(num7, out flag2);
					bool flag3 = true;
					// The direction toward the output belt must match the area within tolerance,
					// and the two belts' radii must differ by less than 0.6.
					if (flag)
					{
						Vector3 fromDirection = (beltOutputBeltPose.position - objectPose.position).normalized;
						Vector3 normalized = objectPose.position.normalized;
						float num9 = Quaternion.Angle(Quaternion.LookRotation(fromDirection, normalized), quaternion);
						flag3 &= (num9 < b2 || num9 > num5);
						flag3 &= (Mathf.Abs(objectPose.position.magnitude - beltOutputBeltPose.position.magnitude) < 0.6f);
					}
					if (flag2)
					{
						Vector3 fromDirection2 = (objectPose.position - beltInputBeltPose.position).normalized;
						Vector3 normalized2 = objectPose.position.normalized;
						float num10 = Quaternion.Angle(Quaternion.LookRotation(fromDirection2, normalized2), quaternion);
						flag3 &= (num10 < b2 || num10 > num5);
						flag3 &= (Mathf.Abs(objectPose.position.magnitude - beltInputBeltPose.position.magnitude) < 0.6f);
					}
					// num12 is the squared distance along the area axis. If it is under size.z
					// squared (for example 0.3 × 0.3 = 0.09 < 0.5 × 0.5 = 0.25), the belt lies
					// within the area's span. Only a belt that is both misaligned and within the
					// span causes Collide.
					bool flag4 = true;
					Vector3 vector2 = buildPreview2.lpos + buildPreview2.lrot * (addonAreaColPoses[num8].position + addonAreaColPoses[num8].forward * addonAreaSize[num8].z * 2.5f);
					Vector3 vector3 = buildPreview2.lpos + buildPreview2.lrot * (addonAreaColPoses[num8].position - addonAreaColPoses[num8].forward * addonAreaSize[num8].z * 2.5f);
					float num11 = Maths.DistancePointLine(objectPose.position, vector2, vector3);
					float num12 = (objectPose.position - vector).sqrMagnitude - num11 * num11;
					float num13 = addonAreaSize[num8].z;
					if (num12 < num13 * num13)
					{
						flag4 = false;
					}
					if (!flag3 && !flag4)
					{
						buildPreview2.condition = EBuildCondition.Collide;
					}
				}
				if (buildPreview2.condition == EBuildCondition.Ok && (this.handPrefabDesc.isSpraycoster || this.handPrefabDesc.isTurret))
				{
					// The forward direction must stay nearly tangent to the surface: a dot product
					// with the up direction above 0.05, about 2.9 degrees of tilt, is too skew.
					float num14 = Mathf.Abs(Vector3.Dot(Maths.Forward(buildPreview2.lrot), buildPreview2.lpos.normalized));
					if (num14 > 0.05f)
					{
						buildPreview2.condition = EBuildCondition.TooSkew;
					}
				}
				if (buildPreview2.condition == EBuildCondition.Ok && this.handPrefabDesc.isTurret)
				{
					// Turrets may sit at most 0.3 above the planet radius.
					float num15 = this.planet.realRadius + 0.2f + 0.1f;
					if (buildPreview2.lpos.sqrMagnitude > num15 * num15)
					{
						buildPreview2.condition = EBuildCondition.NeedGround;
					}
				}
				// Unsnapped monitors and spraycoasters, and every turret, need ground under each
				// land point. Two rays start 3 units above each point. A first hit more than 0.3
				// below the radius fails. A first hit more than 0.27 farther than the second ray's
				// hit also fails, for example 3.5 against 3.1. A missed first ray leaves 0, which
				// never fails the second test.
				if ((this.handPrefabDesc.isMonitor && this.handBpParams[j][0] == 0) || ((this.handPrefabDesc.isSpraycoster && this.handBpParams[j][0] == 0 && this.handBpParams[j][1] == 0) || this.handPrefabDesc.isTurret))
				{
					for (int m = 0; m < buildPreview2.desc.landPoints.Length; m++)
					{
						Vector3 vector4 = buildPreview2.desc.landPoints[m];
						vector4.y = 0f;
						Vector3 vector5 = buildPreview2.lpos + buildPreview2.lrot * vector4;
						Vector3 normalized3 = vector5.normalized;
						vector5 += normalized3 * 3f;
						Vector3 direction = -normalized3;
						float num16 = 0f;
						float num17 = 0f;
						RaycastHit raycastHit;
						if (Physics.Raycast(new Ray(vector5, direction), out raycastHit, 100f, 8704, QueryTriggerInteraction.Collide))
						{
							num16 = raycastHit.distance;
							if (raycastHit.point.magnitude - this.factory.planet.realRadius < -0.3f)
							{
								buildPreview2.condition = EBuildCondition.NeedGround;
								continue;
							}
						}
						if (Physics.Raycast(new Ray(vector5, direction), out raycastHit, 100f, 16, QueryTriggerInteraction.Collide))
						{
							num17 = raycastHit.distance;
						}
						else
						{
							num17 = 1000f;
						}
						if (num16 - num17 > 0.27f)
						{
							buildPreview2.condition = EBuildCondition.NeedGround;
						}
					}
				}
				// Pieces reaching more than 4.9 above the surface, counting cullingHeight, must
				// keep clear of ejectors. The clearance is 7.2 plus the collider's horizontal
				// half-diagonal: ext x and z of 1 give about 8.61.
				if (buildPreview2.lpos.magnitude - this.planet.realRadius + buildPreview2.desc.cullingHeight > 4.9f)
				{
					EjectorComponent[] ejectorPool = this.factory.factorySystem.ejectorPool;
					int num18 = this.factory.factorySystem.ejectorCursor;
					PrebuildData[] prebuildPool = this.factory.prebuildPool;
					int prebuildCursor = this.factory.prebuildCursor;
					EntityData[] entityPool = this.factory.entityPool;
					Vector3 ext = buildPreview2.desc.buildCollider.ext;
					float num19 = Mathf.Sqrt(ext.x * ext.x + ext.z * ext.z);
					float num20 = 7.2f + num19;
					Vector3 lpos = buildPreview2.lpos;
					// Pool slot 0 is skipped, and a slot counts only when its id equals its index.
					for (int n = 1; n < num18; n++)
					{
						if (ejectorPool[n].id == n && (entityPool[ejectorPool[n].entityId].pos - lpos).sqrMagnitude < num20 * num20)
						{
							buildPreview2.condition = EBuildCondition.EjectorTooClose;
						}
					}
					for (int num21 = 1; num21 < prebuildCursor; num21++)
					{
						if (prebuildPool[num21].id == num21)
						{
							ItemProto itemProto = LDB.items.Select((int)prebuildPool[num21].protoId);
							if (itemProto != null && itemProto.prefabDesc.isEjector)
							{
								float num22 = lpos.x - prebuildPool[num21].pos.x;
								float num23 = lpos.y - prebuildPool[num21].pos.y;
								float num24 = lpos.z - prebuildPool[num21].pos.z;
								if (num22 * num22 + num23 * num23 + num24 * num24 < num20 * num20)
								{
									buildPreview2.condition = EBuildCondition.EjectorTooClose;
								}
							}
						}
					}
				}
			}
			// Only previews that are not covering an object, or that will remove their cover, draw
			// an item. Each takes one from the temporary hand count first, otherwise from the tail
			// of the temporary package. A 15-dot drag therefore needs 15 items, and a preview left
			// without one becomes NotEnoughItem and skips the remaining checks.
			if (buildPreview2.coverObjId == 0 || buildPreview2.willRemoveCover)
			{
				int num25 = buildPreview2.item.ID;
				int num26 = 1;
				if (this.tmpInhandId == num25 && this.tmpInhandCount > 0)
				{
					num26 = 1;
					this.tmpInhandCount--;
				}
				else
				{
					int num27;
					this.tmpPackage.TakeTailItems(ref num25, ref num26, out num27, false);
				}
				if (num26 == 0)
				{
					buildPreview2.condition = EBuildCondition.NotEnoughItem;
					continue;
				}
			}
			// Collider overlap, height, storage and landing-zone checks run only on previews that
			// are still Ok.
			if (buildPreview2.condition == EBuildCondition.Ok)
			{
				ColliderData[] buildColliders = buildPreview2.desc.buildColliders;
				for (int num28 = 0; num28 < buildColliders.Length; num28++)
				{
					ColliderData colliderData = buildPreview2.desc.buildColliders[num28];
					colliderData.pos = buildPreview2.lpos + buildPreview2.lrot * colliderData.pos;
					colliderData.q = buildPreview2.lrot * colliderData.q;
					int layerMask = 395264;
					Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
					int num29 = Physics.OverlapBoxNonAlloc(colliderData.pos, colliderData.ext, BuildTool._tmp_cols, colliderData.q, layerMask, QueryTriggerInteraction.Collide);
					if (num29 > 0)
					{
						bool flag5 = false;
						PlanetPhysics physics = this.player.planetData.physics;
						for (int num30 = 0; num30 < num29; num30++)
						{
							ColliderData colliderData2;
							bool colliderData3 = physics.GetColliderData(BuildTool._tmp_cols[num30], out colliderData2);
							int num31 = 0;
							if (colliderData3 && colliderData2.isForBuild)
							{
								if (colliderData2.objType == EObjectType.Entity)
								{
									num31 = colliderData2.objId;
								}
								else if (colliderData2.objType == EObjectType.Prebuild)
								{
									num31 = -colliderData2.objId;
								}
							}
							// Belts in this preview's strict candidate list are never obstacles.
							if (!this.IsPotentialBeltObj(num31, j))
							{
								PrefabDesc prefabDesc = this.GetPrefabDesc(num31);
								Collider collider = BuildTool._tmp_cols[num30];
								// Hits on other preview models are ignored for the same preview,
								// for an inserter paired with a non-inserter in either direction,
								// and for a belt preview when this preview is not a belt.
								if (collider.gameObject.layer == 18)
								{
									BuildPreviewModel component = collider.GetComponent<BuildPreviewModel>();
									if ((component != null && component.index == buildPreview2.previewIndex) || (buildPreview2.desc.isInserter && !component.buildPreview.desc.isInserter) || (!buildPreview2.desc.isInserter && component.buildPreview.desc.isInserter) || (!buildPreview2.desc.isBelt && component.buildPreview.desc.isBelt))
									{
										continue;
									}
								}
								// Any other non-belt object, or a belt that neither joins a
								// candidate through slot 0 or 1 nor carries an add-on, counts as a
								// collision.
								if (prefabDesc == null || !prefabDesc.isBelt || (!this.IsPotentialBeltConn(num31, j) && !this.HasAddonConn(num31)))
								{
									flag5 = true;
								}
							}
						}
						if (flag5)
						{
							buildPreview2.condition = EBuildCondition.Collide;
							break;
						}
					}
				}
				if (this.planet != null)
				{
					float num32 = 64f;
					// The height limit is buildMaxHeight + 0.5 above the radius. While that limit
					// is 64 or less, a hint line is added. The condition becomes Max at lab level
					// 15 or higher, otherwise UpgradeLab.
					float num33 = this.actionBuild.history.buildMaxHeight + 0.5f + this.planet.realRadius;
					if (buildPreview2.lpos.sqrMagnitude > num33 * num33)
					{
						if (this.actionBuild.history.buildMaxHeight + 0.5f <= num32)
						{
							BuildModel model = this.actionBuild.model;
							model.cursorText = model.cursorText + Localization.Translate("垂直建造可升级") + "\r\n";
						}
						buildPreview2.condition = ((this.gameData.history.labLevel >= 15) ? EBuildCondition.Max : EBuildCondition.UpgradeLab);
					}
				}
				// A destroyed target marks this preview NeedAddonStorage, and the break stops
				// checks for every later preview.
				if (this.GetObjectIsDestoryed(this.castObjectId))
				{
					buildPreview2.condition = EBuildCondition.NeedAddonStorage;
					break;
				}
				bool flag6 = false;
				Vector3 vector6 = Vector3.zero;
				// On the birth planet, while the capsule exists, pieces within 3 units of the
				// surface must keep their horizontal half-diagonal more than 3.7 away from the
				// birth point.
				if ((this.planet.id == this.planet.galaxy.birthPlanetId) && this.actionBuild.history.SpaceCapsuleExist())
				{
					vector6 = this.planet.birthPoint;
					flag6 = true;
				}
				if (flag6 && buildPreview2.lpos.magnitude < this.planet.realRadius + 3f)
				{
					Vector3 ext2 = buildPreview2.desc.buildCollider.ext;
					float num34 = Mathf.Sqrt(ext2.x * ext2.x + ext2.z * ext2.z);
					if ((buildPreview2.lpos - vector6).magnitude - num34 < 3.7f)
					{
						buildPreview2.condition = EBuildCondition.Collide;
					}
				}
			}
		}
		bool result = true;
		for (int num35 = 0; num35 < this.buildPreviews.Count; num35++)
		{
			BuildPreview buildPreview3 = this.buildPreviews[num35];
			// Only the first failing preview's text is shown, and cursorState -1 marks the
			// failure.
			if (buildPreview3.condition != EBuildCondition.Ok)
			{
				result = false;
				this.actionBuild.model.cursorState = -1;
				BuildModel model2 = this.actionBuild.model;
				model2.cursorText += buildPreview3.conditionText;
				break;
			}
		}
		if (result)
		{
			this.actionBuild.model.cursorState = 0;
			// Drags of more than one piece show the count, for example dotCount 5 adds "    (5)".
			string text = (this.dotCount > 1) ? ("    (" + this.dotCount.ToString() + ")") : "";
			this.actionBuild.model.cursorText = Localization.Translate("点击鼠标建造") + text;
		}
		if (!result && !VFInput.onGUI)
		{
			UICursor.SetCursor(ECursor.Ban);
		}
		return result;
	}

	public override bool DetermineActive()
	{
		return this.actionBuild.blueprintMode == EBlueprintMode.None && base.controller.cmd.mode == 5;
	}

	public override void UpdatePreviewModelConditions(BuildModel model)
	{
		// Each preview that has a model gets the ok or error material from its final condition.
		foreach (BuildPreview buildPreview in this.buildPreviews)
		{
			if (buildPreview.previewIndex >= 0)
			{
				model.SetPreviewModelMaterial(buildPreview.previewIndex, (buildPreview.condition == EBuildCondition.Ok) ? Configs.builtin.previewOkMat : Configs.builtin.previewErrorMat);
			}
		}
	}

	public override void UpdateGizmos(BuildModel model)
	{
		foreach (BuildPreview buildPreview in this.buildPreviews)
		{
			// The power-system overlays turn on when any preview is a turret; the first turret
			// found ends the loop.
			if (buildPreview.desc.isTurret)
			{
				PowerSystemRenderer.forceLinesOn = true;
				PowerSystemRenderer.forceConsumersOn = true;
				PowerSystemRenderer.forceDisksOn = true;
				return;
			}
		}
	}

	/// <summary>
	/// Building happens on release. onUp returns the condition only when DeterminePreviews saw
	/// stage 1 this tick. Releasing, or simply not pressing, always returns to stage 0 and ends any
	/// drag.
	/// </summary>
	public bool ConfirmOperation(bool condition)
	{
		if (VFInput._buildConfirm.onUp)
		{
			base.controller.cmd.stage = 0;
			this.isDragging = false;
			if (this.waitForConfirm)
			{
				return condition;
			}
		}
		if (!VFInput._buildConfirm.pressing)
		{
			base.controller.cmd.stage = 0;
			this.isDragging = false;
		}
		return false;
	}

	/// <summary>
	/// Turns each Ok preview into a prebuild and charges one item, from the held stack first and
	/// the package otherwise. It stops at the first preview that is not Ok. ConfirmOperation passes
	/// only when CheckBuildConditions found every preview Ok.
	/// </summary>
	public void CreatePrebuilds()
	{
		using (List<BuildPreview>.Enumerator enumerator = this.buildPreviews.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BuildPreview buildPreview = enumerator.Current;
				if (buildPreview.condition != EBuildCondition.Ok)
				{
					return;
				}
				// Copies pose, offsets, recipe, filter and parameters from the preview. Casts to
				// short assume ids and offsets fit in 16 bits.
				PrebuildData prebuildData = default(PrebuildData);
				prebuildData.isDestroyed = false;
				prebuildData.protoId = (short)buildPreview.item.ID;
				prebuildData.modelIndex = (short)buildPreview.desc.modelIndex;
				prebuildData.pos = buildPreview.lpos;
				prebuildData.pos2 = buildPreview.lpos2;
				prebuildData.rot = buildPreview.lrot;
				prebuildData.rot2 = buildPreview.lrot2;
				prebuildData.pickOffset = (short)buildPreview.inputOffset;
				prebuildData.insertOffset = (short)buildPreview.outputOffset;
				prebuildData.recipeId = buildPreview.recipeId;
				prebuildData.filterId = buildPreview.filterId;
				prebuildData.InitParametersArray(buildPreview.paramCount);
				for (int i = 0; i < buildPreview.paramCount; i++)
				{
					prebuildData.parameters[i] = buildPreview.parameters[i];
				}
				int num = buildPreview.item.ID;
				int num2;
				if (this.player.inhandItemId == num && this.player.inhandItemCount > 0)
				{
					num2 = 1;
					int num3;
					this.player.UseHandItems(num2, out num3);
				}
				else
				{
					num2 = 1;
					int num4;
					this.player.package.TakeTailItems(ref num, ref num2, out num4, false);
				}
				if (num2 == 1)
				{
					// The factory returns a prebuild id, which is negated to follow the
					// negative-prebuild convention.
					buildPreview.objId = -this.factory.AddPrebuildDataWithComponents(prebuildData);
					// Spraycoasters, dispensers and turrets get their planned links written. A
					// direct object id is preferred over a linked preview, and output links are
					// flagged true while input links are flagged false.
					if (buildPreview.condition == EBuildCondition.Ok && buildPreview.objId != 0 && (buildPreview.desc.isSpraycoster || buildPreview.desc.isDispenser || buildPreview.desc.isTurret))
					{
						if (buildPreview.outputObjId != 0)
						{
							this.factory.WriteObjectConn(buildPreview.objId, buildPreview.outputFromSlot, true, buildPreview.outputObjId, buildPreview.outputToSlot);
						}
						else if (buildPreview.output != null)
						{
							this.factory.WriteObjectConn(buildPreview.objId, buildPreview.outputFromSlot, true, buildPreview.output.objId, buildPreview.outputToSlot);
						}
						if (buildPreview.inputObjId != 0)
						{
							this.factory.WriteObjectConn(buildPreview.objId, buildPreview.inputToSlot, false, buildPreview.inputObjId, buildPreview.inputFromSlot);
						}
						else if (buildPreview.input != null)
						{
							this.factory.WriteObjectConn(buildPreview.objId, buildPreview.inputToSlot, false, buildPreview.input.objId, buildPreview.inputFromSlot);
						}
					}
				}
				else
				{
					Assert.CannotBeReached();
					UIRealtimeTip.Popup(Localization.Translate("物品不足"), true, 1);
				}
			}
		}
		// Auto-move aims at the snapped cursor unless the placement stacked onto a multi-level
		// object.
		if (!this.multiLevelCovering && PlayerController.buildTargetAutoMove)
		{
			this.actionBuild.buildTargetPositionWanted = this.castGroundPosSnapped;
		}
		GC.Collect();
	}

	/// <summary>
	/// Cancel keys, unless the god-mode mecha-move input is active and only while the cursor is in
	/// the scene, consume their inputs. When idle, they clear the hand and close the tool;
	/// mid-press, they only drop back to stage 0.
	/// </summary>
	public override void EscLogic()
	{
		bool flag = !VFInput._godModeMechaMove;
		bool flag2 = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey;
		bool flag3 = !VFInput.onGUI && VFInput.inScreen;
		if (flag && flag2 && flag3)
		{
			VFInput.UseBuildKey();
			VFInput.UseEscape();
			VFInput.UseMouseRight();
			if (base.controller.cmd.stage == 0)
			{
				this.player.SetHandItems(0, 0, 0);
				this._Close();
				return;
			}
			base.controller.cmd.stage = 0;
		}
	}

	/// <summary>
	/// Linear scan of the used part of the candidate list, decoding each packed entry back to its
	/// signed id before comparing.
	/// </summary>
	public bool IsPotentialBeltObj(int objId, int bpIndex)
	{
		for (int i = 0; i < this.potentialBeltCursorArray[bpIndex]; i++)
		{
			int num = this.potentialBeltObjIdArray[bpIndex][i];
			int num2 = (int)Mathf.Sign((float)num) * (Mathf.Abs(num) >> 4);
			if (num2 == objId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reports whether the object's slot-0 or slot-1 neighbour is a candidate belt, which lets
	/// belts joined to a candidate pass the overlap check.
	/// </summary>
	public bool IsPotentialBeltConn(int objId, int bpIndex)
	{
		bool flag;
		int num;
		int num2;
		this.factory.ReadObjectConn(objId, 0, out flag, out num, out num2);
		if (this.IsPotentialBeltObj(num, bpIndex))
		{
			return true;
		}
		this.factory.ReadObjectConn(objId, 1, out flag, out num, out num2);
		return this.IsPotentialBeltObj(num, bpIndex);
	}

	/// <summary>
	/// Writes type-specific defaults for one preview. Monitors fill indices 0 to 14 and 17 to 20;
	/// fractional values are scaled to ints, so a speakerLength of 0.5 becomes 5000 and an audio
	/// radius of 12.5 becomes 125. Turret capability bits are masked with 207 or 11 depending on
	/// type. Dispensers set parameter 0 to 2 and parameter 2 to workEnergyPerTick.
	/// </summary>
	public void SetDefaultParams(int bpIndex)
	{
		if (this.handPrefabDesc == null)
		{
			Array.Clear(this.handBpParams, 0, 128);
			return;
		}
		if (this.handPrefabDesc.isMonitor)
		{
			this.handBpParams[bpIndex][0] = 0;
			this.handBpParams[bpIndex][1] = (int)this.handPrefabDesc.monitorOffset;
			this.handBpParams[bpIndex][2] = (int)this.handPrefabDesc.monitorTargetCargoBytes;
			this.handBpParams[bpIndex][3] = (int)this.handPrefabDesc.monitorPeriodTickCount;
			this.handBpParams[bpIndex][4] = (int)this.handPrefabDesc.monitorPassOperator;
			this.handBpParams[bpIndex][5] = (int)this.handPrefabDesc.monitorPassColorId;
			this.handBpParams[bpIndex][6] = (int)this.handPrefabDesc.monitorFailColorId;
			this.handBpParams[bpIndex][7] = this.handPrefabDesc.speakerTone;
			this.handBpParams[bpIndex][8] = this.handPrefabDesc.speakerVolume;
			this.handBpParams[bpIndex][9] = this.handPrefabDesc.speakerPitch;
			this.handBpParams[bpIndex][10] = (int)this.handPrefabDesc.monitorSystemWarningMode;
			this.handBpParams[bpIndex][11] = (this.handPrefabDesc.speakerRepeat ? 1 : 0);
			this.handBpParams[bpIndex][12] = this.handPrefabDesc.monitorMode;
			this.handBpParams[bpIndex][13] = Mathf.RoundToInt(this.handPrefabDesc.speakerLength * 10000f);
			this.handBpParams[bpIndex][14] = this.handPrefabDesc.monitorCargoFilter;
			this.handBpParams[bpIndex][17] = this.handPrefabDesc.monitorSignalId;
			this.handBpParams[bpIndex][18] = Mathf.RoundToInt(this.handPrefabDesc.audioRadius0 * 10f);
			this.handBpParams[bpIndex][19] = Mathf.RoundToInt(this.handPrefabDesc.audioRadius1 * 10f);
			this.handBpParams[bpIndex][20] = (int)this.handPrefabDesc.monitorSpawnOperator;
			return;
		}
		if (this.handPrefabDesc.isSpraycoster)
		{
			this.handBpParams[bpIndex][0] = 0;
			this.handBpParams[bpIndex][1] = 0;
			return;
		}
		if (this.handPrefabDesc.isTurret)
		{
			this.handBpParams[bpIndex][0] = 0;
			this.handBpParams[bpIndex][1] = 0;
			this.handBpParams[bpIndex][2] = (byte)this.handPrefabDesc.turretVSCaps;
			if ((this.handPrefabDesc.turretVSCaps & VSLayerMask.OrbitAndSpace) == VSLayerMask.OrbitAndSpace)
			{
				this.handBpParams[bpIndex][2] &= 207;
				return;
			}
			if (this.handPrefabDesc.turretType == ETurretType.Cannon)
			{
				this.handBpParams[bpIndex][2] &= 11;
				return;
			}
		}
		else if (this.handPrefabDesc.isDispenser)
		{
			this.handBpParams[bpIndex][0] = 2;
			this.handBpParams[bpIndex][1] = 0;
			this.handBpParams[bpIndex][2] = (int)this.handPrefabDesc.workEnergyPerTick;
			this.handBpParams[bpIndex][3] = 0;
		}
	}

	/// <summary>
	/// A belt has an add-on when its slot 13 holds an object, the same slot the storage branch of
	/// DeterminePreviews links from.
	/// </summary>
	public bool HasAddonConn(int beltObjId)
	{
		bool flag;
		int num;
		int num2;
		this.factory.ReadObjectConn(beltObjId, 13, out flag, out num, out num2);
		return num != 0;
	}

	public ItemProto handItem;

	public PrefabDesc handPrefabDesc;

	public bool castTerrain;

	public bool castPlatform;

	public bool castGround;

	public Vector3 castGroundPos = Vector3.zero;

	public Vector3 castGroundPosSnapped = Vector3.zero;

	/// <summary>
	/// Signed id of the targeted object: positive for an entity, negative for a prebuild, 0 for
	/// none.
	/// </summary>
	public int castObjectId;

	public Vector3 castObjectPos;

	/// <summary>
	/// Kept at multiples of 90 by _OnOpen and the rotate key.
	/// </summary>
	public float yaw;

	/// <summary>
	/// Spacing for dragged rows, one of 0, 1/3, 1/2, 1, 2, 3 or 4.
	/// </summary>
	public float gap;

	/// <summary>
	/// True while the style key moves gap upward.
	/// </summary>
	public bool tabgapDir = true;

	/// <summary>
	/// Drag anchor. It follows the cursor while idle, and during a drag it fixes the snapped
	/// radius.
	/// </summary>
	public Vector3 startGroundPosSnapped = Vector3.zero;

	private bool isDragging;

	public Vector3[] dotsSnapped;

	public int dotCount;

	/// <summary>
	/// True when the confirm button was held as DeterminePreviews ran, which lets a release on this
	/// tick build.
	/// </summary>
	public bool waitForConfirm;

	public bool multiLevelCovering;

	public bool cursorValid;

	public Vector3 cursorTarget;

	/// <summary>
	/// The literal 15 in _OnInit and in the array sizes below must match this cap, and dotsSnapped
	/// holds the same number of entries.
	/// </summary>
	private const int DRAGG_MAX_COUNT = 15;

	/// <summary>
	/// Parameter rows per preview index, copied into the preview through SetParameters every tick.
	/// </summary>
	private int[][] handBpParams = new int[15][];

	/// <summary>
	/// Per preview, the nearest belt for each add-on area from the loose pass, or 0.
	/// </summary>
	private int[][] addonAreaBeltObjIdArray = new int[15][];

	/// <summary>
	/// Per preview, the packed belt candidates as (|id| &lt;&lt; 4) + area, carrying the sign of
	/// the id.
	/// </summary>
	private int[][] potentialBeltObjIdArray = new int[15][];

	/// <summary>
	/// Number of used entries in each candidate row, zeroed before each pass.
	/// </summary>
	private int[] potentialBeltCursorArray = new int[15];
}
