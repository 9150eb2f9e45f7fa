/*
 * Places ranger enemies on a sphere of radius alt from rangerPoses transforms, animates them from
 * rangerAnimCurve, and has every ranger launch a plasma bolt at each entry of shootTime.
 * CreateUnits spawns the rangers and seeds their animation data. Each update re-projects and
 * orients them, sets their animation value from progress and handles the volleys. The shooted
 * flags are sized from shootTime in _OnCreate, so shootTime's length must not change after
 * creation.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSE_RangerAttack : CutsceneExecutor
{
    [Header("Others")]
    public Transform[] rangerPoses;
    public AnimationCurve rangerAnimCurve;
    public float alt;
    /// <summary>
    /// One volley per entry. Entries are checked independently, so their order does not matter.
    /// </summary>
    public float[] shootTime;

    /// <summary>
    /// Flag i is set after every ranger has fired volley i and cleared whenever time is below
    /// shootTime[i].
    /// </summary>
    private bool[] shooted;
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;
    private List<int> rangerList;

    protected override void _OnCreate()
    {
        base._OnCreate();
        shooted = new bool[shootTime.Length];
    }

    protected override void _OnDestroy()
    {
        base._OnDestroy();
        shooted = null;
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
        director.SetPlanetModelState(true);
        director.SetFactoryModelState(true);
        director.SetSpaceModelState(true);
        director.SetRenderShipTrash(false, false);
        sector.model.disableSkills = false;
        CreateUnits();
        UpdateCameraPose();
        director.ForceRenderFactory();
    }

    protected override void _OnClose()
    {
        base._OnClose();
        director.SetRenderShipTrash(true, false);
        RemoveUnits();
    }

    protected override void _OnUpdate()
    {
        int s = 0;
        foreach (var item in rangerList)
        {
            ref var _ranger = ref factory.enemyPool[item];
            ref var enemyUnit = ref factory.enemySystem.units.buffer[_ranger.unitId];
            // Every ranger gets the same animation value, rangerAnimCurve at the current progress,
            // which is also passed to the instance refresh below.
            enemyUnit.anim = rangerAnimCurve.Evaluate(progress);
            var pos = rangerPoses[s].position;
            pos = pos.normalized * alt;
            _ranger.pos = (VectorLF3)pos;
            // Forward is Vector3.right crossed with the surface normal and up is the normal; the
            // pose transform's rotation is applied on top.
            _ranger.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.right, (Vector3)_ranger.pos), (Vector3)_ranger.pos) * rangerPoses[s].rotation;

            director.RefreshGroundEnemyGUPInst(ref _ranger, enemyUnit.anim);

            // With shootTime {1, 2.5}, reaching time 2.6 before either has fired makes both
            // volleys fire in one frame. Moving time back to 1.5 then clears flag 1, so volley 1
            // fires again on reaching 2.5.
            for (int i = 0; i < shootTime.Length; i++)
            {
                if (time >= shootTime[i])
                {
                    if (!shooted[i])
                    {
                        // The plasma travels straight along the ranger's forward axis, with no
                        // target, zero damage and mask None.
                        Vector3 targetDir = Maths.Forward(_ranger.rot);

                        ref var plasma = ref factory.skillSystem.rangerPlasmas.Add();
                        plasma.astroId = factory.planetId;
                        plasma.hitIndex = 3;
                        plasma.pos = (Vector3)_ranger.pos;
                        plasma.target = SkillTargetLocal.none;
                        plasma.dir = targetDir;
                        plasma.caster.type = ETargetType.Enemy;
                        plasma.caster.id = _ranger.id;
                        plasma.speed = 3.3333f;
                        plasma.damage = 0;
                        plasma.mask = ETargetTypeMask.None;
                        plasma.life = 60;
                        plasma.lifemax = 60;

                        // The same forward direction is written into the animation slots as x, y
                        // and z, overwriting the values CreateUnits seeded.
                        ref var animData = ref factory.enemyAnimPool[_ranger.id];
                        animData.prepare_length = targetDir.x;
                        animData.working_length = targetDir.y;
                        animData.power = targetDir.z;

                        // Setting the flag only at the last ranger lets every ranger fire this
                        // volley in the same frame.
                        if (s == rangerList.Count - 1)
                        {
                            shooted[i] = true;
                        }
                    }
                }
                else
                {
                    shooted[i] = false;
                }
            }
            s += 1;
        }
        base._OnUpdate();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    public void CreateUnits()
    {
        if (rangerList == null)
        {
            rangerList = new List<int>();
        }
        rangerList.Clear();

        foreach (var item in rangerPoses)
        {
            // Behavior is cleared on the new unit below, so its placement comes only from this
            // executor.
            int _rangerId = factory.CreateEnemyFinal(8129, 14, 1, 0);
            ref var _ranger = ref factory.enemyPool[_rangerId];
            factory.enemySystem.units.buffer[_ranger.unitId].behavior = EEnemyBehavior.None;
            ref var animData = ref factory.enemyAnimPool[_ranger.id];

            var pos = item.position;
            pos = pos.normalized * alt;
            _ranger.pos = (VectorLF3)pos;
            _ranger.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.right, (Vector3)_ranger.pos), (Vector3)_ranger.pos) * item.rotation;
            _ranger.vel = Vector3.zero;

            Vector3 targetDir = Maths.Forward(_ranger.rot);

            // Animation data starts with the initial forward direction, split across
            // prepare_length, working_length and power.
            animData.prepare_length = targetDir.x;
            animData.working_length = targetDir.y;
            animData.power = targetDir.z;

            director.RefreshGroundEnemyGUPInst(ref _ranger, 0);
            rangerList.Add(_rangerId);
        }
    }

    /// <summary>
    /// Returns early if CreateUnits never ran; otherwise removes each ranger from the factory and
    /// empties the list.
    /// </summary>
    public void RemoveUnits()
    {
        if (rangerList == null)
        {
            return;
        }

        foreach (var item in rangerList)
        {
            factory.RemoveEnemyFinal(item);
        }
        rangerList.Clear();
    }
}
