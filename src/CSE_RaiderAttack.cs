/*
 * Places raider enemies on a sphere of radius alt around the planet, posed from raiderPoses
 * transforms, and has each fire one short visual laser at shootTime. CreateUnits spawns one
 * factory enemy per transform with its behavior cleared. Every update re-projects each transform's
 * position onto that sphere and orients the raider. On the first frame at or past shootTime it
 * adds one zero-damage laser per raider. Close restores ship trash rendering and removes the
 * raiders.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSE_RaiderAttack : CutsceneExecutor
{
    [Header("Others")]
    public Transform[] raiderPoses;
    /// <summary>
    /// Radius of the sphere that raider positions are projected onto. A pose at (0, 300, 400) with
    /// alt 250 has length 500 and ends up at (0, 150, 200).
    /// </summary>
    public float alt;
    public float shootTime;

    /// <summary>
    /// Set once every raider has fired in a frame and cleared while time is below shootTime, so
    /// moving time back lets the volley repeat.
    /// </summary>
    private bool shooted;
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;

    /// <summary>
    /// Factory enemy ids, in raiderPoses order, which _OnUpdate uses to pair each id with its pose.
    /// </summary>
    private List<int> radierList;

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
        int i = 0;
        foreach (var item in radierList)
        {
            ref var _raider = ref factory.enemyPool[item];

            var pos = raiderPoses[i].position;
            pos = pos.normalized * alt;
            _raider.pos = (VectorLF3)pos;
            // Builds an upright frame whose forward is Vector3.right crossed with the surface
            // normal and whose up is the normal itself. The pose transform's rotation is then
            // applied on top.
            _raider.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.right, (Vector3)_raider.pos), (Vector3)_raider.pos) * raiderPoses[i].rotation;
            director.RefreshGroundEnemyGUPInst(ref _raider, 0);

            // All raiders fire in the same frame. The flag is set only at the last index, so every
            // earlier raider in the loop also passes the !shooted check.
            if (time >= shootTime)
            {
                if (!shooted)
                {
                    ref var laser = ref GameMain.data.spaceSector.skillSystem.raiderLasers.Add();
                    laser.astroId = factory.planetId;
                    laser.hitIndex = 2;
                    laser.beginPos = (Vector3)_raider.pos;
                    laser.target = SkillTargetLocal.none;
                    // The laser ends 10 units along the raider's forward axis. With no target,
                    // zero damage and mask None, it is only a visual.
                    laser.endPos = (Vector3)_raider.pos + (Maths.Forward(_raider.rot) * 10);
                    laser.caster.type = ETargetType.None;
                    laser.caster.id = _raider.id;
                    laser.damage = 0;
                    laser.mask = ETargetTypeMask.None;
                    laser.life = 15;

                    if (i == radierList.Count - 1)
                    {
                        shooted = true;
                    }
                }
            }
            else
            {
                shooted = false;
            }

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
        if (radierList == null)
        {
            radierList = new List<int>();
        }
        radierList.Clear();

        foreach (var item in raiderPoses)
        {
            int _raiderId = factory.CreateEnemyFinal(8128, 14, 1, 0);
            ref var _raider = ref factory.enemyPool[_raiderId];
            // Behavior is set to None; position and rotation come from raiderPoses instead, here
            // and in every update.
            factory.enemySystem.units.buffer[_raider.unitId].behavior = EEnemyBehavior.None;
            var pos = item.position;
            pos = pos.normalized * alt;
            _raider.pos = (VectorLF3)pos;
            _raider.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.right, (Vector3)_raider.pos), (Vector3)_raider.pos) * item.rotation;
            _raider.vel = Vector3.zero;
            director.RefreshGroundEnemyGUPInst(ref _raider, 0);
            radierList.Add(_raiderId);
        }
    }

    /// <summary>
    /// Returns early if CreateUnits never ran; otherwise removes each raider from the factory and
    /// empties the list.
    /// </summary>
    public void RemoveUnits()
    {
        if(radierList == null)
        {
            return;
        }

        foreach (var item in radierList)
        {
            factory.RemoveEnemyFinal(item);
        }
        radierList.Clear();
    }
}
