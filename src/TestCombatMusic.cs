/*
 * Crossfades between a normal music source and a set of combat tracks, driven by a combat
 * coefficient that eases toward a target set by two on-screen buttons. Each frame, Update moves
 * combatCoef and derives the normal volume from it. It then either starts the current combat track
 * or, when combat ends, waits for an 8-beat boundary to cue the next track's ending section and
 * crossfade into it. Last, it applies each track's fader times a master combat volume.
 */
using UnityEngine;

public class TestCombatMusic : MonoBehaviour
{
    public AudioSource normal;
    public AudioSource[] audios;

    public int cursor;
    public float volm;
    public float volc;
    public float[] vols;

    public float timec;

    public float combatCoef;
    public float combatTarget;
    public bool ending;
    public float ending_r;

    public float cuePoint0 = 4.8f;   // 进入part1的时间点
    public float cuePoint1 = 56f;   // 回到part0的时间点
    public float bpm = 90;

    // Use this for initialization
    void Start()
    {

    }
    
    // Update is called once per frame
    void Update()
    {
        var i = cursor % (audios.Length);
        var j = (cursor + 1) % (audios.Length);

        // At the default 90 bpm, an 8-beat indicator is 60/90*8 ≈ 5.33 s and the 4-beat transition
        // is ≈ 2.67 s.
        var indicatorLen = 60 / bpm * 8;
        var transitionLen = 60 / bpm * 4;

        if (combatCoef < combatTarget)
        {
            // Within 0.5 of the target, the coefficient closes 1% of the gap per frame; farther
            // away it climbs linearly at a quarter per second, then snaps to the target once
            // within 0.0001.
            if (combatCoef > combatTarget - 0.5)
            {
                combatCoef = combatCoef * 0.99f + combatTarget * 0.01f;
            }
            else
            {
                combatCoef += Time.deltaTime / 4;
            }
            if (combatCoef > combatTarget - 0.0001f)
            {
                combatCoef = combatTarget;
            }
            this.ending = false;
            this.ending_r = 0;
        }
        else if (combatCoef > combatTarget)
        {
            // Once the next track has played 5 s past cuePoint1, or the current track has stopped,
            // combat music is cut and the coefficient falls at a fifth per second.
            if (audios[j].time > cuePoint1 + 5 || !audios[i].isPlaying)
            {
                combatCoef -= Time.deltaTime / 5;
                if (combatCoef < combatTarget)
                {
                    combatCoef = combatTarget;
                }
                audios[i].Stop();
                audios[j].Stop();
                this.volc = 0;
            }
            else
            {
                var t = audios[i].time - cuePoint0;
                var rem = t % indicatorLen;
                if (t < 51.2f && t > 0 && rem > indicatorLen - 0.15f)
                {
                    ending = true;

                    if (vols[j] == 0)
                    {
                        // Starting j this far before cuePoint1 makes it reach cuePoint1 just as
                        // the current bar ends, since rem is how far into the bar the current
                        // track is.
                        audios[j].time = cuePoint1 - indicatorLen + rem;
                        audios[j].volume = 0;
                        audios[j].Play();
                    }

                    ending_r = indicatorLen - rem;
                }
            }
        }

        volm = 1 - combatCoef;

        if (volm < 0.05 && combatTarget == 1)
        {
            if (!audios[i].isPlaying)
            {
                audios[i].time = 0;
                audios[i].Play();
            }
            this.volc = 1;
            this.ending = false;
            this.ending_r = 0;
        }

        if (combatTarget < 1 && !ending)
        {
            volc -= Time.deltaTime / 4;
            if (volc < 0.4f)
            {
                volc = 0.4f;
            }
        }

        if (volm > 0.4f)
        {
            audios[i].Stop();
            audios[j].Stop();
        }

        if (ending)
        {
            // Both crossfade rates slow by the time left to the bar end, and the next track's
            // fader is capped at 0.6.
            vols[i] -= Time.deltaTime / (0.3f + ending_r);
            vols[j] += Time.deltaTime / (0.5f + ending_r);
            vols[i] = Mathf.Clamp01(vols[i]);
            vols[j] = Mathf.Clamp01(vols[j]);

            if (vols[j] > 0.6f)
            {
                vols[j] = 0.6f;
            }
        }
        else
        {
            // Outside an ending, the next track is kept parked 4 beats before cuePoint1 and both
            // faders are reset.
            audios[j].time = cuePoint1 - transitionLen;
            vols[i] = 1;
            vols[j] = 0;
        }

        normal.volume = volm;

        for (int k = 0; k < audios.Length; k++)
        {
            audios[k].volume = vols[k] * volc;
        }
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(50, 50, 100, 25), "战斗开始"))
        {
            this.combatTarget = 1;
        }

        if (GUI.Button(new Rect(50, 80, 100, 25), "战斗结束"))
        {
            this.combatTarget = 0;
        }
    }
}
