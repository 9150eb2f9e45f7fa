/*
 * Draws a fading, animated box gizmo taken from a pool of reusable instances. Create hands out an
 * inactive pooled instance or instantiates a new one, placing it from a pose plus a local center
 * offset. Open activates it and Close starts a fade-out. Each frame Update drives Animate, which
 * eases scale and shader alpha in over fadeInTime and out over fadeOutTime, then deactivates the
 * object. Deactivation runs OnDisable, which restores the default settings, so being inactive is
 * what marks an instance free for the next Create.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoxGizmo : GizmoBase
{
	/// <summary>
	/// An instance counts as free when its GameObject is inactive. A new instance fills the first
	/// slot whose object was destroyed (Unity compares destroyed objects equal to null) before the
	/// list grows.
	/// </summary>
	public static BoxGizmo Create(Vector3 position, Quaternion rotation, Vector3 center, Vector3 size)
	{
		if (BoxGizmo.pool == null)
		{
			BoxGizmo.pool = new List<BoxGizmo>(20);
		}
		for (int i = 0; i < BoxGizmo.pool.Count; i++)
		{
			if (BoxGizmo.pool[i] != null && !BoxGizmo.pool[i].gameObject.activeSelf)
			{
				BoxGizmo.pool[i].Reset();
				// center is a local offset, so it is rotated into world space before being added.
				// For example, center (0,1,0) with identity rotation lifts the box one unit above
				// position.
				BoxGizmo.pool[i].transform.position = position + rotation * center;
				BoxGizmo.pool[i].transform.rotation = rotation;
				BoxGizmo.pool[i].transform.localScale = size;
				BoxGizmo.pool[i].center = center;
				BoxGizmo.pool[i].size = size;
				return BoxGizmo.pool[i];
			}
		}
		BoxGizmo boxGizmo = UnityEngine.Object.Instantiate<BoxGizmo>(Configs.builtin.boxGizmoPrefab, GameGizmo.gizmoGroup);
		boxGizmo.Reset();
		boxGizmo.transform.position = position + rotation * center;
		boxGizmo.transform.rotation = rotation;
		boxGizmo.transform.localScale = size;
		boxGizmo.center = center;
		boxGizmo.size = size;
		for (int j = 0; j < BoxGizmo.pool.Count; j++)
		{
			if (BoxGizmo.pool[j] == null)
			{
				BoxGizmo.pool[j] = boxGizmo;
				return boxGizmo;
			}
		}
		BoxGizmo.pool.Add(boxGizmo);
		return boxGizmo;
	}

	public override void Open()
	{
		base.gameObject.SetActive(true);
		this.closed = false;
	}

	public override void Close()
	{
		// A zero fade-out time hides the box at once instead of waiting for Animate.
		if (this.fadeOutTime == 0f)
		{
			base.gameObject.SetActive(false);
		}
		this.closed = true;
		// Starts the fade-out at the point that matches fade-in progress, so alpha does not jump.
		// With fadeInTime 0.1 and time 0.05, progress is 0.5, so destroyTime is 0.5 * fadeOutTime
		// and the fade-out factor also starts at 0.5. Once fade-in has finished, destroyTime is 0
		// and the full fade-out plays.
		this.destroyTime = (1f - Mathf.Clamp01((this.fadeInTime > 0f) ? (this.time / this.fadeInTime) : 0f)) * this.fadeOutTime;
	}

	public override void Reset()
	{
		base.Reset();
		this.autoRefresh = false;
		this.color = Color.white;
		this.multiplier = 1f;
		this.alphaMultiplier = 1f;
		this.center = Vector3.zero;
		this.size = Vector3.one;
		this.fadeInScale = 1f;
		this.fadeInTime = 0.1f;
		this.fadeInFalloff = 0.5f;
		this.fadeOutTime = 0.1f;
		this.fadeOutScale = 1.5f;
		this.fadeOutFalloff = 0.5f;
	}

	private void Start()
	{
		// Each box gets its own material copy so its shader values do not touch the shared asset;
		// OnDestroy frees the copy.
		this.boxMaterial = UnityEngine.Object.Instantiate<Material>(Configs.builtin.boxGizmoMat);
		if (this.boxRenderer == null)
		{
			this.boxRenderer = base.GetComponent<MeshRenderer>();
		}
		this.boxRenderer.sharedMaterial = this.boxMaterial;
		this.boxRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		this.boxRenderer.receiveShadows = false;
		this.boxRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
		this.time = 0f;
		this.destroyTime = 0f;
		this.RefreshMaterial();
	}

	private void OnEnable()
	{
		// Zeroing time restarts the fade-in whenever a pooled box is reactivated.
		this.time = 0f;
		this.destroyTime = 0f;
		// On first activation OnEnable runs before Start has created the material, so the refresh
		// is left to Start.
		if (this.boxMaterial != null)
		{
			this.RefreshMaterial();
		}
	}

	private void OnDisable()
	{
		this.Reset();
	}

	private void OnDestroy()
	{
		if (this.boxMaterial != null)
		{
			UnityEngine.Object.Destroy(this.boxMaterial);
			this.boxMaterial = null;
		}
	}

	private void Update()
	{
		if (this.autoRefresh)
		{
			this.RefreshMaterial();
		}
		// Animate runs before time advances, so the first frame uses time 0 and a fade of 0.
		this.Animate();
		this.time += Time.deltaTime;
	}

	public void Animate()
	{
		if (this.fadeInScale != 1f)
		{
			if (this.time < this.fadeInTime)
			{
				// For example, with fadeInScale 1.5 and falloff 0.5, a quarter into fade-in gives
				// (0.25)^0.5 = 0.5, so the box is drawn at 1.25 times size.
				float inScale = Mathf.Lerp(this.fadeInScale, 1f, Mathf.Pow(this.time / this.fadeInTime, this.fadeInFalloff));
				base.transform.localScale = inScale * this.size;
			}
			else
			{
				base.transform.localScale = this.size;
			}
		}
		else
		{
			base.transform.localScale = this.size;
		}
		// Fade-out progress times fade-in progress, squared: halfway through fade-in gives 0.5
		// squared = 0.25.
		float fade = Mathf.Pow(Mathf.Clamp01((this.fadeOutTime - this.destroyTime) / this.fadeOutTime) * Mathf.Clamp01(this.time / this.fadeInTime), 2f);
		if (this.closed)
		{
			if (this.fadeOutScale != 1f)
			{
				float outScale = Mathf.Lerp(1f, this.fadeOutScale, Mathf.Pow(this.destroyTime / this.fadeOutTime, this.fadeOutFalloff));
				base.transform.localScale = outScale * this.size;
			}
			this.destroyTime += Time.deltaTime;
			// Deactivating here runs OnDisable, which resets the box and leaves it free for the
			// pool.
			if (this.destroyTime > this.fadeOutTime)
			{
				base.gameObject.SetActive(false);
			}
		}
		// If either duration is near zero, alpha stays as RefreshMaterial set it and _YFade is
		// fixed at 0.6.
		if (this.fadeInTime > 0.0001f && this.fadeOutTime > 0.0001f)
		{
			this.boxMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier * fade);
			// _YFade stays at 0.2 until fade-in ends, then rises linearly to 1.5 when time reaches
			// six times fadeInTime (0.6 s at the default 0.1).
			this.boxMaterial.SetFloat("_YFade", Mathf.Lerp(0.2f, 1.5f, Mathf.Clamp01((this.time - this.fadeInTime) / this.fadeInTime * 0.2f)));
			return;
		}
		this.boxMaterial.SetFloat("_YFade", 0.6f);
	}

	public void RefreshMaterial()
	{
		this.boxMaterial.SetColor("_TintColor", this.color);
		this.boxMaterial.SetFloat("_Multiplier", this.multiplier);
		this.boxMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier);
		// Call this again after changing color, multiplier or size, unless autoRefresh is on.
		this.boxMaterial.SetVector("_BoxSize", new Vector4(this.size.x, this.size.y, this.size.z, 1.5f));
	}

	private static List<BoxGizmo> pool;

	public Renderer boxRenderer;

	private Material boxMaterial;

	public bool autoRefresh;

	public Color color = Color.white;

	public float multiplier = 1f;

	public float alphaMultiplier = 1f;

	public Vector3 center = Vector3.zero;

	public Vector3 size = Vector3.one;

	public float fadeInScale = 1f;

	public float fadeInTime = 0.1f;

	public float fadeInFalloff = 0.5f;

	public float fadeOutTime = 0.1f;

	public float fadeOutScale = 1.5f;

	public float fadeOutFalloff = 0.5f;

	private float time;

	/// <summary>
	/// Seconds spent fading out since Close; Animate hides the box once this exceeds fadeOutTime.
	/// </summary>
	private float destroyTime;

	private bool closed;
}
