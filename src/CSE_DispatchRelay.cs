/*
 * Runs a cutscene that moves relay and lancer enemies, which exist only as models, around a hive
 * that is pinned at a fixed offset from the local planet. Open caches the sector, star, planet and
 * hive from the director and turns on planet, factory and space models. It then removes idle
 * relays in stage -2, spawns one relay per hive relay dock and one lancer per child of
 * lancerGroup, and places the hive astro. Each update moves the units by progress, re-places the
 * hive with hiveRot applied, and forces the planet simulator's rotation to planetRot. Close
 * re-enables carriers and removes every spawned unit.
 */
using UnityEngine;

public class CSE_DispatchRelay : CutsceneExecutor
{
	[Header("Others")]
	public AnimationCurve relayMovementCurve;

	public NGPT.BezierPath relayPath;

	/// <summary>
	/// Replaced with relayPath.length in _OnOpen, so any value set in the inspector is only seen
	/// before the first open.
	/// </summary>
	public float relayPathLength;

	public Vector3 hiveRot;

	public Vector3 planetRot;

	public Transform lancerGroup;

	/// <summary>
	/// Start position of each lancer, in the same order as lancerGroup's children and lancerList;
	/// sized in _OnInit, so lancerGroup must not gain children after init.
	/// </summary>
	private Vector3[] lancerPos;

	private SpaceSector sector;

	private StarData star;

	private PlanetData planet;

	private EnemyDFHiveSystem hive;

	/// <summary>
	/// Enemy ids into sector.enemyPool, one per relay dock; stays null until the first CreateUnits,
	/// which UpdateUnits relies on as its guard.
	/// </summary>
	private System.Collections.Generic.List<int> relayList;

	private System.Collections.Generic.List<int> lancerList;

	/// <summary>
	/// Total y drop of each lancer over the cutscene: at progress 0.5 a lancer sits 286 below its
	/// start.
	/// </summary>
	public float lancerPathLength = 572f;

	public float hiveDistance = 800f;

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
		lancerPos = new Vector3[lancerGroup.childCount];
		return true;
	}

	protected override void _OnFree()
	{
		base._OnFree();
		lancerPos = null;
	}

	protected override void _OnOpen()
	{
		base._OnOpen();
		sector = director.sector;
		star = director.localStar;
		planet = director.localPlanet;
		hive = director.hive;
		director.SetPlanetModelState(state: true);
		director.SetFactoryModelState(true);
		director.SetSpaceModelState(state: true);
		director.SetRenderShipTrash(true, false);
		// Carriers stay disabled while the cutscene is open; _OnClose turns them back on.
		sector.model.disableCarriers = true;
		relayPathLength = relayPath.length;
		// Idle relays in stage -2 are removed before spawning; null entries and entries with id 0
		// are skipped.
		for (int i = 0; i < hive.idleRelayCount; i++)
		{
			DFRelayComponent dFRelayComponent = hive.relays.buffer[hive.idleRelayIds[i]];
			if (dFRelayComponent != null && dFRelayComponent.id > 0 && dFRelayComponent.stage == -2)
			{
				sector.RemoveEnemyFinal(dFRelayComponent.enemyId);
			}
		}
		CreateUnits();
		// The hive's astro id less 1000000 is the index into sector.astros; the ref lets the pose
		// be written in place.
		int num = hive.hiveAstroId - 1000000;
		ref AstroData reference = ref sector.astros[num];
		// Position is the fixed direction (-104.4, 16.6, -169.6), normalized and scaled by
		// hiveDistance (800 by default), taken in the planet's frame and converted to a universe
		// position.
		sector.TransformFromAstro(planet.astroId, out reference.uPos, new Vector3(-104.4f, 16.6f, -169.6f).normalized * hiveDistance);
		// Up points from the planet to the hive and forward is the cross of -X with that axis;
		// UpdateAstroBuffer then pushes the new pose to the sector model.
		reference.uRot = Quaternion.LookRotation((Vector3)VectorLF3.Cross(-VectorLF3.unit_x, reference.uPos - planet.uPosition), (Vector3)(reference.uPos - planet.uPosition));
		sector.model.UpdateAstroBuffer();
	}

	protected override void _OnClose()
	{
		base._OnClose();
		sector.model.disableCarriers = false;
		RemoveUnits();
	}

	protected override void _OnUpdate()
	{
		UpdateUnits();
		int num = hive.hiveAstroId - 1000000;
		ref AstroData reference = ref sector.astros[num];
		sector.TransformFromAstro(planet.astroId, out reference.uPos, new Vector3(-104.4f, 16.6f, -169.6f).normalized * hiveDistance);
		// Same placement as in _OnOpen but with hiveRot applied, so the first update can turn the
		// hive if hiveRot is not zero.
		reference.uRot = Quaternion.LookRotation((Vector3)VectorLF3.Cross(-VectorLF3.unit_x, reference.uPos - planet.uPosition), (Vector3)(reference.uPos - planet.uPosition)) * Quaternion.Euler(hiveRot);
		sector.model.UpdateAstroBuffer();
		base._OnUpdate();
		GameMain.universeSimulator.FindPlanetSimulator(planet).transform.rotation = Quaternion.Euler(planetRot);
	}

	protected override void _OnLateUpdate()
	{
		base._OnLateUpdate();
	}

	/// <summary>
	/// Camera and target paths are given in hive space: each point goes to a universe position
	/// through the hive astro, then into planet-local space, so the pose follows the hive's
	/// placement. FOV keeps a fixed horizontal angle. A curve value of 60 at 16:9 gives 2·atan(tan
	/// 30°·1.778) ≈ 91.5° horizontal. At aspect 4/3 that is converted back to about 75.2° vertical.
	/// </summary>
	protected override void UpdateCameraPose()
	{
		float distance = camMovementCurve.Evaluate(progress) * camPathLength;
		NGPT.Path.Location locationByLength = cameraPath.GetLocationByLength(distance);
		VectorLF3 localPos = cameraPath.GetPoint(locationByLength);
		float distance2 = targetMovementCurve.Evaluate(progress) * tarPathLength;
		locationByLength = targetPath.GetLocationByLength(distance2);
		VectorLF3 localPos2 = targetPath.GetPoint(locationByLength);
		VectorLF3 begin;
		sector.TransformFromAstro(hive.hiveAstroId, out begin, localPos);
		VectorLF3 end;
		sector.TransformFromAstro(hive.hiveAstroId, out end, localPos2);
		sector.InverseTransformToAstro(planet.astroId, begin, out localPos);
		sector.InverseTransformToAstro(planet.astroId, end, out localPos2);
		float z = rollCurve.Evaluate(progress);
		float num = Mathf.Atan(Mathf.Tan(fovCurve.Evaluate(progress) * ((float)System.Math.PI / 180f) / 2f) * 1.7777778f) * 2f;
		camPose.rotation = Quaternion.LookRotation((localPos2 - localPos).normalized) * Quaternion.Euler(0f, 0f, z);
		camPose.position = localPos;
		camPose.fov = Mathf.Atan(Mathf.Tan(num / 2f) / Camera.main.aspect) * 2f * 57.29578f;
		camPoser.cameraPose = camPose;
	}

	public void UpdateUnits()
	{
		if (relayList == null)
		{
			return;
		}
		float distance = relayMovementCurve.Evaluate(progress) * relayPathLength;
		NGPT.Path.Location locationByLength = relayPath.GetLocationByLength(distance);
		Vector3 point = relayPath.GetPoint(locationByLength);
		for (int i = 0; i < relayList.Count; i++)
		{
			ref EnemyData reference = ref sector.enemyPool[relayList[i]];
			// Each relay takes the same path point turned i×60° about Y, so up to six relays
			// spread evenly; a seventh would share the first one's angle.
			reference.pos = Quaternion.Euler(0f, i * 60, 0f) * point;
			sector.enemyAnimPool[reference.id].power = 10000f;
			sector.enemyAnimPool[reference.id].state = 2u;
			director.RefreshSpaceEnemyGUPInst(ref reference);
		}
		for (int j = 0; j < lancerList.Count; j++)
		{
			ref EnemyData reference2 = ref sector.enemyPool[lancerList[j]];
			// Lancers drop linearly with progress rather than along a curve, measured from the
			// start positions recorded in CreateUnits.
			reference2.pos = new VectorLF3(lancerPos[j].x, lancerPos[j].y - progress * lancerPathLength, lancerPos[j].z);
			director.RefreshSpaceEnemyGUPInst(ref reference2);
		}
	}

	public void CreateUnits()
	{
		if (relayList == null)
		{
			relayList = new System.Collections.Generic.List<int>();
		}
		if (lancerList == null)
		{
			lancerList = new System.Collections.Generic.List<int>();
		}
		relayList.Clear();
		lancerList.Clear();
		// Relays spawn at the dock poses, in the hive astro's frame.
		for (int i = 0; i < hive.relayDocks.Length; i++)
		{
			int item = director.CreateEnemyWithModelOnly(hive, 8116, hive.hiveAstroId, hive.relayDocks[i].pos, hive.relayDocks[i].rot);
			relayList.Add(item);
		}
		int num = 0;
		foreach (Transform item2 in lancerGroup)
		{
			// Each child's world position is used as a position in the hive astro's frame, and is
			// also recorded as the lancer's start.
			int item3 = director.CreateEnemyWithModelOnly(hive, 8113, hive.hiveAstroId, item2.position, item2.rotation);
			lancerPos[num] = item2.position;
			lancerList.Add(item3);
			num++;
		}
	}

	/// <summary>
	/// Tolerates lists that were never created and clears them afterwards, so a second call removes
	/// nothing twice.
	/// </summary>
	public void RemoveUnits()
	{
		if (relayList != null)
		{
			foreach (int relay in relayList)
			{
				sector.RemoveEnemyFinal(relay);
			}
			relayList.Clear();
		}
		if (lancerList != null)
		{
			foreach (int lancer in lancerList)
			{
				sector.RemoveEnemyFinal(lancer);
			}
			lancerList.Clear();
		}
	}
}
