/*
 * Holds one hive turret's state as a pooled struct and drives its targeting and firing. Export and
 * Import write and read its fields in a fixed order. LogicTick sets the turret's state from its
 * builder's state, the aggression level and whether the player is in range, and copies aiming back
 * to the builder as builder state 4. InternalUpdate counts down the fire cooldown, cools heat and
 * parks the muzzle when idle. Aim checks the target again, searches for a new one when it is lost,
 * turns localDir and fires a laser or plasma shot when range, alignment, cooldown, heat and
 * builder energy allow it.
 */
using System;
using System.IO;
using UnityEngine;

public struct DFSTurretComponent : IPoolElement
{
	/// <summary>
	/// Pool slot id; zero marks an empty slot, and Export writes only the id for such a slot.
	/// </summary>
	public int id;

	public int ID { get { return this.id; } set { this.id = value; } }

	/// <summary>
	/// Index into the hive sector's enemyPool, which gives this turret's position and rotation.
	/// </summary>
	public int enemyId;

	/// <summary>
	/// Index into the builder pool passed to LogicTick and Aim; that builder's state gates the
	/// turret, and its energy pays for shots.
	/// </summary>
	public int builderId;

	/// <summary>
	/// Scales range, cooling and damage; Aim sets it from the hive's evolve level only after a shot
	/// has been paid for.
	/// </summary>
	public int level;

	public EDFTurretState state;

	public EDFTurretType type;

	public SkillTargetLocal target;

	/// <summary>
	/// Aim direction in the turret's local frame; SearchTarget and Aim rescale its length to the
	/// target distance, so it is not unit length.
	/// </summary>
	public Vector3 localDir;

	public float muzzleY;

	/// <summary>
	/// Ticks spent idle; InternalUpdate moves the muzzle back toward upright between 180 and 540 of
	/// them.
	/// </summary>
	public int muzzleReset;

	public float attackRange;

	public float sensorRange;

	public float rangeInc;

	/// <summary>
	/// Ticks left before the next shot; each shot sets it to the attack interval, and
	/// InternalUpdate counts it down to zero.
	/// </summary>
	public int fire;

	/// <summary>
	/// Positive heat cools toward zero; above 3600 it flips negative, and Aim will not fire while
	/// heat is below zero.
	/// </summary>
	public int heat;

	public int aimt;

	/// <summary>
	/// Example: attackRange 1000, level 3 and rangeInc 50 give 1150; search and firing compare
	/// squared distances against its square.
	/// </summary>
	public float realAttactRange { get { return this.attackRange + (float)this.level * this.rangeInc; } }

	/// <summary>
	/// Same value as the 30.4 pivot height used in GetAimTargetDir.
	/// </summary>
	public const float TOWER2_PIVOT_Y = 30.4f;

	private const int MUZZLE_RESET_TICK = 180;

	/// <summary>
	/// Same value as the 4000 tolerance around the orbit radius used by the search and range
	/// checks.
	/// </summary>
	private const float HALF_SENSOR_THICKNESS = 4000f;

	public void Reset()
	{
		// Zeroes every field, including id, so the slot reads as empty.
		this = default(DFSTurretComponent);
	}

	public void Export(BinaryWriter w)
	{
		// A leading zero byte that Import reads and discards, which keeps the two layouts aligned.
		w.Write((byte)0);
		// The id is stored in two bytes; the other fields follow only for a live slot, and they
		// must stay in the same order as in Import.
		w.Write((ushort)this.id);
		if (this.id > 0)
		{
			w.Write(this.enemyId);
			w.Write(this.builderId);
			w.Write(this.level);
			w.Write((byte)this.state);
			w.Write((byte)this.type);
			w.Write((byte)this.target.type);
			w.Write(this.target.id);
			w.Write(this.localDir.x);
			w.Write(this.localDir.y);
			w.Write(this.localDir.z);
			w.Write(this.muzzleY);
			w.Write(this.muzzleReset);
			w.Write(this.attackRange);
			w.Write(this.sensorRange);
			w.Write(this.rangeInc);
			w.Write(this.fire);
			w.Write(this.heat);
			w.Write(this.aimt);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// Mirrors Export field for field; an id of zero leaves the other fields as they were.
		this.id = r.ReadUInt16();
		if (this.id > 0)
		{
			this.enemyId = r.ReadInt32();
			this.builderId = r.ReadInt32();
			this.level = r.ReadInt32();
			this.state = (EDFTurretState)r.ReadByte();
			this.type = (EDFTurretType)r.ReadByte();
			this.target.type = (ETargetType)r.ReadByte();
			this.target.id = r.ReadInt32();
			this.localDir.x = r.ReadSingle();
			this.localDir.y = r.ReadSingle();
			this.localDir.z = r.ReadSingle();
			this.muzzleY = r.ReadSingle();
			this.muzzleReset = r.ReadInt32();
			this.attackRange = r.ReadSingle();
			this.sensorRange = r.ReadSingle();
			this.rangeInc = r.ReadSingle();
			this.fire = r.ReadInt32();
			this.heat = r.ReadInt32();
			this.aimt = r.ReadInt32();
		}
	}

	public void InternalUpdate(PrefabDesc pdesc)
	{
		if (this.fire > 0)
		{
			this.fire--;
		}
		// Cooling per call grows with level: coldSpeed 20 and coldSpeedInc 5 at level 2 give 30.
		int num = pdesc.dfTurretColdSpeed + this.level * pdesc.dfTurretColdSpeedInc;
		// Overheating: heat 3700 becomes -3700, and with a cooling of 20 it climbs back to zero
		// after about 185 calls, during which Aim cannot fire.
		if (this.heat > 3600)
		{
			this.heat = -this.heat;
		}
		// Heat moves toward zero by the cooling amount from either side and snaps to zero once it
		// is within that amount, so it never overshoots.
		if (this.heat > num)
		{
			this.heat -= num;
		}
		else if (this.heat < -num)
		{
			this.heat += num;
		}
		else
		{
			this.heat = 0;
		}
		switch (this.state)
		{
			case EDFTurretState.None:
			case EDFTurretState.Searching:
			{
				// While idle, after 180 ticks the muzzle slerps 3% per call toward nearly straight
				// up, and stops after tick 540; any other state restarts the count.
				this.muzzleReset++;
				if (this.muzzleReset >= 180 && this.muzzleReset <= 540)
				{
					this.localDir = Vector3.Slerp(this.localDir, new Vector3(0f, 1f, 0.01f), 0.03f);
                }
				break;
			}
			default:
			{
				this.muzzleReset = 0;
				break;
			}
		}
	}

	public void LogicTick(EnemyBuilderComponent[] builderPool, EAggressiveLevel aggressiveLevel, bool is_player_in_range)
	{
		// Taken by ref so that the builder state written below lands in the shared pool.
		ref EnemyBuilderComponent ptr = ref builderPool[this.builderId];
		// An inactive builder, no aggression or no player in range drops the target; otherwise an
		// idle turret starts searching, and an aiming one keeps its target.
		if (ptr.state < 3 || aggressiveLevel <= default(EAggressiveLevel) || !is_player_in_range)
		{
			this.state = EDFTurretState.None;
			this.target.id = 0;
		}
		else if (this.state < EDFTurretState.Searching)
		{
			this.state = EDFTurretState.Searching;
		}
		// Builder state 4 mirrors the turret aiming; leaving Aiming sets the builder back to 3.
		switch (this.state)
		{
		case EDFTurretState.Aiming:
			{
				ptr.state = 4;
				break;
			}
		default:
			if (ptr.state == 4)
			{
				ptr.state = 3;
			}
			break;
		}
	}

	public void NoneState()
	{
	}

	public Vector3 GetAimTargetDir(EnemyDFHiveSystem hive, ref SkillTargetLocal target, ref VectorLF3 pos, ref Quaternion rot)
	{
		VectorLF3 vLF;
		int id = target.id;
		Vector3 vector;
		Vector3 vector1;
		// Gets the target position in the hive's astro frame. A craft is taken from its own astro
		// frame to universe space and then into the hive frame. A player uses the hive's cached
		// local position, and any other type falls back to the origin.
		if (target.type != ETargetType.Craft)
		{
			if (target.type != ETargetType.Player)
			{
				vLF = VectorLF3.zero;
			}
			else
			{
				vLF = hive.player_local_pos;
			}
		}
		else
		{
			ref CraftData craftDataPointer = ref hive.sector.craftPool[id];
            hive.sector.TransformFromAstro_ref(craftDataPointer.astroId, out VectorLF3 ptr,ref craftDataPointer.pos);
			hive.sector.InverseTransformToAstro_ref(hive.hiveAstroId,ref ptr,out vLF);
		}
		// The ray starts at the turret pivot, 30.4 up along the turret's own up axis; the result
		// is turned into the turret's local frame by the inverse of rot.
		vector = (Vector3)pos + Maths.Up(rot) * 30.4f;
		vector1 = (Vector3)vLF - vector;
		Maths.QInvRotate_ref(ref rot, ref vector1, ref vector1);
		return vector1;
	}

	public void Aim(EnemyDFHiveSystem hive, EnemyBuilderComponent[] builderPool, EAggressiveLevel aggressiveLevel)
	{
		float single;
		// Checks the current target against sensor range only; if it fails, the target is cleared
		// and a search runs at once, and the method returns below unless that search found a
		// target.
		if (!this.TargetIsInRange(hive, this.target, this.sensorRange, this.realAttactRange, out single))
		{
			this.target.id = 0;
			this.target.type = ETargetType.None;
			this.state = EDFTurretState.Searching;
			this.SearchTarget(hive, aggressiveLevel);
		}
		if (this.state != EDFTurretState.Aiming)
		{
			return;
		}
		ref EnemyData enemyDatum = ref hive.sector.enemyPool[this.enemyId];
		Vector3 muzzleY = this.GetAimTargetDir(hive, ref this.target, ref enemyDatum.pos, ref enemyDatum.rot);
		Vector3 vector3 = muzzleY;
		float single1 = this.realAttactRange * this.realAttactRange;
		// localDir is rescaled to the length of the target direction, so slerping between the two
		// does not also change its length.
		float single2 = this.localDir.sqrMagnitude;
		float single3 = Mathf.Sqrt(muzzleY.sqrMagnitude / single2);
		this.localDir.x = this.localDir.x * single3;
		this.localDir.y = this.localDir.y * single3;
		this.localDir.z = this.localDir.z * single3;
		// Limits elevation to 60 degrees from up: a target at 90 degrees gives a slerp fraction of
		// 60/90, which leaves the aim 60 degrees off up.
		float single4 = Vector3.Angle(Vector3.up, muzzleY);
		if (single4 > 60f)
		{
			vector3 = Vector3.Slerp(Vector3.up, muzzleY, 60f / single4);
		}
		float single5 = Vector3.Angle(vector3, this.localDir);
		float single6 = single5;
		// A fraction of 1/angle turns the laser about one degree per call; under one degree the
		// fraction is 1, and it snaps onto the aim.
		if (single6 < 1f)
		{
			single6 = 1f;
		}
		if (this.type == EDFTurretType.Laser)
		{
			this.localDir = Vector3.Slerp(this.localDir, vector3, 1f / single6);
		}
		// Lasers fire only once within 2 degrees of the aim, while plasma turrets skip this
		// alignment check; the cooldown must be spent and heat must not be negative.
		if (single <= single1 && (this.type != EDFTurretType.Laser || single5 < 2f) && this.fire <= 0 && this.heat >= 0)
		{
			// The attack energy cost comes from the prefab of the turret's own enemy model.
			PrefabDesc item = SpaceSector.PrefabDescByModelIndex[(int)enemyDatum.modelIndex];
			int num = item.dfTurretAttackEnergy;
			ref EnemyBuilderComponent enemyBuilderComponent = ref builderPool[this.builderId];
			// Energy must be strictly greater than the cost, so a builder holding exactly the cost
			// cannot pay.
			if (enemyBuilderComponent.energy > num)
			{
				enemyBuilderComponent.energy -= num;
				this.level = hive.evolve.level;
				switch (this.type)
				{
					case EDFTurretType.Laser:
					{
						this.Shoot_Laser(hive, item);
						break;
					}
                    case EDFTurretType.Plasma:
                    {
						this.Shoot_Plasma(hive,item);
						break;
					}
					default:
					{
						break;
					}
				}
			}
		}
	}

	public bool SearchTarget(EnemyDFHiveSystem hive, EAggressiveLevel aggressiveLevel)
	{
		SpaceSector sector = hive.sector;
		ref EnemyData enemyDatum = ref sector.enemyPool[this.enemyId];
		// At Guard or below, only Passive searches, and only among the hive's hatred entries; any
		// other level in this range finds nothing.
		if (aggressiveLevel <= EAggressiveLevel.Guard)
		{
			if (aggressiveLevel != EAggressiveLevel.Passive)
			{
				return false;
			}
			ref HatredList list = ref hive.hatred;
			// Checks eight hatred slots in the order max, h1 to h6, min, and takes the first live,
			// positive one within sensor range rather than the nearest.
			for (int i = 0; i < 8; i++)
			{
				HatredTarget max;
				if (i == 0)
				{
					max = list.max;
				}
				else
				{
					if (i == 1)
					{
						max = list.h1;
					}
					else
					{
						if (i == 2)
						{
							max = list.h2;
						}
						else
						{
							if (i == 3)
							{
								max = list.h3;
							}
							else
							{
								if (i == 4)
								{
									max = list.h4;
								}
								else
								{
									if (i == 5)
									{
										max = list.h5;
									}
									else
									{
										if (i == 6)
										{
											max = list.h6;
										}
										else
										{
											max = list.min;
										}
									}
								}
							}
						}
					}
				}
				if (max.target != 0 && max.value > 0)
				{
					SkillTargetLocal type = new SkillTargetLocal();
					type.type = max.targetType;
					type.id = max.objectId;
					float single;
					if (this.TargetIsInRange(hive, type, this.sensorRange, this.realAttactRange, out single))
					{
						this.target.type = type.type;
						this.target.id = type.id;
						this.state = EDFTurretState.Aiming;
						float single1 = this.localDir.sqrMagnitude;
						// As in Aim, the length of localDir is set to the target distance, the
						// square root of dist2.
						float single2 = Mathf.Sqrt(single / single1);
						this.localDir.x = this.localDir.x * single2;
						this.localDir.y = this.localDir.y * single2;
						this.localDir.z = this.localDir.z * single2;
						return true;
                    }
				}
			}
        }
        else
        {
			ETargetType eTargetType = ETargetType.None;
			int num = 0;
			// Nearest target wins; the running best squared distance starts at the float maximum.
			float single3 = 3.40282347E+38f;
			float single4 = this.realAttactRange * this.realAttactRange;
			if (hive.local_player_in_range)
			{
				// The player is projected onto the sphere of orbitRadius around the star, and is
				// considered only when within 4000 of that shell.
				VectorLF3 uPosition = GameMain.mainPlayer.uPosition - hive.starData.uPosition;
				double dist = Math.Sqrt(uPosition.x * uPosition.x + uPosition.y * uPosition.y + uPosition.z * uPosition.z);
				double orbitRadius = hive.orbitRadius - dist;
				if (orbitRadius < 0)
				{
					orbitRadius = -orbitRadius;
                }
                if (orbitRadius < 4000)
                {
					VectorLF3 ptr1 = uPosition * (hive.orbitRadius / dist) + hive.starData.uPosition;
					sector.InverseTransformToAstro_ref(hive.hiveAstroId, ref ptr1, out ptr1);
					double num2 = ptr1.x - enemyDatum.pos.x;
					double single5 = ptr1.y - enemyDatum.pos.y;
					double single6 = ptr1.z - enemyDatum.pos.z;
					float single7 = (float)(num2 * num2 + single5 * single5 + single6 * single6);
					// Unless the hive's top hatred target is the player, the player must be within
					// 0.8 of the attack range (0.64 of its square); a range of 1000 gives 800.
					float single8 = (hive.hatred.max.targetType == ETargetType.Player ? 1f : 0.64f);
					if (single7 <= single4 * single8 && single7 < single3)
					{
						eTargetType = ETargetType.Player;
						num = 1;
						single3 = single7;
					}
				}
			}
			CraftData[] objArray = sector.craftPool;
			int num1 = sector.craftCursor;
			// Slot 0 is skipped; a slot is live only when its stored id equals its index, and only
			// crafts around this star that are not invincible count.
			for (int j = 1; j < num1; j++)
			{
				ref CraftData craftDataPointer = ref objArray[j];
				if (craftDataPointer.id == j && craftDataPointer.astroId == hive.starData.astroId && !craftDataPointer.isInvincible)
				{
					sector.TransformFromAstro_ref(craftDataPointer.astroId, out VectorLF3 transformFromAstro1,ref craftDataPointer.pos);
					VectorLF3 transformFromAstro2 = transformFromAstro1 - hive.starData.uPosition;
					double single9 = Math.Sqrt(transformFromAstro2.x * transformFromAstro2.x + transformFromAstro2.y * transformFromAstro2.y + transformFromAstro2.z * transformFromAstro2.z);
					double orbitRadius1 = hive.orbitRadius - single9;
					if (orbitRadius1 < 0)
					{
						orbitRadius1 = -orbitRadius1;
                    }
                    if (orbitRadius1 < 4000)
                    {
						VectorLF3 ptr2 = transformFromAstro2 * (hive.orbitRadius / single9) + hive.starData.uPosition;
						sector.InverseTransformToAstro_ref(hive.hiveAstroId,ref ptr2,out ptr2);
						double num3 = ptr2.x - enemyDatum.pos.x;
						double single10 = ptr2.y - enemyDatum.pos.y;
						double single11 = ptr2.z - enemyDatum.pos.z;
						float single12 = (float)(num3 * num3 + single10 * single10 + single11 * single11);
						// The strict comparison means a craft at exactly the player's distance
						// does not replace the player, who is checked first.
						if (single12 <= single4 && single12 < single3)
						{
							eTargetType = ETargetType.Craft;
							num = craftDataPointer.id;
							single3 = single12;
						}
					}
				}
			}
			if (num > 0)
			{
				// A new target resets the aim and sets Aiming; keeping the same target changes
				// nothing but still returns true.
				if (this.target.type != eTargetType || this.target.id != num)
				{
					this.target.type = eTargetType;
					this.target.id = num;
					this.state = EDFTurretState.Aiming;
					float single13 = this.localDir.sqrMagnitude;
					float single14 = Mathf.Sqrt(single3 / single13);
					this.localDir.x = this.localDir.x * single14;
					this.localDir.y = this.localDir.y * single14;
					this.localDir.z = this.localDir.z * single14;
				}
				return true;
			}
		}
		return false;
	}

	public bool TargetIsInRange(EnemyDFHiveSystem hive, SkillTargetLocal target, float sensorRange, float attackRange, out float dist2)
	{
		// dist2 stays zero on every early false return.
		dist2 = 0f;

        VectorLF3 pos;
		ETargetType type = target.type;
		int id = target.id;
        if (target.id <= 0)
		{
			return false;
        }
        ref EnemyData enemyDatumPointer = ref hive.sector.enemyPool[this.enemyId];
		if (type == ETargetType.Craft)
		{
			ref CraftData craftDataPointer = ref hive.sector.craftPool[id];
            if (craftDataPointer.id != id)
			{
				return false;
            }
            hive.sector.TransformFromAstro_ref(craftDataPointer.astroId, out pos,ref craftDataPointer.pos);
        }
        else if (type == ETargetType.Player)
		{
			if (!hive.local_player_exist_alive)
			{
				return false;
            }
            pos = GameMain.mainPlayer.uPosition;
        }
        else
        {
			return false;
        }
        VectorLF3 uPosition = pos - hive.starData.uPosition;
		double dist = Math.Sqrt(uPosition.x * uPosition.x + uPosition.y * uPosition.y + uPosition.z * uPosition.z);
		double orbitRadius = hive.orbitRadius - dist;
		if (orbitRadius < 0)
		{
			orbitRadius = -orbitRadius;
        }
        // The target is projected onto the shell as in SearchTarget; for example, with orbitRadius
        // 50000 a target 52000 from the star is 2000 off, is accepted and is moved to 50000 along
        // the same direction.
        if (orbitRadius > 4000)
        {
			return false;
        }
        VectorLF3 ptr = uPosition * (hive.orbitRadius / dist) + hive.starData.uPosition;
		hive.sector.InverseTransformToAstro_ref(hive.hiveAstroId,ref ptr,out ptr);
		Vector3 vector3 = (Vector3)(ptr - enemyDatumPointer.pos);
		dist2 = vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z;
		float num = sensorRange * sensorRange;
		// Only sensorRange decides the result; Aim compares dist2 against the attack range
		// separately before firing.
		return dist2 <= num;
    }

	public void Shoot_Laser(EnemyDFHiveSystem hive, PrefabDesc pdesc)
	{
		SpaceSector sector = hive.sector;
		ref SpaceLaserOneShot dfsTowerLasersPointer = ref sector.skillSystem.dfsTowerLasers.Add();
		dfsTowerLasersPointer.astroId = hive.starData.astroId;
		dfsTowerLasersPointer.hitIndex = 32;
		dfsTowerLasersPointer.target.type = this.target.type;
		dfsTowerLasersPointer.target.id = this.target.id;
		dfsTowerLasersPointer.caster.type = ETargetType.Enemy;
		dfsTowerLasersPointer.caster.id = this.enemyId;
		dfsTowerLasersPointer.caster.astroId = hive.hiveAstroId;
		// The laser starts muzzleY along the current aim direction in the hive frame and is then
		// converted to universe space.
		Vector3 vector3 = (Vector3)hive.sector.enemyPool[this.enemyId].pos + this.localDir.normalized * this.muzzleY;
		sector.TransformFromAstro(hive.hiveAstroId, out VectorLF3 transformFromAstro, vector3);
		sector.skillSystem.GetObjectUPosition(ref dfsTowerLasersPointer.target, out dfsTowerLasersPointer.endPosU);
		sector.skillSystem.GetObjectUVelocity(ref dfsTowerLasersPointer.target, out Vector3 zero);
		dfsTowerLasersPointer.beginPosU = transformFromAstro;
		dfsTowerLasersPointer.muzzleOffset = new Vector3(0f, this.muzzleY, 0f);
		// The end point leads the target by its velocity times 1/60.
		dfsTowerLasersPointer.endPosU += (VectorLF3)zero * 0.016666666666666666;
		// Damage example: base 100 and increment 10 at level 3 give 130.
		dfsTowerLasersPointer.damage = pdesc.dfTurretAttackDamage + pdesc.dfTurretAttackDamageInc * this.level;
		dfsTowerLasersPointer.life = 15;
		dfsTowerLasersPointer.extendedDistWhenMiss = 10;
		dfsTowerLasersPointer.mask = ETargetTypeMask.Player | ETargetTypeMask.Craft;
		// Restarts the cooldown and adds heat, which InternalUpdate later cools.
		this.fire = pdesc.dfTurretAttackInterval;
		this.heat = this.heat + pdesc.dfTurretAttackHeat;
    }

    public void Shoot_Plasma(EnemyDFHiveSystem hive, PrefabDesc pdesc)
	{
		SpaceSector sector = hive.sector;
		ref var dfsTowerPlasmasPointer = ref sector.skillSystem.dfsTowerPlasmas.Add();
		dfsTowerPlasmasPointer.hitIndex = 31;
		dfsTowerPlasmasPointer.target.type = this.target.type;
		dfsTowerPlasmasPointer.target.id = this.target.id;
		dfsTowerPlasmasPointer.caster.type = ETargetType.Enemy;
		dfsTowerPlasmasPointer.caster.id = this.enemyId;
		dfsTowerPlasmasPointer.caster.astroId = hive.hiveAstroId;
		ref EnemyData enemyDatumPointer = ref hive.sector.enemyPool[this.enemyId];
		// Unlike the laser, the plasma starts along the turret's up axis at muzzleY, not along
		// localDir.
		Vector3 vector3 = (Vector3)enemyDatumPointer.pos + Maths.Up(enemyDatumPointer.rot) * this.muzzleY;
		sector.TransformFromAstro(hive.hiveAstroId, out VectorLF3 transformFromAstro, vector3);
		// Velocity of the hive's astro at the muzzle, subtracted later so that uVelObj is relative
		// to it.
		sector.astros[hive.hiveAstroId - 1000000].VelocityU(ref vector3, out Vector3 vector31);
		VectorLF3 vLF;
		Vector3 zero;
		int num;
		if (this.target.type != ETargetType.Player)
		{
			if (this.target.type == ETargetType.Craft)
			{
				ref CraftData craftDataPointer = ref sector.craftPool[this.target.id];
				sector.TransformFromAstro_ref(craftDataPointer.astroId, out vLF, ref craftDataPointer.pos);
				zero = Maths.QRotate(sector.galaxyAstros[craftDataPointer.astroId].uRot, craftDataPointer.vel);
				num = craftDataPointer.astroId;
			}
			else
			{
				vLF = VectorLF3.zero;
				zero = Vector3.zero;
				num = 0;
			}
		}
		else
		{
			vLF = sector.skillSystem.playerSkillTargetU;
			zero = sector.skillSystem.playerVelocityU;
			num = 0;
		}
		Vector3 vector32 = (Vector3)(vLF - transformFromAstro);
		double x = vector32.x;
		double y = vector32.y;
		double z = vector32.z;
		double num1 = x * x + y * y + z * z;
		// Flight time is distance divided by a speed of five times the distance, clamped to 200 to
		// 20000: 0.2 for distances between 40 and 4000, 0.1 at 20, and 0.5 at 10000.
		double single = Math.Sqrt(num1) * 5;
		if (single < 200)
		{
			single = 200;
		}
		else if (single > 20000)
		{
			single = 20000;
		}
		float single1 = (float)(Math.Sqrt(num1) / single);
		dfsTowerPlasmasPointer.astroId = num;
		dfsTowerPlasmasPointer.uPos = transformFromAstro;
		// The velocity that reaches the target's position advanced by its own velocity over that
		// flight time, so the shot leads a moving target.
		dfsTowerPlasmasPointer.uVel = (vector32 + zero * single1) / single1;
		dfsTowerPlasmasPointer.uVelObj = dfsTowerPlasmasPointer.uVel - vector31;
		dfsTowerPlasmasPointer.damage = pdesc.dfTurretAttackDamage + pdesc.dfTurretAttackDamageInc * this.level;
		dfsTowerPlasmasPointer.mask = ETargetTypeMask.Player | ETargetTypeMask.Craft;
		dfsTowerPlasmasPointer.life = 120;
		dfsTowerPlasmasPointer.lifemax = 120;
		this.fire = pdesc.dfTurretAttackInterval;
		this.heat = this.heat + pdesc.dfTurretAttackHeat;
    }

	public bool DetermineSearchTarget(long time)
	{
		// Spreads searches out: each turret passes once every 15 ticks; id 32 at time 47 gives 2
		// and 2, so it passes.
		return this.id % 15 == (int)(time % 15L);
    }
}
