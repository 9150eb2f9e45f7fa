/*
 * Provides a combat-mode debug overlay and cheat panel on one MonoBehaviour, driven by Unity's
 * Update and OnGUI callbacks. Update tallies enemy relays, units and turret missiles into public
 * counters. It also consumes one-shot inspector flags (mark a target, launch lancer assaults,
 * drain the mecha shield, refuel generators, locate an assault point) and reapplies the lock
 * toggles every frame. OnGUI draws a stat panel for the enemy under the cursor and reacts to Ctrl
 * key chords on it, then calls OtherTest for global hotkeys and hatred overlays. Both share
 * _last_frame_input_on_gui, so a press handled in one OnGUI call is not handled again later in the
 * same frame, and targetPos set by Update's markPos feeds the Ctrl+T assault in OnGUI.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Public fields serve as inspector controls: some bool flags are continuous toggles read every
/// frame, others are one-shot triggers that the code clears right after acting on them.
/// </summary>
public class TestCombatDetails : MonoBehaviour
{
    /// <summary>
    /// True only while a game session runs in combat mode, outside the menu demo and other scenes.
    /// When false, Update skips its counters and cheats and OnGUI skips the enemy panel, but
    /// findAssultPos in Update and OtherTest in OnGUI still run.
    /// </summary>
    public bool active
    {
        get
        {
            return GameMain.isRunning && !GameMain.instance.isMenuDemo && !GameMain.inOtherScene && GameMain.data.gameDesc.isCombatMode;
        }
    }
    
    private void Start()
    {

    }

    private void Update()
    {
        // The counters are zeroed before the active check. They therefore read zero whenever
        // combat mode is inactive, and otherwise hold this frame's tally instead of accumulating
        // across frames.
        this.relayCount = 0;
        this.sailingRelayCount = 0;
        this.activeUnitCount = 0;
        this.missileCount = 0;
        // Copied every frame, even when inactive, so the inspector toggle continuously drives the
        // static sailing flag.
        PlayerMove_Sail.dndMode = this.playerSailingDndMode;
        if (this.active)
        {
            GameData gameData = GameMain.data;
            Player player = gameData.mainPlayer;
            PlanetData localPlanet = gameData.localPlanet;
            StarData localStar = gameData.localStar;
            SpaceSector spaceSector = gameData.spaceSector;
            // dfHives is indexed by star (Update later reads dfHives[localStar.index]). Each slot
            // is the head of a list of hives chained through nextSibling, so both loops are needed
            // to reach every hive. A null array skips the tally.
            EnemyDFHiveSystem[] dfHives = spaceSector.dfHives;
            if (dfHives != null)
            {
                long num = (long)dfHives.Length;
                for (long num2 = 0L; num2 < num; num2 += 1L)
                {
                    for (EnemyDFHiveSystem enemyDFHiveSystem = dfHives[num2]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
                    {
                        for (int i = 0; i < enemyDFHiveSystem.relayCount; i++)
                        {
                            // A relay is counted only when its slot is non-null and its id equals
                            // the slot index; other slots are skipped. Counted relays with a
                            // nonzero direction are also tallied as sailing.
                            if (enemyDFHiveSystem.relays.buffer[i] != null && enemyDFHiveSystem.relays.buffer[i].id == i)
                            {
                                this.relayCount++;
                                if (enemyDFHiveSystem.relays.buffer[i].direction != 0)
                                {
                                    this.sailingRelayCount++;
                                }
                            }
                        }
                        // Hive unit counts are summed here and each planet factory's ground enemy
                        // units are added below, so activeUnitCount spans both space and ground.
                        this.activeUnitCount += enemyDFHiveSystem.units.count;
                    }
                }
            }
            for (int j = 0; j < gameData.factoryCount; j++)
            {
                this.activeUnitCount += gameData.factories[j].enemySystem.units.count;
            }
            // Taken directly from the sector skill system's turret missile pool count.
            this.missileCount = gameData.spaceSector.skillSystem.turretMissiles.count;
            // One-shot: the flag is cleared before the planet check, so it is consumed even in
            // space, where it leaves targetPos unchanged. The mark is the player's direction
            // scaled to the planet radius plus 0.2; for a radius of 200 it lands 200.2 from the
            // origin along the player's direction.
            if (this.markPos)
            {
                this.markPos = false;
                if (localPlanet != null)
                {
                    this.targetPos = GameMain.mainPlayer.position.normalized * (gameData.localPlanet.radius + 0.2f);
                }
            }
            // One-shot: every hive chained at the local star launches lancerCount lancers at the
            // history's aggressiveLevel. On a planet they aim at the player's position and that
            // planet's astroId. In space they take a random point inside the unit sphere and the
            // star's first planet, which this path requires to exist.
            if (this.assaultLocalPlanet)
            {
                this.assaultLocalPlanet = false;
                if (localStar != null)
                {
                    EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHives[localStar.index];
                    while (enemyDFHiveSystem != null)
                    {
                        if (localPlanet != null)
                        {
                            enemyDFHiveSystem.LaunchLancerAssault(gameData.history.combatSettings.aggressiveLevel, player.position, Vector3.up, localPlanet.astroId, this.lancerCount, 0);
                        }
                        else
                        {
                            enemyDFHiveSystem.LaunchLancerAssault(gameData.history.combatSettings.aggressiveLevel, UnityEngine.Random.insideUnitSphere, Vector3.up, localStar.planets[0].astroId, this.lancerCount, 0);
                        }
                        enemyDFHiveSystem = enemyDFHiveSystem.nextSibling;
                    }
                }
            }
            // The shield drain and the mecha HP lock need only the player. The four factory-based
            // effects below are applied only while a planet is local.
            this.DestroyIcrusShiled();
            this.LockIcarusHp();
            if (localPlanet != null)
            {
                this.LockEnemyHp(localPlanet.factory);
                this.LockBuildingsHp(localPlanet.factory);
                this.LockEnemyEnergyAndMatter(localPlanet.factory);
                this.AddFuelToArtficialStar(localPlanet.factory);
            }
        }
        // Checked outside the active block, so this one-shot also runs when combat mode is off. It
        // times FindLancerAssultPos with HighStopwatch and logs the elapsed time; duration is
        // multiplied by 1000, so the logged value is in milliseconds.
        if (this.findAssultPos)
        {
            this.findAssultPos = false;
            if (GameMain.data.localPlanet != null)
            {
                HighStopwatch highStopwatch = new HighStopwatch();
                highStopwatch.Begin();
                this.FindLancerAssultPos(GameMain.data.localPlanet.factory);
                double num3 = highStopwatch.duration * 1000.0;
                Debug.Log("耗时 " + num3.ToString("0.0000") + " ms");
            }
        }
    }

    /// <summary>
    /// Unity calls OnGUI once per GUI event, which means several times per frame. That is why input
    /// handled here is stamped with the frame number. The enemy panel and its key chords exist only
    /// in the active state, while OtherTest runs on every call.
    /// </summary>
    private void OnGUI()
    {
        if (this.active)
        {
            GameData gameData = GameMain.data;
            Player player = gameData.mainPlayer;
            PlanetData localPlanet = gameData.localPlanet;
            // Factory and physics stay null in space or while the planet's factory is not loaded;
            // the planet raycast pick below depends on them.
            PlanetFactory planetFactory = (localPlanet != null && localPlanet.factoryLoaded) ? localPlanet.factory : null;
            PlanetPhysics planetPhysics = (planetFactory != null) ? planetFactory.planet.physics : null;
            SpaceSector spaceSector = gameData.spaceSector;
            SectorPhysics sectorPhysics = spaceSector.physics;
            // The custom skin applies only to the panel and is reset to null once the panel is
            // done.
            GUI.skin = this.gskin;
            if (this.showEnemyStatUI)
            {
                EnemyData enemyData = default(EnemyData);
                EnemyDFGroundSystem enemyDFGroundSystem = null;
                EnemyDFHiveSystem enemyDFHiveSystem = null;
                SkillSystem skillSystem = spaceSector.skillSystem;
                // The planet raycast is read first and ties a found enemy to the planet's ground
                // system. A space cursor hit of type Enemy then overrides it with the sector enemy
                // and the hive found by originAstroId, clearing the ground system. As a result, at
                // most one of the two systems is set.
                if (planetPhysics != null)
                {
                    enemyData = planetPhysics.raycastLogic.castEnemy;
                    if (enemyData.id > 0)
                    {
                        enemyDFGroundSystem = planetFactory.enemySystem;
                    }
                }
                if (sectorPhysics != null && sectorPhysics.spaceColliderLogic.cursorCastAllCount > 0)
                {
                    RaycastData raycastData = sectorPhysics.spaceColliderLogic.cursorCastAll[0];
                    if (raycastData.objType == EObjectType.Enemy && raycastData.objId > 0)
                    {
                        enemyData = spaceSector.enemyPool[raycastData.objId];
                        enemyDFGroundSystem = null;
                        enemyDFHiveSystem = spaceSector.GetHiveByAstroId(enemyData.originAstroId);
                    }
                }
                // The panel is drawn only when the picked enemy has a positive id, an owning
                // system was resolved, and its proto exists in LDB.enemies.
                if (enemyData.id > 0 && (enemyDFGroundSystem != null || enemyDFHiveSystem != null))
                {
                    EnemyProto enemyProto = LDB.enemies.Select(enemyData.protoId);
                    if (enemyProto != null)
                    {
                        // The pose is first made relative through GetRelativePose and then
                        // projected. Screen y is flipped because WorldToScreenPoint counts from
                        // the bottom edge while IMGUI rects count from the top. The 270x450 box
                        // starts 50 pixels above the projected point.
                        Vector3 vector = Camera.main.WorldToScreenPoint(spaceSector.GetRelativePose(enemyData.astroId, enemyData.pos, enemyData.rot).position);
                        vector.y = (float)Screen.height - vector.y;
                        Rect rect = new Rect(vector.x, vector.y - 50f, 270f, 450f);
                        GUI.Box(rect, "");
                        GUILayout.BeginArea(rect);
                        GUILayout.BeginVertical(new GUILayoutOption[0]);
                        // The header shows a single astro id when the enemy is at its origin
                        // astro; otherwise it shows current/origin.
                        if (enemyData.astroId == enemyData.originAstroId)
                        {
                            GUILayout.Label(string.Format("[{0}] {1} @ [{2}]", enemyData.id, enemyProto.name, AstroData.IdString(enemyData.astroId)), new GUILayoutOption[0]);
                        }
                        else
                        {
                            GUILayout.Label(string.Format("[{0}] {1} @ [{2}/{3}]", new object[]
                            {
                            enemyData.id,
                            enemyProto.name,
                            AstroData.IdString(enemyData.astroId),
                            AstroData.IdString(enemyData.originAstroId)
                            }), new GUILayoutOption[0]);
                        }
                        GUILayout.Space(6f);
                        if (enemyData.combatStatId > 0)
                        {
                            CombatStat combatStat = skillSystem.combatStats.buffer[enemyData.combatStatId];
                            // Both values are shown divided by 100 with integer division; hp 12345
                            // of hpMax 20000 displays as 123 / 200.
                            GUILayout.Label(string.Format("Hp: {0} / {1}", combatStat.hp / 100, combatStat.hpMax / 100), new GUILayoutOption[0]);
                            GUILayout.Space(6f);
                        }
                        // A nonzero builder id also gates all the Ctrl key chords after the panel
                        // is closed.
                        int builderId = enemyData.builderId;
                        if (builderId > 0)
                        {
                            if (enemyDFGroundSystem != null)
                            {
                                enemyDFGroundSystem.builders.buffer[builderId].DebugGUI();
                            }
                            else
                            {
                                enemyDFHiveSystem.builders.buffer[builderId].DebugGUI();
                            }
                        }
                        // Each component id of zero means the enemy has no such component. Hive
                        // enemies show their space components, ground enemies their ground
                        // components, and each one draws its own debug block.
                        if (enemyDFHiveSystem != null)
                        {
                            int dfSCoreId = enemyData.dfSCoreId;
                            if (dfSCoreId > 0)
                            {
                                enemyDFHiveSystem.cores.buffer[dfSCoreId].DebugGUI(enemyDFHiveSystem);
                            }
                            int dfSNodeId = enemyData.dfSNodeId;
                            if (dfSNodeId > 0)
                            {
                                enemyDFHiveSystem.nodes.buffer[dfSNodeId].DebugGUI();
                            }
                            int dfSConnectorId = enemyData.dfSConnectorId;
                            if (dfSConnectorId > 0)
                            {
                                enemyDFHiveSystem.connectors.buffer[dfSConnectorId].DebugGUI(enemyDFHiveSystem);
                            }
                            int dfSReplicatorId = enemyData.dfSReplicatorId;
                            if (dfSReplicatorId > 0)
                            {
                                enemyDFHiveSystem.replicators.buffer[dfSReplicatorId].DebugGUI();
                            }
                            int dfRelayId = enemyData.dfRelayId;
                            if (dfRelayId > 0)
                            {
                                enemyDFHiveSystem.relays.buffer[dfRelayId].DebugGUI();
                            }
                            int dfTinderId = enemyData.dfTinderId;
                            if (dfTinderId > 0)
                            {
                                enemyDFHiveSystem.tinders.buffer[dfTinderId].DebugGUI();
                            }
                        }
                        else if (enemyDFGroundSystem != null)
                        {
                            int dfGBaseId = enemyData.dfGBaseId;
                            if (dfGBaseId > 0)
                            {
                                enemyDFGroundSystem.bases.buffer[dfGBaseId].DebugGUI();
                            }
                            int dfGConnectorId = enemyData.dfGConnectorId;
                            if (dfGConnectorId > 0)
                            {
                                enemyDFGroundSystem.connectors.buffer[dfGConnectorId].DebugGUI(enemyDFGroundSystem);
                            }
                            int dfGReplicatorId = enemyData.dfGReplicatorId;
                            if (dfGReplicatorId > 0)
                            {
                                enemyDFGroundSystem.replicators.buffer[dfGReplicatorId].DebugGUI();
                            }
                            int dfGTurretId = enemyData.dfGTurretId;
                            if (dfGTurretId > 0)
                            {
                                enemyDFGroundSystem.turrets.buffer[dfGTurretId].DebugGUI(planetFactory);
                            }
                        }
                        // Scans the live bases for a pbuilders entry whose instId matches the
                        // picked enemy, shows its rank and remembers the base index in num.
                        // builderFound stops the outer loop once the inner break fires.
                        if (enemyDFGroundSystem != null)
                        {
                            GrowthPattern_DFGround.Builder builder = default(GrowthPattern_DFGround.Builder);
                            this.SetGroundTimeScale(enemyDFGroundSystem);
                            DFGBaseComponent[] buffer = enemyDFGroundSystem.bases.buffer;
                            int cursor = enemyDFGroundSystem.bases.cursor;
                            int num = 0;
                            bool builderFound = false;
                            for (int i = 0; i < cursor && !builderFound; i++)
                            {
                                if (buffer[i] != null && buffer[i].id == i)
                                {
                                    GrowthPattern_DFGround.Builder[] pbuilders = buffer[i].pbuilders;
                                    if (pbuilders != null)
                                    {
                                        for (int j = 0; j < pbuilders.Length; j++)
                                        {
                                            if (pbuilders[j].instId == enemyData.id)
                                            {
                                                builder = pbuilders[j];
                                                GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                                                GUILayout.Label("Rank Need", new GUILayoutOption[]
                                                {
                                                GUILayout.Width(85f)
                                                });
                                                GUILayout.Label(string.Format("{0}", builder.rank), new GUILayoutOption[0]);
                                                GUILayout.EndHorizontal();
                                                num = i;
                                                builderFound = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            GUILayout.Space(6f);
                            // Base info and the removal and energy hints appear only when num has
                            // moved off its initial 0 through a matching base.
                            if (num > 0)
                            {
                                GUILayout.Label("Base Info", new GUILayoutOption[0]);
                                enemyDFGroundSystem.bases.buffer[num].DebugGUI();
                                GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                                GUILayout.Label("Press [Clt + X] to remove", "red-italic", new GUILayoutOption[0]);
                                GUILayout.EndHorizontal();
                                GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                                GUILayout.Label("[Clt + Q] -- Add energy and matter", "red-italic", new GUILayoutOption[0]);
                                GUILayout.EndHorizontal();
                            }
                        }
                        else if (enemyDFHiveSystem != null)
                        {
                            // Same rank lookup as the ground path, but over the hive's single
                            // pbuilders array; there is no base to remember.
                            GrowthPattern_DFSpace.Builder builder2 = default(GrowthPattern_DFSpace.Builder);
                            this.SetHiveTimeScale(enemyDFHiveSystem);
                            GrowthPattern_DFSpace.Builder[] pbuilders2 = enemyDFHiveSystem.pbuilders;
                            if (pbuilders2 != null)
                            {
                                for (int k = 0; k < pbuilders2.Length; k++)
                                {
                                    if (pbuilders2[k].instId == enemyData.id)
                                    {
                                        builder2 = pbuilders2[k];
                                        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                                        GUILayout.Label("Rank Need", new GUILayoutOption[]
                                        {
                                        GUILayout.Width(85f)
                                        });
                                        GUILayout.Label(string.Format("{0}", builder2.rank), new GUILayoutOption[0]);
                                        GUILayout.EndHorizontal();
                                        break;
                                    }
                                }
                            }
                            GUILayout.Space(6f);
                            GUILayout.Label("Hive Info", new GUILayoutOption[0]);
                            // Ticks are split into three two-digit fields by repeated division and
                            // remainder by 60. For example, 7384 ticks gives 123 then 2, with
                            // remainders 4 and 3, and is shown as Age: 02:03:04.
                            int num2 = enemyDFHiveSystem.ticks;
                            int num3 = num2 / 60;
                            int num4 = num3 / 60;
                            num2 %= 60;
                            num3 %= 60;
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("Threat", new GUILayoutOption[]
                            {
                                GUILayout.Width(90f)
                            });
                            GUILayout.Label(string.Format("{0}/{1}", enemyDFHiveSystem.evolve.threat, enemyDFHiveSystem.evolve.maxThreat), new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("Level", new GUILayoutOption[]
                            {
                                GUILayout.Width(90f)
                            });
                            // Shows the level, the current expf against levelExps for that level,
                            // and the running exp_total.
                            GUILayout.Label(string.Format("{0}  {1}/{2} 累计经验 {3}", new object[]
                            {
                                enemyDFHiveSystem.evolve.level,
                                enemyDFHiveSystem.evolve.expf,
                                EvolveData.levelExps[enemyDFHiveSystem.evolve.level],
                                enemyDFHiveSystem.evolve.exp_total
                            }), new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("Rank", new GUILayoutOption[]
                            {
                                GUILayout.Width(90f)
                            });
                            GUILayout.Label(string.Format("{0}   (base {1})", enemyDFHiveSystem.evolve.rank, enemyDFHiveSystem.evolve.rankBase), new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("Statistics", new GUILayoutOption[]
                            {
                                GUILayout.Width(90f)
                            });
                            GUILayout.Label(string.Format("{0} | {1}", enemyDFHiveSystem.matterConsumeStat, enemyDFHiveSystem.matterProductStat), new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("Balance", new GUILayoutOption[]
                            {
                                GUILayout.Width(90f)
                            });
                            GUILayout.Label(string.Format("{0} | {1}", enemyDFHiveSystem.matterConsumption, enemyDFHiveSystem.matterProduction), new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label(string.Format("Age: {0:00}:{1:00}:{2:00}", num4, num3, num2), new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("[Clt + X] -- remove", "red-italic", new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Label("[Clt + H] -- pause update position", "red-italic", new GUILayoutOption[0]);
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();
                        GUILayout.EndArea();
                        // The chords act only on an enemy with a builder and only while Left Ctrl
                        // is held. buffer2 is the builder pool of whichever system owns the enemy,
                        // so builderId indexes the correct pool.
                        if (builderId > 0)
                        {
                            EnemyBuilderComponent[] buffer2 = (enemyDFGroundSystem != null) ? enemyDFGroundSystem.builders.buffer : enemyDFHiveSystem.builders.buffer;
                            if (Input.GetKey(KeyCode.LeftControl))
                            {
                                // If a chord was already handled this frame, this call returns,
                                // which also skips resetting GUI.skin and calling OtherTest. Each
                                // handler below stamps the frame number before acting.
                                if (this._last_frame_input_on_gui == Time.frameCount)
                                {
                                    return;
                                }
                                // Ctrl+X: removes the enemy that owns this builder through the
                                // sector's KillEnemyFinal for hives, or the factory's
                                // KillEnemyFinally for ground enemies.
                                if (Input.GetKeyDown(KeyCode.X))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (enemyDFHiveSystem != null)
                                    {
                                        spaceSector.KillEnemyFinal(buffer2[builderId].enemyId, ref CombatStat.empty);
                                    }
                                    else if (enemyDFGroundSystem != null)
                                    {
                                        enemyDFGroundSystem.factory.KillEnemyFinally(GameMain.mainPlayer, buffer2[builderId].enemyId, ref CombatStat.empty);
                                    }
                                }
                                // Ctrl+T, ground only: the enemy's owner base must be live,
                                // meaning owner is positive and the slot's id matches it. The
                                // assault targets targetPos when it is nonzero (set through
                                // markPos) and the player's position otherwise, and passes
                                // expandRadius, the two counts and the two Ap values.
                                if (Input.GetKeyDown(KeyCode.T))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (enemyDFGroundSystem != null)
                                    {
                                        int owner = enemyData.owner;
                                        DFGBaseComponent dfgbaseComponent = enemyDFGroundSystem.bases.buffer[owner];
                                        if (owner > 0 && dfgbaseComponent.id == owner)
                                        {
                                            if (this.targetPos.magnitude != 0f)
                                            {
                                                dfgbaseComponent.LaunchAssault(this.targetPos, this.expandRadius, this.assaultCount0, this.assaultCount1, this.assaultAp0, this.assaultAp1, 0);
                                                // With activateGuardian set, units of formation 2
                                                // whose units entry is 1 are activated at the
                                                // current game tick. Ports are 1-based and run
                                                // through portCount inclusive.
                                                if (this.activateGuardian)
                                                {
                                                    EnemyFormation[] forms = dfgbaseComponent.forms;
                                                    for (int l = 1; l <= forms[2].portCount; l++)
                                                    {
                                                        if (forms[2].units[l] == 1)
                                                        {
                                                            enemyDFGroundSystem.ActivateUnit(owner, 2, l, GameMain.gameTick);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                dfgbaseComponent.LaunchAssault(player.position, this.expandRadius, this.assaultCount0, this.assaultCount1, this.assaultAp0, this.assaultAp1, 0);
                                                if (this.activateGuardian)
                                                {
                                                    EnemyFormation[] forms2 = dfgbaseComponent.forms;
                                                    for (int m = 1; m <= forms2[2].portCount; m++)
                                                    {
                                                        if (forms2[2].units[m] == 1)
                                                        {
                                                            enemyDFGroundSystem.ActivateUnit(owner, 2, m, GameMain.gameTick);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Ctrl+Keypad9: every live ground base, from index 1 up to below
                                // bases.count, launches an assault at the player. It always
                                // activates its formation-2 units, whatever the activateGuardian
                                // flag says.
                                if (Input.GetKeyDown(KeyCode.Keypad9))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (enemyDFGroundSystem != null)
                                    {
                                        for (int n = 1; n < enemyDFGroundSystem.bases.count; n++)
                                        {
                                            DFGBaseComponent dfgbaseComponent2 = enemyDFGroundSystem.bases.buffer[n];
                                            if (dfgbaseComponent2 != null && n > 0 && dfgbaseComponent2.id == n)
                                            {
                                                dfgbaseComponent2.LaunchAssault(player.position, this.expandRadius, this.assaultCount0, this.assaultCount1, this.assaultAp0, this.assaultAp1, 0);
                                                EnemyFormation[] forms3 = dfgbaseComponent2.forms;
                                                for (int num5 = 1; num5 <= forms3[2].portCount; num5++)
                                                {
                                                    if (forms3[2].units[num5] == 1)
                                                    {
                                                        enemyDFGroundSystem.ActivateUnit(n, 2, num5, GameMain.gameTick);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Ctrl+=: adds 50000 matter and 500000000 energy. Holding Left Alt
                                // as well applies this to every live ground builder from index 1
                                // up to the pool cursor, and does nothing for hive enemies.
                                // Without Alt, only the picked builder gets it.
                                if (Input.GetKeyDown(KeyCode.Equals))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (Input.GetKey(KeyCode.LeftAlt))
                                    {
                                        if (enemyDFGroundSystem != null)
                                        {
                                            for (int num6 = 1; num6 < enemyDFGroundSystem.builders.cursor; num6++)
                                            {
                                                if (buffer2[num6].id == num6)
                                                {
                                                    buffer2[num6].matter += 50000;
                                                    buffer2[num6].energy += 500000000;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        buffer2[builderId].matter += 50000;
                                        buffer2[builderId].energy += 500000000;
                                    }
                                }
                                // Ctrl+-: subtracts the same amounts from the picked builder and
                                // clamps at zero; for example, matter 30000 becomes -20000 and
                                // then 0.
                                if (Input.GetKeyDown(KeyCode.Minus))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    buffer2[builderId].matter -= 50000;
                                    buffer2[builderId].energy -= 500000000;
                                    if (buffer2[builderId].matter < 0)
                                    {
                                        buffer2[builderId].matter = 0;
                                    }
                                    if (buffer2[builderId].energy < 0L)
                                    {
                                        buffer2[builderId].energy = 0;
                                    }
                                }
                                // Ctrl+]: raises rankBase by 10 on the hive, or on the enemy's
                                // owner base when that base is live.
                                if (Input.GetKeyDown(KeyCode.RightBracket))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (enemyDFHiveSystem != null)
                                    {
                                        enemyDFHiveSystem.evolve.rankBase += 10;
                                    }
                                    if (enemyDFGroundSystem != null)
                                    {
                                        int owner2 = enemyData.owner;
                                        DFGBaseComponent dfgbaseComponent3 = enemyDFGroundSystem.bases.buffer[owner2];
                                        if (owner2 > 0 && dfgbaseComponent3.id == owner2)
                                        {
                                            dfgbaseComponent3.evolve.rankBase += 10;
                                        }
                                    }
                                }
                                // Ctrl+[: lowers rankBase by 10 without going below zero; 25
                                // becomes 15, while 7 becomes 0 instead of -3.
                                if (Input.GetKeyDown(KeyCode.LeftBracket))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (enemyDFHiveSystem != null)
                                    {
                                        if (enemyDFHiveSystem.evolve.rankBase < 10)
                                        {
                                            enemyDFHiveSystem.evolve.rankBase = 0;
                                        }
                                        else
                                        {
                                            enemyDFHiveSystem.evolve.rankBase -= 10;
                                        }
                                    }
                                    if (enemyDFGroundSystem != null)
                                    {
                                        int owner3 = enemyData.owner;
                                        DFGBaseComponent dfgbaseComponent4 = enemyDFGroundSystem.bases.buffer[owner3];
                                        if (owner3 > 0 && dfgbaseComponent4.id == owner3)
                                        {
                                            if (dfgbaseComponent4.evolve.rankBase < 10)
                                            {
                                                dfgbaseComponent4.evolve.rankBase = 0;
                                            }
                                            else
                                            {
                                                dfgbaseComponent4.evolve.rankBase -= 10;
                                            }
                                        }
                                    }
                                }
                                // With Ctrl held, a left click tries to dispatch the picked relay
                                // from its hive and a right click makes it leave its base.
                                int dfRelayId2 = enemyData.dfRelayId;
                                if (dfRelayId2 > 0)
                                {
                                    if (Input.GetMouseButtonDown(0))
                                    {
                                        this._last_frame_input_on_gui = Time.frameCount;
                                        enemyDFHiveSystem.relays.buffer[dfRelayId2].TryDispatchFromHive();
                                    }
                                    if (Input.GetMouseButtonDown(1))
                                    {
                                        this._last_frame_input_on_gui = Time.frameCount;
                                        enemyDFHiveSystem.relays.buffer[dfRelayId2].LeaveBase();
                                    }
                                }
                                // Ctrl+C+T on a space core queues a tinder through
                                // AddTinderDeferred. The same T press also reaches the Ctrl+T
                                // branch above, which acts only on ground enemies.
                                int dfSCoreId2 = enemyData.dfSCoreId;
                                if (dfSCoreId2 > 0 && Input.GetKey(KeyCode.C) && Input.GetKeyDown(KeyCode.T))
                                {
                                    this._last_frame_input_on_gui = Time.frameCount;
                                    if (enemyDFHiveSystem != null)
                                    {
                                        ref DFSCoreComponent ptr = ref enemyDFHiveSystem.cores.buffer[dfSCoreId2];
                                        enemyDFHiveSystem.AddTinderDeferred(ptr.coreIndex + ptr.buildTinderCount % 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Resetting the skin keeps the panel skin from leaking into the overlays that
            // OtherTest draws and into other GUI code.
            GUI.skin = null;
        }
        // Runs on every OnGUI call, including when inactive, unless the chord guard above has
        // already returned.
        this.OtherTest();
    }

    /// <summary>
    /// Global hotkeys that need no picked enemy, followed by the enemy and mecha hatred overlays.
    /// Because it shares the per-frame stamp with OnGUI's chords, a frame where a chord fired skips
    /// the hotkeys.
    /// </summary>
    public void OtherTest()
    {
        if (this._last_frame_input_on_gui == Time.frameCount)
        {
            return;
        }
        // Ctrl+Keypad2 acts on every live tinder in every hive. At stage 0, its enemy is moved to
        // 30000 units above its target hive's star position. At any other stage, its builder is
        // refilled to maxMatter and maxEnergy. dfHivesByAstro is indexed by the target astro id
        // minus 1000000.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Keypad2))
        {
            this._last_frame_input_on_gui = Time.frameCount;
            SpaceSector spaceSector = GameMain.data.spaceSector;
            EnemyDFHiveSystem[] dfHives = spaceSector.dfHives;
            if (dfHives != null)
            {
                long num = (long)dfHives.Length;
                for (long num2 = 0L; num2 < num; num2 += 1L)
                {
                    for (EnemyDFHiveSystem enemyDFHiveSystem = dfHives[num2]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
                    {
                        if (enemyDFHiveSystem.tinderCount > 0)
                        {
                            for (int i = 1; i < enemyDFHiveSystem.tinders.cursor; i++)
                            {
                                ref DFTinderComponent ptr = ref enemyDFHiveSystem.tinders.buffer[i];
                                if (ptr.id > 0)
                                {
                                    if (enemyDFHiveSystem.tinders.buffer[i].stage == 0)
                                    {
                                        ref EnemyData ptr2 = ref spaceSector.enemyPool[ptr.enemyId];
                                        VectorLF3 vector = spaceSector.dfHivesByAstro[ptr.targetHiveAstroId - 1000000].starData.uPosition + new VectorLF3(0f, 30000f, 0f);
                                        ptr2.pos = vector;
                                    }
                                    else
                                    {
                                        enemyDFHiveSystem.builders.buffer[ptr.builderId].matter = enemyDFHiveSystem.builders.buffer[ptr.builderId].maxMatter;
                                        enemyDFHiveSystem.builders.buffer[ptr.builderId].energy = enemyDFHiveSystem.builders.buffer[ptr.builderId].maxEnergy;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // K needs no modifier. With L also held, every live entity on the local factory is
        // destroyed. Otherwise the entity and ruin under the raycast are removed, and the entity
        // open in the inspect action is destroyed too.
        if (Input.GetKeyDown(KeyCode.K))
        {
            this._last_frame_input_on_gui = Time.frameCount;
            if (GameMain.localPlanet != null)
            {
                PlanetFactory factory = GameMain.localPlanet.factory;
                if (Input.GetKey(KeyCode.L))
                {
                    for (int i = 0; i < factory.entityCursor; i++)
                    {
                        if (factory.entityPool[i].id == i)
                        {
                            factory.KillEntityFinally(GameMain.mainPlayer, i, ref CombatStat.empty);
                        }
                    }
                }
                else
                {
                    RaycastLogic raycastLogic = (factory == null) ? null : ((GameMain.localPlanet.factory.planet.physics != null) ? GameMain.localPlanet.factory.planet.physics.raycastLogic : null);
                    if (raycastLogic != null)
                    {
                        if (raycastLogic.castEntity.id > 0)
                        {
                            factory.KillEntityFinally(GameMain.mainPlayer, raycastLogic.castEntity.id, ref CombatStat.empty);
                        }
                        if (raycastLogic.castRuin.id > 0)
                        {
                            factory.RemoveRuinWithComponet(raycastLogic.castRuin.id);
                        }
                    }
                    if (GameMain.mainPlayer.controller.actionInspect.inspectId > 0 && GameMain.mainPlayer.controller.actionInspect.inspectType == EObjectType.Entity)
                    {
                        factory.KillEntityFinally(GameMain.mainPlayer, GameMain.mainPlayer.controller.actionInspect.inspectId, ref CombatStat.empty);
                    }
                }
            }
        }
        // I: on a planet it kills all crafts of the mecha's ground combat module. In a star system
        // it walks the space fleets, killing each fighter craft, then the fleet's own craft, then
        // clearing fleetId.
        if (Input.GetKeyDown(KeyCode.I))
        {
            this._last_frame_input_on_gui = Time.frameCount;
            PlanetData localPlanet2 = GameMain.localPlanet;
            if (localPlanet2 != null)
            {
                GameMain.mainPlayer.mecha.groundCombatModule.KillAllCraftsDirectly();
            }
            else if (GameMain.data != null && GameMain.data.localStar != null)
            {
                SpaceSector spaceSector2 = GameMain.data.spaceSector;
                CombatModuleComponent spaceCombatModule = GameMain.mainPlayer.mecha.spaceCombatModule;
                for (int i = 0; i < spaceCombatModule.fleetCount; i++)
                {
                    ref ModuleFleet ptr3 = ref spaceCombatModule.moduleFleets[i];
                    if (ptr3.fleetId == 0)
                    {
                        // An empty fleet slot ends OtherTest entirely, so later fleets and the
                        // hatred overlays below are skipped for this call.
                        return;
                    }
                    CraftData[] craftPool = spaceSector2.craftPool;
                    CombatStat[] buffer = spaceSector2.skillSystem.combatStats.buffer;
                    for (int j = 0; j < ptr3.fighters.Length; j++)
                    {
                        int craftId = ptr3.fighters[j].craftId;
                        if (craftId > 0)
                        {
                            spaceSector2.KillCraftFinal(craftId, ref buffer[craftPool[craftId].combatStatId]);
                        }
                    }
                    int craftId2 = spaceSector2.combatSpaceSystem.fleets.buffer[ptr3.fleetId].craftId;
                    spaceSector2.KillCraftFinal(craftId2, ref buffer[craftPool[craftId2].combatStatId]);
                    ptr3.fleetId = 0;
                }
            }
        }
        // Hive overlay for the local star: each core slot gets the hive's top hatred value in
        // large red text, and each live unit gets its own top hatred value.
        if (this.showEnemyHatred)
        {
            if (GameMain.data != null && GameMain.data.localStar != null)
            {
                SpaceSector spaceSector3 = GameMain.data.spaceSector;
                for (EnemyDFHiveSystem enemyDFHiveSystem2 = spaceSector3.dfHives[GameMain.data.localStar.index]; enemyDFHiveSystem2 != null; enemyDFHiveSystem2 = enemyDFHiveSystem2.nextSibling)
                {
                    int cursor = enemyDFHiveSystem2.cores.cursor;
                    DFSCoreComponent[] buffer2 = enemyDFHiveSystem2.cores.buffer;
                    for (int i = 1; i < cursor; i++)
                    {
                        int enemyId = buffer2[i].enemyId;
                        ref EnemyData ptr4 = ref spaceSector3.enemyPool[enemyId];
                        // The label point is lifted 600 units on the astro-local y axis. It is
                        // then converted to world space, made relative to the data's relativePos
                        // and relativeRot, and projected. A negative z means the point lies behind
                        // the camera, so it is not drawn.
                        VectorLF3 pos = ptr4.pos + new VectorLF3(0f, 600f, 0f);
                        VectorLF3 a;
                        spaceSector3.TransformFromAstro_ref(ptr4.astroId, out a, ref pos);
                        Vector3 vector = Maths.QInvRotateLF(GameMain.data.relativeRot, a - GameMain.data.relativePos);
                        Vector3 vector2 = Camera.main.WorldToScreenPoint(vector);
                        if (vector2.z >= 0f)
                        {
                            vector2.y = (float)Screen.height - vector2.y;
                            Rect position = new Rect(vector2.x, vector2.y - 50f, 270f, 450f);
                            GUIStyle guistyle = new GUIStyle();
                            guistyle.fontSize = 30;
                            guistyle.fontStyle = FontStyle.Bold;
                            guistyle.normal.textColor = Color.red;
                            GUI.Label(position, enemyDFHiveSystem2.hatred.max.value.ToString(), guistyle);
                        }
                    }
                    cursor = enemyDFHiveSystem2.units.cursor;
                    EnemyUnitComponent[] buffer3 = enemyDFHiveSystem2.units.buffer;
                    for (int i = 1; i < cursor; i++)
                    {
                        if (buffer3[i].id == i)
                        {
                            int enemyId2 = buffer3[i].enemyId;
                            ref EnemyData ptr5 = ref spaceSector3.enemyPool[enemyId2];
                            VectorLF3 pos2 = ptr5.pos;
                            VectorLF3 vectorLF;
                            spaceSector3.TransformFromAstro_ref(ptr5.astroId, out vectorLF, ref pos2);
                            Vector3 vector3 = Maths.QInvRotateLF(GameMain.data.relativeRot, vectorLF - GameMain.data.relativePos);
                            Vector3 vector4 = Camera.main.WorldToScreenPoint(vector3);
                            if (vector4.z >= 0f)
                            {
                                vector4.y = (float)Screen.height - vector4.y;
                                GUI.Label(new Rect(vector4.x, vector4.y - 50f, 270f, 450f), buffer3[i].hatred.max.value.ToString());
                            }
                        }
                    }
                }
            }
            // Ground units use planet coordinates and are projected directly. Beside the label, a
            // debug line runs to the unit's top hatred target: green for an entity, red for a
            // craft or the player. The line appears only where Debug.DrawLine output is visible.
            if (GameMain.localPlanet != null && GameMain.localPlanet.factoryLoaded)
            {
                DataPool<EnemyUnitComponent> units = GameMain.localPlanet.factory.enemySystem.units;
                EnemyData[] enemyPool = GameMain.localPlanet.factory.enemyPool;
                EnemyUnitComponent[] buffer4 = units.buffer;
                int cursor2 = units.cursor;
                for (int i = 1; i < cursor2; i++)
                {
                    if (buffer4[i].id == i)
                    {
                        Vector3 vector5 = Camera.main.WorldToScreenPoint(enemyPool[buffer4[i].enemyId].pos);
                        if (vector5.z >= 0f)
                        {
                            vector5.y = (float)Screen.height - vector5.y;
                            GUI.Label(new Rect(vector5.x, vector5.y - 50f, 270f, 450f), buffer4[i].hatred.max.value.ToString());
                        }
                        if (buffer4[i].hatred.max.value != 0)
                        {
                            int objectId = buffer4[i].hatred.max.objectId;
                            if (buffer4[i].hatred.max.targetType == ETargetType.Entity)
                            {
                                Vector3 pos3 = GameMain.localPlanet.factory.entityPool[objectId].pos;
                                Debug.DrawLine(enemyPool[buffer4[i].enemyId].pos, pos3, Color.green);
                            }
                            if (buffer4[i].hatred.max.targetType == ETargetType.Craft)
                            {
                                Vector3 pos4 = GameMain.localPlanet.factory.craftPool[objectId].pos;
                                Debug.DrawLine(enemyPool[buffer4[i].enemyId].pos, pos4, Color.red);
                            }
                            if (buffer4[i].hatred.max.targetType == ETargetType.Player)
                            {
                                Vector3 position = GameMain.mainPlayer.position;
                                Debug.DrawLine(enemyPool[buffer4[i].enemyId].pos, position, Color.red);
                            }
                        }
                    }
                }
                ObjectPool<DFGBaseComponent> bases = GameMain.localPlanet.factory.enemySystem.bases;
                DFGBaseComponent[] buffer5 = bases.buffer;
                cursor2 = bases.cursor;
                for (int i = 1; i < cursor2; i++)
                {
                    if (buffer5[i] != null && buffer5[i].id == i)
                    {
                        // Base labels are lifted 15 units outward along the base position's
                        // direction from the planet center, then drawn and linked to their targets
                        // the same way as units.
                        Vector3 vector6 = Camera.main.WorldToScreenPoint((enemyPool[buffer5[i].enemyId].pos + enemyPool[buffer5[i].enemyId].pos.normalized * 15.0));
                        if (vector6.z >= 0f)
                        {
                            vector6.y = (float)Screen.height - vector6.y;
                            Rect position2 = new Rect(vector6.x, vector6.y - 50f, 270f, 450f);
                            GUIStyle guistyle2 = new GUIStyle();
                            guistyle2.fontSize = 20;
                            guistyle2.fontStyle = FontStyle.Bold;
                            guistyle2.normal.textColor = Color.red;
                            GUI.Label(position2, buffer5[i].hatred.max.value.ToString(), guistyle2);
                        }
                        if (buffer5[i].hatred.max.value != 0)
                        {
                            int objectId2 = buffer5[i].hatred.max.objectId;
                            if (buffer5[i].hatred.max.targetType == ETargetType.Entity)
                            {
                                Vector3 pos5 = GameMain.localPlanet.factory.entityPool[objectId2].pos;
                                Debug.DrawLine(enemyPool[buffer5[i].enemyId].pos, pos5, Color.green);
                            }
                            if (buffer5[i].hatred.max.targetType == ETargetType.Craft)
                            {
                                Vector3 pos6 = GameMain.localPlanet.factory.craftPool[objectId2].pos;
                                Debug.DrawLine(enemyPool[buffer5[i].enemyId].pos, pos6, Color.red);
                            }
                            if (buffer5[i].hatred.max.targetType == ETargetType.Player)
                            {
                                Vector3 position3 = GameMain.mainPlayer.position;
                                Debug.DrawLine(enemyPool[buffer5[i].enemyId].pos, position3, Color.red);
                            }
                        }
                    }
                }
            }
        }
        // Labels the mecha's ammo hatred 20 pixels left and its laser hatred 20 pixels right, both
        // 100 pixels above the player. A target whose astroId is 0 or above 1000000 is read from
        // the sector enemy pool. One in 101..204899 that is not a multiple of 100 is read from
        // that astro's factory pool. No line is drawn for any other value.
        if (this.showMechaHatred && GameMain.data != null && GameMain.data.mainPlayer != null)
        {
            Mecha mecha = GameMain.data.mainPlayer.mecha;
            EnemyHatredTarget ammoHatredTarget = mecha.ammoHatredTarget;
            EnemyHatredTarget laserHatredTarget = mecha.laserHatredTarget;
            Vector3 vector7 = mecha.player.position;
            if (ammoHatredTarget.id > 0 || laserHatredTarget.id > 0)
            {
                Vector3 vector8 = Camera.main.WorldToScreenPoint(vector7);
                if (vector8.z >= 0f)
                {
                    vector8.y = (float)Screen.height - vector8.y;
                    if (ammoHatredTarget.id > 0)
                    {
                        GUI.Label(new Rect(vector8.x - 20f, vector8.y - 100f, 270f, 450f), ammoHatredTarget.value.ToString());
                        if (ammoHatredTarget.astroId == 0 || ammoHatredTarget.astroId > 1000000)
                        {
                            Vector3 to = GameMain.data.spaceSector.enemyPool[ammoHatredTarget.id].pos;
                            Debug.DrawLine(vector7, to, Color.red);
                        }
                        else if (ammoHatredTarget.astroId > 100 && ammoHatredTarget.astroId <= 204899 && ammoHatredTarget.astroId % 100 > 0)
                        {
                            Vector3 to2 = GameMain.data.galaxy.astrosFactory[ammoHatredTarget.astroId].enemyPool[ammoHatredTarget.id].pos;
                            Debug.DrawLine(vector7, to2, Color.red);
                        }
                    }
                    if (laserHatredTarget.id > 0)
                    {
                        GUI.Label(new Rect(vector8.x + 20f, vector8.y - 100f, 270f, 450f), laserHatredTarget.value.ToString());
                        if (laserHatredTarget.astroId == 0 || laserHatredTarget.astroId > 1000000)
                        {
                            Vector3 to3 = GameMain.data.spaceSector.enemyPool[laserHatredTarget.id].pos;
                            Debug.DrawLine(vector7, to3, Color.yellow);
                        }
                        else if (laserHatredTarget.astroId > 100 && laserHatredTarget.astroId <= 204899 && laserHatredTarget.astroId % 100 > 0)
                        {
                            Vector3 to4 = GameMain.data.galaxy.astrosFactory[laserHatredTarget.astroId].enemyPool[laserHatredTarget.id].pos;
                            Debug.DrawLine(vector7, to4, Color.yellow);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scores each live power consumer and power node of the factory, adding weighted positions
    /// into eight octant sums. It then moves a sphere to the heaviest octant's direction at
    /// distance 200, and a cube to the single highest-scoring position. The factory must be
    /// non-null.
    /// </summary>
    public void FindLancerAssultPos(PlanetFactory factory)
    {
        PowerSystem powerSystem = factory.powerSystem;
        int consumerCursor = powerSystem.consumerCursor;
        int nodeCursor = powerSystem.nodeCursor;
        PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
        PowerNodeComponent[] nodePool = powerSystem.nodePool;
        EntityData[] entityPool = factory.entityPool;
        TurretComponent[] buffer = factory.defenseSystem.turrets.buffer;
        double num = 0.0;
        Vector3 vector = Vector3.zero;
        // One accumulator per octant, picked by the signs of x, y and z.
        Vector3[] array = new Vector3[]
        {
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector3.zero
        };
        for (int i = 1; i < consumerCursor; i++)
        {
            ref PowerConsumerComponent ptr = ref consumerPool[i];
            if (ptr.id == i)
            {
                // The score is 0.01 plus sqrt(load / 500000), where load is a quarter of the
                // network's served energy, plus an eightieth of its capacity, plus this consumer's
                // required energy times the network's consumer ratio. A load of 2000000 gives 0.01
                // + 2 = 2.01; a missile turret multiplies that by 10 (20.1) and a plasma turret by
                // 100 (201).
                double num2 = 0.01;
                int networkId = ptr.networkId;
                PowerNetwork powerNetwork = powerSystem.netPool[networkId];
                if (powerNetwork != null)
                {
                    long num3 = powerNetwork.energyServed / 4L + powerNetwork.energyCapacity / 80L + (long)((double)ptr.requiredEnergy * powerNetwork.consumerRatio);
                    num2 += Math.Sqrt((double)num3 / 500000.0);
                    int turretId = entityPool[ptr.entityId].turretId;
                    if (turretId > 0)
                    {
                        ref TurretComponent ptr2 = ref buffer[turretId];
                        if (ptr2.type == ETurretType.Missile)
                        {
                            num2 *= 10.0;
                        }
                        else if (ptr2.type == ETurretType.Plasma)
                        {
                            num2 *= 100.0;
                        }
                    }
                    // Octant index: 1 for x >= 0, plus 2 for y >= 0, plus 4 for z >= 0. A plug at
                    // (-3, 5, 2) lands in bucket 6.
                    int num4 = ((ptr.plugPos.x >= 0f) ? 1 : 0) + ((ptr.plugPos.y >= 0f) ? 2 : 0) + ((ptr.plugPos.z >= 0f) ? 4 : 0);
                    array[num4] += ptr.plugPos * (float)num2;
                    if (num2 > num)
                    {
                        num = num2;
                        vector = ptr.plugPos;
                    }
                }
            }
        }
        // A node's load adds half its idle energy and a twentieth of its generator's current
        // output to the same network terms, then halves the total. The max check sits outside the
        // network test, so a node with no network still competes with its base score of 0.01.
        for (int j = 1; j < nodeCursor; j++)
        {
            ref PowerNodeComponent ptr3 = ref nodePool[j];
            if (ptr3.id == j)
            {
                double num5 = 0.01;
                int networkId2 = ptr3.networkId;
                PowerNetwork powerNetwork2 = powerSystem.netPool[networkId2];
                if (powerNetwork2 != null)
                {
                    int powerGenId = entityPool[ptr3.entityId].powerGenId;
                    long num6 = (powerGenId > 0) ? powerSystem.genPool[powerGenId].generateCurrentTick : 0L;
                    long num7 = (powerNetwork2.energyServed / 4L + powerNetwork2.energyCapacity / 80L + ptr3.idleEnergyPerTick / 2L + num6 / 20L) / 2L;
                    num5 += Math.Sqrt((double)num7 / 500000.0);
                    int num8 = ((ptr3.powerPoint.x >= 0f) ? 1 : 0) + ((ptr3.powerPoint.y >= 0f) ? 2 : 0) + ((ptr3.powerPoint.z >= 0f) ? 4 : 0);
                    array[num8] += ptr3.powerPoint * (float)num5;
                }
                if (num5 > num)
                {
                    num = num5;
                    vector = ptr3.powerPoint;
                }
            }
        }
        // num stays 0 only when no live consumer had a network and no live node existed; in that
        // case nothing is moved.
        if (num > 0.0)
        {
            Vector3 vector2 = Vector3.zero;
            float num9 = 0f;
            // Picks the octant whose summed vector is longest, so many weighted points on the same
            // side outweigh one strong point elsewhere.
            for (int k = 0; k < 8; k++)
            {
                float magnitude = array[k].magnitude;
                if (magnitude > num9)
                {
                    num9 = magnitude;
                    vector2 = array[k];
                }
            }
            // For example, a winning sum of (300, 400, 0) normalizes to (0.6, 0.8, 0) and becomes
            // (120, 160, 0).
            vector2 = vector2.normalized;
            vector2 *= 200f;
            // The marker objects are created on first use and reused on later runs.
            if (this.assultPosGO == null)
            {
                this.assultPosGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }
            if (this.maxHatredPosGO == null)
            {
                this.maxHatredPosGO = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            this.assultPosGO.transform.position = vector2;
            this.maxHatredPosGO.transform.position = vector;
        }
    }
    
    public void SetHiveTimeScale(EnemyDFHiveSystem hive)
    {
    }

    public void SetGroundTimeScale(EnemyDFGroundSystem ground)
    {
    }

    /// <summary>
    /// Called every active frame. When the toggle is off, invincibleTicks is forced to 0, which
    /// clears invincibility set from elsewhere as well.
    /// </summary>
    private void LockIcarusHp()
    {
        if (!this.lockIcarusHp)
        {
            GameMain.mainPlayer.invincibleTicks = 0;
            return;
        }
        GameMain.mainPlayer.invincibleTicks = int.MaxValue;
    }

    /// <summary>
    /// Called every frame while on a planet. foreach reads copies, so the write goes through the
    /// buffer slot named by each stat's id, restoring hp to hpMax for entries with objectType 4.
    /// </summary>
    private void LockEnemyHp(PlanetFactory factory)
    {
        if (!this.lockEnemyHp)
        {
            return;
        }
        CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
        foreach (CombatStat combatStat in buffer)
        {
            if (combatStat.objectType == 4)
            {
                ref int ptr = ref buffer[combatStat.id].hp;
                ptr = combatStat.hpMax;
            }
        }
    }

    /// <summary>
    /// Every frame, each live ground builder from index 1 up to the pool cursor gets its matter set
    /// to 100000 and its energy to 1000000000.
    /// </summary>
    private void LockEnemyEnergyAndMatter(PlanetFactory factory)
    {
        if (!this.lockEnemyEnergyAndMatter)
        {
            return;
        }
        EnemyDFGroundSystem enemySystem = factory.enemySystem;
        EnemyBuilderComponent[] buffer = enemySystem.builders.buffer;
        if (enemySystem != null)
        {
            for (int i = 1; i < enemySystem.builders.cursor; i++)
            {
                if (buffer[i].id == i)
                {
                    buffer[i].matter = 100000;
                    buffer[i].energy = 1000000000;
                }
            }
        }
    }

    /// <summary>
    /// One-shot: empties the mecha's shield energy once and clears the flag.
    /// </summary>
    private void DestroyIcrusShiled()
    {
        if (this.destroyIcarusShild)
        {
            GameData data = GameMain.data;
            data.mainPlayer.mecha.energyShieldEnergy = 0L;
            this.destroyIcarusShild = false;
        }
    }

    /// <summary>
    /// One-shot: every generator with a nonzero id, fuelMask 4 and the boost flag gets
    /// SetNewFuel(1803, 10, 0), then the flag is cleared.
    /// </summary>
    private void AddFuelToArtficialStar(PlanetFactory factory)
    {
        if (this.addFuelToStar)
        {
            PowerGeneratorComponent[] genPool = factory.powerSystem.genPool;
            for (int i = 0; i < genPool.Length; i++)
            {
                if (genPool[i].id != 0 && genPool[i].fuelMask == 4 && genPool[i].boost)
                {
                    genPool[i].SetNewFuel(1803, 10, 0);
                }
            }
            this.addFuelToStar = false;
        }
    }

    /// <summary>
    /// Same hp restore as LockEnemyHp, applied to stat entries with objectType 0.
    /// </summary>
    private void LockBuildingsHp(PlanetFactory factory)
    {
        if (!this.lockBuilidingsHp)
        {
            return;
        }
        CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
        foreach (CombatStat combatStat in buffer)
        {
            if (combatStat.objectType == 0)
            {
                ref int ptr = ref buffer[combatStat.id].hp;
                ptr = combatStat.hpMax;
            }
        }
    }
    
    /// <summary>
    /// Skin applied only while drawing the enemy stat panel.
    /// </summary>
    public GUISkin gskin;
    
    /// <summary>
    /// Draws the hive, ground unit and base hatred labels and lines in OtherTest.
    /// </summary>
    public bool showEnemyHatred;

    /// <summary>
    /// Draws the mecha's ammo and laser hatred labels and target lines.
    /// </summary>
    public bool showMechaHatred;

    /// <summary>
    /// Output-only counters, overwritten by each Update.
    /// </summary>
    [Header("敌人单位数量统计")]
    public int relayCount;

    public int sailingRelayCount;

    public int activeUnitCount;

    public int missileCount;

    /// <summary>
    /// Passed as the two Ap arguments of every LaunchAssault call made by the Ctrl+T and
    /// Ctrl+Keypad9 chords.
    /// </summary>
    public int assaultAp0;

    public int assaultAp1;

    /// <summary>
    /// Read only by Ctrl+T; Ctrl+Keypad9 activates formation-2 units regardless.
    /// </summary>
    public bool activateGuardian;

    /// <summary>
    /// One-shot triggers that Update clears before acting on them.
    /// </summary>
    public bool assaultLocalPlanet;

    public bool findAssultPos;

    /// <summary>
    /// Continuous locks, reapplied every active frame while set.
    /// </summary>
    [Header("工具")]
    public bool lockIcarusHp;

    public bool lockBuilidingsHp;

    public bool lockEnemyHp;

    public bool lockEnemyEnergyAndMatter;

    /// <summary>
    /// One-shot triggers, cleared after a single use.
    /// </summary>
    public bool destroyIcarusShild;

    public bool addFuelToStar;

    /// <summary>
    /// Assault target for Ctrl+T; a zero vector means the player's position is used instead.
    /// </summary>
    public Vector3 targetPos;

    public bool markPos;

    /// <summary>
    /// Markers placed by FindLancerAssultPos: a sphere for the heaviest octant and a cube for the
    /// highest-scoring single position.
    /// </summary>
    public GameObject assultPosGO;

    public GameObject maxHatredPosGO;

    /// <summary>
    /// Frame number of the last handled key press, shared by OnGUI and OtherTest so repeated GUI
    /// events in one frame do not repeat an action.
    /// </summary>
    private int _last_frame_input_on_gui;

    public bool showEnemyStatUI = true;

    public bool playerSailingDndMode = true;

    /// <summary>
    /// Minimum and maximum counts plus spread radius passed to every LaunchAssault call.
    /// </summary>
    [Header("Ctrl+T 发动袭击")]
    public int assaultCount0 = 72;

    public int assaultCount1 = 108;

    public float expandRadius = 30f;

    /// <summary>
    /// Lancer count used by the assaultLocalPlanet trigger in Update.
    /// </summary>
    [Header("激活太空单位")]
    public int lancerCount = 1440;

    public int humpbackCount = 120;

    public int fortressCount = 6;
}
