/*
 * Draws a 3D minimap into a 360 by 360 render texture through its own camera. Each late update
 * sets the scale, the local planet's globe material, a planetary system model when in space, the
 * player dot and the camera pose, in that order, because the later steps use scaleRatio. Near a
 * planet the planet's radius maps to 0.5; in space a fixed tiny scale is used. The planet orbit
 * models are rebuilt only when the shown star changes, and are updated in place every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class UIMinimap3DControl : ManualBehaviour
{
	public RenderTexture renderTexture
	{
		get
		{
			return this.rtex;
		}
	}

	public RenderTexture genRenderTexture
	{
		get
		{
			return this.rtex;
		}
	}

	protected override void _OnCreate()
	{
		// The render texture, the orbit array and a private copy of the star material are created
		// once and released in _OnDestroy; the copy lets tinting leave the shared material
		// unchanged.
		this.rtex = new RenderTexture(360, 360, 24, RenderTextureFormat.ARGB32);
		this.rtex.filterMode = FilterMode.Bilinear;
		this.cam.targetTexture = this.rtex;
		// Fixed room for 256 orbit models; FormPlanetarySystem fills one slot per planet of the
		// star.
		this.planetOrbits = new UIMinimapPlanetOrbit[256];
		this.starmat = UnityEngine.Object.Instantiate<Material>(this.starBodyRenderer.sharedMaterial);
		this.starBodyRenderer.sharedMaterial = this.starmat;
	}

	protected override void _OnDestroy()
	{
		this.rtex.Release();
		UnityEngine.Object.Destroy(this.rtex);
		this.rtex = null;
		this.planetOrbits = null;
		UnityEngine.Object.Destroy(this.starmat);
	}

	protected override void _OnOpen()
	{
		this.cam.enabled = true;
	}

	protected override void _OnClose()
	{
		this.cam.enabled = false;
	}

	protected override void _OnLateUpdate()
	{
		this.DetermineRatio();
		this.DetermineGlobeMaterial();
		this.DeterminePlanetarySystem();
		this.DeterminePlayer();
		this.DetermineCamera();
	}

	private void DetermineRatio()
	{
		this.scaleRatio = 0.0000025;
		if (GameMain.localPlanet != null)
		{
			// A planet of radius 200 gives 0.5 / 200 = 0.0025, which puts its surface at 0.5 from
			// the origin.
			this.scaleRatio = 0.5 / (double)GameMain.localPlanet.realRadius;
		}
	}

	private void DetermineGlobeMaterial()
	{
		// The globe is hidden in space and uses the local planet's minimap material otherwise.
		this.globeBodyRenderer.sharedMaterial = ((GameMain.localPlanet == null) ? null : GameMain.localPlanet.minimapMaterial);
		this.globeBodyRenderer.gameObject.SetActive(GameMain.localPlanet != null);
	}

	private void DeterminePlanetarySystem()
	{
		Player mainPlayer = GameMain.mainPlayer;
		if (mainPlayer == null)
		{
			return;
		}
		// The space model shows only away from a planet; near a planet the system is torn down by
		// passing null.
		this.spaceGlobeObject.SetActive(GameMain.localPlanet == null);
		if (GameMain.localPlanet == null)
		{
			StarData localStar = GameMain.localStar;
			this.FormPlanetarySystem(localStar);
			if (localStar != null)
			{
				// Places the system relative to the player, with the star's offset scaled down by
				// scaleRatio.
				this.planetarySystemTrans.localPosition = (localStar.uPosition - mainPlayer.uPosition) * this.scaleRatio;
				for (int i = 0; i < localStar.planetCount; i++)
				{
					PlanetData planetData = localStar.planets[i];
					UIMinimapPlanetOrbit uiminimapPlanetOrbit = this.planetOrbits[i];
					// Moons are offset by a tenth of their parent planet's runtime position. The
					// orbit rotation includes the current phase, and the body rotation undoes it
					// so the planet keeps its own spin.
					uiminimapPlanetOrbit.transform.localPosition = ((planetData.orbitAroundPlanet != null) ? ((Vector3)planetData.orbitAroundPlanet.runtimePosition * 0.1f) : Vector3.zero);
					uiminimapPlanetOrbit.transform.localRotation = planetData.runtimeOrbitRotation * Quaternion.Euler(0f, -planetData.runtimeOrbitPhase, 0f);
					uiminimapPlanetOrbit.planetBodyRenderer.transform.localRotation = Quaternion.Inverse(uiminimapPlanetOrbit.transform.localRotation) * planetData.runtimeRotation;
					// Shader inputs are the direction from the planet to its star, the current
					// rotation as a vector, and the planet's height map.
					uiminimapPlanetOrbit.planetMat.SetVector("_SunDir", (Vector3)(planetData.star.uPosition - planetData.uPosition).normalized);
					uiminimapPlanetOrbit.planetMat.SetVector("_Rotation", new Vector4(planetData.runtimeRotation.x, planetData.runtimeRotation.y, planetData.runtimeRotation.z, planetData.runtimeRotation.w));
					uiminimapPlanetOrbit.planetMat.SetTexture("_HeightMap", planetData.heightmap);
				}
				return;
			}
		}
		else
		{
			this.FormPlanetarySystem(null);
		}
	}

	private void FormPlanetarySystem(StarData star)
	{
		// When the star is the same as last time, the existing models are kept.
		if (this.showingStar == star)
		{
			return;
		}
		// Destroying each model also destroys its material copy through
		// UIMinimapPlanetOrbit.OnDestroy.
		for (int i = 0; i < this.planetOrbits.Length; i++)
		{
			if (this.planetOrbits[i] != null)
			{
				UnityEngine.Object.Destroy(this.planetOrbits[i].gameObject);
				this.planetOrbits[i] = null;
			}
		}
		this.planetarySystemTrans.gameObject.SetActive(false);
		if (star != null)
		{
			UniverseSimulator universeSimulator = GameMain.universeSimulator;
			StarSimulator starSimulator = universeSimulator.FindStarSimulator(star);
			// The star body is tinted from the sun colour gradient at this star's colour parameter
			// and scaled to 1.7 times its view radius.
			this.starmat.SetColor("_TintColor", universeSimulator.sunBodyColor1.Evaluate(starSimulator.sunColorParam));
			this.starBodyRenderer.transform.localScale = (float)(this.scaleRatio * (double)star.viewRadius * 1.7000000476837158) * Vector3.one;
			for (int j = 0; j < star.planetCount; j++)
			{
				PlanetData planetData = star.planets[j];
				UIMinimapPlanetOrbit uiminimapPlanetOrbit = UnityEngine.Object.Instantiate<UIMinimapPlanetOrbit>(this.planetOrbitPrefab, this.planetOrbitPrefab.transform.parent);
				uiminimapPlanetOrbit.transform.localPosition = ((planetData.orbitAroundPlanet != null) ? ((Vector3)planetData.orbitAroundPlanet.runtimePosition * 0.1f) : Vector3.zero);
				uiminimapPlanetOrbit.transform.localRotation = planetData.runtimeOrbitRotation * Quaternion.Euler(0f, -planetData.runtimeOrbitPhase, 0f);
				// The orbit transform is scaled by a tenth of the orbit radius, so the body scale
				// divides that back out. Radius 200, scaleRatio 0.0000025 and orbit radius 10 give
				// 200 * 0.0000025 * 3 / 1 = 0.0015.
				uiminimapPlanetOrbit.transform.localScale = planetData.orbitRadius * 0.1f * Vector3.one;
				uiminimapPlanetOrbit.planetBodyRenderer.transform.localScale = (float)(planetData.realRadius * this.scaleRatio * 3.0 / (double)(planetData.orbitRadius * 0.1f)) * Vector3.one;
				ThemeProto themeProto = LDB.themes.Select((int)planetData.theme);
				if (themeProto != null)
				{
					// The material is picked by style modulo the theme's thumbnail count and
					// copied so each planet's shader values stay separate; without a theme
					// prototype no copy is made.
					uiminimapPlanetOrbit.planetMat = UnityEngine.Object.Instantiate<Material>(themeProto.thumbMat[planetData.style % themeProto.thumbMat.Length]);
					uiminimapPlanetOrbit.planetBodyRenderer.sharedMaterial = uiminimapPlanetOrbit.planetMat;
				}
				uiminimapPlanetOrbit.gameObject.SetActive(true);
				// Stored by planet index, which DeterminePlanetarySystem relies on when it updates
				// the models.
				this.planetOrbits[j] = uiminimapPlanetOrbit;
			}
			this.planetarySystemTrans.gameObject.SetActive(true);
		}
		this.showingStar = star;
	}

	private void DetermineCamera()
	{
		if (GameMain.isRunning)
		{
			if (GameMain.localPlanet != null)
			{
				Transform transform = GameCamera.main.transform;
				Vector3 vector = transform.localPosition;
				// Near a planet the minimap camera sits 2 units out, along a direction 80% of the
				// way from behind the view toward the game camera's position, and looks at the
				// globe centre.
				Vector3 vector2 = Vector3.Slerp(-transform.forward * vector.magnitude, vector, 0.8f);
				Vector3 vector3 = vector2.normalized * ((GameMain.localPlanet == null) ? Mathf.Clamp(0.001f * vector.magnitude, 0.01f, 1f) : 2f);
				Vector3 forward = -vector3.normalized;
				Vector3 normalized = (transform.up + transform.forward).normalized;
				// The up vector leans between the game camera's up and forward, which keeps the
				// map turned the same way as the view.
				Quaternion rotation = Quaternion.LookRotation(forward, normalized);
				this.cam.transform.localPosition = vector3;
				this.cam.transform.localRotation = rotation;
				this.cam.fieldOfView = 32f;
				this.cam.nearClipPlane = 1f;
				return;
			}
			Transform transform2 = GameCamera.main.transform;
			Vector3 vector4 = transform2.localPosition;
			// In space the camera looks from behind the game camera's view, at 0.1% of its offset
			// clamped to between 0.01 and 1; an offset of 500 gives 0.5.
			Vector3 a = -transform2.forward * vector4.magnitude;
			Vector3 vector5 = a.normalized * ((GameMain.localPlanet == null) ? Mathf.Clamp(0.001f * a.magnitude, 0.01f, 1f) : 2f);
			Vector3 forward2 = -vector5.normalized;
			Vector3 normalized2 = (transform2.up + transform2.forward).normalized;
			Quaternion rotation2 = Quaternion.LookRotation(forward2, normalized2);
			this.cam.transform.localPosition = vector5;
			this.cam.transform.localRotation = rotation2;
			this.cam.fieldOfView = 45f;
			this.cam.nearClipPlane = 0.001f;
		}
	}

	private void DeterminePlayer()
	{
		if (GameMain.mainPlayer != null)
		{
			// The dot uses the same scale, and is smaller in space than near a planet.
			this.playerDot.transform.localPosition = GameMain.mainPlayer.position * (float)this.scaleRatio;
			this.playerDot.transform.localScale = ((GameMain.localPlanet == null) ? 0.0003f : 0.02f) * Vector3.one;
			return;
		}
		this.playerDot.transform.localPosition = Vector3.zero;
	}

	public Camera cam;

	public Camera genCam;

	private RenderTexture rtex;

	private RenderTexture rtex_2;

	public MeshRenderer globeBodyRenderer;

	public Renderer playerDot;

	public GameObject spaceGlobeObject;

	public Transform planetarySystemTrans;

	public Renderer starBodyRenderer;

	public UIMinimapPlanetOrbit planetOrbitPrefab;

	[NonSerialized]
	public UIMinimapPlanetOrbit[] planetOrbits;

	[NonSerialized]
	public Material starmat;

	private StarData showingStar;

	[NonSerialized]
	public double scaleRatio = 0.0000025;
}
