/*
 * Renders a 3D minimap through its own camera into a 360×360 half-float render texture, and the
 * camera is enabled only while the control is open. Each LateUpdate sets scaleRatio first, then
 * the globe material, the star-system model, the player dot and the camera pose, so every later
 * step uses this frame's ratio. On a planet the globe is drawn at radius 0.5. In space the local
 * star is drawn with one orbit object per planet. Those objects are rebuilt only when the
 * displayed star changes, and their poses and shader inputs are refreshed every frame.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class UIRadarMap3DControl : ManualBehaviour
{
    public Camera cam;
    public Camera genCam; //这个是生成“不拉远距离雾效的图像”所用的摄像机
    private RenderTexture rtex;
    private RenderTexture rtex_2;
    public RenderTexture renderTexture
    {
        get
        {
            return rtex;
        }
    }

    public RenderTexture genRenderTexture
    {
        get
        {
            return rtex;
        }
    }

    public MeshRenderer globeBodyRenderer;

    public Renderer playerDot;

    public GameObject spaceGlobeObject;

    public Transform planetarySystemTrans;

    public Renderer starBodyRenderer;

    public UIRadarMapPlanetOrbit planetOrbitPrefab;

    [NonSerialized]
    public UIRadarMapPlanetOrbit[] planetOrbits;

    [NonSerialized]
    public Material starmat;

    [NonSerialized]
    public double scaleRatio = 2.5E-06;

    private StarData showingStar;

    protected override void _OnCreate()
    {
        this.rtex = new RenderTexture(360, 360, 24, RenderTextureFormat.ARGBHalf);
        this.rtex.filterMode = FilterMode.Bilinear;
        this.cam.targetTexture = this.rtex;

        // Planets are stored by their index in the star, so a star's planet count must stay within
        // these 256 slots.
        this.planetOrbits = new UIRadarMapPlanetOrbit[256];

        // A private copy of the star material lets the tint change without touching the shared
        // asset; _OnDestroy frees this copy.
        this.starmat = UnityEngine.Object.Instantiate<Material>(this.starBodyRenderer.sharedMaterial);
        this.starBodyRenderer.sharedMaterial = this.starmat;
    }

    protected override void _OnDestroy()
    {
        this.rtex.Release();
        UnityEngine.Object.Destroy(this.rtex);
        this.rtex = null;
        this.planetOrbits = null;
        UnityEngine.Object.Destroy(this.starmat);
    }

    protected override void _OnOpen()
    {
        this.cam.enabled = true;
    }

    protected override void _OnClose()
    {
        this.cam.enabled = false;
    }

    protected override void _OnLateUpdate()
    {
        this.DetermineRatio();
        this.DetermineGlobeMaterial();
        this.DeterminePlanetarySystem();
        this.DeterminePlayer();
        this.DetermineCamera();
    }

    /// <summary>
    /// Maps world units to minimap units: on a planet its radius becomes 0.5, e.g. realRadius 200
    /// gives 0.5 / 200 = 0.0025, so the globe has diameter 1 inside the camera's distance of 2; in
    /// space the fixed 2.5E-06 is kept.
    /// </summary>
    private void DetermineRatio()
    {
        this.scaleRatio = 2.5E-06;
        if (GameMain.localPlanet != null)
        {
            this.scaleRatio = 0.5 / GameMain.localPlanet.realRadius;
        }
    }

    private void DetermineGlobeMaterial()
    {
        this.globeBodyRenderer.sharedMaterial = ((GameMain.localPlanet == null) ? null : GameMain.localPlanet.minimapMaterial);
        this.globeBodyRenderer.gameObject.SetActive(GameMain.localPlanet != null);
    }

    /// <summary>
    /// Does nothing without a main player. On a planet the space model is hidden and the orbit
    /// objects are torn down; in space the model is built for the local star if needed, then each
    /// orbit is posed from the planet's runtime state.
    /// </summary>
    private void DeterminePlanetarySystem()
    {
        Player mainPlayer = GameMain.mainPlayer;
        if (mainPlayer != null)
        {
            this.spaceGlobeObject.SetActive(GameMain.localPlanet == null);
            if (GameMain.localPlanet == null)
            {
                StarData localStar = GameMain.localStar;
                this.FormPlanetarySystem(localStar);
                if (localStar != null)
                {
                    // The star sits at its universe offset from the player, so the player stays at
                    // the model's origin.
                    this.planetarySystemTrans.localPosition = (localStar.uPosition - mainPlayer.uPosition) * this.scaleRatio;  //转换为小地图位置
                    // planetOrbits[i] was created for planet i of this same star by the
                    // FormPlanetarySystem call just above.
                    for (int i = 0; i < localStar.planetCount; i++)
                    {
                        PlanetData planetData = localStar.planets[i];
                        UIRadarMapPlanetOrbit uiradarMapPlanetOrbit = this.planetOrbits[i];
                        // A moon's ring is centred on its parent planet's runtime position, scaled
                        // by the same 0.1 used for ring radii; other rings are centred on the
                        // star.
                        uiradarMapPlanetOrbit.transform.localPosition = ((planetData.orbitAroundPlanet != null) ? (planetData.orbitAroundPlanet.runtimePosition * 0.1f) : Vector3.zero);
                        uiradarMapPlanetOrbit.transform.localRotation = planetData.runtimeOrbitRotation * Quaternion.Euler(0f, -planetData.runtimeOrbitPhase, 0f);
                        // Cancels the ring's rotation so the body's net rotation equals the
                        // planet's own runtimeRotation.
                        uiradarMapPlanetOrbit.planetBodyRenderer.transform.localRotation = Quaternion.Inverse(uiradarMapPlanetOrbit.transform.localRotation) * planetData.runtimeRotation;
                        // The unit direction from planet to star feeds the shader's lighting, next
                        // to the raw spin quaternion and the height map.
                        uiradarMapPlanetOrbit.planetMat.SetVector("_SunDir", (Vector3)(planetData.star.uPosition - planetData.uPosition).normalized);
                        uiradarMapPlanetOrbit.planetMat.SetVector("_Rotation", new Vector4(planetData.runtimeRotation.x, planetData.runtimeRotation.y, planetData.runtimeRotation.z, planetData.runtimeRotation.w));
                        uiradarMapPlanetOrbit.planetMat.SetTexture("_HeightMap", planetData.heightmap);
                    }
                    return;
                }
            }
            else
            {
                this.FormPlanetarySystem(null);
            }
        }
    }

    /// <summary>
    /// Rebuilds only when the star differs from showingStar; null just clears the orbits and hides
    /// planetarySystemTrans. Destroying an old orbit also frees its material copy.
    /// </summary>
    private void FormPlanetarySystem(StarData star)
    {
        if (this.showingStar == star)
        {
            return;
        }
        for (int i = 0; i < this.planetOrbits.Length; i++)
        {
            if (this.planetOrbits[i] != null)
            {
                UnityEngine.Object.Destroy(this.planetOrbits[i].gameObject);
                this.planetOrbits[i] = null;
            }
        }
        this.planetarySystemTrans.gameObject.SetActive(false);
        if (star != null)
        {
            UniverseSimulator universeSimulator = GameMain.universeSimulator;
            StarSimulator starSimulator = universeSimulator.FindStarSimulator(star);
            this.starmat.SetColor("_TintColor", universeSimulator.sunBodyColor1.Evaluate(starSimulator.sunColorParam));
            // Star size is scaleRatio × viewRadius × 1.7; with the space ratio 2.5E-06, a
            // viewRadius of 2000 gives 0.0085.
            this.starBodyRenderer.transform.localScale = (float)(this.scaleRatio * (double)star.viewRadius * 1.7000000476837158) * Vector3.one;
            for (int j = 0; j < star.planetCount; j++)
            {
                PlanetData planetData = star.planets[j];
                UIRadarMapPlanetOrbit uiradarMapPlanetOrbit = UnityEngine.Object.Instantiate<UIRadarMapPlanetOrbit>(this.planetOrbitPrefab, this.planetOrbitPrefab.transform.parent);
                uiradarMapPlanetOrbit.transform.localPosition = ((planetData.orbitAroundPlanet != null) ? (planetData.orbitAroundPlanet.runtimePosition * 0.1f) : Vector3.zero);
                uiradarMapPlanetOrbit.transform.localRotation = planetData.runtimeOrbitRotation * Quaternion.Euler(0f, -planetData.runtimeOrbitPhase, 0f);
                uiradarMapPlanetOrbit.transform.localScale = planetData.orbitRadius * 0.1f * Vector3.one;
                // Divides by the ring's own scale so the net size is 3× the scaled radius:
                // realRadius 200, ratio 2.5E-06, orbitRadius 1 gives 0.0015 / 0.1 = 0.015 locally
                // and 0.0015 overall.
                uiradarMapPlanetOrbit.planetBodyRenderer.transform.localScale = (float)((double)planetData.realRadius * this.scaleRatio * 3.0 / (double)(planetData.orbitRadius * 0.1f)) * Vector3.one;
                ThemeProto themeProto = LDB.themes.Select(planetData.theme);
                if (themeProto != null)
                {
                    // The modulo wraps style onto the theme's thumbnail materials; the orbit
                    // object owns and frees this copy.
                    uiradarMapPlanetOrbit.planetMat = UnityEngine.Object.Instantiate<Material>(themeProto.thumbMat[planetData.style % themeProto.thumbMat.Length]);
                    uiradarMapPlanetOrbit.planetBodyRenderer.sharedMaterial = uiradarMapPlanetOrbit.planetMat;
                }
                uiradarMapPlanetOrbit.gameObject.SetActive(true);
                this.planetOrbits[j] = uiradarMapPlanetOrbit;
            }
            this.planetarySystemTrans.gameObject.SetActive(true);
        }
        this.showingStar = star;
    }

    /// <summary>
    /// Runs only while the game is running. On a planet the camera circles the origin at distance
    /// 2; in space it sits near the origin, opposite the main camera's view direction.
    /// </summary>
    private void DetermineCamera()
    {
        if (GameMain.isRunning)
        {
            if (GameMain.localPlanet != null)  //这里应该是如果在行星上，则可视化信息包含行星上所需的实时环境信息
            {
                Transform transform = GameCamera.main.transform; //确定主摄像机变换
                Vector3 vector = this.cam.transform.localPosition;
                Vector3 a;
                if (GameMain.mainPlayer != null)
                {
                    Vector3 position = GameMain.mainPlayer.position; //玩家球面坐标
                    // Moving 80% of the way toward the player each frame makes the camera trail
                    // the player smoothly.
                    a = Vector3.Slerp(vector, position, 0.8f); //球面线性插值
                    a = a.normalized * 2f;
                    // Altitude as a fraction of the radius, clamped to 0..0.6: realRadius 200 with
                    // the player 240 from the centre gives 0.2.
                    float num = position.magnitude - GameMain.localPlanet.realRadius;
                    num /= GameMain.localPlanet.realRadius;
                    num = ((num < 0f) ? 0f : ((num > 0.6f) ? 0.6f : num)); //取三者中的中间数
                    float fieldOfView;
                    if (UIGame.viewMode == EViewMode.Globe)
                    {
                        fieldOfView = 30f;
                    }
                    else
                    {
                        // Ranges from 15° at ground level to 30° at the 0.6 cap; 0.2 gives 20°.
                        fieldOfView = num * 25f + 15f; //用一线性函数表示FOV与高度的关系
                    }
                    if (this.cam.fieldOfView != fieldOfView)
                    {
                        // Closes 40% of the gap each frame and snaps once within 0.1°, so the
                        // inequality check stops the easing.
                        this.cam.fieldOfView = Mathf.Lerp(this.cam.fieldOfView, fieldOfView, 0.4f);
                        if (Mathf.Abs(this.cam.fieldOfView - fieldOfView) < 0.1)
                        {
                            this.cam.fieldOfView = fieldOfView;
                        }
                    }
                }
                else
                {
                    a = Vector3.Slerp(-transform.forward * vector.magnitude, vector, 0.8f);
                    a = a.normalized * 2f;
                }
                Vector3 forward = -a.normalized;  //对摄像机正上方的向量求反，这样小地图的上始终为摄像机y轴的-z方向才不会在自转下旋转
                // Using the main camera's up plus forward as the up hint ties the minimap's
                // orientation to the main camera's heading.
                Vector3 vector2 = transform.up + transform.forward;
                Quaternion localRotation = Quaternion.LookRotation(forward, vector2.normalized);  //LookRotation：…使前向朝向向量forward,上向朝向向量upwards旋转 
                this.cam.transform.localPosition = a; //设置摄像机到小地图正上方2单位距离处观看星球
                this.cam.transform.localRotation = localRotation; //设置摄像机观察方向为原点(本地星球中心)，这样小地图上3D地球的十字坐标xyz才与plan中的xyz一致
                this.cam.nearClipPlane = 0.1f;
                return;
            }
            Transform transform2 = GameCamera.main.transform;
            Vector3 vector3 = transform2.localPosition;
            Vector3 vector4 = -transform2.forward * vector3.magnitude;
            // Distance is 0.001 × the main camera's distance from its parent's origin, clamped to
            // 0.01..1: 500 gives 0.5, 5 gives 0.01.
            Vector3 vector5 = vector4.normalized * Mathf.Clamp(0.001f * vector4.magnitude, 0.01f, 1f);
            Vector3 forward2 = -vector5.normalized;
            Vector3 vector6 = transform2.up + transform2.forward;
            Quaternion localRotation2 = Quaternion.LookRotation(forward2, vector6.normalized);
            this.cam.transform.localPosition = vector5;
            this.cam.transform.localRotation = localRotation2;
            // The tiny near plane suits the 2.5E-06 space scale.
            this.cam.fieldOfView = 45f;
            this.cam.nearClipPlane = 0.001f;
        }
    }

    /// <summary>
    /// On a planet the dot lies on the player's direction at realRadius + 5, e.g. 205 × 0.0025 =
    /// 0.5125, just outside the 0.5 globe. In space it uses the raw position times scaleRatio with
    /// a much smaller dot. With no player it goes to the origin.
    /// </summary>
    private void DeterminePlayer() //计算玩家点
    {
        if (GameMain.mainPlayer != null)
        {
            if (GameMain.localPlanet != null)
            {
                this.playerDot.transform.localPosition = GameMain.mainPlayer.position.normalized * ((GameMain.localPlanet.realRadius + 5f) * (float)this.scaleRatio);
                this.playerDot.transform.localScale = 0.02f * Vector3.one;
                return;
            }
            this.playerDot.transform.localPosition = GameMain.mainPlayer.position * (float)this.scaleRatio;
            this.playerDot.transform.localScale = 0.0003f * Vector3.one;
            return;
        }
        this.playerDot.transform.localPosition = Vector3.zero;
    }
}
