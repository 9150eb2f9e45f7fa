/*
 * Runs a sandbox tool that places and removes veins and vegetation on the local planet's factory.
 * Each GameTick decides whether the tool is active and opens or closes it. It then raycasts from
 * the mouse and runs one of two paths. The removal path collects previews, draws gizmos and
 * deletes on confirm. The plant path builds the held preview, tests where it would go, draws it
 * and creates the object on confirm. Both paths share the held proto ids, the removal lists and
 * the planet references that SetFactoryReferences caches on Open. The static id buffers and
 * collider array are reused by every call, so their contents hold only until the next query.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAction_Plant : PlayerAction
{
	public int handVeinProtoId { get; private set; }

	public int handVegeProtoId { get; private set; }

	public bool active { get; private set; }

	/// <summary>
	/// Sets up the three removal lists with room for 256 entries each. Later mode switches only
	/// clear these lists, so they must exist before any Set*Mode call runs.
	/// </summary>
	public override void Init(Player _player)
	{
		base.Init(_player);
		this.gameData = this.controller.gameData;
		this.handVeinProtoId = 0;
		this.handVegeProtoId = 0;
		this.plantMode = false;
		this.removalMode = false;
		this.removalPreviews = new List<ModelPreview>(256);
		this.removalVeinIds = new List<int>(256);
		this.removalVegeIds = new List<int>(256);
	}

	public override void Free()
	{
		base.Free();
		this.gameData = null;
		this.handVeinProtoId = 0;
		this.handVegeProtoId = 0;
		this.plantMode = false;
		this.removalMode = false;
		this.removalPreviews = null;
		this.removalVeinIds = null;
		this.removalVegeIds = null;
	}

	/// <summary>
	/// Empties the hand and drops any removal selection and its gizmos, so plant and removal modes
	/// never show previews together. The held vein and vege proto ids are left as they are.
	/// </summary>
	public void SetPlantMode()
	{
		this.player.SetHandItems(0, 0, 0);
		this.plantMode = true;
		this.removalMode = false;
		this.removalPreviews.Clear();
		this.removalVeinIds.Clear();
		this.removalVegeIds.Clear();
		this.player.gizmo.DestroyAllPlantModelGizmos();
	}

	/// <summary>
	/// Keeps plantMode as it is, so closing removal through SetNoneMode can go back to planting
	/// with the same held proto.
	/// </summary>
	public void SetRemovalMode()
	{
		this.player.SetHandItems(0, 0, 0);
		this.removalMode = true;
		this.handPlantPreview = null;
		this.player.gizmo.DestroyAllPlantModelGizmos();
	}

	public void CloseRemovalMode()
	{
		this.removalMode = false;
		this.handPlantPreview = null;
		this.removalPreviews.Clear();
		this.removalVeinIds.Clear();
		this.removalVegeIds.Clear();
		this.player.gizmo.DestroyAllPlantModelGizmos();
	}

	/// <summary>
	/// While removal mode is on, this only leaves removal: plantMode and the held proto ids
	/// survive. From plain plant mode it clears everything, so the tool stops being active on the
	/// next DetermineActive check.
	/// </summary>
	public void SetNoneMode()
	{
		this.plantMode = (this.removalMode ? this.plantMode : false);
		if (!this.removalMode)
		{
			this.handVeinProtoId = 0;
			this.handVegeProtoId = 0;
		}
		this.removalMode = false;
		this.handPlantPreview = null;
		this.removalPreviews.Clear();
		this.removalVeinIds.Clear();
		this.removalVegeIds.Clear();
		this.player.gizmo.DestroyAllPlantModelGizmos();
	}

	/// <summary>
	/// Clears every cast result first, so a tick where the cursor is over the GUI, off screen or
	/// unfocused reports no ground and no object.
	/// </summary>
	public void UpdateRaycast()
	{
		this.castTerrain = false;
		this.castPlatform = false;
		this.castGround = false;
		this.castGroundPos = Vector3.zero;
		this.castGroundPosSnapped = Vector3.zero;
		this.castVeinId = 0;
		this.castVegeId = 0;
		this.castObjectPos = Vector3.zero;
		bool flag = false;
		if (!VFInput.onGUI && VFInput.inScreen && Application.isFocused)
		{
			RaycastHit raycastHit;
			int mask = 8720;
			Ray ray = GameCamera.main.ScreenPointToRay(Input.mousePosition);
			// Looks up to 400 units along the mouse ray. The ground hit also becomes the command's
			// target and test point.
			this.castGround = Physics.Raycast(ray, out raycastHit, 400f, mask, QueryTriggerInteraction.Collide);
			if (!this.castGround)
			{
				// Fallback cast: it starts 200 units out along the ray and points back toward the
				// camera over 200 units. This can report a collider the forward cast did not.
				this.castGround = Physics.Raycast(new Ray(ray.GetPoint(200f), -ray.direction), out raycastHit, 200f, mask, QueryTriggerInteraction.Collide);
			}
			if (this.castGround)
			{
				Layer layer = (Layer)raycastHit.collider.gameObject.layer;
				this.castTerrain = (layer == Layer.Terrain || layer == Layer.Water);
				this.castPlatform = (layer == Layer.Platform);
				this.castGroundPos = (this.controller.cmd.test = (this.controller.cmd.target = raycastHit.point));
				// The snapped point is used for placement when the grid is not ignored. The
				// terrain flag is passed to Snap.
				this.castGroundPosSnapped = this.controller.actionBuild.planetAux.Snap(this.castGroundPos, this.castTerrain);
				flag = true;
			}
			RaycastLogic raycast = this.controller.cmd.raycast;
			RaycastData[] castAll = raycast.castAll;
			float num = float.MaxValue;
			// Keeps only the nearest hit in castAll. If that nearest hit is neither a vein nor a
			// vegetable, both ids are reset to 0. For example, a vein at distance 5 followed by a
			// building at distance 3 leaves no cast id.
			for (int i = 0; i < raycast.castAllCount; i++)
			{
				float dist = castAll[i].rch.dist;
				if (dist < num)
				{
					if (castAll[i].objType == EObjectType.Vein)
					{
						this.castVeinId = castAll[i].objId;
						this.castVegeId = 0;
					}
					else if (castAll[i].objType == EObjectType.Vegetable)
					{
						this.castVegeId = castAll[i].objId;
						this.castVeinId = 0;
					}
					else
					{
						this.castVegeId = 0;
						this.castVeinId = 0;
					}
					num = dist;
				}
			}
			flag |= (raycast.castAllCount > 0);
		}
		// The command state is 1 when the ground or any object was hit this tick, and 0 otherwise.
		this.controller.cmd.state = (flag ? 1 : 0);
	}

	public void UpdateCollidersForCursor()
	{
		if (this.planet != null && this.factory != null && this.planet.physics != null)
		{
			this.planet.physics.UpdateCollidersForCursor();
		}
	}

	public void SetFactoryReferences()
	{
		this.planet = this.gameData.localPlanet;
		// References are only taken when both the planet and its factory are loaded. In any other
		// case they are all nulled, and the per-tick steps that read them must not run.
		if (this.planet != null && this.planet.loaded && this.planet.factoryLoaded)
		{
			this.factory = this.planet.factory;
			this.factoryModel = this.planet.factoryModel;
			this.nearcdLogic = this.planet.physics.nearColliderLogic;
			this.planetPhysics = this.planet.physics;
			this.planetAux = this.planet.aux;
			return;
		}
		this.UnsetFactoryReferences();
	}

	public void UnsetFactoryReferences()
	{
		this.planet = null;
		this.factory = null;
		this.factoryModel = null;
		this.nearcdLogic = null;
		this.planetPhysics = null;
		this.planetAux = null;
	}

	public bool DetermineActive()
	{
		// Every condition must hold. The hand must be empty, sandbox tools enabled, the player on
		// a planet with a raycaster, no guide running, the Plant command selected and plant input
		// ready. A mode must also be chosen, so selecting the command alone does not activate the
		// tool.
		return this.player.inhandItemId <= 0 && GameMain.sandboxToolsEnabled && this.controller.cmd.onPlanet && this.controller.cmd.raycast != null && !this.controller.gameData.guideRunning && this.controller.cmd.type == ECommand.Plant && VFInput.readyToPlant && (this.plantMode || this.removalMode);
	}

	/// <summary>
	/// References are fetched only on the inactive-to-active transition and stay cached while the
	/// tool is active.
	/// </summary>
	public void Open()
	{
		if (!this.active)
		{
			this.active = true;
			this.SetFactoryReferences();
		}
	}

	/// <summary>
	/// Only an active tool is torn down, so calling this every inactive tick does no repeated work.
	/// It also resets the command and input axes.
	/// </summary>
	public void Close()
	{
		if (this.active)
		{
			this.active = false;
			this.SetNoneMode();
			this.UnsetFactoryReferences();
			this.player.gizmo.DestroyAllPlantModelGizmos();
			this.controller.cmd.SetNoneCommand();
			VFInput.ResetAllAxes();
		}
	}

	/// <summary>
	/// Picking the proto already held returns early, so re-selecting it does not reset plant mode
	/// or the preview. An unknown id, or a gas planet, clears the held vein and the preview but
	/// leaves the vege id untouched.
	/// </summary>
	public void SetHandVein(int veinProtoId)
	{
		if (this.handVeinProtoId == veinProtoId)
		{
			return;
		}
		if (LDB.veins.Select(veinProtoId) == null || GameMain.data.localPlanet.type == EPlanetType.Gas)
		{
			this.handVeinProtoId = 0;
			this.handPlantPreview = null;
			return;
		}
		// A vein and a vege are never held together: choosing one clears the other.
		this.handVeinProtoId = veinProtoId;
		this.handVegeProtoId = 0;
		this.SetPlantMode();
	}

	public void SetHandVege(int vegeProtoId)
	{
		if (this.handVegeProtoId == vegeProtoId)
		{
			return;
		}
		if (LDB.veges.Select(vegeProtoId) == null || GameMain.data.localPlanet.type == EPlanetType.Gas)
		{
			this.handVegeProtoId = 0;
			this.handPlantPreview = null;
			return;
		}
		this.handVegeProtoId = vegeProtoId;
		this.handVeinProtoId = 0;
		this.SetPlantMode();
	}

	/// <summary>
	/// Builds the preview lazily from whichever held id is positive, checking veins first. When the
	/// preview's proto no longer matches the held id, it is dropped here and rebuilt on the next
	/// call, because the positioning step below is then skipped.
	/// </summary>
	public void DeterminePlantPreview()
	{
		if (this.handPlantPreview == null)
		{
			if (this.handVeinProtoId > 0)
			{
				VeinProto veinProto = LDB.veins.Select(this.handVeinProtoId);
				ModelPreview handPlantPreview = new ModelPreview();
				handPlantPreview.type = EObjectType.Vein;
				handPlantPreview.modelIndex = veinProto.ModelIndex;
				handPlantPreview.protoId = veinProto.ID;
				handPlantPreview.lrot = 0f;
				handPlantPreview.rot = Maths.SphericalRotation(handPlantPreview.pos, handPlantPreview.lrot);
				this.handPlantPreview = handPlantPreview;
			}
			else if (this.handVegeProtoId > 0)
			{
				VegeProto vegeProto = LDB.veges.Select(this.handVegeProtoId);
				ModelPreview handPlantPreview = new ModelPreview();
				handPlantPreview.type = EObjectType.Vegetable;
				handPlantPreview.modelIndex = vegeProto.ModelIndex;
				handPlantPreview.protoId = vegeProto.ID;
				handPlantPreview.lrot = 0f;
				handPlantPreview.rot = Maths.SphericalRotation(handPlantPreview.pos, handPlantPreview.lrot);
				this.handPlantPreview = handPlantPreview;
			}
		}
		else if (this.handPlantPreview.type == EObjectType.Vein && this.handPlantPreview.veinProtoId != this.handVeinProtoId)
		{
			this.handPlantPreview = null;
		}
		else if (this.handPlantPreview.type == EObjectType.Vegetable && this.handPlantPreview.vegeProtoId != this.handVegeProtoId)
		{
			this.handPlantPreview = null;
		}
		if (this.handPlantPreview != null)
		{
			if (VFInput._ignoreGrid)
			{
				// Places the preview on the planet surface along the ground direction, at the
				// modified terrain height. The 0.1 check covers a missed cast, where the position
				// is zero, by falling back to the planet radius instead of querying the height.
				this.handPlantPreview.pos = this.castGroundPos.normalized * ((this.castGroundPos.magnitude > 0.1f) ? this.planet.data.QueryModifiedHeight(this.castGroundPos) : this.planet.radius);
			}
			else
			{
				this.handPlantPreview.pos = this.castGroundPosSnapped.normalized * ((this.castGroundPosSnapped.magnitude > 0.1f) ? this.planet.data.QueryModifiedHeight(this.castGroundPosSnapped) : this.planet.radius);
			}
			if (VFInput._rotate)
			{
				// Rotates by 3 degrees per tick while the key is held. Repeat wraps the angle, so
				// 359 + 3 becomes 2.
				this.handPlantPreview.lrot += 3f;
			}
			if (VFInput._counterRotate)
			{
				this.handPlantPreview.lrot -= 3f;
			}
			this.handPlantPreview.lrot = Mathf.Repeat(this.handPlantPreview.lrot, 360f);
			this.handPlantPreview.rot = Maths.SphericalRotation(this.handPlantPreview.pos, this.handPlantPreview.lrot);
		}
	}

	/// <summary>
	/// Writes the preview's condition and returns true only when it ends as Ok. With no preview it
	/// returns false and leaves nothing set.
	/// </summary>
	public bool CheckPlantCondition()
	{
		if (this.handPlantPreview != null)
		{
			if (this.handPlantPreview.type == EObjectType.Vein)
			{
				// Vein ground test: casts 5 units straight down from 3 units above the preview. A
				// miss, or a hit more than 0.3 below the planet's real radius, means NeedGround.
				Vector3 vector = this.handPlantPreview.pos;
				Vector3 normalized = vector.normalized;
				vector += normalized * 3f;
				Vector3 direction = -normalized;
				RaycastHit raycastHit;
				float num;
				if (Physics.Raycast(new Ray(vector, direction), out raycastHit, 5f, 8704, QueryTriggerInteraction.Collide))
				{
					num = raycastHit.distance;
					if (raycastHit.point.magnitude - this.planet.realRadius < -0.3f)
					{
						this.handPlantPreview.condition = EBuildCondition.NeedGround;
						return false;
					}
				}
				else
				{
					this.handPlantPreview.condition = EBuildCondition.NeedGround;
					return false;
				}
				float num2;
				// Second downward cast with a different mask; a miss counts as distance 1000. If
				// that hit is more than 0.27 nearer than the ground hit, the vein is rejected as
				// NeedGround.
				if (Physics.Raycast(new Ray(vector, direction), out raycastHit, 5f, 16, QueryTriggerInteraction.Collide))
				{
					num2 = raycastHit.distance;
				}
				else
				{
					num2 = 1000f;
				}
				if (num - num2 > 0.27f)
				{
					this.handPlantPreview.condition = EBuildCondition.NeedGround;
					return false;
				}
				// Clearance radius is 0.6 times the proto's CircleRadius, but at least 0.6. For
				// example, CircleRadius 0.5 gives 0.3, which is raised to 0.6, while CircleRadius
				// 2 gives 1.2 and is kept.
				float num3 = LDB.veins.Select(this.handPlantPreview.veinProtoId).CircleRadius * 0.6f;
				float num4 = 0.6f;
				float num5 = num3 * 3f;
				if (num5 < num4)
				{
					num5 = num4 * 3f;
				}
				if (num3 < num4)
				{
					num3 = num4;
				}
				else if (num3 > num5)
				{
					num3 = num5;
				}
				// Only whether any collider overlaps matters. The count compared with zero decides
				// Collide, so the 8-slot buffer size does not change the outcome.
				Array.Clear(PlayerAction_Plant._tmp_cols, 0, PlayerAction_Plant._tmp_cols.Length);
				int mask = 399360;
				int num6 = Physics.OverlapSphereNonAlloc(this.handPlantPreview.pos, num3, PlayerAction_Plant._tmp_cols, mask, QueryTriggerInteraction.Collide);
				this.handPlantPreview.condition = ((num6 == 0) ? EBuildCondition.Ok : EBuildCondition.Collide);
				if (this.handPlantPreview.condition != EBuildCondition.Ok)
				{
					return false;
				}
				if (PlayerAction_Plant.overlap_vege_ids == null)
				{
					PlayerAction_Plant.overlap_vege_ids = new int[1024];
				}
				Array.Clear(PlayerAction_Plant.overlap_vege_ids, 0, PlayerAction_Plant.overlap_vege_ids.Length);
				// The buffer was zeroed just before, so the loop below treats the first 0 as the
				// end of the returned ids. The search area is the clearance radius plus 10.
				this.nearcdLogic.GetVegetablesInAreaWhenPlantNonAlloc(this.castGroundPos, num3 + 10f, PlayerAction_Plant.overlap_vege_ids);
				bool flag = false;
				VegeData[] vegePool = this.factory.vegePool;
				float num7 = this.planet.realRadius;
				Vector3 a = this.handPlantPreview.pos.normalized * num7;
				for (int i = 0; i < PlayerAction_Plant.overlap_vege_ids.Length; i++)
				{
					int num8 = PlayerAction_Plant.overlap_vege_ids[i];
					if (num8 == 0)
					{
						break;
					}
					VegeData vegeData = vegePool[num8];
					// A vein is blocked only by large vegetables; small ones are ignored.
					if (VegeProto.IsLargeVege(LDB.veges.Select((int)vegeData.protoId).Type))
					{
						int num9 = 0;
						ColliderData colliderData = default(ColliderData);
						num9 = (int)vegeData.colliderId;
						float num10 = 0f;
						int num11 = 0;
						// Walks the vegetable's linked collider chain from colliderId through link
						// until 0. It keeps the largest squared extent: the squared offset from
						// the vegetable plus r² for a sphere, or plus the squared half-extents for
						// a box. The walk stops after 33 colliders.
						while (num9 != 0)
						{
							colliderData = this.planetPhysics.GetColliderData(num9);
							float num12 = (colliderData.pos - vegeData.pos).sqrMagnitude;
							float num13 = (colliderData.shape == EColliderShape.Sphere) ? (num12 + colliderData.radius * colliderData.radius) : (num12 + colliderData.ext.sqrMagnitude);
							if (num10 < num13)
							{
								num10 = num13;
							}
							num9 = (int)colliderData.link;
							if (++num11 > 32)
							{
								Assert.CannotBeReached();
								break;
							}
						}
						Vector3 b = vegeData.pos.normalized * num7;
						// Compares both positions projected onto the real-radius sphere. Blocked
						// when the squared distance is at most clearance² plus (0.3 × extent)²,
						// since num10 is already squared and 0.09 = 0.3².
						if ((a - b).sqrMagnitude <= num3 * num3 + num10 * 0.09f)
						{
							flag = true;
							break;
						}
					}
				}
				// This result replaces the Ok from the sphere overlap test above, and it is the
				// value the method returns.
				this.handPlantPreview.condition = (flag ? EBuildCondition.Collide : EBuildCondition.Ok);
			}
			else if (this.handPlantPreview.type == EObjectType.Vegetable)
			{
				if (PlayerAction_Plant.overlap_vege_ids == null)
				{
					PlayerAction_Plant.overlap_vege_ids = new int[1024];
				}
				Array.Clear(PlayerAction_Plant.overlap_vege_ids, 0, PlayerAction_Plant.overlap_vege_ids.Length);
				VegeProto vegeProto = LDB.veges.Select(this.handPlantPreview.vegeProtoId);
				// A large vegetable is blocked only by other large ones. A small one is checked
				// against every vegetable found.
				bool flag2 = VegeProto.IsLargeVege(vegeProto.Type);
				ColliderData[] colliders = vegeProto.prefabDesc.colliders;
				float num14 = 0f;
				// Takes the bounding extent of the proto's colliders, then 0.6 of it. For example,
				// one sphere of radius 1 offset by 1 gives √2 × 0.6 ≈ 0.85. That is clamped
				// between 1 (large) or 0.7 (small) and three times CircleRadius.
				for (int j = 0; j < colliders.Length; j++)
				{
					float num15 = colliders[j].pos.sqrMagnitude;
					float num16 = (colliders[j].shape == EColliderShape.Sphere) ? (num15 + colliders[j].radius * colliders[j].radius) : (num15 + colliders[j].ext.sqrMagnitude);
					if (num14 < num16)
					{
						num14 = num16;
					}
				}
				float num17 = Mathf.Sqrt(num14);
				num17 *= 0.6f;
				float num18 = flag2 ? 1f : 0.7f;
				float num19 = vegeProto.CircleRadius * 3f;
				if (num19 < num18)
				{
					num19 = num18 * 3f;
				}
				if (num17 < num18)
				{
					num17 = num18;
				}
				else if (num17 > num19)
				{
					num17 = num19;
				}
				float areaSize = num17 + 10f;
				this.nearcdLogic.GetVegetablesInAreaWhenPlantNonAlloc(this.castGroundPos, areaSize, PlayerAction_Plant.overlap_vege_ids);
				bool flag3 = false;
				VegeData[] vegePool2 = this.factory.vegePool;
				float num20 = this.planet.realRadius;
				Vector3 a2 = this.handPlantPreview.pos.normalized * num20;
				for (int k = 0; k < PlayerAction_Plant.overlap_vege_ids.Length; k++)
				{
					int num21 = PlayerAction_Plant.overlap_vege_ids[k];
					if (num21 == 0)
					{
						break;
					}
					VegeData vegeData = vegePool2[num21];
					if (!flag2 || VegeProto.IsLargeVege(LDB.veges.Select((int)vegeData.protoId).Type))
					{
						int num22 = 0;
						ColliderData colliderData = default(ColliderData);
						num22 = (int)vegeData.colliderId;
						float num23 = 0f;
						int num24 = 0;
						while (num22 != 0)
						{
							colliderData = this.planetPhysics.GetColliderData(num22);
							float num25 = (colliderData.pos - vegeData.pos).sqrMagnitude;
							float num26 = (colliderData.shape == EColliderShape.Sphere) ? (num25 + colliderData.radius * colliderData.radius) : (num25 + colliderData.ext.sqrMagnitude);
							if (num23 < num26)
							{
								num23 = num26;
							}
							num22 = (int)colliderData.link;
							if (++num24 > 32)
							{
								Assert.CannotBeReached();
								break;
							}
						}
						Vector3 b2 = vegeData.pos.normalized * num20;
						// Same projected-distance test as for veins, but with a smaller allowance:
						// (0.2 × extent)², since 0.04 = 0.2².
						if ((a2 - b2).sqrMagnitude <= num17 * num17 + num23 * 0.04f)
						{
							flag3 = true;
							break;
						}
					}
				}
				this.handPlantPreview.condition = (flag3 ? EBuildCondition.Collide : EBuildCondition.Ok);
				if (this.handPlantPreview.condition != EBuildCondition.Ok)
				{
					return false;
				}
				// The physics overlap runs only after the vegetable test passed, and its result is
				// the final condition.
				Array.Clear(PlayerAction_Plant._tmp_cols, 0, PlayerAction_Plant._tmp_cols.Length);
				int mask2 = 399360;
				int num27 = Physics.OverlapSphereNonAlloc(this.handPlantPreview.pos, num17, PlayerAction_Plant._tmp_cols, mask2, QueryTriggerInteraction.Collide);
				this.handPlantPreview.condition = ((num27 == 0) ? EBuildCondition.Ok : EBuildCondition.Collide);
			}
			return this.handPlantPreview.condition == EBuildCondition.Ok;
		}
		return false;
	}

	public void UpdatePlantPreviewGizmos()
	{
		if (this.handPlantPreview != null)
		{
			this.player.gizmo.SetPlantPreviewGizmo(this.handPlantPreview);
			return;
		}
		this.player.gizmo.SetPlantPreviewGizmo(null);
	}

	public bool ConfirmVeinPlantOperation(bool condition)
	{
		// Fires on every tick the confirm input is held, so dragging can place several objects.
		return VFInput._buildConfirm.pressing && condition;
	}

	public bool ConfirmVegePlantOperation(bool condition)
	{
		return VFInput._buildConfirm.pressing && condition;
	}

	/// <summary>
	/// Plants only when the preview is a vein whose last test was Ok. This repeats the guard even
	/// though GameTick already gates on the condition.
	/// </summary>
	public void PlantVeinFinally()
	{
		if (this.handPlantPreview != null && this.handPlantPreview.type == EObjectType.Vein && this.handPlantPreview.condition == EBuildCondition.Ok)
		{
			VeinProto veinProto = LDB.veins.Select(this.handPlantPreview.protoId);
			if (veinProto != null)
			{
				VeinData newVeinData = default(VeinData);
				newVeinData.type = (EVeinType)veinProto.ID;
				newVeinData.modelIndex = (short)veinProto.ModelIndex;
				// Uses the configured amount clamped to between 1 and 1,000,000,000, so 0 or a
				// negative setting still yields one unit.
				newVeinData.amount = this.veinAmount;
				if (newVeinData.amount < 1)
				{
					newVeinData.amount = 1;
				}
				if (newVeinData.amount > 1000000000)
				{
					newVeinData.amount = 1000000000;
				}
				newVeinData.productId = veinProto.MiningItem;
				newVeinData.pos = this.handPlantPreview.pos;
				if (newVeinData.type == EVeinType.Oil)
				{
					// Oil is snapped with the raw grid snap and then pushed out to the terrain
					// height under the preview.
					newVeinData.pos = this.planet.aux.RawSnap(newVeinData.pos);
					newVeinData.pos = newVeinData.pos.normalized * this.planet.data.QueryModifiedHeight(this.handPlantPreview.pos);
				}
				newVeinData.minerCount = 0;
				// The group index has to be assigned before the vein enters the pool. Its group is
				// recalculated once the vein is in place.
				this.factory.AssignGroupIndexForNewVein(ref newVeinData);
				int num = this.factory.AddVeinData(newVeinData);
				VeinData[] veinPool = this.factory.veinPool;
				veinPool[num].modelId = this.factoryModel.gpuiManager.AddModel((int)veinPool[num].modelIndex, num, veinPool[num].pos, this.handPlantPreview.rot, true);
				ColliderData[] colliders = veinProto.prefabDesc.colliders;
				for (int j = 0; colliders != null && j < colliders.Length; j++)
				{
					// Each BindToObject receives the current colliderId as its link, so the
					// colliders form a chain headed by the last one added. This is the chain that
					// the link walks elsewhere follow.
					veinPool[num].colliderId = this.planet.physics.AddColliderData(colliders[j].BindToObject(num, (int)veinPool[num].colliderId, EObjectType.Vein, veinPool[num].pos, Quaternion.FromToRotation(Vector3.up, veinPool[num].pos.normalized)));
				}
				this.factory.RefreshVeinMiningDisplay(num, 0, 0);
				if (this.veinRandomRot && this.handPlantPreview != null)
				{
					// Draws a fresh random angle for the next placement, because the same preview
					// object stays in hand.
					this.handPlantPreview.lrot = UnityEngine.Random.value * 360f;
				}
				this.factory.RecalculateVeinGroup(this.factory.veinPool[num].groupIndex);
			}
		}
	}

	public void PlantVegeFinally()
	{
		if (this.handPlantPreview != null && this.handPlantPreview.type == EObjectType.Vegetable && this.handPlantPreview.condition == EBuildCondition.Ok)
		{
			VegeProto vegeProto = LDB.veges.Select(this.handPlantPreview.protoId);
			if (vegeProto != null)
			{
				VegeData newVegeData = default(VegeData);
				newVegeData.protoId = (short)vegeProto.ID;
				newVegeData.modelIndex = (short)vegeProto.ModelIndex;
				newVegeData.pos = this.handPlantPreview.pos;
				newVegeData.hash.InitHashBits(newVegeData.pos.x, newVegeData.pos.y, newVegeData.pos.z);
				newVegeData.rot = this.handPlantPreview.rot;
				newVegeData.scl = Vector3.one;
				int num = this.factory.AddVegeData(newVegeData);
				VegeData[] vegePool = this.factory.vegePool;
				// The model is added with the new vegetable's pool index, then its colliders are
				// chained the same way as for veins.
				vegePool[num].modelId = this.factoryModel.gpuiManager.AddModel((int)newVegeData.modelIndex, num, newVegeData.pos, newVegeData.rot, true);
				ColliderData[] colliders = vegeProto.prefabDesc.colliders;
				for (int i = 0; colliders != null && i < colliders.Length; i++)
				{
					vegePool[num].colliderId = this.planet.physics.AddColliderData(colliders[i].BindToObject(num, (int)vegePool[num].colliderId, EObjectType.Vegetable, newVegeData.pos, newVegeData.rot, Vector3.one));
				}
				// Marks the planet's physics colliders dirty once all of the vegetable's colliders
				// are added.
				this.planet.physics.SetPlanetPhysicsColliderDirty();
			}
		}
	}

	/// <summary>
	/// Fills overlap_vein_ids in place with the veins near pos that have at least one collider
	/// whose radius, grown by objSize, contains pos. _overlappedVeinCount gives how many are valid.
	/// The write index never passes the read index, so ids not yet read are not overwritten.
	/// </summary>
	public void GetOverlappedVeinsNonAlloc(Vector3 pos, float objSize = 0f, float areaSize = 10f)
	{
		if (PlayerAction_Plant.overlap_vein_ids == null)
		{
			PlayerAction_Plant.overlap_vein_ids = new int[1024];
		}
		Array.Clear(PlayerAction_Plant.overlap_vein_ids, 0, PlayerAction_Plant.overlap_vein_ids.Length);
		PlayerAction_Plant._overlappedVeinCount = 0;
		int veinsInAreaNonAlloc = this.nearcdLogic.GetVeinsInAreaNonAlloc(pos, areaSize, PlayerAction_Plant.overlap_vein_ids);
		for (int i = 0; i < veinsInAreaNonAlloc; i++)
		{
			int num = PlayerAction_Plant.overlap_vein_ids[i];
			int num2 = 0;
			ColliderData colliderData = default(ColliderData);
			if (num > 0 && num < this.factory.veinPool.Length)
			{
				VeinData veinData = this.factory.veinPool[num];
				// Skips pool slots whose stored id no longer matches the index. An out-of-range id
				// leaves the chain head at 0 and adds nothing.
				if ((int)veinData.id != num)
				{
					continue;
				}
				num2 = (int)veinData.colliderId;
			}
			int num3 = 0;
			while (num2 != 0)
			{
				colliderData = this.planetPhysics.GetColliderData(num2);
				colliderData.radius += objSize;
				if (colliderData.ContainsInSphere(pos))
				{
					PlayerAction_Plant.overlap_vein_ids[PlayerAction_Plant._overlappedVeinCount++] = num;
					break;
				}
				num2 = (int)colliderData.link;
				if (++num3 > 32)
				{
					Assert.CannotBeReached();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same as the vein version, but for vegetables, filling overlap_vege_ids and
	/// _overlappedVegeCount.
	/// </summary>
	public void GetOverlappedVegesNonAlloc(Vector3 pos, float objSize = 0f, float areaSize = 10f)
	{
		if (PlayerAction_Plant.overlap_vege_ids == null)
		{
			PlayerAction_Plant.overlap_vege_ids = new int[1024];
		}
		Array.Clear(PlayerAction_Plant.overlap_vege_ids, 0, PlayerAction_Plant.overlap_vege_ids.Length);
		PlayerAction_Plant._overlappedVegeCount = 0;
		int vegetablesInAreaWhenPlantNonAlloc = this.nearcdLogic.GetVegetablesInAreaWhenPlantNonAlloc(pos, areaSize, PlayerAction_Plant.overlap_vege_ids);
		for (int i = 0; i < vegetablesInAreaWhenPlantNonAlloc; i++)
		{
			int num = PlayerAction_Plant.overlap_vege_ids[i];
			int num2 = 0;
			ColliderData colliderData = default(ColliderData);
			if (num > 0 && num < this.factory.vegePool.Length)
			{
				VegeData vegeData = this.factory.vegePool[num];
				if ((int)vegeData.id != num)
				{
					continue;
				}
				num2 = (int)vegeData.colliderId;
			}
			int num3 = 0;
			while (num2 != 0)
			{
				colliderData = this.planetPhysics.GetColliderData(num2);
				colliderData.radius += objSize;
				if (colliderData.ContainsInSphere(pos))
				{
					PlayerAction_Plant.overlap_vege_ids[PlayerAction_Plant._overlappedVegeCount++] = num;
					break;
				}
				num2 = (int)colliderData.link;
				if (++num3 > 32)
				{
					Assert.CannotBeReached();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the selection from scratch every tick. Cursor type 0 selects the single object
	/// under the mouse. Cursor type 1 selects everything in a grid box around the ground point.
	/// </summary>
	public void DetermineRemovePreviews()
	{
		if (!VFInput.onGUI)
		{
			UICursor.SetCursor(ECursor.Remove);
		}
		this.removalPreviews.Clear();
		this.removalVeinIds.Clear();
		this.removalVegeIds.Clear();
		if (this.removalCursorType == 0)
		{
			// A vein under the cursor wins over a vegetable, and a vein slot whose type is None
			// selects nothing.
			if (this.castVeinId > 0 && this.veinRemovalFilter)
			{
				VeinData veinData = this.factory.veinPool[this.castVeinId];
				EVeinType type = veinData.type;
				if (type == EVeinType.None)
				{
					return;
				}
				ModelPreview item = new ModelPreview();
				item.type = EObjectType.Vein;
				item.modelIndex = veinData.modelIndex;
				item.protoId = (int)type;
				// The rotation is read from the vein's GPU instance, while a vegetable keeps its
				// own rotation in its data.
				GPUOBJECT gpuobject = this.planet.factoryModel.gpuiManager.GetObjectRenderer((int)veinData.modelIndex).instPool[veinData.modelId];
				item.pos = veinData.pos;
				item.rot = new Quaternion(gpuobject.rotx, gpuobject.roty, gpuobject.rotz, gpuobject.rotw);
				this.removalPreviews.Add(item);
				this.removalVeinIds.Add(this.castVeinId);
				return;
			}
			else if (this.castVegeId > 0 && this.vegeRemovalFilter)
			{
				VegeData vegeData = this.factory.vegePool[this.castVegeId];
				ModelPreview item2 = new ModelPreview();
				item2.type = EObjectType.Vegetable;
				item2.modelIndex = vegeData.modelIndex;
				item2.protoId = (int)vegeData.protoId;
				item2.pos = vegeData.pos;
				item2.rot = vegeData.rot;
				this.removalPreviews.Add(item2);
				this.removalVegeIds.Add(this.castVegeId);
				return;
			}
		}
		else if (this.removalCursorType == 1)
		{
			Vector4 vector = Vector4.zero;
			if (VFInput._cursorPlusKey.onDown)
			{
				// The box size changes by one per key press and is clamped to 1 through 11.
				this.removalCursorSize++;
			}
			if (VFInput._cursorMinusKey.onDown)
			{
				this.removalCursorSize--;
			}
			if (this.removalCursorSize < 1)
			{
				this.removalCursorSize = 1;
			}
			else if (this.removalCursorSize > 11)
			{
				this.removalCursorSize = 11;
			}
			if (this.castGround)
			{
				vector = this.planetAux.activeGrid.GratboxByCenterSize(this.castGroundPos, this.removalCursorSize);
				if (this.veinRemovalFilter)
				{
					// Search radius and collider growth are both 1.5 times the box size. For
					// example, size 3 uses 4.5 for each.
					this.GetOverlappedVeinsNonAlloc(this.castGroundPos, 1.5f * (float)this.removalCursorSize, 1.5f * (float)this.removalCursorSize);
				}
				if (this.vegeRemovalFilter)
				{
					this.GetOverlappedVegesNonAlloc(this.castGroundPos, 1.5f * (float)this.removalCursorSize, 1.5f * (float)this.removalCursorSize);
				}
				// The counts come from the last call. A list is read only when its filter is on,
				// so its count and ids were filled this tick.
				for (int i = 0; this.veinRemovalFilter && i < PlayerAction_Plant._overlappedVeinCount; i++)
				{
					int num = PlayerAction_Plant.overlap_vein_ids[i];
					if (num > 0)
					{
						VeinData veinData2 = this.factory.veinPool[num];
						// Only objects whose position lies inside the grid box are kept, so the
						// sphere search above just narrows the candidates.
						if (this.planetAux.activeGrid.IsPointInGratbox(veinData2.pos, vector))
						{
							EVeinType type2 = veinData2.type;
							if (type2 != EVeinType.None)
							{
								ModelPreview item3 = new ModelPreview();
								item3.type = EObjectType.Vein;
								item3.modelIndex = veinData2.modelIndex;
								item3.protoId = (int)type2;
								GPUOBJECT gpuobject2 = this.planet.factoryModel.gpuiManager.GetObjectRenderer((int)veinData2.modelIndex).instPool[veinData2.modelId];
								item3.pos = veinData2.pos;
								item3.rot = new Quaternion(gpuobject2.rotx, gpuobject2.roty, gpuobject2.rotz, gpuobject2.rotw);
								this.removalPreviews.Add(item3);
								this.removalVeinIds.Add(num);
							}
						}
					}
				}
				for (int j = 0; this.vegeRemovalFilter && j < PlayerAction_Plant._overlappedVegeCount; j++)
				{
					int num2 = PlayerAction_Plant.overlap_vege_ids[j];
					if (num2 > 0)
					{
						VegeData vegeData2 = this.factory.vegePool[num2];
						if (this.planetAux.activeGrid.IsPointInGratbox(vegeData2.pos, vector))
						{
							ModelPreview item4 = new ModelPreview();
							item4.type = EObjectType.Vegetable;
							item4.modelIndex = vegeData2.modelIndex;
							item4.protoId = (int)vegeData2.protoId;
							item4.pos = vegeData2.pos;
							item4.rot = vegeData2.rot;
							this.removalPreviews.Add(item4);
							this.removalVegeIds.Add(num2);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the gizmo cursor and adds one gizmo per preview. It then disables every pooled slot
	/// from the cursor onward, which hides previews left over from a larger earlier selection.
	/// </summary>
	public void UpdateRemoveGizmos()
	{
		PlayerControlGizmo gizmo = this.player.gizmo;
		gizmo.plantRemovalGizmoCursor = 0;
		for (int i = 0; i < this.removalPreviews.Count; i++)
		{
			ModelPreview gizmo2 = this.removalPreviews[i];
			gizmo.AddPlantRemovalGizmo(gizmo2);
		}
		for (int j = gizmo.plantRemovalGizmoCursor; j < gizmo.plantRemovalGizmoPoolLength; j++)
		{
			gizmo.DisablePlantRemovalModel(j);
		}
	}

	public void RemoveAction()
	{
		int count = this.removalVeinIds.Count;
		int count2 = this.removalVegeIds.Count;
		// The single cursor removes once per press, on the frame the button goes down. The area
		// cursor removes on every tick the button is held.
		if ((VFInput._buildConfirm.onDown && this.removalCursorType == 0) || (VFInput._buildConfirm.pressing && this.removalCursorType == 1))
		{
			for (int i = 0; i < count; i++)
			{
				this.factory.RemoveVeinWithComponents(this.removalVeinIds[i]);
			}
			if (count > 0)
			{
				// Vein groups are recalculated once after all removals, and only if a vein was
				// removed.
				this.factory.RecalculateAllVeinGroups();
			}
			for (int j = 0; j < count2; j++)
			{
				this.factory.RemoveVegeWithComponents(this.removalVegeIds[j]);
			}
		}
	}

	/// <summary>
	/// Order matters. The tool is opened or closed first, so references are set before the raycast.
	/// Removal takes precedence over planting when both modes are set.
	/// </summary>
	public override void GameTick(long timei)
	{
		if (this.DetermineActive())
		{
			this.Open();
		}
		else
		{
			this.Close();
		}
		if (this.active)
		{
			this.UpdateRaycast();
			if (this.removalMode)
			{
				this.DetermineRemovePreviews();
				this.UpdateRemoveGizmos();
				this.RemoveAction();
			}
			else if (this.plantMode)
			{
				this.DeterminePlantPreview();
				this.UpdateCollidersForCursor();
				bool condition = this.CheckPlantCondition();
				this.UpdatePlantPreviewGizmos();
				// Only the held kind is planted. The condition tested this tick gates the confirm,
				// so an unchecked position is never placed.
				if (this.handVeinProtoId > 0)
				{
					if (this.ConfirmVeinPlantOperation(condition))
					{
						this.PlantVeinFinally();
					}
				}
				else if (this.handVegeProtoId > 0 && this.ConfirmVegePlantOperation(condition))
				{
					this.PlantVegeFinally();
				}
			}
		}
		// Checks again after this tick's actions have run, so any change made during the tick
		// closes the tool before Esc handling.
		if (!this.DetermineActive())
		{
			this.Close();
			return;
		}
		this.EscLogic();
	}

	/// <summary>
	/// Closes the tool on cancel, Esc or the build key, but not while moving the mecha in god mode,
	/// and only with the cursor in the screen and off the GUI. The keys are consumed so other
	/// handlers do not also react to them this tick.
	/// </summary>
	public void EscLogic()
	{
		if (this.active)
		{
			bool flag = !VFInput._godModeMechaMove;
			bool flag2 = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey;
			bool flag3 = !VFInput.onGUI && VFInput.inScreen;
			if (flag && flag2 && flag3)
			{
				VFInput.UseBuildKey();
				VFInput.UseEscape();
				VFInput.UseMouseRight();
				this.Close();
			}
		}
	}

	public bool plantMode;

	public bool castTerrain;

	public bool castPlatform;

	public bool castGround;

	public Vector3 castGroundPos = Vector3.zero;

	public Vector3 castGroundPosSnapped = Vector3.zero;

	public bool removalMode;

	public int castVeinId;

	public int castVegeId;

	/// <summary>
	/// 0 selects the single object under the cursor, and 1 selects by grid box. Any other value
	/// selects nothing.
	/// </summary>
	public int removalCursorType;

	public Vector3 castObjectPos;

	public List<ModelPreview> removalPreviews;

	public List<int> removalVeinIds;

	public List<int> removalVegeIds;

	public bool veinRandomRot = true;

	/// <summary>
	/// Amount given to each newly planted vein, clamped when used.
	/// </summary>
	public int veinAmount = 200000;

	/// <summary>
	/// Grid box size for area removal, kept between 1 and 11.
	/// </summary>
	public int removalCursorSize = 3;

	public bool veinRemovalFilter = true;

	public bool vegeRemovalFilter = true;

	public GameData gameData;

	public PlanetData planet;

	public PlanetFactory factory;

	public FactoryModel factoryModel;

	public NearColliderLogic nearcdLogic;

	public PlanetPhysics planetPhysics;

	public PlanetAuxData planetAux;

	public ModelPreview handPlantPreview;

	/// <summary>
	/// Shared scratch buffer for the overlap tests, where only whether any collider is found is
	/// used.
	/// </summary>
	protected static Collider[] _tmp_cols = new Collider[8];

	/// <summary>
	/// Shared id buffers of 1024 entries, reused and cleared by each query. They are treated as
	/// zero-terminated by the vegetable scans in CheckPlantCondition.
	/// </summary>
	protected static int[] overlap_vein_ids = new int[1024];

	protected static int[] overlap_vege_ids = new int[1024];

	/// <summary>
	/// Number of valid entries at the front of the matching id buffer after the last overlap query.
	/// </summary>
	protected static int _overlappedVeinCount = 0;

	protected static int _overlappedVegeCount = 0;
}
