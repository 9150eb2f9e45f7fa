/*
 * Renders a capsule flying along a Bezier path past a star. On open it hides planet, factory and
 * space models, disables the local star simulator's object group, shows the lens flare and
 * capsule, and starts every particle system in both arrays. Each update places the star simulator
 * at starPos relative to the camera and moves and spins the capsule from progress.
 * UpdateUniversalPosition then sizes and toggles the star's body, halo, flare and other renderers
 * from distance, mapped scale and star data. Close hides the capsule and lens flare and restores
 * ship trash rendering.
 */
using System;
using NGPT;
using UnityEngine;
using UnityEngine.Rendering;
using static UnityEngine.ParticleSystem;

public class CSE_SpaceCapsule : CutsceneExecutor
{
    [Header("Others")]
    public Transform capsuleTrans;
    public ParticleSystem[] particlesSmall;
    public ParticleSystem[] particlesBig;
    public BezierPath capsulePath;
    public AnimationCurve capsuleMovementCurve;
    public AnimationCurve capsuleRotationCurve;
    /// <summary>
    /// Overwritten with capsulePath.length on open, so any inspector value is replaced.
    /// </summary>
    public float capsulePathLength;
    public GameObject lensFlareGO;
    /// <summary>
    /// Star position fed to UpdateUniversalPosition and used for the lens flare each frame.
    /// </summary>
    public Vector3 starPos;
    /// <summary>
    /// Euler angles multiplied into the star simulator's rotation every frame.
    /// </summary>
    public Vector3 starRot;

    private Player player;
    private SpaceSector sector;
    private PlanetData planet;
    private StarData star;
    private EnemyDFHiveSystem hive;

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
        player = GameMain.mainPlayer;
        sector = director.sector;
        planet = director.localPlanet;
        star = director.localStar;
        hive = director.hive;
        director.SetPlanetModelState(false);
        director.SetFactoryModelState(false);
        director.SetSpaceModelState(false);
        director.SetRenderShipTrash(false, false);

        GameMain.universeSimulator.LocalStarSimulator().objectGroup.SetActive(false);
        lensFlareGO.SetActive(true);
        capsulePathLength = capsulePath.length;
        capsuleTrans.gameObject.SetActive(true);

        foreach (var item in particlesSmall)
        {
            item.Play();
        }

        foreach (var item in particlesBig)
        {
            item.Play();
        }
    }

    protected override void _OnClose()
    {
        base._OnClose();
        director.SetRenderShipTrash(true, false);
        capsuleTrans.gameObject.SetActive(false);
        lensFlareGO.SetActive(false);
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();

        StarSimulator _starSimulator = GameMain.universeSimulator.LocalStarSimulator();
        UpdateUniversalPosition(_starSimulator, starPos, camPose.position, camPose.rotation);
        // The rotation is multiplied in each frame, so it compounds across frames except when
        // UpdateUniversalPosition has just reset the forward direction.
        _starSimulator.transform.rotation *= Quaternion.Euler(starRot);
        lensFlareGO.transform.position = starPos;

        // The curve output is a fraction of the path. A value of 0.5 on a path of length 200
        // places the capsule at distance 100.
        float evalPathTime = capsuleMovementCurve.Evaluate(progress) * capsulePathLength;
        Path.Location _location = capsulePath.GetLocationByLength(evalPathTime, -1, Space.World);
        var worldPos = capsulePath.GetPoint(_location, Space.Self);
        var tangInfo = capsulePath.GetTangent(_location, Space.World);
        capsuleTrans.position = worldPos;
        // Faces along the tangent and rolls about it by 40 degrees per second of Time.time,
        // independent of cutscene time. A fixed quarter turn about x is then applied.
        capsuleTrans.rotation = Quaternion.LookRotation(tangInfo) * Quaternion.Euler(0, 0, Time.time * 40f) * new Quaternion(0.70710677f, 0f, 0f, 0.70710677f);
        capsuleTrans.localScale = new Vector3(.2f, .2f, .2f);

        UpdatePostProfile();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    private void UpdatePostProfile()
    {
    }

    /// <summary>
    /// Positions and sizes a star simulator as seen from cameraPos. VirtualMapping gives the local
    /// position and a scale, and the distance of overridePos drives the fade and brightness
    /// factors. Renderers are rescaled or toggled only when their value actually changes.
    /// </summary>
    private void UpdateUniversalPosition(StarSimulator starSimulator, VectorLF3 overridePos, Vector3 cameraPos, Quaternion cameraRot)
    {
        _ = GameMain.localPlanet;
        StarData starData = starSimulator.starData;
        VectorLF3 vectorLF = overridePos;
        UniverseSimulator.VirtualMapping(vectorLF.x, vectorLF.y, vectorLF.z, cameraPos, out var pos, out var scale);
        starSimulator.transform.localPosition = pos;
        float num = scale;
        double num2 = System.Math.Sqrt(vectorLF.x * vectorLF.x + vectorLF.y * vectorLF.y + vectorLF.z * vectorLF.z);
        float au = (float)(num2 / 40000.0);
        float num3 = (float)(num2 / 2400000.0);
        double num4 = num2;
        Vector3 normalized;
        normalized.x = (float)(vectorLF.x / num2);
        normalized.y = (float)(vectorLF.y / num2);
        normalized.z = (float)(vectorLF.z / num2);
        Vector3 lhs = starSimulator.transform.TransformDirection(new Vector3(0f, 0f, 1f));
        Vector3 vector = normalized - lhs;
        // The forward direction is updated only when it moved enough: a squared change above 0.01
        // when num3 exceeds 1, otherwise above 1E-10.
        if (vector.x * vector.x + vector.y * vector.y + vector.z * vector.z > ((num3 > 1f) ? 0.01 : 1E-10))
        {
            starSimulator.transform.forward = normalized;
        }
        // Fade factor from distance in star radii, clamped to 0..1. An au/radius of about 1.72
        // gives 0; about 19.1 gives 1, which drives num6, and with it the sun flare, to 0.
        float num5 = ((float)System.Math.Log(au / starData.radius + 1f) - 1f) * 0.5f;
        if (num5 > 1f)
        {
            num5 = 1f;
        }
        else if (num5 < 0f)
        {
            num5 = 0f;
        }
        float num6 = 1f - num5;
        num5 = num5 * num5 * num5;
        // When num3 is 0 this starts at 20/3, about 6.67, and the two log steps reduce it to about
        // 2.06.
        float num7 = 20f / (num3 + 3f);
        float num8 = starData.luminosity;
        if (num7 > 1f)
        {
            num7 = (float)System.Math.Log(num7) + 1f;
            num7 = (float)System.Math.Log(num7) + 1f;
        }
        if (num8 > 1f)
        {
            num8 = (float)System.Math.Log(num8) + 1f;
        }
        float num9 = num7 * num8;
        // Products under 1 are pulled halfway toward 1, so 0.4 becomes 0.7.
        if (num9 < 1f)
        {
            num9 = num9 * 0.5f + 0.5f;
        }
        float a = (float)System.Math.Pow(num, 0.15);
        a *= (float)System.Math.Pow(num9, 0.4);
        if (starData.radius < 1f)
        {
            a *= starData.radius;
        }
        num9 *= num5;
        starSimulator.sunFlare.brightness = num6 * 0.1f;
        float num10 = num * 6000f * starData.radius;
        float num11 = a * 3000f;
        // Body and halo scales are rewritten only when they differ from the target by more than 1
        // unit.
        float num12 = starSimulator.bodyRenderer.transform.localScale.x - num10;
        if (num12 > 1f || num12 < -1f)
        {
            starSimulator.bodyRenderer.transform.localScale = new Vector3(num10, num10, num10);
        }
        num12 = starSimulator.haloRenderer.transform.localScale.x - num11;
        if (num12 > 1f || num12 < -1f)
        {
            starSimulator.haloRenderer.transform.localScale = new Vector3(num11, num11, num11);
        }
        Quaternion rotation = Quaternion.Inverse(GameMain.data.relativeRot);
        if (starSimulator.objectGroup != null)
        {
            starSimulator.objectGroup.transform.rotation = rotation;
            starSimulator.objectGroup.transform.localScale = new Vector3(num, num, num);
        }
        // Black holes never show the body, atmosphere or effect renderers.
        bool flag = starData.type == EStarType.BlackHole;
        if (starSimulator.bodyRenderer.enabled != (num > 0.001f && !flag))
        {
            starSimulator.bodyRenderer.enabled = (num > 0.001f && !flag);
        }
        if (starSimulator.haloRenderer.enabled != num5 > 1E-05f)
        {
            starSimulator.haloRenderer.enabled = (num5 > 1E-05f);
        }
        if (starSimulator.atmosRenderer.enabled != !flag)
        {
            starSimulator.atmosRenderer.enabled = !flag;
        }
        if (starSimulator.effectRenderer.enabled != !flag)
        {
            starSimulator.effectRenderer.enabled = !flag;
        }
        if (starSimulator.sunFlare.enabled != num6 > 1E-05f)
        {
            starSimulator.sunFlare.enabled = (num6 > 1E-05f);
        }
        float num13 = 1f;
        if (GameMain.data.guideMission != null)
        {
            num13 = 8f - 7f * Mathf.Clamp01((GameMain.data.guideMission.elapseTime - 40f) / 20f);
        }
        if (GameMain.localStar == starData)
        {
            float num14 = 1f;
            float num15 = 0f;
            if (starData.type == EStarType.MainSeqStar)
            {
                num14 = num10 * 0.7f * num13;
                num15 = num10 * 0.3f * num13;
            }
            else if (starData.type == EStarType.GiantStar)
            {
                num14 = num10 * 6f;
                num15 = num10 * 3f;
            }
            else if (starData.type == EStarType.WhiteDwarf)
            {
                num14 = num10 * 12f;
                num15 = num10 * 6f;
            }
            else if (starData.type == EStarType.NeutronStar)
            {
                num14 = num10 * 12f;
                num15 = num10 * 6f;
            }
            else
            {
                num14 = num10 * 100f;
                num15 = num10 * 50f;
            }
            _ = Mathf.InverseLerp(num14, num15, (float)num4);
            // For a black hole that is the local star, the mass, atmosphere and effect objects are
            // deactivated. The flare brightness is scaled by num9, which already includes the
            // cubed fade factor.
            if (starData.type == EStarType.BlackHole)
            {
                starSimulator.massRenderer.gameObject.SetActive(false);
                starSimulator.atmosRenderer.gameObject.SetActive(false);
                starSimulator.effect.gameObject.SetActive(false);
                starSimulator.sunFlare.brightness *= num9;
                if (starSimulator.sunFlare.enabled != (num9 > 0.001f))
                {
                    starSimulator.sunFlare.enabled = (num9 > 0.001f);
                }
            }
        }
    }
}
