/*
 * Debug overlay that labels the combat units of the planet chosen by showPlanetId: each live
 * ground unit gets a green "c" and each live enemy unit a red "e". Update only copies the local
 * planet's id into localPlanetId. OnGUI does the drawing and draws nothing when game data or that
 * planet's factory is missing.
 */
using UnityEngine;

public class TestShowPlanetCombatDetail : MonoBehaviour
{
    public int showPlanetId;

    public int localPlanetId;

    private void Start()
    {
    }

    private void Update()
    {
        GameData gd = GameMain.data;
        if (gd == null)
        {
            return;
        }
        if (gd.localPlanet == null)
        {
            return;
        }
        localPlanetId = gd.localPlanet.id;
    }

    private void OnGUI()
    {
        GameData gd = GameMain.data;
        if (gd == null)
        {
            return;
        }
        PlanetData showPlanet = gd.galaxy.PlanetById(showPlanetId);
        PlanetFactory pf = showPlanet?.factory;
        if (pf == null)
        {
            return;
        }
        SpaceSector space = pf.sector;
        SkillSystem skillSystem = pf.skillSystem;

        CraftData[] craftPool = pf.craftPool;
        UnitComponent[] unitBuffer = pf.combatGroundSystem.units.buffer;
        int unitCursor = pf.combatGroundSystem.units.cursor;

        GUIStyle greenStyle = new GUIStyle();
        greenStyle.fontSize = 12;
        greenStyle.normal.textColor = Color.green;

        // Slot 0 is skipped, and a slot counts as live only when its stored id equals its index.
        for (int i = 1; i < unitCursor; i++)
        {
            if (unitBuffer[i].id != i)
            {
                continue;
            }
            ref CraftData craft = ref craftPool[unitBuffer[i].craftId];
            // Skips units whose craft slot now holds a different craft id.
            if (craft.id != unitBuffer[i].craftId)
            {
                continue;
            }
            Vector3 pos = space.GetRelativePose(craft.astroId, craft.pos, craft.rot).position;
            Vector3 srcPos = Camera.main.WorldToScreenPoint(pos);
            // Negative z means the point is behind the camera.
            if (srcPos.z < 0.0f)
            {
                continue;
            }
            // Screen coordinates start at the bottom and GUI rectangles at the top, so y is
            // flipped.
            srcPos.y = Screen.height - srcPos.y;
            GUI.Label(new Rect(srcPos.x, srcPos.y, 270, 450), "c", greenStyle);
        }

        EnemyData[] enemyPool = pf.enemyPool;
        EnemyUnitComponent[] unitBuffer2 = pf.enemySystem.units.buffer;
        int unitCursor2 = pf.enemySystem.units.cursor;

        GUIStyle greenStyle2 = new GUIStyle();
        greenStyle2.fontSize = 12;
        greenStyle2.normal.textColor = Color.red;

        for (int i = 1; i < unitCursor2; i++)
        {
            if (unitBuffer2[i].id != i)
            {
                continue;
            }
            // Same live-slot and id checks for enemy units, against the enemy pool; despite its
            // name, greenStyle2 draws in red.
            ref EnemyData enemy = ref enemyPool[unitBuffer2[i].enemyId];
            if (enemy.id != unitBuffer2[i].enemyId)
            {
                continue;
            }
            Vector3 pos = space.GetRelativePose(enemy.astroId, enemy.pos, enemy.rot).position;
            Vector3 srcPos = Camera.main.WorldToScreenPoint(pos);
            if (srcPos.z < 0.0f)
            {
                continue;
            }
            srcPos.y = Screen.height - srcPos.y;
            GUI.Label(new Rect(srcPos.x, srcPos.y, 270, 450), "e", greenStyle2);
        }
    }
}
