/*
 * Builds a ranked panel of Dark Fog hives and ground bases near the player and keeps user-chosen
 * tracking lists alongside it. On open, OrganizeTargetList collects bases from the loaded planet
 * and from other factories with entities or prebuilds, plus the alive hives of the related stars.
 * It scores each target with UrgentValue and sorts the lists by score, highest first.
 * RefreshEntries then maps the non-negative targets onto pooled entry widgets in a hive group and
 * a base group, placing the group labels and sizing the scroll content. Update passes refresh and
 * tick those entries and prune dead tracked objects, and late update repositions the panel. The
 * target snapshot lives from open to close; the tracking lists persist across open and close and
 * are cleared only on init and free.
 */
#pragma warning disable CS0108, CS0114, CS0626

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDarkFogMonitor : ManualBehaviour
{
    public RectTransform rectTrans;
    public RectTransform entryGroup, contentRect;
    public ScrollRect scrollRect;

    public UIDarkFogMonitorEntry hiveEntryPrefab, baseEntryPrefab;
    [System.NonSerialized]
    List<UIDarkFogMonitorEntry> hiveEntries, baseEntries;
    /// <summary>
    /// Number of active entries per group from the last RefreshEntries, zeroed on close.
    /// </summary>
    int hiveEntryCount, baseEntryCount;
    public RectTransform hiveGroupLabel, baseGroupLabel;
    [Header("设置")]
    public int groupLabelHeight = 22;
    public int entryHeight = 22;
    public float entryDamping = 0.23f;
    public float hiveEntryYOrigin { get { return groupLabelHeight; } }
    /// <summary>
    /// Example with both heights 22 and three hive entries: 3*22 + 22 + 22 = 110; with no hive
    /// entries the value is just 22.
    /// </summary>
    public float baseEntryYOrigin { get { return hiveEntryCount > 0 ? hiveEntryCount * entryHeight + groupLabelHeight + groupLabelHeight : groupLabelHeight; } }


    public GameData gameData;
    public Player player;
    List<EnemyDFHiveSystem> hives;
    List<DFGBaseComponent> bases;
    List<StarData> stars;
    /// <summary>
    /// Parallel lists: targetsUrgents[i] is the score of targets[i], and OrganizeTargetList swaps
    /// both together so the pairing holds after sorting.
    /// </summary>
    public List<object> targets;
    public List<double> targetsUrgents;
    #region 配色
    public Color bgColor0;
    public Color frameColor0;
    public Color frametColor0;
    public Color tbarColor0;
    public Color iconColor0;
    public Color icontColor0;
    public Color iconfColor0;

    public Color bgColor1;
    public Color frameColor1;
    public Color frametColor1;
    public Color tbarColor1;
    public Color iconColor1;
    public Color icontColor1;
    public Color iconfColor1;

    public Color bgColor2;
    public Color frameColor2;
    public Color frametColor2;
    public Color tbarColor2;
    public Color iconColor2;
    public Color icontColor2;
    public Color iconfColor2;

    public Color bgColor3;
    public Color frameColor3;
    public Color frametColor3;
    public Color tbarColor3;
    public Color iconColor3;
    public Color icontColor3;
    public Color iconfColor3;
    #endregion
    /// <summary>
    /// Objects the player toggled for tracking; _OnUpdate drops hives that died and bases whose id
    /// dropped to zero.
    /// </summary>
    public List<EnemyDFHiveSystem> trackingHives;
    public List<DFGBaseComponent> trackingBases;
    StarData localStar;
    PlanetFactory localLoadedFactory;

    protected override void _OnCreate()
    {
        // All lists are created here because _OnDestroy sets them to null.
        hiveEntries = new List<UIDarkFogMonitorEntry>();
        baseEntries = new List<UIDarkFogMonitorEntry>();


        hives = new List<EnemyDFHiveSystem>();
        bases = new List<DFGBaseComponent>();
        stars = new List<StarData>();
        targets = new List<object>();
        targetsUrgents = new List<double>();

        // The group labels stay hidden until RefreshEntries finds entries for their group.
        hiveGroupLabel.gameObject.SetActive(false);
        baseGroupLabel.gameObject.SetActive(false);
        hiveEntryPrefab.gameObject.SetActive(false);
        baseEntryPrefab.gameObject.SetActive(false);

        trackingHives = new List<EnemyDFHiveSystem>();
        trackingBases = new List<DFGBaseComponent>();
    }

    protected override void _OnDestroy()
    {
        hiveEntries = null;
        baseEntries = null;


        hives = null;
        bases = null;
        stars = null;
        targets = null;
        targetsUrgents = null;

        trackingHives = null;
        trackingBases = null;
    }

    protected override bool _OnInit()
    {
        // Clearing here stops tracked objects from an earlier session carrying into the new game
        // data.
        trackingHives.Clear();
        trackingBases.Clear();

        gameData = GameMain.data;
        player = gameData.mainPlayer;

        return true;
    }

    protected override void _OnFree()
    {
        // Pooled entries are destroyed and their slots nulled, so the next RefreshEntries
        // instantiates fresh ones.
        for (int i = 0; i < hiveEntries.Count; i++)
        {
            if (hiveEntries[i] != null)
            {
                hiveEntries[i]._Destroy();
                hiveEntries[i] = null;
            }
        }
        hiveEntries.Clear();
        for (int i = 0; i < baseEntries.Count; i++)
        {
            if (baseEntries[i] != null)
            {
                baseEntries[i]._Destroy();
                baseEntries[i] = null;
            }
        }
        baseEntries.Clear();


        hives.Clear();
        bases.Clear();
        stars.Clear();
        targets.Clear();
        targetsUrgents.Clear();
        localStar = null;
        localLoadedFactory = null;

        player = null;
        gameData = null;

        trackingHives.Clear();
        trackingBases.Clear();
    }

    /// <summary>
    /// Within this class, only _OnOpen calls OrganizeTargetList, so the target set is a snapshot
    /// and new bases or hives appear only after reopening.
    /// </summary>
    protected override void _OnOpen()
    {
        OrganizeTargetList();
        RefreshEntries();
    }

    protected override void _OnClose()
    {
        // Entry pools and tracking lists survive close; only the snapshot and the counts are
        // reset.
        hives.Clear();
        bases.Clear();
        stars.Clear();
        targets.Clear();
        targetsUrgents.Clear();
        localStar = null;
        localLoadedFactory = null;

        hiveEntryCount = 0;
        baseEntryCount = 0;
    }

    protected override void _OnUpdate()
    {
        // RefreshEntries runs before the entry updates so each entry already holds its current
        // target and index.
        RefreshEntries();
        for (int i = 0; i < hiveEntries.Count; i++)
        {
            if (hiveEntries[i] != null)
            {
                hiveEntries[i]._Update();
            }
        }
        for (int i = 0; i < baseEntries.Count; i++)
        {
            if (baseEntries[i] != null)
            {
                baseEntries[i]._Update();
            }
        }

        // After RemoveAt the next element shifts into slot i, so i-- makes the loop check that
        // slot again.
        for (int i = 0; i < trackingHives.Count; i++)
        {
            if (trackingHives[i] == null || !trackingHives[i].isAlive)
            {
                trackingHives.RemoveAt(i);
                i--;
            }
        }
        for (int i = 0; i < trackingBases.Count; i++)
        {
            if (trackingBases[i] == null || trackingBases[i].id == 0)
            {
                trackingBases.RemoveAt(i);
                i--;
            }
        }
    }

    protected override void _OnLateUpdate()
    {
        SetPosition();

        for (int i = 0; i < hiveEntries.Count; i++)
        {
            if (hiveEntries[i] != null)
            {
                hiveEntries[i]._LateUpdate();
            }
        }
        for (int i = 0; i < baseEntries.Count; i++)
        {
            if (baseEntries[i] != null)
            {
                baseEntries[i]._LateUpdate();
            }
        }
    }

    public void ToggleHiveTracking(EnemyDFHiveSystem hive)
    {
        // Dead hives and hives with no positive astro id are ignored, so invalid input silently
        // changes nothing.
        if (hive != null && hive.isAlive && hive.hiveAstroId > 0)
        {
            if (trackingHives.Contains(hive))
            {
                trackingHives.Remove(hive);
            }
            else
            {
                trackingHives.Add(hive);
            }
        }
    }

    public void ToggleBaseTracking(DFGBaseComponent @base)
    {
        if (@base != null && @base.id > 0 && @base.enemyId > 0)
        {
            if (trackingBases.Contains(@base))
            {
                trackingBases.Remove(@base);
            }
            else
            {
                trackingBases.Add(@base);
            }
        }
    }

    public void ToggleObjectTracking(object obj)
    {
        // Passing the object through both casts works because a failed cast gives null, and each
        // toggle method ignores null, so only the one for the matching type acts.
        ToggleHiveTracking(obj as EnemyDFHiveSystem);
        ToggleBaseTracking(obj as DFGBaseComponent);
    }

    public bool IsTrackingHive(EnemyDFHiveSystem hive)
    {
        return hive != null && hive.isAlive && hive.hiveAstroId > 0 && trackingHives.Contains(hive);
    }

    public bool IsTrackingBase(DFGBaseComponent @base)
    {
        return @base != null && @base.id > 0 && @base.enemyId > 0 && trackingBases.Contains(@base);
    }

    public bool IsTrackingObject(object obj)
    {
        return IsTrackingHive(obj as EnemyDFHiveSystem) || IsTrackingBase(obj as DFGBaseComponent);
    }

    public void Determine()
    {
        // In peace mode, or at game tick zero, the panel is closed rather than shown.
        if (gameData.gameDesc.isPeaceMode || GameMain.gameTick == 0)
        {
            _Close();
            return;
        }

        // The position is set before _Open so the panel starts at its final place.
        SetPosition();

        _Open();
    }

    public void SetPosition()
    {
        bool playerAlive = player.isAlive && !player.respawning;
        bool mechaMenuActive = UIRoot.instance.uiGame.mechaLab.active;
        bool techTreeActive = UIRoot.instance.uiGame.techTree.active;
        bool DSPEditorActive = UIRoot.instance.uiGame.dysonEditor.active;
        bool conflict = UIRoot.instance.uiGame.shieldDetail.dfMonitorConflict;

        // The x follows the mecha lab panel's anchored x, which is taken as -220 whenever that
        // panel is hidden.
        float technologyMenuOffset = (UIRoot.instance.uiGame.mechaLab.transform as RectTransform).anchoredPosition.x;
        if (!mechaMenuActive) technologyMenuOffset = -220;
        // InverseLerp maps -220..0 to 0..1 and Lerp maps that to 60..240, so an offset of -110
        // gives 150. The Dyson editor forces 310, and a dead or respawning player gives -800,
        // which pushes the panel aside.
        int newX = playerAlive ? DSPEditorActive ? 310 : Mathf.RoundToInt(Mathf.Lerp(60, 240, Mathf.InverseLerp(-220, 0, technologyMenuOffset))) : -800;
        int newY = techTreeActive ? -175 : -100;
        // The conflict flag is checked last, so its x of 240 wins over every other case, including
        // the -800 for a dead player.
        if (conflict)
        {
            newX = 240;
        }

        RectTransform rt = this.transform as RectTransform;
        // The half-unit tolerance avoids rewriting an unchanged position on every late update.
        if (Mathf.Abs(rt.anchoredPosition.x - newX) > 0.5f || Mathf.Abs(rt.anchoredPosition.y - newY) > 0.5f)
        {
            rt.anchoredPosition = new Vector2(newX, newY);
        }
    }

    public void RefreshEntries()
    {
        // Walks the sorted targets and fills pool slots in order of score, so entry 0 of each
        // group is its most urgent target.
        int newIndex = 0;
        float v = 0;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] is EnemyDFHiveSystem)
            {
                // The sort puts scores in descending order, so the first negative hive means every
                // later hive is negative too and the group can stop.
                if (targetsUrgents[i] < 0)
                {
                    break;
                }
                // The pool is padded with null slots and the entry is instantiated lazily under
                // contentRect the first time a slot is needed.
                while (hiveEntries.Count <= newIndex)
                {
                    hiveEntries.Add(null);
                }
                if (hiveEntries[newIndex] == null)
                {
                    hiveEntries[newIndex] = Instantiate(hiveEntryPrefab, contentRect);
                    hiveEntries[newIndex]._Create();
                }
                UIDarkFogMonitorEntry entry = hiveEntries[newIndex];
                // An entry is freed and re-initialised only when its slot now holds a different
                // target; otherwise only its index is updated.
                if (entry.data != targets[i])
                {
                    entry._Free();
                    entry._Init(targets[i]);
                    entry.index = newIndex;
                    entry._Open();
                }
                else
                {
                    entry.index = newIndex;
                }
                newIndex++;
            }
        }
        hiveEntryCount = newIndex;
        for (int i = hiveEntryCount; i < hiveEntries.Count; i++)
        {
            if (hiveEntries[i] != null)
            {
                hiveEntries[i]._Free();
            }
        }

        // Places the base label below the hive block: with both heights 22 and three hive entries,
        // -(66 + 22 + 1) = -89. With no hive entries the label height is added back, giving -1,
        // which is where the hidden hive label would sit.
        v = -((hiveEntryCount * entryHeight + groupLabelHeight) + 1);
        if (hiveEntryCount == 0) v += groupLabelHeight;
        if (Mathf.Abs(v - baseGroupLabel.anchoredPosition.y) > 0.5f)
        {
            baseGroupLabel.anchoredPosition = new Vector2(baseGroupLabel.anchoredPosition.x, v);
        }
        v = -1;
        if (Mathf.Abs(v - hiveGroupLabel.anchoredPosition.y) > 0.5f)
        {
            hiveGroupLabel.anchoredPosition = new Vector2(hiveGroupLabel.anchoredPosition.x, v);
        }


        newIndex = 0;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] is DFGBaseComponent)
            {
                if (targetsUrgents[i] < 0)
                {
                    break;
                }
                while (baseEntries.Count <= newIndex)
                {
                    baseEntries.Add(null);
                }
                if (baseEntries[newIndex] == null)
                {
                    baseEntries[newIndex] = Instantiate(baseEntryPrefab, contentRect);
                    baseEntries[newIndex]._Create();
                }
                UIDarkFogMonitorEntry entry = baseEntries[newIndex];
                if (entry.data != targets[i])
                {
                    entry._Free();
                    entry._Init(targets[i]);
                    entry.index = newIndex;
                    entry._Open();
                }
                else
                {
                    entry.index = newIndex;
                }
                newIndex++;
            }
        }
        baseEntryCount = newIndex;
        for (int i = baseEntryCount; i < baseEntries.Count; i++)
        {
            if (baseEntries[i] != null)
            {
                baseEntries[i]._Free();
            }
        }

        // Content height is every active entry plus one label per non-empty group; three hives and
        // two bases at 22 give 5*22 + 22 + 22 = 154.
        v = hiveEntryCount * entryHeight + baseEntryCount * entryHeight;
        if (hiveEntryCount > 0) v += groupLabelHeight;
        if (baseEntryCount > 0) v += groupLabelHeight;
        if (Mathf.Abs(v - contentRect.sizeDelta.y) > 0.5f)
        {
            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, v);
        }

        hiveGroupLabel.gameObject.SetActive(hiveEntryCount > 0);
        baseGroupLabel.gameObject.SetActive(baseEntryCount > 0);
    }

    /// <summary>
    /// Rebuilds the target snapshot from scratch and leaves targets and targetsUrgents sorted
    /// together by descending score.
    /// </summary>
    public void OrganizeTargetList()
    {
        hives.Clear();
        bases.Clear();
        stars.Clear();
        targets.Clear();
        targetsUrgents.Clear();

        SpaceSector spaceSector = gameData.spaceSector;
        localStar = gameData.localStar;
        localLoadedFactory = gameData.localLoadedPlanetFactory;
        // Bases on the loaded planet go in first, whether or not that factory has entities.
        if (localLoadedFactory != null)
        {
            EnemyDFGroundSystem groundSystem = localLoadedFactory.enemySystem;
            // Slot 0 is skipped, and a slot counts only when its base's id equals its index, which
            // filters out empty and reused slots.
            for (int i = 1; i < groundSystem.bases.cursor; i++)
            {
                if (groundSystem.bases[i] != null && groundSystem.bases[i].id == i)
                {
                    bases.Add(groundSystem.bases[i]);
                    targets.Add(groundSystem.bases[i]);
                }
            }
        }
        if (localStar != null)
        {
            stars.Add(localStar);
        }
        for (int i = 0; i < gameData.factoryCount; i++)
        {
            PlanetFactory factory = gameData.factories[i];
            // The loaded factory is skipped here because its bases were already added above, and
            // factories with no entities or prebuilds are ignored.
            if (factory != null && (factory.entityCount > 0 || factory.prebuildCount > 0) && factory != localLoadedFactory)
            {
                EnemyDFGroundSystem groundSystem = factory.enemySystem;
                for (int j = 1; j < groundSystem.bases.cursor; j++)
                {
                    if (groundSystem.bases[j] != null && groundSystem.bases[j].id == j)
                    {
                        bases.Add(groundSystem.bases[j]);
                        targets.Add(groundSystem.bases[j]);
                    }
                }
                StarData star = factory.planet.star;
                // Each star is kept once, so its hives are not added twice below.
                if (!stars.Contains(star))
                {
                    stars.Add(star);
                }
            }
        }
        
        foreach (StarData star in stars)
        {
            // Hives are looked up by star index and followed through nextSibling; only alive hives
            // enter the lists.
            EnemyDFHiveSystem hive = spaceSector.dfHives[star.index];
            while (hive != null)
            {
                if (hive.isAlive)
                {
                    hives.Add(hive);
                    targets.Add(hive);
                }
                hive = hive.nextSibling;
            }
        }
        foreach (var tar in targets)
        {
            targetsUrgents.Add(UrgentValue(tar));
        }
        // An exchange sort that swaps both lists together, ordering scores from high to low with
        // quadratic cost in the number of targets.
        for (int i = 0; i < targets.Count - 1; i++)
        {
            for (int j = i + 1; j < targets.Count; j++)
            {
                if (targetsUrgents[i] < targetsUrgents[j])
                {
                    double d = targetsUrgents[i];
                    targetsUrgents[i] = targetsUrgents[j];
                    targetsUrgents[j] = d;

                    object obj = targets[i];
                    targets[i] = targets[j];
                    targets[j] = obj;
                }
            }
        }
    }

    /// <summary>
    /// A base scores its threat ratio, plus 1.05 while a wave is active. That value drops to zero
    /// when it has no units and no available buildings, then gets +0.1 if local or if the ratio is
    /// at least 0.7, else -2. A remote base at 0.5 gives 0.5 - 2 = -1.5 and is not shown.
    /// </summary>
    static float UrgentValue(object obj)
    {
        DFGBaseComponent @base;
        EnemyDFHiveSystem hive;
        if ((@base = obj as DFGBaseComponent) != null && @base.id != 0)
        {
            float threatValue = (float)((double)@base.evolve.threat / (double)@base.evolve.maxThreat);
            if (@base.evolve.waveTicks > 0)
            {
                threatValue += 1.05f;
            }
            float forceUrgent = @base.totalUnitCount > 0 || @base.totalAvailableBuildingCount > 0 ? threatValue : 0;

            bool local = @base.groundSystem.factory == @base.groundSystem.gameData.localLoadedPlanetFactory;
            // The 0.7 test uses the wave-boosted value, so any base in an active wave passes it.
            return local || threatValue >= 0.7f ? forceUrgent + 0.1f : forceUrgent - 2;
        }
        else if ((hive = obj as EnemyDFHiveSystem) != null && hive.hiveAstroId != 0)
        {
            // A hive scores its threat ratio, plus 1.5 while a wave is active, and counts zero if
            // it is dead.
            float threatValue = (float)((double)hive.evolve.threat / (double)hive.evolve.maxThreat);
            if (hive.evolve.waveTicks > 0)
            {
                threatValue += 1.5f;
            }
            float forceUrgent = hive.isAlive ? threatValue : 0;

            bool local = hive.starData == hive.gameData.localStar;
            // A remote hive below 0.7 is pushed negative, so RefreshEntries stops before it.
            if (!local && threatValue < 0.7f)
            {
                return forceUrgent - 1;
            }
            // Otherwise, above 0.8 adds 0.3, above 0.3 adds 0.1, and the rest are scaled by 0.1,
            // so a local hive at 0.2 scores 0.02 and still shows.
            return threatValue > 0.8f ? forceUrgent + 0.3f : threatValue > 0.3f ? forceUrgent + 0.1f : forceUrgent * 0.1f;
        }
         
        // Anything else, including null or an object with a zero id, gets -10 and sorts last.
        return -10f;
    }
}
