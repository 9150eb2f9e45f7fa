/*
 * Labels each live battle base on the local planet with its energy over maximum energy, drawn on
 * screen near the base's position; nothing is drawn without game data or a local planet factory.
 */
using UnityEngine;

public class TestBattleBase : MonoBehaviour
{
    private void OnGUI()
    {
        GameData data = GameMain.data;
        if (data == null)
        {
            return;
        }
        PlanetFactory planetFactory = data.localPlanet == null ? null : data.localPlanet.factory;
        if (planetFactory == null)
        {
            return;
        }

        BattleBaseComponent[] buffer = planetFactory.defenseSystem.battleBases.buffer;
        int cursor = planetFactory.defenseSystem.battleBases.cursor;
        for (int i = 1; i < cursor; i++)
        {
            BattleBaseComponent obj = buffer[i];
            if (obj != null && obj.id == i)
            {
                ref EntityData entityData = ref planetFactory.entityPool[obj.entityId];
                var worldPos = Camera.main.WorldToScreenPoint(entityData.pos);
                // Screen points count y from the bottom and GUI rects from the top, so y is
                // flipped.
                worldPos.y = Screen.height - worldPos.y;

                var rect = new Rect(worldPos.x - 100, (worldPos.y) - 50, 270, 450);
                GUI.Label(rect, 
                    string.Format("{0} / {1}", obj.energy, obj.energyMax));
            }
        }
    }
}
