using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.PostProcessing;

// Token: 0x0200072B RID: 1835
public class CutsceneExecutor : ManualBehaviour
{
	// Token: 0x1700055C RID: 1372
	// (get) Token: 0x060047A2 RID: 18338 RVA: 0x002DD7E8 File Offset: 0x002DB9E8
	public float progress
	{
		// Normalized scene position in [0, 1]; a zero sceneDuration gives NaN or infinity before
		// clamping, so curves read with it must tolerate that.
		get
		{
			return Mathf.Clamp01(this.time / this.sceneDuration);
		}
	}

	// Token: 0x060047A3 RID: 18339 RVA: 0x002DD7FC File Offset: 0x002DB9FC
	protected override void _OnCreate()
	{
		// Each executor works on its own copy of the profile, so curve-driven edits never touch
		// the shared asset; without its own profile it copies the director's cinematic profile.
		if (this.postProfile != null)
		{
			this.postProfileInst = UnityEngine.Object.Instantiate<PostProcessingProfile>(this.postProfile);
		}
		else
		{
			this.postProfileInst = UnityEngine.Object.Instantiate<PostProcessingProfile>(this.director.cineProfile);
		}
	}

	// Token: 0x060047A4 RID: 18340 RVA: 0x002DD84C File Offset: 0x002DBA4C
	protected override void _OnDestroy()
	{
		// Only the copy made from this executor's own profile is destroyed here; the copy taken
		// from the director's profile is left alive by this method.
		if (this.postProfile != null)
		{
			UnityEngine.Object.Destroy(this.postProfileInst);
		}
	}

	// Token: 0x060047A5 RID: 18341 RVA: 0x002DD86C File Offset: 0x002DBA6C
	protected override bool _OnInit()
	{
		this.time = 0f;
		// Default pose before the first camera update: identity pose, 60 degree field of view, and
		// what appear to be near and far values of 0.6 and 140000.
		this.camPose = new CameraPose(Pose.identity, 60f, 0.6f, 140000f);
		// Path lengths are cached once at init; editing a path afterwards will not change how far
		// the camera travels until the executor is initialized again.
		this.camPathLength = this.cameraPath.length;
		this.tarPathLength = this.targetPath.length;
		return true;
	}

	// Token: 0x060047A6 RID: 18342 RVA: 0x002DD8C7 File Offset: 0x002DBAC7
	protected override void _OnFree()
	{
		this.time = 0f;
		this.director = null;
		this.gameData = null;
	}

	// Token: 0x060047A7 RID: 18343 RVA: 0x002DD8E2 File Offset: 0x002DBAE2
	protected override void _OnOpen()
	{
		this.time = 0f;
	}

	// Token: 0x060047A8 RID: 18344 RVA: 0x002DD8E2 File Offset: 0x002DBAE2
	protected override void _OnClose()
	{
		this.time = 0f;
	}

	// Token: 0x060047A9 RID: 18345 RVA: 0x002DD8EF File Offset: 0x002DBAEF
	protected override void _OnUpdate()
	{
		// Time advances by frame delta here, but SyncTimeWithBGM can overwrite it, so music-synced
		// scenes follow the music clock rather than accumulated frames.
		this.time += Time.deltaTime;
		this.director.blackSplashAlpha = this.blackCurve.Evaluate(this.progress);
		this.director.whiteSplashAlpha = this.whiteCurve.Evaluate(this.progress);
		this.UpdateSubtitle();
		if (this.cameraUpdate)
		{
			// The pose may be computed both here and in late update, so the last write of the
			// frame comes after other late-update camera code when both flags are set.
			this.UpdateCameraPose();
		}
	}

	// Token: 0x060047AA RID: 18346 RVA: 0x002DD92C File Offset: 0x002DBB2C
	protected override void _OnLateUpdate()
	{
		if (this.overrideLight)
		{
			this.ForceLightDirection();
		}
		if (this.cameraLateUpdate)
		{
			this.UpdateCameraPose();
		}
	}

	// Token: 0x060047AB RID: 18347 RVA: 0x000051EF File Offset: 0x000033EF
	protected virtual void Abort()
	{
	}

	// Token: 0x060047AC RID: 18348 RVA: 0x002DD944 File Offset: 0x002DBB44
	public void ForceLightDirection()
	{
		// Rotating the star alone does not relight the planet; every material that samples the sun
		// direction is given the same normalized vector below.
		StarSimulator starSimulator = GameMain.universeSimulator.LocalStarSimulator();
		// A zero lightDirection normalizes to the zero vector, leaving the light with no
		// direction.
		Vector3 normalized = Vector3.Normalize(this.lightDirection);
		starSimulator.transform.rotation = Quaternion.LookRotation(normalized);
		PlanetSimulator planetSimulator = GameMain.universeSimulator.FindPlanetSimulator(this.director.localPlanet);
		planetSimulator.surfaceRenderer[0].sharedMaterial.SetVector("_SunDir", normalized);
		planetSimulator.reformMat0.SetVector("_SunDir", normalized);
		planetSimulator.reformMat1.SetVector("_SunDir", normalized);
		planetSimulator.atmoMat.SetVector("_SunDir", normalized);
		planetSimulator.atmoMatLate.SetVector("_SunDir", normalized);
		// Clouds are optional on some planets, so their renderer is checked before its material is
		// touched.
		if (planetSimulator.cloudSimulator.cloudr != null)
		{
			planetSimulator.cloudSimulator.cloudr.material.SetVector("_LocalSunDirection", normalized);
		}
		this.director.localPlanet.nephogramMaterial.SetVector("_LocalSunDirection", normalized);
		Shader.SetGlobalVector("_Global_SunDir", new Vector4(normalized.x, normalized.y, normalized.z, 0f));
	}

	// Token: 0x060047AD RID: 18349 RVA: 0x002DDA56 File Offset: 0x002DBC56
	public void SyncTimeWithBGM(float bgmTime)
	{
		// Scene time is music time minus the scene's start offset, clamped at zero so a scene
		// never runs backwards before its cue.
		this.time = bgmTime - this.startTime;
		if (this.time < 0f)
		{
			this.time = 0f;
		}
	}

	// Token: 0x060047AE RID: 18350 RVA: 0x002DDA7C File Offset: 0x002DBC7C
	protected virtual void UpdateSubtitle()
	{
		// Subtitle times are expected in ascending order; the last entry whose time has passed
		// wins, and before the first time index 0 still shows.
		if (this.subtitleText.Length != 0)
		{
			int num = 0;
			// The loop walks subtitleTime, but the text is indexed with the result, so
			// subtitleText must have at least as many entries as subtitleTime.
			for (int i = 0; i < this.subtitleTime.Length; i++)
			{
				if (this.time >= this.subtitleTime[i])
				{
					num = i;
				}
			}
			float alpha = this.subtitleAlphaCurve.Evaluate(this.progress);
			this.director.SetSubtitle(this.subtitleText[num], alpha);
			return;
		}
		// An empty subtitle list clears any subtitle the director is showing.
		this.director.SetSubtitle(null, 0f);
	}

	// Token: 0x060047AF RID: 18351 RVA: 0x002DDB08 File Offset: 0x002DBD08
	protected virtual void UpdateCameraPose()
	{
		// The curve maps progress to a fraction of the path, so a curve value of 0.5 on a 200-unit
		// path puts the camera 100 units along it.
		float d = this.camMovementCurve.Evaluate(this.progress) * this.camPathLength;
		NGPT.Path.Location locationByLength = this.cameraPath.GetLocationByLength(d, NGPT.Path.Location.Direction.Undefined, Space.World);
		Vector3 point = this.cameraPath.GetPoint(locationByLength, Space.Self);
		float d2 = this.targetMovementCurve.Evaluate(this.progress) * this.tarPathLength;
		locationByLength = this.targetPath.GetLocationByLength(d2, NGPT.Path.Location.Direction.Undefined, Space.World);
		Vector3 point2 = this.targetPath.GetPoint(locationByLength, Space.Self);
		float z = this.rollCurve.Evaluate(this.progress);
		// Converts the curve's horizontal-style angle at a 16:9 ratio into radians; for example 60
		// degrees gives 2*atan(tan(30°)*1.778), about 91.5 degrees.
		float angle = Mathf.Atan(Mathf.Tan(this.fovCurve.Evaluate(this.progress) * 0.017453292f / 2f) * 1.7777778f) * 2f;
		float trauma = this.shakeCurve.Evaluate(this.progress);
		this.director.camShakePoser.SetTraumaDirect(trauma);
		// The camera looks from its path point toward the target path point and is then rolled
		// about its view axis by the roll curve, in degrees.
		this.camPose.rotation = Quaternion.LookRotation(point2 - point) * Quaternion.Euler(0f, 0f, z);
		this.camPose.position = point;
		// Turns the 16:9 angle back into a vertical field of view for the actual screen aspect, so
		// framing stays the same on other aspect ratios.
		this.camPose.fov = Mathf.Atan(Mathf.Tan(angle / 2f) / Camera.main.aspect) * 2f * 57.29578f;
		this.camPoser.cameraPose = this.camPose;
	}

	// Token: 0x04005F74 RID: 24436
	[HideInInspector]
	public CutsceneDirector director;

	// Token: 0x04005F75 RID: 24437
	[HideInInspector]
	public CameraPoser camPoser;

	// Token: 0x04005F76 RID: 24438
	public GameData gameData;

	// Token: 0x04005F77 RID: 24439
	public float time;

	// Token: 0x04005F78 RID: 24440
	public float startTime;

	// Token: 0x04005F79 RID: 24441
	public float sceneDuration;

	// Token: 0x04005F7A RID: 24442
	public bool cameraUpdate = true;

	// Token: 0x04005F7B RID: 24443
	public bool cameraLateUpdate = true;

	// Token: 0x04005F7C RID: 24444
	[Header("Camera")]
	public NGPT.BezierPath cameraPath;

	// Token: 0x04005F7D RID: 24445
	public NGPT.BezierPath targetPath;

	// Token: 0x04005F7E RID: 24446
	public AnimationCurve camMovementCurve;

	// Token: 0x04005F7F RID: 24447
	public AnimationCurve targetMovementCurve;

	// Token: 0x04005F80 RID: 24448
	public AnimationCurve fovCurve;

	// Token: 0x04005F81 RID: 24449
	public AnimationCurve rollCurve;

	// Token: 0x04005F82 RID: 24450
	public AnimationCurve shakeCurve;

	// Token: 0x04005F83 RID: 24451
	public float camPathLength;

	// Token: 0x04005F84 RID: 24452
	public float tarPathLength;

	// Token: 0x04005F85 RID: 24453
	public CameraPose camPose;

	// Token: 0x04005F86 RID: 24454
	[Header("Splash")]
	public AnimationCurve blackCurve;

	// Token: 0x04005F87 RID: 24455
	public AnimationCurve whiteCurve;

	// Token: 0x04005F88 RID: 24456
	[Header("Post FX")]
	public PostProcessingProfile postProfile;

	// Token: 0x04005F89 RID: 24457
	[HideInInspector]
	public PostProcessingProfile postProfileInst;

	// Token: 0x04005F8A RID: 24458
	[Header("Lighting")]
	public bool overrideLight;

	// Token: 0x04005F8B RID: 24459
	public Vector3 lightDirection;

	// Token: 0x04005F8C RID: 24460
	[Header("Subtitle")]
	public string[] subtitleText;

	// Token: 0x04005F8D RID: 24461
	public float[] subtitleTime;

	// Token: 0x04005F8E RID: 24462
	public AnimationCurve subtitleAlphaCurve;
}
