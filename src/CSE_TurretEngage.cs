/*
 * Animates two fixed turrets of the local planet's factory during an engagement shot. On open it
 * shows the planet, factory and space models, forces factory rendering and looks up the turret ids
 * of two specific entity ids. Each update writes the pitch curve into the turret's localDir.y and
 * the animation's working_length. The fire curve becomes the animation time, and the state is set
 * to 3.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CSE_TurretEngage : CutsceneExecutor
{
    [Header("Others")]
    public AnimationCurve[] turretPitchCurves;
    public AnimationCurve[] turretFireCurves;
    private int[] turretIds;
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;
    private EnemyDFHiveSystem hive;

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
        // Sized before base init; turretPitchCurves and turretFireCurves each need at least two
        // entries, one per turret.
        this.turretIds = new int[2];
        base._OnInit();
        return true;
    }

    protected override void _OnFree()
    {
        this.turretIds = null;
        base._OnFree();
    }

    protected override void _OnOpen()
    {
        base._OnOpen();
        // The camera pose is set on open so the first frame already uses it.
        this.UpdateCameraPose();
        this.sector = this.director.sector;
        this.star = this.director.localStar;
        this.planet = director.localPlanet;
        this.factory = planet.factory;
        this.hive = this.director.hive;
        this.director.SetPlanetModelState(true);
        this.director.SetFactoryModelState(true);
        this.director.SetSpaceModelState(true);
        this.director.ForceRenderFactory();
        // The entity ids are fixed, so the local factory must contain these entities and each must
        // have a turret.
        this.turretIds[0] = this.factory.entityPool[19255].turretId;
        this.turretIds[1] = this.factory.entityPool[19258].turretId;
    }

    protected override void _OnClose()
    {
        base._OnClose();
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();
        AnimData[] animPool = this.factory.entityAnimPool;
        for (int i = 0; i < this.turretIds.Length; i++)
        {
            ref TurretComponent turretComponent = ref this.factory.defenseSystem.turrets.buffer[this.turretIds[i]];
            float num = this.turretPitchCurves[i].Evaluate(this.progress);
            float num2 = this.turretFireCurves[i].Evaluate(this.progress);
            int entityId = turretComponent.entityId;
            // Each chained assignment writes the same value into the turret's localDir and into
            // its animation entry.
            animPool[entityId].prepare_length = (turretComponent.localDir.x = 0f);
            animPool[entityId].working_length = (turretComponent.localDir.y = num);
            animPool[entityId].power = (turretComponent.localDir.z = 1f);
            animPool[entityId].time = num2;
            animPool[entityId].state = 3U;
        }
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }
}
