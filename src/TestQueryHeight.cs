/*
 * Each frame, casts a ray from the mouse up to 1000 units against layer mask 512 on the local
 * planet. At the hit point it draws the queried terrain height, the nearest stored vertex height
 * and a line between them, and logs the hit's distance from the planet radius.
 */
using UnityEngine;

public class TestQueryHeight : MonoBehaviour
{
    // Update is called once per frame
    private void Update()
    {
        if (GameMain.localPlanet != null)
        {
            PlanetRawData data = GameMain.localPlanet.data;
            RaycastHit raycastHit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out raycastHit, 1000f, 512))
            {
                float height = data.QueryHeight(raycastHit.point);
                int index = data.QueryIndex(raycastHit.point);
                DebugUtils.DebugDrawPoint(raycastHit.point.normalized * height, 0.5f, Color.white);
                // The red point is the nearest vertex scaled by its height sample times 0.01,
                // drawn so it can be compared with the white point from QueryHeight.
                DebugUtils.DebugDrawPoint(data.vertices[index] * data.heightData[index] * 0.01f, 0.25f, Color.red);
                Debug.DrawLine(raycastHit.point, raycastHit.point.normalized * height, Color.green);
                // A positive value means the hit lies above realRadius.
                Debug.Log(raycastHit.point.magnitude - GameMain.localPlanet.realRadius);
            }
        }
    }
}
