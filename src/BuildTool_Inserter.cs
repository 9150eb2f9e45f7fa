/*
 * Places one inserter between two objects in two stages. In stage 0 the player clicks an object
 * that has slots or is a belt, which becomes the start. In stage 1 every tick pairs the start's
 * slot poses with the target's, scores them by angle and picks the pair nearest the mouse ray as a
 * single BuildPreview. _OnTick runs the steps in a fixed order: raycast state feeds
 * DeterminePreviews, whose preview CheckBuildConditions judges before a confirm click lets
 * CreatePrebuilds turn it into a prebuild with its connections. The Notify overrides keep the
 * stored object ids valid when objects are built, dismantled or killed.
 */
using NGPT;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;





/// <summary>
/// Build tool whose per-tick state lives in public fields so the model, gizmo and tip code can read
/// it; object ids follow one sign rule throughout: positive for entities, negative for prebuilds, 0
/// for none.
/// </summary>
public class BuildTool_Inserter : BuildTool
{
    /// <summary>
    /// Item looked up from controller.cmd.refId on every tick; null when that id matches no item.
    /// </summary>
    public ItemProto handItem;

    /// <summary>
    /// Prefab used for the preview; null when the hand item cannot be built or its prefab has no
    /// object, which makes _OnTick close the tool.
    /// </summary>
    public PrefabDesc handPrefabDesc;

    /// <summary>
    /// Set when the ground hit is on the terrain or water layer; passed to Snap as its second
    /// argument.
    /// </summary>
    public bool castTerrain;

    public bool castPlatform;

    public bool castGround;

    /// <summary>
    /// True when the first entity or prebuild under the cursor is a destroyed prebuild; it stops
    /// the overlap fallback from picking some other object.
    /// </summary>
    public bool castTargetIsDestroy;

    public bool castObject;

    /// <summary>
    /// Id of the object under the cursor, using the entity/prebuild sign rule; reset to 0 at the
    /// start of every raycast.
    /// </summary>
    public int castObjectId;

    public Vector3 castObjectPos;

    /// <summary>
    /// Object picked on the stage-0 click. DeterminePreviews sets it back to 0 whenever the stage
    /// is 0, so it only survives while in stage 1.
    /// </summary>
    public int startObjectId;

    /// <summary>
    /// Cursor target at the moment the start was picked; it adds a distance term to the pair score.
    /// </summary>
    public Vector3 startObjectPos;

    /// <summary>
    /// True only when an object that has slot poses or is a belt is under the cursor.
    /// </summary>
    public bool cursorValid;

    public Vector3 cursorTarget;

    public Vector3 castGroundPos = Vector3.zero;

    public Vector3 castGroundPosSnapped = Vector3.zero;

    /// <summary>
    /// Set by DeterminePreviews when a pose pair or a too-skew fallback pose was found;
    /// ConfirmOperation ignores clicks while it is false.
    /// </summary>
    public bool waitForConfirm;

    private UIGame uiGame;

    /// <summary>
    /// Four candidate facings around a belt piece, all at the piece origin, rotated 0, 90, 180 and
    /// -90 degrees about the local Y axis. They are turned into world poses by each belt entity's
    /// position and rotation.
    /// </summary>
    private Pose[] belt_slots = new Pose[] 
    {
        new Pose(new Vector3(0f, 0f, 0f), Quaternion.identity),
        new Pose(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f)),
        new Pose(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f)),
        new Pose(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, -90f, 0f)),
    };

    /// <summary>
    /// Pairs accepted in the current tick. They are rebuilt from scratch each tick, and the one
    /// nearest the mouse ray becomes the preview.
    /// </summary>
    public List<PosePair> posePairs;

    /// <summary>
    /// World-space slot poses on the start side, including nearby belts on the same cargo path;
    /// rebuilt each tick.
    /// </summary>
    public List<SlotPoint> startSlots;

    public List<SlotPoint> endSlots;

    /// <summary>
    /// One candidate placement: which object and slot each end attaches to, the world pose at each
    /// end, and the worst alignment angle found for it.
    /// </summary>
    public struct PosePair
    {
        public bool valid;

        public int startObjectId;

        public int endObjectId;

        /// <summary>
        /// Index into the object's local slots, or -1 when the pose came from belt_slots or was
        /// slid along a belt.
        /// </summary>
        public int startSlot;

        public int endSlot;

        public Pose startPose;

        public Pose endPose;

        /// <summary>
        /// Path-point index the end was slid to, minus the belt's clamped pivot index; 0 when no
        /// slide was accepted. Example: slid to point 57 with pivot 55 gives 2.
        /// </summary>
        public int startOffset;

        public int endOffset;

        /// <summary>
        /// Worst alignment angle in degrees; lower is better. The pair with the lowest score wins,
        /// and bias adds 0.06 per degree to that score.
        /// </summary>
        public float bias;
    }

    public struct SlotPoint
    {
        public int objId;

        /// <summary>
        /// Position in the object's local slot array, or -1 for belt facings. Deduplication keys on
        /// objId plus this index.
        /// </summary>
        public int slotIdx;

        public Pose pose;
    }

    /// <summary>
    /// Caches the game UI and allocates the three working lists with room for 64 entries each.
    /// </summary>
    protected override void _OnInit()
    {
        uiGame = UIRoot.instance.uiGame;
        posePairs = new List<PosePair>(64);
        startSlots = new List<SlotPoint>(64);
        endSlots = new List<SlotPoint>(64);
    }

    /// <summary>
    /// Empties and drops the working lists; _OnInit must run again before the next tick uses them.
    /// </summary>
    protected override void _OnFree()
    {
        posePairs.Clear();
        startSlots.Clear();
        endSlots.Clear();
        posePairs = null;
        startSlots = null;
        endSlots = null;
    }

    protected override void _OnOpen()
    {
    }

    /// <summary>
    /// The build tip is opened only in DeterminePreviews, so closing the tool must also close it.
    /// </summary>
    protected override void _OnClose()
    {
        uiGame.CloseInserterBuildTip();
    }

    /// <summary>
    /// The order matters. Raycast state feeds DeterminePreviews, and colliders are updated for the
    /// cursor before the preview models. CheckBuildConditions sets the condition that picks the
    /// preview material, so it comes before UpdatePreviewModelConditions. ConfirmOperation has
    /// already reset the stage to 0 before CreatePrebuilds runs.
    /// </summary>
    protected override void _OnTick(long time)
    {
        // When the hand no longer holds a buildable item with an object, the tool closes for this
        // tick instead of drawing previews.
        if (!UpdateHandItem())
        {
            _Close();
            return;
        }
        UpdateRaycast();
        DeterminePreviews();
        UpdateCollidersForCursor();
        UpdatePreviewModels(actionBuild.model);
        bool flag = CheckBuildConditions();
        UpdatePreviewModelConditions(actionBuild.model);
        UpdateGizmos(actionBuild.model);
        if (ConfirmOperation(flag))
        {
            CreatePrebuilds();
        }
    }

    /// <returns>If false, building should be canceled.</returns>
    public override bool DetermineActive()
    {
        return actionBuild.blueprintMode == EBlueprintMode.None && controller.cmd.mode == 3;
    }

    /// <summary>
    /// Takes the prefab from the item's model when the model exists, and from the item itself
    /// otherwise. A prefab without hasObject counts as none. Returns true only when a usable prefab
    /// was found.
    /// </summary>
    public bool UpdateHandItem()
    {
        handItem = LDB.items.Select(controller.cmd.refId);
        if (handItem != null && handItem.IsEntity && handItem.CanBuild)
        {
            ModelProto modelProto = LDB.models.Select(handItem.ModelIndex);
            if (modelProto != null)
            {
                handPrefabDesc = modelProto.prefabDesc;
            }
            else
            {
                handPrefabDesc = handItem.prefabDesc;
            }
            if (!handPrefabDesc.hasObject)
            {
                handPrefabDesc = null;
            }
        }
        else
        {
            handPrefabDesc = null;
        }
        return handPrefabDesc != null;
    }

    /// <summary>
    /// Clears every cast field, then finds a ground point, then picks an object from the raycast
    /// hits or, failing that, from overlaps near the ground point. Objects with no slots that are
    /// not belts are rejected. cursorValid and cmd.state end up true only when an object survives.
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
        castTargetIsDestroy = false;
        cursorValid = false;
        cursorTarget = Vector3.zero;
        // Nothing is cast while the pointer is over the GUI or off screen, so every cast field
        // stays cleared.
        if (!VFInput.onGUI && VFInput.inScreen)
        {
            RaycastHit hit;
            // Layer mask used for all three ground rays in this method.
            int mask = 8720;

            // Get the ground position
            castGround = Physics.Raycast(mouseRay, out hit, 400f, mask, QueryTriggerInteraction.Collide);
            if (!castGround)
            {
                // When the forward ray misses within 400 units, a second ray is cast from 200
                // units out back toward the ray origin, covering the first 200 units from the
                // other side.
                castGround = Physics.Raycast(new Ray(mouseRay.GetPoint(200f), -mouseRay.direction), out hit, 200f, mask, QueryTriggerInteraction.Collide);
            }
            if (castGround)
            {
                Layer layer = (Layer)hit.collider.gameObject.layer;
                castTerrain = layer == Layer.Terrain || layer == Layer.Water;
                castPlatform = layer == Layer.Platform;
                // The raw hit point is written to both the tool field and cmd.target; cmd.target
                // is overwritten again below when an object is found.
                castGroundPos = (controller.cmd.target = hit.point);
                castGroundPosSnapped = actionBuild.planetAux.Snap(castGroundPos, castTerrain);
                controller.cmd.test = castGroundPosSnapped;
                Vector3 normalized = castGroundPosSnapped.normalized;
                // Casts down the direction from the origin to the snapped point, from 10 units
                // above it over 20 units, so cmd.test gets the actual surface height under the
                // snapped point.
                if (Physics.Raycast(new Ray(castGroundPosSnapped + normalized * 10f, -normalized), out hit, 20f, mask, QueryTriggerInteraction.Collide))
                {
                    controller.cmd.test = hit.point;
                }
                cursorTarget = castGroundPosSnapped;
            }


            // Scans the raycast hits in order and stops at the first entity or prebuild. A
            // destroyed prebuild ends the scan with no object picked and only sets
            // castTargetIsDestroy.
            int castAllCount = controller.cmd.raycast.castAllCount;
            RaycastData[] castAll = controller.cmd.raycast.castAll;
            int num2 = 0;
            for (int i = 0; i < castAllCount; i++)
            {
                if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                {
                    if (castAll[i].objType == EObjectType.Prebuild)
                    {
                        int index = castAll[i].objId;
                        PrebuildData prebuildData = factory.prebuildPool[index];
                        if (prebuildData.id > 0 && prebuildData.isDestroyed)
                        {
                            castTargetIsDestroy = prebuildData.isDestroyed;
                            break;
                        }
                    }
                    // Applies the sign rule: an entity id stays positive and a prebuild id is
                    // negated.
                    num2 = ((castAll[i].objType == EObjectType.Entity) ? castAll[i].objId : (-castAll[i].objId));
                    break;
                }
            }
            if (num2 != 0)
            {
                castObject = true;
                castObjectId = num2;
                castObjectPos = GetObjectPose(num2).position;
            }
            // Fallback when no hit qualified: take the first object overlapping cursorTarget,
            // which here is the snapped ground point, or zero when the ground was missed.
            if (!castObject && !castTargetIsDestroy)
            {
                GetOverlappedObjectsNonAlloc(cursorTarget, 0.3f, 3f, ignoreAltitude: false);
                if (_overlappedCount > 0)
                {
                    castObject = true;
                    castObjectId = _overlappedIds[0];
                    castObjectPos = GetObjectPose(castObjectId).position;
                }
            }
            if (castObject)
            {
                // An object is dropped when its prefab has neither slot poses nor belt status. A
                // null prefab keeps the object.
                PrefabDesc prefabDesc = GetPrefabDesc(castObjectId);
                if (prefabDesc != null && (prefabDesc.slotPoses == null || prefabDesc.slotPoses.Length == 0) && !prefabDesc.isBelt)
                {
                    castObject = false;
                    castObjectId = 0;
                    castObjectPos = Vector3.zero;
                }
            }
            if (castObject)
            {
                cursorTarget = castObjectPos;
                controller.cmd.test = castObjectPos;
                cursorValid = true;
            }
        }
        // cmd.state mirrors cursorValid. cmd.target is moved to the object only when one is valid;
        // otherwise it keeps the ground hit point.
        controller.cmd.state = (cursorValid ? 1 : 0);
        if (cursorValid)
        {
            controller.cmd.target = cursorTarget;
        }
    }

    /// <summary>
    /// Resets the per-tick lists and the confirm flag, then runs the current stage. Stage 0 waits
    /// for a click on a slotted object or belt and moves to stage 1. Stage 1 collects start and end
    /// slot poses, scores every pair, and writes the best one into a single BuildPreview, or marks
    /// it NeedConn or TooSkew. It also drives the inserter build tip.
    /// </summary>
    public void DeterminePreviews()
    {
        waitForConfirm = false;
        bool readyToBuild = false;
        posePairs.Clear();
        startSlots.Clear();
        endSlots.Clear();
        if (controller.cmd.stage == 0)
        {
            if (!VFInput.onGUI)
            {
                UICursor.SetCursor(ECursor.TargetOut);
            }
            actionBuild.model.cursorText = Localization.Translate("选择起始物体");
            // The hint prompt is shown only in a small game: fewer than 400 entities in this
            // factory and exactly one factory.
            if (factory.entityCount < 400 && gameData.factoryCount == 1)
            {
                actionBuild.model.promptText = Localization.Translate("分拣器建造提示0");
            }
            buildPreviews.Clear();
            if (cursorValid)
            {
                // A belt's own slot array is ignored in favour of belt_slots, so a belt always
                // offers four facings.
                Pose[] array = GetLocalSlots(castObjectId);
                bool beltr = ObjectIsBelt(castObjectId);
                if (beltr)
                {
                    array = belt_slots;
                }
                if (array.Length != 0)
                {
                    UICursor.SetCursor(ECursor.TargetA);
                    // Clicking a valid object fixes it as the start and advances to stage 1. The
                    // left click is marked as used, and the start sound plays at the object.
                    if (VFInput._buildConfirm.onDown)
                    {
                        VFInput.UseMouseLeft();
                        startObjectId = castObjectId;
                        startObjectPos = cursorTarget;
                        controller.cmd.stage = 1;
                        VFAudio.Create("build-start", null, castObjectPos, play: true);
                    }
                    if(!beltr)
                    {
                        actionBuild.model.cursorText = Localization.Translate("选择起始物体");
                    }
                    else
                    {
                        actionBuild.model.cursorText = "";
                    }
                    
                }
                else
                {
                    actionBuild.model.cursorText = Localization.Translate("物体出入货物");
                    actionBuild.model.cursorState = -1;
                }
            }
            else if (castObjectId < 0)
            {
                actionBuild.model.cursorText = Localization.Translate("已建成物体");
                actionBuild.model.cursorState = -1;
            }
        }
        else if (controller.cmd.stage == 1)
        {
            if (!VFInput.onGUI)
            {
                UICursor.SetCursor(ECursor.TargetIn);
            }
            // Stage 1 always works on exactly one preview, growing or trimming the list to size
            // one.
            while (buildPreviews.Count < 1)
            {
                buildPreviews.Add(new BuildPreview());
            }
            while (buildPreviews.Count > 1)
            {
                buildPreviews.RemoveAt(buildPreviews.Count - 1);
            }
            if (factory.entityCount < 400 && gameData.factoryCount == 1)
            {
                actionBuild.model.promptText = Localization.Translate("分拣器建造提示1");
            }
            BuildPreview buildPreview = buildPreviews[0];
            List<BuildPreview> templatePreviews = actionBuild.templatePreviews;
            // The first template preview is reused only if it is an inserter. Cloning it carries
            // its settings, such as the filter used below. Item, prefab and all four pose fields
            // are then overwritten, so no placement carries over.
            BuildPreview buildPreview2 = ((templatePreviews.Count > 0) ? templatePreviews[0] : null);
            if (buildPreview2 != null && buildPreview2.desc != null && !buildPreview2.desc.isInserter)
            {
                buildPreview2 = null;
            }
            if (buildPreview2 != null)
            {
                buildPreview.Clone(buildPreview2);
            }
            else
            {
                buildPreview.ResetAll();
            }
            buildPreview.item = handItem;
            buildPreview.desc = handPrefabDesc;
            buildPreview.needModel = true;
            buildPreview.isConnNode = false;
            buildPreview.genNearColliderArea2 = 0f;
            buildPreview.lpos = Vector3.zero;
            buildPreview.lrot = Quaternion.identity;
            buildPreview.lpos2 = Vector3.zero;
            buildPreview.lrot2 = Quaternion.identity;
            // Pairs are searched only when the target differs from the start and both are built
            // entities; prebuilds have negative ids and are excluded.
            if (cursorValid && startObjectId != castObjectId && startObjectId > 0 && castObjectId > 0)
            {
                CargoTraffic cargoTraffic = factory.cargoTraffic;
                EntityData[] entityPool = factory.entityPool;
                BeltComponent[] beltPool = cargoTraffic.beltPool;
                Pose objectPose = GetObjectPose(startObjectId);
                bool beltr_a = ObjectIsBelt(startObjectId);
                Pose[] localSlots = GetLocalSlots(startObjectId);
                int objId = castObjectId;
                Pose objectPose2 = GetObjectPose(objId);
                bool beltr_b = ObjectIsBelt(objId);
                Pose[] localSlots2 = GetLocalSlots(objId);

                bool measureInserter = false;
                PosePair posePair = default(PosePair);
                // Lowest bias seen across all candidates. posePair keeps that candidate so a
                // TooSkew preview can still be shown when none is accepted.
                float minPairBias = 180f;

                // For a belt start, every belt entity on the same cargo path within 42 path points
                // of the start belt's pivot adds the four belt facings. Example: pivot at 100
                // includes a belt at 130 (distance 30) but not one at 150 (distance 50).
                if (beltr_a)
                {
                    BeltComponent beltComponent = beltPool[entityPool[startObjectId].beltId];
                    CargoPath cargoPath = cargoTraffic.GetCargoPath(beltComponent.segPathId);
                    int num = beltComponent.segIndex + beltComponent.segPivotOffset;
                    for (int j = 0; cargoPath != null && j < cargoPath.belts.Count; j++)
                    {
                        int entityId = beltPool[cargoPath.belts[j]].entityId;
                        if (entityId <= 0)
                        {
                            continue;
                        }
                        int num2 = beltPool[cargoPath.belts[j]].segIndex + beltPool[cargoPath.belts[j]].segPivotOffset - num;
                        if (num2 < 0)
                        {
                            num2 = -num2;
                        }
                        if (num2 >= 42)
                        {
                            continue;
                        }
                        foreach (Pose pose in belt_slots)
                        {
                            startSlots.Add(new SlotPoint
                            {
                                objId = entityId,
                                pose = pose.GetTransformedBy(new Pose(entityPool[entityId].pos, entityPool[entityId].rot)),
                                slotIdx = -1
                            });
                        }
                    }
                }
                // The start object's own slots are added as well, transformed from local to world
                // space by its pose, and keep their slot indices.
                for (int k = 0; k < localSlots.Length; k++)
                {
                    startSlots.Add(new SlotPoint
                    {
                        objId = startObjectId,
                        pose = localSlots[k].GetTransformedBy(objectPose),
                        slotIdx = k
                    });
                }
                // Same collection as for the start, applied to the end object and its cargo path.
                if (beltr_b)
                {
                    BeltComponent beltComponent2 = beltPool[entityPool[objId].beltId];
                    CargoPath cargoPath2 = cargoTraffic.GetCargoPath(beltComponent2.segPathId);
                    int num4 = beltComponent2.segIndex + beltComponent2.segPivotOffset;
                    for (int l = 0; cargoPath2 != null && l < cargoPath2.belts.Count; l++)
                    {
                        int entityId2 = beltPool[cargoPath2.belts[l]].entityId;
                        if (entityId2 <= 0)
                        {
                            continue;
                        }
                        int num5 = beltPool[cargoPath2.belts[l]].segIndex + beltPool[cargoPath2.belts[l]].segPivotOffset - num4;
                        if (num5 < 0)
                        {
                            num5 = -num5;
                        }
                        if (num5 >= 42)
                        {
                            continue;
                        }
                        foreach (Pose pose2 in belt_slots)
                        {
                            endSlots.Add(new SlotPoint
                            {
                                objId = entityId2,
                                pose = pose2.GetTransformedBy(new Pose(entityPool[entityId2].pos, entityPool[entityId2].rot)),
                                slotIdx = -1
                            });
                        }
                    }
                }
                for (int m = 0; m < localSlots2.Length; m++)
                {
                    endSlots.Add(new SlotPoint
                    {
                        objId = objId,
                        pose = localSlots2[m].GetTransformedBy(objectPose2),
                        slotIdx = m
                    });
                }

                // Slots whose entityPool index are the same are actually the same slot.
                // Remove duplicates.
                for (int j = 1; j < startSlots.Count; j++)
                {
                    bool shouldRemove = false;
                    for (int k = 0; k < j; k++)
                    {
                        if(startSlots[j].objId == startSlots[k].objId && startSlots[j].slotIdx == startSlots[k].slotIdx)
                        {
                            
                            shouldRemove = true;
                            break;
                        }
                    }
                    if(shouldRemove)
                    {
                        startSlots.RemoveAt(j);
                        j--;
                    }
                }
                for (int j = 1; j < endSlots.Count; j++)
                {
                    bool shouldRemove = false;
                    for (int k = 0; k < j; k++)
                    {
                        if (endSlots[j].objId == endSlots[k].objId && endSlots[j].slotIdx == endSlots[k].slotIdx)
                        {

                            shouldRemove = true;
                            break;
                        }
                    }
                    if (shouldRemove)
                    {
                        endSlots.RemoveAt(j);
                        j--;
                    }
                }


                // Matching Slots
                for (int i = 0; i < startSlots.Count; i++)
                {
                    for (int j = 0; j < endSlots.Count; j++)
                    {
                        PosePair newPosePair = new PosePair()
                        {
                            valid = true,
                            startObjectId = startSlots[i].objId,
                            startSlot = startSlots[i].slotIdx,
                            startPose = startSlots[i].pose,
                            startOffset = 0,
                            endObjectId = endSlots[j].objId,
                            endSlot = endSlots[j].slotIdx,
                            endPose = endSlots[j].pose,
                            endOffset = 0,
                            bias = 0f,
                        };
                        bool startIsBelt = ObjectIsBelt(newPosePair.startObjectId);
                        bool endIsBelt = ObjectIsBelt(newPosePair.endObjectId);
                        // _dir points from the end pose to the start pose, and _dir2 from start to
                        // end; each slot should face along the one pointing away from it.
                        Vector3 _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                        Vector3 _dir2 = -_dir;


                        // Tries turning a belt facing by 90, 180 and -90 degrees about its own Y
                        // axis, each step applied to the rotation so far, and keeps any turn whose
                        // forward is within 40 degrees of the direction to the other end. Example:
                        // with the end to the belt's right, the 90-degree turn is taken and the
                        // later steps then fail.
                        if (startIsBelt)
                        {
                            Quaternion _r = Quaternion.identity;
                            Vector3 _rr = Vector3.zero;
                            _r = newPosePair.startPose.rotation * Quaternion.Euler(0, 90, 0);
                            _rr = Maths.Forward(_r);
                            if (Vector3.Angle(_dir2, _rr) < 40f)
                            {
                                newPosePair.startPose.rotation = _r;
                            }
                            _r = newPosePair.startPose.rotation * Quaternion.Euler(0, 180, 0);
                            _rr = Maths.Forward(_r);
                            if (Vector3.Angle(_dir2, _rr) < 40f)
                            {
                                newPosePair.startPose.rotation = _r;
                            }
                            _r = newPosePair.startPose.rotation * Quaternion.Euler(0, -90, 0);
                            _rr = Maths.Forward(_r);
                            if (Vector3.Angle(_dir2, _rr) < 40f)
                            {
                                newPosePair.startPose.rotation = _r;
                            }
                        }

                        if (endIsBelt)
                        {
                            Quaternion _r = Quaternion.identity;
                            Vector3 _rr = Vector3.zero;
                            _r = newPosePair.endPose.rotation * Quaternion.Euler(0, 90, 0);
                            _rr = Maths.Forward(_r);
                            if (Vector3.Angle(_dir, _rr) < 40f)
                            {
                                newPosePair.endPose.rotation = _r;
                            }
                            _r = newPosePair.endPose.rotation * Quaternion.Euler(0, 180, 0);
                            _rr = Maths.Forward(_r);
                            if (Vector3.Angle(_dir, _rr) < 40f)
                            {
                                newPosePair.endPose.rotation = _r;
                            }
                            _r = newPosePair.endPose.rotation * Quaternion.Euler(0, -90, 0);
                            _rr = Maths.Forward(_r);
                            if (Vector3.Angle(_dir, _rr) < 40f)
                            {
                                newPosePair.endPose.rotation = _r;
                            }
                        }

                        // bias is the larger of the two angles between a slot's forward and the
                        // line to the other end. bias2 is how far the two forwards are from
                        // pointing exactly opposite. Two slots facing each other head-on score 0
                        // on both.
                        float bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                        float bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                        // A belt feeding a building is dropped when the building slot's forward is
                        // more than 80 degrees from the direction from that building's centre to
                        // the belt point, so the slot must face out toward the belt. The next
                        // branch applies the mirror rule.
                        if (startIsBelt && !endIsBelt)
                        {
                            Vector3 toPosition = GetObjectPose(newPosePair.endObjectId).position;
                            if (Vector3.Angle(newPosePair.endPose.forward, newPosePair.startPose.position - toPosition) > 80f)
                            {
                                continue;
                            }
                        }
                        else if (endIsBelt && !beltr_a)
                        {
                            Vector3 toPosition2 = GetObjectPose(newPosePair.startObjectId).position;
                            if (Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.position - toPosition2) > 80f)
                            {
                                continue;
                            }
                        }

                        if (startIsBelt || endIsBelt)
                        {
                            // With a belt involved, angles are folded to their distance from the
                            // nearest multiple of 90 degrees. Example: 88 gives |Repeat(133, 90) -
                            // 45| = |43 - 45| = 2, and 60 gives 30.
                            bias = Mathf.Abs(Mathf.Repeat(bias + 45f, 90f) - 45f);
                            bias2 = Mathf.Abs(Mathf.Repeat(bias2 + 45f, 90f) - 45f);
                        }
                        if (bias2 > bias)
                        {
                            bias = bias2;
                        }
                        // Every candidate, accepted or not, can become the best-bias fallback.
                        if (bias < minPairBias)
                        {
                            newPosePair.bias = bias;
                            minPairBias = bias;
                            posePair = newPosePair;
                        }
                        // Below 40 degrees the pair is refined or accepted by case; at 40 or more
                        // it only marks that an inserter could be measured.
                        if (bias < 40f)
                        {
                            // When both ends are belts, the end is first slid along the end belt's
                            // path, and then the start along the start belt's path. The second
                            // pass begins from the poses the first pass left and runs whether or
                            // not the first pass accepted, so up to two entries can be added.
                            if (startIsBelt && endIsBelt)
                            {
                                bool flag5 = false;
                                int beltId = factory.entityPool[newPosePair.endObjectId].beltId;
                                Assert.Positive(beltId);
                                BeltComponent beltComponent3 = beltPool[beltId];
                                Assert.Positive(beltComponent3.segPathId);
                                int segPathId = beltComponent3.segPathId;
                                CargoPath cargoPath3 = cargoTraffic.GetCargoPath(segPathId);
                                Assert.NotNull(cargoPath3);
                                // The segment range runs from segIndex to segIndex plus segLength,
                                // with the pivot at segIndex plus segPivotOffset. All three are
                                // clamped into [4, pathLength - 6], which keeps k + 1 within the
                                // path's point arrays. Example: pathLength 20 clamps to [4, 14].
                                int num7 = beltComponent3.segIndex;
                                int num8 = beltComponent3.segIndex + beltComponent3.segLength;
                                int num9 = beltComponent3.segIndex + beltComponent3.segPivotOffset;
                                if (num7 < 4)
                                {
                                    num7 = 4;
                                }
                                if (num7 > cargoPath3.pathLength - 5 - 1)
                                {
                                    num7 = cargoPath3.pathLength - 5 - 1;
                                }
                                if (num8 < 4)
                                {
                                    num8 = 4;
                                }
                                if (num8 > cargoPath3.pathLength - 5 - 1)
                                {
                                    num8 = cargoPath3.pathLength - 5 - 1;
                                }
                                if (num9 < 4)
                                {
                                    num9 = 4;
                                }
                                if (num9 > cargoPath3.pathLength - 5 - 1)
                                {
                                    num9 = cargoPath3.pathLength - 5 - 1;
                                }
                                for (int k = num7; k < num8; k++)
                                {
                                    // Projects the start slot's forward line forward by the length
                                    // of _dir2 along it, then takes the result of
                                    // ClosestPoint2Straight for the segment k to k+1 as the
                                    // interpolation parameter of the nearest point on that
                                    // segment. Only values in [0, 1], that is points on the
                                    // segment, are used.
                                    float d2 = Vector3.Dot(_dir2, newPosePair.startPose.forward);
                                    Vector3 vector4 = cargoPath3.pointPos[k];
                                    Vector3 vector5 = cargoPath3.pointPos[k + 1];
                                    Vector3 to = newPosePair.startPose.position + newPosePair.startPose.forward * d2;
                                    float num10 = Kit.ClosestPoint2Straight(vector4, vector5, to);
                                    if (num10 >= 0f && num10 <= 1f)
                                    {
                                        // Moves the end onto the path at that parameter, 0.15
                                        // units toward the origin, with the rotation interpolated
                                        // between the two path points. It is then re-faced with
                                        // the same three turns.
                                        newPosePair.endPose.position = vector4 + (vector5 - vector4) * num10;
                                        newPosePair.endPose.position -= newPosePair.endPose.position.normalized * 0.15f;
                                        newPosePair.endPose.rotation = Quaternion.Slerp(cargoPath3.pointRot[k], cargoPath3.pointRot[k + 1], num10);
                                        Quaternion _r = Quaternion.identity;
                                        Vector3 _rr = Vector3.zero;
                                        _r = newPosePair.endPose.rotation * Quaternion.Euler(0, 90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir, _rr) < 40f)
                                        {
                                            newPosePair.endPose.rotation = _r;
                                        }
                                        _r = newPosePair.endPose.rotation * Quaternion.Euler(0, 180, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir, _rr) < 40f)
                                        {
                                            newPosePair.endPose.rotation = _r;
                                        }
                                        _r = newPosePair.endPose.rotation * Quaternion.Euler(0, -90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir, _rr) < 40f)
                                        {
                                            newPosePair.endPose.rotation = _r;
                                        }

                                        _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                        _dir2 = -_dir;
                                        // After sliding, the bias is recomputed without the
                                        // 90-degree fold. Acceptance needs under 11 degrees, which
                                        // is tighter than the 40 degrees that let the pair reach
                                        // this point.
                                        bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                        bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                        if (bias2 > bias)
                                        {
                                            bias = bias2;
                                        }
                                        if (bias < minPairBias)
                                        {
                                            newPosePair.bias = bias;
                                            minPairBias = bias;
                                            posePair = newPosePair;
                                        }
                                        if(bias < 11f)
                                        {
                                            newPosePair.bias = bias;
                                            // The path offset is stored relative to the clamped
                                            // pivot, and the first accepted segment ends the
                                            // slide.
                                            newPosePair.endOffset = k - num9;
                                            posePairs.Add(newPosePair);
                                            flag5 = true;
                                            break;
                                        }
                                    }
                                }
                                int beltId2 = factory.entityPool[newPosePair.startObjectId].beltId;
                                Assert.Positive(beltId2);
                                BeltComponent beltComponent5 = beltPool[beltId2];
                                Assert.Positive(beltComponent5.segPathId);
                                int segPathId2 = beltComponent5.segPathId;
                                CargoPath cargoPath5 = cargoTraffic.GetCargoPath(segPathId2);
                                Assert.NotNull(cargoPath5);
                                int num17 = beltComponent5.segIndex;
                                int num18 = beltComponent5.segIndex + beltComponent5.segLength;
                                int num19 = beltComponent5.segIndex + beltComponent5.segPivotOffset;
                                if (num17 < 4)
                                {
                                    num17 = 4;
                                }
                                if (num17 > cargoPath5.pathLength - 5 - 1)
                                {
                                    num17 = cargoPath5.pathLength - 5 - 1;
                                }
                                if (num18 < 4)
                                {
                                    num18 = 4;
                                }
                                if (num18 > cargoPath5.pathLength - 5 - 1)
                                {
                                    num18 = cargoPath5.pathLength - 5 - 1;
                                }
                                if (num19 < 4)
                                {
                                    num19 = 4;
                                }
                                if (num19 > cargoPath5.pathLength - 5 - 1)
                                {
                                    num19 = cargoPath5.pathLength - 5 - 1;
                                }
                                for (int k = num17; k < num18; k++)
                                {
                                    // Mirror of the first pass: the end slot's forward line is
                                    // projected toward the start belt, and the start is slid and
                                    // re-faced.
                                    float d2 = Vector3.Dot(_dir, newPosePair.endPose.forward);
                                    Vector3 vector8 = cargoPath5.pointPos[k];
                                    Vector3 vector9 = cargoPath5.pointPos[k + 1];
                                    Vector3 to = newPosePair.endPose.position + newPosePair.endPose.forward * d2;
                                    float num20 = Kit.ClosestPoint2Straight(vector8, vector9, to);
                                    if (num20 >= 0f && num20 <= 1f)
                                    {
                                        newPosePair.startPose.position = vector8 + (vector9 - vector8) * num20;
                                        newPosePair.startPose.position -= newPosePair.startPose.position.normalized * 0.15f;
                                        newPosePair.startPose.rotation = Quaternion.Slerp(cargoPath5.pointRot[k], cargoPath5.pointRot[k + 1], num20);
                                        Quaternion _r = Quaternion.identity;
                                        Vector3 _rr = Vector3.zero;
                                        _r = newPosePair.startPose.rotation * Quaternion.Euler(0, 90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir2, _rr) < 40f)
                                        {
                                            newPosePair.startPose.rotation = _r;
                                        }
                                        _r = newPosePair.startPose.rotation * Quaternion.Euler(0, 180, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir2, _rr) < 40f)
                                        {
                                            newPosePair.startPose.rotation = _r;
                                        }
                                        _r = newPosePair.startPose.rotation * Quaternion.Euler(0, -90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir2, _rr) < 40f)
                                        {
                                            newPosePair.startPose.rotation = _r;
                                        }

                                        _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                        _dir2 = -_dir;
                                        bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                        bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                        if (bias2 > bias)
                                        {
                                            bias = bias2;
                                        }
                                        if (bias < minPairBias)
                                        {
                                            newPosePair.bias = bias;
                                            minPairBias = bias;
                                            posePair = newPosePair;
                                        }
                                        if (bias < 11f)
                                        {
                                            newPosePair.bias = bias;
                                            newPosePair.startOffset = k - num19;
                                            posePairs.Add(newPosePair);
                                            flag5 = true;
                                            break;
                                        }
                                    }
                                }
                                // When neither slide was accepted, the poses as they now stand are
                                // scored unfolded and added if under 11 degrees, with zero
                                // offsets.
                                if (!flag5)
                                {
                                    _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                    _dir2 = -_dir;
                                    bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                    bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                    if (bias2 > bias)
                                    {
                                        bias = bias2;
                                    }
                                    if (bias < 11f)
                                    {
                                        newPosePair.bias = bias;
                                        posePairs.Add(newPosePair);
                                    }
                                }
                            }
                            else if (endIsBelt)
                            {
                                int beltId3 = factory.entityPool[newPosePair.endObjectId].beltId;
                                Assert.Positive(beltId3);
                                BeltComponent beltComponent7 = beltPool[beltId3];
                                Assert.Positive(beltComponent7.segPathId);
                                int segPathId3 = beltComponent7.segPathId;
                                CargoPath cargoPath7 = cargoTraffic.GetCargoPath(segPathId3);
                                Assert.NotNull(cargoPath7);
                                int num24 = beltComponent7.segIndex;
                                int num25 = beltComponent7.segIndex + beltComponent7.segLength;
                                int num26 = beltComponent7.segIndex + beltComponent7.segPivotOffset;
                                if (num24 < 4)
                                {
                                    num24 = 4;
                                }
                                if (num24 > cargoPath7.pathLength - 5 - 1)
                                {
                                    num24 = cargoPath7.pathLength - 5 - 1;
                                }
                                if (num25 < 4)
                                {
                                    num25 = 4;
                                }
                                if (num25 > cargoPath7.pathLength - 5 - 1)
                                {
                                    num25 = cargoPath7.pathLength - 5 - 1;
                                }
                                if (num26 < 4)
                                {
                                    num26 = 4;
                                }
                                if (num26 > cargoPath7.pathLength - 5 - 1)
                                {
                                    num26 = cargoPath7.pathLength - 5 - 1;
                                }
                                
                                bool shouldBreak = false;
                                for (int k = num24; k < num25; k++)
                                {
                                    float d2 = Vector3.Dot(_dir2, newPosePair.startPose.forward);
                                    Vector3 vector12 = cargoPath7.pointPos[k];
                                    Vector3 vector13 = cargoPath7.pointPos[k + 1];
                                    Vector3 to = newPosePair.startPose.position + newPosePair.startPose.forward * d2;
                                    float num28 = Kit.ClosestPoint2Straight(vector12, vector13, to);
                                    if (num28 >= 0f && num28 <= 1f)
                                    {
                                        newPosePair.endPose.position = vector12 + (vector13 - vector12) * num28;
                                        newPosePair.endPose.position -= newPosePair.endPose.position.normalized * 0.15f;
                                        newPosePair.endPose.rotation = Quaternion.Slerp(cargoPath7.pointRot[k], cargoPath7.pointRot[k + 1], num28);
                                        Quaternion _r = Quaternion.identity;
                                        Vector3 _rr = Vector3.zero;
                                        _r = newPosePair.endPose.rotation * Quaternion.Euler(0, 90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir, _rr) < 40f)
                                        {
                                            newPosePair.endPose.rotation = _r;
                                        }
                                        _r = newPosePair.endPose.rotation * Quaternion.Euler(0, 180, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir, _rr) < 40f)
                                        {
                                            newPosePair.endPose.rotation = _r;
                                        }
                                        _r = newPosePair.endPose.rotation * Quaternion.Euler(0, -90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir, _rr) < 40f)
                                        {
                                            newPosePair.endPose.rotation = _r;
                                        }

                                        _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                        _dir2 = -_dir;
                                        bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                        bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                        if (bias2 > bias)
                                        {
                                            bias = bias2;
                                        }
                                        if (bias < minPairBias)
                                        {
                                            newPosePair.bias = bias;
                                            minPairBias = bias;
                                            posePair = newPosePair;
                                        }
                                        if (bias < 11f)
                                        {
                                            newPosePair.endOffset = k - num26;
                                            newPosePair.bias = bias;
                                            posePairs.Add(newPosePair);
                                            shouldBreak = true;
                                            break;
                                        }
                                    }
                                }
                                if (!shouldBreak)
                                {
                                    _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                    _dir2 = -_dir;
                                    bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                    bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                    if (bias2 > bias)
                                    {
                                        bias = bias2;
                                    }
                                    if (bias < 11f)
                                    {
                                        newPosePair.bias = bias;
                                        posePairs.Add(newPosePair);
                                    }
                                }
                            }
                            else if (startIsBelt)
                            {
                                int beltId4 = factory.entityPool[newPosePair.startObjectId].beltId;
                                Assert.Positive(beltId4);
                                BeltComponent beltComponent8 = beltPool[beltId4];
                                Assert.Positive(beltComponent8.segPathId);
                                int segPathId4 = beltComponent8.segPathId;
                                CargoPath cargoPath8 = cargoTraffic.GetCargoPath(segPathId4);
                                Assert.NotNull(cargoPath8);
                                int num31 = beltComponent8.segIndex;
                                int num32 = beltComponent8.segIndex + beltComponent8.segLength;
                                int num33 = beltComponent8.segIndex + beltComponent8.segPivotOffset;
                                if (num31 < 4)
                                {
                                    num31 = 4;
                                }
                                if (num31 > cargoPath8.pathLength - 5 - 1)
                                {
                                    num31 = cargoPath8.pathLength - 5 - 1;
                                }
                                if (num32 < 4)
                                {
                                    num32 = 4;
                                }
                                if (num32 > cargoPath8.pathLength - 5 - 1)
                                {
                                    num32 = cargoPath8.pathLength - 5 - 1;
                                }
                                if (num33 < 4)
                                {
                                    num33 = 4;
                                }
                                if (num33 > cargoPath8.pathLength - 5 - 1)
                                {
                                    num33 = cargoPath8.pathLength - 5 - 1;
                                }
                                bool shouldBreak = false;
                                for (int k = num31; k < num32; k++)
                                {
                                    float d2 = Vector3.Dot(_dir, newPosePair.endPose.forward);
                                    Vector3 vector16 = cargoPath8.pointPos[k];
                                    Vector3 vector17 = cargoPath8.pointPos[k + 1];
                                    Vector3 to = newPosePair.endPose.position + newPosePair.endPose.forward * d2;
                                    float num34 = Kit.ClosestPoint2Straight(vector16, vector17, to);
                                    if (num34 >= 0f && num34 <= 1f)
                                    {
                                        newPosePair.startPose.position = vector16 + (vector17 - vector16) * num34;
                                        newPosePair.startPose.position -= newPosePair.startPose.position.normalized * 0.15f;
                                        newPosePair.startPose.rotation = Quaternion.Slerp(cargoPath8.pointRot[k], cargoPath8.pointRot[k + 1], num34);
                                        Quaternion _r = Quaternion.identity;
                                        Vector3 _rr = Vector3.zero;
                                        _r = newPosePair.startPose.rotation * Quaternion.Euler(0, 90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir2, _rr) < 40f)
                                        {
                                            newPosePair.startPose.rotation = _r;
                                        }
                                        _r = newPosePair.startPose.rotation * Quaternion.Euler(0, 180, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir2, _rr) < 40f)
                                        {
                                            newPosePair.startPose.rotation = _r;
                                        }
                                        _r = newPosePair.startPose.rotation * Quaternion.Euler(0, -90, 0);
                                        _rr = Maths.Forward(_r);
                                        if (Vector3.Angle(_dir2, _rr) < 40f)
                                        {
                                            newPosePair.startPose.rotation = _r;
                                        }

                                        _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                        _dir2 = -_dir;
                                        bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                        bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                        if (bias2 > bias)
                                        {
                                            bias = bias2;
                                        }
                                        if (bias < minPairBias)
                                        {
                                            newPosePair.bias = bias;
                                            minPairBias = bias;
                                            posePair = newPosePair;
                                        }
                                        if (bias < 11f)
                                        {
                                            newPosePair.startOffset = k - num33;
                                            newPosePair.bias = bias;
                                            posePairs.Add(newPosePair);
                                            shouldBreak = true;
                                            break;
                                        }
                                    }
                                }
                                if (!shouldBreak)
                                {
                                    _dir = newPosePair.startPose.position - newPosePair.endPose.position;
                                    _dir2 = -_dir;
                                    bias = Mathf.Max(Vector3.Angle(_dir, newPosePair.endPose.forward), Vector3.Angle(_dir2, newPosePair.startPose.forward));
                                    bias2 = 180f - Vector3.Angle(newPosePair.startPose.forward, newPosePair.endPose.forward);
                                    if (bias2 > bias)
                                    {
                                        bias = bias2;
                                    }
                                    if (bias < 11f)
                                    {
                                        newPosePair.bias = bias;
                                        posePairs.Add(newPosePair);
                                    }
                                }
                            }
                            else if (bias < 14f)
                            {
                                newPosePair.bias = bias;
                                posePairs.Add(newPosePair);
                            }
                            else
                            {
                                measureInserter = true;
                            }
                        }
                        else
                        {
                            measureInserter = true;
                        }
                    }
                }

                // Prepare cursor
                if (posePairs.Count > 0)
                {
                    float minScore = 1000f;
                    // The mouse ray is given a length 10 units past the cursor target.
                    float num46 = Vector3.Distance(mouseRay.origin, cursorTarget) + 10f;
                    PosePair posePair2 = default(PosePair);
                    bool matchDataValid = false;
                    for (int j = 0; j < posePairs.Count; j++)
                    {
                        Vector3 ray0 = mouseRay.origin;
                        Vector3 ray1 = mouseRay.origin + mouseRay.direction * num46;
                        Vector3 ray2 = posePairs[j].startPose.position;
                        Vector3 ray3 = ray2 + posePairs[j].startPose.up * 0.5f;
                        Vector3 ray4 = posePairs[j].endPose.position;
                        Vector3 ray5 = ray4 + posePairs[j].endPose.up * 0.5f;
                        Vector3 vector_err = ray5 - ray3;
                        ray3 -= vector_err * 5f;
                        ray5 += vector_err * 5f;
                        Kit.ClosestPoint(ray0, ray1, ray3, ray5, out Vector3 point, out Vector3 point2);
                        float num47 = Vector3.Distance(point, point2) + Vector3.Distance(cursorTarget, posePairs[j].endPose.position) * 0.5f + Vector3.Distance(startObjectPos, posePairs[j].startPose.position) * 0.5f;
                        // Example: a bias of 10 degrees adds 0.6 to the score.
                        num47 += Mathf.Abs(posePairs[j].bias) * 0.06f;
                        if (num47 < minScore)
                        {
                            minScore = num47;
                            posePair2 = posePairs[j];
                            matchDataValid = true;
                        }
                    }
                    if (matchDataValid)
                    {
                        waitForConfirm = true;
                        buildPreview.lpos = posePair2.startPose.position;
                        buildPreview.lrot = posePair2.startPose.rotation;
                        buildPreview.lpos2 = posePair2.endPose.position;
                        // The end rotation is turned 180 degrees so it faces back along the
                        // inserter. On the inserter itself, output leaves from slot 0 and input
                        // arrives at slot 1.
                        buildPreview.lrot2 = posePair2.endPose.rotation * Quaternion.Euler(0, 180, 0);
                        buildPreview.outputObjId = posePair2.endObjectId;
                        buildPreview.outputFromSlot = 0;
                        buildPreview.outputToSlot = posePair2.endSlot;
                        buildPreview.outputOffset = posePair2.endOffset;
                        buildPreview.inputObjId = posePair2.startObjectId;
                        buildPreview.inputToSlot = 1;
                        buildPreview.inputFromSlot = posePair2.startSlot;
                        buildPreview.inputOffset = posePair2.startOffset;
                    }
                }
                else if (measureInserter)
                {
                    waitForConfirm = true;
                    buildPreview.condition = EBuildCondition.TooSkew;
                    buildPreview.lpos = posePair.startPose.position;
                    buildPreview.lrot = posePair.startPose.rotation;
                    buildPreview.lpos2 = posePair.endPose.position;
                    buildPreview.lrot2 = posePair.endPose.rotation * Quaternion.Euler(0, 180, 0);
                    buildPreview.outputObjId = posePair.endObjectId;
                    buildPreview.outputFromSlot = 0;
                    buildPreview.outputToSlot = posePair.endSlot;
                    buildPreview.outputOffset = posePair.endOffset;
                    buildPreview.inputObjId = posePair.startObjectId;
                    buildPreview.inputToSlot = 1;
                    buildPreview.inputFromSlot = posePair.startSlot;
                    buildPreview.inputOffset = posePair.startOffset;
                }
                else
                {
                    buildPreview.condition = EBuildCondition.NeedConn;
                }
            }
            else
            {
                // Without a valid distinct target, only the start is recorded so the tip and gizmo
                // can still point at it.
                buildPreview.condition = EBuildCondition.NeedConn;
                buildPreview.inputObjId = startObjectId;
            }
            // The tip opens only while the build input is ready, and readyToBuild keeps it from
            // being closed at the end.
            if (VFInput.readyToBuild)
            {
                readyToBuild = true;
                UIInserterBuildTip tip = uiGame.inserterBuildTip;
                // The preview's filter is offered to the tip first. Below, the preview takes the
                // tip's selection when the filter group is visible, and otherwise the template's
                // filter.
                tip.tryFindFilter = buildPreview.filterId;
                uiGame.OpenInserterBuildTip();
                tip.direction = (buildPreview.lpos2 - buildPreview.lpos).normalized;
                tip.output = false;
                tip.input = false;
                tip.desc = buildPreview.desc;
                
                // The object the inserter delivers to is the tip's input side. It counts as a
                // plain input when it is neither a belt nor an inserter, and as a belt input when
                // it has a belt.
                if (buildPreview.outputObjId > 0)
                {
                    EntityData entityData = factory.entityPool[buildPreview.outputObjId];
                    if (entityData.beltId == 0 && entityData.inserterId == 0)
                    {
                        tip.input = true;
                    }
                    if (entityData.beltId > 0)
                    {
                        tip.inputBelt = true;
                    }
                }
                if (buildPreview.inputObjId > 0)
                {
                    EntityData entityData2 = factory.entityPool[buildPreview.inputObjId];
                    if (entityData2.beltId == 0 && entityData2.inserterId == 0)
                    {
                        tip.output = true;
                    }
                    if (entityData2.beltId > 0)
                    {
                        tip.outputBelt = true;
                    }
                    tip.SetOutputEntity(buildPreview.inputObjId);
                }
                else
                {
                    tip.SetOutputEntity(0);
                }

                // With no output object the tip is centred on the start object with no direction.
                if (buildPreview.outputObjId > 0)
                {
                    tip.position = (buildPreview.lpos + buildPreview.lpos2) * 0.5f;
                    tip.position1 = buildPreview.lpos;
                    tip.position2 = buildPreview.lpos2;
                }
                else
                {
                    tip.direction = Vector3.zero;
                    tip.position = GetObjectPose(startObjectId).position;
                    tip.position1 = GetObjectPose(startObjectId).position;
                    tip.position2 = GetObjectPose(startObjectId).position;
                }

                if (tip.filterGroup.activeSelf)
                {
                    buildPreview.filterId = tip.selectedFilter;
                }
                else if (buildPreview2 != null)
                {
                    buildPreview.filterId = buildPreview2.filterId;
                }
            }
            // Both positions are zero when no pair or fallback filled them, so the preview is
            // dropped and nothing is drawn or checked.
            if (buildPreview.lpos == buildPreview.lpos2)
            {
                buildPreviews.Clear();
            }
        }
        // Also covers a stage reset to 0 by ConfirmOperation or EscLogic on an earlier tick,
        // clearing the start object.
        if (controller.cmd.stage == 0)
        {
            startObjectId = 0;
            startObjectPos = Vector3.zero;
        }
        if (!readyToBuild)
        {
            uiGame.CloseInserterBuildTip();
        }
    }

    /// <summary>
    /// Checks each preview still marked Ok, in this order: end positions, item availability, length
    /// limits, reach, then collisions. The first failure sets the condition. It then turns the
    /// first non-zero condition into cursor text and returns whether all previews passed, with
    /// false for an empty list.
    /// </summary>
    public bool CheckBuildConditions()
    {
        if (buildPreviews.Count == 0)
        {
            return false;
        }
        GameHistoryData history = actionBuild.history;
        for (int i = 0; i < buildPreviews.Count; i++)
        {
            BuildPreview buildPreview = buildPreviews[i];

            if (buildPreview.condition == EBuildCondition.Ok)
            {
                Vector3 lpos = buildPreview.lpos;
                Quaternion lrot = buildPreview.lrot;
                Vector3 lpos2 = buildPreview.lpos2;
                Quaternion lrot2 = buildPreview.lrot2;

                // Rejects endpoints within 1 unit of the origin, which covers unset zero
                // positions, and endpoints closer than 1 unit to each other.
                if (lpos.sqrMagnitude < 1f)
                {
                    buildPreview.condition = EBuildCondition.Failure;
                }
                else if (lpos2.sqrMagnitude < 1f)
                {
                    buildPreview.condition = EBuildCondition.Failure;
                }
                else if ((lpos2 - lpos).sqrMagnitude < 1f)
                {
                    buildPreview.condition = EBuildCondition.Failure;
                }
                else
                {
                    // Calculate belt/inserter position & transform constraint
                    Vector3 vector = Vector3.Lerp(lpos, lpos2, 0.5f);
                    Vector3 vector2 = lpos2 - lpos;
                    if (vector2.sqrMagnitude < 0.0001f)
                    {
                        vector2 = Maths.Forward(Maths.SphericalRotation(lpos, 0f));
                    }
                    // Orientation along the inserter with up taken as the direction from the
                    // origin to the midpoint; the collider boxes below are placed with it.
                    Quaternion quaternion = Quaternion.LookRotation(vector2, vector.normalized);

                    // Check item in inventory
                    if (buildPreview.coverObjId == 0 || buildPreview.willRemoveCover)
                    {
                        int num = buildPreview.item.ID;
                        int num2 = 1;
                        int num3;

                        if (tmpInhandId == num && tmpInhandCount > 0)
                        {
                            num2 = 1;
                            this.tmpInhandCount--;
                        }
                        else
                        {
                            this.tmpPackage.TakeTailItems(ref num, ref num2, out num3, false);
                        }

                        if (num2 == 0)
                        {
                            buildPreview.condition = EBuildCondition.NotEnoughItem;
                            continue;
                        }
                    }
                    
                    // The reference point is the non-belt object when exactly one end is a belt,
                    // and otherwise the midpoint of the two objects. CalcSegmentsAcross measures
                    // the inserter on the planet grid from there.
                    Vector3 center = Vector3.zero;
                    if (ObjectIsBelt(buildPreview.inputObjId) && !ObjectIsBelt(buildPreview.outputObjId))
                    {
                        center = GetObjectPose(buildPreview.outputObjId).position;
                    }
                    else if (!ObjectIsBelt(buildPreview.inputObjId) && ObjectIsBelt(buildPreview.outputObjId))
                    {
                        center = GetObjectPose(buildPreview.inputObjId).position;
                    }
                    else
                    {
                        center = (GetObjectPose(buildPreview.inputObjId).position + GetObjectPose(buildPreview.outputObjId).position) * 0.5f;
                    }
                    float cpdist = actionBuild.planetAux.mainGrid.CalcSegmentsAcross(center, lpos, lpos2);

                    float num6 = cpdist;

                    // Check inserter constraints
                    // num6: the displacement (in tiles) over the vertices.
                    // minDistLimit, maxDistLimit: minimum & maximum vertex-to-vertex distance.
                    float num7 = vector2.magnitude;
                    // Default limits apply to a belt with a building. Two belts get tighter ones,
                    // and two buildings get wider ones with 0.3 taken off the grid length used for
                    // the parameter.
                    float maxDistLimit = 5.5f;
                    float minDistLimit = 0.6f;
                    float maxLenLimit = 3.499f;
                    float minLenLimit = 0.88f;
                    if (ObjectIsBelt(buildPreview.inputObjId) && ObjectIsBelt(buildPreview.outputObjId))
                    {
                        minDistLimit = 0.4f;
                        maxDistLimit = 5f;
                        maxLenLimit = 3.2f;
                        minLenLimit = 0.8f;
                    }
                    else if (!ObjectIsBelt(buildPreview.inputObjId) && !ObjectIsBelt(buildPreview.outputObjId))
                    {
                        minDistLimit = 0.9f;
                        maxDistLimit = 7.5f;
                        maxLenLimit = 3.799f;
                        minLenLimit = 1.451f;
                        num6 -= 0.3f;
                    }
                    // The straight length is checked first, then the grid measure; each check can
                    // fail as too far or too close.
                    if (num7 > maxDistLimit)
                    {
                        buildPreview.condition = EBuildCondition.TooFar;
                    }
                    else if (num7 < minDistLimit)
                    {
                        buildPreview.condition = EBuildCondition.TooClose;
                    }
                    else if (cpdist > maxLenLimit)
                    {
                        buildPreview.condition = EBuildCondition.TooFar;
                    }
                    else if (cpdist < minLenLimit)
                    {
                        buildPreview.condition = EBuildCondition.TooClose;
                    }
                    else
                    {
                        // The grid length is clamped to 1 to 3 and rounded. Example: a measure of
                        // 2.7 between two buildings gives 2.4 and so 2; between a belt and a
                        // building it gives 3.
                        int objectDistance = Mathf.RoundToInt(Mathf.Clamp(num6, 1f, 3f));
                        buildPreview.SetOneParameter(objectDistance);
                        uiGame.inserterBuildTip.gridLen = objectDistance;
                        Vector3 position = player.position;
                        float num8 = player.mecha.buildArea * player.mecha.buildArea;
                        Vector3 vector3 = lpos - position;
                        // Reach compares squared distances from the player to the start point, so
                        // buildArea is squared too.
                        if (vector3.sqrMagnitude > num8)
                        {
                            buildPreview.condition = EBuildCondition.OutOfReach;
                        }
                        else
                        {
                            // A prefab without build colliders skips the collision check and stays
                            // Ok.
                            if (!buildPreview.desc.hasBuildCollider)
                            {
                                continue;
                            }


                            ColliderData[] buildColliders = buildPreview.desc.buildColliders;
                            for (int j = 0; j < buildColliders.Length; j++)
                            {
                                ColliderData colliderData = buildPreview.desc.buildColliders[j];
                                // Each box is stretched along z to half the inserter length, plus
                                // its own z extent, minus 0.5. A belt end pushes the box 0.35
                                // further toward that end. Example: length 3 with ext.z 0.5 gives
                                // 1.5.
                                colliderData.ext = new Vector3(colliderData.ext.x, colliderData.ext.y, Vector3.Distance(lpos2, lpos) * 0.5f + colliderData.ext.z - 0.5f);
                                if (ObjectIsBelt(buildPreview.inputObjId))
                                {
                                    colliderData.pos.z -= 0.35f;
                                    colliderData.ext.z += 0.35f;
                                }
                                if (ObjectIsBelt(buildPreview.outputObjId))
                                {
                                    colliderData.pos.z += 0.35f;
                                    colliderData.ext.z += 0.35f;
                                }
                                if (colliderData.ext.z < 0.1f)
                                {
                                    colliderData.ext.z = 0.1f;
                                }
                                // Box position and rotation are moved from inserter-local to world
                                // space using the midpoint and orientation computed above.
                                colliderData.pos = vector + quaternion * colliderData.pos;
                                colliderData.q = quaternion * colliderData.q;
                                colliderData.DebugDraw();
                                // Layer mask for the overlap test against other objects.
                                int colliderMask = 395264;
                                int overlapNum = Physics.OverlapBoxNonAlloc(colliderData.pos, colliderData.ext, _tmp_cols, colliderData.q, colliderMask, QueryTriggerInteraction.Collide);

                                if (overlapNum > 0)
                                {
                                    PlanetPhysics physics = player.planetData.physics;
                                    for (int k = 0; k < overlapNum; k++)
                                    {
                                        physics.GetColliderData(_tmp_cols[k], out var cd);
                                        // Overlaps are ignored for colliders without an object,
                                        // those marked not for build, and the entity colliders of
                                        // the start object and the cursor object. The first
                                        // remaining hit marks a collision.
                                        if (cd.objId != 0 && !cd.notForBuild && (cd.objId != startObjectId || cd.objType != EObjectType.Entity) && (cd.objId != castObjectId || cd.objType != EObjectType.Entity))
                                        {
                                            cd.DebugDraw();
                                            buildPreview.condition = EBuildCondition.Collide;
                                            break;
                                        }
                                        
                                    }
                                }
                            }
                            if (buildPreview.condition != 0)
                            {
                                continue;
                            }
                        }
                    }
                }
            }
        }
        // A single failing preview blocks the build and puts its condition text on the cursor.
        bool flag = true;
        for (int k = 0; k < buildPreviews.Count; k++)
        {
            BuildPreview buildPreview2 = buildPreviews[k];
            if (buildPreview2.condition != 0)
            {
                flag = false;
                actionBuild.model.cursorState = -1;
                actionBuild.model.cursorText = buildPreview2.conditionText;
                break;
            }
        }
        // The click-to-build text is shown only when a placement is actually waiting for
        // confirmation.
        if (flag && waitForConfirm)
        {
            actionBuild.model.cursorState = 0;
            actionBuild.model.cursorText = Localization.Translate("点击鼠标建造");
        }
        if (!flag && !VFInput.onGUI)
        {
            UICursor.SetCursor(ECursor.Ban);
        }
        return flag;
    }

    /// <returns>Operation should be cleared.</returns>
    public bool ConfirmOperation(bool condition)
    {
        if (condition)
        {
            UICursor.SetCursor(ECursor.TargetB);
        }
        if(waitForConfirm)
        {
            if (VFInput._buildConfirm.onDown)
            {
                if (condition)
                {
                    controller.cmd.stage = 0;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Turns each preview into prebuild data and takes one item for it from the hand stack or,
    /// failing that, the package. It adds the prebuild unless a cover object is kept, then writes
    /// its input and output connections. Finally it clears a replaced belt's back-link, dismantles
    /// replaced objects, and empties the preview list.
    /// </summary>
    public void CreatePrebuilds()
    {
        foreach (BuildPreview buildPreview in buildPreviews)
        {
            PrebuildData prebuildData = default(PrebuildData);
            prebuildData.isDestroyed = false;
            prebuildData.protoId = (short)buildPreview.item.ID;
            prebuildData.modelIndex = (short)buildPreview.desc.modelIndex;
            prebuildData.pos = buildPreview.lpos;
            prebuildData.pos2 = buildPreview.lpos2;
            prebuildData.rot = buildPreview.lrot;
            prebuildData.rot2 = buildPreview.lrot2;
            // Pick and insert offsets are the path-point offsets chosen during matching, narrowed
            // to short.
            prebuildData.pickOffset = (short)buildPreview.inputOffset;
            prebuildData.insertOffset = (short)buildPreview.outputOffset;
            prebuildData.recipeId = buildPreview.recipeId;
            prebuildData.filterId = buildPreview.filterId;
            prebuildData.InitParametersArray(buildPreview.paramCount);
            for (int i = 0; i < buildPreview.paramCount; i++)
            {
                prebuildData.parameters[i] = buildPreview.parameters[i];
            }
            
            bool flag = true;
            // No item is taken when a cover object stays in place; flag then stays true, but no
            // prebuild is added because coverObjId is set.
            if (buildPreview.coverObjId == 0 || buildPreview.willRemoveCover)
            {
                int item = buildPreview.item.ID;
                int itemCount;
                if (this.player.inhandItemId == item && this.player.inhandItemCount > 0)
                {
                    itemCount = 1;
                    int num;
                    this.player.UseHandItems(itemCount, out num);
                }
                else
                {
                    itemCount = 1;
                    int num;
                    this.player.package.TakeTailItems(ref item, ref itemCount, out num, false);
                }
                flag = (itemCount == 1);
            }

            if (flag)
            {
                if (buildPreview.coverObjId == 0)
                {
                    // AddPrebuildDataWithComponents returns a prebuild id, stored negated to
                    // follow the sign rule.
                    buildPreview.objId = -factory.AddPrebuildDataWithComponents(prebuildData);
                }
            }
            else
            {
                Assert.CannotBeReached();
                UIRealtimeTip.Popup(Localization.Translate("物品不足"));
            }
            
        }
        // Connections are written in a second pass so every preview has its objId first. An
        // explicit object id wins over the preview's input or output reference.
        foreach (BuildPreview buildPreview in buildPreviews)
        {
            if (buildPreview.objId != 0)
            {
                if (buildPreview.outputObjId != 0)
                {
                    factory.WriteObjectConn(buildPreview.objId, buildPreview.outputFromSlot, isOutput: true, buildPreview.outputObjId, buildPreview.outputToSlot);
                }
                else if (buildPreview.output != null)
                {
                    factory.WriteObjectConn(buildPreview.objId, buildPreview.outputFromSlot, isOutput: true, buildPreview.output.objId, buildPreview.outputToSlot);
                }
                if (buildPreview.inputObjId != 0)
                {
                    factory.WriteObjectConn(buildPreview.objId, buildPreview.inputToSlot, isOutput: false, buildPreview.inputObjId, buildPreview.inputFromSlot);
                }
                else if (buildPreview.input != null)
                {
                    factory.WriteObjectConn(buildPreview.objId, buildPreview.inputToSlot, isOutput: false, buildPreview.input.objId, buildPreview.inputFromSlot);
                }
            }
        }
        foreach (BuildPreview buildPreview in buildPreviews)
        {
            // For a replaced belt, slot 0 is read; if it is linked and the returned flag is set,
            // the opposite object's slot 0 is cleared when it points back to this object.
            if (buildPreview.coverObjId != 0 && buildPreview.willRemoveCover && buildPreview.objId != 0 && ObjectIsBelt(buildPreview.objId))
            {
                factory.ReadObjectConn(buildPreview.objId, 0, out var flag2, out var oppositeObjId, out _);
                if (oppositeObjId != 0 && flag2 && ObjectIsBelt(buildPreview.objId))
                {
                    factory.ReadObjectConn(oppositeObjId, 0, out flag2, out var const_, out _);
                    if (const_ == buildPreview.objId)
                    {
                        factory.ClearObjectConn(oppositeObjId, 0);
                    }
                }
            }
        }
        // Covered objects are dismantled only after all prebuilds and links are written.
        foreach (BuildPreview buildPreview in buildPreviews)
        {
            if (buildPreview.coverObjId != 0 && buildPreview.willRemoveCover)
            {
                actionBuild.DoDismantleObject(buildPreview.coverObjId);
            }
        }
        
        buildPreviews.Clear();
        VFAudio.Create("build-end", null, castObjectPos, play: true);
        GC.Collect();
    }

    /// <summary>
    /// Restarts the model cursor, adds a model for each preview that needs one, and disables every
    /// pooled model past the cursor so stale previews vanish.
    /// </summary>
    public override void UpdatePreviewModels(BuildModel model)
    {
        model.previewModelCursor = 0;
        for (int i = 0; i < buildPreviews.Count; i++)
        {
            BuildPreview buildPreview = buildPreviews[i];
            if (buildPreview.needModel)
            {
                model.AddPreviewModel(buildPreview, true);
            }
        }
        for (int i = model.previewModelCursor; i < model.previewModelPoolLength; i++)
        {
            model.DisablePreviewModel(i);
        }
    }

    /// <summary>
    /// For each preview that has a model, it picks the ok or error material by condition. It then
    /// hands the shader both end poses in the model's local space, flagging an end for T1 or T2
    /// when it attaches to a plain building.
    /// </summary>
    public override void UpdatePreviewModelConditions(BuildModel model)
    {
        foreach (BuildPreview buildPreview in buildPreviews)
        {
            if (buildPreview.previewIndex >= 0)
            {
                GetInserterT1T2(buildPreview.objId, out bool shouldT1, out bool shouldT2);
                if (buildPreview.outputObjId != 0 && !ObjectIsBelt(buildPreview.outputObjId) && !ObjectIsInserter(buildPreview.outputObjId))
                {
                    shouldT2 = true;
                }
                if (buildPreview.inputObjId != 0 && !ObjectIsBelt(buildPreview.inputObjId) && !ObjectIsInserter(buildPreview.inputObjId))
                {
                    shouldT1 = true;
                }
                Pose pose = model.SetPreviewModelPose(buildPreview);
                Quaternion quaternion = pose.rotation;
                // Negating w of a unit quaternion gives the inverse rotation up to sign, so the
                // positions and rotations below are moved into the model's frame.
                quaternion.w = 0f - quaternion.w;
                Material material = model.SetPreviewModelMaterial(buildPreview.previewIndex, ((int)buildPreview.condition == 0) ? Configs.builtin.previewOkMat_Inserter : Configs.builtin.previewErrorMat_Inserter);
                material.SetVector("_Position1", Vector3BoolToVector4(quaternion * (buildPreview.lpos - pose.position), shouldT1));
                material.SetVector("_Position2", Vector3BoolToVector4(quaternion * (buildPreview.lpos2 - pose.position), shouldT2));
                material.SetVector("_Rotation1", QuaternionToVector4(quaternion * buildPreview.lrot));
                material.SetVector("_Rotation2", QuaternionToVector4(quaternion * buildPreview.lrot2));
            }
        }
    }

    /// <summary>
    /// Gizmos default to the start object and the cursor object; once the cursor is valid and a
    /// preview exists, they follow the preview's input and output instead. Belt pieces under either
    /// gizmo are highlighted.
    /// </summary>
    public override void UpdateGizmos(BuildModel model)
    {
        base.UpdateGizmos(model);
        model.startGizmoObjId = startObjectId;
        model.endGizmoObjId = castObjectId;
        if (controller.cmd.state == 1 && buildPreviews.Count > 0)
        {
            model.startGizmoObjId = buildPreviews[0].inputObjId;
            model.endGizmoObjId = buildPreviews[0].outputObjId;
        }
        if (model.startGizmoDesc != null)
        {
            model.startGizmoDesc.showPorts = true;
            model.startGizmoDesc.showPorts = false;
            model.startGizmoDesc.showSlots = true;
        }
        if (model.endGizmoDesc != null)
        {
            model.endGizmoDesc.showPorts = true;
            model.endGizmoDesc.showPorts = false;
            model.endGizmoDesc.showSlots = true;
        }
        if (model.startGizmoObjId > 0)
        {
            factory.cargoTraffic.SetBeltSelected(factory.entityPool[model.startGizmoObjId].beltId);
        }
        if (model.endGizmoObjId > 0)
        {
            factory.cargoTraffic.SetBeltSelected(factory.entityPool[model.endGizmoObjId].beltId);
        }
    }

    /// <summary>
    /// When a tracked object becomes another id, such as a prebuild completing, the start and
    /// cursor ids follow it.
    /// </summary>
    public override void NotifyBuilt(int preObjId, int postObjId)
    {
        base.NotifyBuilt(preObjId, postObjId);
        if (startObjectId == preObjId)
        {
            startObjectId = postObjId;
        }
        if (castObjectId == preObjId)
        {
            castObjectId = postObjId;
        }
    }

    /// <summary>
    /// Dismantling a tracked object clears its id, which stops stage 1 from matching against it.
    /// </summary>
    public override void NotifyDismantled(int objId)
    {
        base.NotifyDismantled(objId);
        if (startObjectId == objId)
        {
            startObjectId = 0;
        }
        if (castObjectId == objId)
        {
            castObjectId = 0;
        }
    }

    public override void NotifyKilled(int preObjId, int postObjId)
    {
        base.NotifyKilled(preObjId, postObjId);
        if (startObjectId == preObjId)
        {
            startObjectId = postObjId;
        }
        if (castObjectId == preObjId)
        {
            castObjectId = postObjId;
        }
    }

    /// <summary>
    /// Cancel keys act only outside god-mode mecha movement and while the pointer is in the scene.
    /// Their inputs are marked as used. In stage 0 the hand is emptied and the tool closes; in
    /// stage 1 it drops back to stage 0, and the start is cleared on the next DeterminePreviews.
    /// </summary>
    public override void EscLogic()
    {
        if (!VFInput._godModeMechaMove)
        {
            if (VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey)
            {
                if (!VFInput.onGUI && VFInput.inScreen)
                {
                    VFInput.UseBuildKey();
                    VFInput.UseEscape();
                    VFInput.UseMouseRight();
                    if (controller.cmd.stage == 0)
                    {
                        player.SetHandItems(0, 0, 0);
                        _Close();
                    }
                    else
                    {
                        controller.cmd.stage = 0;
                    }
                }
            }
        }
    }
}
