/*
 * Runs a scripted showcase of the enemy base held in slot 12 of the local planet's enemy system.
 * _OnOpen caches the director's sector, star, planet, factory and hive, turns the planet, factory
 * and space models on, empties the base's unit forms and primes its replicators. FixedUpdate then
 * holds the base at level 24 with full builders and runs the enemy key logic 30 times per physics
 * step. Each replicator can then add units until its form reaches the count that formCntCurve
 * gives for the current progress.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class CSE_BaseShowcase : CutsceneExecutor
{
    [Header("Others")]
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;
    private EnemyDFHiveSystem hive;
    /// <summary>
    /// One curve per form id, indexed by a replicator's productFormId. Each curve maps progress to
    /// the fraction of that form's portCount that should be filled.
    /// </summary>
    public AnimationCurve[] formCntCurve;
    /// <summary>
    /// Physics-step counter, reset to zero in _OnOpen and raised by one in each FixedUpdate.
    /// </summary>
    private int ticks;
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
        // Space skills stay switched off in the sector model for the rest of the showcase.
        sector.model.disableSkills = true;
        // The base is looked up by the fixed slot 12 and used only if that slot holds a base whose
        // id matches, so an empty or reused slot is skipped.
        var bgs = factory.enemySystem.bases.buffer[12];
        if(bgs != null && bgs.id == 12)
        {
            for(int i = 0; i < bgs.forms.Length; i++)
            {
                // Every form is emptied, so units come back only through the replicator loop in
                // FixedUpdate.
                bgs.forms[i].Clear();
            }
        }
        var cursor = factory.enemySystem.replicators.cursor;
        var reps = factory.enemySystem.replicators.buffer;
        for(int i = 1; i < cursor; i++)
        {
            // This loop runs outside the null check, so base 12 is checked again here before
            // bgs.id is read.
            if(reps[i].id == i && bgs != null && bgs.id == 12 && reps[i].baseId == bgs.id)
            {
                // Each replicator of the base gets int.MaxValue production limits and its progress
                // restarts at 0. If its builder is already complete, the builder's matter and
                // energy are emptied.
                reps[i].productSpMatter = int.MaxValue;
                reps[i].productSpEnergy = int.MaxValue;
                reps[i].productSpMax = int.MaxValue;
                reps[i].productSp = 0;
                ref var builder = ref factory.enemySystem.builders.buffer[reps[i].builderId];
                if (builder.sp >= builder.spMax)
                {
                    builder.matter = 0;
                    builder.energy = 0;
                }
            }
        }
        ticks = 0;
        UpdateCameraPose();
    }

    protected override void _OnClose()
    {
        base._OnClose();
    }

    private void FixedUpdate()
    {
        ticks++;
        var bgs = factory.enemySystem.bases.buffer[12];
        if(bgs != null && bgs.id == 12)
        {
            // Each fixed step re-imposes evolve level 24 and refills energy and matter of every
            // live builder in the factory, not only this base's. Slot 0 is skipped, and dead slots
            // fail the id == i test.
            bgs.evolve.level = 24;
            var cursor = factory.enemySystem.builders.cursor;
            var builders = factory.enemySystem.builders.buffer;
            for(int i = 1; i < cursor; i++)
            {
                if(builders[i].id == i)
                {
                    builders[i].energy = builders[i].maxEnergy;
                    builders[i].matter = builders[i].maxMatter;
                }
            }
            // The base's own builder is also forced to full sp, so it always counts as finished.
            ref var builder = ref factory.enemySystem.builders.buffer[bgs.builderId];
            builder.energy = builder.maxEnergy;
            builder.matter = builder.maxMatter;
            builder.sp = builder.spMax;
            // Growth speed is set to 3 globally. Key logic and deferred unit formation then run 30
            // times per physics step, all with the same GameMain.gameTick value.
            gameData.history.combatSettings.growthSpeedFactor = 3f;
            for(int i = 0; i < 30; i++)
            {
                factory.enemySystem.KeyTickLogic(GameMain.gameTick);
                factory.enemySystem.ExecuteDeferredUnitFormation();
            }
            cursor = factory.enemySystem.replicators.cursor;
            var reps = factory.enemySystem.replicators.buffer;
            for(int i = 1; i < cursor; i++)
            {
                if(reps[i].id == i && reps[i].baseId == bgs.id)
                {
                    reps[i].productSpMatter = int.MaxValue;
                    reps[i].productSpEnergy = int.MaxValue;
                    reps[i].productSpMax = int.MaxValue;
                    reps[i].productSp = 0;
                    ref var builder2 = ref factory.enemySystem.builders.buffer[reps[i].builderId];
                    if (builder2.sp >= builder2.spMax)
                    {
                        builder2.matter = 0;
                        builder2.energy = 0;
                        var frm = bgs.forms[reps[i].productFormId];
                        // The target count rounds up. A curve value of 0.5 with portCount 5 gives
                        // 2.5 + 0.999 = 3.499, which becomes 3. A curve value of 0 gives 0.999,
                        // which truncates to 0.
                        var p = (int)(formCntCurve[reps[i].productFormId].Evaluate(progress) * frm.portCount + 0.999f);
                        // At most one unit is added per replicator per fixed step, so each form
                        // fills gradually toward its target.
                        if(frm.unitCount < p) frm.AddUnit();
                    }
                }
            }
        }
        // When overrideLight is set, the light direction is forced both here and in _OnUpdate.
        if (overrideLight) ForceLightDirection();
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();
        if (overrideLight) ForceLightDirection();
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }
}
