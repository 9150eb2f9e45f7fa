/*
 * Drives one planet's factory: it rebuilds the spatial hash buckets, runs each subsystem's
 * per-tick update in a fixed order, flattens terrain under entities and enemies on first
 * localization, and answers area queries and item insert/pick requests. Throughout, a pool slot is
 * live only when its stored id equals its index, and slot 0 is never used. Area queries use the
 * physics collider logic when the planet's factory is loaded; otherwise they scan entityPool in
 * windows of AquireLoopLength slots, and a ref cursor carries progress between calls. InsertInto
 * and PickFrom check which component id an entity carries and act on the first one that is set.
 * Each such access to a component is guarded by that entity's entry in entityMutexs, and storage
 * access walks the chain of linked storages.
 */
using System;
using System.Threading;
using UnityEngine;

public partial class PlanetFactory
{
	/// <summary>
	/// Clears both hash systems and adds every live object back, storing the address each bucket
	/// insert returns in the object's own hashAddress. Crafts and enemies flagged dynamic go into
	/// hashSystemDynamic. Everything else, including all entities, prebuilds, vegetation, veins and
	/// ruins, goes into hashSystemStatic.
	/// </summary>
	public void RefreshHashSystems()
	{
		this.hashSystemDynamic.Clear();
		this.hashSystemStatic.Clear();
		for (int i = 1; i < this.entityCursor; i++)
		{
			if (this.entityPool[i].id == i)
			{
				this.entityPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.entityPool[i].pos, EObjectType.Entity);
			}
		}
		for (int j = 1; j < this.prebuildCursor; j++)
		{
			if (this.prebuildPool[j].id == j)
			{
				this.prebuildPool[j].hashAddress = this.hashSystemStatic.AddObjectToBucket(j, this.prebuildPool[j].pos, EObjectType.Prebuild);
			}
		}
		for (int k = 1; k < this.craftCursor; k++)
		{
			if (this.craftPool[k].id == k)
			{
				// The dynamic flag alone picks the bucket set, so a craft with dynamic == true is
				// never added to the static hash here.
				if (this.craftPool[k].dynamic)
				{
					this.craftPool[k].hashAddress = this.hashSystemDynamic.AddObjectToBucket(k, this.craftPool[k].pos, EObjectType.Craft);
				}
				else
				{
					this.craftPool[k].hashAddress = this.hashSystemStatic.AddObjectToBucket(k, this.craftPool[k].pos, EObjectType.Craft);
				}
			}
		}
		for (int l = 1; l < this.enemyCursor; l++)
		{
			if (this.enemyPool[l].id == l)
			{
				if (this.enemyPool[l].dynamic)
				{
					this.enemyPool[l].hashAddress = this.hashSystemDynamic.AddObjectToBucket(l, this.enemyPool[l].pos, EObjectType.Enemy);
				}
				else
				{
					this.enemyPool[l].hashAddress = this.hashSystemStatic.AddObjectToBucket(l, this.enemyPool[l].pos, EObjectType.Enemy);
				}
			}
		}
		for (int m = 1; m < this.vegeCursor; m++)
		{
			if (this.vegePool[m].id == m)
			{
				this.vegePool[m].hashAddress = this.hashSystemStatic.AddObjectToBucket(m, this.vegePool[m].pos, EObjectType.Vegetable);
			}
		}
		for (int n = 1; n < this.veinCursor; n++)
		{
			if (this.veinPool[n].id == n)
			{
				this.veinPool[n].hashAddress = this.hashSystemStatic.AddObjectToBucket(n, this.veinPool[n].pos, EObjectType.Vein);
			}
		}
		for (int r = 1; r < this.ruinCursor; r++)
		{
			if (this.ruinPool[r].id == r)
			{
				this.ruinPool[r].hashAddress = this.hashSystemStatic.AddObjectToBucket(r, this.ruinPool[r].pos, EObjectType.Ruin);
			}
		}
	}

	/// <summary>
	/// Runs before GameTick for the same time value: it asks the power system for its Dyson sphere
	/// power request, lets construction do its pre-tick step, and zeroes both mining flags so this
	/// tick's work starts from 0.
	/// </summary>
	public void BeforeGameTick(long time)
	{
		if (this.powerSystem != null)
		{
			this.powerSystem.RequestDysonSpherePower();
		}
		if (this.constructionSystem != null)
		{
			this.constructionSystem.BeforeGameTick();
		}
		this._miningFlag = 0;
		this._veinMiningFlag = 0;
	}

	/// <summary>
	/// isLocal is true only when this factory's planet is GameMain.localPlanet, and it is passed to
	/// most subsystem ticks. The call order within one tick is fixed: pre-power ticks, power,
	/// construction, machines and labs, stations, station belt input, inserters, storage, belts and
	/// belt devices, station belt output, local cargo presentation, digital system, then ruins.
	/// </summary>
	public void GameTick(long time)
	{
		bool isLocal = GameMain.localPlanet == this.planet;
		PerformanceMonitor.BeginSample(ECpuWorkEntry.PowerSystem);
		// Every GameTickBeforePower call finishes before powerSystem.GameTick runs, and all of
		// them are timed under the PowerSystem sample.
		if (this.factorySystem != null)
		{
			this.factorySystem.GameTickBeforePower(time, isLocal);
		}
		if (this.cargoTraffic != null)
		{
			this.cargoTraffic.GameTickBeforePower(time, isLocal);
		}
		if (this.transport != null)
		{
			this.transport.GameTickBeforePower(time, isLocal);
		}
		if (this.defenseSystem != null)
		{
			this.defenseSystem.GameTickBeforePower(time, isLocal);
		}
		if (this.powerSystem != null)
		{
			this.powerSystem.GameTick(time, isLocal, false);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.PowerSystem);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Construction);
		if (this.constructionSystem != null)
		{
			this.constructionSystem.GameTick(time, isLocal, false);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Construction);
		if (this.factorySystem != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Facility);
			// CheckBeforeGameTick runs ahead of the machine tick, and the three lab passes run in
			// order: produce mode, research mode, then output to the next lab.
			this.factorySystem.CheckBeforeGameTick();
			this.factorySystem.GameTick(time, isLocal);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Lab);
			this.factorySystem.GameTickLabProduceMode(time, isLocal);
			this.factorySystem.GameTickLabResearchMode(time, isLocal);
			this.factorySystem.GameTickLabOutputToNext(time, isLocal);
			PerformanceMonitor.EndSample(ECpuWorkEntry.Lab);
			PerformanceMonitor.EndSample(ECpuWorkEntry.Facility);
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Transport);
		if (this.transport != null)
		{
			this.transport.GameTick(time, isLocal, false);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Transport);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Storage);
		if (this.transport != null)
		{
			// Stations take input from belts here, before inserters move items. They output to
			// belts later, after the belt ticks.
			this.transport.GameTick_InputFromBelt(time);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Storage);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Inserter);
		if (this.factorySystem != null)
		{
			this.factorySystem.GameTickInserters(time, isLocal);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Inserter);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Storage);
		if (this.factoryStorage != null)
		{
			this.factoryStorage.GameTick(time, isLocal);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Storage);
		if (this.cargoTraffic != null)
		{
			// Belt cargo moves first, and then splitters, monitors, spray coaters and pilers are
			// ticked. This block has no profiler sample.
			this.cargoTraffic.GameTick(time);
			this.cargoTraffic.SplitterGameTick(time);
			this.cargoTraffic.MonitorGameTick();
			this.cargoTraffic.SpraycoaterGameTick();
			this.cargoTraffic.PilerGameTick();
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Storage);
		if (this.transport != null)
		{
			// The station piler level is read from game history on every tick and passed to the
			// output step.
			int stationPilerLevel = GameMain.history.stationPilerLevel;
			this.transport.GameTick_OutputToBelt(stationPilerLevel, time);
			this.transport.GameTick_SandboxMode();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Storage);
		// Cargo paths are synced for presentation only on the planet where isLocal is true.
		if (isLocal)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalCargo);
			if (this.cargoTraffic != null)
			{
				this.cargoTraffic.PresentCargoPathsSync();
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalCargo);
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Digital);
		this.digitalSystem.GameTick(isLocal);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Digital);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		this.RuinDataGameTick(time);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
	}

	/// <summary>
	/// Marks every live entity as localized the first time it is seen unlocalized, flattening the
	/// terrain under its build collider. On a gas planet, or when LDB.items has no proto for the
	/// entity, no flattening happens, but the entity is still marked localized and is skipped on
	/// later calls.
	/// </summary>
	public void LocalizeEntities()
	{
		int flattenCount = 0;
		for (int i = 1; i < this.entityCursor; i++)
		{
			ref EntityData entity = ref this.entityPool[i];
			if (entity.id == i)
			{
				if (!entity.localized)
				{
					// Terrain editing is opened lazily, on the first unlocalized entity, and
					// is committed once after the loop.
					if (flattenCount == 0)
					{
						this.BeginFlattenTerrain();
					}
					flattenCount++;
					ItemProto itemProto = LDB.items.Select((int)entity.protoId);
					bool isGasPlanet = this.planet.type == EPlanetType.Gas;
					if (itemProto != null && !isGasPlanet)
					{
						// The bounds are centred on the collider's pos, and their size is ext * 2
						// because ext is a half-extent. For example, ext (1, 2, 3) gives a box of
						// size (2, 4, 6).
						this.FlattenTerrain(entity.pos, entity.rot, new Bounds(itemProto.prefabDesc.buildCollider.pos, itemProto.prefabDesc.buildCollider.ext * 2f), 6f, 1f, false, false, true, true, default(Bounds));
					}
					entity.localized = true;
				}
			}
		}
		// EndFlattenTerrain is called only when BeginFlattenTerrain was called, which is when at
		// least one entity was unlocalized.
		if (flattenCount > 0)
		{
			this.EndFlattenTerrain(true);
		}
	}

	/// <summary>
	/// Like LocalizeEntities, but for enemies. Dynamic enemies are marked localized with no terrain
	/// work. Static enemies open the shared flatten session lazily and flatten around their
	/// prefab's build collider, looked up by model index.
	/// </summary>
	public void LocalizeEnemies()
	{
		int flattenCount = 0;
		for (int i = 1; i < this.enemyCursor; i++)
		{
			ref EnemyData enemy = ref this.enemyPool[i];
			if (enemy.id == i)
			{
				if (!enemy.localized)
				{
					if (!enemy.dynamic)
					{
						if (flattenCount == 0)
						{
							this.BeginFlattenTerrain();
						}
						flattenCount++;
						int protoId = enemy.protoId;
						PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[(int)enemy.modelIndex];
						if (prefabDesc != null)
						{
							ColliderData buildCollider = prefabDesc.buildCollider;
							// Proto 8120 gets a larger box (ext * 2.5) and a radius argument of 6.
							// BuriedVeins is also called around it with the arguments 40 and 60.
							// Every other static enemy uses ext * 0.8 and 5.
							if (protoId == 8120)
							{
								this.FlattenTerrain(enemy.pos, enemy.rot, new Bounds(buildCollider.pos, buildCollider.ext * 2.5f), 6f, 1f, false, true, false, false, default(Bounds));
								this.BuriedVeins(enemy.pos, 40f, 60f);
							}
							else
							{
								this.FlattenTerrain(enemy.pos, enemy.rot, new Bounds(buildCollider.pos, buildCollider.ext * 0.8f), 5f, 1f, false, true, false, false, default(Bounds));
							}
						}
					}
					// Set even when prefabDesc is null, so an enemy with no prefab is not checked
					// again.
					enemy.localized = true;
				}
			}
		}
		if (flattenCount > 0)
		{
			this.EndFlattenTerrain(true);
		}
	}

	/// <summary>
	/// Hands out a share of the amount m across n remaining units, taking p units at a time, and
	/// reduces both n and m so that repeated calls use up m exactly. The remainder is held back
	/// until the units that are left cannot absorb it. For example, n=4, m=10, p=1 returns 2, 2, 3,
	/// 3 over four calls, leaving m=0. When n is 0, nothing is taken and 0 is returned.
	/// </summary>
	private int split_inc(ref int n, ref int m, int p)
	{
		if (n == 0)
		{
			return 0;
		}
		int share = m / n;
		int remainder = m - share * n;
		n -= p;
		remainder -= n;
		share = ((remainder > 0) ? (share * p + remainder) : (share * p));
		m -= share;
		return share;
	}

	public bool HasAnyEntityInArea(Vector3 center, float areaRadius, bool instant, ref int cursor)
	{
		// The center is projected onto the planet surface, so callers may pass any point along the
		// same direction.
		center = center.normalized * this.planet.radius;
		if (this.planet.factoryLoaded)
		{
			return this.planet.physics.nearColliderLogic.HasAnyEntityInArea(center, areaRadius);
		}
		return this.HasAnyEntityInAreaOffline(center, areaRadius, instant, ref cursor);
	}

	/// <summary>
	/// Scans at most AquireLoopLength entity slots from cursor, unless instant is true, in which
	/// case it scans the whole pool from slot 1. It returns true on the first live entity that
	/// passes the hash mask and lies within areaRadius. On a hit, cursor is left unchanged, so the
	/// next call rescans the same window. On a miss, cursor advances to the window end; once it
	/// reaches entityCursor, later calls scan nothing and return false.
	/// </summary>
	private bool HasAnyEntityInAreaOffline(Vector3 center, float areaRadius, bool instant, ref int cursor)
	{
		// The hash code grows with the radius in steps of 40. For example, areaRadius 100 gives
		// (int)2.5 + 1 = 3.
		int hashCode = (int)(areaRadius / 40f) + 1;
		// The mask check is a cheap pre-filter. The squared-distance check that follows decides
		// the result.
		uint hashMask = SimpleHash.GenerateHashMask(center.x, center.y, center.z, hashCode);
		int end;
		if (instant)
		{
			cursor = 1;
			end = this.entityCursor;
		}
		else
		{
			end = cursor + this.AquireLoopLength();
		}
		if (cursor < 1)
		{
			cursor = 1;
		}
		if (end > this.entityCursor)
		{
			end = this.entityCursor;
		}
		for (int i = cursor; i < end; i++)
		{
			if (this.entityPool[i].id == i && this.entityPool[i].simpleHash.MaskPass(hashMask) && (this.entityPool[i].pos - center).sqrMagnitude <= areaRadius * areaRadius)
			{
				return true;
			}
		}
		cursor = end;
		return false;
	}

	/// <summary>
	/// When the factory is loaded, the collider query answers in one call, and cursor is set to
	/// entityCursor so that a caller looping on the cursor sees the scan as finished.
	/// </summary>
	public int GetEntitiesInArea(Vector3 center, float areaRadius, ref int[] ids, ref int cursor, bool ignoreAltitude)
	{
		center = center.normalized * this.planet.radius;
		if (this.planet.factoryLoaded)
		{
			cursor = this.entityCursor;
			return this.planet.physics.nearColliderLogic.GetEntitiesInAreaNonAlloc(center, areaRadius, ref ids);
		}
		return this.GetEntitiesInAreaOffline(center, areaRadius, ref ids, ref cursor, ignoreAltitude);
	}

	/// <summary>
	/// Collects ids of live entities within areaRadius from one window of AquireLoopLength slots
	/// starting at cursor, then moves cursor to the window end. The container is zeroed on every
	/// call, so the returned count covers only this window, not earlier ones. A null container
	/// returns 0 and leaves cursor unchanged.
	/// </summary>
	private int GetEntitiesInAreaOffline(Vector3 center, float areaRadius, ref int[] idsContainer, ref int cursor, bool ignoreAltitude)
	{
		if (idsContainer == null)
		{
			return 0;
		}
		int hashCode = (int)(areaRadius / 40f) + 1;
		uint hashMask = SimpleHash.GenerateHashMask(center.x, center.y, center.z, hashCode);
		if (cursor < 1)
		{
			cursor = 1;
		}
		int end = cursor + this.AquireLoopLength();
		if (end > this.entityCursor)
		{
			end = this.entityCursor;
		}
		int count = 0;
		Array.Clear(idsContainer, 0, idsContainer.Length);
		for (int i = cursor; i < end; i++)
		{
			if (this.entityPool[i].id == i && this.entityPool[i].simpleHash.MaskPass(hashMask))
			{
				// With ignoreAltitude, the entity position is scaled onto the sphere through
				// center before the distance check, so an entity at the same surface spot but a
				// different height still counts.
				if (ignoreAltitude)
				{
					if ((this.entityPool[i].pos.normalized * center.magnitude - center).sqrMagnitude > areaRadius * areaRadius)
					{
						continue;
					}
				}
				else if ((this.entityPool[i].pos - center).sqrMagnitude > areaRadius * areaRadius)
				{
					continue;
				}
				idsContainer[count++] = i;
				// The array is grown before it fills up completely. Because idsContainer is a ref,
				// the caller receives the larger array.
				if (count >= idsContainer.Length - 1)
				{
					this.ExpandArrayCapacity(ref idsContainer);
				}
			}
		}
		cursor = end;
		return count;
	}

	/// <summary>
	/// Doubles the array and keeps its contents. A null array becomes a new 2048-slot array. A
	/// 16-slot array becomes 32 slots with the first 16 copied. The old array is replaced through
	/// the ref.
	/// </summary>
	public void ExpandArrayCapacity(ref int[] _arr)
	{
		int oldLength = (_arr == null) ? 1024 : _arr.Length;
		int newLength = oldLength * 2;
		int[] sourceArray = _arr;
		_arr = new int[newLength];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, _arr, (newLength > oldLength) ? oldLength : newLength);
		}
	}

	public int AquireLoopLength()
	{
		return 1024;
	}

	/// <summary>
	/// Offers itemCount items with itemInc increments to the entity's component and returns how
	/// many were accepted. This is either all or 0, except for storage, which may return a partial
	/// count. remainInc starts as itemInc and is set to 0 when the whole amount is accepted. The
	/// branches are checked in this order: belt, assembler, ejector, silo, lab, storage, station,
	/// power generator, splitter.
	/// </summary>
	public int InsertInto(int entityId, int offset, int itemId, byte itemCount, byte itemInc, out byte remainInc)
	{
		remainInc = itemInc;
		int beltId = this.entityPool[entityId].beltId;
		if (beltId > 0)
		{
			// On a belt, offset is the insert position on that belt, and the insert either takes
			// everything or nothing.
			if (this.cargoTraffic.TryInsertItem(beltId, offset, itemId, itemCount, itemInc))
			{
				remainInc = 0;
				return (int)itemCount;
			}
			return 0;
		}
		else
		{
			// Assembler, ejector, silo, lab and station entities accept nothing when their
			// entityNeeds entry is null.
			int[] needs = this.entityNeeds[entityId];
			Mutex mutex;
			bool lockTaken;
			int assemblerId = this.entityPool[entityId].assemblerId;
			if (assemblerId > 0)
			{
				if (needs == null)
				{
					return 0;
				}
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					ref AssemblerComponent assembler = ref this.factorySystem.assemblerPool[assemblerId];
					int[] requires = assembler.requires;
					int requireCount = requires.Length;
					// Only the first six require slots are compared, one by one. The first slot
					// whose item matches takes the whole amount into served, and the increments
					// into incServed.
					if (0 < requireCount && requires[0] == itemId)
					{
						assembler.served[0] += (int)itemCount;
						assembler.incServed[0] += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
					if (1 < requireCount && requires[1] == itemId)
					{
						assembler.served[1] += (int)itemCount;
						assembler.incServed[1] += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
					if (2 < requireCount && requires[2] == itemId)
					{
						assembler.served[2] += (int)itemCount;
						assembler.incServed[2] += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
					if (3 < requireCount && requires[3] == itemId)
					{
						assembler.served[3] += (int)itemCount;
						assembler.incServed[3] += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
					if (4 < requireCount && requires[4] == itemId)
					{
						assembler.served[4] += (int)itemCount;
						assembler.incServed[4] += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
					if (5 < requireCount && requires[5] == itemId)
					{
						assembler.served[5] += (int)itemCount;
						assembler.incServed[5] += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int ejectorId = this.entityPool[entityId].ejectorId;
			if (ejectorId > 0)
			{
				if (needs == null)
				{
					return 0;
				}
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					// The item must match both the first need and the ejector's loaded bullet id.
					// A different item is refused even if the ejector is empty.
					if (needs[0] == itemId && this.factorySystem.ejectorPool[ejectorId].bulletId == itemId)
					{
						this.factorySystem.ejectorPool[ejectorId].bulletCount += (int)itemCount;
						this.factorySystem.ejectorPool[ejectorId].bulletInc += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int siloId = this.entityPool[entityId].siloId;
			if (siloId > 0)
			{
				if (needs == null)
				{
					return 0;
				}
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					if (needs[0] == itemId && this.factorySystem.siloPool[siloId].bulletId == itemId)
					{
						this.factorySystem.siloPool[siloId].bulletCount += (int)itemCount;
						this.factorySystem.siloPool[siloId].bulletInc += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int labId = this.entityPool[entityId].labId;
			if (labId > 0)
			{
				if (needs == null)
				{
					return 0;
				}
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					ref LabComponent lab = ref this.factorySystem.labPool[labId];
					if (lab.researchMode)
					{
						int[] matrixServed = lab.matrixServed;
						int[] matrixIncServed = lab.matrixIncServed;
						if (matrixServed == null)
						{
							return 0;
						}
						// In research mode, only item ids 6001 to 6006 are accepted, mapped to
						// matrix slots 0 to 5, and each item adds 3600 to the slot. For example,
						// itemId 6003 with count 2 adds 7200 to matrixServed[2].
						int matrixIndex = itemId - 6001;
						if (matrixIndex >= 0 && matrixIndex < 6)
						{
							matrixServed[matrixIndex] += 3600 * (int)itemCount;
							matrixIncServed[matrixIndex] += 3600 * (int)itemInc;
							remainInc = 0;
							return (int)itemCount;
						}
					}
					else
					{
						int[] labRequires = lab.requires;
						int[] served = lab.served;
						int[] incServed = lab.incServed;
						if (labRequires == null)
						{
							return 0;
						}
						int labRequireCount = labRequires.Length;
						for (int i = 0; i < labRequireCount; i++)
						{
							if (labRequires[i] == itemId)
							{
								served[i] += (int)itemCount;
								incServed[i] += (int)itemInc;
								remainInc = 0;
								return (int)itemCount;
							}
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int storageId = this.entityPool[entityId].storageId;
			if (storageId > 0)
			{
				// Walks the storage chain through nextStorage, locking each storage by its own
				// entity id rather than by entityId. A storage whose lastFullItem equals the item
				// is skipped without calling AddItem.
				StorageComponent storageComponent = this.factoryStorage.storagePool[storageId];
				while (storageComponent != null)
				{
					mutex = this.entityMutexs[storageComponent.entityId];
					lockTaken = false;
					try
					{
						Monitor.Enter(mutex, ref lockTaken);
						if (storageComponent.lastFullItem != itemId)
						{
							int inc;
							int added = storageComponent.AddItem(itemId, (int)itemCount, (int)itemInc, out inc, true);
							// remainInc takes the increment that AddItem reports back, so on a
							// partial add the caller keeps the part that was not stored.
							remainInc = (byte)inc;
							if (added == (int)itemCount)
							{
								storageComponent.lastFullItem = -1;
							}
							else
							{
								// A partial or zero add marks this storage as full for this item,
								// which skips it on the next insert of the same item. A later full
								// add clears the mark with -1.
								storageComponent.lastFullItem = itemId;
							}
							// The first storage that accepts anything ends the walk, even when it
							// took only part of the items. The rest is not offered to the next
							// storage in the chain.
							if (added != 0)
							{
								return added;
							}
						}
						storageComponent = storageComponent.nextStorage;
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(mutex);
						}
					}
				}
				return 0;
			}
			int stationId = this.entityPool[entityId].stationId;
			if (stationId > 0)
			{
				if (needs == null)
				{
					return 0;
				}
				StationComponent stationComponent = this.transport.stationPool[stationId];
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					// Item 1210 goes to warperCount while it is below warperMaxCount. The check
					// happens before adding, so the count can end up above the max by up to
					// itemCount - 1.
					if (itemId == 1210 && stationComponent.warperCount < stationComponent.warperMaxCount)
					{
						stationComponent.warperCount += (int)itemCount;
						remainInc = 0;
						return (int)itemCount;
					}
					StationStore[] storage = stationComponent.storage;
					// Station slots are matched by index against needs, up to the shorter of the
					// two arrays. Both needs[i] and the slot's itemId must equal the item.
					for (int i = 0; i < needs.Length; i++)
					{
						if (i >= storage.Length)
						{
							break;
						}
						if (needs[i] == itemId && storage[i].itemId == itemId)
						{
							storage[i].count += (int)itemCount;
							storage[i].inc += (int)itemInc;
							remainInc = 0;
							return (int)itemCount;
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int powerGenId = this.entityPool[entityId].powerGenId;
			// An entity with no generator may still be a splitter. Anything else accepts nothing.
			if (powerGenId <= 0)
			{
				int splitterId = this.entityPool[entityId].splitterId;
				if (splitterId <= 0)
				{
					return 0;
				}
				// offset picks the splitter side: 0 to 3 map to beltA to beltD, and the item goes
				// in at position 0 of that belt. Any other offset returns 0.
				if (offset == 0)
				{
					if (this.cargoTraffic.TryInsertItem((int)this.cargoTraffic.splitterPool[splitterId].beltA, 0, itemId, itemCount, itemInc))
					{
						remainInc = 0;
						return (int)itemCount;
					}
				}
				else if (offset == 1)
				{
					if (this.cargoTraffic.TryInsertItem((int)this.cargoTraffic.splitterPool[splitterId].beltB, 0, itemId, itemCount, itemInc))
					{
						remainInc = 0;
						return (int)itemCount;
					}
				}
				else if (offset == 2)
				{
					if (this.cargoTraffic.TryInsertItem((int)this.cargoTraffic.splitterPool[splitterId].beltC, 0, itemId, itemCount, itemInc))
					{
						remainInc = 0;
						return (int)itemCount;
					}
				}
				else if (offset == 3 && this.cargoTraffic.TryInsertItem((int)this.cargoTraffic.splitterPool[splitterId].beltD, 0, itemId, itemCount, itemInc))
				{
					remainInc = 0;
					return (int)itemCount;
				}
				return 0;
			}
			PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
			mutex = this.entityMutexs[entityId];
			lockTaken = false;
			try
			{
				Monitor.Enter(mutex, ref lockTaken);
				// A generator already holding this fuel accepts more only while fuelCount is below
				// 10. The check happens before adding, so 9 plus a stack of 4 gives 13.
				if (itemId == genPool[powerGenId].fuelId)
				{
					if (genPool[powerGenId].fuelCount < 10)
					{
						genPool[powerGenId].fuelCount += (int)itemCount;
						genPool[powerGenId].fuelInc += (int)itemInc;
						remainInc = 0;
						return (int)itemCount;
					}
				}
				else if (genPool[powerGenId].fuelId == 0)
				{
					// A generator with no fuel accepts any item listed in fuelNeeds for its
					// fuelMask, and SetNewFuel loads it. A generator holding a different fuel
					// refuses.
					needs = ItemProto.fuelNeeds[(int)genPool[powerGenId].fuelMask];
					if (needs == null || needs.Length == 0)
					{
						return 0;
					}
					for (int i = 0; i < needs.Length; i++)
					{
						if (needs[i] == itemId)
						{
							genPool[powerGenId].SetNewFuel(itemId, (int)itemCount, (int)itemInc);
							remainInc = 0;
							return (int)itemCount;
						}
					}
					return 0;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(mutex);
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// Pushes up to count items into the entity's storage chain and returns the total stored across
	/// all storages. remainInc ends up as the increment not stored by the last AddItem call. When
	/// useBan is false, storages marked full are still tried, and AddItemBanGridFirst is used
	/// instead of AddItem.
	/// </summary>
	public int InsertIntoStorage(int entityId, int itemId, int count, int inc, out int remainInc, bool useBan = true)
	{
		remainInc = inc;
		int storageId = this.entityPool[entityId].storageId;
		if (storageId > 0)
		{
			StorageComponent storageComponent = this.factoryStorage.storagePool[storageId];
			int total = 0;
			while (storageComponent != null)
			{
				lock (this.entityMutexs[storageComponent.entityId])
				{
					if (!useBan || storageComponent.lastFullItem != itemId)
					{
						int added = 0;
						if (useBan)
						{
							added = storageComponent.AddItem(itemId, count, inc, out remainInc, true);
						}
						else
						{
							added = storageComponent.AddItemBanGridFirst(itemId, count, inc, out remainInc);
						}
						// The leftover increment is passed to the next storage, so increments are
						// not counted twice along the chain.
						inc = remainInc;
						total += added;
						// Once one storage takes all that remains, its full mark is cleared and
						// the total is returned. Otherwise it is marked full for this item and
						// only the remainder moves on.
						if (added == count)
						{
							storageComponent.lastFullItem = -1;
							return total;
						}
						storageComponent.lastFullItem = itemId;
						count -= added;
						if (storageComponent.nextStorage == null)
						{
							return total;
						}
					}
					storageComponent = storageComponent.nextStorage;
				}
			}
			return total;
		}
		return 0;
	}

	/// <summary>
	/// Tries to place the whole cargo into one storage of the chain and returns true at the first
	/// one that accepts it. A storage that cannot take the full cargo rejects it, and the next
	/// storage is tried. With useBan, storages marked full for the cargo's item are skipped.
	/// </summary>
	public bool InsertCargoIntoStorage(int entityId, ref Cargo cargo, bool useBan = true)
	{
		int storageId = this.entityPool[entityId].storageId;
		if (storageId > 0)
		{
			StorageComponent storageComponent = this.factoryStorage.storagePool[storageId];
			while (storageComponent != null)
			{
				lock (this.entityMutexs[storageComponent.entityId])
				{
					if (!useBan || storageComponent.lastFullItem != cargo.item)
					{
						if (storageComponent.AddWholeCargo(ref cargo, useBan))
						{
							return true;
						}
						if (storageComponent.nextStorage == null)
						{
							return false;
						}
					}
					storageComponent = storageComponent.nextStorage;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Takes one item out of the entity and returns its item id, or 0 if nothing suitable is found.
	/// stack defaults to 1 and inc to 0, and only belts can change stack. A filter of 0 accepts any
	/// item. A non-null needs array restricts the result to its first six entries, so it must have
	/// at least six elements.
	/// </summary>
	public int PickFrom(int entityId, int offset, int filter, int[] needs, out byte stack, out byte inc)
	{
		stack = 1;
		inc = 0;
		int takenInc;
		int beltId = this.entityPool[entityId].beltId;
		if (beltId > 0)
		{
			if (needs == null)
			{
				return this.cargoTraffic.TryPickItem(beltId, offset, filter, out stack, out inc);
			}
			return this.cargoTraffic.TryPickItem(beltId, offset, filter, needs, out stack, out inc);
		}
		else
		{
			Mutex mutex;
			bool lockTaken;
			int assemblerId = this.entityPool[entityId].assemblerId;
			if (assemblerId > 0)
			{
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					int[] products = this.factorySystem.assemblerPool[assemblerId].products;
					int[] produced = this.factorySystem.assemblerPool[assemblerId].produced;
					if (products == null)
					{
						return 0;
					}
					int productCount = products.Length;
					if (productCount == 1)
					{
						// A product is given only when its produced count is positive and it
						// passes both filter and needs. One unit is removed from produced.
						if (produced[0] > 0 && products[0] > 0 && (filter == 0 || filter == products[0]) && (needs == null || needs[0] == products[0] || needs[1] == products[0] || needs[2] == products[0] || needs[3] == products[0] || needs[4] == products[0] || needs[5] == products[0]))
						{
							produced[0]--;
							return products[0];
						}
					}
					else if (productCount == 2)
					{
						if ((filter == products[0] || filter == 0) && produced[0] > 0 && products[0] > 0 && (needs == null || needs[0] == products[0] || needs[1] == products[0] || needs[2] == products[0] || needs[3] == products[0] || needs[4] == products[0] || needs[5] == products[0]))
						{
							produced[0]--;
							return products[0];
						}
						if ((filter == products[1] || filter == 0) && produced[1] > 0 && products[1] > 0 && (needs == null || needs[0] == products[1] || needs[1] == products[1] || needs[2] == products[1] || needs[3] == products[1] || needs[4] == products[1] || needs[5] == products[1]))
						{
							produced[1]--;
							return products[1];
						}
					}
					else
					{
						for (int i = 0; i < productCount; i++)
						{
							if ((filter == products[i] || filter == 0) && produced[i] > 0 && products[i] > 0 && (needs == null || needs[0] == products[i] || needs[1] == products[i] || needs[2] == products[i] || needs[3] == products[i] || needs[4] == products[i] || needs[5] == products[i]))
							{
								produced[i]--;
								return products[i];
							}
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int ejectorId = this.entityPool[entityId].ejectorId;
			if (ejectorId > 0)
			{
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					int bulletId = this.factorySystem.ejectorPool[ejectorId].bulletId;
					int bulletCount = this.factorySystem.ejectorPool[ejectorId].bulletCount;
					// Ejectors give out bullets only while more than 5 are loaded, and silos only
					// while more than 1 is loaded. The rest stays in the machine.
					if (bulletId > 0 && bulletCount > 5 && (filter == 0 || filter == bulletId) && (needs == null || needs[0] == bulletId || needs[1] == bulletId || needs[2] == bulletId || needs[3] == bulletId || needs[4] == bulletId || needs[5] == bulletId))
					{
						this.factorySystem.ejectorPool[ejectorId].TakeOneBulletUnsafe(out inc);
						return bulletId;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int siloId = this.entityPool[entityId].siloId;
			if (siloId > 0)
			{
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					int siloBulletId = this.factorySystem.siloPool[siloId].bulletId;
					int siloBulletCount = this.factorySystem.siloPool[siloId].bulletCount;
					if (siloBulletId > 0 && siloBulletCount > 1 && (filter == 0 || filter == siloBulletId) && (needs == null || needs[0] == siloBulletId || needs[1] == siloBulletId || needs[2] == siloBulletId || needs[3] == siloBulletId || needs[4] == siloBulletId || needs[5] == siloBulletId))
					{
						this.factorySystem.siloPool[siloId].TakeOneBulletUnsafe(out inc);
						return siloBulletId;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int storageId = this.entityPool[entityId].storageId;
			if (storageId > 0)
			{
				StorageComponent storageComponent = this.factoryStorage.storagePool[storageId];
				StorageComponent firstStorage = storageComponent;
				if (storageComponent != null)
				{
					// Storage is read from topStorage down through previousStorage, ending after
					// the entity's own storage, so upper storages empty first.
					storageComponent = storageComponent.topStorage;
					while (storageComponent != null)
					{
						mutex = this.entityMutexs[storageComponent.entityId];
						lockTaken = false;
						try
						{
							Monitor.Enter(mutex, ref lockTaken);
							// A storage is skipped when lastEmptyItem is 0 or equals the filter,
							// meaning it was already found empty for that request. -1 means no
							// empty mark is set.
							if (storageComponent.lastEmptyItem != 0 && storageComponent.lastEmptyItem != filter)
							{
								int itemId = filter;
								int count = 1;
								bool hasItem;
								if (needs == null)
								{
									storageComponent.TakeTailItems(ref itemId, ref count, out takenInc, true);
									inc = (byte)takenInc;
									hasItem = (count == 1);
								}
								else
								{
									bool takeResult = storageComponent.TakeTailItems(ref itemId, ref count, needs, out takenInc, true);
									inc = (byte)takenInc;
									// With needs, a true result from TakeTailItems counts as
									// having the item even when nothing was taken, so the storage
									// is not marked empty.
									hasItem = (count == 1 || takeResult);
								}
								if (count == 1)
								{
									storageComponent.lastEmptyItem = -1;
									return itemId;
								}
								if (!hasItem)
								{
									storageComponent.lastEmptyItem = filter;
								}
							}
							if (storageComponent == firstStorage)
							{
								break;
							}
							storageComponent = storageComponent.previousStorage;
						}
						finally
						{
							if (lockTaken)
							{
								Monitor.Exit(mutex);
							}
						}
					}
				}
				return 0;
			}
			int stationId = this.entityPool[entityId].stationId;
			if (stationId > 0)
			{
				StationComponent stationComponent = this.transport.stationPool[stationId];
				if (stationComponent != null)
				{
					mutex = this.entityMutexs[entityId];
					lockTaken = false;
					try
					{
						Monitor.Enter(mutex, ref lockTaken);
						int itemId = filter;
						int count = 1;
						if (needs == null)
						{
							// Asks the station for one item matching filter, and with needs if
							// given. The item is returned only when count comes back as 1.
							stationComponent.TakeItem(ref itemId, ref count, out takenInc);
							inc = (byte)takenInc;
						}
						else
						{
							stationComponent.TakeItem(ref itemId, ref count, needs, out takenInc);
							inc = (byte)takenInc;
						}
						if (count == 1)
						{
							return itemId;
						}
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(mutex);
						}
					}
				}
				return 0;
			}
			int labId = this.entityPool[entityId].labId;
			if (labId > 0)
			{
				mutex = this.entityMutexs[entityId];
				lockTaken = false;
				try
				{
					Monitor.Enter(mutex, ref lockTaken);
					int[] labProducts = this.factorySystem.labPool[labId].products;
					int[] labProduced = this.factorySystem.labPool[labId].produced;
					if (labProducts == null || labProduced == null)
					{
						return 0;
					}
					for (int j = 0; j < labProducts.Length; j++)
					{
						if (labProduced[j] > 0 && labProducts[j] > 0 && (filter == 0 || filter == labProducts[j]) && (needs == null || needs[0] == labProducts[j] || needs[1] == labProducts[j] || needs[2] == labProducts[j] || needs[3] == labProducts[j] || needs[4] == labProducts[j] || needs[5] == labProducts[j]))
						{
							labProduced[j]--;
							return labProducts[j];
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(mutex);
					}
				}
				return 0;
			}
			int powerGenId = this.entityPool[entityId].powerGenId;
			if (powerGenId <= 0)
			{
				return 0;
			}
			// For generators, offset is read as a generator id and must name a live slot in
			// genPool. The fuel threshold of 8 or fewer is checked on that slot, while the fuel
			// itself is taken from the entity's own generator with PickFuelFrom.
			int genId = offset;
			if (genId <= 0 || this.powerSystem.genPool[genId].id != genId)
			{
				return 0;
			}
			mutex = this.entityMutexs[entityId];
			lockTaken = false;
			try
			{
				Monitor.Enter(mutex, ref lockTaken);
				if (this.powerSystem.genPool[genId].fuelCount <= 8)
				{
					int fuelId = this.powerSystem.genPool[powerGenId].PickFuelFrom(filter, out takenInc);
					inc = (byte)takenInc;
					return fuelId;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(mutex);
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// Takes up to count items of itemId from the storage chain, top storage first, and returns how
	/// many were taken, with inc summing their increments. When itemId is 0, the first storage that
	/// yields an item fixes itemId to that item, so later storages give the same item. For example,
	/// asking for 10 when the top gives 4 and the next gives 6 returns 10.
	/// </summary>
	public int PickFromStorage(int entityId, int itemId, int count, out int inc)
	{
		inc = 0;
		int requested = count;
		int storageId = this.entityPool[entityId].storageId;
		if (storageId > 0)
		{
			StorageComponent storageComponent = this.factoryStorage.storagePool[storageId];
			StorageComponent firstStorage = storageComponent;
			if (storageComponent != null)
			{
				storageComponent = storageComponent.topStorage;
				while (storageComponent != null)
				{
					lock (this.entityMutexs[storageComponent.entityId])
					{
						if (storageComponent.lastEmptyItem != 0 && storageComponent.lastEmptyItem != itemId)
						{
							int takenItemId = itemId;
							int taken = count;
							int takenInc;
							storageComponent.TakeTailItems(ref takenItemId, ref taken, out takenInc, true);
							count -= taken;
							inc += takenInc;
							if (takenItemId > 0)
							{
								itemId = takenItemId;
							}
							// A storage that fills the rest of the request has its empty mark
							// cleared. One that falls short is marked empty for the current
							// itemId.
							if (count == 0)
							{
								storageComponent.lastEmptyItem = -1;
								return requested;
							}
							storageComponent.lastEmptyItem = itemId;
						}
						if (storageComponent == firstStorage)
						{
							break;
						}
						storageComponent = storageComponent.previousStorage;
					}
				}
			}
		}
		return requested - count;
	}

	/// <summary>
	/// Same walk as PickFromStorage, but it uses TakeTailItemsFiltered and writes the item that was
	/// actually taken back into filter for the caller. A storage is marked empty only when filter
	/// is not negative.
	/// </summary>
	public int PickFromStorageFiltered(int entityId, ref int filter, int count, out int inc)
	{
		inc = 0;
		int requested = count;
		int storageId = this.entityPool[entityId].storageId;
		if (storageId > 0)
		{
			StorageComponent storageComponent = this.factoryStorage.storagePool[storageId];
			StorageComponent firstStorage = storageComponent;
			if (storageComponent != null)
			{
				storageComponent = storageComponent.topStorage;
				while (storageComponent != null)
				{
					lock (this.entityMutexs[storageComponent.entityId])
					{
						if (storageComponent.lastEmptyItem != 0 && storageComponent.lastEmptyItem != filter)
						{
							int takenItemId = filter;
							int taken = count;
							int takenInc;
							storageComponent.TakeTailItemsFiltered(ref takenItemId, ref taken, out takenInc, true);
							count -= taken;
							inc += takenInc;
							if (takenItemId > 0)
							{
								filter = takenItemId;
							}
							if (count == 0)
							{
								storageComponent.lastEmptyItem = -1;
								return requested;
							}
							if (filter >= 0)
							{
								storageComponent.lastEmptyItem = filter;
							}
						}
						if (storageComponent == firstStorage)
						{
							break;
						}
						storageComponent = storageComponent.previousStorage;
					}
				}
			}
		}
		return requested - count;
	}
}
