/*
 * Debug controls for crafts and fleets, driven by inspector flags that each fire once and clear
 * themselves. With a local planet factory, units and fleets are made at the player's pose in the
 * ground combat system. While a command mode is active, Left Ctrl with a click on an enemy, Q or
 * Keypad0 sends orders to every live fleet. Without a factory but at a star, units and fleets are
 * made in the space sector in the star's frame. OnGUI labels ground units with their top hatred
 * target.
 */
using UnityEngine;

public class TestCraft : MonoBehaviour
{
    public int port = 0;
    public int createProtoId = 1701;
    public int connFleetId = 1;
    public bool createUnit = false;
    public bool createUnits = false;
    public bool createFleet = false;
    public bool cancelOrder = false;
    public bool showHatred = true;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        var gd = GameMain.data;
        if (gd == null) return;
        var pf = gd.localPlanet == null ? null : gd.localPlanet.factory;
        if (pf != null)
        {
            var mp = GameMain.mainPlayer;
            var playerPos = mp.transform.position;

            if (createUnit)
            {
                createUnit = false;
                // connFleetId indexes the fleet pool, but CreateCraftFinally receives that fleet's
                // craftId.
                int fleetId = pf.combatGroundSystem.fleets.buffer[this.connFleetId].craftId;
                pf.CreateCraftFinally(this.createProtoId, fleetId, port, EPrototype.Unit, playerPos, mp.transform.rotation, Vector3.zero);
            }
            if (createUnits)
            {
                createUnits = false;
                int fleetId = pf.combatGroundSystem.fleets.buffer[this.connFleetId].craftId;
                // Twelve units join one fleet on ports 0 to 11, ignoring the port field.
                for (int j = 0; j < 12; ++j)
                {
                    pf.CreateCraftFinally(this.createProtoId, fleetId, j, EPrototype.Unit, playerPos, mp.transform.rotation, Vector3.zero);
                }
            }
            if (createFleet)
            {
                createFleet = false;
                // Fleets are made from proto 1 here and proto 2 in space, with -1 where units pass
                // their fleet's craftId.
                pf.CreateCraftFinally(1, -1, 0, EPrototype.Fleet, playerPos, mp.transform.rotation, (Vector3)VectorLF3.zero);
            }
            if (cancelOrder)
            {
                cancelOrder = false;
                DataPool<FleetComponent> fc = pf.combatGroundSystem.fleets;
                for (int j = 1; j < fc.cursor; ++j)
                {
                    // Slots run from 1 to cursor; a slot whose id differs from its index is free
                    // and skipped.
                    if (fc.buffer[j].id != j) continue;
                    fc.buffer[j].CancelOrder();
                }
            }

            ref CommandState cmd = ref mp.controller.cmd;
            // The Ctrl hotkeys below only act while the player's command type is not None.
            if (cmd.type == ECommand.None) return;
            if (Input.GetKey(KeyCode.LeftControl))
            {
                DataPool<FleetComponent> fc = pf.combatGroundSystem.fleets;
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    // A nonzero castEnemy id means the cursor ray hit an enemy, which becomes the
                    // attack target, on this planet, of every live fleet.
                    if (cmd.raycast.castEnemy.id != 0)
                    {
                        ETargetType type = ETargetType.Enemy;
                        int id = cmd.raycast.castEnemy.id;
                        int astroId = pf.planetId;
                        SkillTarget target = new SkillTarget { type = type, id = id, astroId = astroId };
                        for (int j = 1; j < fc.cursor; ++j)
                        {
                            if (fc.buffer[j].id != j) continue;
                            fc.buffer[j].GiveAttackTargetOrder(ref target);
                        }
                    }
                }
                if (Input.GetKeyDown(KeyCode.Q))
                {
                    for (int j = 1; j < fc.cursor; ++j)
                    {
                        if (fc.buffer[j].id != j) continue;
                        fc.buffer[j].CancelOrder();
                    }
                }
                if (Input.GetKeyDown(KeyCode.Keypad0))
                {
                    for (int j = 1; j < fc.cursor; ++j)
                    {
                        if (fc.buffer[j].id != j) continue;
                        // Keypad0 clears each fleet's dispatch flag instead of cancelling its
                        // order.
                        fc.buffer[j].dispatch = false;
                    }
                }
            }
        }
        else
        {
            var localStar = gd.localStar;
            if (localStar == null) return;
            var mp = GameMain.mainPlayer;
            var ss = GameMain.spaceSector;

            if (createUnit)
            {
                createUnit = false;
                int fleetId = ss.combatSpaceSystem.fleets.buffer[this.connFleetId].craftId;
                // Here CreateCraftFinally takes an astro id with a pose in that astro's frame, so
                // the player's universe pose is converted first.
                ss.InverseTransformToAstro(localStar.astroId, mp.uPosition, mp.uRotation, out VectorLF3 localPos, out Quaternion rot);
                ss.CreateCraftFinally(this.createProtoId, localStar.astroId, fleetId, port, EPrototype.Unit, localPos, rot, Vector3.zero);
            }
            if (createFleet)
            {
                createFleet = false;
                ss.InverseTransformToAstro(localStar.astroId, mp.uPosition, mp.uRotation, out VectorLF3 localPos, out Quaternion rot);
                ss.CreateCraftFinally(2, localStar.astroId, -1, 0, EPrototype.Fleet, localPos, rot, Vector3.zero);
            }
        }
    }

    void OnGUI()
    {
        if (!showHatred) return;
        var gd = GameMain.data;
        if (gd == null) return;
        var pf = gd.localPlanet == null ? null : gd.localPlanet.factory;
        if (pf != null)
        {
            CraftData[] cds = pf.craftPool;
            UnitComponent[] us = pf.combatGroundSystem.units.buffer;
            for (int j = 1; j < pf.combatGroundSystem.units.cursor; ++j)
            {
                if (us[j].id != j) continue;
                // Each label sits at the unit's craft position; y is flipped because
                // WorldToScreenPoint counts from the bottom and GUI from the top.
                Vector3 pos = Camera.main.WorldToScreenPoint((Vector3)cds[us[j].craftId].pos);
                pos.y = Screen.height - pos.y;
                GUI.Label(new Rect(pos.x, pos.y - 50, 270, 450), us[j].hatred.max.objectId.ToString());
            }
        }
    }
}
