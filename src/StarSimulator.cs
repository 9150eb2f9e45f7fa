/*
 * Drives the on-screen look of one star from its StarData. SetStarData picks colors, flare and
 * per-star material instances once, and it needs universeSimulator assigned first.
 * UpdateUniversalPosition, called from UniverseSimulator.GameTick with the player and camera pose,
 * places the star through UniverseSimulator.VirtualMapping and sizes its body and halo. For the
 * local star it also fades between the distant look (body, halo, flare) and the close-up look
 * (mass, atmosphere, particle effect). LateUpdate then publishes sun direction and sunset colors
 * as global shader values for the local star and sets render order, and every material instance
 * created here is destroyed in OnDestroy.
 */
using System;
using UnityEngine;

public class StarSimulator : MonoBehaviour
{
    /// <summary>
    /// xyz is the world position and w carries the scaled view radius (0 without star data), so
    /// shaders reading _SunPos get center and size in one vector; both properties depend on
    /// visualScale and change after each UpdateUniversalPosition.
    /// </summary>
    public Vector4 posVector => (Vector4)transform.position + new Vector4(0, 0, 0, starData == null ? 0 : starData.viewRadius * visualScale);
    public float solidRadius => starData != null ? starData.viewRadius * visualScale : 0f;
    public void SetStarData(StarData star)
    {
        starData = star;
        // Color and spectrum come from the star only while sunColorParam is negative, as its
        // initial -1 is; a non-negative value set beforehand, or left by an earlier call, is kept
        // instead of the star's own.
        if (sunColorParam < 0)
        {
            sunColorParam = star.color;
            sunSpectParam = star.spectr;
        }

        // Every gradient is sampled at the same color parameter, so one number drives body, halo,
        // sunset, light and atmosphere tints together.
        bodyMaterial.SetColor("_SunCenterColor", universeSimulator.sunBodyColor1.Evaluate(sunColorParam));
        bodyMaterial.SetColor("_SunGlowColor", universeSimulator.sunBodyColor2.Evaluate(sunColorParam));
        haloMaterial.color = universeSimulator.sunHaloColor.Evaluate(sunColorParam);
        sunsetColor0 = universeSimulator.sunsetColor0.Evaluate(sunColorParam);
        sunsetColor1 = universeSimulator.sunsetColor1.Evaluate(sunColorParam);
        sunsetColor2 = universeSimulator.sunsetColor2.Evaluate(sunColorParam);
        sunLight.color = universeSimulator.sunLightColor.Evaluate(sunColorParam);
        sunLight.intensity = universeSimulator.sunLightMultiplier.Evaluate(sunColorParam);
        sunLightColorInSpace = universeSimulator.sunLightColorInSpace.Evaluate(sunColorParam);
        sunAtmosColor = universeSimulator.sunAtmosColor.Evaluate(sunColorParam);
        sunriseAtmosColor = universeSimulator.sunriseAtmosColor.Evaluate(sunColorParam);

        // Known spectral classes pick their flare; any other value falls back on the star type,
        // with sunFlareX for anything that is neither a neutron star nor a black hole.
        switch (sunSpectParam)
        {
            case ESpectrType.M:
                sunFlare.flare = universeSimulator.sunFlareM;
                break;
            case ESpectrType.K:
                sunFlare.flare = universeSimulator.sunFlareK;
                break;
            case ESpectrType.G:
                sunFlare.flare = universeSimulator.sunFlareG;
                break;
            case ESpectrType.F:
                sunFlare.flare = universeSimulator.sunFlareF;
                break;
            case ESpectrType.A:
                sunFlare.flare = universeSimulator.sunFlareA;
                break;
            case ESpectrType.B:
                sunFlare.flare = universeSimulator.sunFlareB;
                break;
            case ESpectrType.O:
                sunFlare.flare = universeSimulator.sunFlareO;
                break;
            default:
                if (star.type == EStarType.NeutronStar)
                {
                    sunFlare.flare = universeSimulator.sunFlareN;
                }
                else if (star.type == EStarType.BlackHole)
                {
                    sunFlare.flare = universeSimulator.sunFlareD;
                }
                else
                {
                    sunFlare.flare = universeSimulator.sunFlareX;
                }
                break;
        }

        // Black holes and neutron stars get an extra child group holding a prefab handler;
        // UpdateUniversalPosition rotates and scales this group whenever it is non-null.
        if (star.type == EStarType.BlackHole)
        {
            this.objectGroup = new GameObject("object");
            this.objectGroup.transform.parent = base.transform;
            this.objectGroup.transform.localPosition = Vector3.zero;
            this.objectGroup.transform.localRotation = Quaternion.identity;
            this.objectGroup.transform.localScale = Vector3.one;
            this.blackHole = UnityEngine.Object.Instantiate<BlackHoleHandler>(Configs.builtin.blackHolePrefab, this.objectGroup.transform);
            // The unscaled view radius is passed here; visualScale reaches the handler through the
            // group's localScale set each update.
            this.blackHole.radius = this.starData.viewRadius;
        }
        else if (star.type == EStarType.NeutronStar)
        {
            this.objectGroup = new GameObject("object");
            this.objectGroup.transform.parent = base.transform;
            this.objectGroup.transform.localPosition = Vector3.zero;
            this.objectGroup.transform.localRotation = Quaternion.identity;
            this.objectGroup.transform.localScale = Vector3.one;
            this.neutronStar = UnityEngine.Object.Instantiate<NeutronStarHandler>(Configs.builtin.neutronStarPrefab, this.objectGroup.transform);
            this.neutronStar.gameData = GameMain.data;
            this.neutronStar.starData = star;
            this.neutronStar.galaxyData = star.galaxy;
        }

        // Runs after the gradient sampling above, so these fixed colors replace the light tints
        // for neutron stars and white dwarfs.
        if (star.type == EStarType.NeutronStar)
        {
            sunLight.color = universeSimulator.neutronSunLightColor;
            sunLightColorInSpace = universeSimulator.neutronSunLightColorInSpace;
        }
        else if (star.type == EStarType.WhiteDwarf)
        {
            sunLight.color = universeSimulator.whiteDwarfSunLightColor;
            sunLightColorInSpace = universeSimulator.whiteDwarfSunLightColorInSpace;
        }

        // Must come before the reads below, which take their values from the fresh material
        // instances.
        GetStarMaterialInsts(star);

        // These base values are stored so every later rescale starts from the material default
        // instead of compounding on an already scaled value.
        _atmo_param = atmoMaterial.GetFloat("_AtmoThickness");
        _effect_param = effectMaterial.GetFloat("_Radius1");

        atmoMaterial.SetVector("_SunPos", posVector);
        // With _AtmoThickness 1 and solidRadius 50, the thickness becomes 1 * 50 * 0.04 = 2.
        atmoMaterial.SetFloat("_AtmoThickness", _atmo_param * solidRadius * 0.040f);
        effectMaterial.SetVector("_SunPos", posVector);
        effectMaterial.SetFloat("_Radius1", _effect_param * solidRadius * 0.04f);
        massRenderer.transform.localScale = Vector3.one * (float)(solidRadius * 2.0);

        atmosRenderer.transform.localScale = Vector3.one * (float)(solidRadius * 7.0);
        atmosRenderer.transform.localPosition = new Vector3(0f, 0f, 0.6f * solidRadius);
        blackRenderer.transform.localScale = Vector3.one * (float)(solidRadius * 2.0);

        effect.transform.localScale = Vector3.one * (0.04f * solidRadius);

        // The close-up pieces start hidden; UpdateUniversalPosition shows them only for the local
        // star once it is close enough.
        massRenderer.gameObject.SetActive(false);
        effect.gameObject.SetActive(false);
    }

    private void Awake()
    {
        // Copies the shared materials so per-star colors and per-frame multipliers do not alter
        // the asset or other stars using it.
        bodyMaterial = Instantiate(bodyRenderer.sharedMaterial);
        haloMaterial = Instantiate(haloRenderer.sharedMaterial);
        bodyRenderer.sharedMaterial = bodyMaterial;
        haloRenderer.sharedMaterial = haloMaterial;
    }
    private void OnDestroy()
    {
        // Destroys each material instance this component created, both the copies from Awake and
        // the blended ones.
        if (this.bodyMaterial != null)
        {
            UnityEngine.Object.Destroy(bodyMaterial);
            bodyMaterial = null;
        }

        if (this.haloMaterial != null)
        {
            UnityEngine.Object.Destroy(haloMaterial);
            haloMaterial = null;
        }

        if (this.massMaterial != null)
        {
            UnityEngine.Object.Destroy(this.massMaterial);
            this.massMaterial = null;
        }

        if (this.atmoMaterial != null)
        {
            UnityEngine.Object.Destroy(this.atmoMaterial);
            this.atmoMaterial = null;
        }

        if (this.effectMaterial != null)
        {
            UnityEngine.Object.Destroy(this.effectMaterial);
            this.effectMaterial = null;
        }
    }

    /// <summary>
    /// Replaces the three blended materials with fresh instances for the star, destroying any
    /// earlier ones first so repeated calls do not leave old instances behind.
    /// </summary>
    private void GetStarMaterialInsts(StarData star)
    {
        if (this.massMaterial != null)
        {
            UnityEngine.Object.Destroy(this.massMaterial);
            this.massMaterial = null;
        }

        if (this.atmoMaterial != null)
        {
            UnityEngine.Object.Destroy(this.atmoMaterial);
            this.atmoMaterial = null;
        }

        if (this.effectMaterial != null)
        {
            UnityEngine.Object.Destroy(this.effectMaterial);
            this.effectMaterial = null;
        }

        this.massMaterial = this.massMatBlender.GetInstMaterial(star);
        this.atmoMaterial = this.atmoMatBlender.GetInstMaterial(star);
        this.effectMaterial = this.effectMatBlender.GetInstMaterial(star);
        this.massRenderer.sharedMaterial = this.massMaterial;
        this.atmosRenderer.sharedMaterial = this.atmoMaterial;
        this.effectRenderer.sharedMaterial = this.effectMaterial;
        // Giant stars get their noise tile multiplied and chaos tile divided by 3 on both the mass
        // and effect materials, e.g. noise 2 becomes 6 and chaos 3 becomes 1.
        if (star.type == EStarType.GiantStar)
        {
            this.massMaterial.SetFloat("_NoiseTile", this.massMaterial.GetFloat("_NoiseTile") * 3f);
            this.massMaterial.SetFloat("_ChaosTile", this.massMaterial.GetFloat("_ChaosTile") / 3f);
            this.effectMaterial.SetFloat("_NoiseTile", this.effectMaterial.GetFloat("_NoiseTile") * 3f);
            this.effectMaterial.SetFloat("_ChaosTile", this.effectMaterial.GetFloat("_ChaosTile") / 3f);
        }
    }

    /// <summary>
    /// Per-tick placement, sizing and fading of this star relative to the viewer; playerLPos and
    /// cameraRot are used only for the local star's atmosphere placement.
    /// </summary>
    public void UpdateUniversalPosition(Vector3 playerLPos, VectorLF3 playerUPos, Vector3 cameraPos, Quaternion cameraRot)
    {
        // Nothing is placed before SetStarData has run.
        if (starData == null) return;
        PlanetData localPlanet = GameMain.localPlanet;
        // Marks giant stars whose spectral value is at most 2; these get a 1.4x body, doubled
        // atmosphere thickness and a wider effect radius below.
        bool flag = starData.type == EStarType.GiantStar && (int)starData.spectr <= 2;
        VectorLF3 uPosition = starData.uPosition;
        // On a planet the offset is taken from the planet and turned into its rotating frame, so
        // stars move with the planet's spin; in space it is simply relative to the player.
        if (localPlanet != null)
        {
            uPosition -= localPlanet.uPosition;
            uPosition = Maths.QInvRotateLF(localPlanet.runtimeRotation, uPosition);
        }
        else
        {
            uPosition -= playerUPos;
        }
        uPosition *= (double)testPosition;
        Vector3 localPosition;
        float num;
        UniverseSimulator.VirtualMapping(uPosition.x, uPosition.y, uPosition.z, cameraPos, out localPosition, out num);
        base.transform.localPosition = localPosition;
        visualScale = num;
        // num2 is the distance after testPosition scaling; num3 and num4 are that distance divided
        // by fixed constants and serve as distance measures for fading and for the turn threshold.
        double num2 = Math.Sqrt(uPosition.x * uPosition.x + uPosition.y * uPosition.y + uPosition.z * uPosition.z);
        float num3 = (float)(num2 / 40000.0);
        float num4 = (float)(num2 / 2400000.0);
        this.runtimeDist = num2;
        Vector3 vector;
        vector.x = (float)(uPosition.x / num2);
        vector.y = (float)(uPosition.y / num2);
        vector.z = (float)(uPosition.z / num2);
        Vector3 vector2 = base.transform.TransformDirection(new Vector3(0f, 0f, 1f));
        Vector3 vector3 = vector - vector2;
        // Re-aims the star only when its direction changed measurably, with squared difference
        // over 1e-10 while num4 is at most 1 and over 0.01 farther out, which skips constant tiny
        // rotations of distant stars.
        if (vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z > ((num4 <= 1f) ? 1E-10 : 0.01))
        {
            base.transform.forward = vector;
        }
        // Halo fade from distance relative to star radius: 0 while num3/radius is at most e-1
        // (about 1.72), 1 from e^3-1 (about 19.1), and e^2-1 gives 0.5. num6 is taken before
        // cubing, so the flare fades out as the halo fades in.
        float num5 = ((float)Math.Log((double)(num3 / starData.radius + 1f)) - 1f) * 0.5f;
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
        // num7 grows as distance shrinks and is compressed by two logs above 1 (num4 = 0 gives
        // 20/3, about 6.67, then about 2.06); luminosity above 1 gets one log. A product below 1
        // is lifted halfway toward 1, e.g. 0.4 becomes 0.7.
        float num7 = 20f / (num4 + 3f);
        float num8 = starData.luminosity;
        if (num7 > 1f)
        {
            num7 = (float)Math.Log((double)num7) + 1f;
            num7 = (float)Math.Log((double)num7) + 1f;
        }
        if (num8 > 1f)
        {
            num8 = (float)Math.Log((double)num8) + 1f;
        }
        float num9 = num7 * num8;
        if (num9 < 1f)
        {
            num9 = num9 * 0.5f + 0.5f;
        }
        // Halo size grows weakly with visualScale and num9, and stars with radius below 1 shrink
        // it further in proportion.
        float num10 = (float)Math.Pow((double)visualScale, 0.15);
        num10 *= (float)Math.Pow((double)num9, 0.4);
        if (starData.radius < 1f)
        {
            num10 *= starData.radius;
        }
        // Multiplying by the cubed fade makes halo intensity 0 wherever num5 is 0.
        num9 *= num5;
        this.haloMaterial.SetFloat("_Multiplier", num9 * 1.5f);     
        
        this.sunFlare.brightness = num6 * 0.1f;
        // num11 is the target body scale and num12 the halo scale; each scale is rewritten only
        // when off by more than 1 unit, so small per-frame changes leave the transforms alone.
        float num11 = visualScale * 6000f * starData.radius;
        float num12 = num10 * 3000f;
        float num13 = bodyRenderer.transform.localScale.x - num11;
        if (num13 > 1f || num13 < -1f)
        {
            if (flag)
            {
                bodyRenderer.transform.localScale = new Vector3(num11 * 1.4f, num11 * 1.4f, num11 * 1.4f);
            }
            else
            {
                bodyRenderer.transform.localScale = new Vector3(num11, num11, num11);
            }
        }
        num13 = haloRenderer.transform.localScale.x - num12;
        if (num13 > 1f || num13 < -1f)
        {
            haloRenderer.transform.localScale = new Vector3(num12, num12, num12);
        }
        // The inverse of the game's relative rotation, applied to the black hole or neutron star
        // group and, for the local star, to the mass and effect meshes.
        Quaternion rhs = Quaternion.Inverse(GameMain.data.relativeRot);
        if (this.objectGroup != null)
        {
            this.objectGroup.transform.rotation = rhs;
            this.objectGroup.transform.localScale = new Vector3(visualScale, visualScale, visualScale);
        }
        bool flag2 = starData.type == EStarType.BlackHole;
        // Each enabled flag is assigned only when it would change; black holes never show body,
        // atmosphere or effect renderers, and the body hides once visualScale is at or below
        // 0.001.
        if (bodyRenderer.enabled != (visualScale > 0.001f && !flag2))
        {
            bodyRenderer.enabled = (visualScale > 0.001f && !flag2);
        }
        if (haloRenderer.enabled != num5 > 1E-05f)
        {
            haloRenderer.enabled = (num5 > 1E-05f);
        }
        if (atmosRenderer.enabled != !flag2)
        {
            atmosRenderer.enabled = !flag2;
        }
        if (effectRenderer.enabled != !flag2)
        {
            effectRenderer.enabled = !flag2;
        }
        if (this.sunFlare.enabled != num6 > 1E-05f)
        {
            this.sunFlare.enabled = num6 > 1E-05f;
        }
        float num14 = 1f;
        // During a guide mission the type-0 fade distances are stretched: factor 8 until
        // elapseTime 40, falling linearly to 1 at 60, so 50 gives 4.5.
        if (GameMain.data.guideMission != null)
        {
            num14 = 8f - 7f * Mathf.Clamp01((GameMain.data.guideMission.elapseTime - 40f) / 20f);
        }
        // Only the local star blends between its distant body and close-up pieces; any other star
        // goes to the deactivation at the end.
        if (GameMain.localStar == starData)
        {
            float num15 = 1f;
            float num16 = 0f;
            // num15 is the distance where the close-up look begins and num16 where it is complete,
            // both multiples of the body scale num11.
            if ((int)starData.type == 0)
            {
                num15 = num11 * 0.7f * num14;
                num16 = num11 * 0.3f * num14;
            }
            else if (starData.type == EStarType.GiantStar)
            {
                num15 = num11 * 6f;
                num16 = num11 * 3f;
            }
            else if (starData.type == EStarType.WhiteDwarf)
            {
                num15 = num11 * 12f;
                num16 = num11 * 6f;
            }
            else if (starData.type == EStarType.NeutronStar)
            {
                num15 = num11 * 12f;
                num16 = num11 * 6f;
            }
            else
            {
                num15 = num11 * 100f;
                num16 = num11 * 50f;
            }
            // num17 is 0 at or beyond num15 and 1 at or within num16; for a giant with num11 =
            // 1000 the range is 6000 to 3000, so distance 4500 gives 0.5 and a body multiplier of
            // 0.5.
            float num17 = Mathf.InverseLerp(num15, num16, (float)this.runtimeDist);
            bodyMaterial.SetFloat("_Multiplier", 1f - num17);
            // Black holes keep the close-up pieces hidden and dim their flare by num9 instead.
            if (starData.type == EStarType.BlackHole)
            {
                massRenderer.gameObject.SetActive(false);
                atmosRenderer.gameObject.SetActive(false);
                effect.gameObject.SetActive(false);
                this.sunFlare.brightness *= num9;
                if (this.sunFlare.enabled != (num9 > 0.001f))
                {
                    this.sunFlare.enabled = (num9 > 0.001f);
                }
            }
            else if (num17 > 0.001f)
            {
                massRenderer.gameObject.SetActive(true);
                effect.gameObject.SetActive(true);
                atmosRenderer.gameObject.SetActive(true);
                massRenderer.transform.rotation = rhs;
                effectRenderer.transform.rotation = rhs;
                massMaterial.SetFloat("_Multiplier", num17 * 4f);
                atmoMaterial.SetFloat("_Multiplier", num17);
                atmoMaterial.SetVector("_SunPos", posVector);
                // The flagged giants get a 10% larger w in the effect's _SunPos.
                if (flag)
                {
                    effectMaterial.SetVector("_SunPos", new Vector4(posVector.x, posVector.y, posVector.z, posVector.w * 1.1f));
                }
                else
                {
                    effectMaterial.SetVector("_SunPos", posVector);
                }
                effectMaterial.SetFloat("_Intensity", num17);
                if (effect.isStopped)
                {
                    effect.Play();
                }
                // Recomputed each frame from the stored base values because solidRadius follows
                // visualScale.
                if (flag)
                {
                    atmoMaterial.SetFloat("_AtmoThickness", _atmo_param * solidRadius * 0.040f * 2f);
                    effectMaterial.SetFloat("_Radius1", _effect_param * solidRadius * 0.04f  * 1.2f);
                }
                else
                {
                    atmoMaterial.SetFloat("_AtmoThickness", _atmo_param * solidRadius * 0.040f);
                    effectMaterial.SetFloat("_Radius1", _effect_param * solidRadius * 0.04f);
                }
                massRenderer.transform.localScale = Vector3.one * (float)(solidRadius * 2.0);
                // The atmosphere shell is centered on the player and turned with the camera rather
                // than placed at the star.
                atmosRenderer.transform.position = playerLPos;
                atmosRenderer.transform.rotation = cameraRot;
                atmosRenderer.transform.localScale = Vector3.one * (float)(solidRadius * 7.0);     
                effect.transform.localScale = Vector3.one * (0.04f * solidRadius);
                // The flare dims as the close-up look takes over and switches off once brightness
                // reaches 0.001.
                this.sunFlare.brightness *= 1f - num17;
                if (this.sunFlare.enabled != (this.sunFlare.brightness > 0.001f))
                {
                    this.sunFlare.enabled = (this.sunFlare.brightness > 0.001f);
                }
            }
            else
            {
                massRenderer.gameObject.SetActive(false);
                atmosRenderer.gameObject.SetActive(false);
                effect.gameObject.SetActive(false);
            }

            // The black backing mesh is kept at the body diameter for the local star.
            blackRenderer.transform.localScale = Vector3.one * (float)(this.solidRadius * 2f);
            return;
        }
        // Non-local stars hide the close-up pieces, checking activeSelf first so SetActive is
        // called only on a change.
        if (massRenderer.gameObject.activeSelf)
        {
            massRenderer.gameObject.SetActive(false);
        }
        if (atmosRenderer.gameObject.activeSelf)
        {
            atmosRenderer.gameObject.SetActive(false);
        }
        if (effect.gameObject.activeSelf)
        {
            effect.gameObject.SetActive(false);
        }
        return;
    }

    private void LateUpdate()
    {
        // The directional light is on only for the local star outside whiteMode0.
        sunLight.enabled = (GameMain.localStar == starData && !FactoryModel.whiteMode0);
        if (GameMain.localStar == starData)
        {
            if (!FactoryModel.whiteMode0)
            {
                // The sun direction is the star's forward, which UpdateUniversalPosition aims from
                // the viewer toward the star; useSunsetColor blends from white at 0 to the star's
                // sunset colors at 1.
                Vector3 forward = base.transform.forward;
                Shader.SetGlobalVector("_Global_SunDir", new Vector4(forward.x, forward.y, forward.z, 0f));
                Shader.SetGlobalColor("_Global_SunsetColor0", Color.Lerp(Color.white, this.sunsetColor0, this.useSunsetColor));
                Shader.SetGlobalColor("_Global_SunsetColor1", Color.Lerp(Color.white, this.sunsetColor1, this.useSunsetColor));
                Shader.SetGlobalColor("_Global_SunsetColor2", Color.Lerp(Color.white, this.sunsetColor2, this.useSunsetColor));
            }
            else
            {
                // In whiteMode0 the camera light turns toward 0.75 of the player position with its
                // own position as up, the global sun direction is the opposite of its facing, and
                // sunset tints are plain white.
                Transform transform = GameCamera.instance.camLight.transform;
                transform.rotation = Quaternion.LookRotation((GameMain.mainPlayer.position * 0.75f - transform.position).normalized, transform.position.normalized);
                Vector3 vector = -GameCamera.instance.camLight.transform.forward;
                Shader.SetGlobalVector("_Global_SunDir", new Vector4(vector.x, vector.y, vector.z, 0f));
                Shader.SetGlobalColor("_Global_SunsetColor0", Color.white);
                Shader.SetGlobalColor("_Global_SunsetColor1", Color.white);
                Shader.SetGlobalColor("_Global_SunsetColor2", Color.white);
            }
            if (this.atmosRenderer.gameObject.activeSelf)
            {
                this.atmosRenderer.transform.rotation = GameCamera.main.transform.rotation;
            }
        }
        
        // The local star's body and halo render at queue 2981, after other stars at 2979.
        this.bodyMaterial.renderQueue = (GameMain.localStar == this.starData ? 2981 : 2979);
        this.haloMaterial.renderQueue = (GameMain.localStar == this.starData ? 2981 : 2979);
        // The black backing renderer shows only for a local star that is not a black hole.
        this.blackRenderer.enabled = (GameMain.localStar == this.starData && !(this.starData.type == EStarType.BlackHole));
        this.GpuAnalysis();
    }

    /// <summary>
    /// When the GPU profiler is on, records one Universe entry per visible renderer with its mesh
    /// vertex count, and four units per live particle for a playing effect.
    /// </summary>
    private void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            Renderer renderer = null;
            Mesh sharedMesh = null;
            renderer = bodyRenderer;
            if(renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
            {
                sharedMesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, sharedMesh.vertexCount);
            }
            renderer = haloRenderer;
            if(renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
            {
                sharedMesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, sharedMesh.vertexCount);
            }
            renderer = massRenderer;
            if(renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
            {
                sharedMesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, sharedMesh.vertexCount);
            }
            renderer = blackRenderer;
            if(renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
            {
                sharedMesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, sharedMesh.vertexCount);
            }
            renderer = atmosRenderer;
            if (renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
            {
                sharedMesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, sharedMesh.vertexCount);
            }
            if(effect != null && effect.gameObject.activeInHierarchy && effect.isPlaying)
            {
                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, effect.particleCount * 4);
            }
        }
    }

    /// <summary>
    /// Source of the gradients, flares and fixed colors read in SetStarData.
    /// </summary>
    public UniverseSimulator universeSimulator;

    public StarData starData;

    public Renderer bodyRenderer;

    public Renderer haloRenderer;

    public Renderer massRenderer;

    public Renderer blackRenderer;

    public Renderer atmosRenderer;

    public ParticleSystem effect;

    public Renderer effectRenderer;

    public LensFlare sunFlare;

    public Light sunLight;

    /// <summary>
    /// Created only for black holes and neutron stars; null otherwise.
    /// </summary>
    public GameObject objectGroup;

    public BlackHoleHandler blackHole;

    public NeutronStarHandler neutronStar;

    /// <summary>
    /// Distance from the viewer reference to the star before virtual mapping, compared against the
    /// fade distances.
    /// </summary>
    public double runtimeDist;

    public float lightMultiplier = 1f;

    /// <summary>
    /// Scale from VirtualMapping: 1 within 10000 units of the camera, smaller farther out.
    /// </summary>
    public float visualScale = 1f;

    public Color sunAtmosColor;

    public Color sunriseAtmosColor;

    public Color sunLightColorInSpace;

    public Color sunsetColor0 = Color.white;

    public Color sunsetColor1 = Color.white;

    public Color sunsetColor2 = Color.white;

    public float useSunsetColor = 1f;

    /// <summary>
    /// Material instances owned by this component and destroyed in OnDestroy.
    /// </summary>
    private Material bodyMaterial;

    private Material haloMaterial;

    private Material massMaterial;

    private Material atmoMaterial;

    private Material effectMaterial;

    public StarMaterialBlender massMatBlender;

    public StarMaterialBlender atmoMatBlender;

    public StarMaterialBlender effectMatBlender;

    /// <summary>
    /// Material defaults read right after instancing, used as the unscaled base for atmosphere
    /// thickness and effect radius.
    /// </summary>
    private float _atmo_param;

    private float _effect_param;

    /// <summary>
    /// Negative means unset, letting SetStarData take color and spectrum from the star.
    /// </summary>
    public float sunColorParam = -1f;

    public ESpectrType sunSpectParam = ESpectrType.X;

    /// <summary>
    /// Multiplier on the star's offset before mapping; 1 leaves positions unchanged.
    /// </summary>
    public float testPosition = 1f;
}
