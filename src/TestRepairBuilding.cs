/*
 * While right Control is held, restores each live entity with a combat stat on the local planet to
 * full health, every frame.
 */
using UnityEngine;

public class TestRepairBuilding : MonoBehaviour
{
    public PlanetFactory factory;

    void Start()
    {

    }

    void Update()
    {
        if(GameMain.data != null && GameMain.data.localPlanet != null)
        {
            factory = GameMain.data.localPlanet.factory;
            if(Input.GetKey(KeyCode.RightControl))
            {
                for(int i = 1; i < factory.entityCursor;i++)
                {
                    ref EntityData entity = ref factory.entityPool[i];
                    // Slot 0 is skipped by the loop, id 0 marks an empty slot, and a combat stat
                    // id of 0 leaves no stat to refill.
                    if(entity.id == 0)
                        continue;

                    if(entity.combatStatId == 0)
                        continue;

                    ref CombatStat combatStat = ref factory.skillSystem.combatStats.buffer[entity.combatStatId];

                    combatStat.hp = combatStat.hpMax;
                }
            }
        }
    }
}
