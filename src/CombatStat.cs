/*
 * Tracks the combat state of one damageable object (hit points, position and last hit) as a
 * poolable record keyed by ID. TickSkillLogic runs once per tick and takes at most one action: it
 * removes the record when hit points are full, kills the object at zero, applies knockback, or
 * follows the object's movement. Each handler finds the object in the sector or a planet factory
 * pool from originAstroId and objectType. The removal handlers clear the object's combatStatId
 * back-link, drop its warning, notify the skill system and remove this record from combatStats.
 */
using System.IO;
using UnityEngine;

public struct CombatStat : IPoolElement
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

	public void Reset()
	{
		// Zeroes every field, including id, so a pooled slot carries no stale hit points or impact
		// into reuse.
		this = default(CombatStat);
	}

	public void Export(BinaryWriter w)
	{
		// A leading byte of 0 is written first; Import reads it and discards it, so the two field
		// orders must stay identical.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.hp);
		w.Write(this.hpMax);
		w.Write(this.hpRecover);
		w.Write(this.hpIncoming);
		w.Write(this.repairerCount);
		w.Write(this.originAstroId);
		w.Write(this.astroId);
		w.Write(this.objectType);
		w.Write(this.objectId);
		w.Write(this.warningId);
		w.Write((byte)this.@dynamic);
		w.Write(this.localPos.x);
		w.Write(this.localPos.y);
		w.Write(this.localPos.z);
		w.Write(this.size);
		w.Write((byte)this.lastCaster.type);
		w.Write(this.lastCaster.id);
		w.Write(this.lastCaster.astroId);
		this.lastImpact.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.hp = r.ReadInt32();
		this.hpMax = r.ReadInt32();
		this.hpRecover = r.ReadInt32();
		this.hpIncoming = r.ReadInt32();
		this.repairerCount = r.ReadInt32();
		this.originAstroId = r.ReadInt32();
		this.astroId = r.ReadInt32();
		this.objectType = r.ReadInt32();
		this.objectId = r.ReadInt32();
		this.warningId = r.ReadInt32();
		this.@dynamic = (int)r.ReadByte();
		this.localPos.x = r.ReadSingle();
		this.localPos.y = r.ReadSingle();
		this.localPos.z = r.ReadSingle();
		this.size = r.ReadSingle();
		this.lastCaster.type = (ETargetType)r.ReadByte();
		this.lastCaster.id = r.ReadInt32();
		this.lastCaster.astroId = r.ReadInt32();
		this.lastImpact.Import(r);
	}

	/// <summary>
	/// Order matters, because each handler returns at once. Regeneration runs first, then full-hp
	/// removal, then death, then knockback, then following. So an object with a pending impact is
	/// not followed on that tick.
	/// </summary>
	public void TickSkillLogic(GameData gameData, SkillSystem skillSystem)
	{
		if (this.hpRecover != 0)
		{
			// Regeneration is capped only at hpMax, so a negative hpRecover can lower hp without a
			// floor. For example, hp 90, recover 15 and max 100 gives 100.
			this.hp += this.hpRecover;
			if (this.hp > this.hpMax)
			{
				this.hp = this.hpMax;
			}
		}
		// Removal waits until no incoming healing is pending (hpIncoming 0), so a record that is
		// still being repaired survives at full hp.
		if (this.hpIncoming == 0 && this.hp >= this.hpMax)
		{
			this.HandleFullHp(gameData, skillSystem);
			return;
		}
		if (this.hp <= 0)
		{
			this.HandleZeroHp(gameData, skillSystem);
			return;
		}
		// Knockback applies only to enemies (objectType 4) whose originAstroId is in the planet
		// range.
		if (this.lastImpact.mass > 0f && this.objectType == 4)
		{
			int num = this.originAstroId;
			if (num > 100)
			{
				num = this.originAstroId;
				if (num <= 204899)
				{
					num = this.originAstroId;
					if (num % 100 > 0)
					{
						this.HandleImpact(gameData, skillSystem);
						return;
					}
				}
			}
		}
		if (this.@dynamic > 0)
		{
			this.HandleDynamic(gameData, skillSystem);
			return;
		}
		// Reached when no other case applied, so impact mass on any other kind of object is
		// discarded rather than kept for later ticks.
		this.lastImpact.mass = 0f;
	}

	public void HandleImpact(GameData gameData, SkillSystem skillSystem)
	{
		// Indexing astroFactories with originAstroId relies on the caller having already checked
		// the planet range, as TickSkillLogic does.
		PlanetFactory planetFactory = skillSystem.astroFactories[this.originAstroId];
		if (planetFactory != null && this.objectType == 4)
		{
			ref EnemyData ptr = ref planetFactory.enemyPool[this.objectId];
			// The id check skips a pool slot that now holds a different enemy.
			if (ptr.dynamic && ptr.id == this.objectId)
			{
				// The displacement scale is mass / 800. Mass 400 moves the enemy by half its
				// velocity this tick.
				float num = this.lastImpact.mass / 800f;
				Vector3 normalized = this.lastImpact.point.normalized;
				// Removes the velocity component along the impact point's direction from the
				// origin, leaving only the sideways part. The velocity is stored back, so later
				// ticks reuse the flattened vector.
				this.lastImpact.velocity -= normalized * Vector3.Dot(normalized, this.lastImpact.velocity);
				double num2 = ptr.pos.x;
				Vector3 velocity = this.lastImpact.velocity;
				ptr.pos.x = num2 + velocity.x * num;
				double num3 = ptr.pos.y;
				velocity = this.lastImpact.velocity;
				ptr.pos.y = num3 + velocity.y * num;
				double num4 = ptr.pos.z;
				velocity = this.lastImpact.velocity;
				ptr.pos.z = num4 + velocity.z * num;
				this.astroId = ptr.astroId;
				this.localPos.x = (float)ptr.pos.x;
				this.localPos.y = (float)ptr.pos.y;
				this.localPos.z = (float)ptr.pos.z;
			}
		}
		// Mass decays by 0.8 per call even when the enemy is gone, so mass 400 pushes for 500
		// ticks before clearing.
		this.lastImpact.mass -= 0.8f;
		if (this.lastImpact.mass <= 0f)
		{
			this.lastImpact.mass = 0f;
		}
	}

	public void HandleDynamic(GameData gameData, SkillSystem skillSystem) // CombatStat跟随物体移动
	{
		if (this.objectType == 4) // Enemy
		{
			if (this.originAstroId > 1000000) // 太空中
			{
				ref EnemyData ptr = ref skillSystem.sector.enemyPool[this.objectId];
				this.astroId = ptr.astroId;
				if (this.astroId == 0)
				{
					// An enemy with astroId 0 has absolute sector coordinates. They are converted
					// into the frame given by gameData.relativePos and relativeRot by subtracting
					// the position and inverse-rotating.
					ref VectorLF3 ptr2 = ref gameData.relativePos;
					ref Quaternion ptr3 = ref gameData.relativeRot;
					this.localPos.x = (float)(ptr.pos.x - ptr2.x);
					this.localPos.y = (float)(ptr.pos.y - ptr2.y);
					this.localPos.z = (float)(ptr.pos.z - ptr2.z);
					Maths.QInvRotate_ref(ref ptr3, ref this.localPos, ref this.localPos);
					return;
				}
				// Otherwise the pool position is copied as is, as coordinates local to that astro.
				this.localPos.x = (float)ptr.pos.x;
				this.localPos.y = (float)ptr.pos.y;
				this.localPos.z = (float)ptr.pos.z;
				return;
			}
			else
			{
				int num = this.originAstroId;
				if (num > 100)
				{
					num = this.originAstroId;
					if (num <= 204899)
					{
						num = this.originAstroId;
						if (num % 100 > 0) // Planets
						{
							PlanetFactory planetFactory = skillSystem.astroFactories[this.originAstroId];
							if (planetFactory != null)
							{
								ref EnemyData ptr4 = ref planetFactory.enemyPool[this.objectId];
								this.astroId = ptr4.astroId;
								this.localPos.x = (float)ptr4.pos.x;
								this.localPos.y = (float)ptr4.pos.y;
								this.localPos.z = (float)ptr4.pos.z;
								return;
							}
						}
					}
				}
			}
		}
		else if (this.objectType == 6) // Craft
		{
			int num = this.originAstroId;
			if (num > 100)
			{
				num = this.originAstroId;
				if (num <= 204899)
				{
					num = this.originAstroId;
					if (num % 100 > 0) // Planet
					{
						PlanetFactory planetFactory2 = skillSystem.astroFactories[this.originAstroId];
						if (planetFactory2 != null)
						{
							ref CraftData ptr5 = ref planetFactory2.craftPool[this.objectId];
							this.astroId = ptr5.astroId;
							this.localPos.x = (float)ptr5.pos.x;
							this.localPos.y = (float)ptr5.pos.y;
							this.localPos.z = (float)ptr5.pos.z;
							return;
						}
					}
				}
			}
			num = this.originAstroId;
			// Sector crafts are looked up here when the id is a multiple of 100 or above 1000000.
			// A planet-range id whose factory is null falls through without any update.
			if (num % 100 == 0 || num > 1000000) // Cosmic
			{
				ref CraftData ptr6 = ref skillSystem.sector.craftPool[this.objectId];
				this.astroId = ptr6.astroId;
				if (this.astroId == 0)
				{
					ref VectorLF3 ptr2 = ref gameData.relativePos;
					ref Quaternion ptr3 = ref gameData.relativeRot;
					this.localPos.x = (float)(ptr6.pos.x - ptr2.x);
					this.localPos.y = (float)(ptr6.pos.y - ptr2.y);
					this.localPos.z = (float)(ptr6.pos.z - ptr2.z);
					Maths.QInvRotate_ref(ref ptr3, ref this.localPos, ref this.localPos);
					return;
				}
				this.localPos.x = (float)ptr6.pos.x;
				this.localPos.y = (float)ptr6.pos.y;
				this.localPos.z = (float)ptr6.pos.z;
			}
		}
	}

	/// <summary>
	/// Clears the object's link to this record in the pool chosen by originAstroId and objectType,
	/// then releases the warning and the record. The hit points are not changed.
	/// </summary>
	public void HandleFullHp(GameData gameData, SkillSystem skillSystem)
	{
		if (this.originAstroId > 1000000)
		{
			if (this.objectType == 4)
			{
				skillSystem.sector.enemyPool[this.objectId].combatStatId = 0;
			}
			else if (this.objectType == 6)
			{
				skillSystem.sector.craftPool[this.objectId].combatStatId = 0;
			}
		}
		else if (this.originAstroId > 100 && this.originAstroId <= 204899 && this.originAstroId % 100 > 0)
		{
			PlanetFactory planetFactory = skillSystem.astroFactories[this.originAstroId];
			if (planetFactory != null)
			{
				if (this.objectType == 0)
				{
					planetFactory.entityPool[this.objectId].combatStatId = 0;
				}
				else if (this.objectType == 6)
				{
					planetFactory.craftPool[this.objectId].combatStatId = 0;
				}
				else if (this.objectType == 1)
				{
					planetFactory.vegePool[this.objectId].combatStatId = 0;
				}
				else if (this.objectType == 4)
				{
					planetFactory.enemyPool[this.objectId].combatStatId = 0;
				}
				else if (this.objectType == 2)
				{
					planetFactory.veinPool[this.objectId].combatStatId = 0;
				}
			}
		}
		else if (this.originAstroId % 100 == 0 && this.objectType == 6)
		{
			skillSystem.sector.craftPool[this.objectId].combatStatId = 0;
		}
		if (this.warningId > 0)
		{
			gameData.warningSystem.RemoveWarningData(this.warningId);
		}
		// The skill system is told about the removal before combatStats.Remove frees this id.
		skillSystem.OnRemovingSkillTarget(this.id, this.originAstroId, ETargetType.CombatStat);
		skillSystem.combatStats.Remove(this.id);
	}

	/// <summary>
	/// Handles the object's death: the kill is reported and counted, the object's back-link is
	/// cleared, and the object is handed to the matching kill routine. The final steps match
	/// HandleFullHp.
	/// </summary>
	public void HandleZeroHp(GameData gameData, SkillSystem skillSystem)
	{
		skillSystem.NotifyObjectKilled(this.lastCaster, this.objectType, this.originAstroId, this.objectId);
		KillStatistics killStatistics = skillSystem.killStatistics;
		// Mecha kill stats are credited only when the last hit came from the player.
		bool flag = this.lastCaster.type == ETargetType.Player;
		if (this.originAstroId > 1000000)
		{
			if (this.objectType == 4)
			{
				ref EnemyData ptr = ref skillSystem.sector.enemyPool[this.objectId];
				// An id of 0 or less means the slot is already empty, so no stats are counted and
				// nothing is killed twice.
				if (ptr.id > 0)
				{
					ptr.combatStatId = 0;
					// The star for the kill stat comes from the hive found by originAstroId.
					EnemyDFHiveSystem hiveByAstroId = gameData.spaceSector.GetHiveByAstroId(this.originAstroId);
					killStatistics.RegisterStarKillStat(hiveByAstroId.starData.id, ptr.modelIndex);
					if (flag)
					{
						killStatistics.RegisterMechaKillStat(ptr.modelIndex);
					}
					// This record is passed by reference, so the kill routine can read its state,
					// such as lastCaster and lastImpact.
					skillSystem.sector.KillEnemyFinal(this.objectId, ref this);
				}
			}
			else if (this.objectType == 6)
			{
				ref CraftData ptr2 = ref skillSystem.sector.craftPool[this.objectId];
				if (ptr2.id > 0)
				{
					ptr2.combatStatId = 0;
					// The star index is the craft's astroId / 100, so 1503 gives 15. Sector crafts
					// never credit mecha stats.
					killStatistics.RegisterStarKillStat(ptr2.astroId / 100, ptr2.modelIndex);
					skillSystem.sector.KillCraftFinal(this.objectId, ref this);
				}
			}
		}
		else if (this.originAstroId > 100 && this.originAstroId <= 204899 && this.originAstroId % 100 > 0)
		{
			PlanetFactory planetFactory = skillSystem.astroFactories[this.originAstroId];
			if (planetFactory != null)
			{
				if (this.objectType == 4)
				{
					ref EnemyData ptr3 = ref planetFactory.enemyPool[this.objectId];
					if (ptr3.id > 0)
					{
						ptr3.combatStatId = 0;
						killStatistics.RegisterFactoryKillStat(planetFactory.index, ptr3.modelIndex);
						if (flag)
						{
							killStatistics.RegisterMechaKillStat(ptr3.modelIndex);
						}
						planetFactory.KillEnemyFinally(gameData.mainPlayer, this.objectId, ref this);
					}
				}
				else if (this.objectType == 0)
				{
					ref EntityData ptr4 = ref planetFactory.entityPool[this.objectId];
					if (ptr4.id > 0)
					{
						ptr4.combatStatId = 0;
						killStatistics.RegisterFactoryKillStat(planetFactory.index, ptr4.modelIndex);
						if (flag)
						{
							killStatistics.RegisterMechaKillStat(ptr4.modelIndex);
						}
						planetFactory.KillEntityFinally(gameData.mainPlayer, this.objectId, ref this);
					}
				}
				else if (this.objectType == 6)
				{
					ref CraftData ptr5 = ref planetFactory.craftPool[this.objectId];
					if (ptr5.id > 0)
					{
						ptr5.combatStatId = 0;
						killStatistics.RegisterFactoryKillStat(planetFactory.index, ptr5.modelIndex);
						if (flag)
						{
							killStatistics.RegisterMechaKillStat(ptr5.modelIndex);
						}
						planetFactory.KillCraftFinally(this.objectId, ref this);
					}
				}
				else if (this.objectType == 1)
				{
					ref VegeData ptr6 = ref planetFactory.vegePool[this.objectId];
					if (ptr6.id > 0)
					{
						ptr6.combatStatId = 0;
						killStatistics.RegisterFactoryKillStat(planetFactory.index, ptr6.modelIndex);
						if (flag)
						{
							killStatistics.RegisterMechaKillStat(ptr6.modelIndex);
						}
						// Vegetation and veins are killed with a second argument of 0, and no
						// record is passed to them.
						planetFactory.KillVegeFinally(this.objectId, 0);
					}
				}
				else if (this.objectType == 2)
				{
					ref VeinData ptr7 = ref planetFactory.veinPool[this.objectId];
					if (ptr7.id > 0)
					{
						ptr7.combatStatId = 0;
						killStatistics.RegisterFactoryKillStat(planetFactory.index, ptr7.modelIndex);
						if (flag)
						{
							killStatistics.RegisterMechaKillStat(ptr7.modelIndex);
						}
						planetFactory.KillVeinFinally(this.objectId, 0);
					}
				}
			}
		}
		else if (this.originAstroId % 100 == 0 && this.objectType == 6)
		{
			ref CraftData ptr8 = ref skillSystem.sector.craftPool[this.objectId];
			if (ptr8.id > 0)
			{
				ptr8.combatStatId = 0;
				killStatistics.RegisterStarKillStat(ptr8.astroId / 100, ptr8.modelIndex);
				skillSystem.sector.KillCraftFinal(this.objectId, ref this);
			}
		}
		if (this.warningId > 0)
		{
			gameData.warningSystem.RemoveWarningData(this.warningId);
		}
		skillSystem.OnRemovingSkillTarget(this.id, this.originAstroId, ETargetType.CombatStat);
		skillSystem.combatStats.Remove(this.id);
	}

	/// <summary>
	/// Shared default value; it is all zeros.
	/// </summary>
	public static CombatStat empty;

	public int id;

	public int hp;

	public int hpMax;

	public int hpRecover;

	/// <summary>
	/// While this is nonzero, full hit points do not remove the record.
	/// </summary>
	public int hpIncoming;

	public int repairerCount;

	/// <summary>
	/// Selects the pool family. Values above 1000000 mean sector objects. Values from 101 to 204899
	/// that are not multiples of 100 mean planet factories. Multiples of 100 mean sector crafts.
	/// </summary>
	public int originAstroId;

	/// <summary>
	/// Reset by HandleDynamic and HandleImpact from the tracked object's own astroId. It is 0 for
	/// sector-absolute coordinates.
	/// </summary>
	public int astroId;

	public int objectType;

	public int objectId;

	public int warningId;

	/// <summary>
	/// Any value above 0 makes TickSkillLogic keep localPos synced to the object. It is serialized
	/// as one byte.
	/// </summary>
	public int dynamic;

	public Vector3 localPos;

	public float size;

	public SkillTarget lastCaster;

	public ImpactData lastImpact;

	public const int dataLen = 104;
}
