/*
 * Shows the local star at a scripted position and rotation while hiding planet, factory and space
 * models, logistic ships, trash, relays and carriers. _OnClose turns ships, relays and carriers
 * back on but leaves trash hidden. Each frame, _OnUpdate places the local star simulator through
 * UpdateUniversalPosition from starPos and the camera pose, then applies starRot before the base
 * update. UpdateUniversalPosition maps the star into view space and orients it. It also scales the
 * body and halo and switches the body, halo, atmosphere, effect and flare renderers by distance,
 * luminosity and whether the star is a black hole.
 */
using System;
using UnityEngine;

public class CSE_Blackhole : CutsceneExecutor
{
    [Header("Others")]
    public Vector3 starPos;

    /// <summary>
    /// Euler angles in degrees, multiplied into the star's rotation after each positioning pass.
    /// </summary>
    public Vector3 starRot;

    private SpaceSector sector;

    private StarData star;

    private PlanetData planet;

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
        sector = director.sector;
        star = director.localStar;
        planet = director.localPlanet;
        hive = director.hive;
        director.SetPlanetModelState(false);
        director.SetFactoryModelState(false);
        director.SetSpaceModelState(false);
        // Ships and trash are both hidden here; _OnClose re-enables only ships.
        director.SetRenderShipTrash(false, false);
        sector.model.gpuiManager.disableRelays = true;
        sector.model.disableCarriers = true;
    }

    protected override void _OnClose()
    {
        base._OnClose();
        director.SetRenderShipTrash(true, false);
        sector.model.gpuiManager.disableRelays = false;
        sector.model.disableCarriers = false;
    }

    protected override void _OnUpdate()
    {
        var starSimulator = GameMain.universeSimulator.LocalStarSimulator();
        UpdateUniversalPosition(starSimulator, starPos, camPose.position, camPose.rotation);
        // The rotation is applied after positioning so the forward reset cannot overwrite it.
        // Because it multiplies into the current rotation, it compounds frame by frame until
        // UpdateUniversalPosition re-aims forward.
        starSimulator.transform.rotation *= Quaternion.Euler(starRot);
        base._OnUpdate();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }
    
    public void UpdateUniversalPosition(StarSimulator starSimulator, VectorLF3 overridePos, Vector3 cameraPos, Quaternion cameraRot)
    {
        var starData = starSimulator.starData;
        var num = overridePos;
        // overridePos and the camera position are mapped to a view-space position and a scale
        // rate. num3 is the distance of overridePos from the origin, and num4 and num5 are that
        // distance divided by 40000 and by 2400000.
        UniverseSimulator.VirtualMapping(num.x, num.y, num.z, cameraPos, out var starPos, out var rate);
        starSimulator.transform.localPosition = starPos;
        var num2 = rate;
        var num3 = System.Math.Sqrt(num.x * num.x + num.y * num.y + num.z * num.z);
        var num4 = (float)(num3 / 40000.0);
        var num5 = (float)(num3 / 2400000.0);
        var num6 = num3;
        Vector3 vector = new Vector3((float)(num.x / num3), (float)(num.y / num3), (float)(num.z / num3));
        Vector3 vector2 = starSimulator.transform.TransformDirection(new Vector3(0f, 0f, 1f));
        Vector3 vector3 = vector - vector2;
        // Forward is re-aimed only when the squared gap between the current forward and vector
        // exceeds a threshold. The threshold is 0.01 once num5 passes 1 and 1E-10 otherwise, so a
        // farther target tolerates more drift.
        if (vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z > ((num5 > 1f) ? 0.01 : 1E-10))
        {
            starSimulator.transform.forward = vector;
        }
        // num7 rises from 0 to 1 as num4 / radius + 1 goes from e to e cubed. ln e = 1 gives (1 -
        // 1) * 0.5 = 0, and ln e³ = 3 gives 1; values outside this range are clamped. num8 takes 1
        // - num7 before num7 is cubed.
        var num7 = ((float)System.Math.Log((double)(num4 / starData.radius + 1f)) - 1f) * 0.5f;
        if (num7 > 1f)
        {
            num7 = 1f;
        }
        else if (num7 < 0f)
        {
            num7 = 0f;
        }
        var num8 = 1f - num7;
        num7 = num7 * num7 * num7;
        // Above 1, num9 is damped by two log steps. num5 = 0 gives 20 / 3 ≈ 6.67, then ln + 1 ≈
        // 2.90, then ln + 1 ≈ 2.06.
        var num9 = 20f / (num5 + 3f);
        var num10 = starData.luminosity;
        if (num9 > 1f)
        {
            num9 = (float)System.Math.Log((double)num9) + 1f;
            num9 = (float)System.Math.Log((double)num9) + 1f;
        }
        // Luminosity above 1 is compressed once in the same way.
        if (num10 > 1f)
        {
            num10 = (float)System.Math.Log((double)num10) + 1f;
        }
        var num11 = num9 * num10;
        // A product below 1 is pulled halfway toward 1, so 0.6 becomes 0.8.
        if (num11 < 1f)
        {
            num11 = num11 * 0.5f + 0.5f;
        }
        // Halo size grows with rate to the 0.15 power and num11 to the 0.4 power, and shrinks
        // further for a radius below 1. num11 is afterwards weighted by the cubed num7 for the
        // flare.
        var num12 = (float)System.Math.Pow((double)num2, 0.15);
        num12 *= (float)System.Math.Pow((double)num11, 0.4);
        if (starData.radius < 1f)
        {
            num12 *= starData.radius;
        }
        num11 *= num7;
        starSimulator.sunFlare.brightness = num8 * 0.1f;
        var num13 = num2 * 6000f * starData.radius;
        var num14 = num12 * 3000f;
        var num15 = starSimulator.bodyRenderer.transform.localScale.x - num13;
        // Body and halo scales are only written when they differ from the current x scale by more
        // than 1 unit, so small drifts leave the transforms untouched.
        if (num15 > 1f || num15 < -1f)
        {
            starSimulator.bodyRenderer.transform.localScale = new Vector3(num13, num13, num13);
        }
        num15 = starSimulator.haloRenderer.transform.localScale.x - num14;
        if (num15 > 1f || num15 < -1f)
        {
            starSimulator.haloRenderer.transform.localScale = new Vector3(num14, num14, num14);
        }
        var quaternion = Quaternion.Inverse(GameMain.data.relativeRot);
        if (starSimulator.objectGroup != null)
        {
            starSimulator.objectGroup.transform.rotation = quaternion;
            starSimulator.objectGroup.transform.localScale = new Vector3(num2, num2, num2);
        }
        // A black hole never enables the body, atmosphere or effect renderers. The body also needs
        // rate above 0.001, the halo needs num7 above 1E-05 and the flare needs num8 above 1E-05.
        var flag = starData.type == EStarType.BlackHole;
        var flag2 = num2 > 0.001f && !flag;
        if (starSimulator.bodyRenderer.enabled != flag2)
        {
            starSimulator.bodyRenderer.enabled = flag2;
        }
        var flag3 = num7 > 1E-05f;
        if (starSimulator.haloRenderer.enabled != flag3)
        {
            starSimulator.haloRenderer.enabled = flag3;
        }
        var flag4 = !flag;
        if (starSimulator.atmosRenderer.enabled != flag4)
        {
            starSimulator.atmosRenderer.enabled = flag4;
        }
        var flag5 = !flag;
        if (starSimulator.effectRenderer.enabled != flag5)
        {
            starSimulator.effectRenderer.enabled = flag5;
        }
        var flag6 = num8 > 1E-05f;
        if (starSimulator.sunFlare.enabled != flag6)
        {
            starSimulator.sunFlare.enabled = flag6;
        }
        var num16 = 1f;
        if (GameMain.data.guideMission != null)
        {
            // num16 is 8 up to an elapseTime of 40 and falls linearly to 1 at 60, for example 4.5
            // at 50. It scales only the main-sequence range.
            num16 = 8f - 7f * Mathf.Clamp01((GameMain.data.guideMission.elapseTime - 40f) / 20f);
        }
        // The type-based ranges and the black-hole changes below apply only when starData is the
        // game's local star.
        if (GameMain.localStar == starData)
        {
            var num17 = 1f;
            var num18 = 0f;
            if (starData.type == EStarType.MainSeqStar)
            {
                num17 = num13 * 0.7f * num16;
                num18 = num13 * 0.3f * num16;
            }
            else if (starData.type == EStarType.GiantStar)
            {
                num17 = num13 * 6f;
                num18 = num13 * 3f;
            }
            else if (starData.type == EStarType.WhiteDwarf)
            {
                num17 = num13 * 12f;
                num18 = num13 * 6f;
            }
            else if (starData.type == EStarType.NeutronStar)
            {
                num17 = num13 * 12f;
                num18 = num13 * 6f;
            }
            else
            {
                num17 = num13 * 100f;
                num18 = num13 * 50f;
            }
            var t = Mathf.InverseLerp(num17, num18, (float)num6);
            if (starData.type == EStarType.BlackHole)
            {
                starSimulator.massRenderer.gameObject.SetActive(false);
                starSimulator.atmosRenderer.gameObject.SetActive(false);
                starSimulator.effect.gameObject.SetActive(false);
                // For a black hole, the mass, atmosphere and effect objects are deactivated and
                // the flare brightness is scaled by num11. The flare turns off when num11 is 0.001
                // or below.
                starSimulator.sunFlare.brightness *= num11;
                var flag7 = num11 > 0.001f;
                if (starSimulator.sunFlare.enabled != flag7)
                {
                    starSimulator.sunFlare.enabled = flag7;
                }
            }
        }
    }
}
