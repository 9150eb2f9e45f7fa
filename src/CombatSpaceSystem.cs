using System.IO;
using UnityEngine;

// The player's fleets in space and the fighter units they launch, run each tick against the
// space sector.
public class CombatSpaceSystem
{
	public SpaceSector sector;

	public DataPool<FleetComponent> fleets;

	public DataPool<UnitComponent> units;

	private CombatUpgradeData combatUpgradeData;

	public CombatSpaceSystem(SpaceSector _sector)
	{
		this.sector = _sector;
		this.fleets = new DataPool<FleetComponent>();
		this.fleets.Reset();
		this.units = new DataPool<UnitComponent>();
		this.units.Reset();
	}

	public void SetForNewGame()
	{
		this.fleets.Reset();
		this.units.Reset();
	}

	public void Free()
	{
		this.fleets.Free();
		this.units.Free();
	}

	// Each fleet checks its owner, picks the frame it flies in, launches its fighters and looks
	// for targets.
	public void GameTick(long time)
	{
		Mecha mecha = (this.sector.gameData.mainPlayer != null) ? this.sector.gameData.mainPlayer.mecha : null;
		this.sector.gameData.history.GetCombatUpgradeData(ref this.combatUpgradeData);
		FleetComponent[] buffer = this.fleets.buffer;
		CraftData[] craftPool = this.sector.craftPool;
		for (int i = 1; i < this.fleets.cursor; i++)
		{
			ref FleetComponent fleet = ref buffer[i];
			if (fleet.id != i)
			{
				continue;
			}
			ref CraftData craft = ref craftPool[fleet.craftId];
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
			if (!fleet.CheckOwnerExist(ref craft, null, mecha))
			{
				this.sector.RemoveCraftWithComponents(fleet.craftId);
				continue;
			}
			fleet.DetermineCraftAstroId(this.sector, ref craft);
			fleet.AssembleUnits_Space(ref craft, ref this.combatUpgradeData, pdesc, mecha, this.sector, time);
			fleet.SensorLogic_Space(ref craft, pdesc, this.sector, time);
		}
	}

	// Moves the fleets after every system has decided this tick.
	public void PostGameTick(long time)
	{
		Mecha mecha = (this.sector.gameData.mainPlayer != null) ? this.sector.gameData.mainPlayer.mecha : null;
		FleetComponent[] buffer = this.fleets.buffer;
		CraftData[] craftPool = this.sector.craftPool;
		for (int i = 1; i < this.fleets.cursor; i++)
		{
			ref FleetComponent fleet = ref buffer[i];
			if (fleet.id != i)
			{
				continue;
			}
			ref CraftData craft = ref craftPool[fleet.craftId];
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
			fleet.InternalUpdate_Space(ref craft, ref this.sector.craftAnimPool[fleet.craftId], pdesc, this.sector, mecha);
		}
		UnitComponent[] units = this.units.buffer;
		for (int i = 1; i < this.units.cursor; i++)
		{
			ref UnitComponent unit = ref units[i];
			if (unit.id == i)
			{
				this.UpdateUnit(ref unit, time, mecha);
			}
		}
	}

	// A fighter of the mecha's goes with its fleet: while the fleet is dispatched it closes in on
	// and shoots the enemy of the fleet's order, or else the nearest one its sensor reaches;
	// otherwise it keeps its place in the formation, and back there with the fleet recalled it
	// docks into its port again.
	private void UpdateUnit(ref UnitComponent unit, long time, Mecha mecha)
	{
		SpaceSector sector = this.sector;
		CraftData[] craftPool = sector.craftPool;
		ref CraftData craft = ref craftPool[unit.craftId];
		ref CraftData fleetCraft = ref craftPool[craft.owner];
		if (craft.owner <= 0 || fleetCraft.id != craft.owner || fleetCraft.fleetId == 0)
		{
			sector.RemoveCraftWithComponents(craft.id);
			return;
		}
		ref FleetComponent fleet = ref this.fleets.buffer[fleetCraft.fleetId];
		mecha.spaceCombatModule.moduleFleets[fleetCraft.port].fighters[craft.port].craftId = craft.id;
		PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
		EnemyData[] enemyPool = sector.enemyPool;
		VectorLF3 craftU;
		sector.TransformFromAstro_ref(craft.astroId, out craftU, ref craft.pos);
		if ((time + unit.id) % 10L == 0L)
		{
			this.SenseEnemy(ref unit, ref craftU, pdesc.unitSensorRange);
		}
		int enemyId = (fleet.target.type == ETargetType.Enemy && fleet.target.id > 0) ? fleet.target.id : unit.hatred.max.objectId;
		if (fleet.dispatch && enemyId > 0 && enemyPool[enemyId].id == enemyId && !enemyPool[enemyId].isInvincible)
		{
			unit.behavior = EUnitBehavior.Engage;
			ref EnemyData enemy = ref enemyPool[enemyId];
			VectorLF3 enemyU;
			sector.TransformFromAstro_ref(enemy.astroId, out enemyU, ref enemy.pos);
			VectorLF3 enemyPos;
			sector.InverseTransformToAstro_ref(craft.astroId, ref enemyU, out enemyPos);
			// It holds off at half its range.
			VectorLF3 away = craft.pos - enemyPos;
			float range = pdesc.unitAttackRange0;
			CombatGroundSystem.Fly(ref craft, enemyPos + away.normalized * (range * 0.5f), pdesc.unitMaxMovementSpeed, pdesc.unitMaxMovementAcceleration);
			if (away.sqrMagnitude <= (double)(range * range) && (time + unit.id) % pdesc.unitAttackInterval0 == 0L)
			{
				ref SpaceLaserOneShot laser = ref sector.skillSystem.spaceLaserOneShots.Add();
				laser.astroId = craft.astroId;
				laser.beginPosU = craftU;
				laser.endPosU = enemyU;
				laser.target.type = ETargetType.Enemy;
				laser.target.id = enemyId;
				laser.target.astroId = enemy.originAstroId;
				laser.caster.type = ETargetType.Craft;
				laser.caster.id = craft.id;
				laser.caster.astroId = craft.astroId;
				laser.damage = pdesc.unitAttackDamage0;
				laser.life = 15;
				laser.mask = ETargetTypeMask.Enemy;
			}
		}
		else
		{
			unit.behavior = EUnitBehavior.None;
			VectorLF3 port = default(VectorLF3);
			Quaternion rot = default(Quaternion);
			Vector3 vel = default(Vector3);
			fleet.GetUnitPort_Space(mecha, ref fleetCraft, ref craft, ref port, ref rot, ref vel, ref this.combatUpgradeData);
			// It flies to its port as seen from the fleet, which moves on with the player.
			craft.vel -= vel;
			CombatGroundSystem.Fly(ref craft, port, pdesc.unitMaxMovementSpeed, pdesc.unitMaxMovementAcceleration);
			craft.pos += vel / 60f;
			craft.vel += vel;
			// A fleet keeping pace with the player in space sways by metres, so it docks within 10.
			if (!fleet.dispatch && (craft.pos - port).sqrMagnitude < 100.0)
			{
				this.RemoveUnitCraft(craft.id, false);
			}
		}
	}

	// The unit hates the nearest Dark Fog enemy within its sensor range, in sector space.
	private void SenseEnemy(ref UnitComponent unit, ref VectorLF3 craftU, float sensorRange)
	{
		EnemyData[] enemyPool = this.sector.enemyPool;
		int nearest = 0;
		double nearestSqr = (double)(sensorRange * sensorRange);
		for (int i = 1; i < this.sector.enemyCursor; i++)
		{
			ref EnemyData enemy = ref enemyPool[i];
			if (enemy.id != i || enemy.isInvincible)
			{
				continue;
			}
			VectorLF3 enemyU;
			this.sector.TransformFromAstro_ref(enemy.astroId, out enemyU, ref enemy.pos);
			double sqr = (enemyU - craftU).sqrMagnitude;
			if (sqr < nearestSqr)
			{
				nearest = i;
				nearestSqr = sqr;
			}
		}
		unit.hatred.Reset();
		if (nearest > 0)
		{
			unit.hatred.HateTarget(ETargetType.Enemy, nearest, 200, EHatredOperation.Set);
		}
	}

	// A fighter craft leaves the mecha's fleet, docked in its port again or killed, which empties
	// the port; the fleet goes back once none of its fighters is out.
	public void RemoveUnitCraft(int craftId, bool killed)
	{
		ref CraftData craft = ref this.sector.craftPool[craftId];
		ref CraftData fleetCraft = ref this.sector.craftPool[craft.owner];
		ref FleetComponent fleet = ref this.fleets.buffer[fleetCraft.fleetId];
		CombatModuleComponent module = this.sector.gameData.mainPlayer.mecha.spaceCombatModule;
		int fleetIndex = fleetCraft.port;
		int port = craft.port;
		fleet.currentAssembleUnitsCount--;
		this.sector.RemoveCraftWithComponents(craftId);
		if (killed)
		{
			module.OnFighterKilled(fleetIndex, port);
		}
		module.NotifyFighterRemoved(fleetIndex, port, null);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		this.fleets.Export(w);
		this.units.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.fleets.Import(r);
		this.units.Import(r);
	}
}
