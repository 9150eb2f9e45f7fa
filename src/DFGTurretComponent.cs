/*
 * Runs one enemy ground turret as a poolable struct that keeps its target, barrel direction, shot
 * timer and heat, and writes them to a binary stream. TurretDataSetup takes the turret's pose from
 * its enemy record, and LogicTick ties the turret's state to its builder and the aggression
 * setting. SearchTarget and TargetIsInRange choose or check a player, entity or craft target. Aim
 * turns the barrel and fires through Shoot_Laser or Shoot_Plasma, paying energy from the builder.
 * InternalUpdate counts down the shot timer, cools heat and eases an idle barrel back to rest.
 */
using System.IO;
using UnityEngine;

public struct DFGTurretComponent : IPoolElement
{
	public int id;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	/// <summary>
	/// Index into the planet's enemyPool; Aim reads this enemy's model index to find the
	/// PrefabDesc.
	/// </summary>
	public int enemyId;

	/// <summary>
	/// Index into the builderPool passed to LogicTick and Aim; that builder's state gates the
	/// turret, and its energy pays for shots.
	/// </summary>
	public int builderId;

	public int baseId;

	public int level;

	public EDFTurretState state;

	public EDFTurretType type;

	/// <summary>
	/// In this struct, type None with a positive id means an entity in entityPool; id 1 with type
	/// Player means the local player.
	/// </summary>
	public SkillTargetLocal target;

	/// <summary>
	/// Barrel direction in the turret's local frame. Its length is rescaled to the distance to the
	/// current target, so only its direction matters for aiming.
	/// </summary>
	public Vector3 localDir;

	public float muzzleY;

	public int muzzleReset;

	public float attackRange;

	public float sensorRange;

	public float rangeInc;

	/// <summary>
	/// Ticks left before the next shot; set to the attack interval by each shot and counted down in
	/// InternalUpdate.
	/// </summary>
	public int fire;

	/// <summary>
	/// Positive while hot. Once above 3600 it is flipped negative, and Aim will not fire until
	/// cooling brings it back to zero.
	/// </summary>
	public int heat;

	public int aimt;

	public Vector3 muzzleWPos;

	public Vector3 enemyPos;

	public Quaternion enemyRot;

	private const int MUZZLE_RESET_TICK = 90;

	/// <summary>
	/// Range grows linearly with level, e.g. attackRange 30, level 2, rangeInc 5 gives 40.
	/// </summary>
	public float realAttactRange => attackRange + (float)level * rangeInc;

	/// <summary>
	/// Returns every field to its empty value so the pool can reuse the slot.
	/// </summary>
	public void Reset()
	{
		id = 0;
		enemyId = 0;
		builderId = 0;
		baseId = 0;
		level = 0;
		state = EDFTurretState.None;
		type = EDFTurretType.Laser;
		target.type = ETargetType.None;
		target.id = 0;
		localDir = Vector3.zero;
		muzzleY = 0f;
		muzzleReset = 0;
		attackRange = 0f;
		sensorRange = 0f;
		rangeInc = 0f;
		fire = 0;
		heat = 0;
		aimt = 0;
		muzzleWPos = Vector3.zero;
		enemyPos = Vector3.zero;
		enemyRot = Quaternion.identity;
	}

	public void Export(BinaryWriter w)
	{
		// Leading byte is written as 0 and skipped by Import; the field order below must stay
		// identical in Import.
		w.Write((byte)0);
		// id is stored in 16 bits, so a round trip keeps only ids up to 65535. An id of 0 writes
		// nothing more.
		w.Write((ushort)id);
		if (id > 0)
		{
			w.Write(enemyId);
			w.Write(builderId);
			w.Write(baseId);
			w.Write(level);
			w.Write((byte)state);
			w.Write((byte)type);
			w.Write((byte)target.type);
			w.Write(target.id);
			w.Write(localDir.x);
			w.Write(localDir.y);
			w.Write(localDir.z);
			w.Write(muzzleY);
			w.Write(muzzleReset);
			w.Write(attackRange);
			w.Write(sensorRange);
			w.Write(rangeInc);
			w.Write(fire);
			w.Write(heat);
			w.Write(aimt);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// With id 0 nothing else is read, and the other fields keep whatever values they held
		// before.
		id = r.ReadUInt16();
		if (id > 0)
		{
			enemyId = r.ReadInt32();
			builderId = r.ReadInt32();
			baseId = r.ReadInt32();
			level = r.ReadInt32();
			state = (EDFTurretState)r.ReadByte();
			type = (EDFTurretType)r.ReadByte();
			target.type = (ETargetType)r.ReadByte();
			target.id = r.ReadInt32();
			localDir.x = r.ReadSingle();
			localDir.y = r.ReadSingle();
			localDir.z = r.ReadSingle();
			muzzleY = r.ReadSingle();
			muzzleReset = r.ReadInt32();
			attackRange = r.ReadSingle();
			sensorRange = r.ReadSingle();
			rangeInc = r.ReadSingle();
			fire = r.ReadInt32();
			heat = r.ReadInt32();
			aimt = r.ReadInt32();
		}
	}

	public void InternalUpdate(PrefabDesc pdesc)
	{
		if (fire > 0)
		{
			fire--;
		}
		// Cooling per tick, e.g. coldSpeed 10, inc 2, level 3 gives 16.
		int num = pdesc.dfTurretColdSpeed + level * pdesc.dfTurretColdSpeedInc;
		if (heat > 3600)
		{
			// Overheat: 3700 becomes -3700 and then climbs toward zero by the cooling step each
			// tick.
			heat = -heat;
		}
		// Heat moves toward zero by num from either side, and a value within num of zero snaps to
		// 0.
		if (heat > num)
		{
			heat -= num;
		}
		else if (heat < -num)
		{
			heat += num;
		}
		else
		{
			heat = 0;
		}
		// Counts idle ticks; from tick 90 to 450 the barrel slerps 3% per tick toward the laser's
		// or plasma turret's rest direction.
		if (state < EDFTurretState.Aiming)
		{
			muzzleReset++;
			Vector3 b = ((type == EDFTurretType.Laser) ? new Vector3(0f, 0.99f, -0.141067f) : new Vector3(0f, 0f, 1f));
			if (muzzleReset >= 90 && muzzleReset <= 450)
			{
				localDir = Vector3.Slerp(localDir, b, 0.03f);
			}
		}
		else
		{
			muzzleReset = 0;
		}
	}

	public void LogicTick(EnemyBuilderComponent[] builderPool, EAggressiveLevel aggressiveLevel)
	{
		ref EnemyBuilderComponent reference = ref builderPool[builderId];
		// A builder below state 3 or aggression at Dummy or lower idles the turret and drops its
		// target id; otherwise the turret is raised to at least Searching.
		if (reference.state < 3 || aggressiveLevel <= EAggressiveLevel.Dummy)
		{
			state = EDFTurretState.None;
			target.id = 0;
		}
		else if (state < EDFTurretState.Searching)
		{
			state = EDFTurretState.Searching;
		}
		// Builder state 4 mirrors Aiming, and it falls back to 3 as soon as the turret stops
		// aiming.
		if (state == EDFTurretState.Aiming)
		{
			reference.state = 4;
		}
		else if (reference.state == 4)
		{
			reference.state = 3;
		}
	}

	public void PostGameTick(DFGBaseComponent @base, PlanetFactory factory, EAggressiveLevel aggressiveLevel)
	{
		// Drops a target that has left range (or died) and immediately searches again in the same
		// call.
		if (state == EDFTurretState.Aiming && !TargetIsInRange(factory, target, sensorRange, realAttactRange, out var _, @base, aggressiveLevel))
		{
			target.id = 0;
			target.type = ETargetType.None;
			state = EDFTurretState.Searching;
			SearchTarget(factory, @base, aggressiveLevel);
		}
	}

	public void NoneState()
	{
	}

	/// <summary>
	/// True when the turret's base enemy has counterAttack set; this makes the player a target at
	/// any distance.
	/// </summary>
	public bool CounterAttackPlayer(PlanetFactory factory, DFGBaseComponent @base)
	{
		return factory.enemyPool[@base.enemyId].counterAttack;
	}

	/// <summary>
	/// Picks a target and returns true if one is held afterward. Above Passive it takes the nearest
	/// target; at Passive it takes targets from the base's hatred list; at Dummy or lower it
	/// returns false. When the target changes, state becomes Aiming and localDir is rescaled to the
	/// new distance.
	/// </summary>
	public bool SearchTarget(PlanetFactory factory, DFGBaseComponent @base, EAggressiveLevel aggressiveLevel)
	{
		if (aggressiveLevel > EAggressiveLevel.Passive)
		{
			ETargetType eTargetType = ETargetType.None;
			int num = 0;
			float num2 = float.MaxValue;
			float num3 = sensorRange * sensorRange;
			float num4 = realAttactRange * realAttactRange;
			// While counter-attacking, the player is locked regardless of range.
			if (CounterAttackPlayer(factory, @base))
			{
				Vector3 vector = factory.skillSystem.playerSkillTargetL - muzzleWPos;
				float num5 = vector.x * vector.x + vector.y * vector.y + vector.z * vector.z;
				if (target.type != ETargetType.Player || target.id != 1)
				{
					target.type = ETargetType.Player;
					target.id = 1;
					state = EDFTurretState.Aiming;
					float num6 = localDir.sqrMagnitude;
					float num7 = Mathf.Sqrt(num5 / num6);
					localDir.x *= num7;
					localDir.y *= num7;
					localDir.z *= num7;
				}
				return true;
			}
			if (factory.enemySystem.local_player_exist_alive)
			{
				Vector3 vector2 = factory.skillSystem.playerSkillTargetL - muzzleWPos;
				float num8 = vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z;
				// A live player within attack range wins outright. Within sensor range only, the
				// player becomes the starting candidate at its real distance, so any entity or
				// craft within attack range beats it. If none does, the player is still chosen.
				if (num8 <= num4)
				{
					if (target.type != ETargetType.Player || target.id != 1)
					{
						target.type = ETargetType.Player;
						target.id = 1;
						state = EDFTurretState.Aiming;
						float num9 = localDir.sqrMagnitude;
						float num10 = Mathf.Sqrt(num8 / num9);
						localDir.x *= num10;
						localDir.y *= num10;
						localDir.z *= num10;
					}
					return true;
				}
				if (num8 <= num3)
				{
					eTargetType = ETargetType.Player;
					num = 1;
					num2 = num8;
				}
			}
			EntityData[] entityPool = factory.entityPool;
			CraftData[] craftPool = factory.craftPool;
			HashSystem hashSystemStatic = factory.hashSystemStatic;
			int[] hashPool = hashSystemStatic.hashPool;
			int[] bucketOffsets = hashSystemStatic.bucketOffsets;
			// Static hash entries with tag 0 in the top four bits name entityPool slots in the low
			// 28 bits. A slot counts only if its stored id matches, so freed slots are skipped.
			hashSystemStatic.GetBucketIdxesInArea(muzzleWPos, realAttactRange);
			int num11 = hashSystemStatic.activeBucketsCount;
			for (int m = 0; m < num11; m++)
			{
				int num12 = hashSystemStatic.activeBuckets[m];
				int num13 = bucketOffsets[num12];
				int num14 = hashSystemStatic.bucketCursors[num12];
				for (int i = 0; i < num14; i++)
				{
					int num15 = num13 + i;
					int num16 = hashPool[num15];
					if (num16 == 0 || num16 >> 28 != 0)
					{
						continue;
					}
					int num17 = num16 & 0xFFFFFFF;
					ref EntityData reference = ref entityPool[num17];
					if (reference.id == num17)
					{
						Vector3 vector3 = reference.pos - muzzleWPos;
						float num18 = vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z;
						// Only candidates within attack range that are strictly closer than the
						// best so far replace it; on a tie the earlier one stays.
						if (!(num18 > num4) && num18 < num2)
						{
							eTargetType = ETargetType.None;
							num = num17;
							num2 = num18;
						}
					}
				}
			}
			// Each area query is closed with ClearActiveBuckets before the next hash system is
			// queried.
			hashSystemStatic.ClearActiveBuckets();
			HashSystem hashSystemDynamic = factory.hashSystemDynamic;
			hashPool = hashSystemDynamic.hashPool;
			bucketOffsets = hashSystemDynamic.bucketOffsets;
			hashSystemDynamic.GetBucketIdxesInArea(muzzleWPos, realAttactRange);
			num11 = hashSystemDynamic.activeBucketsCount;
			for (int n = 0; n < num11; n++)
			{
				int num19 = hashSystemDynamic.activeBuckets[n];
				int num20 = bucketOffsets[num19];
				int num21 = hashSystemDynamic.bucketCursors[num19];
				for (int j = 0; j < num21; j++)
				{
					int num22 = num20 + j;
					int num23 = hashPool[num22];
					// Dynamic hash entries with tag 6 name craftPool slots; invincible crafts are
					// skipped.
					if (num23 == 0 || num23 >> 28 != 6)
					{
						continue;
					}
					int num24 = num23 & 0xFFFFFFF;
					ref CraftData reference2 = ref craftPool[num24];
					if (reference2.id == num24 && !reference2.isInvincible)
					{
						Vector3 vector4 = (Vector3)reference2.pos - muzzleWPos;
						float num25 = vector4.x * vector4.x + vector4.y * vector4.y + vector4.z * vector4.z;
						if (!(num25 > num4) && num25 < num2)
						{
							eTargetType = ETargetType.Craft;
							num = num24;
							num2 = num25;
						}
					}
				}
			}
			hashSystemDynamic.ClearActiveBuckets();
			if (num > 0)
			{
				// An unchanged target keeps its state and barrel length; the method still reports
				// success.
				if (target.type != eTargetType || target.id != num)
				{
					target.type = eTargetType;
					target.id = num;
					state = EDFTurretState.Aiming;
					float num26 = localDir.sqrMagnitude;
					float num27 = Mathf.Sqrt(num2 / num26);
					localDir.x *= num27;
					localDir.y *= num27;
					localDir.z *= num27;
				}
				return true;
			}
		}
		else if (aggressiveLevel == EAggressiveLevel.Passive)
		{
			ref HatredList hatred = ref @base.hatred;
			ref HatredTarget reference3 = ref hatred.max;
			// Walks the hatred slots from max through h1 to h6 and then min, and stops at the
			// first usable one. Empty or non-positive slots are skipped.
			for (int k = 0; k < 8; k++)
			{
				switch (k)
				{
				case 0:
					reference3 = ref hatred.max;
					break;
				case 1:
					reference3 = ref hatred.h1;
					break;
				case 2:
					reference3 = ref hatred.h2;
					break;
				case 3:
					reference3 = ref hatred.h3;
					break;
				case 4:
					reference3 = ref hatred.h4;
					break;
				case 5:
					reference3 = ref hatred.h5;
					break;
				case 6:
					reference3 = ref hatred.h6;
					break;
				case 7:
					reference3 = ref hatred.min;
					break;
				default:
					continue;
				}
				if (reference3.target == 0 || reference3.value <= 0)
				{
					continue;
				}
				// A hated player is locked without any range check.
				if (reference3.targetType == ETargetType.Player)
				{
					Vector3 vector = factory.skillSystem.playerSkillTargetL - muzzleWPos;
					float num28 = vector.x * vector.x + vector.y * vector.y + vector.z * vector.z;
					if (this.target.type != ETargetType.Player || this.target.id != 1)
					{
						this.target.type = ETargetType.Player;
						this.target.id = 1;
						state = EDFTurretState.Aiming;
						float num29 = localDir.sqrMagnitude;
						float num30 = Mathf.Sqrt(num28 / num29);
						localDir.x *= num30;
						localDir.y *= num30;
						localDir.z *= num30;
					}
					return true;
				}
				SkillTargetLocal target = new SkillTargetLocal
				{
					type = reference3.targetType,
					id = reference3.objectId
				};
				// Other hated targets must pass TargetIsInRange. On success they are set even if
				// unchanged, and the barrel is rescaled to dist.
				if (TargetIsInRange(factory, target, sensorRange, realAttactRange, out var dist, @base, aggressiveLevel))
				{
					this.target.type = target.type;
					this.target.id = target.id;
					state = EDFTurretState.Aiming;
					float num31 = localDir.sqrMagnitude;
					float num32 = Mathf.Sqrt(dist / num31);
					localDir.x *= num32;
					localDir.y *= num32;
					localDir.z *= num32;
					return true;
				}
			}
		}
		return false;
	}

	public void SetStateToAiming(float angle)
	{
		// Stores the angle in 1/2000 steps, rounded and clamped to 0..360000; e.g. 1.5 gives 3000.
		aimt = (int)(angle * 2000f + 0.5f);
		if (aimt < 0)
		{
			aimt = 0;
		}
		if (aimt > 360000)
		{
			aimt = 360000;
		}
		state = EDFTurretState.Aiming;
	}

	/// <summary>
	/// Returns the target's offset in the turret's local frame, measured from the muzzle height:
	/// world position minus pos, rotated by the inverse of rot, then lowered by muzzleY. Unknown
	/// types aim at the world origin.
	/// </summary>
	public Vector3 GetAimTargetDir(PlanetFactory factory, ref SkillTargetLocal target, ref Vector3 pos, ref Quaternion rot)
	{
		Vector3 a;
		int id = target.id;
		if (target.type == ETargetType.None)
		{
			a = factory.entityPool[id].pos;
		}
		else if (target.type == ETargetType.Craft)
		{
			a = (Vector3)factory.craftPool[id].pos;
		}
		else if (target.type == ETargetType.Vegetable)
		{
			a = factory.vegePool[id].pos;
		}
		else if (target.type == ETargetType.Vein)
		{
			a = factory.veinPool[id].pos;
		}
		else if (target.type == ETargetType.Player)
		{
			a = factory.skillSystem.playerSkillTargetL;
		}
		else
		{
			a = Vector3.zero;
		}
		Vector3 v = a - pos;
		Maths.QInvRotate_ref(ref rot, ref v, ref v);
		float x = v.x;
		float y = v.y - muzzleY;
		float z = v.z;
		return new Vector3(x, y, z);
	}

	public void Aim(PlanetFactory factory, DFGBaseComponent @base, EnemyBuilderComponent[] builderPool, EAggressiveLevel aggressiveLevel)
	{
		ref EnemyData reference = ref factory.enemyPool[enemyId];
		Vector3 aimTargetDir = GetAimTargetDir(factory, ref target, ref enemyPos, ref enemyRot);
		float num = aimTargetDir.sqrMagnitude;
		float num2 = realAttactRange * realAttactRange;
		// Out of range triggers a new search, but this tick continues with the offset already
		// computed for the old target.
		if (num > num2)
		{
			SearchTarget(factory, @base, aggressiveLevel);
		}
		float f = localDir.sqrMagnitude;
		float num3 = Mathf.Sqrt(num / f);
		localDir.x *= num3;
		localDir.y *= num3;
		localDir.z *= num3;
		// A laser turns by 1/angle of the gap per call, e.g. 10 degrees gives a 0.1 slerp step.
		// Gaps under 1 degree close at once; plasma barrels are not turned here.
		float num4 = Vector3.Angle(aimTargetDir, localDir);
		float b = num4;
		b = Mathf.Max(1f, b);
		if (type == EDFTurretType.Laser)
		{
			localDir = Vector3.Slerp(localDir, aimTargetDir, 1f / b);
		}
		Vector3 vector;
		// Entity and craft hit points are raised along their up direction (position normalized) by
		// half the rough height of their model.
		if (target.type == ETargetType.None)
		{
			ref EntityData reference2 = ref factory.entityPool[target.id];
			vector = reference2.pos + reference2.pos.normalized * (SkillSystem.RoughHeightByModelIndex[reference2.modelIndex] * 0.5f);
		}
		else if (target.type == ETargetType.Player)
		{
			vector = factory.skillSystem.playerSkillTargetL;
		}
		else if (target.type == ETargetType.Craft)
		{
			ref CraftData reference3 = ref factory.craftPool[target.id];
			vector = (Vector3)(reference3.pos + reference3.pos.normalized * (double)(SkillSystem.RoughHeightByModelIndex[reference3.modelIndex] * 0.5f));
		}
		else
		{
			vector = Vector3.zero;
		}
		Vector3 normalized = (vector - muzzleWPos).normalized;
		// Firing needs three things: in range or counter-attacking; for lasers, an angle under 2
		// degrees; and a clear line, meaning the ray misses the sphere around the origin or the
		// target is no farther than the muzzle's projection onto the ray.
		bool flag = num <= num2 || CounterAttackPlayer(factory, @base);
		bool flag2 = type != EDFTurretType.Laser || num4 < 2f;
		float num5 = muzzleWPos.x * normalized.x + muzzleWPos.y * normalized.y + muzzleWPos.z * normalized.z;
		bool flag3 = !Phys.RayCastSphere(muzzleWPos, normalized, 200f, Vector3.zero, 197.59999f) || !(num > num5 * num5);
		if (!(flag && flag2 && flag3) || fire > 0 || heat < 0)
		{
			return;
		}
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[reference.modelIndex];
		int dfTurretAttackEnergy = prefabDesc.dfTurretAttackEnergy;
		ref EnemyBuilderComponent reference4 = ref builderPool[builderId];
		// Energy must strictly exceed the cost, and it is deducted before the shot. Level is
		// refreshed from the base so the damage uses the current evolve level.
		if (!(reference4.energy <= dfTurretAttackEnergy))
		{
			reference4.energy -= dfTurretAttackEnergy;
			level = @base.evolve.level;
			switch (type)
			{
			case EDFTurretType.Laser:
				Shoot_Laser(factory, prefabDesc, ref vector);
				break;
			case EDFTurretType.Plasma:
				Shoot_Plasma(factory, prefabDesc, ref vector, ref normalized);
				break;
			}
		}
	}

	/// <summary>
	/// Queues a laser shot from the muzzle to endPos in the sector skill system's tower list.
	/// Damage is the base value plus the per-level increment, and the method starts the shot timer
	/// and adds heat.
	/// </summary>
	public void Shoot_Laser(PlanetFactory factory, PrefabDesc pdesc, ref Vector3 endPos)
	{
		ref LocalLaserOneShot reference = ref GameMain.data.spaceSector.skillSystem.dfgTowerLasers.Add();
		reference.astroId = factory.planetId;
		reference.hitIndex = 6;
		reference.target.type = target.type;
		reference.target.id = target.id;
		reference.caster.type = ETargetType.Enemy;
		reference.caster.id = enemyId;
		reference.beginPos = muzzleWPos;
		reference.endPos = endPos;
		reference.damage = pdesc.dfTurretAttackDamage + pdesc.dfTurretAttackDamageInc * level;
		reference.life = 15;
		reference.mask = ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player;
		fire = pdesc.dfTurretAttackInterval;
		heat += pdesc.dfTurretAttackHeat;
	}

	public void Shoot_Plasma(PlanetFactory factory, PrefabDesc pdesc, ref Vector3 endPos, ref Vector3 dir)
	{
		// Plasma projectiles go into a separate tower list. They hit entities, crafts and the
		// player.
		ref LocalGeneralProjectile reference = ref GameMain.data.spaceSector.skillSystem.dfgTowerPlasmas.Add();
		reference.astroId = factory.planetId;
		reference.hitIndex = 5;
		reference.target.type = target.type;
		reference.target.id = target.id;
		reference.caster.type = ETargetType.Enemy;
		reference.caster.id = enemyId;
		reference.pos = muzzleWPos;
		reference.speed = 2.5f;
		// Entity targets get the plain muzzle-to-target direction. Player and craft shots lead the
		// target by adding velocity times the flight time, which is distance / speed × 1/60.
		if (reference.target.type == ETargetType.None)
		{
			reference.dir = dir;
		}
		else if (reference.target.type == ETargetType.Player)
		{
			Vector3 vector = endPos - reference.pos;
			float num = vector.magnitude / reference.speed * 0.016666668f;
			reference.dir = (vector + factory.skillSystem.playerVelocityL * num).normalized;
		}
		else if (reference.target.type == ETargetType.Craft)
		{
			ref CraftData reference2 = ref factory.craftPool[target.id];
			Vector3 vector2 = endPos - reference.pos;
			float num2 = vector2.magnitude / reference.speed * 0.016666668f;
			reference.dir = (vector2 + reference2.vel * num2).normalized;
		}
		reference.damage = pdesc.dfTurretAttackDamage + pdesc.dfTurretAttackDamageInc * level;
		reference.impact = 7f;
		reference.mask = ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player;
		reference.life = 55;
		reference.lifemax = 55;
		fire = pdesc.dfTurretAttackInterval;
		heat += pdesc.dfTurretAttackHeat;
	}

	/// <summary>
	/// Checks that the target still exists: its slot id must match, or for the player, the player
	/// must be alive with id 1. Then it writes the squared muzzle distance to dist2, or 0 on an
	/// early failure.
	/// </summary>
	public bool TargetIsInRange(PlanetFactory factory, SkillTargetLocal target, float sensorRange, float attackRange, out float dist2, DFGBaseComponent @base, EAggressiveLevel aggressiveLevel)
	{
		dist2 = 0f;
		ETargetType type = target.type;
		int id = target.id;
		Vector3 a;
		if (target.id <= 0)
		{
			a.x = 0f;
			a.y = 0f;
			a.z = 0f;
			return false;
		}
		if (type == ETargetType.None)
		{
			ref EntityData reference = ref factory.entityPool[id];
			if (reference.id != id)
			{
				return false;
			}
			a = reference.pos;
		}
		else if (type == ETargetType.Craft)
		{
			ref CraftData reference2 = ref factory.craftPool[id];
			if (reference2.id != id)
			{
				return false;
			}
			a = (Vector3)reference2.pos;
		}
		else if (type == ETargetType.Vegetable)
		{
			ref VegeData reference3 = ref factory.vegePool[id];
			if (reference3.id != id)
			{
				return false;
			}
			a = (Vector3)reference3.pos;
		}
		else if (type == ETargetType.Vein)
		{
			ref VeinData reference4 = ref factory.veinPool[id];
			if (reference4.id != id)
			{
				return false;
			}
			a = (Vector3)reference4.pos;
		}
		else if (type == ETargetType.Player)
		{
			if (!factory.enemySystem.local_player_exist_alive || id != 1)
			{
				return false;
			}
			a = factory.skillSystem.playerSkillTargetL;
		}
		else
		{
			a.x = 0f;
			a.y = 0f;
			a.z = 0f;
			return false;
		}
		Vector3 vector = a - muzzleWPos;
		dist2 = vector.x * vector.x + vector.y * vector.y + vector.z * vector.z;
		// The player is judged by sensor range, or is always in range while counter-attacking. All
		// other types use attack range.
		if (type == ETargetType.Player)
		{
			if (CounterAttackPlayer(factory, @base))
			{
				return true;
			}
			float num = sensorRange * sensorRange;
			return dist2 <= num;
		}
		float num2 = attackRange * attackRange;
		return dist2 <= num2;
	}

	/// <summary>
	/// Spreads searches over ten ticks by id, e.g. id 23 searches when time ends in 3.
	/// </summary>
	public bool DetermineSearchTarget(long time)
	{
		return id % 10 == time % 10;
	}

	/// <summary>
	/// Copies the enemy's pose and places the muzzle muzzleY along its up axis. SearchTarget,
	/// TargetIsInRange and Aim measure from muzzleWPos, so they use the pose from the last call
	/// here.
	/// </summary>
	public void TurretDataSetup(ref EnemyData enemy)
	{
		enemyPos = (Vector3)enemy.pos;
		enemyRot = enemy.rot;
		muzzleWPos = enemyPos + Maths.Up(enemyRot) * muzzleY;
	}

	/// <summary>
	/// Shows the enemy's animation time and the turret state on two rows.
	/// </summary>
	public void DebugGUI(PlanetFactory factory)
	{
		GUILayout.Space(6f);
		GUILayout.BeginHorizontal();
		GUILayout.Label($"anim {factory.enemyAnimPool[enemyId].time}");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label($"turretState {state}");
		GUILayout.EndHorizontal();
	}
}
