/*
 * Holds three fixed turrets of the local planet's factory at curve-driven pitches while ground
 * bases launch assaults. On open it shows the planet, factory and space models, looks up the
 * turret ids of three specific entity ids and forces factory rendering. It then calls PrepareNext
 * to start the assaults before setting the first camera pose. Each update writes each turret's
 * pitch into both its localDir.y and its animation working_length, with a fixed animation time and
 * state 3.
 */
using UnityEngine;

public class CSE_TurretPrepare : CutsceneExecutor
{
    [Header("Others")]
    public AnimationCurve[] turretPitchCurves;
    private int[] turretIds;
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;
    private EnemyDFHiveSystem hive;
    private long startGameTick;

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
        // Sized before base init; turretPitchCurves needs at least three entries, one per turret.
        this.turretIds = new int[3];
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
        this.sector = this.director.sector;
        this.star = this.director.localStar;
        this.planet = director.localPlanet;
        this.factory = planet.factory;
        this.hive = this.director.hive;
        this.director.SetPlanetModelState(true);
        this.director.SetFactoryModelState(true);
        this.director.SetSpaceModelState(true);
        // The entity ids are fixed, so the local factory must contain these entities and each must
        // have a turret.
        this.turretIds[0] = this.factory.entityPool[3718].turretId;
        this.turretIds[1] = this.factory.entityPool[6530].turretId;
        this.turretIds[2] = this.factory.entityPool[6431].turretId;
        this.director.ForceRenderFactory();
        // The assaults are launched once per open, before the first camera pose is applied.
        this.PrepareNext();
        this.UpdateCameraPose();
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

            int entityId = turretComponent.entityId;
            // Each chained assignment writes the same value into the turret's localDir and into
            // its animation entry.
            animPool[entityId].prepare_length = (turretComponent.localDir.x = 0f);
            animPool[entityId].working_length = (turretComponent.localDir.y = num);
            animPool[entityId].power = (turretComponent.localDir.z = 1f);
            // Unlike the engage scene, the animation time is held at a constant 10 rather than
            // driven by a curve.
            animPool[entityId].time = 10f;
            animPool[entityId].state = 3U;
        }
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    public void PrepareNext()
    {
        // The loop count of 3 matches the length of bases.
        for (int i = 0; i < 3; i++)
        {
            int num = this.bases[i];
            DFGBaseComponent dfgbaseComponent = this.factory.enemySystem.bases.buffer[num];
            // A base is skipped when its id is 0 or when the buffer slot no longer holds that id.
            if (num > 0 && dfgbaseComponent.id == num)
            {
                // Each valid base launches an assault aimed at the main player's current position.
                dfgbaseComponent.LaunchAssault(GameMain.mainPlayer.position, 50f, 48, 48, 200, 200, 0);
            }
        }
    }

    /// <summary>
    /// Ids in the factory's enemy base buffer that PrepareNext checks and launches from.
    /// </summary>
    private int[] bases = new int[] { 14, 16, 20 };
}
