/*
 * Owns the visual scene for the galaxy. On load it creates one StarSimulator per star, stored at
 * the star's index, and while a star is local it keeps a planet simulator array sized to that
 * star's planets. Each GameTick advances galaxy poses, then hands player and camera pose to every
 * star simulator and each registered planet simulator. VirtualMapping compresses far distances
 * logarithmically, and the gradients, colors and flares held here are read by
 * StarSimulator.SetStarData.
 */
using System;
using UnityEngine;

public class UniverseSimulator : MonoBehaviour
{
    /// <summary>
    /// Within 10000 units positions pass through with scale 1; beyond, distance d maps to 10000 *
    /// (ln(d/10000) + 1), and the same factor is returned as scale. At d = 10000 the factor is
    /// exactly 1, so the mapping is continuous, and d = 100000 gives a factor of about 0.33 and a
    /// mapped distance of about 33026.
    /// </summary>
    public static void VirtualMapping(double x, double y, double z, out Vector3 vpos, out float vscale)
    {
        double dist = Math.Sqrt(x * x + y * y + z * z);
        if (dist < 10000.0)
        {
            vpos.x = (float)x;
            vpos.y = (float)y;
            vpos.z = (float)z;
            vscale = 1f;
            return;
        }
        double num = (Math.Log(dist / 10000.0) + 1.0) * 10000.0 / dist;
        vpos.x = (float)(x * num);
        vpos.y = (float)(y * num);
        vpos.z = (float)(z * num);
        vscale = (float)num;
    }

    /// <summary>
    /// Same mapping measured from the camera and then shifted back, so compression grows with
    /// distance from the camera rather than from the origin.
    /// </summary>
    public static void VirtualMapping(double x, double y, double z, Vector3 campos, out Vector3 vpos, out float vscale)
    {
        x -= campos.x;
        y -= campos.y;
        z -= campos.z;
        double num = Math.Sqrt(x * x + y * y + z * z);
        if (num < 10000.0)
        {
            vpos.x = (float)(x + campos.x);
            vpos.y = (float)(y + campos.y);
            vpos.z = (float)(z + campos.z);
            vscale = 1f;
            return;
        }
        double num2 = (Math.Log(num / 10000.0) + 1.0) * 10000.0 / num;
        vpos.x = (float)(x * num2 + campos.x);
        vpos.y = (float)(y * num2 + campos.y);
        vpos.z = (float)(z * num2 + campos.z);
        vscale = (float)num2;
    }

    public void OnGameLoaded()
    {
        backgroundStars = Instantiate(backgroundStarsPrefab, base.transform);
        // Indices match galaxyData.stars, which FindStarSimulator and LocalStarSimulator rely on
        // through StarData.index; universeSimulator is assigned before SetStarData because that
        // call samples this object's gradients.
        starSimulators = new StarSimulator[galaxyData.starCount];
        for (int i = 0; i < galaxyData.starCount; i++)
        {
            StarData starData = galaxyData.stars[i];
            starSimulators[i] = Instantiate(starPrefab, base.transform);
            starSimulators[i].universeSimulator = this;
            starSimulators[i].SetStarData(starData);
            starSimulators[i].gameObject.name = starData.displayName;
            starSimulators[i].gameObject.layer = 24;
            starSimulators[i].gameObject.SetActive(true);
        }
    }

    public void OnGameBegin()
    {
    }

    public void OnGameEnd()
    {
        // Planet simulators are deactivated, but the array stays until SetLocalStar replaces it.
        if (planetSimulators != null)
        {
            PlanetSimulator[] array = planetSimulators;
            foreach (PlanetSimulator planetSimulator in array)
            {
                if (planetSimulator != null)
                {
                    planetSimulator.gameObject.SetActive(false);
                }
            }
        }
    }

    public void OnGameShut()
    {
    }

    public StarSimulator FindStarSimulator(StarData star)
    {
        if (starSimulators != null && star != null)
        {
            return starSimulators[star.index];
        }
        return null;
    }

    public PlanetSimulator FindPlanetSimulator(PlanetData planet)
    {
        // A simulator is returned only for a planet of the local star whose slot is in range and
        // holds that same planet; otherwise null.
        if (planet != null && planetSimulators != null && GameMain.localStar == planet.star && planetSimulators.Length > planet.index)
        {
            PlanetSimulator result = planetSimulators[planet.index];
            if (result != null && result.planetData == planet)
            {
                return result;
            }
        }
        return null;
    }

    public StarSimulator LocalStarSimulator()
    {
        if (starSimulators != null && GameMain.localStar != null)
        {
            return starSimulators[GameMain.localStar.index];
        }
        return null;
    }

    /// <summary>
    /// A new star discards the previous planet slots and makes empty ones, one per planet; null
    /// clears them.
    /// </summary>
    public void SetLocalStar(StarData star)
    {
        if (star == null)
        {
            planetSimulators = null;
        }
        else
        {
            planetSimulators = new PlanetSimulator[star.planetCount];
        }
    }

    public void SetPlanetSimulator(PlanetSimulator sim, PlanetData planet)
    {
        sim.SetPlanetData(planet);
        // Only planets of the current local star are stored; others are set up but not registered.
        if (planetSimulators != null && planet.star == GameMain.localStar)
        {
            planetSimulators[planet.index] = sim;
        }
    }

    public void OnUpdate()
    {
    }

    public void GameTick(double time)
    {
        // Background stars follow the camera and counter the local planet's rotation, matching the
        // planet-frame star positions computed in StarSimulator.
        backgroundStars.transform.position = (Vector3)UnityEngine.Camera.main.transform.position;
        if (GameMain.localPlanet != null)
        {
            backgroundStars.transform.rotation = Quaternion.Inverse(GameMain.localPlanet.runtimeRotation);
        }
        else
        {
            backgroundStars.transform.rotation = Quaternion.identity;
        }
        // Poses are advanced before the star loop so each simulator reads current positions.
        galaxyData.UpdatePoses(time);
        Vector3 position = GameMain.mainPlayer.position;
        VectorLF3 uPosition = GameMain.mainPlayer.uPosition;
        Vector3 position2 = GameCamera.main.transform.position;
        Quaternion rotation = GameCamera.main.transform.rotation;
        for (int i = 0; i < starSimulators.Length; i++)
        {
            starSimulators[i].UpdateUniversalPosition(position, uPosition, position2, rotation);
        }
        for (int j = 0; planetSimulators != null && j < planetSimulators.Length; j++)
        {
            if (planetSimulators[j] != null)
            {
                planetSimulators[j].UpdateUniversalPosition(uPosition, position2);
            }
        }
    }

    public void OnProcedureDraw()
    {
    }

    public GalaxyData galaxyData;

    public StarSimulator starPrefab;

    public Transform backgroundStarsPrefab;

    [NonSerialized]
    public StarSimulator[] starSimulators;

    [NonSerialized]
    public PlanetSimulator[] planetSimulators;

    [NonSerialized]
    public Transform backgroundStars;

    public Gradient sunBodyColor1;

    public Gradient sunBodyColor2;

    public Gradient sunHaloColor;

    public Gradient sunLightColor;

    public Gradient sunLightColorInSpace;

    public AnimationCurve sunLightMultiplier = AnimationCurve.Constant(0f, 1f, 1f);

    public Gradient sunsetColor0;

    public Gradient sunsetColor1;

    public Gradient sunsetColor2;

    public Gradient sunshaftColor;

    public Gradient sunAtmosColor;

    public Gradient sunriseAtmosColor;

    public Color neutronSunLightColor;

    public Color neutronSunLightColorInSpace;

    public Color whiteDwarfSunLightColor;

    public Color whiteDwarfSunLightColorInSpace;

    public Flare sunFlareM;

    public Flare sunFlareK;

    public Flare sunFlareG;

    public Flare sunFlareF;

    public Flare sunFlareA;

    public Flare sunFlareB;

    public Flare sunFlareO;

    public Flare sunFlareX;

    public Flare sunFlareN;

    public Flare sunFlareD;

    public Cubemap[] reflectionTexs;
}
