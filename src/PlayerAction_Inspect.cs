/*
 * Tracks what the player's cursor is over, what object is being inspected, and runs the
 * cursor-driven shortcuts on those objects. Each tick, GameTick clears the public hovering fields
 * and refills them from the space collider and the planet raycast. It also handles copying and
 * pasting building settings, picking a building into hand, hold-to-construct on prebuilds and
 * drag-style fast item transfer. At the end of the tick it rechecks the inspected object against
 * its pool slot and select range. Apart from one reset in GameTick, inspectType and inspectId
 * change only through SetInspectee and InspectNothing, and both raise onInspecteeChange. Init
 * subscribes to the player's kill event and Free unsubscribes, so the two must be called in pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAction_Inspect : PlayerAction
{
	/// <summary>
	/// Read together with inspectId: an inspectId of 0 means nothing is inspected, and then the
	/// type is reset to Entity.
	/// </summary>
	public EObjectType inspectType
	{
		get;
		private set;
	}

	public int inspectId
	{
		get;
		private set;
	}

	/// <summary>
	/// Raised in GameTick only when a fast fill-in on the inspected entity actually moved items.
	/// </summary>
	public event Action onFastFillIn;

	/// <summary>
	/// Raised in GameTick only when a fast take-out from the inspected entity returned at least one
	/// positive item count.
	/// </summary>
	public event Action onFastTakeOut;

	/// <summary>
	/// Resets the static building clipboard and the fast-transfer and hold timers. It then hooks
	/// OnPlayerKilled so that death clears inspection and construct progress.
	/// </summary>
	public override void Init(Player _player)
	{
		base.Init(_player);
		// clipboard is a static member, so this reset is seen by every user of BuildingParameters,
		// not only by this action.
		BuildingParameters.clipboard = BuildingParameters.zero;
		this.fastTransferring = false;
		this.fastTransferType = 0;
		this.fastTakeOut = false;
		this.fastFillIn = false;
		this.lmbPressingTime = 0.0;
		this.player.onPlayerKilled += this.OnPlayerKilled;
	}

	/// <summary>
	/// Mirrors Init and also zeroes manualConstructProgress. The unsubscribe keeps OnPlayerKilled
	/// from firing on a freed action.
	/// </summary>
	public override void Free()
	{
		base.Free();
		BuildingParameters.clipboard = BuildingParameters.zero;
		this.fastTransferring = false;
		this.fastTransferType = 0;
		this.fastTakeOut = false;
		this.fastFillIn = false;
		this.lmbPressingTime = 0.0;
		this.manualConstructProgress = 0f;
		this.player.onPlayerKilled -= this.OnPlayerKilled;
	}

	/// <summary>
	/// Resolves the id through its pool and then checks the player's distance against the object's
	/// select distance. When the object is out of range, nothing changes and no event fires, so an
	/// earlier inspectee stays selected.
	/// </summary>
	public void SetInspectee(EObjectType objType, int objId)
	{
		if (objId == 0)
		{
			this.InspectNothing();
			return;
		}
		if (this.player.factory == null)
		{
			this.InspectNothing();
			return;
		}
		// A pool slot's stored id replaces the given id, so a slot whose stored id is 0 ends in
		// InspectNothing below. Prebuild and other types are not remapped here.
		if (objType == EObjectType.Entity)
		{
			objId = this.player.factory.entityPool[objId].id;
		}
		if (objType == EObjectType.Craft)
		{
			objId = this.player.factory.craftPool[objId].id;
		}
		if (objType == EObjectType.Vegetable)
		{
			objId = this.player.factory.vegePool[objId].id;
		}
		if (objType == EObjectType.Vein)
		{
			objId = this.player.factory.veinPool[objId].id;
		}
		if (objType == EObjectType.Enemy)
		{
			objId = this.player.factory.enemyPool[objId].id;
		}
		if (objId == 0)
		{
			this.InspectNothing();
			return;
		}
		Vector3 objectPos = this.GetObjectPos(objType, objId);
		float objectSelectDistance = this.GetObjectSelectDistance(objType, objId);
		// Squared lengths avoid a square root. With the default select distance of 35, the squared
		// distance is compared against 1225.
		if ((this.player.position - objectPos).sqrMagnitude <= objectSelectDistance * objectSelectDistance)
		{
			// The click sound plays only when switching to a different entity, not when the same
			// entity is chosen again.
			if (objType != this.inspectType || objId != this.inspectId)
			{
				if (objType == EObjectType.Entity && objId != 0)
				{
					VFAudio.Create("ui-click-0", null, Vector3.zero, true, 2, -1, -1L);
				}
			}
			this.inspectType = objType;
			this.inspectId = objId;
            // The delegate is copied to a local before the null check, so the check and the call
            // use the same subscriber list.
            var onInspecteeChange = this.onInspecteeChange;
			if (onInspecteeChange != null)
			{
				onInspecteeChange(this.inspectType, this.inspectId);
			}
		}
	}

	/// <summary>
	/// Sets the "nothing" state of Entity with id 0 and always notifies listeners, even when
	/// nothing was inspected before.
	/// </summary>
	public void InspectNothing()
	{
		this.inspectType = EObjectType.Entity;
		this.inspectId = 0;
        var onInspecteeChange = this.onInspecteeChange;
		if (onInspecteeChange != null)
		{
			onInspecteeChange(this.inspectType, this.inspectId);
		}
	}

	/// <summary>
	/// Returns Vector3.zero for id 0, for a missing factory and for types with no branch here, such
	/// as Ruin. Callers therefore measure those against the origin.
	/// </summary>
	public Vector3 GetObjectPos(EObjectType objType, int objid)
	{
		if (objid == 0)
		{
			return Vector3.zero;
		}
		if (this.player.factory == null)
		{
			return Vector3.zero;
		}
		if (objType == EObjectType.Entity)
		{
			return this.player.factory.entityPool[objid].pos;
		}
		if (objType == EObjectType.Prebuild)
		{
			return this.player.factory.prebuildPool[objid].pos;
		}
		if (objType == EObjectType.Craft)
		{
			// Craft and enemy positions are stored in another type and are cast to Vector3 here.
			return (Vector3)this.player.factory.craftPool[objid].pos;
		}
		if (objType == EObjectType.Vegetable)
		{
			return this.player.factory.vegePool[objid].pos;
		}
		if (objType == EObjectType.Vein)
		{
			return this.player.factory.veinPool[objid].pos;
		}
		if (objType == EObjectType.Enemy)
		{
			return (Vector3)this.player.factory.enemyPool[objid].pos;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Entities and prebuilds use the selectDistance of their item prefab, or 35 when the proto
	/// lookup fails. Enemies get 600, and every other type gets 35. Returns 0 for id 0 or a missing
	/// factory, so only a player exactly at the position would pass a range check.
	/// </summary>
	public float GetObjectSelectDistance(EObjectType objType, int objid)
	{
		if (objid == 0)
		{
			return 0f;
		}
		if (this.player.factory == null)
		{
			return 0f;
		}
		if (objType == EObjectType.Entity)
		{
			ItemProto itemProto = LDB.items.Select((int)this.player.factory.entityPool[objid].protoId);
			if (itemProto == null)
			{
				return 35f;
			}
			return itemProto.prefabDesc.selectDistance;
		}
		else
		{
			if (objType == EObjectType.Prebuild)
			{
				ItemProto itemProto2 = LDB.items.Select((int)this.player.factory.prebuildPool[objid].protoId);
				if (itemProto2 == null)
				{
					return 35f;
				}
				return itemProto2.prefabDesc.selectDistance;
			}
			else
			{
				if (objType == EObjectType.Craft)
				{
					return 35f;
				}
				if (objType == EObjectType.Vegetable)
				{
					return 35f;
				}
				if (objType == EObjectType.Vein)
				{
					return 35f;
				}
				if (objType == EObjectType.Enemy)
				{
					return 600f;
				}
				return 35f;
			}
		}
	}

	public event Action<EObjectType, int> onInspecteeChange;

	public event Action<int> onDoodadClicked;

	/// <summary>
	/// The three Notify methods clear inspection only when they name the current, non-zero
	/// inspectee. Events for any other object are ignored.
	/// </summary>
	public void NotifyObjectUpgrade(EObjectType objType, int objId)
	{
		if (this.inspectType == objType && this.inspectId == objId && this.inspectId != 0)
		{
			this.InspectNothing();
		}
	}

	public void NotifyObjectDismantle(EObjectType objType, int objId)
	{
		if (this.inspectType == objType && this.inspectId == objId && this.inspectId != 0)
		{
			this.InspectNothing();
		}
	}

	public void NotifyObjectKill(EObjectType objType, int objId)
	{
		if (this.inspectType == objType && this.inspectId == objId && this.inspectId != 0)
		{
			this.InspectNothing();
		}
	}

	/// <summary>
	/// Forwards a doodad proto id to onDoodadClicked subscribers. GameTick calls it when the cursor
	/// hits a CosmicMessageSimulator.
	/// </summary>
	public void NotifyOnDoodadClicked(int doodadId)
	{
        var onDoodadClicked = this.onDoodadClicked;
		if (onDoodadClicked != null)
		{
			onDoodadClicked(doodadId);
		}
	}

	/// <summary>
	/// Called through the onPlayerKilled subscription made in Init.
	/// </summary>
	public void OnPlayerKilled()
	{
		this.InspectNothing();
		this.lmbPressingTime = 0.0;
		this.manualConstructProgress = 0f;
	}

	/// <summary>
	/// Runs in three phases: space-side hovering and doodad clicks, then planet-side hovering and
	/// shortcuts, then revalidation of the inspectee. When the player is off a planet or dead, the
	/// planet phases are replaced by InspectNothing.
	/// </summary>
	public override void GameTick(long timei)
	{
		// Hover fields are cleared at the start of each tick, so they only ever reflect this
		// tick's raycast.
		this.hoveringEntityId = 0;
		this.hoveringEnemyId = 0;
		this.hoveringEnemyClusterId = 0;
		this.hoveringEnemyFormId = 0;
		this.hoveringEnemyPortId = 0;
		this.hoveringEnemyAstroId = 0;
		this.hoveringTooFar = false;
		// Keeps last tick's prebuild so that hold-to-construct can require the same prebuild on
		// consecutive ticks. The prebuild's model state is turned off before the hover is
		// recomputed.
		this.lastHoveredPrebuild = this.hoveringPrebuildId;
		if (this.hoveringPrebuildId != 0)
		{
			if (this.player.factory != null)
			{
				this.player.factory.AlterPrebuildModelState(this.hoveringPrebuildId, false);
			}
			this.hoveringPrebuildId = 0;
		}
		PlanetFactory factory = this.player.factory;
		if (this.player.isAlive && GameMain.data.guideComplete)
		{
			// flag gates space hovering and doodad clicks: there must be no split dialog, no GUI
			// under the cursor, a focused window and no blueprint mode.
			bool flag = !UIGridSplit.opened && !VFInput.onGUI && VFInput.inScreen && Application.isFocused && !VFInput.inCombatScreenGUI && this.player.controller.actionBuild.blueprintMode == EBlueprintMode.None;
			if (flag)
			{
				SpaceSector spaceSector = this.controller.gameData.spaceSector;
				SectorPhysics physics = (spaceSector != null) ? spaceSector.physics : null;
				if (physics != null)
				{
					SpaceColliderLogic spaceColliderLogic = physics.spaceColliderLogic;
					if (spaceColliderLogic.cursorCastAllCount > 0)
					{
						// Only the first space cursor hit is considered. An enemy counts only if
						// its pool slot still holds that id.
						RaycastData raycastData = spaceColliderLogic.cursorCastAll[0];
						if (raycastData.objType == EObjectType.Enemy && raycastData.objId > 0)
						{
							ref EnemyData ptr = ref spaceSector.enemyPool[raycastData.objId];
							if (ptr.id == raycastData.objId)
							{
								this.hoveringEnemyId = ptr.id;
								this.hoveringEnemyAstroId = ptr.originAstroId;
								if (this.hoveringEnemyId > 0)
								{
									this.player.gizmo.SetMouseOverTarget(EObjectType.Enemy, this.hoveringEnemyAstroId, this.hoveringEnemyId, 0, 0, 0);
								}
							}
						}
					}
					if (spaceColliderLogic.castEnemyhiveIndex >= 0)
					{
						// The hive index is shifted by one so that 0 can mean "no cluster". The
						// astro id gets an offset of 1000000; for example, hive index 2 gives
						// cluster 3 and astro id 1000002.
						this.hoveringEnemyClusterId = spaceColliderLogic.castEnemyhiveIndex + 1;
						this.hoveringEnemyFormId = spaceColliderLogic.castEnemyFormId;
						this.hoveringEnemyPortId = spaceColliderLogic.castEnemyPortId;
						this.hoveringEnemyAstroId = spaceColliderLogic.castEnemyhiveIndex + 1000000;
						if (this.hoveringEnemyClusterId > 0)
						{
							this.player.gizmo.SetMouseOverTarget(EObjectType.Enemy, this.hoveringEnemyAstroId, 0, this.hoveringEnemyClusterId, this.hoveringEnemyFormId, this.hoveringEnemyPortId);
						}
					}
				}
			}
			// Doodad clicks are checked only off-planet (factory null), on the frame rtsConfirm
			// goes down, and only while the local star is the birth star.
			if (factory == null && VFInput.rtsConfirm.onDown && GameMain.data.localStar != null && GameMain.data.localStar.id == GameMain.data.galaxy.birthStarId && flag)
			{
				Ray ray;
				if (VFInput.inCombatScreenGUI)
				{
					Vector3 worldPosition = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
					Vector3 position2 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(worldPosition);
					ray = GameCamera.main.ScreenPointToRay(position2);
				}
				else
				{
					ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				}
				RaycastHit raycastHit;
				// Casts up to 1000 units against layer mask 1, which in Unity is the Default layer
				// only.
				if (Physics.Raycast(ray, out raycastHit, 1000f, 1))
				{
					CosmicMessageSimulator component = raycastHit.collider.GetComponent<CosmicMessageSimulator>();
					if (component != null)
					{
						this.NotifyOnDoodadClicked(component.messageData.doodadProtoId);
					}
				}
			}
		}
		// Planet-side work needs a planet command, a raycast, a factory, no running guide and a
		// live player. Otherwise inspection is cleared every tick.
		if (!this.controller.cmd.onPlanet || this.controller.cmd.raycast == null || factory == null || this.controller.gameData.guideRunning || !this.player.isAlive)
		{
			this.InspectNothing();
			return;
		}
		// flag2 gates all planet shortcuts: no pick mode, no active build tool, build-ready or
		// globe view, no text input or GUI under the cursor, and not in combat.
		bool flag2 = !this.controller.inPickMode && this.controller.actionBuild.activeTool == null && (VFInput.readyToBuild || UIGame.viewMode == EViewMode.Globe) && (!VFInput.inputing && !UIGridSplit.opened && !VFInput.onGUI && VFInput.inScreen && Application.isFocused) && !this.player.combatState;
		if (flag2)
		{
			bool flag3 = false;
			RaycastLogic raycast = this.controller.cmd.raycast;
			// In this block num is the entity id, num2 the prebuild id, id the vegetation id and
			// id2 the vein id. num3 to num6 hold their proto or vein types.
			int num = raycast.castEntity.id;
			int num2 = raycast.castPrebuild.id;
			int id = raycast.castVege.id;
			int id2 = raycast.castVein.id;
			int num3 = (int)raycast.castEntity.protoId;
			int num4 = (int)raycast.castPrebuild.protoId;
			int num5 = (int)raycast.castVege.protoId;
			int num6 = (int)raycast.castVein.type;
			// The none tool reports one signed id: positive for an entity, negative for a
			// prebuild. For example, castObjectId -7 gives num 0 and num2 7.
			if (this.controller.actionBuild.noneTool.active)
			{
				num = this.controller.actionBuild.noneTool.castObjectId;
				num2 = -this.controller.actionBuild.noneTool.castObjectId;
				if (num < 0)
				{
					num = 0;
					num3 = 0;
				}
				if (num2 < 0)
				{
					num2 = 0;
					num4 = 0;
				}
				if (num > 0)
				{
					num3 = (int)factory.entityPool[num].protoId;
				}
				if (num2 > 0)
				{
					num4 = (int)factory.prebuildPool[num2].protoId;
				}
			}
			// An id whose proto is 0 is dropped, so later code can treat num > 0 as a real entity
			// and num2 > 0 as a real prebuild.
			if (num3 == 0)
			{
				num = 0;
			}
			if (num4 == 0)
			{
				num2 = 0;
			}
			int id4 = raycast.castEnemy.id;
			int protoId = (int)raycast.castEnemy.protoId;
			int originAstroId = raycast.castEnemy.originAstroId;
			// An enemy with proto 0 is dropped, so id4 > 0 later means a real enemy hit.
			if (protoId == 0)
			{
				id4 = 0;
				originAstroId = 0;
			}
			if (num > 0)
			{
				// While the build action is active, hovering is recorded only with an empty hand,
				// so hover highlights do not compete with placement.
				if (this.controller.actionBuild.active)
				{
					if (this.player.inhandItemId == 0)
					{
						this.hoveringEntityId = num;
					}
				}
				else
				{
					this.hoveringEntityId = num;
				}
				// Hovering a belt entity highlights its belt through cargoTraffic.
				int beltId = factory.entityPool[num].beltId;
				if (beltId > 0)
				{
					factory.cargoTraffic.SetBeltSelected(beltId);
				}
			}
			if (num2 > 0)
			{
				if (this.controller.actionBuild.active)
				{
					if (this.player.inhandItemId == 0)
					{
						this.hoveringPrebuildId = num2;
					}
				}
				else
				{
					this.hoveringPrebuildId = num2;
				}
				PrebuildData prebuildData = factory.prebuildPool[this.hoveringPrebuildId];
				ModelProto modelProto = LDB.models.Select((int)prebuildData.modelIndex);
				// A destroyed, non-inserter prebuild is shown while hovered. The top of the next
				// tick switches that state off again.
				if (factory.prebuildPool[this.hoveringPrebuildId].isDestroyed && !modelProto.prefabDesc.isInserter)
				{
					factory.AlterPrebuildModelState(this.hoveringPrebuildId, true);
				}
			}
			else if (this.hoveringPrebuildId > 0)
			{
				if (factory.prebuildPool[this.hoveringPrebuildId].isDestroyed)
				{
					factory.AlterPrebuildModelState(this.hoveringPrebuildId, false);
					this.hoveringPrebuildId = 0;
				}
			}
			if (UIGridSplit.opened)
			{
				this.hoveringEntityId = 0;
				this.hoveringTooFar = false;
			}
			if (this.hoveringEntityId > 0)
			{
				// hoveringTooFar is only ever set to true in this tick; the reset at the top of
				// the tick supplies the false case.
				Vector3 objectPos = this.GetObjectPos(EObjectType.Entity, this.hoveringEntityId);
				float objectSelectDistance = this.GetObjectSelectDistance(EObjectType.Entity, this.hoveringEntityId);
				Vector3 a = this.player.position - objectPos;
				if (a.sqrMagnitude > objectSelectDistance * objectSelectDistance)
				{
					this.hoveringTooFar = true;
				}
			}
			if (this.hoveringPrebuildId > 0)
			{
				Vector3 objectPos2 = this.GetObjectPos(EObjectType.Prebuild, this.hoveringPrebuildId);
				float objectSelectDistance2 = this.GetObjectSelectDistance(EObjectType.Prebuild, this.hoveringPrebuildId);
				Vector3 a = this.player.position - objectPos2;
				if (a.sqrMagnitude > objectSelectDistance2 * objectSelectDistance2)
				{
					this.hoveringPrebuildTooFar = true;
				}
				else
				{
					this.hoveringPrebuildTooFar = false;
				}
				// Prebuild state: enough items means the package holds at least itemRequired of
				// the prebuild's proto. Support means no destroyed prebuild lies under it, and the
				// factory query takes the prebuild id negated.
				this.hasEnoughItem = factory.prebuildPool[num2].itemRequired <= this.player.package.GetItemCount(num4);
				this.hasSupport = !factory.HasDestroyedPrebuildUnder(-num2);
			}
			else
			{
				this.hoveringPrebuildTooFar = false;
			}
			if (id4 > 0)
			{
				if (this.controller.actionBuild.active)
				{
					if (this.player.inhandItemId == 0)
					{
						this.hoveringEnemyId = id4;
						this.hoveringEnemyAstroId = originAstroId;
					}
				}
				else
				{
					this.hoveringEnemyId = id4;
					this.hoveringEnemyAstroId = originAstroId;
				}
			}
			if (raycast.castEnemyBaseId > 0)
			{
				this.hoveringEnemyClusterId = raycast.castEnemyBaseId;
				this.hoveringEnemyFormId = raycast.castEnemyFormId;
				this.hoveringEnemyAstroId = raycast.planet.astroId;
			}
			// Copy priority is the hovered entity, then the hovered prebuild, then the inspected
			// entity when no enemy is hovered. A hovered target out of range plays an error sound
			// instead.
			if (VFInput._copyKey)
			{
				if (!VFInput.onGUIOperate && num > 0)
				{
					Vector3 objectPos3 = this.GetObjectPos(EObjectType.Entity, num);
					float objectSelectDistance3 = this.GetObjectSelectDistance(EObjectType.Entity, num);
					Vector3 a = this.player.position - objectPos3;
					if (a.sqrMagnitude <= objectSelectDistance3 * objectSelectDistance3)
					{
						factory.CopyBuildingSetting(num);
					}
					else
					{
						VFAudio.Create("ui-error", null, Vector3.zero, true, 7, -1, -1L);
					}
				}
				else if (!VFInput.onGUIOperate && num2 > 0)
				{
					Vector3 objectPos4 = this.GetObjectPos(EObjectType.Prebuild, num2);
					float objectSelectDistance4 = this.GetObjectSelectDistance(EObjectType.Prebuild, num2);
					Vector3 a = this.player.position - objectPos4;
					if (a.sqrMagnitude <= objectSelectDistance4 * objectSelectDistance4)
					{
						// A negated id marks a prebuild to CopyBuildingSetting and
						// PasteBuildingSetting, the same sign rule GetItemProto uses.
						factory.CopyBuildingSetting(-num2);
					}
					else
					{
						VFAudio.Create("ui-error", null, Vector3.zero, true, 7, -1, -1L);
					}
				}
				else if (id4 <= 0 && this.inspectType == EObjectType.Entity && this.inspectId > 0)
				{
					factory.CopyBuildingSetting(this.inspectId);
				}
			}
			else if (VFInput._pasteKey)
			{
				// Paste follows the same target priority and range rules as copy.
				if (!VFInput.onGUIOperate && num > 0)
				{
					Vector3 objectPos5 = this.GetObjectPos(EObjectType.Entity, num);
					float objectSelectDistance5 = this.GetObjectSelectDistance(EObjectType.Entity, num);
					Vector3 a = this.player.position - objectPos5;
					if (a.sqrMagnitude <= objectSelectDistance5 * objectSelectDistance5)
					{
						factory.PasteBuildingSetting(num);
					}
					else
					{
						VFAudio.Create("ui-error", null, Vector3.zero, true, 7, -1, -1L);
					}
				}
				else if (!VFInput.onGUIOperate && num2 > 0)
				{
					Vector3 objectPos6 = this.GetObjectPos(EObjectType.Prebuild, num2);
					float objectSelectDistance6 = this.GetObjectSelectDistance(EObjectType.Prebuild, num2);
					Vector3 a = this.player.position - objectPos6;
					if (a.sqrMagnitude <= objectSelectDistance6 * objectSelectDistance6)
					{
						factory.PasteBuildingSetting(-num2);
					}
					else
					{
						VFAudio.Create("ui-error", null, Vector3.zero, true, 7, -1, -1L);
					}
				}
				else if (id4 <= 0 && this.inspectType == EObjectType.Entity && this.inspectId > 0)
				{
					factory.PasteBuildingSetting(this.inspectId);
				}
			}
			// Puts one of two items in hand depending on whether the vein is oil, then switches
			// the command to Build. Any held item is cleared first.
			if (VFInput.miningMachineKey && raycast.castVein.id > 0 && VFInput.readyToBuild)
			{
				int stackCount = (raycast.castVein.type == EVeinType.Oil) ? 2307 : 2301;
				if (this.player.inhandItemId > 0)
				{
					this.player.SetHandItems(0, 0, 0);
				}
				this.player.SetHandItems(stackCount, 0, 0);
				this.controller.cmd.type = ECommand.Build;
			}
			// Cursor text starts with the prebuild's item name. Each failed condition (items,
			// support, nearby enemy building) appends its own localized key, while being out of
			// range appends only the distance key.
			if (this.controller.actionBuild.active)
			{
				if (num <= 0 && num2 > 0)
				{
					ItemProto itemProto = LDB.items.Select(num4);
					if (itemProto != null)
					{
						this.controller.actionBuild.model.cursorText = itemProto.name + Localization.Translate("复制建筑");
						if (!this.hoveringPrebuildTooFar)
						{
							bool flag4 = factory.HasEnemyBuildingNear(-num2);
							if (this.hasEnoughItem && this.hasSupport && !flag4)
							{
								this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造");
							}
							if (!this.hasEnoughItem)
							{
								this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造物品不足");
							}
							if (!this.hasSupport)
							{
								this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造需要支撑");
							}
							if (flag4)
							{
								this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造黑雾太近");
							}
						}
						else
						{
							this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造距离太远");
						}
					}
				}
			}
			else if (num2 > 0 && !this.controller.actionPlant.active)
			{
				ItemProto itemProto2 = LDB.items.Select(num4);
				if (itemProto2 != null)
				{
					this.controller.actionBuild.model.cursorText = itemProto2.name + Localization.Translate("复制建筑");
					if (!this.hoveringPrebuildTooFar)
					{
						bool flag5 = factory.HasEnemyBuildingNear(-num2);
						if (this.hasEnoughItem && this.hasSupport && !flag5)
						{
							this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造");
						}
						if (!this.hasEnoughItem)
						{
							this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造物品不足");
						}
						if (!this.hasSupport)
						{
							this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造需要支撑");
						}
						if (flag5)
						{
							this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造黑雾太近");
						}
					}
					else
					{
						this.controller.actionBuild.model.cursorText += Localization.Translate("立即建造距离太远");
					}
				}
			}
			// Opening a panel inspects the first hit in this order: entity, craft, vein,
			// vegetation, enemy. The mouse click is then consumed so it does not fall through to
			// other actions.
			if (VFInput._openBuildingPanel && !VFInput.copyBuildingAndBuildingPanelConflict && !this.controller.actionPlant.active)
			{
				if (num > 0)
				{
					this.SetInspectee(EObjectType.Entity, num);
					VFInput.UseMouseLeft();
				}
				else if (raycast.castCraft.id > 0)
				{
					this.SetInspectee(EObjectType.Craft, raycast.castCraft.id);
					VFInput.UseMouseLeft();
				}
				else if (raycast.castVein.id > 0)
				{
					this.SetInspectee(EObjectType.Vein, raycast.castVein.id);
					VFInput.UseMouseLeft();
				}
				else if (raycast.castVege.id > 0)
				{
					this.SetInspectee(EObjectType.Vegetable, raycast.castVege.id);
					VFInput.UseMouseLeft();
				}
				else if (raycast.castEnemy.id > 0)
				{
					this.SetInspectee(EObjectType.Enemy, raycast.castEnemy.id);
					VFInput.UseMouseLeft();
				}
			}
			else if (VFInput._copyBuilding && !this.controller.actionPlant.active)
			{
				// Picks the hovered entity, or else the prebuild, into hand. Its settings are
				// copied into BuildingParameters.template, with the prebuild id negated, and the
				// build action is told the template changed.
				if (VFInput.readyToBuild)
				{
					if (num > 0)
					{
						if (this.player.inhandItemId > 0)
						{
							this.player.SetHandItems(0, 0, 0);
						}
						this.player.SetHandItems(num3, 0, 0);
						this.controller.cmd.type = ECommand.Build;
						VFInput.UseMouseLeft();
						VFInput.ResetAllAxes();
						BuildingParameters.template.CopyFromFactoryObject(num, factory, true, false);
						this.controller.actionBuild.NotifyTemplateChange();
					}
					else if (num2 > 0)
					{
						if (this.player.inhandItemId > 0)
						{
							this.player.SetHandItems(0, 0, 0);
						}
						this.player.SetHandItems(num4, 0, 0);
						this.controller.cmd.type = ECommand.Build;
						VFInput.UseMouseLeft();
						VFInput.ResetAllAxes();
						BuildingParameters.template.CopyFromFactoryObject(-num2, factory, true, false);
						this.controller.actionBuild.NotifyTemplateChange();
					}
				}
				// In sandbox mode, picking a plant takes the hovered vegetation, skipping proto
				// 9999, or else the vein type.
				if (VFInput.readyToPlant && GameMain.sandboxToolsEnabled)
				{
					if (id > 0 && num5 != 9999)
					{
						this.controller.cmd.type = ECommand.Plant;
						VFInput.UseMouseLeft();
						VFInput.ResetAllAxes();
						this.controller.actionPlant.SetHandVege(num5);
					}
					else if (id2 > 0)
					{
						this.controller.cmd.type = ECommand.Plant;
						VFInput.UseMouseLeft();
						VFInput.ResetAllAxes();
						this.controller.actionPlant.SetHandVein(num6);
					}
				}
			}
			// On the press-down frame, a fast transfer starts if the entity is in range. It
			// remembers the entity's grade-1 item id and chooses fill-in when the hand holds items
			// or take-out when the hand is empty. Out of range, the ban cursor is shown instead.
			if (VFInput._fastTransferWithEntityDown && !VFInput.onGUIOperate && num > 0)
			{
				Vector3 objectPos7 = this.GetObjectPos(EObjectType.Entity, num);
				float objectSelectDistance7 = this.GetObjectSelectDistance(EObjectType.Entity, num);
				Vector3 a = this.player.position - objectPos7;
				if (a.sqrMagnitude <= objectSelectDistance7 * objectSelectDistance7)
				{
					this.fastTransferring = true;
					ItemProto itemProto3 = LDB.items.Select((int)factory.entityPool[num].protoId);
					if (itemProto3 != null)
					{
						itemProto3 = itemProto3.GetGradeItem(1);
					}
					this.fastTransferType = ((itemProto3 != null) ? itemProto3.ID : 0);
					if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
					{
						this.fastFillIn = true;
					}
					else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
					{
						this.fastTakeOut = true;
					}
				}
				else
				{
					flag3 = true;
				}
			}
			// Hold-to-construct needs the same prebuild as last tick, in range, with support,
			// enough items and no enemy building near. Any break resets the timer.
			if (VFInput.instantConstruct && !this.controller.actionPlant.active)
			{
				if (num2 > 0 && !this.hoveringPrebuildTooFar && this.hasSupport && this.hasEnoughItem && this.lastHoveredPrebuild == this.hoveringPrebuildId && !factory.HasEnemyBuildingNear(-num2))
				{
					// Requests one sixtieth of instantBuildEnergy times the reactor ratio each
					// tick. QueryEnergy returns the energy drawn (num12) and a supply ratio
					// (num13), and the timer advances by one sixtieth of num13. At full supply it
					// takes about 39 ticks to reach 0.65; at half supply it takes about twice as
					// long.
					double num10 = this.player.mecha.reactorPowerConsRatio;
					double num11 = this.player.mecha.instantBuildEnergy * num10 * 0.01666666753590107;
					double num12;
					float num13;
					this.player.mecha.QueryEnergy(num11, out num12, out num13);
					this.lmbPressingTime += 0.016666666666666666 * (double)num13;
					this.player.mecha.coreEnergy -= num12;
					this.player.mecha.MarkEnergyChange(15, -num11);
					if (this.lmbPressingTime >= 0.65)
					{
						// The prebuild slot is checked again before the items are taken from the
						// package and BuildFinally runs. The timer resets whether or not the build
						// happened.
						PrebuildData prebuildData2 = factory.prebuildPool[num2];
						if (prebuildData2.id != 0)
						{
							int count = (int)prebuildData2.protoId;
							int itemCount = (int)prebuildData2.itemRequired;
							int a2;
							this.player.package.TakeTailItems(ref count, ref itemCount, out a2, false);
							factory.BuildFinally(this.player, num2, true, true);
						}
						this.lmbPressingTime = 0.0;
					}
				}
				else
				{
					this.lmbPressingTime = 0.0;
				}
			}
			else
			{
				this.lmbPressingTime = 0.0;
			}
			// Maps the hold time to a 0–1 range: anything under 0.15 gives 0, 0.4 gives 0.5, and
			// 0.65 gives 1.
			this.manualConstructProgress = Mathf.Clamp01((float)((this.lmbPressingTime - 0.15) / 0.5));
			// While the key is held, each entity the cursor passes over gets the same transfer.
			// This happens only if its grade-1 item id matches the one recorded on press-down; a
			// mismatch or being out of range shows the ban cursor.
			if (VFInput._fastTransferWithEntityPress)
			{
				if (!VFInput.onGUIOperate && num > 0 && this.fastTransferring)
				{
					ItemProto itemProto4 = LDB.items.Select((int)factory.entityPool[num].protoId);
					if (itemProto4 != null)
					{
						itemProto4 = itemProto4.GetGradeItem(1);
					}
					int num14 = (itemProto4 != null) ? itemProto4.ID : 0;
					if (num14 == this.fastTransferType)
					{
						Vector3 objectPos8 = this.GetObjectPos(EObjectType.Entity, num);
						float objectSelectDistance8 = this.GetObjectSelectDistance(EObjectType.Entity, num);
						Vector3 a = this.player.position - objectPos8;
						if (a.sqrMagnitude <= objectSelectDistance8 * objectSelectDistance8)
						{
							if (this.fastFillIn)
							{
								ItemBundle itemBundle;
								factory.EntityFastFillIn(num, false, out itemBundle);
								if (itemBundle.items.Count > 0)
								{
									VFAudio.Create("transfer-item", null, Vector3.zero, true, 3, -1, -1L);
								}
								UIItemup.ForceResetAllGets();
							}
							else if (this.fastTakeOut)
							{
								// Entities with a tank pass false, and for them no item popups or
								// sounds play here.
								bool flag6 = true;
								if (factory.entityPool[num].tankId > 0)
								{
									flag6 = false;
								}
								ItemBundle itemBundle2;
								bool flag7;
								factory.EntityFastTakeOut(num, flag6, out itemBundle2, out flag7);
								if (flag6)
								{
									bool flag8 = false;
									foreach (KeyValuePair<int, int> keyValuePair in itemBundle2.items)
									{
										if (keyValuePair.Value > 0)
										{
											UIItemup.Up(keyValuePair.Key, keyValuePair.Value);
											flag8 = true;
										}
									}
									if (flag8)
									{
										VFAudio.Create("transfer-item", null, Vector3.zero, true, 3, -1, -1L);
									}
									if (flag7)
									{
										VFAudio.Create("ui-error", null, Vector3.zero, true, 7, -1, -1L);
									}
								}
							}
						}
						else
						{
							flag3 = true;
						}
					}
					else
					{
						flag3 = true;
					}
				}
			}
			else
			{
				// Releasing the key ends the drag transfer, so the next press-down has to choose a
				// mode again.
				this.fastTransferring = false;
				this.fastTransferType = 0;
				this.fastTakeOut = false;
				this.fastFillIn = false;
			}
			// The ban cursor takes priority over the transfer cursor.
			if (flag3)
			{
				UICursor.SetCursor(ECursor.Ban);
			}
			else if (this.fastTransferring)
			{
				UICursor.SetCursor(ECursor.Transfer);
			}
		}
		// Leaving the flag2 state drops any partial hold, so the construct progress does not stay
		// visible.
		if (!flag2 && this.lmbPressingTime != 0.0)
		{
			this.lmbPressingTime = 0.0;
			this.manualConstructProgress = 0f;
		}
		if (this.controller.inPickMode)
		{
			this.InspectNothing();
		}
		// inspectType is normalized to Entity whenever nothing is inspected.
		if (this.inspectId == 0)
		{
			this.inspectType = EObjectType.Entity;
			return;
		}
		// Checks the inspectee again through its pool slot, now including Ruin. If the slot's id
		// no longer matches, inspection is cleared.
		int num15 = this.inspectId;
		if (this.inspectType == EObjectType.Entity)
		{
			num15 = factory.entityPool[num15].id;
		}
		if (this.inspectType == EObjectType.Craft)
		{
			num15 = factory.craftPool[num15].id;
		}
		if (this.inspectType == EObjectType.Vegetable)
		{
			num15 = factory.vegePool[num15].id;
		}
		if (this.inspectType == EObjectType.Vein)
		{
			num15 = factory.veinPool[num15].id;
		}
		if (this.inspectType == EObjectType.Enemy)
		{
			num15 = factory.enemyPool[num15].id;
		}
		if (this.inspectType == EObjectType.Ruin)
		{
			num15 = factory.ruinPool[num15].id;
		}
		if (num15 != this.inspectId)
		{
			this.InspectNothing();
			return;
		}
		// Walking out of select range clears inspection, and because inspectId becomes 0 the
		// fast-transfer keys below are skipped.
		Vector3 objectPos9 = this.GetObjectPos(this.inspectType, this.inspectId);
		float objectSelectDistance9 = this.GetObjectSelectDistance(this.inspectType, this.inspectId);
		Vector3 a3 = this.player.position - objectPos9;
		if (a3.sqrMagnitude > objectSelectDistance9 * objectSelectDistance9)
		{
			this.InspectNothing();
		}
		if (this.inspectType == EObjectType.Entity && this.inspectId > 0)
		{
			// With an empty hand, the hand is cleared first and the fill-in is told the hand is
			// empty.
			if (VFInput._fastFillInPress)
			{
				if (this.player.inhandItemId <= 0)
				{
					this.player.SetHandItems(0, 0, 0);
				}
				ItemBundle itemBundle3;
				factory.EntityFastFillIn(this.inspectId, this.player.inhandItemId == 0, out itemBundle3);
				UIItemup.ForceResetAllGets();
				if (itemBundle3.items.Count > 0)
				{
					VFAudio.Create("transfer-item", null, Vector3.zero, true, 3, -1, -1L);
					var ptr = this.onFastFillIn;
					if (ptr != null)
					{
						ptr();
					}
				}
			}
			if (VFInput._fastTakeOutPress)
			{
				ItemBundle itemBundle4;
				bool flag9;
				factory.EntityFastTakeOut(this.inspectId, true, out itemBundle4, out flag9);
				bool flag10 = false;
				foreach (KeyValuePair<int, int> keyValuePair2 in itemBundle4.items)
				{
					if (keyValuePair2.Value > 0)
					{
						UIItemup.Up(keyValuePair2.Key, keyValuePair2.Value);
						flag10 = true;
					}
				}
				if (flag10)
				{
					VFAudio.Create("transfer-item", null, Vector3.zero, true, 3, -1, -1L);
					var ptr = this.onFastTakeOut;
					if (ptr != null)
					{
						ptr();
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the sign rule for ids: 0 returns null, a positive id reads the entity pool and a
	/// negative id reads the prebuild pool at the absolute value.
	/// </summary>
	public ItemProto GetItemProto(int objId, PlanetFactory factory)
	{
		if (objId == 0)
		{
			return null;
		}
		if (objId > 0)
		{
			return LDB.items.Select((int)factory.entityPool[objId].protoId);
		}
		return LDB.items.Select((int)factory.prebuildPool[-objId].protoId);
	}

	/// <summary>
	/// True from an in-range press-down until the fast-transfer key is released.
	/// </summary>
	private bool fastTransferring;

	private bool fastTakeOut;

	private bool fastFillIn;

	/// <summary>
	/// Grade-1 item id of the entity where the drag transfer started; other entities must match it.
	/// </summary>
	private int fastTransferType;

	/// <summary>
	/// Seconds of hold-to-construct, scaled by energy supply and compared against
	/// CONSTRUCT_HOLD_TIME.
	/// </summary>
	private double lmbPressingTime;

	public int hoveringEntityId;

	public int hoveringEnemyId;

	public int hoveringEnemyClusterId;

	public int hoveringEnemyFormId;

	public int hoveringEnemyPortId;

	/// <summary>
	/// Holds a planet astro id, an enemy's origin astro id, or a hive index plus 1000000, depending
	/// on what was hit.
	/// </summary>
	public int hoveringEnemyAstroId;

	/// <summary>
	/// Also drives the prebuild model state, which is reset at the start of each tick.
	/// </summary>
	public int hoveringPrebuildId;

	public bool hasEnoughItem;

	public bool hasSupport;

	public bool hoveringTooFar;

	public bool hoveringPrebuildTooFar;

	/// <summary>
	/// GameTick compares against the literal 0.65, not this constant.
	/// </summary>
	public const double CONSTRUCT_HOLD_TIME = 0.65;

	/// <summary>
	/// Copy of hoveringPrebuildId from the previous tick.
	/// </summary>
	private int lastHoveredPrebuild;

	/// <summary>
	/// Derived from lmbPressingTime each tick and zeroed on death, on Free and when leaving the
	/// flag2 state.
	/// </summary>
	public float manualConstructProgress;
}
