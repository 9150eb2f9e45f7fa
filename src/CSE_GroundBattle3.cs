/*
 * Stages a ground battle shot in which one factory entity is killed and an animated wreck prop
 * takes its place, while a fleet transform turns along a path and ranger enemies follow it. Open
 * caches the director state, hides the prop, spawns rangers with behavior None and launches
 * assaults from three ground bases toward the player. Each update kills the entity after killTime,
 * drives the wreck animation, and pins rangers to poses offset from the fleet's path point. Close
 * removes the rangers, hides the prop, deactivates turrets and sets aggressiveness to -1.
 */
using System.Collections.Generic;
using NGPT;
using UnityEngine;

public class CSE_GroundBattle3 : CutsceneExecutor
{
	[Header("Others")]
	public float killTime = 0.1f;

	private SpaceSector sector;

	private StarData star;

	private PlanetData planet;

	private PlanetFactory factory;

	private EnemyDFHiveSystem hive;

	public BezierPath fleetPath;

	public AnimationCurve fleetMovementCurve;

	public float fleetPathLength;

	public Transform fleet;

	public Transform[] rangerPoses;

	public GameObject stationProp;

	public SampleAnimation stationAnim;

	public AnimationCurve stationWreckCurve;

	/// <summary>
	/// Indexes into factory.enemySystem.bases.buffer; a base only launches if its component id
	/// equals its index.
	/// </summary>
	private int[] bases = new int[3] { 14, 16, 20 };

	private List<int> rangerList;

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
		fleetPathLength = fleetPath.length;
		stationProp.SetActive(value: false);
		stationAnim.time = 0f;
		CreateUnits();
		// Fixed count of 3, matching the length of bases.
		for (int i = 0; i < 3; i++)
		{
			int num = bases[i];
			DFGBaseComponent dFGBaseComponent = factory.enemySystem.bases.buffer[num];
			if (num > 0 && dFGBaseComponent.id == num)
			{
				// The assault is aimed at the main player's position.
				dFGBaseComponent.LaunchAssault(GameMain.mainPlayer.position, 50f, 48, 48, 200, 200, 0);
			}
		}
	}

	protected override void _OnClose()
	{
		RemoveUnits();
		stationProp.SetActive(value: false);
		director.SetTurretActive(state: false);
		// The level is read before aggressiveness changes and again after, so the sector gets both
		// the old and the new level.
		EAggressiveLevel aggressiveLevel = gameData.history.combatSettings.aggressiveLevel;
		gameData.history.combatSettings.aggressiveness = -1f;
		gameData.spaceSector.OnDFAggressivenessChanged(aggressiveLevel, gameData.history.combatSettings.aggressiveLevel);
		base._OnClose();
	}

	protected override void _OnUpdate()
	{
		// Fires on any frame past killTime while the entity slot still has a positive id.
		if (time >= killTime && factory.entityPool[23472].id > 0)
		{
			// The fragment limit is 0 around the kill and 500 after it; the prop takes the
			// entity's pose and is shown before the kill so it takes the entity's place.
			WreckageContainer.maxFragment = 0;
			if (planet != null)
			{
				planet.factoryModel.SetWreckageLimit(WreckageContainer.maxFragment);
			}
			stationProp.transform.position = factory.entityPool[23472].pos;
			stationProp.transform.rotation = factory.entityPool[23472].rot;
			CombatStat stats = default(CombatStat);
			stationProp.SetActive(value: true);
			factory.KillEntityFinally(GameMain.mainPlayer, 23472, ref stats);
			WreckageContainer.maxFragment = 500;
			if (planet != null)
			{
				planet.factoryModel.SetWreckageLimit(WreckageContainer.maxFragment);
			}
		}
		stationAnim.time = stationWreckCurve.Evaluate(progress);
		float distance = fleetMovementCurve.Evaluate(progress) * fleetPathLength;
		Path.Location locationByLength = fleetPath.GetLocationByLength(distance);
		Vector3 point = fleetPath.GetPoint(locationByLength);
		Vector3 tangent = fleetPath.GetTangent(locationByLength);
		// The fleet faces along the path tangent with up pointing through the path point; only its
		// rotation is driven, not its position.
		fleet.rotation = Quaternion.LookRotation(tangent, point);
		int num = 0;
		// Rangers and rangerPoses stay in step because CreateUnits adds one ranger per pose in the
		// same order.
		foreach (int ranger in rangerList)
		{
			ref EnemyData reference = ref factory.enemyPool[ranger];
			reference.pos = point + rangerPoses[num].position;
			reference.rot = rangerPoses[num].rotation;
			// Velocity is zeroed each frame along with the pose override.
			reference.vel = Vector3.zero;
			num++;
		}
		if (overrideLight)
		{
			ForceLightDirection();
		}
		base._OnUpdate();
	}

	/// <summary>
	/// Unity also calls this on fixed steps, so the light is forced there too when overrideLight is
	/// set.
	/// </summary>
	private void FixedUpdate()
	{
		if (overrideLight)
		{
			ForceLightDirection();
		}
	}

	protected override void _OnLateUpdate()
	{
		base._OnLateUpdate();
	}

	public void CreateUnits()
	{
		if (rangerList == null)
		{
			rangerList = new List<int>();
		}
		rangerList.Clear();
		// Start positions use the path point at the current progress.
		float distance = fleetMovementCurve.Evaluate(progress) * fleetPathLength;
		Path.Location locationByLength = fleetPath.GetLocationByLength(distance);
		Vector3 point = fleetPath.GetPoint(locationByLength);
		Transform[] array = rangerPoses;
		foreach (Transform obj in array)
		{
			int num = factory.CreateEnemyFinal(8129, 14, 1);
			ref EnemyData reference = ref factory.enemyPool[num];
			factory.enemySystem.units.buffer[reference.unitId].behavior = EEnemyBehavior.None;
			reference.pos = point + obj.position;
			// This rotation only lasts until the first update, which sets each ranger's rotation
			// to its pose's rotation alone.
			reference.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.right, reference.pos), reference.pos) * obj.rotation;
			rangerList.Add(num);
		}
	}

	public void RemoveUnits()
	{
		// Nothing to remove if CreateUnits never ran.
		if (rangerList == null)
		{
			return;
		}
		foreach (int ranger in rangerList)
		{
			factory.RemoveEnemyFinal(ranger);
		}
		rangerList.Clear();
	}
}
