/*
 * Runs the player's flight each game tick. It takes camera-relative input, keeps a target altitude
 * above the planet surface, and turns the gap between target and current altitude into an upward
 * thruster force. Stick input, navigation and unit orders are blended into a tangent velocity.
 * Energy is drawn from the mecha for thrust and for horizontal flight, and a shortfall scales the
 * thrust down or caps the horizontal speed. Altitude, speed and energy can hand the frame to Walk
 * or Sail through controller.movementStateInFrame. Init caches references and subscribes to
 * navigation arrival, so it must run before GameTick, and Free undoes the subscription.
 */
using System;
using UnityEngine;

// Token: 0x0200009C RID: 156
public class PlayerMove_Fly : PlayerAction
{
    // Token: 0x060004B6 RID: 1206 RVA: 0x00041195 File Offset: 0x0003F395
    public override void Init(Player _player)
    {
        base.Init(_player);
        this.mecha = this.controller.mecha;
        this.model = this.controller.model;
        this.navigation = this.player.navigation;
        // This subscription must be removed in Free, or the handler stays attached to the
        // navigation object after this action is released.
        this.navigation.onArrive += this.OnNavigationArrive;
    }

    // Token: 0x060004BD RID: 1213 RVA: 0x00041270 File Offset: 0x0003F470
    public void ResetFlyState()
    {
        // Resets the hover target to 15, the same floor that the idle descent in GameTick settles
        // to.
        this.targetAltitude = 15f;
        if (VFInput._pushDown) VFInput.ResetAllAxes();
        if (VFInput._rollLeft) VFInput.ResetAllAxes();
        if (VFInput._rollRight) VFInput.ResetAllAxes();
    }

    // Token: 0x060004C0 RID: 1216 RVA: 0x000412B1 File Offset: 0x0003F4B1
    public override void Free()
    {
        base.Free();
        this.navigation.onArrive -= this.OnNavigationArrive;
    }

    // Token: 0x060004C3 RID: 1219 RVA: 0x00041704 File Offset: 0x0003F904
    public override void GameTick(long timei)
    {
        // Fixed step of 1/60 s, used for altitude rates and energy costs whatever the engine's
        // fixedDeltaTime is.
        float num = (float)(1 / 60.0);
        if (this.player.movementState == EMovementState.Fly)
        {
            // The next lines build a tangent frame: normalized is local up (from planet centre to
            // player), normalized2 is right, and forward is the camera direction flattened onto
            // the tangent plane.
            Vector3 vector = this.controller.mainCamera.transform.forward;
            Vector3 normalized = this.player.position.normalized;
            Vector3 normalized2 = Vector3.Cross(normalized, vector).normalized;
            vector = Vector3.Cross(normalized2, normalized);
            Vector3 vector2 = vector * this.controller.input0.y + normalized2 * this.controller.input0.x;
            // Horizontal input is dropped while navigation steers, or while building without the
            // mecha-move override or operationWhenBuild.
            if ((this.controller.cmd.type == ECommand.Build && !VFInput._godModeMechaMove && !PlayerController.operationWhenBuild) || this.navigation.navigating)
            {
                vector2 = Vector3.zero;
            }
            bool flag = this.controller.actionBuild.blueprintMode != EBlueprintMode.None;
            if (flag && !VFInput._godModeMechaMove)
            {
                vector2 = Vector3.zero;
            }
            PlanetData localPlanet = GameMain.localPlanet;
            // True only on a solid planet, the only case in which the landing branches below
            // apply.
            bool flag2 = localPlanet != null && localPlanet.type != EPlanetType.Gas;
            float num2 = this.controller.softLandingRecover;
            // The smoothing factor grows with the square of softLandingRecover, so recover 0.5
            // gives 0.25 and a Slerp factor of 0.0055 per tick.
            num2 *= num2;
            float num3 = 2.2E-02f * num2;
            float num4 = this.player.mecha.walkSpeed * 2.5f;
            float num5 = this.controller.input1.y;
            if ((this.controller.cmd.type == ECommand.Build && !VFInput._godModeMechaMove && !PlayerController.operationWhenBuild) || this.navigation.navigating)
            {
                num5 = 0f;
            }
            if (flag && !VFInput._godModeMechaMove)
            {
                num5 = 0f;
            }
            // While navigating, only the navigator sets vertical input. It descends only while the
            // target exceeds 15 plus one tick's climb (15.01 + 1/3), so it cannot push the target
            // below the hover floor.
            if (this.navigation.navigating)
            {
                bool flag3 = false;
                bool flag4 = false;
                this.navigation.DetermineHighOperation(num4, ref flag3, ref flag4);
                num5 = 0f;
                if (flag3)
                {
                    num5 += 1f;
                }
                if (flag4 && this.targetAltitude > 15.01f + num * 20f)
                {
                    num5 += -1f;
                }
            }
            // Full vertical input moves the target 20 units per second, which is about 0.333 per
            // tick.
            this.targetAltitude += num5 * num * 20f;
            if (this.controller.cmd.type == ECommand.Build && !PlayerController.operationWhenBuild && this.targetAltitude > 40f)
            {
                this.targetAltitude = 40f;
            }
            if (flag && !VFInput._godModeMechaMove && this.targetAltitude > 40f)
            {
                this.targetAltitude = 40f;
            }
            // With no vertical input, the target sinks back toward 15 at 6 units per second (0.1
            // per tick) and is clamped at 15.
            if (num5 == 0f && this.targetAltitude > 15f)
            {
                this.targetAltitude -= num * 20f * 0.30f;
                if (this.targetAltitude < 15f)
                {
                    this.targetAltitude = 15f;
                }
            }
            else if (this.targetAltitude >= 50f)
            {
                // Input that holds the target at the 50 ceiling enters Sail only if the mecha is
                // above 49, moving faster than 12.5 horizontally and has thrusterLevel 2 or more.
                // Any build command and blueprint mode are cancelled first, and the target is
                // clamped to 50 either way.
                if (this.currentAltitude > 49f && this.controller.horzSpeed > 12.5f && this.mecha.thrusterLevel >= 2)
                {
                    if (this.controller.cmd.type == ECommand.Build)
                    {
                        this.controller.cmd.SetNoneCommand();
                        this.controller.actionBuild.blueprintMode = EBlueprintMode.None;
                    }
                    this.controller.movementStateInFrame = EMovementState.Sail;
                    this.controller.actionSail.ResetSailState();
                    GameCamera.instance.SyncForSailMode();
                    GameMain.gameScenario.NotifyOnSailModeEnter();
                }
                this.targetAltitude = 50f;
            }
            if (flag2)
            {
                // A target below 14.5 snaps back to 15 if the player is still climbing. Otherwise
                // it is set to 1 to descend, and the frame switches to Walk once the current
                // altitude is under 3.
                if (this.targetAltitude < 14.5f)
                {
                    if (num5 > 0f)
                    {
                        this.targetAltitude = 15f;
                    }
                    else
                    {
                        this.targetAltitude = 1f;
                    }
                    if (this.currentAltitude < 3f)
                    {
                        this.controller.movementStateInFrame = EMovementState.Walk;
                        this.controller.softLandingTime = 1.2f;
                    }
                }
            }
            else if (this.targetAltitude < 20f)
            {
                // Gas planets, or no local planet, keep the target at 20 or more, so flight never
                // descends to land there.
                this.targetAltitude = 20f;
            }
            float realRadius = this.player.planetData.realRadius;
            float magnitude = this.player.position.magnitude;
            // The radius is floored at 90% of the real radius, so the current altitude never reads
            // below -0.1 × radius.
            float num6 = Mathf.Max(magnitude, realRadius * 0.9f);
            this.currentAltitude = num6 - realRadius;
            if (localPlanet.type == EPlanetType.Gas && this.mecha.coreEnergy < 10000000.0 && this.currentAltitude < 10f)
            {
                // On a gas planet with low core energy near the surface, the target sits just 0.5
                // above the current altitude, so thrust mostly holds height instead of climbing.
                this.targetAltitude = this.currentAltitude + 0.5f;
            }
            float num7 = this.targetAltitude - this.currentAltitude;
            // Ratio of the fixed step to the real fixedDeltaTime, clamped to 0.16–6. Outside the
            // 13–17 target band it is inverted and square-rooted, so a ratio of 4 becomes 0.5.
            float num8 = Mathf.Clamp(num / (Time.fixedDeltaTime + 0.00001f), 0.16f, 6f);
            if (this.targetAltitude > 17f || this.targetAltitude < 13f)
            {
                num8 = 1f / num8;
                num8 = Mathf.Sqrt(num8);
            }
            this.verticalThrusterForce = 0f;
            // A proportional term on the altitude gap plus gravity: a gap of 10 gives 5 × 100 ×
            // num8 plus gravity, and gaps beyond ±20 saturate. Negative results floor at 0, so the
            // thrusters never push down.
            float num9 = Mathf.Clamp(num7 * 0.5f, -10f, 10f) * 1E+02f * num8 + (float)this.controller.universalGravity.magnitude;
            num9 = Mathf.Max(0f, num9);
            this.verticalThrusterForce += num9;
            float num10 = 1f;
            if (localPlanet.type == EPlanetType.Gas && this.mecha.coreEnergy < 120000000.0)
            {
                // Scales with core energy plus 0.05, so 60,000,000 gives 0.55. The 0.05 also keeps
                // the later division nonzero.
                num10 = Mathf.Clamp01((float)(this.mecha.coreEnergy / 120000000.0 + 0.05));
            }
            this.verticalThrusterForce *= num10;
            this.UseThrustEnergy(ref this.verticalThrusterForce, this.controller.vertSpeed, (double)num);
            // The energy is charged on the reduced force. Dividing back restores the force, scaled
            // only by the supply fraction that UseThrustEnergy returned.
            this.verticalThrusterForce /= num10;
            // Adds a ±10% sine wobble to the applied force, with a period of π seconds.
            float num11 = (float)(Math.Sin(GlobalObject.timeSinceStart * 2.0) * 0.10000000149011612 + 1.0);
            if (Mathf.Abs(this.verticalThrusterForce) > 0.001f)
            {
                this.controller.AddLocalForce(normalized * (this.verticalThrusterForce * num11));
            }
            OrderNode currentOrder = this.player.currentOrder;
            if (currentOrder != null && !currentOrder.targetReached)
            {
                // Aims the order velocity at the order target, with the direction projected onto
                // the tangent plane at the player.
                Vector3 vector3 = currentOrder.target.normalized * localPlanet.realRadius;
                Vector3 vector4 = vector3 - this.player.position.normalized * localPlanet.realRadius;
                Vector3 normalized3 = Vector3.Cross(normalized, vector4).normalized;
                vector = Vector3.Cross(normalized3, normalized).normalized;
                vector4 = vector;
                this.rtsVelocity = Vector3.Slerp(this.rtsVelocity, vector4 * num4, num3);
            }
            else
            {
                // With no active order, the order velocity decays to zero at 6 × max speed per
                // second, so full speed fades out within 1/6 s.
                this.rtsVelocity = Vector3.MoveTowards(this.rtsVelocity, Vector3.zero, num * 6f * num4);
            }
            if (this.navigation.navigating)
            {
                this.navigation.DetermineHighVelocity(num4, num3, ref this.moveVelocity, num);
            }
            else
            {
                this.moveVelocity = Vector3.Slerp(this.moveVelocity, vector2 * num4, num3);
            }
            Vector3 vector5 = this.moveVelocity + this.rtsVelocity;
            // Clamps the speed only once the squared recover value exceeds 0.9, which means a
            // recover value above about 0.949.
            if (num2 > 0.9)
            {
                vector5 = Vector3.ClampMagnitude(vector5, num4);
            }
            this.UseFlyEnergy(ref vector5, (double)this.mecha.walkPower * (double)num * (double)this.controller.softLandingRecover);
            // Removes the radial part, so vertical motion comes only from num12 below.
            Vector3 vector6 = Vector3.Dot(vector5, normalized) * normalized;
            vector5 -= vector6;
            float num12 = this.controller.vertSpeed;
            if (num12 > 50f)
            {
                num12 = 50f;
            }
            float num13 = 0.6f;
            float num14 = 1f;
            // Damping runs from 0.95 at zero gap down to 0.8 at a gap of about 3.33, and thruster
            // force weights it in. Falling speed is damped only when core energy exceeds 5,000,
            // and fully from 15,000. With a gap of 0 and force ≥ 1, rising speed is multiplied by
            // 0.95 each tick.
            num13 = Mathf.Lerp(0.95f, 0.8f, Mathf.Abs(num7) * 0.3f);
            num14 = num13;
            num13 = Mathf.Lerp(1f, num13, Mathf.Clamp01(this.verticalThrusterForce));
            num14 = Mathf.Lerp(1f, num14, Mathf.Clamp01(this.verticalThrusterForce) * Mathf.Clamp01((float)(this.mecha.coreEnergy - 5000.0) * 0.0001f));
            if (num12 > 0f)
            {
                num12 *= num13;
            }
            else if (num12 < 0f)
            {
                num12 *= num14;
            }
            this.controller.velocity = num12 * normalized + vector5;
            // Turning follows input only when the input magnitude exceeds 0.5.
            if (vector2.sqrMagnitude > 0.25f)
            {
                this.controller.turning_raw = Vector3.SignedAngle(vector5, vector2, normalized);
            }
            else
            {
                this.controller.turning_raw = 0f;
            }
            // Running low on core energy above a solid planet forces a landing.
            if (flag2 && this.mecha.coreEnergy < 10000.0)
            {
                this.controller.movementStateInFrame = EMovementState.Walk;
                this.controller.softLandingTime = 1.2f;
            }
            // Shares the order velocity and half the move velocity with walking and drifting, so
            // motion carries over when the state switches.
            this.controller.actionWalk.rtsVelocity = this.rtsVelocity;
            this.controller.actionWalk.moveVelocity = this.moveVelocity * 0.5f;
            this.controller.actionDrift.rtsVelocity = this.rtsVelocity;
            this.controller.actionDrift.moveVelocity = this.moveVelocity * 0.5f;
        }
    }

    // Token: 0x060004C4 RID: 1220 RVA: 0x00041F74 File Offset: 0x00040174
    private void OnNavigationArrive()
    {
        if (this.player.movementState == EMovementState.Fly)
        {
            PlanetData planetData = this.player.planetData;
            // Arrival lands the player only while flying over a solid planet. On gas planets the
            // player keeps flying.
            if (planetData != null && planetData.type != EPlanetType.Gas)
            {
                this.controller.movementStateInFrame = EMovementState.Walk;
                this.controller.softLandingTime = 1.2f;
            }
        }
    }

    // Token: 0x060004C5 RID: 1221 RVA: 0x00041FDC File Offset: 0x000401DC
    public void UseFlyEnergy(ref Vector3 vel, double energy)
    {
        float magnitude = vel.magnitude;
        float num = this.player.mecha.walkSpeed * 2.5f;
        double reactorPowerConsRatio = this.player.mecha.reactorPowerConsRatio;
        // The speed factor is at least 1 and grows past a speed of 6. num3 is the share of speed
        // from orders or the input strength, clamped to 0–1.
        float num2 = Mathf.Max(1f, magnitude / 6f);
        float num3 = Mathf.Clamp01(Mathf.Max(this.rtsVelocity.magnitude / magnitude, this.controller.input0.magnitude));
        // Speed relative to max speed, times 1.25. The charged amount below is multiplied by this
        // once more.
        float num4 = magnitude / num * 1.25f;
        energy = energy * num4 * num2 * num3;
        energy *= reactorPowerConsRatio;
        if (num4 > 0f)
        {
            this.mecha.MarkEnergyChange(4, -energy * (double)num4);
        }
        if (this.mecha.UseEnergy(energy * (double)num4) < 0.99f)
        {
            // If less than 99% of the requested energy was supplied, the horizontal speed is
            // capped at 1.5.
            vel = Vector3.ClampMagnitude(vel, 1.5f);
        }
    }

    // Token: 0x060004C6 RID: 1222 RVA: 0x000420B0 File Offset: 0x000402B0
    public void UseThrustEnergy(ref float force, float vspeed, double dt)
    {
        // The cost factor is at least 1 and grows past a vertical speed of 12.
        float num = Mathf.Max(1f, vspeed / 12f);
        float num2 = 1f;
        double reactorPowerConsRatio = this.player.mecha.reactorPowerConsRatio;
        // Cost is thrustPowerPerAcc × reactor ratio × dt × |force| × speed factor.
        double num3 = this.mecha.thrustPowerPerAcc * reactorPowerConsRatio * dt * (double)Mathf.Abs(force) * (double)num;
        double num4;
        this.mecha.QueryEnergy(num3, out num4, out num2);
        // If 20% or less is available, the force is zeroed without drawing any energy. Otherwise
        // the energy is drawn and the force is scaled by the fraction supplied.
        if (num2 > 0.2f)
        {
            if (num3 > 0.0)
            {
                this.mecha.MarkEnergyChange(4, -num3);
            }
            num2 = this.mecha.UseEnergy(num3);
            force *= num2;
            return;
        }
        force = 0f;
    }

    // Token: 0x0400044F RID: 1103
    public Mecha mecha;
    public Transform model;
    public PlayerNavigation navigation;
    /// <summary>
    /// Velocity from unit orders, blended each tick and passed to walk and drift.
    /// </summary>
    public Vector3 rtsVelocity = Vector3.zero;
    public Vector3 moveVelocity = Vector3.zero;
    /// <summary>
    /// Rebuilt each tick from zero and scaled by energy supply.
    /// </summary>
    public float verticalThrusterForce;
    /// <summary>
    /// Desired height above the surface, kept between 1 and 50 by GameTick.
    /// </summary>
    public float targetAltitude;
    /// <summary>
    /// Height above the real radius, refreshed each tick from the player position.
    /// </summary>
    public float currentAltitude;
}
