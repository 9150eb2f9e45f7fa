/*
 * Holds one planet's factory state: parallel pools for entities, prebuilds, crafts, enemies,
 * veins, vegetation and ruins, each paired with a cursor and a stack of recycled ids, plus the
 * subsystems for cargo, power, storage, construction, combat, transport and digital parts. Init
 * binds the factory to its planet and game data, sizes the pools, copies vein and vegetation
 * records out of the planet's raw data, and then builds the subsystems. AddEntityData hands out
 * entity ids and grows the entity pools; CreateEntityDisplayComponents attaches model, minimap,
 * collider and audio handles to an entity. UnloadDisplay zeroes those handles across all pools,
 * while Free drops the pools and frees every subsystem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlanetFactory
{
	public int index { get; private set; }
	public GameData gameData { get; private set; }
	public PlanetData planet { get; private set; }

	public int planetId
	{
		get { return planet.id; }
	}

	/// <summary>
	/// Reads the sphere slot for the planet's star by star index without creating anything;
	/// CheckOrCreateDysonSphere goes through gameData.CreateDysonSphere with the same index.
	/// </summary>
	public DysonSphere dysonSphere
	{
		get { return gameData.dysonSpheres[planet.star.index]; }
	}

	public SpaceSector sector;

	public SkillSystem skillSystem;

	/// <summary>
	/// Set by Init, which makes it true only when this planet is the galaxy's birth planet.
	/// </summary>
	public bool landed;

	#region entity

	/// <summary>
	/// Indexed by entity id; entityAnimPool, entitySignPool, entityMutexs and entityNeeds are
	/// parallel arrays with the same length and index, all resized together by SetEntityCapacity.
	/// </summary>
	public EntityData[] entityPool;

	public AnimData[] entityAnimPool;

	public SignData[] entitySignPool;

	/// <summary>
	/// Holds kMaxBuildingConn (16) ints per entity, which is why SetEntityCapacity allocates and
	/// copies newCapacity * 16 elements.
	/// </summary>
	public int[] entityConnPool;

	public Mutex[] entityMutexs;

	public int[][] entityNeeds;

	private int entityCapacity;

	/// <summary>
	/// Stack of freed entity ids whose top sits at entityRecycleCursor - 1; AddEntityData pops from
	/// it before it advances entityCursor.
	/// </summary>
	private int[] entityRecycle;

	private int entityRecycleCursor;

	public const int kMaxBuildingConn = 16;

	/// <summary>
	/// These three slot numbers lie inside the 16 connection slots kept for each entity.
	/// </summary>
	public const int kAddonSlot = 13;

	public const int kMultiLevelInputSlot = 14;

	public const int kMultiLevelOutputSlot = 15;

	/// <summary>
	/// Live entities are the slots below the cursor minus the recycled ones, less one more slot;
	/// for example, a cursor of 10 with 3 recycled ids gives 6.
	/// </summary>
	public int entityCount
	{
		get { return entityCursor - entityRecycleCursor - 1; }
	}

	#endregion

	#region prebuild

	/// <summary>
	/// Free sets each record's parameters to null before it drops this pool.
	/// </summary>
	public PrebuildData[] prebuildPool;

	public int[] prebuildConnPool;

	private int prebuildCapacity;

	private int[] prebuildRecycle;

	private int prebuildRecycleCursor;

	public int prebuildCount
	{
		get { return prebuildCursor - prebuildRecycleCursor - 1; }
	}

	#endregion

	#region craft

	public CraftData[] craftPool;

	public AnimData[] craftAnimPool;

	private int craftCapacity;

	private int[] craftRecycle;

	private int craftRecycleCursor;

	public int craftCount
	{
		get { return craftCursor - craftRecycleCursor - 1; }
	}

	#endregion

	#region enemy

	public EnemyData[] enemyPool;

	public AnimData[] enemyAnimPool;

	private int enemyCapacity;

	private int[] enemyRecycle;

	private int enemyRecycleCursor;

	public int enemyCount
	{
		get { return enemyCursor - enemyRecycleCursor - 1; }
	}

	#endregion

	#region vein

	public VeinData[] veinPool;

	public AnimData[] veinAnimPool;

	private int veinCapacity;

	private int[] veinRecycle;

	private int veinRecycleCursor;

	public VeinGroup[] veinGroups;

	/// <summary>
	/// One bit per vein type, set by AddMiningFlagUnsafe; _veinMiningFlag works the same way
	/// through AddVeinMiningFlagUnsafe.
	/// </summary>
	private int _miningFlag;

	private int _veinMiningFlag;

	public int veinCount
	{
		get { return veinCursor - veinRecycleCursor - 1; }
	}

	public int miningFlag
	{
		get { return _miningFlag; }
	}

	public int veinMiningFlag
	{
		get { return _veinMiningFlag; }
	}

	/// <summary>
	/// Only ORs a bit in and never clears one; for example, a vein type with value 3 sets bit value
	/// 8. C# masks the shift count to five bits, so only type values 0 to 31 get distinct bits.
	/// </summary>
	public void AddMiningFlagUnsafe(EVeinType addVeinType)
	{
		_miningFlag |= 1 << (byte)addVeinType;
	}

	public void AddVeinMiningFlagUnsafe(EVeinType addVeinType)
	{
		_veinMiningFlag |= 1 << (byte)addVeinType;
	}

	#endregion

	#region veget

	public VegeData[] vegePool;

	private int vegeCapacity;

	private int[] vegeRecycle;

	private int vegeRecycleCursor;

	public int vegeCount
	{
		get { return vegeCursor - vegeRecycleCursor - 1; }
	}

	#endregion

	#region ruin

	public RuinData[] ruinPool;

	private int ruinCapacity;

	private int[] ruinRecycle;

	private int ruinRecycleCursor;

	public int ruinCount
	{
		get { return ruinCursor - ruinRecycleCursor - 1; }
	}

	#endregion

	#region systems

	public HashSystem hashSystemDynamic;

	/// <summary>
	/// AddEntityData buckets every new entity here by its position and stores the returned address
	/// in the entity's hashAddress.
	/// </summary>
	public HashSystem hashSystemStatic;

	public CargoContainer cargoContainer;

	public CargoTraffic cargoTraffic;

	public MiniBlockContainer blockContainer;

	public FactoryStorage factoryStorage;

	public PowerSystem powerSystem;

	public ConstructionSystem constructionSystem;

	public FactorySystem factorySystem;

	public EnemyDFGroundSystem enemySystem;

	public CombatGroundSystem combatGroundSystem;

	public DefenseSystem defenseSystem;

	public PlanetATField planetATField;

	public PlanetTransport transport;

	public PlatformSystem platformSystem;

	public DigitalSystem digitalSystem;

	#endregion

	/// <summary>
	/// Indexed by model ID rather than by position in the model table, and sized with 64 slots
	/// beyond the number of model records.
	/// </summary>
	public static PrefabDesc[] PrefabDescByModelIndex;

	/// <summary>
	/// Fills the table only while it is still null, so later calls do nothing. With 300 model
	/// records, for example, it allocates 364 slots, and each record's ID must be below 364.
	/// </summary>
	public static void InitPrefabDescArray()
	{
		if (PrefabDescByModelIndex == null)
		{
			var array = LDB.models.dataArray;
			PrefabDescByModelIndex = new PrefabDesc[array.Length + 64];
			for (int i = 0; i < array.Length; i++)
			{
				PrefabDescByModelIndex[array[i].ID] = array[i].prefabDesc;
			}
		}
	}

	/// <summary>
	/// Binds this factory and its planet to each other, then sizes the entity, craft, prebuild and
	/// enemy pools before creating the subsystems. The vein and vegetation pools get their sizes
	/// from the planet's raw data.
	/// </summary>
	public void Init(GameData _gameData, PlanetData _planet, int _index)
	{
		index = _index;
		gameData = _gameData;
		planet = _planet;
		planet.factory = this;
		sector = gameData.spaceSector;
		skillSystem = gameData.spaceSector.skillSystem;
		landed = false;
		if (planet.id == _gameData.galaxy.birthPlanetId)
		{
			landed = true;
		}
		bool isCombatMode = gameData.gameDesc.isCombatMode;
		SetEntityCapacity(1024);
		SetCraftCapacity(128);
		SetPrebuildCapacity(256);
		// In combat mode the enemy pool starts at 1024 slots, otherwise at 32; the ruin pool
		// follows the same rule further down.
		SetEnemyCapacity(isCombatMode ? 1024 : 32);
		hashSystemDynamic = new HashSystem();
		hashSystemStatic = new HashSystem();
		cargoContainer = new CargoContainer();
		cargoTraffic = new CargoTraffic(planet);
		blockContainer = new MiniBlockContainer();
		factoryStorage = new FactoryStorage(planet);
		powerSystem = new PowerSystem(planet);
		constructionSystem = new ConstructionSystem(planet);
		// When the planet is neither loaded nor loading, its raw data is regenerated so the veins
		// and vegetation can be copied. The same flag then unloads the planet at the end of the
		// method, so it returns to its unloaded state.
		bool flag = !planet.loaded && !planet.loading;
		if (flag)
		{
			planet.RegenerateRawDataImmediately();
		}
		PlanetRawData data = planet.data;
		// Capacity is the raw data's cursor plus two, and the first veinCursor records are copied,
		// so each vein keeps the id it has in the raw data. The vegetation pool is filled the same
		// way just below.
		SetVeinCapacity(data.veinCursor + 2);
		veinCursor = data.veinCursor;
		Array.Copy(data.veinPool, veinPool, veinCursor);
		// Called only after veinPool and veinCursor hold the copied records.
		InitVeinHashAddress();
		InitVeinGroups(planet);
		SetVegeCapacity(data.vegeCursor + 2);
		vegeCursor = data.vegeCursor;
		Array.Copy(data.vegePool, vegePool, vegeCursor);
		InitVegeHashAddress();
		SetRuinCapacity(isCombatMode ? 1024 : 32);
		factorySystem = new FactorySystem(planet);
		enemySystem = new EnemyDFGroundSystem(planet);
		combatGroundSystem = new CombatGroundSystem(planet);
		defenseSystem = new DefenseSystem(planet);
		planetATField = new PlanetATField(planet);
		transport = new PlanetTransport(gameData, planet);
		// The transport object is constructed and then initialised by a separate Init call before
		// the platform and digital systems are created.
		transport.Init();
		platformSystem = new PlatformSystem(planet);
		digitalSystem = new DigitalSystem(planet);
		// Unloads only when this method did the regeneration, so a planet that was already loaded
		// or loading stays as it was.
		if (flag)
		{
			planet.Unload();
		}
	}

	/// <summary>
	/// Drops the planet reference and every pool array, then frees each subsystem and sets it to
	/// null. The null checks let Free run even when a subsystem was never created or was already
	/// freed. Cursors and capacities keep their values.
	/// </summary>
	public void Free()
	{
		planet = null;
		entityPool = null;
		entityAnimPool = null;
		entitySignPool = null;
		entityConnPool = null;
		entityMutexs = null;
		entityNeeds = null;
		entityRecycle = null;
		craftPool = null;
		craftAnimPool = null;
		craftRecycle = null;
		if (prebuildPool != null)
		{
			// Clears each prebuild's parameters reference before the pool itself is dropped.
			for (int i = 0; i < prebuildPool.Length; i++)
			{
				prebuildPool[i].parameters = null;
			}
		}
		prebuildPool = null;
		prebuildRecycle = null;
		prebuildConnPool = null;
		enemyPool = null;
		enemyAnimPool = null;
		enemyRecycle = null;
		veinPool = null;
		veinAnimPool = null;
		veinRecycle = null;
		vegePool = null;
		vegeRecycle = null;
		ruinPool = null;
		ruinRecycle = null;
		if (hashSystemDynamic != null)
		{
			hashSystemDynamic.Free();
			hashSystemDynamic = null;
		}
		if (hashSystemStatic != null)
		{
			hashSystemStatic.Free();
			hashSystemStatic = null;
		}
		if (cargoContainer != null)
		{
			cargoContainer.Free();
			cargoContainer = null;
		}
		if (cargoTraffic != null)
		{
			cargoTraffic.Free();
			cargoTraffic = null;
		}
		if (blockContainer != null)
		{
			blockContainer.Free();
			blockContainer = null;
		}
		if (factoryStorage != null)
		{
			factoryStorage.Free();
			factoryStorage = null;
		}
		if (powerSystem != null)
		{
			powerSystem.Free();
			powerSystem = null;
		}
		if (constructionSystem != null)
		{
			constructionSystem.Free();
			constructionSystem = null;
		}
		if (factorySystem != null)
		{
			factorySystem.Free();
			factorySystem = null;
		}
		if (enemySystem != null)
		{
			enemySystem.Free();
			enemySystem = null;
		}
		if (combatGroundSystem != null)
		{
			combatGroundSystem.Free();
			combatGroundSystem = null;
		}
		if (defenseSystem != null)
		{
			defenseSystem.Free();
			defenseSystem = null;
		}
		if (planetATField != null)
		{
			planetATField.Free();
			planetATField = null;
		}
		if (transport != null)
		{
			transport.Free();
			transport = null;
		}
		if (platformSystem != null)
		{
			platformSystem.Free();
			platformSystem = null;
		}
		if (digitalSystem != null)
		{
			digitalSystem.Free();
			digitalSystem = null;
		}
	}

	/// <summary>
	/// Tears down rendering: it destroys belt rendering batches and clears minimap blocks. It then
	/// zeroes the model, minimap, collider and audio ids in every slot below each pool's cursor,
	/// recycled slots included, and leaves the simulation data untouched. The zeroed ids are what
	/// CreateEntityDisplayComponents checks, for example mmblockId == 0, so it can rebuild them
	/// later.
	/// </summary>
	public void UnloadDisplay()
	{
		if (cargoTraffic != null)
		{
			cargoTraffic.DestroyRenderingBatches();
		}
		if (blockContainer != null)
		{
			blockContainer.Clear();
		}
		for (int i = 0; i < entityCursor; i++)
		{
			entityPool[i].modelId = 0;
			entityPool[i].mmblockId = 0;
			entityPool[i].colliderId = 0;
			entityPool[i].audioId = 0;
		}
		for (int j = 0; j < craftCursor; j++)
		{
			craftPool[j].modelId = 0;
			craftPool[j].mmblockId = 0;
			craftPool[j].colliderId = 0;
			craftPool[j].audioId = 0;
		}
		for (int k = 0; k < vegeCursor; k++)
		{
			vegePool[k].modelId = 0;
			vegePool[k].colliderId = 0;
		}
		for (int l = 0; l < veinCursor; l++)
		{
			veinPool[l].modelId = 0;
			veinPool[l].colliderId = 0;
			veinPool[l].minerBaseModelId = 0;
			veinPool[l].minerCircleModelId0 = 0;
			veinPool[l].minerCircleModelId1 = 0;
			veinPool[l].minerCircleModelId2 = 0;
			veinPool[l].minerCircleModelId3 = 0;
		}
		for (int m = 0; m < prebuildCursor; m++)
		{
			prebuildPool[m].modelId = 0;
			prebuildPool[m].colliderId = 0;
		}
		for (int n = 0; n < enemyCursor; n++)
		{
			enemyPool[n].modelId = 0;
			enemyPool[n].mmblockId = 0;
			enemyPool[n].colliderId = 0;
			enemyPool[n].audioId = 0;
		}
		for (int num = 0; num < ruinCursor; num++)
		{
			ruinPool[num].modelId = 0;
			ruinPool[num].mmblockId = 0;
			ruinPool[num].colliderId = 0;
		}
	}

	public DysonSphere CheckOrCreateDysonSphere()
	{
		return gameData.CreateDysonSphere(planet.star.index);
	}

	/// <summary>
	/// Swaps each parallel entity array for a new one of newCapacity and copies the smaller of the
	/// old and new capacities; growing from 1024 to 2048, for example, copies 1024 records and
	/// 16384 connection ints. entityRecycle is reallocated, not copied.
	/// </summary>
	private void SetEntityCapacity(int newCapacity)
	{
		var array = entityPool;
		entityPool = new EntityData[newCapacity];
		entityRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, entityPool, (newCapacity > entityCapacity) ? entityCapacity : newCapacity);
		}
		var array2 = entityAnimPool;
		entityAnimPool = new AnimData[newCapacity];
		if (array2 != null)
		{
			Array.Copy(array2, entityAnimPool, (newCapacity > entityCapacity) ? entityCapacity : newCapacity);
		}
		var array3 = entitySignPool;
		entitySignPool = new SignData[newCapacity];
		if (array3 != null)
		{
			Array.Copy(array3, entitySignPool, (newCapacity > entityCapacity) ? entityCapacity : newCapacity);
		}
		var array4 = entityConnPool;
		entityConnPool = new int[newCapacity * 16];
		if (array4 != null)
		{
			Array.Copy(array4, entityConnPool, ((newCapacity > entityCapacity) ? entityCapacity : newCapacity) * 16);
		}
		var array5 = entityMutexs;
		entityMutexs = new Mutex[newCapacity];
		if (array5 != null)
		{
			Array.Copy(array5, entityMutexs, entityCapacity);
		}
		var array6 = entityNeeds;
		entityNeeds = new int[newCapacity][];
		if (array6 != null)
		{
			Array.Copy(array6, entityNeeds, (newCapacity > entityCapacity) ? entityCapacity : newCapacity);
		}
		entityCapacity = newCapacity;
	}

	/// <summary>
	/// Takes a recycled id if one is available, otherwise the next cursor value, and overwrites the
	/// id passed in. When that id equals the capacity, the pools double first; for example, cursor
	/// 1024 with capacity 1024 yields id 1024 and capacity 2048. The record is stored before it is
	/// hashed, and the method returns the new id.
	/// </summary>
	public int AddEntityData(EntityData entity)
	{
		if (entityRecycleCursor > 0)
		{
			entity.id = entityRecycle[--entityRecycleCursor];
		}
		else
		{
			entity.id = entityCursor++;
		}
		if (entity.id == entityCapacity)
		{
			SetEntityCapacity(entityCapacity * 2);
		}
		entityPool[entity.id] = entity;
		entityPool[entity.id].hashAddress = hashSystemStatic.AddObjectToBucket(entity.id, entity.pos, EObjectType.Entity);
		return entity.id;
	}

	/// <summary>
	/// Returns early, with nothing attached, when the model index has no model record or the record
	/// has no prefab description. Otherwise it adds a GPU-instanced model and then, when needed, a
	/// minimap block, colliders and audio, storing each returned id on the entity.
	/// </summary>
	public void CreateEntityDisplayComponents(int entityId)
	{
		int modelIndex = entityPool[entityId].modelIndex;
		ModelProto modelProto = LDB.models.modelArray[modelIndex];
		if (modelProto == null)
		{
			return;
		}
		PrefabDesc prefabDesc = modelProto.prefabDesc;
		if (prefabDesc == null)
		{
			return;
		}
		entityPool[entityId].modelId = GameMain.gpuiManager.AddModel(modelIndex, entityId, entityPool[entityId].pos, entityPool[entityId].rot, true);
		// Adds a minimap block only when the prefab has a minimap type and the entity has no block
		// yet.
		if (prefabDesc.minimapType > 0 && entityPool[entityId].mmblockId == 0)
		{
			if (entityPool[entityId].inserterId == 0)
			{
				entityPool[entityId].mmblockId = blockContainer.AddMiniBlock(entityId, prefabDesc.minimapType, entityPool[entityId].pos, entityPool[entityId].rot, prefabDesc.selectSize);
			}
			else
			{
				InserterComponent insterComponent = factorySystem.inserterPool[entityPool[entityId].inserterId];
				Assert.Positive(insterComponent.id);
				// For an inserter, the block sits halfway between the entity position and the
				// inserter's pos2, facing pos2, with the normalized midpoint as its up direction.
				// Its length is half the span plus 0.2, so a span of 4 gives a z size of 2.2.
				Vector3 pos2 = Vector3.Lerp(entityPool[entityId].pos, insterComponent.pos2, 0.5f);
				Quaternion rot = Quaternion.LookRotation(insterComponent.pos2 - entityPool[entityId].pos, pos2.normalized);
				Vector3 size = new Vector3(0.7f, 0.7f, Vector3.Distance(insterComponent.pos2, entityPool[entityId].pos) * 0.5f + 0.2f);
				entityPool[entityId].mmblockId = blockContainer.AddMiniBlock(entityId, prefabDesc.minimapType, pos2, rot, size);
			}
		}
		if (prefabDesc.colliders != null && prefabDesc.colliders.Length != 0)
		{
			// Each pass hands BindToObject the entity's current colliderId and stores the id that
			// comes back.
			for (int i = 0; i < prefabDesc.colliders.Length; i++)
			{
				if (entityPool[entityId].inserterId != 0)
				{
					ColliderData colliderData = prefabDesc.colliders[i];
					InserterComponent insterComponent2 = factorySystem.inserterPool[entityPool[entityId].inserterId];
					Assert.Positive(insterComponent2.id);
					Vector3 pos = Vector3.Lerp(entityPool[entityId].pos, insterComponent2.pos2, 0.5f);
					Quaternion rot2 = Quaternion.LookRotation(insterComponent2.pos2 - entityPool[entityId].pos, pos.normalized);
					// Stretches the collider along the inserter's span to half the distance plus
					// its own z extent, with 0.1 as the floor; a span of 3 with ext.z 0.1 gives
					// 1.6.
					colliderData.ext = new Vector3(colliderData.ext.x, colliderData.ext.y, Mathf.Max(0.1f, Vector3.Distance(insterComponent2.pos2, entityPool[entityId].pos) * 0.5f + colliderData.ext.z));
					entityPool[entityId].colliderId = planet.physics.AddColliderData(colliderData.BindToObject(entityId, entityPool[entityId].colliderId, EObjectType.Entity, pos, rot2));
				}
				else if (entityPool[entityId].beltId != 0)
				{
					// For belts, only the first collider is added, and only while the entity has
					// none.
					if (entityPool[entityId].colliderId == 0)
					{
						entityPool[entityId].colliderId = planet.physics.AddColliderData(prefabDesc.colliders[i].BindToObject(entityId, 0, EObjectType.Entity, entityPool[entityId].pos, entityPool[entityId].rot));
					}
				}
				else
				{
					entityPool[entityId].colliderId = planet.physics.AddColliderData(prefabDesc.colliders[i].BindToObject(entityId, entityPool[entityId].colliderId, EObjectType.Entity, entityPool[entityId].pos, entityPool[entityId].rot));
				}
			}
		}
		if (prefabDesc.hasAudio)
		{
			entityPool[entityId].audioId = planet.audio.AddAudioData(entityId, EObjectType.Entity, entityPool[entityId].pos, prefabDesc);
			if (entityPool[entityId].speakerId > 0)
			{
				SpeakerComponent speakerComponent = digitalSystem.speakerPool[entityPool[entityId].speakerId];
				// Applies the speaker's sound and falloff settings only when the speaker slot's id
				// matches the entity's speakerId.
				if (speakerComponent.id == entityPool[entityId].speakerId)
				{
					planet.audio.ChangeAudioSpeakerInfo(entityPool[entityId].audioId, speakerComponent.audioId, speakerComponent.oneShotAudioId, speakerComponent.repeatTimes);
					planet.audio.ChangeAudioDataFalloff(entityPool[entityId].audioId, speakerComponent.falloffRadius0, speakerComponent.falloffRadius1);
				}
			}
		}
	}

	private HashSet<int> _rmv_id_list = new HashSet<int>();

	/// <summary>
	/// Value-tuple hash sets compare all members for equality, so two entries count as duplicates
	/// only when every field matches.
	/// </summary>
	private HashSet<(int tmp, int ext, int type, EPrototype proto, Vector3 pos, Quaternion rot, Vector3 ext_vec)> _craft_add_id_list_0 = new();
	private HashSet<(int ext, int type, Vector3 pos, Quaternion rot, Vector3 ext_vec)> _craft_add_id_list_1 = new();

	public const float VEIN_BURIED_OFS = 50f;

	private List<int> tmp_vein_group_merge = new List<int>();
	private bool[] tmp_vein_group_flags;
	private int[] tmp_vein_group_idx_mapping;
	/// <summary>
	/// Static, so one value is shared by every PlanetFactory instance.
	/// </summary>
	public static bool batchBuild;

	private Dictionary<int, int> tmp_levelChanges = new Dictionary<int, int>();

	private int[] tmp_ids;

	private int[] tmp_entity_ids;

	private StorageComponent _tmp_package = new StorageComponent(4);

	private ItemBundle _tmp_items = new ItemBundle();

	private ItemBundle _tmp_itemIds = new ItemBundle();
}
