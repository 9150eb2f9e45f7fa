using System;
using System.IO;
using UnityEngine;

public partial class PlanetFactory
{
	/// <summary>
	/// Every pool starts at id 1; id 0 means no object.
	/// </summary>
	public int entityCursor = 1;

	public int prebuildCursor = 1;

	public int craftCursor = 1;

	public int enemyCursor = 1;

	public int veinCursor = 1;

	public int vegeCursor = 1;

	public int ruinCursor = 1;

	#region capacities

	/// <summary>
	/// Grows or shrinks the arrays, keeping the first min(old, new) entries and 16 link ints per
	/// entry.
	/// </summary>
	private void SetPrebuildCapacity(int newCapacity)
	{
		PrebuildData[] old = this.prebuildPool;
		this.prebuildPool = new PrebuildData[newCapacity];
		this.prebuildRecycle = new int[newCapacity];
		int copy = (newCapacity > this.prebuildCapacity) ? this.prebuildCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.prebuildPool, copy);
		}
		int[] oldConn = this.prebuildConnPool;
		this.prebuildConnPool = new int[newCapacity * 16];
		if (oldConn != null)
		{
			Array.Copy(oldConn, this.prebuildConnPool, copy * 16);
		}
		this.prebuildCapacity = newCapacity;
	}

	private void SetCraftCapacity(int newCapacity)
	{
		CraftData[] old = this.craftPool;
		this.craftPool = new CraftData[newCapacity];
		this.craftRecycle = new int[newCapacity];
		int copy = (newCapacity > this.craftCapacity) ? this.craftCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.craftPool, copy);
		}
		AnimData[] oldAnim = this.craftAnimPool;
		this.craftAnimPool = new AnimData[newCapacity];
		if (oldAnim != null)
		{
			Array.Copy(oldAnim, this.craftAnimPool, copy);
		}
		this.craftCapacity = newCapacity;
	}

	private void SetEnemyCapacity(int newCapacity)
	{
		EnemyData[] old = this.enemyPool;
		this.enemyPool = new EnemyData[newCapacity];
		this.enemyRecycle = new int[newCapacity];
		int copy = (newCapacity > this.enemyCapacity) ? this.enemyCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.enemyPool, copy);
		}
		AnimData[] oldAnim = this.enemyAnimPool;
		this.enemyAnimPool = new AnimData[newCapacity];
		if (oldAnim != null)
		{
			Array.Copy(oldAnim, this.enemyAnimPool, copy);
		}
		this.enemyCapacity = newCapacity;
	}

	private void SetVeinCapacity(int newCapacity)
	{
		VeinData[] old = this.veinPool;
		this.veinPool = new VeinData[newCapacity];
		this.veinRecycle = new int[newCapacity];
		int copy = (newCapacity > this.veinCapacity) ? this.veinCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.veinPool, copy);
		}
		AnimData[] oldAnim = this.veinAnimPool;
		this.veinAnimPool = new AnimData[newCapacity];
		if (oldAnim != null)
		{
			Array.Copy(oldAnim, this.veinAnimPool, copy);
		}
		this.veinCapacity = newCapacity;
	}

	private void SetVegeCapacity(int newCapacity)
	{
		VegeData[] old = this.vegePool;
		this.vegePool = new VegeData[newCapacity];
		this.vegeRecycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, this.vegePool, (newCapacity > this.vegeCapacity) ? this.vegeCapacity : newCapacity);
		}
		this.vegeCapacity = newCapacity;
	}

	private void SetRuinCapacity(int newCapacity)
	{
		RuinData[] old = this.ruinPool;
		this.ruinPool = new RuinData[newCapacity];
		this.ruinRecycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, this.ruinPool, (newCapacity > this.ruinCapacity) ? this.ruinCapacity : newCapacity);
		}
		this.ruinCapacity = newCapacity;
	}

	#endregion

	#region getters

	public EntityData GetEntityData(int id)
	{
		// Ids outside 1 to cursor - 1 give an empty default.
		return (id > 0 && id < this.entityCursor) ? this.entityPool[id] : default(EntityData);
	}

	public PrebuildData GetPrebuildData(int id)
	{
		return (id > 0 && id < this.prebuildCursor) ? this.prebuildPool[id] : default(PrebuildData);
	}

	public CraftData GetCraftData(int id)
	{
		return (id > 0 && id < this.craftCursor) ? this.craftPool[id] : default(CraftData);
	}

	public EnemyData GetEnemyData(int id)
	{
		return (id > 0 && id < this.enemyCursor) ? this.enemyPool[id] : default(EnemyData);
	}

	public VeinData GetVeinData(int id)
	{
		return (id > 0 && id < this.veinCursor) ? this.veinPool[id] : default(VeinData);
	}

	public VegeData GetVegeData(int id)
	{
		return (id > 0 && id < this.vegeCursor) ? this.vegePool[id] : default(VegeData);
	}

	public RuinData GetRuinData(int id)
	{
		return (id > 0 && id < this.ruinCursor) ? this.ruinPool[id] : default(RuinData);
	}

	#endregion

	#region prebuild, craft, vein, vege, ruin pools

	public int AddPrebuildData(PrebuildData prebuild)
	{
		if (this.prebuildRecycleCursor > 0)
		{
			prebuild.id = this.prebuildRecycle[--this.prebuildRecycleCursor];
		}
		else
		{
			prebuild.id = this.prebuildCursor++;
		}
		// Ids come out in order, so reaching the capacity doubles the arrays before storing:
		// capacity 64 and id 64 give 128.
		if (prebuild.id == this.prebuildCapacity)
		{
			this.SetPrebuildCapacity(this.prebuildCapacity * 2);
		}
		this.prebuildPool[prebuild.id] = prebuild;
		// A reused id starts without links.
		Array.Clear(this.prebuildConnPool, prebuild.id * 16, 16);
		// The address goes into the stored entry, since prebuild is only a copy.
		this.prebuildPool[prebuild.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(prebuild.id, prebuild.pos, EObjectType.Prebuild);
		return prebuild.id;
	}

	public void RemovePrebuildData(int id)
	{
		// Id 0 and ids whose entry no longer holds them are ignored, so a second removal does
		// nothing.
		if (id <= 0 || this.prebuildPool[id].id != id)
		{
			return;
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.prebuildPool[id].hashAddress);
		for (int i = 0; i < 16; i++)
		{
			// Links name prebuilds by negative ids.
			this.ClearObjectConn(-id, i);
		}
		this.prebuildPool[id].SetNull();
		this.prebuildRecycle[this.prebuildRecycleCursor++] = id;
	}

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
		if (craftData.id == this.craftCapacity)
		{
			this.SetCraftCapacity(this.craftCapacity * 2);
		}
		// Flying crafts are hashed with the moving objects, where the Dark Fog looks for them.
		craftData.hashAddress = (craftData.dynamic ? this.hashSystemDynamic : this.hashSystemStatic).AddObjectToBucket(craftData.id, (Vector3)craftData.pos, EObjectType.Craft);
		// Stored after hashing, so the pool's copy carries the address.
		this.craftPool[craftData.id] = craftData;
		this.craftAnimPool[craftData.id] = default(AnimData);
		return craftData.id;
	}

	/// <summary>
	/// Removal picks the hash system by the dynamic flag as adding did, so the flag must not change
	/// while the craft lives.
	/// </summary>
	public void RemoveCraftData(int id)
	{
		if (id <= 0 || this.craftPool[id].id != id)
		{
			return;
		}
		(this.craftPool[id].dynamic ? this.hashSystemDynamic : this.hashSystemStatic).RemoveObjectFromBucket(this.craftPool[id].hashAddress);
		this.craftPool[id].SetEmpty();
		this.craftAnimPool[id] = default(AnimData);
		this.craftRecycle[this.craftRecycleCursor++] = id;
	}

	public int AddVeinData(VeinData newVeinData)
	{
		if (this.veinRecycleCursor > 0)
		{
			newVeinData.id = this.veinRecycle[--this.veinRecycleCursor];
		}
		else
		{
			newVeinData.id = this.veinCursor++;
		}
		if (newVeinData.id == this.veinCapacity)
		{
			this.SetVeinCapacity(this.veinCapacity * 2);
		}
		this.veinPool[newVeinData.id] = newVeinData;
		this.veinAnimPool[newVeinData.id] = default(AnimData);
		this.veinPool[newVeinData.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(newVeinData.id, newVeinData.pos, EObjectType.Vein);
		return newVeinData.id;
	}

	public void RemoveVeinData(int id)
	{
		if (id <= 0 || this.veinPool[id].id != id)
		{
			return;
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.veinPool[id].hashAddress);
		// default sets id to 0, so later calls with this id are turned away.
		this.veinPool[id] = default(VeinData);
		this.veinAnimPool[id] = default(AnimData);
		this.veinRecycle[this.veinRecycleCursor++] = id;
	}

	public int AddVegeData(VegeData newVegeData)
	{
		if (this.vegeRecycleCursor > 0)
		{
			newVegeData.id = this.vegeRecycle[--this.vegeRecycleCursor];
		}
		else
		{
			newVegeData.id = this.vegeCursor++;
		}
		if (newVegeData.id == this.vegeCapacity)
		{
			this.SetVegeCapacity(this.vegeCapacity * 2);
		}
		this.vegePool[newVegeData.id] = newVegeData;
		this.vegePool[newVegeData.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(newVegeData.id, newVegeData.pos, EObjectType.Vegetable);
		return newVegeData.id;
	}

	public void RemoveVegeData(int id)
	{
		if (id <= 0 || this.vegePool[id].id != id)
		{
			return;
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.vegePool[id].hashAddress);
		this.vegePool[id] = default(VegeData);
		this.vegeRecycle[this.vegeRecycleCursor++] = id;
	}

	/// <summary>
	/// Removes a vege with its model and colliders, if it has any on display.
	/// </summary>
	public void RemoveVegeWithComponents(int id)
	{
		if (id <= 0 || id >= this.vegeCursor || this.vegePool[id].id != id)
		{
			return;
		}
		if (this.vegePool[id].modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(this.vegePool[id].modelIndex, this.vegePool[id].modelId);
		}
		if (this.vegePool[id].colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(this.vegePool[id].colliderId);
		}
		this.RemoveVegeData(id);
	}

	/// <summary>
	/// Removes a vein with its model, colliders and miner display, if it has any on display.
	/// </summary>
	public void RemoveVeinWithComponents(int id)
	{
		if (id <= 0 || id >= this.veinCursor || this.veinPool[id].id != id)
		{
			return;
		}
		if (this.veinPool[id].modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(this.veinPool[id].modelIndex, this.veinPool[id].modelId);
		}
		if (this.veinPool[id].colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(this.veinPool[id].colliderId);
		}
		this.veinPool[id].minerCount = 0;
		this.RefreshVeinMiningDisplay(id, 0, 0);
		this.RemoveVeinData(id);
	}

	public int AddRuinData(RuinData ruin)
	{
		if (this.ruinRecycleCursor > 0)
		{
			ruin.id = this.ruinRecycle[--this.ruinRecycleCursor];
		}
		else
		{
			ruin.id = this.ruinCursor++;
		}
		if (ruin.id == this.ruinCapacity)
		{
			this.SetRuinCapacity(this.ruinCapacity * 2);
		}
		this.ruinPool[ruin.id] = ruin;
		this.ruinPool[ruin.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(ruin.id, ruin.pos, EObjectType.Ruin);
		return ruin.id;
	}

	/// <summary>
	/// Removes a ruin with its model, minimap block and colliders.
	/// </summary>
	public void RemoveRuinWithComponet(int id)
	{
		if (id <= 0 || id >= this.ruinCursor || this.ruinPool[id].id != id)
		{
			return;
		}
		if (this.ruinPool[id].modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(this.ruinPool[id].modelIndex, this.ruinPool[id].modelId);
		}
		if (this.ruinPool[id].mmblockId != 0)
		{
			this.blockContainer.RemoveMiniBlock(this.ruinPool[id].mmblockId);
		}
		if (this.ruinPool[id].colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(this.ruinPool[id].colliderId);
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.ruinPool[id].hashAddress);
		this.ruinPool[id].SetEmpty();
		this.ruinRecycle[this.ruinRecycleCursor++] = id;
	}

	/// <summary>
	/// Counts down every ruin's life time and removes the ruins whose time has run out.
	/// </summary>
	public void RuinDataGameTick(long time)
	{
		for (int i = 1; i < this.ruinCursor; i++)
		{
			if (this.ruinPool[i].id == i && !this.ruinPool[i].UpdateLifeTime())
			{
				this.RemoveRuinWithComponet(i);
			}
		}
	}

	#endregion

	#region veins

	private void InitVeinHashAddress()
	{
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i)
			{
				this.veinPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.veinPool[i].pos, EObjectType.Vein);
			}
		}
	}

	private void InitVegeHashAddress()
	{
		for (int i = 1; i < this.vegeCursor; i++)
		{
			if (this.vegePool[i].id == i)
			{
				this.vegePool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.vegePool[i].pos, EObjectType.Vegetable);
			}
		}
	}

	/// <summary>
	/// Sizes the group table to the largest group index of the veins, then sums every group.
	/// </summary>
	private void InitVeinGroups(PlanetData _planet)
	{
		int max = 0;
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i && this.veinPool[i].groupIndex > max)
			{
				max = this.veinPool[i].groupIndex;
			}
		}
		// One past the largest index, so group indices are used directly; entry 0 stays unused.
		this.veinGroups = new VeinGroup[max + 1];
		this.RecalculateAllVeinGroups();
	}

	public void RecalculateAllVeinGroups()
	{
		for (int i = 0; i < this.veinGroups.Length; i++)
		{
			this.veinGroups[i].SetNull();
		}
		for (int j = 1; j < this.veinCursor; j++)
		{
			// Veins whose group lies outside the table are not summed.
			if (this.veinPool[j].id == j && this.veinPool[j].groupIndex > 0 && this.veinPool[j].groupIndex < this.veinGroups.Length)
			{
				this.AddVeinToGroup(ref this.veinPool[j]);
			}
		}
		this.FinishVeinGroups(0, this.veinGroups.Length);
		this.onVeinGroupsRecalculated?.Invoke();
	}

	public void RecalculateVeinGroup(int groupIndex)
	{
		if (groupIndex <= 0 || groupIndex >= this.veinGroups.Length)
		{
			return;
		}
		this.veinGroups[groupIndex].SetNull();
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i && this.veinPool[i].groupIndex == groupIndex)
			{
				this.AddVeinToGroup(ref this.veinPool[i]);
			}
		}
		this.FinishVeinGroups(groupIndex, groupIndex + 1);
		this.onVeinGroupsRecalculated?.Invoke();
	}

	private void AddVeinToGroup(ref VeinData vein)
	{
		ref VeinGroup group = ref this.veinGroups[vein.groupIndex];
		// The group takes the type of the last vein added.
		group.type = vein.type;
		group.count++;
		group.amount += vein.amount;
		group.pos += vein.pos;
	}

	/// <summary>
	/// The summed positions become the group's direction on the unit sphere.
	/// </summary>
	private void FinishVeinGroups(int begin, int end)
	{
		for (int i = begin; i < end; i++)
		{
			// An empty group keeps a zero position.
			if (this.veinGroups[i].count > 0)
			{
				this.veinGroups[i].pos = this.veinGroups[i].pos.normalized;
			}
		}
	}

	/// <summary>
	/// Joins a new vein to the group of a nearby vein of its type, or opens a new group.
	/// </summary>
	public void AssignGroupIndexForNewVein(ref VeinData newVeinData)
	{
		// 25 is 5 squared: only veins of the same type within 5 units share their group.
		float best = 25f;
		int groupIndex = 0;
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i && this.veinPool[i].type == newVeinData.type && this.veinPool[i].groupIndex > 0)
			{
				float sqr = (this.veinPool[i].pos - newVeinData.pos).sqrMagnitude;
				if (sqr < best)
				{
					best = sqr;
					groupIndex = this.veinPool[i].groupIndex;
				}
			}
		}
		if (groupIndex == 0)
		{
			// A table of length 4 gives group 4 and grows to 5; an empty table gives group 1. The
			// group's totals are summed only when groups are recalculated.
			groupIndex = Math.Max(this.veinGroups.Length, 1);
			VeinGroup[] old = this.veinGroups;
			this.veinGroups = new VeinGroup[groupIndex + 1];
			Array.Copy(old, this.veinGroups, old.Length);
		}
		newVeinData.groupIndex = (short)groupIndex;
	}

	public void NotifyVeinExhausted()
	{
		GameMain.gameScenario?.NotifyOnVeinExhausted();
	}

	/// <summary>
	/// Records a miner entity joining (add) or leaving (remove) a vein in its four miner slots, then
	/// rebuilds the base and circle models stacked above the vein at 0.1, 0.4, 0.6, 0.8 and 1.0.
	/// </summary>
	public void RefreshVeinMiningDisplay(int veinId, int addMinerId, int removeMinerId)
	{
		if (veinId <= 0 || veinId >= this.veinCursor)
		{
			return;
		}
		ref VeinData vein = ref this.veinPool[veinId];
		int[] miners = new int[] { vein.minerId0, vein.minerId1, vein.minerId2, vein.minerId3 };
		int count = 0;
		int[] kept = new int[4];
		for (int i = 0; i < 4; i++)
		{
			// The added id is left out here and put back below, so no miner is listed twice.
			if (miners[i] > 0 && miners[i] != removeMinerId && miners[i] != addMinerId)
			{
				kept[count++] = miners[i];
			}
		}
		// A dead vein, or one with four miners already, takes no new miner.
		if (addMinerId > 0 && count < 4 && vein.id == veinId)
		{
			kept[count++] = addMinerId;
		}
		vein.minerId0 = kept[0];
		vein.minerId1 = kept[1];
		vein.minerId2 = kept[2];
		vein.minerId3 = kept[3];
		vein.minerCount = count;
		VeinProto veinProto = LDB.veins.Select((int)vein.type);
		// Miner ids are already updated even when no model can be drawn.
		if (veinProto == null || GameMain.gpuiManager == null)
		{
			return;
		}
		int[] circles = new int[] { vein.minerCircleModelId0, vein.minerCircleModelId1, vein.minerCircleModelId2, vein.minerCircleModelId3 };
		// All old models go first; new ones are made only on a loaded factory.
		if (vein.minerBaseModelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(veinProto.MinerBaseModelIndex, vein.minerBaseModelId);
		}
		for (int i = 0; i < 4; i++)
		{
			if (circles[i] != 0)
			{
				GameMain.gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, circles[i]);
				circles[i] = 0;
			}
		}
		vein.minerBaseModelId = 0;
		if (count > 0 && this.planet.factoryLoaded)
		{
			float mag = vein.pos.magnitude;
			Vector3 up = vein.pos / mag;
			Quaternion rot = Quaternion.FromToRotation(Vector3.up, up);
			float[] heights = new float[] { 0.4f, 0.6f, 0.8f, 1f };
			// The base is tied to the first miner's id.
			vein.minerBaseModelId = GameMain.gpuiManager.AddModel(veinProto.MinerBaseModelIndex, kept[0], up * (mag + 0.1f), rot, true);
			for (int i = 0; i < count; i++)
			{
				circles[i] = GameMain.gpuiManager.AddModel(veinProto.MinerCircleModelIndex, kept[i], up * (mag + heights[i]), rot, true);
			}
		}
		vein.minerCircleModelId0 = circles[0];
		vein.minerCircleModelId1 = circles[1];
		vein.minerCircleModelId2 = circles[2];
		vein.minerCircleModelId3 = circles[3];
	}

	#endregion

	#region connections

	/// <summary>
	/// A slot's int packs the other end: bit 29 the direction, bit 28 a prebuild, bits 24-27 the other
	/// slot and the low 24 bits the other object's id. 0 is an empty slot.
	/// </summary>
	private static int PackConn(bool isOutput, int otherObjId, int otherSlot)
	{
		// A link to object 0 is no link and packs to 0, the empty slot.
		if (otherObjId == 0)
		{
			return 0;
		}
		// isOutput, other -7 and slot 3 give 0x20000000 | 0x10000000 | 0x03000000 | 7 =
		// 0x33000007. Ids must fit in 24 bits and slots in 0 to 15; higher bits are cut off.
		return (isOutput ? 0x20000000 : 0) | ((otherObjId < 0) ? 0x10000000 : 0) | ((otherSlot & 15) << 24) | ((otherObjId < 0 ? -otherObjId : otherObjId) & 0xFFFFFF);
	}

	private int[] ConnPool(int objId, out int index)
	{
		if (objId > 0)
		{
			// Each object owns 16 slots from id * 16; entities have positive ids, prebuilds
			// negative ones. objId 0 would land on prebuild slots 0 to 15, so callers test for it
			// first.
			index = objId * 16;
			return this.entityConnPool;
		}
		index = -objId * 16;
		return this.prebuildConnPool;
	}

	public void ReadObjectConn(int objId, int slot, out bool isOutput, out int otherObjId, out int otherSlot)
	{
		isOutput = false;
		otherObjId = 0;
		otherSlot = 0;
		if (objId == 0)
		{
			return;
		}
		int[] pool = this.ConnPool(objId, out int index);
		int v = pool[index + slot];
		if (v == 0)
		{
			return;
		}
		isOutput = (v & 0x20000000) != 0;
		otherObjId = v & 0xFFFFFF;
		if ((v & 0x10000000) != 0)
		{
			otherObjId = -otherObjId;
		}
		otherSlot = (v >> 24) & 15;
	}

	/// <summary>
	/// Links both ends. An other slot of -1 takes the first free slot of the other object from 4 on.
	/// </summary>
	public void WriteObjectConn(int objId, int slot, bool isOutput, int otherObjId, int otherSlot)
	{
		if (objId == 0)
		{
			return;
		}
		// The search stops at 12, so if slots 4 to 11 are all taken, slot 12 is used.
		if (otherSlot == -1 && otherObjId != 0)
		{
			int[] otherPool = this.ConnPool(otherObjId, out int otherIndex);
			otherSlot = 4;
			while (otherSlot < 12 && otherPool[otherIndex + otherSlot] != 0)
			{
				otherSlot++;
			}
		}
		// Both slots are cleared first, so what they linked to before no longer points back here.
		this.ClearObjectConn(objId, slot);
		int[] pool = this.ConnPool(objId, out int index);
		pool[index + slot] = PackConn(isOutput, otherObjId, otherSlot);
		if (otherObjId != 0)
		{
			this.ClearObjectConn(otherObjId, otherSlot);
			int[] pool2 = this.ConnPool(otherObjId, out int index2);
			pool2[index2 + otherSlot] = PackConn(!isOutput, objId, slot);
		}
	}

	/// <summary>
	/// Empties a slot and the slot at its other end.
	/// </summary>
	public void ClearObjectConn(int objId, int slot)
	{
		if (objId == 0)
		{
			return;
		}
		this.ReadObjectConn(objId, slot, out bool _, out int otherObjId, out int otherSlot);
		int[] pool = this.ConnPool(objId, out int index);
		pool[index + slot] = 0;
		if (otherObjId != 0)
		{
			this.ReadObjectConn(otherObjId, otherSlot, out bool _, out int backId, out int backSlot);
			// The far slot is emptied only while it still points back to this slot; one already
			// linked elsewhere keeps its link.
			if (backId == objId && backSlot == slot)
			{
				int[] pool2 = this.ConnPool(otherObjId, out int index2);
				pool2[index2 + otherSlot] = 0;
			}
		}
	}

	/// <summary>
	/// Writes back the other end of every link of an object that its partner lost.
	/// </summary>
	public void EnsureObjectConn(int objId)
	{
		for (int i = 0; i < 16; i++)
		{
			this.ReadObjectConn(objId, i, out bool isOutput, out int otherObjId, out int otherSlot);
			if (otherObjId != 0)
			{
				this.ReadObjectConn(otherObjId, otherSlot, out bool _, out int backId, out int backSlot);
				// This object's side is taken as right; the partner's slot is overwritten even if
				// it held another link.
				if (backId != objId || backSlot != i)
				{
					int[] pool2 = this.ConnPool(otherObjId, out int index2);
					pool2[index2 + otherSlot] = PackConn(!isOutput, objId, i);
				}
			}
		}
	}

	/// <summary>
	/// Moves the links of a prebuild that became an entity over to the entity, at both ends.
	/// </summary>
	private void HandleObjectConnChangeWhenBuild(int oldId, int newId)
	{
		for (int i = 0; i < 16; i++)
		{
			this.ReadObjectConn(oldId, i, out bool isOutput, out int otherObjId, out int otherSlot);
			int[] pool = this.ConnPool(oldId, out int index);
			// Zeroed directly, not through ClearObjectConn, which would also empty the partner's
			// slot before it is repointed.
			pool[index + i] = 0;
			int[] pool1 = this.ConnPool(newId, out int index1);
			// Slot numbers carry over unchanged; only the id at each end changes.
			pool1[index1 + i] = PackConn(isOutput, otherObjId, otherSlot);
			if (otherObjId != 0)
			{
				int[] pool2 = this.ConnPool(otherObjId, out int index2);
				pool2[index2 + otherSlot] = PackConn(!isOutput, newId, i);
			}
		}
	}

	#endregion

	#region events

	public event Action<int> onBuild;

	public event Action<int> beforeDismantle;

	public event Action<int> beforeKill;

	public event Action onVeinGroupsRecalculated;

	#endregion

	#region prebuild display

	public int AddPrebuildDataWithComponents(PrebuildData prebuild)
	{
		// Set before the add, since the pool keeps a copy.
		prebuild.hash.InitHashBits(prebuild.pos.x, prebuild.pos.y, prebuild.pos.z);
		int id = this.AddPrebuildData(prebuild);
		// Otherwise no model or colliders are made here.
		if (this.planet.factoryLoaded || this.planet.factingCompletedStage >= 4)
		{
			this.CreatePrebuildDisplayComponents(id);
		}
		return id;
	}

	public void CreatePrebuildDisplayComponents(int id)
	{
		ref PrebuildData prebuild = ref this.prebuildPool[id];
		ModelProto model = LDB.models.Select(prebuild.modelIndex);
		PrefabDesc desc = (model != null) ? model.prefabDesc : null;
		if (desc == null)
		{
			return;
		}
		// Parts already made are kept, so a second call adds none.
		if (prebuild.modelId == 0)
		{
			prebuild.modelId = GameMain.gpuiManager.AddPrebuildModel(prebuild.modelIndex, id, prebuild.pos, prebuild.rot, true);
		}
		if (prebuild.colliderId == 0 && desc.colliders != null)
		{
			for (int i = 0; i < desc.colliders.Length; i++)
			{
				// Each collider is bound with the id returned for the one before; colliderId ends
				// as the last one.
				prebuild.colliderId = this.planet.physics.AddColliderData(desc.colliders[i].BindToObject(id, prebuild.colliderId, EObjectType.Prebuild, prebuild.pos, prebuild.rot));
			}
		}
	}

	private void RemovePrebuildDisplayComponents(int id)
	{
		ref PrebuildData prebuild = ref this.prebuildPool[id];
		if (prebuild.modelId != 0)
		{
			GameMain.gpuiManager.RemovePrebuildModel(prebuild.modelIndex, prebuild.modelId, true);
			prebuild.modelId = 0;
		}
		if (prebuild.colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(prebuild.colliderId);
			prebuild.colliderId = 0;
		}
	}

	/// <summary>
	/// Lays the prebuild's model again after its place or parameters changed.
	/// </summary>
	public void PostRefreshPrebuildDisplay(int prebuildId)
	{
		if (prebuildId <= 0 || this.prebuildPool[prebuildId].id != prebuildId)
		{
			return;
		}
		ref PrebuildData prebuild = ref this.prebuildPool[prebuildId];
		if (prebuild.modelId != 0)
		{
			GameMain.gpuiManager.AlterPrebuildModel(prebuild.modelIndex, prebuild.modelId, prebuildId, prebuild.pos, prebuild.rot, true, false);
		}
	}

	/// <summary>
	/// Marks the prebuild's model as the one the player points at, or not.
	/// </summary>
	public void AlterPrebuildModelState(int prebuildId, bool inspectee)
	{
		if (prebuildId <= 0 || this.prebuildPool[prebuildId].id != prebuildId)
		{
			return;
		}
		ref PrebuildData prebuild = ref this.prebuildPool[prebuildId];
		if (prebuild.modelId != 0)
		{
			GameMain.gpuiManager.AlterPrebuildModel(prebuild.modelIndex, prebuild.modelId, prebuildId, prebuild.pos, prebuild.rot, true, inspectee);
		}
	}

	public void RemovePrebuildWithComponents(int prebuildId)
	{
		if (prebuildId <= 0 || this.prebuildPool[prebuildId].id != prebuildId)
		{
			return;
		}
		if (this.prebuildPool[prebuildId].warningId > 0)
		{
			this.gameData.warningSystem.RemoveWarningData(this.prebuildPool[prebuildId].warningId);
			this.prebuildPool[prebuildId].warningId = 0;
		}
		if (this.prebuildPool[prebuildId].extraInfoId > 0)
		{
			this.ExtraInfos.Remove(this.prebuildPool[prebuildId].extraInfoId);
		}
		this.RemovePrebuildDisplayComponents(prebuildId);
		this.RemovePrebuildData(prebuildId);
	}

	/// <summary>
	/// A prebuild over which a destroyed building waits to be rebuilt.
	/// </summary>
	public bool HasDestroyedPrebuildUnder(int prebuildId)
	{
		return prebuildId > 0 && prebuildId < this.prebuildCursor && this.prebuildPool[prebuildId].id == prebuildId && this.prebuildPool[prebuildId].isDestroyed;
	}

	#endregion

	#region build, dismantle, upgrade

	/// <summary>
	/// Turns a prebuild into its building: flattens the ground under it (batched when
	/// autoRefresh is off), adds the entity with all its components, which takes over the
	/// prebuild's links, then removes the prebuild and tells the listeners.
	/// </summary>
	public void BuildFinally(Player player, int prebuildId, bool autoRefresh, bool flattenTerrain)
	{
		if (prebuildId <= 0 || prebuildId >= this.prebuildCursor || this.prebuildPool[prebuildId].id != prebuildId)
		{
			return;
		}
		// A copy, since the prebuild is removed below while its values are still in use.
		PrebuildData prebuild = this.prebuildPool[prebuildId];
		ItemProto item = LDB.items.Select(prebuild.protoId);
		if (item == null)
		{
			return;
		}
		ModelProto model = LDB.models.Select(prebuild.modelIndex);
		PrefabDesc desc = (model != null) ? model.prefabDesc : item.prefabDesc;
		// Belts, inserters and buildings with an empty build collider never flatten the ground.
		// Bounds takes the full size, hence ext * 2.
		if (flattenTerrain && desc != null && !desc.isBelt && !desc.isInserter && desc.buildCollider.ext.sqrMagnitude > 0f)
		{
			Bounds bound = new Bounds(desc.buildCollider.pos, desc.buildCollider.ext * 2f);
			if (this.planet.factoryLoaded)
			{
				this.FlattenTerrain(prebuild.pos, prebuild.rot, bound, 6f, 1f, false, false, autoRefresh, autoRefresh, default(Bounds));
			}
			else
			{
				this.FlattenTerrainOffline(prebuild.pos, prebuild.rot, bound, 6f, 1f, false, false);
			}
		}
		EntityData entity = default(EntityData);
		entity.protoId = prebuild.protoId;
		entity.modelIndex = prebuild.modelIndex;
		entity.pos = prebuild.pos;
		entity.rot = prebuild.rot;
		entity.alt = prebuild.pos.magnitude;
		// The entity is added while the prebuild still exists, so it can take over the prebuild's
		// links. Any link the prebuild still holds when it is removed below is cleared at both
		// ends.
		int entityId = this.AddEntityDataWithComponents(entity, prebuildId);
		this.RemovePrebuildWithComponents(prebuildId);
		// If no entity could be made, the prebuild is gone anyway and no build is announced.
		if (entityId == 0)
		{
			return;
		}
		// A new belt, sorter or addon links up with what already stands around it.
		if (desc != null && desc.isBelt)
		{
			this.OnBeltBuilt(entityId);
		}
		if (desc != null && desc.isInserter)
		{
			this.OnInserterBuilt(entityId);
		}
		if (desc != null && desc.addonType != EAddonType.None)
		{
			this.OnAddonBuilt(entityId);
		}
		GameMain.gameScenario?.NotifyOnBuild(this.planet.id, item.ID, entityId);
		this.onBuild?.Invoke(entityId);
	}

	/// <summary>
	/// Takes a building or prebuild away; the building's contents go back to the player first.
	/// protoId comes back as the item the object was.
	/// </summary>
	public void DismantleFinally(Player player, int objId, ref int protoId)
	{
		if (objId > 0)
		{
			if (objId >= this.entityCursor || this.entityPool[objId].id != objId)
			{
				return;
			}
			protoId = this.entityPool[objId].protoId;
			// Listeners hear of it while the entity and its contents are still whole.
			this.beforeDismantle?.Invoke(objId);
			GameMain.gameScenario?.NotifyOnDismantleEntity(this.planet.id, protoId, objId);
			if (player != null)
			{
				// Without a player nothing is given back.
				this.TakeBackItemsInEntity(player, objId, null);
			}
			this.RemoveEntityWithComponents(objId);
		}
		else if (objId < 0)
		{
			int prebuildId = -objId;
			if (prebuildId >= this.prebuildCursor || this.prebuildPool[prebuildId].id != prebuildId)
			{
				return;
			}
			protoId = this.prebuildPool[prebuildId].protoId;
			this.RemovePrebuildWithComponents(prebuildId);
		}
	}

	/// <summary>
	/// Changes a building or prebuild into another grade of the same kind (same shape, new item):
	/// the building keeps its place, links and contents and takes the new item's speeds.
	/// </summary>
	public void UpgradeFinally(Player player, int objId, ItemProto replaceProto)
	{
		if (replaceProto == null)
		{
			return;
		}
		if (objId < 0)
		{
			int prebuildId = -objId;
			if (prebuildId >= this.prebuildCursor || this.prebuildPool[prebuildId].id != prebuildId)
			{
				return;
			}
			// The display is made again from the new model, but only on a loaded factory.
			this.RemovePrebuildDisplayComponents(prebuildId);
			this.prebuildPool[prebuildId].protoId = (short)replaceProto.ID;
			this.prebuildPool[prebuildId].modelIndex = (short)replaceProto.ModelIndex;
			if (this.planet.factoryLoaded)
			{
				this.CreatePrebuildDisplayComponents(prebuildId);
			}
			return;
		}
		if (objId == 0 || objId >= this.entityCursor || this.entityPool[objId].id != objId)
		{
			return;
		}
		ref EntityData entity = ref this.entityPool[objId];
		PrefabDesc desc = replaceProto.prefabDesc;
		if (entity.modelId != 0)
		{
			// The model goes before modelIndex changes, as RemoveModel takes the index it was
			// added under.
			GameMain.gpuiManager.RemoveModel(entity.modelIndex, entity.modelId, true);
			entity.modelId = 0;
		}
		entity.protoId = (short)replaceProto.ID;
		entity.modelIndex = (short)replaceProto.ModelIndex;
		if (entity.beltId > 0)
		{
			ref BeltComponent belt = ref this.cargoTraffic.beltPool[entity.beltId];
			belt.speed = desc.beltSpeed;
			this.cargoTraffic.AlterBeltConnections(entity.beltId, belt.outputId, belt.backInputId, belt.leftInputId, belt.rightInputId);
		}
		if (entity.assemblerId > 0)
		{
			ref AssemblerComponent assembler = ref this.factorySystem.assemblerPool[entity.assemblerId];
			assembler.speed = desc.assemblerSpeed;
			assembler.speedOverride = desc.assemblerSpeed;
		}
		if (entity.labId > 0)
		{
			ref LabComponent lab = ref this.factorySystem.labPool[entity.labId];
			lab.speed = desc.labAssembleSpeed;
			lab.speedOverride = desc.labAssembleSpeed;
		}
		if (entity.inserterId > 0)
		{
			ref InserterComponent inserter = ref this.factorySystem.inserterPool[entity.inserterId];
			inserter.stt = desc.inserterSTT;
			inserter.canStack = desc.inserterCanStack;
			// Stacking inserters take the game history's stack count, others the desc's fixed
			// size.
			inserter.stackSize = desc.inserterCanStack ? GameMain.history.inserterStackCount : desc.inserterStackSize;
		}
		if (entity.powerConId > 0)
		{
			ref PowerConsumerComponent consumer = ref this.powerSystem.consumerPool[entity.powerConId];
			consumer.workEnergyPerTick = desc.workEnergyPerTick;
			consumer.idleEnergyPerTick = desc.idleEnergyPerTick;
		}
		if (entity.storageId > 0)
		{
			this.factoryStorage.storagePool[entity.storageId].SetSize(desc.storageCol * desc.storageRow);
		}
		// The station is rebuilt only when it changes between planetary and interstellar.
		if (entity.stationId > 0 && this.transport.stationPool[entity.stationId].isStellar != desc.isStellarStation)
		{
			this.UpgradeStation(player, this.transport.stationPool[entity.stationId], desc);
		}
		if (this.planet.factoryLoaded)
		{
			// On an unloaded factory the entity keeps modelId 0.
			entity.modelId = GameMain.gpuiManager.AddModel(entity.modelIndex, objId, entity.pos, entity.rot, true);
		}
	}

	/// <summary>
	/// A station turning planetary or interstellar takes what StationComponent.Init gives the new
	/// kind (slots, drone and vessel room, energy, warper room, vessel ranges) and keeps its items,
	/// settings, drones and belt slots. Going interstellar puts it on the galaxy's register. Going
	/// planetary takes it off: what is under way is called off as on dismantling, the drones come
	/// home with their loads, and the player gets back the vessels with their loads, the warpers,
	/// the items of the slot it loses and the drones it has no room for.
	/// </summary>
	private void UpgradeStation(Player player, StationComponent station, PrefabDesc desc)
	{
		int entityId = station.entityId;
		GalacticTransport galactic = this.gameData.galacticTransport;
		if (station.isStellar)
		{
			station.CancelOrders(this.transport.stationPool, galactic.stationPool);
			for (int i = 0; i < station.workDroneCount; i++)
			{
				ref DroneData drone = ref station.workDroneDatas[i];
				PlanetFactory.CallOffHomeOrder(station, drone.itemId, drone.itemCount, drone.direction);
				// A drone's load goes back into the station and reaches the player only when the
				// station takes none of it.
				if (drone.itemCount > 0 && station.AddItem(drone.itemId, drone.itemCount, drone.inc) == 0)
				{
					this.GiveBack(player, drone.itemId, drone.itemCount, drone.inc, entityId, null);
				}
			}
			// All drones are home and idle now.
			station.idleDroneCount += station.workDroneCount;
			station.workDroneCount = 0;
			for (int i = 0; i < station.workShipCount; i++)
			{
				PlanetFactory.CallOffHomeOrder(station, station.workShipDatas[i].itemId, station.workShipDatas[i].itemCount, station.workShipDatas[i].direction);
				this.GiveBack(player, station.workShipDatas[i].itemId, station.workShipDatas[i].itemCount, station.workShipDatas[i].inc, entityId, null);
			}
			// Every vessel, idle or out, goes back to the player, and so do the warpers.
			this.GiveBack(player, 5002, station.idleShipCount + station.workShipCount, 0, entityId, null);
			this.GiveBack(player, 1210, station.warperCount, 0, entityId, null);
			station.idleShipCount = 0;
			station.workShipCount = 0;
			station.warperCount = 0;
			galactic.RemoveStationComponent(station.gid);
			station.gid = 0;
		}
		// Init replaces these, so they are kept first.
		StationStore[] storage = station.storage;
		SlotData[] slots = station.slots;
		DroneData[] drones = station.workDroneDatas;
		double tripRangeDrones = station.tripRangeDrones;
		int deliveryDrones = station.deliveryDrones;
		int deliveryShips = station.deliveryShips;
		station.Init(station.id, entityId, station.pcId, station.planetId, desc);
		// Items of the slots the new kind lacks go to the player.
		for (int k = station.storage.Length; k < storage.Length; k++)
		{
			this.GiveBack(player, storage[k].itemId, storage[k].count, storage[k].inc, entityId, null);
		}
		for (int k = 0; k < storage.Length && k < station.storage.Length; k++)
		{
			station.storage[k] = storage[k];
			if (!station.isStellar)
			{
				// A planetary station's limit is capped at the desc's maximum plus the researched
				// extra, and its remote logic is set to none.
				station.storage[k].max = Math.Min(storage[k].max, desc.stationMaxItemCount + this.gameData.history.localStationExtraStorage);
				station.storage[k].remoteLogic = ELogisticStorage.None;
			}
		}
		station.slots = slots;
		Array.Copy(drones, station.workDroneDatas, station.workDroneCount);
		station.tripRangeDrones = tripRangeDrones;
		station.deliveryDrones = deliveryDrones;
		station.deliveryShips = deliveryShips;
		// Energy must not exceed the new kind's maximum.
		station.energy = Math.Min(station.energy, station.energyMax);
		station.remotePairCount = 0;
		// Drones beyond the new maximum go back to the player as item 5001.
		int spareDrones = station.idleDroneCount - desc.stationMaxDroneCount;
		if (spareDrones > 0)
		{
			this.GiveBack(player, 5001, spareDrones, 0, entityId, null);
			station.idleDroneCount -= spareDrones;
		}
		// The entity's needs entry has to be the station's current needs array.
		this.entityNeeds[entityId] = station.needs;
		if (station.isStellar)
		{
			galactic.AddStationComponent(this.planet.id, station);
			this.transport.RefreshStationTraffic();
		}
	}

	/// <summary>
	/// A drone or vessel of the station that goes to fetch, or flies home loaded, holds an order at
	/// home; it is called off when the trip is.
	/// </summary>
	private static void CallOffHomeOrder(StationComponent station, int itemId, int itemCount, float direction)
	{
		int k = station.StoreIndexOf(itemId);
		// A trip carrying -50 takes 50 off the total ordered; a trip heading home (direction below
		// 0) takes off its count.
		if (k >= 0 && (itemCount < 0 || direction < 0f))
		{
			station.storage[k].totalOrdered -= Math.Abs(itemCount);
		}
	}

	/// <summary>
	/// Gives the player back everything a building holds.
	/// </summary>
	public void TakeBackItemsInEntity(Player player, int entityId, ItemBundle takenItems)
	{
		if (entityId <= 0 || entityId >= this.entityCursor || this.entityPool[entityId].id != entityId)
		{
			return;
		}
		ref EntityData entity = ref this.entityPool[entityId];
		if (entity.storageId > 0)
		{
			this.factoryStorage.TakeBackItems_Storage(player, entity.storageId);
		}
		if (entity.tankId > 0)
		{
			this.factoryStorage.TakeBackItems_Tank(player, entity.tankId);
		}
		if (entity.inserterId > 0)
		{
			this.factorySystem.TakeBackItems_Inserter(player, entity.inserterId);
		}
		if (entity.minerId > 0)
		{
			this.factorySystem.TakeBackItems_Miner(player, entity.minerId);
		}
		if (entity.assemblerId > 0)
		{
			this.factorySystem.TakeBackItems_Assembler(player, entity.assemblerId);
		}
		if (entity.fractionatorId > 0)
		{
			this.factorySystem.TakeBackItems_Fractionator(player, entity.fractionatorId);
		}
		if (entity.ejectorId > 0)
		{
			this.factorySystem.TakeBackItems_Ejector(player, entity.ejectorId);
		}
		if (entity.siloId > 0)
		{
			this.factorySystem.TakeBackItems_Silo(player, entity.siloId);
		}
		if (entity.labId > 0)
		{
			this.factorySystem.TakeBackItems_Lab(player, entity.labId);
		}
		if (entity.powerGenId > 0)
		{
			ref PowerGeneratorComponent gen = ref this.powerSystem.genPool[entity.powerGenId];
			this.GiveBack(player, gen.fuelId, gen.fuelCount, gen.fuelInc, entityId, takenItems);
			gen.ClearFuel();
			// productCount holds fractions; only the whole part goes back and the fraction stays.
			if (gen.productId > 0 && (int)gen.productCount > 0)
			{
				this.GiveBack(player, gen.productId, (int)gen.productCount, 0, entityId, takenItems);
				gen.productCount -= (int)gen.productCount;
			}
			// One item per 3600 points: 8000 points give 2 items and keep 800. Inc points are
			// given back at the same rate and then set to 0.
			if (gen.catalystId > 0 && gen.catalystPoint >= 3600)
			{
				this.GiveBack(player, gen.catalystId, gen.catalystPoint / 3600, gen.catalystIncPoint / 3600, entityId, takenItems);
				gen.catalystPoint %= 3600;
				gen.catalystIncPoint = 0;
			}
		}
		if (entity.stationId > 0)
		{
			StationComponent station = this.transport.stationPool[entity.stationId];
			if (station != null && station.storage != null)
			{
				for (int i = 0; i < station.storage.Length; i++)
				{
					this.GiveBack(player, station.storage[i].itemId, station.storage[i].count, station.storage[i].inc, entityId, takenItems);
					station.storage[i].count = 0;
					station.storage[i].inc = 0;
				}
				// Its drones (5001), vessels (5002) and warpers, and what those out are carrying; their
				// orders are called off when the station is removed.
				this.GiveBack(player, 5001, station.idleDroneCount + station.workDroneCount, 0, entityId, takenItems);
				this.GiveBack(player, 5002, station.idleShipCount + station.workShipCount, 0, entityId, takenItems);
				this.GiveBack(player, 1210, station.warperCount, 0, entityId, takenItems);
				station.idleDroneCount = 0;
				station.idleShipCount = 0;
				station.warperCount = 0;
				for (int i = 0; i < station.workDroneCount; i++)
				{
					this.GiveBack(player, station.workDroneDatas[i].itemId, station.workDroneDatas[i].itemCount, station.workDroneDatas[i].inc, entityId, takenItems);
				}
				for (int i = 0; i < station.workShipCount; i++)
				{
					this.GiveBack(player, station.workShipDatas[i].itemId, station.workShipDatas[i].itemCount, station.workShipDatas[i].inc, entityId, takenItems);
				}
			}
		}
		if (entity.dispenserId > 0)
		{
			// The couriers (5003), what those out are carrying, and the held-up items; the orders of
			// the couriers out are called off when the dispenser is removed.
			DispenserComponent dispenser = this.transport.dispenserPool[entity.dispenserId];
			if (dispenser != null && dispenser.id == entity.dispenserId)
			{
				this.GiveBack(player, 5003, dispenser.idleCourierCount + dispenser.workCourierCount, 0, entityId, takenItems);
				dispenser.idleCourierCount = 0;
				for (int i = 0; i < dispenser.workCourierCount; i++)
				{
					this.GiveBack(player, dispenser.workCourierDatas[i].itemId, dispenser.workCourierDatas[i].itemCount, dispenser.workCourierDatas[i].inc, entityId, takenItems);
					dispenser.workCourierDatas[i].itemCount = 0;
				}
				for (int i = 0; i < dispenser.holdupItemCount; i++)
				{
					this.GiveBack(player, dispenser.holdupPackage[i].itemId, dispenser.holdupPackage[i].count, dispenser.holdupPackage[i].inc, entityId, takenItems);
				}
				dispenser.holdupItemCount = 0;
			}
		}
	}

	private void GiveBack(Player player, int itemId, int count, int inc, int entityId, ItemBundle takenItems)
	{
		// An empty item id or a count of 0 gives nothing.
		if (itemId <= 0 || count <= 0)
		{
			return;
		}
		int added = player.TryAddItemToPackage(itemId, count, inc, true, entityId, false);
		if (added > 0)
		{
			UIItemup.Up(itemId, added);
		}
		// takenItems notes the whole count even when the package took less.
		takenItems?.Alter(itemId, count);
	}

	/// <summary>
	/// Moves what the building made (and a storage's contents) into the player's package, noting
	/// each item in itemBundle; full is set when some of it did not fit.
	/// </summary>
	public void EntityFastTakeOut(int entityId, bool toPackage, out ItemBundle itemBundle, out bool full)
	{
		// The bundle is shared, so the next call clears what this one returns.
		if (this._tmp_items == null)
		{
			this._tmp_items = new ItemBundle();
		}
		this._tmp_items.Clear();
		itemBundle = this._tmp_items;
		full = false;
		if (entityId <= 0 || entityId >= this.entityCursor || this.entityPool[entityId].id != entityId)
		{
			return;
		}
		Player player = this.gameData.mainPlayer;
		ref EntityData entity = ref this.entityPool[entityId];
		if (entity.storageId > 0)
		{
			StorageComponent storage = this.factoryStorage.storagePool[entity.storageId];
			// Grids are emptied from the last one back.
			for (int i = storage.size - 1; i >= 0; i--)
			{
				ref StorageComponent.GRID grid = ref storage.grids[i];
				if (grid.count <= 0)
				{
					continue;
				}
				int itemId = grid.itemId;
				int count = grid.count;
				// Without toPackage nothing moves, and every non-empty grid sets full.
				int added = toPackage ? player.TryAddItemToPackage(itemId, count, grid.inc, false, 0, false) : 0;
				if (added > 0)
				{
					// Spray points leave in proportion: inc 30 on 10 items with 4 taken takes 12.
					int incTaken = grid.inc * added / count;
					grid.count -= added;
					grid.inc -= incTaken;
					if (grid.count == 0)
					{
						// An emptied grid goes back to its filter item.
						grid.itemId = grid.filter;
						grid.inc = 0;
					}
					this._tmp_items.Alter(itemId, added);
				}
				if (added < count)
				{
					full = true;
				}
			}
			storage.NotifyStorageChange();
		}
		if (entity.assemblerId > 0)
		{
			ref AssemblerComponent assembler = ref this.factorySystem.assemblerPool[entity.assemblerId];
			for (int i = 0; assembler.produced != null && i < assembler.produced.Length; i++)
			{
				this.TakeOutCount(player, toPackage, assembler.products[i], ref assembler.produced[i], ref full);
			}
		}
		if (entity.labId > 0)
		{
			ref LabComponent lab = ref this.factorySystem.labPool[entity.labId];
			for (int i = 0; lab.produced != null && i < lab.produced.Length; i++)
			{
				this.TakeOutCount(player, toPackage, lab.products[i], ref lab.produced[i], ref full);
			}
		}
		if (entity.fractionatorId > 0)
		{
			ref FractionatorComponent frac = ref this.factorySystem.fractionatorPool[entity.fractionatorId];
			this.TakeOutCount(player, toPackage, frac.productId, ref frac.productOutputCount, ref full);
		}
		if (entity.powerGenId > 0)
		{
			ref PowerGeneratorComponent gen = ref this.powerSystem.genPool[entity.powerGenId];
			int count = (int)gen.productCount;
			if (gen.productId > 0 && count > 0)
			{
				// productCount is no int, so a local takes the count and only what was taken is
				// subtracted.
				int left = count;
				this.TakeOutCount(player, toPackage, gen.productId, ref left, ref full);
				gen.productCount -= count - left;
			}
		}
	}

	private void TakeOutCount(Player player, bool toPackage, int itemId, ref int count, ref bool full)
	{
		// Nothing moves without toPackage; count keeps what is left.
		if (itemId <= 0 || count <= 0 || !toPackage)
		{
			return;
		}
		int added = player.TryAddItemToPackage(itemId, count, 0, false, 0, false);
		count -= added;
		if (added > 0)
		{
			this._tmp_items.Alter(itemId, added);
		}
		if (count > 0)
		{
			full = true;
		}
	}

	/// <summary>
	/// Spray points of count items from the player's hand, without taking them.
	/// </summary>
	private int _test_take_player_inhand_inc(int count)
	{
		Player player = this.gameData.mainPlayer;
		if (player.inhandItemCount <= 0)
		{
			return 0;
		}
		// 20 spray points over 10 items in hand give 8 for 4 items.
		return player.inhandItemInc * count / player.inhandItemCount;
	}

	private void _do_remove_player_inhand_item(int count)
	{
		this.gameData.mainPlayer.UseHandItems(count, out int _);
	}

	#endregion

	#region removing and killing

	/// <summary>
	/// Takes an entity off the planet: its display, every logic component, its links and data.
	/// </summary>
	public void RemoveEntityWithComponents(int entityId)
	{
		if (entityId <= 0 || entityId >= this.entityCursor || this.entityPool[entityId].id != entityId)
		{
			return;
		}
		ref EntityData entity = ref this.entityPool[entityId];
		if (entity.modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(entity.modelIndex, entity.modelId, true);
			entity.modelId = 0;
		}
		if (entity.mmblockId != 0)
		{
			this.blockContainer.RemoveMiniBlock(entity.mmblockId);
			entity.mmblockId = 0;
		}
		if (entity.colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(entity.colliderId);
			entity.colliderId = 0;
		}
		if (entity.audioId != 0)
		{
			this.planet.audio.RemoveAudioData(entity.audioId);
			entity.audioId = 0;
		}
		this.DisableEntityWarning(entityId);
		int extraInfoId = this.FindExtraInfo(EObjectType.Entity, entityId);
		if (extraInfoId > 0)
		{
			this.ExtraInfos.Remove(extraInfoId);
		}
		// Every link is cleared at both ends; only entity partners (positive ids) are told,
		// prebuilds are not.
		for (int slot = 0; slot < 16; slot++)
		{
			this.ReadObjectConn(entityId, slot, out bool _, out int otherId, out int otherSlot);
			if (otherId != 0)
			{
				this.ClearObjectConn(entityId, slot);
				if (otherId > 0)
				{
					this.ApplyEntityDisconnection(otherId, entityId, otherSlot, slot);
				}
			}
		}
		if (entity.beltId > 0)
		{
			this.cargoTraffic.RemoveBeltComponent(entity.beltId);
		}
		if (entity.splitterId > 0)
		{
			this.cargoTraffic.RemoveSplitterComponent(entity.splitterId);
		}
		if (entity.monitorId > 0)
		{
			this.cargoTraffic.RemoveMonitorComponent(entity.monitorId);
		}
		if (entity.spraycoaterId > 0)
		{
			this.cargoTraffic.RemoveSpraycoaterComponent(entity.spraycoaterId);
		}
		if (entity.pilerId > 0)
		{
			this.cargoTraffic.RemovePilerComponent(entity.pilerId);
		}
		if (entity.speakerId > 0)
		{
			this.digitalSystem.RemoveSpeakerComponent(entity.speakerId);
		}
		if (entity.storageId > 0)
		{
			this.factoryStorage.RemoveStorageComponent(entity.storageId);
		}
		if (entity.tankId > 0)
		{
			this.factoryStorage.RemoveTankComponent(entity.tankId);
		}
		if (entity.minerId > 0)
		{
			this.factorySystem.RemoveMinerComponent(entity.minerId);
		}
		if (entity.inserterId > 0)
		{
			this.factorySystem.RemoveInserterComponent(entity.inserterId);
		}
		if (entity.assemblerId > 0)
		{
			this.factorySystem.RemoveAssemblerComponent(entity.assemblerId);
		}
		if (entity.fractionatorId > 0)
		{
			this.factorySystem.RemoveFractionatorComponent(entity.fractionatorId);
		}
		if (entity.ejectorId > 0)
		{
			this.factorySystem.RemoveEjectorComponent(entity.ejectorId);
		}
		if (entity.siloId > 0)
		{
			this.factorySystem.RemoveSiloComponent(entity.siloId);
		}
		if (entity.labId > 0)
		{
			this.factorySystem.RemoveLabComponent(entity.labId);
		}
		if (entity.stationId > 0)
		{
			this.transport.RemoveStationComponent(entity.stationId);
		}
		if (entity.dispenserId > 0)
		{
			this.transport.RemoveDispenserComponent(entity.dispenserId);
		}
		if (entity.powerNodeId > 0)
		{
			this.powerSystem.RemoveNodeComponent(entity.powerNodeId);
		}
		if (entity.powerGenId > 0)
		{
			this.powerSystem.RemoveGeneratorComponent(entity.powerGenId);
		}
		if (entity.powerConId > 0)
		{
			this.powerSystem.RemoveConsumerComponent(entity.powerConId);
		}
		if (entity.powerAccId > 0)
		{
			this.powerSystem.RemoveAccumulatorComponent(entity.powerAccId);
		}
		if (entity.powerExcId > 0)
		{
			this.powerSystem.RemoveExchangerComponent(entity.powerExcId);
		}
		if (entity.constructionModuleId > 0)
		{
			this.constructionSystem.RemoveConstructionModuleComponent(entity.constructionModuleId);
		}
		if (entity.turretId > 0)
		{
			this.defenseSystem.turrets.buffer[entity.turretId].BeforeRemove(this.skillSystem);
			this.defenseSystem.turrets.Remove(entity.turretId);
		}
		if (entity.fieldGenId > 0)
		{
			this.defenseSystem.fieldGenerators.Remove(entity.fieldGenId);
		}
		if (entity.battleBaseId > 0)
		{
			this.defenseSystem.battleBases.Remove(entity.battleBaseId);
		}
		// The entity keeps no beacon id: its signal tower is found by its entity.
		BeaconComponent[] beacons = this.defenseSystem.beacons.buffer;
		for (int i = 1; i < this.defenseSystem.beacons.cursor; i++)
		{
			if (beacons[i].id == i && beacons[i].entityId == entityId)
			{
				this.defenseSystem.beacons.Remove(i);
			}
		}
		if (entity.combatModuleId > 0)
		{
			this.combatGroundSystem.combatModules.Remove(entity.combatModuleId);
		}
		if (entity.combatStatId > 0)
		{
			this.skillSystem.combatStats.Remove(entity.combatStatId);
		}
		// The data is wiped last, after every component that reads it is gone.
		this.hashSystemStatic.RemoveObjectFromBucket(entity.hashAddress);
		this.entityPool[entityId] = default(EntityData);
		this.entityAnimPool[entityId] = default(AnimData);
		this.entitySignPool[entityId].SetEmpty();
		this.entityMutexs[entityId] = null;
		this.entityNeeds[entityId] = null;
		// Cleared again, so a reused id starts with no links.
		Array.Clear(this.entityConnPool, entityId * 16, 16);
		// The id is handed out again by the next add.
		this.entityRecycle[this.entityRecycleCursor++] = entityId;
	}

	/// <summary>
	/// A building destroyed in combat: its contents may drop as trash, it leaves a ruin where its
	/// model has one, and it goes away.
	/// </summary>
	public void KillEntityFinally(Player player, int entityId, ref CombatStat combatStat)
	{
		if (entityId <= 0 || entityId >= this.entityCursor || this.entityPool[entityId].id != entityId)
		{
			return;
		}
		// Listeners hear of the kill before any contents are thrown.
		this.beforeKill?.Invoke(entityId);
		ref EntityData entity = ref this.entityPool[entityId];
		if (entity.storageId > 0)
		{
			this.factoryStorage.ThrowItems_Storage(entity.storageId, 0.5f);
		}
		if (entity.tankId > 0)
		{
			this.factoryStorage.ThrowItems_Tank(entity.tankId, 0.5f);
		}
		if (entity.assemblerId > 0)
		{
			this.factorySystem.ThrowItems_Assembler(entity.assemblerId, 0.5f);
		}
		if (entity.labId > 0)
		{
			this.factorySystem.ThrowItems_Lab(entity.labId, 0.5f);
		}
		// The ruin takes the model's RuinId as its model index and is placed before the entity's
		// data is wiped.
		ModelProto model = LDB.models.Select(entity.modelIndex);
		if (model != null && model.RuinId > 0)
		{
			RuinData ruin = default(RuinData);
			ruin.modelIndex = (short)model.RuinId;
			ruin.pos = entity.pos;
			ruin.rot = entity.rot;
			ruin.lifeTime = -1;
			int ruinId = this.AddRuinData(ruin);
			if (this.planet.factoryLoaded)
			{
				this.ruinPool[ruinId].modelId = GameMain.gpuiManager.AddModel(model.RuinId, ruinId, entity.pos, entity.rot, true);
			}
		}
		this.RemoveEntityWithComponents(entityId);
	}

	public void KillVegeFinally(int vegeId, int killerId)
	{
		if (vegeId > 0 && vegeId < this.vegeCursor && this.vegePool[vegeId].id == vegeId)
		{
			GameMain.gameScenario?.NotifyOnVegetableRemoved(this.vegePool[vegeId].protoId);
			this.RemoveVegeWithComponents(vegeId);
		}
	}

	public void KillVeinFinally(int veinId, int killerId)
	{
		if (veinId > 0 && veinId < this.veinCursor && this.veinPool[veinId].id == veinId)
		{
			// Read before the removal wipes the vein.
			int groupIndex = this.veinPool[veinId].groupIndex;
			this.RemoveVeinWithComponents(veinId);
			this.RecalculateVeinGroup(groupIndex);
		}
	}

	#endregion

	#region crafts and enemies

	/// <summary>
	/// A construction drone of the given module, drawn with the given model (FactoryModel.kConstructionDroneModelIndex);
	/// it is no item.
	/// </summary>
	public int CreateCraftFinally(int modelIndex, int ownerId, Vector3 pos, Quaternion rot, Vector3 vel)
	{
		CraftData craft = default(CraftData);
		craft.modelIndex = (short)modelIndex;
		craft.astroId = this.planet.astroId;
		craft.owner = (short)ownerId;
		// Always dynamic, so the craft is hashed with the moving objects.
		craft.dynamic = true;
		craft.pos = pos;
		craft.rot = rot;
		craft.vel = vel;
		int id = this.AddCraftData(ref craft);
		ref DroneComponent drone = ref this.constructionSystem.drones.Add();
		drone.craftId = id;
		drone.owner = ownerId;
		// The craft and its drone point at each other.
		this.craftPool[id].droneId = drone.id;
		if (this.planet.factoryLoaded)
		{
			this.CreateCraftDisplayComponents(id);
		}
		return id;
	}

	/// <summary>
	/// A fleet (prototype Fleet) or a unit of one; owner is the craft or module it belongs to.
	/// </summary>
	public int CreateCraftFinally(int protoId, int ownerId, int port, EPrototype prototype, Vector3 pos, Quaternion rot, Vector3 vel)
	{
		int id = this.NewCraft(protoId, ownerId, port, prototype, pos, rot, vel);
		if (id == 0)
		{
			return 0;
		}
		// The model is set by NewCraft, so the desc is looked up after it.
		PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[this.craftPool[id].modelIndex];
		if (prototype == EPrototype.Fleet)
		{
			ref FleetComponent fleet = ref this.combatGroundSystem.fleets.Add();
			fleet.craftId = id;
			fleet.owner = ownerId;
			// Its owner launches it against an enemy it has found.
			fleet.dispatch = true;
			this.craftPool[id].fleetId = fleet.id;
		}
		else if (pdesc != null && pdesc.isCraftUnit)
		{
			ref UnitComponent unit = ref this.combatGroundSystem.units.Add();
			unit.craftId = id;
			this.craftPool[id].unitId = unit.id;
		}
		if (this.planet.factoryLoaded)
		{
			this.CreateCraftDisplayComponents(id);
		}
		return id;
	}

	private int NewCraft(int protoId, int ownerId, int port, EPrototype prototype, Vector3 pos, Quaternion rot, Vector3 vel)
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
		craft.astroId = this.planet.astroId;
		craft.owner = (short)ownerId;
		craft.port = (short)port;
		craft.prototype = prototype;
		craft.dynamic = true;
		craft.pos = pos;
		craft.rot = rot;
		craft.vel = vel;
		return this.AddCraftData(ref craft);
	}

	public void CreateCraftDisplayComponents(int craftId)
	{
		ref CraftData craft = ref this.craftPool[craftId];
		PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[craft.modelIndex];
		if (pdesc == null)
		{
			return;
		}
		if (craft.modelId == 0)
		{
			craft.modelId = GameMain.gpuiManager.AddModel(craft.modelIndex, craftId, (Vector3)craft.pos, craft.rot, true);
		}
		if (pdesc.colliders != null && craft.colliderId == 0)
		{
			for (int i = 0; i < pdesc.colliders.Length; i++)
			{
				craft.colliderId = this.planet.physics.AddColliderData(pdesc.colliders[i].BindToObject(craftId, craft.colliderId, EObjectType.Craft, (Vector3)craft.pos, craft.rot));
			}
		}
		if (craft.audioId == 0 && pdesc.hasAudio)
		{
			craft.audioId = this.planet.audio.AddAudioData(craftId, EObjectType.Craft, (Vector3)craft.pos, pdesc);
		}
	}

	public void RemoveCraftWithComponents(int craftId)
	{
		if (craftId <= 0 || craftId >= this.craftCursor || this.craftPool[craftId].id != craftId)
		{
			return;
		}
		ref CraftData craft = ref this.craftPool[craftId];
		if (craft.modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(craft.modelIndex, craft.modelId, true);
		}
		if (craft.colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(craft.colliderId);
		}
		if (craft.audioId != 0)
		{
			this.planet.audio.RemoveAudioData(craft.audioId);
		}
		if (craft.droneId != 0)
		{
			this.constructionSystem.drones.Remove(craft.droneId);
		}
		if (craft.fleetId != 0)
		{
			this.combatGroundSystem.fleets.Remove(craft.fleetId);
		}
		if (craft.unitId != 0)
		{
			this.combatGroundSystem.units.Remove(craft.unitId);
		}
		if (craft.combatStatId != 0)
		{
			this.skillSystem.combatStats.Remove(craft.combatStatId);
		}
		this.RemoveCraftData(craftId);
	}

	/// <summary>
	/// Crafts leave at the end of the tick (ExecuteDeferredCraftChange), so the systems working
	/// through them this tick still find them.
	/// </summary>
	public void RemoveCraftDeferred(int craftId)
	{
		// Removals may be queued from several threads; the list is shared.
		lock (this._rmv_id_list)
		{
			this._rmv_id_list.Add(craftId);
		}
	}

	/// <summary>
	/// Works without the lock, so nothing may queue removals while it runs.
	/// </summary>
	public void ExecuteDeferredCraftChange()
	{
		if (this._rmv_id_list.Count == 0)
		{
			return;
		}
		foreach (int craftId in this._rmv_id_list)
		{
			this.RemoveCraftWithComponents(craftId);
		}
		this._rmv_id_list.Clear();
	}

	public void KillCraftFinally(int craftId, ref CombatStat combatStat)
	{
		ref CraftData craft = ref this.craftPool[craftId];
		// A unit whose owner craft is a fleet goes through the combat system instead of being
		// removed here.
		if (craft.id == craftId && craft.unitId != 0 && craft.owner > 0 && this.craftPool[craft.owner].fleetId != 0)
		{
			this.combatGroundSystem.RemoveUnitCraft(craftId, true);
			return;
		}
		this.RemoveCraftWithComponents(craftId);
	}

	#endregion

	#region links between buildings

	/// <summary>
	/// The entity's slot now sends to other's otherSlot: an inserter gets its drop target, an
	/// inserter fed by the entity gets its pick target, and a station slot its direction.
	/// </summary>
	public void ApplyEntityOutput(int entityId, int otherId, int slot, int otherSlot, int offset)
	{
		if (entityId <= 0 || otherId <= 0)
		{
			return;
		}
		ref EntityData entity = ref this.entityPool[entityId];
		ref EntityData other = ref this.entityPool[otherId];
		// When the entity is itself an inserter, the other's inserter keeps its targets.
		if (entity.inserterId > 0)
		{
			this.factorySystem.SetInserterInsertTarget(entity.inserterId, otherId, offset);
		}
		else if (other.inserterId > 0)
		{
			// The other inserter keeps its current pick offset.
			this.factorySystem.SetInserterPickTarget(other.inserterId, entityId, this.factorySystem.inserterPool[other.inserterId].pickOffset);
		}
		if (entity.minerId > 0)
		{
			this.factorySystem.SetMinerInsertTarget(entity.minerId, otherId);
		}
		if (entity.stationId > 0 && other.beltId > 0)
		{
			this.SetStationSlotDir(entity.stationId, slot, IODir.Output);
		}
		if (other.stationId > 0 && entity.beltId > 0)
		{
			this.SetStationSlotDir(other.stationId, otherSlot, IODir.Input);
		}
	}

	/// <summary>
	/// The entity's slot now takes from other's otherSlot; the mirror of ApplyEntityOutput.
	/// </summary>
	public void ApplyEntityInput(int entityId, int otherId, int slot, int otherSlot, int offset)
	{
		if (entityId <= 0 || otherId <= 0)
		{
			return;
		}
		ref EntityData entity = ref this.entityPool[entityId];
		ref EntityData other = ref this.entityPool[otherId];
		if (entity.inserterId > 0)
		{
			this.factorySystem.SetInserterPickTarget(entity.inserterId, otherId, offset);
		}
		else if (other.inserterId > 0)
		{
			this.factorySystem.SetInserterInsertTarget(other.inserterId, entityId, this.factorySystem.inserterPool[other.inserterId].insertOffset);
		}
		if (other.minerId > 0)
		{
			this.factorySystem.SetMinerInsertTarget(other.minerId, entityId);
		}
		if (entity.stationId > 0 && other.beltId > 0)
		{
			this.SetStationSlotDir(entity.stationId, slot, IODir.Input);
		}
		if (other.stationId > 0 && entity.beltId > 0)
		{
			this.SetStationSlotDir(other.stationId, otherSlot, IODir.Output);
		}
	}

	private void SetStationSlotDir(int stationId, int slot, IODir dir)
	{
		StationComponent station = this.transport.stationPool[stationId];
		// A slot outside the station's slots is ignored.
		if (station != null && station.slots != null && slot >= 0 && slot < station.slots.Length)
		{
			station.slots[slot].dir = dir;
		}
	}

	/// <summary>
	/// otherId lost its link with entityId at otherSlot; whatever it did through that link stops.
	/// </summary>
	public void ApplyEntityDisconnection(int otherId, int entityId, int otherSlot, int slot)
	{
		if (otherId <= 0 || otherId >= this.entityCursor || this.entityPool[otherId].id != otherId)
		{
			return;
		}
		ref EntityData other = ref this.entityPool[otherId];
		if (other.inserterId > 0)
		{
			ref InserterComponent inserter = ref this.factorySystem.inserterPool[other.inserterId];
			if (inserter.pickTarget == entityId)
			{
				this.factorySystem.SetInserterPickTarget(other.inserterId, 0, 0);
			}
			if (inserter.insertTarget == entityId)
			{
				this.factorySystem.SetInserterInsertTarget(other.inserterId, 0, 0);
			}
		}
		if (other.minerId > 0 && this.factorySystem.minerPool[other.minerId].insertTarget == entityId)
		{
			this.factorySystem.SetMinerInsertTarget(other.minerId, 0);
		}
		// A prebuild partner has no belt, so the belt-only steps below are skipped for it.
		int beltId = (entityId > 0) ? this.entityPool[entityId].beltId : 0;
		if (other.splitterId > 0)
		{
			this.cargoTraffic.ConnectToSplitter(other.splitterId, 0, otherSlot, false);
		}
		if (other.pilerId > 0)
		{
			this.cargoTraffic.RematchPilerConnection(other.pilerId);
		}
		if (other.tankId > 0 && beltId > 0)
		{
			this.factoryStorage.SetTankBelt(other.tankId, 0, otherSlot, false);
		}
		if (other.fractionatorId > 0 && beltId > 0)
		{
			this.factorySystem.DisconnectToFractionator(other.fractionatorId, beltId);
		}
		if (other.powerExcId > 0 && beltId > 0)
		{
			this.powerSystem.SetExchangerBelt(other.powerExcId, 0, otherSlot, false);
		}
		if (other.stationId > 0)
		{
			this.SetStationSlotDir(other.stationId, otherSlot, IODir.None);
		}
		if (other.monitorId > 0 && beltId > 0 && this.cargoTraffic.monitorPool[other.monitorId].targetBeltId == beltId)
		{
			this.cargoTraffic.ConnectToMonitor(other.monitorId, 0, 0);
		}
	}

	#endregion

	#region warnings, extra info, settings

	public void EnableEntityWarning(int entityId)
	{
		// Only a live entity without a warning gets one.
		if (entityId > 0 && this.entityPool[entityId].id == entityId && this.entityPool[entityId].warningId == 0)
		{
			this.gameData.warningSystem.NewWarningData(this.index, entityId, 0);
		}
	}

	public void DisableEntityWarning(int entityId)
	{
		if (entityId > 0 && this.entityPool[entityId].warningId > 0)
		{
			this.gameData.warningSystem.RemoveWarningData(this.entityPool[entityId].warningId);
			this.entityPool[entityId].warningId = 0;
		}
	}

	private ObjectPool<ExtraInfoComponent> extraInfos;

	/// <summary>
	/// Names and notes players give buildings and prebuilds.
	/// </summary>
	private ObjectPool<ExtraInfoComponent> ExtraInfos
	{
		get
		{
			// Made on first use.
			if (this.extraInfos == null)
			{
				this.extraInfos = new ObjectPool<ExtraInfoComponent>();
				this.extraInfos.Reset();
			}
			return this.extraInfos;
		}
	}

	private int FindExtraInfo(EObjectType type, int objectId)
	{
		ObjectPool<ExtraInfoComponent> pool = this.ExtraInfos;
		for (int i = 1; i < pool.cursor; i++)
		{
			ExtraInfoComponent info = pool.buffer[i];
			if (info != null && info.id == i && info.objectType == type && info.objectId == objectId)
			{
				return i;
			}
		}
		return 0;
	}

	public string ReadExtraInfoOnEntity(int entityId)
	{
		int id = this.FindExtraInfo(EObjectType.Entity, entityId);
		return (id > 0) ? this.ExtraInfos.buffer[id].info : null;
	}

	public void WriteExtraInfoOnEntity(int entityId, string info)
	{
		int id = this.FindExtraInfo(EObjectType.Entity, entityId);
		// A null or empty note removes the entity's note.
		if (string.IsNullOrEmpty(info))
		{
			if (id > 0)
			{
				this.ExtraInfos.Remove(id);
			}
			return;
		}
		ExtraInfoComponent component = (id > 0) ? this.ExtraInfos.buffer[id] : this.ExtraInfos.Add();
		component.objectType = EObjectType.Entity;
		component.objectId = entityId;
		component.info = info;
	}

	private string ReadExtraInfoOnPrebuild(int prebuildId)
	{
		int id = this.prebuildPool[prebuildId].extraInfoId;
		if (id <= 0 || id >= this.ExtraInfos.cursor || this.ExtraInfos.buffer[id] == null || this.ExtraInfos.buffer[id].id != id)
		{
			return null;
		}
		return this.ExtraInfos.buffer[id].info;
	}

	/// <summary>
	/// Copies the object's settings to the clipboard for PasteBuildingSetting.
	/// </summary>
	public void CopyBuildingSetting(int objectId)
	{
		BuildingParameters.clipboard.CopyFromFactoryObject(objectId, this, false, false);
	}

	public void PasteBuildingSetting(int objectId)
	{
		BuildingParameters.clipboard.PasteToFactoryObject(objectId, this);
	}

	/// <summary>
	/// A destroyed building's prebuild is put up for rebuilding.
	/// </summary>
	public void ReconstructTargetFinally(int prebuildId)
	{
		if (prebuildId <= 0 || prebuildId >= this.prebuildCursor || this.prebuildPool[prebuildId].id != prebuildId || !this.prebuildPool[prebuildId].isDestroyed)
		{
			return;
		}
		this.prebuildPool[prebuildId].isDestroyed = false;
		if (this.prebuildPool[prebuildId].itemRequired <= 0)
		{
			this.prebuildPool[prebuildId].itemRequired = 1;
		}
		this.PostRefreshPrebuildDisplay(prebuildId);
	}

	/// <summary>
	/// Whether an enemy structure stands within 50 m of the prebuild.
	/// </summary>
	public bool HasEnemyBuildingNear(int prebuildId)
	{
		if (prebuildId <= 0 || prebuildId >= this.prebuildCursor)
		{
			return false;
		}
		Vector3 pos = this.prebuildPool[prebuildId].pos;
		for (int i = 1; i < this.enemyCursor; i++)
		{
			// 2500 is 50 squared; moving enemies are not counted.
			if (this.enemyPool[i].id == i && !this.enemyPool[i].dynamic && ((Vector3)this.enemyPool[i].pos - pos).sqrMagnitude < 2500f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Tops up a station's drones (isDrone) or ships from the player's package when it replenishes
	/// them itself, with a tip of what was added or missing.
	/// </summary>
	public void StationAutoReplenishIfNeeded(int entityId, Vector2 tipUiPos, bool isDrone, bool tipOnMouse = false)
	{
		if (this.gameData.guideRunning || entityId <= 0 || this.entityPool[entityId].stationId <= 0)
		{
			return;
		}
		StationComponent station = this.transport.stationPool[this.entityPool[entityId].stationId];
		// Collectors never replenish.
		if (station == null || station.isCollector || station.isVeinCollector)
		{
			return;
		}
		Player player = this.gameData.mainPlayer;
		bool auto = isDrone ? station.droneAutoReplenish : (station.isStellar && station.shipAutoReplenish);
		if (!auto)
		{
			return;
		}
		// Room left: the array length minus the vehicles idle and at work.
		int lack = isDrone ? (station.workDroneDatas.Length - station.idleDroneCount - station.workDroneCount) : (station.workShipDatas.Length - station.idleShipCount - station.workShipCount);
		if (lack <= 0)
		{
			return;
		}
		int vehicleItemId = isDrone ? 5001 : 5002;
		string tip = "";
		bool replenished = false;
		int itemId = vehicleItemId;
		int count = lack;
		// count comes back as the number actually taken.
		player.package.TakeTailItems(ref itemId, ref count, out int _, false);
		if (count > 0)
		{
			if (isDrone)
			{
				station.idleDroneCount += count;
			}
			else
			{
				station.idleShipCount += count;
			}
			tip = string.Format(Localization.Translate("已自动补充提示"), count, LDB.items.Select(vehicleItemId).name);
			if (count < lack)
			{
				tip += Localization.Translate("自动补充物品不足0");
			}
			replenished = true;
		}
		else
		{
			tip = string.Format(Localization.Translate("自动补充物品不足1"), LDB.items.Select(vehicleItemId).name);
		}
		if (tipOnMouse)
		{
			UIRealtimeTip.Popup(tip, false, 0);
		}
		else
		{
			UIRealtimeTip.Popup(tip, tipUiPos, false);
		}
		if (replenished)
		{
			VFAudio.Create("equip-1", player.transform, Vector3.zero, true, 4, -1, -1L);
		}
	}

	#endregion

	#region enemies

	private int AddEnemyData(EnemyData enemy)
	{
		if (this.enemyRecycleCursor > 0)
		{
			enemy.id = this.enemyRecycle[--this.enemyRecycleCursor];
		}
		else
		{
			enemy.id = this.enemyCursor++;
		}
		if (enemy.id == this.enemyCapacity)
		{
			this.SetEnemyCapacity(this.enemyCapacity * 2);
		}
		this.enemyPool[enemy.id] = enemy;
		this.enemyAnimPool[enemy.id] = default(AnimData);
		// Moving enemies are hashed with the dynamic objects, structures with the static ones.
		this.enemyPool[enemy.id].hashAddress = (enemy.dynamic ? this.hashSystemDynamic : this.hashSystemStatic).AddObjectToBucket(enemy.id, (Vector3)enemy.pos, EObjectType.Enemy);
		return enemy.id;
	}

	/// <summary>
	/// A ground enemy of the given kind, of base baseId at its port; tick is its formation clock.
	/// </summary>
	public int CreateEnemyFinal(int protoId, int baseId, int portId, int tick = 0)
	{
		EnemyProto proto = LDB.enemies.Select(protoId);
		if (proto == null)
		{
			return 0;
		}
		EnemyData enemy = default(EnemyData);
		enemy.protoId = (short)protoId;
		enemy.modelIndex = (short)proto.ModelIndex;
		enemy.astroId = this.planet.astroId;
		enemy.originAstroId = this.planet.astroId;
		enemy.owner = (short)baseId;
		enemy.port = (short)portId;
		// Non-building enemies move, so they are hashed as dynamic.
		enemy.dynamic = !proto.IsBuilding;
		enemy.rot = Quaternion.identity;
		// A structure of a base stands where its builder (the port) lays it, before it is hashed and drawn.
		if (baseId > 0 && proto.IsBuilding)
		{
			DFGBaseComponent dfBase = this.enemySystem.bases[baseId];
			enemy.pos = dfBase.pbuilders[portId].pos;
			enemy.rot = dfBase.pbuilders[portId].rot;
		}
		int id = this.AddEnemyData(enemy);
		PrefabDesc pdesc = proto.prefabDesc;
		// A structure of a base grows and works through its builder, as the hive's do; it takes over its pattern slot.
		if (pdesc.isEnemyBuilder)
		{
			ref EnemyBuilderComponent builder = ref this.enemySystem.builders.Add();
			builder.enemyId = id;
			builder.minMatter = pdesc.enemyMinMatter;
			builder.minEnergy = pdesc.enemyMinEnergy;
			builder.maxMatter = pdesc.enemyMaxMatter;
			builder.maxEnergy = pdesc.enemyMaxEnergy;
			builder.genMatter = pdesc.enemyGenMatter;
			builder.genEnergy = pdesc.enemyGenEnergy;
			builder.spMax = pdesc.enemySpMax;
			builder.spMatter = pdesc.enemySpMatter;
			builder.spEnergy = pdesc.enemySpEnergy;
			builder.idleEnergy = pdesc.enemyIdleEnergy;
			builder.workEnergy = pdesc.enemyWorkEnergy;
			if (baseId > 0 && proto.IsBuilding)
			{
				builder.builderIndex = portId;
				ref GrowthPattern_DFGround.Builder pbuilder = ref this.enemySystem.bases[baseId].pbuilders[portId];
				// A builder pattern with no matter yet starts fresh; one with matter resumes from
				// it.
				if (pbuilder.matterProvided == 0)
				{
					builder.SetPattern(ref pbuilder);
				}
				else
				{
					builder.SetPatternMatter(ref pbuilder);
				}
				// The pattern slot points back at its builder component.
				pbuilder.instBuilderId = builder.id;
			}
			this.enemyPool[id].builderId = builder.id;
		}
		if (pdesc.isDFGroundTurret)
		{
			ref DFGTurretComponent turret = ref this.enemySystem.turrets.Add();
			turret.enemyId = id;
			// 0 when the enemy has no builder.
			turret.builderId = this.enemyPool[id].builderId;
			turret.baseId = baseId;
			turret.state = EDFTurretState.None;
			turret.type = pdesc.dfTurretType;
			turret.attackRange = pdesc.dfTurretAttackRange;
			turret.sensorRange = pdesc.dfTurretSensorRange;
			turret.rangeInc = pdesc.dfTurretRangeInc;
			turret.muzzleY = pdesc.dfTurretMuzzleY;
			// The barrel starts at its rest pose (see DFGTurretComponent.InternalUpdate).
			turret.localDir = (turret.type == EDFTurretType.Laser) ? new Vector3(0f, 0.99f, -0.141067f) : new Vector3(0f, 0f, 1f);
			turret.TurretDataSetup(ref this.enemyPool[id]);
			this.enemyPool[id].dfGTurretId = turret.id;
		}
		if (enemy.dynamic)
		{
			ref EnemyUnitComponent unit = ref this.enemySystem.units.Add();
			unit.enemyId = id;
			unit.protoId = protoId;
			this.enemyPool[id].unitId = unit.id;
		}
		if (baseId > 0 && proto.IsBuilding)
		{
			this.enemySystem.SetupReferenceOnEnemyCreate(id);
		}
		// tick 120 gives an anim time of 2.
		this.enemyAnimPool[id].time = tick / 60f;
		if (this.planet.factoryLoaded)
		{
			this.CreateEnemyDisplayComponents(id);
		}
		return id;
	}

	/// <summary>
	/// The structure that builder builderIndex of base baseId grows.
	/// </summary>
	public int CreateEnemyFinal(int baseId, int builderIndex)
	{
		DFGBaseComponent dfBase = this.enemySystem.bases[baseId];
		if (dfBase == null || dfBase.pbuilders == null || builderIndex >= dfBase.pbuilders.Length)
		{
			return 0;
		}
		ref GrowthPattern_DFGround.Builder builder = ref dfBase.pbuilders[builderIndex];
		int id = this.CreateEnemyFinal(builder.protoId, baseId, builderIndex, 0);
		if (id == 0)
		{
			return 0;
		}
		// The pattern slot records which enemy stands for it.
		builder.instId = id;
		return id;
	}

	/// <summary>
	/// A relay lands and founds a base: the base's core is its builder 1.
	/// </summary>
	public DFGBaseComponent CreateEnemyPlanetBase(DFRelayComponent relay, GrowthPattern_DFGround.Builder[] builders)
	{
		DFGBaseComponent dfBase = this.enemySystem.bases.Add();
		dfBase.InitFormations();
		dfBase.InitIncomingSkills();
		// The base goes on with the age and evolution the relay carried; the relay reads them back from it.
		dfBase.ticks = relay.baseTicks;
		dfBase.evolve = relay.baseEvolve;
		// The threat ceiling comes from the waves carried over and the current aggressiveness
		// setting.
		dfBase.evolve.maxThreat = EvolveData.GetGroundThreatMaxByWaves(dfBase.evolve.waves, GameMain.data.history.combatSettings.aggressiveLevel);
		dfBase.relayId = relay.id;
		dfBase.relayEnemyId = relay.enemyId;
		dfBase.hiveAstroId = relay.hiveAstroId;
		dfBase.groundSystem = this.enemySystem;
		dfBase.pbuilders = builders;
		// Relay and base point at each other before the core is made.
		relay.baseId = dfBase.id;
		int coreId = this.CreateEnemyFinal(dfBase.id, 1);
		dfBase.enemyId = coreId;
		// A base whose core could not be made keeps enemyId 0 and no builder.
		if (coreId > 0)
		{
			dfBase.builderId = this.enemyPool[coreId].builderId;
			this.enemyPool[coreId].dfGBaseId = dfBase.id;
		}
		return dfBase;
	}

	public void CreateEnemyDisplayComponents(int id)
	{
		ref EnemyData enemy = ref this.enemyPool[id];
		PrefabDesc pdesc = PlanetFactory.PrefabDescByModelIndex[enemy.modelIndex];
		if (pdesc == null)
		{
			return;
		}
		if (enemy.modelId == 0)
		{
			enemy.modelId = GameMain.gpuiManager.AddModel(enemy.modelIndex, id, (Vector3)enemy.pos, enemy.rot, true);
		}
		if (pdesc.colliders != null && enemy.colliderId == 0)
		{
			for (int i = 0; i < pdesc.colliders.Length; i++)
			{
				enemy.colliderId = this.planet.physics.AddColliderData(pdesc.colliders[i].BindToObject(id, enemy.colliderId, EObjectType.Enemy, (Vector3)enemy.pos, enemy.rot));
			}
		}
		if (enemy.audioId == 0 && pdesc.hasAudio)
		{
			enemy.audioId = this.planet.audio.AddAudioData(id, EObjectType.Enemy, (Vector3)enemy.pos, pdesc);
		}
	}

	/// <summary>
	/// The enemy leaves the hash system its dynamic flag picked at adding, so the flag must not
	/// change while it lives.
	/// </summary>
	public void RemoveEnemyFinal(int id)
	{
		if (id <= 0 || id >= this.enemyCursor || this.enemyPool[id].id != id)
		{
			return;
		}
		ref EnemyData enemy = ref this.enemyPool[id];
		if (enemy.modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(enemy.modelIndex, enemy.modelId, true);
		}
		if (enemy.colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(enemy.colliderId);
		}
		if (enemy.audioId != 0)
		{
			this.planet.audio.RemoveAudioData(enemy.audioId);
		}
		// References go while the enemy's data is still whole.
		this.enemySystem.ClearReferencesOnEnemyRemove(id);
		if (enemy.unitId != 0)
		{
			this.enemySystem.units.Remove(enemy.unitId);
		}
		if (enemy.combatStatId != 0)
		{
			this.skillSystem.combatStats.Remove(enemy.combatStatId);
		}
		(enemy.dynamic ? this.hashSystemDynamic : this.hashSystemStatic).RemoveObjectFromBucket(enemy.hashAddress);
		this.enemyPool[id].SetEmpty();
		this.enemyAnimPool[id] = default(AnimData);
		this.enemyRecycle[this.enemyRecycleCursor++] = id;
	}

	public void KillEnemyFinally(Player player, int enemyId, ref CombatStat combatStat)
	{
		// A base's core is not taken away: it falls to no sp and lies in its ruin, the base's pit,
		// from which it may grow again (DFGBaseComponent.LogicTick).
		ref EnemyData enemy = ref this.enemyPool[enemyId];
		if (enemyId > 0 && enemyId < this.enemyCursor && enemy.id == enemyId && enemy.dfGBaseId > 0 && enemy.builderId > 0)
		{
			ref EnemyBuilderComponent builder = ref this.enemySystem.builders.buffer[enemy.builderId];
			builder.sp = 0;
			builder.matter = 0;
			builder.energy = 0;
			builder.state = 0;
			DFGBaseComponent dfBase = this.enemySystem.bases[enemy.dfGBaseId];
			// A base gets one ruin; a core killed again adds none.
			if (dfBase != null && dfBase.ruinId == 0)
			{
				RuinData ruin = default(RuinData);
				ruin.modelIndex = DFGBaseComponent.kBaseRuinModelIndex;
				ruin.pos = enemy.pos;
				ruin.rot = enemy.rot;
				ruin.lifeTime = -1;
				dfBase.ruinId = this.AddRuinData(ruin);
			}
			return;
		}
		this.RemoveEnemyFinal(enemyId);
	}

	#endregion

	public void DebugEntityGUI()
	{
		DGUI.Pool("Entity Pool", this.entityPool, this.entityCapacity, this.entityCursor, this.entityRecycle, 0, this.entityRecycleCursor);
		DGUI.Pool("Prebuild Pool", this.prebuildPool, this.prebuildCapacity, this.prebuildCursor, this.prebuildRecycle, 0, this.prebuildRecycleCursor);
	}

	#region save

	/// <summary>
	/// Field order here must match Import; the leading byte is the format version.
	/// </summary>
	public void Export(Stream baseStream, BinaryWriter w)
	{
		// The version byte is written as 0, and Import reads past it.
		w.Write((byte)0);
		w.Write(this.planet.id);
		w.Write(this.landed);
		w.Write(this.entityCapacity);
		w.Write(this.entityCursor);
		w.Write(this.entityRecycleCursor);
		// Slot 0 of every pool is never saved.
		for (int i = 1; i < this.entityCursor; i++)
		{
			this.entityPool[i].Export(w);
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			w.Write(this.entityAnimPool[i].time);
			w.Write(this.entityAnimPool[i].prepare_length);
			w.Write(this.entityAnimPool[i].working_length);
			w.Write(this.entityAnimPool[i].state);
			w.Write(this.entityAnimPool[i].power);
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			ref SignData sign = ref this.entitySignPool[i];
			w.Write(sign.signType);
			w.Write(sign.iconType);
			w.Write(sign.iconId0);
			w.Write(sign.count0);
			w.Write(sign.x);
			w.Write(sign.y);
			w.Write(sign.z);
			w.Write(sign.w);
		}
		// Link slots start at 16, past object 0's slots.
		for (int i = 16; i < this.entityCursor * 16; i++)
		{
			w.Write(this.entityConnPool[i]);
		}
		for (int i = 0; i < this.entityRecycleCursor; i++)
		{
			w.Write(this.entityRecycle[i]);
		}
		w.Write(this.prebuildCapacity);
		w.Write(this.prebuildCursor);
		w.Write(this.prebuildRecycleCursor);
		for (int i = 1; i < this.prebuildCursor; i++)
		{
			this.prebuildPool[i].Export(w);
		}
		for (int i = 16; i < this.prebuildCursor * 16; i++)
		{
			w.Write(this.prebuildConnPool[i]);
		}
		for (int i = 0; i < this.prebuildRecycleCursor; i++)
		{
			w.Write(this.prebuildRecycle[i]);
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
		w.Write(this.veinCapacity);
		w.Write(this.veinCursor);
		w.Write(this.veinRecycleCursor);
		for (int i = 1; i < this.veinCursor; i++)
		{
			this.veinPool[i].Export(w);
		}
		for (int i = 0; i < this.veinRecycleCursor; i++)
		{
			w.Write(this.veinRecycle[i]);
		}
		// Only the table's length is saved; the groups are summed again on load.
		w.Write(this.veinGroups.Length);
		w.Write(this.vegeCapacity);
		w.Write(this.vegeCursor);
		w.Write(this.vegeRecycleCursor);
		for (int i = 1; i < this.vegeCursor; i++)
		{
			this.vegePool[i].Export(w);
		}
		for (int i = 0; i < this.vegeRecycleCursor; i++)
		{
			w.Write(this.vegeRecycle[i]);
		}
		w.Write(this.ruinCapacity);
		w.Write(this.ruinCursor);
		w.Write(this.ruinRecycleCursor);
		for (int i = 1; i < this.ruinCursor; i++)
		{
			this.ruinPool[i].Export(w);
		}
		for (int i = 0; i < this.ruinRecycleCursor; i++)
		{
			w.Write(this.ruinRecycle[i]);
		}
		// Import reads the subsystems in this same order.
		this.cargoContainer.Export(w);
		this.cargoTraffic.Export(w);
		this.factoryStorage.Export(w);
		this.powerSystem.Export(w);
		this.factorySystem.Export(w);
		this.enemySystem.Export(w);
		this.combatGroundSystem.Export(w);
		this.defenseSystem.Export(w);
		// After the battle bases, which the construction modules point at again when read.
		this.constructionSystem.Export(w);
		this.planetATField.Export(w);
		this.transport.Export(w);
		this.platformSystem.Export(w);
		this.digitalSystem.Export(w);
		this.ExtraInfos.Export(w);
	}

	/// <summary>
	/// Builds the factory of a saved planet: the pools come from the save, the hash buckets and
	/// vein groups are rebuilt from them, and each subsystem reads its own part.
	/// </summary>
	public void Import(int _index, GameData _gameData, Stream baseStream, BinaryReader r)
	{
		// Read and not checked.
		r.ReadByte();
		this.index = _index;
		this.gameData = _gameData;
		this.planet = _gameData.galaxy.PlanetById(r.ReadInt32());
		this.planet.factory = this;
		this.planet.factoryIndex = _index;
		this.sector = _gameData.spaceSector;
		this.skillSystem = _gameData.spaceSector.skillSystem;
		this.landed = r.ReadBoolean();
		// Fresh hash systems; each address is worked out again from the positions once its pool is
		// read.
		this.hashSystemDynamic = new HashSystem();
		this.hashSystemStatic = new HashSystem();
		this.SetEntityCapacity(r.ReadInt32());
		this.entityCursor = r.ReadInt32();
		this.entityRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.entityCursor; i++)
		{
			this.entityPool[i].Import(r);
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			this.entityAnimPool[i].time = r.ReadSingle();
			this.entityAnimPool[i].prepare_length = r.ReadSingle();
			this.entityAnimPool[i].working_length = r.ReadSingle();
			this.entityAnimPool[i].state = r.ReadUInt32();
			this.entityAnimPool[i].power = r.ReadSingle();
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			ref SignData sign = ref this.entitySignPool[i];
			sign.signType = r.ReadUInt32();
			sign.iconType = r.ReadUInt32();
			sign.iconId0 = r.ReadUInt32();
			sign.count0 = r.ReadSingle();
			sign.x = r.ReadSingle();
			sign.y = r.ReadSingle();
			sign.z = r.ReadSingle();
			sign.w = r.ReadSingle();
		}
		for (int i = 16; i < this.entityCursor * 16; i++)
		{
			this.entityConnPool[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.entityRecycleCursor; i++)
		{
			this.entityRecycle[i] = r.ReadInt32();
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			if (this.entityPool[i].id == i)
			{
				// One Mutex per live entity.
				this.entityMutexs[i] = new Mutex(i);
				this.entityPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.entityPool[i].pos, EObjectType.Entity);
			}
		}
		this.SetPrebuildCapacity(r.ReadInt32());
		this.prebuildCursor = r.ReadInt32();
		this.prebuildRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.prebuildCursor; i++)
		{
			this.prebuildPool[i].Import(r);
		}
		for (int i = 16; i < this.prebuildCursor * 16; i++)
		{
			this.prebuildConnPool[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.prebuildRecycleCursor; i++)
		{
			this.prebuildRecycle[i] = r.ReadInt32();
		}
		for (int i = 1; i < this.prebuildCursor; i++)
		{
			if (this.prebuildPool[i].id == i)
			{
				this.prebuildPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.prebuildPool[i].pos, EObjectType.Prebuild);
			}
		}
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
		for (int i = 1; i < this.craftCursor; i++)
		{
			if (this.craftPool[i].id == i)
			{
				this.craftPool[i].hashAddress = (this.craftPool[i].dynamic ? this.hashSystemDynamic : this.hashSystemStatic).AddObjectToBucket(i, (Vector3)this.craftPool[i].pos, EObjectType.Craft);
			}
		}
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
		for (int i = 1; i < this.enemyCursor; i++)
		{
			if (this.enemyPool[i].id == i)
			{
				this.enemyPool[i].hashAddress = (this.enemyPool[i].dynamic ? this.hashSystemDynamic : this.hashSystemStatic).AddObjectToBucket(i, (Vector3)this.enemyPool[i].pos, EObjectType.Enemy);
			}
		}
		this.SetVeinCapacity(r.ReadInt32());
		this.veinCursor = r.ReadInt32();
		this.veinRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.veinCursor; i++)
		{
			this.veinPool[i].Import(r);
		}
		for (int i = 0; i < this.veinRecycleCursor; i++)
		{
			this.veinRecycle[i] = r.ReadInt32();
		}
		// Sized before the hash and group passes; RecalculateAllVeinGroups fills it from the
		// veins.
		this.veinGroups = new VeinGroup[r.ReadInt32()];
		this.InitVeinHashAddress();
		this.RecalculateAllVeinGroups();
		this.SetVegeCapacity(r.ReadInt32());
		this.vegeCursor = r.ReadInt32();
		this.vegeRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.vegeCursor; i++)
		{
			this.vegePool[i].Import(r);
		}
		for (int i = 0; i < this.vegeRecycleCursor; i++)
		{
			this.vegeRecycle[i] = r.ReadInt32();
		}
		this.InitVegeHashAddress();
		this.SetRuinCapacity(r.ReadInt32());
		this.ruinCursor = r.ReadInt32();
		this.ruinRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.ruinCursor; i++)
		{
			this.ruinPool[i].Import(r);
		}
		for (int i = 0; i < this.ruinRecycleCursor; i++)
		{
			this.ruinRecycle[i] = r.ReadInt32();
		}
		for (int i = 1; i < this.ruinCursor; i++)
		{
			if (this.ruinPool[i].id == i)
			{
				this.ruinPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.ruinPool[i].pos, EObjectType.Ruin);
			}
		}
		this.cargoContainer = new CargoContainer();
		this.cargoContainer.Import(r);
		this.cargoTraffic = new CargoTraffic(this.planet);
		this.cargoTraffic.Import(r);
		this.blockContainer = new MiniBlockContainer();
		this.factoryStorage = new FactoryStorage(this.planet);
		this.factoryStorage.Import(r);
		this.powerSystem = new PowerSystem(this.planet);
		this.powerSystem.Import(r);
		this.factorySystem = new FactorySystem(this.planet);
		this.factorySystem.Import(r);
		this.enemySystem = new EnemyDFGroundSystem(this.planet);
		this.enemySystem.Import(r);
		this.combatGroundSystem = new CombatGroundSystem(this.planet);
		this.combatGroundSystem.Import(r);
		this.defenseSystem = new DefenseSystem(this.planet);
		this.defenseSystem.Import(r);
		this.constructionSystem = new ConstructionSystem(this.planet);
		this.constructionSystem.Import(r);
		this.planetATField = new PlanetATField(this.planet);
		this.planetATField.Import(r);
		this.transport = new PlanetTransport(_gameData, this.planet);
		// Init runs before Import.
		this.transport.Init();
		this.transport.Import(r);
		this.platformSystem = new PlatformSystem(this.planet);
		this.platformSystem.Import(r);
		this.digitalSystem = new DigitalSystem(this.planet);
		this.digitalSystem.Import(r);
		// Dropping the pool makes the getter build a fresh one for Import to fill.
		this.extraInfos = null;
		this.ExtraInfos.Import(r);
	}

	#endregion
}
