/*
 * Plays footstep sounds and foot dust or splash particles for the player on a planet surface.
 * LateUpdate keeps the foot emitters on the foot bones and derives a step counter from the
 * fast-run animation time. On each new step it casts a short ray down from the stepping foot to
 * find ground, a biome coordinate and water; landing and jumping do the same from the body
 * position. PlayFootstepSound picks an audio event from the planet's ambient description, and
 * PlayFootstepEffect tints and sizes the particle systems before playing a foot emitter. Three
 * area checks (reform zones, enemy bases and one ruin model) override the sound or suppress the
 * particles.
 */
using UnityEngine;

public class PlayerFootsteps : MonoBehaviour
{
	private void Start()
	{
		// animator must be assigned before Start; every later check reads player.
		this.player = this.animator.player;
	}

	private void Update()
	{
		this.lFootEffect.transform.position = this.lFootDummy.transform.position;
		this.rFootEffect.transform.position = this.rFootDummy.transform.position;
	}

	private void LateUpdate()
	{
		// The emitters are moved again here, after animation has posed the foot dummies this
		// frame.
		this.lFootEffect.transform.position = this.lFootDummy.transform.position;
		this.rFootEffect.transform.position = this.rFootDummy.transform.position;
		AnimationState run_fast = this.animator.run_fast;
		AnimationState run_slow = this.animator.run_slow;
		// The summed weights are squared, then capped at 1. So this value never exceeds 1, and
		// small blends fall under the 0.15 and 0.5 thresholds below.
		float runWeight = Mathf.Min(1f, Mathf.Pow(run_slow.weight + run_fast.weight, 2f));
		if ((run_fast.enabled || run_slow.enabled) && runWeight > 0.15f && this.player.movementState == EMovementState.Walk && GameMain.gameTick > 10L && this.player.controller.actionWalk.isGrounded)
		{
			// Each animation cycle counts as two steps; even indices are the left foot. For
			// example, normalizedTime 1.3 gives phase 2.58: index 2, left, fraction 0.58.
			float stepPhase = run_fast.normalizedTime * 2f - 0.02f;
			int stepIndex = Mathf.FloorToInt(stepPhase);
			bool isLeft = stepIndex % 2 == 0;
			float stepFraction = stepPhase - (float)stepIndex;
			// A step fires only on the first frame its index is seen. If that frame's fraction is
			// already 0.3 or more, there is no sound, and from 0.5 there is no dust.
			if (this.lastTriggeredFoot != stepIndex)
			{
				this.lastTriggeredFoot = stepIndex;
				Vector3 origin = (isLeft ? this.lFootDummy : this.rFootDummy).position;
				Vector3 up = origin.normalized;
				// The ray starts one unit above the foot along the planet's up and is cast two
				// units down, so it covers one unit above the foot to one unit below.
				origin += up;
				Ray ray = new Ray(origin, -up);
				float groundDist = 100f;
				float waterDist = 100f;
				// If nothing is hit, the distances stay at 100 and biomo stays at -1.
				float biomo = -1f;
				RaycastHit groundHit;
				if (Physics.Raycast(ray, out groundHit, 2f, 512, QueryTriggerInteraction.Collide))
				{
					groundDist = groundHit.distance;
					biomo = groundHit.textureCoord2.x;
				}
				RaycastHit waterHit;
				if (Physics.Raycast(ray, out waterHit, 2f, 16, QueryTriggerInteraction.Collide))
				{
					// Adding 0.1 means ground wins a tie, because water is chosen only when
					// waterDist < groundDist.
					waterDist = waterHit.distance + 0.1f;
				}
				if (stepFraction < 0.3f && groundDist < 1.8f && (0 < this.lastTriggeredFoot || stepIndex < 2))
				{
					this.PlayFootstepSound(runWeight, biomo, waterDist < groundDist);
				}
				// The cast length is 2, so any hit passes the distance test of 3.
				if (stepFraction < 0.5f && runWeight > 0.5f && (groundDist < 3f || waterDist < 3f))
				{
					this.PlayFootstepEffect(isLeft, biomo, waterDist < groundDist);
				}
			}
		}
		// This fires on every even frame while groundedTime is in that window, so a landing can
		// play more than once.
		if (this.animator.groundedTime < 0.1f && this.animator.groundedTime > 0.001f && Time.frameCount % 2 == 0)
		{
			Vector3 landOrigin = this.player.transform.position;
			Vector3 landUp = landOrigin.normalized;
			landOrigin += landUp;
			Ray landRay = new Ray(landOrigin, -landUp);
			float landGroundDist = 100f;
			float landWaterDist = 100f;
			float landBiomo = -1f;
			RaycastHit landGroundHit;
			if (Physics.Raycast(landRay, out landGroundHit, 2f, 512, QueryTriggerInteraction.Collide))
			{
				landGroundDist = landGroundHit.distance;
				landBiomo = landGroundHit.textureCoord2.x;
			}
			RaycastHit landWaterHit;
			if (Physics.Raycast(landRay, out landWaterHit, 2f, 16, QueryTriggerInteraction.Collide))
			{
				landWaterDist = landWaterHit.distance + 0.1f;
			}
			if (landGroundDist < 2f || landWaterDist < 2f)
			{
				this.PlayFootstepEffect(true, landBiomo, landWaterDist < landGroundDist);
				this.PlayFootstepEffect(false, landBiomo, landWaterDist < landGroundDist);
				this.PlayFootstepSound(1f, landBiomo, landWaterDist < landGroundDist);
			}
		}
		if (this.animator.jumpedTime < 0.23f && this.animator.jumpedTime > 0.13f && Time.frameCount % 2 == 0)
		{
			Vector3 jumpOrigin = this.player.transform.position;
			Vector3 jumpUp = jumpOrigin.normalized;
			jumpOrigin += jumpUp;
			Ray jumpRay = new Ray(jumpOrigin, -jumpUp);
			float jumpGroundDist = 100f;
			float jumpWaterDist = 100f;
			float jumpBiomo = -1f;
			RaycastHit jumpGroundHit;
			if (Physics.Raycast(jumpRay, out jumpGroundHit, 2f, 512, QueryTriggerInteraction.Collide))
			{
				jumpGroundDist = jumpGroundHit.distance;
				jumpBiomo = jumpGroundHit.textureCoord2.x;
			}
			RaycastHit jumpWaterHit;
			if (Physics.Raycast(jumpRay, out jumpWaterHit, 2f, 16, QueryTriggerInteraction.Collide))
			{
				jumpWaterDist = jumpWaterHit.distance + 0.1f;
			}
			if (jumpGroundDist < 2f || jumpWaterDist < 2f)
			{
				// A jump makes dust from both feet only when ground is nearer than water; it plays
				// no sound.
				if (jumpWaterDist > jumpGroundDist)
				{
					this.PlayFootstepEffect(true, jumpBiomo, false);
					this.PlayFootstepEffect(false, jumpBiomo, false);
					return;
				}
			}
		}
	}

	public void PlayFootstepSound(float vol, float biomo, bool water)
	{
		// The biome coordinate picks one of three sound slots: up to 0.8, up to 1.8, or above.
		// Inside a reform zone, and on water near a base or ruin, index 3 replaces the choice.
		AmbientDesc ambientDesc = this.player.planetData.ambientDesc;
		string eventName = "";
		try
		{
			if (!water)
			{
				if ((double)biomo <= 0.8)
				{
					eventName = this.solidSoundEvents[ambientDesc.biomoSound0];
				}
				else if ((double)biomo <= 1.8)
				{
					eventName = this.solidSoundEvents[ambientDesc.biomoSound1];
				}
				else
				{
					eventName = this.solidSoundEvents[ambientDesc.biomoSound2];
				}
				if (this.CheckPlayerInReform())
				{
					eventName = this.solidSoundEvents[3];
				}
			}
			else
			{
				eventName = this.waterSoundEvents;
				if (this.CheckPlayerInBase())
				{
					eventName = this.solidSoundEvents[3];
				}
				if (this.CheckPlayerInBaseRuin())
				{
					eventName = this.solidSoundEvents[3];
				}
			}
		}
		catch
		{
			// Any exception while choosing, such as a bad index, leaves an empty event name.
			// Playback happens only when VFAudio.Create returns an instance.
			eventName = "";
		}
		VFAudio vfaudio = VFAudio.Create(eventName, base.transform, Vector3.zero, false, 8, -1, -1L);
		if (vfaudio != null)
		{
			vfaudio.volumeMultiplier = vol;
			vfaudio.Play();
		}
	}

	public void PlayFootstepEffect(bool lr, float biomo, bool water)
	{
		// No particles are shown in reform zones or near enemy bases or matching ruins.
		if (this.CheckPlayerInReform())
		{
			return;
		}
		if (this.CheckPlayerInBase())
		{
			return;
		}
		if (this.CheckPlayerInBaseRuin())
		{
			return;
		}
		ParticleSystem[] waters = lr ? this.lWaters : this.rWaters;
		ParticleSystem[] smokes = lr ? this.lSmokes : this.rSmokes;
		ParticleSystem footEffect = lr ? this.lFootEffect : this.rFootEffect;
		AmbientDesc ambientDesc = this.player.planetData.ambientDesc;
		Color dustColor = Color.clear;
		float dustStrength = 1f;
		if (!water)
		{
			// Between the three biome colours the dust is blended linearly. For example, biomo
			// 1.25 gives a 25% step from colour 1 toward colour 2. Values at or below 0, including
			// the no-hit -1, use colour 0.
			if ((double)biomo <= 0.0)
			{
				dustColor = ambientDesc.biomoDustColor0;
				dustStrength = ambientDesc.biomoDustStrength0;
			}
			else if ((double)biomo <= 1.0)
			{
				dustColor = Color.Lerp(ambientDesc.biomoDustColor0, ambientDesc.biomoDustColor1, biomo);
				dustStrength = Mathf.Lerp(ambientDesc.biomoDustStrength0, ambientDesc.biomoDustStrength1, biomo);
			}
			else if ((double)biomo <= 2.0)
			{
				dustColor = Color.Lerp(ambientDesc.biomoDustColor1, ambientDesc.biomoDustColor2, biomo - 1f);
				dustStrength = Mathf.Lerp(ambientDesc.biomoDustStrength1, ambientDesc.biomoDustStrength2, biomo - 1f);
			}
			else
			{
				dustColor = ambientDesc.biomoDustColor2;
				dustStrength = ambientDesc.biomoDustStrength2;
			}
		}
		if (FactoryModel.whiteMode0)
		{
			dustColor = new Color(0.7f, 0.7f, 0.7f, 1f);
		}
		// With no ground hit and no water, biomo is -1 and nothing plays. The single | is a
		// non-short-circuit OR with the same result.
		if (biomo >= 0f | water)
		{
			foreach (ParticleSystem waterSystem in waters)
			{
				ParticleSystem.MainModule waterMain = waterSystem.main;
				// The water systems are made transparent on dry ground rather than stopped.
				waterMain.startColor = (water ? Color.white : Color.clear);
			}
			foreach (ParticleSystem smokeSystem in smokes)
			{
				ParticleSystem.MainModule smokeMain = smokeSystem.main;
				smokeMain.startColor = dustColor;
			}
			foreach (ParticleSystem smallSmoke in this.smallSmokes)
			{
				ParticleSystem.MainModule smallMain = smallSmoke.main;
				// The small and large smoke arrays are shared by both feet. With strength 1, small
				// smoke lives 1.0 and starts at size 1.3, and large smoke lives 1.2 and starts at
				// size 4.6.
				smallMain.startLifetime = 0.8f + 0.2f * dustStrength;
				smallMain.startSize = 1.1f + 0.2f * dustStrength;
			}
			foreach (ParticleSystem largeSmoke in this.largeSmokes)
			{
				ParticleSystem.MainModule largeMain = largeSmoke.main;
				largeMain.startLifetime = 1.2f * dustStrength;
				largeMain.startSize = 2.2f + 2.4f * dustStrength;
			}
			footEffect.Play();
		}
	}

	public bool CheckPlayerInReform()
	{
		PlanetData localPlanet = GameMain.localPlanet;
		bool result = false;
		if (localPlanet != null)
		{
			PlanetFactory factory = localPlanet.factory;
			if (factory != null)
			{
				PlatformSystem platformSystem = factory.platformSystem;
				if (platformSystem.reformData != null)
				{
					// Inside reform data, a position with no reform index (-1) counts as in
					// reform; otherwise the reform type decides.
					int reformIndexForPosition = platformSystem.GetReformIndexForPosition(this.player.position);
					int reformType = 0;
					if (reformIndexForPosition > -1)
					{
						reformType = platformSystem.GetReformType(reformIndexForPosition);
						result = platformSystem.IsTerrainMapping(reformType);
					}
					else
					{
						result = true;
					}
				}
				else
				{
					result = false;
				}
			}
		}
		return result;
	}

	public bool CheckPlayerInBase()
	{
		PlanetData localPlanet = GameMain.localPlanet;
		bool result = false;
		if (localPlanet != null)
		{
			PlanetFactory factory = localPlanet.factory;
			if (factory != null)
			{
				ref ObjectPool<DFGBaseComponent> bases = ref factory.enemySystem.bases;
				ref EnemyData[] enemyPool = ref factory.enemyPool;
				// Slot 0 is skipped, and a slot counts only when its stored id equals its index.
				for (int i = 1; i < bases.cursor; i++)
				{
					DFGBaseComponent baseComponent = bases.buffer[i];
					if (baseComponent != null && baseComponent.id == i)
					{
						VectorLF3 pos = enemyPool[baseComponent.enemyId].pos;
						float dx = (float)pos.x - this.player.position.x;
						float dy = (float)pos.y - this.player.position.y;
						float dz = (float)pos.z - this.player.position.z;
						// Squared distance against 126.5625 means within 11.25 units.
						if (dx * dx + dy * dy + dz * dz < 126.5625f)
						{
							return result = true;
						}
					}
				}
			}
		}
		return result;
	}

	public bool CheckPlayerInBaseRuin()
	{
		PlanetData localPlanet = GameMain.localPlanet;
		bool result = false;
		if (localPlanet != null)
		{
			PlanetFactory factory = localPlanet.factory;
			if (factory != null)
			{
				RuinData[] ruinPool = factory.ruinPool;
				Vector3 position = this.player.position;
				float range = 126.5625f;
				float x = position.x;
				float y = position.y;
				float z = position.z;
				HashSystem hashSystemStatic = factory.hashSystemStatic;
				// The shared static hash system's active bucket list is cleared before the query
				// and again on both exit paths, so no results are left in it.
				hashSystemStatic.ClearActiveBuckets();
				int[] hashPool = hashSystemStatic.hashPool;
				int[] bucketOffsets = hashSystemStatic.bucketOffsets;
				int[] bucketCursors = hashSystemStatic.bucketCursors;
				hashSystemStatic.GetBucketIdxesInArea(position, range);
				int[] activeBuckets = hashSystemStatic.activeBuckets;
				int activeBucketsCount = hashSystemStatic.activeBucketsCount;
				for (int i = 0; i < activeBucketsCount; i++)
				{
					int bucket = activeBuckets[i];
					int offset = bucketOffsets[bucket];
					int index = offset;
					int end = offset + bucketCursors[bucket];
					while (index < end)
					{
						int hash = hashPool[index];
						// The top four bits hold a kind tag, and the low 28 bits are the index
						// into ruinPool.
						if (hash != 0 && hash >> 28 == 5)
						{
							int ruinId = hash & 268435455;
							if (ruinId != 0)
							{
								ref RuinData ruin = ref ruinPool[ruinId];
								if (ruin.id == ruinId && ruin.modelIndex == 406)
								{
									float dx = (float)ruin.pos.x - x;
									float dy = (float)ruin.pos.y - y;
									float dz = (float)ruin.pos.z - z;
									if (dx * dx + dy * dy + dz * dz <= range)
									{
										result = true;
										hashSystemStatic.ClearActiveBuckets();
										return result;
									}
								}
							}
						}
						index++;
					}
				}
				hashSystemStatic.ClearActiveBuckets();
			}
		}
		return result;
	}

	private Player player;

	public PlayerAnimator animator;

	public Transform lFootDummy;

	public Transform rFootDummy;

	public ParticleSystem lFootEffect;

	public ParticleSystem rFootEffect;

	public ParticleSystem[] lSmokes;

	public ParticleSystem[] rSmokes;

	public ParticleSystem[] lWaters;

	public ParticleSystem[] rWaters;

	public ParticleSystem[] smallSmokes;

	public ParticleSystem[] largeSmokes;

	public string[] solidSoundEvents;

	public string waterSoundEvents;

	/// <summary>
	/// Holds the last step index that fired, so each step triggers once.
	/// </summary>
	private int lastTriggeredFoot;
}
