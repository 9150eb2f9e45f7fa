/*
 * Renders cam once into the local planet's heightmap cubemap when render is set. Face mask 63
 * covers all six faces.
 */
using UnityEngine;

public class TestRenderCubemap : MonoBehaviour
{
    public Camera cam;

    public bool render;

    void Start()
    {

    }

    void Update()
    {
        if(render && cam != null)
        {
            render = false;
            cam.RenderToCubemap(GameMain.localPlanet.heightmap, 63);
        }
    }
}
