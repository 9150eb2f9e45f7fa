/*
 * A pooled record for one space laser shot: it is saved and loaded, its caster and target refs are
 * cleared when they are removed, and it is resolved in a single tick. BeforeTickSkillLogic picks
 * the planetary field to test against. TickSkillLogic then rebuilds the beam's ends from the
 * caster and target poses. It checks the beam against the player's energy shield, that field and
 * the nearest planet, and applies damage if the beam gets through. Once resolved, life is made
 * negative and counts back up toward zero. A separate struct holds the beam's endpoints and life
 * for drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public struct SpaceLaserOneShot : IPoolElement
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
	/// Assigning default to this zeroes every field, including id, so the pooled slot reads as
	/// empty.
	/// </summary>
	public void Reset()
	{
		this = default(SpaceLaserOneShot);
	}

	/// <summary>
	/// The leading zero byte is read and discarded by Import. Only live records (id &gt; 0) write a
	/// body, and Import reads the fields back in this same order. life, mask and
	/// extendedDistWhenMiss are narrowed to short, so values outside the short range do not
	/// round-trip. atfAstroId and atfRayId are not saved.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		if (this.id > 0)
		{
			w.Write(this.astroId);
			w.Write(this.beginPosU.x);
			w.Write(this.beginPosU.y);
			w.Write(this.beginPosU.z);
			w.Write(this.endPosU.x);
			w.Write(this.endPosU.y);
			w.Write(this.endPosU.z);
			w.Write(this.muzzleOffset.x);
			w.Write(this.muzzleOffset.y);
			w.Write(this.muzzleOffset.z);
			w.Write(this.deltaPos.x);
			w.Write(this.deltaPos.y);
			w.Write(this.deltaPos.z);
			w.Write(this.endVelU.x);
			w.Write(this.endVelU.y);
			w.Write(this.endVelU.z);
			w.Write(this.damage);
			w.Write((short)this.life);
			w.Write((short)this.mask);
			w.Write((byte)this.target.type);
			w.Write(this.target.id);
			w.Write(this.target.astroId);
			w.Write((byte)this.caster.type);
			w.Write(this.caster.id);
			w.Write(this.caster.astroId);
			w.Write((short)this.extendedDistWhenMiss);
			w.Write(this.hitIndex);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		if (this.id > 0)
		{
			this.astroId = r.ReadInt32();
			this.beginPosU.x = r.ReadDouble();
			this.beginPosU.y = r.ReadDouble();
			this.beginPosU.z = r.ReadDouble();
			this.endPosU.x = r.ReadDouble();
			this.endPosU.y = r.ReadDouble();
			this.endPosU.z = r.ReadDouble();
			this.muzzleOffset.x = r.ReadSingle();
			this.muzzleOffset.y = r.ReadSingle();
			this.muzzleOffset.z = r.ReadSingle();
			this.deltaPos.x = r.ReadSingle();
			this.deltaPos.y = r.ReadSingle();
			this.deltaPos.z = r.ReadSingle();
			this.endVelU.x = r.ReadSingle();
			this.endVelU.y = r.ReadSingle();
			this.endVelU.z = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.life = (int)r.ReadInt16();
			this.mask = (ETargetTypeMask)r.ReadInt16();
			this.target.type = (ETargetType)r.ReadByte();
			this.target.id = r.ReadInt32();
			this.target.astroId = r.ReadInt32();
			this.caster.type = (ETargetType)r.ReadByte();
			this.caster.id = r.ReadInt32();
			this.caster.astroId = r.ReadInt32();
			this.extendedDistWhenMiss = (int)r.ReadInt16();
			this.hitIndex = r.ReadInt32();
		}
	}

	/// <summary>
	/// Zeroing an id clears the reference to a removed object. TickSkillLogic treats a target id of
	/// 0 as a miss.
	/// </summary>
	public void HandleSkillTargetRemove(SkillSystem skillSystem)
	{
		HashSet<SkillTarget> removedSkillTargets = skillSystem.removedSkillTargets;
		if (removedSkillTargets.Contains(this.caster))
		{
			this.caster.id = 0;
		}
		if (removedSkillTargets.Contains(this.target))
		{
			this.target.id = 0;
		}
	}

	/// <summary>
	/// The field test runs only for an astroId in (0, 1000000) that is a multiple of 100; for
	/// example 200 qualifies and 201 does not. This method clears atfRayId and sets only
	/// atfAstroId. The field branch in TickSkillLogic needs both values positive.
	/// </summary>
	public void BeforeTickSkillLogic(SkillSystem skillSystem, ERayTestSkillType skillType)
	{
		this.atfRayId = 0;
		this.atfAstroId = 0;
		if (this.astroId > 0 && this.astroId < 1000000 && this.astroId % 100 == 0)
		{
			this.atfAstroId = skillSystem.DeterminePlanetATFieldRaytestInStar(this.astroId, skillType, this.id, ref this.beginPosU, ref this.endPosU, 0);
		}
	}

	/// <summary>
	/// Each multiplication by 0.016666666666666666 moves a position forward by a sixtieth of a
	/// velocity; for example, a speed of 120 adds 2 units.
	/// </summary>
	public void TickSkillLogic(SkillSystem skillSystem, ref VectorLF3 relativePos, ref Quaternion relativeRot)
	{
		VectorLF3 casterPos;
		Quaternion casterRot;
		if (skillSystem.GetObjectUPose(ref this.caster, out casterPos, out casterRot))
		{
			this.beginPosU = casterPos;
			if (this.caster.type == ETargetType.Player)
			{
				// muzzleOffset is stored in the caster's local frame and is turned into universe
				// space by the caster's rotation.
				this.beginPosU += Maths.QRotateLF(casterRot, (VectorLF3)this.muzzleOffset);
			}
			if (this.caster.type == ETargetType.Enemy && this.caster.astroId > 1000000)
			{
				SpaceSector spaceSector = skillSystem.sector;
				EnemyData[] enemyPool = spaceSector.enemyPool;
				int casterId = this.caster.id;
				ref EnemyData enemy = ref enemyPool[casterId];
				if (enemy.dfSTurretId > 0)
				{
					// The hive array is indexed by originAstroId minus 1000000, and the turret by
					// dfSTurretId.
					ref DFSTurretComponent turret = ref spaceSector.dfHivesByAstro[enemy.originAstroId - 1000000].turrets.buffer[enemy.dfSTurretId];
					// The muzzle sits on the turret's aim direction, offset from a pivot at height
					// 30.4. With muzzleY 40, it lies 9.6 units from the pivot along localDir.
					Vector3 muzzleLocal = (new Vector3(0f, 30.4f, 0f) + turret.localDir.normalized * (turret.muzzleY - 30.4f));
					this.beginPosU += Maths.QRotateLF(casterRot, (VectorLF3)muzzleLocal);
				}
				Vector3 casterVel;
				skillSystem.GetObjectUVelocity(ref this.caster, out casterVel);
				this.beginPosU += (VectorLF3)casterVel * 0.016666666666666666;
			}
			if (this.caster.type == ETargetType.Craft && this.caster.astroId > 0)
			{
				this.beginPosU += Maths.QRotateLF(casterRot, (VectorLF3)this.muzzleOffset);
				Vector3 craftVel;
				skillSystem.GetObjectUVelocity(ref this.caster, out craftVel);
				this.beginPosU += (VectorLF3)craftVel * 0.016666666666666666;
			}
		}
		VectorLF3 targetPos;
		if (skillSystem.GetObjectUPosition(ref this.target, out targetPos))
		{
			this.endPosU = targetPos;
			if (this.target.type == ETargetType.Enemy && this.target.astroId > 1000000)
			{
				this.endPosU += (VectorLF3)this.endVelU * 0.016666666666666666;
			}
			if (this.target.type == ETargetType.Craft && this.target.astroId > 0)
			{
				this.endPosU += (VectorLF3)this.endVelU * 0.016666666666666666;
			}
		}
		else
		{
			this.endPosU += (VectorLF3)this.endVelU * 0.016666666666666666;
		}
		// A negative life means the shot is already resolved; the value counts up to zero, one per
		// tick, while only the end positions above are updated.
		if (this.life < 0)
		{
			this.life++;
			return;
		}
		skillSystem.GetObjectUVelocity(ref this.target, out this.endVelU);
		// savedEndPosU keeps the end point derived from the target, before any field hit point
		// replaces endPosU.
		VectorLF3 savedEndPosU = this.endPosU;
		bool hitsATField = this.atfAstroId > 0 && this.atfRayId > 0;
		PlanetATField planetATField = null;
		if (hitsATField)
		{
			planetATField = skillSystem.astroFactories[this.atfAstroId].planetATField;
			ref PlanetATField.RayTest rayTest = ref planetATField.rayTests[this.atfRayId];
			skillSystem.sector.TransformFromAstro(this.atfAstroId, out this.endPosU, rayTest.endPos);
		}
		double dx = this.endPosU.x - this.beginPosU.x;
		double dy = this.endPosU.y - this.beginPosU.y;
		double dz = this.endPosU.z - this.beginPosU.z;
		double dist = Math.Sqrt(dx * dx + dy * dy + dz * dz);
		// A zero-length beam returns before life is negated, so the shot is evaluated again on the
		// next tick.
		if (dist == 0.0)
		{
			return;
		}
		VectorLF3 dir = new VectorLF3(dx / dist, dy / dist, dz / dist);
		bool canHitPlayer = (this.mask & ETargetTypeMask.Player) > ETargetTypeMask.None;
		VectorLF3 hitPosU = this.endPosU;
		if (canHitPlayer)
		{
			Mecha mecha = skillSystem.mecha;
			RCHCPULF shieldHit;
			// The shield blocks only while its stored energy is at least energyShieldEnergyRate
			// and the beam ray crosses the shield sphere around the player.
			if (mecha.energyShieldEnergy >= mecha.energyShieldEnergyRate && Phys.RayCastSphereLF(ref this.beginPosU, ref dir, dist, ref skillSystem.playerSkillTargetU, (double)skillSystem.playerEnergyShieldRadius, out shieldHit))
			{
				// effectScale is damage/4500, clamped to [1, 2] and then doubled. Damage 9000
				// gives 4 and a duration of (int)(45*5*0.5) = 112; damage 3000 gives 2 and a
				// duration of 67.
				float effectScale = (float)this.damage / 4500f;
				if (effectScale > 2f)
				{
					effectScale = 2f;
				}
				else if (effectScale < 1f)
				{
					effectScale = 1f;
				}
				effectScale *= 2f;
				// MechaEnergyShieldResist takes damage by ref and can lower it. The shield effect
				// is spawned only when it returns true.
				if (skillSystem.MechaEnergyShieldResist(this.caster, ref this.damage))
				{
					ref ParticleData shieldEffect = ref skillSystem.hitEffects[8].Add();
					shieldEffect.duration = (int)(45f * (1f + effectScale) * 0.5f);
					shieldEffect.size = effectScale;
					int localAstroId = skillSystem.localPlanetAstroId;
					// On a planet, the effect is stored in that planet's local frame by
					// inverse-rotating its offset from the planet; otherwise it is placed in
					// universe space relative to the given pose.
					if (localAstroId > 0)
					{
						shieldEffect.astroId = localAstroId;
						ref AstroData localAstro = ref skillSystem.sector.galaxyAstros[localAstroId];
						shieldEffect.pos = (Vector3)Maths.QInvRotateLF(localAstro.uRot, shieldHit.point - localAstro.uPos);
						shieldEffect.dir = Maths.QInvRotate(localAstro.uRot, (Vector3)shieldHit.normal);
						shieldEffect.vel = skillSystem.playerVelocityL;
						shieldEffect.inertia = Mathf.Clamp01(0.78f + skillSystem.playerAltL * 0.001f);
					}
					else
					{
						shieldEffect.astroId = 0;
						shieldEffect.upos = shieldHit.point;
						shieldEffect.CalculatePosFromUPos(ref relativePos, ref relativeRot);
						shieldEffect.dir = (Vector3)shieldHit.normal;
						shieldEffect.vel = skillSystem.playerVelocityU;
						shieldEffect.inertia = 1f;
					}
				}
				if (this.hitIndex > 0)
				{
					ref ParticleData hitEffect = ref skillSystem.hitEffects[this.hitIndex].Add();
					hitEffect.duration = 50;
					hitEffect.size = 0.8f;
					int localAstroId = skillSystem.localPlanetAstroId;
					if (localAstroId > 0)
					{
						hitEffect.astroId = localAstroId;
						ref AstroData localAstro = ref skillSystem.sector.galaxyAstros[localAstroId];
						hitEffect.pos = (Vector3)Maths.QInvRotateLF(localAstro.uRot, shieldHit.point - localAstro.uPos);
						hitEffect.dir = Maths.QInvRotate(localAstro.uRot, (Vector3)shieldHit.normal);
						hitEffect.vel = skillSystem.playerVelocityL;
						hitEffect.inertia = Mathf.Clamp01(0.78f + skillSystem.playerAltL * 0.001f);
					}
					else
					{
						hitEffect.astroId = 0;
						hitEffect.upos = shieldHit.point;
						hitEffect.CalculatePosFromUPos(ref relativePos, ref relativeRot);
						hitEffect.dir = (Vector3)shieldHit.normal;
						hitEffect.vel = skillSystem.playerVelocityU;
						hitEffect.inertia = 1f;
					}
				}
				// When the shield absorbs all damage, the beam is drawn ending at the shield
				// surface. deltaPos records that surface point as an offset from the target end
				// point.
				if (this.damage == 0)
				{
					hitPosU = shieldHit.point;
					this.deltaPos = (Vector3)(hitPosU - savedEndPosU);
					if (this.life > 0)
					{
						this.life = -this.life;
						return;
					}
					return;
				}
			}
		}
		if (hitsATField)
		{
			// TakeDamage returns the damage left after the field absorbs its share. Zero means the
			// beam stops at the field.
			this.damage = planetATField.TakeDamage(this.damage, GameMain.history.planetaryATFieldEnergyRate);
			if (this.damage == 0)
			{
				ref PlanetATField.RayTest rayTest = ref planetATField.rayTests[this.atfRayId];
				if (this.hitIndex > 0)
				{
					ref ParticleData hitEffect = ref skillSystem.hitEffects[this.hitIndex].Add();
					hitEffect.duration = 50;
					hitEffect.astroId = this.atfAstroId;
					hitEffect.pos = rayTest.endPos;
					hitEffect.dir = rayTest.endNormal;
					// The hit effect's velocity comes from the astro at this.astroId at the field
					// hit point, then is rotated into the relative frame.
					skillSystem.sector.galaxyAstros[this.astroId].VelocityU(ref rayTest.endPos, out hitEffect.vel);
					Maths.QInvRotate_ref(ref relativeRot, ref hitEffect.vel, ref hitEffect.vel);
					hitEffect.inertia = 1f;
					hitEffect.size = 3f;
				}
				ref ParticleData fieldEffect = ref skillSystem.hitEffects[14].Add();
				fieldEffect.duration = 150;
				fieldEffect.astroId = this.atfAstroId;
				fieldEffect.pos = rayTest.endPos;
				fieldEffect.dir = rayTest.endNormal;
				fieldEffect.inertia = 1f;
				fieldEffect.size = 12f;
				this.deltaPos = (Vector3)(hitPosU - savedEndPosU);
				if (this.life > 0)
				{
					this.life = -this.life;
					return;
				}
				return;
			}
			else
			{
				// When damage passes through the field, the beam's end point is set back to the
				// target end and the length is recomputed, so the planet and target checks use the
				// full beam.
				this.endPosU = (hitPosU = savedEndPosU);
				dist = (this.endPosU - this.beginPosU).magnitude;
			}
		}
		bool missed = this.target.id == 0;
		if (missed)
		{
			// On a miss, the beam runs on past its end point by extendedDistWhenMiss along the
			// same direction.
			hitPosU += dir * (double)this.extendedDistWhenMiss;
			dist += (double)this.extendedDistWhenMiss;
		}
		if (this.astroId > 0 && this.astroId % 100 == 0)
		{
			AstroData[] galaxyAstros = skillSystem.sector.galaxyAstros;
			float minDistSqr = float.MaxValue;
			int nearestIndex = 0;
			// Candidates are the next 8 astro indices, for example 301 to 308 for astroId 300. The
			// scan stops at the first entry whose radius is under 1. If that is the first entry,
			// nearestIndex stays 0 and entry 0 is used.
			for (int i = this.astroId + 1; i <= this.astroId + 8; i++)
			{
				AstroData astroData = galaxyAstros[i];
				if (astroData.uRadius < 1f)
				{
					break;
				}
				VectorLF3 offset;
				offset.x = astroData.uPos.x - this.beginPosU.x;
				offset.y = astroData.uPos.y - this.beginPosU.y;
				offset.z = astroData.uPos.z - this.beginPosU.z;
				// The squared distance is only used for comparison, so no square root is taken.
				float distSqr = (float)(offset.x * offset.x + offset.y * offset.y + offset.z * offset.z);
				if (distSqr < minDistSqr)
				{
					nearestIndex = i;
					minDistSqr = distSqr;
				}
			}
			AstroData nearestAstro = galaxyAstros[nearestIndex];
			VectorLF3 uPos = nearestAstro.uPos;
			double uRadius = nearestAstro.uRadius;
			RCHCPULF planetHit;
			// Only the planet nearest the beam's start is cast against, as a sphere of its
			// uRadius, up to the beam's current length.
			if (Phys.RayCastSphereLF(ref this.beginPosU, ref dir, dist, ref uPos, uRadius, out planetHit))
			{
				hitPosU = planetHit.point;
				this.deltaPos = (Vector3)(hitPosU - this.endPosU);
				if (this.hitIndex > 0)
				{
					ref ParticleData hitEffect = ref skillSystem.hitEffects[this.hitIndex].Add();
					hitEffect.duration = 50;
					hitEffect.astroId = 0;
					hitEffect.upos = planetHit.point;
					hitEffect.CalculatePosFromUPos(ref relativePos, ref relativeRot);
					Maths.QInvRotateLF_ref(ref relativeRot, ref planetHit.normal, ref hitEffect.dir);
					hitEffect.dir = hitEffect.dir.normalized;
					hitEffect.inertia = 1f;
					hitEffect.size = 3f;
				}
				if (this.life > 0)
				{
					this.life = -this.life;
					return;
				}
				return;
			}
		}
		// deltaPos is zero for a hit on the target, and equals the overshoot vector on a miss.
		this.deltaPos = (Vector3)(hitPosU - this.endPosU);
		if (!missed)
		{
			if (this.hitIndex > 0)
			{
				ref ParticleData hitEffect = ref skillSystem.hitEffects[this.hitIndex].Add();
				hitEffect.duration = 50;
				hitEffect.astroId = 0;
				hitEffect.upos = hitPosU;
				hitEffect.CalculatePosFromUPos(ref relativePos, ref relativeRot);
				Vector3 hitDir = (Vector3)(hitPosU - this.beginPosU);
				Maths.QInvRotate_ref(ref relativeRot, ref hitDir, ref hitEffect.dir);
				hitEffect.dir = hitEffect.dir.normalized;
				skillSystem.GetObjectUVelocity(ref this.target, out hitEffect.vel);
				Maths.QInvRotate_ref(ref relativeRot, ref hitEffect.vel, ref hitEffect.vel);
				hitEffect.inertia = 1f;
				// Hits on the player get a smaller effect (0.8) than hits on other targets (3).
				hitEffect.size = ((this.target.type == ETargetType.Player) ? 0.8f : 3f);
			}
			// Damage is applied only when the target still exists; a shield-blocked, field-blocked
			// or planet-blocked shot returns before reaching this call.
			skillSystem.DamageObject(this.damage, 1, ref this.target, ref this.caster);
		}
		// Negating life marks the shot as resolved. For example, a life of 5 becomes -5, and the
		// shot then spends 5 more ticks counting back up to zero.
		if (this.life > 0)
		{
			this.life = -this.life;
		}
	}

	/// <summary>
	/// A positive id marks a live pooled shot; Export and Import skip the body when id is not
	/// positive.
	/// </summary>
	public int id;

	public int astroId;

	/// <summary>
	/// atfAstroId and atfRayId are set per tick and not saved. Both must be positive for the field
	/// branch to run.
	/// </summary>
	public int atfAstroId;

	public int atfRayId;

	/// <summary>
	/// beginPosU and endPosU are in universe coordinates, as doubles for range.
	/// </summary>
	public VectorLF3 beginPosU;

	public VectorLF3 endPosU;

	public Vector3 muzzleOffset;

	/// <summary>
	/// deltaPos is the offset from the target-derived end point to where the beam actually stopped.
	/// </summary>
	public Vector3 deltaPos;

	/// <summary>
	/// endVelU holds the target's velocity and is used to move endPosU forward one step each tick.
	/// </summary>
	public Vector3 endVelU;

	public int damage;

	/// <summary>
	/// A positive life means the shot has not yet been resolved. A negative life is the number of
	/// ticks left after resolution.
	/// </summary>
	public int life;

	/// <summary>
	/// Only the Player bit of mask is checked here; it enables the energy shield test.
	/// </summary>
	public ETargetTypeMask mask;

	public SkillTarget target;

	public SkillTarget caster;

	public int extendedDistWhenMiss;

	/// <summary>
	/// hitIndex indexes skillSystem.hitEffects; 0 spawns no hit effect.
	/// </summary>
	public int hitIndex;
}
public struct SpaceLaserOneShotRenderingData
{
	/// <summary>
	/// An id of 0 marks the rendering slot as empty.
	/// </summary>
	public void SetEmpty()
	{
		this.id = 0;
		this.beginPos = Vector3.zero;
		this.finalPos = Vector3.zero;
		this.life = 0;
	}

	public int id;

	public Vector3 beginPos;

	public Vector3 finalPos;

	public int life;
}
