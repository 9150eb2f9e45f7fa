/*
 * Each frame copies the sun's color, intensity and reversed forward direction, and a second
 * light's color, position, range and intensity, into the smoke renderer's shared material.
 */
using UnityEngine;

public class TestSixwayLightmap : MonoBehaviour
{
    public Light sun;
    public Light lightSource;
    public Renderer smokeRenderer;

    private Material mat;

    void Start()
    {
        // This is the shared material, so the values reach every renderer that uses it.
        mat = smokeRenderer.sharedMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        mat.SetColor("_SunColor", sun.color);
        mat.SetVector("_SunDir", -Maths.Forward(sun.transform.rotation));
        mat.SetFloat("_SunIntensity", sun.intensity);
        mat.SetColor("_LightColor", lightSource.color);
        mat.SetVector("_LightPos", lightSource.transform.position);
        // Range goes in x and intensity in y; z and w are 0.
        mat.SetVector("_LightParams", new Vector4(lightSource.range, lightSource.intensity, 0f, 0f));
    }
}
