/*
 * Drives the mecha while it drifts over a surface. Each tick it holds the body near 1 unit above
 * the planet radius using a vertical thrust paid from core energy. It blends camera-relative input
 * with velocity toward the current order into a surface-tangent velocity and hands the result to
 * the controller. DetermineDrift runs every tick in any state: it raycasts down from above the
 * player and compares two hit distances to decide when to enter Drift and, after a delay, leave it
 * for Walk. The resulting velocities are copied into the walk and fly actions.
 */
using System;
using UnityEngine;

public class PlayerMove_Drift : PlayerAction
{
	public override void Init(Player _player)
	{
		base.Init(_player);
		this.mecha = this.controller.mecha;
		this.model = this.controller.model;
		this.navigation = this.player.navigation;
	}

	public override void Free()
	{
		base.Free();
	}

	public override void GameTick(long timei)
	{
		float fixedDeltaTime = 0.016666668f;
		if (this.player.movementState == EMovementState.Drift)
		{
			// Two cross products with the up vector flatten the camera's forward direction onto
			// the tangent plane, giving the forward and right axes for input.
			Vector3 a = this.controller.mainCamera.transform.forward;
			Vector3 normalized = this.player.position.normalized;
			Vector3 normalized2 = Vector3.Cross(normalized, a).normalized;
			a = Vector3.Cross(normalized2, normalized);
			Vector3 a2 = a * this.controller.input0.y + normalized2 * this.controller.input0.x;
			if ((this.controller.cmd.type == ECommand.Build && !VFInput._godModeMechaMove && !PlayerController.operationWhenBuild) || this.navigation.navigating)
			{
				a2 = Vector3.zero;
			}
			if (this.controller.actionBuild.blueprintMode != EBlueprintMode.None && !VFInput._godModeMechaMove)
			{
				a2 = Vector3.zero;
			}
			float realRadius = this.player.planetData.realRadius;
			float magnitude = this.player.position.magnitude;
			// Altitude is floored at 0.9 of the radius. For example, radius 200 and distance 199
			// give −1.
			this.currentAltitude = Mathf.Max(magnitude, realRadius * 0.9f) - realRadius;
			this.targetAltitude = 1f;
			float num = this.targetAltitude - this.currentAltitude;
			this.verticalThrusterForce = 0f;
			// Thrust acts like a spring toward altitude 1: half the error, clamped to ±10, times
			// 100, plus gravity's magnitude, and never negative. For example, altitude 0 gives 50
			// plus gravity.
			float num2 = Mathf.Clamp(num * 0.5f, -10f, 10f) * 100f + (float)this.controller.universalGravity.magnitude;
			num2 = Mathf.Max(0f, num2);
			this.verticalThrusterForce += num2;
			this.UseThrustEnergy(ref this.verticalThrusterForce, 0.016666666666666666);
			// A ±10% sine factor on elapsed time varies the thrust over time.
			float num3 = (float)(Math.Sin(GlobalObject.timeSinceStart * 2.0) * 0.10000000149011612 + 1.0);
			if (Mathf.Abs(this.verticalThrusterForce) > 0.001f)
			{
				this.controller.AddLocalForce(normalized * (this.verticalThrusterForce * num3));
			}
			this.UpdateJump();
			// softLandingRecover is squared and scales the 0.055 blend rate, so both velocities
			// follow their targets more slowly while it is low.
			float num4 = this.controller.softLandingRecover;
			num4 *= num4;
			float num5 = 0.055f * num4;
			float walkSpeed = this.player.mecha.walkSpeed;
			OrderNode currentOrder = this.player.currentOrder;
			if (currentOrder != null && !currentOrder.targetReached)
			{
				// The direction toward the order target is projected onto the tangent plane before
				// steering toward it at walk speed.
				Vector3 normalized3 = Vector3.Cross(normalized, currentOrder.target - this.player.position).normalized;
				Vector3 normalized4 = Vector3.Cross(normalized3, normalized).normalized;
				this.rtsVelocity = Vector3.Slerp(this.rtsVelocity, normalized4 * walkSpeed, num5);
			}
			else
			{
				// With no active order, the order velocity decays by 6 times walkSpeed per second.
				this.rtsVelocity = Vector3.MoveTowards(this.rtsVelocity, Vector3.zero, fixedDeltaTime * 6f * walkSpeed);
			}
			if (this.navigation.navigating)
			{
				bool flag = false;
				this.navigation.DetermineLowVelocity(walkSpeed, num5, ref this.moveVelocity, ref flag);
				if (flag)
				{
					this.SwitchToFly();
				}
			}
			else
			{
				// Ordinary input steering is used only when navigation is not driving
				// moveVelocity.
				this.moveVelocity = Vector3.Slerp(this.moveVelocity, a2 * walkSpeed, num5);
			}
			Vector3 vel = this.moveVelocity + this.rtsVelocity;
			// The combined speed is capped at walkSpeed only once recovery squared exceeds 0.9.
			if (num4 > 0.9)
			{
				vel = Vector3.ClampMagnitude(vel, walkSpeed);
			}
			this.UseDriftEnergy(ref vel, (double)(this.mecha.walkPower * fixedDeltaTime * this.controller.softLandingRecover));
			// The radial component is removed so the horizontal velocity stays tangent; vertical
			// speed is handled separately below.
			Vector3 a3 = Vector3.Dot(vel, normalized) * normalized;
			vel -= a3;
			float num6 = this.controller.vertSpeed;
			float num7 = 0.6f;
			float num8 = 1f;
			// Damping starts at 0.95 and falls to 0.8 as the altitude error grows. It fades in
			// with thrust, and for downward speed it also needs core energy above 5000, reaching
			// full effect at 15000.
			num7 = Mathf.Lerp(0.95f, 0.8f, Mathf.Abs(num) * 0.3f);
			num8 = num7;
			num7 = Mathf.Lerp(1f, num7, Mathf.Clamp01(this.verticalThrusterForce));
			num8 = Mathf.Lerp(1f, num8, Mathf.Clamp01(this.verticalThrusterForce) * Mathf.Clamp01((float)(this.mecha.coreEnergy - 5000.0) * 0.0001f));
			if (num6 > 0f)
			{
				num6 *= num7;
			}
			else if (num6 < 0f)
			{
				num6 *= num8;
			}
			this.controller.velocity = num6 * normalized + vel;
			if (a2.sqrMagnitude > 0.25f)
			{
				this.controller.turning_raw = Vector3.SignedAngle(vel, a2, normalized);
			}
			else
			{
				this.controller.turning_raw = 0f;
			}
			// Below 10000 core energy, drifting gives way to Walk for this frame.
			if (this.mecha.coreEnergy < 10000.0)
			{
				this.controller.movementStateInFrame = EMovementState.Walk;
			}
			this.controller.actionWalk.rtsVelocity = this.rtsVelocity;
			this.controller.actionWalk.moveVelocity = this.moveVelocity;
			this.controller.actionFly.rtsVelocity = this.rtsVelocity;
			this.controller.actionFly.moveVelocity = this.moveVelocity;
		}
		this.DetermineDrift();
	}

	private void DetermineDrift()
	{
		PlanetData planetData = this.player.planetData;
		bool flag = false;
		if (planetData != null)
		{
			float realRadius = planetData.realRadius;
			this.currentAltitude = Mathf.Max(this.player.position.magnitude, realRadius * 0.9f) - realRadius;
			Vector3 a = this.player.position.normalized;
			Vector3 origin = this.player.position + a * 10f;
			Vector3 direction = -a;
			float num = 0f;
			float num2 = 0f;
			bool flag2 = false;
			RaycastHit raycastHit;
			float num3 = 0f;
			// Both rays start 10 above the player and point down with a 30 reach, using masks 8704
			// and 16. A miss on either rules out drift.
			if (Physics.Raycast(new Ray(origin, direction), out raycastHit, 30f, 8704, QueryTriggerInteraction.Collide))
			{
				num = raycastHit.distance;
				num3 = raycastHit.point.magnitude - planetData.realRadius;
			}
			else
			{
				flag2 = true;
			}
			if (Physics.Raycast(new Ray(origin, direction), out raycastHit, 30f, 16, QueryTriggerInteraction.Collide))
			{
				num2 = raycastHit.distance;
			}
			else
			{
				flag2 = true;
			}
			this.inWater = false;
			float num4 = 0f;
			if (planetData != null)
			{
				num4 = planetData.waterHeight;
			}
			if (!flag2 && this.currentAltitude > -2.3f + num4)
			{
				// The gap between the two hit distances decides the state: over 0.7 with altitude
				// below −0.6 sets inWater, and over 0.4 (or a first hit more than 0.8 below the
				// radius) allows drift below Fly.
				if (num - num2 > 0.7f && this.currentAltitude < -0.6f)
				{
					this.inWater = true;
				}
				if (this.player.movementState < EMovementState.Fly)
				{
					if (num - num2 > 0.4f)
					{
						flag = true;
					}
					else if (num3 < -0.8f)
					{
						flag = true;
					}
					else
					{
						flag = false;
					}
				}
			}
			else
			{
				flag = false;
			}
		}
		if (this.player.movementState == EMovementState.Walk || this.player.movementState == EMovementState.Drift)
		{
			// Entering Drift needs more than 500000 core energy and more than 2 seconds of game
			// time.
			if (flag && this.player.movementState != EMovementState.Drift && this.mecha.coreEnergy > 500000.0 && GameMain.gameTime > 2.0)
			{
				this.controller.movementStateInFrame = EMovementState.Drift;
				this.driftDownPrepareTime = 0f;
			}
			if (this.player.movementState == EMovementState.Drift)
			{
				// While drift still holds, the timer is capped at 0.3. Once it no longer holds,
				// about 30 more ticks are needed to pass 0.8 before returning to Walk.
				this.driftDownPrepareTime += 0.01666667f;
				if (flag && this.driftDownPrepareTime > 0.3f)
				{
					this.driftDownPrepareTime = 0.3f;
				}
			}
			if (!flag && this.driftDownPrepareTime > 0.8f)
			{
				this.controller.movementStateInFrame = EMovementState.Walk;
				this.driftDownPrepareTime = 0f;
			}
		}
		else
		{
			this.driftDownPrepareTime = 0f;
		}
	}

	public void UpdateJump()
	{
		// Jump input switches to Fly unless a build command blocks movement.
		if (this.controller.cmd.type == ECommand.Build && !VFInput._godModeMechaMove && !PlayerController.operationWhenBuild)
		{
			return;
		}
		if (this.controller.input0.z > 0f)
		{
			this.SwitchToFly();
		}
	}

	public void SwitchToFly()
	{
		// Needs thrusterLevel of at least 1; otherwise this does nothing.
		if (this.mecha.thrusterLevel < 1)
		{
			return;
		}
		this.controller.movementStateInFrame = EMovementState.Fly;
		this.controller.actionFly.ResetFlyState();
		VFAudio.Create("fly-start", this.controller.transform, Vector3.zero, true, 0, -1, -1L);
	}

	public void UseDriftEnergy(ref Vector3 vel, double energy)
	{
		// Cost scales with speed over walkSpeed, with max(1, speed/6), and with the share of
		// motion coming from orders or input. For example, speed 12 and walkSpeed 6 quadruple it.
		// If under 99% of the energy is delivered, speed is capped at 1.6.
		float a = vel.magnitude;
		float walkSpeed = this.player.mecha.walkSpeed;
		double reactorPowerConsRatio = this.player.mecha.reactorPowerConsRatio;
		float num = Mathf.Max(1f, a / 6f);
		float num2 = Mathf.Clamp01(Mathf.Max(this.rtsVelocity.magnitude / a, this.controller.input0.magnitude));
		float num3 = a / walkSpeed;
		energy = energy * (double)num3 * (double)num * (double)num2;
		energy *= reactorPowerConsRatio;
		if (num3 > 0f)
		{
			this.mecha.MarkEnergyChange(3, -energy);
		}
		if (this.mecha.UseEnergy(energy) < 0.99f)
		{
			vel = Vector3.ClampMagnitude(vel, 1.6f);
		}
	}

	public void UseThrustEnergy(ref float force, double dt)
	{
		// Energy is queried first. If no more than 20% of the request is available, force drops to
		// 0; otherwise the energy is spent and force is scaled by the fraction delivered.
		float num = 1f;
		double reactorPowerConsRatio = this.player.mecha.reactorPowerConsRatio;
		double num2 = this.mecha.thrustPowerPerAcc * reactorPowerConsRatio * dt * (double)Mathf.Abs(force);
		double num3;
		this.mecha.QueryEnergy(num2, out num3, out num);
		if (num > 0.2f)
		{
			if (num2 > 0.0)
			{
				this.mecha.MarkEnergyChange(4, -num2);
			}
			num = this.mecha.UseEnergy(num2);
			force *= num;
			return;
		}
		force = 0f;
	}

	public Mecha mecha;

	public Transform model;

	public PlayerNavigation navigation;

	/// <summary>
	/// Time spent in Drift, used to delay the switch back to Walk.
	/// </summary>
	public float driftDownPrepareTime;

	public float verticalThrusterForce;

	public float targetAltitude;

	public float currentAltitude;

	public bool inWater;

	public Vector3 rtsVelocity = Vector3.zero;

	public Vector3 moveVelocity = Vector3.zero;
}
