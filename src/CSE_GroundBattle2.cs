/*
 * Sets up a ground battle shot with planet, factory and space models on, the camera posed at open
 * and the factory forced to render. While open the fixed update rate is 45; close sets it back to
 * 30. Each update blends saturation from 0.65 to 0.95 and the user LUT contribution from 0.1 to
 * 0.35 as time goes from 0.4 to 2.5. At time 1.45, halfway, they are 0.8 and 0.225.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CSE_GroundBattle2 : CutsceneExecutor
{
	private SpaceSector sector;

	private StarData star;

	private PlanetData planet;

	private PlanetFactory factory;

	private EnemyDFHiveSystem hive;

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
		sector = director.sector;
		star = director.localStar;
		planet = director.localPlanet;
		factory = planet.factory;
		hive = director.hive;
		director.SetPlanetModelState(state: true);
		director.SetFactoryModelState(true);
		director.SetSpaceModelState(state: true);
		UpdateCameraPose();
		director.ForceRenderFactory();
		FPSController.SetFixUPS(45.0);
	}

	protected override void _OnClose()
	{
		FPSController.SetFixUPS(30.0);
		base._OnClose();
	}

	protected override void _OnUpdate()
	{
		base._OnUpdate();
		UpdatePostProfile();
	}

	protected override void _OnLateUpdate()
	{
		base._OnLateUpdate();
	}

	private void UpdatePostProfile()
	{
		ColorGradingModel.Settings settings = postProfileInst.colorGrading.settings;
		settings.basic.saturation = Mathf.Lerp(0.65f, 0.95f, Mathf.InverseLerp(0.4f, 2.5f, time));
		postProfileInst.colorGrading.settings = settings;
		UserLutModel.Settings settings2 = postProfileInst.userLut.settings;
		settings2.contribution = Mathf.Lerp(0.1f, 0.35f, Mathf.InverseLerp(0.4f, 2.5f, time));
		postProfileInst.userLut.settings = settings2;
	}
}
