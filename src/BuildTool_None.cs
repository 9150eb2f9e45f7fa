/*
 * Each tick, while no blueprint mode is active and the command mode is 0, this tool finds what the
 * mouse points at and writes the result into controller.cmd. UpdateRaycast clears all cursor
 * fields and then casts the mouse ray to find a snapped ground point. It then picks one hovered
 * entity or prebuild from the controller's shared raycast list, giving monitors, inserters and
 * belts a small distance bonus. A picked object replaces the ground point as the cursor target.
 * _OnClose clears the same fields so no stale hover is left when the tool closes.
 */
using UnityEngine;

public class BuildTool_None : BuildTool
{
    public bool castTerrain = false;
    public bool castPlatform = false;
    public bool castGround = false;
    public Vector3 castGroundPos = Vector3.zero;
    public Vector3 castGroundPosSnapped = Vector3.zero;
    public bool castObject = false;
    public int castObjectId = 0;
    public Vector3 castObjectPos = Vector3.zero;
    public bool cursorValid = false;
    public Vector3 cursorTarget = Vector3.zero;

    protected override void _OnClose()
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
    }

    protected override void _OnTick(long time)
    {
        UpdateRaycast();
        UpdateCollidersForCursor();
    }

    public override bool DetermineActive()
    {
        return actionBuild.blueprintMode == EBlueprintMode.None && controller.cmd.mode == 0;
    }

    public void UpdateRaycast()
    {
        // Everything is reset first, so a tick with the GUI under the mouse, the mouse off-screen
        // or the window unfocused reports no cursor (state 0, target zero).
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

        if (!VFInput.onGUI && VFInput.inScreen && Application.isFocused)
        {
            RaycastHit raycastHit;

            int searchLayers = (1 << 13) | (1 << 9) | (1 << 4);

            castGround = Physics.Raycast(mouseRay, out raycastHit, 400f, searchLayers, QueryTriggerInteraction.Collide);
            if (!castGround)
            {
                // Fallback pass: casts over the first 200 units of the mouse ray in reverse,
                // starting from its far end and pointing back toward its origin.
                castGround = Physics.Raycast(new Ray(mouseRay.GetPoint(200f), -mouseRay.direction), out raycastHit, 200f, searchLayers, QueryTriggerInteraction.Collide);
            }
            if (castGround)
            {
                Layer layer = (Layer)raycastHit.collider.gameObject.layer;
                castTerrain = ((layer == Layer.Terrain) || (layer == Layer.Water));
                castPlatform = layer == Layer.Platform;
                // Target and test get the raw hit point here; the next line overwrites test with
                // the snapped point.
                castGroundPos = controller.cmd.test = controller.cmd.target = raycastHit.point;
                castGroundPosSnapped = controller.cmd.test = actionBuild.planetAux.Snap(castGroundPos, castTerrain);

                Vector3 normalized = castGroundPosSnapped.normalized;
                // Drops a 20-unit ray onto the snapped point from 10 units out, along the
                // direction from the world origin, so test sits at the surface height under the
                // snapped position; if it misses, test keeps the snapped point.
                if (Physics.Raycast(new Ray(castGroundPosSnapped + (normalized * 10f), -normalized), out raycastHit, 20f, searchLayers, QueryTriggerInteraction.Collide))
                {
                    controller.cmd.test = raycastHit.point;
                }
                cursorTarget = castGroundPosSnapped;
                cursorValid = true;
            }

            int castCount = controller.cmd.raycast.castAllCount;
            RaycastData[] castAll = controller.cmd.raycast.castAll;
            int monitorId = 0;
            int inserterId = 0;
            int beltId = 0;
            int anyId = 0;
            float monitorDist = float.MaxValue;
            float inserterDist = float.MaxValue;
            float beltDist = float.MaxValue;
            float anyDist = float.MaxValue;
            for (int i = 0; i < castCount; i++)
            {
                if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                {
                    // Prebuild ids are stored negated, so a negative id marks a prebuild. Each
                    // loop keeps the first match in castAll order, not the nearest one found by
                    // comparing distances.
                    int entityTypeId = castAll[i].objType == EObjectType.Entity ? castAll[i].objId : -castAll[i].objId;
                    PrefabDesc prefabDesc = GetPrefabDesc(entityTypeId);
                    if (prefabDesc != null && prefabDesc.isMonitor)
                    {
                        monitorId = entityTypeId;
                        monitorDist = castAll[i].rch.dist;
                        break;
                    }
                }
            }
            for (int i = 0; i < castCount; i++)
            {
                if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                {
                    int entityTypeId = castAll[i].objType == EObjectType.Entity ? castAll[i].objId : -castAll[i].objId;
                    if (ObjectIsInserter(entityTypeId))
                    {
                        inserterId = entityTypeId;
                        inserterDist = castAll[i].rch.dist;
                        break;
                    }
                }
            }
            for (int i = 0; i < castCount; i++)
            {
                if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                {
                    int entityTypeId = castAll[i].objType == EObjectType.Entity ? castAll[i].objId : -castAll[i].objId;
                    if (ObjectIsBelt(entityTypeId))
                    {
                        beltId = entityTypeId;
                        beltDist = castAll[i].rch.dist;
                        break;
                    }
                }
            }
            for (int i = 0; i < castCount; i++)
            {
                if (castAll[i].objType == EObjectType.Entity || castAll[i].objType == EObjectType.Prebuild)
                {
                    int entityTypeId = castAll[i].objType == EObjectType.Entity ? castAll[i].objId : -castAll[i].objId;
                    anyId = entityTypeId;
                    anyDist = castAll[i].rch.dist;
                    break;
                }
            }
            // Only entities (positive ids) get the 2-unit bonus; prebuilds keep their raw
            // distance. Example: an inserter entity at 5.0 and a nearer object at 4.0 give
            // inserterDist 3.0, so the inserter wins.
            if (monitorId > 0) { monitorDist -= 2f; }
            if (inserterId > 0) { inserterDist -= 2f; }
            if (beltId > 0) { beltDist -= 2f; }
            // Comparisons are strict, and the checks run in the order inserter, monitor, belt. On
            // a tie, such as a prebuild inserter that is also the first hit (equal unbiased
            // distances), selection falls through to anyId.
            if (inserterId != 0 && inserterDist < monitorDist && inserterDist < anyDist && inserterDist < beltDist)
            {
                castObject = true;
                castObjectId = inserterId;
                castObjectPos = GetObjectPose(inserterId).position;
            }
            else if (monitorId != 0 && monitorDist < inserterDist && monitorDist < anyDist && monitorDist < beltDist)
            {
                castObject = true;
                castObjectId = monitorId;
                castObjectPos = GetObjectPose(monitorId).position;
            }
            else if (beltId != 0 && beltDist < inserterDist && beltDist < anyDist && beltDist < monitorDist)
            {
                castObject = true;
                castObjectId = beltId;
                castObjectPos = GetObjectPose(beltId).position;
            }
            else if (anyId != 0)
            {
                castObject = true;
                castObjectId = anyId;
                castObjectPos = GetObjectPose(anyId).position;
            }
        }

        // A hovered object takes priority over the ground point for both the cursor target and
        // test.
        if (castObject)
        {
            cursorTarget = castObjectPos;
            controller.cmd.test = castObjectPos;
            cursorValid = true;
        }

        // state is 1 only when a ground hit or an object was found.
        controller.cmd.state = cursorValid ? 1 : 0;
        controller.cmd.target = cursorValid ? cursorTarget : Vector3.zero;
    }
}
