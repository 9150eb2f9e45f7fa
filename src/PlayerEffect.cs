/*
 * Drives the player's cosmetic effects from its movement and mecha state. Start creates standalone
 * sail and warp effect objects and gives them the player, its sail action and the global game,
 * universe and galaxy objects, and OnDestroy removes them again. Each LateUpdate splits the
 * controller velocity into vertical and horizontal parts. It uses them with the movement state to
 * run or stop the back engine particles and stretch their flames, fades the hand trails by
 * altitude, toggles the torch from the mining weight, sets the wind on one planet theme and pushes
 * the shield radius into two skill hit-effect materials.
 */
using System;
using UnityEngine;

public class PlayerEffect : MonoBehaviour
{
	private void Start()
	{
		// Instantiating with a null parent puts the effect at the scene root, so it is not
		// destroyed along with this object and OnDestroy has to remove it. player must already be
		// assigned, because its controller is read here.
		sailEffect = UnityEngine.Object.Instantiate<VFSailEffect>(Configs.builtin.sailEffectPrefab, null);
		sailEffect.gameObject.name = "Space Sail Effect";
		this.sailEffect.player = this.player;
		this.sailEffect.actionSail = this.player.controller.actionSail;
		this.sailEffect.gameData = GameMain.data;
		this.sailEffect.univsim = GameMain.universeSimulator;
		warpEffect = UnityEngine.Object.Instantiate<VFWarpEffect>(Configs.builtin.warpEffectPrefab, null);
		warpEffect.gameObject.name = "Space Warp Effect";
		this.warpEffect.player = this.player;
		this.warpEffect.actionSail = this.player.controller.actionSail;
		this.warpEffect.gameData = GameMain.data;
		this.warpEffect.univsim = GameMain.universeSimulator;
		this.warpEffect.galaxy = GameMain.galaxy;
	}

	private void LateUpdate()
	{
		PlayerController controller = this.player.controller;
		// Projecting the velocity onto local up gives the vertical speed; horzVel is what remains,
		// so horzSpeed leaves out climbing and falling.
		this.vertSpeed = Vector3.Dot(base.transform.up, controller.velocity);
		this.horzVel = controller.velocity - this.vertSpeed * base.transform.up;
		this.horzSpeed = this.horzVel.magnitude;
		// The engines run in any state ordered after Walk, or while walking with a jump cool-down
		// pending. The first five game ticks are skipped, and otherwise the systems are stopped.
		if ((this.player.movementState > EMovementState.Walk || controller.actionWalk.jumpCoolTime > 0f) && GameMain.gameTick > 5L)
		{
			int i = 0;
			while (i < this.backEngineEffect.Length)
			{
				ParticleSystem particleSystem = this.backEngineEffect[i];
				if (!particleSystem.isPlaying)
				{
					particleSystem.Play();
				}
				i++;
			}
			for (int j = 0; j < this.backEngineFlameRenderer.Length; j++)
			{
				ParticleSystemRenderer particleSystemRenderer = this.backEngineFlameRenderer[j];
				if (this.player.movementState == EMovementState.Walk)
				{
					// Mathf.Lerp clamps its factor, so the flame reaches -8 at a speed of 25. For
					// example, a speed of 10 gives factor 0.4 and -3.5 + (-4.5 × 0.4) = -5.3.
					particleSystemRenderer.lengthScale = Mathf.Lerp(-3.5f, -8f, Mathf.Max(this.horzSpeed, this.vertSpeed) * 0.04f);
				}
				else if (this.player.movementState == EMovementState.Drift)
				{
					particleSystemRenderer.lengthScale = -3.5f;
				}
				else if (this.player.movementState == EMovementState.Fly)
				{
					// Here the factor is speed × 0.03, so the flame saturates at -10 from a speed
					// of about 33.3. The final else branch uses the same curve for any other
					// state.
					particleSystemRenderer.lengthScale = Mathf.Lerp(-3.5f, -10f, Mathf.Max(this.horzSpeed, this.vertSpeed) * 0.03f);
				}
				else
				{
					particleSystemRenderer.lengthScale = Mathf.Lerp(-3.5f, -10f, Mathf.Max(this.horzSpeed, this.vertSpeed) * 0.03f);
				}
			}
		}
		else
		{
			for (int k = 0; k < this.backEngineEffect.Length; k++)
			{
				ParticleSystem particleSystem2 = this.backEngineEffect[k];
				if (particleSystem2.isPlaying)
				{
					particleSystem2.Stop();
				}
			}
		}
		for (int l = 0; l < this.handAtmosTrails.Length; l++)
		{
			TrailRenderer trailRenderer = this.handAtmosTrails[l];
			if (this.player.movementState >= EMovementState.Fly && this.player.planetData != null)
			{
				// The trail strength fades in below trailHeight and is full 40 units under it. For
				// example, ionHeight 60 gives trailHeight 84.5; at altitude 64.5 the factor is 20
				// × 0.025 = 0.5, so _Multiplier is 0.15.
				float trailHeight = (this.player.planetData.ionHeight + 5f) * 1.3f;
				float altitude = this.player.position.magnitude - this.player.planetData.realRadius;
				float maxMultiplier = 0.3f;
				float value = Mathf.Clamp01((trailHeight - altitude) * 0.025f);
				trailRenderer.material.SetFloat("_Multiplier", maxMultiplier * value);
			}
			else
			{
				trailRenderer.material.SetFloat("_Multiplier", 0f);
			}
		}
		if (this.animator.miningWeight > 0.99f)
		{
			if (!this.torchEffect.isPlaying)
			{
				this.torchEffect.Play();
			}
		}
		else if (this.torchEffect.isPlaying)
		{
			this.torchEffect.Stop();
		}
		if (this.player.planetData != null && this.player.planetData.theme == 6)
		{
			Vector3 normalized = this.player.position.normalized;
			Vector2 vector = new Vector2(normalized.x, normalized.z);
			// windMain is the length of the x and z parts of the unit position, which is 0 where
			// the player is on the y axis and 1 when y is 0.
			this.windZone.windMain = vector.magnitude;
			this.windZone.transform.rotation = Maths.SphericalRotation(this.player.position, -90f);
		}
		else
		{
			this.windZone.windMain = 0f;
		}
		SkillSystem skillSystem = GameMain.data.spaceSector.skillSystem;
		// The radius is floored at 2 before the same value is written into both hit-effect
		// materials.
		float shieldRadius = this.player.mecha.energyShieldRadius * this.player.mecha.energyShieldRadiusMultiplier;
		if (shieldRadius < 2f)
		{
			shieldRadius = 2f;
		}
		skillSystem.hitEffects[8].instMats[0].SetFloat("_Radius", shieldRadius);
		skillSystem.hitEffects[9].instMats[0].SetFloat("_Radius", shieldRadius);
	}

	private void OnDestroy()
	{
		if (this.sailEffect != null)
		{
			UnityEngine.Object.Destroy(this.sailEffect.gameObject);
			this.sailEffect = null;
		}
		if (this.warpEffect != null)
		{
			UnityEngine.Object.Destroy(this.warpEffect.gameObject);
			this.warpEffect = null;
		}
	}

	public Player player;

	[SerializeField]
	public PlayerAnimator animator;

	[SerializeField]
	public ParticleSystem[] backEngineEffect;

	[SerializeField]
	public ParticleSystemRenderer[] backEngineFlameRenderer;

	[SerializeField]
	public TrailRenderer[] handAtmosTrails;

	[SerializeField]
	public VFSailEffect sailEffect;

	[SerializeField]
	public VFWarpEffect warpEffect;

	[SerializeField]
	public ParticleSystem torchEffect;

	[SerializeField]
	public WindZone windZone;

	private Vector3 horzVel = Vector3.zero;

	private float horzSpeed;

	private float vertSpeed;
}
