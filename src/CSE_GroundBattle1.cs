/*
 * Moves a fortress model along a path above the planet and fires scripted lancer laser sweeps at
 * set times. Open caches the director state, reads the path length, spawns the fortress and one
 * lancer per sweepFrom point, and clears the fired flags. Each update poses the fortress by
 * fortressMovementCurve, adds each due sweep once and lowers saturation. Close removes the units
 * and clears the flags.
 */
using System.Collections.Generic;
using NGPT;
using UnityEngine;
using UnityEngine.PostProcessing;

public class CSE_GroundBattle1 : CutsceneExecutor
{
	[Header("Others")]
	public AnimationCurve fortressMovementCurve;

	public BezierPath fortressPath;

	public Vector3 fortressRot;

	public float lancerHeight = 500f;

	/// <summary>
	/// Read by index together with laserDuration, sweepFrom, sweepTo and lancerList, so each of
	/// those needs at least as many entries as this array.
	/// </summary>
	public float[] laserStartTime;

	public int[] laserDuration;

	public Transform[] sweepFrom;

	public Transform[] sweepTo;

	private SpaceSector sector;

	private StarData star;

	private PlanetData planet;

	private PlanetFactory factory;

	private EnemyDFHiveSystem hive;

	private int fortressEnemyId;

	private float fortressPathLength;

	/// <summary>
	/// One fired flag per laser, sized from laserStartTime in _OnInit; it keeps a sweep from being
	/// added twice in one opening.
	/// </summary>
	private bool[] shooted;

	private List<int> lancerList;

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
		shooted = new bool[laserStartTime.Length];
		return true;
	}

	protected override void _OnFree()
	{
		shooted = null;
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
		fortressPathLength = fortressPath.length;
		CreateUnits();
		// Cleared on every open so a reopened cutscene fires all sweeps again.
		for (int i = 0; i < shooted.Length; i++)
		{
			shooted[i] = false;
		}
	}

	protected override void _OnClose()
	{
		RemoveUnits();
		for (int i = 0; i < shooted.Length; i++)
		{
			shooted[i] = false;
		}
		base._OnClose();
	}

	protected override void _OnUpdate()
	{
		base._OnUpdate();
		if (fortressEnemyId > 0)
		{
			ref EnemyData reference = ref sector.enemyPool[fortressEnemyId];
			float distance = fortressMovementCurve.Evaluate(progress) * fortressPathLength;
			Path.Location locationByLength = fortressPath.GetLocationByLength(distance);
			reference.pos = fortressPath.GetPoint(locationByLength);
			// Up is radial from the planet centre and forward is the cross of world up with it,
			// then fortressRot is applied.
			reference.rot = Quaternion.LookRotation(Vector3.Cross(Vector3.up, reference.pos), reference.pos) * Quaternion.Euler(fortressRot);
			director.RefreshSpaceEnemyGUPInst(ref reference);
		}
		for (int i = 0; i < laserStartTime.Length; i++)
		{
			// Time is elapsed seconds; a frame that passes several start times fires all of them
			// in that frame.
			if (time >= laserStartTime[i] && !shooted[i])
			{
				// Beam origin is the sweepFrom direction scaled to lancerHeight, the same spot as
				// the lancer spawned for that index.
				Vector3 normalized = sweepFrom[i].position.normalized;
				normalized *= lancerHeight;
				ref SpaceLaserSweep reference2 = ref sector.skillSystem.lancerLaserSweeps.Add();
				reference2.astroId = planet.astroId;
				reference2.hitIndex = 29;
				reference2.beginPos = normalized;
				reference2.muzzleOffset = Vector3.zero;
				reference2.sweepFrom = sweepFrom[i].position;
				reference2.sweepTo = sweepTo[i].position;
				reference2.damage = 5000;
				// Life starts equal to lifemax, so the sweep begins at full life.
				reference2.life = laserDuration[i];
				reference2.lifemax = laserDuration[i];
				reference2.damageInterval = 10;
				reference2.caster.type = ETargetType.Enemy;
				// Caster is the lancer with the same index, placed in the hive astro.
				reference2.caster.id = lancerList[i];
				reference2.caster.astroId = hive.hiveAstroId;
				reference2.mask = ETargetTypeMask.Entity;
				shooted[i] = true;
			}
		}
		UpdatePostProfile();
	}

	protected override void _OnLateUpdate()
	{
		base._OnLateUpdate();
	}

	public void RemoveUnits()
	{
		if (fortressEnemyId > 0)
		{
			sector.RemoveEnemyFinal(fortressEnemyId);
			fortressEnemyId = 0;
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

	public void CreateUnits()
	{
		if (fortressEnemyId == 0)
		{
			// Spawned at the origin with identity rotation; the first update gives it its path
			// pose.
			fortressEnemyId = director.CreateEnemyWithModelOnly(hive, 8111, planet.astroId, VectorLF3.zero, Quaternion.identity);
		}
		if (lancerList == null)
		{
			lancerList = new List<int>();
		}
		lancerList.Clear();
		for (int i = 0; i < sweepFrom.Length; i++)
		{
			// For example, sweepFrom at (0, 0, 100) puts the lancer at (0, 0, 500) with the
			// default height.
			Vector3 normalized = sweepFrom[i].position.normalized;
			normalized *= lancerHeight;
			int item = director.CreateEnemyWithModelOnly(hive, 8113, planet.astroId, normalized, Quaternion.identity);
			lancerList.Add(item);
		}
	}

	private void UpdatePostProfile()
	{
		ColorGradingModel.Settings settings = postProfileInst.colorGrading.settings;
		settings.basic.saturation = Mathf.Lerp(0.9f, 0.25f, Mathf.InverseLerp(0.3f, 2.5f, time));
		postProfileInst.colorGrading.settings = settings;
	}
}
