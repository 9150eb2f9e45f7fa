/*
 * Builds a hive showcase cutscene that lends the planet's orbit to the hive, spawns a fleet of
 * model-only enemies, and draws the local star at a custom position. The star is placed from
 * starPos, a point local to the hive, which is converted to global and then into the planet's
 * astro frame before UpdateUniversalPosition sets the star simulator's position, facing, size and
 * which renderers are enabled. This placement runs in _OnOpen and again in both _OnUpdate and
 * _OnLateUpdate, before the base call. _OnClose restores the saved orbit and removes the fleet
 * that CreateFleets recorded in removeList.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class CSE_HiveShowcase : CutsceneExecutor
{
    /// <summary>
    /// starPos is a position in the hive's astro frame where the star is drawn; starRot is an extra
    /// Euler rotation applied after the star faces along its position.
    /// </summary>
    [Header("Others")]
    public Vector3 starPos;
    public Vector3 starRot;
    
    public Transform fleetGroup;
    
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private EnemyDFHiveSystem hive;

    private AstroOrbitData originalOrbit;
    
    
    /// <summary>
    /// Eight escort offsets added to a base enemy's position; CreateFleets reads all eight entries.
    /// </summary>
    VectorLF3[] lancerOffset = new VectorLF3[]
    {
        new VectorLF3(450f, 200f, 0f),
        new VectorLF3(250f, 100f, 0f),
        new VectorLF3(155f, -100f, 200f),
        new VectorLF3(155f, -100f, -200f),
        new VectorLF3(-450f, 200f, 0f),
        new VectorLF3(-250f, 100f, 0f),
        new VectorLF3(-155f, -100f, 200f),
        new VectorLF3(-155f, -100f, -200f),
    };
    private List<int> removeList;

    protected override void _OnCreate()
    {
        base._OnCreate();
    }

    protected override void _OnDestroy()
    {
        base._OnDestroy();
    }

    protected override bool _OnInit()
    {
        base._OnInit();
        return true;
    }

    protected override void _OnFree()
    {
        base._OnFree();
    }

    protected override void _OnOpen()
    {
        base._OnOpen();
        this.sector = this.director.sector;
        this.star = this.director.localStar;
        this.planet = this.director.localPlanet;
        this.hive = this.director.hive;
        this.director.SetPlanetModelState(false);
        this.director.SetFactoryModelState(false);
        this.director.SetSpaceModelState(true);
        this.director.SetRenderShipTrash(false, false);
        this.sector.model.gpuiManager.disableRelays = true;
        this.sector.model.disableCarriers = true;
        
        
        // Saves the hive's orbit fields and replaces them with the planet's, so _OnClose can
        // restore them.
        this.originalOrbit = new AstroOrbitData();
        var hiveOrbit = this.hive.hiveAstroOrbit;
        this.originalOrbit.orbitRadius = hiveOrbit.orbitRadius;
        this.originalOrbit.orbitInclination = hiveOrbit.orbitInclination;
        this.originalOrbit.orbitLongitude = hiveOrbit.orbitLongitude;
        this.originalOrbit.orbitalPeriod = hiveOrbit.orbitalPeriod;
        this.originalOrbit.orbitPhase = hiveOrbit.orbitPhase;
        this.originalOrbit.runtimeOrbitPhase = hiveOrbit.runtimeOrbitPhase;
        this.originalOrbit.orbitRotation = hiveOrbit.orbitRotation;
        this.originalOrbit.orbitNormal = hiveOrbit.orbitNormal;
        hiveOrbit.orbitRadius = this.planet.orbitRadius;
        hiveOrbit.orbitInclination = this.planet.orbitInclination;
        hiveOrbit.orbitLongitude = this.planet.orbitLongitude;
        hiveOrbit.orbitalPeriod = this.planet.orbitalPeriod;
        hiveOrbit.orbitPhase = this.planet.orbitPhase;
        hiveOrbit.runtimeOrbitPhase = this.planet.runtimeOrbitPhase;
        // The rotation is rebuilt from the borrowed longitude and inclination, and the normal is
        // that rotation applied to (0,1,0).
        hiveOrbit.orbitRotation = Quaternion.AngleAxis(hiveOrbit.orbitLongitude, Vector3.up) * Quaternion.AngleAxis(hiveOrbit.orbitInclination, Vector3.forward);
        hiveOrbit.orbitNormal = Maths.QRotateLF(hiveOrbit.orbitRotation, new VectorLF3(0, 1, 0)).normalized;

        // Converts starPos from the hive's frame to global, then into the planet's frame, which is
        // the position UpdateUniversalPosition takes.
        sector.TransformFromAstro(this.hive.hiveAstroId, out var starGlobalPos, this.starPos);
        sector.InverseTransformToAstro(this.planet.astroId, starGlobalPos, out var starAstroPos);
        var simulator = GameMain.universeSimulator.LocalStarSimulator();
        UpdateUniversalPosition(simulator, starAstroPos, camPose.position, camPose.rotation);
        // Here starRot is multiplied onto whatever rotation UpdateUniversalPosition left, whereas
        // the update methods rebuild the rotation from scratch.
        simulator.transform.rotation *= Quaternion.Euler(starRot);
        
        CreateFleets();
        this.UpdateCameraPose();
    }

    protected override void _OnClose()
    {
        base._OnClose();
        this.director.SetRenderShipTrash(true, false);
        this.sector.model.gpuiManager.disableRelays = false;
        this.sector.model.disableCarriers = false;

        var hiveOrbit = this.hive.hiveAstroOrbit;
        hiveOrbit.orbitRadius = this.originalOrbit.orbitRadius;
        hiveOrbit.orbitInclination = this.originalOrbit.orbitInclination; 
        hiveOrbit.orbitLongitude = this.originalOrbit.orbitLongitude;
        hiveOrbit.orbitalPeriod = this.originalOrbit.orbitalPeriod;
        hiveOrbit.orbitPhase = this.originalOrbit.orbitPhase;
        hiveOrbit.runtimeOrbitPhase = this.originalOrbit.runtimeOrbitPhase;
        hiveOrbit.orbitRotation = this.originalOrbit.orbitRotation;
        hiveOrbit.orbitNormal = this.originalOrbit.orbitNormal;
        RemoveFleets();
    }

    protected override void _OnUpdate()
    {
        // Repeats the star placement every frame, before the base update, so the star follows the
        // hive and camera as they move.
        sector.TransformFromAstro(this.hive.hiveAstroId, out var starGlobalPos, this.starPos);
        sector.InverseTransformToAstro(this.planet.astroId, starGlobalPos, out var starAstroPos);
        var simulator = GameMain.universeSimulator.LocalStarSimulator();
        UpdateUniversalPosition(simulator, starAstroPos, camPose.position, camPose.rotation);
        // Faces the star along its direction from the planet's origin, then applies starRot.
        simulator.transform.rotation = Quaternion.LookRotation((Vector3)starAstroPos.normalized) * Quaternion.Euler(starRot);
        
        
        base._OnUpdate();
    }

    protected override void _OnLateUpdate()
    {
        // The same placement runs again in late update so the star matches the camera pose after
        // other updates in the frame.
        sector.TransformFromAstro(this.hive.hiveAstroId, out var starGlobalPos, this.starPos);
        sector.InverseTransformToAstro(this.planet.astroId, starGlobalPos, out var starAstroPos);
        var simulator = GameMain.universeSimulator.LocalStarSimulator();
        UpdateUniversalPosition(simulator, starAstroPos, camPose.position, camPose.rotation);
        simulator.transform.rotation = Quaternion.LookRotation((Vector3)starAstroPos.normalized) * Quaternion.Euler(starRot);
        
        base._OnLateUpdate();
    }

    protected override void UpdateCameraPose()
    {
        float method_ = this.camMovementCurve.Evaluate(this.progress) * this.camPathLength;
        NGPT.Path.Location locationByLength = this.cameraPath.GetLocationByLength(method_, -1, Space.World);
        Vector3 point = this.cameraPath.GetPoint(locationByLength, Space.Self);
        float method_2 = this.targetMovementCurve.Evaluate(this.progress) * this.tarPathLength;
        locationByLength = this.targetPath.GetLocationByLength(method_2, -1, Space.World);
        Vector3 point2 = this.targetPath.GetPoint(locationByLength, Space.Self);
        VectorLF3 vectorLF;

        sector.TransformFromAstro(this.hive.hiveAstroId, out vectorLF, point);
        VectorLF3 vectorLF2;

        sector.TransformFromAstro(this.hive.hiveAstroId, out vectorLF2, point2);
        
        
        point = Maths.QInvRotate(GameMain.data.relativeRot, vectorLF - GameMain.data.relativePos);
        point2 = Maths.QInvRotate(GameMain.data.relativeRot, vectorLF2 - GameMain.data.relativePos);
        float method_3 = this.rollCurve.Evaluate(this.progress);
        // Unlike CSE_HiveFleetAssemble, the fov curve value is used directly as the camera fov,
        // with no aspect conversion.
        float num = this.fovCurve.Evaluate(this.progress);
        this.camPose.rotation = Quaternion.LookRotation(point2 - point) * Quaternion.Euler(0f, 0f, method_3);
        this.camPose.position = point;
        this.camPose.fov = num;
        this.camPoser.cameraPose = this.camPose;

    }
    
    /// <summary>
    /// Places and sizes the star simulator for a given star position instead of its real one:
    /// VirtualMapping turns the position and camera position into a local position and a scale, and
    /// the remaining steps set facing, body and halo size, flare brightness and which renderers are
    /// on.
    /// </summary>
    public void UpdateUniversalPosition(StarSimulator starSimulator, VectorLF3 overridePos, Vector3 cameraPos, Quaternion cameraRot)
    {
        PlanetData localPlanet = GameMain.localPlanet;
        StarData star = starSimulator.starData;
        VectorLF3 vectorLF = overridePos;
        Vector3 localPosition;
        float num;
        UniverseSimulator.VirtualMapping(vectorLF.x, vectorLF.y, vectorLF.z, cameraPos, out localPosition, out num);
        starSimulator.transform.localPosition = localPosition;
        float adjustedScale = num;
        // Distance from the origin of overridePos; num2 and num3 are that distance divided by
        // 40000 and 2400000.
        double value = Math.Sqrt(vectorLF.x * vectorLF.x + vectorLF.y * vectorLF.y + vectorLF.z * vectorLF.z);
        float num2 = (float)(value / 40000.0);
        float num3 = (float)(value / 2400000.0);
        double num4 = value;
        Vector3 rhs;
        rhs.x = (float)(vectorLF.x / value);
        rhs.y = (float)(vectorLF.y / value);
        rhs.z = (float)(vectorLF.z / value);
        Vector3 vector = starSimulator.transform.TransformDirection(new Vector3(0f, 0f, 1f));
        Vector3 vector2 = rhs - vector;
        // The forward axis is only rewritten when the direction differs by more than a squared
        // length of 0.01 beyond 2400000 units of distance, or 1E-10 within it, so small drift far
        // away does not reorient the star.
        if (vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z > ((num3 > 1f) ? 0.01f : 1E-10f))
        {
            starSimulator.transform.forward = rhs;
        }
        // Halo fade from distance: when num2/radius + 1 equals e the value is 0, and when it
        // equals e³ it is 1; results outside are clamped to 0..1.
        float num5 = ((float)Math.Log(num2 / star.radius + 1f) - 1f) * 0.5f;
        if (num5 > 1f)
        {
            num5 = 1f;
        }
        else if (num5 < 0f)
        {
            num5 = 0f;
        }
        // num6 is the complement before cubing; it drives flare brightness (times 0.1) and flare
        // enable, while the cubed num5 gates the halo.
        float num6 = 1f - num5;
        num5 = num5 * num5 * num5;
        // Nearness term: 20/(num3+3), compressed by two logs when above 1; luminosity above 1 is
        // compressed by one log, and a product below 1 is mapped to 0.5 + half its value.
        float num7 = 20f / (num3 + 3f);
        float num8 = star.luminosity;
        if (num7 > 1f)
        {
            num7 = (float)Math.Log(num7) + 1f;
            num7 = (float)Math.Log(num7) + 1f;
        }
        if (num8 > 1f)
        {
            num8 = (float)Math.Log(num8) + 1f;
        }
        float num9 = num7 * num8;
        if (num9 < 1f)
        {
            num9 = num9 * 0.5f + 0.5f;
        }
        // Halo size grows with the mapped scale to the power 0.15 and the brightness product to
        // 0.4, and shrinks further for stars whose radius is below 1.
        float num10 = (float)Math.Pow(adjustedScale, 0.15);
        num10 *= (float)Math.Pow(num9, 0.4);
        if (star.radius < 1f)
        {
            num10 *= star.radius;
        }
        num9 *= num5;
        starSimulator.sunFlare.brightness = num6 * 0.1f;
        // Body diameter is scale × 6000 × radius and halo diameter is num10 × 3000; each is only
        // rewritten when it differs from the current scale by more than 1, to skip tiny transform
        // changes.
        float method_ = adjustedScale * 6000f * star.radius;
        float method_2 = num10 * 3000f;
        float num11 = starSimulator.bodyRenderer.transform.localScale.x - method_;
        if (num11 > 1f || num11 < -1f)
        {
            starSimulator.bodyRenderer.transform.localScale = new Vector3(method_, method_, method_);
        }
        num11 = starSimulator.haloRenderer.transform.localScale.x - method_2;
        if (num11 > 1f || num11 < -1f)
        {
            starSimulator.haloRenderer.transform.localScale = new Vector3(method_2, method_2, method_2);
        }
        // The object group is counter-rotated by the inverse of relativeRot and given the
        // VirtualMapping scale.
        Quaternion rotation = Quaternion.Inverse(GameMain.data.relativeRot);
        if (starSimulator.objectGroup != null)
        {
            starSimulator.objectGroup.transform.rotation = rotation;
            starSimulator.objectGroup.transform.localScale = new Vector3(num, num, num);
        }
        // A black hole never shows its body, atmosphere or effect renderers; the checks before
        // each assignment only write the enabled flag when it changes.
        bool flag2 = star.type == EStarType.BlackHole;
        if (starSimulator.bodyRenderer.enabled != (adjustedScale > 0.001f && !flag2))
        {
            starSimulator.bodyRenderer.enabled = (adjustedScale > 0.001f && !flag2);
        }
        if (starSimulator.haloRenderer.enabled != num5 > 0.00001f)
        {
            starSimulator.haloRenderer.enabled = (num5 > 0.00001f);
        }
        if (starSimulator.atmosRenderer.enabled != !flag2)
        {
            starSimulator.atmosRenderer.enabled = !flag2;
        }
        if (starSimulator.effectRenderer.enabled != !flag2)
        {
            starSimulator.effectRenderer.enabled = !flag2;
        }
        if (starSimulator.sunFlare.enabled != num6 > 0.00001f)
        {
            starSimulator.sunFlare.enabled = (num6 > 0.00001f);
        }
        // While a guide mission exists this multiplier is 8 up to 40 seconds elapsed, falls
        // linearly, and reaches 1 at 60 seconds; at 50 seconds it is 8 - 7×0.5 = 4.5.
        float num12 = 1f;
        if (GameMain.data.guideMission != null)
        {
            num12 = 8f - 7f * Mathf.Clamp01((GameMain.data.guideMission.elapseTime - 40f) / 20f);
        }
        // Only applies when the simulated star is the current local star; thresholds are chosen
        // per star type from the body diameter.
        if (GameMain.localStar == star)
        {
            float method_3 = 1f;
            float method_4 = 0f;
            if (star.type == EStarType.MainSeqStar)
            {
                method_3 = method_ * 0.7f * num12;
                method_4 = method_ * 0.3f * num12;
            }
            else if (star.type == EStarType.GiantStar)
            {
                method_3 = method_ * 6f;
                method_4 = method_ * 3f;
            }
            else if (star.type == EStarType.WhiteDwarf)
            {
                method_3 = method_ * 12f;
                method_4 = method_ * 6f;
            }
            else if (star.type == EStarType.NeutronStar)
            {
                method_3 = method_ * 12f;
                method_4 = method_ * 6f;
            }
            else
            {
                method_3 = method_ * 100f;
                method_4 = method_ * 50f;
            }
            Mathf.InverseLerp(method_3, method_4, (float)num4);
            // For a black hole the mass, atmosphere and effect objects are deactivated and the
            // flare is dimmed by num9, which by now includes the cubed halo fade, and switched off
            // at or below 0.001.
            if (star.type == EStarType.BlackHole)
            {
                starSimulator.massRenderer.gameObject.SetActive(false);
                starSimulator.atmosRenderer.gameObject.SetActive(false);
                starSimulator.effect.gameObject.SetActive(false);
                starSimulator.sunFlare.brightness *= num9;
                if (starSimulator.sunFlare.enabled != num9 > 0.001f)
                {
                    starSimulator.sunFlare.enabled = (num9 > 0.001f);
                }
            }
        }
    }

    
    public void CreateFleets()
    {
        if (removeList == null)
        {
            removeList = new List<int>();
        }
        
        removeList.Clear();
        int index = 0;
        foreach (Transform child in fleetGroup)
        {
            // Spawns from each child's local position and rotation.
            Vector3 localPosition = child.localPosition;
            Quaternion localRotation = child.localRotation;
            
            int baseIndex = director.CreateEnemyWithModelOnly(hive, 8112, hive.hiveAstroId, localPosition, localRotation);
            removeList.Add(baseIndex);

            // The first six children get only a base enemy; each from the seventh on also gets
            // eight escorts, so 8 children spawn 8 + 2×8 = 24 enemies.
            if (index >= 6)
            {
                for (int j = 0; j < 8; j++)
                {
                    var offset = lancerOffset[j];
                    int wardenIndex = director.CreateEnemyWithModelOnly(hive, 8113, hive.hiveAstroId, localPosition + offset, localRotation);
                    removeList.Add(wardenIndex);
                }
            }
            index++;
        }
    }

    public void RemoveFleets()
    {
        if (removeList == null)
        {
            return;
        }

        foreach (var index in removeList)
        {
            sector.RemoveEnemyFinal(index);
        }
        
        // Clearing keeps a later call from removing the same indices twice.
        removeList.Clear();
    }
}
