/*
 * Draws range circles on the local planet for defense buildings: a turret's minimum and maximum
 * attack radius, a battle base's construction and pick range, and a beacon's signal radius. Each
 * _OnUpdate resets areaCount and then draws for three sources: the object under the raycast, the
 * inspected entity, and each build preview in Ok condition from the active tool outside blueprint
 * mode. Draw reuses pooled MeshRenderers by index and instantiates a new one only when the pool
 * runs out. Cleanup hides every pooled renderer from areaCount onward, so each frame shows exactly
 * as many circles as there were Draw calls. _OnInit caches the player and controller actions,
 * which _OnUpdate dereferences.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDefenseGizmo : ManualBehaviour
{
    [SerializeField]
    public MeshRenderer areaGizmoPrefab;

    [SerializeField]
    public MeshRenderer areaGizmoPrefab2;

    [System.NonSerialized]
    public List<MeshRenderer> areas;

    private Player player;

    private PlayerController controller;

    private PlayerAction_Inspect actionInspect;

    private PlayerAction_Build actionBuild;

    /// <summary>
    /// Pool slots used so far in the current frame; it is also the index the next Draw writes to.
    /// </summary>
    private int areaCount;

    protected override void _OnCreate()
    {
        this.areas = new List<MeshRenderer>();
    }

    protected override void _OnDestroy()
    {
        this.areas.Clear();
        // Only the list's references are dropped here; this method does not destroy the
        // instantiated renderers.
        this.areas = null;
    }

    protected override bool _OnInit()
    {
        this.player = GameMain.mainPlayer;
        this.controller = this.player.controller;
        this.actionInspect = this.controller.actionInspect;
        this.actionBuild = this.controller.actionBuild;
        return true;
    }

    protected override void _OnFree()
    {
        this.player = null;
        this.controller = null;
        this.actionInspect = null;
        this.actionBuild = null;
        // With the count at zero, Cleanup hides every pooled renderer.
        this.areaCount = 0;
        this.Cleanup();
    }

    protected override void _OnUpdate()
    {
        this.areaCount = 0;
        PlanetData localPlanet = GameMain.localPlanet;
        // In pick mode nothing is drawn, and the Cleanup call at the end then hides all circles.
        if (localPlanet != null && localPlanet.factory != null && !this.player.controller.inPickMode)
        {
            PlanetFactory factory = localPlanet.factory;
            DefenseSystem defenseSystem = factory.defenseSystem;
            CommandState cmd = this.controller.cmd;
            if (cmd.raycast != null)
            {
                PrefabDesc prefabDesc = null;
                Vector3 zero = Vector3.zero;
                RaycastLogic raycast = cmd.raycast;
                // An entity hit takes precedence over a prebuild hit. With neither, prefabDesc
                // stays null and nothing is drawn.
                if (raycast.castEntity.modelIndex > 0)
                {
                    ModelProto modelProto = LDB.models.Select((int)raycast.castEntity.modelIndex);
                    prefabDesc = ((modelProto != null) ? modelProto.prefabDesc : null);
                    zero = raycast.castEntity.pos;
                }
                else if (raycast.castPrebuild.modelIndex > 0)
                {
                    ModelProto modelProto2 = LDB.models.Select((int)raycast.castPrebuild.modelIndex);
                    prefabDesc = ((modelProto2 != null) ? modelProto2.prefabDesc : null);
                    zero = raycast.castPrebuild.pos;
                }
                float realRadius = localPlanet.realRadius;
                // One prefab can pass several of these checks and get several circles, each using
                // its own pool slots.
                if (prefabDesc != null && prefabDesc.isTurret)
                {
                    this.DrawArea(zero, (float)prefabDesc.turretMinAttackRange, (float)prefabDesc.turretMaxAttackRange, realRadius, false);
                }
                if (prefabDesc != null && prefabDesc.isBattleBase)
                {
                    // Battle bases pass true so their outer ring uses the second prefab's
                    // material.
                    this.DrawArea(zero, (float)prefabDesc.constructionRange, prefabDesc.battleBasePickRange, realRadius, true);
                }
                if (prefabDesc != null && prefabDesc.beaconSignalRadius > 0f)
                {
                    this.DrawArea(zero, 0f, prefabDesc.beaconSignalRadius, realRadius, false);
                }
            }
            if (this.actionInspect.inspectType == 0 && this.actionInspect.inspectId > 0)
            {
                PrefabDesc prefabDesc2 = null;
                Vector3 zero2 = Vector3.zero;
                // The inspected entity is read straight from entityPool by inspectId, with no
                // check that the slot is still in use.
                EntityData entityData = factory.entityPool[this.actionInspect.inspectId];
                ModelProto modelProto3 = LDB.models.Select((int)entityData.modelIndex);
                prefabDesc2 = ((modelProto3 != null) ? modelProto3.prefabDesc : null);
                zero2 = entityData.pos;
                float realRadius2 = localPlanet.realRadius;
                if (prefabDesc2 != null && prefabDesc2.isTurret)
                {
                    this.DrawArea(zero2, (float)prefabDesc2.turretMinAttackRange, (float)prefabDesc2.turretMaxAttackRange, realRadius2, false);
                }
                if (prefabDesc2 != null && prefabDesc2.isBattleBase)
                {
                    this.DrawArea(zero2, (float)prefabDesc2.constructionRange, prefabDesc2.battleBasePickRange, realRadius2, true);
                }
                if (prefabDesc2 != null && prefabDesc2.beaconSignalRadius > 0f)
                {
                    this.DrawArea(zero2, 0f, prefabDesc2.beaconSignalRadius, realRadius2, false);
                }
            }
            BuildTool activeTool = this.actionBuild.activeTool;
            // Previews are drawn only outside blueprint mode, and only those whose condition is
            // Ok.
            if (activeTool != null && this.actionBuild.blueprintMode == EBlueprintMode.None)
            {
                for (int i = 0; i < activeTool.buildPreviews.Count; i++)
                {
                    BuildPreview buildPreview = activeTool.buildPreviews[i];
                    if (buildPreview.condition == EBuildCondition.Ok)
                    {
                        Vector3 lpos = buildPreview.lpos;
                        Quaternion lrot = buildPreview.lrot;
                        float realRadius3 = localPlanet.realRadius;
                        if (buildPreview.desc != null && buildPreview.desc.isTurret)
                        {
                            this.DrawArea(lpos, (float)buildPreview.desc.turretMinAttackRange, (float)buildPreview.desc.turretMaxAttackRange, realRadius3, false);
                        }
                        if (buildPreview.desc != null && buildPreview.desc.isBattleBase)
                        {
                            this.DrawArea(lpos, (float)buildPreview.desc.constructionRange, buildPreview.desc.battleBasePickRange, realRadius3, true);
                        }
                        if (buildPreview.desc != null && buildPreview.desc.beaconSignalRadius > 0f)
                        {
                            this.DrawArea(lpos, 0f, buildPreview.desc.beaconSignalRadius, realRadius3, false);
                        }
                    }
                }
            }
        }
        this.Cleanup();
    }

    /// <summary>
    /// The inner ring is drawn only when minRadius is positive, and always with the first prefab.
    /// The outer ring uses trslOutside. A turret with both radii therefore uses two pool slots.
    /// </summary>
    public void DrawArea(Vector3 center, float minRadius, float maxRadius, float planetRadius, bool trslOutside = false)
    {
        if (minRadius > 0f)
        {
            this.Draw(center, minRadius, planetRadius, false);
        }
        this.Draw(center, maxRadius, planetRadius, trslOutside);
    }

    /// <summary>
    /// Places one disc for a circle of the given radius on a sphere of planetRadius, growing the
    /// pool if needed and advancing areaCount.
    /// </summary>
    public void Draw(Vector3 center, float radius, float planetRadius, bool trsl = false)
    {
        if (this.areaCount >= this.areas.Count)
        {
            // The prefab is chosen when a new pooled object is created. A reused slot takes the
            // material of the prefab that matches trsl now.
            MeshRenderer meshRenderer = UnityEngine.Object.Instantiate<MeshRenderer>(trsl ? this.areaGizmoPrefab2 : this.areaGizmoPrefab, this.areaGizmoPrefab.transform.parent);
            this.areas.Add(meshRenderer);
        }
        // The material is set on every call because a reused slot may have been created from the
        // other prefab.
        this.areas[this.areaCount].sharedMaterial = (trsl ? this.areaGizmoPrefab2 : this.areaGizmoPrefab).sharedMaterial;
        // Diameter scale with 0.3 trimmed from the radius and clamped at zero; radius 40 gives
        // 39.7 * 2.008 ≈ 79.72.
        float num = Mathf.Max(0f, radius - 0.3f) * 2.008f;
        // Moves the disc inward along center's direction by planetRadius - sqrt(planetRadius² -
        // radius²), so its plane cuts the sphere at that radius around center. For 200 and 40 the
        // offset is 200 - 195.96 ≈ 4.04.
        this.areas[this.areaCount].transform.localPosition = center - center.normalized * (planetRadius - Mathf.Sqrt(planetRadius * planetRadius - radius * radius));
        // Points the object's forward axis along the direction from the planet center to center.
        this.areas[this.areaCount].transform.localRotation = Quaternion.LookRotation(center.normalized);
        this.areas[this.areaCount].transform.localScale = new Vector3(num, num, num);
        // SetActive is called only on inactive objects, so renderers already showing are left
        // alone.
        if (!this.areas[this.areaCount].gameObject.activeSelf)
        {
            this.areas[this.areaCount].gameObject.SetActive(true);
        }
        this.areaCount++;
    }

    private void Cleanup()
    {
        // Hides every pooled entry this frame did not use.
        for (int i = this.areaCount; i < this.areas.Count; i++)
        {
            this.areas[i].gameObject.SetActive(false);
        }
    }
}
