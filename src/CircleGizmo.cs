/*
 * Draws a textured circle that fades and scales in and out and can spin, either oriented from the
 * origin through its position or lying flat and facing up. Create reuses an inactive pooled circle
 * or instantiates a new one, storing the texture index, center and radius; callers then set other
 * fields and call Open. Activation runs RefreshGeometry, RefreshMaterial and RefreshRotation
 * (Start does this for a new instance). Each frame Animate drives scale and alpha, and rotation is
 * recomputed while rotateSpeed is non-zero. Close starts the fade-out; when it ends the object
 * deactivates and OnDisable resets the fields, freeing it for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleGizmo : GizmoBase
{
	/// <summary>
	/// A reused circle is not reset here because OnDisable already reset it. Only the passed fields
	/// are set, and placement waits for the refresh that runs on activation.
	/// </summary>
	public static CircleGizmo Create(int texId, Vector3 position, float radius)
	{
		if (CircleGizmo.pool == null)
		{
			CircleGizmo.pool = new List<CircleGizmo>(20);
		}
		for (int i = 0; i < CircleGizmo.pool.Count; i++)
		{
			if (CircleGizmo.pool[i] != null && !CircleGizmo.pool[i].gameObject.activeSelf)
			{
				CircleGizmo.pool[i].transform.position = Vector3.zero;
				CircleGizmo.pool[i].textureIndex = texId;
				CircleGizmo.pool[i].position = position;
				CircleGizmo.pool[i].radius = radius;
				return CircleGizmo.pool[i];
			}
		}
		CircleGizmo circleGizmo = UnityEngine.Object.Instantiate<CircleGizmo>(Configs.builtin.circleGizmoPrefab, GameGizmo.gizmoGroup);
		circleGizmo.Reset();
		circleGizmo.transform.position = Vector3.zero;
		circleGizmo.textureIndex = texId;
		circleGizmo.position = position;
		circleGizmo.radius = radius;
		for (int j = 0; j < CircleGizmo.pool.Count; j++)
		{
			if (CircleGizmo.pool[j] == null)
			{
				CircleGizmo.pool[j] = circleGizmo;
				return circleGizmo;
			}
		}
		CircleGizmo.pool.Add(circleGizmo);
		return circleGizmo;
	}

	public override void Open()
	{
		base.gameObject.SetActive(true);
		this.closed = false;
	}

	public override void Close()
	{
		if (this.fadeOutTime == 0f)
		{
			base.gameObject.SetActive(false);
		}
		this.closed = true;
		// As in BoxGizmo.Close, the fade-out starts where fade-in progress stands, so alpha stays
		// continuous.
		this.destroyTime = (1f - Mathf.Clamp01((this.fadeInTime > 0f) ? (this.time / this.fadeInTime) : 0f)) * this.fadeOutTime;
	}

	public override void Reset()
	{
		base.Reset();
		this.autoRefresh = false;
		this.textureIndex = 0;
		this.color = Color.white;
		this.multiplier = 1f;
		this.alphaMultiplier = 1f;
		this.radius = 0.5f;
		this.fadeInScale = 1f;
		this.fadeInTime = 0.1f;
		this.fadeInFalloff = 0.5f;
		// Reset makes every circle spherical and stationary, so callers that want a flat or
		// spinning circle must set spherical or rotateSpeed after Create.
		this.spherical = true;
		this.rotateSpeed = 0f;
		this.fadeOutTime = 0.1f;
		this.fadeOutScale = 1.5f;
		this.fadeOutFalloff = 0.5f;
		this.percent = 1f;
		this.position = Vector3.zero;
	}

	private void Start()
	{
		this.circleMaterial = UnityEngine.Object.Instantiate<Material>(Configs.builtin.circleGizmoMat);
		if (this.circleRenderer == null)
		{
			this.circleRenderer = base.GetComponent<MeshRenderer>();
		}
		this.circleRenderer.sharedMaterial = this.circleMaterial;
		this.circleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		this.circleRenderer.receiveShadows = false;
		this.circleRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
		this.time = 0f;
		this.destroyTime = 0f;
		this.RefreshGeometry();
		this.RefreshMaterial();
		this.RefreshRotation();
	}

	private void OnEnable()
	{
		this.time = 0f;
		this.destroyTime = 0f;
		if (this.circleMaterial != null)
		{
			this.RefreshGeometry();
			this.RefreshMaterial();
			this.RefreshRotation();
		}
	}

	private void OnDisable()
	{
		this.Reset();
	}

	private void OnDestroy()
	{
		if (this.circleMaterial != null)
		{
			UnityEngine.Object.Destroy(this.circleMaterial);
			this.circleMaterial = null;
		}
	}

	private void Update()
	{
		if (this.autoRefresh)
		{
			this.RefreshGeometry();
			this.RefreshMaterial();
		}
		this.Animate();
		if (this.rotateSpeed != 0f)
		{
			this.RefreshRotation();
		}
		this.time += Time.deltaTime;
	}

	public void RefreshRotation()
	{
		if (this.spherical)
		{
			// Spherical mode takes its orientation from Maths.SphericalRotation at angle time *
			// rotateSpeed, then applies a fixed 90° turn about x.
			base.transform.localRotation = Maths.SphericalRotation(this.position, this.time * this.rotateSpeed) * Quaternion.Euler(90f, 0f, 0f);
			return;
		}
		// In flat mode, rotateSpeed is degrees per second: 60 gives a full turn every 6 s.
		base.transform.localRotation = Quaternion.Euler(0f, this.time * this.rotateSpeed, 0f) * Quaternion.Euler(90f, 0f, 0f);
	}

	public void RefreshGeometry()
	{
		if (this.spherical)
		{
			// A spherical circle faces along the direction from the origin through position.
			base.transform.forward = this.position.normalized;
			base.transform.position = this.position;
			return;
		}
		base.transform.forward = Vector3.up;
		base.transform.position = this.position;
	}

	public void Animate()
	{
		if (this.fadeInScale != 1f)
		{
			if (this.time < this.fadeInTime)
			{
				// For example, with fadeInScale 1.5 and radius 1.2, a quarter into fade-in gives
				// (0.25)^0.5 = 0.5. The radius lerps halfway from 1.8 to 1.2, giving 1.5 and a
				// scale of 3.0.
				float inRadius = Mathf.Lerp(this.fadeInScale * this.radius, this.radius, Mathf.Pow(this.time / this.fadeInTime, this.fadeInFalloff));
				base.transform.localScale = new Vector3(inRadius * 2f, inRadius * 2f, inRadius * 2f);
			}
			else
			{
				base.transform.localScale = new Vector3(this.radius * 2f, this.radius * 2f, this.radius * 2f);
			}
		}
		else
		{
			base.transform.localScale = new Vector3(this.radius * 2f, this.radius * 2f, this.radius * 2f);
		}
		// A zero duration counts as complete, so that factor becomes 1 instead of dividing by
		// zero.
		float fade = Mathf.Pow(Mathf.Clamp01((this.fadeOutTime > 0f) ? ((this.fadeOutTime - this.destroyTime) / this.fadeOutTime) : 1f) * Mathf.Clamp01((this.fadeInTime > 0f) ? (this.time / this.fadeInTime) : 1f), 2f);
		if (this.closed)
		{
			if (this.fadeOutScale != 1f)
			{
				float outRadius = Mathf.Lerp(this.radius, this.fadeOutScale * this.radius, Mathf.Pow(this.destroyTime / this.fadeOutTime, this.fadeOutFalloff));
				base.transform.localScale = new Vector3(outRadius * 2f, outRadius * 2f, outRadius * 2f);
			}
			this.destroyTime += Time.deltaTime;
			if (this.destroyTime > this.fadeOutTime)
			{
				base.gameObject.SetActive(false);
			}
		}
		this.circleMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier * fade);
		this.circleMaterial.SetFloat("_Percent", this.percent);
	}

	public void RefreshMaterial()
	{
		// textureIndex must be a valid index into circleTextures.
		this.circleMaterial.mainTexture = Configs.builtin.circleTextures[this.textureIndex];
		this.circleMaterial.SetColor("_TintColor", this.color);
		this.circleMaterial.SetFloat("_Multiplier", this.multiplier);
		this.circleMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier);
		this.circleMaterial.SetFloat("_Percent", this.percent);
	}

	private static List<CircleGizmo> pool;

	public Renderer circleRenderer;

	private Material circleMaterial;

	public bool autoRefresh;

	public int textureIndex;

	public Color color = Color.white;

	public float multiplier = 1f;

	public float alphaMultiplier = 1f;

	public float radius = 0.5f;

	public float fadeInScale = 1f;

	public float fadeInTime = 0.1f;

	public float fadeInFalloff = 0.5f;

	public bool spherical = true;

	public float rotateSpeed;

	public float fadeOutTime = 0.1f;

	public float fadeOutScale = 1.5f;

	public float fadeOutFalloff = 0.5f;

	public Vector3 position;

	/// <summary>
	/// Sent to the shader as _Percent; Reset sets it back to 1.
	/// </summary>
	public float percent = 1f;

	private float time;

	private float destroyTime;

	private bool closed;
}
