using System;
using System.IO;
using UnityEngine;

// The player's mecha: core energy and its reactor, movement figures, shield, hp, turrets and ammo,
// drones and fighter fleets, the replicator, the lab and the armor appearance.
public class Mecha
{
	// The space warper item.
	private const int kWarperItemId = 1210;

	public GameData gameData;

	public Player player;

	public double coreEnergyCap;

	public double coreEnergy;

	public int coreLevel;

	public int thrusterLevel;

	public double reactorPowerGen;

	public double reactorEnergy;

	public int reactorItemId;

	public int reactorItemInc;

	public double reactorPowerGenRatio = 1.0;

	public double energyConsumptionCoef = 1.0;

	public StorageComponent reactorStorage;

	public StorageComponent warpStorage;

	public bool autoReplenishFuel;

	public float walkPower;

	public double jumpEnergy;

	public double thrustPowerPerAcc;

	public float warpKeepingPowerPerSpeed;

	public float warpStartPowerPerSpeed;

	public double miningPower;

	public double instantBuildEnergy;

	public float walkSpeed;

	public float jumpSpeed;

	public float maxSailSpeed;

	public float maxWarpSpeed;

	public float miningSpeed;

	public float replicateSpeed;

	public float buildArea;

	/// <summary>
	/// One slot per energy use, indexed by the func argument of MarkEnergyChange, which must stay
	/// in 0..31. The code uses 1 for reactor output, 10 for the shield, 11 for the laser and 14 for
	/// ammo. GenerateEnergy clears the slots every tick.
	/// </summary>
	public double[] energyChanges = new double[32];

	// The net energy change of the tick so far, over every use.
	public double totalEnergyChange
	{
		get
		{
			double total = 0.0;
			for (int i = 0; i < this.energyChanges.Length; i++)
			{
				total += this.energyChanges[i];
			}
			return total;
		}
	}

	/// <summary>
	/// Grows by doubling and is emptied every tick in GenerateEnergy.
	/// </summary>
	public int[] chargerDevice = new int[16];

	public int chargerCount;

	public int hp;

	public int hpMax;

	public int hpMaxUpgrade;

	public long energyShieldCapacity;

	public long energyShieldEnergy;

	public long energyShieldEnergyRate;

	public float energyShieldRadius;

	public float energyShieldRadiusMultiplier = 1f;

	public bool energyShieldUnlocked;

	public bool energyShieldRechargeEnabled;

	public float energyShieldRechargeSpeed;

	public long energyShieldRechargeCurrent;

	public long energyShieldResistCurrent;

	public int energyShieldRecoverCD;

	public bool laserActive;

	public bool laserRecharging;

	public int laserEnergy;

	public int laserEnergyCapacity;

	public float laserLocalAttackRange;

	public float laserSpaceAttackRange;

	public int laserLocalDamage;

	public int laserSpaceDamage;

	public int laserLocalEnergyCost;

	public int laserSpaceEnergyCost;

	public int laserFireCD;

	public EnemyHatredTarget laserHatredTarget;

	public StorageComponent ammoStorage;

	public StorageComponent bombStorage;

	public StorageComponent fighterStorage;

	public int ammoSelectSlot;

	public int ammoItemId;

	public int ammoInc;

	public int ammoBulletCount;

	public int ammoDamage;

	public int ammoMuzzleIndex;

	public int ammoFireCD;

	public EnemyHatredTarget ammoHatredTarget;

	public bool autoReplenishAmmo;

	public bool autoReplenishHangar;

	public float bulletDamageScale;

	public float bulletLocalAttackRange;

	public float bulletSpaceAttackRange;

	public int bulletROF;

	public int bulletMuzzleCount;

	public int bulletMuzzleInterval;

	public int bulletRoundInterval;

	public float cannonDamageScale;

	public float cannonLocalAttackRange;

	public float cannonSpaceAttackRange;

	public int cannonROF;

	public int cannonMuzzleCount;

	public int cannonMuzzleInterval;

	public int cannonRoundInterval;

	public float plasmaDamageScale;

	public float plasmaLocalAttackRange;

	public float plasmaSpaceAttackRange;

	public int plasmaROF;

	public int plasmaMuzzleCount;

	public int plasmaMuzzleInterval;

	public int plasmaRoundInterval;

	public float missileDamageScale;

	public float missileLocalAttackRange;

	public float missileSpaceAttackRange;

	public int missileROF;

	public int missileMuzzleCount;

	public int missileMuzzleInterval;

	public int missileRoundInterval;

	public double reactorPowerForWeaponEnhanced;

	public Vector3 skillCastLeftL;

	public Vector3 skillCastRightL;

	public VectorLF3 skillCastLeftU;

	public VectorLF3 skillCastRightU;

	public VectorLF3 skillTargetUCenter;

	public ConstructionModuleComponent constructionModule;

	public CombatModuleComponent groundCombatModule;

	public CombatModuleComponent spaceCombatModule;

	public MechaForge forge;

	public MechaLab lab;

	public MechaAppearance appearance;

	public MechaAppearance diyAppearance;

	public ItemBundle diyItems;

	// The hp ceiling after armor, research upgrades and the global hp enhancement.
	public int hpMaxApplied => (int)((double)(this.hpMax + this.hpMaxUpgrade) * (1.0 + (double)this.gameData.history.globalHpEnhancement) + 0.5);

	// Armor consumption factor applied to every energy use.
	public double reactorPowerConsRatio => this.energyConsumptionCoef;

	/// <summary>
	/// ammoSelectSlot is 1-based: 0 or an out-of-range slot gives 0.
	/// </summary>
	public int selectedAmmoItemId => (this.ammoSelectSlot > 0 && this.ammoSelectSlot <= this.ammoStorage.size) ? this.ammoStorage.grids[this.ammoSelectSlot - 1].itemId : 0;

	public EAmmoType selectedAmmoType
	{
		get
		{
			ItemProto itemProto = LDB.items.Select(this.selectedAmmoItemId);
			return (itemProto == null) ? EAmmoType.None : itemProto.AmmoType;
		}
	}

	public ItemProto activeAmmoProto => LDB.items.Select(this.ammoItemId);

	public EAmmoType activeAmmoType
	{
		get
		{
			ItemProto itemProto = LDB.items.Select(this.ammoItemId);
			return (itemProto == null) ? EAmmoType.None : itemProto.AmmoType;
		}
	}

	// A switch is pending while the loaded ammo differs from the selected slot's ammo.
	public bool ammoChangeRequired => this.ammoSelectSlot > 0 && this.selectedAmmoItemId > 0 && this.selectedAmmoItemId != this.ammoItemId;

	/// <summary>
	/// Rounds to the nearest whole number: 1000 * 1.25 gives 1250.
	/// </summary>
	public int laserLocalActualDamage => (int)((float)this.laserLocalDamage * this.gameData.history.energyDamageScale + 0.5f);

	public int laserSpaceActualDamage => (int)((float)this.laserSpaceDamage * this.gameData.history.energyDamageScale + 0.5f);

	public void Init(GameData _gameData, Player _player)
	{
		this.gameData = _gameData;
		this.player = _player;
		// The slot counts here fix the storage sizes that Export and Import write and read.
		this.reactorStorage = new StorageComponent(4);
		this.warpStorage = new StorageComponent(1);
		this.ammoStorage = new StorageComponent(3);
		this.bombStorage = new StorageComponent(1);
		this.fighterStorage = new StorageComponent(5);
		this.reactorStorage.type = EStorageType.Fuel;
		this.ammoStorage.type = EStorageType.Ammo;
		this.bombStorage.type = EStorageType.Bomb;
		this.fighterStorage.type = EStorageType.Fighter;
		this.constructionModule = new ConstructionModuleComponent();
		this.groundCombatModule = new CombatModuleComponent();
		// Each combat module is initialised here and set up later in SetForNewGame, which needs
		// these objects to exist.
		this.groundCombatModule.Init(_gameData);
		this.spaceCombatModule = new CombatModuleComponent();
		this.spaceCombatModule.Init(_gameData);
		this.forge = new MechaForge();
		this.forge.Init(this);
		this.lab = new MechaLab();
		this.lab.Init(this);
		this.appearance = new MechaAppearance();
		this.appearance.Init();
		this.diyAppearance = new MechaAppearance();
		this.diyAppearance.Init();
		this.diyItems = new ItemBundle();
	}

	public void Free()
	{
		this.reactorStorage = null;
		this.warpStorage = null;
		this.ammoStorage = null;
		this.bombStorage = null;
		this.fighterStorage = null;
		if (this.constructionModule != null)
		{
			this.constructionModule.Free();
			this.constructionModule = null;
		}
		if (this.groundCombatModule != null)
		{
			this.groundCombatModule.Free();
			this.groundCombatModule = null;
		}
		if (this.spaceCombatModule != null)
		{
			this.spaceCombatModule.Free();
			this.spaceCombatModule = null;
		}
		this.forge = null;
		if (this.lab != null)
		{
			this.lab.Free();
			this.lab = null;
		}
		if (this.appearance != null)
		{
			this.appearance.Free();
			this.appearance = null;
		}
		if (this.diyAppearance != null)
		{
			this.diyAppearance.Free();
			this.diyAppearance = null;
		}
		if (this.diyItems != null)
		{
			this.diyItems.Free();
			this.diyItems = null;
		}
		this.gameData = null;
		this.player = null;
	}

	public void SetForNewGame()
	{
		ModeConfig cfg = Configs.freeMode;
		this.coreEnergyCap = cfg.mechaCoreEnergyCap;
		this.coreEnergy = this.coreEnergyCap;
		this.coreLevel = 0;
		this.thrusterLevel = 0;
		this.reactorPowerGen = 800000.0;
		this.reactorEnergy = 0.0;
		this.reactorItemId = 0;
		this.reactorItemInc = 0;
		this.reactorPowerGenRatio = 1.0;
		this.energyConsumptionCoef = 1.0;
		this.walkPower = 12000f;
		this.jumpEnergy = 300000.0;
		this.thrustPowerPerAcc = 18000.0;
		this.warpKeepingPowerPerSpeed = 2.5f;
		this.warpStartPowerPerSpeed = 5f;
		this.miningPower = 420000.0;
		this.instantBuildEnergy = 1000000.0;
		this.walkSpeed = cfg.mechaWalkSpeed;
		this.jumpSpeed = 32f;
		this.maxSailSpeed = 1000f;
		this.maxWarpSpeed = 480000f;
		this.miningSpeed = 1f;
		this.replicateSpeed = cfg.mechaReplicateSpeed;
		this.buildArea = cfg.mechaBuildArea;
		Array.Clear(this.energyChanges, 0, this.energyChanges.Length);
		this.chargerCount = 0;
		this.hpMax = 4000;
		this.hpMaxUpgrade = 0;
		// Must follow the hpMax and hpMaxUpgrade assignments, because hpMaxApplied reads both and
		// also gameData.history.
		this.hp = this.hpMaxApplied;
		this.energyShieldCapacity = 0L;
		this.energyShieldEnergy = 0L;
		this.energyShieldEnergyRate = 20000L;
		this.energyShieldRadius = 8f;
		this.energyShieldRadiusMultiplier = 1f;
		this.energyShieldUnlocked = false;
		this.energyShieldRechargeEnabled = true;
		this.energyShieldRechargeSpeed = 1f;
		this.energyShieldRecoverCD = 0;
		this.laserActive = true;
		this.laserRecharging = false;
		this.laserEnergyCapacity = 20000;
		this.laserEnergy = this.laserEnergyCapacity;
		this.laserLocalAttackRange = 50f;
		this.laserSpaceAttackRange = 3000f;
		this.laserLocalDamage = 1000;
		this.laserSpaceDamage = 1000;
		this.laserLocalEnergyCost = (int)cfg.mechaLocalLaserEnergyCost;
		this.laserSpaceEnergyCost = (int)cfg.mechaSpaceLaserEnergyCost;
		this.laserFireCD = 0;
		this.laserHatredTarget.SetNull();
		// Selects the first ammo slot, since the slot index is 1-based.
		this.ammoSelectSlot = 1;
		this.ammoItemId = 0;
		this.ammoInc = 0;
		this.ammoBulletCount = 0;
		this.ammoDamage = 0;
		this.ammoMuzzleIndex = 0;
		this.ammoFireCD = 0;
		this.ammoHatredTarget.SetNull();
		this.autoReplenishFuel = true;
		this.autoReplenishAmmo = true;
		this.autoReplenishHangar = true;
		this.bulletDamageScale = 1f;
		this.bulletLocalAttackRange = 50f;
		this.bulletSpaceAttackRange = 3000f;
		this.bulletROF = 1;
		this.bulletMuzzleCount = 2;
		this.bulletMuzzleInterval = 5;
		this.bulletRoundInterval = 10;
		this.cannonDamageScale = 1f;
		this.cannonLocalAttackRange = 60f;
		this.cannonSpaceAttackRange = 3500f;
		this.cannonROF = 1;
		this.cannonMuzzleCount = 2;
		this.cannonMuzzleInterval = 20;
		this.cannonRoundInterval = 60;
		this.plasmaDamageScale = 1f;
		this.plasmaLocalAttackRange = 60f;
		this.plasmaSpaceAttackRange = 4000f;
		this.plasmaROF = 1;
		this.plasmaMuzzleCount = 2;
		this.plasmaMuzzleInterval = 15;
		this.plasmaRoundInterval = 45;
		this.missileDamageScale = 1f;
		this.missileLocalAttackRange = 80f;
		this.missileSpaceAttackRange = 6000f;
		this.missileROF = 1;
		this.missileMuzzleCount = 2;
		this.missileMuzzleInterval = 30;
		this.missileRoundInterval = 120;
		this.reactorPowerForWeaponEnhanced = 0.0;
		this.constructionModule.Setup(cfg);
		this.groundCombatModule.Setup(Mecha.GroundFleetProtoId(), this.gameData);
		this.spaceCombatModule.Setup(FleetProto.kMechaFleetSpaceIds[0], this.gameData);
		this.appearance.ResetAppearance();
		this.diyAppearance.ResetAppearance();
		this.diyItems.Clear();
		this.lab.itemPoints.Clear();
	}

	// The first fleet kind that does not fly in space is the mecha's ground fleet.
	private static int GroundFleetProtoId()
	{
		FleetProto[] dataArray = LDB.fleets.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (!dataArray[i].IsSpace)
			{
				return dataArray[i].ID;
			}
		}
		// Returns 0 when every fleet kind flies in space.
		return 0;
	}

	public void CheckCombatModuleDataIsValidPatch()
	{
		// A module whose fleet array is missing or not 8 long is initialised again and set up as
		// for a new game.
		if (this.groundCombatModule.moduleFleets == null || this.groundCombatModule.moduleFleets.Length != 8)
		{
			this.groundCombatModule.Init(this.gameData);
			this.groundCombatModule.Setup(Mecha.GroundFleetProtoId(), this.gameData);
		}
		if (this.spaceCombatModule.moduleFleets == null || this.spaceCombatModule.moduleFleets.Length != 8)
		{
			this.spaceCombatModule.Init(this.gameData);
			this.spaceCombatModule.Setup(FleetProto.kMechaFleetSpaceIds[0], this.gameData);
		}
	}

	public void MarkEnergyChange(int func, double change)
	{
		// func indexes energyChanges directly, so a value outside 0..31 throws.
		this.energyChanges[func] += change;
	}

	public void AddChargerDevice(int entityId)
	{
		// Duplicates are ignored by a linear scan.
		for (int i = 0; i < this.chargerCount; i++)
		{
			if (this.chargerDevice[i] == entityId)
			{
				return;
			}
		}
		if (this.chargerCount == this.chargerDevice.Length)
		{
			Array.Resize(ref this.chargerDevice, this.chargerDevice.Length * 2);
		}
		this.chargerDevice[this.chargerCount++] = entityId;
	}

	// Starts the tick's energy accounting, then burns reactor fuel into the core for dt seconds;
	// new fuel is taken from the reactor storage when the burning item runs out.
	public void GenerateEnergy(double dt)
	{
		// Clearing comes before the alive check, so a dead mecha reports no energy changes for the
		// tick.
		Array.Clear(this.energyChanges, 0, this.energyChanges.Length);
		this.chargerCount = 0;
		if (!this.player.isAlive)
		{
			return;
		}
		// The sandbox's infinite energy (the mecha window's switch) keeps the core full without fuel.
		if (GameMain.sandboxToolsEnabled && this.gameData.history.HasFeatureKey(1100000))
		{
			this.coreEnergy = this.coreEnergyCap;
			return;
		}
		// Output is capped by the room left in the core. At 800000 W and dt = 1/60, one tick gives
		// at most 13333.3.
		double need = this.coreEnergyCap - this.coreEnergy;
		double gen = this.reactorPowerGen * dt;
		if (gen > need)
		{
			gen = need;
		}
		if (gen <= 0.0)
		{
			return;
		}
		// At most one fuel item is burned per call: it comes from the first slot holding fuel, and
		// only when the stored reactor energy cannot cover this tick.
		if (this.reactorEnergy < gen)
		{
			for (int i = 0; i < this.reactorStorage.size; i++)
			{
				int itemId = this.reactorStorage.grids[i].itemId;
				if (itemId <= 0)
				{
					continue;
				}
				ItemProto itemProto = LDB.items.Select(itemId);
				if (itemProto == null || itemProto.HeatValue <= 0L)
				{
					continue;
				}
				int count = 1;
				int inc;
				this.reactorStorage.TakeItemFromGrid(i, ref itemId, ref count, out inc);
				if (count <= 0)
				{
					continue;
				}
				this.reactorItemId = itemId;
				this.reactorItemInc = inc;
				// Only productive fuels use their inc bonus; others read incTable[0]. A table
				// value of 250 gives a ratio of 1.25.
				this.reactorPowerGenRatio = 1.0 + (double)Cargo.incTable[itemProto.Productive ? inc : 0] * 0.001;
				this.reactorEnergy += (double)itemProto.HeatValue * this.reactorPowerGenRatio;
				this.AddConsumptionStat(itemId, 1, this.player.nearestFactory);
				break;
			}
		}
		// A single fresh item may still fall short; the core then gets only what the reactor
		// holds.
		if (this.reactorEnergy < gen)
		{
			gen = this.reactorEnergy;
		}
		// An empty reactor resets what is burning so that the next call starts from fresh fuel.
		if (gen <= 0.0)
		{
			this.reactorItemId = 0;
			this.reactorItemInc = 0;
			this.reactorEnergy = 0.0;
			this.reactorPowerGenRatio = 1.0;
			return;
		}
		this.reactorEnergy -= gen;
		this.coreEnergy += gen;
		this.MarkEnergyChange(1, gen);
	}

	// Tells how much of the asked energy the core can give now (ratio 0..1), without taking it.
	public void QueryEnergy(double energy, out double consumption, out float ratio)
	{
		// With 300 in the core and 1000 asked, consumption is 300 and the ratio 0.3. A request of
		// 0 or less passes through unchanged.
		if (energy <= 0.0 || this.coreEnergy >= energy)
		{
			consumption = energy;
			ratio = 1f;
			return;
		}
		// A negative core counts as empty.
		consumption = (this.coreEnergy > 0.0) ? this.coreEnergy : 0.0;
		ratio = (float)(consumption / energy);
	}

	// Takes the energy from the core as far as it goes; returns the part supplied (0..1).
	public float UseEnergy(double energy)
	{
		double consumption;
		float ratio;
		this.QueryEnergy(energy, out consumption, out ratio);
		// A negative request passes through QueryEnergy unchanged, so it adds to the core.
		this.coreEnergy -= consumption;
		return ratio;
	}

	public bool EnergyIsLow()
	{
		// Below 10% of the cap; EnergyNearEmpty below uses 1%.
		return this.coreEnergy < this.coreEnergyCap * 0.1;
	}

	public bool EnergyNearEmpty()
	{
		return this.coreEnergy < this.coreEnergyCap * 0.01;
	}

	public bool CheckEjectConstructionDroneCondition()
	{
		return this.player.isAlive && this.coreEnergy > Configs.freeMode.droneEjectEnergy && !this.EnergyNearEmpty();
	}

	public bool CheckLaunchFleetCondition(bool isSpace)
	{
		if (!this.player.isAlive || this.EnergyIsLow())
		{
			return false;
		}
		// Ground fleets need a planet with a factory under the mecha.
		return isSpace || (this.player.planetData != null && this.player.factory != null);
	}

	// Spends one space warper, from the warper slot first and then from the package.
	public bool UseWarper()
	{
		// The warper slot has a single grid, index 0.
		int itemId = this.warpStorage.grids[0].itemId;
		int count = 1;
		int inc;
		if (itemId > 0)
		{
			this.warpStorage.TakeItemFromGrid(0, ref itemId, ref count, out inc);
			if (count > 0)
			{
				this.AddConsumptionStat(itemId, 1, this.player.nearestFactory);
				return true;
			}
		}
		// The package is searched only for the warper item, whatever the slot held.
		itemId = Mecha.kWarperItemId;
		count = 1;
		// On return, count holds the number actually taken.
		this.player.package.TakeTailItems(ref itemId, ref count, out inc, false);
		if (count > 0)
		{
			this.AddConsumptionStat(itemId, 1, this.player.nearestFactory);
			return true;
		}
		return false;
	}

	public void AddProductionStat(int itemId, int count, PlanetFactory factory)
	{
		if (factory != null)
		{
			// factory.index picks the planet's stat pool; with no factory nothing is recorded.
			this.gameData.statistics.production.factoryStatPool[factory.index].AddProductionToTotalArray(itemId, count);
		}
	}

	public void AddConsumptionStat(int itemId, int count, PlanetFactory factory)
	{
		if (factory != null)
		{
			this.gameData.statistics.production.factoryStatPool[factory.index].AddConsumptionToTotalArray(itemId, count);
		}
	}

	public void LoadAmmo(bool isEquip)
	{
		// When equipping, a turret with bullets left keeps them.
		if (isEquip && this.ammoBulletCount > 0)
		{
			return;
		}
		int slot = this.ammoSelectSlot - 1;
		if (slot < 0 || slot >= this.ammoStorage.size)
		{
			return;
		}
		int itemId = this.ammoStorage.grids[slot].itemId;
		ItemProto itemProto = LDB.items.Select(itemId);
		if (itemProto == null || itemProto.AmmoType == EAmmoType.None)
		{
			return;
		}
		int count = 1;
		int inc;
		this.ammoStorage.TakeItemFromGrid(slot, ref itemId, ref count, out inc);
		if (count <= 0)
		{
			return;
		}
		this.ammoItemId = itemId;
		this.ammoInc = inc;
		// With HpMax 40 and a table value of 250: 40 + (int)(10 + 0.1) = 50. The + 0.1 keeps float
		// error from losing a bullet.
		this.ammoBulletCount = itemProto.HpMax + (int)((double)itemProto.HpMax * (double)Cargo.incTable[inc] * 0.001 + 0.1);
		float scale;
		switch (itemProto.AmmoType)
		{
		case EAmmoType.Bullet:
			scale = this.bulletDamageScale;
			break;
		case EAmmoType.Cannon:
			scale = this.cannonDamageScale;
			break;
		case EAmmoType.Plasma:
			scale = this.plasmaDamageScale;
			break;
		case EAmmoType.Missile:
			scale = this.missileDamageScale;
			break;
		default:
			scale = 1f;
			break;
		}
		// Damage scale depends on ammo type and rounds to the nearest whole number.
		this.ammoDamage = (int)((float)itemProto.Ability * scale + 0.5f);
		this.ammoMuzzleIndex = 0;
		this.AddConsumptionStat(itemId, 1, this.player.nearestFactory);
	}

	// Counts down the turret's fire delay; when ready, calls the fire procedure and sets the delay
	// of the next muzzle or, after the last muzzle, of the next round.
	public void TickAmmoFireCondition(Func<SkillTarget> fireProcedure)
	{
		if (this.ammoFireCD > 0)
		{
			this.ammoFireCD--;
			return;
		}
		int rof;
		int muzzleCount;
		int muzzleInterval;
		int roundInterval;
		double energyCost;
		switch (this.activeAmmoType)
		{
		case EAmmoType.Cannon:
			rof = this.cannonROF;
			muzzleCount = this.cannonMuzzleCount;
			muzzleInterval = this.cannonMuzzleInterval;
			roundInterval = this.cannonRoundInterval;
			energyCost = Configs.freeMode.mechaCannonEnergyCost;
			break;
		case EAmmoType.Plasma:
			rof = this.plasmaROF;
			muzzleCount = this.plasmaMuzzleCount;
			muzzleInterval = this.plasmaMuzzleInterval;
			roundInterval = this.plasmaRoundInterval;
			energyCost = Configs.freeMode.mechaPlasmaEnergyCost;
			break;
		case EAmmoType.Missile:
			rof = this.missileROF;
			muzzleCount = this.missileMuzzleCount;
			muzzleInterval = this.missileMuzzleInterval;
			roundInterval = this.missileRoundInterval;
			energyCost = Configs.freeMode.mechaMissileEnergyCost;
			break;
		default:
			rof = this.bulletROF;
			muzzleCount = this.bulletMuzzleCount;
			muzzleInterval = this.bulletMuzzleInterval;
			roundInterval = this.bulletRoundInterval;
			energyCost = Configs.freeMode.mechaBulletEnergyCost;
			break;
		}
		int shots = 0;
		// Fires up to rof shots and stops at the first call that finds no target (id 0 or less).
		for (int i = 0; i < rof; i++)
		{
			if (fireProcedure().id <= 0)
			{
				break;
			}
			shots++;
		}
		// With nothing fired, no energy is spent and the muzzle and delay stay as they were, so
		// the turret tries again next tick.
		if (shots == 0)
		{
			return;
		}
		// Energy is charged per shot fired and scaled by the armor consumption factor.
		double energy = energyCost * (double)shots * this.reactorPowerConsRatio;
		this.MarkEnergyChange(14, -energy);
		this.UseEnergy(energy);
		this.ammoMuzzleIndex++;
		if (this.ammoMuzzleIndex >= muzzleCount)
		{
			this.ammoMuzzleIndex = 0;
			// The last muzzle waits out the rest of the round. For bullets (2 muzzles, 5 and 10
			// ticks) that is 10 - 5 = 5; for cannons (20 and 60) it is 60 - 20 = 40.
			this.ammoFireCD = roundInterval - muzzleInterval * (muzzleCount - 1);
		}
		else
		{
			this.ammoFireCD = muzzleInterval;
		}
		// At least one tick always passes between shots, even when the intervals give 0 or less.
		if (this.ammoFireCD < 1)
		{
			this.ammoFireCD = 1;
		}
	}

	public void TickLaserFireCondition(Func<SkillTarget> fireProcedure)
	{
		if (!this.laserActive)
		{
			return;
		}
		if (this.laserFireCD > 0)
		{
			this.laserFireCD--;
			return;
		}
		if (this.laserRecharging)
		{
			return;
		}
		if (fireProcedure().id > 0)
		{
			// A successful shot blocks the laser for 10 ticks; a miss retries on the next tick.
			this.laserFireCD = 10;
		}
	}

	// Takes one shot's worth from the laser charge; an empty charge starts the recharge.
	public bool TestLaserTurretEnergy(bool isLocal)
	{
		int cost = isLocal ? this.laserLocalEnergyCost : this.laserSpaceEnergyCost;
		// Once recharging, the laser refuses to fire until GameTick refills it to full.
		if (this.laserRecharging || this.laserEnergy < cost)
		{
			this.laserRecharging = true;
			return false;
		}
		this.laserEnergy -= cost;
		// Recharge starts as soon as the charge left cannot pay for one more shot.
		if (this.laserEnergy < cost)
		{
			this.laserRecharging = true;
		}
		return true;
	}

	public void HateLaserTarget(int astroId, int enemyId, int value, int maxValue, float switchRatio)
	{
		Mecha.HateTarget(ref this.laserHatredTarget, astroId, enemyId, value, maxValue, switchRatio);
	}

	public void HateAmmoTarget(int astroId, int enemyId, int value, int maxValue, float switchRatio)
	{
		Mecha.HateTarget(ref this.ammoHatredTarget, astroId, enemyId, value, maxValue, switchRatio);
	}

	// The same target gains hatred; another target takes the lock only when its hatred beats the
	// held hatred scaled by switchRatio.
	private static void HateTarget(ref EnemyHatredTarget hatred, int astroId, int enemyId, int value, int maxValue, float switchRatio)
	{
		if (hatred.astroId == astroId && hatred.id == enemyId)
		{
			hatred.HateTarget(value, maxValue, EHatredOperation.Add);
			return;
		}
		// With 1000 hatred held and a switchRatio of 1.5, a new target needs more than 1500.
		if (hatred.isNull || (float)value > (float)hatred.value * switchRatio)
		{
			hatred.HateTarget(astroId, enemyId, value, maxValue, EHatredOperation.Set);
		}
	}

	public void GameTick(long time, float dt)
	{
		if (!this.player.isAlive)
		{
			return;
		}
		this.UpdateSkillPositions();
		if (this.laserRecharging || this.laserEnergy < this.laserEnergyCapacity)
		{
			// Adds capacity / 300 per tick, at least 1. With 20000 that is 66 per tick, or about
			// 303 ticks from empty.
			int need = this.laserEnergyCapacity - this.laserEnergy;
			int step = Math.Max(1, this.laserEnergyCapacity / 300);
			if (step > need)
			{
				step = need;
			}
			double energy = (double)step * this.reactorPowerConsRatio;
			// The core must hold strictly more than the cost; otherwise nothing is charged that
			// tick.
			if (step > 0 && this.coreEnergy > energy)
			{
				this.coreEnergy -= energy;
				this.MarkEnergyChange(11, -energy);
				this.laserEnergy += step;
			}
			if (this.laserEnergy >= this.laserEnergyCapacity)
			{
				this.laserEnergy = this.laserEnergyCapacity;
				this.laserRecharging = false;
			}
		}
		if (this.energyShieldRecoverCD > 0)
		{
			this.energyShieldRecoverCD--;
			// While the recover delay runs, the shield does not recharge.
			this.energyShieldRechargeCurrent = 0L;
		}
		else if (this.energyShieldUnlocked && this.energyShieldRechargeEnabled && this.energyShieldEnergy < this.energyShieldCapacity)
		{
			// With a capacity of 600000 and speed 1, one tick adds 1001. The + 1 keeps small
			// capacities moving.
			long step = (long)(this.energyShieldRechargeSpeed * (float)this.energyShieldCapacity / 600f) + 1L;
			if (step > this.energyShieldCapacity - this.energyShieldEnergy)
			{
				step = this.energyShieldCapacity - this.energyShieldEnergy;
			}
			double energy = (double)step * this.reactorPowerConsRatio;
			if (this.coreEnergy > energy)
			{
				this.coreEnergy -= energy;
				this.MarkEnergyChange(10, -energy);
				this.energyShieldEnergy += step;
				this.energyShieldRechargeCurrent = step;
			}
			else
			{
				this.energyShieldRechargeCurrent = 0L;
			}
		}
		else
		{
			this.energyShieldRechargeCurrent = 0L;
		}
		// These clamps run after all of this tick's changes, including changes made outside this
		// method.
		if (this.energyShieldEnergy > this.energyShieldCapacity)
		{
			this.energyShieldEnergy = this.energyShieldCapacity;
		}
		if (this.coreEnergy < 0.0)
		{
			this.coreEnergy = 0.0;
		}
		if (this.coreEnergy > this.coreEnergyCap)
		{
			this.coreEnergy = this.coreEnergyCap;
		}
		if (this.hp > this.hpMaxApplied)
		{
			this.hp = this.hpMaxApplied;
		}
		// Replenishing runs once every 60 ticks, not on every tick.
		if (time % 60L == 0L)
		{
			if (this.autoReplenishFuel)
			{
				this.ReplenishFromPackage(this.reactorStorage);
			}
			if (this.autoReplenishAmmo)
			{
				this.ReplenishFromPackage(this.ammoStorage);
			}
			if (this.autoReplenishHangar)
			{
				this.ReplenishFromPackage(this.fighterStorage);
			}
			// The fleets take the fighters they lack from the hangar.
			if (this.groundCombatModule.autoReplenishFleet)
			{
				this.groundCombatModule.AutoReplenishAllFleets(this.fighterStorage);
			}
			if (this.spaceCombatModule.autoReplenishFleet)
			{
				this.spaceCombatModule.AutoReplenishAllFleets(this.fighterStorage);
			}
		}
		this.lab.GameTick(time, dt);
		PlanetFactory factory = this.player.factory;
		if (factory != null)
		{
			this.constructionModule.GameTick(time, factory, this.player);
		}
		// The space module ticks even when the player has no factory; the ground module needs one.
		if (this.gameData.gameDesc.isCombatMode)
		{
			CombatUpgradeData combatUpgradeData = default(CombatUpgradeData);
			this.gameData.history.GetCombatUpgradeData(ref combatUpgradeData);
			if (factory != null)
			{
				this.groundCombatModule.GameTick(time, factory, this.player, ref combatUpgradeData);
			}
			this.spaceCombatModule.GameTick(time, factory, this.player, ref combatUpgradeData);
		}
	}

	// Tops up every slot that holds something with more of the same item from the package.
	private void ReplenishFromPackage(StorageComponent storage)
	{
		StorageComponent package = this.player.package;
		if (package == null)
		{
			return;
		}
		for (int i = 0; i < storage.size; i++)
		{
			int itemId = storage.grids[i].itemId;
			// Only slots that already hold an item are topped up; empty slots stay empty.
			int want = storage.grids[i].stackSize - storage.grids[i].count;
			if (itemId <= 0 || want <= 0)
			{
				continue;
			}
			int count = want;
			int inc;
			package.TakeTailItems(ref itemId, ref count, out inc, false);
			if (count > 0)
			{
				int remainInc;
				int added = storage.AddItem(itemId, count, i, 1, inc, out remainInc);
				// Whatever the slot could not take goes back to the package.
				if (added < count)
				{
					package.AddItemStacked(itemId, count - added, remainInc, out remainInc);
				}
			}
		}
	}

	// The turrets sit on the mecha's shoulders; the cast points follow the player's position.
	private void UpdateSkillPositions()
	{
		Vector3 position = this.player.position;
		// On a planet the planet centre is the origin, so the normalized position points up.
		Vector3 up = position.normalized;
		Vector3 right = this.player.transform.right;
		// The shoulders sit 2.5 above the player and 0.8 to each side.
		this.skillCastLeftL = position + up * 2.5f - right * 0.8f;
		this.skillCastRightL = position + up * 2.5f + right * 0.8f;
		VectorLF3 uPosition = this.player.uPosition;
		Quaternion uRotation = this.player.uRotation;
		this.skillCastLeftU = uPosition + (VectorLF3)(uRotation * new Vector3(-0.8f, 2.5f, 0f));
		this.skillCastRightU = uPosition + (VectorLF3)(uRotation * new Vector3(0.8f, 2.5f, 0f));
		this.skillTargetUCenter = uPosition + (VectorLF3)(uRotation * new Vector3(0f, 1.5f, 0f));
	}

	// The mecha itself is drawn by its armor model; the mecha has nothing of its own to draw.
	public void OnDraw()
	{
	}

	public void Kill()
	{
		this.hp = 0;
		this.energyShieldEnergy = 0L;
		this.laserHatredTarget.SetNull();
		this.ammoHatredTarget.SetNull();
		this.groundCombatModule.RecycleAllFleets();
		this.spaceCombatModule.RecycleAllFleets();
	}

	// Before redeploying, the fleets are dropped and what the mecha held is emptied.
	public void PrepareRedeploy()
	{
		this.groundCombatModule.RemoveAllFleetsDirectly();
		this.spaceCombatModule.RemoveAllFleetsDirectly();
		this.reactorEnergy = 0.0;
		this.reactorItemId = 0;
		this.reactorItemInc = 0;
		this.ammoItemId = 0;
		this.ammoInc = 0;
		this.ammoBulletCount = 0;
	}

	public void Respawn()
	{
		// Respawning leaves the shield empty but fills the laser and the core.
		this.hp = this.hpMaxApplied;
		this.coreEnergy = this.coreEnergyCap;
		this.energyShieldEnergy = 0L;
		this.energyShieldRecoverCD = 0;
		this.laserEnergy = this.laserEnergyCapacity;
		this.laserRecharging = false;
	}

	public void Export(BinaryWriter w)
	{
		// The leading byte is a format marker that Import reads and ignores; every field must be
		// written in the same order that Import reads it.
		w.Write((byte)0);
		w.Write(this.coreEnergyCap);
		w.Write(this.coreEnergy);
		w.Write(this.coreLevel);
		w.Write(this.thrusterLevel);
		w.Write(this.reactorPowerGen);
		w.Write(this.reactorEnergy);
		w.Write(this.reactorItemId);
		w.Write(this.reactorItemInc);
		w.Write(this.reactorPowerGenRatio);
		w.Write(this.energyConsumptionCoef);
		this.reactorStorage.Export(w);
		this.warpStorage.Export(w);
		w.Write(this.autoReplenishFuel);
		w.Write(this.walkPower);
		w.Write(this.jumpEnergy);
		w.Write(this.thrustPowerPerAcc);
		w.Write(this.warpKeepingPowerPerSpeed);
		w.Write(this.warpStartPowerPerSpeed);
		w.Write(this.miningPower);
		w.Write(this.instantBuildEnergy);
		w.Write(this.walkSpeed);
		w.Write(this.jumpSpeed);
		w.Write(this.maxSailSpeed);
		w.Write(this.maxWarpSpeed);
		w.Write(this.miningSpeed);
		w.Write(this.replicateSpeed);
		w.Write(this.buildArea);
		w.Write(this.hp);
		w.Write(this.hpMax);
		w.Write(this.hpMaxUpgrade);
		w.Write(this.energyShieldCapacity);
		w.Write(this.energyShieldEnergy);
		w.Write(this.energyShieldEnergyRate);
		w.Write(this.energyShieldRadius);
		w.Write(this.energyShieldRadiusMultiplier);
		w.Write(this.energyShieldUnlocked);
		w.Write(this.energyShieldRechargeEnabled);
		w.Write(this.energyShieldRechargeSpeed);
		w.Write(this.energyShieldRecoverCD);
		w.Write(this.laserActive);
		w.Write(this.laserRecharging);
		w.Write(this.laserEnergy);
		w.Write(this.laserEnergyCapacity);
		w.Write(this.laserLocalAttackRange);
		w.Write(this.laserSpaceAttackRange);
		w.Write(this.laserLocalDamage);
		w.Write(this.laserSpaceDamage);
		w.Write(this.laserLocalEnergyCost);
		w.Write(this.laserSpaceEnergyCost);
		w.Write(this.laserFireCD);
		this.laserHatredTarget.Export(w);
		this.ammoStorage.Export(w);
		this.bombStorage.Export(w);
		this.fighterStorage.Export(w);
		w.Write(this.ammoSelectSlot);
		w.Write(this.ammoItemId);
		w.Write(this.ammoInc);
		w.Write(this.ammoBulletCount);
		w.Write(this.ammoDamage);
		w.Write(this.ammoMuzzleIndex);
		w.Write(this.ammoFireCD);
		this.ammoHatredTarget.Export(w);
		w.Write(this.autoReplenishAmmo);
		w.Write(this.autoReplenishHangar);
		w.Write(this.bulletDamageScale);
		w.Write(this.bulletLocalAttackRange);
		w.Write(this.bulletSpaceAttackRange);
		w.Write(this.bulletROF);
		w.Write(this.bulletMuzzleCount);
		w.Write(this.bulletMuzzleInterval);
		w.Write(this.bulletRoundInterval);
		w.Write(this.cannonDamageScale);
		w.Write(this.cannonLocalAttackRange);
		w.Write(this.cannonSpaceAttackRange);
		w.Write(this.cannonROF);
		w.Write(this.cannonMuzzleCount);
		w.Write(this.cannonMuzzleInterval);
		w.Write(this.cannonRoundInterval);
		w.Write(this.plasmaDamageScale);
		w.Write(this.plasmaLocalAttackRange);
		w.Write(this.plasmaSpaceAttackRange);
		w.Write(this.plasmaROF);
		w.Write(this.plasmaMuzzleCount);
		w.Write(this.plasmaMuzzleInterval);
		w.Write(this.plasmaRoundInterval);
		w.Write(this.missileDamageScale);
		w.Write(this.missileLocalAttackRange);
		w.Write(this.missileSpaceAttackRange);
		w.Write(this.missileROF);
		w.Write(this.missileMuzzleCount);
		w.Write(this.missileMuzzleInterval);
		w.Write(this.missileRoundInterval);
		w.Write(this.reactorPowerForWeaponEnhanced);
		this.constructionModule.Export(w);
		this.groundCombatModule.Export(w);
		this.spaceCombatModule.Export(w);
		this.lab.Export(w);
		this.appearance.Export(w);
		this.diyAppearance.Export(w);
		// diyItems is written as a count followed by key and value pairs.
		w.Write(this.diyItems.items.Count);
		foreach (var pair in this.diyItems.items)
		{
			w.Write(pair.Key);
			w.Write(pair.Value);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.coreEnergyCap = r.ReadDouble();
		this.coreEnergy = r.ReadDouble();
		this.coreLevel = r.ReadInt32();
		this.thrusterLevel = r.ReadInt32();
		this.reactorPowerGen = r.ReadDouble();
		this.reactorEnergy = r.ReadDouble();
		this.reactorItemId = r.ReadInt32();
		this.reactorItemInc = r.ReadInt32();
		this.reactorPowerGenRatio = r.ReadDouble();
		this.energyConsumptionCoef = r.ReadDouble();
		this.reactorStorage.Import(r);
		this.warpStorage.Import(r);
		this.autoReplenishFuel = r.ReadBoolean();
		this.walkPower = r.ReadSingle();
		this.jumpEnergy = r.ReadDouble();
		this.thrustPowerPerAcc = r.ReadDouble();
		this.warpKeepingPowerPerSpeed = r.ReadSingle();
		this.warpStartPowerPerSpeed = r.ReadSingle();
		this.miningPower = r.ReadDouble();
		this.instantBuildEnergy = r.ReadDouble();
		this.walkSpeed = r.ReadSingle();
		this.jumpSpeed = r.ReadSingle();
		this.maxSailSpeed = r.ReadSingle();
		this.maxWarpSpeed = r.ReadSingle();
		this.miningSpeed = r.ReadSingle();
		this.replicateSpeed = r.ReadSingle();
		this.buildArea = r.ReadSingle();
		this.hp = r.ReadInt32();
		this.hpMax = r.ReadInt32();
		this.hpMaxUpgrade = r.ReadInt32();
		this.energyShieldCapacity = r.ReadInt64();
		this.energyShieldEnergy = r.ReadInt64();
		this.energyShieldEnergyRate = r.ReadInt64();
		this.energyShieldRadius = r.ReadSingle();
		this.energyShieldRadiusMultiplier = r.ReadSingle();
		this.energyShieldUnlocked = r.ReadBoolean();
		this.energyShieldRechargeEnabled = r.ReadBoolean();
		this.energyShieldRechargeSpeed = r.ReadSingle();
		this.energyShieldRecoverCD = r.ReadInt32();
		this.laserActive = r.ReadBoolean();
		this.laserRecharging = r.ReadBoolean();
		this.laserEnergy = r.ReadInt32();
		this.laserEnergyCapacity = r.ReadInt32();
		this.laserLocalAttackRange = r.ReadSingle();
		this.laserSpaceAttackRange = r.ReadSingle();
		this.laserLocalDamage = r.ReadInt32();
		this.laserSpaceDamage = r.ReadInt32();
		this.laserLocalEnergyCost = r.ReadInt32();
		this.laserSpaceEnergyCost = r.ReadInt32();
		this.laserFireCD = r.ReadInt32();
		this.laserHatredTarget.Import(r);
		this.ammoStorage.Import(r);
		this.bombStorage.Import(r);
		this.fighterStorage.Import(r);
		this.ammoSelectSlot = r.ReadInt32();
		this.ammoItemId = r.ReadInt32();
		this.ammoInc = r.ReadInt32();
		this.ammoBulletCount = r.ReadInt32();
		this.ammoDamage = r.ReadInt32();
		this.ammoMuzzleIndex = r.ReadInt32();
		this.ammoFireCD = r.ReadInt32();
		this.ammoHatredTarget.Import(r);
		this.autoReplenishAmmo = r.ReadBoolean();
		this.autoReplenishHangar = r.ReadBoolean();
		this.bulletDamageScale = r.ReadSingle();
		this.bulletLocalAttackRange = r.ReadSingle();
		this.bulletSpaceAttackRange = r.ReadSingle();
		this.bulletROF = r.ReadInt32();
		this.bulletMuzzleCount = r.ReadInt32();
		this.bulletMuzzleInterval = r.ReadInt32();
		this.bulletRoundInterval = r.ReadInt32();
		this.cannonDamageScale = r.ReadSingle();
		this.cannonLocalAttackRange = r.ReadSingle();
		this.cannonSpaceAttackRange = r.ReadSingle();
		this.cannonROF = r.ReadInt32();
		this.cannonMuzzleCount = r.ReadInt32();
		this.cannonMuzzleInterval = r.ReadInt32();
		this.cannonRoundInterval = r.ReadInt32();
		this.plasmaDamageScale = r.ReadSingle();
		this.plasmaLocalAttackRange = r.ReadSingle();
		this.plasmaSpaceAttackRange = r.ReadSingle();
		this.plasmaROF = r.ReadInt32();
		this.plasmaMuzzleCount = r.ReadInt32();
		this.plasmaMuzzleInterval = r.ReadInt32();
		this.plasmaRoundInterval = r.ReadInt32();
		this.missileDamageScale = r.ReadSingle();
		this.missileLocalAttackRange = r.ReadSingle();
		this.missileSpaceAttackRange = r.ReadSingle();
		this.missileROF = r.ReadInt32();
		this.missileMuzzleCount = r.ReadInt32();
		this.missileMuzzleInterval = r.ReadInt32();
		this.missileRoundInterval = r.ReadInt32();
		this.reactorPowerForWeaponEnhanced = r.ReadDouble();
		this.constructionModule.Import(r);
		this.groundCombatModule.Import(r);
		this.spaceCombatModule.Import(r);
		this.lab.Import(r);
		this.appearance.Import(r);
		this.diyAppearance.Import(r);
		// Clears first so that loaded items replace the current ones instead of merging with them.
		this.diyItems.Clear();
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			int key = r.ReadInt32();
			this.diyItems.items[key] = r.ReadInt32();
		}
	}
}
