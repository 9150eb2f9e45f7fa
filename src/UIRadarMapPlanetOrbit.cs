/*
 * Holds one orbit's planet renderer and its own material copy, which is destroyed together with
 * the orbit object.
 */
using System;
using UnityEngine;

public class UIRadarMapPlanetOrbit : MonoBehaviour
{
    public Renderer planetBodyRenderer;

    [NonSerialized]
    public Material planetMat;

    private void OnDestroy()
    {
        if (this.planetMat != null)
        {
            UnityEngine.Object.Destroy(this.planetMat);
            this.planetMat = null;
        }
    }
}
