/*
 * Manages the combat fleets carried by one owner: a building linked to a battle base when entityId
 * is positive, or the player-owned module when entityId is zero. Init sizes the slot arrays (one
 * slot or eight), and Setup fills them with fleet prototypes, fighter item ids and launch poses;
 * Import followed by AfterImport does the same for saved games. Each GameTick scans for enemies
 * within sensorRange, launches fleets whose ports hold fighters, and stands them down once 900
 * ticks pass without contact, while the Replenish methods pull fighters out of storage into empty
 * ports. Launch, recycle, remove and order methods find the live fleet through the fleetId and
 * fleetAstroId kept in each ModuleFleet slot, so those fields must stay in step with the crafts
 * that exist.
 */
using System.IO;
using UnityEngine;

public class CombatModuleComponent : IPoolElement
{
	/// <summary>
	/// Pool slot index exposed through ID for IPoolElement; Reset returns it to zero.
	/// </summary>
	public int id;
	/// <summary>
	/// Selects the owner mode throughout: positive means a building tied to battleBaseId, zero
	/// means the player-owned module; a negative value makes Init allocate no slot arrays and
	/// GameTick do nothing.
	/// </summary>
	public int entityId;
	/// <summary>
	/// Index into factory.defenseSystem.battleBases, read only when entityId is positive, for
	/// energy, storage and the launch eject position.
	/// </summary>
	public int battleBaseId;
	public bool moduleEnabled;
	public bool autoReplenishFleet;
	public bool attackRelay;
	/// <summary>
	/// Discovery radius; the Discover methods compare its square with squared distances.
	/// </summary>
	public float sensorRange;
	/// <summary>
	/// Counts ticks since the last sighting or engagement; reset to zero on contact and compared
	/// with 900 to stand fleets down.
	/// </summary>
	public int tickSinceLastEnemy;
	/// <summary>
	/// Number of slots the loops act on, counted from index 0; it can be smaller than
	/// moduleFleets.Length, and slots at or past it are ignored by launch and recycle.
	/// </summary>
	public int fleetCount;
	/// <summary>
	/// Chooses between the space path (sector-level fleets) and the ground path (planet factory
	/// fleets) in nearly every method; set from the fleet prototype in Setup.
	/// </summary>
	public bool isSpace;
	/// <summary>
	/// One entry per slot, indexed in step with moduleFleetPoses; each entry holds the fleet
	/// prototype, its fighter ports and, once launched, its fleetId and fleetAstroId.
	/// </summary>
	public ModuleFleet[] moduleFleets;
	/// <summary>
	/// Local launch offsets per slot, added to the spawn position after being rotated into the
	/// launcher's frame.
	/// </summary>
	public Pose[] moduleFleetPoses;
	/// <summary>
	/// Runtime references taken from GameData in Init and AfterImport; Export does not write them.
	/// </summary>
	public SpaceSector sector;
	public GameHistoryData history;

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
	/// Allocates slot arrays by owner mode: one slot for a building, eight for the player-owned
	/// module, while a negative entityId keeps the existing arrays. entityId must be set before
	/// this call; the sector and history references are set for every mode.
	/// </summary>
	public void Init(GameData data)
	{
		if (this.entityId > 0)
		{
			this.moduleEnabled = false;
			this.autoReplenishFleet = false;
			this.attackRelay = false;
			this.sensorRange = 0f;
			this.tickSinceLastEnemy = 0;
			this.fleetCount = 0;
			this.moduleFleets = new ModuleFleet[1];
			this.moduleFleetPoses = new Pose[1];
		}
		else if (this.entityId == 0)
		{
			this.moduleEnabled = false;
			this.autoReplenishFleet = false;
			this.attackRelay = false;
			this.sensorRange = 0f;
			this.tickSinceLastEnemy = 0;
			this.fleetCount = 0;
			this.moduleFleets = new ModuleFleet[8];
			this.moduleFleetPoses = new Pose[8];
		}
		this.sector = data.spaceSector;
		this.history = data.history;
	}

	/// <summary>
	/// Releases the fleet data of every allocated slot, including slots past fleetCount, and drops
	/// both arrays, so Init must reallocate before the component is reused.
	/// </summary>
	public void Free()
	{
		if (this.moduleFleets != null)
		{
			for (int i = 0; i < this.moduleFleets.Length; i++)
			{
				this.moduleFleets[i].Free();
			}
			this.moduleFleets = null;
		}
		this.moduleFleetPoses = null;
	}

	/// <summary>
	/// Configures a building module: one active slot, a sensor range taken from the prefab's
	/// construction range, and slot 0 armed with the ground fighter item. Requires Init to have
	/// allocated at least one slot.
	/// </summary>
	public void Setup(PrefabDesc desc, GameData data)
	{
		this.moduleEnabled = true;
		this.autoReplenishFleet = true;
		this.attackRelay = false;
		this.sensorRange = desc.constructionRange;
		this.tickSinceLastEnemy = 0;
		this.fleetCount = 1;
		int combatModuleFleetProtoId = desc.combatModuleFleetProtoId;
		FleetProto fleetProto = LDB.fleets.Select(combatModuleFleetProtoId);
		// With an unknown prototype, slot 0 is left as allocated and isSpace keeps its previous
		// value, but the pose below is still copied.
		if (fleetProto != null)
		{
			this.isSpace = fleetProto.IsSpace;
			this.moduleFleets[0] = ModuleFleet.Create(combatModuleFleetProtoId);
			this.moduleFleets[0].SetItemId(-1, ItemProto.kFighterGroundIds[0]);
		}
		// Only the prefab's first fleet transform is used, matching the single slot.
		this.moduleFleetPoses[0].position = desc.combatModuleFleetTrans[0].localPosition;
		this.moduleFleetPoses[0].rotation = desc.combatModuleFleetTrans[0].localRotation;
	}

	/// <summary>
	/// Configures the player-owned module: every allocated slot gets a fleet of this prototype, but
	/// fleetCount stays 0, so no slot is acted on until something raises it.
	/// </summary>
	public void Setup(int protoId, GameData data)
	{
		this.moduleEnabled = true;
		this.autoReplenishFleet = true;
		this.attackRelay = false;
		// Fallback range kept when the prototype lookup fails.
		this.sensorRange = Configs.freeMode.mechaBuildArea;
		this.tickSinceLastEnemy = 0;
		this.fleetCount = 0;
		FleetProto fleetProto = LDB.fleets.Select(protoId);
		if (fleetProto != null)
		{
			this.isSpace = fleetProto.IsSpace;
			// Ground fleets use the prefab's maximum active area; space fleets override it below
			// with a fixed 12000.
			this.sensorRange = (float)fleetProto.prefabDesc.fleetMaxActiveArea;
			for (int i = 0; i < this.moduleFleets.Length; i++)
			{
				this.moduleFleets[i] = ModuleFleet.Create(protoId);
				// Ground fleets take one fighter item; space fleets get separate items for small
				// and large crafts.
				if (!this.isSpace)
				{
					this.moduleFleets[i].SetItemId(-1, ItemProto.kFighterGroundIds[0]);
				}
				else
				{
					this.moduleFleets[i].SetItemId(-1, ItemProto.kFighterSpaceSmallIds[0], ECraftSize.Small);
					this.moduleFleets[i].SetItemId(-1, ItemProto.kFighterSpaceLargeIds[0], ECraftSize.Large);
				}
			}
			if (this.isSpace)
			{
				this.sensorRange = 12000f;
			}
		}
		// Poses are copied from the ground or space group config by slot index, so each config
		// needs at least as many transforms as moduleFleetPoses has entries.
		Transform[] fleetTrans = Configs.combat.mechaGroundFleetGroupDesc.fleetTrans;
		Transform[] fleetTrans2 = Configs.combat.mechaSpaceFleetGroupDesc.fleetTrans;
		for (int j = 0; j < this.moduleFleetPoses.Length; j++)
		{
			if (!this.isSpace)
			{
				this.moduleFleetPoses[j].position = fleetTrans[j].localPosition;
				this.moduleFleetPoses[j].rotation = fleetTrans[j].localRotation;
			}
			else
			{
				this.moduleFleetPoses[j].position = fleetTrans2[j].localPosition;
				this.moduleFleetPoses[j].rotation = fleetTrans2[j].localRotation;
			}
		}
	}

	/// <summary>
	/// Clears scalar state for pool reuse; the slot arrays and the sector and history references
	/// are left to Free and Init.
	/// </summary>
	public void Reset()
	{
		this.id = 0;
		this.entityId = 0;
		this.battleBaseId = 0;
		this.moduleEnabled = false;
		this.autoReplenishFleet = false;
		this.attackRelay = false;
		this.sensorRange = 0f;
		this.tickSinceLastEnemy = 0;
		this.fleetCount = 0;
		this.isSpace = false;
	}

	/// <summary>
	/// Writes format version 2 first; Import uses that number to skip or default fields from older
	/// saves, so a new field needs a version bump and a matching branch there.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(2);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.battleBaseId);
		w.Write(this.moduleEnabled);
		w.Write(this.autoReplenishFleet);
		w.Write(this.attackRelay);
		w.Write(this.sensorRange);
		w.Write(this.tickSinceLastEnemy);
		w.Write(this.fleetCount);
		w.Write(this.isSpace);
		// Slot counts are stored so Import rebuilds arrays of the saved size rather than the size
		// Init would choose.
		w.Write(this.moduleFleets.Length);
		for (int i = 0; i < this.moduleFleets.Length; i++)
		{
			this.moduleFleets[i].Export(w);
		}
		// Each pose is written as seven floats: position x, y, z, then rotation x, y, z, w.
		w.Write(this.moduleFleetPoses.Length);
		for (int j = 0; j < this.moduleFleetPoses.Length; j++)
		{
			w.Write(this.moduleFleetPoses[j].position.x);
			w.Write(this.moduleFleetPoses[j].position.y);
			w.Write(this.moduleFleetPoses[j].position.z);
			w.Write(this.moduleFleetPoses[j].rotation.x);
			w.Write(this.moduleFleetPoses[j].rotation.y);
			w.Write(this.moduleFleetPoses[j].rotation.z);
			w.Write(this.moduleFleetPoses[j].rotation.w);
		}
	}

	/// <summary>
	/// Reads the layout written by Export, keyed by the leading version number. sector and history
	/// are not in the stream, so AfterImport must run before any method that uses them.
	/// </summary>
	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.battleBaseId = r.ReadInt32();
		this.moduleEnabled = r.ReadBoolean();
		// Version 0 saves had two extra booleans after moduleEnabled; they are read and dropped to
		// keep the stream aligned.
		if (num < 1)
		{
			r.ReadBoolean();
			r.ReadBoolean();
		}
		this.autoReplenishFleet = r.ReadBoolean();
		// attackRelay exists only from version 2; older saves load it as false.
		if (num >= 2)
		{
			this.attackRelay = r.ReadBoolean();
		}
		else
		{
			this.attackRelay = false;
		}
		this.sensorRange = r.ReadSingle();
		this.tickSinceLastEnemy = r.ReadInt32();
		this.fleetCount = r.ReadInt32();
		this.isSpace = r.ReadBoolean();
		int num2 = r.ReadInt32();
		// Each new slot is filled in place by its own Import, so slot order must match Export.
		this.moduleFleets = new ModuleFleet[num2];
		for (int i = 0; i < num2; i++)
		{
			this.moduleFleets[i].Import(r);
		}
		num2 = r.ReadInt32();
		this.moduleFleetPoses = new Pose[num2];
		for (int j = 0; j < num2; j++)
		{
			this.moduleFleetPoses[j].position.x = r.ReadSingle();
			this.moduleFleetPoses[j].position.y = r.ReadSingle();
			this.moduleFleetPoses[j].position.z = r.ReadSingle();
			this.moduleFleetPoses[j].rotation.x = r.ReadSingle();
			this.moduleFleetPoses[j].rotation.y = r.ReadSingle();
			this.moduleFleetPoses[j].rotation.z = r.ReadSingle();
			this.moduleFleetPoses[j].rotation.w = r.ReadSingle();
		}
	}

	/// <summary>
	/// Restores the runtime references Export does not save.
	/// </summary>
	public void AfterImport(GameData data)
	{
		this.sector = data.spaceSector;
		this.history = data.history;
	}

	/// <summary>
	/// Runs one tick of automatic fleet control for the current owner mode. Enemy scans happen only
	/// on ticks divisible by 10 while tickSinceLastEnemy advances every tick, so 900 idle ticks
	/// span about 90 scans without contact.
	/// </summary>
	public void GameTick(long tick, PlanetFactory factory, Player player, ref CombatUpgradeData combatUpgradeData)
	{
		// Building mode works on slot 0 only and draws power and fighters from its battle base.
		if (this.entityId > 0)
		{
			BattleBaseComponent battleBaseComponent = factory.defenseSystem.battleBases.buffer[this.battleBaseId];
			ref long ptr = ref battleBaseComponent.energy;
			ref ModuleFleet ptr2 = ref this.moduleFleets[0];
			if (this.autoReplenishFleet)
			{
				StorageComponent storage = battleBaseComponent.storage;
				// Replenishing runs before the energy check, so ports are refilled even while the
				// base has no energy.
				this.AutoReplenishAllFleets(storage);
			}
			// With no stored energy the building does nothing further, and the idle counter does
			// not advance.
			if (ptr > 0L)
			{
				if (ptr2.fleetId == 0)
				{
					// Conditions are ordered so the enemy scan runs only for enabled modules and
					// only every tenth tick; a launch also needs the base's energy not low and at
					// least one fighter in a port.
					if (this.moduleEnabled && tick % 10L == 0L && this.DiscoverLocalEnemy(factory, battleBaseComponent.ejectPos) && !battleBaseComponent.EnergyIsLow() && this.FleetHasFighter(0))
					{
						this.LaunchFleet(0, factory, null);
						return;
					}
				}
				else
				{
					ref FleetComponent ptr3 = ref factory.combatGroundSystem.fleets.buffer[ptr2.fleetId];
					if (!this.moduleEnabled)
					{
						// Disabling recalls a launched fleet only while it is dispatched.
						if (ptr3.dispatch)
						{
							this.RecycleFleet(0);
							this.tickSinceLastEnemy = 0;
							return;
						}
					}
					else
					{
						this.tickSinceLastEnemy++;
						// An engagement found on a tenth tick restarts the idle count; because the
						// count moves by one each tick, the equality test below fires once 900
						// ticks pass without a reset.
						if (tick % 10L == 0L && this.IsFightersEngaging(factory, ref combatUpgradeData, 0) && this.FleetHasFighter(0))
						{
							this.tickSinceLastEnemy = 0;
						}
						if (this.tickSinceLastEnemy == 900)
						{
							this.RecycleFleet(0);
							this.tickSinceLastEnemy = 0;
							return;
						}
					}
				}
			}
		}
		else if (this.entityId == 0)
		{
			// Player ground mode: fleets are handled only while the launch condition holds and the
			// module is enabled; otherwise every fleet is recycled.
			if (!this.isSpace)
			{
				Mecha ptr4 = player.mecha;
				if (ptr4.CheckLaunchFleetCondition(false) && this.moduleEnabled)
				{
					this.tickSinceLastEnemy++;
					bool flag2 = false;
					// flag2 marks an enemy found near the player on this tick; it resets the idle
					// count and allows launches and dispatch below.
					if (tick % 10L == 0L && this.DiscoverLocalEnemy(factory, player.position))
					{
						this.tickSinceLastEnemy = 0;
						flag2 = true;
					}
					for (int i = 0; i < this.fleetCount; i++)
					{
						ref ModuleFleet ptr5 = ref this.moduleFleets[i];
						// A disabled slot is recalled and loses manual command.
						if (!ptr5.fleetEnabled)
						{
							this.RecycleFleet(i);
							ptr5.inCommand = false;
						}
						else if (ptr5.fleetId == 0)
						{
							// Slots under manual command are not auto-launched.
							if (flag2 && this.FleetHasFighter(i) && !ptr5.inCommand && !ptr4.EnergyIsLow())
							{
								this.LaunchFleet(i, factory, player);
							}
						}
						else if (this.sector.galaxy.astrosFactory[ptr5.fleetAstroId].planet.astroId != factory.planet.astroId)
						{
							// A fleet on a different planet from this factory is recalled and
							// loses manual command.
							this.RecycleFleet(i);
							ptr5.inCommand = false;
						}
						else if (!ptr5.inCommand)
						{
							// Fleets without manual command are dispatched on contact or
							// engagement and held back once 900 idle ticks pass; between those
							// cases dispatch keeps its last value.
							ref FleetComponent ptr6 = ref factory.combatGroundSystem.fleets.buffer[ptr5.fleetId];
							if (flag2 || this.IsFightersEngaging(factory, ref combatUpgradeData, i))
							{
								ptr6.dispatch = true;
							}
							else if (this.tickSinceLastEnemy >= 900)
							{
								ptr6.dispatch = false;
							}
						}
					}
					return;
				}
				// Reached when the launch condition fails or the module is disabled; inCommand is
				// cleared only when disabled, so a failed launch condition keeps manual command
				// for later.
				this.RecycleAllFleets();
				if (!this.moduleEnabled)
				{
					for (int j = 0; j < this.fleetCount; j++)
					{
						this.moduleFleets[j].inCommand = false;
					}
				}
			}
			else
			{
				// Player space mode mirrors the ground path, but scans around the mecha's skill
				// target center, uses the sector's fleet buffer and has no per-planet check.
				Mecha ptr7 = player.mecha;
				if (!ptr7.CheckLaunchFleetCondition(true) || !this.moduleEnabled)
				{
					this.RecycleAllFleets();
					if (!this.moduleEnabled)
					{
						for (int k = 0; k < this.fleetCount; k++)
						{
							this.moduleFleets[k].inCommand = false;
						}
					}
				}
				else
				{
					this.tickSinceLastEnemy++;
					bool flag3 = false;
					if (tick % 10L == 0L && this.DiscoverSpaceEnemy((Vector3)player.mecha.skillTargetUCenter))
					{
						this.tickSinceLastEnemy = 0;
						flag3 = true;
					}
					for (int l = 0; l < this.fleetCount; l++)
					{
						ref ModuleFleet ptr8 = ref this.moduleFleets[l];
						if (!ptr8.fleetEnabled)
						{
							this.RecycleFleet(l);
							ptr8.inCommand = false;
						}
						else if (ptr8.fleetId == 0)
						{
							if (flag3 && this.FleetHasFighter(l) && !ptr8.inCommand && !ptr7.EnergyIsLow())
							{
								this.LaunchFleet(l, null, player);
							}
						}
						else if (!ptr8.inCommand)
						{
							ref FleetComponent ptr9 = ref this.sector.combatSpaceSystem.fleets.buffer[ptr8.fleetId];
							if (flag3 || this.IsFightersEngaging(null, ref combatUpgradeData, l))
							{
								ptr9.dispatch = true;
							}
							else if (this.tickSinceLastEnemy >= 900)
							{
								ptr9.dispatch = false;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Refills empty ports of one slot, one fighter per port, from storage; a port is refilled only
	/// when its count is zero and it has an item id assigned.
	/// </summary>
	public void ReplenishFleet(int fleetIndex, StorageComponent storage)
	{
		// Space replenishing applies only to the player-owned module; other owners return without
		// change.
		if (this.isSpace)
		{
			ref ModuleFighter[] ptr = ref this.moduleFleets[fleetIndex].fighters;
			int num = this.history.spaceFleetPortCount;
			int num2 = ptr.Length;
			int num3 = 0;
			// Small crafts use one unit of the space port budget and large crafts four; the scan
			// stops at the first port that pushes the total past spaceFleetPortCount. Example: a
			// budget of 6 with ports sized Large, Small, Small, Large gives running totals 4, 5,
			// 6, 10, so ports 0 to 2 are eligible.
			if (this.entityId <= 0 && this.entityId == 0)
			{
				for (int i = 0; i < ptr.Length; i++)
				{
					switch (ptr[i].size)
					{
					case ECraftSize.Small:
						num3++;
						break;
					case ECraftSize.Large:
						num3 += 4;
						break;
					}
					if (num3 > num)
					{
						num2 = i;
						break;
					}
				}
				for (int j = 0; j < num2; j++)
				{
					if (ptr[j].count == 0 && ptr[j].itemId > 0)
					{
						int itemId = ptr[j].itemId;
						int num4 = 1;
						int inc1;
						// One item is requested; the code treats a count still above zero
						// afterwards as a fighter taken and places it in the port.
						storage.TakeTailItems(ref itemId, ref num4, out inc1, false);
						if (num4 > 0)
						{
							this.moduleFleets[fleetIndex].AddFighterToPort(j, itemId);
						}
					}
				}
				return;
			}
		}
		else
		{
			ref ModuleFighter[] ptr2 = ref this.moduleFleets[fleetIndex].fighters;
			// Ground ports 0 to groundFleetPortCount minus 1 are refilled, so the fighter array
			// must have at least that many entries.
			int num5 = this.history.groundFleetPortCount;
			if (this.entityId > 0)
			{
				// Building storage is searched from the top of its stack downward.
				StorageComponent topStorage = storage.topStorage;
				if (topStorage == null)
				{
					return;
				}
				for (int k = 0; k < num5; k++)
				{
					if (ptr2[k].count == 0 && ptr2[k].itemId > 0)
					{
						int itemId2 = ptr2[k].itemId;
						int num6 = 1;
						int inc;
						topStorage.TakeTailItems(ref itemId2, ref num6, out inc, false);
						// On a miss the search walks down previousStorage until an item is found
						// or the bottom is reached; the storage reached is kept for later ports,
						// so their search resumes there rather than at the top.
						while (num6 == 0 && topStorage.previousStorage != null)
						{
							itemId2 = ptr2[k].itemId;
							num6 = 1;
							topStorage = topStorage.previousStorage;
							topStorage.TakeTailItems(ref itemId2, ref num6, out inc, false);
						}
						if (num6 > 0)
						{
							this.moduleFleets[fleetIndex].AddFighterToPort(k, itemId2);
						}
					}
				}
				return;
			}
			if (this.entityId == 0)
			{
				for (int l = 0; l < num5; l++)
				{
					if (ptr2[l].count == 0 && ptr2[l].itemId > 0)
					{
						int itemId3 = ptr2[l].itemId;
						int num7 = 1;
						int inc3;
						storage.TakeTailItems(ref itemId3, ref num7, out inc3, false);
						if (num7 > 0)
						{
							this.moduleFleets[fleetIndex].AddFighterToPort(l, itemId3);
						}
					}
				}
				return;
			}
		}
	}

	/// <summary>
	/// Runs ReplenishFleet for each active slot with the same storage.
	/// </summary>
	public void AutoReplenishAllFleets(StorageComponent storage)
	{
		for (int i = 0; i < this.fleetCount; i++)
		{
			this.ReplenishFleet(i, storage);
		}
	}

	/// <summary>
	/// Clears the port's fighter count through the slot; ReplenishFleet refills ports whose count
	/// is zero.
	/// </summary>
	public void OnFighterKilled(int fleetIndex, int fighterIndex)
	{
		this.moduleFleets[fleetIndex].ClearFighterCount(fighterIndex);
	}

	/// <summary>
	/// Switches a slot to a new configuration and returns displaced fighters. In space mode
	/// newConfigId is a fleet prototype id; in ground mode it is used as the fighter item id for
	/// each port.
	/// </summary>
	public void ChangeFleetConfig(int fleetIndex, int newConfigId, StorageComponent storage, Player player)
	{
		if (this.isSpace)
		{
			ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
			// Nothing changes when the slot already uses the requested prototype.
			if (ptr.protoId != newConfigId)
			{
				for (int i = 0; i < ptr.fighters.Length; i++)
				{
					if (ptr.fighters[i].count > 0)
					{
						int itemId = 0;
						int num = 0;
						ptr.TakeFighterFromPort(i, ref itemId, ref num);
						if (itemId > 0 && num > 0)
						{
							int remainInc;
							// AddItemStacked returns how many were stored; the rest goes to the
							// player's package, but only for the player-owned module.
							int num2 = storage.AddItemStacked(itemId, num, 0, out remainInc);
							num -= num2;
							if (num > 0 && this.entityId <= 0 && this.entityId == 0)
							{
								player.TryAddItemToPackage(itemId, num, 0, true, 0, false);
							}
						}
					}
				}
				// The new fleet is written through the reference, replacing the slot, and gets
				// default small and large fighter items.
				ptr = ModuleFleet.Create(newConfigId);
				ptr.SetItemId(-1, ItemProto.kFighterSpaceSmallIds[0], ECraftSize.Small);
				ptr.SetItemId(-1, ItemProto.kFighterSpaceLargeIds[0], ECraftSize.Large);
			}
		}
		else
		{
			ref ModuleFleet ptr2 = ref this.moduleFleets[fleetIndex];
			for (int j = 0; j < ptr2.fighters.Length; j++)
			{
				// Only ports whose item differs are emptied and reassigned, so ports already on
				// the new item keep their fighters.
				if (ptr2.fighters[j].itemId != newConfigId)
				{
					if (ptr2.fighters[j].count > 0)
					{
						int itemId2 = 0;
						int num3 = 0;
						ptr2.TakeFighterFromPort(j, ref itemId2, ref num3);
						if (itemId2 > 0 && num3 > 0)
						{
							int remainInc2;
							int num4 = storage.AddItemStacked(itemId2, num3, 0, out remainInc2);
							num3 -= num4;
							if (num3 > 0)
							{
								if (this.entityId > 0)
								{
									// Building storage overflow continues through the nextStorage
									// chain before falling back to the player's package.
									while (num3 > 0 && storage.nextStorage != null)
									{
										storage = storage.nextStorage;
										num4 = storage.AddItemStacked(itemId2, num3, 0, out remainInc2);
										num3 -= num4;
									}
									if (num3 > 0)
									{
										player.TryAddItemToPackage(itemId2, num3, 0, true, 0, false);
									}
								}
								else if (this.entityId == 0)
								{
									player.TryAddItemToPackage(itemId2, num3, 0, true, 0, false);
								}
							}
						}
					}
					ptr2.SetItemId(j, newConfigId);
				}
			}
		}
	}

	/// <summary>
	/// True as soon as any port of the slot holds at least one fighter; an empty fighter array
	/// gives false.
	/// </summary>
	public bool FleetHasFighter(int fleetIndex)
	{
		ModuleFighter[] fighters = this.moduleFleets[fleetIndex].fighters;
		for (int i = 0; i < fighters.Length; i++)
		{
			if (fighters[i].count > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Creates the fleet craft for a slot, or cancels the current order of one already launched;
	/// slots at or past fleetCount are ignored.
	/// </summary>
	public void LaunchFleet(int fleetIndex, PlanetFactory factory, Player player)
	{
		if (fleetIndex >= this.fleetCount)
		{
			return;
		}
		if (this.isSpace)
		{
			ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
			if (ptr.fleetId == 0)
			{
				// Space launches happen only for the player-owned module, anchored to the local
				// star, or to astro id 0 when no star is local.
				if (this.entityId <= 0 && this.entityId == 0)
				{
					int num = 0;
					if (GameMain.localStar != null)
					{
						num = GameMain.localStar.astroId;
					}
					ptr.fleetAstroId = num;
					VectorLF3 pos;
					Quaternion rot;
					// The player's universe pose is converted into the anchor's frame; the slot
					// offset is scaled and rotated into that frame before the craft is created
					// with the player's velocity.
					this.sector.InverseTransformToAstro_ref(num, ref player.uPosition, ref player.uRotation, out pos, out rot);
					float scale = FleetComponent.CalculateFleetPoseScale(this.sector, ref player.uPosition);
					// The offset comes from the player's mecha space combat module, not from this
					// component's own pose array.
					pos = (VectorLF3)(rot * (player.mecha.spaceCombatModule.moduleFleetPoses[fleetIndex].position * scale)) + pos;
					int craftId = this.sector.CreateCraftFinally(ptr.protoId, num, -1, fleetIndex, EPrototype.Fleet, pos, rot, (Vector3)player.uVelocity);
					int fleetId = this.sector.craftPool[craftId].fleetId;
					ptr.fleetId = fleetId;
				}
				return;
			}
			// A launched space fleet has its order cancelled instead of a second craft being made.
			this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].CancelOrder();
			return;
		}
		ref ModuleFleet ptr2 = ref this.moduleFleets[fleetIndex];
		if (ptr2.fleetId == 0)
		{
			if (this.entityId > 0)
			{
				BattleBaseComponent battleBaseComponent = factory.defenseSystem.battleBases.buffer[this.battleBaseId];
				// Building fleets spawn at the battle base's eject position with identity rotation
				// and no velocity, owned by entityId.
				int num2 = factory.CreateCraftFinally(ptr2.protoId, this.entityId, fleetIndex, EPrototype.Fleet, battleBaseComponent.ejectPos, Quaternion.identity, Vector3.zero);
				int fleetId2 = factory.craftPool[num2].fleetId;
				ptr2.fleetAstroId = factory.planetId;
				ptr2.fleetId = fleetId2;
			}
			else if (this.entityId == 0)
			{
				int planetId = factory.planetId;
				ptr2.fleetAstroId = planetId;
				VectorLF3 pos2;
				Quaternion rot2;
				this.sector.InverseTransformToAstro(factory.planetId, player.uPosition, player.uRotation, out pos2, out rot2);
				float realRadius = factory.planet.realRadius;
				// num3 is the player's altitude above the surface, h below.
				float num3 = (float)pos2.magnitude - realRadius;
				float num4 = 15f;
				float num5 = 10f;
				float num6 = num3 + num4;
				// The larger root of x² − (h + 15)x + (15h − 10) = 0, equal to (h + 15 + sqrt((h −
				// 15)² + 40)) / 2, so the spawn height smoothly follows the greater of h and 15.
				// Examples: h = 0 gives about 15.6, h = 20 about 21.5, h = 40 about 40.4 before
				// the cap.
				float num7 = (num6 + Mathf.Sqrt(Mathf.Max(0f, num6 * num6 - 4f * (num3 * num4 - num5)))) * 0.5f;
				// Spawn height is capped at 40 above the surface.
				if (num7 > 40f)
				{
					num7 = 40f;
				}
				// The position is moved to that height along the player's radial direction, then
				// offset by the slot pose rotated into the player's frame.
				pos2 = pos2.normalized * (double)(realRadius + num7);
				pos2 = (VectorLF3)(rot2 * this.moduleFleetPoses[fleetIndex].position) + pos2;
				int craftId2 = factory.CreateCraftFinally(ptr2.protoId, -1, fleetIndex, EPrototype.Fleet, (Vector3)pos2, rot2, Vector3.zero);
				int fleetId3 = factory.craftPool[craftId2].fleetId;
				ptr2.fleetId = fleetId3;
			}
		}
		else if (factory.planetId == ptr2.fleetAstroId)
		{
			// Ground fleets already out are only re-ordered when they are on this factory's
			// planet.
			factory.combatGroundSystem.fleets.buffer[ptr2.fleetId].CancelOrder();
		}
	}

	/// <summary>
	/// Recalls a launched fleet. While any fighter craft still exists, only dispatch is cleared and
	/// fleetId stays set; the fleet craft is removed here once no fighter craft remain, or by
	/// NotifyFighterRemoved when the last one reports.
	/// </summary>
	public void RecycleFleet(int fleetIndex)
	{
		if (fleetIndex >= this.fleetCount)
		{
			return;
		}
		ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
		if (ptr.fleetId == 0)
		{
			return;
		}
		bool flag = false;
		for (int i = 0; i < ptr.fighters.Length; i++)
		{
			if (ptr.fighters[i].craftId > 0)
			{
				flag = true;
				break;
			}
		}
		if (this.isSpace)
		{
			if (flag)
			{
				this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].dispatch = false;
				return;
			}
			int craftId = this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].craftId;
			this.sector.RemoveCraftFinal(craftId);
			ptr.fleetId = 0;
		}
		else
		{
			// Ground fleets are found through the factory of their recorded astro; if that factory
			// is absent the slot is left unchanged.
			PlanetFactory planetFactory = this.sector.galaxy.astrosFactory[ptr.fleetAstroId];
			if (planetFactory == null)
			{
				return;
			}
			if (flag)
			{
				planetFactory.combatGroundSystem.fleets.buffer[ptr.fleetId].dispatch = false;
				return;
			}
			int craftId2 = planetFactory.combatGroundSystem.fleets.buffer[ptr.fleetId].craftId;
			planetFactory.RemoveCraftWithComponents(craftId2);
			ptr.fleetId = 0;
		}
	}

	public void RecycleAllFleets()
	{
		for (int i = 0; i < this.fleetCount; i++)
		{
			this.RecycleFleet(i);
		}
	}

	/// <summary>
	/// Removes the fleet and every fighter craft at once, without waiting for fighters to return,
	/// and clears their craft ids. Unlike RecycleFleet it does not check fleetIndex against
	/// fleetCount.
	/// </summary>
	public void RemoveFleetDirectly(int fleetIndex)
	{
		ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
		if (ptr.fleetId == 0)
		{
			return;
		}
		if (this.isSpace)
		{
			for (int i = 0; i < ptr.fighters.Length; i++)
			{
				ref ModuleFighter ptr2 = ref ptr.fighters[i];
				int craftId = ptr2.craftId;
				if (craftId > 0)
				{
					this.sector.RemoveCraftWithComponents(craftId);
					ptr2.craftId = 0;
				}
			}
			int craftId2 = this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].craftId;
			this.sector.RemoveCraftWithComponents(craftId2);
			ptr.fleetId = 0;
		}
		else
		{
			PlanetFactory planetFactory = this.sector.galaxy.astrosFactory[ptr.fleetAstroId];
			if (planetFactory == null)
			{
				return;
			}
			for (int j = 0; j < ptr.fighters.Length; j++)
			{
				ref ModuleFighter ptr3 = ref ptr.fighters[j];
				int craftId3 = ptr3.craftId;
				if (craftId3 > 0)
				{
					planetFactory.RemoveCraftWithComponents(craftId3);
					ptr3.craftId = 0;
				}
			}
			int craftId4 = planetFactory.combatGroundSystem.fleets.buffer[ptr.fleetId].craftId;
			planetFactory.RemoveCraftWithComponents(craftId4);
			ptr.fleetId = 0;
		}
	}

	/// <summary>
	/// Applies RemoveFleetDirectly to each active slot.
	/// </summary>
	public void RemoveAllFleetsDirectly()
	{
		for (int i = 0; i < this.fleetCount; i++)
		{
			this.RemoveFleetDirectly(i);
		}
	}

	/// <summary>
	/// Only fleets with a launched craft are killed; slots that have none are skipped.
	/// </summary>
	public void KillAllCraftsDirectly()
	{
		// Applies only to ground fleets.
		if (this.isSpace)
		{
			return;
		}
		for (int i = 0; i < this.fleetCount; i++)
		{
			ref ModuleFleet ptr = ref this.moduleFleets[i];
			if (ptr.fleetId == 0)
			{
				continue;
			}
			PlanetFactory planetFactory = this.sector.galaxy.astrosFactory[ptr.fleetAstroId];
			if (planetFactory == null)
			{
				// A missing factory returns from the method, so remaining slots are not processed
				// on this call.
				return;
			}
			CraftData[] craftPool = planetFactory.craftPool;
			CombatStat[] buffer = planetFactory.skillSystem.combatStats.buffer;
			for (int j = 0; j < ptr.fighters.Length; j++)
			{
				int craftId = ptr.fighters[j].craftId;
				if (craftId > 0)
				{
					// Fighters are killed first, then the fleet craft, each with its own combat
					// stat record from the same factory.
					planetFactory.KillCraftFinally(craftId, ref buffer[craftPool[craftId].combatStatId]);
				}
			}
			int craftId2 = planetFactory.combatGroundSystem.fleets.buffer[ptr.fleetId].craftId;
			planetFactory.KillCraftFinally(craftId2, ref buffer[craftPool[craftId2].combatStatId]);
			ptr.fleetId = 0;
		}
	}

	/// <summary>
	/// Issues manual orders from the cursor to fleets that are launched and under command, using
	/// the main player rather than a parameter.
	/// </summary>
	public void CommandFleets()
	{
		if (!this.isSpace)
		{
			Player mainPlayer = GameMain.mainPlayer;
			PlanetFactory factory = mainPlayer.factory;
			// Needs the player's factory with its planet loaded.
			if (factory == null || !factory.planet.factoryLoaded)
			{
				return;
			}
			RaycastLogic raycastLogic = factory.planet.physics.raycastLogic;
			FleetComponent[] buffer = factory.combatGroundSystem.fleets.buffer;
			if (raycastLogic.castEnemy.id != 0)
			{
				// An enemy under the cursor becomes an attack target only with manual targeting
				// on; with it off, nothing is ordered and no ground position is tried.
				if (mainPlayer.controller.actionCombat.manualTargeting)
				{
					SkillTarget skillTarget = default(SkillTarget);
					skillTarget.type = ETargetType.Enemy;
					skillTarget.id = raycastLogic.castEnemy.id;
					skillTarget.astroId = factory.planetId;
					for (int i = 0; i < this.fleetCount; i++)
					{
						ref ModuleFleet ptr2 = ref this.moduleFleets[i];
						// Only fleets on the player's current planet are ordered.
						if (ptr2.fleetId > 0 && ptr2.fleetAstroId == factory.planet.astroId && ptr2.inCommand)
						{
							buffer[ptr2.fleetId].GiveAttackTargetOrder(ref skillTarget);
						}
					}
				}
			}
			else
			{
				Vector3 position = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
				Vector3 pos = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(position);
				RaycastHit hitInfo;
				// Otherwise the cursor is cast from the screen into the scene, up to 800 units.
				if (Physics.Raycast(GameCamera.main.ScreenPointToRay(pos), out hitInfo, 800f, 8720, QueryTriggerInteraction.Collide))
				{
					VectorLF3 vectorLF2 = (VectorLF3)mainPlayer.position;
					// The hit point is projected onto the planet surface and must lie within
					// mechaCommandGroundFleetRange of the player; squared lengths avoid a square
					// root.
					Vector3 vector = hitInfo.point.normalized * factory.planet.realRadius;
					float mechaCommandGroundFleetRange = Configs.freeMode.mechaCommandGroundFleetRange;
					if (((Vector3)vectorLF2 - vector).sqrMagnitude < mechaCommandGroundFleetRange * mechaCommandGroundFleetRange)
					{
						for (int j = 0; j < this.fleetCount; j++)
						{
							ref ModuleFleet ptr3 = ref this.moduleFleets[j];
							if (ptr3.fleetId > 0 && ptr3.fleetAstroId == factory.planet.astroId && ptr3.inCommand)
							{
								factory.sector.InverseTransformToAstro_ref(factory.planetId, ref mainPlayer.uPosition, ref mainPlayer.uRotation, out var pos2, out var rot);
								ref FleetComponent ptr4 = ref buffer[ptr3.fleetId];
								ptr4.GiveAttackPosOrder(ref vectorLF2, ref rot, (VectorLF3)(hitInfo.point.normalized * factory.planet.realRadius), false);
							}
						}
					}
				}
			}
			return;
		}
		// Space orders: an enemy under the cursor takes priority, and its pool entry's id must
		// match the hit, otherwise the code falls through to the planet check.
		SpaceColliderLogic spaceColliderLogic = this.sector.physics.spaceColliderLogic;
		FleetComponent[] buffer2 = this.sector.combatSpaceSystem.fleets.buffer;
		if (spaceColliderLogic.cursorCastAllCount > 0)
		{
			RaycastData raycastData = spaceColliderLogic.cursorCastAll[0];
			if (raycastData.objType == EObjectType.Enemy && raycastData.objId > 0)
			{
				ref EnemyData ptr5 = ref this.sector.enemyPool[raycastData.objId];
				if (ptr5.id == raycastData.objId)
				{
					SkillTarget skillTarget2 = default(SkillTarget);
					skillTarget2.type = ETargetType.Enemy;
					skillTarget2.id = ptr5.id;
					skillTarget2.astroId = ptr5.originAstroId;
					for (int k = 0; k < this.fleetCount; k++)
					{
						ref ModuleFleet ptr6 = ref this.moduleFleets[k];
						if (ptr6.fleetId > 0 && ptr6.inCommand)
						{
							buffer2[ptr6.fleetId].GiveAttackTargetOrder(ref skillTarget2);
						}
					}
					return;
				}
			}
		}
		// A planet under the cursor sends commanded fleets to orbit it.
		if (spaceColliderLogic.castPlanetAstroId > 0)
		{
			for (int l = 0; l < this.fleetCount; l++)
			{
				ref ModuleFleet ptr7 = ref this.moduleFleets[l];
				if (ptr7.fleetId > 0 && ptr7.inCommand)
				{
					buffer2[ptr7.fleetId].GiveOrbitingAstroOrder(spaceColliderLogic.castPlanetAstroId);
				}
			}
		}
	}

	/// <summary>
	/// Orders commanded space fleets to attack toward upos from the player's pose.
	/// </summary>
	public void CommandFleetsToPos(VectorLF3 upos, Player player)
	{
		VectorLF3 vectorLF = player.uPosition;
		Quaternion quaternion = player.uRotation;
		FleetComponent[] buffer = this.sector.combatSpaceSystem.fleets.buffer;
		for (int i = 0; i < this.fleetCount; i++)
		{
			ref ModuleFleet ptr = ref this.moduleFleets[i];
			if (ptr.fleetId <= 0 || !ptr.inCommand)
			{
				continue;
			}
			ref FleetComponent ptr2 = ref buffer[ptr.fleetId];
			// A buffer entry whose id no longer matches the slot ends the loop, so later slots get
			// no order this call.
			if (ptr2.id != ptr.fleetId)
			{
				break;
			}
			ptr2.GiveAttackPosOrder(ref vectorLF, ref quaternion, upos, true);
		}
	}

	/// <summary>
	/// Cancels the current order of a launched slot, finding ground fleets through the factory of
	/// their astro.
	/// </summary>
	public void CancelFleetOrder(int fleetIndex)
	{
		ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
		if (ptr.fleetId > 0)
		{
			if (!this.isSpace)
			{
				this.sector.galaxy.astrosFactory[ptr.fleetAstroId].combatGroundSystem.fleets.buffer[ptr.fleetId].CancelOrder();
			}
			else
			{
				this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].CancelOrder();
			}
		}
	}

	/// <summary>
	/// Same as CancelFleetOrder for each active slot.
	/// </summary>
	public void CancelAllFleetsOrder()
	{
		for (int i = 0; i < this.fleetCount; i++)
		{
			ref ModuleFleet ptr = ref this.moduleFleets[i];
			if (ptr.fleetId > 0)
			{
				if (!this.isSpace)
				{
					this.sector.galaxy.astrosFactory[ptr.fleetAstroId].combatGroundSystem.fleets.buffer[ptr.fleetId].CancelOrder();
				}
				else
				{
					this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].CancelOrder();
				}
			}
		}
	}

	/// <summary>
	/// Clears a fighter's craft id when its craft goes away and, if it was the fleet's last fighter
	/// craft, removes the fleet craft and clears fleetId and inCommand. Repeated calls for the same
	/// fighter return early because its craft id is already zero.
	/// </summary>
	public void NotifyFighterRemoved(int fleetIndex, int fighterIndex, PlanetFactory factory)
	{
		if (fleetIndex >= this.fleetCount)
		{
			return;
		}
		ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
		if (ptr.fleetId == 0)
		{
			return;
		}
		if (this.isSpace)
		{
			ref ModuleFighter ptr2 = ref ptr.fighters[fighterIndex];
			if (ptr2.craftId == 0)
			{
				return;
			}
			ptr2.craftId = 0;
			bool flag = true;
			for (int i = 0; i < ptr.fighters.Length; i++)
			{
				if (ptr.fighters[i].craftId > 0)
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				int craftId = this.sector.combatSpaceSystem.fleets.buffer[ptr.fleetId].craftId;
				this.sector.RemoveCraftFinal(craftId);
				ptr.fleetId = 0;
				ptr.inCommand = false;
			}
		}
		else
		{
			// The player-owned module resolves the factory from the fleet's astro, ignoring the
			// passed factory; buildings use the one given.
			if (this.entityId == 0)
			{
				factory = GameMain.galaxy.astrosFactory[ptr.fleetAstroId];
				if (factory == null)
				{
					return;
				}
			}
			ref ModuleFighter ptr3 = ref ptr.fighters[fighterIndex];
			if (ptr3.craftId == 0)
			{
				return;
			}
			ptr3.craftId = 0;
			bool flag2 = true;
			for (int j = 0; j < ptr.fighters.Length; j++)
			{
				if (ptr.fighters[j].craftId > 0)
				{
					flag2 = false;
					break;
				}
			}
			if (flag2)
			{
				int craftId2 = factory.combatGroundSystem.fleets.buffer[ptr.fleetId].craftId;
				factory.RemoveCraftWithComponents(craftId2);
				ptr.fleetId = 0;
				ptr.inCommand = false;
			}
		}
	}

	/// <summary>
	/// Reports whether any non-invincible enemy lies strictly within sensorRange of centerPos,
	/// checking the dynamic hash first and then the static one, and stopping at the first hit.
	/// </summary>
	public bool DiscoverLocalEnemy(PlanetFactory factory, Vector3 centerPos)
	{
		EnemyData[] array = factory.enemyPool;
		float num = this.sensorRange * this.sensorRange;
		HashSystem hashSystemDynamic = factory.hashSystemDynamic;
		// Active buckets are cleared before each query because an early return leaves the previous
		// list in place.
		hashSystemDynamic.ClearActiveBuckets();
		int[] hashPool = hashSystemDynamic.hashPool;
		int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
		int[] bucketCursors = hashSystemDynamic.bucketCursors;
		hashSystemDynamic.GetBucketIdxesInArea(centerPos, this.sensorRange);
		int[] activeBuckets = hashSystemDynamic.activeBuckets;
		int activeBucketsCount = hashSystemDynamic.activeBucketsCount;
		for (int i = 0; i < activeBucketsCount; i++)
		{
			int num2 = activeBuckets[i];
			int num3 = bucketOffsets[num2];
			// A bucket's live entries run from its offset up to offset plus its cursor.
			int num4 = num3 + bucketCursors[num2];
			for (int j = num3; j < num4; j++)
			{
				int num5 = hashPool[j];
				if (num5 == 0)
				{
					continue;
				}
				// Each hash entry packs the object type in the top 4 bits and the id in the low 28
				// bits; zero entries and zero ids are empty.
				EObjectType num6 = (EObjectType)(num5 >> 28);
				if (num6 != EObjectType.Enemy)
				{
					continue;
				}
				int num7 = num5 & 0xFFFFFFF;
				if (num7 == 0)
				{
					continue;
				}
				ref EnemyData ptr = ref array[num7];
				// An enemy whose pool id no longer equals the hashed id is a stale entry and is
				// skipped.
				if (ptr.id != num7 || ptr.isInvincible)
				{
					continue;
				}
				float num8 = (float)ptr.pos.x - centerPos.x;
				float num9 = (float)ptr.pos.y - centerPos.y;
				float num10 = (float)ptr.pos.z - centerPos.z;
				// Squared distance against squared range avoids a square root.
				if (num8 * num8 + num9 * num9 + num10 * num10 < num)
				{
					return true;
				}
			}
		}
		hashSystemDynamic.ClearActiveBuckets();
		HashSystem hashSystemStatic = factory.hashSystemStatic;
		hashSystemStatic.ClearActiveBuckets();
		int[] hashPool2 = hashSystemStatic.hashPool;
		int[] bucketOffsets2 = hashSystemStatic.bucketOffsets;
		int[] bucketCursors2 = hashSystemStatic.bucketCursors;
		hashSystemStatic.GetBucketIdxesInArea(centerPos, this.sensorRange);
		int[] activeBuckets2 = hashSystemStatic.activeBuckets;
		int activeBucketsCount2 = hashSystemStatic.activeBucketsCount;
		for (int k = 0; k < activeBucketsCount2; k++)
		{
			int num11 = activeBuckets2[k];
			int num12 = bucketOffsets2[num11];
			int num13 = num12 + bucketCursors2[num11];
			for (int l = num12; l < num13; l++)
			{
				int num14 = hashPool2[l];
				if (num14 == 0)
				{
					continue;
				}
				EObjectType num15 = (EObjectType)(num14 >> 28);
				if (num15 != EObjectType.Enemy)
				{
					continue;
				}
				int num16 = num14 & 0xFFFFFFF;
				if (num16 == 0)
				{
					continue;
				}
				ref EnemyData ptr2 = ref array[num16];
				if (ptr2.id == num16 && !ptr2.isInvincible)
				{
					float num17 = (float)ptr2.pos.x - centerPos.x;
					float num18 = (float)ptr2.pos.y - centerPos.y;
					float num19 = (float)ptr2.pos.z - centerPos.z;
					if (num17 * num17 + num18 * num18 + num19 * num19 < num)
					{
						return true;
					}
				}
			}
		}
		hashSystemStatic.ClearActiveBuckets();
		return false;
	}

	/// <summary>
	/// Scans the sector's enemy pool up to enemyCursor for an enemy within sensorRange of a
	/// universe-space center, stopping at the first.
	/// </summary>
	public bool DiscoverSpaceEnemy(Vector3 centerPosU)
	{
		EnemyData[] enemyPool = this.sector.enemyPool;
		int enemyCursor = this.sector.enemyCursor;
		EnemyDFHiveSystem[] dfHivesByAstro = this.sector.dfHivesByAstro;
		float num = this.sensorRange * this.sensorRange;
		VectorLF3 sBuffer = VectorLF3.zero;
		for (int i = 0; i < enemyCursor; i++)
		{
			ref EnemyData ptr = ref enemyPool[i];
			// Empty entries and enemies with a relay id are skipped.
			if (ptr.id == 0 || ptr.dfRelayId != 0)
			{
				continue;
			}
			// Enemies without a tinder id count only when a star is local and their hive, indexed
			// by originAstroId minus 1000000, is missing or belongs to that star.
			if (ptr.dfTinderId == 0)
			{
				if (GameMain.localStar == null)
				{
					continue;
				}
				EnemyDFHiveSystem enemyDFHiveSystem = dfHivesByAstro[ptr.originAstroId - 1000000];
				if (enemyDFHiveSystem != null && enemyDFHiveSystem.starData != GameMain.localStar)
				{
					continue;
				}
			}
			// Positions are moved from the enemy's astro frame to universe space before comparing.
			this.sector.TransformFromAstro_ref(ptr.astroId, out sBuffer, ref ptr.pos);
			float num2 = (float)(sBuffer.x - centerPosU.x);
			float num3 = num2 * num2;
			// Each axis is tested alone first, so most distant enemies are rejected before the
			// full sum.
			if (num3 > num)
			{
				continue;
			}
			float num4 = (float)(sBuffer.y - centerPosU.y);
			float num5 = num4 * num4;
			if (!(num5 > num))
			{
				float num6 = (float)(sBuffer.z - centerPosU.z);
				float num7 = num6 * num6;
				if (!(num7 > num) && num3 + num5 + num7 < num)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True when any fighter craft of a launched slot, within the first min(port count, fighter
	/// array length) ports, still exists and its unit is in Engage behavior. The space path ignores
	/// factory, which is why space callers pass null.
	/// </summary>
	public bool IsFightersEngaging(PlanetFactory factory, ref CombatUpgradeData combatUpgradeData, int fleetIndex)
	{
		if (this.isSpace)
		{
			CraftData[] craftPool = this.sector.craftPool;
			UnitComponent[] buffer = this.sector.combatSpaceSystem.units.buffer;
			int num = combatUpgradeData.spaceFleetPortCount;
			ref ModuleFleet ptr = ref this.moduleFleets[fleetIndex];
			if (ptr.fleetId == 0)
			{
				return false;
			}
			num = ((num < ptr.fighters.Length) ? num : ptr.fighters.Length);
			for (int i = 0; i < num; i++)
			{
				int craftId = ptr.fighters[i].craftId;
				// Craft and unit ids are checked against their pool entries to skip freed records.
				if (craftId == 0 || craftPool[craftId].id != craftId)
				{
					continue;
				}
				int unitId = craftPool[craftId].unitId;
				if (buffer[unitId].id == unitId && buffer[unitId].behavior == EUnitBehavior.Engage)
				{
					return true;
				}
			}
		}
		else
		{
			CraftData[] craftPool2 = factory.craftPool;
			UnitComponent[] buffer2 = factory.combatGroundSystem.units.buffer;
			int num2 = combatUpgradeData.groundFleetPortCount;
			ref ModuleFleet ptr2 = ref this.moduleFleets[fleetIndex];
			if (ptr2.fleetId == 0)
			{
				return false;
			}
			num2 = ((num2 < ptr2.fighters.Length) ? num2 : ptr2.fighters.Length);
			for (int j = 0; j < num2; j++)
			{
				int craftId2 = ptr2.fighters[j].craftId;
				if (craftId2 == 0 || craftPool2[craftId2].id != craftId2)
				{
					continue;
				}
				int unitId2 = craftPool2[craftId2].unitId;
				if (buffer2[unitId2].id == unitId2 && buffer2[unitId2].behavior == EUnitBehavior.Engage)
				{
					return true;
				}
			}
		}
		return false;
	}
}
