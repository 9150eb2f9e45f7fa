/*
 * Holds one save's research and progression state: unlocked recipes, items and tutorials, per-tech
 * progress, a fixed-length research queue, integer feature keys and counters, and the upgrade
 * values that tech functions raise. Init creates the empty collections. Then either SetForNewGame
 * fills them from the free-mode config and tech protos, or Import reads them back in the order
 * Export wrote them; both allocate techQueue, which every queue method needs. Each tick
 * AddTechHash feeds research into currentTech, the head of techQueue. A finished level or tech
 * applies its recipes, UnlockTechFunction effects and item awards, raises onTechUnlocked and moves
 * the queue on, while PrepareTick and AfterTick re-check that every queued entry's prerequisites
 * are met by unlocked techs or entries ahead of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One instance belongs to a GameData, and most members read or write that GameData, the main
/// player or the static LDB tables, so they work only once those exist.
/// </summary>
public class GameHistoryData
{
	/// <summary>
	/// Drone speed after research is the base speed from config times the scale that function 15
	/// raises; base 8 with scale 1.5 gives 12.
	/// </summary>
	public float logisticDroneSpeedModified
	{
		get
		{
			return this.logisticDroneSpeed * this.logisticDroneSpeedScale;
		}
	}

	/// <summary>
	/// Sail and warp speed share logisticShipSpeedScale, which function 16 raises, so one upgrade
	/// speeds up both.
	/// </summary>
	public float logisticShipSailSpeedModified
	{
		get
		{
			return this.logisticShipSailSpeed * this.logisticShipSpeedScale;
		}
	}

	public float logisticShipWarpSpeedModified
	{
		get
		{
			return this.logisticShipWarpSpeed * this.logisticShipSpeedScale;
		}
	}

	/// <summary>
	/// Courier speed times its scale; function 34 raises the scale, and so do the patch fix-ups in
	/// Import.
	/// </summary>
	public float logisticCourierSpeedModified
	{
		get
		{
			return this.logisticCourierSpeed * this.logisticCourierSpeedScale;
		}
	}

	/// <summary>
	/// The height limit grows by 4 per lab level. Below level 15 it sits 0.6 under the multiple;
	/// from 15 up it sits 4 above it. Level 3, the new-game value, gives 11.4, level 14 gives 55.4
	/// and level 15 gives 64.
	/// </summary>
	public float buildMaxHeight
	{
		get
		{
			if (this.labLevel < 15)
			{
				return (float)this.labLevel * 4f - 0.6f;
			}
			return (float)this.labLevel * 4f + 4f;
		}
	}

	/// <summary>
	/// Handlers receive the tech id, the level reached and whether the unlock was direct; Free
	/// drops all handlers.
	/// </summary>
	public event Action<int, int, bool> onTechUnlocked;

	/// <summary>
	/// The local event fires before the game scenario is told. Every caller here writes the new
	/// TechState into techStates before calling, so handlers already see the updated state.
	/// </summary>
	public void NotifyTechUnlock(int _techId, int _level, bool _unlockedDirect = false)
	{
		// Copying the delegate to a local keeps the null check and the call on the same invocation
		// list.
		Action<int, int, bool> action = this.onTechUnlocked;
		if (action != null)
		{
			action(_techId, _level, _unlockedDirect);
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.NotifyOnUnlockTech(_techId);
		}
	}

	/// <summary>
	/// Id of the tech that receives research hashes, or 0 when research is paused or the queue is
	/// empty; VarifyCurrentTech accepts only 0 or techQueue[0].
	/// </summary>
	public int currentTech { get; private set; }

	/// <summary>
	/// Raised by UnlockTechFunction after each applied function, with the function id, the raw
	/// value and the level.
	/// </summary>
	public event Action<int, double, int> onFunctionUnlocked;

	/// <summary>
	/// Creates empty containers only; techQueue and the numeric upgrades stay unset until
	/// SetForNewGame or Import runs. The property data is initialised with the game's cluster seed
	/// key.
	/// </summary>
	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.recipeUnlocked = new HashSet<int>();
		this.enemyDropItemUnlocked = new HashSet<int>();
		this.tutorialUnlocked = new HashSet<int>();
		this.techStates = new Dictionary<int, TechState>();
		this.featureKeys = new HashSet<int>();
		this.featureValues = new Dictionary<int, int>();
		this.journalSystem = new JournalSystem();
		this.journalSystem.Init(this);
		this.pinnedPlanets = new SortedList<int, int>();
		this.propertyData = new ClusterPropertyData();
		this.propertyData.Init(this.gameData.GetClusterSeedKey());
	}

	/// <summary>
	/// Registers key 3000000 plus the star id for the birth star and for each star whose factory
	/// holds entities or prebuilds; duplicates collapse in the hash set. It reads the galaxy and
	/// factories, so it must run after they are loaded.
	/// </summary>
	public void SetAfterGameDataReady()
	{
		this.RegFeatureKey(3000000 + this.gameData.galaxy.birthStarId);
		PlanetFactory[] factories = this.gameData.factories;
		for (int i = 0; i < this.gameData.factoryCount; i++)
		{
			if (factories[i].entityCount > 0 || factories[i].prebuildCount > 0)
			{
				this.RegFeatureKey(3000000 + factories[i].planet.star.id);
			}
		}
	}

	/// <summary>
	/// Releases every container and clears both events, after which the object needs Init again
	/// before use. The null checks let it run twice or after a partial Init.
	/// </summary>
	public void Free()
	{
		if (this.recipeUnlocked != null)
		{
			this.recipeUnlocked.Clear();
			this.recipeUnlocked = null;
		}
		if (this.enemyDropItemUnlocked != null)
		{
			this.enemyDropItemUnlocked.Clear();
			this.enemyDropItemUnlocked = null;
		}
		if (this.tutorialUnlocked != null)
		{
			this.tutorialUnlocked.Clear();
			this.tutorialUnlocked = null;
		}
		if (this.techStates != null)
		{
			this.techStates.Clear();
			this.techStates = null;
		}
		if (this.featureKeys != null)
		{
			this.featureKeys.Clear();
			this.featureKeys = null;
		}
		if (this.featureValues != null)
		{
			this.featureValues.Clear();
			this.featureValues = null;
		}
		if (this.journalSystem != null)
		{
			this.journalSystem.Free();
			this.journalSystem = null;
		}
		if (this.pinnedPlanets != null)
		{
			this.pinnedPlanets.Clear();
			this.pinnedPlanets = null;
		}
		if (this.propertyData != null)
		{
			this.propertyData.Free();
			this.propertyData = null;
		}
		// techQueue is a plain array, so it is dropped without being cleared.
		this.techQueue = null;
		this.onTechUnlocked = null;
		this.onFunctionUnlocked = null;
	}

	/// <summary>
	/// Subscribes to the main player's item and trash events and to the space skill system's kill
	/// events. Each += here needs its matching -= in UnregEvents, or the handlers keep this object
	/// alive.
	/// </summary>
	public void RegEvents()
	{
		this.gameData.mainPlayer.onPackageAddItem += this.OnPlayerPackageAddItem;
		this.gameData.mainPlayer.onCollectSandFromTrash += this.OnCollectSandFromTrash;
		this.gameData.spaceSector.skillSystem.onEnemyKilled += this.OnEnemyKilled;
		this.gameData.spaceSector.skillSystem.onEntityKilled += this.NotifyEntityLost;
	}

	/// <summary>
	/// Only mainPlayer is null-checked; the skill system is taken to exist whenever the player
	/// does.
	/// </summary>
	public void UnregEvents()
	{
		if (this.gameData.mainPlayer != null)
		{
			this.gameData.mainPlayer.onPackageAddItem -= this.OnPlayerPackageAddItem;
			this.gameData.mainPlayer.onCollectSandFromTrash -= this.OnCollectSandFromTrash;
			this.gameData.spaceSector.skillSystem.onEnemyKilled -= this.OnEnemyKilled;
			this.gameData.spaceSector.skillSystem.onEntityKilled -= this.NotifyEntityLost;
		}
	}

	/// <summary>
	/// Resets everything to the new-game baseline. Init must have run first, because the containers
	/// are cleared here, not created. Free-mode recipes go in first. Then every tech proto gets a
	/// fresh state, and the config's starting techs are unlocked through UnlockTech, which also
	/// applies their recipes, functions and item awards.
	/// </summary>
	public void SetForNewGame()
	{
		this.recipeUnlocked.Clear();
		this.enemyDropItemUnlocked.Clear();
		this.tutorialUnlocked.Clear();
		this.featureKeys.Clear();
		this.featureValues.Clear();
		this.pinnedPlanets.Clear();
		this.journalSystem.SetForNewGame();
		int[] recipes = Configs.freeMode.recipes;
		if (recipes != null)
		{
			for (int i = 0; i < recipes.Length; i++)
			{
				this.recipeUnlocked.Add(recipes[i]);
			}
		}
		this.techStates.Clear();
		TechProto[] dataArray = LDB.techs.dataArray;
		for (int j = 0; j < dataArray.Length; j++)
		{
			// uPointPerHash is non-zero only when the tech's first item is 6006; AddTechHash adds
			// that many points to universeMatrixPointUploaded per hash.
			int uPointPerHash = 0;
			if (dataArray[j].Items.Length != 0 && dataArray[j].Items[0] == 6006)
			{
				uPointPerHash = dataArray[j].ItemPoints[0];
			}
			// A fresh state starts locked at the proto's Level, with no hashes uploaded and the
			// hash need of that level.
			TechState value = new TechState(false, dataArray[j].Level, dataArray[j].MaxLevel, 0L, dataArray[j].GetHashNeeded(dataArray[j].Level), uPointPerHash);
			this.techStates.Add(dataArray[j].ID, value);
		}
		int[] techs = Configs.freeMode.techs;
		if (techs != null)
		{
			for (int k = 0; k < techs.Length; k++)
			{
				this.UnlockTech(techs[k]);
			}
		}
		this.autoManageLabItems = true;
		this.currentTech = 0;
		// Eight empty slots: zeros mark free space, and CanEnqueueTech treats a non-zero last slot
		// as a full queue.
		this.techQueue = new int[8];
		this.universeObserveLevel = Configs.freeMode.universeObserveLevel;
		this.blueprintLimit = Configs.freeMode.blueprintLimit;
		this.solarSailLife = Configs.freeMode.solarSailLife;
		this.solarEnergyLossRate = Configs.freeMode.solarEnergyLossRate;
		this.useIonLayer = Configs.freeMode.useIonLayer;
		this.inserterStackCount = Configs.freeMode.inserterStackCount;
		this.constructionDroneSpeed = Configs.freeMode.droneSpeed;
		this.constructionDroneMovement = Configs.freeMode.droneMovement;
		this.autoReconstructSpeed = 0;
		this.logisticDroneSpeed = Configs.freeMode.logisticDroneSpeed;
		this.logisticDroneSpeedScale = 1f;
		this.logisticDroneCarries = Configs.freeMode.logisticDroneCarries;
		this.logisticShipSailSpeed = Configs.freeMode.logisticShipSailSpeed;
		this.logisticShipWarpSpeed = Configs.freeMode.logisticShipWarpSpeed;
		this.logisticShipSpeedScale = 1f;
		this.logisticShipWarpDrive = Configs.freeMode.logisticShipWarpDrive;
		this.logisticShipCarries = Configs.freeMode.logisticShipCarries;
		this.logisticCourierSpeed = Configs.freeMode.logisticCourierSpeed;
		this.logisticCourierSpeedScale = 1f;
		this.logisticCourierCarries = Configs.freeMode.logisticCourierCarries;
		this.dispenserDeliveryMaxAngle = Configs.freeMode.dispenserDeliveryMaxAngle;
		this.miningCostRate = Configs.freeMode.miningCostRate;
		this.miningSpeedScale = Configs.freeMode.miningSpeedScale;
		// Storage and lab levels start at fixed numbers rather than config values.
		this.storageLevel = 2;
		this.labLevel = 3;
		this.techSpeed = Configs.freeMode.techSpeed;
		this.dysonNodeLatitude = 0f;
		this.universeMatrixPointUploaded = 0L;
		this.missionAccomplished = false;
		this.stationPilerLevel = 1;
		this.remoteStationExtraStorage = 0;
		this.localStationExtraStorage = 0;
		this.kineticDamageScale = 1f;
		this.energyDamageScale = 1f;
		this.blastDamageScale = 1f;
		this.magneticDamageScale = 1f;
		this.planetaryATFieldEnergyRate = Configs.freeMode.planetaryATFieldEnergyRate;
		this.globalHpEnhancement = 0f;
		this.enemyDropScale = 1f;
		this.groundFleetPortCount = 0;
		this.spaceFleetPortCount = 0;
		this.combatDroneDamageRatio = 1f;
		this.combatDroneROFRatio = 1f;
		this.combatDroneDurabilityRatio = 1f;
		this.combatDroneSpeedRatio = 1f;
		this.combatShipDamageRatio = 1f;
		this.combatShipROFRatio = 1f;
		this.combatShipDurabilityRatio = 1f;
		this.combatShipSpeedRatio = 1f;
		this.fighterInitializeSpeedScale = 1f;
		// The minimal multiplier and difficulty start from the game description; after that, the
		// DF aggressiveness methods can only lower them.
		this.minimalPropertyMultiplier = this.gameData.gameDesc.propertyMultiplier;
		this.minimalDifficulty = this.gameData.gameDesc.combatSettings.difficulty;
		this.dfTruceTimer = 0L;
		// Later aggressiveness changes are made on this field through IncreaseDFAggressiveness and
		// DecreaseDFAggressiveness.
		this.combatSettings = this.gameData.gameDesc.combatSettings;
		this.propertyData.Clear();
		// Records whether the game began in sandbox mode. AfterTick may later set isSandboxMode,
		// but this flag is written only here and in Import.
		this.createWithSandboxMode = this.gameData.gameDesc.isSandboxMode;
	}

	/// <summary>
	/// These accessors forward to propertyData, this game's own production and consumption tallies;
	/// BuyoutTech and the aggressiveness methods also charge DSPGame.propertySystem alongside them.
	/// </summary>
	public int GetPropertyItemProduction(int itemId)
	{
		return this.propertyData.GetItemProduction(itemId);
	}

	public int GetPropertyItemComsumption(int itemId)
	{
		return this.propertyData.GetItemConsumption(itemId);
	}

	public void SetPropertyItemProduction(int itemId, int count)
	{
		this.propertyData.SetItemProduction(itemId, count);
	}

	public void SetPropertyItemConsumption(int itemId, int count)
	{
		this.propertyData.SetItemConsumption(itemId, count);
	}

	public void AddPropertyItemProduction(int itemId, int count)
	{
		this.propertyData.AddItemProduction(itemId, count);
	}

	/// <summary>
	/// The ban flag is sticky: once any call passes true it stays true. BuyoutTech passes true, and
	/// the aggressiveness changes pass false.
	/// </summary>
	public void AddPropertyItemConsumption(int itemId, int count, bool banAchievement)
	{
		this.propertyData.AddItemConsumption(itemId, count);
		this.hasUsedPropertyBanAchievement |= banAchievement;
	}

	public bool RecipeUnlocked(int recipeId)
	{
		return this.recipeUnlocked.Contains(recipeId);
	}

	public bool TutorialUnlocked(int tutorialId)
	{
		return this.tutorialUnlocked.Contains(tutorialId);
	}

	/// <summary>
	/// IsItemBuilt and IsItemPicked both test the same featureKeys set that MarkItemBuilt and
	/// RegFeatureKey fill, so item ids share one key space with the other feature ids.
	/// </summary>
	public bool IsItemBuilt(int itemId)
	{
		return this.featureKeys.Contains(itemId);
	}

	public bool IsItemPicked(int itemId)
	{
		return this.featureKeys.Contains(itemId);
	}

	public bool HasFeatureKey(int featureId)
	{
		return this.featureKeys.Contains(featureId);
	}

	/// <summary>
	/// True when every explicit and implicit prerequisite is unlocked; with PreTechsMax set, each
	/// must also be at its max level. An unknown tech id gives false.
	/// </summary>
	public bool PreTechUnlocked(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return false;
		}
		for (int i = 0; i < techProto.PreTechs.Length; i++)
		{
			if (!this.TechUnlocked(techProto.PreTechs[i], techProto.PreTechsMax))
			{
				return false;
			}
		}
		for (int j = 0; j < techProto.PreTechsImplicit.Length; j++)
		{
			if (!this.TechUnlocked(techProto.PreTechsImplicit[j], techProto.PreTechsMax))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the first implicit prerequisite that is neither unlocked nor covered by the queue,
	/// or 0. It returns 0 as soon as any explicit prerequisite is uncovered, so a non-zero result
	/// means only implicit ones block the tech.
	/// </summary>
	public int ImplicitPreTechRequired(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return 0;
		}
		for (int i = 0; i < techProto.PreTechs.Length; i++)
		{
			if (!this.TechUnlocked(techProto.PreTechs[i], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					// Queued count minus one plus curLevel must reach maxLevel. At curLevel 3 of
					// max 5, three queued entries give 5 and pass, while two give 4 and fail.
					if (this.TechQueuedCount(techProto.PreTechs[i]) - 1 + this.TechState(techProto.PreTechs[i]).curLevel < (int)this.TechState(techProto.PreTechs[i]).maxLevel)
					{
						return 0;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechs[i]))
				{
					return 0;
				}
			}
		}
		for (int j = 0; j < techProto.PreTechsImplicit.Length; j++)
		{
			if (!this.TechUnlocked(techProto.PreTechsImplicit[j], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechsImplicit[j]) - 1 + this.TechState(techProto.PreTechsImplicit[j]).curLevel < (int)this.TechState(techProto.PreTechsImplicit[j]).maxLevel)
					{
						return techProto.PreTechsImplicit[j];
					}
				}
				else if (!this.TechInQueue(techProto.PreTechsImplicit[j]))
				{
					return techProto.PreTechsImplicit[j];
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Unknown ids count as locked, and levels are not considered.
	/// </summary>
	public bool TechUnlocked(int techId)
	{
		return this.techStates.ContainsKey(techId) && this.techStates[techId].unlocked;
	}

	/// <summary>
	/// With max set, the tech must also sit at maxLevel, which both UnlockTech and the final level
	/// of AddTechHash set.
	/// </summary>
	public bool TechUnlocked(int techId, bool max)
	{
		return this.techStates.ContainsKey(techId) && this.techStates[techId].unlocked && (!max || (int)this.techStates[techId].curLevel == (int)this.techStates[techId].maxLevel);
	}

	/// <summary>
	/// TechState is a value type, so the result is a copy and changes must be written back into
	/// techStates, as AddTechHash does. An unknown id gets a locked fallback with zero levels.
	/// </summary>
	public TechState TechState(int techId)
	{
		if (this.techStates.ContainsKey(techId))
		{
			return this.techStates[techId];
		}
		return new TechState(false, 0, 0, 0L, 6000000L, 0);
	}

	/// <summary>
	/// Runs before the tick so AddTechHash sees a packed, valid queue whose head matches
	/// currentTech or with currentTech at 0.
	/// </summary>
	public void PrepareTick()
	{
		this.VarifyTechQueue();
		this.VarifyCurrentTech();
	}

	/// <summary>
	/// After the tick the queue is checked again, because unlocks during the tick can change what
	/// each entry needs. Enabled sandbox tools set isSandboxMode with no path here that clears it,
	/// and the truce timer drops by one per call until it reaches zero.
	/// </summary>
	public void AfterTick()
	{
		this.VarifyTechQueue();
		this.VarifyCurrentTech();
		if (GameMain.sandboxToolsEnabled)
		{
			this.gameData.gameDesc.isSandboxMode = true;
		}
		if (this.dfTruceTimer > 0L)
		{
			this.dfTruceTimer -= 1L;
		}
	}

	/// <summary>
	/// currentTech may be 0 (paused) or the queue head. Any other value is cleared and reported as
	/// a state that should not be reached.
	/// </summary>
	public void VarifyCurrentTech()
	{
		if (this.currentTech > 0 && this.currentTech != this.techQueue[0])
		{
			this.currentTech = 0;
			Assert.CannotBeReached();
		}
	}

	/// <summary>
	/// Index of the first zero slot, or the array length when the queue is full; on the packed
	/// queue [5,7,0,...] it gives 2.
	/// </summary>
	public int techQueueLength
	{
		get
		{
			int num = this.techQueue.Length;
			for (int i = 0; i < num; i++)
			{
				if (this.techQueue[i] == 0)
				{
					return i;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Moves positive ids to the front in their original order and zeroes the tail, so
	/// [0,5,0,7,0,0,0,0] becomes [5,7,0,0,0,0,0,0]. TechInQueue stops at the first zero, so the
	/// scans depend on this packing.
	/// </summary>
	public void ArrangeTechQueue()
	{
		int num = 0;
		int num2 = this.techQueue.Length;
		for (int num3 = 0; num3 < num2; num3++)
		{
			if (this.techQueue[num3] > 0)
			{
				this.techQueue[num++] = this.techQueue[num3];
			}
		}
		if (num < num2)
		{
			Array.Clear(this.techQueue, num, num2 - num);
		}
	}

	/// <summary>
	/// Each entry is checked with its own index as the limit, so its prerequisites and repeat count
	/// may rely only on unlocked state and entries ahead of it. Zeroing one entry can also fail
	/// later entries in the same pass, because the zero now stops their limited TechInQueue scans.
	/// </summary>
	public void VarifyTechQueue()
	{
		int num = this.techQueue.Length;
		for (int i = 0; i < num; i++)
		{
			if (this.techQueue[i] > 0 && !this.CheckTechAtQueueIndex(this.techQueue[i], i))
			{
				this.techQueue[i] = 0;
			}
		}
		this.ArrangeTechQueue();
	}

	/// <summary>
	/// The scan ends at the first zero, so entries behind a gap are found only after the queue has
	/// been packed.
	/// </summary>
	public bool TechInQueue(int techId)
	{
		if (techId == 0)
		{
			return false;
		}
		for (int i = 0; i < this.techQueue.Length; i++)
		{
			if (this.techQueue[i] == techId)
			{
				return true;
			}
			if (this.techQueue[i] == 0)
			{
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// The same scan, limited to slots before limit; CheckTechAtQueueIndex passes an entry's index
	/// so that only earlier slots count.
	/// </summary>
	public bool TechInQueue(int techId, int limit)
	{
		if (techId == 0)
		{
			return false;
		}
		for (int i = 0; i < limit; i++)
		{
			if (this.techQueue[i] == techId)
			{
				return true;
			}
			if (this.techQueue[i] == 0)
			{
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts across the whole array, gaps included, unlike TechInQueue.
	/// </summary>
	public int TechQueuedCount(int techId)
	{
		if (techId == 0)
		{
			return 0;
		}
		int num = 0;
		for (int i = 0; i < this.techQueue.Length; i++)
		{
			if (this.techQueue[i] == techId)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Counts only slots before limit; for the entry at index i, this is how many earlier copies of
	/// the same tech come before it.
	/// </summary>
	public int TechQueuedCount(int techId, int limit)
	{
		if (techId == 0)
		{
			return 0;
		}
		int num = 0;
		for (int i = 0; i < limit; i++)
		{
			if (this.techQueue[i] == techId)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// The same checks as CanEnqueueTech except the full-queue test.
	/// </summary>
	public bool CanEnqueueTechIgnoreFull(int techId)
	{
		if (techId == 0)
		{
			return false;
		}
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return false;
		}
		for (int i = 0; i < techProto.PreTechs.Length; i++)
		{
			if (!this.TechUnlocked(techProto.PreTechs[i], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechs[i]) - 1 + this.TechState(techProto.PreTechs[i]).curLevel < (int)this.TechState(techProto.PreTechs[i]).maxLevel)
					{
						return false;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechs[i]))
				{
					return false;
				}
			}
		}
		for (int j = 0; j < techProto.PreTechsImplicit.Length; j++)
		{
			if (!this.TechUnlocked(techProto.PreTechsImplicit[j], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechsImplicit[j]) - 1 + this.TechState(techProto.PreTechsImplicit[j]).curLevel < (int)this.TechState(techProto.PreTechsImplicit[j]).maxLevel)
					{
						return false;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechsImplicit[j]))
				{
					return false;
				}
			}
		}
		// Repeat rule: a tech with maxLevel 0 may appear only once; otherwise curLevel plus the
		// queued copies may not exceed maxLevel. At curLevel 4 of max 5 with one copy queued,
		// 4+1=5 passes, so a second copy is still allowed.
		int num = this.TechQueuedCount(techId);
		if (!this.techStates.ContainsKey(techId))
		{
			return false;
		}
		if (this.techStates[techId].unlocked)
		{
			return false;
		}
		if (this.techStates[techId].maxLevel == 0 && num > 0)
		{
			return false;
		}
		if (this.techStates[techId].maxLevel > 0 && (int)this.techStates[techId].curLevel + num > (int)this.techStates[techId].maxLevel)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Validates the entry at queue index limit. Prerequisites count as met if they are unlocked or
	/// queued before that index, and curLevel plus earlier copies may not exceed maxLevel. At
	/// curLevel 4 of max 5, copies at indices 0, 1 and 2 see 0, 1 and 2 earlier copies; the third
	/// gives 6 and fails, so VarifyTechQueue drops it.
	/// </summary>
	public bool CheckTechAtQueueIndex(int techId, int limit)
	{
		if (techId == 0)
		{
			return false;
		}
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return false;
		}
		for (int i = 0; i < techProto.PreTechs.Length; i++)
		{
			if (!this.TechUnlocked(techProto.PreTechs[i], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechs[i], limit) - 1 + this.TechState(techProto.PreTechs[i]).curLevel < (int)this.TechState(techProto.PreTechs[i]).maxLevel)
					{
						return false;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechs[i], limit))
				{
					return false;
				}
			}
		}
		for (int j = 0; j < techProto.PreTechsImplicit.Length; j++)
		{
			if (!this.TechUnlocked(techProto.PreTechsImplicit[j], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechsImplicit[j], limit) - 1 + this.TechState(techProto.PreTechsImplicit[j]).curLevel < (int)this.TechState(techProto.PreTechsImplicit[j]).maxLevel)
					{
						return false;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechsImplicit[j], limit))
				{
					return false;
				}
			}
		}
		int num = this.TechQueuedCount(techId, limit);
		if (!this.techStates.ContainsKey(techId))
		{
			return false;
		}
		if (this.techStates[techId].unlocked)
		{
			return false;
		}
		if (this.techStates[techId].maxLevel == 0 && num > 0)
		{
			return false;
		}
		if (this.techStates[techId].maxLevel > 0 && (int)this.techStates[techId].curLevel + num > (int)this.techStates[techId].maxLevel)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A non-zero last slot means the queue is full. This test depends on the queue being packed,
	/// which EnqueueTech does first.
	/// </summary>
	public bool CanEnqueueTech(int techId)
	{
		if (techId == 0)
		{
			return false;
		}
		int num = this.techQueue.Length;
		if (this.techQueue[num - 1] > 0)
		{
			return false;
		}
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return false;
		}
		for (int i = 0; i < techProto.PreTechs.Length; i++)
		{
			if (!this.TechUnlocked(techProto.PreTechs[i], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechs[i]) - 1 + this.TechState(techProto.PreTechs[i]).curLevel < (int)this.TechState(techProto.PreTechs[i]).maxLevel)
					{
						return false;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechs[i]))
				{
					return false;
				}
			}
		}
		for (int j = 0; j < techProto.PreTechsImplicit.Length; j++)
		{
			if (!this.TechUnlocked(techProto.PreTechsImplicit[j], techProto.PreTechsMax))
			{
				if (techProto.PreTechsMax)
				{
					if (this.TechQueuedCount(techProto.PreTechsImplicit[j]) - 1 + this.TechState(techProto.PreTechsImplicit[j]).curLevel < (int)this.TechState(techProto.PreTechsImplicit[j]).maxLevel)
					{
						return false;
					}
				}
				else if (!this.TechInQueue(techProto.PreTechsImplicit[j]))
				{
					return false;
				}
			}
		}
		int num2 = this.TechQueuedCount(techId);
		if (!this.techStates.ContainsKey(techId))
		{
			return false;
		}
		if (this.techStates[techId].unlocked)
		{
			return false;
		}
		if (this.techStates[techId].maxLevel == 0 && num2 > 0)
		{
			return false;
		}
		if (this.techStates[techId].maxLevel > 0 && (int)this.techStates[techId].curLevel + num2 > (int)this.techStates[techId].maxLevel)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Packing first makes the first zero the true tail. A tech that lands at index 0 also becomes
	/// currentTech through AlterCurrentTech.
	/// </summary>
	public void EnqueueTech(int techId)
	{
		this.ArrangeTechQueue();
		if (!this.CanEnqueueTech(techId))
		{
			return;
		}
		int num = this.techQueue.Length;
		for (int i = 0; i < num; i++)
		{
			if (this.techQueue[i] == 0)
			{
				this.techQueue[i] = techId;
				if (i == 0)
				{
					this.AlterCurrentTech(techId);
				}
				return;
			}
		}
		// Reached only if CanEnqueueTech passed and yet no slot was free, which its last-slot test
		// excludes.
		Assert.CannotBeReached();
	}

	/// <summary>
	/// Shifts every slot one to the left and clears the last, so [5,7,9,0,...] becomes [7,9,0,...].
	/// Tech 7 then becomes current only if all its prerequisites are unlocked.
	/// </summary>
	public void DequeueTech()
	{
		int num = this.techQueue.Length;
		Array.Copy(this.techQueue, 1, this.techQueue, 0, num - 1);
		this.techQueue[num - 1] = 0;
		this.AlterCurrentTech(this.techQueue[0]);
	}

	/// <summary>
	/// Clearing one slot can break entries that depended on it, so the whole queue is revalidated.
	/// currentTech then follows the new head, unless research is paused at 0.
	/// </summary>
	public void RemoveTechInQueue(int index)
	{
		this.techQueue[index] = 0;
		this.VarifyTechQueue();
		if (this.currentTech > 0 && this.currentTech != this.techQueue[0])
		{
			this.AlterCurrentTech(this.techQueue[0]);
		}
	}

	/// <summary>
	/// Leaves the queue intact; AddTechHash ignores hashes while currentTech is 0.
	/// </summary>
	public void PauseTechQueue()
	{
		this.currentTech = 0;
	}

	public void ResumeTechQueue()
	{
		this.AlterCurrentTech(this.techQueue[0]);
	}

	/// <summary>
	/// Sets currentTech to techId only if the tech has a state, is still locked and has all
	/// prerequisites already unlocked; being queued is not enough. Otherwise it sets 0. Key 1000100
	/// is registered whenever the id has a state, locked or not.
	/// </summary>
	private void AlterCurrentTech(int techId)
	{
		if (techId == 0)
		{
			this.currentTech = 0;
			return;
		}
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			this.currentTech = 0;
			return;
		}
		for (int i = 0; i < techProto.PreTechs.Length; i++)
		{
			if (!this.TechUnlocked(techProto.PreTechs[i], techProto.PreTechsMax))
			{
				this.currentTech = 0;
				return;
			}
		}
		for (int j = 0; j < techProto.PreTechsImplicit.Length; j++)
		{
			if (!this.TechUnlocked(techProto.PreTechsImplicit[j], techProto.PreTechsMax))
			{
				this.currentTech = 0;
				return;
			}
		}
		if (this.techStates.ContainsKey(techId))
		{
			if (this.techStates[techId].unlocked)
			{
				this.currentTech = 0;
			}
			else
			{
				this.currentTech = techId;
			}
			this.RegFeatureKey(1000100);
			return;
		}
		this.currentTech = 0;
	}

	/// <summary>
	/// Adds research to currentTech only. Nothing happens for a non-positive count, a paused queue,
	/// or a level whose hashes are already complete. Hashes beyond the need are not carried into
	/// the next level.
	/// </summary>
	public void AddTechHash(long addcnt)
	{
		if (addcnt <= 0L)
		{
			return;
		}
		if (this.currentTech == 0)
		{
			return;
		}
		// A current id with no proto is dequeued so it does not block the queue.
		TechProto techProto = LDB.techs.Select(this.currentTech);
		if (techProto == null)
		{
			this.DequeueTech();
			return;
		}
		if (!this.techStates.ContainsKey(this.currentTech))
		{
			return;
		}
		TechState value = this.techStates[this.currentTech];
		if (value.hashUploaded >= value.hashNeeded)
		{
			return;
		}
		bool flag = false;
		int num = 0;
		value.hashUploaded += addcnt;
		// The statistics counter takes addcnt cast to int, while universe matrix points grow by
		// uPointPerHash per hash: 40 hashes at 2 points add 80.
		this.gameData.statistics.techHashedThisFrame += (int)addcnt;
		this.universeMatrixPointUploaded += (long)value.uPointPerHash * addcnt;
		// Completion has two outcomes. At maxLevel the tech is marked unlocked and num is set to
		// maxLevel. Below it, num keeps the completed level, curLevel advances, and hashes restart
		// at 0 with the next level's need.
		if (value.hashUploaded >= value.hashNeeded)
		{
			if (value.curLevel >= value.maxLevel)
			{
				num = (int)value.maxLevel;
				value.curLevel = value.maxLevel;
				value.hashUploaded = value.hashNeeded;
				value.unlocked = true;
				flag = true;
			}
			else
			{
				num = (int)value.curLevel;
				value.curLevel += 1;
				value.hashUploaded = 0L;
				value.hashNeeded = techProto.GetHashNeeded((int)value.curLevel);
				flag = false;
			}
		}
		// The modified copy is written back before any effects run, so handlers and TechUnlocked
		// already see the new state.
		this.techStates[this.currentTech] = value;
		// Final completion applies recipes, then functions at level num, then item awards, and
		// finally notifies and moves on to the next queue entry.
		if (flag)
		{
			int i = 0;
			int num2 = techProto.UnlockRecipes.Length;
			while (i < num2)
			{
				this.UnlockRecipe(techProto.UnlockRecipes[i]);
				i++;
			}
			int j = 0;
			int num3 = techProto.UnlockFunctions.Length;
			while (j < num3)
			{
				this.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], num);
				j++;
			}
			int k = 0;
			int num4 = techProto.AddItems.Length;
			while (k < num4)
			{
				this.GainTechAwards(techProto.AddItems[k], techProto.AddItemCounts[k]);
				k++;
			}
			this.RegFeatureKey(1000100);
			this.NotifyTechUnlock(this.currentTech, num, false);
			this.DequeueTech();
			return;
		}
		// A completed intermediate level applies functions and awards again but no recipes, since
		// recipes are granted only on the final unlock. This branch runs only when num, the
		// completed level, is above zero.
		if (num > 0)
		{
			int l = 0;
			int num5 = techProto.UnlockFunctions.Length;
			while (l < num5)
			{
				this.UnlockTechFunction(techProto.UnlockFunctions[l], techProto.UnlockValues[l], num);
				l++;
			}
			int m = 0;
			int num6 = techProto.AddItems.Length;
			while (m < num6)
			{
				this.GainTechAwards(techProto.AddItems[m], techProto.AddItemCounts[m]);
				m++;
			}
			this.RegFeatureKey(1000100);
			this.NotifyTechUnlock(this.currentTech, num, false);
			this.DequeueTech();
		}
	}

	/// <summary>
	/// Sand collected from trash is added to counter 2130003.
	/// </summary>
	public void OnCollectSandFromTrash(int sandCount)
	{
		this.AddFeatureValue(2130003, sandCount);
	}

	/// <summary>
	/// Each kill is counted in one of four counters, chosen by whether the enemy is in space and
	/// whether it is dynamic; the scenario is told after counting.
	/// </summary>
	public void OnEnemyKilled(SkillTarget killer, ref EnemyData enemyData)
	{
		if (enemyData.isSpace)
		{
			if (enemyData.dynamic)
			{
				this.AddFeatureValue(2270000, 1);
			}
			else
			{
				this.AddFeatureValue(2270002, 1);
			}
		}
		else if (enemyData.dynamic)
		{
			this.AddFeatureValue(2270001, 1);
		}
		else
		{
			this.AddFeatureValue(2270003, 1);
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.NotifyOnEnemyKill(killer, ref enemyData);
		}
	}

	/// <summary>
	/// Registers key 2280000 on any loss; the killer and the entity are not used.
	/// </summary>
	public void NotifyEntityLost(SkillTarget killer, ref EntityData entity)
	{
		this.RegFeatureKey(2280000);
	}

	/// <summary>
	/// Items whose UnlockKey is -2 become unlocked the first time a positive count enters the
	/// package.
	/// </summary>
	public void OnPlayerPackageAddItem(int itemId, int count, int inc)
	{
		if (count > 0)
		{
			ItemProto itemProto = LDB.items.Select(itemId);
			if (itemProto != null && itemProto.UnlockKey == -2)
			{
				this.UnlockSpecialItem(itemId);
			}
		}
	}

	/// <summary>
	/// UnlockKey -1 means always available. -2 means available once picked up, and otherwise the
	/// check falls through to recipes. A positive key borrows another item's recipes when that item
	/// exists. An item counts as unlocked when any of its recipes is unlocked, and never when it
	/// has no main craft or no recipe list.
	/// </summary>
	public bool ItemUnlocked(int itemId)
	{
		ItemProto itemProto = LDB.items.Select(itemId);
		if (itemProto == null)
		{
			return false;
		}
		if (itemProto.UnlockKey == -1)
		{
			return true;
		}
		if (itemProto.UnlockKey == -2)
		{
			if (this.enemyDropItemUnlocked.Contains(itemProto.ID))
			{
				return true;
			}
		}
		else if (itemProto.UnlockKey > 0)
		{
			ItemProto itemProto2 = LDB.items.Select(itemProto.UnlockKey);
			if (itemProto2 != null)
			{
				itemProto = itemProto2;
			}
		}
		if (itemProto.maincraft == null)
		{
			return false;
		}
		if (itemProto.recipes == null)
		{
			return false;
		}
		foreach (RecipeProto recipeProto in itemProto.recipes)
		{
			if (this.recipeUnlocked.Contains(recipeProto.ID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Broader than ItemUnlocked: items with key -2 always qualify, and an item also counts when an
	/// unlocked recipe appears in its makes list, not only in its recipes.
	/// </summary>
	public bool ItemCanDropByEnemy(int itemId)
	{
		if (this.enemyDropItemUnlocked.Contains(itemId))
		{
			return true;
		}
		ItemProto itemProto = LDB.items.Select(itemId);
		if (itemProto == null)
		{
			return false;
		}
		if (itemProto.UnlockKey == -1)
		{
			return true;
		}
		if (itemProto.UnlockKey == -2)
		{
			return true;
		}
		if (itemProto.UnlockKey > 0)
		{
			ItemProto itemProto2 = LDB.items.Select(itemProto.UnlockKey);
			if (itemProto2 != null)
			{
				itemProto = itemProto2;
			}
		}
		if (itemProto.maincraft == null)
		{
			return false;
		}
		if (itemProto.recipes == null)
		{
			return false;
		}
		foreach (RecipeProto recipeProto in itemProto.recipes)
		{
			if (this.recipeUnlocked.Contains(recipeProto.ID))
			{
				return true;
			}
		}
		foreach (RecipeProto recipeProto2 in itemProto.makes)
		{
			if (this.recipeUnlocked.Contains(recipeProto2.ID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The scenario hears about a recipe only the first time it is added. The delivery package flag
	/// for DISPENSER_RECIPE_ID is set on every call, repeats included.
	/// </summary>
	public void UnlockRecipe(int recipeId)
	{
		if (!this.recipeUnlocked.Contains(recipeId))
		{
			this.recipeUnlocked.Add(recipeId);
			if (GameMain.gameScenario != null)
			{
				GameMain.gameScenario.NotifyOnUnlockRecipe(recipeId);
			}
		}
		if (recipeId == 122)
		{
			this.gameData.mainPlayer.deliveryPackage.unlocked = true;
		}
	}

	/// <summary>
	/// Adds to the set that ItemUnlocked and ItemCanDropByEnemy read, notifying the scenario only
	/// on the first add.
	/// </summary>
	public void UnlockSpecialItem(int itemId)
	{
		if (!this.enemyDropItemUnlocked.Contains(itemId))
		{
			this.enemyDropItemUnlocked.Add(itemId);
			if (GameMain.gameScenario != null)
			{
				GameMain.gameScenario.NotifyOnSpecialItemUnlocked(itemId);
			}
		}
	}

	public void UnlockTutorial(int tutorialId)
	{
		if (!this.tutorialUnlocked.Contains(tutorialId))
		{
			this.tutorialUnlocked.Add(tutorialId);
		}
	}

	/// <summary>
	/// Marks the id as a feature key and adds count to its counter, so repeated builds add up: two
	/// calls with count 1 leave the value at 2.
	/// </summary>
	public void MarkItemBuilt(int itemId, int count = 1)
	{
		this.featureKeys.Add(itemId);
		this.AddFeatureValue(itemId, count);
	}

	/// <summary>
	/// Registering a key twice has no further effect.
	/// </summary>
	public void RegFeatureKey(int featureId)
	{
		this.featureKeys.Add(featureId);
	}

	public void UnregFeatureKey(int featureId)
	{
		this.featureKeys.Remove(featureId);
	}

	/// <summary>
	/// A missing counter starts at addVal, so a first AddFeatureValue(id, 3) stores 3.
	/// </summary>
	public void AddFeatureValue(int featureId, int addVal)
	{
		if (this.featureValues.ContainsKey(featureId))
		{
			Dictionary<int, int> dictionary = this.featureValues;
			int num = dictionary[featureId];
			dictionary[featureId] = num + addVal;
			return;
		}
		this.featureValues.Add(featureId, addVal);
	}

	public void SetFeatureValue(int featureId, int setVal)
	{
		if (this.featureValues.ContainsKey(featureId))
		{
			this.featureValues[featureId] = setVal;
			return;
		}
		this.featureValues.Add(featureId, setVal);
	}

	/// <summary>
	/// Ids that were never touched read as 0.
	/// </summary>
	public int GetFeatureValue(int featureId)
	{
		if (this.featureValues.ContainsKey(featureId))
		{
			return this.featureValues[featureId];
		}
		return 0;
	}

	/// <summary>
	/// True until either key 1000103 or key 1000111 is registered.
	/// </summary>
	public bool SpaceCapsuleExist()
	{
		return !this.HasFeatureKey(1000103) && !this.HasFeatureKey(1000111);
	}

	/// <summary>
	/// Checks only the unlocked flag of each explicit and implicit prerequisite, not PreTechsMax. A
	/// prerequisite with no state fails.
	/// </summary>
	public bool HasPreTechUnlocked(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		for (int i = 0; i < 2; i++)
		{
			int[] array = techProto.PreTechs;
			if (i == 1)
			{
				array = techProto.PreTechsImplicit;
			}
			for (int j = 0; j < array.Length; j++)
			{
				if (!this.techStates.ContainsKey(array[j]) || !this.techStates[array[j]].unlocked)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Checks the cost against the property available to this cluster. With
	/// PropertyOverrideItemArray, each count is scaled by the unfinished share of the current
	/// level: count 100 with 30 of 120 hashes done gives ceil(100×0.75)=75. Otherwise each item
	/// needs ItemPoints × remaining hashes / 3600, so 1 point with 7200 hashes remaining gives 2.
	/// </summary>
	public bool CheckPropertyAdequateForBuyout(int techId)
	{
		if (!this.techStates.ContainsKey(techId))
		{
			return false;
		}
		TechProto techProto = LDB.techs.Select(techId);
		TechState techState = this.TechState(techId);
		PropertySystem propertySystem = DSPGame.propertySystem;
		Player mainPlayer = GameMain.mainPlayer;
		if (techProto == null || propertySystem == null || mainPlayer == null)
		{
			return false;
		}
		long clusterSeedKey = this.gameData.GetClusterSeedKey();
		if (techProto.PropertyOverrideItemArray != null)
		{
			IDCNT[] propertyOverrideItemArray = techProto.PropertyOverrideItemArray;
			for (int i = 0; i < propertyOverrideItemArray.Length; i++)
			{
				int id = propertyOverrideItemArray[i].id;
				int count = propertyOverrideItemArray[i].count;
				float t = Mathf.Clamp01((float)((double)techState.hashUploaded / (double)techState.hashNeeded));
				int num = Mathf.CeilToInt((float)count * (1f - t));
				if (propertySystem.GetItemAvaliableProperty(clusterSeedKey, id) < num)
				{
					return false;
				}
			}
		}
		else
		{
			for (int j = 0; j < techProto.itemArray.Length; j++)
			{
				int iD = techProto.itemArray[j].ID;
				long num2 = (long)techProto.ItemPoints[j] * (techState.hashNeeded - techState.hashUploaded) / 3600L;
				if ((long)propertySystem.GetItemAvaliableProperty(clusterSeedKey, iD) < num2)
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool BuyoutTech(int techId)
	{
		if (!this.techStates.ContainsKey(techId))
		{
			return false;
		}
		TechProto techProto = LDB.techs.Select(techId);
		TechState techState = this.TechState(techId);
		PropertySystem propertySystem = DSPGame.propertySystem;
		Player mainPlayer = GameMain.mainPlayer;
		if (techProto == null || propertySystem == null || mainPlayer == null)
		{
			return false;
		}
		if (techState.hashUploaded >= techState.hashNeeded)
		{
			return false;
		}
		// Prerequisites must be unlocked, not merely queued. The same cost formula then charges
		// both the cluster property system and this game's propertyData, with the ban flag set.
		if (!this.CheckPropertyAdequateForBuyout(techId) || !this.HasPreTechUnlocked(techId))
		{
			return false;
		}
		long clusterSeedKey = this.gameData.GetClusterSeedKey();
		if (techProto.PropertyOverrideItemArray != null)
		{
			IDCNT[] propertyOverrideItemArray = techProto.PropertyOverrideItemArray;
			for (int i = 0; i < propertyOverrideItemArray.Length; i++)
			{
				int id = propertyOverrideItemArray[i].id;
				int count = propertyOverrideItemArray[i].count;
				float t = Mathf.Clamp01((float)((double)techState.hashUploaded / (double)techState.hashNeeded));
				int num = Mathf.CeilToInt((float)count * (1f - t));
				propertySystem.AddItemConsumption(clusterSeedKey, id, num);
				this.AddPropertyItemConsumption(id, num, true);
				// Each spent item is logged as both produced and consumed at the player's nearest
				// factory.
				mainPlayer.mecha.AddProductionStat(id, num, mainPlayer.nearestFactory);
				mainPlayer.mecha.AddConsumptionStat(id, num, mainPlayer.nearestFactory);
			}
		}
		else
		{
			for (int j = 0; j < techProto.itemArray.Length; j++)
			{
				int iD = techProto.itemArray[j].ID;
				long num2 = (long)techProto.ItemPoints[j] * (techState.hashNeeded - techState.hashUploaded) / 3600L;
				propertySystem.AddItemConsumption(clusterSeedKey, iD, (int)num2);
				this.AddPropertyItemConsumption(iD, (int)num2, true);
				mainPlayer.mecha.AddProductionStat(iD, (int)num2, mainPlayer.nearestFactory);
				mainPlayer.mecha.AddConsumptionStat(iD, (int)num2, mainPlayer.nearestFactory);
			}
		}
		// Only the current level is completed, so a multi-level tech needs one buyout per level.
		this.UnlockTechUnlimited(techId, false);
		return true;
	}

	/// <summary>
	/// Completes one level of techId at once, outside the queue. Because hashUploaded is set to
	/// hashNeeded, the completion branch always runs. The effects match AddTechHash, but nothing is
	/// dequeued, and unlockedDirect is passed on to onTechUnlocked.
	/// </summary>
	public void UnlockTechUnlimited(int techId, bool unlockedDirect)
	{
		TechState techState = this.TechState(techId);
		TechProto techProto = LDB.techs.Select(techId);
		bool flag = false;
		int num = 0;
		techState.hashUploaded = techState.hashNeeded;
		if (techState.hashUploaded >= techState.hashNeeded)
		{
			if (techState.curLevel >= techState.maxLevel)
			{
				num = (int)techState.maxLevel;
				techState.curLevel = techState.maxLevel;
				techState.hashUploaded = techState.hashNeeded;
				techState.unlocked = true;
				flag = true;
			}
			else
			{
				num = (int)techState.curLevel;
				techState.curLevel += 1;
				techState.hashUploaded = 0L;
				techState.hashNeeded = techProto.GetHashNeeded((int)techState.curLevel);
				flag = false;
			}
		}
		this.techStates[techId] = techState;
		if (flag)
		{
			int i = 0;
			int num2 = techProto.UnlockRecipes.Length;
			while (i < num2)
			{
				this.UnlockRecipe(techProto.UnlockRecipes[i]);
				i++;
			}
			int j = 0;
			int num3 = techProto.UnlockFunctions.Length;
			while (j < num3)
			{
				this.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], num);
				j++;
			}
			int k = 0;
			int num4 = techProto.AddItems.Length;
			while (k < num4)
			{
				this.GainTechAwards(techProto.AddItems[k], techProto.AddItemCounts[k]);
				k++;
			}
			this.RegFeatureKey(1000100);
			this.NotifyTechUnlock(techId, num, unlockedDirect);
			return;
		}
		if (num > 0)
		{
			int l = 0;
			int num5 = techProto.UnlockFunctions.Length;
			while (l < num5)
			{
				this.UnlockTechFunction(techProto.UnlockFunctions[l], techProto.UnlockValues[l], num);
				l++;
			}
			int m = 0;
			int num6 = techProto.AddItems.Length;
			while (m < num6)
			{
				this.GainTechAwards(techProto.AddItems[m], techProto.AddItemCounts[m]);
				m++;
			}
			this.RegFeatureKey(1000100);
			this.NotifyTechUnlock(techId, num, unlockedDirect);
		}
	}

	/// <summary>
	/// Recursively advances unfinished prerequisites first. It then completes one level of techId
	/// only if no prerequisite was below its max level when checked, so a prerequisite that needs
	/// several levels blocks this call and repeated calls advance further. Unpublished techs are
	/// left unchanged.
	/// </summary>
	public void UnlockTechUnlimitedWithAllPre(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto.Published)
		{
			bool flag = true;
			for (int i = 0; i < 2; i++)
			{
				int[] array = techProto.PreTechs;
				if (i == 1)
				{
					array = techProto.PreTechsImplicit;
				}
				for (int j = 0; j < array.Length; j++)
				{
					if (this.techStates.ContainsKey(array[j]) && !this.techStates[array[j]].unlocked)
					{
						if (this.techStates[array[j]].maxLevel > this.techStates[array[j]].curLevel)
						{
							flag = false;
						}
						this.UnlockTechUnlimitedWithAllPre(array[j]);
					}
				}
			}
			if ((this.techStates.ContainsKey(techId) && !this.techStates[techId].unlocked) && flag)
			{
				this.UnlockTechUnlimited(techId, true);
			}
			// Forced unlocks can change what queued entries need, so the queue is revalidated.
			// currentTech is then set to the head directly, skipping AlterCurrentTech's
			// prerequisite check.
			this.VarifyTechQueue();
			if (this.currentTech != this.techQueue[0])
			{
				this.currentTech = this.techQueue[0];
			}
		}
	}

	/// <summary>
	/// Jumps straight to the final state: unlocked, curLevel at maxLevel and all hashes counted. It
	/// then applies recipes, functions at maxLevel and awards once; intermediate levels get no
	/// separate function calls, unlike AddTechHash. Key 1000100 is registered only for ids above 1.
	/// </summary>
	public void UnlockTech(int techId)
	{
		if (this.techStates.ContainsKey(techId))
		{
			TechState techState = this.techStates[techId];
			techState.unlocked = true;
			techState.curLevel = techState.maxLevel;
			techState.hashUploaded = techState.hashNeeded;
			this.techStates[techId] = techState;
			TechProto techProto = LDB.techs.Select(techId);
			if (techProto != null)
			{
				int i = 0;
				int num = techProto.UnlockRecipes.Length;
				while (i < num)
				{
					this.UnlockRecipe(techProto.UnlockRecipes[i]);
					i++;
				}
				int j = 0;
				int num2 = techProto.UnlockFunctions.Length;
				while (j < num2)
				{
					this.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], (int)techState.maxLevel);
					j++;
				}
				int k = 0;
				int num3 = techProto.AddItems.Length;
				while (k < num3)
				{
					this.GainTechAwards(techProto.AddItems[k], techProto.AddItemCounts[k]);
					k++;
				}
			}
			if (techId > 1)
			{
				this.RegFeatureKey(1000100);
			}
			this.NotifyTechUnlock(techId, (int)techState.maxLevel, false);
		}
	}

	/// <summary>
	/// num rounds value half away from zero: 2.6 gives 3, −2.6 gives −3, and 0.4 gives 0. Integer
	/// effects use num and fractional ones add value. Most cases add, but functions 4, 14, 23, 28
	/// and 76 assign, and 13 and 20 multiply.
	/// </summary>
	public void UnlockTechFunction(int func, double value, int level)
	{
		int num = (int)((value > 0.0) ? (value + 0.5) : (value - 0.5));
		Player mainPlayer = GameMain.mainPlayer;
		Mecha mecha = mainPlayer.mecha;
		switch (func)
		{
		case 1:
			// Drone count, alive count and idle count rise together, so the three stay consistent.
			mecha.constructionModule.droneCount += num;
			mecha.constructionModule.droneAliveCount += num;
			mecha.constructionModule.droneIdleCount += num;
			break;
		case 2:
			mecha.reactorPowerGen += value;
			break;
		case 3:
			mecha.walkSpeed += (float)value;
			break;
		case 4:
			mecha.thrusterLevel = num;
			break;
		case 5:
			// Each unit of num adds ten package slots.
			mainPlayer.package.SetSize(mainPlayer.package.size + num * 10);
			break;
		case 6:
			mainPlayer.mecha.coreEnergyCap += value;
			// Core level is set to the tech level passed in, not to num.
			mainPlayer.mecha.coreLevel = level;
			break;
		case 7:
			mainPlayer.mecha.replicateSpeed += (float)value;
			break;
		case 8:
			this.useIonLayer = true;
			break;
		case 9:
			this.constructionDroneMovement += num;
			break;
		case 10:
			this.constructionDroneSpeed += (float)value;
			break;
		case 11:
			mainPlayer.mecha.maxSailSpeed += (float)value;
			break;
		case 12:
			this.solarSailLife += (float)value;
			break;
		case 13:
			this.solarEnergyLossRate *= (float)value;
			break;
		case 14:
			this.inserterStackCount = num;
			break;
		case 15:
			this.logisticDroneSpeedScale += (float)value;
			break;
		case 16:
			this.logisticShipSpeedScale += (float)value;
			break;
		case 17:
			this.logisticShipWarpDrive = true;
			// Enabling warp also sets every stellar station's warper limit to 50 through GameData.
			this.gameData.SetAllStellarStationMaxWarperCount(50);
			break;
		case 18:
			this.logisticDroneCarries += num;
			break;
		case 19:
			this.logisticShipCarries += num;
			break;
		case 20:
			this.miningCostRate *= (float)value;
			break;
		case 21:
			this.miningSpeedScale += (float)value;
			// Rounds to the nearest thousandth after the add, so a float sum such as 1.2000001 is
			// stored as 1.2.
			this.miningSpeedScale = Mathf.Round(this.miningSpeedScale * 1000f) / 1000f;
			break;
		case 22:
			this.techSpeed += num;
			break;
		case 23:
			this.universeObserveLevel = num;
			break;
		case 24:
			this.storageLevel += num;
			break;
		case 25:
			this.labLevel += num;
			break;
		case 26:
			this.dysonNodeLatitude += (float)value;
			break;
		case 27:
			mainPlayer.mecha.maxWarpSpeed += (float)(value * 40000.0);
			break;
		case 28:
			this.blueprintLimit = num;
			break;
		case 29:
			this.stationPilerLevel += num;
			break;
		case 30:
			this.localStationExtraStorage += num;
			break;
		case 31:
			this.remoteStationExtraStorage += num;
			break;
		case 32:
			mainPlayer.deliveryPackage.colCount += num;
			mainPlayer.deliveryPackage.NotifySizeChange();
			break;
		case 33:
			mainPlayer.deliveryPackage.stackSizeMultiplier += num;
			break;
		case 34:
			this.logisticCourierSpeedScale += (float)value;
			break;
		case 35:
			this.logisticCourierCarries += num;
			break;
		case 36:
			this.dispenserDeliveryMaxAngle += (float)num;
			break;
		case 37:
		{
			// Registers feature key 1600000 plus num, so value 2203 gives key 1602203, the same
			// key Import registers for older saves with tech 1411 unlocked.
			int num2 = 1600000 + num;
			this.RegFeatureKey(num2);
			break;
		}
		default:
			switch (func)
			{
			case 61:
				this.kineticDamageScale += (float)value;
				// Damage scales are rounded to three decimals after each add: 1.2 plus 0.1 becomes
				// 1300 thousandths, stored as 1.3.
				this.kineticDamageScale = (float)((int)((double)this.kineticDamageScale * 1000.0 + 0.5)) / 1000f;
				break;
			case 62:
				this.energyDamageScale += (float)value;
				this.energyDamageScale = (float)((int)((double)this.energyDamageScale * 1000.0 + 0.5)) / 1000f;
				break;
			case 63:
				this.blastDamageScale += (float)value;
				this.blastDamageScale = (float)((int)((double)this.blastDamageScale * 1000.0 + 0.5)) / 1000f;
				break;
			case 64:
				this.magneticDamageScale += (float)value;
				this.magneticDamageScale = (float)((int)((double)this.magneticDamageScale * 1000.0 + 0.5)) / 1000f;
				break;
			case 65:
				mainPlayer.mecha.energyShieldRadius += (float)value;
				break;
			case 66:
				mainPlayer.mecha.energyShieldCapacity += num;
				break;
			case 67:
				this.combatDroneDamageRatio += (float)value;
				this.combatDroneDamageRatio = (float)((int)((double)this.combatDroneDamageRatio * 1000.0 + 0.5)) / 1000f;
				break;
			case 68:
				this.combatDroneROFRatio += (float)value;
				break;
			case 69:
				this.combatDroneDurabilityRatio += (float)value;
				break;
			case 70:
				this.combatDroneSpeedRatio += (float)value;
				// This one function raises the drone and ship speed ratios together.
				this.combatShipSpeedRatio += (float)value;
				break;
			case 71:
				this.combatShipDamageRatio += (float)value;
				this.combatShipDamageRatio = (float)((int)((double)this.combatShipDamageRatio * 1000.0 + 0.5)) / 1000f;
				break;
			case 72:
				this.combatShipROFRatio += (float)value;
				break;
			case 73:
				this.combatShipDurabilityRatio += (float)value;
				break;
			case 74:
			{
				// The field holds the base config rate divided by an accumulated factor. The
				// factor is recovered as base over current, value is added, the result is rounded
				// to two decimals, and the rate becomes base over the new factor: base 1000 at
				// factor 1 plus 0.5 gives 1000/1.5 rounded, which is 667.
				double num3 = (double)Configs.freeMode.planetaryATFieldEnergyRate / (double)this.planetaryATFieldEnergyRate;
				num3 += value;
				num3 = Math.Round(num3, 2);
				this.planetaryATFieldEnergyRate = (long)((double)Configs.freeMode.planetaryATFieldEnergyRate / num3 + 0.5);
				break;
			}
			case 75:
				mainPlayer.mecha.energyShieldUnlocked = true;
				break;
			case 76:
				this.autoReconstructSpeed = (int)value;
				break;
			case 77:
				mainPlayer.mecha.groundCombatModule.fleetCount += (int)value;
				break;
			case 78:
				this.groundFleetPortCount += (int)value;
				break;
			case 79:
				mainPlayer.mecha.spaceCombatModule.fleetCount += (int)value;
				break;
			case 80:
				this.spaceFleetPortCount += (int)value;
				break;
			case 81:
			{
				// The health fraction is captured before hpMaxUpgrade changes, then re-applied to
				// hpMaxApplied and capped at it, so a mecha at half health stays at half health.
				float num4 = (float)mainPlayer.mecha.hp / (float)mainPlayer.mecha.hpMaxApplied;
				mainPlayer.mecha.hpMaxUpgrade += num;
				mainPlayer.mecha.hp = (int)((float)mainPlayer.mecha.hpMaxApplied * num4 + 0.5f);
				if (mainPlayer.mecha.hp > mainPlayer.mecha.hpMaxApplied)
				{
					mainPlayer.mecha.hp = mainPlayer.mecha.hpMaxApplied;
				}
				break;
			}
			case 82:
			{
				// The value is an absolute range increase, turned into a factor of the local
				// range; the space range scales by that same factor. Local 10 with value 5 gives
				// 1.5, so local becomes 15 and space also grows by half.
				float num5 = 1f + (float)(value / (double)mainPlayer.mecha.laserLocalAttackRange);
				mainPlayer.mecha.laserLocalAttackRange *= num5;
				mainPlayer.mecha.laserSpaceAttackRange *= num5;
				break;
			}
			case 83:
			{
				// num is a damage increase, turned into a factor of local damage. Space damage,
				// energy capacity and both energy costs scale by the same factor, each rounded:
				// local 100 with num 20 gives 1.2, so 100 becomes 120.
				float num6 = 1f + (float)num / (float)mainPlayer.mecha.laserLocalDamage;
				mainPlayer.mecha.laserLocalDamage = (int)((float)mainPlayer.mecha.laserLocalDamage * num6 + 0.5f);
				mainPlayer.mecha.laserSpaceDamage = (int)((float)mainPlayer.mecha.laserSpaceDamage * num6 + 0.5f);
				mainPlayer.mecha.laserEnergyCapacity = (int)((float)mainPlayer.mecha.laserEnergyCapacity * num6 + 0.5f);
				mainPlayer.mecha.laserLocalEnergyCost = (int)((float)mainPlayer.mecha.laserLocalEnergyCost * num6 + 0.5f);
				mainPlayer.mecha.laserSpaceEnergyCost = (int)((float)mainPlayer.mecha.laserSpaceEnergyCost * num6 + 0.5f);
				break;
			}
			case 84:
			{
				float num7 = (float)mainPlayer.mecha.hp / (float)mainPlayer.mecha.hpMaxApplied;
				// globalHpEnhancement accumulates, rounded to three decimals, and the health
				// fraction captured above is restored against hpMaxApplied, as in function 81.
				double num8 = value + (double)this.globalHpEnhancement;
				num8 = (double)((int)(num8 * 1000.0 + 0.5)) / 1000.0;
				this.globalHpEnhancement = (float)num8;
				mainPlayer.mecha.hp = (int)((float)mainPlayer.mecha.hpMaxApplied * num7 + 0.5f);
				if (mainPlayer.mecha.hp > mainPlayer.mecha.hpMaxApplied)
				{
					mainPlayer.mecha.hp = mainPlayer.mecha.hpMaxApplied;
				}
				break;
			}
			case 85:
				this.enemyDropScale += (float)value;
				break;
			case 99:
				this.missionAccomplished = true;
				break;
			}
			break;
		}
		// Every call raises onFunctionUnlocked, including ids that match no case.
		if (this.onFunctionUnlocked != null)
		{
			this.onFunctionUnlocked(func, value, level);
		}
	}

	/// <summary>
	/// TryAddItemToPackage returns how many items fit. A shortfall shows a translated tip, and the
	/// pickup popup shows only the amount actually added; this method does not store the rest
	/// anywhere.
	/// </summary>
	public void GainTechAwards(int itemId, int count)
	{
		int num = GameMain.mainPlayer.TryAddItemToPackage(itemId, count, 0, true, 0, false);
		if (num < count)
		{
			UIRealtimeTip.Popup("无法获得科技奖励".Translate(), true, 0);
		}
		UIItemup.Up(itemId, num);
	}

	/// <summary>
	/// Pins use two key ranges: 1010000 plus the id marks Show and 1510000 plus the id marks Hide;
	/// with neither key present the pin is Auto. Show wins when both keys exist.
	/// </summary>
	public EPin GetStarPin(int starId)
	{
		if (this.HasFeatureKey(1010000 + starId))
		{
			return EPin.Show;
		}
		if (this.HasFeatureKey(1510000 + starId))
		{
			return EPin.Hide;
		}
		return EPin.Auto;
	}

	/// <summary>
	/// Planets use the 1020000 and 1520000 ranges in the same way.
	/// </summary>
	public EPin GetPlanetPin(int planetId)
	{
		if (this.HasFeatureKey(1020000 + planetId))
		{
			return EPin.Show;
		}
		if (this.HasFeatureKey(1520000 + planetId))
		{
			return EPin.Hide;
		}
		return EPin.Auto;
	}

	/// <summary>
	/// Messages use the 1030000 and 1530000 ranges.
	/// </summary>
	public EPin GetMessagePin(int msgId)
	{
		if (this.HasFeatureKey(1030000 + msgId))
		{
			return EPin.Show;
		}
		if (this.HasFeatureKey(1530000 + msgId))
		{
			return EPin.Hide;
		}
		return EPin.Auto;
	}

	/// <summary>
	/// Setting one state always removes the other key, so after any Set call at most one of the two
	/// keys is present.
	/// </summary>
	public void SetStarPin(int starId, EPin pin)
	{
		if (pin == EPin.Hide)
		{
			this.UnregFeatureKey(1010000 + starId);
			this.RegFeatureKey(1510000 + starId);
			return;
		}
		if (pin == EPin.Show)
		{
			this.RegFeatureKey(1010000 + starId);
			this.UnregFeatureKey(1510000 + starId);
			return;
		}
		this.UnregFeatureKey(1010000 + starId);
		this.UnregFeatureKey(1510000 + starId);
	}

	/// <summary>
	/// pinnedPlanets follows the Show keys and is sorted by planet id; Import rebuilds it from
	/// those keys.
	/// </summary>
	public void SetPlanetPin(int planetId, EPin pin)
	{
		if (pin == EPin.Hide)
		{
			this.UnregFeatureKey(1020000 + planetId);
			this.RegFeatureKey(1520000 + planetId);
			this.pinnedPlanets.Remove(planetId);
			return;
		}
		if (pin == EPin.Show)
		{
			this.RegFeatureKey(1020000 + planetId);
			this.UnregFeatureKey(1520000 + planetId);
			this.pinnedPlanets[planetId] = planetId;
			return;
		}
		this.UnregFeatureKey(1020000 + planetId);
		this.UnregFeatureKey(1520000 + planetId);
		this.pinnedPlanets.Remove(planetId);
	}

	public void SetMessagePin(int msgId, EPin pin)
	{
		if (pin == EPin.Hide)
		{
			this.UnregFeatureKey(1030000 + msgId);
			this.RegFeatureKey(1530000 + msgId);
			return;
		}
		if (pin == EPin.Show)
		{
			this.RegFeatureKey(1030000 + msgId);
			this.UnregFeatureKey(1530000 + msgId);
			return;
		}
		this.UnregFeatureKey(1030000 + msgId);
		this.UnregFeatureKey(1530000 + msgId);
	}

	/// <summary>
	/// Cycles Auto to Show to Hide and back to Auto.
	/// </summary>
	public void ToggleStarPin(int starId)
	{
		if (this.GetStarPin(starId) == EPin.Auto)
		{
			this.SetStarPin(starId, EPin.Show);
			return;
		}
		if (this.GetStarPin(starId) == EPin.Show)
		{
			this.SetStarPin(starId, EPin.Hide);
			return;
		}
		this.SetStarPin(starId, EPin.Auto);
	}

	/// <summary>
	/// Same three-state cycle as ToggleStarPin.
	/// </summary>
	public void TogglePlanetPin(int planetId)
	{
		if (this.GetPlanetPin(planetId) == EPin.Auto)
		{
			this.SetPlanetPin(planetId, EPin.Show);
			return;
		}
		if (this.GetPlanetPin(planetId) == EPin.Show)
		{
			this.SetPlanetPin(planetId, EPin.Hide);
			return;
		}
		this.SetPlanetPin(planetId, EPin.Auto);
	}

	public void ToggleMessagePin(int msgId)
	{
		if (this.GetMessagePin(msgId) == EPin.Auto)
		{
			this.SetMessagePin(msgId, EPin.Show);
			return;
		}
		if (this.GetMessagePin(msgId) == EPin.Show)
		{
			this.SetMessagePin(msgId, EPin.Hide);
			return;
		}
		this.SetMessagePin(msgId, EPin.Auto);
	}

	/// <summary>
	/// Raises aggressiveness one step from the current level and does nothing at Rampage or above:
	/// Dummy sets 0, Passive 0.5, Torpid 1, Normal 2 and Sharp 3. It then updates the lowest
	/// property multiplier and difficulty seen, charges the given property cost to the cluster and
	/// to this game's tallies without the ban flag, and passes the space sector the level read
	/// before the change and the level read after it.
	/// </summary>
	public void IncreaseDFAggressiveness(int propertyCostId, int propertyCostCount)
	{
		EAggressiveLevel aggressiveLevel = this.combatSettings.aggressiveLevel;
		if (aggressiveLevel >= EAggressiveLevel.Rampage)
		{
			return;
		}
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Dummy:
			this.combatSettings.aggressiveness = 0f;
			break;
		case EAggressiveLevel.Passive:
			this.combatSettings.aggressiveness = 0.5f;
			break;
		case EAggressiveLevel.Torpid:
			this.combatSettings.aggressiveness = 1f;
			break;
		case EAggressiveLevel.Normal:
			this.combatSettings.aggressiveness = 2f;
			break;
		case EAggressiveLevel.Sharp:
			this.combatSettings.aggressiveness = 3f;
			break;
		}
		// minimalPropertyMultiplier and minimalDifficulty are only ever lowered here, so they keep
		// the lowest values since SetForNewGame or load.
		float num = this.currentPropertyMultiplier;
		if (num < this.minimalPropertyMultiplier)
		{
			this.minimalPropertyMultiplier = num;
		}
		float difficulty = this.combatSettings.difficulty;
		if (difficulty < this.minimalDifficulty)
		{
			this.minimalDifficulty = difficulty;
		}
		long clusterSeedKey = this.gameData.GetClusterSeedKey();
		DSPGame.propertySystem.AddItemConsumption(clusterSeedKey, propertyCostId, propertyCostCount);
		this.AddPropertyItemConsumption(propertyCostId, propertyCostCount, false);
		this.gameData.spaceSector.OnDFAggressivenessChanged(aggressiveLevel, this.combatSettings.aggressiveLevel);
	}

	/// <summary>
	/// Mirror of IncreaseDFAggressiveness one step down, stopping at Dummy: Passive sets −1, Torpid
	/// 0, Normal 0.5, Sharp 1 and Rampage 2.
	/// </summary>
	public void DecreaseDFAggressiveness(int propertyCostId, int propertyCostCount)
	{
		EAggressiveLevel aggressiveLevel = this.combatSettings.aggressiveLevel;
		if (aggressiveLevel <= EAggressiveLevel.Dummy)
		{
			return;
		}
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Passive:
			this.combatSettings.aggressiveness = -1f;
			break;
		case EAggressiveLevel.Torpid:
			this.combatSettings.aggressiveness = 0f;
			break;
		case EAggressiveLevel.Normal:
			this.combatSettings.aggressiveness = 0.5f;
			break;
		case EAggressiveLevel.Sharp:
			this.combatSettings.aggressiveness = 1f;
			break;
		case EAggressiveLevel.Rampage:
			this.combatSettings.aggressiveness = 2f;
			break;
		}
		float num = this.currentPropertyMultiplier;
		if (num < this.minimalPropertyMultiplier)
		{
			this.minimalPropertyMultiplier = num;
		}
		float difficulty = this.combatSettings.difficulty;
		if (difficulty < this.minimalDifficulty)
		{
			this.minimalDifficulty = difficulty;
		}
		long clusterSeedKey = this.gameData.GetClusterSeedKey();
		DSPGame.propertySystem.AddItemConsumption(clusterSeedKey, propertyCostId, propertyCostCount);
		this.AddPropertyItemConsumption(propertyCostId, propertyCostCount, false);
		this.gameData.spaceSector.OnDFAggressivenessChanged(aggressiveLevel, this.combatSettings.aggressiveLevel);
	}

	/// <summary>
	/// Derived from the resource multiplier and the combat difficulty, rounded to two decimals;
	/// sandbox mode gives 0. Scarcer resources give a higher base: 1.0 gives 1 and 0.5 gives 2.
	/// Difficulty d adds d×(base×0.5+0.5), plus 1 more from 9.999 up. Base 1 at difficulty 2 gives
	/// 3.00, and base 2 at difficulty 1 gives 3.50.
	/// </summary>
	private float currentPropertyMultiplier
	{
		get
		{
			float num = 0f;
			GameDesc gameDesc = this.gameData.gameDesc;
			if (gameDesc.isSandboxMode)
			{
				return 0f;
			}
			float num2 = gameDesc.isCombatMode ? this.combatSettings.difficulty : 0f;
			// Each band's upper bound is inclusive, so exactly 0.65 gives 2 and exactly 1.25 gives
			// 1; anything above 8.5 gives 0.4.
			if (gameDesc.resourceMultiplier <= 0.15f)
			{
				num = 4f;
			}
			else if (gameDesc.resourceMultiplier <= 0.65f)
			{
				num = 2f;
			}
			else if (gameDesc.resourceMultiplier > 0.65f && gameDesc.resourceMultiplier <= 0.9f)
			{
				num = 1.5f;
			}
			else if (gameDesc.resourceMultiplier > 0.9f && gameDesc.resourceMultiplier <= 1.25f)
			{
				num = 1f;
			}
			else if (gameDesc.resourceMultiplier > 1.25f && gameDesc.resourceMultiplier <= 1.75f)
			{
				num = 0.9f;
			}
			else if (gameDesc.resourceMultiplier > 1.75f && gameDesc.resourceMultiplier <= 2.5f)
			{
				num = 0.8f;
			}
			else if (gameDesc.resourceMultiplier > 2.5f && gameDesc.resourceMultiplier <= 4f)
			{
				num = 0.7f;
			}
			else if (gameDesc.resourceMultiplier > 4f && gameDesc.resourceMultiplier <= 6.5f)
			{
				num = 0.6f;
			}
			else if (gameDesc.resourceMultiplier > 6.5f && gameDesc.resourceMultiplier <= 8.5f)
			{
				num = 0.5f;
			}
			else
			{
				num = 0.4f;
			}
			num += num2 * (num * 0.5f + 0.5f);
			if (num2 >= 9.999f)
			{
				num += 1f;
			}
			num = (float)((int)(num * 100f + 0.5)) / 100f;
			return num;
		}
	}

	/// <summary>
	/// A negative amount can shorten the truce but never below zero, and the sector is notified on
	/// every call.
	/// </summary>
	public void AddTruceTime(long _truce_time)
	{
		this.dfTruceTimer += _truce_time;
		if (this.dfTruceTimer < 0L)
		{
			this.dfTruceTimer = 0L;
		}
		this.gameData.spaceSector.OnDFTruce();
	}

	/// <summary>
	/// Writes format version 13, then every field in a fixed order that Import must read back
	/// identically; each version gate in Import compares against this number.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(13);
		w.Write(this.recipeUnlocked.Count);
		foreach (int value in this.recipeUnlocked)
		{
			w.Write(value);
		}
		w.Write(this.enemyDropItemUnlocked.Count);
		foreach (int value2 in this.enemyDropItemUnlocked)
		{
			w.Write(value2);
		}
		w.Write(this.tutorialUnlocked.Count);
		foreach (int value3 in this.tutorialUnlocked)
		{
			w.Write(value3);
		}
		w.Write(this.featureKeys.Count);
		foreach (int value4 in this.featureKeys)
		{
			w.Write(value4);
		}
		w.Write(this.featureValues.Count);
		using (Dictionary<int, int>.Enumerator enumerator5 = this.featureValues.GetEnumerator())
		{
			while (enumerator5.MoveNext())
			{
				KeyValuePair<int, int> keyValuePair = enumerator5.Current;
				w.Write(keyValuePair.Key);
				w.Write(keyValuePair.Value);
			}
		}
		this.journalSystem.Export(w);
		w.Write(this.techStates.Count);
		foreach (KeyValuePair<int, TechState> keyValuePair2 in this.techStates)
		{
			w.Write(keyValuePair2.Key);
			// uPointPerHash is not written, because Import recomputes it from the proto;
			// hashNeeded is also recomputed there.
			w.Write(keyValuePair2.Value.unlocked);
			w.Write(keyValuePair2.Value.curLevel);
			w.Write(keyValuePair2.Value.maxLevel);
			w.Write(keyValuePair2.Value.hashUploaded);
			w.Write(keyValuePair2.Value.hashNeeded);
		}
		w.Write(this.autoManageLabItems);
		w.Write(this.currentTech);
		// The queue length is stored so Import can size the array to match.
		w.Write(this.techQueue.Length);
		for (int i = 0; i < this.techQueue.Length; i++)
		{
			w.Write(this.techQueue[i]);
		}
		w.Write(this.universeObserveLevel);
		w.Write(this.blueprintLimit);
		w.Write(this.solarSailLife);
		w.Write(this.solarEnergyLossRate);
		w.Write(this.useIonLayer);
		w.Write(this.inserterStackCount);
		w.Write(this.constructionDroneSpeed);
		w.Write(this.constructionDroneMovement);
		w.Write(this.autoReconstructSpeed);
		w.Write(this.logisticDroneSpeed);
		w.Write(this.logisticDroneSpeedScale);
		w.Write(this.logisticDroneCarries);
		w.Write(this.logisticShipSailSpeed);
		w.Write(this.logisticShipWarpSpeed);
		w.Write(this.logisticShipSpeedScale);
		w.Write(this.logisticShipWarpDrive);
		w.Write(this.logisticShipCarries);
		w.Write(this.logisticCourierSpeed);
		w.Write(this.logisticCourierSpeedScale);
		w.Write(this.logisticCourierCarries);
		w.Write(this.dispenserDeliveryMaxAngle);
		w.Write(this.miningCostRate);
		w.Write(this.miningSpeedScale);
		w.Write(this.storageLevel);
		w.Write(this.labLevel);
		w.Write(this.techSpeed);
		w.Write(this.dysonNodeLatitude);
		w.Write(this.universeMatrixPointUploaded);
		w.Write(this.missionAccomplished);
		w.Write(this.stationPilerLevel);
		w.Write(this.remoteStationExtraStorage);
		w.Write(this.localStationExtraStorage);
		w.Write(this.kineticDamageScale);
		w.Write(this.energyDamageScale);
		w.Write(this.blastDamageScale);
		w.Write(this.magneticDamageScale);
		w.Write(this.planetaryATFieldEnergyRate);
		w.Write(this.globalHpEnhancement);
		w.Write(this.enemyDropScale);
		w.Write(this.groundFleetPortCount);
		w.Write(this.spaceFleetPortCount);
		w.Write(this.combatDroneDamageRatio);
		w.Write(this.combatDroneROFRatio);
		w.Write(this.combatDroneDurabilityRatio);
		w.Write(this.combatDroneSpeedRatio);
		w.Write(this.combatShipDamageRatio);
		w.Write(this.combatShipROFRatio);
		w.Write(this.combatShipDurabilityRatio);
		w.Write(this.combatShipSpeedRatio);
		w.Write(this.fighterInitializeSpeedScale);
		w.Write(this.minimalPropertyMultiplier);
		w.Write(this.minimalDifficulty);
		w.Write(this.dfTruceTimer);
		this.combatSettings.Export(w);
		// Property tallies are written as a count followed by id/count pairs, production before
		// consumption.
		w.Write(this.propertyData.totalProduction.Count);
		for (int j = 0; j < this.propertyData.totalProduction.Count; j++)
		{
			w.Write(this.propertyData.totalProduction[j].id);
			w.Write(this.propertyData.totalProduction[j].count);
		}
		w.Write(this.propertyData.totalConsumption.Count);
		for (int k = 0; k < this.propertyData.totalConsumption.Count; k++)
		{
			w.Write(this.propertyData.totalConsumption[k].id);
			w.Write(this.propertyData.totalConsumption[k].count);
		}
		w.Write(this.hasUsedPropertyBanAchievement);
		w.Write(this.createWithSandboxMode);
	}

	/// <summary>
	/// Reads the version first and gates each later field on it, substituting config or neutral
	/// defaults for fields an older save lacks. It adds into the containers Init created rather
	/// than replacing them, and then applies fix-ups keyed on gameData.patch.
	/// </summary>
	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		int num2 = r.ReadInt32();
		for (int i = 0; i < num2; i++)
		{
			this.recipeUnlocked.Add(r.ReadInt32());
		}
		// Versions below 11 have no enemy-drop set, and tutorials are present from version 2.
		if (num < 11)
		{
			this.enemyDropItemUnlocked.Clear();
		}
		else
		{
			int num3 = r.ReadInt32();
			for (int j = 0; j < num3; j++)
			{
				this.enemyDropItemUnlocked.Add(r.ReadInt32());
			}
		}
		if (num >= 2)
		{
			int num4 = r.ReadInt32();
			for (int k = 0; k < num4; k++)
			{
				this.tutorialUnlocked.Add(r.ReadInt32());
			}
		}
		int num5 = r.ReadInt32();
		for (int l = 0; l < num5; l++)
		{
			int num6 = r.ReadInt32();
			this.featureKeys.Add(num6);
			// Planet Show keys between 1020000 and 1030000 rebuild pinnedPlanets, so key 1020105
			// pins planet 105; saves before version 3 have these keys removed.
			if (num6 > 1020000 && num6 < 1030000)
			{
				if (num < 3)
				{
					this.featureKeys.Remove(num6);
				}
				else
				{
					this.pinnedPlanets[num6 - 1020000] = num6 - 1020000;
				}
			}
		}
		if (num >= 5)
		{
			num5 = r.ReadInt32();
			for (int m = 0; m < num5; m++)
			{
				int key = r.ReadInt32();
				int value = r.ReadInt32();
				this.featureValues[key] = value;
			}
		}
		else
		{
			this.featureValues.Clear();
		}
		if (num >= 6)
		{
			this.journalSystem.Import(r);
		}
		else
		{
			this.journalSystem.SetForNewGame();
		}
		int num7 = r.ReadInt32();
		for (int n = 0; n < num7; n++)
		{
			int techProc = r.ReadInt32();
			TechProto techProto = LDB.techs.Select(techProc);
			TechState value2 = default(TechState);
			value2.unlocked = r.ReadBoolean();
			value2.curLevel = r.ReadInt32();
			value2.maxLevel = r.ReadInt32();
			value2.hashUploaded = r.ReadInt64();
			value2.hashNeeded = r.ReadInt64();
			// States for tech ids with no proto are discarded. hashNeeded is replaced by the
			// proto's need at the saved level.
			if (techProto != null)
			{
				value2.hashNeeded = techProto.GetHashNeeded((int)value2.curLevel);
				if (techProto.Items.Length != 0 && techProto.Items[0] == 6006)
				{
					value2.uPointPerHash = techProto.ItemPoints[0];
				}
				this.techStates.Add(techProc, value2);
			}
		}
		// Techs in the tables but not in the save get fresh locked states, so afterwards
		// techStates holds an entry for every proto, which the fix-ups below index directly.
		foreach (TechProto techProto2 in LDB.techs.dataArray)
		{
			if (!this.techStates.ContainsKey(techProto2.ID))
			{
				int uPointPerHash = 0;
				if (techProto2.Items.Length != 0 && techProto2.Items[0] == 6006)
				{
					uPointPerHash = techProto2.ItemPoints[0];
				}
				TechState value3 = new TechState(false, techProto2.Level, techProto2.MaxLevel, 0L, techProto2.GetHashNeeded(techProto2.Level), uPointPerHash);
				this.techStates.Add(techProto2.ID, value3);
			}
		}
		this.autoManageLabItems = r.ReadBoolean();
		this.currentTech = r.ReadInt32();
		// A saved current tech with no state is cleared.
		if (!this.techStates.ContainsKey(this.currentTech))
		{
			this.currentTech = 0;
		}
		// From version 1 the queue is stored with its length. Ids with no state are skipped and
		// the rest are packed to the front, so [5,999,7] with 999 unknown becomes [5,7,0]. Version
		// 0 gets eight slots holding only the current tech.
		if (num >= 1)
		{
			int num9 = r.ReadInt32();
			this.techQueue = new int[num9];
			int num10 = 0;
			for (int num11 = 0; num11 < num9; num11++)
			{
				int key2 = r.ReadInt32();
				if (this.techStates.ContainsKey(key2))
				{
					this.techQueue[num10++] = key2;
				}
			}
		}
		else
		{
			this.techQueue = new int[8];
			this.techQueue[0] = this.currentTech;
		}
		this.universeObserveLevel = r.ReadInt32();
		if (num >= 4)
		{
			this.blueprintLimit = r.ReadInt32();
		}
		else
		{
			this.blueprintLimit = Configs.freeMode.blueprintLimit;
		}
		this.solarSailLife = r.ReadSingle();
		this.solarEnergyLossRate = r.ReadSingle();
		this.useIonLayer = r.ReadBoolean();
		this.inserterStackCount = r.ReadInt32();
		if (num >= 11)
		{
			this.constructionDroneSpeed = r.ReadSingle();
			this.constructionDroneMovement = r.ReadInt32();
			this.autoReconstructSpeed = r.ReadInt32();
		}
		else
		{
			this.constructionDroneSpeed = Configs.freeMode.droneSpeed;
			this.constructionDroneMovement = Configs.freeMode.droneMovement;
			this.autoReconstructSpeed = 0;
		}
		this.logisticDroneSpeed = r.ReadSingle();
		this.logisticDroneSpeedScale = r.ReadSingle();
		this.logisticDroneCarries = r.ReadInt32();
		this.logisticShipSailSpeed = r.ReadSingle();
		this.logisticShipWarpSpeed = r.ReadSingle();
		this.logisticShipSpeedScale = r.ReadSingle();
		this.logisticShipWarpDrive = r.ReadBoolean();
		this.logisticShipCarries = r.ReadInt32();
		if (num >= 10)
		{
			this.logisticCourierSpeed = r.ReadSingle();
			this.logisticCourierSpeedScale = r.ReadSingle();
			this.logisticCourierCarries = r.ReadInt32();
			this.dispenserDeliveryMaxAngle = r.ReadSingle();
		}
		else
		{
			this.logisticCourierSpeed = Configs.freeMode.logisticCourierSpeed;
			this.logisticCourierSpeedScale = 1f;
			this.logisticCourierCarries = Configs.freeMode.logisticCourierCarries;
			this.dispenserDeliveryMaxAngle = Configs.freeMode.dispenserDeliveryMaxAngle;
		}
		// For patch below 7, courier speed and carries are rebuilt from unlocked techs. Each of
		// 3401 to 3406 adds 0.1 or 0.15, tech 3407 adds 0.2 times its curLevel minus 7, and each
		// unlocked tech from 3501 to 3507 adds one carry.
		if (this.gameData.patch < 7)
		{
			if (this.techStates[3401].unlocked)
			{
				this.logisticCourierSpeedScale += 0.1f;
			}
			if (this.techStates[3402].unlocked)
			{
				this.logisticCourierSpeedScale += 0.1f;
			}
			if (this.techStates[3403].unlocked)
			{
				this.logisticCourierSpeedScale += 0.15f;
			}
			if (this.techStates[3404].unlocked)
			{
				this.logisticCourierSpeedScale += 0.15f;
			}
			if (this.techStates[3405].unlocked)
			{
				this.logisticCourierSpeedScale += 0.15f;
			}
			if (this.techStates[3406].unlocked)
			{
				this.logisticCourierSpeedScale += 0.15f;
			}
			this.logisticCourierSpeedScale += 0.2f * (float)(this.techStates[3407].curLevel - 7L);
			for (int num13 = 3501; num13 <= 3507; num13++)
			{
				if (this.techStates[num13].unlocked)
				{
					this.logisticCourierCarries++;
				}
			}
		}
		// Below patch 8, carries reset to 8 and are then set by the highest-numbered unlocked tech
		// from 3501 to 3507, replacing the earlier increments: with 3501 and 3503 unlocked, the
		// result is 12.
		if (this.gameData.patch < 8)
		{
			this.logisticCourierCarries = 8;
			if (this.techStates[3501].unlocked)
			{
				this.logisticCourierCarries = 9;
			}
			if (this.techStates[3502].unlocked)
			{
				this.logisticCourierCarries = 10;
			}
			if (this.techStates[3503].unlocked)
			{
				this.logisticCourierCarries = 12;
			}
			if (this.techStates[3504].unlocked)
			{
				this.logisticCourierCarries = 14;
			}
			if (this.techStates[3505].unlocked)
			{
				this.logisticCourierCarries = 16;
			}
			if (this.techStates[3506].unlocked)
			{
				this.logisticCourierCarries = 18;
			}
			if (this.techStates[3507].unlocked)
			{
				this.logisticCourierCarries = 20;
			}
		}
		// Saves before version 11 with tech 1411 unlocked receive key 1602203.
		if (num < 11 && this.techStates[1411].unlocked)
		{
			int featureId = 1602203;
			this.RegFeatureKey(featureId);
		}
		this.miningCostRate = r.ReadSingle();
		this.miningSpeedScale = r.ReadSingle();
		this.storageLevel = r.ReadInt32();
		this.labLevel = r.ReadInt32();
		this.techSpeed = r.ReadInt32();
		this.dysonNodeLatitude = r.ReadSingle();
		this.universeMatrixPointUploaded = r.ReadInt64();
		this.missionAccomplished = r.ReadBoolean();
		// Saves below patch 3 with tech 1602 unlocked receive recipe 117.
		if (this.gameData.patch < 3 && this.techStates[1602].unlocked)
		{
			this.UnlockRecipe(117);
		}
		if (num >= 7)
		{
			this.stationPilerLevel = r.ReadInt32();
			this.remoteStationExtraStorage = r.ReadInt32();
			this.localStationExtraStorage = r.ReadInt32();
		}
		else
		{
			this.stationPilerLevel = 1;
			this.remoteStationExtraStorage = 0;
			this.localStationExtraStorage = 0;
		}
		if (num >= 11)
		{
			this.kineticDamageScale = r.ReadSingle();
			this.energyDamageScale = r.ReadSingle();
			this.blastDamageScale = r.ReadSingle();
			this.magneticDamageScale = r.ReadSingle();
			this.planetaryATFieldEnergyRate = r.ReadInt64();
			if (num >= 12)
			{
				this.globalHpEnhancement = r.ReadSingle();
			}
			else
			{
				this.globalHpEnhancement = 0f;
			}
			if (num >= 13)
			{
				this.enemyDropScale = r.ReadSingle();
				// A stored drop scale below 1 is replaced by one derived from mining speed: scale
				// 2 gives (2−1)×0.4+1 = 1.4. Older saves use the same formula.
				if (this.enemyDropScale < 0.9999f)
				{
					this.enemyDropScale = (this.miningSpeedScale - 1f) * 0.4f + 1f;
				}
			}
			else
			{
				this.enemyDropScale = (this.miningSpeedScale - 1f) * 0.4f + 1f;
			}
			this.groundFleetPortCount = r.ReadInt32();
			this.spaceFleetPortCount = r.ReadInt32();
			this.combatDroneDamageRatio = r.ReadSingle();
			this.combatDroneROFRatio = r.ReadSingle();
			this.combatDroneDurabilityRatio = r.ReadSingle();
			this.combatDroneSpeedRatio = r.ReadSingle();
			this.combatShipDamageRatio = r.ReadSingle();
			this.combatShipROFRatio = r.ReadSingle();
			this.combatShipDurabilityRatio = r.ReadSingle();
			this.combatShipSpeedRatio = r.ReadSingle();
			this.fighterInitializeSpeedScale = r.ReadSingle();
			this.minimalPropertyMultiplier = r.ReadSingle();
			this.minimalDifficulty = r.ReadSingle();
			this.dfTruceTimer = r.ReadInt64();
			this.combatSettings.Import(r);
		}
		else
		{
			this.kineticDamageScale = 1f;
			this.energyDamageScale = 1f;
			this.blastDamageScale = 1f;
			this.magneticDamageScale = 1f;
			this.planetaryATFieldEnergyRate = Configs.freeMode.planetaryATFieldEnergyRate;
			this.enemyDropScale = (this.miningSpeedScale - 1f) * 0.4f + 1f;
			this.groundFleetPortCount = 0;
			this.spaceFleetPortCount = 0;
			this.combatDroneDamageRatio = 1f;
			this.combatDroneROFRatio = 1f;
			this.combatDroneDurabilityRatio = 1f;
			this.combatDroneSpeedRatio = 1f;
			this.combatShipDamageRatio = 1f;
			this.combatShipROFRatio = 1f;
			this.combatShipDurabilityRatio = 1f;
			this.combatShipSpeedRatio = 1f;
			this.fighterInitializeSpeedScale = 1f;
			// gameDesc is null-checked here, and 1 is used when it is absent.
			this.minimalPropertyMultiplier = ((this.gameData.gameDesc != null) ? this.gameData.gameDesc.propertyMultiplier : 1f);
			this.minimalDifficulty = 0f;
			this.dfTruceTimer = 0L;
			this.combatSettings.SetDefault();
		}
		if (num >= 8)
		{
			int num14 = r.ReadInt32();
			for (int num15 = 0; num15 < num14; num15++)
			{
				int id = r.ReadInt32();
				int count = r.ReadInt32();
				IDCNT item = new IDCNT(id, count);
				this.propertyData.totalProduction.Add(item);
			}
			num14 = r.ReadInt32();
			for (int num16 = 0; num16 < num14; num16++)
			{
				int id2 = r.ReadInt32();
				int count2 = r.ReadInt32();
				IDCNT item2 = new IDCNT(id2, count2);
				this.propertyData.totalConsumption.Add(item2);
			}
			if (num >= 11)
			{
				this.hasUsedPropertyBanAchievement = r.ReadBoolean();
			}
			else
			{
				// Before version 11, the ban flag is taken from whether the property data shows
				// any use.
				this.hasUsedPropertyBanAchievement = this.propertyData.hasUsedProperty;
			}
		}
		else
		{
			this.propertyData.Clear();
		}
		// Saves before version 9 count as not created in sandbox mode.
		if (num >= 9)
		{
			this.createWithSandboxMode = r.ReadBoolean();
			return;
		}
		this.createWithSandboxMode = false;
	}

	/// <summary>
	/// Copies the combat multipliers into the caller's struct; fighterInitializeSpeedScale and the
	/// truce and difficulty fields are not included.
	/// </summary>
	public void GetCombatUpgradeData(ref CombatUpgradeData combatUpgradeData)
	{
		combatUpgradeData.kineticDamageScale = this.kineticDamageScale;
		combatUpgradeData.energyDamageScale = this.energyDamageScale;
		combatUpgradeData.blastDamageScale = this.blastDamageScale;
		combatUpgradeData.magneticDamageScale = this.magneticDamageScale;
		combatUpgradeData.groundFleetPortCount = this.groundFleetPortCount;
		combatUpgradeData.spaceFleetPortCount = this.spaceFleetPortCount;
		combatUpgradeData.combatDroneDamageRatio = this.combatDroneDamageRatio;
		combatUpgradeData.combatDroneROFRatio = this.combatDroneROFRatio;
		combatUpgradeData.combatDroneDurabilityRatio = this.combatDroneDurabilityRatio;
		combatUpgradeData.combatDroneSpeedRatio = this.combatDroneSpeedRatio;
		combatUpgradeData.combatShipDamageRatio = this.combatShipDamageRatio;
		combatUpgradeData.combatShipROFRatio = this.combatShipROFRatio;
		combatUpgradeData.combatShipDurabilityRatio = this.combatShipDurabilityRatio;
		combatUpgradeData.combatShipSpeedRatio = this.combatShipSpeedRatio;
	}

	/// <summary>
	/// True once tech 1503 is unlocked or any of the EJECTOR_ID, SILO_ID or RECEIVER_ID items is
	/// marked built.
	/// </summary>
	public bool dysonSphereSystemUnlocked
	{
		get
		{
			return this.TechUnlocked(1503) || this.IsItemBuilt(2311) || this.IsItemBuilt(2312) || this.IsItemBuilt(2208);
		}
	}

	public bool ultraPhotonUnlocked
	{
		get
		{
			return this.TechUnlocked(1506);
		}
	}

	public bool dysonSphereLayerPanelUnlocked
	{
		get
		{
			// True once tech 1522 is unlocked or a SILO_ID item is marked built.
			return this.TechUnlocked(1522) || this.IsItemBuilt(2312);
		}
	}

	public bool verticalConstructUnlocked
	{
		get
		{
			return this.TechUnlocked(1601) || this.TechUnlocked(1002) || this.TechUnlocked(1601) || this.TechUnlocked(1602);
		}
	}

	public bool combatDroneUnlocked
	{
		get
		{
			return this.TechUnlocked(1819);
		}
	}

	public bool combatShipUnlocked
	{
		get
		{
			return this.TechUnlocked(1822);
		}
	}

	private const int kDeliverySystemKeyTechId = 1608;

	/// <summary>
	/// The recipe whose unlock also sets the delivery package flag, matching the literal in
	/// UnlockRecipe.
	/// </summary>
	private const int DISPENSER_RECIPE_ID = 122;

	private const int kDysonSphereSystemKeyTechId = 1503;

	private const int RECEIVER_ID = 2208;

	private const int EJECTOR_ID = 2311;

	private const int SILO_ID = 2312;

	private const int kUltraPhotonKeyTechId = 1506;

	private const int kDysonSphereLayerPanelKeyTechId = 1522;

	private const int kStorageTechId = 1601;

	private const int kLabTechId = 1002;

	private const int kBeltTechId = 1601;

	private const int kSplitterTechId = 1602;

	private const int kCombatDroneTechId = 1819;

	private const int kCombatShipTechId = 1822;

	/// <summary>
	/// buildMaxHeight switches formulas at this same value, written there as a literal.
	/// </summary>
	public const int MAX_LAB_LEVEL = 15;

	public const int MAX_STORAGE_LEVEL = 8;

	public GameData gameData;

	/// <summary>
	/// Unlocked recipe ids, filled from the free-mode config, tech unlocks and saves.
	/// </summary>
	public HashSet<int> recipeUnlocked;

	/// <summary>
	/// Items with UnlockKey -2 that have been picked up; ItemUnlocked and ItemCanDropByEnemy read
	/// it.
	/// </summary>
	public HashSet<int> enemyDropItemUnlocked;

	public HashSet<int> tutorialUnlocked;

	/// <summary>
	/// One state per tech proto after SetForNewGame or Import; values are copies, so updates must
	/// be written back by key.
	/// </summary>
	public Dictionary<int, TechState> techStates;

	/// <summary>
	/// A mixed id space: built item ids, pin keys from 1010000 to 1530000 plus an id, star keys
	/// from 3000000, and other fixed ids. Only membership is recorded.
	/// </summary>
	public HashSet<int> featureKeys;

	/// <summary>
	/// Integer counters keyed like featureKeys; missing entries read as 0.
	/// </summary>
	public Dictionary<int, int> featureValues;

	public JournalSystem journalSystem;

	/// <summary>
	/// Shown planets, keyed and valued by planet id, kept in step with their Show keys by
	/// SetPlanetPin and Import.
	/// </summary>
	public SortedList<int, int> pinnedPlanets;

	public bool autoManageLabItems;

	/// <summary>
	/// Research queue of fixed length (8 for new games, the saved length on load), with positive
	/// tech ids packed at the front and zeros after; slot 0 is the tech that currentTech should
	/// match.
	/// </summary>
	public int[] techQueue;

	public int universeObserveLevel;

	public int blueprintLimit;

	public float solarSailLife;

	public float solarEnergyLossRate;

	public bool useIonLayer;

	public int inserterStackCount;

	public float constructionDroneSpeed;

	public int constructionDroneMovement;

	public int autoReconstructSpeed;

	public float logisticDroneSpeed;

	public float logisticDroneSpeedScale;

	public int logisticDroneCarries;

	public float logisticShipSailSpeed;

	public float logisticShipWarpSpeed;

	public float logisticShipSpeedScale;

	public bool logisticShipWarpDrive;

	public int logisticShipCarries;

	public float logisticCourierSpeed;

	public float logisticCourierSpeedScale;

	public int logisticCourierCarries;

	public float dispenserDeliveryMaxAngle;

	public float miningCostRate;

	public float miningSpeedScale;

	public int storageLevel;

	public int labLevel;

	public int techSpeed;

	public float dysonNodeLatitude;

	/// <summary>
	/// Grows by uPointPerHash for every hash uploaded.
	/// </summary>
	public long universeMatrixPointUploaded;

	public bool missionAccomplished;

	public int stationPilerLevel;

	public int remoteStationExtraStorage;

	public int localStationExtraStorage;

	public float kineticDamageScale;

	public float energyDamageScale;

	public float blastDamageScale;

	public float magneticDamageScale;

	/// <summary>
	/// The base config rate divided by the factor that function 74 accumulates.
	/// </summary>
	public long planetaryATFieldEnergyRate;

	public float globalHpEnhancement;

	/// <summary>
	/// Raised by function 85; Import derives it from miningSpeedScale when a save lacks it or
	/// stores less than 1.
	/// </summary>
	public float enemyDropScale;

	public int groundFleetPortCount;

	public int spaceFleetPortCount;

	public float combatDroneDamageRatio;

	public float combatDroneROFRatio;

	public float combatDroneDurabilityRatio;

	public float combatDroneSpeedRatio;

	public float combatShipDamageRatio;

	public float combatShipROFRatio;

	public float combatShipDurabilityRatio;

	public float combatShipSpeedRatio;

	public float fighterInitializeSpeedScale;

	/// <summary>
	/// Lowest property multiplier seen, starting from the game description and lowered by the DF
	/// aggressiveness changes.
	/// </summary>
	public float minimalPropertyMultiplier;

	public float minimalDifficulty;

	/// <summary>
	/// Truce length in AfterTick calls; each call lowers it by one, and AddTruceTime clamps it at
	/// zero.
	/// </summary>
	public long dfTruceTimer;

	public CombatSettings combatSettings;

	public bool createWithSandboxMode;

	/// <summary>
	/// Per-game property tallies, written and read by Export and Import as id/count lists.
	/// </summary>
	public ClusterPropertyData propertyData;

	/// <summary>
	/// Sticky flag, set by any AddPropertyItemConsumption call with banAchievement true.
	/// </summary>
	public bool hasUsedPropertyBanAchievement;
}
