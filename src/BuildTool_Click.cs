/*
 * Runs the interactive tool for placing single buildings by click or drag. Each tick it does these
 * steps in order: resolve the held item to a prefab, raycast the mouse onto the ground or onto a
 * stackable object, and lay out BuildPreview entries (drag dots times template previews). It then
 * snaps inserters to nearby slots, checks every preview against the placement rules, and refreshes
 * the preview models and gizmos. When the confirm input is released after a valid press, it turns
 * passing previews into prebuilds, upgrades, reconstructions and connections. The stages share the
 * cast*, cursor*, yaw, gap and isDragging fields and the inherited buildPreviews list, so each
 * stage reads what the previous one wrote.
 */
using System;
using System.Collections.Generic;
using NGPT;
using UnityEngine;
using UnityEngine.EventSystems;
using Pose = UnityEngine.Pose;

/// <summary>
/// A click tool that is active only outside blueprint mode with command mode 1. Positions, hit
/// objects and previews are recomputed every tick. Only modelOffset, yaw, gap, tabgapDir and the
/// drag start survive from tick to tick, and _OnClose resets most of them.
/// </summary>
public class BuildTool_Click : BuildTool
{
    /// <summary>
    /// Looked up again every tick from controller.cmd.refId. It is null when that id selects no
    /// item. Previews without a template copy it as their item.
    /// </summary>
    public ItemProto handItem;

    /// <summary>
    /// The prefab that previews are built from. It is null when the held item cannot be built or
    /// has no object, and the tool then closes itself in _OnTick. Many later stages dereference it
    /// without a null check.
    /// </summary>
    public PrefabDesc handPrefabDesc;

    /// <summary>
    /// Picks an alternate model of the held item. It is added to ModelIndex modulo ModelCount, so
    /// with ModelIndex 50, ModelCount 3 and offset 4 the model used is 50 + 4 % 3 = 51. The
    /// switch-model key raises it, a matching template overwrites it, and closing the tool sets it
    /// back to 0.
    /// </summary>
    public int modelOffset;

    /// <summary>
    /// True when the ground hit collider is on the Terrain or Water layer. It is passed to the grid
    /// snap as its second argument.
    /// </summary>
    public bool castTerrain;

    /// <summary>
    /// True when the ground hit collider is on the Platform layer. It is reset each tick together
    /// with the other cast flags.
    /// </summary>
    public bool castPlatform;

    /// <summary>
    /// True when either of the two ground raycasts in UpdateRaycast hit something. Only then are
    /// castGroundPos and castGroundPosSnapped set.
    /// </summary>
    public bool castGround;

    /// <summary>
    /// Set when the cursor rests on an object the held item can stack on, or on a storage addon's
    /// host. When set, the cursor target moves to that object and multiLevelCovering is turned on.
    /// </summary>
    public bool castObject;

    /// <summary>
    /// Signed id of the object being stacked onto: positive for an entity, negative for a prebuild,
    /// 0 for none. The Notify* overrides keep it current when that object is built, killed or
    /// dismantled.
    /// </summary>
    public int castObjectId;

    /// <summary>
    /// World position of castObjectId's pose. When castObject is set it becomes both the cursor
    /// target and cmd.test.
    /// </summary>
    public Vector3 castObjectPos;

    /// <summary>
    /// True from a confirm press on a drag-buildable prefab until the confirm input is released or
    /// no longer held. While true, previews are laid along SnapDotsNonAlloc dots instead of at the
    /// single cursor point.
    /// </summary>
    private bool isDragging;

    /// <summary>
    /// Preallocated position buffer that SnapDotsNonAlloc writes dragged positions into. Without a
    /// drag only index 0 holds the cursor target. It is cleared before each layout.
    /// </summary>
    public Vector3[] dotsSnapped;

    /// <summary>
    /// Number of entries of dotsSnapped in use this tick. Each dot gets one group of previews, and
    /// a count above 1 is appended to the cursor text.
    /// </summary>
    public int dotCount;

    /// <summary>
    /// Whether this tick produced a usable target. It is mirrored into cmd.state as 1 or 0. When
    /// false, DeterminePreviews empties the preview list.
    /// </summary>
    public bool cursorValid;

    /// <summary>
    /// Where the preview goes: the snapped ground point, or castObjectPos when stacking. It is
    /// mirrored into cmd.target when valid. The collect-station equator check reads its y
    /// component.
    /// </summary>
    public Vector3 cursorTarget;

    /// <summary>
    /// True during ticks where cmd.stage is 1, that is, after the confirm input was pressed.
    /// ConfirmOperation passes the build condition through only when this was set, so a release
    /// with no press never builds.
    /// </summary>
    public bool waitForConfirm;

    /// <summary>
    /// True when previews stack onto castObjectId instead of sitting on ground dots. It turns drag
    /// building off, attaches the first preview of each group to the object below, and stops the
    /// drag target from moving after building.
    /// </summary>
    public bool multiLevelCovering;

    /// <summary>
    /// Preview rotation in degrees, kept in [0, 360) by Mathf.Repeat. It starts from the template's
    /// yaw when the tool opens. It changes by 90 per key press, or by a fixed small step per held
    /// tick when free rotation applies.
    /// </summary>
    public float yaw;

    /// <summary>
    /// Extra spacing passed to SnapDotsNonAlloc while dragging. The plus/minus keys step it through
    /// 0, 1/3, 0.5, 1, 2, 3 and 4, and never leave those values.
    /// </summary>
    public float gap;

    protected override void _OnInit()
    {
        dotsSnapped = new Vector3[15];
        dotCount = 0;
    }
    protected override void _OnFree()
    {
        dotsSnapped = null;
        dotCount = 0;
    }
    protected override void _OnOpen()
    {
        this.yaw = BuildingParameters.template.yaw;
    }
    protected override void _OnClose()
    {
        this.isDragging = false;
        this.yaw = 0f;
        this.gap = 0f;
        this.tabgapDir = true;
        this.modelOffset = 0;
        this.dotCount = 0;
    }
    protected override void _OnTick(long time)
    {
        if (!UpdateHandItem())
        {
            _Close();
            return;
        }
        UpdateRaycast();
        DeterminePreviews();
        UpdateCollidersForCursor();
        UpdateCollidersForGiantBp();
        UpdatePreviewModels(actionBuild.model);
        bool condition = CheckBuildConditions();
        UpdatePreviewModelConditions(actionBuild.model);
        UpdateGizmos(actionBuild.model);
        // Prebuilds are created only on the tick when ConfirmOperation reports a release that
        // followed a press and every preview passed.
        if (ConfirmOperation(condition))
            CreatePrebuilds();
    }
    public override bool DetermineActive()
    {
        return actionBuild.blueprintMode == EBlueprintMode.None && controller.cmd.mode == 1;
    }
    public bool UpdateHandItem()
    {
        handItem = LDB.items.Select(controller.cmd.refId);
        if (handItem != null && handItem.IsEntity && handItem.CanBuild)
        {
            int modelIndex = handItem.ModelIndex;
            int modelCount = handItem.ModelCount;
            // A ModelCount below 1 is raised to 1, so the modulo below never divides by zero and
            // the offset then adds nothing.
            if (modelCount < 1)
                modelCount = 1;
            modelIndex += modelOffset % modelCount;
            ModelProto modelProto = LDB.models.Select(modelIndex);
            // If the chosen model index has no model proto, the item's default prefab is used
            // instead.
            if (modelProto != null)
                handPrefabDesc = modelProto.prefabDesc;
            else
                handPrefabDesc = handItem.prefabDesc;
            // A prefab without an object cannot be previewed, so it is treated like an unbuildable
            // item and the tick closes the tool.
            if (!handPrefabDesc.hasObject)
                handPrefabDesc = null;
            // Only the first template preview is compared. If it is for the held item, its desc
            // wins and modelOffset is rewritten to match it. For example, template modelIndex 52
            // and item ModelIndex 50 give offset 2, so later switch-model presses continue from
            // the template's model.
            if (actionBuild.templatePreviews.Count > 0)
            {
                BuildPreview templatePreview = actionBuild.templatePreviews[0];
                if (handItem == templatePreview.item)
                {
                    handPrefabDesc = templatePreview.desc;
                    modelOffset = templatePreview.desc.modelIndex - handItem.ModelIndex;
                }
            }
            // The prompt key is built from the item name plus a fixed suffix. The text is only set
            // when that key has a translation and a prefab was resolved.
            string promptKey = handItem.Name + "建造提示";
            if (Localization.CanTranslate(promptKey) && handPrefabDesc != null) {
                // For stations the prompt appears only while factory.transport.stationCount is
                // below 2. Other items show it whenever it exists.
                if (handPrefabDesc.isStation) {
                    if (factory.transport.stationCount < 2) {
                        actionBuild.model.promptText = Localization.Translate(promptKey);
                    }
                } else {
                    actionBuild.model.promptText = Localization.Translate(promptKey);
                }
            }
        }
        else
        {
            handPrefabDesc = null;
        }
        return handPrefabDesc != null;
    }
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
        multiLevelCovering = false;
        if (!VFInput.onGUI && VFInput.inScreen)
        {
            RaycastHit raycastHit;
            // Layer mask 8720 is used for the forward cast, the reverse cast and the downward
            // refinement cast below.
            int layerMask = 8720;
            castGround = Physics.Raycast(mouseRay, out raycastHit, 400f, layerMask, QueryTriggerInteraction.Collide);
            if (!castGround)
            {
                // If the forward cast of 400 units misses, a second ray starts 200 units along the
                // mouse ray and points back toward the camera. Reversing the direction lets
                // surfaces be hit from their other side within that first 200-unit stretch.
                Ray ray = new Ray(mouseRay.GetPoint(200f), -mouseRay.direction);
                castGround = Physics.Raycast(ray, out raycastHit, 200f, layerMask, QueryTriggerInteraction.Collide);
            }
            if (castGround)
            {
                Layer layer = (Layer)raycastHit.collider.gameObject.layer;
                castTerrain = (layer == Layer.Terrain || layer == Layer.Water);
                castPlatform = (layer == Layer.Platform);
                // The raw hit point is written to castGroundPos, cmd.target and cmd.test in one
                // chained assignment. cmd.test is overwritten by the snapped or refined point
                // further down.
                castGroundPos = controller.cmd.test = (controller.cmd.target = raycastHit.point);
                // With the grid ignored, vein miners and geothermal prefabs are not snapped. The
                // hit direction is instead scaled to realRadius + 0.2, so on a planet of radius
                // 200 the point sits 200.2 from the centre. Every other case goes through the
                // planet grid snap.
                if (VFInput._ignoreGrid)
                {
                    if (this.handPrefabDesc.minerType == EMinerType.Vein || this.handPrefabDesc.geothermal)
                    {
                        castGroundPosSnapped = castGroundPos.normalized * (this.planet.realRadius + 0.2f);
                    }
                    else
                    {
                        castGroundPosSnapped = actionBuild.planetAux.Snap(castGroundPos, castTerrain);
                    }
                }
                else
                {
                    castGroundPosSnapped = actionBuild.planetAux.Snap(castGroundPos, castTerrain);
                }
                // While confirm is held (stage 1), the snapped point keeps its direction but takes
                // the drag start's distance from the centre. This keeps a drag at one height even
                // if the cursor passes over higher or lower ground.
                if (controller.cmd.stage == 1)
                {
                    castGroundPosSnapped = castGroundPosSnapped.normalized * startGroundPosSnapped.magnitude;
                }
                controller.cmd.test = castGroundPosSnapped;
                Vector3 normalized = castGroundPosSnapped.normalized;
                // A ray cast straight down from 10 units above the snapped point, over 20 units,
                // moves cmd.test to the real surface under it. cursorTarget keeps the snapped
                // point.
                if (Physics.Raycast(new Ray(castGroundPosSnapped + normalized * 10f, -normalized), out raycastHit, 20f, 8720, QueryTriggerInteraction.Collide))
                {
                    controller.cmd.test = raycastHit.point;
                }
                cursorTarget = castGroundPosSnapped;
                this.cursorValid = true;
            }
            // Stacking is looked for only for multi-level prefabs, and not while dragging. The
            // first entity, or the first prebuild that is not destroyed, in the controller's
            // cast-all list is taken as the object under the cursor.
            if (!isDragging && handPrefabDesc.multiLevel)
            {
                int castAllCount = controller.cmd.raycast.castAllCount;
                RaycastData[] castAll = controller.cmd.raycast.castAll;
                int objId = 0;
                for (int i = 0; i < castAllCount; i++)
                {
                    if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                    {
                        if (castAll[i].objType == EObjectType.Prebuild)
                        {
                            PrebuildData prebuildData = factory.prebuildPool[castAll[i].objId];
                            if (prebuildData.id > 0 && prebuildData.isDestroyed)
                            {
                                continue;
                            }
                        }
                        // Sign convention used throughout: entities keep positive ids and
                        // prebuilds are negated.
                        objId = (castAll[i].objType == EObjectType.Entity) ? castAll[i].objId : -castAll[i].objId;
                        break;
                    }
                }
                if (objId != 0)
                {
                    int protoId = GetObjectProtoId(objId);
                    // Stacking is allowed on the same proto or on any id in the prefab's
                    // multiLevelAlternativeIds. Otherwise the storage check below still runs on
                    // the hit object.
                    bool canStack = protoId == handItem.ID;
                    if (!canStack)
                    {
                        int[] alternativeIds = handPrefabDesc.multiLevelAlternativeIds;
                        if (alternativeIds != null && alternativeIds.Length != 0)
                        {
                            for (int j = 0; j < alternativeIds.Length; j++)
                            {
                                if (alternativeIds[j] == protoId)
                                {
                                    canStack = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (canStack)
                    {
                        bool isOutput;
                        int otherObjId;
                        int otherSlot;
                        int steps = 0;
                        // Climbs the stack through connection slot 15 until an object reports
                        // nothing above it, so the new building lands on top. The post-increment
                        // check lets the body run at most 201 times. If the limit is reached while
                        // still climbing, otherObjId stays non-zero and no cast object is set.
                        do
                        {
                            factory.ReadObjectConn(objId, 15, out isOutput, out otherObjId, out otherSlot);
                            if (otherObjId != 0)
                            {
                                objId = otherObjId;
                            }
                            if (otherObjId == 0)
                            {
                                break;
                            }
                        }
                        while (steps++ < 200);
                        if (otherObjId == 0)
                        {
                            castObject = true;
                            castObjectId = objId;
                            castObjectPos = GetObjectPose(objId).position;
                        }
                    }
                    // objId is now the stack top, or the original hit if stacking was not allowed.
                    // When the held item is storage and that object is a storage addon, slot 0
                    // leads to the object the addon is attached to, and that object becomes the
                    // target.
                    ItemProto castProto = GetItemProto(objId);
                    if (castProto != null && handItem.prefabDesc.isStorage && castProto.prefabDesc.addonType == EAddonType.Storage)
                    {
                        bool isOutput2;
                        int otherObjId2;
                        int otherSlot2;
                        factory.ReadObjectConn(objId, 0, out isOutput2, out otherObjId2, out otherSlot2);
                        if (otherObjId2 != 0)
                        {
                            castObject = true;
                            objId = otherObjId2;
                            castObjectId = objId;
                            castObjectPos = GetObjectPose(objId).position;
                        }
                    }
                }
            }
            if (castObject)
            {
                cursorTarget = castObjectPos;
                controller.cmd.test = castObjectPos;
                cursorValid = true;
                multiLevelCovering = true;
            }
        }
        controller.cmd.state = (cursorValid ? 1 : 0);
        controller.cmd.target = (cursorValid ? cursorTarget : Vector3.zero);
    }

    public void DeterminePreviews()
    {
        waitForConfirm = false;
        if (cursorValid)
        {
            if (VFInput._switchModelStyle.onDown)
            {
                // For items with several models the key cycles the model, empties the shared
                // template and notifies the build action. When the item has a single model and a
                // drag is in progress, the same key steps the gap instead.
                if (handItem.ModelCount > 1)
                {
                    modelOffset++;
                    BuildingParameters.template.SetEmpty();
                    actionBuild.NotifyTemplateChange();
                }
                else if (isDragging)
                {
                    // Tab cycling climbs 0, 1/3, 0.5, 1, 2, 3, 4. At 4 one press only flips
                    // tabgapDir, then presses descend 4, 3, 2, 1, 0.5, 1/3, 0. At 0 one press
                    // flips the direction back up. The thresholds 0.3, 0.4, 0.6, 1.5 and 3.5 sit
                    // between these values so float error cannot skip a step.
                    if (tabgapDir)
                    {
                        if (gap < 0.3f)
                        {
                            gap = 1f / 3f;
                        }
                        else if (gap < 0.4f)
                        {
                            gap = 0.5f;
                        }
                        else if (gap < 0.6f)
                        {
                            gap = 1f;
                        }
                        else if (gap < 3.5f)
                        {
                            gap += 1f;
                        }
                        else
                        {
                            tabgapDir = false;
                        }
                    }
                    else if (gap > 1.5f)
                    {
                        gap -= 1f;
                    }
                    else if (gap > 0.6f)
                    {
                        gap = 0.5f;
                    }
                    else if (gap > 0.4f)
                    {
                        gap = 1f / 3f;
                    }
                    else if (gap > 0.3f)
                    {
                        gap = 0;
                    }
                    else
                    {
                        tabgapDir = true;
                    }
                }
            }
            // Dragging is allowed only when the prefab supports drag building and no stacking
            // target is active. Geothermal prefabs placed with the grid ignored always build one
            // at a time.
            bool flag = !multiLevelCovering && handPrefabDesc.dragBuild;
            if (this.handPrefabDesc.geothermal && VFInput._ignoreGrid) {
                flag = false;
            }
            // A new confirm press enters stage 1 and freezes the drag start at the current snapped
            // point. UpdateRaycast uses that start's height for the rest of the drag.
            if (VFInput._buildConfirm.onDown && controller.cmd.stage != 1)
            {
                controller.cmd.stage = 1;
                startGroundPosSnapped = castGroundPosSnapped;
                if (flag)
                {
                    isDragging = true;
                }
            }
            if (controller.cmd.stage == 0)
            {
                startGroundPosSnapped = castGroundPosSnapped;
                isDragging = false;
            }
            waitForConfirm = (controller.cmd.stage == 1);
            if (isDragging)
            {
                // The plus/minus keys step the same gap values as tab cycling, but stop at 4 and 0
                // instead of reversing.
                if (VFInput._cursorPlusKey.onDown)
                {
                    if (gap < 0.3f)
                    {
                        gap = 1f / 3f;
                    }
                    else if (gap < 0.4f)
                    {
                        gap = 0.5f;
                    }
                    else if (gap < 0.6f)
                    {
                        gap = 1f;
                    }
                    else if (gap < 3.5f)
                    {
                        gap += 1f;
                    }
                }
                if (VFInput._cursorMinusKey.onDown)
                {
                    if (gap > 1.5f)
                    {
                        gap -= 1f;
                    }
                    else if (gap > 0.6f)
                    {
                        gap = 0.5f;
                    }
                    else if (gap > 0.4f)
                    {
                        gap = 1f / 3f;
                    }
                    else if (gap > 0.3f)
                    {
                        gap = 0;
                    }
                }
            }
            // With the grid ignored, miners and geothermal prefabs rotate freely. yaw changes by a
            // fixed small step every tick the rotate key is held, not once per press.
            if (VFInput._ignoreGrid && (handPrefabDesc.minerType == EMinerType.Vein || handPrefabDesc.minerType == EMinerType.Oil || 
                handPrefabDesc.minerType == EMinerType.Water || handPrefabDesc.geothermal))
            {
                if (VFInput._rotate)
                {
                    this.yaw += 2.011694f;
                    // Mathf.Repeat wraps into [0, 360), so counter-rotating from 0 by the step
                    // gives about 357.99.
                    this.yaw = Mathf.Repeat(this.yaw, 360f);
                }
                if (VFInput._counterRotate)
                {
                    this.yaw -= 2.011694f;
                    this.yaw = Mathf.Repeat(this.yaw, 360f);
                }
            }
            else
            {
                if (VFInput._rotate.onDown)
                {
                    this.yaw += 90f;
                    this.yaw = Mathf.Repeat(this.yaw, 360f);
                    // Key presses move by 90 and round to a multiple of 90, so an earlier free
                    // angle such as 100.6 becomes 180 after one press (190.6 rounds to 2 × 90).
                    this.yaw = Mathf.Round(this.yaw / 90f) * 90f;
                }
                if (VFInput._counterRotate.onDown)
                {
                    this.yaw -= 90f;
                    this.yaw = Mathf.Repeat(this.yaw, 360f);
                    this.yaw = Mathf.Round(this.yaw / 90f) * 90f;
                }
                // Every prefab except vein miners is forced back to a multiple of 90 each tick,
                // even with no key pressed. A vein miner keeps a free angle it got while the grid
                // was ignored.
                if (handPrefabDesc.minerType != EMinerType.Vein)
                {
                    this.yaw = Mathf.Round(this.yaw / 90f) * 90f;
                }
            }
            Array.Clear(this.dotsSnapped, 0, this.dotsSnapped.Length);
            // Without a drag there is one dot at the cursor target. During a drag the snap helper
            // fills dotsSnapped from the frozen start to the current point, using the prefab's
            // dragBuildDist, the yaw and the gap, and returns how many dots it wrote.
            int num = 1;
            if (this.isDragging)
            {
                num = this.planet.aux.SnapDotsNonAlloc(this.startGroundPosSnapped, this.castGroundPosSnapped, this.handPrefabDesc.dragBuildDist, this.yaw, this.gap, this.dotsSnapped);
            }
            else
            {
                this.dotsSnapped[0] = cursorTarget;
            }
            this.dotCount = num;
            int num2 = 1;
            List<BuildPreview> templatePreviews = actionBuild.templatePreviews;
            bool flag2 = templatePreviews.Count > 0;
            if (flag2)
            {
                num2 = templatePreviews.Count;
            }
            // Previews are stored dot-major: dot k, template entry l sits at index k * num2 + l.
            // For example, 3 dots and 2 template previews give 6 previews, and dot 1's second
            // preview is index 3. The list grows or shrinks to that size, and existing
            // BuildPreview objects are reused.
            int num3 = num * num2;
            while (this.buildPreviews.Count < num3)
            {
                this.buildPreviews.Add(new BuildPreview());
            }
            while (this.buildPreviews.Count > num3)
            {
                this.buildPreviews.RemoveAt(this.buildPreviews.Count - 1);
            }
            for (int k = 0; k < num; k++)
            {
                for (int l = 0; l < num2; l++)
                {
                    BuildPreview buildPreview = this.buildPreviews[k * num2 + l];
                    BuildPreview buildPreview2 = flag2 ? templatePreviews[l] : null;
                    if (buildPreview2 == null)
                    {
                        // Without a template the preview is reset and filled from the hand item.
                        // needModel is true only when the prefab has at least one LOD whose first
                        // mesh exists.
                        buildPreview.ResetAll();
                        buildPreview.item = this.handItem;
                        buildPreview.desc = this.handPrefabDesc;
                        buildPreview.needModel = (handPrefabDesc.lodCount > 0 && handPrefabDesc.lodMeshes[0] != null);
                    }
                    else
                    {
                        // With a template the preview copies it, including its input/output
                        // references. Those still point at template previews until the remapping
                        // loop below.
                        buildPreview.Clone(buildPreview2);
                    }
                    if (l == 0)
                    {
                        float magnitude = buildPreview.desc.buildCollider.ext.magnitude;
                        buildPreview.genNearColliderArea2 = (magnitude + 4f) * (magnitude + 4f);
                    }
                    // Template previews keep poses local to the template origin. For a hand-item
                    // preview the local offsets are zero and the rotations are identity, so it
                    // sits exactly on the dot.
                    Vector3 a = buildPreview2 == null ? Vector3.zero : buildPreview2.lpos;
                    Quaternion a2 = buildPreview2 == null ? Quaternion.identity : buildPreview2.lrot;
                    Vector3 a3 = buildPreview2 == null ? Vector3.zero : buildPreview2.lpos2;
                    Quaternion a4 = buildPreview2 == null ? Quaternion.identity : buildPreview2.lrot2;
                    Vector3 vector;
                    Quaternion quaternion;
                    if (this.multiLevelCovering)
                    {
                        // flag3 becomes true when the held prefab stacks on an alternative id
                        // whose yaw-transpose entry is set. The stacked preview is then turned 90
                        // degrees relative to the object below.
                        bool flag3 = false;
                        if (l == 0)
                        {
                            // The first preview of each group is wired onto the object below: the
                            // object's slot 15 feeds this preview's slot 14. UpdateRaycast walks
                            // up through slot 15 and CheckBuildConditions walks down through slot
                            // 14.
                            buildPreview.input = null;
                            buildPreview.inputObjId = this.castObjectId;
                            buildPreview.inputFromSlot = 15;
                            buildPreview.inputToSlot = 14;
                            buildPreview.inputOffset = 0;
                            if (this.castObjectId != 0)
                            {
                                ItemProto itemProto = this.GetItemProto(this.castObjectId);
                                if (itemProto.ID != buildPreview.item.ID)
                                {
                                    // Stacking on a different proto fails unless that proto
                                    // appears in multiLevelAlternativeIds.
                                    if (buildPreview.desc.multiLevelAlternativeIds == null || buildPreview.desc.multiLevelAlternativeIds.Length == 0)
                                    {
                                        buildPreview.condition = EBuildCondition.Failure;
                                    }
                                    else
                                    {
                                        bool flag4 = false;
                                        for (int m = 0; m < buildPreview.desc.multiLevelAlternativeIds.Length; m++)
                                        {
                                            if (buildPreview.desc.multiLevelAlternativeIds[m] == itemProto.ID)
                                            {
                                                flag3 = buildPreview.desc.multiLevelAlternativeYawTransposes[m];
                                                flag4 = true;
                                                break;
                                            }
                                        }
                                        if (!flag4)
                                        {
                                            buildPreview.condition = EBuildCondition.Failure;
                                        }
                                    }
                                }
                            }
                        }
                        PrefabDesc prefabDesc = this.GetPrefabDesc(this.castObjectId);
                        Pose objectPose = this.GetObjectPose(this.castObjectId);
                        // The stack position is the object's pose plus its prefab lapJoint,
                        // rotated into world space. The rotation is the free yaw when the prefab
                        // allows rotation, otherwise the object's own rotation, turned 90 degrees
                        // when flag3 is set.
                        vector = objectPose.position + objectPose.rotation * prefabDesc.lapJoint;
                        quaternion = (this.handPrefabDesc.multiLevelAllowRotate ? Maths.SphericalRotation(vector, this.yaw) : (flag3 ? (objectPose.rotation * Quaternion.Euler(0f, 90f, 0f)) : objectPose.rotation));
                    }
                    else
                    {
                        vector = dotsSnapped[k];
                        // On gas planets the dot is raised along the planet normal by 2.5% of the
                        // radius, 20 units on a radius of 800. CheckBuildConditions lowers its
                        // land-probe rays by the same amount.
                        if (this.planet != null && this.planet.type == EPlanetType.Gas)
                        {
                            Vector3 b = vector.normalized * this.planet.realRadius * 0.025f;
                            vector += b;
                        }
                        quaternion = Maths.SphericalRotation(vector, this.yaw);
                    }
                    // The template's local positions and rotations are carried into world space by
                    // the dot's position and rotation, for both the main pose and pose 2.
                    buildPreview.lpos = vector + quaternion * a;
                    buildPreview.lrot = quaternion * a2;
                    buildPreview.lpos2 = vector + quaternion * a3;
                    buildPreview.lrot2 = quaternion * a4;
                    if (buildPreview.desc.isInserter)
                    {
                        // An inserter tied to another preview of its template gets its length
                        // snapped. The slot index comes from outputToSlot, or inputFromSlot when
                        // only the input is set, and -1 means no snapping.
                        int num4 = (buildPreview.output != null) ? buildPreview.outputToSlot : ((buildPreview.input != null) ? buildPreview.inputFromSlot : (-1));
                        if (num4 >= 0)
                        {
                            BuildPreview buildPreview3 = this.buildPreviews[k * num2];
                            Vector3 a5 = buildPreview.lpos2 - buildPreview.lpos;
                            float num5 = a5.magnitude;
                            a5.Normalize();
                            // The length is rounded so that the slot's offset from the first
                            // preview's centre plus the length is a whole number of local grid
                            // cells. For example, offset 1.2, cell 1 and length 2.6 give
                            // round(3.8001) × 1 − 1.2 = 2.8. The end that is not attached moves
                            // along the inserter's direction.
                            float num6 = actionBuild.planetAux.activeGrid.CalcLocalGridSize(buildPreview3.lpos, a5);
                            Pose pose = buildPreview3.desc.slotPoses[num4];
                            Vector3 forward = pose.forward;
                            float num7 = Mathf.Abs(forward.x) > Mathf.Abs(forward.z) ? Mathf.Abs(pose.position.x) : Mathf.Abs(pose.position.z);
                            num5 = Mathf.Round((num7 + num6 * (num5 + 1E-4f)) / num6) * num6 - num7;
                            if (buildPreview.output != null)
                            {
                                buildPreview.lpos = -a5 * num5 + buildPreview.lpos2;
                            }
                            else
                            {
                                buildPreview.lpos2 = a5 * num5 + buildPreview.lpos;
                            }
                        }
                    }
                }
                // References cloned from the template still point at template previews. Each one
                // is replaced by the copy at the same template index in this dot's group, so each
                // dot's group stays internally connected.
                for (int n = 0; n < num2; n++)
                {
                    BuildPreview buildPreview4 = this.buildPreviews[k * num2 + n];
                    for (int num8 = 0; num8 < templatePreviews.Count; num8++)
                    {
                        if (buildPreview4.output == templatePreviews[num8])
                        {
                            buildPreview4.output = this.buildPreviews[k * num2 + num8];
                        }
                        if (buildPreview4.input == templatePreviews[num8])
                        {
                            buildPreview4.input = this.buildPreviews[k * num2 + num8];
                        }
                    }
                }
                // Inserters still free at one end are snapped to nearby slots. MatchInserter also
                // sets their condition to Ok or NeedConn.
                for (int num9 = 0; num9 < num2; num9++)
                {
                    BuildPreview buildPreview5 = this.buildPreviews[k * num2 + num9];
                    if (buildPreview5.desc.isInserter)
                    {
                        this.MatchInserter(buildPreview5);
                    }
                }
            }
            return;
        }
        // With no valid cursor, clearing the list makes UpdatePreviewModels hide every model and
        // CheckBuildConditions return false.
        this.buildPreviews.Clear();
    }
    private void UpdateCollidersForGiantBp() {
        // Only applies when the held item's own prefab is a vein collector. Near colliders within
        // 30 units of the cursor target are activated in the planet physics.
        if (!this.handItem.prefabDesc.isVeinCollector) {
            return;
        }
        if (this.planet != null && this.factory != null && this.planet.physics != null) {
            this.planet.physics.nearColliderLogic.ActiveCollidersInArea(controller.cmd.target, 30f);
        }
    }
    private void MatchInserter(BuildPreview bp) {
        // Snaps the free ends of an inserter preview to the best nearby slot: an existing entity
        // or prebuild, another preview's model, or a belt. The output end is handled first, then
        // the loop continues for the input end. An end with no match stays free, and the preview
        // ends as NeedConn, or Ok when both ends are connected.
        CargoTraffic cargoTraffic = this.factory.cargoTraffic;
        EntityData[] entityPool = this.factory.entityPool;
        bool flag = bp.output == null && bp.outputObjId == 0;
        bool flag2 = bp.input == null && bp.inputObjId == 0;
        if (flag || flag2) {
            while (true) {
                // For the end being placed, vector is that end and vector2 the opposite end.
                // normalized points from the opposite end toward this end, and b is the forward
                // axis of the opposite end's rotation, used for belt projection.
                Vector3 vector = flag ? bp.lpos2 : bp.lpos;
                Vector3 vector2 = flag ? bp.lpos : bp.lpos2;
                Vector3 normalized = (flag ? (bp.lpos2 - bp.lpos) : (bp.lpos - bp.lpos2)).normalized;
                Quaternion q = flag ? bp.lrot2 : bp.lrot;
                Vector3 b = Maths.Forward(flag ? bp.lrot : bp.lrot2);
                Vector3 vector3 = vector;
                Quaternion lrot = q;
                int coverObjId = 0;
                BuildPreview buildPreview = null;
                int num = 0;
                int num2 = 0;
                bool flag3 = false;
                float num3 = 99f;
                int num4 = 0;
                BuildPreview buildPreview2 = null;
                int num5 = 0;
                bool flag4 = false;
                int num6 = 393216;
                // Candidates are colliders within 0.8 of the end on layer mask 393216, written
                // into the shared _tmp_cols buffer.
                int num7 = Physics.OverlapSphereNonAlloc(vector, 0.8f, BuildTool._tmp_cols, num6, QueryTriggerInteraction.Collide);
                if (num7 > 0) {
                    for (int i = 0; i < num7; i++) {
                        ColliderData colliderData;
                        // num9 starts at 100 and the running best num3 at 99, so a collider with
                        // no acceptable slot can never win.
                        float num9 = 100f;
                        int num10 = 0;
                        int num11 = 0;
                        bool flag5 = false;
                        BuildPreview buildPreview3 = null;
                        if (this.planet.physics.GetColliderData(BuildTool._tmp_cols[i], out colliderData)) {
                            if (colliderData.objType == EObjectType.Entity || colliderData.objType == EObjectType.Prebuild) {
                                num11 = 0;
                                num10 = (colliderData.objType == EObjectType.Entity ? colliderData.objId : (-colliderData.objId));
                                flag5 = this.ObjectIsBelt(num10);
                                // Belts have no slot table here. The four belt_slots facings are
                                // tried and the first one whose back axis matches the inserter
                                // direction (dot above 0.9) and lies toward the belt (dot above
                                // 0.8) is taken. The distance is measured to the belt's centre.
                                if (flag5) {
                                    Pose objectPose = this.GetObjectPose(num10);
                                    Pose[] pose = this.belt_slots;
                                    for (int j = 0; j < belt_slots.Length; j++) {
                                        Vector3 position = objectPose.position + objectPose.rotation * pose[j].position;
                                        Vector3 vector4 = objectPose.rotation * pose[j].rotation * new Vector3(0f, 0f, -1f);
                                        float num12 = Vector3.Dot(normalized, vector4);
                                        float num13 = Vector3.Dot((position - vector2).normalized, vector4);
                                        if (num12 > 0.9f && num13 > 0.8f) {
                                            num9 = (objectPose.position - vector).sqrMagnitude;
                                            num11 = j;
                                            break;
                                        }
                                    }
                                } else {
                                    Pose objectPose2 = this.GetObjectPose(num10);
                                    Pose[] localSlots = this.GetLocalSlots(num10);
                                    // For other objects every local slot is tried. A slot counts
                                    // only if both alignment dots exceed 0.9702957, and the
                                    // closest such slot by squared distance to the end wins.
                                    for (int k = 0; k < localSlots.Length; k++) {
                                        Vector3 position2 = objectPose2.position + objectPose2.rotation * localSlots[k].position;
                                        Vector3 vector5 = objectPose2.rotation * localSlots[k].rotation * new Vector3(0f, 0f, -1f);
                                        float num14 = Vector3.Dot(normalized, vector5);
                                        float num15 = Vector3.Dot((position2 - vector2).normalized, vector5);
                                        if (num14 > 0.9702957f && num15 > 0.9702957f) {
                                            float sqrMagnitude = (position2 - vector).sqrMagnitude;
                                            if (sqrMagnitude < num9) {
                                                num9 = sqrMagnitude;
                                                num11 = k;
                                            }
                                        }
                                    }
                                }
                            }
                        } else if (BuildTool._tmp_cols[i].gameObject.layer == 18) {
                            // Layer 18 colliders belong to preview models of this tool. Their slot
                            // poses come from the model's local transform, so inserters can
                            // connect to buildings placed in the same click.
                            BuildPreviewModel component = BuildTool._tmp_cols[i].gameObject.GetComponent<BuildPreviewModel>();
                            if (component != null) {
                                Pose[] slotPoses = component.buildPreview.desc.slotPoses;
                                if (slotPoses != null && slotPoses.Length != 0) {
                                    Pose pose2 = new Pose(component.trans.localPosition, component.trans.localRotation);
                                    for (int l = 0; l < slotPoses.Length; l++) {
                                        Vector3 position3 = pose2.position + pose2.rotation * slotPoses[l].position;
                                        Vector3 vector6 = pose2.rotation * slotPoses[l].rotation * new Vector3(0f, 0f, -1f);
                                        float num16 = Vector3.Dot(normalized, vector6);
                                        float num17 = Vector3.Dot((position3 - vector2).normalized, vector6);
                                        if (num16 > 0.9702957f && num17 > 0.9702957f) {
                                            float sqrMagnitude2 = (position3 - vector).sqrMagnitude;
                                            if (sqrMagnitude2 < num9) {
                                                num9 = sqrMagnitude2;
                                                num11 = l;
                                                buildPreview3 = component.buildPreview;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Keeps the best match over all colliders: the object id, preview, slot
                        // index and whether it is a belt.
                        if (num9 < num3) {
                            num3 = num9;
                            num4 = num10;
                            buildPreview2 = buildPreview3;
                            num5 = num11;
                            flag4 = flag5;
                        }
                    }
                }
                // A match is used only within squared distance 6 of the end, and only if it names
                // an object or a preview.
                if (num3 < 6f && (num4 != 0 || buildPreview2 != null)) {
                    if (flag4) {
                        // Only belt entities (positive ids) get a belt connection. A belt prebuild
                        // wins the search but leaves flag3 false, so the end stays unconnected.
                        if (num4 > 0) {
                            Pose objectPose3 = this.GetObjectPose(num4);
                            Pose[] pose3 = this.belt_slots;
                            vector3 = objectPose3.position + objectPose3.rotation * pose3[num5].position;
                            lrot = objectPose3.rotation * pose3[num5].rotation;
                            coverObjId = num4;
                            num = -1;
                            num2 = 0;
                            flag3 = true;
                            Vector3 vector7 = vector2 - vector3;
                            Vector3 lhs = -vector7;
                            // The belt must have a belt component whose cargo path exists. The
                            // asserts document that every belt entity has both.
                            int beltId = entityPool[num4].beltId;
                            Assert.Positive(beltId);
                            BeltComponent beltComponent = cargoTraffic.beltPool[beltId];
                            Assert.Positive(beltComponent.segPathId);
                            int segPathId = beltComponent.segPathId;
                            CargoPath cargoPath = cargoTraffic.GetCargoPath(segPathId);
                            Assert.NotNull(cargoPath);
                            int i2 = beltComponent.segIndex;
                            int num18 = beltComponent.segIndex + beltComponent.segLength;
                            int num19 = beltComponent.segIndex + beltComponent.segPivotOffset;
                            // The three segment indices are clamped into [4, pathLength − 6], so
                            // pointPos[num20 + 1] stays in range. With pathLength 100 they lie
                            // within 4..94.
                            if (i2 < 4) {
                                i2 = 4;
                            }
                            if (i2 > cargoPath.pathLength - 5 - 1) {
                                i2 = cargoPath.pathLength - 5 - 1;
                            }
                            if (num18 < 4) {
                                num18 = 4;
                            }
                            if (num18 > cargoPath.pathLength - 5 - 1) {
                                num18 = cargoPath.pathLength - 5 - 1;
                            }
                            if (num19 < 4) {
                                num19 = 4;
                            }
                            if (num19 > cargoPath.pathLength - 5 - 1) {
                                num19 = cargoPath.pathLength - 5 - 1;
                            }
                            for (int num20 = i2; num20 < num18; num20++) {
                                // The point on the far end's forward axis that lines up with the
                                // belt is projected onto each path segment in the belt's span. A
                                // hit with parameter in [0, 1] moves the end there, pulled 0.15
                                // toward the planet centre, and takes the slerped path rotation.
                                float num21 = Vector3.Dot(lhs, b);
                                Vector3 vector8 = cargoPath.pointPos[num20];
                                Vector3 pointB = cargoPath.pointPos[num20 + 1];
                                Vector3 point = vector2 + b * num21;
                                float num22 = Kit.ClosestPoint2Straight(vector8, pointB, point);
                                if (num22 >= 0f && num22 <= 1f) {
                                    vector3 = vector8 + (pointB - vector8) * num22;
                                    vector3 -= vector3.normalized * 0.15f;
                                    lrot = Quaternion.Slerp(cargoPath.pointRot[num20], cargoPath.pointRot[num20 + 1], num22);
                                    Quaternion quaternion = Quaternion.identity;
                                    Vector3 v = Vector3.zero;
                                    // The rotation is tried turned by 90, 180 and −90 degrees in
                                    // turn, each relative to the result of the last. Any turn
                                    // whose forward lies within 40 degrees of the direction toward
                                    // the other end is kept, so the inserter faces across the
                                    // belt.
                                    quaternion = lrot * Quaternion.Euler(0f, 90f, 0f);
                                    v = Maths.Forward(quaternion);
                                    if (Vector3.Angle(vector7, v) < 40f) {
                                        lrot = quaternion;
                                    }
                                    quaternion = lrot * Quaternion.Euler(0f, 180f, 0f);
                                    v = Maths.Forward(quaternion);
                                    if (Vector3.Angle(vector7, v) < 40f) {
                                        lrot = quaternion;
                                    }
                                    quaternion = lrot * Quaternion.Euler(0f, -90f, 0f);
                                    v = Maths.Forward(quaternion);
                                    if (Vector3.Angle(vector7, v) < 40f) {
                                        lrot = quaternion;
                                    }
                                    // The offset is the path index relative to the belt's pivot. A
                                    // later matching segment overwrites an earlier one.
                                    num2 = num20 - num19;
                                }
                            }
                        }
                    } else {
                        Pose pose4 = default(Pose);
                        Pose[] slotPoses2 = null;
                        // Non-belt matches use the entity or prebuild pose and slot table, or for
                        // another preview its lpos/lrot and desc slots. coverObjId stays 0 when
                        // the target is a preview.
                        if (num4 != 0) {
                            pose4 = this.GetObjectPose(num4);
                            slotPoses2 = this.GetLocalSlots(num4);
                        } else if (buildPreview2 != null) {
                            pose4 = new Pose(buildPreview2.lpos, buildPreview2.lrot);
                            slotPoses2 = buildPreview2.desc.slotPoses;
                        }
                        if (slotPoses2 != null && slotPoses2.Length != 0) {
                            vector3 = pose4.position + pose4.rotation * slotPoses2[num5].position;
                            lrot = pose4.rotation * slotPoses2[num5].rotation;
                            coverObjId = num4;
                            buildPreview = buildPreview2;
                            num = num5;
                            num2 = 0;
                            flag3 = true;
                        }
                    }
                }
                if (!flag3) {
                    break;
                }
                // The output end's rotation is turned 180 degrees to face into the slot. It always
                // leaves from inserter slot 0. If the input end is also free the loop runs once
                // more for it.
                if (flag) {
                    bp.lpos2 = vector3;
                    bp.lrot2 = lrot * Quaternion.Euler(0f, 180f, 0f);
                    bp.output = buildPreview;
                    if (bp.output == null) {
                        bp.outputObjId = coverObjId;
                    }
                    bp.outputToSlot = num;
                    bp.outputFromSlot = 0;
                    bp.outputOffset = num2;
                    flag = false;
                    if (!flag2) {
                        break;
                    }
                    continue;
                }
                // The input end feeds inserter slot 1 and records the source slot and belt offset.
                // This is the last end, so the loop ends.
                bp.lpos = vector3;
                bp.lrot = lrot;
                bp.input = buildPreview;
                if (bp.input == null) {
                    bp.inputObjId = coverObjId;
                }
                bp.inputFromSlot = num;
                bp.inputToSlot = 1;
                bp.inputOffset = num2;
                flag2 = false;
                break;
            }
        }
        // Any end still free gives NeedConn. CheckBuildConditions skips NeedConn previews, and the
        // final summary does not count them as failures.
        if (flag || flag2) {
            bp.condition = EBuildCondition.NeedConn;
            return;
        }
        bp.condition = EBuildCondition.Ok;
    }
    public bool CheckBuildConditions()
    {
        if (this.buildPreviews.Count == 0)
        {
            return false;
        }
        GameHistoryData history = actionBuild.history;
        bool labFullWarning = false;
        // num is the group size per dot. buildPreview2 below is the first preview of the current
        // preview's group: with num 2, preview 5 maps to index 4.
        int num = 1;
        List<BuildPreview> templatePreviews = actionBuild.templatePreviews;
        if(templatePreviews.Count > 0) {
            num = templatePreviews.Count;
        }
        bool flag2 = false;
        Vector3 vector = Vector3.zero;
        // On the birth planet, while the space capsule exists, the birth point becomes an
        // exclusion zone checked further down.
        if (this.planet.id == this.planet.galaxy.birthPlanetId && history.SpaceCapsuleExist())
        {
            vector = this.planet.birthPoint;
            flag2 = true;
        }
        for (int i = 0; i < buildPreviews.Count; i++) {
            BuildPreview buildPreview = buildPreviews[i];
            BuildPreview buildPreview2 = buildPreviews[i / num * num];
            if (buildPreview.condition == EBuildCondition.Ok) {
                Vector3 vector2 = buildPreview.lpos;
                Quaternion quaternion = buildPreview.lrot;
                Vector3 vector3 = buildPreview.lpos2;
                Pose pose = new Pose(buildPreview.lpos, buildPreview.lrot);
                Vector3 forward = pose.forward;
                Vector3 up = pose.up;
                // vector4 is the midpoint between the two poses and vector5 the span. A span
                // shorter than 0.01 falls back to the surface forward at lpos. q lines the span up
                // with the local up and is used to place inserter colliders.
                Vector3 vector4 = Vector3.Lerp(vector2, vector3, 0.5f);
                Vector3 vector5 = vector3 - vector2;
                if (vector5.sqrMagnitude < 0.0001f) {
                    vector5 = Maths.Forward(Maths.SphericalRotation(vector2, 0f));
                }
                Quaternion q = Quaternion.LookRotation(vector5, vector4.normalized);
                bool flag = this.planet != null && this.planet.type == EPlanetType.Gas;
                // Positions within 1 unit of the planet centre are rejected outright.
                if (vector2.sqrMagnitude < 1f) {
                    buildPreview.condition = EBuildCondition.Failure;
                    continue;
                }
                // flag4 marks kinds that may replace or upgrade an identical-looking object at the
                // same pose. Miners, belts, splitters, plain power nodes, stations, silos,
                // multi-level items, monitors, geothermal plants and battle bases are left out.
                bool flag4 = buildPreview.desc.minerType == EMinerType.None && !buildPreview.desc.isBelt && !buildPreview.desc.isSplitter && (!buildPreview.desc.isPowerNode || buildPreview.desc.isPowerGen || buildPreview.desc.isAccumulator || buildPreview.desc.isPowerExchanger) && !buildPreview.desc.isStation && !buildPreview.desc.isSilo && !buildPreview.desc.multiLevel && !buildPreview.desc.isMonitor &&
                    !buildPreview.desc.geothermal && !buildPreview.desc.isBattleBase;
                // Vein miners collect ore veins near a centre placed at cmd.test's height and
                // pushed back along forward. Collectors push 10 units and search radius 18, other
                // miners push 1.2 units and search radius 12. Oil veins and veins out of the
                // miner's range are ignored.
                if (buildPreview.desc.veinMiner) {
                    Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
                    PrebuildData prebuildData = default(PrebuildData);
                    int num2 = 0;
                    if (buildPreview.desc.isVeinCollector)
                    {
                        Vector3 center = vector2.normalized * controller.cmd.test.magnitude + forward * -10f;
                        int veinsInAreaNonAlloc = actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(center, 18f, BuildTool._tmp_ids);
                        prebuildData.InitParametersArray(veinsInAreaNonAlloc);
                        VeinData[] veinPool = this.factory.veinPool;
                        EVeinType eVeinType = EVeinType.None;
                        for (int j = 0; j < veinsInAreaNonAlloc; j++) {
                            // Every returned id must be non-zero and match its pool slot. The
                            // assert records that no other case is expected.
                            if (BuildTool._tmp_ids[j] != 0 && veinPool[BuildTool._tmp_ids[j]].id == BuildTool._tmp_ids[j]) {
                                if (veinPool[BuildTool._tmp_ids[j]].type != EVeinType.Oil && MinerComponent.IsTargetVeinInRange(veinPool[BuildTool._tmp_ids[j]].pos, pose, buildPreview.desc)) {
                                    // The first in-range vein fixes the ore type. A second type
                                    // sets NeedSingleResource for collectors, but scanning goes on
                                    // and later checks may overwrite it.
                                    if (eVeinType != veinPool[BuildTool._tmp_ids[j]].type) {
                                        if (eVeinType == EVeinType.None) {
                                            eVeinType = veinPool[BuildTool._tmp_ids[j]].type;
                                        } else {
                                            buildPreview.condition = EBuildCondition.NeedSingleResource;
                                        }
                                    }
                                    prebuildData.parameters[num2++] = BuildTool._tmp_ids[j];
                                }
                            } else {
                                Assert.CannotBeReached();
                            }
                        }
                    } else {
                        Vector3 center2 = (vector2.normalized * controller.cmd.test.magnitude + forward * -1.2f);
                        int veinsInAreaNonAlloc = actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(center2, 12f, BuildTool._tmp_ids);
                        prebuildData.InitParametersArray(veinsInAreaNonAlloc);
                        VeinData[] veinPool = this.factory.veinPool;
                        EVeinType eVeinType = EVeinType.None;
                        for (int j = 0; j < veinsInAreaNonAlloc; j++) {
                            if (BuildTool._tmp_ids[j] != 0 && veinPool[BuildTool._tmp_ids[j]].id == BuildTool._tmp_ids[j]) {
                                if (veinPool[BuildTool._tmp_ids[j]].type != EVeinType.Oil && MinerComponent.IsTargetVeinInRange(veinPool[BuildTool._tmp_ids[j]].pos, pose, buildPreview.desc)) {
                                    if (eVeinType != veinPool[BuildTool._tmp_ids[j]].type) {
                                        if (eVeinType == EVeinType.None) {
                                            eVeinType = veinPool[BuildTool._tmp_ids[j]].type;
                                        } else {
                                            buildPreview.condition = EBuildCondition.NeedResource;
                                        }
                                    }
                                    prebuildData.parameters[num2++] = BuildTool._tmp_ids[j];
                                }
                            } else {
                                Assert.CannotBeReached();
                            }
                        }
                    }
                    prebuildData.paramCount = num2;
                    prebuildData.ArrageParametersArray();
                    // Collector parameters keep 2048 leading slots, which UpdateGizmos skips, and
                    // vein ids are appended after whatever the preview already holds. Other miners
                    // simply take the new list.
                    if (buildPreview.desc.isVeinCollector) {
                        if (buildPreview.paramCount == 0) {
                            buildPreview.parameters = new int[2048];
                            buildPreview.paramCount = 2048;
                        }
                        if (prebuildData.paramCount > 0) {
                            Array.Resize(ref buildPreview.parameters, buildPreview.paramCount + prebuildData.paramCount);
                            Array.Copy(prebuildData.parameters, 0, buildPreview.parameters, buildPreview.paramCount, prebuildData.paramCount);
                            buildPreview.paramCount += prebuildData.paramCount;
                        }
                    } else {
                        buildPreview.parameters = prebuildData.parameters;
                        buildPreview.paramCount = prebuildData.paramCount;
                    }
                    Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
                    // A miner with no vein in range fails with NeedResource.
                    if (prebuildData.paramCount == 0) {
                        buildPreview.condition = EBuildCondition.NeedResource;
                        continue;
                    }
                } else if (buildPreview.desc.oilMiner) {
                    Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
                    Vector3 vector6 = vector2;
                    Vector3 vector7 = -up;
                    int veinsInAreaNonAlloc = actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(vector6, 10f, BuildTool._tmp_ids);
                    PrebuildData prebuildData = default(PrebuildData);
                    prebuildData.isDestroyed = false;
                    prebuildData.InitParametersArray(veinsInAreaNonAlloc);
                    VeinData[] veinPool = this.factory.veinPool;
                    int num5 = 0;
                    float num6 = 100f;
                    Vector3 vector8 = vector6;
                    for (int num2 = 0; num2 < veinsInAreaNonAlloc; num2++) {
                        if (BuildTool._tmp_ids[num2] != 0 && veinPool[BuildTool._tmp_ids[num2]].id == BuildTool._tmp_ids[num2] && veinPool[BuildTool._tmp_ids[num2]].type == EVeinType.Oil) {
                            Vector3 pos = veinPool[BuildTool._tmp_ids[num2]].pos;
                            Vector3 rhs = pos - vector6;
                            float num7 = Vector3.Dot(vector7, rhs);
                            rhs -= vector7 * num7;
                            float sqrMagnitude = rhs.sqrMagnitude;
                            if (sqrMagnitude < num6) {
                                num6 = sqrMagnitude;
                                num5 = BuildTool._tmp_ids[num2];
                                vector8 = pos;
                            }
                        }
                    }
                    if (num5 != 0) {
                        prebuildData.parameters[0] = num5;
                        prebuildData.paramCount = 1;
                        prebuildData.ArrageParametersArray();
                        buildPreview.parameters = prebuildData.parameters;
                        buildPreview.paramCount = prebuildData.paramCount;
                        Vector3 vector9 = this.factory.planet.aux.Snap(vector8, true);
                        Vector3 vector10 = vector9;
                        buildPreview.lpos = vector10;
                        buildPreview.lpos2 = vector10;
                        // pose, vector2, quaternion, forward and up are updated too, so every
                        // later check uses the snapped spot.
                        pose.position = vector2 = vector10;
                        pose.rotation = quaternion = (buildPreview.lrot2 = (buildPreview.lrot = Maths.SphericalRotation(vector9, this.yaw)));
                        forward = pose.forward;
                        up = pose.up;
                    } else {
                        buildPreview.condition = EBuildCondition.NeedResource;
                        continue;
                    }
                    Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
                }
                // Vertical stacking limit for tanks, storages, labs and splitters. Objects below
                // the one being stacked on are counted through slot 14, and battle bases count
                // twice. With storageLevel 3, stacking on a 2-high pile gives a count of 1 and
                // passes, while a 3-high pile gives 2 and fails.
                if (buildPreview.desc.isTank || buildPreview.desc.isStorage || buildPreview.desc.isLab || buildPreview.desc.isSplitter) {
                    int num8 = (!buildPreview.desc.isLab) ? history.storageLevel : history.labLevel;
                    int num9 = (!buildPreview.desc.isLab) ? 8 : 15;
                    int num2 = 0;
                    if (buildPreview.inputObjId != 0) {
                        PrefabDesc prefabDesc = this.GetPrefabDesc(buildPreview.inputObjId);
                        if (prefabDesc != null && prefabDesc.isBattleBase) {
                            num2++;
                        }
                        bool isOutput;
                        int otherObjId;
                        int otherSlot;
                        this.factory.ReadObjectConn(buildPreview.inputObjId, 14, out isOutput, out otherObjId, out otherSlot);
                        while (otherObjId != 0) {
                            PrefabDesc prefabDesc2 = this.GetPrefabDesc(otherObjId);
                            if (prefabDesc2 != null && prefabDesc2.isBattleBase) {
                                num2++;
                            }
                            num2++;
                            this.factory.ReadObjectConn(otherObjId, 14, out isOutput, out otherObjId, out otherSlot);
                        }
                    }
                    if (num2 >= num8 - 1) {
                        // labFullWarning is set once the level has reached its cap of 15 for labs
                        // or 8 otherwise. The summary then leaves out the upgrade hint.
                        labFullWarning = (num8 >= num9);
                        buildPreview.condition = EBuildCondition.OutOfVerticalConstructionHeight;
                        continue;
                    }
                }
                if (this.GetObjectIsDestoryed(this.castObjectId)) {
                    buildPreview.condition = EBuildCondition.NeedAddonStorage;
                    break;
                }
                // The reach check compares squared distance to the squared build area. On gas
                // planets the player is projected to the surface radius and the limit is six times
                // larger: buildArea 80 gives 6400, or 38400 on a gas planet.
                Vector3 vector11 = this.player.position;
                float num11 = this.player.mecha.buildArea * this.player.mecha.buildArea;
                if (flag) {
                    vector11 = vector11.normalized;
                    vector11 *= this.planet.realRadius;
                    num11 *= 6f;
                }
                Vector3 vector12 = vector2 - vector11;
                if (vector12.sqrMagnitude > num11) {
                    buildPreview.condition = EBuildCondition.OutOfReach;
                } else {
                    if (this.planet != null) {
                        // Height cap: buildMaxHeight + 0.5 above the radius, with the radius
                        // scaled by 1.025 on gas planets. Which message is shown depends on
                        // whether the lab level is below 15.
                        float num12 = history.buildMaxHeight + 0.5f + this.planet.realRadius * (flag ? 1.025f : 1f);
                        if (vector2.sqrMagnitude > num12 * num12) {
                            buildPreview.condition = ((history.labLevel < 15) ? EBuildCondition.OutOfReachLab : EBuildCondition.OutOfReachCan);
                            continue;
                        }
                    }
                    if (buildPreview.desc.hasBuildCollider) {
                        ColliderData[] buildColliders = buildPreview.desc.buildColliders;
                        for (int i5 = 0; i5 < buildColliders.Length; i5++) {
                            ColliderData colliderData = buildColliders[i5];
                            // Inserter colliders are stretched along the span: ext.z becomes half
                            // the length plus ext.z − 0.5, so a length of 2 and ext.z 0.3 give
                            // 0.8. Each end touching a belt, or not attached to anything, extends
                            // the box by 0.35 on that side. ext.z is kept at least 0.1, and the
                            // box is centred at the midpoint and oriented by q.
                            if (buildPreview.desc.isInserter)
                            {
                                colliderData.ext = new Vector3(colliderData.ext.x, colliderData.ext.y, Vector3.Distance(vector3, vector2) * 0.5f + colliderData.ext.z - 0.5f);
                                if (this.ObjectIsBelt(buildPreview.inputObjId) || (buildPreview.input != null && buildPreview.input.desc.isBelt))
                                {
                                    colliderData.pos.z -= 0.35f;
                                    colliderData.ext.z += 0.35f;
                                }
                                else
                                {
                                    if(buildPreview.inputObjId == 0 && buildPreview.input == null)
                                    {
                                        colliderData.pos.z -= 0.35f;
                                        colliderData.ext.z += 0.35f;
                                    }
                                }
                                if (this.ObjectIsBelt(buildPreview.outputObjId) || (buildPreview.output != null && buildPreview.output.desc.isBelt))
                                {
                                    colliderData.pos.z += 0.35f;
                                    colliderData.ext.z += 0.35f;
                                }
                                else
                                {
                                    if (buildPreview.outputObjId == 0 && buildPreview.output == null)
                                    {
                                        colliderData.pos.z += 0.35f;
                                        colliderData.ext.z += 0.35f;
                                    }
                                }
                                if (colliderData.ext.z < 0.1f)
                                {
                                    colliderData.ext.z = 0.1f;
                                }
                                colliderData.pos = vector4 + q * colliderData.pos;
                                colliderData.q = q * colliderData.q;
                                colliderData.DebugDraw();
                            }
                            else
                            {
                                colliderData.pos = vector2 + quaternion * colliderData.pos;
                                colliderData.q = quaternion * colliderData.q;
                            }
                            // Overlap mask 395264 is used in general and 393216 for vein and oil
                            // miners.
                            int num13 = 395264;
                            if (buildPreview.desc.veinMiner || buildPreview.desc.oilMiner) {
                                num13 = 393216;
                            }
                            Array.Clear(BuildTool._tmp_cols, 0, BuildTool._tmp_cols.Length);
                            int num14 = Physics.OverlapBoxNonAlloc(colliderData.pos, colliderData.ext, BuildTool._tmp_cols, colliderData.q, num13, QueryTriggerInteraction.Collide);
                            if (num14 > 0) {
                                bool flag6 = false;
                                PlanetPhysics physics = this.player.planetData.physics;
                                for (int j2 = 0; j2 < num14; j2++) {
                                    // Once a cover object has been chosen, scanning of the
                                    // remaining colliders stops.
                                    if (buildPreview.coverObjId != 0)
                                    {
                                        break;
                                    }
                                    ColliderData colliderData2;
                                    // Only build colliders give an id. Entities stay positive,
                                    // prebuilds are negated, and enemies and ruins keep their ids.
                                    bool colliderData3 = physics.GetColliderData(BuildTool._tmp_cols[j2], out colliderData2);
                                    int num15 = 0;
                                    if (colliderData3 && colliderData2.isForBuild) {
                                        if (colliderData2.objType == EObjectType.Entity) {
                                            num15 = colliderData2.objId;
                                        } else if (colliderData2.objType == EObjectType.Prebuild) {
                                            num15 = -colliderData2.objId;
                                        } else if (colliderData2.objType == EObjectType.Enemy) {
                                            num15 = colliderData2.objId;
                                        } else if (colliderData2.objType == EObjectType.Ruin) {
                                            num15 = colliderData2.objId;
                                        }
                                    }
                                    Collider collider = BuildTool._tmp_cols[j2];
                                    // Preview models only block previews of the same kind. A
                                    // preview ignores its own model, inserters ignore building
                                    // previews, and buildings ignore inserter previews.
                                    if (collider.gameObject.layer == 18) {
                                        BuildPreviewModel component = collider.GetComponent<BuildPreviewModel>();
                                        if ((component != null && component.index == buildPreview.previewIndex) || (buildPreview.desc.isInserter && !component.buildPreview.desc.isInserter)) {
                                            continue;
                                        }
                                        if (!buildPreview.desc.isInserter && component.buildPreview.desc.isInserter) {
                                            continue;
                                        }
                                    } else if (buildPreview.desc.isInserter) {
                                        // Inserters are not blocked by the objects they connect
                                        // to, or by the object the group's first preview covers.
                                        if (num15 != 0 && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild)) {
                                            if (num15 == buildPreview.inputObjId || num15 == buildPreview.outputObjId) {
                                                continue;
                                            }
                                            if (num15 == buildPreview2.coverObjId) {
                                                continue;
                                            }
                                        }
                                    } else if (buildPreview.desc.isStorage) {
                                        // A storage is not blocked by a storage addon already
                                        // attached through slot 0 to a storage of the same item.
                                        if (num15 != 0 && (colliderData2.objType == EObjectType.Entity || colliderData2.objType == EObjectType.Prebuild)) {
                                            ItemProto itemProto = this.GetItemProto(num15);
                                            if (itemProto != null && itemProto.prefabDesc.addonType == EAddonType.Storage) {
                                                bool flag7;
                                                int num16;
                                                int num17;
                                                this.factory.ReadObjectConn(num15, 0, out flag7, out num16, out num17);
                                                if (num16 != 0) {
                                                    int num18 = (num16 >= 0) ? this.factory.entityPool[num16].protoId : this.factory.prebuildPool[-num16].protoId;
                                                    if (num18 == buildPreview.item.ID) {
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    } else if (buildPreview.desc.geothermal) {
                                        // Geothermal plants ignore enemy bases that
                                        // CheckBaseCanRemoved reports as 0, and ruins with model
                                        // index 406. These are the ruins the geothermal step below
                                        // snaps onto.
                                        if (num15 != 0 && colliderData2.objType == EObjectType.Enemy) {
                                            EnemyData enemyData = this.factory.GetEnemyData(num15);
                                            if (enemyData.dfGBaseId != 0 && this.factory.enemySystem.CheckBaseCanRemoved(enemyData.dfGBaseId) == 0) {
                                                continue;
                                            }
                                        }
                                        if (num15 != 0 && colliderData2.objType == EObjectType.Ruin && this.factory.GetRuinData(num15).modelIndex == 406) {
                                            continue;
                                        }
                                    }
                                    // Any collider that was not skipped counts as a collision,
                                    // unless the cover checks below clear it.
                                    flag6 = true;
                                    bool objectIsDestoryed = this.GetObjectIsDestoryed(num15);
                                    // A replaceable kind on a similar item, matching within 0.1 at
                                    // both poses and with forward within 0.001 (inserters skip the
                                    // facing test), becomes a cover. The same item is kept as it
                                    // is, and a different similar item is marked for replacement.
                                    if (flag4 && num15 != 0 && !objectIsDestoryed && (colliderData2.objType == EObjectType.Prebuild || colliderData2.objType == EObjectType.Entity))
                                    {
                                        ItemProto itemProto2 = GetItemProto(num15);
                                        if (buildPreview.item.IsSimilar(itemProto2))
                                        {
                                            Pose objectPose = GetObjectPose(num15);
                                            Pose objectPose2 = GetObjectPose2(num15);
                                            if ((objectPose.position - buildPreview.lpos).sqrMagnitude < 0.01 && (objectPose2.position - buildPreview.lpos2).sqrMagnitude < 0.01 && ((objectPose.forward - forward).sqrMagnitude < 0.000001 || buildPreview.desc.isInserter))
                                            {
                                                if (buildPreview.item.ID == itemProto2.ID)
                                                {
                                                    buildPreview.coverObjId = num15;
                                                    buildPreview.willRemoveCover = false;
                                                    flag6 = false;
                                                    break;
                                                }
                                                buildPreview.coverObjId = num15;
                                                buildPreview.willRemoveCover = true;
                                                flag6 = false;
                                                break;
                                            }
                                        }
                                    }
                                    // A destroyed prebuild of a similar item that has upgrades, at
                                    // the same pose, is covered and marked for reconstruction. It
                                    // is also marked for removal when the item differs.
                                    if (objectIsDestoryed && num15 != 0 && colliderData2.objType == EObjectType.Prebuild)
                                    {
                                        ItemProto itemProto3 = GetItemProto(num15);
                                        if (itemProto3 != null)
                                        {
                                            bool flag8 = itemProto3.Upgrades.Length != 0;
                                            if (buildPreview.item.IsSimilar(itemProto3) && flag8 && flag4)
                                            {
                                                Pose objectPose3 = GetObjectPose(num15);
                                                Pose objectPose4 = GetObjectPose2(num15);
                                                if ((objectPose3.position - buildPreview.lpos).sqrMagnitude < 0.01 && (objectPose4.position - buildPreview.lpos2).sqrMagnitude < 0.01 && ((objectPose3.forward - forward).sqrMagnitude < 0.000001 || buildPreview.desc.isInserter))
                                                {
                                                    if (buildPreview.item.ID == itemProto3.ID)
                                                    {
                                                        buildPreview.coverObjId = num15;
                                                        buildPreview.willRemoveCover = false;
                                                        buildPreview.willReconstructCover = true;
                                                        flag6 = false;
                                                        break;
                                                    }
                                                    buildPreview.coverObjId = num15;
                                                    buildPreview.willRemoveCover = true;
                                                    buildPreview.willReconstructCover = true;
                                                    flag6 = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (flag6)
                                {
                                    buildPreview.condition = EBuildCondition.Collide;
                                    break;
                                }
                            }
                            // Vein miner boxes also fail when they touch anything on layer mask
                            // 2048.
                            if (buildPreview.desc.veinMiner && Physics.CheckBox(colliderData.pos, colliderData.ext, colliderData.q, 2048, QueryTriggerInteraction.Collide))
                            {
                                buildPreview.condition = EBuildCondition.Collide;
                                break;
                            }
                        }
                        if (buildPreview.condition != EBuildCondition.Ok)
                        {
                            continue;
                        }
                    }
                    // When the group's first preview covers an existing object, inserters linked
                    // to that preview are relinked to the object's id, because that preview will
                    // not create a new object.
                    if (buildPreview2.coverObjId != 0 && buildPreview.desc.isInserter) {
                        if (buildPreview.output == buildPreview2) {
                            buildPreview.outputObjId = buildPreview2.coverObjId;
                            buildPreview.output = null;
                        }
                        if (buildPreview.input == buildPreview2) {
                            buildPreview.inputObjId = buildPreview2.coverObjId;
                            buildPreview.input = null;
                        }
                    }
                    // Every new or replacing preview takes one item from the running tally: first
                    // tmpInhandCount for the held item, then tmpPackage. A drag of N previews
                    // therefore needs N items. Reconstructions pass even when nothing is left.
                    if (buildPreview.coverObjId == 0 || buildPreview.willRemoveCover) {
                        int itemId = buildPreview.item.ID;
                        int me = 1;
                        if (tmpInhandId == itemId && tmpInhandCount > 0) {
                            me = 1;
                            tmpInhandCount--;
                        } else {
                            int num21;
                            this.tmpPackage.TakeTailItems(ref itemId, ref me, out num21, false);
                        }
                        if (me == 0 && !buildPreview.willReconstructCover) {
                            buildPreview.condition = EBuildCondition.NotEnoughItem;
                            continue;
                        }
                    }
                    if (buildPreview.coverObjId == 0) {
                        if (buildPreview.desc.isPowerNode && !buildPreview.desc.isAccumulator) {
                            // nearestPowerObjId gets one slot per power network. Slot k keeps the
                            // closest node of network k within 70 units that is inside the node's
                            // connect distance or this prefab's.
                            if (buildPreview.nearestPowerObjId == null || buildPreview.nearestPowerObjId.Length != this.factory.powerSystem.netCursor) {
                                buildPreview.nearestPowerObjId = new int[this.factory.powerSystem.netCursor];
                            }
                            Array.Clear(buildPreview.nearestPowerObjId, 0, buildPreview.nearestPowerObjId.Length);
                            float num22 = buildPreview.desc.powerConnectDistance * buildPreview.desc.powerConnectDistance;
                            float x = vector2.x;
                            float y = vector2.y;
                            float z = vector2.z;
                            int netCursor = this.factory.powerSystem.netCursor;
                            PowerNetwork[] netPool = this.factory.powerSystem.netPool;
                            PowerNodeComponent[] nodePool = this.factory.powerSystem.nodePool;
                            PowerGeneratorComponent[] genPool = this.factory.powerSystem.genPool;
                            float num23 = 0f;
                            float num24 = 0f;
                            float num25 = 0f;
                            float num26 = 70f * 70f;
                            bool flag9 = buildPreview.desc.windForcedPower;
                            bool flag10 = buildPreview.desc.geothermal;
                            for (int k = 1; k < netCursor; k++) {
                                if (netPool[k] != null && netPool[k].id != 0) {
                                    List<PowerNetworkStructures.Node> nodes = netPool[k].nodes;
                                    int count = nodes.Count;
                                    num26 = 4900f;
                                    for (int l = 0; l < count; l++) {
                                        float dx = x - nodes[l].x;
                                        num23 = y - nodes[l].y;
                                        num24 = z - nodes[l].z;
                                        num25 = dx * dx + num23 * num23 + num24 * num24;
                                        if (num25 < num26) {
                                            if (num25 < nodes[l].connDistance2 || num25 < num22) {
                                                buildPreview.nearestPowerObjId[k] = nodePool[nodes[l].id].entityId;
                                                num26 = num25;
                                            }
                                        }
                                        // Too-close rules against existing power nodes: another
                                        // wind generator within 10.5 for wind-forced prefabs,
                                        // another geothermal within 12 for geothermal prefabs, and
                                        // any node within 3.5.
                                        if (flag9 && nodes[l].genId > 0 && genPool[nodes[l].genId].id == nodes[l].genId && genPool[nodes[l].genId].wind && num25 < 110.25f) {
                                            buildPreview.condition = EBuildCondition.WindTooClose;
                                        } else if (flag10 && nodes[l].genId > 0 && genPool[nodes[l].genId].id == nodes[l].genId && genPool[nodes[l].genId].geothermal && num25 < 144f) {
                                            buildPreview.condition = EBuildCondition.GeothermalTooClose;
                                        } else if (!buildPreview.desc.isPowerGen && nodes[l].genId == 0 && num25 < 12.25f) {
                                            buildPreview.condition = EBuildCondition.PowerTooClose;
                                        } else if (num25 < 12.25f) {
                                            buildPreview.condition = EBuildCondition.PowerTooClose;
                                        }
                                    }
                                }
                            }
                            PrebuildData[] prebuildPool = this.factory.prebuildPool;
                            int prebuildCursor = this.factory.prebuildCursor;
                            num26 = 4900f;
                            for (int m = 1; m < prebuildCursor; m++) {
                                // Power-node prebuilds are found by protoId in 2199..2299 and an
                                // isPowerNode prefab. The nearest one in reach is stored negated
                                // in slot 0, and the same too-close rules apply.
                                if (prebuildPool[m].id == m && prebuildPool[m].protoId >= 2199 && prebuildPool[m].protoId <= 2299) {
                                    num23 = x - prebuildPool[m].pos.x;
                                    num24 = y - prebuildPool[m].pos.y;
                                    num25 = z - prebuildPool[m].pos.z;
                                    num25 = num23 * num23 + num24 * num24 + num25 * num25;
                                    if (num25 < num26) {
                                        ItemProto itemProto4 = LDB.items.Select(prebuildPool[m].protoId);
                                        if (itemProto4 != null && itemProto4.prefabDesc.isPowerNode) {
                                            if (num25 < itemProto4.prefabDesc.powerConnectDistance * itemProto4.prefabDesc.powerConnectDistance || num25 < num22) {
                                                buildPreview.nearestPowerObjId[0] = -m;
                                                num26 = num25;
                                            }
                                            if (flag9 && itemProto4.prefabDesc.windForcedPower && num25 < 110.25f) {
                                                buildPreview.condition = EBuildCondition.WindTooClose;
                                            } else if (flag10 && itemProto4.prefabDesc.geothermal && num25 < 144f) {
                                                buildPreview.condition = EBuildCondition.GeothermalTooClose;
                                            } else if (!buildPreview.desc.isPowerGen && !itemProto4.prefabDesc.isPowerGen && num25 < 12.25f) {
                                                buildPreview.condition = EBuildCondition.PowerTooClose;
                                            } else if (num25 < 12.25f) {
                                                buildPreview.condition = EBuildCondition.PowerTooClose;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (buildPreview.desc.isCollectStation) {
                            // Collect stations need a planet with gas items. Energy is short when
                            // 1 − workEnergyPerTick / (collectSpeed × gasTotalHeat / 60) is at
                            // most 0, and the station must sit where the cursor's y lies within
                            // ±0.1.
                            if (this.planet != null && this.planet.gasItems != null && this.planet.gasItems.Length != 0) {
                                for (int n = 0; n < this.planet.gasItems.Length; n++) {
                                    double num27 = 0.0;
                                    if (buildPreview.desc.stationCollectSpeed * this.planet.gasTotalHeat != 0.0) {
                                        num27 = 1.0 - (double)buildPreview.desc.workEnergyPerTick / (buildPreview.desc.stationCollectSpeed * this.planet.gasTotalHeat * 0.016666666666666666);
                                    }
                                    if (num27 <= 0.0) {
                                        buildPreview.condition = EBuildCondition.NotEnoughEnergyToWorkCollection;
                                    }
                                }
                                float y2 = this.cursorTarget.y;
                                if (y2 > 0.1f || y2 < -0.1f) {
                                    buildPreview.condition = EBuildCondition.BuildInEquator;
                                    continue;
                                }
                            } else {
                                buildPreview.condition = EBuildCondition.OutOfReach;
                                continue;
                            }
                        }
                        // Field generators must keep squared distance 1296 (36 units) from every
                        // generator and generator prebuild. A combined count of 80 or more gives
                        // ExceededMaximum.
                        if (buildPreview.desc.isFieldGenerator) {
                            DataPool<FieldGeneratorComponent> fieldGenerators = this.factory.defenseSystem.fieldGenerators;
                            EntityData[] entityPool = this.factory.entityPool;
                            int cursor = fieldGenerators.cursor;
                            int num28 = this.factory.defenseSystem.fieldGenerators.count;
                            PrebuildData[] prebuildPool = this.factory.prebuildPool;
                            float num29 = 1296f;
                            float num30 = float.MaxValue;
                            Vector3 delta;
                            for (int num31 = 1; num31 < cursor; num31++) {
                                if (fieldGenerators.buffer[num31].ID != 0 && fieldGenerators.buffer[num31].ID == num31) {
                                    delta = entityPool[fieldGenerators.buffer[num31].entityId].pos - vector2;
                                    if (delta.sqrMagnitude < num30) {
                                        delta = entityPool[fieldGenerators.buffer[num31].entityId].pos - vector2;
                                        num30 = delta.sqrMagnitude;
                                    }
                                }
                            }
                            for (int num31 = 0; num31 < this.factory.prebuildCursor; num31++) {
                                PrebuildData prebuildData2 = prebuildPool[num31];
                                if (prebuildData2.id != 0 && PlanetFactory.PrefabDescByModelIndex[(int)prebuildData2.modelIndex].isFieldGenerator) {
                                    num28++;
                                    delta = prebuildPool[num31].pos - vector2;
                                    if (delta.sqrMagnitude < num30) {
                                        delta = prebuildPool[num31].pos - vector2;
                                        num30 = delta.sqrMagnitude;
                                    }
                                }
                            }
                            if (num30 < num29) {
                                buildPreview.condition = EBuildCondition.FieldGeneratorTooClose;
                            } else if (num28 >= 80) {
                                buildPreview.condition = EBuildCondition.ExceededMaximum;
                            }
                        }
                        // Battle bases must keep 10 units (squared 100) from every other battle
                        // base or battle base prebuild.
                        if (buildPreview.desc.isBattleBase) {
                            BattleBaseComponent[] buffer = this.factory.defenseSystem.battleBases.buffer;
                            EntityData[] entityPool = this.factory.entityPool;
                            PrebuildData[] prebuildPool = this.factory.prebuildPool;
                            int cursor = this.factory.defenseSystem.battleBases.cursor;
                            float num32 = 100f;
                            float num30 = float.MaxValue;
                            Vector3 delta;
                            for (int num31 = 1; num31 < cursor; num31++) {
                                BattleBaseComponent battleBaseComponent = buffer[num31];
                                if (battleBaseComponent != null && battleBaseComponent.ID != 0 && battleBaseComponent.ID == num31) {
                                    delta = entityPool[battleBaseComponent.entityId].pos - vector2;
                                    if (delta.sqrMagnitude < num30) {
                                        delta = entityPool[battleBaseComponent.entityId].pos - vector2;
                                        num30 = delta.sqrMagnitude;
                                    }
                                }
                            }
                            for (int num31 = 0; num31 < this.factory.prebuildCursor; num31++) {
                                PrebuildData prebuildData2 = prebuildPool[num31];
                                if (prebuildData2.id != 0 && PlanetFactory.PrefabDescByModelIndex[(int)prebuildData2.modelIndex].isBattleBase) {
                                    delta = prebuildPool[num31].pos - vector2;
                                    if (delta.sqrMagnitude < num30) {
                                        delta = prebuildPool[num31].pos - vector2;
                                        num30 = delta.sqrMagnitude;
                                    }
                                }
                            }
                            if (num30 < num32) {
                                buildPreview.condition = EBuildCondition.BattleBaseTooClose;
                            }
                        }
                        if (buildPreview.desc.isStation) {
                            StationComponent[] stationPool = this.factory.transport.stationPool;
                            int stationCursor = this.factory.transport.stationCursor;
                            PrebuildData[] prebuildPool = this.factory.prebuildPool;
                            int prebuildCursor = this.factory.prebuildCursor;
                            EntityData[] entityPool = this.factory.entityPool;
                            // Station spacing uses squared distances: 15 units in general, 25 for
                            // vein collectors, 29 when either side is stellar, and 14297 squared
                            // for a collect station near a stellar one. Collectors never block
                            // each other.
                            float num33 = 225f;
                            float num34 = 625f;
                            float num35 = 841f;
                            float num36 = 14297f;
                            num33 = (buildPreview.desc.isVeinCollector ? num34 : num33);
                            num35 = (buildPreview.desc.isCollectStation ? num36 : num35);
                            for (int num31 = 1; num31 < stationCursor; num31++) {
                                if (stationPool[num31] != null && stationPool[num31].id == num31) {
                                    if (!buildPreview.desc.isVeinCollector || !stationPool[num31].isVeinCollector) {
                                        float num37 = (stationPool[num31].isStellar || buildPreview.desc.isStellarStation) ? num35 : num33;
                                        Vector3 delta = entityPool[stationPool[num31].entityId].pos - vector2;
                                        if (delta.sqrMagnitude < num37) {
                                            buildPreview.condition = (stationPool[num31].isVeinCollector ? EBuildCondition.MK2MinerTooClose : EBuildCondition.TowerTooClose);
                                        }
                                    }
                                }
                            }
                            for (int num31 = 1; num31 < prebuildCursor; num31++) {
                                if (prebuildPool[num31].id == num31) {
                                    ItemProto itemProto5 = LDB.items.Select((int)prebuildPool[num31].protoId);
                                    if (itemProto5 != null && itemProto5.prefabDesc.isStation) {
                                        if (!buildPreview.desc.isVeinCollector || !itemProto5.prefabDesc.isVeinCollector) {
                                            float num38 = (itemProto5.prefabDesc.isStellarStation || buildPreview.desc.isStellarStation) ? num35 : num33;
                                            if (buildPreview.desc.isVeinCollector && itemProto5.prefabDesc.isVeinCollector) {
                                                num38 = 0f;
                                            }
                                            float num39 = vector2.x - prebuildPool[num31].pos.x;
                                            float num40 = vector2.y - prebuildPool[num31].pos.y;
                                            float num41 = vector2.z - prebuildPool[num31].pos.z;
                                            if (num39 * num39 + num40 * num40 + num41 * num41 < num38) {
                                                buildPreview.condition = (itemProto5.prefabDesc.isVeinCollector ? EBuildCondition.MK2MinerTooClose : EBuildCondition.TowerTooClose);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Objects whose top, taken as distance above radius plus cullingHeight, is
                        // more than 4.9 must keep 7.2 plus their horizontal footprint radius from
                        // ejectors. Collectors use 14.6 measured from a point 10 units behind
                        // them.
                        if (!buildPreview.desc.isInserter && vector2.magnitude - this.planet.realRadius + (float)buildPreview.desc.cullingHeight > 4.9f && !buildPreview.desc.isEjector) {
                            EjectorComponent[] ejectorPool = this.factory.factorySystem.ejectorPool;
                            int ejectorCursor = this.factory.factorySystem.ejectorCursor;
                            PrebuildData[] prebuildPool = this.factory.prebuildPool;
                            int prebuildCursor = this.factory.prebuildCursor;
                            EntityData[] entityPool = this.factory.entityPool;
                            Vector3 ext = buildPreview.desc.buildCollider.ext;
                            float num42 = Mathf.Sqrt(ext.x * ext.x + ext.z * ext.z);
                            float num43 = 7.2f + num42;
                            Vector3 vector13 = vector2;
                            if (buildPreview.desc.isVeinCollector) {
                                num43 = 14.6f;
                                vector13 -= forward * 10f;
                            }
                            for (int num31 = 1; num31 < ejectorCursor; num31++) {
                                if (ejectorPool[num31].id == num31) {
                                    float sqrMagnitude = (entityPool[ejectorPool[num31].entityId].pos - vector13).sqrMagnitude;
                                    if (sqrMagnitude < num43 * num43) {
                                        buildPreview.condition = EBuildCondition.EjectorTooClose;
                                    }
                                }
                            }
                            for (int num31 = 1; num31 < prebuildCursor; num31++) {
                                if (prebuildPool[num31].id == num31) {
                                    ItemProto itemProto6 = LDB.items.Select((int)prebuildPool[num31].protoId);
                                    if (itemProto6 != null && itemProto6.prefabDesc.isEjector) {
                                        float num44 = vector13.x - prebuildPool[num31].pos.x;
                                        float num45 = vector13.y - prebuildPool[num31].pos.y;
                                        float num46 = vector13.z - prebuildPool[num31].pos.z;
                                        if (num44 * num44 + num45 * num45 + num46 * num46 < num43 * num43) {
                                            buildPreview.condition = EBuildCondition.EjectorTooClose;
                                        }
                                    }
                                }
                            }
                        }
                        if (buildPreview.desc.isEjector)
                        {
                            GetOverlappedObjectsNonAlloc(vector2, 20f, 14.5f, false);
                            for (int num31 = 0; num31 < _overlappedCount; num31++)
                            {
                                PrefabDesc prefabDesc4 = GetPrefabDesc(_overlappedIds[num31]);
                                Pose objectPose5 = GetObjectPose(_overlappedIds[num31]);
                                Vector3 position2 = objectPose5.position;
                                if (position2.magnitude - planet.realRadius + (float)prefabDesc4.cullingHeight > 4.9f)
                                {
                                    float num47 = vector2.x - position2.x;
                                    float num48 = vector2.y - position2.y;
                                    float num49 = vector2.z - position2.z;
                                    if (prefabDesc4.isVeinCollector)
                                    {
                                        num47 += objectPose5.forward.x * 10f;
                                        num48 += objectPose5.forward.y * 10f;
                                        num49 += objectPose5.forward.z * 10f;
                                    }
                                    float num50 = num47 * num47 + num48 * num48 + num49 * num49;
                                    Vector3 ext2 = prefabDesc4.buildCollider.ext;
                                    float num51 = Mathf.Sqrt(ext2.x * ext2.x + ext2.z * ext2.z);
                                    float num52 = 7.2f + num51;
                                    if (prefabDesc4.isEjector)
                                    {
                                        num52 = 10.6f;
                                    }
                                    else if (prefabDesc4.isVeinCollector)
                                    {
                                        num52 = 14.6f;
                                    }
                                    if (num50 < num52 * num52)
                                    {
                                        buildPreview.condition = EBuildCondition.BlockTooClose;
                                    }
                                }
                            }
                        }
                        // Near the surface, a footprint closer than 3.7 units to the capsule's
                        // birth point counts as a collision.
                        if (flag2 && vector2.magnitude < this.planet.realRadius + 3f) {
                            Vector3 ext3 = buildPreview.desc.buildCollider.ext;
                            float num53 = Mathf.Sqrt(ext3.x * ext3.x + ext3.z * ext3.z);
                            Vector3 delta = vector2 - vector;
                            if (delta.magnitude - num53 < 3.7f) {
                                buildPreview.condition = EBuildCondition.Collide;
                                continue;
                            }
                        }
                        // Ground and water probes are skipped for inserters and for multi-level
                        // items stacked on something.
                        if (!buildPreview.desc.multiLevel || buildPreview.inputObjId == 0) {
                            if (!buildPreview.desc.isInserter) {
                                // Water building needs the prefab flag and, if gated, feature key
                                // 1600000 plus the item ID. It also needs the planet's water type
                                // listed in waterTypes, or a planet with no water (waterItemId 0).
                                bool flag11 = buildPreview.desc.allowBuildInWater && (!buildPreview.desc.needBuildInWaterTech || history.HasFeatureKey(1600000 + buildPreview.item.ID));
                                float landOffset = buildPreview.desc.landOffset;
                                RaycastHit raycastHit;
                                if (flag11) {
                                    bool flag12 = false;
                                    int[] waterTypes = buildPreview.desc.waterTypes;
                                    int i2 = 0;
                                    while (i2 < waterTypes.Length) {
                                        int num54 = waterTypes[i2];
                                        if (this.planet.waterItemId == num54) {
                                            flag12 = true;
                                            break;
                                        } else {
                                            i2++;
                                        }
                                    }
                                    if (this.planet.waterItemId == 0) {
                                        flag12 = true;
                                    }
                                    if (!flag12) {
                                        flag11 = false;
                                    }
                                }
                                // Each land point casts 18 units down, from 3 above its surface
                                // spot, on mask 8704. A miss, a hit more than 0.3 + landOffset
                                // below the radius, or ground deeper than the water surface (mask
                                // 16) by over 0.27 + landOffset gives NeedGround, the last two
                                // unless water building is allowed.
                                for (int i3 = 0; i3 < buildPreview.desc.landPoints.Length; i3++) {
                                    Vector3 vector14 = buildPreview.desc.landPoints[i3];
                                    vector14.y = 0f;
                                    Vector3 p = vector2 + quaternion * vector14;
                                    Vector3 normalized2 = p.normalized;
                                    p += normalized2 * 3f;
                                    Vector3 direction = -normalized2;
                                    float num55 = 0f;
                                    float num56 = 0f;
                                    // On gas planets the probe start is lowered by 2.5% of the
                                    // radius, matching the lift in DeterminePreviews.
                                    if (flag) {
                                        Vector3 b2 = cursorTarget.normalized * this.planet.realRadius * 0.025f;
                                        p -= b2;
                                    }
                                    if (Physics.Raycast(new Ray(p, direction), out raycastHit, 18f, 8704, QueryTriggerInteraction.Collide)) {
                                        if (!flag11) {
                                            num55 = raycastHit.distance;
                                            Vector3 point = raycastHit.point;
                                            if (point.magnitude - this.factory.planet.realRadius < -0.3f - landOffset) {
                                                buildPreview.condition = EBuildCondition.NeedGround;
                                                break;
                                            }
                                        }
                                    } else {
                                        buildPreview.condition = EBuildCondition.NeedGround;
                                        break;
                                    }
                                    if (Physics.Raycast(new Ray(p, direction), out raycastHit, 20f, 16, QueryTriggerInteraction.Collide)) {
                                        num56 = raycastHit.distance;
                                    } else {
                                        num56 = 1000f;
                                    }
                                    if (!flag11 && num55 - num56 > 0.27f + landOffset) {
                                        buildPreview.condition = EBuildCondition.NeedGround;
                                    }
                                }
                                // Each water point needs the planet's water type and must find
                                // water within 5 units at waterHeight. The ground there must lie
                                // more than 0.27 below the water. Geothermal plants report the
                                // failure as NeedGeothermalResource.
                                for (int i4 = 0; i4 < buildPreview.desc.waterPoints.Length; i4++) {
                                    bool flag13 = false;
                                    for (int i5 = 0; i5 < buildPreview.desc.waterTypes.Length; i5++) {
                                        if (this.factory.planet.waterItemId == buildPreview.desc.waterTypes[i5]) {
                                            flag13 = true;
                                            break;
                                        }
                                    }
                                    if (!flag13) {
                                        buildPreview.condition = (buildPreview.desc.geothermal ? EBuildCondition.NeedGeothermalResource : EBuildCondition.NeedWater);
                                    } else {
                                        Vector3 vector15 = buildPreview.desc.waterPoints[i4];
                                        vector15.y = this.planet.waterHeight;
                                        Vector3 vector16 = vector2 + quaternion * vector15;
                                        Vector3 normalized3 = vector16.normalized;
                                        vector16 += normalized3 * 3f;
                                        Vector3 direction2 = -normalized3;
                                        float num57 = 0f;
                                        float num58 = 0f;
                                        if (Physics.Raycast(new Ray(vector16, direction2), out raycastHit, 5f, 8704, QueryTriggerInteraction.Collide)) {
                                            num57 = raycastHit.distance;
                                        } else {
                                            num57 = 1000f;
                                        }
                                        if (Physics.Raycast(new Ray(vector16, direction2), out raycastHit, 5f, 16, QueryTriggerInteraction.Collide)) {
                                            num58 = raycastHit.distance;
                                        } else {
                                            buildPreview.condition = (buildPreview.desc.geothermal ? EBuildCondition.NeedGeothermalResource : EBuildCondition.NeedWater);
                                            break;
                                        }
                                        if (num57 - num58 <= 0.27f) {
                                            buildPreview.condition = (buildPreview.desc.geothermal ? EBuildCondition.NeedGeothermalResource : EBuildCondition.NeedWater);
                                        }
                                    }
                                }
                            }
                        }
                        // Geothermal plants snap to the first ruin with model index 406 within 10
                        // units, moving the preview and pose onto it. A generator or prebuild
                        // already using that ruin gives Collide, otherwise the condition is set to
                        // Ok, replacing any earlier result.
                        if (buildPreview.desc.geothermal)
                        {
                            Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
                            Vector3 vector17 = vector2;
                            int ruinsInAreaNonAlloc = actionBuild.nearcdLogic.GetRuinsInAreaNonAlloc(vector17, 10f, BuildTool._tmp_ids);
                            RuinData[] ruinPool = this.factory.ruinPool;
                            Vector3 vector18 = vector17;
                            int num59 = 0;
                            for (int ruinIndex = 0; ruinIndex < ruinsInAreaNonAlloc; ruinIndex++)
                            {
                                if (BuildTool._tmp_ids[ruinIndex] != 0 && ruinPool[BuildTool._tmp_ids[ruinIndex]].id == BuildTool._tmp_ids[ruinIndex] && ruinPool[BuildTool._tmp_ids[ruinIndex]].modelIndex == 406)
                                {
                                    num59 = ruinPool[BuildTool._tmp_ids[ruinIndex]].id;
                                    vector18 = ruinPool[num59].pos;
                                    bool flag14 = false;
                                    PowerGeneratorComponent[] genPool2 = this.factory.powerSystem.genPool;
                                    int genCursor = this.factory.powerSystem.genCursor;
                                    for (int j = 1; j < genCursor; j++)
                                    {
                                        ref PowerGeneratorComponent ptr2 = ref genPool2[j];
                                        if (ptr2.id == j && ptr2.geothermal && ptr2.baseRuinId == num59)
                                        {
                                            flag14 = true;
                                            break;
                                        }
                                    }
                                    PrebuildData[] prebuildPool = this.factory.prebuildPool;
                                    int prebuildCursor = this.factory.prebuildCursor;
                                    for (int j = 1; j < prebuildCursor; j++)
                                    {
                                        ref PrebuildData ptr3 = ref prebuildPool[j];
                                        if (ptr3.id == j && PlanetFactory.PrefabDescByModelIndex[(int)ptr3.modelIndex].geothermal && ptr3.parameters[0] == num59)
                                        {
                                            flag14 = true;
                                            break;
                                        }
                                    }
                                    Vector3 vector19 = buildPreview.lpos = buildPreview.lpos2 = (vector2 = (pose.position = this.factory.planet.aux.Snap(vector18, true)));
                                    pose.rotation = quaternion = (buildPreview.lrot2 = (buildPreview.lrot = Maths.SphericalRotation(vector19, this.yaw)));
                                    forward = pose.forward;
                                    up = pose.up;
                                    if (flag14)
                                    {
                                        buildPreview.condition = EBuildCondition.Collide;
                                        break;
                                    }
                                    buildPreview.condition = EBuildCondition.Ok;
                                    break;
                                }
                            }
                            // parameters[0] holds the chosen ruin id, or 0 when none was found.
                            // CreatePrebuilds uses it to remove an enemy base on that ruin.
                            if (buildPreview.paramCount == 0)
                            {
                                buildPreview.parameters = new int[1];
                                buildPreview.paramCount = 1;
                            }
                            if (buildPreview.paramCount > 0)
                            {
                                buildPreview.parameters[0] = num59;
                            }
                            Array.Clear(BuildTool._tmp_ids, 0, BuildTool._tmp_ids.Length);
                        }
                        if (buildPreview.desc.isInserter && buildPreview.condition == EBuildCondition.Ok)
                        {
                            // Checks inserter reach. The grid reference point is the non-belt end
                            // when only one end is a belt, and otherwise the midpoint of the two
                            // connected objects. The span length and the number of grid segments
                            // crossed must both lie within limits that depend on how many ends are
                            // belts.
                            bool flag21 = base.ObjectIsBelt(buildPreview.inputObjId) || (buildPreview.input != null && buildPreview.input.desc.isBelt);
                            bool flag22 = base.ObjectIsBelt(buildPreview.outputObjId) || (buildPreview.output != null && buildPreview.output.desc.isBelt);
                            Vector3 vector21;
                            Vector3 b3;
                            if (buildPreview.output != null)
                            {
                                vector21 = buildPreview.output.lpos;
                            }
                            else
                            {
                                vector21 = GetObjectPose(buildPreview.outputObjId).position;
                            }
                            if (buildPreview.input != null)
                            {
                                b3 = buildPreview.input.lpos;
                            }
                            else
                            {
                                b3 = GetObjectPose(buildPreview.inputObjId).position;
                            }
                            Vector3 vector23;
                            if (flag21 && !flag22)
                            {
                                vector23 = vector21;
                            }
                            else if (!flag21 && flag22)
                            {
                                vector23 = b3;
                            }
                            else
                            {
                                vector23 = (vector21 + b3) * 0.5f;
                            }
                            float num64 = actionBuild.planetAux.mainGrid.CalcSegmentsAcross(vector23, buildPreview.lpos, buildPreview.lpos2);
                            float num65 = num64;
                            float magnitude = vector5.magnitude;
                            float num67 = 5.5f;
                            float num68 = 0.6f;
                            float num69 = 3.499f;
                            float num70 = 0.88f;
                            // Limits: with two belt ends, length 0.4..5 and segments 0.80..3.2;
                            // with no belt end, 0.9..7.5 and 1.451..3.799; otherwise 0.6..5.5 and
                            // 0.88..3.499.
                            if (flag21 && flag22)
                            {
                                num68 = 0.4f;
                                num67 = 5f;
                                num69 = 3.2f;
                                num70 = 0.80f;
                            }
                            else if (!flag21 && !flag22)
                            {
                                num68 = 0.9f;
                                num67 = 7.5f;
                                num69 = 3.799f;
                                num70 = 1.451f;
                                num65 -= 0.3f;
                            }
                            if (magnitude > num67)
                            {
                                buildPreview.condition = EBuildCondition.TooFar;
                            }
                            else if (magnitude < num68)
                            {
                                buildPreview.condition = EBuildCondition.TooClose;
                            }
                            else if (num64 > num69)
                            {
                                buildPreview.condition = EBuildCondition.TooFar;
                            }
                            else if (num64 < num70)
                            {
                                buildPreview.condition = EBuildCondition.TooClose;
                            }
                            else
                            {
                                // The stored length is the segment count clamped to 1..3 and
                                // rounded. With no belt end it is first reduced by 0.3, so 2.6
                                // segments become 2.3 and store 2.
                                int oneParameter = Mathf.RoundToInt(Mathf.Clamp(num65, 1f, 3f));
                                buildPreview.SetOneParameter(oneParameter);
                            }
                        }
                    }
                }
            }
        }
        bool result = true;
        // The first preview that is neither Ok nor NeedConn decides the cursor text and a -1
        // state. For a vertical height failure below the cap, an upgrade hint is appended.
        for (int i6 = 0; i6 < this.buildPreviews.Count; i6++)
        {
            BuildPreview buildPreview3 = this.buildPreviews[i6];
            if (buildPreview3.condition != EBuildCondition.Ok)
            {
                if (buildPreview3.condition != EBuildCondition.NeedConn)
                {
                    result = false;
                    actionBuild.model.cursorState = -1;
                    actionBuild.model.cursorText = buildPreview3.conditionText;
                    if (buildPreview3.condition != EBuildCondition.OutOfVerticalConstructionHeight || labFullWarning)
                    {
                        break;
                    }
                    actionBuild.model.cursorText += Localization.Translate("垂直建造可升级");
                    break;
                }
            }
        }
        if (result)
        {
            actionBuild.model.cursorState = 0;
            // On success the text notes the dot count when it is above 1. The list is known to be
            // non-empty here because of the early return.
            string text3 = (this.dotCount > 1) ? ("    (" + this.dotCount + ")") : ("");
            actionBuild.model.cursorText = Localization.Translate("点击鼠标建造") + text3;
            // A single geothermal preview also shows its strength as a percentage. A field
            // generator preview shows the current generator count out of 80.
            if (this.buildPreviews.Count == 1 && this.buildPreviews[0].desc.geothermal) {
                int num71 = (this.buildPreviews[0].paramCount != 0) ? this.buildPreviews[0].parameters[0] : 0;
                float num72 = this.factory.powerSystem.CalculateGeothermalStrenth(this.buildPreviews[0].lpos, this.buildPreviews[0].lrot, num71);
                BuildModel buildModel = actionBuild.model;
                buildModel.cursorText += "\r\n" + Localization.Translate("地热") + ":" + (num72 * 100f).ToString("0") + "%";
            } else if (this.buildPreviews[0].desc.isFieldGenerator) {
                int num73 = this.factory.defenseSystem.fieldGenerators.count;
                PrebuildData[] prebuildPool = this.factory.prebuildPool;
                for (int num71 = 0; num71 < this.factory.prebuildCursor; num71++) {
                    PrebuildData prebuildData4 = prebuildPool[num71];
                    if (prebuildData4.id != 0 && PlanetFactory.PrefabDescByModelIndex[(int)prebuildData4.modelIndex].isFieldGenerator) {
                        num73++;
                    }
                }
                BuildModel buildModel2 = actionBuild.model;
                buildModel2.cursorText += string.Format("\r\n{0} / {1}", num73, 80);
            }
        }
        if(!result && !VFInput.onGUI)
        {
            UICursor.SetCursor(ECursor.Ban);
        }
        return result;
    }
    public bool ConfirmOperation(bool condition) {
        // On release the press ends and the condition is returned, but only if this tick still saw
        // stage 1. Losing the held input without a release event resets the stage as well, so a
        // press cannot stay stuck.
        if (VFInput._buildConfirm.onUp)
        {
            controller.cmd.stage = 0;
            isDragging = false;
            if (waitForConfirm)
            {
                return condition;
            }
        }
        if (!VFInput._buildConfirm.pressing)
        {
            controller.cmd.stage = 0;
            isDragging = false;
        }
        return false;
    }

    public void CreatePrebuilds() {
        // Works in phases: create new prebuilds, clear enemy bases off used geothermal ruins,
        // handle covered objects, handle reconstructions, play sounds, then write connections.
        // Connections come last because a preview's objId is only known once every other phase has
        // run.
        foreach (BuildPreview buildPreview in this.buildPreviews) {
            if (buildPreview.condition == EBuildCondition.Ok && buildPreview.coverObjId == 0) {
                // Connection nodes are given yaw 0 regardless of the preview's rotation.
                if (buildPreview.isConnNode) {
                    buildPreview.lrot = Maths.SphericalRotation(buildPreview.lpos, 0f);
                }
                PrebuildData prebuildData = new PrebuildData();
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
                for (int num = 0; num < buildPreview.paramCount; num++) {
                    prebuildData.parameters[num] = buildPreview.parameters[num];
                }
                // 优先使用手中物品，然后才是背包物品
                int itemId = buildPreview.item.ID;
                int num2;
                int num3;
                // The code treats num2 other than 1 after the take as not enough items.
                if (this.player.inhandItemId == itemId && this.player.inhandItemCount > 0)
                {
                    num2 = 1;
                    this.player.UseHandItems(num2, out num3);
                }
                else
                {
                    num2 = 1;
                    this.player.package.TakeTailItems(ref itemId, ref num2, out num3, false);
                }

                if (num2 == 1) {
                    // Prebuild ids are stored negated, the same signed convention as cast object
                    // ids.
                    buildPreview.objId = -this.factory.AddPrebuildDataWithComponents(prebuildData);
                } else {
                    Assert.CannotBeReached();
                    UIRealtimeTip.Popup(Localization.Translate("物品不足"), true, 1);
                }
            }
        }
        foreach (BuildPreview buildPreview in this.buildPreviews) {
            // When a geothermal plant is placed on a ruin, the enemy base sitting on that ruin is
            // removed and the scenario is notified.
            if (buildPreview.desc.geothermal && buildPreview.paramCount != 0) {
                int num = buildPreview.parameters[0];
                if (num != 0) {
                    DFGBaseComponent[] buffer = this.factory.enemySystem.bases.buffer;
                    int cursor = this.factory.enemySystem.bases.cursor;
                    for (int i = 1; i < cursor; i++) {
                        DFGBaseComponent dfgbaseComponent = buffer[i];
                        if (dfgbaseComponent != null && dfgbaseComponent.id == i && dfgbaseComponent.ruinId == num) {
                            this.factory.enemySystem.RemoveBase(dfgbaseComponent.id, false);
                            GameMain.gameScenario.NotifyOnRemovePit();
                            break;
                        }
                    }
                }
            }
        }
        bool flag = false;
        int num4 = 0;
        foreach (BuildPreview buildPreview2 in this.buildPreviews) {
            // Covered objects that are not being reconstructed are upgraded first if marked for
            // replacement. The preview's settings are then pasted onto them, and entities are
            // refilled when needed.
            if (buildPreview2.coverObjId != 0 && !buildPreview2.willReconstructCover) {
                if (buildPreview2.willRemoveCover) {
                    int num3 = 0;
                    if (this.actionBuild.DoUpgradeObject(buildPreview2.coverObjId, buildPreview2.item.Grade, 0, out num3)) {
                        num4++;
                    }
                    // An out value of 1 from the upgrade marks a shortage, which triggers the
                    // error sound and tip below.
                    if (num3 == 1) {
                        flag = true;
                    }
                    this.factory.planet.physics.SetPlanetPhysicsColliderDirty();
                }
                BuildingParameters buildingParameters = default(BuildingParameters);
                buildingParameters.CopyFromBuildPreview(buildPreview2);
                if (buildingParameters.PasteToFactoryObject(buildPreview2.coverObjId, this.factory)) {
                    if (buildPreview2.coverObjId > 0) {
                        this.factory.EntityAutoReplenishIfNeeded(buildPreview2.coverObjId, Vector2.zero, false);
                    }
                    num4++;
                }
                buildPreview2.objId = buildPreview2.coverObjId;
            }
        }
        foreach (BuildPreview buildPreview2 in this.buildPreviews) {
            // Reconstruction covers are upgraded the same way. Prebuild covers, with negative ids,
            // then finish their reconstruction.
            if (buildPreview2.coverObjId != 0 && buildPreview2.willReconstructCover) {
                if (buildPreview2.willRemoveCover) {
                    int num3 = 0;
                    if (this.actionBuild.DoUpgradeObject(buildPreview2.coverObjId, buildPreview2.item.Grade, 0, out num3)) {
                        num4++;
                    }
                    if (num3 == 1) {
                        flag = true;
                    }
                    this.factory.planet.physics.SetPlanetPhysicsColliderDirty();
                }
                if (buildPreview2.coverObjId < 0) {
                    this.factory.ReconstructTargetFinally(-buildPreview2.coverObjId);
                }
                buildPreview2.objId = buildPreview2.coverObjId;
            }
        }
        if (num4 > 0) {
            VFAudio.Create("ui-click-2", null, Vector3.zero, true, 7, -1, -1L);
        }
        if (flag) {
            VFAudio.Create("ui-error", null, Vector3.zero, true, 5, -1, -1L);
            UIRealtimeTip.Popup(Localization.Translate("升级物品不足"), false, 0);
        }
        foreach (BuildPreview buildPreview2 in this.buildPreviews) {
            if (buildPreview2.condition == EBuildCondition.Ok && buildPreview2.objId != 0) {
                // Explicit object ids win over preview references. Outputs are written from this
                // object's outputFromSlot and inputs into its inputToSlot.
                if (buildPreview2.outputObjId != 0) {
                    this.factory.WriteObjectConn(buildPreview2.objId, buildPreview2.outputFromSlot, true, buildPreview2.outputObjId, buildPreview2.outputToSlot);
                } else if (buildPreview2.output != null) {
                    this.factory.WriteObjectConn(buildPreview2.objId, buildPreview2.outputFromSlot, true, buildPreview2.output.objId, buildPreview2.outputToSlot);
                }
                if (buildPreview2.inputObjId != 0) {
                    this.factory.WriteObjectConn(buildPreview2.objId, buildPreview2.inputToSlot, false, buildPreview2.inputObjId, buildPreview2.inputFromSlot);
                } else if (buildPreview2.input != null) {
                    this.factory.WriteObjectConn(buildPreview2.objId, buildPreview2.inputToSlot, false, buildPreview2.input.objId, buildPreview2.inputFromSlot);
                }
            }
        }
        // Unless stacking, the build target moves to the snapped ground point when auto-move is
        // on.
        if (!this.multiLevelCovering && PlayerController.buildTargetAutoMove) {
            this.actionBuild.buildTargetPositionWanted = this.castGroundPosSnapped;
        }
        foreach (BuildPreview buildPreview2 in this.buildPreviews) {
            if (buildPreview2.desc.isStorage && !buildPreview2.desc.isBattleBase) {
                this.factory.transport.RefreshDispenserOnStoragePrebuildBuild(buildPreview2.objId);
            }
        }
        GC.Collect();
    }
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
    public override void UpdatePreviewModelConditions(BuildModel model)
    {
        foreach (BuildPreview buildPreview in this.buildPreviews)
        {
            if (buildPreview.previewIndex >= 0)
            {
                Pose pose = model.SetPreviewModelPose(buildPreview);
                if (buildPreview.item.prefabDesc.isInserter)
                {
                    // An end flag is set when the end is attached to a preview, or to an object
                    // that is not a belt.
                    bool flag = buildPreview.input != null || (buildPreview.inputObjId != 0 && !base.ObjectIsBelt(buildPreview.inputObjId));
                    bool flag2 = buildPreview.output != null || (buildPreview.outputObjId != 0 && !base.ObjectIsBelt(buildPreview.outputObjId));
                    Quaternion quaternion = pose.rotation;
                    // Negating only w of a unit quaternion gives the inverse rotation, so the end
                    // positions and rotations passed to the shader are relative to the model.
                    quaternion.w = -quaternion.w;
                    Material material = Configs.builtin.previewErrorMat_Inserter;
                    if (buildPreview.condition == EBuildCondition.Ok)
                    {
                        material = Configs.builtin.previewOkMat_Inserter;
                    }
                    else if (buildPreview.condition == EBuildCondition.NeedConn)
                    {
                        material = Configs.builtin.previewIgnoreMat_Inserter;
                    }
                    Material material2 = model.SetPreviewModelMaterial(buildPreview.previewIndex, material);
                    material2.SetVector("_Position1", Vector3BoolToVector4(quaternion * (buildPreview.lpos - pose.position), flag));
                    material2.SetVector("_Position2", Vector3BoolToVector4(quaternion * (buildPreview.lpos2 - pose.position), flag2));
                    material2.SetVector("_Rotation1", QuaternionToVector4(quaternion * buildPreview.lrot));
                    material2.SetVector("_Rotation2", QuaternionToVector4(quaternion * buildPreview.lrot2));
                }
                else
                {
                    model.SetPreviewModelMaterial(buildPreview.previewIndex, (buildPreview.condition == EBuildCondition.Ok) ? Configs.builtin.previewOkMat : Configs.builtin.previewErrorMat);
                }
            }
        }
    }
    public override void UpdateGizmos(BuildModel model)
    {
        base.UpdateGizmos(model);
        int num = 1;
        List<BuildPreview> templatePreviews = actionBuild.templatePreviews;
        if (templatePreviews.Count > 0)
        {
            num = templatePreviews.Count;
        }
        int num2 = this.buildPreviews.Count - num;
        if (num2 < 0)
        {
            num2 = 0;
        }
        BuildPreview buildPreview = (this.buildPreviews.Count > 0) ? this.buildPreviews[num2] : null;
        if (buildPreview != null)
        {
            if (buildPreview.desc.minerType == EMinerType.Vein)
            {
                model.previewGizmoOn = true;
                int num3 = 0;
                long num4 = 0L;
                if(buildPreview.desc.isVeinCollector)
                {
                    // Collector parameters begin with 2048 reserved entries, so summing starts
                    // after them.
                    for (int i = 2048; buildPreview.parameters != null && i < buildPreview.paramCount; i++)
                    {
                        VeinData veinData = this.factory.veinPool[buildPreview.parameters[i]];
                        if (num3 == 0)
                        {
                            num3 = veinData.productId;
                        }
                        num4 += (long)veinData.amount;
                    }
                } else
                {
                    for (int i = 0; buildPreview.parameters != null && i < buildPreview.paramCount; i++)
                    {
                        VeinData veinData = this.factory.veinPool[buildPreview.parameters[i]];
                        if (num3 == 0)
                        {
                            num3 = veinData.productId;
                        }
                        num4 += (long)veinData.amount;
                    }
                }
                // With infinite resources the total is divided by 1e9 with rounding, so 1.5e9
                // shows as 2.
                if (GameMain.data.gameDesc.isInfiniteResource)
                {
                    num4 = (num4 + 500000000L) / 1000000000L;
                }
                if (num3 > 0 && num4 > 0)
                {
                    UIResourceTip.Show(buildPreview.lpos + Maths.Up(buildPreview.lrot) * 3f, num3, num4, 0f);
                }
            }
            if ((buildPreview.desc.portPoses != null && buildPreview.desc.portPoses.Length != 0) || (buildPreview.desc.slotPoses != null && buildPreview.desc.slotPoses.Length != 0))
            {
                model.previewGizmoOn = true;
            }
        }
    }

    public override void NotifyBuilt(int preObjId, int postObjId) {
        // Follows the stacked-on object when it turns from prebuild into entity, keeping
        // castObjectId valid.
        base.NotifyBuilt(preObjId, postObjId);
        if (this.castObjectId == preObjId) {
            this.castObjectId = postObjId;
        }
    }

    public override void NotifyDismantled(int objId) {
        // Forgets the stacked-on object once it is dismantled.
        base.NotifyDismantled(objId);
        if (this.castObjectId == objId) {
            this.castObjectId = 0;
        }
    }

    public override void NotifyKilled(int preObjId, int postObjId) {
        // Follows the stacked-on object when a kill replaces its id.
        base.NotifyKilled(preObjId, postObjId);
        if (this.castObjectId == preObjId) {
            this.castObjectId = postObjId;
        }
    }

    public override void EscLogic() {
        // Cancel inputs are consumed. With no press in progress the hand is emptied and the tool
        // closes; during a press only the press is cancelled.
        bool hasDowned = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey;
        bool condition = !VFInput.onGUI && VFInput.inScreen;
        if (!VFInput._godModeMechaMove && hasDowned && condition)
        {
            VFInput.UseBuildKey();
            VFInput.UseEscape();
            VFInput.UseMouseRight();
            if (controller.cmd.stage == 0)
            {
                player.SetHandItems(0, 0, 0);
                _Close();
                return;
            }
            controller.cmd.stage = 0;
        }
    }


    /// <summary>
    /// Raw ground hit point from the latest cast. It is zero when nothing was hit.
    /// </summary>
    public Vector3 castGroundPos = Vector3.zero;

    /// <summary>
    /// Grid-snapped (or free-placed) ground point used for dots and auto-move.
    /// </summary>
    public Vector3 castGroundPosSnapped = Vector3.zero;

    /// <summary>
    /// Snapped point where the current press began. Its distance from the centre fixes the drag
    /// height.
    /// </summary>
    public Vector3 startGroundPosSnapped = Vector3.zero;

    /// <summary>
    /// Direction of tab gap cycling: up while true, down while false.
    /// </summary>
    public bool tabgapDir = true;

    /// <summary>
    /// Four zero-offset poses facing 0, 90, 180 and −90 degrees, so MatchInserter can attach an
    /// inserter to a belt from any side.
    /// </summary>
    private Pose[] belt_slots = new Pose[]
    {
        new Pose
        {
            position = new Vector3(0f, 0f, 0f),
            rotation = Quaternion.identity
        },
        new Pose
        {
            position = new Vector3(0f, 0f, 0f),
            rotation = Quaternion.Euler(0f, 90f, 0f)
        },
        new Pose
        {
            position = new Vector3(0f, 0f, 0f),
            rotation = Quaternion.Euler(0f, 180f, 0f)
        },
        new Pose
        {
            position = new Vector3(0f, 0f, 0f),
            rotation = Quaternion.Euler(0f, -90f, 0f)
        }
    };
}
