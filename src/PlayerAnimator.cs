/*
 * Drives the player's legacy Animation component from movement data in PlayerController and its
 * walk action, and feeds a camera shake offset to GameCamera. Each Update first picks idle and
 * sail variants, then eases blend weights for movement state, turn direction, jumping and mining,
 * and finally writes weight, speed, enabled and normalizedTime onto the cached AnimationStates.
 * The Calculate steps fill fields that the Animate steps read, so their order in Update matters.
 * LateUpdate runs after animation sampling and turns the camera bone's pose into a camera position
 * and rotation offset. Init must be called before the first Update, because Update reads
 * controller references that only Init assigns.
 */
using System;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
	/// <summary>
	/// Global multiplier shared by every instance; LateUpdate multiplies it into both the position
	/// and rotation shake.
	/// </summary>
	public static float cameraShake = 1f;

	public Player player;

	public Rigidbody rigid;

	public Animation anim;

	public Transform bipBone;

	public Transform motorBone;

	public Transform cameraBone;

	public Transform skillTargetBone;

	public Transform skillLeftTurretBone;

	public Transform skillRightTurretBone;

	public Transform skillLeftTurretYawBone;

	public Transform skillRightTurretYawBone;

	public Transform skillLeftTurretPitchBone;

	public Transform skillRightTurretPitchBone;

	public Transform skillTargetCapsuleA;

	public Transform skillTargetCapsuleB;

	public string[] idle_names = new string[] { "idle" };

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

	public string[] sail_names = new string[] { "sail" };

	public string[] mining_names = new string[] { "mining-0" };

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

	public AnimationCurve cameraShakePosDistCurve;

	public AnimationCurve cameraShakeRotDistCurve;

	[Header("动画参数配置")]
	public AnimationCurve normalizedRunSpeedCurve = AnimationCurve.Linear(6f, 5.4f, 16f, 10f);

	/// <summary>
	/// Share of the run blend given to run_slow, with run_fast taking the rest; by default speed 6
	/// or less is all slow and speed 16 or more is all fast.
	/// </summary>
	public AnimationCurve runSlowWeightCurve = AnimationCurve.Linear(6f, 1f, 16f, 0f);

	/// <summary>
	/// Run pose held while standing still; every other whole second of game time the pose half a
	/// cycle later is used instead.
	/// </summary>
	public float zeroRunNormalizedTime = 0.4f;

	public float jumpRunNormalizedTime = 0.4f;

	public float minTurningAngle = 0.05f;

	public float maxTurningAngle = 0.45f;

	/// <summary>
	/// With the default length 2 and both expect speeds 2, jump normalized time advances one unit
	/// per second of jumpedTime or groundedTime.
	/// </summary>
	public float jumpAnimLength = 2f;

	public float jumpTakeoffExpectSpeed = 2f;

	public float jumpLandExpectSpeed = 2f;

	/// <summary>
	/// Takeoff, apex and landing points on the jump clip's normalized timeline, which
	/// CalculateJumpWeights moves between.
	/// </summary>
	public float jumpTakeoffNT = 0.2f;

	public float jumpMaxNT = 0.5f;

	public float jumpLandNT = 0.8f;

	public float jumpLRDetermine = 0.2f;

	public float cameraShakeCoef = 1f;

	private AnimationState SetAnimationState(string _name, int _layer, float _speed = 1f, float _weight = 0f)
	{
		// Throws through the indexer result if the clip name is missing from the Animation
		// component.
		AnimationState animationState = anim[_name];
		animationState.layer = _layer;
		animationState.speed = _speed;
		animationState.weight = _weight;
		return animationState;
	}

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

	[NonSerialized]
	private PlayerController controller;

	[NonSerialized]
	private PlayerMove_Walk actionWalk;

	[NonSerialized]
	private PlayerMove_Drift actionDrift;

	[NonSerialized]
	private PlayerMove_Fly actionFly;

	[NonSerialized]
	private PlayerMove_Sail actionSail;

	[Header("实时数据")]
	public float runWeight;

	public float driftWeight;

	public float flyWeight;

	public float sailWeight;

	public float jumpWeight;

	public float jumpNormalizedTime;

	public int idleAnimIndex;

	public int sailAnimIndex;

	/// <summary>
	/// Per-variant crossfade weights for the sail clips, sized to sails.Length in Start and eased
	/// toward sailAnimIndex.
	/// </summary>
	private float[] sailAnimWeights;

	public float miningWeight;

	public int miningAnimIndex;

	[Header("调试数据")]
	public EMovementState movementState;

	[Range(0f, 1f)]
	public float zeroWeight;

	[Range(0f, 1f)]
	public float forwardWeight;

	[Range(0f, 1f)]
	public float leftWeight;

	[Range(0f, 1f)]
	public float rightWeight;

	public float idleTime;

	public int idleSeconds;

	public int lastIdleAnimSecond;

	public float horzSpeed;

	public float turning;

	public bool isGrounded;

	public float jumpedTime;

	public float groundedTime;

	public float jumpingRise;

	public float jumpingDrop;

	public float jumpingMaxHeight;

	public float fallingCounter;

	/// <summary>
	/// Update reads these references every frame, so this has to run before the component's first
	/// Update.
	/// </summary>
	public void Init()
	{
		this.controller = this.player.controller;
		this.actionWalk = this.controller.actionWalk;
		this.actionDrift = this.controller.actionDrift;
		this.actionFly = this.controller.actionFly;
		this.actionSail = this.controller.actionSail;
	}

	private void Start()
	{
		// Layers run from idle 0 up to mining 6; the legacy Animation system hands out blend
		// weight to higher layers first. Run and jump start at speed 0 because their playback
		// position is set by hand rather than played over time.
		this.idles = this.SetAnimationStates(this.idle_names, 0, 1f, 0f);
		this.run_slow = this.SetAnimationState(this.run_slow_name, 1, 0f, 0f);
		this.run_fast = this.SetAnimationState(this.run_fast_name, 1, 0f, 0f);
		this.jump_0 = this.SetAnimationState(this.jump_0_name, 2, 0f, 0f);
		this.jump_l = this.SetAnimationState(this.jump_l_name, 2, 0f, 0f);
		this.jump_r = this.SetAnimationState(this.jump_r_name, 2, 0f, 0f);
		this.drift_0 = this.SetAnimationState(this.drift_0_name, 3, 1f, 0f);
		this.drift_f = this.SetAnimationState(this.drift_f_name, 3, 1f, 0f);
		this.drift_l = this.SetAnimationState(this.drift_l_name, 3, 1f, 0f);
		this.drift_r = this.SetAnimationState(this.drift_r_name, 3, 1f, 0f);
		this.fly_0 = this.SetAnimationState(this.fly_0_name, 4, 1f, 0f);
		this.fly_f = this.SetAnimationState(this.fly_f_name, 4, 1f, 0f);
		this.fly_l = this.SetAnimationState(this.fly_l_name, 4, 1f, 0f);
		this.fly_r = this.SetAnimationState(this.fly_r_name, 4, 1f, 0f);
		this.sails = this.SetAnimationStates(this.sail_names, 5, 1f, 0f);
		this.minings = this.SetAnimationStates(this.mining_names, 6, 1f, 0f);
		this.idleAnimIndex = 0;
		// Start with the base idle fully weighted so the character is never left unposed before
		// the first blend.
		if (this.idles.Length != 0)
		{
			this.idles[0].weight = 1f;
		}
		this.sailAnimIndex = 0;
		this.sailAnimWeights = new float[this.sails.Length];
		for (int i = 0; i < this.sails.Length; i++)
		{
			this.sailAnimWeights[i] = ((i == this.sailAnimIndex) ? 1f : 0f);
		}
		this.miningAnimIndex = 0;
	}

	public void Refresh()
	{
		// Lets other code force an animation step outside Unity's own Update, but only while the
		// component is active.
		if (base.isActiveAndEnabled)
		{
			this.Update();
		}
	}

	private void OnDestroy()
	{
		// Clears the last shake offset so the camera does not keep it after this animator is gone.
		if (GameCamera.instance != null)
		{
			GameCamera.instance.animationOffset = Vector3.zero;
		}
	}

	private void Update()
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Player);
		if (!this.GamePauseLogic())
		{
			float deltaTime = Time.deltaTime;
			this.DetermineIdleAnims(deltaTime);
			this.DetermineSailAnims(deltaTime);
			this.CalculateMovementStateWeights(deltaTime);
			this.CalculateDirectionWeights(deltaTime);
			this.CalculateJumpWeights(deltaTime);
			this.CalculateSkillWeights(deltaTime);
			this.AnimateIdleState(deltaTime);
			this.AnimateRunState(deltaTime);
			this.AnimateDriftState(deltaTime);
			this.AnimateFlyState(deltaTime);
			this.AnimateSailState(deltaTime);
			this.AnimateJumpState(deltaTime);
			this.AnimateSkills(deltaTime);
			PerformanceMonitor.EndSample(ECpuWorkEntry.Player);
		}
	}

	private void LateUpdate()
	{
		// Removes the motor bone's sampled translation from the bip bone, so the motor bone moves
		// the body only by what is applied elsewhere.
		this.bipBone.localPosition = this.bipBone.localPosition - this.motorBone.localPosition;
		// Shake factor is 0 while the camera target is locked, and also during a Build command
		// unless operationWhenBuild is set.
		float num = controller.cameraTargetLock ? 0 : 1;
		if (!PlayerController.operationWhenBuild && controller.cmd.type == ECommand.Build)
		{
			num = 0;
		}
		float num2 = GameCamera.instance.generalDist;
		// Position and rotation shake are each scaled by the per-instance and global coefficients
		// and by a curve over current camera distance.
		float num3 = num * cameraShakeCoef * cameraShake * cameraShakePosDistCurve.Evaluate(num2);
		float num4 = num * cameraShakeCoef * cameraShake * cameraShakeRotDistCurve.Evaluate(num2);
		GameCamera.instance.animationOffset = cameraBone.localPosition * num3;
		// The bone's rotation is split into angle and axis so the angle alone can be scaled;
		// factor 0.5 turns a 10 degree bone rotation into 5 degrees about the same axis.
		this.cameraBone.localRotation.ToAngleAxis(out var angle, out var axis);
		GameCamera.instance.animationRotation = Quaternion.AngleAxis(angle * num4, axis);
	}

	private bool GamePauseLogic()
	{
		if (GameMain.isPaused || GameMain.isFullscreenPaused || !player.isAlive)
		{
			// Freezes every state by zeroing its speed; the Animate methods write speeds again
			// each frame, so play resumes once the pause ends.
			this.PauseAllAnimations();
			motorBone.localPosition = Vector3.zero;
			return true;
		}
		return false;
	}

	private void PauseAllAnimations()
	{
		AnimationState[] array = this.idles;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].speed = 0f;
		}
		this.run_slow.speed = 0f;
		this.run_fast.speed = 0f;
		this.jump_0.speed = 0f;
		this.jump_l.speed = 0f;
		this.jump_r.speed = 0f;
		this.drift_0.speed = 0f;
		this.drift_f.speed = 0f;
		this.drift_l.speed = 0f;
		this.drift_r.speed = 0f;
		this.fly_0.speed = 0f;
		this.fly_f.speed = 0f;
		this.fly_l.speed = 0f;
		this.fly_r.speed = 0f;
		AnimationState[] array2 = this.sails;
		for (int i = 0; i < array2.Length; i++)
		{
			array2[i].speed = 0f;
		}
		AnimationState[] array3 = this.minings;
		for (int i = 0; i < array3.Length; i++)
		{
			array3[i].speed = 0f;
		}
	}

	private void DetermineIdleAnims(float dt)
	{
		// Idle variants are allowed only when both inputs are near zero (length under 0.5), the
		// player is grounded and walking, not jumping or drifting, and has no current order.
		bool flag = this.controller.input0.sqrMagnitude < 0.25f && this.controller.input1.sqrMagnitude < 0.25f && this.isGrounded && this.movementState == EMovementState.Walk && this.jumpWeight < 0.001f && this.driftWeight < 0.001f;
		if (this.player.orders.currentOrder != null)
		{
			flag = false;
		}
		if (flag)
		{
			// Time is counted only while the base idle plays, so a variant that is still playing
			// does not move the idle clock.
			if (this.idleAnimIndex == 0)
			{
				this.idleTime += dt;
				if (this.idleTime > 1f)
				{
					this.idleSeconds++;
					this.idleTime -= 1f;
					// Caps the carry-over after a large frame step so at most one second is
					// counted per frame.
					if (this.idleTime > 1f)
					{
						this.idleTime = 0.999f;
					}
					// From the third idle second on, when no variant has played yet or more than 6
					// seconds have passed since the last one, there is a 30% chance each second to
					// start one.
					if (this.idles.Length > 1 && this.idleSeconds >= 3 && (this.idleSeconds - this.lastIdleAnimSecond > 6 || this.lastIdleAnimSecond == 0) && UnityEngine.Random.value < 0.3)
					{
						// Longer idling opens up more variants: at 3 to 9 seconds num is 0 so
						// variant 1 is picked; at 25 seconds with 4 idles, num is 2 and variants 1
						// or 2 can be picked.
						int num = this.idleSeconds / 10;
						if (num > this.idles.Length - 1)
						{
							num = this.idles.Length - 1;
						}
						this.idleAnimIndex = (int)(UnityEngine.Random.value * (float)num) + 1;
						this.lastIdleAnimSecond = this.idleSeconds;
					}
				}
			}
			return;
		}
		// Any activity resets the idle clock and returns to the base idle.
		this.idleTime = 0f;
		this.idleSeconds = 0;
		this.idleAnimIndex = 0;
		this.lastIdleAnimSecond = 0;
	}

	private void DetermineSailAnims(float dt)
	{
		if (this.movementState == EMovementState.Sail)
		{
			this.sailAnimIndex = 0;
			if (GameMain.gameScenario != null)
			{
				CosmicMessageSimulator[] messageSimulators = GameMain.gameScenario.cosmicMessageManager.messageSimulators;
				// Starts at index 1, so the first simulator entry is never checked.
				for (int i = 1; i < messageSimulators.Length; i++)
				{
					CosmicMessageSimulator cosmicMessageSimulator = messageSimulators[i];
					if (!(cosmicMessageSimulator == null) && cosmicMessageSimulator.messageData.doodadProtoId == 1)
					{
						// Direction from a point 0.92 units ahead along the player's local z axis
						// to the message position.
						VectorLF3 dir = cosmicMessageSimulator.messageData.uPosition - (player.uPosition + Maths.QRotateLF(player.uRotation, new VectorLF3(0.0, 0.0, 0.92)));
						double magnitude = dir.magnitude;
						VectorLF3 normalized = dir.normalized;
						VectorLF3 normalized2 = player.uVelocity.normalized;
						double dot = VectorLF3.Dot(normalized, normalized2);
						// Cosine of the half-angle of a cone toward a sphere of radius 25 around
						// the target; at distance 50 it is about 0.866, a 30 degree cone, and at
						// 25 or closer it is 0, so any forward direction counts.
						double num = Math.Sqrt(Math.Max(0.0, magnitude * magnitude - 625.0)) / magnitude;
						double num2 = Math.Abs(VectorLF3.Dot(normalized, Maths.Up(player.uRotation)));
						// Needs the target within 100 units, the velocity pointing into that cone,
						// and the target not too far above or below the player's up axis; the
						// first match sets a left or right variant and ends the search.
						if (magnitude <= 100.0 && dot >= num && num2 < 0.5)
						{
							if (VectorLF3.Dot(normalized, Maths.Right(player.uRotation)) < 0.0)
							{
								this.sailAnimIndex = 1;
							}
							else
							{
								this.sailAnimIndex = 2;
							}
							break;
						}
					}
				}
			}
			// Warping overrides any target-based choice; an index with no matching sail clip lets
			// all sail variant weights fade to zero.
			if (player.warping)
			{
				this.sailAnimIndex = 3;
			}
		}
	}

	private void CalculateMovementStateWeights(float dt)
	{
		this.movementState = this.player.movementState;
		this.horzSpeed = this.controller.horzSpeed;
		float num = ((this.horzSpeed > 0.15f) ? 1f : 0f);
		// Ordinal thresholds make the targets cumulative: ordinal 3 sets drift, fly and sail
		// targets to 1, ordinal 1 only drift.
		float num2 = (((int)this.player.movementState >= 1) ? 1f : 0f);
		float num3 = (((int)this.player.movementState >= 2) ? 1f : 0f);
		float num4 = (((int)this.player.movementState >= 3) ? 1f : 0f);
		// Each divisor is the fade time in seconds for a full 0 to 1 change; fly and sail fade in
		// more slowly (0.4 and 0.8 s) than they fade out (0.2 s).
		this.runWeight = Mathf.MoveTowards(this.runWeight, num, dt / 0.22f);
		this.driftWeight = Mathf.MoveTowards(this.driftWeight, num2, dt / 0.2f);
		this.flyWeight = Mathf.MoveTowards(this.flyWeight, num3, dt / ((num3 > 0.5) ? 0.4f : 0.2f));
		this.sailWeight = Mathf.MoveTowards(this.sailWeight, num4, dt / ((num4 > 0.5) ? 0.8f : 0.2f));
		// Snaps weights during the first ticks so the player does not visibly blend in from
		// walking after loading.
		if (GameMain.gameTick < 3)
		{
			this.runWeight = 0f;
			this.driftWeight = num2;
			this.flyWeight = num3;
			this.sailWeight = num4;
		}
		for (int j = 0; j < this.sails.Length; j++)
		{
			this.sailAnimWeights[j] = Mathf.MoveTowards(this.sailAnimWeights[j], (j == this.sailAnimIndex) ? 1f : 0f, dt / 0.6f);
		}
	}

	private void CalculateDirectionWeights(float dt)
	{
		this.turning = this.controller.rolling;
		// Roll maps to left and right weights between minTurningAngle and maxTurningAngle; with
		// the defaults, a roll of 0.25 gives right 0.5, left 0 and forward 0.5.
		this.leftWeight = Mathf.InverseLerp(0f - this.minTurningAngle, 0f - this.maxTurningAngle, this.turning);
		this.rightWeight = Mathf.InverseLerp(this.minTurningAngle, this.maxTurningAngle, this.turning);
		this.forwardWeight = Mathf.Clamp01(1f - this.leftWeight - this.rightWeight);
		// Direction weights fade in with speed, reaching full at 5 while drifting and at 12.5
		// otherwise; the remainder goes to zeroWeight, so the four weights sum to 1.
		float num = Mathf.Clamp01((this.horzSpeed - 0.01f) / ((this.movementState == EMovementState.Drift) ? 5f : 12.5f));
		this.forwardWeight *= num;
		this.leftWeight *= num;
		this.rightWeight *= num;
		this.zeroWeight = 1f - this.forwardWeight - this.leftWeight - this.rightWeight;
	}

	private void CalculateJumpWeights(float dt)
	{
		this.isGrounded = this.actionWalk.isGrounded;
		this.jumpedTime = this.actionWalk.jumpedTime;
		this.groundedTime = this.actionWalk.groundedTime;
		// Counts continuous airborne time so that losing ground contact for a short moment without
		// a jump does not trigger the jump pose.
		this.fallingCounter = ((!this.isGrounded) ? (this.fallingCounter + dt) : 0f);
		bool flag = !this.isGrounded && (this.jumpedTime < 0.8f || this.fallingCounter > 0.08f);
		// Grounded target: the landing pose holds fully for 0.2 s after touchdown and fades out by
		// 0.5 s, scaled down by speed; groundedTime 0.35 with speed 0.4 gives 0.5 times 0.6, which
		// is 0.3.
		float num = Mathf.Clamp01((0.5f - this.groundedTime) / 0.3f) * Mathf.Clamp01(1f - this.horzSpeed);
		// Airborne target is reduced when moving while within 2.5 units of the ground.
		float num2 = Mathf.Clamp01(this.horzSpeed) * Mathf.Clamp01((2.5f - this.actionWalk.groundDist) * 0.6f);
		float b = (flag ? (1f - num2) : num);
		this.jumpWeight = Mathf.MoveTowards(this.jumpWeight, b, dt / 0.4f);
		// Keeps the jump pose off on the first tick.
		if (GameMain.onceGameTick < 1)
		{
			this.jumpWeight = 0f;
		}
		if (this.jumpWeight > 0.001f)
		{
			if (this.jumpingMaxHeight < this.actionWalk.groundDist)
			{
				this.jumpingMaxHeight = this.actionWalk.groundDist;
			}
			// A floor of 5 keeps the drop ratio small for low hops, so short falls do not jump
			// straight to the apex pose.
			if (this.jumpingMaxHeight < 5f)
			{
				this.jumpingMaxHeight = 5f;
			}
			this.jumpingRise = Mathf.Clamp01(this.actionWalk.jumpingVertSpeed / Mathf.Max(this.player.mecha.jumpSpeed, this.actionWalk.jumpStartVertSpeed));
			if (this.actionWalk.jumpingVertSpeed > 0f)
			{
				this.jumpingDrop = 0f;
			}
			else
			{
				this.jumpingDrop = this.actionWalk.groundDist / this.jumpingMaxHeight;
			}
			if (!this.isGrounded)
			{
				// Takeoff phase: time advances linearly from 0 until it reaches jumpTakeoffNT,
				// with the weight pushed toward its target again at a much faster rate.
				if (this.jumpedTime / this.jumpAnimLength * this.jumpTakeoffExpectSpeed < this.jumpTakeoffNT)
				{
					this.jumpNormalizedTime = this.jumpedTime / this.jumpAnimLength * this.jumpTakeoffExpectSpeed;
					this.jumpWeight = Mathf.MoveTowards(this.jumpWeight, b, dt / 0.05f);
				}
				else if (this.jumpingRise > 0f)
				{
					// Rising phase: full upward speed maps to the takeoff point and zero speed to
					// the apex, smoothed by 10% per frame.
					this.jumpNormalizedTime = Mathf.Lerp(this.jumpNormalizedTime, Mathf.Lerp(this.jumpMaxNT, this.jumpTakeoffNT, this.jumpingRise), 0.1f);
				}
				else if (this.jumpingDrop > 0f)
				{
					// Falling phase: height over peak height maps from the apex down to the
					// landing point, smoothed by 30% per frame.
					this.jumpNormalizedTime = Mathf.Lerp(this.jumpNormalizedTime, Mathf.Lerp(this.jumpLandNT, this.jumpMaxNT, this.jumpingDrop), 0.3f);
				}
			}
			else
			{
				// After touchdown, the clip runs on from the landing point and stops at the clip
				// end.
				this.jumpNormalizedTime = Mathf.Clamp(this.jumpLandNT + this.groundedTime / this.jumpAnimLength * this.jumpLandExpectSpeed, this.jumpLandNT, 1f);
				this.jumpWeight = Mathf.MoveTowards(this.jumpWeight, b, dt / 0.2f);
			}
		}
		else
		{
			this.jumpNormalizedTime = 0f;
			// Reset to 1 so the next jump's peak tracking starts from the ground distance, raised
			// to the floor of 5.
			this.jumpingMaxHeight = 1f;
			this.jumpingRise = 0f;
			this.jumpingDrop = 0f;
		}
	}

	private void CalculateSkillWeights(float dt)
	{
		float num = ((this.controller.actionMine.miningId > 0) ? 1f : 0f);
		// Mining blends in over 0.25 s and out over 0.16 s.
		if (this.miningWeight < num)
		{
			this.miningWeight = Mathf.MoveTowards(this.miningWeight, num, dt / 0.25f);
		}
		else if (this.miningWeight > num)
		{
			this.miningWeight = Mathf.MoveTowards(this.miningWeight, num, dt / 0.16f);
		}
	}

	private void AnimateIdleState(float dt)
	{
		for (int i = 0; i < this.idles.Length; i++)
		{
			// Each idle fades toward full weight if selected, else toward zero, over 0.4 s; fully
			// faded states are disabled.
			this.idles[i].weight = Mathf.MoveTowards(this.idles[i].weight, (this.idleAnimIndex == i) ? 1f : 0f, dt / 0.4f);
			this.idles[i].enabled = this.idles[i].weight > 0.001f;
			this.idles[i].speed = 1f;
			if (i > 0)
			{
				if (this.idles[i].enabled)
				{
					this.idles[i].normalizedTime = Mathf.Clamp01(this.idles[i].normalizedTime);
					// A variant plays once: when it reaches its end, control goes back to the base
					// idle, and once hidden it is rewound for next time.
					if (this.idleAnimIndex == i && this.idles[i].normalizedTime > 0.999f)
					{
						this.idleAnimIndex = 0;
					}
				}
				else
				{
					this.idles[i].normalizedTime = 0f;
				}
			}
		}
	}

	private void AnimateRunState(float dt)
	{
		bool flag = this.runWeight > 0.001f;
		// Mid-fall during a jump, the run cycle is frozen on a fixed pose.
		bool flag2 = this.jumpWeight > 0.2f && this.jumpingDrop > 0f;
		float time = this.runSlowWeightCurve.Evaluate(this.horzSpeed);
		float num = 1f - time;
		this.run_slow.weight = Mathf.Clamp01(this.runWeight * time);
		this.run_fast.weight = Mathf.Clamp01(this.runWeight * num);
		this.run_slow.enabled = flag;
		this.run_fast.enabled = flag;
		if (flag && !flag2)
		{
			float num2 = this.normalizedRunSpeedCurve.Evaluate(this.horzSpeed) + 0.0001f;
			// Playback rate follows actual speed over the curve's reference speed, clamped to 0.2
			// to 3; the tiny addend avoids dividing by zero.
			this.run_slow.speed = Mathf.Clamp(this.horzSpeed / num2, 0.2f, 3f);
			this.run_fast.speed = Mathf.Clamp(this.horzSpeed / num2, 0.2f, 3f);
		}
		else if (flag2)
		{
			this.run_slow.speed = 0f;
			this.run_fast.speed = 0f;
			this.run_slow.normalizedTime = this.jumpRunNormalizedTime;
			this.run_fast.normalizedTime = this.jumpRunNormalizedTime;
		}
		else
		{
			this.run_slow.speed = 0f;
			this.run_fast.speed = 0f;
			float value = ((((int)GlobalObject.timeSinceStart) % 2 == 0) ? this.zeroRunNormalizedTime : (this.zeroRunNormalizedTime + 0.5f));
			this.run_slow.normalizedTime = value;
			this.run_fast.normalizedTime = value;
		}
		// The lighter-weighted clip copies the heavier one's position so both cycles stay in step
		// while blending.
		if (time > num)
		{
			this.run_fast.normalizedTime = this.run_slow.normalizedTime;
		}
		else
		{
			this.run_slow.normalizedTime = this.run_fast.normalizedTime;
		}
	}

	private void AnimateDriftState(float dt)
	{
		bool flag = this.driftWeight > 0.001f;
		this.drift_0.enabled = flag;
		this.drift_f.enabled = flag;
		this.drift_l.enabled = flag;
		this.drift_r.enabled = flag;
		// Drift weight is shared among the four direction clips by the direction weights.
		this.drift_0.weight = this.driftWeight * this.zeroWeight;
		this.drift_f.weight = this.driftWeight * this.forwardWeight;
		this.drift_l.weight = this.driftWeight * this.leftWeight;
		this.drift_r.weight = this.driftWeight * this.rightWeight;
		this.drift_0.speed = 1f;
		this.drift_f.speed = 1f;
		this.drift_l.speed = 1f;
		this.drift_r.speed = 1f;
		if (!flag)
		{
			this.drift_0.normalizedTime = 0f;
			this.drift_f.normalizedTime = 0f;
			this.drift_l.normalizedTime = 0f;
			this.drift_r.normalizedTime = 0f;
		}
	}

	private void AnimateFlyState(float dt)
	{
		float num = 1f;
		if (GameMain.localPlanet != null && GameMain.localPlanet.type != EPlanetType.Gas)
		{
			// Fades fly poses by height above the surface: zero within 7 units, full above about
			// 13.7; 10 units above the radius gives 0.45. Gas planets skip the fade.
			num = Mathf.Clamp01((this.player.position.magnitude - GameMain.localPlanet.realRadius - 7f) * 0.15f);
		}
		bool flag = this.flyWeight > 0.001f;
		this.fly_0.enabled = flag;
		this.fly_f.enabled = flag;
		this.fly_l.enabled = flag;
		this.fly_r.enabled = flag;
		this.fly_0.weight = num * this.flyWeight * this.zeroWeight;
		this.fly_f.weight = num * this.flyWeight * this.forwardWeight;
		this.fly_l.weight = num * this.flyWeight * this.leftWeight;
		this.fly_r.weight = num * this.flyWeight * this.rightWeight;
		this.fly_0.speed = 0.44f;
		this.fly_f.speed = 0.44f;
		this.fly_l.speed = 0.44f;
		this.fly_r.speed = 0.44f;
		if (!flag)
		{
			this.fly_0.normalizedTime = 0f;
			this.fly_f.normalizedTime = 0f;
			this.fly_l.normalizedTime = 0f;
			this.fly_r.normalizedTime = 0f;
		}
	}

	private void AnimateSailState(float dt)
	{
		float num = 1f;
		if (GameMain.localPlanet != null && GameMain.localPlanet.type != EPlanetType.Gas)
		{
			num = Mathf.Clamp01((this.player.position.magnitude - GameMain.localPlanet.realRadius - 7f) * 0.15f);
		}
		bool flag = this.sailWeight > 0.001f;
		for (int i = 0; i < this.sails.Length; i++)
		{
			// Same height fade as flying, times the sail blend and each variant's own crossfade
			// weight.
			this.sails[i].weight = num * this.sailWeight * this.sailAnimWeights[i];
			this.sails[i].enabled = flag;
			this.sails[i].speed = 1f;
			if (!flag)
			{
				this.sails[i].normalizedTime = 0f;
			}
		}
	}

	private void AnimateJumpState(float dt)
	{
		bool flag = this.jumpWeight > 0.001f;
		this.jump_0.enabled = flag;
		this.jump_l.enabled = flag;
		this.jump_r.enabled = flag;
		// Only jump_0 takes the jump weight; jump_l and jump_r stay enabled at zero weight.
		this.jump_0.weight = this.jumpWeight * 1f;
		this.jump_l.weight = this.jumpWeight * 0f;
		this.jump_r.weight = this.jumpWeight * 0f;
		// Speed 0 and a set normalizedTime scrub the jump clip to the time CalculateJumpWeights
		// computed instead of playing it.
		this.jump_0.speed = 0f;
		this.jump_l.speed = 0f;
		this.jump_r.speed = 0f;
		this.jump_0.normalizedTime = this.jumpNormalizedTime;
		this.jump_l.normalizedTime = this.jumpNormalizedTime;
		this.jump_r.normalizedTime = this.jumpNormalizedTime;
	}

	private void AnimateSkills(float dt)
	{
		this.AnimateMiningState(dt);
	}

	private void AnimateMiningState(float dt)
	{
		if (this.miningWeight > 0.001f)
		{
			// Only the state at miningAnimIndex gets weight and is enabled; the others are rewound
			// to their start.
			for (int i = 0; i < this.minings.Length; i++)
			{
				bool flag = this.miningAnimIndex == i;
				this.minings[i].weight = (flag ? this.miningWeight : 0f);
				this.minings[i].enabled = flag;
				this.minings[i].speed = 1.1f;
				if (!flag)
				{
					this.minings[i].normalizedTime = 0f;
				}
			}
			return;
		}
		// Once mining has faded out, all mining states are disabled and rewound so the next mining
		// starts from the clip start.
		for (int j = 0; j < this.minings.Length; j++)
		{
			this.minings[j].weight = 0f;
			this.minings[j].enabled = false;
			this.minings[j].normalizedTime = 0f;
		}
	}
}
