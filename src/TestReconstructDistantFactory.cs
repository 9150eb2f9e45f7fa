/*
 * Rebuilds destroyed prebuilds, either on the planet focused in the star map or on the local
 * planet, and counts the destroyed prebuilds on the focused planet. Update tracks the focused
 * planet's name, runs a focused-planet rebuild when isReconstruct is set, and rebuilds the local
 * planet when the slash key is pressed.
 */
using UnityEngine;

public class TestReconstructDistantFactory : MonoBehaviour
{
    public UIStarmap starMap;

    /// <summary>
    /// One-shot request: Update clears it at the end of every frame, so setting it true triggers at
    /// most one rebuild pass.
    /// </summary>
    public bool isReconstruct;

    public string planetName;

    public int destroyedCnt;

    void Start()
    {
        starMap = FindObjectOfType<UIStarmap>();
    }

    // 计算破坏的建筑
    [ContextMenu("计算毁坏建筑")]
    public void CalculateDestroyedCnt()
    {
        // Reset first so that a missing focus planet or factory leaves 0 rather than a stale
        // count. The scan covers the whole prebuild pool array, and the context menu entry lets it
        // run from the Inspector.
        destroyedCnt = 0;

        if(starMap != null && starMap.focusPlanet != null)
        {
            PlanetFactory factory = starMap.focusPlanet.planet.factory;

            if(factory != null)
            {
                PrebuildData[] arr = factory.prebuildPool;

                int len = arr.Length;

                for(int i = 0; i < len; ++i)
                {
                    if(arr[i].isDestroyed)
                    {
                        destroyedCnt++;
                    }
                }
            }
        }
    }

    public void ReconstructAllLocal()
    {
        if(GameMain.data != null && GameMain.data.localPlanet != null)
        {
            PlanetFactory factory = GameMain.data.localPlanet.factory;

            PrebuildData[] arr = factory.prebuildPool;

            foreach(PrebuildData t in arr)
            {
                if(t.isDestroyed)
                {
                    factory.ReconstructTargetFinally(t.id);
                }
            }
        }
    }


    void Update()
    {
        if(starMap != null)
        {
            if(starMap.focusPlanet != null)
            {
                PlanetData planet  = starMap.focusPlanet.planet;
                PlanetFactory factory = planet.factory;

                planetName = planet.name;

                if(factory != null && isReconstruct)
                {
                    PrebuildData[] arr = factory.prebuildPool;

                    foreach(PrebuildData t in arr)
                    {
                        if(t.isDestroyed)
                        {
                            factory.ReconstructTargetFinally(t.id);
                        }
                    }
                    // The count is zeroed after the rebuild pass without a rescan.
                    destroyedCnt = 0;
                }
            }
            else
            {
                planetName = string.Empty;
            }

        }
        isReconstruct = false;

        if(Input.GetKeyDown(KeyCode.Slash))
        {
            ReconstructAllLocal();
        }
    }

}
