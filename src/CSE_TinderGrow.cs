/*
 * Plays the cutscene where the tinder flies to a newly created hive's dock and then becomes its
 * core enemy. _OnOpen calls PreperaScene to create the hive, give it the local planet's orbit and
 * derive the tinder's start and end poses. It then switches off sector skills, relays and
 * carriers. Until tinderArriveTime + tinderGrowTime, _OnUpdate moves the tinder in hive-local
 * space and converts it to render space through relativePos and relativeRot. After that it hides
 * the tinder, creates the core enemy once and drives its animation time. _OnClose removes the
 * enemy and hive it made and re-enables what was switched off.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CSE_TinderGrow : CutsceneExecutor
{
    [Header("Others")]
    public Transform tinderTrans;
    public SampleAnimation tinderAnim;
    public AnimationCurve tinderMovementCurve;
    public AnimationCurve flameStrengthCurve;
    public MeshRenderer flameRender;
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private EnemyDFHiveSystem targetHive;
    private DFDock dock;
    private int coreEnemyId;
    private Vector3 startPos;
    private Vector3 endPos;
    private Quaternion startRot;
    private Quaternion endRot;
    private Material flameMat;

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
        this.PreperaScene();

        this.director.SetPlanetModelState(false);
        this.director.SetFactoryModelState(false);
        this.director.SetSpaceModelState(true);
        this.director.SetRenderShipTrash(false, false);
        // These are switched off only while the scene is open; _OnClose sets them back to false.
        this.sector.model.disableSkills = true;
        this.sector.model.gpuiManager.disableRelays = true;
        this.sector.model.disableCarriers = true;
        // Takes the shared material, so the SetFloat calls in _OnUpdate change it for every
        // renderer that uses it.
        this.flameMat = this.flameRender.sharedMaterial;
    }

    protected override void _OnClose()
    {
        base._OnClose();
        this.director.SetRenderShipTrash(true, false);
        this.sector.model.disableSkills = false;
        this.sector.model.gpuiManager.disableRelays = false;
        this.sector.model.disableCarriers = false;
        // A coreEnemyId of 0 means no enemy exists yet. Resetting it to 0 lets the next run create
        // a new one.
        if (this.coreEnemyId != 0)
        {
            this.sector.RemoveEnemyFinal(this.coreEnemyId);
            this.coreEnemyId = 0;
        }
        if (this.targetHive != null)
        {
            // Clearing targetHive makes PreperaScene create a fresh hive on the next open.
            this.sector.RemoveHive(this.targetHive);
            this.targetHive = null;
        }
        this.tinderTrans.gameObject.SetActive(false);
    }

    protected override void _OnUpdate()
    {
        // With the defaults, the tinder is shown for the first 2.5 + 1.5 = 4 seconds.
        if (this.time <= this.tinderArriveTime + this.tinderGrowTime)
        {
            if (!this.tinderTrans.gameObject.activeSelf)
            {
                this.tinderTrans.gameObject.SetActive(true);
            }
            // num passes 1 once the tinder has arrived and keeps growing through the grow stretch;
            // for example, time 3.25 gives 1.3.
            float num = this.time / this.tinderArriveTime;
            float t = this.tinderMovementCurve.Evaluate(num);
            Vector3 pos = Vector3.Lerp(this.startPos, this.endPos, t);
            Quaternion rot = Quaternion.Slerp(this.startRot, this.endRot, t);
            float num2 = this.flameStrengthCurve.Evaluate(num);
            this.flameMat.SetFloat("_FlareMultiplier", num2 * 5f);
            this.flameMat.SetFloat("_FlameMultiplier", num2 * 5f);
            VectorLF3 pPos; Quaternion pRot;
            // Converts the hive-local pose into sector space through the hive's astro id. The next
            // lines subtract relativePos and inverse-rotate by relativeRot to get render space.
            sector.TransformFromAstro(targetHive.hiveAstroId, out pPos, out pRot, (VectorLF3)pos, rot);
            this.tinderTrans.position = Maths.QInvRotate(GameMain.data.relativeRot, (Vector3)(pPos - GameMain.data.relativePos));
            this.tinderTrans.rotation = Maths.QInvMultiply(GameMain.data.relativeRot, pRot);
            this.tinderTrans.localScale = new Vector3(1f, 1f, 1f);
            // Animation time is above 1 before arrival (time 1 gives 2), exactly 1 at arrival, and
            // falls to 0 at the end of the grow stretch.
            this.tinderAnim.time = 1f - (this.time - this.tinderArriveTime) / this.tinderGrowTime;
        }
        else
        {
            if (this.tinderTrans.gameObject.activeSelf)
            {
                this.tinderTrans.gameObject.SetActive(false);
            }
            if (this.coreEnemyId == 0)
            {
                // Created once, at the first frame after the grow stretch, using the dock's
                // builderIndex.
                this.coreEnemyId = this.sector.CreateEnemyFinal(this.targetHive, this.dock.builderIndex, false);
            }
            // Normalizes the remaining scene time to 0..1; for example, a sceneDuration of 10 at
            // time 7 gives (7−4)/6 = 0.5.
            float num3 = (this.time - this.tinderArriveTime - this.tinderGrowTime) / (this.sceneDuration - this.tinderArriveTime - this.tinderGrowTime);
            // Writes straight into the enemy's pooled animation entry by reference.
            ref AnimData ptr = ref this.sector.enemyAnimPool[this.coreEnemyId];
            ptr.state = 0U;
            ptr.time = num3;
            ptr.power = 1f;
        }
        this.UpdatePostProfile();
        base._OnUpdate();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    public void PreperaScene()
    {
        this.sector = this.director.sector;
        this.star = this.director.localStar;
        this.planet = this.director.localPlanet;
        // A hive is created only when none is held, so reopening after _OnClose builds a new one;
        // tinderDocks[0] becomes the dock used for the whole scene.
        if (this.targetHive == null)
        {
            this.targetHive = this.sector.TryCreateNewHive(this.star);
            Assert.NotNull(this.targetHive);
            this.dock = this.targetHive.tinderDocks[0];
        }
        // A reference to the hive's orbit struct, so these writes change the hive itself and give
        // it the local planet's orbit.
        ref AstroOrbitData ptr = ref this.targetHive.hiveAstroOrbit;
        ptr.orbitRadius = this.planet.orbitRadius;
        ptr.orbitInclination = this.planet.orbitInclination;
        ptr.orbitLongitude = this.planet.orbitLongitude;
        ptr.orbitalPeriod = this.planet.orbitalPeriod;
        ptr.orbitPhase = this.planet.orbitPhase;
        ptr.runtimeOrbitPhase = this.planet.runtimeOrbitPhase;
        // Rotates by the longitude about Y, then by the inclination about Z; the orbit normal is
        // the rotated up vector.
        ptr.orbitRotation = Quaternion.AngleAxis(ptr.orbitLongitude, Vector3.up) * Quaternion.AngleAxis(ptr.orbitInclination, Vector3.forward);
        ptr.orbitNormal = Maths.QRotateLF(ptr.orbitRotation, new VectorLF3(0f, 1f, 0f)).normalized;
        this.endPos = this.dock.pos;
        // The tinder starts 500 units along +X from the dock and faces it, with a 90° turn about
        // X. It ends in the dock's own pose.
        this.startPos = this.endPos + new Vector3(500f, 0f, 0f);
        this.startRot = Quaternion.LookRotation(this.endPos - this.startPos) * new Quaternion(0.70710677f, 0f, 0f, 0.70710677f);
        this.endRot = this.dock.rot;
    }

    /// <summary>
    /// Samples both the camera path and the target path in hive-local space and converts them to
    /// render space like the tinder. It then aims the camera from one point to the other and uses
    /// the same 16:9 FOV conversion as the other cutscenes.
    /// </summary>
    protected override void UpdateCameraPose()
    {
        float t = this.camMovementCurve.Evaluate(this.progress) * this.camPathLength;
        NGPT.Path.Location loc = this.cameraPath.GetLocationByLength(t, -1, Space.World);
        Vector3 camPoint = this.cameraPath.GetPoint(loc, Space.Self);

        float t2 = this.targetMovementCurve.Evaluate(this.progress) * this.tarPathLength;
        loc = this.targetPath.GetLocationByLength(t2, -1, Space.World);
        Vector3 tarPoint = this.targetPath.GetPoint(loc, Space.Self);

        VectorLF3 camPos; sector.TransformFromAstro(targetHive.hiveAstroId, out camPos, camPoint);
        VectorLF3 tarPos; sector.TransformFromAstro(targetHive.hiveAstroId, out tarPos, tarPoint);

        camPoint = Maths.QInvRotate(GameMain.data.relativeRot, (Vector3)(camPos - GameMain.data.relativePos));
        tarPoint = Maths.QInvRotate(GameMain.data.relativeRot, (Vector3)(tarPos - GameMain.data.relativePos));

        float dirRoll = this.rollCurve.Evaluate(this.progress);
        float baseFov = Mathf.Atan(Mathf.Tan(this.fovCurve.Evaluate(this.progress) * Mathf.Deg2Rad / 2f) * 1.77777779f) * 2f;

        this.camPose.rotation = Quaternion.LookRotation(tarPoint - camPoint) * Quaternion.Euler(0f, 0f, dirRoll);
        this.camPose.position = camPoint;
        this.camPose.fov = (Mathf.Atan(Mathf.Tan(baseFov / 2f) / Camera.main.aspect) * 2f * Mathf.Rad2Deg);
        this.camPoser.cameraPose = this.camPose;
    }

    private void UpdatePostProfile()
    {
        ColorGradingModel.Settings cgSets = postProfileInst.colorGrading.settings;
        // Post exposure is (time − 1.2) × 0.4, clamped to −0.5..1.5. That is −0.48 at time 0 and 0
        // at 1.2, and it reaches 1.5 at time 4.95.
        cgSets.basic.postExposure = Mathf.Clamp((this.time - 1.2f) * 0.4f, -0.5f, 1.5f);
        postProfileInst.colorGrading.settings = cgSets;
    }

    /// <summary>
    /// The length of the flight phase and the length of the grow phase, in the same units as time.
    /// </summary>
    public float tinderArriveTime = 2.5f;
    public float tinderGrowTime = 1.5f;
    
}
