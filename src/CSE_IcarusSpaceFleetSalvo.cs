/*
 * Stages a fleet salvo. On open it hides the planet and factory models, spawns craft in fixed line
 * formations around each fleets transform, and pairs some craft with an enemy offset by 1000 on z
 * in the planet frame. Each update re-anchors the paired craft from their stored planet-frame
 * positions into the star frame. Once time reaches shootTime it fires one zero-damage laser from
 * each paired craft at its enemy, then ticks and renders those lasers and pushes albedo
 * multipliers into two object renderers. craftFList, enemyList and projectilePos are parallel
 * lists filled together, so index i in each belongs to the same craft. Close restores relays,
 * carriers and ship trash rendering and removes every spawned unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSE_IcarusSpaceFleetSalvo : CutsceneExecutor
{
    [Header("Others")]
    public Transform[] fleets;
    /// <summary>
    /// Executor time at which the salvo fires; moving time back below it re-arms the salvo.
    /// </summary>
    public float shootTime;
    /// <summary>
    /// Written to the laser material's _LifeTime and, negated, to each laser's starting life.
    /// </summary>
    public int projectileLife;
    public int projectileFadeOut;
    public float warshipFAlbedoMul;
    public float warshipAAlbedoMul;

    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private EnemyDFHiveSystem hive;
    /// <summary>
    /// True from the frame the lasers are spawned until time drops below shootTime; it also gates
    /// laser ticking and rendering.
    /// </summary>
    private bool shooted;

    /// <summary>
    /// Craft ids of the unpaired formation members (prototype 5111), kept so RemoveFleet can delete
    /// them.
    /// </summary>
    private List<int> craftAList;
    /// <summary>
    /// Craft ids of paired members (prototype 5112), index-aligned with enemyList and
    /// projectilePos.
    /// </summary>
    private List<int> craftFList;
    private List<int> enemyList;
    /// <summary>
    /// Planet-frame positions of the craftFList members, the fixed source from which their
    /// star-frame pose is recomputed every update.
    /// </summary>
    private List<Vector3> projectilePos;

    protected override void _OnCreate()
    {
        base._OnCreate();
    }

    protected override void _OnDestroy()
    {
        base._OnDestroy();
    }

    protected override bool _OnInit()
    {
        base._OnInit();
        return true;
    }

    protected override void _OnFree()
    {
        base._OnFree();
    }

    protected override void _OnOpen()
    {
        base._OnOpen();

        sector = director.sector;
        star = director.localStar;
        planet = director.localPlanet;
        hive = director.hive;

        director.SetPlanetModelState(false);
        director.SetFactoryModelState(false);
        director.SetSpaceModelState(true);
        director.SetRenderShipTrash(false, false);
        // Relays and carriers are switched off here and switched back on in _OnClose.
        sector.model.gpuiManager.disableRelays = true;
        sector.model.disableCarriers = true;
        shooted = false;
        // CreateFleet reads sector, planet, star and hive, so it must run after the assignments
        // above.
        CreateFleet();
    }

    protected override void _OnClose()
    {
        base._OnClose();
        sector.model.gpuiManager.disableRelays = false;
        sector.model.disableCarriers = false;
        director.SetRenderShipTrash(true, false);
        shooted = false;
        RemoveFleet();
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();

        // Converts each paired craft's stored planet-frame position with TransformFromAstro on the
        // planet's astroId, then with InverseTransformToAstro into the star's astroId frame,
        // writes the pose into the craft pool and refreshes its instance.
        for (int i = 0; i < craftFList.Count; i++)
        {
            Vector3 _local = projectilePos[i];
            var pos = (VectorLF3)_local;
            sector.TransformFromAstro(planet.astroId, out var _upos, out var _urot, pos, Quaternion.identity);
            sector.InverseTransformToAstro(star.astroId, _upos, _urot, out var _newPos, out var _newRot);
            ref CraftData _craft = ref sector.craftPool[craftFList[i]];
            _craft.pos = _newPos;
            _craft.rot = _newRot;
            director.RefreshSpaceCraftGUPInst(ref _craft);

        }

        // Fires once per crossing of shootTime. The else branch re-arms it when time is moved
        // back, so scrubbing backwards and then forwards fires again.
        if (time >= shootTime)
        {
            if (!shooted)
            {

                // The shared laser material gets its lifetime and fade values before any laser is
                // added.
                sector.skillSystem.warshipTypeFLaserRenderer.instMats[0].SetInt("_LifeTime", projectileLife);
                sector.skillSystem.warshipTypeFLaserRenderer.instMats[0].SetInt("_FadeOut", projectileFadeOut);

                // Adds one laser per paired craft, running from the craft's position to the enemy
                // at the same index, with the craft as caster and zero damage.
                for (int i = 0; i < craftFList.Count; i++)
                {
                    ref CraftData _craft = ref sector.craftPool[craftFList[i]];
                    ref EnemyData _enemy = ref sector.enemyPool[enemyList[i]];
                    ref var laser = ref sector.skillSystem.warshipTypeFLasers.Add();
                    laser.astroId = planet.astroId;
                    laser.hitIndex = 25;
                    sector.TransformFromAstro(_craft.astroId, out laser.beginPosU, _craft.pos);
                    sector.TransformFromAstro(_enemy.astroId, out laser.endPosU, _enemy.pos);
                    laser.target = default(SkillTarget);
                    laser.target.id = _enemy.id;
                    laser.target.type = ETargetType.Enemy;
                    laser.target.astroId = _enemy.originAstroId;
                    laser.damage = 0;
                    laser.mask = (ETargetTypeMask.Enemy);
                    laser.caster.type = ETargetType.Craft;
                    laser.caster.id = _craft.id;
                    laser.caster.astroId = star.astroId;
                    // Life starts at -projectileLife; the tick loop below removes the laser once
                    // TickSkillLogic leaves its life at 0.
                    laser.life = -projectileLife;
                    laser.muzzleOffset = new Vector3(0, 0, 25);
                    laser.extendedDistWhenMiss = 10;
                }

                shooted = true;
            }
        }
        else
        {
            shooted = false;
        }

        // While the salvo is active, this loop advances the laser buffer here. DetermineRelative
        // refreshes gameData.relativePos and relativeRot, which every tick in this frame reads.
        if (shooted)
        {
            gameData.DetermineRelative();
            int laser_cursor = sector.skillSystem.warshipTypeFLasers.cursor;
            var lasers = sector.skillSystem.warshipTypeFLasers.buffer;
            // Walks slots 1 up to the cursor. A slot counts as live only when its id equals its
            // index, so freed slots are skipped.
            for (int i = 1; i < laser_cursor; i++)
            {
                if (lasers[i].id == i)
                {
                    lasers[i].TickSkillLogic(sector.skillSystem, ref gameData.relativePos, ref gameData.relativeRot);
                    if (lasers[i].life == 0)
                    {
                        sector.skillSystem.warshipTypeFLasers.Remove(i);
                    }
                }
            }
            sector.skillSystem.warshipTypeFLaserRenderer.Update();
        }

        // Every frame, each material of LOD batch 0 on object renderer 452 takes warshipFAlbedoMul
        // and each on 451 takes warshipAAlbedoMul. A null renderer is skipped.
        SpaceObjectRenderer _sorender = sector.model.gpuiManager.GetObjectRenderer(452);
        if (_sorender != null)
        {
            for (int i = 0; i < _sorender.lodBatches[0].materials.Length; i++)
            {
                _sorender.lodBatches[0].materials[i].SetFloat("_AlbedoMultiplier", warshipFAlbedoMul);
            }
        }
        _sorender = sector.model.gpuiManager.GetObjectRenderer(451);
        if (_sorender != null)
        {
            for (int i = 0; i < _sorender.lodBatches[0].materials.Length; i++)
            {
                _sorender.lodBatches[0].materials[i].SetFloat("_AlbedoMultiplier", warshipAAlbedoMul);
            }
        }
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    /// <summary>
    /// Six offsets along x, 50 apart with a 100 gap at the centre, used for fleets 0 and 1. Every
    /// member is prototype 5111.
    /// </summary>
    private VectorLF3[] formation = new VectorLF3[]
    {
        new VectorLF3(-150, 0, 0),
        new VectorLF3(-100, 0, 0),
        new VectorLF3(-50, 0, 0),

        new VectorLF3(50, 0, 0),
        new VectorLF3(100, 0, 0),
        new VectorLF3(150, 0, 0),
    };

    /// <summary>
    /// Offsets for fleets from index 2 on. The first two entries (x -40 and 40) become paired
    /// prototype 5112 craft; the other four are 5111.
    /// </summary>
    private VectorLF3[] formation1 = new VectorLF3[]
    {
        new VectorLF3(-40, 0, 0),
        new VectorLF3(40, 0, 0),

        new VectorLF3(150, 0, 0),
        new VectorLF3(100, 0, 0),
        new VectorLF3(-150, 0, 0),
        new VectorLF3(-100, 0, 0),
    };

    /// <summary>
    /// Rebuilds all lists from scratch. With four fleets, fleets 0 and 1 give 12 unpaired craft,
    /// and fleets 2 and 3 give 2 paired plus 4 unpaired each. craftAList then holds 20 ids, and
    /// craftFList, enemyList and projectilePos hold 4 each.
    /// </summary>
    public void CreateFleet()
    {
        if (craftAList == null)
        {
            craftAList = new List<int>();
        }

        if (craftFList == null)
        {
            craftFList = new List<int>();
        }

        if (enemyList == null)
        {
            enemyList = new List<int>();
        }

        if (projectilePos == null)
        {
            projectilePos = new List<Vector3>();
        }

        craftAList.Clear();
        craftFList.Clear();
        enemyList.Clear();
        projectilePos.Clear();

        for (int i = 0; i < fleets.Length; i++)
        {
            var pos = (VectorLF3)fleets[i].position;

            var form = i < 2 ? formation : formation1;

            for (int j = 0; j < form.Length; j++)
            {
                var protoId = i >= 2 && j < 2 ? 5112 : 5111;
                var _pos = pos + form[j];
                // Paired craft are created in the star's astro frame from the converted pose.
                // Unpaired ones below are created directly in the planet's frame with identity
                // rotation.
                if (protoId == 5112)
                {
                    sector.TransformFromAstro(planet.astroId, out var _upos, out var _urot, _pos, Quaternion.identity);
                    sector.InverseTransformToAstro(star.astroId, _upos, _urot, out var _newPos, out var _newRot);
                    int f = director.CreateCraftWithModelOnly(protoId, star.astroId, 0, 0, EPrototype.Space, _newPos, _newRot, Vector3.zero);
                    craftFList.Add(f);
                    projectilePos.Add(_pos);

                    // The target enemy sits 1000 further along z in the planet frame, so a paired
                    // craft at (x, y, z) aims at (x, y, z + 1000).
                    int e = director.CreateEnemyWithModelOnly(hive, 8113, planet.astroId, _pos + new VectorLF3(0, 0, 1000), Quaternion.identity);
                    enemyList.Add(e);
                    sector.craftAnimPool[f].time = 1;
                }
                else
                {
                    int id = director.CreateCraftWithModelOnly(protoId, planet.astroId, 0, 0, EPrototype.Space, _pos, Quaternion.identity, Vector3.zero);
                    craftAList.Add(id);
                    sector.craftAnimPool[id].time = 1;
                }
            }
        }
    }

    /// <summary>
    /// Deletes every craft and enemy created by CreateFleet and empties their id lists. Null lists,
    /// as before the first open, are skipped.
    /// </summary>
    public void RemoveFleet()
    {
        if (craftAList != null)
        {
            foreach (var item in craftAList)
            {
                sector.RemoveCraftFinal(item);
            }
            craftAList.Clear();
        }

        if (craftFList != null)
        {
            foreach (var item in craftFList)
            {
                sector.RemoveCraftFinal(item);
            }
            craftFList.Clear();
        }

        if (enemyList != null)
        {
            foreach (var item in enemyList)
            {
                sector.RemoveEnemyFinal(item);
            }
            enemyList.Clear();
        }

    }
}
