/*
 * Drives the player's sound effects each frame from movement and game state. Start creates four
 * looping VFAudio clips (drift, two flight layers and mining) and flags each as occupied. Update
 * then starts, stops and scales those clips, fires one-shot landing, water-splash and
 * vegetation-collision sounds, and manages a warp loop; OnDestroy releases the four clips.
 * Altitude above the local planet's surface, capped at 1000, sets the landing volume and blends
 * the atmosphere and space flight layers. The prebuild and build handlers play one-shots at a
 * given position rather than attached to the player.
 */
using System;
using UnityEngine;

public class PlayerAudio : MonoBehaviour
{
	private void Start()
	{
		// Update uses controller, footsteps and the four clips set here, so Start must run before
		// it.
		this.controller = this.player.controller;
		this.footsteps = base.GetComponent<PlayerFootsteps>();
		this.driftAudio = VFAudio.Create("drift", base.transform, Vector3.zero, false, 0);
		this.driftAudio.occupied = true;
		this.flyAudio0 = VFAudio.Create("fly-atmos", base.transform, Vector3.zero, false, 0);
		this.flyAudio0.occupied = true;
		this.flyAudio1 = VFAudio.Create("fly-space", base.transform, Vector3.zero, false, 0);
		this.flyAudio1.occupied = true;
		this.mining = VFAudio.Create("mecha-mining", base.transform, Vector3.zero, false, 0);
		this.mining.occupied = true;
		this.driftAudio.fadeInDuration = 0.3f;
		this.flyAudio0.fadeInDuration = 0.3f;
		this.flyAudio1.fadeInDuration = 0.3f;
		this.mining.fadeInDuration = 0.1f;
		this.driftAudio.fadeOutDuration = 0.3f;
		this.flyAudio0.fadeOutDuration = 0.5f;
		this.flyAudio1.fadeOutDuration = 0.4f;
		this.mining.fadeOutDuration = 0.1f;
		this.flying_thrust_inc = 1f;
	}

	private void OnDestroy()
	{
		if (this.driftAudio != null)
		{
			// The four clips are unflagged before they are stopped and their references dropped.
			this.driftAudio.occupied = false;
			this.flyAudio0.occupied = false;
			this.flyAudio1.occupied = false;
			this.mining.occupied = false;
			this.driftAudio.Stop();
			this.flyAudio0.Stop();
			this.flyAudio1.Stop();
			this.mining.Stop();
			this.driftAudio = null;
			this.flyAudio0 = null;
			this.flyAudio1 = null;
			this.mining = null;
		}
	}

	private void Update()
	{
		// flag means the game is running outside the menu demo; flag2 also requires the guide to
		// be complete and more than 10 ticks to have passed, which keeps one-shot sounds quiet
		// right after loading.
		bool flag = GameMain.isRunning && !GameMain.instance.isMenuDemo;
		bool flag2 = GameMain.data.guideComplete && GameMain.gameTick > 10L;
		PlanetData localPlanet = GameMain.localPlanet;
		PlanetPhysics planetPhysics = (localPlanet == null) ? null : localPlanet.physics;
		PlanetFactory planetFactory = (localPlanet == null) ? null : localPlanet.factory;
		// num is the altitude above the surface, or 1000 with no local planet; num2 is the
		// atmosphere weight, 1 at or below ionHeight-20 and 0 at or above ionHeight+10.
		float num = 1000f;
		float num2 = 0f;
		if (localPlanet != null)
		{
			num = this.player.transform.localPosition.magnitude - localPlanet.realRadius;
			if (num > 1000f)
			{
				num = 1000f;
			}
			// With ionHeight 60 and altitude 55, num2 is (70-55)/30 = 0.5.
			num2 = Mathf.Clamp01((localPlanet.ionHeight + 10f - num) / 30f);
			// Below Fly, maxAltitude tracks the peak of a jump or fall; while flying it is pinned
			// to 15, so touching down after flight plays the landing at full volume (15/25+0.5
			// clamps to 1).
			if (this.player.movementState < EMovementState.Fly)
			{
				if (this.controller.actionDrift.inWater)
				{
					if (this.maxAltitude > 1f && flag && flag2 && localPlanet.waterItemId > 0)
					{
						VFAudio vfaudio = VFAudio.Create("landing-water", base.transform, Vector3.zero, false, 0);
						// A drop from 2.5 gives 2.5/5+0.5 = 1; only drops above 1 make a splash.
						vfaudio.volumeMultiplier = Mathf.Clamp01(this.maxAltitude / 5f + 0.5f);
						vfaudio.Play();
						this.footsteps.PlayFootstepEffect(true, 0f, true);
						this.footsteps.PlayFootstepEffect(false, 0f, true);
					}
					this.maxAltitude = 0f;
				}
				if (this.controller.actionWalk.isGrounded)
				{
					if (this.maxAltitude > 3f && flag && GameMain.gameTick > 120L)
					{
						VFAudio vfaudio2 = VFAudio.Create("landing", base.transform, Vector3.zero, false, 0);
						// A 10-unit fall gives 10/25+0.5 = 0.9; falls of 3 or less make no sound.
						vfaudio2.volumeMultiplier = Mathf.Clamp01(this.maxAltitude / 25f + 0.5f);
						vfaudio2.Play();
					}
					this.maxAltitude = 0f;
				}
				else
				{
					float num3 = num;
					if (num3 > this.maxAltitude)
					{
						this.maxAltitude = num3;
					}
				}
			}
			else
			{
				this.maxAltitude = 15f;
			}
			// Above a speed of about 3.16 (squared speed 10), colliders on layer mask 1024 within
			// 1.8 of the player are mapped to planet collider data. Each vegetation hit with a
			// collision sound plays it, throttled by vegeCollideColdTime.
			if (this.controller.velocity.sqrMagnitude > 10f && planetPhysics != null)
			{
				// overlapResult holds 16 slots, so at most 16 colliders are examined per frame.
				int num4 = Physics.OverlapSphereNonAlloc(base.transform.localPosition, 1.8f, this.overlapResult, 1024, QueryTriggerInteraction.Collide);
				for (int i = 0; i < num4; i++)
				{
					int num5 = planetPhysics.nearColliderLogic.FindColliderId(this.overlapResult[i]);
					ColliderData colliderData = planetPhysics.GetColliderData(num5);
					if (colliderData.objType == EObjectType.Vegetable && colliderData.objId > 0)
					{
						VegeData vegeData = planetFactory.vegePool[colliderData.objId];
						VegeProto vegeProto = LDB.veges.Select((int)vegeData.protoId);
						if (vegeProto != null && vegeProto.CollideAudio > 0 && this.vegeCollideColdTime <= 0f && flag && flag2)
						{
							VFAudio.Create(vegeProto.CollideAudio, base.transform, Vector3.zero, true, 0);
							// The cooldown is a random 0.1 to 0.33 seconds. It is counted down by
							// Time.deltaTime below and clamped at 0.
							this.vegeCollideColdTime = UnityEngine.Random.value * 0.23f + 0.1f;
						}
					}
				}
			}
		}
		if (this.player.warpState > 0f && flag)
		{
			// The warp loop is recreated whenever it is missing or has stopped. It restarts from
			// time 0 at zero volume, and its volume then follows warpState every frame.
			if (this.warpingAudio == null || !this.warpingAudio.isPlaying)
			{
				this.warpingAudio = VFAudio.Create("warp-during", base.transform, Vector3.zero, false, 0);
				this.warpingAudio.audioSource.time = 0f;
				this.warpingAudio.volumeMultiplier = 0f;
				this.warpingAudio.Play();
			}
			if (this.warpingAudio != null)
			{
				this.warpingAudio.volumeMultiplier = this.player.warpState;
			}
		}
		else
		{
			if (this.warpingAudio != null && this.warpingAudio.isPlaying)
			{
				this.warpingAudio.Stop();
			}
			if (this.warpingAudio != null)
			{
				this.warpingAudio.volumeMultiplier = 0f;
			}
			// Dropping the reference outside warp makes the next warp create a fresh clip.
			this.warpingAudio = null;
		}
		if (this.vegeCollideColdTime > 0f)
		{
			this.vegeCollideColdTime -= Time.deltaTime;
		}
		else
		{
			this.vegeCollideColdTime = 0f;
		}
		if (this.player.movementState == EMovementState.Drift && flag)
		{
			if (!this.driftAudio.isPlaying)
			{
				this.driftAudio.Play();
			}
		}
		else if (this.driftAudio.isPlaying)
		{
			this.driftAudio.Stop();
		}
		if (this.player.movementState >= EMovementState.Fly && flag)
		{
			if (!this.flyAudio0.isPlaying)
			{
				this.flyAudio0.Play();
			}
			if (!this.flyAudio1.isPlaying)
			{
				this.flyAudio1.Play();
			}
			if (this.controller.actionFly.targetAltitude > num)
			{
				// The thrust boost eases toward 1 plus up to 0.8 while the target altitude is
				// above the current one; a gap of 2 or more gives the full 1.8. It eases back to 1
				// at rate 0.15.
				this.flying_thrust_inc = Mathf.Lerp(this.flying_thrust_inc, 1f + 0.8f * Mathf.Clamp01((this.controller.actionFly.targetAltitude - num) * 0.5f), 0.11f);
			}
			else
			{
				this.flying_thrust_inc = Mathf.Lerp(this.flying_thrust_inc, 1f, 0.15f);
			}
			this.flyAudio0.volumeMultiplier = num2 * this.flying_thrust_inc;
			// At altitude 200 with num2 0, this gives 1 × clamp01(0.6×1.4) = 0.84. From altitude
			// 500 up, including the no-planet value of 1000, the space layer is silent.
			this.flyAudio1.volumeMultiplier = Mathf.Clamp01((1f - num2) * 1.6f) * Mathf.Clamp01((1f - num / 500f) * 1.4f);
		}
		else
		{
			if (this.flyAudio0.isPlaying)
			{
				this.flyAudio0.Stop();
			}
			if (this.flyAudio1.isPlaying)
			{
				this.flyAudio1.Stop();
			}
			this.flyAudio0.volumeMultiplier = 0f;
			this.flyAudio1.volumeMultiplier = 0f;
			// Resetting here keeps a stale boost out of the next flight.
			this.flying_thrust_inc = 1f;
		}
		// The mining loop plays while the mine action has a positive miningId.
		if (this.player.controller.actionMine.miningId > 0)
		{
			if (!this.mining.isPlaying)
			{
				this.mining.Play();
				return;
			}
		}
		else if (this.mining.isPlaying)
		{
			this.mining.Stop();
		}
	}

	/// <summary>
	/// Positioned by the build command's target, with no parent transform.
	/// </summary>
	private void OnPreBuildErrorSound()
	{
		VFAudio.Create("prebuild-error", null, this.player.controller.cmd.target, false, 0).Play();
	}

	private void OnPreBuildSound()
	{
		VFAudio.Create("prebuild", null, this.player.controller.cmd.target, false, 0).Play();
	}

	private void OnBuildSound(Vector3 _pos)
	{
		VFAudio.Create("build", null, _pos, false, 0).Play();
	}

	public Player player;

	public PlayerController controller;

	private PlayerFootsteps footsteps;

	private VFAudio miningAudio;

	private VFAudio warpingAudio;

	private VFAudio vegeCollideAudio;

	/// <summary>
	/// Seconds left before another vegetation collision sound may play.
	/// </summary>
	private float vegeCollideColdTime;

	/// <summary>
	/// Highest altitude since the last ground or water contact, in the same units as num.
	/// </summary>
	private float maxAltitude;

	private VFAudio driftAudio;

	private VFAudio flyAudio0;

	private VFAudio flyAudio1;

	private VFAudio mining;

	private float flying_thrust_inc = 1f;

	/// <summary>
	/// Reused by OverlapSphereNonAlloc each frame, so the query allocates nothing.
	/// </summary>
	private Collider[] overlapResult = new Collider[16];
}
