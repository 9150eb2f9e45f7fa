/*
 * Shows a fortress enemy model hovering above the planet in the camera's direction while the
 * picture fades toward low saturation. Open caches the director state, spawns the fortress if none
 * exists and activates turrets. Each update re-places the fortress, sets the light's y from
 * lightYCurve and adjusts color grading, vignette and bloom by elapsed time. Close removes the
 * fortress.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CSE_FortressArrival : CutsceneExecutor
{
	[Header("Others")]
	public float fortressAlt;

	public Vector3 fortressRot;

	public AnimationCurve lightYCurve;

	private SpaceSector sector;

	private StarData star;

	private PlanetData planet;

	private PlanetFactory factory;

	private EnemyDFHiveSystem hive;

	private int fortressEnemyId;

	protected override void _OnCreate()
	{
		base._OnCreate();
	}

	protected override void _OnDestroy()
	{
		base._OnDestroy();
	}

	protected override bool _OnInit()
	{
		base._OnInit();
		return true;
	}

	protected override void _OnFree()
	{
		base._OnFree();
	}

	protected override void _OnOpen()
	{
		base._OnOpen();
		// The camera pose is computed first because the fortress is placed from camPose.position.
		UpdateCameraPose();
		sector = director.sector;
		star = director.localStar;
		planet = director.localPlanet;
		factory = planet.factory;
		hive = director.hive;
		director.SetPlanetModelState(state: true);
		director.SetFactoryModelState(true);
		director.SetSpaceModelState(state: true);
		director.ForceRenderFactory();
		// Only spawns while the id is 0; _OnClose resets it to 0 so a later open spawns again.
		if (fortressEnemyId == 0)
		{
			Vector3 vector = camPose.position.normalized * fortressAlt;
			// Radial offset of length fortressAlt; up is radial and forward is the cross of world
			// up with it, then fortressRot is applied.
			Quaternion quaternion = Quaternion.LookRotation(Vector3.Cross(Vector3.up, vector), vector) * Quaternion.Euler(fortressRot);
			fortressEnemyId = director.CreateEnemyWithModelOnly(hive, 8111, planet.astroId, vector, quaternion);
		}
		PrepareNext();
	}

	protected override void _OnClose()
	{
		base._OnClose();
		if (fortressEnemyId > 0)
		{
			sector.RemoveEnemyFinal(fortressEnemyId);
			fortressEnemyId = 0;
		}
	}

	protected override void _OnUpdate()
	{
		base._OnUpdate();
		if (fortressEnemyId > 0)
		{
			ref EnemyData reference = ref sector.enemyPool[fortressEnemyId];
			reference.pos = camPose.position.normalized * fortressAlt;
			reference.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.up, reference.pos), reference.pos) * Quaternion.Euler(fortressRot);
			director.RefreshSpaceEnemyGUPInst(ref reference);
		}
		lightDirection.y = lightYCurve.Evaluate(progress);
		UpdatePostProfile();
	}

	protected override void _OnLateUpdate()
	{
		base._OnLateUpdate();
	}

	public void PrepareNext()
	{
		director.SetTurretActive(state: true);
	}

	private void UpdatePostProfile()
	{
		ColorGradingModel.Settings settings = postProfileInst.colorGrading.settings;
		// Settings are structs, so they are edited as copies and assigned back. Saturation at time
		// 1.4 is the midpoint of 0.3–2.5 and comes to 0.575.
		settings.basic.saturation = Mathf.Lerp(0.9f, 0.25f, Mathf.InverseLerp(0.3f, 2.5f, time));
		postProfileInst.colorGrading.settings = settings;
		VignetteModel.Settings settings2 = postProfileInst.vignette.settings;
		settings2.intensity = Mathf.Lerp(0.15f, 0.55f, Mathf.InverseLerp(0.5f, 3.5f, time));
		postProfileInst.vignette.settings = settings2;
		BloomModel.Settings settings3 = postProfileInst.bloom.settings;
		settings3.bloom.intensity = Mathf.Lerp(0.1f, 0f, Mathf.InverseLerp(1f, 2.7f, time));
		postProfileInst.bloom.settings = settings3;
	}
}
