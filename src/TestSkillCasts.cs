/*
 * Drives combat effects by hand from the numeric keypad: every frame Update reads the current game
 * data, then writes new skill records (projectiles, one-shot and continuous lasers, cannonades,
 * missiles, sweeps and hit particles) straight into the shared SkillSystem pools. Which records a
 * key press makes depends on whether the player has a local planet factory or only a local star,
 * and on the skillType field. For the minus key, skillType is passed to ShootCursorTarget,
 * SweepLaser and SweepLaserMulti. Each of these checks the type itself, so at most one of them
 * acts. GetSkillMaterials runs each frame before the key checks and points the public material
 * fields at the renderer materials for skillType. Records are taken by reference from Add() and
 * filled in place. Only the held-key laser loops touch a record again after the frame it was made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Inspector-facing settings (skillType, damage-scale overrides) plus material fields that
/// GetSkillMaterials refreshes every frame; all cast logic reaches the pools through GameMain.data.
/// </summary>
public class TestSkillCasts : MonoBehaviour
{
	/// <summary>
	/// Caches the combat config's procedural mesh list into a public field once, when the component
	/// starts.
	/// </summary>
	private void Start()
	{
		this.configProcedureMeshes = Configs.combat.procedureMeshes;
	}

	/// <summary>
	/// Polls keys in a fixed order each frame; several blocks can fire in the same frame, and a
	/// stopped continuous laser in the held-key loops returns early, which skips every check after
	/// it for that frame.
	/// </summary>
	private void Update()
	{
		// Each lookup below tolerates a null GameMain.data or missing sector/planet, so with no
		// game loaded every local is null and the planet and star branches are skipped.
		GameData data = GameMain.data;
		Player player = (data != null) ? data.mainPlayer : null;
		PlanetFactory planetFactory = (data != null) ? data.localPlanet?.factory : null;
		StarData localStar = (data != null) ? data.localStar : null;
		SpaceSector sector = (data != null) ? data.spaceSector : null;
		SectorPhysics physics = (data != null) ? data.spaceSector?.physics : null;
		SkillSystem skillSystem = (data != null) ? data.spaceSector?.skillSystem : null;
		// Runs every frame while the flag is set, so any other change to the four history damage
		// scales is overwritten on the next frame.
		if (data != null && this.OverrideDamageScale)
		{
			data.history.kineticDamageScale = this.kineticDamageScaleOverride;
			data.history.energyDamageScale = this.energyDamageScaleOverride;
			data.history.blastDamageScale = this.blastDamageScaleOverride;
			data.history.magneticDamageScale = this.magneticDamageScaleOverride;
		}
		// Planet mode takes priority: the star branch below is only reached when there is no local
		// planet factory.
		if (planetFactory != null)
		{
			// Refreshed every frame so the material fields follow skillType as soon as it is
			// changed in the inspector.
			this.GetSkillMaterials(this.skillType);
			// All three casters receive the same skillType and each returns without effect for
			// types it does not handle; their handled types do not overlap, so one press fires at
			// most one kind of cast.
			if (Input.GetKeyDown(KeyCode.KeypadMinus))
			{
				this.ShootCursorTarget(this.skillType, planetFactory, player);
				this.SweepLaser(this.skillType, sector, skillSystem, planetFactory, localStar, player);
				this.SweepLaserMulti(this.skillType, sector, skillSystem, planetFactory, localStar, player);
			}
			if (Input.GetKeyDown(KeyCode.KeypadMultiply))
			{
				// Spawn centre: 80 units out from the player along the planet radial, then 45
				// along the camera's right; the flight direction points from that centre back
				// toward the player.
				Vector3 position = player.position;
				Vector3 vector = position + position.normalized * 80f;
				vector += GameCamera.main.transform.right * 45f;
				Vector3 normalized = (position - vector).normalized;
				// Each of the 200 projectiles starts within 80 units of the centre and is pushed
				// back along the flight line by a random 0 to 540 units, so they reach the player
				// as a stream rather than all at once.
				for (int i = 0; i < 200; i++)
				{
					Vector3 vector2 = vector + UnityEngine.Random.insideUnitSphere * 80f - normalized * (UnityEngine.Random.value * 540f);
					// Add() hands back a reference to a fresh pool slot; assignments through ptr
					// write directly into the pool, so nothing has to be stored back.
					ref LocalGeneralProjectile ptr = ref GameMain.data.spaceSector.skillSystem.localGeneralProjectiles.Add();
					ptr.astroId = planetFactory.planetId;
					ptr.hitIndex = 1;
					ptr.pos = vector2;
					ptr.dir = normalized;
					ptr.speed = 9f;
					ptr.damage = 1500;
					ptr.mask = ETargetTypeMask.All;
					ptr.life = 120;
					ptr.lifemax = 120;
				}
			}
			if (Input.GetKeyDown(KeyCode.Keypad3))
			{
				// One-shot laser from 50 units above the player to the player's local skill
				// target, aimed at the player (target id 1) with mask All.
				ref LocalLaserOneShot ptr2 = ref GameMain.data.spaceSector.skillSystem.localLaserOneShots.Add();
				ptr2.astroId = planetFactory.planetId;
				ptr2.hitIndex = 1;
				ptr2.beginPos = player.position + player.position.normalized * 50f;
				ptr2.endPos = GameMain.data.spaceSector.skillSystem.playerSkillTargetL;
				ptr2.target.type = ETargetType.Player;
				ptr2.target.id = 1;
				ptr2.damage = 5000;
				ptr2.life = 10;
				ptr2.mask = ETargetTypeMask.All;
			}
			if (Input.GetKeyDown(KeyCode.Keypad6))
			{
				// Same shot as Keypad3 but with target id 0 and an extendedDistWhenMiss of 25.
				ref LocalLaserOneShot ptr3 = ref GameMain.data.spaceSector.skillSystem.localLaserOneShots.Add();
				ptr3.astroId = planetFactory.planetId;
				ptr3.hitIndex = 1;
				ptr3.beginPos = player.position + player.position.normalized * 50f;
				ptr3.endPos = GameMain.data.spaceSector.skillSystem.playerSkillTargetL;
				ptr3.target.type = ETargetType.Player;
				ptr3.target.id = 0;
				ptr3.damage = 5000;
				ptr3.life = 10;
				ptr3.mask = ETargetTypeMask.All;
				ptr3.extendedDistWhenMiss = 25;
			}
			if (Input.GetKeyDown(KeyCode.Keypad4))
			{
				// Uses the planet's cursor raycast; the first non-zero hit wins in the order
				// entity, vegetation, vein, enemy, and nothing is added when all four are zero.
				RaycastLogic raycastLogic = planetFactory.planet.physics.raycastLogic;
				if (raycastLogic.castEntity.id > 0 || raycastLogic.castVege.id > 0 || raycastLogic.castVein.id > 0 || raycastLogic.castEnemy.id > 0)
				{
					ref LocalLaserContinuous ptr4 = ref GameMain.data.spaceSector.skillSystem.localLaserContinuous.Add();
					// Start() is called before the fields are set.
					ptr4.Start();
					ptr4.astroId = planetFactory.planetId;
					ptr4.hitIndex = 4;
					ptr4.beginPos = player.position + player.position.normalized * 1.5f;
					if (raycastLogic.castEntity.id > 0)
					{
						// Aims at half the object's rough model height above the hit point along
						// the planet radial; e.g. a rough height of 4 puts endPos 2 units above
						// castObjectPos.
						ptr4.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)planetFactory.entityPool[(int)raycastLogic.castEntity.id].modelIndex] * 0.5f;
						// Buildings (entities) are tagged with ETargetType.None; the held-key loop
						// below relies on this tag to look them up in entityPool again.
						ptr4.target.type = ETargetType.None;
						ptr4.target.id = (int)raycastLogic.castEntity.id;
					}
					else if (raycastLogic.castVege.id > 0)
					{
						ptr4.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)planetFactory.vegePool[(int)raycastLogic.castVege.id].modelIndex] * 0.5f;
						ptr4.target.type = ETargetType.Vegetable;
						ptr4.target.id = (int)raycastLogic.castVege.id;
					}
					else if (raycastLogic.castVein.id > 0)
					{
						ptr4.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)planetFactory.veinPool[(int)raycastLogic.castVein.id].modelIndex] * 0.5f;
						ptr4.target.type = ETargetType.Vein;
						ptr4.target.id = (int)raycastLogic.castVein.id;
					}
					else if (raycastLogic.castEnemy.id > 0)
					{
						ptr4.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)planetFactory.enemyPool[(int)raycastLogic.castEnemy.id].modelIndex] * 0.5f;
						ptr4.target.type = ETargetType.Enemy;
						ptr4.target.id = (int)raycastLogic.castEnemy.id;
					}
					// Low damage with damageScale 1 and mask NotPlayer, so this beam cannot hurt
					// the player who fires it.
					ptr4.damage = 100;
					ptr4.damageScale = 1f;
					ptr4.mask = ETargetTypeMask.NotPlayer;
				}
			}
			// While Keypad4 is held, every live beam (id > 0 and fade above zero) is re-anchored
			// each frame: beginPos follows the player and endPos follows its target's current
			// position.
			if (Input.GetKey(KeyCode.Keypad4))
			{
				DataPoolRenderer<LocalLaserContinuous> localLaserContinuous = GameMain.data.spaceSector.skillSystem.localLaserContinuous;
				int num = 1;
				// Slot 0 is skipped; the loop scans up to the pool cursor and covers all live
				// beams in the shared pool, including ones this component did not start.
				while (num < localLaserContinuous.cursor)
				{
					if (localLaserContinuous.buffer[num].id > 0 && localLaserContinuous.buffer[num].fade > 0f)
					{
						localLaserContinuous.buffer[num].beginPos = player.position + player.position.normalized * 1.5f;
						SkillTargetLocal target = localLaserContinuous.buffer[num].target;
						if (target.type == ETargetType.Enemy)
						{
							ref EnemyData ptr5 = ref planetFactory.enemyPool[target.id];
							// A pool slot whose id is 0 means the target no longer exists; the
							// beam is stopped and Update returns at once, so later beams and later
							// key checks wait until the next frame.
							if (ptr5.id == 0)
							{
								localLaserContinuous.buffer[num].Stop(skillSystem);
								return;
							}
							// Enemy positions are double precision, so the half-height offset is
							// computed in doubles and only then cast to Vector3.
							localLaserContinuous.buffer[num].endPos = (Vector3)(ptr5.pos + ptr5.pos.normalized * (double)SkillSystem.RoughHeightByModelIndex[(int)ptr5.modelIndex] * 0.5);
						}
						else if (target.type == ETargetType.None)
						{
							ref EntityData ptr6 = ref planetFactory.entityPool[target.id];
							if (ptr6.id == 0)
							{
								localLaserContinuous.buffer[num].Stop(skillSystem);
								return;
							}
							localLaserContinuous.buffer[num].endPos = ptr6.pos + ptr6.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr6.modelIndex] * 0.5f;
						}
						else if (target.type == ETargetType.Vegetable)
						{
							ref VegeData ptr7 = ref planetFactory.vegePool[target.id];
							if (ptr7.id == 0)
							{
								localLaserContinuous.buffer[num].Stop(skillSystem);
								return;
							}
							localLaserContinuous.buffer[num].endPos = ptr7.pos + ptr7.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr7.modelIndex] * 0.5f;
						}
						else if (target.type == ETargetType.Vein)
						{
							ref VeinData ptr8 = ref planetFactory.veinPool[target.id];
							if (ptr8.id == 0)
							{
								localLaserContinuous.buffer[num].Stop(skillSystem);
								return;
							}
							localLaserContinuous.buffer[num].endPos = ptr8.pos + ptr8.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr8.modelIndex] * 0.5f;
						}
					}
					num++;
				}
			}
			// Releasing either key stops every live continuous laser in the shared pool, not only
			// those made by the matching press.
			if (Input.GetKeyUp(KeyCode.Keypad4) || Input.GetKeyUp(KeyCode.Keypad5))
			{
				DataPoolRenderer<LocalLaserContinuous> localLaserContinuous2 = GameMain.data.spaceSector.skillSystem.localLaserContinuous;
				for (int i = 1; i < localLaserContinuous2.cursor; i++)
				{
					if (localLaserContinuous2.buffer[i].id > 0)
					{
						localLaserContinuous2.buffer[i].Stop(skillSystem);
					}
				}
			}
			// The Keypad5 held loop only tracks enemy targets; beams aimed at other target types
			// keep their previous positions.
			if (Input.GetKey(KeyCode.Keypad5))
			{
				DataPoolRenderer<LocalLaserContinuous> localLaserContinuous3 = skillSystem.localLaserContinuous;
				int num = 1;
				while (num < localLaserContinuous3.cursor)
				{
					if (localLaserContinuous3.buffer[num].id > 0 && localLaserContinuous3.buffer[num].fade > 0f)
					{
						localLaserContinuous3.buffer[num].beginPos = player.position + player.position.normalized * 1.5f;
						SkillTargetLocal target2 = localLaserContinuous3.buffer[num].target;
						if (target2.type == ETargetType.Enemy)
						{
							ref EnemyData ptr9 = ref planetFactory.enemyPool[target2.id];
							if (ptr9.id == 0)
							{
								localLaserContinuous3.buffer[num].Stop(skillSystem);
								return;
							}
							localLaserContinuous3.buffer[num].endPos = (Vector3)(ptr9.pos + ptr9.pos.normalized * (double)SkillSystem.RoughHeightByModelIndex[(int)ptr9.modelIndex] * 0.5);
						}
					}
					num++;
				}
			}
		}
		else if (localStar != null)
		{
			this.GetSkillMaterials(this.skillType);
			if (Input.GetKeyDown(KeyCode.KeypadMinus))
			{
				this.ShootCursorTarget(this.skillType, physics, skillSystem, localStar, player);
				this.SweepLaser(this.skillType, sector, skillSystem, planetFactory, localStar, player);
			}
		}
		// One press makes a beam for each enemy at once; the two branches use different pools and
		// skill kinds depending on planet or space mode.
		if (Input.GetKeyDown(KeyCode.Keypad5))
		{
			if (planetFactory != null)
			{
				for (int i = 1; i < planetFactory.enemyCursor; i++)
				{
					ref EnemyData ptr = ref planetFactory.enemyPool[i];
					// Only live (slot id equals index) dynamic enemies are targeted; each gets its
					// own continuous laser of damage 10000.
					if (ptr.id == i && ptr.dynamic)
					{
						ref LocalLaserContinuous ptr10 = ref GameMain.data.spaceSector.skillSystem.localLaserContinuous.Add();
						ptr10.Start();
						ptr10.astroId = planetFactory.planetId;
						ptr10.hitIndex = 4;
						ptr10.beginPos = player.position + player.position.normalized * 1.5f;
						ptr10.endPos = (Vector3)(ptr.pos + ptr.pos.normalized * (double)SkillSystem.RoughHeightByModelIndex[(int)planetFactory.enemyPool[ptr.id].modelIndex] * 0.5);
						ptr10.target.type = ETargetType.Enemy;
						ptr10.target.id = ptr.id;
						ptr10.damage = 10000;
						ptr10.damageScale = 1f;
						ptr10.mask = ETargetTypeMask.NotPlayer;
					}
				}
			}
			else if (localStar != null)
			{
				// Space enemies are scanned from slot 0, unlike the planet pools which start at 1.
				for (int i = 0; i < sector.enemyCursor; i++)
				{
					ref EnemyData ptr = ref sector.enemyPool[i];
					// The checks run left to right, so the hive lookup through dfHivesByAstro at
					// owner plus 1000000 only happens for dynamic, live enemies with originAstroId
					// above 1000000 and a positive owner, and only those whose hive is at the
					// local star pass.
					if (ptr.originAstroId > 1000000 && ptr.owner > 0 && ptr.id == i && ptr.dynamic && sector.dfHivesByAstro[(int)(ptr.owner + 1000000)].starData.astroId == localStar.astroId)
					{
						ref SpaceLaserOneShot ptr11 = ref skillSystem.spaceLaserOneShots.Add();
						ptr11.astroId = localStar.astroId;
						ptr11.hitIndex = 6;
						// The beam starts at the player's universe skill target point.
						ptr11.beginPosU = skillSystem.playerSkillTargetU;
						ptr11.target.type = ETargetType.Enemy;
						ptr11.target.id = ptr.id;
						ptr11.target.astroId = ptr.originAstroId;
						// The target's universe position is read first, then advanced by one
						// sixtieth of its velocity as lead.
						skillSystem.GetObjectUPosition(ref ptr11.target, out ptr11.endPosU);
						Vector3 vector;
						skillSystem.GetObjectUVelocity(ref ptr11.target, out vector);
						ptr11.endPosU += (VectorLF3)vector * 0.016666666666666666;
						ptr11.caster.type = ETargetType.Player;
						ptr11.caster.id = 1;
						ptr11.caster.astroId = 0;
						ptr11.damage = 1000;
						ptr11.life = 15;
						ptr11.extendedDistWhenMiss = 10;
						ptr11.mask = ETargetTypeMask.Enemy;
					}
				}
			}
		}
		// Fires one homing missile per enemy; the planet branch requires the planet to have
		// physics.
		if (Input.GetKeyDown(KeyCode.Keypad8))
		{
			if (planetFactory != null && planetFactory.planet.physics != null)
			{
				for (int i = 1; i < planetFactory.enemyCursor; i++)
				{
					ref EnemyData ptr = ref planetFactory.enemyPool[i];
					// On a planet every live enemy slot is targeted, dynamic or not.
					if (ptr.id == i)
					{
						ref GeneralMissile ptr12 = ref GameMain.data.spaceSector.skillSystem.turretMissiles.Add();
						ptr12.nearAstroId = planetFactory.planetId;
						// Random.Range with integers excludes the upper bound, so the model index
						// is 432, 433 or 434.
						ptr12.modelIndex = UnityEngine.Random.Range(432, 435);
						// The player's up axis, made by rotating (0,1,0) by the player's universe
						// rotation; the missile spawns 3.5 along it and moves 50 faster than the
						// player in that direction.
						VectorLF3 uVec = Maths.QRotateLF(player.uRotation, new VectorLF3(0f, 1f, 0f));
						ptr12.uPos = player.uPosition + uVec * 3.5;
						ptr12.uRot = Quaternion.LookRotation((Vector3)uVec);
						ptr12.uVel = (Vector3)(player.uVelocity + uVec * 50.0);
						Vector3 position = player.position;
						Vector3 vector;
						// casterVel is the player's universe velocity minus the planet's velocity
						// at the player's position, i.e. the player's velocity relative to the
						// planet.
						sector.galaxyAstros[ptr12.nearAstroId].VelocityU(ref position, out vector);
						ptr12.casterVel = (Vector3)player.uVelocity - vector;
						ptr12.moveAcc = 1f;
						ptr12.turnAcc = 1f;
						ptr12.damage = 100;
						ptr12.mask = ETargetTypeMask.Enemy;
						ptr12.life = 1;
						ptr12.target.type = ETargetType.Enemy;
						ptr12.target.id = ptr.id;
						ptr12.target.astroId = planetFactory.planet.astroId;
						ptr12.caster.type = ETargetType.Player;
						ptr12.caster.id = 1;
						ptr12.caster.astroId = 0;
					}
				}
			}
			else if (localStar != null)
			{
				for (int i = 0; i < sector.enemyCursor; i++)
				{
					ref EnemyData ptr = ref sector.enemyPool[i];
					// Same hive-at-local-star filter as the Keypad5 space branch, split so the
					// hive's astroId can be reused as nearAstroId.
					if (ptr.originAstroId > 1000000 && ptr.owner > 0 && ptr.id == i && ptr.dynamic)
					{
						int astroId = sector.dfHivesByAstro[(int)(ptr.owner + 1000000)].starData.astroId;
						if (astroId == localStar.astroId)
						{
							ref GeneralMissile ptr13 = ref GameMain.data.spaceSector.skillSystem.turretMissiles.Add();
							ptr13.nearAstroId = astroId;
							ptr13.modelIndex = 432;
							VectorLF3 uVec2 = Maths.QRotateLF(player.uRotation, new VectorLF3(0f, 1f, 0f));
							ptr13.uPos = player.uPosition + uVec2 * 3.5;
							ptr13.uRot = Quaternion.LookRotation((Vector3)uVec2);
							ptr13.uVel = (Vector3)(player.uVelocity + uVec2 * 50.0);
							// In space no body velocity is removed, so casterVel is the player's
							// raw universe velocity.
							ptr13.casterVel = (Vector3)player.uVelocity;
							ptr13.moveAcc = 1f;
							ptr13.turnAcc = 1f;
							ptr13.damage = 200;
							ptr13.mask = ETargetTypeMask.Enemy;
							ptr13.life = 1;
							ptr13.target.type = ETargetType.Enemy;
							ptr13.target.id = ptr.id;
							// Here target.astroId comes from the enemy's astroId, whereas the
							// other missile paths use originAstroId.
							ptr13.target.astroId = ptr.astroId;
							ptr13.caster.type = ETargetType.Player;
							ptr13.caster.id = 1;
							ptr13.caster.astroId = 0;
						}
					}
				}
			}
		}
		// Both blocks below are independent, so one press can fire a planet missile at the cursor
		// enemy and a volley at a space cursor hit.
		if (Input.GetKeyDown(KeyCode.Keypad9))
		{
			if (planetFactory != null && planetFactory.planet.physics != null)
			{
				RaycastLogic raycastLogic2 = planetFactory.planet.physics.raycastLogic;
				// Only an enemy under the planet cursor counts; other cursor hits are ignored
				// here.
				if (raycastLogic2.castEnemy.id > 0)
				{
					ref GeneralMissile ptr13 = ref GameMain.data.spaceSector.skillSystem.turretMissiles.Add();
					ptr13.nearAstroId = planetFactory.planetId;
					ptr13.modelIndex = 432;
					VectorLF3 uVec3 = Maths.QRotateLF(player.uRotation, new VectorLF3(0f, 1f, 0f));
					ptr13.uPos = player.uPosition + uVec3 * 3.5;
					ptr13.uRot = Quaternion.LookRotation((Vector3)uVec3);
					ptr13.uVel = (Vector3)(player.uVelocity + uVec3 * 50.0);
					ptr13.moveAcc = 1f;
					ptr13.turnAcc = 1f;
					ptr13.damage = 200;
					ptr13.mask = ETargetTypeMask.Enemy;
					ptr13.life = 1;
					ptr13.target.type = ETargetType.Enemy;
					ptr13.target.id = raycastLogic2.castEnemy.id;
					ptr13.target.astroId = planetFactory.planet.astroId;
					ptr13.caster.type = ETargetType.Player;
					ptr13.caster.id = 1;
					ptr13.caster.astroId = 0;
				}
			}
			// Uses only the first space collider cursor hit, and only when it is an enemy.
			if (physics != null && physics.spaceColliderLogic.cursorCastAllCount > 0)
			{
				RaycastData raycastData = physics.spaceColliderLogic.cursorCastAll[0];
				if (raycastData.objType == EObjectType.Enemy && raycastData.objId > 0)
				{
					// Fires a volley of eight missiles at that one enemy.
					for (int j = 0; j < 8; j++)
					{
						ref GeneralMissile ptr12 = ref GameMain.data.spaceSector.skillSystem.turretMissiles.Add();
						// The near body is the local planet, else the local star, else 0; only the
						// planet case subtracts the body's velocity from casterVel.
						if (planetFactory != null)
						{
							ptr12.nearAstroId = planetFactory.planet.astroId;
							Vector3 position = player.position;
							Vector3 vector;
							sector.galaxyAstros[ptr12.nearAstroId].VelocityU(ref position, out vector);
							ptr12.casterVel = (Vector3)player.uVelocity - vector;
						}
						else if (localStar != null)
						{
							ptr12.nearAstroId = localStar.astroId;
							ptr12.casterVel = (Vector3)player.uVelocity;
						}
						else
						{
							ptr12.nearAstroId = 0;
						}
						ptr12.modelIndex = 432;
						VectorLF3 uVec4 = Maths.QRotateLF(player.uRotation, new VectorLF3(0f, 1f, 0f));
						ptr12.uPos = player.uPosition + uVec4 * 1.5;
						ptr12.uRot = Quaternion.LookRotation((Vector3)uVec4);
						// Each missile gets the player's velocity plus 40 along the up axis plus a
						// random 40-unit kick, so the volley spreads before homing in.
						ptr12.uVel = (Vector3)player.uVelocity + (Vector3)uVec4 * 40f + UnityEngine.Random.onUnitSphere * 40f;
						ptr12.moveAcc = 1f;
						ptr12.turnAcc = 1f;
						ptr12.damage = 100;
						ptr12.mask = ETargetTypeMask.Enemy;
						ptr12.life = 1;
						ptr12.target.type = ETargetType.Enemy;
						ptr12.target.id = raycastData.objId;
						// The target astro is taken from the sector enemy's origin astro.
						ptr12.target.astroId = sector.enemyPool[raycastData.objId].originAstroId;
						ptr12.caster.type = ETargetType.Player;
						ptr12.caster.id = 1;
					}
				}
			}
		}
		// Spawns one missile 50 units above the player that targets the player itself with mask
		// Player, for testing hits on the player.
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			ref GeneralMissile ptr12 = ref GameMain.data.spaceSector.skillSystem.turretMissiles.Add();
			if (planetFactory != null)
			{
				ptr12.nearAstroId = planetFactory.planet.astroId;
			}
			else if (localStar != null)
			{
				ptr12.nearAstroId = localStar.astroId;
			}
			else
			{
				ptr12.nearAstroId = 0;
			}
			ptr12.modelIndex = 432;
			VectorLF3 uVec5 = Maths.QRotateLF(player.uRotation, new VectorLF3(0f, 1f, 0f));
			// Starts 50 units out along the player's up axis and drifts out at 10 above the
			// player's velocity before turning back.
			ptr12.uPos = player.uPosition + uVec5 * 50.0;
			ptr12.uRot = Quaternion.LookRotation((Vector3)uVec5);
			ptr12.uVel = (Vector3)(player.uVelocity + uVec5 * 10.0);
			ptr12.moveAcc = 1f;
			ptr12.turnAcc = 1f;
			ptr12.damage = 200;
			ptr12.mask = ETargetTypeMask.Player;
			ptr12.life = 1;
			ptr12.target.type = ETargetType.Player;
			ptr12.target.id = 1;
			ptr12.target.astroId = 0;
			ptr12.caster.type = ETargetType.Player;
			ptr12.caster.id = 1;
			ptr12.caster.astroId = 0;
		}
		// These two keys need a local star; they act even while the player is on a planet of that
		// star.
		if (localStar != null)
		{
			if (Input.GetKeyDown(KeyCode.KeypadDivide))
			{
				this.AutoAttackAll(localStar);
			}
			if (Input.GetKeyDown(KeyCode.Keypad2))
			{
				this.LaserOneShotAttackNearbyCraft(localStar, sector, player);
			}
		}
		// Needs a local planet factory.
		if (planetFactory != null)
		{
			if (Input.GetKeyDown(KeyCode.KeypadPeriod))
			{
				this.AutoAttackPlanet(planetFactory);
			}
		}
		// While held, adds one hit particle per frame (the loop runs once) to hit effect pool 3
		// around the player's skill target.
		if (Input.GetKey(KeyCode.KeypadPlus))
		{
			for (int j = 0; j < 1; j++)
			{
				ref ParticleData ptr14 = ref skillSystem.hitEffects[3].Add();
				ptr14.duration = 50;
				// A random offset 5 units from the target; its direction also becomes the
				// particle's travel direction.
				Vector3 vector2 = UnityEngine.Random.onUnitSphere * 5f;
				// Three position frames: planet-local, star-relative, or universe with the local
				// position derived from the view's relative position and rotation.
				if (data.localPlanet != null)
				{
					ptr14.astroId = data.localPlanet.astroId;
					ptr14.pos = skillSystem.playerSkillTargetL + vector2;
					ptr14.dir = vector2.normalized;
					// Inertia rises with height above the surface: 0.78 at the surface, 0.88 at
					// 200 units up, and clamped to 1 from 440 units up.
					ptr14.inertia = Mathf.Clamp01(0.78f + (ptr14.pos.magnitude - data.localPlanet.realRadius) * 0.0005f);
				}
				else if (data.localStar != null)
				{
					ptr14.astroId = data.localStar.astroId;
					// Star-relative position is the universe target minus the star's universe
					// position, cast down to float.
					ptr14.pos = (Vector3)(skillSystem.playerSkillTargetU - localStar.uPosition + (VectorLF3)vector2);
					ptr14.dir = vector2.normalized;
					ptr14.inertia = 1f;
				}
				else
				{
					ptr14.astroId = 0;
					ptr14.upos = skillSystem.playerSkillTargetU + (VectorLF3)vector2;
					ptr14.CalculatePosFromUPos(ref data.relativePos, ref data.relativeRot);
					ptr14.dir = vector2.normalized;
					ptr14.inertia = 1f;
				}
				// Velocity is the player's local velocity plus twice the offset, so particles fly
				// outward from the target.
				ptr14.vel = skillSystem.playerVelocityL + vector2 * 2f;
				ptr14.size = 1f;
			}
		}
	}

	/// <summary>
	/// Drops a projectile onto every live building on every planet of the star that has a factory,
	/// each aimed down at its own target.
	/// </summary>
	public void AutoAttackAll(StarData star)
	{
		for (int i = 0; i < star.planets.Length; i++)
		{
			// Planets without a factory (or null entries) are skipped.
			PlanetFactory factory = star.planets[i]?.factory;
			if (factory != null)
			{
				for (int j = 1; j < factory.entityCursor; j++)
				{
					ref EntityData ptr = ref factory.entityPool[j];
					// A slot counts as live only when its stored id equals its index.
					if (ptr.id == j)
					{
						ref LocalGeneralProjectile ptr2 = ref GameMain.data.spaceSector.skillSystem.localGeneralProjectiles.Add();
						ptr2.astroId = factory.planetId;
						ptr2.hitIndex = 1;
						// Starts 30 units above the building along the radial and aims at half its
						// rough height; e.g. a rough height of 10 aims 5 up, so the direction is
						// straight down as long as half the height is under 30.
						ptr2.pos = ptr.pos + ptr.pos.normalized * 30f;
						ptr2.dir = (ptr.pos + ptr.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr.modelIndex] * 0.5f - ptr2.pos).normalized;
						ptr2.target.type = ETargetType.None;
						ptr2.target.id = ptr.id;
						ptr2.speed = 9f;
						// Damage 4900 with mask All, so any target type in the path can be hit.
						ptr2.damage = 4900;
						ptr2.mask = ETargetTypeMask.All;
						ptr2.life = 120;
						ptr2.lifemax = 120;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same per-building projectile as AutoAttackAll but for one factory only and with damage 1500.
	/// </summary>
	public void AutoAttackPlanet(PlanetFactory factory)
	{
		for (int i = 1; i < factory.entityCursor; i++)
		{
			ref EntityData ptr = ref factory.entityPool[i];
			if (ptr.id == i)
			{
				ref LocalGeneralProjectile ptr2 = ref GameMain.data.spaceSector.skillSystem.localGeneralProjectiles.Add();
				ptr2.astroId = factory.planetId;
				ptr2.hitIndex = 1;
				ptr2.pos = ptr.pos + ptr.pos.normalized * 30f;
				ptr2.dir = (ptr.pos + ptr.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr.modelIndex] * 0.5f - ptr2.pos).normalized;
				ptr2.target.type = ETargetType.None;
				ptr2.target.id = ptr.id;
				ptr2.speed = 9f;
				ptr2.damage = 1500;
				ptr2.mask = ETargetTypeMask.All;
				ptr2.life = 120;
				ptr2.lifemax = 120;
			}
		}
	}

	/// <summary>
	/// Finds buildings through each factory's static spatial hash instead of scanning the whole
	/// entity pool, then fires a one-shot laser from the player to each.
	/// </summary>
	public void LaserOneShotAttackNearby(StarData star, Player player, float attackRadius)
	{
		for (int i = 0; i < star.planets.Length; i++)
		{
			PlanetFactory factory = star.planets[i]?.factory;
			if (factory != null)
			{
				// The player's local position is used as the query centre for every planet of the
				// star.
				Vector3 positionF = player.position;
				HashSystem hashSystemStatic = factory.hashSystemStatic;
				int[] hashPool = hashSystemStatic.hashPool;
				int[] bucketOffsets = hashSystemStatic.bucketOffsets;
				// Fills the hash system's active bucket list for the area; there is no per-entity
				// distance test after this, so anything in a touched bucket is hit, even if it
				// lies outside attackRadius.
				hashSystemStatic.GetBucketIdxesInArea(positionF, attackRadius);
				int activeBucketsCount = hashSystemStatic.activeBucketsCount;
				for (int j = 0; j < activeBucketsCount; j++)
				{
					// Each bucket's slots begin at bucketOffsets and run for bucketCursors
					// entries.
					int num = hashSystemStatic.activeBuckets[j];
					int num2 = bucketOffsets[num];
					int num3 = hashSystemStatic.bucketCursors[num];
					for (int k = 0; k < num3; k++)
					{
						int num4 = num2 + k;
						int num5 = hashPool[num4];
						// Only positive entries whose top four bits are zero are used; the low 28
						// bits then give the entity id, which must still match its pool slot.
						if (num5 > 0 && num5 >> 28 == 0)
						{
							int num6 = num5 & 268435455;
							if (num6 > 0)
							{
								ref EntityData ptr = ref factory.entityPool[num6];
								if (ptr.id == num6)
								{
									ref LocalLaserOneShot ptr2 = ref GameMain.data.spaceSector.skillSystem.localLaserOneShots.Add();
									ptr2.astroId = factory.planetId;
									ptr2.hitIndex = 1;
									ptr2.beginPos = positionF + positionF.normalized * 1.5f;
									ptr2.endPos = ptr.pos + ptr.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr.modelIndex] * 0.5f;
									ptr2.target.type = ETargetType.None;
									ptr2.target.id = ptr.id;
									ptr2.damage = 1000;
									ptr2.life = 10;
									ptr2.mask = ETargetTypeMask.NotPlayer;
								}
							}
						}
					}
				}
				// Resets the active bucket list so this query's buckets do not carry into the next
				// use of the shared hash system.
				hashSystemStatic.ClearActiveBuckets();
			}
		}
	}

	/// <summary>
	/// Fires a one-shot laser from just above the player at every live building on every planet of
	/// the star; there is no range limit.
	/// </summary>
	public void LaserOneShotAttackAll(StarData star, Player player)
	{
		for (int i = 0; i < star.planets.Length; i++)
		{
			PlanetFactory factory = star.planets[i]?.factory;
			if (factory != null)
			{
				for (int j = 1; j < factory.entityCursor; j++)
				{
					ref EntityData ptr = ref factory.entityPool[j];
					if (ptr.id == j)
					{
						ref LocalLaserOneShot ptr2 = ref GameMain.data.spaceSector.skillSystem.localLaserOneShots.Add();
						ptr2.astroId = factory.planetId;
						ptr2.hitIndex = 1;
						// The beam starts 1.5 units above the player's local position.
						ptr2.beginPos = player.position + player.position.normalized * 1.5f;
						ptr2.endPos = ptr.pos + ptr.pos.normalized * SkillSystem.RoughHeightByModelIndex[(int)ptr.modelIndex] * 0.5f;
						ptr2.target.type = ETargetType.None;
						ptr2.target.id = ptr.id;
						ptr2.damage = 1000;
						ptr2.life = 10;
						ptr2.mask = ETargetTypeMask.NotPlayer;
					}
				}
			}
		}
	}

	/// <summary>
	/// Targets every live craft in the sector pool with no distance filter, one mecha space laser
	/// each, and plays one audio cue per shot.
	/// </summary>
	public void LaserOneShotAttackNearbyCraft(StarData localStar, SpaceSector sector, Player player)
	{
		CraftData[] craftPool = sector.craftPool;
		int craftCursor = sector.craftCursor;
		int num = 1;
		while (num < craftCursor)
		{
			ref CraftData ptr = ref craftPool[num];
			if (ptr.id == num)
			{
				ref SpaceLaserOneShot ptr2 = ref sector.skillSystem.mechaSpaceLaserOneShots.Add();
				// The laser's astro is the local star, or 0 when there is none.
				ptr2.astroId = ((localStar != null) ? localStar.astroId : 0);
				ptr2.hitIndex = 24;
				ptr2.target.type = ETargetType.Craft;
				ptr2.target.id = ptr.id;
				ptr2.target.astroId = ptr.astroId;
				ptr2.caster.type = ETargetType.Player;
				ptr2.caster.id = 1;
				// The beam starts at the mecha's right-hand cast point in universe space.
				ptr2.beginPosU = player.mecha.skillCastRightU;
				Vector3 vector;
				// Position and velocity are read together, then the end point leads the craft by
				// one sixtieth of its velocity.
				sector.skillSystem.GetObjectUPositionAndVelocity(ref ptr2.target, out ptr2.endPosU, out vector);
				ptr2.endPosU += (VectorLF3)vector * 0.016666666666666666;
				ptr2.damage = 50000;
				ptr2.life = 15;
				ptr2.extendedDistWhenMiss = 50;
				ptr2.mask = ETargetTypeMask.Enemy;
				sector.skillSystem.audio.AddPlayerAudio(312, 1.2f, player.position);
			}
			num++;
		}
	}

	/// <summary>
	/// Planet-mode cursor cast: dispatches on type, and each branch aims at the planet cursor hit
	/// chosen in the order entity, vegetation, vein, enemy.
	/// </summary>
	public void ShootCursorTarget(ETestSkillType type, PlanetFactory factory, Player player)
	{
		RaycastLogic raycastLogic = factory.planet.physics.raycastLogic;
		SectorPhysics physics = factory.sector.physics;
		// This is the only type that always fires; without a cursor hit it falls back to a physics
		// ray from the mouse.
		if (type == ETestSkillType.LocalGeneralProjectile)
		{
			ref LocalGeneralProjectile ptr = ref GameMain.data.spaceSector.skillSystem.localGeneralProjectiles.Add();
			ptr.astroId = factory.planetId;
			ptr.hitIndex = 1;
			// Starts 3.5 units above the player; each direction is the unit vector from there to
			// the target's half-height point.
			ptr.pos = player.position + player.position.normalized * 3.5f;
			if (raycastLogic.castEntity.id > 0)
			{
				ptr.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[(int)raycastLogic.castEntity.id].modelIndex] * 0.5f - ptr.pos).normalized;
				ptr.target.type = ETargetType.None;
				ptr.target.id = (int)raycastLogic.castEntity.id;
			}
			else if (raycastLogic.castVege.id > 0)
			{
				ptr.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.vegePool[(int)raycastLogic.castVege.id].modelIndex] * 0.5f - ptr.pos).normalized;
				ptr.target.type = ETargetType.Vegetable;
				ptr.target.id = (int)raycastLogic.castVege.id;
			}
			else if (raycastLogic.castVein.id > 0)
			{
				ptr.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.veinPool[(int)raycastLogic.castVein.id].modelIndex] * 0.5f - ptr.pos).normalized;
				ptr.target.type = ETargetType.Vein;
				ptr.target.id = (int)raycastLogic.castVein.id;
			}
			else if (raycastLogic.castEnemy.id > 0)
			{
				ptr.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.enemyPool[(int)raycastLogic.castEnemy.id].modelIndex] * 0.5f - ptr.pos).normalized;
				ptr.target.type = ETargetType.Enemy;
				ptr.target.id = (int)raycastLogic.castEnemy.id;
			}
			else
			{
				RaycastHit raycastHit;
				int layerMask = 8720;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// Ray from the mouse through the main camera, up to 400 units against the given
				// layer mask; a hit is raised 2 units along its radial, a miss aims at the point
				// 800 along the ray.
				if (Physics.Raycast(ray, out raycastHit, 400f, layerMask, QueryTriggerInteraction.Collide))
				{
					ptr.dir = (raycastHit.point + raycastHit.point.normalized * 2f - ptr.pos).normalized;
				}
				else
				{
					ptr.dir = (ray.GetPoint(800f) - ptr.pos).normalized;
				}
				ptr.target.type = ETargetType.None;
				ptr.target.id = 0;
			}
			// Speed 8, life 60, and an impact value of 20.
			ptr.speed = 8f;
			ptr.damage = 1000;
			ptr.impact = 20f;
			ptr.mask = ETargetTypeMask.NotPlayer;
			ptr.life = 60;
			ptr.lifemax = 60;
			return;
		}
		if (type == ETestSkillType.LocalLaserOneShot)
		{
			// The laser and the branches below only fire when the cursor has a hit.
			if (raycastLogic.castEntity.id > 0 || raycastLogic.castVege.id > 0 || raycastLogic.castVein.id > 0 || raycastLogic.castEnemy.id > 0)
			{
				ref LocalLaserOneShot ptr2 = ref GameMain.data.spaceSector.skillSystem.localLaserOneShots.Add();
				ptr2.astroId = factory.planetId;
				ptr2.hitIndex = 1;
				ptr2.beginPos = player.position + player.position.normalized * 1.5f;
				if (raycastLogic.castEntity.id > 0)
				{
					ptr2.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[(int)raycastLogic.castEntity.id].modelIndex] * 0.5f;
					ptr2.target.type = ETargetType.None;
					ptr2.target.id = (int)raycastLogic.castEntity.id;
				}
				else if (raycastLogic.castVege.id > 0)
				{
					ptr2.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.vegePool[(int)raycastLogic.castVege.id].modelIndex] * 0.5f;
					ptr2.target.type = ETargetType.Vegetable;
					ptr2.target.id = (int)raycastLogic.castVege.id;
				}
				else if (raycastLogic.castVein.id > 0)
				{
					ptr2.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.veinPool[(int)raycastLogic.castVein.id].modelIndex] * 0.5f;
					ptr2.target.type = ETargetType.Vein;
					ptr2.target.id = (int)raycastLogic.castVein.id;
				}
				else if (raycastLogic.castEnemy.id > 0)
				{
					ptr2.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.enemyPool[(int)raycastLogic.castEnemy.id].modelIndex] * 0.5f;
					ptr2.target.type = ETargetType.Enemy;
					ptr2.target.id = (int)raycastLogic.castEnemy.id;
				}
				// High damage of 150000 and mask NotPlayer.
				ptr2.damage = 150000;
				ptr2.life = 10;
				ptr2.mask = ETargetTypeMask.NotPlayer;
				return;
			}
		}
		else if (type == ETestSkillType.LocalCannonade)
		{
			if (raycastLogic.castEntity.id > 0 || raycastLogic.castVege.id > 0 || raycastLogic.castVein.id > 0 || raycastLogic.castEnemy.id > 0)
			{
				ref LocalCannonade ptr3 = ref GameMain.data.spaceSector.skillSystem.localCannonades.Add();
				ptr3.astroId = factory.planetId;
				ptr3.hitIndex = 10;
				ptr3.minorHitIndex = 11;
				// Every hit kind aims at the raw hit position, with no height offset.
				if (raycastLogic.castEntity.id > 0)
				{
					ptr3.targetPos = raycastLogic.castObjectPos;
				}
				else if (raycastLogic.castVege.id > 0)
				{
					ptr3.targetPos = raycastLogic.castObjectPos;
				}
				else if (raycastLogic.castVein.id > 0)
				{
					ptr3.targetPos = raycastLogic.castObjectPos;
				}
				else if (raycastLogic.castEnemy.id > 0)
				{
					ptr3.targetPos = raycastLogic.castObjectPos;
				}
				Vector3 lhs = player.position + player.position.normalized * 1.5f;
				// distance is measured from 1.5 units above the player to the target.
				ptr3.distance = (ptr3.targetPos - lhs).magnitude;
				ptr3.speed = 3f;
				ptr3.damage = 8000;
				// Blast radii and falloff come from the SkillSystem defaults.
				ptr3.blastRadius0 = SkillSystem.localCannonadeBlastRadius0;
				ptr3.blastRadius1 = SkillSystem.localCannonadeBlastRadius1;
				ptr3.blastFalloff = SkillSystem.localCannonadeBlastFalloff;
				ptr3.life = 3;
				ptr3.mask = ETargetTypeMask.NotPlayer;
				return;
			}
		}
		else if (type == ETestSkillType.GeneralProjectile)
		{
			// Up to two projectiles per press: one for a planet cursor hit, then one more for a
			// space collider hit, since the first block does not return.
			if (raycastLogic.castEntity.id > 0 || raycastLogic.castVege.id > 0 || raycastLogic.castVein.id > 0 || raycastLogic.castEnemy.id > 0)
			{
				ref GeneralProjectile ptr4 = ref GameMain.data.spaceSector.skillSystem.generalProjectiles.Add();
				ptr4.astroId = factory.planetId;
				ptr4.target.astroId = factory.planetId;
				ptr4.hitIndex = 1;
				ptr4.uPos = player.uPosition;
				VectorLF3 localUPos;
				// Converts the player's universe position into the planet's local frame so the aim
				// vector is built in the same frame as castObjectPos.
				factory.sector.InverseTransformToAstro(factory.planetId, player.uPosition, out localUPos);
				Vector3 normalized = Vector3.zero;
				if (raycastLogic.castEntity.id > 0)
				{
					normalized = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[(int)raycastLogic.castEntity.id].modelIndex] * 0.5f - (Vector3)localUPos).normalized;
					ptr4.target.type = ETargetType.None;
					ptr4.target.id = (int)raycastLogic.castEntity.id;
				}
				else if (raycastLogic.castVege.id > 0)
				{
					normalized = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.vegePool[(int)raycastLogic.castVege.id].modelIndex] * 0.5f - (Vector3)localUPos).normalized;
					ptr4.target.type = ETargetType.Vegetable;
					ptr4.target.id = (int)raycastLogic.castVege.id;
				}
				else if (raycastLogic.castVein.id > 0)
				{
					normalized = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.veinPool[(int)raycastLogic.castVein.id].modelIndex] * 0.5f - (Vector3)localUPos).normalized;
					ptr4.target.type = ETargetType.Vein;
					ptr4.target.id = (int)raycastLogic.castVein.id;
				}
				else if (raycastLogic.castEnemy.id > 0)
				{
					normalized = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.enemyPool[(int)raycastLogic.castEnemy.id].modelIndex] * 0.5f - (Vector3)localUPos).normalized;
					ptr4.target.type = ETargetType.Enemy;
					ptr4.target.id = (int)raycastLogic.castEnemy.id;
				}
				// The local aim direction is rotated into universe space by the planet's rotation
				// and scaled to 5000, then the player's velocity is added.
				ptr4.uVelObj = Maths.QRotate(factory.sector.galaxyAstros[factory.planetId].uRot, normalized) * 5000f;
				ptr4.uVel = ptr4.uVelObj + (Vector3)player.uVelocity;
				ptr4.damage = 5000;
				ptr4.mask = ETargetTypeMask.NotPlayer;
				ptr4.life = 600;
				ptr4.lifemax = 600;
			}
			// Space cursor hits use the first entry only; for a non-enemy hit the aim stays zero
			// and the projectile just moves at the player's velocity.
			if (physics.spaceColliderLogic.cursorCastAllCount > 0)
			{
				RaycastData raycastData = physics.spaceColliderLogic.cursorCastAll[0];
				if (raycastData.objId > 0)
				{
					ref GeneralProjectile ptr4 = ref GameMain.data.spaceSector.skillSystem.generalProjectiles.Add();
					ptr4.astroId = factory.planet.astroId;
					ptr4.hitIndex = 1;
					ptr4.uPos = player.uPosition;
					Vector3 vector = Vector3.zero;
					if (raycastData.objType == EObjectType.Enemy)
					{
						ptr4.target.type = ETargetType.Enemy;
						ptr4.target.id = raycastData.objId;
						EnemyData enemyData = physics.spaceSector.enemyPool[raycastData.objId];
						ptr4.target.astroId = enemyData.originAstroId;
						VectorLF3 vectorLF;
						Vector3 vector2;
						factory.skillSystem.GetObjectUPositionAndVelocity(ref ptr4.target, out vectorLF, out vector2);
						Vector3 vector3 = (Vector3)(vectorLF - ptr4.uPos);
						// Lead by flight time: t = distance / 5000 and aim = offset + (target
						// velocity - player velocity) * t; e.g. 10000 units away gives t = 2, so a
						// relative velocity of 100 shifts the aim by 200.
						float num = vector3.magnitude / 5000f;
						vector = (vector3 + (vector2 - (Vector3)player.uVelocity) * num).normalized;
					}
					ptr4.uVelObj = vector * 5000f;
					ptr4.uVel = ptr4.uVelObj + (Vector3)player.uVelocity;
					ptr4.damage = 5000;
					ptr4.mask = ETargetTypeMask.NotPlayer;
					ptr4.life = 600;
					ptr4.lifemax = 600;
					return;
				}
			}
		}
		else if (type == ETestSkillType.DfgTowerPlasmas)
		{
			// Same aiming as LocalGeneralProjectile but in the tower plasma pool with speed 2.5.
			if (raycastLogic.castEntity.id > 0 || raycastLogic.castVege.id > 0 || raycastLogic.castVein.id > 0 || raycastLogic.castEnemy.id > 0)
			{
				ref LocalGeneralProjectile ptr5 = ref GameMain.data.spaceSector.skillSystem.dfgTowerPlasmas.Add();
				ptr5.astroId = factory.planetId;
				ptr5.hitIndex = 5;
				ptr5.pos = player.position + player.position.normalized * 3.5f;
				if (raycastLogic.castEntity.id > 0)
				{
					ptr5.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[(int)raycastLogic.castEntity.id].modelIndex] * 0.5f - ptr5.pos).normalized;
					ptr5.target.type = ETargetType.None;
					ptr5.target.id = (int)raycastLogic.castEntity.id;
				}
				else if (raycastLogic.castVege.id > 0)
				{
					ptr5.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.vegePool[(int)raycastLogic.castVege.id].modelIndex] * 0.5f - ptr5.pos).normalized;
					ptr5.target.type = ETargetType.Vegetable;
					ptr5.target.id = (int)raycastLogic.castVege.id;
				}
				else if (raycastLogic.castVein.id > 0)
				{
					ptr5.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.veinPool[(int)raycastLogic.castVein.id].modelIndex] * 0.5f - ptr5.pos).normalized;
					ptr5.target.type = ETargetType.Vein;
					ptr5.target.id = (int)raycastLogic.castVein.id;
				}
				else if (raycastLogic.castEnemy.id > 0)
				{
					ptr5.dir = (raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.enemyPool[(int)raycastLogic.castEnemy.id].modelIndex] * 0.5f - ptr5.pos).normalized;
					ptr5.target.type = ETargetType.Enemy;
					ptr5.target.id = (int)raycastLogic.castEnemy.id;
				}
				else
				{
					RaycastHit raycastHit;
					int layerMask = 8720;
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					if (Physics.Raycast(ray, out raycastHit, 400f, layerMask, QueryTriggerInteraction.Collide))
					{
						ptr5.dir = (raycastHit.point + raycastHit.point.normalized * 2f - ptr5.pos).normalized;
					}
					else
					{
						ptr5.dir = (ray.GetPoint(800f) - ptr5.pos).normalized;
					}
					ptr5.target.type = ETargetType.None;
					ptr5.target.id = 0;
				}
				ptr5.speed = 2.5f;
				ptr5.damage = 1000;
				ptr5.mask = ETargetTypeMask.NotPlayer;
				ptr5.life = 60;
				ptr5.lifemax = 60;
				return;
			}
		}
		else if (type == ETestSkillType.DfgTowerLasers && GameMain.data.spaceSector.skillSystem.dfgTowerLasers.count <= 0 && (raycastLogic.castEntity.id > 0 || raycastLogic.castVege.id > 0 || raycastLogic.castVein.id > 0 || raycastLogic.castEnemy.id > 0))
		{
			ref LocalLaserOneShot ptr6 = ref GameMain.data.spaceSector.skillSystem.dfgTowerLasers.Add();
			ptr6.astroId = factory.planetId;
			ptr6.hitIndex = 6;
			ptr6.beginPos = player.position + player.position.normalized * 1.5f;
			if (raycastLogic.castEntity.id > 0)
			{
				ptr6.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[(int)raycastLogic.castEntity.id].modelIndex] * 0.5f;
				ptr6.target.type = ETargetType.None;
				ptr6.target.id = (int)raycastLogic.castEntity.id;
			}
			else if (raycastLogic.castVege.id > 0)
			{
				ptr6.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.vegePool[(int)raycastLogic.castVege.id].modelIndex] * 0.5f;
				ptr6.target.type = ETargetType.Vegetable;
				ptr6.target.id = (int)raycastLogic.castVege.id;
			}
			else if (raycastLogic.castVein.id > 0)
			{
				ptr6.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.veinPool[(int)raycastLogic.castVein.id].modelIndex] * 0.5f;
				ptr6.target.type = ETargetType.Vein;
				ptr6.target.id = (int)raycastLogic.castVein.id;
			}
			else if (raycastLogic.castEnemy.id > 0)
			{
				ptr6.endPos = raycastLogic.castObjectPos + raycastLogic.castObjectPos.normalized * SkillSystem.RoughHeightByModelIndex[(int)factory.enemyPool[(int)raycastLogic.castEnemy.id].modelIndex] * 0.5f;
				ptr6.target.type = ETargetType.Enemy;
				ptr6.target.id = (int)raycastLogic.castEnemy.id;
			}
			ptr6.damage = 1;
			ptr6.life = 15;
			ptr6.mask = ETargetTypeMask.NotPlayer;
		}
	}

	/// <summary>
	/// Space-mode cursor cast: acts only when the space collider cursor has a hit, and uses the
	/// first hit.
	/// </summary>
	public void ShootCursorTarget(ETestSkillType type, SectorPhysics spacePhysics, SkillSystem skillSystem, StarData star, Player player)
	{
		if (spacePhysics.spaceColliderLogic.cursorCastAllCount > 0)
		{
			RaycastData raycastData = spacePhysics.spaceColliderLogic.cursorCastAll[0];
			if (type == ETestSkillType.GeneralProjectile)
			{
				if (raycastData.objId > 0)
				{
					ref GeneralProjectile ptr = ref skillSystem.generalProjectiles.Add();
					ptr.astroId = star.astroId;
					ptr.hitIndex = 1;
					ptr.uPos = player.uPosition;
					Vector3 vector = Vector3.zero;
					if (raycastData.objType == EObjectType.Enemy)
					{
						SpaceSector spaceSector = spacePhysics.spaceSector;
						ptr.target.type = ETargetType.Enemy;
						ptr.target.id = raycastData.objId;
						EnemyData enemyData = spaceSector.enemyPool[raycastData.objId];
						ptr.target.astroId = enemyData.originAstroId;
						VectorLF3 vectorLF;
						Vector3 vector2;
						spaceSector.skillSystem.GetObjectUPositionAndVelocity(ref ptr.target, out vectorLF, out vector2);
						Vector3 vector3 = (Vector3)(vectorLF - ptr.uPos);
						// Flight time at speed 5000, used both for target lead and for the hive
						// orbit estimate.
						float num = vector3.magnitude / 5000f;
						// For a static enemy on a hive astro (astroId above 1000000) the aim also
						// shifts toward the star by the hive orbit's estimated offset after that
						// flight time.
						if (enemyData.astroId > 1000000 && !enemyData.dynamic)
						{
							EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHivesByAstro[enemyData.astroId - 1000000];
							Vector3 rhs = (Vector3)(enemyDFHiveSystem.starData.uPosition - vectorLF).normalized;
							vector3 += rhs * enemyDFHiveSystem.hiveAstroOrbit.GetEstimatePointOffset(num);
						}
						vector = (vector3 + (vector2 - (Vector3)player.uVelocity) * num).normalized;
					}
					ptr.uVelObj = vector * 5000f;
					ptr.uVel = ptr.uVelObj + (Vector3)player.uVelocity;
					ptr.damage = 5000;
					ptr.mask = ETargetTypeMask.NotPlayer;
					ptr.life = 600;
					ptr.lifemax = 600;
					return;
				}
			}
			else if (type == ETestSkillType.SpaceLaserOneShot && raycastData.objId > 0)
			{
				ref SpaceLaserOneShot ptr2 = ref skillSystem.spaceLaserOneShots.Add();
				ptr2.astroId = star.astroId;
				ptr2.hitIndex = 6;
				ptr2.beginPosU = skillSystem.playerSkillTargetU;
				if (raycastData.objType == EObjectType.Enemy)
				{
					SpaceSector spaceSector2 = spacePhysics.spaceSector;
					ptr2.target.type = ETargetType.Enemy;
					ptr2.target.id = raycastData.objId;
					EnemyData enemyData2 = spaceSector2.enemyPool[raycastData.objId];
					ptr2.target.astroId = enemyData2.originAstroId;
					skillSystem.GetObjectUPosition(ref ptr2.target, out ptr2.endPosU);
				}
				Vector3 vector4;
				skillSystem.GetObjectUVelocity(ref ptr2.target, out vector4);
				// Leads the end point by one sixtieth of the target's velocity, as in the other
				// space one-shot lasers.
				ptr2.endPosU += (VectorLF3)vector4 * 0.016666666666666666;
				ptr2.caster.type = ETargetType.Player;
				ptr2.caster.id = 1;
				ptr2.caster.astroId = 0;
				ptr2.damage = 1000;
				ptr2.life = 15;
				ptr2.extendedDistWhenMiss = 10;
				ptr2.mask = ETargetTypeMask.Enemy;
			}
		}
	}

	/// <summary>
	/// Only acts for SpaceLaserSweep; sweeps a beam across the surface of the local planet, or of
	/// the nearest small body near the star.
	/// </summary>
	public void SweepLaser(ETestSkillType type, SpaceSector sector, SkillSystem skillSystem, PlanetFactory factory, StarData star, Player player)
	{
		if (type == ETestSkillType.SpaceLaserSweep)
		{
			int num = 0;
			// Starts at float.MaxValue so the first body that passes the radius test becomes the
			// nearest.
			float num2 = 3.4028235E+38f;
			VectorLF3 vectorLF = skillSystem.playerSkillTargetU;
			AstroData[] galaxyAstros = sector.galaxyAstros;
			// The planet path also reads star.astroId for the caster, so star must be non-null
			// here.
			if (factory != null)
			{
				num = factory.planet.astroId;
				ref SpaceLaserSweep ptr = ref skillSystem.spaceLaserSweeps.Add();
				ptr.astroId = num;
				ptr.hitIndex = 13;
				float uRadius = galaxyAstros[num].uRadius;
				// The sweep runs on a sphere 0.5 under the body's surface radius, centred under
				// the player's local skill target.
				float num3 = uRadius - 0.5f;
				Vector3 vector = skillSystem.playerSkillTargetL.normalized * num3;
				// The beam origin sits 2000 units out, along the radial tilted by half the
				// player's forward direction.
				Vector3 normalized = (vector.normalized + player.forward * 0.5f).normalized;
				ptr.beginPos = vector + normalized * 2000f;
				ptr.damage = 10000;
				ptr.life = 150;
				ptr.lifemax = 150;
				ptr.damageInterval = 3;
				ptr.mask = ETargetTypeMask.All;
				ptr.caster.type = ETargetType.Player;
				ptr.caster.id = 1;
				ptr.caster.astroId = star.astroId;
				// sweepFrom is a random point within 150 of the centre, and sweepTo moves 150 from
				// it toward the centre, both projected onto the sphere; e.g. starting 100 away the
				// beam overshoots the centre by about 50.
				ptr.sweepFrom = (vector + UnityEngine.Random.insideUnitSphere * 150f).normalized * num3;
				ptr.sweepTo = (ptr.sweepFrom + (vector - ptr.sweepFrom).normalized * 150f).normalized * num3;
				return;
			}
			else
			{
				// In space, checks the eight astro ids after the star's own id and keeps the
				// nearest one with a radius from 1 to 600.
				for (int i = star.astroId + 1; i <= star.astroId + 8; i++)
				{
					AstroData astroData = galaxyAstros[i];
					float num4 = astroData.uRadius;
					if (num4 >= 1f && num4 <= 600f)
					{
						VectorLF3 vectorLF2;
						vectorLF2.x = astroData.uPos.x - vectorLF.x;
						vectorLF2.y = astroData.uPos.y - vectorLF.y;
						vectorLF2.z = astroData.uPos.z - vectorLF.z;
						// Compared as squared distance from the skill target to avoid a square
						// root.
						float num5 = (float)(vectorLF2.x * vectorLF2.x + vectorLF2.y * vectorLF2.y + vectorLF2.z * vectorLF2.z);
						if (num5 < num2)
						{
							num = i;
							num2 = num5;
						}
					}
				}
				// 9,000,000 is 3000 squared, so only a body within 3000 units gets a sweep;
				// otherwise nothing is added.
				if (num2 < 9000000f)
				{
					ref SpaceLaserSweep ptr2 = ref skillSystem.spaceLaserSweeps.Add();
					ptr2.astroId = num;
					float uRadius2 = galaxyAstros[num].uRadius;
					float num6 = uRadius2 - 0.5f;
					ptr2.hitIndex = 13;
					// Converts the skill target into the chosen body's local frame; the beam
					// starts there.
					sector.InverseTransformToAstro_ref(num, ref vectorLF, out vectorLF);
					ptr2.beginPos = (Vector3)vectorLF;
					ptr2.damage = 1;
					ptr2.life = 150;
					ptr2.lifemax = 150;
					ptr2.damageInterval = 3;
					ptr2.mask = ETargetTypeMask.NotPlayer;
					ptr2.caster.type = ETargetType.Player;
					ptr2.caster.id = 1;
					ptr2.caster.astroId = star.astroId;
					Vector3 vector2 = ptr2.beginPos.normalized * num6;
					// Same sweep pattern as the planet case but with a 100-unit spread and damage
					// 1.
					ptr2.sweepFrom = (vector2 + UnityEngine.Random.insideUnitSphere * 100f).normalized * num6;
					ptr2.sweepTo = (ptr2.sweepFrom + (vector2 - ptr2.sweepFrom).normalized * 100f).normalized * num6;
				}
			}
		}
	}

	/// <summary>
	/// Only for SpaceLaserSweepMulti on a planet: adds 100 sweeps at once around the player's skill
	/// target.
	/// </summary>
	public void SweepLaserMulti(ETestSkillType type, SpaceSector sector, SkillSystem skillSystem, PlanetFactory factory, StarData star, Player player)
	{
		if (type == ETestSkillType.SpaceLaserSweepMulti && factory != null)
		{
			for (int i = 0; i < 100; i++)
			{
				ref SpaceLaserSweep ptr = ref skillSystem.spaceLaserSweeps.Add();
				ptr.astroId = factory.planet.astroId;
				float num = sector.galaxyAstros[ptr.astroId].uRadius - 0.5f;
				ptr.hitIndex = 13;
				Vector3 normalized = skillSystem.playerSkillTargetL.normalized;
				Vector3 vector = normalized * num;
				Vector3 forward = player.forward;
				// Rotates the player's forward around the radial axis by a whole-degree angle from
				// 0 to 359, so the 100 beam origins fan out around the target.
				Vector3 normalized2 = (Quaternion.AngleAxis((float)UnityEngine.Random.Range(0, 360), vector) * forward).normalized;
				Vector3 normalized3 = (normalized + normalized2 * 0.5f).normalized;
				ptr.beginPos = vector + normalized3 * 2000f;
				ptr.damage = 1;
				ptr.life = 150;
				ptr.lifemax = 150;
				// Each sweep uses damage 1 with a damage interval of 1.
				ptr.damageInterval = 1;
				ptr.mask = ETargetTypeMask.All;
				ptr.caster.type = ETargetType.Player;
				ptr.caster.id = 1;
				ptr.caster.astroId = star.astroId;
				ptr.sweepFrom = (vector + UnityEngine.Random.insideUnitSphere * 150f).normalized * num;
				ptr.sweepTo = (ptr.sweepFrom + (vector - ptr.sweepFrom).normalized * 150f).normalized * num;
			}
		}
	}

	/// <summary>
	/// Points testMaterials and testHitMaterials at the renderer material arrays for the given
	/// type; the arrays are shared references, not copies.
	/// </summary>
	public void GetSkillMaterials(ETestSkillType type)
	{
		// The trail material is cleared on every call and only TurretMissile sets it again.
		this.testTrailMaterials = null;
		switch (type)
		{
		case ETestSkillType.LocalGeneralProjectile:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.turretGaussProjectiles.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[7].instMats;
			return;
		case ETestSkillType.LocalLaserContinuous:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.localLaserContinuous.instMats;
			this.testHitMaterials = null;
			return;
		case ETestSkillType.LocalLaserOneShot:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.localLaserOneShots.instMats;
			this.testHitMaterials = null;
			return;
		case ETestSkillType.LocalCannonade:
			this.testMaterials = null;
			// Builds the static cannonade array only once, from two materials of hit effect 10 and
			// one of hit effect 11.
			if (TestSkillCasts.cannonadeHitMats == null)
			{
				TestSkillCasts.cannonadeHitMats = new Material[3];
				TestSkillCasts.cannonadeHitMats[0] = GameMain.data.spaceSector.skillSystem.hitEffects[10].instMats[0];
				TestSkillCasts.cannonadeHitMats[1] = GameMain.data.spaceSector.skillSystem.hitEffects[10].instMats[1];
				TestSkillCasts.cannonadeHitMats[2] = GameMain.data.spaceSector.skillSystem.hitEffects[11].instMats[0];
			}
			this.testHitMaterials = TestSkillCasts.cannonadeHitMats;
			return;
		case ETestSkillType.GeneralProjectile:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.generalProjectiles.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[1].instMats;
			return;
		case ETestSkillType.SpaceLaserOneShot:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.spaceLaserOneShotRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[2].instMats;
			return;
		case ETestSkillType.SpaceLaserSweep:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.spaceLaserSweepRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[2].instMats;
			return;
		case ETestSkillType.SpaceLaserSweepMulti:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.spaceLaserSweepRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[2].instMats;
			return;
		case ETestSkillType.RaiderLasers:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.raiderLasers.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[2].instMats;
			return;
		case ETestSkillType.RangerPlasmas:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.rangerPlasmas.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[3].instMats;
			return;
		case ETestSkillType.DfgTowerLasers:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.dfgTowerLasers.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[6].instMats;
			return;
		case ETestSkillType.DfgTowerPlasmas:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.dfgTowerPlasmas.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[5].instMats;
			return;
		case ETestSkillType.MechaShieldImpact0:
			// An empty array here, unlike the null used by the cannonade cases.
			this.testMaterials = new Material[0];
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[8].instMats;
			return;
		case ETestSkillType.TurretMissile:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.turretMissileRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[1].instMats;
			this.testTrailMaterials = GameMain.data.spaceSector.skillSystem.turretMissileTrails.instMat;
			return;
		case ETestSkillType.HumpbackProjectile:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.humpbackProjectiles.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[22].instMats;
			return;
		case ETestSkillType.LancerLaserSweep:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.lancerLaserSweepRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[29].instMats;
			return;
		case ETestSkillType.DfsTowerPlasma:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.dfsTowerPlasmas.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[31].instMats;
			return;
		case ETestSkillType.DfsTowerLasers:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.dfsTowerLaserRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[32].instMats;
			return;
		case ETestSkillType.LancerLaserOneShot:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.lancerLaserOneShotRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[27].instMats;
			return;
		case ETestSkillType.WarshipLaser:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.warshipTypeFLaserRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[25].instMats;
			return;
		case ETestSkillType.WarshipFPlasma:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.warshipTypeFPlasmas.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[26].instMats;
			return;
		case ETestSkillType.WarshipAPlasma:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.warshipTypeAPlasmas.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[26].instMats;
			return;
		case ETestSkillType.TurretPlasma:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.turretPlasmas.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[33].instMats;
			return;
		case ETestSkillType.LancerPlasma:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.lancerSpacePlasma.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[28].instMats;
			return;
		case ETestSkillType.MechaSpaceLaser:
			this.testMaterials = GameMain.data.spaceSector.skillSystem.mechaSpaceLaserOneShotRenderer.instMats;
			this.testHitMaterials = GameMain.data.spaceSector.skillSystem.hitEffects[24].instMats;
			return;
		case ETestSkillType.MechaSpaceCannonade:
			this.testMaterials = null;
			// Reuses the same static array as LocalCannonade and rewrites its three entries on
			// every call; the LocalCannonade case fills it only when it is still null.
			if (TestSkillCasts.cannonadeHitMats == null)
			{
				TestSkillCasts.cannonadeHitMats = new Material[3];
			}
			TestSkillCasts.cannonadeHitMats[0] = GameMain.data.spaceSector.skillSystem.hitEffects[38].instMats[0];
			TestSkillCasts.cannonadeHitMats[1] = GameMain.data.spaceSector.skillSystem.hitEffects[38].instMats[1];
			TestSkillCasts.cannonadeHitMats[2] = GameMain.data.spaceSector.skillSystem.hitEffects[37].instMats[0];
			this.testHitMaterials = TestSkillCasts.cannonadeHitMats;
			return;
		// Other types leave both material fields as they were.
		default:
			return;
		}
	}

	/// <summary>
	/// Filled once in Start from the combat config.
	/// </summary>
	public List<Mesh> configProcedureMeshes;

	/// <summary>
	/// Chooses what the minus key casts and which materials GetSkillMaterials exposes.
	/// </summary>
	public ETestSkillType skillType;

	/// <summary>
	/// Overwritten every frame in planet or star mode, so inspector edits to it do not persist.
	/// </summary>
	public Material[] testMaterials;

	public Material[] testHitMaterials;

	public Material testTrailMaterials;

	/// <summary>
	/// When true, Update copies the four override values into the game history every frame.
	/// </summary>
	public bool OverrideDamageScale;

	/// <summary>
	/// Damage scale overrides; the default of 1 leaves the scale at 1 when the override is on.
	/// </summary>
	public float kineticDamageScaleOverride = 1f;

	public float energyDamageScaleOverride = 1f;

	public float blastDamageScaleOverride = 1f;

	public float magneticDamageScaleOverride = 1f;

	/// <summary>
	/// Static, so it is shared by all instances and persists after the component is destroyed.
	/// </summary>
	private static Material[] cannonadeHitMats;
}
