/*
 * Stages a cutscene in which a hive is moved onto the local planet's orbit and surrounded by a
 * fleet of model-only enemies placed from child transforms. _OnOpen does the setup in order: it
 * switches the director to space-only rendering, saves the hive's orbit and replaces it with the
 * planet's orbit, spawns the fleet, then recomputes the hive's astro pose and the camera. _OnClose
 * undoes the same steps, restoring the saved orbit and removing every spawned enemy. The
 * removeList field ties the two together: CreateFleet records each enemy index in it, and
 * RemoveFleet consumes it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class CSE_HiveFleetAssemble : CutsceneExecutor
{
    [Header("Others")]
    public Transform fleetGroup;
    
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private EnemyDFHiveSystem hive;

    /// <summary>
    /// Holds a copy of the hive's orbit fields taken in _OnOpen, so that _OnClose can put them back
    /// after the hive has borrowed the planet's orbit.
    /// </summary>
    private AstroOrbitData originalOrbit;
    
    /// <summary>
    /// Eight offsets added to a base enemy's position to place its escorts; CreateFleet reads all
    /// eight, so the array must keep at least eight entries.
    /// </summary>
    private VectorLF3[] formation = new VectorLF3[]
    {
        new VectorLF3(450f, -200f, 0f),
        new VectorLF3(250f, -100f, 0f),
        new VectorLF3(155f, 100f, 200f),
        new VectorLF3(155f, 100f, -200f),
        new VectorLF3(-450f, -200f, 0f),
        new VectorLF3(-250f, -100f, 0f),
        new VectorLF3(-155f, 100f, 200f),
        new VectorLF3(-155f, 100f, -200f),

    };
    
    /// <summary>
    /// Indices of every enemy CreateFleet spawned; RemoveFleet needs them to remove exactly those
    /// enemies.
    /// </summary>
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
        
        
        // Saves all eight orbit fields before overwriting them, so the hive then follows the
        // planet's radius, inclination, longitude, period and phase.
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
        // The rotation is rebuilt from the borrowed longitude (about up) and inclination (about
        // forward) instead of being copied, and the normal is that rotation applied to (0,1,0).
        hiveOrbit.orbitRotation = Quaternion.AngleAxis(hiveOrbit.orbitLongitude, Vector3.up) * Quaternion.AngleAxis(hiveOrbit.orbitInclination, Vector3.forward);
        hiveOrbit.orbitNormal = Maths.QRotateLF(hiveOrbit.orbitRotation, new VectorLF3(0, 1, 0)).normalized;

        CreateFleet();
        // Must run after the orbit change, or the astro entry keeps the old pose; the astro index
        // is the hive astro id minus 1000000, so id 1000003 writes sector.astros[3].
        // UpdateAstroBuffer then pushes the new pose to the model.
        this.hive.hiveAstroOrbit.PredictPose(GameMain.gameTick, this.hive.starData.uPosition, ref this.sector.astros[(int)this.hive.hiveAstroId - 1000000]);
        this.sector.model.UpdateAstroBuffer();
        this.UpdateCameraPose();
        this.director.ForceRenderSpace();
    }

    protected override void _OnClose()
    {
        base._OnClose();
        this.director.SetRenderShipTrash(true, false);
		this.sector.model.gpuiManager.disableRelays = false;
		this.sector.model.disableCarriers = false;

        // Restores the fields saved in _OnOpen, then repeats the PredictPose and UpdateAstroBuffer
        // step so the hive is drawn back on its own orbit.
        var hiveOrbit = this.hive.hiveAstroOrbit;
        hiveOrbit.orbitRadius = this.originalOrbit.orbitRadius;
        hiveOrbit.orbitInclination = this.originalOrbit.orbitInclination; 
        hiveOrbit.orbitLongitude = this.originalOrbit.orbitLongitude;
        hiveOrbit.orbitalPeriod = this.originalOrbit.orbitalPeriod;
        hiveOrbit.orbitPhase = this.originalOrbit.orbitPhase;
        hiveOrbit.runtimeOrbitPhase = this.originalOrbit.runtimeOrbitPhase;
        hiveOrbit.orbitRotation = this.originalOrbit.orbitRotation;
        hiveOrbit.orbitNormal = this.originalOrbit.orbitNormal;
        this.RemoveFleet();
        this.hive.hiveAstroOrbit.PredictPose(GameMain.gameTick, this.hive.starData.uPosition, ref this.sector.astros[(int)this.hive.hiveAstroId - 1000000]);
        this.sector.model.UpdateAstroBuffer();
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    protected override void UpdateCameraPose()
    {
        // Curve output at the current progress is scaled by the path length to give a distance
        // along each path; the camera and target points are read in the path's own space.
        float method_ = this.camMovementCurve.Evaluate(this.progress) * this.camPathLength;
        NGPT.Path.Location locationByLength = this.cameraPath.GetLocationByLength(method_, -1, Space.World);
        Vector3 point = this.cameraPath.GetPoint(locationByLength, Space.Self);
        float method_2 = this.targetMovementCurve.Evaluate(this.progress) * this.tarPathLength;
        locationByLength = this.targetPath.GetLocationByLength(method_2, -1, Space.World);
        Vector3 point2 = this.targetPath.GetPoint(locationByLength, Space.Self);
        VectorLF3 vectorLF;

        // Both path points are treated as positions local to the hive astro and converted to
        // global coordinates.
        sector.TransformFromAstro(this.hive.hiveAstroId, out vectorLF, point);
        VectorLF3 vectorLF2;

        sector.TransformFromAstro(this.hive.hiveAstroId, out vectorLF2, point2);
        // Subtracting relativePos and undoing relativeRot brings the global points into the frame
        // the camera is posed in.
        point = Maths.QInvRotate(GameMain.data.relativeRot, vectorLF - GameMain.data.relativePos);
        point2 = Maths.QInvRotate(GameMain.data.relativeRot, vectorLF2 - GameMain.data.relativePos);
        float method_3 = this.rollCurve.Evaluate(this.progress);
        float method_4 = this.fovCurve.Evaluate(this.progress) * 0.017453292f;
        // The curve gives degrees, converted to radians, widened by the fixed ratio 1.7777778 and
        // narrowed again by Camera.main.aspect; when the aspect equals 1.7777778 the output fov
        // equals the curve value.
        float num = Mathf.Atan(Mathf.Tan(method_4 / 2f) * 1.7777778f) * 2f;
        this.camPose.rotation = Quaternion.LookRotation(point2 - point) * Quaternion.Euler(0f, 0f, method_3);
        this.camPose.position = point;
        this.camPose.fov = Mathf.Atan(Mathf.Tan(num / 2f) / Camera.main.aspect) * 2f * 57.29578f;
        this.camPoser.cameraPose = this.camPose;

    }
    
    public void CreateFleet()
    {
        if (removeList == null)
        {
            removeList = new List<int>();
        }
        
        removeList.Clear();
        int index = 0;
        foreach (Transform child in fleetGroup)
        {
            
            // Uses each child's world position and rotation as the spawn pose.
            Vector3 localPosition = child.position;
            Quaternion localRotation = child.rotation;
            
            int baseIndex = director.CreateEnemyWithModelOnly(hive, 8112, hive.hiveAstroId, localPosition, localRotation);
            removeList.Add(baseIndex);

            // The first child gets only its base enemy; each later child also gets eight escorts,
            // so 3 children spawn 3 + 2×8 = 19 enemies.
            if (index >= 1)
            {
                for (int j = 0; j < 8; j++)
                {
                    var offset = formation[j];
                    int wardenIndex = director.CreateEnemyWithModelOnly(hive, 8113, hive.hiveAstroId, localPosition + offset, localRotation);
                    removeList.Add(wardenIndex);
                }
            }
            index++;
        }
    }

    public void RemoveFleet()
    {
        if (removeList == null)
        {
            return;
        }

        foreach (var index in removeList)
        {
            sector.RemoveEnemyFinal(index);
        }
        
        // Clearing keeps a second call from removing the same indices again.
        removeList.Clear();
    }
}
