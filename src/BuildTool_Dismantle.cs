/*
 * Runs the dismantle tool: each tick it raycasts from the mouse, picks a ground point and a target
 * object, and turns these into a list of dismantle previews. The list comes from the single
 * hovered object (cursorType 0) or from a square area (cursorType 1). Chain and neighbour rules
 * then grow it with attached belts and inserters. The list is drawn as preview models and, on
 * confirm, each Ok entry is dismantled through actionBuild. If a storage, tank, station or battle
 * base cannot be emptied into the player's package, a message box holds the ids in
 * dismantleQueryObjectIds until the player answers. The neighborId fields carry belt neighbours
 * across ticks so that holding confirm in single mode keeps dismantling along a belt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildTool_Dismantle : BuildTool
{
	/// <summary>
	/// 0 works on the hovered object and 1 on a square area; any other value makes
	/// DeterminePreviews return with an empty preview list.
	/// </summary>
	public int cursorType;

	/// <summary>
	/// When set, DetermineMorePreviews first follows belts of the same path and speed outward from
	/// every Ok belt preview, and held-confirm belt sweeping is turned off.
	/// </summary>
	public bool chainReaction;

	/// <summary>
	/// Hand item to restore on close when the command mode has returned to 0; a positive value also
	/// makes Esc close only this tool instead of the whole build action.
	/// </summary>
	public int handItemBeforeExtraMode;

	/// <summary>
	/// Static, so every instance shares it: when true, area mode skips stations, and confirm first
	/// tries to empty containers and asks before dismantling those it cannot empty.
	/// </summary>
	public static bool showDemolishContainerQuery = true;

	/// <summary>
	/// Belt neighbours of the last belt dismantled in single mode, read from connection slots 0 to
	/// 3, with non-belts stored as 0; they persist between ticks while confirm is held.
	/// </summary>
	private int neighborId0;

	private int neighborId1;

	private int neighborId2;

	private int neighborId3;

	/// <summary>
	/// Side of the area cursor in grid units, changed by the plus and minus keys and clamped to
	/// 1..11 in DeterminePreviews.
	/// </summary>
	public int cursorSize = 3;

	/// <summary>
	/// Include flags, not exclude flags: a facility, belt or inserter becomes a preview only while
	/// its flag is true.
	/// </summary>
	public bool filterFacility = true;

	public bool filterBelt = true;

	public bool filterInserter = true;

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
	/// Object ids waiting on the confirmation box; filled just before the box is shown and cleared
	/// by each of the three query methods.
	/// </summary>
	private List<int> dismantleQueryObjectIds;

	/// <summary>
	/// Open confirmation box, or null; DismantleQueryRemove uses it to close a box that is still
	/// open when the tool closes.
	/// </summary>
	private UIMessageBox dismantleQueryBox;

	protected override void _OnInit()
	{
		dismantleQueryObjectIds = new List<int>();
	}

	protected override void _OnFree()
	{
		dismantleQueryObjectIds = null;
	}

	protected override void _OnOpen()
	{
	}

	/// <summary>
	/// Closes any pending query without dismantling, then, if the hand is empty, puts back the
	/// pre-extra-mode item only when the command mode is 0 and otherwise clears the hand, resetting
	/// the command stage.
	/// </summary>
	protected override void _OnClose()
	{
		DismantleQueryRemove();
		if (player.inhandItemId == 0)
		{
			// Mode 0 means the player left to normal mode (EscLogic sets it before _Close), so the
			// saved item returns; in any other mode the hand and refId become 0.
			int num = ((controller.cmd.mode == 0) ? handItemBeforeExtraMode : 0);
			player.SetHandItems(num, 0);
			controller.cmd.refId = num;
			controller.cmd.stage = 0;
		}
		handItemBeforeExtraMode = 0;
		cursorType = 0;
		chainReaction = false;
	}

	/// <summary>
	/// Order matters: previews read the raycast results of this tick, and DismantleAction acts on
	/// the previews just built and drawn.
	/// </summary>
	protected override void _OnTick(long time)
	{
		UpdateRaycast();
		DeterminePreviews();
		UpdateCollidersForCursor();
		UpdatePreviewModels(actionBuild.model);
		UpdateGizmos(actionBuild.model);
		DismantleAction();
	}

	/// <summary>
	/// The tool is live only outside blueprint mode and while the command mode is -1.
	/// </summary>
	public override bool DetermineActive()
	{
		if (actionBuild.blueprintMode == EBlueprintMode.None)
		{
			return controller.cmd.mode == -1;
		}
		return false;
	}

	/// <summary>
	/// Resets every cast field, then, when the mouse is on screen and not over the GUI, casts at
	/// the ground and picks one object from controller.cmd.raycast.castAll, writing the result into
	/// controller.cmd.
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
		bool flag = !VFInput.onGUI && VFInput.inScreen;
		if (flag)
		{
			int num = 8720;
			castGround = Physics.Raycast(mouseRay, out var hitInfo, 400f, num, QueryTriggerInteraction.Collide);
			if (!castGround)
			{
				// If the forward ray up to 400 units hits nothing, a second ray starts 200 units
				// out along the mouse ray and points back toward the camera for 200 units, still
				// using the mask in num.
				castGround = Physics.Raycast(new Ray(mouseRay.GetPoint(200f), -mouseRay.direction), out hitInfo, 200f, num, QueryTriggerInteraction.Collide);
			}
			if (castGround)
			{
				Layer layer = (Layer)hitInfo.collider.gameObject.layer;
				castTerrain = layer == Layer.Terrain || layer == Layer.Water;
				castPlatform = layer == Layer.Platform;
				// cmd.target gets the raw hit point, while cmd.test is overwritten in turn by the
				// snapped point and then by the surface hit below it.
				castGroundPos = (controller.cmd.test = (controller.cmd.target = hitInfo.point));
				castGroundPosSnapped = (controller.cmd.test = actionBuild.planetAux.Snap(castGroundPos, castTerrain));
				Vector3 normalized = castGroundPosSnapped.normalized;
				// Re-casts from 10 units above the snapped point along the planet normal for 20
				// units, so cmd.test lands on whatever surface lies under the snapped grid
				// position.
				if (Physics.Raycast(new Ray(castGroundPosSnapped + normalized * 10f, -normalized), out hitInfo, 20f, 8720, QueryTriggerInteraction.Collide))
				{
					controller.cmd.test = hitInfo.point;
				}
				cursorTarget = castGroundPosSnapped;
				cursorValid = true;
			}
			// Four scans over the hit list each keep the first match in castAll order: a belt
			// addon or piler (num2), an inserter (num3), a belt (num4), and any entity or prebuild
			// (num5), each with its hit distance.
			int castAllCount = controller.cmd.raycast.castAllCount;
			RaycastData[] castAll = controller.cmd.raycast.castAll;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			int num5 = 0;
			float num6 = float.MaxValue;
			float num7 = float.MaxValue;
			float num8 = float.MaxValue;
			float num9 = float.MaxValue;
			for (int i = 0; i < castAllCount; i++)
			{
				if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
				{
					// Prebuild ids are negated so entities (positive) and prebuilds (negative)
					// share one id space; every other object type is ignored.
					int num10 = ((castAll[i].objType == EObjectType.Entity) ? castAll[i].objId : (-castAll[i].objId));
					PrefabDesc prefabDesc = GetPrefabDesc(num10);
					if (prefabDesc != null && (prefabDesc.addonType == EAddonType.Belt || prefabDesc.isPiler))
					{
						num2 = num10;
						num6 = castAll[i].rch.dist;
						break;
					}
				}
			}
			for (int j = 0; j < castAllCount; j++)
			{
				if (castAll[j].objType == EObjectType.Entity || castAll[j].objType == EObjectType.Prebuild)
				{
					int num10 = ((castAll[j].objType == EObjectType.Entity) ? castAll[j].objId : (-castAll[j].objId));
					if (ObjectIsInserter(num10))
					{
						num3 = num10;
						num7 = castAll[j].rch.dist;
						break;
					}
				}
			}
			for (int k = 0; k < castAllCount; k++)
			{
				if (castAll[k].objType == EObjectType.Entity || castAll[k].objType == EObjectType.Prebuild)
				{
					int num10 = ((castAll[k].objType == EObjectType.Entity) ? castAll[k].objId : (-castAll[k].objId));
					if (ObjectIsBelt(num10))
					{
						num4 = num10;
						num8 = castAll[k].rch.dist;
						break;
					}
				}
			}
			for (int l = 0; l < castAllCount; l++)
			{
				if (castAll[l].objType == EObjectType.Entity || castAll[l].objType == EObjectType.Prebuild)
				{
					num5 = ((castAll[l].objType == EObjectType.Entity) ? castAll[l].objId : (-castAll[l].objId));
					num9 = castAll[l].rch.dist;
					break;
				}
			}
			// Only entity candidates (id > 0) get this bonus: taking 2 from a piler's distance
			// lets it win over a building hit up to 2 units nearer.
			if (num2 > 0)
			{
				num6 -= 2f;
			}
			if (num3 > 0)
			{
				num7 -= 2f;
			}
			// The belt bonus is 4 when the nearest object is a turret, otherwise 2. Example: a
			// turret at distance 10 and a belt at 13 give belt 9 < 10, so the belt is chosen over
			// the turret.
			if (num4 > 0)
			{
				PrefabDesc prefabDesc2 = GetPrefabDesc(num5);
				num8 -= ((prefabDesc2 == null) ? 2 : (prefabDesc2.isTurret ? 4 : 2));
			}
			// Priority is inserter, then addon or piler, then belt, each needing a strictly
			// smaller adjusted distance than the other three; ties and all other cases fall to the
			// nearest object num5, and a missing candidate keeps float.MaxValue and can never win.
			if (num3 != 0 && num7 < num8 && num7 < num9 && num7 < num6)
			{
				castObject = true;
				castObjectId = num3;
				Pose objectPose = GetObjectPose(num3);
				castObjectPos = objectPose.position;
			}
			else if (num2 != 0 && num6 < num7 && num6 < num9 && num6 < num8)
			{
				castObject = true;
				castObjectId = num2;
				Pose objectPose2 = GetObjectPose(num2);
				castObjectPos = objectPose2.position;
			}
			else if (num4 != 0 && num8 < num7 && num8 < num9 && num8 < num6)
			{
				castObject = true;
				castObjectId = num4;
				Pose objectPose3 = GetObjectPose(num4);
				castObjectPos = objectPose3.position;
			}
			else if (num5 != 0)
			{
				castObject = true;
				castObjectId = num5;
				Pose objectPose4 = GetObjectPose(num5);
				castObjectPos = objectPose4.position;
			}
		}
		// A picked object overrides the ground point as cursor target, so the cursor stays valid
		// over an object even when no ground was hit.
		if (castObject)
		{
			cursorTarget = castObjectPos;
			controller.cmd.test = castObjectPos;
			cursorValid = true;
		}
		controller.cmd.state = (cursorValid ? 1 : 0);
		controller.cmd.target = (cursorValid ? cursorTarget : Vector3.zero);
	}

	/// <summary>
	/// Rebuilds buildPreviews from scratch each tick from castObjectId or the area box, sets the
	/// cursor text and state, then calls DetermineMorePreviews; early returns skip that call, which
	/// then has nothing to add.
	/// </summary>
	public void DeterminePreviews()
	{
		if (!VFInput.onGUI)
		{
			UICursor.SetCursor(ECursor.Delete);
		}
		buildPreviews.Clear();
		// Single mode: at most one preview, the hovered object, and it is kept even when out of
		// reach or covered so its condition text can show.
		if (cursorType == 0)
		{
			if (castObjectId == 0)
			{
				return;
			}
			ItemProto itemProto = GetItemProto(castObjectId);
			Pose objectPose = GetObjectPose(castObjectId);
			if (itemProto != null)
			{
				PrefabDesc prefabDesc = GetPrefabDesc(castObjectId);
				// Returns unless the object's category is enabled: an inserter with
				// filterInserter, a belt with filterBelt, or anything else with filterFacility.
				if ((!prefabDesc.isInserter || !filterInserter) && (!prefabDesc.isBelt || !filterBelt) && (prefabDesc.isInserter || prefabDesc.isBelt || !filterFacility))
				{
					return;
				}
				BuildPreview buildPreview = new BuildPreview();
				buildPreview.item = itemProto;
				buildPreview.desc = prefabDesc;
				buildPreview.lpos = objectPose.position;
				buildPreview.lrot = objectPose.rotation;
				buildPreview.lpos2 = objectPose.position;
				buildPreview.lrot2 = objectPose.rotation;
				buildPreview.objId = castObjectId;
				// A model is drawn only when the prefab has at least one LOD with a first mesh;
				// otherwise only the X sign from isConnNode marks it.
				if (buildPreview.desc.lodCount > 0 && buildPreview.desc.lodMeshes[0] != null)
				{
					buildPreview.needModel = true;
				}
				else
				{
					buildPreview.needModel = false;
				}
				buildPreview.isConnNode = true;
				// Inserters have a second pose, used as lpos2 and lrot2 for the far end in
				// UpdatePreviewModels.
				if (buildPreview.desc.isInserter)
				{
					Pose objectPose2 = GetObjectPose2(buildPreview.objId);
					buildPreview.lpos2 = objectPose2.position;
					buildPreview.lrot2 = objectPose2.rotation;
				}
				// On a gas planet the reach is measured from the player's position projected onto
				// the planet radius, not from the raw position.
				PlanetData planetData = player.planetData;
				Vector3 vector = player.position;
				if (planetData.type == EPlanetType.Gas)
				{
					vector = vector.normalized;
					vector *= planetData.realRadius;
				}
				Vector3 vector2 = buildPreview.lpos - vector;
				if (vector2.sqrMagnitude > player.mecha.buildArea * player.mecha.buildArea)
				{
					buildPreview.condition = EBuildCondition.OutOfReach;
					actionBuild.model.cursorText = Localization.Translate("目标超出范围");
					actionBuild.model.cursorState = -1;
				}
				else
				{
					buildPreview.condition = EBuildCondition.Ok;
					actionBuild.model.cursorText = Localization.Translate("拆除") + buildPreview.item.name + "\r\n" + Localization.Translate("连锁拆除提示");
				}
				// Stacked or battle-base objects are marked Covered when connection slot 15, or
				// failing that slot 13, has another object, and the cursor shows that condition's
				// text.
				if (buildPreview.desc.multiLevel || buildPreview.desc.isBattleBase)
				{
					factory.ReadObjectConn(buildPreview.objId, 15, out var _, out var otherObjId, out var _);
					if (otherObjId != 0)
					{
						buildPreview.condition = EBuildCondition.Covered;
						actionBuild.model.cursorText = buildPreview.conditionText;
						actionBuild.model.cursorState = -1;
					}
					else
					{
						factory.ReadObjectConn(buildPreview.objId, 13, out var _, out otherObjId, out var _);
						if (otherObjId != 0)
						{
							buildPreview.condition = EBuildCondition.Covered;
							actionBuild.model.cursorText = buildPreview.conditionText;
							actionBuild.model.cursorState = -1;
						}
					}
				}
				buildPreviews.Add(buildPreview);
			}
		}
		else
		{
			// Area mode: each object overlapping the box becomes a preview, but only Ok ones are
			// kept.
			if (cursorType != 1)
			{
				return;
			}
			Vector4 vector3 = Vector4.zero;
			if (VFInput._cursorPlusKey.onDown)
			{
				cursorSize++;
			}
			if (VFInput._cursorMinusKey.onDown)
			{
				cursorSize--;
			}
			// Clamp after the key steps, e.g. pressing minus at size 1 gives 0, which is raised
			// back to 1.
			if (cursorSize < 1)
			{
				cursorSize = 1;
			}
			else if (cursorSize > 11)
			{
				cursorSize = 11;
			}
			if (castGround)
			{
				// The box is built from the raw ground point, not the snapped one; the overlap
				// query uses half-extents of 1.5 per grid unit with altitude ignored, and the box
				// test then decides membership.
				vector3 = actionBuild.planetAux.activeGrid.GratboxByCenterSize(castGroundPos, cursorSize);
				bool flag = false;
				GetOverlappedObjectsNonAlloc(castGroundPos, 1.5f * (float)cursorSize, 1.5f * (float)cursorSize, ignoreAltitude: true);
				for (int i = 0; i < _overlappedCount; i++)
				{
					ItemProto itemProto2 = GetItemProto(_overlappedIds[i]);
					PrefabDesc prefabDesc2 = GetPrefabDesc(_overlappedIds[i]);
					Pose objectPose3 = GetObjectPose(_overlappedIds[i]);
					Pose pose = (prefabDesc2.isInserter ? GetObjectPose2(_overlappedIds[i]) : objectPose3);
					// Skips stations while the container query is on, objects outside the box (an
					// included inserter may still qualify by its second end), and categories whose
					// filter flag is off.
					if ((showDemolishContainerQuery && prefabDesc2.isStation) || (!actionBuild.planetAux.activeGrid.IsPointInGratbox(objectPose3.position, vector3) && (!filterInserter || !prefabDesc2.isInserter || !actionBuild.planetAux.activeGrid.IsPointInGratbox(pose.position, vector3))) || ((!prefabDesc2.isInserter || !filterInserter) && (!prefabDesc2.isBelt || !filterBelt) && (prefabDesc2.isInserter || prefabDesc2.isBelt || !filterFacility)))
					{
						continue;
					}
					BuildPreview buildPreview2 = new BuildPreview();
					buildPreview2.item = itemProto2;
					buildPreview2.desc = prefabDesc2;
					buildPreview2.lpos = objectPose3.position;
					buildPreview2.lrot = objectPose3.rotation;
					buildPreview2.lpos2 = objectPose3.position;
					buildPreview2.lrot2 = objectPose3.rotation;
					buildPreview2.objId = _overlappedIds[i];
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
						buildPreview2.lpos2 = pose.position;
						buildPreview2.lrot2 = pose.rotation;
					}
					// Reach here uses the raw player position on every planet type; an
					// out-of-reach object is dropped but still switches the cursor to the
					// out-of-range text.
					if ((objectPose3.position - player.position).sqrMagnitude > player.mecha.buildArea * player.mecha.buildArea)
					{
						buildPreview2.condition = EBuildCondition.OutOfReach;
						flag = true;
					}
					else
					{
						buildPreview2.condition = EBuildCondition.Ok;
					}
					if (buildPreview2.desc.multiLevel || buildPreview2.desc.isBattleBase)
					{
						factory.ReadObjectConn(buildPreview2.objId, 15, out var _, out var otherObjId2, out var _);
						if (otherObjId2 != 0)
						{
							buildPreview2.condition = EBuildCondition.Covered;
						}
						else
						{
							factory.ReadObjectConn(buildPreview2.objId, 13, out var _, out otherObjId2, out var _);
							if (otherObjId2 != 0)
							{
								buildPreview2.condition = EBuildCondition.Covered;
							}
						}
					}
					// Out-of-reach and covered objects never enter the area list, so
					// DismantleAction only ever sees Ok entries from this mode.
					if (buildPreview2.condition == EBuildCondition.Ok)
					{
						buildPreviews.Add(buildPreview2);
					}
				}
				// The count in the cursor text is the number of Ok previews kept, e.g. 7 objects
				// in the box with 2 out of reach shows the out-of-range text, not 5.
				if (!flag)
				{
					actionBuild.model.cursorText = Localization.Translate("拆除") + " (" + buildPreviews.Count + ")\r\n" + Localization.Translate("连锁拆除提示");
					actionBuild.model.cursorState = 0;
				}
				else
				{
					actionBuild.model.cursorText = Localization.Translate("目标超出范围");
					actionBuild.model.cursorState = -1;
				}
			}
		}
		DetermineMorePreviews();
	}

	/// <summary>
	/// Grows the preview list from every Ok, non-inserter preview. Count is re-read on every pass,
	/// so entries appended here are visited too and can pull in their own neighbours; each addition
	/// is checked against the whole list by id, so no object is added twice.
	/// </summary>
	public void DetermineMorePreviews()
	{
		if (chainReaction)
		{
			DetermineMoreChainTargets();
		}
		// Additions made in this loop get no reach or cover check, so their condition is whatever
		// a new BuildPreview starts with.
		for (int i = 0; i < buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = buildPreviews[i];
			if (buildPreview.condition != 0)
			{
				continue;
			}
			bool isBelt = buildPreview.desc.isBelt;
			bool isInserter = buildPreview.desc.isInserter;
			if (isInserter)
			{
				continue;
			}
			// A belt whose slot 0 or 1 touches something that is neither belt nor inserter is
			// taken as attached to a building, so all its belt and inserter neighbours in slots 0
			// to 15 are added.
			if (isBelt)
			{
				bool flag = false;
				for (int j = 0; j < 2; j++)
				{
					factory.ReadObjectConn(buildPreview.objId, j, out var _, out var otherObjId, out var _);
					if (otherObjId == 0 || ObjectIsBelt(otherObjId) || ObjectIsInserter(otherObjId))
					{
						continue;
					}
					flag = true;
					break;
				}
				if (flag)
				{
					for (int k = 0; k < 16; k++)
					{
						factory.ReadObjectConn(buildPreview.objId, k, out var _, out var otherObjId2, out var _);
						if (otherObjId2 == 0)
						{
							continue;
						}
						bool flag2 = false;
						for (int l = 0; l < buildPreviews.Count; l++)
						{
							if (buildPreviews[l].objId == otherObjId2)
							{
								flag2 = true;
								break;
							}
						}
						if (flag2)
						{
							continue;
						}
						bool flag3 = ObjectIsBelt(otherObjId2);
						bool flag4 = ObjectIsInserter(otherObjId2);
						if (flag3 | flag4)
						{
							ItemProto itemProto = GetItemProto(otherObjId2);
							Pose objectPose = GetObjectPose(otherObjId2);
							BuildPreview buildPreview2 = new BuildPreview();
							buildPreview2.item = itemProto;
							buildPreview2.desc = GetPrefabDesc(otherObjId2);
							buildPreview2.lpos = objectPose.position;
							buildPreview2.lrot = objectPose.rotation;
							buildPreview2.lpos2 = objectPose.position;
							buildPreview2.lrot2 = objectPose.rotation;
							buildPreview2.objId = otherObjId2;
							if (buildPreview2.desc.lodCount > 0 && buildPreview2.desc.lodMeshes[0] != null)
							{
								buildPreview2.needModel = true;
							}
							else
							{
								buildPreview2.needModel = false;
							}
							buildPreview2.isConnNode = true;
							if (flag4)
							{
								Pose objectPose2 = GetObjectPose2(buildPreview2.objId);
								buildPreview2.lpos2 = objectPose2.position;
								buildPreview2.lrot2 = objectPose2.rotation;
							}
							buildPreviews.Add(buildPreview2);
						}
					}
				}
				// Each belt neighbour in slots 0 to 3 not yet listed is added only if that
				// neighbour's own slot 0 or 1 touches a building, i.e. a non-belt, non-inserter
				// object.
				for (int m = 0; m < 4; m++)
				{
					factory.ReadObjectConn(buildPreview.objId, m, out var _, out var otherObjId3, out var _);
					int objectId = otherObjId3;
					if (objectId == 0 || !ObjectIsBelt(objectId))
					{
						continue;
					}
					bool flag5 = false;
					for (int n = 0; n < buildPreviews.Count; n++)
					{
						if (buildPreviews[n].objId == objectId)
						{
							flag5 = true;
							break;
						}
					}
					if (flag5)
					{
						continue;
					}
					bool flag6 = false;
					for (int num = 0; num < 2; num++)
					{
						factory.ReadObjectConn(objectId, num, out var _, out var otherObjId4, out var _);
						if (otherObjId4 != 0)
						{
							bool flag7 = ObjectIsBelt(otherObjId4);
							bool flag8 = ObjectIsInserter(otherObjId4);
							if (!flag7 && !flag8)
							{
								flag6 = true;
								break;
							}
						}
					}
					if (!flag6)
					{
						continue;
					}
					ItemProto itemProto2 = GetItemProto(objectId);
					Pose objectPose3 = GetObjectPose(objectId);
					BuildPreview buildPreview3 = new BuildPreview();
					buildPreview3.item = itemProto2;
					buildPreview3.desc = GetPrefabDesc(objectId);
					buildPreview3.lpos = objectPose3.position;
					buildPreview3.lrot = objectPose3.rotation;
					buildPreview3.lpos2 = objectPose3.position;
					buildPreview3.lrot2 = objectPose3.rotation;
					buildPreview3.objId = objectId;
					if (buildPreview3.desc.lodCount > 0 && buildPreview3.desc.lodMeshes[0] != null)
					{
						buildPreview3.needModel = true;
					}
					else
					{
						buildPreview3.needModel = false;
					}
					buildPreview3.isConnNode = true;
					buildPreviews.Add(buildPreview3);
				}
			}
			else
			{
				// Belt addons add nothing; any other facility adds every belt or inserter
				// connected on any of its 16 slots.
				if (buildPreview.desc.addonType == EAddonType.Belt)
				{
					continue;
				}
				for (int num2 = 0; num2 < 16; num2++)
				{
					factory.ReadObjectConn(buildPreview.objId, num2, out var _, out var otherObjId5, out var _);
					if (otherObjId5 == 0)
					{
						continue;
					}
					bool flag9 = false;
					for (int num3 = 0; num3 < buildPreviews.Count; num3++)
					{
						if (buildPreviews[num3].objId == otherObjId5)
						{
							flag9 = true;
							break;
						}
					}
					if (flag9)
					{
						continue;
					}
					bool flag10 = ObjectIsBelt(otherObjId5);
					bool flag11 = ObjectIsInserter(otherObjId5);
					if (flag10 || flag11)
					{
						ItemProto itemProto3 = GetItemProto(otherObjId5);
						Pose objectPose4 = GetObjectPose(otherObjId5);
						BuildPreview buildPreview4 = new BuildPreview();
						buildPreview4.item = itemProto3;
						buildPreview4.desc = GetPrefabDesc(otherObjId5);
						buildPreview4.lpos = objectPose4.position;
						buildPreview4.lrot = objectPose4.rotation;
						buildPreview4.lpos2 = objectPose4.position;
						buildPreview4.lrot2 = objectPose4.rotation;
						buildPreview4.objId = otherObjId5;
						if (buildPreview4.desc.lodCount > 0 && buildPreview4.desc.lodMeshes[0] != null)
						{
							buildPreview4.needModel = true;
						}
						else
						{
							buildPreview4.needModel = false;
						}
						buildPreview4.isConnNode = true;
						if (flag11)
						{
							Pose objectPose5 = GetObjectPose2(buildPreview4.objId);
							buildPreview4.lpos2 = objectPose5.position;
							buildPreview4.lrot2 = objectPose5.rotation;
						}
						buildPreviews.Add(buildPreview4);
					}
				}
			}
		}
	}

	/// <summary>
	/// For each Ok belt preview, walks outward along slots 0 to 3, step by step through belt
	/// neighbours, appending each one. A walk stops at an empty slot, an object already listed, a
	/// non-belt, a different segment path, a different belt speed, or a belt beyond build reach.
	/// </summary>
	public void DetermineMoreChainTargets()
	{
		for (int i = 0; i < buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = buildPreviews[i];
			if (buildPreview.condition != 0 || !buildPreview.desc.isBelt)
			{
				continue;
			}
			// num holds the segment path id of the start belt when it is an entity; for a prebuild
			// start it stays 0 until the first entity belt found seeds it. It is shared by all
			// four directions of this preview.
			int num = 0;
			int beltSpeed = buildPreview.desc.beltSpeed;
			if (buildPreview.objId > 0)
			{
				int beltId = factory.entityPool[buildPreview.objId].beltId;
				num = factory.cargoTraffic.beltPool[beltId].segPathId;
			}
			for (int j = 0; j < 4; j++)
			{
				int k = buildPreview.objId;
				while (true)
				{
					factory.ReadObjectConn(k, j, out var _, out var otherObjId, out var _);
					if (otherObjId == 0)
					{
						break;
					}
					bool flag = false;
					int num2;
					for (num2 = 0; num2 < buildPreviews.Count; num2++)
					{
						if (buildPreviews[num2].objId == otherObjId)
						{
							flag = true;
							break;
						}
					}
					if (flag || !ObjectIsBelt(otherObjId))
					{
						break;
					}
					// Prebuild belts (negative ids) have no path id here, so they pass this check
					// and are compared only on speed and reach.
					if (otherObjId > 0)
					{
						int beltId2 = factory.entityPool[otherObjId].beltId;
						int segPathId = factory.cargoTraffic.beltPool[beltId2].segPathId;
						if (num == 0)
						{
							num = segPathId;
						}
						else if (num != segPathId)
						{
							break;
						}
					}
					k = otherObjId;
					ItemProto itemProto = GetItemProto(otherObjId);
					Pose objectPose = GetObjectPose(otherObjId);
					BuildPreview buildPreview2 = new BuildPreview();
					buildPreview2.item = itemProto;
					buildPreview2.desc = GetPrefabDesc(otherObjId);
					buildPreview2.lpos = objectPose.position;
					buildPreview2.lrot = objectPose.rotation;
					buildPreview2.lpos2 = objectPose.position;
					buildPreview2.lrot2 = objectPose.rotation;
					buildPreview2.objId = otherObjId;
					if (buildPreview2.desc.lodCount > 0 && buildPreview2.desc.lodMeshes[0] != null)
					{
						buildPreview2.needModel = true;
					}
					else
					{
						buildPreview2.needModel = false;
					}
					buildPreview2.isConnNode = true;
					// The speed and reach checks come after the preview is built, so a failing
					// belt ends the walk without being added.
					if (beltSpeed != buildPreview2.desc.beltSpeed)
					{
						break;
					}
					Vector3 vector = buildPreview2.lpos - player.position;
					if (vector.sqrMagnitude > player.mecha.buildArea * player.mecha.buildArea)
					{
						break;
					}
					buildPreviews.Add(buildPreview2);
				}
			}
		}
	}

	/// <summary>
	/// Answer to the box: dismantles every queued id, but only while a local planet exists; the
	/// queue is cleared either way.
	/// </summary>
	public void DismantleQueryConfirm()
	{
		if (dismantleQueryObjectIds.Count > 0)
		{
			if (GameMain.localPlanet != null)
			{
				foreach (int dismantleQueryObjectId in dismantleQueryObjectIds)
				{
					actionBuild.DoDismantleObject(dismantleQueryObjectId);
				}
			}
			dismantleQueryObjectIds.Clear();
		}
		dismantleQueryBox = null;
	}

	public void DismantleQueryCancel()
	{
		dismantleQueryObjectIds.Clear();
		dismantleQueryBox = null;
	}

	/// <summary>
	/// The queue is cleared before the box's first button is pressed, so whichever callback that
	/// button triggers, nothing gets dismantled.
	/// </summary>
	public void DismantleQueryRemove()
	{
		dismantleQueryObjectIds.Clear();
		if (dismantleQueryBox != null)
		{
			dismantleQueryBox.OnButton1Click();
			dismantleQueryBox = null;
		}
	}

	/// <summary>
	/// Rebuilds preview models from index 0 each tick, then disables the remaining pool entries
	/// from the new cursor up to the pool length, so objects dropped from the list stop showing.
	/// </summary>
	public override void UpdatePreviewModels(BuildModel model)
	{
		model.previewModelCursor = 0;
		int i = 0;
		for (int count = buildPreviews.Count; i < count; i++)
		{
			BuildPreview buildPreview = buildPreviews[i];
			if (buildPreview.needModel)
			{
				model.AddPreviewModel(buildPreview, true);
				Pose pose = model.SetPreviewModelPose(buildPreview);
				if (buildPreview.desc.isInserter)
				{
					Material mat = model.SetPreviewModelMaterial(buildPreview.previewIndex, Configs.builtin.previewDismantleMat_Inserter);
					// Negating w gives the negated conjugate, the same rotation as the inverse, so
					// the positions and rotations below are moved into the model's local frame.
					Quaternion quaternion = pose.rotation;
					quaternion.w = 0f - quaternion.w;
					GetInserterT1T2(buildPreview.objId, out var outputIsTankInc, out var inputIsTankInc);
					// The two tank flags are set crosswise: a building on the output side sets
					// inputIsTankInc, and a building on the input side sets outputIsTankInc.
					if (buildPreview.outputObjId != 0 && !ObjectIsBelt(buildPreview.outputObjId) && !ObjectIsInserter(buildPreview.outputObjId))
					{
						inputIsTankInc = true;
					}
					if (buildPreview.inputObjId != 0 && !ObjectIsBelt(buildPreview.inputObjId) && !ObjectIsInserter(buildPreview.inputObjId))
					{
						outputIsTankInc = true;
					}
					mat.SetVector("_Position1", Vector3BoolToVector4(quaternion * (buildPreview.lpos - pose.position), outputIsTankInc));
					mat.SetVector("_Position2", Vector3BoolToVector4(quaternion * (buildPreview.lpos2 - pose.position), inputIsTankInc));
					mat.SetVector("_Rotation1", QuaternionToVector4(quaternion * buildPreview.lrot));
					mat.SetVector("_Rotation2", QuaternionToVector4(quaternion * buildPreview.lrot2));
				}
				else
				{
					model.SetPreviewModelMaterial(buildPreview.previewIndex, Configs.builtin.previewDismantleMat);
				}
			}
			if (buildPreview.isConnNode)
			{
				model.connRenderer.AddXSign(buildPreview.lpos, buildPreview.lrot);
			}
		}
		for (int j = model.previewModelCursor; j < model.previewModelPoolLength; j++)
		{
			model.DisablePreviewModel(j);
		}
	}

	/// <summary>
	/// Keeps castObjectId pointing at the same object when a prebuild becomes an entity (ids change
	/// sign) and clears it when the object is dismantled.
	/// </summary>
	public override void NotifyBuilt(int preObjId, int postObjId)
	{
		base.NotifyBuilt(preObjId, postObjId);
		if (castObjectId == preObjId)
		{
			castObjectId = postObjId;
		}
	}

	public override void NotifyDismantled(int objId)
	{
		base.NotifyDismantled(objId);
		if (castObjectId == objId)
		{
			castObjectId = 0;
		}
	}

	public override void NotifyKilled(int preObjId, int postObjId)
	{
		base.NotifyKilled(preObjId, postObjId);
		if (castObjectId == preObjId)
		{
			castObjectId = postObjId;
		}
	}

	/// <summary>
	/// Handles cancel input only when mecha movement mode is off, the cursor is on screen and not
	/// over the GUI, and a cancel key, Esc or the build key is pressed; all three inputs are then
	/// used up.
	/// </summary>
	public override void EscLogic()
	{
		bool flag = !VFInput._godModeMechaMove;
		bool buildReturn = VFInput._buildModeKey;
		bool flag2 = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || buildReturn;
		bool flag3 = !VFInput.onGUI && VFInput.inScreen;
		if (!(flag && flag2 && flag3))
		{
			return;
		}
		VFInput.UseBuildKey();
		VFInput.UseEscape();
		VFInput.UseMouseRight();
		// At stage 0 the command returns to mode 0 and either this tool alone closes (saved hand
		// item or build key) or the whole build action closes; otherwise only the stage is reset.
		if (controller.cmd.stage == 0)
		{
			controller.cmd.mode = 0;
			if (handItemBeforeExtraMode > 0 | buildReturn)
			{
				_Close();
			}
			else
			{
				actionBuild.Close();
			}
		}
		else
		{
			controller.cmd.stage = 0;
		}
	}

	/// <summary>
	/// Single mode acts on the press-down frame and area mode on every frame confirm is held.
	/// Entries that are not Ok are skipped, and more than 5 successful dismantles in one pass plays
	/// the large demolish sound at the first preview's position.
	/// </summary>
	public void DismantleAction()
	{
		if ((VFInput._buildConfirm.onDown && cursorType == 0) || (VFInput._buildConfirm.pressing && cursorType == 1))
		{
			if (buildPreviews.Count > 0)
			{
				int num = 0;
				foreach (BuildPreview buildPreview in buildPreviews)
				{
					if (buildPreview.condition != 0)
					{
						continue;
					}
					if (showDemolishContainerQuery)
					{
						// Tries to empty the storage into the player's package; if it cannot, area
						// mode stops dismantling for this tick, and single mode queues every
						// preview id, whatever its condition, and asks.
						if (buildPreview.objId > 0 && buildPreview.desc.isStorage && !buildPreview.desc.isBattleBase)
						{
							int storageId = factory.entityPool[buildPreview.objId].storageId;
							if (!factory.factoryStorage.TryTakeBackItems_Storage(player.package, storageId))
							{
								if (cursorType != 0)
								{
									break;
								}
								dismantleQueryObjectIds.Clear();
								foreach (BuildPreview buildPreview2 in buildPreviews)
								{
									dismantleQueryObjectIds.Add(buildPreview2.objId);
								}
								dismantleQueryBox = UIMessageBox.Show(Localization.Translate("拆除储物仓标题"), Localization.Translate("拆除储物仓文字"), Localization.Translate("否"), Localization.Translate("是"), 1, DismantleQueryCancel, DismantleQueryConfirm);
								break;
							}
						}
						if (buildPreview.objId > 0 && buildPreview.desc.isTank)
						{
							int tankId = factory.entityPool[buildPreview.objId].tankId;
							if (!factory.factoryStorage.TryTakeBackItems_Tank(player.package, tankId))
							{
								if (cursorType != 0)
								{
									break;
								}
								dismantleQueryObjectIds.Clear();
								foreach (BuildPreview buildPreview3 in buildPreviews)
								{
									dismantleQueryObjectIds.Add(buildPreview3.objId);
								}
								dismantleQueryBox = UIMessageBox.Show(Localization.Translate("拆除储液罐标题"), Localization.Translate("拆除储液罐文字"), Localization.Translate("否"), Localization.Translate("是"), 1, DismantleQueryCancel, DismantleQueryConfirm);
								break;
							}
						}
						// A station is never emptied here: any existing station component triggers
						// the question in single mode, and area mode, which skips stations when
						// the query is on, just stops.
						if (buildPreview.objId > 0 && buildPreview.desc.isStation)
						{
							int stationId = factory.entityPool[buildPreview.objId].stationId;
							StationComponent stationComponent = factory.transport.stationPool[stationId];
							if (stationComponent != null)
							{
								if (cursorType != 0)
								{
									break;
								}
								dismantleQueryObjectIds.Clear();
								foreach (BuildPreview buildPreview4 in buildPreviews)
								{
									dismantleQueryObjectIds.Add(buildPreview4.objId);
								}
								if (stationComponent.isVeinCollector)
								{
									dismantleQueryBox = UIMessageBox.Show(Localization.Translate("拆除大型采矿机标题"), Localization.Translate("拆除大型采矿机文字"), Localization.Translate("否"), Localization.Translate("是"), 1, DismantleQueryCancel, DismantleQueryConfirm);
								}
								else
								{
									dismantleQueryBox = UIMessageBox.Show(Localization.Translate("拆除物流站标题"), Localization.Translate("拆除物流站文字"), Localization.Translate("否"), Localization.Translate("是"), 1, DismantleQueryCancel, DismantleQueryConfirm);
								}
								break;
							}
						}
						// Both take-back calls run in full before the check, so items are moved
						// even when only one of the two fails.
						if (buildPreview.objId > 0 && buildPreview.desc.isBattleBase)
						{
							int storageId2 = factory.entityPool[buildPreview.objId].storageId;
							bool flag = factory.factoryStorage.TryTakeBackItems_Storage(player.package, storageId2);
							int battleBaseId = factory.entityPool[buildPreview.objId].battleBaseId;
							bool flag2 = factory.defenseSystem.TryTakeBackItems_BattleBase(player.package, battleBaseId);
							if (!(flag && flag2))
							{
								if (cursorType != 0)
								{
									break;
								}
								dismantleQueryObjectIds.Clear();
								foreach (BuildPreview buildPreview5 in buildPreviews)
								{
									dismantleQueryObjectIds.Add(buildPreview5.objId);
								}
								dismantleQueryBox = UIMessageBox.Show(Localization.Translate("拆除战场分析基站标题"), Localization.Translate("拆除战场分析基站文字"), Localization.Translate("否"), Localization.Translate("是"), 1, DismantleQueryCancel, DismantleQueryConfirm);
								break;
							}
						}
					}
					// Before a single-mode belt is dismantled, its slot 0 to 3 belt neighbours are
					// recorded so a held confirm can keep going along them.
					if (cursorType == 0 && ObjectIsBelt(buildPreview.objId))
					{
						factory.ReadObjectConn(buildPreview.objId, 0, out var _, out neighborId0, out var _);
						factory.ReadObjectConn(buildPreview.objId, 1, out var _, out neighborId1, out var _);
						factory.ReadObjectConn(buildPreview.objId, 2, out var _, out neighborId2, out var _);
						factory.ReadObjectConn(buildPreview.objId, 3, out var _, out neighborId3, out var _);
						if (!ObjectIsBelt(neighborId0))
						{
							neighborId0 = 0;
						}
						if (!ObjectIsBelt(neighborId1))
						{
							neighborId1 = 0;
						}
						if (!ObjectIsBelt(neighborId2))
						{
							neighborId2 = 0;
						}
						if (!ObjectIsBelt(neighborId3))
						{
							neighborId3 = 0;
						}
					}
					if (actionBuild.DoDismantleObject(buildPreview.objId))
					{
						num++;
					}
				}
				if (num > 5)
				{
					VFAudio.Create("demolish-large", null, buildPreviews[0].lpos);
				}
			}
		}
		// While confirm is held in single mode without chain reaction, each preview matching a
		// recorded neighbour is dismantled and its own belt neighbours replace the record. Because
		// the record is updated inside the loop, later previews are matched against the new
		// neighbours.
		if (VFInput._buildConfirm.pressing && cursorType == 0 && !chainReaction)
		{
			int num2 = 0;
			foreach (BuildPreview buildPreview6 in buildPreviews)
			{
				if (buildPreview6.objId == neighborId0 || buildPreview6.objId == neighborId1 || buildPreview6.objId == neighborId2 || buildPreview6.objId == neighborId3)
				{
					if (buildPreview6.condition == EBuildCondition.Ok)
					{
						if (ObjectIsBelt(buildPreview6.objId))
						{
							factory.ReadObjectConn(buildPreview6.objId, 0, out var _, out neighborId0, out var _);
							factory.ReadObjectConn(buildPreview6.objId, 1, out var _, out neighborId1, out var _);
							factory.ReadObjectConn(buildPreview6.objId, 2, out var _, out neighborId2, out var _);
							factory.ReadObjectConn(buildPreview6.objId, 3, out var _, out neighborId3, out var _);
							if (!ObjectIsBelt(neighborId0))
							{
								neighborId0 = 0;
							}
							if (!ObjectIsBelt(neighborId1))
							{
								neighborId1 = 0;
							}
							if (!ObjectIsBelt(neighborId2))
							{
								neighborId2 = 0;
							}
							if (!ObjectIsBelt(neighborId3))
							{
								neighborId3 = 0;
							}
						}
						if (actionBuild.DoDismantleObject(buildPreview6.objId))
						{
							num2++;
						}
					}
				}
			}
			if (num2 > 5)
			{
				VFAudio.Create("demolish-large", null, buildPreviews[0].lpos);
			}
			// The list is cleared so the same previews are not handled again before the next tick
			// rebuilds them.
			buildPreviews.Clear();
		}
		else if (VFInput._buildConfirm.pressing && cursorType == 1)
		{
			// Area mode and released confirm drop the recorded neighbours, so a later press does
			// not resume an old belt sweep.
			neighborId0 = 0;
			neighborId1 = 0;
			neighborId2 = 0;
			neighborId3 = 0;
		}
		else
		{
			neighborId0 = 0;
			neighborId1 = 0;
			neighborId2 = 0;
			neighborId3 = 0;
		}
	}
}
