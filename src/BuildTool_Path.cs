/*
 * Runs the interactive belt-path tool: each tick it reads the held item, casts the mouse ray onto
 * ground or a snappable object, lays out a chain of path points, checks every point, and on
 * confirmation turns the chain into prebuild objects linked to each other. Data passes through
 * fields: UpdateRaycast fills the cast and cursor fields, DeterminePreviews combines them with
 * startObjectId and startTarget to fill pathPoints and buildPreviews, and CheckBuildConditions
 * stamps a condition on each preview. ConfirmOperation moves controller.cmd.stage from 0 (picking
 * a start) to 1 (picking an end) and back. CreatePrebuilds can return to stage 1 with the last
 * placed point as the new start, so segments chain. Built length accumulates in buildindPathLength
 * until a completion notification fires onPathCompleted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildTool_Path : BuildTool
{
    /// <summary>
    /// Item looked up from controller.cmd.refId on every tick; it is only used further when it is a
    /// buildable entity.
    /// </summary>
    public ItemProto handItem;

    /// <summary>
    /// Prefab used for every preview. It comes from the item's model when that model exists,
    /// otherwise from the item itself, and it is null when the prefab has no object. A null value
    /// makes the tick close the tool.
    /// </summary>
    public PrefabDesc handPrefabDesc;

    /// <summary>
    /// True when the ground hit lies on the Terrain or Water layer; it is passed to the grid snap
    /// so terrain hits snap differently from platform hits.
    /// </summary>
    public bool castTerrain;

    public bool castPlatform;

    public bool castGround;

    /// <summary>
    /// True when the cursor snapped to an existing object, either directly under the ray or within
    /// 0.6 units of the cursor.
    /// </summary>
    public bool castObject;

    /// <summary>
    /// Snapped object id: a positive value is an entity, a negative value is a prebuild whose pool
    /// index is the absolute value, and 0 means none. The same sign rule is used for startObjectId
    /// and every object id below.
    /// </summary>
    public int castObjectId;

    public Vector3 castObjectPos;

    /// <summary>
    /// Object that the current path starts from, or 0 when it starts on open ground. NotifyBuilt,
    /// NotifyKilled and NotifyDismantled keep it valid when that object changes identity or
    /// disappears.
    /// </summary>
    public int startObjectId;

    /// <summary>
    /// Index of the addon area nearest to the start click. The start-port scoring gives this area a
    /// bonus so the chosen belt side follows the click.
    /// </summary>
    public int startNearestAddonAreaIdx;

    /// <summary>
    /// World position the path begins from: the start object's pose position, or the snapped cursor
    /// when no object was picked, or the last point of the previous segment when segments chain.
    /// </summary>
    public Vector3 startTarget;

    public bool cursorValid;

    public Vector3 cursorTarget;

    /// <summary>
    /// Set only in stage 1 with a valid cursor; ConfirmOperation refuses to finish a path while it
    /// is false.
    /// </summary>
    public bool waitForConfirm;

    /// <summary>
    /// Belt height in steps, clamped to 0..60 in DeterminePreviews. Each step is 1.3333333 units in
    /// the port height scoring, so step 3 asks for ports about 4 units up.
    /// </summary>
    public int altitude;

    /// <summary>
    /// Fixed buffer of path points written by SnapLineNonAlloc and then extended in place with port
    /// points. Writes past index 159 would throw.
    /// </summary>
    public Vector3[] pathPoints;

    public int pathPointCount;

    /// <summary>
    /// Path shape preference, 1 or 2, toggled by the switch-path key. It is used as the snap mode
    /// whenever no port-based suggestion exists.
    /// </summary>
    public int pathAlternative;

    /// <summary>
    /// Snap mode suggested by the orientation of the snapped ports (1 or 2), or 0 when the two ends
    /// disagree or nothing was suggested. When non-zero it overrides pathAlternative.
    /// </summary>
    public int pathSuggest;

    /// <summary>
    /// When true the line snapper is asked for a geodesic path; the switch-path key cycles it
    /// together with pathAlternative.
    /// </summary>
    public bool geodesic;

    private UIGame uiGame;

    /// <summary>
    /// Running sum of the lengths of segments built since the last completion notice;
    /// NotifyBuildPathCompleted resets it to 0.
    /// </summary>
    public float buildindPathLength;

    /// <summary>
    /// Callback fired each time a path counts as finished: on confirm without chaining, on cancel
    /// in stage 1, or on close when length was built.
    /// </summary>
    public Action onPathCompleted;

    /// <summary>
    /// One-time setup; the buffer and UI reference stay for the tool's lifetime until _OnFree.
    /// </summary>
    protected override void _OnInit()
    {
        // Capacity of 160 points; every path plus its extra port points must fit in this array.
        this.pathPoints = new Vector3[160];
        this.pathAlternative = 1;
        this.uiGame = UIRoot.instance.uiGame;
        this.geodesic = false;
        this.buildindPathLength = 0f;
    }

    protected override void _OnFree()
    {
        // Drops the buffer; any later tick would fail on pathPoints until _OnInit runs again.
        this.pathPoints = null;
    }

    protected override void _OnOpen()
    {
        // Each open starts in non-geodesic mode, while pathAlternative keeps its last value.
        this.geodesic = false;
    }

    /// <summary>
    /// Resetting count and altitude lets the next open start flat and empty. Completion fires here
    /// only when some length above 0.01 was actually built.
    /// </summary>
    protected override void _OnClose()
    {
        this.pathPointCount = 0;
        this.altitude = 0;
        this.CheckNotifyBuildPathCompleted();
        this.uiGame.beltBuildTip.SetOutputEntity(0, -1);
        this.uiGame.CloseBeltBuildTip();
    }

    /// <summary>
    /// Per-frame pipeline; the order matters. Raycast results feed the previews, previews must
    /// exist before their conditions are checked, the model colours read those conditions, and
    /// ConfirmOperation uses this tick's condition result. Prebuilds are made only when
    /// confirmation returns true, which happens only in stage 1.
    /// </summary>
    protected override void _OnTick(long time)
    {
        // Closes the tool as soon as the held item cannot be built as a path, so nothing below
        // runs with a null prefab.
        if (!this.UpdateHandItem())
        {
            this._Close();
            return;
        }
        this.UpdateRaycast();
        this.DeterminePreviews();
        this.UpdateCollidersForCursor();
        this.UpdatePreviewModels(this.actionBuild.model);
        bool condition = this.CheckBuildConditions();
        this.UpdatePreviewModelConditions(this.actionBuild.model);
        this.UpdateGizmos(this.actionBuild.model);
        if (this.ConfirmOperation(condition))
        {
            this.CreatePrebuilds();
        }
    }

    /// <summary>
    /// The tool is active only outside blueprint mode and while the command mode is 2.
    /// </summary>
    public override bool DetermineActive()
    {
        return this.actionBuild.blueprintMode == 0
            && this.controller.cmd.mode == 2;
    }

    /// <summary>
    /// Returns true when a usable prefab was found. Example: an item that is not an entity, or
    /// whose prefab has no object, leaves handPrefabDesc null and the result false.
    /// </summary>
    public bool UpdateHandItem()
    {
        this.handItem = LDB.items.Select(this.controller.cmd.refId);
        if (this.handItem != null && this.handItem.IsEntity && this.handItem.CanBuild)
        {
            ModelProto modelProto = LDB.models.Select(this.handItem.ModelIndex);
            if (modelProto != null)
            {
                this.handPrefabDesc = modelProto.prefabDesc;
            }
            else
            {
                this.handPrefabDesc = this.handItem.prefabDesc;
            }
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

    /// <summary>
    /// Computes the cursor position for this frame. It first hits the ground and snaps the hit to
    /// the grid, then tries to snap to an object (a direct hit, else the nearest within 0.6),
    /// redirects some objects to a related one (a belt-addon neighbour, a splitter or tank in a
    /// stack), and finally writes state and target into controller.cmd.
    /// </summary>
    public void UpdateRaycast()
    {
        // Every cast field is cleared first, so a frame without a hit never keeps the previous
        // frame's object or position.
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
        // Nothing is cast while the pointer is over UI or outside the screen; the cursor then
        // stays invalid and cmd.state becomes 0.
        if (!VFInput.onGUI && VFInput.inScreen)
        {
            RaycastHit raycastHit;
            // The layer mask depends on whether the belt is raised; the values are used exactly as
            // given.
            int layerMask = this.altitude == 0 ? 8720 : 24576;
            // Forward cast up to 400 units along the mouse ray, with trigger colliders included.
            this.castGround = Physics.Raycast(this.mouseRay, out raycastHit, 400f, layerMask, QueryTriggerInteraction.Collide);
            if (!this.castGround)
            {
                // Fallback cast from 200 units along the ray back toward its origin, for 200
                // units. It catches a surface the forward cast did not report, for example one
                // whose collider contains the ray's start point.
                this.castGround = Physics.Raycast(new Ray(this.mouseRay.GetPoint(200f), -this.mouseRay.direction), out raycastHit, 200f, layerMask, QueryTriggerInteraction.Collide);
            }
            if (this.castGround)
            {
                Layer layer = (Layer)raycastHit.collider.gameObject.layer;
                this.castTerrain = (layer == Layer.Terrain || layer == Layer.Water);
                this.castPlatform = (layer == Layer.Platform);
                // The chained assignment sets cmd.target, cmd.test and castGroundPos to the raw
                // hit point in one step.
                this.castGroundPos = (this.controller.cmd.test = (this.controller.cmd.target = raycastHit.point));
                this.castGroundPosSnapped = this.actionBuild.planetAux.Snap(this.castGroundPos, this.castTerrain);
                controller.cmd.test = this.castGroundPosSnapped;
                // Positions are relative to the planet centre, so the normalized snapped position
                // is the local up direction.
                Vector3 groundNormal = this.castGroundPosSnapped.normalized;
                // Drops a 20-unit ray from 10 units above the snapped point back down through it,
                // so cmd.test lands on whatever surface lies under the snapped point, not on the
                // raw hit.
                if (Physics.Raycast(new Ray(this.castGroundPosSnapped + groundNormal * 10f, -groundNormal), out raycastHit, 20f, 8720, QueryTriggerInteraction.Collide))
                {
                    controller.cmd.test = raycastHit.point;
                }
                this.cursorTarget = this.castGroundPosSnapped;
                this.cursorValid = true;
            }
            // 支持吸附建筑
            if (!VFInput._notSnapBuild)
            {
                // castAll comes from the controller's own raycast; the first entity or prebuild in
                // that array wins.
                int castAllCount = this.controller.cmd.raycast.castAllCount;
                RaycastData[] castAll = this.controller.cmd.raycast.castAll;
                int snapObjId = 0;
                for (int i = 0; i < castAllCount; i++)
                {
                    if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                    {
                        // 过滤掉已被挖掘的原型
                        if (castAll[i].objType == EObjectType.Prebuild)
                        {
                            int objId = castAll[i].objId;
                            PrebuildData prebuildData = this.factory.prebuildPool[objId];
                            // A prebuild still in its pool but flagged as destroyed is skipped, so
                            // the cursor never snaps to it.
                            if (prebuildData.id > 0 && prebuildData.isDestroyed)
                            {
                                continue;
                            }
                        }
                        // Entities keep their positive id and prebuilds are negated, following the
                        // sign rule used across the tool.
                        snapObjId = ((castAll[i].objType == EObjectType.Entity) ? castAll[i].objId : (-castAll[i].objId));
                        break;
                    }
                }
                if (snapObjId != 0)
                {
                    PrefabDesc prefabDesc = this.GetPrefabDesc(snapObjId);
                    if (prefabDesc != null)
                    {
                        // For buildings that take belt addons, the connection of the addon area
                        // nearest to the snapped ground point is read. If another object already
                        // sits there, the cursor snaps to that object instead, for example the
                        // belt already attached to that area.
                        if (prefabDesc.addonType == EAddonType.Belt)
                        {
                            bool isOutput;
                            int otherObjId;
                            int otherSlot;
                            int areaIdx = this.CalculateNearestAddonAreaIdx(snapObjId, this.castGroundPosSnapped);
                            this.factory.ReadObjectConn(snapObjId, areaIdx, out isOutput, out otherObjId, out otherSlot);
                            if (otherObjId != 0)
                            {
                                snapObjId = otherObjId;
                            }
                        }
                    }
                    this.castObject = true;
                    this.castObjectId = snapObjId;
                    this.castObjectPos = this.GetObjectPose(snapObjId).position;
                }
                // With no direct hit, the nearest object within 0.6 of the cursor is used.
                // Example: overlaps at distances 0.5 and 0.3 give the second one; one at 0.7 is
                // never chosen because nearestDistance starts at 0.6.
                if (!this.castObject && !VFInput._notSnapBuild)
                {
                    this.GetOverlappedObjectsNonAlloc(this.cursorTarget, 0.6f, 3f, false);
                    if (BuildTool._overlappedCount > 0)
                    {
                        float nearestDistance = 0.6f;
                        for (int j = 0; j < BuildTool._overlappedCount; j++)
                        {
                            Vector3 position = this.GetObjectPose(BuildTool._overlappedIds[j]).position;
                            float distance = (position - this.cursorTarget).magnitude;
                            if (distance < nearestDistance)
                            {
                                nearestDistance = distance;
                                this.castObject = true;
                                this.castObjectId = BuildTool._overlappedIds[j];
                                this.castObjectPos = position;
                            }
                        }
                    }
                }
            }
            if (this.castObject)
            {
                PrefabDesc castDesc = this.GetPrefabDesc(this.castObjectId);
                bool foundSplitter = false;
                // Stacked storage: slot 14 is followed from object to object for at most 15 steps,
                // looking for a splitter in the chain, and slot 15 is tried the same way when none
                // is found. The step limit also stops a cyclic chain from looping forever.
                if (castDesc != null && castDesc.isStorage && castDesc.multiLevelAlternativeIds.Length != 0)
                {
                    bool connIsOutput;
                    int connObjId;
                    int connSlot;
                    int level = 0;
                    int levelObjId = this.castObjectId;
                    while (level < 15)
                    {
                        this.factory.ReadObjectConn(levelObjId, 14, out connIsOutput, out connObjId, out connSlot);
                        // A connection of 0 or a negative id ends the walk, so only entity links
                        // are followed here.
                        if (connObjId <= 0)
                        {
                            break;
                        }
                        levelObjId = connObjId;
                        PrefabDesc levelDesc = this.GetPrefabDesc(levelObjId);
                        if (levelDesc != null && levelDesc.isSplitter)
                        {
                            this.castObjectId = levelObjId;
                            this.castObjectPos = this.GetObjectPose(levelObjId).position;
                            foundSplitter = true;
                            break;
                        }
                        level++;
                    }
                    if (!foundSplitter)
                    {
                        int otherLevel = 0;
                        int otherLevelObjId = this.castObjectId;
                        while (otherLevel < 15)
                        {
                            this.factory.ReadObjectConn(otherLevelObjId, 15, out connIsOutput, out connObjId, out connSlot);
                            if (connObjId <= 0)
                            {
                                break;
                            }
                            otherLevelObjId = connObjId;
                            PrefabDesc otherLevelDesc = this.GetPrefabDesc(otherLevelObjId);
                            if (otherLevelDesc != null && otherLevelDesc.isSplitter)
                            {
                                this.castObjectId = otherLevelObjId;
                                this.castObjectPos = this.GetObjectPose(otherLevelObjId).position;
                                foundSplitter = true;
                                break;
                            }
                            otherLevel++;
                        }
                    }
                }
                // An object with no ports, no addon areas and no belt of its own cannot be a belt
                // end, so the snap is dropped and the cursor stays on the ground.
                if (!foundSplitter && castDesc != null && ((castDesc.portPoses == null || castDesc.portPoses.Length == 0) && (castDesc.addonAreaColPoses == null || castDesc.addonAreaColPoses.Length == 0) && !castDesc.isBelt))
                {
                    this.castObject = false;
                    this.castObjectId = 0;
                    this.castObjectPos = Vector3.zero;
                }
                // 传送带可以吸附蓄水器
                if (!foundSplitter && castDesc != null && castDesc.isTank)
                {
                    bool tankIsOutput;
                    int tankConnId;
                    int tankConnSlot;
                    int tankStep = 0;
                    int tankObjId = this.castObjectId;
                    // Tank stacks: slot 14 is followed for up to 15 steps until it reads 0, and if
                    // the last object reached is a tank the cursor snaps to it.
                    while (tankStep < 15)
                    {
                        this.factory.ReadObjectConn(tankObjId, 14, out tankIsOutput, out tankConnId, out tankConnSlot);
                        if (tankConnId > 0)
                        {
                            tankObjId = tankConnId;
                        }
                        else if (tankConnId < 0)
                        {
                            tankObjId = tankConnId;
                        }
                        else if (tankConnId == 0)
                        {
                            PrefabDesc tankDesc = this.GetPrefabDesc(tankObjId);
                            if (tankDesc != null && tankDesc.isTank)
                            {
                                this.castObjectId = tankObjId;
                                this.castObjectPos = this.GetObjectPose(tankObjId).position;
                            }
                            break;
                        }
                        tankStep++;
                    }
                }
            }
            // A snapped object overrides the ground cursor, so the path ends at the object's pose
            // position.
            if (this.castObject)
            {
                this.cursorTarget = this.castObjectPos;
                controller.cmd.test = this.castObjectPos;
                this.cursorValid = true;
            }
        }
        // cmd.target is zeroed whenever the cursor is invalid, so later code never reads a stale
        // target.
        this.controller.cmd.state = (this.cursorValid ? 1 : 0);
        this.controller.cmd.target = (this.cursorValid ? this.cursorTarget : Vector3.zero);
    }

    /// <summary>
    /// Builds this tick's previews. In stage 0 it keeps one marker preview at the cursor. In stage
    /// 1 it chooses the best port at each snapped end, then either lays a short hand-made link
    /// between two nearby ports or asks the planet snapper for a line. After that it inserts the
    /// port points, merges points that are too close, and turns the points into linked previews
    /// with start and end connections and early failure conditions.
    /// </summary>
    public void DeterminePreviews()
    {
        this.waitForConfirm = false;
        bool showBeltTip = false;
        // The height keys act on every tick they report as set, then the value is clamped.
        // Example: altitude 60 plus a lift gives 61, which is clamped back to 60.
        if (VFInput._liftBeltsHeight)
        {
            this.altitude++;
        }
        if (VFInput._reduceBeltsHeight)
        {
            this.altitude--;
        }
        if (VFInput._beltsZeroKey)
        {
            this.altitude = 0;
        }
        if (this.altitude > 60)
        {
            this.altitude = 60;
        }
        else if (this.altitude < 0)
        {
            this.altitude = 0;
        }
        // The extra prompt appears only while the factory is small (under 400 entities) and is the
        // only factory.
        if (this.factory.entityCount < 400 && this.gameData.factoryCount == 1)
        {
            this.actionBuild.model.promptText = Localization.Translate("传送带建造提示0");
        }
        if (this.controller.cmd.stage == 0)
        {
            if (this.cursorValid)
            {
                // The list is trimmed to exactly one preview so stale path previews from a
                // previous path do not remain.
                while (this.buildPreviews.Count < 1)
                {
                    this.buildPreviews.Add(new BuildPreview());
                }
                while (this.buildPreviews.Count > 1)
                {
                    this.buildPreviews.RemoveAt(this.buildPreviews.Count - 1);
                }
                BuildPreview buildPreview = this.buildPreviews[0];
                buildPreview.ResetAll();
                buildPreview.item = this.handItem;
                buildPreview.desc = this.handPrefabDesc;
                // The start marker has no model; it shows only as a connection-graph point.
                buildPreview.needModel = false;
                buildPreview.isConnNode = true;
                buildPreview.genNearColliderArea2 = 20f;
                // The marker records the snapped object so the condition pass can treat a start on
                // an object specially.
                buildPreview.inputObjId = this.castObjectId;
                buildPreview.lpos = this.cursorTarget;
                buildPreview.lpos2 = this.cursorTarget;
            }
            else
            {
                this.buildPreviews.Clear();
            }
            this.actionBuild.model.cursorText = Localization.Translate("选择起始位置");
            // Clearing the suggestion before a start is chosen means a new path starts from the
            // user's own preference.
            this.pathSuggest = 0;
        }
        else if (this.controller.cmd.stage == 1 && this.cursorValid)
        {
            this.waitForConfirm = true;
            int endObjectId = this.castObjectId;
            // The HasPorts flags first mean "is a non-belt object" and are narrowed once the pose
            // arrays are known to be non-empty.
            bool startHasPorts = this.startObjectId != 0 && !this.ObjectIsBelt(this.startObjectId);
            bool endHasPorts = endObjectId != 0 && !this.ObjectIsBelt(endObjectId);
            bool startIsAddon = this.startObjectId != 0 && this.ObjectIsAddonBuilding(this.startObjectId);
            bool endIsAddon = endObjectId != 0 && this.ObjectIsAddonBuilding(endObjectId);
            bool startIsBelt = this.startObjectId != 0 && this.ObjectIsBelt(this.startObjectId);
            bool endIsBelt = endObjectId != 0 && this.ObjectIsBelt(endObjectId);
            bool startIsEntity = this.startObjectId > 0;
            bool endIsEntity = endObjectId > 0;
            // Addon buildings use their addon area poses; other buildings use their port poses.
            // Belts and empty ends get an empty array.
            Pose[] startPoses = startHasPorts ? (startIsAddon ? this.GetLocalAddonPose(this.startObjectId) : this.GetLocalPorts(this.startObjectId)) : BuildTool.emptyPoseArr;
            Pose[] endPoses = endHasPorts ? (endIsAddon ? this.GetLocalAddonPose(endObjectId) : this.GetLocalPorts(endObjectId)) : BuildTool.emptyPoseArr;
            Vector3[] startExts = startIsAddon ? this.GetLocalAddonExt(this.startObjectId) : BuildTool.emptyExtArr;
            Vector3[] endExts = endIsAddon ? this.GetLocalAddonExt(endObjectId) : BuildTool.emptyExtArr;
            startHasPorts = (startPoses.Length != 0);
            endHasPorts = (endPoses.Length != 0);
            // Nearest addon area of the end object, recomputed each tick from the snapped ground
            // point.
            int endNearestAddonAreaIdx = this.CalculateNearestAddonAreaIdx(endObjectId, this.castGroundPosSnapped);
            // When start and end are both 0 (ground to ground) neither flag is set, so the code
            // skips port handling and goes straight to the line snapper.
            bool sameObject = this.startObjectId != 0 && this.startObjectId == endObjectId;
            bool differentObjects = (this.startObjectId != 0 || endObjectId != 0) && this.startObjectId != endObjectId;
            PrefabDesc startDesc = this.GetPrefabDesc(this.startObjectId);
            Pose startPose = this.GetObjectPose(this.startObjectId);
            PrefabDesc endDesc = this.GetPrefabDesc(endObjectId);
            Pose endPose = this.GetObjectPose(endObjectId);
            Vector3 pathBegin = this.startTarget;
            Vector3 pathEnd = this.cursorTarget;
            // Path direction used to flip addon-area facings so the exit points toward the other
            // end.
            Vector3 pathDir = (this.cursorTarget - this.startTarget).normalized;
            // 用户连接到的口坐标（算上高度），路径终点
            int startPortIdx = -1;
            Vector3 startPortPos = Vector3.zero;
            Vector3 startPortExit = Vector3.zero;
            int endPortIdx = -1;
            Vector3 endPortPos = Vector3.zero;
            Vector3 endPortExit = Vector3.zero;
            bool pathDone = false;
            if (differentObjects)
            {
                int startSuggest = 0;
                int endSuggest = 0;
                if (startHasPorts || startIsAddon)
                {
                    // 可以和建筑连接的情况
                    // 把路径吸附到建筑的口上
                    float heightOffset = (float)this.altitude * 1.3333333f + this.planet.realRadius + 0.2f - this.startTarget.magnitude;
                    float bestScore = -100000f;
                    // Every port is scored, and the highest score wins; ties keep the earlier port
                    // because the test is strictly greater.
                    for (int i = 0; i < startPoses.Length; i++)
                    {
                        Vector3 portPos = startPose.position + startPose.rotation * startPoses[i].position;
                        Vector3 portForward = startPose.rotation * startPoses[i].forward;
                        if (startIsAddon)
                        {
                            // Addon areas work in both directions, so the forward is flipped when
                            // it points against the path direction.
                            portForward = ((Vector3.Dot(pathDir, portForward) < 0f) ? (startPose.rotation * -startPoses[i].forward) : portForward);
                        }
                        // Exit point: for addon areas it is pushed out by the grid width or the
                        // area's half-length, whichever is larger; for ports it is 1.1 units out.
                        Vector3 portExit = startIsAddon ? (portPos + portForward * Mathf.Max(this.GetGridWidth(portPos, portForward), Mathf.Abs(startExts[i].z))) : (portPos + portForward * 1.1f);
                        Vector3 exitDir = startIsAddon ? (portExit - portPos) : (portExit - startPose.position);
                        // 修正一下高度误差
                        base.VectorProjectN(ref exitDir, startIsAddon ? portPos : startPose.position);
                        // Height bonus: 0.04 minus 0.04 per unit of height mismatch. Example:
                        // offset 0 and port height 0 give 0.04; port height 1.3333 gives 0.04 -
                        // 0.0533 = -0.0133.
                        float heightScore = 0.04f - Mathf.Abs((heightOffset - startPoses[i].position.y) * 0.04f);
                        // Vector from the building, or from the addon area, toward the cursor. The
                        // score prefers ports that face it.
                        Vector3 toOther = this.cursorTarget - (startIsAddon ? portPos : startPose.position);
                        Vector3 forward = startPose.forward;
                        Vector3 right = startPose.right;
                        Vector3 northForward = Maths.Forward(Maths.SphericalRotation(startIsAddon ? portPos : startPose.position, 0f));
                        float forwardNorth = Vector3.Dot(forward, northForward);
                        float rightNorth = Vector3.Dot(right, northForward);
                        // 判断建筑是否靠近南北极，如果是，禁用弯曲，保证直线连接
                        float latitude = Mathf.Asin(startIsAddon ? portPos.normalized.y : startPose.position.normalized.y);
                        float latitudeDistance = (Mathf.Asin(this.cursorTarget.normalized.y) - latitude) * (startIsAddon ? portPos.magnitude : startPose.position.magnitude);
                        // Above about 85 degrees of latitude, in geodesic mode, or for buildings
                        // with at most 4 ports, the north weights become 0, so the Lerps below
                        // return the plain projections.
                        if (this.geodesic || Mathf.Abs(latitude) > 1.4835f || startPoses.Length <= 4)
                        {
                            forwardNorth = (rightNorth = 0f);
                        }
                        // Each axis blends its plain projection with the signed latitude distance,
                        // weighted by the squared alignment of that axis with local north.
                        // Example: a forward that points due north gives weight 1, so
                        // forwardOffset becomes the latitude distance.
                        float forwardOffset = Mathf.Lerp(Vector3.Dot(toOther, forward), latitudeDistance * Mathf.Sign(forwardNorth), forwardNorth * forwardNorth);
                        float rightOffset = Mathf.Lerp(Vector3.Dot(toOther, right), latitudeDistance * Mathf.Sign(rightNorth), rightNorth * rightNorth);
                        // Offsets are clamped to the footprint half-size plus 1.25 (2.5 for
                        // buildings with 12 or more ports). A far cursor then only indicates a
                        // side and does not swamp the port geometry.
                        float forwardLimit = startDesc.buildCollider.ext.z + 1.25f;
                        float rightLimit = startDesc.buildCollider.ext.x + 1.25f;
                        if (startPoses.Length >= 12)
                        {
                            forwardLimit += 1.25f;
                            rightLimit += 1.25f;
                        }
                        float clampedForward = Mathf.Clamp(forwardOffset, -forwardLimit, forwardLimit);
                        rightOffset = Mathf.Clamp(rightOffset, -rightLimit, rightLimit);
                        toOther = clampedForward * forward + rightOffset * right;
                        // Base score: cosine between the exit direction and the clamped direction
                        // toward the cursor, plus the height bonus.
                        float score = Vector3.Dot(toOther.normalized, exitDir) + heightScore;
                        // East-west tangent at the port; it is zeroed near the poles so no port
                        // there counts as east-west.
                        Vector3 latitudeTangent = Vector3.Cross(portPos, Vector3.up);
                        if (latitudeTangent.sqrMagnitude < 0.0001f)
                        {
                            latitudeTangent = Vector3.zero;
                        }
                        else
                        {
                            latitudeTangent.Normalize();
                        }
                        // A port facing within 45 degrees of east-west suggests mode 1, any other
                        // suggests mode 2; the end side uses the reverse mapping. A match with
                        // pathAlternative adds 0.08 and a mismatch subtracts 0.08.
                        int portSuggest = (Mathf.Abs(Vector3.Dot(portForward, latitudeTangent)) > 0.707f) ? 1 : 2;
                        if (portSuggest == this.pathAlternative)
                        {
                            score += 0.08f;
                        }
                        else
                        {
                            score -= 0.08f;
                        }
                        // The nearest-area bias of plus or minus 0.16 gives a swing of 0.32, which
                        // outweighs the alternative swing of 0.16, so the clicked area normally
                        // wins for addon buildings.
                        if (startIsAddon)
                        {
                            // 配送站改变操作的口优先级
                            if (i == this.startNearestAddonAreaIdx)
                            {
                                score += 0.16f;
                            }
                            else
                            {
                                score -= 0.16f;
                            }
                        }
                        if (score > bestScore)
                        {
                            bestScore = score;
                            startPortIdx = i;
                            startPortPos = portPos;
                            startPortExit = portExit;
                            startSuggest = portSuggest;
                        }
                    }
                    if (startPortIdx >= 0)
                    {
                        // The path now begins at the chosen port's exit instead of the building
                        // centre.
                        pathBegin = startPortExit;
                        // For station entities the belt tip opens at the exit and shows the filter
                        // for the chosen port; showBeltTip keeps it from being closed at the end
                        // of this method.
                        if (startIsEntity && startDesc.isStation)
                        {
                            // 显示补充器过滤器
                            showBeltTip = true;
                            UIBeltBuildTip beltBuildTip = this.uiGame.beltBuildTip;
                            this.uiGame.OpenBeltBuildTip();
                            beltBuildTip.SetOutputEntity(this.startObjectId, startPortIdx);
                            beltBuildTip.position = startPortExit;
                            beltBuildTip.SetFilterToEntity();
                        }
                    }
                }
                // Same scoring for the end object. The direction is measured toward startTarget
                // and addon facings are flipped the other way, so the exit faces the incoming
                // path.
                if (endHasPorts || endIsAddon)
                {
                    // 可以和建筑连接的情况
                    // 把路径吸附到建筑的口上
                    float heightOffset = (float)this.altitude * 1.3333333f + this.planet.realRadius + 0.2f - this.cursorTarget.magnitude;
                    float bestScore = -100000f;
                    for (int j = 0; j < endPoses.Length; j++)
                    {
                        Vector3 portPos = endPose.position + endPose.rotation * endPoses[j].position;
                        Vector3 portForward = endPose.rotation * endPoses[j].forward;
                        if (endIsAddon)
                        {
                            portForward = ((Vector3.Dot(pathDir, portForward) > 0f) ? (endPose.rotation * -endPoses[j].forward) : portForward);
                        }
                        Vector3 portExit = endIsAddon ? (portPos + portForward * Mathf.Max(this.GetGridWidth(portPos, portForward), Mathf.Abs(endExts[j].z))) : (portPos + portForward * 1.1f);
                        Vector3 exitDir = endIsAddon ? (portExit - portPos) : (portExit - endPose.position);
                        // 修正一下高度误差
                        base.VectorProjectN(ref exitDir, endIsAddon ? portPos : endPose.position);
                        float heightScore = 0.04f - Mathf.Abs((heightOffset - endPoses[j].position.y) * 0.04f);
                        // The end scores ports by how well they face the start target, not the
                        // cursor.
                        Vector3 toOther = this.startTarget - (endIsAddon ? portPos : endPose.position);
                        Vector3 forward = endPose.forward;
                        Vector3 right = endPose.right;
                        Vector3 northForward = Maths.Forward(Maths.SphericalRotation(endIsAddon ? portPos : endPose.position, 0f));
                        float forwardNorth = Vector3.Dot(forward, northForward);
                        float rightNorth = Vector3.Dot(right, northForward);
                        // 判断建筑是否靠近南北极，如果是，禁用弯曲，保证直线连接
                        float latitude = Mathf.Asin(endIsAddon ? portPos.normalized.y : endPose.position.normalized.y);
                        float latitudeDistance = (Mathf.Asin(this.startTarget.normalized.y) - latitude) * (endIsAddon ? portPos.magnitude : endPose.position.magnitude);
                        if (this.geodesic || Mathf.Abs(latitude) > 1.4835f || endPoses.Length <= 4)
                        {
                            forwardNorth = (rightNorth = 0f);
                        }
                        float forwardOffset = Mathf.Lerp(Vector3.Dot(toOther, forward), latitudeDistance * Mathf.Sign(forwardNorth), forwardNorth * forwardNorth);
                        float rightOffset = Mathf.Lerp(Vector3.Dot(toOther, right), latitudeDistance * Mathf.Sign(rightNorth), rightNorth * rightNorth);
                        float forwardLimit = endDesc.buildCollider.ext.z + 1.25f;
                        float rightLimit = endDesc.buildCollider.ext.x + 1.25f;
                        if (endPoses.Length >= 12)
                        {
                            forwardLimit += 1.25f;
                            rightLimit += 1.25f;
                        }
                        float clampedForward = Mathf.Clamp(forwardOffset, -forwardLimit, forwardLimit);
                        rightOffset = Mathf.Clamp(rightOffset, -rightLimit, rightLimit);
                        toOther = clampedForward * forward + rightOffset * right;
                        float score = Vector3.Dot(toOther.normalized, exitDir) + heightScore;
                        Vector3 latitudeTangent = Vector3.Cross(portPos, Vector3.up);
                        if (latitudeTangent.sqrMagnitude < 0.0001f)
                        {
                            latitudeTangent = Vector3.zero;
                        }
                        else
                        {
                            latitudeTangent.Normalize();
                        }
                        int portSuggest = (Mathf.Abs(Vector3.Dot(portForward, latitudeTangent)) > 0.707f) ? 2 : 1;
                        if (portSuggest == this.pathAlternative)
                        {
                            score += 0.08f;
                        }
                        else
                        {
                            score -= 0.08f;
                        }
                        if (endIsAddon)
                        {
                            // 配送站改变操作的口优先级
                            if (j == endNearestAddonAreaIdx)
                            {
                                score += 0.16f;
                            }
                            else
                            {
                                score -= 0.16f;
                            }
                        }
                        if (score > bestScore)
                        {
                            bestScore = score;
                            endPortIdx = j;
                            endPortPos = portPos;
                            endPortExit = portExit;
                            endSuggest = portSuggest;
                        }
                    }
                    if (endPortIdx >= 0)
                    {
                        // The path now ends at the chosen end port's exit.
                        pathEnd = endPortExit;
                    }
                }
                // When both ends have ports, short gaps get a hand-made point list chosen by
                // distance bands. Gaps of 3.2 or more between the exits fall through to the line
                // snapper.
                if ((startHasPorts || startIsAddon) && (endHasPorts || endIsAddon) && startPortIdx >= 0 && endPortIdx >= 0)
                {
                    float portsDistance = (startPortPos - endPortPos).magnitude;
                    float exitsDistance = (startPortExit - endPortExit).magnitude;
                    // An addon exit longer than 1.1 gets a midpoint between area and exit, so no
                    // single segment spans the whole exit length.
                    bool startLongExit = startIsAddon && (startPortPos - startPortExit).magnitude > 1.1f;
                    bool endLongExit = endIsAddon && (endPortPos - endPortExit).magnitude > 1.1f;
                    // Ports under 1.7 apart are joined directly: start port, optional exit
                    // midpoints, end port.
                    if (portsDistance < 1.7f)
                    {
                        this.pathPointCount = 0;
                        this.pathPoints[this.pathPointCount] = startPortPos;
                        this.pathPointCount++;
                        if (startLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (startPortPos + startPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        if (endLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                        pathDone = true;
                    }
                    else if (exitsDistance < 0.6f)
                    {
                        this.pathPointCount = 0;
                        this.pathPoints[this.pathPointCount] = startPortPos;
                        this.pathPointCount++;
                        if (startLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (startPortPos + startPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = (startPortExit + endPortExit) * 0.5f;
                        this.pathPointCount++;
                        if (endLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                        pathDone = true;
                    }
                    else if (exitsDistance < 1.05f)
                    {
                        this.pathPointCount = 0;
                        this.pathPoints[this.pathPointCount] = startPortPos;
                        this.pathPointCount++;
                        if (startLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (startPortPos + startPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = Vector3.Lerp(startPortExit, startPortPos, 0.1f);
                        this.pathPointCount++;
                        this.pathPoints[this.pathPointCount] = Vector3.Lerp(endPortExit, endPortPos, 0.1f);
                        this.pathPointCount++;
                        if (endLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                        pathDone = true;
                    }
                    else if (exitsDistance < 1.7f)
                    {
                        this.pathPointCount = 0;
                        this.pathPoints[this.pathPointCount] = startPortPos;
                        this.pathPointCount++;
                        if (startLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (startPortPos + startPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = startPortExit;
                        this.pathPointCount++;
                        this.pathPoints[this.pathPointCount] = endPortExit;
                        this.pathPointCount++;
                        if (endLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                        pathDone = true;
                    }
                    else if (exitsDistance < 2.8f)
                    {
                        this.pathPointCount = 0;
                        this.pathPoints[this.pathPointCount] = startPortPos;
                        this.pathPointCount++;
                        if (startLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (startPortPos + startPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = startPortExit;
                        this.pathPointCount++;
                        this.pathPoints[this.pathPointCount] = (startPortExit + endPortExit) * 0.5f;
                        this.pathPointCount++;
                        this.pathPoints[this.pathPointCount] = endPortExit;
                        this.pathPointCount++;
                        if (endLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                        pathDone = true;
                    }
                    else if (exitsDistance < 3.2f)
                    {
                        this.pathPointCount = 0;
                        this.pathPoints[this.pathPointCount] = startPortPos;
                        this.pathPointCount++;
                        if (startLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (startPortPos + startPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = Vector3.LerpUnclamped(startPortExit, startPortPos, -0.15f);
                        this.pathPointCount++;
                        this.pathPoints[this.pathPointCount] = (startPortExit + endPortExit) * 0.5f;
                        this.pathPointCount++;
                        this.pathPoints[this.pathPointCount] = Vector3.LerpUnclamped(endPortExit, endPortPos, -0.15f);
                        this.pathPointCount++;
                        if (endLongExit)
                        {
                            this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                            this.pathPointCount++;
                        }
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                        pathDone = true;
                    }
                }
                // Suggestion resolution: one end alone, or both agreeing, sets the mode; a
                // disagreement clears it. Example: start 1 and end 2 give 0, start 1 and end 0
                // give 1.
                if (!pathDone)
                {
                    if (startSuggest > 0 && (endSuggest == 0 || startSuggest == endSuggest))
                    {
                        this.pathSuggest = startSuggest;
                    }
                    else if (endSuggest > 0 && (startSuggest == 0 || startSuggest == endSuggest))
                    {
                        this.pathSuggest = endSuggest;
                    }
                    else
                    {
                        this.pathSuggest = 0;
                    }
                }
            }
            else if (sameObject)
            {
                // Start and end are the same object: a single point at its only port, or at its
                // centre when it has several or none. The condition pass then flags such short
                // paths with NeedExport.
                this.pathPointCount = 1;
                Vector3 portOffset = Vector3.zero;
                if (startPoses.Length == 1)
                {
                    portOffset = startPoses[0].position;
                }
                this.pathPoints[0] = startPose.position + startPose.rotation * portOffset;
                pathDone = true;
            }
            if (!pathDone)
            {
                // The switch key cycles three states. Starting from alternative 1 and not geodesic
                // with no suggestion: one press gives alternative 2, the next gives 1 and
                // geodesic, the next turns geodesic off. With a suggestion active the first press
                // also turns geodesic on.
                if (VFInput._switchBeltsPath)
                {
                    if (!this.geodesic)
                    {
                        if (this.pathSuggest > 0)
                        {
                            this.geodesic = true;
                        }
                        // 切换路径偏好
                        if (this.pathAlternative == 1)
                        {
                            this.pathAlternative = 2;
                        }
                        else if (this.pathAlternative == 2)
                        {
                            this.pathAlternative = 1;
                            this.geodesic = true;
                        }
                    }
                    else
                    {
                        this.geodesic = false;
                    }
                }
                // The mode falls back to 1 only if pathAlternative has been set to 0 or below.
                int pathMode = (this.pathSuggest > 0) ? this.pathSuggest : ((this.pathAlternative > 0) ? this.pathAlternative : 1);
                // The last flag is true when the start is not attached to a port or addon area.
                this.pathPointCount = this.actionBuild.planetAux.SnapLineNonAlloc(pathBegin, pathEnd, pathMode, this.geodesic, !(startHasPorts || startIsAddon), this.pathPoints);
                if (this.pathPointCount > 0)
                {
                    // The endpoints are overwritten with the exact begin and end, so the path
                    // meets the port exits exactly.
                    this.pathPoints[0] = pathBegin;
                    this.pathPoints[this.pathPointCount - 1] = pathEnd;
                }
                // Inserts the start port ahead of the path, plus a midpoint when an addon exit is
                // longer than 1.7. Array.Copy handles the overlapping shift safely within one
                // array.
                if (startPortIdx >= 0)
                {
                    if (startIsAddon && (startPortPos - startPortExit).magnitude > 1.7f)
                    {
                        Array.Copy(this.pathPoints, 0, this.pathPoints, 2, this.pathPointCount);
                        this.pathPoints[0] = startPortPos;
                        this.pathPoints[1] = (startPortPos + startPortExit) * 0.5f;
                        this.pathPointCount += 2;
                    }
                    else
                    {
                        Array.Copy(this.pathPoints, 0, this.pathPoints, 1, this.pathPointCount);
                        this.pathPoints[0] = startPortPos;
                        this.pathPointCount++;
                    }
                }
                // Appends the end port, with the same midpoint rule for long addon exits.
                if (endPortIdx >= 0)
                {
                    if (endIsAddon && (endPortPos - endPortExit).magnitude > 1.7f)
                    {
                        this.pathPoints[this.pathPointCount] = (endPortPos + endPortExit) * 0.5f;
                        this.pathPoints[this.pathPointCount + 1] = endPortPos;
                        this.pathPointCount += 2;
                    }
                    else
                    {
                        this.pathPoints[this.pathPointCount] = endPortPos;
                        this.pathPointCount++;
                    }
                }
                // Merges neighbouring points less than about 0.707 units apart (squared 0.5). One
                // point is rewritten, the list is shifted down by one, and j is decremented so the
                // same pair is checked again.
                for (int j = 0; j < this.pathPointCount - 1; j++)
                {
                    Vector3 from = this.pathPoints[j];
                    Vector3 to = this.pathPoints[j + 1];
                    Vector3 delta = to - from;
                    if (delta.sqrMagnitude < 0.5f)
                    {
                        // With only two points, both collapse into their midpoint. Example: points
                        // 0.3 apart leave a single point 0.15 from each.
                        if (this.pathPointCount == 2)
                        {
                            this.pathPoints[j + 1] = from + delta * 0.5f;
                        }
                        else if (this.pathPointCount == 3 && j == 1 && startPortIdx >= 0 && endPortIdx < 0)
                        {
                            this.pathPoints[j + 1] = from;
                        }
                        else if (this.pathPointCount == 3 && j == 0 && endPortIdx >= 0 && startPortIdx < 0)
                        {
                            this.pathPoints[j + 1] = to;
                        }
                        else if (j == 0)
                        {
                            this.pathPoints[j + 1] = from;
                        }
                        else if (j == this.pathPointCount - 2)
                        {
                            this.pathPoints[j + 1] = to;
                        }
                        else
                        {
                            this.pathPoints[j + 1] = from + delta * 0.5f;
                        }
                        Array.Copy(this.pathPoints, j + 1, this.pathPoints, j, this.pathPointCount - j - 1);
                        this.pathPointCount--;
                        j--;
                    }
                }
            }
            // The preview list is resized to match the point count before it is filled.
            while (this.buildPreviews.Count < this.pathPointCount)
            {
                this.buildPreviews.Add(new BuildPreview());
            }
            while (this.buildPreviews.Count > this.pathPointCount)
            {
                this.buildPreviews.RemoveAt(this.buildPreviews.Count - 1);
            }
            int count = this.buildPreviews.Count;
            int lastIndex = count - 1;
            for (int j = 0; j < count; j++)
            {
                BuildPreview preview = this.buildPreviews[j];
                preview.ResetAll();
                preview.item = this.handItem;
                preview.desc = this.handPrefabDesc;
                preview.lpos = this.pathPoints[j];
                preview.lpos2 = preview.lpos;
                preview.needModel = false;
                preview.isConnNode = true;
                // Only every sixth point and the last one request a near-collider area of 25.
                preview.genNearColliderArea2 = ((j % 6 == 0 || j == this.pathPointCount - 1) ? 25f : 0f);
            }
            // Each preview outputs from its slot 0 into the next preview's slot 1, forming a
            // one-way chain in path order.
            for (int j = 0; j < count - 1; j++)
            {
                this.buildPreviews[j].output = this.buildPreviews[j + 1];
                this.buildPreviews[j].outputObjId = 0;
                this.buildPreviews[j].outputFromSlot = 0;
                this.buildPreviews[j].outputToSlot = 1;
                this.buildPreviews[j].outputOffset = 0;
            }
            if (count > 0)
            {
                bool startOccupied = false;
                bool endOccupied = false;
                bool connIsOutput;
                int connObjId;
                int connSlot;
                // A port whose connection slot already holds an object marks that end as occupied;
                // addon areas are not checked this way.
                if (startPortIdx >= 0 && !startIsAddon)
                {
                    this.factory.ReadObjectConn(this.startObjectId, startPortIdx, out connIsOutput, out connObjId, out connSlot);
                    if (connObjId != 0)
                    {
                        startOccupied = true;
                    }
                }
                if (endPortIdx >= 0 && !endIsAddon)
                {
                    this.factory.ReadObjectConn(endObjectId, endPortIdx, out connIsOutput, out connObjId, out connSlot);
                    if (connObjId != 0)
                    {
                        endOccupied = true;
                    }
                }
                // A piler start whose slot 0 or 1 is already an output gets NeedConn on the first
                // point; at the end the test is for slots already used as inputs.
                if (startPortIdx >= 0)
                {
                    PrefabDesc pilerDesc = this.GetPrefabDesc(this.startObjectId);
                    if (pilerDesc != null && pilerDesc.isPiler)
                    {
                        this.factory.ReadObjectConn(this.startObjectId, 0, out connIsOutput, out connObjId, out connSlot);
                        if (connIsOutput && connObjId != 0)
                        {
                            this.buildPreviews[0].condition = EBuildCondition.NeedConn;
                        }
                        this.factory.ReadObjectConn(this.startObjectId, 1, out connIsOutput, out connObjId, out connSlot);
                        if (connIsOutput && connObjId != 0)
                        {
                            this.buildPreviews[0].condition = EBuildCondition.NeedConn;
                        }
                    }
                }
                if (endPortIdx >= 0)
                {
                    PrefabDesc pilerDesc = this.GetPrefabDesc(endObjectId);
                    if (pilerDesc != null && pilerDesc.isPiler)
                    {
                        this.factory.ReadObjectConn(endObjectId, 0, out connIsOutput, out connObjId, out connSlot);
                        if (!connIsOutput && connObjId != 0)
                        {
                            this.buildPreviews[lastIndex].condition = EBuildCondition.NeedConn;
                        }
                        this.factory.ReadObjectConn(endObjectId, 1, out connIsOutput, out connObjId, out connSlot);
                        if (!connIsOutput && connObjId != 0)
                        {
                            this.buildPreviews[lastIndex].condition = EBuildCondition.NeedConn;
                        }
                    }
                }
                if (this.startObjectId != 0 && startPortIdx >= 0)
                {
                    // The first preview is attached either to the addon area or to the port slot,
                    // taking input from the building's port into its own slot 1.
                    if (startIsAddon)
                    {
                        this.buildPreviews[0].addonbp = null;
                        this.buildPreviews[0].addonObjId = this.startObjectId;
                        this.buildPreviews[0].addonAreaIdx = startPortIdx;
                    }
                    else
                    {
                        this.buildPreviews[0].input = null;
                        this.buildPreviews[0].inputObjId = this.startObjectId;
                        this.buildPreviews[0].inputFromSlot = startPortIdx;
                        this.buildPreviews[0].inputToSlot = 1;
                        this.buildPreviews[0].inputOffset = 0;
                    }
                    // A single point attached to a building is too short to form a belt.
                    if (this.buildPreviews.Count < 2)
                    {
                        this.buildPreviews[0].condition = EBuildCondition.TooShort;
                    }
                    // An occupied start port blocks the first two points.
                    if (startOccupied)
                    {
                        this.buildPreviews[0].condition = EBuildCondition.Occupied;
                        if (this.buildPreviews.Count >= 2)
                        {
                            this.buildPreviews[1].condition = EBuildCondition.Occupied;
                        }
                    }
                }
                if (endObjectId != 0 && endPortIdx >= 0)
                {
                    if (endIsAddon)
                    {
                        this.buildPreviews[lastIndex].addonbp = null;
                        this.buildPreviews[lastIndex].addonObjId = endObjectId;
                        this.buildPreviews[lastIndex].addonAreaIdx = endPortIdx;
                    }
                    else
                    {
                        // The last preview outputs from slot 0 into the chosen end port.
                        this.buildPreviews[lastIndex].output = null;
                        this.buildPreviews[lastIndex].outputObjId = endObjectId;
                        this.buildPreviews[lastIndex].outputFromSlot = 0;
                        this.buildPreviews[lastIndex].outputToSlot = endPortIdx;
                        this.buildPreviews[lastIndex].outputOffset = 0;
                    }
                    if (this.buildPreviews.Count < 2)
                    {
                        this.buildPreviews[lastIndex].condition = EBuildCondition.TooShort;
                    }
                    if (endOccupied)
                    {
                        this.buildPreviews[lastIndex].condition = EBuildCondition.Occupied;
                        if (this.buildPreviews.Count >= 2)
                        {
                            this.buildPreviews[lastIndex - 1].condition = EBuildCondition.Occupied;
                        }
                    }
                }
                // Starting on a belt covers it. The old belt is removed only when its type differs
                // from the held item, for example to swap belt tiers.
                if (startIsBelt)
                {
                    int startProtoId = this.GetObjectProtoId(this.startObjectId);
                    this.buildPreviews[0].coverObjId = this.startObjectId;
                    this.buildPreviews[0].willRemoveCover = (startProtoId != this.buildPreviews[0].item.ID);
                }
                // Ending on a belt keeps it. The second-to-last point feeds the first free side
                // slot among 1, 2 and 3, or slot 14 when all are taken; slot 14 later triggers
                // InputFull because it is 4 or more.
                if (endIsBelt)
                {
                    this.GetObjectProtoId(endObjectId);
                    this.buildPreviews[lastIndex].coverObjId = endObjectId;
                    this.buildPreviews[lastIndex].willRemoveCover = false;
                    if (count > 1)
                    {
                        if (endIsEntity)
                        {
                            Array.Copy(this.factory.entityConnPool, endObjectId * 16, this.tmp_conn, 0, 16);
                        }
                        else
                        {
                            Array.Copy(this.factory.prebuildConnPool, -endObjectId * 16, this.tmp_conn, 0, 16);
                        }
                        if (this.tmp_conn[1] == 0)
                        {
                            this.buildPreviews[lastIndex - 1].outputToSlot = 1;
                        }
                        else if (this.tmp_conn[2] == 0)
                        {
                            this.buildPreviews[lastIndex - 1].outputToSlot = 2;
                        }
                        else if (this.tmp_conn[3] == 0)
                        {
                            this.buildPreviews[lastIndex - 1].outputToSlot = 3;
                        }
                        else
                        {
                            this.buildPreviews[lastIndex - 1].outputToSlot = 14;
                        }
                    }
                }
                // A two-point path between two belts replaces both covered belts.
                if (startIsBelt && endIsBelt && count <= 2)
                {
                    this.buildPreviews[0].willRemoveCover = true;
                    this.buildPreviews[lastIndex].willRemoveCover = true;
                }
                // An end on a building without ports or addon areas marks the last three points
                // with the inserter tip condition.
                if (endObjectId != 0 && !endIsBelt)
                {
                    bool endIsAddonBuilding = this.ObjectIsAddonBuilding(endObjectId);
                    if ((endIsAddonBuilding ? this.GetLocalAddonPose(endObjectId) : this.GetLocalPorts(endObjectId)).Length == 0)
                    {
                        this.buildPreviews[lastIndex].condition = EBuildCondition.BeltCannotConnectToBuildingWithInserterTip;
                        if (this.buildPreviews.Count > 1)
                        {
                            this.buildPreviews[lastIndex - 1].condition = EBuildCondition.BeltCannotConnectToBuildingWithInserterTip;
                        }
                        if (this.buildPreviews.Count > 2)
                        {
                            this.buildPreviews[lastIndex - 2].condition = EBuildCondition.BeltCannotConnectToBuildingWithInserterTip;
                        }
                    }
                }
            }
        }
        // In stage 0 every start field is cleared, so confirming a start always begins from fresh
        // values.
        if (this.controller.cmd.stage == 0)
        {
            this.startObjectId = 0;
            this.startNearestAddonAreaIdx = 0;
            this.startTarget = Vector3.zero;
            this.pathPointCount = 0;
        }
        // The tip is closed on every tick in which no station start opened it.
        if (!showBeltTip)
        {
            this.uiGame.beltBuildTip.SetOutputEntity(0, -1);
            this.uiGame.CloseBeltBuildTip();
        }
    }

    /// <summary>
    /// Returns true only when every preview ends with condition Ok. The first pass checks item
    /// stock, reach, height, collisions and ground clearance and may move points up or down to
    /// clear belts. The second pass (stage 1 only) checks bends, slopes, spacing and lifts for belt
    /// previews. The third pass shows the first failure.
    /// </summary>
    public bool CheckBuildConditions()
    {
        if (this.buildPreviews.Count == 0)
        {
            return false;
        }
        GameHistoryData history = this.actionBuild.history;
        bool heightCapReached = false;
        Vector3 birthPoint = Vector3.zero;
        bool hasBirthPoint = false;
        // The landing-point clearance applies only on the birth planet while the capsule still
        // exists.
        if (this.planet.id == this.planet.galaxy.birthPlanetId && history.SpaceCapsuleExist())
        {
            birthPoint = this.planet.birthPoint;
            hasBirthPoint = true;
        }
        // The check runs in both stages; stage 0 validates the single marker preview.
        bool pathStarted = this.controller.cmd.stage > 0;
        bool choosingStart = this.controller.cmd.stage == 0;
        int count = this.buildPreviews.Count;
        int lastIndex = count - 1;
        for (int i = 0; i < count; i++)
        {
            BuildPreview buildPreview = this.buildPreviews[i];
            // Conditions already set by DeterminePreviews are kept; only Ok previews are checked
            // here.
            if (buildPreview.condition == EBuildCondition.Ok)
            {
                Vector3 lpos = buildPreview.lpos;
                // A point within 1 unit of the planet centre was never placed, so it fails.
                if (lpos.sqrMagnitude < 1f)
                {
                    buildPreview.condition = EBuildCondition.Failure;
                }
                else
                {
                    // 如果预览覆盖了原物体且不会被拆除，那么不检查是否有足够的物品
                    if (buildPreview.coverObjId == 0 || buildPreview.willRemoveCover)
                    {
                        int itemId = buildPreview.item.ID;
                        int itemCount = 1;
                        if (this.tmpInhandId == itemId && this.tmpInhandCount > 0)
                        {
                            itemCount = 1;
                            this.tmpInhandCount--;
                        }
                        else
                        {
                            int takenInc;
                            this.tmpPackage.TakeTailItems(ref itemId, ref itemCount, out takenInc, false);
                        }
                        if (itemCount == 0)
                        {
                            buildPreview.condition = EBuildCondition.NotEnoughItem;
                            continue;
                        }
                    }
                    Vector3 playerPos = this.player.position;
                    // Reach is compared as squared distances to avoid a square root.
                    float buildAreaSqr = this.player.mecha.buildArea * this.player.mecha.buildArea;
                    Vector3 offset = lpos - playerPos;
                    if (offset.sqrMagnitude > buildAreaSqr)
                    {
                        // 超出范围
                        buildPreview.condition = EBuildCondition.OutOfReach;
                    }
                    else
                    {
                        // 垂直建造高度检查
                        if (this.planet != null)
                        {
                            // Points above buildMaxHeight + 0.5 over the radius fail.
                            // heightCapReached records whether that limit exceeds 64, which later
                            // decides whether the upgrade hint is shown.
                            float heightCap = 64f;
                            float maxRadius = history.buildMaxHeight + 0.5f + this.planet.realRadius;
                            if (lpos.sqrMagnitude > maxRadius * maxRadius)
                            {
                                heightCapReached = (history.buildMaxHeight + 0.5f > heightCap);
                                buildPreview.condition = EBuildCondition.OutOfVerticalConstructionHeight;
                                continue;
                            }
                        }
                        bool isFirst = i == 0;
                        bool isSecond = i == 1;
                        bool isThird = i == 2;
                        bool inFirstTwo = isFirst || isSecond;
                        bool inFirstThree = isFirst || isSecond || isThird;
                        bool isLast = i == lastIndex;
                        bool isSecondLast = i == lastIndex - 1;
                        bool isThirdLast = i == lastIndex - 2;
                        bool inLastTwo = isLast || isSecondLast;
                        bool inLastThree = isLast || isSecondLast || isThirdLast;
                        // During stage 0 the start object is whatever the cursor snapped to.
                        int startObjId = choosingStart ? this.castObjectId : this.startObjectId;
                        int endObjId = this.castObjectId;
                        // A path of fewer than 4 points that starts and ends on the same non-belt
                        // object is blocked.
                        if (pathStarted && count < 4 && startObjId != 0 && !this.ObjectIsBelt(startObjId) && startObjId == endObjId)
                        {
                            // 传送带起始点和终点不能是同一物体
                            buildPreview.condition = EBuildCondition.NeedExport;
                        }
                        else
                        {
                            bool inputIsBelt = buildPreview.input != null && buildPreview.input.desc.isBelt;
                            bool outputIsBelt = buildPreview.output != null && buildPreview.output.desc.isBelt;
                            // Collision probes are raised 0.22 units along the local up so they
                            // sit at belt height.
                            Vector3 lift = buildPreview.lpos.normalized * 0.22f;
                            Vector3 checkPos = buildPreview.lpos;
                            Vector3 capsuleStart = inputIsBelt ? buildPreview.input.lpos : checkPos;
                            Vector3 capsuleEnd = outputIsBelt ? buildPreview.output.lpos : checkPos;
                            // The capsule reaches 65% toward each belt neighbour and is then
                            // trimmed by 45% of its span on belt sides. Example: belt neighbours 1
                            // unit before and after give endpoints at -0.65 and +0.65, trimmed to
                            // -0.065 and +0.065.
                            capsuleStart = (capsuleStart - checkPos) * 0.65f + checkPos;
                            capsuleEnd = (capsuleEnd - checkPos) * 0.65f + checkPos;
                            Vector3 capsuleDir = capsuleEnd - capsuleStart;
                            capsuleStart += (inputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                            capsuleEnd -= (outputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                            checkPos += lift;
                            capsuleStart += lift;
                            capsuleEnd += lift;
                            int colliderCount = 0;
                            // Belt-linked points use a capsule along the belt; isolated points use
                            // a 0.28 sphere.
                            if (outputIsBelt || inputIsBelt)
                            {
                                // 碰撞器检测
                                colliderCount = Physics.OverlapCapsuleNonAlloc(capsuleStart, capsuleEnd, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                            }
                            else
                            {
                                colliderCount = Physics.OverlapSphereNonAlloc(checkPos, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                            }
                            // 传送带修复
                            // 碰到了传送带
                            if (!inFirstTwo && !inLastTwo && colliderCount > 0)
                            {
                                bool hitLowerBelt = false;
                                for (int j = 0; j < colliderCount; j++)
                                {
                                    ColliderData colliderData;
                                    if (this.planet.physics.GetColliderData(BuildTool._tmp_cols[j], out colliderData))
                                    {
                                        int colliderObjId = 0;
                                        if (colliderData.objType == EObjectType.Entity)
                                        {
                                            colliderObjId = colliderData.objId;
                                        }
                                        else if (colliderData.objType == EObjectType.Prebuild)
                                        {
                                            colliderObjId = -colliderData.objId;
                                        }
                                        if (colliderObjId != 0 && this.GetPrefabDesc(colliderObjId).isBelt && colliderData.pos.magnitude < checkPos.magnitude + 0.1f)
                                        {
                                            hitLowerBelt = true;
                                            break;
                                        }
                                    }
                                }
                                if (hitLowerBelt)
                                {
                                    // 往外挪一格
                                    buildPreview.lpos += buildPreview.lpos.normalized * 1.3333333f * 0.5f;
                                    buildPreview.lpos2 = buildPreview.lpos;
                                    lpos = buildPreview.lpos;
                                    if (this.planet != null)
                                    {
                                        float heightCap = 64f;
                                        float maxRadius = history.buildMaxHeight + 0.5f + this.planet.realRadius;
                                        if (lpos.sqrMagnitude > maxRadius * maxRadius)
                                        {
                                            heightCapReached = (history.buildMaxHeight + 0.5f > heightCap);
                                            buildPreview.condition = EBuildCondition.OutOfVerticalConstructionHeight;
                                            continue;
                                        }
                                    }
                                    checkPos = buildPreview.lpos;
                                    capsuleStart = (inputIsBelt ? buildPreview.input.lpos : checkPos);
                                    capsuleEnd = (outputIsBelt ? buildPreview.output.lpos : checkPos);
                                    capsuleStart = (capsuleStart - checkPos) * 0.65f + checkPos;
                                    capsuleEnd = (capsuleEnd - checkPos) * 0.65f + checkPos;
                                    capsuleDir = capsuleEnd - capsuleStart;
                                    capsuleStart += (inputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                                    capsuleEnd -= (outputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                                    checkPos += lift;
                                    capsuleStart += lift;
                                    capsuleEnd += lift;
                                    colliderCount = 0;
                                    if (outputIsBelt || inputIsBelt)
                                    {
                                        // 碰撞器检测
                                        colliderCount = Physics.OverlapCapsuleNonAlloc(capsuleStart, capsuleEnd, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                                    }
                                    else
                                    {
                                        colliderCount = Physics.OverlapSphereNonAlloc(checkPos, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                                    }
                                    // 挪完之后，如果依然碰撞
                                    if (colliderCount > 0 && buildPreview.lpos.magnitude > (this.planet.realRadius + 0.2f + 1.3333333f) - 0.01f)
                                    {
                                        bool hitUpperBelt = false;
                                        for (int j = 0; j < colliderCount; j++)
                                        {
                                            ColliderData colliderData;
                                            if (this.planet.physics.GetColliderData(BuildTool._tmp_cols[j], out colliderData))
                                            {
                                                int colliderObjId = 0;
                                                if (colliderData.objType == EObjectType.Entity)
                                                {
                                                    colliderObjId = colliderData.objId;
                                                }
                                                else if (colliderData.objType == EObjectType.Prebuild)
                                                {
                                                    colliderObjId = -colliderData.objId;
                                                }
                                                if (colliderObjId != 0 && this.GetPrefabDesc(colliderObjId).isBelt && colliderData.pos.magnitude > buildPreview.lpos.magnitude - 0.001f)
                                                {
                                                    hitUpperBelt = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (hitUpperBelt)
                                        {
                                            // 往里挪两格
                                            buildPreview.lpos -= buildPreview.lpos.normalized * 1.3333333f;
                                            buildPreview.lpos2 = buildPreview.lpos;
                                            lpos = buildPreview.lpos;
                                            checkPos = buildPreview.lpos;
                                            capsuleStart = (inputIsBelt ? buildPreview.input.lpos : checkPos);
                                            capsuleEnd = (outputIsBelt ? buildPreview.output.lpos : checkPos);
                                            capsuleStart = (capsuleStart - checkPos) * 0.65f + checkPos;
                                            capsuleEnd = (capsuleEnd - checkPos) * 0.65f + checkPos;
                                            capsuleDir = capsuleEnd - capsuleStart;
                                            capsuleStart += (inputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                                            capsuleEnd -= (outputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                                            checkPos += lift;
                                            capsuleStart += lift;
                                            capsuleEnd += lift;
                                            colliderCount = 0;
                                            if (outputIsBelt || inputIsBelt)
                                            {
                                                // 碰撞器检测
                                                colliderCount = Physics.OverlapCapsuleNonAlloc(capsuleStart, capsuleEnd, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                                            }
                                            else
                                            {
                                                colliderCount = Physics.OverlapSphereNonAlloc(checkPos, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                                            }
                                            // If that lower spot also collides, it goes back up
                                            // half a step; net of all moves the point ends at its
                                            // original height and the collision is reported below.
                                            if (colliderCount > 0)
                                            {
                                                // 往外挪一格
                                                buildPreview.lpos += buildPreview.lpos.normalized * 1.3333333f * 0.5f;
                                                buildPreview.lpos2 = buildPreview.lpos;
                                                lpos = buildPreview.lpos;
                                                checkPos = buildPreview.lpos;
                                                capsuleStart = (inputIsBelt ? buildPreview.input.lpos : checkPos);
                                                capsuleEnd = (outputIsBelt ? buildPreview.output.lpos : checkPos);
                                                capsuleStart = (capsuleStart - checkPos) * 0.65f + checkPos;
                                                capsuleEnd = (capsuleEnd - checkPos) * 0.65f + checkPos;
                                                capsuleDir = capsuleEnd - capsuleStart;
                                                capsuleStart += (inputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                                                capsuleEnd -= (outputIsBelt ? (capsuleDir * 0.45f) : Vector3.zero);
                                                checkPos += lift;
                                                capsuleStart += lift;
                                                capsuleEnd += lift;
                                                colliderCount = 0;
                                                if (outputIsBelt || inputIsBelt)
                                                {
                                                    // 碰撞器检测
                                                    colliderCount = Physics.OverlapCapsuleNonAlloc(capsuleStart, capsuleEnd, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                                                }
                                                else
                                                {
                                                    colliderCount = Physics.OverlapSphereNonAlloc(checkPos, 0.28f, BuildTool._tmp_cols, 393216, QueryTriggerInteraction.Collide);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Each collider is examined in turn; the first one not excused ends
                            // the search with Collide. A collider without collider data, or with
                            // no object id, also counts as a collision.
                            if (colliderCount > 0)
                            {
                                bool collided = false;
                                for (int k = 0; k < colliderCount; k++)
                                {
                                    ColliderData colliderData;
                                    if (this.planet.physics.GetColliderData(BuildTool._tmp_cols[k], out colliderData))
                                    {
                                        int colliderObjId = 0;
                                        if (colliderData.objType == EObjectType.Entity)
                                        {
                                            colliderObjId = colliderData.objId;
                                        }
                                        else if (colliderData.objType == EObjectType.Prebuild)
                                        {
                                            colliderObjId = -colliderData.objId;
                                        }
                                        if (colliderObjId != 0)
                                        {
                                            PrefabDesc colliderDesc = this.GetPrefabDesc(colliderObjId);
                                            // The first two points may touch the start object and
                                            // the last two the end object; stations extend this to
                                            // three points.
                                            if ((inFirstTwo && colliderObjId == startObjId) || (inLastTwo && colliderObjId == endObjId) || (colliderDesc.isStation && ((inFirstThree && colliderObjId == startObjId) || (inLastThree && colliderObjId == endObjId))))
                                            {
                                                continue;
                                            }
                                            // Buildings with belt addon areas excuse the point
                                            // when it lies outside every area, or when the local
                                            // belt direction lines up with one of them.
                                            if (colliderDesc.addonType == EAddonType.Belt)
                                            {
                                                Pose colliderPose = this.GetObjectPose(colliderObjId);
                                                bool areaAligned = false;
                                                bool outsideAreas = true;
                                                int beltRange = 0;
                                                // Turrets allow 5 degrees of misalignment, other
                                                // addon buildings 20.5.
                                                float allowAngle = colliderDesc.isTurret ? 5f : 20.5f;
                                                Pose[] addonAreaColPoses = colliderDesc.addonAreaColPoses;
                                                Vector3[] addonAreaSize = colliderDesc.addonAreaSize;
                                                for (int l = 0; l < colliderDesc.addonAreaColPoses.Length; l++)
                                                {
                                                    Vector3 areaPos = colliderPose.position + colliderPose.rotation * colliderDesc.addonAreaPoses[l].position;
                                                    Quaternion areaRot = colliderPose.rotation * colliderDesc.addonAreaPoses[l].rotation;
                                                    Vector3 areaLineA = colliderPose.position + colliderPose.rotation * (addonAreaColPoses[l].position + addonAreaColPoses[l].forward * addonAreaSize[l].z * 2.5f);
                                                    Vector3 areaLineB = colliderPose.position + colliderPose.rotation * (addonAreaColPoses[l].position - addonAreaColPoses[l].forward * addonAreaSize[l].z * 2.5f);
                                                    float lineDistance = Maths.DistancePointLine(checkPos, areaLineA, areaLineB);
                                                    // Squared distance to the area centre minus the
                                                    // squared distance to the area line gives the
                                                    // squared distance along the line; under the area
                                                    // half-length squared means the point is inside.
                                                    float alongSqr = (checkPos - areaPos).sqrMagnitude - lineDistance * lineDistance;
                                                    float areaHalf = addonAreaSize[l].z;
                                                    if (alongSqr < areaHalf * areaHalf)
                                                    {
                                                        outsideAreas = false;
                                                    }
                                                    if (this.CheckBeltAddonAreaCondition(i, beltRange, allowAngle, new Pose(areaPos, areaRot)))
                                                    {
                                                        areaAligned = true;
                                                        break;
                                                    }
                                                }
                                                if (areaAligned || outsideAreas)
                                                {
                                                    continue;
                                                }
                                            }
                                            // Only the first and last points have a connected
                                            // object; interior points skip the excuses that
                                            // follow.
                                            int connectedObjId = 0;
                                            if (isFirst)
                                            {
                                                connectedObjId = startObjId;
                                            }
                                            if (connectedObjId == 0 && isLast)
                                            {
                                                connectedObjId = endObjId;
                                            }
                                            // A belt that already connects to the building at the
                                            // path end, in any of slots 0..13, does not block.
                                            if (connectedObjId != 0 && this.ObjectIsBelt(colliderObjId) && !this.ObjectIsBelt(connectedObjId))
                                            {
                                                bool linkIsOutput;
                                                int linkObjId;
                                                int linkSlot;
                                                bool alreadyLinked = false;
                                                for (int m = 0; m < 14; m++)
                                                {
                                                    this.factory.ReadObjectConn(colliderObjId, m, out linkIsOutput, out linkObjId, out linkSlot);
                                                    if (linkObjId == connectedObjId)
                                                    {
                                                        alreadyLinked = true;
                                                        break;
                                                    }
                                                }
                                                if (alreadyLinked)
                                                {
                                                    continue;
                                                }
                                            }
                                            // Path end on a belt touching a building with ports:
                                            // the building is excused when it feeds or takes from
                                            // the belt one step along, checked in both directions.
                                            if (connectedObjId != 0 && this.ObjectIsBelt(connectedObjId) && !this.ObjectIsBelt(colliderObjId) && this.GetLocalPorts(colliderObjId).Length != 0)
                                            {
                                                bool portIsOutput;
                                                int nextBeltId;
                                                int portSlot;
                                                int backObjId;
                                                if (isFirst)
                                                {
                                                    this.factory.ReadObjectConn(connectedObjId, 1, out portIsOutput, out nextBeltId, out portSlot);
                                                    if (nextBeltId != 0 && this.ObjectIsBelt(nextBeltId) && !portIsOutput && portSlot == 0)
                                                    {
                                                        this.factory.ReadObjectConn(nextBeltId, 1, out portIsOutput, out backObjId, out portSlot);
                                                        if (backObjId == colliderObjId && !portIsOutput)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                                else if (isLast)
                                                {
                                                    this.factory.ReadObjectConn(connectedObjId, 0, out portIsOutput, out nextBeltId, out portSlot);
                                                    if (nextBeltId != 0 && this.ObjectIsBelt(nextBeltId) && portIsOutput && portSlot == 1)
                                                    {
                                                        this.factory.ReadObjectConn(nextBeltId, 0, out portIsOutput, out backObjId, out portSlot);
                                                        if (backObjId == colliderObjId && portIsOutput)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            // 不能相互交错连接传送带
                                            if (connectedObjId != 0 && this.ObjectIsBelt(connectedObjId) && this.ObjectIsBelt(colliderObjId))
                                            {
                                                bool beltIsOutput;
                                                int beltConnId;
                                                int beltConnSlot;
                                                this.factory.ReadObjectConn(connectedObjId, 0, out beltIsOutput, out beltConnId, out beltConnSlot);
                                                if (beltConnId == colliderObjId)
                                                {
                                                    continue;
                                                }
                                                this.factory.ReadObjectConn(connectedObjId, 1, out beltIsOutput, out beltConnId, out beltConnSlot);
                                                if (beltConnId == colliderObjId)
                                                {
                                                    continue;
                                                }
                                                this.factory.ReadObjectConn(connectedObjId, 2, out beltIsOutput, out beltConnId, out beltConnSlot);
                                                if (beltConnId == colliderObjId)
                                                {
                                                    continue;
                                                }
                                                this.factory.ReadObjectConn(connectedObjId, 3, out beltIsOutput, out beltConnId, out beltConnSlot);
                                                if (beltConnId == colliderObjId)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        // In a small single factory, hitting an assembler, storage
                                        // or lab without ports also sets a prompt naming that
                                        // item.
                                        if (colliderObjId != 0 && this.factory.entityCount < 400 && this.gameData.factoryCount == 1)
                                        {
                                            ItemProto itemProto = this.GetItemProto(colliderObjId);
                                            if (itemProto != null)
                                            {
                                                if (itemProto.prefabDesc.isAssembler || itemProto.prefabDesc.isStorage || itemProto.prefabDesc.isLab)
                                                {
                                                    if (itemProto.prefabDesc.portPoses == null || itemProto.prefabDesc.portPoses.Length == 0)
                                                    {
                                                        this.actionBuild.model.promptText = string.Format(Localization.Translate("传送带建造提示1"), itemProto.name);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    collided = true;
                                    break;
                                }
                                if (collided)
                                {
                                    buildPreview.condition = EBuildCondition.Collide;
                                    continue;
                                }
                            }
                            // Near the surface (within 3 units), the point's footprint radius plus
                            // 3.7 must stay clear of the landing point.
                            if (hasBirthPoint && lpos.magnitude < this.planet.realRadius + 3f)
                            {
                                Vector3 ext = buildPreview.desc.buildCollider.ext;
                                float radius = Mathf.Sqrt(ext.x * ext.x + ext.z * ext.z);
                                if ((lpos - birthPoint).magnitude - radius < 3.7f)
                                {
                                    buildPreview.condition = EBuildCondition.Collide;
                                    continue;
                                }
                            }
                            // Terrain height above the base surface, clamped to 0, so the ground
                            // probe is never below the surface.
                            float groundHeight = this.planet.data.QueryModifiedHeight(checkPos) - (this.planet.realRadius + 0.2f);
                            if (groundHeight < 0f)
                            {
                                groundHeight = 0f;
                            }
                            Vector3 groundCheckPos = checkPos + checkPos.normalized * (groundHeight + 0.4f);
                            // The ground probe (a 0.5 sphere 0.4 above the terrain) is skipped for
                            // endpoints attached to objects.
                            if ((!isFirst || startObjId == 0) && (!isLast || endObjId == 0))
                            {
                                colliderCount = Physics.OverlapSphereNonAlloc(groundCheckPos, 0.5f, BuildTool._tmp_cols, 2048, QueryTriggerInteraction.Collide);
                                if (colliderCount > 0)
                                {
                                    buildPreview.condition = EBuildCondition.Collide;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Geometry pass, only in stage 1 and only for previews still Ok.
        for (int i = 0; i < count; i++)
        {
            BuildPreview buildPreview = this.buildPreviews[i];
            bool isBelt = buildPreview.desc.isBelt;
            if (buildPreview.condition == EBuildCondition.Ok && !choosingStart)
            {
                bool isFirst = i == 0;
                bool isLast = i == lastIndex;
                int startObjId = choosingStart ? this.castObjectId : this.startObjectId;
                int endObjId = this.castObjectId;
                if (isBelt)
                {
                    bool hasInput = false;
                    bool hasOutput = false;
                    Vector3 inputPos = Vector3.zero;
                    Vector3 outputPos = Vector3.zero;
                    BuildPreview input = buildPreview.input;
                    BuildPreview output = buildPreview.output;
                    // The input position comes from the input preview, or from the linked object's
                    // centre, addon area or port.
                    if (input != null)
                    {
                        hasInput = true;
                        inputPos = buildPreview.input.lpos;
                    }
                    if (buildPreview.inputObjId != 0)
                    {
                        hasInput = true;
                        Pose inputObjPose = this.GetObjectPose(buildPreview.inputObjId);
                        if (this.ObjectIsBelt(buildPreview.inputObjId))
                        {
                            inputPos = inputObjPose.position;
                        }
                        else if (this.ObjectIsAddonBuilding(buildPreview.addonObjId))
                        {
                            Pose addonPose = this.GetLocalAddonPose(buildPreview.addonObjId)[buildPreview.addonAreaIdx];
                            inputPos = inputObjPose.position + inputObjPose.rotation * addonPose.position;
                        }
                        else
                        {
                            Pose portPose = this.GetLocalPorts(buildPreview.inputObjId)[buildPreview.inputFromSlot];
                            inputPos = inputObjPose.position + inputObjPose.rotation * portPose.position;
                        }
                    }
                    // Ending on a belt whose side slots are all taken (outputToSlot 14) is
                    // reported as InputFull, on the following preview when there is one.
                    if (this.ObjectIsBelt(endObjId) && buildPreview.outputToSlot >= 4)
                    {
                        if (buildPreview.output != null)
                        {
                            buildPreview.output.condition = EBuildCondition.InputFull;
                        }
                        else
                        {
                            buildPreview.condition = EBuildCondition.InputFull;
                        }
                    }
                    else
                    {
                        // 处理已经在寻路算法中处理过的连线情况
                        if (!isFirst && this.buildPreviews[i - 1].output == buildPreview)
                        {
                            hasInput = true;
                            inputPos = this.buildPreviews[i - 1].lpos;
                        }
                        if (output != null)
                        {
                            hasOutput = true;
                            outputPos = buildPreview.output.lpos;
                        }
                        if (buildPreview.outputObjId != 0)
                        {
                            hasOutput = true;
                            Pose outputObjPose = this.GetObjectPose(buildPreview.outputObjId);
                            if (this.ObjectIsBelt(buildPreview.outputObjId))
                            {
                                outputPos = outputObjPose.position;
                            }
                            else if (this.ObjectIsAddonBuilding(buildPreview.addonObjId))
                            {
                                Pose addonPose = this.GetLocalAddonPose(buildPreview.addonAreaIdx)[buildPreview.outputToSlot];
                                outputPos = outputObjPose.position + outputObjPose.rotation * addonPose.position;
                            }
                            else
                            {
                                Pose portPose = this.GetLocalPorts(buildPreview.outputObjId)[buildPreview.outputToSlot];
                                outputPos = outputObjPose.position + outputObjPose.rotation * portPose.position;
                            }
                        }
                        // Without both neighbours the bend counts as straight (pi radians).
                        float bendAngle = 3.1415927f;
                        if (hasInput && hasOutput)
                        {
                            bendAngle = Maths.SphericalAngleAOBInRAD(buildPreview.lpos, inputPos, outputPos);
                            // A bend below 0.87266463 radians, which is 50 degrees, is too sharp.
                            if (bendAngle < 0.87266463f)
                            {
                                buildPreview.condition = EBuildCondition.TooBend;
                                continue;
                            }
                        }
                        float slope = 0f;
                        if (hasOutput)
                        {
                            // Slopes above 0.8 on either side are too steep; slope keeps the
                            // larger of the two for the lift test.
                            slope = Mathf.Abs(Maths.SphericalSlopeRatio(buildPreview.lpos, outputPos));
                            if (slope > 0.8f)
                            {
                                buildPreview.condition = EBuildCondition.TooSteep;
                                continue;
                            }
                        }
                        if (hasInput)
                        {
                            slope = Mathf.Max(Mathf.Abs(Maths.SphericalSlopeRatio(inputPos, buildPreview.lpos)), slope);
                            if (slope > 0.8f)
                            {
                                buildPreview.condition = EBuildCondition.TooSteep;
                                continue;
                            }
                        }
                        if (hasOutput && !isLast)
                        {
                            // Non-final points closer than 0.4 to their successor are too close.
                            if ((buildPreview.lpos - outputPos).magnitude < 0.4f)
                            {
                                buildPreview.condition = EBuildCondition.TooClose;
                                continue;
                            }
                        }
                        // A lift (slope above 0.1) needs an almost straight run: bends under 2.5
                        // radians, about 143 degrees, are rejected.
                        if (bendAngle < 2.5f && slope > 0.1f)
                        {
                            buildPreview.condition = EBuildCondition.TooBendToLift;
                        }
                        else
                        {
                            bool coverIsBelt = this.ObjectIsBelt(buildPreview.coverObjId);
                            if (slope > 0.1f)
                            {
                                bool coverIsOutput;
                                int coverConnId;
                                int coverConnSlot;
                                // Lifting into the end needs a covered belt whose slot 0 neighbour
                                // continues nearly straight and whose side neighbours in slots
                                // 1..3 have a slope ratio below 0.1; anything else gives
                                // JointCannotLift.
                                if (hasInput && isLast)
                                {
                                    if (!coverIsBelt)
                                    {
                                        buildPreview.condition = EBuildCondition.JointCannotLift;
                                        continue;
                                    }
                                    Vector3 connPos = Vector3.zero;
                                    Vector3 inputEnd = inputPos;
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 0, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        if (Maths.SphericalAngleAOBInRAD(buildPreview.lpos, inputEnd, connPos) >= 2.5f)
                                        {
                                            this.factory.ReadObjectConn(buildPreview.coverObjId, 1, out coverIsOutput, out coverConnId, out coverConnSlot);
                                            if (coverConnId != 0 && Maths.SphericalSlopeRatio(this.GetObjectPose(coverConnId).position, buildPreview.lpos) >= 0.1f)
                                            {
                                                buildPreview.condition = EBuildCondition.JointCannotLift;
                                                continue;
                                            }
                                            this.factory.ReadObjectConn(buildPreview.coverObjId, 2, out coverIsOutput, out coverConnId, out coverConnSlot);
                                            if (coverConnId != 0 && Maths.SphericalSlopeRatio(this.GetObjectPose(coverConnId).position, buildPreview.lpos) >= 0.1f)
                                            {
                                                buildPreview.condition = EBuildCondition.JointCannotLift;
                                                continue;
                                            }
                                            this.factory.ReadObjectConn(buildPreview.coverObjId, 3, out coverIsOutput, out coverConnId, out coverConnSlot);
                                            if (coverConnId != 0 && Maths.SphericalSlopeRatio(this.GetObjectPose(coverConnId).position, buildPreview.lpos) >= 0.1f)
                                            {
                                                buildPreview.condition = EBuildCondition.JointCannotLift;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            buildPreview.condition = EBuildCondition.JointCannotLift;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        buildPreview.condition = EBuildCondition.JointCannotLift;
                                        continue;
                                    }
                                }
                                // Lifting out of the start needs a covered belt with at least one
                                // neighbour in slots 1..3 that runs nearly straight. If none does,
                                // JointCannotLiftCable is set when some neighbour exists,
                                // otherwise InputNotEnough.
                                if (hasOutput && isFirst)
                                {
                                    if (!coverIsBelt)
                                    {
                                        buildPreview.condition = EBuildCondition.JointCannotLift;
                                        continue;
                                    }
                                    Vector3 connPos = Vector3.zero;
                                    Vector3 outputEnd = outputPos;
                                    bool hasOtherConn = false;
                                    bool hasStraightConn = false;
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 1, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        float angle = Maths.SphericalAngleAOBInRAD(buildPreview.lpos, outputEnd, connPos);
                                        hasOtherConn = true;
                                        if (angle >= 2.5f)
                                        {
                                            hasStraightConn = true;
                                        }
                                    }
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 2, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        float angle = Maths.SphericalAngleAOBInRAD(buildPreview.lpos, outputEnd, connPos);
                                        hasOtherConn = true;
                                        if (angle >= 2.5f)
                                        {
                                            hasStraightConn = true;
                                        }
                                    }
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 3, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        float angle = Maths.SphericalAngleAOBInRAD(buildPreview.lpos, outputEnd, connPos);
                                        hasOtherConn = true;
                                        if (angle >= 2.5f)
                                        {
                                            hasStraightConn = true;
                                        }
                                    }
                                    if (!hasStraightConn)
                                    {
                                        buildPreview.condition = (hasOtherConn ? EBuildCondition.JointCannotLiftCable : EBuildCondition.InputNotEnough);
                                        continue;
                                    }
                                }
                            }
                            // At any slope, an end on an existing belt must not meet any of that
                            // belt's other links at under 50 degrees (InputConflict), and those
                            // links must be flat (JointCannotLift). Links to the start object are
                            // ignored.
                            if (hasInput && isLast)
                            {
                                if (coverIsBelt)
                                {
                                    // 传送带在传送带上方建造
                                    bool coverIsOutput;
                                    int coverConnId;
                                    int coverConnSlot;
                                    Vector3 connPos = Vector3.zero;
                                    // 起点位置
                                    Vector3 inputEnd = inputPos;
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 0, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0 && coverConnId != startObjId)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        if (Maths.SphericalAngleAOBInRAD(buildPreview.lpos, inputEnd, connPos) < 0.87266463f)
                                        {
                                            buildPreview.condition = EBuildCondition.InputConflict;
                                            continue;
                                        }
                                        if (Mathf.Abs(Maths.SphericalSlopeRatio(connPos, buildPreview.lpos)) >= 0.1f)
                                        {
                                            buildPreview.condition = EBuildCondition.JointCannotLift;
                                            continue;
                                        }
                                    }
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 1, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0 && coverConnId != startObjId)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        if (Maths.SphericalAngleAOBInRAD(buildPreview.lpos, inputEnd, connPos) < 0.87266463f)
                                        {
                                            buildPreview.condition = EBuildCondition.InputConflict;
                                            continue;
                                        }
                                        if (Mathf.Abs(Maths.SphericalSlopeRatio(connPos, buildPreview.lpos)) >= 0.1f)
                                        {
                                            buildPreview.condition = EBuildCondition.JointCannotLift;
                                            continue;
                                        }
                                    }
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 2, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0 && coverConnId != startObjId)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        if (Maths.SphericalAngleAOBInRAD(buildPreview.lpos, inputEnd, connPos) < 0.87266463f)
                                        {
                                            buildPreview.condition = EBuildCondition.InputConflict;
                                            continue;
                                        }
                                        if (Mathf.Abs(Maths.SphericalSlopeRatio(connPos, buildPreview.lpos)) >= 0.1f)
                                        {
                                            buildPreview.condition = EBuildCondition.JointCannotLift;
                                            continue;
                                        }
                                    }
                                    this.factory.ReadObjectConn(buildPreview.coverObjId, 3, out coverIsOutput, out coverConnId, out coverConnSlot);
                                    if (coverConnId != 0 && coverConnId != startObjId)
                                    {
                                        connPos = this.GetObjectPose(coverConnId).position;
                                        if (Maths.SphericalAngleAOBInRAD(buildPreview.lpos, inputEnd, connPos) < 0.87266463f)
                                        {
                                            buildPreview.condition = EBuildCondition.InputConflict;
                                        }
                                        else if (Mathf.Abs(Maths.SphericalSlopeRatio(connPos, buildPreview.lpos)) >= 0.1f)
                                        {
                                            buildPreview.condition = EBuildCondition.JointCannotLift;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // The first failing preview sets the cursor text; the loop stops there, so only one reason
        // is shown.
        bool allOk = true;
        for (int i = 0; i < count; i++)
        {
            BuildPreview buildPreview = this.buildPreviews[i];
            if (buildPreview.condition != EBuildCondition.Ok)
            {
                allOk = false;
                this.actionBuild.model.cursorState = -1;
                this.actionBuild.model.cursorText = buildPreview.conditionText;
                if (buildPreview.condition == EBuildCondition.TooSkew)
                {
                    this.actionBuild.model.cursorText += Localization.Translate("尝试变换路径");
                }
                // The upgrade hint is added only while the height limit is still 64 or lower.
                if (buildPreview.condition == EBuildCondition.OutOfVerticalConstructionHeight && !heightCapReached)
                {
                    this.actionBuild.model.cursorText += Localization.Translate("垂直建造可升级");
                }
                break;
            }
        }
        if (allOk && this.waitForConfirm)
        {
            this.actionBuild.model.cursorState = 0;
            // The ready text includes the number of path points.
            this.actionBuild.model.cursorText = Localization.Translate("点击鼠标建造") + "   (" + this.pathPointCount.ToString() + ")";
        }
        if (!allOk && !VFInput.onGUI)
        {
            UICursor.SetCursor(ECursor.Ban);
        }
        return allOk;
    }

    /// <summary>
    /// Handles the build click and returns true only when a finished path should be built now. The
    /// click is consumed in every stage; an invalid first click leaves the stage unchanged.
    /// </summary>
    public bool ConfirmOperation(bool condition)
    {
        if (VFInput._buildConfirm.onDown)
        {
            VFInput.UseMouseLeft();
            if (this.controller.cmd.stage == 0)
            {
                if (condition)
                {
                    this.startObjectId = this.castObjectId;
                    // The nearest addon area is fixed at the moment of the first click, so later
                    // start-port scoring keeps the clicked side.
                    this.startNearestAddonAreaIdx = this.CalculateNearestAddonAreaIdx(this.startObjectId, this.castGroundPosSnapped);
                    if (this.startObjectId != 0)
                    {
                        // Starting on an object uses its centre; DeterminePreviews moves the path
                        // begin to the chosen port exit.
                        this.startTarget = this.GetObjectPose(this.startObjectId).position;
                    }
                    else
                    {
                        this.startTarget = this.cursorTarget;
                    }
                    this.pathPointCount = 0;
                    this.controller.cmd.stage = 1;
                    return false;
                }
            }
            else if (this.controller.cmd.stage > 0 && this.waitForConfirm && condition)
            {
                // Returning to stage 0 before building; CreatePrebuilds may set stage 1 again to
                // chain the next segment.
                this.controller.cmd.stage = 0;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Turns the previews into factory objects in a set order: create or replace each object, write
    /// all links once every object id is known, remove stale back-links, dismantle the replaced
    /// belts and their building-linked neighbours, refresh displays, then either chain the next
    /// segment or report the path as complete.
    /// </summary>
    public void CreatePrebuilds()
    {
        this.tmp_links.Clear();
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            // Connection nodes get an upright rotation at their own position.
            if (buildPreview.isConnNode)
            {
                buildPreview.lrot = Maths.SphericalRotation(buildPreview.lpos, 0f);
            }
        }
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            // 创建预建筑原型
            PrebuildData prebuildData = default(PrebuildData);
            prebuildData.isDestroyed = false;
            prebuildData.protoId = (short)buildPreview.item.ID;
            prebuildData.modelIndex = (short)buildPreview.desc.modelIndex;
            prebuildData.pos = buildPreview.lpos;
            prebuildData.pos2 = buildPreview.lpos;
            prebuildData.rot = Maths.SphericalRotation(buildPreview.lpos, 0f);
            prebuildData.rot2 = prebuildData.rot;
            prebuildData.pickOffset = 0;
            prebuildData.insertOffset = 0;
            prebuildData.recipeId = buildPreview.recipeId;
            prebuildData.filterId = buildPreview.filterId;
            prebuildData.InitParametersArray(buildPreview.paramCount);
            for (int i = 0; i < buildPreview.paramCount; i++)
            {
                prebuildData.parameters[i] = buildPreview.parameters[i];
            }
            // Real items are taken from the hand first, then from the package; this follows the
            // simulation in CheckBuildConditions.
            bool itemTaken = true;
            if (buildPreview.coverObjId == 0 || buildPreview.willRemoveCover)
            {
                int itemId = buildPreview.item.ID;
                int takeCount;
                if (this.player.inhandItemId == itemId && this.player.inhandItemCount > 0)
                {
                    takeCount = 1;
                    int takenInc;
                    this.player.UseHandItems(takeCount, out takenInc);
                }
                else
                {
                    takeCount = 1;
                    int takenInc;
                    this.player.package.TakeTailItems(ref itemId, ref takeCount, out takenInc, false);
                }
                itemTaken = (takeCount == 1);
            }
            if (itemTaken)
            {
                // With no cover a new prebuild is added and its id is stored negated, so objId
                // follows the tool's sign rule.
                if (buildPreview.coverObjId == 0)
                {
                    buildPreview.objId = -this.factory.AddPrebuildDataWithComponents(prebuildData);
                }
                else if (buildPreview.willRemoveCover)
                {
                    int coverObjId = buildPreview.coverObjId;
                    // Before a covered belt is replaced, each belt neighbour in slots 0..3 that
                    // links to something other than a belt or inserter is queued in tmp_links for
                    // dismantling afterwards.
                    if (this.ObjectIsBelt(coverObjId))
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            bool connIsOutput;
                            int connObjId;
                            int connSlot;
                            this.factory.ReadObjectConn(coverObjId, j, out connIsOutput, out connObjId, out connSlot);
                            int neighborBeltId = connObjId;
                            if (neighborBeltId != 0 && this.ObjectIsBelt(neighborBeltId))
                            {
                                bool linksBuilding = false;
                                for (int k = 0; k < 2; k++)
                                {
                                    this.factory.ReadObjectConn(neighborBeltId, k, out connIsOutput, out connObjId, out connSlot);
                                    if (connObjId != 0)
                                    {
                                        bool isBelt = this.ObjectIsBelt(connObjId);
                                        bool isInserter = this.ObjectIsInserter(connObjId);
                                        if (!isBelt && !isInserter)
                                        {
                                            linksBuilding = true;
                                            break;
                                        }
                                    }
                                }
                                if (linksBuilding)
                                {
                                    this.tmp_links.Add(neighborBeltId);
                                }
                            }
                        }
                    }
                    // For an entity cover, its 16-slot connection record is saved, each entity
                    // neighbour is disconnected, and the record is cleared; a prebuild cover's
                    // record is simply saved and cleared.
                    if (buildPreview.coverObjId > 0)
                    {
                        // 在实体池拿出实体的连接记录
                        Array.Copy(this.factory.entityConnPool, buildPreview.coverObjId * 16, this.tmp_conn, 0, 16);
                        for (int l = 0; l < 16; l++)
                        {
                            bool isOutput;
                            int targetId;
                            int otherSlot;
                            this.factory.ReadObjectConn(buildPreview.coverObjId, l, out isOutput, out targetId, out otherSlot);
                            if (targetId > 0)
                            {
                                this.factory.ApplyEntityDisconnection(targetId, buildPreview.coverObjId, otherSlot, l);
                            }
                        }
                        System.Array.Clear(this.factory.entityConnPool, buildPreview.coverObjId * 16, 16);
                    }
                    else
                    {
                        Array.Copy(this.factory.prebuildConnPool, -buildPreview.coverObjId * 16, this.tmp_conn, 0, 16);
                        System.Array.Clear(this.factory.prebuildConnPool, -buildPreview.coverObjId * 16, 16);
                    }
                    // The saved record is copied onto the new object, and EnsureObjectConn is
                    // called on it, so the new belt keeps the old belt's links.
                    buildPreview.objId = -this.factory.AddPrebuildDataWithComponents(prebuildData);
                    // 将原型的连接记录还给新建的预建筑
                    if (buildPreview.objId > 0)
                    {
                        Array.Copy(this.tmp_conn, 0, this.factory.entityConnPool, buildPreview.objId * 16, 16);
                    }
                    else
                    {
                        Array.Copy(this.tmp_conn, 0, this.factory.prebuildConnPool, -buildPreview.objId * 16, 16);
                    }
                    this.factory.EnsureObjectConn(buildPreview.objId);
                }
                else
                {
                    // A kept cover becomes the node itself, so the path links into the existing
                    // belt.
                    buildPreview.objId = buildPreview.coverObjId;
                }
            }
            else
            {
                Assert.CannotBeReached();
                UIRealtimeTip.Popup(Localization.Translate("物品不足"), true, 1);
            }
        }
        // Links are written only after every preview has an objId, because output.objId and
        // input.objId are read from other previews.
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            if (buildPreview.objId != 0)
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
        // After replacement, when a new belt's slot 0 output goes to a belt whose own slot 0
        // points back at it, that neighbour's slot 0 is cleared.
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            if (buildPreview.coverObjId != 0 && buildPreview.willRemoveCover)
            {
                if (buildPreview.objId != 0 && this.ObjectIsBelt(buildPreview.objId))
                {
                    bool connIsOutput;
                    int nextObjId;
                    int nextSlot;
                    this.factory.ReadObjectConn(buildPreview.objId, 0, out connIsOutput, out nextObjId, out nextSlot);
                    if (nextObjId != 0 && connIsOutput && this.ObjectIsBelt(buildPreview.objId))
                    {
                        int backObjId;
                        this.factory.ReadObjectConn(nextObjId, 0, out connIsOutput, out backObjId, out nextSlot);
                        if (backObjId == buildPreview.objId)
                        {
                            this.factory.ClearObjectConn(nextObjId, 0);
                        }
                    }
                }
            }
        }
        // Covers are dismantled only after their links have moved to the new objects.
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            if (buildPreview.coverObjId != 0 && buildPreview.willRemoveCover)
            {
                this.actionBuild.DoDismantleObject(buildPreview.coverObjId);
            }
        }
        foreach (int objId in this.tmp_links)
        {
            this.actionBuild.DoDismantleObject(objId);
        }
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            if (buildPreview.objId < 0)
            {
                this.factory.PostRefreshPrebuildDisplay(-buildPreview.objId);
            }
        }
        // If the last point is free-standing (no cover, no output), the tool stays in stage 1 with
        // that point as the new start, so the next click continues the belt; length is added
        // either way.
        if (this.buildPreviews.Count > 1)
        {
            bool pathCompleted = true;
            int lastIndex = this.buildPreviews.Count - 1;
            if (this.buildPreviews[lastIndex].coverObjId == 0 && !this.buildPreviews[lastIndex].willRemoveCover && this.buildPreviews[lastIndex].outputObjId == 0 && this.buildPreviews[lastIndex].output == null)
            {
                this.controller.cmd.stage = 1;
                this.startObjectId = this.buildPreviews[lastIndex].objId;
                this.startNearestAddonAreaIdx = this.CalculateNearestAddonAreaIdx((this.buildPreviews[lastIndex].addonObjId != 0) ? this.buildPreviews[lastIndex].addonObjId : 0, this.buildPreviews[lastIndex].lpos);
                this.startTarget = this.buildPreviews[lastIndex].lpos;
                pathCompleted = false;
            }
            this.AddUpBuildingPathLength(this.buildPreviews);
            if (pathCompleted)
            {
                this.NotifyBuildPathCompleted();
            }
        }
        // Forces a full garbage collection after every build.
        GC.Collect();
    }

    /// <summary>
    /// Path previews set needModel to false, so usually nothing is added and every pooled model
    /// from the cursor onward is disabled.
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
            }
        }
        for (int j = model.previewModelCursor; j < model.previewModelPoolLength; j++)
        {
            model.DisablePreviewModel(j);
        }
    }

    /// <summary>
    /// Each node adds a connection-graph point: code 4 for Ok or NeedExport, code 0 for any other
    /// condition.
    /// </summary>
    public override void UpdatePreviewModelConditions(BuildModel model)
    {
        for (int i = 0; i < this.buildPreviews.Count; i++)
        {
            BuildPreview buildPreview = this.buildPreviews[i];
            if (buildPreview.isConnNode)
            {
                model.connGraph.AddPoint(buildPreview.lpos, (uint)((buildPreview.condition != EBuildCondition.Ok && buildPreview.condition != EBuildCondition.NeedExport) ? 0 : 4));
            }
        }
        // An empty preview list in stage 0 still shows a point at the cursor target.
        if (this.buildPreviews.Count == 0 && this.controller.cmd.stage == 0 && this.cursorValid)
        {
            model.connGraph.AddPoint(this.controller.cmd.target, 4u);
        }
        model.connGraph.SetPointCount(model.connGraph.pointCount, true);
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            if (buildPreview.previewIndex >= 0)
            {
                model.SetPreviewModelPose(buildPreview);
                model.SetPreviewModelMaterial(buildPreview.previewIndex, (buildPreview.condition == EBuildCondition.Ok) ? Configs.builtin.previewOkMat : Configs.builtin.previewErrorMat);
            }
        }
    }

    /// <summary>
    /// Gizmos are assigned only for objects whose prefab has LODs. Entities (positive ids) at the
    /// start and end also get their belt state set to the held belt's speed.
    /// </summary>
    public override void UpdateGizmos(BuildModel model)
    {
        base.UpdateGizmos(model);
        PrefabDesc startDesc = this.GetPrefabDesc(this.startObjectId);
        PrefabDesc castDesc = this.GetPrefabDesc(this.castObjectId);
        if (startDesc != null && startDesc.lodCount > 0)
        {
            model.startGizmoObjId = this.startObjectId;
        }
        if (castDesc != null && castDesc.lodCount > 0)
        {
            model.endGizmoObjId = this.castObjectId;
        }
        if (model.startGizmoDesc != null)
        {
            model.startGizmoDesc.showBody = true;
            model.startGizmoDesc.showPorts = true;
            model.startGizmoDesc.showSlots = false;
        }
        if (model.endGizmoDesc != null)
        {
            model.endGizmoDesc.showBody = true;
            model.endGizmoDesc.showPorts = true;
            model.endGizmoDesc.showSlots = false;
        }
        if (this.startObjectId > 0)
        {
            this.factory.cargoTraffic.SetBeltState(this.factory.entityPool[this.startObjectId].beltId, this.handPrefabDesc.beltSpeed);
        }
        if (this.castObjectId > 0)
        {
            this.factory.cargoTraffic.SetBeltState(this.factory.entityPool[this.castObjectId].beltId, this.handPrefabDesc.beltSpeed);
        }
    }

    /// <summary>
    /// A prebuild that finishes building gets a new id; start and cast ids follow it so the path
    /// stays attached.
    /// </summary>
    public override void NotifyBuilt(int preObjId, int postObjId)
    {
        base.NotifyBuilt(preObjId, postObjId);
        if (this.startObjectId == preObjId)
        {
            this.startObjectId = postObjId;
        }
        if (this.castObjectId == preObjId)
        {
            this.castObjectId = postObjId;
        }
    }

    /// <summary>
    /// A dismantled start or cast object turns into an open-ground end.
    /// </summary>
    public override void NotifyDismantled(int objId)
    {
        base.NotifyDismantled(objId);
        if (this.startObjectId == objId)
        {
            this.startObjectId = 0;
        }
        if (this.castObjectId == objId)
        {
            this.castObjectId = 0;
        }
    }

    /// <summary>
    /// Same id hand-off as NotifyBuilt for objects that are killed and replaced.
    /// </summary>
    public override void NotifyKilled(int preObjId, int postObjId)
    {
        base.NotifyKilled(preObjId, postObjId);
        if (this.startObjectId == preObjId)
        {
            this.startObjectId = postObjId;
        }
        if (this.castObjectId == preObjId)
        {
            this.castObjectId = postObjId;
        }
    }

    /// <summary>
    /// Cancel in stage 0 empties the hand and closes the tool. In stage 1 it returns to stage 0,
    /// clears the graph points, and reports the path as completed.
    /// </summary>
    public override void EscLogic()
    {
        bool notMechaMove = !VFInput._godModeMechaMove;
        bool cancelPressed = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey;
        bool inScene = !VFInput.onGUI && VFInput.inScreen;
        if (notMechaMove && cancelPressed && inScene)
        {
            VFInput.UseBuildKey();
            VFInput.UseEscape();
            VFInput.UseMouseRight();
            if (this.controller.cmd.stage == 0)
            {
                this.player.SetHandItems(0, 0, 0);
                this._Close();
                return;
            }
            this.controller.cmd.stage = 0;
            this.actionBuild.model.connGraph.SetPointCount(0, true);
            this.NotifyBuildPathCompleted();
        }
    }

    /// <summary>
    /// Adds the length of every outgoing link, to an object's pose position or to the next preview.
    /// Example: three previews 1 unit apart in a chain add 2.
    /// </summary>
    private void AddUpBuildingPathLength(List<BuildPreview> _bps)
    {
        for (int i = 0; i < _bps.Count; i++)
        {
            BuildPreview buildPreview = _bps[i];
            if (buildPreview.outputObjId != 0)
            {
                Vector3 position = this.GetObjectPose(buildPreview.outputObjId).position;
                this.buildindPathLength += (buildPreview.lpos - position).magnitude;
            }
            else if (buildPreview.output != null)
            {
                this.buildindPathLength += (buildPreview.lpos - buildPreview.output.lpos).magnitude;
            }
        }
    }

    /// <summary>
    /// The length is reset even when no callback is registered.
    /// </summary>
    private void NotifyBuildPathCompleted()
    {
        if (this.onPathCompleted != null)
        {
            this.onPathCompleted();
        }
        this.buildindPathLength = 0f;
    }

    /// <summary>
    /// Used on close: completion fires only if more than 0.01 of length was built.
    /// </summary>
    private void CheckNotifyBuildPathCompleted()
    {
        if (this.buildindPathLength > 0.01f)
        {
            this.NotifyBuildPathCompleted();
        }
        this.buildindPathLength = 0f;
    }

    /// <summary>
    /// True when the previews within _beltRange of _beltBpIdx run along the addon area: each belt
    /// direction within allowAngle of the area's rotation or of its reverse, and, where a line can
    /// be formed, the area centre within 0.3 of that line and within 0.2 in height. With no belt
    /// neighbours in range it returns true.
    /// </summary>
    public bool CheckBeltAddonAreaCondition(int _beltBpIdx, int _beltRange, float allowAngle, Pose _addonAreaPose)
    {
        bool aligned = true;
        bool checkedLine = false;
        float minLineDistance = 3.40282347E+38f;
        float minHeightDiff = 3.40282347E+38f;
        float minAngle = allowAngle;
        // Both directions pass. Example: allowAngle 20.5 accepts 10 or 170 degrees and rejects 90.
        float maxAngle = 180f - allowAngle;
        for (int i = _beltBpIdx - _beltRange; i <= _beltBpIdx + _beltRange; i++)
        {
            // Indices outside the list are skipped, so windows at the ends of the list are handled
            // safely.
            if (i >= 0 && i <= this.buildPreviews.Count - 1)
            {
                Vector3 lpos = this.buildPreviews[i].lpos;
                BuildPreview next = (i >= this.buildPreviews.Count - 1) ? null : this.buildPreviews[i + 1];
                BuildPreview prev = (i < 1) ? null : this.buildPreviews[i - 1];
                Vector3 nextDir = Vector3.forward;
                Vector3 prevDir = Vector3.forward;
                if (next != null && next.desc.isBelt)
                {
                    nextDir = (next.lpos - lpos).normalized;
                    Vector3 up = lpos.normalized;
                    float angle = Quaternion.Angle(Quaternion.LookRotation(nextDir, up), _addonAreaPose.rotation);
                    aligned &= (angle < minAngle || angle > maxAngle);
                }
                if (!aligned)
                {
                    break;
                }
                if (prev != null && prev.desc.isBelt)
                {
                    Vector3 lpos2 = prev.lpos;
                    prevDir = (lpos - lpos2).normalized;
                    Vector3 up = lpos.normalized;
                    float angle = Quaternion.Angle(Quaternion.LookRotation(prevDir, up), _addonAreaPose.rotation);
                    aligned &= (angle < minAngle || angle > maxAngle);
                }
                if (!aligned)
                {
                    break;
                }
                if ((next != null && next.desc.isBelt) || (prev != null && prev.desc.isBelt))
                {
                    Vector3 lineStart = (prev == null) ? lpos : prev.lpos;
                    Vector3 lineEnd = (next == null) ? lpos : next.lpos;
                    Vector3 lineDir = (lineEnd - lineStart).normalized;
                    // The line through the neighbours is extended 5 units each way, so an area
                    // centre just past an endpoint still counts as on the line.
                    Vector3 extStart = lineStart - lineDir * 5f;
                    Vector3 extEnd = lineEnd + lineDir * 5f;
                    Vector3 up = lpos.normalized;
                    float angle = Quaternion.Angle(Quaternion.LookRotation(lineDir, up), _addonAreaPose.rotation);
                    aligned &= (angle < minAngle || angle > maxAngle);
                    if (!aligned)
                    {
                        break;
                    }
                    if (next != null && prev != null)
                    {
                        // With both neighbours present, the incoming and outgoing directions must
                        // differ by less than 5 degrees.
                        aligned &= (Vector3.Angle(nextDir, prevDir) < 5f);
                    }
                    float areaHeight = _addonAreaPose.position.magnitude;
                    float pointHeight = lpos.magnitude;
                    float startHeight = lineStart.magnitude;
                    float endHeight = lineEnd.magnitude;
                    float lineDistance = Maths.DistancePointLine(_addonAreaPose.position, extStart, extEnd);
                    minLineDistance = ((minLineDistance > lineDistance) ? lineDistance : minLineDistance);
                    // The smallest height difference among this point and its two line ends is
                    // kept across the window.
                    minHeightDiff = ((minHeightDiff > Mathf.Abs(pointHeight - areaHeight)) ? Mathf.Abs(pointHeight - areaHeight) : minHeightDiff);
                    minHeightDiff = ((minHeightDiff > Mathf.Abs(startHeight - areaHeight)) ? Mathf.Abs(startHeight - areaHeight) : minHeightDiff);
                    minHeightDiff = ((minHeightDiff > Mathf.Abs(endHeight - areaHeight)) ? Mathf.Abs(endHeight - areaHeight) : minHeightDiff);
                    checkedLine = true;
                }
                if (!aligned)
                {
                    break;
                }
            }
        }
        return checkedLine ? (aligned && minLineDistance < 0.3f && minHeightDiff < 0.2f) : aligned;
    }

    /// <summary>
    /// Width of the grid cell in the given direction, on a 200-radius reference sphere: it blends
    /// the east-west cell width of the latitude ring with 1.254, by how far _forward runs along the
    /// ring. At the poles it returns 1.254.
    /// </summary>
    public float GetGridWidth(Vector3 _pos, Vector3 _forward)
    {
        Vector3 normalized = _pos.normalized;
        if (normalized.x * normalized.x + normalized.z * normalized.z <= 1E-06f)
        {
            return 1.254f;
        }
        _pos = normalized * 200f;
        // Direction toward the nearer pole; its cross product with the normal runs along the
        // latitude ring.
        Vector3 toPole = (_pos.y > 0f) ? (new Vector3(0f, 200f, 0f) - _pos).normalized : (new Vector3(0f, -200f, 0f) - _pos).normalized;
        float eastFactor = Mathf.Abs(Vector3.Dot(Vector3.Cross(normalized, toPole), _forward));
        int segmentCount = BlueprintUtils.GetLongitudeSegmentCount(normalized, 200) * 5;
        // Ring radius is sqrt(1 - y^2) * 200, so the ring's circumference divided by the segment
        // count gives one cell's east-west width.
        float ringRadius = Mathf.Pow(1f - Mathf.Pow(Mathf.Abs(Vector3.Dot(normalized, Vector3.up)), 2f), 0.5f) * 200f;
        float segmentWidth = ringRadius * 3.14159274f * 2f / (float)segmentCount;
        // Example: a forward pointing due north gives eastFactor 0, so the result is 1.254.
        return eastFactor * segmentWidth + (1f - eastFactor) * 1.254f;
    }

    /// <summary>
    /// Index of the addon area closest to checkPos. Both positions are projected onto the planet's
    /// surface radius, so height is ignored. It returns 0 for no object or for objects without belt
    /// addons.
    /// </summary>
    public int CalculateNearestAddonAreaIdx(int objId, Vector3 checkPos)
    {
        if (objId == 0)
        {
            return 0;
        }
        int result = 0;
        PrefabDesc prefabDesc = this.GetPrefabDesc(objId);
        if (prefabDesc != null && prefabDesc.addonType == EAddonType.Belt)
        {
            Pose[] localAddonPose = this.GetLocalAddonPose(objId);
            float nearestDistance = 10000f;
            for (int i = 0; i < localAddonPose.Length; i++)
            {
                Pose objectPose = this.GetObjectPose(objId);
                Vector3 position = objectPose.position;
                Vector3 offset = objectPose.rotation * localAddonPose[i].position;
                Vector3 normalized = (position + offset).normalized;
                float radius = this.planet.realRadius;
                Vector3 areaSurfacePos = normalized * radius;
                normalized = checkPos.normalized;
                radius = this.planet.realRadius;
                Vector3 checkSurfacePos = normalized * radius;
                float distance = (areaSurfacePos - checkSurfacePos).magnitude;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    result = i;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Raw ground hit of the current frame.
    /// </summary>
    public Vector3 castGroundPos = Vector3.zero;

    /// <summary>
    /// Ground hit snapped to the planet grid; it is used for addon-area distances and as the start
    /// point.
    /// </summary>
    public Vector3 castGroundPosSnapped = Vector3.zero;

    /// <summary>
    /// Scratch buffer for one object's 16 connection slots, reused when covers are replaced and
    /// when end belts are inspected.
    /// </summary>
    private int[] tmp_conn = new int[16];

    /// <summary>
    /// Belts queued for dismantling once a replacement build has written its links.
    /// </summary>
    private List<int> tmp_links = new List<int>();
}
