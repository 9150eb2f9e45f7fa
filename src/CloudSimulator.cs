/*
 * Keeps a planet's cloud layer in step with game time, using a nephogram mesh sized to the cloud
 * shell and particle clouds drawn by a CloudRenderer. OnEnable builds the renderer for the
 * assigned planet and hooks OnPostDraw to MainCamera.onPostRender; OnDisable frees the renderer
 * and unhooks the event. OnLateUpdate is not a Unity message, so it runs only when called. It
 * pushes sun direction, planet pose, time and ambient colours into the materials and picks the
 * nephogram's render queue. OnPostDraw passes the camera's pose in planet space to the compute
 * shader and draws the particles, and planet and planetSimulator must be set before the component
 * is enabled.
 */
using System;
using UnityEngine;

public class CloudSimulator : MonoBehaviour
{
    [NonSerialized]
    public PlanetData planet;
    [NonSerialized]
    public PlanetSimulator planetSimulator;

    [SerializeField]
    public Renderer nephogram;
    public bool drawParticles = true;
    /// <summary>
    /// Shared by every simulator. With both off, OnLateUpdate returns right after updating
    /// nephogram.enabled.
    /// </summary>
    public static bool renderNephogram = true;
    public static bool renderCloudParticles = true;

    [NonSerialized]
    public CloudRenderer cloudr;

    private ThemeProto theme;
    public float timeOffset;

    /// <summary>
    /// The height of the cloud layer above the surface.
    /// </summary>
    float cloudHeight
    {
        get { return planet.atmosphereHeight * 0.355f; }
    }

    private void OnEnable()
    {
        // Any earlier renderer is freed so that enabling the component again does not keep its GPU
        // buffers.
        if (cloudr != null)
        {
            cloudr.Free();
        }
        cloudr = new CloudRenderer();
        cloudr.Init(planet);
        MainCamera.onPostRender += this.OnPostDraw;
        theme = LDB.themes.Select(planet.theme);

        nephogram.sharedMaterial = planet.nephogramMaterial;

        // Gives the diameter of the cloud shell. A radius of 200 and an atmosphere height of 100
        // give (35.5+200)*2 = 471.
        var size = (cloudHeight + planet.realRadius) * 2;
        nephogram.transform.localScale = new Vector3(size, size, size);
    }

    private void OnDisable()
    {
        if (cloudr != null)
        {
            cloudr.Free();
            cloudr = null;
        }
        MainCamera.onPostRender -= this.OnPostDraw;
        nephogram.sharedMaterial = null;
    }

    public void OnLateUpdate()
    {
        // Blueprint mode hides the nephogram here and the particles in OnPostDraw.
        bool bpMode = GameMain.mainPlayer != null && GameMain.mainPlayer.controller.actionBuild.blueprintMode > 0;
        nephogram.enabled = renderNephogram && !bpMode;
        if (!renderNephogram && !renderCloudParticles) return;

        int seedMod = planet.seed % 4096;

        // borrow PlanetAtmoDecorator's time code
        double time = GameMain.gameTime;
        // Each seed step shifts the time by 10, the total is divided by 900, and the result wraps
        // to 0..288 before timeOffset is added. A gameTime of 0 with seedMod 90 gives 900/900 = 1.
        time += seedMod * 10;
        time /= 900;
        time = time % 288 + timeOffset;

        Vector3 localRelativePos = planetSimulator.transform.localPosition;
        Quaternion localRelativeRot = planetSimulator.transform.localRotation;
        // The rotation is scaled by the planet's x scale so the shaders receive orientation and
        // size in one vector.
        Vector4 localvector = RotVector(localRelativeRot, planetSimulator.transform.localScale.x);
        Vector3 localSunDir = planet.runtimeLocalSunDirection.normalized;

        if (cloudr != null)
        {
            cloudr.material.SetVector("_LocalSunDirection", localSunDir);
            cloudr.material.SetVector("_PlanetRPos", localRelativePos);
            cloudr.material.SetVector("_PlanetRRot", localvector);
        }

        if (renderNephogram)
        {
            float atmoOuterHeight = cloudHeight + planet.realRadius;
            Material mat = planet.nephogramMaterial;
            mat.SetFloat("_Seed", seedMod);
            mat.SetFloat("_CloudTime", (float)time);
            mat.SetVector("_LocalSunDirection", localSunDir);
            mat.SetVector("_PlanetRPos", localRelativePos);
            mat.SetVector("_PlanetRRot", localvector);
            mat.SetFloat("_NephogramRadius", atmoOuterHeight);
            mat.SetColor("_Planet_AmbientColor0", planet.ambientDesc.ambientColor0);
            mat.SetColor("_Planet_AmbientColor1", planet.ambientDesc.ambientColor1);
            mat.SetColor("_Planet_AmbientColor2", planet.ambientDesc.ambientColor2);

            // local planet
            if (GameMain.localPlanet == planet)
            {
                // Compares the camera's distance from the world origin with half this object's x
                // scale. Queues 3004, 2996 and 2990 sit just after or before the 3000 transparent
                // queue, which changes whether other transparent objects draw over the nephogram.
                if(GameCamera.main.transform.position.magnitude > transform.localScale.x / 2)
                {
                    // above atmosphere
                    mat.renderQueue = 3004;
                }
                else
                {
                    // under atmosphere
                    mat.renderQueue = 2996;
                }
            }
            else
            {
                // other planet (show it like nebula, a larger occlusor)
                mat.renderQueue = 2990;
            }
        }

        GpuAnalysis();
    }

    void OnPostDraw(Camera cam)
    {
        bool bpMode = GameMain.mainPlayer != null && GameMain.mainPlayer.controller.actionBuild.blueprintMode > 0;
        if (drawParticles && renderCloudParticles && !bpMode)
        {
            int seedMod = planet.seed % 4096;
            // Without a theme, the culling radius passed to the compute shader is 0.
            float cullingRadius = theme == null ? 0 : theme.CullingRadius;

            double time = GameMain.gameTime;
            time += seedMod * 10;
            time /= 900;
            time = time % 288 + timeOffset;

            Vector3 localRelativePos = planetSimulator.transform.localPosition;
            Quaternion localRelativeRot = planetSimulator.transform.localRotation;
            RotVector(localRelativeRot, planetSimulator.transform.localScale.x);

            // camera position and forward in planet local space
            Vector3 c_localAspectedDirect = Maths.QInvRotate(localRelativeRot, cam.transform.localPosition - localRelativePos);
            Vector3 c_localForward = Maths.QInvRotate(localRelativeRot, cam.transform.forward);

            // Culling Angle Adjustment
            float cosAngle = Mathf.Cos(Mathf.Atan(Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * cam.aspect * 1.05f));

            cloudr.cs.SetVector("_CameraPos", c_localAspectedDirect);
            cloudr.cs.SetVector("_CameraFwd", c_localForward);
            cloudr.cs.SetFloat("_CullingDot", cosAngle);

            cloudr.material.SetColor("_Planet_AmbientColor0", planet.ambientDesc.ambientColor0);
            cloudr.material.SetColor("_Planet_AmbientColor1", planet.ambientDesc.ambientColor1);
            cloudr.material.SetColor("_Planet_AmbientColor2", planet.ambientDesc.ambientColor2);

            // The time comes from the same formula as in OnLateUpdate, so the particles and the
            // nephogram move together.
            cloudr.Render((float)time, planet.realRadius, cullingRadius);
        }
    }

    void GpuAnalysis()
    {
        if(PerformanceMonitor.GpuProfilerOn
            && nephogram != null && nephogram.enabled && nephogram.gameObject.activeInHierarchy)
        {
            // Records the nephogram as one instance with its mesh's vertex count.
            PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Cloud, 1, nephogram.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }
    }

    private Vector4 RotVector(Quaternion q, float s)
    {
        // All four components are multiplied by s, so the rotation and a uniform scale travel in
        // one vector.
        return new Vector4(q.x * s, q.y * s, q.z * s, q.w * s);
    }
}
