/*
 * Hides planet, factory and space models, opens the galaxy map and drives a global shader radius
 * over the cutscene. The radius is galaxyFadeRadiusCurve at progress times the screen width in
 * pixels, so a value of 0.5 on a 1920-wide screen gives 960. Open and close both reset it to 0.
 * Close shuts the map and restores planet and factory models but leaves space models off.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CSE_GalaxyFade : CutsceneExecutor
{
	[Header("Others")]
	public AnimationCurve galaxyFadeRadiusCurve;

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
		director.SetPlanetModelState(state: false);
		director.SetFactoryModelState(false);
		director.SetSpaceModelState(state: false);
		director.SetRenderShipTrash(false, false);
		director.OpenGalaxyMap();
		Shader.SetGlobalFloat("_Global_GalaxyFadeRadius", 0f);
	}

	protected override void _OnClose()
	{
		// Base close runs last, after the map is closed and the models are restored.
		director.CloseGalaxyMap();
		director.SetPlanetModelState(state: true);
		director.SetFactoryModelState(true);
		Shader.SetGlobalFloat("_Global_GalaxyFadeRadius", 0f);
		base._OnClose();
	}

	protected override void _OnUpdate()
	{
		base._OnUpdate();
		float value = galaxyFadeRadiusCurve.Evaluate(progress);
		value *= (float)Screen.width;
		Shader.SetGlobalFloat("_Global_GalaxyFadeRadius", value);
	}

	protected override void _OnLateUpdate()
	{
		base._OnLateUpdate();
	}
}
