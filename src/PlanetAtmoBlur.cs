/*
 * Renders objects on this component's own layer through a secondary camera into a
 * quarter-resolution texture, then publishes it as the global _Global_AtmoBlurTex. Start must run
 * before Update: it creates the texture and the private blur material copy that Update writes to.
 * OnDestroy frees both.
 */
using System;
using UnityEngine;

public class PlanetAtmoBlur : MonoBehaviour
{
	public Camera cam;

	public RenderTexture planetAtmoBlurRTex;

	public Renderer blurRenderer;

	public Material blurMat;

	private void Start()
	{
		this.planetAtmoBlurRTex = new RenderTexture(Screen.width / 4, Screen.height / 4, 24);
		this.cam.targetTexture = this.planetAtmoBlurRTex;
		this.cam.cullingMask = 1 << base.gameObject.layer;
		// The copy keeps the per-frame SetVector calls from changing the shared material asset.
		this.blurMat = UnityEngine.Object.Instantiate<Material>(this.blurRenderer.sharedMaterial);
		this.blurRenderer.sharedMaterial = this.blurMat;
	}

	private void OnDestroy()
	{
		if (this.planetAtmoBlurRTex != null)
		{
			UnityEngine.Object.Destroy(this.planetAtmoBlurRTex);
			this.planetAtmoBlurRTex = null;
		}
		if (this.blurMat != null)
		{
			UnityEngine.Object.Destroy(this.blurMat);
			this.blurMat = null;
		}
	}

	private void Update()
	{
		this.cam.fieldOfView = UnityEngine.Camera.main.fieldOfView;
		if (GameMain.localPlanet != null && GameMain.localPlanet.type != EPlanetType.Gas)
		{
			// The w term is 1 when the player is within 500 units of the origin and 0 beyond 1100.
			// At 800 it is (1100-800)/600 = 0.5.
			this.blurMat.SetVector("_PlanetRadius", new Vector4(200f, 200f, 240f, Mathf.Clamp01((1100f - (float)GameMain.mainPlayer.position.magnitude) / 600f)));
		}
		else
		{
			this.blurMat.SetVector("_PlanetRadius", new Vector4(200f, 200f, 200f, 0f));
		}
		UnityEngine.Shader.SetGlobalTexture("_Global_AtmoBlurTex", this.planetAtmoBlurRTex);
	}
}
