/*
 * Draws a debug label over each live skill effect in the local space sector's skill system, with
 * one pass per effect pool, reading each pool's buffer from slot 1 up to its cursor. Each live
 * entry's position is projected to the screen and labelled with its target id, caster id or target
 * combat stat id, as chosen by testMode. Lasers are placed by their begin point, cannonades by
 * their target point, and missiles by their sector position converted into the local planet's
 * frame. Other projectiles are placed by their position. Nothing is drawn without game data or a
 * local factory.
 */
using UnityEngine;

public class TestRemoveSkillTargets : MonoBehaviour
{
    /// <summary>
    /// 0 显示 target id
    /// 1 显示 caster id
    /// 2 显示 targetCombatStatId
    /// 3 显示id
    /// </summary>
    public int testMode;

    /// <summary>
    /// When true, OnGUI forces testMode to 3 after clamping. Clearing it again leaves testMode at 3
    /// until the next clamp turns it into 2.
    /// </summary>
    public bool specialTest;

    void Start()
    {

    }

    void Update()
    {

    }

    void OnGUI()
    {
        // Unity may call OnGUI more than once per frame, for layout and repaint events, so these
        // checks and labels repeat on each call.
        var data = GameMain.data;
        if(data == null)
        {
            return;
        }

        // A missing local planet yields a null factory, and the call ends before anything is
        // drawn.
        var planetFactory = data.localPlanet == null ? null : data.localPlanet.factory;

        if(planetFactory == null)
        {
            return;
        }

        // Clamping runs on every call, so testMode 5 becomes 2 and -1 becomes 0. specialTest then
        // overrides either result with 3.
        if(testMode < 0)
        {
            testMode = 0;
        }

        if(testMode > 2)
        {
            testMode = 2;
        }

        if(specialTest)
        {
            testMode = 3;
        }

        // The sector's skill system holds every effect pool read below. astroId is used only to
        // convert missile positions into this planet's frame.
        SpaceSector spaceSector = planetFactory.sector;

        SkillSystem skillSystem = spaceSector.skillSystem;

        int astroId = planetFactory.planet.astroId;

        #region
        {
            // Slots run from 1 to cursor minus 1, so slot 0 is never read. A slot counts as live
            // only when its stored id equals its index, and other slots are skipped.
            int cursor = skillSystem.localGeneralProjectiles.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.localGeneralProjectiles.buffer;

            for(int i = 1; i < cursor; i++)
            {
                // Taking the entry by ref reads it in place in the pool buffer instead of copying
                // the struct on each iteration.
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    // WorldToScreenPoint measures y from the bottom of the screen while GUI
                    // measures it from the top, so y is flipped. On a 1080-pixel-high screen, a
                    // point at y 300 is drawn at y 780.
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    // The 270 by 450 label box starts 50 pixels above the projected point, so the
                    // text sits just above the effect.
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        // In mode 3 the loop stops at the first live entry without drawing, so
                        // this pool shows no labels.
                        break;
                    }

                    // A label is drawn even when showId is 0, so 0 can mean either a real id of 0
                    // or a mode with no value for this pool.
                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion

        #region
        {
            // Local one-shot lasers are labelled at their begin position. Mode 0 shows the target
            // id and mode 1 the caster id, while mode 2 writes 0 rather than a stat id.
            int cursor = skillSystem.localLaserOneShots.cursor;

            LocalLaserOneShot[] buffer = skillSystem.localLaserOneShots.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalLaserOneShot one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.beginPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion

        #region
        {
            // Cannonades are labelled at their target position. Only mode 1 shows a real value,
            // the caster id, and modes 0 and 2 both show 0.
            int cursor = skillSystem.localCannonades.cursor;

            LocalCannonade[] buffer = skillSystem.localCannonades.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalCannonade one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.targetPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = 0;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion

        #region
        {
            // Raider lasers use the same LocalLaserOneShot entries as the local lasers, so they
            // are handled the same way: begin position, target or caster id, and 0 in mode 2.
            int cursor = skillSystem.raiderLasers.cursor;

            LocalLaserOneShot[] buffer = skillSystem.raiderLasers.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalLaserOneShot one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.beginPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion

        #region
        {
            // Ranger plasmas are general projectiles and are read like the first pool. They are
            // labelled at their position, with the target combat stat id shown in mode 2.
            int cursor = skillSystem.rangerPlasmas.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.rangerPlasmas.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion


        #region
        {
            // Guardian plasmas follow the same pattern as the other general projectile pools:
            // position, then target id, caster id or target combat stat id.
            int cursor = skillSystem.guardianPlasmas.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.guardianPlasmas.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion


        #region
        {
            // Tower lasers are laser one-shots, labelled at their begin position. Mode 2 shows 0
            // here as well.
            int cursor = skillSystem.dfgTowerLasers.cursor;

            LocalLaserOneShot[] buffer = skillSystem.dfgTowerLasers.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalLaserOneShot one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.beginPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion

        #region
        {
            // Tower plasmas are general projectiles, labelled at their position with all three id
            // modes available.
            int cursor = skillSystem.dfgTowerPlasmas.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.dfgTowerPlasmas.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion


        #region
        {
            // This pool has no break. Mode 3 labels each live laser with its own id, which equals
            // its slot index, so with specialTest on, this is the only pool that shows labels.
            // Modes 0 to 2 behave as in the other laser pools.
            int cursor = skillSystem.fighterLasers.cursor;

            LocalLaserOneShot[] buffer = skillSystem.fighterLasers.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalLaserOneShot one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.beginPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else if(testMode == 3)
                    {
                        showId = one.id;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
        #endregion


        {
            // Fighter plasmas are general projectiles. In mode 3 this loop breaks like every pool
            // except the fighter lasers.
            int cursor = skillSystem.fighterPlasmas.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.fighterPlasmas.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            // Fighter shield plasmas use the same general projectile layout and the same three
            // modes as the fighter plasmas.
            int cursor = skillSystem.fighterShieldPlasmas.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.fighterShieldPlasmas.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            // Turret gauss projectiles are read like the other general projectiles, including the
            // target combat stat id in mode 2.
            int cursor = skillSystem.turretGaussProjectiles.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.turretGaussProjectiles.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            // Turret cannonades, like the other cannonade pools, are placed at their target
            // position. Only the caster id in mode 1 gives a nonzero label.
            int cursor = skillSystem.turretCannonades.cursor;

            LocalCannonade[] buffer = skillSystem.turretCannonades.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalCannonade one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.targetPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = 0;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            int cursor = skillSystem.turretMissiles.cursor;

            GeneralMissile[] buffer = skillSystem.turretMissiles.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref GeneralMissile one = ref buffer[i];

                if(one.id == i)
                {
                    // Missiles keep a sector position, so it is converted into the local planet's
                    // frame with astroId before projection. Passing uPos by ref lets the method
                    // read it in place within the buffer entry.
                    spaceSector.InverseTransformToAstro_ref(astroId, ref one.uPos, out VectorLF3 localPos);

                    Vector3 pt = Camera.main.WorldToScreenPoint(localPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }


        {
            // The mecha's local gauss projectiles are general projectiles and get all three id
            // modes.
            int cursor = skillSystem.mechaLocalGaussProjectiles.cursor;

            LocalGeneralProjectile[] buffer = skillSystem.mechaLocalGaussProjectiles.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalGeneralProjectile one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.pos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            // The mecha's local lasers are laser one-shots placed at their begin position, with 0
            // shown in mode 2.
            int cursor = skillSystem.mechaLocalLaserOneShots.cursor;

            LocalLaserOneShot[] buffer = skillSystem.mechaLocalLaserOneShots.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalLaserOneShot one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.beginPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            // The mecha's cannonades are placed at their target position and show only the caster
            // id in mode 1.
            int cursor = skillSystem.mechaLocalCannonades.cursor;

            LocalCannonade[] buffer = skillSystem.mechaLocalCannonades.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref LocalCannonade one = ref buffer[i];

                if(one.id == i)
                {
                    Vector3 pt = Camera.main.WorldToScreenPoint(one.targetPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = 0;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = 0;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }

        {
            int cursor = skillSystem.mechaMissiles.cursor;

            GeneralMissile[] buffer = skillSystem.mechaMissiles.buffer;

            for(int i = 1; i < cursor; i++)
            {
                ref GeneralMissile one = ref buffer[i];

                if(one.id == i)
                {
                    // Mecha missiles are converted from sector space to the local planet's frame
                    // in the same way as turret missiles before being drawn.
                    spaceSector.InverseTransformToAstro_ref(astroId, ref one.uPos, out VectorLF3 localPos);

                    Vector3 pt = Camera.main.WorldToScreenPoint(localPos);
                    pt.y = Screen.height - pt.y;
                    Rect rect = new Rect(pt.x, pt.y - 50, 270, 450);

                    int showId = 0;

                    if(testMode == 0)
                    {
                        showId = one.target.id;
                    }
                    else if(testMode == 1)
                    {
                        showId = one.caster.id;
                    }
                    else if(testMode == 2)
                    {
                        showId = one.targetCombatStatId;
                    }
                    else
                    {
                        break;
                    }

                    GUI.Label(rect, showId.ToString());
                }
            }
        }
    }
}
