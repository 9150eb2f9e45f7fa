/*
 * Drives the warp visuals: while the player's warpState is above 0.001 it shows a group of tunnel,
 * distortion and particle effects, and it hides the group otherwise. Start gives each renderer its
 * own material copy and records each material's authored strength. Update then scales those
 * strengths by curves evaluated at warpState, and OnDestroy frees the copies. A 24-entry history
 * of player rotations feeds the tunnel shader.
 */
using System;
using UnityEngine;

public class VFWarpEffect : MonoBehaviour
{
	private void Start()
	{
		// With a private copy per renderer, the SetFloat calls in Update change only these
		// renderers, not the shared material asset.
		this.tunnelMat = UnityEngine.Object.Instantiate<Material>(this.tunnelRenderer.sharedMaterial);
		this.distortMat = UnityEngine.Object.Instantiate<Material>(this.distortRenderer.sharedMaterial);
		this.astrosMat = UnityEngine.Object.Instantiate<Material>(this.astrosRenderer.sharedMaterial);
		this.nebulasMat = UnityEngine.Object.Instantiate<Material>(this.nebulasRenderer.sharedMaterial);
		this.tunnelRenderer.sharedMaterial = this.tunnelMat;
		this.distortRenderer.sharedMaterial = this.distortMat;
		this.astrosRenderer.sharedMaterial = this.astrosMat;
		this.nebulasRenderer.sharedMaterial = this.nebulasMat;
		// Authored values are kept as bases so that each frame's scaling starts from the original
		// rather than compounding on the previous frame's result.
		this.tunnelMul = this.tunnelMat.GetFloat("_Multiplier");
		this.distortMul = this.distortMat.GetFloat("_DistortionStrength");
		this.astrosMul = this.astrosMat.GetFloat("_Multiplier");
		this.nebulasMul = this.nebulasMat.GetFloat("_Multiplier");
		for (int i = 0; i < this.warpRotations.Length; i++)
		{
			this.warpRotations[i] = new Vector4(0f, 0f, 0f, 1f);
		}
	}

	private void OnDestroy()
	{
		if (this.tunnelMat != null)
		{
			UnityEngine.Object.Destroy(this.tunnelMat);
			this.tunnelMat = null;
		}
		if (this.distortMat != null)
		{
			UnityEngine.Object.Destroy(this.distortMat);
			this.distortMat = null;
		}
		if (this.astrosMat != null)
		{
			UnityEngine.Object.Destroy(this.astrosMat);
			this.astrosMat = null;
		}
		if (this.nebulasMat != null)
		{
			UnityEngine.Object.Destroy(this.nebulasMat);
			this.nebulasMat = null;
		}
	}

	private void Update()
	{
		float warpState = this.player.warpState;
		float num = this.intensByState.Evaluate(warpState);
		if (warpState > 0.001f)
		{
			Vector4 vector = new Vector4((float)this.player.uRotation.x, (float)this.player.uRotation.y, (float)this.player.uRotation.z, (float)this.player.uRotation.w);
			// When the group turns on, every history slot gets the current rotation, so the tunnel
			// does not blend from stale rotations left by Start or by an earlier warp.
			if (!this.group.activeSelf)
			{
				for (int i = 0; i < this.warpRotations.Length; i++)
				{
					this.warpRotations[i] = vector;
				}
				this.group.SetActive(true);
			}
			// Shifts the history one slot toward the end and drops the oldest entry, so index 0
			// holds the newest rotation.
			Array.Copy(this.warpRotations, 0, this.warpRotations, 1, this.warpRotations.Length - 1);
			this.warpRotations[0] = vector;
			// The direction of the combined velocity aims the particles, which flow opposite to
			// travel.
			VectorLF3 vectorLF = this.player.uVelocity + this.actionSail.currentWarpVelocity;
			double num2 = vectorLF.magnitude;
			vectorLF = vectorLF.normalized;
			if (num2 > 1000.0)
			{
				num2 = (Math.Log(num2 / 1000.0) + 1.0) * 1000.0;
			}
			StarData localStar = GameMain.localStar;
			ParticleSystem.EmissionModule emission = this.astrosParticles.emission;
			if (localStar != null)
			{
				// This is the distance to the local star in units of 2,400,000. num4 is 0 outside
				// 0.88–1.12 and rises to 2.4 at exactly 1.0, where the rate peaks near 7^2.4*120 ≈
				// 12800; elsewhere the rate is 120.
				float num3 = (float)((this.player.uPosition - localStar.uPosition).magnitude / 2400000.0);
				float num4 = Mathf.Clamp01(0.12f - Mathf.Abs(num3 - 1f)) * 20f;
				emission.rateOverTime = Mathf.Pow(7f, num4) * 120f;
			}
			else
			{
				emission.rateOverTime = 120f;
			}
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = this.astrosParticles.velocityOverLifetime;
			velocityOverLifetime.speedModifierMultiplier = 20000f;
			velocityOverLifetime.x = -(float)vectorLF.x;
			velocityOverLifetime.y = -(float)vectorLF.y;
			velocityOverLifetime.z = -(float)vectorLF.z;
			ParticleSystem.ShapeModule shape = this.astrosParticles.shape;
			// Places the emitter 10000 units ahead along the travel direction, so particles start
			// in front and stream back toward the origin.
			shape.position = (Vector3)(vectorLF * 10000.0);
			shape.rotation = this.player.uRotation.eulerAngles;
			if (!this.astrosParticles.isPlaying)
			{
				this.astrosParticles.Play();
			}
			if (!this.nebulasParticles.isPlaying)
			{
				this.nebulasParticles.Play();
			}
			// Reset to the local origin each frame; the distortion and nebula children carry the
			// player's rotation instead.
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
			this.distortTrans.localRotation = this.player.uRotation;
			this.nebulasTrans.localRotation = this.player.uRotation;
			// The astro and nebula materials follow a separate curve from the tunnel and
			// distortion.
			float num5 = this.intensByState_astro.Evaluate(warpState);
			this.tunnelMat.SetFloat("_Multiplier", this.tunnelMul * num);
			this.tunnelMat.SetVectorArray("_WarpRotations", this.warpRotations);
			this.distortMat.SetFloat("_DistortionStrength", this.distortMul * num);
			this.astrosMat.SetFloat("_Multiplier", this.astrosMul * num5);
			this.nebulasMat.SetFloat("_Multiplier", this.nebulasMul * num5);
			return;
		}
		if (this.group.activeSelf)
		{
			this.group.SetActive(false);
		}
	}

	public Player player;

	public PlayerMove_Sail actionSail;

	public GameData gameData;

	public GalaxyData galaxy;

	[HideInInspector]
	public UniverseSimulator univsim;

	[SerializeField]
	public GameObject group;

	[SerializeField]
	public Transform distortTrans;

	[SerializeField]
	public Transform nebulasTrans;

	[SerializeField]
	public MeshRenderer tunnelRenderer;

	[SerializeField]
	public MeshRenderer distortRenderer;

	[SerializeField]
	public ParticleSystem astrosParticles;

	[SerializeField]
	public ParticleSystem nebulasParticles;

	[SerializeField]
	public ParticleSystemRenderer astrosRenderer;

	[SerializeField]
	public ParticleSystemRenderer nebulasRenderer;

	[SerializeField]
	public AnimationCurve intensByState;

	[SerializeField]
	public AnimationCurve intensByState_astro;

	private Material tunnelMat;

	private Material distortMat;

	private Material astrosMat;

	private Material nebulasMat;

	private float tunnelMul;

	private float distortMul;

	private float astrosMul;

	private float nebulasMul;

	/// <summary>
	/// Rotation history with the newest entry at index 0; Start sets every entry to the identity
	/// quaternion (0,0,0,1).
	/// </summary>
	private Vector4[] warpRotations = new Vector4[24];
}
