using System;
using System.IO;
using UnityEngine;

// The space around the stars: the enemies and crafts flying there, the Dark Fog hives on their
// orbits, and the frames (astros) everything in space is placed in. Ids below 1000000 are the
// galaxy's stars and planets (galaxyAstros); ids from 1000000 index astros, whose slots
// 1 + starIndex * 8 + orbit belong to the hives.
public class SpaceSector
{
	public GameData gameData;

	public GalaxyData galaxy;

	public AstroData[] galaxyAstros;

	public AstroData[] astros;

	public int astroCursor;

	public EnemyData[] enemyPool;

	public AnimData[] enemyAnimPool;

	public int enemyCursor = 1;

	private int enemyCapacity;

	private int[] enemyRecycle;

	private int enemyRecycleCursor;

	public CraftData[] craftPool;

	public AnimData[] craftAnimPool;

	public int craftCursor = 1;

	private int craftCapacity;

	private int[] craftRecycle;

	private int craftRecycleCursor;

	// The first hive of each star (by star index), linked to the others through nextSibling.
	public EnemyDFHiveSystem[] dfHives;

	// Hives by astro slot (hiveAstroId - 1000000).
	public EnemyDFHiveSystem[] dfHivesByAstro;

	public DataPool<SpaceRuinData> spaceRuins;

	public SkillSystem skillSystem;

	public CombatSpaceSystem combatSpaceSystem;

	// Set by SectorModel.Init where the sector is drawn.
	public SectorModel model;

	public SectorPhysics physics;

	public SectorAudio audio;

	public static PrefabDesc[] PrefabDescByModelIndex;

	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.galaxy = _gameData.galaxy;
		this.galaxyAstros = this.galaxy.astrosData;
		int starCount = this.galaxy.starCount;
		// Slot 0 is unused, slots 1 to starCount * 8 are kept for hives (8 orbits per star), and
		// 63 are spare for other astros; 10 stars give 144 slots.
		this.astros = new AstroData[starCount * 8 + 64];
		for (int i = 0; i < this.astros.Length; i++)
		{
			this.astros[i].id = 1000000 + i;
		}
		// Astros from NewAstroData start after the hive slots; with 10 stars the cursor starts at
		// 81.
		this.astroCursor = starCount * 8 + 1;
		this.SetEnemyCapacity(256);
		this.SetCraftCapacity(256);
		this.dfHives = new EnemyDFHiveSystem[starCount];
		// Kept the same length as astros so any astro slot can index it.
		this.dfHivesByAstro = new EnemyDFHiveSystem[this.astros.Length];
		this.spaceRuins = new DataPool<SpaceRuinData>();
		this.spaceRuins.Reset();
		// The table is static, so it is built once and shared by every sector. It is indexed by
		// model ID and sized to the largest ID plus one, with at least 64 entries.
		if (SpaceSector.PrefabDescByModelIndex == null)
		{
			ModelProto[] models = LDB.models.dataArray;
			int length = 64;
			for (int i = 0; i < models.Length; i++)
			{
				length = Math.Max(length, models[i].ID + 1);
			}
			SpaceSector.PrefabDescByModelIndex = new PrefabDesc[length];
			for (int i = 0; i < models.Length; i++)
			{
				SpaceSector.PrefabDescByModelIndex[models[i].ID] = models[i].prefabDesc;
			}
		}
		this.physics = new SectorPhysics(this);
		this.audio = new SectorAudio(this);
		this.skillSystem = new SkillSystem(this);
		this.combatSpaceSystem = new CombatSpaceSystem(this);
		this.physics.Init();
		this.audio.Init();
	}

	public void Free()
	{
		if (this.dfHives != null)
		{
			for (int i = 0; i < this.dfHives.Length; i++)
			{
				for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; )
				{
					// next is read before Free, so the walk does not depend on what Free leaves in
					// nextSibling.
					EnemyDFHiveSystem next = hive.nextSibling;
					hive.Free();
					hive = next;
				}
			}
			this.dfHives = null;
		}
		this.dfHivesByAstro = null;
		if (this.combatSpaceSystem != null)
		{
			this.combatSpaceSystem.Free();
			this.combatSpaceSystem = null;
		}
		if (this.skillSystem != null)
		{
			this.skillSystem.Free();
			this.skillSystem = null;
		}
		if (this.audio != null)
		{
			this.audio.Free();
			this.audio = null;
		}
		if (this.physics != null)
		{
			this.physics.Free();
			this.physics = null;
		}
		if (this.spaceRuins != null)
		{
			this.spaceRuins.Free();
			this.spaceRuins = null;
		}
		this.model = null;
		this.enemyPool = null;
		this.enemyAnimPool = null;
		this.craftPool = null;
		this.craftAnimPool = null;
		this.astros = null;
		this.galaxyAstros = null;
		this.galaxy = null;
		this.gameData = null;
	}

	private void SetEnemyCapacity(int newCapacity)
	{
		EnemyData[] oldPool = this.enemyPool;
		AnimData[] oldAnim = this.enemyAnimPool;
		int[] oldRecycle = this.enemyRecycle;
		this.enemyPool = new EnemyData[newCapacity];
		this.enemyAnimPool = new AnimData[newCapacity];
		this.enemyRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			// The copies keep live slots and recycled ids at the same indices; a smaller capacity
			// would drop what lies past it.
			Array.Copy(oldPool, this.enemyPool, Math.Min(oldPool.Length, newCapacity));
			Array.Copy(oldAnim, this.enemyAnimPool, Math.Min(oldAnim.Length, newCapacity));
			Array.Copy(oldRecycle, this.enemyRecycle, Math.Min(oldRecycle.Length, newCapacity));
		}
		this.enemyCapacity = newCapacity;
	}

	private void SetCraftCapacity(int newCapacity)
	{
		CraftData[] oldPool = this.craftPool;
		AnimData[] oldAnim = this.craftAnimPool;
		int[] oldRecycle = this.craftRecycle;
		this.craftPool = new CraftData[newCapacity];
		this.craftAnimPool = new AnimData[newCapacity];
		this.craftRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.craftPool, Math.Min(oldPool.Length, newCapacity));
			Array.Copy(oldAnim, this.craftAnimPool, Math.Min(oldAnim.Length, newCapacity));
			Array.Copy(oldRecycle, this.craftRecycle, Math.Min(oldRecycle.Length, newCapacity));
		}
		this.craftCapacity = newCapacity;
	}

	// In a combat game every star but the birth star starts with its initial hives.
	public void SetForNewGame()
	{
		this.skillSystem.SetForNewGame();
		this.combatSpaceSystem.SetForNewGame();
		if (!this.gameData.gameDesc.isCombatMode)
		{
			return;
		}
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			StarData star = this.galaxy.stars[i];
			for (int k = 0; k < star.initialHiveCount; k++)
			{
				this.CreateHive(star, true);
			}
		}
	}

	public int NewAstroData(AstroData astroData)
	{
		if (this.astroCursor >= this.astros.Length)
		{
			int oldLength = this.astros.Length;
			// Both arrays double together to keep the same length; the new slots get ids 1000000 +
			// index.
			Array.Resize(ref this.astros, oldLength * 2);
			Array.Resize(ref this.dfHivesByAstro, oldLength * 2);
			for (int i = oldLength; i < this.astros.Length; i++)
			{
				this.astros[i].id = 1000000 + i;
			}
		}
		// The id is set on the caller's copy and returned; cursor 81 gives 1000081.
		astroData.id = 1000000 + this.astroCursor;
		this.astros[this.astroCursor] = astroData;
		this.astroCursor++;
		return astroData.id;
	}

	public EnemyDFHiveSystem GetHiveByAstroId(int astroId)
	{
		// Galaxy ids below 1000000 give a negative index and so return null.
		int index = astroId - 1000000;
		if (this.dfHivesByAstro == null || index < 0 || index >= this.dfHivesByAstro.Length)
		{
			return null;
		}
		return this.dfHivesByAstro[index];
	}

	public int QueryHiveCountInStar(int starIndex)
	{
		int count = 0;
		// starIndex is not checked; it must lie within dfHives.
		for (EnemyDFHiveSystem hive = this.dfHives[starIndex]; hive != null; hive = hive.nextSibling)
		{
			count++;
		}
		return count;
	}

	// Places a new hive on the first free hive orbit of the star; null when all 8 are taken.
	public EnemyDFHiveSystem TryCreateNewHive(StarData star)
	{
		return this.CreateHive(star, false);
	}

	// A hive of a new game starts grown as far as its star's danger allows; one made later (by a
	// tinder) starts empty.
	private EnemyDFHiveSystem CreateHive(StarData star, bool newGame)
	{
		// Returns early when all 8 orbits are used; otherwise the loop takes the first orbit whose
		// slot is empty.
		if (star == null || this.QueryHiveCountInStar(star.index) >= 8)
		{
			return null;
		}
		for (int orbit = 0; orbit < 8; orbit++)
		{
			// Star index 2 at orbit 3 gives slot 20, astro id 1000020.
			int slot = star.index * 8 + orbit + 1;
			if (this.dfHivesByAstro[slot] != null)
			{
				continue;
			}
			EnemyDFHiveSystem hive = new EnemyDFHiveSystem();
			hive.Init(this.gameData, star.id, orbit);
			EnemyDFHiveSystem last = this.dfHives[star.index];
			if (last == null)
			{
				this.dfHives[star.index] = hive;
			}
			else
			{
				// New hives go to the tail, so sibling order is creation order, which Export
				// writes and Import rebuilds.
				while (last.nextSibling != null)
				{
					last = last.nextSibling;
				}
				last.nextSibling = hive;
				hive.prevSibling = last;
			}
			// Both register the hive under its astro slot in dfHivesByAstro.
			if (newGame)
			{
				hive.SetForNewGame();
			}
			else
			{
				hive.SetForNewCreate();
			}
			return hive;
		}
		return null;
	}

	public void RemoveHive(EnemyDFHiveSystem hive)
	{
		if (hive == null)
		{
			return;
		}
		int starIndex = hive.starData.index;
		if (hive.prevSibling != null)
		{
			hive.prevSibling.nextSibling = hive.nextSibling;
		}
		else
		{
			// A hive with no previous sibling is the star's head, so the head moves to its next.
			this.dfHives[starIndex] = hive.nextSibling;
		}
		if (hive.nextSibling != null)
		{
			hive.nextSibling.prevSibling = hive.prevSibling;
		}
		hive.prevSibling = null;
		hive.nextSibling = null;
		int slot = hive.hiveAstroId - 1000000;
		// The slot is cleared only while it still holds this hive, so another hive registered
		// there stays.
		if (slot > 0 && slot < this.dfHivesByAstro.Length && this.dfHivesByAstro[slot] == hive)
		{
			this.dfHivesByAstro[slot] = null;
		}
		// Free runs only after the hive is out of both lookups.
		hive.Free();
	}

	// Raises the hatred of the star's hives toward a planet.
	public void AddHivePlanetHatred(int starIndex, int planetId, int value)
	{
		for (EnemyDFHiveSystem hive = this.dfHives[starIndex]; hive != null; hive = hive.nextSibling)
		{
			hive.hatredAstros.HateTarget(planetId, value, EHatredOperation.Add);
		}
	}

	// Hives read the level from the history each tick; they only need to re-decide their states.
	public void OnDFAggressivenessChanged(EAggressiveLevel oldLevel, EAggressiveLevel newLevel)
	{
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; hive = hive.nextSibling)
			{
				hive.DetermineRealizeCondition();
			}
		}
	}

	// A truce clears the hives' hatred of the player's planets.
	public void OnDFTruce()
	{
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; hive = hive.nextSibling)
			{
				hive.hatredAstros.Reset();
			}
		}
	}

	#region enemies

	public int AddEnemyData(ref EnemyData enemyData)
	{
		if (this.enemyRecycleCursor > 0)
		{
			// Recycled ids are reused, last freed first, before the cursor grows; the id is
			// written back through ref.
			enemyData.id = this.enemyRecycle[--this.enemyRecycleCursor];
		}
		else
		{
			enemyData.id = this.enemyCursor++;
		}
		// Cursor ids grow by one and recycled ids are already below capacity, so one doubling
		// always makes room; id 256 at capacity 256 gives 512.
		if (enemyData.id >= this.enemyCapacity)
		{
			this.SetEnemyCapacity(this.enemyCapacity * 2);
		}
		this.enemyPool[enemyData.id] = enemyData;
		this.enemyAnimPool[enemyData.id] = default(AnimData);
		return enemyData.id;
	}

	private void RemoveEnemyData(int id)
	{
		// Id 0 is never handed out because the cursor starts at 1; a slot whose stored id differs
		// is left alone.
		if (id <= 0 || this.enemyPool[id].id != id)
		{
			return;
		}
		this.enemyPool[id].SetEmpty();
		this.enemyAnimPool[id] = default(AnimData);
		// Freed ids go on a stack that AddEnemyData pops.
		this.enemyRecycle[this.enemyRecycleCursor++] = id;
	}

	private int NewEnemy(EnemyDFHiveSystem hive, int protoId, int astroId, VectorLF3 pos, Quaternion rot, Vector3 vel, int port, int builderIndex)
	{
		EnemyProto proto = LDB.enemies.Select(protoId);
		if (proto == null)
		{
			// 0 stands for no enemy, and every CreateEnemyFinal passes it on.
			return 0;
		}
		EnemyData enemy = default(EnemyData);
		enemy.protoId = (short)protoId;
		enemy.modelIndex = (short)proto.ModelIndex;
		enemy.astroId = astroId;
		// Enemies keep their hive's astro as origin; RemoveEnemyLogicComponents finds the hive
		// through it even after astroId changes.
		enemy.originAstroId = (hive != null) ? hive.hiveAstroId : astroId;
		enemy.owner = 0;
		enemy.port = (short)port;
		enemy.isSpace = true;
		// Hive structures are static; every other enemy kind is dynamic.
		enemy.dynamic = !proto.prefabDesc.isDFSpaceCore && !proto.prefabDesc.isDFSpaceNode && !proto.prefabDesc.isDFSpaceConnector && !proto.prefabDesc.isDFSpaceConnectorVertical && !proto.prefabDesc.isDFSpaceReplicator && !proto.prefabDesc.isDFSpaceGammaReceiver && !proto.prefabDesc.isDFSpaceTurret;
		enemy.pos = pos;
		enemy.rot = rot;
		enemy.vel = vel;
		int id = this.AddEnemyData(ref enemy);
		// Components are made after AddEnemyData, since they take the new id.
		this.CreateEnemyLogicComponents(id, hive, proto.prefabDesc, builderIndex);
		return id;
	}

	// Gives the enemy the components its prefab asks for, made by its hive; builderIndex is its place in the hive's growth pattern (0 if none).
	private void CreateEnemyLogicComponents(int id, EnemyDFHiveSystem hive, PrefabDesc pdesc, int builderIndex)
	{
		if (hive == null || pdesc == null)
		{
			return;
		}
		if (pdesc.isEnemyBuilder)
		{
			hive.NewEnemyBuilderComponent(id, pdesc, builderIndex);
		}
		if (pdesc.isDFSpaceCore)
		{
			hive.NewDFSCoreComponent(id, pdesc);
		}
		if (pdesc.isDFSpaceNode)
		{
			hive.NewDFSNodeComponent(id, pdesc);
		}
		if (pdesc.isDFSpaceConnector || pdesc.isDFSpaceConnectorVertical)
		{
			hive.NewDFSConnectorComponent(id, pdesc);
		}
		if (pdesc.isDFSpaceReplicator)
		{
			hive.NewDFSReplicatorComponent(id, pdesc);
		}
		if (pdesc.isDFSpaceGammaReceiver)
		{
			hive.NewDFSGammaComponent(id, pdesc);
		}
		if (pdesc.isDFSpaceTurret)
		{
			hive.NewDFSTurretComponent(id, pdesc);
		}
		if (pdesc.isDFRelay)
		{
			hive.NewDFRelayComponent(id, pdesc);
		}
		if (pdesc.isDFTinder)
		{
			hive.NewDFTinderComponent(id, pdesc);
		}
		if (pdesc.isEnemyUnit)
		{
			hive.NewEnemyUnitComponent(id);
		}
	}

	// The structure grown by one of the hive's builders; preview builds it without display.
	public int CreateEnemyFinal(EnemyDFHiveSystem hive, int builderIndex, bool preview)
	{
		// builder is a ref into the hive's pattern, so instId and instBuilderId are stored in the
		// hive itself.
		ref GrowthPattern_DFSpace.Builder builder = ref hive.pbuilders[builderIndex];
		int id = this.NewEnemy(hive, builder.protoId, hive.hiveAstroId, (VectorLF3)builder.pos, builder.rot, Vector3.zero, 0, builderIndex);
		if (id == 0)
		{
			return 0;
		}
		builder.instId = id;
		// Read from the pool after NewEnemy has made the components.
		builder.instBuilderId = this.enemyPool[id].builderId;
		// In preview, or where the sector is not drawn, only the logic is created.
		if (!preview && this.model != null)
		{
			this.CreateEnemyDisplayComponents(id, hive, false);
		}
		return id;
	}

	public int CreateEnemyFinal(EnemyDFHiveSystem hive, int protoId, int astroId, VectorLF3 lpos, Quaternion lrot)
	{
		int id = this.NewEnemy(hive, protoId, astroId, lpos, lrot, Vector3.zero, 0, 0);
		if (id != 0 && this.model != null)
		{
			this.CreateEnemyDisplayComponents(id, hive, false);
		}
		return id;
	}

	// A unit leaving its formation at port, with a pose and velocity of its own.
	public int CreateEnemyFinal(EnemyDFHiveSystem hive, int protoId, int astroId, int portId, VectorLF3 pos, Quaternion rot, Vector3 vel)
	{
		int id = this.NewEnemy(hive, protoId, astroId, pos, rot, vel, portId, 0);
		if (id != 0 && this.model != null)
		{
			this.CreateEnemyDisplayComponents(id, hive, false);
		}
		return id;
	}

	// A unit taking its place in its formation at port; tick is the formation clock it joins at.
	public int CreateEnemyFinal(EnemyDFHiveSystem hive, int protoId, int astroId, int portId, int tick)
	{
		VectorLF3 pos = VectorLF3.zero;
		Quaternion rot = Quaternion.identity;
		int id = this.NewEnemy(hive, protoId, astroId, pos, rot, Vector3.zero, portId, 0);
		if (id == 0)
		{
			return 0;
		}
		// Ticks are divided by 60 for the animation time; tick 90 gives 1.5.
		this.enemyAnimPool[id].time = tick / 60f;
		if (this.model != null)
		{
			this.CreateEnemyDisplayComponents(id, hive, false);
		}
		return id;
	}

	// Gives the enemy its model, collider and sound where the sector is drawn.
	public void CreateEnemyDisplayComponents(int id, EnemyDFHiveSystem hive, bool starmapOnly)
	{
		ref EnemyData enemy = ref this.enemyPool[id];
		PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[enemy.modelIndex];
		if (pdesc == null)
		{
			return;
		}
		// modelId, colliderId and audioId are each made only while still 0, so a second call does
		// not add them again.
		if (this.model != null && this.model.gpuiManager != null && enemy.modelId == 0)
		{
			enemy.modelId = this.model.gpuiManager.AddModel(enemy.modelIndex, id, enemy.astroId, enemy.pos, enemy.rot, true);
		}
		// The star map needs only the model, so the collider and sound are left out.
		if (starmapOnly)
		{
			return;
		}
		if (pdesc.colliders != null && enemy.colliderId == 0)
		{
			// Each collider is bound to the one made before it. colliderId ends as the last one,
			// the handle later passed to RemoveLinkedColliderData.
			for (int i = 0; i < pdesc.colliders.Length; i++)
			{
				enemy.colliderId = this.physics.AddColliderData(SpaceSector.ToLF(pdesc.colliders[i]).BindToObject(id, enemy.colliderId, EObjectType.Enemy, enemy.astroId, enemy.pos, enemy.rot));
			}
		}
		if (enemy.audioId == 0)
		{
			enemy.audioId = this.audio.AddAudioData(id, EObjectType.Enemy, enemy.astroId, enemy.pos, pdesc);
		}
	}

	// A prefab collider in the double-precision form space colliders use.
	private static ColliderDataLF ToLF(ColliderData cd)
	{
		ColliderDataLF lf = default(ColliderDataLF);
		lf.idType = cd.idType;
		lf.pos = cd.pos;
		lf.ext = cd.ext;
		lf.radius = cd.radius;
		lf.q = cd.q;
		lf.link = cd.link;
		return lf;
	}

	private void RemoveEnemyDisplayComponents(int id)
	{
		ref EnemyData enemy = ref this.enemyPool[id];
		if (enemy.modelId != 0 && this.model != null && this.model.gpuiManager != null)
		{
			this.model.gpuiManager.RemoveModel(enemy.modelIndex, enemy.modelId, true);
		}
		// modelId is cleared even when there is no gpuiManager to remove the model from.
		enemy.modelId = 0;
		if (enemy.colliderId != 0)
		{
			this.physics.RemoveLinkedColliderData(enemy.colliderId);
			enemy.colliderId = 0;
		}
		if (enemy.audioId != 0)
		{
			this.audio.RemoveAudioData(enemy.audioId);
			enemy.audioId = 0;
		}
	}

	private void RemoveEnemyLogicComponents(int id)
	{
		ref EnemyData enemy = ref this.enemyPool[id];
		// An enemy whose origin is not a hive has no logic components to remove.
		EnemyDFHiveSystem hive = this.GetHiveByAstroId(enemy.originAstroId);
		if (hive == null)
		{
			return;
		}
		if (enemy.builderId != 0)
		{
			hive.builders.Remove(enemy.builderId);
		}
		if (enemy.dfSCoreId != 0)
		{
			hive.cores.Remove(enemy.dfSCoreId);
		}
		if (enemy.dfSNodeId != 0)
		{
			hive.nodes.Remove(enemy.dfSNodeId);
		}
		if (enemy.dfSConnectorId != 0)
		{
			hive.connectors.Remove(enemy.dfSConnectorId);
		}
		if (enemy.dfSReplicatorId != 0)
		{
			hive.replicators.Remove(enemy.dfSReplicatorId);
		}
		if (enemy.dfSGammaId != 0)
		{
			hive.gammas.Remove(enemy.dfSGammaId);
		}
		if (enemy.dfSTurretId != 0)
		{
			hive.turrets.Remove(enemy.dfSTurretId);
		}
		if (enemy.dfRelayId != 0)
		{
			hive.relays.Remove(enemy.dfRelayId);
		}
		if (enemy.dfTinderId != 0)
		{
			hive.tinders.Remove(enemy.dfTinderId);
		}
		if (enemy.unitId != 0)
		{
			hive.units.Remove(enemy.unitId);
		}
	}

	public void RemoveEnemyFinal(int id)
	{
		// Ids at or past enemyCursor were never handed out.
		if (id <= 0 || id >= this.enemyCursor || this.enemyPool[id].id != id)
		{
			return;
		}
		// Display and logic parts go first, while the enemy's component ids are still in its slot;
		// RemoveEnemyData empties the slot last.
		this.RemoveEnemyDisplayComponents(id);
		this.RemoveEnemyLogicComponents(id);
		if (this.enemyPool[id].combatStatId != 0)
		{
			this.skillSystem.combatStats.Remove(this.enemyPool[id].combatStatId);
		}
		this.RemoveEnemyData(id);
	}

	// An enemy destroyed in combat: it leaves a wreck where it is drawn, then goes away.
	public void KillEnemyFinal(int id, ref CombatStat combatStat)
	{
		if (id <= 0 || id >= this.enemyCursor || this.enemyPool[id].id != id)
		{
			return;
		}
		ref EnemyData enemy = ref this.enemyPool[id];
		// The wreck takes the enemy's pose before RemoveEnemyFinal empties the slot.
		if (this.model != null)
		{
			ModelProto modelProto = LDB.models.Select(enemy.modelIndex);
			if (modelProto != null)
			{
				this.model.AddWreckage(modelProto, 0, enemy.astroId, ref enemy.pos, ref enemy.rot, ref enemy.vel);
			}
		}
		this.RemoveEnemyFinal(id);
	}

	public void AlterEnemyAstroId(int newAstroId, ref EnemyData enemy)
	{
		if (enemy.astroId == newAstroId)
		{
			return;
		}
		VectorLF3 upos;
		Quaternion urot;
		// The pose passes through universe space, so the enemy stays where it is and only its
		// frame changes.
		this.TransformFromAstro_ref(enemy.astroId, out upos, out urot, ref enemy.pos, ref enemy.rot);
		VectorLF3 lpos;
		Quaternion lrot;
		this.InverseTransformToAstro_ref(newAstroId, ref upos, ref urot, out lpos, out lrot);
		enemy.astroId = newAstroId;
		enemy.pos = lpos;
		enemy.rot = lrot;
	}

	#endregion

	#region crafts

	public int AddCraftData(ref CraftData craftData)
	{
		if (this.craftRecycleCursor > 0)
		{
			craftData.id = this.craftRecycle[--this.craftRecycleCursor];
		}
		else
		{
			craftData.id = this.craftCursor++;
		}
		if (craftData.id >= this.craftCapacity)
		{
			this.SetCraftCapacity(this.craftCapacity * 2);
		}
		this.craftPool[craftData.id] = craftData;
		this.craftAnimPool[craftData.id] = default(AnimData);
		return craftData.id;
	}

	private void RemoveCraftData(int id)
	{
		if (id <= 0 || this.craftPool[id].id != id)
		{
			return;
		}
		this.craftPool[id].SetEmpty();
		this.craftAnimPool[id] = default(AnimData);
		this.craftRecycle[this.craftRecycleCursor++] = id;
	}

	// A fleet or unit craft of the player's; owner is the craft it belongs to, or -1 for the mecha.
	public int CreateCraftFinally(int protoId, int astroId, int ownerId, int port, EPrototype prototype, VectorLF3 pos, Quaternion rot, Vector3 vel)
	{
		// A fleet's proto is a fleet kind, a unit's is its item.
		FleetProto fleetProto = (prototype == EPrototype.Fleet) ? LDB.fleets.Select(protoId) : null;
		ItemProto item = (prototype == EPrototype.Fleet) ? null : LDB.items.Select(protoId);
		if (fleetProto == null && item == null)
		{
			return 0;
		}
		CraftData craft = default(CraftData);
		craft.protoId = (short)protoId;
		craft.modelIndex = (short)((fleetProto != null) ? fleetProto.ModelIndex : item.ModelIndex);
		craft.astroId = astroId;
		// An owner of -1 (the mecha) is stored as a short.
		craft.owner = (short)ownerId;
		craft.port = (short)port;
		craft.prototype = prototype;
		craft.dynamic = true;
		craft.isSpace = true;
		craft.pos = pos;
		craft.rot = rot;
		craft.vel = vel;
		int id = this.AddCraftData(ref craft);
		// pdesc is null for a model with no prefab, and a non-fleet craft then gets no unit
		// component.
		PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
		if (prototype == EPrototype.Fleet)
		{
			ref FleetComponent fleet = ref this.combatSpaceSystem.fleets.Add();
			fleet.craftId = id;
			fleet.owner = ownerId;
			// Its owner launches it against an enemy it has found.
			fleet.dispatch = true;
			// The fleet id on the craft lets RemoveCraftFinal remove the fleet component too.
			this.craftPool[id].fleetId = fleet.id;
		}
		else if (pdesc != null && pdesc.isCraftUnit)
		{
			ref UnitComponent unit = ref this.combatSpaceSystem.units.Add();
			unit.craftId = id;
			this.craftPool[id].unitId = unit.id;
		}
		if (this.model != null)
		{
			this.CreateCraftDisplayComponents(id);
		}
		return id;
	}

	public void CreateCraftDisplayComponents(int id)
	{
		ref CraftData craft = ref this.craftPool[id];
		PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
		if (pdesc == null)
		{
			return;
		}
		if (this.model != null && this.model.gpuiManager != null && craft.modelId == 0)
		{
			craft.modelId = this.model.gpuiManager.AddModel(craft.modelIndex, id, craft.astroId, craft.pos, craft.rot, true);
		}
		if (pdesc.colliders != null && craft.colliderId == 0)
		{
			for (int i = 0; i < pdesc.colliders.Length; i++)
			{
				craft.colliderId = this.physics.AddColliderData(SpaceSector.ToLF(pdesc.colliders[i]).BindToObject(id, craft.colliderId, EObjectType.Craft, craft.astroId, craft.pos, craft.rot));
			}
		}
		if (craft.audioId == 0)
		{
			craft.audioId = this.audio.AddAudioData(id, EObjectType.Craft, craft.astroId, craft.pos, pdesc);
		}
	}

	public void CreateSpaceRuinDisplayComponent(ref SpaceRuinData ruin)
	{
		if (this.model != null && this.model.gpuiManager != null && ruin.modelId == 0)
		{
			ruin.modelId = this.model.gpuiManager.AddModel(ruin.modelIndex, ruin.id, ruin.astroId, (VectorLF3)ruin.pos, ruin.rot, true);
		}
	}

	/// <summary>
	/// This leaves the model, collider and sound in place; RemoveCraftWithComponents removes those
	/// and then calls this.
	/// </summary>
	public void RemoveCraftFinal(int id)
	{
		if (id <= 0 || id >= this.craftCursor || this.craftPool[id].id != id)
		{
			return;
		}
		ref CraftData craft = ref this.craftPool[id];
		if (craft.fleetId != 0)
		{
			this.combatSpaceSystem.fleets.Remove(craft.fleetId);
		}
		if (craft.unitId != 0)
		{
			this.combatSpaceSystem.units.Remove(craft.unitId);
		}
		if (craft.combatStatId != 0)
		{
			this.skillSystem.combatStats.Remove(craft.combatStatId);
		}
		this.RemoveCraftData(id);
	}

	public void RemoveCraftWithComponents(int id)
	{
		if (id <= 0 || id >= this.craftCursor || this.craftPool[id].id != id)
		{
			return;
		}
		ref CraftData craft = ref this.craftPool[id];
		if (craft.modelId != 0 && this.model != null && this.model.gpuiManager != null)
		{
			this.model.gpuiManager.RemoveModel(craft.modelIndex, craft.modelId, true);
		}
		craft.modelId = 0;
		if (craft.colliderId != 0)
		{
			this.physics.RemoveLinkedColliderData(craft.colliderId);
			craft.colliderId = 0;
		}
		if (craft.audioId != 0)
		{
			this.audio.RemoveAudioData(craft.audioId);
			craft.audioId = 0;
		}
		this.RemoveCraftFinal(id);
	}

	public void KillCraftFinal(int id, ref CombatStat combatStat)
	{
		if (id <= 0 || id >= this.craftCursor || this.craftPool[id].id != id)
		{
			return;
		}
		ref CraftData craft = ref this.craftPool[id];
		if (this.model != null)
		{
			ModelProto modelProto = LDB.models.Select(craft.modelIndex);
			if (modelProto != null)
			{
				this.model.AddWreckage(modelProto, 0, craft.astroId, ref craft.pos, ref craft.rot, ref craft.vel);
			}
		}
		// A unit owned by a fleet craft goes to combatSpaceSystem instead; owner above 0 leaves
		// out the mecha's -1.
		if (craft.unitId != 0 && craft.owner > 0 && this.craftPool[craft.owner].fleetId != 0)
		{
			this.combatSpaceSystem.RemoveUnitCraft(id, true);
			return;
		}
		this.RemoveCraftWithComponents(id);
	}

	public void AlterCraftAstroId(int newAstroId, ref CraftData craft)
	{
		if (craft.astroId == newAstroId)
		{
			return;
		}
		VectorLF3 upos;
		Quaternion urot;
		this.TransformFromAstro_ref(craft.astroId, out upos, out urot, ref craft.pos, ref craft.rot);
		VectorLF3 lpos;
		Quaternion lrot;
		this.InverseTransformToAstro_ref(newAstroId, ref upos, ref urot, out lpos, out lrot);
		craft.astroId = newAstroId;
		craft.pos = lpos;
		craft.rot = lrot;
	}

	#endregion

	#region astro frames

	// The astro whose frame the id names; null for 0 (universe space) or an unknown id.
	private bool TryGetAstro(int astroId, out AstroData astro)
	{
		// Ids 1 to 999999 read galaxyAstros, and ids from 1000000 read astros below astroCursor.
		// Anything else returns false, and the transforms then treat positions as universal.
		if (astroId > 0 && astroId < 1000000 && astroId < this.galaxyAstros.Length)
		{
			astro = this.galaxyAstros[astroId];
			return true;
		}
		if (astroId >= 1000000 && astroId - 1000000 < this.astroCursor)
		{
			astro = this.astros[astroId - 1000000];
			return true;
		}
		astro = default(AstroData);
		return false;
	}

	public void TransformFromAstro(int astroId, out VectorLF3 upos, VectorLF3 lpos)
	{
		this.TransformFromAstro_ref(astroId, out upos, ref lpos);
	}

	public void TransformFromAstro(int astroId, out VectorLF3 upos, out Quaternion urot, VectorLF3 lpos, Quaternion lrot)
	{
		this.TransformFromAstro_ref(astroId, out upos, out urot, ref lpos, ref lrot);
	}

	public void TransformFromAstro_ref(int astroId, out VectorLF3 upos, ref VectorLF3 lpos)
	{
		AstroData astro;
		if (this.TryGetAstro(astroId, out astro))
		{
			// The universe position is the astro's position plus the local point turned by the
			// astro's rotation.
			upos = astro.uPos + Maths.QRotateLF(astro.uRot, lpos);
		}
		else
		{
			upos = lpos;
		}
	}

	public void TransformFromAstro_ref(int astroId, out VectorLF3 upos, out Quaternion urot, ref VectorLF3 lpos, ref Quaternion lrot)
	{
		AstroData astro;
		if (this.TryGetAstro(astroId, out astro))
		{
			VectorLF3 p = astro.uPos + Maths.QRotateLF(astro.uRot, lpos);
			Quaternion q = astro.uRot * lrot;
			upos = p;
			urot = q;
		}
		else
		{
			Quaternion q = lrot;
			upos = lpos;
			urot = q;
		}
	}

	// Universe velocity of a point moving with lvel in the astro's frame, the astro's own motion
	// included.
	public void TransformVelocityFromAstro_ref(int astroId, out Vector3 uvel, ref VectorLF3 lpos, ref Vector3 lvel)
	{
		AstroData astro;
		if (this.TryGetAstro(astroId, out astro))
		{
			Vector3 p = lpos;
			Vector3 v = lvel;
			astro.VelocityL2U(ref p, ref v, out uvel);
		}
		else
		{
			uvel = lvel;
		}
	}

	public void InverseTransformToAstro(int astroId, VectorLF3 upos, out VectorLF3 lpos)
	{
		this.InverseTransformToAstro_ref(astroId, ref upos, out lpos);
	}

	public void InverseTransformToAstro(int astroId, VectorLF3 upos, Quaternion urot, out VectorLF3 lpos, out Quaternion lrot)
	{
		this.InverseTransformToAstro_ref(astroId, ref upos, ref urot, out lpos, out lrot);
	}

	public void InverseTransformToAstro_ref(int astroId, ref VectorLF3 upos, out VectorLF3 lpos)
	{
		AstroData astro;
		if (this.TryGetAstro(astroId, out astro))
		{
			lpos = Maths.QInvRotateLF(astro.uRot, upos - astro.uPos);
		}
		else
		{
			lpos = upos;
		}
	}

	public void InverseTransformToAstro_ref(int astroId, ref VectorLF3 upos, ref Quaternion urot, out VectorLF3 lpos, out Quaternion lrot)
	{
		AstroData astro;
		if (this.TryGetAstro(astroId, out astro))
		{
			VectorLF3 p = Maths.QInvRotateLF(astro.uRot, upos - astro.uPos);
			Quaternion q = Quaternion.Inverse(astro.uRot) * urot;
			lpos = p;
			lrot = q;
		}
		else
		{
			Quaternion q = urot;
			lpos = upos;
			lrot = q;
		}
	}

	// Into the astro's frame as it will stand next tick.
	public void InverseTransformToAstroNext(int astroId, VectorLF3 upos, Quaternion urot, out VectorLF3 lpos, out Quaternion lrot)
	{
		AstroData astro;
		if (this.TryGetAstro(astroId, out astro))
		{
			// Uses the next-tick pose, which Import sets equal to the current one.
			lpos = Maths.QInvRotateLF(astro.uRotNext, upos - astro.uPosNext);
			lrot = Quaternion.Inverse(astro.uRotNext) * urot;
		}
		else
		{
			lpos = upos;
			lrot = urot;
		}
	}

	// The pose relative to the current view frame (GameData's relativePos and relativeRot).
	public Pose GetRelativePose(int astroId, VectorLF3 lpos, Quaternion lrot)
	{
		VectorLF3 upos;
		Quaternion urot;
		this.TransformFromAstro_ref(astroId, out upos, out urot, ref lpos, ref lrot);
		Quaternion relativeRot = this.gameData.relativeRot;
		// relativePos is subtracted in double precision before the cast to Vector3, so precision
		// holds far from the origin.
		return new Pose((Vector3)Maths.QInvRotateLF(relativeRot, upos - this.gameData.relativePos), Quaternion.Inverse(relativeRot) * urot);
	}

	public StarData GetNearestStar(ref VectorLF3 upos, out double sqrDist)
	{
		StarData nearest = null;
		// With no stars the result is null and sqrDist stays double.MaxValue.
		sqrDist = double.MaxValue;
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			double d = (this.galaxy.stars[i].uPosition - upos).sqrMagnitude;
			if (d < sqrDist)
			{
				sqrDist = d;
				nearest = this.galaxy.stars[i];
			}
		}
		return nearest;
	}

	// The planet of the star nearest to a point given in the star's frame (starAstroId); the
	// distance is to the planet's centre, or to its surface when surface is true.
	public PlanetData GetNearestPlanet(int starAstroId, out double dist, ref VectorLF3 lpos, bool surface)
	{
		// The star id is the astro id divided by 100; astro id 300 is star 3.
		StarData star = this.galaxy.StarById(starAstroId / 100);
		PlanetData nearest = null;
		dist = double.MaxValue;
		if (star == null)
		{
			return null;
		}
		VectorLF3 upos;
		this.TransformFromAstro_ref(starAstroId, out upos, ref lpos);
		for (int i = 0; i < star.planetCount; i++)
		{
			PlanetData planet = star.planets[i];
			double d = (this.galaxyAstros[planet.astroId].uPos - upos).magnitude;
			if (surface)
			{
				// With surface set, a point inside a planet gives a negative distance.
				d -= planet.realRadius;
			}
			if (d < dist)
			{
				dist = d;
				nearest = planet;
			}
		}
		return nearest;
	}

	#endregion

	// Moves the hives along their orbits and runs their logic, then the player's space fleets. Each hive has
	// its key tick (decisions, growth, relays) once in every 60 ticks, the hives spread over them as
	// GameData spreads the ground bases'.
	public void GameTick(long time)
	{
		int hiveIndex = 0;
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; hive = hive.nextSibling)
			{
				hive.GameTickLogic(time, this.galaxyAstros, this.astros, this.enemyPool, this.enemyAnimPool);
				// hiveIndex counts across all stars, so hive n has its key tick when time + n is a
				// multiple of 60: hive 0 at 60 and 120, hive 1 at 59 and 119. Tick 0 never has
				// one.
				if (time > 0L && (time + hiveIndex++) % 60L == 0L)
				{
					hive.DecisionAI(time);
					hive.KeyTickLogic(time);
					// Deferred enemy changes are applied after the same tick's decisions and key
					// logic.
					hive.ExecuteDeferredEnemyChange();
				}
			}
		}
		// Fleets and skills tick after every hive.
		this.combatSpaceSystem.GameTick(time);
		this.skillSystem.GameTick(time);
		this.audio.GameTick();
	}

	public void BeginSave()
	{
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; hive = hive.nextSibling)
			{
				hive.BeginSave();
			}
		}
	}

	public void EndSave()
	{
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; hive = hive.nextSibling)
			{
				hive.EndSave();
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.astroCursor);
		// Slot 0 is not written. Slots 1 to astroCursor - 1 include the hive slots; uPos is
		// written as doubles and uRot as floats.
		for (int i = 1; i < this.astroCursor; i++)
		{
			ref AstroData astro = ref this.astros[i];
			w.Write((int)astro.type);
			w.Write(astro.parentId);
			w.Write(astro.uRadius);
			w.Write(astro.uPos.x);
			w.Write(astro.uPos.y);
			w.Write(astro.uPos.z);
			w.Write(astro.uRot.x);
			w.Write(astro.uRot.y);
			w.Write(astro.uRot.z);
			w.Write(astro.uRot.w);
		}
		// Each pool is saved as capacity, cursor, recycle count, slots 1 to cursor - 1, then the
		// recycle stack; Import reads them in this order.
		w.Write(this.enemyCapacity);
		w.Write(this.enemyCursor);
		w.Write(this.enemyRecycleCursor);
		for (int i = 1; i < this.enemyCursor; i++)
		{
			this.enemyPool[i].Export(w);
		}
		for (int i = 0; i < this.enemyRecycleCursor; i++)
		{
			w.Write(this.enemyRecycle[i]);
		}
		w.Write(this.craftCapacity);
		w.Write(this.craftCursor);
		w.Write(this.craftRecycleCursor);
		for (int i = 1; i < this.craftCursor; i++)
		{
			this.craftPool[i].Export(w);
		}
		for (int i = 0; i < this.craftRecycleCursor; i++)
		{
			w.Write(this.craftRecycle[i]);
		}
		// Hives star by star, in sibling order, each led by its orbit index.
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			// Every star writes a count, 0 included, so Import reads exactly one count per entry
			// of dfHives.
			w.Write(this.QueryHiveCountInStar(i));
			for (EnemyDFHiveSystem hive = this.dfHives[i]; hive != null; hive = hive.nextSibling)
			{
				w.Write(hive.hiveOrbitIndex);
				hive.Export(w);
			}
		}
		this.spaceRuins.Export(w);
		this.combatSpaceSystem.Export(w);
		this.skillSystem.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		int astroCount = r.ReadInt32();
		// Doubles until the saved count fits, with dfHivesByAstro kept at the same length.
		while (this.astros.Length < astroCount)
		{
			Array.Resize(ref this.astros, this.astros.Length * 2);
			Array.Resize(ref this.dfHivesByAstro, this.astros.Length);
		}
		for (int i = 0; i < this.astros.Length; i++)
		{
			this.astros[i].id = 1000000 + i;
		}
		// Restoring the cursor makes astros created after loading follow the saved ones.
		this.astroCursor = astroCount;
		for (int i = 1; i < astroCount; i++)
		{
			ref AstroData astro = ref this.astros[i];
			astro.type = (EAstroType)r.ReadInt32();
			astro.parentId = r.ReadInt32();
			astro.uRadius = r.ReadSingle();
			astro.uPos.x = r.ReadDouble();
			astro.uPos.y = r.ReadDouble();
			astro.uPos.z = r.ReadDouble();
			astro.uRot.x = r.ReadSingle();
			astro.uRot.y = r.ReadSingle();
			astro.uRot.z = r.ReadSingle();
			astro.uRot.w = r.ReadSingle();
			// The next-tick pose is not saved, so it starts equal to the current pose.
			astro.uPosNext = astro.uPos;
			astro.uRotNext = astro.uRot;
		}
		// Nulled so SetEnemyCapacity builds fresh arrays instead of copying the current ones.
		this.enemyPool = null;
		this.enemyAnimPool = null;
		this.enemyRecycle = null;
		this.SetEnemyCapacity(r.ReadInt32());
		this.enemyCursor = r.ReadInt32();
		this.enemyRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.enemyCursor; i++)
		{
			this.enemyPool[i].Import(r);
		}
		for (int i = 0; i < this.enemyRecycleCursor; i++)
		{
			this.enemyRecycle[i] = r.ReadInt32();
		}
		this.craftPool = null;
		this.craftAnimPool = null;
		this.craftRecycle = null;
		this.SetCraftCapacity(r.ReadInt32());
		this.craftCursor = r.ReadInt32();
		this.craftRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.craftCursor; i++)
		{
			this.craftPool[i].Import(r);
		}
		for (int i = 0; i < this.craftRecycleCursor; i++)
		{
			this.craftRecycle[i] = r.ReadInt32();
		}
		// dfHives keeps its Init length of one per star, so the save must come from a galaxy with
		// the same star count.
		for (int i = 0; i < this.dfHives.Length; i++)
		{
			int count = r.ReadInt32();
			EnemyDFHiveSystem last = null;
			for (int k = 0; k < count; k++)
			{
				int orbit = r.ReadInt32();
				EnemyDFHiveSystem hive = new EnemyDFHiveSystem();
				// Init with the star id and orbit must come before Import.
				hive.Init(this.gameData, this.galaxy.stars[i].id, orbit);
				hive.Import(r);
				// Loaded hives are registered here, whereas in CreateHive SetForNewGame or
				// SetForNewCreate does it.
				this.dfHivesByAstro[hive.hiveAstroId - 1000000] = hive;
				if (last == null)
				{
					this.dfHives[i] = hive;
				}
				else
				{
					last.nextSibling = hive;
					hive.prevSibling = last;
				}
				last = hive;
			}
		}
		// Same order as Export: ruins, then the combat space system, then skills.
		this.spaceRuins.Import(r);
		this.combatSpaceSystem.Import(r);
		this.skillSystem.Import(r);
	}
}
