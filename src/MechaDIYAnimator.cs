/*
 * Looks up each clip in a Unity Animation by its configured name and stores the state on a layer
 * per motion group: idle 0, run 1, jump 2, drift 3, fly 4, sail 5, mining 6. Every state starts at
 * weight 0. Each update holds the first idle clip frozen at full weight and sets stable, which
 * open and close clear again. The late update then offsets the bip bone by the motor bone's local
 * position.
 */
using System;
using UnityEngine;

public class MechaDIYAnimator : ManualBehaviour
{
    public Animation anim;

    public string[] idle_names = new string[1] { "idle" };

    public string run_slow_name = "run-slow";

    public string run_fast_name = "run-fast";

    public string jump_0_name = "jump";

    public string jump_l_name = "jump-l";

    public string jump_r_name = "jump-r";

    public string drift_0_name = "drift";

    public string drift_f_name = "drift-f";

    public string drift_l_name = "drift-l";

    public string drift_r_name = "drift-r";

    public string fly_0_name = "fly";

    public string fly_f_name = "fly-f";

    public string fly_l_name = "fly-l";

    public string fly_r_name = "fly-r";

    public string[] sail_names = new string[1] { "sail" };

    public string[] mining_names = new string[1] { "mining-0" };

    public Transform bipBone;

    public Transform motorBone;

    [NonSerialized]
    public AnimationState[] idles;

    [NonSerialized]
    public AnimationState run_slow;

    [NonSerialized]
    public AnimationState run_fast;

    [NonSerialized]
    public AnimationState jump_0;

    [NonSerialized]
    public AnimationState jump_l;

    [NonSerialized]
    public AnimationState jump_r;

    [NonSerialized]
    public AnimationState drift_0;

    [NonSerialized]
    public AnimationState drift_f;

    [NonSerialized]
    public AnimationState drift_l;

    [NonSerialized]
    public AnimationState drift_r;

    [NonSerialized]
    public AnimationState fly_0;

    [NonSerialized]
    public AnimationState fly_f;

    [NonSerialized]
    public AnimationState fly_l;

    [NonSerialized]
    public AnimationState fly_r;

    [NonSerialized]
    public AnimationState[] sails;

    [NonSerialized]
    public AnimationState[] minings;

    [NonSerialized]
    public bool stable;

    /// <summary>
    /// Finds the state by clip name and overwrites its layer, speed and weight. The name has to
    /// match a clip held by anim.
    /// </summary>
    private AnimationState SetAnimationState(string _name, int _layer, float _speed = 1f, float _weight = 0f)
    {
        AnimationState obj = anim[_name];
        obj.layer = _layer;
        obj.speed = _speed;
        obj.weight = _weight;
        return obj;
    }

    /// <summary>
    /// Works like SetAnimationState for a list of names, and the output keeps their order. So
    /// idle_names[0] becomes idles[0], the only idle state that _OnUpdate touches.
    /// </summary>
    private AnimationState[] SetAnimationStates(string[] _names, int _layer, float _speed = 1f, float _weight = 0f)
    {
        AnimationState[] array = new AnimationState[_names.Length];
        for (int i = 0; i < _names.Length; i++)
        {
            array[i] = anim[_names[i]];
            array[i].layer = _layer;
            array[i].speed = _speed;
            array[i].weight = _weight;
        }
        return array;
    }

    /// <summary>
    /// Has to run before _OnUpdate, which indexes idles. The run and jump states also get speed 0,
    /// so they stay still even if they are given weight.
    /// </summary>
    protected override bool _OnInit()
    {
        idles = SetAnimationStates(idle_names, 0);
        run_slow = SetAnimationState(run_slow_name, 1, 0f);
        run_fast = SetAnimationState(run_fast_name, 1, 0f);
        jump_0 = SetAnimationState(jump_0_name, 2, 0f);
        jump_l = SetAnimationState(jump_l_name, 2, 0f);
        jump_r = SetAnimationState(jump_r_name, 2, 0f);
        drift_0 = SetAnimationState(drift_0_name, 3);
        drift_f = SetAnimationState(drift_f_name, 3);
        drift_l = SetAnimationState(drift_l_name, 3);
        drift_r = SetAnimationState(drift_r_name, 3);
        fly_0 = SetAnimationState(fly_0_name, 4);
        fly_f = SetAnimationState(fly_f_name, 4);
        fly_l = SetAnimationState(fly_l_name, 4);
        fly_r = SetAnimationState(fly_r_name, 4);
        sails = SetAnimationStates(sail_names, 5);
        minings = SetAnimationStates(mining_names, 6);
        return true;
    }

    protected override void _OnOpen()
    {
        stable = false;
    }

    protected override void _OnClose()
    {
        stable = false;
    }

    protected override void _OnUpdate()
    {
        _ = Time.deltaTime;
        idles[0].enabled = true;
        // With normalizedTime 0 and speed 0, only the first frame of the first idle clip shows.
        // idle_names therefore needs at least one entry.
        idles[0].normalizedTime = 0f;
        idles[0].speed = 0f;
        idles[0].weight = 1f;
        stable = true;
    }

    protected override void _OnLateUpdate()
    {
        // This subtracts from the current position, so each call moves bipBone again by
        // motorBone's offset unless the pose was reset in between.
        bipBone.localPosition -= motorBone.localPosition;
    }
}
