/*
 * Runs the construction and repair drones of one planet factory, whether owned by the player's
 * mecha (owner 0) or by a battle base construction module. Each GameTick, modules tick first and
 * then every drone moves. A drone that finishes a task either chains to the nearest buildable
 * prebuild or the most valuable damaged entity, or goes to stage 4. Targets use signed object ids:
 * positive for entities, negative for prebuild ids, zero for none. Prebuild claims live in
 * constructServing and repair claims in CombatStat.repairerCount. BeforeGameTick builds prebuilds
 * that drones reached, and Export/Import save modules, then drones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ConstructionSystem
{
	/// <summary>
	/// Builds a fresh system for a planet whose factory is already attached. The player comes from
	/// that factory's game data, and both pools are Reset so they start empty.
	/// </summary>
	public ConstructionSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.player = this.factory.gameData.mainPlayer;
		// Sets the altitude floor to half the squared radius. With realRadius 200 it is 20000, so
		// construct searches ignore any object within about 141.4 of the planet center.
		this.sqrMinBuildAlt = ((this.planet != null) ? (this.planet.realRadius * this.planet.realRadius * 0.5f) : 1f);
		this.constructionModules = new ObjectPool<ConstructionModuleComponent>();
		this.drones = new DataPool<DroneComponent>();
		this.constructServing = new HashSet<int>();
		this.constructTasks = new Dictionary<int, EXECUTOR>();
		this.constructionModules.Reset();
		this.drones.Reset();
	}

	/// <summary>
	/// Differs from the other constructor only by skipping the Reset of both pools; the import flag
	/// is never read.
	/// </summary>
	public ConstructionSystem(PlanetData _planet, bool import)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.player = this.factory.gameData.mainPlayer;
		this.sqrMinBuildAlt = ((this.planet != null) ? (this.planet.realRadius * this.planet.realRadius * 0.5f) : 1f);
		this.constructionModules = new ObjectPool<ConstructionModuleComponent>();
		this.drones = new DataPool<DroneComponent>();
		this.constructServing = new HashSet<int>();
		this.constructTasks = new Dictionary<int, EXECUTOR>();
	}

	/// <summary>
	/// Releases both pools and drops the planet, factory and player references. constructServing
	/// and constructTasks are left as they are.
	/// </summary>
	public void Free()
	{
		if (this.constructionModules != null)
		{
			this.constructionModules.Free();
			this.constructionModules = null;
		}
		if (this.drones != null)
		{
			this.drones.Free();
			this.drones = null;
		}
		this.planet = null;
		this.factory = null;
		this.player = null;
	}

	/// <summary>
	/// Allocates a module slot, binds it to the entity and configures it from the prefab and
	/// entity. It then spawns the module's drones at baseEjectPos, as left by Setup, with the
	/// entity's rotation.
	/// </summary>
	public int NewConstructionModuleComponent(int entityId, PrefabDesc pdesc)
	{
		ConstructionModuleComponent constructionModuleComponent = this.constructionModules.Add();
		ref EntityData entity = ref this.factory.entityPool[entityId];
		constructionModuleComponent.entityId = entityId;
		constructionModuleComponent.Setup(pdesc, ref entity);
		constructionModuleComponent.CreateDrones(this.factory, constructionModuleComponent.baseEjectPos, entity.rot, Vector3.zero);
		return constructionModuleComponent.id;
	}

	/// <summary>
	/// Detaches the drones first, while the module slot is still live. The module then frees its
	/// own resources and the slot goes back to the pool.
	/// </summary>
	public void RemoveConstructionModuleComponent(int id)
	{
		this.RemoveModuleDrones(id);
		this.constructionModules.buffer[id].Free();
		this.constructionModules.Remove(id);
	}

	/// <summary>
	/// Scans every live drone; a slot is live when its id equals its index. Each drone owned by the
	/// given module releases its claimed target, and its craft is queued for deferred removal
	/// through the factory.
	/// </summary>
	public void RemoveModuleDrones(int constructionModuleId)
	{
		for (int i = 1; i < this.drones.cursor; i++)
		{
			ref DroneComponent drone = ref this.drones.buffer[i];
			if (drone.id == i && drone.owner == constructionModuleId)
			{
				this.ClearServingByDrone(ref drone);
				this.factory.RemoveCraftDeferred(drone.craftId);
			}
		}
	}

	/// <summary>
	/// Relinks each imported module to the battle base of its entity: the base gets the module
	/// reference and adopts the module's eject position. Modules are skipped when their entity id
	/// is 0 or when the entity or base slot no longer matches.
	/// </summary>
	public void AfterConstructionModulesImport()
	{
		for (int i = 1; i < this.constructionModules.cursor; i++)
		{
			ConstructionModuleComponent constructionModuleComponent = this.constructionModules.buffer[i];
			if (constructionModuleComponent != null)
			{
				int entityId = constructionModuleComponent.entityId;
				if (entityId > 0)
				{
					ref EntityData entity = ref this.factory.entityPool[entityId];
					if (entity.id == entityId)
					{
						BattleBaseComponent battleBaseComponent = this.factory.defenseSystem.battleBases.buffer[entity.battleBaseId];
						if (battleBaseComponent.id == entity.battleBaseId)
						{
							battleBaseComponent.ejectPos = constructionModuleComponent.baseEjectPos;
							battleBaseComponent.constructionModule = constructionModuleComponent;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates the drone record for an existing craft. Ownership is copied from the craft (0 for
	/// the mecha, otherwise a module id), and the movement budget starts at the value in
	/// GameMain.history. The craft is linked back through droneId so each side resolves the other.
	/// </summary>
	public int NewDroneComponent(int craftId, PrefabDesc pdesc)
	{
		ref DroneComponent drone = ref this.drones.Add();
		ref CraftData craft = ref this.factory.craftPool[craftId];
		drone.craftId = craftId;
		drone.owner = craft.owner;
		drone.movement = GameMain.history.constructionDroneMovement;
		craft.droneId = drone.id;
		return drone.id;
	}

	/// <summary>
	/// Only frees the pool slot; it does not release the drone's target claim or touch its craft.
	/// </summary>
	public void RemoveDroneComponent(int id)
	{
		this.drones.Remove(id);
	}

	/// <summary>
	/// Recycles every live drone that targets a prebuild (negative id) and is not already in stage
	/// 4, to the mecha's module when owner is 0 or else to the owning module. GameTick calls this
	/// before a fast build, so no drone keeps a claim on a prebuild that is about to be built
	/// outright.
	/// </summary>
	public void RecycleDronesForConstructInstantly()
	{
		for (int i = 1; i < this.drones.cursor; i++)
		{
			ref DroneComponent drone = ref this.drones.buffer[i];
			if (drone.id == i && drone.stage != 4 && drone.targetObjectId < 0)
			{
				if (drone.owner == 0)
				{
					this.player.mecha.constructionModule.RecycleDrone(this.factory, ref drone);
				}
				else
				{
					this.constructionModules.buffer[drone.owner].RecycleDrone(this.factory, ref drone);
				}
			}
		}
	}

	/// <summary>
	/// Releases the drone's claim on its target. A prebuild id (negative) is removed from
	/// constructServing, and an entity (positive) has its repairerCount lowered by one, clamped at
	/// 0. A target of 0 changes nothing, and the drone's own targetObjectId is not reset here.
	/// </summary>
	public void ClearServingByDrone(ref DroneComponent drone)
	{
		int targetObjectId = drone.targetObjectId;
		if (targetObjectId < 0)
		{
			if (this.constructServing.Contains(targetObjectId))
			{
				this.constructServing.Remove(targetObjectId);
				return;
			}
		}
		else if (targetObjectId > 0)
		{
			ref EntityData entity = ref this.factory.entityPool[targetObjectId];
			if (entity.id == targetObjectId)
			{
				int combatStatId = entity.combatStatId;
				if (combatStatId != 0)
				{
					ref CombatStat combatStat = ref this.factory.skillSystem.combatStats.buffer[combatStatId];
					int repairerCount = combatStat.repairerCount - 1;
					combatStat.repairerCount = repairerCount;
					if (repairerCount < 0)
					{
						combatStat.repairerCount = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds constructServing from scratch: each live drone with a nonzero stage and a prebuild
	/// target adds its id. Entity repair claims are untouched because they live in repairerCount.
	/// </summary>
	public void ReloadConstructServing()
	{
		this.constructServing.Clear();
		for (int i = 1; i < this.drones.cursor; i++)
		{
			ref DroneComponent drone = ref this.drones.buffer[i];
			if (drone.id == i && drone.stage > 0 && drone.targetObjectId < 0)
			{
				this.constructServing.Add(drone.targetObjectId);
			}
		}
	}

	/// <summary>
	/// Runs ahead of GameTick, so prebuilds whose drones reached stage 3 during the last drone
	/// update are finished before drones move again.
	/// </summary>
	public void BeforeGameTick()
	{
		this.ExecuteDroneTasks();
	}

	/// <summary>
	/// With sandbox fast build enabled (batch size above 0), drones on prebuilds are recalled, the
	/// serving set is rebuilt and a batch of prebuilds is built at once. Modules then tick, and
	/// drones move with a fixed step.
	/// </summary>
	public void GameTick(long time, bool isActive, bool isMultithreadMode = false)
	{
		if (GameMain.sandboxToolsEnabled && GameMain.data.preferences.fastBuildBatchSize > 0)
		{
			this.RecycleDronesForConstructInstantly();
			this.ReloadConstructServing();
			this.FastBuild(GameMain.data.preferences.fastBuildBatchSize);
		}
		// Uses a fixed step of 1/60 s for drone movement.
		float dt = 0.016666668f;
		bool syncGpuInst;
		// GPU instance sync happens only when this factory is the one loaded locally. Otherwise
		// renderers stays null, and a null renderer array also turns syncing off.
		ObjectRenderer[] renderers = (syncGpuInst = (GameMain.data.localLoadedPlanetFactory == this.factory)) ? this.planet.factoryModel.gpuiManager.objectRenderers : null;
		if (renderers == null)
		{
			syncGpuInst = false;
		}
		else
		{
			// Marks craft rendering dirty whenever any drone exists, without clearing a flag that
			// is already set.
			this.planet.factoryModel.craftDirty = (this.planet.factoryModel.craftDirty || this.drones.count > 0);
		}
		this.UpdateModules(time, dt);
		this.UpdateDrones(renderers, syncGpuInst, dt, time);
	}

	/// <summary>
	/// Scans live, unclaimed prebuilds above the altitude floor. executor and minSqrDistance track
	/// the nearest candidate builder: -1 stands for the mecha and a positive value for a module id.
	/// </summary>
	private void SetNewConstructTasks()
	{
		Vector3 playerPos = Vector3.zero;
		float sqrBuildArea = 0f;
		// The mecha counts only when it stands on this same planet, compared by astroId.
		bool playerOnPlanet = this.player.factory != null && this.player.factory.planet.astroId == this.factory.planet.astroId;
		if (playerOnPlanet)
		{
			playerPos = this.player.position;
			float buildArea = this.player.mecha.buildArea;
			sqrBuildArea = buildArea * buildArea;
			if (this.factory.planet.type == EPlanetType.Gas)
			{
				// On gas planets the squared area is multiplied by 10, which widens the linear
				// reach by about 3.16 times.
				sqrBuildArea *= 10f;
			}
		}
		// All modules share the build range of the first live, entity-bound module found. With no
		// such module, both ranges stay 0.
		int cursor = this.constructionModules.cursor;
		float baseBuildRange = 0f;
		float sqrBaseBuildRange = 0f;
		if (this.constructionModules.count > 0)
		{
			for (int i = 1; i < cursor; i++)
			{
				ConstructionModuleComponent constructionModuleComponent = this.constructionModules.buffer[i];
				if (constructionModuleComponent != null && constructionModuleComponent.id == i && constructionModuleComponent.entityId > 0)
				{
					baseBuildRange = constructionModuleComponent.baseBuildRange;
					sqrBaseBuildRange = baseBuildRange * baseBuildRange;
					break;
				}
			}
		}
		float executor = 0f;
		// Starts at float.MaxValue so the first qualifying candidate always wins.
		float minSqrDistance = 3.40282347E+38f;
		List<int> bucketIndexes = new List<int>();
		float cellSize = HashSystem.cellSize;
		int areaBucketsCount = HashSystem.areaBucketsCount;
		HashSystem.Cell[] bucketMap = HashSystem.bucketMap;
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		int prebuildCursor = this.factory.prebuildCursor;
		for (int j = 1; j < prebuildCursor; j++)
		{
			ref PrebuildData prebuild = ref prebuildPool[j];
			if (prebuild.id == j && !prebuild.isDestroyed && !this.constructServing.Contains(prebuild.id))
			{
				Vector3 objectPos = this._obj_pos(prebuild.id);
				// Skips objects whose squared distance from the planet center is at or below
				// sqrMinBuildAlt.
				if (objectPos.sqrMagnitude <= this.sqrMinBuildAlt)
				{
					continue;
				}
				if (playerOnPlanet)
				{
					Vector3 toPlayer = playerPos - prebuild.pos;
					float sqrMagnitude = toPlayer.sqrMagnitude;
					if (sqrMagnitude <= sqrBuildArea && this.PlayerCanConstruct(ref prebuild))
					{
						minSqrDistance = sqrMagnitude;
						executor = -1f;
					}
				}
				if (this.constructionModules.count > 0)
				{
					bucketIndexes.Clear();
					// Maps the position onto a 100x100x100 cell grid offset by 270 on each axis,
					// clamping each index into 0..99. A coordinate of -270 lands in cell 0, and
					// anything outside the grid sticks to the border cell.
					int cellX = (int)((objectPos.x + 270f) / cellSize);
					int cellY = (int)((objectPos.y + 270f) / cellSize);
					int cellZ = (int)((objectPos.z + 270f) / cellSize);
					cellX = ((cellX < 99) ? ((cellX < 0) ? 0 : cellX) : 99);
					cellY = ((cellY < 99) ? ((cellY < 0) ? 0 : cellY) : 99);
					cellZ = ((cellZ < 99) ? ((cellZ < 0) ? 0 : cellZ) : 99);
					// Each cell owns areaBucketsCount consecutive bucketMap entries, laid out
					// z-major. For example, cell x=1, y=2, z=3 starts at (30000 + 200 + 1) *
					// areaBucketsCount.
					int cellOffset = (cellZ * 10000 + cellY * 100 + cellX) * areaBucketsCount;
					// Collects the bucket index of each leading entry until one lies farther than
					// baseBuildRange, so only those buckets are tested against module entities
					// below.
					for (int k = 0; k < areaBucketsCount; k++)
					{
						HashSystem.Cell cell = bucketMap[cellOffset + k];
						if (cell.dist > baseBuildRange)
						{
							break;
						}
						bucketIndexes.Add((int)cell.bucketIndex);
					}
					for (int l = 1; l < cursor; l++)
					{
						ConstructionModuleComponent constructionModuleComponent2 = this.constructionModules.buffer[l];
						if (constructionModuleComponent2 != null && constructionModuleComponent2.id == j)
						{
							int entityId = constructionModuleComponent2.entityId;
							if (entityId > 0)
							{
								ref EntityData entity = ref this.factory.entityPool[entityId];
								// Shifting hashAddress right by 22 gives the entity's bucket,
								// which must be among the collected ones before the exact distance
								// test.
								if (entity.id == entityId && bucketIndexes.Contains(entity.hashAddress >> 22))
								{
									Vector3 toModule = entity.pos - objectPos;
									float sqrMagnitude2 = toModule.sqrMagnitude;
									// A module wins only when the prebuild is inside its range and
									// strictly closer than the current best, including a mecha
									// hit. Its battle base storage must also be able to supply the
									// items.
									if (sqrMagnitude2 <= sqrBaseBuildRange && sqrMagnitude2 < minSqrDistance && this.BattleBaseCanConstruct(constructionModuleComponent2.battleBaseId, ref prebuild))
									{
										minSqrDistance = sqrMagnitude2;
										executor = (float)constructionModuleComponent2.id;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// True when nothing is owed or the player's package holds at least itemRequired of the
	/// prebuild's item. itemRequired counts items still owed, so a partly supplied prebuild needs
	/// only the remainder.
	/// </summary>
	private bool PlayerCanConstruct(ref PrebuildData prebuild)
	{
		return prebuild.itemRequired == 0 || (int)prebuild.itemRequired <= this.player.package.GetItemCount((int)prebuild.protoId);
	}

	/// <summary>
	/// Walks the battle base storage chain from topStorage down through previousStorage and
	/// succeeds once a single storage holds the full amount. Amounts split across storages are not
	/// summed: needing 5 with 3 on top and 4 below fails.
	/// </summary>
	private bool BattleBaseCanConstruct(int battleBaseId, ref PrebuildData prebuild)
	{
		if (prebuild.itemRequired == 0)
		{
			return true;
		}
		StorageComponent storageComponent = this.factory.defenseSystem.battleBases.buffer[battleBaseId].storage;
		StorageComponent topStorage = storageComponent.topStorage;
		bool enough = (int)prebuild.itemRequired <= topStorage.GetItemCount((int)prebuild.protoId);
		while (!enough && topStorage.previousStorage != null)
		{
			topStorage = topStorage.previousStorage;
			enough = ((int)prebuild.itemRequired <= topStorage.GetItemCount((int)prebuild.protoId));
		}
		return enough;
	}

	/// <summary>
	/// Ticks each live module whose owning entity still exists; dt is not used.
	/// </summary>
	private void UpdateModules(long time, float dt)
	{
		int cursor = this.constructionModules.cursor;
		for (int i = 1; i < cursor; i++)
		{
			ConstructionModuleComponent constructionModuleComponent = this.constructionModules.buffer[i];
			if (constructionModuleComponent != null && constructionModuleComponent.id == i)
			{
				int entityId = constructionModuleComponent.entityId;
				if (entityId > 0)
				{
					ref EntityData entity = ref this.factory.entityPool[entityId];
					if (entity.id == entityId)
					{
						constructionModuleComponent.GameTick(time, this.factory, this.player);
					}
				}
			}
		}
	}

	private void UpdateDrones(ObjectRenderer[] renderers, bool sync_gpu_inst, float dt, long time)
	{
		EntityData[] entityPool = this.factory.entityPool;
		CombatStat[] combatStats = this.factory.skillSystem.combatStats.buffer;
		float constructionDroneSpeed = this.factory.gameData.history.constructionDroneSpeed;
		double droneEnergyPerMeter = Configs.freeMode.droneEnergyPerMeter;
		double repairEnergyPerTick = Configs.freeMode.droneRepairHpPerTick * Configs.freeMode.droneRepairEnergyCostPerHP;
		// Mecha drones launch from and return to a point 2.8 above the player along the radial
		// direction. A player at distance 200 from the center gives a point at 202.8.
		Vector3 mechaDronePos = this.player.position.normalized * (this.player.position.magnitude + 2.8f);
		for (int i = 1; i < this.drones.cursor; i++)
		{
			ref DroneComponent drone = ref this.drones.buffer[i];
			if (drone.id == i)
			{
				// Stage 0 drones are not advanced, but their GPU instance is still synced below.
				if (drone.stage != 0)
				{
					bool ownedByMecha = drone.owner == 0;
					ConstructionModuleComponent constructionModuleComponent = ownedByMecha ? this.player.mecha.constructionModule : this.constructionModules.buffer[drone.owner];
					// A mecha drone in stage 4 on a planet that is not loaded locally is recycled
					// at once instead of flying back.
					if (ownedByMecha && this.factory.gameData.localLoadedPlanetFactory != this.factory && drone.stage == 4)
					{
						constructionModuleComponent.RecycleDrone(this.factory, ref drone);
						continue;
					}
					ref CraftData craft = ref this.factory.craftPool[drone.craftId];
					// Skips drones whose owner slot now holds a different module or whose craft
					// slot was reused.
					if (constructionModuleComponent.id != drone.owner || craft.id != drone.craftId)
					{
						continue;
					}
					bool droneEnabled = constructionModuleComponent.droneEnabled;
					int targetObjectId = drone.targetObjectId;
					Vector3 ejectPos = ownedByMecha ? mechaDronePos : constructionModuleComponent.baseEjectPos;
					Vector3 centerPos = ownedByMecha ? mechaDronePos : entityPool[constructionModuleComponent.entityId].pos;
					// buildRange is the mecha build area or the module's base range, and it bounds
					// the follow-up searches below.
					float buildRange = (float)(ownedByMecha ? this.player.mecha.buildArea : constructionModuleComponent.baseBuildRange);
					int result = 0;
					// With the owner's drones switched off, a drone in stage 2 or 3 drops its
					// claim and target and moves to stage 4.
					if (!droneEnabled)
					{
						if (drone.stage == 2 || drone.stage == 3)
						{
							this.ClearServingByDrone(ref drone);
							result = 0;
							drone.stage = 4;
							drone.targetObjectId = 0;
						}
					}
					float ratio = 1f;
					// Mecha drones draw from the mecha core energy and log the draw in
					// energyChanges slot 8; module drones draw from the battle base energy. Both
					// return ratio, which scales the repair amount below.
					if (ownedByMecha)
					{
						result = drone.InternalUpdate(ref craft, this.factory, ref ejectPos, constructionDroneSpeed, dt, ref this.player.mecha.coreEnergy, ref this.player.mecha.energyChanges[8], droneEnergyPerMeter, repairEnergyPerTick, out ratio);
					}
					else
					{
						ref EntityData baseEntity = ref this.factory.entityPool[constructionModuleComponent.entityId];
						BattleBaseComponent battleBaseComponent = this.factory.defenseSystem.battleBases.buffer[baseEntity.battleBaseId];
						result = drone.InternalUpdate(ref craft, this.factory, ejectPos, constructionDroneSpeed, dt, ref battleBaseComponent.energy, droneEnergyPerMeter, repairEnergyPerTick, out ratio);
					}
					// Refreshes the craft's entry in the dynamic hash after every move so spatial
					// queries see the new position.
					craft.hashAddress = this.factory.hashSystemDynamic.UpdateObjectHashAddress(craft.hashAddress, craft.id, (Vector3)craft.pos, EObjectType.Craft);
					// An entity target in stage 3 gets one repair step. result becomes 1 once hp
					// reaches hpMax, or when the entity or its combat stat is gone, and 0
					// otherwise, replacing what InternalUpdate returned.
					if (drone.stage == 3 && drone.targetObjectId > 0)
					{
						result = this.Repair(targetObjectId, ratio) ? 1 : 0;
					}
					// A drone reporting result 1 in stage 4 is handed back to its module.
					if (result == 1 && drone.stage == 4)
					{
						constructionModuleComponent.RecycleDrone(this.factory, ref drone);
					}
					// A finished task in stage 2 or 3 releases its claim and spends one movement.
					// While movement stays positive the drone chains to a new target in stage 2;
					// otherwise it goes to stage 4. For example, movement 3 chains after the first
					// two completions and sends the drone to stage 4 on the third.
					if (result != 0 && (drone.stage == 2 || drone.stage == 3))
					{
						this.ClearServingByDrone(ref drone);
						drone.movement--;
						if (drone.movement < 0)
						{
							drone.movement = 0;
						}
						// Priority 1 tries building before repair, and any other priority tries
						// repair first. Range is checked around centerPos, but nearness is
						// measured from the craft's current position.
						if (drone.priority == 1)
						{
							Vector3 foundPos;
							int foundId;
							if (drone.movement > 0 && this.FindNextConstruct((Vector3)craft.pos, centerPos, ownedByMecha, constructionModuleComponent.battleBaseId, buildRange, out foundPos, out foundId))
							{
								drone.stage = 2;
								drone.targetObjectId = foundId;
								drone.targetPos = foundPos;
								this.constructServing.Add(foundId);
							}
							else if (drone.movement > 0 && this.FindNextRepair((Vector3)craft.pos, centerPos, ownedByMecha, buildRange, constructionDroneSpeed, out foundPos, out foundId))
							{
								drone.stage = 2;
								drone.targetObjectId = foundId;
								drone.targetPos = foundPos;
								ref EntityData target = ref entityPool[foundId];
								// Repair claims are counted on the target's combat stat, while
								// construct claims go into constructServing.
								combatStats[target.combatStatId].repairerCount++;
							}
							else
							{
								drone.stage = 4;
								drone.targetObjectId = 0;
							}
						}
						else
						{
							Vector3 foundPos;
							int foundId;
							if (drone.movement > 0 && this.FindNextRepair((Vector3)craft.pos, centerPos, ownedByMecha, buildRange, constructionDroneSpeed, out foundPos, out foundId))
							{
								drone.stage = 2;
								drone.targetObjectId = foundId;
								drone.targetPos = foundPos;
								ref EntityData target = ref entityPool[foundId];
								combatStats[target.combatStatId].repairerCount++;
							}
							else if (drone.movement > 0 && this.FindNextConstruct((Vector3)craft.pos, centerPos, ownedByMecha, constructionModuleComponent.battleBaseId, buildRange, out foundPos, out foundId))
							{
								drone.stage = 2;
								drone.targetObjectId = foundId;
								drone.targetPos = foundPos;
								this.constructServing.Add(foundId);
							}
							else
							{
								drone.stage = 4;
								drone.targetObjectId = 0;
							}
						}
					}
				}
				// Copies position, rotation and stage into the instance slot of the craft's model,
				// with the stage in extra channel x, so the renderer draws the drone where the
				// simulation placed it.
				if (sync_gpu_inst)
				{
					ref CraftData craftData = ref this.factory.craftPool[drone.craftId];
					DynamicRenderer dynamicRenderer = renderers[(int)craftData.modelIndex] as DynamicRenderer;
					if (dynamicRenderer != null)
					{
						ref GPUOBJECT gpuObject = ref dynamicRenderer.instPool[craftData.modelId];
						gpuObject.posx = (float)craftData.pos.x;
						gpuObject.posy = (float)craftData.pos.y;
						gpuObject.posz = (float)craftData.pos.z;
						gpuObject.rotx = craftData.rot.x;
						gpuObject.roty = craftData.rot.y;
						gpuObject.rotz = craftData.rot.z;
						gpuObject.rotw = craftData.rot.w;
						dynamicRenderer.extraPool[craftData.modelId].x = (float)drone.stage;
					}
				}
			}
		}
	}

	/// <summary>
	/// Completes construction for each live drone in stage 3 aimed at a prebuild. The claim and
	/// target are cleared first. The prebuild is then built only if its slot is live, not destroyed
	/// and owed no more items. When any test fails, the drone still loses its target.
	/// </summary>
	private void ExecuteDroneTasks()
	{
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		for (int i = 1; i < this.drones.cursor; i++)
		{
			ref DroneComponent drone = ref this.drones.buffer[i];
			if (drone.id == i && drone.stage != 0)
			{
				int targetObjectId = drone.targetObjectId;
				if (drone.stage == 3 && targetObjectId < 0)
				{
					int prebuildId = -targetObjectId;
					this.ClearServingByDrone(ref drone);
					drone.targetObjectId = 0;
					bool canBuild = true;
					if (prebuildId >= prebuildPool.Length)
					{
						canBuild = false;
					}
					if (prebuildPool[prebuildId].id == 0)
					{
						canBuild = false;
					}
					if (prebuildPool[prebuildId].isDestroyed)
					{
						canBuild = false;
					}
					if (prebuildPool[prebuildId].itemRequired > 0)
					{
						canBuild = false;
					}
					if (canBuild)
					{
						this.Build(prebuildId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the nearest buildable prebuild for a drone and takes its items. Candidates come from
	/// static hash buckets within buildRange of currPos and must be live, unclaimed, not destroyed
	/// and free of nearby enemy buildings. They must also lie above the altitude floor and within
	/// range of centerPos, with items available. The one nearest currPos wins, but success needs
	/// every owed item taken; foundPos is then the hover point above it.
	/// </summary>
	private bool FindNextConstruct(Vector3 currPos, Vector3 centerPos, bool ownedByMecha, int battleBaseId, float buildRange, out Vector3 foundPos, out int targetId)
	{
		foundPos = currPos;
		targetId = 0;
		float sqrBuildRange = buildRange * buildRange;
		if (ownedByMecha && this.planet.type == EPlanetType.Gas)
		{
			// The gas planet boost applies only to mecha drones: squared range times 10.
			sqrBuildRange *= 10f;
		}
		// Starting the best distance at the squared range also caps how far from currPos a
		// candidate may lie.
		float minSqrDistance = sqrBuildRange;
		int foundId = 0;
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		StorageComponent storageComponent = ownedByMecha ? null : this.factory.defenseSystem.battleBases.buffer[battleBaseId].storage;
		StorageComponent storage = ownedByMecha ? null : storageComponent.topStorage;
		HashSystem hashSystemStatic = this.factory.hashSystemStatic;
		int[] hashPool = hashSystemStatic.hashPool;
		int[] bucketOffsets = hashSystemStatic.bucketOffsets;
		// GetBucketIdxesInArea fills the hash system's shared activeBuckets list, and
		// ClearActiveBuckets after the scan resets it for the next query.
		hashSystemStatic.GetBucketIdxesInArea(currPos, buildRange);
		int activeBucketsCount = hashSystemStatic.activeBucketsCount;
		for (int i = 0; i < activeBucketsCount; i++)
		{
			int bucket = hashSystemStatic.activeBuckets[i];
			int bucketOffset = bucketOffsets[bucket];
			int bucketCursor = (int)hashSystemStatic.bucketCursors[bucket];
			for (int j = 0; j < bucketCursor; j++)
			{
				int hashIndex = bucketOffset + j;
				int hash = hashPool[hashIndex];
				if (hash != 0 && hash >> 28 == 3)
				{
					// Entries whose top four bits equal 3 carry a prebuild id in the low 28 bits
					// (mask 0x0FFFFFFF). The prebuild is then referred to by the negated id.
					int prebuildId = hash & 268435455;
					ref PrebuildData prebuild = ref prebuildPool[prebuildId];
					if (prebuild.id == prebuildId)
					{
						int objectId = -prebuildId;
						if (!this.constructServing.Contains(objectId))
						{
							if (!prebuild.isDestroyed)
							{
								bool enemyNear = this.factory.HasEnemyBuildingNear(objectId);
								// With an enemy near, only item-free prebuilds pass this test. The
								// final test below also requires !enemyNear, so a prebuild near an
								// enemy is never chosen.
								if (prebuild.itemRequired <= 0 || !enemyNear)
								{
									bool hasItems;
									if (ownedByMecha)
									{
										hasItems = ((int)prebuild.itemRequired <= this.player.package.GetItemCount((int)prebuild.protoId));
									}
									else
									{
										// As in BattleBaseCanConstruct, one storage in the chain
										// must hold the whole amount by itself.
										storage = storageComponent.topStorage;
										hasItems = ((int)prebuild.itemRequired <= storage.GetItemCount((int)prebuild.protoId));
										while (!hasItems && storage.previousStorage != null)
										{
											storage = storage.previousStorage;
											hasItems = ((int)prebuild.itemRequired <= storage.GetItemCount((int)prebuild.protoId));
										}
									}
									// A prebuild owing no items passes even when the count check
									// fails, for example with an empty package.
									if (hasItems || prebuild.itemRequired == 0)
									{
										Vector3 objectPos = this._obj_pos(objectId);
										Vector3 toCurrent = objectPos - currPos;
										Vector3 toCenter = objectPos - centerPos;
										float sqrMagnitude = toCurrent.sqrMagnitude;
										// Ties go to the later candidate because the distance
										// comparison is <=.
										if (objectPos.sqrMagnitude > this.sqrMinBuildAlt && toCenter.sqrMagnitude <= sqrBuildRange && sqrMagnitude <= minSqrDistance && !enemyNear)
										{
											minSqrDistance = sqrMagnitude;
											foundId = objectId;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		hashSystemStatic.ClearActiveBuckets();
		// Items are taken only for the winner. If they cannot cover everything owed, whatever was
		// taken stays credited to the prebuild, the prebuild stays unclaimed and the search
		// reports failure.
		if (foundId != 0)
		{
			bool takeEnoughItems;
			if (ownedByMecha)
			{
				takeEnoughItems = this.TakeEnoughItemsFromPlayer(foundId);
			}
			else
			{
				takeEnoughItems = this.TakeEnoughItemsFromBase(this.factory.defenseSystem.battleBases.buffer[battleBaseId], foundId);
			}
			if (takeEnoughItems)
			{
				targetId = foundId;
				foundPos = this._obj_hpos(targetId);
				return true;
			}
			foundPos = currPos;
			targetId = 0;
			return false;
		}
		return false;
	}

	/// <summary>
	/// Takes up to itemRequired of the prebuild's item from the end of the player's package,
	/// treating count after the call as the amount taken and subtracting it from itemRequired. The
	/// model state is refreshed when the factory is loaded or factingCompletedStage is at least 3.
	/// Returns true only once nothing is owed: owing 10 and taking 6 leaves 4 and returns false.
	/// </summary>
	public bool TakeEnoughItemsFromPlayer(int constructBuildingId)
	{
		int prebuildId = -constructBuildingId;
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		if (prebuildPool[prebuildId].itemRequired > 0)
		{
			int protoId = (int)prebuildPool[prebuildId].protoId;
			int count = (int)prebuildPool[prebuildId].itemRequired;
			int inc;
			this.player.package.TakeTailItems(ref protoId, ref count, out inc, false);
			prebuildPool[prebuildId].itemRequired -= count;
			if (this.factory.planet.factoryLoaded || this.factory.planet.factingCompletedStage >= 3)
			{
				this.factory.AlterPrebuildModelState(prebuildId, false);
			}
		}
		return prebuildPool[prebuildId].itemRequired == 0;
	}

	/// <summary>
	/// Same as the player version, but over the battle base storage chain. It starts at topStorage
	/// and moves to previousStorage only while a storage yielded nothing, resetting protoId and
	/// count before each retry. The first storage that yields anything ends the walk, even if it
	/// covered only part.
	/// </summary>
	public bool TakeEnoughItemsFromBase(BattleBaseComponent battleBase, int constructBuildingId)
	{
		int prebuildId = -constructBuildingId;
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		if (prebuildPool[prebuildId].itemRequired > 0)
		{
			int protoId = (int)prebuildPool[prebuildId].protoId;
			int count = (int)prebuildPool[prebuildId].itemRequired;
			int inc;
			StorageComponent storageComponent = battleBase.storage.topStorage;
			storageComponent.TakeTailItems(ref protoId, ref count, out inc, false);
			while (count == 0 && storageComponent.previousStorage != null)
			{
				protoId = (int)prebuildPool[prebuildId].protoId;
				count = (int)prebuildPool[prebuildId].itemRequired;
				storageComponent = storageComponent.previousStorage;
				storageComponent.TakeTailItems(ref protoId, ref count, out inc, false);
			}
			prebuildPool[prebuildId].itemRequired -= count;
			if (this.factory.planet.factoryLoaded || this.factory.planet.factingCompletedStage >= 3)
			{
				this.factory.AlterPrebuildModelState(prebuildId, false);
			}
		}
		return prebuildPool[prebuildId].itemRequired == 0;
	}

	/// <summary>
	/// Chooses the damaged entity with the highest GetRepairValue among static hash entries tagged
	/// 0 near currPos. Values of 0 or below never win because the best starts at 0, which also
	/// rules out targets beyond range of centerPos. The returned position is the hover point
	/// shifted toward the drone.
	/// </summary>
	private bool FindNextRepair(Vector3 currPos, Vector3 centerPos, bool ownedByMecha, float buildRange, float droneSpeed, out Vector3 foundPos, out int targetId)
	{
		foundPos = currPos;
		targetId = 0;
		float maxRepairValue = 0f;
		float sqrBuildRange = buildRange * buildRange;
		if (ownedByMecha && this.planet.type == EPlanetType.Gas)
		{
			sqrBuildRange *= 10f;
		}
		int foundId = 0;
		EntityData[] entityPool = this.factory.entityPool;
		CombatStat[] buffer = this.factory.skillSystem.combatStats.buffer;
		HashSystem hashSystemStatic = this.factory.hashSystemStatic;
		int[] hashPool = hashSystemStatic.hashPool;
		int[] bucketOffsets = hashSystemStatic.bucketOffsets;
		hashSystemStatic.GetBucketIdxesInArea(currPos, buildRange);
		int activeBucketsCount = hashSystemStatic.activeBucketsCount;
		for (int i = 0; i < activeBucketsCount; i++)
		{
			int bucket = hashSystemStatic.activeBuckets[i];
			int bucketOffset = bucketOffsets[bucket];
			int bucketCursor = (int)hashSystemStatic.bucketCursors[bucket];
			for (int j = 0; j < bucketCursor; j++)
			{
				int hashIndex = bucketOffset + j;
				int hash = hashPool[hashIndex];
				if (hash != 0 && hash >> 28 == 0)
				{
					int entityId = hash & 268435455;
					ref EntityData entity = ref entityPool[entityId];
					int id = entity.id;
					if (id != 0 && id == entityId)
					{
						int combatStatId = entity.combatStatId;
						if (combatStatId != 0)
						{
							ref CombatStat combatStat = ref buffer[combatStatId];
							int hp = combatStat.hp;
							int hpMax = combatStat.hpMax;
							if (hp < hpMax)
							{
								float repairValue = this.GetRepairValue(ref combatStat, ref currPos, ref centerPos, id, sqrBuildRange, droneSpeed);
								if (repairValue > maxRepairValue)
								{
									maxRepairValue = repairValue;
									foundId = id;
								}
							}
						}
					}
				}
			}
		}
		hashSystemStatic.ClearActiveBuckets();
		if (foundId != 0)
		{
			targetId = foundId;
			foundPos = this._obj_hpos(targetId, ref currPos);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves at most one drone from an over-served repair target to a more rewarding one. It picks
	/// the damaged combat stat on this planet (objectType 0, more than one repairer) with the
	/// lowest per-drone value and notes its value with one drone fewer. A stage 2 drone heading
	/// there is then sent to the first damaged entity in its owner's range whose value with one
	/// drone more beats that note.
	/// </summary>
	public void BalanceRepairTasks()
	{
		float minRepairValue = 3.40282347E+38f;
		float repairValueWithOneLess = 3.40282347E+38f;
		int overservedId = 0;
		int astroId = this.factory.planet.astroId;
		CombatStat[] buffer = this.factory.skillSystem.combatStats.buffer;
		EntityData[] entityPool = this.factory.entityPool;
		int cursor = this.factory.skillSystem.combatStats.cursor;
		for (int i = 1; i < cursor; i++)
		{
			ref CombatStat combatStat = ref buffer[i];
			if (combatStat.id == i && combatStat.originAstroId == astroId && combatStat.objectType == 0 && combatStat.repairerCount > 1 && combatStat.hp < combatStat.hpMax)
			{
				float repairValueWithoutDistance = this.GetRepairValueWithoutDistance(ref combatStat, 0);
				if (repairValueWithoutDistance < minRepairValue)
				{
					minRepairValue = repairValueWithoutDistance;
					repairValueWithOneLess = this.GetRepairValueWithoutDistance(ref combatStat, -1);
					overservedId = combatStat.objectId;
				}
			}
		}
		if (overservedId <= 0)
		{
			return;
		}
		bool reassigned = false;
		int cursor2 = this.drones.cursor;
		for (int j = 1; j < cursor2; j++)
		{
			if (reassigned)
			{
				break;
			}
			ref DroneComponent drone = ref this.drones.buffer[j];
			if (drone.id == j && drone.stage == 2 && drone.targetObjectId == overservedId)
			{
				bool ownedByMecha = drone.owner == 0;
				ConstructionModuleComponent constructionModuleComponent = ownedByMecha ? this.player.mecha.constructionModule : this.constructionModules.buffer[drone.owner];
				// Mecha drones search around the player, and module drones around the module's
				// eject position.
				Vector3 centerPos = ownedByMecha ? this.player.position : constructionModuleComponent.baseEjectPos;
				float buildRange = (float)(ownedByMecha ? this.player.mecha.buildArea : constructionModuleComponent.baseBuildRange);
				float sqrBuildRange = buildRange * buildRange;
				if (ownedByMecha && this.factory.planet.type == EPlanetType.Gas)
				{
					sqrBuildRange *= 10f;
				}
				HashSystem hashSystemStatic = this.factory.hashSystemStatic;
				int[] hashPool = hashSystemStatic.hashPool;
				int[] bucketOffsets = hashSystemStatic.bucketOffsets;
				hashSystemStatic.GetBucketIdxesInArea(centerPos, buildRange);
				int activeBucketsCount = hashSystemStatic.activeBucketsCount;
				for (int k = 0; k < activeBucketsCount; k++)
				{
					if (reassigned)
					{
						break;
					}
					int bucket = hashSystemStatic.activeBuckets[k];
					int bucketOffset = bucketOffsets[bucket];
					int bucketCursor = (int)hashSystemStatic.bucketCursors[bucket];
					for (int l = 0; l < bucketCursor; l++)
					{
						int hashIndex = bucketOffset + l;
						int hash = hashPool[hashIndex];
						if (hash != 0 && hash >> 28 == 0)
						{
							int entityId = hash & 268435455;
							ref EntityData entity = ref entityPool[entityId];
							int id = entity.id;
							if (id != 0 && id == entityId)
							{
								int combatStatId = entity.combatStatId;
								if (combatStatId != 0)
								{
									ref CombatStat candidate = ref buffer[combatStatId];
									int hp = candidate.hp;
									int hpMax = candidate.hpMax;
									if (hp < hpMax)
									{
										float repairValueWithOneMore = this.GetRepairValueWithoutDistance(ref candidate, 1);
										// Example, assuming hpMax under 12000 so the size term is
										// 1: a target owing 2000 hp with 2 repairers is worth 2001
										// with one fewer. A candidate owing 3000 with 1 repairer
										// is worth 1500.5 with one more and loses. One owing 3000
										// with none is worth 3001 and wins.
										if (repairValueWithOneLess < repairValueWithOneMore)
										{
											this.ClearServingByDrone(ref drone);
											drone.stage = 2;
											drone.targetObjectId = id;
											drone.targetPos = this._obj_hpos(id, ref constructionModuleComponent.baseEjectPos);
											candidate.repairerCount++;
											reassigned = true;
											break;
										}
									}
								}
							}
						}
					}
				}
				// Each drone's scan clears the shared active bucket list before the next query.
				hashSystemStatic.ClearActiveBuckets();
			}
		}
	}

	/// <summary>
	/// Scores a repair target as repair time per assigned drone minus travel time, or twice the
	/// repair time when no drone is on it, so untended targets rank highest. Targets beyond
	/// sqrt(buildRange2) of centerPos score 0. hpMax/1000 uses integer division, and the size
	/// factor peaks at 2 for s = 300 with a floor of 1. hpMax 5000 and hp 3000 give s = 5, a factor
	/// near 1.478 and 2000*5*1.478 before dividing by droneRepairHpPerTick*60.
	/// </summary>
	public float GetRepairValue(ref CombatStat combatStat, ref Vector3 currPos, ref Vector3 centerPos, int targetEntityId, float buildRange2, float droneSpeed)
	{
		float result = 0f;
		int hp = combatStat.hp;
		int hpMax = combatStat.hpMax;
		Vector3 targetPos = this._obj_pos(targetEntityId);
		Vector3 toCurrent = targetPos - currPos;
		Vector3 toCenter = targetPos - centerPos;
		float sqrMagnitude = toCurrent.sqrMagnitude;
		if (toCenter.sqrMagnitude > buildRange2)
		{
			return 0f;
		}
		// Travel time is the distance from currPos over ten times the drone speed, plus one.
		float travelTime = Mathf.Sqrt(sqrMagnitude) / (droneSpeed * 10f) + 1f;
		float repairTime = (float)(hpMax - hp) * 5f;
		float sizeFactor = (float)(hpMax / 1000);
		sizeFactor = 2f - 6E-06f * (300f - sizeFactor) * (300f - sizeFactor);
		if (sizeFactor < 1f)
		{
			sizeFactor = 1f;
		}
		repairTime *= sizeFactor;
		repairTime /= (float)(Configs.freeMode.droneRepairHpPerTick * 60);
		if (combatStat.repairerCount == 0)
		{
			result = repairTime * 2f;
		}
		else
		{
			result = repairTime / (float)combatStat.repairerCount - travelTime;
		}
		return result;
	}

	/// <summary>
	/// Distance-free score used for balancing: missing hp plus a size term 1.5 - 6e-6*(300 - s)^2
	/// floored at 1. The sum is divided by the adjusted repairer count, or doubled when that count
	/// is 0. The adjustment asks what the score would be with one drone fewer or more, and negative
	/// counts clamp to 0. Missing 2000 hp, hpMax 5000 and 2 repairers give (2000 + 1) / 2 = 1000.5.
	/// </summary>
	public float GetRepairValueWithoutDistance(ref CombatStat combatStat, int droneCountAdjustment = 0)
	{
		float result = 0f;
		int hp = combatStat.hp;
		int hpMax = combatStat.hpMax;
		float value = (float)(hpMax - hp);
		float sizeFactor = (float)(hpMax / 1000);
		sizeFactor = 1.5f - 6E-06f * (300f - sizeFactor) * (300f - sizeFactor);
		if (sizeFactor < 1f)
		{
			sizeFactor = 1f;
		}
		value += sizeFactor;
		int repairerCount = combatStat.repairerCount + droneCountAdjustment;
		if (repairerCount < 0)
		{
			repairerCount = 0;
		}
		if (repairerCount == 0)
		{
			value *= 2f;
		}
		else
		{
			value /= (float)repairerCount;
		}
		return result + value;
	}

	/// <summary>
	/// Finishes a prebuild through the factory, passing true for both flags only when the planet's
	/// factory is loaded.
	/// </summary>
	private void Build(int prebuildId)
	{
		if (this.factory == null)
		{
			return;
		}
		if (this.factory.planet.factoryLoaded)
		{
			this.factory.BuildFinally(this.player, prebuildId, true, true);
			return;
		}
		this.factory.BuildFinally(this.player, prebuildId, false, false);
	}

	/// <summary>
	/// Adds one repair step: droneRepairHpPerTick times ratio times (1 + globalHpEnhancement), plus
	/// 0.1 before truncation. For example, 10 per tick with ratio 1 and enhancement 0.2 gives 12.1,
	/// so 12 hp. A missing entity or combat stat counts as finished, and hp is not clamped to hpMax
	/// here.
	/// </summary>
	private bool Repair(int entityId, float ratio)
	{
		ref EntityData entity = ref this.factory.entityPool[entityId];
		if (entity.id != entityId || entity.combatStatId == 0)
		{
			return true;
		}
		ref CombatStat combatStat = ref this.factory.skillSystem.combatStats.buffer[entity.combatStatId];
		combatStat.hp += (int)((float)Configs.freeMode.droneRepairHpPerTick * ratio * (1f + this.factory.gameData.history.globalHpEnhancement) + 0.1f);
		return combatStat.hp >= combatStat.hpMax;
	}

	/// <summary>
	/// Sandbox instant build over the player's current factory, from the highest prebuild id down.
	/// A batch size above 999 builds every live prebuild and logs the elapsed time; otherwise
	/// building stops after batchSize prebuilds. Terrain flattening brackets the loop and
	/// PlanetFactory.batchBuild stays set during it. Exceptions are logged, not rethrown, and when
	/// anything was built, raycast and audio data are told to refresh.
	/// </summary>
	public void FastBuild(int batchSize)
	{
		PlanetFactory factory = this.player.factory;
		if (this.planet == null || factory == null)
		{
			return;
		}
		PrebuildData[] prebuildPool = factory.prebuildPool;
		if (factory.prebuildCount <= 0)
		{
			return;
		}
		int builtCount = 0;
		PlanetFactory.batchBuild = true;
		try
		{
			if (batchSize > 999)
			{
				HighStopwatch highStopwatch = new HighStopwatch();
				highStopwatch.Begin();
				factory.BeginFlattenTerrain();
				for (int i = factory.prebuildCursor - 1; i > 0; i--)
				{
					if (prebuildPool[i].id == i && !prebuildPool[i].isDestroyed)
					{
						factory.BuildFinally(GameMain.mainPlayer, prebuildPool[i].id, false, true);
						builtCount++;
					}
				}
				factory.EndFlattenTerrain(false);
				double duration = highStopwatch.duration;
				Debug.Log("Fast Build: " + duration.ToString("0.000") + " s");
			}
			else
			{
				factory.BeginFlattenTerrain();
				int batchCount = 0;
				for (int i = factory.prebuildCursor - 1; i > 0; i--)
				{
					if (prebuildPool[i].id == i && !prebuildPool[i].isDestroyed)
					{
						factory.BuildFinally(GameMain.mainPlayer, prebuildPool[i].id, false, true);
						batchCount++;
						builtCount++;
						if (batchCount >= batchSize)
						{
							break;
						}
					}
				}
				factory.EndFlattenTerrain(false);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		// Resetting after the try keeps the static flag from staying set after a logged exception.
		PlanetFactory.batchBuild = false;
		if (builtCount > 0)
		{
			if (this.planet.physics != null && this.planet.physics.raycastLogic != null)
			{
				this.planet.physics.raycastLogic.NotifyBatchObjectRemove();
			}
			if (this.planet.audio != null)
			{
				this.planet.audio.SetPlanetAudioDirty();
			}
		}
	}

	/// <summary>
	/// Resolves a signed object id to a position: a positive id reads the entity pool, a negative
	/// id reads the prebuild pool at the negated index, and 0 gives Vector3.zero.
	/// </summary>
	public Vector3 _obj_pos(int buildingId)
	{
		if (buildingId > 0)
		{
			return this.factory.entityPool[buildingId].pos;
		}
		if (buildingId < 0)
		{
			return this.factory.prebuildPool[-buildingId].pos;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Hover point above an object: its position pushed outward along the planet normal by the
	/// prefab's selectSize.y plus 1. A position at radius 200 with selectSize.y 3 ends at radius
	/// 204. A zero id or proto gives Vector3.zero, and an unknown proto gives the bare position.
	/// </summary>
	public Vector3 _obj_hpos(int buildingId)
	{
		if (buildingId == 0)
		{
			return Vector3.zero;
		}
		Vector3 pos = Vector3.zero;
		int protoId = 0;
		if (buildingId > 0)
		{
			pos = this.factory.entityPool[buildingId].pos;
			protoId = (int)this.factory.entityPool[buildingId].protoId;
		}
		else if (buildingId < 0)
		{
			pos = this.factory.prebuildPool[-buildingId].pos;
			protoId = (int)this.factory.prebuildPool[-buildingId].protoId;
		}
		if (protoId == 0)
		{
			return Vector3.zero;
		}
		ItemProto itemProto = LDB.items.Select(protoId);
		if (itemProto == null)
		{
			return pos;
		}
		return pos + pos.normalized * (itemProto.prefabDesc.selectSize.y + 1f);
	}

	/// <summary>
	/// Same hover point, but for entities (positive ids) it is then moved toward currPos by 0.8 of
	/// selectSize.x. Prebuilds keep the plain hover point.
	/// </summary>
	public Vector3 _obj_hpos(int buildingId, ref Vector3 currPos)
	{
		if (buildingId == 0)
		{
			return Vector3.zero;
		}
		Vector3 pos = Vector3.zero;
		int protoId = 0;
		if (buildingId > 0)
		{
			pos = this.factory.entityPool[buildingId].pos;
			protoId = (int)this.factory.entityPool[buildingId].protoId;
		}
		else if (buildingId < 0)
		{
			pos = this.factory.prebuildPool[-buildingId].pos;
			protoId = (int)this.factory.prebuildPool[-buildingId].protoId;
		}
		if (protoId == 0)
		{
			return Vector3.zero;
		}
		ItemProto itemProto = LDB.items.Select(protoId);
		if (itemProto == null)
		{
			return pos;
		}
		Vector3 headPos = pos + pos.normalized * (itemProto.prefabDesc.selectSize.y + 1f);
		if (buildingId >= 0)
		{
			return headPos + (currPos - headPos).normalized * (itemProto.prefabDesc.selectSize.x * 0.8f);
		}
		return headPos;
	}

	/// <summary>
	/// Writes a version int of 0, then modules, then drones; Import reads in the same order.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		this.constructionModules.Export(w);
		this.drones.Export(w);
	}

	/// <summary>
	/// Reads and discards the version int. Modules are relinked to their battle bases before drones
	/// are read.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.constructionModules.Import(r);
		this.AfterConstructionModulesImport();
		this.drones.Import(r);
	}

	public PlanetData planet;

	public PlanetFactory factory;

	public Player player;

	/// <summary>
	/// Squared distance from the planet center at or below which construct searches skip an object.
	/// </summary>
	public float sqrMinBuildAlt;

	/// <summary>
	/// Indexed by module id. Slot 0 is never used, since a drone owner of 0 denotes the mecha's own
	/// module.
	/// </summary>
	public ObjectPool<ConstructionModuleComponent> constructionModules;

	/// <summary>
	/// Drone records indexed by drone id; a slot is live when its id equals its index.
	/// </summary>
	public DataPool<DroneComponent> drones;

	/// <summary>
	/// Negative ids of prebuilds already claimed by a drone. FindNextConstruct skips them, and
	/// ClearServingByDrone removes them.
	/// </summary>
	public HashSet<int> constructServing;

	public Dictionary<int, EXECUTOR> constructTasks;
}
