/*
 * Shows lancer enemies sweeping lasers across the planet. On open it enables planet, factory and
 * space models, turns skills on and spawns one enemy per lancerPoses transform. Each enemy gets a
 * lancer laser sweep that starts at its own position and runs between the matching sweepFrom and
 * sweepTo points. Each update pins every spawned enemy to its pose transform, so animating those
 * transforms moves the lancers. Close restores ship trash rendering and removes the enemies.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSE_LancerAttack : CutsceneExecutor
{
    [Header("Others")]
    public Transform[] lancerPoses;
    /// <summary>
    /// Indexed in step with lancerPoses, so sweepFrom and sweepTo each need at least as many
    /// entries.
    /// </summary>
    public Transform[] sweepFrom;
    public Transform[] sweepTo;

    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;
    private EnemyDFHiveSystem hive;

    /// <summary>
    /// Enemy ids in lancerPoses order; _OnUpdate relies on that order to pair id i with
    /// lancerPoses[i].
    /// </summary>
    private List<int> lancerList;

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
        factory = planet.factory;
        hive = director.hive;
        director.SetPlanetModelState(true);
        director.SetFactoryModelState(true);
        director.SetSpaceModelState(true);
        director.SetRenderShipTrash(false, false);
        sector.model.disableSkills = false;
        CreateUnits();

    }

    protected override void _OnClose()
    {
        base._OnClose();
        director.SetRenderShipTrash(true, false);
        RemoveUnits();
    }

    protected override void _OnUpdate()
    {
        // Poses are copied before base._OnUpdate runs; lancerPoses must be no shorter than
        // lancerList.
        int i = 0;
        foreach (var item in lancerList)
        {
            ref var _lancer = ref sector.enemyPool[item];
            _lancer.pos = (VectorLF3)lancerPoses[i].position;
            _lancer.rot = lancerPoses[i].rotation;
            director.RefreshSpaceEnemyGUPInst(ref _lancer);
            i += 1;
        }

        base._OnUpdate();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    public void CreateUnits()
    {
        if (lancerList == null)
        {
            lancerList = new List<int>();
        }
        lancerList.Clear();

        int i = 0;
        foreach (var item in lancerPoses)
        {
            // > Create lancer
            int lancer = director.CreateEnemyWithModelOnly(hive, 8113, planet.astroId, (VectorLF3)item.position, item.rotation);
            // The ref is taken after creation, so the sweep below reads the position the new enemy
            // was given.
            ref var _lancer = ref sector.enemyPool[lancer];
            lancerList.Add(lancer);

            // > Create laser sweep
            ref var sweep = ref sector.skillSystem.lancerLaserSweeps.Add();
            sweep.astroId = planet.astroId;
            sweep.hitIndex = 29;
            sweep.beginPos = (Vector3)_lancer.pos;
            sweep.muzzleOffset = Vector3.zero;
            sweep.sweepFrom = sweepFrom[i].position;
            sweep.sweepTo = sweepTo[i].position;
            // Unlike the shots in the other executors, this sweep carries nonzero damage and
            // targets the Entity mask.
            sweep.damage = 5000;
            sweep.life = 90;
            sweep.lifemax = 90;
            sweep.damageInterval = 10;
            sweep.caster.type = ETargetType.Enemy;
            sweep.caster.id = lancer;
            sweep.caster.astroId = _lancer.originAstroId;
            sweep.mask = (ETargetTypeMask.Entity);

            i += 1;
        }
    }

    /// <summary>
    /// Returns early when CreateUnits has never run; otherwise deletes each lancer enemy and
    /// empties the list.
    /// </summary>
    public void RemoveUnits()
    {
        if (lancerList == null)
        {
            return;
        }

        foreach (var item in lancerList)
        {
            sector.RemoveEnemyFinal(item);
        }
        lancerList.Clear();
    }
}
