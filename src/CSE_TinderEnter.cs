/*
 * Drives a cutscene that flies the tinder model along a Bezier path past pseudoStar and
 * pseudoPlanets while the camera follows its own path. _OnInit clones the flame and planet
 * materials and records the planets' starting positions. _OnOpen hides the director's planet,
 * factory and space models and shows the pseudo system, trail and lens flare; _OnClose restores
 * the planet positions and hides these objects again. In each _OnUpdate, curves evaluated at
 * progress place the camera and objects: the camera pose stays at the origin and everything else
 * is shifted by minus the camera point. UpdateUniversalPosition then places and sizes the local
 * StarSimulator to match, and UpdatePostProfile ramps the color grading with time.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;

public class CSE_TinderEnter : CutsceneExecutor
{
    [Header("Others")]
    public NGPT.BezierPath tinderPath;
    public AnimationCurve tinderMovementCurve;
    public GameObject pseudoStarSystemGroup;
    public Transform pseudoStar;
    public Transform[] pseudoPlanets;
    public MeshRenderer[] planetRenders;
    public Material[] planetMats;
    public GameObject lensFlareGO;
    public LensFlare lensFlare;
    public float flareFrequency;
    public float flareAmp;
    public float flareMul;
    public ParticleSystem trailPS;
    public Material flameMat;
    public MeshRenderer flameRender;
    private float tinderPathLength;
    public Transform tinderTrans;
    public SampleAnimation tinderAnim;
    private Vector3 starInitPos;
    private Vector3[] planetInitPos;
    private Player player;
    private SpaceSector sector;
    private PlanetData planet;
    private StarData star;
    private EnemyDFHiveSystem hive;
    private Material flameMatInst;
    private Material[] planetMatInsts;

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
        // Setting a per-instance copy on the renderer lets the per-frame SetFloat calls affect
        // only this flame; _OnFree destroys the copy.
        this.flameMatInst = UnityEngine.Object.Instantiate<Material>(this.flameMat);
        this.flameRender.material = this.flameMatInst;
        // These recorded positions are the fixed reference that _OnUpdate offsets by the camera
        // point each frame, and that _OnClose writes back.
        this.planetInitPos = new Vector3[this.pseudoPlanets.Length];
        for (int i = 0; i < this.planetInitPos.Length; i++)
        {
            this.planetInitPos[i] = this.pseudoPlanets[i].position;
        }
        this.starInitPos = this.pseudoStar.position;
        // Index i is read from planetMats here, and _OnUpdate indexes planetMatInsts by the
        // pseudoPlanets index. So planetMats and planetRenders need at least as many entries as
        // the arrays they are paired with.
        this.planetMatInsts = new Material[this.planetRenders.Length];
        for (int i = 0; i < this.planetRenders.Length; i++)
        {
            this.planetMatInsts[i] = UnityEngine.Object.Instantiate<Material>(this.planetMats[i]);
            this.planetRenders[i].material = this.planetMatInsts[i];
            this.planetRenders[i].material.SetColor("_AmbientColor2", new Color(0.1f, 0.1f, 0.1f));
            this.planetRenders[i].material.SetColor("_AmbientColor1", new Color(0.2f, 0.2f, 0.2f));
        }
        return true;
    }

    protected override void _OnFree()
    {
        base._OnFree();
        // Releases the material copies made in _OnInit, so _OnInit must have run before this.
        UnityEngine.Object.Destroy(this.flameMatInst);
        for (int i = 0; i < this.planetMatInsts.Length; i++)
        {
            UnityEngine.Object.Destroy(this.planetMatInsts[i]);
        }
        this.planetInitPos = null;
    }

    protected override void _OnOpen()
    {
        base._OnOpen();
        this.player = GameMain.mainPlayer;
        this.sector = this.director.sector;
        this.planet = this.director.localPlanet;
        this.star = this.director.localStar;
        this.hive = this.director.hive;
        // The real planet, factory and space models are hidden so only the pseudo star system is
        // seen during the shot.
        this.director.SetPlanetModelState(false);
        this.director.SetFactoryModelState(false);
        this.director.SetSpaceModelState(false);
        this.director.SetRenderShipTrash(false, false);
        this.lensFlareGO.SetActive(true);
        this.trailPS.gameObject.SetActive(true);
        this.trailPS.Play();
        this.pseudoStarSystemGroup.SetActive(true);
        // Cached once per open; each frame the tinder's distance along the path is this length
        // times a curve value.
        this.tinderPathLength = this.tinderPath.length;
    }

    protected override void _OnClose()
    {
        base._OnClose();
        // Re-enables ship trash rendering that _OnOpen turned off.
        this.director.SetRenderShipTrash(true, false);
        // Undoes the camera-relative offsets that _OnUpdate applied to every planet.
        for (int i = 0; i < this.pseudoPlanets.Length; i++)
        {
            this.pseudoPlanets[i].position = this.planetInitPos[i];
        }
        this.trailPS.Stop();
        this.trailPS.gameObject.SetActive(false);
        this.tinderTrans.gameObject.SetActive(false);
        this.pseudoStarSystemGroup.SetActive(false);
        this.lensFlareGO.SetActive(false);
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();
        // Re-read every frame, so the sun direction and the star offset below follow the
        // pseudoStar transform's current position.
        this.starInitPos = this.pseudoStar.position;
        // The curve maps progress to a fraction of the path, and multiplying by camPathLength
        // turns it into a distance along the path. For example, a curve value of 0.5 on a 200-long
        // path gives 100.
        float t = this.camMovementCurve.Evaluate(this.progress) * this.camPathLength;
        NGPT.Path.Location loc = this.cameraPath.GetLocationByLength(t, -1, Space.World);
        Vector3 camPoint = this.cameraPath.GetPoint(loc, Space.Self);
        Vector3 camTangent = this.cameraPath.GetTangent(loc, Space.Self);

        float dirRoll = this.rollCurve.Evaluate(this.progress);
        // Turns the curve's vertical FOV in degrees into a horizontal angle in radians for a 16:9
        // frame (1.7777 is 16/9). For example, 60° gives tan 30° ≈ 0.577, times 1.778 ≈ 1.026,
        // whose atan doubled is about 91.5°.
        float baseFov = Mathf.Atan(Mathf.Tan(this.fovCurve.Evaluate(this.progress) * Mathf.Deg2Rad / 2f) * 1.77777779f) * 2f;

        // The camera looks along the path tangent and is rolled about its forward axis by the
        // curve's degrees.
        Quaternion camRot = Quaternion.LookRotation(camTangent) * Quaternion.Euler(0f, 0f, dirRoll);

        for (int i = 0; i < this.pseudoPlanets.Length; i++)
        {
            // The camera is kept at the origin, so each planet is drawn at its recorded position
            // minus the camera point.
            this.pseudoPlanets[i].position = this.planetInitPos[i] - camPoint;
            // The direction points from the planet's recorded position toward the star,
            // normalized.
            this.planetMatInsts[i].SetVector("_SunDir", (this.starInitPos - this.planetInitPos[i]).normalized);
        }

        StarSimulator starSimulator = GameMain.universeSimulator.LocalStarSimulator();
        // The star's offset from the camera is handed over in double precision, together with the
        // camera point and rotation.
        this.UpdateUniversalPosition(starSimulator, (VectorLF3)(this.starInitPos - camPoint), camPoint, camRot);

        float t2 = this.tinderMovementCurve.Evaluate(this.progress) * this.tinderPathLength;
        loc = this.tinderPath.GetLocationByLength(t2, -1, Space.World);
        // Path points are divided by tinderPathScale (default 0.01), so one path unit becomes 100
        // world units; a point at 3 lands at 300.
        Vector3 tinderPos = this.tinderPath.GetPoint(loc, Space.Self) / this.tinderPathScale;
        this.tinderTrans.gameObject.SetActive(true);
        this.tinderTrans.position = tinderPos - camPoint;
        // The tinder faces along the path tangent and spins about that axis at 40 degrees per
        // second of Time.time. The trailing quaternion is a 90° turn about X.
        this.tinderTrans.rotation = Quaternion.LookRotation(this.tinderPath.GetTangent(loc, Space.World)) * 
            Quaternion.Euler(0f, 0f, Time.time * 40f) * new Quaternion(0.70710677f, 0f, 0f, 0.70710677f);
        this.tinderTrans.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        this.tinderAnim.time = 1;
        // Perlin noise of about 0..1 is mapped to -1..1, scaled by flareAmp, offset by 1 and then
        // multiplied by flareMul. For example, noise 0.75 with amp 0.2 and mul 2 gives
        // (0.5·0.2+1)·2 = 2.2.
        this.lensFlare.brightness = ((Mathf.PerlinNoise(541327f, Time.time * this.flareFrequency) * 2 - 1f) * this.flareAmp + 1f) * this.flareMul;

        this.camPose.rotation = camRot;
        // The camera stays at the origin because every object above was already shifted by minus
        // camPoint.
        this.camPose.position = Vector3.zero;
        // Converts the fixed horizontal angle back to a vertical FOV for the real screen aspect,
        // so the horizontal framing matches across aspect ratios. At 16:9 this returns the curve's
        // original value.
        this.camPose.fov = (Mathf.Atan(Mathf.Tan(baseFov / 2f) / Camera.main.aspect) * 2f * Mathf.Rad2Deg);
        this.camPoser.cameraPose = this.camPose;

        this.flameMatInst.SetFloat("_FlareMultiplier", 5f);
        this.flameMatInst.SetFloat("_FlameMultiplier", 5f);

        this.UpdatePostProfile();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    private void UpdatePostProfile()
    {
        // The settings are copied, edited and assigned back as a whole. Saturation stays 0 until
        // time 0.5, then rises by 0.3 per second and reaches 1 at about 3.83.
        ColorGradingModel.Settings cgSets = postProfileInst.colorGrading.settings;
        cgSets.basic.saturation = Mathf.Clamp((this.time - 0.5f) * 0.3f, 0f, 1f);
        postProfileInst.colorGrading.settings = cgSets;

        UserLutModel.Settings ulSets = postProfileInst.userLut.settings;
        // The LUT contribution holds at 0.91 until time 0.5, then drops by 0.12 per second to its
        // floor of 0.41 at about 4.67.
        ulSets.contribution = 0.91f - Mathf.Clamp((this.time - 0.5f) * 0.12f, 0f, 0.5f);
        postProfileInst.userLut.settings = ulSets;

    }

    /// <summary>
    /// Positions, orients and scales the local star's renderers from an offset passed in, not read
    /// from game state. The distance derived from it sets the orientation tolerance, the halo and
    /// flare strength, and the renderer sizes. Enabled flags and scales are written only when they
    /// differ from their current values.
    /// </summary>
    private void UpdateUniversalPosition(StarSimulator starSimulator, VectorLF3 overridePos, Vector3 cameraPos, Quaternion cameraRot)
    {
        StarData starData = starSimulator.starData;
        Transform transform = starSimulator.transform;
        Vector3 localPosition = default;
        float num2 = 1f;
        VectorLF3 vectorLF = overridePos;
        // VirtualMapping fills localPosition and num2 from the offset and camera position; num2
        // (as num3) then acts as the size factor for the body, halo and object group.
        UniverseSimulator.VirtualMapping(vectorLF.x, vectorLF.y, vectorLF.z, cameraPos, out localPosition, out num2);
        transform.localPosition = localPosition;
        float num3 = num2;
        // num4 is the straight-line distance. num5 and num6 are that distance divided by 40000 and
        // 2400000, and they feed the halo fade and the brightness and tolerance terms.
        double num4 = Math.Sqrt(vectorLF.x * vectorLF.x + vectorLF.y * vectorLF.y + vectorLF.z * vectorLF.z);
        float num5 = (float)(num4 / 40000.0);
        float num6 = (float)(num4 / 2400000.0);
        double num7 = num4;
        Vector3 vector = default;
        vector.x = (float)(vectorLF.x / num4);
        vector.y = (float)(vectorLF.y / num4);
        vector.z = (float)(vectorLF.z / num4);
        Vector3 existingTrans = transform.TransformDirection(new Vector3(0f, 0f, 1f));
        Vector3 vector3 = vector - existingTrans;
        // Forward is reset only when the direction has moved. The squared-difference threshold is
        // 0.01 when num6 > 1 (distance over 2,400,000) and 1E-10 when closer.
        if (vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z > ((num6 > 1f) ? 0.01 : 1E-10))
        {
            transform.forward = vector;
        }
        // The fade term is (ln(num5/radius + 1) − 1)/2, clamped to 0..1. It is 0 up to a ratio of
        // about 1.718 and reaches 1 at a ratio of about 19.1.
        float num8 = ((float)Math.Log((double)(num5 / starData.radius + 1f)) - 1f) * 0.5f;
        if (num8 > 1f)
        {
            num8 = 1f;
        }
        else if (num8 < 0f)
        {
            num8 = 0f;
        }
        // num9 takes the unclamped-side complement before cubing and drives the flare; num8 is
        // cubed, so 0.5 becomes 0.125 for the halo.
        float num9 = 1f - num8;
        num8 = num8 * num8 * num8;
        // At distance 0 this gives 20/3 ≈ 6.67. The two logs compress it to ln(6.67)+1 ≈ 2.90,
        // then ln(2.90)+1 ≈ 2.06.
        float value = 20f / (num6 + 3f);
        float num10 = starData.luminosity;
        if (value > 1f)
        {
            value = (float)Math.Log(value) + 1f;
            value = (float)Math.Log(value) + 1f;
        }
        if (num10 > 1f)
        {
            num10 = (float)Math.Log(num10) + 1f;
        }
        float num11 = value * num10;
        // Products below 1 are pulled halfway toward 1; for example, 0.4 becomes 0.7.
        if (num11 < 1f)
        {
            num11 = num11 * 0.5f + 0.5f;
        }
        // Halo size is num3^0.15 times num11^0.4, scaled down further for stars with radius below
        // 1.
        float num12 = (float)Math.Pow(num3, 0.15);
        num12 *= (float)Math.Pow(num11, 0.4);
        if (starData.radius < 1f)
        {
            num12 *= starData.radius;
        }
        // From here num11 also carries the cubed fade and serves only as the black hole flare
        // factor below.
        num11 *= num8;
        starSimulator.sunFlare.brightness = num9 * 0.1f;
        // The body diameter is 6000 × num3 × radius, and the halo size is 3000 × num12.
        float num13 = num3 * 6000f * starData.radius;
        float s = num12 * 3000f;
        float num14 = starSimulator.bodyRenderer.transform.localScale.x - num13;
        // A scale is rewritten only when it is off by more than 1 unit, which avoids a transform
        // write on every frame.
        if (num14 > 1f || num14 < -1f)
        {
            starSimulator.bodyRenderer.transform.localScale = new Vector3(num13, num13, num13);
        }
        num14 = starSimulator.haloRenderer.transform.localScale.x - s;
        if (num14 > 1f || num14 < -1f)
        {
            starSimulator.haloRenderer.transform.localScale = new Vector3(s, s, s);
        }
        // Counter-rotates the object group by the game's relativeRot and sizes it by num2.
        Quaternion inverse = Quaternion.Inverse(GameMain.data.relativeRot);
        if (starSimulator.objectGroup != null)
        {
            starSimulator.objectGroup.transform.rotation = inverse;
            float scale = num2;
            starSimulator.objectGroup.transform.localScale = new Vector3(scale, scale, scale);
        }
        bool flag = starData.type == EStarType.BlackHole;
        // The body is hidden for black holes, or when the mapped size factor is 0.001 or less.
        if (starSimulator.bodyRenderer.enabled != (num3 > 0.001f && !flag))
        {
            starSimulator.bodyRenderer.enabled = (num3 > 0.001f && !flag);
        }
        if (starSimulator.haloRenderer.enabled != num8 > 1E-05f)
        {
            starSimulator.haloRenderer.enabled = (num8 > 1E-05f);
        }
        if (starSimulator.atmosRenderer.enabled != !flag)
        {
            starSimulator.atmosRenderer.enabled = !flag;
        }
        if (starSimulator.effectRenderer.enabled != !flag)
        {
            starSimulator.effectRenderer.enabled = !flag;
        }
        if (starSimulator.sunFlare.enabled != num9 > 1E-05f)
        {
            starSimulator.sunFlare.enabled = (num9 > 1E-05f);
        }
        float num15 = 1f;
        // With a guide mission, num15 is 8 until elapseTime 40, then falls linearly to 1 at 60;
        // for example, 50 gives 4.5.
        if (GameMain.data.guideMission != null)
        {
            num15 = 8f - 7f * Mathf.Clamp01((GameMain.data.guideMission.elapseTime - 40f) / 20f);
        }
        if (GameMain.localStar == starData)
        {
            float num16 = 1f;
            float num17 = 0f;
            // The per-type distance pair scales with the body size num13; num15 enlarges it only
            // for main-sequence stars.
            if (starData.type == EStarType.MainSeqStar)
            {
                num16 = num13 * 0.7f * num15;
                num17 = num13 * 0.3f * num15;
            }
            else if (starData.type == EStarType.GiantStar)
            {
                num16 = num13 * 6f;
                num17 = num13 * 3f;
            }
            else if (starData.type == EStarType.WhiteDwarf)
            {
                num16 = num13 * 12f;
                num17 = num13 * 6f;
            }
            else if (starData.type == EStarType.NeutronStar)
            {
                num16 = num13 * 12f;
                num17 = num13 * 6f;
            }
            else
            {
                num16 = num13 * 100f;
                num17 = num13 * 50f;
            }
            Mathf.InverseLerp(num16, num17, (float)num7);
            // For a black hole, the mass, atmosphere and effect objects are switched off, and the
            // flare is dimmed by num11 and shown only above 0.001.
            if (starData.type == EStarType.BlackHole)
            {
                starSimulator.massRenderer.gameObject.SetActive(false);
                starSimulator.atmosRenderer.gameObject.SetActive(false);
                starSimulator.effect.gameObject.SetActive(false);
                starSimulator.sunFlare.brightness *= num11;
                if (starSimulator.sunFlare.enabled != num11 > 0.001f)
                {
                    starSimulator.sunFlare.enabled = (num11 > 0.001f);
                }
            }
        }
    }

    /// <summary>
    /// Divisor applied to tinderPath points in _OnUpdate.
    /// </summary>
    public float tinderPathScale = 0.01f;
}
