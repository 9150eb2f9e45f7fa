/*
 * Keeps two id-indexed pools for one planet's factory: storage components, whose slots may be null
 * and are filled lazily, and tank components, whose slots are used without null checks. Ids start
 * at 1, so 0 can mean "none". A cursor marks the next never-used id, freed ids go onto a recycle
 * stack that is drawn from before the cursor advances, and a pool doubles when the cursor reaches
 * its capacity. A slot is live only when its component's id equals its index. Export and Import
 * write and read both pools in the same order, and Import then rebuilds storage stack links
 * through ArrangeStorageConns, which walks entity connections.
 */
using System;
using System.IO;

public class FactoryStorage
{
	/// <summary>
	/// Next never-used storage id; starts at 1 so that id 0 stays free as "none".
	/// </summary>
	public int storageCursor = 1;

	public StorageComponent[] storagePool;

	/// <summary>
	/// Length of both storagePool and storageRecycle, which SetStorageCapacity keeps equal.
	/// </summary>
	private int storageCapacity;

	/// <summary>
	/// Stack of freed storage ids. storageRecycleCursor is its count, and NewStorageComponent pops
	/// from the top.
	/// </summary>
	private int[] storageRecycle;

	private int storageRecycleCursor;

	/// <summary>
	/// Tank counterparts of the storage cursor, capacity and recycle stack, following the same
	/// rules.
	/// </summary>
	public int tankCursor = 1;

	public TankComponent[] tankPool;

	private int tankCapacity;

	private int[] tankRecycle;

	private int tankRecycleCursor;

	public PlanetData planet;

	public PlanetFactory factory;

	/// <summary>
	/// Constructor for a new factory: it allocates 64 storage slots and 256 tank slots.
	/// </summary>
	public FactoryStorage(PlanetData _planet)
	{
		planet = _planet;
		factory = planet.factory;
		SetStorageCapacity(64);
		SetTankCapacity(256);
	}

	/// <summary>
	/// Constructor for loading: it leaves both pools null, and Import sizes them before it fills
	/// them.
	/// </summary>
	public FactoryStorage(PlanetData _planet, bool import)
	{
		planet = _planet;
		factory = planet.factory;
	}

	/// <summary>
	/// Storage components are freed one by one, while tanks are simply dropped. Afterwards the
	/// pools are null until Import sets a capacity again.
	/// </summary>
	public void Free()
	{
		for (int i = 0; i < storagePool.Length; i++)
		{
			if (storagePool[i] != null)
			{
				storagePool[i].Free();
				storagePool[i] = null;
			}
		}
		storagePool = null;
		storageCursor = 1;
		storageCapacity = 0;
		storageRecycle = null;
		storageRecycleCursor = 0;
		tankPool = null;
		tankCursor = 1;
		tankCapacity = 0;
		tankRecycle = null;
		tankRecycleCursor = 0;
	}

	/// <summary>
	/// The storage section writes a leading 0, then cursor, capacity and recycle count. For each id
	/// from 1 to cursor-1 it writes either the id, the size and the component data, or a 0 for a
	/// dead slot. The recycle stack follows. Every tank slot below the cursor is written, live or
	/// not.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(storageCursor);
		w.Write(storageCapacity);
		w.Write(storageRecycleCursor);
		for (int i = 1; i < storageCursor; i++)
		{
			if (storagePool[i] != null && storagePool[i].id == i)
			{
				w.Write(i);
				w.Write(storagePool[i].size);
				storagePool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int j = 0; j < storageRecycleCursor; j++)
		{
			w.Write(storageRecycle[j]);
		}
		// The tank header puts capacity before cursor, unlike the storage header. Import reads it
		// in this same order.
		w.Write(tankCapacity);
		w.Write(tankCursor);
		w.Write(tankRecycleCursor);
		for (int k = 1; k < tankCursor; k++)
		{
			tankPool[k].Export(w);
		}
		for (int l = 0; l < tankRecycleCursor; l++)
		{
			w.Write(tankRecycle[l]);
		}
	}

	public void Import(BinaryReader r)
	{
		// The leading value written by Export is read and discarded.
		_ = r.ReadInt32();
		storageCursor = r.ReadInt32();
		// The capacity is set before any slot is filled. This allocates fresh pool and recycle
		// arrays of the saved size.
		SetStorageCapacity(r.ReadInt32());
		storageRecycleCursor = r.ReadInt32();
		for (int i = 1; i < storageCursor; i++)
		{
			int savedId = r.ReadInt32();
			if (savedId != 0)
			{
				// A nonzero marker must equal the slot index, because Export writes i itself.
				Assert.True(savedId == i);
				int size = r.ReadInt32();
				// Each component is built with its saved size before its own Import reads the rest
				// of its data.
				storagePool[i] = new StorageComponent(size);
				storagePool[i].Import(r);
			}
		}
		for (int j = 0; j < storageRecycleCursor; j++)
		{
			storageRecycle[j] = r.ReadInt32();
		}
		// This runs only after every storage has loaded, because ArrangeStorageConns reads
		// neighbouring storages through storagePool. It also reads the factory's entity pool and
		// its connections. Only live storages that have a missing bottom, top or reference are
		// relinked.
		for (int k = 1; k < storageCursor; k++)
		{
			StorageComponent storageComponent = storagePool[k];
			if (storageComponent != null && storageComponent.id == k && (storageComponent.bottom == 0 || storageComponent.top == 0 || storageComponent.bottomStorage == null || storageComponent.topStorage == null))
			{
				ArrangeStorageConns(storageComponent.entityId);
			}
		}
		int savedTankCapacity = r.ReadInt32();
		// The tank pool is sized first, then slots 1 to tankCursor-1 read their own data in place.
		SetTankCapacity(savedTankCapacity);
		tankCursor = r.ReadInt32();
		tankRecycleCursor = r.ReadInt32();
		for (int l = 1; l < tankCursor; l++)
		{
			tankPool[l].Import(r);
		}
		for (int m = 0; m < tankRecycleCursor; m++)
		{
			tankRecycle[m] = r.ReadInt32();
		}
	}

	/// <summary>
	/// Works in three passes. It follows slot-14 links to the stack's bottom entity, then follows
	/// slot-15 links to its top, then walks upward from the bottom to set previous, next, bottom
	/// and top on each storage. Example: for entities A, B and C with storage ids 5, 7 and 9, a
	/// call on B finds A and C. A gets previous 0 and next 7, B gets 5 and 9, and C gets 7 and 0.
	/// </summary>
	public void ArrangeStorageConns(int entityId)
	{
		EntityData[] entityPool = factory.entityPool;
		bool isOutput;
		int otherObjId;
		int otherSlot;
		int bottomEntityId = entityId;
		int topEntityId = entityId;
		int step = 0;
		bool reachedEnd = false;
		do
		{
			factory.ReadObjectConn(bottomEntityId, 14, out isOutput, out otherObjId, out otherSlot);
			// A link counts only if it is an input on slot 14 whose other end is slot 15 of an
			// entity that has a storage. Anything else means the current entity is the bottom.
			if (isOutput || otherObjId <= 0 || otherSlot != 15 || entityPool[otherObjId].storageId <= 0)
			{
				reachedEnd = true;
				break;
			}
			bottomEntityId = otherObjId;
		}
		while (step++ <= 256);
		if (!reachedEnd)
		{
			Assert.CannotBeReached();
		}
		step = 0;
		reachedEnd = false;
		do
		{
			factory.ReadObjectConn(topEntityId, 15, out isOutput, out otherObjId, out otherSlot);
			if (!isOutput || otherObjId <= 0 || otherSlot != 14 || entityPool[otherObjId].storageId <= 0)
			{
				reachedEnd = true;
				break;
			}
			topEntityId = otherObjId;
		}
		while (step++ <= 256);
		if (!reachedEnd)
		{
			Assert.CannotBeReached();
		}
		step = 0;
		int currentEntityId = bottomEntityId;
		int previousStorageId = 0;
		// bottomId and topId are storage ids, not entity ids. Every storage in the stack receives
		// the same pair.
		int bottomId = entityPool[bottomEntityId].storageId;
		int topId = entityPool[topEntityId].storageId;
		Assert.Positive(bottomId);
		Assert.Positive(topId);
		do
		{
			factory.ReadObjectConn(currentEntityId, 15, out isOutput, out otherObjId, out otherSlot);
			if (isOutput && otherObjId > 0 && otherSlot == 14 && entityPool[otherObjId].storageId > 0)
			{
				int storageId = entityPool[currentEntityId].storageId;
				StorageComponent storageComponent = storagePool[storageId];
				currentEntityId = otherObjId;
				int nextStorageId = entityPool[currentEntityId].storageId;
				Assert.NotNull(storageComponent);
				if (storageComponent != null)
				{
					storageComponent.previous = previousStorageId;
					storageComponent.next = nextStorageId;
					storageComponent.bottom = bottomId;
					storageComponent.top = topId;
					storageComponent.FindConnRefs(storagePool);
				}
				// Carries the id of the storage just linked, so the next one up gets it as
				// previous.
				previousStorageId = storageId;
			}
			else
			{
				// There is no valid upward link here, so this entity is the top. It gets next = 0,
				// and the walk ends.
				int lastStorageId = entityPool[currentEntityId].storageId;
				StorageComponent lastStorage = storagePool[lastStorageId];
				Assert.NotNull(lastStorage);
				if (lastStorage != null)
				{
					lastStorage.previous = previousStorageId;
					lastStorage.next = 0;
					lastStorage.bottom = bottomId;
					lastStorage.top = topId;
					lastStorage.FindConnRefs(storagePool);
				}
				return;
			}
		}
		while (step++ <= 256);
		Assert.CannotBeReached();
	}

	/// <summary>
	/// Copies min(old, new) entries into the new pool. The recycle array is replaced with a zeroed
	/// one and not copied. Growth from NewStorageComponent happens only when the recycle stack is
	/// empty, and Import fills the stack afterwards.
	/// </summary>
	private void SetStorageCapacity(int newCapacity)
	{
		StorageComponent[] array = storagePool;
		storagePool = new StorageComponent[newCapacity];
		storageRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, storagePool, (newCapacity > storageCapacity) ? storageCapacity : newCapacity);
		}
		storageCapacity = newCapacity;
	}

	/// <summary>
	/// Reuses a recycled id if one exists, otherwise takes the cursor. Example: with capacity 64
	/// and cursor 64, newId is 64, which equals the capacity, so the pool grows to 128 before slot
	/// 64 is touched. An existing object in the slot is reused and resized. The entity's storageId
	/// is pointed back at the slot.
	/// </summary>
	public StorageComponent NewStorageComponent(int entityId, int size)
	{
		if (storageRecycleCursor > 0)
		{
			int recycledId = storageRecycle[--storageRecycleCursor];
			StorageComponent recycledStorage = (storagePool[recycledId] = storagePool[recycledId] ?? new StorageComponent(size));
			recycledStorage.entityId = entityId;
			recycledStorage.id = recycledId;
			recycledStorage.SetSize(size);
			factory.entityPool[entityId].storageId = recycledId;
			return recycledStorage;
		}
		int newId = storageCursor++;
		if (newId == storageCapacity)
		{
			SetStorageCapacity(storageCapacity * 2);
		}
		StorageComponent newStorage = (storagePool[newId] = storagePool[newId] ?? new StorageComponent(size));
		newStorage.entityId = entityId;
		newStorage.id = newId;
		newStorage.SetSize(size);
		factory.entityPool[entityId].storageId = newId;
		return newStorage;
	}

	public void RemoveStorageComponent(int id)
	{
		// A live-id check keeps a second removal from pushing the same id onto the recycle stack
		// twice. The emptied object stays in the pool for reuse.
		if (storagePool[id] != null && storagePool[id].id != 0)
		{
			storagePool[id].entityId = 0;
			storagePool[id].id = 0;
			storagePool[id].SetEmpty();
			storageRecycle[storageRecycleCursor++] = id;
		}
	}

	private void SetTankCapacity(int newCapacity)
	{
		TankComponent[] array = tankPool;
		tankPool = new TankComponent[newCapacity];
		tankRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, tankPool, (newCapacity > tankCapacity) ? tankCapacity : newCapacity);
		}
		tankCapacity = newCapacity;
	}

	/// <summary>
	/// Uses the same id scheme as storages, and every field listed is reset. isBottom starts true
	/// and is cleared only when SetTankNextTarget points another tank at this one.
	/// </summary>
	public int NewTankComponent(int entityId, int fCount)
	{
		int tankId;
		if (tankRecycleCursor > 0)
		{
			int[] array = tankRecycle;
			int recycleIndex = --tankRecycleCursor;
			tankId = array[recycleIndex];
		}
		else
		{
			tankId = tankCursor++;
			if (tankId == tankCapacity)
			{
				SetTankCapacity(tankCapacity * 2);
			}
		}
		tankPool[tankId].id = tankId;
		tankPool[tankId].entityId = entityId;
		tankPool[tankId].belt0 = 0;
		tankPool[tankId].belt1 = 0;
		tankPool[tankId].belt2 = 0;
		tankPool[tankId].belt3 = 0;
		tankPool[tankId].isOutput0 = false;
		tankPool[tankId].isOutput1 = false;
		tankPool[tankId].isOutput2 = false;
		tankPool[tankId].isOutput3 = false;
		tankPool[tankId].fluidCapacity = fCount;
		tankPool[tankId].fluidCount = 0;
		tankPool[tankId].fluidId = 0;
		tankPool[tankId].outputSwitch = true;
		tankPool[tankId].inputSwitch = true;
		tankPool[tankId].isBottom = true;
		factory.entityPool[entityId].tankId = tankId;
		return tankId;
	}

	public void RemoveTankComponent(int id)
	{
		// Setting id to 0 marks the slot dead, and this guard keeps the id from being recycled
		// twice.
		if (tankPool[id].id != 0)
		{
			tankPool[id].id = 0;
			tankPool[id].entityId = 0;
			tankPool[id].SetEmpty();
			tankRecycle[tankRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Storage signs and animation update only when isActive is set and time is a multiple of 10.
	/// Tanks tick on every call.
	/// </summary>
	public void GameTick(long time, bool isActive)
	{
		AnimData[] entityAnimPool = factory.entityAnimPool;
		SignData[] entitySignPool = factory.entitySignPool;
		if (isActive && time % 10 == 0L)
		{
			for (int i = 1; i < storageCursor; i++)
			{
				StorageComponent storageComponent = storagePool[i];
				if (storageComponent != null && storageComponent.id == i)
				{
					storageComponent.SetSkimSign(entitySignPool);
					// States 0 and 1 stay within that pair, and states 2 and 3 stay within theirs.
					// A searchStart of -1 picks the lower value of the pair. For example, state 3
					// becomes 2.
					if (entityAnimPool[storageComponent.entityId].state < 2)
					{
						entityAnimPool[storageComponent.entityId].state = (uint)((storageComponent.searchStart == -1) ? 0 : 1);
					}
					else
					{
						entityAnimPool[storageComponent.entityId].state = (uint)((storageComponent.searchStart != -1) ? 3 : 2);
					}
				}
			}
		}
		for (int j = 1; j < tankCursor; j++)
		{
			if (tankPool[j].id == j)
			{
				int entityId = tankPool[j].entityId;
				tankPool[j].GameTick(factory);
				tankPool[j].TickOutput(factory);
				// An emptied tank reports no fluid type.
				if (tankPool[j].fluidCount == 0)
				{
					tankPool[j].fluidId = 0;
				}
				// This guard avoids dividing by zero. The animation time is the fill fraction, for
				// example 500 of 1000 gives 0.5.
				if (tankPool[j].fluidCapacity != 0)
				{
					entityAnimPool[entityId].time = (float)tankPool[j].fluidCount / (float)tankPool[j].fluidCapacity;
				}
				entityAnimPool[entityId].state = (uint)((tankPool[j].fluidCount > 0) ? 1 : 0);
				entityAnimPool[entityId].power = tankPool[j].fluidId;
			}
		}
	}

	public StorageComponent GetStorageComponent(int id)
	{
		// Returns only live components with ids from 1 to cursor-1. Any other id gives null.
		if (id <= 0 || id >= storageCursor)
		{
			return null;
		}
		StorageComponent storageComponent = storagePool[id];
		if (storageComponent != null && storageComponent.id == id)
		{
			return storageComponent;
		}
		return null;
	}

	/// <summary>
	/// Each nonempty grid is cleared after the transfer call, whatever count that call returns. The
	/// item pop-up appears only when the count is positive.
	/// </summary>
	public void TakeBackItems_Storage(Player player, int storageId)
	{
		if (storageId == 0 || player == null)
		{
			return;
		}
		StorageComponent storageComponent = GetStorageComponent(storageId);
		if (storageComponent != null && storageComponent.id == storageId)
		{
			for (int i = 0; i < storageComponent.size; i++)
			{
				if (storageComponent.grids[i].count > 0 && storageComponent.grids[i].itemId > 0)
				{
					int addedCount = player.TryAddItemToPackage(storageComponent.grids[i].itemId, storageComponent.grids[i].count, storageComponent.grids[i].inc, true, storageComponent.entityId, false);
					if (addedCount > 0)
					{
						UIItemup.Up(storageComponent.grids[i].itemId, addedCount);
					}
					storageComponent.grids[i].count = 0;
					storageComponent.grids[i].itemId = 0;
				}
			}
		}
	}

	public void TakeBackItems_Tank(Player player, int tankId)
	{
		if (tankId == 0 || player == null)
		{
			return;
		}
		TankComponent tankComponent = tankPool[tankId];
		if (tankComponent.id == tankId)
		{
			if (tankComponent.fluidId > 0 && tankComponent.fluidCount > 0)
			{
				int addedCount = player.TryAddItemToPackage(tankComponent.fluidId, tankComponent.fluidCount, tankComponent.fluidInc, true, tankComponent.entityId, false);
				UIItemup.Up(tankComponent.fluidId, addedCount);
			}
			tankPool[tankId].fluidId = 0;
			tankPool[tankId].fluidCount = 0;
		}
	}

	/// <summary>
	/// Copies both grid arrays into new components and adds each stack into the package copy. It
	/// returns false at the first stack that doesn't fully fit.
	/// </summary>
	public bool TryTakeBackItems_Storage(StorageComponent package, int storageId)
	{
		if (storageId == 0 || package == null)
		{
			return false;
		}
		StorageComponent storageComponent = GetStorageComponent(storageId);
		if (storageComponent == null || storageComponent.id != storageId)
		{
			return false;
		}
		StorageComponent packageCopy = new StorageComponent(package.size);
		StorageComponent storageCopy = new StorageComponent(storageComponent.size);
		Array.Copy(package.grids, packageCopy.grids, package.size);
		Array.Copy(storageComponent.grids, storageCopy.grids, storageComponent.size);
		for (int i = 0; i < storageCopy.size; i++)
		{
			if (storageCopy.grids[i].count > 0 && storageCopy.grids[i].itemId > 0)
			{
				int count = storageCopy.grids[i].count;
				if (packageCopy.AddItemStacked(storageCopy.grids[i].itemId, count, storageCopy.grids[i].inc, out var _) < count)
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool TryTakeBackItems_Tank(StorageComponent package, int tankId)
	{
		if (tankId == 0 || package == null)
		{
			return false;
		}
		TankComponent tankComponent = tankPool[tankId];
		if (tankComponent.id == 0 || tankComponent.id != tankId)
		{
			return false;
		}
		// An empty tank has nothing to move, so it counts as fitting.
		if (tankComponent.fluidId == 0 || tankComponent.fluidCount == 0)
		{
			return true;
		}
		StorageComponent storageComponent = new StorageComponent(package.size);
		Array.Copy(package.grids, storageComponent.grids, package.size);
		int count = storageComponent.AddItemStacked(tankComponent.fluidId, tankComponent.fluidCount, tankComponent.fluidInc, out var _);
		return count == tankComponent.fluidCount;
	}

	/// <summary>
	/// Each grid rolls on its own, and a grid drops when dropRate is at least the roll. With
	/// dropRate 0.3, roughly three grids in ten drop. Dropped grids are cleared.
	/// </summary>
	public void ThrowItems_Storage(int storageId, float dropRate)
	{
		if (storageId == 0)
		{
			return;
		}
		StorageComponent storageComponent = GetStorageComponent(storageId);
		if (storageComponent == null || storageComponent.id != storageId)
		{
			return;
		}
		TrashSystem trashSystem = GameMain.data.trashSystem;
		for (int i = 0; i < storageComponent.size; i++)
		{
			float roll = UnityEngine.Random.Range(0f, 1f);
			ref StorageComponent.GRID reference = ref storageComponent.grids[i];
			if (dropRate >= roll && reference.count > 0 && reference.itemId > 0)
			{
				trashSystem.AddTrashOnPlanet(reference.itemId, reference.count, reference.inc, storageComponent.entityId, planet);
				reference.count = 0;
				reference.itemId = 0;
			}
		}
	}

	public void ThrowItems_Tank(int tankId, float dropRate)
	{
		if (tankId == 0)
		{
			return;
		}
		TankComponent tankComponent = tankPool[tankId];
		if (tankComponent.id == tankId)
		{
			TrashSystem trashSystem = GameMain.data.trashSystem;
			if (tankComponent.fluidId > 0 && tankComponent.fluidCount > 0)
			{
				// Scales dropRate by a random factor from 0.8 to 1.2, capped at 1. For example,
				// 1000 fluid with dropRate 0.5 and factor 1.1 drops 550. The tank is emptied
				// whatever the amount dropped.
				float ratio = dropRate * UnityEngine.Random.Range(0.8f, 1.2f);
				if (ratio > 1f)
				{
					ratio = 1f;
				}
				trashSystem.AddTrashOnPlanet(tankComponent.fluidId, (int)((float)tankComponent.fluidCount * ratio), tankComponent.fluidInc, tankComponent.entityId, planet);
			}
			tankPool[tankId].fluidId = 0;
			tankPool[tankId].fluidCount = 0;
		}
	}

	/// <summary>
	/// An invalid or dead next id cuts the storage's upward link. A valid one relinks the whole
	/// stack through ArrangeStorageConns, starting from the next storage's entity.
	/// </summary>
	public void SetStorageNext(int storageId, int nextStorageId)
	{
		if (storageId == 0 || storagePool[storageId] == null || storagePool[storageId].id != storageId)
		{
			return;
		}
		if (nextStorageId == 0 || storagePool[nextStorageId] == null || storagePool[nextStorageId].id != nextStorageId)
		{
			storagePool[storageId].CutNext();
		}
		else
		{
			ArrangeStorageConns(storagePool[nextStorageId].entityId);
		}
	}

	/// <summary>
	/// A nonzero target sets the forward link and the target's back-link, and marks the target as
	/// not bottom. Passing 0 clears only the forward link.
	/// </summary>
	public void SetTankNextTarget(int tankId, int nextEntityId)
	{
		if (tankId != 0 && tankPool[tankId].id == tankId)
		{
			if (nextEntityId == 0)
			{
				tankPool[tankId].nextTankId = 0;
				return;
			}
			int nextTankId = factory.entityPool[nextEntityId].tankId;
			tankPool[tankId].nextTankId = nextTankId;
			tankPool[nextTankId].lastTankId = tankId;
			tankPool[nextTankId].isBottom = false;
		}
	}

	/// <summary>
	/// Only slots 0 to 3 and nonzero belts are accepted, so detaching a belt goes through
	/// DisconnectToTank.
	/// </summary>
	public void SetTankBelt(int tankId, int beltId, int slot, bool forOutput)
	{
		if (slot >= 0 && slot <= 3 && tankId != 0 && tankPool[tankId].id == tankId && beltId != 0)
		{
			tankPool[tankId].AlterBelt(slot, beltId, forOutput);
		}
	}

	/// <summary>
	/// Every slot holding the removed belt is cleared, and each is checked on its own.
	/// </summary>
	public void DisconnectToTank(int tankId, int removingBeltId)
	{
		if (tankId != 0 && tankPool[tankId].id == tankId && removingBeltId != 0)
		{
			if (tankPool[tankId].belt0 == removingBeltId)
			{
				tankPool[tankId].AlterBelt(0, 0, isOutput: false);
			}
			if (tankPool[tankId].belt1 == removingBeltId)
			{
				tankPool[tankId].AlterBelt(1, 0, isOutput: false);
			}
			if (tankPool[tankId].belt2 == removingBeltId)
			{
				tankPool[tankId].AlterBelt(2, 0, isOutput: false);
			}
			if (tankPool[tankId].belt3 == removingBeltId)
			{
				tankPool[tankId].AlterBelt(3, 0, isOutput: false);
			}
		}
	}
}
