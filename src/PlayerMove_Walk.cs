/*
 * Runs the player's walking movement on a planet each game tick, using a fixed step of 1/60 s.
 * GameTick first calls AlwaysUpdate to refresh ground contact and timers. It then builds a
 * direction along the surface from the camera and the input, mixes it with a velocity toward any
 * open order target, charges walk energy, and writes the vertical plus surface velocity to the
 * controller. UpdateJump starts jumps or hands off to flying. A jump's upward push comes only
 * after a delay of a set number of ticks, and only if jump energy is paid.
 */
using UnityEngine;

public class PlayerMove_Walk : PlayerAction
{
	public Mecha mecha;

	public Transform model;

	public Vector3 rtsVelocity = Vector3.zero;

	public Vector3 moveVelocity = Vector3.zero;

	public int jumpDelay = 10;

	public int jumpDelayTick = -1;

	public PlayerNavigation navigation;

	public bool isGrounded;

	public float jumpCoolTime;

	public float jumpedTime;

	public float jumpingVertSpeed;

	public float jumpStartVertSpeed;

	public float groundedTime;

	public float groundDist;

	public float flyUpChance;

	public override void Init(Player _player)
	{
		base.Init(_player);
		mecha = controller.mecha;
		model = controller.model;
		navigation = player.navigation;
		jumpStartVertSpeed = mecha.jumpSpeed;
	}

	public override void Free()
	{
		base.Free();
	}

	public override void GameTick(long timei)
	{
		float dt = 0.016666668f;
		AlwaysUpdate(dt);
		// AlwaysUpdate runs in every movement state, but the rest of the tick runs only in state
		// 0.
		if (player.movementState != 0)
		{
			return;
		}
		// Crossing the planet's up direction with the camera's forward gives a right axis.
		// Crossing that right axis with up gives a forward axis lying flat on the surface. Input y
		// moves along forward and input x along right.
		Vector3 vector = controller.mainCamera.transform.forward;
		Vector3 normalized = player.position.normalized;
		vector = Vector3.Cross(normalized, vector);
		Vector3 normalized2 = vector.normalized;
		vector = Vector3.Cross(normalized2, normalized);
		Vector3 vector2 = vector * controller.input0.y + normalized2 * controller.input0.x;
		bool num = UpdateJump();
		// While building, or while navigation steers, player input is cleared and any jump is
		// cancelled.
		if ((controller.cmd.type == ECommand.Build && !VFInput._godModeMechaMove && !PlayerController.operationWhenBuild) || navigation.navigating)
		{
			vector2 = Vector3.zero;
			num = false;
		}
		if (controller.actionBuild.blueprintMode != EBlueprintMode.None && !VFInput._godModeMechaMove)
		{
			vector2 = Vector3.zero;
			num = false;
		}
		// Squaring the recovery value slows blending after a soft landing. For example, a recovery
		// of 0.5 gives t = 0.2 × 0.25 = 0.05.
		float num2 = controller.softLandingRecover;
		num2 *= num2;
		float t = 0.2f * num2;
		float num3 = player.mecha.walkSpeed;
		if (controller.overridePlayerSpeed > 0.01f)
		{
			num3 = controller.overridePlayerSpeed;
		}
		OrderNode currentOrder = player.currentOrder;
		if (currentOrder != null && !currentOrder.targetReached)
		{
			// The direction to the target is flattened onto the surface, the same way as the
			// camera direction.
			Vector3 vector3 = currentOrder.target - player.position;
			vector = Vector3.Cross(normalized, vector3);
			vector = Vector3.Cross(vector.normalized, normalized);
			vector3 = vector.normalized;
			rtsVelocity = Vector3.Slerp(rtsVelocity, vector3 * num3, t);
		}
		else
		{
			// With no open order, this velocity shrinks by 6 × speed per second until it reaches
			// zero.
			rtsVelocity = Vector3.MoveTowards(rtsVelocity, Vector3.zero, dt * 6f * num3);
		}
		if (navigation.navigating)
		{
			bool lowVelocity = false;
			navigation.DetermineLowVelocity(num3, t, ref moveVelocity, ref lowVelocity);
			if (lowVelocity)
			{
				SwitchToFly();
			}
		}
		else
		{
			moveVelocity = Vector3.Slerp(moveVelocity, vector2 * num3, t);
		}
		Vector3 vector4 = moveVelocity + rtsVelocity;
		// Total speed is capped at walking speed only when the squared recovery is above 0.9,
		// which means recovery is above about 0.95.
		if (num2 > 0.9)
		{
			vector4 = Vector3.ClampMagnitude(vector4, num3);
		}
		UseWalkEnergy(ref vector4, mecha.walkPower * dt * controller.softLandingRecover);
		// The part pointing away from the planet is removed here. Vertical speed is handled on its
		// own through num4.
		Vector3 normal = Vector3.Dot(vector4, normalized) * normalized;
		vector4 -= normal;
		float num4 = controller.vertSpeed;
		float num5 = 0.8f;
		float num6 = 1f;
		// Upward speed is scaled by a factor that goes from 1 right after a jump down to 0.8 once
		// a second has passed. Downward speed is left as it is.
		num5 = Mathf.Lerp(1f, num5, Mathf.Clamp01(jumpedTime * 1f));
		if (num4 > 0f)
		{
			num4 *= num5;
		}
		else if (num4 < 0f)
		{
			num4 *= num6;
		}
		if (num)
		{
			// A jump sets up a delay of jumpDelay ticks (10 by default). During the delay the
			// player counts as not grounded.
			jumpDelayTick = jumpDelay;
			jumpStartVertSpeed = mecha.jumpSpeed;
			jumpingVertSpeed = 0f;
		}
		if (jumpDelayTick > 0)
		{
			isGrounded = false;
			jumpDelayTick--;
			jumpStartVertSpeed = mecha.jumpSpeed;
			jumpingVertSpeed = 0f;
			if (jumpDelayTick == 0 && UseJumpEnergy())
			{
				// The step ratio is capped at 1. For example, with a fixed step of 0.02 s the
				// ratio is about 0.833, its cube root is about 0.94, and the push is about 0.94 ×
				// jumpSpeed.
				float num7 = Mathf.Clamp(dt / (Time.fixedDeltaTime + 1E-05f), 0.16f, 6f);
				if (num7 > 1f)
				{
					num7 = 1f;
				}
				num4 += mecha.jumpSpeed * Mathf.Pow(num7, 0.3333f);
				jumpingVertSpeed = (jumpStartVertSpeed = num4);
			}
		}
		// The rigid body is put to sleep only when the player is grounded, almost still, and
		// giving no input.
		if (isGrounded && vector4.sqrMagnitude < 0.005f && controller.input0.sqrMagnitude == 0f)
		{
			controller.SleepRigidBody();
		}
		controller.velocity = num4 * normalized + vector4;
		// A turning angle is set only when the input length is over 0.5.
		if (vector2.sqrMagnitude > 0.25f)
		{
			controller.turning_raw = Vector3.SignedAngle(vector4, vector2, normalized);
		}
		else
		{
			controller.turning_raw = 0f;
		}
		controller.actionDrift.rtsVelocity = rtsVelocity;
		controller.actionDrift.moveVelocity = moveVelocity;
		controller.actionFly.rtsVelocity = rtsVelocity;
		controller.actionFly.moveVelocity = moveVelocity;
	}

	/// <summary>
	/// Checks for ground with a sphere of radius 0.35 placed 0.15 above the player. If nothing
	/// touches it, a sphere cast down to 20 units measures groundDist. Away from a planet,
	/// groundDist is 1000. Cooldowns count down and stop at 0. On the first game tick, the timers
	/// start at 2.
	/// </summary>
	public void AlwaysUpdate(float dt)
	{
		Vector3 normalized = player.position.normalized;
		Vector3 origin = player.position + normalized * 0.15f;
		float radius = 0.35f;
		if (GameMain.localPlanet != null)
		{
			if (Physics.CheckSphere(origin, radius, 15873))
			{
				isGrounded = true;
				groundDist = 0f;
			}
			else
			{
				isGrounded = false;
				if (Physics.SphereCast(new Ray(player.position + normalized * radius, -normalized), radius, out var hitInfo, 20f, 15873))
				{
					groundDist = hitInfo.distance;
				}
				else
				{
					groundDist = 20f;
				}
			}
		}
		else
		{
			isGrounded = false;
			groundDist = 1000f;
		}
		jumpingVertSpeed = controller.vertSpeed;
		if (player.movementState != 0)
		{
			isGrounded = false;
		}
		if (jumpCoolTime > 0f)
		{
			jumpCoolTime -= dt;
			if (jumpCoolTime < 0f)
			{
				jumpCoolTime = 0f;
			}
		}
		if (flyUpChance > 0f)
		{
			flyUpChance -= dt;
			if (flyUpChance < 0f)
			{
				flyUpChance = 0f;
			}
		}
		if (isGrounded)
		{
			if (GameMain.onceGameTick <= 1)
			{
				groundedTime = 2f;
				jumpedTime = 2f;
			}
			groundedTime += dt;
		}
		else
		{
			if (GameMain.onceGameTick <= 1)
			{
				jumpedTime = 2f;
			}
			groundedTime = 0f;
		}
		jumpedTime += dt;
	}

	public bool UpdateJump()
	{
		bool result = false;
		if (controller.cmd.type == ECommand.Build && !VFInput._godModeMechaMove && !PlayerController.operationWhenBuild)
		{
			return result;
		}
		// If a jump with thrusters happened within the last 0.8 s, a second jump input switches to
		// flying instead of jumping again.
		if (controller.input0.z > 0f)
		{
			if (flyUpChance > 0f)
			{
				flyUpChance = 0f;
				SwitchToFly();
			}
			else if (isGrounded && jumpCoolTime == 0f)
			{
				result = true;
				jumpCoolTime = 0.3f;
				jumpedTime = 0f;
				if (mecha.thrusterLevel >= 1)
				{
					flyUpChance = 0.8f;
				}
			}
		}
		return result;
	}

	public void SwitchToFly()
	{
		if (mecha.thrusterLevel >= 1)
		{
			controller.movementStateInFrame = EMovementState.Fly;
			controller.actionFly.ResetFlyState();
			VFAudio.Create("fly-start", controller.transform, Vector3.zero, true, 0, -1, -1L);
		}
	}

	public void UseWalkEnergy(ref Vector3 vel, double energy)
	{
		// Energy grows with speed / walkSpeed, and by a further speed / 6 when speed is above 6.
		// For example, speed 12 with walkSpeed 8 costs 1.5 × 2 = 3 times the base amount. If under
		// 0.99 of the energy is supplied, speed is capped at 2.
		float num = vel.magnitude;
		float walkSpeed = player.mecha.walkSpeed;
		double reactorPowerConsRatio = player.mecha.reactorPowerConsRatio;
		float num2 = Mathf.Max(1f, num / 6f);
		float num3 = 1f;
		float num4 = num / walkSpeed;
		energy = energy * (double)num4 * (double)num2 * (double)num3;
		energy *= reactorPowerConsRatio;
		if (num4 > 0f)
		{
			mecha.MarkEnergyChange(3, -energy);
		}
		if (mecha.UseEnergy(energy) < 0.99f)
		{
			vel = Vector3.ClampMagnitude(vel, 2f);
		}
	}

	public bool UseJumpEnergy()
	{
		double consumption;
		float num;
		mecha.QueryEnergy(mecha.jumpEnergy * mecha.reactorPowerConsRatio, out consumption, out num);
		// Energy is taken only when the query reports the whole amount is available.
		if (num == 1f)
		{
			mecha.MarkEnergyChange(3, -consumption);
			mecha.UseEnergy(consumption);
			return true;
		}
		return false;
	}
}
