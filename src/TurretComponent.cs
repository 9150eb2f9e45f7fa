/*
 * Runs one defensive turret from tick to tick: its ammo stock and loaded magazine, its power
 * demand, a supernova charge/burst/cooldown timer, its current target and aim direction, and a
 * single "hatred" record for an enemy it keeps skipping. InternalUpdate pulls ammo off a belt,
 * advances the supernova timer, drops dead targets and, on this turret's staggered tick, runs a
 * type-specific Search that scores candidates from spatial hash buckets, enemy bases, space match
 * lists and global target lists. Aim turns localDir toward the chosen target until isLockingTarget
 * is set. Shoot then spends a per-tick fire budget against the roundFire/muzzleFire countdowns and
 * spawns projectiles, shells, plasma, missiles or a continuous laser through the SkillSystem,
 * re-searching after every shot. PostGameTick re-validates the target and the hatred record and
 * packs an animation state word. Export and Import share one fixed binary layout, field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// A value type held in a pool slot. Every method mutates `this`, so callers must work on the array
/// element or a ref to it. A copied struct would silently lose all changes to targets, timers and
/// ammo.
/// </summary>
public struct TurretComponent : IPoolElement
{
	/// <summary>
	/// Pool-facing alias for the id field. The id is also used to stagger work across ticks: id %
	/// 10 or id % 30 or id % 60 is compared with the game tick.
	/// </summary>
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
	/// A target id of 0 means "no target", so any positive id counts as working. This drives the
	/// power request and the animation state.
	/// </summary>
	public bool isWorking
	{
		get
		{
			return this.target.id > 0;
		}
	}

	/// <summary>
	/// supernovaTick encodes the phase by its sign. Negative means charging, counting up toward 0.
	/// Positive means burst and then cooldown, counting down. Zero means idle.
	/// </summary>
	public bool inSupernova
	{
		get
		{
			return this.supernovaTick != 0;
		}
	}

	/// <summary>
	/// True for the whole charge window, from the value set by SetSupernova (-241) up to -1.
	/// </summary>
	public bool supernovaCharging
	{
		get
		{
			return this.supernovaTick < 0;
		}
	}

	/// <summary>
	/// The tick is also positive during cooldown, so strength separates the burst from the
	/// cooldown. Strength starts at 30 and decays toward 3 through 0.98·s + 0.06. After the 300
	/// decay steps it is still about 3.06, above 3.01. At tick 600 InternalUpdate zeroes it, which
	/// ends the burst. CancelSupernova also zeroes it, which ends the burst early.
	/// </summary>
	public bool supernovaBursting
	{
		get
		{
			return this.supernovaTick > 0 && this.supernovaStrength > 3.01f;
		}
	}

	/// <summary>
	/// True through both the burst and the following cooldown, because only the sign of the tick is
	/// tested.
	/// </summary>
	public bool supernovaOnCD
	{
		get
		{
			return this.supernovaTick > 0;
		}
	}

	/// <summary>
	/// A new charge may start only when the timer is fully idle, never during charge, burst or
	/// cooldown.
	/// </summary>
	public bool canStartSupernova
	{
		get
		{
			return this.supernovaTick == 0;
		}
	}

	/// <summary>
	/// Clamped copy used by fire-rate and damage multipliers. The raw strength starts at 30, so for
	/// roughly the first ten burst ticks the effective value stays at 25.
	/// </summary>
	public float supernova_strength
	{
		get
		{
			return Mathf.Min(this.supernovaStrength, 25f);
		}
	}

	/// <summary>
	/// Called before the pool slot is released, so a continuous laser owned by this turret is
	/// stopped and does not keep running after its caster is gone.
	/// </summary>
	public void BeforeRemove(SkillSystem skillSystem)
	{
		this.StopContinuousSkill(skillSystem);
	}

	/// <summary>
	/// Only lasers own a pooled continuous skill. Other types just have projectileId cleared.
	/// </summary>
	public void StopContinuousSkill(SkillSystem skillSystem)
	{
		if (this.projectileId > 0)
		{
			if (this.type == ETurretType.Laser)
			{
				// The slot id is compared with projectileId before Stop is called. This way a slot
				// already freed and handed to another laser is left alone.
				ref LocalLaserContinuous ptr = ref skillSystem.turretLaserContinuous.buffer[this.projectileId];
				if (ptr.id == this.projectileId)
				{
					ptr.Stop(skillSystem);
				}
			}
			// projectileId is cleared in every case, so the next Shoot_Laser allocates a new beam.
			this.projectileId = 0;
		}
	}

	/// <summary>
	/// Returns every persistent field to its zero or None value so the pool can hand the slot to a
	/// new turret. lastTotalKillCount is not listed because InternalUpdate overwrites it at the
	/// start of each call.
	/// </summary>
	public void Reset()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.projectileId = 0;
		this.targetBeltId = 0;
		this.target = default(SkillTarget);
		this.localDir = default(Vector3);
		this.muzzleReset = 0;
		this.muzzleIndex = 0;
		this.group = 0;
		this.vsCaps = VSLayerMask.None;
		this.vsSettings = VSLayerMask.None;
		this.isAiming = false;
		this.isLockingTarget = false;
		this.activeSearch = false;
		this.type = ETurretType.None;
		this.ammoType = EAmmoType.None;
		this.supernovaTick = 0;
		this.roundFire = 0;
		this.muzzleFire = 0;
		this.supernovaStrength = 0f;
		this.hatred0 = default(HatredTarget);
		this.itemId = 0;
		this.itemCount = 0;
		this.itemInc = 0;
		this.bulletCount = 0;
		this.itemBulletCount = 0;
		this.bulletDamage = 0;
		this.aimt = 0;
		this.totalKillCount = 0;
		this.totalDamage = 0L;
		this.currentAngleVelocity = default(Vector2);
		this.muzzleWPos = default(Vector3);
		this.searchPairBeginIndex = 0;
		this.searchPairCount = 0;
	}

	/// <summary>
	/// Writes a fixed-width record that Import reads back in exactly the same order and widths. Any
	/// field added, removed or reordered here must change in Import too, or every later field will
	/// be read shifted. muzzleWPos, the search-pair range and lastTotalKillCount are not written.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		// A leading int 0. Import reads it and throws it away.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.projectileId);
		w.Write(this.targetBeltId);
		w.Write((int)this.target.type);
		w.Write(this.target.id);
		w.Write(this.target.astroId);
		w.Write(this.localDir.x);
		w.Write(this.localDir.y);
		w.Write(this.localDir.z);
		w.Write(this.muzzleReset);
		w.Write(this.muzzleIndex);
		w.Write(this.group);
		// The enum and byte fields are written as single bytes and read back with ReadByte. Their
		// values must fit in 0–255 or they are truncated.
		w.Write((byte)this.vsCaps);
		w.Write((byte)this.vsSettings);
		w.Write(this.isAiming);
		w.Write(this.isLockingTarget);
		w.Write(this.activeSearch);
		w.Write((byte)this.type);
		w.Write((byte)this.ammoType);
		w.Write(this.supernovaTick);
		w.Write(this.roundFire);
		w.Write(this.muzzleFire);
		w.Write(this.supernovaStrength);
		w.Write(this.hatred0.target);
		w.Write(this.hatred0.value);
		w.Write(this.itemId);
		w.Write(this.itemCount);
		w.Write(this.itemInc);
		w.Write(this.bulletCount);
		w.Write(this.itemBulletCount);
		w.Write(this.bulletDamage);
		w.Write(this.aimt);
		w.Write(this.totalKillCount);
		w.Write(this.totalDamage);
		w.Write(this.currentAngleVelocity.x);
		w.Write(this.currentAngleVelocity.y);
	}

	/// <summary>
	/// Mirror of Export. Each Read call must match the width Export wrote: Int32 for ints, Int16
	/// for the short fields, a byte for the masks and enums, Single for floats and Int64 for
	/// totalDamage.
	/// </summary>
	public void Import(BinaryReader r)
	{
		// Skips the leading int that Export writes as 0.
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.projectileId = r.ReadInt32();
		this.targetBeltId = r.ReadInt32();
		this.target.type = (ETargetType)r.ReadInt32();
		this.target.id = r.ReadInt32();
		this.target.astroId = r.ReadInt32();
		// C# evaluates constructor arguments left to right, so the three ReadSingle calls consume
		// x, y and z in the order they were written.
		this.localDir = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		this.muzzleReset = r.ReadInt32();
		this.muzzleIndex = r.ReadByte();
		this.group = r.ReadByte();
		this.vsCaps = (VSLayerMask)r.ReadByte();
		this.vsSettings = (VSLayerMask)r.ReadByte();
		this.isAiming = r.ReadBoolean();
		this.isLockingTarget = r.ReadBoolean();
		this.activeSearch = r.ReadBoolean();
		this.type = (ETurretType)r.ReadByte();
		this.ammoType = (EAmmoType)r.ReadByte();
		this.supernovaTick = r.ReadInt16();
		this.roundFire = r.ReadInt32();
		this.muzzleFire = r.ReadInt32();
		this.supernovaStrength = r.ReadSingle();
		this.hatred0.target = r.ReadInt32();
		this.hatred0.value = r.ReadInt32();
		this.itemId = r.ReadInt16();
		this.itemCount = r.ReadInt16();
		this.itemInc = r.ReadInt16();
		this.bulletCount = r.ReadInt16();
		this.itemBulletCount = r.ReadInt16();
		this.bulletDamage = r.ReadInt32();
		this.aimt = r.ReadInt32();
		this.totalKillCount = r.ReadInt32();
		this.totalDamage = r.ReadInt64();
		this.currentAngleVelocity = new Vector2(r.ReadSingle(), r.ReadSingle());
	}

	/// <summary>
	/// Sets this tick's power request on the pcPool entry at pcId. Supernova phases take priority
	/// over type-specific behaviour. The integer argument is on the scale the laser branch uses,
	/// where 1000 corresponds to workEnergyPerTick.
	/// </summary>
	public void SetPCState(PowerConsumerComponent[] pcPool, float power)
	{
		// The charging request ramps with the tick. At -240 the factor (1 - tick / -240) is 0,
		// giving 1000. At -1 it is about 0.996, giving 1000 + 4979 = 5979. So demand climbs
		// roughly sixfold while the charge builds.
		if (this.supernovaTick < 0)
		{
			pcPool[this.pcId].SetRequiredEnergy(true, (int)(1000f + 5000f * (1f - (float)this.supernovaTick / -240f) + 0.5f));
			return;
		}
		// A burst holds a flat request of 6000 for as long as supernovaBursting stays true.
		if (this.supernovaBursting)
		{
			pcPool[this.pcId].SetRequiredEnergy(true, 6000);
			return;
		}
		// Lasers have their own rule because their demand follows the beam rather than simply
		// whether a target is held.
		if (this.type == ETurretType.Laser)
		{
			// While the beam is locked, the request is smoothed toward full work energy instead of
			// jumping straight there.
			if (this.isLockingTarget)
			{
				long requiredEnergy = pcPool[this.pcId].requiredEnergy;
				long workEnergyPerTick = pcPool[this.pcId].workEnergyPerTick;
				// When the last power ratio is below 0.5 during a lock, the method returns without
				// calling SetRequiredEnergy, so the previous request stays in place.
				if (power >= 0.5f)
				{
					// Exponential smoothing: 70% of the current request plus 30% of full work
					// energy. Example with work 10000 starting from 0: 3000, then 5100, then 6570,
					// and so on.
					long num = (long)((float)requiredEnergy * 0.7f + (float)workEnergyPerTick * 0.3f + 0.5f);
					// Once the smoothed value is within 100 of full work energy it snaps to full.
					// Otherwise the smoothing would approach full demand without reaching it.
					if (workEnergyPerTick - num < 100L)
					{
						num = workEnergyPerTick;
					}
					// Converts the energy to thousandths of workEnergyPerTick with rounding. For
					// example, 5100 out of 10000 becomes 510.
					pcPool[this.pcId].SetRequiredEnergy(true, (int)((float)num / (float)workEnergyPerTick * 1000f + 0.5f));
					return;
				}
			}
			else
			{
				// An unlocked laser, aiming or idle, requests nothing.
				pcPool[this.pcId].SetRequiredEnergy(false);
			}
			return;
		}
		// Every other turret type asks for power exactly while it holds a target.
		pcPool[this.pcId].SetRequiredEnergy(this.isWorking);
	}

	/// <summary>
	/// Per-tick state update, run before aiming and shooting. The order of steps matters: ammo is
	/// topped up first, the supernova timer advances before the power checks read it, and target
	/// validation runs before any search so that searches start from a cleared target.
	/// </summary>
	public void InternalUpdate(long time, float power, PlanetFactory factory, SkillSystem skillSystem, PrefabDesc pdesc)
	{
		// Snapshot of the kill counter taken at the start of the tick.
		this.lastTotalKillCount = this.totalKillCount;
		// Belt pickup happens first so the empty-ammo check further down sees this tick's refill.
		this.BeltUpdate(factory.cargoTraffic);
		// A running laser beam is stopped as soon as the lock is lost, or once a charge begins,
		// because lasers must not fire while charging.
		if (this.projectileId > 0 && (!this.isLockingTarget || this.supernovaCharging))
		{
			this.StopContinuousSkill(skillSystem);
		}
		// Burst/cooldown countdown. This block runs before the charging block, so the 901 that
		// charging sets on completion is not decremented until the next call.
		if (this.supernovaTick > 0)
		{
			this.supernovaTick = (short)(this.supernovaTick - 1);
			// Ticks 600 down to 1 are pure cooldown with zero strength. That leaves burst ticks
			// 901 through 601.
			if (this.supernovaTick <= 600)
			{
				this.supernovaStrength = 0f;
			}
			else
			{
				// Burst decay toward the fixed point 3 (s = 0.98·s + 0.06 settles at s = 3). The
				// strength stays above the 3.01 burst threshold for the whole window.
				this.supernovaStrength = this.supernovaStrength * 0.98f + 0.06f;
			}
		}
		// Charging counts up by one per tick. Starting from -241, it takes 241 ticks to reach 0.
		if (this.supernovaTick < 0)
		{
			this.supernovaTick = (short)((int)this.supernovaTick + 1);
			// Charge complete: the turret enters the burst at 901 with strength 30, which
			// supernova_strength clamps to 25.
			if (this.supernovaTick == 0)
			{
				this.supernovaTick = 901;
				this.supernovaStrength = 30f;
			}
			else
			{
				this.supernovaStrength = 0f;
			}
		}
		// Below 30% power a charge or an active burst is cancelled. A cooldown already under way
		// is kept, because CancelSupernova ignores ticks 1–600.
		if (power < 0.3f && this.inSupernova)
		{
			this.CancelSupernova();
		}
		// Clearing aimt when not aiming makes the next SetStateToAim_Default compute a fresh turn
		// time.
		if (!this.isAiming)
		{
			this.aimt = 0;
		}
		// Target validation. A zero id clears the aim flags. An on-planet target is checked in the
		// factory enemy pool; any other target is checked in the sector pool. A dead slot (id 0)
		// or an invincible enemy triggers SetNullTarget with an immediate re-search.
		if (this.target.id == 0)
		{
			this.isAiming = false;
			this.isLockingTarget = false;
		}
		else if (this.target.astroId == factory.planet.astroId)
		{
			// EnemyData is copied here, which is enough because only id and isInvincible are read.
			EnemyData enemyData = factory.enemyPool[this.target.id];
			if (enemyData.id == 0 || enemyData.isInvincible)
			{
				this.SetNullTarget(true, factory, pdesc, time);
			}
		}
		else
		{
			EnemyData enemyData2 = factory.sector.enemyPool[this.target.id];
			if (enemyData2.id == 0 || enemyData2.isInvincible)
			{
				this.SetNullTarget(true, factory, pdesc, time);
			}
		}
		// Below 10% power the turret shuts down: beam stopped, aim and lock cleared, supernova
		// cancelled. The fire countdowns still drain by one tick's ROF so the turret is not stuck
		// mid-cycle when power returns.
		if (power < 0.1f)
		{
			this.StopContinuousSkill(skillSystem);
			this.isAiming = false;
			this.isLockingTarget = false;
			this.CancelSupernova();
			// Example: ROF 60 with roundFire 100 leaves 40. With roundFire 30 it drops to -30 and
			// is floored at 0.
			int turretROF = pdesc.turretROF;
			this.roundFire -= turretROF;
			this.muzzleFire -= turretROF;
			if (this.roundFire < 0)
			{
				this.roundFire = 0;
			}
			if (this.muzzleFire < 0)
			{
				this.muzzleFire = 0;
				return;
			}
		}
		else
		{
			// Out of both loaded bullets and stock items, the turret drops its target, clears ammo
			// type and cancels the burst. This lets a belt supply a different ammo. A laser turret
			// fires on power alone.
			if (this.type != ETurretType.Laser && this.bulletCount == 0 && this.itemCount == 0)
			{
				this.SetNullTarget(false, null, null, 0L);
				this.ClearItem();
				this.CancelSupernova();
				return;
			}
			// The search runs only when there is no target, only when id % 10 matches the tick
			// (spreading turrets over ten ticks), and only if activeSearch is set.
			if (this.DetermineSearchTarget(time))
			{
				this.Search(factory, pdesc, time);
			}
			// An unresolved hatred record grows by one on this turret's staggered tick: every 10
			// ticks for ground enemies, every 30 for space. Once the value reaches 60, the
			// searches force the hatred enemy as the target.
			if (this.hatred0.notNull && this.hatred0.value < 60)
			{
				if (this.hatred0.isSpace)
				{
					if (this.id % 30 == (int)(time % 30L))
					{
						this.hatred0.value++;
						return;
					}
				}
				else if (this.id % 10 == (int)(time % 10L))
				{
					this.hatred0.value++;
				}
			}
		}
	}

	/// <summary>
	/// Post-tick pass. It drops a target that died, became invincible or left attack range, clears
	/// a stale hatred record, and writes the packed animation state for this turret's entity.
	/// </summary>
	public void PostGameTick(PlanetFactory factory, PrefabDesc pdesc, AnimData[] entityAnimPool, long gameTick, float power)
	{
		if (this.target.id > 0)
		{
			bool flag = false;
			// Pool selection by astroId. A match with this planet uses its own pool. An astroId
			// above 1000000 or equal to 0 uses the sector (space) pool. Anything else is another
			// planet and uses that planet's factory pool from astrosFactory.
			bool flag2 = factory.planet.astroId == this.target.astroId;
			// astroId 0 is grouped with the values above 1000000, so both read from the sector
			// pool.
			bool flag3 = this.target.astroId > 1000000 || this.target.astroId == 0;
			PlanetFactory[] astrosFactory = factory.sector.galaxy.astrosFactory;
			EnemyData[] array;
			if (flag2)
			{
				array = factory.enemyPool;
			}
			else if (flag3)
			{
				array = factory.sector.enemyPool;
			}
			else
			{
				array = astrosFactory[this.target.astroId].enemyPool;
			}
			// The slot is read by ref, and both its id and isInvincible decide whether the target
			// is still valid.
			ref EnemyData ptr = ref array[this.target.id];
			if (!flag && (ptr.id == 0 || ptr.isInvincible))
			{
				flag = true;
			}
			if (!flag)
			{
				ref EntityData ptr2 = ref factory.entityPool[this.entityId];
				// The range check uses the same layer mask, pitch and distance rules as targeting,
				// so a target that drifts out of range is dropped here and replaced by an
				// immediate search.
				if (!this.CheckEnemyIsInAttackRange(factory, pdesc, ref ptr2, ref this.target))
				{
					flag = true;
				}
			}
			if (flag)
			{
				this.SetNullTarget(true, factory, pdesc, gameTick);
			}
		}
		// Hatred is cleared if its enemy is gone or invincible, and separately if it is out of
		// attack range. Both tests run, so an out-of-range record does not persist.
		if (this.hatred0.notNull)
		{
			// isSpace chooses between the sector pool and the planet pool, because hatred never
			// points at another planet.
			EnemyData[] array2 = this.hatred0.isSpace ? factory.sector.enemyPool : factory.enemyPool;
			if (array2[this.hatred0.objectId].id == 0 || array2[this.hatred0.objectId].isInvincible)
			{
				this.hatred0.SetNull();
			}
			// For a ground record the astroId is forced to this planet so
			// CheckEnemyIsInAttackRange takes its on-planet branch.
			SkillTarget skillTarget = this.hatred0.GetSkillTarget(0);
			if (!this.hatred0.isSpace)
			{
				skillTarget.astroId = factory.planet.astroId;
			}
			if (!this.CheckEnemyIsInAttackRange(factory, pdesc, ref factory.entityPool[this.entityId], ref skillTarget))
			{
				this.hatred0.SetNull();
			}
		}
		// Recovers the two digits stored at the 100000 place of the previous state. state / 100000
		// gives muzzleIndex·100 plus those digits. Dividing by 100 and taking the fraction times
		// 100 isolates them. Those digits are written back unchanged.
		float num = (float)(entityAnimPool[this.entityId].state / 100000U) / 100f;
		int num2 = (int)((num - (float)((int)num)) * 100f + 0.5f);
		ref AnimData ptr3 = ref entityAnimPool[this.entityId];
		// Packed as decimal fields. Units hold the CalculateAnimState value 0–3. During a burst,
		// 10 plus 100 × round(strength·10). While charging, 100 × the remaining charge ticks. Then
		// the preserved digits × 100000 and muzzleIndex × 10000000. Example: state 3, burst at 25,
		// kept digits 5, muzzleIndex 2 gives 3 + 25010 + 500000 + 20000000 = 20525013.
		ptr3.state = this.CalculateAnimState(power) + (uint)(this.supernovaBursting ? (10 + (int)(this.supernova_strength * 10f + 0.5f) * 100) : (this.supernovaCharging ? (-(int)this.supernovaTick * 100) : 0)) + (uint)(num2 * 100000) + (uint)((long)this.muzzleIndex * 10000000L);
	}

	/// <summary>
	/// Gate used by InternalUpdate: no target, this turret's slot in the ten-tick stagger, and
	/// activeSearch enabled.
	/// </summary>
	public bool DetermineSearchTarget(long time)
	{
		return this.target.id == 0 && this.id % 10 == (int)(time % 10L) && this.activeSearch;
	}

	/// <summary>
	/// Routes to the type-specific search. Gauss reuses Search_Default, and unknown types also fall
	/// back to it.
	/// </summary>
	public void Search(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		switch (this.type)
		{
		case ETurretType.Gauss:
			this.Search_Gauss(factory, pdesc, gameTick);
			return;
		case ETurretType.Laser:
			this.Search_Laser(factory, pdesc, gameTick);
			return;
		case ETurretType.Cannon:
			this.Search_Cannon(factory, pdesc, gameTick);
			return;
		case ETurretType.Plasma:
			this.Search_Plasma(factory, pdesc, gameTick);
			return;
		case ETurretType.Missile:
			this.Search_Missile(factory, pdesc, gameTick);
			return;
		default:
			this.Search_Default(factory, pdesc, gameTick);
			return;
		}
	}

	/// <summary>
	/// General search over all four layers. It scores every candidate and keeps the highest score.
	/// Candidates whose pending damage already exceeds their HP beyond a range-dependent margin are
	/// skipped as targets and may become the hatred record instead. It ends by committing a new
	/// target or clearing the current one.
	/// </summary>
	public void Search_Default(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		// vsCaps AND vsSettings gives four 2-bit weights (0–3). num2 weights ground enemies, num3
		// weights enemies IsAirEnemy marks, num4 weights space enemies with dfRelayId > 0, and
		// num5 weights other space enemies. A weight of 0 excludes that layer entirely.
		int num = (int)(this.vsCaps & this.vsSettings);
		int num2 = num & 3;
		int num3 = (num & 12) >> 2;
		int num4 = (num & 48) >> 4;
		int num5 = (num & 192) >> 6;
		// If every weight is 0, nothing can be targeted, and the current target is left as it is.
		if (num2 == 0 && num3 == 0 && num4 == 0 && num5 == 0)
		{
			return;
		}
		SkillTarget skillTarget = default(SkillTarget);
		float num6 = 0f;
		SkillTargetLocal skillTargetLocal = default(SkillTargetLocal);
		bool flag = false;
		float num7 = 0f;
		SpaceSector sector = factory.sector;
		CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
		ref EntityData ptr = ref factory.entityPool[this.entityId];
		Vector3 pos = ptr.pos;
		Quaternion rot = ptr.rot;
		// The building's forward direction, flattened to the horizontal and normalised. It feeds
		// the "in front of the turret" term of the score.
		Vector3 vector = Maths.Forward(rot);
		vector = new Vector3(vector.x, 0f, vector.z).normalized;
		Vector3 zero = Vector3.zero;
		Vector3 zero2 = Vector3.zero;
		// These are cosine limits for CheckAttackPitchAngle, which measures the angle from the
		// downward direction toward the planet centre. A 30° pitch-down maximum gives cos 60° =
		// 0.5, which allows at most 30° below horizontal. A 60° pitch-up maximum gives cos 150° ≈
		// -0.866.
		double num8 = Math.Cos((double)(90f - pdesc.turretPitchDownMax) * (double)Mathf.Deg2Rad);
		double num9 = Math.Cos((double)(90f + pdesc.turretPitchUpMax) * (double)Mathf.Deg2Rad);
		// Limits within 0.001 of ±1 are widened to exactly ±1, so a near-vertical pitch setting
		// opens the full range on that side.
		if (num9 < -0.999)
		{
			num9 = -1.0;
		}
		if (num8 > 0.999)
		{
			num8 = 1.0;
		}
		// Seed for RandomTable. The jitter it yields is scaled by 0.002, so it only separates
		// near-tied candidates.
		int target = (int)(gameTick % 2147483647L);
		if (num2 > 0 || num3 > 0)
		{
			EnemyData[] enemyPool = factory.enemyPool;
			// The +10 stickiness bonus for the current target applies only when that target is on
			// this planet.
			bool flag2 = this.target.astroId == factory.planet.astroId;
			float turretMinAttackRange = pdesc.turretMinAttackRange;
			float turretMaxAttackRange = pdesc.turretMaxAttackRange;
			// Squared minimum and maximum ranges, plus their reciprocals, are precomputed for the
			// distance term.
			float num10 = turretMinAttackRange * turretMinAttackRange;
			float num11 = turretMaxAttackRange * turretMaxAttackRange;
			float num12 = 1f / (num11 - num10);
			float num13 = 1f / (turretMaxAttackRange - turretMinAttackRange);
			if (num2 > 0 || num3 > 0)
			{
				HashSystem hashSystemDynamic = factory.hashSystemDynamic;
				int[] hashPool = hashSystemDynamic.hashPool;
				int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
				int[] bucketCursors = hashSystemDynamic.bucketCursors;
				TurretSearchPair[] turretSearchPairs = factory.defenseSystem.turretSearchPairs;
				// Each turret owns a contiguous slice [searchPairBeginIndex, +searchPairCount) of
				// defenseSystem.turretSearchPairs. HashBlock pairs name hash buckets to scan; Base
				// pairs name enemy bases whose builders are scanned.
				int num14 = this.searchPairBeginIndex + this.searchPairCount;
				for (int i = this.searchPairBeginIndex; i < num14; i++)
				{
					// A bucket's entries run from bucketOffsets[id] for bucketCursors[id] slots of
					// hashPool.
					if (turretSearchPairs[i].searchType == ESearchType.HashBlock)
					{
						int searchId = turretSearchPairs[i].searchId;
						int num15 = bucketOffsets[searchId];
						int num16 = bucketCursors[searchId];
						for (int j = 0; j < num16; j++)
						{
							int num17 = num15 + j;
							int num18 = hashPool[num17];
							// The top bits (>> 28) carry a type tag, and only entries tagged 4 are
							// read as enemy ids here. A zero entry is an empty slot.
							if (num18 != 0 && num18 >> 28 == 4)
							{
								// The low 28 bits (mask 2^28 - 1) are the enemy pool index. The
								// slot must still hold that id, otherwise the enemy is gone.
								int num19 = num18 & 268435455;
								ref EnemyData ptr2 = ref enemyPool[num19];
								if (ptr2.id == num19 && !ptr2.isInvincible)
								{
									float num20 = 0f;
									// The two proto ids IsAirEnemy lists take the air weight;
									// every other ground enemy takes the ground weight.
									if (this.IsAirEnemy(ptr2.protoId))
									{
										num20 = (float)num3;
									}
									else
									{
										num20 = (float)num2;
									}
									if (num20 != 0f)
									{
										Vector3 vector2 = (Vector3)ptr2.pos;
										zero2 = vector2 - pos;
										Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
										// Range is tested on the turret-local x/z plane only,
										// ignoring height, against the squared min and max ranges.
										float num21 = zero.x * zero.x + zero.z * zero.z;
										if (num21 <= num11 && num21 >= num10 && this.CheckAttackPitchAngle(ref vector2, num8, num9))
										{
											// The base score is 50. Then come: +10 if this is
											// already the target, up to +20 for nearness, a health
											// term, up to ±10 for aim alignment, up to ±10 for
											// being in front, and the jitter.
											float num22 = 50f;
											if (this.target.id == num19 && flag2)
											{
												num22 += 10f;
											}
											float num24;
											// With no minimum range the nearness term uses squared
											// distance. Example: max range 100 with the enemy at
											// 50 gives (1 - 2500/10000)·20 = 15. The ratio 0.25 is
											// also passed on as the range ratio.
											if (turretMinAttackRange == 0f)
											{
												float num23 = zero.sqrMagnitude;
												num22 += (1f - num23 * num12) * 20f;
												num24 = num23 / num11;
											}
											else
											{
												float magnitude = zero.magnitude;
												num22 += (1f - (magnitude - turretMinAttackRange) * num13) * 20f;
												num24 = magnitude / turretMaxAttackRange;
											}
											ref CombatStat ptr3 = ref buffer[ptr2.combatStatId];
											float num25;
											float num26;
											// hpBudgetProp is (hp + hpIncoming) / hpMax.
											// hpIncoming drops by each shot's damage when it is
											// fired, so a negative value means the shots already
											// in flight exceed the remaining HP.
											this.CalculateDamageOverflow_Default(ref ptr3, num24, out num25, out num26);
											// A healthy budget adds up to 25 points, so fresher
											// enemies are preferred.
											if (num25 >= 0f)
											{
												num22 += num25 * 25f;
											}
											else
											{
												// Below the threshold the enemy counts as already
												// dead and is not a candidate. The most overkilled
												// one is remembered in skillTargetLocal, and flag
												// records whether it was in space (false here).
												if (num25 < num26)
												{
													if (num25 < num7)
													{
														num7 = num25;
														flag = false;
														skillTargetLocal.id = ptr2.id;
													}
													continue;
												}
												num22 += -5f + num25 * 50f;
											}
											// The aim term adds (90 - angle)·0.111, which is +10
											// when localDir already points at the enemy and
											// negative beyond 90°. That favours targets needing
											// less turning.
											Vector3 aimEnemyDir_Default = this.GetAimEnemyDir_Default(ref ptr2, ref ptr, factory, pdesc);
											float num27 = Vector3.Angle(aimEnemyDir_Default, this.localDir);
											num22 += (90f - num27) * 0.111111f;
											// Dot with the building's forward direction adds up to
											// +10 for targets in front and subtracts for those
											// behind.
											float num28 = Vector3.Dot(aimEnemyDir_Default, vector);
											num22 += num28 * 10f;
											num22 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
											// The 1000000 offset goes in before the layer weight
											// multiplies, so the weight dominates. A weight-2
											// candidate (over 2000000) always beats any weight-1
											// candidate (about 1000150 at most).
											num22 += 1000000f;
											num22 *= num20;
											if (num22 > num6)
											{
												num6 = num22;
												skillTarget.id = ptr2.id;
												skillTarget.astroId = ptr2.originAstroId;
											}
										}
									}
								}
							}
						}
					}
				}
				// Ground-only extras run only when the ground weight is non-zero.
				if (num2 > 0)
				{
					// A local hatred record with value ≥ 90 competes at a fixed 1000150 × weight,
					// provided it passes the same range and pitch tests. That outranks any normal
					// candidate of equal weight.
					if (this.hatred0.notNull && this.hatred0.isLocal && this.hatred0.value >= 90)
					{
						Vector3 pos2 = (Vector3)enemyPool[this.hatred0.objectId].pos;
						zero2 = pos2 - pos;
						Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
						bool flag3 = true;
						float num29 = zero.x * zero.x + zero.z * zero.z;
						if (num29 > num11 || num29 < num10)
						{
							flag3 = false;
						}
						if (!this.CheckAttackPitchAngle(ref pos2, num8, num9))
						{
							flag3 = false;
						}
						if (flag3)
						{
							float num30 = 1000150f * (float)num2;
							if (num30 > num6)
							{
								num6 = num30;
								skillTarget.id = this.hatred0.objectId;
								skillTarget.astroId = factory.planet.astroId;
							}
						}
					}
					// Base pairs: every builder instance of that enemy base is scored. There is no
					// 50 base, no jitter and no health bonus. An overkilled builder can only
					// become the hatred candidate.
					for (int k = this.searchPairBeginIndex; k < num14; k++)
					{
						if (turretSearchPairs[k].searchType == ESearchType.Base)
						{
							ref TurretSearchPair ptr4 = ref turretSearchPairs[k];
							if (ptr4.searchId > 0)
							{
								// A builder with instId 0 is an empty slot and is skipped.
								GrowthPattern_DFGround.Builder[] pbuilders = factory.enemySystem.bases[ptr4.searchId].pbuilders;
								int num31 = pbuilders.Length;
								for (int l = 0; l < num31; l++)
								{
									int instId = pbuilders[l].instId;
									if (instId != 0)
									{
										ref EnemyData ptr5 = ref enemyPool[instId];
										if (ptr5.id == instId && !ptr5.isInvincible)
										{
											Vector3 pos3 = (Vector3)ptr5.pos;
											zero2 = pos3 - pos;
											Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
											float num32 = zero.x * zero.x + zero.z * zero.z;
											if (num32 <= num11 && num32 >= num10 && this.CheckAttackPitchAngle(ref pos3, num8, num9))
											{
												float num33 = 0f;
												if (this.target.id == instId && flag2)
												{
													num33 += 10f;
												}
												float num35;
												if (turretMinAttackRange == 0f)
												{
													float num34 = zero.sqrMagnitude;
													num33 += (1f - num34 * num12) * 20f;
													num35 = num34 / num11;
												}
												else
												{
													float magnitude2 = zero.magnitude;
													num33 += (1f - (magnitude2 - turretMinAttackRange) * num13) * 20f;
													num35 = magnitude2 / turretMaxAttackRange;
												}
												ref CombatStat ptr6 = ref buffer[ptr5.combatStatId];
												float num36;
												float num37;
												this.CalculateDamageOverflow_Default(ref ptr6, num35, out num36, out num37);
												// Unlike the hash-bucket case there is no mild
												// penalty band: a budget at or above the threshold
												// is scored normally.
												if (num36 < num37)
												{
													if (num36 < num7)
													{
														num7 = num36;
														flag = false;
														skillTargetLocal.id = ptr5.id;
													}
												}
												else
												{
													Vector3 aimEnemyDir_Default2 = this.GetAimEnemyDir_Default(ref ptr5, ref ptr, factory, pdesc);
													float num38 = Vector3.Angle(aimEnemyDir_Default2, this.localDir);
													num33 += (90f - num38) * 0.111111f;
													float num39 = Vector3.Dot(aimEnemyDir_Default2, vector);
													num33 += num39 * 10f;
													num33 += 1000000f;
													num33 *= (float)num2;
													if (num33 > num6)
													{
														num6 = num33;
														skillTarget.id = ptr5.id;
														skillTarget.astroId = ptr5.originAstroId;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// Space pass over defenseSystem.matchSpaceDynamic. Positions there are in this planet's
		// local frame, so pos.magnitude - realRadius is the altitude above the surface.
		if (num5 > 0 || num4 > 0)
		{
			EnemyData[] array = sector.enemyPool;
			float @float = pdesc.turretSpaceAttackRange;
			float num42 = @float * @float;
			StarData star = factory.planet.star;
			int astroId = factory.planet.astroId;
			float realRadius = factory.planet.realRadius;
			VectorLF3 b = (VectorLF3)this.muzzleWPos;
			VectorLF3 uPosSelf;
			// The muzzle position in universe coordinates, needed for the planetary occlusion
			// test.
			sector.TransformFromAstro_ref(astroId, out uPosSelf, ref b);
			float num43 = 1f / num42;
			// The list is read in place and indexed by id into the sector pool. An entry whose
			// slot no longer matches its id is skipped.
			List<IDPOS> matchSpaceDynamic = factory.defenseSystem.matchSpaceDynamic;
			int count = matchSpaceDynamic.Count;
			for (int m = 0; m < count; m++)
			{
				int id = matchSpaceDynamic[m].id;
				ref EnemyData ptr7 = ref array[id];
				if (ptr7.id == id)
				{
					// The weight depends on dfRelayId: relay-bound enemies use num4, others use
					// num5.
					int num44 = (ptr7.dfRelayId > 0) ? num4 : num5;
					if (num44 != 0)
					{
						Vector3 pos4 = matchSpaceDynamic[m].pos;
						// Low targets get a tighter pitch-down limit than the prefab's own.
						float num45 = pos4.magnitude - realRadius;
						double num46 = num8;
						if (num45 < 800f)
						{
							// Quadratic limit in degrees. At altitude 0 it is 49°; it bottoms out
							// at 450 (about -52°) and is 9° at 800. From 800 upward the prefab
							// limit applies again.
							float num47 = 0.0005f * num45 * num45 - 0.45f * num45 + 49f;
							num46 = Math.Cos((double)(90f - num47) * (double)Mathf.Deg2Rad);
						}
						if (this.CheckAttackPitchAngle(ref pos4, num46, num9))
						{
							zero2 = pos4 - pos;
							float sqrMagnitude = zero2.sqrMagnitude;
							if (sqrMagnitude <= num42)
							{
								VectorLF3 vectorLF;
								sector.TransformFromAstro_ref(ptr7.astroId, out vectorLF, ref ptr7.pos);
								// The target is skipped if a body of this star system lies between
								// the muzzle and the target (see IsPlanetaryOcclusion).
								if (!this.IsPlanetaryOcclusion(star, sector, ref vectorLF, ref uPosSelf))
								{
									float num48 = 50f;
									if (this.target.id == id && this.target.astroId == ptr7.originAstroId)
									{
										num48 += 10f;
									}
									// In space, nearness carries 500 points instead of 20, so
									// distance dominates space targeting far more than on the
									// ground.
									num48 += (1f - sqrMagnitude * num43) * 500f;
									ref CombatStat ptr8 = ref buffer[ptr7.combatStatId];
									float num49 = sqrMagnitude / num42;
									float num50;
									float num51;
									this.CalculateDamageOverflow_Default(ref ptr8, num49, out num50, out num51);
									if (num50 >= 0f)
									{
										num48 += num50 * 25f;
									}
									else
									{
										if (num50 < num51)
										{
											if (num50 < num7)
											{
												num7 = num50;
												// flag = true marks that the remembered overkill
												// candidate is a space enemy. That sets the space
												// bit when the hatred record is written.
												flag = true;
												skillTargetLocal.id = ptr7.id;
											}
											continue;
										}
										num48 += -5f + num50 * 50f;
									}
									Vector3 aimEnemyDir_Missile = this.GetAimEnemyDir_Missile(ref ptr7, ref ptr, factory, pdesc);
									float num52 = Vector3.Angle(aimEnemyDir_Missile, this.localDir);
									num48 += (90f - num52) * 0.111111f;
									float num53 = Vector3.Dot(aimEnemyDir_Missile, vector);
									num48 += num53 * 10f;
									num48 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
									num48 += 1000000f;
									num48 *= (float)num44;
									if (num48 > num6)
									{
										num6 = num48;
										skillTarget.id = id;
										skillTarget.astroId = ptr7.originAstroId;
									}
								}
							}
						}
					}
				}
			}
		}
		// If some candidate was skipped as overkilled, the most overkilled one feeds the hatred
		// record. num7 < 0 confirms a budget below zero was seen.
		if (skillTargetLocal.id > 0 && num7 < 0f)
		{
			if (this.hatred0.notNull)
			{
				if (this.hatred0.value < 60)
				{
					bool flag4 = this.hatred0.isSpace;
					int objectId = this.hatred0.objectId;
					ETargetType targetType = this.hatred0.targetType;
					// An unsaturated record (below 60) is replaced only when the remembered enemy
					// differs in space flag, id or type. The value still increments, so the count
					// carries over across replacements.
					if (flag4 != flag || objectId != skillTargetLocal.id || skillTargetLocal.type != targetType)
					{
						// Packed as id | type << 26, with 33554432 (1 << 25) set for space
						// enemies. Example: id 1234 in space with type value 1 gives 1234 |
						// 67108864 | 33554432 = 100664498.
						this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
						if (flag)
						{
							this.hatred0.target |= 33554432;
						}
						this.hatred0.value++;
					}
				}
			}
			else
			{
				this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
				if (flag)
				{
					this.hatred0.target |= 33554432;
				}
				this.hatred0.value++;
			}
		}
		// A record at exactly 60 overrides the scored choice. Its enemy becomes the target, with a
		// score of 1 just to pass the commit test below. The astroId comes from the sector pool
		// for space records and is this planet's for ground records.
		if (this.hatred0.notNull && this.hatred0.value == 60)
		{
			num6 = 1f;
			skillTarget.id = this.hatred0.objectId;
			bool isSpace = this.hatred0.isSpace;
			skillTarget.astroId = (isSpace ? sector.enemyPool[skillTarget.id].originAstroId : factory.planet.astroId);
		}
		// A new target is committed only if it differs from the current one. Clearing
		// isLockingTarget makes Aim restart. If the winner is the current target, the existing
		// lock and aim are kept.
		if (num6 > 0f)
		{
			if (this.target.id != skillTarget.id || this.target.astroId != skillTarget.astroId)
			{
				this.target.id = skillTarget.id;
				this.target.astroId = skillTarget.astroId;
				this.isLockingTarget = false;
				return;
			}
		}
		// Nothing scored above 0, so the target is cleared without an immediate re-search.
		if (skillTarget.id == 0)
		{
			this.SetNullTarget(false, null, null, 0L);
		}
	}

	/// <summary>
	/// Gauss turrets use the general ground-and-space search unchanged.
	/// </summary>
	public void Search_Gauss(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		this.Search_Default(factory, pdesc, gameTick);
	}

	/// <summary>
	/// Laser variant, limited to the ground and air layers. Overkilled enemies are never excluded:
	/// they only lose points. The range ratio passed to the overflow calculation is fixed at 1, so
	/// the budget is always computed.
	/// </summary>
	public void Search_Laser(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		// Only the ground and air weight fields are read. Space bits in the mask have no effect on
		// lasers.
		int num = (int)(this.vsCaps & this.vsSettings);
		int num2 = num & 3;
		int num3 = (num & 12) >> 2;
		if (num2 == 0 && num3 == 0)
		{
			return;
		}
		SkillTarget skillTarget = default(SkillTarget);
		float num4 = 0f;
		SkillTargetLocal skillTargetLocal = default(SkillTargetLocal);
		bool flag = false;
		float num5 = 0f;
		SpaceSector sector = factory.sector;
		CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
		ref EntityData ptr = ref factory.entityPool[this.entityId];
		Vector3 pos = ptr.pos;
		Quaternion rot = ptr.rot;
		Vector3 vector = Maths.Forward(rot);
		vector = new Vector3(vector.x, 0f, vector.z).normalized;
		Vector3 zero = Vector3.zero;
		Vector3 zero2 = Vector3.zero;
		double num6 = Math.Cos((double)(90f - pdesc.turretPitchDownMax) * (double)Mathf.Deg2Rad);
		double num7 = Math.Cos((double)(90f + pdesc.turretPitchUpMax) * (double)Mathf.Deg2Rad);
		if (num7 < -0.999)
		{
			num7 = -1.0;
		}
		if (num6 > 0.999)
		{
			num6 = 1.0;
		}
		int target = (int)(gameTick % 2147483647L);
		if (num2 > 0 || num3 > 0)
		{
			EnemyData[] enemyPool = factory.enemyPool;
			bool flag2 = this.target.astroId == factory.planet.astroId;
			float num8 = pdesc.turretMinAttackRange;
			float num9 = pdesc.turretMaxAttackRange;
			float num10 = num8 * num8;
			float num11 = num9 * num9;
			float num12 = 1f / (num11 - num10);
			float num13 = 1f / (num9 - num8);
			if (num2 > 0 || num3 > 0)
			{
				HashSystem hashSystemDynamic = factory.hashSystemDynamic;
				int[] hashPool = hashSystemDynamic.hashPool;
				int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
				int[] bucketCursors = hashSystemDynamic.bucketCursors;
				TurretSearchPair[] turretSearchPairs = factory.defenseSystem.turretSearchPairs;
				int num14 = this.searchPairBeginIndex + this.searchPairCount;
				for (int i = this.searchPairBeginIndex; i < num14; i++)
				{
					if (turretSearchPairs[i].searchType == ESearchType.HashBlock)
					{
						int searchId = turretSearchPairs[i].searchId;
						int num15 = bucketOffsets[searchId];
						int num16 = bucketCursors[searchId];
						for (int j = 0; j < num16; j++)
						{
							int num17 = num15 + j;
							int num18 = hashPool[num17];
							if (num18 != 0 && num18 >> 28 == 4)
							{
								int num19 = num18 & 268435455;
								ref EnemyData ptr2 = ref enemyPool[num19];
								if (ptr2.id == num19 && !ptr2.isInvincible)
								{
									float num20 = 0f;
									if (this.IsAirEnemy(ptr2.protoId))
									{
										num20 = (float)num3;
									}
									else
									{
										num20 = (float)num2;
									}
									if (num20 != 0f)
									{
										Vector3 vector2 = (Vector3)ptr2.pos;
										zero2 = vector2 - pos;
										Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
										float num21 = zero.x * zero.x + zero.z * zero.z;
										if (num21 <= num11 && num21 >= num10 && this.CheckAttackPitchAngle(ref vector2, num6, num7))
										{
											float num22 = 50f;
											if (this.target.id == num19 && flag2)
											{
												num22 += 10f;
											}
											if (num8 == 0f)
											{
												float sqrMagnitude = zero.sqrMagnitude;
												num22 += (1f - sqrMagnitude * num12) * 20f;
											}
											else
											{
												float magnitude = zero.magnitude;
												num22 += (1f - (magnitude - num8) * num13) * 20f;
											}
											ref CombatStat ptr3 = ref buffer[ptr2.combatStatId];
											float num23;
											float num24;
											// A range ratio of 1 forces the far-range branch of
											// CalculateDamageOverflow_Default, so hpBudgetProp is
											// always the true budget. The returned threshold is
											// not used here.
											this.CalculateDamageOverflow_Default(ref ptr3, 1f, out num23, out num24);
											// Tiered scoring replaces exclusion: a positive budget
											// earns up to +25, a budget down to -0.1 costs between
											// 5 and 10, and a deeper overkill costs a flat 10.
											if (num23 >= 0f)
											{
												num22 += num23 * 25f;
											}
											else if (num23 >= -0.1f)
											{
												num22 += -5f + num23 * 50f;
											}
											else
											{
												num22 += -10f;
											}
											Vector3 aimEnemyDir_Default = this.GetAimEnemyDir_Default(ref ptr2, ref ptr, factory, pdesc);
											float num25 = Vector3.Angle(aimEnemyDir_Default, this.localDir);
											num22 += (90f - num25) * 0.111111f;
											float num26 = Vector3.Dot(aimEnemyDir_Default, vector);
											num22 += num26 * 10f;
											num22 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
											num22 += 1000000f;
											num22 *= num20;
											if (num22 > num4)
											{
												num4 = num22;
												skillTarget.id = ptr2.id;
												skillTarget.astroId = ptr2.originAstroId;
											}
										}
									}
								}
							}
						}
					}
				}
				// Ground extras mirror Search_Default: a hatred record at value ≥ 90 first, then
				// base builders scored without any health term.
				if (num2 > 0)
				{
					if (this.hatred0.notNull && this.hatred0.isLocal && this.hatred0.value >= 90)
					{
						Vector3 pos2 = (Vector3)enemyPool[this.hatred0.objectId].pos;
						zero2 = pos2 - pos;
						Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
						bool flag3 = true;
						float num27 = zero.x * zero.x + zero.z * zero.z;
						if (num27 > num11 || num27 < num10)
						{
							flag3 = false;
						}
						if (!this.CheckAttackPitchAngle(ref pos2, num6, num7))
						{
							flag3 = false;
						}
						if (flag3)
						{
							float num28 = 1000150f * (float)num2;
							if (num28 > num4)
							{
								num4 = num28;
								skillTarget.id = this.hatred0.objectId;
								skillTarget.astroId = factory.planet.astroId;
							}
						}
					}
					for (int k = this.searchPairBeginIndex; k < num14; k++)
					{
						if (turretSearchPairs[k].searchType == ESearchType.Base)
						{
							ref TurretSearchPair ptr4 = ref turretSearchPairs[k];
							if (ptr4.searchId > 0)
							{
								GrowthPattern_DFGround.Builder[] pbuilders = factory.enemySystem.bases[ptr4.searchId].pbuilders;
								int num29 = pbuilders.Length;
								for (int l = 0; l < num29; l++)
								{
									int instId = pbuilders[l].instId;
									if (instId != 0)
									{
										ref EnemyData ptr5 = ref enemyPool[instId];
										if (ptr5.id == instId && !ptr5.isInvincible)
										{
											Vector3 pos3 = (Vector3)ptr5.pos;
											zero2 = pos3 - pos;
											Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
											float num30 = zero.x * zero.x + zero.z * zero.z;
											if (num30 <= num11 && num30 >= num10 && this.CheckAttackPitchAngle(ref pos3, num6, num7))
											{
												float num31 = 0f;
												if (this.target.id == instId && flag2)
												{
													num31 += 10f;
												}
												if (num8 == 0f)
												{
													float sqrMagnitude2 = zero.sqrMagnitude;
													num31 += (1f - sqrMagnitude2 * num12) * 20f;
												}
												else
												{
													float magnitude2 = zero.magnitude;
													num31 += (1f - (magnitude2 - num8) * num13) * 20f;
												}
												// Builders are always eligible here, so an
												// overkilled builder still competes on distance and
												// alignment.
												Vector3 aimEnemyDir_Default2 = this.GetAimEnemyDir_Default(ref ptr5, ref ptr, factory, pdesc);
												float num32 = Vector3.Angle(aimEnemyDir_Default2, this.localDir);
												num31 += (90f - num32) * 0.111111f;
												float num33 = Vector3.Dot(aimEnemyDir_Default2, vector);
												num31 += num33 * 10f;
												num31 += 1000000f;
												num31 *= (float)num2;
												if (num31 > num4)
												{
													num4 = num31;
													skillTarget.id = ptr5.id;
													skillTarget.astroId = ptr5.originAstroId;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		if (skillTargetLocal.id > 0 && num5 < 0f)
		{
			if (this.hatred0.notNull)
			{
				if (this.hatred0.value < 60)
				{
					bool flag4 = this.hatred0.isSpace;
					int objectId = this.hatred0.objectId;
					ETargetType targetType = this.hatred0.targetType;
					if (flag4 != flag || objectId != skillTargetLocal.id || skillTargetLocal.type != targetType)
					{
						this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
						if (flag)
						{
							this.hatred0.target |= 33554432;
						}
						this.hatred0.value++;
					}
				}
			}
			else
			{
				this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
				if (flag)
				{
					this.hatred0.target |= 33554432;
				}
				this.hatred0.value++;
			}
		}
		if (this.hatred0.notNull && this.hatred0.value == 60)
		{
			num4 = 1f;
			skillTarget.id = this.hatred0.objectId;
			bool isSpace = this.hatred0.isSpace;
			skillTarget.astroId = (isSpace ? sector.enemyPool[skillTarget.id].originAstroId : factory.planet.astroId);
		}
		if (num4 > 0f)
		{
			if (this.target.id != skillTarget.id || this.target.astroId != skillTarget.astroId)
			{
				this.target.id = skillTarget.id;
				this.target.astroId = skillTarget.astroId;
				this.isLockingTarget = false;
				return;
			}
		}
		if (skillTarget.id == 0)
		{
			this.SetNullTarget(false, null, null, 0L);
		}
	}

	/// <summary>
	/// Cannon variant: same ground and air scoring as the laser search. Base builders are scored
	/// with the ballistic cannon aim direction, so the alignment term reflects the lobbed firing
	/// angle.
	/// </summary>
	public void Search_Cannon(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		int num = (int)(this.vsCaps & this.vsSettings);
		int num2 = num & 3;
		int num3 = (num & 12) >> 2;
		if (num2 == 0 && num3 == 0)
		{
			return;
		}
		SkillTarget skillTarget = default(SkillTarget);
		float num4 = 0f;
		SkillTargetLocal skillTargetLocal = default(SkillTargetLocal);
		// The local hatred candidate is fixed to the Enemy type. No space flag is kept because
		// cannons never target space.
		skillTargetLocal.type = ETargetType.Enemy;
		float num5 = 0f;
		CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
		ref EntityData ptr = ref factory.entityPool[this.entityId];
		Vector3 pos = ptr.pos;
		Quaternion rot = ptr.rot;
		Vector3 vector = Maths.Forward(rot);
		vector = new Vector3(vector.x, 0f, vector.z).normalized;
		Vector3 zero = Vector3.zero;
		Vector3 zero2 = Vector3.zero;
		double num6 = Math.Cos((double)(90f - pdesc.turretPitchDownMax) * (double)Mathf.Deg2Rad);
		double num7 = Math.Cos((double)(90f + pdesc.turretPitchUpMax) * (double)Mathf.Deg2Rad);
		if (num7 < -0.999)
		{
			num7 = -1.0;
		}
		if (num6 > 0.999)
		{
			num6 = 1.0;
		}
		int target = (int)(gameTick % 2147483647L);
		if (num2 > 0 || num3 > 0)
		{
			EnemyData[] enemyPool = factory.enemyPool;
			bool flag = this.target.astroId == factory.planet.astroId;
			float turretMinAttackRange = pdesc.turretMinAttackRange;
			float turretMaxAttackRange = pdesc.turretMaxAttackRange;
			float num8 = turretMinAttackRange * turretMinAttackRange;
			float num9 = turretMaxAttackRange * turretMaxAttackRange;
			float num10 = 1f / (num9 - num8);
			float num11 = 1f / (turretMaxAttackRange - turretMinAttackRange);
			HashSystem hashSystemDynamic = factory.hashSystemDynamic;
			int[] hashPool = hashSystemDynamic.hashPool;
			int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
			int[] bucketCursors = hashSystemDynamic.bucketCursors;
			TurretSearchPair[] turretSearchPairs = factory.defenseSystem.turretSearchPairs;
			int num12 = this.searchPairBeginIndex + this.searchPairCount;
			for (int i = this.searchPairBeginIndex; i < num12; i++)
			{
				if (turretSearchPairs[i].searchType == ESearchType.HashBlock)
				{
					int searchId = turretSearchPairs[i].searchId;
					int num13 = bucketOffsets[searchId];
					int num14 = bucketCursors[searchId];
					for (int j = 0; j < num14; j++)
					{
						int num15 = num13 + j;
						int num16 = hashPool[num15];
						if (num16 != 0 && num16 >> 28 == 4)
						{
							int num17 = num16 & 268435455;
							ref EnemyData ptr2 = ref enemyPool[num17];
							if (ptr2.id == num17 && !ptr2.isInvincible)
							{
								float num18 = 0f;
								if (this.IsAirEnemy(ptr2.protoId))
								{
									num18 = (float)num3;
								}
								else
								{
									num18 = (float)num2;
								}
								if (num18 != 0f)
								{
									Vector3 vector2 = (Vector3)ptr2.pos;
									zero2 = vector2 - pos;
									Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
									float num19 = zero.x * zero.x + zero.z * zero.z;
									if (num19 <= num9 && num19 >= num8 && this.CheckAttackPitchAngle(ref vector2, num6, num7))
									{
										float num20 = 50f;
										if (this.target.id == num17 && flag)
										{
											num20 += 10f;
										}
										if (turretMinAttackRange == 0f)
										{
											float sqrMagnitude = zero.sqrMagnitude;
											num20 += (1f - sqrMagnitude * num10) * 20f;
										}
										else
										{
											float magnitude = zero.magnitude;
											num20 += (1f - (magnitude - turretMinAttackRange) * num11) * 20f;
										}
										ref CombatStat ptr3 = ref buffer[ptr2.combatStatId];
										float num21;
										float num22;
										// Range ratio 1 again: health only adjusts the score in
										// the three tiers and never rules a candidate out.
										this.CalculateDamageOverflow_Default(ref ptr3, 1f, out num21, out num22);
										if (num21 >= 0f)
										{
											num20 += num21 * 25f;
										}
										else if (num21 >= -0.1f)
										{
											num20 += -5f + num21 * 50f;
										}
										else
										{
											num20 += -10f;
										}
										Vector3 aimEnemyDir_Default = this.GetAimEnemyDir_Default(ref ptr2, ref ptr, factory, pdesc);
										float num23 = Vector3.Angle(aimEnemyDir_Default, this.localDir);
										num20 += (90f - num23) * 0.111111f;
										float num24 = Vector3.Dot(aimEnemyDir_Default, vector);
										num20 += num24 * 10f;
										num20 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
										num20 += 1000000f;
										num20 *= num18;
										if (num20 > num4)
										{
											num4 = num20;
											skillTarget.id = ptr2.id;
											skillTarget.astroId = ptr2.originAstroId;
										}
									}
								}
							}
						}
					}
				}
			}
			if (num2 > 0)
			{
				if (this.hatred0.notNull && this.hatred0.isLocal && this.hatred0.value >= 90)
				{
					Vector3 pos2 = (Vector3)enemyPool[this.hatred0.objectId].pos;
					zero2 = pos2 - pos;
					Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
					bool flag2 = true;
					float num25 = zero.x * zero.x + zero.z * zero.z;
					if (num25 > num9 || num25 < num8)
					{
						flag2 = false;
					}
					if (!this.CheckAttackPitchAngle(ref pos2, num6, num7))
					{
						flag2 = false;
					}
					if (flag2)
					{
						float num26 = 1000150f * (float)num2;
						if (num26 > num4)
						{
							num4 = num26;
							skillTarget.id = this.hatred0.objectId;
							skillTarget.astroId = factory.planet.astroId;
						}
					}
				}
				for (int k = this.searchPairBeginIndex; k < num12; k++)
				{
					if (turretSearchPairs[k].searchType == ESearchType.Base)
					{
						ref TurretSearchPair ptr4 = ref turretSearchPairs[k];
						if (ptr4.searchId > 0)
						{
							GrowthPattern_DFGround.Builder[] pbuilders = factory.enemySystem.bases[ptr4.searchId].pbuilders;
							int num27 = pbuilders.Length;
							for (int l = 0; l < num27; l++)
							{
								int instId = pbuilders[l].instId;
								if (instId != 0)
								{
									ref EnemyData ptr5 = ref enemyPool[instId];
									if (ptr5.id == instId && !ptr5.isInvincible)
									{
										Vector3 pos3 = (Vector3)ptr5.pos;
										zero2 = pos3 - pos;
										Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
										float num28 = zero.x * zero.x + zero.z * zero.z;
										if (num28 <= num9 && num28 >= num8 && this.CheckAttackPitchAngle(ref pos3, num6, num7))
										{
											float num29 = 0f;
											if (this.target.id == instId && flag)
											{
												num29 += 10f;
											}
											if (turretMinAttackRange == 0f)
											{
												float sqrMagnitude2 = zero.sqrMagnitude;
												num29 += (1f - sqrMagnitude2 * num10) * 20f;
											}
											else
											{
												float magnitude2 = zero.magnitude;
												num29 += (1f - (magnitude2 - turretMinAttackRange) * num11) * 20f;
											}
											// The cannon aim includes lead and lift, matching what
											// Aim and Shoot_Cannon will use against this builder.
											Vector3 aimEnemyDir_Cannon2 = this.GetAimEnemyDir_Cannon(ref ptr5, ref ptr, factory, pdesc);
											float num30 = Vector3.Angle(aimEnemyDir_Cannon2, this.localDir);
											num29 += (90f - num30) * 0.111111f;
											float num31 = Vector3.Dot(aimEnemyDir_Cannon2, vector);
											num29 += num31 * 10f;
											num29 += 1000000f;
											num29 *= (float)num2;
											if (num29 > num4)
											{
												num4 = num29;
												skillTarget.id = ptr5.id;
												skillTarget.astroId = ptr5.originAstroId;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		if (skillTargetLocal.id > 0 && num5 < 0f)
		{
			if (this.hatred0.notNull)
			{
				if (this.hatred0.value < 60)
				{
					int objectId = this.hatred0.objectId;
					ETargetType targetType = this.hatred0.targetType;
					// Without a space flag, replacement compares only id and type.
					if (objectId != skillTargetLocal.id || skillTargetLocal.type != targetType)
					{
						this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
						this.hatred0.value++;
					}
				}
			}
			else
			{
				this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
				this.hatred0.value++;
			}
		}
		if (this.hatred0.notNull && this.hatred0.value == 60)
		{
			num4 = 1f;
			skillTarget.id = this.hatred0.objectId;
			// Cannon hatred is always resolved on this planet.
			skillTarget.astroId = factory.planet.astroId;
		}
		if (num4 > 0f)
		{
			if (this.target.id != skillTarget.id || this.target.astroId != skillTarget.astroId)
			{
				this.target.id = skillTarget.id;
				this.target.astroId = skillTarget.astroId;
				this.isLockingTarget = false;
				return;
			}
		}
		if (skillTarget.id == 0)
		{
			this.SetNullTarget(false, null, null, 0L);
		}
	}

	/// <summary>
	/// Plasma variant: space only. It scans matchSpaceDynamic with occlusion checks and its own
	/// low-altitude pitch curve, and it excludes overkilled candidates near the far end of its
	/// range.
	/// </summary>
	public void Search_Plasma(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		int num = (int)(this.vsCaps & this.vsSettings);
		// Here num2 is the relay-bound space weight (bits 4–5) and num3 the other-space weight
		// (bits 6–7). Ground and air bits are ignored.
		int num2 = (num & 48) >> 4;
		int num3 = (num & 192) >> 6;
		if (num2 == 0 && num3 == 0)
		{
			return;
		}
		SkillTarget skillTarget = default(SkillTarget);
		float num4 = 0f;
		SkillTargetLocal skillTargetLocal = default(SkillTargetLocal);
		skillTargetLocal.type = ETargetType.Enemy;
		bool flag = false;
		float num5 = 0f;
		double num6 = Math.Cos((double)(90f - pdesc.turretPitchDownMax) * (double)Mathf.Deg2Rad);
		double num7 = Math.Cos((double)(90f + pdesc.turretPitchUpMax) * (double)Mathf.Deg2Rad);
		if (num7 < -0.999)
		{
			num7 = -1.0;
		}
		if (num6 > 0.999)
		{
			num6 = 1.0;
		}
		int target = (int)(gameTick % 2147483647L);
		Vector3 zero2 = Vector3.zero;
		CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
		ref EntityData ptr = ref factory.entityPool[this.entityId];
		Vector3 pos = ptr.pos;
		Vector3 vector = Maths.Forward(ptr.rot);
		vector = new Vector3(vector.x, 0f, vector.z).normalized;
		SpaceSector sector = factory.sector;
		EnemyData[] enemyPool = sector.enemyPool;
		float turretSpaceAttackRange = pdesc.turretSpaceAttackRange;
		float num8 = turretSpaceAttackRange * turretSpaceAttackRange;
		StarData star = factory.planet.star;
		int astroId = factory.planet.astroId;
		float realRadius = factory.planet.realRadius;
		VectorLF3 b = (VectorLF3)this.muzzleWPos;
		VectorLF3 uPosSelf;
		sector.TransformFromAstro_ref(astroId, out uPosSelf, ref b);
		float num9 = 1f / num8;
		if (num3 > 0 || num2 > 0)
		{
			List<IDPOS> matchSpaceDynamic = factory.defenseSystem.matchSpaceDynamic;
			int count = matchSpaceDynamic.Count;
			for (int i = 0; i < count; i++)
			{
				int id = matchSpaceDynamic[i].id;
				ref EnemyData ptr2 = ref enemyPool[id];
				if (ptr2.id == id)
				{
					int num10 = (ptr2.dfRelayId > 0) ? num2 : num3;
					if (num10 != 0)
					{
						Vector3 pos2 = matchSpaceDynamic[i].pos;
						float num11 = pos2.magnitude - realRadius;
						double num12 = num6;
						if (num11 < 800f)
						{
							// A flatter curve than the missile one: 12° at altitude 0, its lowest
							// point about -28.5° at 450, and 12° again at 800.
							float num13 = 0.0002f * num11 * num11 - 0.18f * num11 + 12f;
							num12 = Math.Cos((double)(90f - num13) * (double)Mathf.Deg2Rad);
						}
						if (this.CheckAttackPitchAngle(ref pos2, num12, num7))
						{
							zero2 = pos2 - pos;
							float sqrMagnitude = zero2.sqrMagnitude;
							if (sqrMagnitude <= num8)
							{
								VectorLF3 vectorLF;
								sector.TransformFromAstro_ref(ptr2.astroId, out vectorLF, ref ptr2.pos);
								if (!this.IsPlanetaryOcclusion(star, sector, ref vectorLF, ref uPosSelf))
								{
									float num14 = 50f;
									if (this.target.id == id && this.target.astroId == ptr2.originAstroId)
									{
										num14 += 10f;
									}
									num14 += (1f - sqrMagnitude * num9) * 500f;
									ref CombatStat ptr3 = ref buffer[ptr2.combatStatId];
									float num15 = sqrMagnitude / num8;
									float num16;
									float num17;
									this.CalculateDamageOverflow_Default(ref ptr3, num15, out num16, out num17);
									if (num16 >= 0f)
									{
										num14 += num16 * 25f;
									}
									else
									{
										if (num16 < num17)
										{
											if (num16 < num5)
											{
												num5 = num16;
												flag = true;
												skillTargetLocal.id = ptr2.id;
											}
											continue;
										}
										num14 += -5f + num16 * 50f;
									}
									Vector3 aimEnemyDir_Default = this.GetAimEnemyDir_Default(ref ptr2, ref ptr, factory, pdesc);
									float num18 = Vector3.Angle(aimEnemyDir_Default, this.localDir);
									num14 += (90f - num18) * 0.111111f;
									float num19 = Vector3.Dot(aimEnemyDir_Default, vector);
									num14 += num19 * 10f;
									num14 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
									num14 += 1000000f;
									num14 *= (float)num10;
									if (num14 > num4)
									{
										num4 = num14;
										skillTarget.id = id;
										skillTarget.astroId = ptr2.originAstroId;
									}
								}
							}
						}
					}
				}
			}
		}
		if (skillTargetLocal.id > 0 && num5 < 0f)
		{
			if (this.hatred0.notNull)
			{
				if (this.hatred0.value < 60)
				{
					bool flag2 = this.hatred0.isSpace;
					int objectId = this.hatred0.objectId;
					ETargetType targetType = this.hatred0.targetType;
					if (flag2 != flag || objectId != skillTargetLocal.id || skillTargetLocal.type != targetType)
					{
						this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
						if (flag)
						{
							this.hatred0.target |= 33554432;
						}
						this.hatred0.value++;
					}
				}
			}
			else
			{
				this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
				if (flag)
				{
					this.hatred0.target |= 33554432;
				}
				this.hatred0.value++;
			}
		}
		if (this.hatred0.notNull && this.hatred0.value == 60)
		{
			num4 = 1f;
			skillTarget.id = this.hatred0.objectId;
			bool isSpace = this.hatred0.isSpace;
			skillTarget.astroId = (isSpace ? sector.enemyPool[skillTarget.id].originAstroId : factory.planet.astroId);
		}
		if (num4 > 0f)
		{
			if (this.target.id != skillTarget.id || this.target.astroId != skillTarget.astroId)
			{
				this.target.id = skillTarget.id;
				this.target.astroId = skillTarget.astroId;
				this.isLockingTarget = false;
				return;
			}
		}
		if (skillTarget.id == 0)
		{
			this.SetNullTarget(false, null, null, 0L);
		}
	}

	/// <summary>
	/// Missile variant, the broadest search. It combines hash buckets, base builders, this planet's
	/// entries in defenseSystem.globalTargets and the hatred ≥ 90 check on the ground, then
	/// matchSpaceDynamic and the other-astro global targets in space. There is no occlusion test
	/// anywhere.
	/// </summary>
	public void Search_Missile(PlanetFactory factory, PrefabDesc pdesc, long gameTick)
	{
		int num = (int)(this.vsCaps & this.vsSettings);
		int num2 = num & 3;
		int num3 = (num & 12) >> 2;
		int num4 = (num & 48) >> 4;
		int num5 = (num & 192) >> 6;
		if (num2 == 0 && num3 == 0 && num4 == 0 && num5 == 0)
		{
			return;
		}
		SkillTarget skillTarget = default(SkillTarget);
		float num6 = 0f;
		SkillTargetLocal skillTargetLocal = default(SkillTargetLocal);
		skillTargetLocal.type = ETargetType.Enemy;
		bool flag = false;
		float num7 = 0f;
		int astroId = factory.planet.astroId;
		float realRadius = factory.planet.realRadius;
		SpaceSector sector = factory.sector;
		DefenseSystem defenseSystem = factory.defenseSystem;
		CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
		ref EntityData ptr = ref factory.entityPool[this.entityId];
		Vector3 pos = ptr.pos;
		Quaternion rot = ptr.rot;
		Vector3 vector = Maths.Forward(rot);
		vector = new Vector3(vector.x, 0f, vector.z).normalized;
		Vector3 zero = Vector3.zero;
		Vector3 zero2 = Vector3.zero;
		double num8 = Math.Cos((double)(90f - pdesc.turretPitchDownMax) * (double)Mathf.Deg2Rad);
		double num9 = Math.Cos((double)(90f + pdesc.turretPitchUpMax) * (double)Mathf.Deg2Rad);
		if (num9 < -0.999)
		{
			num9 = -1.0;
		}
		if (num8 > 0.999)
		{
			num8 = 1.0;
		}
		int target = (int)(gameTick % 2147483647L);
		if (num2 > 0 || num3 > 0)
		{
			EnemyData[] enemyPool = factory.enemyPool;
			bool flag2 = this.target.astroId == factory.planet.astroId;
			float turretMinAttackRange = pdesc.turretMinAttackRange;
			float turretMaxAttackRange = pdesc.turretMaxAttackRange;
			float num10 = turretMinAttackRange * turretMinAttackRange;
			float num11 = turretMaxAttackRange * turretMaxAttackRange;
			float num12 = 1f / (num11 - num10);
			float num13 = 1f / (turretMaxAttackRange - turretMinAttackRange);
			HashSystem hashSystemDynamic = factory.hashSystemDynamic;
			int[] hashPool = hashSystemDynamic.hashPool;
			int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
			int[] bucketCursors = hashSystemDynamic.bucketCursors;
			TurretSearchPair[] turretSearchPairs = defenseSystem.turretSearchPairs;
			int num14 = this.searchPairBeginIndex + this.searchPairCount;
			for (int i = this.searchPairBeginIndex; i < num14; i++)
			{
				if (turretSearchPairs[i].searchType == ESearchType.HashBlock)
				{
					int searchId = turretSearchPairs[i].searchId;
					int num15 = bucketOffsets[searchId];
					int num16 = bucketCursors[searchId];
					for (int j = 0; j < num16; j++)
					{
						int num17 = num15 + j;
						int num18 = hashPool[num17];
						if (num18 != 0 && num18 >> 28 == 4)
						{
							int num19 = num18 & 268435455;
							ref EnemyData ptr2 = ref enemyPool[num19];
							if (ptr2.id == num19 && !ptr2.isInvincible)
							{
								float num20 = 0f;
								if (this.IsAirEnemy(ptr2.protoId))
								{
									num20 = (float)num3;
								}
								else
								{
									num20 = (float)num2;
								}
								if (num20 != 0f)
								{
									Vector3 vector2 = (Vector3)ptr2.pos;
									zero2 = vector2 - pos;
									Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
									float num21 = zero.x * zero.x + zero.z * zero.z;
									if (num21 <= num11 && num21 >= num10 && this.CheckAttackPitchAngle(ref vector2, num8, num9))
									{
										float num22 = 50f;
										if (this.target.id == num19 && flag2)
										{
											num22 += 10f;
										}
										float num24;
										if (turretMinAttackRange == 0f)
										{
											float sqrMagnitude = zero.sqrMagnitude;
											num22 += (1f - sqrMagnitude * num12) * 20f;
											num24 = sqrMagnitude / num11;
										}
										else
										{
											float magnitude = zero.magnitude;
											num22 += (1f - (magnitude - turretMinAttackRange) * num13) * 20f;
											num24 = magnitude / turretMaxAttackRange;
										}
										ref CombatStat ptr3 = ref buffer[ptr2.combatStatId];
										float num25;
										float num26;
										this.CalculateDamageOverflow_Default(ref ptr3, num24, out num25, out num26);
										if (num25 >= 0f)
										{
											num22 += num25 * 25f;
										}
										else
										{
											if (num25 < num26)
											{
												if (num25 < num7)
												{
													num7 = num25;
													flag = false;
													skillTargetLocal.id = ptr2.id;
												}
												continue;
											}
											num22 += -5f + num25 * 50f;
										}
										Vector3 aimEnemyDir_Default = this.GetAimEnemyDir_Default(ref ptr2, ref ptr, factory, pdesc);
										float num27 = Vector3.Angle(aimEnemyDir_Default, this.localDir);
										num22 += (90f - num27) * 0.111111f;
										float num28 = Vector3.Dot(aimEnemyDir_Default, vector);
										num22 += num28 * 10f;
										num22 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
										num22 += 1000000f;
										num22 *= num20;
										if (num22 > num6)
										{
											num6 = num22;
											skillTarget.id = ptr2.id;
											skillTarget.astroId = ptr2.originAstroId;
										}
									}
								}
							}
						}
					}
				}
			}
			if (num2 > 0)
			{
				for (int k = this.searchPairBeginIndex; k < num14; k++)
				{
					if (turretSearchPairs[k].searchType == ESearchType.Base)
					{
						ref TurretSearchPair ptr4 = ref turretSearchPairs[k];
						if (ptr4.searchId > 0)
						{
							GrowthPattern_DFGround.Builder[] pbuilders = factory.enemySystem.bases[ptr4.searchId].pbuilders;
							int num29 = pbuilders.Length;
							for (int l = 0; l < num29; l++)
							{
								int instId = pbuilders[l].instId;
								if (instId != 0)
								{
									ref EnemyData ptr5 = ref enemyPool[instId];
									if (ptr5.id == instId && !ptr5.isInvincible)
									{
										Vector3 pos3 = (Vector3)ptr5.pos;
										zero2 = pos3 - pos;
										Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
										float num30 = zero.x * zero.x + zero.z * zero.z;
										if (num30 <= num11 && num30 >= num10 && this.CheckAttackPitchAngle(ref pos3, num8, num9))
										{
											float num31 = 0f;
											if (this.target.id == instId && flag2)
											{
												num31 += 10f;
											}
											float num33;
											if (turretMinAttackRange == 0f)
											{
												float sqrMagnitude2 = zero.sqrMagnitude;
												num31 += (1f - sqrMagnitude2 * num12) * 20f;
												num33 = sqrMagnitude2 / num11;
											}
											else
											{
												float magnitude2 = zero.magnitude;
												num31 += (1f - (magnitude2 - turretMinAttackRange) * num13) * 20f;
												num33 = magnitude2 / turretMaxAttackRange;
											}
											ref CombatStat ptr6 = ref buffer[ptr5.combatStatId];
											float num34;
											float num35;
											this.CalculateDamageOverflow_Default(ref ptr6, num33, out num34, out num35);
											if (num34 < num35)
											{
												if (num34 < num7)
												{
													num7 = num34;
													flag = false;
													skillTargetLocal.id = ptr5.id;
												}
											}
											else
											{
												Vector3 aimEnemyDir_Missile2 = this.GetAimEnemyDir_Missile(ref ptr5, ref ptr, factory, pdesc);
												float num36 = Vector3.Angle(aimEnemyDir_Missile2, this.localDir);
												num31 += (90f - num36) * 0.111111f;
												float num37 = Vector3.Dot(aimEnemyDir_Missile2, vector);
												num31 += num37 * 10f;
												num31 += 1000000f;
												num31 *= (float)num2;
												if (num31 > num6)
												{
													num6 = num31;
													skillTarget.id = ptr5.id;
													skillTarget.astroId = ptr5.originAstroId;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// The global-target entries below localGlobalTargetCursor that belong to this planet
			// are scored without the horizontal range and pitch tests used for bucket candidates.
			TimedSkillTarget[] globalTargets = defenseSystem.globalTargets;
			int localGlobalTargetCursor = defenseSystem.localGlobalTargetCursor;
			for (int m = 0; m < localGlobalTargetCursor; m++)
			{
				ref TimedSkillTarget ptr7 = ref globalTargets[m];
				if (ptr7.astroId == astroId && ptr7.type == ETargetType.Enemy)
				{
					int id = ptr7.id;
					ref EnemyData ptr8 = ref enemyPool[id];
					if (ptr8.id == id && !ptr8.isInvincible)
					{
						float num38 = 0f;
						float num39 = 0f;
						zero2 = (Vector3)ptr8.pos - pos;
						// Dynamic enemies are scored like bucket candidates. The nearness term
						// always uses the squared form here, whatever the minimum range.
						if (ptr8.dynamic)
						{
							if (this.IsAirEnemy(ptr8.protoId))
							{
								num38 = (float)num3;
							}
							else
							{
								num38 = (float)num2;
							}
							if (num38 == 0f)
							{
								continue;
							}
							num39 = 50f;
							if (this.target.id == id && flag2)
							{
								num39 += 10f;
							}
							// zero2 is the untransformed planet-frame offset, so this distance
							// includes height, unlike the local x/z test used elsewhere.
							float sqrMagnitude3 = zero2.sqrMagnitude;
							num39 += (1f - sqrMagnitude3 * num12) * 20f;
							ref CombatStat ptr9 = ref buffer[ptr8.combatStatId];
							float num40 = sqrMagnitude3 / num11;
							float num41;
							float num42;
							this.CalculateDamageOverflow_Default(ref ptr9, num40, out num41, out num42);
							if (num41 >= 0f)
							{
								num39 += num41 * 25f;
							}
							else
							{
								if (num41 < num42)
								{
									if (num41 < num7)
									{
										num7 = num41;
										flag = false;
										skillTargetLocal.id = ptr8.id;
									}
									continue;
								}
								num39 += -5f + num41 * 50f;
							}
							Vector3 aimEnemyDir_Default2 = this.GetAimEnemyDir_Default(ref ptr8, ref ptr, factory, pdesc);
							float num43 = Vector3.Angle(aimEnemyDir_Default2, this.localDir);
							num39 += (90f - num43) * 0.111111f;
							float num44 = Vector3.Dot(aimEnemyDir_Default2, vector);
							num39 += num44 * 10f;
							num39 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
							num39 += 1000000f;
						}
						else
						{
							// Static enemies always use the ground weight.
							num38 = (float)num2;
							if (num38 == 0f)
							{
								continue;
							}
							num39 = 0f;
							// The current hatred enemy gets a flat 150 instead of the computed
							// terms, which puts it ahead of other static entries.
							if (ptr8.id == this.hatred0.objectId)
							{
								num39 = 150f;
							}
							else
							{
								if (this.target.id == id && flag2)
								{
									num39 += 10f;
								}
								float sqrMagnitude4 = zero2.sqrMagnitude;
								num39 += (1f - sqrMagnitude4 * num12) * 20f;
								ref CombatStat ptr10 = ref buffer[ptr8.combatStatId];
								float num45 = sqrMagnitude4 / num11;
								float num46;
								float num47;
								this.CalculateDamageOverflow_Default(ref ptr10, num45, out num46, out num47);
								if (num46 >= 0f)
								{
									num39 += num46 * 25f;
								}
								else if (num46 >= num47)
								{
									num39 += -5f + num46 * 50f;
								}
								else
								{
									if (num46 < num7)
									{
										num7 = num46;
										flag = false;
										skillTargetLocal.id = ptr8.id;
									}
									continue;
								}
								Vector3 aimEnemyDir_Missile4 = this.GetAimEnemyDir_Missile(ref ptr8, ref ptr, factory, pdesc);
								float num48 = Vector3.Angle(aimEnemyDir_Missile4, this.localDir);
								num39 += (90f - num48) * 0.111111f;
								float num49 = Vector3.Dot(aimEnemyDir_Missile4, vector);
								num39 += num49 * 10f;
							}
							num39 += 1000000f;
						}
						num39 *= num38;
						if (num39 > num6)
						{
							num6 = num39;
							skillTarget.id = ptr8.id;
							skillTarget.astroId = ptr8.originAstroId;
						}
					}
				}
			}
			// The hatred ≥ 90 check here runs after all ground sources, so it competes against
			// every one of them.
			if (this.hatred0.notNull && this.hatred0.isLocal && this.hatred0.value >= 90)
			{
				Vector3 pos4 = (Vector3)enemyPool[this.hatred0.objectId].pos;
				zero2 = pos4 - pos;
				Maths.QInvRotate_ref(ref rot, ref zero2, ref zero);
				bool flag3 = true;
				float num50 = zero.x * zero.x + zero.z * zero.z;
				if (num50 > num11 || num50 < num10)
				{
					flag3 = false;
				}
				if (!this.CheckAttackPitchAngle(ref pos4, num8, num9))
				{
					flag3 = false;
				}
				if (flag3)
				{
					float num51 = 1000150f * (float)num2;
					if (num51 > num6)
					{
						num6 = num51;
						skillTarget.id = this.hatred0.objectId;
						skillTarget.astroId = astroId;
					}
				}
			}
		}
		// The sector pool and space-range constants are set up even when both space weights are
		// zero. In that case only the commit logic below runs.
		EnemyData[] array = sector.enemyPool;
		float turretSpaceAttackRange = pdesc.turretSpaceAttackRange;
		float num52 = turretSpaceAttackRange * turretSpaceAttackRange;
		float num53 = 1f / num52;
		if (num5 > 0 || num4 > 0)
		{
			List<IDPOS> matchSpaceDynamic = defenseSystem.matchSpaceDynamic;
			int count = matchSpaceDynamic.Count;
			for (int n = 0; n < count; n++)
			{
				int id2 = matchSpaceDynamic[n].id;
				ref EnemyData ptr11 = ref array[id2];
				if (ptr11.id == id2)
				{
					int num54 = (ptr11.dfRelayId > 0) ? num4 : num5;
					if (num54 != 0)
					{
						Vector3 pos5 = matchSpaceDynamic[n].pos;
						float num55 = pos5.magnitude - realRadius;
						double num56 = num8;
						if (num55 < 800f)
						{
							// Same altitude curve as the space pass in Search_Default.
							float num57 = 0.0005f * num55 * num55 - 0.45f * num55 + 49f;
							num56 = Math.Cos((double)(90f - num57) * (double)Mathf.Deg2Rad);
						}
						if (this.CheckAttackPitchAngle(ref pos5, num56, num9))
						{
							zero2 = pos5 - pos;
							float sqrMagnitude5 = zero2.sqrMagnitude;
							if (sqrMagnitude5 <= num52)
							{
								float num58 = 50f;
								if (this.target.id == id2 && this.target.astroId == ptr11.originAstroId)
								{
									num58 += 10f;
								}
								num58 += (1f - sqrMagnitude5 * num53) * 500f;
								ref CombatStat ptr12 = ref buffer[ptr11.combatStatId];
								float num59 = sqrMagnitude5 / num52;
								float num60;
								float num61;
								this.CalculateDamageOverflow_Default(ref ptr12, num59, out num60, out num61);
								if (num60 >= 0f)
								{
									num58 += num60 * 25f;
								}
								else
								{
									if (num60 < num61)
									{
										if (num60 < num7)
										{
											num7 = num60;
											flag = true;
											skillTargetLocal.id = ptr11.id;
										}
										continue;
									}
									num58 += -5f + num60 * 50f;
								}
								Vector3 aimEnemyDir_Missile5 = this.GetAimEnemyDir_Missile(ref ptr11, ref ptr, factory, pdesc);
								float num62 = Vector3.Angle(aimEnemyDir_Missile5, this.localDir);
								num58 += (90f - num62) * 0.111111f;
								float num63 = Vector3.Dot(aimEnemyDir_Missile5, vector);
								num58 += num63 * 10f;
								num58 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
								num58 += 1000000f;
								num58 *= (float)num54;
								if (num58 > num6)
								{
									num6 = num58;
									skillTarget.id = id2;
									skillTarget.astroId = ptr11.originAstroId;
								}
							}
						}
					}
				}
			}
			// Global targets on other astros, below otherGlobalTargetCursor.
			TimedSkillTarget[] globalTargets2 = defenseSystem.globalTargets;
			int otherGlobalTargetCursor = defenseSystem.otherGlobalTargetCursor;
			EnemyData[] array2 = null;
			int num64 = 1000000;
			PlanetFactory[] astrosFactory = sector.galaxy.astrosFactory;
			for (int num65 = 0; num65 < otherGlobalTargetCursor; num65++)
			{
				ref TimedSkillTarget ptr13 = ref globalTargets2[num65];
				if (ptr13.astroId != astroId && ptr13.type == ETargetType.Enemy)
				{
					int id3 = ptr13.id;
					int astroId2 = ptr13.astroId;
					bool flag4 = false;
					// Pool choice: the sector pool for astroId above 1000000 or equal to 0. A
					// factory pool for ids 101–204899 whose last two digits are non-zero.
					// Otherwise array2 keeps whatever the previous iteration set.
					if (astroId2 > num64 || astroId2 == 0)
					{
						flag4 = true;
						array2 = array;
					}
					else if (astroId2 > 100 && astroId2 <= 204899 && astroId2 % 100 > 0)
					{
						array2 = astrosFactory[astroId2].enemyPool;
					}
					ref EnemyData ptr14 = ref array2[id3];
					if (ptr14.id == id3 && !ptr14.isInvincible)
					{
						int num66 = (ptr14.dfRelayId > 0) ? num4 : num5;
						if (num66 != 0)
						{
							VectorLF3 vectorLF;
							// The enemy's position is carried into universe space and then into
							// this planet's frame, so distance and aim are computed locally.
							sector.TransformFromAstro_ref(ptr14.astroId, out vectorLF, ref ptr14.pos);
							VectorLF3 rhs;
							sector.InverseTransformToAstro_ref(astroId, ref vectorLF, out rhs);
							zero2 = (Vector3)rhs - pos;
							float sqrMagnitude6 = zero2.sqrMagnitude;
							float num67 = 50f;
							if (this.target.id == id3 && this.target.astroId == ptr14.originAstroId)
							{
								num67 += 10f;
							}
							num67 += (1f - sqrMagnitude6 * num53) * 500f;
							ref CombatStat ptr15 = ref buffer[ptr14.combatStatId];
							float num68 = sqrMagnitude6 / num52;
							float num69;
							float num70;
							this.CalculateDamageOverflow_Default(ref ptr15, num68, out num69, out num70);
							if (num69 >= 0f)
							{
								num67 += num69 * 25f;
							}
							else if (num69 >= num70)
							{
								num67 += -5f + num69 * 50f;
							}
							else
							{
								// Only sector-pool enemies (flag4) may become the hatred
								// candidate. An overkilled enemy on another planet is simply
								// skipped.
								if (num69 < num7 && flag4)
								{
									num7 = num69;
									flag = true;
									skillTargetLocal.id = ptr14.id;
								}
								continue;
							}
							Vector3 aimEnemyDir_Missile6 = this.GetAimEnemyDir_Missile(ref ptr14, ref ptr, factory, pdesc);
							float num71 = Vector3.Angle(aimEnemyDir_Missile6, this.localDir);
							num67 += (90f - num71) * 0.111111f;
							float num72 = Vector3.Dot(aimEnemyDir_Missile6, vector);
							num67 += num72 * 10f;
							num67 += (float)RandomTable.Integer(ref target, 1000) * 0.002f;
							num67 += 1000000f;
							num67 *= (float)num66;
							if (num67 > num6)
							{
								num6 = num67;
								skillTarget.id = id3;
								skillTarget.astroId = ptr14.originAstroId;
							}
						}
					}
				}
			}
		}
		if (skillTargetLocal.id > 0 && num7 < 0f)
		{
			if (this.hatred0.notNull)
			{
				if (this.hatred0.value < 60)
				{
					bool flag5 = this.hatred0.isSpace;
					int objectId = this.hatred0.objectId;
					ETargetType targetType = this.hatred0.targetType;
					if (flag5 != flag || objectId != skillTargetLocal.id || skillTargetLocal.type != targetType)
					{
						this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
						if (flag)
						{
							this.hatred0.target |= 33554432;
						}
						this.hatred0.value++;
					}
				}
			}
			else
			{
				this.hatred0.target = (skillTargetLocal.id | (int)((int)skillTargetLocal.type << 26));
				if (flag)
				{
					this.hatred0.target |= 33554432;
				}
				this.hatred0.value++;
			}
		}
		if (this.hatred0.notNull && this.hatred0.value == 60)
		{
			num6 = 1f;
			skillTarget.id = this.hatred0.objectId;
			bool isSpace = this.hatred0.isSpace;
			skillTarget.astroId = (isSpace ? sector.enemyPool[skillTarget.id].originAstroId : factory.planet.astroId);
		}
		if (num6 > 0f)
		{
			if (this.target.id != skillTarget.id || this.target.astroId != skillTarget.astroId)
			{
				this.target.id = skillTarget.id;
				this.target.astroId = skillTarget.astroId;
				this.isLockingTarget = false;
				return;
			}
		}
		if (skillTarget.id == 0)
		{
			this.SetNullTarget(false, null, null, 0L);
		}
	}

	/// <summary>
	/// Turns the turret toward its target each tick. The enemy ref comes from the planet pool when
	/// the target is on this planet, and from the space pool otherwise. The first call for a target
	/// starts the timed aim. A type's Aim_* call then moves localDir and eventually sets
	/// isLockingTarget.
	/// </summary>
	public void Aim(PlanetFactory factory, EnemyData[] spaceEnemyPool, PrefabDesc pdesc, float power)
	{
		// With no target, id 0 indexes slot 0. Every GetAimEnemyDir_* returns a zero vector for an
		// enemy whose id is 0.
		ref EnemyData ptr = ref ((factory.planet.astroId == this.target.astroId) ? factory.enemyPool : spaceEnemyPool)[this.target.id];
		ref EntityData ptr2 = ref factory.entityPool[this.entityId];
		Vector3 vector = new Vector3(0f, 0f, 1f);
		switch (this.type)
		{
		case ETurretType.Gauss:
			// Non-missile turrets stop turning once locked. From then on Shoot_* snaps localDir to
			// the exact direction each tick.
			if (this.target.id > 0 && !this.isLockingTarget && power >= 0.1f)
			{
				vector = this.GetAimEnemyDir_Default(ref ptr, ref ptr2, factory, pdesc);
				if (!this.isAiming)
				{
					this.SetStateToAim_Default(ref vector, pdesc.turretAimSpeed);
				}
				this.Aim_Gauss(pdesc, power, ref vector);
				return;
			}
			this.isAiming = false;
			return;
		case ETurretType.Laser:
			if (this.target.id > 0 && !this.isLockingTarget && power >= 0.1f)
			{
				vector = this.GetAimEnemyDir_Default(ref ptr, ref ptr2, factory, pdesc);
				if (!this.isAiming)
				{
					this.SetStateToAim_Default(ref vector, pdesc.turretAimSpeed);
				}
				this.Aim_Laser(pdesc, power, ref vector);
				return;
			}
			this.isAiming = false;
			return;
		case ETurretType.Cannon:
			if (this.target.id > 0 && !this.isLockingTarget && power >= 0.1f)
			{
				vector = this.GetAimEnemyDir_Cannon(ref ptr, ref ptr2, factory, pdesc);
				if (!this.isAiming)
				{
					this.SetStateToAim_Default(ref vector, pdesc.turretAimSpeed);
				}
				this.Aim_Cannon(pdesc, power, ref vector);
				return;
			}
			this.isAiming = false;
			return;
		case ETurretType.Plasma:
			if (this.target.id > 0 && !this.isLockingTarget && power >= 0.1f)
			{
				vector = this.GetAimEnemyDir_Default(ref ptr, ref ptr2, factory, pdesc);
				if (!this.isAiming)
				{
					this.SetStateToAim_Default(ref vector, pdesc.turretAimSpeed);
				}
				this.Aim_Plasma(pdesc, power, ref vector);
				return;
			}
			this.isAiming = false;
			return;
		case ETurretType.Missile:
			// Missiles keep steering even when locked or unpowered, because Aim_Missile recomputes
			// the lock from angles every call.
			if (this.target.id > 0)
			{
				// Below 10% power the target direction is the current localDir, so the missile
				// head holds still.
				vector = ((power < 0.1f) ? this.localDir : this.GetAimEnemyDir_Missile(ref ptr, ref ptr2, factory, pdesc));
				if (!this.isAiming)
				{
					this.SetStateToAim_Missile();
				}
				this.Aim_Missile(pdesc, power, ref vector);
				return;
			}
			this.isAiming = false;
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Each tick aimt drops by 1000 × power, or 5000 × power during a burst, and the turret covers
	/// 1000/aimt of the remaining turn. Example: aimt 9000 at full power gives fractions 1/8, 1/7,
	/// ... of what is left, which is equal steps, and it locks after eight ticks.
	/// </summary>
	public void Aim_Default_Ground(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		// The 0.5 rounds the step to the nearest integer.
		this.aimt -= (int)((this.supernovaBursting ? 5000f : 1000f) * power + 0.5f);
		// The lock is reached when aimt falls to 1000 or below. aimt is pinned at 1000 so the lerp
		// fraction becomes exactly 1 and the turret lands on the target.
		if (this.aimt <= 1000)
		{
			this.isAiming = false;
			this.isLockingTarget = true;
			this.aimt = 1000;
		}
		// The lerp fraction is derived from aimt; see TurretDirLerp.
		this.TurretDirLerp(ref targetDir, 1000f / (float)this.aimt);
	}

	/// <summary>
	/// Currently identical to the ground version; plasma routes through it.
	/// </summary>
	public void Aim_Default_Space(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		this.aimt -= (int)((this.supernovaBursting ? 5000f : 1000f) * power + 0.5f);
		if (this.aimt <= 1000)
		{
			this.isAiming = false;
			this.isLockingTarget = true;
			this.aimt = 1000;
		}
		this.TurretDirLerp(ref targetDir, 1000f / (float)this.aimt);
	}

	public void Aim_Gauss(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		this.Aim_Default_Ground(pdesc, power, ref targetDir);
	}

	public void Aim_Laser(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		this.Aim_Default_Ground(pdesc, power, ref targetDir);
	}

	/// <summary>
	/// Cannon aim. Right after firing, while roundFire is above 80% of the round interval, the
	/// barrel only drifts 2% toward the target and aimt is not consumed, which holds the lock timer
	/// through the recoil period.
	/// </summary>
	public void Aim_Cannon(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		float num = 0f;
		// Example: with a round interval of 100, aiming pauses while roundFire is above 80.
		if ((float)this.roundFire > (float)pdesc.turretRoundInterval * 0.8f)
		{
			num = 0.02f;
		}
		else
		{
			this.aimt -= (int)((this.supernovaBursting ? 5000f : 1000f) * power + 0.5f);
			if (this.aimt <= 1000)
			{
				this.isAiming = false;
				this.isLockingTarget = true;
				this.aimt = 1000;
			}
			num = 1000f / (float)this.aimt;
		}
		this.TurretDirLerp(ref targetDir, num);
	}

	public void Aim_Plasma(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		this.Aim_Default_Space(pdesc, power, ref targetDir);
	}

	/// <summary>
	/// Missile head steering. It runs a rate-limited angular velocity in (yaw, polar angle)
	/// degrees, integrated at 1/60 s per tick, and reports a lock whenever the head is within 120°
	/// of the target direction.
	/// </summary>
	public void Aim_Missile(PrefabDesc pdesc, float power, ref Vector3 targetDir)
	{
		// Yaw is measured between the horizontal projections of the target direction and localDir.
		Vector3 vector = new Vector3(targetDir.x, 0f, targetDir.z);
		Vector3 vector2 = new Vector3(this.localDir.x, 0f, this.localDir.z);
		float num = Vector3.Angle(vector2, vector);
		Vector3 rhs = Vector3.Cross(vector2, vector);
		// Polar angles are measured from the turret's local up axis, in degrees.
		float num2 = Mathf.Acos(targetDir.y) * 57.29578f;
		float num3 = Mathf.Acos(this.localDir.y) * 57.29578f;
		Vector2 rhs2 = new Vector2(0f, num3);
		// The yaw error is signed by the cross product's y component, and the axis is flipped to
		// match, so a positive rotation about rhs always turns toward the target.
		if (rhs.y < 0f)
		{
			rhs = -rhs;
			num = -num;
		}
		Vector2 vector3 = new Vector2(num, num2) - rhs2;
		float magnitude = vector3.magnitude;
		if (magnitude > 0f)
		{
			// Desired angular speed is twice the remaining error, capped at
			// turretUniformAngleSpeed × power. The head slows as it closes in.
			float num4 = magnitude * 2f;
			float num5 = pdesc.turretUniformAngleSpeed * power;
			num4 = Mathf.Min(num5, num4);
			// The velocity change is ten times the gap between desired and current velocity,
			// clamped to turretAngleAcc. It is then added over one 1/60 s step.
			Vector2 vector4 = (vector3 * num4 / magnitude - this.currentAngleVelocity) * 10f;
			float num6 = pdesc.turretAngleAcc;
			if (vector4.sqrMagnitude > num6 * num6)
			{
				vector4 = vector4.normalized * num6;
			}
			// After integration the velocity is clamped to the power-scaled top speed.
			this.currentAngleVelocity += vector4 * 0.016666668f;
			if (this.currentAngleVelocity.sqrMagnitude > num5 * num5)
			{
				this.currentAngleVelocity = this.currentAngleVelocity.normalized * num5;
			}
			Vector2 vector5 = this.currentAngleVelocity * 0.016666668f;
			Mathf.Cos((num3 + vector5.y) * 0.017453292f);
			// Yaw steps under 0.001° are skipped to avoid rotating about a near-zero axis.
			if (Mathf.Abs(vector5.x) > 0.001f)
			{
				this.localDir = (Quaternion.AngleAxis(vector5.x, rhs) * this.localDir).normalized;
			}
			// Pitch rotates about an axis built from the y/z components of the current and target
			// directions. The absolute step is used because that axis already points toward the
			// target.
			if (Mathf.Abs(vector5.y) > 0.001f)
			{
				Vector3 axis = Vector3.Cross(new Vector3(0f, this.localDir.y, this.localDir.z), new Vector3(0f, targetDir.y, targetDir.z));
				this.localDir = (Quaternion.AngleAxis(Mathf.Abs(vector5.y), axis) * this.localDir).normalized;
			}
		}
		// The lock is loose by design of this check: within 120° counts as locked, and
		// Shoot_Missile's spawn direction follows localDir.
		this.isLockingTarget = (Vector3.Angle(this.localDir, targetDir) < 120f);
	}

	/// <summary>
	/// Per-tick shooting entry point. It returns idle barrels to rest, dispatches to the
	/// type-specific Shoot_*, and afterwards reloads an empty magazine while a target is held.
	/// </summary>
	public void Shoot(PlanetFactory factory, EnemyData[] spaceEnemyPool, PrefabDesc pdesc, int[] consumeRegister, float power, long gameTick, ref CombatUpgradeData combatUpgradeData)
	{
		// muzzleReset counts idle ticks and is zeroed on any working, powered tick.
		if (!this.isWorking || power < 0.1f)
		{
			this.muzzleReset++;
			if (this.type != ETurretType.Missile)
			{
				// From idle tick 90 to 450, non-missile barrels slerp 3% per tick toward the
				// prefab's default direction, then stop adjusting.
				if (this.muzzleReset >= 90 && this.muzzleReset <= 450)
				{
					this.localDir = Vector3.Slerp(this.localDir, pdesc.turretDefaultDir, 0.03f);
				}
			}
			else if (Mathf.Abs(this.localDir.x) > TurretComponent.eps || Mathf.Abs(this.localDir.y) > TurretComponent.eps || Mathf.Abs(this.localDir.z - 1f) > TurretComponent.eps)
			{
				// An idle missile head steers toward the default direction at full rate for as
				// long as localDir differs from (0, 0, 1). Lock is cleared so no stale lock
				// survives the idle period.
				this.Aim_Missile(pdesc, 1f, ref pdesc.turretDefaultDir);
				this.isLockingTarget = false;
			}
		}
		else
		{
			this.muzzleReset = 0;
		}
		// Dispatch runs even without a target. Each Shoot_* then falls through its "not locked"
		// branch and only drains the countdowns.
		switch (this.type)
		{
		case ETurretType.Gauss:
			this.Shoot_Gauss(factory, pdesc, consumeRegister, power, gameTick, ref combatUpgradeData);
			break;
		case ETurretType.Laser:
			this.Shoot_Laser(factory, pdesc, consumeRegister, power, gameTick, ref combatUpgradeData);
			break;
		case ETurretType.Cannon:
			this.Shoot_Cannon(factory, pdesc, consumeRegister, power, gameTick, ref combatUpgradeData);
			break;
		case ETurretType.Plasma:
			this.Shoot_Plasma(factory, spaceEnemyPool, pdesc, consumeRegister, power, gameTick, ref combatUpgradeData);
			break;
		case ETurretType.Missile:
			this.Shoot_Missile(factory, spaceEnemyPool, pdesc, consumeRegister, power, gameTick, ref combatUpgradeData);
			break;
		}
		// Reload after firing so the next tick starts with bullets, provided items remain.
		if (this.bulletCount == 0 && this.target.id > 0)
		{
			this.LoadAmmo(consumeRegister);
		}
	}

	/// <summary>
	/// Gauss fire loop. The tick's budget is ROF × power × (1 + supernova strength). Each pass
	/// either fires the next muzzle when its timers allow, or spends budget against whichever
	/// countdown blocks it. The loop runs at most 20 passes.
	/// </summary>
	public void Shoot_Gauss(PlanetFactory factory, PrefabDesc pdesc, int[] consumeRegister, float power, long gameTick, ref CombatUpgradeData combatUpgradeData)
	{
		ref EnemyData ptr = ref factory.enemyPool[this.target.id];
		ref EntityData ptr2 = ref factory.entityPool[this.entityId];
		float num = 0f;
		if (this.isLockingTarget)
		{
			// While locked, localDir snaps to the led direction each tick, and the squared
			// distance is captured for the pre-shot overkill check.
			Vector3 vector = this.GetAimEnemyDir_Default(ref ptr, ref ptr2, factory, pdesc, out num);
			this.localDir = vector;
		}
		int num2 = pdesc.turretROF;
		// Example: ROF 60, power 0.8, no burst gives 48. A burst at strength 25 multiplies the
		// budget by 26, which is where the 20-pass cap starts to bind.
		num2 = (int)((float)num2 * power * (this.supernova_strength + 1f) + 0.5f);
		int turretMuzzleCount = pdesc.turretMuzzleCount;
		int turretMuzzleInterval = pdesc.turretMuzzleInterval;
		int turretRoundInterval = pdesc.turretRoundInterval;
		// The pass cap bounds the work done in one tick however large the budget is.
		int num3 = 20;
		while (num2 > 0)
		{
			// An expired round timer means a new round, so firing restarts from muzzle 0.
			if (this.roundFire <= 0)
			{
				this.muzzleIndex = 0;
			}
			// A muzzle may fire only while muzzles remain in this round and the per-muzzle timer
			// has reached 0.
			if (this.muzzleIndex < turretMuzzleCount && this.muzzleFire == 0)
			{
				// Empty magazine: reload from stock. With no stock, the target and ammo are
				// dropped, the countdowns drain, and the method returns.
				if (this.target.id > 0 && this.bulletCount == 0)
				{
					if (this.itemCount == 0)
					{
						this.SetNullTarget(false, null, null, 0L);
						this.ClearItem();
						int num4 = (this.roundFire < num2) ? this.roundFire : num2;
						this.roundFire -= num4;
						num2 -= num4;
						return;
					}
					this.LoadAmmo(consumeRegister);
				}
				// No shots while charging. The countdowns drain so firing can resume at once when
				// the burst begins.
				if (this.supernovaTick < 0)
				{
					int num5 = (this.roundFire < num2) ? this.roundFire : num2;
					this.roundFire -= num5;
					num2 -= num5;
					return;
				}
				// A shot needs a lock. Without one the countdown is drained and the method
				// returns.
				if (this.isLockingTarget && this.target.id > 0)
				{
					if (!this.CheckTargetValidBeforeShoot(factory, null, pdesc, num))
					{
						this.SetNullTarget(false, null, null, 0L);
						int num6 = (this.roundFire < num2) ? this.roundFire : num2;
						this.roundFire -= num6;
						num2 -= num6;
						return;
					}
					int num7 = factory.planet.astroId;
					SkillSystem skillSystem = factory.skillSystem;
					ref LocalGeneralProjectile ptr3 = ref skillSystem.turretGaussProjectiles.Add();
					ptr3.astroId = num7;
					ptr3.hitIndex = 7;
					Vector3 normalized = new Vector3(this.localDir.x, 0f, this.localDir.z).normalized;
					// Barrels alternate sides. Even muzzle indices sit 1.6 to one side of the
					// horizontal aim and odd ones 1.6 to the other, at muzzle height. The offset
					// is then rotated into the planet frame.
					Vector3 zero = (this.muzzleIndex % 2 == 0) ? (new Vector3(normalized.z, 0f, -normalized.x) * 1.6f) : (new Vector3(normalized.z, 0f, -normalized.x) * -1.6f);
					zero.y = pdesc.turretMuzzleY;
					Vector3 vector = default(Vector3);
					Maths.QRotate_ref(ref ptr2.rot, ref zero, ref vector);
					ptr3.pos = ptr2.pos + vector;
					ptr3.target.id = this.target.id;
					ptr3.target.type = this.target.type;
					ptr3.caster.id = this.entityId;
					ptr3.caster.type = ETargetType.None;
					ptr3.speed = 3f;
					// Lead time is distance / (speed × 60). The speed is 3, giving 180 per second,
					// the same constant GetAimEnemyDir_Default uses for Gauss. Example: at 360
					// away the lead is 2 seconds of enemy velocity.
					Vector3 vector2 = (Vector3)ptr.pos - ptr3.pos;
					float num8 = vector2.magnitude / (ptr3.speed * 60f);
					ptr3.dir = (vector2 + ptr.vel * num8).normalized;
					// Damage is the ammo damage scaled by the prefab and the kinetic upgrade,
					// rounded to the nearest integer.
					ptr3.damage = (int)((float)this.bulletDamage * pdesc.turretDamageScale * combatUpgradeData.kineticDamageScale + 0.5f);
					ptr3.impact = 2f;
					ptr3.mask = ETargetTypeMask.Enemy;
					ptr3.life = 20;
					ptr3.lifemax = 20;
					ptr3.highlightValue = (this.supernovaBursting ? 1 : 0);
					this.muzzleFire = turretMuzzleInterval;
					this.roundFire = turretRoundInterval;
					// Only the first muzzle of a round plays the firing sound.
					if (this.muzzleIndex == 0)
					{
						skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId0, 1.2f, num7, ptr3.pos);
					}
					this.muzzleIndex += 1;
					this.bulletCount -= 1;
					// The damage is reserved on the target's combat stat straight away, so later
					// searches see pending damage and avoid overkill. The projectile keeps the
					// stat id.
					ref CombatStat ptr4 = ref skillSystem.GetCombatStat(this.target);
					ptr4.hpIncoming -= ptr3.damage;
					ptr3.targetCombatStatId = ptr4.id;
					// The enemy's owner base gets hatred toward this turret entity only if the
					// base slot really belongs to that owner. Static enemies also register the
					// incoming projectile with their base.
					DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases[ptr.owner];
					if (dfgbaseComponent != null && dfgbaseComponent.id == ptr.owner)
					{
						factory.skillSystem.AddGroundEnemyHatred(dfgbaseComponent, ref ptr, ETargetType.None, this.entityId);
						if (!ptr.dynamic)
						{
							dfgbaseComponent.AddIncomingSkill(ptr3.id, ESkillType.TurretGaussProjectiles);
						}
					}
					// A re-search after every shot lets a now-overkilled target be swapped out
					// before the next muzzle fires. If the same target wins, the lock is kept.
					this.Search_Gauss(factory, pdesc, gameTick);
				}
				else
				{
					int num9 = (this.roundFire < num2) ? this.roundFire : num2;
					this.roundFire -= num9;
					num2 -= num9;
					return;
				}
			}
			// After the last muzzle of a round the round timer gates the next round; otherwise the
			// muzzle timer gates the next shot. The budget spent is the smaller of that timer and
			// what remains.
			int num10 = (this.muzzleIndex >= turretMuzzleCount) ? this.roundFire : this.muzzleFire;
			int num11 = (num10 < num2) ? num10 : num2;
			this.muzzleFire -= num11;
			this.roundFire -= num11;
			num2 -= num11;
			if (this.muzzleFire < 0)
			{
				this.muzzleFire = 0;
			}
			// The hard stop when the pass cap is used up, whatever budget is left.
			num3--;
			if (num3 == 0)
			{
				return;
			}
		}
	}

	/// <summary>
	/// Laser loop. It uses no ammo and keeps one continuous beam, whose endpoints, damage and scale
	/// are refreshed while locked. The beam itself is stopped by InternalUpdate when the lock is
	/// lost.
	/// </summary>
	public void Shoot_Laser(PlanetFactory factory, PrefabDesc pdesc, int[] consumeRegister, float power, long gameTick, ref CombatUpgradeData combatUpgradeData)
	{
		if (power < 0.1f)
		{
			return;
		}
		ref EnemyData ptr = ref factory.enemyPool[this.target.id];
		ref EntityData ptr2 = ref factory.entityPool[this.entityId];
		if (this.isLockingTarget)
		{
			Vector3 vector = this.GetAimEnemyDir_Default(ref ptr, ref ptr2, factory, pdesc);
			this.localDir = vector;
		}
		// The budget ignores power and burst; both act on the beam's damageScale instead.
		int num = pdesc.turretROF;
		num = (int)((float)num + 0.5f);
		int turretMuzzleCount = pdesc.turretMuzzleCount;
		int num4 = 20;
		while (num > 0)
		{
			if (this.roundFire <= 0)
			{
				this.muzzleIndex = 0;
			}
			if (this.muzzleIndex < turretMuzzleCount && this.muzzleFire == 0)
			{
				if (this.supernovaTick < 0)
				{
					int num5 = (this.roundFire < num) ? this.roundFire : num;
					this.roundFire -= num5;
					num -= num5;
					return;
				}
				if (this.isLockingTarget && this.target.id > 0)
				{
					DataPoolRenderer<LocalLaserContinuous> turretLaserContinuous = factory.skillSystem.turretLaserContinuous;
					// The beam is allocated once and then reused through projectileId on later
					// ticks.
					bool flag = this.projectileId == 0;
					int num6 = flag ? turretLaserContinuous.Add().id : this.projectileId;
					this.projectileId = num6;
					ref LocalLaserContinuous ptr3 = ref turretLaserContinuous.buffer[num6];
					// Start, and hatred toward the turret, happen only when the beam is newly
					// created.
					if (flag)
					{
						ptr3.Start();
						DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases[ptr.owner];
						if (dfgbaseComponent != null && dfgbaseComponent.id == ptr.owner)
						{
							factory.skillSystem.AddGroundEnemyHatred(dfgbaseComponent, ref ptr, ETargetType.None, this.entityId);
						}
					}
					ptr3.astroId = factory.planet.astroId;
					ptr3.hitIndex = 4;
					ptr3.beginPos = this.muzzleWPos;
					ptr3.target.id = this.target.id;
					ptr3.target.type = this.target.type;
					ptr3.caster.id = this.entityId;
					ptr3.caster.type = ETargetType.None;
					// The beam ends at the enemy's current position, with no lead, since a
					// continuous beam has no travel time.
					ptr3.endPos = (Vector3)ptr.pos;
					// Base beam damage is 100 × prefab scale × energy upgrade. Power and the burst
					// scale it through damageScale.
					ptr3.damage = (int)(100f * pdesc.turretDamageScale * combatUpgradeData.energyDamageScale + 0.5f);
					// During a burst the scale is (strength + 1) × power. Example: strength 25 at
					// full power gives 26.
					ptr3.damageScale = (this.supernovaBursting ? ((this.supernova_strength + 1f) * power) : power);
					ptr3.mask = ETargetTypeMask.Enemy;
				}
				else
				{
					int num7 = (this.roundFire < num) ? this.roundFire : num;
					this.roundFire -= num7;
					num -= num7;
					return;
				}
			}
			int num8 = (this.muzzleIndex >= turretMuzzleCount) ? this.roundFire : this.muzzleFire;
			int num9 = (num8 < num) ? num8 : num;
			this.muzzleFire -= num9;
			this.roundFire -= num9;
			num -= num9;
			if (this.muzzleFire < 0)
			{
				this.muzzleFire = 0;
			}
			num4--;
			if (num4 == 0)
			{
				return;
			}
		}
	}

	/// <summary>
	/// Cannon fire loop: the same budget and countdown scheme as Gauss. It spawns area-damage
	/// shells aimed at a predicted impact point, and alerts the target's base after each shot.
	/// </summary>
	public void Shoot_Cannon(PlanetFactory factory, PrefabDesc pdesc, int[] consumeRegister, float power, long gameTick, ref CombatUpgradeData combatUpgradeData)
	{
		ref EnemyData ptr = ref factory.enemyPool[this.target.id];
		ref EntityData ptr2 = ref factory.entityPool[this.entityId];
		if (this.isLockingTarget)
		{
			Vector3 vector = this.GetAimEnemyDir_Cannon(ref ptr, ref ptr2, factory, pdesc);
			this.localDir = vector;
		}
		int num = pdesc.turretROF;
		// Same budget formula as Gauss: ROF × power × (1 + supernova strength).
		num = (int)((float)num * power * (this.supernova_strength + 1f) + 0.5f);
		int turretMuzzleCount = pdesc.turretMuzzleCount;
		int turretMuzzleInterval = pdesc.turretMuzzleInterval;
		int turretRoundInterval = pdesc.turretRoundInterval;
		int num2 = 20;
		while (num > 0)
		{
			if (this.roundFire <= 0)
			{
				this.muzzleIndex = 0;
			}
			if (this.muzzleIndex < turretMuzzleCount && this.muzzleFire == 0)
			{
				if (this.target.id > 0 && this.bulletCount == 0)
				{
					if (this.itemCount == 0)
					{
						this.SetNullTarget(false, null, null, 0L);
						this.ClearItem();
						int num3 = (this.roundFire < num) ? this.roundFire : num;
						this.roundFire -= num3;
						num -= num3;
						return;
					}
					this.LoadAmmo(consumeRegister);
				}
				if (this.supernovaTick < 0)
				{
					int num4 = (this.roundFire < num) ? this.roundFire : num;
					this.roundFire -= num4;
					num -= num4;
					return;
				}
				if (this.isLockingTarget && this.target.id > 0)
				{
					// Distance 0 is passed, but cannons skip the overkill test, so only existence
					// and invincibility are checked.
					if (!this.CheckTargetValidBeforeShoot(factory, null, pdesc, 0f))
					{
						this.SetNullTarget(false, null, null, 0L);
						int num5 = (this.roundFire < num) ? this.roundFire : num;
						this.roundFire -= num5;
						num -= num5;
						return;
					}
					int num6 = factory.planet.astroId;
					ref LocalCannonade ptr3 = ref factory.skillSystem.turretCannonades.Add();
					ptr3.astroId = num6;
					ptr3.hitIndex = 10;
					ptr3.minorHitIndex = 11;
					ptr3.speed = 4f;
					Vector3 beginPos = this.muzzleWPos;
					Vector3 pos = (Vector3)ptr.pos;
					Vector3 vector2 = pos - beginPos;
					// Lead uses 240 per second, the shell speed of 4 per tick times 60. It matches
					// the lead in GetAimEnemyDir_Cannon, so the aim and the impact point agree.
					float num7 = vector2.magnitude / 240f;
					float num8 = pos.x + ptr.vel.x * num7;
					float num9 = pos.y + ptr.vel.y * num7;
					float num10 = pos.z + ptr.vel.z * num7;
					ptr3.targetPos = new Vector3(num8, num9, num10);
					ptr3.caster.id = this.entityId;
					ptr3.caster.type = ETargetType.None;
					ptr3.distance = (ptr3.targetPos - beginPos).magnitude;
					// Damage uses the average of the kinetic and blast upgrade scales.
					ptr3.damage = (int)((float)this.bulletDamage * pdesc.turretDamageScale * (combatUpgradeData.kineticDamageScale * 0.5f + combatUpgradeData.blastDamageScale * 0.5f) + 0.5f);
					ptr3.blastRadius0 = SkillSystem.localCannonadeBlastRadius0;
					ptr3.blastRadius1 = SkillSystem.localCannonadeBlastRadius1;
					ptr3.blastFalloff = SkillSystem.localCannonadeBlastFalloff;
					// The shell also affects vegetation as well as enemies.
					ptr3.mask = (ETargetTypeMask.Vegetable | ETargetTypeMask.Enemy);
					// Shells are not reserved in hpIncoming, so cannon fire never counts toward
					// the overkill budgets of other turrets.
					ptr3.life = 3;
					factory.skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId0, 2.1f, num6, this.muzzleWPos);
					ref SkillSFXHolder ptr4 = ref factory.skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId2, 1.1f, num6, this.muzzleWPos);
					ptr4.radius0 = 30f;
					ptr4.radius1 = 100f;
					ptr4.falloff = 1.4f;
					ref SkillSFXHolder ptr5 = ref factory.skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId0 + 1, 2.1f, num6, this.muzzleWPos);
					ptr5.radius0 = 215f;
					ptr5.radius1 = 86f;
					this.muzzleFire = turretMuzzleInterval;
					this.roundFire = turretRoundInterval;
					this.muzzleIndex += 1;
					this.bulletCount -= 1;
					DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases[ptr.owner];
					if (dfgbaseComponent != null && dfgbaseComponent.id == ptr.owner)
					{
						factory.skillSystem.AddGroundEnemyHatred(dfgbaseComponent, ref ptr, ETargetType.None, this.entityId);
						// A radius-15 alert at the enemy's position for 120 ticks.
						dfgbaseComponent.UnderAttack((Vector3)ptr.pos, 15f, 120);
					}
					this.Search_Cannon(factory, pdesc, gameTick);
				}
				else
				{
					int num11 = (this.roundFire < num) ? this.roundFire : num;
					this.roundFire -= num11;
					num -= num11;
					return;
				}
			}
			int num12 = (this.muzzleIndex >= turretMuzzleCount) ? this.roundFire : this.muzzleFire;
			int num13 = (num12 < num) ? num12 : num;
			this.muzzleFire -= num13;
			this.roundFire -= num13;
			num -= num13;
			if (this.muzzleFire < 0)
			{
				this.muzzleFire = 0;
			}
			num2--;
			if (num2 == 0)
			{
				return;
			}
		}
	}

	/// <summary>
	/// Plasma fire loop. Shots are universe-space projectiles aimed with flight-time lead, and they
	/// can hit enemies on this planet or in space.
	/// </summary>
	public void Shoot_Plasma(PlanetFactory factory, EnemyData[] spaceEnemyPool, PrefabDesc pdesc, int[] consumeRegister, float power, long gameTick, ref CombatUpgradeData combatUpgradeData)
	{
		bool flag = factory.planet.astroId == this.target.astroId;
		// The enemy ref comes from the planet pool or the passed space pool, depending on whether
		// the target is on this planet.
		ref EnemyData ptr = ref (flag ? factory.enemyPool : spaceEnemyPool)[this.target.id];
		ref EntityData ptr2 = ref factory.entityPool[this.entityId];
		float num = 0f;
		if (this.isLockingTarget)
		{
			Vector3 vector = this.GetAimEnemyDir_Default(ref ptr, ref ptr2, factory, pdesc, out num);
			this.localDir = vector;
		}
		int num2 = pdesc.turretROF;
		num2 = (int)((float)num2 * power * (this.supernova_strength + 1f) + 0.5f);
		int turretMuzzleCount = pdesc.turretMuzzleCount;
		int turretMuzzleInterval = pdesc.turretMuzzleInterval;
		int turretRoundInterval = pdesc.turretRoundInterval;
		int num3 = 20;
		while (num2 > 0)
		{
			if (this.roundFire <= 0)
			{
				this.muzzleIndex = 0;
			}
			if (this.muzzleIndex < turretMuzzleCount && this.muzzleFire == 0)
			{
				if (this.target.id > 0 && this.bulletCount == 0)
				{
					if (this.itemCount == 0)
					{
						this.SetNullTarget(false, null, null, 0L);
						this.ClearItem();
						int num4 = (this.roundFire < num2) ? this.roundFire : num2;
						this.roundFire -= num4;
						num2 -= num4;
						return;
					}
					this.LoadAmmo(consumeRegister);
				}
				if (this.supernovaTick < 0)
				{
					int num5 = (this.roundFire < num2) ? this.roundFire : num2;
					this.roundFire -= num5;
					num2 -= num5;
					return;
				}
				if (this.isLockingTarget && this.target.id > 0)
				{
					if (!this.CheckTargetValidBeforeShoot(factory, spaceEnemyPool, pdesc, num))
					{
						this.SetNullTarget(false, null, null, 0L);
						int num6 = (this.roundFire < num2) ? this.roundFire : num2;
						this.roundFire -= num6;
						num2 -= num6;
						return;
					}
					int num7 = factory.planet.astroId;
					SkillSystem skillSystem = factory.skillSystem;
					ref GeneralProjectile ptr3 = ref skillSystem.turretPlasmas.Add();
					ptr3.astroId = num7;
					ptr3.hitIndex = 33;
					// muzzleWPos is in the planet frame and is converted to universe space using
					// the astro's pose.
					Vector3 vector = this.muzzleWPos;
					SpaceSector sector = factory.sector;
					AstroData astroData = sector.galaxyAstros[num7];
					Vector3 rhs;
					astroData.VelocityU(ref vector, out rhs);
					// The spawn position is stepped back by one tick (1/60 s) of the planet's
					// velocity at the muzzle.
					ptr3.uPos = astroData.uPos + Maths.QRotateLF(astroData.uRot, (VectorLF3)vector) - (VectorLF3)rhs * 0.01666666753590107;
					VectorLF3 pos;
					Vector3 vel;
					// The target's universe position and velocity come from the SkillSystem,
					// whatever pool the enemy lives in.
					factory.skillSystem.GetObjectUPositionAndVelocity(ref this.target, out pos, out vel);
					Vector3 vector2 = (Vector3)(pos - ptr3.uPos);
					double x = vector2.x;
					double y = vector2.y;
					double z = vector2.z;
					double num8 = x * x + y * y + z * z;
					// The projectile speed is five times the distance, clamped to 200–20000.
					// Flight time is therefore 0.2 s for distances 40–4000, shorter for closer
					// targets (0.05 s at 10) and longer for farther ones (0.5 s at 10000).
					double num9 = Math.Sqrt(num8) * 5.0;
					if (num9 < 200.0)
					{
						num9 = 200.0;
					}
					else if (num9 > 20000.0)
					{
						num9 = 20000.0;
					}
					// One tick is subtracted from the flight time, matching the spawn position's
					// one-tick step back.
					float num10 = (float)(Math.Sqrt(num8) / num9);
					num10 -= 0.016666668f;
					// Enemies on a hive astro (astroId above 1000000) get an extra offset along
					// the hive-to-star direction, taken from the hive's orbit estimate for the
					// flight time.
					if (ptr.astroId > 1000000)
					{
						EnemyDFHiveSystem enemyDFHiveSystem = factory.sector.dfHivesByAstro[ptr.astroId - 1000000];
						Vector3 normalized = (Vector3)(enemyDFHiveSystem.starData.uPosition - pos).normalized;
						vector2 += normalized * enemyDFHiveSystem.hiveAstroOrbit.GetEstimatePointOffset(num10);
					}
					// The velocity is chosen to cover the offset plus the target's motion over the
					// flight time. uVelObj is the same velocity relative to the planet surface.
					ptr3.uVel = (vector2 + vel * num10) / num10;
					ptr3.uVelObj = ptr3.uVel - rhs;
					ptr3.target.type = this.target.type;
					ptr3.target.id = this.target.id;
					ptr3.target.astroId = this.target.astroId;
					ptr3.caster.type = ETargetType.None;
					ptr3.caster.id = this.entityId;
					ptr3.caster.astroId = num7;
					ptr3.damage = (int)((float)this.bulletDamage * pdesc.turretDamageScale * combatUpgradeData.energyDamageScale + 0.5f);
					// Splash radius and falloff: item 1607 uses the plasma constants, item 1608
					// the antimatter constants, and any other item gets no splash.
					ptr3.damageRange = ((this.itemId == 1607) ? SkillSystem.plasmaDamageRadius1 : ((this.itemId == 1608) ? SkillSystem.antimatterDamageRadius1 : 0f));
					ptr3.damageFalloff = ((this.itemId == 1607) ? SkillSystem.plasmaDamageFalloff : ((this.itemId == 1608) ? SkillSystem.antimatterDamageFalloff : 0f));
					ptr3.mask = ETargetTypeMask.Enemy;
					ptr3.life = 120;
					ptr3.lifemax = 120;
					factory.skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId0, 2f, num7, this.muzzleWPos);
					ref SkillSFXHolder ptr4 = ref factory.skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId0 + 1, 2.1f, num7, this.muzzleWPos);
					ptr4.radius0 = 220f;
					ptr4.radius1 = 86f;
					this.muzzleFire = turretMuzzleInterval;
					this.roundFire = turretRoundInterval;
					this.muzzleIndex += 1;
					this.bulletCount -= 1;
					ref CombatStat ptr5 = ref skillSystem.GetCombatStat(this.target);
					ptr5.hpIncoming -= ptr3.damage;
					ptr3.targetCombatStatId = ptr5.id;
					if (flag)
					{
						DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases[ptr.owner];
						if (dfgbaseComponent != null && dfgbaseComponent.id == ptr.owner)
						{
							factory.skillSystem.AddGroundEnemyHatred(dfgbaseComponent, ref ptr, ETargetType.None, this.entityId);
						}
					}
					else
					{
						EnemyDFHiveSystem hiveByAstroId = sector.GetHiveByAstroId(ptr.originAstroId);
						if (hiveByAstroId != null && hiveByAstroId.hiveAstroId == ptr.originAstroId)
						{
							skillSystem.AddSpaceEnemyHatred(hiveByAstroId, ref ptr, ETargetType.None, num7, this.entityId);
						}
					}
					this.Search_Plasma(factory, pdesc, gameTick);
				}
				else
				{
					int num11 = (this.roundFire < num2) ? this.roundFire : num2;
					this.roundFire -= num11;
					num2 -= num11;
					return;
				}
			}
			int num12 = (this.muzzleIndex >= turretMuzzleCount) ? this.roundFire : this.muzzleFire;
			int num13 = (num12 < num2) ? num12 : num2;
			this.muzzleFire -= num13;
			this.roundFire -= num13;
			num2 -= num13;
			if (this.muzzleFire < 0)
			{
				this.muzzleFire = 0;
			}
			num3--;
			if (num3 == 0)
			{
				return;
			}
		}
	}

	/// <summary>
	/// Missile fire loop. Missiles are guided, so no lead is computed. Each launches from one of
	/// three pod positions with initial velocity along the head's direction, and hatred or threat
	/// goes to the right ground base or space hive.
	/// </summary>
	public void Shoot_Missile(PlanetFactory factory, EnemyData[] spaceEnemyPool, PrefabDesc pdesc, int[] consumeRegister, float power, long gameTick, ref CombatUpgradeData combatUpgradeData)
	{
		bool flag = factory.planet.astroId == this.target.astroId;
		// Pool choice follows the same three-way astroId rule as PostGameTick.
		bool flag2 = this.target.astroId > 1000000 || this.target.astroId == 0;
		PlanetFactory[] astrosFactory = factory.sector.galaxy.astrosFactory;
		EnemyData[] array;
		if (flag)
		{
			array = factory.enemyPool;
		}
		else if (flag2)
		{
			array = spaceEnemyPool;
		}
		else
		{
			array = astrosFactory[this.target.astroId].enemyPool;
		}
		ref EnemyData ptr = ref array[this.target.id];
		ref EntityData ptr2 = ref factory.entityPool[this.entityId];
		int num = pdesc.turretROF;
		num = (int)((float)num * power * (this.supernova_strength + 1f) + 0.5f);
		int turretMuzzleCount = pdesc.turretMuzzleCount;
		int turretMuzzleInterval = pdesc.turretMuzzleInterval;
		int turretRoundInterval = pdesc.turretRoundInterval;
		int num2 = 20;
		while (num > 0)
		{
			if (this.roundFire <= 0)
			{
				this.muzzleIndex = 0;
			}
			if (this.muzzleIndex < turretMuzzleCount && this.muzzleFire == 0)
			{
				if (this.bulletCount == 0 && this.target.id > 0)
				{
					if (this.itemCount == 0)
					{
						this.SetNullTarget(false, null, null, 0L);
						this.ClearItem();
						int num3 = (this.roundFire < num) ? this.roundFire : num;
						this.roundFire -= num3;
						num -= num3;
						return;
					}
					this.LoadAmmo(consumeRegister);
				}
				if (this.supernovaTick < 0)
				{
					int num4 = (this.roundFire < num) ? this.roundFire : num;
					this.roundFire -= num4;
					num -= num4;
					return;
				}
				if (this.isLockingTarget && this.target.id > 0)
				{
					// The squared distance in the planet frame drives the overkill range ratio in
					// CheckTargetValidBeforeShoot.
					float sqrToDist = this.GetSqrToDist(ref ptr, ref ptr2, factory);
					if (!this.CheckTargetValidBeforeShoot(factory, spaceEnemyPool, pdesc, sqrToDist))
					{
						this.SetNullTarget(false, null, null, 0L);
						int num5 = (this.roundFire < num) ? this.roundFire : num;
						this.roundFire -= num5;
						num -= num5;
						return;
					}
					SkillSystem skillSystem = factory.skillSystem;
					ref GeneralMissile ptr3 = ref skillSystem.turretMissiles.Add();
					int num6 = factory.planet.astroId;
					ptr3.nearAstroId = num6;
					// The missile model comes from the ammo item, and later its acceleration and
					// turn rate are read from that model's prefab.
					ptr3.modelIndex = LDB.items.Select(this.itemId).ModelIndex;
					float turretMuzzleY = pdesc.turretMuzzleY;
					Vector3 normalized = new Vector3(this.localDir.x, 0f, this.localDir.z).normalized;
					Vector3 vector;
					// Pods by muzzle index: 0 and 3 sit 0.44 to one side, 1 and 4 at the centre
					// muzzle, and the rest 0.44 to the other side. The side pods are 0.28 above
					// muzzle height.
					if (this.muzzleIndex == 0 || this.muzzleIndex == 3)
					{
						vector = new Vector3(normalized.z, 0f, -normalized.x) * 0.44f;
						vector.y = turretMuzzleY + 0.28f;
						Maths.QRotate_ref(ref ptr2.rot, ref vector, ref vector);
						vector += ptr2.pos;
					}
					else if (this.muzzleIndex == 1 || this.muzzleIndex == 4)
					{
						vector = this.muzzleWPos;
					}
					else
					{
						vector = new Vector3(normalized.z, 0f, -normalized.x) * -0.44f;
						vector.y = turretMuzzleY + 0.28f;
						Maths.QRotate_ref(ref ptr2.rot, ref vector, ref vector);
						vector += ptr2.pos;
					}
					SpaceSector sector = factory.sector;
					AstroData astroData = sector.galaxyAstros[num6];
					Vector3 rhs;
					astroData.VelocityU(ref vector, out rhs);
					// Same one-tick step back of the spawn position as the plasma shot.
					ptr3.uPos = astroData.uPos + Maths.QRotateLF(astroData.uRot, (VectorLF3)vector) - (VectorLF3)rhs * 0.016666666666666666;
					ptr3.uRot = astroData.uRot * ptr2.rot * Quaternion.LookRotation(this.localDir);
					// Initial speed is 80 along the head direction, rotated into the planet frame
					// and then converted to universe velocity.
					Vector3 vector2 = Maths.QRotate(ptr2.rot, this.localDir.normalized * 80f);
					astroData.VelocityL2U(ref vector, ref vector2, out ptr3.uVel);
					ptr3.target.type = this.target.type;
					ptr3.target.id = this.target.id;
					ptr3.target.astroId = this.target.astroId;
					ptr3.caster.type = ETargetType.None;
					ptr3.caster.id = this.entityId;
					ptr3.caster.astroId = num6;
					// Per-model acceleration and turn rate come from
					// SpaceSector.PrefabDescByModelIndex.
					PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[(int)ptr3.modelIndex];
					ptr3.moveAcc = prefabDesc.AmmoMoveAcc;
					ptr3.turnAcc = prefabDesc.AmmoTurnAcc;
					ptr3.damage = (int)((float)this.bulletDamage * pdesc.turretDamageScale * combatUpgradeData.blastDamageScale + 0.5f);
					ptr3.mask = ETargetTypeMask.Enemy;
					ptr3.life = 1;
					factory.skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId0, 2f, num6, this.muzzleWPos);
					this.muzzleFire = turretMuzzleInterval;
					this.roundFire = turretRoundInterval;
					this.muzzleIndex += 1;
					this.bulletCount -= 1;
					// The round-complete sound plays once the last muzzle has fired.
					if (this.muzzleIndex >= turretMuzzleCount)
					{
						skillSystem.audio.AddPlanetAudio(pdesc.audioProtoId2, 1.8f, num6, this.muzzleWPos);
					}
					ref CombatStat ptr4 = ref skillSystem.GetCombatStat(this.target);
					ptr4.hpIncoming -= ptr3.damage;
					ptr3.targetCombatStatId = ptr4.id;
					// For a target on this planet: base hatred plus a 120-tick alert. For a space
					// target: hatred on the owning hive. For a target on another planet: threat,
					// plus a longer 1200-tick alert on that planet's base.
					if (flag)
					{
						DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases[ptr.owner];
						if (dfgbaseComponent != null && dfgbaseComponent.id == ptr.owner)
						{
							factory.skillSystem.AddGroundEnemyHatred(dfgbaseComponent, ref ptr, ETargetType.None, this.entityId);
							dfgbaseComponent.UnderAttack((Vector3)ptr.pos, 15f, 120);
							if (!ptr.dynamic)
							{
								dfgbaseComponent.AddIncomingSkill(ptr3.id, ESkillType.TurretMissiles);
							}
						}
					}
					else if (flag2)
					{
						EnemyDFHiveSystem hiveByAstroId = sector.GetHiveByAstroId(ptr.originAstroId);
						if (hiveByAstroId != null && hiveByAstroId.hiveAstroId == ptr.originAstroId)
						{
							skillSystem.AddSpaceEnemyHatred(hiveByAstroId, ref ptr, ETargetType.None, num6, this.entityId);
						}
					}
					else
					{
						// A target on another planet uses that planet's own base buffer.
						DFGBaseComponent dfgbaseComponent2 = astrosFactory[this.target.astroId].enemySystem.bases[ptr.owner];
						if (dfgbaseComponent2 != null && dfgbaseComponent2.id == ptr.owner)
						{
							factory.skillSystem.AddGroundEnemyThreat(dfgbaseComponent2, ref ptr);
							dfgbaseComponent2.UnderAttack((Vector3)ptr.pos, 15f, 1200);
							if (!ptr.dynamic)
							{
								dfgbaseComponent2.AddIncomingSkill(ptr3.id, ESkillType.TurretMissiles);
							}
						}
					}
					this.Search_Missile(factory, pdesc, gameTick);
				}
				else
				{
					int num7 = (this.roundFire < num) ? this.roundFire : num;
					this.roundFire -= num7;
					num -= num7;
					return;
				}
			}
			int num8 = (this.muzzleIndex >= turretMuzzleCount) ? this.roundFire : this.muzzleFire;
			int num9 = (num8 < num) ? num8 : num;
			this.muzzleFire -= num9;
			this.roundFire -= num9;
			num -= num9;
			if (this.muzzleFire < 0)
			{
				this.muzzleFire = 0;
			}
			num2--;
			if (num2 == 0)
			{
				break;
			}
		}
	}

	/// <summary>
	/// The enemy-activation stagger: space checks run every 60 ticks, ground checks every 10, each
	/// in this turret's id slot.
	/// </summary>
	public bool DeterminActiveEnemyUnits(bool isSpace, long time)
	{
		int num = isSpace ? 60 : 10;
		return this.id % num == (int)(time % (long)num);
	}

	/// <summary>
	/// Alerts every enemy base listed in this turret's Base search pairs.
	/// </summary>
	public void ActiveEnemyUnits_Ground(PlanetFactory factory, PrefabDesc pdesc)
	{
		Vector3 pos = factory.entityPool[this.entityId].pos;
		// The alert radius is the maximum attack range plus a 10 margin, centred on the turret,
		// for 120 ticks.
		float length = pdesc.turretMaxAttackRange + 10f;
		TurretSearchPair[] turretSearchPairs = factory.defenseSystem.turretSearchPairs;
		int num = this.searchPairBeginIndex + this.searchPairCount;
		for (int i = this.searchPairBeginIndex; i < num; i++)
		{
			if (turretSearchPairs[i].searchType == ESearchType.Base)
			{
				// The base slot must still carry the pair's id, otherwise it has been freed.
				DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases.buffer[turretSearchPairs[i].searchId];
				if (dfgbaseComponent != null && dfgbaseComponent.id == turretSearchPairs[i].searchId)
				{
					dfgbaseComponent.UnderAttack(pos, length, 120);
				}
			}
		}
	}

	/// <summary>
	/// Alerts the hives listed in matchHiveLevel0 with the turret's universe position.
	/// </summary>
	public void ActiveEnemyUnits_Space(PlanetFactory factory, PrefabDesc pdesc)
	{
		bool flag = false;
		VectorLF3 pos = default(VectorLF3);
		float length = 0f;
		SpaceSector sector = factory.sector;
		EnemyDFHiveSystem[] dfHivesByAstro = sector.dfHivesByAstro;
		int num = 1000000;
		List<int> matchHiveLevel = factory.defenseSystem.matchHiveLevel0;
		int count = matchHiveLevel.Count;
		for (int i = 0; i < count; i++)
		{
			// Hive astro ids are offset by 1000000 to index dfHivesByAstro.
			EnemyDFHiveSystem enemyDFHiveSystem = dfHivesByAstro[matchHiveLevel[i] - num];
			if (enemyDFHiveSystem != null)
			{
				// The universe position and radius are computed once, and only if at least one
				// hive exists.
				if (!flag)
				{
					VectorLF3 vectorLF = (VectorLF3)factory.entityPool[this.entityId].pos;
					sector.TransformFromAstro_ref(factory.planet.astroId, out pos, ref vectorLF);
					length = pdesc.turretSpaceAttackRange + 1000f;
					flag = true;
				}
				enemyDFHiveSystem.UnderAttack(ref pos, length);
			}
		}
	}

	/// <summary>
	/// The pitch test is relative to the planet centre. It takes the cosine of the angle between
	/// the muzzle's downward direction (muzzle toward the planet origin) and the muzzle-to-enemy
	/// direction. The result is 1 straight down, 0 at the local horizon and -1 straight up.
	/// </summary>
	public bool CheckAttackPitchAngle(ref Vector3 enemyPos, double pitchDownRange, double pitchUpRange)
	{
		// The negated muzzle position is the direction toward the planet centre, which is the
		// origin of the planet frame.
		float num = -this.muzzleWPos.x;
		float num2 = -this.muzzleWPos.y;
		float num3 = -this.muzzleWPos.z;
		float num4 = enemyPos.x - this.muzzleWPos.x;
		float num5 = enemyPos.y - this.muzzleWPos.y;
		float num6 = enemyPos.z - this.muzzleWPos.z;
		float num7 = (float)Math.Sqrt((double)(num * num + num2 * num2 + num3 * num3));
		float num8 = (float)Math.Sqrt((double)(num4 * num4 + num5 * num5 + num6 * num6));
		// Floating-point error can push the ratio slightly past ±1, so it is clamped.
		double num9 = (double)((num * num4 + num2 * num5 + num3 * num6) / (num7 * num8));
		if (num9 < -1.0)
		{
			num9 = -1.0;
		}
		else if (num9 > 1.0)
		{
			num9 = 1.0;
		}
		// The cosine must lie between the up limit and the down limit, with eps margins. Example:
		// down limit 0.5 and up limit -0.866 accept 30° below to 60° above the horizon.
		return num9 <= pitchDownRange - TurretComponent.eps && num9 >= pitchUpRange + TurretComponent.eps;
	}

	/// <summary>
	/// Decides whether a target can still be engaged, using the same layer masks, pitch curves,
	/// ranges and (for plasma) occlusion as the searches. Missiles also accept any target currently
	/// listed in the defense system's global targets, with no geometry check.
	/// </summary>
	public bool CheckEnemyIsInAttackRange(PlanetFactory factory, PrefabDesc pdesc, ref EntityData entity, ref SkillTarget target)
	{
		int id = target.id;
		if (id == 0)
		{
			return false;
		}
		double num = Math.Cos((double)(90f - pdesc.turretPitchDownMax) * 3.141592653589793 / 180.0);
		double num2 = Math.Cos((double)(90f + pdesc.turretPitchUpMax) * 3.141592653589793 / 180.0);
		if (num2 < -0.999)
		{
			num2 = -1.0;
		}
		if (num > 0.999)
		{
			num = 1.0;
		}
		VSLayerMask vsLayerMask = this.vsCaps & this.vsSettings;
		float turretMinAttackRange = pdesc.turretMinAttackRange;
		float turretMaxAttackRange = pdesc.turretMaxAttackRange;
		int astroId = target.astroId;
		int astroId2 = factory.planet.astroId;
		bool flag = astroId == astroId2;
		// astroId above 1000000 or equal to 0 means a sector (space) target.
		bool flag2 = astroId > 1000000 || astroId == 0;
		if (flag)
		{
			// Planet targets need at least one of the ground or air layer bits enabled.
			if ((vsLayerMask & VSLayerMask.GroundAndAir) == VSLayerMask.None)
			{
				return false;
			}
			// For missiles, a match in the local global-target list accepts the target outright.
			if (this.type == ETurretType.Missile)
			{
				TimedSkillTarget[] globalTargets = factory.defenseSystem.globalTargets;
				int localGlobalTargetCursor = factory.defenseSystem.localGlobalTargetCursor;
				bool flag3 = false;
				for (int i = 0; i < localGlobalTargetCursor; i++)
				{
					ref TimedSkillTarget ptr = ref globalTargets[i];
					if (ptr.id == id && ptr.astroId == astroId && ptr.type == target.type)
					{
						flag3 = true;
						break;
					}
				}
				if (flag3)
				{
					return true;
				}
			}
			// Pitch is tested on the raw position, and range on the turret-local x/z plane, the
			// same as in the searches.
			Vector3 vector = (Vector3)factory.enemyPool[id].pos;
			Vector3 vector2 = vector - entity.pos;
			if (!this.CheckAttackPitchAngle(ref vector, num, num2))
			{
				return false;
			}
			Vector3 vector3 = default(Vector3);
			Maths.QInvRotate_ref(ref entity.rot, ref vector2, ref vector3);
			// Example: min range 10 and max range 100 accept horizontal squared distances from 100
			// to 10000.
			float num3 = vector3.x * vector3.x + vector3.z * vector3.z;
			return num3 <= turretMaxAttackRange * turretMaxAttackRange && num3 >= turretMinAttackRange * turretMinAttackRange;
		}
		else
		{
			// Space targets need the layer bit for their kind: relay-bound enemies need the
			// OrbitHigh bit, others the SpaceHigh bit.
			if (flag2)
			{
				EnemyData[] enemyPool4 = factory.sector.enemyPool;
				// The relay flag is read from the sector pool, which is also where space target
				// positions come from.
				bool flag4 = enemyPool4[id].dfRelayId > 0;
				if ((vsLayerMask & VSLayerMask.SpaceHigh) == VSLayerMask.None && !flag4)
				{
					return false;
				}
				if ((vsLayerMask & VSLayerMask.OrbitHigh) == VSLayerMask.None && flag4)
				{
					return false;
				}
				// Missiles skip geometry when the target is in the other-astro global list.
				if (this.type == ETurretType.Missile)
				{
					TimedSkillTarget[] globalTargets2 = factory.defenseSystem.globalTargets;
					int otherGlobalTargetCursor = factory.defenseSystem.otherGlobalTargetCursor;
					bool flag5 = false;
					for (int j = 0; j < otherGlobalTargetCursor; j++)
					{
						ref TimedSkillTarget ptr2 = ref globalTargets2[j];
						if (ptr2.id == id && ptr2.astroId == astroId && ptr2.type == target.type)
						{
							flag5 = true;
							break;
						}
					}
					if (flag5)
					{
						return true;
					}
				}
				int astroId3 = enemyPool4[id].astroId;
				VectorLF3 vectorLF;
				factory.sector.TransformFromAstro_ref(astroId3, out vectorLF, ref enemyPool4[id].pos);
				VectorLF3 vectorLF2;
				factory.sector.InverseTransformToAstro_ref(factory.planet.astroId, ref vectorLF, out vectorLF2);
				Vector3 vector4 = (Vector3)vectorLF2;
				Vector3 vector5 = vector4 - entity.pos;
				// Only plasma turrets check occlusion here, matching their search.
				if (this.type == ETurretType.Plasma)
				{
					VectorLF3 vectorLF3 = (VectorLF3)this.muzzleWPos;
					VectorLF3 vectorLF4;
					factory.sector.TransformFromAstro_ref(factory.planet.astroId, out vectorLF4, ref vectorLF3);
					if (this.IsPlanetaryOcclusion(factory.planet.star, factory.sector, ref vectorLF, ref vectorLF4))
					{
						return false;
					}
				}
				// Altitude here subtracts a fixed 200, not the planet's radius.
				float num4 = vector4.magnitude - 200f;
				double num5 = num;
				// Below 800 the pitch-down limit uses each type's low-altitude curve. Other types
				// get 0°, which is a limit at the horizon.
				if (num4 < 800f)
				{
					float num6 = 0f;
					if (this.type == ETurretType.Plasma)
					{
						num6 = 0.0002f * num4 * num4 - 0.18f * num4 + 12f;
					}
					else if (this.type == ETurretType.Missile)
					{
						num6 = 0.0005f * num4 * num4 - 0.45f * num4 + 49f;
					}
					num5 = Math.Cos((double)(90f - num6) * (double)Mathf.Deg2Rad);
				}
				if (!this.CheckAttackPitchAngle(ref vector4, num5, num2))
				{
					return false;
				}
				float sqrMagnitude = vector5.sqrMagnitude;
				float turretSpaceAttackRange = pdesc.turretSpaceAttackRange;
				return sqrMagnitude <= turretSpaceAttackRange * turretSpaceAttackRange;
			}
			// A target on another planet is reachable only by missiles, and only through the
			// global target list.
			if ((vsLayerMask & VSLayerMask.SpaceHigh) == VSLayerMask.None)
			{
				return false;
			}
			if (this.type == ETurretType.Missile)
			{
				TimedSkillTarget[] globalTargets3 = factory.defenseSystem.globalTargets;
				int otherGlobalTargetCursor2 = factory.defenseSystem.otherGlobalTargetCursor;
				bool flag6 = false;
				for (int k = 0; k < otherGlobalTargetCursor2; k++)
				{
					ref TimedSkillTarget ptr3 = ref globalTargets3[k];
					if (ptr3.id == id && ptr3.astroId == astroId && ptr3.type == target.type)
					{
						flag6 = true;
						break;
					}
				}
				return flag6;
			}
			return false;
		}
	}

	/// <summary>
	/// Last check before each shot. It re-reads the enemy from the correct pool, rejects dead or
	/// invincible enemies, and for everything except lasers and cannons rejects a target already
	/// overkilled for its range band, unless the hatred record is saturated at 60.
	/// </summary>
	public bool CheckTargetValidBeforeShoot(PlanetFactory factory, EnemyData[] spaceEnemyPool, PrefabDesc pdesc, float sqrDist)
	{
		int astroId = this.target.astroId;
		int astroId2 = factory.planet.astroId;
		bool flag = astroId2 == astroId;
		bool flag2 = astroId > 1000000 || astroId == 0;
		PlanetFactory[] astrosFactory = factory.sector.galaxy.astrosFactory;
		EnemyData[] enemyPool;
		if (flag)
		{
			enemyPool = factory.enemyPool;
		}
		else if (flag2)
		{
			enemyPool = factory.sector.enemyPool;
		}
		else
		{
			enemyPool = astrosFactory[astroId].enemyPool;
		}
		ref EnemyData ptr = ref enemyPool[this.target.id];
		if (ptr.id != this.target.id)
		{
			return false;
		}
		if (ptr.isInvincible)
		{
			return false;
		}
		// Lasers and cannons never refuse a shot on overkill grounds.
		if (this.type != ETurretType.Laser && this.type != ETurretType.Cannon)
		{
			CombatStat[] buffer = factory.skillSystem.combatStats.buffer;
			// Saturated hatred (60) commits the turret even to an overkilled enemy, so it keeps
			// firing on it.
			if (ptr.combatStatId > 0 && this.hatred0.value != 60)
			{
				ref CombatStat ptr2 = ref buffer[ptr.combatStatId];
				// The range ratio uses the space range for sector targets and the ground range
				// otherwise. A passed distance of 0 gives ratio 0, which the overflow calculation
				// treats as close range and never rejects.
				float sqrRangeRatio = flag2 ? (sqrDist / (pdesc.turretSpaceAttackRange * pdesc.turretSpaceAttackRange)) : (sqrDist / (pdesc.turretMaxAttackRange * pdesc.turretMaxAttackRange));
				float num = 0f;
				float num2 = 0f;
				this.CalculateDamageOverflow_Default(ref ptr2, sqrRangeRatio, out num, out num2);
				if (num < num2)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Line-of-sight test against the bodies of this star system. It walks astro ids from the
	/// star's own id through star.planetCount following ids. A body counts as blocking when its
	/// centre projects onto the muzzle-to-target segment and its perpendicular distance is under
	/// its radius.
	/// </summary>
	public bool IsPlanetaryOcclusion(StarData star, SpaceSector sector, ref VectorLF3 targetUPos, ref VectorLF3 selfUPos)
	{
		VectorLF3 vectorLF = targetUPos - selfUPos;
		double num = vectorLF.magnitude;
		vectorLF /= num;
		int astroId = star.astroId;
		// The walk stops early at the first entry with a radius under 1.
		for (int i = astroId; i <= astroId + star.planetCount; i++)
		{
			float uRadius = sector.galaxyAstros[i].uRadius;
			// The walk includes the star itself and the turret's own planet, so a target below the
			// horizon is occluded by that planet.
			if (uRadius < 1f)
			{
				break;
			}
			VectorLF3 rhs = sector.galaxyAstros[i].uPos - selfUPos;
			double num2 = rhs.x * vectorLF.x + rhs.y * vectorLF.y + rhs.z * vectorLF.z;
			// The projection num2 must lie in [0, distance), and |rhs|² - num2² is the squared
			// perpendicular distance from the body's centre to the ray.
			if (num2 < num && num2 >= 0.0 && rhs.x * rhs.x + rhs.y * rhs.y + rhs.z * rhs.z - num2 * num2 < (double)(uRadius * uRadius))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Computes the overkill budget and how far below zero it may go before the enemy is skipped.
	/// Near enemies (range ratio under 0.2) always get budget 1 and threshold 0, so they are never
	/// skipped. A missing combat stat (id 0) also yields 1 and 0.
	/// </summary>
	public void CalculateDamageOverflow_Default(ref CombatStat combatStat, float sqrRangeRatio, out float hpBudgetProp, out float hpThresholdMin)
	{
		hpBudgetProp = 1f;
		hpThresholdMin = 0f;
		if (combatStat.id == 0)
		{
			return;
		}
		// Example: hp 100, hpIncoming -105, hpMax 100 gives -0.05.
		hpBudgetProp = (float)(combatStat.hp + combatStat.hpIncoming) / (float)combatStat.hpMax;
		// In the far band (ratio ≥ 0.85) the threshold is -0.01, so -0.05 is skipped. In the mid
		// band (0.2–0.85) it is -0.1, so -0.05 is kept, with a penalty.
		if (sqrRangeRatio >= 0.85f)
		{
			hpThresholdMin = -0.01f;
			return;
		}
		if (sqrRangeRatio >= 0.2f)
		{
			hpThresholdMin = -0.1f;
			return;
		}
		// Close range: the real budget is discarded, so near enemies get the full health bonus and
		// are never excluded.
		hpBudgetProp = 1f;
	}

	/// <summary>
	/// A belt id of 0 disables BeltUpdate.
	/// </summary>
	public void SetTargetBelt(int beltId)
	{
		this.targetBeltId = beltId;
	}

	/// <summary>
	/// Clears the target id, astroId and the aim flags. The target type is kept. With needSearch
	/// set, a search runs at once; for that the factory and pdesc must be supplied, since Search
	/// dereferences them.
	/// </summary>
	public void SetNullTarget(bool needSearch = false, PlanetFactory factory = null, PrefabDesc pdesc = null, long gameTick = 0L)
	{
		this.target.id = 0;
		this.target.astroId = 0;
		this.isAiming = false;
		this.isLockingTarget = false;
		if (needSearch)
		{
			this.Search(factory, pdesc, gameTick);
		}
	}

	/// <summary>
	/// Installs an ammo item. It returns false when a different item still has stock or loaded
	/// bullets. Otherwise it overwrites count and inc rather than adding to them, and reloads the
	/// per-item bullet count and damage from the item proto.
	/// </summary>
	public bool SetNewItem(int _itemId, short _count, short _inc)
	{
		// The same item id, or an empty turret, is always accepted.
		if (this.itemId != 0 && this.itemId != _itemId && (this.itemCount != 0 || this.bulletCount != 0))
		{
			return false;
		}
		this.itemId = (short)_itemId;
		this.itemCount = _count;
		this.itemInc = _inc;
		// A missing proto gives 0 bullets per item and 0 damage.
		this.itemBulletCount = (short)(LDB.items.Select(_itemId)?.HpMax ?? 0);
		this.bulletDamage = (LDB.items.Select(_itemId)?.Ability ?? 0);
		return true;
	}

	/// <summary>
	/// Drops all ammo state, loaded bullets included. The next BeltUpdate may then pick any item
	/// that fits the turret's ammo type.
	/// </summary>
	public void ClearItem()
	{
		this.itemId = 0;
		this.itemCount = 0;
		this.itemInc = 0;
		this.bulletCount = 0;
		this.itemBulletCount = 0;
		this.bulletDamage = 0;
	}

	/// <summary>
	/// Empties the stock and its inc only. The item id, loaded bullets and damage stay.
	/// </summary>
	public void ClearItemTurret()
	{
		this.itemCount = 0;
		this.itemInc = 0;
	}

	/// <summary>
	/// Converts one stocked item into a magazine. The average inc per item, rounded and capped at
	/// 10, picks the bonus factor from Cargo.incTableMilli, and the consumption is counted in
	/// consumeRegister under the item id.
	/// </summary>
	public void LoadAmmo(int[] consumeRegister)
	{
		if (this.itemCount == 0 || this.bulletCount > 0)
		{
			return;
		}
		// Example: itemInc 8 over 4 items gives level 2. After loading, 3 items with inc 6 remain,
		// and the average stays 2.
		int num = (int)((float)this.itemInc / (float)this.itemCount + 0.5f);
		num = ((num > 10) ? 10 : num);
		// Bonus bullets are the base count times the table factor; adding 0.1 before truncation
		// absorbs float error.
		short b = (short)((float)this.itemBulletCount * Cargo.incTableMilli[num] + 0.1);
		this.bulletCount = (short)(this.itemBulletCount + b);
		this.itemCount -= 1;
		this.itemInc -= (short)num;
		// consumeRegister is indexed by item id, so the array must be sized for every ammo item
		// id.
		consumeRegister[(int)this.itemId]++;
	}

	/// <summary>
	/// Starts a charge only from idle. The tick becomes -241, and InternalUpdate reaches 0 and
	/// enters the burst 241 ticks later.
	/// </summary>
	public void SetSupernova()
	{
		if (!this.canStartSupernova)
		{
			return;
		}
		this.supernovaTick = (short)TurretComponent.SUPERNOVA_CHARGE_TIME;
	}

	/// <summary>
	/// Cancels a charge or a burst but never an idle timer or a running cooldown.
	/// </summary>
	public void CancelSupernova()
	{
		// Ticks 1–600 are cooldown and are left untouched.
		if (this.supernovaTick == 0 || (this.supernovaTick > 0 && this.supernovaTick <= 600))
		{
			return;
		}
		if (this.supernovaTick < 0)
		{
			this.supernovaTick = 0;
		}
		// For a burst the tick keeps counting down while strength 0 ends supernovaBursting at
		// once. The turret goes straight on into cooldown.
		this.supernovaStrength = 0f;
	}

	/// <summary>
	/// The group is stored as a byte, so values outside 0–255 wrap.
	/// </summary>
	public void SetGroup(int newGroup)
	{
		this.group = (byte)newGroup;
	}

	/// <summary>
	/// Unit direction from the muzzle to the enemy in the turret's local frame. The enemy position
	/// is moved into this planet's frame if it lives on another astro. Gauss adds lead at 180 per
	/// second. The vertical offset is taken relative to the muzzle height.
	/// </summary>
	public Vector3 GetAimEnemyDir_Default(ref EnemyData enemy, ref EntityData entity, PlanetFactory factory, PrefabDesc pdesc)
	{
		if (enemy.id == 0)
		{
			return new Vector3(0f, 0f, 0f);
		}
		VectorLF3 pos = enemy.pos;
		Vector3 vel = enemy.vel;
		ref Vector3 pos2 = ref entity.pos;
		// With a null factory, no frame conversion happens and the enemy position is used as
		// stored.
		if (factory != null)
		{
			int astroId = enemy.astroId;
			if (astroId != factory.planet.astroId)
			{
				VectorLF3 vectorLF;
				factory.sector.TransformFromAstro_ref(astroId, out vectorLF, ref pos);
				factory.sector.InverseTransformToAstro_ref(factory.planet.astroId, ref vectorLF, out pos);
			}
		}
		Vector3 vector;
		// Only Gauss leads its target here; the other types use the current position.
		if (this.type == ETurretType.Gauss)
		{
			vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
			float num = vector.magnitude / 180f;
			float num2 = (float)pos.x + vel.x * num;
			float num3 = (float)pos.y + vel.y * num;
			float num4 = (float)pos.z + vel.z * num;
			vector = new Vector3(num2 - pos2.x, num3 - pos2.y, num4 - pos2.z);
		}
		else
		{
			vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
		}
		Vector3 vector2 = default(Vector3);
		// Rotates the world offset into the building's frame, so the x/z plane is the turret's
		// horizontal.
		Maths.QInvRotate_ref(ref entity.rot, ref vector, ref vector2);
		float x = vector2.x;
		// The muzzle height is subtracted so the direction starts at the barrel, not at the base
		// of the building.
		float num5 = vector2.y - pdesc.turretMuzzleY;
		float z = vector2.z;
		float num6 = Mathf.Sqrt(x * x + num5 * num5 + z * z);
		float num7 = x / num6;
		float num8 = num5 / num6;
		float num9 = z / num6;
		return new Vector3(num7, num8, num9);
	}

	/// <summary>
	/// Same as the overload above, but it also returns the squared planet-frame distance, including
	/// Gauss lead, for the pre-shot overkill test.
	/// </summary>
	public Vector3 GetAimEnemyDir_Default(ref EnemyData enemy, ref EntityData entity, PlanetFactory factory, PrefabDesc pdesc, out float sqrToDist)
	{
		sqrToDist = 0f;
		if (enemy.id == 0)
		{
			return new Vector3(0f, 0f, 0f);
		}
		VectorLF3 pos = enemy.pos;
		Vector3 vel = enemy.vel;
		ref Vector3 pos2 = ref entity.pos;
		if (factory != null)
		{
			int astroId = enemy.astroId;
			if (astroId != factory.planet.astroId)
			{
				VectorLF3 vectorLF;
				factory.sector.TransformFromAstro_ref(astroId, out vectorLF, ref pos);
				factory.sector.InverseTransformToAstro_ref(factory.planet.astroId, ref vectorLF, out pos);
			}
		}
		Vector3 vector;
		if (this.type == ETurretType.Gauss)
		{
			vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
			float num = vector.magnitude / 180f;
			float x = (float)pos.x + vel.x * num;
			float y = (float)pos.y + vel.y * num;
			float z = (float)pos.z + vel.z * num;
			vector = new Vector3(x - pos2.x, y - pos2.y, z - pos2.z);
		}
		else
		{
			vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
		}
		Vector3 vector2 = default(Vector3);
		Maths.QInvRotate_ref(ref entity.rot, ref vector, ref vector2);
		// Taken before the muzzle-height correction, so this is the distance from the building
		// origin.
		sqrToDist = vector.sqrMagnitude;
		float x2 = vector2.x;
		float num2 = vector2.y - pdesc.turretMuzzleY;
		float z2 = vector2.z;
		float num3 = Mathf.Sqrt(x2 * x2 + num2 * num2 + z2 * z2);
		float num4 = x2 / num3;
		float num5 = num2 / num3;
		float num6 = z2 / num3;
		return new Vector3(num4, num5, num6);
	}

	/// <summary>
	/// Ballistic aim for cannons. It leads the target at 240 per second. Steep shots above sin 40°
	/// (0.642788) fire straight at the target; lower shots are lifted to a lob angle.
	/// </summary>
	public Vector3 GetAimEnemyDir_Cannon(ref EnemyData enemy, ref EntityData entity, PlanetFactory factory, PrefabDesc pdesc)
	{
		if (enemy.id == 0)
		{
			return new Vector3(0f, 0f, 0f);
		}
		VectorLF3 pos = enemy.pos;
		ref Vector3 pos2 = ref entity.pos;
		Vector3 vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
		// Lead time uses the shell speed 240, with no cross-astro conversion, because cannons only
		// target this planet.
		float num = vector.magnitude / 240f;
		float x = (float)pos.x + enemy.vel.x * num;
		float y = (float)pos.y + enemy.vel.y * num;
		float z = (float)pos.z + enemy.vel.z * num;
		vector = new Vector3(x - pos2.x, y - pos2.y, z - pos2.z);
		Vector3 vector2 = default(Vector3);
		Maths.QInvRotate_ref(ref entity.rot, ref vector, ref vector2);
		float x2 = vector2.x;
		float num2 = vector2.y - pdesc.turretMuzzleY;
		float z2 = vector2.z;
		float num3 = Mathf.Sqrt(x2 * x2 + num2 * num2 + z2 * z2);
		x2 /= num3;
		num2 /= num3;
		z2 /= num3;
		// At elevations of 40° or more the shot goes straight along the line of sight.
		if (num2 > 0.642788f)
		{
			return new Vector3(x2, num2, z2);
		}
		float num4 = Mathf.Asin(num2) * 57.29578f;
		float num5 = 8.5f;
		float num6 = 15f;
		float num7 = num4 + num5;
		// Launch angle x is the larger root of (x - a)(x - 8.5) = 15, where a is the elevation in
		// degrees. Example: a = 0 gives x² - 8.5x - 15 = 0, so x = (8.5 + 11.5) / 2 = 10° above
		// horizontal.
		float num8 = (num7 + Mathf.Sqrt(Mathf.Max(0f, num7 * num7 - 4f * (num4 * num5 - num6)))) * 0.5f;
		Vector3 vector3 = new Vector3(vector2.x, 0f, vector2.z);
		// The axis is perpendicular to the horizontal bearing, so rotating by a positive angle
		// about cross(bearing, up) raises the horizontal direction.
		Vector3 normalized = Vector3.Cross(vector3, Vector3.up).normalized;
		return (Quaternion.AngleAxis(num8, normalized) * vector3).normalized;
	}

	/// <summary>
	/// Launch direction for missiles. It keeps the target's horizontal bearing and always sets the
	/// direction 60° from the turret's up axis, which is 30° above the local horizontal.
	/// </summary>
	public Vector3 GetAimEnemyDir_Missile(ref EnemyData enemy, ref EntityData entity, PlanetFactory factory, PrefabDesc pdesc)
	{
		if (enemy.id == 0)
		{
			return new Vector3(0f, 0f, 0f);
		}
		VectorLF3 pos = enemy.pos;
		ref Vector3 pos2 = ref entity.pos;
		if (factory != null)
		{
			int astroId = enemy.astroId;
			if (astroId != factory.planet.astroId)
			{
				VectorLF3 vectorLF;
				factory.sector.TransformFromAstro_ref(astroId, out vectorLF, ref pos);
				factory.sector.InverseTransformToAstro_ref(factory.planet.astroId, ref vectorLF, out pos);
			}
		}
		Vector3 vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
		Vector3 vector2 = default(Vector3);
		Maths.QInvRotate_ref(ref entity.rot, ref vector, ref vector2);
		float x = vector2.x;
		float num = vector2.y - pdesc.turretMuzzleY;
		float z = vector2.z;
		float num2 = Mathf.Sqrt(x * x + num * num + z * z);
		x /= num2;
		num /= num2;
		z /= num2;
		// The angle from the up axis minus 60. Rotating up by this amount lands the result at
		// exactly 60° from up, whether the target is above or below that.
		float num3 = Mathf.Acos(num) * 57.29578f - 60f;
		// When the target is almost straight up or down its bearing is undefined, so the head's
		// current horizontal direction is used instead.
		Vector3 normalized = Vector3.Cross((Mathf.Abs(x) > TurretComponent.eps || Mathf.Abs(z) > TurretComponent.eps) ? new Vector3(x, 0f, z) : new Vector3(this.localDir.x, 0f, this.localDir.z), Vector3.up).normalized;
		return (Quaternion.AngleAxis(num3, normalized) * new Vector3(x, num, z)).normalized;
	}

	/// <summary>
	/// Squared distance from the building origin to the enemy in this planet's frame, with no lead.
	/// It returns 0 for an empty enemy slot.
	/// </summary>
	public float GetSqrToDist(ref EnemyData enemy, ref EntityData entity, PlanetFactory factory)
	{
		if (enemy.id == 0)
		{
			return 0f;
		}
		VectorLF3 pos = enemy.pos;
		ref Vector3 pos2 = ref entity.pos;
		if (factory != null)
		{
			int astroId = enemy.astroId;
			if (astroId != factory.planet.astroId)
			{
				VectorLF3 vectorLF;
				factory.sector.TransformFromAstro_ref(astroId, out vectorLF, ref pos);
				factory.sector.InverseTransformToAstro_ref(factory.planet.astroId, ref vectorLF, out pos);
			}
		}
		Vector3 vector = new Vector3((float)pos.x - pos2.x, (float)pos.y - pos2.y, (float)pos.z - pos2.z);
		return vector.sqrMagnitude;
	}

	/// <summary>
	/// Moves localDir a fraction t toward targetDir. The horizontal bearing is slerped, the polar
	/// angle from up is interpolated linearly, and the two are recombined; t = 1 lands exactly on
	/// the target.
	/// </summary>
	public void TurretDirLerp(ref Vector3 targetDir, float t)
	{
		Vector2 a = new Vector2(targetDir.x, targetDir.z).normalized;
		Vector2 a2 = new Vector2(this.localDir.x, this.localDir.z).normalized;
		// The bearings are normalised 2D vectors. A direction pointing straight up has a zero
		// horizontal part and would give a zero bearing.
		a2 = Maths.SLerp(ref a2, ref a, t).normalized;
		// The polar angle is interpolated in radians, and its sine rescales the bearing so the
		// result stays a unit vector.
		float num = Mathf.Acos(targetDir.y);
		float y = Mathf.Cos(Mathf.Acos(this.localDir.y) * (1f - t) + num * t);
		float num2 = Mathf.Sqrt(1f - y * y);
		a2 *= num2;
		this.localDir = new Vector3(a2.x, y, a2.y).normalized;
	}

	/// <summary>
	/// Starts a timed aim. aimt is set from the larger of the yaw and polar-angle differences, so
	/// Aim_Default_* finishes the turn in a predictable number of ticks.
	/// </summary>
	public void SetStateToAim_Default(ref Vector3 targetDir, float aimSpeed)
	{
		float num = Vector2.Angle(new Vector2(this.localDir.x, this.localDir.z), new Vector2(targetDir.x, targetDir.z));
		float num2 = Mathf.Abs((Mathf.Acos(targetDir.y) - Mathf.Acos(this.localDir.y)) * 57.29578f);
		float num3 = Mathf.Max(num, num2);
		// aimt = degrees × 200 / aimSpeed. Example: a 45° turn at speed 1 gives 9000, which is
		// eight full-power ticks to lock.
		this.aimt = (int)(num3 * 200f * (1f / aimSpeed) + 0.5f);
		if (this.aimt < 0)
		{
			this.aimt = 0;
		}
		// The cap is 180° worth (36000 / aimSpeed), so no turn is budgeted longer than a half
		// revolution.
		int num4 = (int)(36000f / aimSpeed + 0.5f);
		if (this.aimt > num4)
		{
			this.aimt = num4;
		}
		this.isAiming = true;
	}

	public void SetStateToAim_Missile()
	{
		this.isAiming = true;
	}

	/// <summary>
	/// Tops up ammo from the linked belt while fewer than 5 items are stocked. An empty turret
	/// takes any item accepted for its ammo type; a stocked turret takes only its current item.
	/// </summary>
	public void BeltUpdate(CargoTraffic cargoTraffic)
	{
		if (this.targetBeltId == 0)
		{
			return;
		}
		// Each call picks at most once, and only while stock is below 5.
		if (this.itemCount < 5)
		{
			if (this.itemId == 0)
			{
				byte b;
				byte b2;
				// An empty turret takes the first item on the belt that matches
				// ItemProto.turretNeeds for its ammo type, and installs it with the picked count
				// and inc.
				int num = cargoTraffic.TryPickItem(this.targetBeltId, 0, 0, ItemProto.turretNeeds[(int)this.ammoType], out b, out b2);
				if (num > 0)
				{
					this.SetNewItem(num, (short)b, (short)b2);
					return;
				}
			}
			else
			{
				byte b3;
				byte b4;
				// A stocked turret asks only for its current item. The returned id must match
				// before the count and inc are added.
				if ((int)this.itemId == cargoTraffic.TryPickItem(this.targetBeltId, 0, (int)this.itemId, out b3, out b4))
				{
					this.itemCount += (short)b3;
					this.itemInc += (short)b4;
				}
			}
		}
	}

	/// <summary>
	/// Rotates the vector (0, vy, 0) by q. This is the general rotation formula with the x and z
	/// terms dropped, and the y component relies on q being a unit quaternion.
	/// </summary>
	public Vector3 QRotateVectorY(Quaternion q, float vy)
	{
		vy *= 2f;
		float num = q.w * q.w - 0.5f;
		float num2 = q.y * vy;
		return new Vector3(-q.z * vy * q.w + q.x * num2, vy * num + q.y * num2, q.x * vy * q.w + q.z * num2);
	}

	/// <summary>
	/// The muzzle in the planet frame is the entity position raised by muzzleY along the entity's
	/// up axis.
	/// </summary>
	public Vector3 CalculateMuzzleWorldPosition(float muzzleY, ref EntityData entity)
	{
		return entity.pos + Maths.Up(entity.rot) * muzzleY;
	}

	/// <summary>
	/// Exactly these two proto ids take the air weight in the searches; every other enemy takes the
	/// ground weight.
	/// </summary>
	public bool IsAirEnemy(int protoId)
	{
		return protoId == 8129 || protoId == 8130;
	}

	/// <summary>
	/// Animation base state: 0 unpowered, 1 out of items and bullets, 2 stocked but without a
	/// target, 3 engaged. PostGameTick packs it into the units digit.
	/// </summary>
	public uint CalculateAnimState(float power)
	{
		if (power < 0.1f)
		{
			return 0U;
		}
		if (this.bulletCount == 0 && this.itemCount == 0)
		{
			return 1U;
		}
		if (!this.isWorking)
		{
			return 2U;
		}
		return 3U;
	}

	/// <summary>
	/// The idle tick count at which non-missile barrels begin returning to their default direction.
	/// </summary>
	private const int MUZZLE_RESET_TICK = 90;

	/// <summary>
	/// One tick at 60 ticks per second. Aim_Missile and the projectile spawns use the same 1/60
	/// step.
	/// </summary>
	private const float DELTA_TIME = 0.016666668f;

	public const float SUPERNOVA_BURST_START_COEF = 31f;

	/// <summary>
	/// The cap applied by supernova_strength.
	/// </summary>
	public const float SUPERNOVA_BURST_MAX_STRENGTH = 25f;

	/// <summary>
	/// The level the burst decay settles toward. The burst check compares against 3.01, just above
	/// it.
	/// </summary>
	public const float SUPERNOVA_BURST_MIN_STRENGTH = 3f;

	/// <summary>
	/// The value SetSupernova assigns. Counting up to 0 takes 241 ticks.
	/// </summary>
	public const short SUPERNOVA_CHARGE_TIME = -241;

	/// <summary>
	/// Matches the burst window: the tick runs from 901 down to 601, which is 300 decay steps after
	/// the 901 start.
	/// </summary>
	public const short SUPERNOVA_DURATION = 300;

	/// <summary>
	/// Matches the value InternalUpdate assigns when a charge completes.
	/// </summary>
	public const short SUPERNOVA_CD = 901;

	/// <summary>
	/// The tolerance used in the pitch-angle comparisons and in the missile direction tests.
	/// </summary>
	private const double eps = 1E-06;

	/// <summary>
	/// Pool slot id. Its value modulo 10, 30 or 60 decides which ticks this turret searches and
	/// updates hatred on.
	/// </summary>
	public int id;

	/// <summary>
	/// Index into factory.entityPool and the entity animation pool.
	/// </summary>
	public int entityId;

	/// <summary>
	/// Index into the power consumer pool used by SetPCState.
	/// </summary>
	public int pcId;

	/// <summary>
	/// The laser's continuous beam slot, or 0 when no beam is running.
	/// </summary>
	public int projectileId;

	/// <summary>
	/// The belt that feeds ammo; 0 means none.
	/// </summary>
	public int targetBeltId;

	/// <summary>
	/// The current target. An id of 0 means none; astroId says which pool and frame the id belongs
	/// to.
	/// </summary>
	public SkillTarget target;

	/// <summary>
	/// The aim direction as a unit vector in the building's local frame. Missiles treat (0, 0, 1)
	/// as their rest direction when idle.
	/// </summary>
	public Vector3 localDir;

	/// <summary>
	/// Idle ticks counted by Shoot; reset to 0 on any working tick.
	/// </summary>
	public int muzzleReset;

	/// <summary>
	/// The next muzzle to fire in the current round. It resets when roundFire expires and is packed
	/// into the animation state.
	/// </summary>
	public byte muzzleIndex;

	public byte group;

	/// <summary>
	/// ANDed with vsSettings to give the four 2-bit layer weights the searches and range checks
	/// use.
	/// </summary>
	public VSLayerMask vsCaps;

	public VSLayerMask vsSettings;

	/// <summary>
	/// True while a timed aim is in progress; cleared when aiming locks or the target is lost.
	/// </summary>
	public bool isAiming;

	/// <summary>
	/// True when the turret may fire. Aim sets it on finishing; a new target or a lost target
	/// clears it.
	/// </summary>
	public bool isLockingTarget;

	/// <summary>
	/// When false, InternalUpdate never searches for a new target.
	/// </summary>
	public bool activeSearch;

	public ETurretType type;

	public EAmmoType ammoType;

	/// <summary>
	/// The supernova phase and counter: negative while charging, above 600 while bursting, 1–600 in
	/// cooldown, 0 when idle.
	/// </summary>
	public short supernovaTick;

	/// <summary>
	/// Countdown in fire-budget units until the next round can begin. It is reset to the round
	/// interval on every shot.
	/// </summary>
	public int roundFire;

	/// <summary>
	/// Countdown until the next muzzle in the same round can fire.
	/// </summary>
	public int muzzleFire;

	/// <summary>
	/// The burst multiplier source: 30 at burst start, decaying toward 3, and 0 outside the burst.
	/// </summary>
	public float supernovaStrength;

	/// <summary>
	/// At most one remembered enemy the turret kept skipping as overkilled. Its value counts toward
	/// 60, at which point the searches force it as the target.
	/// </summary>
	public HatredTarget hatred0;

	/// <summary>
	/// The current ammo item. 0 lets BeltUpdate accept any item that fits the ammo type.
	/// </summary>
	public short itemId;

	/// <summary>
	/// Items in stock, not counting the loaded magazine.
	/// </summary>
	public short itemCount;

	/// <summary>
	/// The total inc carried by the stocked items; LoadAmmo consumes it one average share at a
	/// time.
	/// </summary>
	public short itemInc;

	/// <summary>
	/// Shots left in the magazine. At 0 the next shot triggers a reload.
	/// </summary>
	public short bulletCount;

	/// <summary>
	/// Base bullets per item, from the item proto's HpMax.
	/// </summary>
	public short itemBulletCount;

	/// <summary>
	/// Per-bullet base damage, from the item proto's Ability.
	/// </summary>
	public int bulletDamage;

	/// <summary>
	/// The remaining aim time in thousandths. Aim_Default_* reduces it, and it locks at 1000.
	/// </summary>
	public int aimt;

	public int totalKillCount;

	/// <summary>
	/// Written and read as a 64-bit value.
	/// </summary>
	public long totalDamage;

	/// <summary>
	/// Missile head angular velocity in (yaw, polar) degrees per second, carried between ticks by
	/// Aim_Missile.
	/// </summary>
	public Vector2 currentAngleVelocity;

	/// <summary>
	/// The muzzle position in the planet frame, used for pitch tests, beam start, sound and plasma
	/// spawn. It is not part of the Export record.
	/// </summary>
	public Vector3 muzzleWPos;

	/// <summary>
	/// The start of this turret's slice in defenseSystem.turretSearchPairs; the slice has
	/// searchPairCount entries.
	/// </summary>
	public int searchPairBeginIndex;

	public int searchPairCount;

	/// <summary>
	/// A copy of totalKillCount taken at the start of each InternalUpdate.
	/// </summary>
	public int lastTotalKillCount;
}
