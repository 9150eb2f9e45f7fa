using System.IO;
using UnityEngine;

// A planet's own combat: the combat modules of its battle bases, the fleets they and the mecha
// launch on the ground and the fighter units of those fleets.
public class CombatGroundSystem
{
	public PlanetData planet;

	public PlanetFactory factory;

	public ObjectPool<CombatModuleComponent> combatModules;

	public DataPool<FleetComponent> fleets;

	public DataPool<UnitComponent> units;

	private CombatUpgradeData combatUpgradeData;

	public CombatGroundSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = _planet.factory;
		this.combatModules = new ObjectPool<CombatModuleComponent>();
		this.combatModules.Reset();
		this.fleets = new DataPool<FleetComponent>();
		this.fleets.Reset();
		this.units = new DataPool<UnitComponent>();
		this.units.Reset();
	}

	private PlanetFactory Factory
	{
		get
		{
			if (this.factory == null)
			{
				this.factory = this.planet.factory;
			}
			return this.factory;
		}
	}

	public void Free()
	{
		if (this.combatModules != null)
		{
			for (int i = 1; i < this.combatModules.cursor; i++)
			{
				if (this.combatModules.buffer[i] != null && this.combatModules.buffer[i].id == i)
				{
					this.combatModules.buffer[i].Free();
				}
			}
			this.combatModules.Free();
		}
		this.fleets.Free();
		this.units.Free();
		this.factory = null;
		this.planet = null;
	}

	public int NewCombatModuleComponent(int entityId, PrefabDesc desc)
	{
		GameData gameData = this.Factory.gameData;
		CombatModuleComponent combatModule = this.combatModules.Add();
		combatModule.entityId = entityId;
		combatModule.Init(gameData);
		combatModule.Setup(desc, gameData);
		return combatModule.id;
	}

	public void GameTick(long time, bool isActive)
	{
		PlanetFactory planetFactory = this.Factory;
		GameData gameData = planetFactory.gameData;
		Player player = gameData.mainPlayer;
		Mecha mecha = (player != null) ? player.mecha : null;
		gameData.history.GetCombatUpgradeData(ref this.combatUpgradeData);
		for (int i = 1; i < this.combatModules.cursor; i++)
		{
			CombatModuleComponent combatModule = this.combatModules.buffer[i];
			if (combatModule != null && combatModule.id == i)
			{
				combatModule.GameTick(time, planetFactory, player, ref this.combatUpgradeData);
			}
		}
		FleetComponent[] buffer = this.fleets.buffer;
		CraftData[] craftPool = planetFactory.craftPool;
		for (int i = 1; i < this.fleets.cursor; i++)
		{
			ref FleetComponent fleet = ref buffer[i];
			if (fleet.id != i)
			{
				continue;
			}
			ref CraftData craft = ref craftPool[fleet.craftId];
			PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[craft.modelIndex];
			if (!fleet.CheckOwnerExist(ref craft, planetFactory, mecha))
			{
				planetFactory.RemoveCraftWithComponents(fleet.craftId);
				continue;
			}
			fleet.AssembleUnits_Ground(ref craft, ref this.combatUpgradeData, pdesc, mecha, planetFactory, time);
			fleet.SensorLogic_Ground(ref craft, pdesc, planetFactory, time);
		}
	}

	// Moves the fleets after every system has decided this tick; they follow the mecha when it
	// is on this planet.
	public void PostGameTick(long time)
	{
		PlanetFactory planetFactory = this.Factory;
		Player player = planetFactory.gameData.mainPlayer;
		Mecha mecha = (player != null) ? player.mecha : null;
		Pose playerPose = default(Pose);
		if (player != null && player.planetData == this.planet)
		{
			playerPose.position = player.position;
			playerPose.rotation = player.transform.localRotation;
		}
		FleetComponent[] buffer = this.fleets.buffer;
		CraftData[] craftPool = planetFactory.craftPool;
		EnemyData[] enemyPool = planetFactory.enemyPool;
		float realRadius = this.planet.realRadius;
		for (int i = 1; i < this.fleets.cursor; i++)
		{
			ref FleetComponent fleet = ref buffer[i];
			if (fleet.id != i)
			{
				continue;
			}
			ref CraftData craft = ref craftPool[fleet.craftId];
			PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[craft.modelIndex];
			fleet.InternalUpdate_Ground(ref craft, ref playerPose, pdesc, enemyPool, mecha, realRadius, planetFactory);
			craft.hashAddress = planetFactory.hashSystemDynamic.UpdateObjectHashAddress(craft.hashAddress, craft.id, (Vector3)craft.pos, EObjectType.Craft);
		}
		UnitComponent[] units = this.units.buffer;
		for (int i = 1; i < this.units.cursor; i++)
		{
			ref UnitComponent unit = ref units[i];
			if (unit.id == i)
			{
				this.UpdateUnit(ref unit, time, mecha, planetFactory);
			}
		}
	}

	// A fighter goes with its fleet: while the fleet is dispatched against an enemy (its order's,
	// or the one it hates most) it closes in and shoots it; otherwise it keeps its place in the
	// formation, and back there with the fleet recalled it docks into its port again.
	private void UpdateUnit(ref UnitComponent unit, long time, Mecha mecha, PlanetFactory factory)
	{
		CraftData[] craftPool = factory.craftPool;
		ref CraftData craft = ref craftPool[unit.craftId];
		ref CraftData fleetCraft = ref craftPool[craft.owner];
		if (craft.owner <= 0 || fleetCraft.id != craft.owner || fleetCraft.fleetId == 0)
		{
			factory.RemoveCraftWithComponents(craft.id);
			return;
		}
		ref FleetComponent fleet = ref this.fleets.buffer[fleetCraft.fleetId];
		this.ModuleOf(ref fleet).moduleFleets[fleetCraft.port].fighters[craft.port].craftId = craft.id;
		PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[craft.modelIndex];
		EnemyData[] enemyPool = factory.enemyPool;
		int enemyId = (fleet.target.type == ETargetType.Enemy && fleet.target.id > 0) ? fleet.target.id : fleet.hatred.max.objectId;
		if (fleet.dispatch && enemyId > 0 && enemyPool[enemyId].id == enemyId && !enemyPool[enemyId].isInvincible)
		{
			unit.behavior = EUnitBehavior.Engage;
			ref EnemyData enemy = ref enemyPool[enemyId];
			// It holds off at half its range, above the enemy's side of the planet.
			VectorLF3 away = craft.pos - enemy.pos;
			float range = pdesc.unitAttackRange0;
			VectorLF3 post = enemy.pos + away.normalized * (range * 0.5f) + enemy.pos.normalized * (range * 0.25f);
			CombatGroundSystem.Fly(ref craft, post, pdesc.unitMaxMovementSpeed, pdesc.unitMaxMovementAcceleration);
			if (away.sqrMagnitude <= (double)(range * range) && (time + unit.id) % pdesc.unitAttackInterval0 == 0L)
			{
				ref LocalLaserOneShot laser = ref factory.skillSystem.localLaserOneShots.Add();
				laser.astroId = factory.planetId;
				laser.beginPos = craft.pos;
				laser.endPos = enemy.pos;
				laser.target.type = ETargetType.Enemy;
				laser.target.id = enemyId;
				laser.caster.type = ETargetType.Craft;
				laser.caster.id = craft.id;
				laser.damage = pdesc.unitAttackDamage0;
				laser.life = 10;
				laser.mask = ETargetTypeMask.Enemy;
			}
		}
		else
		{
			unit.behavior = EUnitBehavior.None;
			VectorLF3 port = default(VectorLF3);
			Quaternion rot = default(Quaternion);
			fleet.GetUnitPort_Ground(time, mecha, ref fleetCraft, ref craft, ref port, ref rot, factory, ref this.combatUpgradeData);
			CombatGroundSystem.Fly(ref craft, port, pdesc.unitMaxMovementSpeed, pdesc.unitMaxMovementAcceleration);
			if (!fleet.dispatch && (craft.pos - port).sqrMagnitude < 1.0)
			{
				this.RemoveUnitCraft(craft.id, false);
				return;
			}
		}
		craft.hashAddress = factory.hashSystemDynamic.UpdateObjectHashAddress(craft.hashAddress, craft.id, (Vector3)craft.pos, EObjectType.Craft);
	}

	// The combat module whose fleet it is: the mecha's, or its battle base's.
	private CombatModuleComponent ModuleOf(ref FleetComponent fleet)
	{
		PlanetFactory factory = this.Factory;
		return (fleet.owner == -1) ? factory.gameData.mainPlayer.mecha.groundCombatModule : this.combatModules.buffer[factory.entityPool[fleet.owner].combatModuleId];
	}

	// A fighter craft leaves its fleet, docked in its port again or killed, which empties the port;
	// the fleet goes back once none of its fighters is out.
	public void RemoveUnitCraft(int craftId, bool killed)
	{
		PlanetFactory factory = this.Factory;
		ref CraftData craft = ref factory.craftPool[craftId];
		ref CraftData fleetCraft = ref factory.craftPool[craft.owner];
		ref FleetComponent fleet = ref this.fleets.buffer[fleetCraft.fleetId];
		CombatModuleComponent module = this.ModuleOf(ref fleet);
		int fleetIndex = fleetCraft.port;
		int port = craft.port;
		fleet.currentAssembleUnitsCount--;
		factory.RemoveCraftWithComponents(craftId);
		if (killed)
		{
			module.OnFighterKilled(fleetIndex, port);
		}
		module.NotifyFighterRemoved(fleetIndex, port, factory);
	}

	// One tick of flight toward a point: the velocity turns toward it by at most one tick of
	// acceleration and at most at the speed from which it can still stop there.
	internal static void Fly(ref CraftData craft, VectorLF3 point, float maxSpeed, float maxAcceleration)
	{
		Vector3 delta = (Vector3)(point - craft.pos);
		float distance = delta.magnitude;
		float speed = Mathf.Min(maxSpeed, Mathf.Sqrt(2f * maxAcceleration * distance));
		Vector3 wanted = (distance > 0.001f) ? (delta * (speed / distance)) : Vector3.zero;
		craft.vel += Vector3.ClampMagnitude(wanted - craft.vel, maxAcceleration / 60f);
		craft.pos += craft.vel / 60f;
		if (craft.vel.sqrMagnitude > 0.01f)
		{
			craft.rot = Quaternion.LookRotation(craft.vel, (Vector3)craft.pos);
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		this.combatModules.Export(w);
		this.fleets.Export(w);
		this.units.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.combatModules.Import(r);
		this.fleets.Import(r);
		this.units.Import(r);
		GameData gameData = this.Factory.gameData;
		for (int i = 1; i < this.combatModules.cursor; i++)
		{
			if (this.combatModules.buffer[i] != null && this.combatModules.buffer[i].id == i)
			{
				this.combatModules.buffer[i].AfterImport(gameData);
			}
		}
	}
}
