/*
 * Gives a neutron star's stream renderer its own material copy while enabled, and each frame sets
 * the stream's seed, intensity, length and blend from the player's distance to the star.
 */
using System;
using UnityEngine;

public class NeutronStarHandler : MonoBehaviour
{
    public MeshFilter streamMeshFilter;

    public Renderer streamRenderer;

    public Material streamMaterial;

    private Material originalMaterial;

    public StarData starData;

    public GalaxyData galaxyData;

    public GameData gameData;

    public void OnEnable()
    {
        // Very large bounds keep Unity from frustum-culling the stream mesh at any view distance.
        streamMeshFilter.sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(2000000f, 2000000f, 2000000f));
        if (originalMaterial == null)
        {
            // The first material seen is kept so OnDisable can restore it and later enables can
            // copy from it.
            originalMaterial = streamRenderer.sharedMaterial;
        }
        streamMaterial = GameObject.Instantiate(originalMaterial);
        streamRenderer.sharedMaterial = streamMaterial;
    }

    public void OnDisable()
    {
        if (streamMaterial != null)
        {
            Destroy(streamMaterial);
            streamMaterial = null;
            streamRenderer.sharedMaterial = originalMaterial;
        }
    }

    private void LateUpdate()
    {
        if (gameData != null && gameData.mainPlayer != null)
        {
            streamMaterial.SetFloat("_Seed", starData.seed % 1024);
            double num = (starData.uPosition - gameData.mainPlayer.uPosition).magnitude;
            // num2 is the distance in units of 1,600,000, at least 1. num3 fades from 1 at
            // 24,000,000 or less to 0 at 48,000,000 and is then squared; a distance of 36,000,000
            // gives (2-1.5)^2 = 0.25.
            double num2 = num / 1600000.0;
            double num3 = num / 2.4E+07;
            if (num2 < 1.0)
            {
                num2 = 1.0;
            }
            num3 = 2.0 - num3;
            num3 = ((num3 > 0.0) ? ((num3 > 1.0) ? 1.0 : num3) : 0.0);
            num3 *= num3;
            double num4 = Math.Pow(num2, 0.8);
            double num5 = Math.Pow(num2, 0.5);
            // Above 4 for num4 and 2 for num5, growth turns logarithmic, which slows how fast
            // stream length and blend rise with distance.
            if (num4 > 4.0)
            {
                num4 = (Math.Log(num4 / 4.0) + 1.0) * 4.0;
            }
            if (num5 > 2.0)
            {
                num5 = (Math.Log(num5 / 2.0) + 1.0) * 2.0;
            }
            streamMaterial.SetFloat("_Multiplier", 50f * (float)(num4 * num3));
            streamMaterial.SetVector("_Long", new Vector4(2000f, 2000f, 100f * (float)num4, 5f));
            streamMaterial.SetVector("_BlendCtrl", new Vector4(6f, 1f, 0.5f, 0.25f * (float)num5));
        }
    }
}
