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
