/*
 * Moves the player through space while sailing, advancing one fixed 1/60 s step per GameTick. Each
 * step reads input, toggles warp, then steers, boosts or brakes the universal velocity. Near a
 * planet or star it blends in orbit-keeping and gravity compensation, then applies gravity, sweeps
 * a sphere cast for collisions and writes the new universal position. Velocity changes are paid
 * through the UseSailEnergy overloads, which shrink or zero a change the mecha cannot afford, and
 * warp upkeep is paid through UseWarpEnergy. targetAtten slows warp near bodies and cosmic
 * messages. A fast-travel target planet, once set, is polled every tick until its factory has
 * loaded, and the player is then placed at its birth point.
 */
using System;
using UnityEngine;


/// <summary>
/// Init must run before GameTick, because it caches the mecha, navigation, galaxy and camera sail
/// poser that every tick reads.
/// </summary>
public class PlayerMove_Sail : PlayerAction
{
	public override void Init(Player _player)
	{
		base.Init(_player);
		this.mecha = this.controller.mecha;
		this.model = this.controller.model;
		this.navigation = this.player.navigation;
		this.galaxy = this.controller.gameData.galaxy;
		this.sailPoser = GameCamera.instance.sailPoser;
		// Starting input_cd at -0.6 keeps steering input at zero for 36 ticks (0.6 s), because
		// GameTick scales input by Clamp01(input_cd). It then ramps to full strength over the next
		// 60 ticks.
		this.input_cd = -0.6;
		this.sailCounter = 0;
	}

	public override void Free()
	{
		this.sailCounter = 0;
		base.Free();
	}

	/// <summary>
	/// Carries the rigidbody's motion into sailing. The velocity is rotated from the relative frame
	/// into universal space with relativeRot, and the planet's surface velocity at the player is
	/// added. When rigid is null, uVelocity is left unchanged, but the feedback values and the
	/// input cooldown are still reset.
	/// </summary>
	public void ResetSailState()
	{
		VectorLF3 b = VectorLF3.zero;
		PlanetData localPlanet = this.controller.gameData.localPlanet;
		if (localPlanet != null)
		{
			b = localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, this.player.position);
		}
		this.input_aff_0 = 0.0;
		this.input_aff_1 = 0.0;
		this.input_aff_2 = 0.0;
		this.input_cd = -0.6;
		if (this.controller.rigid != null)
		{
			this.player.uVelocity = Maths.QRotateLF(this.controller.gameData.relativeRot,  this.controller.rigid.velocity) + b;
		}
	}

	/// <summary>
	/// Result is 1 minus the strongest damping among the local star, its planets and live cosmic
	/// messages, so it lies between 0.28 and 1. Each term grows as the player gets closer. The star
	/// and message terms also grow as velocity points toward the body.
	/// </summary>
	public double targetAtten
	{
		get
		{
			double num = 0.0;
			StarData localStar = GameMain.localStar;
			if (localStar!=null)
			{
				VectorLF3 vectorLF = localStar.uPosition - this.player.uPosition;
				VectorLF3 normalized = vectorLF.normalized;
				VectorLF3 normalized2 = this.player.uVelocity.normalized;
				double magnitude = vectorLF.magnitude;
				double num2 = VectorLF3.Dot(normalized, normalized2);
				// Star term example: at 80000 or closer num3 is 0 or below, so num4 is 0.36. At
				// 2480000 or farther it is 0. num5 reaches 1 once the heading dot product is 0.3
				// or more, and drops to 0 at -0.7 or less.
				double num3 = (magnitude - 80000.0) / 2400000.0;
				double num4 = Math.Pow(Maths.Clamp01(1.0 - num3), 2.0) * 0.36;
				double num5 = Maths.Clamp01(num2 + 0.7);
				num = num4 * num5;
				for (int i = 0; i < localStar.planetCount; i++)
				{
					PlanetData planetData = localStar.planets[i];
					VectorLF3 vectorLF2 = planetData.uPosition - this.player.uPosition;
					VectorLF3 normalized3 = vectorLF2.normalized;
					VectorLF3 normalized4 = this.player.uVelocity.normalized;
					double magnitude2 = vectorLF2.magnitude;
					double num6 = VectorLF3.Dot(normalized3, normalized4);
					// Planets reach full effect within 3000 of the surface and fade out 163000
					// beyond it. A dot product is never below -1, so num9 is always 1 and planets
					// damp warp whatever the heading.
					double num7 = (magnitude2 - planetData.realRadius - 3000.0) / 160000.0;
					double num8 = Math.Pow(Maths.Clamp01(1.0 - num7), 2.5) * 0.68;
					double num9 = Maths.Clamp01(num6 + 2.0);
					double num10 = num8 * num9;
					if (num < num10)
					{
						num = num10;
					}
				}
			}
			if (GameMain.gameScenario != null)
			{
				CosmicMessageSimulator[] messageSimulators = GameMain.gameScenario.cosmicMessageManager.messageSimulators;
				// Index 0 is skipped. Entries that are null or have protoId 0 contribute nothing.
				// The range is the message radius plus 3000, plus 400000 of fade.
				for (int j = 1; j < messageSimulators.Length; j++)
				{
					if (messageSimulators[j] && messageSimulators[j].messageData.protoId!=0)
					{
						VectorLF3 vectorLF3 = messageSimulators[j].messageData.uPosition - this.player.uPosition;
						VectorLF3 normalized5 = vectorLF3.normalized;
						VectorLF3 normalized6 = this.player.uVelocity.normalized;
						double magnitude3 = vectorLF3.magnitude;
						double num11 = VectorLF3.Dot(normalized5, normalized6);
						double num12 = (magnitude3 - messageSimulators[j].radius - 3000.0) / 400000.0;
						double num13 = Math.Pow(Maths.Clamp01(1.0 - num12), 2.0) * 0.72;
						double num14 = Maths.Clamp01(num11 + 0.7);
						double num15 = num13 * num14;
						if (num < num15)
						{
							num = num15;
						}
					}
				}
			}
			return 1.0 - num;
		}
	}

	public double currentWarpSpeed
	{
		get
		{
			// Let e = warpState * targetAtten * warpSpeedControl. Then (1001^e - 1)/1000 gives 0
			// at e=0 and 1 at e=1, so maxWarpSpeed is reached only with full warpState, no
			// attenuation and full throttle. Example: e=0.5 gives about (31.64-1)/1000 ≈ 3% of
			// max.
			return (double)this.maxWarpSpeed * ((Math.Pow(1001.0, (double)this.player.warpState * this.targetAtten*this.warpSpeedControl) - 1.0) / 1000.0);
		}
	}

	public VectorLF3 currentWarpVelocity
	{
		get
		{
			// Same speed as currentWarpSpeed, pointed along the player's forward (+z) axis rotated
			// by uRotation.
			double v = (double)this.maxWarpSpeed * ((Math.Pow(1001.0, (double)this.player.warpState * this.targetAtten * this.warpSpeedControl) - 1.0) / 1000.0);
			return Maths.QRotateLF(this.player.uRotation, new VectorLF3(0.0, 0.0, v));
		}
	}

	/// <summary>
	/// Both speed caps are overwritten from the mecha at the start of every GameTick, so these
	/// initial values only hold before the first tick.
	/// </summary>
	public float maxSailSpeed = 1000f;

	public float maxWarpSpeed = 1000000f;

	/// <summary>
	/// Warp throttle that feeds the warp-speed exponent. While warping it stays within [0.2, 1]. It
	/// is reset to 1 whenever the player is not warping and the thruster level allows warp.
	/// </summary>
	public double warpSpeedControl = 1;

	public override void GameTick(long timei)
	{
		this.maxSailSpeed = this.player.mecha.maxSailSpeed;
		this.maxWarpSpeed = this.player.mecha.maxWarpSpeed;
		// Fixed step of 1/60 s, used as dt for every velocity, force and position update below.
		double num = 0.016666666666666666;
		if (this.player.sailing)
		{
			this.sailCounter++;
			if (this.navigation.navigating)
			{
				this.navigation.DetermineSailVelocity();
			}
			this.uForce = VectorLF3.zero;
			PlanetData localPlanet = GameMain.localPlanet;
			StarData localStar = GameMain.localStar;
			bool guideRunning = this.controller.gameData.guideRunning;
			// flag means the controls are locked (controller disabled or player dead). Input is
			// then ignored, and most velocity changes and the position update are skipped.
			bool flag = this.controller.gameData.disableController || !this.player.isAlive;
			bool flag2 = VFInput._warpKey && !flag;
			// During the guide, steering turns at 0.4 of the normal rate. energy_scale 0 makes
			// every sail and warp cost fall below 1, and costs below 1 are free.
			float num2 = guideRunning ? 0.4f : 1f;
			this.energy_scale = (guideRunning ? 0.0 : 1.0);
			// Warp needs thruster level 3 or higher. Below that, warpCommand is cleared every
			// tick.
			if (this.player.mecha.thrusterLevel >= 3)
			{
				if (flag2)
				{
					// The warp key toggles. If already warping it cancels. To start a warp there
					// must be no local planet, core energy above warpStartPowerPerSpeed *
					// maxWarpSpeed, and a warper consumed by UseWarper; otherwise a localized tip
					// pops up.
					if (this.player.warping)
					{
						this.player.warpCommand = false;
						VFAudio.Create("warp-end", this.player.transform, Vector3.zero, true, 0, -1, -1L);
					}
					else if (localPlanet == null)
					{
						if ((double)this.mecha.coreEnergy > (double)this.mecha.warpStartPowerPerSpeed * (double)this.maxWarpSpeed)
						{
							if (this.player.mecha.UseWarper())
							{
								this.player.warpCommand = true;
								VFAudio.Create("warp-begin", this.player.transform, Vector3.zero, true, 0, -1, -1L);
							}
							else
							{
								UIRealtimeTip.PopupAhead("空间翘曲器不足".Translate(), true, 0);
							}
						}
						else
						{
							UIRealtimeTip.PopupAhead("曲速能量不足".Translate(), true, 0);
						}
					}
				}
				// Drops out of warp near a planet, but only when the player is close and heading
				// at it.
				if (this.player.warping && this.player.warpCommand && localStar != null)
				{
					for (int i = 0; i < localStar.planetCount; i++)
					{
						PlanetData planetData = localStar.planets[i];
						VectorLF3 vectorLF = planetData.uPosition - this.player.uPosition;
						VectorLF3 normalized = vectorLF.normalized;
						VectorLF3 normalized2 = this.player.uVelocity.normalized;
						double magnitude = vectorLF.magnitude;
						double num3 = VectorLF3.Dot(normalized, normalized2);
						// Stop distance num5 is radius + 500 + 10% of warp speed, capped at radius
						// + 4000. Example: radius 200 at warp speed 20000 gives 2700, under the
						// 4200 cap.
						double num4 = this.currentWarpSpeed * 0.1;
						double num5 = planetData.realRadius + 500.0 + num4;
						if (num5 > 4000.0 + planetData.realRadius)
						{
							num5 = 4000.0 + planetData.realRadius;
						}
						double num6 = planetData.realRadius + num5 * 0.20000000298023224;
						// num7 is the cosine of the half-angle that a sphere of radius num6
						// subtends from the player. Warp ends when the heading falls inside that
						// cone. Inside num6 the Max gives 0, so any heading with a positive dot
						// product qualifies. On exit, velocity becomes 50 along forward.
						double num7 = Math.Sqrt(Math.Max(0.0, magnitude * magnitude - num6 * num6)) / magnitude;
						if (magnitude < num5 && num3 > num7)
						{
							this.player.warpCommand = false;
							VFAudio.Create("warp-end", this.player.transform, Vector3.zero, true, 0, -1, -1L);
							this.player.uVelocity = this.player.uRotation * new Vector3(0f, 0f, 50f);
							break;
						}
					}
				}
				// The throttle moves 0.008 per tick, so going from 1 down to 0.2 takes 100 ticks.
				// Speed-up raises it and pulling back lowers it.
				if (this.player.warping && !flag)
				{
					if (VFInput._sailSpeedUp)
					{
						this.warpSpeedControl += 0.008;
					}
					if (controller.input0.y < 0)
					{
						this.warpSpeedControl -= 0.008;
					}
					if (this.warpSpeedControl > 1)
						this.warpSpeedControl = 1;
					if (this.warpSpeedControl < 0.2)
						this.warpSpeedControl = 0.2;
				}
				else if (!this.player.warping)
				{
					this.warpSpeedControl = 1;
				}
			}
			else
			{
				this.player.warpCommand = false;
				if (localPlanet == null && flag2)
				{
					UIRealtimeTip.PopupAhead("驱动引擎等级不足".Translate(), true, 0);
				}
			}
			if (this.player.warping)
			{
				// Warp upkeep is charged every warping tick. If it cannot be paid, warpCommand is
				// cleared.
				if (!this.UseWarpEnergy(num, 1.0))
				{
					this.player.warpCommand = false;
				}
				this.player.combatState = false;
			}
			// Defaults used with no local planet: identity rotation, the player's own position as
			// reference, altitude 1000, zero surface velocity and all blend factors zero.
			Quaternion rotation = Quaternion.identity;
			VectorLF3 vectorLF2 = this.player.uPosition;
			VectorLF3 zero = VectorLF3.zero;
			VectorLF3 zero2 = VectorLF3.zero;
			VectorLF3 zero3 = VectorLF3.zero;
			double num8 = 1000.0;
			double num9 = 0.0;
			double num10 = 0.0;
			double num11 = 0.0;
			if (localPlanet != null)
			{
				vectorLF2 = localPlanet.uPosition;
				rotation = localPlanet.runtimeRotation;
				VectorLF3 vectorLF3 = this.player.uPosition - vectorLF2;
				num8 = vectorLF3.magnitude - localPlanet.realRadius;
				zero = Maths.QInvRotateLF(rotation, vectorLF3);
				zero2 = localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, zero);
				if (guideRunning)
				{
					zero2 = VectorLF3.zero;
				}
				// num9 ramps from 0 to 1 as altitude falls from 600 to 150, and num10 ramps as it
				// falls from 600 to 300. Example: altitude 375 gives num9=0.5 and num10=0.75.
				// zero3 is that fraction of the surface velocity, used as the co-moving frame.
				num9 = Maths.Clamp01((600.0 - num8) / 450.0);
				num10 = Maths.Clamp01((600.0 - num8) / 300.0);
				zero3 = zero2 * num9;
			}
			this.visual_uvel = this.player.uVelocity - zero3;
			double magnitude2 = this.visual_uvel.magnitude;
			// Input feedback decays to zero: input_aff_0 in 1 s, input_aff_1 in about 2.9 s and
			// input_aff_2 in about 1.4 s from 1. input_aff_1 weakens orbit-keeping, and
			// input_aff_2 weakens gravity compensation.
			this.input_aff_0 -= num;
			this.input_aff_1 -= num * 0.35;
			this.input_aff_2 -= num * 0.7;
			if (this.input_aff_0 < 0.0)
			{
				this.input_aff_0 = 0.0;
			}
			if (this.input_aff_1 < 0.0)
			{
				this.input_aff_1 = 0.0;
			}
			if (this.input_aff_2 < 0.0)
			{
				this.input_aff_2 = 0.0;
			}
			this.input_cd += num;
			if (this.input_cd > 1.0)
			{
				this.input_cd = 1.0;
			}
			// x is lateral, y is forward (backward input is dropped here and handled as braking),
			// and z comes from input1.y. All three are scaled by the input_cd ramp.
			Vector3 vector = new Vector3(controller.input0.x, Mathf.Max(0f, controller.input0.y), controller.input1.y) * (float)Maths.Clamp01(this.input_cd);
			bool flag3 = VFInput._sailSpeedUp && !flag;
			// Navigation overrides manual steering. Negative input0.y is kept, so braking still
			// works while navigating.
			if (this.navigation.navigating)
			{
				vector = Vector3.zero;
				this.controller.input0.x = 0f;
				if (this.controller.input0.y > 0f)
				{
					this.controller.input0.y = 0f;
				}
				this.controller.input0.z = 0f;
				this.controller.input0.w = 0f;
				this.controller.input1.y = 0f;
				this.controller.input1.z = 0f;
				this.controller.input1.w = 0f;
			}
			bool flag4 = false;
			// Steering needs an input magnitude above 0.5. Sideways-only input gets 1.2 added
			// forward, so it turns the heading instead of pointing it fully sideways.
			if (vector.sqrMagnitude > 0.25)
			{
				bool flag5 = vector.y > 0.5;
				if (!flag5 && vector.x * vector.x + vector.z * vector.z > 0.25)
				{
					vector.y += 1.2f;
				}
				this.input_aff_1 = 1.0;
				this.input_aff_0 += num * 2.0;
				// Builds an orthonormal frame from the camera's forward ray and the sail poser's
				// up axis: vector4 is right, and vector3 is the re-orthogonalized up. normalized
				// is the steered direction in that frame.
				VectorLF3 vector2 = this.controller.fwdRayUDir;
				VectorLF3 vector3 = Maths.QRotateLF(this.sailPoser.targetURot, new VectorLF3(0f, 1f, 0f));
				VectorLF3 vector4 = VectorLF3.Cross(vector3, vector2).normalized;
				vector3 = VectorLF3.Cross(vector2, vector4).normalized;
				VectorLF3 normalized = (vector2 * vector.y + vector3 * vector.z + vector4 * vector.x).normalized;
				double num12 = magnitude2;
				// Forward input keeps at least a floor speed. The floor is 100, or 1 when a cosmic
				// message is within 800. dndMode overrides both with 5.
				if (flag5)
				{
					bool flag6 = GameMain.gameScenario != null && GameMain.gameScenario.cosmicMessageManager.IsAnyMessageInRange(800.0);
					flag4 = true;
					float num13 = flag6 ? 1f : 100f;
					if (dndMode)
					{
						num13 = 5f;
					}
					num12 = ((magnitude2 > num13) ? magnitude2 : num13);
					// Boost step is 2% of speed, clamped to [7, max_acc], then trimmed so speed
					// does not pass maxSailSpeed. Examples: 500 gives 10, 100 gives 7, 2000 gives
					// 20. Above the cap the trim is negative; its cost uses the absolute value.
					if (!this.player.warping && flag3)
					{
						double num14 = num12 * 0.02;
						if (num14 < 7.0)
						{
							num14 = 7.0;
						}
						else if (num14 > this.max_acc)
						{
							num14 = this.max_acc;
						}
						if (num12 + num14 > (double)this.maxSailSpeed)
						{
							num14 = (double)this.maxSailSpeed - num12;
						}
						// The step is multiplied by the fraction of energy actually delivered.
						num14 *= this.UseSailEnergy(num14, 1.0);
						num12 += num14;
					}
				}
				VectorLF3 vectorLF4 = normalized * num12 + zero3;
				float num15 = Vector3.Angle(vectorLF4, this.player.uVelocity);
				// Turn fraction per tick is 1.6*num2 / max(10, angle in degrees). Example: 90°
				// gives about 0.018, and anything at or under 10° gives 0.16, so large turns are
				// gradual.
				float d = 1.6f * num2 / Mathf.Max(10f, num15);
				VectorLF3 vector5 = Vector3.Slerp(this.player.uVelocity, vectorLF4, d) - this.player.uVelocity;
				// The turn's velocity change costs energy at scale 0.36 and is shortened if energy
				// runs short.
				this.UseSailEnergy(ref vector5, 0.36000001430511475);
				if (!flag)
				{
					this.player.uVelocity += vector5;
				}
			}
			// Boost with no forward steering accelerates along the current visual velocity, using
			// the same step rule as above.
			if (!flag4 && flag3 && !this.player.warping)
			{
				double num16 = magnitude2;
				double num17 = num16 * 0.02;
				if (num17 < 7.0)
				{
					num17 = 7.0;
				}
				else if (num17 > this.max_acc)
				{
					num17 = this.max_acc;
				}
				if (num16 + num17 > (double)this.maxSailSpeed)
				{
					num17 = (double)this.maxSailSpeed - num16;
				}
				num17 *= this.UseSailEnergy(num17, 1.0);
				num16 += num17;
				this.input_aff_1 = 0.5;
				VectorLF3 vectorLF5 = this.visual_uvel.normalized * num16 + zero3;
				float num18 = Vector3.Angle(vectorLF5, this.player.uVelocity);
				float d2 = 1.6f * num2 / Mathf.Max(10f, num18);
				this.player.uVelocity = Vector3.Slerp(this.player.uVelocity, vectorLF5, d2);
			}
			// Braking removes 0.8% of visual velocity per tick, about 38% per second, at energy
			// scale 1.5. It does nothing while warping.
			if (this.controller.input0.y < 0f && !this.player.warping)
			{
				VectorLF3 vectorLF6 = this.visual_uvel * 0.008;
				this.UseSailEnergy(ref vectorLF6, 1.5);
				this.visual_uvel -= vectorLF6;
				this.input_aff_1 = 0.85;
				this.player.uVelocity = this.visual_uvel + zero3;
				this.input_aff_2 = 0.7;
			}
			// Rolls the sail poser's wanted rotation about the player's forward axis by input1.x
			// degrees per tick, in the negative direction.
			if (this.controller.input1.x != 0f)
			{
				this.sailPoser.targetURotWanted = Quaternion.AngleAxis(-this.controller.input1.x, this.player.uRotation*Vector3.forward) * this.sailPoser.targetURotWanted;
				this.input_aff_0 += num * 2.0;
			}
			if (this.input_aff_0 > 1.0)
			{
				this.input_aff_0 = 1.0;
			}
			// uForce is an acceleration, applied as uForce * dt after the orbit corrections.
			VectorLF3 vectorLF7 = this.controller.universalGravity;
			if (dndMode)
			{
				vectorLF7 = VectorLF3.zero;
			}
			double magnitude3 = vectorLF7.magnitude;
			if (!guideRunning)
			{
				this.uForce = vectorLF7;
			}
			// Orbit-keeping splits velocity relative to the surface into radial (num21) and
			// tangential parts. num20 = num9² * 0.08 * (1-aff1)², so the blend is at most 8% per
			// tick. Tangential speed is pulled toward sqrt(0.7 * g * r), below the circular-orbit
			// speed sqrt(g*r).
			if (localPlanet != null)
			{
				VectorLF3 vectorLF8 = this.player.uPosition - vectorLF2;
				double num19 = vectorLF8.magnitude;
				VectorLF3 vectorLF9 = vectorLF8 / num19;
				VectorLF3 vectorLF10 = this.player.uVelocity - zero2;
				double num20 = num9 * num9 * 0.08 * (1.0 - this.input_aff_1) * (1.0 - this.input_aff_1);
				double num21 = vectorLF10.x * vectorLF9.x + vectorLF10.y * vectorLF9.y + vectorLF10.z * vectorLF9.z;
				VectorLF3 vectorLF11 = vectorLF9 * num21;
				VectorLF3 vectorLF12 = vectorLF10 - vectorLF11;
				double magnitude4 = vectorLF12.magnitude;
				double num22 = magnitude4 * magnitude4 / num19 * num;
				double num23 = Math.Sqrt(magnitude3 * num19 * 0.7);
				double num24 = magnitude4 * (1.0 - num20) + num23 * num20;
				// Radial target climbs at (60-alt)*0.5 below altitude 60 and sinks at
				// (alt-60)*0.01 above. Example: altitude 100 gives -0.4. num22 is the v²/r
				// centripetal change over one tick, subtracted as num10 grows.
				double num25 = (num8 > 60.0) ? (-(num8 - 60.0) * 0.01) : ((60.0 - num8) * 0.5);
				double d3 = num21 * (1.0 - num20) + num25 * num20 - num22 * num10 * (1.0 - this.input_aff_1);
				VectorLF3 vector6 = vectorLF9 * d3 + vectorLF12.normalized * num24 + zero2 - this.player.uVelocity;
				this.UseSailEnergy(ref vector6, 1.5);
				if (!flag && !guideRunning)
				{
					this.player.uVelocity += vector6;
				}
				// Cancels gravity in proportion to num9*(1-aff2): fully when low and not recently
				// braking. The cost goes through the dt overload because this is a force, not a
				// velocity change.
				double num28 = num9 * (1.0 - this.input_aff_2);
				double num29 = magnitude3 * num28;
				if (num29 > 0.0010000000474974513)
				{
					VectorLF3 vectorLF13 =  -vectorLF7 * (num29 / magnitude3);
					this.UseSailEnergy(ref vectorLF13, num, 1.0);
					if (!guideRunning)
					{
						this.uForce += vectorLF13;
					}
				}
			}
			else if (localStar != null && !this.player.warping)
			{
				VectorLF3 vectorLF14 = this.player.uPosition - localStar.uPosition;
				double magnitude5 = vectorLF14.magnitude;
				VectorLF3 vectorLF15 = vectorLF14 / magnitude5;
				double num30 = magnitude5 - localStar.viewRadius;
				if (num30 < 1000.0)
				{
					num11 = Maths.Clamp01((1000.0 - num30) / 500.0);
					VectorLF3 vectorLF16 = this.player.uVelocity - zero2;
					double num31 = num11 * num11 * 0.08 * (1.0 - this.input_aff_1) * (1.0 - this.input_aff_1);
					double num32 = vectorLF16.x * vectorLF15.x + vectorLF16.y * vectorLF15.y + vectorLF16.z * vectorLF15.z;
					VectorLF3 vectorLF17 = vectorLF15 * num32;
					VectorLF3 vectorLF18 = vectorLF16 - vectorLF17;
					double magnitude6 = vectorLF18.magnitude;
					double num33 = magnitude6 * magnitude6 / magnitude5 * num;
					double num34 = Math.Sqrt(magnitude3  * magnitude5 * 2.0);
					double num35 = magnitude6 * (1.0 - num31) + num34 * num31;
					double num36 = (num30 > 300.0) ? (-(num30 - 300.0) * 0.01) : ((300.0 - num30) * 0.1);
					double d4 = num32 * (1.0 - num31) + num36 * num31 - num33 * num11 * (1.0 - this.input_aff_1);
					VectorLF3 vector7 = vectorLF15 * d4 + vectorLF18.normalized * num35 - this.player.uVelocity;
					if (dndMode)
					{
						vector7=VectorLF3.zero;
					}
					this.UseSailEnergy(ref vector7, 1.5);
					if (!flag && !guideRunning)
					{
						this.player.uVelocity += vector7;
					}
					double num39 = num11 * (1.0 - this.input_aff_2);
					double num40 = magnitude3 * num39;
					if (num40 > 0.0010000000474974513)
					{
						VectorLF3 vectorLF19 = -vectorLF7 * (num40 / magnitude3);
						this.UseSailEnergy(ref vectorLF19, num, 1.0);
						if (!guideRunning)
						{
							this.uForce += vectorLF19;
						}
					}
				}
			}
			if (!flag)
			{
				this.player.uVelocity += this.uForce * num;
			}
			// Near a planet, rotates the sail poser by how far the player's direction from the
			// planet centre turns this tick, relative to the planet's own motion and weighted by
			// num10, so the view's up follows the surface.
			if (localPlanet != null && num10 > 0.0 && !this.player.warping)
			{
				VectorLF3 vectorLF20 = (this.galaxy.astrosData[localPlanet.id].uPosNext - this.galaxy.astrosData[localPlanet.id].uPos) / num;
				VectorLF3 vectorLF21 = this.player.uPosition - vectorLF2;
				VectorLF3 from = vectorLF21 + (this.player.uVelocity - vectorLF20) * num;
				vectorLF21 = vectorLF21.normalized;
				from = from.normalized;
				Quaternion rotation2 = Quaternion.FromToRotation(vectorLF21, from);
				rotation2 = Quaternion.Slerp(Quaternion.identity, rotation2, (float)num10);
				if (!flag)
				{
					this.sailPoser.targetURot = rotation2 * this.sailPoser.targetURot;
					this.sailPoser.targetURotWanted = rotation2 * this.sailPoser.targetURotWanted;
				}
			}
			else if (localStar != null && !this.player.warping && num11 > 0.0)
			{
				VectorLF3 vectorLF22 = this.player.uPosition - localStar.uPosition;
				VectorLF3 vectorLF23 = vectorLF22 + this.player.uVelocity * num;
				vectorLF22 = vectorLF22.normalized;
				vectorLF23 = vectorLF23.normalized;
				Quaternion rotation3 = Quaternion.FromToRotation(vectorLF22, vectorLF23);
				rotation3 = Quaternion.Slerp(Quaternion.identity, rotation3, (float)num11);
				if (!flag)
				{
					this.sailPoser.targetURot = rotation3 * this.sailPoser.targetURot;
					this.sailPoser.targetURotWanted = rotation3 * this.sailPoser.targetURotWanted;
				}
			}
			// Visual velocity is recomputed after all velocity changes, because the landing test
			// and the walk/fly hand-off below use it.
			this.visual_uvel = this.player.uVelocity - zero3;
			magnitude2 = this.visual_uvel.magnitude;
			if (localPlanet != null && !this.player.warping && !guideRunning)
			{
				float num42 = Mathf.Abs(this.controller.vertSpeed);
				if (localPlanet.type != EPlanetType.Gas)
				{
					// Lands by switching to Fly when: altitude < 46, speed < 75 and vertical speed
					// < 7; or altitude < 25, speed < 85 and vertical speed < 18; or altitude < 7
					// at any speed. The velocity is handed over in planet-local space.
					if ((num8 < 46.0 && magnitude2 < 75.0 && num42 < 7f) || (num8 < 25.0 && magnitude2 < 85.0 && num42 < 18f) || num8 < 7.0)
					{
						this.controller.movementStateInFrame = EMovementState.Fly;
						this.controller.actionFly.targetAltitude = (float)num8;
						GameCamera.instance.SyncForSailMode();
						this.player.mecha.spaceCombatModule.CancelAllFleetsOrder();
						if (!guideRunning)
						{
							this.controller.velocityOnLanding = Maths.QInvRotate(rotation, this.visual_uvel);
						}
						else
						{
							this.controller.velocityOnLanding = Vector3.zero;
						}
						Debug.DrawRay(this.player.position, this.controller.velocityOnLanding * 0.3f, Color.yellow, 20f);
					}
				}
				else
				{
					// Gas giants have no landing test. Instead a soft shell up to 48 above the
					// surface holds the player out, and below 48 the state becomes Fly with a
					// target altitude of at least 20.
					this.SoftLimit(localPlanet.uPosition, localPlanet.realRadius, localPlanet.realRadius + 48f, 1f, ref this.player.uPosition, ref this.player.uVelocity);
					if (num8 < 48.0)
					{
						this.controller.movementStateInFrame = EMovementState.Fly;
						this.controller.actionFly.targetAltitude = Mathf.Max(20f, (float)num8);
						GameCamera.instance.SyncForSailMode();
						this.player.mecha.spaceCombatModule.CancelAllFleetsOrder();
						if (!guideRunning)
						{
							this.controller.velocityOnLanding = Maths.QInvRotate(rotation, this.visual_uvel);
						}
						else
						{
							this.controller.velocityOnLanding = Vector3.zero;
						}
						Debug.DrawRay(this.player.position, this.controller.velocityOnLanding * 0.3f, Color.yellow, 20f);
					}
				}
			}
			else if (localStar != null)
			{
				// Keeps the player outside the star's view radius + 10, softened up to + 80.
				// During the guide, every planet except the birth planet is also soft-limited at
				// strength 0.025.
				this.SoftLimit(localStar.uPosition, (float)(localStar.viewRadius + 10.0), (float)(localStar.viewRadius + 80.0), 1f, ref this.player.uPosition, ref this.player.uVelocity);
				if (guideRunning)
				{
					for (int j = 0; j < localStar.planetCount; j++)
					{
						PlanetData planetData2 = localStar.planets[j];
						if (planetData2.id != GameMain.galaxy.birthPlanetId)
						{
							this.SoftLimit(planetData2.uPosition, planetData2.realRadius + 40f, planetData2.realRadius + 400f, 0.025f, ref this.player.uPosition, ref this.player.uVelocity);
						}
					}
				}
		    }
			if (!flag)
			{
				// Proposed end point is position + velocity*dt, plus warp velocity*dt while
				// warping.
				VectorLF3 uPosition2 = this.player.uPosition;
				VectorLF3 vectorLF24 = uPosition2;
				vectorLF24 += this.player.uVelocity * num;
				if (this.player.warping)
				{
					vectorLF24 += this.currentWarpVelocity*num;
				}
				VectorLF3 a = vectorLF24;
				SpaceSector spaceSector = GameMain.spaceSector;
				SpaceColliderLogic spaceColliderLogic = spaceSector.physics.spaceColliderLogic;
				// When the first sail-cast hit is an enemy whose astro has a hive, a is the end
				// point mapped through that astro's next-frame transform. The gap a - vectorLF24
				// is taken back out of the slide result after a collision.
				if (spaceColliderLogic.sailCastAllCount > 0 && !guideRunning)
				{
					RaycastData raycastData = spaceColliderLogic.sailCastAll[0];
					if (raycastData.objType == EObjectType.Enemy)
					{
						int astroId = spaceSector.enemyPool[raycastData.objId].astroId;
						EnemyDFHiveSystem hiveByAstroId = spaceSector.GetHiveByAstroId(astroId);
						if (hiveByAstroId != null)
						{
							VectorLF3 b;
							Quaternion q;
							spaceSector.InverseTransformToAstroNext(astroId, vectorLF24, Quaternion.identity, out b, out q);
							spaceSector.TransformFromAstro_ref(astroId, out a, ref b);
						}
					}
				}
				VectorLF3 b2 = a - uPosition2;
				double num45 = b2.magnitude;
				// Sphere-casts (radius 1.4) along the move in planet-local space. With no planet,
				// the rotation is identity and the origin is zero. Moves shorter than 1e-10 are
				// not cast.
				if (num45 > 1E-10)
				{
					VectorLF3 vectorLF25 = b2 / num45; ;
					Vector3 origin = Maths.QInvRotateLF(rotation, uPosition2 - vectorLF2);
					Vector3 direction = Maths.QInvRotateLF(rotation, vectorLF25);
					Ray ray = new Ray(origin, direction);
					RaycastHit raycastHit;
					if (Physics.SphereCast(ray, 1.4f, out raycastHit, (float)num45, 524288, QueryTriggerInteraction.Collide))
					{
						Vector3 normal = raycastHit.normal;
						VectorLF3 vectorLF26 = Maths.QRotateLF(rotation, normal);
						double distance = (double)raycastHit.distance;
						// Stops 0.01 before the hit and 0.01 off the surface. The remaining move
						// is split into a part along the surface, kept at 70%, and a part along
						// the normal, reversed to 20% and forced to point away from the surface.
						uPosition2 += vectorLF25 * (distance - 0.01) + vectorLF26 * 0.01;
						num45 -= distance;
						if (num45 < 0.0)
						{
							num45 = 0.0;
						}
						b2 = vectorLF25 * num45;
						VectorLF3 vectorLF27;
						VectorLF3 vectorLF28;
						Maths.HorzVertVector(b2, vectorLF26, out vectorLF27, out vectorLF28);
						vectorLF27 *= 0.699999988079071;
						vectorLF28 *= -0.20000000298023224;
						if (VectorLF3.Dot(vectorLF28, vectorLF26) < 0.0)
						{
							vectorLF28 = -vectorLF28;
						}
						VectorLF3 vectorLF29 = vectorLF27 + vectorLF28 - (a - vectorLF24);
						vectorLF24 = uPosition2 + vectorLF29;
						if (!this.player.warping)
						{
							// Outside warp, velocity becomes the slid displacement per second, so
							// sliding persists into later ticks.
							this.player.uVelocity = vectorLF29 / num;
						}
					}
				}
				this.player.uPosition = vectorLF24;
			}
			this.controller.gameData.DetermineRelative();
			// Clamp to playable area.
			if (this.player.uPosition.x < -480000000.0)
			{
				this.player.uPosition.x = -480000000.0;
			}
			else if (this.player.uPosition.x > 480000000.0)
			{
				this.player.uPosition.x = 480000000.0;
			}
			if (this.player.uPosition.y < -240000000.0)
			{
				this.player.uPosition.y = -240000000.0;
			}
			else if (this.player.uPosition.y > 240000000.0)
			{
				this.player.uPosition.y = 240000000.0;
			}
			if (this.player.uPosition.z < -480000000.0)
			{
				this.player.uPosition.z = -480000000.0;
			}
			else if (this.player.uPosition.z > 480000000.0)
			{
				this.player.uPosition.z = 480000000.0;
			}
			// Planet-local visual velocity at 80%, capped at magnitude 110, is passed as
			// moveVelocity to the walk, drift and fly actions, so switching actions keeps
			// momentum.
			Vector3 vector10 = Vector3.zero;
			if (localPlanet != null)
			{
				vector10 = Maths.QInvRotate(rotation, this.visual_uvel);
				vector10 *= 0.8f;
				vector10 = Vector3.ClampMagnitude(vector10, 110f);
			}
			if (localStar != null)
			{
				// A star is "entered" inside an ellipsoid of radius (systemRadius+1)*40000 whose
				// vertical axis is 1/2.5 as long, from the 6.25 factor. Arrival is registered
				// once, and not while warping; leaving resets curTravelStar to 0.
				double num47 = ((double)localStar.systemRadius+1) * 40000.0;
				double num48 = num47 * num47;
				VectorLF3 vectorLF30 = this.player.uPosition - localStar.uPosition;
				if (vectorLF30.x * vectorLF30.x + 6.25 * vectorLF30.y * vectorLF30.y + vectorLF30.z * vectorLF30.z <= num48)
				{
					if (this.controller.curTravelStar == 0 && !this.player.warping)
					{
						this.controller.curTravelStar = localStar.id;
						this.controller.gameData.history.RegFeatureKey(3000000 + localStar.id);
						this.controller.NotifyOnTravelToStar(localStar);
					}
				}
				else
				{
					this.controller.curTravelStar = 0;
				}
			}
			else
			{
				this.controller.curTravelStar = 0;
			}
			this.controller.actionWalk.rtsVelocity = Vector3.zero;
			this.controller.actionWalk.moveVelocity = vector10;
			this.controller.actionDrift.rtsVelocity = Vector3.zero;
			this.controller.actionDrift.moveVelocity = vector10;
			this.controller.actionFly.rtsVelocity = Vector3.zero;
			this.controller.actionFly.moveVelocity = vector10;
			this.ThrowSolarSailLogic_Sandbox();
		}
		else
		{
			// sailCounter counts consecutive sailing ticks and restarts when sailing stops.
			this.sailCounter = 0;
		}
		// Fast-travel polling. While a target planet is set, the movement state is forced to Drift
		// (gas giant) or Walk. A loaded factory finishes the trip. A factory not yet loading
		// restarts the request, and one that is loading is waited on.
		if (this.fastTravelTargetPlanet != null)
		{
			this.controller.movementStateInFrame = ((this.fastTravelTargetPlanet.type == EPlanetType.Gas) ? EMovementState.Drift : EMovementState.Walk);
			if (this.fastTravelTargetPlanet.factoryLoaded)
			{
				this.FastTravelToPlanetFinally(this.fastTravelTargetPlanet);
				return;
			}
			if (!this.fastTravelTargetPlanet.factoryLoading)
			{
				this.StartFastTravelToPlanet(this.fastTravelTargetPlanet);
				return;
			}
		}
		else
		{
			this.fastTravelling = false;
		}
	}

	/// <summary>
	/// Keeps pos outside hitRadius by snapping it onto that sphere. Between hitRadius and
	/// softRadius it damps inward speed and pushes outward. If the heading would pass within
	/// hitRadius + 85% of the shell, it bends velocity to skim that sphere. The shell thickness is
	/// at least 1.
	/// </summary>
	public void SoftLimit(VectorLF3 center, double hitRadius, double softRadius, float strength, ref VectorLF3 pos, ref VectorLF3 vel)
	{
		VectorLF3 vectorLF = pos - center;
		double num = vectorLF.magnitude ;
		VectorLF3 vectorLF2 = vectorLF.normalized;
		VectorLF3 v = -vectorLF2;
		VectorLF3 normalized = vel.normalized;
		double magnitude = vel.magnitude;
		if (num < hitRadius)
		{
			vectorLF = vectorLF2 * hitRadius;
			num = hitRadius;
		}
		pos = center + vectorLF;
		double num2 = num - hitRadius;
		double num3 = softRadius - hitRadius;
		if (num3 < 1.0)
		{
			num3 = 1.0;
		}
		double num4 = vel.x * v.x + vel.y * v.y + vel.z * v.z;
		VectorLF3 vectorLF3 = v * Math.Max(0.0, num4);
		VectorLF3 vectorLF4 = vel - vectorLF3;
		// num5 is depth in the shell: 0 at hitRadius and 1 at softRadius. num6 runs from 1 toward
		// strength. With strength 1 and num5=0.5, inward speed is scaled by sqrt(0.45) ≈ 0.67 and
		// the outward push is 5.
		double num5 = num2 / num3;
		if (num5 < 1.0)
		{
			double num6 = (double)Mathf.Lerp(1f, strength, (float)Math.Pow(num5, 0.1));
			double num7 = (double)Mathf.Lerp(1f, (float)Math.Pow(num5 * 0.9, 0.5), (float)(num6 * num6));
			vectorLF3 *= num7;
			vel = vectorLF4 + vectorLF3 + vectorLF2 * ((1.0 - num5) * 10.0) * num6;
		}
		// num8 is the distance ahead to closest approach, and num10 is the miss distance. num11 is
		// the distance to where the path enters the avoidance sphere. Avoidance fades in as that
		// entry falls within 1.5 s of travel and as the miss drops below 87.5% of num9.
		double num8 = -(normalized.x * vectorLF.x + normalized.y * vectorLF.y + normalized.z * vectorLF.z);
		if (num8 > 0.0)
		{
			double num9 = hitRadius + num3 * 0.85;
			double num10 = Math.Sqrt(num * num - num8 * num8 + 1E-06);
			if (num10 < num9)
			{
				double num11 = num8 - Math.Sqrt(num9 * num9 - num10 * num10);
				if (num11 < 0.0)
				{
					num11 = 0.0;
				}
				double num12 = Maths.Clamp01((1.0 - num11 / (magnitude * 1.5)) * 1.1);
				double num13 = Maths.Clamp01((1.0 - num10 / num9) * 8.0);
				double num14 = num12 * num13 * (double)Maths.Clamp01(strength);
				if (num14 > 0.0)
				{
					// Aims at the point on the avoidance sphere toward the closest approach and
					// keeps the original speed.
					VectorLF3 a = normalized * num8 + vectorLF;
					a = a.normalized * num9 - vectorLF;
					VectorLF3 vectorLF5 = a.normalized * magnitude;
					vel = vectorLF5 * num14 + vel * (1.0 - num14);
				}
			}
		}
	}

	/// <summary>
	/// Cost = thrustPowerPerAcc * reactorPowerConsRatio * 3 * |force| * dt * energy_scale * scale.
	/// Below 1 it is free and returns 1. Above 1% availability it drains energy and scales force by
	/// the fraction delivered; otherwise it zeroes force and returns 0.
	/// </summary>
	public double UseSailEnergy(ref VectorLF3 force, double dt, double scale = 1.0)
	{
		float num = 1f;
		float num2 = 3f;
		double num3 = this.player.mecha.reactorPowerConsRatio;
		double num4 = this.mecha.thrustPowerPerAcc * num3 * (double)num2 * force.magnitude * dt * this.energy_scale * scale;
		if (num4 < 1.0)
		{
			return 1.0;
		}
		double num5;
		this.mecha.QueryEnergy(num4, out num5, out num);
		if (num > 0.01f)
		{
			if (num4 > 0.0)
			{
				this.mecha.MarkEnergyChange(4, -num4);
			}
			num = this.mecha.UseEnergy(num4);
			if ((double)num < 0.99999)
			{
				force *= (double)num;
			}
			return (double)num;
		}
		force = VectorLF3.zero;
		return 0.0;
	}

	/// <summary>
	/// Scalar variant. It uses |dvel|, has no dt and leaves scaling to the caller, which multiplies
	/// by the returned fraction.
	/// </summary>
	public double UseSailEnergy(double dvel, double scale = 1.0)
	{
		float num = 1f;
		double num2 = this.player.mecha.reactorPowerConsRatio;
		float num3 = 3f;
		double num4 = this.mecha.thrustPowerPerAcc * num2 * (double)num3 * Math.Abs(dvel) * this.energy_scale * scale;
		if (num4 < 1.0)
		{
			return 1.0;
		}
		double num5;
		this.mecha.QueryEnergy(num4, out num5, out num);
		if (num > 0.01f)
		{
			if (num4 > 0.0)
			{
				this.mecha.MarkEnergyChange(4, -num4);
			}
			num = this.mecha.UseEnergy(num4);
			return (double)num;
		}
		return 0.0;
	}

	/// <summary>
	/// Same as the force overload but without dt, because dvel is a one-off velocity change rather
	/// than a force held over time.
	/// </summary>
	public double UseSailEnergy(ref VectorLF3 dvel, double scale = 1.0)
	{
		float num = 1f;
		double num2 = this.player.mecha.reactorPowerConsRatio;
		float num3 = 3f;
		double num4 = this.mecha.thrustPowerPerAcc * num2 * (double)num3 * dvel.magnitude * this.energy_scale * scale;
		if (num4 < 1.0)
		{
			return 1.0;
		}
		double num5;
		this.mecha.QueryEnergy(num4, out num5, out num);
		if (num > 0.01f)
		{
			if (num4 > 0.0)
			{
				this.mecha.MarkEnergyChange(4, -num4);
			}
			num = this.mecha.UseEnergy(num4);
			if ((double)num < 0.99999)
			{
				dvel *= (double)num;
			}
			return (double)num;
		}
		dvel = VectorLF3.zero;
		return 0.0;
	}

	/// <summary>
	/// Holding cost scales linearly with maxWarpSpeed * warpState * targetAtten * throttle, not
	/// with the exponential speed. Startup cost scales with (1-warpState)³ while warpCommand is
	/// set, so it is largest right after warp starts. More than half the energy must be available
	/// or nothing is drained and false is returned.
	/// </summary>
	public bool UseWarpEnergy(double dt, double scale = 1.0)
	{
		double num = this.mecha.maxWarpSpeed * (double)this.player.warpState * this.targetAtten * this.warpSpeedControl;
		double a = (double)this.mecha.maxWarpSpeed * (this.player.warpCommand ? Math.Pow((double)(1f - this.player.warpState), 3.0) : 0.0);
		double num2 = this.mecha.reactorPowerConsRatio;
		double num3 = ((double)this.mecha.warpKeepingPowerPerSpeed * num + (double)this.mecha.warpStartPowerPerSpeed * a) * dt * this.energy_scale * scale;
		num3 *= num2;
		if (num3 < 1.0)
		{
			return true;
		}
		float num4 = 1f;
		double num5;
		this.mecha.QueryEnergy(num3, out num5, out num4);
		if (num4 > 0.5f)
		{
			if (num3 > 0.0)
			{
				this.mecha.MarkEnergyChange(9, -num3);
			}
			this.mecha.UseEnergy(num3);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sandbox only: while in a star system but not at a planet, the cursor +/- keys cycle the
	/// target orbit between 0 and orbitCursor-1. With the required item held and confirm pressed,
	/// one sail is thrown per tick.
	/// </summary>
	public void ThrowSolarSailLogic_Sandbox()
	{
		GameData gameData = GameMain.data;
		if (GameMain.sandboxToolsEnabled)
		{
			if (gameData != null)
			{
				StarData localStar = gameData.localStar;
				if (localStar != null && gameData.localPlanet == null)
				{
					int index = localStar.index;
					DysonSphere dysonSphere = gameData.CreateDysonSphere(index);
					if (VFInput._cursorPlusKey.onDown)
					{
						this.throwSolarSailOrbit++;
						if (this.throwSolarSailOrbit == dysonSphere.swarm.orbitCursor)
						{
							this.throwSolarSailOrbit = 0;
						}
					}
					if (VFInput._cursorMinusKey.onDown)
					{
						this.throwSolarSailOrbit--;
						if (this.throwSolarSailOrbit == -1)
						{
							this.throwSolarSailOrbit = dysonSphere.swarm.orbitCursor - 1;
						}
					}
					if (dysonSphere != null && this.player.inhandItemId == 1501 && this.player.inhandItemCount > 0 && VFInput.rtsConfirm.pressing)
					{
						// Sail lifetime is solarSailLife seconds at 60 ticks per second. Example:
						// 90 gives an expiry 5400 ticks ahead.
						int num = (int)(GameMain.history.solarSailLife * 60f + 0.1f);
						long gameTick = GameMain.gameTick;
						long t = gameTick + (long)num;
						Transform transform = GameCamera.main.transform;
						// Sails spawn 800 ahead of the camera, in coordinates relative to the
						// star, spread randomly by 100. They inherit the player's velocity plus 3
						// along the cursor ray and 1% random jitter.
						VectorLF3 b = transform.position + gameData.relativePos - localStar.uPosition;
						VectorLF3 vectorLF = transform.forward;
						Ray ray;
						// On the combat screen the ray comes from the on-screen cursor's position
						// instead of the mouse.
						if (VFInput.inCombatScreenGUI)
						{
							Vector3 position = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
							Vector3 position2 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(position);
							ray = GameCamera.main.ScreenPointToRay(position2);
						}
						else
						{
							ray = GameCamera.main.ScreenPointToRay(Input.mousePosition);
						}
						int num2 = (this.player.inhandItemCount>1)?1:this.player.inhandItemCount;
						for (int i = 0; i < num2; i++)
						{
							Vector3 p = b + vectorLF * 800.0 + RandomTable.SphericNormal(ref this.throwSolarSailSeed, 100.0);
							Vector3 v = this.player.uVelocity + (VectorLF3)ray.direction * 3.0 + RandomTable.SphericNormal(ref this.throwSolarSailSeed, this.player.uVelocity.magnitude * 0.01);
							DysonSail sail = default(DysonSail);
							sail.px = p.x;
							sail.py = p.y;
							sail.pz = p.z;
							sail.vx = v.x;
							sail.vy = v.y;
							sail.vz = v.z;
							sail.gs = 1f;
							int num3 = this.throwSolarSailOrbit;
							if (num3 <= 0)
							{
								num3 = 30;
							}
							dysonSphere.swarm.AddSolarSail(sail, num3, t);
							this.player.SetHandItemCount_Unsafe(this.player.inhandItemCount - 1);
						}
					}
				}
			}
		}
	}

	public bool fastTravelling { get; private set; }

	/// <summary>
	/// Cancels warp, stops the player and clears inspection and orders before the jump.
	/// </summary>
	public void PrepareForFastTravel()
	{
		if (this.player.warping)
		{
			this.player.warpCommand = false;
		}
		this.player.uVelocity=VectorLF3.zero;
		this.player.controller.actionInspect.InspectNothing();
		this.player.ClearOrders();
	}

	/// <summary>
	/// Target is the planet's birth point rotated into universal space. Calling this sets
	/// fastTravelTargetPlanet, which makes GameTick poll until the factory loads.
	/// </summary>
	public void StartFastTravelToPlanet(PlanetData destPlanet)
	{
		this.fastTravelTargetPlanet = destPlanet;
		Vector3 v = destPlanet.birthPoint;
		this.fastTravelTargetLPos = v;
		this.fastTravelTargetUPos = destPlanet.uPosition + destPlanet.runtimeRotation * v;
		this.StartFastTravelToUPosition(this.fastTravelTargetUPos);
	}

	public void StartFastTravelToUPosition(VectorLF3 uPos)
	{
		this.PrepareForFastTravel();
		this.player.controller.SetDesireUPosition(uPos);
		this.fastTravelling = true;
	}

	/// <summary>
	/// Regenerates birth points and recomputes the target from them. Gas giants raise the spot 20
	/// along the local up. The player's local transform and universal pose are both set. Clearing
	/// fastTravelTargetPlanet ends GameTick's polling.
	/// </summary>
	public void FastTravelToPlanetFinally(PlanetData planet)
	{
		Player mainPlayer = GameMain.mainPlayer;
		planet.GenBirthPoints();
		this.fastTravelTargetUPos = planet.uPosition + planet.runtimeRotation * planet.birthPoint;
		this.fastTravelTargetLPos = Maths.QInvRotateLF(planet.runtimeRotation, this.fastTravelTargetUPos - planet.uPosition);
		Vector3 vector = this.fastTravelTargetLPos;
		vector += ((planet.type == EPlanetType.Gas) ? (vector.normalized * 20f) : Vector3.zero);
		Quaternion quaternion = Maths.SphericalRotation(vector, 0f);
		mainPlayer.transform.localPosition = vector;
		mainPlayer.transform.localRotation = quaternion;
		mainPlayer.transform.localScale = Vector3.one;
		mainPlayer.uPosition = this.fastTravelTargetUPos;
		mainPlayer.uRotation = planet.runtimeRotation * quaternion;
		mainPlayer.uVelocity = VectorLF3.zero;
		this.SetPlayerStatesAfterFastTravel();
		this.fastTravelling = false;
		this.fastTravelTargetLPos = Vector3.zero;
		this.fastTravelTargetUPos = VectorLF3.zero;
		this.fastTravelTargetPlanet = null;
	}

	/// <summary>
	/// Walk only on a non-gas planet within 10 of the surface; every other case, including no
	/// planet, drifts.
	/// </summary>
	public void SetPlayerStatesAfterFastTravel()
	{
		if (this.player.planetData != null)
		{
			PlanetData planetData = this.player.planetData;
			VectorLF3 vectorLF = this.player.uPosition - planetData.uPosition;
			double d = vectorLF.magnitude - planetData.realRadius;
			if (planetData.type != EPlanetType.Gas && d < 10.0)
			{
				EMovementState movementState = this.player.movementState = EMovementState.Walk;
				this.controller.movementStateInFrame = movementState;
				return;
			}
			EMovementState movementState2 = this.player.movementState = EMovementState.Drift;
			this.controller.movementStateInFrame = movementState2;
			return;
		}
		else
		{
			EMovementState movementState3 = this.player.movementState = EMovementState.Drift;
			this.controller.movementStateInFrame = movementState3;
		}
	}

	/// <summary>
	/// Steering-input ramp: input is scaled by Clamp01 of this, and it rises 1/60 per tick up to 1.
	/// </summary>
	private double input_cd = -0.6;

	/// <summary>
	/// Acceleration for the current tick (gravity plus compensation), rebuilt every sailing tick.
	/// </summary>
	private VectorLF3 uForce = VectorLF3.zero;

	/// <summary>
	/// Velocity relative to the partly co-moving planet frame; speed limits, braking and landing
	/// tests use it.
	/// </summary>
	public VectorLF3 visual_uvel = VectorLF3.zero;

	public Mecha mecha;

	public Transform model;

	public PlayerNavigation navigation;

	public GalaxyData galaxy;

	/// <summary>
	/// Upper bound on one boost step; the lower bound is 7.
	/// </summary>
	public double max_acc = 20.0;

	/// <summary>
	/// Multiplies every sail and warp energy cost; GameTick sets 0 during the guide and 1
	/// otherwise.
	/// </summary>
	public double energy_scale = 1.0;

	/// <summary>
	/// Recent-input feedback values in [0, 1], raised by steering, boosting and braking and decayed
	/// each tick.
	/// </summary>
	public double input_aff_0;

	public double input_aff_1;

	public double input_aff_2;

	public SailPoser sailPoser;

	public int sailCounter;
	
	/// <summary>
	/// Shared by all instances: disables gravity and star orbit correction and lowers the forward
	/// speed floor to 5.
	/// </summary>
	public static bool dndMode;
	
	private int throwSolarSailOrbit;

	/// <summary>
	/// Seed advanced by each RandomTable.SphericNormal call when throwing sails.
	/// </summary>
	private int throwSolarSailSeed;

	private Vector3 fastTravelTargetLPos = Vector3.zero;

	private VectorLF3 fastTravelTargetUPos = Vector3.zero;

	/// <summary>
	/// Non-null while a fast travel is pending; GameTick polls it each tick.
	/// </summary>
	private PlanetData fastTravelTargetPlanet;
}
