/*
 * Lets the player upgrade or downgrade placed objects under the cursor. Each tick, _OnTick runs
 * UpdateRaycast, DeterminePreviews, UpdatePreviewModels and UpgradeAction in that order.
 * UpdateRaycast finds the ground point and one object id, with inserters and belts favoured.
 * DeterminePreviews turns that into buildPreviews, either for the one object or for every filtered
 * object in a grid box, and can extend the list along connected belts. UpgradeAction calls
 * actionBuild.DoUpgradeObject on the Ok previews when confirm input arrives. The once_upgrades set
 * and neighborId0-3 carry state across ticks while the button is held, and the Notify overrides
 * keep ids in them current when objects are replaced or removed.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sign of upgradeLevel chooses between upgrading (positive) and downgrading (negative).
/// </summary>
public class BuildTool_Upgrade : BuildTool
{
	protected override void _OnInit()
	{
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
	}

	/// <summary>
	/// If the hand is empty, the item held before this mode is restored only when cmd.mode is
	/// already 0; otherwise the hand is cleared. The per-session settings are then reset, so the
	/// next open starts in single-object mode with no chaining.
	/// </summary>
	protected override void _OnClose()
	{
		if (this.player.inhandItemId == 0)
		{
			int num = (this.controller.cmd.mode != 0) ? 0 : this.handItemBeforeExtraMode;
			this.player.SetHandItems(num, 0, 0);
			this.controller.cmd.refId = num;
			this.controller.cmd.stage = 0;
		}
		this.handItemBeforeExtraMode = 0;
		this.cursorType = 0;
		this.chainReaction = false;
	}

	/// <summary>
	/// The order matters: the raycast sets castObjectId and castGroundPos for DeterminePreviews,
	/// and UpgradeAction acts on the buildPreviews built earlier in the same tick.
	/// </summary>
	protected override void _OnTick(long time)
	{
		this.UpdateRaycast();
		this.DeterminePreviews();
		this.UpdateCollidersForCursor();
		this.UpdatePreviewModels(this.actionBuild.model);
		this.UpdateGizmos(this.actionBuild.model);
		this.UpgradeAction();
	}

	public override bool DetermineActive()
	{
		// The tool is active only outside blueprint mode and only while the command mode is -2.
		return this.actionBuild.blueprintMode == EBlueprintMode.None && this.controller.cmd.mode == -2;
	}

	/// <summary>
	/// All cast results are reset first. A tick with the cursor over the GUI or off screen
	/// therefore targets nothing and ends with cmd.state 0 and cmd.target at zero.
	/// </summary>
	public void UpdateRaycast()
	{
		this.castTerrain = false;
		this.castPlatform = false;
		this.castGround = false;
		this.castGroundPos = Vector3.zero;
		this.castGroundPosSnapped = Vector3.zero;
		this.castObject = false;
		this.castObjectId = 0;
		this.castObjectPos = Vector3.zero;
		this.cursorValid = false;
		this.cursorTarget = Vector3.zero;
		if (!VFInput.onGUI && VFInput.inScreen)
		{
			RaycastHit raycastHit;
			int num = 8720;
			this.castGround = Physics.Raycast(this.mouseRay, out raycastHit, 400f, num, QueryTriggerInteraction.Collide);
			if (!this.castGround)
			{
				// When the forward ray hits nothing, a ray is cast back toward the camera from 200
				// units out. This catches a surface the forward ray misses, because Unity raycasts
				// ignore colliders that contain the ray origin.
				this.castGround = Physics.Raycast(new Ray(this.mouseRay.GetPoint(200f), -this.mouseRay.direction), out raycastHit, 200f, num, QueryTriggerInteraction.Collide);
			}
			if (this.castGround)
			{
				Layer layer = (Layer)raycastHit.collider.gameObject.layer;
				this.castTerrain = (layer == Layer.Terrain || layer == Layer.Water);
				this.castPlatform = (layer == Layer.Platform);
				// The raw hit point goes into both cmd.target and cmd.test. cmd.test is then
				// overwritten with the snapped point, and again with the surface point if the
				// second cast hits.
				this.castGroundPos = (this.controller.cmd.test = (this.controller.cmd.target = raycastHit.point));
				this.castGroundPosSnapped = this.actionBuild.planetAux.Snap(this.castGroundPos, this.castTerrain);
				this.controller.cmd.test = this.castGroundPosSnapped;
				Vector3 normalized = this.castGroundPosSnapped.normalized;
				// The cast starts 10 units above the snapped point along its normalized position
				// and points back down. This places cmd.test on the actual surface under the
				// snapped grid point; if it misses, test keeps the snapped point.
				if (Physics.Raycast(new Ray(this.castGroundPosSnapped + normalized * 10f, -normalized), out raycastHit, 20f, 8720, QueryTriggerInteraction.Collide))
				{
					this.controller.cmd.test = raycastHit.point;
				}
				this.cursorTarget = this.castGroundPosSnapped;
				this.cursorValid = true;
			}
			// Three passes run over the same hit list. Each pass keeps only the first qualifying
			// entry: the first inserter, then the first belt, then the first object of any kind.
			// Entities are given positive ids and prebuilds negative ids, and destroyed prebuilds
			// are skipped in all three passes.
			int castAllCount = this.controller.cmd.raycast.castAllCount;
			RaycastData[] castAll = this.controller.cmd.raycast.castAll;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			// float.MaxValue marks an empty category, so that category can never win the distance
			// comparisons below.
			float num5 = 3.4028235E+38f;
			float num6 = 3.4028235E+38f;
			float num7 = 3.4028235E+38f;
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
					int num8 = (castAll[i].objType == EObjectType.Entity) ? castAll[i].objId : (-castAll[i].objId);
					if (this.ObjectIsInserter(num8))
					{
						num2 = num8;
						num5 = castAll[i].rch.dist;
						break;
					}
				}
			}
			for (int j = 0; j < castAllCount; j++)
			{
				if (castAll[j].objType == EObjectType.Entity || castAll[j].objType == EObjectType.Prebuild)
				{
					if (castAll[j].objType == EObjectType.Prebuild)
					{
						int objId2 = castAll[j].objId;
						PrebuildData prebuildData2 = this.factory.prebuildPool[objId2];
						if (prebuildData2.id > 0 && prebuildData2.isDestroyed)
						{
							continue;
						}
					}
					int num9 = (castAll[j].objType == EObjectType.Entity) ? castAll[j].objId : (-castAll[j].objId);
					if (this.ObjectIsBelt(num9))
					{
						num3 = num9;
						num6 = castAll[j].rch.dist;
						break;
					}
				}
			}
			for (int k = 0; k < castAllCount; k++)
			{
				if (castAll[k].objType == EObjectType.Entity || castAll[k].objType == EObjectType.Prebuild)
				{
					if (castAll[k].objType == EObjectType.Prebuild)
					{
						int objId3 = castAll[k].objId;
						PrebuildData prebuildData3 = this.factory.prebuildPool[objId3];
						if (prebuildData3.id > 0 && prebuildData3.isDestroyed)
						{
							continue;
						}
					}
					num4 = ((castAll[k].objType == EObjectType.Entity) ? castAll[k].objId : (-castAll[k].objId));
					num7 = castAll[k].rch.dist;
					break;
				}
			}
			// Only entity inserters and belts (positive ids) get a 2-unit bonus, so a thin part
			// just behind a building still wins. For example, an inserter hit at 10.5 becomes 8.5
			// and beats a building hit at 9.
			if (num2 > 0)
			{
				num5 -= 2f;
			}
			if (num3 > 0)
			{
				num6 -= 2f;
			}
			// The comparisons are strict. Ties, including the case where the nearest object is
			// itself the inserter or belt, fall through to the plain nearest object, which is then
			// the same id.
			if (num2 != 0 && num5 < num6 && num5 < num7)
			{
				this.castObject = true;
				this.castObjectId = num2;
				this.castObjectPos = this.GetObjectPose(num2).position;
			}
			else if (num3 != 0 && num6 < num5 && num6 < num7)
			{
				this.castObject = true;
				this.castObjectId = num3;
				this.castObjectPos = this.GetObjectPose(num3).position;
			}
			else if (num4 != 0)
			{
				this.castObject = true;
				this.castObjectId = num4;
				this.castObjectPos = this.GetObjectPose(num4).position;
			}
		}
		// A hit object takes priority over the ground point as the cursor target and as cmd.test.
		if (this.castObject)
		{
			this.cursorTarget = this.castObjectPos;
			this.controller.cmd.test = this.castObjectPos;
			this.cursorValid = true;
		}
		this.controller.cmd.state = (this.cursorValid ? 1 : 0);
		this.controller.cmd.target = (this.cursorValid ? this.cursorTarget : Vector3.zero);
	}

	public void DeterminePreviews()
	{
		if (!VFInput.onGUI)
		{
			// An upgradeLevel of 0 leaves the cursor icon unchanged.
			if (this.upgradeLevel >= 1)
			{
				UICursor.SetCursor(ECursor.Upgrade);
			}
			else if (this.upgradeLevel <= -1)
			{
				UICursor.SetCursor(ECursor.Downgrade);
			}
		}
		// The previews are rebuilt from scratch every tick, so nothing from an earlier tick
		// survives here.
		this.buildPreviews.Clear();
		if (this.cursorType == 0)
		{
			if (this.castObjectId != 0)
			{
				ItemProto itemProto = this.GetItemProto(this.castObjectId);
				Pose objectPose = this.GetObjectPose(this.castObjectId);
				bool flag = false;
				// Only items with Grade above 0 and a non-empty Upgrades array can be shown as
				// targets.
				if (itemProto != null && itemProto.Grade > 0 && itemProto.Upgrades.Length != 0)
				{
					flag = true;
				}
				if (flag)
				{
					PrefabDesc prefabDesc = this.GetPrefabDesc(this.castObjectId);
					// The facility filter covers everything that is neither an inserter nor a
					// belt.
					if ((prefabDesc.isInserter && this.filterInserter) || (prefabDesc.isBelt && this.filterBelt) || (!prefabDesc.isInserter && !prefabDesc.isBelt && this.filterFacility))
					{
						BuildPreview buildPreview = new BuildPreview();
						buildPreview.item = itemProto;
						buildPreview.desc = prefabDesc;
						buildPreview.lpos = objectPose.position;
						buildPreview.lrot = objectPose.rotation;
						buildPreview.lpos2 = objectPose.position;
						buildPreview.lrot2 = objectPose.rotation;
						buildPreview.objId = this.castObjectId;
						// Without a first LOD mesh, no preview model is drawn. The preview still
						// gets arrows because isConnNode is set.
						if (buildPreview.desc.lodCount > 0 && buildPreview.desc.lodMeshes[0] != null)
						{
							buildPreview.needModel = true;
						}
						else
						{
							buildPreview.needModel = false;
						}
						buildPreview.isConnNode = true;
						// An inserter has a second pose at its other end. It is kept in
						// lpos2/lrot2 so the inserter preview material can span both ends.
						if (buildPreview.desc.isInserter)
						{
							Pose objectPose2 = this.GetObjectPose2(buildPreview.objId);
							buildPreview.lpos2 = objectPose2.position;
							buildPreview.lrot2 = objectPose2.rotation;
						}
						// Squared distances are compared, so no square root is needed; for
						// example, a buildArea of 80 compares against 6400. In this single-object
						// mode an out-of-reach preview is still added for display, but
						// UpgradeAction skips it because its condition is not Ok.
						Vector3 vector = buildPreview.lpos - this.player.position;
						if (vector.sqrMagnitude > this.player.mecha.buildArea * this.player.mecha.buildArea)
						{
							buildPreview.condition = EBuildCondition.OutOfReach;
							this.actionBuild.model.cursorText = Localization.Translate("目标超出范围");
							this.actionBuild.model.cursorState = -1;
						}
						else
						{
							buildPreview.condition = EBuildCondition.Ok;
							this.actionBuild.model.cursorText = Localization.Translate("升级") + buildPreview.item.name + "\r\n" + Localization.Translate("连锁升级提示");
						}
						this.buildPreviews.Add(buildPreview);
					}
				}
			}
		}
		else if (this.cursorType == 1)
		{
			Vector4 zero = Vector4.zero;
			if (VFInput._cursorPlusKey.onDown)
			{
				this.cursorSize++;
			}
			if (VFInput._cursorMinusKey.onDown)
			{
				this.cursorSize--;
			}
			// cursorSize is clamped to 1–11 after the plus and minus keys are read, so holding
			// both keys or overshooting never leaves it out of range.
			if (this.cursorSize < 1)
			{
				this.cursorSize = 1;
			}
			else if (this.cursorSize > 11)
			{
				this.cursorSize = 11;
			}
			if (this.castGround)
			{
				// The gratbox is the grid square of cursorSize cells around the hit point. The
				// overlap query uses a box of 1.5 × cursorSize (4.5 for size 3) to gather
				// candidates, and the gratbox test below makes the final selection.
				zero = this.actionBuild.planetAux.activeGrid.GratboxByCenterSize(this.castGroundPos, this.cursorSize);
				bool flag2 = false;
				this.GetOverlappedObjectsNonAlloc(this.castGroundPos, 1.5f * (float)this.cursorSize, 1.5f * (float)this.cursorSize, true);
				for (int i = 0; i < BuildTool._overlappedCount; i++)
				{
					ItemProto itemProto2 = this.GetItemProto(BuildTool._overlappedIds[i]);
					bool objectIsDestoryed = this.GetObjectIsDestoryed(BuildTool._overlappedIds[i]);
					if (itemProto2 != null && itemProto2.Grade > 0 && itemProto2.Upgrades.Length != 0 && !objectIsDestoryed)
					{
						PrefabDesc prefabDesc2 = this.GetPrefabDesc(BuildTool._overlappedIds[i]);
						Pose objectPose3 = this.GetObjectPose(BuildTool._overlappedIds[i]);
						Pose p = prefabDesc2.isInserter ? this.GetObjectPose2(BuildTool._overlappedIds[i]) : objectPose3;
						// When the inserter filter is on, an inserter counts if either of its ends
						// lies inside the box.
						if (this.actionBuild.planetAux.activeGrid.IsPointInGratbox(objectPose3.position, zero) || (this.filterInserter && prefabDesc2.isInserter && this.actionBuild.planetAux.activeGrid.IsPointInGratbox(p.position, zero)))
						{
							if ((prefabDesc2.isInserter && this.filterInserter) || (prefabDesc2.isBelt && this.filterBelt) || (!prefabDesc2.isInserter && !prefabDesc2.isBelt && this.filterFacility))
							{
								BuildPreview buildPreview2 = new BuildPreview();
								buildPreview2.item = itemProto2;
								buildPreview2.desc = prefabDesc2;
								buildPreview2.lpos = objectPose3.position;
								buildPreview2.lrot = objectPose3.rotation;
								buildPreview2.lpos2 = objectPose3.position;
								buildPreview2.lrot2 = objectPose3.rotation;
								buildPreview2.objId = BuildTool._overlappedIds[i];
								if (buildPreview2.desc.lodCount > 0 && buildPreview2.desc.lodMeshes[0] != null)
								{
									buildPreview2.needModel = true;
								}
								else
								{
									buildPreview2.needModel = false;
								}
								buildPreview2.isConnNode = true;
								if (prefabDesc2.isInserter)
								{
									buildPreview2.lpos2 = p.position;
									buildPreview2.lrot2 = p.rotation;
								}
								// Unlike single-object mode, out-of-reach objects are left out of
								// the list. A single such object switches the cursor text to the
								// out-of-reach message, but the in-reach objects are still
								// upgraded.
								if ((objectPose3.position - this.player.position).sqrMagnitude > this.player.mecha.buildArea * this.player.mecha.buildArea)
								{
									buildPreview2.condition = EBuildCondition.OutOfReach;
									flag2 = true;
								}
								else
								{
									buildPreview2.condition = EBuildCondition.Ok;
									this.buildPreviews.Add(buildPreview2);
								}
							}
						}
					}
				}
				if (!flag2)
				{
					this.actionBuild.model.cursorText = Localization.Translate("升级") + " (" + this.buildPreviews.Count + ")\r\n" + Localization.Translate("连锁升级提示");
					this.actionBuild.model.cursorState = 0;
				}
				else
				{
					this.actionBuild.model.cursorText = Localization.Translate("目标超出范围");
					this.actionBuild.model.cursorState = -1;
				}
			}
		}
		// Chaining runs after either cursor type, on whatever previews were just built.
		if (this.chainReaction)
		{
			this.DetermineMoreChainTargets();
		}
	}

	/// <summary>
	/// Each Ok belt preview is followed outward through each of its four connection slots, and a
	/// preview is added for every belt reached. Because Count is read on every pass of the outer
	/// loop, newly added belts are expanded in turn. A walk stops at no connection, an already
	/// listed object, a non-belt, a different segPathId, a different beltSpeed, a destroyed object,
	/// or a belt out of reach.
	/// </summary>
	public void DetermineMoreChainTargets()
	{
		for (int i = 0; i < this.buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = this.buildPreviews[i];
			if (buildPreview.condition == EBuildCondition.Ok && buildPreview.desc.isBelt)
			{
				int num = 0;
				int beltSpeed = buildPreview.desc.beltSpeed;
				// The path id starts at 0 for a prebuild (a negative id). The first entity belt
				// reached then fixes it, and only entity belts are compared against it.
				if (buildPreview.objId > 0)
				{
					int beltId = this.factory.entityPool[buildPreview.objId].beltId;
					num = this.factory.cargoTraffic.beltPool[beltId].segPathId;
				}
				// The same slot index j is read from each successive belt. The walk therefore
				// follows one connection direction along the chain.
				for (int j = 0; j < 4; j++)
				{
					int num2 = buildPreview.objId;
					for (;;)
					{
						bool flag;
						int num3;
						int num4;
						this.factory.ReadObjectConn(num2, j, out flag, out num3, out num4);
						if (num3 == 0)
						{
							break;
						}
						bool flag2 = false;
						int num5;
						// This linear scan is what ends the walk on a closed belt loop. It also
						// makes the whole expansion quadratic in the number of previews.
						for (num5 = 0; num5 < this.buildPreviews.Count; num5++)
						{
							if (this.buildPreviews[num5].objId == num3)
							{
								flag2 = true;
								break;
							}
						}
						if (flag2 || !this.ObjectIsBelt(num3))
						{
							break;
						}
						if (num3 > 0)
						{
							int beltId2 = this.factory.entityPool[num3].beltId;
							int segPathId = this.factory.cargoTraffic.beltPool[beltId2].segPathId;
							if (num == 0)
							{
								num = segPathId;
							}
							else if (num != segPathId)
							{
								break;
							}
						}
						num2 = num3;
						bool objectIsDestoryed = this.GetObjectIsDestoryed(num2);
						ItemProto itemProto = this.GetItemProto(num3);
						Pose objectPose = this.GetObjectPose(num3);
						BuildPreview buildPreview2 = new BuildPreview();
						buildPreview2.item = itemProto;
						buildPreview2.desc = this.GetPrefabDesc(num3);
						buildPreview2.lpos = objectPose.position;
						buildPreview2.lrot = objectPose.rotation;
						buildPreview2.lpos2 = objectPose.position;
						buildPreview2.lrot2 = objectPose.rotation;
						buildPreview2.objId = num3;
						if (buildPreview2.desc.lodCount > 0 && buildPreview2.desc.lodMeshes[0] != null)
						{
							buildPreview2.needModel = true;
						}
						else
						{
							buildPreview2.needModel = false;
						}
						buildPreview2.isConnNode = true;
						// The preview object is built before these checks, and a belt that fails
						// them is simply dropped. The walk checks beltSpeed, destroyed state and
						// reach, but not Grade, Upgrades or the belt filter.
						if (beltSpeed != buildPreview2.desc.beltSpeed || objectIsDestoryed)
						{
							break;
						}
						Vector3 vector = buildPreview2.lpos - this.player.position;
						if (vector.sqrMagnitude > this.player.mecha.buildArea * this.player.mecha.buildArea)
						{
							break;
						}
						this.buildPreviews.Add(buildPreview2);
					}
				}
			}
		}
	}

	/// <summary>
	/// In single mode confirm acts only on the press tick; in area mode it acts on every tick it is
	/// held. once_upgrades stops an object from being upgraded twice during one hold, since it
	/// would otherwise stay in the preview list and be upgraded again on each tick. The set is
	/// cleared only once the button is released, at the end of this method.
	/// </summary>
	public void UpgradeAction()
	{
		if ((VFInput._buildConfirm.onDown && this.cursorType == 0) || (VFInput._buildConfirm.pressing && this.cursorType == 1))
		{
			if (this.buildPreviews.Count > 0)
			{
				int num = 0;
				bool flag = false;
				using (List<BuildPreview>.Enumerator enumerator = this.buildPreviews.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BuildPreview target = enumerator.Current;
						if (target.condition == EBuildCondition.Ok && !this.once_upgrades.Contains(target.objId))
						{
							// For a single belt, up to four neighbouring belts are recorded and
							// non-belt neighbours are zeroed. The held-button branch below uses
							// these to continue along the belt as the cursor is dragged.
							if (this.cursorType == 0 && this.ObjectIsBelt(target.objId))
							{
								bool flag2;
								int num2;
								this.factory.ReadObjectConn(target.objId, 0, out flag2, out this.neighborId0, out num2);
								this.factory.ReadObjectConn(target.objId, 1, out flag2, out this.neighborId1, out num2);
								this.factory.ReadObjectConn(target.objId, 2, out flag2, out this.neighborId2, out num2);
								this.factory.ReadObjectConn(target.objId, 3, out flag2, out this.neighborId3, out num2);
								if (!this.ObjectIsBelt(this.neighborId0))
								{
									this.neighborId0 = 0;
								}
								if (!this.ObjectIsBelt(this.neighborId1))
								{
									this.neighborId1 = 0;
								}
								if (!this.ObjectIsBelt(this.neighborId2))
								{
									this.neighborId2 = 0;
								}
								if (!this.ObjectIsBelt(this.neighborId3))
								{
									this.neighborId3 = 0;
								}
							}
							this.once_upgrades.Add(target.objId);
							int num3 = 0;
							// The return value counts as a success. An out value of 1 triggers the
							// error sound and tip after the loop, even when other objects did
							// succeed.
							if (this.actionBuild.DoUpgradeObject(target.objId, 0, this.upgradeLevel, out num3))
							{
								num++;
							}
							if (num3 == 1)
							{
								flag = true;
							}
							// The colliders are marked dirty after each change, so later raycasts
							// hit the replaced model.
							this.factory.planet.physics.SetPlanetPhysicsColliderDirty();
						}
					}
				}
				if (num > 0)
				{
					VFAudio.Create("ui-click-2", null, Vector3.zero, true, 7, -1, -1L);
					// While the button is held in area mode, the tip is shown only on the press
					// tick or on one tick in ten, which keeps popups from appearing every tick.
					if (VFInput._buildConfirm.onDown || GameMain.gameTick % 10L == 0L)
					{
						if (this.upgradeLevel >= 1)
						{
							UIRealtimeTip.Popup(Localization.Translate("已升级"), false, 0);
						}
						else if (this.upgradeLevel <= -1)
						{
							UIRealtimeTip.Popup(Localization.Translate("已降级"), false, 0);
						}
					}
				}
				if (flag)
				{
					VFAudio.Create("ui-error", null, Vector3.zero, true, 5, -1, -1L);
					if (VFInput._buildConfirm.onDown || GameMain.gameTick % 10L == 0L)
					{
						UIRealtimeTip.Popup(Localization.Translate("升级物品不足"), false, 0);
					}
				}
			}
		}
		// This is drag-along-belt for single mode without chaining. On each held tick, the belt
		// under the cursor is upgraded only if it is one of the recorded neighbours, and its own
		// neighbours then replace the record, so sliding along a belt upgrades one segment after
		// another. On the press tick the object was just added to once_upgrades above, so it is
		// skipped here.
		if (VFInput._buildConfirm.pressing && this.cursorType == 0 && !this.chainReaction)
		{
			int num4 = 0;
			bool flag3 = false;
			using (List<BuildPreview>.Enumerator enumerator = this.buildPreviews.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BuildPreview target2 = enumerator.Current;
					if ((target2.objId == this.neighborId0 || target2.objId == this.neighborId1 || target2.objId == this.neighborId2 || target2.objId == this.neighborId3) && target2.condition == EBuildCondition.Ok && !this.once_upgrades.Contains(target2.objId))
					{
						if (this.ObjectIsBelt(target2.objId))
						{
							bool flag4;
							int num5;
							this.factory.ReadObjectConn(target2.objId, 0, out flag4, out this.neighborId0, out num5);
							this.factory.ReadObjectConn(target2.objId, 1, out flag4, out this.neighborId1, out num5);
							this.factory.ReadObjectConn(target2.objId, 2, out flag4, out this.neighborId2, out num5);
							this.factory.ReadObjectConn(target2.objId, 3, out flag4, out this.neighborId3, out num5);
							if (!this.ObjectIsBelt(this.neighborId0))
							{
								this.neighborId0 = 0;
							}
							if (!this.ObjectIsBelt(this.neighborId1))
							{
								this.neighborId1 = 0;
							}
							if (!this.ObjectIsBelt(this.neighborId2))
							{
								this.neighborId2 = 0;
							}
							if (!this.ObjectIsBelt(this.neighborId3))
							{
								this.neighborId3 = 0;
							}
						}
						this.once_upgrades.Add(target2.objId);
						int num6 = 0;
						if (this.actionBuild.DoUpgradeObject(target2.objId, 0, this.upgradeLevel, out num6))
						{
							num4++;
						}
						if (num6 == 1)
						{
							flag3 = true;
						}
						this.factory.planet.physics.SetPlanetPhysicsColliderDirty();
					}
				}
			}
			if (num4 > 0)
			{
				VFAudio.Create("ui-click-2", null, Vector3.zero, true, 7, -1, -1L);
				if (this.upgradeLevel >= 1)
				{
					UIRealtimeTip.Popup(Localization.Translate("已升级"), false, 0);
				}
				else if (this.upgradeLevel <= -1)
				{
					UIRealtimeTip.Popup(Localization.Translate("已降级"), false, 0);
				}
			}
			if (flag3)
			{
				VFAudio.Create("ui-error", null, Vector3.zero, true, 5, -1, -1L);
				UIRealtimeTip.Popup(Localization.Translate("升级物品不足"), false, 0);
			}
			// The previews are cleared and the method returns, so once_upgrades is kept for as
			// long as the button is held.
			this.buildPreviews.Clear();
			return;
		}
		// While the button is held in area mode, the neighbour record is reset but once_upgrades
		// is kept.
		if (VFInput._buildConfirm.pressing && this.cursorType == 1)
		{
			this.neighborId0 = 0;
			this.neighborId1 = 0;
			this.neighborId2 = 0;
			this.neighborId3 = 0;
			return;
		}
		// The button is released, so everything is reset and the same objects can be upgraded
		// again on the next press.
		this.neighborId0 = 0;
		this.neighborId1 = 0;
		this.neighborId2 = 0;
		this.neighborId3 = 0;
		this.once_upgrades.Clear();
	}

	/// <summary>
	/// Pooled preview models are refilled from index 0 each tick, and any pool slots left unused
	/// are disabled at the end.
	/// </summary>
	public override void UpdatePreviewModels(BuildModel model)
	{
		model.previewModelCursor = 0;
		for (int i = 0; i < this.buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = this.buildPreviews[i];
			if (buildPreview.needModel)
			{
				model.AddPreviewModel(buildPreview, true);
				Pose previewModelPose = model.SetPreviewModelPose(buildPreview);
				if (buildPreview.desc.isInserter)
				{
					// An upgradeLevel of 0 uses the upgrade material.
					Material material = model.SetPreviewModelMaterial(buildPreview.previewIndex, (this.upgradeLevel >= 0) ? Configs.builtin.previewUpgradeMat_Inserter : Configs.builtin.previewDowngradeMat_Inserter);
					Quaternion quaternion = previewModelPose.rotation;
					// For a unit quaternion, negating w gives the negative of its conjugate, which
					// is the same rotation as the inverse. For example, 90° about y,
					// (0,0.707,0,0.707), becomes (0,0.707,0,-0.707), which is −90°. This moves the
					// world offsets and rotations into the model's local space for the shader.
					quaternion.w = -quaternion.w;
					bool flag;
					bool flag2;
					// Each end flag from GetInserterT1T2 is forced true when that end connects to
					// something that is neither a belt nor an inserter. The flag is then passed
					// with that end's position through Vector3BoolToVector4.
					this.GetInserterT1T2(buildPreview.objId, out flag, out flag2);
					if (buildPreview.outputObjId != 0 && !this.ObjectIsBelt(buildPreview.outputObjId) && !this.ObjectIsInserter(buildPreview.outputObjId))
					{
						flag2 = true;
					}
					if (buildPreview.inputObjId != 0 && !this.ObjectIsBelt(buildPreview.inputObjId) && !this.ObjectIsInserter(buildPreview.inputObjId))
					{
						flag = true;
					}
					material.SetVector("_Position1", this.Vector3BoolToVector4(quaternion * (buildPreview.lpos - previewModelPose.position), flag));
					material.SetVector("_Position2", this.Vector3BoolToVector4(quaternion * (buildPreview.lpos2 - previewModelPose.position), flag2));
					material.SetVector("_Rotation1", this.QuaternionToVector4(quaternion * buildPreview.lrot));
					material.SetVector("_Rotation2", this.QuaternionToVector4(quaternion * buildPreview.lrot2));
				}
				else
				{
					model.SetPreviewModelMaterial(buildPreview.previewIndex, (this.upgradeLevel >= 0) ? Configs.builtin.previewUpgradeMat : Configs.builtin.previewDowngradeMat);
				}
			}
			// A level of ±1 draws one arrow. A level of ±2 draws a second arrow 0.35 units farther
			// out or in along the position's direction from the origin. Other levels draw no
			// arrow.
			if (buildPreview.isConnNode)
			{
				if (this.upgradeLevel == 1)
				{
					model.connRenderer.AddUpgradeArrow(buildPreview.lpos);
				}
				else if (this.upgradeLevel == -1)
				{
					model.connRenderer.AddDowngradeArrow(buildPreview.lpos);
				}
				else if (this.upgradeLevel == 2)
				{
					model.connRenderer.AddUpgradeArrow(buildPreview.lpos);
					model.connRenderer.AddUpgradeArrow(buildPreview.lpos.normalized * 0.35f + buildPreview.lpos);
				}
				else if (this.upgradeLevel == -2)
				{
					model.connRenderer.AddDowngradeArrow(buildPreview.lpos);
					model.connRenderer.AddDowngradeArrow(buildPreview.lpos.normalized * -0.35f + buildPreview.lpos);
				}
			}
		}
		for (int j = model.previewModelCursor; j < model.previewModelPoolLength; j++)
		{
			model.DisablePreviewModel(j);
		}
	}

	/// <summary>
	/// An upgrade can replace an object under a new id. The cursor target and the hold set are
	/// moved to the new id, so the object is not upgraded again during the same hold.
	/// </summary>
	public override void NotifyBuilt(int preObjId, int postObjId)
	{
		base.NotifyBuilt(preObjId, postObjId);
		if (this.castObjectId == preObjId)
		{
			this.castObjectId = postObjId;
		}
		if (this.once_upgrades.Contains(preObjId))
		{
			this.once_upgrades.Remove(preObjId);
			this.once_upgrades.Add(postObjId);
		}
	}

	/// <summary>
	/// A dismantled id is dropped from both the cursor target and the hold set.
	/// </summary>
	public override void NotifyDismantled(int objId)
	{
		base.NotifyDismantled(objId);
		if (this.castObjectId == objId)
		{
			this.castObjectId = 0;
		}
		this.once_upgrades.Remove(objId);
	}

	/// <summary>
	/// This remaps ids in the same way as NotifyBuilt, for an object that was killed and replaced.
	/// </summary>
	public override void NotifyKilled(int preObjId, int postObjId)
	{
		base.NotifyKilled(preObjId, postObjId);
		if (this.castObjectId == preObjId)
		{
			this.castObjectId = postObjId;
		}
		if (this.once_upgrades.Contains(preObjId))
		{
			this.once_upgrades.Remove(preObjId);
			this.once_upgrades.Add(postObjId);
		}
	}

	/// <summary>
	/// The cancel input is consumed only when mecha movement mode is off and the cursor is in
	/// screen and not over the GUI. At stage 0 the mode is left: if this mode was entered from a
	/// held item, or via the build key, only this tool closes; otherwise the whole build action
	/// closes. At other stages cancelling only steps back to stage 0.
	/// </summary>
	public override void EscLogic()
	{
		bool flag = !VFInput._godModeMechaMove;
		bool flag2 = VFInput._buildModeKey;
		bool flag3 = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || flag2;
		bool flag4 = !VFInput.onGUI && VFInput.inScreen;
		if (flag && flag3 && flag4)
		{
			VFInput.UseBuildKey();
			VFInput.UseEscape();
			VFInput.UseMouseRight();
			if (this.controller.cmd.stage == 0)
			{
				this.controller.cmd.mode = 0;
				if (this.handItemBeforeExtraMode > 0 || flag2)
				{
					this._Close();
					return;
				}
				this.actionBuild.Close();
				return;
			}
			else
			{
				this.controller.cmd.stage = 0;
			}
		}
	}

	public int upgradeLevel = 1;

	/// <summary>
	/// A value of 0 targets the single object under the cursor. A value of 1 targets every filtered
	/// object in a grid box.
	/// </summary>
	public int cursorType;

	/// <summary>
	/// This is the width of the area box in grid cells, and DeterminePreviews clamps it to 1–11.
	/// </summary>
	public int cursorSize = 3;

	public bool filterFacility = true;

	public bool filterBelt = true;

	public bool filterInserter = true;

	/// <summary>
	/// When true, belt previews are extended along connected belts, and the drag-along-belt branch
	/// of UpgradeAction is turned off.
	/// </summary>
	public bool chainReaction;

	/// <summary>
	/// The hand item before this mode was entered, restored by _OnClose. A value above 0 also makes
	/// cancel close only this tool.
	/// </summary>
	public int handItemBeforeExtraMode;

	public Vector3 castGroundPos = Vector3.zero;

	public Vector3 castGroundPosSnapped = Vector3.zero;

	public bool castTerrain;

	public bool castPlatform;

	public bool castGround;

	public bool castObject;

	public int castObjectId;

	public Vector3 castObjectPos;

	public bool cursorValid;

	public Vector3 cursorTarget;

	/// <summary>
	/// These are the ids already upgraded during the current hold of the confirm button. They are
	/// remapped by the Notify overrides and cleared on release.
	/// </summary>
	private HashSet<int> once_upgrades = new HashSet<int>();

	/// <summary>
	/// These four belt neighbours of the last belt upgraded in single mode are the only targets the
	/// drag branch of UpgradeAction accepts next, with 0 meaning none.
	/// </summary>
	private int neighborId0;

	private int neighborId1;

	private int neighborId2;

	private int neighborId3;
}
