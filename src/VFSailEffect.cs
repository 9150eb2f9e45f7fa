/*
 * Drives two dust particle systems. Their velocity points opposite the combined player and warp
 * velocity, and their tint comes from the local star's light color. Start copies both renderers'
 * materials so the per-frame color and _Multiplier writes stay on private copies; OnDestroy frees
 * them. With no local planet, both systems play. Near a planet they play only above 400 units of
 * altitude, and their transform follows the player.
 */
using System;
using UnityEngine;

public class VFSailEffect : MonoBehaviour
{
	private void Start()
	{
		this.mat0 = UnityEngine.Object.Instantiate<Material>(this.renderer0.sharedMaterial);
		this.mat1 = UnityEngine.Object.Instantiate<Material>(this.renderer1.sharedMaterial);
		this.renderer0.sharedMaterial = this.mat0;
		this.renderer1.sharedMaterial = this.mat1;
	}

	private void OnDestroy()
	{
		if (this.mat0 != null)
		{
			UnityEngine.Object.Destroy(this.mat0);
			this.mat0 = null;
		}
		if (this.mat1 != null)
		{
			UnityEngine.Object.Destroy(this.mat1);
			this.mat1 = null;
		}
	}

	private void Update()
	{
		this.frame++;

		// Threshold above which the speed used for the dust is compressed logarithmically.
		double speed = 1000.0;

		PlanetData localPlanet = gameData.localPlanet;
		StarData localStar = gameData.localStar;
		// Warp velocity counts at 0.005 of its value.
		VectorLF3 vector = this.player.uVelocity + this.actionSail.currentWarpVelocity * 0.005;
		double num = vector.magnitude;
		vector = vector.normalized;
		// 0 at speed 400 and 1 at 800; 600 gives 0.5. This scales only dust1's strength.
		float num2 = Mathf.Clamp01(((float)num - 400f) / 400f);
		Color white = new Color(0.9f, 0.9f, 0.9f, 1f);
		if (localStar != null)
		{
			white = this.univsim.sunLightColor.Evaluate(localStar.color);
			white = Color.Lerp(white, Color.white, 0.5f);
		}
		// The first two frames take the color directly; after that it eases 10% per frame.
		if (this.frame > 2)
		{
			this.color = Color.Lerp(this.color, white, 0.1f);
		}
		else
		{
			this.color = white;
		}
		// Above 1000, speed becomes 1000 * (ln(s/1000) + 1), capped at 2500. So 2000 gives about
		// 1693, and anything from about 4482 up gives 2500.
		if (num > speed)
		{
			double num3 = num / speed;
			num3 = Math.Log(num3) + 1.0;
			if (num3 > 2.5)
			{
				num3 = 2.5;
			}
			num = num3 * speed;
		}
		ParticleSystem.VelocityOverLifetimeModule velocityOverLifetimeModule = this.dust0.velocityOverLifetime;
		velocityOverLifetimeModule.speedModifierMultiplier = (float)num;
		velocityOverLifetimeModule.x = -(float)vector.x;
		velocityOverLifetimeModule.y = -(float)vector.y;
		velocityOverLifetimeModule.z = -(float)vector.z;
		ParticleSystem.VelocityOverLifetimeModule velocityOverLifetimeModule2 = this.dust1.velocityOverLifetime;
		velocityOverLifetimeModule2.speedModifierMultiplier = (float)num;
		velocityOverLifetimeModule2.x = -(float)vector.x;
		velocityOverLifetimeModule2.y = -(float)vector.y;
		velocityOverLifetimeModule2.z = -(float)vector.z;
		ParticleSystem.ShapeModule shape = this.dust0.shape;
		// The emitter shape sits ahead along the velocity, at twice the compressed speed.
		shape.position = (Vector3)(vector * (2.0 * num));
		ParticleSystem.ShapeModule shape2 = this.dust1.shape;
		shape2.position = (Vector3)(vector * (2.0 * num));
		shape2.rotation = this.player.uRotation.eulerAngles;
		// This is 100 divided by speed, capped at 0.2, with speeds below 1 treated as 1. Speed
		// 1000 gives 0.1; speed 300 would give 0.33, so it is capped to 0.2.
		float velocityScale = (float)(100.0 / ((num >= 1.0) ? num : 1.0));
		if (velocityScale > 0.2f)
		{
			velocityScale = 0.2f;
		}
		this.renderer0.velocityScale = velocityScale;
		// Without a local planet, both systems run at the origin with identity rotation. dust0 is
		// at full strength and dust1 is scaled by num2.
		if (localPlanet == null)
		{
			if (!this.dust0.isPlaying)
			{
				this.dust0.Play();
			}
			if (!this.dust1.isPlaying)
			{
				this.dust1.Play();
			}
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
			this.mat0.SetColor("_TintColor", this.color);
			this.mat1.SetColor("_TintColor", this.color);
			this.mat0.SetFloat("_Multiplier", 1f);
			this.mat1.SetFloat("_Multiplier", num2);
			return;
		}
		// Player distance from the origin minus the planet's real radius.
		float num4 = this.player.position.magnitude - localPlanet.realRadius;
		// These states are captured before Play or Stop. On the frame the dust starts, strength
		// and transform update only on the next frame; on the frame it stops, they still update.
		bool isPlaying = this.dust0.isPlaying;
		bool isPlaying2 = this.dust1.isPlaying;
		if (num4 > 400f)
		{
			if (!isPlaying)
			{
				this.dust0.Play();
			}
			if (!isPlaying2)
			{
				this.dust1.Play();
			}
		}
		else
		{
			if (isPlaying)
			{
				this.dust0.Stop();
			}
			if (isPlaying2)
			{
				this.dust1.Stop();
			}
		}
		if (isPlaying || isPlaying2)
		{
			// 0 at altitude 250 and 1 at 550. At 400, where the dust starts, it is (400-250)/300 =
			// 0.5.
			float num5 = Mathf.Clamp01((num4 - 250f) / 300f);
			this.mat0.SetFloat("_Multiplier", num5);
			this.mat1.SetFloat("_Multiplier", num5 * num2);
			base.transform.localPosition = this.player.position;
			base.transform.localRotation = Quaternion.Inverse(this.gameData.relativeRot);
		}
	}

    public Player player;

	public GameData gameData;

	public PlayerMove_Sail actionSail;

	[HideInInspector]
	public UniverseSimulator univsim;
	
	[SerializeField]
	public ParticleSystem dust0;
	
	[SerializeField]
	public ParticleSystem dust1;
	
	[SerializeField]
	public ParticleSystemRenderer renderer0;

	[SerializeField]
	public ParticleSystemRenderer renderer1;

	private Material mat0;
	
	private Material mat1;

	/// <summary>
	/// Smoothed tint written to both materials each frame.
	/// </summary>
	private Color color;

	/// <summary>
	/// Counts Update calls; only its first two values matter, for the color snap.
	/// </summary>
	private int frame;
}
