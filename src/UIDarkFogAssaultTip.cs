/*
 * Shows the Dark Fog assault warning banner and one UIDarkFogAssaultSpot per target with units
 * incoming. Determine rebuilds assaulting_cluster from monitor.targets, sets the fade target and
 * opens or closes the banner. While open, _OnUpdate widens the mask with the fade and moves the
 * banner below the warning window. _OnLateUpdate matches spots to the cluster, drives their tweens
 * from the alarm's playback time and runs their late update. Opening starts the alarm sound;
 * closing fades it out and destroys every spot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NGPT;

public class UIDarkFogAssaultTip : ManualBehaviour
{
    public RectTransform rectTrans;

    public RectTransform maskTrans;

    public Text detailText;

    public Tweener tweener;

    public UIDarkFogMonitor monitor;

    public UIDarkFogAssaultSpot spotPrefab;

    private List<UIDarkFogAssaultSpot> activeSpots;

    private VFAudio warning_sfx;

    /// <summary>
    /// Frames to wait before the banner may move back up after a downward move.
    /// </summary>
    private int yDecreaseTick;

    /// <summary>
    /// Banner visibility from 0 to 1, eased toward fadeTar in Determine.
    /// </summary>
    private float fade;

    private float fadeTar;

    /// <summary>
    /// Hives and ground bases with incoming units, rebuilt on each Determine.
    /// </summary>
    private List<object> assaulting_cluster;

    protected override void _OnCreate()
    {
        assaulting_cluster = new List<object>();
        activeSpots = new List<UIDarkFogAssaultSpot>();
    }

    protected override void _OnDestroy()
    {
        assaulting_cluster = null;
        activeSpots = null;
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
        fade = 0f;
        fadeTar = 0f;
        assaulting_cluster.Clear();
    }

    protected override void _OnOpen()
    {
        if (warning_sfx == null)
        {
            warning_sfx = VFAudio.Create("df-alarm", null, Vector3.zero, play: true);
            // The sound stays marked occupied until _OnClose releases it.
            warning_sfx.occupied = true;
        }
    }

    protected override void _OnClose()
    {
        fade = 0f;
        fadeTar = 0f;
        yDecreaseTick = 0;
        if (warning_sfx != null)
        {
            warning_sfx.fadeOutDuration = 1f;
            warning_sfx.Stop();
            warning_sfx.occupied = false;
            warning_sfx = null;
        }
        ClearAllSpots();
    }

    protected override void _OnUpdate()
    {
        float num = Mathf.SmoothStep(0f, 1f, fade);
        // Mask width runs 0 to 1200 along a smoothstep of the fade.
        maskTrans.sizeDelta = new Vector2(1200f * num, maskTrans.sizeDelta.y);

        UIWarningWindow window = UIRoot.instance.uiGame.warningWindow;
        float y = window.active ? window.rectTrans.sizeDelta.y : 0;
        float origin = rectTrans.anchoredPosition.y;
        float target = -110.0f;
        // With the warning window shown, the banner sits below it by its height minus 20; e.g.
        // height 100 gives -190.
        if (y > 0)
        {
            target = -110.0f - y + 20;
        }

        // Moving down starts at once and restarts a 60-frame hold; moving up waits for the hold to
        // run out. Each frame closes 23% of the gap.
        if (target < origin)
        {
            //  立即更新
            yDecreaseTick = 60;
            rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, target * 0.23f + origin * 0.77f);
        }
        else if (target > origin)
        {
            yDecreaseTick--;
            if (yDecreaseTick <= 0)
            {
                //  缓慢改变下调高度
                rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, target * 0.23f + origin * 0.77f);
            }
        }
    }

    protected override void _OnLateUpdate()
    {
        float normalizedTime = 1f;
        if (warning_sfx != null)
        {
            // The banner tween ping-pongs on the alarm's playback time; spot tweens follow a
            // repeating ramp on the same clock, held at 1 after 6.414 s or with no alarm.
            tweener.normalizedTime = Mathf.PingPong(warning_sfx.audioSource.time / 10.69f * 20f, 1f);
            normalizedTime = Mathf.Clamp01(Mathf.Repeat(warning_sfx.audioSource.time / 2.138f - 0.25f, 1f) * 2f);
            if (warning_sfx.audioSource.time > 6.414f)
            {
                normalizedTime = 1f;
            }
        }

        // Reuse the spot whose data matches each cluster entry or clone the prefab; init binds the
        // target, and opening sets update_flag.
        for (int i = 0; i < assaulting_cluster.Count; i++)
        {
            object obj = assaulting_cluster[i];
            UIDarkFogAssaultSpot uIDarkFogAssaultSpot = null;
            for (int j = 0; j < activeSpots.Count; j++)
            {
                if (activeSpots[j] != null && activeSpots[j].data == obj)
                {
                    uIDarkFogAssaultSpot = activeSpots[j];
                    break;
                }
            }
            if (uIDarkFogAssaultSpot == null)
            {
                uIDarkFogAssaultSpot = Instantiate(spotPrefab, spotPrefab.transform.parent);
                uIDarkFogAssaultSpot._Create();
                activeSpots.Add(uIDarkFogAssaultSpot);
            }
            if (uIDarkFogAssaultSpot != null)
            {
                if (!uIDarkFogAssaultSpot.inited)
                {
                    uIDarkFogAssaultSpot._Init(obj);
                }
                if (!uIDarkFogAssaultSpot.active)
                {
                    uIDarkFogAssaultSpot._Open();
                    uIDarkFogAssaultSpot.update_flag = true;
                }
            }
        }
        // Drop null spots and those whose update_flag is false; num-- keeps the index right after
        // RemoveAt.
        for (int num = 0; num < activeSpots.Count; num++)
        {
            if (activeSpots[num] == null || !activeSpots[num].update_flag)
            {
                if (activeSpots[num] != null)
                {
                    activeSpots[num]._Destroy();
                    activeSpots[num] = null;
                }
                activeSpots.RemoveAt(num);
                num--;
            }
        }
        // Spots only update through this call, after they receive the shared tween time.
        for (int k = 0; k < activeSpots.Count; k++)
        {
            if (activeSpots[k] != null)
            {
                activeSpots[k].tweener.normalizedTime = normalizedTime;
                activeSpots[k]._LateUpdate();
            }
        }
    }

    public void ClearAllSpots()
    {
        for (int i = 0; i < activeSpots.Count; i++)
        {
            if (activeSpots[i] != null)
            {
                activeSpots[i]._Destroy();
                activeSpots[i] = null;
            }
        }
        activeSpots.Clear();
    }

    public void Determine()
    {
        assaulting_cluster.Clear();
        List<object> targets = monitor.targets;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] is EnemyDFHiveSystem)
            {
                EnemyDFHiveSystem enemyDFHiveSystem = targets[i] as EnemyDFHiveSystem;
                if (enemyDFHiveSystem.evolve.waveTicks > 0 && enemyDFHiveSystem.hasIncomingAssaultingUnit)
                {
                    assaulting_cluster.Add(enemyDFHiveSystem);
                }
            }
            else if (targets[i] is DFGBaseComponent)
            {
                DFGBaseComponent dFGBaseComponent = targets[i] as DFGBaseComponent;
                if (dFGBaseComponent.evolve.waveTicks > 0 && dFGBaseComponent.hasIncomingAssaultingUnit)
                {
                    assaulting_cluster.Add(dFGBaseComponent);
                }
            }
        }

        GameHistoryData history = monitor.gameData.history;
        // The banner shows only with at least one assault, aggressiveLevel above 10 and no truce
        // timer running.
        bool flag = (int)history.combatSettings.aggressiveLevel > 10 && !(history.dfTruceTimer > 0);
        if (assaulting_cluster.Count > 0 & flag)
        {
            fadeTar = 1f;
        }
        else
        {
            fadeTar = 0f;
        }

        // Fade in takes 0.5 s and fade out about 0.33 s, snapping to the target so it never
        // overshoots.
        if (fade < fadeTar)
        {
            fade += Time.deltaTime * 2f;
            if (fade >= fadeTar)
            {
                fade = fadeTar;
            }
        }
        else if (fade > fadeTar)
        {
            fade -= Time.deltaTime * 3f;
            if (fade <= fadeTar)
            {
                fade = fadeTar;
            }
        }

        // Closing only at exactly 0 lets the fade-out finish before _OnClose stops the alarm and
        // clears spots.
        if (fade == 0f)
        {
            base._Close();
        }
        else
        {
            base._Open();
        }
    }
}
