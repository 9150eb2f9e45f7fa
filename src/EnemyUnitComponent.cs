/*
 * Holds the combat state of one enemy unit and moves it forward one tick of 1/60 second at a time,
 * both on planet surfaces (ground) and inside a star system (space). Each RunBehavior_* method
 * reads and writes the matching EnemyData position, rotation and velocity through ref locals, then
 * picks the next state by setting behavior. For example, Initial leads to SeekForm, SeekForm
 * becomes KeepForm on arrival, KeepForm becomes SeekTarget when assaults are queued, and in space
 * SeekTarget leads to ApproachTarget, then OrbitTarget, then back to SeekForm. A non-zero hatred
 * maximum switches several states to Engage. The sensor methods and BroadcastHatred fill the
 * hatred list, attack code adds shots to the skill system's pools and charges the fire0..fire2
 * cooldowns and heat, and UpdateFireCondition cools them each tick.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Stored as a value type in pools (units.buffer). Lookups in this struct treat a unit as live only
/// when its id equals the slot index it was fetched by, as in BroadcastHatred. That makes ID the
/// key that pool code and those checks depend on.
/// </summary>
public struct EnemyUnitComponent : IPoolElement
{
	public int ID
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	/// <summary>
	/// Writes a version byte of 1, then every persistent field in a fixed order that Import must
	/// mirror exactly. speed, anim and steering are not written, so they start at whatever the
	/// receiving struct held until the next behavior tick sets them.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)1);
		// The three ids go through IOHelper.WriteFlexibleInt and must be read back with
		// IOHelper.ReadFlexibleInt in the same order.
		IOHelper.WriteFlexibleInt(w, this.id);
		IOHelper.WriteFlexibleInt(w, this.planetId);
		IOHelper.WriteFlexibleInt(w, this.enemyId);
		// protoId and level are narrowed to signed 16 bits, and baseId and baseEnemyId to unsigned
		// 16 bits, so these fields must stay inside those ranges to come back unchanged from
		// Import.
		w.Write((short)this.protoId);
		w.Write((short)this.level);
		w.Write((ushort)this.baseId);
		w.Write((ushort)this.baseEnemyId);
		// behavior is stored in one byte. The cooldowns and heat that follow are stored in 16
		// bits; heat is bounded near ±3600 by UpdateFireCondition, which keeps it inside a short.
		w.Write((byte)this.behavior);
		IOHelper.WriteFlexibleInt(w, this.stateTick);
		w.Write((short)this.fire0);
		w.Write((short)this.fire1);
		w.Write((short)this.fire2);
		w.Write((short)this.heat);
		w.Write(this.repulsion.x);
		w.Write(this.repulsion.y);
		w.Write(this.repulsion.z);
		// The target queue and hatred list serialize themselves. Their own byte layout sits
		// between heat/repulsion and the block skill, so their Export and Import must stay
		// symmetric.
		this.assaults.Export(w);
		this.hatred.Export(w);
		// blockSkill comes last. Import reads it only when the version byte is above 0, so a
		// stream written with version 0 ends after the hatred list.
		w.Write(this.blockSkill.id);
		w.Write((int)this.blockSkill.type);
	}

	public void Import(BinaryReader r)
	{
		// num holds the version byte; it decides at the end whether the block skill fields are
		// present.
		int num = (int)r.ReadByte();
		this.id = IOHelper.ReadFlexibleInt(r);
		this.planetId = IOHelper.ReadFlexibleInt(r);
		this.enemyId = IOHelper.ReadFlexibleInt(r);
		this.protoId = r.ReadInt16();
		this.level = r.ReadInt16();
		this.baseId = (int)r.ReadUInt16();
		this.baseEnemyId = (int)r.ReadUInt16();
		this.behavior = (EEnemyBehavior)r.ReadByte();
		this.stateTick = IOHelper.ReadFlexibleInt(r);
		this.fire0 = r.ReadInt16();
		this.fire1 = r.ReadInt16();
		this.fire2 = r.ReadInt16();
		this.heat = r.ReadInt16();
		this.repulsion.x = r.ReadSingle();
		this.repulsion.y = r.ReadSingle();
		this.repulsion.z = r.ReadSingle();
		this.assaults.Import(r);
		this.hatred.Import(r);
		// With version 0 the block skill is not read and keeps its earlier value. A caller that
		// wants it cleared must call Reset before Import.
		if (num > 0)
		{
			this.blockSkill.id = r.ReadInt32();
			this.blockSkill.type = (ESkillType)r.ReadInt32();
		}
	}

	/// <summary>
	/// Returns every serialized field to zero or None, including the nested queue and hatred list,
	/// so a pooled slot can be reused. speed, anim and steering are left as they were.
	/// </summary>
	public void Reset()
	{
		this.id = 0;
		this.planetId = 0;
		this.enemyId = 0;
		this.protoId = 0;
		this.level = 0;
		this.baseId = 0;
		this.baseEnemyId = 0;
		this.behavior = EEnemyBehavior.None;
		this.stateTick = 0;
		this.fire0 = 0;
		this.fire1 = 0;
		this.fire2 = 0;
		this.heat = 0;
		this.repulsion.x = 0f;
		this.repulsion.y = 0f;
		this.repulsion.z = 0f;
		this.assaults.Reset();
		this.hatred.Reset();
		this.blockSkill.id = 0;
		this.blockSkill.type = ESkillType.None;
	}

	/// <summary>
	/// Space handler for ApproachTarget. With assaults queued it dispatches on protoId: 8113 runs
	/// the lancer approach and 8111 the fortress approach, while any other protoId leaves the unit
	/// untouched this tick. With nothing queued the unit coasts and falls back to SeekForm.
	/// </summary>
	public void RunBehavior_ApproachTarget_Space(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, EAggressiveLevel aggressiveLevel)
	{
		if (this.assaults.count > 0)
		{
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			int num = this.protoId;
			if (num != 8111)
			{
				if (num == 8113)
				{
					this.ApproachToTargetPoint_SLancer(sector, hive, ref enemy, pdesc, aggressiveLevel);
				}
			}
			else
			{
				this.ApproachToTargetPoint_SFortress(sector, hive, ref enemy, pdesc, aggressiveLevel);
			}
		}
		else
		{
			// One step of plain integration: position += velocity × kDeltaTime (1/60 s). At 60
			// ticks this moves the unit by exactly one second of velocity.
			enemy.pos.x += enemy.vel.x * 0.016666666666666666;
			enemy.pos.y += enemy.vel.y * 0.016666666666666666;
			enemy.pos.z += enemy.vel.z * 0.016666666666666666;
			this.anim = 0f;
			this.steering = 0f;
			this.speed = enemy.vel.magnitude;
			this.behavior = EEnemyBehavior.SeekForm;
		}
	}

	/// <summary>
	/// Moves a leaderless lancer toward a point above its assault target's surface, or a follower
	/// toward its slot beside the leader. It avoids planets near a moon target and adds the
	/// target's frame velocity so the unit rides along with the moving astro. If a building or the
	/// player is in range, it can start a sweeping laser. It switches to OrbitTarget once close
	/// enough, or when the leader does.
	/// </summary>
	public void ApproachToTargetPoint_SLancer(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, PrefabDesc pdesc, EAggressiveLevel aggressiveLevel)
	{
		// A negative stateTick is the cooldown set after a sweep fires (minus its 150-tick life).
		// It climbs back toward 0 by one per tick, and while it is negative the unit marches at
		// 20% speed and may not enter OrbitTarget.
		if (this.stateTick < 0)
		{
			this.stateTick++;
		}
		// ref locals alias the EnemyData fields, so every write to ptr, ptr2 and ptr3 below lands
		// directly in the enemy record.
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		int astroId = enemy.astroId;
		StarData starData = hive.starData;
		VectorLF3 vectorLF;
		// enemy.pos is kept relative to the hive's star in this state. Adding the star's universe
		// position gives the universe coordinate vectorLF that all distance checks against astros
		// use.
		vectorLF.x = ptr.x + starData.uPosition.x;
		vectorLF.y = ptr.y + starData.uPosition.y;
		vectorLF.z = ptr.z + starData.uPosition.z;
		int targetAstroId = this.assaults.targetAstroId;
		// Astro ids above 1000000 index sector.astros after removing that offset; smaller ids
		// index galaxyAstros. The same split is used wherever an astro id is resolved in this
		// struct.
		ref AstroData ptr4 = ref (targetAstroId > 1000000) ? ref sector.astros[targetAstroId - 1000000] : ref sector.galaxyAstros[targetAstroId];
		float uRadius = ptr4.uRadius;
		// The queued assault direction scaled by the target's radius gives the aim point in the
		// target astro's own frame.
		Vector3 vector = this.assaults.target * uRadius;
		VectorLF3 d = new Vector3(0f, 0f, 0f);
		Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 vector2 = new Vector3(0f, 0f, 0f);
		VectorLF3 d2 = new VectorLF3(0f, 0f, 0f);
		Vector3 b = new Vector3(0f, 0f, 0f);
		// vectorLF2 runs from the target astro's centre to the unit, in universe space. It is
		// reused for the altitude test, the up vector and the frame-velocity carry.
		VectorLF3 vectorLF2 = vectorLF - ptr4.uPos;
		bool flag = this.stateTick < 0;
		float num = pdesc.unitMaxMovementAcceleration;
		// The base march speed here is a tenth of unitMarchMovementSpeed. It is later doubled or
		// raised by 1.2× for followers and cut to 20% during a sweep cooldown.
		float num2 = pdesc.unitMarchMovementSpeed * 0.1f;
		// Orbit radius is 250 above the surface plus 75 per hive orbit index. For example uRadius
		// 200 and hiveOrbitIndex 2 give 200 + 250 + 150 = 600, and OrbitTarget is entered below
		// 600 + 500 of altitude.
		float r = 250f + ptr4.uRadius + (float)hive.hiveOrbitIndex * 75f;
		// The aim point is rotated into universe space, then expressed in the unit's own astro
		// frame (vectorLF4) so it can be compared directly with enemy.pos.
		VectorLF3 vectorLF3 = ptr4.uPos + Maths.QRotateLF(ptr4.uRot, vector);
		VectorLF3 vectorLF4;
		sector.InverseTransformToAstro_ref(astroId, ref vectorLF3, out vectorLF4);
		// num3 is the unit's altitude above the target's surface, in universe units.
		double num3 = vectorLF2.magnitude - (double)ptr4.uRadius;
		// lhs becomes the unit direction from the unit to the aim point. At zero distance the
		// divide is skipped and lhs stays zero.
		VectorLF3 lhs = vectorLF4 - ptr;
		double num4 = Math.Sqrt(lhs.x * lhs.x + lhs.y * lhs.y + lhs.z * lhs.z);
		if (num4 > 0.0)
		{
			lhs.x /= num4;
			lhs.y /= num4;
			lhs.z /= num4;
		}
		// unitAttackRange is reused below as the territory output of GetTargetPosition_Space.
		float unitAttackRange = pdesc.unitAttackRange2;
		// The sweep laser needs aggression above Passive, the aim point within unitAttackRange2,
		// fire2 cooled down, and heat not negative. UpdateFireCondition flips heat negative when
		// it overheats.
		if ((aggressiveLevel > EAggressiveLevel.Passive) && num4 < (double)unitAttackRange && this.fire2 <= 0 && this.heat >= 0)
		{
			bool flag2 = false;
			Vector3 zero = Vector3.zero;
			// The factory of the target astro may be null. In that case no building can be chosen
			// and only the local player fallback below can supply a sweep centre.
			PlanetFactory planetFactory = sector.skillSystem.astroFactories[this.assaults.targetAstroId];
			if (planetFactory != null)
			{
				EntityData[] entityPool = planetFactory.entityPool;
				HashSystem hashSystemStatic = planetFactory.hashSystemStatic;
				int[] hashPool = hashSystemStatic.hashPool;
				int[] bucketOffsets = hashSystemStatic.bucketOffsets;
				// Collects the hash buckets within 150 of the point assaults.target × 200.5 in the
				// target planet's frame. Each query here is followed by ClearActiveBuckets on the
				// same hash system before the next query.
				hashSystemStatic.GetBucketIdxesInArea(this.assaults.target * 200.5f, 150f);
				int activeBucketsCount = hashSystemStatic.activeBucketsCount;
				for (int i = 0; i < activeBucketsCount; i++)
				{
					// For each active bucket, num6 is its first slot in hashPool and num7 how many
					// slots it currently fills.
					int num5 = hashSystemStatic.activeBuckets[i];
					int num6 = bucketOffsets[num5];
					int num7 = hashSystemStatic.bucketCursors[num5];
					if (num7 > 0)
					{
						// Samples random slots rather than scanning. The do-while runs for num13 =
						// 0..32, so at most 33 draws per bucket, and repeated slots are possible.
						// Each draw advances the hive's shared rtseed.
						int num8 = 0;
						int num13;
						do
						{
							int num9 = RandomTable.Integer(ref hive.rtseed, num7) + num6;
							int num10 = hashPool[num9];
							if (num10 != 0)
							{
								// A hash entry packs an object type in its top 4 bits and a 28-bit
								// index below. Type 0 entries are read from entityPool, and a slot
								// counts only if its stored id still equals the index.
								int num11 = num10 >> 28;
								int num12 = num10 & 268435455;
								if (num11 == 0)
								{
									ref EntityData ptr5 = ref entityPool[num12];
									if (ptr5.id == num12)
									{
										zero = ptr5.pos;
										flag2 = true;
										break;
									}
								}
							}
							num13 = num8;
							num8 = num13 + 1;
						}
						while (num13 < 32);
					}
					// Stops scanning the remaining buckets as soon as one building has been found.
					if (flag2)
					{
						break;
					}
				}
				// Empties the active bucket list that GetBucketIdxesInArea filled, so the next
				// query on this shared hash system starts clean.
				hashSystemStatic.ClearActiveBuckets();
			}
			// With no building found, a target planet that is the local astro falls back to the
			// player's local skill target point.
			if (!flag2 && sector.skillSystem.localAstroId == targetAstroId)
			{
				flag2 = true;
				zero = sector.skillSystem.playerSkillTargetL;
			}
			if (flag2)
			{
				int num14 = 0;
				// Port pose 0 supplies the sweep muzzle: its offset is rotated by the unit's
				// rotation and added to its position, and its forward is rotated the same way.
				VectorLF3 d3 = pdesc.portPoses[num14].position;
				VectorLF3 vectorLF5 = pdesc.portPoses[num14].forward;
				VectorLF3 vectorLF6 = Maths.QRotateLF(ptr2, d3) + ptr;
				vectorLF5 = Maths.QRotateLF(ptr2, vectorLF5);
				VectorLF3 vectorLF8;
				// vectorLF8 is the sweep centre in universe space; it is checked for line of sight
				// below.
				sector.TransformFromAstro(targetAstroId, out vectorLF8, zero);
				// Fires only when the muzzle forward and the direction to the aim point have a dot
				// product above 0.984, which is within about 10 degrees, and no planet other than
				// the target itself blocks the line.
				if (vectorLF5.x * lhs.x + vectorLF5.y * lhs.y + vectorLF5.z * lhs.z > 0.984000027179718 && this.CheckVisible(hive.starData, sector, ref vectorLF8, ref vectorLF, targetAstroId))
				{
					VectorLF3 vectorLF9;
					// The muzzle is taken from the unit's astro frame to universe space and then
					// into the target astro's frame, because the sweep lives on astroId =
					// targetAstroId.
					sector.TransformFromAstro_ref(astroId, out vectorLF9, ref vectorLF6);
					VectorLF3 vectorLF10;
					sector.InverseTransformToAstro_ref(this.assaults.targetAstroId, ref vectorLF9, out vectorLF10);
					ref SpaceLaserSweep ptr6 = ref sector.skillSystem.lancerLaserSweeps.Add();
					ptr6.astroId = this.assaults.targetAstroId;
					ptr6.hitIndex = 29;
					ptr6.beginPos = vectorLF10;
					ptr6.muzzleOffset = d3;
					// The sweep runs across the centre point. Its axis is perpendicular to the
					// centre's direction but otherwise random, and it reaches 75 to either side.
					Vector3 normalized = Vector3.Cross(zero, UnityEngine.Random.insideUnitSphere).normalized;
					Vector3 endPos = zero + normalized * 75f;
					// Both ends are scaled to half a unit below the surface radius, so the beam
					// tracks along the ground. The beam starts at sweepFrom, which also serves as
					// endPos.
					ptr6.sweepFrom = (ptr6.endPos = endPos.normalized * (uRadius - 0.5f));
					Vector3 sweepTo = zero - normalized * 75f;
					ptr6.sweepTo = sweepTo.normalized * (uRadius - 0.5f);
					// Damage grows linearly with unit level. For example a base of 100 with an
					// increment of 10 gives 150 at level 5.
					ptr6.damage = pdesc.unitAttackDamage2 + pdesc.unitAttackDamageInc2 * this.level;
					ptr6.life = 150;
					ptr6.lifemax = 150;
					ptr6.damageInterval = 3;
					ptr6.caster.type = ETargetType.Enemy;
					ptr6.caster.id = this.enemyId;
					ptr6.caster.astroId = enemy.originAstroId;
					ptr6.mask = (ETargetTypeMask.Entity | ETargetTypeMask.Vegetable | ETargetTypeMask.Vein | ETargetTypeMask.Enemy | ETargetTypeMask.Craft | ETargetTypeMask.Player);
					// fire2 blocks the next sweep for unitAttackInterval2 ticks, and heat rises by
					// unitAttackHeat2 toward the overheat limit.
					this.fire2 = pdesc.unitAttackInterval2;
					this.heat += pdesc.unitAttackHeat2;
					// stateTick becomes −150, the sweep's life, which slows the unit and delays
					// OrbitTarget until the beam is over.
					this.stateTick = -ptr6.lifemax;
					if (planetFactory.defenseSystem != null)
					{
						planetFactory.defenseSystem.UnderAttack(enemy.id, enemy.originAstroId, ETargetType.Enemy);
					}
				}
			}
		}
		// A leaderless unit heads for the aim point. Its up vector is lhs × (lhs × −vectorLF2),
		// which reduces to the part of the outward direction from the target that is perpendicular
		// to the heading.
		if (this.baseEnemyId == 0)
		{
			d = vectorLF4;
			VectorLF3 vectorLF7 = VectorLF3.Cross(lhs, -vectorLF2);
			vectorLF7 = VectorLF3.Cross(lhs, vectorLF7);
			quaternion = Quaternion.LookRotation(lhs, vectorLF7);
			// Within 500 above the orbit radius, and with no sweep cooling down, the lancer hands
			// over to OrbitTarget and ends this tick.
			if ((num3 < (double)(r + 500f)) && this.stateTick >= 0)
			{
				this.stateTick = 0;
				this.behavior = EEnemyBehavior.OrbitTarget;
				return;
			}
		}
		else
		{
			// A follower steers to a slot beside its leader unit, found through enemyPool and the
			// hive's unit buffer.
			ref EnemyData ptr7 = ref sector.enemyPool[this.baseEnemyId];
			ref EnemyUnitComponent ptr8 = ref hive.units.buffer[ptr7.unitId];
			Vector3 vector3 = Maths.Right(ptr7.rot);
			Vector3 vector4 = Maths.Up(ptr7.rot);
			// baseId picks one of four corners 100 up or down and 100 right or left. baseId 1
			// gives +100 up and −100 right, 2 gives −100 up and −100 right, 3 gives −100 up and
			// +100 right, and 4 gives +100 up and +100 right.
			float d4 = (float)((this.baseId == 1 || this.baseId == 4) ? -100 : 100);
			float d5 = (float)((this.baseId == 1 || this.baseId == 2) ? -100 : 100);
			d = new Vector3((float)ptr7.pos.x - vector4.x * d4 + vector3.x * d5, (float)ptr7.pos.y - vector4.y * d4 + vector3.y * d5, (float)ptr7.pos.z - vector4.z * d4 + vector3.z * d5);
			quaternion = ptr7.rot;
			vector2 = ptr7.vel;
			// Followers enter OrbitTarget together with their leader, regardless of their own
			// altitude.
			if (ptr8.behavior == EEnemyBehavior.OrbitTarget)
			{
				this.stateTick = 0;
				this.behavior = EEnemyBehavior.OrbitTarget;
				return;
			}
		}
		// Planet avoidance runs only for a leaderless unit more than 1000 above a planet target
		// whose PlanetData has an orbitAroundPlanet.
		if ((this.baseEnemyId == 0) && (num3 > 1000.0) && ptr4.type == EAstroType.Planet)
		{
			PlanetData planetData = sector.galaxy.PlanetById(targetAstroId);
			if (planetData != null && planetData.orbitAroundPlanet != null)
			{
				int result = -1;
				double num16 = 0.0;
				double num17 = 1E+40;
				// The search picks the nearest other planet of the star that lies ahead of the
				// current velocity or within √7 radii. It must also be within its radius plus 5000
				// plus the current speed. Radii below 1 are skipped.
				Vector3 normalized2 = ptr3.normalized;
				int planetCount = hive.starData.planetCount;
				float num18 = 5000f + this.speed;
				int astroId2 = hive.starData.astroId;
				// Planet ids follow the star's astro id, so astroId+1 to astroId+planetCount
				// covers this star's planets.
				for (int j = astroId2 + 1; j <= astroId2 + planetCount; j++)
				{
					if (j != targetAstroId)
					{
						float uRadius2 = sector.galaxyAstros[j].uRadius;
						if (!((double)uRadius2 < 1.0))
						{
							float d6 = uRadius2 + num18;
							VectorLF3 lhs2 = vectorLF - sector.galaxyAstros[j].uPos;
							double num19 = lhs2.x * lhs2.x + lhs2.y * lhs2.y + lhs2.z * lhs2.z;
							// num20 is positive when the planet centre lies ahead along the
							// velocity direction; that ahead distance is later used to look
							// forward along the path.
							double num20 = -(normalized2.x * lhs2.x + normalized2.y * lhs2.y + normalized2.z * lhs2.z);
							if (num20 > 0.0 || num19 < (double)(uRadius2 * uRadius2 * 7f))
							{
								if (num19 < num17 && num19 < (double)(d6 * d6))
								{
									num16 = ((num20 < 0.0) ? 0.0 : num20);
									result = j;
									num17 = num19;
								}
							}
						}
					}
				}
				// result stays −1 when no planet qualifies, and then no avoidance or planet carry
				// is added.
				if (result > 0)
				{
					ref AstroData ptr9 = ref sector.galaxyAstros[result];
					float uRadius3 = ptr9.uRadius;
					double num21 = 1.0;
					// num22 grows with how far the planet moves per tick, (|uPosNext − uPos| −
					// 0.5) × 0.6, with a floor of 1. Its square widens the outer carry zone for
					// fast-moving planets.
					double num22 = Math.Max(num21, ((ptr9.uPosNext - ptr9.uPos).magnitude - 0.5) * 0.6);
					double num23 = 2.0;
					double num24 = Math.Sqrt(num17);
					// The carry weight runs from the outer limit (1 + 1600/R) × num22² to the
					// inner limit 1 + 250/R, both measured as (distance/R)². For R = 200 and num22
					// = 1 this is 9 down to 2.25.
					double num25 = 1.0 + 1600.0 / (double)uRadius3;
					double num26 = 1.0 + 250.0 / (double)uRadius3;
					num25 *= num22 * num22;
					VectorLF3 lhs4;
					lhs4.x = vectorLF.x - ptr9.uPos.x;
					lhs4.y = vectorLF.y - ptr9.uPos.y;
					lhs4.z = vectorLF.z - ptr9.uPos.z;
					// lhs3 is the offset from the planet to the point ahead of the unit, projected
					// forward by the ahead distance, so the push reacts to where the path is
					// heading.
					VectorLF3 lhs3 = lhs4 + (VectorLF3)normalized2 * num16;
					double num27 = lhs3.magnitude / (double)uRadius3;
					// Inside 2 radii a push away from the planet is added with strength 2 × (1 −
					// ((k−1))²), where k is distance/R. For example k = 1.5 gives 1.5.
					if (num27 < num23)
					{
						double num28 = (num27 - 1.0) / (num23 - 1.0);
						if (num28 < 0.0)
						{
							num28 = 0.0;
						}
						num28 = 1.0 - num28 * num28;
						b = (lhs3.normalized * (num28 * 2.0));
					}
					double num29 = num24 / (double)uRadius3;
					num29 *= num29;
					// For R = 200, num22 = 1 and distance 400: (9 − 4)/(9 − 2.25) ≈ 0.741. The
					// smoothstep (3 − 2t)t² then gives about 0.833.
					num29 = (num25 - num29) / (num25 - num26);
					if (num29 > 1.0)
					{
						num29 = 1.0;
					}
					else if (num29 < 0.0)
					{
						num29 = 0.0;
					}
					if (num29 > 0.0)
					{
						VectorLF3 result2;
						// Finds where the unit's current position, held fixed in the planet's
						// frame, will be next tick. The weighted difference divided by kDeltaTime
						// is the velocity needed to move with the planet.
						Maths.QInvRotateLF_refout(ref ptr9.uRot, ref lhs4, out result2);
						VectorLF3 result3;
						EnemyUnitComponent.lpos2upos_out(ref ptr9.uPosNext, ref ptr9.uRotNext, ref result2, out result3);
						num29 = (3.0 - num29 - num29) * num29 * num29;
						d2.x = (result3.x - vectorLF.x) * num29 / 0.016666666666666666;
						d2.y = (result3.y - vectorLF.y) * num29 / 0.016666666666666666;
						d2.z = (result3.z - vectorLF.z) * num29 / 0.016666666666666666;
					}
				}
			}
		}
		VectorLF3 result4;
		// The same carry is always computed for the target astro, so the unit keeps its position
		// relative to the moving target even when no planet is being avoided.
		Maths.QInvRotateLF_refout(ref ptr4.uRot, ref vectorLF2, out result4);
		VectorLF3 result5;
		EnemyUnitComponent.lpos2upos_out(ref ptr4.uPosNext, ref ptr4.uRotNext, ref result4, out result5);
		d2.x += (result5.x - vectorLF.x) / 0.016666666666666666;
		d2.y += (result5.y - vectorLF.y) / 0.016666666666666666;
		d2.z += (result5.z - vectorLF.z) / 0.016666666666666666;
		// Followers already copy the leader's velocity, which includes the carry, so only a
		// leaderless unit adds d2 to its resting velocity.
		if (this.baseEnemyId == 0)
		{
			vector2 += (Vector3)d2;
		}
		// vector5 becomes the unit direction to the destination d. At zero distance it stays zero
		// and only the avoidance push b steers.
		Vector3 vector5 = new Vector3((float)(d.x - ptr.x), (float)(d.y - ptr.y), (float)(d.z - ptr.z));
		float num30 = Mathf.Sqrt(vector5.x * vector5.x + vector5.y * vector5.y + vector5.z * vector5.z);
		if (num30 > 0f)
		{
			vector5.x /= num30;
			vector5.y /= num30;
			vector5.z /= num30;
		}
		vector5 += b;
		vector5 = vector5.normalized;
		// Followers run faster to hold formation: 2× march speed when more than 10 away from the
		// slot, 1.2× when closer.
		if (this.baseEnemyId > 0)
		{
			num2 = ((num30 > 10f) ? (num2 * 2f) : (num2 * 1.2f));
		}
		num2 *= (flag ? 0.2f : 1f);
		float magnitude = ptr3.magnitude;
		// num32 is the time in seconds to reach d at the current speed, floored at 20, minus one
		// tick. For example distance 50 at speed 20 gives 2.483.
		float num31 = (magnitude > 20f) ? magnitude : 20f;
		float num32 = num30 / num31;
		num32 -= 0.016666668f;
		if (num32 < 0f)
		{
			num32 = 0f;
		}
		float num33 = 0f;
		// Within 5 seconds of arrival the desired velocity blends toward the resting velocity
		// vector2, and at 0 it snaps to it. For 2.483 s the weight is 0.497, so about half march
		// and half rest.
		float num34 = num32 / 5f;
		if (num34 <= 0f)
		{
			// Snapping to the resting velocity means a unit that has arrived moves exactly with
			// its slot or frame and does not overshoot.
			ptr3.x = vector2.x;
			ptr3.y = vector2.y;
			ptr3.z = vector2.z;
		}
		else
		{
			Vector3 a = new Vector3(vector5.x * num2, vector5.y * num2, vector5.z * num2) + (Vector3)d2;
			if (num34 < 1f)
			{
				float d7 = 1f - num34;
				a.x = a.x * num34 + vector2.x * d7;
				a.y = a.y * num34 + vector2.y * d7;
				a.z = a.z * num34 + vector2.z * d7;
			}
			Vector3 vector6 = new Vector3(a.x - ptr3.x, a.y - ptr3.y, a.z - ptr3.z);
			num33 = Mathf.Sqrt(vector6.x * vector6.x + vector6.y * vector6.y + vector6.z * vector6.z);
			// Velocity may change by at most unitMaxMovementAcceleration × 1/60 per tick. Any
			// larger change is clipped to that length along the same direction.
			float num35 = num * 0.016666668f;
			float num36 = num33 / num35;
			if (num36 > 1f)
			{
				vector6.x /= num36;
				vector6.y /= num36;
				vector6.z /= num36;
				// num33 keeps the part of the velocity change that did not fit this tick; it
				// delays the rotation snap below.
				num33 -= num35;
			}
			else
			{
				num33 = 0f;
			}
			ptr3.x += vector6.x;
			ptr3.y += vector6.y;
			ptr3.z += vector6.z;
		}
		ptr.x += ptr3.x * 0.016666666666666666;
		ptr.y += ptr3.y * 0.016666666666666666;
		ptr.z += ptr3.z * 0.016666666666666666;
		this.speed = ptr3.magnitude;
		// num37 adds the remaining arrival time to the time still needed to finish the speed
		// change. Small values mean the unit is settled and may take the target rotation.
		float num37 = num32 + num33 / num;
		// num38 ≤ 0 (num37 ≤ 0.01) snaps the rotation, and below 1 it slerps with weight num38².
		// Otherwise the unit turns at up to 30 degrees per second, faster while 1 − num37/12 is
		// positive.
		float num38 = num37 / 0.5f - 0.02f;
		float d8 = 30f;
		float num39 = 1f - num37 / (360f / d8);
		if (num38 <= 0f)
		{
			ptr2 = quaternion;
		}
		else if (num38 < 1f)
		{
			ptr2 = Quaternion.Slerp(quaternion, ptr2, num38 * num38);
		}
		else if (num39 > 0f)
		{
			num39 += 0.3f;
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion, 0.016666668f * d8 * num39);
		}
		else if (this.speed > 0.01f)
		{
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion, 0.016666668f * d8);
		}
		VectorLF3 vectorLF11;
		// After moving, the lancer still fires its normal weapons at its top hatred target when
		// aggressive and the target is visible from its universe position.
		if ((aggressiveLevel > EAggressiveLevel.Passive) && EnemyUnitComponent.GetTargetPosition_Space(sector, this.hatred.max.target, out vectorLF11, out unitAttackRange) && this.CheckVisible(hive.starData, sector, ref vectorLF11, ref vectorLF, 0))
		{
			this.Attack_SLancer(sector, hive, ref enemy, pdesc);
		}
	}

	public void ApproachToTargetPoint_SFortress(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, PrefabDesc pdesc, EAggressiveLevel aggressiveLevel)
	{
	}

	/// <summary>
	/// Line-of-sight test from selfUPos to targetUPos against the star and each of its planets.
	/// Each sphere is shrunk by 10, the astro ignoreAstroId is skipped, and the scan stops at the
	/// first astro with a radius below 1.
	/// </summary>
	private bool CheckVisible(StarData star, SpaceSector sector, ref VectorLF3 targetUPos, ref VectorLF3 selfUPos, int ignoreAstroId = 0)
	{
		// The offset is normalized in place, so num keeps the segment length while vectorLF
		// becomes the direction.
		VectorLF3 vectorLF = targetUPos - selfUPos;
		double num = vectorLF.magnitude;
		vectorLF /= num;
		int astroId = star.astroId;
		for (int i = astroId; i <= astroId + star.planetCount; i++)
		{
			if (i != ignoreAstroId)
			{
				float uRadius = sector.galaxyAstros[i].uRadius;
				if (uRadius < 1f)
				{
					break;
				}
				uRadius -= 10f;
				VectorLF3 lhs = sector.galaxyAstros[i].uPos - selfUPos;
				double num2 = lhs.x * vectorLF.x + lhs.y * vectorLF.y + lhs.z * vectorLF.z;
				// An astro blocks when its projection t on the ray lies between the two points and
				// its squared distance from the ray, |lhs|² − t², is under the shrunk radius
				// squared. For example t = 1000, |lhs|² − t² = 150² and radius 200 (190 after
				// shrinking) blocks.
				if (num2 < num && num2 >= 0.0 && lhs.x * lhs.x + lhs.y * lhs.y + lhs.z * lhs.z - num2 * num2 < (double)(uRadius * uRadius))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Idle drift. A space unit coasts with 0.2% velocity loss per tick. A ground unit keeps its
	/// distance from the planet centre and loses 0.04% per tick. Hatred then takes priority over
	/// queued assaults when choosing the next state.
	/// </summary>
	public void RunBehavior_None(ref EnemyData enemy)
	{
		if (enemy.isSpace)
		{
			enemy.pos.x += enemy.vel.x * 0.016666666666666666;
			enemy.pos.y += enemy.vel.y * 0.016666666666666666;
			enemy.pos.z += enemy.vel.z * 0.016666666666666666;
			enemy.vel.x *= 0.998f;
			enemy.vel.y *= 0.998f;
			enemy.vel.z *= 0.998f;
		}
		else
		{
			// The radius is captured before moving so the unit can be pushed back onto the same
			// sphere afterwards; the straight-line step would otherwise lift it off the surface.
			double magnitude = enemy.pos.magnitude;
			enemy.pos.x += enemy.vel.x * 0.016666666666666666;
			enemy.pos.y += enemy.vel.y * 0.016666666666666666;
			enemy.pos.z += enemy.vel.z * 0.016666666666666666;
			enemy.pos = enemy.pos.normalized * magnitude;
			enemy.vel.x *= 0.9996f;
			enemy.vel.y *= 0.9996f;
			enemy.vel.z *= 0.9996f;
		}
		this.anim = 0f;
		this.steering = 0f;
		this.speed = enemy.vel.magnitude;
		// Any hatred target ends idling at once; the queued assaults are looked at only when
		// hatred is empty.
		if (this.hatred.max.target > 0)
		{
			this.behavior = EEnemyBehavior.Engage;
			return;
		}
		if (this.assaults.count > 0)
		{
			this.stateTick = 0;
			this.behavior = EEnemyBehavior.SeekTarget;
			// isAssaultingUnit is set together with SeekTarget and cleared again when a unit
			// settles into KeepForm.
			enemy.isAssaultingUnit = true;
		}
	}

	/// <summary>
	/// Launch phase: while stateTick is positive the unit coasts and counts down, gaining speed in
	/// a way that depends on protoId. When the count runs out it resets and starts SeekForm on the
	/// same tick.
	/// </summary>
	public void RunBehavior_Initial(ref EnemyData enemy)
	{
		this.speed = enemy.vel.magnitude;
		if (this.stateTick > 0)
		{
			enemy.pos.x += enemy.vel.x * 0.016666666666666666;
			enemy.pos.y += enemy.vel.y * 0.016666666666666666;
			enemy.pos.z += enemy.vel.z * 0.016666666666666666;
			this.stateTick--;
			if (this.protoId == 8128)
			{
				// vel × (0.1/speed) is a vector of length 0.1 along the current motion, so 8128
				// speeds up by 0.1 per tick. 8113 and 8112 use 0.24 per tick.
				enemy.vel += enemy.vel * (0.1f / this.speed);
			}
			else if (this.protoId == 8130)
			{
				// 8130 is pushed outward along its position direction by 0.13 per tick instead of
				// along its motion.
				enemy.vel += (Vector3)enemy.pos.normalized * 0.13f;
			}
			else if (this.protoId == 8113)
			{
				enemy.vel += enemy.vel * (0.24f / this.speed);
			}
			else if (this.protoId == 8112)
			{
				enemy.vel += enemy.vel * (0.24f / this.speed);
			}
		}
		else
		{
			this.stateTick = 0;
			this.behavior = EEnemyBehavior.SeekForm;
		}
		this.anim = 0f;
		this.steering = 0f;
	}

	/// <summary>
	/// Holds the formation slot. enemy.Formation writes the slot pose straight into enemy.pos, rot
	/// and vel; ground units also pass their base enemy. The checks afterwards decide whether to
	/// leave the formation.
	/// </summary>
	public void RunBehavior_KeepForm(int formTick, EnemyData[] enemyPool, DFGBaseComponent[] bases, float altitude, ref EnemyData enemy)
	{
		if (enemy.isSpace)
		{
			enemy.Formation(formTick, altitude, ref enemy.pos, ref enemy.rot, ref enemy.vel);
		}
		else
		{
			enemy.Formation(formTick, ref enemyPool[this.baseEnemyId], altitude, ref enemy.pos, ref enemy.rot, ref enemy.vel);
		}
		this.anim = 0f;
		this.steering = 0f;
		this.speed = enemy.vel.magnitude;
		// stateTick counts down and is floored at 0. It only matters to states that are entered
		// later, which each reset it.
		this.stateTick--;
		if (this.stateTick < 0)
		{
			this.stateTick = 0;
		}
		// Hatred beats assaults. Either exit resets stateTick so the next state starts its own
		// timing from 0.
		if (this.hatred.max.target > 0)
		{
			this.stateTick = 0;
			this.behavior = EEnemyBehavior.Engage;
		}
		else if (this.assaults.count > 0)
		{
			this.stateTick = 0;
			this.behavior = EEnemyBehavior.SeekTarget;
			enemy.isAssaultingUnit = true;
		}
		// A unit with protoId 8130 that is not leaving for an assault switches to Defense when its
		// owning base has incoming skills queued. It clears blockSkill so Defense picks a fresh
		// one.
		if (this.protoId == 8130 && this.behavior != EEnemyBehavior.SeekTarget && enemy.owner > 0)
		{
			DFGBaseComponent dfgbaseComponent = bases[(int)enemy.owner];
			if (dfgbaseComponent != null && dfgbaseComponent.id == enemy.owner && dfgbaseComponent.incomingSkillsCursor > 0)
			{
				this.stateTick = 0;
				this.behavior = EEnemyBehavior.Defense;
				this.ClearBlockSkill();
			}
		}
	}

	/// <summary>
	/// Hands threat the unit carried back to its owning ground base's evolve.threat. The carry is
	/// zeroed first, so a second call adds nothing. If the owner slot does not hold a matching
	/// base, the carried amount is dropped.
	/// </summary>
	public void ReclaimThreatCarry(EnemyDFGroundSystem system)
	{
		int threatCarry = this.assaults.threatCarry;
		if (threatCarry > 0)
		{
			this.assaults.threatCarry = 0;
			int owner = system.factory.enemyPool[this.enemyId].owner;
			DFGBaseComponent dfgbaseComponent = system.bases.buffer[owner];
			if (owner > 0 && dfgbaseComponent != null && dfgbaseComponent.id == owner)
			{
				dfgbaseComponent.evolve.threat += threatCarry;
			}
		}
	}

	/// <summary>
	/// Space variant: the carried threat goes to the hive's evolve.threat, again zeroing the carry
	/// before adding so the amount is counted once.
	/// </summary>
	public void ReclaimThreatCarry(EnemyDFHiveSystem system)
	{
		int threatCarry = this.assaults.threatCarry;
		if (threatCarry > 0)
		{
			this.assaults.threatCarry = 0;
			system.evolve.threat += threatCarry;
		}
	}

	private void ClearBlockSkill()
	{
		this.blockSkill = default(SKILLID);
	}

	/// <summary>
	/// Clears the block skill only when both id and type match, so a notice about some other skill
	/// leaves the one being intercepted in place.
	/// </summary>
	public void ClearBlockSkill(int skillId, ESkillType skillType)
	{
		if (skillId == this.blockSkill.id && skillType == this.blockSkill.type)
		{
			this.blockSkill = default(SKILLID);
		}
	}

	/// <summary>
	/// Spreads this unit's top hatred entry. If the unit is inside its owning base's sensor range,
	/// the base gets it instead of the neighbours. Otherwise, when call_near is set, nearby dynamic
	/// enemy units within 16 get a share that shrinks with distance.
	/// </summary>
	public void BroadcastHatred(PlanetFactory factory, EnemyUnitComponent[] units, ref EnemyData enemy, bool call_near, int max_hatred_sense, int max_hatred_base)
	{
		EnemyData[] enemyPool = factory.enemyPool;
		Vector3 vector = enemy.pos;
		float num = vector.x;
		float num2 = vector.y;
		float num3 = vector.z;
		if (enemy.owner > 0)
		{
			DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases.buffer[(int)enemy.owner];
			// Compares squared distances, so the 0.8 factor corresponds to about 89% of the sensor
			// radius. Inside that the base takes 10× the hatred value and the neighbours are not
			// called; anywhere in range the base is asked to turbo.
			if (dfgbaseComponent != null && dfgbaseComponent.id == enemy.owner)
			{
				int num4 = dfgbaseComponent.enemyId;
				double num5 = (double)(enemyPool[num4].pos.x - vector.x);
				double num6 = (double)(enemyPool[num4].pos.y - vector.y);
				double num7 = (double)(enemyPool[num4].pos.z - vector.z);
				double num8 = num5 * num5 + num6 * num6 + num7 * num7;
				double num9 = (double)(dfgbaseComponent.currentSensorRange * dfgbaseComponent.currentSensorRange);
				if (num8 < num9)
				{
					if (num8 < num9 * 0.8)
					{
						dfgbaseComponent.hatred.HateTarget(this.hatred.max.targetType, this.hatred.max.objectId, this.hatred.max.value * 10, max_hatred_base, EHatredOperation.Add);
						call_near = false;
					}
					dfgbaseComponent.TrySetTurbo(20);
				}
			}
		}
		if (call_near)
		{
			// The neighbour share starts at (max value − 40)/4. For example a top value of 200
			// gives 40.
			int num10 = (this.hatred.max.value - 40) / 4;
			HashSystem hashSystemDynamic = factory.hashSystemDynamic;
			int[] hashPool = hashSystemDynamic.hashPool;
			int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
			// Hash query of radius 16 around the unit on the planet's dynamic hash. It is cleared
			// after the loop.
			hashSystemDynamic.GetBucketIdxesInArea(vector, 16f);
			int activeBucketsCount = hashSystemDynamic.activeBucketsCount;
			for (int i = 0; i < activeBucketsCount; i++)
			{
				int num11 = hashSystemDynamic.activeBuckets[i];
				int num12 = bucketOffsets[num11];
				int num13 = hashSystemDynamic.bucketCursors[num11];
				for (int j = 0; j < num13; j++)
				{
					int num14 = num12 + j;
					int num15 = hashPool[num14];
					if (num15 != 0)
					{
						int num16 = num15 >> 28;
						int num17 = num15 & 268435455;
						// Type 4 entries are read from enemyPool. The slot must be live, dynamic
						// and linked to a unit whose id matches, or it is skipped.
						if (num16 == 4 && num17 != 0)
						{
							ref EnemyData ptr = ref enemyPool[num17];
							if (ptr.id == num17 && ptr.dynamic && ptr.unitId != 0)
							{
								ref EnemyUnitComponent ptr2 = ref units[ptr.unitId];
								if (ptr2.id == ptr.unitId)
								{
									float num18 = (float)ptr.pos.x - num;
									float num19 = (float)ptr.pos.y - num2;
									float num20 = (float)ptr.pos.z - num3;
									float num21 = num18 * num18 + num19 * num19 + num20 * num20;
									// Each neighbour gets num10 minus squared distance/10, and
									// only when closer than 16 and above 10. A neighbour 10 away
									// with num10 = 40 gets 40 − 10 = 30.
									int num22 = num10 - (int)(num21 / 10f);
									if (num21 < 256f && num22 > 10)
									{
										ptr2.hatred.HateTarget(this.hatred.max.targetType, this.hatred.max.objectId, num22, max_hatred_sense, EHatredOperation.Add);
									}
								}
							}
						}
					}
				}
			}
			hashSystemDynamic.ClearActiveBuckets();
		}
	}

	/// <summary>
	/// Plain one-tick position integration with no damping, steering or state change.
	/// </summary>
	public void UpdatePositionSimple(ref EnemyData enemy)
	{
		ref VectorLF3 ptr = ref enemy.pos;
		ref Vector3 ptr2 = ref enemy.vel;
		ptr.x += ptr2.x * 0.016666666666666666;
		ptr.y += ptr2.y * 0.016666666666666666;
		ptr.z += ptr2.z * 0.016666666666666666;
	}

	/// <summary>
	/// Per-tick weapon cooling. The three cooldowns count down to 0. Heat moves toward 0 by
	/// unitColdSpeed + level × unitColdSpeedInc. Attacks elsewhere require heat ≥ 0, so negative
	/// heat acts as an overheat lockout.
	/// </summary>
	public void UpdateFireCondition(PrefabDesc pdesc)
	{
		if (this.fire0 > 0)
		{
			this.fire0--;
		}
		if (this.fire1 > 0)
		{
			this.fire1--;
		}
		if (this.fire2 > 0)
		{
			this.fire2--;
		}
		int num = pdesc.unitColdSpeed + this.level * pdesc.unitColdSpeedInc;
		// Crossing 3600 flips heat negative, and the lockout lasts until it climbs back. For
		// example with a cool rate of 20, heat 3610 becomes −3610 and then −3590 this tick, about
		// 180 ticks to clear.
		if (this.heat > 3600)
		{
			this.heat = -this.heat;
		}
		if (this.heat > num)
		{
			this.heat -= num;
			return;
		}
		if (this.heat < -num)
		{
			this.heat += num;
			return;
		}
		// Heat within ±cool rate of 0 snaps to 0 instead of overshooting to the other sign.
		this.heat = 0;
	}

	/// <summary>
	/// Ground interception for units of an owning base. The unit picks one of the base's incoming
	/// skills, reads where that projectile is and where its target is, and acts by distance. Within
	/// 15 it takes the hit by retargeting the shot onto itself and stopping at the midpoint. Within
	/// 65 it rushes toward that midpoint. Farther out it coasts. After 30 ticks without contact it
	/// clears the skill and heads back to its formation slot.
	/// </summary>
	public void RunBehavior_Defense_Ground(int formTick, SkillSystem skillSystem, EnemyData[] enemyPool, DFGBaseComponent[] bases, float altitude, ref EnemyData enemy)
	{
		VectorLF3 vectorLF = new VectorLF3(0.0, 0.0, 0.0);
		Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 vel = new Vector3(0f, 0f, 0f);
		PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
		// Speed factor 0.8 + 0.02 × level, capped at 1, so level 5 runs at 90% and level 10 or
		// above at full unitMaxMovementSpeed.
		float num = (float)this.level * 0.02f + 0.8f;
		if (num > 1f)
		{
			num = 1f;
		}
		float num2 = pdesc.unitMaxMovementSpeed * num;
		float unitMaxMovementAcceleration = pdesc.unitMaxMovementAcceleration;
		// A base slot whose id does not match the owner is treated as no base, which sends the
		// unit straight back to SeekForm.
		DFGBaseComponent dfgbaseComponent = null;
		if (enemy.owner > 0)
		{
			dfgbaseComponent = bases[(int)enemy.owner];
			if (dfgbaseComponent != null && dfgbaseComponent.id != enemy.owner)
			{
				dfgbaseComponent = null;
			}
		}
		bool flag = false;
		if (dfgbaseComponent != null)
		{
			int num3 = -1;
			// A new skill is picked only when none is held. With more than one queued, the pick is
			// random from a copy of formTick, so every unit picking with the same formTick and
			// count draws the same index.
			if (this.blockSkill.id == 0)
			{
				int incomingSkillsCursor = dfgbaseComponent.incomingSkillsCursor;
				if (incomingSkillsCursor > 1)
				{
					int seed = formTick;
					num3 = RandomTable.Integer(ref seed, incomingSkillsCursor);
				}
				else if (incomingSkillsCursor == 1)
				{
					num3 = 0;
				}
				if (num3 >= 0)
				{
					SKILLID blockSkill = dfgbaseComponent.incomingSkills[num3];
					this.blockSkill = blockSkill;
				}
			}
			// blockSkill may have been held from an earlier tick. Then num3 stays −1 and the
			// base's list is not touched again.
			if (this.blockSkill.id > 0)
			{
				int id = this.blockSkill.id;
				ESkillType type = this.blockSkill.type;
				VectorLF3 lhs = default(VectorLF3);
				VectorLF3 b = default(VectorLF3);
				VectorLF3 b2 = default(VectorLF3);
				// lhs becomes the projectile position in the unit's planet frame and b the
				// position of its current enemy target. Universe-space projectiles are converted
				// with InverseTransformToAstro_ref. Types not listed leave both at zero.
				switch (type)
				{
				case ESkillType.MechaLocalGaussProjectiles:
				{
					ref LocalGeneralProjectile ptr = ref skillSystem.mechaLocalGaussProjectiles.buffer[id];
					lhs = ptr.pos;
					b = enemyPool[ptr.target.id].pos;
					break;
				}
				case ESkillType.FighterPlasmas:
				{
					ref LocalGeneralProjectile ptr2 = ref skillSystem.fighterPlasmas.buffer[id];
					lhs = ptr2.pos;
					b = enemyPool[ptr2.target.id].pos;
					break;
				}
				case ESkillType.FighterShieldPlasmas:
				{
					ref LocalGeneralProjectile ptr3 = ref skillSystem.fighterShieldPlasmas.buffer[id];
					lhs = ptr3.pos;
					b = enemyPool[ptr3.target.id].pos;
					break;
				}
				case ESkillType.TurretGaussProjectiles:
				{
					ref LocalGeneralProjectile ptr4 = ref skillSystem.turretGaussProjectiles.buffer[id];
					lhs = ptr4.pos;
					b = enemyPool[ptr4.target.id].pos;
					break;
				}
				case ESkillType.MechaPlasmas:
				{
					ref GeneralProjectile ptr5 = ref skillSystem.mechaPlasmas.buffer[id];
					b2 = ptr5.uPos;
					skillSystem.sector.InverseTransformToAstro_ref(enemy.originAstroId, ref b2, out lhs);
					b = enemyPool[ptr5.target.id].pos;
					break;
				}
				case ESkillType.TurretMissiles:
				{
					ref GeneralMissile ptr6 = ref skillSystem.turretMissiles.buffer[id];
					b2 = ptr6.uPos;
					skillSystem.sector.InverseTransformToAstro_ref(enemy.originAstroId, ref b2, out lhs);
					b = enemyPool[ptr6.target.id].pos;
					break;
				}
				case ESkillType.MechaMissiles:
				{
					ref GeneralMissile ptr7 = ref skillSystem.mechaMissiles.buffer[id];
					b2 = ptr7.uPos;
					skillSystem.sector.InverseTransformToAstro_ref(enemy.originAstroId, ref b2, out lhs);
					b = enemyPool[ptr7.target.id].pos;
					break;
				}
				}
				VectorLF3 lhs2 = lhs - enemy.pos;
				double num4 = lhs2.sqrMagnitude;
				// 225 and 4225 are squared distances, 15 and 65. Removal from the base's incoming
				// list happens only on the tick the skill was picked here.
				if (num4 <= 225.0)
				{
					if (num3 >= 0)
					{
						dfgbaseComponent.RemoveIncomingSkill(num3);
					}
					flag = true;
					bool flag2 = false;
					SkillTargetLocal target;
					target.id = enemy.id;
					target.type = ETargetType.Enemy;
					SkillTarget target2;
					target2.id = target.id;
					target2.type = target.type;
					target2.astroId = enemy.originAstroId;
					// Retargets the projectile onto this unit. HandleRemoving runs before the
					// target changes, then this unit's combat stat records the damage as incoming
					// hp loss and its id is stored on the projectile. If it already targets this
					// unit, flag2 just holds position.
					switch (type)
					{
					case ESkillType.MechaLocalGaussProjectiles:
					{
						ref LocalGeneralProjectile ptr8 = ref skillSystem.mechaLocalGaussProjectiles.buffer[id];
						if (ptr8.target.id != target.id)
						{
							ptr8.HandleRemoving(skillSystem);
							ptr8.target = target;
							ref CombatStat combatStat = ref skillSystem.GetCombatStat(target2);
							combatStat.hpIncoming -= ptr8.damage;
							ptr8.targetCombatStatId = combatStat.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					case ESkillType.FighterPlasmas:
					{
						ref LocalGeneralProjectile ptr9 = ref skillSystem.fighterPlasmas.buffer[id];
						if (ptr9.target.id != target.id)
						{
							ptr9.HandleRemoving(skillSystem);
							ptr9.target = target;
							ref CombatStat combatStat2 = ref skillSystem.GetCombatStat(target2);
							combatStat2.hpIncoming -= ptr9.damage;
							ptr9.targetCombatStatId = combatStat2.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					case ESkillType.FighterShieldPlasmas:
					{
						ref LocalGeneralProjectile ptr10 = ref skillSystem.fighterShieldPlasmas.buffer[id];
						if (ptr10.target.id != target.id)
						{
							ptr10.HandleRemoving(skillSystem);
							ptr10.target = target;
							ref CombatStat combatStat3 = ref skillSystem.GetCombatStat(target2);
							combatStat3.hpIncoming -= ptr10.damage;
							ptr10.targetCombatStatId = combatStat3.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					case ESkillType.TurretGaussProjectiles:
					{
						ref LocalGeneralProjectile ptr11 = ref skillSystem.turretGaussProjectiles.buffer[id];
						if (ptr11.target.id != target.id)
						{
							ptr11.HandleRemoving(skillSystem);
							ptr11.target = target;
							ref CombatStat combatStat4 = ref skillSystem.GetCombatStat(target2);
							combatStat4.hpIncoming -= ptr11.damage;
							ptr11.targetCombatStatId = combatStat4.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					case ESkillType.MechaPlasmas:
					{
						ref GeneralProjectile ptr12 = ref skillSystem.mechaPlasmas.buffer[id];
						if (ptr12.target.id != target.id)
						{
							ptr12.HandleRemoving(skillSystem);
							ptr12.target = target2;
							ref CombatStat combatStat5 = ref skillSystem.GetCombatStat(target2);
							combatStat5.hpIncoming -= ptr12.damage;
							ptr12.targetCombatStatId = combatStat5.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					case ESkillType.TurretMissiles:
					{
						ref GeneralMissile ptr13 = ref skillSystem.turretMissiles.buffer[id];
						if (ptr13.target.id != target.id)
						{
							ptr13.HandleRemoving(skillSystem);
							ptr13.target = target2;
							ref CombatStat combatStat6 = ref skillSystem.GetCombatStat(target2);
							combatStat6.hpIncoming -= ptr13.damage;
							ptr13.targetCombatStatId = combatStat6.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					case ESkillType.MechaMissiles:
					{
						ref GeneralMissile ptr14 = ref skillSystem.mechaMissiles.buffer[id];
						if (ptr14.target.id != target.id)
						{
							ptr14.HandleRemoving(skillSystem);
							ptr14.target = target2;
							ref CombatStat combatStat7 = ref skillSystem.GetCombatStat(target2);
							combatStat7.hpIncoming -= ptr14.damage;
							ptr14.targetCombatStatId = combatStat7.id;
						}
						else
						{
							flag2 = true;
						}
						break;
					}
					}
					// Already targeted: stay where it is. Otherwise move to the midpoint between
					// the projectile and the target it was heading for, with zero velocity.
					if (flag2)
					{
						vectorLF = enemy.pos;
						quaternion = enemy.rot;
						vel = new Vector3(0f, 0f, 0f);
					}
					else
					{
						vectorLF = b + (lhs - b) * 0.5;
						Vector3 forward = vectorLF - enemy.pos;
						quaternion = Quaternion.LookRotation(enemy.pos, forward);
						vel = new Vector3(0f, 0f, 0f);
					}
					// Every contact refreshes the timer to 30. Counting down starts on this tick,
					// so Defense ends 30 ticks after the last contact.
					this.stateTick = 30;
				}
				else if (num4 <= 4225.0)
				{
					// In the middle band the skill is also removed from the base's list. The unit
					// chases the midpoint at full speed without retargeting the projectile yet.
					if (num3 >= 0)
					{
						dfgbaseComponent.RemoveIncomingSkill(num3);
					}
					vectorLF = b + (lhs - b) * 0.5;
					Vector3 vector = vectorLF - enemy.pos;
					quaternion = Quaternion.LookRotation(vector, enemy.pos);
					vel = vector.normalized * num2;
					this.stateTick = 30;
				}
				else
				{
					// Out of reach: keep coasting along the current velocity, using the predicted
					// next position as the destination.
					vectorLF = enemy.pos + (VectorLF3)enemy.vel * 0.016666666666666666;
					quaternion = enemy.rot;
					vel = enemy.vel;
				}
			}
			else
			{
				vectorLF = enemy.pos + (VectorLF3)enemy.vel * 0.016666666666666666;
				quaternion = enemy.rot;
				vel = enemy.vel;
			}
		}
		else
		{
			// With no valid base the timer drops to 0, so the check below switches to SeekForm on
			// the same tick.
			this.stateTick = 0;
		}
		this.stateTick--;
		if (this.stateTick < 0)
		{
			this.stateTick = 0;
		}
		// When the timer runs out, the formation slot overwrites the destination, rotation and
		// velocity, so the steering below already heads home on this tick.
		if (this.stateTick == 0)
		{
			this.ClearBlockSkill();
			this.behavior = EEnemyBehavior.SeekForm;
			enemy.Formation(formTick, ref enemyPool[this.baseEnemyId], altitude, ref vectorLF, ref quaternion, ref vel);
		}
		// Unless intercepting, the unit steers toward vectorLF with the same surface steering as
		// RunBehavior_SeekForm_Ground, but without its state changes.
		if (!flag)
		{
			ref VectorLF3 ptr15 = ref enemy.pos;
			ref Quaternion ptr16 = ref enemy.rot;
			ref Vector3 ptr17 = ref enemy.vel;
			Vector3 a;
			Vector3 a2;
			Maths.ForwardRight(ptr16, out a, out a2);
			Vector3 a3 = new Vector3((float)(vectorLF.x - ptr15.x), (float)(vectorLF.y - ptr15.y), (float)(vectorLF.z - ptr15.z));
			float num5 = Mathf.Sqrt(a3.x * a3.x + a3.y * a3.y + a3.z * a3.z);
			float magnitude = ptr17.magnitude;
			// num7 is the arrival time at current speed, floored at 2, minus one tick. The aim
			// point is pulled back along the slot velocity by up to 0.3 s so the unit merges into
			// a moving slot from behind.
			float num6 = (magnitude > 2f) ? magnitude : 2f;
			float num7 = num5 / num6;
			num7 -= 0.016666668f;
			if (num7 < 0f)
			{
				num7 = 0f;
			}
			float d = (num7 > 1f) ? 1f : num7;
			d *= 0.3f;
			Vector3 vector2 = new Vector3((float)vectorLF.x - vel.x * d, (float)vectorLF.y - vel.y * d, (float)vectorLF.z - vel.z * d);
			Vector3 vector3 = new Vector3(vector2.x - (float)ptr15.x, vector2.y - (float)ptr15.y, vector2.z - (float)ptr15.z);
			float num8 = Mathf.Sqrt(vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z);
			if (num8 > 0f)
			{
				vector3.x /= num8;
				vector3.y /= num8;
				vector3.z /= num8;
			}
			// Acceleration is divided by clamp(num7, 2, 6)/2. For example num7 = 4 halves it, and
			// the divisor never exceeds 3, so a far-away unit turns more gently.
			float num9 = (num7 > 2f) ? ((num7 > 6f) ? 6f : num7) : 2f;
			num9 /= 2f;
			unitMaxMovementAcceleration /= num9;
			float num10 = 0f;
			// Within half a second of arrival the desired velocity blends toward the slot
			// velocity, and it snaps at num11 ≤ 0.
			float num11 = num7 / 0.5f - 0.02f;
			if (num11 <= 0f)
			{
				ptr17.x = vel.x;
				ptr17.y = vel.y;
				ptr17.z = vel.z;
			}
			else
			{
				Vector3 a4 = new Vector3(vector3.x * num2, vector3.y * num2, vector3.z * num2);
				if (num11 < 1f)
				{
					float d2 = 1f - num11;
					a4.x = a4.x * num11 + vel.x * d2;
					a4.y = a4.y * num11 + vel.y * d2;
					a4.z = a4.z * num11 + vel.z * d2;
				}
				Vector3 vector4 = new Vector3(a4.x - ptr17.x, a4.y - ptr17.y, a4.z - ptr17.z);
				num10 = Mathf.Sqrt(vector4.x * vector4.x + vector4.y * vector4.y + vector4.z * vector4.z);
				float num12 = num10 / (unitMaxMovementAcceleration * 0.016666668f);
				if (num12 > 1f)
				{
					vector4.x /= num12;
					vector4.y /= num12;
					vector4.z /= num12;
				}
				ptr17.x += vector4.x;
				ptr17.y += vector4.y;
				ptr17.z += vector4.z;
				// Radial correction: when the radial velocity points against the needed change of
				// height (squared radius of aim minus squared radius of unit), it is removed.
				// Removal is full beyond 17 from the aim point and ramps with ((d − 2)/15)²
				// between 2 and 17.
				float num13 = (num8 - 2f) / 15f;
				if (num13 > 0f)
				{
					float num14 = (float)(ptr15.x * ptr15.x + ptr15.y * ptr15.y + ptr15.z * ptr15.z);
					float num15 = vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z - num14;
					float num16 = Mathf.Sqrt(num14);
					Vector3 vector5 = new Vector3((float)ptr15.x / num16, (float)ptr15.y / num16, (float)ptr15.z / num16);
					float num17 = ptr17.x * vector5.x + ptr17.y * vector5.y + ptr17.z * vector5.z;
					if (num17 * num15 < 0f)
					{
						if (num13 >= 1f)
						{
							ptr17.x -= vector5.x * num17;
							ptr17.y -= vector5.y * num17;
							ptr17.z -= vector5.z * num17;
						}
						else
						{
							num13 *= num13;
							num17 *= num13;
							ptr17.x -= vector5.x * num17;
							ptr17.y -= vector5.y * num17;
							ptr17.z -= vector5.z * num17;
						}
					}
				}
			}
			ptr15.x += ptr17.x * 0.016666666666666666;
			ptr15.y += ptr17.y * 0.016666666666666666;
			ptr15.z += ptr17.z * 0.016666666666666666;
			// num18 combines arrival time and remaining speed change. Below 0.04/0.15 the position
			// snaps onto the destination, and below about 0.16 it is lerped toward it.
			float num18 = num7 + num10 / unitMaxMovementAcceleration;
			float num19 = num18 / 0.15f - 0.04f;
			if (num19 < 1f)
			{
				if (num19 <= 0f)
				{
					ptr15.x = vectorLF.x;
					ptr15.y = vectorLF.y;
					ptr15.z = vectorLF.z;
				}
				else
				{
					float d3 = 1f - num19;
					ptr15.x = ptr15.x * num19 + vectorLF.x * d3;
					ptr15.y = ptr15.y * num19 + vectorLF.y * d3;
					ptr15.z = ptr15.z * num19 + vectorLF.z * d3;
				}
			}
			// Rotation snaps to the destination rotation when settled. Otherwise it slerps 10%
			// toward the direction of motion with the planet outward as up, then blends back
			// toward the destination rotation with weight num20² while num20 < 1.
			float num20 = num18 / 0.65f - 0.04f;
			if (num20 <= 0f)
			{
				ptr16 = quaternion;
			}
			else
			{
				if (ptr17.x * ptr17.x + ptr17.y * ptr17.y + ptr17.z * ptr17.z > 0.01f)
				{
					Quaternion quaternion2 = Quaternion.LookRotation(ptr17, ptr15);
					ptr16 = Quaternion.Slerp(ptr16, quaternion2, 0.1f);
				}
				if (num20 < 1f)
				{
					ptr16 = Quaternion.Slerp(quaternion, ptr16, num20 * num20);
				}
			}
			this.anim = 0f;
			// steering is the sideways part of this tick's change of forward, measured along the
			// previous right vector; positive means a turn to the right.
			this.steering = Vector3.Dot(Maths.Forward(ptr16) - a, a2);
			this.speed = magnitude;
			return;
		}
		// While intercepting, the unit is placed exactly on the chosen point with the chosen
		// rotation and zero velocity.
		enemy.pos = vectorLF;
		enemy.rot = quaternion;
		enemy.vel = vel;
		this.anim = 0f;
		this.steering = 0f;
		this.speed = 0f;
	}

	public void RunBehavior_Defense_Space(SpaceSector sector, ref EnemyData enemy)
	{
	}

	/// <summary>
	/// Ground engage dispatch. An empty hatred maximum falls back to EmptyHatred. protoId 8128,
	/// 8129 and 8130 run the raider, ranger and guardian engage, and any other protoId does nothing
	/// this tick.
	/// </summary>
	public void RunBehavior_Engage_Ground(PlanetFactory factory, ref EnemyData enemy)
	{
		if (this.hatred.max.target == 0)
		{
			this.RunBehavior_Engage_EmptyHatred(ref enemy);
			return;
		}
		int num = this.protoId;
		if (num != 8128)
		{
			if (num != 8129)
			{
				if (num != 8130)
				{
					return;
				}
				this.RunBehavior_Engage_GGuardian(factory, ref enemy);
			}
			else
			{
				this.RunBehavior_Engage_GRanger(factory, ref enemy);
			}
		}
		else
		{
			this.RunBehavior_Engage_GRaider(factory, ref enemy);
		}
	}

	/// <summary>
	/// Space engage dispatch. An empty hatred maximum falls back to EmptyHatred. protoId 8111, 8112
	/// and 8113 run the fortress, humpback and lancer engage, and any other protoId does nothing.
	/// </summary>
	public void RunBehavior_Engage_Space(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy)
	{
		if (this.hatred.max.target == 0)
		{
			this.RunBehavior_Engage_EmptyHatred(ref enemy);
			return;
		}
		int num = this.protoId;
		if (num != 8111)
		{
			if (num != 8112)
			{
				if (num != 8113)
				{
					return;
				}
				this.RunBehavior_Engage_SLancer(sector, hive, ref enemy);
			}
			else
			{
				this.RunBehavior_Engage_SHumpback(sector, hive, ref enemy);
			}
		}
		else
		{
			this.RunBehavior_Engage_SFortress(sector, ref enemy);
		}
	}

	/// <summary>
	/// Used whenever an engaged unit has no reachable target. It clears the hatred maximum, coasts
	/// one tick, and resumes queued assaults through SeekTarget, or else returns to SeekForm.
	/// </summary>
	public void RunBehavior_Engage_EmptyHatred(ref EnemyData enemy)
	{
		this.hatred.ClearMax();
		ref VectorLF3 ptr = ref enemy.pos;
		ref Vector3 ptr2 = ref enemy.vel;
		ptr.x += ptr2.x * 0.016666666666666666;
		ptr.y += ptr2.y * 0.016666666666666666;
		ptr.z += ptr2.z * 0.016666666666666666;
		this.anim = 0f;
		this.steering = 0f;
		this.speed = ptr2.magnitude;
		if (this.assaults.count > 0)
		{
			this.stateTick = 0;
			this.behavior = EEnemyBehavior.SeekTarget;
			enemy.isAssaultingUnit = true;
			return;
		}
		this.behavior = EEnemyBehavior.SeekForm;
	}

	/// <summary>
	/// Ground guardian engage: flies toward the hatred target at a chosen height above it, with
	/// acceleration softened by distance. It fires a slow plasma shot when in range, cooled down
	/// and not overheated. Without a target position it falls back to EmptyHatred.
	/// </summary>
	public void RunBehavior_Engage_GGuardian(PlanetFactory factory, ref EnemyData enemy)
	{
		Vector3 vector;
		float num;
		if (this.GetTargetPosition_Ground(factory, this.hatred.max.target, out vector, out num))
		{
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			float unitMaxMovementSpeed = pdesc.unitMaxMovementSpeed;
			float num2 = pdesc.unitMaxMovementAcceleration;
			ref VectorLF3 ptr = ref enemy.pos;
			ref Quaternion ptr2 = ref enemy.rot;
			ref Vector3 ptr3 = ref enemy.vel;
			float num3 = vector.x - (float)ptr.x;
			float num4 = vector.y - (float)ptr.y;
			float num5 = vector.z - (float)ptr.z;
			float num6 = (float)(ptr.x * ptr.x + ptr.y * ptr.y + ptr.z * ptr.z);
			float num7 = vector.x * vector.x + vector.y * vector.y + vector.z * vector.z;
			float num8 = Mathf.Sqrt(num6);
			// (|t|² − |p|²)/(2|p|) approximates how much higher the target is than the unit. It is
			// clamped so the unit's aimed radius stays between 228 and 255; for example at radius
			// 220 the climb is clamped to the range 8..35.
			float num9 = (num7 - num6) / (num8 * 2f);
			if (num8 + num9 > 255f)
			{
				num9 = 255f - num8;
			}
			else if (num8 + num9 < 228f)
			{
				num9 = 228f - num8;
			}
			float num10 = (float)ptr.x / num8;
			float num11 = (float)ptr.y / num8;
			float num12 = (float)ptr.z / num8;
			// num13 is the radial part of the offset minus the desired climb/1.2. Removing it
			// leaves the horizontal offset plus that climb, which becomes the flight direction.
			float num13 = num3 * num10 + num4 * num11 + num5 * num12;
			num13 -= num9 / 1.2f;
			num3 -= num10 * num13;
			num4 -= num11 * num13;
			num5 -= num12 * num13;
			float num14 = Mathf.Sqrt(num3 * num3 + num4 * num4 + num5 * num5);
			// num14 is the length of that heading, but never less than −num13, so a target
			// straight above or below still gives a usable distance.
			num14 = ((num14 > -num13) ? num14 : (-num13));
			float num15 = unitMaxMovementSpeed / num14;
			float d = num3 * num15;
			num4 *= num15;
			num5 *= num15;
			// Acceleration is divided by clamp(distance/speed, 2, 16)/2, so at 8 seconds away the
			// unit accelerates at a quarter of its rate.
			float num16 = num14 / unitMaxMovementSpeed;
			float num17 = (num16 > 2f) ? ((num16 > 16f) ? 16f : num16) : 2f;
			num17 /= 2f;
			num2 /= num17;
			float d2 = d - ptr3.x;
			float d3 = num4 - ptr3.y;
			float d4 = num5 - ptr3.z;
			float num18 = Mathf.Sqrt(d2 * d2 + d3 * d3 + d4 * d4) / (num2 * 0.016666668f);
			if (num18 > 1f)
			{
				d2 /= num18;
				d3 /= num18;
				d4 /= num18;
			}
			ptr3.x += d2;
			ptr3.y += d3;
			ptr3.z += d4;
			ptr.x += ptr3.x * 0.016666666666666666;
			ptr.y += ptr3.y * 0.016666666666666666;
			ptr.z += ptr3.z * 0.016666666666666666;
			float num19 = ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z;
			this.speed = Mathf.Sqrt(num19);
			if (num19 > 0.01f)
			{
				Quaternion quaternion;
				// Faces along the velocity with the planet outward as up, turning 8% of the way
				// each tick. This only happens when the speed is above 0.1.
				Maths.LookRotation(ptr3.x / this.speed, ptr3.y / this.speed, ptr3.z / this.speed, num10, num11, num12, out quaternion);
				ptr2 = Quaternion.Slerp(ptr2, quaternion, 0.08f);
			}
			if (num14 < pdesc.unitAttackRange0 && this.fire0 <= 0 && this.heat >= 0)
			{
				SkillTargetLocal skillTargetLocal = this.hatred.max.skillTargetLocal;
				Vector3 vector2 = enemy.pos + enemy.vel * 0.03333f;
				Vector3 b = Vector3.zero;
				// Buildings (target type None) are aimed 0.4 of their rough model height above
				// their base. Players and crafts are led by their velocity times distance/165.
				if (skillTargetLocal.type == ETargetType.None)
				{
					b = vector + vector.normalized * (SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[skillTargetLocal.id].modelIndex] * 0.4f) - vector2;
				}
				else if (skillTargetLocal.type == ETargetType.Player)
				{
					b = vector + factory.skillSystem.playerVelocityL * (num14 / 165f) - vector2;
				}
				else if (skillTargetLocal.type == ETargetType.Craft)
				{
					b = vector + factory.craftPool[skillTargetLocal.id].vel * (num14 / 165f) - vector2;
				}
				ref LocalGeneralProjectile ptr4 = ref factory.skillSystem.guardianPlasmas.Add();
				ptr4.astroId = factory.planetId;
				ptr4.hitIndex = 36;
				ptr4.pos = vector2;
				ptr4.target = skillTargetLocal;
				ptr4.dir = b.normalized;
				ptr4.caster.type = ETargetType.Enemy;
				ptr4.caster.id = enemy.id;
				ptr4.speed = 2.75f;
				ptr4.damage = pdesc.unitAttackDamage0 + pdesc.unitAttackDamageInc0 * this.level;
				ptr4.mask = (ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player);
				ptr4.life = 40;
				ptr4.lifemax = 40;
				this.fire0 = pdesc.unitAttackInterval0;
				this.heat += pdesc.unitAttackHeat0;
			}
			// num20 is 1 within a third of attack range, falls to 0 at full range, and scales the
			// firing animation. anim itself is 1 right after recovering and goes negative in the
			// first half of the cooldown.
			float num20 = 1.5f - num14 / pdesc.unitAttackRange0 * 1.5f;
			num20 = ((num20 > 0f) ? ((num20 > 1f) ? 1f : num20) : 0f);
			this.anim = (1f - (float)this.fire0 / (float)pdesc.unitAttackInterval0 * 2f) * num20;
			this.steering = 0f;
			return;
		}
		// GetTargetPosition_Ground failed, meaning a stale, invincible or unknown target; the unit
		// gives up engaging this tick.
		this.RunBehavior_Engage_EmptyHatred(ref enemy);
	}

	/// <summary>
	/// Ground raider engage: closes on the hatred target at a fixed height band. Each unit keeps a
	/// sideways lane offset, it skirts large buildings, and it is pushed apart from other raiders.
	/// It fires a short laser when in range and not blocked by height.
	/// </summary>
	public void RunBehavior_Engage_GRaider(PlanetFactory factory, ref EnemyData enemy)
	{
		Vector3 a;
		float num;
		if (this.GetTargetPosition_Ground(factory, this.hatred.max.target, out a, out num))
		{
			// num3 = (port − 1) × 7 mod 12 spreads consecutive ports over 12 lanes. For example
			// port 1 gives 0 and port 2 gives 7.
			int num2 = enemy.port - 1;
			int num3 = num2 * 7 % 12;
			ref VectorLF3 ptr = ref enemy.pos;
			ref Quaternion ptr2 = ref enemy.rot;
			ref Vector3 ptr3 = ref enemy.vel;
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			// Building avoidance runs every other tick, and port parity staggers it so
			// neighbouring ports alternate.
			if ((GameMain.gameTick + (long)num2) % 2L == 0L)
			{
				HashSystem hashSystemStatic = factory.hashSystemStatic;
				float cellSize = HashSystem.cellSize;
				// The unit's cell in the static hash grid comes from its coordinates shifted by
				// 270 and divided by cellSize, clamped to 0..99 per axis and packed as z×10000 +
				// y×100 + x. Only the first bucket of that cell is scanned.
				int num4 = (int)((ptr.x + 270.0) / (double)cellSize);
				int num5 = (int)((ptr.y + 270.0) / (double)cellSize);
				int num6 = (int)((ptr.z + 270.0) / (double)cellSize);
				num4 = ((num4 < 99) ? ((num4 < 0) ? 0 : num4) : 99);
				num5 = ((num5 < 99) ? ((num5 < 0) ? 0 : num5) : 99);
				num6 = ((num6 < 99) ? ((num6 < 0) ? 0 : num6) : 99);
				int num7 = num6 * 10000 + num5 * 100 + num4;
				int bucketIndex = HashSystem.bucketMap[num7 * HashSystem.areaBucketsCount].bucketIndex;
				int num8 = hashSystemStatic.bucketOffsets[bucketIndex];
				int num9 = num8 + hashSystemStatic.bucketCursors[bucketIndex];
				int[] hashPool = hashSystemStatic.hashPool;
				EntityData[] entityPool = factory.entityPool;
				for (int i = num8; i < num9; i++)
				{
					int num10 = hashPool[i];
					if (num10 != 0 && num10 >> 28 == 0)
					{
						int num11 = num10 & 268435455;
						ref EntityData ptr4 = ref entityPool[num11];
						// Only entities with protoId at least 2013 and a rough width of at least
						// 1.5 are avoided. Closeness is tested axis by axis so most far entities
						// are rejected after one or two terms.
						if (ptr4.id == num11 && ptr4.protoId >= 2013)
						{
							float num12 = SkillSystem.RoughWidthByModelIndex[(int)ptr4.modelIndex];
							if (num12 >= 1.5f)
							{
								float num13 = num12 * num12 / 1.5f;
								float num14 = 0f;
								float num15 = ptr4.pos.x - (float)ptr.x;
								num14 += num15 * num15;
								if (num14 <= num13)
								{
									float num16 = ptr4.pos.y - (float)ptr.y;
									num14 += num16 * num16;
									if (num14 <= num13)
									{
										float num17 = ptr4.pos.z - (float)ptr.z;
										num14 += num17 * num17;
										if (num14 <= num13)
										{
											// The building's up direction is its position divided
											// by its altitude, floored at 200. Removing that part
											// of the offset leaves a direction along the ground.
											float num18 = (float)ptr4.alt;
											if (num18 < 200f)
											{
												num18 = 200f;
											}
											float num19 = ptr4.pos.x / num18;
											float num20 = ptr4.pos.y / num18;
											float num21 = ptr4.pos.z / num18;
											float num22 = num15 * num19 + num16 * num20 + num17 * num21;
											num15 -= num22 * num19;
											num16 -= num22 * num20;
											num17 -= num22 * num21;
											float num23 = Mathf.Sqrt(num15 * num15 + num16 * num16 + num17 * num17) + 1E-05f;
											num15 /= num23;
											num16 /= num23;
											num17 /= num23;
											// num24 is the velocity toward the building. Above 0.1
											// it is cut by closeness (1 − d²/limit), and fast
											// units (speed² > 14) are also slowed by a factor
											// between 0.78 and 0.95 that grows with distance.
											float num24 = num15 * ptr3.x + num16 * ptr3.y + num17 * ptr3.z;
											float num25 = 1f - num14 / num13;
											float d7 = 0.78f + 0.17f * num14 / num13;
											if (num24 > 0.1f)
											{
												ptr3.x -= num24 * num15 * num25;
												ptr3.y -= num24 * num16 * num25;
												ptr3.z -= num24 * num17 * num25;
											}
											if (ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z > 14f)
											{
												ptr3.x *= d7;
												ptr3.y *= d7;
												ptr3.z *= d7;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Speed factor 0.7 + 0.03 × level, capped at 1, so level 5 runs at 85% and level 10 or
			// above at full speed.
			float num26 = (float)this.level * 0.03f + 0.7f;
			if (num26 > 1f)
			{
				num26 = 1f;
			}
			float num27 = pdesc.unitMaxMovementSpeed * num26;
			float unitMaxMovementAcceleration = pdesc.unitMaxMovementAcceleration;
			float unitAttackRange = pdesc.unitAttackRange0;
			float unitEngageArriveRange = pdesc.unitEngageArriveRange;
			// Larger targets (territory at least 4) let the unit stop 5 farther away.
			if (num >= 4f)
			{
				unitEngageArriveRange += 5f;
			}
			float num28 = a.x - (float)ptr.x;
			float num29 = a.y - (float)ptr.y;
			float num30 = a.z - (float)ptr.z;
			float num31 = (float)(ptr.x * ptr.x + ptr.y * ptr.y + ptr.z * ptr.z);
			float num32 = a.x * a.x + a.y * a.y + a.z * a.z;
			float num33 = Mathf.Sqrt(num31);
			// flag means the target is higher than 0.9 × (range + territory) above the unit. The
			// raider still moves, but its laser is held.
			bool flag = (num32 - num31) / (num33 * 2f) > (unitAttackRange + num) * 0.9f;
			float num34 = (num32 - num31) / (num33 * 2f);
			// The aimed radius is clamped to 202..206, a much narrower band than the guardian's.
			if (num33 + num34 > 206f)
			{
				num34 = 206f - num33;
			}
			else if (num33 + num34 < 202f)
			{
				num34 = 202f - num33;
			}
			float num35 = (float)ptr.x / num33;
			float num36 = (float)ptr.y / num33;
			float num37 = (float)ptr.z / num33;
			float num38 = num28 * num35 + num29 * num36 + num30 * num37;
			num38 -= num34;
			num28 -= num35 * num38;
			num29 -= num36 * num38;
			num30 -= num37 * num38;
			float num39 = Mathf.Sqrt(num28 * num28 + num29 * num29 + num30 * num30);
			float num56 = num28 / num39;
			float num57 = num29 / num39;
			float num58 = num30 / num39;
			// num39 is the ground distance to the target, minus its territory and floored at 0.
			num39 = ((num39 > -num38) ? num39 : (-num38));
			num39 -= num;
			if (num39 < 0f)
			{
				num39 = 0f;
			}
			// num40 is the distance relative to the arrive range, clamped to 0..1 and eased with
			// 2x − x². For example arrive range 10 at distance 8 gives 0.3 and speed 51%, and 15
			// or farther gives full speed.
			float num40 = (num39 - unitEngageArriveRange * 0.5f) / unitEngageArriveRange;
			float d = num40 * 0.7f;
			num40 = ((num40 < 1f) ? ((num40 < 0f) ? 0f : num40) : 1f);
			num40 = 2f * num40 - num40 * num40;
			d = ((d < 1f) ? ((d < 0f) ? 0f : d) : 1f);
			// The sideways lane offset is (territory + range) × d × num42, where num42 = (lane −
			// 5.5)/5.5 runs from −1 to 1. It pushes perpendicular to both the heading and the
			// planet's up.
			float num41 = (num + unitAttackRange) * d;
			float num42 = ((float)num3 - 5.5f) / 5.5f;
			float x = num36 * num30 - num29 * num37;
			float x2 = num37 * num28 - num30 * num35;
			float x3 = num35 * num29 - num28 * num36;
			float num43 = num41 * num42 / Mathf.Sqrt(x * x + x2 * x2 + x3 * x3);
			float d2 = x * num43;
			float d3 = x2 * num43;
			float d4 = x3 * num43;
			num28 += d2;
			num29 += d3;
			num30 += d4;
			float num44 = Mathf.Sqrt(num28 * num28 + num29 * num29 + num30 * num30);
			float d5 = num27 * num40 / num44;
			num28 *= d5;
			num29 *= d5;
			num30 *= d5;
			// Acceleration is divided by 1 + d, so lane-keeping units far from the target respond
			// more gently.
			unitMaxMovementAcceleration /= 1f + d * 1f;
			float num45 = num28 - ptr3.x;
			float num46 = num29 - ptr3.y;
			float num47 = num30 - ptr3.z;
			float num48 = Mathf.Sqrt(num45 * num45 + num46 * num46 + num47 * num47) / (unitMaxMovementAcceleration * 0.016666668f);
			if (num48 > 1f)
			{
				num45 /= num48;
				num46 /= num48;
				num47 /= num48;
			}
			ptr3.x += num45;
			ptr3.y += num46;
			ptr3.z += num47;
			// Repulsion decays 13% per tick and is refreshed against one other raider per tick,
			// chosen round-robin by stateTick modulo the pool cursor. Index 0 and other protoIds
			// are skipped.
			this.repulsion.x *= 0.87f;
			this.repulsion.y *= 0.87f;
			this.repulsion.z *= 0.87f;
			DataPool<EnemyUnitComponent> units = factory.enemySystem.units;
			if (units.cursor > 1)
			{
				this.stateTick++;
				int num49 = this.stateTick % units.cursor;
				if (num49 != 0 && units.buffer[num49].protoId == this.protoId)
				{
					ref EnemyUnitComponent ptr5 = ref units.buffer[num49];
					ref VectorLF3 ptr6 = ref factory.enemyPool[ptr5.enemyId].pos;
					double num50 = 0.0;
					double num51 = 0.0;
					num51 = ptr6.x - ptr.x;
					num50 += num51 * num51;
					if (num50 <= 16.0)
					{
						num51 = ptr6.y - ptr.y;
						num50 += num51 * num51;
						if (num50 <= 16.0)
						{
							num51 = ptr6.z - ptr.z;
							num50 += num51 * num51;
							if (num50 <= 16.0)
							{
								// The weight is 4/d²: capped at 1 when closer than 2, and dropped
								// when d² > 8, about 2.83. The push is then made tangent to the
								// planet and capped at length 1.2.
								num50 /= 4.0;
								num50 = 1.0 / num50;
								if (num50 > 1.0)
								{
									num50 = 1.0;
								}
								else if (num50 < 0.5)
								{
									num50 = 0.0;
								}
								if (num50 > 0.0)
								{
									this.repulsion.x += (float)((ptr.x - ptr6.x) * num50);
									this.repulsion.y += (float)((ptr.y - ptr6.y) * num50);
									this.repulsion.z += (float)((ptr.z - ptr6.z) * num50);
									float num52 = this.repulsion.x * num35 + this.repulsion.y * num36 + this.repulsion.z * num37;
									this.repulsion.x -= num35 * num52;
									this.repulsion.y -= num36 * num52;
									this.repulsion.z -= num37 * num52;
									float num53 = this.repulsion.x * this.repulsion.x + this.repulsion.y * this.repulsion.y + this.repulsion.z * this.repulsion.z;
									if (num53 > 1.44f)
									{
										float d6 = 1.2f / Mathf.Sqrt(num53);
										this.repulsion.x *= d6;
										this.repulsion.y *= d6;
										this.repulsion.z *= d6;
									}
								}
							}
						}
					}
				}
			}
			ptr3.x += this.repulsion.x;
			ptr3.y += this.repulsion.y;
			ptr3.z += this.repulsion.z;
			ptr.x += ptr3.x * 0.016666666666666666;
			ptr.y += ptr3.y * 0.016666666666666666;
			ptr.z += ptr3.z * 0.016666666666666666;
			float num54 = ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z;
			this.speed = Mathf.Sqrt(num54);
			if (this.speed > 0.1f)
			{
				Maths.LookRotation(ptr3.x / this.speed, ptr3.y / this.speed, ptr3.z / this.speed, num35, num36, num37, out ptr2);
			}
			// num55 is 1 within 0.8 of range and 0 beyond 2.3 × range. It turns the nose toward
			// the target and scales the attack animation.
			float num55 = 1f - (num39 - unitAttackRange * 0.8f) / (unitAttackRange * 1.5f);
			num55 = ((num55 < 1f) ? ((num55 < 0f) ? 0f : num55) : 1f);
			if (num55 > 0f)
			{
				Quaternion quaternion;
				Maths.LookRotation(num56, num57, num58, num35, num36, num37, out quaternion);
				ptr2 = Quaternion.Slerp(ptr2, quaternion, num55 * 0.15f);
			}
			// Fires when height is not blocking, the target is in range, fire0 is ready and heat
			// is not negative.
			if (!flag && num39 < unitAttackRange && this.fire0 <= 0 && this.heat >= 0)
			{
				ref LocalLaserOneShot ptr7 = ref GameMain.data.spaceSector.skillSystem.raiderLasers.Add();
				ptr7.astroId = factory.planetId;
				ptr7.hitIndex = 2;
				ptr7.beginPos = enemy.pos;
				ptr7.target = this.hatred.max.skillTargetLocal;
				// Buildings are hit 0.4 of their model height above the base. Players and crafts
				// are hit at their position without lead, since the laser is one-shot.
				if (ptr7.target.type == ETargetType.None)
				{
					ptr7.endPos = a + a.normalized * (SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[ptr7.target.id].modelIndex] * 0.4f);
				}
				else if (ptr7.target.type == ETargetType.Player)
				{
					ptr7.endPos = a;
				}
				else if (ptr7.target.type == ETargetType.Craft)
				{
					ptr7.endPos = a;
				}
				ptr7.caster.type = ETargetType.Enemy;
				ptr7.caster.id = enemy.id;
				ptr7.damage = pdesc.unitAttackDamage0 + pdesc.unitAttackDamageInc0 * this.level;
				ptr7.mask = (ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player);
				ptr7.life = 15;
				this.fire0 = pdesc.unitAttackInterval0;
				this.heat += pdesc.unitAttackHeat0;
			}
			this.anim = (1f - (float)this.fire0 / (float)pdesc.unitAttackInterval0 * 2f) * num55;
			this.steering = 0f;
			return;
		}
		this.RunBehavior_Engage_EmptyHatred(ref enemy);
	}

	/// <summary>
	/// Ground ranger engage: circles the hatred target at a per-unit height and a sideways distance
	/// that depend on port. It makes periodic speed bursts and fires plasma. It also writes the aim
	/// vector into the animation data just before a shot.
	/// </summary>
	public void RunBehavior_Engage_GRanger(PlanetFactory factory, ref EnemyData enemy)
	{
		Vector3 a;
		float num;
		if (this.GetTargetPosition_Ground(factory, this.hatred.max.target, out a, out num))
		{
			// port − 1 splits into a group (/12) and a lane (%12). Both shape height, circling
			// direction and burst timing.
			int bits = enemy.port - 1;
			int num2 = bits / 12;
			int num3 = bits % 12;
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			float num4 = (float)this.level * 0.03f + 0.7f;
			if (num4 > 1f)
			{
				num4 = 1f;
			}
			float num5 = pdesc.unitMaxMovementSpeed * num4;
			float num6 = pdesc.unitMaxMovementAcceleration;
			float unitAttackRange = pdesc.unitAttackRange0;
			float num7 = 225f;
			float num8 = 212f;
			ref VectorLF3 ptr = ref enemy.pos;
			ref Quaternion ptr2 = ref enemy.rot;
			ref Vector3 ptr3 = ref enemy.vel;
			Vector3 a2;
			Vector3 a3;
			Maths.ForwardRight(ptr2, out a2, out a3);
			float num9 = a.x - (float)ptr.x;
			float num10 = a.y - (float)ptr.y;
			float num11 = a.z - (float)ptr.z;
			float num12 = (float)(ptr.x * ptr.x + ptr.y * ptr.y + ptr.z * ptr.z);
			float num13 = a.x * a.x + a.y * a.y + a.z * a.z;
			float num14 = Mathf.Sqrt(num12);
			float num15 = (num13 - num12) / (num14 * 2f);
			// Territory is enlarged by 20% before every range test, so rangers keep a little more
			// distance than raiders.
			num *= 1.2f;
			bool flag = (num13 - num12) / (num14 * 2f) > (unitAttackRange + num) * 0.9f;
			// The aimed radius is clamped to 212..225, then offset per unit by (group%3) + 0.7 ×
			// (lane%3) − 1.7, a spread of −1.7 to +1.7.
			if (num14 + (num13 - num12) / (num14 * 2f) > num7)
			{
				num15 = num7 - num14;
			}
			else if (num14 + (num13 - num12) / (num14 * 2f) < num8)
			{
				num15 = num8 - num14;
			}
			num15 += (float)(num2 % 3) + (float)(num3 % 3) * 0.7f - 1.7f;
			float num16 = (float)ptr.x / num14;
			float num17 = (float)ptr.y / num14;
			float num18 = (float)ptr.z / num14;
			float num19 = num9 * num16 + num10 * num17 + num11 * num18;
			num19 -= num15 / 1.2f;
			num9 -= num16 * num19;
			num10 -= num17 * num19;
			num11 -= num18 * num19;
			float num20 = Mathf.Sqrt(num9 * num9 + num10 * num10 + num11 * num11);
			num20 = ((num20 > -num19) ? num20 : (-num19));
			float num21 = num20 - num;
			if (num21 < 0f)
			{
				num21 = 0f;
			}
			// Circling direction and strength: even lanes go one way and odd lanes the other, with
			// a magnitude of 1 + 0.5 × (lane/2) plus 0.05 per group. For example lane 5 gives +2.
			float num22 = (float)(num3 % 2 * 2 - 1) * (num3 / 2 * 0.5f + 1f) + (float)num2 * 0.05f;
			float x = num17 * num11 - num10 * num18;
			float x2 = num18 * num9 - num11 * num16;
			float x3 = num16 * num10 - num9 * num17;
			float num23 = unitAttackRange + num;
			float num24 = num21 / num23;
			// With r = distance/(range + territory), the circling weight is (1/r)² outside range
			// and (2 − r)² inside. For example r = 2 gives 0.25 and r = 0.5 gives 2.25.
			float num25 = (num24 > 1f) ? (1f / num24) : (2f - num24);
			float num26 = num25 * num25;
			// Circling also scales with the speed toward or away from the target plus 0.2,
			// relative to max speed, so a unit already moving along the target line swings out
			// harder.
			float num27 = (num9 * ptr3.x + num10 * ptr3.y + num11 * ptr3.z) / num20;
			if (num27 < 0f)
			{
				num27 = -num27;
			}
			num27 += 0.2f;
			num27 /= num5;
			float d = num26 * num27 * num23 * num22 / Mathf.Sqrt(x * x + x2 * x2 + x3 * x3);
			float d2 = x * d;
			float d3 = x2 * d;
			float d4 = x3 * d;
			num9 += d2;
			num10 += d3;
			num11 += d4;
			float num28 = Mathf.Sqrt(num9 * num9 + num10 * num10 + num11 * num11);
			float d5 = num5 / num28;
			num9 *= d5;
			num10 *= d5;
			num11 *= d5;
			// A 420-tick cycle, shifted 35 ticks per lane, gives a burst value that is positive
			// only when the phase is between 301 and 419. It peaks at 12 when the phase is 360.
			float num29 = (float)(360L - (EnemyUnitComponent.gameTick + 35L * (long)num3) % 420L);
			if (num29 < 0f)
			{
				num29 = -num29;
			}
			num29 = 60f - num29;
			if (num29 < 0f)
			{
				num29 = 0f;
			}
			num29 /= 5f;
			float num30 = num + num29;
			// Acceleration scales by clamp((d − 5)/(1.2 × (territory + burst) + 5), 0.28, 1)
			// squared, so near the target it can drop to about 8%.
			float num31 = (num20 - 5f) / (num30 * 1.2f + 5f);
			num31 = ((num31 > 0.28f) ? ((num31 > 1f) ? 1f : num31) : 0.28f);
			num31 *= num31;
			float num32 = num20 / num5;
			float num33 = (num32 > 2f) ? ((num32 > 16f) ? 16f : num32) : 2f;
			num33 /= 2f;
			num6 /= num33;
			num6 *= num31;
			float num34 = num9 - ptr3.x;
			float num35 = num10 - ptr3.y;
			float num36 = num11 - ptr3.z;
			float num37 = Mathf.Sqrt(num34 * num34 + num35 * num35 + num36 * num36) / (num6 * 0.016666668f);
			if (num37 > 1f)
			{
				num34 /= num37;
				num35 /= num37;
				num36 /= num37;
			}
			ptr3.x += num34;
			ptr3.y += num35;
			ptr3.z += num36;
			this.speed = Mathf.Sqrt(ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z);
			// During a burst, units not already 4 above max speed gain burst × (1.45 + 0.05 ×
			// lane)/60 along their motion each tick.
			if (this.speed < num5 + 4f)
			{
				float d6 = num29 * (1.45f + (float)num3 * 0.05f) * 0.016666668f / this.speed;
				ptr3.x += ptr3.x * d6;
				ptr3.y += ptr3.y * d6;
				ptr3.z += ptr3.z * d6;
			}
			ptr.x += ptr3.x * 0.016666666666666666;
			ptr.y += ptr3.y * 0.016666666666666666;
			ptr.z += ptr3.z * 0.016666666666666666;
			if (this.speed > 0.1f)
			{
				Maths.LookRotation(ptr3.x / this.speed, ptr3.y / this.speed, ptr3.z / this.speed, num16, num17, num18, out ptr2);
			}
			this.anim = 0f;
			if (!flag && num21 < unitAttackRange)
			{
				this.anim = 1f - (float)this.fire0 / (float)pdesc.unitAttackInterval0 * 2f;
				// When overheated, the animation fades by 1 + heat/(3 × cool rate) and reaches 0
				// at heat ≤ −3 × cool rate.
				if (this.anim > 0f && this.heat < 0)
				{
					float num38 = (float)(pdesc.unitColdSpeed + this.level * pdesc.unitColdSpeedInc);
					float num39 = 1f + (float)this.heat / (num38 * 3f);
					num39 = ((num39 > 0f) ? ((num39 > 1f) ? 1f : num39) : 0f);
					this.anim *= num39;
				}
				// The aim vector goes into the animation record from 4 ticks before a shot. The
				// projectile itself spawns only at fire0 ≤ 0 with heat not negative.
				if (this.anim != 0f && this.fire0 <= 4)
				{
					SkillTargetLocal skillTargetLocal = this.hatred.max.skillTargetLocal;
					Vector3 vector = enemy.pos + enemy.vel * 0.03333f;
					Vector3 vector2 = Vector3.zero;
					if (skillTargetLocal.type == ETargetType.None)
					{
						vector2 = a + a.normalized * (SkillSystem.RoughHeightByModelIndex[(int)factory.entityPool[skillTargetLocal.id].modelIndex] * 0.4f) - vector;
					}
					else if (skillTargetLocal.type == ETargetType.Player)
					{
						vector2 = a + factory.skillSystem.playerVelocityL * (num20 / 200f) - vector;
					}
					else if (skillTargetLocal.type == ETargetType.Craft)
					{
						vector2 = a + factory.craftPool[skillTargetLocal.id].vel * (num20 / 200f) - vector;
					}
					ref AnimData animData = ref factory.enemyAnimPool[enemy.id];
					animData.prepare_length = vector2.x;
					animData.working_length = vector2.y;
					animData.power = vector2.z;
					if (this.fire0 <= 0 && this.heat >= 0)
					{
						ref LocalGeneralProjectile ptr4 = ref factory.skillSystem.rangerPlasmas.Add();
						ptr4.astroId = factory.planetId;
						ptr4.hitIndex = 3;
						ptr4.pos = vector;
						ptr4.target = skillTargetLocal;
						ptr4.dir = vector2.normalized;
						ptr4.caster.type = ETargetType.Enemy;
						ptr4.caster.id = enemy.id;
						ptr4.speed = 3.3333f;
						ptr4.damage = pdesc.unitAttackDamage0 + pdesc.unitAttackDamageInc0 * this.level;
						ptr4.mask = (ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player);
						ptr4.life = 60;
						ptr4.lifemax = 60;
						this.fire0 = pdesc.unitAttackInterval0;
						this.heat += pdesc.unitAttackHeat0;
					}
				}
			}
			this.steering = Vector3.Dot(Maths.Forward(ptr2) - a2, a3);
			return;
		}
		this.RunBehavior_Engage_EmptyHatred(ref enemy);
	}

	public void RunBehavior_Engage_SFortress(SpaceSector sector, ref EnemyData enemy)
	{
	}

	/// <summary>
	/// Space humpback engage: circles the hatred target in the horizontal plane at a lane-dependent
	/// distance and a fixed height. Other humpbacks push it apart, and when ready it fires two
	/// projectiles that curve in from both sides. Without a target position it falls back to
	/// EmptyHatred.
	/// </summary>
	public void RunBehavior_Engage_SHumpback(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy)
	{
		VectorLF3 vectorLF;
		float num;
		if (!EnemyUnitComponent.GetTargetPosition_Space(sector, this.hatred.max.target, out vectorLF, out num))
		{
			this.RunBehavior_Engage_EmptyHatred(ref enemy);
			return;
		}
		// port − 1 splits into a group (/10) and a lane (%10); the lane sets circling distance and
		// direction.
		int num2 = enemy.port - 1;
		int num3 = num2 / 10;
		int num4 = num2 % 10;
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
		int astroId = enemy.astroId;
		VectorLF3 vectorLF2;
		// The target is brought into the unit's astro frame so offsets can be taken directly
		// against enemy.pos.
		sector.InverseTransformToAstro_ref(astroId, ref vectorLF, out vectorLF2);
		float unitMaxMovementSpeed = prefabDesc.unitMaxMovementSpeed;
		float num5 = prefabDesc.unitMaxMovementAcceleration * 0.1f;
		float num6 = prefabDesc.unitAttackRange0;
		// A counter-attacking unit fires from up to 20000, the same value as LANCER_MAX_REACH.
		if (enemy.counterAttack)
		{
			num6 = 20000f;
		}
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		float num7 = (float)(vectorLF2.x - ptr.x);
		float num8 = (float)(vectorLF2.y - ptr.y);
		float num9 = (float)(vectorLF2.z - ptr.z);
		float num10 = Mathf.Sqrt(num7 * num7 + num8 * num8 + num9 * num9) - num;
		if (num10 < 0f)
		{
			num10 = 0f;
		}
		float num11 = num10;
		// The target is pulled in to at most 7000 from the frame origin in x–z; num11 keeps the
		// unclamped distance for the firing check.
		double num12 = Math.Sqrt(vectorLF2.x * vectorLF2.x + vectorLF2.z * vectorLF2.z);
		if (num12 > 7000.0)
		{
			vectorLF2.x *= 7000.0 / num12;
			vectorLF2.z *= 7000.0 / num12;
			num7 = (float)(vectorLF2.x - ptr.x);
			num8 = (float)(vectorLF2.y - ptr.y);
			num9 = (float)(vectorLF2.z - ptr.z);
			num10 = Mathf.Sqrt(num7 * num7 + num8 * num8 + num9 * num9) - num;
		}
		// The height target is 700 or −600 depending on whether (port−1)/2 mod 12 is at most 5. It
		// replaces the target's own height.
		float num13 = (float)((float)((num2 / 2 % 12 <= 5) ? 700 : -600) - ptr.y);
		float z = num9;
		float num14 = -num7;
		// Circling distance is half of (range + territory), scaled by 1 + lane/5, so lane 9
		// circles 2.8 times farther out than lane 0.
		float num15 = (num6 + num) * 0.5f;
		num15 *= 1f + (float)num4 / 5f;
		float num16 = num10 / num15;
		float num17 = (float)(num4 % 2 * 2 - 1) * (num4 / 2 * 0.5f + 1f) + (float)num3 * 0.05f;
		float num18 = (num16 > 1f) ? (1f / num16) : (2f - num16);
		float num19 = num18 * num18;
		float magnitude = new Vector3(num7, num8, num9).magnitude;
		float num20 = (num7 * ptr3.x + num13 * ptr3.y + num9 * ptr3.z) / magnitude;
		// The sideways push is perpendicular in x–z, (z, −x). Its strength follows the same (1/r)²
		// or (2 − r)² curve as the ranger's.
		float num21 = num19 * ((Mathf.Abs(num20) + 0.2f) / unitMaxMovementSpeed) * num15 * num17 / Mathf.Sqrt(z * z + num14 * num14);
		z *= num21;
		num14 *= num21;
		num7 += z;
		num9 += num14;
		float num22 = Mathf.Sqrt(num7 * num7 + num13 * num13 + num9 * num9);
		// The desired velocity is half of max speed along the combined heading.
		float num23 = unitMaxMovementSpeed / (num22 * 2f);
		num7 *= num23;
		num13 *= num23;
		num9 *= num23;
		float d = num7 - ptr3.x;
		float d2 = num13 - ptr3.y;
		float d3 = num9 - ptr3.z;
		// While the heading distance is under 1000 with the unit closing in, or under 1200 with it
		// moving away, horizontal correction is dropped and only height is adjusted.
		if ((num20 > 0f && num22 < 1000f) || (num20 < 0f && num22 < 1200f))
		{
			d = (d3 = 0f);
		}
		float num24 = Mathf.Sqrt(d * d + d2 * d2 + d3 * d3);
		float num25 = 0.016666668f;
		float num26 = num24 / (num5 * num25);
		if (num26 > 1f)
		{
			d /= num26;
			d2 /= num26;
			d3 /= num26;
		}
		ptr3.x += d;
		ptr3.y += d2;
		ptr3.z += d3;
		// Repulsion decays 13% per tick and is refreshed against one other humpback per tick,
		// chosen round-robin through the hive's units.
		this.repulsion.x *= 0.87f;
		this.repulsion.y *= 0.87f;
		this.repulsion.z *= 0.87f;
		DataPool<EnemyUnitComponent> units = hive.units;
		if (units.cursor > 1)
		{
			this.stateTick++;
			int num27 = this.stateTick % units.cursor;
			if (num27 != 0 && units.buffer[num27].protoId == this.protoId)
			{
				ref EnemyUnitComponent ptr4 = ref units.buffer[num27];
				if (ptr4.enemyId != this.enemyId)
				{
					ref VectorLF3 ptr5 = ref sector.enemyPool[ptr4.enemyId].pos;
					double num28 = 0.0;
					double num29 = 0.0;
					num29 = ptr5.x - ptr.x;
					num28 += num29 * num29;
					if (num28 <= 25600.0)
					{
						num29 = ptr5.z - ptr.z;
						num28 += num29 * num29;
						if (num28 <= 25600.0)
						{
							// The weight is 160/d² on the horizontal distance: capped at 1 below
							// about 12.6 and dropped beyond about 17.9. The result is capped at
							// length 160.
							num28 /= 160.0;
							num28 = 1.0 / num28;
							if (num28 > 1.0)
							{
								num28 = 1.0;
							}
							else if (num28 < 0.5)
							{
								num28 = 0.0;
							}
							if (num28 > 0.0)
							{
								this.repulsion.x += (float)((ptr.x - ptr5.x) * num28);
								this.repulsion.z += (float)((ptr.z - ptr5.z) * num28);
								float num30 = this.repulsion.x * this.repulsion.x + this.repulsion.z * this.repulsion.z;
								if (num30 > 25600f)
								{
									float d4 = 160f / Mathf.Sqrt(num30);
									this.repulsion.x *= d4;
									this.repulsion.y *= d4;
									this.repulsion.z *= d4;
								}
							}
						}
					}
				}
			}
		}
		// Only the horizontal repulsion is added, so height is set solely by the steering above.
		ptr3.x += this.repulsion.x;
		ptr3.z += this.repulsion.z;
		ptr.x += ptr3.x * 0.016666666666666666;
		ptr.y += ptr3.y * 0.016666666666666666;
		ptr.z += ptr3.z * 0.016666666666666666;
		float num31 = ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z;
		this.speed = Mathf.Sqrt(num31);
		if (this.speed > 0.1f)
		{
			Quaternion quaternion;
			// Faces along the velocity with frame up (0,1,0), turning only 2% per tick, so the
			// body turns slowly.
			Maths.LookRotation(ptr3.x / this.speed, ptr3.y / this.speed, ptr3.z / this.speed, 0f, 1f, 0f, out quaternion);
			ptr2 = Quaternion.Slerp(ptr2, quaternion, 0.02f);
		}
		this.steering = 0f;
		if (num11 < num6 && this.fire0 <= 0 && this.heat >= 0)
		{
			ref AstroData ptr6 = ref sector.astros[hive.hiveAstroId - 1000000];
			// The firing port cycles 0, 1, 2 every attack interval of gameTick.
			int num32 = (int)(EnemyUnitComponent.gameTick / (long)prefabDesc.unitAttackInterval0) % 3;
			VectorLF3 vectorLF3 = prefabDesc.portPoses[num32].position;
			VectorLF3 forward = prefabDesc.portPoses[num32].forward;
			vectorLF3 = Maths.QRotate(ptr2, vectorLF3);
			// The port's forward is taken into universe space through the hive astro's rotation;
			// it gates firing unless the unit is counter-attacking.
			forward = Maths.QRotate(ptr6.uRot, Maths.QRotate(ptr2, forward));
			vectorLF3 += ptr;
			VectorLF3 vectorLF4;
			sector.TransformFromAstro_ref(astroId, out vectorLF4, ref vectorLF3);
			Vector3 velocity_u;
			// velocity_u is the unit's own universe velocity, which is removed from the shot's
			// velocity to get uVelObj.
			ptr6.VelocityL2U(ref ptr, ref ptr3, out velocity_u);
			ETargetType targetType = this.hatred.max.targetType;
			Vector3 zero;
			int astroId2;
			if (targetType == ETargetType.Player)
			{
				zero = sector.skillSystem.playerVelocityU;
				astroId2 = 0;
			}
			else if (targetType == ETargetType.Craft)
			{
				ref CraftData ptr7 = ref sector.craftPool[this.hatred.max.objectId];
				zero = Maths.QRotate(sector.galaxyAstros[ptr7.astroId].uRot, ptr7.vel);
				astroId2 = ptr7.astroId;
			}
			else
			{
				zero = Vector3.zero;
				astroId2 = 0;
			}
			// Lead time is distance divided by clamp(5 × distance, 200, 20000). That gives 0.2 s
			// between 40 and 4000 away, distance/200 closer and distance/20000 farther; for
			// example 1000 away leads by 0.2 s.
			Vector3 rhs = vectorLF - vectorLF4;
			double x = (double)rhs.x;
			double y = (double)rhs.y;
			double z2 = (double)rhs.z;
			double num33 = x * x + y * y + z2 * z2;
			double num34 = Math.Sqrt(num33) * 5.0;
			if (num34 < 200.0)
			{
				num34 = 200.0;
			}
			else if (num34 > 20000.0)
			{
				num34 = 20000.0;
			}
			float num35 = (float)(Math.Sqrt(num33) / num34);
			Vector3 vector = rhs + zero * num35;
			Vector3 rhs2 = vector.normalized;
			// A counter-attack fires whatever the facing; otherwise the target must be in front of
			// the port.
			if (enemy.counterAttack || forward.x * rhs2.x + forward.y * rhs2.y + forward.z * rhs2.z > 0.0)
			{
				for (int i = 0; i < 2; i++)
				{
					ref GeneralExpImpProjectile ptr8 = ref sector.skillSystem.humpbackProjectiles.Add();
					ptr8.astroId = hive.starData.astroId;
					ptr8.hitIndex = 22;
					ptr8.target.type = targetType;
					ptr8.target.id = this.hatred.max.objectId;
					ptr8.target.astroId = astroId2;
					ptr8.caster.type = ETargetType.Enemy;
					ptr8.caster.id = this.enemyId;
					ptr8.caster.astroId = enemy.originAstroId;
					ptr8.uPos = vectorLF4;
					ptr8.uVel = vector / num35;
					ptr8.uVelObj = ptr8.uVel - velocity_u;
					ptr8.damage = prefabDesc.unitAttackDamage0 + prefabDesc.unitAttackDamageInc0 * this.level;
					ptr8.mask = (ETargetTypeMask.Craft | ETargetTypeMask.Player);
					ptr8.life = 120;
					ptr8.lifemax = 120;
					// Mathf.Sign gives −1 for the first shot and +1 for the second, so the pair
					// start out mirrored across the hive's up. The initial speed scales with the
					// distance.
					ptr8.initialDir = Vector3.Cross(vector, Maths.QRotate(ptr6.uRot, new Vector3(0f, 1f, 0f))) * Mathf.Sign((float)(i - 1)) * magnitude;
				}
				this.fire0 = prefabDesc.unitAttackInterval0;
				this.heat += prefabDesc.unitAttackHeat0;
			}
		}
	}

	/// <summary>
	/// Space lancer engage: circles the hatred target with lane-based spacing while keeping clear
	/// of the star and planets, then calls Attack_SLancer. If the target is an astro, the unit
	/// first moves into the star frame.
	/// </summary>
	public void RunBehavior_Engage_SLancer(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy)
	{
		VectorLF3 vectorLF;
		float num;
		if (EnemyUnitComponent.GetTargetPosition_Space(sector, this.hatred.max.target, out vectorLF, out num))
		{
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			int num2 = enemy.port - 1;
			int num3 = num2 / 10;
			int num4 = num2 % 10;
			float unitMaxMovementSpeed = pdesc.unitMaxMovementSpeed;
			float num5 = pdesc.unitMaxMovementAcceleration;
			float num6 = pdesc.unitAttackRange0;
			ref VectorLF3 ptr = ref enemy.pos;
			ref Quaternion ptr2 = ref enemy.rot;
			ref Vector3 ptr3 = ref enemy.vel;
			// Converting into the star frame also converts velocity: it is un-rotated out of the
			// hive frame and the hive's velocity at that point is added, so motion is continuous.
			if (this.hatred.max.targetType == ETargetType.Astro && enemy.astroId != hive.starData.astroId)
			{
				hive.sector.AlterEnemyAstroId(hive.starData.astroId, ref enemy);
				AstroData astroData = sector.astros[hive.hiveAstroId - 1000000];
				Vector3 a;
				astroData.VelocityU(ref enemy.pos, out a);
				ptr3 = Maths.QInvRotate(astroData.uRot, ptr3) + a;
			}
			VectorLF3 vectorLF2;
			sector.InverseTransformToAstro_ref(enemy.astroId, ref vectorLF, out vectorLF2);
			VectorLF3 vectorLF3 = vectorLF2 - ptr;
			float num7;
			float num8;
			float num9;
			float num32;
			// Inside the hive frame the target is projected onto the sphere of the hive's orbit
			// radius around the star. That keeps chasing lancers near their orbit.
			if (enemy.astroId == hive.hiveAstroId)
			{
				double orbitRadius = hive.orbitRadius;
				VectorLF3 vectorLF4 = vectorLF - hive.starData.uPosition;
				double num10 = Math.Sqrt(vectorLF4.x * vectorLF4.x + vectorLF4.y * vectorLF4.y + vectorLF4.z * vectorLF4.z);
				VectorLF3 vectorLF5 = vectorLF4 * (orbitRadius / num10) + hive.starData.uPosition;
				sector.InverseTransformToAstro_ref(hive.hiveAstroId, ref vectorLF5, out vectorLF5);
				double num11 = Math.Sqrt(vectorLF5.x * vectorLF5.x + vectorLF5.y * vectorLF5.y + vectorLF5.z * vectorLF5.z);
				// The projected point is limited to 20000 from the hive in x–z.
				if (num11 > 20000.0)
				{
					vectorLF5.x *= 20000.0 / num11;
					vectorLF5.z *= 20000.0 / num11;
				}
				num7 = (float)(vectorLF5.x - ptr.x);
				num8 = (float)(vectorLF5.y - ptr.y);
				num9 = (float)(vectorLF5.z - ptr.z);
				num32 = Mathf.Sqrt(num7 * num7 + num8 * num8 + num9 * num9);
				// The vertical term mixes the orbit shape with a per-lane offset of (port−1)%24 ×
				// 100 − 1200, from −1200 to 1100.
				num8 = (float)(Math.Sqrt(orbitRadius * orbitRadius - ptr.x * ptr.x + ptr.z * ptr.z) - orbitRadius + (double)((float)(num2 % 24 * 100 - 1200)) - ptr.y);
			}
			else
			{
				num7 = (float)vectorLF3.x;
				num8 = (float)vectorLF3.y;
				num9 = (float)vectorLF3.z;
				num32 = Mathf.Sqrt(num7 * num7 + num8 * num8 + num9 * num9);
			}
			float num12 = num32 - num;
			if (num12 < 0f)
			{
				num12 = 0f;
			}
			float num13 = num9;
			// Inside the hive frame the circling push has no vertical part; outside it is fully
			// 3-D.
			float num14 = (enemy.astroId != hive.hiveAstroId) ? (-num8) : 0f;
			float num15 = -num7;
			// Circling distance and strength follow the same (1/r)² or (2 − r)² rule and lane
			// spacing as the humpback.
			float num16 = (num6 + num) * 0.5f;
			num16 *= 1f + (float)num4 / 5f;
			float num17 = num12 / num16;
			float num18 = (float)(num4 % 2 * 2 - 1) * (num4 / 2 * 0.5f + 1f) + (float)num3 * 0.05f;
			float num19 = (num17 > 1f) ? (1f / num17) : (2f - num17);
			float num20 = num19 * num19;
			float num21 = (num7 * ptr3.x + num8 * ptr3.y + num9 * ptr3.z) / num32;
			float num22 = num20 * ((Mathf.Abs(num21) + 0.2f) / unitMaxMovementSpeed) * num16 * num18 / Mathf.Sqrt(num13 * num13 + num14 * num14 + num15 * num15);
			num13 *= num22;
			num14 *= num22;
			num15 *= num22;
			num7 += num13;
			num8 += num14;
			num9 += num15;
			float num23 = Mathf.Sqrt(num7 * num7 + num8 * num8 + num9 * num9);
			float num24 = unitMaxMovementSpeed / (num23 * 2f);
			num7 *= num24;
			num8 *= num24;
			num9 *= num24;
			float d = num7 - ptr3.x;
			float d2 = num8 - ptr3.y;
			float d3 = num9 - ptr3.z;
			// Same dead zone as the humpback, under 1000 closing or under 1200 opening, but here
			// all three axes of correction are dropped.
			if ((num21 > 0f && num23 < 1000f) || (num21 < 0f && num23 < 1200f))
			{
				float num25;
				d3 = (num25 = 0f);
				d2 = num25;
				d = num25;
			}
			// Outside the hive frame, any astro within radius + 850 replaces the correction with
			// an outward push of strength ((R + 850)/(d + 0.1))². The scan stops at the first
			// radius below 1.
			if (enemy.astroId != hive.hiveAstroId)
			{
				StarData starData = hive.starData;
				int astroId = starData.astroId;
				VectorLF3 uPosition = starData.uPosition;
				for (int i = astroId; i <= astroId + starData.planetCount; i++)
				{
					ref AstroData ptr4 = ref sector.galaxyAstros[i];
					float uRadius = ptr4.uRadius;
					if (uRadius < 1f)
					{
						break;
					}
					VectorLF3 vectorLF6;
					vectorLF6.x = ptr.x - (ptr4.uPos.x - uPosition.x);
					vectorLF6.y = ptr.y - (ptr4.uPos.y - uPosition.y);
					vectorLF6.z = ptr.z - (ptr4.uPos.z - uPosition.z);
					double num26 = Math.Sqrt(vectorLF6.x * vectorLF6.x + vectorLF6.y * vectorLF6.y + vectorLF6.z * vectorLF6.z);
					if (num26 < (double)(uRadius + 850f))
					{
						double num27 = (double)(uRadius + 850f) / (num26 + 0.10000000149011612);
						num27 *= num27;
						d = (float)(vectorLF6.x * num27);
						d2 = (float)(vectorLF6.y * num27);
						d3 = (float)(vectorLF6.z * num27);
					}
				}
			}
			float num28 = Mathf.Sqrt(d * d + d2 * d2 + d3 * d3);
			float num29 = 0.016666668f;
			// Whatever the source, the change is capped at unitMaxMovementAcceleration/60 per
			// tick.
			float num30 = num28 / (num5 * num29);
			if (num30 > 1f)
			{
				d /= num30;
				d2 /= num30;
				d3 /= num30;
			}
			ptr3.x += d;
			ptr3.y += d2;
			ptr3.z += d3;
			ptr.x += ptr3.x * 0.016666666666666666;
			ptr.y += ptr3.y * 0.016666666666666666;
			ptr.z += ptr3.z * 0.016666666666666666;
			float num31 = ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z;
			this.speed = Mathf.Sqrt(num31);
			if (this.speed > 0.1f)
			{
				Quaternion quaternion;
				Maths.LookRotation(ptr3.x / this.speed, ptr3.y / this.speed, ptr3.z / this.speed, 0f, 1f, 0f, out quaternion);
				// Turns 20% per tick toward the velocity heading with frame up, much faster than
				// the humpback.
				ptr2 = Quaternion.Slerp(ptr2, quaternion, 0.2f);
			}
			this.steering = 0f;
			this.Attack_SLancer(sector, hive, ref enemy, pdesc);
			return;
		}
		this.RunBehavior_Engage_EmptyHatred(ref enemy);
	}

	/// <summary>
	/// Fires a lancer's plasma (fire0) and laser (fire1) at the top hatred target, or at a random
	/// building on a planet when the target is an astro. It needs heat not negative and a
	/// resolvable target, and each weapon has its own cooldown and range.
	/// </summary>
	public void Attack_SLancer(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, PrefabDesc pdesc)
	{
		VectorLF3 vectorLF;
		float num;
		if (this.heat >= 0 && EnemyUnitComponent.GetTargetPosition_Space(sector, this.hatred.max.target, out vectorLF, out num))
		{
			ref VectorLF3 ptr = ref enemy.pos;
			ref Quaternion ptr2 = ref enemy.rot;
			int astroId = enemy.astroId;
			float num2 = pdesc.unitAttackRange0;
			float num3 = pdesc.unitAttackRange1;
			// Counter-attacks raise both weapon ranges to 20000.
			if (enemy.counterAttack)
			{
				num2 = 20000f;
				num3 = 20000f;
			}
			VectorLF3 vectorLF2;
			sector.InverseTransformToAstro_ref(astroId, ref vectorLF, out vectorLF2);
			float num4 = (float)(vectorLF2.x - ptr.x);
			float num5 = (float)(vectorLF2.y - ptr.y);
			float num6 = (float)(vectorLF2.z - ptr.z);
			// num7 is the distance to the target minus its territory, used for both range checks.
			float num7 = Mathf.Sqrt(num4 * num4 + num5 * num5 + num6 * num6) - num;
			ref AstroData ptr3 = ref (astroId > 1000000) ? ref sector.astros[astroId - 1000000] : ref sector.galaxyAstros[astroId];
			ETargetType targetType = this.hatred.max.targetType;
			if (this.fire0 <= 0)
			{
				// For an astro target the plasma goes at a random building near the point below
				// the unit. The distance check is not used here.
				if (targetType == ETargetType.Astro)
				{
					int objectId = this.hatred.max.objectId;
					// Only ids below 1000000 whose value mod 100 is non-zero, and which have a
					// factory, are searched.
					if (objectId < 1000000 && objectId % 100 > 0)
					{
						PlanetFactory planetFactory = sector.skillSystem.astroFactories[objectId];
						if (planetFactory != null)
						{
							ref AstroData ptr4 = ref (objectId > 1000000) ? ref sector.astros[objectId - 1000000] : ref sector.galaxyAstros[objectId];
							bool flag = false;
							VectorLF3 lhs = VectorLF3.zero;
							Vector3 vector = Vector3.zero;
							SkillTarget skillTarget;
							skillTarget.id = 0;
							skillTarget.type = ETargetType.None;
							skillTarget.astroId = 0;
							EntityData[] entityPool = planetFactory.entityPool;
							HashSystem hashSystemStatic = planetFactory.hashSystemStatic;
							int[] hashPool = hashSystemStatic.hashPool;
							int[] bucketOffsets = hashSystemStatic.bucketOffsets;
							VectorLF3 vectorLF3;
							// The unit's position goes to universe space and then into the
							// planet's frame. Its direction, times 200.5, gives the search centre.
							sector.TransformFromAstro_ref(enemy.astroId, out vectorLF3, ref enemy.pos);
							VectorLF3 vectorLF4;
							sector.InverseTransformToAstro(objectId, vectorLF3, out vectorLF4);
							hashSystemStatic.GetBucketIdxesInArea(vectorLF4.normalized * 200.5f, 50f);
							int activeBucketsCount = hashSystemStatic.activeBucketsCount;
							for (int i = 0; i < activeBucketsCount; i++)
							{
								int num8 = hashSystemStatic.activeBuckets[i];
								int num9 = bucketOffsets[num8];
								int num10 = hashSystemStatic.bucketCursors[num8];
								int num11 = 0;
								int num15;
								do
								{
									// Up to 33 random draws per bucket, as in the approach sweep.
									// Only live entities with modelIndex at least 44 qualify.
									int num12 = RandomTable.Integer(ref hive.rtseed, num10) + num9;
									int num13 = hashPool[num12];
									if (num13 != 0 && num13 >> 28 == 0)
									{
										int num14 = num13 & 268435455;
										ref EntityData ptr5 = ref entityPool[num14];
										if (ptr5.id == num14 && ptr5.modelIndex >= 44)
										{
											ptr4.PositionU(ref ptr5.pos, out lhs);
											ptr4.VelocityU(ref ptr5.pos, out vector);
											skillTarget.type = ETargetType.None;
											skillTarget.id = num14;
											skillTarget.astroId = objectId;
											flag = true;
											break;
										}
									}
									num15 = num11;
									num11 = num15 + 1;
								}
								while (num15 < 32);
								if (flag)
								{
									break;
								}
							}
							hashSystemStatic.ClearActiveBuckets();
							if (flag)
							{
								// Plasma ports 1..6 cycle with gameTick divided by the attack
								// interval.
								int num16 = (int)(EnemyUnitComponent.gameTick / (long)pdesc.unitAttackInterval0) % 6 + 1;
								VectorLF3 vectorLF5 = pdesc.portPoses[num16].position;
								vectorLF5 = Maths.QRotate(ptr2, vectorLF5);
								vectorLF5 += ptr;
								VectorLF3 vectorLF6;
								sector.TransformFromAstro_ref(astroId, out vectorLF6, ref vectorLF5);
								Vector3 vector2 = lhs - vectorLF6;
								double x = (double)vector2.x;
								double y = (double)vector2.y;
								double z = (double)vector2.z;
								double num17 = x * x + y * y + z * z;
								double num18 = Math.Sqrt(num17) * 5.0;
								if (num18 < 200.0)
								{
									num18 = 200.0;
								}
								else if (num18 > 20000.0)
								{
									num18 = 20000.0;
								}
								// The lead time uses the same clamp as the humpback,
								// distance/clamp(5 × distance, 200, 20000). The velocity is chosen
								// so the shot reaches the building's predicted point in that time.
								float num19 = (float)(Math.Sqrt(num17) / num18);
								Vector3 vector3 = vector2 + vector * num19;
								ref GeneralProjectile ptr6 = ref sector.skillSystem.lancerSpacePlasma.Add();
								ptr6.astroId = hive.starData.astroId;
								ptr6.hitIndex = 28;
								ptr6.target = skillTarget;
								ptr6.caster.type = ETargetType.Enemy;
								ptr6.caster.id = this.enemyId;
								ptr6.caster.astroId = enemy.originAstroId;
								ptr6.uPos = vectorLF6;
								ptr6.uVel = vector3 / num19;
								ptr6.uVelObj = ptr6.uVel;
								ptr6.damage = pdesc.unitAttackDamage0 + pdesc.unitAttackDamageInc0 * this.level;
								ptr6.mask = (ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player);
								ptr6.life = 120;
								ptr6.lifemax = 120;
								this.fire0 = pdesc.unitAttackInterval0;
								this.heat += pdesc.unitAttackHeat0;
							}
						}
					}
				}
				else if (num7 < num2)
				{
					// Non-astro targets within range use the same port cycling and lead.
					int num20 = (int)(EnemyUnitComponent.gameTick / (long)pdesc.unitAttackInterval0) % 6 + 1;
					VectorLF3 vectorLF7 = pdesc.portPoses[num20].position;
					vectorLF7 = Maths.QRotate(ptr2, vectorLF7);
					vectorLF7 += ptr;
					VectorLF3 vectorLF8;
					sector.TransformFromAstro_ref(astroId, out vectorLF8, ref vectorLF7);
					Vector3 vector4;
					int astroId2;
					if (targetType == ETargetType.Player)
					{
						vector4 = sector.skillSystem.playerVelocityU;
						astroId2 = 0;
					}
					else if (targetType == ETargetType.Craft)
					{
						ref CraftData ptr7 = ref sector.craftPool[this.hatred.max.objectId];
						vector4 = Maths.QRotate(sector.galaxyAstros[ptr7.astroId].uRot, ptr7.vel);
						astroId2 = ptr7.astroId;
					}
					else
					{
						vector4 = Vector3.zero;
						astroId2 = 0;
					}
					Vector3 vector5 = vectorLF - vectorLF8;
					double x2 = (double)vector5.x;
					double y2 = (double)vector5.y;
					double z2 = (double)vector5.z;
					double num21 = x2 * x2 + y2 * y2 + z2 * z2;
					double num22 = Math.Sqrt(num21) * 5.0;
					if (num22 < 200.0)
					{
						num22 = 200.0;
					}
					else if (num22 > 20000.0)
					{
						num22 = 20000.0;
					}
					float num23 = (float)(Math.Sqrt(num21) / num22);
					Vector3 vector6 = vector5 + vector4 * num23;
					ref GeneralProjectile ptr8 = ref sector.skillSystem.lancerSpacePlasma.Add();
					ptr8.astroId = hive.starData.astroId;
					ptr8.hitIndex = 28;
					ptr8.target.type = targetType;
					ptr8.target.id = this.hatred.max.objectId;
					ptr8.target.astroId = astroId2;
					ptr8.caster.type = ETargetType.Enemy;
					ptr8.caster.id = this.enemyId;
					ptr8.caster.astroId = enemy.originAstroId;
					ptr8.uPos = vectorLF8;
					ptr8.uVel = vector6 / num23;
					ptr8.uVelObj = ptr8.uVel;
					ptr8.damage = pdesc.unitAttackDamage0 + pdesc.unitAttackDamageInc0 * this.level;
					// While orbiting, plasma does a quarter of the damage, refires after 2 ticks
					// and adds a quarter of the heat. That makes a fast stream instead of single
					// heavy shots.
					if (this.behavior == EEnemyBehavior.OrbitTarget)
					{
						ptr8.damage /= 4;
					}
					ptr8.mask = (ETargetTypeMask.Craft | ETargetTypeMask.Player);
					ptr8.life = 120;
					ptr8.lifemax = 120;
					this.fire0 = ((this.behavior == EEnemyBehavior.OrbitTarget) ? 2 : pdesc.unitAttackInterval0);
					this.heat += ((this.behavior == EEnemyBehavior.OrbitTarget) ? (pdesc.unitAttackHeat0 / 4) : pdesc.unitAttackHeat0);
				}
			}
			// The laser fires at players and crafts only, never at astro targets, and uses its own
			// range and cooldown.
			if (this.fire1 <= 0 && this.heat >= 0 && num7 < num3 && targetType != ETargetType.Astro)
			{
				int num24 = 0;
				VectorLF3 vectorLF9 = pdesc.portPoses[num24].position;
				VectorLF3 a = pdesc.portPoses[num24].forward;
				vectorLF9 = Maths.QRotate(ptr2, vectorLF9);
				// The laser port's forward is rotated by the unit's rotation and then by its astro
				// frame's rotation into universe space.
				a = Maths.QRotate(ptr3.uRot, Maths.QRotate(ptr2, a));
				vectorLF9 += ptr;
				VectorLF3 vectorLF10;
				sector.TransformFromAstro_ref(astroId, out vectorLF10, ref vectorLF9);
				VectorLF3 vectorLF11 = vectorLF10;
				VectorLF3 lhs2 = vectorLF - vectorLF11;
				lhs2 = lhs2.normalized;
				// It fires only when the port points within about 10 degrees (dot above 0.9848) of
				// the target and no astro blocks the line.
				if (a.x * lhs2.x + a.y * lhs2.y + a.z * lhs2.z > 0.9847999811172485 && this.CheckVisible(hive.starData, sector, ref vectorLF, ref vectorLF10, 0))
				{
					ref SpaceLaserOneShot ptr9 = ref sector.skillSystem.lancerLaserOneShots.Add();
					ptr9.target.type = targetType;
					ptr9.target.id = this.hatred.max.objectId;
					sector.skillSystem.GetObjectUPosition(ref ptr9.target, out ptr9.endPosU);
					Vector3 rhs;
					sector.skillSystem.GetObjectUVelocity(ref ptr9.target, out rhs);
					ptr9.astroId = hive.starData.astroId;
					ptr9.hitIndex = 27;
					ptr9.beginPosU = vectorLF10;
					// The end point leads the target by one tick of its universe velocity. On a
					// miss the beam extends by 10.
					ptr9.endPosU += (VectorLF3)rhs * 0.016666666666666666;
					ptr9.caster.type = ETargetType.Enemy;
					ptr9.caster.id = this.enemyId;
					ptr9.caster.astroId = enemy.originAstroId;
					ptr9.damage = pdesc.unitAttackDamage1 + pdesc.unitAttackDamageInc1 * this.level;
					ptr9.life = 15;
					ptr9.extendedDistWhenMiss = 10;
					ptr9.mask = (ETargetTypeMask.Craft | ETargetTypeMask.Player);
					this.fire1 = pdesc.unitAttackInterval1;
					this.heat += pdesc.unitAttackHeat1;
				}
			}
		}
	}

	/// <summary>
	/// Space handler for OrbitTarget. With assaults queued it dispatches on protoId, 8113 to the
	/// lancer orbit and 8111 to the fortress orbit, and any other protoId does nothing. With none
	/// queued it coasts and returns to SeekForm.
	/// </summary>
	public void RunBehavior_OrbitTarget_Space(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, EAggressiveLevel aggressiveLevel)
	{
		if (this.assaults.count > 0)
		{
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			int num = this.protoId;
			if (num != 8111)
			{
				if (num == 8113)
				{
					this.RunBehavior_OrbitTarget_SLancer(sector, hive, pdesc, ref enemy, aggressiveLevel);
				}
			}
			else
			{
				this.RunBehavior_OrbitTarget_SFortress(sector, hive, ref enemy, aggressiveLevel);
			}
		}
		else
		{
			enemy.pos.x += enemy.vel.x * 0.016666666666666666;
			enemy.pos.y += enemy.vel.y * 0.016666666666666666;
			enemy.pos.z += enemy.vel.z * 0.016666666666666666;
			this.anim = 0f;
			this.steering = 0f;
			this.speed = enemy.vel.magnitude;
			this.behavior = EEnemyBehavior.SeekForm;
		}
	}

	/// <summary>
	/// Circles the assault target for 16200 ticks, bombards buildings below now and then, and fires
	/// at hatred targets every tick. After that it flies straight out for 300 ticks, clears its
	/// assaults and returns to SeekForm.
	/// </summary>
	public void RunBehavior_OrbitTarget_SLancer(SpaceSector sector, EnemyDFHiveSystem hive, PrefabDesc pdesc, ref EnemyData enemy, EAggressiveLevel aggressiveLevel)
	{
		// stateTick here counts orbit time up from the 0 set on entry; 16200 ticks is 270 s at 60
		// ticks per second.
		this.stateTick++;
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		StarData starData = hive.starData;
		VectorLF3 vectorLF;
		vectorLF.x = ptr.x + starData.uPosition.x;
		vectorLF.y = ptr.y + starData.uPosition.y;
		vectorLF.z = ptr.z + starData.uPosition.z;
		int targetAstroId = this.assaults.targetAstroId;
		ref AstroData ptr4 = ref (targetAstroId > 1000000) ? ref sector.astros[targetAstroId - 1000000] : ref sector.galaxyAstros[targetAstroId];
		VectorLF3 d = new Vector3(0f, 0f, 0f);
		Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 vector = new Vector3(0f, 0f, 0f);
		Vector3 vector2 = new Vector3(0f, 0f, 0f);
		VectorLF3 vectorLF2 = vectorLF - ptr4.uPos;
		float unitMaxMovementAcceleration = pdesc.unitMaxMovementAcceleration;
		float num = pdesc.unitMarchMovementSpeed * 0.5f;
		// Same orbit radius as the approach: surface plus 250 plus 75 per hive orbit index.
		float r = 250f + ptr4.uRadius + (float)hive.hiveOrbitIndex * 75f;
		if (this.stateTick > 16200)
		{
			// The exit leg aims 5000 ahead along the current facing and keeps the current
			// rotation.
			d = ptr + (VectorLF3)Maths.Forward(ptr2) * 5000.0;
			quaternion = ptr2;
			if (this.stateTick - 16200 > 300)
			{
				this.speed = enemy.vel.magnitude;
				this.assaults.Reset();
				this.stateTick = 0;
				this.behavior = EEnemyBehavior.SeekForm;
				return;
			}
		}
		else if (this.baseEnemyId == 0)
		{
			// A leaderless lancer follows a circle of period 5400 in the target's frame, which is
			// then converted to star-relative coordinates.
			this.OrbitTargetSimpleCircle(this.stateTick, 5400, r, ref d, ref vector);
			sector.TransformFromAstro(targetAstroId, out d, d);
			d.x -= starData.uPosition.x;
			d.y -= starData.uPosition.y;
			d.z -= starData.uPosition.z;
			// The circle's velocity is rotated into universe orientation so it can be used as the
			// slot velocity and facing.
			vector = Maths.QRotate(ptr4.uRot, vector);
			quaternion = Quaternion.LookRotation(vector, vectorLF2);
		}
		else
		{
			// Follower offsets across the leader: baseId 1, 2, 3 and 4 give −2, −1, 1 and 2 times
			// 50 to the side. baseId 2 and 3 also sit 200 behind along the leader's forward.
			int num2 = this.baseId - ((this.baseId > 2) ? 2 : 3);
			int num3 = (this.baseId == 2 || this.baseId == 3) ? -1 : 0;
			ref EnemyData ptr5 = ref sector.enemyPool[this.baseEnemyId];
			Vector3 vector3 = Maths.Right(ptr5.rot);
			d = (Vector3)ptr5.pos + (float)num2 * 50f * vector3 + (float)(num3 * 200) * Maths.Forward(ptr5.rot);
			VectorLF3 vectorLF3 = ptr4.uPos - starData.uPosition;
			// The slot is pushed onto the orbit sphere around the target so followers circle at
			// the same radius.
			d = (d - vectorLF3).normalized * (double)r + vectorLF3;
			// The slot speed equals the circle's speed, 2πr/5400 per tick × 60. For r = 600 that
			// is about 41.9.
			float magnitude = (float)(6.2831855f * r / 5400f * 60f);
			vector = Vector3.Cross(vectorLF3 - d, vector3).normalized * magnitude;
			// Followers copy the leader's rotation until they are within 60 of the orbit radius,
			// then face along the circle.
			quaternion = ((vectorLF2.magnitude - (double)r > 60.0) ? ptr5.rot : Quaternion.LookRotation(vector, vectorLF2));
		}
		VectorLF3 result;
		Maths.QInvRotateLF_refout(ref ptr4.uRot, ref vectorLF2, out result);
		VectorLF3 vectorLF4;
		EnemyUnitComponent.lpos2upos_out(ref ptr4.uPosNext, ref ptr4.uRotNext, ref result, out vectorLF4);
		vector2.x += (float)((vectorLF4.x - vectorLF.x) / 0.016666666666666666);
		vector2.y += (float)((vectorLF4.y - vectorLF.y) / 0.016666666666666666);
		vector2.z += (float)((vectorLF4.z - vectorLF.z) / 0.016666666666666666);
		// The target's frame velocity is added so the orbit moves with the target.
		vector += vector2;
		Vector3 vector4 = new Vector3((float)(d.x - ptr.x), (float)(d.y - ptr.y), (float)(d.z - ptr.z));
		float num4 = Mathf.Sqrt(vector4.x * vector4.x + vector4.y * vector4.y + vector4.z * vector4.z);
		if (num4 > 0f)
		{
			vector4.x /= num4;
			vector4.y /= num4;
			vector4.z /= num4;
		}
		float num5 = num4;
		num5 -= 0.016666668f;
		if (num5 < 0f)
		{
			num5 = 0f;
		}
		float num6 = 0f;
		// Unlike the approach, the blend runs over distance: 60 units away gives full march and 30
		// away an even mix with the slot velocity.
		float num7 = num5 / 60f;
		if (num7 <= 0f)
		{
			ptr3.x = vector.x;
			ptr3.y = vector.y;
			ptr3.z = vector.z;
		}
		else
		{
			Vector3 a = new Vector3(vector4.x * num, vector4.y * num, vector4.z * num) + vector2;
			if (num7 < 1f)
			{
				float d2 = 1f - num7;
				a.x = a.x * num7 + vector.x * d2;
				a.y = a.y * num7 + vector.y * d2;
				a.z = a.z * num7 + vector.z * d2;
			}
			Vector3 vector5 = new Vector3(a.x - ptr3.x, a.y - ptr3.y, a.z - ptr3.z);
			num6 = Mathf.Sqrt(vector5.x * vector5.x + vector5.y * vector5.y + vector5.z * vector5.z);
			// The acceleration cap and the leftover speed change work as in the approach; here
			// march speed is half of unitMarchMovementSpeed.
			float num8 = unitMaxMovementAcceleration * 0.016666668f;
			float num9 = num6 / num8;
			if (num9 > 1f)
			{
				vector5.x /= num9;
				vector5.y /= num9;
				vector5.z /= num9;
				num6 -= num8;
			}
			else
			{
				num6 = 0f;
			}
			ptr3.x += vector5.x;
			ptr3.y += vector5.y;
			ptr3.z += vector5.z;
		}
		ptr.x += ptr3.x * 0.016666666666666666;
		ptr.y += ptr3.y * 0.016666666666666666;
		ptr.z += ptr3.z * 0.016666666666666666;
		this.speed = ptr3.magnitude;
		float num10 = num5 + num6 / unitMaxMovementAcceleration;
		float num11 = num10 / 0.5f - 0.02f;
		float d3 = 30f;
		// Turns up to 30 degrees per second when not settled, with the same thresholds as the
		// approach.
		float num12 = 1f - num10 / (360f / d3);
		if (num11 <= 0f)
		{
			ptr2 = quaternion;
		}
		else if (num11 < 1f)
		{
			ptr2 = Quaternion.Slerp(quaternion, ptr2, num11 * num11);
		}
		else if (num12 > 0f)
		{
			num12 += 0.3f;
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion, 0.016666668f * d3 * num12);
		}
		else if (this.speed > 0.01f)
		{
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion, 0.016666668f * d3);
		}
		// Bombardment needs aggression above Passive, heat not negative and fire0 ready. It then
		// fires while heat is positive, or otherwise once every 180 ticks, staggered by enemy id.
		if ((aggressiveLevel > EAggressiveLevel.Passive) && this.heat >= 0 && this.fire0 <= 0 && (this.heat > 0 || (EnemyUnitComponent.gameTick + (long)enemy.id) % 180L == 0L))
		{
			bool flag = false;
			VectorLF3 zero = VectorLF3.zero;
			Vector3 rhs = Vector3.zero;
			SkillTarget skillTarget;
			skillTarget.id = 0;
			skillTarget.type = ETargetType.None;
			skillTarget.astroId = 0;
			PlanetFactory planetFactory = sector.skillSystem.astroFactories[targetAstroId];
			if (planetFactory != null)
			{
				EntityData[] entityPool = planetFactory.entityPool;
				HashSystem hashSystemStatic = planetFactory.hashSystemStatic;
				int[] hashPool = hashSystemStatic.hashPool;
				int[] bucketOffsets = hashSystemStatic.bucketOffsets;
				// Searches around the ground point below a spot 400 ahead of the unit, so shots
				// land ahead of its path.
				VectorLF3 vectorLF5 = (Vector3)vectorLF + Maths.Forward(ptr2) * 400f;
				sector.InverseTransformToAstro(targetAstroId, vectorLF5, out vectorLF5);
				hashSystemStatic.GetBucketIdxesInArea(vectorLF5.normalized * 200.5f, 50f);
				int activeBucketsCount = hashSystemStatic.activeBucketsCount;
				for (int i = 0; i < activeBucketsCount; i++)
				{
					int num13 = hashSystemStatic.activeBuckets[i];
					int num14 = bucketOffsets[num13];
					int num15 = hashSystemStatic.bucketCursors[num13];
					int num16 = 0;
					int num20;
					do
					{
						int num17 = RandomTable.Integer(ref hive.rtseed, num15) + num14;
						int num18 = hashPool[num17];
						if (num18 != 0 && num18 >> 28 == 0)
						{
							int num19 = num18 & 268435455;
							ref EntityData ptr6 = ref entityPool[num19];
							if (ptr6.id == num19 && ptr6.modelIndex >= 44)
							{
								ptr4.PositionU(ref ptr6.pos, out zero);
								ptr4.VelocityU(ref ptr6.pos, out rhs);
								skillTarget.type = ETargetType.None;
								skillTarget.id = num19;
								skillTarget.astroId = targetAstroId;
								flag = true;
								break;
							}
						}
						num20 = num16;
						num16 = num20 + 1;
					}
					while (num20 < 32);
					if (flag)
					{
						break;
					}
				}
				hashSystemStatic.ClearActiveBuckets();
				if (flag)
				{
					// Uses the same port cycling and lead as Attack_SLancer. uVelObj subtracts the
					// lancer's own velocity.
					int num21 = (int)(EnemyUnitComponent.gameTick / (long)pdesc.unitAttackInterval0) % 6 + 1;
					VectorLF3 vectorLF6 = pdesc.portPoses[num21].position;
					vectorLF6 = Maths.QRotateLF(ptr2, vectorLF6) + vectorLF;
					Vector3 vector6 = zero - vectorLF6;
					double x = (double)vector6.x;
					double y = (double)vector6.y;
					double z = (double)vector6.z;
					double num22 = x * x + y * y + z * z;
					double num23 = Math.Sqrt(num22) * 5.0;
					if (num23 < 200.0)
					{
						num23 = 200.0;
					}
					else if (num23 > 20000.0)
					{
						num23 = 20000.0;
					}
					float num24 = (float)(Math.Sqrt(num22) / num23);
					Vector3 vector7 = vector6 + rhs * num24;
					ref GeneralProjectile ptr7 = ref sector.skillSystem.lancerSpacePlasma.Add();
					ptr7.astroId = enemy.astroId;
					ptr7.hitIndex = 28;
					ptr7.target.type = skillTarget.type;
					ptr7.target.id = skillTarget.id;
					ptr7.target.astroId = skillTarget.astroId;
					ptr7.caster.type = ETargetType.Enemy;
					ptr7.caster.id = this.enemyId;
					ptr7.caster.astroId = enemy.originAstroId;
					ptr7.uPos = vectorLF6;
					ptr7.uVel = vector7 / num24;
					ptr7.uVelObj = ptr7.uVel - ptr3;
					ptr7.damage = pdesc.unitAttackDamage0 + pdesc.unitAttackDamageInc0 * this.level;
					// Bombardment deals a quarter of the damage, refires after 2 ticks and adds a
					// quarter of the heat.
					ptr7.damage /= 4;
					ptr7.mask = (ETargetTypeMask.Entity | ETargetTypeMask.Craft | ETargetTypeMask.Player);
					ptr7.life = 120;
					ptr7.lifemax = 120;
					this.fire0 = 2;
					this.heat += pdesc.unitAttackHeat0 / 4;
				}
			}
		}
		// The regular weapons still fire at the hatred target in the same tick.
		this.Attack_SLancer(sector, hive, ref enemy, pdesc);
	}

	public void RunBehavior_OrbitTarget_SFortress(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, EAggressiveLevel aggressiveLevel)
	{
	}

	/// <summary>
	/// Builds a circle around the origin in the plane of assaults.target and assaults.tar1, and
	/// returns the position for a tick and the velocity toward the next tick's position.
	/// </summary>
	public void OrbitTargetSimpleCircle(int ticks, int orbitPeriod, float orbitRaidus, ref VectorLF3 pos, ref Vector3 vel)
	{
		Vector3 target = this.assaults.target;
		Vector3 tar = this.assaults.tar1;
		// tar becomes target × tar1, normalized. If the two are nearly parallel (length below
		// 0.01), it falls back to (0, z, −y) so the basis never collapses.
		tar = new Vector3(target.y * tar.z - tar.y * target.z, target.z * tar.x - tar.z * target.x, target.x * tar.y - tar.x * target.y);
		float num = Mathf.Sqrt(tar.x * tar.x + tar.y * tar.y + tar.z * tar.z);
		if (num > 0.01f)
		{
			tar.x /= num;
			tar.y /= num;
			tar.z /= num;
		}
		else
		{
			tar = new Vector3(0f, target.z, -target.y);
			tar = tar.normalized;
		}
		// Crossing target with tar again gives an in-plane axis perpendicular to target, so target
		// and tar span the orbit plane.
		tar = new Vector3(target.y * tar.z - tar.y * target.z, target.z * tar.x - tar.z * target.x, target.x * tar.y - tar.x * target.y);
		// The angle is 2π × ticks/period. For ticks 1350 of 5400 that is a quarter turn, so pos =
		// radius × tar.
		float f = (float)ticks / (float)orbitPeriod * 2f * 3.1415927f;
		float f2 = (float)(ticks + 1) / (float)orbitPeriod * 2f * 3.1415927f;
		pos = orbitRaidus * (target * Mathf.Cos(f) + tar * Mathf.Sin(f));
		VectorLF3 rhs = orbitRaidus * (target * Mathf.Cos(f2) + tar * Mathf.Sin(f2));
		// The velocity is the finite difference to the next tick times 60, that is per second.
		vel = (rhs - pos) * 60.0;
	}

	/// <summary>
	/// A looping path on a sphere of radius orbitRaidus: polar angle 4α and azimuth 2α for α = 2π ×
	/// ticks/period. Velocity is the finite difference times 60, and the rotation faces along the
	/// velocity with the position as up.
	/// </summary>
	public void OrbitTargetLissajousCurves(int ticks, int orbitPeriod, float orbitRaidus, ref VectorLF3 pos, ref Quaternion rot, ref Vector3 vel)
	{
		float alpha = (float)ticks / (float)orbitPeriod * 2f * 3.1415927f;
		float num = (float)(ticks + 1) / (float)orbitPeriod * 2f * 3.1415927f;
		pos.x = (double)(orbitRaidus * Mathf.Sin(4f * alpha) * Mathf.Cos(2f * alpha));
		pos.y = (double)(orbitRaidus * Mathf.Sin(4f * alpha) * Mathf.Sin(2f * alpha));
		pos.z = (double)(orbitRaidus * Mathf.Cos(4f * alpha));
		VectorLF3 vectorLF;
		vectorLF.x = (double)(orbitRaidus * Mathf.Sin(4f * num) * Mathf.Cos(2f * num));
		vectorLF.y = (double)(orbitRaidus * Mathf.Sin(4f * num) * Mathf.Sin(2f * num));
		vectorLF.z = (double)(orbitRaidus * Mathf.Cos(4f * num));
		vel = (vectorLF - pos) * 60.0;
		rot = Quaternion.LookRotation(vel, pos);
	}

	/// <summary>
	/// Ground return to the formation slot. It steers toward the slot from enemy.Formation, snaps
	/// into KeepForm once settled, then checks hatred, assaults and the base's incoming skills for
	/// a new state.
	/// </summary>
	public void RunBehavior_SeekForm_Ground(int formTick, EnemyData[] enemyPool, DFGBaseComponent[] bases, float altitude, ref EnemyData enemy)
	{
		// stateTick is zeroed so the timers of later states start fresh.
		this.stateTick = 0;
		VectorLF3 vectorLF = new VectorLF3(0.0, 0.0, 0.0);
		Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 vel = new Vector3(0f, 0f, 0f);
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
		// Speed factor 0.8 + 0.02 × level capped at 1, as in Defense.
		float num = (float)this.level * 0.02f + 0.8f;
		if (num > 1f)
		{
			num = 1f;
		}
		float unitMaxMovementSpeed = prefabDesc.unitMaxMovementSpeed * num;
		float unitMaxMovementAcceleration = prefabDesc.unitMaxMovementAcceleration;
		enemy.Formation(formTick, ref enemyPool[this.baseEnemyId], altitude, ref vectorLF, ref quaternion, ref vel);
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		Vector3 a;
		Vector3 a2;
		Maths.ForwardRight(ptr2, out a, out a2);
		Vector3 a3 = new Vector3((float)(vectorLF.x - ptr.x), (float)(vectorLF.y - ptr.y), (float)(vectorLF.z - ptr.z));
		float num2 = Mathf.Sqrt(a3.x * a3.x + a3.y * a3.y + a3.z * a3.z);
		float magnitude = ptr3.magnitude;
		// The arrival time uses a speed floor of 2 on the ground, against 20 in space.
		float num3 = (magnitude > 2f) ? magnitude : 2f;
		float num4 = num2 / num3;
		num4 -= 0.016666668f;
		if (num4 < 0f)
		{
			num4 = 0f;
		}
		float d = (num4 > 1f) ? 1f : num4;
		d *= 0.3f;
		Vector3 vector = new Vector3((float)vectorLF.x - vel.x * d, (float)vectorLF.y - vel.y * d, (float)vectorLF.z - vel.z * d);
		Vector3 vector2 = new Vector3(vector.x - (float)ptr.x, vector.y - (float)ptr.y, vector.z - (float)ptr.z);
		float num5 = Mathf.Sqrt(vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z);
		if (num5 > 0f)
		{
			vector2.x /= num5;
			vector2.y /= num5;
			vector2.z /= num5;
		}
		float num6 = (num4 > 2f) ? ((num4 > 6f) ? 6f : num4) : 2f;
		num6 /= 2f;
		unitMaxMovementAcceleration /= num6;
		float num7 = 0f;
		// Within half a second of arrival the velocity blends toward the slot velocity.
		float num8 = num4 / 0.5f - 0.02f;
		if (num8 <= 0f)
		{
			ptr3.x = vel.x;
			ptr3.y = vel.y;
			ptr3.z = vel.z;
		}
		else
		{
			Vector3 a4 = new Vector3(vector2.x * unitMaxMovementSpeed, vector2.y * unitMaxMovementSpeed, vector2.z * unitMaxMovementSpeed);
			if (num8 < 1f)
			{
				float d2 = 1f - num8;
				a4.x = a4.x * num8 + vel.x * d2;
				a4.y = a4.y * num8 + vel.y * d2;
				a4.z = a4.z * num8 + vel.z * d2;
			}
			Vector3 vector3 = new Vector3(a4.x - ptr3.x, a4.y - ptr3.y, a4.z - ptr3.z);
			num7 = Mathf.Sqrt(vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z);
			float num9 = num7 / (unitMaxMovementAcceleration * 0.016666668f);
			if (num9 > 1f)
			{
				vector3.x /= num9;
				vector3.y /= num9;
				vector3.z /= num9;
			}
			ptr3.x += vector3.x;
			ptr3.y += vector3.y;
			ptr3.z += vector3.z;
			// The radial correction is the same as in Defense: wrong-way radial velocity is
			// removed, fully beyond 17 from the aim point and with a squared ramp between 2 and
			// 17.
			float num10 = (num5 - 2f) / 15f;
			if (num10 > 0f)
			{
				float num11 = (float)(ptr.x * ptr.x + ptr.y * ptr.y + ptr.z * ptr.z);
				float num12 = vector.x * vector.x + vector.y * vector.y + vector.z * vector.z - num11;
				float num13 = Mathf.Sqrt(num11);
				Vector3 vector4 = new Vector3((float)ptr.x / num13, (float)ptr.y / num13, (float)ptr.z / num13);
				float num14 = ptr3.x * vector4.x + ptr3.y * vector4.y + ptr3.z * vector4.z;
				if (num14 * num12 < 0f)
				{
					if (num10 >= 1f)
					{
						ptr3.x -= vector4.x * num14;
						ptr3.y -= vector4.y * num14;
						ptr3.z -= vector4.z * num14;
					}
					else
					{
						num10 *= num10;
						num14 *= num10;
						ptr3.x -= vector4.x * num14;
						ptr3.y -= vector4.y * num14;
						ptr3.z -= vector4.z * num14;
					}
				}
			}
		}
		ptr.x += ptr3.x * 0.016666666666666666;
		ptr.y += ptr3.y * 0.016666666666666666;
		ptr.z += ptr3.z * 0.016666666666666666;
		float num15 = num4 + num7 / unitMaxMovementAcceleration;
		float num16 = num15 / 0.15f - 0.04f;
		if (num16 < 1f)
		{
			if (num16 <= 0f)
			{
				// On the snap the unit is exactly on its slot, becomes KeepForm and stops counting
				// as assaulting.
				ptr.x = vectorLF.x;
				ptr.y = vectorLF.y;
				ptr.z = vectorLF.z;
				this.behavior = EEnemyBehavior.KeepForm;
				enemy.isAssaultingUnit = false;
			}
			else
			{
				float d3 = 1f - num16;
				ptr.x = ptr.x * num16 + vectorLF.x * d3;
				ptr.y = ptr.y * num16 + vectorLF.y * d3;
				ptr.z = ptr.z * num16 + vectorLF.z * d3;
			}
		}
		float num17 = num15 / 0.65f - 0.04f;
		if (num17 <= 0f)
		{
			ptr2 = quaternion;
		}
		else
		{
			if (ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z > 0.01f)
			{
				Quaternion quaternion2 = Quaternion.LookRotation(ptr3, ptr);
				ptr2 = Quaternion.Slerp(ptr2, quaternion2, 0.1f);
			}
			if (num17 < 1f)
			{
				ptr2 = Quaternion.Slerp(quaternion, ptr2, num17 * num17);
			}
		}
		this.anim = 0f;
		// steering is the sideways part of this tick's change of forward, along the previous right
		// vector.
		this.steering = Vector3.Dot(Maths.Forward(ptr2) - a, a2);
		this.speed = magnitude;
		// These checks run after the KeepForm switch, so hatred or assaults can override it in the
		// same tick.
		if (this.hatred.max.target > 0)
		{
			this.behavior = EEnemyBehavior.Engage;
		}
		else if (this.assaults.count > 0)
		{
			this.behavior = EEnemyBehavior.SeekTarget;
			enemy.isAssaultingUnit = true;
		}
		// protoId 8130 may still switch to Defense when its base has incoming skills, clearing any
		// block skill it held.
		if (this.protoId == 8130 && this.behavior != EEnemyBehavior.SeekTarget && enemy.owner > 0)
		{
			DFGBaseComponent dfgbaseComponent = bases[(int)enemy.owner];
			if (dfgbaseComponent != null && dfgbaseComponent.id == enemy.owner && dfgbaseComponent.incomingSkillsCursor > 0)
			{
				this.behavior = EEnemyBehavior.Defense;
				this.ClearBlockSkill();
			}
		}
	}

	/// <summary>
	/// Space return to formation. Aggressive lancers keep firing on the way. A unit outside its
	/// origin hive frame first flies back to the hive, alone or following its leader; inside the
	/// frame it steers to its formation slot and settles into KeepForm. Hatred then sends it to
	/// Engage, and queued assaults to SeekTarget.
	/// </summary>
	public void RunBehavior_SeekForm_Space(SpaceSector sector, EnemyDFHiveSystem hive, int formTick, float altitude, ref EnemyData enemy, ref AnimData animData, EAggressiveLevel aggressiveLevel)
	{
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
		// Lancers shoot while returning; other space protoIds only fire from their engage
		// behaviors.
		if ((aggressiveLevel > EAggressiveLevel.Passive) && this.protoId == 8113)
		{
			this.Attack_SLancer(sector, hive, ref enemy, prefabDesc);
		}
		// A unit is flying home while its astroId differs from originAstroId; SeekToHive switches
		// that frame on arrival.
		if (enemy.astroId != enemy.originAstroId)
		{
			if (this.baseEnemyId == 0)
			{
				this.SeekToHive_Space(sector, hive, ref enemy, prefabDesc);
			}
			else
			{
				ref EnemyData ptr = ref sector.enemyPool[this.baseEnemyId];
				this.SeekToHive_Space_FollowLeader(sector, hive, ref enemy, ref ptr, prefabDesc);
			}
			// Engine animation power is speed relative to march speed, capped at 1.
			animData.power = this.speed / prefabDesc.unitMarchMovementSpeed;
			if (animData.power > 1f)
			{
				animData.power = 1f;
			}
		}
		else
		{
			VectorLF3 vectorLF = new VectorLF3(0.0, 0.0, 0.0);
			Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
			Vector3 vel = new Vector3(0f, 0f, 0f);
			// Inside the hive frame the approach uses half of max speed and a quarter of max
			// acceleration, for a gentle arrival.
			float num = prefabDesc.unitMaxMovementSpeed * 0.5f;
			float unitMaxMovementAcceleration = prefabDesc.unitMaxMovementAcceleration * 0.25f;
			enemy.Formation(formTick, altitude, ref vectorLF, ref quaternion, ref vel);
			ref VectorLF3 ptr2 = ref enemy.pos;
			ref Quaternion ptr3 = ref enemy.rot;
			ref Vector3 ptr4 = ref enemy.vel;
			Vector3 a = new Vector3((float)(vectorLF.x - ptr2.x), (float)(vectorLF.y - ptr2.y), (float)(vectorLF.z - ptr2.z));
			float num2 = Mathf.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z);
			float magnitude = ptr4.magnitude;
			float num3 = (magnitude > 20f) ? magnitude : 20f;
			float num4 = num2 / num3;
			num4 -= 0.016666668f;
			if (num4 < 0f)
			{
				num4 = 0f;
			}
			float d = (num4 > 1f) ? 1f : num4;
			d *= 0.3f;
			Vector3 vector = new Vector3((float)vectorLF.x - vel.x * d, (float)vectorLF.y - vel.y * d, (float)vectorLF.z - vel.z * d);
			Vector3 vector2 = new Vector3(vector.x - (float)ptr2.x, vector.y - (float)ptr2.y, vector.z - (float)ptr2.z);
			float num5 = Mathf.Sqrt(vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z);
			if (num5 > 0f)
			{
				vector2.x /= num5;
				vector2.y /= num5;
				vector2.z /= num5;
			}
			float num6 = 0f;
			float num7 = num4 / 5f;
			if (num7 <= 0f)
			{
				ptr4.x = vel.x;
				ptr4.y = vel.y;
				ptr4.z = vel.z;
			}
			else
			{
				Vector3 a2 = new Vector3(vector2.x * num, vector2.y * num, vector2.z * num);
				if (num7 < 1f)
				{
					float d2 = 1f - num7;
					a2.x = a2.x * num7 + vel.x * d2;
					a2.y = a2.y * num7 + vel.y * d2;
					a2.z = a2.z * num7 + vel.z * d2;
				}
				Vector3 vector3 = new Vector3(a2.x - ptr4.x, a2.y - ptr4.y, a2.z - ptr4.z);
				num6 = Mathf.Sqrt(vector3.x * vector3.x + vector3.y * vector3.y + vector3.z * vector3.z);
				float num8 = unitMaxMovementAcceleration * 0.016666668f;
				float num9 = num6 / num8;
				if (num9 > 1f)
				{
					vector3.x /= num9;
					vector3.y /= num9;
					vector3.z /= num9;
					num6 -= num8;
				}
				else
				{
					num6 = 0f;
				}
				ptr4.x += vector3.x;
				ptr4.y += vector3.y;
				ptr4.z += vector3.z;
			}
			ptr2.x += ptr4.x * 0.016666666666666666;
			ptr2.y += ptr4.y * 0.016666666666666666;
			ptr2.z += ptr4.z * 0.016666666666666666;
			float num10 = num4 + num6 / unitMaxMovementAcceleration;
			// The snap threshold is tighter than on the ground, /0.1 against /0.15. The lerp
			// weight is squared so the last approach eases in.
			float num11 = num10 / 0.1f - 0.02f;
			if (num11 < 1f)
			{
				if (num11 <= 0f)
				{
					ptr2.x = vectorLF.x;
					ptr2.y = vectorLF.y;
					ptr2.z = vectorLF.z;
					this.behavior = EEnemyBehavior.KeepForm;
					enemy.isAssaultingUnit = false;
				}
				else
				{
					num11 *= num11;
					float d3 = 1f - num11;
					ptr2.x = ptr2.x * num11 + vectorLF.x * d3;
					ptr2.y = ptr2.y * num11 + vectorLF.y * d3;
					ptr2.z = ptr2.z * num11 + vectorLF.z * d3;
				}
			}
			float num12 = num10 / 0.5f - 0.02f;
			// The turn rate is 1.5 × acceleration with a floor of 36 degrees per second. num14
			// adds a speedup while the unit is still far from settled.
			float num13 = unitMaxMovementAcceleration * 1.5f;
			if (num13 < 36f)
			{
				num13 = 36f;
			}
			float num14 = 1f - num10 / (360f / num13);
			if (num12 <= 0f)
			{
				ptr3 = quaternion;
			}
			else if (num12 < 1f)
			{
				ptr3 = Quaternion.Slerp(quaternion, ptr3, num12 * num12);
			}
			else if (num14 > 0f)
			{
				num14 += 0.3f;
				ptr3 = Quaternion.RotateTowards(ptr3, quaternion, 0.016666668f * num13 * num14);
			}
			else if (ptr4.x * ptr4.x + ptr4.y * ptr4.y + ptr4.z * ptr4.z > 0.01f)
			{
				// When settled neither by distance nor by speed change, the unit faces its
				// velocity with frame up.
				Quaternion quaternion2 = Quaternion.LookRotation(ptr4, new Vector3(0f, 1f, 0f));
				ptr3 = Quaternion.RotateTowards(ptr3, quaternion2, 0.016666668f * num13);
			}
			this.anim = 0f;
			this.steering = 0f;
			this.speed = magnitude;
			// Here power is not capped, unlike the homeward branch above.
			animData.power = this.speed / num;
		}
		if (this.hatred.max.target > 0)
		{
			this.behavior = EEnemyBehavior.Engage;
			return;
		}
		if (this.assaults.count > 0)
		{
			this.stateTick = 0;
			this.behavior = EEnemyBehavior.SeekTarget;
			enemy.isAssaultingUnit = true;
		}
	}

	/// <summary>
	/// Flies a leaderless space unit back to its hive astro. It cruises at a speed tied to the
	/// remaining distance, steers around the nearest planet and moves with it, and rides the hive's
	/// orbital motion near the orbit plane. Within 8000 of the hive it switches into the hive's
	/// frame.
	/// </summary>
	public void SeekToHive_Space(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, PrefabDesc pdesc)
	{
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		float unitMarchMovementSpeed = pdesc.unitMarchMovementSpeed;
		float b = pdesc.unitMaxMovementAcceleration;
		StarData starData = hive.starData;
		VectorLF3 vectorLF;
		// The position is converted to universe space for the astro tests and converted back
		// relative to the star after the move.
		vectorLF.x = ptr.x + starData.uPosition.x;
		vectorLF.y = ptr.y + starData.uPosition.y;
		vectorLF.z = ptr.z + starData.uPosition.z;
		ref AstroData ptr4 = ref sector.astros[enemy.originAstroId - 1000000];
		VectorLF3 uPos = ptr4.uPos;
		VectorLF3 lhs;
		lhs.x = uPos.x - vectorLF.x;
		lhs.y = uPos.y - vectorLF.y;
		lhs.z = uPos.z - vectorLF.z;
		double num = Math.Sqrt(lhs.x * lhs.x + lhs.y * lhs.y + lhs.z * lhs.z);
		Vector3 vector = Maths.Forward(ptr2);
		VectorLF3 vectorLF2 = new VectorLF3(0f, 0f, 0f);
		Vector3 a = new VectorLF3(0f, 0f, 0f);
		int astroId = hive.starData.astroId;
		double num2 = 0.0;
		// speed × num3 is about 0.382 × the distance to the hive, so the target speed is roughly
		// 0.382 × distance + 100, capped at march speed. For example 500 away gives about 291.
		double num3 = num / (this.speed + 0.1) * 0.382;
		float b2 = 100f;
		float num4 = (float)(this.speed * num3) + b2;
		if (num4 > unitMarchMovementSpeed)
		{
			num4 = unitMarchMovementSpeed;
		}
		// Speed rises by up to accel/60 per tick and falls by half that. Within that band it snaps
		// to the target speed.
		float num5 = 0.016666668f * b;
		float num6 = num5 * 0.5f;
		if (this.speed < num4 - num5)
		{
			this.speed += num5;
		}
		else if (this.speed > num4 + num6)
		{
			this.speed -= num6;
		}
		else
		{
			this.speed = num4;
		}
		int num7 = 1;
		// num7 is fixed at 1, so the planet search runs every tick.
		if (num7 == 1 || ((long)this.enemyId + EnemyUnitComponent.gameTick) % 60L % (long)num7 == 0L)
		{
			int result = -1;
			double num9 = 0.0;
			double num10 = 1E+40;
			int planetCount = hive.starData.planetCount;
			float num11 = 5000f + this.speed;
			// This search starts at the star id itself, unlike the approach, so the star can be
			// the nearest astro.
			for (int i = astroId; i <= astroId + planetCount; i++)
			{
				float uRadius = sector.galaxyAstros[i].uRadius;
				if (!((double)uRadius < 1.0))
				{
					float num12 = uRadius + num11;
					VectorLF3 lhs2 = vectorLF - sector.galaxyAstros[i].uPos;
					double num13 = lhs2.x * lhs2.x + lhs2.y * lhs2.y + lhs2.z * lhs2.z;
					double num14 = -(vector.x * lhs2.x + vector.y * lhs2.y + vector.z * lhs2.z);
					if (num14 > 0.0 || num13 < (double)(uRadius * uRadius * 7f))
					{
						if (num13 < num10 && num13 < (double)(num12 * num12))
						{
							num9 = ((num14 < 0.0) ? 0.0 : num14);
							result = i;
							num10 = num13;
						}
					}
				}
			}
			if (result > 0)
			{
				ref AstroData ptr5 = ref sector.galaxyAstros[result];
				float num15 = ptr5.uRadius;
				// Astro ids divisible by 100 get 2.5× their radius for the avoidance zone and
				// carry weights.
				if (result % 100 == 0)
				{
					num15 *= 2.5f;
				}
				double num16 = 1.0;
				VectorLF3 lhs3 = ptr5.uPosNext - ptr5.uPos;
				double num17 = Math.Max(num16, (lhs3.magnitude - 0.5) * 0.6);
				double num18 = 2.0;
				double num19 = Math.Sqrt(num10);
				double num20 = 1.0 + 1600.0 / (double)num15;
				double num21 = 1.0 + 250.0 / (double)num15;
				num20 *= num17 * num17;
				// The push strength is (speed − 6)/(distance − 0.82R) × 0.6 − 0.01, clamped to
				// 0..1.5 and then squared, so fast units close to a planet swerve hardest.
				double num22 = num19 - (double)num15 * 0.82;
				if (num22 < 1.0)
				{
					num22 = 1.0;
				}
				double num23 = (double)(this.speed - 6f) / num22 * 0.6 - 0.01;
				if (num23 > 1.5)
				{
					num23 = 1.5;
				}
				else if (num23 < 0.0)
				{
					num23 = 0.0;
				}
				VectorLF3 vectorLF3 = vectorLF + (VectorLF3)vector * num9 - ptr5.uPos;
				double num24 = vectorLF3.magnitude / (double)num15;
				if (num24 < num18)
				{
					double num25 = (num24 - 1.0) / (num18 - 1.0);
					if (num25 < 0.0)
					{
						num25 = 0.0;
					}
					num25 = 1.0 - num25 * num25;
					// Inside 2 radii the push points away from the planet's centre, measured from
					// the point ahead, with weight 1 − ((k−1))².
					a = (vectorLF3.normalized * (num23 * num23 * num25 * 2.0));
				}
				vectorLF2.x = vectorLF.x - ptr5.uPos.x;
				vectorLF2.y = vectorLF.y - ptr5.uPos.y;
				vectorLF2.z = vectorLF.z - ptr5.uPos.z;
				num2 = num19 / (double)num15;
				num2 *= num2;
				// The carry weight from outer to inner limit is smoothstepped and scales the
				// planet frame's displacement over one tick.
				num2 = (num20 - num2) / (num20 - num21);
				if (num2 > 1.0)
				{
					num2 = 1.0;
				}
				else if (num2 < 0.0)
				{
					num2 = 0.0;
				}
				if (num2 > 0.0)
				{
					VectorLF3 result2;
					Maths.QInvRotateLF_refout(ref ptr5.uRot, ref vectorLF2, out result2);
					VectorLF3 result3;
					EnemyUnitComponent.lpos2upos_out(ref ptr5.uPosNext, ref ptr5.uRotNext, ref result2, out result3);
					num2 = (3.0 - num2 - num2) * num2 * num2;
					vectorLF2.x = (result3.x - vectorLF.x) * num2;
					vectorLF2.y = (result3.y - vectorLF.y) * num2;
					vectorLF2.z = (result3.z - vectorLF.z) * num2;
				}
			}
		}
		// Near the hive's orbit plane the hive's orbital velocity is added. Full weight applies
		// within 4500 of the plane, fading to 0 at 5000, and it is cut by (1 − planet carry)² so
		// the two carries do not stack.
		ref VectorLF3 orbitNormal = ref hive.hiveAstroOrbit.orbitNormal;
		double num26 = Math.Abs(ptr.x * orbitNormal.x + ptr.y * orbitNormal.y + ptr.z * orbitNormal.z);
		double num27 = (5000.0 - num26) / 500.0;
		num27 *= (1.0 - num2) * (1.0 - num2);
		if (num27 > 1.0)
		{
			num27 = 1.0;
		}
		else if (num27 < 0.0)
		{
			num27 = 0.0;
		}
		if (num27 > 0.0)
		{
			num27 = (3.0 - num27 - num27) * num27 * num27;
			vectorLF2 += hive.hiveAstroOrbit.GetVelocityAtPoint(VectorLF3.zero, ptr) * num27;
		}
		// The accumulated displacements were per tick; dividing by kDeltaTime turns them into
		// velocities.
		vectorLF2 /= 0.016666666666666666;
		Vector3 vel;
		vel.x = a.x;
		vel.y = a.y;
		vel.z = a.z;
		if (num > 0.0)
		{
			vel.x += (float)(lhs.x / num);
			vel.y += (float)(lhs.y / num);
			vel.z += (float)(lhs.z / num);
		}
		Quaternion a2 = Quaternion.LookRotation(vel);
		// The rotation slerps toward the hive direction plus the avoidance push at rate max(0.3,
		// speed/march)/60, so slow units still turn.
		float t = Mathf.Max(0.3f, this.speed / unitMarchMovementSpeed);
		ptr2 = Quaternion.Slerp(ptr2, a2, t * 0.016666668f);
		// Velocity is facing × speed plus the carry, so the unit moves where it faces, not
		// straight at the hive.
		ptr3.x = (float)(vector.x * this.speed + vectorLF2.x);
		ptr3.y = (float)(vector.y * this.speed + vectorLF2.y);
		ptr3.z = (float)(vector.z * this.speed + vectorLF2.z);
		vectorLF.x += ptr3.x * 0.016666666666666666;
		vectorLF.y += ptr3.y * 0.016666666666666666;
		vectorLF.z += ptr3.z * 0.016666666666666666;
		ptr.x = vectorLF.x - starData.uPosition.x;
		ptr.y = vectorLF.y - starData.uPosition.y;
		ptr.z = vectorLF.z - starData.uPosition.z;
		// Within 8000 of the hive the unit enters the hive's frame. Its velocity is un-rotated
		// into that frame, and lancers drop their leader link.
		if (num <= 8000.0)
		{
			sector.AlterEnemyAstroId(enemy.originAstroId, ref enemy);
			ptr3 = Maths.QInvRotate(ptr4.uRot, ptr3);
			if (this.protoId == 8113)
			{
				this.baseEnemyId = 0;
				this.baseId = 0;
			}
		}
	}

	/// <summary>
	/// Keeps a follower in a loose slot around its leader while the leader flies home. The follower
	/// moves only when both are in the same astro frame. It enters the hive's frame once the leader
	/// has.
	/// </summary>
	public void SeekToHive_Space_FollowLeader(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, ref EnemyData leaderEnemy, PrefabDesc pdesc)
	{
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		float unitMarchMovementSpeed = pdesc.unitMarchMovementSpeed;
		float b = pdesc.unitMaxMovementAcceleration;
		int astroId = enemy.astroId;
		VectorLF3 vectorLF = new VectorLF3(0.0, 0.0, 0.0);
		Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 a = new Vector3(0f, 0f, 0f);
		int num = this.baseId;
		// If the leader is in another frame, the slot is built around the frame origin with
		// identity rotation.
		if (leaderEnemy.astroId == astroId)
		{
			vectorLF = leaderEnemy.pos;
			quaternion = leaderEnemy.rot;
			a = leaderEnemy.vel;
		}
		Vector3 vector;
		Vector3 vector2;
		Maths.ForwardUp(quaternion, out vector, out vector2);
		Vector3 vector3 = Vector3.Cross(vector, vector2);
		// The wobble phase advances half a radian per second and is offset 0.43 per baseId, so
		// followers do not move in step.
		float num2 = (float)EnemyUnitComponent.gameTick * 0.016666668f * 0.5f + (float)num * 0.43f;
		// Slots sit 400 behind (200 for baseId 2 and 3) and the same distance to the side,
		// negative for baseId 1 and 3. The back distance wobbles ±100, the side ±20 and the height
		// ±80.
		float num3 = (float)((num == 2 || num == 3) ? 200 : 400);
		float num5 = (num == 1 || num == 3) ? (-num3) : num3;
		float num6 = Mathf.Cos(2f * num2 + 2f);
		float num7 = 80f * Mathf.Sin(3f * num2 + 3f) * num6;
		num3 += 100f * Mathf.Cos(num2);
		num5 += 20f * num6;
		Vector3 a2;
		a2.x = (float)(vectorLF.x - vector.x * num3 + vector3.x * num5 + vector2.x * num7 - ptr.x);
		a2.y = (float)(vectorLF.y - vector.y * num3 + vector3.y * num5 + vector2.y * num7 - ptr.y);
		a2.z = (float)(vectorLF.z - vector.z * num3 + vector3.z * num5 + vector2.z * num7 - ptr.z);
		float num8 = Mathf.Sqrt(a2.x * a2.x + a2.y * a2.y + a2.z * a2.z);
		if (num8 > 0f)
		{
			a2.x /= num8;
			a2.y /= num8;
			a2.z /= num8;
		}
		this.speed = ptr3.magnitude;
		float num9 = (this.speed > 20f) ? this.speed : 20f;
		float num10 = num8 / num9;
		num10 -= 0.016666668f;
		if (num10 < 0f)
		{
			num10 = 0f;
		}
		// Followers catch up at 2× march speed when more than 10 from the slot, otherwise 1.2×.
		// Acceleration is also doubled.
		float num11 = (num8 > 10f) ? (unitMarchMovementSpeed * 2f) : (unitMarchMovementSpeed * 1.2f);
		float a3 = b * 2f;
		float num12 = 0f;
		// Within 5 seconds of the slot the desired velocity blends toward the leader's velocity,
		// and it snaps at arrival.
		float num13 = num10 / 5f;
		if (num13 <= 0f)
		{
			ptr3.x = a.x;
			ptr3.y = a.y;
			ptr3.z = a.z;
		}
		else
		{
			Vector3 a4 = new Vector3(a2.x * num11, a2.y * num11, a2.z * num11);
			if (num13 < 1f)
			{
				float d = 1f - num13;
				a4.x = a4.x * num13 + a.x * d;
				a4.y = a4.y * num13 + a.y * d;
				a4.z = a4.z * num13 + a.z * d;
			}
			Vector3 vector4 = new Vector3(a4.x - ptr3.x, a4.y - ptr3.y, a4.z - ptr3.z);
			num12 = Mathf.Sqrt(vector4.x * vector4.x + vector4.y * vector4.y + vector4.z * vector4.z);
			float num14 = a3 * 0.016666668f;
			float num15 = num12 / num14;
			if (num15 > 1f)
			{
				vector4.x /= num15;
				vector4.y /= num15;
				vector4.z /= num15;
				num12 -= num14;
			}
			else
			{
				num12 = 0f;
			}
			ptr3.x += vector4.x;
			ptr3.y += vector4.y;
			ptr3.z += vector4.z;
		}
		ptr.x += ptr3.x * 0.016666666666666666;
		ptr.y += ptr3.y * 0.016666666666666666;
		ptr.z += ptr3.z * 0.016666666666666666;
		float num16 = num10 + num12 / a3;
		float num17 = num16 / 0.5f - 0.02f;
		// Followers turn at up to 45 degrees per second, faster than leaders.
		float d2 = 45f;
		float num18 = 1f - num16 / (360f / d2);
		if (num17 <= 0f)
		{
			ptr2 = quaternion;
		}
		else if (num17 < 1f)
		{
			ptr2 = Quaternion.Slerp(quaternion, ptr2, num17 * num17);
		}
		else if (num18 > 0f)
		{
			num18 += 0.3f;
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion, 0.016666668f * d2 * num18);
		}
		else if (ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z > 0.01f)
		{
			Quaternion quaternion2 = Quaternion.LookRotation(ptr3, new Vector3(0f, 1f, 0f));
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion2, 0.016666668f * d2);
		}
		// The follower switches frames once its leader has reached its origin frame, so the group
		// enters together.
		if (leaderEnemy.astroId == leaderEnemy.originAstroId)
		{
			sector.AlterEnemyAstroId(enemy.originAstroId, ref enemy);
			ptr3 = Maths.QInvRotate(sector.astros[enemy.originAstroId - 1000000].uRot, ptr3);
			if (this.protoId == 8113)
			{
				this.baseEnemyId = 0;
				this.baseId = 0;
			}
		}
	}

	/// <summary>
	/// Ground march toward the queued assault point. It keeps a height offset and, for protoId
	/// 8128, pushes apart from other units of that type. On arrival it marks the assault reached
	/// and returns to SeekForm; hatred overrides to Engage.
	/// </summary>
	public void RunBehavior_SeekTarget_Ground(PlanetFactory factory, ref EnemyData enemy)
	{
		// With nothing queued the unit coasts one tick and goes to SeekForm, or to Engage when it
		// has a hatred target.
		if (this.assaults.count == 0)
		{
			ref VectorLF3 ptr = ref enemy.pos;
			ref Vector3 ptr8 = ref enemy.vel;
			ptr.x += ptr8.x * 0.016666666666666666;
			ptr.y += ptr8.y * 0.016666666666666666;
			ptr.z += ptr8.z * 0.016666666666666666;
			this.anim = 0f;
			this.steering = 0f;
			this.speed = ptr8.magnitude;
			this.behavior = EEnemyBehavior.SeekForm;
			if (this.hatred.max.target > 0)
			{
				this.behavior = EEnemyBehavior.Engage;
			}
			return;
		}
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
		// The speed factor 0.7 + 0.03 × level is not capped here. The result only caps march
		// speed, so the unit never exceeds its march speed.
		float num = prefabDesc.unitMaxMovementSpeed * ((float)this.level * 0.03f + 0.7f);
		float a = prefabDesc.unitMarchMovementSpeed;
		a = ((a < num) ? a : num);
		float unitMaxMovementAcceleration = prefabDesc.unitMaxMovementAcceleration;
		ref VectorLF3 ptr2 = ref enemy.pos;
		ref Quaternion ptr3 = ref enemy.rot;
		ref Vector3 ptr4 = ref enemy.vel;
		ref Vector3 ptr5 = ref this.assaults.target;
		Vector3 a2;
		Vector3 a3;
		Maths.ForwardRight(ptr3, out a2, out a3);
		float num2 = ptr5.x - (float)ptr2.x;
		float num3 = ptr5.y - (float)ptr2.y;
		float num4 = ptr5.z - (float)ptr2.z;
		float num5 = Mathf.Sqrt((float)(ptr2.x * ptr2.x + ptr2.y * ptr2.y + ptr2.z * ptr2.z));
		// The height difference has no clamp on this path, so the unit follows the assault point's
		// altitude.
		float num6 = (ptr5.x * ptr5.x + ptr5.y * ptr5.y + ptr5.z * ptr5.z - (float)(ptr2.x * ptr2.x + ptr2.y * ptr2.y + ptr2.z * ptr2.z)) / (num5 * 2f);
		float num7 = (float)ptr2.x / num5;
		float num8 = (float)ptr2.y / num5;
		float num9 = (float)ptr2.z / num5;
		float num10 = num2 * num7 + num3 * num8 + num4 * num9;
		num10 -= num6 / 1.2f;
		num2 -= num7 * num10;
		num3 -= num8 * num10;
		num4 -= num9 * num10;
		float num11 = Mathf.Sqrt(num2 * num2 + num3 * num3 + num4 * num4);
		// The distance is never less than the remaining vertical gap, so a target straight
		// overhead still counts as far.
		num11 = ((num11 > -num10) ? num11 : (-num10));
		float d = a / num11;
		num2 *= d;
		num4 *= d;
		num3 *= d;
		float num12 = num11 / a;
		// Acceleration is divided by clamp(distance/speed, 2, 6)/2.
		float num13 = (num12 > 2f) ? ((num12 > 6f) ? 6f : num12) : 2f;
		num13 /= 2f;
		unitMaxMovementAcceleration /= num13;
		float num14 = num2 - ptr4.x;
		float num15 = num3 - ptr4.y;
		float num16 = num4 - ptr4.z;
		float num17 = Mathf.Sqrt(num14 * num14 + num15 * num15 + num16 * num16) / (unitMaxMovementAcceleration * 0.016666668f);
		if (num17 > 1f)
		{
			num14 /= num17;
			num15 /= num17;
			num16 /= num17;
		}
		ptr4.x += num14;
		ptr4.y += num15;
		ptr4.z += num16;
		if (this.protoId == 8128)
		{
			this.repulsion.x *= 0.87f;
			this.repulsion.y *= 0.87f;
			this.repulsion.z *= 0.87f;
			DataPool<EnemyUnitComponent> units = factory.enemySystem.units;
			if (units.cursor > 1)
			{
				this.stateTick++;
				int num18 = this.stateTick % units.cursor;
				// One other unit is checked per tick round-robin. Index 0, the unit's own id and
				// other protoIds are skipped.
				if (num18 != 0 && num18 != this.id && units.buffer[num18].protoId == this.protoId)
				{
					ref EnemyUnitComponent ptr6 = ref units.buffer[num18];
					ref VectorLF3 ptr7 = ref factory.enemyPool[ptr6.enemyId].pos;
					double num19 = 0.0;
					double num20 = 0.0;
					num20 = ptr7.x - ptr2.x;
					num19 += num20 * num20;
					if (num19 >= -10.0 && num19 <= 10.0)
					{
						num20 = ptr7.y - ptr2.y;
						num19 += num20 * num20;
						if (num19 >= -10.0 && num19 <= 10.0)
						{
							num20 = ptr7.z - ptr2.z;
							num19 += num20 * num20;
							if (num19 >= -10.0 && num19 <= 10.0)
							{
								// The weight is 2.5/d², capped at 1 below about 1.58 and zero when
								// d² > 10, about 3.16. The push is made tangent to the planet and
								// capped at length 1.
								num19 /= 2.5;
								num19 = 1.0 / num19;
								if (num19 > 1.0)
								{
									num19 = 1.0;
								}
								else if (num19 < 0.25)
								{
									num19 = 0.0;
								}
								if (num19 > 0.0)
								{
									this.repulsion.x += (float)((ptr2.x - ptr7.x) * num19);
									this.repulsion.y += (float)((ptr2.y - ptr7.y) * num19);
									this.repulsion.z += (float)((ptr2.z - ptr7.z) * num19);
									float num21 = this.repulsion.x * num7 + this.repulsion.y * num8 + this.repulsion.z * num9;
									this.repulsion.x -= num7 * num21;
									this.repulsion.y -= num8 * num21;
									this.repulsion.z -= num9 * num21;
									float num22 = this.repulsion.x * this.repulsion.x + this.repulsion.y * this.repulsion.y + this.repulsion.z * this.repulsion.z;
									if (num22 > 1f)
									{
										float d2 = 1f / Mathf.Sqrt(num22);
										this.repulsion.x *= d2;
										this.repulsion.y *= d2;
										this.repulsion.z *= d2;
									}
								}
							}
						}
					}
				}
			}
			ptr4.x += this.repulsion.x;
			ptr4.y += this.repulsion.y;
			ptr4.z += this.repulsion.z;
		}
		ptr2.x += ptr4.x * 0.016666666666666666;
		ptr2.y += ptr4.y * 0.016666666666666666;
		ptr2.z += ptr4.z * 0.016666666666666666;
		float num23 = ptr4.x * ptr4.x + ptr4.y * ptr4.y + ptr4.z * ptr4.z;
		this.speed = Mathf.Sqrt(num23);
		if (num23 > 0.01f)
		{
			Quaternion quaternion;
			// Faces along the velocity with the planet outward as up, turning 10% per tick.
			Maths.LookRotation(ptr4.x / this.speed, ptr4.y / this.speed, ptr4.z / this.speed, num7, num8, num9, out quaternion);
			ptr3 = Quaternion.Slerp(ptr3, quaternion, 0.1f);
		}
		this.anim = 0f;
		this.steering = Vector3.Dot(Maths.Forward(ptr3) - a2, a3);
		// Inside unitAssaultArriveRange the queue's ArriveTarget runs and the unit returns to
		// SeekForm. A hatred target checked after this still wins.
		if (num11 < prefabDesc.unitAssaultArriveRange)
		{
			this.assaults.ArriveTarget();
			this.behavior = EEnemyBehavior.SeekForm;
		}
		if (this.hatred.max.target > 0)
		{
			this.behavior = EEnemyBehavior.Engage;
		}
	}

	/// <summary>
	/// Space march dispatch. With assaults queued, protoId 8111 and 8113 have their own march and
	/// others do nothing. With none queued, the unit coasts, drops its leader link and returns to
	/// SeekForm. A hatred target turns any outcome into Engage.
	/// </summary>
	public void RunBehavior_SeekTarget_Space(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, ref AnimData animData, EAggressiveLevel aggressiveLevel)
	{
		if (this.assaults.count > 0)
		{
			PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
			int num = this.protoId;
			if (num != 8111)
			{
				if (num == 8113)
				{
					this.RunBehavior_SeekTarget_SLancer(sector, hive, ref enemy, ref animData, prefabDesc, aggressiveLevel);
				}
			}
			else
			{
				this.RunBehavior_SeekTarget_SFortress(sector, hive, ref enemy, prefabDesc, aggressiveLevel);
			}
		}
		else
		{
			enemy.pos.x += enemy.vel.x * 0.016666666666666666;
			enemy.pos.y += enemy.vel.y * 0.016666666666666666;
			enemy.pos.z += enemy.vel.z * 0.016666666666666666;
			this.anim = 0f;
			this.steering = 0f;
			this.speed = enemy.vel.magnitude;
			// Clearing baseId and baseEnemyId releases the follower so it returns on its own.
			this.baseEnemyId = 0;
			this.baseId = 0;
			this.behavior = EEnemyBehavior.SeekForm;
		}
		if (this.hatred.max.target > 0)
		{
			this.behavior = EEnemyBehavior.Engage;
		}
	}

	/// <summary>
	/// Lancer march. While still in the hive's frame it launches, some lanes with a vertical hop,
	/// and after 480 ticks it switches into the star frame. In the star frame it flies to the
	/// target point alone or with its leader. It fires when aggressive.
	/// </summary>
	public void RunBehavior_SeekTarget_SLancer(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, ref AnimData anim, PrefabDesc pdesc, EAggressiveLevel aggressiveLevel)
	{
		StarData starData = hive.starData;
		int astroId = enemy.astroId;
		if (astroId == hive.hiveAstroId)
		{
			this.stateTick++;
			// A negative stateTick is a launch delay; the unit does not move until it reaches 0.
			if (this.stateTick < 0)
			{
				return;
			}
			ref VectorLF3 ptr = ref enemy.pos;
			ref Quaternion ptr2 = ref enemy.rot;
			ref Vector3 ptr3 = ref enemy.vel;
			float unitMarchMovementSpeed = pdesc.unitMarchMovementSpeed;
			float unitMaxMovementAcceleration = pdesc.unitMaxMovementAcceleration;
			// Units whose group (port−1)%40/5 is 2 or more hop upward for their first 120 ticks.
			// The vertical speed is −20t(t − 3) for t in seconds, which peaks at 45 at 1.5 s and
			// is 40 at 2 s.
			if ((enemy.port - 1) % 40 / 5 % 8 - 2 >= 0 && this.stateTick < 120)
			{
				float num = (float)((double)this.stateTick * 0.016666666666666666);
				ptr3.y = -20f * num * (num - 3f);
			}
			else
			{
				// Other units speed up along their facing by accel/60 per tick until they reach
				// march speed.
				if (this.speed < unitMarchMovementSpeed)
				{
					this.speed += unitMaxMovementAcceleration * 0.016666668f;
				}
				ptr3 = Maths.Forward(ptr2) * this.speed;
			}
			ptr.x += ptr3.x * 0.016666666666666666;
			ptr.y += ptr3.y * 0.016666666666666666;
			ptr.z += ptr3.z * 0.016666666666666666;
			if (this.stateTick > 480)
			{
				this.stateTick = 0;
				// After 480 ticks the unit enters the star frame. Its velocity is un-rotated out
				// of the hive frame and the hive's velocity there is added.
				hive.sector.AlterEnemyAstroId(starData.astroId, ref enemy);
				AstroData astroData = sector.astros[hive.hiveAstroId - 1000000];
				Vector3 a;
				astroData.VelocityU(ref enemy.pos, out a);
				ptr3 = Maths.QInvRotate(astroData.uRot, ptr3) + a;
			}
		}
		else if (astroId == starData.astroId)
		{
			// In the star frame a leaderless unit seeks the target point; a follower tracks its
			// leader's slot.
			if (this.baseEnemyId == 0)
			{
				this.SeekToTargetPoint_Space(sector, hive, ref enemy, pdesc);
			}
			else
			{
				ref EnemyData ptr4 = ref sector.enemyPool[this.baseEnemyId];
				this.SeekToTargetPoint_Space_FollowLeader(sector, hive, ref enemy, ref ptr4, pdesc);
			}
		}
		anim.power = this.speed / pdesc.unitMarchMovementSpeed;
		if (anim.power > 1f)
		{
			anim.power = 1f;
		}
		if (aggressiveLevel > EAggressiveLevel.Passive)
		{
			this.Attack_SLancer(sector, hive, ref enemy, pdesc);
		}
	}

	public void RunBehavior_SeekTarget_SFortress(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, PrefabDesc pdesc, EAggressiveLevel aggressiveLevel)
	{
	}

	/// <summary>
	/// Flies a leaderless lancer from the hive to a staging point beyond its assault target. It
	/// uses cruise speed, planet avoidance, and carry from the hive's and the target's motion.
	/// Within 100 of the point it switches to ApproachTarget.
	/// </summary>
	public void SeekToTargetPoint_Space(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, PrefabDesc pdesc)
	{
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		float unitMarchMovementSpeed = pdesc.unitMarchMovementSpeed;
		float b = pdesc.unitMaxMovementAcceleration;
		StarData starData = hive.starData;
		VectorLF3 vectorLF;
		vectorLF.x = ptr.x + starData.uPosition.x;
		vectorLF.y = ptr.y + starData.uPosition.y;
		vectorLF.z = ptr.z + starData.uPosition.z;
		int targetAstroId = this.assaults.targetAstroId;
		ref AstroData ptr4 = ref (targetAstroId > 1000000) ? ref sector.astros[targetAstroId - 1000000] : ref sector.galaxyAstros[targetAstroId];
		// The staging point is 2500 along the assault direction, minus repulsion × 4330, rotated
		// into universe space around the target.
		VectorLF3 a = ptr4.uPos + Maths.QRotateLF(ptr4.uRot, this.assaults.target * 2500f - this.repulsion * 4330f);
		VectorLF3 lhs;
		lhs.x = a.x - vectorLF.x;
		lhs.y = a.y - vectorLF.y;
		lhs.z = a.z - vectorLF.z;
		double num = Math.Sqrt(lhs.x * lhs.x + lhs.y * lhs.y + lhs.z * lhs.z);
		VectorLF3 vectorLF2 = Maths.Forward(ptr2);
		VectorLF3 vectorLF3 = new VectorLF3(0f, 0f, 0f);
		Vector3 a2 = new VectorLF3(0f, 0f, 0f);
		int astroId = hive.starData.astroId;
		// The cruise speed is about 0.382 × distance + 100. The cap is the larger of march speed
		// and distance/80, so long trips can exceed march speed.
		double num3 = num / (this.speed + 0.1) * 0.382;
		float num4 = (float)(num / 80.0);
		num4 = ((num4 > unitMarchMovementSpeed) ? num4 : unitMarchMovementSpeed);
		float b2 = 100f;
		float num5 = (float)(this.speed * num3) + b2;
		if (num5 > num4)
		{
			num5 = num4;
		}
		float num6 = 0.016666668f * b;
		float num7 = num6 * 0.5f;
		if (this.speed < num5 - num6)
		{
			this.speed += num6;
		}
		else if (this.speed > num5 + num7)
		{
			this.speed -= num7;
		}
		else
		{
			this.speed = num5;
		}
		// As in SeekToHive, num8 is 1, so the planet search runs every tick; it includes the star
		// id.
		int num8 = 1;
		if (num8 == 1 || ((long)this.enemyId + EnemyUnitComponent.gameTick) % 60L % (long)num8 == 0L)
		{
			int result = -1;
			double num10 = 0.0;
			double num11 = 1E+40;
			int planetCount = hive.starData.planetCount;
			float num12 = 5000f + this.speed;
			for (int i = astroId; i <= astroId + planetCount; i++)
			{
				float uRadius = sector.galaxyAstros[i].uRadius;
				if (!((double)uRadius < 1.0))
				{
					float num13 = uRadius + num12;
					VectorLF3 lhs2 = vectorLF - sector.galaxyAstros[i].uPos;
					double num14 = lhs2.x * lhs2.x + lhs2.y * lhs2.y + lhs2.z * lhs2.z;
					double num15 = -(vectorLF2.x * lhs2.x + vectorLF2.y * lhs2.y + vectorLF2.z * lhs2.z);
					if (num15 > 0.0 || num14 < (double)(uRadius * uRadius * 7f))
					{
						if (num14 < num11 && num14 < (double)(num13 * num13))
						{
							num10 = ((num15 < 0.0) ? 0.0 : num15);
							result = i;
							num11 = num14;
						}
					}
				}
			}
			if (result > 0)
			{
				ref AstroData ptr5 = ref sector.galaxyAstros[result];
				float num16 = ptr5.uRadius;
				if (result % 100 == 0)
				{
					num16 *= 2.5f;
				}
				double num17 = 1.0;
				VectorLF3 lhs3 = ptr5.uPosNext - ptr5.uPos;
				double num18 = Math.Max(num17, (lhs3.magnitude - 0.5) * 0.6);
				double num19 = 2.0;
				double num20 = Math.Sqrt(num11);
				double num21 = 1.0 + 1600.0 / (double)num16;
				double num22 = 1.0 + 250.0 / (double)num16;
				num21 *= num18 * num18;
				double num23 = num20 - (double)num16 * 0.82;
				if (num23 < 1.0)
				{
					num23 = 1.0;
				}
				// The push strength is the same as in SeekToHive, (speed − 6)/(d − 0.82R) × 0.6 −
				// 0.01, clamped to 0..1.5.
				double num24 = (double)(this.speed - 6f) / num23 * 0.6 - 0.01;
				if (num24 > 1.5)
				{
					num24 = 1.5;
				}
				else if (num24 < 0.0)
				{
					num24 = 0.0;
				}
				VectorLF3 vectorLF4;
				vectorLF4.x = vectorLF.x - ptr5.uPos.x;
				vectorLF4.y = vectorLF.y - ptr5.uPos.y;
				vectorLF4.z = vectorLF.z - ptr5.uPos.z;
				VectorLF3 vectorLF5 = vectorLF4 + vectorLF2 * num10;
				double num25 = vectorLF5.magnitude / (double)num16;
				if (num25 < num19)
				{
					double num26 = (num25 - 1.0) / (num19 - 1.0);
					if (num26 < 0.0)
					{
						num26 = 0.0;
					}
					num26 = 1.0 - num26 * num26;
					a2 = (vectorLF5.normalized * (num24 * num24 * num26 * 2.0));
				}
				double num27 = num20 / (double)num16;
				num27 *= num27;
				num27 = (num21 - num27) / (num21 - num22);
				if (num27 > 1.0)
				{
					num27 = 1.0;
				}
				else if (num27 < 0.0)
				{
					num27 = 0.0;
				}
				if (num27 > 0.0)
				{
					VectorLF3 result2;
					Maths.QInvRotateLF_refout(ref ptr5.uRot, ref vectorLF4, out result2);
					VectorLF3 result3;
					EnemyUnitComponent.lpos2upos_out(ref ptr5.uPosNext, ref ptr5.uRotNext, ref result2, out result3);
					num27 = (3.0 - num27 - num27) * num27 * num27;
					vectorLF3.x = (result3.x - vectorLF.x) * num27;
					vectorLF3.y = (result3.y - vectorLF.y) * num27;
					vectorLF3.z = (result3.z - vectorLF.z) * num27;
				}
			}
		}
		ref AstroData ptr6 = ref sector.astros[hive.hiveAstroId - 1000000];
		VectorLF3 lhs4;
		lhs4.x = vectorLF.x - ptr6.uPos.x;
		lhs4.y = vectorLF.y - ptr6.uPos.y;
		lhs4.z = vectorLF.z - ptr6.uPos.z;
		double num28 = lhs4.x * lhs4.x + lhs4.y * lhs4.y + lhs4.z * lhs4.z;
		// The hive carry applies within 12000 of the hive astro (the bound is squared). Its
		// weight, 1 − (d − 7000)/5000 squared, is full within 7000 and gone at 12000, then
		// smoothstepped.
		if (num28 <= 144000000.0)
		{
			num28 = Math.Sqrt(num28);
			double num29 = 1.0 - (num28 - 7000.0) / 5000.0;
			num29 *= num29;
			if (num29 > 1.0)
			{
				num29 = 1.0;
			}
			else if (num29 < 0.0)
			{
				num29 = 0.0;
			}
			if (num29 > 0.0)
			{
				VectorLF3 result4;
				Maths.QInvRotateLF_refout(ref ptr6.uRot, ref lhs4, out result4);
				VectorLF3 result5;
				EnemyUnitComponent.lpos2upos_out(ref ptr6.uPosNext, ref ptr6.uRotNext, ref result4, out result5);
				num29 = (3.0 - num29 - num29) * num29 * num29;
				vectorLF3.x += (result5.x - vectorLF.x) * num29;
				vectorLF3.y += (result5.y - vectorLF.y) * num29;
				vectorLF3.z += (result5.z - vectorLF.z) * num29;
			}
		}
		VectorLF3 lhs5;
		lhs5.x = vectorLF.x - ptr4.uPos.x;
		lhs5.y = vectorLF.y - ptr4.uPos.y;
		lhs5.z = vectorLF.z - ptr4.uPos.z;
		double num30 = lhs5.x * lhs5.x + lhs5.y * lhs5.y + lhs5.z * lhs5.z;
		// The target carry applies within 6500 of the target (the bound is squared). It is full
		// within 5500 and gone at 6500, so the unit takes on the target's motion as it arrives.
		if (num30 <= 42250000.0)
		{
			num30 = Math.Sqrt(num30);
			double num31 = 1.0 - (num30 - 5500.0) / 1000.0;
			num31 *= num31;
			if (num31 > 1.0)
			{
				num31 = 1.0;
			}
			else if (num31 < 0.0)
			{
				num31 = 0.0;
			}
			if (num31 > 0.0)
			{
				VectorLF3 result6;
				Maths.QInvRotateLF_refout(ref ptr4.uRot, ref lhs5, out result6);
				VectorLF3 result7;
				EnemyUnitComponent.lpos2upos_out(ref ptr4.uPosNext, ref ptr4.uRotNext, ref result6, out result7);
				num31 = (3.0 - num31 - num31) * num31 * num31;
				vectorLF3.x += (result7.x - vectorLF.x) * num31;
				vectorLF3.y += (result7.y - vectorLF.y) * num31;
				vectorLF3.z += (result7.z - vectorLF.z) * num31;
			}
		}
		// Per-tick displacements are turned into velocity by dividing by kDeltaTime.
		vectorLF3 /= 0.016666666666666666;
		Vector3 vel;
		vel.x = a2.x;
		vel.y = a2.y;
		vel.z = a2.z;
		if (num > 0.0)
		{
			vel.x += (float)(lhs.x / num);
			vel.y += (float)(lhs.y / num);
			vel.z += (float)(lhs.z / num);
		}
		// Heading and velocity are built as in SeekToHive: facing × speed plus carry.
		Quaternion a3 = Quaternion.LookRotation(vel);
		float t = Mathf.Max(0.3f, this.speed / unitMarchMovementSpeed);
		ptr2 = Quaternion.Slerp(ptr2, a3, t * 0.016666668f);
		ptr3.x = (float)(vectorLF2.x * this.speed + vectorLF3.x);
		ptr3.y = (float)(vectorLF2.y * this.speed + vectorLF3.y);
		ptr3.z = (float)(vectorLF2.z * this.speed + vectorLF3.z);
		vectorLF.x += ptr3.x * 0.016666666666666666;
		vectorLF.y += ptr3.y * 0.016666666666666666;
		vectorLF.z += ptr3.z * 0.016666666666666666;
		ptr.x = vectorLF.x - starData.uPosition.x;
		ptr.y = vectorLF.y - starData.uPosition.y;
		ptr.z = vectorLF.z - starData.uPosition.z;
		// Arrival within 100 starts ApproachTarget with a fresh stateTick.
		if (num <= 100.0)
		{
			this.behavior = EEnemyBehavior.ApproachTarget;
			this.stateTick = 0;
		}
	}

	/// <summary>
	/// Keeps a follower in its slot around the leader on the way to the target. The slot is the
	/// same as SeekToHive_Space_FollowLeader, but catch-up speed comes from the leader's actual
	/// speed. It enters ApproachTarget when the leader does.
	/// </summary>
	public void SeekToTargetPoint_Space_FollowLeader(SpaceSector sector, EnemyDFHiveSystem hive, ref EnemyData enemy, ref EnemyData leaderEnemy, PrefabDesc pdesc)
	{
		ref VectorLF3 ptr = ref enemy.pos;
		ref Quaternion ptr2 = ref enemy.rot;
		ref Vector3 ptr3 = ref enemy.vel;
		float b = pdesc.unitMaxMovementAcceleration;
		int astroId = enemy.astroId;
		VectorLF3 vectorLF = new VectorLF3(0.0, 0.0, 0.0);
		Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 a = new Vector3(0f, 0f, 0f);
		int num = this.baseId;
		if (leaderEnemy.astroId == astroId)
		{
			vectorLF = leaderEnemy.pos;
			quaternion = leaderEnemy.rot;
			a = leaderEnemy.vel;
		}
		Vector3 vector;
		Vector3 vector2;
		Maths.ForwardUp(quaternion, out vector, out vector2);
		Vector3 vector3 = Vector3.Cross(vector, vector2);
		float num2 = (float)EnemyUnitComponent.gameTick * 0.016666668f * 0.5f + (float)num * 0.43f;
		float num3 = (float)((num == 2 || num == 3) ? 200 : 400);
		float num5 = (num == 1 || num == 3) ? (-num3) : num3;
		float num6 = Mathf.Cos(2f * num2 + 2f);
		float num7 = 80f * Mathf.Sin(3f * num2 + 3f) * num6;
		num3 += 100f * Mathf.Cos(num2);
		num5 += 20f * num6;
		Vector3 a2;
		a2.x = (float)(vectorLF.x - vector.x * num3 + vector3.x * num5 + vector2.x * num7 - ptr.x);
		a2.y = (float)(vectorLF.y - vector.y * num3 + vector3.y * num5 + vector2.y * num7 - ptr.y);
		a2.z = (float)(vectorLF.z - vector.z * num3 + vector3.z * num5 + vector2.z * num7 - ptr.z);
		float num8 = Mathf.Sqrt(a2.x * a2.x + a2.y * a2.y + a2.z * a2.z);
		if (num8 > 0f)
		{
			a2.x /= num8;
			a2.y /= num8;
			a2.z /= num8;
		}
		float magnitude = a.magnitude;
		this.speed = ptr3.magnitude;
		float num9 = (this.speed > 20f) ? this.speed : 20f;
		float num10 = num8 / num9;
		num10 -= 0.016666668f;
		if (num10 < 0f)
		{
			num10 = 0f;
		}
		// The catch-up speed is 5× the leader's speed when more than 10 from the slot and 1.2×
		// otherwise, so followers keep up whatever the leader's pace.
		float num11 = (num8 > 10f) ? (magnitude * 5f) : (magnitude * 1.2f);
		float a3 = b * 2f;
		float num12 = 0f;
		float num13 = num10 / 5f;
		if (num13 <= 0f)
		{
			ptr3.x = a.x;
			ptr3.y = a.y;
			ptr3.z = a.z;
		}
		else
		{
			Vector3 a4 = new Vector3(a2.x * num11, a2.y * num11, a2.z * num11);
			if (num13 < 1f)
			{
				float d = 1f - num13;
				a4.x = a4.x * num13 + a.x * d;
				a4.y = a4.y * num13 + a.y * d;
				a4.z = a4.z * num13 + a.z * d;
			}
			Vector3 vector4 = new Vector3(a4.x - ptr3.x, a4.y - ptr3.y, a4.z - ptr3.z);
			num12 = Mathf.Sqrt(vector4.x * vector4.x + vector4.y * vector4.y + vector4.z * vector4.z);
			float num14 = a3 * 0.016666668f;
			float num15 = num12 / num14;
			if (num15 > 1f)
			{
				vector4.x /= num15;
				vector4.y /= num15;
				vector4.z /= num15;
				num12 -= num14;
			}
			else
			{
				num12 = 0f;
			}
			ptr3.x += vector4.x;
			ptr3.y += vector4.y;
			ptr3.z += vector4.z;
		}
		ptr.x += ptr3.x * 0.016666666666666666;
		ptr.y += ptr3.y * 0.016666666666666666;
		ptr.z += ptr3.z * 0.016666666666666666;
		float num16 = num10 + num12 / a3;
		float num17 = num16 / 0.5f - 0.02f;
		float d2 = 45f;
		float num18 = 1f - num16 / (360f / d2);
		if (num17 <= 0f)
		{
			ptr2 = quaternion;
		}
		else if (num17 < 1f)
		{
			ptr2 = Quaternion.Slerp(quaternion, ptr2, num17 * num17);
		}
		else if (num18 > 0f)
		{
			num18 += 0.3f;
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion, 0.016666668f * d2 * num18);
		}
		else if (ptr3.x * ptr3.x + ptr3.y * ptr3.y + ptr3.z * ptr3.z > 0.01f)
		{
			Quaternion quaternion2 = Quaternion.LookRotation(ptr3, new Vector3(0f, 1f, 0f));
			ptr2 = Quaternion.RotateTowards(ptr2, quaternion2, 0.016666668f * d2);
		}
		// The follower reads the leader's unit state and follows it into ApproachTarget.
		if (hive.units.buffer[leaderEnemy.unitId].behavior == EEnemyBehavior.ApproachTarget)
		{
			this.behavior = EEnemyBehavior.ApproachTarget;
			this.stateTick = 0;
		}
	}

	/// <summary>
	/// Turns a position in an astro's local frame into universe space: rotate by _urot, then add
	/// _upos. Callers pass uPosNext/uRotNext to get where a frame-fixed point will be next tick.
	/// </summary>
	public static void lpos2upos_out(ref VectorLF3 _upos, ref Quaternion _urot, ref VectorLF3 _lpos, out VectorLF3 _result)
	{
		double num = 2.0 * _lpos.x;
		double num2 = 2.0 * _lpos.y;
		double num3 = 2.0 * _lpos.z;
		// This expands 2(w² − ½)v + 2w(q × v) + 2q(q · v), the rotation of v by a unit quaternion,
		// computed in double precision.
		double num4 = (double)_urot.w * (double)_urot.w - 0.5;
		double num5 = (double)_urot.x * num + (double)_urot.y * num2 + (double)_urot.z * num3;
		_result.x = num * num4 + ((double)_urot.y * num3 - (double)_urot.z * num2) * (double)_urot.w + (double)_urot.x * num5 + _upos.x;
		_result.y = num2 * num4 + ((double)_urot.z * num - (double)_urot.x * num3) * (double)_urot.w + (double)_urot.y * num5 + _upos.y;
		_result.z = num3 * num4 + ((double)_urot.x * num2 - (double)_urot.y * num) * (double)_urot.w + (double)_urot.z * num5 + _upos.z;
	}

	/// <summary>
	/// Ground sensing for aggression above Passive. It adds hatred for nearby buildings, crafts in
	/// range, the unit's assault target object, and the local player, with the player weighted by
	/// how close they are to the assault point or to the unit's base.
	/// </summary>
	public void SensorLogic_Ground(ref EnemyData enemy, PlanetFactory factory, int hatred_max_sense, EAggressiveLevel aggressiveLevel)
	{
		if (aggressiveLevel <= EAggressiveLevel.Passive)
		{
			return;
		}
		PrefabDesc[] prefabDescByModelIndex = SpaceSector.PrefabDescByModelIndex;
		PrefabDesc prefabDesc = prefabDescByModelIndex[(int)enemy.modelIndex];
		float num = 1f;
		// Sensor range multipliers: Rampage 1.4, Sharp 1.2, Normal 1, Torpid 0.85. Any other level
		// above Passive keeps 1.
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Rampage:
			num = 1.4f;
			break;
		case EAggressiveLevel.Sharp:
			num = 1.2f;
			break;
		case EAggressiveLevel.Normal:
			num = 1f;
			break;
		case EAggressiveLevel.Torpid:
			num = 0.85f;
			break;
		}
		float num2 = prefabDesc.unitSensorRange * num;
		float num3 = num2 * num2;
		// Player detection reaches 1.45 × range plus the player's shield radius.
		float num4 = num2 * 1.45f + factory.skillSystem.playerEnergyShieldRadius;
		// num5 is the cell count for the hash mask, (range − 5)/40 + 1; for example range 85 gives
		// 3.
		int num5 = (int)(num2 - 5f) / 40 + 1;
		EntityData[] entityPool = factory.entityPool;
		int entityCursor = factory.entityCursor;
		float x = (float)enemy.pos.x;
		float y = (float)enemy.pos.y;
		float z = (float)enemy.pos.z;
		// An entity is a candidate only when all its simpleHash bits lie inside this mask. That
		// cheap test runs before any distance math.
		uint num6 = SimpleHash.GenerateHashMask(x, y, z, num5);
		int num7 = 20;
		int num8 = 0;
		int num9 = 0;
		bool flag = false;
		// Scans all entities by index from 1 and considers only those with modelIndex at least 44.
		for (int i = 1; i < entityCursor; i++)
		{
			if (entityPool[i].modelIndex >= 44)
			{
				ref EntityData ptr = ref entityPool[i];
				if ((ptr.simpleHash.bits & num6) == ptr.simpleHash.bits)
				{
					float num10 = ptr.pos.x - x;
					float num11 = ptr.pos.y - y;
					float num12 = ptr.pos.z - z;
					float num13 = num3 - (num10 * num10 + num11 * num11 + num12 * num12);
					if (num13 > 0f)
					{
						PrefabDesc prefabDesc2 = prefabDescByModelIndex[(int)ptr.modelIndex];
						// The score is (range² − d²)/range/5 plus min(20, that × (height +
						// width)). For range 40, d 20 and size 4 this is 6 + min(20, 24) = 26.
						float num14 = num13 / num2 / 5f;
						float b = num14 * (prefabDesc2.roughHeight + prefabDesc2.roughWidth);
						if (b > 20f)
						{
							b = 20f;
						}
						num14 += b;
						// Tracks the best score. flag marks a best entity that has not yet been
						// given hatred.
						if (num14 > (float)num8)
						{
							num8 = (int)num14;
							num9 = i;
							flag = true;
						}
						// The first 20 buildings in range each get hatred of at least 8. Once that
						// budget is spent, only the best-scoring remaining one is added after the
						// loop.
						if (num14 > 0f && num7 > 0)
						{
							if (num14 < 8f)
							{
								num14 = 8f;
							}
							this.hatred.HateTarget(i, (int)num14, hatred_max_sense, EHatredOperation.Add);
							num7--;
							flag = false;
						}
					}
				}
			}
		}
		if (num9 > 0 & flag)
		{
			this.hatred.HateTarget(num9, num8, hatred_max_sense, EHatredOperation.Add);
		}
		CraftData[] craftPool = factory.craftPool;
		HashSystem hashSystemDynamic = factory.hashSystemDynamic;
		int[] hashPool = hashSystemDynamic.hashPool;
		int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
		// Crafts are found through the dynamic hash around the unit; type 6 entries index
		// craftPool.
		hashSystemDynamic.GetBucketIdxesInArea(enemy.pos, num2);
		int activeBucketsCount = hashSystemDynamic.activeBucketsCount;
		for (int j = 0; j < activeBucketsCount; j++)
		{
			int num15 = hashSystemDynamic.activeBuckets[j];
			int num16 = bucketOffsets[num15];
			int num17 = hashSystemDynamic.bucketCursors[num15];
			for (int k = 0; k < num17; k++)
			{
				int num18 = num16 + k;
				int num19 = hashPool[num18];
				if (num19 != 0 && num19 >> 28 == 6)
				{
					int num20 = num19 & 268435455;
					ref CraftData ptr2 = ref craftPool[num20];
					if (ptr2.id == num20 && !ptr2.isInvincible)
					{
						float num21 = (float)(ptr2.pos - enemy.pos).sqrMagnitude;
						if (num21 < num3)
						{
							// Craft hatred is (range − d) × 2 × multiplier, rounded to the nearest
							// integer.
							this.hatred.HateTarget(EObjectType.Craft, num20, (int)((num2 - Mathf.Sqrt(num21)) * 2f * num + 0.5f), hatred_max_sense, EHatredOperation.Add);
						}
					}
				}
			}
		}
		hashSystemDynamic.ClearActiveBuckets();
		// The assault target object gets a flat 60, except that the particular value 1006632961
		// counts only while local_player_grounded_alive.
		if (this.assaults.count > 0 && this.assaults.targetObject > 0 && (this.assaults.targetObject != 1006632961 || factory.enemySystem.local_player_grounded_alive))
		{
			this.hatred.HateTarget(this.assaults.targetObject, 60, hatred_max_sense, EHatredOperation.Add);
		}
		if (factory.enemySystem.local_player_exist_alive)
		{
			ref Vector3 ptr3 = ref factory.enemySystem.local_player_pos;
			// Player closeness is the larger of two factors. Near the assault point it is full
			// within 40 and fades over 40m + 2·level·m. Near the unit's base it is full within 60
			// and fades over 40m + 4·level·m.
			ref VectorLF3 ptr4 = ref factory.enemyPool[this.baseEnemyId].pos;
			float num22 = 0f;
			if (this.assaults.count > 0)
			{
				float num23 = ptr3.x - this.assaults.target.x;
				float num24 = ptr3.y - this.assaults.target.y;
				float num25 = ptr3.z - this.assaults.target.z;
				float num26 = Mathf.Sqrt(num23 * num23 + num24 * num24 + num25 * num25);
				num22 = 1f - Mathf.Clamp01((num26 - 40f) / (40f * num + (float)this.level * 2f * num));
			}
			float num27 = ptr3.x - (float)ptr4.x;
			float num28 = ptr3.y - (float)ptr4.y;
			float num29 = ptr3.z - (float)ptr4.z;
			float num30 = Mathf.Sqrt(num27 * num27 + num28 * num28 + num29 * num29);
			// Example with m = 1 and level 5: 80 from the base gives 1 − 20/60 ≈ 0.667.
			float num31 = 1f - Mathf.Clamp01((num30 - 60f) / (40f * num + (float)this.level * 4f * num));
			if (num31 > num22)
			{
				num22 = num31;
			}
			float num32 = ptr3.x - x;
			float num33 = ptr3.y - y;
			float num34 = ptr3.z - z;
			float num35 = num32 * num32 + num33 * num33 + num34 * num34;
			if (num22 > 0.1f && num35 < num4 * num4)
			{
				// Player hatred is ((reach − d) × 0.7 + 7) × closeness, with a floor of 8, when
				// closeness exceeds 0.1.
				float num36 = (num4 - Mathf.Sqrt(num35)) * 0.7f + 7f;
				num36 *= num22;
				if (num36 > 0f)
				{
					if (num36 < 8f)
					{
						num36 = 8f;
					}
					this.hatred.HateTarget(ETargetType.Player, 1, (int)num36, hatred_max_sense, EHatredOperation.Add);
				}
			}
		}
	}

	/// <summary>
	/// Space sensing. It drops counterAttack once the top hatred is weak, then, for aggression
	/// above Passive and a living local player, adds hatred for crafts in the hive's star system
	/// and for the player. Units in the hive frame measure from the hive's orbit sphere; units in
	/// the local star frame measure directly.
	/// </summary>
	public void SensorLogic_Space(ref EnemyData enemy, SpaceSector sector, EnemyDFHiveSystem hive, int hatred_max_sense, EAggressiveLevel aggressiveLevel)
	{
		// counterAttack ends when the top hatred value falls below 70% of maxHatredSpaceTmp.
		if (this.hatred.max.notNull && (float)this.hatred.max.value < (float)sector.skillSystem.maxHatredSpaceTmp * 0.7f)
		{
			enemy.counterAttack = false;
		}
		if (aggressiveLevel <= EAggressiveLevel.Passive)
		{
			return;
		}
		if (!hive.local_player_exist_alive)
		{
			return;
		}
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)enemy.modelIndex];
		float num = 1f;
		// Space multipliers: Rampage 1.55, Sharp 1.25, Normal 1, Torpid 0.8. The orbit band num6
		// is 5000 × multiplier, capped at 6000.
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Rampage:
			num = 1.55f;
			break;
		case EAggressiveLevel.Sharp:
			num = 1.25f;
			break;
		case EAggressiveLevel.Normal:
			num = 1f;
			break;
		case EAggressiveLevel.Torpid:
			num = 0.8f;
			break;
		}
		float unitSensorRange = prefabDesc.unitSensorRange;
		float num2 = unitSensorRange * num;
		float num3 = num2 * num2;
		float num4 = num2 * 1.45f + sector.skillSystem.playerEnergyShieldRadius;
		float num5 = 5000f;
		float num6 = num * num5;
		if (num6 > 6000f)
		{
			num6 = 6000f;
		}
		double x = enemy.pos.x;
		double y = enemy.pos.y;
		double z = enemy.pos.z;
		StarData localStar = GameMain.localStar;
		CraftData[] craftPool = sector.craftPool;
		int craftCursor = sector.craftCursor;
		for (int i = 1; i < craftCursor; i++)
		{
			ref CraftData ptr = ref craftPool[i];
			// Only live, non-invincible crafts in the hive's star system are considered.
			if (ptr.id == i && ptr.astroId == hive.starData.astroId && !ptr.isInvincible)
			{
				if (enemy.astroId == hive.hiveAstroId)
				{
					VectorLF3 lpos;
					sector.TransformFromAstro_ref(ptr.astroId, out lpos, ref ptr.pos);
					VectorLF3 lhs = lpos - hive.starData.uPosition;
					double num7 = Math.Sqrt(lhs.x * lhs.x + lhs.y * lhs.y + lhs.z * lhs.z);
					double num8 = hive.orbitRadius - num7;
					if (num8 < 0.0)
					{
						num8 = -num8;
					}
					// Crafts farther than num6 from the hive's orbit sphere are ignored. The rest
					// are projected onto the sphere and compared in the hive frame.
					if (num8 > (double)num6)
					{
						continue;
					}
					VectorLF3 vectorLF = lhs * (hive.orbitRadius / num7) + hive.starData.uPosition;
					sector.InverseTransformToAstro_ref(hive.hiveAstroId, ref vectorLF, out vectorLF);
					double num9 = vectorLF.x - x;
					double num10 = vectorLF.y - y;
					double num11 = vectorLF.z - z;
					if ((float)(num9 * num9 + num10 * num10 + num11 * num11) > num3)
					{
						continue;
					}
					// The score is the squared sensor range minus the distance, so any craft that
					// passes the range test gets a large value.
					double num12 = (double)num3 - Math.Sqrt((double)((float)(num9 * num9 + num10 * num10 + num11 * num11)));
					// 8113 ignores crafts whose projected point is more than 20000 from the hive;
					// the bound is squared.
					if (protoId == 8113)
					{
						if (vectorLF.x * vectorLF.x + vectorLF.y * vectorLF.y + vectorLF.z * vectorLF.z > 400000000.0)
						{
							continue;
						}
					}
					else if (protoId == 8112)
					{
						// 8112 scales the score by 1 − d/5500, where d is the craft's distance
						// from the hive. It drops to 0 at 5500.
						sector.InverseTransformToAstro_ref(enemy.astroId, ref lpos, out lhs);
						double num13 = Math.Sqrt(lhs.x * lhs.x + lhs.y * lhs.y + lhs.z * lhs.z);
						float d = 1f - Mathf.Clamp01((float)num13 / 5500f);
						num12 *= d;
					}
					if (num12 > 0.0)
					{
						this.hatred.HateTarget(ETargetType.Craft, i, (int)num12, hatred_max_sense, EHatredOperation.Add);
					}
				}
				else if (enemy.astroId == localStar.astroId)
				{
					VectorLF3 vectorLF2;
					// In the local star frame, craft positions are converted only when the craft
					// lives in a different frame.
					if (ptr.astroId == enemy.astroId)
					{
						vectorLF2 = ptr.pos;
					}
					else
					{
						VectorLF3 lpos2;
						sector.TransformFromAstro_ref(ptr.astroId, out lpos2, ref ptr.pos);
						sector.InverseTransformToAstro_ref(enemy.astroId, ref lpos2, out vectorLF2);
					}
					double x2 = vectorLF2.x;
					double y2 = vectorLF2.y;
					double z2 = vectorLF2.z;
					double num14 = x2 * x2 + y2 * y2 + z2 * z2;
					double num15 = localStar.systemRadius * 40000.0;
					// A craft more than 1.5 × systemRadius × 40000 from the star clears a craft
					// top target and returns at once. The remaining crafts are not scanned this
					// tick.
					if (num14 > num15 * num15 * 2.25)
					{
						if (this.hatred.max.targetType == ETargetType.Craft)
						{
							this.hatred.ClearMax();
						}
						return;
					}
					double num16 = x2 - x;
					double num17 = y2 - y;
					double num18 = z2 - z;
					double num19 = num16 * num16 + num17 * num17 + num18 * num18;
					if (num19 < (double)num3)
					{
						double num20 = (double)num3 - Math.Sqrt(num19);
						if (num20 > 0.0)
						{
							this.hatred.HateTarget(ETargetType.Craft, i, (int)num20, hatred_max_sense, EHatredOperation.Add);
						}
					}
				}
			}
		}
		VectorLF3 uPosition = GameMain.mainPlayer.uPosition;
		// In the hive frame the player counts only when not on a planet. A player on a planet
		// clears a player top target.
		if (enemy.astroId == hive.hiveAstroId)
		{
			if (GameMain.localPlanet != null)
			{
				if (this.hatred.max.targetType == ETargetType.Player)
				{
					this.hatred.ClearMax();
				}
				return;
			}
			VectorLF3 lhs2 = uPosition - hive.starData.uPosition;
			double num21 = Math.Sqrt(lhs2.x * lhs2.x + lhs2.y * lhs2.y + lhs2.z * lhs2.z);
			double num22 = hive.orbitRadius - num21;
			if (num22 < 0.0)
			{
				num22 = -num22;
			}
			if (num22 > (double)num6)
			{
				return;
			}
			VectorLF3 vectorLF3 = lhs2 * (hive.orbitRadius / num21) + hive.starData.uPosition;
			sector.InverseTransformToAstro_ref(hive.hiveAstroId, ref vectorLF3, out vectorLF3);
			double num23 = vectorLF3.x - x;
			double num24 = vectorLF3.y - y;
			double num25 = vectorLF3.z - z;
			float num26 = (float)(num23 * num23 + num24 * num24 + num25 * num25);
			// A unit already locked on the player keeps full range. Otherwise it needs the player
			// within 0.8 of range (0.64 on squared distance), so a lock is harder to gain than to
			// keep.
			float num27 = (this.hatred.max.targetType == ETargetType.Player) ? 1f : 0.64f;
			if (num26 > num3 * num27)
			{
				return;
			}
			double num28 = (double)num3 - Math.Sqrt((double)num26);
			// 8113 and 8112 apply the same 20000 limit and 5500 fade as for crafts, the fade using
			// the player's local position.
			if (protoId == 8113)
			{
				if (vectorLF3.x * vectorLF3.x + vectorLF3.y * vectorLF3.y + vectorLF3.z * vectorLF3.z > 400000000.0)
				{
					return;
				}
			}
			else if (protoId == 8112)
			{
				VectorLF3 player_local_pos = hive.player_local_pos;
				double y3 = player_local_pos.x;
				double x3 = player_local_pos.y;
				double z3 = player_local_pos.z;
				double num29 = Math.Sqrt(y3 * y3 + x3 * x3 + z3 * z3);
				float d2 = 1f - Mathf.Clamp01((float)num29 / 5500f);
				num28 *= d2;
			}
			if (num28 > 0.0)
			{
				this.hatred.HateTarget(ETargetType.Player, 1, (int)num28, hatred_max_sense, EHatredOperation.Add);
				return;
			}
		}
		else if (localStar != null && GameMain.localPlanet == null)
		{
			// In the local star frame, off any planet, the player gets hatred of reach − d within
			// the 1.45 × range + shield reach. The same 1.5 × system-radius bound applies.
			if (enemy.astroId == localStar.astroId)
			{
				sector.InverseTransformToAstro(enemy.astroId, GameMain.mainPlayer.uPosition, out uPosition);
				double x4 = uPosition.x;
				double y4 = uPosition.y;
				double z4 = uPosition.z;
				double num30 = x4 * x4 + y4 * y4 + z4 * z4;
				double num31 = localStar.systemRadius * 40000.0;
				if (num30 > num31 * num31 * 2.25)
				{
					if (this.hatred.max.targetType == ETargetType.Player)
					{
						this.hatred.ClearMax();
					}
					return;
				}
				double num32 = x4 - x;
				double num33 = y4 - y;
				double num34 = z4 - z;
				double num35 = num32 * num32 + num33 * num33 + num34 * num34;
				if (num35 < (double)(num4 * num4))
				{
					double num36 = (double)num4 - Math.Sqrt(num35);
					if (num36 > 0.0)
					{
						this.hatred.HateTarget(ETargetType.Player, 1, (int)num36, hatred_max_sense, EHatredOperation.Add);
					}
				}
			}
		}
	}

	/// <summary>
	/// Passes a hatred event to the unit's origin hive. Full value applies within 5500 of the hive.
	/// Beyond that it fades as √((R − d)/(R − 5500)) out to R = 5500 + 1800k, where k grows with
	/// aggression. It is skipped below Passive.
	/// </summary>
	public void SnitchHatredToHive(SkillSystem skillSystem, ETargetType type, int id, int value)
	{
		EAggressiveLevel aggressiveLevel = GameMain.data.history.combatSettings.aggressiveLevel;
		if (aggressiveLevel < EAggressiveLevel.Passive)
		{
			return;
		}
		SpaceSector sector = skillSystem.sector;
		ref EnemyData ptr = ref sector.enemyPool[this.enemyId];
		EnemyDFHiveSystem enemyDFHiveSystem = sector.dfHivesByAstro[ptr.originAstroId - 1000000];
		if (enemyDFHiveSystem != null)
		{
			ref VectorLF3 ptr2 = ref sector.astros[ptr.originAstroId - 1000000].uPos;
			VectorLF3 lpos;
			sector.TransformFromAstro_ref(ptr.astroId, out lpos, ref ptr.pos);
			double num = (double)(lpos.x - ptr2.x);
			double num2 = (double)(lpos.y - ptr2.y);
			double num3 = (double)(lpos.z - ptr2.z);
			double num4 = num * num + num2 * num2 + num3 * num3;
			double num5 = 1.0;
			// k is 4 for Rampage, 2.5 for Sharp, 1 for Normal and 0.6 for Dummy or Passive. Other
			// levels keep 1.
			switch (aggressiveLevel)
			{
			case EAggressiveLevel.Rampage:
				num5 = 4.0;
				break;
			case EAggressiveLevel.Sharp:
				num5 = 2.5;
				break;
			case EAggressiveLevel.Normal:
				num5 = 1.0;
				break;
			case EAggressiveLevel.Dummy:
			case EAggressiveLevel.Passive:
				num5 = 0.6;
				break;
			}
			double num6 = 5500.0 + 1800.0 * num5;
			if (num4 < num6 * num6)
			{
				double num7 = Math.Sqrt(num4);
				// Example, Normal: R = 7300 and d = 6400 give √(900/1800) ≈ 0.707, so a value of
				// 100 becomes 70.7 + 0.999, truncated to 71. Inside 5500 the ratio exceeds 1 and
				// is capped.
				int num8 = (int)((double)value * Math.Min(Math.Pow((num6 - num7) / (num6 - 5500.0), 0.5), 1.0) + 0.999);
				enemyDFHiveSystem.hatred.HateTarget(type, id, num8, (int)skillSystem.maxHatredSpaceHiveTmp, EHatredOperation.Add);
			}
		}
	}

	/// <summary>
	/// Decodes a target id into its local position on this planet. The type is the top bits
	/// (&gt;&gt; 26) and the id the low 26 bits. It returns true only when the slot still holds
	/// that id and the target is targetable; territory is non-zero only for the player.
	/// </summary>
	public bool GetTargetPosition_Ground(PlanetFactory factory, int idType, out Vector3 target, out float territory)
	{
		int num = idType >> 26;
		int num2 = idType & 67108863;
		territory = 0f;
		// An id of 0 or less means no target; the position is zeroed.
		if (num2 <= 0)
		{
			target.x = 0f;
			target.y = 0f;
			target.z = 0f;
			return false;
		}
		// Type 4 reads enemyPool, 0 entityPool, 6 craftPool, 1 vegePool and 2 veinPool. Invincible
		// enemies and crafts return false with a zero position.
		if (num == 4)
		{
			ref EnemyData ptr = ref factory.enemyPool[num2];
			if (ptr.isInvincible)
			{
				target.x = 0f;
				target.y = 0f;
				target.z = 0f;
				return false;
			}
			// For a stale id the position is still written but false is returned, so callers must
			// check the result before using it.
			target = ptr.pos;
			return ptr.id == num2;
		}
		else if (num == 0)
		{
			ref EntityData ptr2 = ref factory.entityPool[num2];
			target = ptr2.pos;
			return ptr2.id == num2;
		}
		else if (num == 6)
		{
			ref CraftData ptr3 = ref factory.craftPool[num2];
			if (ptr3.isInvincible)
			{
				target.x = 0f;
				target.y = 0f;
				target.z = 0f;
				return false;
			}
			target = ptr3.pos;
			return ptr3.id == num2;
		}
		else if (num == 1)
		{
			ref VegeData ptr4 = ref factory.vegePool[num2];
			target = ptr4.pos;
			return ptr4.id == num2;
		}
		else if (num == 2)
		{
			ref VeinData ptr5 = ref factory.veinPool[num2];
			target = ptr5.pos;
			return ptr5.id == num2;
		}
		else
		{
			if (num == 15)
			{
				target = factory.skillSystem.playerSkillTargetL;
				territory = factory.skillSystem.playerEnergyShieldRadius;
				// Type 15 is the local player: valid only for id 1 while alive. territory is the
				// shield radius, which callers subtract from distances.
				return factory.enemySystem.local_player_exist_alive && num2 == 1;
			}
			target.x = 0f;
			target.y = 0f;
			target.z = 0f;
			return false;
		}
	}

	/// <summary>
	/// Space counterpart of GetTargetPosition_Ground, giving universe positions. Player (15), craft
	/// (6) and astro (14) resolve. Types 4, 0, 1 and 2, and any unlisted code, return false with a
	/// zero position.
	/// </summary>
	public static bool GetTargetPosition_Space(SpaceSector sector, int idType, out VectorLF3 target, out float territory)
	{
		int num = idType >> 26;
		int num2 = idType & 67108863;
		territory = 0f;
		if (num2 <= 0)
		{
			target.x = 0.0;
			target.y = 0.0;
			target.z = 0.0;
			return false;
		}
		if (num == 15)
		{
			Player mainPlayer = GameMain.mainPlayer;
			target = mainPlayer.uPosition;
			territory = mainPlayer.mecha.energyShieldRadius;
			return mainPlayer.isAlive && num2 == 1;
		}
		if (num == 4)
		{
			target.x = 0.0;
			target.y = 0.0;
			target.z = 0.0;
			return false;
		}
		if (num == 0)
		{
			target.x = 0.0;
			target.y = 0.0;
			target.z = 0.0;
			return false;
		}
		// Crafts are converted from their own astro frame to universe space; a stale slot id
		// returns false.
		if (num == 6)
		{
			ref CraftData ptr = ref sector.craftPool[num2];
			sector.TransformFromAstro_ref(ptr.astroId, out target, ref ptr.pos);
			return ptr.id == num2;
		}
		if (num == 1)
		{
			target.x = 0.0;
			target.y = 0.0;
			target.z = 0.0;
			return false;
		}
		if (num == 2)
		{
			target.x = 0.0;
			target.y = 0.0;
			target.z = 0.0;
			return false;
		}
		if (num != 14)
		{
			target.x = 0.0;
			target.y = 0.0;
			target.z = 0.0;
			return false;
		}
		// Astro ids below 1000000 read galaxyAstros and larger ones sector.astros with the offset
		// removed. Astro targets always return true.
		if (num2 < 1000000)
		{
			ref AstroData ptr2 = ref sector.galaxyAstros[num2];
			target.x = ptr2.uPos.x;
			target.y = ptr2.uPos.y;
			target.z = ptr2.uPos.z;
			return true;
		}
		ref AstroData ptr3 = ref sector.astros[num2 - 1000000];
		target.x = ptr3.uPos.x;
		target.y = ptr3.uPos.y;
		target.z = ptr3.uPos.z;
		return true;
	}

	/// <summary>
	/// Same value as the 20000 used as lancer and counter-attack reach in the attack code.
	/// </summary>
	public const float LANCER_MAX_REACH = 20000f;

	/// <summary>
	/// Same value as the 250 added above the surface in the lancer orbit radius.
	/// </summary>
	public const float kLancerOrbitAlt = 250f;

	/// <summary>
	/// Same value as the 5400-tick period passed to OrbitTargetSimpleCircle.
	/// </summary>
	public const int kLancerOrbitPeriod = 5400;

	/// <summary>
	/// One tick in seconds. The integrations above use the same 1/60 written out in full.
	/// </summary>
	private const double kDeltaTime = 0.016666666666666666;

	/// <summary>
	/// Shared by every unit. It drives port cycling, burst phases and wobble, and is read here but
	/// never advanced.
	/// </summary>
	public static long gameTick;

	/// <summary>
	/// Slot index in the unit pool; lookups treat a unit as live when this equals the index it was
	/// fetched by.
	/// </summary>
	public int id;

	public int planetId;

	/// <summary>
	/// Index of the unit's EnemyData in the relevant enemy pool; used as the caster id on space
	/// shots.
	/// </summary>
	public int enemyId;

	public int protoId;

	public int level;

	/// <summary>
	/// In the lancer code, 1 to 4 picks the slot corner or offset beside the leader. It is zeroed
	/// when the follower is released.
	/// </summary>
	public int baseId;

	/// <summary>
	/// EnemyData id of the leader or base this unit follows or forms on; 0 means it acts alone.
	/// </summary>
	public int baseEnemyId;

	/// <summary>
	/// Current state, checked each tick by the caller and set only by the behavior methods.
	/// </summary>
	public EEnemyBehavior behavior;

	/// <summary>
	/// Per-state timer whose meaning depends on the state: launch countdown, Defense timeout, orbit
	/// duration, round-robin index or sweep cooldown when negative.
	/// </summary>
	public int stateTick;

	/// <summary>
	/// Ticks left before each weapon may fire again, counted down by UpdateFireCondition. fire2 is
	/// the lancer sweep.
	/// </summary>
	public int fire0;

	public int fire1;

	public int fire2;

	/// <summary>
	/// Accumulated weapon heat. Above 3600 it flips negative, and while negative every weapon is
	/// held.
	/// </summary>
	public int heat;

	/// <summary>
	/// Separation push that decays 13% per tick in the engage and march code;
	/// SeekToTargetPoint_Space also reads it as an offset.
	/// </summary>
	public Vector3 repulsion;

	/// <summary>
	/// Queue of assault targets; count, target, targetAstroId and threatCarry drive the march,
	/// approach and orbit states.
	/// </summary>
	public TargetQueue assaults;

	/// <summary>
	/// Hatred list whose max entry selects the engage target and decides the switches into Engage.
	/// </summary>
	public HatredList hatred;

	/// <summary>
	/// The incoming skill a Defense unit is intercepting; default means none.
	/// </summary>
	public SKILLID blockSkill;

	/// <summary>
	/// Last computed speed. It is not serialized, and the space march code uses it as its cruise
	/// speed.
	/// </summary>
	public float speed;

	/// <summary>
	/// Attack animation value written by the engage methods and zeroed by the others; not
	/// serialized.
	/// </summary>
	public float anim;

	/// <summary>
	/// Sideways turn amount from the ground steering; zero in most space behaviors and not
	/// serialized.
	/// </summary>
	public float steering;
}
