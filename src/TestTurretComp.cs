/*
 * Debug overlay for the local planet's defense turrets. Update copies the buffer entry at turretId
 * into the public turret field, and OnGUI labels every live turret with its slot index at its
 * screen position.
 */
using UnityEngine;

public class TestTurretComp : MonoBehaviour
{
    public int turretId;

    public TurretComponent turret;

    void Start()
    {
    }
    void Update()
    {
        GameData data = GameMain.data;
        if (data == null)
        {
            return;
        }
        PlanetFactory planetFactory = (data.localPlanet == null) ? null : data.localPlanet.factory;
        if (planetFactory == null)
        {
            return;
        }
        // turretId indexes the buffer directly, so it must be below the buffer length.
        this.turret = planetFactory.defenseSystem.turrets.buffer[this.turretId];
    }

    void OnGUI()
    {
        GameData data = GameMain.data;
        if (data == null)
        {
            return;
        }
        PlanetFactory planetFactory = (data.localPlanet == null) ? null : data.localPlanet.factory;
        if (planetFactory == null)
        {
            return;
        }
        TurretComponent[] buffer = planetFactory.defenseSystem.turrets.buffer;
        int cursor = planetFactory.defenseSystem.turrets.cursor;
        EntityData[] entityPool = planetFactory.entityPool;
        // Skips slot 0 and labels only slots whose id equals their index, up to the cursor.
        for (int i = 1; i < cursor; i++)
        {
            if (buffer[i].id == i)
            {
                Vector3 vector = Camera.main.WorldToScreenPoint(entityPool[buffer[i].entityId].pos);
                // WorldToScreenPoint measures y from the bottom and GUI from the top, so y is
                // flipped. On a 1080-pixel screen, 800 becomes 280 and the label box starts at
                // 230.
                vector.y = Screen.height - vector.y;
                Rect position = new Rect(vector.x, vector.y - 50f, 270f, 450f);
                GUI.Label(position, i.ToString());
            }
        }
    }
}
