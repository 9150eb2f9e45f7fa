/*
 * Lists enemy ground bases and space hives on screen, most urgent first. FixedUpdate rebuilds the
 * lists each step from the loaded local factory and from other factories that have entities and
 * power nodes. It gathers the stars of those places and the live hives in each star's chain, then
 * sorts everything by UrgentValue. OnGUI draws one colored line per object in that order and stops
 * at the first negative urgency, which hides low-threat remote objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestEnemyStatUI : MonoBehaviour
{
    private List<DFGBaseComponent> bases = new List<DFGBaseComponent>();
    private List<EnemyDFHiveSystem> hives = new List<EnemyDFHiveSystem>();
    private List<StarData> stars = new List<StarData>();
    private List<object> objs = new List<object>();
    private StarData localStar;
    private PlanetFactory localLoadedFactory;

    private void FixedUpdate()
    {
        this.bases.Clear();
        this.hives.Clear();
        this.stars.Clear();
        this.objs.Clear();
        if (GameMain.data != null && !DSPGame.IsMenuDemo && GameMain.isRunning)
        {
            GameData gameData = GameMain.data;
            SpaceSector spaceSector = gameData.spaceSector;
            this.localStar = gameData.localStar;
            this.localLoadedFactory = gameData.localLoadedPlanetFactory;
            if (this.localLoadedFactory != null)
            {
                var dfgSystem = this.localLoadedFactory.enemySystem;
                for (int i = 1; i < dfgSystem.bases.cursor; i++)
                {
                    // A null slot, or one whose id differs from its index, is free.
                    if (dfgSystem.bases[i] != null && dfgSystem.bases[i].id == i)
                    {
                        bases.Add(dfgSystem.bases[i]);
                        objs.Add(dfgSystem.bases[i]);
                    }
                }
            }
            if (this.localStar != null)
            {
                stars.Add(this.localStar);
            }
            for (int j = 0; j < gameData.factoryCount; j++)
            {
                PlanetFactory planetFactory = gameData.factories[j];
                // The loaded factory is excluded here because its bases were already added above.
                if (planetFactory != null && planetFactory.entityCount > 0 && planetFactory.powerSystem.nodeCount > 0 && planetFactory != this.localLoadedFactory)
                {
                    var dfgSystem = planetFactory.enemySystem;
                    for (int i = 1; i < dfgSystem.bases.cursor; i++)
                    {
                        if (dfgSystem.bases[i] != null && dfgSystem.bases[i].id == i)
                        {
                            bases.Add(dfgSystem.bases[i]);
                            objs.Add(dfgSystem.bases[i]);
                        }
                    }

                    var star = planetFactory.planet.star;
                    // Several planets can share a star; Contains keeps each star once, so its
                    // hives aren't listed twice.
                    if (!this.stars.Contains(star))
                    {
                        this.stars.Add(star);
                    }
                }
            }
            foreach (StarData starData in this.stars)
            {
                for (EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHives[starData.index]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
                {
                    if (enemyDFHiveSystem.isAlive)
                    {
                        hives.Add(enemyDFHiveSystem);
                        objs.Add(enemyDFHiveSystem);
                    }
                }
            }
            this.objs.Sort(SortObjects);
        }
    }

    public static int SortObjects(object l, object r)
    {
        // Returns r minus l as an int, so higher urgency sorts first. For urgencies 1.2 and 0.5,
        // (0.5 - 1.2) * 1000000 = -700000 puts 1.2 ahead. Gaps under 0.000001 compare equal.
        return (int)((UrgentValue(r) - UrgentValue(l)) * 1000000);
    }

    private static float UrgentValue(object obj)
    {
        var b = obj as DFGBaseComponent;
        var h = obj as EnemyDFHiveSystem;
        if (b != null && b.id != 0)
        {
            // Urgency starts at the threat fraction plus 1.05 during a wave, and is 0 for a base
            // with no units or available buildings. A local base at 50/100 threat with units
            // scores 0.5 + 0.1 = 0.6.
            var p = (float)b.evolve.threat / (float)b.evolve.maxThreat;
            if (b.evolve.waveTicks > 0) p += 1.05f;
            var t = (b.totalUnitCount > 0 || b.totalAvailableBuildingCount > 0) ? p : 0f;
            // Off the loaded planet with p below 0.7, t is also below 0.7, so the result is
            // negative and hidden.
            if (b.groundSystem.factory != b.groundSystem.gameData.localLoadedPlanetFactory && p < 0.7f) return t - 2f;
            return t + 0.1f;
        }
        else if (h != null && h.hiveAstroId != 0)
        {
            var p = (float)h.evolve.threat / (float)h.evolve.maxThreat;
            // Hives gain 1.5 during a wave, 0.3 above 0.8 threat and 0.1 above 0.3; lower scores
            // shrink tenfold, so p = 0.2 gives 0.02. A hive of another star below 0.7 ends
            // negative.
            if (h.evolve.waveTicks > 0) p += 1.5f;
            var t = h.isAlive ? p : 0f;
            if (h.starData != h.gameData.localStar && p < 0.7f) return t - 1f;
            if (p > 0.8f) return t + 0.3f;
            if (p > 0.3f) return t + 0.1f;
            return t * 0.1f;
        }
        // Anything else, including a base with id 0 or a hive with astro id 0, gets -10.
        return -10f;
    }

    public void ObjectGUI(object obj)
    {
        var b = obj as DFGBaseComponent;
        var h = obj as EnemyDFHiveSystem;
        if (b != null)
        {
            var p = (float)b.evolve.threat / (float)b.evolve.maxThreat;
            var w = b.evolve.waveTicks > 0;
            var t = w ? $"地面基地 [{b.id}]     >> 正在进攻 <<     Lv.{b.evolve.level} {b.evolve.expf}/{EvolveData.levelExps[b.evolve.level]}" : $"地面基地 [{b.id}] 威胁度 {p:0.0%} [{b.evolve.threat}/{b.evolve.maxThreat}] Lv.{b.evolve.level} {b.evolve.expf}/{EvolveData.levelExps[b.evolve.level]}";
            // Red while attacking, orange at full threat, yellow above 0.8, white otherwise; the
            // color is reset after the label.
            if (w) GUI.color = Color.red;
            else if (p >= 1f) GUI.color = new Color(1f, 0.6f, 0f, 1f);
            else if (p > 0.8f) GUI.color = Color.yellow;
            else GUI.color = Color.white;
            GUILayout.Label(t);
            GUI.color = Color.white;
        }
        else if (h != null)
        {
            var p = (float)h.evolve.threat / (float)h.evolve.maxThreat;
            var w = h.evolve.waveTicks > 0;
            var t = w ? $"太空巢穴 [{h.hiveAstroId - 1000000}]     >> 正在进攻 <<     Lv.{h.evolve.level} {h.evolve.expf}/{EvolveData.levelExps[h.evolve.level]}" : $"太空巢穴 [{h.hiveAstroId - 1000000}] 威胁度 {p:0.0%} [{h.evolve.threat}/{h.evolve.maxThreat}] Lv.{h.evolve.level} {h.evolve.expf}/{EvolveData.levelExps[h.evolve.level]}";
            if (w) GUI.color = Color.red;
            else if (p >= 1f) GUI.color = new Color(1f, 0.6f, 0f, 1f);
            else if (p > 0.8f) GUI.color = Color.yellow;
            else GUI.color = Color.white;
            GUILayout.Label(t);
            GUI.color = Color.white;
        }
    }

    private void OnGUI()
    {
        if (GameMain.data != null && !DSPGame.IsMenuDemo && GameMain.isRunning)
        {
            // A 360 by 500 box at the right edge, 150 pixels from the top.
            GUI.BeginGroup(new Rect(Screen.width - 360, 150, 360, 500));
            GUILayout.BeginVertical();
            foreach (var obj in objs)
            {
                if (UrgentValue(obj) < 0) break;
                ObjectGUI(obj);
            }
            GUILayout.EndVertical();
            GUI.EndGroup();
        }
    }
}
